/*
 * Builds baseline comparison and change-tracking results for the web UI. Part of the work is done
 * by posting JSON to a remote baseline service whose address comes from the ServiceAddress app
 * setting, with the controller's TokenKey sent in a "tokenkey" header. Those service helpers log
 * and swallow failures, returning null or a default status instead of throwing. Baseline lists are
 * kept in AllBaselines, a two-level dictionary keyed first by server (plus collection) and then by
 * project URI plus team name, and filled on first use. Per-part work item comparisons are stored
 * in Session under a key built from the project and the ComparedWorkItems string, so repeated
 * attachment or link requests for the same pair reuse earlier results.
 */
namespace torneTo.Web.UI.RequirementToolKit.Controllers
{
    using torneTo.Web.Common;
    using torneTo.Web.UI.Models;
    using torneTo.Web.UI.RequirementToolKit.Models;
    using Newtonsoft.Json;
    using System;
    using System.Configuration;
    using System.Net.Http;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Web.Mvc;
    using System.Web;
    using torneTo.Web.UI.Models.Interfaces;
    using torneTo.Web.UI.Controllers;

    /// <summary>
    /// Provides actions for view baselines
    /// </summary>
    public partial class BaselineController : BaseController, ISearchableComponent, ICountableComponent, IFileManagement, IWIManagment, IJobManagement, ISmartReportGenerator, IProjectConnection, IBaselineComponent, ICopyWorkItem
    {

        #region Private Method

        /// <summary>
        /// To get Comparison Model
        /// </summary>
        /// <param name="reportGenerationParameters"></param>
        /// <returns></returns>
        private async Task<ReportGenerationParameters> GetComparisionModel(ReportGenerationParameters reportGenerationParameters)
        {
            // Returns the populated difference report model from the service, or null when the
            // call fails, returns a non-success status or throws while the body is read; failures
            // are only logged. The caller's parameter object is changed in place: its labels and
            // report name are URL-encoded and its BaselineServiceServerPath is set before it is
            // posted.
            DebugLogger.LogStart("BaselineController", "GetComparisionModel");

            ReportGenerationParameters differenceReportOutput = null;

            try
            {
                // Each value is read first and only non-empty values are encoded, so a null or
                // empty label is sent unchanged; "Release 1.0" is sent as "Release+1.0" because
                // HttpUtility.UrlEncode turns a space into a plus. Passing the same object in
                // twice encodes the values twice, so "+" becomes "%2b".
                String firstBaselineLabel = reportGenerationParameters.FirstBaselineLabel;
                String secondBaselineLabel = reportGenerationParameters.SecondBaselineLabel;
                String reportName = reportGenerationParameters.ReportName;

                if (!string.IsNullOrEmpty(firstBaselineLabel))
                {
                    reportGenerationParameters.FirstBaselineLabel = HttpUtility.UrlEncode(firstBaselineLabel);
                }

                if (!string.IsNullOrEmpty(secondBaselineLabel))
                {
                    reportGenerationParameters.SecondBaselineLabel = HttpUtility.UrlEncode(secondBaselineLabel);
                }

                if (!string.IsNullOrEmpty(reportName))
                {
                    reportGenerationParameters.ReportName = HttpUtility.UrlEncode(reportName);
                }

                // The same setting is used three times: as the client's base address, as the
                // prefix of the absolute request URI, and inside the body as
                // BaselineServiceServerPath.
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                reportGenerationParameters.BaselineServiceServerPath = serviceAddress;

                // UiGuid is copied onto the incoming request's headers under the UI_GUID name, not
                // onto the outgoing HttpClient request.
                Request.Headers.Add(UI_GUID, reportGenerationParameters.UiGuid);

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add
                           (new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // TimeSpan(0, 60, 0) is zero hours, sixty minutes and zero seconds, so a
                    // report request may run for up to one hour before the client cancels it and
                    // the cancellation is caught below.
                    client.Timeout = new TimeSpan(0, 60, 0);

                    // .Result blocks until the post completes, and any failure it raises arrives
                    // wrapped in an AggregateException; that is why that catch logs the inner
                    // exception.
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceAddress + "/Services/BaselineService.svc/tfsbaselines/differencereportmodelpopulation", reportGenerationParameters).Result;

                    // A non-success status throws HttpRequestException here, so control reaches
                    // the general catch and the method returns null. The check below therefore
                    // only runs on success.
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // The response is read back into the same ReportGenerationParameters type
                        // that was posted, so the service answers in the request's own shape.
                        differenceReportOutput = await response.Content.ReadAsAsync<ReportGenerationParameters>();
                    }
                }
            }
            catch (AggregateException exception)
            {
                // Unwraps the exception raised through .Result so the log shows the underlying
                // network or timeout error; the wrapper itself is logged only when it has no inner
                // exception.
                DebugLogger.LogError(exception.InnerException ?? exception);
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd("BaselineController", "GetComparisionModel");

            return differenceReportOutput;
        }
        
