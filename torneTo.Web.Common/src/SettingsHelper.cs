/*
 * Loads, caches and queries the JSON settings tree (RootSettings) that holds user and
 * per-collection configuration. The iG4TFSSettings property is the entry point for user-settings
 * lookups: it returns a static cached RootSettings, refills it from Redis, or from a JSON file in
 * the workspace folder when Redis has nothing, and the public Is...RootObjectUpdate flags force
 * the next read to reload. The Get...UserSettings methods pick a GeneralSettings, BaselineSettings
 * or ReviewManagementSettings branch, from the collection whose Id matches collectionId or from
 * the root UserSettings, then look up a value by key and SettingsType. The remaining helpers build
 * on these lookups to produce an SmtpSection, grouped display fields, a project GUID and
 * link-comparison flags. Many methods log and swallow exceptions, returning null, string.Empty or
 * an empty collection instead.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Configuration;
    using Newtonsoft.Json;

    /// <summary>
    /// SettingsHelper class contains all the common operations for Storing and retrieving settings data
    /// </summary>
    public static class SettingsHelper
    {
        #region Variable(s)

        /// <summary>
        /// rootUserSettings is a RootSettings object
        /// </summary>
        private static RootSettings rootUserSettings;

        /// <summary>
        /// rootSystemSettings is a RootSettings object
        /// </summary>
        private static RootSettings rootSystemSettings;

        /// <summary>
        /// CONST_USER_SETTINGS is a string constant and contains key for the user settings
        /// </summary>
        public const string CONST_USER_SETTINGS = "iG4TFSSettings";

        /// <summary>
        /// CONST_SYSTEM_SETTINGS is a string constant and contains key for the system settings
        /// </summary>
        public const string CONST_SYSTEM_SETTINGS = "iG4TFSSystemSettings";

        /// <summary>
        /// WORK_ITEM_DISPLAY_PROPERTIES_COMPARE_BASELINE is a string constant value contains key for the baseline WorkItemDisplayPropertiesForCompare
        /// </summary>
        public const string WORK_ITEM_DISPLAY_PROPERTIES_COMPARE_BASELINE = "WorkItemDisplayPropertiesForCompare";

        /// <summary>
        /// WORK_ITEM_DISPLAY_PROPERTIES_COMPARE is a string constant value contains key for the WorkItemDisplayPropertiesForCompare
        /// </summary>
        public const string WORK_ITEM_DISPLAY_PROPERTIES_COMPARE = "WorkItemDisplayPropertiesForCompare";

        /// <summary>
        /// WORK_ITEM_DISPLAY_PROPERTIES is a string constant value contains key for the WorkItemDisplayProperties
        /// </summary>
        public const string WORK_ITEM_DISPLAY_PROPERTIES = "WorkItemDisplayProperties";

        /// <summary>
        /// CONST_FILE_AUTO_SAVE is file auto save value attribute
        /// </summary>
        private const string CONST_FILE_AUTO_SAVE = "FileAutoSave";

        /// <summary>
        /// CONST_RM_APPLY_PERMISSIONS is permission value attribute
        /// </summary>
        public const string CONST_RM_APPLY_PERMISSIONS = "ApplyPermissions";

        /// <summary>
        /// CONST_RM_APPLY_COPILOT_PERMISSIONS is permission value attribute
        /// </summary>
        public const string CONST_RM_APPLY_COPILOT_PERMISSIONS = "ApplyCopilotPermissions";

        /// <summary>
        /// CONST_COMPARE_LINKS_CONFIGURATIONS is compare links configuration attribute
        /// </summary>
        public const string CONST_COMPARE_LINKS_CONFIGURATIONS = "CompareLinksConfigurations";

        /// <summary>
        /// CONST_MR_USER is mrUser
        /// </summary>
        public const string CONST_MR_USER = "mrUsers";

        /// <summary>
        /// Indicates that iG4TFSSettings root object is updated
        /// </summary>
        public static bool IsUserSettingsRootObjectUpdate { get; set; }

        /// <summary>
        /// Indicates that iG4TFSSystemSettings root object is updated
        /// </summary>
        public static bool IsSystemSettingsRootObjectUpdate { get; set; }
        #endregion Variable(s)

        #region property(ies)
#pragma warning disable
        /// <summary>
        /// Gets the value of RootSettings
        /// </summary>
        public static RootSettings iG4TFSSettings
        {
            get
            {
                try
                {
                    // The cached object is reused until IsUserSettingsRootObjectUpdate is set to
                    // true, which makes this read rebuild rootUserSettings. A null cache also
                    // triggers a reload, so a failed load is retried on every later access rather
                    // than remembered.
                    if (rootUserSettings != null && !IsUserSettingsRootObjectUpdate) { return rootUserSettings; }

                    // Fetch all iG4TFSSettings config
                    rootUserSettings = GetiG4TFSSettingsCore();
                    // Null here means GetiG4TFSSettingsCore caught an exception, or the JSON it
                    // found in Redis or in the file did not deserialize into a RootSettings.
                    if (rootUserSettings == null)
                    {
                        // Retry
                        DebugLogger.LogInfo("Try to reload rootUserSettings from document.");
                        // Removing the Redis key makes the second GetiG4TFSSettingsCore call find
                        // the cache empty, read the JSON file from the workspace folder again and
                        // write that content back to Redis, so unreadable cached JSON is replaced
                        // by the file's copy.
                        RedisHelper.RemoveFromCache(SettingsHelper.CONST_USER_SETTINGS);
                        rootUserSettings = GetiG4TFSSettingsCore();
                        // If the file copy also fails, rootUserSettings stays null and only the
                        // log records it; the caller receives null.
                        if (rootUserSettings == null)
                        {
                            DebugLogger.LogInfo("Failed to load 2nd time");
                            DebugLogger.LogInfo("iG4TFSSettings document data is corrupt.");
                        }
                    }
                    // The flag is cleared even when the result is null; in that case the null
                    // cache alone forces the next access to load again.
                    IsUserSettingsRootObjectUpdate = false;
                    return rootUserSettings;
                }
                catch (Exception ex)
                {
                    // An exception leaves rootUserSettings and the update flag as they were when
                    // it was thrown, and the getter returns null.
                    DebugLogger.LogError(ex);
                    DebugLogger.LogDebug(ex.Message);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the value of RootSystemSettings
        /// </summary>
        public static RootSettings iG4TFSSystemSettings
        {
            get
            {
                // Follows the same cache-then-reload rule as iG4TFSSettings, governed by
                // IsSystemSettingsRootObjectUpdate, but with no file fallback and no retry.
                DebugLogger.LogDebug("Common.iG4TFSSystemSettings:Start");
                try
                {
                    // Returns the cached object unless the update flag is set; a null cache also
                    // forces a read from Redis.
                    if (rootSystemSettings != null && !IsSystemSettingsRootObjectUpdate) { return rootSystemSettings; }
                    // System settings come only from Redis under CONST_SYSTEM_SETTINGS; nothing
                    // here writes that key.
                    string data = RedisHelper.LoadFromCache(CONST_SYSTEM_SETTINGS);
                    // Blank cache data returns null early, leaving the update flag set and the
                    // previous rootSystemSettings value in the field.
                    if (string.IsNullOrEmpty(data) || string.IsNullOrWhiteSpace(data)) { return null; }
                    // JSON that fails to deserialize stores null in the field, so the next access
                    // reads Redis again.
                    rootSystemSettings = GetiG4TfsSettings(data);
                    IsSystemSettingsRootObjectUpdate = false;
                    DebugLogger.LogDebug("Common.iG4TFSSystemSettings:End");
                    return rootSystemSettings;
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                    DebugLogger.LogDebug(ex.Message);
                }

                // Reached only after a caught exception; the success and blank-data paths return
                // earlier.
                DebugLogger.LogDebug("Common.iG4TFSSystemSettings:End");
                return null;
            }
        }

        /// <summary>
        /// Gets the value of RootSettings
        /// </summary>
        /// <returns>RootSettings object</returns>
        private static RootSettings GetiG4TFSSettingsCore()
        {
            // Stays null when an exception is caught below, which the iG4TFSSettings getter treats
            // as a failed load and retries once.
            RootSettings tempRootUserSettings = null;
            try
            {
                //  Get Data from Redis..
                //  If data is not available get the data from document.
                string data = RedisHelper.LoadFromCache(SettingsHelper.CONST_USER_SETTINGS);
                
                // Redis is the first source; the file IG4TFSUserSettingCollection.json in
                // CommonUtility.WorkspaceFolder is read only when the cached value is null, empty
                // or whitespace.
                if (string.IsNullOrEmpty(data) || string.IsNullOrWhiteSpace(data))
                {
                    DebugLogger.LogInfo("Read data from iG4TfsSettings document");
                    string userSettingsPath = Path.Combine(CommonUtility.WorkspaceFolder, "IG4TFSUserSettingCollection.json");

                    // When the file does not exist, data keeps the blank value read from Redis,
                    // and deserialization below yields null.
                    if (File.Exists(userSettingsPath))
                    {
                        // The using block disposes the reader, and so closes the file, before the
                        // content is cached.
                        using (StreamReader commonSettingsFile = new StreamReader(userSettingsPath))
                        {
                            data = commonSettingsFile.ReadToEnd();
                        }
                    }

                    // Writes the file content back to Redis so later loads skip the file; this
                    // also runs when the file was missing, caching whatever blank value data
                    // holds.
                    RedisHelper.SaveInCache(CONST_USER_SETTINGS, data);
                }
                else
                {
                    // A non-blank cached value is used as is, even if it later fails to
                    // deserialize; the getter's retry handles that case.
                    DebugLogger.LogInfo("Get data from redis at key: iG4TFSSettings");
                }

                // Blank or undeserializable JSON gives null here because GetiG4TfsSettings handles
                // those cases itself instead of throwing.
                tempRootUserSettings = GetiG4TfsSettings(data);
            }
            catch (Exception ex)
            {
                // Exceptions from Redis or file access are logged, and null is returned to the
                // getter.
                DebugLogger.LogError(ex);
                DebugLogger.LogError("at GetiG4TFSSettingsCore()");
            }

            return tempRootUserSettings;
        }

        /// <summary>
        /// Joins the Value of each ConfigField with commas: values Title, State and Priority build
        /// "Title,State,Priority,", and dropping the last character yields "Title,State,Priority".
        /// An empty list returns string.Empty; a null list throws NullReferenceException, which the
        /// calling methods catch.
        /// </summary>
        private static string GetWiFields(List<ConfigField> configFields)
        {
            string result = string.Empty;
            if (configFields.Count > 0)
            {
                foreach (ConfigField cf in configFields)
                {
                    result += cf.Value + ",";
                }

                // The Count > 0 check guarantees at least one trailing comma, so Length - 1 is
                // never negative and only that last comma is removed.
                result = result.Substring(0, result.Length - 1);
            }

            return result;
        }

        /// <summary>
        /// Deserializes a JSON into a RootSettings object.
        /// </summary>
        /// <param name="json">JSON string</param>
        /// <returns>Root Settings object.</returns>
        public static RootSettings GetiG4TfsSettings(string json)
        {
            DebugLogger.LogDebug("Common.GetiG4TfsSettings:Start");
            try
            {
                // Null or empty input skips deserialization and falls through to the null return
                // at the end.
                if (!string.IsNullOrEmpty(json) || !string.IsNullOrWhiteSpace(json))
                {
                    // ModuleConverter is passed to Json.NET for this read; JSON whose root
                    // deserializes to nothing, such as the literal null, also falls through to the
                    // null return.
                    RootSettings result = JsonConvert.DeserializeObject<RootSettings>(json, new ModuleConverter());
                    if (result != null)
                    {
                        DebugLogger.LogDebug("Common.GetiG4TfsSettings:End");
                        return result;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Malformed JSON makes Json.NET throw; the exception is logged here and the method
                // returns null rather than rethrowing.
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
                DebugLogger.LogError("the data is corrupt in redis at key: iG4TFSSettings");
            }

            DebugLogger.LogDebug("Common.GetiG4TfsSettings:End");
            return null;
        }

        /// <summary>
        /// Serializes the RootSettings object instance into a JSON string. 
        /// </summary>
        /// <param name="rootSettings">Root Settings object</param>
        /// <returns>JSON string</returns>
        public static string GetiG4TfsSettingsString(RootSettings rootSettings)
        {
            DebugLogger.LogDebug("Common.GetiG4TfsSettingsString:Start");
            try
            {
                // A null rootSettings, an empty serialization result or an exception all return
                // string.Empty, so callers cannot tell these cases apart from the return value.
                if (rootSettings != null)
                {
                    // Serialization uses Json.NET defaults, without the ModuleConverter that
                    // GetiG4TfsSettings applies when reading.
                    string result = JsonConvert.SerializeObject(rootSettings);
                    if (!string.IsNullOrEmpty(result))
                    {
                        DebugLogger.LogDebug("Common.GetiG4TfsSettingsString:End");
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }

            DebugLogger.LogDebug("Common.GetiG4TfsSettingsString:End");
            return string.Empty;
        }

        /// <summary>
        /// Get General user setting
        /// </summary>
        /// <param name="key">key defined</param>
        /// <param name="constant">constant defined</param>
        /// <returns>value defined</returns>
        public static string GetGeneralUserSettings(string key, SettingsType constant, string collectionName, string collectionId)
        {
            // Returns the value for key from GeneralSettings: string.Empty on a blank key, missing
            // root settings, no match or an exception, and null only when root settings exist but
            // no GeneralSettings is found. Lookup runs in two stages: the first chain of
            // SettingsType branches returns early for its own keys, and whatever falls through
            // reaches the feature-list search further down.
            try
            {
                // Validate key not be blank
                if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(key)) { return string.Empty; }

                // Get iG4TFS Settings
                RootSettings tempRootUserSettings = SettingsHelper.iG4TFSSettings;

                // Stays null when neither branch below finds GeneralSettings, which leads to the
                // null return.
                GeneralSettings generalSettings = null;
                if (tempRootUserSettings != null)
                {
                    // In embed mode GeneralSettings come from the collection whose Id equals
                    // collectionId; otherwise they come from the root UserSettings.
                    bool isEmbed = CommonUtility.HasConfigurationState(ConfigurationStateFields.Embed);
                    if (isEmbed)
                    {
                        if (tempRootUserSettings.CollectionSettings != null)
                        {
                            // Find returns the first collection whose Id compares equal under the
                            // current culture, or null;
                            // SetDefaultValuesToEmptyFeaturesInCollectionSettings is called with
                            // that result even when it is null.
                            CollectionSettings collectionSetting = tempRootUserSettings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);
                            CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSetting);
                            if (collectionSetting != null && collectionSetting.UserSettings != null && collectionSetting.UserSettings.GeneralSettings != null)
                            {
                                // The as cast yields null when the stored object is not a
                                // GeneralSettings instance, which also ends in the null return.
                                generalSettings = collectionSetting.UserSettings.GeneralSettings as GeneralSettings;
                            }
                        }
                    }
                    else
                    {
                        // Outside embed mode any collection list is ignored and only the root
                        // UserSettings are read.
                        if (tempRootUserSettings.UserSettings != null && tempRootUserSettings.UserSettings.GeneralSettings != null)
                        {
                            generalSettings = tempRootUserSettings.UserSettings.GeneralSettings as GeneralSettings;
                        }

                    }

                    if (generalSettings != null)
                    {
                        List<Feature> features;

                        // Check whether constant is GeneralSettings
                        if (constant == SettingsType.WorkItemProperty)
                        {
                            // Check whether key is equal with constant key WorkitemDisplayProperties 
                            if (string.Compare(key, WORK_ITEM_DISPLAY_PROPERTIES, StringComparison.CurrentCulture) == 0)
                            {
                                // Only a non-empty display-field list returns here; otherwise
                                // control falls through to the WorkItemProperty feature search
                                // below, where the key is matched by ConfigField name.
                                if (generalSettings.WorkitemDisplayFields != null && generalSettings.WorkitemDisplayFields.ConfigField != null &&
                                    generalSettings.WorkitemDisplayFields.ConfigField.Count > 0)
                                {
                                    List<ConfigField> workitemDisplayFields = generalSettings.WorkitemDisplayFields.ConfigField;


                                    DebugLogger.LogInfo("config fields for WorkitemDisplayFields : " + workitemDisplayFields);

                                    // All display-field values come back as one comma-separated
                                    // string, in configuration order.
                                    string result = GetWiFields(workitemDisplayFields);

                                    DebugLogger.LogInfo("config field value for WorkitemDisplayFields : " + result);

                                    return result;
                                }
                            }
                            else if (string.Compare(key, WORK_ITEM_DISPLAY_PROPERTIES_COMPARE, StringComparison.CurrentCulture) == 0)
                            {
                                // The compare key reads WiFieldsForCompare instead of
                                // WorkitemDisplayFields; an empty or missing list falls through
                                // the same way.
                                if (generalSettings.WiFieldsForCompare != null && generalSettings.WiFieldsForCompare.ConfigField != null && generalSettings.WiFieldsForCompare.ConfigField.Count > 0)
                                {
                                    return GetWiFields(generalSettings.WiFieldsForCompare.ConfigField);
                                }
                            }
                        }
                        else if (constant == SettingsType.AutoSaveSettings)
                        {
                            if (string.Compare(key, CONST_FILE_AUTO_SAVE, StringComparison.CurrentCulture) == 0)
                            {
                                // Returns every auto-save value joined by commas; a missing
                                // AutoSaveSettings or ConfigField throws here, and the catch below
                                // logs it and returns string.Empty.
                                return GetWiFields(generalSettings.AutoSaveSettings.ConfigField);
                            }
                        }

                        else if (constant == SettingsType.PermissionsSettings)
                        {
                            if (string.Compare(key, CONST_RM_APPLY_PERMISSIONS, StringComparison.CurrentCulture) == 0)
                            {
                                // Only the field whose Name equals the key is used, wrapped in a
                                // one-item list so GetWiFields returns just its Value with no
                                // comma; no match falls through to the feature search.
                                ConfigField configfield = generalSettings.PermissionsSettings.ConfigField.Find(x => x.Name == CONST_RM_APPLY_PERMISSIONS);
                                if (configfield != null)
                                {
                                    return GetWiFields(new List<ConfigField>() { configfield});
                                }
                            }
                            else if (string.Compare(key, CONST_RM_APPLY_COPILOT_PERMISSIONS, StringComparison.CurrentCulture) == 0)
                            {
                                // Same single-field lookup for the copilot permission key.
                                ConfigField configfield = generalSettings.PermissionsSettings.ConfigField.Find(x => x.Name == CONST_RM_APPLY_COPILOT_PERMISSIONS);
                                if (configfield != null)
                                {
                                    return GetWiFields(new List<ConfigField>() { configfield });
                                }
                            }
                        }   
                        else if (constant == SettingsType.ConfigParamsDefaultField)
                        {
                            // The key doubles as the field name: "WorkItemField" and "IsEnable"
                            // each return the Value of the first ConfigParamsDefaultField entry
                            // with that Name.
                            if (string.Compare(key, "WorkItemField", StringComparison.CurrentCulture) == 0)
                            {
                                List<ConfigField> configParam = generalSettings.ConfigParamsDefaultField.ConfigField;
                                for (int i = 0; i < configParam.Count; i++)
                                {
                                    if (configParam[i].Name == key)
                                    {
                                        return configParam[i].Value;
                                    }
                                }
                            }

                            // Runs independently of the previous check; for a given key at most
                            // one of the two conditions can hold.
                            if (string.Compare(key, "IsEnable", StringComparison.CurrentCulture) == 0)
                            {
                                List<ConfigField> configParam = generalSettings.ConfigParamsDefaultField.ConfigField;
                                for (int i = 0; i < configParam.Count; i++)
                                {
                                    if (configParam[i].Name == key)
                                    {
                                        return configParam[i].Value;
                                    }
                                }
                            }
                        }
                        else if(constant == SettingsType.DatePatternField)
                        {
                            if (string.Compare(key, "DatePattern", StringComparison.CurrentCulture) == 0)
                            {
                                // Only the first entry named DatePattern is used; entries with
                                // other names are logged and skipped.
                                List<ConfigField> datePattern = generalSettings.DatePattern.ConfigField;
                                for (int i=0; i<datePattern.Count; i++)
                                {
                                    if (datePattern[i].Name == key)
                                    {
                                        string pattern = datePattern[i].Value;
                                        // A null, empty or whitespace Value is replaced: a value
                                        // of "  " trims to "" and the method returns
                                        // "dd-MMM-yyyy".
                                        if (string.IsNullOrEmpty(pattern) || string.IsNullOrEmpty(pattern.Trim())) 
                                        { 
                                            DebugLogger.LogDebug("Following key: " + key + " value: " + pattern + ", is null or empty");
                                            pattern = "dd-MMM-yyyy";
                                            DebugLogger.LogDebug("Default DatePattern: dd-MMM-yyyy is set");
                                        }
                                        return pattern;
                                    }
                                    else
                                    {
                                        // Logged once for each earlier entry with a different
                                        // Name; the loop keeps scanning.
                                        DebugLogger.LogDebug("Following key: " + key + " not match with config field name");
                                    }
                                }
                            }
                            else
                            {
                                // A key other than "DatePattern" under this type only logs, then
                                // falls through to the feature-list stage.
                                DebugLogger.LogDebug("Following key: " + key + " not match with CONST_DATE_PATTERN_FIELD");
                            }
                        }
                        else if (constant == SettingsType.TimePatternField)
                        {
                            if (string.Compare(key, "TimePattern", StringComparison.CurrentCulture) == 0)
                            {
                                // Mirrors the DatePattern lookup: first entry named TimePattern,
                                // with the same blank-value handling.
                                List<ConfigField> timePattern = generalSettings.TimePattern.ConfigField;
                                for (int i = 0; i < timePattern.Count; i++)
                                {
                                    if (timePattern[i].Name == key)
                                    {
                                        string pattern = timePattern[i].Value;
                                        if (string.IsNullOrEmpty(pattern) || string.IsNullOrEmpty(pattern.Trim())) 
                                        { 
                                            DebugLogger.LogDebug("Following key: " + key + " value: " + pattern + ", is null or empty");
                                            // A blank TimePattern value such as "" returns
                                            // "hh:mm:ss tt" instead.
                                            pattern = "hh:mm:ss tt";
                                            DebugLogger.LogDebug("Default TimePattern: hh:mm:ss tt is set");
                                        }
                                        return pattern;
                                    }
                                    else
                                    {
                                        DebugLogger.LogDebug("Following key: " + key + " not match with config field name");
                                    }
                                }
                            }
                            else
                            {
                                DebugLogger.LogDebug("Following key: " + key + " not match with CONST_TIME_PATTERN_FIELD");
                            }
                        }
                        else if (constant == SettingsType.DateTimePatternConfigurations)
                        {
                            // IsUtcApply and IsTimeStampShow are both read from the
                            // DateTimePatternConfigurations list; each returns the Value of the
                            // first entry with the matching Name, and any other key only produces
                            // debug logs.
                            if (string.Compare(key, "IsUtcApply", StringComparison.CurrentCulture) == 0)
                            {
                                List<ConfigField> utcFlag = generalSettings.DateTimePatternConfigurations.ConfigField;
                                for (int i = 0; i < utcFlag.Count; i++)
                                {
                                    if (utcFlag[i].Name == key)
                                    {
                                        return utcFlag[i].Value;
                                    }
                                }
                            }
                            else
                            {
                                DebugLogger.LogDebug("Following key: " + key + " not match with CONST_DATE_TIME_CONFIG_UTC");
                            }
                            // Checked even after the IsUtcApply branch ran, so a missing
                            // IsUtcApply entry also logs the not-matched message below.
                            if (string.Compare(key, "IsTimeStampShow", StringComparison.CurrentCulture) == 0)
                            {
                                List<ConfigField> isTimeStampShow = generalSettings.DateTimePatternConfigurations.ConfigField;
                                for (int i = 0; i < isTimeStampShow.Count; i++)
                                {
                                    if (isTimeStampShow[i].Name == key)
                                    {
                                        return isTimeStampShow[i].Value;
                                    }
                                    else
                                    {
                                        DebugLogger.LogDebug("Following key: " + key + " not match with config field name");
                                    }
                                }
                            }
                            else
                            {
                                DebugLogger.LogDebug("Following key: " + key + " not match with CONST_DATE_TIME_CONFIG_TIME_STAMP_SHOW");
                            }
                        }


                        // Get All the features.
                        features = new List<Feature>();
                        // Reached only when the SettingsType branches above returned nothing; for
                        // WorkItemProperty this stage resolves keys other than the two
                        // display-property names.
                        features = generalSettings.GetFeatureList();

                        // Check whether constant is GeneralSettings
                        if (constant == SettingsType.WorkItemProperty)
                        {
                            // Features are searched in list order and the first ConfigField whose
                            // Name equals key wins, so a name present in two features resolves to
                            // the earlier one.
                            if (features != null && features.Count > 0)
                            {
                                foreach (var item in features)
                                {
                                    if (item != null && item.ConfigField != null)
                                    {
                                        // Find as per the "Name = 'key'"
                                        var cf = item.ConfigField.Find(delegate (ConfigField configField) { return configField.Name == key; });
                                        DebugLogger.LogInfo("config fields for WorkitemDisplayFields : " + cf);

                                        // If data exists return the value 
                                        if (cf != null)
                                        {
                                            DebugLogger.LogInfo("config field value for WorkitemDisplayFields : " + cf.Value);

                                            // Returns null when the matched field has a null
                                            // Value.
                                            return cf.Value;
                                        }
                                    }
                                }
                            }
                        }
                        else if (constant == SettingsType.Field)
                        {
                            // For SettingsType.Field the key is matched against RelationLinkType
                            // names, not ConfigField names.
                            if (features != null && features.Count > 0)
                            {
                                foreach (var item in features)
                                {
                                    if (item.RelationLinkType != null)
                                    {
                                        var cf = item.RelationLinkType.Find(delegate (RelationLinkType rel) { return rel.Name == key; });

                                        if (cf != null)
                                        {
                                            // The first feature containing a RelationLinkType with
                                            // that Name supplies the value.
                                            return cf.Value;
                                        }
                                    }
                                }
                            }
                        }
                        else if (constant == SettingsType.CompareLinksConfigurations)
                        {
                            // GetMultipleLinkTypes and GetLinkComparisonValue read through this
                            // branch; a matching field with a null Value falls through to
                            // string.Empty.
                            if (generalSettings.CompareLinksConfigurations != null && generalSettings.CompareLinksConfigurations.ConfigField.Count > 0)
                            {
                                var cf = generalSettings.CompareLinksConfigurations.ConfigField.Find(delegate (ConfigField rel) { return rel.Name == key; });
                                if (cf?.Value != null)
                                {
                                    return cf.Value;
                                }
                            }
                        }
                        else if (constant == SettingsType.TablePropertiesConfigurations)
                        {
                            // TablePropertiesConfigurations follows the same name lookup and
                            // null-Value rule.
                            if (generalSettings.TablePropertiesConfigurations != null && generalSettings.TablePropertiesConfigurations.ConfigField.Count > 0)
                            {
                                var cf = generalSettings.TablePropertiesConfigurations.ConfigField.Find(delegate (ConfigField rel) { return rel.Name == key; });
                                if (cf?.Value != null)
                                {
                                    return cf.Value;
                                }
                            }
                        }
                    }
                    else { return null; }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any lookup above, including missing intermediate objects, are
                // logged and turned into string.Empty.
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }

            DebugLogger.LogDebug("Common.GetGeneralUserSettings:End");
            return string.Empty;
        }

        public static Dictionary<string, string> GetSettingsFromGeneralSettings(SettingsType constant, string collectionName, string collectionId)
        {
            // Returns every ConfigField of ConfigureEmailSettings as Name-to-Value pairs; only
            // SettingsType.EmailConfigurationSettings is handled, and any other type, missing root
            // or GeneralSettings, or an exception returns null.
            DebugLogger.LogStart("SettingsHelper", "GetSettingsFromGeneralSettings");
            try
            {
                // Returned empty when GeneralSettings exist but hold no email fields, so callers
                // can tell "no fields" from "no settings".
                Dictionary<string, string> result = new Dictionary<string, string>();

                // Get iG4TFS Settings
                RootSettings tempRootUserSettings = iG4TFSSettings;
                if (tempRootUserSettings != null)
                {
                    bool isEmbed = CommonUtility.HasConfigurationState(ConfigurationStateFields.Embed);
                    GeneralSettings generalSettings = null;
                    if (isEmbed)
                    {
                        // A null CollectionSettings list or, outside embed mode, a null
                        // UserSettings throws here, and the catch turns that into a null return.
                        CollectionSettings collectionSetting = tempRootUserSettings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);
                        CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSetting);
                        if (collectionSetting != null)
                        {
                            generalSettings = collectionSetting.UserSettings.GeneralSettings as GeneralSettings;
                        }
                    }
                    else
                    {
                        generalSettings = tempRootUserSettings.UserSettings.GeneralSettings as GeneralSettings;
                    }

                    // The collection and GeneralSettings are resolved before this check, so those
                    // lookups also run for types that end up returning null.
                    if (constant == SettingsType.EmailConfigurationSettings)
                    {
                        if (generalSettings != null)
                        {
                            if (generalSettings.ConfigureEmailSettings != null && generalSettings.ConfigureEmailSettings.ConfigField != null)
                            {
                                List<ConfigField> configFields = generalSettings.ConfigureEmailSettings.ConfigField;
                                if (configFields != null)
                                {
                                    foreach (ConfigField item in configFields)
                                    {
                                        // Dictionary.Add throws ArgumentException on a duplicate
                                        // Name, so two email fields with the same name make the
                                        // whole method return null.
                                        result.Add(item.Name, item.Value);
                                    }
                                }
                            }
                            // Returns before the LogEnd call below, so only failure paths log the
                            // end marker.
                            return result;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SettingsHelper", "GetSettingsFromGeneralSettings");
            return null;
        }

        /// <summary>
        /// Get Baseline user setting
        /// </summary>
        /// <param name="key">key defined</param>
        /// <param name="constant">constant defined</param>
        /// <returns>value defined</returns>
        public static string GetBaselineNewUserSettings(string key, SettingsType constant, string collectionName, string collectionId)
        {
            // Reads baseline values only from the collection whose Id matches collectionId,
            // whatever the Embed state; the root UserSettings are not consulted. A blank key, no
            // match or an exception returns string.Empty.
            DebugLogger.LogDebug("Common.GetBaselineNewUserSettings:Start");
            try
            {
                // Validate key not be blank
                if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(key)) { return string.Empty; }

                // Get iG4TFS Settings
                RootSettings tempRootUserSettings = SettingsHelper.iG4TFSSettings;

                BaselineSettings baselineSettings = null;
                if (tempRootUserSettings != null)
                {
                    if (tempRootUserSettings.CollectionSettings != null)
                    {
                        CollectionSettings collectionSetting = tempRootUserSettings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);
                        CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSetting);
                        // Each level is null-checked, so a missing collection, UserSettings or
                        // BaselineSettings leads to string.Empty instead of an exception.
                        if (collectionSetting != null && collectionSetting.UserSettings != null && collectionSetting.UserSettings.BaselineSettings != null)
                        {
                            baselineSettings = collectionSetting.UserSettings.BaselineSettings as BaselineSettings;
                        }
                    }

                    if (baselineSettings != null)
                    {
                        // Check whether constant is GeneralSettings
                        if (constant == SettingsType.WorkItemProperty)
                        {
                            // Check whether key is equal with constant key WorkItemDisplayPropertiesForCompare 
                            if (string.Compare(key, WORK_ITEM_DISPLAY_PROPERTIES_COMPARE, StringComparison.CurrentCulture) == 0)
                            {
                                if (baselineSettings.WiFieldsForCompareBaseline != null && baselineSettings.WiFieldsForCompareBaseline.ConfigField != null &&
                                    baselineSettings.WiFieldsForCompareBaseline.ConfigField.Count > 0)
                                {
                                    // The values are joined with commas exactly as GetWiFields
                                    // does: values A and B give "A,B".
                                    List<ConfigField> wiForCompare = baselineSettings.WiFieldsForCompareBaseline.ConfigField;
                                    string resultWi = string.Empty;
                                    if (wiForCompare.Count > 0)
                                    {
                                        foreach (ConfigField cf in wiForCompare)
                                        {
                                            resultWi += cf.Value + ",";
                                        }

                                        resultWi = resultWi.Substring(0, resultWi.Length - 1);

                                        DebugLogger.LogDebug("Common.GetBaselineNewUserSettings:End");
                                        return resultWi;
                                    }
                                }
                            }
                            else if (string.Compare(key, WORK_ITEM_DISPLAY_PROPERTIES, StringComparison.CurrentCulture) == 0)
                            {
                                // Under baseline settings the display-properties key reads
                                // WorkitemDisplayFields, joined the same way.
                                if (baselineSettings.WorkitemDisplayFields != null && baselineSettings.WorkitemDisplayFields.ConfigField != null &&
                                    baselineSettings.WorkitemDisplayFields.ConfigField.Count > 0)
                                {
                                    List<ConfigField> workitemDisplayFields = baselineSettings.WorkitemDisplayFields.ConfigField;
                                    string result = string.Empty;
                                    if (workitemDisplayFields.Count > 0)
                                    {
                                        foreach (ConfigField cf in workitemDisplayFields)
                                        {
                                            result += cf.Value + ",";
                                        }

                                        result = result.Substring(0, result.Length - 1);

                                        DebugLogger.LogDebug("Common.GetBaselineNewUserSettings:End");
                                        return result;
                                    }
                                }
                            }
                        }
                        else if (constant == SettingsType.Field)
                        {
                            // Baseline Field keys search ConfigField names across the feature list
                            // with a current-culture comparison; matches with a null Value are
                            // skipped, so later features are still tried.
                            List<Feature> features = new List<Feature>();
                            // Get All the features.
                            features = baselineSettings.GetFeatureList();

                            if (features != null && features.Count > 0)
                            {
                                foreach (var item in features)
                                {
                                    if (item != null && item.ConfigField != null)
                                    {
                                        // Find as per the "Name = 'key'"
                                        var cf = item.ConfigField.Find(delegate (ConfigField configField) { return string.Compare(configField.Name, key, StringComparison.CurrentCulture) == 0; });

                                        // If data exists return the value 
                                        if (cf != null && cf.Value != null)
                                        {
                                            DebugLogger.LogDebug("Common.GetBaselineNewUserSettings:End");
                                            return cf.Value;
                                        }
                                    }
                                }
                            }
                        }
                        else if (constant == SettingsType.ConfigField)
                        {
                            // SettingsType.ConfigField reads only SectionsConfigurations; the
                            // first entry with the key as Name and a non-null Value wins.
                            if (baselineSettings.SectionsConfigurations != null && baselineSettings.SectionsConfigurations.ConfigField != null && baselineSettings.SectionsConfigurations.ConfigField.Count > 0)
                            {
                                var cf = baselineSettings.SectionsConfigurations.ConfigField.Find(delegate (ConfigField rel) { return rel.Name == key; });
                                if (cf != null && cf.Value != null)
                                {
                                    DebugLogger.LogDebug("Common.GetBaselineNewUserSettings:End");
                                    return cf.Value;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }

            DebugLogger.LogDebug("Common.GetBaselineNewUserSettings:End");
            return string.Empty;
        }

        /// <summary>
        /// Get Review user setting
        /// </summary>
        /// <param name="key">key defined</param>
        /// <param name="constant">constant defined</param>
        /// <returns>value defined</returns>
        public static string GetReviewNewUserSettings(string key, SettingsType constant, string collectionName, string collectionId)
        {
            // Only SettingsType.Field is served; any other type, a blank key or no match returns
            // string.Empty.
            DebugLogger.LogDebug("Common.GetReviewNewUserSettings:Start");
            try
            {
                // Validate key not be blank
                if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(key)) { return string.Empty; }

                // Get iG4TFS Settings
                RootSettings tempRootUserSettings = SettingsHelper.iG4TFSSettings;

                if (tempRootUserSettings != null)
                {
                    ReviewManagementSettings REVIEWSettings = null;

                    // A null CollectionSettings list throws here and the catch returns
                    // string.Empty.
                    CollectionSettings collectionSetting = tempRootUserSettings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);
                    CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSetting);
                    if (collectionSetting != null && collectionSetting.UserSettings != null && collectionSetting.UserSettings.ReviewManagementSettings != null)
                    {
                        REVIEWSettings = collectionSetting.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                    }

                    // A collection without ReviewManagementSettings leaves REVIEWSettings null and
                    // skips the search.
                    if (REVIEWSettings != null && constant == SettingsType.Field)
                    {
                        List<Feature> features = new List<Feature>();
                        // Get All the features.
                        features = REVIEWSettings.GetFeatureList();

                        if (features != null && features.Count > 0)
                        {
                            foreach (var item in features)
                            {
                                if (item != null && item.ConfigField != null)
                                {
                                    // Find as per the "Name = 'key'"
                                    var cf = item.ConfigField.Find(delegate (ConfigField configField) { return string.Compare(configField.Name, key, StringComparison.CurrentCulture) == 0; });

                                    // If data exists return the value 
                                    if (cf != null)
                                    {
                                        DebugLogger.LogDebug("Common.GetReviewNewUserSettings:End");
                                        // Unlike the baseline lookup, a matching field with a null
                                        // Value returns null instead of continuing the search.
                                        return cf.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }

            DebugLogger.LogDebug("Common.GetReviewNewUserSettings:End");
            return string.Empty;
        }
        #endregion property(ies)


        public static bool ConsiderLinkAsChange(string collectionName, string collectionId){
            // The configuration state is tested with Embed and OM combined into one flag value;
            // when the test fails the method returns false without reading settings.
            bool isEmbed = CommonUtility.HasConfigurationState(ConfigurationStateFields.Embed | ConfigurationStateFields.OM);
            bool result = false;
            if (isEmbed)
            {
                RootSettings tempRootUserSettings = SettingsHelper.iG4TFSSettings;
                if (tempRootUserSettings != null && tempRootUserSettings.CollectionSettings != null)
                {
                    // No try block surrounds this method, so exceptions from the lookup reach the
                    // caller.
                    CollectionSettings collectionSetting = tempRootUserSettings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);
                    CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSetting);
                    if (collectionSetting?.UserSettings?.GeneralSettings != null)
                    {
                        // True only when the collection's GeneralSettings contain a
                        // CompareLinksConfigurations field named CompareLinksConfigurations with a
                        // non-empty Value; any such value counts, "false" included. The
                        // null-conditional chain turns each missing level into null, which gives
                        // false.
                        ConfigField configField = (collectionSetting.UserSettings.GeneralSettings as GeneralSettings)?.CompareLinksConfigurations?.ConfigField?.Find(item => item.Name == CONST_COMPARE_LINKS_CONFIGURATIONS);
                        if (configField != null && !string.IsNullOrEmpty(configField.Value))
                        {
                            result = true;
                        }
                    }
                }
            }

            return result;
        }
        
#pragma warning restore
        /// <summary>
        /// To get SMTP Congiguration from embedded admin panael change setting window(Email configuration settings)
        /// </summary>
        /// <param name="smtpSection">smtpSection Object</param>
        /// <returns>SmtpSection from admin panel</returns>
        public static SmtpSection GetSmtpSectionFromAdminPanel(SmtpSection smtpSection, string collectionName, string collectionId)
        {
            // Returns the given smtpSection unchanged unless the admin email settings are
            // complete; in that case a new SmtpSection built from them is returned instead.
            Dictionary<string, string> configValueDict = GetSettingsFromGeneralSettings(SettingsType.EmailConfigurationSettings, collectionName, collectionId);
            if (configValueDict != null)
            {
                string outGoingMailServer = null;
                string outGoingServer = null;
                string userName = null;
                string password = null;
                string enableSsl = null;
                string fromEmailAddrs = null;
                // A missing key leaves its local null, which the completeness checks below treat
                // like an empty value.
                if (configValueDict.ContainsKey("OutgoingMailServer"))
                {
                    outGoingMailServer = configValueDict["OutgoingMailServer"];
                }
                if (configValueDict.ContainsKey("OutgoingServer"))
                {
                    outGoingServer = configValueDict["OutgoingServer"];
                }
                if (configValueDict.ContainsKey("Username"))
                {
                    userName = configValueDict["Username"];
                }
                if (configValueDict.ContainsKey("Password"))
                {
                    password = configValueDict["Password"];
                }
                if (configValueDict.ContainsKey("EnableSSL"))
                {
                    enableSsl = configValueDict["EnableSSL"];
                }
                if (configValueDict.ContainsKey("FromEmailAddress"))
                {
                    fromEmailAddrs = configValueDict["FromEmailAddress"];
                }
                bool enableSslValue;
                // TryParse gives false for null, empty or unrecognized text and accepts "true" or
                // "false" in any letter case, so a value of "yes" is treated as SSL off.
                bool.TryParse(enableSsl, out enableSslValue);
                bool canReadAdminConfig = false;
                if (enableSslValue)
                {
                    // With SSL on, username and password are required in addition to host, port
                    // and sender address; with SSL off, host, port and sender are enough.
                    if (!string.IsNullOrEmpty(outGoingMailServer) && !string.IsNullOrEmpty(outGoingServer) && !string.IsNullOrEmpty(fromEmailAddrs)
                        && !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                    {
                        canReadAdminConfig = true;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(outGoingMailServer) && !string.IsNullOrEmpty(outGoingServer) && !string.IsNullOrEmpty(fromEmailAddrs))
                    {
                        canReadAdminConfig = true;
                    }
                }
                if (canReadAdminConfig)
                {
                    // The incoming smtpSection is replaced rather than modified, so none of its
                    // values carry over.
                    smtpSection = new SmtpSection();
                    smtpSection.From = fromEmailAddrs;
                    smtpSection.Network.UserName = userName;
                    smtpSection.Network.Host = outGoingMailServer;
                    // OutgoingServer holds the port: "587" becomes 587; a non-numeric value throws
                    // FormatException, which this method does not catch.
                    smtpSection.Network.Port = System.Convert.ToInt32(outGoingServer);
                    // The stored password is decrypted with CommonUtility.DecryptString, using
                    // that class's passphrase, salt and init-vector constants, before it is
                    // assigned.
                    password = Common.CommonUtility.DecryptString(password, Common.CommonUtility.CONST_ENC_PASSPHRASE, Common.CommonUtility.CONST_ENC_SALT_VALUE, "MD5", 3, Common.CommonUtility.CONST_ENC_INIT_VECTOR, 256);
                    smtpSection.Network.Password = password;
                    smtpSection.Network.EnableSsl = enableSslValue;
                }
            }
            return smtpSection;
        }

        /// <summary>
        /// To read config field for given key under general settings, also groups config fields on the basis of "Others"
        /// </summary>
        /// <param name="constant">For which we are reading the data</param>
        /// <param name="collectionName">Collection name</param>
        /// <param name="collectionId">Collection guid</param>
        /// <param name="key">key which need to be read</param>
        /// <returns>dictionary grouping config fields on the basis of others</returns>
        public static Dictionary<string, List<string>> GetPropertiesFromAdminPanel(SettingsType constant, string collectionName, string collectionId, string key)
        {
            // Groups non-empty field values by the Value of each field's Others entry named
            // "Type", with "Any" when there is none: fields Title (Type Bug), State (no Type) and
            // Priority (Type Bug) give {"Bug": ["Title", "Priority"], "Any": ["State"]}. Keys
            // other than the two display-property names leave the dictionary empty.
            Dictionary<string, List<string>> wiFieldsCollection = new Dictionary<string, List<string>>();
            try
            {
                RootSettings tempRootUserSettings = SettingsHelper.iG4TFSSettings;
                if (tempRootUserSettings != null)
                {
                    bool isEmbed = CommonUtility.HasConfigurationState(ConfigurationStateFields.Embed);
                    GeneralSettings generalSettings = null;
                    if (isEmbed)
                    {
                        // This lookup compares collection Ids with InvariantCulture, while the
                        // other methods use CurrentCulture.
                        CollectionSettings collectionSetting = tempRootUserSettings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.InvariantCulture) == 0);
                        Common.CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSetting);
                        if (collectionSetting != null)
                        {
                            generalSettings = collectionSetting.UserSettings.GeneralSettings as GeneralSettings;
                        }
                    }
                    else
                    {
                        generalSettings = tempRootUserSettings.UserSettings.GeneralSettings as GeneralSettings;
                    }

                    if (string.Compare(key, WORK_ITEM_DISPLAY_PROPERTIES, StringComparison.CurrentCulture) == 0)
                    {
                        // A null generalSettings throws here, and the catch returns the dictionary
                        // as built so far, still empty at this point.
                        if (generalSettings.WorkitemDisplayFields != null && generalSettings.WorkitemDisplayFields.ConfigField != null && generalSettings.WorkitemDisplayFields.ConfigField.Count > 0)
                        {
                            foreach (ConfigField cf in generalSettings.WorkitemDisplayFields.ConfigField)
                            {
                                if (cf != null && !string.IsNullOrEmpty(cf.Value))
                                {
                                    List<string> wiFields = new List<string>();
                                    string stateResult = string.Empty;
                                    Others others = new Others();

                                    List<Others> tempOthers = cf.Others;
                                    if (tempOthers != null)
                                    {
                                        // Find returns null when no entry is named "Type", and the
                                        // checks below then fall back to "Any".
                                        others = tempOthers.Find(t => t.Name == "Type");
                                    }

                                    if (others != null && !string.IsNullOrEmpty(others.Value))
                                    {
                                        stateResult = others.Value;
                                    }

                                    if (string.IsNullOrEmpty(stateResult))
                                    {
                                        stateResult = "Any"; //set default value 
                                    }

                                    // An existing group gets the value appended to its list; a new
                                    // type starts a one-item list. Values keep their configuration
                                    // order within each group.
                                    if (wiFieldsCollection.Keys.Contains(stateResult))
                                    {
                                        wiFields = wiFieldsCollection[stateResult];
                                        wiFields.Add(cf.Value);
                                        wiFieldsCollection[stateResult] = wiFields;
                                    }
                                    else
                                    {
                                        wiFields.Add(cf.Value);
                                        wiFieldsCollection.Add(stateResult, wiFields);
                                    }
                                }
                            }
                        }
                    }

                    // Same grouping for the compare fields; this branch checks generalSettings for
                    // null before reading it.
                    if (string.Compare(key, WORK_ITEM_DISPLAY_PROPERTIES_COMPARE, StringComparison.CurrentCulture) == 0)
                    {
                        if (generalSettings != null && generalSettings.WiFieldsForCompare != null)
                        {
                            List<ConfigField> wiForCompare = generalSettings.WiFieldsForCompare.ConfigField;
                            if (wiForCompare != null && wiForCompare.Count > 0)
                            {
                                foreach (ConfigField cf in wiForCompare)
                                {
                                    if (cf != null && !string.IsNullOrEmpty(cf.Value))
                                    {
                                        List<string> wiFields = new List<string>();
                                        string stateResult = string.Empty;
                                        Others others = new Others();

                                        List<Others> tempOthers = cf.Others;
                                        if (tempOthers != null)
                                        {
                                            others = tempOthers.Find(t => t.Name == "Type");
                                        }

                                        if (others != null && !string.IsNullOrEmpty(others.Value))
                                        {
                                            stateResult = others.Value;
                                        }

                                        if (string.IsNullOrEmpty(stateResult))
                                        {
                                            stateResult = "Any"; //set default value 
                                        }

                                        if (wiFieldsCollection.Keys.Contains(stateResult))
                                        {
                                            wiFields = wiFieldsCollection[stateResult];
                                            wiFields.Add(cf.Value);
                                            wiFieldsCollection[stateResult] = wiFields;
                                        }
                                        else
                                        {
                                            wiFields.Add(cf.Value);
                                            wiFieldsCollection.Add(stateResult, wiFields);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the partly filled dictionary is still returned.
                DebugLogger.LogError(ex);
            }
            return wiFieldsCollection;
        }

        /// <summary>
        /// To get the project GUID from user settings based on project name
        /// </summary>
        /// <param name="projectName">Name of the project</param>
        /// <param name="collectionName">Collection name</param>
        /// <param name="collectionId">Collection guid</param>
        /// <returns>Project GUID</returns>
        public static string GetProjectGuid(string projectName, string collectionName, string collectionId)
        {
            // Returns string.Empty when no GUID is found; the reason is written only to the error
            // log.
            DebugLogger.LogDebug("SettingsHelper.GetProjectGuid:: Start");
            RootSettings tempRootUserSettings = SettingsHelper.iG4TFSSettings;
            string result = string.Empty;

            if (tempRootUserSettings == null) { DebugLogger.LogError("Root settings are null"); }
            else
            {
                UserSettings userSettings = null;
                // In embed mode the GUID comes from the "ProjectGuid" Others entry of the
                // ConfigField that the GeneralSettings indexer returns for projectName; otherwise
                // it is parsed from the ProjectBasedGitRepoName setting.
                bool isEmbed = CommonUtility.HasConfigurationState(ConfigurationStateFields.Embed);
                if (isEmbed)
                {
                    if (tempRootUserSettings.CollectionSettings != null)
                    {
                        CollectionSettings collectionSetting = tempRootUserSettings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);
                        CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSetting);
                        if (collectionSetting != null && collectionSetting.UserSettings != null)
                        {
                            userSettings = collectionSetting.UserSettings;
                        }
                    }
                }
                else
                {
                    userSettings = tempRootUserSettings.UserSettings;
                }

                // Embed mode with null user or general settings skips this branch and reaches the
                // null-check logging below, never the ProjectBasedGitRepoName parsing.
                if (isEmbed && userSettings != null && userSettings.GeneralSettings != null)
                {
                    ConfigField projectConfigField = userSettings.GeneralSettings[projectName];
                    if (projectConfigField != null)
                    {
                        // A project field with a null Others list throws NullReferenceException,
                        // which this method does not catch.
                        Others projGuid = projectConfigField.Others.Find(oth => string.Compare(oth.Name, "ProjectGuid", StringComparison.CurrentCulture) == 0);
                        if (projGuid != null)
                        {
                            result = projGuid.Value;
                        }
                    }
                }
                else if (userSettings == null)
                {
                    DebugLogger.LogError("User settings are null");
                }
                else if (userSettings.GeneralSettings == null)
                {
                    DebugLogger.LogError("General settings in user settings are null");
                }
                else if (userSettings.GeneralSettings["ProjectBasedGitRepoName"] == null)
                {
                    DebugLogger.LogError("General settings in user settings did not contains ProjectBasedGitRepoName");
                }
                else if (string.IsNullOrEmpty(userSettings.GeneralSettings["ProjectBasedGitRepoName"].Value))
                {
                    DebugLogger.LogError("General settings in user settings ProjectBasedGitRepoName is null or empty.");
                }
                else if (userSettings.GeneralSettings["ProjectBasedGitRepoName"].Value.Split(';').Length == 0)
                {
                    DebugLogger.LogError("General settings in user settings ProjectBasedGitRepoName did not contains ';' to split.");
                }
                else
                {
                    // ProjectBasedGitRepoName holds "name|value" entries separated by ';': for
                    // "Alpha|g1;Beta|g2" and projectName "Beta", the Alpha pair sets then clears
                    // result, and the Beta pair keeps "g2" and stops the loop. Entries without
                    // exactly one '|' are skipped, and no match leaves result empty.
                    foreach (string str in userSettings.GeneralSettings["ProjectBasedGitRepoName"].Value.Split(';'))
                    {
                        string[] content = str.Split('|');
                        if (content.Length == 2)
                        {
                            string key = content[0];
                            result = content[1];

                            // A pair whose value equals the project name is cleared like a
                            // non-matching pair, and the search goes on.
                            if (key == projectName && result != projectName)
                            {
                                break;
                            }

                            result = string.Empty;
                        }
                    }
                }
            }

            DebugLogger.LogDebug("SettingsHelper.GetProjectGuid:: End");
            return result;
        }

        /// <summary>
        /// To get link types which to be compared while generating multiple link selction
        /// </summary>
        /// <param name="collectionName">collections name in which the team project exists</param>
        /// <returns>string contains link types</returns>
        public static List<string> GetMultipleLinkTypes(string collectionName, string collectionId)
        {
            DebugLogger.LogStart("SettingsHelper", "GetMultipleLinkTypes");
            // Outside the combined Embed and OM state the method returns an empty list without
            // reading settings.
            bool isEmbed = CommonUtility.HasConfigurationState(ConfigurationStateFields.Embed | ConfigurationStateFields.OM);
            List<string> linkTypesList = new List<string>();
            string linkTypes = null;
            if (isEmbed)
            {
                // Reads the value stored under the CompareLinksConfigurations name through
                // GetGeneralUserSettings, which returns string.Empty or null when nothing is
                // configured.
                linkTypes = GetGeneralUserSettings(SettingsHelper.CONST_COMPARE_LINKS_CONFIGURATIONS, SettingsType.CompareLinksConfigurations, collectionName, collectionId);
            }
            if (!string.IsNullOrEmpty(linkTypes))
            {
                // The value is split on commas with no trimming: "Parent,Child" gives ["Parent",
                // "Child"], while "Parent, Child" keeps the leading space in " Child".
                linkTypesList = linkTypes.Split(',').ToList<string>();
            }
            DebugLogger.LogEnd("SettingsHelper", "GetMultipleLinkTypes");
            return linkTypesList;
        }

        public static bool GetLinkComparisonValue(string collectionName, string collectionId, string fieldName)
        {
            DebugLogger.LogStart("SettingsHelper", "GetMultipleLinkTypes");
            bool isEmbed = CommonUtility.HasConfigurationState(ConfigurationStateFields.Embed | ConfigurationStateFields.OM);
            bool result = false;
            string fieldValue = null;
            if (isEmbed)
            {
                // fieldName is the Name of a field inside CompareLinksConfigurations; outside the
                // Embed and OM state it is not read and the result stays false.
                fieldValue = GetGeneralUserSettings(fieldName, SettingsType.CompareLinksConfigurations, collectionName, collectionId);
            }
            if (!string.IsNullOrEmpty(fieldValue))
            {
                // Only text that bool.TryParse accepts as true, such as "True" or "true", gives
                // true; unparsable text leaves result false.
                bool.TryParse(fieldValue, out result);
            }
            DebugLogger.LogEnd("SettingsHelper", "GetMultipleLinkTypes");
            return result;
        }
    }
}
