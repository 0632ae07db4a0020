/*
 * Exposes Smart Docs operations as a WCF service: most methods get a persistence server from
 * BALCommon, build a fresh SmartDocsRepository for the SmartDocs file type, pass their arguments
 * through and return the repository's result. Most repositories come from
 * SmartDocsRepositoryFactory, which hooks the repository's OnGetWorkItemType event back to
 * GetWorkItemTypes, so the repository can look up work item types with the current request's token
 * key. No state is kept between calls; each call builds its own server handle and repository. On
 * failure most methods log the error and return a default result, while a few rethrow and several
 * let WebFaultException<ExceptionDetails> through so the client sees its HTTP status.
 * GenerateSmartReportJob builds a report in the background and caches the job result in Redis, and
 * GenerateDocument can also upload the generated file to document management using the session's
 * OAuth token.
 */
namespace torneTo.Web.Services {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Threading.Tasks;
    using System.Web;
    using torneTo.BAL;
    using torneTo.BAL.Repositories;
    using torneTo.Web.Common;
    using torneTo.Web.Common.Entities;
    using torneTo.Web.Common.Entities.SmartDocs;
    using torneTo.Web.Common.Interfaces;
    using torneTo.Web.Persistence;
    using torneTo.Web.Services.OAuth;

    /// <summary>
    /// Provides SmartDocsService
    /// </summary>
    [ErrorBehavior(EnforceFaultContract = false, ErrorHandlerType = typeof(ErrorHandler))]
    public class SmartDocsService : ISmartDocsService
    {
        /// <summary>
        /// Gets the system defined properties.
        /// </summary>
        /// <param name="withValue">if set to <c>true</c> [with value].</param>
        /// <param name="rootId">The root identifier.</param>
        /// <param name="versionId">The version identifier.</param>
        /// <param name="url">The URL.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="timezoneOffset">The timezone offset.</param>
        /// <returns></returns>
        public DocumentPropertyModelCollection GetSystemDefinedProperties(bool withValue, int rootId, string versionId, string url, string filePath, string fileName, float timezoneOffset)
        {
            DebugLogger.LogStart("SmartDocsService", "GetSystemDefinedProperties");
            // Stays null if the repository call throws, so on failure the caller gets null rather
            // than an empty collection; this is the only method here whose fallback is null.
            DocumentPropertyModelCollection response = null;
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                // Built with the constructor directly rather than SmartDocsRepositoryFactory, so
                // no OnGetWorkItemType handler is attached to this repository.
                SmartDocsRepository smartDocsRepository = new SmartDocsRepository(persistenceServer, FileType.SmartDocs.ToString());
                // Each method argument maps one to one onto a request model property; the
                // repository receives only this model.
                DocumentDefinedPropertiesRequestModel requestmodel = new DocumentDefinedPropertiesRequestModel();
                requestmodel.FilePath = filePath;
                requestmodel.FileName = fileName;
                requestmodel.RootWorkItemId = rootId;
                requestmodel.WithValue = withValue;
                requestmodel.VersionId = versionId;
                requestmodel.URL = url;
                requestmodel.Tzoffset = timezoneOffset;
                response = smartDocsRepository.GetSystemDefinedProperties(requestmodel);
            }
            catch (Exception error)
            {
                // The exception is logged and swallowed, and the end entry is still written, so
                // the caller cannot tell a failure from an empty answer.
                DebugLogger.LogError(error);
            }

            DebugLogger.LogEnd("SmartDocsService", "GetSystemDefinedProperties");
            return response;
        }

