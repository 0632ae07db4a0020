/*
 * Handles the edits a user can make to an existing review: copying its link, resending an updated
 * review request, changing its due date, changing its state and cancelling it. Each action checks
 * its input and fills in the logged-in user as initiator where one is needed. It then calls a
 * service helper and blocks on that helper's task with .Result. The two UpdateReviewTask helpers
 * post JSON to the service named by the "ServiceAddress" app setting, and on a failed HTTP status
 * they store the returned ExceptionDetails in the shared mLastExceptionOccured field, which the
 * action methods read afterwards to build errorDetails. When an update succeeds, the matching
 * ReviewRequestInfo entries in the MyReviewItemsInfo and AssignedToMeItemsInfo caches are changed
 * in place, so the cached lists match the service without being fetched again.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;

using torneTo.Web.Common;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, torneTo.Web.UI.Models.Interfaces.IBaselineComponent, IVersionable
    {
        #region Action Methods

        /// <summary>
        /// To get link for review to copy into the clipboard
        /// </summary>
        /// <param name="reviewId"></param>
        /// <returns></returns>
        public JsonResult GetLinkForReview(string reviewId)
        {
            DebugLogger.LogStart($@"{nameof(ReviewMngtController)}", $@"{nameof(GetLinkForReview)}");
            string MsTeamEncodedGuid = string.Empty;
            // The link is CompleteUrlForVSO followed by the review id as a query value; for
            // example, base ".../review", id "42" and TeamGUID "g" give
            // ".../review?reviewId=42#teamId=g", and without a TeamGUID there is no fragment.
            var reviewLink = CompleteUrlForVSO + "?reviewId=" + reviewId;
            if (!string.IsNullOrEmpty(this.TeamGUID))
            {
                MsTeamEncodedGuid = string.Format("{0}{1}", @"#teamId=", this.TeamGUID);
            }
            reviewLink += MsTeamEncodedGuid;
            DebugLogger.LogDebug($@"Review Link Copied, reviewLink: " + reviewLink);
            // AllowGet is needed because MVC refuses JSON results for GET requests by default, and
            // this action is fetched to fill the clipboard.
            JsonResult jsonResult = Json(new { reviewLink }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd($@"{nameof(ReviewMngtController)}", $@"{nameof(GetLinkForReview)}");
            return jsonResult;
        }
        /// <summary>
        /// Updates an existing review request
        /// </summary>
        /// <param name="isPreviewShown">whether the e-mail preview was shown to the user</param>
        /// <param name="reviewId">Id of the review to be updated</param>
        /// <param name="reviewRequestdata">UpdateReviewRequest object holding the changes</param>
        /// <returns>Json result with the updated review request</returns>
        public ActionResult UpdateReviewRequestSend(bool isPreviewShown, string reviewId, UpdateReviewRequest reviewRequestdata)
        {
            // Flow: reject duplicate participants, build the email from the posted data, swap the
            // link placeholder for a real URL, send the update, then refresh the stakeholder
            // filter in session for this review.
            DebugLogger.LogStart($@"{nameof(ReviewMngtController)}", $@"{nameof(UpdateReviewRequestSend)}");
            string errorDetails = null;
            bool hasErrors = false;
            // The raw description and subject are captured here because
            // reviewRequestdata.Description is overwritten further down with the generated purpose
            // text, while both the email and that purpose text still need the original.
            string description = reviewRequestdata.Description;
            string title = reviewRequestdata.Subject;
            List<UserInfo> duplicateUsers = new List<UserInfo>();
            // A non-null list from DuplicateUserList counts as "duplicates found", and the update
            // is not sent.
            duplicateUsers = DuplicateUserList(reviewRequestdata.StakeHolders, reviewRequestdata.Approvers);
            if (duplicateUsers != null)
            {
                // The names are joined with ", " and followed by CONST_DUPLICATE_USER formatted
                // with "update"; for users User1 and User2 the message starts "User1, User2". The
                // JSON carries result = true and uses the errorDetails key, not hasErrors.
                var AlreadyAddedUsers = string.Join(", ", duplicateUsers.Select(x => x.Name).ToArray());
                string strReview = string.Format(CONST_DUPLICATE_USER, "update");
                return Json(new { result = true, errorDetails = AlreadyAddedUsers + strReview });
            }
            else
            {
                // Deleted approvers and reviewers are passed along with the current ones, and
                // IsUpdateReview is true, so ReviewEmailContent builds update content rather than
                // new-request content.
                ReviewEmailDetails reviewEmailDetail = new ReviewEmailDetails()
                {
                    Reviewers = reviewRequestdata.StakeHolders,
                    Approvers = reviewRequestdata.Approvers,
                    DeletedApprovers = reviewRequestdata.DeletedApprovers,
                    DeletedReviewers = reviewRequestdata.DeletedStakeHolders,
                    Description = description,
                    IsUpdateReview = true,
                    EmailIds = null,
                   Title = title
                };
                // The initiator is always replaced with the logged-in user, whatever the client
                // posted.
                reviewRequestdata.InitiatedBy = new UserInfo();
                reviewRequestdata.InitiatedBy.Name = LoginUserInfo.DisplayName;
                reviewRequestdata.InitiatedBy.EmailId = LoginUserInfo.EmailAddress;
                ReviewEmailModel reviewModel = ReviewEmailContent(reviewEmailDetail, reviewRequestdata.InitiatedBy.Name, false);
                reviewRequestdata.EmailContent = reviewModel.EmailContent;
                // When the preview was shown, the EmailSubject posted with the request is kept;
                // only without a preview is the generated subject used.
                if (!isPreviewShown)
                {
                    reviewRequestdata.EmailSubject = reviewModel.EmailSubject;
                }
                reviewRequestdata.Description = GetReviewPurposeDetail(reviewRequestdata.Approvers, reviewRequestdata.DeletedApprovers, true,
                    reviewRequestdata.StakeHolders, reviewRequestdata.DeletedStakeHolders, description, title);
                string reviewUrl = null;
                // The URL is built only when the generated content holds the CONST_REVIEW_LINK
                // token; otherwise reviewUrl stays null, Url is left as posted, and null is passed
                // to UpdateReviewRequest.
                if (reviewRequestdata.EmailContent.Contains(CONST_REVIEW_LINK))
                {
                    string MsTeamEncodedGuid = string.Empty;
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso))
                    {
                        // A CompleteUrlForVSO sent by the client takes priority over the
                        // controller's own value.
                        if (string.IsNullOrEmpty(reviewRequestdata.CompleteUrlForVSO))
                        {
                            // The literal "[reviewId]" token stays in the URL; this method never
                            // replaces it with the real id.
                            reviewUrl = this.CompleteUrlForVSO + "?reviewId=[reviewId]";
                        }
                        else
                        {
                            reviewUrl = reviewRequestdata.CompleteUrlForVSO + "?reviewId=[reviewId]";
                        }
                        if (!string.IsNullOrEmpty(this.TeamGUID))
                        {
                            MsTeamEncodedGuid = string.Format("{0}{1}", @"#teamId=", this.TeamGUID);
                        }
                    }
                    else
                    {
                        // Without the Vso configuration state, an absolute URL is built from the
                        // current request's scheme and authority, the IgExternalCommand base path,
                        // and the server, collection, project and team GUID as query values.
                        // MsTeamEncodedGuid stays empty on this path, so no fragment is added.
                        reviewUrl = Request.Url.Scheme + @"://" + Request.Url.Authority + UIUtility.GetApplicationBaseUrl(Url, "IgExternalCommand") +
                            @"?sUrl=" + TfsServerURL + @"&cName=" + ProjectCollectionName + @"&pName=" + this.ProjectName + @"&tName=" + TeamGUID +
                            @"&id=[reviewId]";
                    }
                    reviewUrl = reviewUrl + MsTeamEncodedGuid;
                    // Every CONST_REVIEW_LINK occurrence in the content is replaced, and the same
                    // URL is stored on the request.
                    reviewRequestdata.EmailContent = reviewRequestdata.EmailContent.Replace(CONST_REVIEW_LINK, reviewUrl);
                    reviewRequestdata.Url = reviewUrl;
                }
                // The returned task is not awaited here; its Result is read when the JSON is built
                // at the end, which blocks until the update finishes.
                var result = UpdateReviewRequest(reviewRequestdata, reviewUrl, reviewId);
                int reqInfoReviewId = 0;
                // A reviewId that does not parse leaves reqInfoReviewId at 0, so the session
                // update below is skipped.
                int.TryParse(reviewId, out reqInfoReviewId);
                // A stored ExceptionDetails takes precedence: its status is turned into the error
                // text and the session filter is not touched.
                if (mLastExceptionOccured != null)
                {
                    errorDetails = ExceptionHelper.ReportException((WAStatusCode)mLastExceptionOccured.Status);
                    hasErrors = true;
                }
                else if (reqInfoReviewId > 0)
                {
                    // The stakeholder list for the response filter is approvers followed by
                    // stakeholders, with null entries dropped.
                    var reviewResponseFieldFilterSession = ReviewResponseFieldFilterSession;
                    List<UserInfo> users = new List<UserInfo>();
                    if (reviewRequestdata.Approvers != null && reviewRequestdata.Approvers.Count > 0)
                    {
                        users.AddRange(reviewRequestdata.Approvers);
                    }
                    if (reviewRequestdata.StakeHolders != null && reviewRequestdata.StakeHolders.Count > 0)
                    {
                        users.AddRange(reviewRequestdata.StakeHolders);
                    }
                    users.RemoveAll(x => x == null);
                    if (users.Count > 0)
                    {
                        //Sort on the basis of Name.
                        users.Sort((user1, user2) => user1.Name.ToLower().CompareTo(user2.Name.ToLower()));
                        //Getting  unique approvers list.
                        users = users.GroupBy(x => x.Id)
                                    .Select(x => x.First())
                                    .ToList();
                    }
                    // An existing filter is reused only when it belongs to the same review; any
                    // other filter is discarded and a new one is made for this review.
                    if (reviewResponseFieldFilterSession != null && reviewResponseFieldFilterSession.ReviewId == reqInfoReviewId)
                    {
                        reviewResponseFieldFilterSession.Stakeholders = users;
                    }
                    else
                    {
                        reviewResponseFieldFilterSession = new ReviewResponseFieldFilter();
                        reviewResponseFieldFilterSession.ReviewId = reqInfoReviewId;
                        reviewResponseFieldFilterSession.Stakeholders = users;
                    }
                    // Assigning back stores the filter through the property, which covers the
                    // newly created case as well as the mutated one.
                    this.ReviewResponseFieldFilterSession = reviewResponseFieldFilterSession;
                }
                DebugLogger.LogEnd($@"{nameof(ReviewMngtController)}", $@"{nameof(UpdateReviewRequestSend)}");
                return Json(new { hasErrors = hasErrors, errorDetails = errorDetails, reqWItemData = result.Result });
            }
        }

        /// <summary>
        /// Fills the update-purpose template: the CONST_REVIEW_DESC token becomes the HTML-decoded
        /// description, or is removed when the description is null or empty.
        /// GetEmailContentWithApproverAndReviewers then adds the title and the current and deleted
        /// people. For example, a description "a &amp;amp; b" is inserted as "a &amp; b".
        /// </summary>
        private string GetReviewPurposeDetail(List<UserInfo> approvers, List<UserInfo> deleteApprovers, bool isUpdateReview,
          List<UserInfo> reviewers, List<UserInfo> deletedReviewers,string description,string title)
        {
            DebugLogger.LogStart($@"{nameof(ReviewMngtController)}", $@"{nameof(GetReviewPurposeDetail)}");
            string reviewPurposeDesc = CONST_REVIEW_UPDATE_REVIEW_PURPOSE_DESC;
            if (!string.IsNullOrEmpty(description))
            {
                reviewPurposeDesc = reviewPurposeDesc.Replace(CONST_REVIEW_DESC, System.Net.WebUtility.HtmlDecode(description));
            }
            else
            {
                reviewPurposeDesc = reviewPurposeDesc.Replace(CONST_REVIEW_DESC, "");
            }            
            reviewPurposeDesc = this.GetEmailContentWithApproverAndReviewers(reviewPurposeDesc,title, approvers,deleteApprovers,isUpdateReview,reviewers,deletedReviewers);
            DebugLogger.LogEnd($@"{nameof(ReviewMngtController)}", $@"{nameof(GetReviewPurposeDetail)}");
            return reviewPurposeDesc;
        }

        /// <summary>
        /// Updates the due date of a review
        /// </summary>
        /// <param name="reqWorkItemId">Id of the review</param>
        /// <param name="reviewRequest">ReviewRequest object holding the new due date</param>
        /// <returns>Json result telling whether the update succeeded</returns>
        public ActionResult UpdateReviewDueDate(int reqWorkItemId, ReviewRequest reviewRequest)
        {
            DebugLogger.LogDebug("ReviewMngtController.UpdateReviewDueDate(): Start");
            string errorDetails = string.Empty;
            bool result = false;

            WAStatusCode res = WAStatusCode.EVENT_UNKNOWN;

            // Ids of zero or below are rejected without calling the service, and result stays
            // false.
            if (reqWorkItemId > 0)
            {
                reviewRequest.InitiatedBy = new UserInfo();
                reviewRequest.InitiatedBy.Name = LoginUserInfo.DisplayName;
                reviewRequest.InitiatedBy.EmailId = LoginUserInfo.EmailAddress;
                // Missing participant lists are replaced with empty lists before posting, so the
                // service never gets null for them.
                if (reviewRequest.StakeHolders == null)
                {
                    reviewRequest.StakeHolders = new List<UserInfo>();
                }
                if (reviewRequest.Approvers == null)
                {
                    reviewRequest.Approvers = new List<UserInfo>();
                }
                if (reviewRequest.EmailContent != null)
                {
                    reviewRequest.EmailContent = System.Net.WebUtility.HtmlDecode(reviewRequest.EmailContent);
                }
                // The due date is parsed with the user's pattern from GetDatePattern in the
                // invariant culture and, on success, rewritten in "M/d/yyyy" form. A date that
                // does not match is sent unchanged.
                string strDatePattern = GetDatePattern();
                DateTime myDate;
                if ((reviewRequest.DueDate != null) && (DateTime.TryParseExact(reviewRequest.DueDate, strDatePattern, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None,  out myDate)))
                {
                    reviewRequest.DueDate = myDate.ToString("M/d/yyyy");
                }

                // The call blocks on the task. When the helper failed, it returns EVENT_UNKNOWN,
                // which is reported as an error below.
                res = UpdateReviewTask(reqWorkItemId, reviewRequest).Result;
                if (res != WAStatusCode.ACTION_COMPLETED_SUCCESSFULLY)
                {
                    errorDetails = ExceptionHelper.ReportException(res);
                }
                // REVIEW_EMAIL_SUCCESSFULLY_SENT also counts as success. errorDetails is filled
                // for every code other than ACTION_COMPLETED_SUCCESSFULLY, so it can be non-empty
                // while result is true.
                result = (res == WAStatusCode.ACTION_COMPLETED_SUCCESSFULLY || res == WAStatusCode.REVIEW_EMAIL_SUCCESSFULLY_SENT);
                if(result)
                {
                    // The cached entries get the normalized due date, the same value that was sent
                    // to the service.
                    UpdateReviewStateInSession(reqWorkItemId, reviewRequest);
                }
            }
            else
            {
                errorDetails = "some parameter missing can not change review due date.";
            }
            DebugLogger.LogDebug("ReviewMngtController.UpdateReviewDueDate(): End");
            return Json(new { result = result, errorDetails = errorDetails });
        }

        /// <summary>
        /// Both caches are keyed first by the collection URI, TfsServerURL plus "/" plus
        /// ProjectCollectionName, and then by ProjectUri with TeamName appended when one is set.
        /// For example, ProjectUri "p" and team "t" give "pt", and with no team the key is "p".
        /// Missing keys or a missing review leave the cache unchanged.
        /// </summary>
        private void UpdateReviewStateInSession(int reqWorkItemId, ReviewRequest reviewRequest)
        {
            var collectionUri = TfsServerURL + @"/" + ProjectCollectionName;
            var assignedToMeItemsInfo = AssignedToMeItemsInfo;
            var myReviewItemsInfo = MyReviewItemsInfo;
            if (myReviewItemsInfo != null)
            {
                if (myReviewItemsInfo.ContainsKey(collectionUri))
                {
                    if (myReviewItemsInfo[collectionUri].ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                    {
                        ReviewRequestInfo reviewRequestInfo = myReviewItemsInfo[collectionUri][ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].FirstOrDefault(x => x.ReviewId == reqWorkItemId);
                        if (reviewRequestInfo != null)
                        {
                            // After a due-date change, a closed cached review is set back to
                            // Openned with no close status.
                            if (reviewRequestInfo.ReviewState == ReviewStates.Closed)
                            {
                                reviewRequestInfo.ReviewState = ReviewStates.Openned;
                                reviewRequestInfo.CloseReviewStatus = ClosedReviewStatus.None;
                            }
                            reviewRequestInfo.DueDate = reviewRequest.DueDate;
                        }
                    }
                }
            }
            // The assigned-to-me cache is updated separately with the same rules, since a review
            // can be listed in both caches.
            if (assignedToMeItemsInfo != null)
            {
                if (assignedToMeItemsInfo.ContainsKey(collectionUri))
                {
                    if (assignedToMeItemsInfo[collectionUri].ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                    {
                        ReviewRequestInfo reviewRequestInfo = assignedToMeItemsInfo[collectionUri][ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].FirstOrDefault(x => x.ReviewId == reqWorkItemId);
                        if (reviewRequestInfo != null)
                        {
                            if (reviewRequestInfo.ReviewState == ReviewStates.Closed)
                            {
                                reviewRequestInfo.ReviewState = ReviewStates.Openned;
                                reviewRequestInfo.CloseReviewStatus = ClosedReviewStatus.None;
                            }
                            reviewRequestInfo.DueDate = reviewRequest.DueDate;
                        }
                    }
                }
            }
        }

        public ActionResult UpdateReview(int reqWorkItemId,string reviewState,bool autoClose,bool reportGenerateInTask)
        {
            DebugLogger.LogDebug("ReviewMngtController.UpdateReview(): Start");
            string errorDetails = string.Empty;
            string newClass = string.Empty;

            ChangeReviewStateInfo res = new ChangeReviewStateInfo();
            res.StatusCode = WAStatusCode.EVENT_UNKNOWN;
            // Any reviewState other than "1" or "2" leaves the target state as Openned.
            ReviewStates newReviewState = ReviewStates.Openned;
            bool result = true;

            if (reqWorkItemId>0)
            {
                if(reviewState=="1") // Completed
                {
                    newReviewState = ReviewStates.Closed;
                }
                else if(reviewState=="2") // Discussion
                {
                    newReviewState = ReviewStates.Draft;
                }
                // Every state change uses the review-complete subject and content constants,
                // whatever the target state.
                ReviewResponseAction reviewResponseAction = new ReviewResponseAction()
                {
                    ReviewId = reqWorkItemId,
                    ReviewStates = newReviewState,
                    EmailSubject = CONST_REVIEW_COMPLETE_EMAIL_SUBJECT,
                    EmailContent = CONST_REVIEW_COMPLETE_EMAIL_CONTENT

                };
                if (reviewResponseAction.EmailContent.Contains(CONST_REVIEW_LINK))
                {
                    // The link from GetReviewLink still holds the literal "[reviewId]" token when
                    // it goes into the email content.
                    reviewResponseAction.EmailContent = reviewResponseAction.EmailContent.Replace(CONST_REVIEW_LINK, GetReviewLink());
                }

                res = UpdateReviewTask(reviewResponseAction, autoClose, reportGenerateInTask).Result;

            }
            else
            {
                // Ids of zero or below return at once without calling the service.
                return Json(new { result = false, errorDetails = "some parameter missing can not change review state." });
            }

            if (res.StatusCode != WAStatusCode.ACTION_COMPLETED_SUCCESSFULLY)
            {
                result = false;
                // The error text comes from the ExceptionDetails stored by the service helper, not
                // from the returned status code.
                errorDetails = ExceptionHelper.ReportException(mLastExceptionOccured);
            }
            else
            {
                var collectionUri = TfsServerURL + @"/" + ProjectCollectionName;
                var assignedToMeItemsInfo = AssignedToMeItemsInfo;
                var myReviewItemsInfo = MyReviewItemsInfo;
                if (myReviewItemsInfo != null)
                {
                    if (myReviewItemsInfo.ContainsKey(collectionUri))
                    {
                        if (myReviewItemsInfo[collectionUri].ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                        {
                            ReviewRequestInfo reviewRequestInfo = myReviewItemsInfo[collectionUri][ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].FirstOrDefault(x => x.ReviewId == reqWorkItemId);
                            if (reviewRequestInfo != null)
                            {
                                // When the service reports the review as expired, a request for
                                // Draft is recorded as Closed. Because newReviewState itself is
                                // changed, the assigned-to-me block below and the returned
                                // newClass also see Closed.
                                if(res.ReviewExpired && newReviewState==ReviewStates.Draft)
                                {
                                    newReviewState = ReviewStates.Closed;
                                 }
                                reviewRequestInfo.ReviewState = newReviewState;
                                if(newReviewState == ReviewStates.Closed)
                                {
                                    var tempClosedReviewState = res.CloseReviewStatus;
                                    reviewRequestInfo.CloseReviewStatus = tempClosedReviewState;
                                    // newClass carries the CSS class for the close status, so the
                                    // client can restyle the row. When the review is in both
                                    // caches, the second block sets the same value again.
                                    newClass = GetClosedReviewCssClass(tempClosedReviewState);
                                }

                                // The attached-audit-report status from the service is copied into
                                // the cache for every successful change, closed or not.
                                reviewRequestInfo.AuditReportsAttachedStatus = res.AuditReportsAttachedStatus;
                            }
                        }
                    }
                }
                if (assignedToMeItemsInfo != null)
                {
                    if (assignedToMeItemsInfo.ContainsKey(collectionUri))
                    {
                        if (assignedToMeItemsInfo[collectionUri].ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                        {
                            ReviewRequestInfo reviewRequestInfo = assignedToMeItemsInfo[collectionUri][ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].FirstOrDefault(x => x.ReviewId == reqWorkItemId);
                            if (reviewRequestInfo != null)
                            {
                                if (res.ReviewExpired && newReviewState == ReviewStates.Draft)
                                {
                                    newReviewState = ReviewStates.Closed;
                                }
                                reviewRequestInfo.ReviewState = newReviewState;
                                if (newReviewState == ReviewStates.Closed)
                                {
                                    var tempClosedReviewState = res.CloseReviewStatus;
                                    reviewRequestInfo.CloseReviewStatus = tempClosedReviewState;
                                    newClass = GetClosedReviewCssClass(tempClosedReviewState);
                                }

                                reviewRequestInfo.AuditReportsAttachedStatus = res.AuditReportsAttachedStatus;
                            }
                        }
                    }
                }

            }
            DebugLogger.LogDebug("ReviewMngtController.UpdateReview(): End");

            // reportAlreadyGenerated echoes the caller's reportGenerateInTask flag, and
            // errorDetails is blanked whenever result is true.
            return Json(new {
                result = result,
                reviewExpired = res.ReviewExpired,
                reviewResponseState = res.ReviewResponseState,
                auditReportsAttachedStatus = res.AuditReportsAttachedStatus,
                newClass = newClass,
                reportAlreadyGenerated = reportGenerateInTask,
                errorDetails = result ? "" : errorDetails
                });
        }
        public ActionResult CancelReview(int reqWorkItemId,bool isEmailSend)
        {
            DebugLogger.LogDebug("ReviewMngtController.CancelReview(): Start");
            string errorDetails = string.Empty;

            WAStatusCode res = WAStatusCode.EVENT_UNKNOWN;

            // Ids of zero or below return EVENT_UNKNOWN with a fixed message, without calling the
            // service.
            if (reqWorkItemId > 0)
            {
              res = CancelReviewTask(reqWorkItemId, isEmailSend).Result;
            }
            else
            {
                DebugLogger.LogDebug("Invalid Review Request Id to cancel review.");
                DebugLogger.LogDebug("ReviewMngtController.CancelReview(): End");
                return Json(new { result = res, errorDetails = "Invalid Review Request Id." }, JsonRequestBehavior.AllowGet);
            }

            if (res != WAStatusCode.ACTION_COMPLETED_SUCCESSFULLY)
            {
                // A stored ExceptionDetails gives the more detailed message; otherwise the text is
                // derived from the status code.
                if ( mLastExceptionOccured == null)
                {
                    errorDetails = ExceptionHelper.ReportException(res);
                }
                else
                {
                    errorDetails = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            // Both success codes remove the review from the cached lists. Only
            // ACTION_COMPLETED_SUCCESSFULLY gives an empty errorDetails, so the second code still
            // returns an error message with the review removed.
            if (res == WAStatusCode.ACTION_COMPLETED_SUCCESSFULLY || res == WAStatusCode.REVIEW_CANCELLED_AND_EMPIRICAL_CHECK_REVIEW_REQUEST_REMOVED)
            {
                RemoveCancelledReqReviewFromSession(reqWorkItemId);
            }

            DebugLogger.LogDebug("ReviewMngtController.CancelReview(): End");
            // A failure with no error text falls back to a generic message, so a failed cancel
            // never returns an empty errorDetails.
            return Json(new { result = res, errorDetails = res == WAStatusCode.ACTION_COMPLETED_SUCCESSFULLY ? "" : (string.IsNullOrEmpty(errorDetails)?"Some error occured to cancel Review Request":errorDetails) }, JsonRequestBehavior.AllowGet);
        }
        #endregion Action Methods

        #region Helper Methods
        /// <summary>
        /// Builds the same two URL forms as UpdateReviewRequestSend, but it always uses the
        /// controller's CompleteUrlForVSO and never adds a teamId fragment. The "[reviewId]" token
        /// is left in the URL.
        /// </summary>
        private string GetReviewLink()
        {
            DebugLogger.LogDebug("ReviewMngtController.GetReviewLink(): Start");

            string reviewUrl;
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso))
            {
                reviewUrl = CompleteUrlForVSO + "?reviewId=[reviewId]";
            }
            else
            {
                reviewUrl = Request.Url.Scheme + @"://" + Request.Url.Authority + UIUtility.GetApplicationBaseUrl(Url, "IgExternalCommand") +
                         @"?sUrl=" + TfsServerURL + @"&cName=" + ProjectCollectionName + @"&pName=" + this.ProjectName + @"&tName=" + TeamGUID +
                           @"&id=[reviewId]";
            }
            DebugLogger.LogDebug("ReviewMngtController.GetReviewLink(): End");
            return reviewUrl;
        }

        #endregion Helper Methods

        #region HttpClient
        /// <summary>
        /// Updates the review request due date
        /// </summary>
        /// <param name="reqWorkItemId"></param>
        /// <param name="reviewRequest"></param>
        /// <returns></returns>
        public async Task<WAStatusCode> UpdateReviewTask(int reqWorkItemId, ReviewRequest reviewRequest)
        {
            // Posts the due-date change to the updatereviewduedate endpoint with the review id in
            // the query and returns the service's status code. Every failure ends in a logged
            // error and a returned EVENT_UNKNOWN.
            DebugLogger.LogDebug("ReviewMngtController.UpdateReviewTask(): Start");
            WAStatusCode statusCode = WAStatusCode.EVENT_UNKNOWN;
            try
            {

                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (HttpClient client = new HttpClient())
                {
                    // The request below uses an absolute URI, so HttpClient ignores BaseAddress
                    // when resolving it; "ServiceAddress" must still be a valid absolute URI, or
                    // the Uri constructor throws and the error is caught below.
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    // The session's TokenKey goes in a custom "tokenkey" header on every call.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    // The timeout is ten minutes, because the service call may send emails before
                    // it answers.
                    client.Timeout = new TimeSpan(0, 10, 00);
                    // Waiting on .Result wraps network failures in AggregateException, which is
                    // why that exception type is caught separately and its inner exception logged.
                    HttpResponseMessage response = client.PostAsJsonAsync<ReviewRequest>((serviceAddress + "/Services/ReviewManagementService.svc/reviews/updatereviewduedate?requestId=" + reqWorkItemId.ToString()), reviewRequest).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        statusCode = await response.Content.ReadAsAsync<WAStatusCode>();
                    }
                    else
                    {
                        // On a failed HTTP status, the body is read as ExceptionDetails and stored
                        // in the shared field that the callers read for error text.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        else
                        {
                            // When the body gives no ExceptionDetails, EnsureSuccessStatusCode
                            // throws for the failed status; the catch below logs it, and
                            // EVENT_UNKNOWN is returned.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException??ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.UpdateReviewTask(): End");
            return statusCode;
        }


        /// <summary>
        /// Posts a state change to the updatereviewstate endpoint and returns the service's
        /// ChangeReviewStateInfo; on any failure the default with EVENT_UNKNOWN is returned, which
        /// UpdateReview treats as an error.
        /// </summary>
        public async Task<ChangeReviewStateInfo> UpdateReviewTask(ReviewResponseAction reviewResponseAction,bool autoClose,bool reportGenerateInTask)
        {
            DebugLogger.LogDebug("ReviewMngtController.UpdateReviewTask(): Start");
            ChangeReviewStateInfo changeReviewStateInfo = new ChangeReviewStateInfo();
            changeReviewStateInfo.StatusCode = WAStatusCode.EVENT_UNKNOWN;
             // The work item URL is built with the literal "openedWorkItemId" as its last argument
             // and sent to the service on the action.
             string workItemLink = Common.VstsHandler.GetServerCompatibleWorkItemUrl(TfsServerURL, ProjectCollectionName, ProjectName, "openedWorkItemId");

            reviewResponseAction.WorkitemUrl = workItemLink;
            try
            {

                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                // The timezone offset, in minutes, goes in the query as tzOffset alongside the
                // autoClose and reportGenerateInTask flags, formatted with their default ToString.
                float timezoneOffsetInMin = GetTimeZoneOffsetByUtcSetting(null, null);
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    client.Timeout = new TimeSpan(0, 10, 00);


                    HttpResponseMessage response = client.PostAsJsonAsync<ReviewResponseAction>((serviceAddress + "/Services/ReviewManagementService.svc/reviews/updatereviewstate?autoClose=" + autoClose.ToString() + "&reportGenerateInTask=" + reportGenerateInTask.ToString() + "&tzOffset=" + timezoneOffsetInMin.ToString() ), reviewResponseAction).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        changeReviewStateInfo = await response.Content.ReadAsAsync<ChangeReviewStateInfo>();
                    }
                    else
                    {
                        // Error handling follows the due-date overload: on a failed HTTP status
                        // the body is stored in mLastExceptionOccured, and with no usable body an
                        // exception is thrown and logged.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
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
                DebugLogger.LogError(ex.InnerException??ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.UpdateReviewTask(): End");
            return changeReviewStateInfo;
        }

        #endregion HttpClient
    }
}
