namespace torneTo.Web.Services.OAuth
{
    /// <summary>
    /// Keys of a connection's settings and request headers, as Connect stores them in the persistence server's settings.
    /// </summary>
    public static class ParameterKeys
    {
        /// <summary>The setting holding the server (collection) address.</summary>
        public const string SERVER_BASE_URL = "SetServerUri";
        public const string WORKSPACE_CONNECTION_URI_ID = "SetServerUriId";
        public const string COLLECTION_NAME = "collectionName";
        public const string COLLECTION_ID = "collectionId";
    }
}
