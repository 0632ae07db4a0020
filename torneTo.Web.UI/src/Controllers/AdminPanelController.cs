/*
 * Serves the admin panel of the web UI. Index builds the page shell from request headers, TempData
 * and license data. Separate actions render each settings tab as a partial view and store the
 * current tab string in SelectedAdminPanelTab, which Index later hands to the view. Save actions
 * read the collection's settings JSON from the Redis cache by collection id, overwrite chosen
 * sections with the posted ConfigField lists and pass the module to SaveModuleSettingsToService.
 * The other actions call AdminPanelService endpoints under the configured ServiceAddress with
 * HttpClient, waiting on each task's Result, and most answer with a JSON envelope of result,
 * isError, errorMessage and code.
 */
namespace torneTo.Web.UI.Controllers
{
    using torneTo.Web.Common;
    using torneTo.Web.Common.Entities.Audit;
    using torneTo.Web.Common.Entities.DateTime;
    using torneTo.Web.UI.Models;
    using torneTo.Web.UI.Helpers;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web;
    using System.Web.Mvc;

    /// <summary>
    /// This class is controller for Admin Panel page
    /// </summary>
    public class AdminPanelController : BaseController
    {
        /// <summary>
        /// Four of these ids (general, services, synchronization and Copilot) are compared with
        /// selectedTabId in SetSelectedTabInAdminPanel and mapped to the tab string of the same
        /// section; the version package id is not compared there.
        /// </summary>
        private const string CONST_GENERAL_DIV_ID = "ig-admin-general-container";
        private const string CONST_SERVICES_DIV_ID = "ig-admin-services-container";
        private const string CONST_COPILOT_DIV_ID = "ig-admin-cp-container";
        private const string CONST_SYNCHRONIZATION_DIV_ID = "ig-admin-synchronization-container";
        private const string CONST_VERSIONPKG_DIV_ID = "ig-admin-version-maincontainer";
        /// <summary>
        /// Each tab string packs the tab's settings into pipe-separated fields, with an empty field
        /// showing as "||". The controller and action pair inside, such as
        /// AdminPanel|GeneralAdminSettings, names the action that stores the string, and the
        /// container id matches the div constant of that section. The strings are stored whole and
        /// reach the view only through Index as ViewBag.SelectedTab, so any change to the field
        /// order must stay in step with the code that reads that value.
        /// </summary>
        private const string CONST_ADMIN_GENERAL_TAB = "General||AdminPanel|GeneralAdminSettings||ig-admin-general-container||true|true||true";
        private const string CONST_ADMIN_SERVICES_TAB = "Services||AdminPanel|ServicesAdminSettings||ig-admin-services-container|torneTo.Web.MRAgent.EmailServices|true|true|/MR-Agent/|true";
        private const string CONST_ADMIN_COPILOT_TAB = "Copilot4DevOps||AdminPanel|CopilotAdminSettings||ig-admin-cp-container|torneTo.Web.MRAgent.EmailServices|true|true|vs-extension-settings-page.html|true";
        private const string CONST_ADMIN_SYNCHRONIZATION_TAB = "Synchronization||AdminPanel|SynchronizationAdminSettings|true|ig-admin-synchronization-container||true|true||true";
        private const string CONST_SYS_DEFINED_PROP_REDIS_KEY = "Sys_Defined_Props_Json_Redis_Key";
        private const string CONST_ADMIN_VERSIONPKG_TAB = "Version Package||AdminPanel|VersionPackageAdminSettings||ig-admin-variant-container||true|true||true";
        /// <summary>
        /// When a posted email field named by CONST_PASSWORD carries exactly this text,
        /// SaveGeneralSettings puts the password already held in the cached settings in its place,
        /// so this text is not saved over the stored password.
        /// </summary>
        private const string CONST_SECURE_PASSWORD = "YOUR PASSWORD IS SECURE";
        private const string CONST_PASSWORD = "Password";        

        /// <summary>
        /// This method gets guid from http request header
        /// and embeds in html
        /// </summary>
        /// <returns>Generates Index page</returns>
        public ActionResult Index(string guid, bool isLicensedUser = true)
        {
            DebugLogger.LogStart("AdminPanelController", "Index");
            string tfsCollectionName = "";
            string tfsServerName = "";
            bool? isAdmin = false;
            // A guid passed to the action is written into the request headers under UI_GUID,
            // replacing any value already there, so the header fallback below and any later code
            // reading UI_GUID from the headers see it. A null or empty guid leaves the headers as
            // they were.
            if (!string.IsNullOrEmpty(guid))
            {
                if (Request.Headers.AllKeys.Contains(UI_GUID))
                {
                    Request.Headers[UI_GUID] = guid;
                }
                else
                {
                    Request.Headers.Add(UI_GUID, guid);
                }
            }
            // Peek reads Guid without marking it for removal and Keep retains it as well, so it is
            // still there on the next request. TempData takes precedence over the header; with
            // neither, the view gets an empty string.
            if (TempData.Peek("Guid") != null)
            {
                ViewBag.UiGuid = TempData.Peek("Guid").ToString();
                TempData.Keep("Guid");
            }
            else
            {
                ViewBag.UiGuid = Request.Headers.AllKeys.Contains(UI_GUID) ? Request.Headers[UI_GUID] : string.Empty;
            }

            //Retrieve the team foundation server and account information
            if (TempData["TfsServer"] != null)
            {
                // tfsServerName must be set before the collection block, because it is passed to
                // GetServerCompatibleCollectionName there; without a TfsServer entry that call
                // receives an empty server name.
                tfsServerName = TempData["TfsServer"].ToString();
                ViewBag.TfsServer = tfsServerName;
            }
            if (TempData["TfsCollectionName"] != null)
            {
                tfsCollectionName = TempData["TfsCollectionName"].ToString();
                // The display name has %20 turned into spaces, e.g. "Default%20Collection" becomes
                // "Default Collection" for ViewBag, while the admin check below uses the value
                // returned by GetServerCompatibleCollectionName.
                tfsCollectionName = tfsCollectionName.Replace("%20", " ");
                ViewBag.TfsCollectionName = tfsCollectionName;
                tfsCollectionName = VstsHandler.GetServerCompatibleCollectionName(tfsServerName, tfsCollectionName);
            }

            //Fetch Admin User properties
            if (isLicensedUser && tfsCollectionName != null)
            {
                var identityAccessTokenKey = string.Empty;

                // GetValues returns null when the header is absent. Only the first
                // localVsoAccessToken value is used, and without one the admin check gets an empty
                // key.
                string[] vsoAccessTokenHeader = Request.Headers.GetValues("localVsoAccessToken");
                if (vsoAccessTokenHeader != null && vsoAccessTokenHeader.Length > 0)
                {
                    identityAccessTokenKey = vsoAccessTokenHeader[0];
                }
                // Result waits for IsAdminUser's task. A null answer is handled as a failure: the
                // stored exception details are reported, the returned log path goes to
                // ViewBag.Error, and the user is treated as a non-admin.
                isAdmin = IsAdminUser(tfsCollectionName, identityAccessTokenKey).Result;

                if (!isAdmin.HasValue)
                {
                    string errorLogFilePath = ExceptionHelper.ReportException(mLastExceptionDetails);
                    ViewBag.Error = errorLogFilePath;
                    isAdmin = false;
                }
            }

            ViewBag.IsAdmin = isAdmin;
            if (TempData["TfsCollectionId"] != null)
            {
                ViewBag.TfsCollectionId = TempData["TfsCollectionId"].ToString();
            }

            if (string.IsNullOrEmpty(UserName))
            {
                // Without a user name the header shows the localized welcome and user labels
                // joined by one space.
                ViewBag.CurrentUserName = Resources.Common.LabelWelcome + " " + Resources.Common.LabelUser;
            }
            else
            {
                ViewBag.CurrentUserName = UserName;
            }

            ViewBag.DomainName = UserDomain;

            ViewBag.GeneralDivId = CONST_GENERAL_DIV_ID;
            // Defaults are set first so the view always finds both values. Any license whose
            // LicenseType is not 0 counts as activated and exposes its feature list; a missing
            // license or type 0 leaves an empty list.
            ViewBag.IsLicenseActivated = false;
            ViewBag.AllowedFeatures = new List<string>();
            if (LicenseInformation != null && LicenseInformation.LicenseType != 0)
            {
                ViewBag.IsLicenseActivated = true;
                ViewBag.AllowedFeatures = LicenseInformation.AllowedFeatures;
            }
            // Holds whatever tab string a tab action or SetSelectedTabInAdminPanel stored last;
            // Index reads it but never changes it.
            ViewBag.SelectedTab = SelectedAdminPanelTab;

            // The raw setting text is passed on unparsed, or null when the key is missing.
            ViewBag.AllowAuditReport = ConfigurationManager.AppSettings["Admin.AllowAuditReport"];

            DebugLogger.LogEnd("AdminPanelController", "Index");
            return View();
        }

