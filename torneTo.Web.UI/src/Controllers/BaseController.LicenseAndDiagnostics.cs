/*
 * Asks a remote service, whose base address comes from the "ServiceAddress" app setting, for
 * license, registered-user, cache-status and diagnostic data over HTTP with JSON replies, and
 * turns the answers into controller state and status results. ValidateLicense builds the
 * validation query from the request's tfsServer header, the user name and the stake-holder flag.
 * CheckProductIsActivated blocks on that call and, on success, stores LicenseInformation,
 * AllowedFeatures and CurrentLicenseType. LicenseValidationWork then uses that stored state to
 * allow or refuse a tab and may start a background license update. GetDiagnosticInfo reduces the
 * diagnostic reply to the first failing status constant. Each service call logs and swallows
 * exceptions, returning null, false or an empty object instead.
 */
using torneTo.Web.Common;
using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Linq;
using System.Collections.Generic;

namespace torneTo.Web.UI.Controllers
{
    public partial class BaseController : Controller
    {
        #region public methods

        /// <summary>
        /// Returns null when building the request, the call or deserialization throws, because both
        /// catch blocks only log. The user name sent is always lower-cased and falls back to
        /// UserName when empty or null, so "Ann" is sent as "ann".
        /// </summary>
        protected async Task<LicenseInfo> ValidateLicense(String userName = null)
        {
            LicenseInfo licenseInfo = null;

            try
            {
                
                bool isAzurOn = false;
                String serverUrl = string.Empty ;
                String teamProjectName     = string.Empty;
                // Only the first tfsServer header value is used; when the header is absent
                // serverUrl stays empty, which keeps isAzurOn false further down.
                String[] values = this.Request.Headers.GetValues("tfsServer");
                if (values != null && values.Length > 0)
                {
                    serverUrl = values[0];
                }

                // The URL is normalized only in the Configured state: exactly one trailing "/" is
                // removed before GetServerCompatibleUrl sees it, and teamProjectName is passed as
                // the empty string set above.
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Configured))
                {
                    if (serverUrl.EndsWith("/"))
                        serverUrl = serverUrl.Remove(serverUrl.Length - 1);
                    serverUrl = VstsHandler.GetServerCompatibleUrl(serverUrl, teamProjectName);
                }

                userName = String.IsNullOrEmpty(userName) ? UserName.ToLower() : userName.ToLower();

                // The flag sent as isAzureLicense is true only when a server URL exists and
                // VstsHandler.IsVstsConnected accepts it.
                if (!string.IsNullOrEmpty(serverUrl) && VstsHandler.IsVstsConnected(serverUrl))
                {
                    isAzurOn = true;
                }

                // Convert.ToBoolean turns a missing setting (null) into false, while a non-boolean
                // text throws and ends in the general catch, giving a null result.
                bool showLicensePopup = Convert.ToBoolean(ConfigurationManager.AppSettings["License.ShowActivationDialog"]);
                String serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // TimeSpan(0, 10, 0) is hours, minutes, seconds, so each call may wait up to
                    // ten minutes.
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // The boolean query flags are sent as bool.ToString(), that is "True" or
                    // "False".
                    HttpResponseMessage response =
                        client.GetAsync(serviceAddress + "/Services/LicenseService.svc/validate?userName=" + userName + "&isStakeHolderLicense=" + this.IsStakeHolder.ToString() + "&isAzureLicense=" + isAzurOn.ToString() + "&isLicenseActivationDialog=" + showLicensePopup.ToString()).Result;

                    // A non-success status throws here, and the exception is logged by the general
                    // catch, so the method returns null.
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        licenseInfo = await response.Content.ReadAsAsync<LicenseInfo>();
                    }

