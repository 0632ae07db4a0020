namespace torneTo.BAL
{
    /// <summary>
    /// Request headers, app settings and connection settings keys the resource operations read, with the values the
    /// UI sends and Connect stores (see BALCommon.GetProjectSettings).
    /// </summary>
    public partial class Constants
    {
        /// <summary>The message property holding the incoming HTTP request (HttpRequestMessageProperty.Name).</summary>
        public const string HTTP_REQUEST = "httpRequest";
        /// <summary>The header carrying an artifact's server path.</summary>
        public const string RESOURCE_PATH = "resourcePath";
        /// <summary>App setting: custom controls are kept per server (a folder named after the server's host).</summary>
        public const string ENABLE_SERVER_BASED_CUSTOM_CONTROLS = "EnableServerBasedCustomControls";
        public const string EMPTY_STRING = "";
        public const string COPY_FILE_WITH_NEW_WORK_ITEM = "CopyFileWithNewWorkItems";

        public const string WORKSPACE_CONNECTION_URI = "SetServerUri";
        public const string WORKSPACE_SELECTED_PROJECT = "SetProjectName";
        public const string SETTINGS_WORKSPACE_CONNECTION_URI = "SetServerUri";
        public const string SETTINGS_WORKSPACE_CONNECTION_URI_ID = "SetServerUriId";
        public const string SETTINGS_WORKSPACE_CONNECTION_PROJECT_URI = "SetProjectUri";
        public const string SETTINGS_WORKSPACE_SELECTED_PROJECT = "SetProjectName";
        public const string SETTINGS_SCROOTFOLDER = "ScRootFolder";
        public const string SETTINGS_APPLICATIONFOLDER = "applicationfolder";
        public const string CONNECTED_TEAMFOLDER = "connectedteamfolder";
        public const string CONNECTED_TEAMGUID = "connectedteamguid";
        public const string COLLECTION_NAME = "collectionName";
        public const string COLLECTION_ID = "collectionId";
        public const string TFS_USER_STAKEHOLDER = "isTfsUserStakeholder";
    }
}
