namespace torneTo.Web.Common
{
    // Other names callers use: Generic -> GeneralSettings; Review -> ReviewManagementSettings; Baselining -> BaselineSettings; VersionPackage -> VersionPackageSettings.
    public enum ModuleType
    {
        /// <summary>
        /// The names equal the SettingConstants strings, and the implicit values run 0 to 4.
        /// </summary>
        BaselineSettings,

        GeneralSettings,

        ReviewManagementSettings,

        SmartDocsSettings,

        VersionPackageSettings

    }
}
