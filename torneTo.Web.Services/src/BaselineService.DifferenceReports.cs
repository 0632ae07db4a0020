/*
 * Checks whether a baseline name already exists on the server, and builds two kinds of reports:
 * baseline difference reports and detailed reports for a single baseline. Difference reports are
 * built in two phases. PerformDifferenceReportOperation runs one query-based or baseline-based
 * comparison step and grows RedisPageSize by the pages that step reports. GenerateDifferenceReport
 * then reads pages 1 through RedisPageSize and page 0 back through BalCommonUtility, using the
 * same access token and UserInterfaceRandomNumber, formats date fields and saves the document.
 * GenerateBaselineDetailedReport writes one baseline's HTML, converts it to .docx with
 * GemBox.Document, and falls back to that HTML on failure. Every report file path goes through
 * GetTempFilePath, and the public methods read the "tokenkey" header from HttpContext.Current.
 */
using Integration.Mongo;
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web;
namespace torneTo.Web.Services
{
    public partial class BaselineService : IBaselineService
    {
        /// <summary>
        /// This function help us to check it base line name exisit or not
        /// </summary>
        /// <param name="label"></param>
        /// <returns></returns>
        public bool IsBaselineNameExists(string label)
        {
            // Stays false unless a source-control persistence server answers the lookup, so a
            // failed server creation or a logged exception also yields false.
            bool isBaselineNameExists = false;
            DebugLogger.LogStart("BaselineService", methodName: "IsBaselineNameExists");
            // Ticks count 100-nanosecond units. The difference is later wrapped in a DateTime only
            // so its time components can be logged.
            long time = DateTime.Now.Ticks;
            try
            {
                BALCommon.LogRequestInfo();
                string debugInfoString;
                // The token must pass two checks in order, OAuth authorization and then an
                // existing session, before any settings or credentials are loaded.
                string accessToken = HttpContext.Current.Request.Headers["tokenkey"];
                if (Web.Services.OAuth.OAuthClient.IsAuthorize(accessToken))
                {
                    var consumerTokenManager = Global.TokenManager;
                    if (consumerTokenManager.IsSessionExists(accessToken))
                    {
                        // Project settings and the session user's credentials together feed
                        // CreatePersistanceServer below.
                        IDictionary<string, object> settings = BALCommon.GetProjectSettings();
                        Web.Services.OAuth.WorkSpaceSession session = consumerTokenManager.GetSession(accessToken);
                        Dictionary<string, object> requestCredential = BALCommon.GetCredentials(session.User);

                        IPersistenceServer persistenceServer = null;
                        settings.Add("isTfsUserStakeholder", "false");

                        // On failure, the operation result carries either a message or an
                        // exception object, and whichever one is present is logged. Either way
                        // persistenceServer stays null and the method returns false.
                        OperationResult result = BALCommon.CreatePersistanceServer(settings, requestCredential, accessToken, false);
                        if (result.OperationStatus == OperationStatusTypes.Success)
                        {
                            persistenceServer = result.Tag as IPersistenceServer;
                        }
                        else
                        {
                            if (result.ExceptionObject == null)
                            {
                                DebugLogger.LogError(result.Message);
                            }
                            else
                            {
                                DebugLogger.LogError(result.ExceptionObject);
                            }
                            DebugLogger.LogInfo("Persistance Server is Null.");
                        }

                        // The repository lookup runs only when baselines are kept in source
                        // control. Any other persistence type logs and returns false without
                        // asking the server.
                        if (persistenceServer != null && persistenceServer.BaselinePersistance.IsSourceControl)
                        {
                            IBaselineRepository baselineRepository = new BaselineRepository(persistenceServer);
                            isBaselineNameExists = baselineRepository.IsFileExistsOnServer(label);
                        }
                        else
                        {
                            DebugLogger.LogInfo("Persistance Server is Null.");
                        }
                    }
                    else
                    {
                        debugInfoString = string.Format("Session with TokenKey{0} does not exist", accessToken);
                        DebugLogger.LogInfo(debugInfoString);
                        // A missing session is reported as invalid input, unlike an unauthorized
                        // token, so the caller can tell the two failures apart by status code.
                        throw new CustomWebServiceException(Web.Common.WAStatusCode.InvalidInput, debugInfoString);
                    }
                }
                else
                {
                    debugInfoString = string.Format("Access TokenKey:{0} is  not authroized", accessToken);
                    DebugLogger.LogInfo(debugInfoString);
                    throw new CustomWebServiceException(Web.Common.WAStatusCode.UnAuthorized, debugInfoString);
                }
            }
            catch (CustomWebServiceException)
            {
                // Rethrown so the status code set above reaches the caller. Every other exception
                // is only logged, and the method returns its current value of false.
                throw;
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            time = DateTime.Now.Ticks - time;
            DebugLogger.LogInfo("Time taken to check validname is: " + new DateTime(time).Second.ToString() + "secs.");
            DebugLogger.LogEnd("BaselineService", methodName: "IsBaselineNameExists");
            return isBaselineNameExists;
        }

        /// <summary>
        /// Get the Comaprison result of links/relationships of a work item from differnt source to 
        /// difference target A to target B
        /// </summary>
        /// <param name="workItemsToCompare"></param>
        /// <returns></returns>

        public WorkItemComparisonResult GetWorkItemLinksComparisonPart(WorkItemsToCompare workItemsToCompare)
        {
            DebugLogger.LogStart("BaselineService", methodName: "GetWorkItemLinksComparisonPart");
            long time = DateTime.Now.Ticks;

            // The identifiers and ComparisonPart in workItemsToCompare are read only by the log
            // line below. A null argument therefore throws a NullReferenceException there.
            WorkItemComparisonResult result = new WorkItemComparisonResult();

            time = DateTime.Now.Ticks - time;
            // With ComparisonPart "Links", first item 12 at revision 3 and second item 12 at
            // revision 5, the message contains "Links  comparison result (12-3 and 12-5)".
            DebugLogger.LogInfo("Time taken to get work item  " + workItemsToCompare.ComparisonPart + "  comparison result (" + workItemsToCompare.FirstWorkItemId.ToString() + "-" + workItemsToCompare.FirstWorkItemRevisionId.ToString() + " and " + workItemsToCompare.SecondWorkItemId.ToString() + "-" + workItemsToCompare.SecondWorkItemRevisionId.ToString() + ") is: " + new DateTime(time).Second.ToString() + "secs.");
            DebugLogger.LogEnd("BaselineService", methodName: "GetWorkItemLinksComparisonPart");
            return result;
        }

        /// <summary>
        /// Function to get the work item info from a cached baseline
        /// </summary>
        /// <param name="baselineLabel"></param>
        /// <param name="workItemId"></param>
        /// <param name="workItemsToCompare"></param>
        /// <returns></returns>
        private WorkItemInfo GetWorkItemInfoFromCachedBaseline(string baselineLabel, int workItemId, WorkItemsToCompare workItemsToCompare)
        {
            DebugLogger.LogDebug("BaselineService.GetWorkItemInfoFromCachedBaseline :: Start");

            // The baseline is fetched together with the caller's time-zone offset. A null
            // baseline, a null WorkItemInfos or an empty list all fall through to the null return
            // below.
            Baseline baseline = GetBaseline(baselineLabel, workItemsToCompare.TZOffset);

            if (baseline != null && baseline.WorkItemInfos != null && baseline.WorkItemInfos.Count > 0)
            {
                // Matches on WorkItemId only. A baseline that does not hold the requested id
                // returns null, just like a missing baseline.
                WorkItemInfo workItemInfo = baseline.WorkItemInfos.Find(delegate (WorkItemInfo wi) { return wi.WorkItemId == workItemId; });
                if (workItemInfo != null)
                {
                    DebugLogger.LogDebug("BaselineService.GetWorkItemInfoFromCachedBaseline :: End");
                    return workItemInfo;
                }
            }
            DebugLogger.LogDebug("BaselineService.GetWorkItemInfoFromCachedBaseline - Not Found :: End");
            return null;
        }

        /// <summary>
        /// Generates a report document that holds the difference between two baselines.
        /// </summary>
        /// <param name="reportGenerationParameters">The report generation parameters.</param>
        /// <returns>A report document that holds the difference between two baselines.</returns>
        public DifferenceReportOutput GenerateDifferenceReport(ReportGenerationParameters reportGenerationParameters)
        {
            DebugLogger.LogStart("BaselineService", methodName: "GenerateDifferenceReport");

            // Read before any try block, so a request without an HttpContext fails here and never
            // reaches the logged failure path.
            string accessToken = HttpContext.Current.Request.Headers["tokenkey"];

            string firstBaselineLabel = reportGenerationParameters.FirstBaselineLabel;
            string secondBaselineLabel = reportGenerationParameters.SecondBaselineLabel;
            string reportName = reportGenerationParameters.ReportName;
            Guid tempGuid;
            bool isGuid = false;
            // Labels and the report name arrive URL-encoded and are decoded in place, so later
            // steps and the returned output see plain text. For example, "my+base%20line" becomes
            // "my base line".
            if (!string.IsNullOrEmpty(firstBaselineLabel))
            {
                string decodedLabel = HttpUtility.UrlDecode(firstBaselineLabel);
                reportGenerationParameters.FirstBaselineLabel = decodedLabel;
            }
            if (!string.IsNullOrEmpty(secondBaselineLabel))
            {
                // A second label that parses as a Guid is left undecoded. The same isGuid flag
                // later stops the second baseline from being loaded, so only the first baseline's
                // work item infos are collected.
                isGuid = Guid.TryParse(secondBaselineLabel, out tempGuid);
                if (!isGuid)
                {
                    string decodedLabel = HttpUtility.UrlDecode(secondBaselineLabel);
                    reportGenerationParameters.SecondBaselineLabel = decodedLabel;
                }
            }
            if (!string.IsNullOrEmpty(reportName))
            {
                string decodedLabel = HttpUtility.UrlDecode(reportName);
                reportGenerationParameters.ReportName = decodedLabel;
            }

            // Timing starts after the decoding, so the logged durations cover only persistence,
            // comparison and rendering.
            long time = DateTime.Now.Ticks;

            BALCommon.LogRequestInfo();
            // May return null. The null-guarded ternaries below keep the repository, collection
            // name and collection id null in that case instead of throwing.
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();

            IBaselineRepository baselineRepository = persistenceServer == null ? null : new BaselineRepository(persistenceServer);
            WorkItemInfoCollection workItemInfoCollection = new WorkItemInfoCollection();
            List<int> deletedWorkItemIdCollection = new List<int>();

            string collectionName = persistenceServer == null ? null : (persistenceServer.ServerSettings.Settings)["collectionName"] as string;
            string collectionId = persistenceServer == null ? null : (persistenceServer.ServerSettings.Settings)["collectionId"] as string;
            // The date pattern, the timestamp switch and the UTC switch are all looked up per
            // collection, using the name and id read from the server settings.
            string pattern = CommonUtility.GetDateTimePattern(collectionId, collectionName);
            bool showTimeStamp = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);
            double tzOffset = reportGenerationParameters.TZOffset;

            bool applyUtc = CommonUtility.GetUtcApplySetting(collectionId, collectionName);
            // When the collection is set to apply UTC, the request's offset is discarded. An
            // offset of 5.5 from the client becomes 0, and every date below is formatted without a
            // shift.
            if (applyUtc)
            {
                tzOffset = 0;
            }

            byte[] bytes = null;
            // Computed outside any try block. A report name that resolves outside the temporary
            // folder throws an ArgumentException to the caller instead of producing a failed
            // output.
            string anotherCompleteFilePath = GetTempFilePath(reportGenerationParameters.ReportName + ".html");

            if (reportGenerationParameters.Operation == DifferenceReportOperation.ComparisionModelPopulation)
            {
                try
                {
                    BaselineWorkItemComparisonResultCollection baselineWorkItemComparisonResultList = new BaselineWorkItemComparisonResultCollection();
                    List<BaselineWorkItemComparisonResult> deletedWorkItemList = new List<BaselineWorkItemComparisonResult>();
                    // Pages are numbered from 1 up to RedisPageSize, which by now holds the page
                    // total that PerformDifferenceReportOperation accumulated. A value of 3 reads
                    // pages 1, 2 and 3, and 0 reads none.
                    for (int currentPage = 1; currentPage <= reportGenerationParameters.RedisPageSize; currentPage++)
                    {
                        WorkItemComparisionResultForRedis workItemComparisionModelFromRedis = BalCommonUtility.GetWorkItemComparisionModelFromRedis(accessToken, reportGenerationParameters.UserInterfaceRandomNumber, currentPage);
                        // Missing pages, and pages with no result collection or an empty one, are
                        // skipped without error. Null entries inside a page are dropped one by
                        // one.
                        if (workItemComparisionModelFromRedis != null && workItemComparisionModelFromRedis.WorkItemComparisionResultCollection != null && workItemComparisionModelFromRedis.WorkItemComparisionResultCollection.Count > 0)
                        {
                            List<BaselineWorkItemComparisonResult> listToSort = workItemComparisionModelFromRedis.WorkItemComparisionResultCollection.Values.ToList();
                            for (int currentWorkItemCount = 0; currentWorkItemCount < listToSort.Count; currentWorkItemCount++)
                            {
                                BaselineWorkItemComparisonResult workItemComparisonResult = listToSort[currentWorkItemCount];
                                if (workItemComparisonResult != null)
                                {
                                    baselineWorkItemComparisonResultList.Add(workItemComparisonResult);
                                }
                            }
                        }
                    }

                    // Page 0 is read separately because its deleted-work-item collection feeds
                    // deletedWorkItemList, which is handed to the report generator apart from the
                    // main list.
                    WorkItemComparisionResultForRedis deletedWorkItemComparisionModelFromRedis = BalCommonUtility.GetWorkItemComparisionModelFromRedis(accessToken, reportGenerationParameters.UserInterfaceRandomNumber, 0);

                    if (deletedWorkItemComparisionModelFromRedis != null && deletedWorkItemComparisionModelFromRedis.DeletedWorkItemComparisionResultCollection != null && deletedWorkItemComparisionModelFromRedis.DeletedWorkItemComparisionResultCollection.Count > 0)
                    {
                        List<BaselineWorkItemComparisonResult> deletedWorkItemsListToSort = deletedWorkItemComparisionModelFromRedis.DeletedWorkItemComparisionResultCollection.Values.ToList();
                        for (int currentWorkItemCount = 0; currentWorkItemCount < deletedWorkItemsListToSort.Count; currentWorkItemCount++)
                        {
                            BaselineWorkItemComparisonResult workItemComparisonResult = deletedWorkItemsListToSort[currentWorkItemCount];
                            if (workItemComparisonResult != null)
                            {
                                deletedWorkItemList.Add(workItemComparisonResult);
                            }
                        }
                    }

                    // Without a usable server, no document is built. Control then falls through to
                    // the .html temp-file path after this block.
                    if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                    {
                        DebugLogger.LogInfo("Persistance Server is Null.");
                    }
                    else
                    {
                        Baseline firstBaseline = null;
                        Baseline secondBaseline = null;
                        if (!string.IsNullOrEmpty(reportGenerationParameters.FirstBaselineLabel))
                        {
                            // A null baseline makes the WorkItemInfos access below throw. The
                            // outer catch then returns an output with Success false.
                            firstBaseline = baselineRepository.GetBaseline(reportGenerationParameters.FirstBaselineLabel);
                            // The id filter is applied only if it leaves at least one item. With
                            // FilteredData {7, 9} and neither id in the baseline, the full,
                            // unfiltered list is kept.
                            if (reportGenerationParameters.FilteredData != null && reportGenerationParameters.FilteredData.Count > 0)
                            {
                                WorkItemInfoCollection filteredWorkItemInfo = BalCommonUtility.FilteredWorkItemInfoByIds(firstBaseline.WorkItemInfos, reportGenerationParameters.FilteredData);
                                if (filteredWorkItemInfo != null && filteredWorkItemInfo.Count > 0)
                                {
                                    firstBaseline.WorkItemInfos = filteredWorkItemInfo;
                                }
                            }
                            workItemInfoCollection.AddRange(firstBaseline.WorkItemInfos);
                        }
                        // Skipped when the second label was a Guid, leaving secondBaseline null in
                        // the comparison result.
                        if (!string.IsNullOrEmpty(reportGenerationParameters.SecondBaselineLabel) && !isGuid)
                        {
                            secondBaseline = baselineRepository.GetBaseline(reportGenerationParameters.SecondBaselineLabel);
                            if (reportGenerationParameters.FilteredData != null && reportGenerationParameters.FilteredData.Count > 0)
                            {
                                WorkItemInfoCollection filteredWorkItemInfo = BalCommonUtility.FilteredWorkItemInfoByIds(secondBaseline.WorkItemInfos, reportGenerationParameters.FilteredData);
                                if (filteredWorkItemInfo != null && filteredWorkItemInfo.Count > 0)
                                {
                                    secondBaseline.WorkItemInfos = filteredWorkItemInfo;
                                }
                            }
                            // Infos from the first baseline come first, then those from the
                            // second. An id present in both baselines therefore appears twice in
                            // workItemInfoCollection.
                            workItemInfoCollection.AddRange(secondBaseline.WorkItemInfos);
                        }
                        BaselineComparisonResult baselineComparisonResult = new BaselineComparisonResult() { FirstBaseline = firstBaseline, SecondBaseline = secondBaseline, BaselineWorkItemComparisonResultList = baselineWorkItemComparisonResultList };

                        if (baselineComparisonResult != null && baselineComparisonResult.BaselineWorkItemComparisonResultList != null)
                        {
                            foreach (BaselineWorkItemComparisonResult baselineWorkItemComparisonResult in baselineComparisonResult.BaselineWorkItemComparisonResultList)
                            {
                                // Each work item and each field has its own try block. One bad
                                // value is logged and left as it was, while the remaining fields
                                // and items are still formatted.
                                try
                                {
                                    if (baselineWorkItemComparisonResult.FieldComparisonResultList != null)
                                    {
                                        foreach (var fieldComparisonResult in baselineWorkItemComparisonResult.FieldComparisonResultList)
                                        {
                                            try
                                            {
                                                // Only fields whose FieldType is exactly "DateTime"
                                                // are rewritten. The match is case-sensitive, and
                                                // every other field value keeps its raw form.
                                                if (fieldComparisonResult.FieldType == "DateTime")
                                                {
                                                    if (fieldComparisonResult.FieldFirstValue != null)
                                                    {
                                                        // Convert.ToDateTime parses a string with the
                                                        // current culture. Its Kind decides the isUtc flag
                                                        // that is passed, together with the collection
                                                        // pattern, offset and timestamp setting, to the
                                                        // formatter.
                                                        DateTime dateTime = Convert.ToDateTime(fieldComparisonResult.FieldFirstValue);
                                                        bool isUtc = CommonUtility.GetIsDateToUtcApplyValue(dateTime.Kind);
                                                        string formattedDateTime = CommonUtility.GetFormattedDateTimePattern(dateTime, pattern, tzOffset, isUtc, showTimeStamp);
                                                        // The raw value is replaced in place with formatted
                                                        // text, so the model handed to the generator already
                                                        // holds display strings.
                                                        fieldComparisonResult.FieldFirstValue = formattedDateTime;
                                                    }
                                                    if (fieldComparisonResult.FieldSecondValue != null)
                                                    {
                                                        DateTime dateTime = Convert.ToDateTime(fieldComparisonResult.FieldSecondValue);
                                                        bool isUtc = CommonUtility.GetIsDateToUtcApplyValue(dateTime.Kind);
                                                        string formattedDateTime = CommonUtility.GetFormattedDateTimePattern(dateTime, pattern, tzOffset, isUtc, showTimeStamp);
                                                        fieldComparisonResult.FieldSecondValue = formattedDateTime;
                                                    }
                                                }
                                            }
                                            catch (Exception exp)
                                            {
                                                DebugLogger.LogError(exp);
                                            }
                                        }
                                    }
                                }
                                catch (Exception exp)
                                {
                                    DebugLogger.LogError(exp);
                                }
                            }
                        }

                        // Full reports are grouped by comparison status. Summarized reports keep
                        // the order in which the pages were read.
                        if (!reportGenerationParameters.SummarizeReport)
                        {
                            baselineComparisonResult.BaselineWorkItemComparisonResultList.Sort((x, y) => x.BaselineWorkItemComparisonStatus.CompareTo(y.BaselineWorkItemComparisonStatus));
                        }
                        long compareTime = DateTime.Now.Ticks - time;
                        // Minute and Second come from the tick difference turned into a time of
                        // day. For 75 seconds, that is 750,000,000 ticks, the log shows "1mins
                        // 15secs".
                        DebugLogger.LogInfo("Time taken to comapre baselines is: " + new DateTime(compareTime).Minute.ToString() + "mins " + new DateTime(compareTime).Second.ToString() + "secs.");

                        reportGenerationParameters.BaselineComparisonResultProp = baselineComparisonResult;
                        reportGenerationParameters.ImagePath = reportGenerationParameters.BaselineServiceServerPath + "/Resources/documentimage.png";
                        // The generator's constructor flag is true only when the server credential
                        // items contain the key "CreoAuthAccessToken".
                        ReportGenerator reportGenerator = new ReportGenerator(persistenceServer.ServerSettings.ServerCredential.Items.ContainsKey("CreoAuthAccessToken"));
                        reportGenerator.ReportGenerationParametersProp = reportGenerationParameters;
                        // deletedWorkItemIdCollection is still empty here. Deleted items reach the
                        // generator only through deletedWorkItemList, and dates use the possibly
                        // zeroed tzOffset.
                        var document = reportGenerator.GenerateReport(persistenceServer, deletedWorkItemIdCollection, workItemInfoCollection, deletedWorkItemList, tzOffset, true);
                        // The extension is the enum name of the output type. ReportName "Diff"
                        // with type docx gives "Diff.docx" in the temporary folder, and a name
                        // that escapes the folder throws into the catch below.
                        string filename = GetTempFilePath(string.Format("{0}.{1}", reportGenerationParameters.ReportName, reportGenerationParameters.ReportOutputType));
                        // The document is saved to the encoded path and read back from that same
                        // path, so the bytes come from the file just written.
                        filename = HttpUtility.HtmlEncode(filename);
                        document.Save(filename);
                        FileInfo fileInfo = new FileInfo(filename);
                        // The whole file is loaded into memory and returned as FileBytes.
                        bytes = File.ReadAllBytes(fileInfo.FullName);

                        DifferenceReportOutput differenceReportOutput = new DifferenceReportOutput();
                        differenceReportOutput.ReportName = reportGenerationParameters.ReportName;
                        differenceReportOutput.ReportOutputType = reportGenerationParameters.ReportOutputType;
                        differenceReportOutput.Success = true;
                        differenceReportOutput.FileBytes = bytes;

                        time = DateTime.Now.Ticks - time;
                        DebugLogger.LogInfo("Time taken to generate report is: " + new DateTime(time).Minute.ToString() + "mins " + new DateTime(time).Second.ToString() + "secs.");
                        DebugLogger.LogEnd("BaselineService", methodName: "GenerateDifferenceReport");
                        return differenceReportOutput;
                    }
                }
                catch (Exception exception)
                {
                    // Any failure while reading pages, loading baselines, generating or saving
                    // ends here. The output keeps the requested name and type, but has no bytes
                    // and Success is false.
                    DebugLogger.LogError(exception);
                    DifferenceReportOutput failedDifferenceReportOutput = new DifferenceReportOutput();
                    failedDifferenceReportOutput.ReportName = reportGenerationParameters.ReportName;
                    failedDifferenceReportOutput.ReportOutputType = reportGenerationParameters.ReportOutputType;
                    failedDifferenceReportOutput.Success = false;
                    DebugLogger.LogEnd("BaselineService", methodName: "GenerateDifferenceReport");
                    return failedDifferenceReportOutput;
                }
            }

            // If no document was built and no error occurred, the .html temp file is returned if it exists.
            // Otherwise FileBytes is null, while Success is still set to true.
            FileInfo anotherFileInfo = new FileInfo(anotherCompleteFilePath);
            if (anotherFileInfo.Exists)
            {
                bytes = File.ReadAllBytes(anotherFileInfo.FullName);
            }

            DifferenceReportOutput anotherDifferenceReportOutput = new DifferenceReportOutput();
            anotherDifferenceReportOutput.ReportName = reportGenerationParameters.ReportName;
            // The type is always html on this path, whatever output type was requested, because
            // the only file read here is the .html one.
            anotherDifferenceReportOutput.ReportOutputType = ReportOutputType.html;
            anotherDifferenceReportOutput.Success = true;
            anotherDifferenceReportOutput.FileBytes = bytes;

            time = DateTime.Now.Ticks - time;
            DebugLogger.LogInfo("Time taken to generate report is: " + new DateTime(time).Minute.ToString() + "mins " + new DateTime(time).Second.ToString() + "secs.");
            DebugLogger.LogEnd("BaselineService", methodName: "GenerateDifferenceReport");
            return anotherDifferenceReportOutput;
        }

