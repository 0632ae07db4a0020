/*
 * Serves partial views for the test case, use case, login, test-run configuration and template
 * dialogs, and handles project sign-in and template listing. LoginToProject checks the server URL
 * and sends the credentials as headers to the authenticator's BeginAuthenticate endpoint. When
 * OAuth is off, it turns the returned JSON string into a token, stores it in a TargetServerInfo
 * and hands that to the component's connection manager. GetTemplates and GetTemplatesFiles both
 * block on GetTemplatesTask, which queries the resource service. That task logs every failure and
 * returns null, and both callers replace null with an empty collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Web.Mvc;
using System.Net.Http;
using System.Configuration;
using System.Web;

using torneTo.Web.UI.Models;
using Kendo.Mvc.UI;
using torneTo.Web.Common;
using System.Reflection;
using torneTo.Web.UI.Models.Interfaces;
using System.Linq;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {

        public ActionResult TestCasesPlugin(String containerId, string componentName)
        {
            DebugLogger.LogDebug("CommonController.TestCasesPlugin(): Start");
            // Records a telemetry event for each render, tagged with the component name under the
            // "Module" property.
            MvcApplication.AppInsights.TrackEvent("Render TestCases Tab", new Dictionary<string, string> { { "Module", componentName } });
            // The container id reaches the partial view through ViewBag.ControlId, the same key
            // the use case, login and test-run dialogs use.
            ViewBag.ControlId = containerId;
            DebugLogger.LogDebug("CommonController.TestCasesPlugin(): End");
            return this.PartialView();
        }
        /// <summary>
        /// Called by base.LoadUI
        /// </summary>
        /// <param name="containerId"></param>
        /// <param name="componentName"></param>
        /// <returns></returns>
        public ActionResult UseCase(String containerId, string componentName)
        {
            DebugLogger.LogDebug("CommonController.UseCase(): Start");
            ViewBag.ControlId = containerId;
            DebugLogger.LogDebug("CommonController.UseCase(): End");
            return this.PartialView("UseCase");
        }

        [HttpPost]
        public JsonResult LoginToProject(UserModels model, string componentName)
        {
            DebugLogger.LogDebug("CommonController.LoginToProject(): Start");
            try
            {
                // Only a missing, empty or exactly "false" EnableOAuth value enables the token
                // path below. The comparison is case-sensitive, so "False" or "true" skips it and
                // the method ends with "Connecting Problem".
                string enableOAuth = ConfigurationManager.AppSettings["EnableOAuth"];
                string consumerKey = ConfigurationManager.AppSettings["WebServiceConsumerKey"];
                string consumerSecret = ConfigurationManager.AppSettings["WebServiceConsumerSecret"];
                string domain = model.UserDomain;
                string emailAddress = model.EmailAddress;
                string password = model.Password;
                string serverUrl = model.TFSServerURL;
                string oAuthAccessToken = model.OAuthAccessToken;
                // The URL is checked before any network call. A rejected URL throws, and the catch
                // block turns that into a result=false JSON reply.
                if (!CommonUtility.IsValidUrl(serverUrl))
                {
                    DebugLogger.LogInfo("Requested server url : " + serverUrl + " is not allowed to connect.");
                    throw new Exception("Requested server url is not allowed by the system.");
                }
                string controllerName = this.ControllerContext.RouteData.GetRequiredString("controller");
                string actionMethodName = "GetAccessKey";
                // The callback is this request's scheme, host and port, with no path or query,
                // followed by the routed path of GetAccessKey on this same controller.
                string callBackUrlSuffix = String.Format("{0}{1}", Request.Url.GetLeftPart(UriPartial.Authority), Url.Action(actionMethodName, controllerName));

                // The body is empty, so ContentLength is 0 and every input travels in a request
                // header.
                var request = (HttpWebRequest)WebRequest.Create(new Uri(GetServiceURL(Service.Authenticator) + @"/BeginAuthenticate"));
                request.Method = "GET";
                request.ContentLength = 0;
                request.ContentType = "application/json";
                request.Headers.Add("consumerkey", consumerKey);
                request.Headers.Add("consumersecret", consumerSecret);
                request.Headers.Add("callback", callBackUrlSuffix);
                request.Headers.Add("SetServerUri", HttpUtility.UrlEncode(serverUrl));
                request.Headers.Add("id", emailAddress);
                // The password is encrypted with CommonUtility.EncryptString and then URL-encoded,
                // because the ciphertext is placed in a header. The server URL on the line above
                // is URL-encoded in the same way.
                request.Headers.Add("pwd", HttpUtility.UrlEncode(CommonUtility.EncryptString(password, "YOUR_PASSPHRASE", "YOUR_SALT", "MD5", 3, "YOUR_INIT_VECTOR", 256)));
                request.Headers.Add("domain", domain);
                request.Headers.Add("oauthtoken", oAuthAccessToken);

                string resultStr = string.Empty;
                // HttpWebRequest.GetResponse throws a WebException for error statuses. The status
                // check below therefore also rejects other non-OK success codes such as 204, and
                // both cases end in the catch block.
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new HttpException((int)response.StatusCode, response.StatusDescription);
                    }
                    using (Stream stream = response.GetResponseStream())
                    {
                        // The whole body is read as UTF-8 before the OAuth setting is checked,
                        // although only the non-OAuth branch uses it.
                        resultStr = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                        if (String.IsNullOrEmpty(enableOAuth) || enableOAuth == "false")
                        {
                            if (!string.IsNullOrEmpty(resultStr))
                            {
                                // The body is expected to be a JSON string literal. Deserializing
                                // it as a string strips the quotes and escapes, so "\"abc\""
                                // yields abc. A body that is not a JSON string throws, and the
                                // catch handles it.
                                JavaScriptSerializer json_serializer = new JavaScriptSerializer();
                                //convert json string to tokenkey
                                var tokenkey = json_serializer.Deserialize(resultStr, typeof(string)).ToString();
                                // The server info is filled from the model's properties, which
                                // hold the same values as the locals above. The token key is the
                                // deserialized body.
                                TargetServerInfo targetServerInfo = null;
                                targetServerInfo = new TargetServerInfo();
                                targetServerInfo.UserName = model.EmailAddress;
                                targetServerInfo.TargetServerUrl = model.TFSServerURL;
                                targetServerInfo.Domain = model.UserDomain;
                                targetServerInfo.TargteServerTokenKey = tokenkey;
                                // The connection manager is resolved by component name. If none is
                                // found, login still reports success, but AfterLoginToProject is
                                // not called.
                                IProjectConnection connectionMgrController = UIUtility.GetProjectConnectionManager(componentName, this.ControllerContext);
                                if (connectionMgrController != null)
                                {
                                    connectionMgrController.AfterLoginToProject(targetServerInfo);
                                }
                                DebugLogger.LogDebug("CommonController.LoginToProject(): End");
                                // The token goes back to the caller inside targetServerInfo, along
                                // with the success flag.
                                return Json(new { result = true, ErrorMessage = "Successfully Connected", targetServerInfo = targetServerInfo }, JsonRequestBehavior.AllowGet);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // ExceptionHelper builds the reported message. It is kept in ViewBag and reused as
                // the JSON ErrorMessage.
                ViewBag.ErrorMessage = ExceptionHelper.ReportException(e);
                DebugLogger.LogDebug("CommonController.LoginToProject(): End");
                return Json(new { result = false, ErrorMessage = ViewBag.ErrorMessage }, JsonRequestBehavior.AllowGet);
            }
            DebugLogger.LogDebug("CommonController.LoginToProject(): End");
            // Reached without an exception when OAuth is enabled or the response body is empty.
            return Json(new { result = false, ErrorMessage = "Connecting Problem" }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// AllowAnonymous makes MVC skip authorization filters for this action, so the dialog can
        /// be served to a caller who is not signed in.
        /// </summary>
        [AllowAnonymous]
        public ActionResult LoginDialog(String containerId, bool isTfsEmbedOrVstsLoginDialog)
        {
            DebugLogger.LogDebug("CommonController.LoginDialog(): Start");
            ViewBag.ControlId = containerId;
            // The flag is passed through unchanged for the LoginDialog view to read.
            ViewBag.isTfsEmbedOrVstsLoginDialog = isTfsEmbedOrVstsLoginDialog;
            DebugLogger.LogDebug("CommonController.LoginDialog(): End");
            return this.PartialView("LoginDialog");
        }

        public ActionResult TestRunConfigDialog(String containerId)
        {
            DebugLogger.LogDebug("CommonController.TestRunConfigDialog(): Start");
            ViewBag.ControlId = containerId;
            // "[Any]" is first, so it is the first entry the view receives through
            // ViewData["runStates"]. The other entries follow in the order listed.
            List<string> runStates = new List<string>() { "[Any]", "Unspecified", "NotStarted", "InProgress", "Completed", "Aborted", "Waiting", "NeedsInvestigation" };
            ViewData["runStates"] = runStates;
            DebugLogger.LogDebug("CommonController.TestRunConfigDialog(): End");
            return this.PartialView("TestRunConfigDialog");
        }

        public ActionResult LoginDialogForm(String containerId)
        {
            ViewBag.ControlId = containerId;
            return PartialView("LoginDialogForm");
        }

        #region Template

        public ActionResult UpdateAllTemplatesDialogPlugin(String containerId, String fileDialogTitle, String templateListTitle)
        {
            // Titles reach the view through ViewBag under these exact keys. Note that
            // fileDialogTitle starts lower-case and TemplateListTitle upper-case.
            ViewBag.ContainerId = containerId;
            ViewBag.fileDialogTitle = fileDialogTitle;
            ViewBag.TemplateListTitle = templateListTitle;
            return PartialView("UpdateAllTemplatesDialogPlugin");
        }

        public ActionResult UpdateAllTemplatesPlugin(String containerId, String templateListTitle)
        {
            ViewBag.ContainerId = containerId;
            ViewBag.ContainerId = containerId;
            ViewBag.TemplateListTitle = templateListTitle;
            return PartialView("UpdateAllTemplatesPlugin");
        }

        public ActionResult LoadTemplates([DataSourceRequest] DataSourceRequest request)
        {
            DebugLogger.LogDebug("CommonController.LoadTemplates(): Start");
            DataSourceResult result1 = new DataSourceResult();
            JsonResult jsonResult = Json(result1);
            // Raising MaxJsonLength to int.MaxValue keeps the JSON serializer from rejecting a
            // large payload. GetTemplates does the same.
            jsonResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug("CommonController.LoadTemplates(): End");
            return jsonResult;
        }
        /// <summary>
        /// This Method is called by any controller and view
        /// Calls GetTemplatesTask.Result
        /// </summary>
        /// <param name="componentName"></param>
        /// <param name="folderName"></param>
        /// <param name="isTemplateCompatiblityEnable"></param>
        /// <param name="withContent"></param>
        /// <returns></returns>
        public JsonResult GetTemplates(string componentName, string folderName, bool isTemplateCompatiblityEnable, bool withContent)
        {
            DebugLogger.LogDebug("CommonController.GetTemplates(): Start");
            TemplateFileCollection templates = new TemplateFileCollection();

            // Templates are fetched when either argument is non-empty. With both empty, the reply
            // is an empty collection with count 0.
            if (!String.IsNullOrEmpty(componentName) || !String.IsNullOrEmpty(folderName))
            {

                string fileTypeStr =
                    UIUtility.GetFileTypesByComponent(componentName);

                // Enum.Parse throws ArgumentException when the component's type string is not a
                // FileType name. Nothing catches it here, so the exception leaves the action.
                FileType fileType = (FileType)Enum.Parse(typeof(FileType), fileTypeStr);
                // .Result blocks until the task finishes. A null result becomes an empty
                // collection, so the Count, foreach and Insert calls below never see null.
                templates = GetTemplatesTask(fileType, folderName, isTemplateCompatiblityEnable, withContent).Result ?? new TemplateFileCollection();

                if (templates != null && templates.Count > 0)
                {
                    foreach (TemplateFile tf in templates)
                    {
                        // Templates with no ImageContent get the default custom-template image
                        // path. Ones that have image content keep their imageUrl.
                        if (tf.ImageContent == null)
                            tf.imageUrl = "../../../Content/images/customTemplate.jpg";
                    }
                }


                // The comparison is exact and case-sensitive. Only "Basic" gets the blank
                // template, taken from the component's module controller.
                if (folderName == "Basic")
                {
                    // The status starts as None, so when no module controller is found, or its
                    // call does not return Success, no Blank entry is added.
                    OperationResult operResult = new OperationResult(OperationStatusTypes.None);

                    IFileManagement controller = UIUtility.GetModuleController(componentName, this.ControllerContext);
                    string fileContent = string.Empty;
                    if (controller != null)
                    {
                        operResult = controller.GetBlankTemplateFileContent();
                    }
                    if (operResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        fileContent = operResult.Tag as string;
                        // Inserting at index 0 puts Blank first. For example, three templates from
                        // the service become four, with Blank at index 0, and the count in the
                        // reply is 4.
                        templates.Insert(0, new TemplateFile()
                        {
                            Name = "Blank",
                            imageUrl = "../../../Content/images/blankTemplate.png",
                            FileContent = fileContent
                        }); ;
                    }
                }
            }

            // Wrap pairs the collection with its count, read after any Blank insertion. AllowGet
            // lets GET requests receive this JSON.
            JsonResult jsonResult = Json(new torneTo.Web.Common.Wrap<TemplateFileCollection, int>(templates, templates.Count), JsonRequestBehavior.AllowGet);
            jsonResult.MaxJsonLength = int.MaxValue;

            DebugLogger.LogDebug("CommonController.GetTemplates(): End");
            return jsonResult;
        }

        public TemplateFileCollection GetTemplatesFiles(FileType fileType, string folderName, bool isTemplateCompatiblityEnable, bool withContent, bool isCalledFromTemplateDesigner, bool loadDocumentTemplateFiles)
        {
            DebugLogger.LogDebug("CommonController.GetTemplatesFiles(): Start");
            TemplateFileCollection templates = new TemplateFileCollection();
            // Unlike GetTemplates, this takes the FileType directly and requires only a non-empty
            // folder name. It also forwards the designer and document-template flags.
            if (!String.IsNullOrEmpty(folderName))
            {
                templates = GetTemplatesTask(fileType, folderName, isTemplateCompatiblityEnable, withContent, isCalledFromTemplateDesigner, loadDocumentTemplateFiles).Result ?? new TemplateFileCollection();

            }
            DebugLogger.LogDebug("CommonController.GetTemplatesFiles(): End");
            return templates;
        }
        #endregion Template

        /// <summary>
        /// Callers block on this task's Result. The success path also blocks on .Result internally,
        /// and only the error branch awaits, with ConfigureAwait(false).
        /// </summary>
        private async System.Threading.Tasks.Task<TemplateFileCollection> GetTemplatesTask(FileType type, string folderName,  bool isTemplateCompatiblityEnable, bool withContent = true, bool isCalledFromTemplateDesigner = false, bool loadDocumentTemplateFiles = false)
        {
            DebugLogger.LogDebug("CommonController.GetTemplatesTask(): Start");
            TemplateFileCollection templateFiles = null;
            try
            {
                // ServiceAddress is used both as the client's BaseAddress and as the prefix of the
                // absolute URL passed to GetAsync, so the absolute URL is the one requested.
                string strServiceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.BaseAddress = new Uri(strServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    // Each request sends the controller's TokenKey in a "tokenkey" header.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    
                    // The ten-minute timeout allows for slow responses, since withContent may ask
                    // for full template contents.
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // Booleans are written with bool.ToString, so the query carries "True" or
                    // "False". The file type is sent as its enum name.
                    System.Net.Http.HttpResponseMessage response = client.GetAsync(strServiceAddress + "/Services/ResourceService.svc/resources/gettemplatefiles?fileType=" + type.ToString() + "&folderName=" + folderName + "&isTemplateCompatiblityEnable=" + isTemplateCompatiblityEnable.ToString() + "&withContent=" + withContent.ToString() + "&isCalledFromTemplateDesigner=" + isCalledFromTemplateDesigner.ToString() + "&loadDocumentTemplateFiles=" + loadDocumentTemplateFiles.ToString()).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        string templateFilesStr = response.Content.ReadAsStringAsync().Result;
                        if (templateFilesStr == null)
                        {
                            DebugLogger.LogDebug("(CommonController) Service response str is null");
                        }
                        else
                        {
                            // CommonUtility.Deserialize turns the body into the collection.
                            templateFiles = CommonUtility.Deserialize<TemplateFileCollection>(templateFilesStr);
                        }
                        if (templateFiles == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        // On a failure status, the body is read as ExceptionDetails into the
                        // mLastExceptionDetails field, where it stays until the next failure
                        // overwrites it.
                        mLastExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>().ConfigureAwait(false);
                        if (mLastExceptionDetails != null)
                        {
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                        else
                        {
                            // With no details available, EnsureSuccessStatusCode throws
                            // HttpRequestException. The general catch below logs it, and null is
                            // returned.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException aggrEx)
            {
                // The .Result calls wrap failures in AggregateException, so the inner exception is
                // logged when present.
                DebugLogger.LogError(aggrEx.InnerException ?? aggrEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("CommonController.GetTemplatesTask(): End");
            // Null on any caught failure or failure status. Both callers replace null with an
            // empty TemplateFileCollection.
            return templateFiles;
        }

    }

}