                    // Stake-holder state is refreshed from the reply only when the activation
                    // dialog setting is false; the new value is also written to the "stakeHolder"
                    // cookie as "True" or "False".
                    if (showLicensePopup == false)
                    {
                        this.IsStakeHolder = (licenseInfo.LicenseType == LicenseType.LifetimeStakeHolder);
                        this.SaveCookieValue("stakeHolder", this.IsStakeHolder.ToString());
                    }

                }
            }
            catch (AggregateException exp)
            {
                DebugLogger.LogError(exp);
                // The inner exception is logged separately, after a marker line, so the real cause
                // appears next to the aggregate.
                if (exp.InnerException != null)
                {
                    DebugLogger.LogError("InnerException.");
                    DebugLogger.LogError(exp.InnerException);
                }
            }
            catch (System.Exception exp)
            {

                DebugLogger.LogError(exp);
            }
          
            return licenseInfo;
        }

        /// <summary>
        /// Posts LoginUserInfo.Id as a JSON string body with the tokenkey header and an empty
        /// oauthtoken header, returning the deserialized MrUser or null on any failure. Its start
        /// and end log lines use the "CommonController" label.
        /// </summary>
        private async Task<MrUser> GetRegisteredMrUser()
        {
            DebugLogger.LogStart("CommonController", "GetRegisteredMrUser");

            MrUser response = null;
            try
            {
                String serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("oauthtoken", "");
                    client.Timeout = new TimeSpan(0, 10, 0);
                    HttpResponseMessage resCheckMrUser = client.PostAsJsonAsync<String>(serviceAddress + "/Services/CommonService.svc/GetMrRegisteredUser", this.LoginUserInfo.Id).Result;

                    if (resCheckMrUser.IsSuccessStatusCode)
                    {
                        response = await resCheckMrUser.Content.ReadAsAsync<MrUser>();
                    }
                    else
                    {
                        // Reached only on a non-success status; the throw is caught below, so
                        // response stays null.
                        resCheckMrUser.EnsureSuccessStatusCode();
                    }
                }
            }
            catch (AggregateException aex)
            {
                // Logs the inner exception when there is one, otherwise the aggregate itself.
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (System.Exception exp)
            {
                DebugLogger.LogError(exp);
            }
            DebugLogger.LogEnd("CommonController", "GetRegisteredMrUser");
            return response;
        }




        /// <summary>
        /// Prefers the cached LicenseInformation; otherwise it blocks on ValidateLicense, and that
        /// result is returned without being stored, since only CheckProductIsActivated assigns
        /// LicenseInformation.
        /// </summary>
        public LicenseInfo GetLicenseInfo(String userName)
        {
            DebugLogger.LogStart("BaseController", "GetLicenseInfo");
            LicenseInfo licenseInfo = null;
            if (this.LicenseInformation != null)
            {
                licenseInfo = this.LicenseInformation;
            }
            else
            {
                licenseInfo = this.ValidateLicense(userName).Result;
            }
            DebugLogger.LogEnd("BaseController", "GetLicenseInfo");
            return licenseInfo;
        }


        #endregion
        #region Validation methods

        /// <summary>
        /// Returns null when there is no license objection, or a Failed OperationResult carrying a
        /// status code and HTML message. Nothing is checked unless the configuration state is
        /// Configured. Revalidation runs when no license is cached or the cached type is
        /// MonthlySubscription, LifetimeStakeHolder or OnlineTrial; every other type goes straight
        /// to the tab check.
        /// </summary>
        public OperationResult LicenseValidationWork(string selectedTab,string userName)
        {
            
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Configured))
            {


                if (this.LicenseInformation == null
                    || this.LicenseInformation.LicenseType == LicenseType.MonthlySubscription
                    || this.LicenseInformation.LicenseType == LicenseType.LifetimeStakeHolder
                    || this.LicenseInformation.LicenseType == LicenseType.OnlineTrial)
                {
                    // Check license at controller level and also check featurewise access
                    OperationResult result = this.CheckProductIsActivated(userName);

                    // Any non-Success outcome, Failed or Warning, stops here with one of the two
                    // failure results below.
                    if (result.OperationStatus != OperationStatusTypes.Success)
                    {
                        // The license returned by the service is read from result.Tag; it is null
                        // when ValidateLicense itself failed.
                        LicenseInfo currentLicense = result.Tag as LicenseInfo;

                        // Only floating licenses (LifetimeFloating or MonthlySubscriptionFloating)
                        // with every seat reserved get LicenseFeatureNotAllowed, with the license
                        // attached and links to continue as stakeholder or view the reserved-seat
                        // list.
                        if (currentLicense != null
                            && (currentLicense.LicenseType == LicenseType.LifetimeFloating || currentLicense.LicenseType == LicenseType.MonthlySubscriptionFloating))
                            if (currentLicense.IsAllFloatingSeatReserved)
                                return new OperationResult(OperationStatusTypes.Failed, WAStatusCode.LicenseFeatureNotAllowed, currentLicense)
                                {
                                    Message = currentLicense.LicenseActivationFailedMessage + '<' + "span>" + "Click</span>  <a onclick='licenseEmbedUtility.onBtnStakeHolderClick()' href='' onfocus='this.blur()'>here</a> <span>to continue as stakeholder.</span" + "<" + "span>Click</span>  <a href='javaScript:igCommonUtility.showReservedSeatPopup();' onfocus='this.blur()'>here</a> <span>to view reserved seat user list.</span"
                                };

                        // All other failures are reported as LicenseActivationFailed, passing on
                        // the message from CheckProductIsActivated.
                        return new OperationResult(OperationStatusTypes.Failed, WAStatusCode.LicenseActivationFailed)
                        {
                            Message = result.Message
                        };
                    }

                    // Background sync runs only when the License.AutoSync setting is true and a
                    // user name was given; a missing setting reads as false.
                    bool autoSync = Convert.ToBoolean(ConfigurationManager.AppSettings["License.AutoSync"]);
                    if (autoSync && !string.IsNullOrEmpty(userName))
                    {
                        string sessionUserName = userName;
                        // The task is created unstarted and captures a copy of the user name. It
                        // uses a new LicenseController that shares this ControllerContext, and it
                        // logs its own exceptions because nothing awaits it.
                        var task = new System.Threading.Tasks.Task(delegate
                        {
                            LicenseController lic = new LicenseController();
                            lic.ControllerContext = this.ControllerContext;
                            try
                            {
                                DebugLogger.LogDebug(lic.UpdateLicenseInfo(sessionUserName, false));
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.LogError(ex);
                            }
                        });
                        // CurrentLicenseType holds LicenseType.ToString() as set in
                        // CheckProductIsActivated, so the update starts only for the
                        // "OnLineLicense" type, and the request does not wait for it.
                        if (this.CurrentLicenseType == "OnLineLicense" && task.Status != System.Threading.Tasks.TaskStatus.Running)
                        {
                            task.Start();
                        }
                    }
                }

                //Check Tab level features
                if (!string.IsNullOrEmpty(selectedTab) && string.Compare(selectedTab, "copilotchat") != 0)
                    if (this.LicenseInformation.AllowedFeatures != null && !this.LicenseInformation.AllowedFeatures.Any(x => x.Equals(this.GetTabName(selectedTab))))
                        return new OperationResult(OperationStatusTypes.Failed, WAStatusCode.LicenseFeatureNotAllowed)
                        {
                            Message = "This feature is not included with your license." + '<' + "span>" + "Click</span>  <a onclick='licenseEmbedUtility.onBtnStakeHolderClick()' href='' onfocus='this.blur()'>here</a> <span>to continue as stakeholder.</span"
                        };
            }

            // Reached when the state is not Configured or when the tab check above passes. That
            // check is skipped for an empty tab and for "copilotchat", and a null AllowedFeatures
            // list lets every tab through.
            return null;
        }

        /// <summary>
        /// Starts as Failed and is replaced according to the license reply. Only an activated
        /// license with at least one allowed feature gives Success and updates the controller's
        /// license state; every other path leaves that state untouched.
        /// </summary>
        public OperationResult CheckProductIsActivated(String userName = null)
        {
            DebugLogger.LogDebug("BaseController.CheckProductIsActivated(): Start");
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            // Blocks on the asynchronous validation, so the ValidateLicense side effects on
            // IsStakeHolder and the cookie happen before the checks below.
            LicenseInfo licInfo = this.ValidateLicense(userName).Result;

            if (licInfo == null)
            {
                // A null license means ValidateLicense caught an exception, and the details are
                // only in the log.
                result.Message = "There is some error occurred in registering license manager. (See logs for error)";
            }
            else
            {
                if (licInfo.ProductActivated)
                {
                    // An activated OnlineTrial marks IsTrialActivated even when the feature check
                    // below then yields a Warning.
                    if (licInfo.LicenseType == LicenseType.OnlineTrial)
                    {
                        this.IsTrialActivated = true;
                    }

                    // An activated key with a null or empty feature list is treated as belonging
                    // to another product and returns Warning with the license attached.
                    if (licInfo.AllowedFeatures == null || licInfo.AllowedFeatures.Count == 0)
                    {
                        result = new OperationResult(OperationStatusTypes.Warning, licInfo);
                        result.Message = "Key does not belong to this product.";
                    }
                    else
                    {
                        // These assignments give later calls their cached license: GetLicenseInfo
                        // reads LicenseInformation, and LicenseValidationWork reads its type and
                        // features.
                        this.LicenseInformation = licInfo;
                        this.AllowedFeatures = licInfo.AllowedFeatures;
                        this.CurrentLicenseType = licInfo.LicenseType.ToString();
                        result = new OperationResult(OperationStatusTypes.Success, licInfo);
                    }
                }
                else if (licInfo.LicenseType == LicenseType.LifetimeFloating)
                {
                    // An inactive LifetimeFloating license fails with the service's own activation
                    // message instead of the generic text.
                    result = new OperationResult(OperationStatusTypes.Failed, licInfo);
                    result.Message = licInfo.LicenseActivationFailedMessage;
                }
                else
                {
                    // Every other inactive license type becomes a Warning, which
                    // LicenseValidationWork still reports as LicenseActivationFailed.
                    result = new OperationResult(OperationStatusTypes.Warning, licInfo);
                    result.Message = "Your product is not activated.";
                }
            }
            DebugLogger.LogDebug("BaseController.CheckProductIsActivated(): End");
            return result;
        }

        /// <summary>
        /// Asks the service whether its cache store is running and returns false when the call or
        /// deserialization fails.
        /// </summary>
        protected async Task<bool> CheckRedisRunningOnService()
        {
            DebugLogger.LogDebug("BaseController.CheckRedisRunningOnService(): Start");
            bool redisStatus = false;
            try
            {
                String serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.Timeout = new TimeSpan(0, 10, 0);
                    HttpResponseMessage response =
                        client.GetAsync(serviceAddress + "/Services/ServiceMetadata.svc/redisstatus").Result;
                    if (response.IsSuccessStatusCode)
                    {
                        redisStatus = await response.Content.ReadAsAsync<bool>();
                    }
                    // Unlike ValidateLicense, the status is checked after reading, so a
                    // non-success reply leaves redisStatus false and its throw is only logged.
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (AggregateException exp)
            {
                DebugLogger.LogError(exp);
                if (exp.InnerException != null)
                {
                    DebugLogger.LogError("InnerException.");
                    DebugLogger.LogError(exp.InnerException);
                }
            }
            catch (System.Exception exp)
            {

                DebugLogger.LogError(exp);
            }
            DebugLogger.LogDebug("BaseController.CheckRedisRunningOnService(): End");
            return redisStatus;
        }

        
        #endregion

        #region Protected methods

        /// <summary>
        /// Blocks on DiagnosticsCore and reports only the first problem, in this priority: service,
        /// Redis, MongoDB, then project connection. The project check is skipped when
        /// avoidRepoStatus is true or no connection info is present. When nothing fails, Status
        /// keeps its default.
        /// </summary>
        protected DiagnosticsData GetDiagnosticInfo(Boolean avoidRepoStatus = false)
        {

            var diagnosticsInfo = this.DiagnosticsCore().Result;
            DiagnosticsData diagnosticsData = new DiagnosticsData();
            if (diagnosticsInfo != null)
            {
                if (!diagnosticsInfo.IsServiceRunning)
                {
                    diagnosticsData.Status = SERVICE_NOT_RUNNING;
                }
                else if (!diagnosticsInfo.IsRedisRunning)
                {
                    diagnosticsData.Status = REDIS_NOT_RUNNING;
                }
                else if (!diagnosticsInfo.IsMongoDbServiceRunning)
                {
                    diagnosticsData.Status = MONGODB_NOT_RUNNING;
                }
                else if (diagnosticsInfo.ProjectConnectionInfo != null && !avoidRepoStatus)
                {
                    var projConnStatus = diagnosticsInfo.ProjectConnectionInfo.ProjectConnectionStatus;
                    if (projConnStatus == ProjectConnectionStatus.NoPermission)
                    {
                        diagnosticsData.Status = NO_PERMISSION_ON_PROJECT;
                    }
                    else if (projConnStatus == ProjectConnectionStatus.NotConnected)
                    {
                        diagnosticsData.Status = PROJECT_NOT_CONNECTED;
                    }
                    else if (projConnStatus == ProjectConnectionStatus.NoDefaultRepoFound)
                    {
                        diagnosticsData.Status = NO_DEFAULT_REPO_FOUND;
                        // Only the missing-default-repository case also passes data, the
                        // repository name, in CustomData.
                        diagnosticsData.CustomData = diagnosticsInfo.ProjectConnectionInfo.RepositoryName;
                    }
                }
            }

            return diagnosticsData;
        }

        /// <summary>
        /// Requests the service's diagnostic record with the tokenkey header. On any failure it
        /// returns the freshly constructed DiagnosticsInfo rather than null, so GetDiagnosticInfo
        /// reads that object's default flags.
        /// </summary>
        protected async Task<DiagnosticsInfo> DiagnosticsCore()
        {
            DebugLogger.LogDebug("BaseController.Diagnostics(): Start");
            var diagnostics = new DiagnosticsInfo();
            try
            {
                String serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    HttpResponseMessage response =
                        client.GetAsync(serviceAddress + "/Services/ServiceMetadata.svc/diagnostic").Result;

                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        diagnostics = await response.Content.ReadAsAsync<DiagnosticsInfo>();
                    }
                    
                }
            }
            catch (AggregateException exp)
            {
                DebugLogger.LogError(exp);
                if (exp.InnerException != null)
                {
                    DebugLogger.LogError("InnerException.");
                    DebugLogger.LogError(exp.InnerException);
                }
            }
            catch (System.Exception exp)
            {

                DebugLogger.LogError(exp);
            }
            DebugLogger.LogDebug("BaseController.Diagnostics(): End");
            return diagnostics;
        }
        #endregion
    }
}
