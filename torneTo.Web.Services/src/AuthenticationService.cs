namespace torneTo.Web.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;
    using Common;
    using Persistence;
    using Services.OAuth;
    using Newtonsoft.Json;
    using BAL;
    using Web.Common;

    /// <summary>
    /// WCF AuthenticationService
    /// </summary>
    [ErrorBehavior(EnforceFaultContract = false, ErrorHandlerType = typeof(ErrorHandler))]
    public class AuthenticationService : IAuthenticationService
    {
        #region Service Functions

        /// <summary>
        /// Connect the user to the TFS project.
        /// </summary>
        /// <returns>in TFS project information</returns>
        public TfsProjectInfo Connect(string tokenKey = null)
        {
            // Connects a signed-in session to one TFS project and returns its work item types,
            // link types, names and user info. It validates headers, checks the token and session,
            // then either reuses the session's persistence server or creates one. When
            // runConnectionTask is true, creation runs in a background task and this call returns
            // null; the outcome then reaches clients only through the Redis connection flag and
            // the cached TfsProjectInfo.
            DebugLogger.LogStart("AuthenticationService", "Connect");
            TfsProjectInfo tfsProjectInfo = null;
            // Despite its name, this holds the start time in ticks; near the end it is turned into
            // the elapsed time.
            long endTicks = DateTime.Now.Ticks;

            // Records the incoming request details in the log before any validation, so failed
            // calls are logged too.
            BALCommon.LogRequestInfo();

            // Exceptions
            ExceptionDetails exceptionDetails = new ExceptionDetails();
            // One fault object serves every failure path below; each path fills exceptionDetails
            // with a status and message just before throwing it, and all of them use HTTP 500
            // regardless of the status code inside.
            WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);

            // An explicit tokenKey argument, as passed by AuthenticateAndConnect, takes priority;
            // an empty or null argument falls back to the tokenkey header.
            string accessTokenKey = String.IsNullOrEmpty(tokenKey) ? HttpContext.Current.Request.Headers["tokenkey"] : tokenKey;
            // The server URI header depends on how the call came in: SetServerUri for a direct
            // call, ServerUriWithCollection when a tokenKey argument was passed. Either value is
            // URL-decoded.
            string serveUri = HttpUtility.UrlDecode(String.IsNullOrEmpty(tokenKey) ? HttpContext.Current.Request.Headers.Get("SetServerUri") : HttpContext.Current.Request.Headers.Get("ServerUriWithCollection"));
            // The null-coalescing to an empty string keeps an absent optional header from reaching
            // UrlDecode as null; the same pattern is used for collectionId and
            // isTfsUserStakeholder.
            string serverUriId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetServerUriId") ?? string.Empty);
            string projectUri = HttpContext.Current.Request.Headers.Get("SetProjectUri");
            // The project name is the decoded ScRootFolder header as sent, while rootFolder on the
            // next line is what BALCommon.GetRootFolder derives from that same header.
            string projectName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("ScRootFolder"));
            string rootFolder = HttpUtility.UrlDecode(BALCommon.GetRootFolder(HttpContext.Current.Request.Headers.Get("ScRootFolder")));
            string connectedTeamFolder = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("connectedteamfolder"));
            string connectedTeamGuid = HttpContext.Current.Request.Headers.Get("connectedteamguid");
            string collectionName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetCollectionName"));
            string collectionId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("collectionId") ?? string.Empty);
            string isTfsUserStakeholder = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("isTfsUserStakeholder") ?? string.Empty);
            // bool.Parse accepts only true or false (case-insensitive), so an absent header counts
            // as false, but any other value such as 1 or yes throws a FormatException before
            // validation runs.
            bool runConnectionTask = bool.Parse(HttpContext.Current.Request.Headers.Get("runConnectionTask") ?? "false");
            string editableAttributes;
            // Stays false unless the ApplyPermissions setting parses as true; it decides whether
            // rights are refreshed after the persistence server exists.
            bool isApplyPermissions = false;

            // If required parameter(s) are null the throw client exception.
            if (String.IsNullOrEmpty(serveUri) || String.IsNullOrEmpty(projectUri) || String.IsNullOrEmpty(rootFolder) || String.IsNullOrEmpty(accessTokenKey))
            {
                // The four checked values are the token key, server URI, project URI and root
                // folder; collection and team headers are optional and may be null in the settings
                // dictionary.
                string detailedMessage = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey/SetServerUri/SetProjectUri/ScRootFolder");
                DebugLogger.LogInfo(detailedMessage);
                WAStatusCode errCode = WAStatusCode.RequiredParameterMissing;
                exceptionDetails.Details = detailedMessage;
                exceptionDetails.Status = (int)errCode;
                throw faultException;
            }

            // Arrasnge the project settings.
            IDictionary<string, object> projectSettings = new Dictionary<string, object>();
            // These keys are what BALCommon.CreatePersistanceServer receives;
            // ConnectSecondaryProject and UpdateExtensionAccessToken build the same set, so a key
            // renamed here must change in all three.
            projectSettings.Add("SetServerUri", serveUri);
            projectSettings.Add("SetServerUriId", serverUriId);
            projectSettings.Add("SetProjectUri", projectUri);
            projectSettings.Add("ScRootFolder", rootFolder);
            projectSettings.Add("SetProjectName", projectName);
            projectSettings.Add("applicationfolder", BALCommon.CONST_WEBACCESS_FOLDER);
            projectSettings.Add("connectedteamfolder", connectedTeamFolder);
            projectSettings.Add("connectedteamguid", connectedTeamGuid);
            projectSettings.Add("collectionName", collectionName);
            projectSettings.Add("collectionId", collectionId);
            projectSettings.Add("isTfsUserStakeholder", isTfsUserStakeholder);

            // Reads the ApplyPermissions value from the permissions settings scoped to this
            // collection name and id.
            editableAttributes = SettingsHelper.GetGeneralUserSettings("ApplyPermissions", SettingsType.PermissionsSettings, collectionName, collectionId);
            // TryParse leaves isApplyPermissions false when the setting is missing or not a
            // boolean, so permission updates are skipped by default.
            bool.TryParse(editableAttributes, out isApplyPermissions);

            // Validate whether the connection is created or not.
            DebugLogger.LogDebug("Checking OAuthClient.IsAuthorize() : accessTokenKey(" + accessTokenKey + ")");
            // Two gates follow: the token must be authorized by the OAuth client, and a session
            // must exist for it in the token manager; each failure raises its own status code.
            if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                DebugLogger.LogDebug("Checking OAuthClient.IsAuthorize() : true)");
                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                DebugLogger.LogDebug("Checking tokenManager.IsSessionExists() : accessTokenKey(" + accessTokenKey + ")");
                // The inline comment notwithstanding, this branch is where the work happens: an
                // existing session is required before any project connection is made.
                if (tokenManager.IsSessionExists(accessTokenKey)) // if already exists then do nothing
                {
                    DebugLogger.LogDebug("Checking tokenManager.IsSessionExists() : true");
                    // The session is captured here and, on the background path, used from another
                    // thread when its PersistenceServer is set.
                    WorkSpaceSession session = tokenManager.GetSession(accessTokenKey);
                    DebugLogger.LogInfo(string.Format("Token Key:{0} , Session.User.Name:{1}", accessTokenKey, session.User.Login));

                    // If persistance server already created the return that otherwise create one.
                    DebugLogger.LogDebug("Checking session.PersistenceServer is NULL");
                    // The request thread's id is captured before any task starts so that log
                    // entries written from the background task can be tied back to this request.
                    int parentThreadId = Thread.CurrentThread.ManagedThreadId;
                    // A null PersistenceServer means the session is not yet connected to a
                    // project, so one is built; otherwise the existing one is reused without
                    // contacting the server again.
                    if (session.PersistenceServer == null)
                    {
                        DebugLogger.LogDebug("Checking session.PersistenceServer is NULL : true");
                        // In load-balanced mode the project settings are kept in Redis as JSON for
                        // 24 hours under the token key plus " : ProjectSettings", so they are
                        // available outside this process.
                        if (Global.EnableLoadBalancer == true)
                        {
                            RedisHelper.SaveInCache(accessTokenKey + " : ProjectSettings", JsonConvert.SerializeObject(projectSettings), TimeSpan.FromHours(24));
                        }

                        // Credentials come from the stored session user rather than the request,
                        // so they reflect whatever sign-in or token update last changed that user.
                        var credentials = BALCommon.GetCredentials(session.User);

                        // Flush Team Fields Cache.
                        string redisTeamFieldCacheKey = "TeamFields" + " | " + connectedTeamGuid;
                        if (RedisHelper.KeyExist(redisTeamFieldCacheKey))
                        {
                            RedisHelper.RemoveFromCache(redisTeamFieldCacheKey);
                        }


                        // Chooses between a background connection, with the status polled through
                        // Redis, and a blocking one whose result is returned to the caller.
                        if (runConnectionTask == true)
                        {
                            // The in-progress flag is written before the task is created, so a
                            // client polling GetTfsProjectConnectionStatus right after this call
                            // returns sees ConnectionInProgress rather than a stale value.
                            RedisHelper.SaveInCache(accessTokenKey + "ProjectConnectionKey", "ConnectionInProgress");
                            // The task is created unstarted and only started after setup, at the
                            // Start call below; everything inside it runs after Connect may
                            // already have returned null to the caller.
                            Task connectionTask = new Task(() =>
                            {
                                DebugLogger.LogThreadStart(parentThreadId, "AuthenticationService", "Connect");
                                // The false argument is the position where ConnectSecondaryProject
                                // passes its cross-collection flag; a primary connection always
                                // passes false.
                                OperationResult result = BALCommon.CreatePersistanceServer(projectSettings, credentials, accessTokenKey, false);
                                if (result.OperationStatus == OperationStatusTypes.Success)
                                {
                                    DebugLogger.LogDebug("persistence server successfully created");
                                    // The persistence server travels in result.Tag on success and
                                    // is stored on the shared session, which later calls such as
                                    // GetTfsProjectInfo and IsConnectedToProject read.
                                    IPersistenceServer server = result.Tag as IPersistenceServer;
                                    session.PersistenceServer = server;

                                    // A nested fire-and-forget task runs the repository's
                                    // encryption compatibility step for stored credentials; its
                                    // result is not used and any exception is only logged, so it
                                    // can never fail the connection.
                                    Task task = new Task(() =>
                                     {
                                         try
                                         {
                                             CommonRepository commonRepository = new CommonRepository(server);
                                             var isEncrypt = commonRepository.BackwardCompatibilityForEncryptionChangForMrCredentials();
                                         }
                                         catch (Exception ex)
                                         {
                                             DebugLogger.LogError(ex);
                                         }
                                     });
                                    task.Start();

                                    // When permissions are enabled, the rights database is
                                    // refreshed in its own task with the session user's OAuth
                                    // token, without delaying the connection result.
                                    if (isApplyPermissions)
                                    {
                                        BAL.Repositories.RightManagementRepository rightMngtRepository = new BAL.Repositories.RightManagementRepository(server, accessTokenKey, session.User.OAuthAccessToken);
                                        Task.Run(() => rightMngtRepository.UpdateDb());
                                    }

                                    // send push notification
                                    var projectId = server.ConnectedProjectId(accessTokenKey);
                                    var userId = server.TfsLoggedInUserInfo.AccountName;
                                    var notification = new Notification
                                    {
                                        ProjectId = projectId,
                                        UserId = userId,
                                        Type = NotificationType.Info,
                                        NotificationDisplayScope = NotificationDisplayScope.ProjectIdWithUserId,
                                        Message = "Project connected successfully.",
                                        ExpireTime = 10
                                    };
                                    NotifyHelper.Helper.PushNotification(notification);

                                    // Project should be connected, create and cache the project info object.
                                    DebugLogger.LogThreadEnd(parentThreadId, "AuthenticationService", "Connection Created");
                                    Guid guid = server.GUID;

                                    // This assigns the variable captured from Connect; by now the
                                    // request has usually returned, so the object is handed to
                                    // clients only through the Redis copy written below.
                                    tfsProjectInfo = new TfsProjectInfo();
                                    tfsProjectInfo.WorkItemTypes = server.GetWorkitemTypes(accessTokenKey, false, false);
                                    tfsProjectInfo.HiddenWorkItemTypes = server.GetHiddenWorkitemTypes(accessTokenKey);
                                    tfsProjectInfo.LinkTypes = server.GetLinkTypes(accessTokenKey);
                                    tfsProjectInfo.ServerUri = serveUri;
                                    tfsProjectInfo.ProjectName = server.GetConnectedProjectName(accessTokenKey);
                                    tfsProjectInfo.ProjectUri = server.GetConnectedProjectUri(accessTokenKey);
                                    tfsProjectInfo.CollectionGuid = guid.ToString();
                                    tfsProjectInfo.PortalUri = server.PortalUri;
                                    tfsProjectInfo.LoggedInUserInfo = server.TfsLoggedInUserInfo;
                                    tfsProjectInfo.FeedbackAvailable = server.FeedbackAvailable;
                                    tfsProjectInfo.TokenKey = accessTokenKey;
                                    tfsProjectInfo.ConnectedTeamIsDefault = server.CheckConnectedTeamIsDefault();

                                    // The info is serialized and cached for 24 hours under the
                                    // token key plus TfsProjectInfoKey, which is where
                                    // GetTfsProjectInfo looks first.
                                    var strTfsProjectInfo = CommonUtility.Serialize(tfsProjectInfo);
                                    RedisHelper.SaveInCache( accessTokenKey + "TfsProjectInfoKey" , strTfsProjectInfo, TimeSpan.FromHours(24));
                                    // Connected is written only after the info is cached, so a
                                    // client that sees Connected and then calls GetTfsProjectInfo
                                    // finds the cached copy.
                                    RedisHelper.SaveInCache(accessTokenKey + "ProjectConnectionKey", "Connected");

                                    DebugLogger.LogThreadEnd(parentThreadId, "AuthenticationService", "Connection Created and Project Info Cached");
                                    DebugLogger.LogThreadEnd(parentThreadId, "AuthenticationService", "Connect");
                                    // Leaving the task here keeps the failure handling below from
                                    // running after a successful connection.
                                    return;
                                }

                                // Any failure from here on marks the connection flag
                                // ErrorInConnection before the task ends, which is what pollers
                                // see.
                                RedisHelper.SaveInCache(accessTokenKey + "ProjectConnectionKey", "ErrorInConnection");
                                // The failure cases mirror the synchronous branch: a WAStatusCode
                                // in Tag becomes the fault status with the result message; with
                                // neither an exception nor such a Tag, the status is ServerIssue
                                // with a fixed message.
                                if (result.ExceptionObject == null)
                                {
                                    string detailedMessage = "Failed to Create Persistance Server";
                                    if (result.Tag is WAStatusCode)
                                    {
                                        WAStatusCode errCode = (WAStatusCode)result.Tag;
                                        exceptionDetails.Details = result.Message;
                                        exceptionDetails.Status = (int)errCode;
                                        DebugLogger.LogThreadEnd(parentThreadId, "AuthenticationService", "Connect");
                                        // Throwing from inside the task ends it with a faulted
                                        // state; nothing awaits it, so the request is not affected
                                        // and the Redis flag carries the outcome.
                                        throw faultException;
                                    }

                                    DebugLogger.LogError("Some Unhandled exception has occured.");
                                    exceptionDetails.Details = detailedMessage;
                                    exceptionDetails.Status = (int)WAStatusCode.ServerIssue;
                                    DebugLogger.LogThreadEnd(parentThreadId, "AuthenticationService", "Connect");
                                    throw faultException;
                                }

                                DebugLogger.LogThreadEnd(parentThreadId, "AuthenticationService", "Connect");
                                // With an exception in the result, that exception faults the
                                // background task after the thread-end log entry.
                                throw result.ExceptionObject;
                            });
                            // Starts the task built above; Connect then falls through to its
                            // timing log and returns tfsProjectInfo, which is still null on this
                            // path.
                            connectionTask.Start();
                            DebugLogger.LogInfo("Connection task started...");
                        }
                        else
                        {
                            DebugLogger.LogThreadStart(parentThreadId, "AuthenticationService", "Connection Started w/o task...");

                            // Blocking path: the caller waits for the persistence server and gets
                            // the project info as the return value.
                            OperationResult result = BALCommon.CreatePersistanceServer(projectSettings, credentials, accessTokenKey, false);
                            if (result.OperationStatus == OperationStatusTypes.Success)
                            {
                                IPersistenceServer server = result.Tag as IPersistenceServer;
                                session.PersistenceServer = server;

                                // The same fire-and-forget rights refresh as the background path,
                                // run once the server is on the session.
                                if (isApplyPermissions)
                                {
                                    BAL.Repositories.RightManagementRepository rightMngtRepository = new BAL.Repositories.RightManagementRepository(server, accessTokenKey, session.User.OAuthAccessToken);
                                    Task.Run(() => rightMngtRepository.UpdateDb());
                                }

                                // Unlike the background path, this one marks the session Connected
                                // but does not cache the TfsProjectInfo; GetTfsProjectInfo
                                // rebuilds it from the session when the cache key is missing.
                                RedisHelper.SaveInCache(accessTokenKey + "ProjectConnectionKey", "Connected");
                                // Project should be connected, create and cache the project info object.
                                DebugLogger.LogThreadEnd(parentThreadId, "AuthenticationService", "Connection Created");
                                Guid guid = server.GUID;

                                tfsProjectInfo = new TfsProjectInfo();
                                tfsProjectInfo.WorkItemTypes = server.GetWorkitemTypes(accessTokenKey, false, false);
                                tfsProjectInfo.HiddenWorkItemTypes = server.GetHiddenWorkitemTypes(accessTokenKey);
                                tfsProjectInfo.LinkTypes = server.GetLinkTypes(accessTokenKey);
                                tfsProjectInfo.ServerUri = serveUri;
                                tfsProjectInfo.ProjectName = server.GetConnectedProjectName(accessTokenKey);
                                tfsProjectInfo.ProjectUri = server.GetConnectedProjectUri(accessTokenKey);
                                tfsProjectInfo.CollectionGuid = guid.ToString();
                                tfsProjectInfo.PortalUri = server.PortalUri;
                                tfsProjectInfo.LoggedInUserInfo = server.TfsLoggedInUserInfo;
                                tfsProjectInfo.FeedbackAvailable = server.FeedbackAvailable;
                                tfsProjectInfo.TokenKey = accessTokenKey;
                                tfsProjectInfo.ConnectedTeamIsDefault = server.CheckConnectedTeamIsDefault();
                                DebugLogger.LogThreadEnd(parentThreadId, "AuthenticationService", "Connection Created and Project Info Set");
                            }
                            else
                            {
                                // The failure flag is written before the fault is thrown so that a
                                // later status check reports ErrorInConnection.
                                RedisHelper.SaveInCache(accessTokenKey + "ProjectConnectionKey", "ErrorInConnection");
                                // The message is chosen in order: the exception's message if there
                                // is one, else the result message when Tag holds a WAStatusCode,
                                // else a fixed text. For example, a result with no exception and a
                                // WAStatusCode Tag yields result.Message.
                                exceptionDetails.Details = result.ExceptionObject != null ? result.ExceptionObject.Message : result.Tag is WAStatusCode ? result.Message : "Failed to Create Persistance Server";
                                // The status is the WAStatusCode from Tag when present; otherwise
                                // it falls back to ServerIssue, even when an exception supplied
                                // the message.
                                exceptionDetails.Status = result.Tag is WAStatusCode ? (int)(WAStatusCode)result.Tag : (int)WAStatusCode.ServerIssue;
                                throw faultException;
                            }
                        }
                    }
                    else
                    {
                        DebugLogger.LogDebug("Checking session.PersistenceServer is NULL : true");
                        DebugLogger.LogThreadStart(Thread.CurrentThread.ManagedThreadId, "AuthenticationService", "Connection used with Existing Persistence Server...");
                        // Project is connected, just create the project info object.
                        IPersistenceServer server = session.PersistenceServer;
                        Guid guid = server.GUID;

                        tfsProjectInfo = new TfsProjectInfo();
                        tfsProjectInfo.WorkItemTypes = server.GetWorkitemTypes(accessTokenKey, false, false);
                        tfsProjectInfo.HiddenWorkItemTypes = server.GetHiddenWorkitemTypes(accessTokenKey);
                        tfsProjectInfo.LinkTypes = server.GetLinkTypes(accessTokenKey);
                        tfsProjectInfo.ServerUri = serveUri;
                        tfsProjectInfo.ProjectName = server.GetConnectedProjectName(accessTokenKey);
                        tfsProjectInfo.CollectionGuid = guid.ToString();
                        tfsProjectInfo.PortalUri = server.PortalUri;
                        tfsProjectInfo.LoggedInUserInfo = server.TfsLoggedInUserInfo;
                        tfsProjectInfo.FeedbackAvailable = server.FeedbackAvailable;
                        tfsProjectInfo.ConnectedTeamIsDefault = server.CheckConnectedTeamIsDefault();
                        DebugLogger.LogThreadEnd(parentThreadId, "AuthenticationService", "Project Info Set");
                    }

                }
                else
                {
                    DebugLogger.LogDebug("Checking tokenManager.IsSessionExists() : false");
                    // Even a missing session records ErrorInConnection under this token key, so
                    // status polling reflects the failed attempt.
                    RedisHelper.SaveInCache(accessTokenKey + "ProjectConnectionKey", "ErrorInConnection");
                    // Session doesn't exists. Send the 401 status code to the caller.
                    string detailedMessage = string.Format("Session with TokenKey{0} does not exist", accessTokenKey);
                    DebugLogger.LogInfo(detailedMessage);
                    WAStatusCode errCode = WAStatusCode.SessionDoesNotExist;
                    exceptionDetails.Details = detailedMessage;
                    exceptionDetails.Status = (int)errCode;
                    throw faultException;
                }
            }
            else
            {
                // An unauthorized token key fails before the session is looked up; no Redis state
                // is written on this path.
                DebugLogger.LogDebug("Checking OAuthClient.IsAuthorize() : false)");
                // OAuth client is not authroized send the 401 status code to the caller.
                string detailedMessage = string.Format("Access TokenKey:{0} is  not authroized", accessTokenKey);
                DebugLogger.LogInfo(detailedMessage);
                WAStatusCode errCode = WAStatusCode.OAuthClientUnauthorized;
                exceptionDetails.Details = detailedMessage;
                exceptionDetails.Status = (int)errCode;
                throw faultException;
            }

            // Start ticks are replaced by elapsed ticks, and the DateTime built from them is read
            // back as minutes, seconds and milliseconds. For example, 75.25 seconds is 752,500,000
            // ticks, which reads as 1 minute, 15 seconds and 250 milliseconds.
            endTicks = DateTime.Now.Ticks - endTicks;
            DebugLogger.LogInfo("Time take to execute AuthenticationService.Connect is " + new DateTime(endTicks).Minute.ToString() + "mins and " + new DateTime(endTicks).Second.ToString() + "secs and " + new DateTime(endTicks).Millisecond.ToString() + " milliseconds.");
            DebugLogger.LogEnd("AuthenticationService", "Connect");

            // Null when the background task handled the connection; a filled TfsProjectInfo on the
            // blocking and reuse paths.
            return tfsProjectInfo;
        }

        /// <summary>
        /// Returns the project info for the token in the tokenkey header, first from the Redis copy
        /// and otherwise by rebuilding it from the session's persistence server. A rebuilt copy is
        /// cached for 24 hours. Every failure, including exceptions, ends in a null return rather
        /// than a fault.
        /// </summary>
        public TfsProjectInfo GetTfsProjectInfo()
        {
            DebugLogger.LogStart("AuthenticationService", "GetTfsProjectInfo");
            TfsProjectInfo tfsProjectInfo = null;
            try
            {
                string accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
                // The cache key is the token key followed directly by TfsProjectInfoKey, matching
                // what Connect writes; an empty cached string is treated like a missing key.
                if (RedisHelper.KeyExist(accessTokenKey + "TfsProjectInfoKey"))
                {
                    string tfsProjectInfoString = RedisHelper.LoadFromCache(accessTokenKey + "TfsProjectInfoKey");
                    if (!string.IsNullOrEmpty(tfsProjectInfoString))
                    {
                        tfsProjectInfo = CommonUtility.Deserialize<TfsProjectInfo>(tfsProjectInfoString);
                    }
                }
                if (tfsProjectInfo == null)
                {
                    // A rebuild is only attempted when the Redis connection flag says Connected,
                    // so a connection still in progress or failed returns null instead of building
                    // info from a half-made session.
                    if (IsTfsProjectConnected() == true)
                    {
                        DebugLogger.LogInfo("tfsProjectInfo is null b/c the redis key : " + accessTokenKey + "TfsProjectInfoKey does not exist or contain null value");
                        // The token and session checks repeat those of Connect, but a failure here
                        // is only logged and the method returns null.
                        if (OAuthClient.IsAuthorize(accessTokenKey) == true)
                        {
                            OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                            if (tokenManager.IsSessionExists(accessTokenKey))
                            {
                                WorkSpaceSession session = tokenManager.GetSession(accessTokenKey);

                                // If persistance server already created the return that otherwise create one.
                                IPersistenceServer server = session.PersistenceServer;
                                // A session without a persistence server has no project to
                                // describe, so nothing is built or cached.
                                if (server != null)
                                {
                                    Guid guid = server.GUID;

                                    tfsProjectInfo = new TfsProjectInfo();
                                    tfsProjectInfo.WorkItemTypes = server.GetWorkitemTypes(accessTokenKey, false, false);
                                    tfsProjectInfo.HiddenWorkItemTypes = server.GetHiddenWorkitemTypes(accessTokenKey);
                                    tfsProjectInfo.LinkTypes = server.GetLinkTypes(accessTokenKey);
                                    tfsProjectInfo.ProjectName = server.GetConnectedProjectName(accessTokenKey);
                                    tfsProjectInfo.ProjectUri = server.GetConnectedProjectUri(accessTokenKey);
                                    tfsProjectInfo.CollectionGuid = guid.ToString();
                                    tfsProjectInfo.PortalUri = server.PortalUri;
                                    tfsProjectInfo.LoggedInUserInfo = server.TfsLoggedInUserInfo;
                                    tfsProjectInfo.FeedbackAvailable = server.FeedbackAvailable;
                                    tfsProjectInfo.TokenKey = accessTokenKey;
                                    tfsProjectInfo.ConnectedTeamIsDefault = server.CheckConnectedTeamIsDefault();

                                    var strTfsProjectInfo = CommonUtility.Serialize(tfsProjectInfo);
                                    // Writing the rebuilt info back means later calls are served
                                    // from Redis until the 24-hour expiry.
                                    RedisHelper.SaveInCache(accessTokenKey + "TfsProjectInfoKey", strTfsProjectInfo, TimeSpan.FromHours(24));
                                }
                                else
                                {
                                    DebugLogger.LogInfo("Checking session.PersistenceServer is NULL : true");
                                }
                            }
                            else
                            {
                                DebugLogger.LogInfo("Checking tokenManager.IsSessionExists() : false");
                            }
                        }
                        else
                        {
                            DebugLogger.LogInfo("Checking OAuthClient.IsAuthorize() : false)");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from Redis or the server queries, is logged and
                // swallowed; the caller just receives null.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("AuthenticationService", "GetTfsProjectInfo");
            return tfsProjectInfo;
        }

        /// <summary>
        /// Disconnect the user from the tfs project
        /// </summary>
        public void Disconnect()
        {
            // Disconnect drops the session's persistence server but keeps the session itself, so
            // the user stays signed in and can call Connect again.
            DebugLogger.LogStart("AuthenticationService", "Disconnect");
            long endTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            // If required parameter(s) are null the throw client exception.
            string accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            // A missing tokenkey header is rejected before any authorization check.
            if (String.IsNullOrEmpty(accessTokenKey))
            {
                string detailedMessage = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey");
                DebugLogger.LogInfo(detailedMessage);
                throw new CustomWebServiceException(WAStatusCode.RequiredParameterMissing, detailedMessage);
            }

            DebugLogger.LogDebug(string.Format("Token Key:{0}", accessTokenKey));

            OAuthConsumerTokenManager tokenManager;

            // Validate access token.
            if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                // The manager is read from Global each time rather than cached on the service,
                // since BeginOAuthAuthenticate may create it.
                tokenManager = Global.TokenManager;
                if (tokenManager.IsSessionExists(accessTokenKey))
                {
                    // Clear the persistence server of the session.
                    Task task = new Task(() =>
                    {
                        tokenManager.ClearPersistanceServer(accessTokenKey, false);
                    });
                    task.Start();
                }
                else
                {
                    // Session doesn't exists. So send 401 status code to the client.
                    string detailedMessage = string.Format("Session with TokenKey:{0} is  not authroized", accessTokenKey);
                    DebugLogger.LogInfo(detailedMessage);
                    throw new CustomWebServiceException(WAStatusCode.SessionDoesNotExist, detailedMessage);
                }
            }
            else
            {
                // OAuth client is not authroized send the 401 status code to the caller.
                string detailedMessage = string.Format("Access TokenKey:{0} is  not authroized", accessTokenKey);
                DebugLogger.LogInfo(detailedMessage);
                // Only this branch sets HTTP 401 on the outgoing response before throwing; the
                // session-missing branch leaves the status to the exception handling.
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Unauthorized;
                throw new CustomWebServiceException(WAStatusCode.OAuthClientUnauthorized, detailedMessage);
            }

            // Only the seconds component of the elapsed time is logged, with minutes and
            // milliseconds left out.
            endTicks = DateTime.Now.Ticks - endTicks;
            DebugLogger.LogInfo("Time take to disconnect is " + new DateTime(endTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd("AuthenticationService", "Disconnect");
        }

        /// <summary>
        /// Begin Authentication
        /// </summary>
        /// <returns>start the oauth consumer.</returns>
        public string BeginOAuthAuthenticate(string tokenKey = null)
        {
            // Signs a user in and returns a new token key, with two modes chosen by the
            // OAuthSvcEnabled setting. Without it, the user is validated against the server at
            // once and the session is registered under a fresh GUID key. With it, the session is
            // parked in application state and the OAuth handshake begins; the method returns an
            // empty string and EndOAuthAuthenticate later registers the session under the token
            // from the handshake.
            DebugLogger.LogStart("AuthenticationService", "BeginOAuthAuthenticate");
            long endTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            string message;
            // Starts empty and stays empty on the OAuth-service path and whenever validation
            // fails.
            string accessTokenKey = string.Empty;

            string userId;
            string password;
            string serverUrl;
            string domain;
            string oAuthAccessToken;

            // Without a tokenKey argument the credentials come from request headers; with one,
            // they are copied from the user of the existing session under that key, and only the
            // server URI and OAuth token come from headers.
            if (string.IsNullOrEmpty(tokenKey))
            {
                // get the user name, password and domains from the header
                userId = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["id"]);
                password = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["pwd"]);
                serverUrl = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["SetServerUri"]);
                domain = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["domain"]);
                oAuthAccessToken = WebOperationContext.Current.IncomingRequest.Headers["oauthtoken"];
                // The pwd header is decrypted only for password sign-in; when an OAuth token is
                // sent the password is left as received.
                if (string.IsNullOrEmpty(oAuthAccessToken))
                {
                    password = CommonUtility.DecryptString(password, "YOUR_PASSPHRASE", "YOUR_SALT", "MD5", 3, "YOUR_INIT_VECTOR", 256);
                }
            }
            else
            {
                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                // The session is assumed to exist for the given key; the tokenKey argument comes
                // from AuthenticateAndConnect, which reads it from the tokenkey header.
                WorkSpaceSession session = tokenManager.GetSession(tokenKey);
                userId = session.User.Login;
                password = session.User.Password;
                serverUrl = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["SetServerUri"]);
                domain = session.User.Domain;
                oAuthAccessToken = WebOperationContext.Current.IncomingRequest.Headers["oauthtoken"];
            }

            DebugLogger.LogDebug(string.Format("## userId|serverUrl|domain:{0}|{1}|{2}", userId, serverUrl, domain));
            // With an OAuth token present, user id, password and server URL are not required;
            // without one all three must be non-empty.
            if (string.IsNullOrEmpty(oAuthAccessToken))
            {
                if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(serverUrl))
                {
                    message = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey,pwd,id,SetServerUri");
                    DebugLogger.LogInfo(message);
                    throw new CustomWebServiceException(WAStatusCode.RequiredParameterMissing, message);
                }
            }

            serverUrl = HttpUtility.UrlDecode(serverUrl);

            // The session starts with no Server or PersistenceServer; Connect and the validation
            // methods fill those later.
            WorkSpaceSession session1 = new WorkSpaceSession
            {
                PersistenceServer = null,
                ServerUrl = serverUrl,
                User = new User { Login = userId, Password = password, Domain = domain, OAuthAccessToken = oAuthAccessToken },
                Server = null
            };

            // The configuration flag is read on each call through IsOAuthSvcEnabled, so changing
            // it affects the next sign-in.
            if (IsOAuthSvcEnabled)
            {
                string oAuthCallback = WebOperationContext.Current.IncomingRequest.Headers["callback"];
                string consumerKey = WebOperationContext.Current.IncomingRequest.Headers["consumerkey"];
                string consumerSecret = WebOperationContext.Current.IncomingRequest.Headers["consumersecret"];

                // Each pending sign-in has its own slot; its key goes out in the callback's query and comes back to EndAuthenticate.
                string pendingSessionKey = Guid.NewGuid().ToString();
                HttpContext.Current.Application["dummySession" + pendingSessionKey] = session1;
                // Setting Query on the UriBuilder replaces any query the callback already had,
                // leaving only pendingsession followed by the GUID.
                UriBuilder sUb = new UriBuilder(oAuthCallback);
                sUb.Query = "pendingsession=" + pendingSessionKey;
                // Starts the OAuth request against the current request URI, with the rewritten
                // callback and the consumer key and secret taken from headers.
                OAuthClient.PreparaUserAuthReq(WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri.ToString(), sUb.Uri, OAuthClient.OAuthHandler, consumerKey, consumerSecret);
            }
            else
            {
                // The token key is a new GUID for every sign-in, so signing in twice yields two
                // independent sessions.
                accessTokenKey = Guid.NewGuid().ToString();
                DebugLogger.LogInfo(string.Format("Generated token key is::{0} for user {1} ", accessTokenKey, session1.User.Login));

                // Neither authCallback no authToken is present create the 400 status code back and send it back to the service caller
                if (session1 == null)
                {
                    throw new CustomWebServiceException(WAStatusCode.OAuthClientUnauthorized, string.Empty);
                }

                try
                {
                    // Before fetching the wakll level administration validate the user.
                    OperationResult opResult = BALCommon.CreateServer(session1.ServerUrl, session1.User, false);
                    if (opResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        DebugLogger.LogDebug(opResult.OperationStatus.ToString() + "***");
                        // Cleared so that no path after a failed validation can return a usable
                        // key.
                        accessTokenKey = string.Empty;
                        // Failures map as follows: no exception and no Tag gives ServerIssue with
                        // the message; a Tag, with or without an exception, is cast to
                        // WAStatusCode and sent as the fault status; an exception without a Tag is
                        // rethrown as is.
                        if (opResult.ExceptionObject == null)
                        {
                            message = "Failed to Create Persistance Server";
                            if (!string.IsNullOrEmpty(opResult.Message))
                            {
                                message += opResult.Message;
                            }
                            if (opResult.Tag == null)
                            {
                                throw new CustomWebServiceException(WAStatusCode.ServerIssue, message);
                            }
                            ExceptionDetails exceptionDetails = new ExceptionDetails();
                            // The cast assumes Tag holds a WAStatusCode whenever validation fails
                            // with a Tag; any other type there makes the cast throw, and the
                            // general catch below turns that into InvalidCredentials.
                            exceptionDetails.Status = (int)(WAStatusCode)opResult.Tag;
                            var faultException = new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                            throw faultException;
                        }
                        else
                        {
                            if (opResult.Tag == null)
                            {
                                // This rethrow lands in the catch blocks below; unless it is one
                                // of the two passed-through types, the client receives
                                // InvalidCredentials carrying the exception message.
                                throw opResult.ExceptionObject;
                            }
                            else
                            {
                                ExceptionDetails exceptionDetails = new ExceptionDetails();
                                exceptionDetails.Status = (int)(WAStatusCode)opResult.Tag;
                                var faultException = new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                                throw faultException;
                            }
                        }
                    }

                    // This request will create the session instance.
                    if (Global.TokenManager == null)
                    {
                        Global.TokenManager = new OAuthConsumerTokenManager("key1", "secret1");
                    }

                    // Registration happens only after successful validation, so a key returned by
                    // this method always has a session behind it.
                    Global.TokenManager.AddSession(accessTokenKey, session1);
                }
                catch (WebFaultException<ExceptionDetails> ex)
                {
                    // Faults and custom service exceptions built above pass through unchanged;
                    // only other exceptions are reworded.
                    throw ex;
                }
                catch (CustomWebServiceException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                    // Every other exception, for example a network failure while building the
                    // server, is reported as InvalidCredentials with the exception message.
                    throw new CustomWebServiceException(WAStatusCode.InvalidCredentials, ex.Message);
                }
            }

            endTicks = DateTime.Now.Ticks - endTicks;
            DebugLogger.LogInfo("Time take to BeginOAuthAuthenticate is " + new DateTime(endTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd("AuthenticationService", "BeginOAuthAuthenticate");
            // Empty when the OAuth service handled the sign-in; otherwise the GUID under which the
            // session was registered.
            return accessTokenKey;
        }

        /// <summary>
        /// End the authentication session and return the access token.
        /// </summary>
        /// <returns>access token.</returns>
        public string EndOAuthAuthenticate()
        {
            // Completes the redirect sign-in begun by BeginOAuthAuthenticate. It takes the access
            // token from the OAuth client, recovers the parked session through the pendingsession
            // query value, validates that user against the server, and registers the session under
            // the access token, which it returns.
            DebugLogger.LogStart("AuthenticationService", "EndOAuthAuthenticate");
            long endTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            // Consumer application is done get the access token
            string accessToken = OAuthClient.GetAccessToken();

            string message;
            if (string.IsNullOrEmpty(accessToken))
            {
                message = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey");
                DebugLogger.LogInfo(message);
                throw new CustomWebServiceException(WAStatusCode.RequiredParameterMissing, message);
            }

            // Get the session of this sign-in from the cache, and free its slot
            string pendingSlot = "dummySession" + HttpContext.Current.Request.QueryString["pendingsession"];
            WorkSpaceSession session = HttpContext.Current.Application[pendingSlot] as WorkSpaceSession;
            // The slot is freed before validation, so each pending sign-in can be completed only
            // once, even if validation then fails.
            HttpContext.Current.Application.Remove(pendingSlot);

            // With no parked session, for example a repeated callback, nothing is registered but
            // the access token is still returned.
            if (session != null)
            {
                // Before fetching the wakll level administration validate the user.
                OperationResult opResult = BALCommon.CreateServer(session.ServerUrl, session.User, false);
                if (opResult.OperationStatus != OperationStatusTypes.Success)
                {
                    // Cleared on failure, though the throws below mean it is never returned in
                    // that case.
                    accessToken = string.Empty;
                    if (opResult.ExceptionObject == null)
                    {
                        message = "Failed to Create Persistance Server";
                        if (!string.IsNullOrEmpty(opResult.Message))
                        {
                            message += opResult.Message;
                        }

                        throw new CustomWebServiceException(WAStatusCode.ServerIssue, message);
                    }
                    else
                    {
                        throw opResult.ExceptionObject;
                    }
                }

                // Uses Global.TokenManager directly; on this path it is not created here, so it
                // must already exist.
                Global.TokenManager.AddSession(accessToken, session);
            }

            endTicks = DateTime.Now.Ticks - endTicks;
            DebugLogger.LogInfo("Time take to EndOAuthAuthenticate is " + new DateTime(endTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd("AuthenticationService", "EndOAuthAuthenticate");
            return accessToken;
        }

        /// <summary>
        /// Log off the user and remove the session.
        /// </summary>
        public void LogOff()
        {
            // Signs the user out: per-user work item and baseline caches are flushed, then the
            // persistence server is cleared and the session removed in a background task. Because
            // that task is not awaited, the session can still be found briefly after this call
            // returns.
            DebugLogger.LogStart("AuthenticationService", "LogOff");
            long endTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            // If required parameter(s) are null the throw client exception.
            string accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            if (String.IsNullOrEmpty(accessTokenKey))
            {
                string detailedMessage = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey");
                DebugLogger.LogInfo(detailedMessage);
                throw new CustomWebServiceException(WAStatusCode.RequiredParameterMissing, detailedMessage);
            }

            DebugLogger.LogInfo(string.Format("Token Key:{0}", accessTokenKey));

            OAuthConsumerTokenManager tokenManager;

            // Validate access token.
            if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                tokenManager = Global.TokenManager;
                if (tokenManager.IsSessionExists(accessTokenKey))
                {
                    // Flush the cached data of the user.
                    if (Global.EnableLoadBalancer)
                    {
                        if (RedisHelper.KeyExist(accessTokenKey + " : WorkItemsPerUser"))
                        {
                            RedisHelper.RemoveFromCache(accessTokenKey + " : WorkItemsPerUser");
                        }

                        if (RedisHelper.KeyExist(accessTokenKey + " : Baseline"))
                        {
                            RedisHelper.RemoveFromCache(accessTokenKey + " : Baseline");
                        }
                    }
                    else
                    {
                        if (Global.WorkItemsPerUser.ContainsKey(accessTokenKey))
                        {
                            Global.WorkItemsPerUser.Remove(accessTokenKey);
                        }

                        if (Global.AllBaselines.ContainsKey(accessTokenKey))
                        {
                            Global.AllBaselines.Remove(accessTokenKey);
                        }

                        // The repository dictionary is shared with the data retrieval code, so the
                        // removal takes the same CacheLock that code uses.
                        lock (Common.TfsDataRetrievalManager.CacheLock)
                        {
                            // The null check covers the case where the repository dictionary was
                            // never created; the other two in-process dictionaries are used
                            // without one.
                            if (Global.WorkItemRepositoryDictionary != null && Global.WorkItemRepositoryDictionary.ContainsKey(accessTokenKey))
                            {
                                Global.WorkItemRepositoryDictionary.Remove(accessTokenKey);
                            }
                        }
                    }

                    // Remove the session from the token key dictionary.
                    Task task = new Task(() =>
                    {
                        // Clearing the server and removing the session run in that order within
                        // one task, so the session is still present while its server is being
                        // cleared.
                        tokenManager.ClearPersistanceServer(accessTokenKey, false);
                        tokenManager.RemoveSession(accessTokenKey);
                    });
                    task.Start();
                }
                else
                {
                    // Session doesn't exists.
                    string detailedMessage = string.Format("Session with TokenKey{0} does not exist", accessTokenKey);
                    DebugLogger.LogInfo(detailedMessage);
                    throw new CustomWebServiceException(WAStatusCode.SessionDoesNotExist, detailedMessage);
                }
            }
            else
            {
                // OAuth client is not authroized.
                string detailedMessage = string.Format("Access TokenKey:{0} is  not authroized", accessTokenKey);
                DebugLogger.LogInfo(detailedMessage);
                throw new CustomWebServiceException(WAStatusCode.OAuthClientUnauthorized, detailedMessage);
            }

            endTicks = DateTime.Now.Ticks - endTicks;
            DebugLogger.LogInfo("Time take to logoff is " + new DateTime(endTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd("AuthenticationService", "LogOff");
        }

        /// <summary>
        /// Checks whether the session of the user is valid and refreshes the license access time.
        /// </summary>
        /// <param name="userName">user name</param>
        /// <returns>True if the session is valid.</returns>
        public bool ValidateSession(string userName)
        {
            // Reports whether the tokenkey header names an authorized token with a live session,
            // and refreshes the license access time for userName. The license refresh runs
            // regardless of the session result, and its errors are only logged.
            DebugLogger.LogStart("AuthenticationService", "ValidateSession");
            long endTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            bool isSessionValid = false;
            string accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            if (String.IsNullOrEmpty(accessTokenKey))
            {
                string detailedMessage = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey");
                DebugLogger.LogInfo(detailedMessage);
                throw new CustomWebServiceException(WAStatusCode.RequiredParameterMissing, detailedMessage);
            }

            // Short-circuit evaluation means the token manager is consulted only for an authorized
            // token; an unauthorized one never touches Global.TokenManager.
            isSessionValid = OAuthClient.IsAuthorize(accessTokenKey) && Global.TokenManager.IsSessionExists(accessTokenKey);

            try
            {
                // License entries are tuples, which cannot be changed, so the entry is replaced by
                // a copy that keeps Item1, Item3 and Item4 and sets Item2 to the current UTC time.
                if (Global.LicenseUserInstancesList.ContainsKey(userName))
                {
                    Tuple<int, DateTime, List<string>, string> userInstance = Global.LicenseUserInstancesList[userName];
                    Tuple<int, DateTime, List<string>, string> updatedUserInstance = new Tuple<int, DateTime, List<string>, string>(userInstance.Item1, DateTime.UtcNow, userInstance.Item3, userInstance.Item4);
                    Global.LicenseUserInstancesList[userName] = updatedUserInstance;
                }

                // In node-locked floating mode the license service keeps a separate access time,
                // which is also refreshed for the same user name.
                if (Global.NodeLockFloating)
                {
                    LicenseService licenseService = new LicenseService();
                    licenseService.UpdateNLFloatingAccessTime(userName);
                }
            }
            catch (Exception ex)
            {
                // Failures in the license bookkeeping are logged only, so they never change the
                // returned session result.
                DebugLogger.LogError("AuthenticationService.IsSessionValid::Exception" + ex.Message);
            }

            endTicks = DateTime.Now.Ticks - endTicks;
            DebugLogger.LogInfo("Time take to validate session is " + new DateTime(endTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd("AuthenticationService", "ValidateSession");
            return isSessionValid;
        }

        /// <summary>
        /// Validates the credentials of the user against the repository users.
        /// </summary>
        /// <returns>status of the validation.</returns>
        public WAStatusCode ValidateMrUserCredentials()
        {
            // Checks the id and pwd headers against the repository's own users and returns the
            // repository's status code. The persistence server comes from
            // BALCommon.GetPersistenceServer with all-null arguments, and when none is available
            // the result stays InvalidCredentials.
            DebugLogger.LogStart("AuthenticationService", "ValidateMrUserCredentials");
            IPersistenceServer server = BALCommon.GetPersistenceServer(null, null, null);
            WAStatusCode statusCode = WAStatusCode.InvalidCredentials;

            if (server == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                CommonRepository commonRepository = new CommonRepository(server);
                // Unlike ValidateUser, the password is passed after URL decoding only, without the
                // decryption step.
                string userId = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["id"]);
                string password = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["pwd"]);
                statusCode = commonRepository.ValidateMrUser(userId, password);
            }

            DebugLogger.LogEnd("AuthenticationService", "ValidateMrUserCredentials");
            return statusCode;
        }

        /// <summary>
        /// Validates the credentials of the user against the server.
        /// </summary>
        /// <returns>True if the user is valid.</returns>
        public bool ValidateUser()
        {
            // Checks the id and pwd headers against the server for the session named by tokenkey.
            // The session's Server is created and stored on first use. The password is decrypted
            // with the first scheme, and if anything in that attempt throws, it is treated as
            // base64 AES-256 ciphertext and the check is retried.
            DebugLogger.LogStart("AuthenticationService", "ValidateUser");
            long endTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            bool isValidUser = false;
            string message = string.Empty;
            string accessTokenKey = WebOperationContext.Current.IncomingRequest.Headers["tokenkey"];
            if (String.IsNullOrEmpty(accessTokenKey))
            {
                message = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey");
                DebugLogger.LogInfo(message);
                throw new CustomWebServiceException(WAStatusCode.RequiredParameterMissing, message);
            }

            string userId = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["id"]);
            string password = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["pwd"]);
            string domain = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["domain"]);
            string oAuthAccessToken = WebOperationContext.Current.IncomingRequest.Headers["oauthtoken"];
            OperationResult result = null;

            // Missing id or password is accepted only when an OAuth token header is present;
            // otherwise the request is rejected before the session is looked up.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(password))
            {
                if (string.IsNullOrEmpty(oAuthAccessToken))
                {
                    message = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey,pwd,id,SetServerUri");
                    DebugLogger.LogInfo(message);
                    throw new CustomWebServiceException(WAStatusCode.RequiredParameterMissing, message);
                }
            }

            OAuthConsumerTokenManager tokenManager = Global.TokenManager;
            WorkSpaceSession session = tokenManager.GetSession(accessTokenKey);
            IServer server = null;
            // The server is built once per session from its stored URL and user and then reused;
            // ConnectSecondaryProject, IsAdminCollectionUser and CheckForTfsUserStakeholder share
            // the same cached Server.
            if (session.Server == null)
            {
                OperationResult serverResult = BALCommon.CreateServer(session.ServerUrl, session.User, false);
                if (serverResult.OperationStatus != OperationStatusTypes.Success)
                {
                    if (serverResult.ExceptionObject == null)
                    {
                        message = "Failed to Create Persistance Server";
                        if (!string.IsNullOrEmpty(serverResult.Message))
                        {
                            message += serverResult.Message;
                        }

                        throw new CustomWebServiceException(WAStatusCode.ServerIssue, message);
                    }

                    // With an exception in the result it is rethrown as is; without one the call
                    // fails with ServerIssue and the appended result message.
                    throw serverResult.ExceptionObject;
                }

                server = serverResult.Tag as IServer;
                session.Server = server;
            }
            else
            {
                server = session.Server;
            }

            if (string.IsNullOrEmpty(oAuthAccessToken))
            {
                // The try covers both decryption and the server check, so an exception from
                // ValidateCredential also triggers the AES-256 retry.
                try
                {
                    password = CommonUtility.DecryptString(password, "YOUR_PASSPHRASE", "YOUR_SALT", "MD5", 3, "YOUR_INIT_VECTOR", 256);
                    ICredentials credentials = new NetworkCredential(userId, password, domain);
                    result = server.ValidateCredential(credentials);
                }
                catch (Exception)
                {
                    // The fallback expects the header to be base64; a value that is not base64
                    // makes FromBase64String throw out of this method.
                    byte[] cipherText = Convert.FromBase64String(password);
                    password = CommonUtility.DescryptCipherTextAES256(cipherText, CommonUtility.CONST_AES256_KEY, CommonUtility.CONST_AES256_IV);
                    ICredentials credentials = new NetworkCredential(userId, password, domain);
                    result = server.ValidateCredential(credentials);
                }
            }

            // Only a successful result counts as valid; any other status logs the result message
            // and returns false.
            if (result.OperationStatus == OperationStatusTypes.Success)
            {
                isValidUser = true;
            }
            else
            {
                DebugLogger.LogError(result.Message);
            }

            endTicks = DateTime.Now.Ticks - endTicks;
            DebugLogger.LogInfo("Time take to validate session is " + new DateTime(endTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd("AuthenticationService", "ValidateUser");
            return isValidUser;
        }

        /// <summary>
        /// Validates the user as repository user and, if allowed, as server user.
        /// </summary>
        /// <param name="allowAllAuthenticationForApproval">if true the server user is validated as well.</param>
        /// <returns>authentication status</returns>
        public AuthenticationStatus ValidateMrUser(bool allowAllAuthenticationForApproval = true)
        {
            // Decides how a user may authenticate for approvals: as a repository user first, and,
            // if that reports invalid credentials and the flag allows it, as a server user.
            // StatusMessage then names the kind of user that passed. On success with the server
            // user, ValidateUserServer further separates users with server access from those
            // without.
            DebugLogger.LogStart("AuthenticationService", "ValidateMrUser");
            long endTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            WAStatusCode statusCode = WAStatusCode.InvalidCredentials;
            AuthenticationStatus authenticationStatus = new AuthenticationStatus();
            authenticationStatus.StatusCode = WAStatusCode.InvalidCredentials;

            // Repository users take precedence; a success here skips the server checks entirely.
            statusCode = ValidateMrUserCredentials();
            if (statusCode == WAStatusCode.Success)
            {
                authenticationStatus.StatusCode = statusCode;
                authenticationStatus.StatusMessage = Web.Common.AuthenticationType.MrUser.ToString();
            }

            // Only the InvalidCredentials result opens the server fallback; any other failure code
            // from the repository check is returned as InvalidCredentials with no StatusMessage.
            if (allowAllAuthenticationForApproval && statusCode == WAStatusCode.InvalidCredentials)
            {
                bool isValidUser = ValidateUser();
                if (isValidUser)
                {
                    statusCode = WAStatusCode.Success;
                    authenticationStatus.StatusCode = statusCode;
                    // By this point ValidateUser has stored the session Server, so this check
                    // reuses it rather than connecting again.
                    bool isValidUserServer = ValidateUserServer();
                    if (isValidUserServer)
                    {
                        authenticationStatus.StatusMessage = Web.Common.AuthenticationType.TfsUser.ToString();
                    }
                    else
                    {
                        authenticationStatus.StatusMessage = Web.Common.AuthenticationType.TfsUserWithoutServerAccess.ToString();
                    }
                }
                else
                {
                    // A failed server check leaves StatusMessage unset, so callers should read
                    // StatusCode before it.
                    statusCode = WAStatusCode.InvalidCredentials;
                    authenticationStatus.StatusCode = statusCode;
                }
            }

            endTicks = DateTime.Now.Ticks - endTicks;
            DebugLogger.LogInfo("Time take to validate session is " + new DateTime(endTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd("AuthenticationService", "ValidateMrUser");
            return authenticationStatus;
        }

        /// <summary>
        /// Validates the user against the server.
        /// </summary>
        /// <returns>True if the user is a valid server user.</returns>
        public bool ValidateUserServer()
        {
            // Asks the session's server whether the user has server-level access. The check runs
            // only when no OAuth token header is present; with a token, or when the check throws,
            // the result keeps its default of true.
            DebugLogger.LogStart("AuthenticationService", "ValidateUserServer");
            string message = string.Empty;
            string accessTokenKey = WebOperationContext.Current.IncomingRequest.Headers["tokenkey"];
            string oAuthAccessToken = WebOperationContext.Current.IncomingRequest.Headers["oauthtoken"];
            bool isValidUserServer = true;

            if (String.IsNullOrEmpty(accessTokenKey))
            {
                message = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey");
                DebugLogger.LogInfo(message);
                throw new CustomWebServiceException(WAStatusCode.RequiredParameterMissing, message);
            }

            OAuthConsumerTokenManager tokenManager = Global.TokenManager;
            WorkSpaceSession session = tokenManager.GetSession(accessTokenKey);
            IServer server = null;
            // Same lazy Server creation as ValidateUser, storing the new server on the session for
            // later calls.
            if (session.Server == null)
            {
                OperationResult result = BALCommon.CreateServer(session.ServerUrl, session.User, false);
                if (result.OperationStatus != OperationStatusTypes.Success)
                {
                    if (result.ExceptionObject == null)
                    {
                        message = "Failed to Create Persistance Server";
                        if (!string.IsNullOrEmpty(result.Message))
                        {
                            message += result.Message;
                        }

                        throw new CustomWebServiceException(WAStatusCode.ServerIssue, message);
                    }

                    throw result.ExceptionObject;
                }

                server = result.Tag as IServer;
                session.Server = server;
            }
            else
            {
                server = session.Server;
            }

            if (string.IsNullOrEmpty(oAuthAccessToken))
            {
                try
                {
                    // The credentials object is created empty; the server's own check decides what
                    // it does with it.
                    ICredentials credentials = new NetworkCredential();
                    isValidUserServer = server.ValidateUserServer(credentials);
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            }

            return isValidUserServer;
        }

        /// <summary>
        /// Validates the session and the user; logs off the user if not valid.
        /// </summary>
        /// <returns>status of the validation.</returns>
        public WAStatusCode ValidateUserSession()
        {
            // Combines the session and user checks into one status. An invalid session returns
            // SessionDoesNotExist. A valid session whose user fails ValidateUser returns
            // OAuthClientUnauthorized and signs the user out through LogOff.
            DebugLogger.LogStart("AuthenticationService", "ValidateUserSession");
            long endTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            WAStatusCode statusCode = WAStatusCode.SessionDoesNotExist;
            // An empty user name is passed, so the license refresh inside ValidateSession looks up
            // the empty name.
            bool isSessionValid = ValidateSession(string.Empty);
            if (isSessionValid)
            {
                bool isValidUser = ValidateUser();
                if (isValidUser)
                {
                    statusCode = WAStatusCode.Success;
                }
                else
                {
                    statusCode = WAStatusCode.OAuthClientUnauthorized;
                    // LogOff reads the same tokenkey header, so it removes the session that was
                    // just found invalid; its session removal runs in the background.
                    LogOff();
                }
            }

            endTicks = DateTime.Now.Ticks - endTicks;
            DebugLogger.LogInfo("Time take to validate session is " + new DateTime(endTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd("AuthenticationService", "ValidateUserSession");
            return statusCode;
        }

        /// <summary>
        /// Keeps the session alive.
        /// </summary>
        public void KeepSessionAlive()
        {
            // Does no work beyond a log entry.
            DebugLogger.LogDebug("AuthenticationService.KeepSessionAlive");
        }

        /// <summary>
        /// Updates the OAuth access token of the extension user and recreates the server connections.
        /// </summary>
        /// <returns>True if the token is updated.</returns>
        public bool UpdateExtensionAccessToken()
        {
            // Replaces the OAuth token of an existing session and rebuilds its connections with
            // it. Without project headers only the collection-level Server is rebuilt; with them a
            // persistence server is rebuilt as well. The session user's stored token changes only
            // after every rebuild succeeds. Every failure raises a fault with
            // OAuthAccessTokenUpdateFailed.
            DebugLogger.LogStart("AuthenticationService", "UpdateExtensionAccessToken");
            bool isOAuthAccessTokenUpdated = false;
            long endTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            string detailedMessage;

            // Exceptions
            ExceptionDetails exceptionDetails = new ExceptionDetails();
            WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);

            string oAuthAccessToken = HttpContext.Current.Request.Headers["oauthtoken"];
            string accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            string serveUri = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetServerUri"));
            string serverUriId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetServerUriId") ?? string.Empty);
            string projectUri = HttpContext.Current.Request.Headers.Get("SetProjectUri");
            string projectName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("ScRootFolder"));
            string rootFolder = HttpUtility.UrlDecode(BALCommon.GetRootFolder(HttpContext.Current.Request.Headers.Get("ScRootFolder")));
            string connectedTeamFolder = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("connectedteamfolder"));
            string connectedTeamGuid = HttpContext.Current.Request.Headers.Get("connectedteamguid");
            string collectionName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetCollectionName"));
            // This method reads the collection id from SetCollectionId, while Connect reads it
            // from collectionId.
            string collectionId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetCollectionId"));
            string isTfsUserStakeholder = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("isTfsUserStakeholder") ?? string.Empty);

            // Only the collection is needed when neither the project uri nor the project name is given.
            bool collectionOnly = false;
            // The collection-only mode applies only when both the project URI and the ScRootFolder
            // header are missing; either one alone selects the full project path.
            if (string.IsNullOrEmpty(projectUri) && string.IsNullOrEmpty(projectName))
            {
                collectionOnly = true;
            }

            DebugLogger.LogDebug("collectionOnly: " + collectionOnly.ToString());
            IDictionary<string, object> projectSettings = new Dictionary<string, object>();
            DebugLogger.LogDebug("Server Uri = " + serveUri);
            DebugLogger.LogDebug("Root Folder = " + rootFolder);
            DebugLogger.LogDebug("Project Uri = " + projectUri);
            DebugLogger.LogDebug("TokenKey = " + accessTokenKey);
            DebugLogger.LogDebug("Collection Id = " + collectionId);
            DebugLogger.LogDebug("OAuth Token received = " + (!string.IsNullOrEmpty(oAuthAccessToken)).ToString());

            // If required parameter(s) are null the throw client exception.
            if (collectionOnly)
            {
                // Collection-only requests need just the server URI, token key and OAuth token.
                if (string.IsNullOrEmpty(serveUri) || string.IsNullOrEmpty(accessTokenKey) || string.IsNullOrEmpty(oAuthAccessToken))
                {
                    detailedMessage = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey/SetServerUri");
                    DebugLogger.LogInfo(detailedMessage);
                    WAStatusCode errCode = WAStatusCode.OAuthAccessTokenUpdateFailed;
                    exceptionDetails.Details = detailedMessage;
                    exceptionDetails.Status = (int)errCode;
                    throw faultException;
                }
            }
            else
            {
                // Project requests also need the project URI, root folder and collection id; any
                // one missing fails the update before the session is looked up.
                if (string.IsNullOrEmpty(serveUri) || string.IsNullOrEmpty(projectUri) || string.IsNullOrEmpty(rootFolder) || string.IsNullOrEmpty(accessTokenKey) || string.IsNullOrEmpty(oAuthAccessToken) || string.IsNullOrEmpty(collectionId))
                {
                    detailedMessage = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey/SetServerUri/SetProjectUri/ScRootFolder");
                    DebugLogger.LogInfo(detailedMessage);
                    WAStatusCode errCode = WAStatusCode.OAuthAccessTokenUpdateFailed;
                    exceptionDetails.Details = detailedMessage;
                    exceptionDetails.Status = (int)errCode;
                    throw faultException;
                }

                // Arrasnge the project settings.
                projectSettings.Add("SetServerUri", serveUri);
                projectSettings.Add("SetServerUriId", serverUriId);
                projectSettings.Add("SetProjectUri", projectUri);
                projectSettings.Add("ScRootFolder", rootFolder);
                projectSettings.Add("SetProjectName", projectName);
                projectSettings.Add("applicationfolder", BALCommon.CONST_WEBACCESS_FOLDER);
                projectSettings.Add("connectedteamfolder", connectedTeamFolder);
                projectSettings.Add("connectedteamguid", connectedTeamGuid);
                projectSettings.Add("collectionName", collectionName);
                projectSettings.Add("collectionId", collectionId);
                projectSettings.Add("isTfsUserStakeholder", isTfsUserStakeholder);
            }

            DebugLogger.LogDebug("Checking OAuthClient.IsAuthorize() : accessTokenKey(" + accessTokenKey + ")");
            if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                if (tokenManager.IsSessionExists(accessTokenKey))
                {
                    DebugLogger.LogDebug("Checking tokenManager.IsSessionExists() : true");
                    WorkSpaceSession session = tokenManager.GetSession(accessTokenKey);
                    // A fresh user carrying only the login and the new token is used to build the
                    // servers, so the old password and token play no part in the rebuild.
                    User user = new User();
                    user.Login = session.User.Login;
                    user.OAuthAccessToken = oAuthAccessToken;
                    DebugLogger.LogDebug("User: " + user.Login);

                    OperationResult serverResult = BALCommon.CreateServer(session.ServerUrl, user, false);
                    if (serverResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        DebugLogger.LogDebug("Server created successfully.");
                        IServer server = serverResult.Tag as IServer;
                        // The new Server replaces the session's old one before the persistence
                        // server is attempted, so a later persistence failure still leaves the new
                        // Server in place.
                        session.Server = server;
                    }
                    else
                    {
                        detailedMessage = "Failed to Create Persistance Server";
                        // The result message is appended only when there is no exception; with an
                        // exception the fixed text is sent alone.
                        if (serverResult.ExceptionObject == null && !string.IsNullOrEmpty(serverResult.Message))
                        {
                            detailedMessage += serverResult.Message;
                        }

                        DebugLogger.LogInfo(detailedMessage);
                        WAStatusCode errCode = WAStatusCode.OAuthAccessTokenUpdateFailed;
                        exceptionDetails.Details = detailedMessage;
                        exceptionDetails.Status = (int)errCode;
                        throw faultException;
                    }

                    if (collectionOnly)
                    {
                        // On this path the failure case has already thrown above, so reaching here
                        // means the token is stored on the session user.
                        if (serverResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            session.User.OAuthAccessToken = oAuthAccessToken;
                            isOAuthAccessTokenUpdated = true;
                            DebugLogger.LogDebug("Update Oauth token successfully!!");
                        }
                        else
                        {
                            DebugLogger.LogDebug("Failed to update Oauth token!!");
                        }
                    }
                    else
                    {
                        // The persistence credentials come from the new token-only user rather
                        // than from the session user.
                        Dictionary<string, object> credentials = BALCommon.GetCredentials(user);
                        OperationResult persistenceResult = BALCommon.CreatePersistanceServer(projectSettings, credentials, accessTokenKey, false);
                        if (persistenceResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            DebugLogger.LogDebug("Persistance server created successfully.");
                            IPersistenceServer persistenceServer = persistenceResult.Tag as IPersistenceServer;
                            session.PersistenceServer = persistenceServer;
                        }
                        else
                        {
                            detailedMessage = "Failed to Create Persistance Server";
                            // Here the message is appended only when there is no exception and Tag
                            // carries a WAStatusCode.
                            if (persistenceResult.ExceptionObject == null && persistenceResult.Tag is WAStatusCode)
                            {
                                detailedMessage += persistenceResult.Message;
                            }

                            DebugLogger.LogInfo(detailedMessage);
                            WAStatusCode errCode = WAStatusCode.OAuthAccessTokenUpdateFailed;
                            exceptionDetails.Details = detailedMessage;
                            exceptionDetails.Status = (int)errCode;
                            throw faultException;
                        }

                        if (serverResult.OperationStatus == OperationStatusTypes.Success && persistenceResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            // The session user keeps the old token until both servers succeed, so
                            // a failed update leaves the earlier token in use.
                            session.User.OAuthAccessToken = oAuthAccessToken;
                            isOAuthAccessTokenUpdated = true;
                            DebugLogger.LogDebug("Update Oauth token successfully!!");
                        }
                        else
                        {
                            DebugLogger.LogDebug("Failed to update Oauth token!!");
                        }
                    }
                }
                else
                {
                    DebugLogger.LogDebug("Checking tokenManager.IsSessionExists() : false");
                    detailedMessage = string.Format("Session with TokenKey{0} does not exist", accessTokenKey);
                    DebugLogger.LogInfo(detailedMessage);
                    WAStatusCode errCode = WAStatusCode.OAuthAccessTokenUpdateFailed;
                    exceptionDetails.Details = detailedMessage;
                    exceptionDetails.Status = (int)errCode;
                    throw faultException;
                }
            }
            else
            {
                DebugLogger.LogDebug("Checking OAuthClient.IsAuthorize() : false)");
                detailedMessage = string.Format("Access TokenKey:{0} is  not authroized", accessTokenKey);
                DebugLogger.LogInfo(detailedMessage);
                WAStatusCode errCode = WAStatusCode.OAuthAccessTokenUpdateFailed;
                exceptionDetails.Details = detailedMessage;
                exceptionDetails.Status = (int)errCode;
                throw faultException;
            }

            endTicks = DateTime.Now.Ticks - endTicks;
            DebugLogger.LogInfo("Time take to update Oauth token is " + new DateTime(endTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd("AuthenticationService", "UpdateExtensionAccessToken");
            return isOAuthAccessTokenUpdated;
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Check for OAuthSvc is enabled or not.
        /// </summary>
        private bool IsOAuthSvcEnabled
        {
            // Read from app settings on every access; a missing or unparseable OAuthSvcEnabled
            // value counts as false.
            get
            {
                bool isOAuthSvcEnabled = false;
                bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["OAuthSvcEnabled"], out isOAuthSvcEnabled);
                return isOAuthSvcEnabled;
            }
        }
        #endregion

        /// <summary>
        /// Check whether user is connected to the project and team
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="teamId"></param>
        /// <returns></returns>
        public bool IsConnectedToProject(string projectId, string teamId)
        {
            // Reports whether the session is connected to the given project through the given
            // team, and brings the Redis connection flag in line with that answer. Connected is
            // written only when the flag is not already Connected; any false answer writes
            // Disconnected.
            DebugLogger.LogStart("AuthenticationService", "IsConnectedToProject");
            long endTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            string idField = String.Empty;
            bool isConnectedToProject = false;
            string accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            if (String.IsNullOrEmpty(accessTokenKey))
            {
                idField = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey");
                DebugLogger.LogInfo(idField);
                throw new CustomWebServiceException(WAStatusCode.RequiredParameterMissing, idField);
            }

            // Check if user session exists in the token manager
            OAuthConsumerTokenManager tokenManager = Global.TokenManager;
            // Both gates must pass; the result then narrows step by step, and any missing piece
            // turns it to false.
            isConnectedToProject = (OAuthClient.IsAuthorize(accessTokenKey) && tokenManager.IsSessionExists(accessTokenKey));

            if (isConnectedToProject)
            {
                IPersistenceServer server = tokenManager.GetPersistanceServer(accessTokenKey);
                if (server == null)
                {
                    isConnectedToProject = false;
                }
                else
                {
                    // The team is matched by value: the first setting whose value, as a string,
                    // equals teamId. When no entry matches, FirstOrDefault yields a default pair
                    // whose Key is null.
                    string teamName = server.ServerSettings.Settings.FirstOrDefault(d => d.Value.ToString() == teamId).Key;
                    if (teamName != null)
                    {
                        var id = server.ConnectedProjectId(accessTokenKey);
                        id = CommonUtility.ExtractIdForTeamAndProject(id);
                        // Project ids are compared ordinally ignoring case, so ABC and abc are
                        // treated as the same project.
                        isConnectedToProject = (string.Compare(projectId, id, StringComparison.OrdinalIgnoreCase) == 0);
                    }
                    else
                    {
                        isConnectedToProject = false;
                    }
                }
            }

            if (isConnectedToProject)
            {
                // The flag is read first so that an existing Connected value is not rewritten on
                // every check.
                bool isTfsProjectConnected = IsTfsProjectConnected();
                if (isTfsProjectConnected == false)
                {
                    RedisHelper.SaveInCache(accessTokenKey + "ProjectConnectionKey", "Connected");
                }
            }
            else
            {
                // A negative answer overwrites whatever the flag held, including
                // ConnectionInProgress or ErrorInConnection.
                RedisHelper.SaveInCache(accessTokenKey + "ProjectConnectionKey", "Disconnected");
            }

            DebugLogger.LogEnd("AuthenticationService", "IsConnectedToProject");
            return isConnectedToProject;
        }

        /// <summary>
        /// Connect/Add another secondart project to the session for multiple project connectin.
        /// </summary>
        /// <returns></returns>
        public TfsProjectInfo ConnectSecondaryProject()
        {
            // Adds a further project connection to an existing session without replacing its
            // primary persistence server. Each new server is stored in the session's
            // SecondaryConnectionInfo under its GUID, which goes back to the client as
            // SecondaryProjectGuid. DisconnectSecondaryProject removes it by that value.
            DebugLogger.LogStart("AuthenticationService", "ConnectSecondaryProject");
            TfsProjectInfo tfsProjectInfo;

            long endTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            var accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            var serveUri = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetServerUri"));
            var serveUriId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetServerUriId") ?? string.Empty);
            var defaultServerUri = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetDefaultServerUri"));
            var projectUri = HttpContext.Current.Request.Headers.Get("SetProjectUri");
            var rootFolder = HttpUtility.UrlDecode(BALCommon.GetRootFolder(HttpContext.Current.Request.Headers.Get("ScRootFolder")));
            var connectedTeamFolder = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("connectedteamfolder"));
            var connectedTeamGuid = HttpContext.Current.Request.Headers.Get("connectedteamguid");
            var projectName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("ScRootFolder"));
            var sourceServeUri = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetSourceServerUri"));
            var collectionName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("collectionName"));
            var collectionId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("collectionId"));
            var isTfsUserStakeholder = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("isTfsUserStakeholder") ?? string.Empty);

            // If required parameter(s) are null the throw client exception.
            if (String.IsNullOrEmpty(serveUri) || String.IsNullOrEmpty(projectUri) || String.IsNullOrEmpty(rootFolder) || String.IsNullOrEmpty(accessTokenKey))
            {
                // The message names SetServerUri three times although the check covers project URI
                // and root folder too; the status is RequiredParameterMissing with HTTP 400.
                var detailedMessage = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey/SetServerUri/SetServerUri/SetServerUri");
                DebugLogger.LogInfo(detailedMessage);
                throw new CustomWebServiceException(HttpStatusCode.BadRequest, detailedMessage, WAStatusCode.RequiredParameterMissing, string.Empty, new { });
            }

            // Arrasnge the project settings.
            IDictionary<string, object> projectSettings = new Dictionary<string, object>();
            projectSettings.Add("SetServerUri", serveUri);
            projectSettings.Add("SetServerUriId", serveUriId);
            projectSettings.Add("SetProjectUri", projectUri);
            projectSettings.Add("ScRootFolder", rootFolder);
            projectSettings.Add("applicationfolder", BALCommon.CONST_WEBACCESS_FOLDER);
            projectSettings.Add("connectedteamfolder", connectedTeamFolder);
            projectSettings.Add("connectedteamguid", connectedTeamGuid);
            projectSettings.Add("SetProjectName", projectName);
            projectSettings.Add("collectionName", collectionName);
            projectSettings.Add("collectionId", collectionId);
            projectSettings.Add("isTfsUserStakeholder", isTfsUserStakeholder);

            /* Diff Use Cases:
             * 
             * 1) Already connected project again connection call from diff. team (secondary project connection) [add new server instance under same TPC/PSN session obj.]
             * 2) Attaching a diff TPC and connect a team project from another tpc to the same session (switch TPC/PSN)
             * 
             */
            var isCrossTpcConnection = false;
            // The connection counts as cross-collection only when a default server URI is sent and
            // differs from the source server URI. The comparison is ordinal and case-sensitive, so
            // a missing source URI with a default present also counts as cross-collection.
            if (!string.IsNullOrEmpty(defaultServerUri))
            {
                isCrossTpcConnection = !defaultServerUri.Equals(sourceServeUri);
            }

            // Validate whether the connection is created or not.
            if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                tfsProjectInfo = new TfsProjectInfo();
                if (Global.TokenManager.IsSessionExists(accessTokenKey))
                {
                    WorkSpaceSession session = Global.TokenManager.GetSession(accessTokenKey);
                    DebugLogger.LogInfo(string.Format("Token Key:{0} , Session.User.Name:{1}", accessTokenKey, session.User.Login));

                    if (Global.EnableLoadBalancer == true)
                    {
                        // In load-balanced mode the secondary project's settings overwrite the
                        // primary project's settings under the same Redis key for 24 hours.
                        RedisHelper.SaveInCache(accessTokenKey + " : ProjectSettings", JsonConvert.SerializeObject(projectSettings), TimeSpan.FromHours(24));
                    }

                    Dictionary<string, object> credentials = BALCommon.GetCredentials(session.User);

                    // Flush Team Fields Cache.
                    var redisTeamFieldCacheKey = "TeamFields" + " | " + connectedTeamGuid;
                    if (RedisHelper.KeyExist(redisTeamFieldCacheKey))
                    {
                        RedisHelper.RemoveFromCache(redisTeamFieldCacheKey);
                    }

                    // Unlike Connect, the new server is not assigned to session.PersistenceServer,
                    // so the primary connection stays as it was.
                    OperationResult result = BALCommon.CreatePersistanceServer(projectSettings, credentials, accessTokenKey, isCrossTpcConnection);
                    if (result.OperationStatus == OperationStatusTypes.Success)
                    {
                        IPersistenceServer server = result.Tag as IPersistenceServer;
                        Guid guid = server.GUID;

                        tfsProjectInfo.WorkItemTypes = server.GetWorkitemTypes(accessTokenKey, false, false);
                        tfsProjectInfo.HiddenWorkItemTypes = server.GetHiddenWorkitemTypes(accessTokenKey);
                        tfsProjectInfo.LinkTypes = server.GetLinkTypes(accessTokenKey);
                        tfsProjectInfo.ServerUri = serveUri;
                        tfsProjectInfo.ProjectName = server.GetConnectedProjectName(accessTokenKey);
                        tfsProjectInfo.CollectionGuid = guid.ToString();
                        tfsProjectInfo.PortalUri = server.PortalUri;
                        tfsProjectInfo.LoggedInUserInfo = server.TfsLoggedInUserInfo;
                        tfsProjectInfo.ProjectUri = server.GetConnectedProjectUri(accessTokenKey);
                        tfsProjectInfo.FeedbackAvailable = server.FeedbackAvailable;
                        // CollectionGuid and SecondaryProjectGuid carry the same value, which is
                        // also the dictionary key below.
                        tfsProjectInfo.SecondaryProjectGuid = guid.ToString();

                        // The dictionary is created on first use; DisconnectSecondaryProject
                        // checks it for null before touching it.
                        if (session.SecondaryConnectionInfo == null)
                        {
                            session.SecondaryConnectionInfo = new Dictionary<string, IPersistenceServer>();
                        }

                        // Dictionary.Add throws an ArgumentException when this GUID is already a
                        // key, so the same key cannot be added twice without disconnecting it
                        // first.
                        session.SecondaryConnectionInfo.Add(guid.ToString(), server);
                    }
                    else
                    {
                        if (result.ExceptionObject == null)
                        {
                            string message = "Failed to Create Persistance Server";
                            if (!string.IsNullOrEmpty(result.Message))
                            {
                                message += result.Message;
                            }

                            throw new CustomWebServiceException(WAStatusCode.ServerIssue, message);
                        }
                        else
                        {
                            throw result.ExceptionObject;
                        }
                    }
                }
                else
                {
                    // Session doesn't exists. So send 401 status code to the client.
                    string detailedMessage = string.Format("Session with TokenKey{0} does not exist", accessTokenKey);
                    DebugLogger.LogInfo(detailedMessage);
                    throw new CustomWebServiceException(WAStatusCode.SessionDoesNotExist, detailedMessage);
                }
            }
            else
            {
                // OAuth client is not authroized send the 401 status code to the caller.
                string detailedMessage = string.Format("Access TokenKey:{0} is  not authroized", accessTokenKey);
                DebugLogger.LogInfo(detailedMessage);
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Unauthorized;
                throw new CustomWebServiceException(WAStatusCode.OAuthClientUnauthorized, detailedMessage);
            }

            endTicks = DateTime.Now.Ticks - endTicks;
            DebugLogger.LogInfo("Time take to connet project is " + new DateTime(endTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd("AuthenticationService", "ConnectSecondaryProject");

            return tfsProjectInfo;
        }

        /// <summary>
        /// Disconnect the Secondary connection
        /// </summary>
        public void DisconnectSecondaryProject()
        {
            // Removes secondary connections from the session: the one named by the
            // secondaryProjectGuid header, or all of them when that header is absent. The primary
            // connection is untouched.
            DebugLogger.LogStart("AuthenticationService", "DisconnectSecondaryProject");
            long endTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            // If required parameter(s) are null the throw client exception.
            var accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            var secondaryProjectGuid = HttpContext.Current.Request.Headers["secondaryProjectGuid"];
            if (String.IsNullOrEmpty(accessTokenKey))
            {
                string detailedMessage = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey");
                DebugLogger.LogInfo(detailedMessage);
                throw new CustomWebServiceException(WAStatusCode.RequiredParameterMissing, detailedMessage);
            }

            DebugLogger.LogDebug(string.Format("Token Key:{0}", accessTokenKey));

            // Validate access token.
            if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                if (tokenManager.IsSessionExists(accessTokenKey))
                {
                    // Remove the secondary connection(s) from the session.
                    WorkSpaceSession session = tokenManager.GetSession(accessTokenKey);
                    // Remove returns false without error for an unknown GUID, so disconnecting an
                    // unknown or already removed project succeeds quietly.
                    if (session != null && session.SecondaryConnectionInfo != null && !string.IsNullOrEmpty(secondaryProjectGuid))
                    {
                        session.SecondaryConnectionInfo.Remove(secondaryProjectGuid);
                    }
                    else if (session != null && session.SecondaryConnectionInfo != null)
                    {
                        // Without a GUID header every secondary connection is dropped, but the
                        // dictionary itself stays on the session.
                        session.SecondaryConnectionInfo.Clear();
                    }
                }
                else
                {
                    // Session doesn't exists. So send 401 status code to the client.
                    string detailedMessage = string.Format("Session with TokenKey:{0} is  not authroized", accessTokenKey);
                    DebugLogger.LogInfo(detailedMessage);
                    throw new CustomWebServiceException(WAStatusCode.SessionDoesNotExist, detailedMessage);
                }
            }
            else
            {
                // OAuth client is not authroized send the 401 status code to the caller.
                string detailedMessage = string.Format("Access TokenKey:{0} is  not authroized", accessTokenKey);
                DebugLogger.LogInfo(detailedMessage);
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Unauthorized;
                throw new CustomWebServiceException(WAStatusCode.OAuthClientUnauthorized, detailedMessage);
            }

            endTicks = DateTime.Now.Ticks - endTicks;
            DebugLogger.LogInfo("Time take to disconnect is " + new DateTime(endTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd("AuthenticationService", "DisconnectSecondaryProject");
        }

        /// <summary>
        /// User for customer authentication information.
        /// </summary>
        /// <param name="flagType"><p>1:beginOAuthAuthenticate</p>
        /// <p>2:connect</p>
        /// <p>3:Both(meaning that call beginOAuthAuthenticate and connect</p></param>
        /// <returns>project info</returns>
        public TfsProjectInfo AuthenticateAndConnect(int flagType)
        {
            // Combines sign-in and project connection in one call, driven by flagType. Faults and
            // custom service exceptions reach the client unchanged; any other exception is logged
            // and turned into a null return.
            DebugLogger.LogStart("AuthenticationService", "AuthenticateAndConnect");
            try
            {
                // The same tokenkey header feeds both steps: flag 1 uses it to copy the session
                // user, flag 2 uses it as the session to connect.
                var tokenKey = HttpContext.Current.Request.Headers.Get("tokenkey");

                TfsProjectInfo tfsProjectInfo = null;

                switch (flagType)
                {
                    // Flag 1 signs in only, returning the new key inside an otherwise empty
                    // TfsProjectInfo.
                    case 1:
                        tfsProjectInfo = new TfsProjectInfo();
                        tfsProjectInfo.TokenKey = BeginOAuthAuthenticate(tokenKey);
                        break;
                    case 2:
                        // Flag 2 needs a token key; without one the switch leaves the result null.
                        if (!string.IsNullOrEmpty(tokenKey))
                        {
                            tfsProjectInfo = Connect(tokenKey);
                        }
                        break;
                    case 3:
                        // Flag 3 signs in and connects with the resulting key; any other flag
                        // value falls through the switch and returns null.
                        var accessTokenKey = BeginOAuthAuthenticate( tokenKey );
                        // BeginOAuthAuthenticate returns an empty string rather than null on its
                        // OAuth-service path; an empty key passes this check, and Connect then
                        // treats it as absent and reads the tokenkey header instead.
                        if( accessTokenKey == null )
                        {
                            DebugLogger.LogDebug( "AccessTokenKey is null." );
                            return null;
                        }
                        else
                        {
                            tfsProjectInfo = Connect(accessTokenKey);
                        }
                        break;
                }

                DebugLogger.LogEnd("AuthenticationService", "AuthenticateAndConnect");

                return tfsProjectInfo;
            }
            catch (WebFaultException<ExceptionDetails> wfEx)
            {
                throw wfEx;
            }
            catch (CustomWebServiceException wsEx)
            {
                throw wsEx;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// This service sets the OAuth Acess token into the TFS through the Adapter for customer user oAuth Token update.
        /// </summary>
        /// <returns>Returns status True or False on basic of Oauth Token PUT</returns>
        public bool UpdateOAuthAccessToken()
        {
            // Stores a new OAuth token on an existing session and pushes it to the session's
            // persistence server when there is one. The token is written to the session user
            // before the server update, so it stays even if that update fails. An unauthorized
            // token key raises no fault; the method just returns false.
            DebugLogger.LogStart("AuthenticationService", "UpdateOAuthAccessToken");
            bool isOAuthAccessTokenUpdated = false;
            BALCommon.LogRequestInfo();

            // Exceptions
            ExceptionDetails exceptionDetails = new ExceptionDetails();
            WebFaultException<ExceptionDetails> faultException = new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);

            var oAuthAccessToken = HttpContext.Current.Request.Headers["oauthtoken"];
            var accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];

            // If required parameter(s) are null the throw client exception.
            if (String.IsNullOrEmpty(accessTokenKey) || String.IsNullOrEmpty(oAuthAccessToken))
            {
                string detailedMessage = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey/CreoAuthAccessToken");
                DebugLogger.LogInfo(detailedMessage);
                WAStatusCode errCode = WAStatusCode.OAuthAccessTokenUpdateFailed;
                exceptionDetails.Details = detailedMessage;
                exceptionDetails.Status = (int)errCode;
                DebugLogger.LogEnd("AuthenticationService", "UpdateOAuthAccessToken");
                throw faultException;
            }

            DebugLogger.LogDebug("Checking OAuthClient.IsAuthorize() : accessTokenKey(" + accessTokenKey + ")");
            if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                var tokenManager = Global.TokenManager;
                if (tokenManager.IsSessionExists(accessTokenKey))
                {
                    DebugLogger.LogDebug("Checking tokenManager.IsSessionExists() : true");
                    WorkSpaceSession session = tokenManager.GetSession(accessTokenKey);

                    session.User.OAuthAccessToken = oAuthAccessToken;
                    DebugLogger.LogDebug("User: " + session.User.Login);

                    // The persistence server receives only the new token and the login, under the
                    // CreoAuthAccessToken and CreUserName keys.
                    Dictionary<string, object> persistenceCredentials = new Dictionary<string, object>();
                    persistenceCredentials.Add("CreoAuthAccessToken", oAuthAccessToken);
                    persistenceCredentials.Add("CreUserName", session.User.Login);
                    // A session not yet connected has no persistence server: its user's token above is what Connect uses.
                    OperationResult result = session.PersistenceServer == null ? new OperationResult(OperationStatusTypes.Success) : session.PersistenceServer.UpdateServerCredentials(persistenceCredentials);
                    isOAuthAccessTokenUpdated = (result.OperationStatus == OperationStatusTypes.Success);
                }
                else
                {
                    // This branch handles a missing session for an authorized token and answers
                    // with OAuthAccessTokenUpdateFailed.
                    DebugLogger.LogDebug("Checking OAuthClient.IsAuthorize() : false)");

                    // OAuth client is not authroized send the 400 status code to the caller.
                    string detailedMessage = string.Format("Access TokenKey:{0} is  not authroized", accessTokenKey);
                    DebugLogger.LogInfo(detailedMessage);
                    WAStatusCode errCode = WAStatusCode.OAuthAccessTokenUpdateFailed;
                    exceptionDetails.Details = detailedMessage;
                    exceptionDetails.Status = (int)errCode;
                    DebugLogger.LogEnd("AuthenticationService", "UpdateOAuthAccessToken");
                    throw faultException;
                }
            }

            DebugLogger.LogEnd("AuthenticationService", "UpdateOAuthAccessToken");

            return isOAuthAccessTokenUpdated;
        }

        /// <summary>
        /// Gets if the user is a collection admin.
        /// </summary>
        /// <param name="checkProject">
        /// if true check for is user admin of complete collection or an individual project.
        /// </param>
        /// <returns>
        /// True if the user is admin.
        /// </returns>
        public string IsAdminCollectionUser(bool checkProject)
        {
            // Returns, as a serialized string, whether the user is a collection admin, or a
            // project admin when checkProject is true. Without a tokenkey header it builds a
            // temporary server from the id, pwd, SetServerUri and domain headers that is not kept
            // anywhere. With a token it uses the session's Server, creating and storing it if
            // needed. An unauthorized token returns the serialized false.
            DebugLogger.LogStart("AuthenticationService", "IsAdminCollectionUser");

            long endTicks = DateTime.Now.Ticks;

            var accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            var collectionName = HttpContext.Current.Request.Headers["collectionName"];
            var projectId = HttpContext.Current.Request.Headers["projectId"];
            var oAuthAccessToken = HttpContext.Current.Request.Headers["oauthtoken"];

            bool isCollectionAdminUser = false;

            if (string.IsNullOrEmpty(accessTokenKey))
            {
                var userId = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["id"]);
                var password = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["pwd"]);
                var serverUrl = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["SetServerUri"]);
                var domain = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["domain"]);

                // The password is decrypted only when present, so an OAuth-only request with no
                // pwd header reaches CreateServer with a null password.
                if (!string.IsNullOrEmpty(password))
                {
                    password = CommonUtility.DecryptString(password, "YOUR_PASSPHRASE", "YOUR_SALT", "MD5", 3, "YOUR_INIT_VECTOR", 256);
                }

                var user = new User { Login = userId, Password = password, Domain = domain, OAuthAccessToken = oAuthAccessToken };
                var opResult = BALCommon.CreateServer(serverUrl, user, false);
                // A failed CreateServer on the header path is not reported; the result simply
                // stays false.
                if (opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    var server = opResult.Tag as IServer;
                    if (server != null)
                    {
                        // The server URL is adapted to the requested collection name before the
                        // admin check; the session path below does the same with the session's
                        // stored URL.
                        serverUrl = VstsHandler.GetServerCompatibleUrl(serverUrl, collectionName);
                        isCollectionAdminUser = server.IsCollectionAdminUser(serverUrl, user.Login, oAuthAccessToken, checkProject, projectId);
                    }
                }
            }
            else if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                if (tokenManager.IsSessionExists(accessTokenKey))
                {
                    WorkSpaceSession session = tokenManager.GetSession(accessTokenKey);
                    // A session without a user returns false without contacting any server.
                    if (session.User != null)
                    {
                        DebugLogger.LogInfo(string.Format("Token Key:{0} , Session.User.Name:{1}", accessTokenKey, session.User.Login));
                        IServer server = session.Server;
                        if (server == null)
                        {
                            OperationResult result = BALCommon.CreateServer(session.ServerUrl, session.User, false);
                            if (result.OperationStatus != OperationStatusTypes.Success)
                            {
                                if (result.ExceptionObject == null)
                                {
                                    string message = "Failed to Create Persistance Server";
                                    if (!string.IsNullOrEmpty(result.Message))
                                    {
                                        message += result.Message;
                                    }
                                    throw new CustomWebServiceException(WAStatusCode.ServerIssue, message);
                                }
                                else
                                {
                                    throw result.ExceptionObject;
                                }
                            }

                            server = result.Tag as IServer;
                            session.Server = server;
                        }

                        if (server != null)
                        {
                            try
                            {
                                string serverUrl = VstsHandler.GetServerCompatibleUrl(session.ServerUrl, collectionName);
                                // The OAuth token comes from this request's header rather than
                                // from the session user, and may be null.
                                isCollectionAdminUser = server.IsCollectionAdminUser(serverUrl, session.User.Login, oAuthAccessToken, checkProject, projectId);
                            }
                            catch (Exception ex)
                            {
                                // Failures of the admin check itself are logged and replaced with
                                // a generic ServerIssue fault, so the client never sees the
                                // underlying message.
                                DebugLogger.LogInfo(ex);
                                ExceptionDetails exceptionDetails = new ExceptionDetails();
                                var faultException = new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                                exceptionDetails.Details = "Internal Error.";
                                exceptionDetails.Status = (int)WAStatusCode.ServerIssue;
                                throw faultException;
                            }
                        }
                    }
                }
                else
                {
                    string detailedMessage = string.Format("Session with TokenKey{0} does not exist", accessTokenKey);
                    DebugLogger.LogInfo(detailedMessage);
                    ExceptionDetails exceptionDetails = new ExceptionDetails();
                    var faultException = new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);

                    DebugLogger.LogInfo(detailedMessage);
                    // A missing session is reported as TokenManagerSessionNull here, whereas most
                    // other methods use SessionDoesNotExist.
                    WAStatusCode errCode = WAStatusCode.TokenManagerSessionNull;
                    exceptionDetails.Details = detailedMessage;
                    exceptionDetails.Status = (int)errCode;
                    throw faultException;
                }
            }

            endTicks = DateTime.Now.Ticks - endTicks;
            DebugLogger.LogInfo("Time taken to get users is: " + new DateTime(endTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd("AuthenticationService", "IsAdminCollectionUser");

            // The bool is serialized by CommonUtility.Serialize, which is how this endpoint
            // returns its answer as a string.
            return CommonUtility.Serialize(isCollectionAdminUser);
        }

        /// <summary>
        /// Checks whether the user is a stakeholder.
        /// </summary>
        /// <returns>True/False.</returns>
        public bool CheckForTfsUserStakeholder()
        {
            // Asks the session's server whether the signed-in user is a stakeholder, creating and
            // storing session.Server on first use. An unauthorized token, or a session without a
            // user, returns false without a fault.
            DebugLogger.LogStart("AuthenticationService", "CheckForTfsUserStakeholder");
            var res = false;
            var endTicks = DateTime.Now.Ticks;
            var accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            if (OAuthClient.IsAuthorize(accessTokenKey))
            {
                var tokenManager = Global.TokenManager;
                if (tokenManager.IsSessionExists(accessTokenKey))
                {
                    var session = tokenManager.GetSession(accessTokenKey);
                    if (session.User != null)
                    {
                        DebugLogger.LogInfo(string.Format("Token Key:{0} , Session.User.Name:{1}", accessTokenKey, session.User.Login));
                        var server = session.Server;
                        if (server == null)
                        {
                            var result = BALCommon.CreateServer(session.ServerUrl, session.User, false);
                            if (result.OperationStatus != OperationStatusTypes.Success)
                            {
                                if (result.ExceptionObject == null)
                                {
                                    var message = "Failed to Create Persistance Server";
                                    if (!string.IsNullOrEmpty(result.Message))
                                    {
                                        message += result.Message;
                                    }

                                    DebugLogger.LogEnd("AuthenticationService", "CheckForTfsUserStakeholder");
                                    throw new CustomWebServiceException(WAStatusCode.ServerIssue, message);
                                }
                                else
                                {
                                    throw result.ExceptionObject;
                                }
                            }

                            server = result.Tag as IServer;
                            session.Server = server;
                        }

                        if (server != null)
                        {
                            // The check runs against the session's stored server URL, not a header
                            // value.
                            res = server.IsTfsUserStakeholder(session.ServerUrl);
                        }
                    }
                }
                else
                {
                    string detailedMessage = string.Format("Session with TokenKey{0} does not exist", accessTokenKey);
                    DebugLogger.LogInfo(detailedMessage);
                    ExceptionDetails exceptionDetails = new ExceptionDetails();
                    var faultException = new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);

                    DebugLogger.LogInfo(detailedMessage);
                    WAStatusCode errCode = WAStatusCode.TokenManagerSessionNull;
                    exceptionDetails.Details = detailedMessage;
                    exceptionDetails.Status = (int)errCode;
                    DebugLogger.LogEnd("AuthenticationService", "CheckForTfsUserStakeholder");
                    throw faultException;
                }
            }

            endTicks = DateTime.Now.Ticks - endTicks;
            // The elapsed ticks become a DateTime only to split them into minutes, seconds and
            // milliseconds for the log; for example 2.5 seconds logs as 0 mins, 2 secs, 500
            // millisec.
            var timeTaken = new DateTime(endTicks);
            DebugLogger.LogInfo("Time taken by AuthenticationService.CheckForTfsUserStakeholder is: " + timeTaken.Minute.ToString() + " mins " + timeTaken.Second.ToString() + " secs " + timeTaken.Millisecond.ToString() + " millisec.");
            DebugLogger.LogEnd("AuthenticationService", "CheckForTfsUserStakeholder");
            return res;
        }

        /// <summary>
        /// In case where user is connect to project then VSD window which is used to invoke Accept/Reject Windows
        /// need to check if user is connected to project or not. So this method provides that information
        /// </summary>
        public bool IsTfsProjectConnected()
        {
            // Answers from the Redis connection flag alone, without checking the token or session.
            // Only a flag that CommonUtility.GetProjectStatus reads as Connected gives true;
            // in-progress, failed, disconnected or missing values all give false.
            DebugLogger.LogStart("AuthenticationService", "IsTfsProjectConnected");
            bool res = false;
            var accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            var connectionflag = RedisHelper.LoadFromCache(accessTokenKey + "ProjectConnectionKey");
            ProjectStatus ps;
            CommonUtility.GetProjectStatus(connectionflag, out ps);
            if (ps == ProjectStatus.Connected)
            {
                res = true;
            }

            DebugLogger.LogEnd("AuthenticationService", "IsTfsProjectConnected");
            return res;
        }

        /// <summary>
        /// Gets the status of Project Connection i.e in Progress, Connected, Error in Connection
        /// </summary>
        /// <returns></returns>
        public ProjectStatus GetTfsProjectConnectionStatus()
        {
            // Returns the raw connection flag as a ProjectStatus: ConnectionInProgress, Connected,
            // ErrorInConnection or Disconnected as written by the methods above. A missing flag
            // returns Unknown.
            DebugLogger.LogStart("AuthenticationService", "GetTfsProjectConnectionStatus");
            var ps = ProjectStatus.Unknown;
            var accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            var status = RedisHelper.LoadFromCache(accessTokenKey + "ProjectConnectionKey");
            if (status != null)
            {
                // Parsing ignores case. When it fails, TryParse sets ps to the enum's zero value
                // rather than keeping Unknown, and a numeric string such as 7 parses even when no
                // member has that value.
                Enum.TryParse(status, true, out ps);
            }

            DebugLogger.LogEnd("AuthenticationService", "GetTfsProjectConnectionStatus");
            return ps;
        }
    }
}
