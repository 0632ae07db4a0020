/*
 * Fills placeholder text in email templates and sends review notifications through SendEmail. It
 * also reads a review's meta info from work item fields and builds a small JSON payload. Four
 * notification paths exist: review completion, review rejection, a custom state update and a
 * responder action. The complete and reject paths mail the review initiator; the other two use
 * IsUserStakeholderOrApprover to find the responder among the review's stakeholders, then its
 * approvers, and mail that user with text from GetEmailContent and GetEmailSubject. All of them
 * share mPersistenceServer for the logged-in user, server settings and server elements, and three
 * of them swap in an admin-panel SMTP section when the collection configuration state is on.
 */
using HtmlAgilityPack;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;
using System.ServiceModel.Web;
using System.Web;
using System.Web.Configuration;
using torneTo.Web.Common.Interfaces.Mongo;
using System.Dynamic;
using System.Resources;
using torneTo.Web.Common.Interfaces;

namespace torneTo.BAL
{
    /// <summary>
    /// Class contains methods related to Review
    /// </summary>
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Service operation to get the link component data for version to bind.
        /// </summary>
        private string GetLinkComponentDataForVersionToBind(int reviewId)
        {
            // Starts as an empty string, so if serialization fails the caller gets "" rather than
            // null.
            String headLinkedComponentDetailsAsString = string.Empty;
            try
            {
                // A dynamic JObject takes new properties by assignment, so reviewId 42 serializes
                // to {"reviewId":42,"isReadOnly":true}; isReadOnly is always true here.
                dynamic componentDataforVersionTobind = new JObject();
                componentDataforVersionTobind.reviewId = reviewId;
                componentDataforVersionTobind.isReadOnly = true;
                headLinkedComponentDetailsAsString = JsonConvert.SerializeObject(componentDataforVersionTobind);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so callers must treat an empty result
                // as failure.
                DebugLogger.LogError(ex);
            }
            return headLinkedComponentDetailsAsString;
        }

