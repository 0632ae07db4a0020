/*
 * Reformats dates inside strings, converts and labels DateTime values, and fills missing sections
 * of the collection settings JSON from a default structure file. The date helpers catch every
 * exception, log it and return a fallback, which is the input text or an empty string. On first
 * use the default RootSettings is read under a Redis key lock and kept in the static
 * defaultJsonRootSettings, and each GetDefault... method reads one section of that cached object.
 * The SetDefault... methods and the private string-to-string passes copy those defaults into null
 * sections of a caller's settings. InitializeUserSettings runs at start-up and, depending on the
 * Embed state and which workspace files exist, patches the collection file, migrates a legacy user
 * settings file or copies the shipped default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Contains static methods related to common things
    /// </summary>
    public static partial class CommonUtility
    {
        #region Methods
        /// <summary>
        /// Finds the first occurrence of extractFrom, skips ignoreCharLength more characters, reads
        /// dateLength characters as a date in currentDateFormat, and puts the same date written in
        /// requiredDateFormat in their place. Example: text "Due: " followed by a 10-character
        /// date, extractFrom "Due:", ignoreCharLength 1 and dateLength 10 give index = 0 + 4 + 1 =
        /// 5. Characters 5 through 14 are parsed and replaced, and the new text may be longer or
        /// shorter than 10.
        /// </summary>
        public static string ExtractAndReplaceDateWithFormattedDateInString(string text, string extractFrom, string currentDateFormat, string requiredDateFormat, int dateLength, int ignoreCharLength)
        {
            // result starts as the input, so the exception path returns the text unchanged.
            var result = text;

            try
            {
                // If extractFrom is absent, IndexOf returns -1, so reading starts at
                // extractFrom.Length + ignoreCharLength - 1 from the start of text. If the range
                // runs past the end, Substring throws and the method returns the text unchanged.
                var index = text.IndexOf(extractFrom) + extractFrom.Length + ignoreCharLength;
                DateTime extractedDate;
                // Parsing is exact and culture-invariant, so a slice whose separators or digit
                // count differ from currentDateFormat makes TryParseExact return false rather than
                // throw.
                if (DateTime.TryParseExact(text.Substring(index, dateLength), currentDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out extractedDate))
                {
                    //We get Date here and replce with required date format
                    var extractedDateFormatted = GetFormattedDateTimePattern(extractedDate, requiredDateFormat, 0, false, false);

                    // The reformat call above passes offset 0, no UTC conversion and no suffix, so
                    // the date is only rewritten in requiredDateFormat. Remove followed by Insert
                    // at the same index lets the replacement differ in length from dateLength
                    // without shifting anything before index.
                    StringBuilder sb = new StringBuilder(text);
                    sb.Remove(index, dateLength);
                    sb.Insert(index, extractedDateFormatted);
                    result = sb.ToString();
                }
                else
                {
                    // A slice that does not parse leaves the input text unchanged, as the
                    // exception path does.
                    return text;
                }
            }
            catch (Exception ex)
            {
                // Errors such as Substring running past the end or a null argument land here, and
                // the method then returns result, which still equals text.
                DebugLogger.LogError(ex);
            }

            return result;
        }

        /// <summary>
        /// Converts to the server's local time zone and renders it with the parameterless ToString,
        /// so the text follows the current thread culture. ConvertTimeFromUtc throws when the
        /// argument's Kind is Local; that case ends in the catch and the method returns an empty
        /// string.
        /// </summary>
        public static string ConvertUTCToLocalTime(DateTime utcDateTime)
        {
            // The empty string is the value returned on failure.
            var localDateTime = string.Empty;

            try
            {
                TimeZoneInfo localTimeZone = TimeZoneInfo.Local;
                localDateTime = TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, localTimeZone).ToString();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return localDateTime;
        }

        /// <summary>
        /// Formatted date and time as per the required format, timezone info can also be added with it
        /// </summary>
        public static string GetFormattedDateTimePattern(DateTime dateTime, string format, double userTimeZoneOffset = 0, bool isDateToUTCApplied = true, bool isTimeStampShow = true)
        {
            // Stays empty if formatting throws, for example when format is not a valid DateTime
            // format string, so callers receive "" instead of an exception.
            var dateTimeStr = string.Empty;
            string appendString = string.Empty;

            try
            {
                DateTime actualDate = default(DateTime);
                // ToUniversalTime treats a value of Kind Unspecified as local time and shifts it
                // by the server's offset, while a value of Kind Utc comes back unchanged.
                if (isDateToUTCApplied)
                {
                    actualDate = dateTime.ToUniversalTime();
                    // appendString feeds only the log messages below and never the returned text.
                    appendString = "with converted to UTC";
                }
                else
                {
                    actualDate = dateTime;
                    appendString = "without converting to UTC";
                }
                // The offset is in hours and may be fractional, so 5.5 moves the time by five
                // hours thirty minutes; only an exact 0 skips AddHours.
                if (userTimeZoneOffset == 0)
                {
                    dateTimeStr = actualDate.ToString(format, CultureInfo.InvariantCulture);
                    DebugLogger.LogInfo("Date time=" + dateTimeStr + " return " + appendString);
                }
                else
                {
                    // Example: actualDate 10:00 with offset -3.5 becomes 06:30 before formatting.
                    dateTimeStr = actualDate.AddHours(userTimeZoneOffset).ToString(format, CultureInfo.InvariantCulture);
                    DebugLogger.LogInfo("Date time=" + dateTimeStr + " return " + appendString + " and with UserTimeZoneOffset="+ userTimeZoneOffset.ToString());
                }

                // The suffix follows the offset. 0 gives " (UTC)", 5.5 gives " (UTC+5.5)" and -3
                // gives " (UTC-3)", because a negative number prints its own minus sign.
                // double.ToString uses the current culture, so the decimal separator may be a
                // comma.
                if (isTimeStampShow == true)
                {
                    if (userTimeZoneOffset == 0)
                    {
                        dateTimeStr = dateTimeStr + " (UTC)";
                    }
                    else if (userTimeZoneOffset > 0)
                    {
                        dateTimeStr = dateTimeStr + " (UTC+" + userTimeZoneOffset.ToString() + ")";
                    }
                    else if (userTimeZoneOffset < 0)
                    {
                        dateTimeStr = dateTimeStr + " (UTC" + userTimeZoneOffset.ToString() + ")";
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return dateTimeStr;
        }

        /// <summary>
        /// this is a util function that get a list of update info and return a dictionary of maxUpdateId against rev 
        /// </summary>
        public static Dictionary<int, int> GetMaxUpdateIdAgainstRevs(UpdateInfoCollection updateInfos)
        {
            DebugLogger.LogStart("CommonUtility", "GetMaxUpdateIdAgainstRevs");
            // Maps each Rev value to the largest Id seen for it, in a single pass. Example: items
            // (Rev 2, Id 7), (Rev 2, Id 9), (Rev 3, Id 4) give {2: 9, 3: 4}. A null or empty
            // collection gives an empty dictionary; the result is never null.
            Dictionary<int, int> dicRevUpdateId = new Dictionary<int, int>();

            try
            {
                if (updateInfos != null && updateInfos.Count > 0)
                {
                    foreach (UpdateInfo updateInfo in updateInfos)
                    {
                        // The first item for a Rev is stored as it is. Later items replace it only
                        // when their Id is strictly larger, so an equal Id keeps the earlier
                        // entry.
                        if (dicRevUpdateId.TryGetValue(updateInfo.Rev, out var CurrentUpdateId))
                        {
                            if (updateInfo.Id > CurrentUpdateId)
                            {
                                dicRevUpdateId[updateInfo.Rev] = updateInfo.Id;
                            }
                        }
                        else
                        {
                            dicRevUpdateId[updateInfo.Rev] = updateInfo.Id;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If an item throws partway through the loop, the dictionary is returned with the
                // Revs gathered up to that point.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonUtility", "GetMaxUpdateIdAgainstRevs");
            return dicRevUpdateId;
        }
        /// <summary>
        /// Sets the default baseline settings values to collection.
        /// </summary>
        /// <param name="baselineSettings">The baseline settings.</param>
        /// <returns>Return the baseline setting.</returns>
        public static BaselineSettings SetDefaultBaselineSettingsValuesToCollection(BaselineSettings baselineSettings)
        {
            // Modifies the passed object in place and returns that same reference. Null input
            // comes back as null, and if the defaults cannot be loaded the input is returned
            // untouched.
            try
            {
                BaselineSettings defaultBaselineSettings = GetDefaultBaselineSettings();
                if (baselineSettings != null && defaultBaselineSettings != null)
                {
                    // Only null counts as missing, so a present but empty FieldsConfigurations is
                    // kept.
                    if (baselineSettings.FieldsConfigurations == null)
                    {
                        DebugLogger.LogInfo("FieldsConfigurations in baseline admin settings is null");
                        baselineSettings.FieldsConfigurations = defaultBaselineSettings.FieldsConfigurations;
                        DebugLogger.LogInfo("FieldsConfigurations in baseline admin settings is added successfully");
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return baselineSettings;
        }

        /// <summary>
        /// Sets the default smart documents settings values to collection.
        /// </summary>
        /// <param name="smartDocsSettings">The smart documents settings.</param>
        /// <returns>Return the smart doc setting.</returns>
        public static SmartDocsSettings SetDefaultSmartDocsSettingsValuesToCollection(SmartDocsSettings smartDocsSettings)
        {
            // Same in-place pattern as the baseline version, returning the passed reference with
            // any null sections filled.
            try
            {
                SmartDocsSettings defaultSmartDocsSettings = GetDefaultSmartDocsSettings();
                if (smartDocsSettings != null && defaultSmartDocsSettings != null)
                {
                    // The two sections are tested separately, so one may be filled from the
                    // defaults while the other keeps its own value.
                    if (smartDocsSettings.SmartEditorFontSettings == null)
                    {
                        DebugLogger.LogInfo("SmartEditorFontSettings in smart docs admin settings is null");
                        smartDocsSettings.SmartEditorFontSettings = defaultSmartDocsSettings.SmartEditorFontSettings;
                        DebugLogger.LogInfo("SmartEditorFontSettings in smart docs admin settings is added successfully");
                    }

                    if (smartDocsSettings.SmartDocAreaFieldSettings == null)
                    {
                        DebugLogger.LogInfo("SmartDocAreaFieldSettings in smart docs admin settings is null");
                        smartDocsSettings.SmartDocAreaFieldSettings = defaultSmartDocsSettings.SmartDocAreaFieldSettings;
                        DebugLogger.LogInfo("SmartDocAreaFieldSettings in smart docs admin settings is added successfully");
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return smartDocsSettings;
        }

        /// <summary>
        /// Sets the default version package settings values to collection.
        /// </summary>
        /// <param name="versionPkgSettings">The version package settings.</param>
        /// <returns>Return the version package setting.</returns>
        public static VersionPackageSettings SetDefaultVersionPkgValuesToCollection(VersionPackageSettings versionPkgSettings)
        {
            try
            {
                // Fills VersionPkgMetaDataInfo only when it is null; any value already present,
                // even an empty one, is kept.
                VersionPackageSettings defaultVersionPkgSettings = GetDefaultVersionPkgSettings();
                if (versionPkgSettings != null && defaultVersionPkgSettings != null)
                {
                    if (versionPkgSettings.VersionPkgMetaDataInfo == null)
                    {
                        DebugLogger.LogInfo("SmartEditorFontSettings in smart docs admin settings is null");
                        versionPkgSettings.VersionPkgMetaDataInfo = defaultVersionPkgSettings.VersionPkgMetaDataInfo;
                        DebugLogger.LogInfo("SmartEditorFontSettings in smart docs admin settings is added successfully");
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return versionPkgSettings;
        }

        /// <summary>
        /// Initializes the user settings.
        /// </summary>
        public static void InitializeUserSettings()
        {
            // Chooses one of three start-up paths from the Embed state and the files in
            // WorkspaceFolder. An existing collection file is patched, a legacy user settings file
            // is migrated into a new collection file, or the shipped default collection file is
            // copied. Every exception is logged and swallowed, so callers cannot tell whether
            // anything was written.
            DebugLogger.LogDebug("Common.InitializeUserSettings:Start");
            try
            {
                bool isEmbed = HasConfigurationState(ConfigurationStateFields.Embed);

                var workspacePath = WorkspaceFolder;
                // In embed mode the collection file has a fixed name. Otherwise the path is
                // replaced by CONST_USER_SETTINGS_FILE_NAME, the same path as
                // workspaceSettingsFilePath below. When that file is absent in non-embed mode, the
                // migration branch is skipped and only the default copy can run.
                var collectionSettingsFilePath = Path.Combine(workspacePath, "IG4TFSUserSettingCollection.json");
                if (!isEmbed)
                {
                    collectionSettingsFilePath = Path.Combine(workspacePath, CONST_USER_SETTINGS_FILE_NAME);
                    DebugLogger.LogInfo("Collection Settings File Path" + collectionSettingsFilePath);
                }

                if (File.Exists(collectionSettingsFilePath))
                {
                    // The text passes through four default passes in this order, each taking and
                    // returning JSON text. A pass that fails returns its input, so the chain goes
                    // on with the last good text.
                    if (isEmbed)
                    {
                        string txtFileContent = GetUserCollectionSettingsFileUpdatedContent(collectionSettingsFilePath);
                        txtFileContent = SetDefaultConfigFieldsOfReviewModule(txtFileContent);
                        txtFileContent = SetDefaultConfigurationForGeneral(txtFileContent);
                        txtFileContent = SetDefaultConfigurationForSmartDocs(txtFileContent);
                        txtFileContent = SetDefaultConfigurationForVersionPkg(txtFileContent);

                        // The patched text is written back to the collection file and Redis
                        // together, so both hold the same content.
                        UpdateContentInCollectionFileAndRedis(collectionSettingsFilePath, txtFileContent, workspacePath);
                    }
                    else
                    {
                        // In non-embed mode the user settings file goes to Redis under
                        // CONST_USER_SETTINGS without any default pass.
                        UpdateJsonIntoRedis(collectionSettingsFilePath, workspacePath, CONST_USER_SETTINGS);
                    }
                }
                else
                {
                    string serializeObject = string.Empty;
                    var workspaceSettingsFilePath = Path.Combine(workspacePath, CONST_USER_SETTINGS_FILE_NAME);
                    // Migration case: a legacy workspace user settings file exists but the
                    // collection file does not.
                    if (File.Exists(workspaceSettingsFilePath))
                    {
                        string defaultCollectionSettingsFilePath = HttpContext.Current.Server.MapPath(CONST_USER_SETTINGS_COLLECTION_FILE_PATH);
                        string defaultjsonStructureFilePath = HttpContext.Current.Server.MapPath(CONST_DEFAULT_JSON_STRUCTURE_FILE_PATH);
                        // overwrite is true, so any file already at the target is replaced by the
                        // shipped default before it is read back.
                        File.Copy(defaultCollectionSettingsFilePath, collectionSettingsFilePath, true);
                        if (File.Exists(collectionSettingsFilePath))
                        {
                            using (StreamReader streamReader = new StreamReader(workspaceSettingsFilePath))
                            {
                                // The legacy sections are cast with as, so a section of another
                                // type becomes null and reaches the copy helpers as null.
                                RootSettings userSettings = JsonConvert.DeserializeObject<RootSettings>(streamReader.ReadToEnd(), new ModuleConverter());
                                if (userSettings != null)
                                {
                                    var userBaselineSettingsLegacy = userSettings.UserSettings.BaselineSettings as BaselineSettings;
                                    var userGeneralSettingsLegacy = userSettings.UserSettings.GeneralSettings as GeneralSettings;
                                    var userReviewSettingsLegacy = userSettings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                                    using (StreamReader defaultcollectionStreamReader = new StreamReader(defaultCollectionSettingsFilePath))
                                    {
                                        RootSettings collectionSettings = JsonConvert.DeserializeObject<RootSettings>(defaultcollectionStreamReader.ReadToEnd(),
                                                                                                                     new ModuleConverter());
                                        List<CollectionSettings> collectionSettingList1 = collectionSettings.CollectionSettings.ToList<CollectionSettings>();
                                        // The template entry named "DummyCollection" is found with
                                        // a case-sensitive, culture-sensitive comparison, and it
                                        // receives all the sections below.
                                        var collectionList = collectionSettingList1.Find(col => string.Compare(col.Name, "DummyCollection", StringComparison.CurrentCulture) == 0);

                                        using (StreamReader jsonStructureStreamReader = new StreamReader(defaultjsonStructureFilePath))
                                        {
                                            RootSettings jsonStructureSettings = JsonConvert.DeserializeObject<RootSettings>(jsonStructureStreamReader.ReadToEnd(), new ModuleConverter());
                                            // All five sections of the template entry are replaced
                                            // with those from the JSON structure file before any
                                            // legacy value is copied.
                                            collectionList.UserSettings.BaselineSettings = jsonStructureSettings.UserSettings.BaselineSettings;
                                            collectionList.UserSettings.GeneralSettings = jsonStructureSettings.UserSettings.GeneralSettings;
                                            collectionList.UserSettings.ReviewManagementSettings = jsonStructureSettings.UserSettings.ReviewManagementSettings;
                                            collectionList.UserSettings.SmartDocsSettings = jsonStructureSettings.UserSettings.SmartDocsSettings;
                                            collectionList.UserSettings.VersionPackageSettings = jsonStructureSettings.UserSettings.VersionPackageSettings;
                                        }

                                        var collectionBaselineSettings = collectionList.UserSettings.BaselineSettings as BaselineSettings;
                                        var collectionGeneralSettings = collectionList.UserSettings.GeneralSettings as GeneralSettings;
                                        var collectionReviewSettings = collectionList.UserSettings.ReviewManagementSettings as ReviewManagementSettings;

                                        // These copies run after the structure-file sections are
                                        // in place and write into the collection's General,
                                        // Baseline and Review objects obtained just above, so
                                        // their order relative to the assignments above matters.
                                        CopyWorkitemPropertiesToGeneralSettings(userGeneralSettingsLegacy, collectionGeneralSettings);
                                        CopyBaselineSettingsFromUserSettingFile(userBaselineSettingsLegacy, collectionBaselineSettings);
                                        CopyGeneralSettingsFromUserSettingFile(userGeneralSettingsLegacy, collectionGeneralSettings);
                                        CopyReviewSettingsFromUserSettingFile(userReviewSettingsLegacy, collectionReviewSettings);
                                        CopyEmailSettingsFromConfigFile(collectionGeneralSettings);

                                        // The whole root is serialized, including every collection
                                        // from the default file and not only the template entry.
                                        serializeObject = JsonConvert.SerializeObject(collectionSettings);
                                    }
                                }
                            }
                            // If the legacy file deserialized to null, serializeObject is still
                            // the empty string, and that is what is passed on here.
                            UpdateContentInCollectionFileAndRedis(collectionSettingsFilePath, serializeObject, workspacePath);
                        }
                    }
                    else if (!File.Exists(Path.Combine(workspacePath, "IG4TFSUserSettingCollection.json")))
                    {
                        // First start: the collection settings are made from the shipped default.
                        File.Copy(HttpContext.Current.Server.MapPath(CONST_USER_SETTINGS_COLLECTION_FILE_PATH), Path.Combine(workspacePath, "IG4TFSUserSettingCollection.json"));
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged twice, once as an error and once as its message at debug
                // level.
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }
            DebugLogger.LogDebug("Common.InitializeUserSettings:End");
        }

        #region Defaul Collection Settings

        /// <summary>
        /// Gets the default review setting.
        /// </summary>
        /// <returns>Returns the review setting</returns>
        public static ReviewManagementSettings GetDefaultReviewSetting()
        {
            // Returns null when the defaults cannot be loaded, when the section is absent or when
            // it is not a ReviewManagementSettings. Among the getters only this one logs
            // CONST_ROOT_SETTINGS_NULL when the root or its UserSettings is null.
            ReviewManagementSettings reviewManagementSetting = null;
            try
            {
                RootSettings defaultCollectionSettings = GetDefaultCollectionSettingsFieldsFromFile();
                if (defaultCollectionSettings != null && defaultCollectionSettings.UserSettings != null)
                {
                    if (defaultCollectionSettings.UserSettings.ReviewManagementSettings != null)
                    {
                        reviewManagementSetting = defaultCollectionSettings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                    }
                }
                else
                {
                    DebugLogger.LogError(CONST_ROOT_SETTINGS_NULL);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return reviewManagementSetting;
        }

        /// <summary>
        /// Gets the default collection settings fields from file.
        /// </summary>
        /// <returns>Returns Defaults json settings root</returns>
        private static RootSettings GetDefaultCollectionSettingsFieldsFromFile()
        {
            // Reads the default JSON structure file once and keeps it in defaultJsonRootSettings,
            // which later calls return directly. If deserialization yields null, the field stays
            // null and the next call reads the file again. The path is resolved through
            // HttpContext.Current; when that throws, the exception is logged and the current field
            // value is returned.
            try
            {
                // The null test runs before the lock is taken and is not repeated after it.
                if (defaultJsonRootSettings == null)
                {
                    var timeoutPeriod = System.TimeSpan.FromMinutes(1);
                    // The key-based lock on CONST_DEFAULT_COLLECTION_SETTINGS is requested with a
                    // one-minute timeout around the file read.
                    RedisHelper.ApplyKeyBasedLock(CONST_DEFAULT_COLLECTION_SETTINGS, timeoutPeriod);
                    using (StreamReader streamReader = new StreamReader(HttpContext.Current.Server.MapPath(CONST_DEFAULT_JSON_STRUCTURE_FILE_PATH)))
                    {
                        defaultJsonRootSettings = JsonConvert.DeserializeObject<RootSettings>(streamReader.ReadToEnd(), new ModuleConverter());
                    }
                    // Reached only when the read and deserialization succeed; an exception jumps
                    // to the catch and skips this line.
                    RedisHelper.ReleaseKeyBasedLock(CONST_DEFAULT_COLLECTION_SETTINGS);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return defaultJsonRootSettings;
        }

        /// <summary>
        /// Gets the default general settings.
        /// </summary>
        /// <returns>Returns the general settings from the default setting collection</returns>
        public static GeneralSettings GetDefaultGeneralSettings()
        {
            // Returns null when the defaults cannot be loaded or the section is absent or of
            // another type, and unlike the review getter logs nothing in that case.
            GeneralSettings generalSettings = null;
            try
            {
                RootSettings defaultCollectionSettings = GetDefaultCollectionSettingsFieldsFromFile();
                if (defaultCollectionSettings != null && defaultCollectionSettings.UserSettings != null)
                {
                    if (defaultCollectionSettings.UserSettings.GeneralSettings != null)
                    {
                        generalSettings = defaultCollectionSettings.UserSettings.GeneralSettings as GeneralSettings;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return generalSettings;
        }

        /// <summary>
        /// Gets the default baseline settings.
        /// </summary>
        /// <returns>The base line settings.</returns>
        public static BaselineSettings GetDefaultBaselineSettings()
        {
            // Same lookup as the other getters, on the BaselineSettings section of the cached
            // defaults.
            BaselineSettings generalSettings = null;
            try
            {
                RootSettings defaultCollectionSettings = GetDefaultCollectionSettingsFieldsFromFile();
                if (defaultCollectionSettings != null && defaultCollectionSettings.UserSettings != null)
                {
                    if (defaultCollectionSettings.UserSettings.BaselineSettings != null)
                    {
                        generalSettings = defaultCollectionSettings.UserSettings.BaselineSettings as BaselineSettings;
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return generalSettings;
        }

        /// <summary>
        /// Gets the default smart docs settings.
        /// </summary>
        /// <returns>The smart docs settings.</returns>
        public static SmartDocsSettings GetDefaultSmartDocsSettings()
        {
            // Same lookup, on the SmartDocsSettings section; null when it is absent or of another
            // type.
            SmartDocsSettings smartDocsSettings = null;
            try
            {
                RootSettings defaultCollectionSettings = GetDefaultCollectionSettingsFieldsFromFile();
                if (defaultCollectionSettings != null && defaultCollectionSettings.UserSettings != null)
                {
                    if (defaultCollectionSettings.UserSettings.SmartDocsSettings != null)
                    {
                        smartDocsSettings = defaultCollectionSettings.UserSettings.SmartDocsSettings as SmartDocsSettings;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return smartDocsSettings;
        }

        /// <summary>
        /// Gets the default version package settings.
        /// </summary>
        /// <returns>The version package settings.</returns>
        public static VersionPackageSettings GetDefaultVersionPkgSettings()
        {
            // Same lookup, on the VersionPackageSettings section of the cached defaults.
            VersionPackageSettings smartDocsSettings = null;
            try
            {
                RootSettings defaultCollectionSettings = GetDefaultCollectionSettingsFieldsFromFile();
                if (defaultCollectionSettings != null && defaultCollectionSettings.UserSettings != null)
                {
                    if (defaultCollectionSettings.UserSettings.VersionPackageSettings != null)
                    {
                        smartDocsSettings = defaultCollectionSettings.UserSettings.VersionPackageSettings as VersionPackageSettings;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return smartDocsSettings;
        }

        /// <summary>
        /// Sets the default configuration for version package.
        /// </summary>
        /// <param name="serializeObject">The serialize object.</param>
        /// <returns>Return the serialize object.</returns>
        private static string SetDefaultConfigurationForVersionPkg(string serializeObject)
        {
            // Parses the collection file text, gives every collection a VersionPackageSettings
            // object, fills a null VersionPkgMetaDataInfo from the defaults and serializes the
            // result. If anything throws, the input text is returned unchanged, so the calling
            // chain continues with it.
            try
            {
                RootSettings collectionSettings = JsonConvert.DeserializeObject<RootSettings>(serializeObject, new ModuleConverter());

                // Input such as the JSON literal null deserializes to null; it is logged and
                // handed back as it was.
                if (collectionSettings == null)
                {
                    DebugLogger.LogError(CONST_ROOT_SETTINGS_NULL);
                    return serializeObject;
                }

                if (collectionSettings.CollectionSettings != null)
                {
                    List<CollectionSettings> collectionSettingList = collectionSettings.CollectionSettings;
                    // The defaults are fetched once before the loop and shared by every
                    // collection.
                    VersionPackageSettings defaultSmartDocsSettings = GetDefaultVersionPkgSettings();
                    for (int i = 0; i < collectionSettingList.Count; i++)
                    {
                        // A missing section is created empty so the fill below has an object to
                        // write into. Even when no default exists, the output then holds an empty
                        // section in place of null.
                        if (collectionSettingList[i].UserSettings.VersionPackageSettings == null)
                        {
                            collectionSettingList[i].UserSettings.VersionPackageSettings = new VersionPackageSettings();
                        }

                        // The as cast skips a section of any other type, leaving it as it was.
                        var smartDocsSettings = collectionSettingList[i].UserSettings.VersionPackageSettings as VersionPackageSettings;
                        if (smartDocsSettings != null && smartDocsSettings.VersionPkgMetaDataInfo == null && defaultSmartDocsSettings != null)
                        {
                            smartDocsSettings.VersionPkgMetaDataInfo = defaultSmartDocsSettings.VersionPkgMetaDataInfo;                          
                        }
                    }
                }
                // The text is rebuilt from the objects without ModuleConverter, so the whitespace
                // and layout of the input are not kept.
                string txtFileContent = JsonConvert.SerializeObject(collectionSettings);

                return txtFileContent;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return serializeObject;
        }

        /// <summary>
        /// Sets the default configuration fields of review module.
        /// </summary>
        /// <param name="serializeObject">The serialize object.</param>
        /// <returns>Return the serialize object.</returns>
        private static string SetDefaultConfigFieldsOfReviewModule(string serializeObject)
        {
            // Parses the collection text and, for each collection's ReviewManagementSettings,
            // replaces every null configuration section with the default's. It appends the two
            // named autoclose rule fields when missing and removes review response actions that
            // repeat a Name. The result is serialized; on any exception the input text is
            // returned.
            try
            {
                RootSettings collectionSettings = JsonConvert.DeserializeObject<RootSettings>(serializeObject, new ModuleConverter());

                if (collectionSettings == null)
                {
                    DebugLogger.LogError(CONST_ROOT_SETTINGS_NULL);
                    return serializeObject;
                }

                if (collectionSettings.CollectionSettings != null)
                {
                    List<CollectionSettings> collectionSettingList = collectionSettings.CollectionSettings;
                    // Fetched once and reused for every collection in the loop.
                    ReviewManagementSettings defaultReviewSettings = GetDefaultReviewSetting();
                    for (int i = 0; i < collectionSettingList.Count; i++)
                    {
                        DebugLogger.LogInfo("Collection Name = " + collectionSettingList[i].Name);
                        DebugLogger.LogInfo("Collection Id = " + collectionSettingList[i].Id);
                        // A collection whose review section is null or of another type is skipped
                        // entirely.
                        var collectionReviewSettings = collectionSettingList[i].UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                        if (collectionReviewSettings != null)
                        {
                            // Only null counts as missing, here and in the similar checks below,
                            // so a present but partial section is never merged with the default.
                            if (collectionReviewSettings.EmailReminder == null)
                            {
                                DebugLogger.LogInfo("EmailReminder in Review admin settings is null");
                                if (defaultReviewSettings != null)
                                {
                                    collectionReviewSettings.EmailReminder = defaultReviewSettings.EmailReminder;
                                    DebugLogger.LogInfo("EmailReminder in Review admin settings is added successfully");
                                }
                            }

                            if (collectionReviewSettings.EmailConfigurable == null)
                            {
                                DebugLogger.LogInfo("EmailConfigurable in Review admin settings is null");
                                if (defaultReviewSettings != null)
                                {
                                    collectionReviewSettings.EmailConfigurable = defaultReviewSettings.EmailConfigurable;
                                    DebugLogger.LogInfo("EmailConfigurable in Review admin settings is added successfully");
                                }
                            }

                            if (collectionReviewSettings.DueDateConfigurations == null)
                            {
                                DebugLogger.LogInfo("DueDateConfigurations in Review admin settings is null");
                                if (defaultReviewSettings != null)
                                {
                                    collectionReviewSettings.DueDateConfigurations = defaultReviewSettings.DueDateConfigurations;
                                    DebugLogger.LogInfo("DueDateConfigurations in Review admin settings is added successfully");
                                }
                            }

                            // Rule fields are matched by name instead of replacing the section. A
                            // collection keeps its own fields and gains only the named ones it
                            // lacks, for example a collection with only CONST_SHOW_AUTOCLOSE gains
                            // the default CONST_CHECK_AUTOCLOSE entry at the end of its list.
                            if (collectionReviewSettings.RulesConfigurations != null)
                            {
                                var rulesFields = collectionReviewSettings.RulesConfigurations.ConfigField;
                                if (rulesFields != null)
                                {
                                    // Name matches are case-sensitive and culture-sensitive, so a
                                    // field whose name differs only in case counts as missing and
                                    // a default entry is added beside it.
                                    var collectionShowAutocloseField = rulesFields.Find(field => string.Compare(field.Name, CONST_SHOW_AUTOCLOSE, StringComparison.CurrentCulture) == 0);
                                    var collectionCheckAutocloseField = rulesFields.Find(field => string.Compare(field.Name, CONST_CHECK_AUTOCLOSE, StringComparison.CurrentCulture) == 0);

                                    var defaultRulesFields = defaultReviewSettings.RulesConfigurations.ConfigField;
                                    var defaultShowAutocloseField = defaultRulesFields.Find(field => string.Compare(field.Name, CONST_SHOW_AUTOCLOSE, StringComparison.CurrentCulture) == 0);
                                    var defaultCheckAutocloseField = defaultRulesFields.Find(field => string.Compare(field.Name, CONST_CHECK_AUTOCLOSE, StringComparison.CurrentCulture) == 0);

                                    if (collectionShowAutocloseField == null)
                                    {
                                        DebugLogger.LogInfo("showAutoClose in Review admin settings is null");
                                        if (defaultShowAutocloseField != null)
                                        {
                                            // The appended entry is the default field object
                                            // itself, and serialization later writes it into this
                                            // collection's output.
                                            collectionReviewSettings.RulesConfigurations.ConfigField.Add(defaultShowAutocloseField);
                                            DebugLogger.LogInfo("showAutoClose in Review admin settings is added successfully");
                                        }
                                    }

                                    if (collectionCheckAutocloseField == null)
                                    {
                                        DebugLogger.LogInfo("checkAutoClose in Review admin settings is null");
                                        if (defaultCheckAutocloseField != null)
                                        {
                                            collectionReviewSettings.RulesConfigurations.ConfigField.Add(defaultCheckAutocloseField);
                                            DebugLogger.LogInfo("checkAutoClose in Review admin settings is added successfully");
                                        }
                                    }
                                }
                            }

                            if (collectionReviewSettings.NonParticipantConfigurations == null)
                            {
                                DebugLogger.LogInfo("NonParticipantConfigurations in Review admin settings is null");
                                if (defaultReviewSettings != null)
                                {
                                    collectionReviewSettings.NonParticipantConfigurations = defaultReviewSettings.NonParticipantConfigurations;
                                    DebugLogger.LogInfo("NonParticipantConfigurations in Review admin settings is added successfully");
                                }
                            }

                            if (collectionReviewSettings.SubmitCommentConfigurations == null)
                            {
                                DebugLogger.LogInfo("SubmitCommentConfigurations in Review admin settings is null");
                                if (defaultReviewSettings != null)
                                {
                                    collectionReviewSettings.SubmitCommentConfigurations = defaultReviewSettings.SubmitCommentConfigurations;
                                    DebugLogger.LogInfo("SubmitCommentConfigurations in Review admin settings is added successfully");
                                }
                            }

                            if (collectionReviewSettings.MandatoryApproverRoleConfigurations == null)
                            {
                                DebugLogger.LogInfo("MandatoryApproverRoleConfigurations in Review admin settings is null");
                                if (defaultReviewSettings != null)
                                {
                                    collectionReviewSettings.MandatoryApproverRoleConfigurations = defaultReviewSettings.MandatoryApproverRoleConfigurations;
                                    DebugLogger.LogInfo("MandatoryApproverRoleConfigurations in Review admin settings is added successfully");
                                }
                            }

                            if (collectionReviewSettings.ShowReviewResponseActionsConfiguration == null)
                            {
                                DebugLogger.LogInfo("ShowReviewResponseActionsConfiguration in Review admin settings is null");
                                if (defaultReviewSettings != null)
                                {
                                    collectionReviewSettings.ShowReviewResponseActionsConfiguration = defaultReviewSettings.ShowReviewResponseActionsConfiguration;
                                    DebugLogger.LogInfo("ShowReviewResponseActionsConfiguration in Review admin settings is added successfully");
                                }
                            }

                            if (collectionReviewSettings.EsignatureConfiguration == null)
                            {
                                DebugLogger.LogInfo("EsignatureConfiguration in Review admin settings is null");
                                if (defaultReviewSettings != null)
                                {
                                    collectionReviewSettings.EsignatureConfiguration = defaultReviewSettings.EsignatureConfiguration;
                                    DebugLogger.LogInfo("EsignatureConfiguration in Review admin settings is added successfully");
                                }
                            }

                            // Unlike the neighbouring checks, this one logs when the defaults are
                            // null.
                            if (collectionReviewSettings.MRCredentialsApprovalConfiguration == null)
                            {
                                DebugLogger.LogInfo("MRCredentialsApprovalConfiguration in Review admin settings is null");
                                if (defaultReviewSettings == null)
                                {
                                    DebugLogger.LogInfo("defaultReviewSettings are null");
                                }
                                else
                                {
                                    collectionReviewSettings.MRCredentialsApprovalConfiguration = defaultReviewSettings.MRCredentialsApprovalConfiguration;
                                    DebugLogger.LogInfo("MRCredentialsApprovalConfiguration in Review admin settings is added successfully");
                                }
                            }

                            if (collectionReviewSettings.UserBlockingDurationConfiguration == null)
                            {
                                DebugLogger.LogInfo("UserBlockingDurationConfiguration in Review admin settings is null");
                                if (defaultReviewSettings != null)
                                {
                                    collectionReviewSettings.UserBlockingDurationConfiguration = defaultReviewSettings.UserBlockingDurationConfiguration;
                                    DebugLogger.LogInfo("UserBlockingDurationConfiguration in Review admin settings is added successfully");
                                }
                            }


                            if (collectionReviewSettings.CredentialsExpiryConfigurations == null)
                            {
                                DebugLogger.LogInfo("CredentialsExpiryConfigurations in Review admin settings is null");
                                if (defaultReviewSettings != null)
                                {
                                    collectionReviewSettings.CredentialsExpiryConfigurations = defaultReviewSettings.CredentialsExpiryConfigurations;
                                    DebugLogger.LogInfo("CredentialsExpiryConfigurations in Review admin settings is added successfully");
                                }
                            }

                            // GroupBy keeps groups in the order their names first appear, and
                            // First takes the earliest entry of each. Names A, B, A become A, B
                            // with the first A kept.
                            if (collectionReviewSettings.ReviewResponseActions.ConfigField.Count > 0)
                            {
                                collectionReviewSettings.ReviewResponseActions.ConfigField = collectionReviewSettings.ReviewResponseActions.ConfigField
                                                                                    .GroupBy(item => item.Name) 
                                                                                    .Select(x => x.First())
                                                                                    .ToList();
                            }

                        }
                    }
                }

                // Serialized without ModuleConverter, like the other passes.
                var result = JsonConvert.SerializeObject(collectionSettings);

                // LogEnd is logged on the success path here and again below after a caught
                // exception.
                DebugLogger.LogEnd("CommonUtility", "SetDefaultConfigFieldsOfReviewModule");
                return result;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonUtility", "SetDefaultConfigFieldsOfReviewModule");
            // Reached only after an exception, returning the original text so the calling chain
            // can continue.
            return serializeObject;
        }
        #endregion
        #endregion
    }
}
