/*
 * Manages which server, project collection, project and team the user's session is connected to.
 * UpdateTfsDataCore works out whether a request names a new server, a new project or team, or the
 * current one. On a change it calls DisconnectCore, clears per-token background job entries from
 * Redis, rewrites the session's server, project and team properties, and then calls
 * ConnectToTfsProjectCore, which POSTs that context as headers to the Authenticator service's
 * Connect endpoint and stores the returned TfsProjectInfo. Each successful connect, and each
 * navigation to the current team, moves the entry to the front of a size-limited recent-projects
 * list that GetRecentProjects serves to a Kendo grid with relative ages. The Verify actions and
 * GetProjectConnectionStatus let the client compare its own view of the context, token and
 * connection with the session's.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Microsoft.ApplicationInsights;
using Syncfusion.XlsIO;
using Convert = System.Convert;
using Task = System.Threading.Tasks.Task;



namespace torneTo.Web.UI.Controllers
{
    public partial class UserController : BaseController
    {
        #region Without Team Functionality

        /// <summary>
        /// This method connect to new TFS server or navigate to other project or team in same server.
        /// It checks if is there any need to login again or logout.
        /// </summary>
        /// <param name="tfsServerUrl">The URL of TFS Service</param>
        /// <param name="collectionName">Project Collection Name</param>
        /// <param name="projectUri">Team Project Uri</param>
        /// <param name="projectName">Team Project name</param>
        /// <param name="teamName">The name of the team within the Team Project</param>
        /// <param name="teamGuid">The GUID of the team within the Team Project</param>
        /// <param name="offset">Browser time zone offset</param>
        /// <returns>operation status</returns>
        /// <remarks>
        /// Connecting to a specific team is handled in 4 steps:
        /// 1. finding if the user is connecting to a new TFS server
        /// 2. disconnect from the old context/cache from previous project/team if needed
        /// 3. reassigning project/server/team values to prepare for the the new context/cache
        /// 4. connect to the new TFS context/cache
        /// </remarks>
        public OperationResult UpdateTfsDataCore(string tfsServerUrl, string collectionName, string projectUri, string projectName,string teamName,string teamGuid, float offset,string defaultTeamGuid="")
        {

            // Starts as Failed, so a path that never assigns result returns Failed, for example
            // when the disconnect step does not report Success.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogStart("UserController", "UpdateTfsDataCore");

            // isProjectConnected picks one of two paths. When it is false, the request is handled
            // as navigation within the session. When it is true, the whole request goes through
            // AuthenticateAndConnect instead.
            if (!this.isProjectConnected)
            {
                #region  Handle newly connecting/first time connecting to a project
                // A context change is any of these: no current project, a different project URI, a
                // different server URL or a different team name, each compared ordinally and
                // ignoring case. For example, the same server and project with requested team
                // "Alpha" against current team "Beta" takes this branch, while "alpha" against
                // "Alpha" falls through to the same-team branch.
                if (string.IsNullOrEmpty(this.ProjectUri) || string.Compare(projectUri, this.ProjectUri, StringComparison.OrdinalIgnoreCase) != 0 || 
                    string.Compare(tfsServerUrl, this.TfsServerURL, StringComparison.OrdinalIgnoreCase) != 0 || string.Compare(teamName, this.TeamName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    #region Cache the current state if needing to restore
                    // Snapshot of the session identity taken before anything is changed. For a
                    // server switch these locals are replaced by the values stored for the target
                    // server, and they are written back only after the disconnect succeeds.
                    string tokenKey = TokenKey;
                    string userName = UserName;
                    string userDomain = UserDomain;
                    string tfsServer = TfsServerURL;
                    RecentProjectCollection recentProjects = RecentProjects;
                    #endregion

                    #region determine if it's a completely new TFS server
                    // Only a server switch needs stored credentials. The target URL must already
                    // be a key in UserTokensWithTfsServer; otherwise the method returns ReLogin
                    // before disconnecting or changing any project or team property.
                    if (string.Compare(tfsServerUrl, this.TfsServerURL, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        GetTfsServerInstanceId(tokenKey, tfsServerUrl);
                        if (UserTokensWithTfsServer != null && UserTokensWithTfsServer.ContainsKey(tfsServerUrl))
                        {
                            TargetServerInfo tfsServerInfo = UserTokensWithTfsServer[tfsServerUrl];
                            //The user has used this TFS server before
                            if (this.Request.Headers[UI_GUID] != null)
                            {
                                // These log lines show only whether the stored token key is empty
                                // or set, never the key itself.
                                DebugLogger.LogInfo("$$$cookieTokenKey: " + (string.IsNullOrEmpty(tfsServerInfo.TargteServerTokenKey) ? "empty" : "set") + " TokenCollection.Count:" + TokenCollection.Count);
                                DebugLogger.LogInfo("UserName: " + UserName + " userDomain: " + UserDomain);
                                // The session token key is switched to the one stored for the
                                // target server only when the request carries the UI_GUID header.
                                // The user name, domain and server are taken from the stored entry
                                // in either case.
                                TokenKey = tfsServerInfo.TargteServerTokenKey;
                            }
                            userName = tfsServerInfo.UserName;
                            userDomain = tfsServerInfo.Domain;
                            tfsServer = tfsServerUrl;
                            // The recent-projects list is dropped on a server switch, so
                            // AddProjectIntoList later builds a new list for the new server,
                            // starting with the project connected here.
                            recentProjects = null;
                        }
                        else
                        {
                            //Tell UI that User should go to TFS Login page of new Server
                            result = new OperationResult(OperationStatusTypes.ReLogin, "Login to the TFS server first.");
                            return result;
                        }
                    }
                    #endregion

                    #region Determine if data is ready to be cleared (disconnected)

                    //Disconnect to project in old server
                    //This API doesn't make any change for the new project/team..etc, it's safe to just let it run, afterwards to 
                    //reassigned all the valus to indicate that we are in a new context
                    OperationResult disconnectResult = DisconnectCore(projectUri, teamName);
                    // DisconnectCore also returns Success when it has nothing to do (no token key,
                    // or the same project and team). So only a failed Disconnect request stops the
                    // switch; in that case result stays Failed and the project, team and server
                    // properties keep their old values.
                    DebugLogger.LogInfo("##Disconnect Result(" + disconnectResult.OperationStatus + ")");
                    if (disconnectResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        #region Remove background job queue
                        // Each background job has an id entry and a data entry, keyed by the
                        // session token key plus a suffix constant. Removing both for every job
                        // means entries cached under this token before the switch are not read
                        // after it. On a server switch TokenKey may already hold the target
                        // server's key set above.
                        RedisHelper.RemoveFromCache(TokenKey + ALL_BASELINES_JOB_ID);
                        RedisHelper.RemoveFromCache(TokenKey + ALL_BASELINES_JOB);
                        RedisHelper.RemoveFromCache(TokenKey + ALL_MY_REVIEWS_JOB_ID);
                        RedisHelper.RemoveFromCache(TokenKey + ALL_MY_REVIEWS_JOB);
                        RedisHelper.RemoveFromCache(TokenKey + ALL_ASSIGNED_TO_ME_REVIEWS_JOB_ID);
                        RedisHelper.RemoveFromCache(TokenKey + ALL_ASSIGNED_TO_ME_REVIEWS_JOB);
                        RedisHelper.RemoveFromCache(TokenKey + TFS_USERS_INFO_JOB_ID);
                        RedisHelper.RemoveFromCache(TokenKey + TFS_USERS_INFO_JOB);
                        RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_TRACEABILITY_JOB_ID);
                        RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_TRACEABILITY_JOB);
                        RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SIMULATION_JOB_ID);
                        RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SIMULATION_JOB);
                        RedisHelper.RemoveFromCache(TokenKey + WORKITEM_FIELDS_INFO_JOB_ID);
                        RedisHelper.RemoveFromCache(TokenKey + WORKITEM_FIELDS_INFO_JOB);
                        RedisHelper.RemoveFromCache(TokenKey + WORKITEM_STATES_INFO_JOB_ID);
                        RedisHelper.RemoveFromCache(TokenKey + WORKITEM_STATES_INFO_JOB);
                        #endregion


                        #region Clear the data in the local context
                        // Per-project user info is discarded. The identity values captured or
                        // replaced earlier are then written back to the session.
                        UsersInfo = null;
                        #region Restore cached of current state
                        UserName = userName;
                        UserDomain = userDomain;
                        RecentProjects = recentProjects;
                        #endregion

                        //Redirect to new server login that matches Vsts key with current UI guid
                        string currentUiGuid = string.Empty;
                        DebugLogger.LogInfo("cookieTokenKey: "
                        + (string.IsNullOrEmpty(GetTokenValueByUiGuid(currentUiGuid)) ? "empty" : "set") + " TokenCollection.Count:" + TokenCollection.Count);
                        DebugLogger.LogInfo("UserName: " + UserName + " userDomain: " + UserDomain);
                        TokenKey = GetTokenValueByUiGuid(currentUiGuid);
                        string uiGuid = GetCurrentUiGuid(true);

                        //Since tempdata is cleared every call used TempData["Guid"] to get uiguid of current project
                        TempData["Guid"] = uiGuid;
                        #endregion

                        #region Reassign Project/Team/Server data to indicate that we are in the new context

                        // The new server, collection, project and team are written only after the
                        // disconnect succeeded. ConnectToTfsProjectCore reads them from these
                        // properties rather than from parameters, so this block must run before
                        // it.
                        TfsServerURL = tfsServerUrl;
                        GetTfsServerInstanceId(tokenKey, tfsServerUrl);

                        // The collection name is normalised against the server captured earlier:
                        // the target URL on a server switch, otherwise the current server, which
                        // here equals the requested one ignoring case. A null result is stored as
                        // an empty string.
                        ProjectCollectionName = VstsHandler.GetServerCompatibleCollectionName(tfsServer, collectionName) ?? String.Empty;
                        ProjectUri = projectUri;
                        ProjectName = projectName;
                        // A null team name or team guid is stored as empty. An empty team name
                        // makes the connect step choose the project's default team instead of
                        // TeamGUID.
                        TeamName = String.IsNullOrEmpty(teamName) ? String.Empty : teamName;
                        TeamGUID = String.IsNullOrEmpty(teamGuid) ? String.Empty : teamGuid;
                        // The project root folder is set to the project name; the connect step
                        // sends it as the ScRootFolder header and treats an empty value as not
                        // connectable.
                        ProjectRootFolder = projectName;
                        DebugLogger.LogInfo("##ProjectCollectionName(" + ProjectCollectionName +"),ProjectUri(" + ProjectUri+ "),ProjectName(" + ProjectName+ "),ProjectRootFolder(" + ProjectRootFolder+ ")");
                        //Update User TimeZone offset
                        UserTimeZoneOffset = offset;
                        #endregion

                        #region Connect to Project
                        DebugLogger.LogInfo("##Calling ConnectToTfsProject()");
                        // defaultTeamGuid is the fallback team id. It is used only when the cached
                        // team list for the project has no team flagged as default.
                        result = ConnectToTfsProjectCore(defaultTeamGuid);
                        #endregion
                    }
                    
                    #endregion
                }
                else
                {
                    #region If we are navigating to the same team, no extra action is needed.
                    //Connect to Project
                    if (!string.IsNullOrEmpty(this.ProjectUri) && !string.IsNullOrEmpty(this.TfsServerURL))
                    {
                        // Navigating to the current team makes no service call. It refreshes the
                        // order of the recent-projects list, resets SelectedTab and returns
                        // Success carrying the current UI guid.
                        AddProjectIntoList();
                        result = new OperationResult(OperationStatusTypes.Success, GetCurrentUiGuid(true));
                        SelectedTab = "";
                    }
                   
                    #endregion
                }
                #endregion
            }
            else
            {
                #region Handle Account Change
                //connect to same server
                result = AuthenticateAndConnect(tfsServerUrl, collectionName, projectUri, projectName, teamName, teamGuid, UserTimeZoneOffset,
                    AuthenticateOrConnect.AuthenticateAndConnect);

                // The offset argument is not forwarded on this path; the stored UserTimeZoneOffset
                // is passed instead. On success the UI guid in result.Tag goes to TempData and
                // into this request's UI_GUID header, replacing or adding it, so code running
                // later in the same request sees the new context.
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    this.TempData["Guid"] = result.Tag;
                    //Updating request for project change and page refresh.
                    if (this.Request.Headers.AllKeys.Contains(UI_GUID))
                        this.Request.Headers[UI_GUID] = result.Tag.ToString();
                    else
                        this.Request.Headers.Add(UI_GUID, result.Tag.ToString());
                }
                #endregion
            }

          
            DebugLogger.LogEnd("UserController", "UpdateTfsDataCore");
            return result;
        }
        /// <summary>
        /// Connect API used to load the data.
        /// </summary>
        /// <param name="defaultTeamGuid"></param>
        /// <returns>opeartional status</returns>
        private OperationResult ConnectToTfsProjectCore(string defaultTeamGuid = "")
        {
            // Reads the target context only from session properties. It needs a token key, and the
            // call is made only when the server URL, project URI and root folder are all
            // non-empty. Any exception during the call is turned into a ReLogin result.
            DebugLogger.LogDebug("UserController.ConnectToTfsProject(): Start");
            DebugLogger.LogInfo("##TokenKey(" + (string.IsNullOrEmpty(TokenKey) ? "empty" : "set") + ")");
            OperationResult ret = new OperationResult(OperationStatusTypes.Failed, "Cannot navigate to selected project.");
            // Without a token key nothing is attempted and the initial Failed result with its
            // message is returned.
            if (!string.IsNullOrEmpty(TokenKey))
            {
                
                try
                {
                    string serviceUri = TfsServerURL;
                    string projectUri = ProjectUri;
                    string rootFolder = ProjectRootFolder;
                    DebugLogger.LogInfo("##serviceUri(" + serviceUri+ "),projectUri(" + projectUri+ "),rootFolder(" + rootFolder+ ")");
                    if (!string.IsNullOrEmpty(serviceUri) && !string.IsNullOrEmpty(projectUri) && !string.IsNullOrEmpty(rootFolder))
                    {
                        TfsProjectInfo tfsProjectInfo;
                        string response = string.Empty;

                        // The Connect POST has no body (ContentLength 0); every value travels in
                        // the request headers added below.
                        var request = (HttpWebRequest)WebRequest.Create(new Uri(GetServiceURL(Service.Authenticator) + "/Connect"));
                        request.ContentLength = 0;
                        request.ContentType = "application/json";
                        request.Method = "POST";

                        request.Credentials = CredentialCache.DefaultNetworkCredentials;
                        // Unless the configuration has the Vso state, the server URL is rebuilt
                        // with the collection name before being sent. Only the local copy changes;
                        // TfsServerURL keeps its value.
                        if (!CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso))
                        {
                            serviceUri = VstsHandler.GetServerCompatibleUrl(serviceUri, ProjectCollectionName);
                        }
                        string connectedTeamGuid = string.Empty;
                        // connectedTeamGuid is still empty at this check, so TeamName alone
                        // decides the branch. An empty name resolves the project's default team;
                        // otherwise the session's TeamGUID is used.
                        if ((string.IsNullOrEmpty(TeamName)) && string.IsNullOrEmpty(connectedTeamGuid))
                        {
                            MvcApplication.AppInsights.TrackEvent("Teams Support - Project Connection", new Dictionary<string, string> { { "Module", "Team Support" } });
                            // When the team cache holds this project, the default team is the
                            // first team flagged IsDefaultTeam, or defaultTeamGuid if none is
                            // flagged; a null team collection leaves the guid empty. Without a
                            // cache entry, LoadProjectAndTeamCollection loads the lists first and
                            // returns the default team it finds, or empty.
                            if (TfsTeamsCollection != null && TfsTeamsCollection.ContainsKey(projectUri))
                            {
                               TfsTeamCollection teamCollection = TfsTeamsCollection[projectUri];

                                if (teamCollection != null)
                                {
                                    var teamInfo = teamCollection.Find(delegate (TfsTeam team)
                                    {
                                        return team.IsDefaultTeam == true;
                                    });
                                    if (teamInfo == null)
                                        connectedTeamGuid = defaultTeamGuid;
                                    else
                                        connectedTeamGuid = teamInfo.TeamId.ToString();

                                }

                            }
                            else
                            {
                                //load project and teams list
                                connectedTeamGuid = LoadProjectAndTeamCollection(projectUri, ProjectCollectionName, connectedTeamGuid, GetCurrentUiGuid(true));
                            }

                        }
                        else
                        {
                            MvcApplication.AppInsights.TrackEvent("Teams Support - Team Connection", new Dictionary<string, string> { { "Module", "Team Support" } });
                            connectedTeamGuid = TeamGUID;
                        }
                        //Fetch Server GUID
                        string serverUriId = GetServerUriId();

                        // The server URL, server id, root folder and collection name are
                        // URL-encoded, while the project URI and team guids are sent as they are.
                        // connectedteamfolder gets TeamGUID, which is empty on the default-team
                        // path, while connectedteamguid carries the resolved team id.
                        request.Headers.Add("tokenkey", TokenKey);
                        request.Headers.Add("SetServerUri", HttpUtility.UrlEncode(serviceUri));
                        request.Headers.Add("SetServerUriId", HttpUtility.UrlEncode(serverUriId));
                        request.Headers.Add("SetProjectUri", projectUri);
                        request.Headers.Add("ScRootFolder", HttpUtility.UrlEncode(rootFolder));
                        request.Headers.Add("connectedteamfolder", TeamGUID);
                        request.Headers.Add("connectedteamguid", connectedTeamGuid);
                        request.Headers.Add("SetCollectionName", HttpUtility.UrlEncode(ProjectCollectionName));
                        request.Headers.Add("isTfsUserStakeholder", Convert.ToString(IsTfsUserStakeHolder));
                        request.Headers.Add("runConnectionTask", Convert.ToString(true));

                        // A non-OK status is turned into an HttpException. GetResponse itself
                        // throws a WebException for error statuses, and both kinds end in the
                        // catch below as ReLogin.
                        using (var webResponse = request.GetResponse() as HttpWebResponse)
                        {
                            if (webResponse.StatusCode != HttpStatusCode.OK)
                                throw new HttpException((int)webResponse.StatusCode, webResponse.StatusDescription);

                            response = webResponse.StatusDescription;
                            using (Stream receiveStream = webResponse.GetResponseStream())
                            {
                                // The body is read as UTF-8 JSON into TfsProjectInfo.
                                // isProjectConnected is set as soon as this succeeds, before the
                                // info is stored on the session.
                                tfsProjectInfo = CommonUtility.Deserialize<TfsProjectInfo>(new StreamReader(receiveStream, Encoding.UTF8).ReadToEnd());

                                //Update Project Connection Status
                                isProjectConnected = true;
                            }
                        }
                        this.TfsProjectInfo = tfsProjectInfo;

                        //Clear ImageFigure Color should work after reassigning color to Cluster
                        if (this.ColorCodeDictionary == null)
                            LoadColorCodeMappingXml();

                        DebugLogger.LogInfo("##tfsProjectInfo.ProjectName(" + tfsProjectInfo.ProjectName + ")");

                        //Store Recently Opened document list in Session
                        AddProjectIntoList();
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogDebug("UserController.ConnectToTfsProject(): End");
                    bool showInAlert = true;
                    // ReportException sets showInAlert to say whether its message should be shown
                    // directly. Either way the result is ReLogin; when it is not shown directly,
                    // the common default error code becomes the status text and the message is
                    // attached separately.
                    string errorMessage = ExceptionHelper.ReportException(ex, ref showInAlert);

                    if (showInAlert)
                        ret = new OperationResult(OperationStatusTypes.ReLogin, errorMessage.ToString());
                    else
                    {
                        ret = new OperationResult(OperationStatusTypes.ReLogin, WAStatusCode.CommonDefaultError) { Message = errorMessage.ToString() };
                    }

                    return ret;
                }

                DebugLogger.LogDebug("UserController.ConnectToTfsProject(): End");
                // Success carries the current UI guid as its tag, which UpdateTfsDataCore passes
                // back to its caller.
                ret = new OperationResult(OperationStatusTypes.Success, GetCurrentUiGuid(true));
                return ret;
            }
            
            DebugLogger.LogDebug("UserController.ConnectToTfsProject(): End");
            return ret;
            
        }
        /// <summary>
        /// Calls GetProjectCollection with the guid of the collection whose name matches
        /// projectCollectionName, when one is found, and then with projectUri. It then reads
        /// TfsTeamsCollection for the project and returns the id of its default team. When no
        /// default team is found, or anything throws, the incoming teamGuid is returned; errors are
        /// logged and not rethrown, so the connect can continue.
        /// </summary>
        private string LoadProjectAndTeamCollection(string projectUri, string projectCollectionName, string teamGuid, string uiGuid)
        {
            DebugLogger.LogDebug("UserController.LoadProjectAndTeamCollection(): Start");

            try
            {
                var allProjectCollections = AllProjectCollections;
                if (allProjectCollections != null)
                {
                    // The collection name must match exactly, with case. A miss yields a default
                    // KeyValuePair whose Key is null, which the check below relies on.
                    KeyValuePair<ProjectNode, ProjectNodeCollection> projectCollection = allProjectCollections.ToList().Find(delegate (KeyValuePair<ProjectNode, ProjectNodeCollection> pc)
                                                                                                  {
                                                                                                      return pc.Key.Name == projectCollectionName;
                                                                                                  });
                    if (projectCollection.Key != null)
                    {
                        GetProjectCollection(projectCollection.Key.CollectionGuid.ToString(), uiGuid);
                    }

                    GetProjectCollection(projectUri, uiGuid);

                    if (TfsTeamsCollection != null && TfsTeamsCollection.ContainsKey(projectUri))
                    {
                        TfsTeamCollection teamCollection = TfsTeamsCollection[projectUri];

                        if (teamCollection != null)
                        {
                            var teamInfo = teamCollection.Find(delegate (TfsTeam team) { return team.IsDefaultTeam == true; });
                            if (teamInfo != null)
                                teamGuid = teamInfo.TeamId.ToString();

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("UserController.LoadProjectAndTeamCollection(): End");
            return teamGuid;
        }
        /// <summary>
        /// Returns Success unless the Disconnect request fails. No request is sent when there is no
        /// token key, or when both the project URI and the team name match the current ones,
        /// ignoring case. A null current ProjectUri counts as no project change, so only a
        /// team-name difference triggers the call then.
        /// </summary>
        private OperationResult DisconnectCore(string projectUri,string teamName)
        {
            DebugLogger.LogDebug("UserController.Disconnect(): Start");
            var ret = new OperationResult(OperationStatusTypes.Success);

            if (!string.IsNullOrEmpty(TokenKey))
            {
               if ((ProjectUri != null && string.Compare(projectUri, ProjectUri, StringComparison.OrdinalIgnoreCase) != 0)|| string.Compare(teamName, TeamName, StringComparison.OrdinalIgnoreCase) != 0)
               {

                    try
                    {
                        // A body-less GET to the Authenticator's Disconnect endpoint, identified
                        // only by the token key. The returned status description is placed in
                        // ViewBag.Result.
                        var request = (HttpWebRequest)WebRequest.Create(new Uri(GetServiceURL(Service.Authenticator) + "/Disconnect"));

                        request.ContentType = "application/json";
                        request.Method = "GET";
                        request.ContentLength = 0;
                        request.Credentials = CredentialCache.DefaultNetworkCredentials;
                        request.Headers.Add("tokenkey", TokenKey);
                        string response;

                        using (var webResponse = request.GetResponse() as HttpWebResponse)
                        {
                            if (webResponse.StatusCode != HttpStatusCode.OK)
                                throw new HttpException((int)webResponse.StatusCode, webResponse.StatusDescription);

                            response = webResponse.StatusDescription;
                        }
                        ViewBag.Result = response;
                    }
                    catch (Exception ex)
                    {
                        // Failures are reported and logged but not rethrown. The Failed result
                        // makes UpdateTfsDataCore skip the context switch.
                        ret = new OperationResult(OperationStatusTypes.Failed);

                        ExceptionHelper.ReportException(ex);
                        DebugLogger.LogError(ex, "UserController.Disconnect(): Exception Occured");
                    }
                }
            }

            DebugLogger.LogDebug("UserController.Disconnect(): End");
            return ret;
        }
      
        #endregion
        #region VerifyProjectIsSame
       
       /// <summary>
        /// This call checks if User has opened same project afresh or had GetLatest. Accordingly 
        /// update user RecentList.
        /// User is connected to the team other than the team selected from the 
        /// Recent list.To overcome this scenario, team guid is added to check if both project and
        /// team are same
        /// </summary>
        /// <param name="serverUrl"></param>
        /// <param name="collectionName"></param>
        /// <param name="projectName"></param>
        /// <param name="userName"></param>
        /// <param name="domain"></param>
        /// <param name="teamName"></param>
        /// <param name="teamGuid"></param>
        /// <returns></returns>
        public JsonResult VerifyProjectIsSame(string serverUrl, string collectionName, string projectName,
                 string userName, string domain, string teamName, string teamGuid)
        {
            // sameProject requires all seven values to match exactly, with case, unlike the
            // case-insensitive comparisons in UpdateTfsDataCore. On a mismatch with no token key
            // the client is told to log out and gets empty context values. Otherwise it gets the
            // session's current context, with sameUser worked out from user name and domain only.
            if (serverUrl == TfsServerURL && collectionName == ProjectCollectionName && projectName == ProjectName &&
                userName == UserName && domain == UserDomain && TeamName == teamName && TeamGUID == teamGuid)
            {
                return Json(new { sameProject = true, logout = false, 
                    sameUser = true, serverUrl = TfsServerURL, collectionName = ProjectCollectionName, projectName = ProjectName,
                    teamGuid = TeamGUID}, JsonRequestBehavior.AllowGet);
            }

            if (string.IsNullOrEmpty(TokenKey))
                return Json(new { sameProject = false, logout = true, sameUser = true, serverUrl = string.Empty, collectionName = string.Empty, projectName = string.Empty, teamGuid = string.Empty }, JsonRequestBehavior.AllowGet);

            return Json(new
            {
                sameProject = false,
                logout = false,
                sameUser = userName == UserName && domain == UserDomain,
                serverUrl = TfsServerURL,
                collectionName = ProjectCollectionName,
                projectName = ProjectName,
                teamGuid =TeamGUID
            }, JsonRequestBehavior.AllowGet);
        }
        #endregion

        /// <summary>
        /// Same three-way answer for the user alone. A match returns sameUser true, and a mismatch
        /// with no token key returns logout. Otherwise sameUser comes out false, because the same
        /// test already failed above.
        /// </summary>
        public JsonResult VerifyUserIsSame(string userName, string domain)
        {
            if (userName == UserName && domain == UserDomain)
            {
                return Json(new { sameUser = true, logout = false }, JsonRequestBehavior.AllowGet);
            }

            if (string.IsNullOrEmpty(TokenKey))
                return Json(new { sameUser = false, logout = true }, JsonRequestBehavior.AllowGet);

            return Json(new { sameUser = userName == UserName && domain == UserDomain, logout = false }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Keeps the most recent project and team at index 0 of the session's recent list. An entry
        /// with the same collection, project and team name (invariant culture, ignoring case) is
        /// removed, a fresh one is inserted at the front, and the list is trimmed to
        /// UIUtility.GetRecentProjectsCount. Nothing is recorded while ProjectName is empty.
        /// </summary>
        private void AddProjectIntoList()
        {
            if (string.IsNullOrEmpty(ProjectName))
                return;
            RecentProject project = new RecentProject();
            project.CollectionName = ProjectCollectionName;
            project.ProjectUri = ProjectUri;
            project.ProjectName = ProjectName;
            project.TeamName = TeamName ?? string.Empty;
            project.TeamGUID = TeamGUID ?? string.Empty;
            project.ProjectConnectDateTime = DateTime.Now;
            project.ProjectConnectDateTimeString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            RecentProjectCollection recentProjects = RecentProjects;
            if (recentProjects == null)
            {
                recentProjects = new RecentProjectCollection();
                // ProjectID is set here only for the first entry; GetRecentProjects renumbers
                // every entry by position each time it serves the list.
                project.ProjectID = 1;
                recentProjects.Add(project);
            }
            else
            {
                string collectionName = ProjectCollectionName;
                string pName = ProjectName;
                string teamName = TeamName;
                int index = recentProjects.FindIndex(
                    delegate (RecentProject item)
                    {
                        return (item.CollectionName.Equals(collectionName, StringComparison.InvariantCultureIgnoreCase))
                            && (item.ProjectName.Equals(pName, StringComparison.InvariantCultureIgnoreCase))
                            && (item.TeamName.Equals(teamName, StringComparison.InvariantCultureIgnoreCase));
                    }
                    );

                //Remove already existing project from list and create a new entry.
                if (index != -1)
                    recentProjects.RemoveAt(index);

                recentProjects.Insert(0, project);
                //Update Recently Connected Projects
                int recentProjectsCount = UIUtility.GetRecentProjectsCount();
                // Only the entry at the limit index is removed. With a limit of 5 and 5 stored
                // entries, inserting a sixth makes the count 6 and drops index 5, the oldest. When
                // an existing entry was removed first, the count does not change and nothing is
                // trimmed.
                if (recentProjects.Count > recentProjectsCount)
                    recentProjects.RemoveAt(recentProjectsCount);
            }

            // Assigned back so that a list created above also reaches the RecentProjects property.
            RecentProjects = recentProjects;
        }

        /// <summary>
        /// On each call, recomputes every entry's relative age and renumbers ProjectID from 1 in
        /// list order. Paging and sorting are then applied by Kendo's ToDataSourceResult. A missing
        /// list gives an empty result rather than an error.
        /// </summary>
        public ActionResult GetRecentProjects([DataSourceRequest]DataSourceRequest request)
        {
            RecentProjectCollection recentProjects = RecentProjects ?? new RecentProjectCollection();
            int projectId = 1;
            foreach (RecentProject recentProject in recentProjects)
            {
                // The age is measured from ProjectConnectDateTime after Convert.ToDateTime,
                // against the current local time used by GetHoursAgo.
                recentProject.HoursAgo = GetHoursAgo(Convert.ToDateTime(recentProject.ProjectConnectDateTime));
                recentProject.ProjectID = projectId;
                projectId++;
            }

            return Json(recentProjects.ToDataSourceResult(request));
        }

        /// <summary>
        /// Reports only the largest non-zero unit of the elapsed time. For example, 1 day 5 hours
        /// gives "1 day ago" and 2 hours 30 minutes gives "2 hours ago". Under a minute it falls
        /// through to seconds, so 0.4 seconds gives "0 seconds ago".
        /// </summary>
        private string GetHoursAgo(DateTime value)
        {
            TimeSpan span = DateTime.Now - value;

            if (span.Days > 0)
            {
                if (span.Days == 1)
                    return "1 day ago";
                else
                    return span.Days + " days ago";
            }

            if (span.Hours > 0)
            {
                if (span.Hours == 1)
                    return "1 hour ago";
                else
                    return span.Hours + " hours ago";
            }

            if (span.Minutes > 0)
            {
                if (span.Minutes == 1)
                    return "1 minutes ago";
                else
                    return span.Minutes + " minutes ago";
            }

            if (span.Seconds == 1)
                return "1 seconds ago";
            else
                return span.Seconds + " seconds ago";
        }
        //TokenDiagnostics
        /// <summary>
        /// API to get Project connection and token availability status
        /// </summary>
        /// <returns></returns>
        public JsonResult GetProjectConnectionStatus()
        {
            // Builds a status answer for the client from the project's UI guid, the token key, the
            // project connection status and diagnostics; when diagnostics carry a status, they
            // replace the whole answer.
            DebugLogger.LogStart("UserController", "GetProjectConnectionStatus");
            var isConnected = true;
            var isTokenAvailable = true;
            var message = string.Empty;

            var currentProjectCodeUrl = GetUiGuidOfCurrentProject();
            // .Result blocks the request thread until the asynchronous status check finishes.
            var projectStatus = GetTfsProjectConnectionStatus().Result;

            DiagnosticsData diagnosticsData = GetDiagnosticInfo(true);

            // isTokenAvailable becomes false when the current project has no UI guid, there is no
            // token key, or the status is not Connected.
            if(string.IsNullOrEmpty(currentProjectCodeUrl) || string.IsNullOrEmpty(this.TokenKey) || projectStatus != ProjectStatus.Connected)
            {

                isTokenAvailable = false;

            }
            else
            {

                DebugLogger.LogDebug("UiGuid of Current Project " + this.ProjectName + "is " + currentProjectCodeUrl);

                // When all three are present, the current project's UI guid is written into this
                // request's UI_GUID header.
                Request.Headers[UI_GUID] = currentProjectCodeUrl;
            }

            // isConnected turns false only when the status is exactly Disconnected, and only then
            // is a message set.
            if (projectStatus == ProjectStatus.Disconnected)
            {
                isConnected = false;
                message = "Team project is not connected.";

            }

            DebugLogger.LogDebug("Tfs project connection status is " + projectStatus);
            // OAuth validation runs only outside the VstsExtension configuration state and only
            // when the earlier checks passed. Its result then replaces isTokenAvailable.
            if (!CommonUtility.HasConfigurationState(ConfigurationStateFields.VstsExtension) && isTokenAvailable)
            {

                isTokenAvailable = OAuthTokenValidation();

            }
            // A non-empty diagnostics status returns early with the diagnostics instead of the
            // connection and token fields.
            if (!string.IsNullOrEmpty(diagnosticsData.Status))
            {
                DebugLogger.LogEnd("UserController", "GetProjectConnectionStatus");
                return Json(new
                {
                    hasDiagnostics = true,
                    status= diagnosticsData.Status,
                    customData= diagnosticsData.CustomData
                }, JsonRequestBehavior.AllowGet);
            }
            var jsonResult = Json(new
            {
                isConnected = isConnected,
                isTokenAvailable = isTokenAvailable,
                uiGuid = currentProjectCodeUrl,
                message = message
            }, JsonRequestBehavior.AllowGet);
            // MaxJsonLength is raised to int.MaxValue so the serializer's default length limit
            // cannot reject a large answer.
            jsonResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogEnd("UserController", "GetProjectConnectionStatus");

            return jsonResult;
        }

        #region Token Validation using Oauth

        /// <summary>
        /// Builds a token info from the first values of the request's localVsoAccessToken and
        /// tokenValidTo headers and checks it with IsTokenValid. The check runs only when the
        /// session already holds an OAuth token key; otherwise the method returns false.
        /// </summary>
        private bool OAuthTokenValidation()
        {
            var isTokenvalid = false;
            string accessToken = string.Empty;
            string[] customHeaders = Request.Headers.GetValues("localVsoAccessToken");
            if (customHeaders != null && customHeaders.Length > 0)
            {
                accessToken = customHeaders[0];
            }
            string tokenValidTo = string.Empty;
            customHeaders = Request.Headers.GetValues("tokenValidTo");
            if (customHeaders != null && customHeaders.Length > 0)
            {
                tokenValidTo = customHeaders[0];
            }

            DateTime tokenValidToDate = DateTime.Now;
            // The expiry is parsed with the invariant culture. When the header is missing or
            // cannot be parsed, TryParse sets the value to DateTime.MinValue, replacing the
            // DateTime.Now assigned above.
            DateTime.TryParse(tokenValidTo, CultureInfo.InvariantCulture, DateTimeStyles.None, out tokenValidToDate);

            if (OAuthAccessTokenInfo != null && !string.IsNullOrEmpty(OAuthAccessTokenInfo.OAuthTokenKey))
            {
                OAuthAccessTokenInfo oauthTokenInfo = new OAuthAccessTokenInfo();
                oauthTokenInfo.OAuthTokenKey = accessToken;
                oauthTokenInfo.OAuthTokenExpireDateTime = tokenValidToDate;
                isTokenvalid = IsTokenValid(oauthTokenInfo);
            }

            return isTokenvalid;
        }
        #endregion

    }
}
