/*
 * Static helpers shared by the persistence factories: path parsing, case-insensitive parameter
 * lookup, a logger kept in one static field that every Log call goes through, and creation of a
 * connected TFS client. GetTfsClient either builds network credentials from the credential items
 * or uses a supplied credential object. It then picks a Git or default client from the
 * configuration state, connects, and rewraps the connect result. Most helpers catch their
 * exceptions and pass them to Log, which does nothing until SetLogger has stored a non-null
 * logger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using torneTo.Web.Persistence.Implementation.TFS;
using Integration.TFS.Common;
using System.Net;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation
{
    /// <summary>
    /// Helper to the persistent server and persistent storage.
    /// </summary>
    internal sealed class PersistenceUtility
    {
        #region static variable and constructor
        /// <summary>
        /// Shared by all callers and null until SetLogger runs, so Log silently drops messages
        /// before then.
        /// </summary>
        private static ILogger mLogger = null;
        #endregion

        #region methods
        /// <summary>
        /// Get the fileName from given absolute path
        /// </summary>
        /// <param name="path">given path</param>
        /// <returns>fileName</returns>
        public static string GetFileName(string path)
        {
            // Starts as the input, so a path with no separator comes back unchanged ("readme.txt"
            // gives "readme.txt"), and a null path throws inside the try and returns null after
            // logging.
            string fileName = path;
            try
            {
                char separator;
                // Paths starting with "$" or containing "/" are split on forward slash and all
                // others on backslash, so a mixed path like "C:\a/b.txt" splits on "/".
                if (path.StartsWith("$") || path.Contains("/"))
                {
                    separator = '/';
                }
                else
                {
                    separator = '\\';
                }
                int lastIndex = path.LastIndexOf(separator);
                if (lastIndex != -1)
                {
                    fileName = path.Substring(lastIndex + 1);
                    // A last segment without a dot is treated as a folder and gives an empty
                    // string: "$/Proj/src" returns "", while "$/Proj/src/a.cs" returns "a.cs".
                    if (!fileName.Contains("."))
                        fileName = string.Empty;
                }
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }
            return fileName;
        }

        /// <summary>
        /// Get the name of the directory.
        /// </summary>
        /// <param name="path">Directory path.</param>
        public static string GetDirectoryName(string path)
        {
            string directoryName = string.Empty;
            try
            {
                // Name is the last path segment, so "C:\work\app" gives "app"; a null or invalid
                // path throws, is logged, and leaves the empty string.
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                directoryName = directoryInfo.Name;
            }
            catch (Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Error, ex);
            }
            return directoryName;
        }

        /// <summary>
        /// Identify whether the given path is a folder or a file.
        /// </summary>
        /// <param name="path">path that has to be checked.</param>
        /// <returns>Will return a null if it is neither a file nor a folder, true if it is folder and false if it is file.</returns>
        public static bool? IsFolder(string path)
        {
            // The existence check must come first because File.GetAttributes throws for a missing
            // path; a path that does not exist returns null rather than false.
            if (Directory.Exists(path) || File.Exists(path))
            {
                return (File.GetAttributes(path) & FileAttributes.Directory)
                    == FileAttributes.Directory;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the value of the given parameter from the parameters object
        /// </summary>
        /// <param name="parameters">The parameter collection.</param>
        /// <param name="parameter">The parameter that has to be found.</param>
        /// <returns>The obejct that has the value to teh param, otherwise null.</returns>
        public static object FindParameterValue(IDictionary<string, object> parameters, string parameter)
        {
            DebugLogger.LogDebug("PersistencyUtility.FindParameterValue::Start");

            object outParameter = null;

            // A linear scan with culture-aware, case-insensitive comparison instead of an indexer
            // lookup, so "server" matches the key "Server"; if several keys differ only by case,
            // the first one enumerated wins, and a null dictionary throws to the caller.
            foreach (string key in parameters.Keys)
            {
                if (string.Compare(key, parameter, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    outParameter = parameters[key];
                    break;
                }
            }

            DebugLogger.LogDebug("PersistencyUtility.FindParameterValue::End");

            return outParameter;
        }
        #endregion

        #region TFS Methods
        /// <summary>
        /// Rebuilds the result by converting the status through its name: ToString of the incoming
        /// status is parsed into OperationStatusTypes, and if no member matches, TryParse leaves
        /// the enum's default value; tag, exception and message are carried over unchanged.
        /// </summary>
        internal static OperationResult GetOperationResult(OperationResult operationResult)
        {
            OperationStatusTypes statusTypes;
            Enum.TryParse(operationResult.OperationStatus.ToString(), out statusTypes);
            return new OperationResult(statusTypes, operationResult.Tag, operationResult.ExceptionObject)
            {
                Message = operationResult.Message
            };
        }
        #endregion

        #region static methods
        internal static void SetLogger(ILogger logger)
        {
            mLogger = logger;
        }

        internal static bool HasLogger
        {
            get
            {
                return (mLogger != null);
            }
        }

        internal static ILogger LoggerInstance
        {
            get
            {
                return mLogger;
            }
        }

        /// <summary>
        /// Maps each level to the matching logger method; levels not listed, and calls made while
        /// no logger is set, are ignored.
        /// </summary>
        internal static void Log(LogLevel level, object obj)
        {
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

                    default:
                        break;
                }
            }
        }


        #endregion

        /// <summary>
        /// Returns a Success result carrying the connected client. A missing required credential or
        /// settings key returns Failed with a WAStatusCode, and any exception returns Failed with
        /// the exception.
        /// </summary>
        internal static OperationResult GetTfsClient(PersistenceServerSettings persistenceServerSettings, string accessTokenKey, bool isVsoMode, bool enableLoadBalancer, bool useCredentialsForChangeServer)
        {

            DebugLogger.LogDebug("PersistenceUtility.GetTfsClient() :: START");
            long startTime = DateTime.Now.Ticks;
            OperationResult operationResult = null;
            try
            {
                ICredentials credentialsObject = null;
                bool configurationState = false;

                // Without a supplied credential object, a NetworkCredential is built only when
                // neither Git nor Perforce loose-source state is set, or when
                // useCredentialsForChangeServer forces it; otherwise credentialsObject stays null
                // and the token path below is taken.
                if (persistenceServerSettings.ServerCredential.CredentialsObject == null)
                {
                    var items = persistenceServerSettings.ServerCredential.Items;
                    configurationState = CommonUtility.HasConfigurationState(ConfigurationStateFields.GitLooseSource);
					if ((!configurationState && !CommonUtility.HasConfigurationState(ConfigurationStateFields.PerforceLooseSource)) | useCredentialsForChangeServer)
					{
						// All three keys must exist, but a key with a null value is accepted and
						// becomes an empty string.
						if (!items.ContainsKey("CreUserName") || !items.ContainsKey("CrePassword") || !items.ContainsKey("CreUserDomain"))
						{
							return new OperationResult(OperationStatusTypes.Failed, WAStatusCode.GetTFSCredential);
						}
						string userName = (items["CreUserName"] ?? string.Empty).ToString();
						string password = (items["CrePassword"] ?? string.Empty).ToString();
						string domain = (items["CreUserDomain"] ?? string.Empty).ToString();
						credentialsObject = new System.Net.NetworkCredential(userName, password, domain);
					}
                }
                else
                {
                    credentialsObject = persistenceServerSettings.ServerCredential.CredentialsObject;
                }


                var settings = persistenceServerSettings.Settings;
                // Only these two keys are checked; "connectedteamfolder", "SetProjectName",
                // "collectionId" and "collectionName" are read with the indexer, so for a standard
                // dictionary a missing one throws KeyNotFoundException, which the catch turns into
                // a Failed result.
                if (!settings.ContainsKey("SetServerUri") || !settings.ContainsKey("SetProjectUri"))
                {
                    return new OperationResult(OperationStatusTypes.Failed, WAStatusCode.GetTFSSettings);
                }

                string serverUri = (settings["SetServerUri"] ?? string.Empty).ToString();
                string projectUri = (settings["SetProjectUri"] ?? string.Empty).ToString();
                string basePath = (settings["connectedteamfolder"] ?? string.Empty).ToString();
                string projectName = (settings["SetProjectName"] ?? string.Empty).ToString();

                ITFSClient tfsClient = null;
                // configurationState can be true only when no credential object was supplied and
                // Git loose source is set; with a supplied credential object it stays false and
                // the default client is used.
                if (configurationState)
                {
                    tfsClient = TFSFactory.GetTFSClient(TFSClientType.GitClient);
                }
                else
                {
                    tfsClient = TFSFactory.GetTFSClient();
                }

                string collId = (persistenceServerSettings.Settings["collectionId"] ?? string.Empty).ToString();

                string authAccessToken = string.Empty;
                // Without credentials, the OAuth access token is read here and passed to Connect.
                if (credentialsObject == null)
                {
                    // The user name and token are read with the indexer here; the token is
                    // registered on the client only in Git mode, but it is always passed to
                    // Connect, as an empty string when credentials exist.
                    string userName = (persistenceServerSettings.ServerCredential.Items["CreUserName"] ?? string.Empty).ToString();
                    authAccessToken = (persistenceServerSettings.ServerCredential.Items["CreoAuthAccessToken"] ?? string.Empty).ToString();
                    if (configurationState)
                    {
                        tfsClient.SetVsoTfsClientToken(serverUri, userName, authAccessToken);
                    }
                }
                else
                {
                    tfsClient.ActiveCredentials = credentialsObject;
                }




                operationResult = GetOperationResult(tfsClient.Connect(serverUri, projectName, projectUri,
                basePath, accessTokenKey, isVsoMode, enableLoadBalancer, authAccessToken, (settings["collectionName"] ?? string.Empty).ToString(), collId));


                // On success a NewTeamProject tag marks the connection as having no default
                // repository, and the result is then replaced so its tag holds the client instead
                // of the status code.
                if (operationResult.OperationStatus.Equals(OperationStatusTypes.Success))
                {
                    if (operationResult.Tag != null && ((WAStatusCode)operationResult.Tag) == WAStatusCode.NewTeamProject)
                    {
                        tfsClient.ProjectConnectionInfo.ProjectConnectionStatus = ProjectConnectionStatus.NoDefaultRepoFound;
                    }
                    operationResult = new OperationResult(OperationStatusTypes.Success, tfsClient);
                }
            }
            catch (Exception exception)
            {
                PersistenceUtility.Log(LogLevel.Error, exception);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, exception);
            }

            // The elapsed ticks are wrapped in a DateTime to read seconds and milliseconds;
            // minutes are dropped, so a 65.2-second call logs "5 secs 200 millisec".
            startTime = DateTime.Now.Ticks - startTime;
            DateTime elapsedTime = new DateTime(startTime);
            DebugLogger.LogInfo("Time taken to Get Tfs Client is: " + elapsedTime.Second.ToString() + " secs " + elapsedTime.Millisecond.ToString() + " millisec.");

            DebugLogger.LogDebug("PersistenceUtility.GetTfsClient() :: End");
            return operationResult;
        }
    }
}
