using HtmlAgilityPack;
using Integration.Mongo;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Collections;

namespace torneTo.BAL
{
    /// <summary>
    /// Utility class with shared constants, logging and helper operations
    /// </summary>
    public static class Utility
    {
        private static torneTo.Web.Common.ILogger mLogger;
        #region Constant Declaration
        /// <summary>
        /// Const String:
        /// Error Message for null paramter of function
        /// </summary>
        internal const string CONST_MSG_PARAMETER_NULL = "Required Parameter(s) {0} is/are NULL";

        /// <summary>
        /// Const String:
        /// Error Message for Invalid PersistanceServer creation
        /// </summary>
        internal const string CONST_MSG_FAILED_TO_CREATE_SERVER = "Failed to Create Persistance Server";

        /// <summary>
        /// Const String:
        /// Error Message if the session for the Token Key doesnot exists
        /// </summary>
        internal const string CONST_MSG_SESSION_NOT_EXISTS = "Session with TokenKey{0} does not exist";


        /// <summary>
        /// Const String:
        /// Error message if the user is not authorized to perform any operation
        /// </summary>
        internal const string CONST_MSG_TOKEN_KEY_NOT_AUTHORIZED = "Access TokenKey:{0} is  not authroized";

        /// <summary>
        /// Const String:
        /// Error message for Null Persistance Server
        /// </summary>
        internal const string CONST_MSG_PERSISTANCE_NULL = "Persistance Server is Null.";

        /// <summary>
        /// Const String:
        /// Error message for conversion failure from one object to specified
        /// </summary>
        internal const string CONST_MSG_CONVERSION_ERROR = "Failed to convert {0} to {1}";

        /// <summary>
        /// Const String:
        /// Error message for failure to add diagram to server
        /// </summary>
        internal const string CONST_MSG_FAILED_TO_ADD_DIAGRAM = "Failed to add diagram on server";

        /// <summary>
        /// Const String:
        /// Error message for failure to get diagram from server
        /// </summary>
        internal const string CONST_MSG_FAILED_TO_GET_DIAGRAM = "Failed to get diagram from server";

        /// <summary>
        /// Const String:
        /// Error message if the item is not found
        /// </summary>
        internal const string CONST_MSG_ITEM_NOT_FOUND = "{0} not found.Either it is deleted or renamed";


        /// <summary>
        /// Const String:
        /// Error message for failure to create baseline at server
        /// </summary>
        internal const string CONST_MSG_FAILED_TO_CREATE_BASELINE = "Failed to Create New Baseline";

        /// <summary>
        /// Const String:
        /// Error message if the user already exists
        /// </summary>
        internal const string CONST_MSG_USER_ALREADY_EXISTS = "{0} already logged in.";

        /// <summary>
        /// Const String:
        /// Error message if the template is incompatible
        /// </summary>
        internal const string CONST_MSG_TEMPLATE_INCOMPATIBLE = "{0} template Incompatible.";

        /// <summary>
        /// Const String:
        /// Error message if the root work item is not found
        /// </summary>
        internal const string CONST_ROOT_NOT_FOUND = "Root workitem not found.";

        /// <summary>
        /// Const String:
        /// Error message if the link can not be created between the work items
        /// </summary>
        internal const string CONST_MSG_FAILED_TO_CREATE_LINK_TO_NEW_WI = "Failed to create link with {0} work item on server";

        /// <summary>
        /// Const String:
        /// Error message if the feedback feature is not configured
        /// </summary>
        internal const string CONST_MSG_FEEDBACK_NOT_CONFIGURED = "Either there is no user in Application Group or Feedback feature is not properly configure on TFS.";

        /// <summary>
        /// Const String:
        /// Error message if the link can not be created between the work items
        /// </summary>
        internal const string CONST_MSG_FAILED_TO_CREATE_LINK_TO_EXISTING_WI = "Failed to create link with existing work item on server";

        /// <summary>
        /// Const String:
        /// Error message to display there is some issue in sending email
        /// </summary>
        internal const string CONST_MSG_EMAIL_SEND_ERROR = "Failed to send Email(s)";

        /// <summary>
        /// Const String:
        /// Error message if the work item(s) are not found
        /// </summary>
        internal const string CONST_MSG_WI_NOT_FOUND = "{0} workitem(s) not found.";

        /// <summary>
        /// Const String:
        /// Error message if the link can not be deleted
        /// </summary>
        internal const string CONST_MSG_FAILED_TO_Delete_LINK_TO_Selected_WI = "Failed to delete link on server";

        /// <summary>
        /// Const String:
        /// Error message if the resource already exists in the project
        /// </summary>
        internal const string CONST_MSG_RESOURCE_ALREADY_EXISTS = "{0} already exists";

        /// <summary>
        /// Const String:
        /// Error message if the resource is not checked out
        /// </summary>
        internal const string CONST_MSG_RESOURCE_NOT_CHECKEDOUT = "{0} is not checked out.";
        /// <summary>
        /// Const String:
        /// Error message if the resource is not added successfully
        /// </summary>

