/*
 * Decides whether a sign-in request gets the sign-in view or a redirect, and restores the user's
 * session from cookies when the server still accepts the saved token. Configuration state is
 * checked first. Then the app service, Redis and MongoDB are probed, and any outage stops the flow
 * with an error view. Next come a stored exception, an expired session and the token cookie, in
 * that order. A valid token leads to a product activation check, which redirects to project
 * collections or license status, or falls back to the sign-in view. A license refresh task is
 * built unstarted at the top and runs only after successful activation with an online license.
 */
using System;
using System.Threading.Tasks;
using System.Web.Configuration;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Controllers
{
    public partial class UserController
    {
        [AllowAnonymous]
        public ActionResult SignIn(string returnUrl)
        {
            DebugLogger.LogDebug("UserController.SignIn(): Start");

            // When the ProductActivated state is set, the request goes to EmbedHomePage before any
            // service or cookie check.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ProductActivated))
            {
                return RedirectToAction("EmbedHomePage");
            }

            ViewBag.IgExternalCommandServerUrl = null;
            ViewBag.isExceptionHandeled = true;

            // UserName is read into a local now, so the task uses this value rather than whatever
            // the property holds when the task runs.
            string userName = this.UserName;
            // The task is created but not started; it runs only from the successful activation
            // branch, and its errors are logged inside so they never reach the caller.
            Task licenseInfoUpdateTask = new Task(() =>
            {
                LicenseController licenseController = new LicenseController();
                // The license controller reuses this controller's context so it works on the same
                // request.
                licenseController.ControllerContext = this.ControllerContext;
                try
                {
                    var result = licenseController.UpdateLicenseInfo(userName, false);
                    DebugLogger.LogDebug(result);
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            });

            #region Check Service Availability
            // Result blocks the request until the diagnostics call completes.
            var diagnosticInfo = DiagnosticsCore().Result;
            bool isAppServiceRuning = diagnosticInfo.IsServiceRunning;
            ViewBag.ServiceRunning = isAppServiceRuning;
            // Redis counts as running only when the local helper and the diagnostics result both
            // report it running.
            bool isRedisRunning = RedisHelper.IsRedisRunning && diagnosticInfo.IsRedisRunning;
            ViewBag.RedisRunning = isRedisRunning;
            bool isMongoDbServiceRunning = diagnosticInfo.IsMongoDbServiceRunning;
            ViewBag.MongoDbServiceRunning = isMongoDbServiceRunning;

            if (!isAppServiceRuning || !isRedisRunning || !isMongoDbServiceRunning)
            {
                // Only the first failing service is reported, in the order app service, Redis,
                // MongoDB; with Redis and MongoDB both down, only the Redis message appears.
                if (!isAppServiceRuning)
                {
                    ViewBag.ErrorMessage = "Application service is not running.";
                }
                else if (!isRedisRunning)
                {
                    ViewBag.ErrorMessage = "Redis is not available in system. <a href='https://github.com/MSOpenTech/redis/releases'>Click here</a> to install.";
                }
                else if (!isMongoDbServiceRunning)
                {
                    ViewBag.ErrorMessage = "Mong Database is not available.";
                }
                LogOff(false);
                // This is the only path that sets isExceptionHandeled to false; every other path
                // keeps the true set above.
                ViewBag.isExceptionHandeled = false;
                DebugLogger.LogDebug("UserController.SignIn(): End");
                return View("SignIn");
            }
            #endregion Check Service Availability

            // Both the ViewBag flag and the IsUserLoggedIn property must be true to skip straight
            // to project collections.
            if (this.ViewBag.IsUserLoggedIn && IsUserLoggedIn)
            {
                DebugLogger.LogDebug("UserController.SignIn(): End");
                return RedirectToAction("ProjectCollections", "User");
            }

            #region token process

            if (Session["AppExceptionValue"] != null)
            {
                var e = Session["AppExceptionValue"] as Exception;

                ViewBag.ErrorMessage = ExceptionHelper.ReportException(e);
                ViewBag.ReturnUrl = returnUrl;
                // The stored exception is cleared after it is reported, so it is shown only once.
                Session["AppExceptionValue"] = null;
                DebugLogger.LogDebug("UserController.SignIn(): End");
                return View();
            }

            if (IsSessionExpired)
            {
                DebugLogger.LogInfo("SessionExpired");
                // The flag, the three session cookies and the session are all cleared, so the next
                // request takes the no-token branch.
                IsSessionExpired = false;
                SaveCookieValue("tfsServerUrl", null);
                SaveCookieValue("userID", null);
                SaveCookieValue("tokenKey", null);
                Session.Clear();
                ViewBag.ErrorMessage = @"Your session has been expired.";
                ViewBag.ReturnUrl = returnUrl;
                DebugLogger.LogDebug("UserController.SignIn(): End");
                return View();
            }

            String cookieTokenKey = GetCookieValue("tokenKey");

            if (string.IsNullOrEmpty(GetCookieValue("stakeHolder")))
            {
                this.ViewBag.isStakeHolder = false;
            }
            else
            {
                // bool.Parse accepts only "true" or "false" (any case); any other cookie value
                // throws a FormatException.
                this.IsStakeHolder = bool.Parse(GetCookieValue("stakeHolder"));
                this.ViewBag.isStakeHolder = this.IsStakeHolder;
            }

            if (string.IsNullOrEmpty(cookieTokenKey))
            {
                ViewBag.ReturnUrl = returnUrl;

                // A tuple of this exact type from TempData marks an external command; its Item1 is
                // exposed to the view as the server URL.
                var igExternalCommand = TempData["IgExternalCommandInfo"] as Tuple<string, string, string, string, string>;
                if (igExternalCommand == null)
                {
                    this.IgExternalCommandInfo = null;
                    // The access-key error is shown once and then replaced with an empty string.
                    ViewBag.ErrorMessage = Session["SessionStringGetAccessKeyError"] ?? string.Empty;
                    Session["SessionStringGetAccessKeyError"] = string.Empty;
                }
                else
                {
                    this.IgExternalCommandInfo = igExternalCommand;
                    ViewBag.IgExternalCommandServerUrl = igExternalCommand.Item1;
                }
                DebugLogger.LogDebug("UserController.SignIn(): End");
                return View();
            }

            else if (ValidateSessionFromServer(cookieTokenKey))
            {
                // These cookies are read only after the server has accepted the token, and they
                // then become the controller's user and server state.
                String cookieUserId = GetCookieValue("userID");
                String cookieTfsServerUrl = GetCookieValue("tfsServerUrl");


                UserName = cookieUserId;
                DebugLogger.LogInfo("TokenCollection.Count:" + TokenCollection.Count.ToString());
                DebugLogger.LogInfo("UserName: " + UserName + " userDomain: " + UserDomain);
                TokenKey = cookieTokenKey;
                string guid = GetCurrentUiGuid(true);
                TempData["Guid"] = guid;
                TfsServerURL = cookieTfsServerUrl;
                // The ConfigurationStateFields app setting must exist; a missing key gives null,
                // and ToLower would then throw.
                ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();

                GetTfsServerInstanceId(cookieTokenKey, cookieTfsServerUrl);


                #region check whether product activated or not

                // The result has three outcomes: Success logs the user in, Aborted sends them to
                // license status, and anything else returns to the sign-in view.
                var productActivatedResult = CheckProductIsActivated(null);

                if (productActivatedResult.OperationStatus == OperationStatusTypes.Success)
                {
                    IsUserLoggedIn = true;

                    #region upadate license info
                    try
                    {
                        // Task.Start throws if the task is not in its Created state; that is
                        // caught below and only the message is logged.
                        if (CurrentLicenseType == "OnLineLicense" && licenseInfoUpdateTask.Status != TaskStatus.Running)
                        {
                            licenseInfoUpdateTask.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex.Message);
                    }
                    #endregion

                    return RedirectToAction("ProjectCollections", "User");
                }

                else if (productActivatedResult.OperationStatus == OperationStatusTypes.Aborted)
                {
                    // The as cast gives null when Tag is not a LicenseInfo, and that null is still
                    // placed in TempData.
                    var licenseInfo = productActivatedResult.Tag as LicenseInfo;
                    TempData["LicenseInfo"] = licenseInfo;
                    IsUserLoggedIn = false;
                    DebugLogger.LogInfo("CheckProductIsActivated is aborted because" + productActivatedResult.Message);
                    return RedirectToAction("Status", "License");
                }
                else
                {
                    DebugLogger.LogInfo(" SignIn method token invalid");
                    // The user identity, server URL and token are blanked so later requests do not
                    // see this user as signed in.
                    this.UserName = string.Empty;              
                    this.UserDomain = string.Empty;
                    this.IsUserLoggedIn = false;
                    this.TfsServerURL = string.Empty;
                    this.TokenKey = string.Empty;

                    ViewBag.ErrorMessage = productActivatedResult.Message;
                    DebugLogger.LogDebug("UserController.SignIn(): End");
                    return View("SignIn");
                }
                #endregion
            }
            else
            {
                // The server rejected the token, so cookies and session are cleared before the
                // plain sign-in view is shown.
                ClearCookiesAndSessions();

                ViewBag.ReturnUrl = returnUrl;

                DebugLogger.LogDebug("UserController.SignIn(): End");
                return View();

            }

            #endregion token process
        }
    }

}
