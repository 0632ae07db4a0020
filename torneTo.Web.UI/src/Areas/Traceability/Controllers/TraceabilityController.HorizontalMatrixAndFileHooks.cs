/*
 * Fetches horizontal matrix data from a remote traceability service, keeps per-user traceability
 * state in the ASP.NET session, and supplies the file and work-item hooks that the shared
 * file-management and work-item code calls. The three fetch methods each POST a field list as JSON
 * to a different service endpoint, with the user's time-zone offset in the query string. Each
 * stores its outcome in the session slot behind CurrentHorizontalTraceabilityDataSource and
 * records any service error in mLastExceptionOccured. The file explorer state is a session
 * dictionary keyed first by collection URI and then by project URI plus team name.
 * TraceabilityInfoCollection and FilesAndFolderCollection read and fill that slot, and
 * FilesAndFolderCollection can load it from a background job's result in Redis. Most hooks only
 * return Success, but the discard-checkout pair returns Failed.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Utilities;
using Microsoft.ApplicationInsights;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.Traceability.Controllers
{
    public partial class TraceabilityController : BaseController, IFileManagement, IWIManagment, ICountableComponent, IJobManagement, ISmartReportGenerator
    {
        #region Horizontal Matrix APIs - Apis and Service Methods for fetching Horizontal Matrix datasource

        /// <summary>
        /// Builds the query-based matrix by posting the whole field list to the service. It has
        /// three outcomes. If the call succeeds, it returns the deserialized source and stores it
        /// in the session, or an empty source if the body deserializes to null. If the service
        /// returns error details, it returns null, leaves the error in mLastExceptionOccured and
        /// stores an empty source in the session. If an exception occurs, it returns null and
        /// clears the session slot. Callers can therefore tell failure from empty data by a null
        /// return.
        /// </summary>
        private async Task<HorizontalMatrixDataSource> GetHorizontalMatrixQueryBasedTypeDataSourceFromService(List<HorizontalMatrixQueryBasedTypeField> hmCustomFields)
        {
            DebugLogger.LogDebug("TraceabilityController.GetHorizontalMatrixQueryBasedTypeDataSourceFromService: Start");
            DebugLogger.LogDebug("QueryGuid: " + (hmCustomFields != null && hmCustomFields.Count > 0 ? hmCustomFields[0].QueryGuid.ToString() : string.Empty));
            HorizontalMatrixDataSource gridDataSource = null;
            // Reset first so that after the call, mLastExceptionOccured holds only an error from
            // this request, or null.
            mLastExceptionOccured = null;

            // Only the first entry's QueryGuid is checked; later entries are sent as they are. No
            // request is made and the session slot is left unchanged.
            if (hmCustomFields == null || hmCustomFields.Count == 0 || hmCustomFields[0].QueryGuid == Guid.Empty)
            {
                DebugLogger.LogDebug("queryGuid should not be empty");
                DebugLogger.LogDebug("TraceabilityController.GetHorizontalMatrixQueryBasedTypeDataSourceFromService: End");
                return gridDataSource;
            }

            // The offset goes in the query string, so a setting of 5.5 yields
            // "...DataSource?tzoffset=5.5" and the service can shift dates for this user.
            float tzOffset = GetTimeZoneOffsetByUtcSetting();
            string serviceActionUrl = String.Format("/Horizontal/GetHorizontalMatrixQueryBasedTypeDataSource?tzoffset=" + tzOffset.ToString());
            // ApiUrl is an absolute URI (service address + SERVICE_TRACEABILITY + action path), so
            // HttpClient uses it as is and does not combine it with BaseAddress.
            string ApiUrl = string.Format("{0}{1}{2}", mServiceAddress,SERVICE_TRACEABILITY, serviceActionUrl);
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // The request may run for up to 30 minutes. If it runs longer, HttpClient
                    // cancels it and the resulting exception is handled by the catch blocks below,
                    // which clear the session slot.
                    client.Timeout = TimeSpan.FromMinutes(30);

                    // Blocking on .Result wraps any failure in an AggregateException, which is why
                    // a dedicated catch unwraps InnerException for the log.
                    HttpResponseMessage response = client.PostAsJsonAsync(ApiUrl, hmCustomFields).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        gridDataSource = await response.Content.ReadAsAsync<HorizontalMatrixDataSource>();
                        // The session copy is what later actions read, so it is updated together
                        // with the return value.
                        CurrentHorizontalTraceabilityDataSource = gridDataSource;
                        if (gridDataSource == null)
                        {
                            gridDataSource = new HorizontalMatrixDataSource();
                            CurrentHorizontalTraceabilityDataSource = gridDataSource;
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        // A failed status is expected to carry a serialized ExceptionDetails body.
                        // A body that cannot be read that way throws into the catch blocks.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        // The session gets an empty source while the method still returns null, so
                        // views reading the session render an empty grid instead of data from an
                        // earlier request.
                        CurrentHorizontalTraceabilityDataSource = new HorizontalMatrixDataSource();
                        if (mLastExceptionOccured == null)
                        {
                            // With no error details available, this throws HttpRequestException
                            // for the failed status; the general catch then logs it and nulls the
                            // session slot.
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                // Clearing the slot on any exception stops a data source from an earlier request
                // being shown as if it were the result of this one.
                CurrentHorizontalTraceabilityDataSource = null;
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                CurrentHorizontalTraceabilityDataSource = null;
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("TraceabilityController.GetHorizontalMatrixQueryBasedTypeDataSourceFromService: End");
            return gridDataSource;
        }

        /// <summary>
        /// Same request and result handling as the query-based fetch, but it targets the
        /// typed-data-source endpoint and only requires a non-empty list, not a QueryGuid.
        /// </summary>
        private async Task<HorizontalMatrixDataSource> GetHorizontalMatrixDataSourceFromService(List<HorizontalMatrixCustomField> hmCustomFields)
        {
            DebugLogger.LogDebug("TraceabilityController.GetHorizontalMatrixDataSource: Start");
            DebugLogger.LogDebug("workItemTypes: " + hmCustomFields?.ToString());
            HorizontalMatrixDataSource gridDataSource = null;
            mLastExceptionOccured = null;

            if (hmCustomFields == null || hmCustomFields.Count == 0)
            {
                DebugLogger.LogDebug("queryGuid should not be empty");
                DebugLogger.LogDebug("TraceabilityController.GetHorizontalMatrixDataSource: End");
                return gridDataSource;
            }

            float tzOffset = GetTimeZoneOffsetByUtcSetting();
            string serviceActionUrl = String.Format("/Horizontal/GetHorizontalMatrixTypedDataSource?tzoffset=" + tzOffset.ToString());
            string ApiUrl = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_TRACEABILITY, serviceActionUrl);
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = TimeSpan.FromMinutes(30);

                    HttpResponseMessage response = client.PostAsJsonAsync(ApiUrl, hmCustomFields).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        gridDataSource = await response.Content.ReadAsAsync<HorizontalMatrixDataSource>();
                        CurrentHorizontalTraceabilityDataSource = gridDataSource;
                        if (gridDataSource == null)
                        {
                            gridDataSource = new HorizontalMatrixDataSource();
                            CurrentHorizontalTraceabilityDataSource = gridDataSource;
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        // As in the other fetch methods, an empty source goes to the session while
                        // null is returned; callers check mLastExceptionOccured for the reason.
                        CurrentHorizontalTraceabilityDataSource = new HorizontalMatrixDataSource();
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                CurrentHorizontalTraceabilityDataSource = null;
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                CurrentHorizontalTraceabilityDataSource = null;
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("TraceabilityController.GetHorizontalMatrixDataSource: End");
            return gridDataSource;
        }

        /// <summary>
        /// Same flow as the other two fetch methods against the test-report endpoint. It uses the
        /// LogStart/LogEnd pair instead of plain debug lines.
        /// </summary>
        private async Task<HorizontalMatrixDataSource> GetHorizontalMatrixTestReportTypeDataSourceFromService(List<HorizontalMatrixCustomField> hmCustomFields)
        {
            DebugLogger.LogStart("TraceabilityController", "GetHorizontalMatrixTestReportTypeDataSourceFromService");
            DebugLogger.LogDebug("workItemTypes: " + hmCustomFields?.ToString());
            HorizontalMatrixDataSource gridDataSource = null;
            mLastExceptionOccured = null;

            if (hmCustomFields == null || hmCustomFields.Count == 0)
            {
                DebugLogger.LogDebug("queryGuid should not be empty");
                DebugLogger.LogEnd("TraceabilityController", "GetHorizontalMatrixTestReportTypeDataSourceFromService");
                return gridDataSource;
            }

            float tzOffset = GetTimeZoneOffsetByUtcSetting();
            string serviceActionUrl = String.Format("/Horizontal/GetHorizontalMatrixTestReportDatasource?tzoffset=" + tzOffset.ToString());
            string ApiUrl = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_TRACEABILITY, serviceActionUrl);
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = TimeSpan.FromMinutes(30);

                    // Synchronous wait again, so transport failures reach the AggregateException
                    // catch with the real cause in InnerException.
                    HttpResponseMessage response = client.PostAsJsonAsync(ApiUrl, hmCustomFields).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        gridDataSource = await response.Content.ReadAsAsync<HorizontalMatrixDataSource>();
                        CurrentHorizontalTraceabilityDataSource = gridDataSource;
                        if (gridDataSource == null)
                        {
                            gridDataSource = new HorizontalMatrixDataSource();
                            CurrentHorizontalTraceabilityDataSource = gridDataSource;
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        CurrentHorizontalTraceabilityDataSource = new HorizontalMatrixDataSource();
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                CurrentHorizontalTraceabilityDataSource = null;
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                CurrentHorizontalTraceabilityDataSource = null;
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("TraceabilityController", "GetHorizontalMatrixTestReportTypeDataSourceFromService");
            return gridDataSource;
        }
        #endregion

        #region private APIS
        /// <summary>
        /// Stores value under the current collection and project, creating whichever dictionary
        /// level is missing and overwriting an existing entry. With TfsServerURL "S",
        /// ProjectCollectionName "C", ProjectUri "P" and TeamName "T", the outer key is "S/C" and
        /// the inner key "PT". With an empty team name the inner key is just "P", so each team of a
        /// project gets its own slot.
        /// </summary>
        private void SetTraceabilityInfoCollection(ScItemCollection value)
        {
            string collectionURI = $"{TfsServerURL}/{ProjectCollectionName}";
            Dictionary<string, Dictionary<string, ScItemCollection>> allFilesinfo = AllTraceabilityFilesinfo;
            if (allFilesinfo == null)
            {
                allFilesinfo = new Dictionary<string, Dictionary<string, ScItemCollection>>();
                Dictionary<string, ScItemCollection> projectValue = new Dictionary<string, ScItemCollection>();
                // The session holds nothing yet, so both levels are created with this single
                // entry.
                projectValue.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), value);
                allFilesinfo.Add(collectionURI, projectValue);
            }
            else if (allFilesinfo.ContainsKey(collectionURI))
            {
                Dictionary<string, ScItemCollection> projectValue = allFilesinfo[collectionURI];
                if (projectValue.ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                {
                    // An existing entry is replaced rather than merged with the new collection.
                    projectValue[ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)] = value;
                }
                else
                {
                    projectValue.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), value);
                }
            }
            else
            {
                Dictionary<string, ScItemCollection> projectValue = new Dictionary<string, ScItemCollection>();
                projectValue.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), value);
                allFilesinfo.Add(collectionURI, projectValue);
            }
            // Assigning back is required when the outer dictionary was newly created. In the other
            // branches it writes the same, already mutated, instance to the session.
            AllTraceabilityFilesinfo = allFilesinfo;

        }

        /// <summary>
        /// Reads the slot written by SetTraceabilityInfoCollection using the same key construction.
        /// It returns null when the session dictionary, the collection key or the project/team key
        /// is absent.
        /// </summary>
        private ScItemCollection GetTraceabilityInfoCollection()
        {
            string collectionURI = $"{TfsServerURL}/{ProjectCollectionName}";
            if (AllTraceabilityFilesinfo != null)
            {
                if (AllTraceabilityFilesinfo.ContainsKey(collectionURI))
                {
                    Dictionary<string, ScItemCollection> projectValue = AllTraceabilityFilesinfo[collectionURI];
                    if (projectValue.ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                    {
                        return projectValue[ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)];
                    }
                }
            }
            return null;

        }
        #endregion

        /// <summary>
        /// Marks the traceability tab as active by storing the tab constant in SelectedTab.
        /// </summary>
        public void SetSelectedTab()
        {
            SelectedTab = CONST_TRACEABILITY_TAB_STRING;
        }

        #region Properties

        /// <summary>
        /// Typed view over the session entry for all explorer file collections. A missing value or
        /// one of another type reads as null, which callers treat as nothing loaded yet.
        /// </summary>
        Dictionary<string, Dictionary<string, ScItemCollection>> AllTraceabilityFilesinfo
        {
            get
            {
                object allFilesinfo = Session[SESSION_ALL_TRACEABILITY_FILES];
                if (allFilesinfo != null && (allFilesinfo is Dictionary<string, Dictionary<string, ScItemCollection>>))
                {
                    return allFilesinfo as Dictionary<string, Dictionary<string, ScItemCollection>>;
                }
                return null;
            }
            set
            {
                Session[SESSION_ALL_TRACEABILITY_FILES] = value;
            }
        }

        /// <summary>
        /// The as-cast yields null when the session entry is absent or holds another type.
        /// </summary>
        TraceabilityGridDataSource CurrentTraceabilityDataSource
        {
            get
            {
                return Session[SESSION_CURRENT_TRACEABILITY_DATASOURCE] as TraceabilityGridDataSource;
            }
            set
            {
                Session[SESSION_CURRENT_TRACEABILITY_DATASOURCE] = value;
            }
        }

        public ScItemCollection TraceabilityInfoCollection
        {
            get
            {
                return GetTraceabilityInfoCollection();
            }
            set
            {
                SetTraceabilityInfoCollection(value);
            }
        }

        /// <summary>
        /// Written by the three fetch methods above. It holds null after an exception and an empty
        /// source after a service-reported failure.
        /// </summary>
        HorizontalMatrixDataSource CurrentHorizontalTraceabilityDataSource
        {
            get
            {
                return Session[SESSION_CURRENT_HORIZONTAL_TRACEABILITY_DATASOURCE] as HorizontalMatrixDataSource;
            }
            set
            {
                Session[SESSION_CURRENT_HORIZONTAL_TRACEABILITY_DATASOURCE] = value;
            }
        }
        /// <summary>
        /// An empty or missing value is returned as "[{}]", so callers always receive a JSON array
        /// with one empty object instead of null.
        /// </summary>
        string CurrentHorizontalTraceabilityCustomFields
        {
            get
            {
                string customFields = Session[SESSION_CURRENT_HORIZONTAL_TRACEABILITY_DATASOURCE_CUSTOMFIELD] as string;
                if (string.IsNullOrEmpty(customFields))
                {
                    customFields = "[{}]";
                }
                return customFields;
            }
            set
            {
                Session[SESSION_CURRENT_HORIZONTAL_TRACEABILITY_DATASOURCE_CUSTOMFIELD] = value;
            }
        }


        #endregion
        #region IFileManagement Events, Methods and Properties

        /// <summary>
        /// File-management pre-hook; nothing is checked here, so file creation always proceeds.
        /// </summary>
        public OperationResult BeforeCreateFile(string fileName, string fileType, string parentPath)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        /// <summary>
        /// Returns Failed only for a null item. Otherwise it adds the new file under parentPath to
        /// the session-held collection through AddScitemInSession.
        /// </summary>
        public OperationResult AfterCreateFile(ScItem scFileItem, string fileType, string parentPath)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            string collectionURI = $"{TfsServerURL}/{ProjectCollectionName}";
            if (scFileItem != null)
            {
                AddScitemInSession(scFileItem, parentPath);
                result = new OperationResult(OperationStatusTypes.Success);
            }

            return result;
        }
        public OperationResult BeforeGetFile()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult AfterGetFile()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult BeforeEditFile()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult AfterEditFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult BeforeSaveFile()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult AfterSaveFile()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult BeforeCheckInFile()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult AfterCheckInFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeSilentFileUpdate()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult AfterSilentFileUpdate()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Always returns Success. The payload is null when the current collection and project have
        /// no cached collection, and it is the cached ScItemCollection when they do.
        /// </summary>
        public OperationResult BeforePopulateFolderExplorer()
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            string collectionURI = $"{TfsServerURL}/{ProjectCollectionName}";
            Dictionary<string, Dictionary<string, ScItemCollection>> fileInfo = AllTraceabilityFilesinfo;
            if (fileInfo == null || (!fileInfo.ContainsKey(collectionURI) || !fileInfo[collectionURI].ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName))))
            {
                result = new OperationResult(OperationStatusTypes.Success, null);
            }
            else
            {
                ScItemCollection fileCollection = fileInfo[collectionURI][ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)];
                result = new OperationResult(OperationStatusTypes.Success, fileCollection);
            }
            return result;
        }
        /// <summary>
        /// Caches the explorer tree that was just loaded under the current collection/project key,
        /// so the next BeforePopulateFolderExplorer call can return it.
        /// </summary>
        public OperationResult AfterPopulateFolderExplorer(ScItemCollection scItemCollection)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            TraceabilityInfoCollection = scItemCollection;
            return result;
        }
        public OperationResult BeforePopulateDraftExplorer()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult AfterPopulateDraftExplorer()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Both discard-checkout hooks return Failed, unlike the other pass-through hooks.
        /// </summary>
        public OperationResult BeforeDiscardCheckout()
        {
            return new OperationResult(OperationStatusTypes.Failed);
        }
        public OperationResult AfterDiscardCheckout(string serverPath, ScItemStatus scItemStatus)
        {
            return new OperationResult(OperationStatusTypes.Failed);
        }

        /// <summary>
        /// Returns the cached file collection for the current project, filtered through
        /// GetFileCollection with "All". When nothing is cached, it first tries to fill the cache.
        /// If Redis has no job key for this token, it loads the tree synchronously through
        /// FileManagementController. If a job key exists, it waits for that job and reads its
        /// serialized result from Redis. If the cache is still empty afterwards, an empty
        /// collection is returned.
        /// </summary>
        public ScItemCollection FilesAndFolderCollection
        {
            get
            {
                string collectionURI = $"{TfsServerURL}/{ProjectCollectionName}";
                string projectName = ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName);
                if ((AllTraceabilityFilesinfo == null || !AllTraceabilityFilesinfo.ContainsKey(collectionURI)) || !AllTraceabilityFilesinfo[collectionURI].ContainsKey(projectName))
                {
                    FileManagementController controller = new FileManagementController();
                    var fileType = FileType.Traceability.ToString();
                    // Sharing this ControllerContext gives the helper controller the same request
                    // and session as this one.
                    controller.ControllerContext = this.ControllerContext;
                    // The key is the user's TokenKey joined with the traceability job-id constant,
                    // so each token tracks its own background job.
                    string key = $"{TokenKey}{ALL_FOLDER_EXPLORER_HIERARCHY_TRACEABILITY_JOB_ID}";
                    if (!RedisHelper.KeyExist(key))
                    {
                        // The ActionResult is not used. The recheck below finds data only if this
                        // call stored the collection in the session.
                        ActionResult operationResult = controller.GetFoldersAndFilesCollection(fileType, ComponentName.torneToWebTraceability.ToString()).Result;
                    }
                    else
                    {
                        string traceabilityJobId = RedisHelper.LoadFromCache(key);
                        ScItemCollection fAfCollection = null;

                        // Blocks until the job ends. The cached result is read only when the job
                        // finishes in the Succeeded state.
                        if (JobManager.WaitWhileSucceeded(traceabilityJobId) == JobStates.Succeeded)
                        {
                            // TypeNameHandling.All makes the deserializer create the concrete
                            // ScItem types named in the JSON instead of only the declared base
                            // types.
                            JsonSerializerSettings deserializationsettings = new JsonSerializerSettings
                            {
                                TypeNameHandling = TypeNameHandling.All
                            };
                            fAfCollection = Newtonsoft.Json.JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache($"{TokenKey}{ALL_FOLDER_EXPLORER_HIERARCHY_TRACEABILITY_JOB}"), deserializationsettings);
                        }
                        if (fAfCollection == null)
                        {
                            fAfCollection = new ScItemCollection();
                        }
                        else
                        {
                            // Only a non-null result is written to the session.
                            TraceabilityInfoCollection = fAfCollection;
                        }
                    }

                }
                // Checked again because the branches above may have filled the session slot.
                if (AllTraceabilityFilesinfo != null && AllTraceabilityFilesinfo.ContainsKey(collectionURI) && AllTraceabilityFilesinfo[collectionURI].ContainsKey(projectName))
                {
                    return GetFileCollection(AllTraceabilityFilesinfo[collectionURI][projectName], "All");
                }
                return new ScItemCollection();
            }
        }

        public OperationResult BeforeAddNewFolder()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Adds the new folder to the session-held tree at folderServerPath and always reports
        /// Success with a fixed message.
        /// </summary>
        public OperationResult AfterAddNewFolder(ScItem folder, string folderServerPath, ScItemType type)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            AddScitemInSession(folder, folderServerPath);
            result.Message = "Folder created successfully";
            return result;
        }

        /// <summary>
        /// Returns fileContent unchanged as the payload, so the template is saved with the content
        /// the caller supplied.
        /// </summary>
        public OperationResult BeforeSaveFileAsTemplate(string fileContent, bool overrideTemplate)
        {
            return new OperationResult(OperationStatusTypes.Success, fileContent);
        }

        public OperationResult AfterSaveFileAsTemplate()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// No session entry is removed here; the call reports Success without changing state.
        /// </summary>
        public OperationResult DeleteScItemFromSession(string workItemId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// New traceability files start from an empty JSON object.
        /// </summary>
        public OperationResult GetBlankTemplateFileContent()
        {
            string blankTemplateFileContent = "{}";
            return new OperationResult(OperationStatusTypes.Success, blankTemplateFileContent);
        }
        #endregion
        /// <summary>
        /// Applies a finished copy to the session-held tree for the current project. On any
        /// exception it returns Failed, with the incoming data wrapped as JSON and the exception
        /// message.
        /// </summary>
        public OperationResult AfterCopyCompleted(string data, string result)
        {
            DebugLogger.LogDebug("TraceabilityController.AfterCopyCompleted(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                ScItemCollection ScItemCollection = TraceabilityInfoCollection;
                // Gets the session key and the current collection, so the shared copy logic can
                // update the tree for this component.
                operationResult = AfterCopyOperationCommpleted(data, result, SESSION_ALL_TRACEABILITY_FILES, ScItemCollection);
                // Writes the same instance back under the current collection/project key, so
                // in-place changes from the copy are stored there.
                TraceabilityInfoCollection = ScItemCollection;
            }
            catch (Exception ex)
            {
                JsonResult jsonResult = Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Failed, jsonResult) { Message = ex.Message };
            }
            DebugLogger.LogDebug("TraceabilityController.AfterCopyCompleted(): End");
            return operationResult;
        }

        /// <summary>
        /// Work-item creation hooks have no traceability-specific checks or follow-up and always
        /// report Success.
        /// </summary>
        public OperationResult BeforeCreateWorkItem(string wiType, string wiTitle, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult AfterCreateWorkItem(WorkItemInfo workItemInfo, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeCreateWorkItemFromWorkItemMapping(string wiType, string wiTitle, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult AfterCreateWorkItemFromWorkItemMapping(WorkItemInfo workItemInfo, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        #region Partial Action
        /// <summary>
        /// Returns the startup partial view for the traceability area.
        /// </summary>
        public ActionResult StartupTraceability()
        {
            return PartialView("StartupTraceability");
        }
        #endregion

        #region IWIManagment Events, Methods and Properties
        /// <summary>
        /// Linked-work-item pre-hook; it never blocks link creation.
        /// </summary>
        public OperationResult BeforeCreateLinkedWorkItem(string wiType, string wiTitle, string linkType, string workitemId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult AfterCreateLinkedWorkItem(string wId, string linkedWid, string linkType, WorkItemInfo workItemInfo, LinkInfoCollection linkInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        public OperationResult BeforeCreateLinkToExistingWorkItem(List<int> workitemIds, string workitemId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        /// <summary>
        /// Adds the new links to the traceability data source held for this user through
        /// AddLinkToCurrentDataSource, so the open grid reflects them without reloading. It always
        /// returns Success.
        /// </summary>
        public OperationResult AfterCreateLinkToExistingWorkItem(LinkedWorkItemCollectionModel workItemCollection, string linkType, string wId)
        {
            DebugLogger.LogDebug("TraceabilityController.AfterCreateLinkToExistingWorkItem: Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            AddLinkToCurrentDataSource(workItemCollection, linkType, wId);
            DebugLogger.LogDebug("TraceabilityController.AfterCreateLinkToExistingWorkItem: End");
            return result;
        }
        /// <summary>
        /// Link deletion is not intercepted; the hook always returns Success.
        /// </summary>
        public OperationResult BeforeDeleteLinkBetweenWorkItems()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
        #endregion
    }
}