        /// <summary>
        /// Method to update audit trail
        /// </summary>
        /// <param name="auditTrail"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<bool> UpdateAuditTrail(AuditTrail auditTrail)
        {
            DebugLogger.LogStart("AdminPanelController", "UpdateAuditTrail");

            // The method contains no await, so all its work runs synchronously and the task it
            // returns is already complete. status stays false unless the service answers with
            // true.
            bool status = false;
            string serviceUrl = ConfigurationManager.AppSettings["ServiceAddress"];

            using (HttpClient client = new HttpClient())
            {
                JsonSerializerSettings sett = new JsonSerializerSettings();
                // MicrosoftDateFormat writes dates as \/Date(milliseconds)\/ strings, the form
                // read by WCF JSON endpoints. Only AuditTrailInfoList is serialized as the body,
                // not the whole AuditTrail.
                sett.DateFormatHandling = DateFormatHandling.MicrosoftDateFormat;

                HttpContent content = new StringContent(JsonConvert.SerializeObject(auditTrail.AuditTrailInfoList, sett), Encoding.UTF8, "application/json");

                // The collection id is sent twice, as a collectionId header and in the query
                // string of the URL below.
                client.DefaultRequestHeaders.Add("collectionId", auditTrail.CollectionId.ToString());

                HttpResponseMessage response = null;
                response = client.PostAsync(serviceUrl + "/Services/AdminPanelService.svc/UpdateAuditTrail?collectionId="+auditTrail.CollectionId.ToString(), content).Result; // Blocking call!
                // EnsureSuccessStatusCode throws HttpRequestException for any non-2xx status, and
                // this method has no catch, so a failed call reaches the caller as an exception
                // rather than as a false result.
                response.EnsureSuccessStatusCode();
                if (response.IsSuccessStatusCode)
                {
                    status = response.Content.ReadAsAsync<bool>().Result;
                }
                else
                {
                    mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                    if (mLastExceptionDetails == null)
                    {
                        response.EnsureSuccessStatusCode();
                    }
                    else
                    {
                        DebugLogger.LogError(mLastExceptionDetails.Details);
                    }
                }
            }
            DebugLogger.LogEnd("AdminPanelController", "UpdateAuditTrail");
            return status;
        }

