/*
 * Handles changes to a review's due date and closes reviews whose due date has passed. The work
 * item and its Mongo meta info are kept in step. ChangeReviewDueDateAndState puts the new due date
 * into the meta info, reopens a closed review and sets the work item to "Active" unless it is in
 * the failed state. It saves the work item before the meta info, then may post a discussion
 * comment, start a background auto-email update and resend an email. CloseReviewIfExpired treats
 * the last second of the due day as the deadline and closes the review only for the user named in
 * AssignedTo. GetCommentForUpdateReview builds discussion text from placeholder templates.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel.Web;
using System.Web.Configuration;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using System.Threading.Tasks;
using torneTo.Web.Persistence;
using System.Data.Common;
using System.Data.SqlClient;
using System.Security.AccessControl;
using GemBox.Document;
using System.Web;
using System.Globalization;
using MongoDB.Bson;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, torneTo.Web.Common.Interfaces.Mongo.IIndexableMongoMeta
    {
        /// <summary>
        /// Builds the text by filling the header template, then appending one copy of the user
        /// template per listed user. Each Replace runs over the whole accumulated string. This
        /// works because earlier entries already had their placeholders filled, so only the newly
        /// appended copy still contains them. Approvers come first, then reviewers, and within each
        /// group added users come before deleted ones.
        /// </summary>
        private string GetCommentForUpdateReview(string reviewId, string reviewTitle, string initiator, List<UserInfo> approversinfo, List<UserInfo> deletedApproversinfo, List<UserInfo> reviewersinfo, List<UserInfo> deletedReviewersinfo)
        {
            DebugLogger.LogStart("ReviewRepository", "GetCommentForUpdateReview");

            string comment = CONST_REVIEW_UPDATE_COMMENT;
            comment = comment.Replace(CONST_REVIEW_UPDATE_COMMENT_WI_ID, reviewId);
            comment = comment.Replace(CONST_REVIEW_UPDATE_COMMENT_WI_TITLE, reviewTitle);
            comment = comment.Replace(CONST_REVIEW_UPDATE_COMMENT_INITIATOR, initiator);
            // The approver header is appended only when some approver has Status "Added" or the
            // deleted list is non-empty. An approver list whose entries are all in another status,
            // with no deletions, adds neither a header nor any names.
            if ((approversinfo != null && approversinfo.Count > 0) || (deletedApproversinfo != null && deletedApproversinfo.Count > 0))
            {
                if ((approversinfo != null && approversinfo.Exists(p => p.Status == "Added")) || (deletedApproversinfo != null && deletedApproversinfo.Count > 0))
                {
                    comment = comment + CONST_REVIEW_UPDATE_COMMENT_APPROVER;
                }
            }
            if (approversinfo != null && approversinfo.Count > 0)
            {
                foreach (UserInfo approver in approversinfo)
                {
                    // Only entries marked "Added" are listed from this list; entries in any other
                    // status are skipped silently.
                    if (approver.Status == "Added")
                    {
                        comment = comment + CONST_REVIEW_USERS_NAMES_COMMENT;
                        comment = comment.Replace(CONST_REVIEW_USERS_ACCOUNT_NAME_COMMENT, approver.AccountName);
                        comment = comment.Replace(CONST_REVIEW_USERS_DISPLAY_NAME_COMMENT, approver.Name);
                        comment = comment.Replace(CONST_REVIEW_USERS_STATUS_COMMENT, approver.Status);
                    }
                }
            }
            if (deletedApproversinfo != null && deletedApproversinfo.Count > 0)
            {
                foreach (UserInfo approver in deletedApproversinfo)
                {
                    // Every deleted approver is listed whatever its status, and the status text
                    // shown is the entry's own Status value.
                    comment = comment + CONST_REVIEW_USERS_NAMES_COMMENT;
                    comment = comment.Replace(CONST_REVIEW_USERS_ACCOUNT_NAME_COMMENT, approver.AccountName);
                    comment = comment.Replace(CONST_REVIEW_USERS_DISPLAY_NAME_COMMENT, approver.Name);
                    comment = comment.Replace(CONST_REVIEW_USERS_STATUS_COMMENT, approver.Status);
                }
            }
            if ((reviewersinfo != null && reviewersinfo.Count > 0) || (deletedReviewersinfo != null && deletedReviewersinfo.Count > 0))
            {
                // Same rule as for approvers: the reviewer header needs at least one "Added"
                // reviewer or at least one deleted reviewer.
                if ((reviewersinfo != null && reviewersinfo.Exists(p => p.Status == "Added")) || (deletedReviewersinfo != null && deletedReviewersinfo.Count > 0))
                {
                    comment = comment + CONST_REVIEW_UPDATE_COMMENT_REVIEWER;
                }
            }
            if (reviewersinfo != null && reviewersinfo.Count > 0)
            {
                foreach (UserInfo reviewer in reviewersinfo)
                {
                    if (reviewer.Status == "Added")
                    {
                        comment = comment + CONST_REVIEW_USERS_NAMES_COMMENT;
                        comment = comment.Replace(CONST_REVIEW_USERS_ACCOUNT_NAME_COMMENT, reviewer.AccountName);
                        comment = comment.Replace(CONST_REVIEW_USERS_DISPLAY_NAME_COMMENT, reviewer.Name);
                        comment = comment.Replace(CONST_REVIEW_USERS_STATUS_COMMENT, reviewer.Status);
                    }
                }
            }
            if (deletedReviewersinfo != null && deletedReviewersinfo.Count > 0)
            {
                foreach (UserInfo reviewer in deletedReviewersinfo)
                {
                    comment = comment + CONST_REVIEW_USERS_NAMES_COMMENT;
                    comment = comment.Replace(CONST_REVIEW_USERS_ACCOUNT_NAME_COMMENT, reviewer.AccountName);
                    comment = comment.Replace(CONST_REVIEW_USERS_DISPLAY_NAME_COMMENT, reviewer.Name);
                    comment = comment.Replace(CONST_REVIEW_USERS_STATUS_COMMENT, reviewer.Status);
                }
            }
            // The closing tag is appended unconditionally, so the result is well formed even when
            // no user section was written.
            comment = comment + CONST_REVIEW_UPDATE_COMMENT_CLOSETAG;

            DebugLogger.LogEnd("ReviewRepository", "GetCommentForUpdateReview");
            return comment;
        }

        /// <summary>
        /// Passes straight through to the Mongo persistence layer, with no validation of reviewId.
        /// </summary>
        public List<string> GetResponseCustomStatesOfReview(int reviewId)
        {
            DebugLogger.LogStart("ReviewRepository", "GetResponseCustomStatesOfReview");

            List<string> customStates = mPersistenceServer.ReviewPersistence.GetResponseCustomStatesOfReviewFromMongo(reviewId);

            DebugLogger.LogEnd("ReviewRepository", "GetResponseCustomStatesOfReview");

            return customStates;
        }

        /// <summary>
        /// Loads the response meta info for responseItemId and picks the review item whose ItemId
        /// equals the response's ReviewingWorkItemId. If the response meta info is missing, this
        /// returns a new empty ReviewItemInfo, an empty responserId and false. If it exists but no
        /// item matches, FirstOrDefault yields null instead.
        /// </summary>
        private ReviewItemInfo GetSelectedReviewItem(ReviewMetaInfo reviewMetaInfo, int responseItemId, TfsUserInfo tfsUserInfo, out bool isCurrentUserResponser, out string responserId)
        {
            DebugLogger.LogStart("ReviewRepository", "GetSelectedReviewItem");

            ReviewItemInfo reviewItemInfo = new ReviewItemInfo();
            responserId = string.Empty;
            isCurrentUserResponser = false;
            ReviewResponseMetaInfo reviewResponseMetaInfo = GetResponseMetaInfoFromMongo(responseItemId, false);
            if (reviewResponseMetaInfo != null)
            {
                reviewItemInfo = reviewMetaInfo.Items.FirstOrDefault(i => i.ItemId == reviewResponseMetaInfo.ReviewingWorkItemId);

                // The current user counts as the responder when the stored ResponderId equals the
                // TFS user's Id.
                isCurrentUserResponser = reviewResponseMetaInfo.ResponderId == tfsUserInfo.Id;
                responserId = reviewResponseMetaInfo.ResponderId;
            }

            DebugLogger.LogEnd("ReviewRepository", "GetSelectedReviewItem");
            return reviewItemInfo;
        }

        /// <summary>
        /// Returns OK on success, or EMAIL_SERVICE_NOT_AVALIABLE when the optional resend fails.
        /// Every other failure path throws a WebFaultException with HTTP 500 and a WAStatusCode in
        /// the details: INVALID_PARAMETERS, INVALID_DATA, INVALID_DYNAMIC_PROPERTIES or
        /// FILE_WRITE_ERROR.
        /// </summary>
        public WAStatusCode ChangeReviewDueDateAndState(int requestId, ReviewRequest reviewRequest, SmtpSection smtpServerSettings)
        {
            DebugLogger.LogDebug("ReviewRepository.ChangeReviewDueDateAndState::Start");
            WAStatusCode returnValue = WAStatusCode.UNKNOWN_ERROR;

            if (requestId > 0)
            {
                // An empty or null lookup result means no work item exists for the id, which is
                // reported as INVALID_DATA.
                IServerElementBase[] feedbackRequests = mPersistenceServer.ServerElements.Get(new int[] { requestId });

                if (feedbackRequests == null || feedbackRequests.Length < 1)
                {
                    ExceptionDetails errorDetails = new ExceptionDetails();
                    errorDetails.Status = (int)WAStatusCode.INVALID_DATA;
                    DebugLogger.LogDebug("ReviewRepository.ChangeReviewState::End");
                    throw new WebFaultException<ExceptionDetails>(errorDetails, System.Net.HttpStatusCode.InternalServerError);
                }

                IServerElement feedbackRequest = (IServerElement)feedbackRequests[0];

                ReviewMetaInfo reviewMetaInfo = GetReviewMetaInfoFromMongo(requestId, false);

                // metainfo should contain all items, approvers, stakeholders
                if (reviewMetaInfo == null || reviewMetaInfo.Items == null || (reviewMetaInfo.Approvers == null && reviewMetaInfo.StakeHolders == null))
                {
                    DebugLogger.LogDebug("Feedback Request with id: " + feedbackRequest.Id + " did not have valid meta info");
                    ExceptionDetails exceptionDetailsObj = new ExceptionDetails() { Status = (int)WAStatusCode.INVALID_DYNAMIC_PROPERTIES };
                    exceptionDetailsObj.Details = "Feedback Request with id: " + feedbackRequest.Id + " did not have valid meta info";
                    DebugLogger.LogDebug("ReviewRepository.ChangeReviewState::End");
                    throw new WebFaultException<ExceptionDetails>(exceptionDetailsObj, System.Net.HttpStatusCode.InternalServerError);
                }

                // The state is captured before any field is modified, because the reopen decision
                // below depends on the stored value.
                ReviewStates previousReviewState = reviewMetaInfo.State;

                // The request's due date is copied as is, without parsing. An empty or null value
                // clears the stored due date and suppresses the discussion comment below.
                reviewMetaInfo.DueDate = reviewRequest.DueDate;
                bool isCommentRequired = true;
                if (string.IsNullOrEmpty(reviewMetaInfo.DueDate))
                {
                    isCommentRequired = false;
                }
                // Extending a closed review reopens it: the close status is reset to None so the
                // review no longer reports a closing outcome.
                if (previousReviewState == ReviewStates.Closed)
                {
                    reviewMetaInfo.CloseReviewStatus = ClosedReviewStatus.None;
                    reviewMetaInfo.State = ReviewStates.Openned;
                }

                // The work item is moved to "Active" in every state except the failed one, which
                // is left unchanged.
                if (feedbackRequest.State != CONST_REVIEW_FAILED_STATE_VALUE)
                {
                    feedbackRequest.Properties["System.State"].Value = "Active";
                }
                // The work item is saved first and the meta info only after that succeeds. If the
                // Mongo save then fails, the work item change is already persisted and is not
                // rolled back here.
                OperationResult operationResult = feedbackRequest.Save();
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // save meta info in mongo
                    operationResult = mPersistenceServer.ReviewPersistence.SaveReviewMetaInfo(reviewMetaInfo);

                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        returnValue = WAStatusCode.OK;

                        if (isCommentRequired)
                        {
                            // Fills the placeholders from the work item and the logged-in user.
                            // @dateLength receives the character count of the due date string, so
                            // a 10-character date yields "10".
                            string comment = CONST_REVIEW_DUEDATE_EXTEND_COMMENT;
                            comment = comment.Replace("@reviewid", feedbackRequest.Id.ToString());
                            comment = comment.Replace("@reviewtitle", feedbackRequest.Title);
                            comment = comment.Replace("@accountname", mPersistenceServer.TfsLoggedInUserInfo.AccountName);
                            comment = comment.Replace("@dueDate", reviewRequest.DueDate);
                            comment = comment.Replace("@dateLength", reviewRequest.DueDate.Length.ToString());
                            // A failed discussion post is only logged; returnValue stays OK.
                            OperationResult commentOperationResult = AddDiscussions(feedbackRequest.Id.ToString(), true, true, comment);
                            if (commentOperationResult.OperationStatus != OperationStatusTypes.Success)
                            {
                                DebugLogger.LogInfo("Comment operation could not be successful in extend due date of review id =" + feedbackRequest.Id);
                            }
                        }
                        // A one-element list is passed because the auto-email helper takes a
                        // batch. Task.Run is not awaited, so the method returns without waiting
                        // for it, and exceptions thrown inside do not reach this caller. The
                        // lambda captures the same reviewMetaInfo object.
                        List<Tuple<int, string, ReviewMetaInfo>> reviewMetaInfoTuple = new List<Tuple<int, string, ReviewMetaInfo>>();
                        reviewMetaInfoTuple.Add(new Tuple<int, string, ReviewMetaInfo>(feedbackRequest.Id, feedbackRequest.Name, reviewMetaInfo));
                        Task.Run(() =>
                        {
                            UpdateAutoEmailInfoInRedis(reviewMetaInfoTuple, true);
                        });

                        // Resend happens only when both content and subject are non-empty. Its
                        // outcome replaces the OK already set, so a failed send turns the result
                        // into EMAIL_SERVICE_NOT_AVALIABLE even though the due date was saved.
                        if (!string.IsNullOrEmpty(reviewRequest.EmailContent) && !string.IsNullOrEmpty(reviewRequest.EmailSubject))
                        {
                            returnValue = (ResendEmail(requestId, reviewRequest, smtpServerSettings).OperationStatus == OperationStatusTypes.Success) ? WAStatusCode.OK : WAStatusCode.EMAIL_SERVICE_NOT_AVALIABLE;
                        }
                    }
                    else
                    {
                        // Logs the message when no exception object is attached, otherwise the
                        // exception itself.
                        if (operationResult.ExceptionObject == null)
                        {
                            DebugLogger.LogError(operationResult.Message);
                        }
                        else
                        {
                            DebugLogger.LogError(operationResult.ExceptionObject);
                        }

                        ExceptionDetails errorDetails = new ExceptionDetails();
                        errorDetails.Status = (int)WAStatusCode.FILE_WRITE_ERROR;
                        DebugLogger.LogDebug("ReviewRepository.ChangeReviewDueDateAndState::End");
                        throw new WebFaultException<ExceptionDetails>(errorDetails, System.Net.HttpStatusCode.InternalServerError);
                    }
                }
                else
                {
                    if (operationResult.ExceptionObject == null)
                    {
                        DebugLogger.LogError(operationResult.Message);
                    }
                    else
                    {
                        DebugLogger.LogError(operationResult.ExceptionObject);
                    }
                    ExceptionDetails errorDetails = new ExceptionDetails();
                    errorDetails.Status = (int)WAStatusCode.FILE_WRITE_ERROR;
                    DebugLogger.LogDebug("ReviewRepository.ChangeReviewDueDateAndState::End");
                    throw new WebFaultException<ExceptionDetails>(errorDetails, System.Net.HttpStatusCode.InternalServerError);
                }
            }
            else
            {
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                ExceptionDetails errorDetails = new ExceptionDetails();
                errorDetails.Status = (int)WAStatusCode.INVALID_PARAMETERS;
                DebugLogger.LogDebug("ReviewRepository.ChangeReviewDueDateAndState::End");
                throw new WebFaultException<ExceptionDetails>(errorDetails, System.Net.HttpStatusCode.InternalServerError);
            }

            // Reached only through the success path, because every other branch throws.
            DebugLogger.LogDebug("ReviewRepository.ChangeReviewDueDateAndState::End");
            return returnValue;
        }

        #region Send Email
        /// <summary>
        /// Sends the due-date-updated email to approvers and stakeholders, with the creator of the
        /// work item named as sender.
        /// </summary>
        private WAStatusCode SendEmailForDueDateUpdated(int reviewId, SmtpSection smtpServerSettings, ReviewMetaInfo reviewMetaInfo, IServerElement requestElement)
        {
            try
            {
                List<UserInfo> approvers = new List<UserInfo>();
                if (reviewMetaInfo.Approvers != null)
                {
                    // Copying into a new list keeps AddRange from appending stakeholders into the
                    // meta info's own Approvers list. When Approvers is null, the empty list
                    // created above is used instead.
                    approvers = new List<UserInfo>(reviewMetaInfo.Approvers);
                }
                if (reviewMetaInfo.StakeHolders != null)
                {
                    approvers.AddRange(reviewMetaInfo.StakeHolders);
                }
                string senderName = requestElement.CreatedBy;
                string emailContent = CONST_REVIEW_EMAIL_DUEDATE_UPDATED.Replace("[DueDate]", reviewMetaInfo.DueDate);
                emailContent = emailContent.Replace(CONST_REVIEW_SENDER_TAG, senderName);

                string subjectContent = CONST_REVIEW_EMAILSUBJECT_DUEDATE_UPDATED.Replace("[DueDate]", reviewMetaInfo.DueDate);

                string requestTitle = requestElement.Title;
                // Long titles are cut for the subject. A 30-character title becomes its first 25
                // characters plus "...", 28 characters in all.
                if (requestTitle.Length > 25)
                {
                    requestTitle = requestTitle.Substring(0, 25);
                    requestTitle = requestTitle + "...";
                }
                subjectContent = subjectContent.Replace(CONST_REVIEW_TITLE_TAG, requestTitle);

                // No attachment is passed. On failure, the Tag is returned only when it holds a
                // WAStatusCode; a failure with any other Tag falls through to OK.
                OperationResult operationResult = SendEmail(smtpServerSettings, approvers, emailContent, subjectContent, null, reviewId);
                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    if (operationResult.Tag is WAStatusCode)
                    {
                        return (WAStatusCode)operationResult.Tag;
                    }
                }
            }
            catch (Exception exp)
            {
                // Any exception, including one from a null Title or template, is logged by message
                // only and mapped to EMAIL_SERVICE_NOT_AVALIABLE.
                DebugLogger.LogError(exp.Message);
                return WAStatusCode.EMAIL_SERVICE_NOT_AVALIABLE;
            }
            return WAStatusCode.OK;
        }
        #endregion

        /// <summary>
        /// When strDueDate cannot be parsed or the deadline has not passed, nothing is read or
        /// changed and StatusCode stays UNKNOWN_ERROR. A non-positive requestId throws
        /// INVALID_PARAMETERS.
        /// </summary>
        public ChangeReviewStateInfo CloseReviewIfExpired(int requestId, string strDueDate)
        {
            DebugLogger.LogDebug("ReviewRepository.CloseReviewIfExpired::Start");
            ChangeReviewStateInfo returnValue = new ChangeReviewStateInfo();
            returnValue.StatusCode = WAStatusCode.UNKNOWN_ERROR;

            if (requestId > 0)
            {
                DateTime dueDateTime;
                IServerElement feedbackRequest = null;

                // Parsing uses the invariant culture, so the date string is read the same way
                // whatever the server locale.
                if (DateTime.TryParse(strDueDate, CultureInfo.InvariantCulture,
                                    DateTimeStyles.None, out dueDateTime))
                {
                    // Adding 23:59:59 makes the deadline the last second of the due day. A due
                    // date parsed at midnight becomes 23:59:59 that day, and the review expires
                    // from the next second. A string that already carries a time has the offset
                    // added on top of it.
                    dueDateTime = dueDateTime.AddHours(23);
                    dueDateTime = dueDateTime.AddMinutes(59);
                    dueDateTime = dueDateTime.AddSeconds(59);
                    // The current time is taken in UTC. DateTime.Compare compares ticks only, so
                    // the parsed due date, whose Kind is not UTC, is effectively treated as UTC.
                    DateTime currentDateTime = DateTime.Now.ToUniversalTime();

                    // The comparison is strict: at exactly 23:59:59 of the due day the review is
                    // not yet expired.
                    if (DateTime.Compare(dueDateTime, currentDateTime) < 0)
                    {
                        IServerElementBase[] feedbackRequests = mPersistenceServer.ServerElements.Get(new int[] { requestId });
                        if (feedbackRequests == null || feedbackRequests.Length < 1)
                        {
                            ExceptionDetails errorDetails = new ExceptionDetails();
                            errorDetails.Status = (int)WAStatusCode.INVALID_DATA;
                            DebugLogger.LogDebug("ReviewRepository.CloseReviewIfExpired::End");
                            throw new WebFaultException<ExceptionDetails>(errorDetails, System.Net.HttpStatusCode.InternalServerError);
                        }

                        feedbackRequest = (IServerElement)feedbackRequests[0];

                        ReviewMetaInfo reviewMetaInfo = GetReviewMetaInfoFromMongo(requestId, false);

                        // metainfo should contain all items, approvers, stakeholders
                        if (reviewMetaInfo == null || reviewMetaInfo.Items == null || (reviewMetaInfo.Approvers == null && reviewMetaInfo.StakeHolders == null))
                        {
                            DebugLogger.LogDebug("Feedback Request with id: " + feedbackRequest.Id + " did not have valid meta info");
                            ExceptionDetails exceptionDetailsObj = new ExceptionDetails() { Status = (int)WAStatusCode.INVALID_DYNAMIC_PROPERTIES };
                            exceptionDetailsObj.Details = "Feedback Request with id: " + feedbackRequest.Id + " did not have valid meta info";
                            DebugLogger.LogDebug("ReviewRepository.CloseReviewIfExpired::End");
                            throw new WebFaultException<ExceptionDetails>(exceptionDetailsObj, System.Net.HttpStatusCode.InternalServerError);
                        }
                        // The AssignedTo value is compared with the logged-in user's display name
                        // as plain strings. Any other user gets USER_NOT_WORK_ITEM_OWNER and the
                        // review stays unchanged.
                        string sCurrentUserName = feedbackRequest.Properties["System.AssignedTo"].Value as string;

                        if (mPersistenceServer.TfsLoggedInUserInfo.DisplayName == sCurrentUserName)
                        {
                            // An already closed review is not modified. Its current close status
                            // is reported together with REVIEW_ALREADY_CLOSED.
                            if (reviewMetaInfo.State == ReviewStates.Closed)
                            {
                                returnValue.StatusCode = WAStatusCode.REVIEW_ALREADY_CLOSED;
                                returnValue.CloseReviewStatus = GetClosedReviewStatus(reviewMetaInfo);
                            }
                            else
                            {
                                // The state and EndDate are set before GetClosedReviewStatus runs,
                                // so the status is computed on the closed meta info.
                                reviewMetaInfo.State = ReviewStates.Closed;
                                reviewMetaInfo.EndDate = DateTime.UtcNow;
                                reviewMetaInfo.CloseReviewStatus = GetClosedReviewStatus(reviewMetaInfo);
                                
                                // The meta info is saved only after the work item update succeeds.
                                // If that update fails, the in-memory changes are discarded and
                                // FILE_WRITE_ERROR is returned. The result of SaveReviewMetaInfo
                                // is not checked, so OK is reported whatever the Mongo save
                                // returns.
                                if (UpdateReviewElementStateToCloseWithComment(feedbackRequest, true))
                                {
                                    mPersistenceServer.ReviewPersistence.SaveReviewMetaInfo(reviewMetaInfo);
                                    returnValue.StatusCode = WAStatusCode.OK;
                                    returnValue.CloseReviewStatus = GetClosedReviewStatus(reviewMetaInfo);
                                }
                                else
                                {
                                    returnValue.StatusCode = WAStatusCode.FILE_WRITE_ERROR;
                                }
                            }
                        }
                        else
                        {
                            returnValue.StatusCode = WAStatusCode.USER_NOT_WORK_ITEM_OWNER;
                        }
                    }
                }
            }
            else
            {
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                ExceptionDetails errorDetails = new ExceptionDetails();
                errorDetails.Status = (int)WAStatusCode.INVALID_PARAMETERS;
                DebugLogger.LogDebug("ReviewRepository.CloseReviewIfExpired::End");
                throw new WebFaultException<ExceptionDetails>(errorDetails, System.Net.HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogDebug("ReviewRepository.CloseReviewIfExpired::End");
            return returnValue;
        }
    }
}
