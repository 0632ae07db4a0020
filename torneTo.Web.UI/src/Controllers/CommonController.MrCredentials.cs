/*
 * Handles the MR credential and external sign-in steps of the common controller, plus a work item
 * field lookup. Registration and blocking after failed logins each build an HttpClient per call
 * and post to CommonService.svc at the ServiceAddress app setting. Each returns a WAStatusCode
 * that the public action turns into a JSON object of success and message, with ExceptionHelper
 * supplying the message on failure. The sign-in and re-authentication dialog actions only fill
 * ViewBag for partial views, and GetMRCredentialsSignInConfig picks the dialog texts. External
 * authentication builds an encoded return address, shows a view, and then raises an OpenID Connect
 * challenge through OWIN.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.IgPlugin;
using torneTo.Web.UI.Models;
using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Web.SessionState;
using Microsoft.Owin.Security;
using System.Web;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// Common controller
    /// </summary>
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// Register mr user
        /// </summary>
        /// <param name="mrRegisterationUserInfo"></param>
        public ActionResult RegisterMrUser(MrRegisterationUserInfo mrRegisterationUserInfo)
        {
            DebugLogger.LogStart("CommonContrtoller", "RegisterMrUser");

            bool success = false;
            string message = string.Empty;

            // Blocks on the task's result; the task catches its own exceptions, so a failed call
            // arrives here as ConnectionError rather than as a thrown exception.
            WAStatusCode status = RegisterMrUserTask(mrRegisterationUserInfo).Result;

            if (status == WAStatusCode.OperationSuccess)
            {
                success = true;
            }
            else
            {
                // Any status other than OperationSuccess, including the ConnectionError default,
                // is turned into a user-facing message.
                message = ExceptionHelper.ReportException(status);
            }

            DebugLogger.LogEnd("CommonContrtoller", "RegisterMrUser");

            return Json(new { success, message }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Starts at ConnectionError and changes only when the service answers with a success code,
        /// so every thrown or non-success path reports ConnectionError.
        /// </summary>
        private async Task<WAStatusCode> RegisterMrUserTask(MrRegisterationUserInfo mrRegisterationUserInfo)
        {
            DebugLogger.LogStart("CommonController", "RegisterMrUserTask");

            WAStatusCode status = WAStatusCode.ConnectionError;

            try
            {
                string address = ConfigurationManager.AppSettings["ServiceAddress"];

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(address);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The tokenkey header comes from the base controller's TokenKey and is sent
                    // with every request this client makes.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    // The password, confirmation and user name are encrypted in place with AES-256
                    // using the key and IV constants from CommonUtility, so the caller's model
                    // object no longer holds the plain values afterwards.
                    mrRegisterationUserInfo.Password = CommonUtility.EncryptStringAES256(mrRegisterationUserInfo.Password, CommonUtility.CONST_AES256_KEY, CommonUtility.CONST_AES256_IV);
                    mrRegisterationUserInfo.ConfirmPassword = CommonUtility.EncryptStringAES256(mrRegisterationUserInfo.ConfirmPassword, CommonUtility.CONST_AES256_KEY, CommonUtility.CONST_AES256_IV);
                    mrRegisterationUserInfo.UserName = CommonUtility.EncryptStringAES256(mrRegisterationUserInfo.UserName, CommonUtility.CONST_AES256_KEY, CommonUtility.CONST_AES256_IV);
                    // Email, id and domain are overwritten from the logged-in user, so any values
                    // the client posted for these fields are ignored.
                    mrRegisterationUserInfo.EmailAddress = LoginUserInfo.EmailAddress;
                    mrRegisterationUserInfo.Id = LoginUserInfo.Id;
                    mrRegisterationUserInfo.DomainName = LoginUserInfo.DomainName;
                    client.DefaultRequestHeaders.Add("domain", UserDomain);
                    client.DefaultRequestHeaders.Add("oauthtoken", "");
                    // Ten minutes, allowing for a slow service before the call is abandoned.
                    client.Timeout = new TimeSpan(00, 10, 00);

                    // Waiting on Result wraps a transport failure in an AggregateException, which
                    // the first catch unwraps so the log shows the inner cause.
                    HttpResponseMessage response = client.PostAsJsonAsync(address + "/Services/CommonService.svc/RegisterMrUser", mrRegisterationUserInfo).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // The response body is read as the service's own WAStatusCode, which may
                        // itself be an error code.
                        status = await response.Content.ReadAsAsync<WAStatusCode>();
                    }
                    else
                    {
                        // Throws HttpRequestException for the non-success status; the general
                        // catch logs it and the method returns ConnectionError.
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
            catch (AggregateException aex)
            {
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonController", "RegisterMrUserTask");
            return status;
        }

        /// <summary>
        /// Mr Credential SignIn.
        /// </summary>
        /// <param name="containerId">Container Div Id</param>
        /// <param name="moduleCommandType">Module command type.</param>
        public ActionResult MRCredentialsSignIn(string containerId, string moduleCommandType)
        {
            ViewBag.ControlId = containerId;
            // The config decides the dialog title and password box texts the partial view shows;
            // moduleCommandType is not used here.
            ViewBag.MRCredentialsSignInConfig = GetMRCredentialsSignInConfig();
            return PartialView();
        }

        /// <summary>
        /// Re-Authentication Message Dialog.
        /// </summary>
        /// <param name="containerId">Container Div Id</param>
        /// <param name="headerMessage">Dialog's Header Message.</param>
        /// <param name="message">Dialog's Message to display.</param>
        public ActionResult ReauthenticationMessageDialog(string containerId, string headerMessage, string message)
        {
            ViewBag.ControlId = containerId;
            ViewBag.HeaderMessage = headerMessage;
            ViewBag.Message = message;
            return PartialView();
        }

        /// <summary>
        /// Block User For Invalid Login Attempts.
        /// </summary>
        /// <param name="operationForReauthentication">Operation where Login Failure occured.</param>
        /// <param name="customData">Custom Data depends on Controller.</param>
        public ActionResult BlockUserForInvalidLoginAttempts(OperationsForReauthentication operationForReauthentication, string customData)
        {
            DebugLogger.LogStart("CommonContrtoller", "BlockUserForInvalidLoginAttempts");

            // If customData is JSON but not an object, the as cast leaves customDataObject null,
            // and that null is passed on to the email builder.
            JObject customDataObject = JsonConvert.DeserializeObject(customData) as JObject;
            bool success = false;
            string message = String.Empty;
            WAStatusCode status = WAStatusCode.ConnectionError;

            // The controller matching the failed operation supplies the email that is sent when
            // the user is blocked.
            BaseController controller = UIUtility.GetControllerBasedOnReauthenticationOperations(operationForReauthentication, ControllerContext);
            int blockingDuration;
            // A setting that does not parse leaves blockingDuration at 0, which like any value of
            // 0 or less skips blocking and reports success; for example "abc" gives 0 and the
            // service is never called.
            int.TryParse(GetUserAuthenticationBlockingDurationFromSettings(), out blockingDuration);

            if (blockingDuration > 0)
            {
                // With a positive duration but no MR user, status stays ConnectionError and the
                // caller gets an error message.
                if (MrUserInfo != null)
                {
                    // The duration is set on MrUserInfo before the task runs because the task
                    // serializes that same object as the request body.
                    MrUserInfo.BlockingDuration = blockingDuration;
                    EmailInfo emailInfo = controller.GetEmailInfoForInvalidLoginAttempts(operationForReauthentication, customDataObject);
                    status = BlockUserForInvalidLoginAttemptsTask(emailInfo).Result;
                }
            }
            else
            {
                status = WAStatusCode.OperationSuccess;
            }

            if (status == WAStatusCode.OperationSuccess)
            {
                success = true;
            }
            else
            {
                message = ExceptionHelper.ReportException(status);
            }

            DebugLogger.LogEnd("CommonContrtoller", "BlockUserForInvalidLoginAttempts");

            return Json(new { success, message }, JsonRequestBehavior.AllowGet);

        }

        /// <summary>
        /// Returns a config even when something throws; the catch only logs, so the caller may get
        /// partly filled values.
        /// </summary>
        private MRCredentialsSignInConfig GetMRCredentialsSignInConfig()
        {
            DebugLogger.LogStart("CommonController", "GetMRCredentialsSignInConfig");

            MRCredentialsSignInConfig mrCredentialsSignInConfig = new MRCredentialsSignInConfig();

            try
            {
                // A user counts as MR registered exactly when MrUserInfo is present.
                bool isMrRegisteredUser = (MrUserInfo != null);
                mrCredentialsSignInConfig.IsMrRegisteredUser = isMrRegisteredUser;

                mrCredentialsSignInConfig.ModuleCommandType = ExternalModuleCommandType.ResetMrCredentials.ToString();
                // Reports whether a VSTS connection exists for TfsServerURL, for the view to use.
                mrCredentialsSignInConfig.IsVstsConnected = VstsHandler.IsVstsConnected(TfsServerURL);

                // By default :
                // isMrRegistered and MR Credentials Approval Allowed so We are treating it separately.
                mrCredentialsSignInConfig.DialogTitle = CONST_MR_CREDENTIAL_ALL_AUTH_ALLOWED_DIALOG_TITLE;
                mrCredentialsSignInConfig.PasswordBoxPlaceholder = CONST_MR_CREDENTIAL_ALL_AUTH_ALLOWED_PASSWORD_BOX_PLACEHOLDER_TXT;
                mrCredentialsSignInConfig.PasswordBoxTooltip = CONST_MR_CREDENTIAL_ALL_AUTH_ALLOWED_PASSWORD_BOX_TOOLTIP_MSG;

                // Checking for case "isMrRegisteredUser = true & MRCredentialsApprovalConfiguration = false"
                // This is the only time where Password is required and not token
                if (isMrRegisteredUser && !GetMRCredentialsApprovalConfiguration())
                {
                    // Overrides the all-auth defaults set above; in every other combination those
                    // defaults stay.
                    mrCredentialsSignInConfig.DialogTitle = CONST_MR_CREDENTIAL_ONLY_PASSWORD_ALLOWED_DIALOG_TITLE;
                    mrCredentialsSignInConfig.PasswordBoxPlaceholder = CONST_MR_CREDENTIAL_ONLY_PASSWORD_ALLOWED_PASSWORD_BOX_PLACEHOLDER_TXT;
                    mrCredentialsSignInConfig.PasswordBoxTooltip = CONST_MR_CREDENTIAL_ONLY_PASSWORD_ALLOWED_PASSWORD_BOX_TOOLTIP_MSG;
                }
            }
            catch (Exception exc)
            {
                DebugLogger.LogError(exc);
            }

            DebugLogger.LogEnd("CommonController", "GetMRCredentialsSignInConfig");

            return mrCredentialsSignInConfig;
        }

        /// <summary>
        /// Sends the current MrUserInfo, with its blocking duration and time, as the request body
        /// and the email details in the query string; it follows the same ConnectionError default
        /// and error handling as RegisterMrUserTask.
        /// </summary>
        private async Task<WAStatusCode> BlockUserForInvalidLoginAttemptsTask(EmailInfo emailInfo)
        {
            DebugLogger.LogStart("CommonController", "BlockUserForInvalidLoginAttemptsTask");

            WAStatusCode status = WAStatusCode.ConnectionError;

            try
            {
                string address = ConfigurationManager.AppSettings["ServiceAddress"];

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(address);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("oauthtoken", "");
                    client.Timeout = new TimeSpan(00, 10, 00);

                    // The blocking time is stamped in UTC just before sending, so the block begins
                    // at the moment of the request.
                    MrUserInfo.BlockingDateTime = DateTime.UtcNow;

                    // Dates are written in Microsoft's \/Date(milliseconds)\/ JSON form instead of
                    // Json.NET's default ISO format.
                    JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
                    
                    HttpContent requestContent = new StringContent(JsonConvert.SerializeObject(MrUserInfo, jsonSerializerSettings), UTF8Encoding.UTF8);
                    requestContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    // A null emailInfo is sent as an empty emailInfo value instead of a serialized
                    // object.
                    string emailInfoAsString = (emailInfo == null) ? string.Empty : CommonUtility.Serialize<EmailInfo>(emailInfo);
                    // Encoding keeps characters in the serialized email data, such as &, = and
                    // spaces, from breaking the query string.
                    emailInfoAsString = HttpUtility.UrlEncode(emailInfoAsString);

                    HttpResponseMessage response = client.PostAsync(address + "/Services/CommonService.svc/BlockUserForInvalidAttempts?emailInfo=" + emailInfoAsString, requestContent).Result;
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
            catch (AggregateException aex)
            {
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonController", "BlockUserForInvalidLoginAttemptsTask");
            return status;
        }

        /// <summary>
        /// URL encode the given url.
        /// </summary>
        ///<param name="queryString">query String</param>
        public ActionResult GenerateReturnUriForExternalAuthentication(string queryString)
        {
            DebugLogger.LogStart("CommonController", "GenerateReturnUriForExternalAuthentication");

            // Builds base?query and, when a team is selected, appends #teamId=<TeamGUID>; for a
            // query of a=1 and team T the result is <base>?a=1#teamId=T.
            string returnUri = CompleteUrlForVSO + "?" + queryString;
            if (!string.IsNullOrEmpty(TeamGUID))
            {
                string selectedTeamFragment = string.Format("{0}{1}", "#teamId=", TeamGUID);
                returnUri += selectedTeamFragment;
            }
            // The whole address is URL-encoded so it can travel as a single parameter value; ?, =
            // and # become %3f, %3d and %23.
            returnUri = HttpUtility.UrlEncode(returnUri);
            
            JsonResult toReturn = Json(new { returnUri }, JsonRequestBehavior.AllowGet);
            // Lifts the JSON serializer's default length limit so long addresses are still
            // returned.
            toReturn.MaxJsonLength = int.MaxValue;

            DebugLogger.LogEnd("CommonController", "GenerateReturnUriForExternalAuthentication");

            return toReturn;
        }

        /// <summary>
        /// External Authentication Call.
        /// </summary>
        /// <param name="emailAddress">Email Address</param>
        /// <param name="returnUri">Return Uri</param>
        public ActionResult ExternalAuthentication(string returnUri, string emailAddress)
        {
            DebugLogger.LogStart("CommonController", "ExternalAuthentication");

            ViewBag.EmailAddress = emailAddress;
            
            //to save vso approvals.
            returnUri = HttpUtility.UrlEncode(returnUri);
            ViewBag.ReturnUri = returnUri;

            DebugLogger.LogEnd("CommonController", "ExternalAuthentication");
            return View();
        }

        /// <summary>
        /// Signin call to VSO.
        /// </summary>
        /// <param name="returnUri">Return Uri</param>
        /// <param name="emailAddress">Email Address</param>
        public void ExternalSignIn(string returnUri, string emailAddress)
        {
            DebugLogger.LogStart("CommonController", "ExternalSignIn");

            try
            {
                // After authentication the middleware returns to the site root; the caller's
                // address travels separately in the redirecturi entry.
                AuthenticationProperties properties = new AuthenticationProperties { RedirectUri = "/" };
                // The prompt=login entry asks for a fresh login; login_hint is added only when an
                // email is known, to prefill the account.
                properties.Dictionary.Add("prompt", "login");
                if (!string.IsNullOrEmpty(emailAddress))
                {
                    properties.Dictionary.Add("login_hint", emailAddress);
                }
                properties.Dictionary.Add("redirecturi", returnUri);
                HttpContext.GetOwinContext().Authentication.Challenge(properties, "OpenIdConnect");
            }
            catch (Exception exc)
            {
                // Any failure while setting up the challenge is only logged and the request ends
                // without a redirect.
                DebugLogger.LogError(exc);
            }

            DebugLogger.LogEnd("CommonController", "ExternalSignIn");
        }

        /// <summary>
        /// Passes the container id and the given access token to the column option partial view
        /// through ViewBag.
        /// </summary>
        public ActionResult ColumnOption(string containerId, string newAccessToken)
        {
            DebugLogger.LogDebug("CommonController.ColumnOption(): Start");
            ViewBag.ControlId = containerId;
            ViewBag.AccessToken = newAccessToken;
            DebugLogger.LogDebug("CommonController.ColumnOption(): End");
            return PartialView();
        }

        /// <summary>
        /// Get all field details for work item type
        /// </summary>
        /// <returns></returns>
        public async Task<ActionResult> GetWorkItemFields(List<WorkItemFieldsInfo> otherFieldsToAdd, bool getHiddenFields, List<WorkItemFieldsInfo> lstHiddenFieldsToFetch)
        {
            DebugLogger.LogDebug("CommonController.GetWorkItemFields(): Start");
            // If no fields are returned (null or empty), all filtering below is skipped and that
            // null or empty list is serialized as is.
            List<WorkItemFieldsInfo> lstWorkItemFieldsInfo = GetWorkItemFieldsInfoCore().Result;
            if (lstWorkItemFieldsInfo != null && lstWorkItemFieldsInfo.Count > 0)
            {
                // Holds the full list, hidden fields included, so requested hidden fields can
                // still be found after the visible-only filter.
                List<WorkItemFieldsInfo> allAvailableFields = lstWorkItemFieldsInfo;
                if (!getHiddenFields)
                {
                    lstWorkItemFieldsInfo = lstWorkItemFieldsInfo.FindAll((x) => { return x.IsVisibleOnUI; }).ToList();

                    if (lstHiddenFieldsToFetch != null && lstHiddenFieldsToFetch.Count > 0)
                    {
                        for (int i = 0; i < lstHiddenFieldsToFetch.Count; i++)
                        {
                            WorkItemFieldsInfo fieldParam = lstHiddenFieldsToFetch[i];
                            // Hidden fields are matched by ReferenceName with a case-sensitive
                            // comparison, and the existence check below keeps a field from being
                            // added twice.
                            WorkItemFieldsInfo field = allAvailableFields.Find((f) => { return string.Compare(f.ReferenceName, fieldParam.ReferenceName) == 0; });

                            if (field != null && !lstWorkItemFieldsInfo.Exists((f) => { return string.Compare(f.ReferenceName, field.ReferenceName) == 0; }))
                            {
                                lstWorkItemFieldsInfo.Add(field);
                            }
                        }
                    }
                }

                if (otherFieldsToAdd != null && otherFieldsToAdd.Count > 0)
                {
                    // Copies the list first so the additions below never go into the list returned
                    // by GetWorkItemFieldsInfoCore, which would otherwise happen when
                    // getHiddenFields is true.
                    lstWorkItemFieldsInfo = new List<WorkItemFieldsInfo>(lstWorkItemFieldsInfo);

                    for (int i = 0; i < otherFieldsToAdd.Count; i++)
                    {
                        WorkItemFieldsInfo field = otherFieldsToAdd[i];
                        // An extra field is accepted only when it has a label, reference name and
                        // type; others are dropped without notice.
                        if (field != null && !string.IsNullOrEmpty(field.Label) && !string.IsNullOrEmpty(field.ReferenceName) && !string.IsNullOrEmpty(field.Type))
                        {
                            // Unlike the hidden-field step, this duplicate test ignores case and
                            // matches on either Label or ReferenceName; for example a field
                            // labelled "title" is rejected if "Title" already exists.
                            var checkForExistingField = lstWorkItemFieldsInfo.FindAll((x) => { return string.Equals(x.Label, field.Label, StringComparison.OrdinalIgnoreCase) || string.Equals(x.ReferenceName, field.ReferenceName, StringComparison.OrdinalIgnoreCase); });

                            if (checkForExistingField == null || checkForExistingField.Count == 0)
                            {
                                lstWorkItemFieldsInfo.Add(field);
                            }
                        }
                    }
                }

                // The final list is sorted by Name, with added fields merged in rather than placed
                // at the end.
                lstWorkItemFieldsInfo = lstWorkItemFieldsInfo.OrderBy(A => A.Name).ToList();
            }

            // The list is serialized to a string first, so the client receives WITFields as JSON
            // text inside the JSON response.
            JsonResult json = Json(new { WITFields = CommonUtility.Serialize<List<WorkItemFieldsInfo>>(lstWorkItemFieldsInfo) }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("CommonController.GetWorkItemFields(): End");
            return json;
        }
    }
}
