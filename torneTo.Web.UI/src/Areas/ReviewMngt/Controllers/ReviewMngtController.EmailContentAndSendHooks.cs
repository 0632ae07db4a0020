/*
 * Builds the HTML email for review invitations and reminders, and prepares and completes a review
 * request sent through a background job. ReviewEmailContent fills a template's placeholder tags.
 * Unless the email is a reminder, it calls GetEmailContentWithApproverAndReviewers, which calls
 * GetReviewUsersAndWiContent, which calls ReviewUsersEmailContent once per user list.
 * BeforeRequestReviewSend completes the request, optionally builds its email, inserts a review
 * link and returns an InProgress result naming a service job. AfrerRequestReviewSend reads a job
 * result and reports the outcome as JSON. On success it can also add the new review to the tree
 * and to the cached MyReviewItemsInfo and AssignedToMeItemsInfo lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using System;
using Microsoft.Owin.Security.OpenIdConnect;
using System.Web;
using System.Net.Http;
using System.Linq.Expressions;
using System.Security;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using System.Xml.Serialization;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using System.Net;
using torneTo.Web.UI.Controllers;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, torneTo.Web.UI.Models.Interfaces.IBaselineComponent, IVersionable
    {
        private ReviewEmailModel ReviewEmailContent(ReviewEmailDetails reviewEmailDetails, string username, bool isRemainderEmail = false)
        {
            // Builds the subject, recipient string and body from the details. Reminders differ in
            // three ways: the description heading appears only when there is a description, the
            // first row uses fixed reminder wording, and the approver and reviewer section is not
            // rebuilt.
            DebugLogger.LogStart("ReviewMngtController", "ReviewEmailContent");
            string usersEmailIds = string.Empty;
            /* Get all the details */
            string emailSubject = string.Empty;
            string emailContent = string.Empty;
            List<string> emailIds = reviewEmailDetails.EmailIds;
            string wiTitle = reviewEmailDetails.Title; ;
            bool isUpdateReview = reviewEmailDetails.IsUpdateReview;
            string description = reviewEmailDetails.Description;
            List<UserInfo> approvers = reviewEmailDetails.Approvers;
            List<UserInfo> deleteApprovers = reviewEmailDetails.DeletedApprovers;
            List<UserInfo> reviewers = reviewEmailDetails.Reviewers;
            List<UserInfo> deletedReviewers = reviewEmailDetails.DeletedReviewers;
            // EmailTo is a comma-joined list. For ["a@x", "b@y"] it is "a@x,b@y"; when EmailIds is
            // null it stays the empty string.
            if (emailIds != null)
            {
                usersEmailIds = string.Join(",", emailIds.ToArray());

            }

            emailContent = CONST_REVIEW_EMAIL;
            // A normal email always gets the description heading. A reminder gets it only when a
            // description exists (below); otherwise the tag is removed in the reminder branch
            // further down.
            if (!isRemainderEmail)
            {
                emailContent = emailContent.Replace(CONST_REVIEW_DESC_HEADING_TAG, CONST_REVIEW_DESC_HEADING_CONTENT);
            }
            if (!string.IsNullOrEmpty(description))
            {
                if (isRemainderEmail)
                {
                    emailContent = emailContent.Replace(CONST_REVIEW_DESC_HEADING_TAG, CONST_REVIEW_DESC_HEADING_CONTENT);
                }
                // The description is HTML-decoded before insertion, so encoded markup from the
                // client becomes live HTML in the body.
                emailContent = emailContent.Replace(CONST_REVIEW_DESC, WebUtility.HtmlDecode(description));
            }
            else
            {
                // An empty or null description still has its tag removed, so no placeholder text
                // stays in the sent email.
                emailContent = emailContent.Replace(CONST_REVIEW_DESC, "");
            }
            if (isRemainderEmail)
            {
                // Clears the heading tag for a reminder with no description. If the heading was
                // already inserted above, the tag is gone and this Replace changes nothing.
                emailContent = emailContent.Replace(CONST_REVIEW_DESC_HEADING_TAG, "");
                emailSubject = string.Format("[Reminder] {0} is inviting you to provide review on {1}", username, wiTitle);
                emailContent = emailContent.Replace(CONST_REVIEW_EMAIL_FIRST_ROW_TAG, "This is a reminder email,  Please provide your review by clicking on the following link:");
            }
            else
            {
                // CONST_REVIEW_EMAIL_SUBJECT is a format string: {0} takes the sender's username
                // and {1} the work item title.
                emailSubject = string.Format(CONST_REVIEW_EMAIL_SUBJECT, username, wiTitle);
                emailContent = emailContent.Replace(CONST_REVIEW_EMAIL_FIRST_ROW_TAG, CONST_REVIEW_EMAIL_FIRST_ROW_CONTENT);
            }
            if (!isRemainderEmail)
            {
                // Only non-reminder emails get the rebuilt section. It replaces everything from
                // the work item marker onward, so it must run before the sender block is appended
                // below.
                emailContent = GetEmailContentWithApproverAndReviewers(emailContent, wiTitle, approvers, deleteApprovers, isUpdateReview, reviewers, deletedReviewers);
            }
            // The sender block is appended first and the sender tag is replaced afterwards, so a
            // tag inside the appended block is filled with the username too.
            emailContent = emailContent + CONST_REVIEW_SENDER_NAME;
            emailContent = emailContent.Replace(CONST_REVIEW_SENDER_TAG, username);
            /* End */
            ReviewEmailModel emailModel = new ReviewEmailModel();
            emailModel.EmailSubject = emailSubject;
            emailModel.EmailTo = usersEmailIds;
            emailModel.EmailContent = emailContent;
            DebugLogger.LogEnd("ReviewMngtController", "ReviewEmailContent");
            return emailModel;
        }
        /// <param name="isUpdateReview"> if it update review make isupdate review to true</param>
        /// <returns>type: string</returns>
        private string GetEmailContentWithApproverAndReviewers(string content, string title, List<UserInfo> approvers, List<UserInfo> deleteApprovers, bool isUpdateReview, List<UserInfo> reviewers, List<UserInfo> deletedReviewers)
        {
            // Keeps only the text before the first work item marker and appends a freshly built
            // work item, approver and reviewer section in place of the rest.
            DebugLogger.LogStart("ReviewMngtController", "GetEmailContentWithApproverAndReviewers");
            // The plain marker is checked before the purpose variant, so only one split happens.
            // If neither marker is present, the content is kept whole and the new section is
            // appended to its end.
            if (content != null && content.Contains(CONST_REVIEW_WI_ID_TITLE_CONTENT))
            {
                content = content.Split(new[] { CONST_REVIEW_WI_ID_TITLE_CONTENT }, StringSplitOptions.None)[0];
            }
            else if (content != null && content.Contains(CONST_REVIEW_PURPOSE_WI_ID_TITLE_CONTENT))
            {
                content = content.Split(new[] { CONST_REVIEW_PURPOSE_WI_ID_TITLE_CONTENT }, StringSplitOptions.None)[0];
            }
            // If content is null, C# concatenation treats it as empty, so the result is just the
            // generated section.
            content = content + GetReviewUsersAndWiContent(title, approvers, deleteApprovers, isUpdateReview, reviewers, deletedReviewers);
            DebugLogger.LogEnd("ReviewMngtController", "GetEmailContentWithApproverAndReviewers");
            return content;
        }
        /// <returns>type:string</returns>
        private string GetReviewUsersAndWiContent(string title, List<UserInfo> approvers, List<UserInfo> deleteApprovers, bool isUpdateReview, List<UserInfo> reviewers, List<UserInfo> deletedReviewers)
        {
            // Returns the work item detail block, then the approvers part, then the reviewers
            // part. A part is the empty string when both its current and deleted lists are null or
            // empty.
            DebugLogger.LogStart("ReviewMngtController", "GetReviewUsersAndWiContent");
            string reviewersContent = string.Empty;
            string approversContent = string.Empty;
            // The detail tag is replaced first and the title tag second, so a title tag brought in
            // by the first replacement is filled with the title.
            string emailReviewContent = CONST_REVIEW_WI_DETAIL_CONTENT.Replace(CONST_REVIEW_WI_DETAIL_TAG, CONST_REVIEW_EMAIL_CONTENT_WI_ID_TITLE).Replace(CONST_REVIEW_WI_TITLE_TAG, title);
            if ((approvers != null && approvers.Count > 0) || (deleteApprovers != null && deleteApprovers.Count > 0))
            {
                // The heading is added when either the current or the deleted approvers list has
                // entries. Deleted approvers are listed only for an update review.
                approversContent = CONST_REVIEW_DESC_HEADING_CONTENT_APPROVERS;
                if (approvers != null && approvers.Count > 0)
                {
                    approversContent = approversContent + ReviewUsersEmailContent(approvers, isUpdateReview);
                }
                if (isUpdateReview && deleteApprovers != null && deleteApprovers.Count > 0)
                {
                    approversContent = approversContent + ReviewUsersEmailContent(deleteApprovers, isUpdateReview);
                }
            }
            if ((reviewers != null && reviewers.Count > 0) || (deletedReviewers != null && deletedReviewers.Count > 0))
            {
                // Same rule as for approvers: reviewers are always listed, deleted reviewers only
                // when isUpdateReview is true.
                reviewersContent = CONST_REVIEW_DESC_HEADING_CONTENT_REVIEWERS;
                if (reviewers != null && reviewers.Count > 0)
                {
                    reviewersContent = reviewersContent + ReviewUsersEmailContent(reviewers, isUpdateReview);
                }
                if (isUpdateReview && deletedReviewers != null && deletedReviewers.Count > 0)
                {
                    reviewersContent = reviewersContent + ReviewUsersEmailContent(deletedReviewers, isUpdateReview);
                }
            }
            string content = emailReviewContent + approversContent + reviewersContent;
            DebugLogger.LogEnd("ReviewMngtController", "GetReviewUsersAndWiContent");
            return content;
        }
        /// <summary>
        /// Get Review user email content
        /// </summary>
        /// <param name="userLists"></param>
        /// <param name="isUpdateReview"> if it update review then get user status values(approver or stakeholder)</param>
        /// <returns></returns>
        public string ReviewUsersEmailContent(List<UserInfo> userLists, bool isUpdateReview = false)
        {
            // Appends one copy of CONST_REVIEW_USERS_NAMES_CONTENT per user and fills its tags. It
            // returns the empty string for a null or empty list.
            DebugLogger.LogStart("ReviewMngtController", "ReviewUsersEmailContent");
            string approverContent = string.Empty;
            if (userLists != null && userLists.Count > 0)
            {
                foreach (UserInfo approver in userLists)
                {
                    // Replace runs over the whole accumulated string, so each tag still present,
                    // such as those of the copy just appended, receives this user's values.
                    approverContent = approverContent + CONST_REVIEW_USERS_NAMES_CONTENT;
                    string accountName = approver.Name;
                    approverContent = approverContent.Replace(CONST_REVIEW_USER_NAME_TAG, accountName);
                    approverContent = approverContent.Replace(CONST_REVIEW_USER_ACCOUNT_NAME_TAG, approver.AccountName);
                    if (!string.IsNullOrEmpty(approver.Role))
                    {
                        // With a role, the role tag is filled. Without one, the role style tag is
                        // removed instead.
                        approverContent = approverContent.Replace(CONST_REVIEW_USER_ROLE_TAG, approver.Role);
                    }
                    else
                    {
                        // Only the style tag is removed here; the role tag itself is not replaced
                        // in this branch.
                        approverContent = approverContent.Replace(CONST_REVIEW_USER_ROLE_STYLE_TAG, "");
                    }
                    // Status is shown only for update reviews. Otherwise the status style tag is
                    // removed.
                    if (isUpdateReview)
                    {
                        // For "Existing-No Change" the style tag becomes the literal "([Status])"
                        // before the status tag is replaced. That order lets the status
                        // substitution see text the style replacement just inserted.
                        if (approver.Status == "Existing-No Change")
                        {
                            approverContent = approverContent.Replace(CONST_REVIEW_USER_STATUS_STYLE_TAG, "([Status])");
                        }
                        approverContent = approverContent.Replace(CONST_REVIEW_USER_STATUS_TAG, approver.Status);
                    }
                    else
                    {
                        approverContent = approverContent.Replace(CONST_REVIEW_USER_STATUS_STYLE_TAG, "");
                    }
                }
            }
            DebugLogger.LogEnd("ReviewMngtController", "ReviewUsersEmailContent");
            return approverContent;
        }
        /// <summary>
        /// Prior to request review, set the values like subject,content to review request obj
        /// </summary>
        /// <param name="data"> review request</param>        
        /// <returns>Operation result</returns>
        public OperationResult BeforeRequestReviewSend(string data)
        {
            // Completes the deserialized request on the server and hands it to the review request
            // service as a job.
            DebugLogger.LogDebug("RevieMngt.BeforeRequestReviewSend(): Start");

            OperationResult beforeRequestOpResult = new OperationResult(OperationStatusTypes.Success); //this the common default result being sent to web app                                                                                         
            // The same JSON is read twice: once as RequestReviewSendParam for the preview flag,
            // once as the full ReviewRequest.
            bool isPreviewShown = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestReviewSendParam>(data).IsPreviewShown;
            ReviewRequest reqReviewData = Newtonsoft.Json.JsonConvert.DeserializeObject<ReviewRequest>(data);


            if (reqReviewData == null)
            {
                // A null request still yields a Success operation result. The failure is carried
                // only in the JSON payload (success false, with the sending error message).
                JsonResult jsonResult = Json(new { success = false, emailSend = true, message = CONST_SENDING_REQUEST_ERROR });
                beforeRequestOpResult = new OperationResult(OperationStatusTypes.Success, jsonResult);
            }
            else
            {
                // Will be used in service call for email notification
                reqReviewData.InitiatedBy = new UserInfo();
                // The initiator comes from the logged-in user, not from the client data. Its name
                // is also the sender name in the generated email.
                reqReviewData.InitiatedBy.Name = LoginUserInfo.DisplayName;
                reqReviewData.InitiatedBy.EmailId = LoginUserInfo.EmailAddress;

                // Without a preview, the subject and body are generated here from the request.
                // With a preview, the client's edited body is kept and only HTML-decoded.
                if (!isPreviewShown)
                {
                    ReviewEmailDetails reviewEmailDetails = new ReviewEmailDetails()
                    {
                        Reviewers = reqReviewData.StakeHolders,
                        Approvers = reqReviewData.Approvers,
                        Description = reqReviewData.Description,
                        IsUpdateReview = false,
                        EmailIds = null,
                        Title = reqReviewData.Subject,
                    };
                    ReviewEmailModel reviewEmailModel = ReviewEmailContent(reviewEmailDetails, reqReviewData.InitiatedBy.Name, false);
                    reqReviewData.EmailSubject = reviewEmailModel.EmailSubject;
                    reqReviewData.EmailContent = reviewEmailModel.EmailContent;
                }
                else
                {
                    reqReviewData.EmailContent = WebUtility.HtmlDecode(reqReviewData.EmailContent);
                }

                string reviewUrl = null;
                // A review URL is built only when the body contains the link placeholder.
                // Otherwise reviewUrl stays null and reqReviewData.Url is left unchanged.
                if (reqReviewData.EmailContent.Contains(CONST_REVIEW_LINK))
                {
                    string teamURL = string.Empty;
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso))
                    {
                        if (string.IsNullOrEmpty(reqReviewData.CompleteUrlForVSO))
                        {
                            // The request's own CompleteUrlForVSO takes precedence; the
                            // controller's value is the fallback. Either way the literal
                            // "[reviewId]" token stays in the URL and is not replaced in this
                            // method.
                            reviewUrl = CompleteUrlForVSO + "?reviewId=[reviewId]";
                        }
                        else
                        {
                            reviewUrl = reqReviewData.CompleteUrlForVSO + "?reviewId=[reviewId]";
                        }
                        if (!string.IsNullOrEmpty(TeamGUID))
                        {
                            // Example: TeamGUID "T1" gives "#teamId=T1". It is appended after the
                            // query, so the URL ends in "?reviewId=[reviewId]#teamId=T1".
                            teamURL = string.Format("{0}{1}", "#teamId=", TeamGUID);
                        }
                    }
                    else
                    {
                        // Outside the Vso configuration the link goes to this application's
                        // IgExternalCommand route, with server, collection, project, team and a
                        // literal "[reviewId]" token as query values. teamURL stays empty here, so
                        // the += below adds nothing.
                        reviewUrl = Request.Url.Scheme + "://" + Request.Url.Authority + UIUtility.GetApplicationBaseUrl(Url, "IgExternalCommand") + "?sUrl=" + TfsServerURL + "&cName=" + ProjectCollectionName + "&pName=" + ProjectName + "&tName=" + TeamGUID + "&id=[reviewId]";
                    }

                    reviewUrl += teamURL;

                    // The same URL is put into the body and stored on the request, so both carry
                    // identical text.
                    reqReviewData.EmailContent = reqReviewData.EmailContent.Replace(CONST_REVIEW_LINK, reviewUrl);
                    reqReviewData.Url = reviewUrl;
                }
                // Null stakeholder and approver lists become empty lists, so the serialized job
                // data always contains both lists.
                if (reqReviewData.StakeHolders == null)
                {
                    reqReviewData.StakeHolders = new List<UserInfo>();
                }

                if (reqReviewData.Approvers == null)
                {
                    reqReviewData.Approvers = new List<UserInfo>();
                }
                // The description is HTML-decoded before serialization, as the body was when the
                // email was generated.
                reqReviewData.Description = WebUtility.HtmlDecode(reqReviewData.Description);

                // InProgress with a JobEventResult tells the caller to post the serialized request
                // to the review request service endpoint. EventResult is the JSON encoding of an
                // empty string.
                beforeRequestOpResult = new OperationResult(OperationStatusTypes.InProgress, new JobEventResult()
                {
                    JobUri = "/Services/ReviewManagementService.svc/reviewrequest",
                    JobData = CommonUtility.Serialize(reqReviewData),
                    EventResult = Newtonsoft.Json.JsonConvert.SerializeObject("")
                });
            }
            DebugLogger.LogDebug("RevieMngt.BeforeRequestReviewSend(): End");
            return beforeRequestOpResult;
        }
        /// <summary>
        /// Turns a job result into the JSON response for the client. On success it may also add the
        /// new review to the tree and to the cached review lists. It returns InProgress with
        /// Message "Success" whatever the outcome; success, errors and the tree item are reported
        /// only inside the JSON.
        /// </summary>
        public OperationResult AfrerRequestReviewSend(string data, string clientdata, string resultData)
        {
            DebugLogger.LogDebug("ReviewMngtController.AfrerRequestReviewSend(): Start");
            // clientdata supplies the AddRequestItemInTree flag, and data is the review request
            // whose approvers, stakeholders and initiator are compared below.
            RequestReviewSendParam reqReviewSendParam = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestReviewSendParam>(clientdata);
            var reviewRequestdata = Newtonsoft.Json.JsonConvert.DeserializeObject<ReviewRequest>(data);
            bool addReqitemInTree = reqReviewSendParam.AddRequestItemInTree;
            ReviewRequestResult reqReviewInfo = null;

            try
            {
                // An empty resultData, an unparsable result or an exception leaves reqReviewInfo
                // null. The response then reports failure.
                if (string.IsNullOrEmpty(resultData))
                {
                    DebugLogger.LogDebug("ReviewMngtController.AfrerRequestReviewSend(): resultData is null");
                }
                else
                {
                    JobResultData jbStatus = Newtonsoft.Json.JsonConvert.DeserializeObject<JobResultData>(resultData);

                    if (jbStatus != null)
                    {
                        // A successful job with a result yields the created review's details. A
                        // failed job with a result stores ExceptionDetails in the controller field
                        // mLastExceptionOccured.
                        if (jbStatus.Status == JobStatusTypes.Success && jbStatus.Result != null)
                        {
                            reqReviewInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ReviewRequestResult>(jbStatus.Result);
                        }
                        if (jbStatus.Status == JobStatusTypes.Failed && jbStatus.Result != null)
                        {
                            mLastExceptionOccured = Newtonsoft.Json.JsonConvert.DeserializeObject<ExceptionDetails>(jbStatus.Result);
                        }
                    }
                    else
                    {
                        DebugLogger.LogDebug("ReviewMngtController.AfrerRequestReviewSend(): JobResultData is null");
                    }
                }
            }
            catch (Exception exe)
            {
                // Exceptions from deserializing the job result are logged and not rethrown, so the
                // method still returns a JSON response.
                DebugLogger.LogError(exe);
            }

            string errorMsg = string.Empty;
            ReviewMngtTreeItem reqReviewTreeItem = null;
            bool isReviewRequestSuccessfull = false;
            bool emailSend = false;
            bool isPrevSelectionReset = false;

            // The error message comes from the controller field, so it reflects whatever value the
            // field holds at this point, not only one set in this call.
            if (mLastExceptionOccured != null)
            {
                errorMsg = ExceptionHelper.ReportException(mLastExceptionOccured);
            }

            // For immediate update, add the review item to the tree.
            if (reqReviewInfo != null && reqReviewInfo.ReviewId > 0 && addReqitemInTree)
            {
                float timeZoneOffset = GetTimeZoneOffsetByUtcSetting(null, null);
                bool isShowGMTTimeOffset = GetTimeStampShowSetting();
                string dateTimeFormat = GetDateTimePattern(null);
                string createdDate = reqReviewInfo.CreatedDate;
                string formattedCreatedDate = reqReviewInfo.CreatedDate;
                DateTime contextDate;
                // If CreatedDate does not parse, the raw string is kept as the formatted date.
                // Otherwise it is formatted with the user's pattern, time zone offset and
                // GMT-offset setting.
                if (DateTime.TryParse(createdDate, out contextDate))
                {
                    formattedCreatedDate = CommonUtility.GetFormattedDateTimePattern(contextDate, dateTimeFormat, timeZoneOffset, false, isShowGMTTimeOffset);
                }
                reqReviewInfo.ApproveAsPackage = reviewRequestdata.ApproveAsPackage;

                Guid teamId = Guid.Empty;
                // A TeamGUID that is not a valid GUID gives Guid.Empty for TeamId.
                if (Guid.TryParse(TeamGUID, out teamId))
                    reqReviewInfo.TeamId = teamId;
                else
                    reqReviewInfo.TeamId = Guid.Empty;
                reqReviewInfo.TeamName = TeamName;
                reqReviewTreeItem = new ReviewMngtTreeItem
                {
                    id = reqReviewInfo.ReviewId.ToString(),
                    text = reqReviewInfo.ReviewTitle,
                    currentUserIsApprover = reqReviewInfo.CurrentUserIsApprover,
                    reAuthenticationRequired = reqReviewInfo.ReAuthenticationRequired,
                    PostState = reqReviewInfo.PostState,
                    ChangeState = reqReviewInfo.ChangeState,
                    approveAsPackage = reqReviewInfo.ApproveAsPackage,
                    autoCloseRuleApplied = reqReviewInfo.AutoCloseRuleApplied,
                    reqReviewDescription = reqReviewInfo.Description,
                    createdBy = reqReviewInfo.CreatedBy,
                    createdDate = createdDate,
                    formattedCreatedDate = formattedCreatedDate,
                    dueDate = reviewRequestdata.DueDate,
                    currentUserIsInitiator = true,
                    errorMessage = "",
                    ReviewState = ReviewStates.Openned,
                    RelServerPath = reviewRequestdata.BaselineRelServerPath,
                    AreaPth = reviewRequestdata.AreaPath,
                    StakeHolders = GetStackHolders(reviewRequestdata.StakeHolders),
                    Approvers = GetStackHolders(reviewRequestdata.Approvers),
                    LinkComponentData = reqReviewInfo.LinkComponentData,
                    ExistsInMongo = reqReviewInfo.ExistsInMongo,
                    WorkIremHistoryInProcess = reqReviewInfo.WorkItemHistoryInProcess,
                    Tag = reqReviewInfo.Tag,
                    TeamId = reqReviewInfo.TeamId,
                    TeamName = reqReviewInfo.TeamName

                };

                isReviewRequestSuccessfull = true;
                emailSend = reqReviewInfo.EmailSend;

                // The outer cache key is server URL, "/", collection name. For example, server "S"
                // and collection "C" give "S/C".
                string machineName = TfsServerURL + "/" + ProjectCollectionName;
                Dictionary<string, Dictionary<string, List<ReviewRequestInfo>>> myReqItemsFromALLProjects = MyReviewItemsInfo;
                ReviewRequestInfo newReqReviewInfo = new ReviewRequestInfo()
                {
                    ReviewId = reqReviewInfo.ReviewId,
                    ReviewTitle = reqReviewInfo.ReviewTitle,
                    CurrentUserIsApprover = reqReviewInfo.CurrentUserIsApprover,
                    ReAuthenticationRequired = reqReviewInfo.ReAuthenticationRequired,
                    PostState = reqReviewInfo.PostState,
                    ChangeState = reqReviewInfo.ChangeState,
                    ApproveAsPackage = reqReviewInfo.ApproveAsPackage,
                    AutoCloseRuleApplied = reqReviewInfo.AutoCloseRuleApplied,
                    Description = reqReviewInfo.Description,
                    CreatedBy = reqReviewInfo.CreatedBy,
                    CreatedDate = createdDate,
                    DueDate = reviewRequestdata.DueDate,
                    CurrentUserIsInitiator = true,
                    ReviewState = ReviewStates.Openned,
                    RelServerPath = reqReviewInfo.RelServerPath,
                    AreaPath = reviewRequestdata.AreaPath,
                    Stakeholders = reviewRequestdata.StakeHolders,
                    Approvers = reviewRequestdata.Approvers,
                    LinkComponentData = reviewRequestdata.LinkComponentData,
                    ExistsInMongo = reqReviewInfo.ExistsInMongo,
                    TeamId = reqReviewInfo.TeamId,
                    TeamName = reqReviewInfo.TeamName
                };

                // The initiator counts as an approver when any approver has both the same EmailId
                // and the same Name. Both the tree item and the cached info are flagged.
                if (reviewRequestdata.Approvers.Exists(x => x.EmailId == reviewRequestdata.InitiatedBy.EmailId && x.Name == reviewRequestdata.InitiatedBy.Name))
                {
                    newReqReviewInfo.CurrentUserIsApprover = true;
                    reqReviewTreeItem.currentUserIsApprover = true;
                }

                // If the initiator is a stakeholder or an approver, the review is marked as
                // assigned to them and prevSelectionReset is reported as true to the client.
                if ((reviewRequestdata.StakeHolders.Exists(x => x.EmailId == reviewRequestdata.InitiatedBy.EmailId && x.Name == reviewRequestdata.InitiatedBy.Name) || reviewRequestdata.Approvers.Exists(x => x.EmailId == reviewRequestdata.InitiatedBy.EmailId && x.Name == reviewRequestdata.InitiatedBy.Name)))
                {
                    reqReviewTreeItem.isReviewAssignedToMe = true;
                    newReqReviewInfo.ReviewAssignedToMe = true;
                    isPrevSelectionReset = true;
                }

                // The cache is updated only when both keys already exist; no new entries are
                // created. The inner key is ProjectUri followed by TeamName, or ProjectUri alone
                // when TeamName is empty.
                if (myReqItemsFromALLProjects != null)
                {
                    if (myReqItemsFromALLProjects.ContainsKey(machineName))
                    {
                        if (myReqItemsFromALLProjects[machineName].ContainsKey(this.ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                        {
                            if (myReqItemsFromALLProjects[machineName][this.ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].Count > 0)
                            {
                                // Inserting at index 0 puts the new review first. On an empty
                                // list, Add gives the same one-item result.
                                myReqItemsFromALLProjects[machineName][this.ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].Insert(0, newReqReviewInfo);
                            }
                            else
                            {
                                myReqItemsFromALLProjects[machineName][this.ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].Add(newReqReviewInfo);
                            }
                        }
                    }
                }
                // The same newReqReviewInfo instance is added to this cache under the same key
                // rules, so both caches share one object.
                Dictionary<string, Dictionary<string, List<ReviewRequestInfo>>> assignedReqItemsAllProjects = AssignedToMeItemsInfo;

                if (assignedReqItemsAllProjects != null)
                {
                    if (assignedReqItemsAllProjects.ContainsKey(machineName))
                    {
                        if (assignedReqItemsAllProjects[machineName].ContainsKey(this.ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                        {
                            if (assignedReqItemsAllProjects[machineName][this.ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].Count > 0)
                            {
                                assignedReqItemsAllProjects[machineName][this.ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].Insert(0, newReqReviewInfo);
                            }
                            else
                            {
                                assignedReqItemsAllProjects[machineName][this.ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].Add(newReqReviewInfo);
                            }
                        }
                    }
                }
            }
            // Without tree insertion, a positive ReviewId still counts as success, and the
            // service's EmailSend flag is passed through.
            if (reqReviewInfo != null && reqReviewInfo.ReviewId > 0 && !addReqitemInTree)
            {
                isReviewRequestSuccessfull = true;
                emailSend = reqReviewInfo.EmailSend;
            }

            // errorMessage is empty on success. On failure it holds the reported exception text,
            // or the empty string when no exception was recorded.
            JsonResult jsonResult = Json(new { success = isReviewRequestSuccessfull, emailSend = emailSend, reqReviewTreeItem, prevSelectionReset = isPrevSelectionReset, isErrorOccured = !(isReviewRequestSuccessfull), errorMessage = (isReviewRequestSuccessfull ? string.Empty : errorMsg) });
            OperationResult opResult = new OperationResult(OperationStatusTypes.InProgress, jsonResult);
            opResult.Message = "Success";
            DebugLogger.LogDebug("ReviewMngtController.AfrerRequestReviewSend():review sucess is" + isReviewRequestSuccessfull);
            DebugLogger.LogDebug("ReviewMngtController.AfrerRequestReviewSend(): End");
            return opResult;
        }
        /// <summary>
        /// Method will take list of users and list of approvers as input and will return the users found in both lists
        /// </summary>
        /// <param name="stakeHolders">list of stakeholders</param>
        /// <param name="approvers">list of approvers</param>
        /// <returns>UserInfo list which is duplicate if exists else returns null</returns>
        private List<UserInfo> DuplicateUserList(List<UserInfo> stakeHolders, List<UserInfo> approvers)
        {
            // Matches stakeholders to approvers by Id only. Example: stakeholder Ids [1, 2] and
            // approver Ids [2, 3] give the stakeholder with Id 2.
            DebugLogger.LogDebug("ReviewMngtController.DuplicateUserList(): Start");
            List<UserInfo> Usresult = new List<UserInfo>();
            if (stakeHolders != null && approvers != null)
            {
                Usresult = stakeHolders.Where(x => approvers.Any(y => y.Id == x.Id)).ToList();
                if (Usresult.Count > 0)
                {
                    // Overlapping stakeholders are returned in stakeholder order.
                    return Usresult;
                }
            }
            DebugLogger.LogDebug("ReviewMngtController.DuplicateUserList(): End");
            // A null list on either side, or no overlap, gives null rather than an empty list.
            return null;
        }

        #region Macro Review
        /// <summary>
        /// Reads the URL-encoded JSON form field "reviewMacrodata", deserializes it and sends the
        /// macro review request. It blocks on the task's Result and returns JSON with the boolean
        /// outcome.
        /// </summary>
        public ActionResult ReviewMacroSend()
        {
            DebugLogger.LogDebug("ReviewMngtController.ReviewMacroSend(): Start");
            string reviewMacrodata = Request.Form["reviewMacrodata"];
            ReviewMacroRequest reqReviewMacroData = null;
            // A missing field, or a decode or deserialize error (logged), leaves
            // reqReviewMacroData null. That null is still passed to SendReviewMacroRequest.
            if (!string.IsNullOrEmpty(reviewMacrodata))
            {
                try
                {
                    DebugLogger.LogDebug("decoding data of length:" + reviewMacrodata.Length.ToString());
                    reviewMacrodata = HttpUtility.UrlDecode(reviewMacrodata);
                    reqReviewMacroData = Newtonsoft.Json.JsonConvert.DeserializeObject<ReviewMacroRequest>(reviewMacrodata);
                }
                catch (Exception exe)
                {
                    DebugLogger.LogDebug("error occured while decoding data of length:" + reviewMacrodata.Length.ToString());
                    DebugLogger.LogError(exe);
                }
            }

            // .Result waits synchronously for the send to finish before the response is built.
            bool result = SendReviewMacroRequest(reqReviewMacroData).Result;
            DebugLogger.LogDebug("ReviewMngtController.ReviewMacroSend(): End");
            return Json(new { success = result });
        }

        #endregion
    }
}
