/*
 * Handles the posted sign-in form: it first checks that the diagnostics service, Redis and MongoDB
 * are reachable, then tries to reuse a token cached per user and server URL, and otherwise
 * authenticates against the remote authenticator service over HTTP. Every path that gets a token
 * ends in the same licence check (CheckProductIsActivated), which decides between redirecting into
 * the application, redirecting to the licence status page, or showing the sign-in view again with
 * an error. Session-backed state such as UserName, UserDomain, TfsServerURL, TokenKey and
 * IsUserLoggedIn is set early and cleared on each failure path. The credential cache lives in a
 * serialized cookie that is rewritten whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.SessionState;
using System.Web.UI;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.Owin.Security;
using static System.String;
using HttpVerbs = System.Web.Mvc.HttpVerbs;

namespace torneTo.Web.UI.Controllers
{
    public partial class UserController : BaseController
    {
        // POST: User/Login
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public ActionResult SignIn(UserModels model, string returnUrl)
        {
            // The view reads isExceptionHandeled. It starts as true and is set to false only when
            // a dependency check fails.
            DebugLogger.LogDebug("UserController.SignIn(): Start");
            ViewBag.isExceptionHandeled = true;

            // Blocks on the diagnostics task until it completes, so the rest of the action runs
            // only after all three service flags are known.
            DiagnosticsInfo diagnoticInfo = DiagnosticsCore().Result;
            var ApplicationInsightsServiceRunning = diagnoticInfo.IsServiceRunning;
            ViewBag.ServiceRunning = ApplicationInsightsServiceRunning;

            // Redis counts as running only when both the local helper flag and the diagnostics
            // result agree. If either one reports it down, sign-in is refused.
            var redisServiceRunning = (RedisHelper.IsRedisRunning && diagnoticInfo.IsRedisRunning);
            ViewBag.RedisRunning = redisServiceRunning;

            var mongoDbServiceRunning = diagnoticInfo.IsMongoDbServiceRunning;
            ViewBag.MongoDbServiceRunning = mongoDbServiceRunning;

            // Only one message is shown, chosen in the order application service, Redis, MongoDB.
            // For example, if Redis and MongoDB are both down, the user sees only the Redis
            // message.
            if (!ApplicationInsightsServiceRunning || !redisServiceRunning || !mongoDbServiceRunning)
            {
                if (!ApplicationInsightsServiceRunning)
                {
                    ViewBag.ErrorMessage = "Application service is not running.";
                }
                else if (!redisServiceRunning)
                {
                    ViewBag.ErrorMessage =
                        "Redis is not available in system. <a href='https://github.com/MSOpenTech/redis/releases'>Click here</a> to install.";
                }
                else if (!mongoDbServiceRunning) ViewBag.ErrorMessage = "Mong Database is not available.";
                // Any partial session is dropped before the view is returned, so a user cannot
                // stay signed in while a dependency is down.
                LogOff(false);
                ViewBag.isExceptionHandeled = false;
                DebugLogger.LogDebug("UserController.SignIn(): End");
                return View("SignIn");
            }

            // Validation fails before any session state is touched. The posted values remain
            // available to the view through ModelState.
            if (!ModelState.IsValid)
            {
                return View();
            }


            // A leftover token from an earlier sign-in is discarded first, so the new credentials
            // never mix with an old session.
            if (!IsNullOrEmpty(TokenKey))
            {
                LogOff(false);
            }

            // These values are stored before authentication so the helper methods below can read
            // them. Each failure branch resets them to empty and sets IsUserLoggedIn to false.
            UserName = model.EmailAddress;
            UserDomain = model.UserDomain;
            RememberMe = model.RememberMe;
            IsUserLoggedIn = false;
            // The licence update is only built here and is not run yet. It is started later, and
            // only on a successful sign-in with an online licence. It runs in a separate
            // LicenseController that shares this request's ControllerContext, and it catches and
            // logs its own exceptions so a failed update does not affect the redirect.
            var task = new Task(delegate
            {
                var controller = new LicenseController { ControllerContext = ControllerContext };
                try
                {
                    DebugLogger.LogDebug(controller.UpdateLicenseInfo(model.EmailAddress, false));
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            });

            //Check if user is trying to login using cached credentials
            CredentialInfoCache specificUserCredentialInfoCache = GetCredentialInfoCache();
            Dictionary<string, string> tokenCollection = null;
            if (specificUserCredentialInfoCache != null)
                if (specificUserCredentialInfoCache.UserCache != null)
                    if (specificUserCredentialInfoCache.UserCache.ContainsKey(model.EmailAddress))
                    {
                        tokenCollection = specificUserCredentialInfoCache.UserCache[model.EmailAddress];
                        if (tokenCollection.ContainsKey(model.TFSServerURL))
                            if (!IsNullOrEmpty(tokenCollection[model.TFSServerURL]))
                            {
                                string cookieTokenKey = tokenCollection[model.TFSServerURL];
                                DebugLogger.LogInfo("TokenCollection.Count:" +
                                                    TokenCollection.Count.ToString());
                                DebugLogger.LogInfo("UserName: " + UserName + " userDomain: " + UserDomain);
                                // The cached token is put in place before validation, because
                                // ValidateUserSession and the later calls read TokenKey and
                                // TfsServerURL.
                                TokenKey = cookieTokenKey;
                                TfsServerURL = model.TFSServerURL;
                                string currenttUiGuid = GetCurrentUiGuid(true);
                                TempData["Guid"] = currenttUiGuid;
                                // ToLower throws if the ConfigurationStateFields setting is
                                // missing, and that exception is not caught in this path.
                                ViewBag.ConfigurationState =
                                    WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
                                // The cached token is checked together with the submitted password
                                // or OAuth token. Statuses that are not listed in the switch leave
                                // it without returning and continue to manual login.
                                WAStatusCode waStatus = ValidateUserSession(TokenKey, UserName, model.Password,
                                    UserDomain, model.OAuthAccessToken);
                                switch (waStatus)
                                {
                                    case WAStatusCode.AuthenticationSuccessful:
                                    {
                                        // The three cookies are written only when the user asked
                                        // to be remembered. The stakeholder cookie below is
                                        // written in every case.
                                        if (model.RememberMe)
                                        {
                                            SaveCookieValue("tfsServerUrl",
                                                model.TFSServerURL);
                                            SaveCookieValue("userID",
                                                model.EmailAddress);
                                            SaveCookieValue("tokenKey",
                                                TokenKey);
                                        }

                                        DebugLogger.LogDebug("UserController.SignIn(): End");
                                        IsStakeHolder =
                                            IsTfsUserStakeHolder || model.StakeHolderUser;
                                        SaveCookieValue("stakeHolder", IsStakeHolder.ToString());

                                        // Success signs the user in, Aborted sends them to the
                                        // licence status page, and any other status clears the
                                        // session and shows the service's message on the sign-in
                                        // view.
                                        var operationStatus = CheckProductIsActivated();
                                        if (operationStatus.OperationStatus == OperationStatusTypes.Success)
                                        {
                                            IsUserLoggedIn = true;
                                            try
                                            {
                                                // The task was created in this request and has not
                                                // been started, so it starts at most once. An
                                                // exception from Start is caught and logged, and
                                                // sign-in still succeeds.
                                                if (CurrentLicenseType == "OnLineLicense")
                                                    if (task.Status != TaskStatus.Running)
                                                        task.Start();
                                            }
                                            catch (Exception exc)
                                            {
                                                DebugLogger.LogError(exc.Message);
                                            }
                                            // On the cached path the server instance id is fetched
                                            // only after the licence check succeeds. On the manual
                                            // path it is fetched before the check.
                                            GetTfsServerInstanceId(TokenKey, TfsServerURL);
                                            // When no external command is pending, the user goes
                                            // to the project collection picker. Otherwise the user
                                            // goes straight to the main application view.
                                            if (IgExternalCommandInfo == null)
                                                return RedirectToAction("ProjectCollections", "User");
                                            return RedirectToAction("Index", "TorneTo4TFS", new ViewArguments<string>(""));
                                        }

                                        if (operationStatus.OperationStatus == OperationStatusTypes.Aborted)
                                        {
                                            // The licence details are passed through TempData so
                                            // they survive the redirect to the status page.
                                            var licenseInfo = operationStatus.Tag as LicenseInfo;
                                            TempData["LicenseInfo"] = licenseInfo;
                                            IsUserLoggedIn = false;
                                            DebugLogger.LogInfo("CheckProductIsActivated is aborted because" +
                                                                operationStatus.Message);
                                            return RedirectToAction("Status", "License");
                                        }

                                        DebugLogger.LogInfo("clear cookies Sign In method");
                                        var licInfo = operationStatus.Tag as LicenseInfo;
                                        UserName = string.Empty;
                                        UserDomain = string.Empty;
                                        IsUserLoggedIn = false;
                                        TfsServerURL = string.Empty;
                                        TokenKey = string.Empty;
                                        ViewBag.ErrorMessage = operationStatus.Message;
                                        // The reserved-seats link is added only when the licence
                                        // reports that every floating seat is reserved.
                                        if (licInfo != null && licInfo.IsAllFloatingSeatReserved)
                                            ViewBag.HyperLinkReservedFloatingSeat =
                                                "<a href='javaScript:igCommonUtility.showReservedSeatPopup();' >View Reserved Seats</a>";

                                        DebugLogger.LogDebug("UserController.SignIn(): End");
                                        return View("SignIn");
                                    }
                                    // The stale entry is removed only from the cache in memory,
                                    // and the cookie is not rewritten here. The break falls
                                    // through to manual login, and if that succeeds the updated
                                    // cache is serialized and saved there.
                                    case WAStatusCode.ExceptionOccured:
                                    {
                                        //Remove user from cache since credentials are inapplicable.
                                        if (specificUserCredentialInfoCache.UserCache.ContainsKey(model.EmailAddress))
                                            if (
                                                specificUserCredentialInfoCache.UserCache[model.EmailAddress]
                                                    .ContainsKey(model.TFSServerURL))
                                                specificUserCredentialInfoCache.UserCache[model.EmailAddress].Remove(
                                                    model.TFSServerURL);

                                        break;
                                    }
                                    // Unlike ExceptionOccured, this case saves the trimmed cache
                                    // to the cookie straight away and shows an error, without
                                    // trying manual login.
                                    case WAStatusCode.InvalidCredentials:
                                    {
                                        //Remove user from cache since credentials are inapplicable.
                                        if (specificUserCredentialInfoCache.UserCache.ContainsKey(model.EmailAddress))
                                            if (
                                                specificUserCredentialInfoCache.UserCache[model.EmailAddress]
                                                    .ContainsKey(model.TFSServerURL))
                                            {
                                                specificUserCredentialInfoCache.UserCache[model.EmailAddress].Remove(
                                                    model.TFSServerURL);

                                                var credentialInfoCacheData =
                                                    CommonUtility.Serialize<CredentialInfoCache>(
                                                        specificUserCredentialInfoCache);


                                                SaveCookieValue("credentialCache", credentialInfoCacheData);
                                            }

                                        //Reset user state and display login screen again
                                        UserName = string.Empty;
                                        UserDomain = string.Empty;
                                        IsUserLoggedIn = false;
                                        TfsServerURL = string.Empty;
                                        TokenKey = string.Empty;
                                        DebugLogger.LogInfo("clear cookies Sign In method");
                                        ViewBag.ErrorMessage = "Either server url or user credentials are incorrect.";
                                        DebugLogger.LogDebug("UserController.SignIn(): End");
                                        return View("SignIn");
                                    }
                                }
                            }
                    }
                //If cached credentials does not exist then use manual login using entered credentials
                var enableOAuth = ConfigurationManager.AppSettings["EnableOAuth"];
                var consumerKey = ConfigurationManager.AppSettings["WebServiceConsumerKey"];
                var consumerSecret = ConfigurationManager.AppSettings["WebServiceConsumerSecret"];
                var userDomain = model.UserDomain;
                var emailAddress = model.EmailAddress;
                var password = model.Password;
                var oAuthAccessToken = model.OAuthAccessToken;
                var tfsServerUrl = model.TFSServerURL;

                var controllerName = ControllerContext.RouteData.GetRequiredString("controller");
                var actionName = "GetAccessKey";
                var callbackUri = Request.Url.GetLeftPart(UriPartial.Authority) +
                                  Url.Action(actionName, controllerName);
                // Credentials travel as request headers on a body-less GET. The server URL, id,
                // password and domain are URL-encoded, while the consumer key, consumer secret and
                // OAuth token are sent as they are.
                var request =
                    (HttpWebRequest)
                    WebRequest.Create(
                        new Uri(GetServiceURL(Service.Authenticator) + "/BeginAuthenticate"));
                request.Method = "GET";
                request.ContentLength = 0;
                request.ContentType = "application/json";
                request.Headers.Add("consumerkey", consumerKey);
                request.Headers.Add("consumersecret", consumerSecret);
                request.Headers.Add("callback", callbackUri);
                request.Headers.Add("SetServerUri", HttpUtility.UrlEncode(tfsServerUrl));
                request.Headers.Add("id", HttpUtility.UrlEncode(emailAddress));
                // The encrypted password is sent only when no OAuth access token was posted.
                // Otherwise the token replaces it, and the two are never sent together.
                if (IsNullOrEmpty(oAuthAccessToken))
                    request.Headers.Add("pwd",
                        HttpUtility.UrlEncode(CommonUtility.EncryptString(password, "YOUR_PASSPHRASE", "YOUR_SALT", "MD5",
                            3, "YOUR_INIT_VECTOR", 256)));
                else
                    request.Headers.Add("oauthtoken", oAuthAccessToken);

                request.Headers.Add("domain", HttpUtility.UrlEncode(userDomain));

                var responseString = string.Empty;
                try
                {
                    // GetResponse already throws a WebException for error statuses. This check
                    // also turns any other status except 200 into an HttpException, and the catch
                    // below handles both.
                    using (var response = request.GetResponse() as HttpWebResponse)
                    {
                        if (response.StatusCode != HttpStatusCode.OK)
                            throw new HttpException((int)response.StatusCode,
                                response.StatusDescription);
                        using (var stream = response.GetResponseStream())
                        {
                            responseString =
                                new StreamReader(stream, Encoding.UTF8)
                                    .ReadToEnd();
                            // The token is processed only when EnableOAuth is missing, empty or
                            // exactly "false". Any other value, including "False", skips this
                            // block and leaves the raw response for ViewBag.Result at the end.
                            if (IsNullOrEmpty(enableOAuth) || enableOAuth == "false"
                            ) // This code is for both LDAP Authentication and OAuth Authentication
                            {
                                if (!IsNullOrEmpty(responseString))
                                {
                                    JavaScriptSerializer js = new JavaScriptSerializer();
                                    // The body is expected to be a JSON string literal, and
                                    // deserializing removes the quotes and escapes. For example,
                                    // the body "abc" (with quotes) gives abc. An empty body skips
                                    // this block and falls through to the final view.
                                    var obj = js.Deserialize(responseString, typeof(string));
                                    DebugLogger.LogInfo("TokenCollection.Count:" +
                                                        TokenCollection.Count.ToString());
                                    DebugLogger.LogInfo("UserName: " + UserName + " userDomain: " + UserDomain);
                                    TokenKey = obj.ToString();
                                    string currenttUiGuid = GetCurrentUiGuid(true);
                                    TempData["Guid"] = currenttUiGuid;
                                    TfsServerURL = model.TFSServerURL;
                                    GetTfsServerInstanceId(TokenKey, TfsServerURL);
                                    // The three sign-in cookies are written only when the user
                                    // asked to be remembered and the service actually returned a
                                    // token.
                                    if (model.RememberMe && !IsNullOrEmpty(TokenKey))
                                    {
                                        SaveCookieValue("tfsServerUrl",
                                            model.TFSServerURL);
                                        SaveCookieValue("userID",
                                            model.EmailAddress);
                                        SaveCookieValue("tokenKey",
                                            TokenKey);
                                    }

                                    //Add to cache.
                                    if (specificUserCredentialInfoCache == null ||
                                        specificUserCredentialInfoCache.UserCache == null)
                                    {
                                        specificUserCredentialInfoCache = new CredentialInfoCache();
                                        tokenCollection = new Dictionary<string, string>();
                                        tokenCollection.Add(model.TFSServerURL, TokenKey);
                                        specificUserCredentialInfoCache.UserCache = new Dictionary<string, Dictionary<string, string>>();
                                        specificUserCredentialInfoCache.UserCache.Add(model.EmailAddress, tokenCollection);
                                    }
                                    else if (specificUserCredentialInfoCache.UserCache.ContainsKey(model.EmailAddress))
                                    {
                                        tokenCollection = specificUserCredentialInfoCache.UserCache[model.EmailAddress];
                                        if (tokenCollection.ContainsKey(model.TFSServerURL))
                                            tokenCollection[model.TFSServerURL] = TokenKey;
                                        else
                                            tokenCollection.Add(model.TFSServerURL, TokenKey);
                                    }
                                    else
                                    {
                                        tokenCollection = new Dictionary<string, string>();
                                        tokenCollection.Add(model.TFSServerURL, TokenKey);
                                        specificUserCredentialInfoCache.UserCache.Add(model.EmailAddress, tokenCollection);
                                    }

                                    // The whole cache, including any entry removed in the
                                    // ExceptionOccured case above, is written back to a single
                                    // cookie.
                                    string credentialInfoCacheData =
                                        CommonUtility.Serialize<CredentialInfoCache>(specificUserCredentialInfoCache);


                                    SaveCookieValue("credentialCache", credentialInfoCacheData);

                                    IsStakeHolder =
                                        IsTfsUserStakeHolder || model.StakeHolderUser;
                                    SaveCookieValue("stakeHolder", IsStakeHolder.ToString());

                                    // The same three-way licence decision as the cached path:
                                    // Success signs the user in, Aborted redirects to the licence
                                    // status page, and any other status clears the session and
                                    // shows the message.
                                    var operationStatus = CheckProductIsActivated();
                                    if (operationStatus.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        IsUserLoggedIn = true;
                                        try
                                        {
                                            // As above, this only starts the locally created task,
                                            // and a failure to start is logged without blocking
                                            // sign-in.
                                            if (CurrentLicenseType == "OnLineLicense")
                                                if (task.Status != TaskStatus.Running)
                                                    task.Start();
                                        }
                                        catch (Exception exc)
                                        {
                                            DebugLogger.LogError(exc.Message);
                                        }
                                        if (IgExternalCommandInfo == null)
                                            return RedirectToAction("ProjectCollections", "User");
                                        return RedirectToAction("Index", "TorneTo4TFS", new ViewArguments<string>(""));
                                    }

                                    if (operationStatus.OperationStatus == OperationStatusTypes.Aborted)
                                    {
                                        // TempData carries the licence details across the redirect
                                        // to the licence status page.
                                        var licenseInfo = operationStatus.Tag as LicenseInfo;
                                        TempData["LicenseInfo"] = licenseInfo;
                                        IsUserLoggedIn = false;
                                        DebugLogger.LogInfo("CheckProductIsActivated is aborted because" +
                                                            operationStatus.Message);
                                        return RedirectToAction("Status", "License");
                                    }

                                    DebugLogger.LogInfo("clear cookies sign in");
                                    // The session fields are cleared so the failed licence check
                                    // does not leave a half-signed-in user. The token saved in the
                                    // cache cookie above is kept.
                                    var licInfo = operationStatus.Tag as LicenseInfo;
                                    UserName = string.Empty;
                                    UserDomain = string.Empty;
                                    IsUserLoggedIn = false;
                                    TfsServerURL = string.Empty;
                                    TokenKey = string.Empty;
                                    ViewBag.ErrorMessage = operationStatus.Message;
                                    // The link is added only when every floating seat is reserved,
                                    // as in the cached path.
                                    if (licInfo != null && licInfo.IsAllFloatingSeatReserved)
                                        ViewBag.HyperLinkReservedFloatingSeat =
                                            "<a href='javaScript:igCommonUtility.showReservedSeatPopup();' >View Reserved Seats</a>";

                                    DebugLogger.LogDebug("UserController.SignIn(): End");
                                    return View("SignIn");
                                }
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    // Any failure in the request, response or licence handling clears the session
                    // fields the same way as the other failure branches.
                    DebugLogger.LogError(exp);
                    UserName = string.Empty;
                    UserDomain = string.Empty;
                    IsUserLoggedIn = false;
                    TfsServerURL = string.Empty;
                    TokenKey = string.Empty;
                    bool isExceptionHandeled = true;
                    // ReportException builds the message shown to the user and may change the
                    // handled flag through the ref argument, and the view then receives that flag.
                    var errorMessage = ExceptionHelper.ReportException(exp, ref isExceptionHandeled);
                    ViewBag.ErrorMessage = errorMessage;
                    ViewBag.isExceptionHandeled = isExceptionHandeled;
                    DebugLogger.LogDebug("UserController.SignIn(): End");
                    return View("SignIn");
                }

                // Reached when OAuth mode skipped token handling or the body was empty. The view
                // receives the raw response text, and IsUserLoggedIn is still false.
                ViewBag.Result = responseString;
                DebugLogger.LogDebug("UserController.SignIn(): End");
                return View("SignIn");
        }
    }
}
