/*
 * Holds CommonUtility's shared constants (setting keys, file and folder names, default patterns),
 * finds the workspace folder from the application settings and creates it on demand, and wraps
 * Json.NET for serialization. The two string cipher methods both build their algorithm through
 * CreateAes, so encrypting and decrypting with the same seven arguments derive the same key and
 * IV. The text goes through UTF-8 and Base64 on the way in and out. The static fields here are
 * shared by every piece of the partial class for the life of the AppDomain.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace torneTo.Web.Common
{
    /// <summary>
    /// The core piece of CommonUtility that the other pieces rely on: setting keys and names, the
    /// workspace folder, serialization and the string encryption helpers.
    /// </summary>
    public static partial class CommonUtility
    {
        #region Constants

        /// <summary>
        /// Public const strings are compiled into the code that uses them, so another assembly sees
        /// a changed value only after it is rebuilt.
        /// </summary>
        public const string CONFIG_EMBED_TFS2018 = "EmbedTfs2018ShowLoginDialog";
        public const string CONFIG_PROJECT_BASED_USERS = "ProjectBasedUsers";
        public const string CONST_ALICEBOT_TEMPLATE_FOLDER = "AliceBot";
        public const string CONST_ALLOW_ALL_AUTHENTICATION_FOR_APPROVAL = "AllowAllAuthenticationForApproval";
        public const string CONST_ALLOW_AZURE_DEVOP_CREDENTIALS = "AllowAzureDevopsCredentials";
        public const string CONST_ALLOW_MR_CREDENTIALS = "AllowMrCredentials";
        public const string CONST_ALLOW_NON_PARTICIPANT = "AllowAccessToNonParticipant";
        public const string CONST_ALLOW_SUBMIT_COMMENT = "AllowSubmitComment";
        public const string CONST_AUDIT_REPORT_EXTENSION = "AuditReportExtension";
        public const string CONST_AUTO_FIT_CONTENT = "AutoFitContent";
        public const string CONST_AUTO_FIT_WINDOW = "AutoFitWindow";
        public const string CONST_BASELINE_SETTINGS = "BaselineSettings";
        public const string CONST_CHANGE_DUE_DATE_REQUEST_POPUP = "ChangeDueDateRequestPopup";
        public const string CONST_CHECK_APPROVE_AS_PACKAGE = "CheckApproveAsPackage";
        public const string CONST_CHECK_ASK_FOR_PWD = "CheckAskForPwd";
        public const string CONST_CHECK_AUTOCLOSE = "CheckAutoClose";
        public const string CONST_CLEAR_DUE_DATE = "ClearDueDate";
        public const string CONST_COMPARE_LINKS_CONFIGURATIONS = "CompareLinksConfigurations";
        public const string CONST_CONNECTION_CONFIGURATION_FILE_NAME = "ConnectionConfiguration.json";
        public const string CONST_CONNECTION_CONFIG_SETTINGS = "iG4TFSConnectionConfiguration";
        public const string CONST_CONTEXTUAL_TOGGLE_BUTTON_VISIBLITY = "ContextualToggleButtonVisibility";
        public const string CONST_DATE_PATTERN_FIELD = "DatePatternField";
        /// <summary>
        /// Unlike its neighbours this one is private, so only members of CommonUtility's partial
        /// pieces can use it.
        /// </summary>
        private const string CONST_DATE_TIME_CONFIG_TIME_STAMP_SHOW = "IsTimeStampShow";
        public const string CONST_DATE_TIME_CONFIG_UTC = "IsUtcApply";
        public const string CONST_DEFAULT_COLLECTION_SETTINGS = "DefaultCollectionSettings";
        /// <summary>
        /// Paths starting with "~/" are application-relative virtual paths. System.IO does not
        /// expand "~", so they must be mapped to a physical path before any file access.
        /// </summary>
        public const string CONST_DEFAULT_CONNECTION_CONFIG_FILE_PATH = "~/App_Data/DefaultSettings/ConnectionConfiguration.json";
        public const string CONST_DEFAULT_DATE_PATTERN = "MM/dd/yyyy";
        public const string CONST_DEFAULT_DUE_DATE = "DefaultDueDate";
        public const string CONST_DEFAULT_DUE_DATE_VALUE = "DefaultDueDateValue";
        public const string CONST_DEFAULT_JSON_STRUCTURE_FILE_PATH = "~/App_Data/DefaultSettings/iG4TFSSystemSettings.json";
        public const string CONST_DEFAULT_WORKSPACE_FOLDER_PATH = "~/App_Data/DefaultWorkspace";
        public const string CONST_DEFAULT_TIME_PATTERN = "hh:mm tt";
        public const string CONST_EMAIL_ADDRESS = "EmailAddress";
        public const string CONST_AES256_IV = "AES256IVPlaceholderAAA==";
        public const string CONST_AES256_KEY = "AES256KeyPlaceholderAES256KeyPlaceholderAAA=";
        public const string CONST_ENC_HASH_ALGO = "MD5";
        public const string CONST_ENC_INIT_VECTOR = "<init-vector-16>";
        /// <summary>
        /// A key size in bits. CreateAes divides it by 8, so 256 gives a 32-byte AES key.
        /// </summary>
        private const int CONST_ENC_KEY_SIZE = 256;
        public const string CONST_ENC_PASSPHRASE = "<passphrase>";
        public const string CONST_ENC_SALT_VALUE = "<salt-value>";
        public const string CONST_EXTEND_DUE_DATE = "ExtendDueDate";
        public const string CONST_FILE_AUTO_SAVE = "FileAutoSave";
        public const string CONST_GENERAL_SETTINGS = "GeneralSettings";
        public const string CONST_GLOBAL_LINK_COMAPRISON = "GlobalLinkComparison";
        public const string CONST_LINK_TO_SOURCE_RELATION = "LinkToSourceRelation";
        public const string CONST_MANDATORY_APPROVER_ROLE = "MandatoryApproverRole";
        public const string CONST_MR_FILE_TYPE_SCENARIO = "Scenario";
        public const string CONST_MULTIPLE_LINK_TYPES = "MultipleLinkTypes";
        public const string CONST_MY_META_TEMPLATE_FOLDER = "My Meta Templates";
        public const string CONST_MY_RULESET_FOLDER = "My Ruleset";
        public const string CONST_NOT_AVAILABLE = "N/A";
        public const string CONST_PROJECT_BASED_GIT_REPO_NAME = "ProjectBasedGitRepoName";
        public const string CONST_QWIZARD_SAVE_AS_TEMPLATE_FOLDER = "QWizard";
        public const string CONST_RECYCLE_BIN_TEMPLATE_FOLDER = "Recycle Bin";
        public const string CONST_REPEAT_HEADER_ROW = "RepeatHeaderRow";
        public const string CONST_REPORTING_TEMPLATE_FOLDER = "Reporting";
        public const string CONST_REVIEW_AUTO_EMAIL_HOUR = "ReviewAutoEmailHour";
        public const string CONST_REVIEW_DEFAULT_REMINDER = "ReviewDefaultReminder";
        public const string CONST_REVIEW_DEFAULT_REMINDER_DAYS = "ReviewDefaultReminderDays";
        public const string CONST_REVIEW_EMAIL_COMPLETE = "ReviewEmailComplete";
        public const string CONST_REVIEW_EMAIL_REJECT = "ReviewEmailReject";
        public const string CONST_REVIEW_EMAIL_RESPONSER_ACTION = "ReviewEmailResponserAction";
        public const string CONST_REVIEW_RESPONSE_CUSTOM_STATE = "ReviewResponseCustomState";
        public const string CONST_REVIEW_SETTINGS = "ReviewManagementSettings";
        public const string CONST_ROOT_SETTINGS_NULL = "Root settings are null.";
        public const string CONST_ROW_BREAK_ACROSS_PAGES = "RowBreakAcrossPages";
        public const string CONST_RULESET = "Ruleset";
        public const string CONST_SHOW_APPROVE_AS_PACKAGE = "ShowApproveAsPackage";
        public const string CONST_SHOW_ASK_FOR_PWD = "ShowAskForPwd";
        public const string CONST_SHOW_ATTACHMENTS = "ShowAttachments";
        public const string CONST_SHOW_AUTOCLOSE = "ShowAutoClose";
        public const string CONST_SHOW_COMPARE_POPUP = "ShowComparePopUp";
        public const string CONST_SHOW_DESCRIPTION = "ShowDescription";
        public const string CONST_SHOW_DUE_DATE_REQUEST_POPUP = "ShowDueDateRequestPopup";
        public const string CONST_SHOW_LINKS = "ShowLinks";
        public const string CONST_SHOW_PROPERTIES = "ShowProperties";
        public const string CONST_SHOW_REVIEW_RESPONSE_ACTIONS = "ShowReviewResponseActions";
        public const string CONST_SHOW_RULES_SECTION = "ShowRulesSection";
        public const string CONST_SHOW_STATES = "ShowStates";
        public const string CONST_SHOW_TFS_WI_EDITOR = "ShowTfsWorkItemEditor";
        public const string CONST_SMARTDOCS_TEMPLATE_FOLDER = "Smart Docs";
        public const string CONST_SMARTNOTE_TEMPLATE_FOLDER = "Smart Note";
        public const string CONST_SMTP_OUTGOING_MAIL_SERVER = "OutgoingMailServer";
        public const string CONST_SMTP_OUTGOING_SERVER_PORT = "OutgoingServerPort";
        public const string CONST_SMTP_PASSWORD = "Password";
        public const string CONST_SMTP_USERNAME = "UserName";
        public const string CONST_SYSTEM_SETTINGS = "iG4TFSSystemSettings";
        public const string CONST_SYSTEM_SETTINGS_FILE_NAME = "iG4TFSSystemSettings.json";
        public const string CONST_TIME_PATTERN_FIELD = "TimePatternField";
        public const string CONST_USERS_DEFAULT_ROLE_FILE_NAME = "UsersDefaultRole.json";
        public const string CONST_USERS_DEFAULT_ROLE_FILE_PATH = "~/App_Data/DefaultSettings/UsersDefaultRole.json";
        public const string CONST_USER_SETTINGS = "iG4TFSSettings";
        public const string CONST_USER_SETTINGS_COLLECTION_FILE_PATH = "~/App_Data/DefaultSettings/iG4TFSSettings.json";
        public const string CONST_USER_SETTINGS_FILE_NAME = "iG4TFSSettings.json";
        public const string CONST_VERSION_PACKAGE_TEMPLATE_FOLDER = "Version Packages";
        public const string CONST_VISUAL_STUDIO_COM = "visualstudio.com";
        public const string CONST_WORDIMPORT_PROP_TYPE_HTML = "html";
        public const string CONST_WORKITEM_DISPLAY_PROPERTIES = "WorkItemDisplayProperties";
        public const string CONST_WORKITEM_DISPLAY_PROPERTIES_FOR_COMPARE = "WorkItemDisplayPropertiesForCompare";
        /// <summary>
        /// This is static readonly rather than const because Path.DirectorySeparatorChar is known
        /// only at run time. On Windows the value ends in a backslash.
        /// </summary>
        private static readonly string CONS_DEV_AZURE_COM = "dev.azure.com" + Path.DirectorySeparatorChar;
        public const string CONS_DOCUMENT_PROPERTIES_DOCUMENT_URL = "Document URL";
        public const string CONS_DOCUMENT_PROPERTIES_DOCUMENT_VERSION = "Document Version";
        public const string CONS_DOCUMENT_PROPERTIES_SMART_DOCS_VERSION = "Smart Docs Version";
        public const string CONS_DOCUMENT_PROPERTIES_URL = "URL";

        #endregion

        /// <summary>
        /// The appSettings key that WorkspaceFolder reads. An absent or empty value selects the
        /// default folder under the base directory.
        /// </summary>
        private const string CONFIG_WORKSPACE_FOLDER = "WorkspaceFolder";

        /// <summary>
        /// These fields are static, so each holds one instance shared by every caller and thread in
        /// the AppDomain.
        /// </summary>
        private static RootSettings defaultJsonRootSettings;
        private static FileSystemWatcher userSettings_watcher;
        private static FileSystemWatcher systemSettings_watcher;

        /// <summary>
        /// The folder where the program keeps its settings, templates and working files: the
        /// WorkspaceFolder setting, else the Workspace folder under the application's base folder; made when missing.
        /// </summary>
        public static string WorkspaceFolder
        {
            // The value is worked out again on every read: the setting is fetched and the folder
            // created if it is absent. Each access therefore touches the file system, and a folder
            // deleted in the meantime is recreated.
            get
            {
                string folder = System.Configuration.ConfigurationManager.AppSettings[CONFIG_WORKSPACE_FOLDER];
                // Directory.CreateDirectory succeeds when the folder already exists and returns
                // its DirectoryInfo. FullName turns a relative setting into an absolute path
                // against the current directory. Example: with no setting and a base directory of
                // C:\app\, the result is C:\app\Workspace.
                return Directory.CreateDirectory(string.IsNullOrEmpty(folder) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Workspace") : folder).FullName;
            }
        }

        /// <summary>Serializes to JSON (DataMember names apply where a class declares them).</summary>
        public static string Serialize<T>(T data)
        {
            return JsonConvert.SerializeObject(data);
        }

        public static T Deserialize<T>(string json)
        {
            // Json.NET throws ArgumentNullException for a null string, while the text "null"
            // yields default(T).
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static T Deserialize<T>(byte[] utf8Json)
        {
            // The bytes must be UTF-8 text. A null array throws before Json.NET is reached.
            return Deserialize<T>(Encoding.UTF8.GetString(utf8Json));
        }

        /// <summary>
        /// Encrypts text with AES (Rijndael) under a key derived from the pass phrase and salt
        /// (hashAlgorithm, iterations) and the 16-character init vector; returns Base64.
        /// </summary>
        public static string EncryptString(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // Both the algorithm object from CreateAes and the encryptor are disposed here,
            // because CreateAes hands ownership of its result to the caller.
            using (var aes = CreateAes(passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize))
            using (var encryptor = aes.CreateEncryptor())
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                // TransformFinalBlock adds PKCS7 padding, so the cipher text grows to the next
                // multiple of 16 bytes. For example, 5 plain bytes give 16 cipher bytes, which
                // Base64 writes as 24 characters, and 16 plain bytes give 32 cipher bytes.
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
            }
        }

        /// <summary>Reverses EncryptString given the same parameters.</summary>
        public static string DecryptString(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            using (var aes = CreateAes(passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize))
            using (var decryptor = aes.CreateDecryptor())
            {
                // Invalid Base64 throws FormatException here. A mismatch in any other parameter
                // generally shows up as a CryptographicException during padding removal, or as
                // garbled text.
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
            }
        }

        /// <summary>
        /// Both cipher methods call this, so encryption and decryption derive the key and IV the
        /// same way. The returned object belongs to the caller, who must dispose it.
        /// </summary>
        private static System.Security.Cryptography.SymmetricAlgorithm CreateAes(string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // The salt is converted with ASCII, so any non-ASCII character in it becomes '?'.
            var password = new System.Security.Cryptography.PasswordDeriveBytes(passPhrase, Encoding.ASCII.GetBytes(saltValue), hashAlgorithm, passwordIterations);
            // Aes.Create defaults to PKCS7 padding, which both TransformFinalBlock calls rely on.
            // CBC is also the default; setting it here makes the mode match on both sides.
            var aes = System.Security.Cryptography.Aes.Create();
            aes.Mode = System.Security.Cryptography.CipherMode.CBC;
            // The size is converted from bits to bytes, so 256 gives 32. The key comes from the
            // first GetBytes call on a fresh derivation object. PasswordDeriveBytes continues its
            // output on later calls, so reusing the object or reordering the calls would change
            // the key. Key sizes other than 128, 192 or 256 bits make the Key setter throw.
            aes.Key = password.GetBytes(keySize / 8);
            // AES needs a 16-byte IV, and ASCII gives one byte per character. So initVector must
            // be exactly 16 characters long, or the IV setter throws CryptographicException.
            aes.IV = Encoding.ASCII.GetBytes(initVector);
            return aes;
        }
    }
}