        /// <summary>
        /// Updates the document.
        /// </summary>
        /// <param name="smartDocsSectionCollection">The smart document section collection.</param>
        /// <param name="isReArrange">if set to <c>true</c> [is re arrange].</param>
        /// <param name="displayPropertiesKey">The display properties key.</param>
        /// <param name="tzoffset">The timezone offset.</param>
        /// <exception cref="Exception">error</exception>
        public async Task<SmartDocsResult> UpdateSection(SmartDocsSectionCollection smartDocsSectionCollection, bool isReArrange, string displayPropertiesKey, float tzoffset)
        {
            // The start and end log entries use the name UpdateDocument, not UpdateSection, so
            // search the log by that name when tracing this method.
            DebugLogger.LogStart("SmartDocsService", "UpdateDocument");
            // This empty result is only a placeholder; the repository's return value replaces it,
            // even when that value is null.
            SmartDocsResult updateResult = new SmartDocsResult();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                SmartDocsRepository smartDocsRepository = this.SmartDocsRepositoryFactory(persistenceServer, FileType.SmartDocs.ToString());
                updateResult = smartDocsRepository.UpdateSection(smartDocsSectionCollection, isReArrange, displayPropertiesKey, tzoffset);
                // A null result is only logged, with the managed thread id to tell concurrent
                // calls apart; it is still returned to the caller as null.
                if (updateResult == null)
                {
                    DebugLogger.LogInfo("Result is null " + Environment.CurrentManagedThreadId);
                }
            }
            catch (Exception error)
            {
                DebugLogger.LogError(error);
                // Unlike most methods here, the error is rethrown after logging, so the end log
                // entry is skipped and the caller receives the failure.
                throw error;
            }

