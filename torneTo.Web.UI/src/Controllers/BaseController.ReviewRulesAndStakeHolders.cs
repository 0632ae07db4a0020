/*
 * Adds helpers to the shared base controller for three jobs: turning a timestamp into a tooltip
 * string, returning item counts for a set of components as JSON, and loading review-rule settings
 * and user lists. The review-rule path works in two steps:
 * GetReviewRulesConfigurationFromCollectionSettings picks named ConfigFields out of the collection
 * settings, then GetReviewRulesSection copies their values into one settings object by name.
 * Stakeholder and work-item-field data are cached in the controller's UsersInfo and
 * WorkItemFieldsInfoCollection properties and fetched only while those are null. Most methods
 * block on asynchronous calls with .Result and log errors instead of passing them on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using torneTo.Web.UI.Models;
using Newtonsoft.Json;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// BaseController
    /// </summary>
    public partial class BaseController : Controller
    {
        /// <summary>
        /// Gets the time period.
        /// </summary>
        /// <param name="timeStamp"></param>
        public string GetTimePeriodToolTip(string timeStamp, bool useSystemFormat = false)
        {
            // Always returns a string and never throws: any exception is logged and the result
            // stays empty.
            DebugLogger.LogDebug("CommonController.GetTimePeriodToolTip(): Start");
            DebugLogger.LogDebug("TimeStamp " + timeStamp);

            string dateFormat = string.Empty;
            try
            {
                // Starts at DateTime.MinValue; a failed TryParse also sets it to that value, so
                // the formatting below can still run on it.
                DateTime date = new DateTime();
                DebugLogger.LogDebug("DateTime span" + date.ToLongTimeString());

                DebugLogger.LogDebug("Time stamp before parsing" + timeStamp);
                // AdjustToUniversal converts to UTC only when the text carries zone or offset
                // information; a plain local-looking string is kept as written before the user
                // offset is added.
                bool isTimeParsed = DateTime.TryParse(timeStamp, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date);
                DebugLogger.LogDebug("Time stamp after parsing" + timeStamp);

                if (isTimeParsed)
                {
                    DebugLogger.LogDebug("Time Parsing Success : Start");
                    DebugLogger.LogDebug("Time span before addHours:" + date.ToString());
                    // Shifts the parsed time into the user's zone by adding UserTimeZoneOffset
                    // hours. For example, a stored 10:00 with an offset of 3 becomes 13:00.
                    date = date.AddHours(UserTimeZoneOffset);
                    DebugLogger.LogDebug("Time span affter addHours:" + date.ToString());
                    DebugLogger.LogDebug("Time Parsing Success : End");
                }
                else
                {
                    try
                    {
                        DebugLogger.LogDebug("Time Parsing Failed : Start");
                        DebugLogger.LogDebug("Time Parse:" + isTimeParsed.ToString());

                        var invariantCulture = CultureInfo.InvariantCulture;
                        DebugLogger.LogDebug("Provider DisplayName:" + invariantCulture.DisplayName);
                        DebugLogger.LogDebug("Provider DateTimeFormat:" + invariantCulture.DateTimeFormat.ToString());
                        DebugLogger.LogDebug("Provider Name:" + invariantCulture.Name);
                        DebugLogger.LogDebug("Provider NativeName:" + invariantCulture.NativeName);

                        DebugLogger.LogDebug("Date Time before Parse :" + timeStamp);
                        // This strict Parse serves to tell the two failure cases apart. If it
                        // succeeds, the method returns an empty string instead of a formatted
                        // date. If it throws, the catch tries again with the UI culture.
                        var tempDateTime = DateTime.Parse(timeStamp, invariantCulture);
                        DebugLogger.LogDebug("Date Time after Parse :" + tempDateTime.ToString(invariantCulture));

                        DebugLogger.LogDebug("Time Parsing Failed : End");
                        return string.Empty;
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                        var currentCulture = CultureInfo.CurrentUICulture;
                        DebugLogger.LogDebug("Trying to parse again with CurrentUICulture");
                        DebugLogger.LogDebug("CurrentUICulture DisplayName:" + currentCulture.DisplayName);
                        DebugLogger.LogDebug("CurrentUICulture DateTimeFormat:" + currentCulture.DateTimeFormat.ToString());
                        DebugLogger.LogDebug("CurrentUICulture Name:" + currentCulture.Name);
                        DebugLogger.LogDebug("CurrentUICulture NativeName:" + currentCulture.NativeName);
                        DebugLogger.LogDebug("Date Time before Parse :" + timeStamp);
                        // The second attempt uses the user's UI culture, so a day/month order that
                        // the invariant culture rejected can still be read. The same user offset
                        // is then applied.
                        var isTimeParsedCurrentCulture = DateTime.TryParse(timeStamp, currentCulture, DateTimeStyles.AdjustToUniversal, out date);
                        DebugLogger.LogDebug("Date Time after Parse :" + date.ToString(currentCulture));

                        if (isTimeParsedCurrentCulture)
                        {
                            DebugLogger.LogDebug("Time span before addHours:" + date.ToString());
                            date = date.AddHours(UserTimeZoneOffset);
                            DebugLogger.LogDebug("Time span affter addHours:" + date.ToString());
                        }
                        else
                        {
                            // Here date is still DateTime.MinValue, and the formatting below
                            // produces a string for that value rather than an empty one.
                            DebugLogger.LogDebug("Time Parsing Failed with CurrentUICulture");
                        }
                    }
                }

                // useSystemFormat returns the invariant culture's general date and time pattern.
                // Otherwise a fixed long English-style text is built, with names taken from the
                // invariant culture.
                if (useSystemFormat)
                {
                    dateFormat = date.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    string stdHours = date.ToString("tt", CultureInfo.InvariantCulture);
                    string stdMonth = date.ToString("MMMM", CultureInfo.InvariantCulture);
                    string hours = date.ToString("hh", CultureInfo.InvariantCulture);

                    // Hours are zero-padded by "hh", but minute and second are plain integers. For
                    // example, 14:07:09 gives "02:7:9 PM", preceded by the weekday, the full month
                    // name, the day and the year.
                    dateFormat = string.Format("{0}, {1} {2}, {3} {4}:{5}:{6} {7}", date.DayOfWeek, stdMonth, date.Day, date.Year, hours, date.Minute, date.Second, stdHours);
                }

                DebugLogger.LogDebug("DateFormat" + dateFormat);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex.Message);
            }
            DebugLogger.LogDebug("CommonController.GetTimePeriodToolTip(): End");
            return dateFormat;
        }

        /// <summary>
        /// Declared async but awaits nothing. Each count is read synchronously through .Result, so
        /// the components are queried one after another.
        /// </summary>
        public async Task<JsonResult> GetCounts(string componentNames)
        {
            Dictionary<string, CountableComponentResult> result =  new Dictionary<string, CountableComponentResult>();
            // Input is a pipe-separated list. Each entry is either a component name or
            // "name;filter", for example "Inbox|Tasks;Open". A null argument throws here, and
            // empty entries from "||" are skipped.
            string[] coponentNameCollection = componentNames.Split('|');

            string componentName = "";
            string componentFullName = "";

            for (int i = 0; i < coponentNameCollection.Length; i++)
            {
                componentName = coponentNameCollection[i];
                componentFullName = componentName;

                if (string.IsNullOrEmpty(componentName))
                {
                    continue;
                }

                string filterName = "";

                var componentNameSplitted = componentName.Split(';');

                // The filter is split off only when the entry has exactly one ';' and text after
                // it. So "Tasks;" is looked up under the full name "Tasks;" with an empty filter,
                // and "a;b;c" is looked up as written.
                if (componentNameSplitted != null && componentNameSplitted.Length == 2 && !string.IsNullOrEmpty(componentNameSplitted[1]))
                {
                    componentFullName = componentNameSplitted[0];
                    filterName = componentNameSplitted[1];
                }

                // Unknown names resolve to null and are simply left out of the result, so callers
                // see no key for them.
                var countableComponent = UIUtility.GetCountableComponent(componentFullName, this.ControllerContext);

                if (countableComponent != null)
                {
                    // The key is the entry as given, filter included, so "Tasks" and "Tasks;Open"
                    // are separate keys. The same entry repeated makes Dictionary.Add throw, which
                    // fails the whole request.
                    result.Add(componentName, countableComponent.GetItemsCount(filterName).Result);
                }
            }

            // AllowGet is required because ASP.NET MVC refuses to return JSON to a GET request by
            // default.
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Retrieve information about TFS Users and store it in Redis as a job.
        /// </summary>
        public void GetTfsUsersInfoJob(string tokenKey)
        {
            DebugLogger.LogDebug("BaseController.GetTfsUsersInfoJob() :: Start");

            // The elapsed time is measured in wall-clock ticks, only for the log line below.
            long time = System.DateTime.Now.Ticks;

            // Blocks until the user data is fetched. A null result writes nothing, so any earlier
            // cached entry stays in place.
            var data = this.GetTfsUsersinfo(tokenKey).Result;
            if (data != null)
            {
                // Caches the serialized users under the token key plus TFS_USERS_INFO_JOB for 24
                // hours, so each token gets its own entry.
                RedisHelper.SaveInCache(tokenKey + TFS_USERS_INFO_JOB, JsonConvert.SerializeObject(data), TimeSpan.FromHours(24));
            }

            time = System.DateTime.Now.Ticks - time;
            // The tick count is turned into a DateTime only to read its parts. Hours are dropped,
            // so 90.5 seconds logs as "1 mins 30 secs 500 millisec", and a run longer than an hour
            // shows only the remainder.
            var timeinfo = new DateTime(time);

            DebugLogger.LogInfo("Time taken to BaseController.GetTfsUsersInfoJob is: " + timeinfo.Minute.ToString() + " mins " + timeinfo.Second.ToString() + " secs " + timeinfo.Millisecond.ToString() + " millisec.");

            DebugLogger.LogDebug("BaseController.GetTfsUsersInfoJob() :: End");
        }

        /// <summary>
        /// Returns ConfigFields in a fixed order: the mandatory-approver field, then the rules
        /// fields, then the due-date fields. A group is left out when its configuration or its
        /// field list is null. The caller may pass settings it already has to save a service call.
        /// </summary>
        public List<ConfigField> GetReviewRulesConfigurationFromCollectionSettings(string collectionName, string collectionId, CollectionSettings collectionSettings = null)
        {
            DebugLogger.LogStart(nameof(BaseController), nameof(GetReviewRulesConfigurationFromCollectionSettings));
            List<ConfigField> collectionSettingsFields = null;
            try
            {
                // The list is created before anything else that can fail, so callers always get a
                // non-null list. If an exception occurs partway, the list holds whatever was added
                // up to that point.
                collectionSettingsFields = new List<ConfigField>();
                if (collectionSettings == null)
                {
                    collectionSettings = GetCollectionSettingsFromService(collectionName, collectionId);
                }

                if (collectionSettings != null && collectionSettings.UserSettings != null && collectionSettings.UserSettings.ReviewManagementSettings != null)
                {
                    // The settings are read through an "as" cast, so a module of another type adds
                    // nothing and returns the empty list.
                    var reviewSettings = collectionSettings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                    if (reviewSettings != null)
                    {
                        if (reviewSettings.MandatoryApproverRoleConfigurations != null && reviewSettings.MandatoryApproverRoleConfigurations.ConfigField != null)
                        {
                            // List.Find returns null when no field has this name, and that null is
                            // added anyway. Consumers such as GetReviewRulesSection must skip null
                            // entries. Names are matched case-sensitively under the current
                            // culture.
                            ConfigField MandatoryApproverRoleField = reviewSettings.MandatoryApproverRoleConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, CONST_MANDATORY_APPROVER_ROLE, StringComparison.CurrentCulture) == 0);
                            collectionSettingsFields.Add(MandatoryApproverRoleField);
                        }

                        if (reviewSettings.RulesConfigurations != null && reviewSettings.RulesConfigurations.ConfigField != null)
                        {
                            ConfigField showRulesField = reviewSettings.RulesConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, RULES_CONFIGURATION_SHOW_RULES_SECTION, StringComparison.CurrentCulture) == 0);
                            collectionSettingsFields.Add(showRulesField);

                            ConfigField showRulesFieldApprovedAsPackage = reviewSettings.RulesConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, RULES_CONFIGURATION_SHOW_APPROVED_AS_PACKAGE, StringComparison.CurrentCulture) == 0);
                            collectionSettingsFields.Add(showRulesFieldApprovedAsPackage);

                            ConfigField checkApprovedAsPackageField = reviewSettings.RulesConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, RULES_CONFIGURATION_CHECKED_APPROVED_AS_PACKAGE, StringComparison.CurrentCulture) == 0);
                            collectionSettingsFields.Add(checkApprovedAsPackageField);

                            ConfigField showReEnterPasswordField = reviewSettings.RulesConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, RULES_CONFIGURATION_SHOW_ASK_FOR_PWD, StringComparison.CurrentCulture) == 0);
                            collectionSettingsFields.Add(showReEnterPasswordField);

                            ConfigField checkReEntePasswordField = reviewSettings.RulesConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, RULES_CONFIGURATION_CHECKED_ASK_FOR_PWD, StringComparison.CurrentCulture) == 0);
                            collectionSettingsFields.Add(checkReEntePasswordField);

                            ConfigField showRulesStatesField = reviewSettings.RulesConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, RULES_CONFIGURATION_SHOW_STATES, StringComparison.CurrentCulture) == 0);
                            collectionSettingsFields.Add(showRulesStatesField);

                            ConfigField showAutoCloseField = reviewSettings.RulesConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, RULES_CONFIGURATION_SHOW_AUTOCLOSE, StringComparison.CurrentCulture) == 0);
                            collectionSettingsFields.Add(showAutoCloseField);

                            ConfigField checkAlwaysSetAutoCloseField = reviewSettings.RulesConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, RULES_CONFIGURATION_CHECKED_AUTOCLOSE, StringComparison.CurrentCulture) == 0);
                            collectionSettingsFields.Add(checkAlwaysSetAutoCloseField);
                        }

                        if (reviewSettings.DueDateConfigurations != null && reviewSettings.DueDateConfigurations.ConfigField != null)
                        {
                            ConfigField showDueDateField = reviewSettings.DueDateConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, CONFIG_SHOW_DUEDATE, StringComparison.CurrentCulture) == 0);
                            collectionSettingsFields.Add(showDueDateField);

                            ConfigField showDefaultDueDateField = reviewSettings.DueDateConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, CONFIG_DEFAULT_DUEDATE_CHEKED, StringComparison.CurrentCulture) == 0);
                            collectionSettingsFields.Add(showDefaultDueDateField);

                            ConfigField valueDueDateField = reviewSettings.DueDateConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, CONFIG_DEFAULT_DUEDATE_VALUE, StringComparison.CurrentCulture) == 0);
                            collectionSettingsFields.Add(valueDueDateField);

                            ConfigField showInitiatorCanExtendDefaultDueDateField = reviewSettings.DueDateConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, CONFIG_ALLOW_DEFAULT_DUEDATE_EXTEND, StringComparison.CurrentCulture) == 0);
                            collectionSettingsFields.Add(showInitiatorCanExtendDefaultDueDateField);

                            ConfigField showInitiatorCanExtendDueDateField = reviewSettings.DueDateConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, CONFIG_ALLOW_INITIATOR_EXTEND_DUEDATE, StringComparison.CurrentCulture) == 0);
                            collectionSettingsFields.Add(showInitiatorCanExtendDueDateField);

                            ConfigField showInitiatorCanClearDueDateField = reviewSettings.DueDateConfigurations.ConfigField.Find(cf => string.Compare(cf.Name, CONFIG_ALLOW_INITIATOR_CLEAR_DUEDATE, StringComparison.CurrentCulture) == 0);
                            collectionSettingsFields.Add(showInitiatorCanClearDueDateField);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(BaseController), nameof(GetReviewRulesConfigurationFromCollectionSettings));
            return collectionSettingsFields;
        }

        /// <summary>
        /// Defaults to true. It returns false only when the collection's review settings hold the
        /// allow-all-authentication field with a value that parses as false.
        /// </summary>
        public bool GetMRCredentialsApprovalConfiguration()
        {
            DebugLogger.LogStart(nameof(BaseController), nameof(GetMRCredentialsApprovalConfiguration));
            var result = true;
            try
            {
                // Uses the controller's current project collection rather than parameters, so the
                // answer follows the request's context.
                CollectionSettings collectionSettings = GetCollectionSettingsFromService(this.ProjectCollectionName, this.ProjectCollectionId);
                if (collectionSettings == null || collectionSettings.UserSettings == null)
                {
                    DebugLogger.LogDebug("Collection settings are null");
                    return result;
                }
                Module moduleSettings = null;
                moduleSettings = collectionSettings.UserSettings.ReviewManagementSettings;
                if (moduleSettings == null)
                {
                    DebugLogger.LogDebug("Module settings are null");
                    return result;
                }
                var reviewSettings = moduleSettings as ReviewManagementSettings;
                if (reviewSettings == null || reviewSettings.MRCredentialsApprovalConfiguration == null || reviewSettings.MRCredentialsApprovalConfiguration.ConfigField == null)
                {
                    DebugLogger.LogDebug("Review settings are null");
                    return result;
                }
                var accessConfig = reviewSettings.MRCredentialsApprovalConfiguration.ConfigField.Find(cf => string.Compare(cf.Name, CONFIG_ALLOW_ALL_AUTHENTICATION_FOR_APPROVAL, StringComparison.CurrentCulture) == 0);
                if (accessConfig == null || accessConfig.Value == null)
                {
                    DebugLogger.LogDebug("AllowAllAuthenticationForApproval Config Field is null");
                    return result;
                }
                // Convert.ToBoolean accepts only "true" or "false", without regard to case. Any
                // other text throws FormatException, which is caught below and leaves the default
                // true.
                result = Convert.ToBoolean(accessConfig.Value.ToLower());
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd(nameof(BaseController), nameof(GetMRCredentialsApprovalConfiguration));
            return result;
        }

        /// <summary>
        /// Returns a settings object in every case. Properties whose field is missing or null keep
        /// their default values, and an exception leaves whatever values were already copied.
        /// </summary>
        public ReviewRulesSectionAdminSettings GetReviewRulesSection(string collectionName, string collectionId, CollectionSettings collectionSettings = null)
        {
            DebugLogger.LogStart(nameof(BaseController), nameof(GetReviewRulesSection));
            ReviewRulesSectionAdminSettings reviewRulesSectionSettings = new ReviewRulesSectionAdminSettings();
            try
            {
                // Passes the optional settings through, so a caller that already holds them avoids
                // a second service call.
                List<ConfigField> fields = GetReviewRulesConfigurationFromCollectionSettings(collectionName, collectionId, collectionSettings);
                if (fields != null)
                {
                    foreach (ConfigField cf in fields)
                    {
                        // Skips the null entries that the lookup adds for fields it did not find.
                        if (cf == null || cf.Name == null)
                        {
                            continue;
                        }
                        // Matches with ordinal string equality, while the lookup used a
                        // current-culture comparison. Only exact names reach a property; any other
                        // name is ignored.
                        if (cf.Name == RULES_CONFIGURATION_SHOW_RULES_SECTION)
                        {
                            reviewRulesSectionSettings.RulesSection = cf.Value;
                        }
                        else if (cf.Name == RULES_CONFIGURATION_SHOW_APPROVED_AS_PACKAGE)
                        {
                            reviewRulesSectionSettings.RulesApproveAsPackage = cf.Value;
                        }
                        else if (cf.Name == RULES_CONFIGURATION_SHOW_ASK_FOR_PWD)
                        {
                            reviewRulesSectionSettings.RulesReenterPassword = cf.Value;
                        }
                        else if (cf.Name == RULES_CONFIGURATION_CHECKED_APPROVED_AS_PACKAGE)
                        {
                            reviewRulesSectionSettings.RulesApproveAsPackageChecked = cf.Value;
                        }
                        else if (cf.Name == RULES_CONFIGURATION_CHECKED_ASK_FOR_PWD)
                        {
                            reviewRulesSectionSettings.RulesReenterPasswordChecked = cf.Value;
                        }
                        else if (cf.Name == RULES_CONFIGURATION_SHOW_STATES)
                        {
                            reviewRulesSectionSettings.RulesStatesVisible = cf.Value;
                        }
                        else if (cf.Name == RULES_CONFIGURATION_SHOW_AUTOCLOSE)
                        {
                            reviewRulesSectionSettings.ShowAutoCloseCheckBox = cf.Value;
                        }
                        else if (cf.Name == RULES_CONFIGURATION_CHECKED_AUTOCLOSE)
                        {
                            reviewRulesSectionSettings.IsAutoCloseSilent = cf.Value;
                        }
                        else if (cf.Name == CONFIG_SHOW_DUEDATE)
                        {
                            reviewRulesSectionSettings.ShowDueDateSection = cf.Value;
                        }
                        else if (cf.Name == CONFIG_DEFAULT_DUEDATE_CHEKED)
                        {
                            reviewRulesSectionSettings.DefaultDueDateChecked = cf.Value;
                        }
                        else if (cf.Name == CONFIG_DEFAULT_DUEDATE_VALUE)
                        {
                            reviewRulesSectionSettings.DefaultDueDateValue = cf.Value;
                        }
                        else if (cf.Name == CONFIG_ALLOW_DEFAULT_DUEDATE_EXTEND)
                        {
                            reviewRulesSectionSettings.AllowInitiatorChangeDefaultDueDate = cf.Value;
                        }
                        else if (cf.Name == CONFIG_ALLOW_INITIATOR_EXTEND_DUEDATE)
                        {
                            reviewRulesSectionSettings.AllowInitiatorExtendDueDate = cf.Value;
                        }
                        else if (cf.Name == CONFIG_ALLOW_INITIATOR_CLEAR_DUEDATE)
                        {
                            reviewRulesSectionSettings.AllowInitiatorClearDueDate = cf.Value;
                        }
                        else if (cf.Name == CONST_MANDATORY_APPROVER_ROLE)
                        {
                            reviewRulesSectionSettings.MandatoryApproverRole = cf.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(BaseController), nameof(GetReviewRulesSection));
            return reviewRulesSectionSettings;
        }

        /// <summary>
        /// Returns the cached UsersInfo when it is set. Otherwise the source depends on a
        /// configuration state: with the Azure SQL migration app-offline state set, users are
        /// loaded directly; without it, they are loaded through the job path.
        /// </summary>
        public async Task<List<StakeHolderInfo>> GetStakeHoldersInfoCore()
        {
            DebugLogger.LogDebug("BaseController.GetStakeHoldersInfoCore(): Start");

            string tokenKey = this.TokenKey;

            List<StakeHolderInfo> data = this.UsersInfo;

            if (data == null)
            {
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.DatabaseMigrationToAzureSQL_AppOffline))
                {
                    // Both branches block on .Result inside an async method, so the calling thread
                    // waits for the load to finish.
                    data = this.GetStakeHoldersUsingAsyncTask(tokenKey).Result;
                }
                else
                {
                    data = this.GetStakeHoldersUsingJob(tokenKey).Result;
                }
            }

            DebugLogger.LogDebug("BaseController.GetStakeHoldersInfoCore(): End");
            return data;
        }

        /// <summary>
        /// Loads users only while UsersInfo is null, then returns UsersInfo. If the fetch returns
        /// null, the result is still null, and the next call tries again.
        /// </summary>
        public async Task<List<StakeHolderInfo>> GetStakeHoldersUsingAsyncTask(string tokenKey)
        {
            DebugLogger.LogDebug("BaseController.GetStakeHoldersUsingAsyncTask(): Start");

            if (this.UsersInfo == null)
            {
                var tfsUsers = this.GetTfsUsersinfo(tokenKey).Result;
                if (tfsUsers != null)
                {
                    // Fills UsersInfo as a side effect. The method's result is read back from that
                    // property, not from a return value.
                    PopulateStakeHoldersListAndSetSession(tfsUsers);
                }
            }
            DebugLogger.LogDebug("BaseController.GetStakeHoldersUsingAsyncTask(): Start");
            return UsersInfo;

        }

        /// <summary>
        /// Builds a flat list that mixes users and their groups, and replaces UsersInfo with it.
        /// Each user's value dictionary must contain AccountName, DisplayName, MailAddress, Domain,
        /// UserStatus and IdentityAssociatedGroups, or the indexer throws KeyNotFoundException. Id
        /// is optional.
        /// </summary>
        public void PopulateStakeHoldersListAndSetSession(Dictionary<string, Dictionary<string, string>> tfsUsers)
        {
            List<StakeHolderInfo> allStakeHolders = new List<StakeHolderInfo>();

            // The current user is marked by exact, case-sensitive equality with the logged-in
            // account name.
            string current = LoginUserInfo.AccountName;
            foreach (var item in tfsUsers)
            {
                string accountName = item.Value["AccountName"];
                StakeHolderInfo stHolder = new StakeHolderInfo();
                stHolder.DisplayName = item.Value["DisplayName"];
                stHolder.EmailAddress = item.Value["MailAddress"];
                stHolder.AccountName = item.Value["AccountName"];
                stHolder.DomainName = item.Value["Domain"];
                stHolder.UserStatus = item.Value["UserStatus"];
                // The group list arrives as serialized text inside the user's dictionary and is
                // deserialized for each user.
                var groups = CommonUtility.Deserialize<List<IdentityAssociatedGroup>>(item.Value["IdentityAssociatedGroups"]);
                if (item.Value.ContainsKey("Id"))
                {
                    stHolder.Id = item.Value["Id"];
                }
                if (current == accountName)
                {
                    stHolder.IsCurrentUser = true;
                }
                else
                {
                    stHolder.IsCurrentUser = false;
                }
                // Groups are added before the user itself. So the first user in a new group puts
                // that group's entry into the list ahead of the user.
                this.AddStakeHolderGroups(stHolder, allStakeHolders, groups);
                allStakeHolders.Add(stHolder);
            }
            this.UsersInfo = allStakeHolders;

        }

        /// <summary>
        /// For each group, attaches a copy of the user to that group's entry in the list and
        /// creates the entry on first use. For example, two users in group G give one G entry with
        /// two sub-stakeholders. A null group list throws at the foreach.
        /// </summary>
        public void AddStakeHolderGroups(StakeHolderInfo stakeHolderInfo, List<StakeHolderInfo> allStakeHolders, List<IdentityAssociatedGroup> groups)
        {
            foreach (IdentityAssociatedGroup group in groups)
            {
                // The copy records which group it came through. UserStatus and the user's own
                // sub-stakeholders are not carried over.
                StakeHolderInfo subStakeHolder = new StakeHolderInfo { DisplayName = stakeHolderInfo.DisplayName, EmailAddress = stakeHolderInfo.EmailAddress, AccountName = stakeHolderInfo.AccountName, DomainName = stakeHolderInfo.DomainName, Id = stakeHolderInfo.Id, IsCurrentUser = stakeHolderInfo.IsCurrentUser, StakeholderAssociatedGroup = group };

                // Matching compares Id strings exactly. Entries already in the list without an Id
                // are skipped.
                StakeHolderInfo groupStakeHolder = allStakeHolders.FirstOrDefault(s => s.Id != null && s.Id.ToString() == group.GroupId.ToString());
                // Any existing entry whose Id equals the group id matches, whether it is a group
                // or a user.
                if (groupStakeHolder != null)
                {
                    if (groupStakeHolder.SubStakeholders == null)
                    {
                        groupStakeHolder.SubStakeholders = new List<StakeHolderInfo>();
                    }
                    groupStakeHolder.SubStakeholders.Add(subStakeHolder);
                }
                else
                {
                    // A new group entry uses the group id both as Id and as EmailAddress and is
                    // flagged IsGroup. Later users of the same group then find it by Id.
                    StakeHolderInfo associatedGroup = new StakeHolderInfo
                    {
                        Id = group.GroupId,
                        DisplayName = group.GroupName,
                        EmailAddress = group.GroupId,
                        IsGroup = true,
                        SubStakeholders = new List<StakeHolderInfo> { subStakeHolder }
                    };
                    allStakeHolders.Add(associatedGroup);
                }
            }
        }

        /// <summary>
        /// Blocks until the field definitions are fetched and returns them unchanged, possibly
        /// null. The timing is only logged and, as in the users job, leaves out whole hours.
        /// </summary>
        public List<WorkItemFieldsInfo> GetWorkItemFieldsInfoJob(string tokenKey)
        {
            DebugLogger.LogDebug("BaseController.GetWorkItemFieldsInfoJob() : Start");
            long time = 0;
            time = System.DateTime.Now.Ticks;
            DebugLogger.LogDebug("Fetched the workitem fields from server - FieldDefinitionInfo");
            var data = this.GetWorkItemFieldsInfo(tokenKey).Result;

            time = System.DateTime.Now.Ticks - time;

            var timeinfo = new DateTime(time);
            DebugLogger.LogInfo("Time taken to BaseController.GetWorkItemFieldsInfoJob is: " + timeinfo.Minute.ToString() + " mins " + timeinfo.Second.ToString() + " secs " + timeinfo.Millisecond.ToString() + " millisec.");
            DebugLogger.LogDebug("BaseController.GetWorkItemFieldsInfoJob() : End");
            return data;
        }

        /// <summary>
        /// Answers "true" or "false" in lower case as plain content. The feature must appear in the
        /// license's allowed features with an exact, case-sensitive match. A missing license or
        /// feature list, or any exception, gives "false".
        /// </summary>
        public ContentResult SetIsTestApiWork()
        {
            DebugLogger.LogStart(nameof(BaseController), nameof(SetIsTestApiWork));
            bool isTestApiWork = false;
            try
            {
                if (this.LicenseInformation?.AllowedFeatures != null)
                {
                    if (this.LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.TestManagementAPI")))
                    {
                        isTestApiWork = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(BaseController), nameof(SetIsTestApiWork));
            return Content(isTestApiWork.ToString().ToLower());
        }

        /// <summary>
        /// Gets the work item fields information
        /// </summary>
        /// <returns>List containing information about the work item fields</returns>
        public async Task<List<WorkItemFieldsInfo>> GetWorkItemFieldsInfoCore()
        {
            // The cache is WorkItemFieldsInfoCollection, and a fetch happens only while it is
            // null.
            DebugLogger.LogDebug("BaseController.GetWorkItemFieldsInfoCore() : Start");

            string tokenKey = this.TokenKey;
            List<WorkItemFieldsInfo> data = this.WorkItemFieldsInfoCollection;

            if (data == null)
            {
                // The fetched value is stored even when it is empty. An empty list counts as
                // cached and is not fetched again. A null result leaves the cache null, so the
                // next call fetches again.
                data = this.GetWorkItemFieldsInfoJob(tokenKey);

                if (data == null || data.Count == 0)
                {
                    DebugLogger.LogDebug("NO Fields fetched from server - FieldDefinitionInfo");
                }

                this.WorkItemFieldsInfoCollection = data;
            }
            else
            {
                DebugLogger.LogDebug("Fetched the workitem fields from session - FieldDefinitionInfo");
                // In this branch the data is never null, so only an empty cached list triggers the
                // message.
                if (data == null || data.Count == 0)
                {
                    DebugLogger.LogDebug("NO Fields fetched from session - FieldDefinitionInfo");
                }
            }

            DebugLogger.LogDebug("BaseController.GetWorkItemFieldsInfoCore() : End");

            return data;
        }
    }
}
