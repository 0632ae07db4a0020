/*
 * Serves a review's reviewer and response views and sends reviewer responses, emails and state
 * changes to the review management service. PopulateReviewersInfo turns reviewer details into
 * three Kendo grid results plus source-review data. SendReviewResponse cleans the response text,
 * fills email placeholders, submits it and packs the outcome into an OperationResult, adding a
 * state-update job when the service names items to update. The email and custom-state actions fill
 * template placeholders through SetReviewActionStateInEmailContent before posting. Service calls
 * block on .Result, and callers read the shared mLastExceptionOccured field afterwards to build
 * error text.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Helpers;
using torneTo.Web.UI.Models.Interfaces;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, IVersionable
    {
        /// <summary>
        /// Action for the reviewers grid. It returns one JSON object holding work-item reviewers,
        /// internal reviewers and created target reviews, each shaped by the same Kendo request.
        /// The object also carries the source review, whether the current user created this review,
        /// and the response state. An empty id returns null rather than a JSON error.
        /// </summary>
        public ActionResult PopulateReviewersInfo([DataSourceRequest] DataSourceRequest request, string reqReviewItemId)
        {
            DebugLogger.LogDebug("ReviewMngtController.PopulateReviewResponse(): Start");
            if (string.IsNullOrEmpty(reqReviewItemId))
            {
                DebugLogger.LogDebug("Request Review item id is null for getting Reviewers Info");
                DebugLogger.LogDebug("ReviewMngtController.PopulateReviewersInfo(): End");
                return null;
            }

            // Convert.ToInt32 throws on non-numeric text, so the id must be a digit string such as
            // "42". The timezone offset, timestamp flag and date pattern are read once here and
            // reused for every date below.
            int reqReviewrWorkItemId = Convert.ToInt32(reqReviewItemId);
            float clientTimeZone = GetTimeZoneOffsetByUtcSetting(null, null);
            bool showTime = GetTimeStampShowSetting();
            string dateTimePatternString = GetDateTimePattern(null);
            // True only when the review id appears among the current user's own review requests in
            // the session collection.
            bool userCreatedReview = MyReviewRequestInfoCollection.Exists(x => x.ReviewId == reqReviewrWorkItemId);
            List<ReviewersResponseInfo> reviewersResponseInformation = new List<ReviewersResponseInfo>();
            List<ReviewersResponseInfo> internalReviewersResponseInformation = new List<ReviewersResponseInfo>();
            List<ReviewCreatedDetail> reviewCreatedDetails = new List<ReviewCreatedDetail>();
            ReviewCreatedInfo sourceReviewInfo = null;
            // Blocks on the async lookup; a null result is treated as a failed service call.
            ReviewersInfoDetails reviewersInfoDetails = GetReviewersInfo(reqReviewrWorkItemId).Result;
            if (reviewersInfoDetails == null)
            {
                string errDesc = string.Empty;
                // Status stays Success when no exception was recorded, so the client then gets
                // Success with an empty description.
                WAStatusCode status = WAStatusCode.Success;
                if (mLastExceptionOccured != null)
                {
                    errDesc = UI.Models.ExceptionHelper.ReportException(mLastExceptionOccured);
                    // The recorded exception's numeric Status is cast to WAStatusCode. On
                    // UnableToConnectReviewDest the request review is also removed from session
                    // state.
                    status = (WAStatusCode)mLastExceptionOccured.Status;
                    if (status == WAStatusCode.UnableToConnectReviewDest)
                    {
                        RemoveCancelledReqReviewFromSession(reqReviewrWorkItemId);
                    }
                }

                var errorDescription = Json(new { status, errDesc });
                DebugLogger.LogDebug("ReviewMngtController.PopulateReviewersInfo(): End");
                // The error goes in DataSourceResult.Errors, so the Kendo grid's error handling
                // receives the status and description instead of rows.
                return Json(new DataSourceResult { Errors = errorDescription.Data });
            }

            // May be null; it is checked before the reviewer loop.
            List<ReviewersInfo> reviewersInfo = reviewersInfoDetails.ReviewersInfo;

            int index = 0;

            // Target reviews are numbered from 1 in list order, so three entries get SerialNumber
            // 1, 2 and 3.
            if (reviewersInfoDetails.TargetReviewsInfo != null && reviewersInfoDetails.TargetReviewsInfo.Count > 0)
            {
                foreach (ReviewCreatedInfo item in reviewersInfoDetails.TargetReviewsInfo)
                {
                    string createdDate = item.CreatedDate;
                    // Dates are parsed with the invariant culture. When parsing fails, the raw
                    // service string is shown unchanged; otherwise it is reformatted to the user's
                    // pattern and timezone offset.
                    if (DateTime.TryParse(item.CreatedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime createdDateX))
                    {
                        createdDate = CommonUtility.GetFormattedDateTimePattern(createdDateX, dateTimePatternString, clientTimeZone, false, showTime);
                    }

                    index++;

                    reviewCreatedDetails.Add(new ReviewCreatedDetail()
                    {
                        SerialNumber = index,
                        CreatedBy = item.CreatedBy,
                        CreatedDate = createdDate,
                        ReviewId = item.ReviewId,
                        ReviewTitle = item.ReviewTitle,
                        ReviewUrl = item.Url,
                    });
                }
            }

            // The source review object from the service is edited in place, so the returned JSON
            // carries the formatted date.
            sourceReviewInfo = reviewersInfoDetails.SorurceReviewInfo;

            if (sourceReviewInfo != null)
            {
                string createdDate = sourceReviewInfo.CreatedDate;
                if (DateTime.TryParse(sourceReviewInfo.CreatedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime createdDateX))
                {
                    createdDate = CommonUtility.GetFormattedDateTimePattern(createdDateX, dateTimePatternString, clientTimeZone, false, showTime);
                }

                sourceReviewInfo.CreatedDate = createdDate;
            }

            // Separate counters give each group its own 1-based numbering. For reviewers ordered
            // work-item, internal, work-item, the work-item rows get 1 and 2 and the internal row
            // gets 1.
            int workItemReviewIndex = 0;
            int internalReviewIndex = 0;
            if (reviewersInfo != null)
            {
                foreach (ReviewersInfo reviewer in reviewersInfo)
                {
                    // ReviewerType.WorkItem
                    if (reviewer.ReviewerType == ReviewerType.WorkItem)
                    {
                        // ResponseProgress is approved/rejected/not-rated, so counts of 3, 1 and 2
                        // give "3/1/2". RespondAll is true only when no item is left unrated.
                        workItemReviewIndex = workItemReviewIndex + 1;
                        reviewersResponseInformation.Add(new ReviewersResponseInfo
                        {
                            SerialNumber = workItemReviewIndex,
                            Name = reviewer.Name,
                            EmailAddress = reviewer.EmailAddress,
                            ResponseProgress = reviewer.ApprovedCount.ToString() + "/" + reviewer.RejectedCount.ToString() + "/" + reviewer.NotRatedCount.ToString(),
                            RespondAll = reviewer.NotRatedCount == 0,
                            ReviewCompleted = reviewer.ReviewCompleted,
                            IsDeletedUser = reviewer.IsDeletedUser,
                        });
                    }

                    else
                    {
                        // Every reviewer type other than WorkItem lands in the internal list. Its
                        // progress omits the rejected count, so 3 approved and 2 not rated give
                        // "3/2".
                        internalReviewIndex = internalReviewIndex + 1;
                        internalReviewersResponseInformation.Add(new ReviewersResponseInfo
                        {
                            SerialNumber = internalReviewIndex,
                            Name = reviewer.Name,
                            EmailAddress = reviewer.EmailAddress,
                            ResponseProgress = reviewer.ApprovedCount.ToString() + "/" + reviewer.NotRatedCount.ToString(),
                            RespondAll = reviewer.NotRatedCount == 0,
                            ReviewCompleted = reviewer.ReviewCompleted,
                            IsDeletedUser = reviewer.IsDeletedUser,
                        });
                    }
                }
            }

            // The same Kendo request (paging, sorting, filtering) is applied to each of the three
            // lists independently.
            var responseData = reviewersResponseInformation.ToDataSourceResult(request);
            var internalResponseData = internalReviewersResponseInformation.ToDataSourceResult(request);
            var reviewCreatedDetailsResponseData = reviewCreatedDetails.ToDataSourceResult(request);
            var result = Json(new { ReviewersResponseInformation = responseData, InternalReviewersResponseInformation = internalResponseData, ReviewCreatedDetails = reviewCreatedDetailsResponseData, SorurceReviewInfo = sourceReviewInfo, UserCreatedReview = userCreatedReview, ResponseState = reviewersInfoDetails.ReviewResponseState });
            // Lifts JsonResult's default serialization length limit so large reviewer lists do not
            // fail to serialize.
            result.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug("ReviewMngtController.PopulateReviewersInfo(): End");
            return result;
        }

        /// <summary>
        /// Validates and submits one reviewer response, then returns an OperationResult whose
        /// EventResult is a JSON string for the client. Input errors still yield status Success,
        /// with IsSuccessfull false inside the payload. Status InProgress is used only when the
        /// service returns items whose state must be updated by a follow-up job.
        /// </summary>
        public OperationResult SendReviewResponse(SendResponseInfo responseInfo)
        {
            DebugLogger.LogDebug("ReviewMngtController.SendReviewResponse(): start");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            bool retryToGetToken = false;
            // Read with ?. before the null check so a null request does not throw here; the value
            // is null in that case.
            string authenticationType = responseInfo?.AuthenticationType.ToString();
            // Default failure payload, used by both early returns below; it is replaced after the
            // service call.
            var errorDescription = Json(new { IsSuccessfull = false, ErrorDescription = CONST_SENDING_RESPONSE_ERROR });
            if (responseInfo == null || string.IsNullOrEmpty(responseInfo.ReqReviewItemId) || string.IsNullOrEmpty(responseInfo.ReviewItemId))
            {
                DebugLogger.LogDebug("Request Review item id or Review item id is null or empty.");
                DebugLogger.LogDebug("ReviewMngtController.SendReviewResponse(): End");
                result = new OperationResult(OperationStatusTypes.Success, new JobEventResult { EventResult = JsonConvert.SerializeObject(errorDescription.Data) });
                return result;
            }

            string errDescription = string.Empty;
            // This ServiceUnavailable value is overwritten by the task result before it is read.
            ReviewResponseResult reviewResponseResult = new ReviewResponseResult
            {
                ResponseStatus = WAStatusCode.ServiceUnavailable
            };

            var reviewResponse = new ReviewResponseItem();
            // Both ids were checked non-empty above, but Convert.ToInt32 still throws on
            // non-numeric text.
            int reqReviewrWorkItemId = Convert.ToInt32(responseInfo.ReqReviewItemId);
            int revWorkItemId = Convert.ToInt32(responseInfo.ReviewItemId);
            if (responseInfo.ResponseItem != null)
            {
                // Decoding first means already-encoded input is not encoded twice. The sanitized
                // text is stored HTML-encoded and is decoded again when echoed back in
                // ResponderComment.
                responseInfo.ResponseItem.ResponseContent = HttpUtility.HtmlEncode(SecurityHelper.SanitizeInput(HttpUtility.HtmlDecode(responseInfo.ResponseItem.ResponseContent)));
            }

            string reviewItemIds = string.Empty;
            if (responseInfo.ReviewItemIds != null && responseInfo.ReviewItemIds.Count > 0)
            {
                // Selected review item ids travel as one comma-separated string, so [12, 15] gives
                // "12,15"; the string is empty when none are given.
                reviewItemIds = string.Join(",", responseInfo.ReviewItemIds);
            }

            if (responseInfo.ResponseItem != null)
            {
                ResponseState respondState = responseInfo.ResponseItem.ResponseState;
            }
            else
            {
                // Without a response item there is nothing to send, so the default failure payload
                // is returned.
                result = new OperationResult(OperationStatusTypes.Success, new JobEventResult { EventResult = JsonConvert.SerializeObject(errorDescription.Data) });
                return result;
            }

            if (responseInfo.ResponseItem.ResponseContent == null)
            {
                // Normalised to empty so later uses of ResponseContent never see null.
                responseInfo.ResponseItem.ResponseContent = string.Empty;
            }

            // The subject and body templates come from the reject constants whatever response
            // state was chosen; placeholders in the body are filled next.
            responseInfo.ResponseItem.ReviewEmailSubject = CONST_REVIEW_ITEM_REJECT_SUBJECT_CONTENT;
            responseInfo.ResponseItem.ReviewEmailContent = CONST_REVIEW_ITEM_REJECT_EMAIL_CONTENT;

            if (responseInfo.ReviewItemInfoCollection != null)
            {
                // The items placeholder is replaced with an HTML table of the given work items.
                // When the collection is null, the placeholder is left as is.
                string workItemTable = GetWorkItemTable(responseInfo.ReviewItemInfoCollection);
                responseInfo.ResponseItem.ReviewEmailContent = responseInfo.ResponseItem.ReviewEmailContent.Replace(CONST_REVIEW_ITEMS_TAG, workItemTable);
            }

            if (responseInfo.ResponseItem.ReviewEmailContent.Contains(CONST_REVIEW_LINK))
            {
                responseInfo.ResponseItem.ReviewEmailContent = responseInfo.ResponseItem.ReviewEmailContent.Replace(CONST_REVIEW_LINK, GetReviewLink());
            }

            // Blocks on the service call; the returned status decides which branch below builds
            // the client payload.
            reviewResponseResult = SendReviewResponseTask(reqReviewrWorkItemId, revWorkItemId, reviewItemIds, authenticationType, responseInfo.ResponseItem).Result;
            // Responder image URL, relative time text and tooltip come from the current user and
            // UtcNow, not from service data.
            string imageUrl = Url.Action("GetTfsUserProfileImage", "Base", new { tfsPath = string.Empty, responderName = UIUtility.GetValidUserAccountName(LoginUserInfo.DisplayName), uiGuid = GetCurrentUiGuid(true) });
            // UtcNow is turned into text with the current culture before being passed to
            // TimePeriodCalculator.
            string created = DateTime.UtcNow.ToString(CultureInfo.CurrentCulture);
            string responseTime = TimePeriodCalculator(created, "commented", "ago", " ");
            var showTime = GetTimeStampShowSetting();
            float clientTimeZone = GetTimeZoneOffsetByUtcSetting(null, null);
            string dateTimePatternString = GetDateTimePattern(null);
            var responseTooltip = CommonUtility.GetFormattedDateTimePattern(DateTime.UtcNow, dateTimePatternString, clientTimeZone, isDateToUTCApplied: false, isTimeStampShow: showTime);
            string responderName = string.Empty;
            var responses = new List<ReviewRespondedItems>();
            // Both Success and WorkItemAlreadyExists echo the responses back, and the latter also
            // carries an error description. Each service response gets the shared responder fields
            // plus that item's own ids, revisions and counts.
            if (reviewResponseResult.ResponseStatus == WAStatusCode.Success || reviewResponseResult.ResponseStatus == WAStatusCode.WorkItemAlreadyExists)
            {
                responderName = LoginUserInfo.DisplayName;

                if (reviewResponseResult.Responses != null && reviewResponseResult.Responses.Count > 0)
                {
                    foreach (var respond in reviewResponseResult.Responses)
                    {
                        responses.Add(new ReviewRespondedItems
                        {
                            ResponderName = responderName,
                            ResponderImageUrl = imageUrl,
                            ResponderResponseTime = responseTime,
                            ResponderResponseTimeTooltip = responseTooltip,
                            ResponderComment = HttpUtility.HtmlDecode(responseInfo.ResponseItem.ResponseContent),
                            ResponderState = responseInfo.ResponseItem.ResponseStateString,
                            ResponseItemId = respond.ResponseItemId,
                            ReviewResponseRevisionNumber = respond.ReviewResponseRevisionNumber,
                            ReviewResponseUpdateId = respond.ReviewResponseUpdateId,
                            ReviewRequestRevisionNumber = respond.ReviewRequestRevisionNumber,
                            ReviewRequestUpdateId = respond.ReviewRequestUpdateId,
                            WorkItemReviewersSummary = respond.WorkItemReviewersSummary,
                            ReviewItemId = respond.ReviewingWorkItemId,
                            DataToHighlight = responseInfo.ResponseItem.DataToHighlight,
                            DiscussionCount = respond.DiscussionCount,
                            LinkCount = respond.LinkCount,
                        });
                    }
                }

                if (reviewResponseResult.ResponseStatus == WAStatusCode.WorkItemAlreadyExists)
                {
                    errDescription = UI.Models.ExceptionHelper.ReportException(reviewResponseResult.ResponseStatus);
                }
            }
            else if (reviewResponseResult.ResponseStatus == WAStatusCode.ServiceUnavailable)
            {
                // Only the ServiceUnavailable branch reads the shared mLastExceptionOccured.
                // UnableToConnectReviewDest sets RetryToGetToken in the payload and removes the
                // request review from session.
                if (mLastExceptionOccured != null)
                {
                    errDescription = UI.Models.ExceptionHelper.ReportException(mLastExceptionOccured);
                    if (mLastExceptionOccured.Status == (int)WAStatusCode.UnableToConnectReviewDest)
                    {
                        retryToGetToken = true;
                        RemoveCancelledReqReviewFromSession(reqReviewrWorkItemId);
                    }
                }
            }

            // Resolved before the payload is built so it can go into the state-update job below.
            string stateInitiator = GetInitiatorEmailAddress(responseInfo);
            // IsSuccessfull is false only for ServiceUnavailable, so any other status, including
            // WorkItemAlreadyExists, reports success. ResponseContent is empty unless the status
            // was Success or WorkItemAlreadyExists.
            errorDescription = Json(new { IsSuccessfull = reviewResponseResult.ResponseStatus != WAStatusCode.ServiceUnavailable, ErrDescription = errDescription, RetryToGetToken = retryToGetToken, ResponseContent = responses, WorkItemHistoryInProcess = reviewResponseResult.WorkItemHistoryInProcess, ReviewExpired = reviewResponseResult.ReviewExpired, ReqWorkItemId = reqReviewrWorkItemId }, JsonRequestBehavior.AllowGet);
            errorDescription.MaxJsonLength = int.MaxValue;

            // When the service lists items needing a state change, the result becomes InProgress
            // and carries a job. JobUri is the service address plus the update path, JobData is
            // the serialized ReviewItemUpdationInfo, and EventResult is the same client payload.
            if (reviewResponseResult.ItemIdsForStateUpdation != null && reviewResponseResult.ItemIdsForStateUpdation.Count > 0)
            {
                ReviewItemUpdationInfo reviewItemStatusInfo = new ReviewItemUpdationInfo
                {
                    RequestId = reqReviewrWorkItemId,
                    ReviewingItemsForStateUpdation = reviewResponseResult.ItemIdsForStateUpdation,
                    InitiatorEmailAddress = stateInitiator,
                    AuthenticationType = authenticationType
                };

                // The same ServiceAddress app setting is the base for the direct service calls in
                // this file.
                string serviceaddress = ConfigurationManager.AppSettings["ServiceAddress"];
                result = new OperationResult(OperationStatusTypes.InProgress, new JobEventResult { JobUri = serviceaddress + "/Services/ReviewManagementService.svc/reviews/udpateitemsstate", JobData = CommonUtility.Serialize(reviewItemStatusInfo), EventResult = JsonConvert.SerializeObject(errorDescription.Data) });
            }
            else
            {
                result = new OperationResult(OperationStatusTypes.Success, new JobEventResult { EventResult = JsonConvert.SerializeObject(errorDescription.Data) });
            }

            DebugLogger.LogDebug("ReviewMngtController.SendReviewResponse(): End");
            return result;
        }

        /// <summary>
        /// Builds the HTML table inserted into the response email. The builder starts with the
        /// CONST_REVIEW_WORKITEM_TABLE markup, appends one three-cell row (linked id, type, title)
        /// per work item in list order, then closes with &lt;/table&gt;. A null list returns an
        /// empty string; an empty list yields only the opening markup and the closing tag.
        /// </summary>
        private string GetWorkItemTable(List<WorkItemInfo> workItemInfoCollection)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetWorkItemTable(): Start");
            if (workItemInfoCollection == null)
            {
                DebugLogger.LogError("workItemInfoCollection is null.");
                DebugLogger.LogDebug("ReviewMngtController.GetWorkItemTable(): End");
                return string.Empty;
            }

            StringBuilder workItemTableBuilder = new StringBuilder(CONST_REVIEW_WORKITEM_TABLE);
            // One URL pattern is built from the server, collection and project and reused for
            // every row. string.Format puts each work item id wherever the pattern has {0}.
            string workItemUrl = VstsHandler.GetServerCompatibleWorkItemUrl(TfsServerURL, ProjectCollectionName, ProjectName);
            string wiLink;
            for (int index = 0; index < workItemInfoCollection.Count; index++)
            {
                WorkItemInfo item = workItemInfoCollection[index];
                wiLink = string.Format(workItemUrl, item.WorkItemId);
                // The title and type are HTML-encoded; the id and link are inserted as given.
                string wiTitle = HttpUtility.HtmlEncode(item.WorkItemTitle);
                string wiRow = "<tr>" +
                    "<td valign=top  style='padding-left:4px;border: 1px solid black;'>" +
                    "<p align=left style='margin: 0in; margin-bottom: .0001pt; font-size: 11.0pt; font-family:Calibri,sans-serif;text-align:left'>" +
                    "<a style='cursor:pointer; color: #007acc;' href='" + wiLink + "' target='_blank'>" + item.WorkItemId.ToString() + "</a></p></td>" +
                    "<td valign=top  style='padding-left:4px;border: 1px solid black;'>" +
                    "<p align=left style='margin: 0in; margin-bottom: .0001pt; font-size: 11.0pt; font-family:Calibri,sans-serif;text-align:left'>" +
                    HttpUtility.HtmlEncode(item.WorkItemType) +
                    "</p>" +
                    "</td>" +
                    "<td valign=top  style='padding-left:4px;border: 1px solid black;'>" +
                    "<p align=left style='margin: 0in; margin-bottom: .0001pt; font-size: 11.0pt; font-family:Calibri,sans-serif;text-align:left'>" +
                    wiTitle +
                    "</p>" +
                    "</td>" +
                    "</tr>";
                workItemTableBuilder.Append(wiRow);
            }

            workItemTableBuilder.Append("</table>");
            string table = workItemTableBuilder.ToString();
            DebugLogger.LogDebug("ReviewMngtController.GetWorkItemTable(): End");
            return table;
        }

        /// <summary>
        /// Posts a reviewer-action notification email; a null argument returns null. The body and
        /// subject always come from the custom-state templates, with the review link and action
        /// text filled in before sending. Failures are only logged, and for non-null input the same
        /// JSON result is returned whatever the service status.
        /// </summary>
        public JsonResult SendEmailOnResponserAction(ReviewResponseAction reviewResponseAction)
        {
            DebugLogger.LogDebug("ReviewMngtController.SendEmailOnResponserAction(): Start");
            try
            {
                if (reviewResponseAction == null)
                {
                    return null;
                }

                // The content must be set before SetReviewActionStateInEmailContent, which calls
                // Contains on it and would throw on null.
                reviewResponseAction.EmailContent = CONST_REVIEW_EMAIL_CONTENT_CUSTOM_STATE;
                reviewResponseAction.EmailSubject = CONST_REVIEW_EMAIL_SUBJECT_CUSTOM_STATE;
                if (reviewResponseAction.EmailContent.Contains(CONST_REVIEW_LINK))
                {
                    reviewResponseAction.EmailContent = reviewResponseAction.EmailContent.Replace(CONST_REVIEW_LINK, GetReviewLink());
                }

                SetReviewActionStateInEmailContent(reviewResponseAction);
                WAStatusCode statusCode = SendEmailOnResponserActionTask(reviewResponseAction).Result;
                string exceptionDetails = string.Empty;
                // On ServiceUnavailable the recorded exception is only written to the debug log,
                // not returned to the client.
                if (statusCode == WAStatusCode.ServiceUnavailable)
                {
                    if (mLastExceptionOccured != null)
                    {
                        DebugLogger.LogDebug(UI.Models.ExceptionHelper.ReportException(mLastExceptionOccured));
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }

            DebugLogger.LogDebug("ReviewMngtController.SendEmailOnResponserAction(): End");

            return Json(JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Posts the action to the service's sendEmailResponserAction endpoint with the tokenkey
        /// header and a ten-minute timeout. A success response body is read as the WAStatusCode.
        /// Any failure leaves the result at ServiceUnavailable.
        /// </summary>
        private async Task<WAStatusCode> SendEmailOnResponserActionTask(ReviewResponseAction reviewResponseAction)
        {
            DebugLogger.LogDebug("ReviewMngtController.SendEmailOnResponserActionTask(): Start");
            WAStatusCode statusCode = WAStatusCode.ServiceUnavailable;
            try
            {
                string serviceUrl = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceUrl);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    HttpResponseMessage response = client.PostAsJsonAsync(serviceUrl + "/Services/ReviewManagementService.svc/reviews/sendEmailResponserAction", reviewResponseAction).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        statusCode = await response.Content.ReadAsAsync<WAStatusCode>();
                    }
                    else
                    {
                        // On an error status the body is read as ExceptionDetails into the shared
                        // mLastExceptionOccured that callers inspect. If that yields null,
                        // EnsureSuccessStatusCode throws and the outer catch logs it.
                        try
                        {
                            mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }

                        if (mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        else
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                // Blocking on .Result wraps failures in AggregateException, so the inner exception
                // is logged when present.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReviewMngtController.SendEmailOnResponserActionTask(): End");

            return statusCode;
        }

        /// <summary>
        /// Changes a response's custom state and sends the matching email. Null input, a
        /// non-positive response or review id, or an empty CustomState returns null without calling
        /// the service.
        /// </summary>
        public JsonResult UpdateReviewResponseCustomState(ReviewResponseAction reviewResponseAction)
        {
            DebugLogger.LogDebug("ReviewMngtController.UpdateReviewResponseCustomState(): Start");
            if (reviewResponseAction == null || reviewResponseAction.ResponseItemId <= 0 || string.IsNullOrEmpty(reviewResponseAction.CustomState) || reviewResponseAction.ReviewId <= 0)
            {
                DebugLogger.LogDebug("Response item id or custom state is null or empty.");
                DebugLogger.LogDebug("ReviewMngtController.UpdateReviewResponseCustomState(): End");
                return null;
            }

            // The templates are set first because SetReviewActionStateInEmailContent needs
            // non-null EmailContent. Here the action text is filled in before the review link.
            reviewResponseAction.EmailContent = CONST_REVIEW_EMAIL_CONTENT_CUSTOM_STATE;
            reviewResponseAction.EmailSubject = CONST_REVIEW_EMAIL_SUBJECT_CUSTOM_STATE;
            SetReviewActionStateInEmailContent(reviewResponseAction);

            string exceptionDetails = string.Empty;
            WAStatusCode statusCode = WAStatusCode.ServiceUnavailable;
            if (reviewResponseAction.EmailContent.Contains(CONST_REVIEW_LINK))
            {
                reviewResponseAction.EmailContent = reviewResponseAction.EmailContent.Replace(CONST_REVIEW_LINK, GetReviewLink());
            }

            statusCode = UpdateReviewResponseCustomStateTask(reviewResponseAction).Result;
            // Only two statuses produce a description: ServiceUnavailable uses the shared recorded
            // exception, and ReviewItemNotUpdatedAndSpecificToSwarmReview gets a message for that
            // code. IsSuccessful is true only for Success, so any other status returns false with
            // an empty description.
            if (statusCode == WAStatusCode.ServiceUnavailable)
            {
                if (mLastExceptionOccured != null)
                {
                    exceptionDetails = UI.Models.ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            else if (statusCode == WAStatusCode.ReviewItemNotUpdatedAndSpecificToSwarmReview)
            {
                exceptionDetails = UI.Models.ExceptionHelper.ReportException(statusCode);
            }

            var jsonResult = Json(new { IsSuccessful = statusCode == WAStatusCode.Success, ErrorDescription = exceptionDetails }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("ReviewMngtController.UpdateReviewResponseCustomState(): End");
            return jsonResult;
        }

        /// <summary>
        /// Replaces the CONST_REVIEWER_ACTION placeholder with text for UpdateWiLink, None or
        /// DecisionOnReviewAction. Any other action leaves the placeholder in place, and content
        /// without the placeholder is unchanged. EmailContent must not be null.
        /// </summary>
        private void SetReviewActionStateInEmailContent(ReviewResponseAction reviewResponseAction)
        {
            DebugLogger.LogDebug("ReviewMngtController.SetReviewActionStateInEmailContent(): Start");
            if (reviewResponseAction.EmailContent.Contains(CONST_REVIEWER_ACTION))
            {
                if (reviewResponseAction.ReviewResponserAction == ReviewResponserAction.UpdateWiLink)
                {
                    reviewResponseAction.EmailContent = reviewResponseAction.EmailContent.Replace(CONST_REVIEWER_ACTION, CONST_ADDED_WI_UPDATED);
                }
                else if (reviewResponseAction.ReviewResponserAction == ReviewResponserAction.None)
                {
                    reviewResponseAction.EmailContent = reviewResponseAction.EmailContent.Replace(CONST_REVIEWER_ACTION, CONST_ADDED_COMMENT);
                }
                else if (reviewResponseAction.ReviewResponserAction == ReviewResponserAction.DecisionOnReviewAction)
                {
                    reviewResponseAction.EmailContent = reviewResponseAction.EmailContent.Replace(CONST_REVIEWER_ACTION, CONST_DECISION_PERFORMED_REVIEW_ACTION);
                }
            }

            DebugLogger.LogDebug("ReviewMngtController.SetReviewActionStateInEmailContent(): End");
        }

        /// <summary>
        /// Posts the expired review ids with the timezone offset in the tzOffset query string,
        /// where the float is formatted by ToString with the current culture. A non-success status
        /// makes EnsureSuccessStatusCode throw. All errors are logged and nothing is reported to
        /// the caller.
        /// </summary>
        private void UpdateExpiredReviews(List<int> expiredReviews)
        {
            DebugLogger.LogDebug("ReviewMngtController.UpdateExpiredReviews(): Start");
            string serviceURL = ConfigurationManager.AppSettings["ServiceAddress"];
            try
            {
                float serverTimeZone = GetTimeZoneOffsetByUtcSetting(null, null);
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceURL);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceURL + "/Services/ReviewManagementService.svc/reviews/UpdateExpiredReviews?tzOffset=" + serverTimeZone.ToString(), expiredReviews).Result;
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReviewMngtController.UpdateExpiredReviews(): End");
        }

        /// <summary>
        /// Finds the review creator's email address. It looks up the request id in the user's own
        /// requests first, and in the assigned-to-me requests only if no creator was found. It then
        /// matches that creator's display name against the stakeholders. Ids are compared as
        /// strings, the last match in each loop wins, and an empty string is returned when nothing
        /// matches.
        /// </summary>
        private string GetInitiatorEmailAddress(SendResponseInfo responseInfo)
        {
            string initiatorMailAddress = "";
            try
            {
                var assignToMeReviews = AssignToMeReviewRequestInfoCollection;
                var myReviewRequests = MyReviewRequestInfoCollection;
                string createdBy = "";
                if (assignToMeReviews == null)
                {
                    DebugLogger.LogDebug("AssignToMeReviewRequestInfoCollection is null");
                }

                if (myReviewRequests == null)
                {
                    DebugLogger.LogDebug("MyReviewRequestInfoCollection is null");
                }

                // The null checks above only log. A null collection makes this foreach throw, and
                // the catch below then returns the empty address.
                foreach (var request in myReviewRequests)
                {
                    if (responseInfo.ReqReviewItemId == request.ReviewId.ToString())
                    {
                        createdBy = request.CreatedBy;
                    }
                }

                if (string.IsNullOrEmpty(createdBy))
                {
                    foreach (var request in assignToMeReviews)
                    {
                        if (responseInfo.ReqReviewItemId == request.ReviewId.ToString())
                        {
                            createdBy = request.CreatedBy;
                        }
                    }
                }

                // Blocks on the stakeholder lookup. As above, a null list is logged and then
                // throws in the loop, ending in the catch.
                var stakeholders = GetStakeHoldersInfoCore().Result;
                if (stakeholders == null)
                {
                    DebugLogger.LogDebug("stakeholders is null");
                }

                foreach (var stakeholder in stakeholders)
                {
                    if (createdBy == stakeholder.DisplayName)
                    {
                        initiatorMailAddress = stakeholder.EmailAddress;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return initiatorMailAddress;
        }
    }
}
