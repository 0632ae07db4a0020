/*
 * Credential and sign-in actions for the user controller. GetAccessKey completes the authenticator
 * round trip by forwarding the incoming query string to the EndAuthenticate endpoint, stores the
 * returned token in TokenKey (and in cookies when RememberMe is set), then redirects to
 * ProjectCollections. ValidateMrUser and ValidateUserPassword are JSON endpoints that each block
 * on a private async helper. Each helper sends the current TokenKey, UserName, UserDomain and an
 * encrypted password as request headers to the configured ServiceAddress, then reads back a status
 * or a bool. GetTfsServerInstanceId asks the same service for the server instance id and stores it
 * in TfsServerInstanceId. The helpers log and swallow their own exceptions, so callers get
 * fallback results instead of errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Mvc;
using torneTo.Web.UI.Models;
using System.Web.Security;
using System.Threading;
using System.IO;
using System.Configuration;
using System.Web;
using System.Net.Http;
using System.Web.Script.Serialization;
using torneTo.Web.Common;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// Controls all aspects related to users
    /// </summary>
    public partial class UserController : BaseController
    {
        /// <summary>
        /// Get tfs server instance id
        /// </summary>
        private void GetTfsServerInstanceId(string accessToken, string tfsServerUrl)
        {
            // Any failure, such as a bad base address, a timeout or an unreadable body, is logged
            // and swallowed. TfsServerInstanceId then keeps its previous value, because the
            // assignment below is skipped.
            try
            {
                // Stays empty when the service answers with a non-success status. In that case the
                // property is overwritten with an empty string rather than left as it was.
                string tfsServerInstanceId = string.Empty;
                // If this setting is missing, new Uri throws. The general catch below handles
                // that.
                var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                // Get client based in endpoint passed as parameter
                using (var client = new HttpClient())
                {
                    // Set base address
                    client.BaseAddress = new Uri(serviceAddress);

                    // Clear request headers
                    client.DefaultRequestHeaders.Accept.Clear();

                    // Add request header
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The target server URL and the caller's token travel as custom headers, not
                    // as query parameters, so the request URL only names the operation.
                    client.DefaultRequestHeaders.Add("SetServerUri", tfsServerUrl);
                    client.DefaultRequestHeaders.Add("tokenkey", accessToken);
                    // Ten minutes, so a slow service holds this request thread for up to that
                    // long.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    //Get data from service
                    HttpResponseMessage response = client.GetAsync(serviceAddress + "/" + "Services/ServerService.svc" + "/" + "serverinstanceid" + "/").Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // get response result as type<T>
                        tfsServerInstanceId = response.Content.ReadAsAsync<string>().Result;
                    }
                }

                TfsServerInstanceId = tfsServerInstanceId;
            }
            catch (AggregateException exception)
            {
                // Debug
                DebugLogger.LogError(exception.InnerException ?? exception);
            }
            catch (Exception exception)
            {
                // Debug
                DebugLogger.LogError(exception);
            }
        }
        /// <summary>
        /// Retrieve EndAuthenticate Cookie Value sent by the Authenticate.aspx page
        /// </summary>
        public ActionResult GetAccessKey()
        {
            // Completes sign-in. It either renders SignIn, redirects to SignIn with an error, or
            // redirects to ProjectCollections.
            DebugLogger.LogDebug("UserController.GetAccessKey(): Start");

            var enableOAuth = System.Configuration.ConfigurationManager.AppSettings["EnableOAuth"];
            // OAuth counts as disabled only when the setting is missing, empty or exactly "false".
            // Any other value, including "False", continues to the token exchange. When disabled,
            // the user state is cleared and the SignIn view is rendered directly, not redirected
            // to.
            if (string.IsNullOrEmpty(enableOAuth) || enableOAuth == "false")
            {

                UserName = string.Empty;
                UserDomain = string.Empty;
                IsUserLoggedIn = false;
                TfsServerURL = string.Empty;

                DebugLogger.LogDebug("UserController.GetAccessKey(): End");
                return View("SignIn");
            }

            // The query string of the current request is appended unchanged, so every parameter
            // that reached this action is passed through to EndAuthenticate.
            string endAuthenticateUrl = GetServiceURL(torneTo.Web.UI.Controllers.Service.Authenticator) + @"/EndAuthenticate?" + Request.QueryString; 

            var httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(endAuthenticateUrl));
            httpWebRequest.ContentType = "application/octet-stream";
            httpWebRequest.Method = "GET";
            // The request authenticates with the default network credentials of the process
            // running the site.
            httpWebRequest.Credentials = CredentialCache.DefaultNetworkCredentials;
            string tokenKey;
            try
            {
                // GetResponse already throws for most error codes. The explicit check also turns
                // any other non-OK status, such as 204, into an HttpException handled by the same
                // catch.
                using (var response = httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new HttpException((int)response.StatusCode,
                        response.StatusDescription);
                    }
                    using (var responseStream = response.GetResponseStream())
                    {
                        // The body is expected to be a JSON string literal. Deserializing it
                        // strips the quotes and escapes, so "\"abc\"" becomes abc. An empty body
                        // skips this block and leaves TokenKey unchanged, yet the user is still
                        // marked as logged in below.
                        tokenKey = new StreamReader(responseStream, Encoding.UTF8).ReadToEnd();
                        if (!string.IsNullOrEmpty(tokenKey))
                        {
                            JavaScriptSerializer jss = new JavaScriptSerializer();

                            object tk = jss.Deserialize(tokenKey, typeof(string));

                            DebugLogger.LogInfo("cookieTokenKey received. TokenCollection.Count:" + TokenCollection.Count);
                            DebugLogger.LogInfo("UserName: " + UserName + " userDomain: " + UserDomain);
                            TokenKey = tk.ToString();

                            // Cookies are written only when RememberMe is set and the token is
                            // non-empty. The server URL and user name saved with it come from
                            // state set before this action ran.
                            if (RememberMe && !string.IsNullOrEmpty(TokenKey))
                            {
                                SaveCookieValue("tfsServerUrl", TfsServerURL);
                                SaveCookieValue("userID", UserName);
                                SaveCookieValue("tokenKey", TokenKey);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Every failure resets the sign-in state. The message is kept in the session
                // because ViewBag does not survive the redirect that follows.
                this.UserName = string.Empty;
                this.UserDomain = string.Empty;
                this.IsUserLoggedIn = false;
                TfsServerURL = string.Empty;
                base.ViewBag.ErrorMessage = ExceptionHelper.ReportException(exception);
                this.Session["SessionStringGetAccessKeyError"] = base.ViewBag.ErrorMessage;

                DebugLogger.LogDebug("UserController.GetAccessKey(): End");
                return RedirectToAction("SignIn", "User");
            }
           
            ViewBag.Result = (tokenKey ?? "").Replace("http://localhost", "http://" + ConfigurationManager.AppSettings["WebServiceServerNameOrIP"]);
            IsUserLoggedIn = true;
            ViewBag.UserName = this.UserName;

            DebugLogger.LogDebug("UserController.GetAccessKey(): End");
            return RedirectToAction("ProjectCollections", "User");            
        }
        /// <summary>
        /// Validate MR user password
        /// </summary>
        public JsonResult ValidateMrUser(string userPassword)
        {
            // Returns success and allowUserAccess flags plus two messages. The helper never
            // throws; it returns its fallback status instead.
            DebugLogger.LogStart("UserController", "ValidateMrUser");
            bool success = false;
            bool allowUserAccess = false;
            string resultMessage = string.Empty;

            // Decode from encoded string
            string decodedSTring = System.Web.HttpUtility.UrlDecode(userPassword);

            AuthenticationStatus validateUserResult = this.ValidateMrUserTask(decodedSTring).Result;
            if (validateUserResult.StatusCode == WAStatusCode.Success)
            {
                // A successful validation leaves allowUserAccess false.
                success = true;
            }
            else if (validateUserResult.StatusCode == WAStatusCode.MRCredentialsNotConfigured)
            {
                // When MR credentials are not configured, the call still counts as success and
                // access is allowed. The result message explains this status.
                success = true;
                allowUserAccess = true;
                resultMessage = ExceptionHelper.ReportException(validateUserResult.StatusCode);
            }
            else
            {
                // Every other code, including the helper's fallback InvalidCredentialsError after
                // a failed call, leaves both flags false.
                resultMessage = ExceptionHelper.ReportException(validateUserResult.StatusCode);
            }
            DebugLogger.LogEnd("UserController", "ValidateMrUser");
            // statusMessage is the text sent by the service, while resultMessage is built locally
            // from the status code.
            return Json(new { success = success, allowUserAccess = allowUserAccess, statusMessage = validateUserResult.StatusMessage, resultMessage = resultMessage }, JsonRequestBehavior.AllowGet);
        }
        private async Task<AuthenticationStatus> ValidateMrUserTask(string userPassword)
        {
            DebugLogger.LogStart("UserController", "ValidateMrUserTask");
            // Fallback result returned whenever the call fails or the service answers with an
            // error status.
            AuthenticationStatus validateUserResult = new AuthenticationStatus() { StatusCode = WAStatusCode.InvalidCredentialsError };
            try
            {
                var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                // A non-null MrUserInfo marks the approval flow, and only then is the approval
                // configuration consulted. Otherwise the flag sent to the service stays true.
                bool isApprovalFlow = MrUserInfo != null;
                bool allowAllAuthenticationForApproval = true;
                if (isApprovalFlow)
                {
                    allowAllAuthenticationForApproval = GetMRCredentialsApprovalConfiguration();
                }
                // Get client based in endpoint passed as parameter
                using (var client = new HttpClient())
                {
                    // Set base address
                    client.BaseAddress = new Uri(serviceAddress);

                    // Clear request headers
                    client.DefaultRequestHeaders.Accept.Clear();

                    // Add request header
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("id", System.Web.HttpUtility.UrlEncode(UserName));
                    // The password is AES-256 encrypted with the shared key and IV, then
                    // URL-encoded so the result can be carried in a header. The user name is
                    // URL-encoded for the same reason.
                    client.DefaultRequestHeaders.Add("pwd", System.Web.HttpUtility.UrlEncode(CommonUtility.EncryptStringAES256(userPassword, CommonUtility.CONST_AES256_KEY, CommonUtility.CONST_AES256_IV)));
                    client.DefaultRequestHeaders.Add("domain", UserDomain);
                    client.DefaultRequestHeaders.Add("oauthtoken", "");
                    client.Timeout = new TimeSpan(0, 10, 0);

                    //Get data from service
                    HttpResponseMessage response = client.GetAsync(serviceAddress + "/" + "Services/AuthenticationService.svc" + "/" + "ValidateMrUser" + "?allowAllAuthenticationForApproval=" + allowAllAuthenticationForApproval).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // get response result as type<T>
                        validateUserResult = await response.Content.ReadAsAsync<AuthenticationStatus>();
                    }
                    else
                    {
                        // For a non-success status this throws HttpRequestException. The general
                        // catch below logs it, and the fallback status is returned.
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
            catch (AggregateException exception)
            {
                // Debug
                DebugLogger.LogError(exception.InnerException ?? exception);
            }
            catch (Exception exception)
            {
                // Debug
                DebugLogger.LogError(exception);
            }
            DebugLogger.LogEnd("UserController", "ValidateMrUserTask");
            return validateUserResult;
        }
        /// <summary>
        /// Validate user password
        /// </summary>
        public JsonResult ValidateUserPassword(string userPassword, bool validateMrCredentials = false)
        {
            DebugLogger.LogDebug("ReviewMngt.ValidateUserPassword(): Start");
            bool success = false;
            // The helper catches its own failures, so any error in the call ends up as success =
            // false in the JSON.
            success = this.ValidateUserPasswordTask(userPassword, validateMrCredentials).Result;
            DebugLogger.LogDebug("ReviewMngt.ValidateUserPassword(): End");
            return Json(new { success = success }, JsonRequestBehavior.AllowGet);
        }
        private async Task<bool> ValidateUserPasswordTask(string userPassword, bool validateMrCredentials)
        {
            DebugLogger.LogDebug("ReviewMngt.ValidateUserPasswordTask(): Start");
            bool validateUserResult = false;
            try
            {
                var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
               
                // Get client based in endpoint passed as parameter
                using (var client = new HttpClient())
                {
                    // Set base address
                    client.BaseAddress = new Uri(serviceAddress);

                    // Clear request headers
                    client.DefaultRequestHeaders.Accept.Clear();

                    // Add request header
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("id", System.Web.HttpUtility.UrlEncode(UserName));
                    // Uses a different encryption routine and parameters from ValidateMrUserTask.
                    // A null password is encrypted as an empty string instead of failing.
                    client.DefaultRequestHeaders.Add("pwd", System.Web.HttpUtility.UrlEncode(CommonUtility.EncryptString(userPassword?? string.Empty, "YOUR_PASSPHRASE", "YOUR_SALT", "MD5", 3, "YOUR_INIT_VECTOR", 256)));
                    client.DefaultRequestHeaders.Add("domain", UserDomain);
                    client.DefaultRequestHeaders.Add("oauthtoken", "");
                    client.Timeout = new TimeSpan(0, 10, 0);

                    //Get data from service
                    HttpResponseMessage response = client.GetAsync(serviceAddress + "/" + "Services/AuthenticationService.svc" + "/" + "ValidateUser"+"?validateMrCredentials=" + validateMrCredentials ).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // get response result as type<T>
                        validateUserResult = await response.Content.ReadAsAsync<bool>();
                    }
                    else
                    {
                        // Throws for the error status so the catch logs it. validateUserResult
                        // then stays false.
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
            catch (AggregateException exception)
            {
                // Debug
                DebugLogger.LogError(exception.InnerException ?? exception);
            }
            catch (Exception exception)
            {
                // Debug
                DebugLogger.LogError(exception);
            }
            DebugLogger.LogDebug("ReviewMngt.ValidateUserPasswordTask(): End");
            return validateUserResult;
        }

        /// <summary>
        /// The rendered page may be cached in the browser for 7200 seconds (two hours). A cached
        /// hit does not run this action, so the state resets and TempData handling below only
        /// happen on requests that reach the server.
        /// </summary>
        [OutputCache(Location = System.Web.UI.OutputCacheLocation.Client, Duration = 7200)]
        public ActionResult ProjectCollections()
        {
            this.DefaultWorkItemType = null;
            this.SelectedTab = string.Empty;

            ViewBag.UserName = UserName;
            ViewBag.TfsServerURL = TfsServerURL;
            ViewBag.Licensetype = CurrentLicenseType;
            // Item1 is the display text for the license type and Item2 is the license status.
            Tuple<string, string> licenseInformation = GetLicenseInformation(LicenseInformation);
            ViewBag.TextForLicenseType = licenseInformation.Item1;
            ViewBag.LicenseStatus = licenseInformation.Item2;
                      
           
            // ViewBag.TrialActivated is set only for a logged-in user with an activated trial.
            // Otherwise it is left unset, not set to false.
            if(this.IsUserLoggedIn && this.IsTrialActivated)
            {
                ViewBag.TrialActivated = true;
            }

            // The UI guid cookie is copied into TempData so it is available on the next request. A
            // missing or empty cookie adds nothing.
            var uiGuid = Request.Cookies.AllKeys.Contains(UI_GUID) ? Request.Cookies[UI_GUID].Value : string.Empty;
            if (!string.IsNullOrEmpty(uiGuid))
            {
                TempData["Guid"] = uiGuid;
            }
            // Defaults to true. A value stored in TempData by an earlier request replaces it as-is
            // and is then removed, so the override applies once.
            ViewBag.ProjectConnected = true;
            // Show warning to user if no project is connected to
            if (TempData.ContainsKey("NoProjectConnected"))
            {
                ViewBag.ProjectConnected = Convert.ToBoolean(TempData["NoProjectConnected"]);
                TempData.Remove("NoProjectConnected");
            }
            return View();
        }

        /// <summary>
        /// Cached in the browser for 1800 seconds (30 minutes), so a changed TfsServerURL may not
        /// appear in this partial until the cache expires.
        /// </summary>
        [OutputCache(Location = System.Web.UI.OutputCacheLocation.Client, Duration = 1800)]
        public PartialViewResult ProjectCollectionWindow()
        {
            ViewBag.TfsServerUrl = TfsServerURL;
            return PartialView();
        }

    }
}
