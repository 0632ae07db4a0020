/*
 * Serves the feedback screens: viewing stakeholder responses for one work item, and composing and
 * sending feedback request emails, both through a JSON HTTP service at the configured
 * ServiceAddress. FeedBackResponses stores the chosen work item id and name in session. The grid
 * actions then fetch responses for that id through GetFeedbackResponses, which groups them by
 * request and schedules image downloads. The grouped lists are cached per work item in session,
 * and dates are formatted for display afterwards. The request actions fill one HTML email
 * template, and the send posts it. Service errors land in mLastExceptionOccured, which actions
 * read after the call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Mvc;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using System.Web;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Utilities;
using torneTo.Web.Common;
using System.Net;

namespace torneTo.Web.UI.Controllers
{
    public class FeedBackController : BaseController
    {
        /// <summary>
        /// Set only by the two service calls when the service answers with a non-success status and
        /// an ExceptionDetails body. Callers must read it after the call returns, because it
        /// decides the IsAnyErrorPosted flag and the error text sent back.
        /// </summary>
        ExceptionDetails mLastExceptionOccured;

        /// <summary>
        /// Session key for the work item whose responses are shown; the next two keys hold its
        /// display name and the per-work-item response cache.
        /// </summary>
        private const string SESSION_FEEDBACK_WORKITEM_ID = "FeedBackWorkItemId";
        private const string SESSION_FEEDBACK_CONTEXT_ITEM_NAME = "FeedBackContextItemName";
        private const string SESSION_FEEDBACK_RESPONSE_COLLECTION = "FeedBackResponseCollection";
        /// <summary>
        /// Generic message returned by FeedBackRequestSend when no request data is posted at all.
        /// </summary>
        private const string CONST_SENDING_REQUEST_ERROR = "Some Error occured in sending feedback request. (see logs for error)";


        /// <summary>
        /// Work item id chosen by FeedBackResponses. Reads -1 until that action has run in this
        /// session, and -1 is then used as the id in the service URL.
        /// </summary>
        private int ContextItemWorkItemId
        {
            get
            {
                object value = Session[SESSION_FEEDBACK_WORKITEM_ID];

                if (value != null)
                    return Convert.ToInt32(value);

                return -1;
            }
            set
            {
                Session[SESSION_FEEDBACK_WORKITEM_ID] = value;
            }
        }

        /// <summary>
        /// Name of the chosen item, copied into every grouped response model; null when not yet
        /// set.
        /// </summary>
        private string ContextItemName
        {
            get
            {
                object value = Session[SESSION_FEEDBACK_CONTEXT_ITEM_NAME];

                if (value != null)
                    return value.ToString();

                return null;
            }
            set
            {
                Session[SESSION_FEEDBACK_CONTEXT_ITEM_NAME] = value;
            }
        }

        /// <summary>
        /// Session cache of grouped responses keyed by work item id. The `as` cast yields null both
        /// when nothing is stored and when the key holds another type, and callers treat either
        /// case as an empty cache.
        /// </summary>
        private Dictionary<int, List<FeedbackResponseModel>> FeedBackResponseCollection
        {
            get { return Session[SESSION_FEEDBACK_RESPONSE_COLLECTION] as Dictionary<int, List<FeedbackResponseModel>>; }
            set { Session[SESSION_FEEDBACK_RESPONSE_COLLECTION] = value; }
        }

        /// <summary>
        /// Entry point of the responses view. It must run before the grid actions, because they
        /// read the work item id and name it stores in session.
        /// </summary>
        public ActionResult FeedBackResponses(int workItemId, string contextItemName)
        {
            MvcApplication.AppInsights.TrackEvent("Feedback - Response", new Dictionary<string, string> { {"Module","General" } } );

            ContextItemWorkItemId = workItemId;
            ContextItemName = contextItemName;

            ViewBag.WorkItemId = workItemId;
            return PartialView();
        }

        /// <summary>
        /// Always refetches from the service, ignoring the cache. The cache entry for the current
        /// id is added or overwritten only when the fetch returned a list. On a failed fetch the
        /// old cached entry stays, but the JSON carries null data and the error flag.
        /// </summary>
        public ActionResult RefreshFeedbackResponse()
        {
            DebugLogger.LogDebug("FeedbackResponseController.RefreshFeedbackResponse: Start");
            List<FeedbackResponseModel> feedbackList = null;

            feedbackList = GetFeedbackResponses();

            if (FeedBackResponseCollection == null)
            {
                FeedBackResponseCollection = new Dictionary<int, List<FeedbackResponseModel>>();
                if (feedbackList != null)
                {
                    FeedBackResponseCollection.Add(ContextItemWorkItemId, feedbackList);
                }
            }
            else if (FeedBackResponseCollection.ContainsKey(ContextItemWorkItemId))
            {
                if (feedbackList != null)
                {
                    FeedBackResponseCollection[ContextItemWorkItemId] = feedbackList;
                }
            }
            else
            {
                if (feedbackList != null)
                {
                    FeedBackResponseCollection.Add(ContextItemWorkItemId, feedbackList);
                }
            }


            // Formatting mutates the same model objects now held in the session cache, so cached
            // entries already carry CreateDate strings for later reads.
            feedbackList = UpdateDateTimePatternOfResponses(feedbackList);

            DebugLogger.LogDebug("FeedbackResponseController.RefreshFeedbackResponse: End");
            // AllowGet is needed because this action has no HttpPost attribute and may be called
            // with GET; the error text is empty when no service error was recorded.
            return Json(new
            {
                data = feedbackList,
                IsAnyErrorPosted = mLastExceptionOccured != null,
                UIErrorMessage = mLastExceptionOccured == null ? string.Empty : mLastExceptionOccured.Details
            },
                    JsonRequestBehavior.AllowGet);

        }

        /// <summary>
        /// Grid read that is cache-first: a cached list for the current id is returned without any
        /// service call, and only a missing entry triggers a fetch.
        /// </summary>
        public ActionResult ReadFeedbackResponses([DataSourceRequest] DataSourceRequest request)
        {
            DebugLogger.LogDebug("FeedbackResponseController.FeedbackRead(): Start");
            List<FeedbackResponseModel> feedbackList = null;

            if (FeedBackResponseCollection == null)
            {
                // The new dictionary is stored in session before the fetch, so even a failed first
                // fetch leaves an empty cache behind. The next read then takes the "not cached"
                // branch below.
                FeedBackResponseCollection = new Dictionary<int, List<FeedbackResponseModel>>();
                feedbackList = GetFeedbackResponses();

                // A grid error is returned only when the service supplied ExceptionDetails. A
                // fetch that failed with a logged exception gives null data with no details, and
                // falls through to an empty grid result.
                if (feedbackList == null && mLastExceptionOccured != null)
                {
                    return Json(new DataSourceResult { Errors = mLastExceptionOccured.Details });
                }

                if (feedbackList != null)
                {
                    FeedBackResponseCollection.Add(ContextItemWorkItemId, feedbackList);
                }
            }
            else if (FeedBackResponseCollection.ContainsKey(ContextItemWorkItemId))
            {
                feedbackList = FeedBackResponseCollection[ContextItemWorkItemId];
            }
            else
            {
                feedbackList = GetFeedbackResponses();

                if (feedbackList == null && mLastExceptionOccured != null)
                {
                    return Json(new DataSourceResult { Errors = mLastExceptionOccured.Details });
                }

                if (feedbackList != null)
                {
                    FeedBackResponseCollection.Add(ContextItemWorkItemId, feedbackList);
                }
            }

            feedbackList = UpdateDateTimePatternOfResponses(feedbackList);

            DebugLogger.LogDebug("FeedbackResponseController.FeedbackRead(): End");
            // Null becomes an empty list so ToDataSourceResult can still apply the grid's paging,
            // sorting and filtering from request.
            return Json((feedbackList ?? new List<FeedbackResponseModel>()).ToDataSourceResult(request));
        }

        /// <summary>
        /// Fills each response's CreateDate display string from CreatedDateTime, using the user's
        /// date settings, which are read once per call rather than per item. Null or empty lists,
        /// null inner collections and null items are skipped.
        /// </summary>
        private List<FeedbackResponseModel> UpdateDateTimePatternOfResponses(List<FeedbackResponseModel> responses)
        {
            DebugLogger.LogDebug("FeedbackResponseController.UpdateDateTimePatternOfResponses(): Start");

            try
            {
                bool isUserSeetingForDateTimeShow = GetTimeStampShowSetting();
                string userSettingDateTimePattern = GetDateTimePattern();
                float userSettingTimeZoneOffsetByUtc = GetTimeZoneOffsetByUtcSetting();

                if (responses != null && responses.Count > 0)
                {
                    foreach (var responsesByRequest in responses)
                    {
                        if (responsesByRequest.Responses != null && responsesByRequest.Responses.Count > 0)
                        {
                            foreach (var feedbackResponseItemInfo in responsesByRequest.Responses)
                            {
                                if (feedbackResponseItemInfo != null)
                                {
                                    // Without a user pattern the date is shown in the current
                                    // culture's default format, and the offset and show-time
                                    // settings are ignored.
                                    if (userSettingDateTimePattern == null)
                                    {
                                        feedbackResponseItemInfo.CreateDate = feedbackResponseItemInfo.CreatedDateTime.ToString(System.Globalization.CultureInfo.CurrentCulture);
                                    }
                                    else
                                    {
                                        // Whether a UTC conversion applies depends on the
                                        // DateTimeKind of the stored value, so Utc, Local and
                                        // Unspecified dates may be treated differently by the
                                        // formatter.
                                        bool isDateToUtcApplyValue = CommonUtility.GetIsDateToUtcApplyValue(feedbackResponseItemInfo.CreatedDateTime.Kind);

                                        feedbackResponseItemInfo.CreateDate = CommonUtility.GetFormattedDateTimePattern(
                                            feedbackResponseItemInfo.CreatedDateTime, userSettingDateTimePattern, userSettingTimeZoneOffsetByUtc, isDateToUtcApplyValue, isUserSeetingForDateTimeShow);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("FeedbackResponseController.UpdateDateTimePatternOfResponses(): End");
            }

            DebugLogger.LogDebug("FeedbackResponseController.UpdateDateTimePatternOfResponses(): End");
            return responses;
        }

        /// <summary>
        /// Turns the service's flat response collection into one FeedbackResponseModel per
        /// RequestId, each holding its responses in service order. Returns null when the service
        /// call yields null and an empty list when it yields an empty collection. Exceptions here
        /// are not caught and reach the calling action.
        /// </summary>
        private List<FeedbackResponseModel> GetFeedbackResponses()
        {
            DebugLogger.LogDebug("FeedbackResponseController.GetFeedbackResponses(): Start");
            List<FeedbackResponseModel> responses = null;

            // Blocks on the async service call; any exception inside it is already caught there,
            // so only its returned value matters here.
            FeedbackResponseCollection feedbackResponseCollection = GetFeedbackResponsesFromService().Result;

            if (feedbackResponseCollection != null)
            {
                FeedbackResponseModel frm = null;

                responses = new List<FeedbackResponseModel>();
                List<string> imgSrcList = new List<string>();

                for (int i = 0; i < feedbackResponseCollection.Count; i++)
                {
                    FeedbackResponse feedbackResponseItemInfo = feedbackResponseCollection[i];

                    if (feedbackResponseItemInfo != null)
                    {
                        string comments = feedbackResponseItemInfo.StakeholderComments;

                        // In that configuration CreatedBy is trimmed and comments keep their
                        // images. Otherwise image paths are pulled out of the comment HTML and the
                        // rewritten comment is kept.
                        if (CommonUtility.HasConfigurationState(ConfigurationStateFields.IsSynevanInstance))
                        {
                            // Get the index of <
                            int index = feedbackResponseItemInfo.CreatedBy.IndexOf("<", StringComparison.CurrentCulture);
                            // Cuts one character before "<" as well: for "abc <d>" the index is 4
                            // and Substring(0, 3) gives "abc". A value starting with "<" (index 0)
                            // or lacking it (-1) is left unchanged.
                            if (index > 0)
                            {
                                feedbackResponseItemInfo.CreatedBy = feedbackResponseItemInfo.CreatedBy.Substring(0, index - 1);
                            }
                        }
                        else
                        {
                            imgSrcList.AddRange(
                            ExtractAndReplaceImagePathFromHtmlString(ref comments));
                        }

                        feedbackResponseItemInfo.StakeholderComments = comments;

                        // Linear search over the groups built so far, so a request's title comes
                        // from the first response seen for that RequestId.
                        frm = responses.Find(req => req.RequestId == feedbackResponseItemInfo.RequestId);

                        if (frm == null)
                        {
                            frm = new FeedbackResponseModel();
                            frm.RequestId = feedbackResponseItemInfo.RequestId;
                            frm.RequestTitle = feedbackResponseItemInfo.RequestTitle;
                            frm.ContextItemName = ContextItemName;
                            frm.Responses = new FeedbackResponseCollection();
                            // Rating is the first character of Ratings parsed as a number, so "4 -
                            // Good" gives 4. An empty string or a non-digit first character throws
                            // here and fails the whole read.
                            feedbackResponseItemInfo.RatingValue = short.Parse(feedbackResponseItemInfo.Ratings.Substring(0, 1));
                            // Edit link built from the server URL, collection, project and
                            // response id, for example ".../_workitems/edit/123" for ResponseId
                            // 123.
                            feedbackResponseItemInfo.ResponseWIEditUrl = TfsServerURL + "/" + ProjectCollectionName + "/" + ProjectName + "/_workitems/edit/" + feedbackResponseItemInfo.ResponseId;
                            frm.Responses.Add(feedbackResponseItemInfo);
                            responses.Add(frm);
                        }
                        else
                        {
                            feedbackResponseItemInfo.ResponseWIEditUrl = TfsServerURL + "/" + ProjectCollectionName + "/" + ProjectName + "/_workitems/edit/" + feedbackResponseItemInfo.ResponseId;
                            feedbackResponseItemInfo.RatingValue = short.Parse(feedbackResponseItemInfo.Ratings.Substring(0, 1));
                            frm.Responses.Add(feedbackResponseItemInfo);
                        }
                    }
                }

                // Two caches from the base controller: scheduled download job ids keyed by image
                // path, and already downloaded files keyed by path.
                Dictionary<string, string> _tasksObject = CachedImagesTasks;
                Dictionary<string, DownloadedFile> _imgObject = CachedImages;

                if (_tasksObject == null)
                {
                    _tasksObject = new Dictionary<string, string>();
                }

                if (_imgObject == null)
                {
                    _imgObject = new Dictionary<string, DownloadedFile>();
                    // The new image cache is stored at once so download jobs and later calls share
                    // the same dictionary; the task dictionary is written back after the loop
                    // instead.
                    CachedImages = _imgObject;
                }

                foreach (var localImgPath in imgSrcList)
                {
                    // Each path is scheduled at most once: empty paths, paths with a pending job
                    // and paths already downloaded are skipped. This also covers duplicates within
                    // imgSrcList, because each added path enters _tasksObject immediately.
                    if (!string.IsNullOrEmpty(localImgPath) && !_tasksObject.ContainsKey(localImgPath) && !_imgObject.ContainsKey(localImgPath))
                    {
                        // Asynchronously schedule to handle image downloads.
                        var tokenKey = TokenKey;
                        var jobid = JobManager.Add(() => DownloadFilesFromServerJob(localImgPath, tokenKey));

                        _tasksObject.Add(localImgPath, jobid);
                    }
                }

                CachedImagesTasks = _tasksObject;
            }

            DebugLogger.LogDebug("FeedbackResponseController.GetFeedbackResponses(): End");
            return responses;
        }

        /// <summary>
        /// GETs the responses for the current work item id with the session token in a "tokenkey"
        /// header and a ten-minute timeout. It returns a collection on success and an empty
        /// collection when the body is empty. On a failure status with no details it also returns
        /// empty. It returns null when the service sent ExceptionDetails or an exception was thrown
        /// before any assignment.
        /// </summary>
        private async Task<FeedbackResponseCollection> GetFeedbackResponsesFromService()
        {
            DebugLogger.LogDebug("FeedBackController.GetFeedbackResponsesFromService(): Start");
            FeedbackResponseCollection feedbackResponseInfoCollection = null;

            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);

                    // Add an Accept header for JSON format.
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // List data response.
                    HttpResponseMessage response = client.GetAsync(serviceAddress + "/Services/FeedbackService.svc/feedback/" + ContextItemWorkItemId).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        feedbackResponseInfoCollection = await response.Content.ReadAsAsync<FeedbackResponseCollection>();

                        if (feedbackResponseInfoCollection == null)
                        {
                            feedbackResponseInfoCollection = new FeedbackResponseCollection();
                            // Status is already successful here, so this call does not throw; the
                            // empty collection is what gets returned.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        // The error body is read as ExceptionDetails and kept for the calling
                        // action, and the method returns null.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();

                        if (mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        else
                        {
                            feedbackResponseInfoCollection = new FeedbackResponseCollection();
                            // Throws HttpRequestException for the failure status, which the catch
                            // below logs. The empty collection assigned just before is still
                            // returned.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ae)
            {
                // Logs the inner exception of a blocked .Result call, falling back to the
                // aggregate itself.
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("FeedBackController.GetFeedbackResponsesFromService(): End");
            return feedbackResponseInfoCollection;
        }

        /// <summary>
        /// Opens the request dialog. The export path has each backslash doubled, so "C:\x" plus
        /// "\Export" becomes "C:\\x\\Export" in ViewBag.
        /// </summary>
        public ActionResult FeedBackRequest()
        {
            DebugLogger.LogDebug("FeedBackController.FeedBackRequest(): Start");

            MvcApplication.AppInsights.TrackEvent("Feedback - Request", new Dictionary<string, string> { { "Module", "General" } });

            string exportPath = UserExportPath + @"\Export";
            exportPath = exportPath.Replace(@"\", "\\\\");
            ViewBag.PreviewPublicPath = exportPath;

            DebugLogger.LogDebug("FeedBackController.FeedBackRequest(): End");
            return PartialView();
        }

        /// <summary>
        /// Only logs and renders the partial view; no model or ViewBag data is set.
        /// </summary>
        public ActionResult Questions()
        {
            DebugLogger.LogDebug("FeedBackController.Questions(): Start");

            DebugLogger.LogDebug("FeedBackController.Questions(): End");

            return PartialView();
        }

        /// <summary>
        /// Same as Questions: renders the partial view with no data.
        /// </summary>
        public ActionResult QuestionCollection()
        {
            DebugLogger.LogDebug("FeedBackController.QuestionCollection(): Start");

            DebugLogger.LogDebug("FeedBackController.QuestionCollection(): End");
            return PartialView();
        }

        /// <summary>
        /// Builds the email preview without sending anything. A null parameter object renders the
        /// view with no ViewBag values set.
        /// </summary>
        [HttpPost]
        public ActionResult FeedBackRequestPreview(FeebBackRequestPreviewParam feedbacPreviewParams)
        {
            DebugLogger.LogDebug("FeedBackController.FeedBackRequestPreview(): Start");

            if (feedbacPreviewParams != null)
            {
                string fbItems = string.Empty;
                string emailTo = string.Empty;

                if (feedbacPreviewParams.FeedBackRequestQuestions != null)
                {
                    for (int i = 0; i < feedbacPreviewParams.FeedBackRequestQuestions.Count; i++)
                    {
                        // Each question is HTML-encoded before being wrapped in a list item, so
                        // markup typed by the user shows as text in the email body.
                        fbItems = fbItems + "<li>" + WebUtility.HtmlEncode(feedbacPreviewParams.FeedBackRequestQuestions[i]) + "</li>";
                    }
                }

                if (feedbacPreviewParams.SelectedEmailIds != null)
                {
                    // Recipients become one comma-separated string, for example ["a","b"] gives
                    // "a,b".
                    emailTo = String.Join(",", feedbacPreviewParams.SelectedEmailIds.ToArray());
                }

                // Team name is preferred in the subject; when it is null or empty the project name
                // is used. The display name is not HTML-encoded here because the subject is plain
                // text.
                string emailSubject = string.Format("{0} is inviting you to provide feedback on team project {1}", LoginUserInfo.DisplayName, string.IsNullOrEmpty(TeamName) ? ProjectName : TeamName);
                string emailContent = @"<div style='font-size:10pt;font-family:Tahoma, sans-serif;'><div id='emailcontent'><p>We want your feedback for the following item(s):</p><ol>[fbitems]</ol></div><p><a href=""[feedbacklink]"" class=""fb-req-clienttool-link"" id=""start-session-link"" style='font-size:150%;'>Start your feedback session</a></p><p>If the feedback tool is not already installed on your machine, <a href='http://go.microsoft.com/fwlink/?LinkId=230568'>install the feedback tool</a>.</p><p>Thanks,<p>[senderName]</p></p><p><i>If clicking the &quot;Start your feedback session&quot; link fails to launch the feedback session, copy the following URL </i>(<span id=""start-session-link-url"">[feedbacklink]</span>) <i>and paste it into a browser address bar to start the session.</i></p></div>";

                // Only [fbitems] and [senderName] are replaced; the [feedbacklink] placeholders
                // stay in the text as written.
                emailContent = emailContent.Replace("[fbitems]", fbItems);
                emailContent = emailContent.Replace("[senderName]", WebUtility.HtmlEncode(LoginUserInfo.DisplayName));

                ViewBag.emailTo = emailTo;
                ViewBag.emailSubject = emailSubject;
                ViewBag.emailContent = emailContent;
            }

            DebugLogger.LogDebug("FeedBackController.FeedBackRequestPreview(): End");

            return PartialView();
        }

        /// <summary>
        /// Sends the feedback request and returns JSON with the strings from the service, an error
        /// flag and an error text. FeedbackItems must be non-null, since its Count is read without
        /// a check.
        /// </summary>
        [HttpPost]
        public ActionResult FeedBackRequestSend(bool isPreviewShown, FeedbackRequestParam feedbackdata)
        {
            DebugLogger.LogDebug("FeedBackController.FeedBackRequestSend(): Start");

            List<string> failList = null;

            string json = "";

            if (feedbackdata == null)
            {
                return Json(new
                {
                    data = failList,
                    IsAnyErrorPosted = true,
                    UIErrorMessage = CONST_SENDING_REQUEST_ERROR,
                });
            }

            string fbItems = "";
            string emailContent = "";
            string emailSubject = "";

            // Descriptions arrive HTML-encoded from the client and are decoded before being posted
            // to the service.
            for (int i = 0; i < feedbackdata.FeedbackItems.Count; i++)
            {
                feedbackdata.FeedbackItems[i].Description = WebUtility.HtmlDecode(feedbackdata.FeedbackItems[i].Description);
            }

            // Without a shown preview the subject and body are rebuilt here from the item titles,
            // using the same template as FeedBackRequestPreview. With a preview, the posted
            // subject is kept and the posted body is only HTML-decoded.
            if (!isPreviewShown)
            {
                for (int i = 0; i < feedbackdata.FeedbackItems.Count; i++)
                {
                    fbItems = fbItems + "<li>" + WebUtility.HtmlEncode(feedbackdata.FeedbackItems[i].Title) + "</li>";
                }


                emailSubject = string.Format("{0} is inviting you to provide feedback on team project {1}", LoginUserInfo.DisplayName, string.IsNullOrEmpty(TeamName) ? ProjectName : TeamName);
                emailContent = @"<div style='font-size:10pt;font-family:Tahoma, sans-serif;'><div id='emailcontent'><p>We want your feedback for the following item(s):</p><ol>[fbitems]</ol></div><p><a href=""[feedbacklink]"" class=""fb-req-clienttool-link"" id=""start-session-link"" style='font-size:150%;'>Start your feedback session</a></p><p>If the feedback tool is not already installed on your machine, <a href='http://go.microsoft.com/fwlink/?LinkId=230568'>install the feedback tool</a>.</p><p>Thanks,<p>[senderName]</p></p><p><i>If clicking the &quot;Start your feedback session&quot; link fails to launch the feedback session, copy the following URL </i>(<span id=""start-session-link-url"">[feedbacklink]</span>) <i>and paste it into a browser address bar to start the session.</i></p></div>";

                emailContent = emailContent.Replace("[fbitems]", fbItems);
                emailContent = emailContent.Replace("[senderName]", WebUtility.HtmlEncode(LoginUserInfo.DisplayName));

                feedbackdata.EmailSubject = emailSubject;
                feedbackdata.EmailContent = emailContent;
            }
            else
            {
                feedbackdata.EmailContent = WebUtility.HtmlDecode(feedbackdata.EmailContent);
            }

            // The sender's own email address is always set as the CC recipient, overwriting any
            // posted value.
            feedbackdata.CCEmailId = LoginUserInfo.EmailAddress;

            // Blocks on the send. A null result means the call failed, and the details, if the
            // service sent any, are now in mLastExceptionOccured.
            failList = SendFeedBackRequest(feedbackdata).Result;

            if (mLastExceptionOccured != null)
            {
                json = ExceptionHelper.ReportException(mLastExceptionOccured);
            }

            DebugLogger.LogDebug("FeedBackController.FeedBackRequestSend(): End");

            // No JsonRequestBehavior is given, which fits this POST-only action.
            return Json(new
            {
                data = failList,
                IsAnyErrorPosted = mLastExceptionOccured != null,
                UIErrorMessage = mLastExceptionOccured == null ? "" : json
            });
        }

        /// <summary>
        /// POSTs the request as JSON with the session token in a "tokenkey" header and a ten-minute
        /// timeout, and returns the list of strings the service sends back. Null is returned on any
        /// failure; an empty success body also gives null, since EnsureSuccessStatusCode does not
        /// throw on a success status.
        /// </summary>
        private async Task<List<string>> SendFeedBackRequest(FeedbackRequestParam feedbackParam)
        {
            DebugLogger.LogDebug("FeedBackController.SendFeedBackRequest(): Start");
            List<string> failList = null;

            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);

                    // Add an Accept header for JSON format.
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // List data response.
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceAddress + "/Services/FeedbackService.svc/feedback/request", feedbackParam).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        failList = await response.Content.ReadAsAsync<List<string>>();

                        if (failList == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        // Service error details are stored for FeedBackRequestSend to report. When
                        // the body has none, EnsureSuccessStatusCode throws and the catch below
                        // logs it.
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
            catch (AggregateException ae)
            {
                // Unwraps the AggregateException from the blocking .Result so the log shows the
                // real cause.
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("FeedBackController.SendFeedBackRequest(): End");
            return failList;
        }
    }
}
