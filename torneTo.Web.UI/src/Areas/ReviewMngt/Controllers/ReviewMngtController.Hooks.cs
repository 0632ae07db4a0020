/*
 * Implements the controller's job, count, search, smart-report, baseline and work-item hooks. The
 * job hooks dispatch on the operation name: BeforeStartJob runs the request or response step and
 * reports a status, AfterJob finishes a review request or wraps the job's result, and JobError
 * wraps the error data. SearchByTitle merges the user's requested and assigned reviews. The smart
 * report parses an item list from JSON settings and posts it to the review service; on failure
 * GetReviewSmartReport stores the service's ExceptionDetails in mLastExceptionDetails, which
 * GetSmartReportExportResult then turns into the failure message. The baseline and work item hooks
 * mostly return Success.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    /// <summary>
    /// The component hooks of review management: its jobs (review request, responses), its count and
    /// search over the user's reviews, the smart report of review work items; the work item and
    /// baseline hooks let every operation go on.
    /// </summary>
    public partial class ReviewMngtController
    {
        #region IJobManagement
        /// <summary>
        /// Any operation name other than the three below, compared case-sensitively, leaves the
        /// Failed result created first.
        /// </summary>
        public OperationResult BeforeStartJob(string data, string operation)
        {
            DebugLogger.LogDebug("ReviewMngtController.BeforeStartJob(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // RequestReviewSend keeps whatever status BeforeRequestReviewSend returns,
                // InProgress included, because the check below skips it.
                if (operation == "RequestReviewSend")
                {
                    operationResult = BeforeRequestReviewSend(data);
                }
                else if (operation == "SendReviewResponse")
                {
                    // data must be the JSON of a SendResponseInfo; malformed JSON throws, is
                    // logged in the catch and returns the Failed result.
                    operationResult = SendReviewResponse(JsonConvert.DeserializeObject<SendResponseInfo>(data));
                }
                else if (operation == "SendAllReviewResponse")
                {
                    operationResult = SendAllReviewResponse(JsonConvert.DeserializeObject<SendResponseInfo>(data));
                }
                // A response's InProgress carries the job that moves the items to the review's post state: JobController starts a Success result's job.
                if (operation != "RequestReviewSend" && operationResult.OperationStatus == OperationStatusTypes.InProgress)
                {
                    operationResult.OperationStatus = OperationStatusTypes.Success;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the caller gets a result without a
                // message rather than an exception.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.BeforeStartJob(): End");
            return operationResult;
        }

        /// <summary>
        /// Only RequestReviewSend has follow-up work, which gets the original data, the client data
        /// and the job's result; every other operation succeeds with the result string wrapped by
        /// the controller's Json. There is no catch here, so an exception from the follow-up
        /// reaches the caller.
        /// </summary>
        public OperationResult AfterJob(string data, string result, string operation, string serviceOperationJobGuid, string clientData)
        {
            DebugLogger.LogDebug("ReviewMngtController.AfterJob(): Start");
            OperationResult operationResult;
            if (operation == "RequestReviewSend")
            {
                operationResult = AfrerRequestReviewSend(data, clientData, result);
            }
            else
            {
                operationResult = new OperationResult(OperationStatusTypes.Success, Json(result));
            }
            DebugLogger.LogDebug("ReviewMngtController.AfterJob(): End");
            return operationResult;
        }

        public OperationResult JobError(string data, string operation)
        {
            // Whatever the operation, the failure carries the job's data wrapped as JSON as its
            // payload.
            return new OperationResult(OperationStatusTypes.Failed, Json(data));
        }
        #endregion

        #region ICountableComponent, ISearchableComponent
        /// <summary>The open reviews still waiting for the user's response.</summary>
        public Task<CountableComponentResult> GetItemsCount(string customData)
        {
            // customData is ignored; the count comes straight from GetAllReviewsCount.
            return GetAllReviewsCount();
        }

        /// <summary>
        /// The user's reviews (requested and assigned) whose title matches searchItem: exact matches
        /// first, then those containing it; at most ten.
        /// </summary>
        public async Task<SearchItemCollection> SearchByTitle(string searchItem, string searchableComponemtName)
        {
            DebugLogger.LogDebug("ReviewMngtController.SearchByTitle() :: Start");
            SearchItemCollection searchItemCollection = new SearchItemCollection();
            try
            {
                // The two lists are fetched one after the other and concatenated, requested first;
                // a review in both keeps only its first copy per ReviewId. OrderBy is stable, so
                // exact matches (case ignored) move ahead and the rest keep list order before
                // Take(10). Example: searching "plan" over "Test plan", "Plan", "Planning" gives
                // "Plan", "Test plan", "Planning". An empty searchItem matches every title, since
                // IndexOf of an empty string is 0; a null one throws and ends in the catch.
                List<ReviewRequestInfo> reviews = (await GetMyRequestReviewCollection(false)).Concat(await GetAssignedToMeReviewCollection(false))
                    .Where(review => review != null && review.ReviewTitle != null && review.ReviewTitle.IndexOf(searchItem, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    .GroupBy(review => review.ReviewId).Select(group => group.First())
                    .OrderBy(review => string.Equals(review.ReviewTitle, searchItem, StringComparison.CurrentCultureIgnoreCase) ? 0 : 1).Take(10).ToList();
                // Id and ItemUrl both carry the review id; SubTitle shows the component name the
                // caller passed in.
                searchItemCollection.AddRange(reviews.Select(review => new SearchItem
                {
                    Title = review.ReviewTitle,
                    SubTitle = searchableComponemtName,
                    Id = review.ReviewId.ToString(),
                    ItemUrl = review.ReviewId.ToString(),
                    ImageUrl = "/Content/Icons/review.ico"
                }));
            }
            catch (Exception ex)
            {
                // A failure in either fetch or the filter returns an empty collection instead of
                // an exception.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.SearchByTitle() :: End");
            return searchItemCollection;
        }
        #endregion

        #region ISmartReportGenerator
        public OperationResult GetSmartReportCount(string data, string component)
        {
            // No count is computed; the hook only reports Success.
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// The smart report of the review's work items at their revisions ("id-revision[-update]" in
        /// workitemIds), made by the review service.
        /// </summary>
        public OperationResult GetSmartReportExportResult(string data, string component, string tokenKey, float timeZoneOffset, string parameters, bool isGetHtml = false, bool isAllowedTestApiWork = false, LicenseInfo licInfo = null)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetSmartReportExportResult(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // data is a JSON object of strings; a missing workitemIds key throws
                // KeyNotFoundException and ends in the catch with its message.
                Dictionary<string, string> settings = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(data);
                List<SmartReportParam> reportItems = new List<SmartReportParam>();
                foreach (string itemVersion in settings["workitemIds"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Each entry is id, revision and optional update: "12-5-3" gives item 12,
                    // revision 5, update 3; "12-5" gives update 0; "12" gives revision 0. A
                    // non-numeric id or revision throws in int.Parse, while a bad update, or any
                    // entry with four or more parts, just leaves update 0.
                    string[] parts = itemVersion.Split('-');
                    int updateId = 0;
                    if (parts.Length == 3) int.TryParse(parts[2], out updateId);
                    reportItems.Add(new SmartReportParam { WorkItemId = int.Parse(parts[0]), WorkItemRevisionId = parts.Length > 1 ? int.Parse(parts[1]) : 0, WorkItemUpdateId = updateId });
                }
                // AllWorkItemIDs and AllWorkItemRevisions are parallel lists, index for index with
                // WorkItemList.
                SmartReportParamCollection reportParams = new SmartReportParamCollection
                {
                    WorkItemList = reportItems,
                    AllWorkItemIDs = reportItems.Select(item => item.WorkItemId).ToList(),
                    AllWorkItemRevisions = reportItems.Select(item => item.WorkItemRevisionId).ToList(),
                    GetHtml = isGetHtml
                };
                string value;
                // The four optional keys are copied only when present; absent ones leave the
                // collection's defaults.
                if (settings.TryGetValue("workItemUrl", out value)) reportParams.DefaultWorkItemURL = value;
                if (settings.TryGetValue("reportPath", out value)) reportParams.ReportFilePath = value;
                if (settings.TryGetValue("cssPath", out value)) reportParams.CssFilePath = value;
                if (settings.TryGetValue("dateTime", out value)) reportParams.FileCreationDateTime = value;
                // tokenKey falls back to the controller's TokenKey. Result blocks until the
                // service replies; a failure inside the call arrives wrapped in an
                // AggregateException, whose message the catch records.
                ExportFileResult result = GetReviewSmartReport(reportParams, tokenKey ?? TokenKey, timeZoneOffset).Result;
                // Only a null result together with recorded details counts as a failure; a null
                // result without details still returns Success with a null payload.
                operationResult = result == null && mLastExceptionDetails != null
                    ? new OperationResult(OperationStatusTypes.Failed) { Message = ExceptionHelper.ReportException(mLastExceptionDetails) }
                    : new OperationResult(OperationStatusTypes.Success, result);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                operationResult.Message = ex.Message;
            }
            DebugLogger.LogDebug("ReviewMngtController.GetSmartReportExportResult(): End");
            return operationResult;
        }

        /// <summary>
        /// Posts to the review service and returns its ExportFileResult on a success status, or
        /// null after recording the error.
        /// </summary>
        private async Task<ExportFileResult> GetReviewSmartReport(SmartReportParamCollection reportParams, string tokenKey, float timeZoneOffset)
        {
            // A new client is created per call and disposed when the call ends.
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The token travels in a custom tokenkey header rather than in the body.
                client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                // Two hours, far above HttpClient's default of 100 seconds, before the call is
                // cancelled.
                client.Timeout = new TimeSpan(2, 0, 0);
                // reportParams is sent as JSON in the body, the time-zone offset in the query
                // string.
                HttpResponseMessage response = await client.PostAsJsonAsync(ConfigurationManager.AppSettings["ServiceAddress"] + "/Services/ReviewManagementService.svc/workitem/links?tzOffset=" + timeZoneOffset, reportParams);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsAsync<ExportFileResult>();
                }
                // A non-success reply's body is read as ExceptionDetails and kept in the shared
                // field for the caller, which sees only the null return.
                mLastExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
                return null;
            }
        }
        #endregion

        #region IBaselineComponent
        public OperationResult BeforeCreateBaseline(string fileName, string fileType, string parentPath)
        {
            // Nothing is checked before a baseline is made.
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>A baseline made from a review is named in that review.</summary>
        public OperationResult AfterCreateBaseline(ScFileItem scFileItem, string fileType, string parentPath, int? reviewid)
        {
            // Without a review id the baseline is left alone and Success returned; with one, the
            // result of UpdateRelServerPathInReviewRequestInfo is returned as is.
            return reviewid.HasValue ? UpdateRelServerPathInReviewRequestInfo(scFileItem, fileType, parentPath, reviewid.Value) : new OperationResult(OperationStatusTypes.Success);
        }
        #endregion

        #region IWIManagment
        /// <summary>
        /// Every work item hook below returns a fresh Success without looking at its arguments.
        /// </summary>
        public OperationResult AfterCreateWorkItem(WorkItemInfo workItemInfo, string customData) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeCreateWorkItemFromWorkItemMapping(string wiType, string wiTitle, string customData) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterCreateWorkItemFromWorkItemMapping(WorkItemInfo workItemInfo, string customData) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeCreateLinkedWorkItem(string wiType, string wiTitle, string linkType, string workitemId) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterCreateLinkedWorkItem(string wId, string linkedWid, string linkType, WorkItemInfo workItemInfo, LinkInfoCollection linkInfoCollection) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeCreateLinkToExistingWorkItem(List<int> workitemIds, string workitemId) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterCreateLinkToExistingWorkItem(LinkedWorkItemCollectionModel workItemCollection, string linkType, string wId) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeDeleteLinkBetweenWorkItems() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterDeleteLinkBetweenWorkItems(string wId, List<int> linkedWid, string linkType) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeGetAllLinkedWorkItemsWithPage(string wId) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterGetAllLinkedWorkItemsWithPage(AllLinkInfoParam allLinkInfoParam) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeGetWorkItemByIds(List<int> workItemIds, string customData) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterGetWorkItemByIds(WorkItemInfoCollection workItemCollection, string customdata) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeGetWorkItemByRevisions(List<int> workItemIds, List<int> revisions, string customData) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterGetWorkItemByRevisions(WorkItemInfoCollection workItemCollection, string customdata) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeGetWorkItemByTitle(string title) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterGetWorkItemByTitle(WorkItemInfoCollection workItemInfoCollection) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeGetWorkItemsByQuery(string queryGuid) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterGetWorkItemsByQuery(WorkItemInfoCollection workItemInfoCollection) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeGetWorkItemsByQueryString(string queryString) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterGetWorkItemsByQueryString(WorkItemInfoCollection workItemInfoCollection) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeGetWorkItemByCreateDate() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterGetWorkItemByCreateDate(WorkItemInfoCollection workItemInfoCollection) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeGetWorkItemByRevision() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterGetWorkItemByRevision(WorkItemInfo workItemInfo) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforePublishUserStory() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterPublishUserStory() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforePublishUseCase() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterPublishUseCase(WorkItemInfo workItemInfo) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeCreateTestCase() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterCreateTestCase() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeGetWorkitemQueryType() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterGetWorkitemQueryType() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeAddHyperlinkToWorkItem() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterAddHyperlinkToWorkItem() { return new OperationResult(OperationStatusTypes.Success); }
        #endregion
    }
}