        internal const string CONST_MSG_FAILED_TO_ADD_RESOURCE = "Failed to add {0} on server";

        /// <summary>
        /// Const String:
        /// Constant for FeedBack Application Type
        /// </summary>

        internal const string CONST_FEEDBACK_APPLICATION_TYPE = "Web application";

        /// <summary>
        /// Const String:
        /// Constant for Log Message for fail to update meata file
        /// </summary>

        internal const string CONST_FAILED_TO_UPDATE_METAFILE = "Failed to update meta file for {0}";

        #endregion

        #region Private Const

        /// <summary>
        /// This is filled lazily by MyDocumentsDirectory. It is static, so all callers in the
        /// process share it.
        /// </summary>
        private static string mMyDocumentsDirectory = string.Empty;
        /// <summary>
        /// This stays unexpanded on purpose: GetTfsWorkingFolder compares input against this exact
        /// text to pick the common documents folder.
        /// </summary>
        private static string CONST_DEFAULT_PATH = "%public%/Documents";


        internal static string CONST_WEBACCESS_FOLDER = "torneTo";

        internal static string CONST_RESOURCE_CHECKED_OUT_TO_OTHER = "Cannot delete {0}. {1} is checked out by {2}";

        #endregion
        /// <summary>
        /// Set the logger for the iG4T
        /// </summary>
        /// <param name="logger">logger</param>
        public static void SetLogger(torneTo.Web.Common.ILogger logger)
        {
            // This is the same field the Logger property reads and writes, so either one replaces
            // the logger for all callers.
            mLogger = logger;
        }



        /// <summary>
        /// Get a new object of the given template object
        /// </summary>
        /// <param name="item">Template Object</param>
        /// <returns>New Object replica Object</returns>
        public static torneTo.Web.Common.ScItem GetScItem(IVirtualItem item)
        {
            torneTo.Web.Common.ScItem objScItem = null;

            // Files and folders are mapped differently. Any other IVirtualItem produces null.
            if (item is IVirtualFile)
            {
                var objScFile = new ScFileItem()
                {
                    Name = ((IVirtualFile)item).DisplayName,
                    FileType = ((IVirtualFile)item).FileType,
                    IsCheckedOut = item.Status == ItemStatuses.CheckedOut || item.Status == ItemStatuses.CheckedOutToOther,
                    RelServerPath = item.ServerPath,
                    FileId = ((IVirtualFile)item).Id,
                    Status = new ScItemStatus()
                    {
                        IsCheckedOut = item.Status == ItemStatuses.CheckedOut,
                        CheckedoutBy = item.CheckedOutBy,
                        IsCheckedByOther = item.Status == ItemStatuses.CheckedOutToOther,
                        
                    },  
                };

                objScItem = objScFile;
            }

            else if (item is IVirtualFolder)
            {
                // Folders are converted recursively through Populate, so the whole subtree is
                // copied into ScItem form before this folder is returned.
                var sbVirtualItems = ((IVirtualFolder)item).SubVirtualItems;
                var lstSbItems = new ScItemCollection();
                lstSbItems.AddRange(Populate(sbVirtualItems));
                // Folder items take Name rather than DisplayName and get no ScItemStatus, so only
                // files carry the checked-out-by details.
                var objScFolder = new ScFolderItem()
                {
                    Name = item.Name,
                    IsCheckedOut = item.Status == ItemStatuses.CheckedOut || item.Status == ItemStatuses.CheckedOutToOther,
                    RelServerPath = item.ServerPath,
                    Children = lstSbItems
                };

                objScItem = objScFolder;
            }

            return objScItem;
        }

        /// <summary>
        /// Populate this method
        /// </summary>
        /// <param name="sbVirtualItems">sbVirtualItems</param>
        /// <returns>IList</returns>
        private static IList<torneTo.Web.Common.ScItem> Populate(IList<IVirtualItem> sbVirtualItems)
        {
            var lstScItems = new List<torneTo.Web.Common.ScItem>();

            // Every child goes through GetScItem whatever its type. A child that is neither a file
            // nor a folder is added as a null entry.
            foreach (var item in sbVirtualItems)
            {
                if (item is IVirtualFile)
                {
                    lstScItems.Add(GetScItem(item));
                }
                else
                {
                    lstScItems.Add(GetScItem(item));
                }
            }

            return lstScItems;
        }



        /// <summary>
        /// Gets or sets the logger
        /// </summary>
        internal static torneTo.Web.Common.ILogger Logger
        {
            get { return mLogger; }
            set { mLogger = value; }
        }

