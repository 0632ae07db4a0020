/*
 * Builds workspace folder paths for template files by file type, fills gaps in a collection's
 * stored user settings from default settings, and reads the collection's date and time display
 * options. Filling starts at SetDefaultValuesToEmptyFeaturesInCollectionSettings, which passes
 * each section that is present to its own filler. Each filler gets a default settings object. For
 * every subsection it either replaces a null subsection with the default one, or adds chosen
 * missing fields by name through AddDefaultConfigField. The settings objects passed in are changed
 * in place and also returned. Errors are logged and swallowed, so callers get partly filled
 * settings, empty strings or true rather than exceptions.
 */
using torneTo.Web.Common.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTo.Web.Common
{
    public static partial class CommonUtility
    {
        #region Recycle bin and MyMeta Template Path

        /// <summary>
        /// Builds the recycle-bin template path as WorkspaceFolder\torneTo4TFS\&lt;recycle-bin
        /// folder&gt;\&lt;type folder&gt;. Types not listed return an empty string, so callers must
        /// check for empty.
        /// </summary>
        public static string GetRecycleBinTemplateFolderPath(FileType fileType)
        {
            // Each case joins four segments with single backslashes: WorkspaceFolder, the fixed
            // torneTo4TFS folder, the recycle-bin folder constant and a folder constant for the
            // type. For example, with WorkspaceFolder set to C:\Work and FileType.Reporting, the
            // result is C:\Work\torneTo4TFS, then the recycle-bin folder, then the reporting
            // folder. The segments are not normalized, so WorkspaceFolder is used exactly as it
            // is, including any trailing separator.
            DebugLogger.LogDebug("CommonUtility.GetRecycleBinTemplateFolderPath : START");
            // Starts empty and stays empty for any type that has no case below; the END debug line
            // is logged either way before returning.
            string templateFolderPath = string.Empty;

            // The switch compares enum values only, so a value cast from an undefined number falls
            // through to the empty result like any unmapped type.
            switch (fileType)
            {
                case Web.Common.FileType.QWizard:
                    templateFolderPath = string.Format("{0}\\{1}\\{2}\\{3}", WorkspaceFolder, "torneTo4TFS", CONST_RECYCLE_BIN_TEMPLATE_FOLDER, CONST_QWIZARD_SAVE_AS_TEMPLATE_FOLDER);
                    break;
                case Web.Common.FileType.Reporting:
                    templateFolderPath = string.Format("{0}\\{1}\\{2}\\{3}", WorkspaceFolder, "torneTo4TFS", CONST_RECYCLE_BIN_TEMPLATE_FOLDER, CONST_REPORTING_TEMPLATE_FOLDER);
                    break;
                case Web.Common.FileType.SmartNote:
                    templateFolderPath = string.Format("{0}\\{1}\\{2}\\{3}", WorkspaceFolder, "torneTo4TFS", CONST_RECYCLE_BIN_TEMPLATE_FOLDER, CONST_SMARTNOTE_TEMPLATE_FOLDER);
                    break;
                case Web.Common.FileType.SmartDocs:
                    templateFolderPath = string.Format("{0}\\{1}\\{2}\\{3}", WorkspaceFolder, "torneTo4TFS", CONST_RECYCLE_BIN_TEMPLATE_FOLDER, CONST_SMARTDOCS_TEMPLATE_FOLDER);
                    break;
                case Web.Common.FileType.AliceBot:
                    templateFolderPath = string.Format("{0}\\{1}\\{2}\\{3}", WorkspaceFolder, "torneTo4TFS", CONST_RECYCLE_BIN_TEMPLATE_FOLDER, CONST_ALICEBOT_TEMPLATE_FOLDER);
                    break;
                case Web.Common.FileType.VariantManagement:
                    // VariantManagement does not get a folder named after the type; it uses the
                    // version-package template folder, as the My Meta path below does.
                    templateFolderPath = string.Format("{0}\\{1}\\{2}\\{3}", WorkspaceFolder, "torneTo4TFS", CONST_RECYCLE_BIN_TEMPLATE_FOLDER, CONST_VERSION_PACKAGE_TEMPLATE_FOLDER);
                    break;
            }

            DebugLogger.LogDebug("CommonUtility.GetRecycleBinTemplateFolderPath : END");
            return templateFolderPath;
        }

        /// <summary>
        /// get my meta templates Folder Path based on filetype
        /// </summary>
        /// <param name="fileType">a filetype</param>
        /// <returns>templatefolderpath</returns>
        public static string GetMyMetaTemplateFolderPath(FileType fileType)
        {
            // Uses the same four-segment layout as the recycle-bin path, but with the My Meta
            // folder constant as the third segment. Only SmartDocs and VariantManagement are
            // mapped. QWizard, Reporting, SmartNote and AliceBot get an empty string here, even
            // though the recycle-bin path has folders for them.
            DebugLogger.LogDebug("CommonUtility.GetMyMetaTemplateFolderPath : START");
            string templateFolderPath = string.Empty;

            switch (fileType)
            {
                case Web.Common.FileType.SmartDocs:
                    templateFolderPath = string.Format("{0}\\{1}\\{2}\\{3}", WorkspaceFolder, "torneTo4TFS", CONST_MY_META_TEMPLATE_FOLDER, CONST_SMARTDOCS_TEMPLATE_FOLDER);
                    break;
                case Web.Common.FileType.VariantManagement:
                    templateFolderPath = string.Format("{0}\\{1}\\{2}\\{3}", WorkspaceFolder, "torneTo4TFS", CONST_MY_META_TEMPLATE_FOLDER, CONST_VERSION_PACKAGE_TEMPLATE_FOLDER);
                    break;
            }

            DebugLogger.LogDebug("CommonUtility.GetMyMetaTemplateFolderPath : END");
            return templateFolderPath;
        }

        /// <summary>
        /// get oldversion templates Folder Path based on filetype
        /// </summary>
        /// <param name="fileType">a filetype</param>
        /// <returns>templatefolderpath</returns>
        public static string GetOldTemplateFolderPath(FileType fileType)
        {
            // Builds a three-segment path, WorkspaceFolder\torneTo4TFS\<type folder>, with no
            // intermediate folder, for QWizard, Reporting and SmartNote only; every other type
            // gives an empty string. It appends the same per-type folder constants as the
            // recycle-bin path, so the two paths for a type differ only by the recycle-bin
            // segment.
            DebugLogger.LogDebug("CommonUtility.GetOldTemplateFolderPath : START");
            string templateFolderPath = string.Empty;

            switch (fileType)
            {
                case Web.Common.FileType.QWizard:
                    templateFolderPath = string.Format("{0}\\{1}\\{2}", WorkspaceFolder, "torneTo4TFS", CONST_QWIZARD_SAVE_AS_TEMPLATE_FOLDER);
                    break;
                case Web.Common.FileType.Reporting:
                    templateFolderPath = string.Format("{0}\\{1}\\{2}", WorkspaceFolder, "torneTo4TFS", CONST_REPORTING_TEMPLATE_FOLDER);
                    break;
                case Web.Common.FileType.SmartNote:
                    templateFolderPath = string.Format("{0}\\{1}\\{2}", WorkspaceFolder, "torneTo4TFS", CONST_SMARTNOTE_TEMPLATE_FOLDER);
                    break;
            }

            DebugLogger.LogDebug("CommonUtility.GetOldTemplateFolderPath : END");
            return templateFolderPath;
        }

        #endregion

        /// <summary>
        /// Method used to set the default values to the empty collection properties
        /// </summary>
        /// <param name="collectionSetting"></param>
        /// <returns></returns>
        public static CollectionSettings SetDefaultValuesToEmptyFeaturesInCollectionSettings(CollectionSettings collectionSetting)
        {
            // A section is handled only when the collection already holds it; a null section stays
            // null and is not created from defaults. A null collectionSetting or UserSettings
            // throws inside this try and is logged, and the input comes back unchanged. An
            // exception that escapes one section's filler stops the sections after it.
            try
            {
                if (collectionSetting.UserSettings.GeneralSettings != null)
                {
                    // The filler changes the object it receives and returns that same object.
                    // Writing the result back to the property keeps the section in place even if
                    // the filler returns a different instance.
                    GeneralSettings generalSettings = collectionSetting.UserSettings.GeneralSettings as GeneralSettings;
                    generalSettings = CommonUtility.SetDefaultGeneralSettingsValuesToCollection(generalSettings);
                    collectionSetting.UserSettings.GeneralSettings = generalSettings;
                }

                // Review settings are filled next, independently of the general section; a failure
                // inside the review filler is caught there, so it does not stop the baseline,
                // SmartDocs or version-package steps.
                if (collectionSetting.UserSettings.ReviewManagementSettings != null)
                {
                    ReviewManagementSettings reviewSettings = collectionSetting.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                    reviewSettings = CommonUtility.SetDefaultReviewSettingsValuesToCollection(reviewSettings);
                    collectionSetting.UserSettings.ReviewManagementSettings = reviewSettings;
                }

                if (collectionSetting.UserSettings.BaselineSettings != null)

                {
                    BaselineSettings baselineSettings = collectionSetting.UserSettings.BaselineSettings as BaselineSettings;
                    baselineSettings = CommonUtility.SetDefaultBaselineSettingsValuesToCollection(baselineSettings);
                    collectionSetting.UserSettings.BaselineSettings = baselineSettings;
                }

                if (collectionSetting.UserSettings.SmartDocsSettings != null)
                {
                    SmartDocsSettings smartDocsSettings = collectionSetting.UserSettings.SmartDocsSettings as SmartDocsSettings;
                    smartDocsSettings = CommonUtility.SetDefaultSmartDocsSettingsValuesToCollection(smartDocsSettings);
                    collectionSetting.UserSettings.SmartDocsSettings = smartDocsSettings;
                }
                if (collectionSetting.UserSettings.VersionPackageSettings != null)
                {
                    VersionPackageSettings versionPkgSettings = collectionSetting.UserSettings.VersionPackageSettings as VersionPackageSettings;
                    versionPkgSettings = CommonUtility.SetDefaultVersionPkgValuesToCollection(versionPkgSettings);
                    collectionSetting.UserSettings.VersionPackageSettings = versionPkgSettings;
                }
            }
            catch (System.Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            // The object passed in is returned. After an early exception only the sections handled
            // before the failure have been filled.
            return collectionSetting;
        }

        /// <summary>
        /// Method used to set the default values to the general collection properties
        /// </summary>
        /// <param name="generalSettings"></param>
        /// <returns></returns>
        public static GeneralSettings SetDefaultGeneralSettingsValuesToCollection(GeneralSettings generalSettings)
        {
            // Fills the user's general settings section by section, in a fixed order, from
            // GetDefaultGeneralSettings. Two strategies are used. A null section, or for some
            // sections one whose ConfigField list is null, is replaced whole by the default
            // section. Otherwise chosen named fields are added through AddDefaultConfigField, and
            // fields the user already has keep their values.
            try
            {
                GeneralSettings defaultGeneralSettings = GetDefaultGeneralSettings();
                // If either object is null, nothing changes and the input, possibly null, is
                // returned as it is.
                if (generalSettings != null && defaultGeneralSettings != null)
                {
                    // ProjectRepository is replaced only when null; unlike the sections below that
                    // also test ConfigField, there is no per-field merge for it.
                    if (generalSettings.ProjectRepository == null)
                    {
                        DebugLogger.LogInfo("ProjectRepository in general admin settings is null");
                        generalSettings.ProjectRepository = defaultGeneralSettings.ProjectRepository;
                        DebugLogger.LogInfo("ProjectRepository in general admin settings is added successfully");
                    }

                    // A null email section takes the default section whole; otherwise only the
                    // field merge below runs.
                    if (generalSettings.ConfigureEmailSettings == null)
                    {
                        DebugLogger.LogInfo("ConfigureEmailSettings in general admin settings is null");
                        generalSettings.ConfigureEmailSettings = defaultGeneralSettings.ConfigureEmailSettings;
                        DebugLogger.LogInfo("ConfigureEmailSettings in general admin settings is added successfully");
                    }
                    else
                    {
                        // Only the EnableSSL field is topped up here; other default email fields
                        // missing from the user list are not added. If the default email section
                        // is null, reading its ConfigField throws and the outer catch skips all
                        // remaining sections. If only its list is null, AddDefaultConfigField logs
                        // the failure for that name and goes on.
                        List<ConfigField> configFields = generalSettings.ConfigureEmailSettings.ConfigField;
                        List<ConfigField> defaultConfigFields = defaultGeneralSettings.ConfigureEmailSettings.ConfigField;
                        string[] constant = { "EnableSSL" };
                        AddDefaultConfigField(configFields, defaultConfigFields, constant);
                    }

                    // A section whose ConfigField list is null counts as missing and is replaced
                    // whole, because a field merge needs a list to add to.
                    if (generalSettings.AutoSaveSettings == null || generalSettings.AutoSaveSettings.ConfigField == null)
                    {
                        DebugLogger.LogInfo("AutoSaveSettings in general admin settings is null");
                        generalSettings.AutoSaveSettings = defaultGeneralSettings.AutoSaveSettings;
                        DebugLogger.LogInfo("AutoSaveSettings in general admin settings is added successfully");
                    }
                    else
                    {
                        List<ConfigField> configFields = generalSettings.AutoSaveSettings.ConfigField;
                        List<ConfigField> defaultConfigFields = defaultGeneralSettings.AutoSaveSettings.ConfigField;
                        // Only the file auto-save field is merged; any other auto-save fields in
                        // the defaults are left out.
                        string[] constant = { CONST_FILE_AUTO_SAVE };
                        AddDefaultConfigField(configFields, defaultConfigFields, constant);
                    }

                    if (generalSettings.SectionsConfigurations == null || generalSettings.SectionsConfigurations.ConfigField == null)
                    {
                        DebugLogger.LogInfo("SectionsConfigurations in general admin settings is null");
                        generalSettings.SectionsConfigurations = defaultGeneralSettings.SectionsConfigurations;
                        DebugLogger.LogInfo("SectionsConfigurations in general admin settings is added successfully");
                    }
                    else
                    {
                        List<ConfigField> configFields = generalSettings.SectionsConfigurations.ConfigField;
                        List<ConfigField> defaultConfigFields = defaultGeneralSettings.SectionsConfigurations.ConfigField;
                        // The four show-section flags are checked one at a time. For example, if
                        // the user list has only the properties and description flags, the
                        // attachments and links flags are copied in from the defaults, provided
                        // the defaults contain them.
                        string[] constant = { CONST_SHOW_PROPERTIES, CONST_SHOW_DESCRIPTION, CONST_SHOW_ATTACHMENTS, CONST_SHOW_LINKS };
                        AddDefaultConfigField(configFields, defaultConfigFields, constant);
                    }

                    // WorkitemDisplayFields, WiFieldsForCompare and WorkitemReadonlyFields are
                    // replaced only when null; a value that is present but incomplete is left as
                    // it is.
                    if (generalSettings.WorkitemDisplayFields == null)
                    {
                        DebugLogger.LogInfo("WorkitemDisplayFields in general admin settings is null");
                        generalSettings.WorkitemDisplayFields = defaultGeneralSettings.WorkitemDisplayFields;
                        DebugLogger.LogInfo("WorkitemDisplayFields in general admin settings is added successfully");
                    }

                    if (generalSettings.WiFieldsForCompare == null)
                    {
                        DebugLogger.LogInfo("WiFieldsForCompare in general admin settings is null");
                        generalSettings.WiFieldsForCompare = defaultGeneralSettings.WiFieldsForCompare;
                        DebugLogger.LogInfo("WiFieldsForCompare in general admin settings is added successfully");
                    }

                    if (generalSettings.WorkitemReadonlyFields == null)
                    {
                        DebugLogger.LogInfo("WorkitemReadonlyFields in general admin settings is null");
                        generalSettings.WorkitemReadonlyFields = defaultGeneralSettings.WorkitemReadonlyFields;
                        DebugLogger.LogInfo("WorkitemReadonlyFields in general admin settings is added successfully");

                    }

                    // Work item configurations follow the same null-or-merge rule; only the
                    // compare-popup and editor flags are merged.
                    if (generalSettings.WorkItemConfigurations == null || generalSettings.WorkItemConfigurations.ConfigField == null)
                    {
                        DebugLogger.LogInfo("WorkItemConfigurations in general admin settings is null");
                        generalSettings.WorkItemConfigurations = defaultGeneralSettings.WorkItemConfigurations;
                        DebugLogger.LogInfo("WorkItemConfigurations in general admin settings is added successfully");
                    }
                    else
                    {
                        List<ConfigField> configFields = generalSettings.WorkItemConfigurations.ConfigField;
                        List<ConfigField> defaultConfigFields = defaultGeneralSettings.WorkItemConfigurations.ConfigField;
                        string[] constant = { CONST_SHOW_COMPARE_POPUP, CONST_SHOW_TFS_WI_EDITOR };
                        CommonUtility.AddDefaultConfigField(configFields, defaultConfigFields, constant);
                    }

                    // CompareLinksConfigurations and LinkWithSourceWorkItem are replaced only when
                    // null, with no merge of their contents.
                    if (generalSettings.CompareLinksConfigurations == null)
                    {
                        DebugLogger.LogInfo("CompareLinksConfigurations in general admin settings is null");
                        generalSettings.CompareLinksConfigurations = defaultGeneralSettings.CompareLinksConfigurations;
                        DebugLogger.LogInfo("CompareLinksConfigurations in general admin settings is added successfully");
                    }

                    if (generalSettings.LinkWithSourceWorkItem == null)
                    {
                        DebugLogger.LogInfo("LinkWithSourceWorkItem in general admin settings is null");
                        generalSettings.LinkWithSourceWorkItem = defaultGeneralSettings.LinkWithSourceWorkItem;
                        DebugLogger.LogInfo("LinkWithSourceWorkItem in general admin settings is added successfully");
                    }

                    // Permissions are merged by name difference rather than by a fixed name list,
                    // but only while the user list is shorter than the default list.
                    if (generalSettings.PermissionsSettings == null || generalSettings.PermissionsSettings.ConfigField == null)
                    {
                        DebugLogger.LogInfo("PermissionsSettings in general admin settings is null");
                        generalSettings.PermissionsSettings = defaultGeneralSettings.PermissionsSettings;
                        DebugLogger.LogInfo("PermissionsSettings in general admin settings is added successfully");
                    }
                    else if (generalSettings.PermissionsSettings.ConfigField.Count < defaultGeneralSettings.PermissionsSettings.ConfigField.Count)
                    {
                        // Worked example: defaults P1, P2, P3 and user P1, P3 give counts 2 < 3,
                        // so Except returns P2 and it is appended. With user P1, X, Y the counts
                        // are equal, so P2 and P3 are not added even though they are absent.
                        // Except also removes duplicate names, so each missing name is added once.
                        List<string> notSameConfigFields = defaultGeneralSettings.PermissionsSettings.ConfigField.Select(x => x.Name).Except(generalSettings.PermissionsSettings.ConfigField.Select(x => x.Name)).ToList();
                        foreach (string notSameConfigField in notSameConfigFields)
                        {
                            // Every name in the list came from the default list, so Find always
                            // returns an entry here: the first default field with that name.
                            generalSettings.PermissionsSettings.ConfigField.Add(defaultGeneralSettings.PermissionsSettings.ConfigField.Find(x => x.Name == notSameConfigField));
                        }
                    }

                    // ConfigParamsDefaultField, and DateTimePatternConfigurations further down,
                    // are replaced without logging and have no per-field merge.
                    if (generalSettings.ConfigParamsDefaultField == null || generalSettings.ConfigParamsDefaultField.ConfigField == null)
                    {
                        generalSettings.ConfigParamsDefaultField = defaultGeneralSettings.ConfigParamsDefaultField;
                    }

                    if (generalSettings.DatePattern == null || generalSettings.DatePattern.ConfigField == null)
                    {
                        DebugLogger.LogInfo("DatePattern in general admin settings is null");
                        generalSettings.DatePattern = defaultGeneralSettings.DatePattern;
                        DebugLogger.LogInfo("DatePattern in general admin settings is added successfully");
                    }
                    else
                    {
                        // When the date pattern field is present but blank after trimming, the
                        // whole DatePattern section is replaced by the default one, not just that
                        // field. Assigning the new section does not change the list being
                        // enumerated, and break ends the loop at once. A field whose Value is null
                        // makes Trim throw; the outer catch logs it, and the sections from
                        // TimePattern onward are not filled.
                        foreach (var configField in generalSettings.DatePattern.ConfigField)
                        {
                            if (configField.Name == CONST_DATE_PATTERN_FIELD && string.IsNullOrEmpty(configField.Value.Trim()))
                            {
                                DebugLogger.LogInfo("DatePattern field value is null or empty: " + configField.Value);
                                generalSettings.DatePattern = defaultGeneralSettings.DatePattern;
                                DebugLogger.LogInfo("Default DatePattern in general admin settings is added successfully");
                                break;
                            }

                        }

                    }

                    // TimePattern follows the same rules as DatePattern, keyed on the time pattern
                    // field name.
                    if (generalSettings.TimePattern == null || generalSettings.TimePattern.ConfigField == null)
                    {
                        DebugLogger.LogInfo("TimePattern in general admin settings is null");
                        generalSettings.TimePattern = defaultGeneralSettings.TimePattern;
                        DebugLogger.LogInfo("TimePattern in general admin settings is added successfully");
                    }
                    else
                    {
                        foreach (var configField in generalSettings.TimePattern.ConfigField)
                        {
                            // A blank time pattern value replaces the whole TimePattern section
                            // with the default and stops the loop at the first match.
                            if (configField.Name == CONST_TIME_PATTERN_FIELD && string.IsNullOrEmpty(configField.Value.Trim()))
                            {
                                DebugLogger.LogInfo("TimePattern field value is null or empty: " + configField.Value);
                                generalSettings.TimePattern = defaultGeneralSettings.TimePattern;
                                DebugLogger.LogInfo("Default TimePattern in general admin settings is added successfully");
                                break;
                            }

                        }
                    }

                    // DateTimePatternConfigurations, which holds the UTC and time-stamp switches
                    // read further down, is replaced whole when it or its list is missing.
                    if (generalSettings.DateTimePatternConfigurations == null || generalSettings.DateTimePatternConfigurations.ConfigField == null)
                    {
                        generalSettings.DateTimePatternConfigurations = defaultGeneralSettings.DateTimePatternConfigurations;
                    }

                    // TablePropertiesConfigurations is replaced only when null.
                    if (generalSettings.TablePropertiesConfigurations == null)
                    {
                        DebugLogger.LogInfo("TablePropertiesConfigurations in general admin settings is null");
                        generalSettings.TablePropertiesConfigurations = defaultGeneralSettings.TablePropertiesConfigurations;
                        DebugLogger.LogInfo("TablePropertiesConfigurations in general admin settings is added successfully");
                    }

                    // A missing system-defined section takes the defaults as they are. An existing
                    // one goes through UpdateSmartDocsDocumentProperties, which renames old
                    // property names in place. So the renaming runs on the user's stored entries
                    // only, never on defaults copied in here.
                    if (generalSettings.SystemDefinedPropertiesConfigurations == null)
                    {
                        generalSettings.SystemDefinedPropertiesConfigurations = defaultGeneralSettings.SystemDefinedPropertiesConfigurations;
                    }
                    else
                    {
                        generalSettings = UpdateSmartDocsDocumentProperties(generalSettings);
                    }

                }
            }
            catch (System.Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            // This is returned even after a caught exception; in that case only the sections
            // handled before the failure have been filled.
            return generalSettings;
        }

        /// <summary>
        /// This Method to Update SmartDocs Document Property
        /// </summary>
        /// <param name="generalSettings"></param>
        static GeneralSettings UpdateSmartDocsDocumentProperties(GeneralSettings generalSettings)
        {
            // Renames entries in the system-defined property list: the document-version name
            // becomes the SmartDocs-version name, and the document-URL name becomes the URL name.
            // Only the Name of existing entries changes, so the list is not structurally modified
            // and renaming while enumerating it does not throw. A null settings object, section or
            // list returns the input unchanged.
            List<ConfigField> systemDefinedPropertiesConfig = generalSettings?.SystemDefinedPropertiesConfigurations?.ConfigField;
            int index = -1;
            if (systemDefinedPropertiesConfig == null)
            {
                return generalSettings;
            }
            // Each pass over the list renames at most one entry, found by name search rather than
            // by the current element, so the number of renames is at most the list length. Worked
            // example: for Version, Url, Other, pass one renames Version, pass two finds no
            // Version left and renames Url, and pass three changes nothing.
            foreach (ConfigField systemDefinedProperties in systemDefinedPropertiesConfig)
            {
                if (systemDefinedPropertiesConfig.Exists(x => x.Name == CONS_DOCUMENT_PROPERTIES_DOCUMENT_VERSION))
                {
                    // FindIndex returns the first match, so duplicate version entries are renamed
                    // one per pass, before any URL entry is reached.
                    index = systemDefinedPropertiesConfig.FindIndex(x => x.Name == CONS_DOCUMENT_PROPERTIES_DOCUMENT_VERSION);
                    if (index > -1)
                    {
                        systemDefinedPropertiesConfig[index].Name = CONS_DOCUMENT_PROPERTIES_SMART_DOCS_VERSION;
                    }
                }
                else
                {
                    // The URL rename is tried only in a pass where no document-version entry
                    // remains, which is why version names are always converted first.
                    if (systemDefinedPropertiesConfig.Exists(x => x.Name == CONS_DOCUMENT_PROPERTIES_DOCUMENT_URL))
                    {
                        index = systemDefinedPropertiesConfig.FindIndex(x => x.Name == CONS_DOCUMENT_PROPERTIES_DOCUMENT_URL);
                        if (index > -1)
                        {
                            systemDefinedPropertiesConfig[index].Name = CONS_DOCUMENT_PROPERTIES_URL;
                        }
                    }
                }
            }

            return generalSettings;
        }

        /// <summary>
        /// Method used to add the missing config fields from the default config fields
        /// </summary>
        /// <param name="configFields"></param>
        /// <param name="defaultConfigFields"></param>
        /// <param name="constant"></param>
        static void AddDefaultConfigField(List<ConfigField> configFields, List<ConfigField> defaultConfigFields, string[] constant)
        {
            // Only the names in constant are considered. For each name the user list is searched,
            // and if no entry has that name, the first default entry with it is appended. Example:
            // constant S1, S2, user list S1, defaults S1, S2, S3. S1 is found and skipped, S2 is
            // copied from the defaults, and S3 is ignored because it is not in constant.
            try
            {
                foreach (string constValue in constant)
                {
                    // The inner try handles each name on its own. If defaultConfigFields is null,
                    // Find throws for that name, the error is logged, and the loop moves to the
                    // next name.
                    try
                    {
                        // A null configFields skips every name, so nothing is added and no list is
                        // created. Names are compared with StringComparison.CurrentCulture, which
                        // is case-sensitive, so a user field that differs only in case does not
                        // count as present, and the default is added next to it.
                        if (configFields != null && configFields.Find(field => string.Compare(field.Name, constValue, StringComparison.CurrentCulture) == 0) == null)
                        {
                            // A null constValue is only logged and the search goes on;
                            // string.Compare treats two nulls as equal, so it matches fields whose
                            // Name is also null.
                            if (constValue == null)
                            {
                                DebugLogger.LogInfo("constValue is null");
                            }
                            ConfigField defaultConfigField = defaultConfigFields.Find(field => string.Compare(field.Name, constValue, StringComparison.CurrentCulture) == 0);
                            // A name listed in constant but absent from the defaults is skipped
                            // without logging.
                            if (defaultConfigField != null)
                            {
                                configFields.Add(defaultConfigField);
                                DebugLogger.LogInfo(defaultConfigField.Name + " config field is added successfully");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Method used to set the default values to the review collection properties
        /// </summary>
        /// <param name="reviewSettings"></param>
        /// <returns></returns>
        public static ReviewManagementSettings SetDefaultReviewSettingsValuesToCollection(ReviewManagementSettings reviewSettings)
        {
            // Follows the same pattern as the general filler: get defaults from
            // GetDefaultReviewSetting, then for each section either replace it whole when it or
            // its ConfigField list is null, or add fixed named fields through
            // AddDefaultConfigField. If a default section is null while the user's is present,
            // reading its ConfigField throws, and the outer catch stops all later sections.
            try
            {
                ReviewManagementSettings defaultReviewSettings = GetDefaultReviewSetting();
                // Null input or null defaults leave everything untouched, and the input is
                // returned as it was given.
                if (reviewSettings != null && defaultReviewSettings != null)
                {
                    // ReviewResponseActions, MrUserList and PostStateRule are replaced only when
                    // null, and their contents are never merged.
                    if (reviewSettings.ReviewResponseActions == null)
                    {
                        DebugLogger.LogInfo("ReviewResponseActions in Review admin settings is null");
                        reviewSettings.ReviewResponseActions = defaultReviewSettings.ReviewResponseActions;
                        DebugLogger.LogInfo("ReviewResponseActions in Review admin settings is added successfully");
                    }
                    if (reviewSettings.MrUserList == null)
                    {
                        DebugLogger.LogInfo("Initialized MrUserList");
                        reviewSettings.MrUserList = defaultReviewSettings.MrUserList;
                        DebugLogger.LogInfo("Initialized MrUserList Successfully");
                    }

                    if (reviewSettings.RulesConfigurations == null || reviewSettings.RulesConfigurations.ConfigField == null)
                    {
                        DebugLogger.LogInfo("RulesConfigurations in Review admin settings is null");
                        reviewSettings.RulesConfigurations = defaultReviewSettings.RulesConfigurations;
                        DebugLogger.LogInfo("RulesConfigurations in Review admin settings is added successfully");
                    }
                    else
                    {
                        List<ConfigField> configFields = reviewSettings.RulesConfigurations.ConfigField;
                        List<ConfigField> defaultConfigFields = defaultReviewSettings.RulesConfigurations.ConfigField;
                        // The eight rule flags are merged by name; each is added only when the
                        // user list lacks it and the defaults contain it.
                        string[] constant = { CONST_SHOW_RULES_SECTION, CONST_SHOW_APPROVE_AS_PACKAGE, CONST_SHOW_ASK_FOR_PWD, CONST_CHECK_APPROVE_AS_PACKAGE, CONST_CHECK_ASK_FOR_PWD, CONST_SHOW_STATES, CONST_SHOW_AUTOCLOSE, CONST_CHECK_AUTOCLOSE };
                        AddDefaultConfigField(configFields, defaultConfigFields, constant);
                    }

                    if (reviewSettings.EmailConfigurable == null || reviewSettings.EmailConfigurable.ConfigField == null)
                    {
                        DebugLogger.LogInfo("EmailConfigurable in Review admin settings is null");
                        reviewSettings.EmailConfigurable = defaultReviewSettings.EmailConfigurable;
                        DebugLogger.LogInfo("EmailConfigurable in Review admin settings is added successfully");
                    }
                    else
                    {
                        List<ConfigField> configFields = reviewSettings.EmailConfigurable.ConfigField;
                        List<ConfigField> defaultConfigFields = defaultReviewSettings.EmailConfigurable.ConfigField;
                        // The three email triggers (complete, reject, responder action) are merged
                        // one by one, so any trigger the user already set keeps its value.
                        string[] constant = { CONST_REVIEW_EMAIL_COMPLETE, CONST_REVIEW_EMAIL_REJECT, CONST_REVIEW_EMAIL_RESPONSER_ACTION };
                        AddDefaultConfigField(configFields, defaultConfigFields, constant);
                    }

                    if (reviewSettings.EmailReminder == null || reviewSettings.EmailReminder.ConfigField == null)
                    {
                        DebugLogger.LogInfo("EmailReminder in Review admin settings is null");
                        reviewSettings.EmailReminder = defaultReviewSettings.EmailReminder;
                        DebugLogger.LogInfo("EmailReminder in Review admin settings is added successfully");
                    }
                    else
                    {
                        List<ConfigField> configFields = reviewSettings.EmailReminder.ConfigField;
                        List<ConfigField> defaultConfigFields = defaultReviewSettings.EmailReminder.ConfigField;
                        // The reminder-day count and the reminder switch are topped up separately,
                        // so a user who set one keeps it and only the other comes from defaults.
                        string[] constant = { CONST_REVIEW_DEFAULT_REMINDER_DAYS, CONST_REVIEW_DEFAULT_REMINDER };
                        AddDefaultConfigField(configFields, defaultConfigFields, constant);
                    }

                    if (reviewSettings.PostStateRule == null)
                    {
                        DebugLogger.LogInfo("PostStateRule in Review admin settings is null");
                        reviewSettings.PostStateRule = defaultReviewSettings.PostStateRule;
                        DebugLogger.LogInfo("PostStateRule in Review admin settings is added successfully");
                    }

                    if (reviewSettings.AuditReportExtension == null || reviewSettings.AuditReportExtension.ConfigField == null)
                    {
                        DebugLogger.LogInfo("AuditReportExtension in Review admin settings is null");
                        reviewSettings.AuditReportExtension = defaultReviewSettings.AuditReportExtension;
                        DebugLogger.LogInfo("AuditReportExtension in Review admin settings is added successfully");
                    }
                    else
                    {
                        List<ConfigField> configFields = reviewSettings.AuditReportExtension.ConfigField;
                        List<ConfigField> defaultConfigFields = defaultReviewSettings.AuditReportExtension.ConfigField;
                        string[] constant = { CONST_AUDIT_REPORT_EXTENSION };
                        AddDefaultConfigField(configFields, defaultConfigFields, constant);
                    }

                    if (reviewSettings.DueDateConfigurations == null || reviewSettings.DueDateConfigurations.ConfigField == null)
                    {
                        DebugLogger.LogInfo("DueDateConfigurations in Review admin settings is null");
                        reviewSettings.DueDateConfigurations = defaultReviewSettings.DueDateConfigurations;
                        DebugLogger.LogInfo("DueDateConfigurations in Review admin settings is added successfully");
                    }
                    else
                    {
                        List<ConfigField> configFields = reviewSettings.DueDateConfigurations.ConfigField;
                        List<ConfigField> defaultConfigFields = defaultReviewSettings.DueDateConfigurations.ConfigField;
                        // All six due-date fields are merged individually; a user list that has
                        // only the default due date, for example, gains the other five from the
                        // defaults.
                        string[] constant = { CONST_DEFAULT_DUE_DATE, CONST_DEFAULT_DUE_DATE_VALUE, CONST_CHANGE_DUE_DATE_REQUEST_POPUP, CONST_SHOW_DUE_DATE_REQUEST_POPUP, CONST_EXTEND_DUE_DATE, CONST_CLEAR_DUE_DATE };
                        AddDefaultConfigField(configFields, defaultConfigFields, constant);
                    }

                    if (reviewSettings.NonParticipantConfigurations == null || reviewSettings.NonParticipantConfigurations.ConfigField == null)
                    {
                        DebugLogger.LogInfo("NonParticipantConfigurations in Review admin settings is null");
                        reviewSettings.NonParticipantConfigurations = defaultReviewSettings.NonParticipantConfigurations;
                        DebugLogger.LogInfo("NonParticipantConfigurations in Review admin settings is added successfully");
                    }
                    else
                    {
                        List<ConfigField> configFields = reviewSettings.NonParticipantConfigurations.ConfigField;
                        List<ConfigField> defaultConfigFields = defaultReviewSettings.NonParticipantConfigurations.ConfigField;
                        // Non-participant, submit-comment, mandatory-approver-role and
                        // show-response-actions sections each merge a single named field in the
                        // same way.
                        string[] constant = { CONST_ALLOW_NON_PARTICIPANT };
                        AddDefaultConfigField(configFields, defaultConfigFields, constant);
                    }

                    if (reviewSettings.SubmitCommentConfigurations == null || reviewSettings.SubmitCommentConfigurations.ConfigField == null)
                    {
                        DebugLogger.LogInfo("SubmitCommentConfigurations in Review admin settings is null");
                        reviewSettings.SubmitCommentConfigurations = defaultReviewSettings.SubmitCommentConfigurations;
                        DebugLogger.LogInfo("SubmitCommentConfigurations in Review admin settings is added successfully");
                    }
                    else
                    {
                        List<ConfigField> configFields = reviewSettings.SubmitCommentConfigurations.ConfigField;
                        List<ConfigField> defaultConfigFields = defaultReviewSettings.SubmitCommentConfigurations.ConfigField;
                        string[] constant = { CONST_ALLOW_SUBMIT_COMMENT };
                        AddDefaultConfigField(configFields, defaultConfigFields, constant);
                    }

                    if (reviewSettings.MandatoryApproverRoleConfigurations == null || reviewSettings.MandatoryApproverRoleConfigurations.ConfigField == null)
                    {
                        DebugLogger.LogInfo("MandatoryApproverRoleConfigurations in Review admin settings is null");
                        reviewSettings.MandatoryApproverRoleConfigurations = defaultReviewSettings.MandatoryApproverRoleConfigurations;
                        DebugLogger.LogInfo("MandatoryApproverRoleConfigurations in Review admin settings is added successfully");
                    }
                    else
                    {
                        List<ConfigField> configFields = reviewSettings.MandatoryApproverRoleConfigurations.ConfigField;
                        List<ConfigField> defaultConfigFields = defaultReviewSettings.MandatoryApproverRoleConfigurations.ConfigField;
                        string[] constant = { CONST_MANDATORY_APPROVER_ROLE };
                        AddDefaultConfigField(configFields, defaultConfigFields, constant);
                    }

                    if (reviewSettings.ShowReviewResponseActionsConfiguration == null || reviewSettings.ShowReviewResponseActionsConfiguration.ConfigField == null)
                    {
                        DebugLogger.LogInfo("ShowReviewResponseActionsConfiguration in Review admin settings is null");
                        reviewSettings.ShowReviewResponseActionsConfiguration = defaultReviewSettings.ShowReviewResponseActionsConfiguration;
                        DebugLogger.LogInfo("ShowReviewResponseActionsConfiguration in Review admin settings is added successfully");
                    }
                    else
                    {
                        List<ConfigField> configFields = reviewSettings.ShowReviewResponseActionsConfiguration.ConfigField;
                        List<ConfigField> defaultConfigFields = defaultReviewSettings.ShowReviewResponseActionsConfiguration.ConfigField;
                        string[] constant = { CONST_SHOW_REVIEW_RESPONSE_ACTIONS };
                        AddDefaultConfigField(configFields, defaultConfigFields, constant);
                    }

                    if (reviewSettings.MRCredentialsApprovalConfiguration == null || reviewSettings.MRCredentialsApprovalConfiguration.ConfigField == null)
                    {
                        DebugLogger.LogInfo("MRCredentialsApprovalConfiguration in Review admin settings is null");
                        reviewSettings.MRCredentialsApprovalConfiguration = defaultReviewSettings.MRCredentialsApprovalConfiguration;
                        DebugLogger.LogInfo("MRCredentialsApprovalConfiguration in Review admin settings is added successfully");
                    }
                    else
                    {
                        List<ConfigField> configFields = reviewSettings.MRCredentialsApprovalConfiguration.ConfigField;
                        List<ConfigField> defaultConfigFields = defaultReviewSettings.MRCredentialsApprovalConfiguration.ConfigField;
                        // Three credential-approval flags are merged by name; for example, a user
                        // list holding only the all-authentication flag gains the two credential
                        // flags from the defaults.
                        string[] constant = { CONST_ALLOW_ALL_AUTHENTICATION_FOR_APPROVAL, CONST_ALLOW_AZURE_DEVOP_CREDENTIALS, CONST_ALLOW_MR_CREDENTIALS };
                        AddDefaultConfigField(configFields, defaultConfigFields, constant);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            // The same object as the input is returned, filled up to the point of any caught
            // failure.
            return reviewSettings;
        }

        public static string GetDateTimePattern(string collectionId, string collectionName)
        {
            // The result is the date pattern, one space, then the time pattern; for example,
            // stored values (dd.MM.yyyy) and HH:mm give dd.MM.yyyy HH:mm. Each helper catches its
            // own errors and returns an empty string when its lookup throws, so a failed time
            // lookup gives the date pattern followed by a lone trailing space.
            string collectionSetting = string.Empty;
            try
            {
                collectionSetting = GetDatePatternFromSettings(collectionId, collectionName) + " " + GetTimePatternFromSettings(collectionId, collectionName);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return collectionSetting;
        }

        public static string GetDatePatternFromSettings(string collectionId, string collectionName)
        {
            string datePatternCollectionSetting = string.Empty;
            try
            {
                // The value is looked up by the date pattern field name within the date-pattern
                // settings type for the given collection name and id; null or empty falls back to
                // the constant default pattern.
                string collectionSettingValue = SettingsHelper.GetGeneralUserSettings(CONST_DATE_PATTERN_FIELD, SettingsType.DatePatternField, collectionName, collectionId);
                if (string.IsNullOrEmpty(collectionSettingValue))
                {
                    datePatternCollectionSetting = CONST_DEFAULT_DATE_PATTERN;
                    DebugLogger.LogInfo("Date pattern settings is null");
                    DebugLogger.LogDebug("Returning default date pattern: " + datePatternCollectionSetting);
                }
                else
                {
                    // Trim removes every leading and trailing parenthesis but keeps inner ones:
                    // (dd.MM.yyyy) becomes dd.MM.yyyy and ((x)) becomes x. Whitespace is not
                    // trimmed first, so a value such as " (x) " keeps both its spaces and its
                    // parentheses.
                    datePatternCollectionSetting = collectionSettingValue.Trim('(', ')');
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            // After an exception this is still the empty initial value, not the default pattern;
            // only an empty stored value yields the default.
            return datePatternCollectionSetting;
        }

        public static string GetTimePatternFromSettings(string collectionId, string collectionName)
        {
            string timePatternCollectionSetting = string.Empty;
            try
            {
                // Mirrors the date lookup, using the time pattern field and settings type, with
                // the same fallback to the constant default time pattern.
                string collectionSettingValue = SettingsHelper.GetGeneralUserSettings(CONST_TIME_PATTERN_FIELD, SettingsType.TimePatternField, collectionName, collectionId);
                if (string.IsNullOrEmpty(collectionSettingValue))
                {
                    timePatternCollectionSetting = CONST_DEFAULT_TIME_PATTERN;
                    DebugLogger.LogInfo("Time pattern settings is null");
                    DebugLogger.LogDebug("Returning default time pattern: " + timePatternCollectionSetting);
                }
                else
                {
                    // The same parenthesis trimming as the date pattern applies, and an exception
                    // again leaves an empty string rather than the default.
                    timePatternCollectionSetting = collectionSettingValue.Trim('(', ')');
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return timePatternCollectionSetting;
        }

        public static bool GetUtcApplySetting(string collectionId, string collectionName)
        {
            // Defaults to true. An empty stored value, or any exception, including a
            // FormatException from Convert.ToBoolean, leaves it true.
            bool collectionSetting = true;
            try
            {
                string collectionSettingValue = SettingsHelper.GetGeneralUserSettings(CONST_DATE_TIME_CONFIG_UTC, SettingsType.DateTimePatternConfigurations, collectionName, collectionId);
                if (string.IsNullOrEmpty(collectionSettingValue))
                {
                    DebugLogger.LogInfo("Utc settings is null or empty");
                }
                else
                {
                    // Convert.ToBoolean on a string accepts True or False in any letter case, with
                    // surrounding whitespace; a value such as 1 or yes throws, and the catch keeps
                    // the true default.
                    collectionSetting = Convert.ToBoolean(collectionSettingValue);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return collectionSetting;
        }

        /// <summary>
        /// Gets Time Stamp Setting from collection setting in to boolean
        /// </summary>
        /// <returns>collection Setting value</returns>
        public static bool GetTimeStampShowSetting(string collectionId, string collectionName)
        {
            // Uses the same lookup and parsing as GetUtcApplySetting, against the time-stamp-show
            // field of the date-time pattern configurations, and also stays true when the value is
            // missing or cannot be parsed.
            bool collectionSetting = true;
            try
            {
                string collectionSettingValue = SettingsHelper.GetGeneralUserSettings(CONST_DATE_TIME_CONFIG_TIME_STAMP_SHOW, SettingsType.DateTimePatternConfigurations, collectionName, collectionId);
                if (string.IsNullOrEmpty(collectionSettingValue))
                {
                    DebugLogger.LogInfo("Time stamp show settings is null or empty");
                }
                else
                {
                    collectionSetting = Convert.ToBoolean(collectionSettingValue);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return collectionSetting;
        }
        /// <summary>
        /// check the date mode
        /// </summary>
        /// <param name="dateTimeKind">Indicates whether a time represents a local time, a Coordinated Universal Time (UTC), or is not specified as either local time or UTC.</param>
        /// <returns></returns>
        public static bool GetIsDateToUtcApplyValue(DateTimeKind dateTimeKind)
        {
            // Returns false only for DateTimeKind.Utc; Local and Unspecified both return true, so
            // values of unknown kind are grouped with local ones.
            bool isDateToUtcApply = true;
            try
            {
                if (dateTimeKind == DateTimeKind.Utc)
                {
                    isDateToUtcApply = false;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return isDateToUtcApply;
        }
    }
}
