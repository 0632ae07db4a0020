/*
 * Loads review data from a remote service and shapes it into JSON for the browser, and turns a
 * bulk reply to a review request into an OperationResult. SendAllReviewResponse checks the
 * request, fills the email text from constants, cleans the reply text and calls
 * SendAllReviewResponseTask. It then serializes the outcome and, when needed, attaches a follow-up
 * job URI and payload. PopulateRequestReview loads review details, cleans item titles, builds
 * filter data through SetWorkItemColorCode and, when asked, binds SmartDocs version data through
 * GetBindedSmartDocsData. Error details pass between calls through the shared field
 * mLastExceptionOccured, and mAllResponsesFilterData is rebuilt here and then stored in the
 * session.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Linq.Expressions;
using System.Globalization;
using System.Web;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent
        , ISearchableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, IVersionable
    {
        /// <summary>
        /// Get users name and default roles for review 
        /// </summary>   
        private async Task <UsersDefaultRoleCollection> GetReviewUsersRolesFromConfigFile()
        {
            // Reads each user's default review role from the review management service. Failures
            // are logged and never rethrown, so a failed call returns the empty collection created
            // below rather than throwing.
            DebugLogger.LogStart(nameof(ReviewMngtController), nameof(GetReviewUsersRolesFromConfigFile));

            UsersDefaultRoleCollection rolesCollection = new UsersDefaultRoleCollection();

            try
            {
                // ServiceAddress is set as BaseAddress and is also put in front of the request
                // path, so the GET uses an absolute URI. A missing setting makes new Uri throw,
                // which the general catch logs.
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Every request carries the current TokenKey in a "tokenkey" header.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new System.TimeSpan(0, 10, 0);

                    // Blocks on the GET with .Result, so a transport failure arrives as an
                    // AggregateException and is handled by the first catch.
                    var response = client.GetAsync(baseAddress + "/Services/ReviewManagementService.svc/reviews/getreviewusersdefaultroles").Result;

                    if (response.IsSuccessStatusCode)
                    {
                        rolesCollection = await response.Content.ReadAsAsync<UsersDefaultRoleCollection>();
                    }
                    else
                    {
                        // A failed response body is read as ExceptionDetails. If that read throws,
                        // the error is logged and mLastExceptionOccured keeps the value it held
                        // before.
                        try
                        {
                            this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }

                        // With no error details, EnsureSuccessStatusCode throws
                        // HttpRequestException. The general catch below logs it, so the caller
                        // still gets the empty collection.
                        if (this.mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(this.mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ae)
            {
                // Logs the inner exception of the AggregateException from .Result, because the
                // wrapper alone hides the real cause.
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(GetReviewUsersRolesFromConfigFile));

            return rolesCollection;
        }

        /// <summary>
        /// Sends one reply covering many items of a review request. Every path returns an
        /// OperationResult whose EventResult holds the serialized client payload. The status is
        /// InProgress only when state or history updates must still run as a background job.
        /// </summary>
        public OperationResult SendAllReviewResponse(SendResponseInfo responseInfo)
        {
            DebugLogger.LogDebug("ReviewMngtController.SendAllReviewResponse(): start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);

            // Default payload for the early exits: success false with the sending error message.
            // The Json result is used only as a holder, and its Data is serialized with
            // Newtonsoft.
            var returnJason = Json(new { success = false, errorMessage = CONST_SENDING_RESPONSE_ERROR });
            if (responseInfo == null)
            {
                DebugLogger.LogDebug("Response info is null");
                DebugLogger.LogDebug("ReviewMngtController.SendAllReviewResponse(): End");
                result = new OperationResult(OperationStatusTypes.Success, new JobEventResult() { EventResult = JsonConvert.SerializeObject(returnJason.Data) });
                return result;
            }

            string exceptionMessage = string.Empty;
            ReviewResponseResult responseOperationResult = null;

            int reqReviewItemId;
            // Rejects ids that do not parse as an integer, a missing ResponseItem, and ids below
            // 1. For example "abc" fails to parse, and "0" parses but fails the range check.
            if (!(int.TryParse(responseInfo.ReqReviewItemId, out reqReviewItemId))
                || responseInfo.ResponseItem == null || reqReviewItemId < 1)
            {
                DebugLogger.LogDebug("Invalid req id or response item is null");
                DebugLogger.LogDebug("ReviewMngtController.SendAllReviewResponse(): End");
                result = new OperationResult(OperationStatusTypes.Success, new JobEventResult() { EventResult = JsonConvert.SerializeObject(returnJason.Data) });
                return result;
            }

            // The subject and body always start from the reject templates, whatever action the
            // approver took.
            responseInfo.ResponseItem.ReviewEmailSubject = CONST_REVIEW_ITEM_REJECT_SUBJECT_CONTENT;
            responseInfo.ResponseItem.ReviewEmailContent = CONST_REVIEW_ITEM_REJECTALL_EMAIL_CONTENT;
            responseInfo.ResponseItem.ReviewEmailContent = CONST_REVIEW_ITEM_REJECTALL_EMAIL_CONTENT;
            
            // The content tag is filled according to the approver action. For any other action the
            // tag text is left in the body as it is.
            if (responseInfo.ApproverActionOnItems == ApproverActionOnItems.RejectAll)
            {
                responseInfo.ResponseItem.ReviewEmailContent = responseInfo.ResponseItem.ReviewEmailContent.Replace(CONST_EMAIL_CONTENT_TAG, CONST_REJECTALL_EMAIL_CONTENT);
            }
            else if(responseInfo.ApproverActionOnItems == ApproverActionOnItems.SomeApproveThenRejectAll)
            {
                responseInfo.ResponseItem.ReviewEmailContent = responseInfo.ResponseItem.ReviewEmailContent.Replace(CONST_EMAIL_CONTENT_TAG, CONST_SOME_APPROVE_SOME_REJECTALL_EMAIL_CONTENT);
            }
             
            // The review link placeholder is replaced with the URL from GetReviewLink.
            if (responseInfo.ResponseItem.ReviewEmailContent.Contains(CONST_REVIEW_LINK))
            {
                responseInfo.ResponseItem.ReviewEmailContent = responseInfo.ResponseItem.ReviewEmailContent.Replace(CONST_REVIEW_LINK, GetReviewLink());
            }

            // Null content becomes empty. Other content is HTML-decoded, sanitized, then encoded
            // again, so already-encoded input such as "&lt;b&gt;" is checked as "<b>" and is not
            // encoded twice.
            if (responseInfo.ResponseItem.ResponseContent == null)
            {
                responseInfo.ResponseItem.ResponseContent = string.Empty;
            }
            else
            {
                responseInfo.ResponseItem.ResponseContent 
                    = HttpUtility.HtmlEncode(Helpers.SecurityHelper.SanitizeInput(HttpUtility.HtmlDecode(responseInfo.ResponseItem.ResponseContent)));
            }
           
            // Blocks on the service call. A null result or InvalidRequest status is treated as
            // failure below.
            responseOperationResult = SendAllReviewResponseTask(reqReviewItemId, responseInfo).Result;

            // Profile image URL built from the Base controller action, using the login user's
            // account name and the current UI guid as the token.
            string userImageURI = this.Url.Action("GetTfsUserProfileImage", "Base",
            new { displayName = "", userName = UIUtility.GetValidUserAccountName(this.LoginUserInfo.DisplayName), tokenKey = this.GetCurrentUiGuid() });

            // The current UTC time, formatted in the current culture, goes to TimePeriodCalculator
            // to produce the relative "commented … ago" label shown with the reply.
            var userResponseTime = DateTime.UtcNow.ToString(CultureInfo.CurrentCulture);
            var userTimePeriodTillNow = this.TimePeriodCalculator(userResponseTime, "commented", "ago", " ");

            #region Get ResponseDateTime
            //Get date time pattern
            string datetimePattern = GetDateTimePattern();

            //get the setting for timestamp (24/12 hours)
            bool isTimeStampSetting = GetTimeStampShowSetting();

            //Get time offset
            float timeZoneOffsetByUtcSetting = GetTimeZoneOffsetByUtcSetting();

            //format the current response date
            string responseDateTime = CommonUtility.GetFormattedDateTimePattern(DateTime.UtcNow,
                datetimePattern, timeZoneOffsetByUtcSetting, false, isTimeStampSetting);
            #endregion

            // Stays empty on failure, so the payload's userName is blank then.
            string displayName = string.Empty;

            // A result with a status such as ReviewItemHistoryNotSavedProperly still counts as
            // success in the payload. When the history is not saved by the job, those two
            // partial-save codes only add an errorMessage next to success true.
            if (responseOperationResult != null && responseOperationResult.ResponseStatus != WAStatusCode.InvalidRequest)
            {
                if (!responseInfo.SaveHistoryInJob)
                {
                    if (responseOperationResult.ResponseStatus == WAStatusCode.ReviewItemHistoryNotSavedProperly
                        || responseOperationResult.ResponseStatus == WAStatusCode.ReviewItemsStateNotSavedProperly)
                    {
                        exceptionMessage = ExceptionHelper.ReportException(responseOperationResult.ResponseStatus);
                    }
                }

                displayName = LoginUserInfo.DisplayName;
                // Receives the raw string request id, not the parsed integer.
                SetAssignedToMeCurrentUserRespondedAllProp(responseInfo.ReqReviewItemId);
            }
            else
            {
                // Failure path: the message comes from mLastExceptionOccured when it is set,
                // otherwise errorMessage stays empty.
                if (this.mLastExceptionOccured != null)
                {
                    exceptionMessage = ExceptionHelper.ReportException(this.mLastExceptionOccured);
                }
            }

            // Ids of the reviewing work items from the service responses. The list is null when
            // there is no result or no responses, and this decides whether history work is queued
            // below.
            List<int> reviewingItemIds = (responseOperationResult == null || responseOperationResult.Responses == null) ? null 
                : responseOperationResult.Responses.Select(r => r.ReviewingWorkItemId).ToList();

            // Final client payload. workItemHistoryInProcess and reviewExpired fall back to false
            // when the service returned nothing.
            returnJason = Json(new
            {
                success = responseOperationResult != null && responseOperationResult.ResponseStatus != WAStatusCode.InvalidRequest,
                errorMessage = exceptionMessage,
                userName = displayName,
                userImageURI,
                userTimePeriodTillNow,
                responseDateTime,
                responseContent = responseInfo.ResponseItem.ResponseContent,
                responseStateString = responseInfo.ResponseItem.ResponseStateString,
                responses = responseOperationResult?.Responses,
                workItemHistoryInProcess = responseOperationResult != null && responseOperationResult.WorkItemHistoryInProcess,
                reviewExpired = responseOperationResult != null && responseOperationResult.ReviewExpired
            }, JsonRequestBehavior.AllowGet);

            //If operation status ok, set result with job detail
            if (responseOperationResult != null && responseOperationResult.ResponseStatus == WAStatusCode.OK)
            {
                // Reached only for status OK. It collects the follow-up work the job endpoint must
                // do for this request.
                var reviewItemUpdationInfo = new ReviewItemUpdationInfo()
                {
                    RequestId = reqReviewItemId,
                    AuthenticationType = responseInfo.AuthenticationType.ToString()
                };

                // The state update part is added only when the service returned item ids. The
                // initiator's email address is added with it.
                if (responseOperationResult.ItemIdsForStateUpdation != null && responseOperationResult.ItemIdsForStateUpdation.Count > 0)
                {
                    reviewItemUpdationInfo.InitiatorEmailAddress = GetInitiatorEmailAddress(responseInfo);
                    reviewItemUpdationInfo.ReviewingItemsForStateUpdation = responseOperationResult.ItemIdsForStateUpdation;
                }

                // The history part is added only when history is saved by the job and at least one
                // reviewing item id exists.
                if (responseInfo.SaveHistoryInJob && reviewingItemIds != null && reviewingItemIds.Count > 0)
                {
                    reviewItemUpdationInfo.ReviewItemHistoryUpdationInfo = new ReviewItemHistoryUpdationInfo()
                    {
                        ResponderIsApprover = responseInfo.ResponseItem.ResponderIsApprover,
                        ResponseContent = responseInfo.ResponseItem.ResponseContent,
                        ResponseState = responseInfo.ResponseItem.ResponseState,
                        ReviewingItemsForHistoryUpdation = reviewingItemIds
                    };
                }

                // With neither part set there is nothing to queue, so the result is Success. For
                // example, an OK status with SaveHistoryInJob false and no state-update ids ends
                // here, while any queued part gives InProgress with the job URI and serialized
                // ReviewItemUpdationInfo.
                if (reviewItemUpdationInfo.ReviewItemHistoryUpdationInfo == null && reviewItemUpdationInfo.ReviewingItemsForStateUpdation == null)
                {
                    result = new OperationResult(OperationStatusTypes.Success, new JobEventResult() { EventResult = JsonConvert.SerializeObject(returnJason.Data) });
                }
                else
                {
                    string strUri = ConfigurationManager.AppSettings["ServiceAddress"];
                    result = new OperationResult(OperationStatusTypes.InProgress, new JobEventResult()
                    {
                        JobUri = strUri + "/Services/ReviewManagementService.svc/reviews/udpateitemsstate",
                        JobData = CommonUtility.Serialize<ReviewItemUpdationInfo>(reviewItemUpdationInfo),
                        EventResult = JsonConvert.SerializeObject(returnJason.Data)
                    });
                }
            }
            else
            {
                // Any status other than OK, including the partial-save codes, returns Success with
                // the payload and queues no job.
                result = new OperationResult(OperationStatusTypes.Success, new JobEventResult() { EventResult = JsonConvert.SerializeObject(returnJason.Data) });
            }

            DebugLogger.LogDebug("ReviewMngtController.SendAllReviewResponse(): End");
            return result;
        }

        /// <summary>
        /// Returns JSON for the review detail view. On failure the payload holds only errorMessage,
        /// or errorMessage with exceptionStatus.
        /// </summary>
        public ActionResult PopulateRequestReview(string id, bool loadSmartDocsViewData = false, bool loadVersionPackageViewData = false)
        {
            DebugLogger.LogDebug("ReviewMngtController.PopulateRequestReview(): Start");

            string warningMessage = "Unable to show work items.";
            WAStatusCode exceptionStatus = WAStatusCode.OK;
            // A telemetry event is recorded only when the SmartDocs view is requested.
            if (loadSmartDocsViewData)
            {
                MvcApplication.AppInsights.TrackEvent("Render SmartDocs View in Review Management", new Dictionary<string, string>
                    { { "Module", "Review Management" } }, null);
            }

            int reviewId = -1;

            // A null or empty id returns the generic warning. A non-numeric id makes
            // Convert.ToInt32 throw FormatException, which this method does not catch.
            if (string.IsNullOrEmpty(id))
            {
                DebugLogger.LogDebug("Review Id is null");
                DebugLogger.LogDebug("ReviewMngtController.PopulateRequestReview(): End");
                return Json(new { errorMessage = warningMessage }, JsonRequestBehavior.AllowGet);
            }
            else
            {
                reviewId = Convert.ToInt32(id);
            }

            // Blocks on the detail fetch. A null result sends control to the error branch below.
            ReviewDetails reviewDetails = GetRequestReviewDetail(reviewId, loadSmartDocsViewData, loadVersionPackageViewData).Result;

            if (reviewDetails != null && reviewDetails.ReviewResponseItemInfos != null)
            {
                foreach (var item in reviewDetails.ReviewResponseItemInfos)
                {
                    // Titles are sanitized before they are sent to the client.
                    item.Title = Helpers.SecurityHelper.SanitizeInput(item.Title);
                }
            }

            // Without exception details the status stays OK and the message stays "Unable to show
            // work items.". A review cancelled by its user is also removed from the session.
            if (reviewDetails == null)
            {
                if (this.mLastExceptionOccured != null)
                {
                    warningMessage = ExceptionHelper.ReportException(this.mLastExceptionOccured);
                    exceptionStatus = (WAStatusCode)this.mLastExceptionOccured.Status;
                    if (exceptionStatus == WAStatusCode.ReviewHasBeenCancelledByUser)
                    {
                        RemoveCancelledReqReviewFromSession(reviewId);
                    }

                }

                DebugLogger.LogDebug("ReviewMngtController.PopulateRequestReview(): End");
                return Json(new { exceptionStatus = exceptionStatus, errorMessage = warningMessage }, JsonRequestBehavior.AllowGet);
            }
            else
            {
                // Must run before the filter data is stored, because it replaces
                // mAllResponsesFilterData with a new object. Setting ReviewId earlier would be
                // lost. With no response items it leaves the field unchanged.
                reviewDetails = SetWorkItemColorCode(reviewDetails);

                this.mAllResponsesFilterData.ReviewId = reviewId;
                // Stores the filter data, now tagged with this review id, in the session.
                this.ReviewResponseFieldFilterSession = this.mAllResponsesFilterData;


                VersionMeta versionMetaForReview = null;
                SmartDocsResult smartDocsResult = null;
                ReviewMngtSmartReportParam reviewSmartReportParams = null;
                // SmartDocs data is bound only when either flag is set. The hierarchy parameters
                // are returned next to it, not inside it.
                if (loadSmartDocsViewData || loadVersionPackageViewData)
                {
                    if (reviewDetails.SmartDocsViewInfo != null && reviewDetails.SmartDocsViewInfo.SmartDocsWorkItemtHirarchy != null)
                    {
                        reviewSmartReportParams = reviewDetails.SmartDocsViewInfo.SmartDocsWorkItemtHirarchy;
                    }

                    smartDocsResult = this.GetBindedSmartDocsData(id, reviewDetails, 
                        out versionMetaForReview);
                }
                var returnValue = Json(new
                {
                    success = true,
                    linkComponentData = reviewDetails.LinkComponentData,
                    reviewResponseItemInfos = reviewDetails.ReviewResponseItemInfos,
                    approvers = reviewDetails.Approvers,
                    reviewers = reviewDetails.Reviewers,
                    versionMetaInfo = versionMetaForReview,
                    smartDocsResult = smartDocsResult,
                    smartReportParams = reviewSmartReportParams
                }, JsonRequestBehavior.AllowGet);
                // Lifts the serializer's default length limit so large reviews with SmartDocs
                // content can be serialized.
                returnValue.MaxJsonLength = Int32.MaxValue;
                DebugLogger.LogDebug("ReviewMngtController.PopulateRequestReview(): End");
                return returnValue;
            }
        }

        /// <summary>
        /// Sets a colour code on each response item and rebuilds mAllResponsesFilterData with type
        /// selectors and the list of stakeholders. It returns the same object it receives.
        /// </summary>
        private ReviewDetails SetWorkItemColorCode(ReviewDetails reviewDetails)
        {
            DebugLogger.LogStart(nameof(ReviewMngtController), nameof(SetWorkItemColorCode));
            // With no items it returns at once and leaves mAllResponsesFilterData untouched.
            if (reviewDetails.ReviewResponseItemInfos == null || reviewDetails.ReviewResponseItemInfos.Count == 0)
            {
                DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(SetWorkItemColorCode));
                return reviewDetails;
            }

            List<WorkitemTypeSelector> allResponsesWorkitemType = new List<WorkitemTypeSelector>();
            List<WorkitemTypeSelector> workitemTypeSelectors = new List<WorkitemTypeSelector>();

            mAllResponsesFilterData = new ReviewResponseFieldFilter();

            int reviewResponseItemCount = reviewDetails.ReviewResponseItemInfos.Count;
            string workItemColorCode = string.Empty;
            string wiType = string.Empty;

            for (int index = 0; index < reviewResponseItemCount; index++)
            {
                // Items that are null or have no work item type get no colour and are left out of
                // both selector lists.
                if (reviewDetails.ReviewResponseItemInfos[index] != null
                    && !string.IsNullOrEmpty(reviewDetails.ReviewResponseItemInfos[index].WorkItemType))
                {
                    wiType = reviewDetails.ReviewResponseItemInfos[index].WorkItemType;
                    workItemColorCode = GetWorkItemColorCode(wiType, true);

                    reviewDetails.ReviewResponseItemInfos[index].WorkItemColorCode = workItemColorCode;

                    allResponsesWorkitemType.Add(new WorkitemTypeSelector()
                    {
                        ColorCode = workItemColorCode,
                        Type = wiType,
                        Id = reviewDetails.ReviewResponseItemInfos[index].Id
                    });

                    // Keeps one selector per type, compared case-sensitively. Items of types Bug,
                    // Task, Bug give three entries in the full list and two selectors.
                    if (!(workitemTypeSelectors.FindIndex(x => string.Equals(wiType, x.Type, StringComparison.InvariantCulture)) > -1))
                    {
                        workitemTypeSelectors.Add(new WorkitemTypeSelector()
                        {
                            ColorCode = workItemColorCode,
                            Type = wiType
                        });
                    }
                }
            }

            if (allResponsesWorkitemType != null && allResponsesWorkitemType.Count > 0)
            {
                // The per-item list is ordered by item Id, and the distinct types below by type
                // name.
                allResponsesWorkitemType.Sort((wi1, wi2) => wi1.Id.CompareTo(wi2.Id));
            }

            if (workitemTypeSelectors != null && workitemTypeSelectors.Count > 0)
            {
                workitemTypeSelectors.Sort((wi1, wi2) => wi1.Type.CompareTo(wi2.Type));
            }

            mAllResponsesFilterData.WorkitemTypeSelectors = workitemTypeSelectors;
            mAllResponsesFilterData.AllResponsesWorkitemType = allResponsesWorkitemType;

            // Approvers are added before reviewers, and null entries are dropped before sorting.
            List<UserInfo> stakeholders = new List<UserInfo>();
            if (reviewDetails.Approvers != null && reviewDetails.Approvers.Count > 0)
            {
                stakeholders.AddRange(reviewDetails.Approvers);
            }

            if (reviewDetails.Reviewers != null && reviewDetails.Reviewers.Count > 0)
            {
                stakeholders.AddRange(reviewDetails.Reviewers);
            }

            stakeholders.RemoveAll(x => x == null);

            if (stakeholders != null && stakeholders.Count > 0)
            {
                // Sorting by lower-cased name and then grouping by Id keeps the first copy of each
                // user. GroupBy keeps first-seen order, so the result stays sorted. A user who is
                // both approver and reviewer with Id 5 appears once. With no stakeholders the
                // property is not set.
                stakeholders.Sort((user1, user2) => user1.Name.ToLower().CompareTo(user2.Name.ToLower()));

                stakeholders = stakeholders.GroupBy(x => x.Id).Select(x => x.First()).ToList();
                mAllResponsesFilterData.Stakeholders = stakeholders;
            }

            DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(SetWorkItemColorCode));
            return reviewDetails;
        }

        /// <summary>
        /// Deserializes the SmartDocs content stored with the review and rebuilds its version list
        /// for display. The out value is set only when the version linked to this review is found.
        /// Any exception is logged and whatever result exists at that point is returned.
        /// </summary>
        private SmartDocsResult GetBindedSmartDocsData(string id, ReviewDetails reviewDetails,  out VersionMeta versionMetaForReview)
        {
            SmartDocsResult result = null;
            versionMetaForReview = null;

            try
            {
                //Get time offset
                float timeZoneOffsetByUtcSetting = GetTimeZoneOffsetByUtcSetting();

                //get the setting for timestamp (24/12 hours)
                bool isTimeStampSetting = GetTimeStampShowSetting();

                //Get date time pattern
                string datetimePattern = GetDateTimePattern();

                // Without version content the method returns null.
                if (reviewDetails.SmartDocsViewInfo != null
                    && reviewDetails.SmartDocsViewInfo.VersionManagementResult != null
                    && !string.IsNullOrEmpty(reviewDetails.SmartDocsViewInfo.VersionManagementResult.VersionContent))
                {
                    result = CommonUtility.Deserialize<SmartDocsResult>(reviewDetails.SmartDocsViewInfo.VersionManagementResult.VersionContent);
                    
                    // The review module is matched by its name equal to the
                    // torneToWebReviewManagement component name, and its links are keyed by review
                    // id.
                    ModuleInfo reviewModule = result.SmartDocsFile.LinkModules.ModuleList.FirstOrDefault(
                        m => m.ModuleName == ComponentName.torneToWebReviewManagement.ToString());

                    if (reviewModule != null && reviewModule.LinkInfo.Keys.Contains(id))
                    {
                        LinkMetaInfo versionId = reviewModule.LinkInfo[id]
                            .FirstOrDefault(lmi => lmi.Key == "versionId");

                        if (versionId != null && !string.IsNullOrEmpty(versionId.Value))
                        {
                            var smartdocVersionId = versionId.Value;
                            var versionManagementResultUpdated = new FileVersionCollection();
                            var versionManagementResult = result.SmartDocsFile.FileVersions.Versions;

                            // The rebuilt list starts with a "Current Version" placeholder with an
                            // empty VersionId. Deleted versions are skipped.
                            if (versionManagementResult != null)
                            {
                                versionManagementResultUpdated.Add(new VersionMeta()
                                {
                                    VersionId = "",
                                    Name = "Current Version",
                                    Comments = "----------",
                                    CreatedBy = "----------",
                                    CreatedDate = "----------"
                                });

                                foreach (var file in versionManagementResult)
                                {
                                    if (!file.IsDeleted)
                                    {
                                        if (file.VersionId == smartdocVersionId)
                                        {
                                            // Copied before the display fields are overwritten, so
                                            // the out value keeps the real Name and VersionNumber.
                                            versionMetaForReview = new VersionMeta()
                                            {
                                                VersionId = file.VersionId,
                                                VersionNumber = file.VersionNumber,
                                                Name = file.Name,
                                                CreatedDate = GetTimePeriodToolTip(file.CreatedDate, true),
                                            };

                                            // CreatedDate passes through GetTimePeriodToolTip, is
                                            // parsed with the invariant culture, and is formatted
                                            // with the user's pattern and offset. A parse failure
                                            // jumps to the catch before the list is replaced.
                                            var versionDateTime = Convert.ToDateTime(versionMetaForReview.CreatedDate,
                                                    System.Globalization.CultureInfo.InvariantCulture);
                                            versionMetaForReview.CreatedDate = CommonUtility.GetFormattedDateTimePattern(versionDateTime,
                                                datetimePattern, timeZoneOffsetByUtcSetting, true, isTimeStampSetting);

                                            // The linked version is relabelled "Default Version"
                                            // with placeholder details and put at index 0, ahead
                                            // of "Current Version". Versions v1 (linked), v2, and
                                            // a deleted v3 give [Default Version, Current Version,
                                            // v2].
                                            file.Name = "Default Version";
                                            file.Comments = "----------";
                                            file.CreatedBy = "----------";
                                            file.CreatedDate = "----------";

                                            versionManagementResultUpdated.Insert(0, file);
                                        }
                                        else
                                        {
                                            file.CreatedDate = GetTimePeriodToolTip(file.CreatedDate, true);

                                            var versionDateTime = Convert.ToDateTime(file.CreatedDate,
                                                    System.Globalization.CultureInfo.InvariantCulture);
                                            file.CreatedDate = CommonUtility.GetFormattedDateTimePattern(versionDateTime,
                                                datetimePattern, timeZoneOffsetByUtcSetting, true, isTimeStampSetting);

                                            versionManagementResultUpdated.Add(file);
                                        }
                                    }
                                }

                                // Replaces the deserialized version list with the rebuilt one.
                                result.SmartDocsFile.FileVersions.Versions = versionManagementResultUpdated;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return result;
        }
    }
}
