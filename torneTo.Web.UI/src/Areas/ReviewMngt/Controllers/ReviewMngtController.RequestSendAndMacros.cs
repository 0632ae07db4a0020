using torneTo.Web.Common;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Helpers;
using torneTo.Web.UI.Models.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, IVersionable
    {
        /// <summary>
        /// Returns JSON with a success flag, the email flag, the new tree node (or null), whether
        /// the review is assigned to the caller, and an error message. The addHyperlinkInWorkItem
        /// argument is replaced by an app setting further down. addRequestItemInTree decides
        /// whether the tree node is built and the caches are updated. setUpdateIdForLiveWorkItems
        /// is passed straight to SendReviewRequest.
        /// </summary>
        public ActionResult ReviewRequestSend(bool isPreviewShown, bool addHyperlinkInWorkItem, bool addRequestItemInTree, bool setUpdateIdForLiveWorkItems = false)
        {
            DebugLogger.LogDebug("ReviewMngtController.ReviewRequestSend(): Start");
            // The form field holds URL-encoded JSON for a ReviewRequest.
            var ReviewRequestdata = Request.Form["reviewRequestdata"];

            ReviewRequest reviewRequestdata = null;

            if (!string.IsNullOrEmpty(ReviewRequestdata))
            {
                try
                {
                    DebugLogger.LogDebug("decoding data of length:" + ReviewRequestdata.Length);
                    // A decode or deserialization failure is only logged. reviewRequestdata then
                    // stays null, which leads to the generic error response below.
                    ReviewRequestdata = HttpUtility.UrlDecode(ReviewRequestdata);
                    reviewRequestdata = JsonConvert.DeserializeObject<ReviewRequest>(ReviewRequestdata);
                }
                catch (Exception excp)
                {
                    DebugLogger.LogDebug("error occured while decoding data of length:" + ReviewRequestdata.Length);
                    DebugLogger.LogError(excp);
                }
            }

            if (reviewRequestdata != null)
            {
                // BaselineRelServerPath is URL-decoded once more, separately from the whole
                // payload.
                reviewRequestdata.BaselineRelServerPath = HttpUtility.UrlDecode(reviewRequestdata.BaselineRelServerPath);
            }

            ReviewRequestResult reviewItemResponse = null;

            var emailSendResult = string.Empty;
            ReviewMngtBrowsePageTreeItem reviewResponseData = null;
            var reviewRequestSend = false;
            var emailSend = false;
            var assignedToMe = false;

            var duplicateUsers = new List<UserInfo>();

            if (reviewRequestdata == null)
            {
                // A missing or unreadable payload returns failure with the constant error text,
                // and emailSend is reported as true in this response.
                return Json(new { reviewRequestSend = reviewRequestSend, emailSend = true, errorMessage = CONST_SENDING_REQUEST_ERROR });
            }

            // A null return means no user appears in both lists. Any non-null list, even an empty
            // one, stops the request. For example, duplicates named "Ann" and "Bob" give "Ann,
            // Bob" followed by CONST_DUPLICATE_USER formatted with "create".
            duplicateUsers = DuplicateUserList(reviewRequestdata.StakeHolders, reviewRequestdata.Approvers);

            if (duplicateUsers != null)
            {

                var duplicateUsersString = string.Join(", ", duplicateUsers.Select(x => x.Name).ToArray());
                var endText = string.Format(CONST_DUPLICATE_USER, "create");
                return Json(new { reviewRequestSend = reviewRequestSend, emailSend = true, errorMessage = duplicateUsersString + endText });
            }

            // The initiator always comes from the logged-in user and replaces any initiator the
            // client sent.
            reviewRequestdata.InitiatedBy = new UserInfo();

            reviewRequestdata.InitiatedBy.Name = LoginUserInfo.DisplayName;
            reviewRequestdata.InitiatedBy.EmailId = LoginUserInfo.EmailAddress;

            var emailDetails = new ReviewEmailDetails
            {
                Reviewers = reviewRequestdata.StakeHolders,
                Approvers = reviewRequestdata.Approvers,
                Description = reviewRequestdata.Description,
                IsUpdateReview = false,
                EmailIds = null,
                Title = reviewRequestdata.Subject
            };

            // Email content is built from the original description, before Description is replaced
            // further down.
            var reviewEmailContent = ReviewEmailContent(emailDetails, reviewRequestdata.InitiatedBy.Name, false);

            reviewRequestdata.EmailContent = reviewEmailContent.EmailContent;
            // When a preview was shown, the subject the client sent is kept instead of the
            // generated one.
            if (!isPreviewShown)
            {
                reviewRequestdata.EmailSubject = reviewEmailContent.EmailSubject;
            }

            string reviewUrl = null;

            // A URL is built only when the generated content contains the link placeholder.
            // Otherwise reviewUrl stays null and is passed to SendReviewRequest as null.
            if (reviewRequestdata.EmailContent.Contains(CONST_REVIEW_LINK))
            {
                var reviewUrlTeamConnector = string.Empty;

                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso))
                {
                    // The client's base URL is used only when it is an absolute http/https URL
                    // whose authority matches a configured server. Otherwise the configured
                    // CompleteUrlForVSO is used. The literal "[reviewId]" token is left in the
                    // string.
                    if (string.IsNullOrEmpty(reviewRequestdata.CompleteUrlForVSO) || !IsKnownReviewBaseUrl(reviewRequestdata.CompleteUrlForVSO))
                    {
                        reviewUrl = CompleteUrlForVSO + "?reviewId=[reviewId]";
                    }
                    else
                    {
                        reviewUrl = reviewRequestdata.CompleteUrlForVSO + "?reviewId=[reviewId]";
                    }

                    if (!string.IsNullOrEmpty(TeamGUID))
                    {
                        // The "#teamId=<guid>" fragment goes after the query string, and only in
                        // the Vso branch.
                        reviewUrlTeamConnector = string.Format("{0}{1}", "#teamId=", TeamGUID);
                    }
                }
                else
                {
                    // Outside Vso mode, the link points back to this application's
                    // IgExternalCommand path on the current request's scheme and host. Server,
                    // collection, project and team are carried as query values, and the id is the
                    // "[reviewId]" token.
                    reviewUrl = Request.Url.Scheme + "://" + Request.Url.Authority + UIUtility.GetApplicationBaseUrl(Url, "IgExternalCommand") + "?sUrl=" + TfsServerURL + "&cName=" + ProjectCollectionName + "&pName=" + ProjectName + "&tName=" + TeamGUID + "&id=[reviewId]";
                }

                // In the non-Vso branch the connector is still empty, so nothing is appended.
                reviewUrl += reviewUrlTeamConnector;

                reviewRequestdata.EmailContent = reviewRequestdata.EmailContent.Replace(CONST_REVIEW_LINK, reviewUrl);
                reviewRequestdata.Url = reviewUrl;
            }

            // Null lists become empty lists so the Exists checks and cache entries below never see
            // null.
            if (reviewRequestdata.StakeHolders == null)
            {
                reviewRequestdata.StakeHolders = new List<UserInfo>();
            }

            if (reviewRequestdata.Approvers == null)
            {
                reviewRequestdata.Approvers = new List<UserInfo>();
            }

            // Each non-null role is sanitized in place. Null entries and null roles are skipped.
            foreach (var reviewStakeHolder in reviewRequestdata.StakeHolders ?? Enumerable.Empty<UserInfo>())
            {
                if (reviewStakeHolder != null)
                {
                    if (reviewStakeHolder.Role != null)
                    {
                        reviewStakeHolder.Role = SecurityHelper.SanitizeInput(reviewStakeHolder.Role);
                    }
                }
            }

            foreach (var reviewStakeHolder in reviewRequestdata.Approvers ?? Enumerable.Empty<UserInfo>())
            {
                if (reviewStakeHolder != null)
                {
                    if (reviewStakeHolder.Role != null)
                    {
                        reviewStakeHolder.Role = SecurityHelper.SanitizeInput(reviewStakeHolder.Role);
                    }
                }
            }

            foreach (ReviewItemInfo fwi in reviewRequestdata.ReviewItems)
            {
                // Decoding first means an already-encoded title is not encoded twice. For example,
                // "&amp;" becomes "&", is sanitized, and comes back as "&amp;", not "&amp;amp;".
                fwi.ItemTitle = HttpUtility.HtmlEncode(SecurityHelper.SanitizeInput(HttpUtility.HtmlDecode(fwi.ItemTitle)));
            }

            // The tag is sanitized like the titles, but without the HTML decode and encode step.
            reviewRequestdata.Tag = SecurityHelper.SanitizeInput(reviewRequestdata.Tag);

            // The due date is kept exactly as the client sent it and used unformatted in the tree
            // node and cache entries.
            var formattedDueDate = reviewRequestdata.DueDate;

            // The parameter value is overwritten here. A missing or non-boolean setting makes
            // TryParse set it to false.
            bool.TryParse(ConfigurationManager.AppSettings["Review.AddHyperLinkInWorkItem"], out addHyperlinkInWorkItem);

            // Description is replaced by a purpose text built from approvers, stakeholders,
            // description and subject. The email content was built earlier, so it keeps the
            // original description.
            reviewRequestdata.Description = GetReviewPurposeDetail(reviewRequestdata.Approvers, null, false, reviewRequestdata.StakeHolders, null, reviewRequestdata.Description, reviewRequestdata.Subject);

            // The task is waited on synchronously through Result. A null task gives a null
            // response, and the request is then reported as not sent.
            reviewItemResponse = SendReviewRequest(reviewRequestdata, reviewUrl, addHyperlinkInWorkItem, setUpdateIdForLiveWorkItems)?.Result;

            // The reported exception text is returned only when reviewRequestSend ends up false.
            if (mLastExceptionOccured != null)
            {
                emailSendResult = ExceptionHelper.ReportException(mLastExceptionOccured);
            }

            // This uses the non-short-circuit &. With two bools both sides are evaluated and the
            // result is the same as &&. The block runs only when there is a response and a tree
            // item was asked for.
            if (reviewItemResponse != null & addRequestItemInTree)
            {
                var dateTimePattern = GetDateTimePattern();
                var timeOffset = GetTimeZoneOffsetByUtcSetting();
                var showAsFullDateTime = GetTimeStampShowSetting();

                // cDate keeps the raw server string. createdDate becomes the display-formatted
                // value only when cDate parses under the current culture, and otherwise stays raw.
                var cDate = reviewItemResponse.CreatedDate;
                var createdDate = reviewItemResponse.CreatedDate;
                DateTime dateValue;
                if (DateTime.TryParse(cDate, out dateValue))
                {
                    createdDate = CommonUtility.GetFormattedDateTimePattern(dateValue, dateTimePattern, timeOffset, isTimeStampShow: showAsFullDateTime);
                }

                reviewItemResponse.ApproveAsPackage = reviewRequestdata.ApproveAsPackage;

                Guid teamGuid;
                // A TeamGUID that does not parse as a Guid gives Guid.Empty.
                if (Guid.TryParse(TeamGUID, out teamGuid))
                {
                    reviewItemResponse.TeamId = teamGuid;
                }
                else
                {
                    reviewItemResponse.TeamId = Guid.Empty;
                }

                reviewItemResponse.TeamName = TeamName;

                reviewResponseData = new ReviewMngtBrowsePageTreeItem
                {
                    id = reviewItemResponse.ReviewId.ToString(),
                    text = reviewItemResponse.ReviewTitle,
                    currentUserIsApprover = reviewItemResponse.CurrentUserIsApprover,
                    reAuthenticationRequired = reviewItemResponse.ReAuthenticationRequired,
                    PostState = reviewItemResponse.PostState,
                    ChangeState = reviewItemResponse.ChangeState,
                    approveAsPackage = reviewItemResponse.ApproveAsPackage,
                    autoCloseRuleApplied = reviewItemResponse.AutoCloseRuleApplied,
                    reqReviewDescription = reviewItemResponse.Description,
                    createdBy = reviewItemResponse.CreatedBy,
                    formattedCreatedDate = createdDate,
                    createdDate = cDate,
                    dueDate = formattedDueDate,
                    currentUserIsInitiator = true,
                    errorMessage = "",
                    ReviewState = ReviewStates.Draft,
                };

                reviewRequestSend = true;

                emailSend = reviewItemResponse.EmailSend;

                // The node is placed under the active-requests folder of the requested-reviews
                // tree, keyed by the review title.
                reviewResponseData.RelServerPath = "/My Requested Reviews/Active Requests/" + reviewItemResponse.ReviewTitle;

                reviewResponseData.AreaPath = reviewRequestdata.AreaPath;
                reviewResponseData.StakeHolders = GetStackHolders(reviewRequestdata.StakeHolders);

                reviewResponseData.Approvers = GetStackHolders(reviewRequestdata.Approvers);

                reviewResponseData.LinkComponentData = reviewItemResponse.LinkComponentData;
                reviewResponseData.ExistsInMongo = reviewItemResponse.ExistsInMongo;
                reviewResponseData.Tag = reviewItemResponse.Tag;

                reviewResponseData.TeamId = reviewItemResponse.TeamId;

                reviewResponseData.spriteCssClass = "rvm-review-default-icon-pos";

                reviewResponseData.TeamName = reviewItemResponse.TeamName;

                reviewResponseData.InitiatorEmailId = reviewItemResponse.InitiatorEmailId;

                reviewResponseData.InitiatorUserInfo = reviewItemResponse.InitiatorUserInfo;

                reviewResponseData.CreatedOn = reviewItemResponse.CreatedOn;

                reviewResponseData.AuditReportsAttachedStatus = reviewItemResponse.AuditReportsAttachedStatus;

                reviewResponseData.AutoClosed = reviewItemResponse.AutoClosed;

                reviewResponseData.CurrentUserRespondAll = reviewItemResponse.CurrentUserRespondedAll;

                reviewResponseData.IsFolder = false;

                reviewResponseData.WorkIremHistoryInProcess = reviewItemResponse.WorkItemHistoryInProcess;

                reviewResponseData.hasChildren = false;

                reviewResponseData.BaselineRelServerPath = reviewItemResponse.RelServerPath;

                reviewResponseData.Name = reviewItemResponse.ReviewTitle;

                reviewResponseData.CreatedBy = reviewItemResponse.InitiatorEmailId;

                // InitiatorUserInfo and LastModifiedBy are read without null checks, so the
                // response is expected to carry both.
                reviewResponseData.CreatedByName = reviewItemResponse.InitiatorUserInfo.DisplayName;

                reviewResponseData.CreatedDate = cDate;

                reviewResponseData.ModifiedBy = reviewItemResponse.LastModifiedBy.AccountName;

                reviewResponseData.ModifiedByName = reviewItemResponse.LastModifiedBy.DisplayName;

                reviewResponseData.ModifiedDate = reviewItemResponse.LastModifiedDate;

                reviewResponseData.ReviewId = reviewItemResponse.ReviewId.ToString();

                reviewResponseData.ReviewFileToolTip = setReviewFileToolTip("rvm-review-default-icon-pos", reviewItemResponse.ReviewTitle);

                reviewResponseData.MyRequestedReviews = true;
                reviewResponseData.OtherReviews = false;

                // Update review item in cache
                var serverUri = TfsServerURL + "/" + ProjectCollectionName;

                var myReviewRequestItemsInfo = MyReviewItemsInfo;

                // This object is the cache entry. The same instance may go into both the requested
                // and the assigned-to-me caches, so a later change to one shows in both.
                var reviewItemInfo = new ReviewRequestInfo
                {
                    ReviewId = reviewItemResponse.ReviewId,
                    ReviewTitle = reviewItemResponse.ReviewTitle,
                    CurrentUserIsApprover = reviewItemResponse.CurrentUserIsApprover,
                    ReAuthenticationRequired = reviewItemResponse.ReAuthenticationRequired,
                    PostState = reviewItemResponse.PostState,
                    ChangeState = reviewItemResponse.ChangeState,
                    ApproveAsPackage = reviewItemResponse.ApproveAsPackage,
                    AutoCloseRuleApplied = reviewItemResponse.AutoCloseRuleApplied,
                    Description = reviewItemResponse.Description,
                    CreatedBy = reviewItemResponse.CreatedBy,
                    CreatedDate = cDate,
                    DueDate = formattedDueDate,
                    CurrentUserIsInitiator = true,
                    ReviewState = ReviewStates.Draft,
                    RelServerPath = reviewItemResponse.RelServerPath,
                    AreaPath = reviewRequestdata.AreaPath,
                    Stakeholders = reviewRequestdata.StakeHolders,
                    Approvers = reviewRequestdata.Approvers,
                    LinkComponentData = reviewItemResponse.LinkComponentData,
                    ExistsInMongo = reviewItemResponse.ExistsInMongo,
                    Tag = reviewItemResponse.Tag,
                    TeamId = reviewItemResponse.TeamId,
                    TeamName = reviewItemResponse.TeamName,
                    InitiatorEmailId = reviewItemResponse.InitiatorEmailId,
                    InitiatorUserInfo = reviewItemResponse.InitiatorUserInfo,
                    LastModifiedBy = reviewItemResponse.LastModifiedBy,
                    LastModifiedDate = reviewItemResponse.LastModifiedDate,
                    CreatedOn = reviewItemResponse.CreatedOn
                };

                // This single-item list mirrors the cache entry without LinkComponentData and Tag,
                // and receives the same approver and assigned flags below.
                var initiateDetails = new List<ReviewRequestInfo>
                {
                    new ReviewRequestInfo
                    {
                        ReviewId = reviewItemResponse.ReviewId,
                        ReviewTitle = reviewItemResponse.ReviewTitle,
                        CurrentUserIsApprover = reviewItemResponse.CurrentUserIsApprover,
                        ReAuthenticationRequired = reviewItemResponse.ReAuthenticationRequired,
                        ApproveAsPackage = reviewItemResponse.ApproveAsPackage,
                        AutoCloseRuleApplied = reviewItemResponse.AutoCloseRuleApplied,
                        PostState = reviewItemResponse.PostState,
                        ChangeState = reviewItemResponse.ChangeState,
                        Description = reviewItemResponse.Description,
                        CreatedBy = reviewItemResponse.CreatedBy,
                        CreatedDate = cDate,
                        DueDate = formattedDueDate,
                        CurrentUserIsInitiator = true,
                        ReviewState = ReviewStates.Draft,
                        RelServerPath = reviewItemResponse.RelServerPath,
                        AreaPath = reviewRequestdata.AreaPath,
                        Stakeholders = reviewRequestdata.StakeHolders,
                        Approvers = reviewRequestdata.Approvers,
                        ExistsInMongo = reviewItemResponse.ExistsInMongo,
                        TeamId = reviewItemResponse.TeamId,
                        TeamName = reviewItemResponse.TeamName,
                        InitiatorEmailId = reviewItemResponse.InitiatorEmailId,
                        InitiatorUserInfo = reviewItemResponse.InitiatorUserInfo,
                        LastModifiedBy = reviewItemResponse.LastModifiedBy,
                        LastModifiedDate = reviewItemResponse.LastModifiedDate,
                        CreatedOn = reviewItemResponse.CreatedOn,
                    }
                };

                // The initiator counts as an approver only when both email and name exactly match
                // one approver entry (ordinal, case-sensitive string equality).
                if (reviewRequestdata.Approvers.Exists(x => x.EmailId == reviewRequestdata.InitiatedBy.EmailId && x.Name == reviewRequestdata.InitiatedBy.Name))
                {
                    reviewItemInfo.CurrentUserIsApprover = true;
                    reviewResponseData.currentUserIsApprover = true;
                    initiateDetails[0].CurrentUserIsApprover = true;
                }

                // The review is "assigned to me" when the initiator matches by email and name in
                // either the stakeholder or the approver list.
                if (reviewRequestdata.StakeHolders.Exists(x => x.EmailId == reviewRequestdata.InitiatedBy.EmailId && x.Name == reviewRequestdata.InitiatedBy.Name) || reviewRequestdata.Approvers.Exists(x => x.EmailId == reviewRequestdata.InitiatedBy.EmailId && x.Name == reviewRequestdata.InitiatedBy.Name))
                {
                    reviewResponseData.isReviewAssignedToMe = true;
                    reviewItemInfo.ReviewAssignedToMe = true;
                    initiateDetails[0].ReviewAssignedToMe = true;
                    assignedToMe = true;
                }

                // The cache is changed only when both the server key and the project/team key
                // already exist. Otherwise the new review is not added here. Either branch leaves
                // the new review at index 0, because Insert(0) and Add on an empty list give the
                // same position.
                if (myReviewRequestItemsInfo != null && myReviewRequestItemsInfo.ContainsKey(serverUri))
                {
                    if (myReviewRequestItemsInfo[serverUri].ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                    {
                        if (myReviewRequestItemsInfo[serverUri][ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].Count > 0)
                        {
                            myReviewRequestItemsInfo[serverUri][ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].Insert(0, reviewItemInfo);
                        }
                        else
                        {
                            myReviewRequestItemsInfo[serverUri][ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].Add(reviewItemInfo);
                        }
                    }
                }

                // The assigned-to-me cache follows the same key rule as the requested cache and
                // receives the same entry object.
                if (reviewItemInfo.ReviewAssignedToMe)
                {
                    var reviewAssignedToMeItemsInfo = AssignedToMeItemsInfo;
                    if (reviewAssignedToMeItemsInfo != null && reviewAssignedToMeItemsInfo.ContainsKey(serverUri))
                    {
                        if (reviewAssignedToMeItemsInfo[serverUri].ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                        {
                            if (reviewAssignedToMeItemsInfo[serverUri][ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].Count > 0)
                            {
                                reviewAssignedToMeItemsInfo[serverUri][ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].Insert(0, reviewItemInfo);
                            }
                            else
                            {
                                reviewAssignedToMeItemsInfo[serverUri][ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)].Add(reviewItemInfo);
                            }
                        }
                    }
                }

                // A profile image URL is built only when a modifying account name exists. The
                // display name is passed through GetValidUserAccountName as the account name.
                if (!string.IsNullOrEmpty(reviewResponseData.ModifiedBy))
                {
                    reviewResponseData.ModifiedUserImageUrl = Url.Action("GetTfsUserProfileImage", "Base", new { memberId = string.Empty, accountName = UIUtility.GetValidUserAccountName(reviewResponseData.ModifiedByName), uiUiGuid = GetCurrentUiGuid(true) });
                }
                else
                {
                    reviewResponseData.ModifiedUserImageUrl = null;
                }

                DateTime result;

                // ModifiedDate is reformatted only when it parses under the invariant culture,
                // unlike the created date, which uses the current culture. A value that does not
                // parse is returned unchanged.
                if (DateTime.TryParse(reviewResponseData.ModifiedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    reviewResponseData.ModifiedDate = CommonUtility.GetFormattedDateTimePattern(result, dateTimePattern, timeOffset, isTimeStampShow: showAsFullDateTime);
                }
            }

            // Without a tree item, a non-null response still counts as sent, and the email flag is
            // taken from it.
            if (reviewItemResponse != null && addRequestItemInTree == false)
            {
                reviewRequestSend = true;
                emailSend = reviewItemResponse.EmailSend;
            }

            DebugLogger.LogDebug("ReviewMngtController.ReviewRequestSend(): End");
            // multiSelelect is always the opposite of reviewRequestSend. errorMessage is empty on
            // success, and otherwise holds the reported exception text, which may be empty.
            return Json(new { reviewRequestSend = reviewRequestSend, emailSend = emailSend, reviewResponseData, assignedToMe = assignedToMe, multiSelelect = !reviewRequestSend, errorMessage = reviewRequestSend ? "" : emailSendResult });
        }

        private bool IsKnownReviewBaseUrl(string url)
        {
            Uri candidate;
            if (!Uri.TryCreate(url, UriKind.Absolute, out candidate) || (candidate.Scheme != Uri.UriSchemeHttp && candidate.Scheme != Uri.UriSchemeHttps))
            {
                return false;
            }

            foreach (var known in new[] { CompleteUrlForVSO, TfsServerURL })
            {
                Uri knownUri;
                if (Uri.TryCreate(known, UriKind.Absolute, out knownUri) && string.Equals(knownUri.Authority, candidate.Authority, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fetches every macro for the collection from the configured service. On any failure it
        /// logs and returns null. On an error response it stores the service's ExceptionDetails in
        /// mLastExceptionOccured.
        /// </summary>
        private async Task<ReviewMacroResult> GetAllReviewMacros(String collectionId)
        {
            DebugLogger.LogDebug("ReviewMngt.GetAllReviewMacros(): Start");

            ReviewMacroResult result = null;
            try
            {
                // A missing setting makes the Uri constructor throw. That exception is caught
                // below, and the method returns null.
                var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);

                    client.DefaultRequestHeaders.Accept.Clear();

                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    // The service identifies the caller and the collection through the tokenkey
                    // and collectionId request headers.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    client.DefaultRequestHeaders.Add("collectionId", collectionId.ToString());

                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The full URL is built from the setting string itself rather than relative to
                    // BaseAddress, so the setting must not end with a slash to avoid a double
                    // slash.
                    var serviceUrl = serviceAddress + "/Services/ReviewManagementService.svc/reviews/getallreviewmacroinfo";

                    // GetAsync is blocked on with Result inside this async method. A transport
                    // failure surfaces as an AggregateException and is handled by the first catch.
                    HttpResponseMessage response = client.GetAsync(serviceUrl).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        result = await response.Content.ReadAsAsync<ReviewMacroResult>();
                        if (result == null)
                            response.EnsureSuccessStatusCode();
                    }
                    else
                    {
                        // When the error body holds no ExceptionDetails, EnsureSuccessStatusCode
                        // throws on the failed status. The catch below logs that, and null is
                        // returned.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        else
                            response.EnsureSuccessStatusCode();
                    }
                }
            }
            catch (AggregateException ae)
            {
                // The AggregateException from Result is unwrapped to its inner exception so the
                // log shows the real cause.
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception exc)
            {
                DebugLogger.LogError(exc);
            }
            DebugLogger.LogDebug("ReviewMngt.GetAllReviewMacros(): End");
            return result;
        }

        /// <summary>
        /// Turns a day-offset string into a formatted local date. Null or empty means 0, so ""
        /// gives today and "5" gives the date five days after DateTime.Now, formatted with the
        /// user's date pattern and a zero offset. Non-numeric text makes int.Parse throw to the
        /// caller.
        /// </summary>
        private string AddDaysInDate(string daysToAdd)
        {
            DebugLogger.LogStart("ReviewMngtController", "AddDaysInDate");

            var datePattern = GetDatePattern();

            var daysCount = string.IsNullOrEmpty(daysToAdd) ? 0 : int.Parse(daysToAdd);

            var formattedDate = CommonUtility.GetFormattedDateTimePattern(DateTime.Now.AddDays(daysCount), datePattern, 0d, false, false);

            DebugLogger.LogEnd("ReviewMngtController", "AddDaysInDate");

            return formattedDate;
        }

        /// <summary>
        /// Returns the macros with due dates made concrete and user lists filtered to known
        /// stakeholders. Any exception is logged, and whatever macroResult holds at that point is
        /// returned.
        /// </summary>
        public ActionResult GetAllReviewMacros()
        {
            DebugLogger.LogStart(GetType().Name, GetCurrentMethod());

            var macroResult = new ReviewMacroResult();

            try
            {
                var collectionName = ProjectCollectionName;
                var collectionId = ProjectCollectionId;

                // A null service result falls back to the empty ReviewMacroResult created above.
                macroResult = GetAllReviewMacros(ProjectCollectionId).Result ?? macroResult;

                // The known stakeholder list is fetched synchronously and used as the filter for
                // every macro below.
                var stakeHolders = GetStakeHoldersInfoCore().Result;

                if (macroResult.ReviewMacroData.Count > 0)
                {
                    // DefaultDueDateValue changes from a day count to a formatted date string in
                    // place. If one value fails to parse, the exception stops the loop, and later
                    // macros keep their raw counts.
                    macroResult.ReviewMacroData.ForEach(macroData => macroData.DefaultDueDateValue = AddDaysInDate(macroData.DefaultDueDateValue));

                    foreach (var reviewMacro in macroResult.ReviewMacroData)
                    {
                        if (reviewMacro.Approvers.Count > 0)
                        {
                            // Only approvers whose Id appears in the stakeholder list are kept. An
                            // empty list is left as it is.
                            reviewMacro.Approvers = reviewMacro.Approvers.Where(user => stakeHolders.Any(stakeHolder => stakeHolder.Id == user.Id)).ToList();
                        }

                        if (reviewMacro.StakeHolders.Count > 0)
                        {
                            reviewMacro.StakeHolders = reviewMacro.StakeHolders.Where(user => stakeHolders.Any(stakeHolder => stakeHolder.Id == user.Id)).ToList();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                DebugLogger.LogError(exp);
            }

            DebugLogger.LogEnd(GetType().Name, GetCurrentMethod());

            // AllowGet lets this JSON be returned to GET requests. success reports the service's
            // own flag, not whether this action raised an exception.
            return Json(new { success = macroResult.IsSuccess, macros = macroResult.ReviewMacroData }, JsonRequestBehavior.AllowGet);
        }
    }
}