        /// <summary>
        /// Method to download the audit report
        /// </summary>
        /// <param name="collectionId">CollectionGUID</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<FileResult> DownloadAuditReport(string collectionId, string collectionUrl,string projAdmin, string collectionName, string createdDate)
        {
            DebugLogger.LogStart("AdminPanelController", "DownloadAuditReport");

            // ex gathers the failure to rethrow; the method always ends in a throw unless a
            // workbook is returned from inside the try.
            Exception ex = null;
            try
            {
                AuditTrail auditTrail = new AuditTrail();
                string serviceUrl = ConfigurationManager.AppSettings["ServiceAddress"];

                using (HttpClient client = new HttpClient())
                {
                    // The offset is computed from the collection's UTC setting and passed to
                    // FetchAuditTrail in the query string.
                    float timeZoneOffset = GetTimeZoneOffsetByUtcSetting(collectionId, collectionName);

                    // Collection id and name go as headers; the GET carries no body.
                    client.DefaultRequestHeaders.Add("collectionId", collectionId);
                    client.DefaultRequestHeaders.Add("collectionName", collectionName);

                    HttpResponseMessage response = null;
                    response = client.GetAsync(serviceUrl + "/Services/AdminPanelService.svc/FetchAuditTrail?timeZoneOffset=" + timeZoneOffset).Result; // Blocking call!
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        auditTrail = response.Content.ReadAsAsync<AuditTrail>().Result;
                        // A file comes back only when the trail has at least one entry. A null
                        // trail, a null list or an empty list falls through to the final throw
                        // with the message "No audit trail data available."
                        if (auditTrail != null && auditTrail.AuditTrailInfoList != null && auditTrail.AuditTrailInfoList.Count > 0)
                        {
                            // The export combines the posted collection URL, project admin and
                            // created date with the fetched entries, and is sent as a download
                            // named Audit Log.xlsx.
                            var auditReport = UIUtility.ExportAuditTrailToExcel(collectionUrl, projAdmin, auditTrail, createdDate);
                            return File(auditReport, "application/octet-stream", "Audit Log.xlsx");
                        }
                    }
                    else
                    {
                        mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                // Every exception is replaced by a new Exception holding only a message: the
                // stored service details when mLastExceptionDetails is set, otherwise the caught
                // message, which is logged as well.
                if (mLastExceptionDetails != null)
                {
                    ex = new Exception(mLastExceptionDetails.Details);
                }
                else
                {
                    ex = new Exception(e.Message);
                    DebugLogger.LogError(e);
                }
            }

            DebugLogger.LogEnd("AdminPanelController", "DownloadAuditReport");
            // Reached after a caught failure or when there was nothing to export; ex is null only
            // in the second case.
            throw ex ?? new Exception("No audit trail data available.");
        }

        /// <summary>
        /// This method builds General admin panel settings section
        /// </summary>
        /// <returns>Returns partial view</returns>
        public ActionResult GeneralAdminSettings()
        {
            DebugLogger.LogDebug("AdminPanelController.GeneralAdminSettings(): Start");
            var isVsConfigurationState = CommonUtility.HasConfigurationState(ConfigurationStateFields.VstsExtension);
            // Stores the General tab string before rendering, so a later Index call passes it to
            // the view as the selected tab.
            SelectedAdminPanelTab = CONST_ADMIN_GENERAL_TAB;
            ViewBag.IsVsts = VstsHandler.IsVstsConnected(TfsServerURL);
            // The git credential section is shown only when the VstsExtension configuration state
            // is absent.
            if (!isVsConfigurationState)
            {
                ViewBag.showGitCredentialSection = true;
            }
            else
            {
                ViewBag.showGitCredentialSection = false;
            }
            var isCopilotExistInLicense = false;
            var isCopilotPlus = false;

            // The Lite and Plus flags are checked separately by exact, case-sensitive equality, so
            // a license can report Plus without Lite. Without a license or a feature list both
            // stay false.
            if (LicenseInformation != null)
            {
                if (LicenseInformation?.AllowedFeatures != null)
                {
                    // Checking whether "Copilot4DevOps" license is included in any of the available licenses.
                    isCopilotExistInLicense = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsLite"));

                    // Checking whether "Copilot4DevOpsPlus" license is included in any of the available licenses.
                    isCopilotPlus = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsPlus"));
                }
            }

            // Setting the "isCopilotExistInLicense" and "isCopilotPlus" values to the ViewBag, which passes these values to UI, if "Copilot4DevOps" license or "Copilot4DevOpsPlus" license is included in licenses.
            ViewBag.isCopilotExistInLicense = isCopilotExistInLicense;
            ViewBag.isCopilotPlus = isCopilotPlus;
            DebugLogger.LogDebug("AdminPanelController.GeneralAdminSettings(): End");
            // An Application Insights event is tracked on every render of this tab.
            MvcApplication.AppInsights.TrackEvent("Admin Panel General Settings", new Dictionary<string, string> { { "Module", "AdminPanel" } });
            return PartialView("GeneralAdminSettings");
        }

        /// <summary>
        /// This method sets selected tab
        /// </summary>
        /// <param name="selectedTabId">selected tab Id</param>
        public void SetSelectedTabInAdminPanel(string selectedTabId)
        {
            DebugLogger.LogDebug("AdminPanelController.SetSelectedTabInAdminPanel() :: Start");
            // Comparisons use the current culture. A null id, or one matching none of the four div
            // constants, the version package id included, leaves SelectedAdminPanelTab unchanged.
            if (String.Compare(selectedTabId, CONST_GENERAL_DIV_ID, StringComparison.CurrentCulture) == 0)
            {
                SelectedAdminPanelTab = CONST_ADMIN_GENERAL_TAB;
            }
            else if (String.Compare(selectedTabId, CONST_SERVICES_DIV_ID, StringComparison.CurrentCulture) == 0)
            {
                SelectedAdminPanelTab = CONST_ADMIN_SERVICES_TAB;
            }
            else if (String.Compare(selectedTabId, CONST_SYNCHRONIZATION_DIV_ID, StringComparison.CurrentCulture) == 0)
            {
                SelectedAdminPanelTab = CONST_ADMIN_SYNCHRONIZATION_TAB;
            }
            else if (String.Compare(selectedTabId, CONST_COPILOT_DIV_ID, StringComparison.CurrentCulture) == 0)
            {
                SelectedAdminPanelTab = CONST_ADMIN_COPILOT_TAB;
            }

            DebugLogger.LogDebug("AdminPanelController.SetSelectedTabInAdminPanel() :: End");
        }

        /// <summary>
        /// This method saves admin panel general settings
        /// </summary>
        ///  <param name="projRepoSettings">Project Repository Settings</param>
        /// <param name="emailSettings">Email Configuration Settings</param>
        /// <param name="autoSaveSettings">Auto Save Settings</param>
        /// <param name="permissionSettings">Permission Settings</param>
        /// <param name="configureParamsSettings">Configuration Parameters Settings</param>
        /// <param name="wiFieldsForCompareSettings">Workitem Fields For Compare Settings</param>
        /// <param name="sourceControlCredentialSettings">Workitem Fields For Compare Settings</param>
        /// <param name="collectionName">TFS Collection Name</param>
        /// <returns>Returns result status</returns>
        public JsonResult SaveGeneralSettings(List<ConfigField> projRepoSettings,
            List<ConfigField> emailSettings, List<ConfigField> autoSaveSettings,
            List<ConfigField> permissionSettings, List<ConfigField> configureParamsSettings,
            List<ConfigField> wiFieldsForCompareSettings, List<ConfigField> scCredentialSettings,
            List<ConfigField> workItemConfigurationsSettings,
            List<ConfigField> compareLinksConfiguration,
            string collectionName, string collectionId,
            List<ConfigField> linkToSourceRelation,
            List<ConfigField> readOnlyFieldsSettings,
            List<ConfigField> datePatternSettings,
            List<ConfigField> timePatternSettings,
            List<ConfigField> dateTimePatternConfig,
            List<ConfigField> tablePropertiesConfigurations,
            List<ConfigField> systemDefinedPropsSettings,
            List<ConfigField> DMSPropsSettings,
            List<ConfigField> CopilotModelSettings    
            )
        {
            DebugLogger.LogDebug("AdminPanelController.SaveGeneralSettings(): Start");

            MvcApplication.AppInsights.TrackEvent("Save Admin Panel General Settings", new Dictionary<string, string> { { "Module", "AdminPanel" } });
            JsonResult jsonResult = null;

            // Everything below runs inside one try, so any exception becomes the failure envelope
            // from SettingsNotSaved instead of leaving the action.
            try
            {
                DebugLogger.LogDebug("collectionName: " + collectionName);
                DebugLogger.LogDebug("collectionId: " + collectionId);

                ModuleType moduleType = torneTo.Web.Common.ModuleType.GeneralSettings;
                // The enum name, not the enum value, is what SaveModuleSettingsToService receives
                // together with the module.
                string moduleTypeStr = moduleType.ToString();
                // Current settings come from the Redis cache keyed by the collection id. With no
                // cached JSON nothing is saved and the client receives the failure envelope.
                string collectionSettingsJson = RedisHelper.LoadFromCache(collectionId);
                if (!string.IsNullOrEmpty(collectionSettingsJson))
                {
                    DebugLogger.LogDebug("collectionSettingsJson length: " + collectionSettingsJson.Length);
                    // Only UserSettings.GeneralSettings is kept from the deserialized collection,
                    // with ModuleConverter supplied to Json.NET. A null UserSettings throws here
                    // and ends in the catch. If the cast below gives null, the section updates are
                    // skipped.
                    Module module = JsonConvert.DeserializeObject<CollectionSettings>(collectionSettingsJson, new ModuleConverter()).UserSettings.GeneralSettings;
                    GeneralSettings generalSettings = module as GeneralSettings;
                    if (generalSettings != null)
                    {
                        // Sections in this group are overwritten only when the cached settings
                        // already have them; a missing section stays missing and its posted list
                        // is dropped. A posted null list replaces an existing field list with
                        // null.
                        if (generalSettings.ProjectRepository != null)
                        {
                            generalSettings.ProjectRepository.ConfigField = projRepoSettings;
                        }

                        if (generalSettings.ConfigureEmailSettings != null)
                        {
                            string pwd = string.Empty;
                            // A null emailSettings keeps the cached email fields as they are,
                            // unlike the sections below, which take a posted null.
                            if (emailSettings != null)
                            {
                                foreach (ConfigField field in emailSettings)
                                {
                                    // Worked case: posted Password is "YOUR PASSWORD IS SECURE"
                                    // and cached Password is "abc", so the posted value becomes
                                    // "abc" before the list replaces the cached one. If the cached
                                    // section has no Password field, the placeholder itself is
                                    // saved. The outer break stops after the first placeholder
                                    // field.
                                    if (field.Name == CONST_PASSWORD && field.Value == CONST_SECURE_PASSWORD)
                                    {
                                        foreach (ConfigField configField in generalSettings.ConfigureEmailSettings.ConfigField)
                                        {
                                            if (configField.Name == CONST_PASSWORD)
                                            {
                                                pwd = configField.Value;
                                                field.Value = pwd;
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                }
                                generalSettings.ConfigureEmailSettings.ConfigField = emailSettings;
                            }
                        }

                        if (generalSettings.AutoSaveSettings != null)
                        {
                            generalSettings.AutoSaveSettings.ConfigField = autoSaveSettings;
                        }

                        if (generalSettings.PermissionsSettings != null)
                        {
                            generalSettings.PermissionsSettings.ConfigField = permissionSettings;
                        }

                        if (generalSettings.ConfigParamsDefaultField != null)
                        {
                            generalSettings.ConfigParamsDefaultField.ConfigField = configureParamsSettings;
                        }

                        if (generalSettings.WiFieldsForCompare != null)
                        {
                            generalSettings.WiFieldsForCompare.ConfigField = wiFieldsForCompareSettings;
                        }

                        // These sections are created when absent, so their posted lists are always
                        // stored, even when they are null.
                        if (generalSettings.WorkItemConfigurations == null)
                        {
                            generalSettings.WorkItemConfigurations = new Feature();
                            generalSettings.WorkItemConfigurations.ConfigField = workItemConfigurationsSettings;
                        }
                        else
                        {
                            generalSettings.WorkItemConfigurations.ConfigField = workItemConfigurationsSettings;
                        }

                        if (generalSettings.WorkitemReadonlyFields == null)
                        {
                            generalSettings.WorkitemReadonlyFields = new Feature();
                            generalSettings.WorkitemReadonlyFields.ConfigField = readOnlyFieldsSettings;
                        }
                        else
                        {
                            generalSettings.WorkitemReadonlyFields.ConfigField = readOnlyFieldsSettings;
                        }

                        if (generalSettings.CompareLinksConfigurations != null)
                        {
                            generalSettings.CompareLinksConfigurations.ConfigField = compareLinksConfiguration;
                        }

                        if (generalSettings.TablePropertiesConfigurations != null)
                        {
                            generalSettings.TablePropertiesConfigurations.ConfigField = tablePropertiesConfigurations;
                        }

                        if (generalSettings.LinkWithSourceWorkItem != null)
                        {
                            generalSettings.LinkWithSourceWorkItem.ConfigField = linkToSourceRelation;
                        }
                        if (generalSettings.DatePattern != null)
                        {
                            generalSettings.DatePattern.ConfigField = datePatternSettings;
                        }
                        if (generalSettings.TimePattern != null)
                        {
                            generalSettings.TimePattern.ConfigField = timePatternSettings;
                        }
                        if (generalSettings.DateTimePatternConfigurations != null)
                        {
                            generalSettings.DateTimePatternConfigurations.ConfigField = dateTimePatternConfig;
                        }
                        if (generalSettings.SystemDefinedPropertiesConfigurations != null)
                        {
                            generalSettings.SystemDefinedPropertiesConfigurations.ConfigField = systemDefinedPropsSettings;
                        }

                        // Source control credentials are rebuilt on every save; nothing from the
                        // cached section survives, and a null posted list leaves the new section
                        // with a null field list.
                        generalSettings.SourceControlCredentials = new Feature();
                        if (scCredentialSettings != null)
                        {
                            foreach (ConfigField field in scCredentialSettings)
                            {
                                // For id, pwd and domain the value is URL-decoded, passed through
                                // SanitizeInput and encoded again, so it stays stored in
                                // URL-encoded form. For example, "a%20b" decodes to "a b" and, if
                                // sanitizing leaves it unchanged, encodes back as "a+b". Other
                                // field names are stored as posted.
                                if (field.Name == "id" || field.Name == "pwd" || field.Name == "domain")
                                {
                                    var decodeValues = System.Web.HttpUtility.UrlDecode(field.Value);
                                    var sanitizedField = SecurityHelper.SanitizeInput(decodeValues);
                                    field.Value = System.Web.HttpUtility.UrlEncode(sanitizedField);
                                }
                            }
                        }
                        
                        generalSettings.SourceControlCredentials.ConfigField = scCredentialSettings;
                    
                        // Created when absent, like the work item sections above, so the posted
                        // Copilot model list is always stored.
                        if (generalSettings.CopilotModelSettings == null)
                        {
                            generalSettings.CopilotModelSettings = new Feature();
                            generalSettings.CopilotModelSettings.ConfigField = CopilotModelSettings;
                        }
                        else
                        {
                            generalSettings.CopilotModelSettings.ConfigField = CopilotModelSettings;
                        }
                    }

                    // Runs whether or not the cast to GeneralSettings succeeded, so the save
                    // request is sent even when no section was updated.
                    jsonResult = SaveModuleSettingsToService(module, moduleTypeStr, collectionName, collectionId);
                }
                else
                {
                    DebugLogger.LogError("AdminPanelController.SaveGeneralSettings(): Collection settings not found in cache.");
                    jsonResult = SettingsNotSaved("Collection settings not found in cache.");
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                jsonResult = SettingsNotSaved(ex.Message);
            }

            DebugLogger.LogDebug("AdminPanelController.SaveGeneralSettings(): End");
            return jsonResult;
        }

        /// <summary>The answer of a settings save that failed, in the shape SaveModuleSettingsToService answers.</summary>
        private JsonResult SettingsNotSaved(string message)
        {
            // Every failure path uses the same flags and the UnhandledExceptionGeneric status
            // name; only Message differs. AllowGet lets the JSON answer a GET request as well.
            return Json(new
            {
                Error = false,
                ExceptionOccurred = true,
                Message = message,
                Status = WAStatusCode.UnhandledExceptionGeneric.ToString(),
            }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// This method gets Datetime pattern values
        /// </summary>
        /// <returns></returns>
        public JsonResult GetDateTimePatternValues()
        {
            DebugLogger.LogDebug("AdminPanelController.GetDateTimePatternValues(): Start");
            //fetch datetime pattern values from constants
            MvcApplication.AppInsights.TrackEvent("Get Date Time Pattern values", new Dictionary<string, string> { { "Module", "AdminPanel" } });
            // The envelope from GetDateTimePatternValuesFromService is returned unchanged; all
            // error handling happens there.
            JsonResult result = GetDateTimePatternValuesFromService();
            DebugLogger.LogDebug("AdminPanelController.GetDateTimePatternValues(): End");
            return result;
        }

        /// <summary>
        /// This method returns the current time in the datatime pattern format
        /// </summary>
        /// <param name="dateTimePattern"></param>
        /// <returns></returns>
        private DateTimePattern GetCurrentDateTimeInPatternsFormat(DateTimePattern dateTimePattern)
        {
            DebugLogger.LogDebug("AdminPanelController.GetCurrentDateTimeInPatternsFormat(): Start");

            // The timestamp setting and the offset are fetched once and shared by every pattern,
            // and a single UtcNow value is used, so every preview shows the same instant.
            bool timeStampShowSetting = GetTimeStampShowSetting();

            // Fetch Time Zone Offset from service
            float timeZoneOffset = GetTimeZoneOffsetByUtcSetting();

            DateTimePattern resultDTPatterns = new DateTimePattern();
            DateTime CurrentDateTimeInGlobal = DateTime.UtcNow;

            // These lists are the service's own objects and are edited in place; the returned
            // DateTimePattern only wraps the same lists and copies no other property.
            List<Pattern> dateTimePatterns = dateTimePattern.DatePatterns;
            List<Pattern> timePatterns = dateTimePattern.TimePatterns;

            //Add current time for each Date Pattern
            for (int index = 0; index < dateTimePatterns.Count; index++)
            {
                // Date patterns take their format from Text. Trim removes every leading and
                // trailing '(' or ')', not just one pair, so "(yyyy-MM-dd)" is formatted as
                // "yyyy-MM-dd". The preview is then put in front, giving Text as the formatted
                // value, a space, and the old "(yyyy-MM-dd)".
                string pattern = dateTimePatterns[index].Text.Trim('(', ')');
                 string formatedPattern = CommonUtility.GetFormattedDateTimePattern(CurrentDateTimeInGlobal, pattern, timeZoneOffset, false, timeStampShowSetting);
                dateTimePatterns[index].Text = formatedPattern + " " + dateTimePatterns[index].Text;
            }

            //Add current time for each Time pattern
            for (int index = 0; index < timePatterns.Count; index++)
            {
                // Time patterns take their format from Value rather than Text, e.g. Value
                // "(HH:mm)" is formatted as "HH:mm", but the preview is still put in front of
                // Text.
                string pattern = timePatterns[index].Value.Trim('(', ')');
                string formatedPattern = CommonUtility.GetFormattedDateTimePattern(CurrentDateTimeInGlobal, pattern, timeZoneOffset,false, timeStampShowSetting);
                timePatterns[index].Text = formatedPattern + " " + timePatterns[index].Text;
            }

            resultDTPatterns.DatePatterns = dateTimePatterns;
            resultDTPatterns.TimePatterns = timePatterns;
            DebugLogger.LogDebug("AdminPanelController.GetCurrentDateTimeInPatternsFormat(): End");
            return resultDTPatterns;
        }


        /// <summary>
        /// This method is use to retrive Mr user account
        /// </summary>
        /// <returns>retrive json result</returns>
        public JsonResult GetMrUsersAccount()
        {          
            // These defaults describe a failure; only a successful reply switches them to Success
            // and "Success".
            bool isError = false;
            string errorMessage = string.Empty;
            WAStatusCode statusCode = WAStatusCode.GenericError;
            List<ConfigField> listOfMrUsers = new List<ConfigField>() { };
            string UserInfoHeader = null;
            // The caller's first UserInfo header value is forwarded unchanged; when the header is
            // missing, the forwarded value is null.
            string[] UserInfoHeaderValues = Request.Headers.GetValues("UserInfo");
            if (UserInfoHeaderValues != null && UserInfoHeaderValues.Length > 0)
            {
                UserInfoHeader = UserInfoHeaderValues[0];
            }
            string serviceUrl = ConfigurationManager.AppSettings["ServiceAddress"];

            using (HttpClient client = new HttpClient())
            {

                client.DefaultRequestHeaders.Add("UserInfo", UserInfoHeader);
                               
                HttpResponseMessage response = null;
                // The body is an empty JSON string.
                response = client.PostAsJsonAsync(serviceUrl + "/Services/AdminPanelService.svc/GetMrUsersAccount", "").Result; // Blocking call!
                // This action has no catch, so a non-2xx reply makes EnsureSuccessStatusCode throw
                // out of it.
                response.EnsureSuccessStatusCode();
                if (response.IsSuccessStatusCode)
                {
                    statusCode = WAStatusCode.Success;
                    errorMessage = "Success";
                    // The reply is a JSON string whose content is itself JSON, so it is read as a
                    // string first and then deserialized into ConfigField entries.
                    string mrUsersString = response.Content.ReadAsAsync<string>().Result;
                    listOfMrUsers = JsonConvert.DeserializeObject<List<ConfigField>>(mrUsersString, new ModuleConverter());
                }
                else
                {
                    mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                    isError = true;

                    if (mLastExceptionDetails == null)
                    {  
                        response.EnsureSuccessStatusCode();
                    }
                    else
                    {                        
                        errorMessage = ExceptionHelper.ReportException(mLastExceptionDetails);
                        statusCode = (WAStatusCode)mLastExceptionDetails.Status;

                        DebugLogger.LogError(mLastExceptionDetails.Details);
                    }
                }
            }
         
            JsonResult jsonResult = Json(new
            {
                result = listOfMrUsers,                
                isError = isError,
                errorMessage = errorMessage,
                code = statusCode.ToString()
            }, JsonRequestBehavior.AllowGet);
            // Lifts the JavaScriptSerializer length limit so a large user list is not rejected
            // when the result is written.
            jsonResult.MaxJsonLength = int.MaxValue;
            return jsonResult;
        }


        /// <summary>
        /// This method is used to get datetime pattern values from service
        /// </summary>
        /// <returns></returns>
        private JsonResult GetDateTimePatternValuesFromService()
        {
            DebugLogger.LogDebug("AdminPanelController.GetDateTimePatternValuesFromService(): Start");
            DateTimePattern dateTimePattern = null;
            WAStatusCode statusCode = WAStatusCode.GenericError;
            string errorMessage = string.Empty;
            bool isError = false;
            // This method catches every exception and reports it in the envelope as GenericError
            // with the exception's message, so the client always receives JSON.
            try
            {
                string serviceUrl = ConfigurationManager.AppSettings["ServiceAddress"];

                using (HttpClient client = new HttpClient())
                {
                    HttpResponseMessage response = null;
                    response = client.PostAsJsonAsync(serviceUrl + "/Services/AdminPanelService.svc/GetDateTimePatterns", "").Result; // Blocking call!
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        dateTimePattern = response.Content.ReadAsAsync<DateTimePattern>().Result;
                        // Previews are added before the patterns are sent, so each entry's Text
                        // already begins with the current time in its own format.
                        dateTimePattern = GetCurrentDateTimeInPatternsFormat(dateTimePattern);
                        statusCode = WAStatusCode.Success;
                        errorMessage = "Success";
                    }
                    else
                    {
                        mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        isError = true;
                        if (mLastExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            errorMessage = ExceptionHelper.ReportException(mLastExceptionDetails);
                            statusCode = (WAStatusCode)mLastExceptionDetails.Status;

                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                statusCode = WAStatusCode.GenericError;
                errorMessage = e.Message;
                isError = true;
                DebugLogger.LogError(e);
            }
            // result is null whenever the call failed, with isError set and the message in
            // errorMessage.
            JsonResult jsonResult = Json(new
            {
                result = dateTimePattern,
                isError = isError,
                errorMessage = errorMessage,
                code = statusCode.ToString()
            }, JsonRequestBehavior.AllowGet);
            jsonResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug("AdminPanelController.GetDateTimePatternValuesFromService(): End");
            return jsonResult;
        }

        /// <summary>
        /// This method builds Services admin panel settings section
        /// </summary>
        /// <returns>Returns partial view</returns>
        public ActionResult ServicesAdminSettings()
        {
            DebugLogger.LogDebug("AdminPanelController.ServicesAdminSettings(): Start");

            // Stores the Services tab string so that a later Index call passes it to the view.
            SelectedAdminPanelTab = CONST_ADMIN_SERVICES_TAB;

            DebugLogger.LogDebug("AdminPanelController.ServicesAdminSettings(): End");
            MvcApplication.AppInsights.TrackEvent("Admin Panel Services Settings", new Dictionary<string, string> { { "Module", "AdminPanel" } });
            return PartialView("ServicesAdminSettings");
        }

        /// <summary>
        /// This method builds Copilot admin panel settings section
        /// </summary>
        /// <returns>Returns partial view</returns>
        public ActionResult CopilotAdminSettings()
        {
            DebugLogger.LogDebug("AdminPanelController.CopilotAdminSettings(): Start");
            SelectedAdminPanelTab = CONST_ADMIN_COPILOT_TAB;

            DebugLogger.LogDebug("AdminPanelController.CopilotAdminSettings(): End");
            MvcApplication.AppInsights.TrackEvent("Admin Panel Copilot Settings", new Dictionary<string, string> { { "Module", "AdminPanel" } });

            // The configured Copilot URL is sanitized and then URL-encoded, so the view receives
            // it in encoded form, with spaces as '+'.
            ViewBag.CopilotServiceUrl = HttpUtility.UrlEncode(SecurityHelper.SanitizeInput(ConfigurationManager.AppSettings[COPILOT_APPLICATION_URL]));
            // Without license information ViewBag.LicenseInfo stays unset and the view gets null;
            // otherwise it gets the whole license object serialized as JSON.
            if (LicenseInformation!=null)   //add check for license availability
            {
                var licenseInformationString = JsonConvert.SerializeObject(LicenseInformation);
                ViewBag.LicenseInfo = licenseInformationString;
            }
            
            return PartialView("CopilotAdminSettings");
        }

        /// <summary>
        /// This method builds Synchronization admin panel settings section
        /// </summary>
        /// <returns>Returns partial view</returns>
        public ActionResult SynchronizationAdminSettings()
        {
            DebugLogger.LogDebug("AdminPanelController.SynchronizationAdminSettings(): Start");

            // Stores the Synchronization tab string so that a later Index call passes it to the
            // view.
            SelectedAdminPanelTab = CONST_ADMIN_SYNCHRONIZATION_TAB;

            DebugLogger.LogDebug("AdminPanelController.SynchronizationAdminSettings(): End");
            MvcApplication.AppInsights.TrackEvent("Admin Panel Synchronization Settings", new Dictionary<string, string> { { "Module", "AdminPanel" } });
            return PartialView("SynchronizationAdminSettings");
        }

        /// <summary>
        /// This method is to copy migration data from primary persistence to secondary & vice versa
        /// </summary>
        /// <param name="copyDataType">Copy data type i.e copy data from primary db to secondary or vice-versa</param>
        /// <param name="tfsServeUri">Tfs Server</param>
        /// <param name="projectName">Project Name</param>
        /// <param name="projectGuid">Project GUID</param>
        /// <param name="collectionName">Collection name</param>
        /// <param name="collectionId">Collection GUID</param>
        /// <returns>Returns result status</returns>
        public JsonResult CopyDataMigrationSettings(string copyDataType, string tfsServeUri, string projectName, string projectGuid, string collectionName, string collectionId)
        {
            DebugLogger.LogDebug("AdminPanelController.CopyDataMigrationSettings(): Start");
            MvcApplication.AppInsights.TrackEvent("CopyData Admin Panel Migration Settings", new Dictionary<string, string> { { "Module", "AdminPanel" } });
            // All work and error handling happen in CopyDataMigrationSettingsToService, whose
            // envelope is returned as is.
            JsonResult jsonResult = CopyDataMigrationSettingsToService(copyDataType, tfsServeUri, projectName, projectGuid, collectionName, collectionId);
            DebugLogger.LogDebug("AdminPanelController.SaveGeneralSettings(): End");
            return jsonResult;
        }

        /// <summary>
        /// This method is to copy migration data from primary persistence to secondary & vice versa
        /// </summary>
        /// <param name="copyDataType">Copy data type i.e copy data from primary db to secondary or vice-versa</param>
        /// <param name="tfsServeUri">Tfs Server</param>
        /// <param name="projectName">Project Name</param>
        /// <param name="projectGuid">Project GUID</param>
        /// <param name="collectionName">Collection name</param>
        /// <param name="collectionId">Collection GUID</param>
        /// <returns>Returns result status</returns>
        private JsonResult CopyDataMigrationSettingsToService(string copyDataType, string tfsServeUri, string projectName, string projectGuid, string collectionName, string collectionId)
        {
            DebugLogger.LogDebug("AdminPanelController.CopyDataMigrationSettingsToService(): Start");
            
            // status stays false and code GenericError unless the service replies with true.
            bool status = false;
            WAStatusCode code = WAStatusCode.GenericError;
            string resultMsg = string.Empty;
            bool isError = false;
            try
            {
                string serviceUrl = ConfigurationManager.AppSettings["ServiceAddress"];

                // The collection name is converted first because the URL conversion below takes
                // the converted name; a null result becomes an empty string.
                collectionName = VstsHandler.GetServerCompatibleCollectionName(tfsServeUri, collectionName) ?? string.Empty;
                // In the Embed configuration state the server URI is used exactly as posted.
                if (!CommonUtility.HasConfigurationState(ConfigurationStateFields.Embed))
                {
                    tfsServeUri = VstsHandler.GetServerCompatibleUrl(tfsServeUri, collectionName);
                }
               
                // The OAuth token key goes in the oauthtoken header when present; otherwise an
                // empty string is sent there.
                string tokenKey = string.Empty;
                if (OAuthAccessTokenInfo != null && !string.IsNullOrEmpty(OAuthAccessTokenInfo.OAuthTokenKey))
                {
                    tokenKey = OAuthAccessTokenInfo.OAuthTokenKey;
                }
                string serverUriId = GetServerUriId();
                using (HttpClient client = new HttpClient())
                {
                    // BaseAddress does not change the requests below, since they pass absolute
                    // URLs built from serviceUrl.
                    client.BaseAddress = new Uri(serviceUrl);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Each header value is URL-encoded, so spaces and reserved characters travel
                    // as plain header text; e.g. "Default Collection" is sent as
                    // "Default+Collection". The tokenkey header takes the TokenKey member, while
                    // oauthtoken takes the local tokenKey. The team GUID fills both team headers,
                    // and the project GUID goes as secondaryProjectGuid.
                    client.DefaultRequestHeaders.Add("SetServerUri", HttpUtility.UrlEncode(tfsServeUri));
                    client.DefaultRequestHeaders.Add("SetServerUriId", HttpUtility.UrlEncode(serverUriId));
                    client.DefaultRequestHeaders.Add("tokenkey", HttpUtility.UrlEncode(TokenKey));
                    client.DefaultRequestHeaders.Add("collectionId", HttpUtility.UrlEncode(collectionId));
                    client.DefaultRequestHeaders.Add("collectionName", HttpUtility.UrlEncode(collectionName));
                    client.DefaultRequestHeaders.Add("secondaryProjectGuid", HttpUtility.UrlEncode(projectGuid));
                    client.DefaultRequestHeaders.Add("SetProjectName", HttpUtility.UrlEncode(projectName));
                    client.DefaultRequestHeaders.Add("oauthtoken", HttpUtility.UrlEncode(tokenKey));
                    client.DefaultRequestHeaders.Add("connectedteamfolder", HttpUtility.UrlEncode(TeamGUID));
                    client.DefaultRequestHeaders.Add("connectedteamguid", HttpUtility.UrlEncode(TeamGUID));
                    // TimeSpan(0, 60, 0) is 60 minutes. The copy runs inside this single request,
                    // so it must finish within that time or HttpClient cancels the call.
                    client.Timeout = new TimeSpan(0, 60, 0);
                    HttpResponseMessage response = null;
                    // The label names the target store and the endpoint names the source: copying
                    // to primary calls CopyDataFromSecondaryPersistence, and copying to secondary
                    // calls CopyDataFromPrimaryPersistence. Matching is exact under the current
                    // culture. Any other text leaves response null, so the next line throws and
                    // the catch returns GenericError with that exception's message.
                    if (string.Compare(copyDataType, "Copy Data to Primary Persistence", StringComparison.CurrentCulture) == 0)
                    {
                        response = client.PostAsJsonAsync(serviceUrl + "/Services/AdminPanelService.svc/CopyDataFromSecondaryPersistence", "").Result; // Blocking call!
                    }
                    else if (string.Compare(copyDataType, "Copy Data to Secondary Persistence", StringComparison.CurrentCulture) == 0)
                    {
                        response = client.PostAsJsonAsync(serviceUrl + "/Services/AdminPanelService.svc/CopyDataFromPrimaryPersistence", "").Result; // Blocking call!
                    }

                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        // The service's bool picks the message: true gives Success, and false
                        // gives GenericError with a pointer to the log while isError stays false.
                        status = response.Content.ReadAsAsync<bool>().Result;
                        if (status)
                        {
                            resultMsg = "Data has been sucessfully copied.";
                            code = WAStatusCode.Success;
                        }
                        else
                        {
                            resultMsg = "Operation unsucessfull.Please see log for details.";
                            code = WAStatusCode.GenericError;
                        }
                    }
                    else
                    {
                        mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        isError = true;
                        if (mLastExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            resultMsg = ExceptionHelper.ReportException(mLastExceptionDetails);
                            code = (WAStatusCode)mLastExceptionDetails.Status;
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Timeouts, connection failures and non-2xx replies all arrive here. Because
                // Result wraps task failures in an AggregateException, the message the client sees
                // is that wrapper's general message.
                code = WAStatusCode.GenericError;
                resultMsg = e.Message;
                isError = true;
                DebugLogger.LogError(e);
            }

            JsonResult jsonResult = Json(new
            {
                result = status,
                isError = isError,
                errorMessage = resultMsg,
                code = code.ToString()
            }, JsonRequestBehavior.AllowGet);
            jsonResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug("AdminPanelController.CopyDataMigrationSettingsToService(): End");
            return jsonResult;
        }

        /// <summary>
        /// Generates the reports within this request and answers only with their WAStatusCode.
        /// Failures are logged, taking the inner exception when there is one, as with the
        /// AggregateException from a waited task, and the result stays GenericError.
        /// </summary>
        public JsonResult GenerateAuditReportsOfProject(string tfsServeUri, ProjectInfo projectInfo, string collectionName, string collectionId, DateTime? fromDate, DateTime? toDate)
        {
            DebugLogger.LogStart("AdminPanelController", "GenerateAuditReportsOfProject");

            WAStatusCode status = WAStatusCode.GenericError;
            try
            {
                status = GenerateReviewReportsZipTask(tfsServeUri, projectInfo, collectionName, collectionId, fromDate, toDate);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e.InnerException ?? e);
            }
            JsonResult jsonResult = Json(new
            {
                result = status
            }, JsonRequestBehavior.AllowGet);
            jsonResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogStart("AdminPanelController", "GenerateAuditReportsOfProject");
            return jsonResult;
        }

        /// <summary>
        /// This method is responsible to generate reviews reports by from to dates
        /// </summary>
        /// <param name="tfsServeUri"></param>
        /// <param name="projectInfo"></param>
        /// <param name="collectionName"></param>
        /// <param name="collectionId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        private WAStatusCode GenerateReviewReportsZipTask(string tfsServeUri, ProjectInfo projectInfo, string collectionName, string collectionId, DateTime? fromDate, DateTime? toDate)
        {
            // This method has no catch; any exception, including one from EnsureSuccessStatusCode,
            // goes back to GenerateAuditReportsOfProject.
            DebugLogger.LogStart("ReviewMngtController", "GenerateReviewReportsZipTask");
            WAStatusCode status = WAStatusCode.GenericError;
            string serviceUrl = ConfigurationManager.AppSettings["ServiceAddress"];
            // In the Embed configuration state the server URI is used as posted; otherwise it is
            // converted with the collection name as received.
            if (!CommonUtility.HasConfigurationState(ConfigurationStateFields.Embed))
            {
                tfsServeUri = VstsHandler.GetServerCompatibleUrl(tfsServeUri, collectionName);
            }
            string serverUriId = GetServerUriId();
            string tokenKey = string.Empty;
            if (OAuthAccessTokenInfo != null && !string.IsNullOrEmpty(OAuthAccessTokenInfo.OAuthTokenKey))
            {
                tokenKey = OAuthAccessTokenInfo.OAuthTokenKey;
            }
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(serviceUrl);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("SetServerUri", HttpUtility.UrlEncode(tfsServeUri));
                client.DefaultRequestHeaders.Add("SetServerUriId", HttpUtility.UrlEncode(serverUriId));
                // Same header set as the data copy call, without the project headers; the project
                // travels as the JSON body instead.
                client.DefaultRequestHeaders.Add("tokenkey", HttpUtility.UrlEncode(TokenKey));
                client.DefaultRequestHeaders.Add("collectionId", HttpUtility.UrlEncode(collectionId));
                client.DefaultRequestHeaders.Add("collectionName", HttpUtility.UrlEncode(collectionName));
                client.DefaultRequestHeaders.Add("oauthtoken", HttpUtility.UrlEncode(tokenKey));
                client.DefaultRequestHeaders.Add("connectedteamfolder", HttpUtility.UrlEncode(TeamGUID));
                client.DefaultRequestHeaders.Add("connectedteamguid", HttpUtility.UrlEncode(TeamGUID));
                // TimeSpan(7, 0, 0, 0) is seven days, so the request is allowed to wait that long
                // for the report archive.
                client.Timeout = new TimeSpan(7, 0, 0, 0);

                // A missing date becomes DateTime.MinValue so the query always carries both
                // values. A given fromDate is converted to UTC, while toDate is only moved toward
                // the end of its day.
                if (!fromDate.HasValue)
                {
                    fromDate = DateTime.MinValue;
                }
                else
                {
                    fromDate = fromDate.Value.ToUniversalTime();
                }
                if (!toDate.HasValue)
                {
                    toDate = DateTime.MinValue;
                }
                else
                {
                    // Worked case: a toDate at 00:00 becomes 23:59:59 of the same day. A toDate
                    // that already has a time is shifted as well, e.g. 10:00 becomes 09:59:59 of
                    // the next day.
                    toDate = toDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59); // Adding hours to get all reviews created on given date as 
                                                                                      // given date considered 12am AM, so it's not cosidering reviews created after 12am.
                }

                float timeZoneOffset = GetTimeZoneOffsetByUtcSetting();


                // The dates are interpolated with DateTime's default string form under the current
                // culture, and the offset is appended as tzOffset.
                string postServiceCall = $"{serviceUrl}/Services/AdminPanelService.svc/GenerateReviewReportsZip?fromDate={fromDate}&toDate={toDate}&tzOffset={timeZoneOffset}";
                HttpResponseMessage response = client.PostAsJsonAsync(postServiceCall, projectInfo).Result; // Blocking call!
                response.EnsureSuccessStatusCode();
                if (response.IsSuccessStatusCode)
                {
                    // The service answers with the status code itself, which becomes the action's
                    // result.
                    status = response.Content.ReadAsAsync<WAStatusCode>().Result;
                }
                else
                {
                    mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                    if (mLastExceptionDetails == null)
                    {
                        response.EnsureSuccessStatusCode();
                    }
                    else
                    {
                        DebugLogger.LogError(mLastExceptionDetails.Details);
                    }
                }
            }
            DebugLogger.LogEnd("ReviewMngtController", "GenerateReviewReportsZipTask");
            return status;
        }

        /// <summary>
        /// This method is responsible to migrate legacy reviews stored in tfs to mongo db
        /// </summary>
        /// <param name="tfsServeUri"></param>
        /// <param name="projectInfo"></param>
        /// <param name="collectionName"></param>
        /// <param name="collectionId"></param>
        /// <returns></returns>
        public JsonResult MigrateLegacyReviewsToMongo(string tfsServeUri, ProjectInfo projectInfo, string collectionName, string collectionId)
        {
            DebugLogger.LogStart("ReviewMngtController", "MigrateLegacyReviewsToMongo");
            // The task method handles its own exceptions and returns a status, so this action
            // always answers with JSON carrying that status.
            WAStatusCode status = MigrateLegacyReviewsToMongoTask(tfsServeUri, projectInfo, collectionName, collectionId);
            JsonResult jsonResult = Json(new
            {
                result = status
            }, JsonRequestBehavior.AllowGet);
            jsonResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogEnd("ReviewMngtController", "MigrateLegacyReviewsToMongo");
            return jsonResult;
        }

        /// <summary>
        /// This method is responsible to migrate legacy reviews stored in tfs to mongo db
        /// </summary>
        /// <param name="tfsServeUri"></param>
        /// <param name="projectInfo"></param>
        /// <param name="collectionName"></param>
        /// <param name="collectionId"></param>
        /// <returns></returns>
        private WAStatusCode MigrateLegacyReviewsToMongoTask(string tfsServeUri, ProjectInfo projectInfo, string collectionName, string collectionId)
        {
            DebugLogger.LogStart("AdminPanelController", "MigrateLegacyReviewsToMongoTask");

            // CollSettingsNotFoundInDb is returned unless the service replies successfully,
            // including after any exception, which is only logged.
            WAStatusCode status = WAStatusCode.CollSettingsNotFoundInDb;
            try
            {
                string serviceUrl = ConfigurationManager.AppSettings["ServiceAddress"];

                // The collection name is converted before the URL, as in the data copy method, and
                // a null result becomes an empty string.
                collectionName = VstsHandler.GetServerCompatibleCollectionName(tfsServeUri, collectionName) ?? string.Empty;
                if (!CommonUtility.HasConfigurationState(ConfigurationStateFields.Embed))
                {
                    tfsServeUri = VstsHandler.GetServerCompatibleUrl(tfsServeUri, collectionName);
                }
                string serverUriId = GetServerUriId();
                string tokenKey = string.Empty;
                if (OAuthAccessTokenInfo != null && !string.IsNullOrEmpty(OAuthAccessTokenInfo.OAuthTokenKey))
                {
                    tokenKey = OAuthAccessTokenInfo.OAuthTokenKey;
                }
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceUrl);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("SetServerUri", HttpUtility.UrlEncode(tfsServeUri));
                    client.DefaultRequestHeaders.Add("SetServerUriId", HttpUtility.UrlEncode(serverUriId));
                    client.DefaultRequestHeaders.Add("tokenkey", HttpUtility.UrlEncode(TokenKey));
                    client.DefaultRequestHeaders.Add("collectionId", HttpUtility.UrlEncode(collectionId));
                    client.DefaultRequestHeaders.Add("collectionName", HttpUtility.UrlEncode(collectionName));
                    client.DefaultRequestHeaders.Add("oauthtoken", HttpUtility.UrlEncode(tokenKey));
                    client.DefaultRequestHeaders.Add("connectedteamfolder", HttpUtility.UrlEncode(TeamGUID));
                    client.DefaultRequestHeaders.Add("connectedteamguid", HttpUtility.UrlEncode(TeamGUID));
                    // Seven-day timeout, as for report generation, since the migration runs within
                    // this one request with projectInfo as the JSON body.
                    client.Timeout = new TimeSpan(7, 0, 0, 0);
                    string postServiceCall = $"{serviceUrl}/Services/AdminPanelService.svc/MigrateLegacyReviewsToMongo";
                    HttpResponseMessage response = client.PostAsJsonAsync(postServiceCall, projectInfo).Result; // Blocking call!
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        status = response.Content.ReadAsAsync<WAStatusCode>().Result;
                    }
                    else
                    {
                        mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("AdminPanelController", "MigrateLegacyReviewsToMongoTask");
            return status;
        }

        /// <summary>
        /// Follows the same cache-read, modify and save path as SaveGeneralSettings for the version
        /// package module, but without a try. A cache miss returns the failure envelope, while a
        /// deserialization or service exception propagates to the caller.
        /// </summary>
        public JsonResult SaveVersionPackageSettings(List<ConfigField> versionPkgMetadataSettings, string collectionName, string collectionId)
        {
            DebugLogger.LogStart("AdminPanelController", "SaveVersionPackageSettings");
            MvcApplication.AppInsights.TrackEvent("Save Admin Panel Version Package Settings", new Dictionary<string, string> { { "Module", "Version Package" } });
            ModuleType moduleType = torneTo.Web.Common.ModuleType.VersionPackageSettings;
            string moduleTypeStr = moduleType.ToString();
            string collectionSettingsJson = RedisHelper.LoadFromCache(collectionId);
            if (string.IsNullOrEmpty(collectionSettingsJson))
            {
                DebugLogger.LogError("AdminPanelController.SaveVersionPackageSettings(): Collection settings not found in cache.");
                return SettingsNotSaved("Collection settings not found in cache.");
            }
            CollectionSettings collectionSetting = JsonConvert.DeserializeObject<CollectionSettings>(collectionSettingsJson, new ModuleConverter());
            // If UserSettings.VersionPackageSettings is not a VersionPackageSettings, the posted
            // metadata is not applied, yet the module is still sent to the service.
            Module module = collectionSetting.UserSettings.VersionPackageSettings;
            VersionPackageSettings versionPackageSettings = module as VersionPackageSettings;
            if (versionPackageSettings != null)
            {
                // Created when absent, so the posted metadata list is always stored, even when it
                // is null.
                if (versionPackageSettings.VersionPkgMetaDataInfo == null)
                {
                    versionPackageSettings.VersionPkgMetaDataInfo = new Feature();
                    versionPackageSettings.VersionPkgMetaDataInfo.ConfigField = versionPkgMetadataSettings;
                }
                else
                {
                    versionPackageSettings.VersionPkgMetaDataInfo.ConfigField = versionPkgMetadataSettings;
                }

            }
            JsonResult jsonResult = SaveModuleSettingsToService(module, moduleTypeStr, collectionName, collectionId);
            DebugLogger.LogEnd("AdminPanelController", "SaveVersionPackageSettings");
            return jsonResult;
        }

        /// <summary>
        /// This method builds VersionPackage admin panel settings section
        /// </summary>
        /// <returns>Returns partial view</returns>
        public ActionResult VersionPackageAdminSettings()
        {
            DebugLogger.LogStart("AdminPanelController", "VersionPackageAdminSettings");
            // Stores the Version Package tab string so that a later Index call passes it to the
            // view; unlike the other tab actions, this one tracks no telemetry event.
            SelectedAdminPanelTab = CONST_ADMIN_VERSIONPKG_TAB;
            DebugLogger.LogEnd("AdminPanelController", "VersionPackageAdminSettings");
            return PartialView("VersionPackageAdminSettings");
        }


        /// <summary>
        /// To Set the Tab to Version Package after completion of migration
        /// </summary>
        public void SetSelectedTabForVersionInAdminPanel()
        {
            DebugLogger.LogStart("AdminPanelController", "SetSelectedForVersionTabInAdminPanel");

            // SetSelectedTabInAdminPanel does not match the version package div id, so this action
            // is how the Version Package tab gets selected without rendering it.
            SelectedAdminPanelTab = CONST_ADMIN_VERSIONPKG_TAB;

            DebugLogger.LogEnd("AdminPanelController", "SetSelectedForVersionTabInAdminPanel");
        }

    }
}
