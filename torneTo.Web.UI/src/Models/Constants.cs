namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// Constants values
    /// </summary>
    public class Constants
    {
        #region Cookies        
        /// <summary>
        /// All cookies name are stored in one cookies with name 
        /// torneToWebAccess. Hence this key for TFS user info
        /// </summary>
        public const string COOKIES_NAME = "torneToWebAccess";

        /// <summary>
        /// embed api call is invoked then its authentication value containing
        /// TFS credentials (TFS server URL, is user and password)
        /// is stored in this key
        /// </summary>       
        public const string COOKIES_VALUE_TFS_SERVER_URL = "tfsServerUrl";

        /// <summary>
        /// embed api call is invoked then its authentication value containing
        /// TFS credentials (TFS server URL, is user and password)
        /// is stored in this key
        /// </summary>       
        public const string COOKIES_VALUE_USER_ID = "userID";

        /// <summary>
        /// embed api call is invoked then its authentication value containing
        /// TFS credentials (TFS server URL, is user and password)
        /// is stored in this key
        /// </summary>       
        public const string COOKIES_VALUE_TOKEN_KEY = "tokenKey";
        #region embed

        /// <summary>
        /// key for a cashed value of already authorized server and it collection
        /// </summary>
        public const string COOKIES_CREDENTIAL_CACHE = "credentialCache";

        /// <summary>
        /// eGREAT web user type
        /// </summary>
        public const string COOKIES_VALUE_STAKEHOLDER = "stakeHolder";

        /// <summary>
        /// cashe for already validated credential
        /// </summary>
        public const string COOKIES_VALUE_EMBED_CREDENTIAL_CACHE = "embedCredentialCache";
        #endregion
        #endregion

        #region Session
        #region Server Info
        /// <summary>
        /// Current language
        /// </summary>
        public const string SESSION_CURRENT_LANGUAGE = "CurrentLanguage";

        /// <summary>
        /// Current exception
        /// </summary>
        public const string SESSION_CURRENT_EXCEPTION = "ExceptionValue";

        /// <summary>
        /// Application exception for client Traces
        /// </summary>
        public const string SESSION_APP_EXCEPTION = "AppExceptionValue";

        /// <summary>
        /// User name
        /// </summary>
        public const string SESSION_USER_NAME = "CurrentUserName";

        /// <summary>
        /// Original Dir
        /// </summary>
        public const string SESSION_ORIGINAL_DIR = "OriginalDir";

        /// <summary>
        /// User dompain
        /// </summary>
        public const string SESSION_USER_DOMAIN = "CurrentUserDomain";

        /// <summary>
        /// Current User Logged in 
        /// </summary>
        public const string SESSION_USER_LOGGED_IN = "CurrentUserLoggedIn";

        /// <summary>
        /// Session for trial activation
        /// </summary>
        public const string SESSION_TRIAL_ACTIVATED = "TrialActivated";

        /// <summary>
        /// Session key for the list of features the current licence allows.
        /// </summary>
        public const string SESSION_ALLOWED_FEATURES = "AllowedFeatures";

        /// <summary>
        /// User default role
        /// </summary>
        public const string SESSION_USER_DEFAULT_ROLE = "UserDefaulRole";

        /// <summary>
        /// License type
        /// </summary>
        public const string SESSION_LICENSE_TYPE = "LicenseType";

        /// <summary>
        /// License information
        /// </summary>
        public const string SESSION_LICENSE_INFORMATION = "LicenseInformation";

        /// <summary>
        /// Copilot StandAlone License information
        /// </summary>
        public const string SESSION_COPILOT_STANDALONE_LICENSE_INFORMATION = "CopilotStandaloneLicenseInformation";

        /// <summary>
        /// Set session to check valid Copilot StandAlone License
        /// </summary>
        public const string SESSION_LICENSE_INFORMATION_WITHOUT_AUTHENTICATE = "LicenseInformationWithoutAuthenticate";

        /// <summary>
        /// Current TFS URL
        /// </summary>
        public const string SESSION_TFS_URL = "CurrentTfsUrl";

        /// <summary>
        /// Project token key
        /// </summary>
        public const string SESSION_PROJECT_TOKEN_KEY = "ProjectTokenKey";

        /// <summary>
        /// Project URI
        /// </summary>
        public const string SESSION_PROJECT_URI = "ProjectUri";

        /// <summary>
        /// Collection name (of Selected project to access)
        /// </summary>
        public const string SESSION_PROJECT_COLLECTION_NAME = "ProjectCollectionName";        

        /// <summary>
        /// Project root folder
        /// </summary>
        public const string SESSION_PROJECT_ROOT_FOLDER = "ProjectRootFolder";

        /// <summary>
        /// Baseline Root Folder Path
        /// </summary>
        public const string SESSION_BASELINE_ROOT_FOLDER = "BaselineRootFolder";

        /// <summary>
        /// Project Name
        /// </summary>
        public const string SESSION_PROJECT_Name = "ProjectFolder";

        /// <summary>
        /// Project Team Name
        /// </summary>
        public const string SESSION_TEAM_Name = "TeamFolder";

        /// <summary>
        /// Project Team GUID
        /// </summary>
        public const string SESSION_TEAM_GUID = "TeamGUID";

        /// <summary>
        /// Recent Projects list of User
        /// </summary>
        public const string SESSION_RECENT_PROJECT_LIST = "RecentUserProjectsList";

        /// <summary>
        /// All Projects of collection
        /// </summary>
        public const string SESSION_PROJECT_COLLECTION = "ProjectsCollection";


        /// <summary>
        /// Project Teams List for selected project
        /// </summary>
        public const string SESSION_PROJECT_TEAMS_COLLECTION = "ProjectsTeamsCollection";

        /// <summary>
        /// Team Collection
        /// </summary>
        public const string SESSION_TEAMS_COLLECTION = "TeamsCollection";

        /// <summary>
        /// Remember Me 
        /// </summary>
        public const string SESSION_REMEMBER_ME = "RememberMe";

        /// <summary>
        /// StakeHolder license
        /// </summary>
        public const string SESSION_STAKEHOLDER_LICENSE = "StakeHolder";

        /// <summary>
        /// Session key for the user's time-zone offset.
        /// </summary>
        public const string SESSION_USER_TIMEZONE_OFFSET = "TimeZoneOffset";

        /// <summary>
        /// Session string for error getting access key String insufficeitn ProjectCollection Permission
        /// </summary>
        public const string SESSION_STRING_GET_ACCESS_KEY_ERROR = "SessionStringGetAccessKeyError";

        /// <summary>
        /// Session string user tokens(username/password) for server(AddServerTask and UpdateServerTask)
        /// </summary>
        public const string SESSION_USER_TOKENS_WITH_SERVER = "UserTokensForServer";

        /// <summary>
        /// Session string for storing Reference Document folders
        /// </summary>
        public const string SESSION_REFERENCE_DOCUMENT_FOLDERS = "ReferenceDocumentFolders";

        /// <summary>
        /// Session String to store all tfs project information
        /// </summary>
        public const string SESSION_TFS_PROJECT_INFO = "TfsProjectInfo";

        /// <summary>
        /// Session string control collection
        /// </summary>
        public const string SESSION_CONTROLS_COLLECTION = "ControlsCollection";
        #endregion

        #region Task

        /// <summary>
        /// session for Check DefaultWorkItem Type
        /// </summary>
        public const string SESSION_DEFAULT_WORKITEM_TYPE_TASK = "DefaultWorkItemTypeTask";

        /// <summary>
        /// session for check Task is running
        /// </summary>
        public const string SESSION_DEFAULT_WORKITEM_TYPE_STATUS = "IsDefaultWorkItemTypesBTRunning";

        #region workItem
        /// <summary>
        /// Work Item Type
        /// </summary>
        public const string SESSION_DEFAULT_WORKITEM_TYPE = "DefaultWorkItemType";

        /// <summary>
        /// Session key linked work items in diagram page
        /// </summary>
        public const string SESSION_LINKED_WI_COLLECTION = "LinkedWorkItemsFromDiagramPage";

        /// <summary>
        /// Session key for WorkItem  in diagram page
        /// </summary>
        public const string SESSION_PAGE_WI = "PageWorkItemFromDiagramPage";
        #endregion

        #endregion

        #region QOP 1037085
        /// <summary>
        /// To save the persistence tab selected in settings
        /// </summary>
        public const string SESSION_SELECTED_TAB = "SelectedTab";

        /// <summary>
        /// To save the persistence tab selected in admin settings
        /// </summary>
        public const string SESSION_SELECTED_ADMIN_PANEL_TAB = "SelectedAdminPanelTab";

        /// <summary>
        /// To save the selected review id in Summary
        /// </summary>
        public const string SESSION_SELECTED_REVIEW_ID = "SelectedReviewId";
        #endregion
        #region DevOpsOnline
        /// <summary>
        /// string for handling callback of OAuth
        /// </summary>
        public const string SESSION_COMPLETE_URL_VSO = "CompleteUrlForVSO";

        /// <summary>
        /// Session key for the folder-and-file collection. The keys at the two lines below share
        /// this prefix but are separate entries, each holding its own value.
        /// </summary>
        public const string SESSION_FOLDER_FILE_COLLECTION = "FolderAndFileCollection";

        /// <summary>
        /// Session key for the task that builds the folder-and-file collection. It is kept apart
        /// from the collection itself, in the same way as the other "...Task" keys.
        /// </summary>
        public const string SESSION_FOLDER_FILE_COLLECTION_TASK = "FolderAndFileCollectionTask";

        /// <summary>
        /// Session key for the dictionary form of the folder-and-file data. It is a separate entry
        /// from the plain collection.
        /// </summary>
        public const string SESSION_FOLDER_FILE_COLLECTION_DICTIONARY = "FolderAndFileCollectionDictionary";

        /// <summary>
        /// Session key for the session-expired indicator.
        /// </summary>
        public const string SESSION_EXPIRED = "IsSessionExpired";

        /// <summary>
        /// Session key for cached information about users.
        /// </summary>
        public const string SESSION_USERS_INFO = "UsersInfo";

        /// <summary>
        /// Session key for the signed-in user's own information. It is separate from the key for
        /// all users.
        /// </summary>
        public const string SESSION_LOGIN_USER_INFO = "LoginUserInfo";

        /// <summary>
        /// Session key for smart report configuration data.
        /// </summary>
        public const string SESSION_SMARTREPORT_CONFIGINFO = "SmartReportConfigurationData";

        /// <summary>
        /// SESSION_WORKITEM_FIELDS_REQUIREMENT_CATEGORY
        /// </summary>
        public const string SESSION_WORKITEM_FIELDS_REQUIREMENT_CATEGORY = "WorkitemFieldsOfRequirementCategory";

        /// <summary>
        /// Session key for cached test plans. It is kept separate from the suite keys below, so
        /// plans and suites are stored and cleared independently.
        /// </summary>
        public const string SESSION_TESTPLAN_COLLECTION_OF_TESTAPI = "TestPlanCollectionOfTestAPI";

        /// <summary>
        /// Session key for the flat list of test suites. The hierarchical form uses its own key, so
        /// the two never overwrite each other.
        /// </summary>
        public const string SESSION_TESTSUITE_COLLECTION_OF_TESTAPI = "TestSuiteCollectionOfTestAPI";

        /// <summary>
        /// The misspelling "Heirarchy" is part of the key value itself. Correcting it changes the
        /// key, so entries stored under the old spelling are no longer found.
        /// </summary>
        public const string SESSION_TESTSUITE_COLLECTION_OF_TESTAPI_HEIRARCHY = "TestSuiteCollectionOfTestAPIWithHeirarchy";

        /// <summary>
        /// Session key for the file last selected in smart reports.
        /// </summary>
        public const string SESSION_SMARTREPORT_LASTSELECTED_FILEINFO = "SmartReportLastSelectedFileInfo";

        /// <summary>
        /// Session key for the stakeholder status of the user on the server. It is a different
        /// entry from the key for the stakeholder licence.
        /// </summary>
        public const string SESSION_TFS_USER_STAKEHOLDER = "TfsUserStakeholder";

        /// <summary>
        /// Session key for the previous selection in the file picker.
        /// </summary>
        public const string SESSION_SELECT_FILE_PLUGIN_PREVIOUS_SELECTION = "SelectFilePluginPreviousSelection";

        /// <summary>
        /// Same as the file picker key above, but for Excel. Having its own key keeps the Excel
        /// selection from overwriting the general one.
        /// </summary>
        public const string SESSION_SELECT_FILE_PLUGIN_PREVIOUS_SELECTION_FOR_EXCEL = "SelectFilePluginPreviousSelectionForExcel";

        #region store LastTask in session

        /// <summary>
        /// key to store BaselineTask in session
        /// </summary>
        public const string SESSION_BASELINE_TASK = "BaselineTask";

        /// <summary>
        /// key to store MockupsTask in session
        /// </summary>
        public const string SESSION_MOCKUPS_TASK = "MockupsTask";

        /// <summary>
        /// key to store MyReviews task in session
        /// </summary>
        public const string SESSION_MY_REVIEWS_TASK = "MyReviewsTask";

        /// <summary>
        /// key to store AssignedToMe reviews task in session
        /// </summary>
        public const string SESSION_ASSIGNED_TO_ME_REVIEWS_TASK = "AssignedToMeReviewsTask";

        /// <summary>
        /// key to store Traceability Task in session
        /// </summary>
        public const string SESSION_TRACEABILITY_TASK = "TraceabilityTask";

        #endregion

        /// <summary>
        /// save login state of VSO user in session
        /// </summary>
        public const string SESSION_VSO_LOGIN_STATE = "VSO.LoggedInState";

        /// <summary>
        /// save email of VSO user in session
        /// </summary>
        public const string SESSION_VSO_EMAIL = "VSO.Email";

        /// <summary>
        /// save error of VSO user in session
        /// </summary>
        public const string SESSION_VSO_ERROR = "VSO.Error";

        /// <summary>
        /// save TFS Server URL of VSO user in session
        /// </summary>
        public const string SESSION_VSO_TFSSERVER = "VSO.TfsServer";

        /// <summary>
        /// save TFS collection of VSO user in session
        /// </summary>
        public const string SESSION_VSO_TFSCOLLECTION = "VSO.TfsCollection";

        /// <summary>
        /// save team GUID of VSO user in session
        /// </summary>
        public const string SESSION_VSO_TEAMGUID = "VSO.TeamGuid";
        
        /// <summary>
        /// save team name of VSO user in session
        /// </summary>
        public const string SESSION_VSO_TEAMNAME = "VSO.TeamName";

        /// <summary>
        /// save TFS Project Id of VSO user in session
        /// </summary>
        public const string SESSION_VSO_TFSPROJECTID = "VSO.TfsProjectId";

        /// <summary>
        /// save TFS Project Info of VSO user in session
        /// </summary>
        public const string SESSION_VSO_TFSPROJECT = "VSO.TfsProject";

        /// <summary>
        /// save Selected Tab of VSO user in session
        /// </summary>
        public const string SESSION_VSO_SELECTEDTAB = "VSO.SelectedTab";

        /// <summary>
        /// save LOCAL Access Token of VSO user in session
        /// </summary>
        public const string SESSION_VSO_LOCAL_ACCESS_TOKEN = "VSO.LocalVSOAccessToken";

        /// <summary>
        /// Task key for getting Tfs users info
        /// </summary>
        public const string SESSION_GET_TFS_USERS_INFO_TASK = "GetTfsUserInfoTask";

        /// <summary>
        /// eGREAT External Command
        /// </summary>
        public const string SESSION_EXTERNAL_COMMAND = "IgExternalCommand";

        /// <summary>
        /// Session key for the dictionary of colour codes for work items.
        /// </summary>
        public const string SESSION_COLOR_CODE_DICTIONARY = "WorkItemColorCodeDictionary";

        /// <summary>
        /// About Work Item.
        /// </summary>
        public const string SESSION_GET_WORITEM_FIELDS_INFO_TASK = "GetWorkItemFieldsTask";

        /// <summary>
        /// Workitem field collection
        /// </summary>
        public const string SESSION_WORKITEM_FIELDS_INFO = "WorkItemFieldsInfo";

        /// <summary>
        /// Workitem field types and collection
        /// </summary>
        public const string SESSION_WORKITEM_TYPES_AND_FIELDS_INFO = "WorkItemTypesAndFieldsInfo";

        /// <summary>
        /// Workitem states collection
        /// </summary>
        public const string SESSION_WORKITEM_STATES_INFO = "WorkItemStatesInfo";

        /// <summary>
        /// to save tfs server instance id of TFS server
        /// </summary>
        public const string SESSION_TFS_SERVER_INSTANCE_ID = "TfsServerInstanceId";
        #endregion

        #region Word Import file

        /// <summary>
        /// To save the uploaded file for word import
        /// </summary>
        public const string SESSION_WORD_IMPORT_FILE = "WordImportFile";

        /// <summary>
        /// To save the uploaded file name for word import
        /// </summary>
        public const string SESSION_WORD_IMPORT_FILE_NAME = "WordImportFileName";

        /// <summary>
        /// To store the selected ruleset for word import
        /// </summary>
        public const string SESSION_WORD_IMPORT_RULE_SET = "WordImportRuleSet";
        #endregion

        #region MR User Session
        /// <summary>
        /// user info for the current MR user
        /// </summary>
        public const string SESSION_MR_USER_INFO = "MrUserInfo";

        /// <summary>
        /// Invalid login attempts limit
        /// </summary>
        public const string SESSION_MR_USER_LOGIN_INVALID_ATTEMPTS_LIMIT = "MrUserLoginInvalidAttemptsLimit";

        #endregion
        #endregion

        #region String Constant
        /// <summary>
        /// value stored in seesion if permission is not allowed
        /// </summary>
        public const string NO_STRING = "NO";

        /// <summary>
        /// value stored in seesion if permission is allowed
        /// </summary>
        public const string YES_STRING = "YES";

        /// <summary>
        /// Command from witness to add existing WI in session
        /// </summary>
        public const string ADD_WI_IN_SESSION = "Add WorkItem";

        /// <summary>
        /// Command from witness to delete WI from session
        /// </summary>
        public const string DELETE_WI_FROM_SESSION = "Delete WorkItem";

        /// <summary>
        /// show diference popup command
        /// </summary>
        public const string CONST_SHOW_COMPARE_POPUP = "ShowComparePopUp";

        /// <summary>
        /// constant for checking access RM permissions
        /// </summary>
        public const string CONST_RM_APPLY_PERMISSIONS = "ApplyPermissions";
        /// <summary>
        /// constant for checking access Copilot permissions
        /// </summary>
        public const string CONST_COPILOT_PERMISSIONS = "ApplyCopilotPermissions";

        /// <summary>
        /// API Model of Copilot
        /// </summary>
        public const string CONST_COPILOT_API_MODEL = "CopilotApiModel";

        /// <summary>
        /// API ModelVersions of Copilot
        /// </summary>
        public const string CONST_COPILOT_MODEL_VERSIONS = "CopilotModelVersions";

        /// <summary>
        /// String for OpenAI Model type of Copilot
        /// </summary>
        public const string CONST_COPILOT_API_OPENAI = "OpenAI";
        
        /// <summary>
        /// Default Copilot Model Version
        /// </summary>
        public const string CONST_COPILOT_DEDAULT_MODEL_VERSION = "gpt-3.5-turbo";

        /// <summary>
        /// Default Copilot Azure Model Version
        /// </summary>
        public const string CONST_COPILOT_DEDAULT_AZURE_MODEL_VERSION = "mrchatgptturbo";
        
        /// <summary>
        /// String for AzureAI Model type of Copilot
        /// </summary>
        public const string CONST_COPILOT_API_AZUREAI = "AzureAI";

        /// <summary>
        /// constant to check If Access Non-Participant
        /// </summary>
        public const string CONST_ALLOW_ACCESS_NON_PARTICIPANT = "AllowAccessNonParticipant";

        /// <summary>
        /// value to check Is Submit Comment Allowed
        /// </summary>
        public const string CONST_ALLOW_SUBMIT_COMMENT = "AllowSubmitComment";

        /// <summary>
        /// constant to get Mandatory Approver Role
        /// </summary>
        public const string CONST_MANDATORY_APPROVER_ROLE = "MandatoryApproverRole";

        /// <summary>
        /// value to check Response Actions
        /// </summary>
        public const string CONST_SHOW_REVIEW_RESPONSE_ACTIONS = "ShowReviewResponseActions";

        /// <summary>
        /// value to check is All Authentication For Approve is allowed
        /// </summary>
        public const string CONST_ALLOW_ALL_AUTHENTICATION_FOR_APPROVAL = "AllowAllAuthenticationForApproval";

        /// <summary>
        /// string to to user Authentication popup
        /// </summary>
        public const string CONST_ALLOW_AZURE_DEVOP_CREDENTIALS = "AllowAzureDevopsCredentials";

        /// <summary>
        /// string to to user Authentication popup
        /// </summary>
        public const string CONST_ALLOW_MR_CREDENTIALS = "AllowMrCredentials";

        /// <summary>
        /// To get Hub Name
        /// </summary>
        public const string CONST_COPILOT_CHAT_HUB = "copilotchat";

        /// <summary>
        /// Exception message for Invalid Uri
        /// </summary>
        public const string CONST_EXCEPTION_MSG_INVALIDURI = "Either TFS server URL is invalid or TFS server is not accessible on deployed service.";

        /// <summary>
        /// Exception message for Invalid username/password
        /// </summary>
        public const string CONST_EXCEPTION_MSG_UNAUTHORIZED = "Either server url or user credentials are incorrect.";

        /// <summary>
        /// Exception message for Invalid server name
        /// </summary>
        public const string CONST_EXCEPTION_MSG_UNABLE_TO_RESOLVE_SERVERNAME = "Failed to locate {0} server.";

        /// <summary>
        /// Exception message for connection failure
        /// </summary>
        public const string CONST_EXCEPTION_MSG_CONNECTION_FAILURE = "Failed to connect to {0} server.";

        /// <summary>
        /// const exception message for moved or deleted component
        /// </summary>
        public const string CONST_EXCEPTION_MSG_MOVED_OR_DELETED = "{0} has been removed or renamed on server.";

        /// <summary>
        /// const exception message for connection timeout
        /// </summary>
        public const string CONST_EXCEPTION_MSG_CONNECTION_TIMEOUT = "{0} Connection Time out";

        /// <summary>
        /// Exception message for Internal Server error
        /// </summary>
        public const string CONST_EXCEPTION_MSG_INTERNAL_SERVER_ERROR = "There is some internal server error has occured";

        /// <summary>
        /// Exception message when communication error happened.
        /// </summary>
        public const string CONST_EXCEPTION_MSG_COMMUNICATION_ERROR = "There is some communication error has occured.";

        /// <summary>
        /// exception message for token validation error
        /// </summary>
        public const string CONST_EXCEPTION_MSG_TOKEN_VALIDATING = "Validating token has been failed.";

        /// <summary>
        /// exception message for logout error
        /// </summary>
        public const string CONST_EXCEPTION_MSG_LOGOUT_FAILED = "Logout has been failed.";

        /// <summary>
        /// exception message for request validation error
        /// </summary>
        public const string CONST_EXCEPTION_MSG_REQUEST_VALIDATION = "Some potentially dangerous values are entered.";

        /// <summary>
        /// const msg for new baseline
        /// </summary>
        public const string CONST_NEW_BASELINE_ERROR = "Some error occured in creating baseline.";

        /// <summary>
        /// const msg for same label create new baseline
        /// </summary>
        public const string CONST_NEW_BASELINE_SAME_LABEL_ERROR = "Baseline with label \"{0}\" already exist.";
        
        /// <summary>
        /// const msg for rename baseline
        /// </summary>
        public const string CONST_RENAMING_BASELINE_NOT_EXIST = "This baseline is renamed by another user. Press 'Refresh' to get updated baseline.";

        /// <summary>
        /// const msg for rename baseline
        /// </summary>
        public const string CONST_RENAME_BASELINE_ERROR = "Some error occured in renaming baseline. (See logs for error)";

        /// <summary>
        /// const msg for new reference document
        /// </summary>
        public const string CONST_NEW_REFERENCEDOCUMENT_LIBRARY_ERROR = "Some error occured in creating Document Management library.";

        /// <summary>
        /// const msg for folder already existing in Reference Documents
        /// </summary>
        public const string CONST_NEW_REFERENCEDOCUMENT_SAME_FOLDER_ERROR = "Folder with name \"{0}\" already exist.";

        /// <summary>
        /// cookies are disabled
        /// </summary>
        public const string CONST_COOKIE_DISABLED_MESSAGE = "Cookies must be allowed.Your browser is currently set to block cookies.Your browser must allow cookies before you can use {0}.";

        /// <summary>
        /// Folder already exist
        /// </summary>
        public const string CONST_FOLDER_ALREADY_EXIST = "Folder \"{0}\" already exist.";

        /// <summary>
        /// Failed to create folder
        /// </summary>
        public const string CONST_FAILED_TO_CREATE_FOLDER = "Failed to create \"{0}\" folder";

        /// <summary>
        /// File already exist
        /// </summary>
        public const string CONST_FILE_ALREADY_EXIST = "\"{0}\" file already exist.";

        /// <summary>
        /// Failed to create file
        /// </summary>
        public const string CONST_FAILED_TO_CREATE_FILE = "Failed to create \"{0}\" file";

        /// <summary>
        /// const to check team for it invalid or not
        /// </summary>
        public const string CONST_EX_MSG_TFS_COLLECTION_STOPPED = "The specified team collection is stopped due to some reason.";

        /// <summary>
        /// constant to check team for it invalid or not
        /// </summary>
        public const string CONST_EX_MSG_TFS_COLLECTION_INVALID_NAME = "The specified collection is not found on the Team Foundation Server.";

        /// <summary>
        /// const to check application root folder
        /// </summary>
        public const string CONST_MSG_APPLICATION_ROOT_FOLDER_MISSING = "Unable to get application root folder information.";

        /// <summary>
        /// constant to check source control root folder
        /// </summary>
        public const string CONST_MSG_SOURCE_CONTROL_ROOT_FOLDER_MISSING = "Unable to get source control root folder information.";

        /// <summary>
        /// constant to check project connection info
        /// </summary>
        public const string CONST_MSG_PROJECT_CONNECTION_INFO = "Unable to get project connection information.";

        /// <summary>
        /// constant if user credential is missing
        /// </summary>
        public const string CONST_MSG_USER_CREDENTIAL_MISSING = "The user credentials are missing.";

        /// <summary>
        /// constant for missing project info
        /// </summary>
        public const string CONST_MSG_PROJECT_INFO_MISSSING = "Project information could not be found.";

        /// <summary>
        /// const message for error
        /// </summary>
        public const string CONST_SOME_ERROR_OCCURED_SEE_LOG = "Some error occured. See log for detail.";

        /// <summary>
        /// const message for Redis
        /// </summary>
        public const string CONST_REDIS_NOT_AVAILABLE_MSG = "Redis is not available in system. <a href='https://github.com/MSOpenTech/redis/releases'>Click here</a> to install.";

        /// <summary>
        /// const message for mongodb
        /// </summary>
        public const string CONST_MONGODB_NOT_AVAILABLE_MSG = "Mong Database is not available.";

        /// <summary>
        /// constant message for service
        /// </summary>
        public const string CONST_SERVICE_NOT_AVAILABLE_MSG = "Application service is not running.";

        /// <summary>
        /// constant to check resource existance in Mongo
        /// </summary>
        public const string CONST_MSG_RESOURCE_ALREADY_EXISTS_IN_MONGO = "Resource already exists in Mongo.";

        /// <summary>
        /// constant to check migration failure to mongo
        /// </summary>
        public const string CONST_MSG_RESOURCE_MIGRATION_TO_MONGO_FAILED = "Migration failed to mongo.";

        /// <summary>
        /// constant to check password validity
        /// </summary>
        public const string CONST_MSG_USER_RESETTING_OLD_PASSWORD = "You used an old password. Please choose a new password.";

        /// <summary>
        /// Constant to check if user exists
        /// </summary>
        public const string CONST_MSG_USER_NOT_EXIST = "Incorrect user id. Please try again.";

        /// <summary>
        /// Constant if password has expired
        /// </summary>
        public const string CONST_MSG_PASSWORD_EXPIRED = "Your MR password has been expired. Please click on 'Reset password' to reset your password now.";

        /// <summary>
        /// constant to check name conflict
        /// </summary>
        public const string CONST_MSG_NAME_ALREADY_EXIST = "New name already exist.";

        /// <summary>
        /// constant for File rename
        /// </summary>
        public const string CONST_MSG_RESOURCE_FILE_RENAME_SUCCESSFUL = "File has been renamed successfully.";

        /// <summary>
        /// constant for folder rename
        /// </summary>
        public const string CONST_MSG_RESOURCE_FOLDER_RENAME_SUCCESSFUL = "Folder has been renamed successfully.";

        /// <summary>
        /// constant for File delete
        /// </summary>
        public const string CONST_MSG_RESOURCE_FILE_DELETE_SUCCESSFUL = "File has been deleted successfully.";

        /// <summary>
        /// constant for folder delete
        /// </summary>
        public const string CONST_MSG_RESOURCE_FOLDER_DELETE_SUCCESSFUL = "Folder has been deleted successfully.";

        /// <summary>
        /// constant for file rename error if it is checked out
        /// </summary>
        public const string CONST_MSG_RESOURCE_FILE_CHECKED_OUT = "Cannot rename because you have unsaved changes.";

        /// <summary>
        /// const for file rename error if it is already checked out by other user
        /// </summary>
        public const string CONST_MSG_RESOURCE_FILE_CHECKED_OUT_BY_OTHER = "Cannot rename because file checked out by other.";

        /// <summary>
        /// constant for folder renaming error if files are checked out
        /// </summary>
        public const string CONST_MSG_RESOURCE_FOLDER_FILES_CHECKED_OUT = "Cannot Rename the folders. files are checked out.";

        /// <summary>
        /// const for file delete error if it is checked out
        /// </summary>
        public const string CONST_MSG_RESOURCE_DELETE_FILE_CHECKED_OUT = "Cannot delete because you have unsaved changes.";

        /// <summary>
        /// const for file delete error if it is already checked out by other user
        /// </summary>
        public const string CONST_MSG_RESOURCE_DELETE_FILE_CHECKED_OUT_BY_OTHER = "Cannot delete because file checked out by other.";

        /// <summary>
        /// const for folder delete error if files are checked out
        /// </summary>
        public const string CONST_MSG_RESOURCE_DELETE_FOLDER_FILES_CHECKED_OUT = "Cannot delete the folder. files are checked out.";

        /// <summary>
        /// const exception if work not found while generating report
        /// </summary>
        public const string CONST_MSG_SR_WORKITEM_NOT_FOUND = "work item(s) not found.";

        /// <summary>
        /// const exception if report generation fails
        /// </summary>
        public const string CONST_MSG_SR_GENERATION_FAILED = "Report generation failed.";

        /// <summary>
        /// const exception if report template saving fails
        /// </summary>
        public const string CONST_MSG_SAVEAS_TEMPLATEFILE_FAILED = "Failed to save template file.";

        /// <summary>
        /// constant exception
        /// </summary>
        public const string CONST_MSG_SAVEAS_TEMPLATEFILE_ALREADY_EXIST = "File with same name already exist";
        
        /// <summary>
        /// constant for file Move
        /// </summary>
        public const string CONST_MSG_RESOURCE_FILE_MOVE_SUCCESSFUL = "File has been moved successfully.";

        /// <summary>
        /// constant for folder Move
        /// </summary>
        public const string CONST_MSG_RESOURCE_FOLDER_MOVE_SUCCESSFUL = "Folder has been moved successfully.";

        /// <summary>
        /// constant for file move error if it is checked out to same user
        /// </summary>
        public const string CONST_MSG_RESOURCE_MOVE_FILE_CHECKED_OUT = "Cannot move because you have unsaved changes.";

        /// <summary>
        /// const for file move error if it is already checked out by other user
        /// </summary>
        public const string CONST_MSG_RESOURCE_MOVE_FILE_CHECKED_OUT_BY_OTHER = "Cannot move because file checked out by other.";

        /// <summary>
        /// constant for folder move error if files are checked out
        /// </summary>
        public const string CONST_MSG_RESOURCE_MOVE_FOLDER_FILES_CHECKED_OUT = "Cannot move the folders. files are checked out.";

        /// <summary>
        /// constant to check moved item already exist
        /// </summary>
        public const string CONST_MSG_RESOURCE_MOVE_ALREADY_EXIST = "Moved item already exist.";

        /// <summary>
        /// constant to check moved item found
        /// </summary>
        public const string CONST_MSG_RESOURCE_MOVE_NOT_FOUND = "Moved item not found.";

        /// <summary>
        /// constant for file copy error if it is checked out to any user
        /// </summary>
        public const string CONST_MSG_RESOURCE_COPY_FILE_CHECKED_OUT = "Cannot copy because you have unsaved changes.";
        
        /// <summary>
        /// const for file copy error if it is already checked out by other user
        /// </summary>
        public const string CONST_MSG_RESOURCE_COPY_FILE_CHECKED_OUT_BY_OTHER = "Cannot copy because file checked out by other.";

        /// <summary>
        /// constant for folder copy error if files are checked out
        /// </summary>
        public const string CONST_MSG_RESOURCE_COPY_FOLDER_FILES_CHECKED_OUT = "Cannot copy the folders. files are checked out.";

        /// <summary>
        /// constant to check copy item found
        /// </summary>
        public const string CONST_MSG_RESOURCE_COPY_NOT_FOUND = "Copied item not found.";

        /// <summary>
        /// constant for File Copied
        /// </summary>
        public const string CONST_MSG_RESOURCE_FILE_COPY_SUCCESSFUL = "File has been Copied successfully.";

        /// <summary>
        /// constant for folder Copied
        /// </summary>
        public const string CONST_MSG_RESOURCE_FOLDER_COPY_SUCCESSFUL = "Folder has been copied successfully.";

        /// <summary>
        /// constant for File updated
        /// </summary>
        public const string CONST_MSG_RESOURCE_FILE_UPDATE_SUCCESSFUL = "File has been Updated successfully.";

        /// <summary>
        /// constant for folder updated
        /// </summary>
        public const string CONST_MSG_RESOURCE_FOLDER_UPDATE_SUCCESSFUL = "Folder has been Updated successfully.";

        /// <summary>
        /// constant for Link Removal
        /// </summary>
        public const string CONST_MSG_WORKITEM_REMOVE_SUCCESSFUL = "WorkItem has been Remove successfully.";

        /// <summary>
        /// constant for Link Removal failed
        /// </summary>
        public const string CONST_MSG_WORKITEM_REMOVE_FAILED = "WorkItem Removed failed.";

        /// <summary>
        /// constant work item does not exist
        /// </summary>
        public const string CONST_MSG_WORKITEM_DOESNOT_EXIST = "Work item {0} does not exist on server.";

        /// <summary>
        /// constant for publishing back log work item success
        /// </summary>
        public const string CONST_MSG_BACKLOG_PUBLISHED_WORKITEM_SUCCESSFUL = "Backlog WorkItem(s) published successfully.";

        /// <summary>
        /// constant for publishing back log work item failed
        /// </summary>
        public const string CONST_MSG_BACKLOG_PUBLISHED_WORKITEM_FAILED = "Backlog WorkItem(s) published failed.";

        /// <summary>
        /// exception added in late bound handler in pack service if mandatory fields exist
        /// </summary>
        public const string WORKITEM_NOT_SAVE = "A file cannot be created because it's mapped work item type contains some mandatory field(s).";

        /// <summary>
        /// exception added in late bound handler in pack service if mandatory fields exist
        /// </summary>
        public const string LINK_NOT_CREATED_DUE_TO_MENDATORY_FIELDS = "A work item cannot be created due to invalid field value";

        /// <summary>
        /// TFS exception for missing save permission on area path.
        /// </summary>
        public const string WORKITEM_SAVE_PERMISSION_REQUIRED = "TF237111: The current user does not have permissions to save work items under the specified area path";

        /// <summary>
        /// Unable to delete ruleset Message
        /// </summary>
        public const string CONST_MSG_FAILED_TO_DELETE_RULESET_FILE = "Unable to delete file.";

        /// <summary>
        /// Unable to rename ruleset Message
        /// </summary>
        public const string CONST_MSG_FAILED_TO_RENAME_RULESET_FILE = "Unable to rename file.";

        /// <summary>
        /// The selected ruleset file is invalid.
        /// </summary>
        public const string CONST_MSG_INVALID_RULESET_FILE = "The selected ruleset file is invalid.";

        /// <summary>
        /// Unable to add new workitem message
        /// </summary>
        public const string CONST_MSG_UNABLE_ADD_NEW_WORKITEM = "Unable to add new work item.";

        /// <summary>
        /// Unable to add existing workitem message
        /// </summary>
        public const string CONST_MSG_UNABLE_ADD_EXISTING_WORKITEM = "Unable to add existing work item.";

        /// <summary>
        /// Unable to set version for work item
        /// </summary>
        public const string CONST_MSG_UNABLE_WORKITEM_SETVERSION = "Unable to set work item version.";

        /// <summary>
        /// Unable to update work item
        /// </summary>
        public const string CONST_MSG_UNABLE_UPDATE_WORKITEM_TYPE = "Unable to update work item type.";

        /// <summary>
        /// Unable to lock package message
        /// </summary>
        public const string CONST_MSG_UNABLE_LOCK_PACKAGE = "Unable to lock package.";

        /// <summary>
        /// Unable to refresh package section message
        /// </summary>
        public const string CONST_MSG_UNABLE_TO_REFRESH_PACKAGE_SECTION = "Unable to refresh package section.";

        /// <summary>
        /// Unable to unlock package message
        /// </summary>
        public const string CONST_MSG_UNABLE_UNLOCK_PACKAGE = "Unable to unlock package.";

        /// <summary>
        /// Unable to remove work item from package
        /// </summary>
        public const string CONST_MSG_UNABLE_REMOVE_FROM_PACKAGE = "Unable to remove work item from package.";

        /// <summary>
        /// Unable to add new link for workitem
        /// </summary>
        public const string CONST_MSG_UNABLE_ADD_NEW_WORKITEM_LINK_EXCEED = "TF237201: Cannot add a new link because one of the work items being linked will exceed the 1000 link limit. Remove links from that item and try again.";
        
        /// <summary>
        /// Excepting msg for workitem Ling
        /// </summary>
        public const string CONST_WORKITEM_LINK_EXCEED = "AddLinkLimitExceeded";

        /// <summary>
        /// exception message for sending email if settings are not done
        /// till client side
        /// </summary>
        public const string CONST_EXCEPTION_MSG_EMAIL_SENDING_FAILED = "Unable to send an email";

        /// <summary>
        /// tfs users are obtained from feedback support group.
        /// exception message when is any error occurs while getting TFS users
        /// </summary>
        public const string CONST_EXCEPTION_MSG_GETTING_TFS_USERS_FAILED = "Feedback is not properly configured or there is no user exist in Application group";

        /// <summary>
        /// exception if parent link exist already
        /// </summary>
        public const string CONST_EXCEPTION_MSG_ADD_PARENT_EXTRA_LINK = "Work item already has a parent link";

        /// <summary>
        /// exception if link exist already
        /// </summary>
        public const string CONST_EXCEPTION_MSG_ADD_LINK_ALREADY_EXIST = "Link already exist";

        /// <summary>
        /// The exception thrown when linking work items would create a circular relationship
        /// </summary>
        public const string CONST_EXCEPTION_MSG_ADD_LINK_CIRCULAR_RELATIONSHIP = "Adding a Parent link/Child link to work item would result in a circular relationship";

        /// <summary>
        /// invalid link to itself
        /// </summary>
        public const string CONST_EXCEPTION_MSG_ADD_WI_CANNOT_LINKTO_ITSELF = "You cannot link a work item to itself";

        /// <summary>
        /// Link type not found
        /// </summary>
        public const string CONST_EXCEPTION_MSG_LINK_TYPE_NOT_FOUND = "Link type not found";

        /// <summary>
        /// Duplicate Link already exist
        /// </summary>
        public const string CONST_EXCEPTION_MSG_DUPLICATE_LINK = "Work item already has a duplicate link";

        /// <summary>
        /// const exception message for checkout file failed if item not found
        /// </summary>
        public const string CONST_EXCEPTION_MSG_CHECKOUT_FILE_FAILED = "Item not found unable to checkout file.";

        /// <summary>
        /// const exception message for error
        /// </summary>
        public const string CONST_EXCEPTION_MSG_ERORR_OCCURED = "Error Occured: ";

        /// <summary>
        /// const exception message for checkin file failed if item not found
        /// </summary>
        public const string CONST_CHECKIN_FAILED_MSG = "Unable to checkin file.";

        /// <summary>
        /// const exception message for createreview failed if item not found
        /// </summary>
        public const string CONST_EXCEPTION_MSG_REQUEST_REVIEW_FAILED = "Unable to create review request.";

        /// <summary>
        /// const exception message for link creation failed
        /// </summary>
        public const string CONST_EXCEPTION_MSG_REQUEST_WILINKING_FAILED = "Unable to create link(s).";

        /// <summary>
        /// constant exception message to check workitem limit exceeded
        /// </summary>
        public const string CONST_EXCEPTION_MSG_REQUEST_WI_LIMIT_EXCEED = "Limit Exceeded: Either drop a few reviewers or reduce work item(s).";

        /// <summary>
        /// const exception message for error while fetching my review item
        /// </summary>
        public const string CONST_EXCEPTION_MSG_FETCHING_MY_REVIEWS_FAILED = "Unable to show Review at 'My Reviews'.";

        /// <summary>
        /// const exception message for error while fetching assigned review item
        /// </summary>
        public const string CONST_EXCEPTION_MSG_FETCHING_ASSIGN_TO_ME_REVIEWS_FAILED = "Unable to show Review at 'Assisgn To'.";

        /// <summary>
        /// const exception message for failure in sending feedback response
        /// </summary>
        public const string CONST_EXCEPTION_MSG_REVIEW_RESPONSE_SENDING_FAILED = "Failed to send Review Response.";

        /// <summary>
        /// const message for notifying if response already given.
        /// </summary>
        public const string CONST_EXCEPTION_MSG_REVIEW_RESPONSE_ALREADY_GIVEN = "Response against this Item already exists.";

        /// <summary>
        /// const exception message for failure in getting feedback response action state
        /// </summary>
        public const string CONST_EXCEPTION_MSG_REVIEW_RESPONSE_Invalid_STATE = "Unable to find Review Response state.";

        /// <summary>
        /// const exception message for failure in getting feedback responses
        /// </summary>
        public const string CONST_EXCEPTION_MSG_GET_REVIEW_RESPONSE_FAILED = "Unable to load Review Response(s).";

        /// <summary>
        /// const message for all response sending if failed
        /// </summary>
        public const string CONST_EXCEPTION_MSG_ALL_REVIEW_RESPONSE_SENDING_FAILED = "Failed to send All Responses against this Review.";

        /// <summary>
        /// const message if some responses failed to send
        /// </summary>
        public const string CONST_EXCEPTION_MSG_ALL_REVIEW_RESPONSE_SOME_SENDING_FAILED = "Few Responses are failed to send against this Review.";

        /// <summary>
        /// const message for all response sending when response already given.
        /// </summary>
        public const string CONST_EXCEPTION_MSG_ALL_REVIEW_RESPONSE_ALREADY_GIVEN = "All Responses have been added against this Review.";

        /// <summary>
        /// const message for review meta information invalid
        /// </summary>
        public const string CONST_EXCEPTION_MSG_REVIEW_META_INFO_IS_INVALID = "Review meta data is invalid.";

        /// <summary>
        /// const message to indicate failure to update review meta information
        /// </summary>
        public const string CONST_EXCEPTION_MSG_FAILED_TO_UPDATE_REVIEW_META_INFO = "Failed to update review meta data.";

        /// <summary>
        /// const message to indicate failure to get request work item
        /// </summary>
        public const string CONST_EXCEPTION_MSG_FAILED_TO_GET_REQUEST_WORKITEM = "Failed to get request work item.";

        /// <summary>
        /// const message to indicate failure to save review action
        /// </summary>
        public const string CONST_EXCEPTION_MSG_FAILED_TO_SAVE_RESP_CUSTOM_STATE = "Review action is not saved, please try again.";

        /// <summary>
        /// exception not able to update review
        /// </summary>
        public const string CONST_EXCEPTION_MSG_FAILED_TO_UPDATE_REVIEW = "One or more recipients have just responded on this review, therefore, they cannot be deleted.";

        /// <summary>
        /// const exception message for query param failure
        /// </summary>
        public const string CONST_EXCEPTION_MSG_INVALID_PARAM = "Invalid query parameters.";

        /// <summary>
        /// const exception message for failure in getting review work items
        /// </summary>
        public const string CONST_EXCEPTION_MSG_FAILED_TO_GET_REVIEWS_ITEM = "Unable to load the work item(s) properly.";

        /// <summary>
        /// const message for not assigned response.
        /// </summary>
        public const string CONST_EX_MSG_REVIEW_NOT_ASSIGN_TO_CONNECTED_USER = "Review does not assign to connected user.";

        /// <summary>
        /// Shown when a review is asked to change to the state it already has.
        /// </summary>
        public const string CONST_EXCEPTION_MSG_REVIEW_OF_SAME_STATE = "Review has already same state.";

        /// <summary>
        /// const error message to indicate failure while sending email while review placement
        /// </summary>
        public const string CONST_EXCEPTION_MSG_REVIEW_CANCEL_EMAIL_SEND_FAILED = "Failed to send an email notification to all assigned reviewers and approvers";

        /// <summary>
        /// Shown when cancelling a review fails. The text asks the user to try again later.
        /// </summary>
        public const string CONST_EXCEPTION_MSG_REVIEW_CANCEL_FAILED = "Unable to perform cancel review due to some exception, please try again later";

        /// <summary>
        /// The text asks the user to click OK, so it only suits a prompt that offers that button.
        /// </summary>
        public const string CONST_EXCEPTION_MSG_REVIEW_CANCELED = "Selected review has been cancelled, click ok to continue.";
        
        /// <summary>
        /// file corrupted or file null
        /// </summary>
        public const string CONST_EXCEPTION_MSG_FILE_INVALID = "Selected file is not valid.";

        /// <summary>
        /// no file found
        /// </summary>
        public const string CONST_EXCEPTION_MSG_FILE_NOT_FOUND = "Selected file does not exist.";

        /// <summary>
        /// default repo not found
        /// </summary>
        public const string CONST_EXCEPTION_MSG_GIT_DEFAULT_REPO_NOT_FOUND = "Default repo 'MR4TFS' not found in current project. Click here to see how to create a custom repo: {0}";
        
        /// <summary>
        /// default repo not found
        /// </summary>
        public const string CONST_EXCEPTION_MSG_GIT_DEFAULT_REPO_NOT_FOUND_FORMATTED = "Default repo 'MR4TFS' not found in current project. Click here to see how to create a custom repo: <a target='_blank' href='{0}'>{0}</a>";

        /// <summary>
        /// Const for failed token
        /// </summary>
        public const string CONST_MSG_FAILED_TO_UPDATE_OAUTH_TOKEN = "Failed to update access token.";        

        /// <summary>
        /// Shown when the details of a review cannot be loaded.
        /// </summary>
        public const string CONST_MSG_UNABLE_TO_GET_REVIEW_DETAILS = "Unable to get review details.";
        /// <summary>
        /// Shown to the user when a review has been updated. The text does not mention where the
        /// review is stored.
        /// </summary>
        public const string CONST_MSG_REVIEW_SAVED_IN_MONGO_SUCCESSFULLY = "This review has been successfully updated.";

        /// <summary>
        /// const message for Link limitation exceed
        /// </summary>
        public const string CONST_EXCEPTION_MSG_ADD_LINK_LIMITEXCEEDED = "Link could not be added as it exceeds the size limit of 10,000 work items.";

        /// <summary>
        /// Shown when the credentials for the server are missing.
        /// </summary>
        public const string CONST_EXCEPTION_MSG_SERVER_CREDENTIALS_MISSING = "Server credentials missing.";

        /// <summary>
        /// constant message for required parameters missing
        /// </summary>
        public const string CONST_EXCEPTION_MSG_MISSING_REQUIRED_QUERY_PARAM = "Required parameters are missing or invalid.";

        /// <summary>
        /// constant for lcienses
        /// </summary>
        public const string CONST_FEATURE_IS_ONLY_SUPPORTED_ON_ENTERPRISE_PLUS_LICENSE = "This feature is only supported on Enterprise Plus License.";

        /// <summary>
        /// constant for license service path
        /// </summary>
        public const string CONST_LICENSE_SERVICE_PATH = "/Services/LicenseService.svc";

        /// <summary>
        /// This field is static readonly, unlike the const strings around it. Its value is read at
        /// run time instead of being copied into callers when they are compiled. It also cannot be
        /// used where C# requires a constant, such as a switch case or an attribute argument. The
        /// text ends with "after " and a trailing space, so whatever is appended follows directly
        /// after that space; trimming it would run the words together.
        /// </summary>
        public readonly static string CONST_TRIAL_LICENSE_ACTIVATED_MSG = "You are using a Trial version, that will be expired after ";

        /// <summary>
        /// Shown when the trial licence has expired. It is a separate message from the one for an
        /// expired paid licence.
        /// </summary>
        public const string CONST_TRIAL_LICENSE_EXPIRED_MSG = "Your trial license has reached its expiration date. To continue using our services, kindly consider purchasing a valid license.";

        /// <summary>
        /// A single status word, unlike the full sentences around it, so it suits a status field
        /// rather than a message box.
        /// </summary>
        public const string CONST_LICENSE_ACTIVATED_MSG = "Activated";

        /// <summary>
        /// Shown when a paid licence has expired.
        /// </summary>
        public const string CONST_LICENSE_EXPIRED_MSG = "Your license has expired. To continue to use this application, please renew your license.";

        /// <summary>
        /// Shown when the product has not been activated.
        /// </summary>
        public const string CONST_NOT_ACTIVATED_MSG = "Your product is not activated.";

        /// <summary>
        /// const for Product not defined
        /// </summary>
        public const string CONST_PRODUCT_NOT_DEFINED_MSG = "There is some error occurred in registering license manager. (See logs for error)";

        /// <summary>
        /// const for Trial not allowed
        /// </summary>
        public const string CONST_TRIAL_NOT_ALLOWED = "Trial version cannot be activated since product is activated with another key.";

        /// <summary>
        /// const for Trial expired
        /// </summary>
        public const string CONST_TRIAL_EXPIRED = "Unable to activate the trial version since your trial period is expired.";

        /// <summary>
        /// const for no license entry
        /// </summary>
        public const string CONST_EMPTY_LICENSE_KEY = "Enter license key.";

        /// <summary>
        /// Const for License type key in TempData in SettingsController
        /// </summary>
        public const string CONST_LICENSE_INFO_TEMP_DATA_KEY = "LicenseInfo";

        /// <summary>
        /// const for Sign_Out Option in Profile Selection
        /// </summary>
        public const string CONST_LICENSE_SIGNOUT = "FloatingLicense";

        /// <summary>
        /// const for update License Option in Profile Selection
        /// </summary>
        public const string CONST_LICENSE_UPDATE = "OnLineLicense";

        /// <summary>
        /// const for License Option
        /// </summary>
        public const string CONST_LICENSE_NODELOCK_FLOATING = "NodeLockedFloatingLicense";

        /// <summary>
        /// const for License Option
        /// </summary>
        public const string CONST_LICENSE_STAKEHOLDER = "StakeHolderLicense";

        /// <summary>
        /// const message if unable to apply license
        /// </summary>
        public const string CONST_LICENSE_OFFLINEFILE_APPLY_FAILED = "Unable to Apply license file.";

        /// <summary>
        /// const message if unable to find features
        /// </summary>
        public const string CONST_LICENSE_OFFLINEFILE_NOFEATURE_FOUND = "No feature has been found.";

        /// <summary>
        /// const message if user not validated
        /// </summary>
        public const string CONST_LICENSE_OFFLINEFILE_USERVALIDATION_FAILED = "Provided offline response file is incorrect.";

        /// <summary>
        /// const message to select reqest file instead of response file
        /// </summary>
        public const string CONST_LICENSE_OFFLINEFILE_REQUESTFILE_FAILED = "Unable to Apply license file.No request for offline activation from user/machine has been found.";

        /// <summary>
        /// const message for entered serial not belongs to this product eGREAT
        /// </summary>
        public const string CONST_LICENSE_EMPTY_FEATURES = "Key does not belong to this product.";

        /// <summary>
        /// const message to view floating licensed reserved seat
        /// </summary>
        public const string CONST_LICENSE_VIEW_FLOATING_RESERVED_SEAT = "<a href='javaScript:igCommonUtility.showReservedSeatPopup();' >View Reserved Seats</a>";
        
        /// <summary>
        /// const message if offline file invalidated
        /// </summary>
        public const string CONST_LICENSE_OFFLINE_FILE_NOT_VALID_MSG = "Provided file is not valid for this user.";

        /// <summary>
        /// const message on expire requested feature
        /// </summary>
        public const string CONST_PRODUCT_REQUEST_FEATURE_EXPIRED_MSG = "Requested feature(s) has been expired.";

        /// <summary>
        /// const message for feature start date is future
        /// </summary>
        public const string CONST_PRODUCTF_EATURES_START_DATE_IN_FUTURE_MSG = "Start date for the requested feature is in the future.";

        /// <summary>
        /// const message for offline providing incorrect file or not machine file
        /// </summary>
        public const string CONST_LICENSE_OFFLINEFILE_NOT_MATCH_OR_MISSING_MSG = "The file has not been matched or either provided file is missing.";

        /// <summary>
        /// const message for all features seat reserved
        /// </summary>
        public const string CONST_LICENSE_ALL_FLOATING_SEATS_RESERVED_MSG = "All floating seats are currently reserved.";

        /// <summary>
        /// const message for check valid server URL
        /// </summary>
        public const string CONST_LICENSE_FLOATING_SERVER_URL_NOTVALID_MSG = "The provided floating server URL is not valid.";

        /// <summary>
        /// const message for checking URL of floating server in license manager
        /// </summary>
        public const string CONST_LICENSE_FLOATING_SERVER_URL_NOTALLOWED_MSG = "The provided floating URL is not allowed by the system.";

        /// <summary>
        /// const message for URL valid format
        /// </summary>
        public const string CONST_LICENS_FLOATING_SERVER_URL_NOTVALID_FORMAT_MSG = "Please select a valid URL and try again.";

        /// <summary>
        /// const mesage for incorrect date
        /// </summary>
        public const string CONST_LICENS_ACTIVATING_SYSTEM_DATE_INCORRECT_MSG = "Please specify current system date to activate your license.";

        /// <summary>
        /// const for machine type not match
        /// </summary>
        public const string CONST_LICENS_REQUIRED_MACHINE_TYPE_NOT_MATCH_MSG = "System machine type does not match expected machine type.";

        /// <summary>
        /// const message for server not connected check network
        /// </summary>
        public const string CONST_NETWORK_UNAVAILABLE_OR_FIREWALL_NOT_FOUND_MSG = "Activation is unsuccessful. Cannot connect to server. Please check your internet connection settings.";

        /// <summary>
        /// const message when activating product while synchronization
        /// </summary>
        public const string CONST_NETWORK_UNAVAILABLE_SYNC_LICENSE_FROM_FLEXRA_MSG = "Synchronization is unsuccessful. Cannot connect to server. Please check your internet connection settings.";

        /// <summary>
        /// const error message for no connection
        /// </summary>
        public const string CONST_NO_RESPONSE_FROM_FLEXRA_SERVER_MSG = "License server is currently down or otherwise unavailable, please try again later.";

        /// <summary>
        /// const for Wrong Key activation
        /// </summary>
        public const string CONST_LICENS_ACTIVATING_WITH_FAKE_DATA_MSG = "Server was not able to process request correctly. Back office server error";

        /// <summary>
        /// const if user is already activated with other license type
        /// </summary>
        public const string CONST_USER_ALREADY_ACTIVATED_WITH_OTHER_LICENSE_TYPE_MSG = "User is already activated with other license type.";

        /// <summary>
        /// const message for request not completed for floating
        /// </summary>
        public const string CONST_LICENS_ACTIVATING_REQUEST_NOT_COMPLETED_MSG = "Unable to connect to the remote server.";

        /// <summary>
        /// const message for activation key expiration
        /// </summary>
        public const string CONST_LICENS_KEY_EXPIRED_MSG = "License key has expired.";

        /// <summary>
        /// const message for available requesting included product features
        /// </summary>
        public const string CONST_PRODUCT_UNAVAILABLE_FEATURE_OR_WRONG_KEY_MSG = "Insufficient feature count available.";

        /// <summary>
        /// const message for activation count exceeded
        /// </summary>
        public const string CONST_LICENS_KEY_ALLOWED_NUMBER_LENGTH_EXCEEDED_MSG = "This license key has exceeded the allowed number of activations.";

        /// <summary>
        /// error message if license admin remove floating license
        /// </summary>
        public const string CONST_LICENS_FLOATING_TYPE_FEATURE_REMOVE_BY_ADMIN_MSG = "Requested feature set is not available at server.";

        /// <summary>
        /// const message for incorrect key entered
        /// </summary>
        public const string CONST_LICENS_INCORRECT_KEY_MSG = "Incorrect activation key.";

        /// <summary>
        /// check user availability in floating
        /// </summary>
        public const string CONST_USER_REMOVED_FROM_LICENSE_SERVER_MSG = "The user is no longer be available on server.";

        /// <summary>
        /// const message offline file not found
        /// </summary>
        public const string CONST_LICENS_ACTIVATED_OFFLINE_FILE_NOT_FOUND_MSG = "No offline file for the current user has been found.";

        /// <summary>
        /// const message if file cannot be copied to same location
        /// </summary>
        public const string CONST_OFFLINE_LICENSE_FILE_CANT_COPY_ON_SAME_LOCATION_MSG = "File cannot be copy to same location.";

        /// <summary>
        /// const error message for download folder does not not exist
        /// </summary>
        public const string CONST_LICENS_FILES_STORAGE_PATH_NOT_EXIST_MSG = "Required location does not exist.";

        /// <summary>
        /// message for tampered file while loading
        /// </summary>
        public const string CONST_LICENS_OFFLINE_FILE_CORRUPTED_OR_TAMPERED_MSG = "A licensing error was encountered: The size of provided data is incorrect. [1,7DE,9,0[70000006,0,25015B]]";

        /// <summary>
        /// message for request file interchange
        /// </summary>
        public const string CONST_APPLY_REQUEST_FILE_INSTEAD_RESPONSE_FILE_MSG = "A licensing error was encountered: Input type mismatch. [1,7DE,9,0[70000039,2,250293]]";

        /// <summary>
        /// const message for client source application installation server files not available
        /// </summary>
        public const string CONST_LICENS_FLOATING_TYPE_SERVED_CLIENT_UNAVAILABLE_MSG = "The severed client is no longer be available.";

        /// <summary>
        /// const message for trial expiration
        /// </summary>
        public const string CONST_PRODUCT_TRIAL_EXPIRED_MSG = "Your trial license is expired. Please activate your license.";


        /// <summary>
        /// const message for Product not defined
        /// </summary>
        public const string CONST_PRODUCT_NOT_DEFINE_MSG = "Product is not defined successfully.";

        /// <summary>
        /// const message for registry not define
        /// </summary>
        public const string CONST_REGISTRY_FOLDER_NOT_DEFINE_MSG = "Please define your registry utility according to your product.";

        /// <summary>
        /// const messgae for activation failure
        /// </summary>
        public const string CONST_LICENSE_ACTIVATION_FAILED_UNKNOWN_ERROR_MSG = "License activation failed some internal error occurred (see logs for error).";

        /// <summary>
        /// const message for embed for successfull license activation
        /// </summary>
        public const string CONST_LICENSE_ACTIVATION_SUCESSFUL_EMBED_MSG = "Your license request has completed. Navigate to source page and click on 'Product Already Activated' button Or Refresh the browser.";

        /// <summary>
        /// const message for embed for successfull license activation
        /// </summary>
        public const string CONST_LICENSE_ACTIVATION_SUCESSFUL_EMBED_MSG_STANDALONE = "Your license request has been completed.";
        /// <summary>
        /// const message if license activated already
        /// </summary>
        public const string CONST_LICENSE_ALREADY_ACTIVATED_MSG = "Your Product is Activated.";

        /// <summary>
        /// const message for stakeholder license
        /// </summary>
        public const string CONST_LICENSE_STAKEHOLDER_MSG = "You are using stakeholder license.";

        /// <summary>
        /// The text promises an automatic redirect after a few seconds, so it fits only where a
        /// redirect actually follows.
        /// </summary>
        public const string CONST_LICENSE_OFFLINE_MSG = "Your offline license has been successfully activated & you will be redirected automatically to the application in few seconds.";

        /// <summary>
        /// Shown when the current licence does not include the requested feature.
        /// </summary>
        public const string CONST_LICENSE_FEATURE_NOT_ALLOWED_MSG = "This feature is not included with your license.";

        /// <summary>
        /// Tab name for the use case editor. It follows the same "torneTo.Web." prefix as the
        /// other tab names in this class; the value is the identifier, so it has to match exactly
        /// wherever it is looked up.
        /// </summary>
        public const string CONST_LICENSE_USECASE_EDITOR_TAB_NAME = "torneTo.Web.UsecaseEditor";

        /// <summary>
        /// Tab name for Word import. It follows the same "torneTo.Web." naming pattern as the
        /// other tab names.
        /// </summary>
        public const string CONST_LICENSE_WORD_IMPORT_TAB_NAME = "torneTo.Web.WordImport";

        /// <summary>
        /// const message for StakeHolder clearance
        /// </summary>
        public const string CONST_LICENSE_STAKEHOLDER_CLEAR_SUCCESS_MSG = "StakeHolder license has been cleared successfully.";

        /// <summary>
        /// const message for License clearance
        /// </summary>
        public const string CONST_LICENSE_CLEAR_SUCCESS_MSG = "Activated license has been cleared successfully.";

        /// <summary>
        /// const message for unable to clear license
        /// </summary>
        public const string CONST_LICENSE_CLEAR_FAILED_MSG = "Unable to clear the activated license due to some reasons.(see logs for error)";

        /// <summary>
        /// const message if embed then continue as stakeholder
        /// </summary>
        public const string CONST_LICENSE_CONTINUE_AS_STAKEHOLDER_LINK = "<span>Click</span>  <a onclick='licenseEmbedUtility.onBtnStakeHolderClick()' href='' onfocus='this.blur()'>here</a> <span>to continue as stakeholder.</span";

        /// <summary>
        /// const message for floating license to view reserved seats
        /// </summary>
        public const string CONST_LICENSE_VIEW_RESERVED_SEAT = "<span>Click</span>  <a href='javaScript:igCommonUtility.showReservedSeatPopup();' onfocus='this.blur()'>here</a> <span>to view reserved seat user list.</span";

        /// <summary>
        /// const for license type
        /// </summary>
        public const string CONST_LICENSE_AZURE = "MicrosoftAzureLicense";

        /// <summary>
        /// jquyer KENDO license key for eGREAT product
        /// </summary>
        public const string CONST_JQX_License_KEY = "YOUR_JQX_LICENSE_KEY";

        /// <summary>
        /// This is a key name under which a limit on recent pages is looked up. It is not the
        /// number itself.
        /// </summary>
        public const string SIM_RECENT_PAGES_LIMIT = "RecentPagesLimit";

        /// <summary>
        /// This is a key name under which a limit on draft pages is looked up. It is not the number
        /// itself.
        /// </summary>
        public const string SIM_DRAFT_PAGES_LIMIT = "DraftPagesLimit";

        /// <summary>
        /// A lowercase key name. The value is matched exactly wherever it is looked up.
        /// </summary>
        public const string SF_TEMPLATE = "template";

        /// <summary>
        /// A lowercase key name for the list of file types. The value is matched exactly wherever
        /// it is looked up.
        /// </summary>
        public const string FILE_TYPES = "filetypes";

        /// <summary>
        /// Folder names like this one are used as actual folder names, so changing one points at a
        /// different folder. Content already stored under the old name is then no longer found by
        /// it. The value contains a space, so it has to be encoded wherever it goes into a URL.
        /// </summary>
        public const string SIMULATION_ROOT_FOLDER = "Requirements Definition";

        /// <summary>
        /// Root folder name for diagrams. The value is the folder name itself, and existing folders
        /// keep their old name if this changes.
        /// </summary>
        public const string MODEL_ROOT_FOLDER = "Diagram";

        /// <summary>
        /// Root folder name for topics. The value is the folder name itself.
        /// </summary>
        public const string QWIZARD_ROOT_FOLDER = "Topic";

        /// <summary>
        /// Root folder name for reporting. The value is the folder name itself.
        /// </summary>
        public const string REPORTING_ROOT_FOLDER = "Reporting";
        
        /// <summary>
        /// Root folder name for project notes. It contains a space, so it needs encoding inside
        /// URLs.
        /// </summary>
        public const string SMARTNOTE_ROOT_FOLDER = "Project Notebook";

        /// <summary>
        /// Root folder name for smart documents. It contains a space, so it needs encoding inside
        /// URLs.
        /// </summary>
        public const string SMARTDOCS_ROOT_FOLDER = "Smart Docs";

        /// <summary>
        /// Root folder name for version packages. It contains a space, so it needs encoding inside
        /// URLs.
        /// </summary>
        public const string VERSIONPACKAGES_ROOT_FOLDER = "Version Packages";

        /// <summary>
        /// Root folder name for conversations. The value is the folder name itself.
        /// </summary>
        public const string ALICEBOT_ROOT_FOLDER = "Conversations";

        /// <summary>
        /// Root folder name for use cases. It contains a space, so it needs encoding inside URLs.
        /// </summary>
        public const string USECASE_ROOT_FOLDER = "Use Cases";

        /// <summary>
        /// Root folder name for reviews. The value is the folder name itself.
        /// </summary>
        public const string REVIEW_ROOT_FOLDER = "Review";

        /// <summary>
        /// constant for Dashboard controller
        /// </summary>
        public const string CONST_DASHBOARD_CONT = "Dashboard";

        /// <summary>
        /// constant for Dashboard Index action
        /// </summary>
        public const string CONST_DASHBOARD_ACTION = "Index";

        /// <summary>
        /// constant for Dashbaord container div
        /// </summary>
        public const string CONST_DASHBOARD_DIV_ID = "ig-dashboard-container";

        /// <summary>
        /// constant for workitem
        /// </summary>
        public const string CONST_SEARCH_TYPE_WORKITEM = "torneToWebTfsWorkItem";

        /// <summary>
        /// feedback tab Name
        /// </summary>
        public const string CONST_FEEDBACK_TAB_STRING = "torneTo.Web.FeedBack";

        /// <summary>
        /// Impact Analyzer tab Name
        /// </summary>
        public const string CONST_IMPACT_ANALYZER_TAB_STRING = "torneTo.Web.ImpactAnalyzer";

        /// <summary>
        /// RollBack tab Name
        /// </summary>
        public const string CONST_ROLL_BACK_TAB_STRING = "torneTo.Web.RollBack";

        /// <summary>
        /// AllLinkPlugin tab Name
        /// </summary>
        public const string CONST_ALL_LINK_PLUGIN_STRING = "torneTo.Web.AllLinkPlugin";

        /// <summary>
        /// SmartReport tab Name
        /// </summary>
        public const string CONST_SMARTREPORT_TAB_STRING = "torneTo.Web.SmartReport";

        /// <summary>
        /// Generate Smart Report Operation
        /// </summary>
        public const string GENERATE_SMART_REPORT_OPERATION = "smartReport";

        /// <summary>
        /// const to show message on smart part removed
        /// </summary>
        public const string CONST_SMART_REPORT_SMART_PART_NOT_FOUND = "<span style='font-size: small; color: rgb(140, 140, 140); '>&lt;No data found. Smart Part \"{0}\" either renamed or deleted&gt;</span>";

        /// <summary>
        /// const to show message on no result found
        /// </summary>
        public const string CONST_SMART_REPORT_NO_RESULT_FOUND = "<span style='font-size: small; color: rgb(140, 140, 140); '>&lt;No data found&gt;</span>";

        /// <summary>
        /// const for file exceeds
        /// </summary>
        public const string CONST_ATTACHMENT_FILE_EXCEPTION = "Cannot upload file as it exceeds the maximum file size of 4Mb";

        /// <summary>
        /// const message attachment delete success
        /// </summary>
        public const string CONST_ATTACHMENTS_DELETE_SUCCESS = "Attachment deleted successfully.";

        /// <summary>
        /// const message attachment add success
        /// </summary>
        public const string CONST_ATTACHMENTS_ADD_SUCCESS = "Attachment added successfully.";

        /// <summary>
        /// const message attachment get success
        /// </summary>
        public const string CONST_ATTACHMENTS_GET_SUCCESS = "Attachment get successfully.";

        /// <summary>
        /// const error message attachment error
        /// </summary>
        public const string CONST_ATTACHMENTS_ERROR = "Some error occured while getting attachments.";

        /// <summary>
        /// const for smartdoc template success
        /// </summary>
        public const string CONST_SMARTDOC_TEMPLATE_UPDATE_SUCCESS = "Template(s) updated successfully.";

        /// <summary>
        /// const for smartdoc template success
        /// </summary>
        public const string CONST_SMARTDOC_TEMPLATE_CHANGE_SUCCESS = "Template changed successfully.";

        /// <summary>
        /// const for template not exist
        /// </summary>
        public const string CONST_SMARTDOC_TEMPLATE_FILE_NOT_FOUND_EXCEPTION_MESSAGE = "Template not found.";
        /// <summary>
        /// const for template not updated or changed
        /// </summary>
        public const string CONST_SMARTDOC_TEMPLATE_NOT_UPDATED = "Template not updated,please try again.";

        /// <summary>
        /// const for template guid missing exception
        /// </summary>
        public const string CONST_SMARTDOC_TEMPLATE_GUID_MISSING = "Template guid is missing in Smart Document Template.";

        /// <summary>
        /// const for get settings for admin panel success
        /// </summary>
        public const string CONST_ADMIN_GET_SETTINGS_SUCCESS = "Admin settings get sucessfully.";

        /// <summary>
        /// const for save settings for admin panel success
        /// </summary>
        public const string CONST_ADMIN_SAVE_SETTINGS_SUCCESS = "Admin settings saved sucessfully.";

        /// <summary>
        /// const for copy data success 
        /// </summary>
        public const string CONST_ADMIN_COPY_DATA_SUCCESS = "Data has been sucessfully copied.";

        /// <summary>
        /// const for copy data failed
        /// </summary>
        public const string CONST_ADMIN_COPY_DATA_FAILED = "Operation unsucessfull.Please see log for details.";

        /// <summary>
        /// const for copy data type primary
        /// </summary>
        public const string CONST_ADMIN_COPY_DATA_TYPE_PRIMARY = "Copy Data to Primary Persistence";

        /// <summary>
        /// const for copy data to secondary
        /// </summary>
        public const string CONST_ADMIN_COPY_DATA_TYPE_SECONDARY = "Copy Data to Secondary Persistence";

        /// <summary>
        /// const for Rename operation
        /// </summary>
        public const string CONST_OPERATION_RENAME = "Rename";

        /// <summary>
        /// const for Delete operation
        /// </summary>
        public const string CONST_OPERATION_DELETE = "Delete";

        /// <summary>
        /// const for Move operation
        /// </summary>
        public const string CONST_OPERATION_MOVE = "Move";

        /// <summary>
        /// const for Update operation
        /// </summary>
        public const string CONST_OPERATION_UPDATE = "Update";

        /// <summary>
        /// Shown when no work item could be rolled back.
        /// </summary>
        public const string CONST_ROLLBACK_WORKITEM_FAILED = "Rollback of workitem(s) is failed.";


        /// <summary>
        /// Shown when the work item is already at its latest state. In that case there is nothing
        /// to roll back, as opposed to a rollback that failed.
        /// </summary>
        public const string CONST_ROLLBACK_WORKITEM_ALREADY_LASTEST = "Rollback cannot be performed. Work item is already on latest state.";
       
        /// <summary>
        /// Shown when every selected work item was rolled back.
        /// </summary>
        public const string CONST_ROLLBACK_WORKITEM_SUCCESS = "Rollback of workitem(s) is successfull.";

        /// <summary>
        /// Partial success: whole work items were skipped because one of their field values is not
        /// allowed. The rest were rolled back.
        /// </summary>
        public const string CONST_ROLLBACK_WORKITEM_SUCCESSWITHERROR = "Rollback successfully except for the work items(s) that contains at least one field value that is not allowed.";

        /// <summary>
        /// Partial success at field level: read-only fields were left as they are, and the rest of
        /// each item was rolled back.
        /// </summary>
        public const string CONST_ROLLBACK_WORKITEM_READONLY_SUCCESS = "Rollback successfully except for the field(s) that contains a value which is read only and that is not allowed.";

        /// <summary>
        /// Failure at item level: nothing was rolled back, because at least one field holds a
        /// read-only value that is not allowed.
        /// </summary>
        public const string CONST_ROLLBACK_WORKITEM_READONLY_WI_FAILED = "The work item(s) cannot be rollback because at least one field contains a value which is read-only and that is not allowed.";

        /// <summary>
        /// Partial success at item level: only the work items with a disallowed read-only value
        /// were skipped.
        /// </summary>
        public const string CONST_ROLLBACK_WORKITEM_READONLY_SUCCESSWITHERROR = "Rollback successfully except for the work items(s) that contains at least one field value which is read only and that is not allowed.";

        #region Baseline
        /// <summary>
        /// Template for an on-premises baseline link that includes a team. The parts are separated
        /// by '|', and each part is a one-letter tag, a '?' and a bracketed placeholder. Every
        /// placeholder is replaced with a real value. [BASELINE_REL_SERVER_PATH] appears twice in
        /// the last part and [BASELINE_LABEL] once, joined by '~', so every occurrence has to be
        /// replaced, not only the first. For example, server "srv", collection "col", project
        /// "proj", team "t1", module "mod", path "B/R1" and label "v1" give
        /// "|s?srv|c?col|p?proj|t?t1|m?mod|n?B/R1~B/R1~v1". Because '|', '?' and '~' mark the
        /// boundaries, a substituted value that contains one of them makes the result ambiguous to
        /// split.
        /// </summary>
        public const string CONST_BASELINE_URL_ON_PREM_WITH_TEAM = "|s?[TFS_SERVER]|c?[COLLECTION]|p?[PROJECT]|t?[TEAM_GUID]|m?[MODULE]|n?[BASELINE_REL_SERVER_PATH]~[BASELINE_REL_SERVER_PATH]~[BASELINE_LABEL]";

        /// <summary>
        /// Same layout as the on-premises template with a team, but without the "t?" part. Only the
        /// team part is absent; the other parts keep the same order and separators. For example,
        /// "|s?srv|c?col|p?proj|m?mod|n?B/R1~B/R1~v1".
        /// </summary>
        public const string CONST_BASELINE_URL_ON_PREM_WITHOUT_TEAM = "|s?[TFS_SERVER]|c?[COLLECTION]|p?[PROJECT]|m?[MODULE]|n?[BASELINE_REL_SERVER_PATH]~[BASELINE_REL_SERVER_PATH]~[BASELINE_LABEL]";

        /// <summary>
        /// Hosted-server variant that includes a team. The collection part is the fixed text
        /// "DefaultCollection" and not a placeholder, so no collection value is substituted here.
        /// Every other placeholder is handled as in the on-premises templates.
        /// </summary>
        public const string CONST_BASELINE_URL_VSTS_WITH_TEAM = "|s?[TFS_SERVER]|c?DefaultCollection|p?[PROJECT]|t?[TEAM_GUID]|m?[MODULE]|n?[BASELINE_REL_SERVER_PATH]~[BASELINE_REL_SERVER_PATH]~[BASELINE_LABEL]";

        /// <summary>
        /// Hosted-server variant without a team. It keeps the fixed "DefaultCollection" part and
        /// leaves out the "t?" part. For example,
        /// "|s?srv|c?DefaultCollection|p?proj|m?mod|n?B/R1~B/R1~v1".
        /// </summary>
        public const string CONST_BASELINE_URL_VSTS_WITHOUT_TEAM = "|s?[TFS_SERVER]|c?DefaultCollection|p?[PROJECT]|m?[MODULE]|n?[BASELINE_REL_SERVER_PATH]~[BASELINE_REL_SERVER_PATH]~[BASELINE_LABEL]";

        /// <summary>
        /// Query-string form of a baseline link for the embedded view. It starts with '?' and puts
        /// the same path into both itemId and relServerPath. For example, path "B/R1" gives
        /// "?itemId=B/R1&amp;relServerPath=B/R1". A path containing '&amp;', '=', '#' or spaces has
        /// to be URL-encoded to stay a single parameter value.
        /// </summary>
        public const string CONST_BASELINE_URL_FOR_EMBED = "?itemId=[BASELINE_REL_SERVER_PATH]&relServerPath=[BASELINE_REL_SERVER_PATH]";

        #endregion

        /// <summary>
        /// Operation name used next to the Rename, Delete, Move and Update operation names above.
        /// </summary>
        public const string CONST_OPERATION_REVISION_UPDATE = "RevisionUpdate";

        /// <summary>
        /// Shown when the copy on the server changed after the user opened the work item. The user
        /// has to refresh and lose their own edits.
        /// </summary>
        public const string CONST_EXCEPTION_MSG_SERVER_ELEMENT_PROP_CONFLICT = "This work item has been changed by someone else since you opened it. You will need to refresh it and discard your changes.";

        /// <summary>
        /// const message for persistence server information not found
        /// </summary>
        public const string CONST_PERSISTENCE_SERVER_NOT_FOUND = "Some error occured. See log for detail.";

        
        /// <summary>
        /// string(Const) prefix for saving list of SignalR CLientID in Mongo
        /// </summary>
        public const string SIGNALR_DISONNECTED_CLIENT_ID_PREFIX = "disconectedClientIdKeyPrefix";

        /// <summary>
        /// GUID Based List for the Client Ids
        /// </summary>
        public const string UIGUID_BASED_CLIENT_ID = "UiGuidClientIds";
        /// <summary>
        /// GUID Based Dictionary for All Client Ids
        /// </summary>
        public const string UIGUID_BASED_ALL_CLIENT_ID = "UiGuidClientIdsDictionary";

        /// <summary>
        /// string(Const) used as hash key for Mapping of Job Id and Signalr Client Id
        /// </summary>
        public const string USER_CONNECTION_INFO_HASH_KEY = "userConnectionInfoHashKey";

        /// <summary>
        /// string(Const) used as key prefix for Mapping of Job Id and Signalr Client Id
        /// </summary>
        public const string JOB_ID_AND_CLIENT_ID_KEY = "jobIdAndSignalrClientIdKey";

        /// <summary>
        /// string(Const) used as key prefix for checking if job for the Job Id
        /// has been completed or not.
        /// </summary>
        public const string JOB_COMPLETED_KEY = "jobCompletedKeyAndjobId-";

        /// <summary>
        /// string(Const) for default que of the hangfire jobs
        /// </summary>
        public const string DEFAULT_QUE = "default";

        /// <summary>
        /// string(Const) for watcher que of the hangfire jobs
        /// </summary>
        public const string WATCHER_QUE = "watcher";

        /// <summary>
        /// string to create a version
        /// </summary>
        public const string CONST_VERSION_CREATION_FAILED = "Unable to create version";

        /// <summary>
        /// string to delete a version
        /// </summary>
        public const string CONST_VERSION_DELETION_FAILED = "Unable to delete version";

        /// <summary>
        /// string to compare version
        /// </summary>
        public const string CONST_VERSION_COMPARE_FAILED = "Unable to compare version";

        /// <summary>
        /// string to open version
        /// </summary>
        public const string CONST_VERSION_OPENING_FAILED = "Unable to open version";

        /// <summary>
        /// string to get versions
        /// </summary>
        public const string CONST_GET_VERSION_FAILED = "Unable to get versions";
        /// <summary>
        /// string for deleted version message
        /// </summary>
        public const string CONST_VERSION_DELETED_NOT_FOUND = "Version doesn't exist or deleted";

        /// <summary>
        /// string to show version update error message
        /// </summary>
        public const string CONST_VERSION_UPDATED_OR_DELETED = "This document versions has been changed by someone else since you opened it. You will need to refresh it and discard your changes.";

        /// <summary>
        /// VersionManagement tab Name
        /// </summary>
        public const string CONST_VERSION_MANAGEMENT_TAB_STRING = "torneTo.Web.VersionManagement";

        /// <summary>
        /// PromtExistMessage
        /// </summary>
        public const string CONST_PROMPT_ALREADY_EXIST = "A Prompt with the same name already exists, kindly provide another name";

        /// <summary>
        /// team id hash prefix
        /// </summary>
        public const string CONST_HASH_TEAM_ID = "#teamId=";

        /// <summary>
        /// const string if download report is already attached
        /// </summary>
        public const string CONST_REPORT_ALREADY_ATTACHED = "The downloaded version of this report is already attached to Feedback Request work item.";

        /// <summary>
        /// Command or key name. Only its exact text matters to whatever matches it.
        /// </summary>
        public const string CONST_CREATE_REVIEW_FROM_VPM = "CreateReviewFromVPM";

        #region Audit Log
        /// <summary>
        /// The file name includes the ".xlsx" extension and a space. The extension tells the
        /// receiving program which format to expect, so it must match the content that is actually
        /// written.
        /// </summary>
        public const string CONST_AUDIT_REPORT_FILE_NAME = "Audit Log.xlsx";
        #endregion
        #endregion String Constant
    }
}
