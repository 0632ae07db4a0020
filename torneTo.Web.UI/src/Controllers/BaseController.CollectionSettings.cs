/*
 * Gives the web UI collection-level admin settings and date/time display preferences by calling an
 * admin settings web service over HTTP, and completes baseline copy operations.
 * GetCollectionSettings wraps GetCollectionSettingsFromService in a JSON envelope that also
 * carries license feature flags. The date, time, UTC and time-stamp helpers each fetch one general
 * setting through GetGeneralSettings and fall back to a default when the value is empty or the
 * call fails. SaveModuleSettingsToService posts a serialized module back to the service.
 * UpdateCopyParameters fills a CopyParam from the controller's current project and team before a
 * copy, and UpdateCopiedBaseline turns the copy result into JSON and records the new baseline in
 * the baseline list. Each HTTP call builds its own HttpClient, blocks on .Result and logs
 * exceptions instead of rethrowing, so callers get defaults, empty strings or null rather than
 * exceptions.
 */
namespace torneTo.Web.UI.Controllers
{
    using torneTo.Web.Common;
    using torneTo.Web.UI;
    using torneTo.Web.UI.Models;
    using torneTo.Web.UI.RequirementToolKit.Models;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Security.Claims;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Routing;

    /// <summary>
    /// It Is base controller used for any controller.
    /// </summary>    
    public partial class BaseController : Controller
    {
        /// <summary>
        /// Method written to return collection settings
        /// </summary>
        /// <returns> Json result </returns>
        public JsonResult GetCollectionSettings(string collectionName, string collectionId)
        {
            // Returns settings plus license flags as JSON. Status stays UnhandledExceptionGeneric
            // unless a non-null settings object comes back.
            DebugLogger.LogDebug("BaseController.GetCollectionSettings() :: Start");

            // Status Code to define success or failure
            WAStatusCode statusCode = WAStatusCode.UnhandledExceptionGeneric;

            string messageToShow = string.Empty;

            bool isExceptionOccurred = false;

            CollectionSettings collectionSettings = null;

            // Name and id fall back independently to the controller's current collection. For
            // example, a supplied name with an empty id is sent with the current collection id.
            collectionName = string.IsNullOrEmpty(collectionName) ? ProjectCollectionName : collectionName;
            collectionId = string.IsNullOrEmpty(collectionId) ? ProjectCollectionId : collectionId;

            try
            {
                // The service method catches its own failures and returns null. That leaves the
                // generic status, an empty message and ExceptionOccurred false. This catch only
                // sees errors that escape that method, such as one raised while reading the
                // request headers, which happens outside its try block.
                collectionSettings = GetCollectionSettingsFromService(collectionName, collectionId);

                if (collectionSettings != null)
                {
                    messageToShow = "Admin settings get sucessfully.";
                    statusCode = WAStatusCode.Success;
                }
            }
            catch (Exception ex)
            {
                statusCode = WAStatusCode.UnhandledExceptionGeneric;
                messageToShow = ex.Message;
                isExceptionOccurred = true;
                DebugLogger.LogError(ex, "BaseController.GetCollectionSettings() :: End with exception");
            }

            // All three flags stay false when LicenseInformation or its AllowedFeatures list is
            // null.
            bool isBasicLiteEnabled = false;
            bool isBasicPlusEnabled = false;
            bool isBasicUltimateEnabled = false;

            if (LicenseInformation?.AllowedFeatures != null)
            {
                // Each flag is an exact, case-sensitive match of one feature name in the allowed
                // list. The flags are independent, so any combination can be true.
                isBasicLiteEnabled = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsLite"));
                isBasicPlusEnabled = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsPlus"));
                isBasicUltimateEnabled = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsUltimate"));
            }

            // The flags are sent as bool.ToString text, "True" or "False", not as JSON booleans,
            // so client code must compare strings. AllowGet lets the action answer GET requests.
            JsonResult result = Json(new
            {
                CollectionSettings = collectionSettings,
                ExceptionOccurred = isExceptionOccurred,
                Message = messageToShow,
                Status = statusCode.ToString(),
                IsBasicLiteEnabled =isBasicLiteEnabled.ToString(),
                IsBasicPlusEnabled= isBasicPlusEnabled.ToString(),
                IsBasicUltimateEnabled =isBasicUltimateEnabled.ToString()
            }, JsonRequestBehavior.AllowGet);
            // Lifting the length limit to int.MaxValue keeps a large settings object from being
            // rejected by the serializer's default maximum.
            result.MaxJsonLength = int.MaxValue;

            DebugLogger.LogDebug("BaseController.GetCollectionSettings() :: End");

            return result;
        }

