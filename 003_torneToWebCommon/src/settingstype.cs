namespace torneTo.Web.Common
{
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