        public ReportGenerationParameters PerformDifferenceReportOperation(ReportGenerationParameters reportGenerationParameters)
        {
            DebugLogger.LogStart("BaselineService", methodName: "PerformDifferenceReportOperation");
            // Uses a Stopwatch rather than tick differences, and Elapsed.Minutes and
            // Elapsed.Seconds give the same minute and second components in the log.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                string accessToken = HttpContext.Current.Request.Headers["tokenkey"];
                int pageCount = 0;
                // When the header is absent, the token comes from UserTokenKey. CurrentAccessToken
                // is filled only if it was empty, so a value the caller already set is kept.
                if (string.IsNullOrEmpty(accessToken))
                {
                    accessToken = reportGenerationParameters.UserTokenKey;
                    if (string.IsNullOrEmpty(reportGenerationParameters.CurrentAccessToken))
                    {
                        reportGenerationParameters.CurrentAccessToken = accessToken;
                    }
                }
                string firstBaselineLabel = reportGenerationParameters.FirstBaselineLabel;
                string secondBaselineLabel = reportGenerationParameters.SecondBaselineLabel;
                string reportName = reportGenerationParameters.ReportName;
                if (!string.IsNullOrEmpty(firstBaselineLabel))
                {
                    string decodedLabel = HttpUtility.UrlDecode(firstBaselineLabel);
                    reportGenerationParameters.FirstBaselineLabel = decodedLabel;
                }
                // Unlike GenerateDifferenceReport, the second label is always decoded here. A Guid
                // string holds only hex digits, hyphens and possibly braces, which UrlDecode
                // leaves as they are.
                if (!string.IsNullOrEmpty(secondBaselineLabel))
                {
                    string decodedLabel = HttpUtility.UrlDecode(secondBaselineLabel);
                    reportGenerationParameters.SecondBaselineLabel = decodedLabel;
                }
                if (!string.IsNullOrEmpty(reportName))
                {
                    string decodedLabel = HttpUtility.UrlDecode(reportName);
                    reportGenerationParameters.ReportName = decodedLabel;
                }

                long time = DateTime.Now.Ticks;

                BALCommon.LogRequestInfo();
                // The token is passed explicitly, so a token taken from the parameters also
                // selects the persistence server.
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(tokenKey: accessToken);

                // The repository receives the random number and the current page total, tying this
                // step to the same page set that GenerateDifferenceReport reads later.
                IBaselineRepository baselineRepository = new BaselineRepository(persistenceServer, reportGenerationParameters.UserInterfaceRandomNumber, reportGenerationParameters.RedisPageSize);
                WorkItemInfoCollection workItemInfoCollection = new WorkItemInfoCollection();
                List<int> deletedWorkItemIdCollection = new List<int>();

                WorkItemComparisionResultForRedis workItemComparisionModelFromRedis = null;
                // Page 0 is loaded first. If it is missing, a fresh model with two empty
                // dictionaries is created, so the comparison calls always receive non-null
                // collections to fill.
                workItemComparisionModelFromRedis = BalCommonUtility.GetWorkItemComparisionModelFromRedis(accessToken, reportGenerationParameters.UserInterfaceRandomNumber, 0);
                if (workItemComparisionModelFromRedis == null)
                {
                    workItemComparisionModelFromRedis = new WorkItemComparisionResultForRedis();
                    if (workItemComparisionModelFromRedis.WorkItemComparisionResultCollection == null)
                    {
                        workItemComparisionModelFromRedis.WorkItemComparisionResultCollection = new Dictionary<string, BaselineWorkItemComparisonResult>();
                    }
                    if (workItemComparisionModelFromRedis.DeletedWorkItemComparisionResultCollection == null)
                    {
                        workItemComparisionModelFromRedis.DeletedWorkItemComparisionResultCollection = new Dictionary<string, BaselineWorkItemComparisonResult>();
                    }
                }
                DebugLogger.LogInfo("reportGenerationParameters.Operation: " + reportGenerationParameters.Operation.ToString());
                if (reportGenerationParameters.Operation == DifferenceReportOperation.ComparisionModelPopulation)
                {
                    try
                    {
                        if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                        {
                            DebugLogger.LogInfo("Persistance Server is Null.");
                        }
                        else
                        {
                            OperationResult operationResult;
                            // Both enum names are lower-cased before comparing, so the check
                            // ignores case. Any CompareType other than Query takes the baseline
                            // comparison branch.
                            if (string.Compare(reportGenerationParameters.CompareType.ToString().ToLower(), CompareBaselineTypes.Query.ToString().ToLower(), StringComparison.CurrentCulture) == 0)
                            {
                                // pageCount is passed by ref so the callee can report how many
                                // pages it wrote. That count survives an
                                // UnauthorizedAccessException and is used in the catch below.
                                operationResult = baselineRepository.ExecuteQueryBaselineComparisonForReport(reportGenerationParameters.FirstBaselineLabel, reportGenerationParameters.SecondBaselineLabel, reportGenerationParameters.SummarizeReport, reportGenerationParameters.ShowAllWorkItems, deletedWorkItemIdCollection, workItemInfoCollection, accessToken, workItemComparisionModelFromRedis, ref pageCount, reportGenerationParameters.IsContextualComparison, reportGenerationParameters.FilteredData);
                            }
                            else
                            {
                                operationResult = baselineRepository.ExecuteBaselineComparisonForReport(reportGenerationParameters.FirstBaselineLabel, reportGenerationParameters.SecondBaselineLabel, reportGenerationParameters.SummarizeReport, reportGenerationParameters.ShowAllWorkItems, deletedWorkItemIdCollection, workItemInfoCollection, accessToken, workItemComparisionModelFromRedis, ref pageCount, reportGenerationParameters.IsContextualComparison, reportGenerationParameters.FilteredData);
                            }
                            if (operationResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                reportGenerationParameters.Operation = DifferenceReportOperation.ComparisionModelPopulation;
                                // OperationState is set to Continue only on success. On any
                                // failure it keeps the value the caller sent.
                                reportGenerationParameters.OperationState = DifferenceReportOperationState.Continue;
                                // On success, the page total grows by the count returned in
                                // SecondaryObject, so 4 existing pages plus 2 new ones gives 6. A
                                // null or non-int SecondaryObject throws into the generic catch
                                // and leaves the total unchanged.
                                reportGenerationParameters.RedisPageSize = reportGenerationParameters.RedisPageSize + (int)operationResult.SecondaryObject;
                            }
                        }
                    }
                    catch (UnauthorizedAccessException exception)
                    {
                        DebugLogger.LogError(exception);
                        int count = 0;
                        // After an authorization failure, the progress check decides the
                        // GenuineAuthorizationException flag from the stored page and result
                        // counts. It also writes the current result count through count into
                        // RedisResultCount.
                        reportGenerationParameters.GenuineAuthorizationException = BalCommonUtility.CheckProgressOfDifferenceReportModelPopulation(reportGenerationParameters.RedisResultCount, accessToken, reportGenerationParameters.UserInterfaceRandomNumber, reportGenerationParameters.RedisPageSize, ref count);
                        // Pages written before the exception still count, so the next call and
                        // GenerateDifferenceReport see them.
                        reportGenerationParameters.RedisPageSize += pageCount;
                        reportGenerationParameters.RedisResultCount = count;
                    }
                    catch (Exception exception)
                    {
                        // Other failures are only logged. The parameters go back with whatever
                        // state was already set, such as the decoded labels and the token.
                        DebugLogger.LogError(exception);
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            stopwatch.Stop();
            DebugLogger.LogInfo("Time taken to perform difference report operation is: " + stopwatch.Elapsed.Minutes.ToString() + "mins " + stopwatch.Elapsed.Seconds.ToString() + "secs.");
            DebugLogger.LogEnd("BaselineService", methodName: "PerformDifferenceReportOperation");
            // The same parameters instance is returned. Its OperationState and its page and result
            // counters show how far model population went.
            return reportGenerationParameters;
        }

        /// <summary>
        /// Generates a report document that holds the baseline information.
        /// </summary>
        /// <param name="reportGenerationParameters">The report generation parameters.</param>
        /// <returns>A report document that holds the baseline information.</returns>
        public DifferenceReportOutput GenerateBaselineDetailedReport(ReportGenerationParameters reportGenerationParameters)
        {
            DebugLogger.LogStart("BaselineService", methodName: "GenerateBaselineDetailedReport");

            long time = DateTime.Now.Ticks;

            string reportName = reportGenerationParameters.ReportName;
            // Computed outside the try block, so an escaping report name throws an
            // ArgumentException to the caller rather than producing a failed output.
            string completeFilePath = GetTempFilePath(reportName + ".html");

            byte[] bytes = null;
            // Set only after this request has written the HTML. The fallback below reads the file
            // only when this flag is true.
            bool isHtmlWritten = false;

            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    IBaselineRepository baselineRepository = new BaselineRepository(persistenceServer);
                    BaselineComparisonResult baselineComparisonResult = null;

                    // Only the first baseline label and ShowAllWorkItems drive this report.
                    // SecondBaselineLabel is not used.
                    OperationResult operationResult = baselineRepository.ExecuteBaselineReportGeneration(reportGenerationParameters.FirstBaselineLabel, reportGenerationParameters.ShowAllWorkItems);
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // The result travels in Tag. A value of another type throws an
                        // InvalidCastException into the catch before any HTML is written, so the
                        // output fails.
                        baselineComparisonResult = (BaselineComparisonResult)operationResult.Tag;

                        long compareTime = DateTime.Now.Ticks - time;
                        DebugLogger.LogInfo("Time taken to comapre baselines is: " + new DateTime(compareTime).Minute.ToString() + "mins " + new DateTime(compareTime).Second.ToString() + "secs.");

                        reportGenerationParameters.BaselineComparisonResultProp = baselineComparisonResult;
                        reportGenerationParameters.ImagePath = reportGenerationParameters.BaselineServiceServerPath + "/Resources/documentimage.png";

                        BaselineInformationReportGenerator baselineInformationReportGenerator = new BaselineInformationReportGenerator(persistenceServer.ServerSettings.ServerCredential.Items.ContainsKey("CreoAuthAccessToken"));
                        baselineInformationReportGenerator.ReportGenerationParametersProp = reportGenerationParameters;
                        string generatedHtml = baselineInformationReportGenerator.GenerateReport(persistenceServer);

                        // Any earlier file of the same name is removed first, so the later GemBox
                        // load sees only this request's HTML.
                        if (File.Exists(completeFilePath))
                        {
                            File.Delete(completeFilePath);
                        }
                        using (StreamWriter writer = new StreamWriter(completeFilePath))
                        {
                            writer.WriteLine(generatedHtml);
                            writer.Close();
                        }
                        isHtmlWritten = true;

                        // The license and the free-limit handler are set before loading, so
                        // reaching the free limit continues in trial mode instead of stopping the
                        // conversion.
                        GemBox.Document.ComponentInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");
                        GemBox.Document.ComponentInfo.FreeLimitReached += (sender, e) =>
                            e.FreeLimitReachedAction = GemBox.Document.FreeLimitReachedAction.ContinueAsTrial;

                        // GemBox chooses the loader from the .html extension of the file just
                        // written.
                        GemBox.Document.DocumentModel tempDocument = GemBox.Document.DocumentModel.Load(completeFilePath);

                        // Every marker occurrence in the generated HTML becomes a real page break
                        // in the .docx. Markers that were not produced stay absent, and nothing is
                        // inserted.
                        foreach (GemBox.Document.ContentRange pageBreakRange in tempDocument.Content.Find("#$PAGE_BREAK$#"))
                        {
                            // Replace the marker with a page break.
                            pageBreakRange.Set(new GemBox.Document.SpecialCharacter(tempDocument, GemBox.Document.SpecialCharacterType.PageBreak).Content);
                        }

                        // A failure from here on lands in the catch after the HTML was written.
                        // The fallback then returns the HTML instead of the .docx.
                        string completeFilePathDocx = GetTempFilePath(reportName + ".docx");
                        tempDocument.Save(completeFilePathDocx);

                        FileInfo fileInfo = new FileInfo(completeFilePathDocx);
                        bytes = File.ReadAllBytes(fileInfo.FullName);

                        DifferenceReportOutput differenceReportOutput = new DifferenceReportOutput();
                        differenceReportOutput.ReportName = reportGenerationParameters.ReportName;
                        // The type is reported as docx regardless of the requested
                        // ReportOutputType, because the bytes come from the saved .docx file.
                        differenceReportOutput.ReportOutputType = Web.Common.ReportOutputType.docx;
                        differenceReportOutput.Success = true;
                        differenceReportOutput.FileBytes = bytes;

                        time = DateTime.Now.Ticks - time;
                        DebugLogger.LogInfo("Time taken to generate report is: " + new DateTime(time).Minute.ToString() + "mins " + new DateTime(time).Second.ToString() + "secs.");
                        DebugLogger.LogEnd("BaselineService", methodName: "GenerateBaselineDetailedReport");
                        return differenceReportOutput;
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            // On failure, the HTML this request wrote earlier is returned. A file of the same name
            // that this request did not write is another request's, so FileBytes stays null and
            // Success is false.
            FileInfo anotherFileInfo = new FileInfo(completeFilePath);
            if (isHtmlWritten && anotherFileInfo.Exists)
            {
                bytes = File.ReadAllBytes(anotherFileInfo.FullName);
            }

            DifferenceReportOutput anotherDifferenceReportOutput = new DifferenceReportOutput();
            anotherDifferenceReportOutput.ReportName = reportGenerationParameters.ReportName;
            // The fallback always reports html, since the only file it can return is the .html
            // written earlier.
            anotherDifferenceReportOutput.ReportOutputType = ReportOutputType.html;
            anotherDifferenceReportOutput.Success = bytes != null;
            anotherDifferenceReportOutput.FileBytes = bytes;

            time = DateTime.Now.Ticks - time;
            DebugLogger.LogInfo("Time taken to generate report is: " + new DateTime(time).Minute.ToString() + "mins " + new DateTime(time).Second.ToString() + "secs.");
            DebugLogger.LogEnd("BaselineService", methodName: "GenerateBaselineDetailedReport");
            return anotherDifferenceReportOutput;
        }

        /// <summary>
        /// Builds the full path of a report file inside the temporary folder.
        /// </summary>
        /// <param name="fileName">The report file name.</param>
        /// <returns>The full path of the file inside the temporary folder.</returns>
        private static string GetTempFilePath(string fileName)
        {
            // The temporary folder is normalized to a full path with a trailing separator. Without
            // that separator, a sibling folder such as "Temp2" would pass a prefix check against
            // "Temp".
            string basePath = Path.GetFullPath(Path.GetTempPath());
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            // Combine followed by GetFullPath resolves ".." segments and rooted names. "..\x.html"
            // resolves to the parent folder, and a rooted fileName replaces the base entirely, so
            // both end up outside basePath.
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // The prefix check ignores case. Any resolved path outside the temporary folder throws
            // an ArgumentException that names the fileName parameter.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Report name resolves outside the temporary folder.", "fileName");
            }
            return fullPath;
        }
    }
}