        /// <summary>
        /// Method written to return collection settings
        /// </summary>
        /// <returns> collection settings </returns>
        public CollectionSettings GetCollectionSettingsFromService(string collectionName, string collectionId)
        {
            // Fetches the CollectionSettings endpoint and deserializes the string it returns. The
            // incoming request's first UserInfo header, the token key and the collection id and
            // name are forwarded as request headers. The raw payload is also cached under the
            // collection id. Any failure is logged and gives null.
            DebugLogger.LogDebug("BaseController.GetCollectionSettingsFromService() :: Start");

            CollectionSettings colSettings = null;

            string myRequestHeaderValue = null;
            // GetValues gives null when the request has no UserInfo header, so the forwarded
            // header value then stays null. When the header repeats, only the first value is used.
            string[] values = Request.Headers.GetValues("UserInfo");
            if (values != null && values.Length > 0)
            {
                myRequestHeaderValue = values[0];
            }

            try
            {
                // A missing ServiceAddress setting makes the Uri constructor throw, which the
                // catch below turns into a null result.
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAddress);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("UserInfo", myRequestHeaderValue);
                    httpClient.DefaultRequestHeaders.Add("tokenkey", this.TokenKey);
                    httpClient.DefaultRequestHeaders.Add("CollectionId", collectionId);
                    httpClient.DefaultRequestHeaders.Add("CollectionName", collectionName);
                    // The timeout is ten minutes, so a slow service blocks this request thread
                    // that long before failing.
                    httpClient.Timeout = new TimeSpan(0, 10, 0);

                    // The absolute URL is built by concatenation, and .Result blocks synchronously
                    // until the response arrives.
                    HttpResponseMessage response = httpClient.GetAsync(baseAddress + "/Services/AdminPanelService.svc/CollectionSettings").Result;
                    // A non-success status throws HttpRequestException here, so the method returns
                    // null with the error logged.
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // The body is read as a JSON string whose content is itself the settings
                        // JSON, which is why a second deserialization follows.
                        string collectionSettings = response.Content.ReadAsAsync<string>().Result;
                        
                        // ModuleConverter is passed to the deserializer for this payload.
                        // Malformed JSON throws here, before anything is cached.
                        colSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<CollectionSettings>(collectionSettings, new ModuleConverter());
                        if (!string.IsNullOrEmpty(collectionSettings))
                        {
                            // Only non-empty payloads are cached, keyed by collection id, and the
                            // raw string is stored rather than the deserialized object.
                            RedisHelper.SaveInCache(collectionId, collectionSettings);
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "BaseController.GetCollectionSettingsFromService() :: End with exception");
            }

            DebugLogger.LogDebug("BaseController.GetCollectionSettingsFromService() :: End");

            return colSettings;
        }


        /// <summary>
        /// Method written to return the datetime pattern
        /// </summary>
        /// <param name="datePattern">The user entered date pattern</param>
        /// <returns>The date time pattern</returns>
        public string GetDateTimePattern(string datePattern = null)
        {
            // Joins a date pattern and the configured time pattern with one space. A null argument
            // uses the configured date pattern. Any non-null argument, even an empty one, is used
            // as given. With both defaults the result is "dd-MMM-yyyy hh:mm:ss tt". An empty
            // argument gives " hh:mm:ss tt".
            DebugLogger.LogDebug("BaseController.GetDateTimePattern() :: Start");
            string dateTimePattern = string.Empty;

            try
            {
                if (datePattern == null)
                {
                    dateTimePattern = GetDatePattern() + " " + GetTimePattern();
                }
                else
                {
                    dateTimePattern = datePattern + " " + GetTimePattern();
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "BaseController.GetDateTimePattern() :: End with exception");
            }

            DebugLogger.LogDebug("BaseController.GetDateTimePattern() :: End");

            return dateTimePattern;
        }

