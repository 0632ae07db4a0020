/*
 * Closes, cancels and sends reminders for reviews by calling the review management service at the
 * "ServiceAddress" app setting, with the user's TokenKey in a "tokenkey" header. It also loads the
 * "my reviews", "my expired reviews" and "assigned to me" lists and builds the e-mail reported
 * after invalid re-authentication attempts. The service calls share mLastExceptionOccured: they
 * store the service's error details there, and the actions read it afterwards to build their error
 * messages. CloseReviewIfExpired writes a closed review back into both the
 * MyReviewRequestInfoCollection and AssignToMeReviewRequestInfoCollection lists, so the UI sees
 * the new state without reloading. Each list loader takes the list held in its property unless a
 * refresh is forced, or else the result of a finished background job cached in Redis under
 * TokenKey, or else a direct fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Mvc;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Utilities;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController,
                                        IWIManagment,
                                        ICountableComponent,
                                        ISearchableComponent,
                                        IJobManagement,
                                        ISmartReportGenerator,
                                        IBaselineComponent,
                                        IVersionable
    {
        #region << Close, cancel and remind >>

        /// <summary>
        /// Returns the options partial view with no model.
        /// </summary>
        public ActionResult CreateBaselineFromReviewOptions()
        {
            return PartialView("CreateBaselineFromReviewOptions");
        }

        /// <summary>
        /// Change Review State.
        /// </summary>
        /// <param name="reqWorkItemId"></param>
        /// <returns></returns>
        public ActionResult CloseReviewIfExpired(int reqWorkItemId)
        {
            DebugLogger.LogDebug("ReviewMngtController.CloseReviewIfExpired(): Start");
            string reportException = "";
            // The result starts as ReportingReviewFailed, so the response reports failure unless
            // the review is found and is either already closed or closed here. This covers an id
            // of zero or less, an id not in the list, and an open review without the auto-close
            // rule.
            ChangeReviewStateInfo changeReviewResult = new ChangeReviewStateInfo() { StatusCode = WAStatusCode.ReportingReviewFailed };
            bool isChangeReviewStateSuccess = false;
            string cssClass = "";

            List<ReviewRequestInfo> requestReviewItemsInfo = MyReviewRequestInfoCollection;
            if (reqWorkItemId > 0)
            {
                for (int i = 0; i < requestReviewItemsInfo.Count; i++)
                {
                    ReviewRequestInfo reviewRequestInfo = requestReviewItemsInfo[i];
                    if (reviewRequestInfo != null && reviewRequestInfo.ReviewId == reqWorkItemId)
                    {
                        // A review already closed counts as success without calling the service,
                        // and its CSS class comes from the stored close status.
                        if (reviewRequestInfo.ReviewState == ReviewStates.Closed)
                        {
                            isChangeReviewStateSuccess = true;
                            changeReviewResult.StatusCode = WAStatusCode.NoError;
                            var closeReviewStatus = reviewRequestInfo.CloseReviewStatus;
                            cssClass = GetClosedReviewCssClass(closeReviewStatus);
                        }
                        else
                        {
                            // Only reviews flagged with the auto-close rule are closed here. Any
                            // other open review keeps the failed status and gets the fallback
                            // error message.
                            if (reviewRequestInfo.AutoCloseRuleApplied)
                            {
                                // Waits on the service call through .Result, which gives either
                                // the service's ChangeReviewStateInfo or a ReportingReviewFailed
                                // default.
                                changeReviewResult = CloseReviewTask(reqWorkItemId, reviewRequestInfo.DueDate).Result;
                                if (changeReviewResult.StatusCode == WAStatusCode.NoError)
                                {
                                    cssClass = GetClosedReviewCssClass(changeReviewResult.CloseReviewStatus);
                                    isChangeReviewStateSuccess = true;
                                    // Updates the cached entry and assigns the list back through
                                    // the property, so the stored list reflects the closed state
                                    // and the new audit report status.
                                    reviewRequestInfo.ReviewState = ReviewStates.Closed;
                                    reviewRequestInfo.CloseReviewStatus = changeReviewResult.CloseReviewStatus;
                                    reviewRequestInfo.AuditReportsAttachedStatus = changeReviewResult.AuditReportsAttachedStatus;
                                    requestReviewItemsInfo[i] = reviewRequestInfo;
                                    MyReviewRequestInfoCollection = requestReviewItemsInfo;
                                    List<ReviewRequestInfo> assignedToMeRequestReviewItemsInfo = AssignToMeReviewRequestInfoCollection;
                                    // The same review can also appear in the assigned-to-me list.
                                    // Only its first match there is updated, and a null list is
                                    // skipped by the loop condition.
                                    for (int j = 0; assignedToMeRequestReviewItemsInfo != null && j < assignedToMeRequestReviewItemsInfo.Count; j++)
                                    {
                                        ReviewRequestInfo assignreqinfo = assignedToMeRequestReviewItemsInfo[j];
                                        if (assignreqinfo != null && assignreqinfo.ReviewId == reqWorkItemId)
                                        {
                                            assignreqinfo.ReviewState = ReviewStates.Closed;
                                            assignreqinfo.CloseReviewStatus = changeReviewResult.CloseReviewStatus;
                                            assignreqinfo.AuditReportsAttachedStatus = changeReviewResult.AuditReportsAttachedStatus;
                                            assignedToMeRequestReviewItemsInfo[j] = assignreqinfo;
                                            AssignToMeReviewRequestInfoCollection = assignedToMeRequestReviewItemsInfo;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // Stops at the first entry with a matching id, so any later duplicates are
                        // left untouched.
                        break;
                    }
                }
            }
            if (changeReviewResult.StatusCode != WAStatusCode.NoError)
            {
                // This status still gets a CSS class from the returned close status, while
                // isSuccess stays false, so the client can style the row and also show the error.
                if (changeReviewResult.StatusCode == WAStatusCode.NotAllReportsAttachedToBaselineWhenClosingReview)
                {
                    cssClass = GetClosedReviewCssClass(changeReviewResult.CloseReviewStatus);
                }

                // Error details returned by the service take precedence over the text derived from
                // the bare status code.
                if (mLastExceptionOccured == null)
                {
                    reportException = ExceptionHelper.ReportException(changeReviewResult.StatusCode);
                }
                else
                {
                    reportException = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }

            DebugLogger.LogDebug("ReviewMngtController.CloseReviewIfExpired(): End");
            // On success reportException is still empty, so message is "". On failure it is the
            // reported text, or "Some error occured" if that text is empty. AllowGet lets a GET
            // request receive this JSON.
            return Json(new
            {
                clsName = cssClass,
                isSuccess = isChangeReviewStateSuccess,
                auditReportsAttachedStatus = changeReviewResult.AuditReportsAttachedStatus,
                message = isChangeReviewStateSuccess ? reportException : string.IsNullOrEmpty(reportException) ? "Some error occured" : reportException
            }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Close the review.
        /// </summary>
        /// <param name="reqWorkItemId"></param>
        /// <param name="dueDate"></param>
        /// <returns></returns>
        public async Task<ChangeReviewStateInfo> CloseReviewTask(int reqWorkItemId, string dueDate)
        {
            DebugLogger.LogDebug("ReviewMngtController.CloseReviewTask(): Start");
            // This default is returned whenever the request throws or the service answers with an
            // error, so callers only see NoError from a successful response body.
            ChangeReviewStateInfo changeReviewStateInfo = new ChangeReviewStateInfo() { StatusCode = WAStatusCode.ReportingReviewFailed };
            // The work item URL is built from the server, collection and project, with the literal
            // "openedWorkItemId" as its last argument, and is sent to the service as WorkitemUrl.
            string reportUrl = VstsHandler.GetServerCompatibleWorkItemUrl(TfsServerURL, ProjectCollectionName, ProjectName, "openedWorkItemId");
            UpdateReviewParameters updateReviewParameters = new Common.UpdateReviewParameters() { RequestId = reqWorkItemId, DueDate = dueDate, WorkitemUrl = reportUrl };
            try
            {
                string serviceAddress = System.Configuration.ConfigurationManager.AppSettings["ServiceAddress"];
                // The user's UTC offset setting goes in the tzOffset query parameter, so the
                // service can read DueDate in the user's time zone.
                float timeZoneOffsetByUtcSetting = GetTimeZoneOffsetByUtcSetting();
                using (var client = new HttpClient())
                {
                    // An absolute URL is passed to PostAsJsonAsync below, so that full URL is used
                    // rather than a path resolved against BaseAddress.
                    client.BaseAddress = new Uri(serviceAddress);

                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // A ten-minute timeout allows for long-running close operations on the service
                    // side.
                    client.Timeout = new System.TimeSpan(0, 10, 0);
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceAddress +
                              "/Services/ReviewManagementService.svc/reviews/close" + "?tzOffset=" + timeZoneOffsetByUtcSetting.ToString(), updateReviewParameters).Result;

                    // On success the body is deserialized as ChangeReviewStateInfo, which carries
                    // the status code, close status and audit report status read by
                    // CloseReviewIfExpired.
                    if (response.IsSuccessStatusCode)
                    {
                        changeReviewStateInfo = await response.Content.ReadAsAsync<ChangeReviewStateInfo>();

                    }
                    else
                    {
                        // The error body is stored in the shared field for the calling action. If
                        // it deserializes to null, EnsureSuccessStatusCode throws, the catch below
                        // logs it, and the default failed status is returned.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();

                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }

                    }
                }
            }
            catch (AggregateException ae)
            {
                DebugLogger.LogError(ae.InnerException ?? ae);

            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogDebug("ReviewMngtController.CloseReviewTask(): End");
            return changeReviewStateInfo;
        }

        /// <summary>
        /// Cancels a review with a GET that carries requestId and isEmailSend ("True" or "False")
        /// in the query. It returns the WAStatusCode from the body, or ReportingReviewFailed on any
        /// error. Error handling matches CloseReviewTask, including storing service error details
        /// in mLastExceptionOccured.
        /// </summary>
        public async Task<WAStatusCode> CancelReviewTask(int requestId, bool isEmailSend)
        {
            DebugLogger.LogDebug("ReviewMngtController.CancelReviewTask(): Start");
            WAStatusCode satusCode = WAStatusCode.ReportingReviewFailed;
            try
            {
                string templateBaseAddress = System.Configuration.ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(templateBaseAddress);

                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new System.TimeSpan(0, 10, 0);
                    HttpResponseMessage response = client.GetAsync(templateBaseAddress + "/Services/ReviewManagementService.svc/reviews/cancel?requestId=" + requestId.ToString() + "&isEmailSend=" + isEmailSend.ToString()).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        satusCode = await response.Content.ReadAsAsync<WAStatusCode>();

                    }
                    else
                    {
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();

                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);

                        }

                    }
                }
            }
            catch (AggregateException ae)
            {
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogDebug("ReviewMngtController.CancelReviewTask(): End");
            return satusCode;
        }


        /// <summary>
        /// Send a email for the review.
        /// </summary>
        /// <param name="reqWorkItemId">The review workitemid.</param>
        /// <param name="reviewRemindeSenddata">Mail Contents and user info.</param>
        /// <returns></returns>
        public ActionResult ReviewReminderSend(int reqWorkItemId, ReviewRequest reviewRemindeSenddata)
        {
            DebugLogger.LogDebug("ReviewMngtController.ReviewReminderSend(): Start");
            // Generic message used when the service reports a failure without returning exception
            // details.
            string ErrorMessage = "Unable to send an email.";
            // An invalid id or a missing body returns the constant error at once, without calling
            // the service.
            if (reviewRemindeSenddata == null || reqWorkItemId <= 0)
            {
                DebugLogger.LogDebug("Request work item id:" + reqWorkItemId);
                DebugLogger.LogDebug("ReviewRequest reviewRemindeSenddata:" + reviewRemindeSenddata);
                return Json(new
                {
                    isErrorOccurred = true,
                    err = CONST_SENDING_RESEND_REMINDER_INVALID_PARAM_ERROR
                });

            }
            // The sender is always set from the logged-in user, replacing anything the client sent
            // in InitiatedBy.
            reviewRemindeSenddata.InitiatedBy = new UserInfo();
            reviewRemindeSenddata.InitiatedBy.Name = LoginUserInfo.DisplayName;
            reviewRemindeSenddata.InitiatedBy.EmailId = LoginUserInfo.EmailAddress;
            // Null recipient lists become empty lists so the service always receives a list.
            // Non-null lists get their names HTML-decoded.
            if (reviewRemindeSenddata.StakeHolders == null)
            {
                reviewRemindeSenddata.StakeHolders = new List<UserInfo>();
            }
            else
            {
                reviewRemindeSenddata.StakeHolders = ApplyHtmlDecodeToUserInfoCollectionName(reviewRemindeSenddata.StakeHolders);
            }
            if (reviewRemindeSenddata.Approvers == null)
            {
                reviewRemindeSenddata.Approvers = new List<UserInfo>();
            }
            else
            {
                reviewRemindeSenddata.Approvers = ApplyHtmlDecodeToUserInfoCollectionName(reviewRemindeSenddata.Approvers);
            }
            if (reviewRemindeSenddata.EmailSubject != null)
            {
                // Text arrives HTML-encoded from the client and is decoded before sending, for
                // example "R&amp;D" becomes "R&D".
                reviewRemindeSenddata.EmailSubject = WebUtility.HtmlDecode(reviewRemindeSenddata.EmailSubject);
            }
            if (reviewRemindeSenddata.EmailContent != null)
            {
                reviewRemindeSenddata.EmailContent = WebUtility.HtmlDecode(reviewRemindeSenddata.EmailContent);
                // The [reviewlink] placeholder is replaced with a review URL. That URL still
                // contains [reviewId], which this method does not fill in.
                if (reviewRemindeSenddata.EmailContent.Contains("[reviewlink]"))
                {
                    string reviewUrl;
                    // With the Tfs configuration state the link points at CompleteUrlForVSO.
                    // Otherwise it is derived from this request's own URL.
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Tfs))
                    {
                        reviewUrl = CompleteUrlForVSO + @"?reviewId=[reviewId]";
                    }
                    else
                    {
                        // The request URL is lowercased, then this action's path and query are
                        // swapped for the external command path. For example
                        // ".../ReviewMngt/ReviewMngt/ReviewReminderSend?reqWorkItemId=42" becomes
                        // ".../PeldaDex4TFS/IgExternalCommand?sUrl=...&id=[reviewId]". The swap
                        // only happens when the lowercased URL contains exactly that path and id.
                        reviewUrl = base.Url.RequestContext.HttpContext.Request.Url.OriginalString.ToLower().Replace(@"/reviewmngt/reviewmngt/reviewremindersend?reqworkitemid=" + reqWorkItemId.ToString(),
                            "/PeldaDex4TFS/IgExternalCommand") + @"?sUrl=" + TfsServerURL + "&cName=" + ProjectCollectionName + "&pName=" + ProjectName + "&tName=" + TeamGUID + "&id=[reviewId]";
                    }

                    reviewRemindeSenddata.EmailContent = reviewRemindeSenddata.EmailContent.Replace("[reviewlink]", reviewUrl);
                }
            }
            if (reviewRemindeSenddata.Description != null)
            {
                reviewRemindeSenddata.Description = WebUtility.HtmlDecode(reviewRemindeSenddata.Description);
            }
            // Waits for the send and then reads mLastExceptionOccured, which the send task may
            // have set.
            var statusCode = ReviewReminderSendTask(reqWorkItemId, reviewRemindeSenddata).Result;
            if (mLastExceptionOccured != null)
            {
                ErrorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
            }
            DebugLogger.LogDebug("ReviewMngtController.ReviewReminderSend(): End");
            // isExceptionOccurred is true only for ReportingReviewFailed. Any other non-NoError
            // status gives isSucceeded and isExceptionOccurred both false, with ErrorMessage in
            // err.
            return Json(new
            {
                isSucceeded = (statusCode == WAStatusCode.NoError ? true : false),
                isExceptionOccurred = (statusCode == WAStatusCode.ReportingReviewFailed ? true : false),
                err = (statusCode == WAStatusCode.NoError ? "" : ErrorMessage)
            });
        }

        #endregion << Close, cancel and remind >>
        /// <summary>
        /// Uses the PartialView(string, object) overload, so the string "SmartDocs" is passed as
        /// the view's model.
        /// </summary>
        public ActionResult SmartDocsJqxDropdown()
        {
            return PartialView("SmartDocsJqxDropdown", "SmartDocs");
        }

        /// <summary>
        /// Keeps the items of FoundWorkitemInfoCollection whose ids appear in workitemIds, in the
        /// found collection's order. A null or empty id list gives an empty grid.
        /// ToDataSourceResult then applies the grid request's paging, sorting and filtering.
        /// </summary>
        public  ActionResult PopulateReviewWorkItemGrid([DataSourceRequest]DataSourceRequest request, List<int> workitemIds)
        {
            DebugLogger.LogDebug("ReviewMngtController.PopulateReviewWorkItemGrid(): Start");
            DataSourceResult result = null;
            WorkItemInfoCollection workItemInfoCollection = FoundWorkitemInfoCollection;
            WorkItemInfoCollection workItemInfoNewCollection = new WorkItemInfoCollection();
            if (workitemIds != null && workitemIds.Count > 0)
            {
                foreach (WorkItemInfo workItemInfo in workItemInfoCollection)
                {
                    if (workItemInfo != null)
                    {
                        if (workitemIds.Exists(x => x == workItemInfo.WorkItemId))
                        {
                            workItemInfoNewCollection.Add(workItemInfo);
                        }
                    }
                }
            }

            result = workItemInfoNewCollection.ToDataSourceResult(request);

            var jsonResult = Json(result);
            // Raising MaxJsonLength to Int32.MaxValue keeps large grid results from exceeding the
            // serializer's default length limit.
            jsonResult.MaxJsonLength = Int32.MaxValue;
            DebugLogger.LogDebug("ReviewMngtController.PopulateReviewWorkItemGrid(): End");
            return jsonResult;
        }

        /// <summary>
        /// To get EmailInfo for invalid login attempts.
        /// </summary>
        /// <param name="operationForReauthentication"></param>
        /// <param name="customData"></param>
        public override EmailInfo GetEmailInfoForInvalidLoginAttempts(OperationsForReauthentication operationForReauthentication, JObject customData)
        {
            // Returns null unless the operation is SendReviewResponse and recipient addresses are
            // configured. An exception is logged and also yields null.
            EmailInfo emailInfo = null;
            try
            {
                string subject = string.Empty;
                string content = string.Empty;
                List<string> emailIDs = null;
                if (operationForReauthentication == OperationsForReauthentication.SendReviewResponse)
                {
                    emailIDs = GetReauthenticationInvalidAttemptsReportingEmailAddresses();
                    if (emailIDs != null && emailIDs.Count > 0)
                    {
                        string reviewId = string.Empty;
                        string reviewTitle = string.Empty;
                        string fullUrl = string.Empty;
                        string params1 = string.Empty;
                        if (customData != null)
                        {
                            // reviewId and reviewTitle are taken only when present as string
                            // tokens; otherwise they stay empty.
                            JToken jToken = customData["reviewId"];
                            if (jToken != null && jToken.Type == JTokenType.String)
                            {
                                reviewId = jToken.Value<String>();
                            }
                            jToken = customData["reviewTitle"];
                            if (jToken != null && jToken.Type == JTokenType.String)
                            {
                                reviewTitle = jToken.Value<String>();
                            }
                        }

                        // The link is CompleteUrlForVSO plus "?reviewId=" and the id, followed by
                        // a "#teamId=" fragment when a team is selected. For example, id "17" and
                        // team "abc" give "...?reviewId=17#teamId=abc". With no CompleteUrlForVSO
                        // the link is only the fragment.
                        if (!string.IsNullOrEmpty(CompleteUrlForVSO))
                        {
                            fullUrl = CompleteUrlForVSO + @"?reviewId=" + reviewId;
                        }
                        if (!string.IsNullOrEmpty(TeamGUID))
                        {
                            params1 = string.Format(@"{0}{1}", "#teamId=", TeamGUID);
                        }

                        fullUrl = fullUrl + params1;

                        // The angle brackets are HTML entities so the HTML mail shows "Name
                        // <account>".
                        string responderName = LoginUserInfo.DisplayName + " &lt;" + LoginUserInfo.AccountName + "&gt;";

                        // Each placeholder in the template is replaced in turn. A tag missing from
                        // the template is simply left out of the result.
                        content = CONST_RESPONSE_INVALID_ATTEMPTS_EMAIL;
                        content = content.Replace(CONST_REVIEW_RESPONDER_NAME_TAG, responderName);
                        content = content.Replace(CONST_REVIEW_PROJECT_TAG, ProjectName);
                        content = content.Replace(CONST_REVIEW_INVALID_ATTEMPTS_COUNT, AuthenticationInvalidAttemptsLimit.ToString());
                        content = content.Replace(CONST_REVIEW_TITLE_TAG, reviewTitle);
                        content = content.Replace(CONST_REVIEW_LINK, fullUrl);
                        content = content.Replace(CONST_REVIEW_ID_TAG, reviewId);

                        subject = CONST_RESPONSE_INVALID_ATTEMPTS_EMAIL_SUBJECT;

                    }
                }
                // Content and subject are filled only in the SendReviewResponse branch, and this
                // same recipient check keeps an EmailInfo from being built without them.
                if (emailIDs != null && emailIDs.Count > 0)
                {
                    emailInfo = new EmailInfo()
                    {
                        EmailContent = content,
                        EmailSubject = subject,
                        EmailTo = emailIDs
                    };
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return emailInfo;
        }

        /// <summary>
        /// Recipients come from the e-signature config field named "isESignatureEmailEnabled". Its
        /// Value must parse as true and its Others list must be non-empty, and each recipient is
        /// the Name of an entry in Others. In all other cases, and on any exception, the result is
        /// null.
        /// </summary>
        private List<string> GetReauthenticationInvalidAttemptsReportingEmailAddresses()
        {
            DebugLogger.LogStart("ReviewMngtController", "GetReauthenticationInvalidAttemptsReportingEmailAddresses");
            List<string> emailIDs = null;
            try
            {
                CollectionSettings collectionSettings = GetCollectionAllSettings(ProjectCollectionName, ProjectCollectionId);
                if (collectionSettings != null)
                {
                    if (collectionSettings.UserSettings != null && collectionSettings.UserSettings.ReviewManagementSettings != null)
                    {
                        // The as cast yields null for a settings object of another type, which the
                        // next check treats as no configuration.
                        ReviewManagementSettings reviewManagementSettings = collectionSettings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                        if (reviewManagementSettings != null && reviewManagementSettings.EsignatureConfiguration != null && reviewManagementSettings.EsignatureConfiguration.ConfigField != null)
                        {
                            var ConfigField = reviewManagementSettings.EsignatureConfiguration.ConfigField.FirstOrDefault(cf => cf.Name == "isESignatureEmailEnabled");
                            bool isESignatureEmailEnabled;
                            // bool.TryParse ignores case, so "True" and "true" both enable the
                            // mail. An unparsable value counts as disabled.
                            if (ConfigField != null && ConfigField.Others != null && ConfigField.Others.Count > 0 && bool.TryParse(ConfigField.Value, out isESignatureEmailEnabled))
                            {
                                if (isESignatureEmailEnabled)
                                {
                                    emailIDs = ConfigField.Others.Select(x => x.Name).ToList();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewMngtController", "GetReauthenticationInvalidAttemptsReportingEmailAddresses");
            return emailIDs;
        }
        #region << Private Method >>
        /// <summary>
        /// Unless a refresh is forced, the list held in MyExpiredReviewRequestInfoCollection is
        /// reused. Forced, it is fetched directly. Otherwise a background job result is used if its
        /// job id is cached, or a direct fetch is made if not. The loaded list is stored back only
        /// when it did not come from the property.
        /// </summary>
        public async Task<List<ReviewRequestInfo>> GetMyExpiredRequestReviewCollection(bool foreceTorefresh)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetMyExpiredRequestReviewCollection():: start");
            List<ReviewRequestInfo> reviewRequestInfoCollection = null;
            List<ReviewRequestInfo> existingreviewRequestInfoCollection = MyExpiredReviewRequestInfoCollection;

            if (existingreviewRequestInfoCollection == null || foreceTorefresh)
            {
                if (foreceTorefresh)
                {
                    reviewRequestInfoCollection = await GetAllMyReviewsTask(TokenKey, true);
                }
                else
                {
                    if (RedisHelper.KeyExist(TokenKey + ReviewMngtController.ALL_MY_EXPIRED_REVIEWS_JOB_ID))
                    {
                        string jobId = RedisHelper.LoadFromCache(TokenKey + ReviewMngtController.ALL_MY_EXPIRED_REVIEWS_JOB_ID);
                        // Waits for a job that has not yet succeeded, then checks its state again,
                        // because the wait can end without success.
                        if (JobManager.GetJobState(jobId) != JobStates.Succeeded)
                        {
                            JobManager.WaitWhileSucceeded(jobId); // wait for remaining other time.
                        }

                        if (JobManager.GetJobState(jobId) == JobStates.Succeeded)
                        {
                            // A null deserialization result becomes an empty list. If the job
                            // never succeeded, the collection stays null and null is stored.
                            reviewRequestInfoCollection = JsonConvert.DeserializeObject<List<ReviewRequestInfo>>(RedisHelper.LoadFromCache(TokenKey + ReviewMngtController.ALL_MY_EXPIRED_REVIEWS_JOB));
                            if (reviewRequestInfoCollection == null)
                            {
                                reviewRequestInfoCollection = new List<ReviewRequestInfo>();
                            }
                        }

                        // Now remove job attachedto cache because we don't need it anymore.
                        RedisHelper.RemoveFromCache(TokenKey + ReviewMngtController.ALL_MY_EXPIRED_REVIEWS_JOB_ID);
                        // Both keys are removed whether or not the job succeeded. A later call
                        // that finds no cached list therefore fetches directly instead of waiting
                        // on the same job again.
                        RedisHelper.RemoveFromCache(TokenKey + ReviewMngtController.ALL_MY_EXPIRED_REVIEWS_JOB);
                    }
                    else
                    {
                        reviewRequestInfoCollection = await GetAllMyReviewsTask(TokenKey, true);
                    }
                }

                MyExpiredReviewRequestInfoCollection = reviewRequestInfoCollection;
            }
            else
            {
                reviewRequestInfoCollection = existingreviewRequestInfoCollection;
            }
            DebugLogger.LogDebug("ReviewMngtController.GetMyExpiredRequestReviewCollection():: End");
            return reviewRequestInfoCollection;
        }
        /// <summary>
        /// Follows the same three-way load as the expired list, but stores its result through
        /// SetRequestReviewItemsInfoSession after sorting. The area path filter is applied only on
        /// a forced refresh; the Redis and fallback paths load without it.
        /// </summary>
        public async Task<List<ReviewRequestInfo>> GetMyRequestReviewCollection(bool foreceTorefresh, string areaPathOperator = null, string areaPath = null)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetMyRequestReviewCollection():: start");

            List<ReviewRequestInfo> reviewRequestInfoCollection = null;
            List<ReviewRequestInfo> existingreviewRequestInfoCollection = MyReviewRequestInfoCollection;

            if (existingreviewRequestInfoCollection == null || foreceTorefresh)
            {

                if (foreceTorefresh)
                {
                    reviewRequestInfoCollection = await GetAllMyReviewsTask(TokenKey, true, areaPathOperator, areaPath);
                }
                else
                {
                    if (RedisHelper.KeyExist(TokenKey + ReviewMngtController.ALL_MY_REVIEWS_JOB_ID))
                    {
                        string jobId = RedisHelper.LoadFromCache(TokenKey + ReviewMngtController.ALL_MY_REVIEWS_JOB_ID);
                        if (JobManager.GetJobState(jobId) != JobStates.Succeeded)
                        {
                            JobManager.WaitWhileSucceeded(jobId); //wait for remaining other time.
                        }

                        if (JobManager.GetJobState(jobId) == JobStates.Succeeded)
                        {
                            reviewRequestInfoCollection = JsonConvert.DeserializeObject<List<ReviewRequestInfo>>(RedisHelper.LoadFromCache(TokenKey + ReviewMngtController.ALL_MY_REVIEWS_JOB));
                            if (reviewRequestInfoCollection == null)
                            {
                                reviewRequestInfoCollection = new List<ReviewRequestInfo>();
                            }
                        }

                        // Now remove job attachedto cache because we don't need it anymore.
                        RedisHelper.RemoveFromCache(TokenKey + ReviewMngtController.ALL_MY_REVIEWS_JOB_ID);
                        RedisHelper.RemoveFromCache(TokenKey + ReviewMngtController.ALL_MY_REVIEWS_JOB);
                    }
                    else
                    {
                        reviewRequestInfoCollection = await GetAllMyReviewsTask(TokenKey, true);
                    }
                }
            }
            else
            {
                reviewRequestInfoCollection = existingreviewRequestInfoCollection;
            }

            // Titles that both parse as integers sort numerically, so "2" comes before "10"; mixed
            // or text titles sort as strings. A null collection, which a failed background job
            // leaves here, is not sorted.
            if (reviewRequestInfoCollection != null)
            reviewRequestInfoCollection.Sort(delegate (ReviewRequestInfo d1, ReviewRequestInfo d2)
            {
                int d1Id;
                bool isInt1 = int.TryParse(d1.ReviewTitle, out d1Id);
                int d2Id;
                bool isInt2 = int.TryParse(d2.ReviewTitle, out d2Id);
                if (isInt1 && isInt2) {
                    return d1Id.CompareTo(d2Id);
                }
                else {
                    return d1.ReviewTitle.CompareTo(d2.ReviewTitle);
                }
            });

            // The sorted list is stored first, then both lists are passed to SetExpiredReviews.
            // The assigned-to-me list is read from its property as it stands at this point.
            SetRequestReviewItemsInfoSession(reviewRequestInfoCollection);

            SetExpiredReviews(AssignToMeReviewRequestInfoCollection, reviewRequestInfoCollection);

            DebugLogger.LogDebug("ReviewMngtController.GetMyRequestReviewCollection():: End");

            return reviewRequestInfoCollection;
        }

        /// <summary>
        /// Retrieve an assign review item to me collection.
        /// </summary>
        /// <param name="foreceTorefresh"></param>
        /// <returns></returns>
        public async Task<List<ReviewRequestInfo>> GetAssignedToMeReviewCollection(bool foreceTorefresh, string areaPathOperator = null, string areaPath = null)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetAssignedToMeReviewCollection():: start");
            List<ReviewRequestInfo> assignToMeReviewItemCollection = null;
            List<ReviewRequestInfo> existingassignToMeReviewItemCollection = AssignToMeReviewRequestInfoCollection;
            if (existingassignToMeReviewItemCollection == null || foreceTorefresh)
            {
                if (foreceTorefresh)
                {
                    assignToMeReviewItemCollection = await GetAllAssignedToMeTask(TokenKey, areaPathOperator, areaPath);
                }
                else
                {
                    if (RedisHelper.KeyExist(TokenKey + ReviewMngtController.ALL_ASSIGNED_TO_ME_REVIEWS_JOB_ID))
                    {
                        string jobId = RedisHelper.LoadFromCache(TokenKey + ReviewMngtController.ALL_ASSIGNED_TO_ME_REVIEWS_JOB_ID);
                        if (JobManager.GetJobState(jobId) != JobStates.Succeeded)
                        {
                            JobManager.WaitWhileSucceeded(jobId); //wait for remaining other time.
                        }

                        if (JobManager.GetJobState(jobId) == JobStates.Succeeded)
                        {
                            assignToMeReviewItemCollection = JsonConvert.DeserializeObject<List<ReviewRequestInfo>>(RedisHelper.LoadFromCache(TokenKey + ReviewMngtController.ALL_ASSIGNED_TO_ME_REVIEWS_JOB));

                            if (assignToMeReviewItemCollection == null)
                            {
                                assignToMeReviewItemCollection = new List<ReviewRequestInfo>();
                            }
                        }

                        // Now remove job attachedto cache because we don't need it anymore.
                        RedisHelper.RemoveFromCache(TokenKey + ReviewMngtController.ALL_ASSIGNED_TO_ME_REVIEWS_JOB_ID);
                        RedisHelper.RemoveFromCache(TokenKey + ReviewMngtController.ALL_ASSIGNED_TO_ME_REVIEWS_JOB);
                    }
                    else
                    {
                        assignToMeReviewItemCollection = await GetAllAssignedToMeTask(TokenKey);
                    }
                }
            }
            else
            {
                assignToMeReviewItemCollection = existingassignToMeReviewItemCollection;
            }
            // Sorts the same way as the "my reviews" list: numeric titles by value, others as
            // strings. A null collection is left unsorted.
            if (assignToMeReviewItemCollection != null)
            assignToMeReviewItemCollection.Sort(delegate (ReviewRequestInfo d1, ReviewRequestInfo d2)
            {
                int d1Id;
                bool isInt1 = int.TryParse(d1.ReviewTitle, out d1Id);
                int d2Id;
                bool isInt2 = int.TryParse(d2.ReviewTitle, out d2Id);
                if (isInt1 && isInt2) {
                    return d1Id.CompareTo(d2Id);
                }
                else {
                    return d1.ReviewTitle.CompareTo(d2.ReviewTitle);
                }
            });
            // Stores the sorted list, then passes it with the current "my reviews" list to
            // SetExpiredReviews in the same argument order GetMyRequestReviewCollection uses.
            SetAssignedToMeItemsInfoSession(assignToMeReviewItemCollection);

            SetExpiredReviews(assignToMeReviewItemCollection, MyReviewRequestInfoCollection);
            DebugLogger.LogDebug("ReviewMngtController.GetAssignedToMeReviewCollection():: End");
            return assignToMeReviewItemCollection;
        }

        /// <summary>
        /// Compares the remembered team with the current TeamGUID. On a difference it records the
        /// new team and returns true, so only the first call after a team switch reports the
        /// change. An exception is logged and reported as no change.
        /// </summary>
        private bool IsTeamChange()
        {
            DebugLogger.LogDebug("ReviewMngtController.IsTeamChange():: Start");
            bool retVal = false;
            try
            {
                if (SelectedTeamGuid != TeamGUID)
                {
                    retVal = true;
                    SelectedTeamGuid = TeamGUID;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.IsTeamChange():: End");
            return retVal;
        }
        #endregion << Private Method >>
    }
}
