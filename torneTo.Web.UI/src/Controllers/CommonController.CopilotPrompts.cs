/*
 * Relays chat queries, saved prompt management and custom instructions from form posts to a
 * backend service at the ServiceAddress app setting. Each public action reads request fields and
 * returns a JSON result. The private *Task helpers build the payload and POST it as JSON with the
 * tokenkey header, and the actions block on them through .Result. AskAliceStream also starts a
 * background loop that polls NotifyHelper.Helper under the request's stream id and pushes the text
 * over SignalR. SetStreamingKeyToRedis writes the ":stop_stream" key that this loop checks to end
 * a stream early. Failures are logged and become empty or failed results instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Configuration;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Threading;
using System.Globalization;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Alice;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.SignalR.Utilities;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    { //For calling a common functions.

        /// <summary>
        /// Sends one chat query to the backend and returns the whole answer in a single response.
        /// Boolean.Parse on rememberConversation throws if the field is missing or is not
        /// "true"/"false". That exception lands in the catch below, and the client then gets an
        /// empty AliceResult.
        /// </summary>
        public JsonResult AskAlice()
        {
            DebugLogger.LogStart("CommonController", "AskAlice");

            // Starting from a new AliceResult means every exit path serializes an object rather
            // than null, including non-success status codes and exceptions.
            AliceResult data = new AliceResult();
            string conversationId = null;

            try
            {
                string query = Request.Form["Query"];
                bool memory = Boolean.Parse(Request.Form["rememberConversation"]);

                // A conversation id is reused only when the client asks for memory and the cookie
                // exists. Otherwise it stays null and the message carries no conversation id.
                if (memory && Request.Cookies.AllKeys.Contains("ConversationId"))
                    conversationId = Request.Cookies["ConversationId"].Value;

                LicenseInfo licenseInfo = null;

                // With no LicenseInformation, a LicenseInfo is built from the standalone license.
                // Only its trial-expired flag is copied, and both feature names in the list are
                // granted.
                if (LicenseInformation == null)
                {
                    StandaloneLicense standaloneLic = CopilotStandaloneLicenseInformation;
                    licenseInfo = new LicenseInfo();
                    licenseInfo.IsTrialExpired = standaloneLic.TrialExpired;
                    licenseInfo.AllowedFeatures = new List<string>() { "torneTo.Web.Copilot4DevOpsLite", "torneTo.Web.Copilot4DevOpsPlus" };
                }
                else
                    licenseInfo = LicenseInformation;

                UserMessage userMessage = new UserMessage() { ConversationId = conversationId, Query = HttpUtility.UrlDecode(query), LicenseInfo = licenseInfo, CurrentUserInfo = LoginUserInfo };
                userMessage.Temperature = (Request.Form.AllKeys.Contains("temperature"))
                    ? (String.IsNullOrEmpty((Request.Form["temperature"]))) ? 0.2 : Convert.ToDouble(Request.Form["temperature"])
                    : 0.2;
                userMessage.Model = (Request.Form.AllKeys.Contains("model"))
                    ? Request.Form["model"]
                    : "gpt-3.5-turbo";

                // An empty apiType leaves the choice of route to configuration below. A non-empty
                // value is forwarded to the backend and may pick the route itself.
                string apiType = (Request.Form.AllKeys.Contains("api_model"))
                    ? Request.Form["api_model"]
                    : "";

                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                string askApi = "askUsingOpenAI";

                // Only a config value that parses as true switches to the alternative endpoint,
                // and that also overwrites any model sent by the form. A missing or unparseable
                // setting keeps the default endpoint and the form's model.
                if (String.IsNullOrEmpty(apiType))
                {
                    string bValue = ConfigurationManager.AppSettings[CONST_COPILOT_USE_AZURE];
                    if (Boolean.TryParse(bValue, out bool b))
                    {
                        if (b)
                        {
                            askApi = "askUsingAzureAI";
                            userMessage.Model = "mrchatgptturbo";
                        }
                    }
                }
                else
                {
                    // A supplied apiType is always forwarded as ApiValue. It switches the endpoint
                    // only when it equals CONST_COIPILOT_AI_MODEL ignoring case, and in that case
                    // the form's model is kept.
                    userMessage.ApiValue = apiType;
                    if (String.Equals(apiType, CONST_COIPILOT_AI_MODEL, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        askApi = "askUsingAzureAI";
                    }
                }

                // Each call creates its own HttpClient, which is disposed when the using block
                // ends.
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // The ten-minute timeout covers long model responses. AskAliceStream reuses
                    // the same span as its polling deadline.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The URL is absolute, built from serviceAddress plus the service path and the
                    // chosen askApi, so BaseAddress plays no part in resolving it.
                    string serviceurl = serviceAddress + "/Services/AliceService.svc/aliceService/" + askApi;

                    // .Result blocks until the backend answers, and any failure arrives wrapped in
                    // an AggregateException. That is why the first catch logs the InnerException.
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceurl, userMessage).Result;
                    // A non-success status leaves data as the empty AliceResult and logs nothing.
                    if (response.IsSuccessStatusCode)
                    {
                        data = response.Content.ReadAsAsync<AliceResult>().Result;
                        // Token figures come from the store under keys derived from the returned
                        // stream id, for example id "s1" gives "s1:tokenConsumed". Convert.ToInt32
                        // of a null string returns 0, so a missing key shows as 0, but a
                        // non-numeric value throws.
                        data.TokenCount = Convert.ToInt32(NotifyHelper.Helper.Get<string>(data.RedisStreamId + ":tokenConsumed"));
                        data.TokenLimit = Convert.ToInt32(NotifyHelper.Helper.Get<string>(data.RedisStreamId + ":tokenLimit"));
                        if (memory)
                        {
                            // The cookie is rewritten with the id the backend returned, so the
                            // next request with memory on continues that conversation. No expiry
                            // is set, so it is a session cookie.
                            Response.Cookies.Add(new HttpCookie("ConversationId", data.ConversationId));
                        }
                    }
                }

                DebugLogger.LogEnd("CommonController", "AskAlice");
                JsonResult Result = Json(new { AliceResult = data }, JsonRequestBehavior.AllowGet);
                // Raising MaxJsonLength to int.MaxValue stops JavaScriptSerializer from rejecting
                // long answers at its default size limit.
                Result.MaxJsonLength = int.MaxValue;
                return Result;
            }
            catch (AggregateException ex)
            {
                Common.DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                Common.DebugLogger.LogError(ex);
            }

            // Reached only after an exception. It returns the same JSON shape with whatever data
            // held when the failure happened.
            DebugLogger.LogEnd("CommonController", "AskAlice");
            JsonResult Result2 = Json(new { AliceResult = data }, JsonRequestBehavior.AllowGet);
            Result2.MaxJsonLength = int.MaxValue;
            return Result2;
        }

        /// <summary>
        /// Starts a streamed chat and returns at once with the backend's first AliceResult. The
        /// generated text reaches the browser later, pushed over SignalR by a background task that
        /// this action starts.
        /// </summary>
        public JsonResult AskAliceStream()
        {
            DebugLogger.LogStart("CommonController", "AskAliceStream");

            AliceResult data = new AliceResult();
            string conversationId = null;
            DebugLogger.LogDebug("AskAliceStream:: signalrId = " + Request.Headers["signalrClientId"]);
            // The key is resolved once per request from the signalrClientId header. The loop below
            // re-resolves the target client id from it on every send instead of caching one id.
            string signalrKey = GetSignalrKeyByClientId(Request.Headers["signalrClientId"]);
            DebugLogger.LogDebug("AskAliceStream:: signalr key in redis = " + signalrKey);

            UserMessage chatObj;
            IgSignalrUtility igSignalR;

            try
            {
                string query = Request.Form["Query"];
                bool memory = Boolean.Parse(Request.Form["rememberConversation"]);

                if (memory && Request.Cookies.AllKeys.Contains("ConversationId"))
                    conversationId = Request.Cookies["ConversationId"].Value;

                LicenseInfo licenseInfo = null;
                if (LicenseInformation == null)
                {
                    StandaloneLicense standaloneLic = CopilotStandaloneLicenseInformation;
                    licenseInfo = new LicenseInfo();
                    licenseInfo.IsTrialExpired = standaloneLic.TrialExpired;
                    licenseInfo.AllowedFeatures = new List<string>() { "torneTo.Web.Copilot4DevOpsLite", "torneTo.Web.Copilot4DevOpsPlus" };
                }
                else
                    licenseInfo = LicenseInformation;

                chatObj = new UserMessage() { ConversationId = conversationId, Query = HttpUtility.UrlDecode(query), LicenseInfo = licenseInfo, CurrentUserInfo = LoginUserInfo };

                // All store keys used below are derived from this id: the text itself,
                // ":stop_stream", ":tokenConsumed" and ":tokenLimit". When the form gives no id,
                // one is built as collection:user:ticks:AliceGptStream, for example
                // "c1:u1:638000000000000000:AliceGptStream". The ticks keep ids from the same user
                // apart.
                chatObj.RedisStreamId = (Request.Form.AllKeys.Contains("RedisStreamId"))
                    ? Request.Form["RedisStreamId"]
                    : ProjectCollectionId + ":" + UserName + ":" + DateTime.Now.Ticks.ToString() + ":AliceGptStream";

                string askApi = "askUsingOpenAIStream";

                chatObj.Temperature = (Request.Form.AllKeys.Contains("temperature"))
                    ? (String.IsNullOrEmpty((Request.Form["temperature"]))) ? 0.2 : Convert.ToDouble(Request.Form["temperature"])
                    : 0.2;

                chatObj.Model = (Request.Form.AllKeys.Contains("model"))
                    ? Request.Form["model"]
                    : "gpt-3.5-turbo";

                string apiType = (Request.Form.AllKeys.Contains("api_model"))
                    ? Request.Form["api_model"]
                    : "";

                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                // The routing rules are the same as in AskAlice, but both choices point at
                // streaming endpoints.
                if (String.IsNullOrEmpty(apiType))
                {
                    string bValue = ConfigurationManager.AppSettings[CONST_COPILOT_USE_AZURE];
                    if (Boolean.TryParse(bValue, out bool b))
                    {
                        if (b)
                        {
                            askApi = "AskUsingAzureAIStream";
                            chatObj.Model = "mrchatgptturbo";
                        }
                    }
                }
                else
                {
                    chatObj.ApiValue = apiType;
                    if (String.Equals(apiType, CONST_COIPILOT_AI_MODEL, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        askApi = "AskUsingAzureAIStream";
                    }
                }

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    string serviceurl = serviceAddress + "/Services/AliceService.svc/aliceService/" + askApi;

                    HttpResponseMessage response = client.PostAsJsonAsync(serviceurl, chatObj).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        data = response.Content.ReadAsAsync<AliceResult>().Result;
                        if (memory)
                        {
                            Response.Cookies.Add(new HttpCookie("ConversationId", data.ConversationId));
                        }

                        // Polling starts only when the backend reports Success. Otherwise the
                        // client gets the result and no stream follows.
                        if (data.Success)
                        {
                            igSignalR = new IgSignalrUtility();
                            // The deadline is fixed at now plus the ten-minute client timeout.
                            // This stops the loop even if no end marker ever appears in the store.
                            DateTime streamDeadline = DateTime.UtcNow + client.Timeout;

                            // The task is started and never awaited, so it runs on the thread pool
                            // after the action has returned. It works only with the captured
                            // chatObj, signalrKey, igSignalR and deadline.
                            Task task = new Task(() =>
                            {
                                bool shouldContinue = true;
                                // Each pass does four things in order: honour a stop request, read
                                // the stored text, send it if present, then sleep. The stored text
                                // is read in full and sent in full on every pass.
                                while (shouldContinue && DateTime.UtcNow < streamDeadline)
                                {
                                    string tokenConsumed = "", tokenLimit = "";
                                    string stopStreamKey = chatObj.RedisStreamId + ":stop_stream";
                                    // A non-blank stop key appends "$eos$" to the stored text,
                                    // with a ten-minute expiry. The end-marker check below then
                                    // sees it and ends the loop on this same pass.
                                    var stopStreamValue = NotifyHelper.Helper.Get<string>(stopStreamKey);
                                    if (!string.IsNullOrWhiteSpace(stopStreamValue))
                                    {
                                        var currentValue = NotifyHelper.Helper.Get<string>(chatObj.RedisStreamId);
                                        NotifyHelper.Helper.Set<string>(chatObj.RedisStreamId, currentValue + "$eos$", TimeSpan.FromMinutes(10));
                                    }
                                    var val = NotifyHelper.Helper.Get<string>(chatObj.RedisStreamId);
                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        // The end markers are matched case-insensitively. When one
                                        // appears, the loop stops after this send, and only this
                                        // final send carries the token counts. Earlier sends pass
                                        // empty strings.
                                        if (val.EndsWith("$eos$", true, CultureInfo.InvariantCulture) || val.EndsWith("$length$", true, CultureInfo.InvariantCulture))
                                        {
                                            shouldContinue = false;
                                            tokenConsumed = NotifyHelper.Helper.Get<string>(chatObj.RedisStreamId + ":tokenConsumed");
                                            tokenLimit = NotifyHelper.Helper.Get<string>(chatObj.RedisStreamId + ":tokenLimit");
                                        }

                                        //getting read of < and > from the success string, beacuse this breaks JS.
                                        val = System.Web.HttpUtility.HtmlEncode(val);

                                        string signalrCurrentClienId = GetSignalrCurrentClienIdByInitialId(signalrKey);
                                        DebugLogger.LogDebug("AskAliceStream:: latest signalr Id in redis = " + signalrCurrentClienId);

                                        // Sends the HTML-encoded text, the stream id and the token
                                        // figures to the client id looked up just above.
                                        igSignalR.SendAliceGptStream(signalrCurrentClienId, val, chatObj.RedisStreamId, tokenConsumed, tokenLimit);
                                    }
                                    else
                                    {
                                        // An empty or missing value adds half a second to the
                                        // wait. An idle pass therefore waits about one second,
                                        // while a pass that sent text waits 500 ms.
                                        Thread.Sleep(500);
                                    }

                                    // This sleep runs on every pass, including the last one. At
                                    // 500 ms per pass, the ten-minute deadline allows at most
                                    // about 1200 passes.
                                    Thread.Sleep(500);
                                }
                            });

                            task.Start();
                        }

                    }
                }

                DebugLogger.LogEnd("CommonController", "AskAlice");
                // Returns before any streamed text is sent. The client receives only what the
                // start call returned.
                JsonResult Result = Json(new { AliceResult = data }, JsonRequestBehavior.AllowGet);
                Result.MaxJsonLength = int.MaxValue;
                return Result;
            }
            catch (AggregateException ex)
            {
                Common.DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                Common.DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonController", "AskAliceStream");
            JsonResult Result2 = Json(new { AliceResult = data }, JsonRequestBehavior.AllowGet);
            Result2.MaxJsonLength = int.MaxValue;
            return Result2;
        }


        /// <summary>
        /// Saves a prompt and maps the returned status to JSON. Success gives an empty
        /// errorMessage, AlreadyExist gives a fixed message about the duplicate name, and any other
        /// status goes through ExceptionHelper.ReportException.
        /// </summary>
        public ActionResult SaveDynamicPrompt()
        {
            DebugLogger.LogStart("CommonContrtoller", "SaveDynamicPrompt");

            SaveDPInfo saveDPInfo = new SaveDPInfo();
            Boolean isSuccess = false;
            string errorMessage = string.Empty;

            // SaveDynamicPromptTask catches its own exceptions, so this .Result yields Failure
            // instead of throwing.
            WAStatusCode status = SaveDynamicPromptTask(saveDPInfo).Result;

            if (status == WAStatusCode.Success)
            {
                isSuccess = true;
            }
            else if (status == WAStatusCode.AlreadyExist)
            {
                isSuccess = false;
                errorMessage = "A Prompt with the same name already exists, kindly provide another name";
            }
            else
            {
                errorMessage = ExceptionHelper.ReportException(status);
            }

            DebugLogger.LogEnd("CommonContrtoller", "SaveDynamicPrompt");
            return Json(new { success = isSuccess, errorMessage = errorMessage }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Fills the passed SaveDPInfo from form fields and the logged-in user, then POSTs it with
        /// the overwrite flag in the query string. It returns Failure unless the backend sends back
        /// a status.
        /// </summary>
        private async Task<WAStatusCode> SaveDynamicPromptTask(SaveDPInfo saveDPInfo)
        {
            DebugLogger.LogStart("CommonController", "SaveDynamicPromptTask");

            WAStatusCode status = WAStatusCode.Failure;

            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    // Every save gets a fresh Guid, even when overwriting.
                    Guid id = Guid.NewGuid();
                    saveDPInfo.Id = id;
                    saveDPInfo.PromptName = Request.Form["PromptName"];
                    saveDPInfo.Prompt = Request.Form["Prompt"];
                    saveDPInfo.Context = Request.Form["Context"];
                    saveDPInfo.Query1 = Request.Form["Query1"];
                    saveDPInfo.Query2 = Request.Form["Query2"];
                    saveDPInfo.Query1Value = Request.Form["Query1Value"];
                    saveDPInfo.Query2Value = Request.Form["Query2Value"];
                    saveDPInfo.Querytext1 = Request.Form["Querytext1"];
                    saveDPInfo.Querytext2 = Request.Form["Querytext2"];
                    saveDPInfo.fields1 = Request.Form["Fields1"];
                    saveDPInfo.fields2 = Request.Form["Fields2"];
                    saveDPInfo.CollectionId = Request.Form["collectionId"];
                    saveDPInfo.CollectionName = Request.Form["collectionName"];
                    saveDPInfo.ProjectId = Request.Form["projectId"];
                    saveDPInfo.ProjectName = Request.Form["projectName"];
                    saveDPInfo.isQuery1Checked = Request.Form["isquery1checked"];
                    saveDPInfo.isQuery2Checked = Request.Form["isquery2checked"];

                    saveDPInfo.userInfo = LoginUserInfo;

                    // A missing or non-boolean isoverwrite throws here, before any request is
                    // made. The catch then leaves the status at Failure.
                    Boolean isoverwrite = Boolean.Parse(Request.Form["isoverwrite"]);

                    // Concatenating the bool writes "True" or "False" into the query string.
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceAddress + "/Services/AliceService.svc/" + "SaveDynamicPrompt?isoverwrite=" + isoverwrite, saveDPInfo).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // The response body is read as a WAStatusCode, so Success, AlreadyExist or
                        // any other status comes straight from the backend.
                        status = await response.Content.ReadAsAsync<WAStatusCode>();
                    }
                    else
                    {
                        // A non-success status throws an HttpRequestException here. The catch logs
                        // it and Failure is returned.
                        response.EnsureSuccessStatusCode();
                    }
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

            DebugLogger.LogEnd("CommonController", "SaveDynamicPromptTask");

            return status;
        }

        /// <summary>
        /// Returns the saved prompts for a collection and project. A null list is always reported
        /// as NotAuthorised, whatever the real cause, while an empty list counts as success. An
        /// exception leaves success false with an empty errorMessage.
        /// </summary>
        public JsonResult GetPrompts()
        {
            DebugLogger.LogStart("CommonController", "GetPrompts");
            Boolean success = false;
            string errorMessage = string.Empty;
            List<SaveDPInfo> savedDPInfo = null;

            try
            {
                string collectionId = Request.Form["collectionId"];
                string projectId = Request.Form["projectId"];

                savedDPInfo = GetPromptsTask(collectionId, projectId).Result;

                if (savedDPInfo != null)
                {
                    success = true;
                }
                else
                {
                    success = false;
                    errorMessage = ExceptionHelper.ReportException(WAStatusCode.NotAuthorised);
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
            DebugLogger.LogEnd("CommonController", "GetPrompts");

            return Json(new { issuccess = success, errorMessage = errorMessage, savedDPInfo = savedDPInfo }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns null on every failure path, and that null is how GetPrompts detects a failure.
        /// </summary>
        private async Task<List<SaveDPInfo>> GetPromptsTask(string CollectionId, string ProjectId)
        {
            DebugLogger.LogStart("CommonController", "GetPromptsTask");

            List<SaveDPInfo> saveDPInfo = null;

            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    // The collection id travels URL-encoded in the query string, and the project
                    // id is sent as the JSON body.
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceAddress + "/Services/AliceService.svc/" + "GetSavedDynamicPromptInfo?collectionId=" + HttpUtility.UrlEncode(CollectionId), ProjectId).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        saveDPInfo = await response.Content.ReadAsAsync<List<SaveDPInfo>>();
                    }
                    else
                    {
                        // On failure the error body is stored in the controller field
                        // mLastExceptionOccured, where other members can read it. If no details
                        // come back, EnsureSuccessStatusCode throws and the catch logs it.
                        // Otherwise the details are logged.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();

                        if (mLastExceptionOccured == null)
                            response.EnsureSuccessStatusCode();
                        else
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                    }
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

            DebugLogger.LogEnd("CommonController", "GetPromptsTask");
            return saveDPInfo;
        }
        /// <summary>
        /// Deletes a saved prompt by name within a project. The backend status is mapped to JSON
        /// the same way as in SaveDynamicPrompt.
        /// </summary>
        public ActionResult DeleteDynamicPrompts()
        {
            DebugLogger.LogStart("CommonContrtoller", "DeleteDynamicPrompts");

            Boolean isSuccess = false;
            string errorMessage = string.Empty;


            string PromptName = Request.Form["PromptName"];
            string ProjectId = Request.Form["projectId"];
            // Exceptions inside DeleteDynamicPromptsTask are caught there, so this yields Failure
            // rather than throwing.
            WAStatusCode status = DeleteDynamicPromptsTask(PromptName, ProjectId).Result;

            if (status == WAStatusCode.Success)
            {
                isSuccess = true;
            }
            else if (status == WAStatusCode.AlreadyExist)
            {
                isSuccess = false;
                errorMessage = "A Prompt with the same name already exists, kindly provide another name";
            }
            else
            {
                errorMessage = ExceptionHelper.ReportException(status);
            }

            DebugLogger.LogEnd("CommonContrtoller", "DeleteDynamicPrompts");
            return Json(new { success = isSuccess, errorMessage = errorMessage }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The prompt name travels URL-encoded in the query string and the project id as the JSON
        /// body. Any failure leaves the status at Failure.
        /// </summary>
        private async Task<WAStatusCode> DeleteDynamicPromptsTask(string PromptName, string ProjectId)
        {
            DebugLogger.LogStart("CommonController", "DeleteDynamicPromptsTask");

            WAStatusCode status = WAStatusCode.Failure;

            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    HttpResponseMessage response = client.PostAsJsonAsync(serviceAddress + "/Services/AliceService.svc/" + "DeleteDynamicPrompt?PromptName=" + HttpUtility.UrlEncode(PromptName), ProjectId).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        status = await response.Content.ReadAsAsync<WAStatusCode>();
                    }
                    else
                    {
                        response.EnsureSuccessStatusCode();
                    }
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

            DebugLogger.LogEnd("CommonController", "DeleteDynamicPromptsTask");

            return status;
        }

        /// <summary>
        /// Saves custom instructions. Only issuccess is reported, with no error text, so every
        /// non-Success status looks the same to the client.
        /// </summary>
        public JsonResult SaveCustomInstruction()
        {
            DebugLogger.LogStart("CommonContrtoller", "SaveCustomInstruction");

            Boolean isSuccess = false;

            WAStatusCode status = SaveCustomInstructionTask().Result;

            if (status == WAStatusCode.Success)
            {
                isSuccess = true;
            }

            DebugLogger.LogEnd("CommonContrtoller", "SaveCustomInstruction");

            return Json(new { issuccess = isSuccess }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds a CopilotCustomInstructions from form fields with a fresh Guid and the logged-in
        /// user. It is posted only when the component field parses.
        /// </summary>
        private async Task<WAStatusCode> SaveCustomInstructionTask()
        {
            DebugLogger.LogStart("CommonController", "SaveCustomInstructionTask");

            WAStatusCode status = WAStatusCode.Failure;

            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    CopilotCustomInstructions customIns = new CopilotCustomInstructions();
                    Guid id = Guid.NewGuid();
                    customIns.Id = id;
                    customIns.CollectionId = Request.Form["collectionId"];
                    customIns.CollectionName = Request.Form["collectionName"];
                    customIns.ProjectId = Request.Form["projectId"];
                    customIns.ProjectName = Request.Form["projectName"];
                    customIns.Instructions = Request.Form["instruction"];
                    customIns.InstructionsDetails = Request.Form["instructionDetails"];
                    customIns.Language = Request.Form["language"];
                    customIns.OutputLength = Request.Form["outputLength"];
                    customIns.Model = Request.Form["model"];

                    // Temperature is parsed with the current culture. Anything that fails to
                    // parse, including a missing field, leaves the property at its default.
                    if (Double.TryParse(Request.Form["temperature"], out double temperature))
                    {
                        customIns.Temperature = temperature;
                    }

                    customIns.User = LoginUserInfo;

                    // Parsing ignores case, and Enum.TryParse also accepts numeric strings such as
                    // "1". A missing or unparseable component returns Failure without any request.
                    if (Enum.TryParse(Request.Form["component"], true, out CopilotComponent parseComponent))
                    {
                        customIns.Component = parseComponent;
                    }
                    else
                    {
                        DebugLogger.LogInfo("component is empty");
                        return status;
                    }

                    // Unlike the prompt helpers, this POST carries no query string. All data goes
                    // in the JSON body.
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceAddress + "/Services/AliceService.svc/" + "SaveCustomInstructions", customIns).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        status = await response.Content.ReadAsAsync<WAStatusCode>();
                    }
                    else
                    {
                        response.EnsureSuccessStatusCode();
                    }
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

            DebugLogger.LogEnd("CommonController", "SaveCustomInstructionTask");

            return status;
        }

        /// <summary>
        /// Asks a running AskAliceStream loop to stop by writing streamingKey + ":stop_stream" to
        /// the store with a ten-minute expiry. The loop checks only that the value is non-blank,
        /// then appends the end marker to the stream and exits.
        /// </summary>
        public JsonResult SetStreamingKeyToRedis(string streamingKey)
        {
            JsonResult jsonResult = Json(new { success = false }, JsonRequestBehavior.AllowGet);
            try
            {
                DebugLogger.LogStart("CommonController", "SetStreamingKeyToRedis");
                string signalrKey = GetSignalrKeyByClientId(Request.Headers["signalrClientId"]);
                // A blank key returns an error at once and writes nothing to the store.
                if (string.IsNullOrWhiteSpace(streamingKey))
                {
                    jsonResult = Json(new { success = false, errorMessage = "Unable to get stream ID" }, JsonRequestBehavior.AllowGet);
                    return jsonResult;
                }

                string redisKey = streamingKey + ":stop_stream";
                // The stored text only needs to be non-blank. success reflects whether Set
                // reported true.
                if (NotifyHelper.Helper.Set(redisKey, ":stop_stream", TimeSpan.FromMinutes(10)))
                {
                    jsonResult = Json(new { success = true }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    jsonResult = Json(new { success = false, errorMessage = "Unable to set key to the Redis" }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                // Any exception is returned to the client as its message, with success false.
                jsonResult = Json(new { success = false, errorMessage = ex.Message }, JsonRequestBehavior.AllowGet);
            }
            DebugLogger.LogEnd("CommonController", "SetStreamingKeyToRedis");
            return jsonResult;
        }


        /// <summary>
        /// Reads the custom instructions for the current user, collection, project and component.
        /// The arguments come from MVC model binding rather than Request.Form.
        /// </summary>
        public JsonResult GetCustomInstruction(string collectionId, string projectId, CopilotComponent component)
        {
            DebugLogger.LogStart("CommonController", "GetCustomInstruction");
            Boolean success = false;
            CopilotCustomInstructions customIns = null;

            try
            {
                // If either id is missing or nobody is logged in, this returns early with
                // issuccess false and instructions as an empty string rather than null.
                if (string.IsNullOrEmpty(collectionId) || string.IsNullOrEmpty(projectId) || LoginUserInfo == null)
                {
                    return Json(new { issuccess = success, instructions = "" }, JsonRequestBehavior.AllowGet);
                }

                // The logged-in user's Id is passed along, so the lookup is made for one user,
                // project and component.
                customIns = GetCustomInstructionTask(collectionId, projectId, LoginUserInfo.Id, component).Result;

                if (customIns != null)
                {
                    success = true;
                }
                else
                {
                    success = false;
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
            DebugLogger.LogEnd("CommonController", "GetCustomInstruction");

            // A null result from the lookup or an exception gives issuccess false with null
            // instructions.
            return Json(new { issuccess = success, instructions = customIns }, JsonRequestBehavior.AllowGet);
        }


    }
}
