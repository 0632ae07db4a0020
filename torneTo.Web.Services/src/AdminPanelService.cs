/*
 * Serves admin-panel requests: it reads and saves collection settings, lists work item types,
 * fields and link types, copies project data between primary and secondary persistence, migrates
 * legacy reviews, builds review report zips, and reads audit trails and date patterns. Most public
 * methods take their inputs from HttpContext.Current request headers, check the access token and
 * session held by Global.TokenManager, and then hand off to a repository or a server object.
 * GetPersistenceServer is the shared step that checks the token and session, builds a settings
 * dictionary and creates an IPersistenceServer, which it returns in OperationResult.Tag. Saving
 * general settings can start a background task that compares the old and new Git repository values
 * for each project and copies master and team data for every project that changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using torneTo.Web.Common;
using torneTo.Web.Services.OAuth;
using torneTo.Web.Persistence;
using torneTo.BAL;
using Task = System.Threading.Tasks.Task;
using torneTo.BAL.Repositories;
using torneTo.Web.Common.Entities.DateTime;
using torneTo.Web.Common.Entities.Audit;

/// <summary>
/// The services namespace contains the services classes that exposes services to the clients.
/// </summary>
namespace torneTo.Web.Services
{
    /// <summary>
    ///  Implements <see cref="IAdminPanelService"/>
    /// </summary>
    public class AdminPanelService : IAdminPanelService
    {
        #region IAdminPanelService Interface Methods

        /// <summary>
        /// Returns the settings of the collection named by the CollectionId and CollectionName
        /// headers as a JSON string. A null result from the repository serializes to the JSON
        /// literal null. Nothing is caught here, so repository errors reach the caller.
        /// </summary>
        public string GetCollectionSettingsByName()
        {
            DebugLogger.LogStart("AdminPanelService", "GetCollectionByName");
            CollectionSettings collectionSettingsData = null;
            AdminPanelRepository adminPanelRepository = new AdminPanelRepository();
            // Header values are URL-decoded before use. A missing header yields null, and
            // UrlDecode returns null for null input.
            string collectionId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["CollectionId"]);
            string collectionName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["CollectionName"]);
            collectionSettingsData = adminPanelRepository.GetCollectionSettingsByName(collectionName, collectionId);
            DebugLogger.LogEnd("AdminPanelService", "GetCollectionByName");
            return Newtonsoft.Json.JsonConvert.SerializeObject(collectionSettingsData);
        }

        /// <summary>
        /// Looks up one general setting by key and type for the collection named in the headers and
        /// returns it serialized as JSON. If the first lookup returns null, the collection settings
        /// are loaded through the repository, and the lookup is repeated once, only when that load
        /// returned something. Exceptions inside the try are logged and swallowed. A setting left
        /// at string.Empty serializes as two quote characters, and a null one as null.
        /// </summary>
        public string GetGeneralSettingsByName(string key, SettingsType settingsType)
        {
            string settings = string.Empty;
            string collectionId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["CollectionId"]);
            string collectionName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["CollectionName"]);
            bool settingsCache = CommonUtility.HasConfigurationState(ConfigurationStateFields.Cached);
            try
            {
                // When this guard matches, only an error is logged, and settings stays
                // string.Empty, which is what gets serialized.
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(collectionName) || string.IsNullOrEmpty(collectionId) & settingsCache)
                {
                    DebugLogger.LogError("required parameter is/are null or empty");
                }
                else
                {
                    // A null return here is the trigger for the load-and-retry below.
                    settings = SettingsHelper.GetGeneralUserSettings(key, settingsType, collectionName, collectionId);

                    if (settings == null)
                    {
                        CollectionSettings collectionSettings = null;
                        AdminPanelRepository adminPanelRepository = new AdminPanelRepository();
                        // The repository is consulted only after the helper misses. A non-null
                        // result gates the second helper lookup, so a collection the repository
                        // cannot find leaves settings null.
                        collectionSettings = adminPanelRepository.GetCollectionSettingsByName(collectionName, collectionId, false);

                        if (collectionSettings != null)
                        {
                            settings = SettingsHelper.GetGeneralUserSettings(key, settingsType, collectionName, collectionId);
                        }
                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> webFaultException)
            {
                // WebFaultException is caught separately but handled like any other exception: its
                // message is logged, and the method still returns whatever settings value was
                // reached.
                DebugLogger.LogError(webFaultException.Message);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(settings);
        }

        /// <summary>
        /// Saves the settings JSON for the module named by the ModuleType header and returns
        /// whether the repository reported success. When the ModuleType header is absent, nothing
        /// is read or written and false is returned. A successful save starts a background task.
        /// For general settings with auto-sync enabled, that task copies project data into
        /// repositories whose configured value changed.
        /// </summary>
        public bool UpdateCollectionSettings(string moduleJson)
        {
            DebugLogger.LogStart("AdminPanelService", "UpdateSetting");
            // Stays false on the path where the ModuleType header is missing.
            bool isCollectionUpdated = false;
            AdminPanelRepository adminPanelRepository = new AdminPanelRepository();
            string moduleType = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["ModuleType"]);
            string collectionId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["CollectionId"]);
            string collectionName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["CollectionName"]);
            if (moduleType != null)
            {
                // Enum.Parse is case-sensitive here. It throws ArgumentException for a name that
                // is not a ModuleType member, and this method does not catch that exception.
                ModuleType type = (ModuleType)Enum.Parse(typeof(ModuleType), moduleType);
                // The current settings are read before the update below so that they still hold
                // the old repository values. Reading them after the save would compare the new
                // settings with themselves and find no changes.
                var collectionSettings = adminPanelRepository.GetCollectionSettingsByName(collectionName, collectionId, false);
                // The incoming JSON is deserialized as GeneralSettings whatever the module type.
                // The result is only used when the type is GeneralSettings.
                var newSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<GeneralSettings>(moduleJson);
                // A missing app setting falls back to "false". Boolean.Parse accepts only true or
                // false, ignoring case and surrounding whitespace, and throws on anything else.
                var autoSyncOnRepoChange = Boolean.Parse(ConfigurationManager.AppSettings["Persistence.GITRepoChange.AutoSync.Enabled"] ?? "false");
                // Stores the raw module JSON under the parsed module type. The boolean result both
                // gates the background task and is returned to the caller.
                isCollectionUpdated = adminPanelRepository.UpdateCollectionSettings(moduleJson, type, collectionName, collectionId);
                // The token, server URI, stakeholder flag and server URI id are copied into locals
                // here, before the task exists. The task body runs on a thread-pool thread where
                // HttpContext.Current is not set, and it uses only these captured values.
                var accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
                var serveUri = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetServerUri"));
                var isTfsUserStakeholder = HttpUtility.UrlDecode((HttpContext.Current.Request.Headers.Get("isTfsUserStakeholder") ?? string.Empty));
                var serverUriId = HttpUtility.UrlDecode((HttpContext.Current.Request.Headers.Get("SetServerUriId") ?? string.Empty));

                if (isCollectionUpdated)
                {
                    // The task is created unstarted and started below. Nothing waits on it, so the
                    // method returns to the caller while any copying may still be running, and the
                    // task's outcome is not reported back.
                    Task task = new Task(() =>
                    {
                        string projectGuid = string.Empty;
                        IList<string> changedProject = null;
                        // The copy runs only when the auto-sync app setting is on and the saved
                        // module is GeneralSettings. Any other module type makes the task do
                        // nothing.
                        if (autoSyncOnRepoChange && type == ModuleType.GeneralSettings)
                        {
                            // With no previous general settings there is nothing to compare
                            // against, so changedProject stays null and no copy happens.
                            if (collectionSettings?.UserSettings?.GeneralSettings != null)
                            {
                                changedProject = CheckForChangeInGITRepoName(
                                    collectionSettings.UserSettings.GeneralSettings as GeneralSettings, newSettings);
                            }

                            // Copies run one project at a time, in the order returned by the
                            // comparison.
                            if (changedProject != null && changedProject.Count > 0 & isCollectionUpdated)
                            {
                                foreach (var project in changedProject)
                                {
                                    // The changed list holds project names. Each name is turned
                                    // into its project GUID, which is passed on as the project URI
                                    // for the persistence server and for the team-folder listing.
                                    // For example, a returned list of ["Alpha"] leads to one
                                    // CopyContentsToNewGitRepo call for Alpha with Alpha's GUID.
                                    projectGuid = SettingsHelper.GetProjectGuid(project, collectionName, collectionId);
                                    CopyContentsToNewGitRepo(project, projectGuid, accessTokenKey, serveUri, isTfsUserStakeholder, collectionId, collectionName, serverUriId);
                                }
                            }
                        }
                    });

                    // Start queues the task on the default scheduler, which runs it on the thread
                    // pool.
                    task.Start();
                }
            }//end of 'if (moduleType != null)'
            DebugLogger.LogEnd("AdminPanelService", "UpdateSetting");
            return isCollectionUpdated;
        }

        #endregion IAdminPanelService Interface Methods

        #region Private Methods

        /// <summary>
        /// Copies one project's data into its new repository. It first copies the project-level
        /// data with an empty team, then makes one copy for each team GUID found in the project's
        /// Mongo source-control folders. It needs an existing session for the token and a non-empty
        /// server URI; otherwise it returns a failed result with a message. Any exception becomes a
        /// failed result that carries it.
        /// </summary>
        private OperationResult CopyContentsToNewGitRepo(string projectName, string projectUri, string accessTokenKey, string serverUri, string isTfsUserStakeholder,
            string collectionId, string collectionName, string serverUriId)
        {
            // Starts as failed, so every early exit reports failure unless a copy call replaces
            // it.
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                var tokenManager = Global.TokenManager;
                DebugLogger.LogDebug("Checking tokenManager.IsSessionExists()");
                // The background task calls this with the token captured from the original
                // request, so a session that no longer exists when the task runs ends the copy
                // with a failed result.
                if (!tokenManager.IsSessionExists(accessTokenKey))
                {
                    operationResult.Message = "Session does not exist.";
                    return operationResult;
                }

                DebugLogger.LogDebug("Checking tokenManager.IsSessionExists() : true");
                var session = tokenManager.GetSession(accessTokenKey);

                // Checked after the session lookup. A failure here is logged at info level and
                // returned, not thrown.
                if (string.IsNullOrEmpty(serverUri) || string.IsNullOrEmpty(accessTokenKey))
                {
                    string message = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey/SetServerUri");
                    DebugLogger.LogInfo(message);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, message);
                }
                else
                {
                    // copying master data
                    operationResult = CopyContentToTfsSourceControlRepository(projectName, projectUri, serverUri, string.Empty, string.Empty, collectionName, collectionId, isTfsUserStakeholder, session, accessTokenKey, serverUriId);

                    // copying team data
                    List<string> teamlist = GetTeamGuidsFromMongoSourceControl(projectUri, session.User.Login);
                    // Each team copy overwrites operationResult, so the returned result reflects
                    // only the last copy made. With no team folders, it is the master-data result.
                    foreach (var team in teamlist)
                    {
                        operationResult = CopyContentToTfsSourceControlRepository(projectName, projectUri, serverUri, team, team, collectionName, collectionId, isTfsUserStakeholder, session, accessTokenKey, serverUriId);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            return operationResult;
        }

        #region Data types copy feature
        /// <summary>
        /// Copy all 4 data types from old to new for respective projname and collection provided
        /// </summary>
        /// <param name="projectName"></param>
        /// <param name="projectUri"></param>
        /// <param name="serveUri"></param>
        /// <param name="collectionName"></param>
        /// <param name="collectionId"></param>
        /// <param name="session"></param>
        /// <param name="accessTokenKey"></param>
        /// <returns></returns>
        private OperationResult CopyContentToTfsSourceControlRepository(string projectName, string projectUri, string serveUri, string teamName, string teamGuid, string collectionName, string collectionId, string isTfsUserStakeholder, WorkSpaceSession session, string accessTokenKey, string serverUriId)
        {
            DebugLogger.LogStart("AdminPanelService", "CopyContentToTfsSourceControlRepository");
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // Builds the settings passed to CopyContentsToSecondaryPersistence. At both call
                // sites teamName and teamGuid are the same value: empty strings for the
                // project-level copy, and a team GUID for each team copy. Dictionary.Add would
                // throw on a repeated key, so every key here must stay distinct.
                IDictionary<string, object> settings = new Dictionary<string, object>();
                settings.Add("SetServerUri", serveUri);
                settings.Add("SetProjectName", projectName);
                settings.Add("ScRootFolder", BALCommon.GetRootFolder(projectName));
                settings.Add("applicationfolder", BALCommon.CONST_WEBACCESS_FOLDER);
                settings.Add("connectedteamfolder", teamName);
                settings.Add("connectedteamguid", teamGuid);
                settings.Add("collectionName", collectionName);
                settings.Add("collectionId", collectionId);
                settings.Add("isTfsUserStakeholder", isTfsUserStakeholder);

                // Credentials come from the session user. The token and session are checked again
                // inside GetPersistenceServer.
                var credentials = BALCommon.GetCredentials(session.User);
                operationResult = GetPersistenceServer(projectName, projectUri, accessTokenKey, serveUri, serverUriId, collectionName, collectionId, isTfsUserStakeholder, teamGuid);

                // On failure, the result from GetPersistenceServer is returned unchanged with its
                // message. On success, the server is expected in Tag.
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    var persvr = (IPersistenceServer)operationResult.Tag;
                    operationResult = persvr.CopyContentsToSecondaryPersistence(settings, credentials, accessTokenKey);
                    // The server obtained for this copy is disposed here and not kept for later
                    // calls.
                    persvr.Dispose();
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogEnd("AdminPanelService", "CopyContentToTfsSourceControlRepository");
            return operationResult;
        }
        #endregion
        #region Fetch TeamGuids from Mongo
        /// <summary>
        /// Get TeamGuids from Mongo
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        private static List<string> GetTeamGuidsFromMongoSourceControl(string projectId, string userName)
        {
            // Lists the subfolders of the project's Mongo source-control root and keeps the names
            // that parse as GUIDs, in the lower-case hyphenated form that Guid.ToString produces.
            // For example, a folder named "ABCDEF00-0000-0000-0000-000000000001" yields
            // "abcdef00-0000-0000-0000-000000000001". The list is created up front and never
            // replaced, so callers always get a list, possibly empty.
            DebugLogger.LogStart("AdminPanelService", "GetTeamGuidsFromMongoSourceControl");
            List<string> teamGuids = new List<string>();
            try
            {

                // new Guid throws FormatException for a project id that is not a GUID and
                // ArgumentNullException for null. The outer catch then logs the error and the
                // empty list is returned.
                Guid projGuid = new Guid(projectId);
                TfsUserInfo userinfo = new TfsUserInfo { AccountName = userName };
                Integration.Mongo.SourceControl.MongoSourceController scontroller = new Integration.Mongo.SourceControl.MongoSourceController(userinfo, projGuid);
                Integration.Mongo.SourceControl.Folder[] subFolders = scontroller.GetSubFolders(null, false, true);
                foreach (Integration.Mongo.SourceControl.Folder subfolder in subFolders)
                {
                    try
                    {
                        // Folders with no name are skipped. A name that is not a GUID makes
                        // Guid.Parse throw, and the empty inner catch skips that folder, so one
                        // bad name does not stop the scan.
                        if (subfolder.Name != null)
                        {
                            var folderName = Guid.Parse(subfolder.Name);
                            teamGuids.Add(folderName.ToString());
                        }
                    }
                    catch (Exception) { }

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("AdminPanelService", "GetTeamGuidsFromMongoSourceControl");
            return teamGuids;
        }
        /// <summary>
        /// Check for the changes in GIT repository name for all the projects
        /// </summary>
        /// <param name="currentSettings"></param>
        /// <param name="newSettings"></param>
        /// <returns></returns>
        private IList<string> CheckForChangeInGITRepoName(GeneralSettings currentSettings, GeneralSettings newSettings)
        {
            // Returns the names of projects whose repository configuration value differs between
            // the stored and the incoming general settings. Both settings objects are expected to
            // have a non-null ProjectRepository. Example: stored [Alpha=repoA, Beta=repoB] and
            // incoming [Alpha=repoA, Beta=repoX, Gamma=repoG] give [Beta, Gamma]. Projects that
            // appear only in the stored list are not reported.
            var currentConfiguration = currentSettings.ProjectRepository.ConfigField;
            var newConfiguration = newSettings.ProjectRepository.ConfigField;

            List<string> changedRepoProjects = new List<string>();

            // An empty or missing incoming list gives an empty result, even if the stored list had
            // entries.
            if (newConfiguration == null || newConfiguration.Count == 0)
                return changedRepoProjects;

            // With no stored entries, every incoming project counts as changed.
            if (currentConfiguration == null || currentConfiguration.Count == 0)
            {
                newConfiguration.ForEach(field => changedRepoProjects.Add(field.Name));
                return changedRepoProjects;
            }

            foreach (var configField in newConfiguration)
            {
                // Projects are matched by exact Name. Find returns the first match, so when stored
                // names repeat, only the first one is compared.
                var currentRepoSettingForProject = currentConfiguration.Find(field => field.Name == configField.Name);

                if (currentRepoSettingForProject == null)
                {
                    changedRepoProjects.Add(configField.Name);
                    continue;
                }

                // A project is reported only when the values differ under the Value type's !=
                // operator. The same name with an equal value is left out.
                if (currentRepoSettingForProject.Value != configField.Value)
                    changedRepoProjects.Add(configField.Name);
            }

            return changedRepoProjects;
        }
        #endregion
        #region Get PersistenceServer
        /// <summary>
        /// Get Persistance Server instance
        /// </summary>
        /// <returns>Returns Persistance Server instance</returns>
        private OperationResult GetPersistenceServer(string projectName, string projectUri, string accessTokenKey, string serveUri, string serverUriId, string collectionName, string collectionId, string isTfsUserStakeholder, string teamGuid = null)
        {
            //Get Persistance Server instance
            var operationResult = OperationResult.SuccessWithNoMessage;
            // Checks that the token is authorized and has a session, builds the persistence
            // settings for the project and optional team, and creates an IPersistenceServer that
            // is returned in the result's Tag. Authorization, session and parameter failures come
            // back as failed results with a message. Exceptions come back as failed results that
            // carry the exception. Nothing is thrown to the caller.
            try
            {
                if (OAuthClient.IsAuthorize(accessTokenKey))
                {
                    var tokenManager = Global.TokenManager;

                    if (tokenManager.IsSessionExists(accessTokenKey))
                    {
                        // The root folder is computed from the project name and then URL-decoded.
                        // An empty result fails the parameter check just below.
                        var scRootFolder = HttpUtility.UrlDecode(BALCommon.GetRootFolder(projectName));

                        if (string.IsNullOrEmpty(serveUri) || string.IsNullOrEmpty(scRootFolder) || string.IsNullOrEmpty(accessTokenKey))
                        {
                            var message = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey/SetServerUri/ScRootFolder");
                            DebugLogger.LogInfo(message);
                            // Missing parameters produce a failed result with this message instead
                            // of an exception.
                            operationResult = new OperationResult(OperationStatusTypes.Failed, message);
                        }
                        else
                        {
                            IDictionary<string, object> settings = new Dictionary<string, object>();
                            settings.Add("SetServerUri", serveUri);
                            settings.Add("SetServerUriId", serverUriId);
                            settings.Add("SetProjectUri", projectUri);
                            settings.Add("ScRootFolder", scRootFolder);
                            settings.Add("SetProjectName", projectName);
                            settings.Add("applicationfolder", BALCommon.CONST_WEBACCESS_FOLDER);
                            // A null teamGuid becomes an empty string for both team keys. This is
                            // the project-level case used by the project-level copy and by the
                            // review methods.
                            settings.Add("connectedteamfolder", teamGuid ?? string.Empty);
                            settings.Add("connectedteamguid", teamGuid ?? string.Empty);
                            settings.Add("collectionName", collectionName);
                            settings.Add("collectionId", collectionId);
                            settings.Add("isTfsUserStakeholder", isTfsUserStakeholder);
                            DebugLogger.LogDebug("Checking session.PersistenceServer is NULL : true");

                            // When load balancing is on, either by configuration state or by the
                            // global flag, the settings are also saved in Redis as JSON for 24
                            // hours. The key is the token followed by " : ProjectSettings", so
                            // token abc gives "abc : ProjectSettings".
                            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.LoadBalanced) || Global.EnableLoadBalancer)
                            {
                                RedisHelper.SaveInCache(accessTokenKey + " : ProjectSettings", Newtonsoft.Json.JsonConvert.SerializeObject(settings),
                                    TimeSpan.FromHours(24));
                            }
                            // The session is read only after IsSessionExists succeeded above, and
                            // its user supplies the credentials for creating the server.
                            var session = tokenManager.GetSession(accessTokenKey);
                            var credentials = BALCommon.GetCredentials(session.User);
                            // Any cached team fields for this team are removed before the server
                            // is created. With a null team GUID the key is "TeamFields | ",
                            // because string concatenation treats null as empty.
                            string cacheKey4 = "TeamFields | " + teamGuid;

                            if (RedisHelper.KeyExist(cacheKey4))
                            {
                                RedisHelper.RemoveFromCache(cacheKey4);
                            }
                            // Only a successful creation puts the created server into the returned
                            // result as its Tag.
                            var result = BALCommon.CreatePersistanceServer(settings, credentials, accessTokenKey, false);
                            if (result.OperationStatus == OperationStatusTypes.Success)
                            {
                                operationResult = new OperationResult(OperationStatusTypes.Success, result.Tag);
                            }
                        }
                    }
                    else
                    {
                        var message = "Session with TokenKey does not exist";
                        DebugLogger.LogInfo(message);
                        operationResult = new OperationResult(OperationStatusTypes.Failed, message);
                    }
                }
                else
                {
                    var message = "Access TokenKey is  not authroized";
                    DebugLogger.LogInfo(message);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, message);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            return operationResult;
        }
        #endregion
        /// <summary>
        /// Get all work item types for a project 
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllWorkItemTypes()
        {
            // Returns the collection-level work item types for the server URI in the SetServerUri
            // header, using the session's server. An unauthorized token throws
            // CustomWebServiceException with AccessDeniedToTFS, and a missing session throws one
            // with TFSSessionNotExist. A session without a user yields an empty list.
            DebugLogger.LogStart("AdminPanelService", "GetAllWorkItemTypes");

            List<string> lstwis = new List<string>();
            string projUrl = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["SetServerUri"]);
            string accessTokenKey = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["tokenkey"]);
            string oAuthAccessToken = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["oauthtoken"]);

            if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                var tokenManager = Global.TokenManager;

                if (tokenManager.IsSessionExists(accessTokenKey))
                {
                    var session = tokenManager.GetSession(accessTokenKey);

                    if (session.User != null)
                    {
                        DebugLogger.LogInfo(string.Format("Session.User.Name:{0}", session.User.Login));

                        // The session's OAuth token is replaced only when both the header token
                        // and the stored token are non-empty and they differ. A session with no
                        // stored token keeps none.
                        if (!string.IsNullOrEmpty(oAuthAccessToken) && !string.IsNullOrEmpty(session.User.OAuthAccessToken) && session.User.OAuthAccessToken != oAuthAccessToken)
                        {
                            session.User.OAuthAccessToken = oAuthAccessToken;
                        }

                        //Get or Create Persistance Server
                        var server = session.Server;

                        // The server is created on first use and stored on the session, so later
                        // calls with the same token reuse it.
                        if (server == null)
                        {
                            var ret = BALCommon.CreateServer(session.ServerUrl, session.User, false);

                            if (ret.OperationStatus != OperationStatusTypes.Success)
                            {
                                // When creation fails without an exception, the helper's message
                                // is appended directly after the fixed text. For example, "Failed
                                // to Create Persistance Server" plus "timeout" reads "Failed to
                                // Create Persistance Servertimeout".
                                if (ret.ExceptionObject == null)
                                {
                                    string message = "Failed to Create Persistance Server";

                                    if (!string.IsNullOrEmpty(ret.Message))
                                    {
                                        message = message + ret.Message;
                                    }
                                    throw new CustomWebServiceException(WAStatusCode.PersistenceServerConnectionFailure, message);
                                }
                                else
                                {
                                    // A captured exception is rethrown as it is. The
                                    // PersistenceServerConnectionFailure error is used only when
                                    // no exception was captured.
                                    throw ret.ExceptionObject;
                                }
                            }
                            // If Tag is not an IServer, the as-cast gives null. The session then
                            // stores null, the list stays empty, and the next call tries creation
                            // again.
                            server = ret.Tag as IServer;
                            session.Server = server;
                        }

                        if (server != null)
                        {
                            // The SetServerUri value and the header OAuth token are passed
                            // straight through. Either may be null when its header is absent.
                            lstwis = server.GetCollectionLevelWorkItemTypes(projUrl, oAuthAccessToken);
                        }
                    }
                }
                else
                {
                    var message = "Session with TokenKey does not exist";
                    DebugLogger.LogInfo(message);
                    throw new CustomWebServiceException(WAStatusCode.TFSSessionNotExist, message);
                }
            }
            else
            {
                string message = "Access TokenKey is  not authroized";
                DebugLogger.LogInfo(message);
                throw new CustomWebServiceException(WAStatusCode.AccessDeniedToTFS, message);
            }
            DebugLogger.LogEnd("AdminPanelService", "GetAllWorkItemTypes");
            return lstwis;
        }

        /// <summary>
        /// Get Work Item Fields for the selected work item types.
        /// </summary>
        /// <returns></returns>
        public List<WorkItemFieldsInfo> GetWorkItemFieldsByWorkItemType()
        {
            // Follows the same token, session and server flow as GetAllWorkItemTypes, but asks the
            // server for the fields of the work item type named in the WorkItemType header.
            DebugLogger.LogStart("AdminPanelService", "GetWorkItemFieldsByWorkItemType");
            List<WorkItemFieldsInfo> lstFieldInfo = new List<WorkItemFieldsInfo>();

            string projUrl = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["SetServerUri"]);
            // A missing WorkItemType header gives null, which is passed unchanged to the server
            // call.
            string workItemType = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["WorkItemType"]);
            string accessTokenKey = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["tokenkey"]);
            string oAuthAccessToken = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["oauthtoken"]);

            if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                var tokenManager = Global.TokenManager;

                if (tokenManager.IsSessionExists(accessTokenKey))
                {
                    var session = tokenManager.GetSession(accessTokenKey);

                    if (session.User != null)
                    {
                        DebugLogger.LogInfo(string.Format("Session.User.Name:{0}", session.User.Login));

                        if (!string.IsNullOrEmpty(oAuthAccessToken) && !string.IsNullOrEmpty(session.User.OAuthAccessToken) && session.User.OAuthAccessToken != oAuthAccessToken)
                        {
                            session.User.OAuthAccessToken = oAuthAccessToken;
                        }

                        //Get or Create Persistance Server
                        var server = session.Server;

                        // session.Server is shared with the other lookup methods, so whichever of
                        // them runs first for a token creates it.
                        if (server == null)
                        {
                            var ret = BALCommon.CreateServer(session.ServerUrl, session.User, false);

                            if (ret.OperationStatus != OperationStatusTypes.Success)
                            {
                                if (ret.ExceptionObject == null)
                                {
                                    string message = "Failed to Create Persistance Server";

                                    if (!string.IsNullOrEmpty(ret.Message))
                                    {
                                        message = message + ret.Message;
                                    }
                                    throw new CustomWebServiceException(WAStatusCode.PersistenceServerConnectionFailure, message);
                                }
                                else
                                {
                                    throw ret.ExceptionObject;
                                }
                            }
                            server = ret.Tag as IServer;
                            session.Server = server;
                        }

                        if (server != null)
                        {
                            lstFieldInfo = server.GetWorkItemFieldsByWorkItemType(workItemType, projUrl, oAuthAccessToken);
                        }
                    }
                }
                else
                {
                    var message = "Session with TokenKey does not exist";
                    DebugLogger.LogInfo(message);
                    throw new CustomWebServiceException(WAStatusCode.TFSSessionNotExist, message);
                }
            }
            else
            {
                string message = "Access TokenKey is  not authroized";
                DebugLogger.LogInfo(message);
                throw new CustomWebServiceException(WAStatusCode.AccessDeniedToTFS, message);
            }
            DebugLogger.LogEnd("AdminPanelService", "GetWorkItemFieldsByWorkItemType");
            return lstFieldInfo;
        }
        /// <summary>
        /// Get all link types for a project 
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllLinkTypes()
        {
            // Follows the same flow as the other lookups and returns collection-level link types.
            // Unlike them, it also checks that the session itself is not null before using its
            // user.
            DebugLogger.LogStart("AdminPanelService", "GetAllLinkTypes");
            List<string> lstLinkTypes = new List<string>();
            string projUrl = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["SetServerUri"]);
            string accessTokenKey = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["tokenkey"]);
            string oAuthAccessToken = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["oauthtoken"]);

            if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                var tokenManager = Global.TokenManager;

                if (tokenManager.IsSessionExists(accessTokenKey))
                {
                    var session = tokenManager.GetSession(accessTokenKey);

                    if (session != null && session.User != null)
                    {
                        DebugLogger.LogInfo(string.Format("Session.User.Name:{0}", session.User.Login));

                        if (!string.IsNullOrEmpty(oAuthAccessToken) && !string.IsNullOrEmpty(session.User.OAuthAccessToken) && session.User.OAuthAccessToken != oAuthAccessToken)
                        {
                            session.User.OAuthAccessToken = oAuthAccessToken;
                        }

                        //Get or Create Persistance Server
                        var server = session.Server;

                        if (server == null)
                        {
                            var ret = BALCommon.CreateServer(session.ServerUrl, session.User, false);

                            if (ret.OperationStatus != OperationStatusTypes.Success)
                            {
                                if (ret.ExceptionObject == null)
                                {
                                    string message = "Failed to Create Persistance Server";

                                    if (!string.IsNullOrEmpty(ret.Message))
                                    {
                                        message = message + ret.Message;
                                    }
                                    throw new CustomWebServiceException(WAStatusCode.PersistenceServerConnectionFailure, message);
                                }
                                else
                                {
                                    throw ret.ExceptionObject;
                                }
                            }
                            server = ret.Tag as IServer;
                            session.Server = server;
                        }

                        if (server != null)
                        {
                            lstLinkTypes = server.GetCollectionLevelLinkTypes(projUrl, oAuthAccessToken);
                        }
                    }
                }
                else
                {
                    var message = "Session with TokenKey does not exist";
                    DebugLogger.LogInfo(message);
                    throw new CustomWebServiceException(WAStatusCode.TFSSessionNotExist, message);
                }
            }
            else
            {
                string message = "Access TokenKey is  not authroized";
                DebugLogger.LogInfo(message);
                throw new CustomWebServiceException(WAStatusCode.AccessDeniedToTFS, message);
            }
            DebugLogger.LogEnd("AdminPanelService", "GetAllLinkTypes");
            return lstLinkTypes;
        }
        #region Data types copy feature
        /// <summary>
        /// Copy all 4 data types from old to new for respective projname and collection provided
        /// </summary>
        /// <returns></returns>
        public bool CopyDataFromPrimaryPersistence()
        {
            // Copies a project's data from primary to secondary persistence, using the project,
            // collection and server values in the request headers, and returns true on success.
            // Every failure inside the try ends as false: this includes the
            // CustomWebServiceException thrown for a missing session or server URI, which is
            // caught and logged here, so callers do not receive those exceptions.
            DebugLogger.LogStart("AdminPanelService", "CopyDataFromPrimaryPersistence");
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                var tokenManager = Global.TokenManager;
                var accessTokenKey = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["tokenkey"]);

                DebugLogger.LogDebug("Checking tokenManager.IsSessionExists()");
                if (!tokenManager.IsSessionExists(accessTokenKey))
                {
                    var message = "Session with TokenKey does not exist";
                    DebugLogger.LogInfo(message);
                    // Thrown here, but caught by this method's own catch, so it ends as a false
                    // return.
                    throw new CustomWebServiceException(WAStatusCode.TFSSessionNotExist, message);
                }

                DebugLogger.LogDebug("Checking tokenManager.IsSessionExists() : true");
                var session = tokenManager.GetSession(accessTokenKey);

                var serveUri = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetServerUri"));
                var TeamGuid = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("connectedteamfolder"));
                var isTfsUserStakeholder = HttpUtility.UrlDecode((HttpContext.Current.Request.Headers.Get("isTfsUserStakeholder") ?? string.Empty));
                // ASP.NET request header lookups ignore case, so "collectionId" here matches the
                // "CollectionId" header read by the settings methods.
                var collectionId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["collectionId"]);
                var collectionName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["collectionName"]);
                var projectName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["SetProjectName"]);
                // The project URI passed on comes from the secondaryProjectGuid header.
                var projectUri = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["secondaryProjectGuid"]);
                var serverUriId = HttpUtility.UrlDecode((HttpContext.Current.Request.Headers.Get("SetServerUriId") ?? string.Empty));

                if (string.IsNullOrEmpty(serveUri) || string.IsNullOrEmpty(accessTokenKey))
                {
                    string message = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey/SetServerUri");
                    DebugLogger.LogInfo(message);
                    throw new CustomWebServiceException(WAStatusCode.PersistenceServerConnectionFailure, message);
                }

                var serviceInstance = new ServerService();

                // This dictionary goes to the copy call, while GetPersistenceServer builds its
                // own. It uses the key SetCollectionName where GetPersistenceServer uses
                // collectionName, and it has no team keys.
                IDictionary<string, object> settings = new Dictionary<string, object>();
                settings.Add("SetServerUri", serveUri);
                settings.Add("SetProjectName", projectName);
                settings.Add("ScRootFolder", BALCommon.GetRootFolder(projectName));
                settings.Add("applicationfolder", BALCommon.CONST_WEBACCESS_FOLDER);
                settings.Add("SetCollectionName", collectionName);
                settings.Add("collectionId", collectionId);
                settings.Add("isTfsUserStakeholder", isTfsUserStakeholder);

                var credentials = BALCommon.GetCredentials(session.User);
                // No team GUID is passed, so the server is created at project level with empty
                // team folder values.
                operationResult = GetPersistenceServer(projectName, projectUri, accessTokenKey, serveUri, serverUriId, collectionName, collectionId, isTfsUserStakeholder);

                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    var persvr = (IPersistenceServer)operationResult.Tag;
                    operationResult = persvr.CopyContentsToSecondaryPersistence(settings, credentials, accessTokenKey);
                    persvr.Dispose();
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogEnd("AdminPanelService", "CopyDataFromPrimaryPersistence");
            return operationResult.OperationStatus == OperationStatusTypes.Success;
        }
        #endregion
        #region Data types copy feature
        /// <summary>
        /// Copy all 4 data types from old to new for respective projname and collection provided
        /// </summary>
        /// <returns></returns>
        public bool CopyDataFromSecondaryPersistence()
        {
            // Mirrors CopyDataFromPrimaryPersistence: it reads the same headers and builds the
            // same settings, but calls CopyContentsToPrimaryPersistence, copying in the opposite
            // direction. It also returns false for every failure caught inside it.
            DebugLogger.LogStart("AdminPanelService", "CopyDataFromSecondaryPersistence");
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                var tokenManager = Global.TokenManager;
                var accessTokenKey = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["tokenkey"]);

                DebugLogger.LogDebug("Checking tokenManager.IsSessionExists()");
                if (!tokenManager.IsSessionExists(accessTokenKey))
                {
                    var message = "Session with TokenKey does not exist";
                    DebugLogger.LogInfo(message);
                    throw new CustomWebServiceException(WAStatusCode.TFSSessionNotExist, message);
                }

                DebugLogger.LogDebug("Checking tokenManager.IsSessionExists() : true");
                var session = tokenManager.GetSession(accessTokenKey);

                var serveUri = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetServerUri"));
                var isTfsUserStakeholder = HttpUtility.UrlDecode((HttpContext.Current.Request.Headers.Get("isTfsUserStakeholder") ?? string.Empty));
                var collectionId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["collectionId"]);
                var collectionName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["collectionName"]);
                var projectName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["SetProjectName"]);
                var projectUri = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["secondaryProjectGuid"]);
                var serverUriId = HttpUtility.UrlDecode((HttpContext.Current.Request.Headers.Get("SetServerUriId") ?? string.Empty));

                if (string.IsNullOrEmpty(serveUri) || string.IsNullOrEmpty(accessTokenKey))
                {
                    string message = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey/SetServerUri");
                    DebugLogger.LogInfo(message);
                    throw new CustomWebServiceException(WAStatusCode.PersistenceServerConnectionFailure, message);
                }

                var serviceInstance = new ServerService();

                Guid guid = Guid.Empty;
                Guid.TryParse(collectionId, out guid);

                Guid guids = Guid.Empty;
                Guid.TryParse(projectUri, out guids);

                IDictionary<string, object> settings = new Dictionary<string, object>();
                settings.Add("SetServerUri", serveUri);
                settings.Add("SetProjectName", projectName);
                settings.Add("ScRootFolder", BALCommon.GetRootFolder(projectName));
                settings.Add("applicationfolder", BALCommon.CONST_WEBACCESS_FOLDER);
                settings.Add("SetCollectionName", collectionName);
                settings.Add("collectionId", collectionId);
                settings.Add("isTfsUserStakeholder", isTfsUserStakeholder);

                var credentials = BALCommon.GetCredentials(session.User);
                IPersistenceServer persvr = null;
                // This works the same way as the primary-to-secondary copy: the server is created
                // at project level, used once and disposed.
                operationResult = GetPersistenceServer(projectName, projectUri, accessTokenKey, serveUri, serverUriId, collectionName, collectionId, isTfsUserStakeholder);

                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    persvr = (IPersistenceServer)operationResult.Tag;
                    operationResult = persvr.CopyContentsToPrimaryPersistence(settings, credentials, accessTokenKey);
                    persvr.Dispose();
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogEnd("AdminPanelService", "CopyDataFromSecondaryPersistence");
            return operationResult.OperationStatus == OperationStatusTypes.Success;
        }
        #endregion

        #region Review Migration Service

        public WAStatusCode MigrateLegacyReviewsToMongo(ProjectInfo projectInfo)
        {
            // Migrates the legacy reviews of one project through a ReviewRepository built on a
            // persistence server, and returns the repository's status code. A missing session, a
            // missing server URI, a failed server creation or an exception each leaves the default
            // InvalidOperationOnReview. projectInfo is dereferenced in the log line before the
            // try, so a null argument throws to the caller.
            DebugLogger.LogStart("AdminPanelService", "MigrateLegacyReviewsToMongo");
            DebugLogger.LogInfo(" **{Review_Migration_Log}** . AdminPanelService called for migrating Project: " + projectInfo.ProjectGuid + " **{Review_Migration_Log}** ");
            WAStatusCode statusCode = WAStatusCode.InvalidOperationOnReview;
            try
            {
                var tokenManager = Global.TokenManager;
                var accessTokenKey = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["tokenkey"]);
                var collectionId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["collectionId"]);
                var collectionName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["collectionName"]);
                var serverUriId = HttpUtility.UrlDecode((HttpContext.Current.Request.Headers.Get("SetServerUriId") ?? string.Empty));
                var isTfsUserStakeholder = HttpUtility.UrlDecode((HttpContext.Current.Request.Headers.Get("isTfsUserStakeholder") ?? string.Empty));

                DebugLogger.LogDebug("Checking tokenManager.IsSessionExists()");
                // A missing session is only logged, and the default status code is returned.
                if (tokenManager.IsSessionExists(accessTokenKey))
                {
                    DebugLogger.LogDebug("Checking tokenManager.IsSessionExists() : true");

                    var serveUri = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetServerUri"));

                    if (string.IsNullOrEmpty(serveUri) || string.IsNullOrEmpty(accessTokenKey))
                    {
                        var message = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey/SetServerUri");
                        DebugLogger.LogInfo(message);
                    }
                    else
                    {

                        // An empty team GUID is passed, which gives project-level settings. The
                        // project name and GUID come from projectInfo, not from headers.
                        OperationResult operationResult = GetPersistenceServer(projectInfo.ProjectName, projectInfo.ProjectGuid, accessTokenKey, serveUri,
                                                                    serverUriId, collectionName, collectionId, isTfsUserStakeholder, string.Empty);
                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            var persvr = (IPersistenceServer)operationResult.Tag;
                            ReviewRepository reviewObj = new ReviewRepository(persvr, accessTokenKey);
                            // .Result blocks the request thread until the migration finishes. An
                            // exception from the task arrives wrapped in an AggregateException and
                            // is logged by the catch below.
                            statusCode = reviewObj.MigrateAllLegacyReviewsOfProject(projectInfo).Result;
                            DebugLogger.LogInfo(" **{Review_Migration_Log}** Review Migration StatusCode: " + statusCode.ToString() + " **{Review_Migration_Log}** ");
                        }
                        else
                        {
                            DebugLogger.LogInfo(" **{Review_Migration_Log}** Unable to get persistenceserver. **{Review_Migration_Log}** ");
                        }
                    }
                }
                else
                {
                    var message = "Session with TokenKey does not exist";
                    DebugLogger.LogInfo(message);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            // The completion line is logged on every path that reaches here, whether or not the
            // migration succeeded.
            DebugLogger.LogInfo(" **{Review_Migration_Log}** . Completed migration for Project: " + projectInfo.ProjectGuid + " **{Review_Migration_Log}** ");
            DebugLogger.LogEnd("AdminPanelService", "MigrateLegacyReviewsToMongo");
            return statusCode;
        }
        /// <summary>
        /// Zip File Generation for review excel report
        /// </summary>
        /// <param name="projectInfo"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="tzOffset"></param>
        /// <returns></returns>
        public WAStatusCode GenerateReviewReportsZip(ProjectInfo projectInfo, DateTime fromDate, DateTime toDate, float tzOffset = 0.0F)
        {
            
            // Asks ReviewRepository.GenerateReviewReportsZip to produce reports for the project
            // and date range, and returns its status code. As in the migration method, a missing
            // session, a missing server URI, a failed server creation or an exception leaves the
            // default ErrorOccurredWhileGeneratingAuditReports. projectInfo is not used before the
            // try here.
            DebugLogger.LogStart("AdminPanelService", "GenerateReviewReportsZip");
            WAStatusCode statusCode = WAStatusCode.ErrorOccurredWhileGeneratingAuditReports;
            try
            {
                var tokenManager = Global.TokenManager;
                var accessTokenKey = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["tokenkey"]);
                var collectionId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["collectionId"]);
                var collectionName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["collectionName"]);
                var serverUriId = HttpUtility.UrlDecode((HttpContext.Current.Request.Headers.Get("SetServerUriId") ?? string.Empty));
                var isTfsUserStakeholder = HttpUtility.UrlDecode((HttpContext.Current.Request.Headers.Get("isTfsUserStakeholder") ?? string.Empty));

                DebugLogger.LogDebug("Checking tokenManager.IsSessionExists()");
                // A missing session is only logged, and the default status code is returned.
                if (tokenManager.IsSessionExists(accessTokenKey))
                {
                    DebugLogger.LogDebug("Checking tokenManager.IsSessionExists() : true");

                    var serveUri = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetServerUri"));

                    if (string.IsNullOrEmpty(serveUri) || string.IsNullOrEmpty(accessTokenKey))
                    {
                        var message = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey/SetServerUri");
                        DebugLogger.LogInfo(message);
                    }
                    else
                    {

                        // The server is created at project level with an empty team GUID, using
                        // the name and GUID from projectInfo.
                        OperationResult operationResult = GetPersistenceServer(projectInfo.ProjectName, projectInfo.ProjectGuid, accessTokenKey, serveUri,
                                                                    serverUriId, collectionName, collectionId, isTfsUserStakeholder, string.Empty);
                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            var persvr = (IPersistenceServer)operationResult.Tag;
                            ReviewRepository reviewObj = new ReviewRepository(persvr, accessTokenKey);
                            // The dates and the time-zone offset, which defaults to 0, are passed
                            // through unchanged.
                            statusCode = reviewObj.GenerateReviewReportsZip(projectInfo, fromDate, toDate, tzOffset);
                            DebugLogger.LogInfo(" **{Audit_Report_Log}** Audit reports generation statusCode: " + statusCode.ToString() + " **{Audit_Report_Log}** ");
                        }
                        else
                        {
                            DebugLogger.LogInfo(" **{Audit_Report_Log}** Unable to get persistenceserver. **{Audit_Report_Log}** ");
                        }
                    }
                }
                else
                {
                    var message = "Session with TokenKey does not exist";
                    DebugLogger.LogInfo(message);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("AdminPanelService", "GenerateReviewReportsZip");
            return statusCode;
        }


        #endregion

        public string GetMrUsersAccount()
        {
            // Returns the account entries that the repository reads for the UserInfo header,
            // serialized as JSON. On any exception it logs and returns a C# null instead of a JSON
            // string. The UserInfo header is passed as received, without the URL-decoding applied
            // to the other headers.
            List<ConfigField> accounts = new List<ConfigField>();
            try
            {
                AdminPanelRepository adminPanelRepository = new AdminPanelRepository();
                var userInfo = HttpContext.Current.Request.Headers["UserInfo"];
                accounts = adminPanelRepository.GetMrUsersAccountFromMongo(userInfo);

                // The return sits inside the try, so the null return below is reached only after
                // an exception.
                return Newtonsoft.Json.JsonConvert.SerializeObject(accounts);

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return null;
        }

        public DateTimePattern GetDateTimePatterns()
        {
            // Returns the date-time pattern data from the repository, or null if reading it
            // throws.
            DebugLogger.LogStart("AdminPanelService", "GetDateTimePatterns");
            DateTimePattern dateTimeObject = null;
            try
            {
                AdminPanelRepository adminPanelRepository = new AdminPanelRepository();
                dateTimeObject = adminPanelRepository.GetDateTimePatternsData();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("AdminPanelService", "GetDateTimePatterns");
            return dateTimeObject;
        }

        public AuditTrail FetchAuditTrail(float timeZoneOffset)
        {
            // Returns the audit trail for the collection named in the headers, passing the
            // time-zone offset through to the repository. There is no exception handling, so
            // repository errors reach the caller.
            var collectionId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["collectionId"]);
            var collectionName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["collectionName"]);

            AdminPanelRepository adminPanelRepository = new AdminPanelRepository();
            return adminPanelRepository.FetchAuditTrail(collectionId, collectionName, timeZoneOffset);
        }

        public bool UpdateAuditTrail(string collectionId, List<AuditTrailInfo> auditTrailInfos)
        {
            // Writes the audit entries for the collection id given as an argument, not read from
            // headers, and returns the repository's result. Exceptions reach the caller.
            AdminPanelRepository adminPanelRepository = new AdminPanelRepository();
            return adminPanelRepository.UpdateAuditTrail(collectionId, auditTrailInfos);
        }

        #endregion Private Methods

    }
}
