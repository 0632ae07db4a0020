namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Net.Configuration;
    using System.Net.Http;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.ServiceModel.Description;
    using System.Threading;
    using Torrarix.Idea.Encryptor;
    using HtmlAgilityPack;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public static partial class CommonUtility
    {
        #region Private Methods
        /// <summary>
        /// Copies the general settings from user setting file.
        /// </summary>
        /// <param name="oldGeneralSettings">The old general settings.</param>
        /// <param name="newGeneralSettings">The new general settings.</param>
        private static void CopyGeneralSettingsFromUserSettingFile(GeneralSettings oldGeneralSettings, GeneralSettings newGeneralSettings)
        {
            // Any exception during the copy is logged and swallowed, so newGeneralSettings can be
            // left partly filled, for example with ProjectRepository created but no repository
            // fields added.
            try
            {
                // When either object is null nothing happens at all, so neither ProjectRepository
                // nor LinkWithSourceWorkItem gets its default in that case.
                if (oldGeneralSettings != null && newGeneralSettings != null)
                {
                    if (oldGeneralSettings.WorkItemProperties != null)
                    {
                        List<ConfigField> customConfigField = oldGeneralSettings.WorkItemProperties.ConfigField;
                        ConfigField property = null;
                        if (customConfigField != null)
                        {
                            // The lookup lowercases both names, so the match ignores case, and
                            // Find returns the first matching field; a field with a null Name
                            // throws here and ends up in the catch below.
                            property = customConfigField.Find(delegate (ConfigField field)
                            {
                                return string.Compare(field.Name.ToLower(), CONST_PROJECT_BASED_GIT_REPO_NAME.ToLower(), StringComparison.CurrentCulture) == 0;
                            });
                        }

                        // Created before the repository value is checked, so whenever the old
                        // WorkItemProperties is present the new ProjectRepository exists
                        // afterwards, even if it stays empty.
                        if (newGeneralSettings.ProjectRepository == null)
                        {
                            newGeneralSettings.ProjectRepository = new Feature()
                            {
                                ConfigField = new List<ConfigField>(),
                                RelationLinkType = new List<RelationLinkType>()
                            };
                        }

                        // A value without any semicolon is skipped whole: "RepoA|main" alone adds
                        // nothing, while "RepoA|main;RepoB|dev" adds two fields.
                        if (property != null && property.Value.Contains(";"))
                        {
                            string[] projectRepos = property.Value.Split(';');
                            foreach (string repo in projectRepos)
                            {
                                ConfigField newProperty = null;
                                // Only entries with exactly two parts become fields, so an empty
                                // entry after a trailing semicolon or an entry such as "a|b|c" is
                                // dropped; "A|x;" splits into "A|x" and "", and only the first is
                                // added.
                                string[] data = repo.Split('|');
                                if (data.Length == 2)
                                {
                                    newProperty = new ConfigField()
                                    {
                                        Name = data[0],
                                        Value = data[1]
                                    };
                                }

                                if (newProperty != null)
                                {
                                    // New fields are appended to whatever ProjectRepository
                                    // already holds, and names are not compared against existing
                                    // entries.
                                    newGeneralSettings.ProjectRepository.ConfigField.Add(newProperty);
                                }
                            }
                        }
                    }

                    // This default is applied even when the old WorkItemProperties is null, but
                    // only if the new object has no LinkWithSourceWorkItem; it holds one field
                    // under CONST_LINK_TO_SOURCE_RELATION with the value "Related".
                    if (newGeneralSettings.LinkWithSourceWorkItem == null)
                    {
                        newGeneralSettings.LinkWithSourceWorkItem = new Feature()
                        {
                            ConfigField = new List<ConfigField>() { new ConfigField() { Name = CONST_LINK_TO_SOURCE_RELATION, Value = "Related" } }
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Copies the review settings from user setting file.
        /// </summary>
        /// <param name="oldReviewManagementSettings">The old review management settings.</param>
        /// <param name="newReviewManagementSettings">The new review management settings.</param>
        private static void CopyReviewSettingsFromUserSettingFile(ReviewManagementSettings oldReviewManagementSettings, ReviewManagementSettings newReviewManagementSettings)
        {
            // With both objects present, response actions are taken from the old settings first;
            // the system settings file is read only when that copy reports that nothing was added.
            if (oldReviewManagementSettings != null && newReviewManagementSettings != null)
            {
                // CopyReviewResponseAction returns true only when the old custom-state field held
                // a comma-separated list and its states were added.
                if (!CopyReviewResponseAction(oldReviewManagementSettings, newReviewManagementSettings))
                {
                    SystemSettings systemSettings = GetSystemSettingsFile();
                    if (systemSettings != null)
                    {
                        CopyReviewResponseAction(systemSettings.ReviewManagementSettings as ReviewManagementSettings, newReviewManagementSettings);
                    }
                }

                // CopyReviewRequest must run before the assignments below, because it reads the
                // old ReviewRequest to build PostStateRule; afterwards the new object's
                // ReviewResponse and ReviewRequest are assigned straight from the old object.
                CopyReviewRequest(oldReviewManagementSettings, newReviewManagementSettings);
                newReviewManagementSettings.ReviewResponse = oldReviewManagementSettings.ReviewResponse;
                newReviewManagementSettings.ReviewRequest = oldReviewManagementSettings.ReviewRequest;
            }
            else
            {
                // With either side null, only the system settings file is used; if
                // newReviewManagementSettings is null, the access inside CopyReviewResponseAction
                // throws there and is logged, and false is returned.
                SystemSettings systemSettings = GetSystemSettingsFile();
                if (systemSettings != null)
                {
                    CopyReviewResponseAction(systemSettings.ReviewManagementSettings as ReviewManagementSettings, newReviewManagementSettings);
                }
            }
        }

        /// <summary>
        /// Copy Email setting from .config file into user setting file if not found in settings file
        /// after upgrading RTM.
        /// </summary>
        /// <param name="newGeneralSettings">The new general settings.</param>
        public static void CopyEmailSettingsFromConfigFile(GeneralSettings newGeneralSettings)
        {
            try
            {
                // Reads the smtp mail section of the application config; if the section is absent,
                // the dereference of Network throws and the catch leaves every email field as it
                // was.
                var smtpSection = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                string password = string.Empty;
                // The password is encrypted once before the loop with the shared passphrase, salt,
                // hash, vector and key-size constants; an empty configured password leaves an
                // empty string to store.
                if (!string.IsNullOrEmpty(smtpSection.Network.Password))
                {
                    ////Encrypt password using Idea Encryption to maintain backward comaptibility
                    password = EncryptString(smtpSection.Network.Password, CONST_ENC_PASSPHRASE, CONST_ENC_SALT_VALUE, CONST_ENC_HASH_ALGO, 3, CONST_ENC_INIT_VECTOR, CONST_ENC_KEY_SIZE);
                }

                // Each field is matched by exact, case-sensitive name and fields with any other
                // name keep their values; a null ConfigureEmailSettings or ConfigField list throws
                // and is logged, so nothing is copied.
                foreach (ConfigField newConfigData in newGeneralSettings.ConfigureEmailSettings.ConfigField)
                {
                    if (newConfigData.Name == CONST_SMTP_OUTGOING_MAIL_SERVER)
                    {
                        newConfigData.Value = smtpSection.Network.Host;
                    }

                    if (newConfigData.Name == CONST_SMTP_OUTGOING_SERVER_PORT)
                    {
                        // Port and EnableSsl are stored as text, so port 587 becomes "587" and a
                        // true EnableSsl becomes "True".
                        newConfigData.Value = smtpSection.Network.Port.ToString();
                    }

                    if (newConfigData.Name == CONST_SMTP_USERNAME)
                    {
                        newConfigData.Value = smtpSection.Network.UserName;
                    }

                    if (newConfigData.Name == CONST_SMTP_PASSWORD)
                    {
                        newConfigData.Value = password;
                    }

                    if (newConfigData.Name == "EnableSSL")
                    {
                        newConfigData.Value = smtpSection.Network.EnableSsl.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Copies the review request.
        /// </summary>
        /// <param name="oldReviewManagementSettings">The old review management settings.</param>
        /// <param name="newReviewManagementSettings">The new review management settings.</param>
        private static void CopyReviewRequest(ReviewManagementSettings oldReviewManagementSettings, ReviewManagementSettings newReviewManagementSettings)
        {
            try
            {
                // With no old ReviewRequest nothing is created, so PostStateRule is left exactly
                // as it was.
                if (oldReviewManagementSettings.ReviewRequest != null)
                {
                    // The email-address field is found by lowercasing both names; a null
                    // ConfigField list makes Find throw, which is logged by the catch below.
                    ConfigField post = oldReviewManagementSettings.ReviewRequest.ConfigField.Find(delegate (ConfigField field)
                    {
                        return string.Compare(field.Name.ToLower(), CONST_EMAIL_ADDRESS.ToLower(), StringComparison.CurrentCulture) == 0;
                    });
                    // PostStateRule is created before the value is checked, so it exists
                    // afterwards whenever the old ReviewRequest is present.
                    if (newReviewManagementSettings.PostStateRule == null)
                    {
                        newReviewManagementSettings.PostStateRule = new Feature()
                        {
                            ConfigField = new List<ConfigField>(),
                            RelationLinkType = new List<RelationLinkType>()
                        };
                    }

                    // Only comma lists are split: "a,b" yields two post-state rules with empty
                    // values, while a single value "a" yields none; names are not trimmed, so "a,
                    // b" yields "a" and " b".
                    if (post != null && post.Value.Contains(","))
                    {
                        string[] allProjects = post.Value.Split(',');
                        foreach (string transition in allProjects)
                        {
                            ConfigField newPost = new ConfigField()
                            {
                                Name = transition,
                                Value = string.Empty
                            };
                            newReviewManagementSettings.PostStateRule.ConfigField.Add(newPost);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Copies the review response action.
        /// </summary>
        /// <param name="oldSettings">The old settings.</param>
        /// <param name="newSettings">The new settings.</param>
        /// <returns>the bool value</returns>
        private static bool CopyReviewResponseAction(ReviewManagementSettings oldSettings, ReviewManagementSettings newSettings)
        {
            // The result is true only when a comma list of custom states was split and added;
            // every early exit and every caught exception leaves it false.
            bool isUpdated = false;
            try
            {
                // A missing ReviewResponse means no change and false, which sends
                // CopyReviewSettingsFromUserSettingFile on to the system settings file.
                if (oldSettings.ReviewResponse == null)
                {
                    return isUpdated;
                }

                List<ConfigField> customConfigList = oldSettings.ReviewResponse.ConfigField;
                ConfigField customState = null;
                if (customConfigList != null)
                {
                    // The custom-state field is found by lowercasing both names, the same
                    // case-insensitive rule used by the other copy helpers.
                    customState = customConfigList.Find(delegate (ConfigField field)
                    {
                        return string.Compare(field.Name.ToLower(), CONST_REVIEW_RESPONSE_CUSTOM_STATE.ToLower(), StringComparison.CurrentCulture) == 0;
                    });
                }

                // Created before the state value is checked, so ReviewResponseActions is present
                // afterwards whenever the old ReviewResponse exists.
                if (newSettings.ReviewResponseActions == null)
                {
                    newSettings.ReviewResponseActions = new Feature()
                    {
                        ConfigField = new List<ConfigField>(),
                        RelationLinkType = new List<RelationLinkType>()
                    };
                }

                // Same comma rule as review requests: "Open,Closed" adds two states, while "Open"
                // alone adds none and the method returns false.
                if (customState != null && customState.Value.Contains(","))
                {
                    string[] allstates = customState.Value.Split(',');
                    foreach (string state in allstates)
                    {
                        ConfigField newState = new ConfigField()
                        {
                            Name = state,
                            Value = string.Empty
                        };
                        // Added states may repeat names already present; the grouping step after
                        // the loop keeps the first field for each exact name in list order, so an
                        // existing "Open" with a value wins over a newly added empty "Open".
                        newSettings.ReviewResponseActions.ConfigField.Add(newState);
                    }

                    //// remove duplicate state list
                    newSettings.ReviewResponseActions.ConfigField = newSettings.ReviewResponseActions.ConfigField.GroupBy(item => item.Name).Select(x => x.First()).ToList();
                    // True is reported even when every added state was a duplicate and was removed
                    // again by the grouping.
                    isUpdated = true;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return isUpdated;
        }

        /// <summary>
        /// Gets the system settings file.
        /// </summary>
        /// <returns>The system settings read from the file.</returns>
        private static SystemSettings GetSystemSettingsFile()
        {
            try
            {
                // The file is WorkspaceFolder combined with CONST_SYSTEM_SETTINGS_FILE_NAME, the
                // same file that InitializeSystemSettings caches and the system watcher reloads.
                string systemSettingsFilePath = Path.Combine(WorkspaceFolder, CONST_SYSTEM_SETTINGS_FILE_NAME);

                if (File.Exists(systemSettingsFilePath))
                {
                    using (StreamReader systemSettingsStreamReader = new StreamReader(systemSettingsFilePath))
                    {
                        // The whole file is parsed as RootSettings with ModuleConverter and only
                        // its SystemSettings part is returned; no backslash doubling is applied on
                        // this path, unlike the text stored in the cache.
                        var systemSettings = JsonConvert.DeserializeObject<RootSettings>(systemSettingsStreamReader.ReadToEnd(), new ModuleConverter());
                        if (systemSettings != null)
                        {
                            return systemSettings.SystemSettings;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            // Null covers a missing file, a null parse result and any read or parse error, and
            // callers check for it before use.
            return null;
        }

        /// <summary>
        /// Updates the collection settings into redis.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="userSettingsFileTargetPath">The user settings file target path.</param>
        private static void UpdateCollectionSettingsIntoRedis(string key, string userSettingsFileTargetPath)
        {
            // Reads the whole file, doubles lone backslashes and stores the text under the
            // caller's key for seven days; unlike UpdateJsonIntoRedis it starts no watcher and
            // sets no flag, and the save result is only logged.
            DebugLogger.LogStart(nameof(CommonUtility), nameof(UpdateCollectionSettingsIntoRedis));
            using (StreamReader streamReader = new StreamReader(userSettingsFileTargetPath))
            {
                string userSettingsString = streamReader.ReadToEnd();
                userSettingsString = JsonEscapeCharactersValidation(userSettingsString);
                TimeSpan expiration = TimeSpan.FromDays(7);
                bool response = RedisHelper.SaveInCache(key, userSettingsString, expiration);
                DebugLogger.LogInfo("User Collection settings updated in redis: " + response);
            }

            DebugLogger.LogEnd(nameof(CommonUtility), nameof(UpdateCollectionSettingsIntoRedis));
        }

        /// <summary>
        /// Updates the json into redis.
        /// </summary>
        /// <param name="userSettingsFileTargetPath">The user settings file target path.</param>
        /// <param name="path">The path.</param>
        /// <param name="key">The key.</param>
        private static void UpdateJsonIntoRedis(string userSettingsFileTargetPath, string path, string key)
        {
            // Same read, escape and cache steps as UpdateCollectionSettingsIntoRedis, with no try
            // block here, so a missing file throws to the caller.
            using (StreamReader streamReader = new StreamReader(userSettingsFileTargetPath))
            {
                string userSettingsString = streamReader.ReadToEnd();
                userSettingsString = JsonEscapeCharactersValidation(userSettingsString);
                TimeSpan expiration = TimeSpan.FromDays(7);
                bool response = RedisHelper.SaveInCache(key, userSettingsString, expiration);
                // Only a successful save raises the user-settings flag and starts watching the
                // folder given by path, so a failed save leaves later edits to the file
                // unobserved.
                if (response)
                {
                    SettingsHelper.IsUserSettingsRootObjectUpdate = true;
                    // Each successful call assigns a new watcher to the static field, which then
                    // refers only to the latest one; that is the watcher UnRegisterEvents later
                    // detaches.
                    userSettings_watcher = new FileSystemWatcher
                    {
                        Path = path,
                        NotifyFilter = NotifyFilters.LastWrite,
                        Filter = "*.json",
                        EnableRaisingEvents = true
                    };

                    // The filter is "*.json", so any JSON file written in the folder raises this
                    // event; the handler itself discards files whose path lacks the user settings
                    // file name.
                    userSettings_watcher.Changed += UserSettings_Watcher_Changed;
                }
            }
        }
        /// <summary>
        /// Initializes the system settings.
        /// </summary>
        public static void InitializeSystemSettings()
        {
            DebugLogger.LogDebug("Common." + nameof(InitializeSystemSettings) + ":Start");
            try
            {
                // userName holds the workspace folder, which serves as both the directory of the
                // system settings file and the Path of the watcher.
                string userName = WorkspaceFolder;
                string systemSettingsFilePath = Path.Combine(userName, CONST_SYSTEM_SETTINGS_FILE_NAME);
                // With no file present nothing is cached and no watcher starts, so later edits are
                // not picked up until this method runs again.
                if (File.Exists(systemSettingsFilePath))
                {
                    using (StreamReader streamReader = new StreamReader(systemSettingsFilePath))
                    {
                        string systemSettingsString = streamReader.ReadToEnd();
                        // Order matters: backslashes are doubled before
                        // CheckFieldsExistenceInUserSettings parses the text, and the merged
                        // result is what gets cached.
                        systemSettingsString = JsonEscapeCharactersValidation(systemSettingsString);
                        systemSettingsString = CheckFieldsExistenceInUserSettings(systemSettingsString);
                        TimeSpan expiration = TimeSpan.FromDays(7);
                        // Stored under CONST_SYSTEM_SETTINGS for seven days; the watcher starts
                        // only after a successful save, so a failed save leaves no live reload.
                        bool response = RedisHelper.SaveInCache(CONST_SYSTEM_SETTINGS, systemSettingsString, expiration);
                        if (response)
                        {
                            // The flag is set true here and again after each successful reload in
                            // SystemSettings_Watcher_Changed.
                            SettingsHelper.IsSystemSettingsRootObjectUpdate = true;
                            systemSettings_watcher = new FileSystemWatcher
                            {
                                Path = userName,
                                NotifyFilter = NotifyFilters.LastWrite,
                                Filter = "*.json",
                                EnableRaisingEvents = true
                            };

                            // The handler reacts only to paths containing the system settings file
                            // name; other JSON files in the folder raise the event but are ignored
                            // after its one-second pause.
                            systemSettings_watcher.Changed += SystemSettings_Watcher_Changed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }

            DebugLogger.LogDebug("Common." + nameof(InitializeSystemSettings) + ":End");
        }

        /// <summary>
        /// Check the fields existence in user settings against the system settings
        /// </summary>
        /// <param name="systemSettingsString">The string from the system settings</param>
        /// <returns>updated string from user settings</returns>
        private static string CheckFieldsExistenceInUserSettings(string systemSettingsString)
        {
            DebugLogger.LogDebug("Common." + nameof(CheckFieldsExistenceInUserSettings) + ":Start");
            try
            {
                // In the Embed configuration state no merge takes place and the incoming text is
                // returned unchanged.
                if (!HasConfigurationState(ConfigurationStateFields.Embed))
                {
                    // User values come from the settings already loaded in
                    // SettingsHelper.iG4TFSSettings, not from the user file; system values come
                    // from parsing the text passed in.
                    var userSettings = SettingsHelper.iG4TFSSettings.UserSettings;
                    var iG4TfsSettings = SettingsHelper.GetiG4TfsSettings(systemSettingsString);
                    var systemSettings = iG4TfsSettings.SystemSettings;
                    if (userSettings != null && systemSettings != null)
                    {
                        List<PropertyInfo> userProperties = GetProperties(userSettings.GetType());
                        List<PropertyInfo> systemProperties = GetProperties(systemSettings.GetType());
                        // Only properties whose names match exactly on both types are passed on,
                        // and FindAndUpdateFieldsValue then acts on just three of those names.
                        foreach (PropertyInfo module in userProperties)
                        {
                            if (systemProperties.Exists(m => string.Compare(m.Name, module.Name, StringComparison.CurrentCulture) == 0))
                            {
                                FindAndUpdateFieldsValue(module.Name, userSettings, systemSettings);
                            }
                        }

                        // The merged object is serialized again; when either the user or the
                        // system settings is null, the method instead falls through and returns
                        // the original text.
                        string updatedSystemSettings = SettingsHelper.GetiG4TfsSettingsString(iG4TfsSettings);
                        DebugLogger.LogDebug("Common." + nameof(CheckFieldsExistenceInUserSettings) + ":End");
                        return updatedSystemSettings;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }

            DebugLogger.LogDebug("Common." + nameof(CheckFieldsExistenceInUserSettings) + ":End");
            // Also reached after any exception, so a parse failure still caches the escaped but
            // unmerged text.
            return systemSettingsString;
        }

        /// <summary>
        /// Finds the and update fields value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="userSettings">The user settings.</param>
        /// <param name="systemSettings">The system settings.</param>
        private static void FindAndUpdateFieldsValue(string name, UserSettings userSettings, SystemSettings systemSettings)
        {
            DebugLogger.LogDebug("Common." + nameof(FindAndUpdateFieldsValue) + ":Start");
            try
            {
                // name is a property name taken from the user settings type; any shared name other
                // than these three constants falls to the default and changes nothing.
                switch (name)
                {
                    case CONST_BASELINE_SETTINGS:
                        // The as-casts yield null for a missing or differently typed module, and a
                        // null on either side skips the copy for that module.
                        BaselineSettings baselineSettingsUser = userSettings.BaselineSettings as BaselineSettings;
                        BaselineSettings baselineSettingsSystem = systemSettings.BaselineSettings as BaselineSettings;
                        if (baselineSettingsUser != null && baselineSettingsSystem != null)
                        {
                            // Both calls copy from user into system: field values first, then
                            // relation link types.
                            UpdateConfigFields(baselineSettingsUser, baselineSettingsSystem);
                            UpdateRelationLinkType(baselineSettingsUser, baselineSettingsSystem);
                        }

                        break;
                    case CONST_REVIEW_SETTINGS:
                        ReviewManagementSettings reviewSettingsUser = userSettings.ReviewManagementSettings as ReviewManagementSettings;
                        ReviewManagementSettings reviewSettingsSystemm = systemSettings.ReviewManagementSettings as ReviewManagementSettings;
                        if (reviewSettingsUser != null && reviewSettingsSystemm != null)
                        {
                            UpdateConfigFields(reviewSettingsUser, reviewSettingsSystemm);
                            UpdateRelationLinkType(reviewSettingsUser, reviewSettingsSystemm);
                        }

                        break;
                    case CONST_GENERAL_SETTINGS:
                        GeneralSettings generalSettingsUser = userSettings.GeneralSettings as GeneralSettings;
                        GeneralSettings generalSettingsSystem = systemSettings.GeneralSettings as GeneralSettings;
                        if (generalSettingsUser != null && generalSettingsSystem != null)
                        {
                            UpdateConfigFields(generalSettingsUser, generalSettingsSystem);
                            UpdateRelationLinkType(generalSettingsUser, generalSettingsSystem);
                        }

                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }

            DebugLogger.LogDebug("Common." + nameof(FindAndUpdateFieldsValue) + ":End");
        }

        /// <summary>
        /// Updates the configuration fields.
        /// </summary>
        /// <param name="userBs">The baseline settings in user</param>
        /// <param name="systemBs">The baseline settings in system</param>
        private static void UpdateConfigFields(Module userBs, Module systemBs)
        {
            DebugLogger.LogDebug("Common." + nameof(UpdateConfigFields) + ":Start");
            try
            {
                // For each field of each user feature, every system feature is scanned for a field
                // of the same exact name, and each match anywhere takes the user value; the work
                // grows with user fields times system features.
                List<Feature> systemFeatures = systemBs.GetFeatureList();
                List<Feature> userFeatures = userBs.GetFeatureList();
                if (userFeatures != null)
                {
                    foreach (Feature feature in userFeatures)
                    {
                        if (feature != null)
                        {
                            List<ConfigField> configFields = feature.ConfigField;
                            if (configFields != null && configFields.Count > 0)
                            {
                                foreach (ConfigField field in configFields)
                                {
                                    if (systemFeatures != null && systemFeatures.Count > 0)
                                    {
                                        systemFeatures.ForEach(delegate (Feature f)
                                        {
                                            if (f != null)
                                            {
                                                // A system feature whose ConfigField list is null
                                                // makes Find throw, and the catch then ends the
                                                // whole merge with the earlier updates kept.
                                                ConfigField systemField = f.ConfigField.Find(delegate (ConfigField cf) { return cf.Name == field.Name; });
                                                // Example: a user field Depth=5 with system features
                                                // A and B each holding Depth=3 leaves both at 5; a
                                                // system field with no user counterpart keeps its
                                                // own value.
                                                if (systemField != null && systemField.Value != field.Value)
                                                {
                                                    systemField.Value = field.Value;
                                                }
                                            }
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }

            DebugLogger.LogDebug("Common." + nameof(UpdateConfigFields) + ":End");
        }

        /// <summary>
        /// Updates the relation link type.
        /// </summary>
        /// <param name="userBs">The baseline settings in user</param>
        /// <param name="systemBs">The baseline settings in system</param>
        private static void UpdateRelationLinkType(Module userBs, Module systemBs)
        {
            DebugLogger.LogDebug("Common." + nameof(UpdateRelationLinkType) + ":Start");
            try
            {
                // Same walk as UpdateConfigFields, but over the RelationLinkType lists, matched by
                // exact Name and copying Value from user into system.
                List<Feature> userFeatures = userBs.GetFeatureList();
                List<Feature> systemFeatures = systemBs.GetFeatureList();

                if (userFeatures != null)
                {
                    foreach (Feature feature in userFeatures)
                    {
                        if (feature != null)
                        {
                            List<RelationLinkType> configFields = feature.RelationLinkType;
                            if (configFields != null && configFields.Count > 0)
                            {
                                foreach (RelationLinkType field in configFields)
                                {
                                    if (systemFeatures != null && systemFeatures.Count > 0)
                                    {
                                        systemFeatures.ForEach(delegate (Feature f)
                                        {
                                            if (f != null)
                                            {
                                                // A system feature with a null RelationLinkType list
                                                // throws here, and the catch stops the remaining
                                                // link updates.
                                                RelationLinkType systemLink = f.RelationLinkType.Find(delegate (RelationLinkType cf) { return cf.Name == field.Name; });
                                                if (systemLink != null && systemLink.Value != field.Value)
                                                {
                                                    systemLink.Value = field.Value;
                                                }
                                            }
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }

            DebugLogger.LogDebug("Common." + nameof(UpdateRelationLinkType) + ":End");
        }

        /// <summary>
        /// Systems the settings watcher changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="FileSystemEventArgs" /> instance containing the event data.</param>
        private static void SystemSettings_Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Raising is switched off while the file is reloaded and switched back on in the
            // finally block, so changes made during the wait and the read raise no event from this
            // watcher.
            DebugLogger.LogDebug("Common." + nameof(SystemSettings_Watcher_Changed) + ":Start");
            FileSystemWatcher watcher = sender as FileSystemWatcher;
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
            }

            try
            {
                string file = e.FullPath;
                // Both early returns still run the finally that re-enables the watcher, but they
                // skip the End log line.
                if (string.IsNullOrEmpty(file))
                {
                    return;
                }
                else
                {
                    // The one-second pause comes before the name check, so every JSON change in
                    // the folder, relevant or not, costs the wait.
                    Thread.Sleep(1000);
                    // A substring test on the full path, so any path containing the file name
                    // passes, not only an exact file match.
                    if (!file.Contains(CONST_SYSTEM_SETTINGS_FILE_NAME))
                    {
                        return;
                    }

                    // Opened with ReadWrite sharing so the read can go ahead while another process
                    // still holds the file open.
                    using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        using (StreamReader streamReader = new StreamReader(fileStream))
                        {
                            string systemSettingsString = streamReader.ReadToEnd();
                            systemSettingsString = JsonEscapeCharactersValidation(systemSettingsString);
                            // The same escape-then-merge order as InitializeSystemSettings, so the
                            // cache always receives text in one shape whichever path wrote it.
                            systemSettingsString = CheckFieldsExistenceInUserSettings(systemSettingsString);
                            TimeSpan expiration = TimeSpan.FromDays(7);
                            // The old entry is removed before saving; if the save then fails, the
                            // key stays absent and the flag is not raised.
                            RedisHelper.RemoveFromCache(CONST_SYSTEM_SETTINGS);
                            bool response = RedisHelper.SaveInCache(CONST_SYSTEM_SETTINGS, systemSettingsString, expiration);
                            if (response)
                            {
                                SettingsHelper.IsSystemSettingsRootObjectUpdate = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }
            finally
            {
                if (watcher != null)
                {
                    watcher.EnableRaisingEvents = true;
                }
            }

            DebugLogger.LogDebug("Common." + nameof(SystemSettings_Watcher_Changed) + ":End");
        }

        /// <summary>
        /// Escapes the character validation.
        /// </summary>
        /// <param name="json">The json.</param>
        /// <returns>Returns the string.</returns>
        private static string JsonEscapeCharactersValidation(string json)
        {
            // char.Parse of the one-character string gives the backslash that the loop searches
            // for.
            char escapeChar = char.Parse("\\");
            if (json.Contains(escapeChar.ToString()))
            {
                // Each backslash not already followed by another gets a second one, and the search
                // resumes two places on: a\b becomes a\\b, a\\b stays, and a\\\b becomes a\\\\b.
                int index = json.IndexOf(escapeChar);
                while (index > -1)
                {
                    try
                    {
                        char currentChar = json[index];
                        char nextChar = json[index + 1];
                        if (currentChar != nextChar)
                        {
                            json = json.Insert(index + 1, escapeChar.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogDebug(ex.Message);
                    }

                    index = json.IndexOf(escapeChar, index + 2);
                }
            }

            return json;
        }

        /// <summary>
        /// Userses the settings watcher changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="FileSystemEventArgs" /> instance containing the event data.</param>
        private static void UserSettings_Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Mirrors SystemSettings_Watcher_Changed for the user settings file, with no merge
            // step, caching the text under CONST_USER_SETTINGS.
            DebugLogger.LogDebug("Common." + nameof(UserSettings_Watcher_Changed) + ":Start");
            FileSystemWatcher watcher = sender as FileSystemWatcher;
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
            }

            try
            {
                string file = e.FullPath;
                if (string.IsNullOrEmpty(file))
                {
                    return;
                }
                else
                {
                    // As in the system handler, the one-second pause runs before the name filter,
                    // so every JSON change in the watched folder waits.
                    Thread.Sleep(1000);
                    if (!file.Contains(CONST_USER_SETTINGS_FILE_NAME))
                    {
                        return;
                    }

                    using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        using (StreamReader streamReader = new StreamReader(fileStream))
                        {
                            string userSettingsString = streamReader.ReadToEnd();
                            userSettingsString = JsonEscapeCharactersValidation(userSettingsString);
                            TimeSpan expiration = TimeSpan.FromDays(7);
                            // The old entry is removed before saving, so a failed save leaves no
                            // cached user settings and no flag change.
                            RedisHelper.RemoveFromCache(CONST_USER_SETTINGS);
                            bool response = RedisHelper.SaveInCache(CONST_USER_SETTINGS, userSettingsString, expiration);
                            if (response)
                            {
                                SettingsHelper.IsUserSettingsRootObjectUpdate = true;
                                // After a successful save, UpdateSystemSettings is called with the
                                // system file path, but only when the system watcher was started;
                                // the cached system text holds values merged from the user
                                // settings.
                                if (systemSettings_watcher != null)
                                {
                                    UpdateSystemSettings(Path.Combine(WorkspaceFolder, CONST_SYSTEM_SETTINGS_FILE_NAME));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }
            finally
            {
                if (watcher != null)
                {
                    watcher.EnableRaisingEvents = true;
                }
            }

            DebugLogger.LogDebug("Common." + nameof(UserSettings_Watcher_Changed) + ":End");
        }

        /// <summary>
        /// Unregister events
        /// </summary>
        public static void UnRegisterEvents()
        {
            // Only the Changed handlers are detached; both watchers stay assigned with raising
            // still enabled.
            DebugLogger.LogDebug("Common." + nameof(UnRegisterEvents) + ":Start");
            try
            {
                if (userSettings_watcher != null)
                {
                    userSettings_watcher.Changed -= UserSettings_Watcher_Changed;
                }

                if (systemSettings_watcher != null)
                {
                    systemSettings_watcher.Changed -= SystemSettings_Watcher_Changed;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }

            DebugLogger.LogDebug("Common." + nameof(UnRegisterEvents) + ":End");
        }
        #endregion

        /// <summary>
        /// Get the application content path
        /// </summary>
        /// <returns>Application content path</returns>
        public static string GetApplicationContentPath()
        {
            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(GetApplicationContentPath) + "() : Start");
            string applicationContentPath = string.Empty;
            try
            {
                // Returns null when the AppContentPath key is missing or empty, and also on any
                // error below.
                applicationContentPath = ConfigurationManager.AppSettings["AppContentPath"];
                if (string.IsNullOrEmpty(applicationContentPath))
                {
                    DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(GetApplicationContentPath) + "() : End");
                    return null;
                }

                // Only values starting with % are expanded, so "%ProgramData%\X" is expanded while
                // "X\%TEMP%" is kept as written.
                if (applicationContentPath.StartsWith("%"))
                {
                    applicationContentPath = Environment.ExpandEnvironmentVariables(applicationContentPath);
                }

                // A relative folder is the web app's own, as the workspace folder is.
                applicationContentPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, applicationContentPath);

                // An absolute value survives the combine unchanged, since Path.Combine ignores the
                // base for a rooted second path, while a relative one like Content becomes
                // BaseDirectory\Content; creating a missing folder means callers get an existing
                // directory or null.
                if (!Directory.Exists(applicationContentPath))
                {
                    Directory.CreateDirectory(applicationContentPath);
                }
            }
            catch (Exception ex)
            {
                // Expansion or creation failures return null rather than a partial path; the inner
                // exception is logged when there is one.
                DebugLogger.LogError(ex.InnerException ?? ex);
                return null;
            }

            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(GetApplicationContentPath) + "() : End");
            return applicationContentPath;
        }

        /// <summary>
        /// Get value indicating whether embed is on OM
        /// </summary>
        /// <returns>bool value</returns>
        public static bool IsEmbedOnOM()
        {
            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(IsEmbedOnOM) + "() : Start");
            bool isEmbedded = false;
            try
            {
                // A missing key makes ToLower throw, which is caught and leaves false; the
                // comparison ignores case, so "True" counts but "yes" does not.
                isEmbedded = ConfigurationManager.AppSettings["Embed.OM"].ToLower() == "true";
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(IsEmbedOnOM) + "() : End");
            return isEmbedded;
        }

        /// <summary>
        /// Get value indicating whether log-in dialog should be shown on embed version
        /// </summary>
        /// <returns>bool value</returns>
        public static bool IsShowLoginDialogOnEmbed()
        {
            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(IsShowLoginDialogOnEmbed) + "() : Start");
            bool isShowLoginDialog = false;
            try
            {
                // Same rule as IsEmbedOnOM: a missing key throws into the catch and gives false,
                // and only a case-insensitive "true" gives true.
                isShowLoginDialog = ConfigurationManager.AppSettings["Embed.ShowLoginDialog"].ToLower() == "true";
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(IsShowLoginDialogOnEmbed) + "() : End");
            return isShowLoginDialog;
        }

        /// <summary>
        /// Gets the SmartDocs meta information collection.
        /// </summary>
        /// <param name="smartDocsMetaInfo">The SmartDocs meta information.</param>
        /// <param name="smartDocsMetaInfos">The SmartDocs meta infos.</param>
        public static void GetSmartDocsMetaInfoCollectionRecursively(SmartDocsMetaInfo smartDocsMetaInfo, ref List<SmartDocsMetaInfo> smartDocsMetaInfos)
        {
            // A pre-order depth-first walk: each node is added before its children, so every
            // parent precedes its descendants in the flat list, and a null node adds nothing.
            DebugLogger.LogStart("SmartDocsRepository", nameof(GetSmartDocsMetaInfoCollectionRecursively));
            try
            {
                if (smartDocsMetaInfo != null)
                {
                    smartDocsMetaInfos.Add(smartDocsMetaInfo);
                    if (smartDocsMetaInfo.Children != null && smartDocsMetaInfo.Children.Count > 0)
                    {
                        foreach (SmartDocsMetaInfo Child in smartDocsMetaInfo.Children)
                        {
                            // An exception in a child's call is caught within that call, so the
                            // loop here carries on with the next sibling.
                            GetSmartDocsMetaInfoCollectionRecursively(Child, ref smartDocsMetaInfos);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("SmartDocsRepository", nameof(GetSmartDocsMetaInfoCollectionRecursively));
        }

        /// <summary>
        /// method checks Tfs 2018 setting is enabled and login dialog is available
        /// </summary>
        /// <returns>status in bool</returns>
        public static bool CheckIsTfs2018AndShowLoginDialog()
        {
            bool isTfs18AndShowLoginDialog = false;
            // A missing key returns false at once; otherwise an unparsable value leaves TryParse's
            // false.
            if (ConfigurationManager.AppSettings[CONFIG_EMBED_TFS2018] == null)
            {
                return isTfs18AndShowLoginDialog;
            }

            bool.TryParse(ConfigurationManager.AppSettings[CONFIG_EMBED_TFS2018], out isTfs18AndShowLoginDialog);
            // True needs the setting to parse as true and the ShowLoginDialog configuration state
            // to be absent.
            isTfs18AndShowLoginDialog = isTfs18AndShowLoginDialog && !HasConfigurationState(ConfigurationStateFields.ShowLoginDialog);
            return isTfs18AndShowLoginDialog;
        }

        /// <summary>
        /// method checks whether the project based users setting is enabled
        /// </summary>
        /// <returns>status in bool</returns>
        public static bool CheckIsProjectBasedUsers()
        {
            bool isProjectBasedUsers = false;
            // A missing key gives false, and any value that bool.TryParse rejects also gives
            // false.
            if (ConfigurationManager.AppSettings[CONFIG_PROJECT_BASED_USERS] == null)
            {
                return isProjectBasedUsers;
            }

            bool.TryParse(ConfigurationManager.AppSettings[CONFIG_PROJECT_BASED_USERS], out isProjectBasedUsers);
            return isProjectBasedUsers;
        }

        /// <summary>
        /// Gets the timer hour for review auto email generate.
        /// </summary>
        /// <returns>timer hour</returns>
        public static int GetReviewAutoEmailGenerateTimerHour()
        {
            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(GetReviewAutoEmailGenerateTimerHour) + "() : Start");
            // The default of 6 is used when the key is missing or not an integer; parsed values
            // are not range-checked, so "30" comes back as 30.
            int timerHour = 6;
            try
            {
                int parsedHour;
                if (int.TryParse(ConfigurationManager.AppSettings[CONST_REVIEW_AUTO_EMAIL_HOUR], out parsedHour))
                {
                    timerHour = parsedHour;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(GetReviewAutoEmailGenerateTimerHour) + "() : End");
            return timerHour;
        }

        /// <summary>
        /// Gets the configured templates scope.
        /// </summary>
        /// <returns>folder name</returns>
        public static string GetUniqueFolderName()
        {
            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(GetUniqueFolderName) + "() : Start");
            string folderName = string.Empty;
            try
            {
                // The AppSettings indexer returns null for a missing key, so callers receive null
                // rather than empty in that case.
                folderName = ConfigurationManager.AppSettings["Templates.Scope"];
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(GetUniqueFolderName) + "() : End");
            return folderName;
        }

        /// <summary>
        /// Get the FolderName for Page Templates, config,macro-global, Virtual Roots source control bucket
        /// </summary>
        /// <param name="serverUri">The server URI</param>
        /// <param name="collectionName">The collection Name</param>
        /// <returns>The Named folder path</returns>
        public static string GetFolderName(string serverUri, string collectionName)
        {
            DebugLogger.LogDebug("CommonService." + nameof(GetUniqueFolderName) + ": Start");
            // An empty or missing scope gives an empty result for any server; only the exact value
            // "Collection" adds the collection part.
            string folderisType = GetUniqueFolderName();
            string foldername = string.Empty;
            if (!string.IsNullOrEmpty(folderisType))
            {
                if (!string.IsNullOrEmpty(serverUri))
                {
                    //// ReTrieving the Tfs ServerName from serverUri. 
                    Uri uri = new Uri(serverUri);
                    foldername = uri.Host;
                }

                if (folderisType == "Collection")
                {
                    ////Appending TFSCollectionName to TfsServerName.
                    foldername = foldername + "\\" + collectionName;
                }
            }

            DebugLogger.LogDebug("CommonService." + nameof(GetUniqueFolderName) + ": End");
            return foldername;
        }

        /// <summary>
        /// Gets the folder name compatible with the connected server.
        /// </summary>
        /// <param name="serverUri">The server URI</param>
        /// <param name="collectionName">The collection name</param>
        /// <param name="directoryPath">The directory path</param>
        /// <param name="isTemplateFolder">Whether the folder is a template folder</param>
        /// <returns>The folder name</returns>
        public static string GetServerCompatibleFolderName(string serverUri, string collectionName, string directoryPath, bool isTemplateFolder = true)
        {
            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(GetServerCompatibleFolderName) + ": Start");
            string foldername = string.Empty;
            var isAvailable = false;
            try
            {
                // A null or malformed serverUri throws here, and the method returns an empty name
                // through the catch.
                Uri uri = new Uri(serverUri);
                if (!string.IsNullOrEmpty(serverUri))
                {
                    var connectionConfigurationSetting = GetConnectionConfigurationSetting(serverUri);
                    if (connectionConfigurationSetting != null)
                    {
                        var uniqueFolder = GetExistsFolderName(directoryPath, connectionConfigurationSetting, uri);
                        if (!string.IsNullOrEmpty(uniqueFolder))
                        {
                            foldername = uniqueFolder;
                            isAvailable = true;
                        }

                        if (!isAvailable)
                        {
                            if (connectionConfigurationSetting.AccountIdentifier == AccountIdentifier.SubApplication)
                            {
                                foldername = uri.Host + uri.LocalPath;
                            }
                            else
                            {
                                foldername = uri.Host;
                            }
                        }
                    }
                    else
                    {
                        // Without a connection configuration for the server, only the host is
                        // used.
                        foldername = uri.Host;
                    }

                    if (isTemplateFolder)
                    {
                        string folderisType = GetUniqueFolderName();
                        var isVstsConnected = VstsHandler.IsVstsConnected(serverUri);
                        // The collection suffix applies only to template folders, only for the
                        // exact scope "Collection", and only when the server is not
                        // VSTS-connected; it is appended to an existing folder name as well.
                        if (!string.IsNullOrEmpty(folderisType) && folderisType == "Collection" && !isVstsConnected)
                        {
                            ////Appending TFSCollectionName to TfsServerName.
                            foldername = foldername + "\\" + collectionName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(GetServerCompatibleFolderName) + ": Exception");
                DebugLogger.LogDebug(ex);
            }

            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(GetServerCompatibleFolderName) + ": End");
            return foldername;
        }
        /// <summary>
        /// Gets the name of an already existing folder for the server.
        /// </summary>
        /// <param name="directoryPath">The directory path</param>
        /// <param name="connectionConfigurationSetting">The connection configuration setting</param>
        /// <param name="uri">The server URI</param>
        /// <returns>The existing folder name, or empty</returns>
        private static string GetExistsFolderName(string directoryPath, ConnectionConfiguration connectionConfigurationSetting,
            Uri uri)
        {
            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(GetExistsFolderName) + ": Start");
            string host;
            string folder = string.Empty;
            try
            {
                // For a SubApplication account the name comes from the URI path with every slash
                // removed, so "/acct/" becomes "acct"; otherwise the host is used.
                if (connectionConfigurationSetting.AccountIdentifier == AccountIdentifier.SubApplication)
                {
                    host = uri.LocalPath.Replace("/", "");
                }
                else
                {
                    host = uri.Host;
                }

                // A directory in directoryPath whose last segment contains the name gives the name
                // itself, with ".visualstudio.com" appended unless it already contains
                // CONST_VISUAL_STUDIO_COM.
                var isVisualStudioOldDomain = IsFolderAlreadyExists(host, directoryPath);
                if (isVisualStudioOldDomain)
                {
                    folder = host;
                    if (!folder.Contains(CONST_VISUAL_STUDIO_COM))
                    {
                        folder = host + ".visualstudio.com";
                    }
                }

                if (!isVisualStudioOldDomain)
                {
                    // Without that match, the CONST_VISUAL_STUDIO_COM part is removed from the URI
                    // host and trailing dots are trimmed before the lookup below.
                    if (host.Contains(CONST_VISUAL_STUDIO_COM))
                    {
                        host = uri.Host.Replace(CONST_VISUAL_STUDIO_COM, "").TrimEnd('.');
                    }

                    // The second lookup searches the CONS_DEV_AZURE_COM subfolder of
                    // directoryPath, and a match returns that constant followed by the name; with
                    // no match in either place the result stays empty.
                    var devAzureCom = Path.Combine(directoryPath, CONS_DEV_AZURE_COM);
                    if (IsFolderAlreadyExists(host, devAzureCom))
                    {
                        folder = CONS_DEV_AZURE_COM + host;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }

            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(GetExistsFolderName) + ": End");
            return folder;
        }

        /// <summary>
        /// Checks whether a folder for the account already exists.
        /// </summary>
        /// <param name="accountName">The account name</param>
        /// <param name="directories">The directory to search</param>
        /// <returns>True if a matching folder exists</returns>
        private static bool IsFolderAlreadyExists(string accountName, string directories)
        {
            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(IsFolderAlreadyExists) + ": Start");
            bool isAvailable = false;
            int index;
            string[] allfolders;
            try
            {
                // A missing or unreadable directory throws here, and the catch returns false.
                allfolders = Directory.GetDirectories(directories);
                foreach (var folder in allfolders)
                {
                    index = folder.LastIndexOf("\\", StringComparison.Ordinal);
                    // Only the last path segment is tested, and by substring, so the name "dev"
                    // matches a folder called "devteam".
                    if (folder.Remove(0, index).Replace("\\", "").Contains(accountName))
                    {
                        isAvailable = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }

            DebugLogger.LogDebug(nameof(CommonUtility) + "." + nameof(IsFolderAlreadyExists) + ": End");
            return isAvailable;
        }
    }
}