        /// <summary>
        /// To Log the message on the logger based on the log level
        /// </summary>
        /// <param name="level"> Indicates the Log Level</param>
        /// <param name="obj">Object to Log</param>
        internal static void Log(LogLevel level, object obj)
        {

            // Until SetLogger or the Logger setter has run, every message is dropped silently.
            // Levels not listed in the switch are ignored.
            if (mLogger != null)
            {
                switch (level)
                {
                    case LogLevel.Error:
                        mLogger.LogError(obj);
                        break;
                    case LogLevel.Info:
                        mLogger.LogInfo(obj);
                        break;
                    case LogLevel.Warn:
                        mLogger.LogWarn(obj);
                        break;
                    case LogLevel.Debug:
                        mLogger.LogDebug(obj);
                        break;
                }
            }
        }

        /// <summary>
        /// Get the Tfs Working Folder from the iGreat Setting and if not then default folder
        /// </summary>
        /// <param name="workSpaceFolder">Workspace folder</param>
        public static string GetTfsWorkingFolder(string workSpaceFolder)
        {
            // Only the literal "%public%/Documents" maps to the cached common documents folder. An
            // empty argument is replaced by that path with its variables expanded, so it no longer
            // matches the literal and usually falls through to the final branch unchanged.
            string tfsWorkingFolder = string.Empty;
            if (string.IsNullOrEmpty(workSpaceFolder))
            {
                workSpaceFolder = Environment.ExpandEnvironmentVariables(CONST_DEFAULT_PATH);
            }

            // This is an ordinal, case-sensitive match against the unexpanded default. A
            // differently cased "%PUBLIC%/Documents" skips this branch and is expanded below
            // instead.
            if (string.Compare(CONST_DEFAULT_PATH, workSpaceFolder) == 0)
            {
                tfsWorkingFolder = MyDocumentsDirectory;
            }
            else if (workSpaceFolder.StartsWith("%") && string.Compare(CONST_DEFAULT_PATH, workSpaceFolder) != 0)
            {
                tfsWorkingFolder = Environment.ExpandEnvironmentVariables(workSpaceFolder);

                // The system drive root loses its backslash, so "C:\" becomes "C:". That drive
                // prefix is used only when the expanded path has no volume separator.
                var pathroot = Path.GetPathRoot(Environment.SystemDirectory);
                pathroot = pathroot.Replace("\\", string.Empty);

                //If it's not a full path.
                if (tfsWorkingFolder.IndexOf(Path.VolumeSeparatorChar) == -1)
                {
                    tfsWorkingFolder = pathroot + tfsWorkingFolder;
                }
            }
            else
            {
                // Paths that do not start with "%" are returned exactly as given, with no
                // expansion or drive prefix.
                tfsWorkingFolder = workSpaceFolder;
            }

            return tfsWorkingFolder;
        }

        /// <summary>
        /// Gets the common (public) documents directory.
        /// </summary>
        public static string MyDocumentsDirectory
        {
            get
            {
                // The folder is looked up once and cached for the life of the process. An empty
                // lookup result is not cached and is retried on the next call.
                if (string.IsNullOrEmpty(mMyDocumentsDirectory))
                {
                    mMyDocumentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                }

                return mMyDocumentsDirectory;
            }
        }

        public static List<List<T>> SplitCollectionIntoChunks<T>(List<T> collection, int size)
        {
            List<List<T>> returnCollection = new List<List<T>>();
            // The chunk count is the ceiling of Count / size. With 10 items and a size of 3, that
            // is 3 plus 1 for the remainder, giving chunks of 3, 3, 3 and 1. An empty list gives
            // no chunks. A size of 0 throws DivideByZeroException here.
            var totalCount = collection.Count() / size;
            if (collection.Count % size > 0)
            {
                totalCount++;
            }
            for (int i = 0; i < totalCount; i++)
            {
                // Every chunk is a new list, so changing a chunk does not change the source list.
                // Each Skip re-walks the list from the start.
                returnCollection.Add(collection.Skip(i * size).Take(size).ToList());
            }

            return returnCollection;
        }

        public static string ShowHideField(string key, string collectionId)
        {
            try
            {
                GeneralSettings generalSettings = null;
                var thisSettings = SettingsHelper.iG4TFSSystemSettings;
                if (thisSettings != null)
                {
                    // In system mode the field visibility comes from the system-wide general
                    // settings. Otherwise it comes from the user's own general settings.
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Standalone))
                    {
                        // Missing system settings leave generalSettings null, so the method
                        // returns an empty string instead of reading the user settings.
                        if (thisSettings.SystemSettings != null)
                            generalSettings = thisSettings.SystemSettings.GeneralSettings as GeneralSettings;
                    }
                    else
                    {
                        // UserSettings is not null-checked. If it is missing, the resulting
                        // exception is caught and logged below.
                        generalSettings = thisSettings.UserSettings.GeneralSettings as GeneralSettings;
                    }

                    if (generalSettings != null)
                    {
                        var isVisible = generalSettings.PropertyPanelFieldExist(key);
                        // A null result means the key is not in the property panel list. The
                        // caller then gets an empty string, not a visibility value.
                        if (isVisible != null)
                        {
                            return isVisible.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers always get a string. An empty
                // string stands for an unknown key, absent settings and an error alike.
                Log(LogLevel.Error, ex);
            }
            return string.Empty;
        }
    }
}