            DebugLogger.LogEnd("SmartDocsService", "UpdateDocument");
            return updateResult;
        }

        /// <summary>
        /// Updates the document.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="workItemId">The work item identifier.</param>
        /// <returns>result</returns>
        /// <exception cref="Exception">error</exception>
        public SmartDocsResult UpdateChangeWorkItemType(string filePath, int workItemId)
        {
            DebugLogger.LogStart("SmartDocsService", "UpdateChangeWorkItemType");
            SmartDocsResult updateResult = new SmartDocsResult();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                SmartDocsRepository smartDocsRepository = this.SmartDocsRepositoryFactory(persistenceServer, FileType.SmartDocs.ToString());
                // The repository updates the work item type stored in the file's meta information
                // for the given work item id.
                updateResult = smartDocsRepository.UpdateChangeWiTypeInMetaInfo(filePath, workItemId);
            }
            catch (Exception error)
            {
                DebugLogger.LogError(error);
                // Rethrown like UpdateSection, so a failed type change reaches the caller instead
                // of returning the empty result.
                throw error;
            }

            DebugLogger.LogEnd("SmartDocsService", "UpdateChangeWorkItemType");
            return updateResult;
        }

        /// <summary>
        /// Creates a repository and subscribes this service's handler to OnGetWorkItemType; since
        /// every call builds a new repository, the subscription lives only as long as that one
        /// repository.
        /// </summary>
        private SmartDocsRepository SmartDocsRepositoryFactory(IPersistenceServer persistenceServer, string fileType)
        {
            SmartDocsRepository universaldocumentRepository = new SmartDocsRepository(persistenceServer, fileType);
            universaldocumentRepository.OnGetWorkItemType += this.Repository_OnGetWorkItemType;
            return universaldocumentRepository;
        }

        /// <summary>
        /// Forwards the repository's request to GetWorkItemTypes, which reads the tokenkey header
        /// from HttpContext.Current, so the event must be raised while a request context exists.
        /// </summary>
        private string Repository_OnGetWorkItemType(string type)
        {
            return this.GetWorkItemTypes(type);
        }

        /// <summary>
        /// This method will loads the document and return the result
        /// </summary>
        /// <param name="filePath">smartdocfile</param>
        /// <param name="columnsRefNames">The Display Property Ref Names</param>
        /// <param name="updateFileToUniqueId">it will indicate file rename based on unique id</param>
        /// <param name="tzoffset">timezone offset</param>
        /// <param name="displayPropertiesKey">The Display Properties Key</param>
        /// <returns>Smart Document Result Object</returns>
        public SmartDocsResult GetSmartDocsDocument(string filePath, string columnsRefNames, string displayPropertiesKey, bool updateFileToUniqueId, float tzoffset)
        {
            DebugLogger.LogStart("SmartDocsService", "GetSmartDocsDocument");
            SmartDocsResult smartDocsResult = new SmartDocsResult();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                SmartDocsRepository smartDocsRepository = this.SmartDocsRepositoryFactory(persistenceServer, FileType.SmartDocs.ToString());

                IList<string> mappedfields = null;
                // Loads the mapped field names configured for the SmartDocs file type; the list is
                // passed to the repository along with the other load options.
                mappedfields = BALCommon.WorkItemMappingReader.Mapping.Get(FileType.SmartDocs.ToString());
                // Two positions are passed as empty strings; updateFileToUniqueId lets the
                // repository rename the file based on its unique id while loading.
                smartDocsResult = smartDocsRepository.GetSmartDocsDocument(filePath, columnsRefNames, displayPropertiesKey, string.Empty, string.Empty, mappedfields, updateFileToUniqueId, tzoffset);
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                // Web faults are rethrown unchanged so the client keeps their HTTP status and
                // details; any other exception is logged and the empty result is returned.
                throw;
            }
            catch (Exception error)
            {
                DebugLogger.LogError(error);
            }

            DebugLogger.LogEnd("SmartDocsService", "GetSmartDocsDocument");
            return smartDocsResult;
        }

        /// <summary>
        /// Updates the section properties.
        /// </summary>
        /// <param name="smartDocsSection">The smart docs section.</param>
        /// <returns>WAStatusCode.</returns>
        public WAStatusCode UpdateSectionProperties(SmartDocsSection smartDocsSection)
        {
            DebugLogger.LogStart("SmartDocsService", "UpdateSectionProperties");
            try
            {
                // A null section skips the repository call and falls through to the
                // InvalidParameter return below.
                if (smartDocsSection != null)
                {
                    IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                    SmartDocsRepository smartDocsRepository = this.SmartDocsRepositoryFactory(persistenceServer, FileType.SmartDocs.ToString());
                    // The repository's status is returned directly, so on this path the end log
                    // entry is not written.
                    return smartDocsRepository.UpdateSectionProperties(smartDocsSection);
                }
            }
            catch (Exception error)
            {
                DebugLogger.LogError(error);
            }

            DebugLogger.LogEnd("SmartDocsService", "UpdateSectionProperties");
            // Reached both for a null section and after a caught exception, so InvalidParameter
            // covers both cases.
            return WAStatusCode.InvalidParameter;
        }

        /// <summary>
        /// Get smart docs Report.
        /// </summary>
        /// <param name="smartDocsfile">The smartDocsfile path.</param>
        /// <param name="isVersionOpened">bool to indicate whether version has been opened in torneTo client.</param>
        /// <param name="openedversionId">id of version which is opened in torneTo clent.</param>
        /// <returns>SmartDocsReport.</returns>
        public SmartDocsReport GetSmartDocsReport(string smartDocsfile, bool isVersionOpened, string openedversionId)
        {
            DebugLogger.LogStart("SmartDocsService", "getSmartDocsReport");
            SmartDocsReport smartDocsReport = new SmartDocsReport();
            try
            {
                // With a null file path the repository is not called and an empty report object is
                // returned.
                if (smartDocsfile != null)
                {
                    IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                    SmartDocsRepository smartDocsRepository = this.SmartDocsRepositoryFactory(persistenceServer, FileType.SmartDocs.ToString());
                    // isVersionOpened and openedversionId let the repository build the report for
                    // the version the client has open.
                    smartDocsReport = smartDocsRepository.GetSmartDocsReport(smartDocsfile, isVersionOpened, openedversionId);
                }
            }
            catch (Exception error)
            {
                DebugLogger.LogError(error);
            }

            DebugLogger.LogEnd("SmartDocsService", "getSmartDocsReport");
            return smartDocsReport;
        }

        /// <summary>
        /// removes  the sections which are coming from client and returns the latest result along with update work items list
        /// </summary>
        /// <param name="sectionForRemoveUniqueIds">select sections </param>
        /// <param name="filePath">smartdocs file</param>
        /// <param name="displayPropertiesKey">displayPropertiesKey</param>
        /// <param name="tzoffset">timezone offset</param>
        /// <returns>Updated Smart Docs Result object with updated work items</returns>
        public SmartDocsResult RemoveSection(string sectionForRemoveUniqueIds, string filePath, string displayPropertiesKey, float tzoffset)
        {
            DebugLogger.LogStart("SmartDocsService", "RemoveSection");
            SmartDocsResult updateResult = new SmartDocsResult();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                SmartDocsRepository smartDocsRepository = this.SmartDocsRepositoryFactory(persistenceServer, FileType.SmartDocs.ToString());
                // The unique ids arrive as one string; the repository splits it and returns the
                // refreshed document together with the updated work items.
                updateResult = smartDocsRepository.RemoveSection(sectionForRemoveUniqueIds, filePath, displayPropertiesKey, tzoffset);
            }
            catch (Exception error)
            {
                // On failure the empty result created above is returned, so the client gets no
                // sections and no error.
                DebugLogger.LogError(error);
            }

            DebugLogger.LogEnd("SmartDocsService", "RemoveSection");
            return updateResult;
        }

        /// <summary>
        /// Indents the Smartdoc section(s)
        /// </summary>
        /// <param name="smartDocsSection">the  smartdoc section info</param>
        /// <param name="displayPropertiesKey">the Display properties key</param>
        /// <param name="tzoffset">The timezone offset</param>
        /// <returns>the updated smart doc result with latest data</returns>
        public SmartDocsResult IndentSection(SmartDocsIdentOutdentSectionInfo smartDocsSection, string displayPropertiesKey, float tzoffset)
        {
            DebugLogger.LogStart("SmartDocsService", "IndentSection");
            SmartDocsResult smartDocsResult = new SmartDocsResult();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                SmartDocsRepository smartDocsRepository = this.SmartDocsRepositoryFactory(persistenceServer, FileType.SmartDocs.ToString());

                // Indent and OutdentSection share the same argument type and flow; only the
                // repository method differs.
                smartDocsResult = smartDocsRepository.IndentSection(smartDocsSection, displayPropertiesKey, tzoffset);
            }
            catch (Exception error)
            {
                DebugLogger.LogError(error);
            }

            DebugLogger.LogEnd("SmartDocsService", "IndentSection");
            return smartDocsResult;
        }

        /// <summary>
        /// Outdents the Smartdoc section(s)
        /// </summary>
        /// <param name="smartDocsSection">the  smartdoc section info</param>
        /// <param name="displayPropertiesKey">the Display properties key</param>
        /// <param name="tzoffset">The timezone offset</param>
        /// <returns>the updated smart doc result with latest data</returns>
        public SmartDocsResult OutdentSection(SmartDocsIdentOutdentSectionInfo smartDocsSection, string displayPropertiesKey, float tzoffset)
        {
            DebugLogger.LogStart("SmartDocsService", "OutdentSection");
            SmartDocsResult smartDocsResult = new SmartDocsResult();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                SmartDocsRepository smartDocsRepository = this.SmartDocsRepositoryFactory(persistenceServer, FileType.SmartDocs.ToString());
                // Failures are logged and swallowed as in IndentSection, returning the empty
                // result.
                smartDocsResult = smartDocsRepository.OutdentSection(smartDocsSection, displayPropertiesKey, tzoffset);
            }
            catch (Exception error)
            {
                DebugLogger.LogError(error);
            }

            DebugLogger.LogEnd("SmartDocsService", "OutdentSection");
            return smartDocsResult;
        }

        /// <summary>
        /// Function that to update the Smartdoc sections while Drag and save
        /// </summary>
        /// <param name="smartDocsSectionCollection">The entire smartdoc section collection (as List); its first item is the targeted parent section</param>
        /// <param name="dragType">The movement type, as a enum</param>
        /// <param name="displayPropertiesKey">the Display properties key</param>
        /// <param name="tzoffset">the timezone offset</param>
        /// <returns>the updated smartdoc collection with latest data</returns>
        public async Task<SmartDocsResult> UpdateSectionThroughDrag(SmartDocsSectionCollection smartDocsSectionCollection, DragType dragType, string displayPropertiesKey, float tzoffset = 0)
        {
            DebugLogger.LogStart("SmartDocsService", "UpdateSectionThroughDrag");
            SmartDocsResult smartDocsResult = new SmartDocsResult();
            try
            {
                // Precondition: the collection holds at least one item, the target parent section
                // first, and the moved sections after it. Example: [P, A, B] gives target P and
                // moves [A, B]. A null or empty collection throws here, is logged, and the empty
                // result is returned.
                SmartDocsSection targetSection = smartDocsSectionCollection[0];
                // Removing the target changes the caller's collection in place, so what reaches
                // the repository holds only the sections being moved.
                smartDocsSectionCollection.RemoveAt(0);

                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                SmartDocsRepository smartDocsRepository = this.SmartDocsRepositoryFactory(persistenceServer, FileType.SmartDocs.ToString());
                smartDocsResult = smartDocsRepository.UpdateSectionThroughDrag(smartDocsSectionCollection, targetSection, dragType, displayPropertiesKey, tzoffset);
            }
            catch (Exception error)
            {
                DebugLogger.LogError(error);
            }

            DebugLogger.LogEnd("SmartDocsService", "UpdateSectionThroughDrag");
            return smartDocsResult;
        }

        /// <summary>
        /// Gets the Display Properties of the specified work item id.
        /// </summary>
        /// <param name="guids">The Smartdoc unique ids</param>
        /// <param name="displayPropertiesKey">The Display Properties Key</param>
        /// <returns>Dictionary of data</returns>
        public UpdateWorkItemCollection GetDisplayProperties(string guids, string displayPropertiesKey)
        {
            DebugLogger.LogStart("SmartDocsService", "GetDisplayProperties");
            UpdateWorkItemCollection results = new UpdateWorkItemCollection();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                // If no persistence server is available the call is skipped and an empty
                // collection is returned instead of an error.
                if (persistenceServer != null)
                {
                    SmartDocsRepository smartDocsRepository = this.SmartDocsRepositoryFactory(persistenceServer, FileType.SmartDocs.ToString());
                    // guids is a single string of section unique ids; the repository resolves
                    // their display properties for the given key.
                    results = smartDocsRepository.GetSectionsDisplayProperties(guids, displayPropertiesKey);
                }
            }
            catch (Exception error)
            {
                DebugLogger.LogError(error);
            }

            DebugLogger.LogEnd("SmartDocsService", "GetDisplayProperties");
            return results;
        }

        /// <summary>
        /// Function to Update Smart docs template
        /// </summary>
        /// <param name="filePath">File Path</param>
        /// <returns>Wastatus code an enum</returns>
        public WAStatusCode UpdateTemplate(string filePath)
        {
            DebugLogger.LogStart("SmartDocsService", "UpdateTemplate");
            // Starts as FileTemplateFail, which is also what is returned if the repository call
            // itself throws.
            WAStatusCode result = WAStatusCode.FileTemplateFail;
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                SmartDocsRepository smartDocsRepository = this.SmartDocsRepositoryFactory(persistenceServer, FileType.SmartDocs.ToString());
                result = smartDocsRepository.UpdateTemplate(filePath);

                // Return if the result is templatefound
                if (result == WAStatusCode.TemplateFound)
                {
                    return result;
                }

                // Defaults used for any status not matched below: empty details with 404 NotFound.
                string details = string.Empty;
                HttpStatusCode statusCode = HttpStatusCode.NotFound;
                if (result == WAStatusCode.FileTemplateFail)
                {
                    details = "Template not found.";
                    statusCode = HttpStatusCode.NotFound;
                }
                else if (result == WAStatusCode.TemplateNotUpdated)
                {
                    // Example: TemplateNotUpdated becomes HTTP 304 NotModified with a retry
                    // message, while FileTemplateFail and TemplateGuidNotFound both become 404.
                    details = "Template not updated,please try again.";
                    statusCode = HttpStatusCode.NotModified;
                }
                else if (result == WAStatusCode.TemplateGuidNotFound)
                {
                    details = "Template guid is missing in Smart Document Template.";
                    statusCode = HttpStatusCode.NotFound;
                }

                // Status carries the numeric WAStatusCode, so the client can tell cases apart even
                // when they share an HTTP status.
                ExceptionDetails details1 = new ExceptionDetails() { Details = details, Status = (int)result };
                DebugLogger.LogDebug("SmartDocService.UpdateTemplate::End");
                // Thrown inside the try, then caught and rethrown by the first catch so it reaches
                // the client; the debug line above stands in for the skipped end log entry.
                throw new WebFaultException<ExceptionDetails>(details1, statusCode);
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                throw;
            }
            catch (Exception error)
            {
                // Other exceptions are logged, and the method returns whatever status result held
                // at that point.
                DebugLogger.LogError(error);
            }

            DebugLogger.LogEnd("SmartDocsService", "UpdateTemplate");
            return result;
        }

        /// <summary>
        /// Function to Hydrate reports based from workitems meta info
        /// </summary>
        /// <param name="workItemInfos">work item details</param>
        /// <param name="tzoffset">Time Zone Offset</param>
        /// <returns>zip package</returns>
        public ExportFileResult GetHMSmartReportDatasource(SmartReportParamCollection workItemInfos, float tzoffset)
        {
            DebugLogger.LogStart("SmartDocsService", "GetHMSmartReportDatasource");
            string filePath = string.Empty;
            ExportFileResult exportFileResult = new ExportFileResult();
            try
            {
                // Logs the incoming request's details before any work is done.
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else if (workItemInfos == null || workItemInfos.AllWorkItemIDs == null || workItemInfos.AllWorkItemIDs.Count == 0 || workItemInfos.WorkItemList == null || workItemInfos.WorkItemList.Count == 0)
                {
                    DebugLogger.LogDebug("No workitem info.");
                }
                else
                {
                    DebugLogger.LogDebug("work item info count: " + workItemInfos.AllWorkItemIDs.Count);

                    // Static repository method, so no repository instance or OnGetWorkItemType
                    // handler is involved here.
                    exportFileResult = SmartDocsRepository.GenerateHMSmartReportDatasource(persistenceServer, workItemInfos, tzoffset);
                }
            }
            catch (WebFaultException<ExceptionDetails> webFaultError)
            {
                // Web faults are rethrown to keep their status for the client; other exceptions
                // are logged and the empty result is returned.
                throw webFaultError;
            }
            catch (Exception error)
            {
                DebugLogger.LogError(error);
            }

            DebugLogger.LogEnd("SmartDocsService", "GetHMSmartReportDatasource");
            return exportFileResult;
        }

        /// <summary>
        /// Generate Smart report through job.
        /// </summary>
        /// <param name="tokenKey">auth key</param>
        /// <param name="jobGuid">job id</param>
        /// <param name="workItemInfos">workitem Info</param>
        public void GenerateSmartReportJob(string tokenKey, string jobGuid, string workItemInfos)
        {
            DebugLogger.LogStart("SmartDocsService", "GenerateSmartReportJob");
            string workResult = string.Empty;
            ExportFileResult exportFileResult = new ExportFileResult();
            // Times the whole job, including deserialization and report generation, for the debug
            // line after the try.
            Stopwatch stopWatch = new Stopwatch();
            try
            {
                stopWatch.Start();
                // The parameters arrive as a serialized string and are turned back into a
                // SmartReportParamCollection here.
                SmartReportParamCollection smartReportParams = CommonUtility.Deserialize<SmartReportParamCollection>(workItemInfos);
                // The persistence server is built from the tokenKey argument instead of the
                // current request's header.
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, tokenKey);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else if (smartReportParams == null || smartReportParams.AllWorkItemIDs == null || smartReportParams.AllWorkItemIDs.Count == 0 || smartReportParams.WorkItemList == null || smartReportParams.WorkItemList.Count == 0)
                {
                    DebugLogger.LogDebug("No workitem info.");
                }
                else
                {
                    DebugLogger.LogDebug("work item info count: " + smartReportParams.AllWorkItemIDs.Count);
                    // The timezone offset is fixed at 0 for job-generated reports.
                    exportFileResult = SmartDocsRepository.GenerateHMSmartReportDatasource(persistenceServer, smartReportParams, 0);
                    // The built report is serialized and wrapped in a Success job result for the
                    // cache.
                    workResult = new TraceabilityService().GetJobResultData(CommonUtility.Serialize<ExportFileResult>(exportFileResult), JobStatusTypes.Success, null);
                }
            }
            catch (WebFaultException<ExceptionDetails> webFaultError)
            {
                // A web fault produces a Failed result that carries the fault's details.
                workResult = new TraceabilityService().GetJobResultData(string.Empty, JobStatusTypes.Failed, webFaultError.Detail);
                DebugLogger.LogError(webFaultError);
            }
            catch (Exception error)
            {
                // Any other exception produces a Failed result with no details.
                workResult = new TraceabilityService().GetJobResultData(string.Empty, JobStatusTypes.Failed, null);
                DebugLogger.LogError(error);
            }

            stopWatch.Stop();
            // Minutes, Seconds and Milliseconds are TimeSpan components, not totals: a run of 1 h
            // 5 min 3 s 20 ms logs as 5:3:20.
            DebugLogger.LogDebug(string.Format("Time taken to Get Smart Report is {0}:{1}:{2} min:secs:mil ", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));
            // The result is cached whether the job succeeded or not, under the job guid with a
            // fixed prefix, and kept for six hours. A built report is cached as a Success result
            // that carries the serialized report.
            RedisHelper.SaveInCache("jobresultprefix" + jobGuid, workResult, TimeSpan.FromHours(6));
            DebugLogger.LogEnd("SmartDocsService", "GenerateSmartReportJob");
        }

        /// <summary>
        /// Called when smart report job was completed.
        /// </summary>
        public void JobCompleted()
        {
            // Only writes start and end log entries; nothing else happens on completion.
            DebugLogger.LogStart("SmartDocsService", "JobCompleted");
            DebugLogger.LogEnd("SmartDocsService", "JobCompleted");
        }

        /// <summary>
        /// Get workitem values For Property type
        /// </summary>
        /// <param name="type">Property type</param>
        /// <returns>json string</returns>
        public string GetWorkItemTypes(string type)
        {
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            // Requires a live HTTP request; HttpContext.Current is used to read the caller's token
            // key.
            string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            return BALCommon.GetWorkItemForType(type, persistenceServer, tokenKey);
        }

        /// <summary>
        /// Generate Document From HTML
        /// </summary>
        /// <param name="smartDocExportFileInfo">SmartDocs To HTML Export File Info</param>
        /// <param name="displayPropertiesKey">The Display Properties Key</param>
        /// <returns>Operation Result<see cref="OperationResult"/></returns>
        public ExportFileResult GenerateDocument(SmartDocExportFileInfo smartDocExportFileInfo, string displayPropertiesKey)
        {
            DebugLogger.LogStart("SmartDocsService", "GenerateDocument");
            // Starts as a failure; the repository's result replaces it, and a DMS upload can then
            // override its Success flag.
            ExportFileResult exportFileResult = new ExportFileResult() { Success = false };
            string oauthToken = string.Empty;
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                SmartDocsRepository smartDocsRepository = this.SmartDocsRepositoryFactory(persistenceServer, FileType.SmartDocs.ToString());

                exportFileResult = smartDocsRepository.GenerateDocument(smartDocExportFileInfo, displayPropertiesKey);

                // Only when the client asks to save in DMS is the generated file uploaded;
                // otherwise the repository's result is returned as is.
                if (smartDocExportFileInfo.IsSaveInDMS)
                {
                    string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];
                    CommonRepository commonRepository = new CommonRepository(persistenceServer);
                    // loading session object
                    if (OAuthClient.IsAuthorize(tokenKey))
                    {
                        OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                        if (tokenManager.IsSessionExists(tokenKey))
                        {
                            WorkSpaceSession session = tokenManager.GetSession(tokenKey);
                            if (session.User != null)
                            {
                                DebugLogger.LogInfo(string.Format("Session.User.Name:{0}", session.User.Login));
                                oauthToken = session.User.OAuthAccessToken;
                            }
                            else
                            {
                                // Reached when the session exists but its User is null.
                                DebugLogger.LogDebug("session is null");
                            }
                        }
                    }

                    // The uploaded name is DocName plus a dot plus DocType, for example Spec and
                    // docx give Spec.docx; the local path of the generated file is what is sent.
                    DocumentManagementResponse documentManagementResponse = commonRepository.UploadDMSFile(oauthToken, exportFileResult.FilesPath.LocalPath, smartDocExportFileInfo.RepoFolderPath, smartDocExportFileInfo.DocName + "." + smartDocExportFileInfo.DocType, smartDocExportFileInfo.IsOverWrite);
                    // The DMS response's message and code replace the generation result's values,
                    // so the client sees the upload outcome.
                    exportFileResult.Message = documentManagementResponse.message;
                    // Success is the inverse of the isError field of the response.
                    exportFileResult.Success = !documentManagementResponse.isError;
                    exportFileResult.Code = documentManagementResponse.code;
                }

                DebugLogger.LogEnd("SmartDocsService", "GenerateDocument");
                return exportFileResult;
            }
            catch (Exception error)
            {
                // Returns exportFileResult as it stood when the failure happened: the initial
                // failure, or the generated result if the error came during upload.
                DebugLogger.LogError(error);
                DebugLogger.LogEnd("SmartDocsService", "GenerateDocument");
                return exportFileResult;
            }
        }

        /// <summary>
        /// ExternalSmartDocsCreation API
        /// </summary>
        /// <param name="documentDetails">documentDetails contains project name,source type path,keep inter-relationship,source file name and source sheet name</param>
        /// <returns>Operation Result <see cref="OperationResult"/></returns>
        public OperationResult ExternalSmartDocsCreation(DocumentDetailsRestApi documentDetails)
        {
            DebugLogger.LogStart("SmartDocsService", "ExternalSmartDocsCreation");
            // Starts as Success, which is also what is returned if the retry below is skipped.
            OperationResult opResult = new OperationResult(OperationStatusTypes.Success);
            IPersistenceServer persistenceServer = null;
            SmartDocsRepository smartDocsRepository = null;
            string rootId = null;
            try
            {
                persistenceServer = BALCommon.GetPersistenceServer();
                smartDocsRepository = new SmartDocsRepository(persistenceServer, FileType.SmartDocs.ToString());
                // With AutoRootCreation the repository creates the document without a root id;
                // otherwise a SmartDocs root work item id is looked up first and passed in.
                if (documentDetails.AutoRootCreation)
                {
                    opResult = smartDocsRepository.CreateNewSmartDocsDocument(documentDetails);
                }
                else
                {
                    rootId = BALCommon.GetWorkItemForType(FileType.SmartDocs.ToString(), persistenceServer);
                    opResult = smartDocsRepository.CreateNewSmartDocsDocument(documentDetails, rootId);
                }
            }
            catch (WebFaultException<ExceptionDetails> we)
            {
                // The numeric Status is turned into its string form and parsed back into a
                // WAStatusCode.
                WAStatusCode statusCode = (WAStatusCode)Enum.Parse(typeof(WAStatusCode), we.Detail.Status.ToString());
                // WorkItemFetchFailed is retried once with an explicit root lookup; an exception
                // thrown by the retry is not handled by the catch below and goes straight to the
                // caller.
                if (statusCode == WAStatusCode.WorkItemFetchFailed)
                {
                    // If the server or repository was never created the retry is skipped and the
                    // initial Success result is returned.
                    if (persistenceServer != null && smartDocsRepository != null)
                    {
                        rootId = BALCommon.GetWorkItemForType(FileType.SmartDocs.ToString(), persistenceServer);
                        opResult = smartDocsRepository.CreateNewSmartDocsDocument(documentDetails, rootId);
                    }
                }
                else
                {
                    // Any other web fault is passed to the caller.
                    throw we;
                }
            }
            catch (Exception error)
            {
                DebugLogger.LogError(error);
                // Non-fault exceptions are logged and rethrown, so the end log entry is not
                // written on failure.
                throw error;
            }

            DebugLogger.LogEnd("SmartDocsService", "ExternalSmartDocsCreation");
            return opResult;
        }

        /// <summary>
        /// To change smartdocs file template
        /// </summary>
        /// <param name="info">
        ///   <see cref="ChangeTemplateInfo"/>
        /// </param>
        /// <returns></returns>
        public WAStatusCode ChangeTemplate(ChangeTemplateInfo info)
        {
            DebugLogger.LogStart("SmartDocsService", "ChangeTemplate");
            // FileTemplateFail is the fallback returned when the repository call throws a
            // non-fault exception.
            WAStatusCode result = WAStatusCode.FileTemplateFail;
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                SmartDocsRepository smartDocsRepository = this.SmartDocsRepositoryFactory(persistenceServer, FileType.SmartDocs.ToString());
                result = smartDocsRepository.ChangeTemplate(info);
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                // Web faults from the repository pass through with their status; other exceptions
                // are logged and the fallback status is returned.
                throw;
            }
            catch (Exception error)
            {
                DebugLogger.LogError(error);
            }

            DebugLogger.LogEnd("SmartDocsService", "ChangeTemplate");
            return result;
        }
    }
}
