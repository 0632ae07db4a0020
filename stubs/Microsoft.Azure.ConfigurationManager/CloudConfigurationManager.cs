// Stands in for Microsoft.Azure.ConfigurationManager: with no Azure role environment here, a setting is read
// from the application's appSettings, as the real class does outside a role.
namespace Microsoft.Azure
{
    public static class CloudConfigurationManager
    {
        public static string GetSetting(string name) { return System.Configuration.ConfigurationManager.AppSettings[name]; }
        public static string GetSetting(string name, bool outputResultsToTrace) { return GetSetting(name); }
    }
}
