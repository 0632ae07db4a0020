/*
 * Connects the user's browser tab to a project and team, and lists the collections, projects and
 * teams he can choose from, all through calls to the services that carry the user's token in a
 * tokenkey header. AuthenticateAndConnect passes the server, collection, project and team to the
 * authenticator as request headers. On success it copies the answered TfsProjectInfo, token and
 * project names into the controller's state. OAuthAndConnect must first set ProjectCollectionId
 * and the OAuth token info, because AuthenticateAndConnect reads them. GetProjectCollection and
 * TeamCollection turn the server's folders, projects and teams into ProjectNode trees, and
 * ConnectSecondaryProject attaches another project beside the connected one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// The user's way to a project: the collections and teams of his server, and the connection of a
    /// browser tab to a project and team through the services' authenticator.
    /// </summary>
    public partial class UserController
    {
        /// <summary>
        /// Signs in again if needed and connects the current tab to the project and team; the result's Tag
        /// is the tab's UI guid.
        /// </summary>
        public OperationResult AuthenticateAndConnect(string tfsServerUrl, string collectionName, string projectUri = null, string ProjectName = null,
            string teamName = null, string SelectedTeam = null, float UserTimeZoneOffset = 0, AuthenticateOrConnect authOrConnect = AuthenticateOrConnect.AuthenticateAndConnect)
        {
            // The matching LogEnd sits in the finally block, so the end is logged on every path,
            // including the early failure return and the catch.
            DebugLogger.LogStart("UserController", "AuthenticateAndConnect");
            try
            {
                // Server and collection are stored before the call, so they stay set even when the
                // sign-in then fails.
                TfsServerURL = tfsServerUrl;
                ProjectCollectionName = collectionName;
                using (HttpClient client = CreateAuthenticatorClient(TokenKey))
                {
                    client.DefaultRequestHeaders.Add("SetServerUri", HttpUtility.UrlEncode(tfsServerUrl));
                    // TrimEnd keeps a single slash between server and collection, whether or not
                    // the server URL ends in '/'.
                    client.DefaultRequestHeaders.Add("ServerUriWithCollection", HttpUtility.UrlEncode(tfsServerUrl.TrimEnd('/') + "/" + collectionName));
                    client.DefaultRequestHeaders.Add("SetServerUriId", HttpUtility.UrlEncode(GetServerUriId()));
                    client.DefaultRequestHeaders.Add("SetCollectionName", HttpUtility.UrlEncode(collectionName));
                    // This header comes from the stored ProjectCollectionId, which OAuthAndConnect
                    // sets just before calling; a null id is sent as an empty header.
                    client.DefaultRequestHeaders.Add("collectionId", ProjectCollectionId ?? string.Empty);
                    // Null arguments become empty headers; the uri and team guid go as given,
                    // while the names are URL-encoded.
                    client.DefaultRequestHeaders.Add("SetProjectUri", projectUri ?? string.Empty);
                    client.DefaultRequestHeaders.Add("ScRootFolder", HttpUtility.UrlEncode(ProjectName ?? string.Empty));
                    client.DefaultRequestHeaders.Add("connectedteamfolder", HttpUtility.UrlEncode(teamName ?? string.Empty));
                    client.DefaultRequestHeaders.Add("connectedteamguid", SelectedTeam ?? string.Empty);
                    // Invariant culture keeps an offset such as 5.5 written as "5.5" even when the
                    // thread culture uses a decimal comma.
                    client.DefaultRequestHeaders.Add("offset", UserTimeZoneOffset.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    // flagType carries the enum's integer value, which tells the authenticator
                    // whether to sign in, connect, or do both.
                    HttpResponseMessage response = client.PostAsync(GetServiceURL(Service.Authenticator) + "/AuthenticateAndConnect?flagType=" + (int)authOrConnect, new StringContent(string.Empty)).Result;
                    // A failed status returns before any project or sign-in state below is
                    // touched.
                    if (!response.IsSuccessStatusCode)
                        return new OperationResult(OperationStatusTypes.Failed) { Message = response.ReasonPhrase };
                    TfsProjectInfo projectInfo = response.Content.ReadAsAsync<TfsProjectInfo>().Result;
                    // A null body leaves TfsProjectInfo, TokenKey, ProjectUri and ProjectName as
                    // they were, but the team and the signed-in flags below are still set.
                    if (projectInfo != null)
                    {
                        TfsProjectInfo = projectInfo;
                        // An empty token in the answer keeps the current one rather than clearing
                        // it.
                        if (!string.IsNullOrEmpty(projectInfo.TokenKey))
                            TokenKey = projectInfo.TokenKey;
                        // The service's values win, and the caller's arguments fill in when the
                        // service leaves them null.
                        ProjectUri = projectInfo.ProjectUri ?? projectUri;
                        // "this." is needed because the ProjectName parameter hides the property
                        // of the same name.
                        this.ProjectName = projectInfo.ProjectName ?? ProjectName;
                    }
                    TeamName = teamName;
                    TeamGUID = SelectedTeam;
                    IsUserLoggedIn = true;
                    // AuthenticateOnly signs the user in without marking a project as connected;
                    // both other flags mark it connected.
                    isProjectConnected = authOrConnect != AuthenticateOrConnect.AuthenticateOnly;
                    return new OperationResult(OperationStatusTypes.Success, GetCurrentUiGuid(true));
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown while waiting on .Result, becomes a Failed
                // result carrying the exception's message.
                DebugLogger.LogError(ex);
                return new OperationResult(OperationStatusTypes.Failed) { Message = ex.Message };
            }
            finally
            {
                DebugLogger.LogEnd("UserController", "AuthenticateAndConnect");
            }
        }

        /// <summary>
        /// As AuthenticateAndConnect, signing in with the user's OAuth token.
        /// </summary>
        private OperationResult OAuthAndConnect(UserModels userModels, string tfsServerUrl, string collectionName, string collectionId, string projectId,
            string rootFolder, string teamFolder, string teamId, float offset, AuthenticateOrConnect authOrConnect)
        {
            // Must run before the call below, because AuthenticateAndConnect sends
            // ProjectCollectionId as its collectionId header.
            ProjectCollectionId = collectionId;
            // With no user model, the token is null and the expiry falls back to
            // DateTime.MaxValue, so a missing expiry never runs out.
            OAuthAccessTokenInfo = new OAuthAccessTokenInfo { OAuthTokenKey = userModels?.OAuthAccessToken, OAuthTokenExpireDateTime = userModels?.OAuthTokenExpireDateTime ?? DateTime.MaxValue };
            // Arguments map by position: projectId to projectUri, rootFolder to ProjectName,
            // teamFolder to teamName, and teamId to SelectedTeam.
            return AuthenticateAndConnect(tfsServerUrl, collectionName, projectId, rootFolder, teamFolder, teamId, offset, authOrConnect);
        }

        /// <summary>The teams of a project of a collection, as project tree nodes.</summary>
        public ProjectNodeCollection TeamCollection(string collectionGuid, string projectId)
        {
            // This stays empty when the call fails.
            var teams = new ProjectNodeCollection();
            using (HttpClient client = CreateAuthenticatorClient(TokenKey))
            {
                // projectName is sent empty, so the team list is picked by the project uri alone.
                HttpResponseMessage response = client.GetAsync(GetServiceURL(Service.Server) + "/projectfolders/" + collectionGuid +
                    "/projects/teams?projectUri=" + HttpUtility.UrlEncode(projectId) + "&projectName=").Result;
                if (!response.IsSuccessStatusCode)
                    return teams;
                // A null body is read as no teams, and each team becomes a node flagged IsTeam.
                foreach (TfsTeam team in response.Content.ReadAsAsync<List<TfsTeam>>().Result ?? new List<TfsTeam>())
                    teams.Add(new ProjectNode { id = team.TeamId.ToString(), Name = team.Name, Description = team.Description, CollectionGuid = team.CollectionId, ProjectUri = team.ProjectUri, IsTeam = true, TeamMemberCount = team.MembersCount });
            }
            return teams;
        }

        /// <summary>
        /// Lists the server's collections with their projects into AllProjectCollections; with a collection id,
        /// only that collection's projects are (re)loaded.
        /// </summary>
        public void GetProjectCollection(string collectionId, string uiGuid)
        {
            // Starts from the existing map, so collections skipped by the filter below keep the
            // projects loaded earlier.
            var all = AllProjectCollections ?? new Dictionary<ProjectNode, ProjectNodeCollection>();
            // A tab's UI guid selects that tab's token; without one, the current TokenKey is used.
            using (HttpClient client = CreateAuthenticatorClient(string.IsNullOrEmpty(uiGuid) ? TokenKey : GetTokenValueByUiGuid(uiGuid)))
            {
                HttpResponseMessage response = client.GetAsync(GetServiceURL(Service.Server) + "/projectfolders").Result;
                if (!response.IsSuccessStatusCode)
                    return;
                foreach (ProjectFolder folder in response.Content.ReadAsAsync<ProjectFolderCollection>().Result ?? new ProjectFolderCollection())
                {
                    // The comparison uses Guid.ToString(), which is lowercase with hyphens, so
                    // collectionId must be given in that form to match.
                    if (!string.IsNullOrEmpty(collectionId) && folder.CollectionGuid.ToString() != collectionId)
                        continue;
                    var projects = new ProjectNodeCollection();
                    // One more request is made per collection that passes the filter.
                    HttpResponseMessage projectsResponse = client.GetAsync(GetServiceURL(Service.Server) + "/projectfolders/" + folder.CollectionGuid + "/projects?onlyGit=false&getCredentialsFromSettings=false").Result;
                    // When the projects call fails, the empty list still replaces that
                    // collection's entry below.
                    if (projectsResponse.IsSuccessStatusCode)
                        foreach (Project project in projectsResponse.Content.ReadAsAsync<ProjectCollection>().Result ?? new ProjectCollection())
                            projects.Add(new ProjectNode { id = project.ProjectUri?.ToString(), Name = project.Name, ProjectUri = project.ProjectUri?.ToString(), CollectionGuid = folder.CollectionGuid, IsProject = true, ProcessTemplateName = project.ProcessTemplateName });
                    // The node already in the map for this collection guid is reused, so the new
                    // list replaces the old one under the same key; the reused node's name and
                    // description are not refreshed.
                    ProjectNode collection = all.Keys.FirstOrDefault(c => c.CollectionGuid == folder.CollectionGuid)
                        ?? new ProjectNode { id = folder.CollectionGuid.ToString(), Name = folder.Name, Description = folder.Description, CollectionGuid = folder.CollectionGuid, hasChildren = true };
                    all[collection] = projects;
                }
            }
            // When the folder call fails, the method returns before this line and
            // AllProjectCollections is left unchanged.
            AllProjectCollections = all;
        }

        /// <summary>Remembers which project the tab's UI guid is connected to.</summary>
        private void SaveConnectionInfoAginstUiGuid(string tfsProjectId)
        {
            // Nothing is stored when either the UI guid or the project id is empty.
            string uiGuid = GetCurrentUiGuid(true);
            if (!string.IsNullOrEmpty(uiGuid) && !string.IsNullOrEmpty(tfsProjectId))
                Session["ConnectionInfo_" + uiGuid] = tfsProjectId;
        }
            /// <summary>
        /// Connects a second project (another team, collection or server) to the session beside the
        /// current one; the result's Data is the TfsProjectInfo whose SecondaryProjectGuid names it.
        /// </summary>
        public JsonResult ConnectSecondaryProject(string projectUri, string serverUrl, string rootFolder, string collectionName,
            string sourceServerUrl, string sourceTeamGuid, string teamName, string teamGuid)
        {
            DebugLogger.LogStart("UserController", "ConnectSecondaryProject");
            TfsProjectInfo projectInfo = null;
            // Uses the token saved for the target server when there is one; otherwise it uses the
            // current session token.
            string tokenKey = UserTokensWithTfsServer.ContainsKey(serverUrl) ? UserTokensWithTfsServer[serverUrl].TargteServerTokenKey : TokenKey;
            // A plain client, so unlike CreateAuthenticatorClient no JSON Accept header is added.
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                client.DefaultRequestHeaders.Add("SetServerUri", HttpUtility.UrlEncode(serverUrl));
                client.DefaultRequestHeaders.Add("SetDefaultServerUri", HttpUtility.UrlEncode(serverUrl));
                client.DefaultRequestHeaders.Add("SetSourceServerUri", HttpUtility.UrlEncode(sourceServerUrl));
                client.DefaultRequestHeaders.Add("SetProjectUri", projectUri);
                client.DefaultRequestHeaders.Add("ScRootFolder", HttpUtility.UrlEncode(rootFolder));
                client.DefaultRequestHeaders.Add("collectionName", HttpUtility.UrlEncode(collectionName));
                client.DefaultRequestHeaders.Add("connectedteamfolder", HttpUtility.UrlEncode(teamName ?? string.Empty));
                client.DefaultRequestHeaders.Add("connectedteamguid", teamGuid ?? string.Empty);
                // The address is built from ServiceAddress directly, not from GetServiceURL.
                HttpResponseMessage response = client.PostAsync(ServiceAddress + "/Services/AuthenticationService.svc/ConnectSecondaryProject", new StringContent(string.Empty)).Result;
                if (response.IsSuccessStatusCode)
                {
                    projectInfo = response.Content.ReadAsAsync<TfsProjectInfo>().Result;
                }
                else
                {
                    // On failure the service's body is logged and projectInfo stays null, so the
                    // JSON data is null.
                    DebugLogger.LogError(response.Content.ReadAsStringAsync().Result);
                }
            }
            DebugLogger.LogEnd("UserController", "ConnectSecondaryProject");
            return Json(projectInfo, JsonRequestBehavior.AllowGet);
        }
    }
}
