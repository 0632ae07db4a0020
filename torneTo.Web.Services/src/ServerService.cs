/*
 * Exposes service operations that return project folders, projects, teams, a team room URL, a
 * server instance id and work-item-compatible projects for a caller identified by a tokenkey
 * request header. Most operations follow one path: read and check headers, ask OAuthClient whether
 * the token is authorized, fetch that token's WorkSpaceSession from Global.TokenManager, then use
 * the session's IServer. If the session has no server yet, one is created with
 * BALCommon.CreateServer and stored back on the session, so later calls with the same token reuse
 * it. Server results are copied into the service's own collection types before return, and
 * failures surface as CustomWebServiceException carrying a WAStatusCode or as the exception
 * reported by server creation. GetTeams can also run without a token by building a one-off server
 * from credential headers, and GetTeamRoomUrl skips the token checks.
 */
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using torneTo.Web.Services.OAuth;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Web;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Exceptions thrown by the operations below, including CustomWebServiceException with its
    /// WAStatusCode, are handed to the ErrorHandler type named here rather than being checked
    /// against declared fault contracts.
    /// </summary>
    [ErrorBehavior(EnforceFaultContract = false, ErrorHandlerType = typeof(ErrorHandler))]
    public class ServerService : IServerService
    {
        #region GetProjectCollection
        /// <summary>
        /// Returns the session server's project folders, reduced to name and collection guid. The
        /// tokenkey header is checked in a fixed order: empty gives
        /// BadRequest_MissingRequiredParameters, unauthorized gives Fail_Unauthroized, and
        /// authorized but without a session gives Fail_SessionExpired.
        /// </summary>
        public ProjectFolderCollection GetProjectCollection()
        {
            DebugLogger.LogStart("ServerService", "GetProjectCollection");
            // Start ticks are kept so the elapsed time can be logged just before returning; no
            // time is logged when the method throws.
            long requestStartTime = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            // The header is read from the WCF message properties here, whereas GetProjects reads
            // the same header through HttpContext.Current.
            var httpRequest = OperationContext.Current.IncomingMessageProperties["httpRequest"] as HttpRequestMessageProperty;
            var accessTokenKey = httpRequest.Headers["tokenkey"];
            string errorMessage;

            // A missing header and an empty header are treated alike, and both stop the call
            // before any authorization work.
            if (string.IsNullOrEmpty(accessTokenKey))
            {
                errorMessage = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey");
                DebugLogger.LogInfo(errorMessage);
                throw new CustomWebServiceException(WAStatusCode.BadRequest_MissingRequiredParameters, errorMessage);
            }
            DebugLogger.LogInfo("accessTokenKey is " + accessTokenKey);
            ProjectFolderCollection pfCollection = null;

            // Authorization is checked before the session lookup, so a token that is unknown to
            // OAuthClient is reported as unauthorized even if a session exists for it.
            if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                bool sessionExists = tokenManager.IsSessionExists(accessTokenKey);
                if (sessionExists)
                {
                    WorkSpaceSession session = tokenManager.GetSession(accessTokenKey);
                    DebugLogger.LogInfo(string.Format("Token Key:{0} , Session.User.Name:{1}", accessTokenKey, session.User.Login));

                    IServer server = session.Server;
                    // Lazy creation: the first call for a session builds the server and every
                    // later call with the same token takes the cached one from the session.
                    if (server == null)
                    {
                        var serverCreationResult = BALCommon.CreateServer(session.ServerUrl, session.User, false);
                        // On failure, a result with no exception object becomes Fail_PSNotFound,
                        // with the result's message appended directly to the fixed text when one
                        // is present; otherwise the stored exception is thrown as is.
                        if (serverCreationResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            if (serverCreationResult.ExceptionObject == null)
                            {
                                errorMessage = "Failed to Create Persistance Server";
                                if (!String.IsNullOrEmpty(serverCreationResult.Message))
                                {
                                    errorMessage += serverCreationResult.Message;
                                }
                                throw new CustomWebServiceException(WAStatusCode.Fail_PSNotFound, errorMessage);
                            }
                            throw serverCreationResult.ExceptionObject;
                        }
                        server = serverCreationResult.Tag as IServer;
                        // Storing the server on the session is what lets the next request with
                        // this token skip CreateServer.
                        session.Server = server;
                    }
                    var projectFolders = server.GetProjectFolders();
                    pfCollection = new ProjectFolderCollection();
                    // Only Name and CollectionGuid are copied; an empty folder list gives an
                    // empty, non-null collection.
                    pfCollection.AddRange(projectFolders.Select(projectfolder => new ProjectFolder
                    {
                        Name = projectfolder.Name,
                        CollectionGuid = projectfolder.CollectionGuid
                    }));
                }
                else
                {
                    errorMessage = string.Format("Session with TokenKey{0} does not exist", accessTokenKey);
                    DebugLogger.LogInfo(errorMessage);
                    throw new CustomWebServiceException(WAStatusCode.Fail_SessionExpired, errorMessage);
                }
            }
            else
            {
                errorMessage = string.Format("Access TokenKey:{0} is  not authroized", accessTokenKey);
                DebugLogger.LogInfo(errorMessage);
                throw new CustomWebServiceException(WAStatusCode.Fail_Unauthroized, errorMessage);
            }
            // The tick difference is wrapped in a DateTime so its Second property gives the
            // seconds part, e.g. 25,000,000 ticks (2.5 s) logs 2.
            requestStartTime = DateTime.Now.Ticks - requestStartTime;
            DebugLogger.LogInfo("Time take to get project collection is " + new DateTime(requestStartTime).Second + "secs.");
            DebugLogger.LogEnd("ServerService", "GetProjectCollection");
            return pfCollection;
        }
        #endregion

        #region GetProjects
        /// <summary>
        /// Returns the projects of the collection named by guid, optionally limited to Git projects
        /// and optionally using source control credentials stored in settings. Both tokenkey and
        /// guid are required, and guid has to parse as a Guid before any authorization is
        /// attempted.
        /// </summary>
        public ProjectCollection GetProjects(string guid, bool onlyGit, bool getCredentialsFromSettings)
        {
            DebugLogger.LogStart("ServerService", "GetProjects");
            BALCommon.LogRequestInfo();
            long requestStartTime = DateTime.Now.Ticks;
            string errorMessage;
            NetworkCredential credentials = null;
            // Headers are read through HttpContext.Current here rather than the WCF message
            // properties.
            var accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];

            // The collection name is URL-decoded, e.g. "My%20Coll" becomes "My Coll"; it is not
            // required and is passed to the server as received after decoding.
            var collName = HttpContext.Current.Request.Headers["SetCollectionName"];
            collName = HttpUtility.UrlDecode(collName);
            if (string.IsNullOrEmpty(accessTokenKey) || string.IsNullOrEmpty(guid))
            {
                errorMessage = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey/guid");
                DebugLogger.LogInfo(errorMessage);
                throw new CustomWebServiceException(WAStatusCode.BadRequest_MissingRequiredParameters, errorMessage);
            }

            Guid collId;
            // A value such as "not-a-guid" fails here with Fail_InvalidArgument; the parsed collId
            // is what the server call receives.
            if (!Guid.TryParse(guid, out collId))
            {
                errorMessage = string.Format("Failed to convert {0} to {1}", guid, typeof(Guid));
                DebugLogger.LogInfo(errorMessage);
                throw new CustomWebServiceException(WAStatusCode.Fail_InvalidArgument, errorMessage);
            }

            ProjectCollection projectsList = null;
            IProjectCollection projects;
            if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                bool sessionExists = tokenManager.IsSessionExists(accessTokenKey);
                if (sessionExists)
                {
                    WorkSpaceSession session = tokenManager.GetSession(accessTokenKey);
                    DebugLogger.LogInfo(string.Format("Token Key:{0} , Session.User.Name:{1}", accessTokenKey, session.User.Login));
                    DebugLogger.LogInfo(string.Format("Token Key:{0} , Session.User.OAuthAccessToken set:{1}", accessTokenKey, !string.IsNullOrEmpty(session.User.OAuthAccessToken)));

                    IServer server = session.Server;
                    if (server == null)
                    {
                        var serverCreationResult = BALCommon.CreateServer(session.ServerUrl, session.User, false);
                        if (serverCreationResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            if (serverCreationResult.ExceptionObject == null)
                            {
                                errorMessage = "Failed to Create Persistance Server";
                                if (!String.IsNullOrEmpty(serverCreationResult.Message))
                                {
                                    errorMessage += serverCreationResult.Message;
                                }
                                throw new CustomWebServiceException(WAStatusCode.Fail_PSNotFound, errorMessage);
                            }
                            throw serverCreationResult.ExceptionObject;
                        }
                        server = serverCreationResult.Tag as IServer;
                        session.Server = server;
                    }

                    // When settings are not requested, credentials stays null and is passed to the
                    // server that way.
                    if (getCredentialsFromSettings)
                    {
                        AdminPanelRepository repo = new AdminPanelRepository();

                        // The stored credentials are looked up by the raw guid string, not by the
                        // parsed collId.
                        credentials = repo.GetSourceControlCredentials(guid);
                        // Missing stored credentials raise a WebFaultException with HTTP 500 whose
                        // ExceptionDetails.Status is Fail_IncorrectCredentials, instead of a
                        // CustomWebServiceException.
                        if (credentials == null)
                            throw new WebFaultException<ExceptionDetails>(new ExceptionDetails() { Status = ((int)WAStatusCode.Fail_IncorrectCredentials) }, System.Net.HttpStatusCode.InternalServerError);

                    }

                    // The two configuration-state flags are combined into one mask and handed to
                    // HasConfigurationState; its answer is passed on to the server's project
                    // query.
                    bool isConfigurationStateSet = CommonUtility.HasConfigurationState(ConfigurationStateFields.HasGetProjectHierarchyCalled | ConfigurationStateFields.HasDCACommitCalled);
                    projects = server.GetProjects(collId, collName, isConfigurationStateSet, onlyGit, credentials);
                    projectsList = new ProjectCollection();
                    foreach (var project in projects)
                    {

                        // Each server project is copied field by field; the process template value
                        // is read from ProecessTemplate and stored as ProcessTemplateName.
                        projectsList.Add(new Project
                        {
                            Name = project.Name,
                            Id = project.ID,
                            ProjectUri = project.ProjectUri,
                            ProcessTemplateName = project.ProecessTemplate,
                            isGit = project.isGit,
                            ProjectId = project.ProjectId
                        });
                    }
                }
                else
                {
                    errorMessage = string.Format("Session with TokenKey{0} does not exist", accessTokenKey);
                    DebugLogger.LogInfo(errorMessage);
                    throw new CustomWebServiceException(WAStatusCode.Fail_SessionExpired, errorMessage);
                }

            }
            else
            {
                errorMessage = string.Format("Access TokenKey:{0} is  not authroized", accessTokenKey);
                DebugLogger.LogInfo(errorMessage);
                throw new CustomWebServiceException(WAStatusCode.Fail_Unauthroized, errorMessage);
            }
            requestStartTime = DateTime.Now.Ticks - requestStartTime;
            DebugLogger.LogInfo("Time take to get all project is " + new DateTime(requestStartTime).Second + "secs.");
            DebugLogger.LogEnd("ServerService", "GetProjects");
            return projectsList;
        }
        #endregion

        #region GetTeams
        /// <summary>
        /// Returns the teams of one project in a collection. Unlike the other token-based methods,
        /// tokenkey is optional: with it, the session's cached server is used; without it, a
        /// temporary server is built from credential headers. Only guid is required, and it has to
        /// parse as a Guid. Each exit path here logs the method end before throwing.
        /// </summary>
        public TfsTeamCollection GetTeams(string guid, string projectUri, string projectName)
        {
            DebugLogger.LogStart("ServerService", "GetTeams");
            BALCommon.LogRequestInfo();
            long requestStartTime = DateTime.Now.Ticks;
            var httpRequest = OperationContext.Current.IncomingMessageProperties["httpRequest"] as HttpRequestMessageProperty;
            string errorMessage;
            var accessTokenKey = httpRequest.Headers["tokenkey"];
            var collectionName = HttpUtility.UrlDecode(httpRequest.Headers["SetCollectionName"]);
            // bool.Parse accepts only "true" or "false" in any letter case; a missing header
            // defaults to "false", and any other value throws a FormatException before validation
            // starts.
            bool useWithOutCredentialsForTeams = bool.Parse(HttpContext.Current.Request.Headers.Get("useWithOutCredentialsForTeams") ?? "false");

            // No token check is done here, because an empty token selects the credential-header
            // path further down.
            if (string.IsNullOrEmpty(guid))
            {
                errorMessage = string.Format("Required Parameter(s) {0} is/are NULL", "guid");
                DebugLogger.LogInfo(errorMessage);
                DebugLogger.LogEnd("ServerService", "GetTeams");
                throw new CustomWebServiceException(WAStatusCode.BadRequest_MissingRequiredParameters, errorMessage);
            }

            Guid collId;
            if (!Guid.TryParse(guid, out collId))
            {
                errorMessage = string.Format("Failed to convert {0} to {1}", guid, typeof(Guid));
                DebugLogger.LogInfo(errorMessage);
                DebugLogger.LogEnd("ServerService", "GetTeams");
                throw new CustomWebServiceException(WAStatusCode.Fail_InvalidArgument, errorMessage);
            }

            TfsTeamCollection teamsCollection = null;

            // No-token path: the server is built from the id, pwd, SetServerUri, domain and
            // oauthtoken headers, with every header but oauthtoken URL-decoded first.
            if (string.IsNullOrEmpty(accessTokenKey))
            {
                var key = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["id"]);
                var decryptedKey = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["pwd"]);
                var url = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["SetServerUri"]);
                var domain = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["domain"]);
                var oAuthAccessToken = WebOperationContext.Current.IncomingRequest.Headers["oauthtoken"];
                // The pwd header is decrypted only when it has a value; an empty or missing value
                // goes into Password unchanged.
                if (!string.IsNullOrEmpty(decryptedKey))
                {
                    decryptedKey = CommonUtility.DecryptString(decryptedKey, "YOUR_PASSPHRASE", "YOUR_SALT", "MD5", 3, "YOUR_INIT_VECTOR", 256);
                }

                var userDetails = new User
                {
                    Login = key,
                    Password = decryptedKey,
                    Domain = domain,
                    OAuthAccessToken = oAuthAccessToken
                };
                // This server is not stored anywhere, so each no-token request creates a new one.
                // If creation fails or Tag is not an IServer, no exception is raised and the
                // method returns null.
                var result = BALCommon.CreateServer(url, userDetails, useWithOutCredentialsForTeams);
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    var resultServer = result.Tag as IServer;
                    if (resultServer != null)
                    {
                        // The projectUri argument is URL-decoded before use, and the header flag
                        // is passed through on this path.
                        teamsCollection = resultServer.GetTeamCollection(collId, collectionName, WebUtility.UrlDecode(projectUri), projectName, useWithOutCredentialsForTeams);
                    }
                }
            }
            else if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                bool sessionExists = tokenManager.IsSessionExists(accessTokenKey);
                if (sessionExists)
                {
                    WorkSpaceSession session = tokenManager.GetSession(accessTokenKey);
                    DebugLogger.LogInfo(string.Format("Token Key:{0} , Session.User.Name:{1}", accessTokenKey, session.User.Login));

                    IServer server = session.Server;
                    if (server == null)
                    {
                        var serverCreationResult = BALCommon.CreateServer(session.ServerUrl, session.User, false);
                        if (serverCreationResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            if (serverCreationResult.ExceptionObject == null)
                            {
                                errorMessage = "Failed to Create Persistance Server";
                                if (!String.IsNullOrEmpty(serverCreationResult.Message))
                                {
                                    errorMessage += serverCreationResult.Message;
                                }
                                // LogEnd is written before each throw so that the start and end
                                // log entries stay paired on failure paths.
                                DebugLogger.LogEnd("ServerService", "GetTeams");
                                throw new CustomWebServiceException(WAStatusCode.Fail_PSNotFound, errorMessage);
                            }
                            DebugLogger.LogEnd("ServerService", "GetTeams");
                            throw serverCreationResult.ExceptionObject;
                        }
                        server = serverCreationResult.Tag as IServer;
                        session.Server = server;
                    }
                    // The token path always passes false for the without-credentials flag,
                    // whatever the header said.
                    teamsCollection = server.GetTeamCollection(collId, collectionName, WebUtility.UrlDecode(projectUri), projectName, false);
                }
                else
                {
                    errorMessage = string.Format("Session with TokenKey{0} does not exist", accessTokenKey);
                    DebugLogger.LogInfo(errorMessage);
                    DebugLogger.LogEnd("ServerService", "GetTeams");
                    throw new CustomWebServiceException(WAStatusCode.Fail_SessionExpired, errorMessage);
                }
            }
            else
            {
                errorMessage = string.Format("Access TokenKey:{0} is  not authroized", accessTokenKey);
                DebugLogger.LogInfo(errorMessage);
                DebugLogger.LogEnd("ServerService", "GetTeams");
                throw new CustomWebServiceException(WAStatusCode.Fail_Unauthroized, errorMessage);
            }
            requestStartTime = DateTime.Now.Ticks - requestStartTime;
            // Both the minute and second parts are logged, e.g. 750,000,000 ticks (75 s) logs
            // "1mins and 15secs.".
            DebugLogger.LogInfo("Time take to get all project is " + new DateTime(requestStartTime).Minute + "mins and " + new DateTime(requestStartTime).Second + "secs.");
            DebugLogger.LogEnd("ServerService", "GetTeams");
            return teamsCollection;
        }
        #endregion

        #region GetTeamsForTfs2018WithoutLoginPopup
        /// <summary>
        /// Returns a project's teams from the session's persistence server instead of its IServer,
        /// so no server is created here. tokenkey and guid are both required, guid has to parse as
        /// a Guid, and the same authorization and session errors apply as elsewhere.
        /// </summary>
        public TfsTeamCollection GetTeamsForTfs2018WithoutLoginPopup(string guid, string projectUri, string projectName)
        {
            DebugLogger.LogStart("ServerService", "GetTeamsForTfs2018WithoutLoginPopup");
            BALCommon.LogRequestInfo();
            long requestStartTime = DateTime.Now.Ticks;
            var httpRequest = OperationContext.Current.IncomingMessageProperties["httpRequest"] as HttpRequestMessageProperty;
            string errorMessage;
            var accessTokenKey = httpRequest.Headers["tokenkey"];
            if (string.IsNullOrEmpty(accessTokenKey) || string.IsNullOrEmpty(guid))
            {
                errorMessage = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey/guid");
                DebugLogger.LogInfo(errorMessage);
                DebugLogger.LogEnd("ServerService", "GetTeamsForTfs2018WithoutLoginPopup");
                throw new CustomWebServiceException(WAStatusCode.BadRequest_MissingRequiredParameters, errorMessage);
            }

            Guid collId;
            if (!Guid.TryParse(guid, out collId))
            {
                errorMessage = string.Format("Failed to convert {0} to {1}", guid, typeof(Guid));
                DebugLogger.LogInfo(errorMessage);
                DebugLogger.LogEnd("ServerService", "GetTeamsForTfs2018WithoutLoginPopup");
                throw new CustomWebServiceException(WAStatusCode.Fail_InvalidArgument, errorMessage);
            }

            TfsTeamCollection teamsCollection = null;

            if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                bool sessionExists = tokenManager.IsSessionExists(accessTokenKey);
                if (sessionExists)
                {
                    WorkSpaceSession session = tokenManager.GetSession(accessTokenKey);
                    DebugLogger.LogInfo(string.Format("Token Key:{0} , Session.User.Name:{1}", accessTokenKey, session.User.Login));

                    // The session's PersistenceServer is used as it stands, with no lazy creation
                    // or null check.
                    IPersistenceServer persistenceServer = session.PersistenceServer;
                    // No collection name is passed on this path, only the parsed collection id,
                    // the decoded project URI and the project name.
                    teamsCollection = persistenceServer.GetTeamCollection(collId, WebUtility.UrlDecode(projectUri), projectName);
                }
                else
                {
                    errorMessage = string.Format("Session with TokenKey{0} does not exist", accessTokenKey);
                    DebugLogger.LogInfo(errorMessage);
                    DebugLogger.LogEnd("ServerService", "GetTeamsForTfs2018WithoutLoginPopup");
                    throw new CustomWebServiceException(WAStatusCode.Fail_SessionExpired, errorMessage);
                }

            }
            else
            {
                errorMessage = string.Format("Access TokenKey:{0} is  not authroized", accessTokenKey);
                DebugLogger.LogInfo(errorMessage);
                DebugLogger.LogEnd("ServerService", "GetTeamsForTfs2018WithoutLoginPopup");
                throw new CustomWebServiceException(WAStatusCode.Fail_Unauthroized, errorMessage);
            }
            requestStartTime = DateTime.Now.Ticks - requestStartTime;
            DebugLogger.LogInfo("Time take to get all teams is " + new DateTime(requestStartTime).Minute + "mins and " + new DateTime(requestStartTime).Second + "secs.");
            DebugLogger.LogEnd("ServerService", "GetTeamsForTfs2018WithoutLoginPopup");
            return teamsCollection;
        }
        #endregion

        #region GetTeamRoomUrl()
        /// <summary>
        /// Returns the team room URL from a persistence server obtained without session or
        /// credentials. No token validation is done; if no persistence server is returned, the
        /// method logs the fact and returns an empty string rather than null.
        /// </summary>
        public string GetTeamRoomUrl()
        {
            DebugLogger.LogStart("ServerService", "GetTeamRoomUrl");
            long requestStartTime = DateTime.Now.Ticks;
            string teamUrl = string.Empty;
            String accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            BALCommon.LogRequestInfo();
            // All three arguments are null, so the persistence server lookup does not depend on
            // the caller's session.
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                // The raw tokenkey header is forwarded, and it may be null when the header is
                // missing.
                teamUrl = persistenceServer.GetTeamRoomUrl(accessTokenKey);
            }
            requestStartTime = DateTime.Now.Ticks - requestStartTime;
            DebugLogger.LogInfo("Time take to get Team Room Url is " + new DateTime(requestStartTime).Second + "secs.");
            DebugLogger.LogEnd("ServerService", "GetTeamRoomUrl");
            return teamUrl;
        }
        #endregion // GetTeamRoomUrl()

        #region GetTfsServerInstanceId
        /// <summary>
        /// Returns the server instance id for the URL in the SetServerUri header, using the
        /// session's server. All exceptions are logged and rethrown. When the token is not
        /// authorized, no exception is raised and the method returns null.
        /// </summary>
        public string GetTfsServerInstanceId()
        {
            DebugLogger.LogStart("ServerService", "GetTfsServerInstanceId");
            string instanceId = null;
            try
            {
                // The URL is decoded here but only used at the final server call; it is not
                // checked for presence.
                var url = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["SetServerUri"]);
                var accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
                string errorMessage;
                if (string.IsNullOrEmpty(accessTokenKey))
                {
                    errorMessage = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey");
                    DebugLogger.LogInfo(errorMessage);
                    throw new CustomWebServiceException(WAStatusCode.BadRequest_MissingRequiredParameters, errorMessage);
                }
                DebugLogger.LogInfo("accessTokenKey is " + accessTokenKey);
                // There is no branch for an unauthorized token, so that case falls through with
                // instanceId still null.
                if (OAuthClient.IsAuthorize(accessTokenKey))
                {
                    OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                    bool sessionExists = tokenManager.IsSessionExists(accessTokenKey);
                    if (sessionExists)
                    {
                        WorkSpaceSession session = tokenManager.GetSession(accessTokenKey);
                        DebugLogger.LogInfo(string.Format("Token Key:{0} , Session.User.Name:{1}", accessTokenKey, session.User.Login));
                        var server = session.Server;
                        if (server == null)
                        {
                            var serverCreationResult = BALCommon.CreateServer(session.ServerUrl, session.User, false);
                            if (serverCreationResult.OperationStatus != OperationStatusTypes.Success)
                            {
                                if (serverCreationResult.ExceptionObject == null)
                                {
                                    errorMessage = "Failed to Create Persistance Server";
                                    if (!String.IsNullOrEmpty(serverCreationResult.Message))
                                    {
                                        errorMessage += serverCreationResult.Message;
                                    }

                                    throw new CustomWebServiceException(WAStatusCode.Fail_PSNotFound, errorMessage);
                                }
                                throw serverCreationResult.ExceptionObject;
                            }
                            server = serverCreationResult.Tag as IServer;
                            session.Server = server;
                        }
                        // This guard covers a creation result whose Tag is not an IServer, which
                        // would otherwise leave server null.
                        if (server != null)
                        {
                            instanceId = server.GetTfsServerInstanceId(url);
                        }
                    }
                    else
                    {
                        errorMessage = string.Format("Session with TokenKey{0} does not exist", accessTokenKey);
                        DebugLogger.LogInfo(errorMessage);
                        throw new CustomWebServiceException(WAStatusCode.Fail_SessionExpired, errorMessage);
                    }
                }

            }
            catch (Exception ex)
            {
                // Every failure, including the CustomWebServiceException values thrown above, is
                // logged with its end marker; then "throw;" rethrows it with the original stack
                // trace kept.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("ServerService", "GetTfsServerInstanceId");
                throw;
            }
            DebugLogger.LogEnd("ServerService", "GetTfsServerInstanceId");
            return instanceId;
        }
        #endregion

        /// <summary>
        /// Returns projects from the SetServerUri server that are compatible by work item types
        /// with the named project, using the session's server. A session without a User returns
        /// null instead of throwing.
        /// </summary>
        public ProjectCollection GetCompatibleProjectsByWorkItemTypes(string projectName)
        {
            DebugLogger.LogStart("ServerService", "GetCompatibleProjectsByWorkItemTypes");
            List<IProject> workItemDataProjects = new List<IProject>();
            var url = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["SetServerUri"]);

            string errorMessage;
            // Unlike the other methods, tokenkey is URL-decoded and never checked for emptiness;
            // an empty token goes straight to IsAuthorize.
            var accessTokenKey = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["tokenkey"]);
            var OAuthAccessToken = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["oauthtoken"]);

            ProjectCollection projectsList = null;
            if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                bool sessionExists = tokenManager.IsSessionExists(accessTokenKey);
                IProjectCollection projects;
                if (sessionExists)
                {
                    WorkSpaceSession session = tokenManager.GetSession(accessTokenKey);
                    // When the session has no User, nothing is logged or fetched and the method
                    // falls through to return null.
                    if (session.User != null)
                    {
                        DebugLogger.LogInfo(string.Format("Token Key:{0} , Session.User.Name:{1}", accessTokenKey, session.User.Login));

                        // The session's stored token is replaced only when both values are
                        // non-empty and differ, e.g. stored "a" and header "b" gives "b", but an
                        // empty stored token is never filled from the header.
                        if (!string.IsNullOrEmpty(OAuthAccessToken) && !string.IsNullOrEmpty(session.User.OAuthAccessToken) && (session.User.OAuthAccessToken != OAuthAccessToken))
                        {
                            // This update happens before server creation, so a server built below
                            // for this session is given the User with the header token.
                            session.User.OAuthAccessToken = OAuthAccessToken;
                        }
                        IServer server = session.Server;
                        if (server == null)
                        {
                            var serverCreationResult = BALCommon.CreateServer(session.ServerUrl, session.User, false);
                            if (serverCreationResult.OperationStatus != OperationStatusTypes.Success)
                            {
                                if (serverCreationResult.ExceptionObject == null)
                                {
                                    errorMessage = "Failed to Create Persistance Server";
                                    if (!String.IsNullOrEmpty(serverCreationResult.Message))
                                    {
                                        errorMessage += serverCreationResult.Message;
                                    }
                                    throw new CustomWebServiceException(WAStatusCode.Fail_PSNotFound, errorMessage);
                                }
                                throw serverCreationResult.ExceptionObject;
                            }
                            server = serverCreationResult.Tag as IServer;
                            session.Server = server;
                        }
                        if (server != null)
                        {
                            // The header's oauthtoken is passed to the server as it is, even when
                            // it is empty and the session holds a token.
                            projects = server.GetCompatibleProjectsByWorkItemTypes(url, OAuthAccessToken, projectName);
                            projectsList = new ProjectCollection();
                            foreach (var project in projects)
                            {

                                projectsList.Add(new Project
                                {
                                    Name = project.Name,
                                    Id = project.ID,
                                    ProjectUri = project.ProjectUri,
                                    ProcessTemplateName = project.ProecessTemplate,
                                    isGit = project.isGit,
                                    ProjectId = project.ProjectId
                                });
                            }
                        }
                    }

                }
                else
                {
                    errorMessage = string.Format("Session with TokenKey{0} does not exist", accessTokenKey);
                    DebugLogger.LogInfo(errorMessage);
                    throw new CustomWebServiceException(WAStatusCode.Fail_SessionExpired, errorMessage);
                }

            }
            else
            {
                errorMessage = string.Format("Access TokenKey:{0} is  not authroized", accessTokenKey);
                DebugLogger.LogInfo(errorMessage);
                throw new CustomWebServiceException(WAStatusCode.Fail_Unauthroized, errorMessage);
            }
            // Start and end are logged, but no elapsed time is measured for this operation.
            DebugLogger.LogEnd("ServerService", "GetCompatibleProjectsByWorkItemTypes");
            return projectsList;
        }
    }
}
