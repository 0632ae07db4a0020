namespace torneTo.Web.Common
{
    // Other names callers use: GeneralSettings -> WorkItemProperty (the work item display fields); UserGeneralSettings -> TablePropertiesConfigurations (its keys are the table properties); DatePattern -> DatePatternField; TimePattern -> TimePatternField; CONFIGFIELD -> ConfigField; DisplaySetting -> DateTimePatternConfigurations (IsUtcApply, IsTimeStampShow).
    public enum SettingsType
    {
        /// <summary>
        /// Implicit values run 0 to 11 in declaration order. Append new members at the end to keep
        /// the existing numbers.
        /// </summary>
        WorkItemProperty,

        Field,

        ConfigField,

        EmailConfigurationSettings,

        AutoSaveSettings,

        CompareLinksConfigurations,

        PermissionsSettings,

        ConfigParamsDefaultField,

        DatePatternField,

        TimePatternField,

        DateTimePatternConfigurations,

        TablePropertiesConfigurations,

    }
}