        /// <summary>
        /// Method written to return the time stamp string
        /// </summary>
        /// <returns>The time stamp string</returns>
        public string GetTimeStampString()
        {         
            // Builds a display suffix for times, or an empty string when time stamps are hidden.
            DebugLogger.LogDebug("BaseController.GetTimeStampString() :: Start");
            string timeStampString = string.Empty;
            try
            {
                bool isTimeStampShow = GetTimeStampShowSetting();
                // The offset is 0 whenever UTC applies, so in that case the suffix is always "
                // (UTC)", whatever the user's own offset.
                float timeZoneOffset = GetTimeZoneOffsetByUtcSetting(null, null);
                if (isTimeStampShow == true)
                {
                    if (timeZoneOffset == 0)
                    {
                        timeStampString = " (UTC)";
                    }
                    else if (timeZoneOffset > 0)
                    {
                        // %2B is the percent-encoded '+', so an offset of 5.5 gives "
                        // (UTC%2B5.5)", which decodes to " (UTC+5.5)". float.ToString uses the
                        // current culture, so the decimal separator can be a comma.
                        timeStampString = " (UTC%2B" + timeZoneOffset.ToString() + ")";
                    }
                    else if (timeZoneOffset < 0)
                    {
                        // A negative offset already carries its minus sign, so -3 gives "
                        // (UTC-3)".
                        timeStampString = " (UTC" + timeZoneOffset.ToString() + ")";
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("BaseController.GetTimeStampString() :: End");

            return timeStampString;
        }

        /// <summary>
        /// Retrieves date pattern from setting
        /// </summary>
        /// <returns>date pattern</returns>
        public string GetDatePattern()
        {
            // Reads the DatePattern setting of the current collection. Missing or empty values
            // give "dd-MMM-yyyy".
            DebugLogger.LogDebug("BaseController.GetDatePattern() :: Start");

            string datePattern = string.Empty;

            try
            {
                string datePatternData = GetGeneralSettings("DatePattern", SettingsType.DatePatternField, this.ProjectCollectionName, this.ProjectCollectionId);

                // The service returns the setting JSON-encoded, so it is decoded once more here.
                // Text that is not valid JSON throws, and the method then returns an empty string
                // rather than the default.
                datePatternData = JsonConvert.DeserializeObject<string>(datePatternData);

                if (string.IsNullOrEmpty(datePatternData))
                {
                    // default datepattern
                    datePattern = "dd-MMM-yyyy";

                    DebugLogger.LogDebug("Date pattern setting are null or empty");
                    DebugLogger.LogDebug("Returning default date pattern: " + datePattern);
                }
                else
                {
                    // Trim removes any run of '(', ')' or '"' from both ends, so a stored value
                    // like "(dd/MM/yyyy)" becomes dd/MM/yyyy. Inner characters are kept.
                    datePattern = datePatternData.Trim(new char[] { '(', ')', '"' });
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "BaseController.GetDatePattern() :: End with exception");
            }

            DebugLogger.LogDebug("BaseController.GetDatePattern() :: End");

            return datePattern;
        }

        /// <summary>
        /// Retrieves time pattern from setting
        /// </summary>
        /// <returns>time pattern</returns>
        public string GetTimePattern()
        {
            // Works like GetDatePattern, but for the TimePattern setting, with "hh:mm:ss tt" as
            // the default and an empty string when decoding throws.
            DebugLogger.LogDebug("BaseController.GetTimePattern() :: Start");
            string timePattern = string.Empty;

            try
            {
                string timePatternData = GetGeneralSettings("TimePattern", SettingsType.TimePatternField, this.ProjectCollectionName, this.ProjectCollectionId);

                timePatternData = JsonConvert.DeserializeObject<string>(timePatternData);
                if (string.IsNullOrEmpty(timePatternData))
                {
                    // default time pattern
                    timePattern = "hh:mm:ss tt";

                    DebugLogger.LogDebug("Time pattern setting are null or empty");
                    DebugLogger.LogDebug("Returning default time pattern: " + timePattern);
                }
                else
                {
                    timePattern = timePatternData.Trim(new char[] { '(', ')', '"' });
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "BaseController.GetTimePattern() :: End with exception");
            }

            DebugLogger.LogDebug("BaseController.GetTimePattern() :: End");

            return timePattern;
        }

        /// <summary>
        /// Get Utc setting
        /// </summary>
        /// <returns>true if Utc setting is enabled else false</returns>
        private bool GetUtcSetting(string collectionId = null, string collectionName = null)
        {
            // Defaults to true, so UTC is applied when the setting is missing, blank, not a
            // boolean, or the lookup fails. The name and id parameters each fall back separately
            // to the current collection when blank.
            DebugLogger.LogDebug("BaseController.GetUtcSetting() :: Start");

            bool applyUtcTime = true;

            try
            {
                // get utc as on setting
                string isUtcApply = GetGeneralSettings("IsUtcApply", SettingsType.DateTimePatternConfigurations, string.IsNullOrWhiteSpace(collectionName) ? this.ProjectCollectionName : collectionName, string.IsNullOrWhiteSpace(collectionId) ? this.ProjectCollectionId : collectionId);

                // Unlike the date and time patterns, this value is not JSON-decoded. Only its
                // surrounding quotes are trimmed before parsing.
                if (!string.IsNullOrWhiteSpace(isUtcApply))
                {
                    // Replace the double quotes
                    // For example: "false" to false
                    isUtcApply = isUtcApply.Trim(new char[] { '"' });

                    bool isApply;

                    // try to parse bool from the string
                    bool success = bool.TryParse(isUtcApply, out isApply);

                    // bool.TryParse ignores case and surrounding whitespace, so "False" and " true
                    // " both parse. Any other text leaves the default true.
                    if (success)
                    {
                        applyUtcTime = isApply;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("BaseController.GetUtcSetting() :: End");
            return applyUtcTime;
        }

        /// <summary>
        /// Gets the time zone offset by utc setting, if utc setting is enabled
        /// it returns 0
        /// </summary>
        /// <returns>the time zone offset</returns>
        public float GetTimeZoneOffsetByUtcSetting(string collectionId = null, string collectionName = null)
        {
            // Returns 0 when UTC applies; otherwise it returns the user's time zone offset. For
            // example, UTC off and a user offset of -5 gives -5, while UTC on gives 0.
            DebugLogger.LogDebug("BaseController.GetTimeZoneOffsetByUtcSetting() :: Start");

            float timeZone = 0;

            try
            {
                if (!GetUtcSetting(collectionId, collectionName))
                {
                    timeZone = this.UserTimeZoneOffset;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("BaseController.GetTimeZoneOffsetByUtcSetting() :: End");
            return timeZone;
        }

        /// <summary>
        /// Get time stamp show setting
        /// </summary>
        /// <returns>The time stamp setting</returns>
        public bool GetTimeStampShowSetting()
        {
            DebugLogger.LogDebug("BaseController.GetTimeStampShowSetting() :: Start");
            // Defaults to true, so time stamps are shown unless the setting is explicitly false.
            bool isTimeStampShow = true;

            try
            {
                string isTimeStamp = GetGeneralSettings("IsTimeStampShow", SettingsType.DateTimePatternConfigurations, this.ProjectCollectionName, this.ProjectCollectionId);

                if (!string.IsNullOrEmpty(isTimeStamp))
                {
                    // Convert.ToBoolean throws FormatException on non-boolean text. The catch
                    // below then keeps the default true.
                    isTimeStampShow = Convert.ToBoolean(isTimeStamp.Trim(new char[] { '"' }));
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("BaseController.GetTimeStampShowSetting() :: End");
            return isTimeStampShow;
        }

        /// <summary>
        /// Get general settings
        /// </summary>
        /// <param name="key">Key value</param>
        /// <param name="settingsType">setting type</param>
        /// <returns>setting value</returns>
        public string GetGeneralSettings(string key, SettingsType settingsType, string collectionName, string collectionId)
        {
            // Calls GetGeneralSettingsByName with the key and the settings type's enum member name
            // as query parameters. It returns the body as a string that is still JSON-encoded, so
            // callers strip quotes or decode it. Any failure, including a non-success status,
            // gives an empty string.
            DebugLogger.LogDebug("BaseController.SaveGeneralSettings():: Start");
            string settingsVal = string.Empty;

            try
            {
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAddress);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("tokenkey", this.TokenKey);
                    httpClient.DefaultRequestHeaders.Add("CollectionId", collectionId);
                    httpClient.DefaultRequestHeaders.Add("CollectionName", collectionName);
                    httpClient.Timeout = new TimeSpan(0, 10, 0);

                    // settingsType.ToString() sends the enum member name, for example
                    // DatePatternField, not its numeric value.
                    HttpResponseMessage response = httpClient.GetAsync(baseAddress + "/Services/AdminPanelService.svc/GetGeneralSettingsByName?key=" + key + "&settingsType=" + settingsType.ToString()).Result;
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        settingsVal = response.Content.ReadAsAsync<string>().Result;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "BaseController.SaveGeneralSettings() :: End with exception");
            }

            DebugLogger.LogDebug("BaseController.SaveGeneralSettings():: End");

            return settingsVal;
        }


        /// <summary>
        /// Save module settings to Service
        /// </summary>
        /// <param name="moduleSettings">module Settings</param>
        /// <param name="moduleType">module Type</param>
        /// <returns>Json result</returns>
        public JsonResult SaveModuleSettingsToService(Module moduleSettings, string moduleType, string collectionName, string collectionId)
        {
            // Posts one module's settings to UpdateCollectionSettings together with server,
            // collection, team and OAuth context headers. It answers with the same JSON envelope
            // fields as GetCollectionSettings, apart from the settings object.
            DebugLogger.LogDebug("BaseController.SaveModuleSettingsToService(): Start");

            bool hasError = false;

            // Status Code to define success or failure
            WAStatusCode statusCode = WAStatusCode.UnhandledExceptionGeneric;

            string messageToShow = string.Empty;

            bool isExceptionOccurred = false;

            try
            {
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                // The server URL sent in the SetServerUri header is first made server-compatible
                // for the given collection name.
                string projUrl = VstsHandler.GetServerCompatibleUrl(this.TfsServerURL, collectionName);

                string serverUriId = GetServerUriId();

                string token = string.Empty;
                // The oauthtoken header is sent as an empty string when there is no OAuth token
                // information.
                if (this.OAuthAccessTokenInfo != null && !string.IsNullOrEmpty(this.OAuthAccessTokenInfo.OAuthTokenKey))
                {
                    token = this.OAuthAccessTokenInfo.OAuthTokenKey;
                }

                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(baseAddress);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("tokenkey", this.TokenKey);
                    httpClient.DefaultRequestHeaders.Add("CollectionId", collectionId);
                    httpClient.DefaultRequestHeaders.Add("CollectionName", collectionName);
                    httpClient.DefaultRequestHeaders.Add("ModuleType", moduleType);
                    httpClient.DefaultRequestHeaders.Add("SetServerUri", projUrl);
                    httpClient.DefaultRequestHeaders.Add("SetServerUriId", serverUriId);
                    httpClient.DefaultRequestHeaders.Add("oauthtoken", token);
                    // The team GUID is sent under both the connectedteamfolder and
                    // connectedteamguid headers.
                    httpClient.DefaultRequestHeaders.Add("connectedteamfolder", TeamGUID);
                    httpClient.DefaultRequestHeaders.Add("connectedteamguid", TeamGUID);
                    httpClient.Timeout = new TimeSpan(0, 10, 0);

                    // The module is serialized to a JSON string, and PostAsJsonAsync then
                    // serializes that string again. The body is therefore a JSON string literal
                    // that holds the module JSON, the same double encoding the service uses for
                    // its replies.
                    var colSettingsJson = Newtonsoft.Json.JsonConvert.SerializeObject(moduleSettings);
                    HttpResponseMessage response = httpClient.PostAsJsonAsync(baseAddress + "/Services/AdminPanelService.svc/UpdateCollectionSettings", colSettingsJson).Result;
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // The boolean from the service goes into the Error field. A true reply
                        // sets the saved message and Success status. A false reply keeps the
                        // generic status and an empty message.
                        hasError = response.Content.ReadAsAsync<bool>().Result;

                        if (hasError)
                        {
                            messageToShow = "Admin settings saved sucessfully.";
                            statusCode = WAStatusCode.Success;
                        }
                    }
                    else
                    {
                        this.mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        isExceptionOccurred = true;
                        // With no exception details in the body, EnsureSuccessStatusCode throws
                        // into the catch below. Otherwise the service's own status and message are
                        // used. The details are kept in mLastExceptionDetails on the controller.
                        if (this.mLastExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            messageToShow = ExceptionHelper.ReportException(this.mLastExceptionDetails);
                            statusCode = (WAStatusCode)this.mLastExceptionDetails.Status;
                            DebugLogger.LogError(this.mLastExceptionDetails.Details);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                statusCode = WAStatusCode.UnhandledExceptionGeneric;
                messageToShow = ex.Message;
                isExceptionOccurred = true;
                DebugLogger.LogError(ex);
            }

            JsonResult result = Json(new
            {
                Error = hasError,
                ExceptionOccurred = isExceptionOccurred,
                Message = messageToShow,
                Status = statusCode.ToString(),
            }, JsonRequestBehavior.AllowGet);
            result.MaxJsonLength = int.MaxValue;

            DebugLogger.LogDebug("BaseController.SaveModuleSettingsToService(): End");
            return result;
        }


        /// <summary>
        /// Method to update the copy params
        /// </summary>
        /// <param name="copyParams">Copy parameter</param>
        public void UpdateCopyParameters(CopyParam copyParams)
        {
            // Prepares copyParams in place for a baseline copy and returns nothing. Callers read
            // the filled fields afterwards. Source fields come from the controller's current
            // project and team, and a telemetry event is tracked first.
            MvcApplication.AppInsights.TrackEvent(
               "Copy Baseline",
               new Dictionary<string, string>
               {
                    { "Module", "Baselining" },
               });

            // Update the source information
            copyParams.SourceProjectName = this.ProjectName;
            copyParams.SourceProjectRootFolder = this.ProjectRootFolder;
            copyParams.SourceTeamName = this.TeamName;
            copyParams.SourceTeamGuid = this.TeamGUID;
            copyParams.SourceProjectUri = this.ProjectUri;

            // Update the target information
            copyParams.TargetProjectRootFolder = copyParams.TargetProjectName; // Project name is being sent as root folder name in case of baseline service

            // Check whether the prefix and post fix are null
            if (string.IsNullOrEmpty(copyParams.PrefixTitle))
            {
                // Empty or null title affixes are normalized to empty strings.
                copyParams.PrefixTitle = string.Empty;
            }

            if (string.IsNullOrEmpty(copyParams.PostfixTitle))
            {
                copyParams.PostfixTitle = string.Empty;
            }

            if (copyParams.sourceBaseline == null)
            {
                Baseline dest = UIUtility.GetCopyWorkItemComponent(copyParams.ComponentName, this.ControllerContext).BeforeCopyWorkItem();
                copyParams.sourceBaseline = dest;
            }

            // OpenBaseline complete hyperlink
            string hyperlink = string.Empty;

            // When the Vso configuration state is set, the baseline link is built from the
            // complete URL alone. Otherwise it is built from the target server, collection,
            // project and team.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso))
            {
                hyperlink = this.GetBaselineUrlHyperLink(copyParams.completeUrlForVSO, null, null, null, null);
            }
            else
            {
                hyperlink = this.GetBaselineUrlHyperLink(null, copyParams.TargetServerUri, copyParams.TargetServerUriCollectionName, copyParams.TargetProjectName, copyParams.TargetTeamGuid);
            }

            // Constant value
            // Linked Item type to copy should be always Related link type
            string linkedItemTypeToCopy = "Related";

            bool isCreateLink = copyParams.ShouldCreateLinkWithSrcItem;

            bool shouldCopyAttachment = copyParams.ShouldCopyAttachment;

            bool shouldCopyLinkedItem = copyParams.ShouldCopyLinkedItem;

            string prefixTitle = string.Empty;
            string postFixTitle = string.Empty;

            // Set first one for copy
            prefixTitle = string.IsNullOrEmpty(copyParams.PrefixTitle) ? string.Empty : copyParams.PrefixTitle;
            postFixTitle = string.IsNullOrEmpty(copyParams.PostfixTitle) ? string.Empty : copyParams.PostfixTitle;
            // The target TFS token is looked up from the target server URI and stored at the end
            // as TargetAccessTokenKey.
            string targetTfsToken = this.GetTargetTfsToken(copyParams.TargetServerUri);

            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.SetServerProto))
            {
                var splitUrl = copyParams.TargetProjectUri;
                if (splitUrl.EndsWith("/"))
                {
                    splitUrl = splitUrl.Remove(splitUrl.Length - 1);
                }

                int indexSlash = splitUrl.LastIndexOf("/", StringComparison.CurrentCulture);
                splitUrl = splitUrl.Substring(indexSlash + 1);
                copyParams.TargetProjectUri = "{" + splitUrl + "}";
            }
            copyParams.LinkComments = string.Empty;
            copyParams.LinkedItemTypeToCopy = linkedItemTypeToCopy;
            copyParams.PostfixTitle = postFixTitle;
            copyParams.PrefixTitle = prefixTitle;
            copyParams.ShouldCopyAttachment = shouldCopyAttachment;
            copyParams.ShouldCopyLinkedItem = shouldCopyLinkedItem;
            copyParams.ShouldCreateLinkWithSrcItem = isCreateLink;
            copyParams.ShouldOpenTargetTeamProject = copyParams.ShouldOpenTargetTeamProject;
            copyParams.SourceLabel = copyParams.OpennedBaselineRelativeServerPath;
            copyParams.TargetProjectSrcFolder = copyParams.TargetProjectName;
            copyParams.OpennedBaselineLabel = copyParams.OpennedBaselineRelativeServerPath;
            // The relative server path is cleared and restored only when source and target share
            // the same server, collection, project and team GUID. That is, only when the copy
            // stays in the same location. The comparisons are culture-sensitive and
            // case-sensitive.
            copyParams.sourceBaseline.RelServerPath = null;

            if (string.Compare(copyParams.SourceServerUrl, copyParams.TargetServerUri, StringComparison.CurrentCulture) == 0 &&
                string.Compare(copyParams.SourceCollectionName, copyParams.TargetCollectionName, StringComparison.CurrentCulture) == 0 &&
                string.Compare(copyParams.SourceProjectName, copyParams.TargetProjectName, StringComparison.CurrentCulture) == 0 &&
                string.Compare(copyParams.SourceTeamGuid, copyParams.TargetTeamGuid, StringComparison.CurrentCulture) == 0)
            {
                copyParams.sourceBaseline.RelServerPath = copyParams.OpennedBaselineRelativeServerPath;
            }

            var copyParamsClone = copyParams.Clone() as CopyParam;
            // copying project team GUID in project team name
            if (copyParamsClone != null)
            {
                copyParamsClone.TargetTeamName = copyParams.TargetTeamGuid;
            }
            copyParamsClone.StrSelectedWIs = CommonUtility.Serialize<Dictionary<string, string>>(copyParamsClone.SelectedWIs);

            // The hyperlink is URL-encoded before it is stored, so consumers must decode it.
            copyParams.BaselineHyperlink = HttpUtility.UrlEncode(hyperlink);
            copyParams.AccessTokenKey = this.TokenKey;
            copyParams.TargetAccessTokenKey = targetTfsToken;
            copyParams.AddHyperlinkInWorkItems = copyParams.AddHyperlinkInWorkItems;
        }

        /// <summary>
        /// Copy selected requirements to target
        /// </summary>
        /// <param name="copyBaselineResult">copy result</param>
        /// <returns>new baseline created status</returns>        
        public JsonResult UpdateCopiedBaseline(CopyBaselineResult copyBaselineResult)
        {
            // Turns the copy result into JSON. When the service created no baseline, a placeholder
            // Baseline carries the log and flags. WorkItemsCreated is set only when baseline
            // creation was not requested and the parent work item is valid.
            Baseline copyResult = copyBaselineResult.CreatedBaseline;
            
            if (copyResult == null)
            {
                copyResult = new Baseline();
                copyResult.Log = copyBaselineResult.CopyResultSumary;
                copyResult.IsBaselineNameExists = copyBaselineResult.IsBaselineNameExists;
                copyResult.SecondaryProjectGuid = copyBaselineResult.SecondaryProjectGuid;
                copyResult.InvalidParentWorkItem = copyBaselineResult.InvalidParentWorkItem;
                // The copy log is written at error level whether or not a baseline was created.
                DebugLogger.LogError(copyBaselineResult.Log);
                if (!copyBaselineResult.CopyParam.ShouldCreateBaseline && !copyBaselineResult.InvalidParentWorkItem)
                {
                    copyResult.WorkItemsCreated = true;
                }
            }
            else
            {
                copyResult.Log = copyBaselineResult.CopyResultSumary;
                copyResult.IsBaselineNameExists = copyBaselineResult.IsBaselineNameExists;
                copyResult.SecondaryProjectGuid = copyBaselineResult.SecondaryProjectGuid;
                DebugLogger.LogError(copyBaselineResult.Log);
                // A non-null CreatedBaseline counts as created, so only the else branch reaches
                // the success path below.
                copyResult.Created = true;
            }

            // For an uncreated baseline there are three outcomes. Exception details report either
            // a duplicate label or a generic error. Work items copied without a baseline report
            // success. Anything else reports failure along with the name-exists, secondary-project
            // and invalid-parent flags.
            if (!copyResult.Created)
            {
                if (copyResult.ExceptionDetails != null)
                {
                    // The numeric status is cast to WAStatusCode, and only
                    // BaselineLabelAlreadyExist gets the label-specific message.
                    WAStatusCode responseCode = (WAStatusCode)copyResult.ExceptionDetails.Status;
                    DebugLogger.LogDebug("BaselineController.CopyBaselineService(): End");
                    return Json(new
                    {
                        success = false,
                        Log = string.IsNullOrEmpty(copyResult.Log) ? string.Empty : copyResult.Log,
                        result = responseCode == WAStatusCode.BaselineLabelAlreadyExist ? string.Format("Baseline with label \"{0}\" already exist.", copyBaselineResult.CopyParam.BaseLineComment) : "Some error occured in creating baseline."
                    }, JsonRequestBehavior.AllowGet);
                }
                else if (!copyBaselineResult.CopyParam.ShouldCreateBaseline && copyResult.WorkItemsCreated)
                {
                    DebugLogger.LogDebug("BaselineController.CopyBaselineService(): End");
                    // With work items copied but no baseline, a non-empty log turns the result
                    // into "Some error occurred." while success stays true. An empty log gives
                    // "None".
                    if (!String.IsNullOrEmpty(copyResult.Log)) {
                        return Json(new
                        {
                            success = true,
                            result = "Some error occurred.",
                            Log = string.IsNullOrEmpty(copyResult.Log) ? string.Empty : copyResult.Log
                        }, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        return Json(new
                        {
                            success = true,
                            result = "None",
                            Log = string.IsNullOrEmpty(copyResult.Log) ? string.Empty : copyResult.Log
                        }, JsonRequestBehavior.AllowGet);
                    }
                }
                else
                {
                    DebugLogger.LogDebug("BaselineController.CopyBaselineService(): End");
                    return Json(new
                    {
                        success = false,
                        Log = string.IsNullOrEmpty(copyResult.Log) ? string.Empty : copyResult.Log,
                        result = "Some error occured in creating baseline.",
                        isBaselineNameExists = copyResult.IsBaselineNameExists,
                        secondaryProjectGuid = copyResult.SecondaryProjectGuid,
                        isParentWorkItemInvalid = copyResult.InvalidParentWorkItem
                    }, JsonRequestBehavior.AllowGet);
                }
            }

            // make intance of baselinecontroller
            RequirementToolKit.Controllers.BaselineController baselineController = new RequirementToolKit.Controllers.BaselineController();
            // The new BaselineController gets this controller's context, so it works on the same
            // request.
            baselineController.ControllerContext = this.ControllerContext;

            // parse baselinecreated string
            string tmp;
            DateTime val;
            // CreatedDate is parsed with the invariant culture. On success it is returned as a
            // short date in the current culture. Otherwise the raw string is passed through
            // unchanged.
            bool isValidDate = DateTime.TryParse(copyResult.Properties.CreatedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out val);
            if (isValidDate)
            {
                tmp = val.ToShortDateString();
            }
            else
            {
                tmp = copyResult.Properties.CreatedDate;
            }

            DebugLogger.LogDebug("Baseline creation time parsed " + isValidDate.ToString() + ": string value: " + copyResult.Properties.CreatedDate);
            // On a failed parse, val holds DateTime.MinValue, which is what gets logged.
            DebugLogger.LogDebug("Baseline creation time parsed: " + isValidDate.ToString() + ": " + val.ToString(CultureInfo.CurrentCulture));

            // Create the source control item object
            ScItem scitem = new ScFileItem
            {
                Name = copyResult.BaselineLabel,
                id = copyResult.SourceControlFileItem.RelServerPath,
                FileType = ModuleType.BaselineSettings.ToString(),
                RelServerPath = copyResult.SourceControlFileItem.RelServerPath,
                imageUrl = "../Content/Icons/baselining.ico",
                hasChildren = false,
                text = copyResult.BaselineLabel,
                IsFolder = false,
                CreatedBy = copyResult.SourceControlFileItem.CreatedBy,
                CreatedDate = copyResult.SourceControlFileItem.CreatedDate
            };

            // The same item is returned to the client and inserted into the baseline list, so both
            // refer to one object.
            ScItem acheivedBaseline = scitem;


            string tfsUrl = string.Empty;
            // Baselines are keyed by server URL alone under the Vso state and by server URL plus
            // "/" plus collection name otherwise. That key must match the one under which
            // AllBaselines was filled.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso))
            {
                tfsUrl = this.TfsServerURL;
            }
            else
            {
                // complete tfs url
                tfsUrl = this.TfsServerURL + "/" + this.ProjectCollectionName;
            }

            // Project server uri -> Dictionary<string, ScItemCollection>
            if (!string.IsNullOrEmpty(tfsUrl) && baselineController.AllBaselines != null && baselineController.AllBaselines.ContainsKey(tfsUrl))
            {
                // Project team uri - > ScItemCollection
                Dictionary<string, ScItemCollection> projectBaselines = baselineController.AllBaselines[tfsUrl];

                string uri = string.Empty;
                // Project URI plus team name identifies a list. When the target differs from the
                // current project and team, the new item goes to the front of the target's list.
                // When they match, it is added through AddScitemInSession with the baseline's
                // relative path. In both cases nothing happens if the key is absent.
                if ((this.ProjectUri + (string.IsNullOrEmpty(this.TeamName) ? string.Empty : this.TeamName)) != (copyBaselineResult.CopyParam.TargetProjectUri + (string.IsNullOrEmpty(copyBaselineResult.CopyParam.TargetTeamName) ? string.Empty : copyBaselineResult.CopyParam.TargetTeamName)))
                {
                    uri = copyBaselineResult.CopyParam.TargetProjectUri + (string.IsNullOrEmpty(copyBaselineResult.CopyParam.TargetTeamName) ? string.Empty : copyBaselineResult.CopyParam.TargetTeamName);
                    if (projectBaselines.ContainsKey(uri))
                    {
                        // Insert the copied element at 0th index
                        projectBaselines[uri].Insert(0, acheivedBaseline);
                    }
                }
                else
                {
                    uri = this.ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName);
                    if (projectBaselines.ContainsKey(uri))
                    {
                        baselineController.AddScitemInSession(acheivedBaseline, copyResult.RelServerPath);
                    }
                }
            }
            DebugLogger.LogDebug("BaselineController.CopyBaselineService(): End");
            
            // CountWorkItems is 0 when WorkItemInfos is null.
            return Json(new
            {
                success = true,
                createdTime = tmp,
                createdBy = copyResult.Properties.CreatedBy,
                Log = string.IsNullOrEmpty(copyResult.Log) ? string.Empty : copyResult.Log,
                CountWorkItems = copyResult.WorkItemInfos == null ? 0 : copyResult.WorkItemInfos.Count,
                baseline = acheivedBaseline
            }, JsonRequestBehavior.AllowGet);
        }

        internal string GetUserAuthenticationBlockingDurationFromSettings()
        {
            // Returns the configured blocking duration as text, or "2" when settings, user
            // settings or review settings are missing, or when the review settings are not a
            // ReviewManagementSettings. Each call makes a full service request.
            string userAuthenticationBlockingDuration = "2";
            var collectionSettings = GetCollectionSettingsFromService(this.ProjectCollectionName, this.ProjectCollectionId);
            if (collectionSettings != null)
            {
                if (collectionSettings.UserSettings != null)
                {
                    if (collectionSettings.UserSettings.ReviewManagementSettings != null)
                    {
                        var reviewSettings = collectionSettings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                        if (reviewSettings != null)
                        {
                            if (reviewSettings.UserBlockingDurationConfiguration != null && reviewSettings.UserBlockingDurationConfiguration.ConfigField != null)
                            {
                                // Find returns null when no field is named UserBlockingDuration.
                                // Reading Value then throws out of this method, so that field must
                                // exist whenever the configuration list does.
                                userAuthenticationBlockingDuration = reviewSettings.UserBlockingDurationConfiguration.ConfigField.Find(x => x.Name == "UserBlockingDuration").Value;
                            }
                        }
                    }
                }
            }

            return userAuthenticationBlockingDuration;
        }

        public JsonResult IsMrUserBlocked()
        {
            // A null user is reported as not blocked.
            var mrUser = this.MrUserInfo;
            bool isMrUserBlocked = false;
            if (mrUser != null)
            {
                // The user stays blocked while the minutes since BlockingDateTime are at most
                // BlockingDuration. For example, 90 minutes elapsed with a duration of 120 gives
                // true, and 130 gives false. BlockingDateTime is compared with UtcNow, so it must
                // be in UTC.
                isMrUserBlocked = DateTime.UtcNow.Subtract(mrUser.BlockingDateTime).TotalMinutes <= mrUser.BlockingDuration;
            }

            return Json(new
            {
                IsMrUserBlocked = isMrUserBlocked
            }, JsonRequestBehavior.AllowGet);
        }
    }
}
