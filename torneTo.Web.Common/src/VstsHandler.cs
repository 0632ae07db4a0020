namespace torneTo.Web.Common
{
    using System;

    /// <summary>
    /// Builds server addresses that fit the kind of server: a hosted Azure DevOps account
    /// (visualstudio.com or dev.azure.com), whose URL already names the collection, or an
    /// on-premises server, whose URL is followed by the collection name.
    /// </summary>
    public static class VstsHandler
    {
        private const string CONST_VISUAL_STUDIO_COM = "visualstudio.com";
        private const string CONST_DEV_AZURE_COM = "dev.azure.com";

        public static bool IsVstsConnected(string serverUrlOrName)
        {
            return !string.IsNullOrEmpty(serverUrlOrName) &&
                (serverUrlOrName.IndexOf(CONST_VISUAL_STUDIO_COM, StringComparison.OrdinalIgnoreCase) >= 0 || serverUrlOrName.IndexOf(CONST_DEV_AZURE_COM, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public static string GetServerCompatibleUrl(string serverUrl, string collectionName)
        {
            string url = (serverUrl ?? string.Empty).TrimEnd('/');
            return IsVstsConnected(url) || string.IsNullOrEmpty(collectionName) ? url : url + "/" + collectionName;
        }

        /// <summary>The collection name for the server: the account name for a hosted account.</summary>
        public static string GetServerCompatibleCollectionName(string serverUrl, string collectionName)
        {
            if (!IsVstsConnected(serverUrl))
            {
                return collectionName;
            }
            Uri uri = new Uri(serverUrl);
            return uri.Host.IndexOf(CONST_DEV_AZURE_COM, StringComparison.OrdinalIgnoreCase) >= 0 ? uri.AbsolutePath.Trim('/').Split('/')[0] : uri.Host.Split('.')[0];
        }

        public static string GetServerCompatibleWorkItemUrl(string serverUrl, string collectionName, string projectName, string workItemId = "")
        {
            return GetServerCompatibleUrl(serverUrl, collectionName) + "/" + projectName + "/_workitems/edit/" + workItemId;
        }

        public static string GetServerCompatibleTestCaseSharedParameterUrl(string serverUrl, string collectionName, string projectName)
        {
            return GetServerCompatibleUrl(serverUrl, collectionName) + "/" + projectName + "/_testManagement/sharedParameters";
        }
    }
}