        /// <summary>
        /// Service operation to get the review metainfo
        /// </summary>
        /// <param name="reviewIds">List of Review WiId</param>
        /// <returns>Review Meta Info</returns>
        private ReviewMetaInfo GetReviewMetaInfo(List<int> reviewIds)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewMetaInfo");
            // This empty instance is returned only when the server gives back no elements or every
            // element is null; any parsed result is returned from inside the loop.
            ReviewMetaInfo metaInfo = new ReviewMetaInfo();
            try
            {
                /// Check if the count is greater than "0"
                if ((reviewIds != null) && (reviewIds.Count > 0))
                {
                    /// Get MR-Data UI setting
                    string userConfiguredMRDataColumn = String.Empty;
                    // An empty setting means no custom field is configured, and the default
                    // feedback query is used; otherwise the setting names a work item field that
                    // is formatted into the query so its value is fetched too.
                    userConfiguredMRDataColumn = GetReviewUserSettings(CONST_MR_DATA, SettingsType.ConfigField);

                    /// Set default query to get feedback id and feedback response
                    string getWorkItemQuery = String.IsNullOrEmpty(userConfiguredMRDataColumn) ? CONST_VSTS_FEEDBACK_APP_LAUNCH_QUERY : string.Format(CONST_GET_WI_WITH_CUSTOM_FIELD, userConfiguredMRDataColumn);

                    /// Gets the server element information.
                    IEnumerable<IServerElementBase> feedbackResponse = (mPersistenceServer.ServerElements.Get(reviewIds.ToArray(), true, true, true, getWorkItemQuery, true, true));

                    /// Iterate the response elements
                    foreach (IServerElement feedbackResponsesJson in feedbackResponse)
                    {
                        /// Check if the response element is not null
                        if (feedbackResponsesJson != null)
                        {
                            // Only the first non-null element is ever used, because the branch
                            // below returns from the method.
                            string jsonToProcess;

                            // The same empty-setting test that chose the query also chooses which
                            // field to read, so the field read here is always one the query asked
                            // for.
                            if (string.IsNullOrEmpty(userConfiguredMRDataColumn))
                            {
                                //Get data only for MR-data
                                jsonToProcess = feedbackResponsesJson.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value.ToString();
                            }
                            else
                            {
                                // The configured field is used only when it is present and marked
                                // as HTML; otherwise the standard launch-instructions field is
                                // read instead.
                                IServerElementProperty customProperty = feedbackResponsesJson.Properties[userConfiguredMRDataColumn];
                                if (customProperty != null && customProperty.IsHtml)
                                {
                                    jsonToProcess = customProperty.Value.ToString();
                                }
                                else
                                {
                                    jsonToProcess = feedbackResponsesJson.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value.ToString();
                                }
                            }
                            // Any exception raised while parsing the JSON goes to the catch below
                            // and surfaces as a server fault, not as an empty result.
                            return GetMetaInfoFromJson(jsonToProcess);
                        }
                        else
                        {
                            // A null element is logged and skipped, and the loop moves on to the
                            // next one.
                            DebugLogger.LogError(CONST_REVIEW_ELEMENT_NULL);
                        }
                    }
                }
                else
                {
                    // This throw sits inside the try, so the catch below logs it and raises an
                    // equal fault in its place; a null or empty id list therefore ends in a 500
                    // response.
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)WAStatusCode.TeamServicesException }, HttpStatusCode.InternalServerError);
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                // Every failure in this method reaches the caller as HTTP 500 carrying the
                // TeamServicesException status, whatever the original exception was.
                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)WAStatusCode.TeamServicesException }, HttpStatusCode.InternalServerError);
            }
            // Reached only on the no-usable-element path, so end logging is skipped whenever a
            // result or fault leaves the method earlier.
            DebugLogger.LogEnd("ReviewRepository", "GetReviewMetaInfo");
            return metaInfo;
        }

        /// <summary>
        /// Service opeartion to get email content on review complete
        /// </summary>
        /// <param name="reviewResponseAction">Review Response Action variable</param>
        /// <param name="reviewMetaInfo">Review Meta Info variable</param>
        /// <param name="requestElement">Request Element variable</param>
        /// <param name="reviewerType">Reviewer Type</param>
        /// <returns>Email Content</returns>
        private string GetEmailContentOnReviewComplete(
            ReviewResponseAction reviewResponseAction,
            ReviewMetaInfo reviewMetaInfo,
            IServerElement requestElement,
            ReviewerType reviewerType,
            string connectedUser)
        {
            DebugLogger.LogStart("ReviewRepository", "GetEmailContentOnReviewComplete");
            // With a null action the method returns this empty string and touches no other
            // argument.
            string sEmailContent = string.Empty;
            if (reviewResponseAction != null)
            {
                sEmailContent = reviewResponseAction.EmailContent;
                try
                {
                    // This placeholder is a literal rather than a constant, and it is replaced
                    // only when meta info is present; with null meta info the placeholder text
                    // stays in the email.
                    if (sEmailContent.Contains("{Review initiator name}"))
                    {
                        if (reviewMetaInfo != null)
                        {
                            // A null InitiatorUserInfo throws here; the catch below then returns
                            // the content with no replacements made.
                            sEmailContent = sEmailContent.Replace("{Review initiator name}", reviewMetaInfo.InitiatorUserInfo.DisplayName);
                        }
                    }

                    // Each Contains test only avoids needless work, since Replace leaves text
                    // without a match unchanged.
                    if (sEmailContent.Contains(CONST_REVIEW_NAME))
                    {
                        /// Replace CONST_REVIEW_NAME with review item title in Email Content
                        sEmailContent = sEmailContent.Replace(CONST_REVIEW_NAME, requestElement.Name);
                    }

                    if (sEmailContent.Contains(CONST_REVIEW_APPROVER_REVIEWER))
                    {
                        // Inserts the enum member's name, for example "Approver", not a display
                        // label.
                        sEmailContent = sEmailContent.Replace(CONST_REVIEW_APPROVER_REVIEWER, reviewerType.ToString());
                    }

                    if (sEmailContent.Contains(CONST_REVIEW_APPROVER_REVIEWER_NAME))
                    {
                        // String.Replace with a null new value removes every occurrence, so a null
                        // connectedUser deletes the placeholder instead of failing.
                        sEmailContent = sEmailContent.Replace(CONST_REVIEW_APPROVER_REVIEWER_NAME, connectedUser);
                    }
                }
                catch (Exception e)
                {
                    // On failure the content keeps whatever replacements succeeded before the
                    // exception, and that partial text is returned.
                    DebugLogger.LogError(e);
                }
            }
            DebugLogger.LogEnd("ReviewRepository", "GetEmailContentOnReviewComplete");
            return sEmailContent;
        }

        /// <summary>
        /// Common method to get email subject while review complete
        /// </summary>
        /// <param name="reviewResponseAction">Review Response Action</param>
        /// <param name="connectedUser">Connected user whether approver/reviewer</param>
        /// <param name="requestElement">Request Element</param>
        /// <returns>Email Subject</returns>
        private string GetEmailSubjectOnReviewComplete(ReviewResponseAction reviewResponseAction, string connectedUser, IServerElement requestElement)
        {
            DebugLogger.LogStart("ReviewRepository", "GetEmailSubjectOnReviewComplete");
            // The null guard returns an empty subject; there is no try here, so other exceptions
            // go to the calling method.
            if (reviewResponseAction == null || requestElement == null)
            {
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                return string.Empty;
            }

            string sEmailSubject = reviewResponseAction.EmailSubject;
            if (sEmailSubject.Contains(CONST_REVIEW_APPROVER_REVIEWER_NAME))
            {
                // A null connectedUser removes the placeholder, because Replace treats a null new
                // value as deletion.
                sEmailSubject = sEmailSubject.Replace(CONST_REVIEW_APPROVER_REVIEWER_NAME, connectedUser);
            }

            if (sEmailSubject.Contains(CONST_REVIEW_NAME))
            {
                /// Replace CONST_REVIEW_NAME with review item title in email subject
                sEmailSubject = sEmailSubject.Replace(CONST_REVIEW_NAME, requestElement.Name); ;
            }

            DebugLogger.LogEnd("ReviewRepository", "GetEmailSubjectOnReviewComplete");
            return sEmailSubject;
        }

        /// <summary>
        /// Service operation to send email on review complete
        /// </summary>
        /// <param name="reviewResponseAction">Review Response Action variable</param>
        /// <param name="smtpSection">SMTP section variable</param>
        /// <param name="reviewState">Review state variable</param>
        /// <param name="reviewMetaInfo">Review Meta Info variable</param>
        /// <param name="connectedUser">Connected user whether approver/reviewer</param>
        /// <param name="requestElement">Request Element variable</param>
        /// <param name="reviewerType">Reviewer Type</param>
        private void SendEmailOnReviewComplete(
            ReviewResponseAction reviewResponseAction,
            SmtpSection smtpSection,
            ReviewStates reviewState,
            ReviewMetaInfo reviewMetaInfo,
            string connectedUser,
            IServerElement requestElement,
            ReviewerType reviewerType)
        {
            DebugLogger.LogStart("ReviewRepository", "SendEmailOnReviewComplete");
            try
            {
                /// If configuration-state flag is ON, then we will access the admin panel DB as well.
                /// This is for those Azure/Enterprise customers for whom email service needs to be configured globally from admin panel.
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Collection))
                {
                    ///Get collectionId and collectionName from ServerSettings
                    string sCollectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                    string sCollectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;

                    // Only the local parameter is replaced, so the admin-panel SMTP section
                    // applies to this send alone and the caller's object is not reassigned.
                    smtpSection = SettingsHelper.GetSmtpSectionFromAdminPanel(smtpSection, sCollectionName, sCollectionId);
                }

                // An empty setting skips the whole send with no log; "true" or "false" choose the
                // branch below, and any other text makes Convert.ToBoolean throw, which the outer
                // catch logs.
                string sSendEmailOnReviewComplete = GetReviewEmailConfigurableSettings(CONST_REVIEW_EMAIL_COMPLETE);
                if (!String.IsNullOrEmpty(sSendEmailOnReviewComplete))
                {
                    if (Convert.ToBoolean(sSendEmailOnReviewComplete))
                    {
                        // Only a Completed state triggers the email; any other state returns
                        // silently.
                        if (reviewState == ReviewStates.Completed)
                        {
                            // Without an initiator address there is no recipient, so nothing is
                            // sent and nothing is logged.
                            if (reviewMetaInfo != null && !(String.IsNullOrEmpty(reviewMetaInfo.InitiatorEmailId)))
                            {
                                // Subject and content are built before the self-check below, so
                                // they are computed even when the email is then skipped.
                                string sEmailSubject = GetEmailSubjectOnReviewComplete(reviewResponseAction, connectedUser, requestElement);
                                string sEmailContent = GetEmailContentOnReviewComplete(reviewResponseAction, reviewMetaInfo, requestElement, reviewerType, connectedUser);
                                // The comparison is an exact, case-sensitive string match, so an
                                // initiator completing their own review gets no email only when
                                // both addresses are spelled identically.
                                if (reviewMetaInfo.InitiatorEmailId == mPersistenceServer.TfsLoggedInUserInfo.EmailAddress)
                                {
                                    DebugLogger.LogDebug(CONST_REVIEW_EMAIL_NOT_SEND);
                                }
                                else
                                {
                                    // Only the email address is set, so SendEmail gets a recipient
                                    // with no name or id.
                                    UserInfo initiatorInfo = new UserInfo()
                                    {
                                        EmailId = reviewMetaInfo.InitiatorEmailId
                                    };

                                    // The initiator is the single recipient, the second list
                                    // passed is empty, and the send result is only logged; this
                                    // method reports nothing back to its caller.
                                    if (SendEmail(smtpSection, new List<UserInfo>() { initiatorInfo }, sEmailContent, sEmailSubject, new List<UserInfo>(),
                                        reviewResponseAction.ReviewId).OperationStatus == OperationStatusTypes.Success)
                                    {
                                        DebugLogger.LogDebug(CONST_REVIEW_SUCCESSFUL_SEND_EMAIL);
                                    }
                                    else
                                    {
                                        DebugLogger.LogDebug(CONST_REVIEW_FAIL_SEND_EMAIL);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        DebugLogger.LogDebug(CONST_REVIEW_EMAIL_NOT_SEND_USER_SETTINGS);
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception from settings, text building or sending ends here, so a failed
                // notification never breaks the review completion that called this.
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("ReviewRepository", "SendEmailOnReviewComplete");
        }

        /// <summary>
        /// Service operation to get email content on review reject
        /// </summary>
        /// <param name="reviewResponseItem">Review response item variable</param>
        /// <param name="requestElement">Request Element variable</param>
        /// <returns>Email Content</returns>
        private string GetEmailContentOnReviewReject(ReviewResponseItem reviewResponseItem, IServerElement requestElement)
        {
            DebugLogger.LogStart("ReviewRepository", "GetEmailContentOnReviewReject");
            // Returns an empty body when either argument is null; this method has no try, so later
            // exceptions reach the caller.
            if (reviewResponseItem == null || requestElement == null)
            {
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                return string.Empty;
            }

            // A null ReviewEmailContent would make the Contains call below throw, and that
            // exception goes to the caller.
            string sEmailContent = reviewResponseItem.ReviewEmailContent;

            // The initiator name here comes from the request element's CreatedBy, not from meta
            // info as in the completion email.
            if (sEmailContent.Contains("{Review initiator name}"))
            {
                /// Replace the initiator placeholder with initiator name in Email Content
                sEmailContent = sEmailContent.Replace("{Review initiator name}", requestElement.CreatedBy);
            }

            // The approver name in the body comes from mPersistenceServer.DisplayName, while the
            // rejection subject uses the logged-in user's display name.
            if (sEmailContent.Contains(CONST_REVIEW_APPROVER_NAME))
            {
                /// Replace CONST_REVIEW_APPROVER_NAME with approver name in Email Content
                sEmailContent = sEmailContent.Replace(CONST_REVIEW_APPROVER_NAME, mPersistenceServer.DisplayName);
            }

            DebugLogger.LogEnd("ReviewRepository", "GetEmailContentOnReviewReject");
            return sEmailContent;
        }

        /// <summary>
        /// Service operation to get email subject on review reject
        /// </summary>
        /// <param name="reviewResponseItem">Review response item variable</param>
        /// <param name="requestElement">Request Element variable</param>
        /// <returns>Email Subject</returns>
        private string GetEmailSubjectOnReviewReject(ReviewResponseItem reviewResponseItem, IServerElement requestElement)
        {
            DebugLogger.LogStart("ReviewRepository", "GetEmailSubjectOnReviewReject");
            // No null checks are made here, so this relies on SendEmailOnReviewReject having
            // checked both arguments first.
            string sResponserName = mPersistenceServer.TfsLoggedInUserInfo.DisplayName;
            string sEmailSubject = reviewResponseItem.ReviewEmailSubject;

            if (sEmailSubject.Contains(CONST_REVIEW_APPROVER_NAME))
            {
                /// Replace CONST_REVIEW_APPROVER_NAME with responser name in email subject
                sEmailSubject = sEmailSubject.Replace(CONST_REVIEW_APPROVER_NAME, sResponserName);
            }

            // Placeholders are replaced in the order listed; a value inserted earlier is searched
            // again by later Replace calls.
            if (sEmailSubject.Contains(CONST_REVIEW_NAME))
            {
                /// Replace CONST_REVIEW_NAME with review item title in email subject
                sEmailSubject = sEmailSubject.Replace(CONST_REVIEW_NAME, requestElement.Name);
            }
            DebugLogger.LogEnd("ReviewRepository", "GetEmailSubjectOnReviewReject");
            return sEmailSubject;
        }

        /// <summary>
        /// Service operation to send email on review reject
        /// </summary>
        /// <param name="reviewMetaInfo">Review meta info variable</param>
        /// <param name="reviewResponseItem">Review response item variable</param>
        /// <param name="requestServerElement">Request server element variable</param>
        /// <param name="smtpSection">SMTP section variable</param>
        private void SendEmailOnReviewReject(ReviewMetaInfo reviewMetaInfo, ReviewResponseItem reviewResponseItem,
            IServerElement requestServerElement, SmtpSection smtpSection)
        {
            DebugLogger.LogStart("ReviewRepository", "SendEmailOnReviewReject");
            try
            {
                // With either argument null nothing is built or sent, and nothing is logged.
                if (reviewResponseItem != null && requestServerElement != null)
                {
                    string sEmailSubject = GetEmailSubjectOnReviewReject(reviewResponseItem, requestServerElement);
                    string sEmailContent = GetEmailContentOnReviewReject(reviewResponseItem, requestServerElement);

                    // Unlike the completion path, there is no settings check, no admin-panel SMTP
                    // lookup and no check that the recipient is the logged-in user; a null meta
                    // info skips the send without a log.
                    if (reviewMetaInfo != null)
                    {
                        UserInfo initiatorInfo = new UserInfo()
                        {
                            EmailId = reviewMetaInfo.InitiatorEmailId
                        };
                        // The request element's Id is passed as the work item id, and the
                        // initiator address is used as is, even when empty.
                        if (SendEmail(smtpSection, new List<UserInfo>() { initiatorInfo }, sEmailContent, sEmailSubject, new List<UserInfo>(),
                                        requestServerElement.Id).OperationStatus == OperationStatusTypes.Success)
                        {
                            DebugLogger.LogDebug(CONST_REVIEW_SUCCESSFUL_SEND_EMAIL);
                        }
                        else
                        {
                            DebugLogger.LogDebug(CONST_REVIEW_FAIL_SEND_EMAIL);
                        }
                    }


                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("ReviewRepository", "SendEmailOnReviewReject");
        }

        /// <summary>
        /// Gets email content from custom activity plugin result
        /// </summary>
        /// <param name="reviewResponseAction"></param>
        /// <param name="tfsUserInfo"></param>
        /// <param name="reviewMetaInfo"></param>
        /// <param name="userInfo"></param>
        /// <param name="reviewItemInfo"></param>
        /// <returns>Email content</returns>
        private string GetEmailContent(ReviewResponseAction reviewResponseAction, TfsUserInfo tfsUserInfo,
            ReviewMetaInfo reviewMetaInfo, UserInfo userInfo, ReviewItemInfo reviewItemInfo)
        {
            DebugLogger.LogStart("ReviewRepository", "GetEmailContent");
            try
            {
                // The responder userInfo is not null-checked; if it is null and the responder-name
                // placeholder exists, the catch below returns an empty body.
                if (reviewResponseAction != null && reviewMetaInfo != null && reviewItemInfo != null)
                {
                    string emailContent = reviewResponseAction.EmailContent;
                    if (emailContent.Contains(CONST_REVIEW_APPROVER_REVIEWER_NAME))
                    {
                        // The responder's Name fills this placeholder, while the acting user's
                        // DisplayName fills the initiator-approver-reviewer name placeholder
                        // below.
                        emailContent = emailContent.Replace(CONST_REVIEW_APPROVER_REVIEWER_NAME, userInfo.Name);
                    }

                    if (emailContent.Contains(CONST_REVIEW_INITIATOR_APPROVER_REVIEWER))
                    {
                        // Inserts "StakeHolder", "Approver" or "Unknown" depending on which list
                        // holds the acting user; see CurrentUserIsApproverOrStakeHolder.
                        emailContent = emailContent.Replace(CONST_REVIEW_INITIATOR_APPROVER_REVIEWER, CurrentUserIsApproverOrStakeHolder(tfsUserInfo, reviewMetaInfo));
                    }

                    if (emailContent.Contains(CONST_REVIEW_INITIATOR_APPROVER_REVIEWER_NAME))
                    {
                        emailContent = emailContent.Replace(CONST_REVIEW_INITIATOR_APPROVER_REVIEWER_NAME, tfsUserInfo.DisplayName);
                    }

                    if (emailContent.Contains(CONST_REVIEW_ITEM_WI_ID))
                    {
                        // ItemId is turned into text, for example 1375 becomes "1375".
                        emailContent = emailContent.Replace(CONST_REVIEW_ITEM_WI_ID, reviewItemInfo.ItemId.ToString());
                    }

                    if (emailContent.Contains(CONST_REVIEW_ITEM_TITLE))
                    {
                        emailContent = emailContent.Replace(CONST_REVIEW_ITEM_TITLE, reviewItemInfo.ItemTitle);
                    }

                    if (emailContent.Contains(CONST_REVIEW_NAME))
                    {
                        // The review name comes from the action, not from the review item.
                        emailContent = emailContent.Replace(CONST_REVIEW_NAME, reviewResponseAction.ReviewName);
                    }

                    DebugLogger.LogEnd("ReviewRepository", "GetEmailContent");

                    return emailContent;
                }
                else
                {
                    DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                    DebugLogger.LogEnd("ReviewRepository", "GetEmailContent");
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // Any failure yields an empty body while the email is still sent by the caller,
                // and end logging is skipped on this path.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets email subject from custom activity plugin result
        /// </summary>
        /// <param name="reviewResponseAction"></param>
        /// <param name="tfsUserInfo"></param>
        /// <param name="reviewWorkItemId"></param>
        /// <returns>Email subject</returns>
        private string GetEmailSubject(ReviewResponseAction reviewResponseAction, TfsUserInfo tfsUserInfo, int reviewWorkItemId)
        {
            DebugLogger.LogStart("ReviewRepository", "EmailSubject");
            try
            {
                // A null action or null subject throws here and is caught below, giving an empty
                // subject.
                string emailSubject = reviewResponseAction.EmailSubject;

                if (emailSubject.Contains(CONST_REVIEW_INITIATOR_APPROVER_REVIEWER_NAME))
                {
                    emailSubject = emailSubject.Replace(CONST_REVIEW_INITIATOR_APPROVER_REVIEWER_NAME, tfsUserInfo.DisplayName);
                }

                if (emailSubject.Contains(CONST_REVIEW_ITEM_WI_ID))
                {
                    // The id placed here is whatever the caller passes:
                    // SendEmailOnUpdateCustomState passes the review work item id,
                    // SendEmailOnResponserAction passes the review id.
                    emailSubject = emailSubject.Replace(CONST_REVIEW_ITEM_WI_ID, reviewWorkItemId.ToString());
                }

                DebugLogger.LogEnd("ReviewRepository", "EmailSubject");
                return emailSubject;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("ReviewRepository", "EmailSubject");
                return string.Empty;
            }
        }

        /// <summary>
        /// Send email for custom activity plugin
        /// </summary>
        /// <param name="reviewResponseAction"></param>
        /// <param name="smtpSection"></param>
        /// <param name="isCurrentUserResponser"></param>
        /// <param name="tfsUserInfo"></param>
        /// <param name="reviewWorkItemId"></param>
        /// <param name="reviewMetaInfo"></param>
        /// <param name="responserId"></param>
        /// <param name="selectedRevItem"></param>
        private void SendEmailOnUpdateCustomState(ReviewResponseAction reviewResponseAction, SmtpSection smtpSection, bool isCurrentUserResponser, TfsUserInfo tfsUserInfo,
            int reviewWorkItemId, ReviewMetaInfo reviewMetaInfo, string responserId, ReviewItemInfo selectedRevItem)
        {
            DebugLogger.LogStart("ReviewRepository", "SendEmailOnUpdateCustomState");
            try
            {
                // When the acting user is the responder, no email is sent at all, so users are not
                // mailed about their own actions.
                if (isCurrentUserResponser)
                {
                    DebugLogger.LogDebug(CONST_REVIEW_EMAIL_NOT_SEND);
                }
                else
                {
                    /// If configuration-state flag is ON, then we will access the admin panel DB as well.
                    /// This is for those Azure/Enterprise customers for whom email service needs to be configured globally from admin panel.
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Collection))
                    {
                        ///Get collectionId and collectionName from ServerSettings
                        string sCollectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                        string sCollectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;

                        // The SMTP override is done only after the self-check, so a skipped send
                        // never reads the admin panel.
                        smtpSection = SettingsHelper.GetSmtpSectionFromAdminPanel(smtpSection, sCollectionName, sCollectionId);
                    }

                    // The subject is built once and shared whatever role the recipient turns out
                    // to have.
                    string emailSubject = GetEmailSubject(reviewResponseAction, tfsUserInfo, reviewWorkItemId);

                    UserInfo sendEmailUserInfo = new UserInfo();
                    bool bIsStakeholder = false;
                    bool bIsApprover = false;
                    string emailContent = String.Empty;

                    // A null meta info throws on this line and ends in the catch below; null lists
                    // are simply skipped.
                    if (reviewMetaInfo.StakeHolders != null)
                    {
                        bIsStakeholder = IsUserStakeholderOrApprover(reviewMetaInfo.StakeHolders, responserId, out sendEmailUserInfo);
                        if (bIsStakeholder)
                        {
                            emailContent = GetEmailContent(reviewResponseAction, tfsUserInfo, reviewMetaInfo, sendEmailUserInfo, selectedRevItem);
                        }
                    }

                    // Approvers are searched only when the responder is not a stakeholder, so a
                    // user in both lists is treated as a stakeholder.
                    if (!bIsStakeholder && reviewMetaInfo.Approvers != null)
                    {
                        bIsApprover = IsUserStakeholderOrApprover(reviewMetaInfo.Approvers, responserId, out sendEmailUserInfo);
                        if (bIsApprover)
                        {
                            emailContent = GetEmailContent(reviewResponseAction, tfsUserInfo, reviewMetaInfo, sendEmailUserInfo, selectedRevItem);
                        }
                    }

                    /// send email only if user is a stakeholder or approver
                    if (bIsStakeholder | bIsApprover)
                    {
                        // sendEmailUserInfo holds the user found by the last successful search,
                        // since each search overwrites it through its out parameter.
                        if (SendEmail(smtpSection, new List<UserInfo>() { sendEmailUserInfo }, emailContent, emailSubject, new List<UserInfo>(),
                            reviewWorkItemId).OperationStatus == OperationStatusTypes.Success)
                        {
                            DebugLogger.LogDebug(CONST_REVIEW_SUCCESSFUL_SEND_EMAIL);
                        }
                        else
                        {
                            DebugLogger.LogDebug(CONST_REVIEW_FAIL_SEND_EMAIL);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged only, and the caller gets no sign that the email was not
                // sent.
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("ReviewRepository", "SendEmailOnUpdateCustomState");
        }

        /// <summary>
        /// Service operation to send email on responser action
        /// </summary>
        /// <param name="reviewResponseAction">Review Response Action variable</param>
        /// <param name="smtpSection">SMTP section variable</param>
        /// <returns></returns>
        public WAStatusCode SendEmailOnResponserAction(ReviewResponseAction reviewResponseAction, SmtpSection smtpSection)
        {
            DebugLogger.LogStart("ReviewRepository", "SendEmailOnResponserAction");
            // This starting value is what a null action, any exception, or a responder who is
            // neither stakeholder nor approver returns.
            WAStatusCode statusCode = WAStatusCode.EmailSendFailed;
            if (reviewResponseAction != null)
            {
                try
                {
                    /// If configuration-state flag is ON, then we will access the admin panel DB as well.
                    /// This is for those Azure/Enterprise customers for whom email service needs to be configured globally from admin panel.
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Collection))
                    {
                        ///Get collectionId and collectionName from ServerSettings
                        string sCollectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                        string sCollectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;

                        smtpSection = SettingsHelper.GetSmtpSectionFromAdminPanel(smtpSection, sCollectionName, sCollectionId);
                    }

                    // Convert.ToBoolean returns false for a null string but throws on an empty or
                    // non-boolean one, so a missing setting means "not configured" while an empty
                    // one ends as EmailSendFailed.
                    bool isNotifyConfigured = Convert.ToBoolean(GetReviewEmailConfigurableSettings(CONST_REVIEW_EMAIL_RESPONSER_ACTION));
                    if (isNotifyConfigured)
                    {
                        int reviewId = reviewResponseAction.ReviewId;
                        int reviewWorkItemId = reviewResponseAction.ResponseItemId;
                        TfsUserInfo tfsUserInfo = mPersistenceServer.TfsLoggedInUserInfo;

                        // The second argument false is passed unchanged to the Mongo lookup.
                        ReviewMetaInfo reviewMetaInfo = GetReviewMetaInfoFromMongo(reviewId, false);
                        // Besides the item, this reports whether the logged-in user is the
                        // responder and gives the responder's id for the searches below.
                        ReviewItemInfo selectedRevItem = GetSelectedReviewItem(reviewMetaInfo, reviewWorkItemId, tfsUserInfo, out bool isCurrentUserResponser, out string responserId);

                        if (isCurrentUserResponser)
                        {
                            DebugLogger.LogDebug(CONST_REVIEW_EMAIL_NOT_SEND);
                            // This is a distinct status, so callers can tell a deliberate skip
                            // apart from a failed send.
                            statusCode = WAStatusCode.EmailWillNotSend;
                        }
                        else
                        {
                            List<UserInfo> stakeHolders = reviewMetaInfo.StakeHolders;
                            List<UserInfo> approvers = reviewMetaInfo.Approvers;
                            UserInfo sendEmailUserInfo;
                            // The review id, not the response item id, fills the item id
                            // placeholder in the subject.
                            string emailSubject = GetEmailSubject(reviewResponseAction, tfsUserInfo, reviewId);
                            // A null list is tolerated because IsUserStakeholderOrApprover catches
                            // the failed loop and returns false.
                            bool bIsStakeholder = IsUserStakeholderOrApprover(stakeHolders, responserId, out sendEmailUserInfo);
                            bool bIsApprover = false;
                            string emailContent = string.Empty;
                            if (bIsStakeholder)
                            {
                                emailContent = GetEmailContent(reviewResponseAction, tfsUserInfo, reviewMetaInfo, sendEmailUserInfo, selectedRevItem);
                            }
                            else
                            {
                                bIsApprover = IsUserStakeholderOrApprover(approvers, responserId, out sendEmailUserInfo);
                                if (bIsApprover)
                                {
                                    emailContent = GetEmailContent(reviewResponseAction, tfsUserInfo, reviewMetaInfo, sendEmailUserInfo, selectedRevItem);
                                }
                            }
                            // The non-short-circuit OR gives the same result as ||, since both
                            // operands are plain booleans already computed.
                            if (bIsStakeholder | bIsApprover)
                            {
                                // Only here is the status set from the send itself:
                                // RequestSuccesful on success, EmailSendError otherwise.
                                statusCode = SendEmail(smtpSection, new List<UserInfo>() { sendEmailUserInfo }, emailContent, emailSubject,
                                    new List<UserInfo>(), reviewId).OperationStatus == OperationStatusTypes.Success ?
                                    WAStatusCode.RequestSuccesful : WAStatusCode.EmailSendError;
                            }

                        }
                    }
                    else
                    {
                        DebugLogger.LogDebug(CONST_REVIEW_EMAIL_NOT_SEND_USER_SETTINGS);
                        // A disabled notification counts as a successful request, not as a
                        // failure.
                        statusCode = WAStatusCode.RequestSuccesful;
                    }


                }
                catch (Exception e)
                {
                    // Exceptions leave the status as it was, normally EmailSendFailed, because
                    // every other assignment comes after the failing calls.
                    DebugLogger.LogError(e);
                }
            }
            DebugLogger.LogEnd("ReviewRepository", "SendEmailOnResponserAction");
            return statusCode;
        }

        /// <summary>
        /// Determines whether action is taken by approver or stakeholder
        /// </summary>
        /// <param name="userInfo"></param>
        /// <param name="reviewMetaInfo"></param>
        /// <returns>Data to be displayed in email</returns>
        private string CurrentUserIsApproverOrStakeHolder(TfsUserInfo userInfo, ReviewMetaInfo reviewMetaInfo)
        {
            DebugLogger.LogStart("ReviewRepository", "CurrentUserIsApproverOrStakeHolder");
            // Stakeholders are checked first, so a user in both lists is reported as a
            // stakeholder.
            if (reviewMetaInfo != null)
            {
                // A null stakeholder or approver list counts as empty.
                foreach (UserInfo user in reviewMetaInfo.StakeHolders ?? new List<UserInfo>())
                {
                    // Ids are compared as exact, case-sensitive strings; a null userInfo throws
                    // here only when the list has members.
                    if (user.Id == userInfo.Id)
                    {
                        DebugLogger.LogEnd("ReviewRepository", "CurrentUserIsApproverOrStakeHolder");
                        return ReviewerType.StakeHolder.ToString();
                    }
                }

                foreach (UserInfo user in reviewMetaInfo.Approvers ?? new List<UserInfo>())
                {
                    if (user.Id == userInfo.Id)
                    {
                        DebugLogger.LogEnd("ReviewRepository", "CurrentUserIsApproverOrStakeHolder");
                        return ReviewerType.Approver.ToString();
                    }
                }
                DebugLogger.LogEnd("ReviewRepository", "CurrentUserIsApproverOrStakeHolder");
                // A user in neither list gets the text "Unknown" rather than an empty string.
                return ReviewerType.Unknown.ToString();
            }
            // Null meta info returns an empty string, which removes the placeholder from the
            // email, and end logging is skipped on this path.
            DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
            return string.Empty;
        }

        /// <summary>
        /// Determines whether user is stakeholder or approver
        /// </summary>
        /// <param name="lstUserInfos"></param>
        /// <param name="responserId"></param>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        private bool IsUserStakeholderOrApprover(List<UserInfo> lstUserInfos, string responserId, out UserInfo userInfo)
        {
            DebugLogger.LogStart("ReviewRepository", "IsUserStakeholderOrApprover");
            bool isStakeHolderValid = false;
            // The out value starts as a fresh empty UserInfo, so callers get a non-null object
            // even when no user matches.
            userInfo = new UserInfo();
            try
            {
                // A null list throws here; the catch logs it and the method returns false with the
                // empty UserInfo.
                foreach (UserInfo user in lstUserInfos)
                {
                    // Exact string equality is used, so a null responserId matches a user whose Id
                    // is also null.
                    if (responserId == user.Id)
                    {
                        userInfo = user;
                        isStakeHolderValid = true;
                        // The first matching user wins; later duplicates with the same id are
                        // never looked at.
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("ReviewRepository", "IsUserStakeholderOrApprover");
            return isStakeHolderValid;
        }
    }
}