        /// <summary>
        /// <see cref="https://msdn.microsoft.com/en-us/library/system.net.http.httpclient.aspx"/>
        /// </summary>
        private async Task<DifferenceReportOutput> GetDetailedReport(ReportGenerationParameters reportGenerationParameters)
        {
            // Posts the parameters to the detailedreport endpoint and returns the deserialized
            // DifferenceReportOutput, or null on any failure. Unlike GetComparisionModel it does
            // not URL-encode the labels or report name, so it sends whatever values the object
            // already holds, and it allows twenty minutes instead of sixty.
            DebugLogger.LogDebug("BaselineController.GetDetailedReport(): Start");

            DifferenceReportOutput differenceReportOutput = null;

            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                reportGenerationParameters.BaselineServiceServerPath = serviceAddress;

                Request.Headers.Add(UI_GUID, reportGenerationParameters.UiGuid);

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add
                           (new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 20, 0);

                    HttpResponseMessage response = client.PostAsJsonAsync(serviceAddress + "/Services/BaselineService.svc/tfsbaselines/detailedreport", reportGenerationParameters).Result;

                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        differenceReportOutput = await response.Content.ReadAsAsync<DifferenceReportOutput>();
                    }
                }
            }
            catch (AggregateException exception)
            {
                DebugLogger.LogError(exception.InnerException ?? exception);
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogDebug("BaselineController.GetDetailedReport(): End");

            return differenceReportOutput;
        }

        /// <summary>
        /// Sets the baseline number in the imported collection
        /// </summary>
        /// <param name="lstBaselineCollection">The baseline collection</param>
        private void ApplyNumberingOnBaselineInfoCollection(BaselineInfoCollection lstBaselineCollection)
        {
            // Numbers entries by position, starting at 1. A null entry is skipped but still uses
            // up its number, so [a, null, c] gives a=1 and c=3; an empty collection is left
            // unchanged.
            for (int i = 0; i < lstBaselineCollection.Count; i++)
            {
                BaselineInfo baselineInfo = lstBaselineCollection[i];
                if (baselineInfo != null)
                {
                    baselineInfo.BaselineNumber = i + 1;
                }
            }
        }

        /// <summary>
        /// To call Wcf service to rename baseline from TFS
        /// </summary>
        /// <param name="oldBaselinelabel">baseline label</param>
        /// <param name="newBaselineLabel">baseline label</param>
        private async Task<WAStatusCode> RenameBaselineCore(string oldBaselinelabel, string newBaselineLabel)
        {
            // Posts a Baseline carrying only the new label to a URI that ends in the old label,
            // and returns the WAStatusCode the service sends back. The result starts as NotFound,
            // so a failed request, a non-success status and any exception all report NotFound
            // rather than a separate error code. The start and end log lines use the GetBaseline
            // name.
            DebugLogger.LogDebug("BaselineController.GetBaseline(): Start");

            WAStatusCode baselineRenameStatus = WAStatusCode.NotFound;

            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add
                           (new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Rename requests get ten minutes before the client cancels them.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    Baseline baselineToRename = new Baseline();
                    baselineToRename.BaselineLabel = newBaselineLabel;

                    // The old label is appended to the path as given, without encoding, while the
                    // new label travels in the JSON body; renaming "B1" to "B2" posts a Baseline
                    // whose BaselineLabel is "B2" to .../tfsbaselines/B1.
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceAddress + "/Services/BaselineService.svc/tfsbaselines/" + oldBaselinelabel, baselineToRename).Result;

                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // The body is read as a WAStatusCode; if it cannot be deserialized, the
                        // exception is caught and NotFound is returned.
                        baselineRenameStatus = await response.Content.ReadAsAsync<WAStatusCode>();
                    }
                }
            }
            catch (AggregateException exception)
            {
                DebugLogger.LogError(exception.InnerException ?? exception);
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogDebug("BaselineController.GetBaseline(): End");

            return baselineRenameStatus;
        }

        /// <summary>
        /// To get a baseline info from cache
        /// </summary>
        /// <param name="baselineLabel">baseline label</param>
        /// <returns>baseline info if successful else null</returns>
        private ScItem GetBaselineInfoFromCache(string baselineLabel)
        {
            // Lookup key is server URL plus "/" plus collection name (server URL alone when the
            // project collection is skipped), then ProjectUri plus the
            // team name. A missing server or project entry gives null, as does no baseline whose
            // name equals baselineLabel. Throws if AllBaselines has not been created yet.
            string serverKey = CommonUtility.HasConfigurationState(ConfigurationStateFields.SkipProjectCollection) ? TfsServerURL : TfsServerURL + "/" + ProjectCollectionName;

            ScItem baselineItem = null;

            if (AllBaselines.ContainsKey(serverKey))
            {
                Dictionary<string, ScItemCollection> baselines = AllBaselines[serverKey];

                // The inner key is ProjectUri followed directly by TeamName with no separator, so
                // project "P" with team "T" gives "PT", and with no team it gives "P".
                if (baselines.ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                {
                    baselineItem = baselines[ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].Find(baseline => baseline.Name == baselineLabel);
                }
            }

            return baselineItem;
        }

        /// <summary>
        /// To fetch all the baselines
        /// </summary>
        /// <remarks>use this for a particular server/project/team which is not in cache</remarks>
        /// <returns>Scitem collection if successful else null</returns>
        private ScItemCollection GetBaselinesInfo()
        {
            // Returns the baseline list for the current server, collection, project and team. It
            // serves the list from AllBaselines when present, and otherwise fetches it with
            // GetAllBaselines and stores it. A null fetch is returned as null and nothing is
            // cached, so the next call tries the service again; once a list is stored, it is
            // returned on later calls without refetching.
            DebugLogger.LogDebug("BaselineController.GetBaselinesInfo(): Start");

            ScItemCollection lstBaselineItmCollection = null;

            string serverKey = string.Empty;

            // The server key is built the same way as in GetBaselineInfoFromCache, so both methods
            // address the same entries. With SkipProjectCollection set, the key is the server URL
            // alone; otherwise it is server URL, "/", collection name, e.g. "S/C".
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.SkipProjectCollection))
            {
                serverKey = TfsServerURL;
            }
            else
            {
                serverKey = TfsServerURL + "/" + ProjectCollectionName;
            }

            // The outer dictionary is created only after a successful fetch, so AllBaselines stays
            // null when the first fetch fails.
            if (AllBaselines == null)
            {
                // .Result blocks the request thread until the asynchronous fetch completes.
                lstBaselineItmCollection = GetAllBaselines(TokenKey, UserTimeZoneOffset).Result;

                if (lstBaselineItmCollection == null)
                {
                    DebugLogger.LogDebug("BaselineController.GetBaselinesInfo(): End");

                    return null;
                }

                AllBaselines = new Dictionary<string, Dictionary<string, ScItemCollection>>();

                Dictionary<string, ScItemCollection> projects = new Dictionary<string, ScItemCollection>();

                projects.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), lstBaselineItmCollection);

                AllBaselines.Add(serverKey, projects);
            }
            else if (AllBaselines.ContainsKey(serverKey))
            {
                // The server is already known, so the project-and-team entry is either reused as
                // is or fetched and added to the existing inner dictionary, leaving other
                // projects' entries untouched.
                Dictionary<string, ScItemCollection> projects = AllBaselines[serverKey];

                if (projects.ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                {
                    lstBaselineItmCollection = projects[ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)];
                }
                else
                {
                    lstBaselineItmCollection = GetAllBaselines(TokenKey, UserTimeZoneOffset).Result;

                    if (lstBaselineItmCollection == null)
                    {
                        DebugLogger.LogDebug("BaselineController.GetBaselinesInfo(): End");

                        return null;
                    }

                    projects.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), lstBaselineItmCollection);
                }
            }
            else
            {
                // A server or collection not yet in an existing cache gets its own inner
                // dictionary, holding just this project and team.
                lstBaselineItmCollection = GetAllBaselines(TokenKey, UserTimeZoneOffset).Result;

                if (lstBaselineItmCollection == null)
                {
                    DebugLogger.LogDebug("BaselineController.GetBaselinesInfo(): End");

                    return null;
                }

                Dictionary<string, ScItemCollection> projects = new Dictionary<string, ScItemCollection>();

                projects.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), lstBaselineItmCollection);

                AllBaselines.Add(serverKey, projects);
            }

            DebugLogger.LogDebug("BaselineController.GetBaselinesInfo(): End");

            return lstBaselineItmCollection;
        }

        #endregion

        #region Actions

        /// <summary>
        /// Gets the tfs data Tracking Issue Title
        /// </summary>
        /// <returns>tfs data Tracking Issue Title</returns>
        public ActionResult CompareWorkItemTitleTrackChangesView(int fwi, int fwir, int swi, int swir, bool issumarize)
        {
            // Puts only the first revision number and the summary flag into ViewData for the
            // partial view. An exception is logged and answered with the plain text "Error
            // Occured" instead of a view.
            DebugLogger.LogDebug("BaselineController.CompareWorkItemTitleTrackChangesView(): Start");

            try
            {
                ViewData["FirstRevisionNumber"] = fwir;
                ViewData["IsSummary"] = issumarize;

                DebugLogger.LogDebug("BaselineController.CompareWorkItemTitleTrackChangesView(): End");
                return PartialView();
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);

                DebugLogger.LogDebug("BaselineController.CompareWorkItemTitleTrackChangesView(): End");
                return Content("Error Occured");
            }
        }

        /// <summary>
        /// To get WorkItemComparisonByPart
        /// </summary>
        /// <param name="projectUri">project uri</param>
        /// <param name="comparedWorkItems">id with revision number for work items comparison</param>
        /// <returns>WorkItemPartsComparison</returns>
        private WorkItemPartsComparisonResult GetWorkItemPartsComparison(string projectUri, string comparedWorkItems)
        {
            // Reads a cached comparison from Session under projectUri, "-", comparedWorkItems,
            // e.g. "PT-B1,10,3,B2,12,5". Returns null when either argument is null or empty, when
            // nothing is stored under that key, or when the stored object is not a
            // WorkItemPartsComparisonResult.
            DebugLogger.LogDebug("BaselineController.GetWorkItemPartsComparison(): Start");

            if (string.IsNullOrEmpty(projectUri) || string.IsNullOrEmpty(comparedWorkItems))
            {
                DebugLogger.LogDebug("BaselineController.GetWorkItemPartsComparison(): End");

                return null;
            }

            WorkItemPartsComparisonResult workItemPartsComparison = Session[projectUri + "-" + comparedWorkItems] as WorkItemPartsComparisonResult;

            DebugLogger.LogDebug("BaselineController.GetWorkItemPartsComparison(): End");

            return workItemPartsComparison;
        }

        /// <summary>
        /// To set WorkItemComparisonByPart
        /// </summary>
        /// <param name="projectUri">project uri</param>
        /// <param name="comparedWorkItems">id with revision number for work items comparison</param>
        /// <param name="workItemPartsComparison">WorkItemPartsComparison model</param>
        private void SetWorkItemPartsComparison(string projectUri, string comparedWorkItems, WorkItemPartsComparisonResult workItemPartsComparison)
        {
            DebugLogger.LogDebug("BaselineController.SetWorkItemPartsComparison(): Start");

            // Stores only when both key parts are non-empty and the model is not null; otherwise
            // the call does nothing and any existing entry stays as it was.
            if (!string.IsNullOrEmpty(projectUri) && !string.IsNullOrEmpty(comparedWorkItems) && workItemPartsComparison != null)
            {
                Session[projectUri + "-" + comparedWorkItems] = null;
                Session[projectUri + "-" + comparedWorkItems] = workItemPartsComparison;
            }

            DebugLogger.LogDebug("BaselineController.SetWorkItemPartsComparison(): End");
        }

        /// <summary>
        /// Gets the tfs data Tracking Issue Attachment
        /// </summary>
        /// <returns>tfs data Tracking Issue Attachment</returns>
        [HttpPost]
        public ActionResult CompareWorkItemAttachmentsTrackChangesView(WorkItemsToCompare workItemsToCompare)
        {
            // Renders attachment differences between two work item revisions. It uses the
            // Session-cached WorkItemPartsComparisonResult when the needed list is already there,
            // and otherwise fetches the "Attachments" part through GetWorkItemComparisonByParts.
            // Summary and full views use separate lists on the same cached object, so fetching one
            // keeps the other. Any exception ends in the catch and returns "Error Occured".
            DebugLogger.LogDebug("BaselineController.CompareWorkItemAttachmentsTrackChangesView(): Start");

            try
            {
                int firstWorkItemId = workItemsToCompare.FirstWorkItemId;
                int firstWorkItemRevisionId = workItemsToCompare.FirstWorkItemRevisionId;
                int secondWorkItemId = workItemsToCompare.SecondWorkItemId;
                int secondWorkItemRevisionId = workItemsToCompare.SecondWorkItemRevisionId;
                bool isSummarize = workItemsToCompare.IsSummarize;

                string firstBaselineLabel = string.Empty;
                string secondBaselineLabel = string.Empty;

                // Labels fall back to RelativeServerPath only when both are empty; if just one is
                // empty, it is used empty as given.
                if (string.IsNullOrEmpty(workItemsToCompare.FirstBaselineLabel)
                    && string.IsNullOrEmpty(workItemsToCompare.SecondBaselineLabel))
                {
                    firstBaselineLabel = this.RelativeServerPath;
                    secondBaselineLabel = this.RelativeServerPath;
                }
                else
                {
                    firstBaselineLabel = workItemsToCompare.FirstBaselineLabel;
                    secondBaselineLabel = workItemsToCompare.SecondBaselineLabel;
                }

                // Builds the comparison key and stores it on the controller. Comparing with the
                // current version, labels B1 and B2, item 10 revision 3 and item 12 revision 5
                // gives "CompareCurrent,B1,10,3,B2,12,5". The prefix keeps current-version
                // comparisons apart from baseline-to-baseline ones with the same ids.
                this.ComparedWorkItems = (workItemsToCompare.CompareWithCurrentVersion ? "CompareCurrent," : string.Empty) + firstBaselineLabel + "," + firstWorkItemId.ToString() + "," + firstWorkItemRevisionId.ToString() + "," + secondBaselineLabel + "," + secondWorkItemId.ToString() + "," + secondWorkItemRevisionId.ToString();

                // The Session key combines ProjectUri and TeamName the same way as the baseline
                // cache, so the same items compared under another team get a separate entry.
                WorkItemPartsComparisonResult workItemPartsComparison = this.GetWorkItemPartsComparison(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), this.ComparedWorkItems);

                if (isSummarize)
                {
                    if (workItemPartsComparison != null && workItemPartsComparison.AttachmentComparisonResultSummarizeList != null)
                    {
                        ViewData["AttachmentComparisonList"] = workItemPartsComparison.AttachmentComparisonResultSummarizeList;
                    }
                    else
                    {
                        // .Result blocks until the fetch completes. If the fetch yields null,
                        // reading the list throws and the catch returns the error text.
                        AttachmentComparisonResultCollection attachmentComparison = this.GetWorkItemComparisonByParts(workItemsToCompare, "Attachments", firstBaselineLabel, secondBaselineLabel).Result.AttachmentComparisonResultSummarizeList;

                        // Session is read again after the fetch, so an entry present by then is
                        // updated in place and keeps its other lists, rather than being replaced
                        // by a new object.
                        workItemPartsComparison = this.GetWorkItemPartsComparison(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), this.ComparedWorkItems);

                        if (workItemPartsComparison == null)
                        {
                            workItemPartsComparison = new WorkItemPartsComparisonResult();
                        }

                        workItemPartsComparison.AttachmentComparisonResultSummarizeList = attachmentComparison;

                        // Comparisons against the current version are never written to Session, so
                        // each such request fetches again; baseline-to-baseline results are kept
                        // for the session.
                        if (!workItemsToCompare.CompareWithCurrentVersion)
                        {
                            this.SetWorkItemPartsComparison(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), this.ComparedWorkItems, workItemPartsComparison);
                        }

                        ViewData["AttachmentComparisonList"] = attachmentComparison;
                    }
                }
                else
                {
                    if (workItemPartsComparison != null && workItemPartsComparison.AttachmentComparisonResultList != null)
                    {
                        ViewData["AttachmentComparisonList"] = workItemPartsComparison.AttachmentComparisonResultList;
                    }
                    else
                    {
                        // Full view: the same steps as the summary branch, but it reads and stores
                        // AttachmentComparisonResultList and leaves the summary list on the cached
                        // object as it was.
                        AttachmentComparisonResultCollection attachmentComparison = this.GetWorkItemComparisonByParts(workItemsToCompare, "Attachments", firstBaselineLabel, secondBaselineLabel).Result.AttachmentComparisonResultList;

                        workItemPartsComparison = this.GetWorkItemPartsComparison(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), this.ComparedWorkItems);

                        if (workItemPartsComparison == null)
                        {
                            workItemPartsComparison = new WorkItemPartsComparisonResult();
                        }

                        workItemPartsComparison.AttachmentComparisonResultList = attachmentComparison;

                        if (!workItemsToCompare.CompareWithCurrentVersion)
                        {
                            this.SetWorkItemPartsComparison(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), this.ComparedWorkItems, workItemPartsComparison);
                        }

                        ViewData["AttachmentComparisonList"] = attachmentComparison;
                    }
                }

                ViewData["IsSummary"] = isSummarize;

                DebugLogger.LogDebug("BaselineController.CompareWorkItemAttachmentsTrackChangesView(): End");
                return (PartialView());
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);

                DebugLogger.LogDebug("BaselineController.CompareWorkItemAttachmentsTrackChangesView(): End");
                return Content("Error Occured");
            }
        }

        /// <summary>
        /// Gets the tfs data Tracking Issue Links
        /// </summary>
        /// <returns>tfs data Tracking Issue Links</returns>
        [HttpPost]
        public ActionResult CompareWorkItemLinksTrackChangesView(WorkItemsToCompare workItemsToCompare)
        {
            // Same flow as the attachments action, for the "Links" part, filling
            // ViewData["LinkComparisonList"] from LinkComparisonResultSummarizeViewList or
            // LinkComparisonResultViewList. It builds the same ComparedWorkItems key and Session
            // key, so attachments and links fetched for one pair end up on one cached object.
            DebugLogger.LogDebug("BaselineController.CompareWorkItemLinksTrackChangesView(): Start");

            try
            {
                int firstWorkItemId = workItemsToCompare.FirstWorkItemId;
                int firstWorkItemRevisionId = workItemsToCompare.FirstWorkItemRevisionId;
                int secondWorkItemId = workItemsToCompare.SecondWorkItemId;
                int secondWorkItemRevisionId = workItemsToCompare.SecondWorkItemRevisionId;
                bool isSummarize = workItemsToCompare.IsSummarize;

                string firstBaselineLabel = string.Empty;
                string secondBaselineLabel = string.Empty;

                if (string.IsNullOrEmpty(workItemsToCompare.FirstBaselineLabel)
                    && string.IsNullOrEmpty(workItemsToCompare.SecondBaselineLabel))
                {
                    firstBaselineLabel = this.RelativeServerPath;
                    secondBaselineLabel = this.RelativeServerPath;
                }
                else
                {
                    firstBaselineLabel = workItemsToCompare.FirstBaselineLabel;
                    secondBaselineLabel = workItemsToCompare.SecondBaselineLabel;
                }

                this.ComparedWorkItems = (workItemsToCompare.CompareWithCurrentVersion ? "CompareCurrent," : string.Empty) + firstBaselineLabel + "," + firstWorkItemId.ToString() + "," + firstWorkItemRevisionId.ToString() + "," + secondBaselineLabel + "," + secondWorkItemId.ToString() + "," + secondWorkItemRevisionId.ToString();

                WorkItemPartsComparisonResult workItemPartsComparison = this.GetWorkItemPartsComparison(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), this.ComparedWorkItems);

                if (isSummarize)
                {
                    if (workItemPartsComparison != null && workItemPartsComparison.LinkComparisonResultSummarizeViewList != null)
                    {
                        ViewData["LinkComparisonList"] = workItemPartsComparison.LinkComparisonResultSummarizeViewList;
                    }
                    else
                    {
                        LinkComparisonResultViewCollection linkComparison = this.GetWorkItemComparisonByParts(workItemsToCompare, "Links", firstBaselineLabel, secondBaselineLabel).Result.LinkComparisonResultSummarizeViewList;

                        // Re-reading here keeps any attachment lists already cached for this pair
                        // when the link list is added.
                        workItemPartsComparison = this.GetWorkItemPartsComparison(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), this.ComparedWorkItems);

                        if (workItemPartsComparison == null)
                        {
                            workItemPartsComparison = new WorkItemPartsComparisonResult();
                        }

                        workItemPartsComparison.LinkComparisonResultSummarizeViewList = linkComparison;

                        if (!workItemsToCompare.CompareWithCurrentVersion)
                        {
                            this.SetWorkItemPartsComparison(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), this.ComparedWorkItems, workItemPartsComparison);
                        }

                        ViewData["LinkComparisonList"] = linkComparison;
                    }
                }
                else
                {
                    if (workItemPartsComparison != null && workItemPartsComparison.LinkComparisonResultViewList != null)
                    {
                        ViewData["LinkComparisonList"] = workItemPartsComparison.LinkComparisonResultViewList;
                    }
                    else
                    {
                        LinkComparisonResultViewCollection linkComparison = this.GetWorkItemComparisonByParts(workItemsToCompare, "Links", firstBaselineLabel, secondBaselineLabel).Result.LinkComparisonResultViewList;

                        workItemPartsComparison = this.GetWorkItemPartsComparison(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), this.ComparedWorkItems);

                        if (workItemPartsComparison == null)
                        {
                            workItemPartsComparison = new WorkItemPartsComparisonResult();
                        }

                        workItemPartsComparison.LinkComparisonResultViewList = linkComparison;

                        if (!workItemsToCompare.CompareWithCurrentVersion)
                        {
                            // As with attachments, only baseline-to-baseline link results are
                            // written back to Session.
                            this.SetWorkItemPartsComparison(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), this.ComparedWorkItems, workItemPartsComparison);
                        }

                        ViewData["LinkComparisonList"] = linkComparison;
                    }
                }

                ViewData["IsSummary"] = isSummarize;

                DebugLogger.LogDebug("BaselineController.CompareWorkItemLinksTrackChangesView(): End");
                return PartialView();
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);

                DebugLogger.LogDebug("BaselineController.CompareWorkItemLinksTrackChangesView(): End");

                return Content("Error Occured");
            }
        }

        #endregion

        #region Implemented Methods

        /// <summary>
        /// Before query work items count async method
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult BeforeGetQueryWorkItemsCount()
        {
            // Returns Success unconditionally and does no work.
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// After query work items count async method
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult AfterGetQueryWorkItemsCount()
        {
            // Likewise returns Success without doing any work.
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Requirement Tool Kit page and display pinned requirements
        /// </summary>
        /// <param name="isFileOpening">Whether you are requesting file opening?</param>
        /// <returns>View with ViewBaselines</returns>
        public ActionResult ViewBaselines(bool isFileOpening = false)
        {
            // Access is granted when the AllowCustomFeatures configuration state is set or
            // AllowedFeatures contains "torneTo.Web.Baseline". Otherwise the user is redirected to
            // the ErrorExPartial action of ErrorPage in the root area with an authorization
            // message, and no tab or ViewBag values are set.
            DebugLogger.LogDebug("BaselineController.ViewBaselines(): Start");

            if (!CommonUtility.HasConfigurationState(ConfigurationStateFields.AllowCustomFeatures) &&
                !this.AllowedFeatures.Contains("torneTo.Web.Baseline"))
            {
                DebugLogger.LogDebug("BaselineController.ViewBaselines(): End");

                return RedirectToAction("ErrorExPartial", "ErrorPage",
                                        new
                                            {
                                                area = "",
                                                errorClass = String.Empty,
                                                param = "You are not authorized to access this feature."
                                            });
            }

            this.SelectedTab = CONST_BASELINE_TAB_STRING;

            this.ViewBag.isFileOpening = isFileOpening;
            // This path always includes the collection name, even when SkipProjectCollection is
            // set for the cache keys; for server S, collection C and project P it is "S/C/P".
            this.ViewBag.ProjectTfsWebAccess = TfsServerURL + "/" + ProjectCollectionName + "/" + ProjectName;

            DebugLogger.LogDebug("BaselineController.ViewBaselines(): End");

            return View();
        }

        #endregion

    }
}
