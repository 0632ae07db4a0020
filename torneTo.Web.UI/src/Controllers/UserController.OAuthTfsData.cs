/*
 * Switches the signed-in user's session to a chosen collection, project and team. When
 * isProjectConnected is false, it runs DisconnectCore, clears the per-token Redis job entries and
 * session state, and then POSTs the new selection to the Authenticator service's Connect endpoint.
 * When it is true, it hands off to OAuthAndConnect and copies the resulting tag into TempData and
 * the request's UI_GUID header. Both paths record the team settings and return a Success result
 * whose tag is the UI guid. The isProjectConnected field carries state between calls: a successful
 * Connect sets it, which sends the next call down the OAuthAndConnect branch.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using System.Web.Security;
using torneTo.Web.UI.Utilities;

namespace torneTo.Web.UI.Controllers
{
    public partial class UserController : BaseController
    {
        #region Private Methods               

        /// <summary>
        /// Update the user data for OAuth case
        /// </summary>
        /// <param name="userModels"></param>
        /// <param name="collectionName"></param>
        /// <param name="projectId"></param>
        /// <param name="rootFolder"></param>
        /// <param name="offset"></param>        
        /// <returns></returns>
        private OperationResult OAuthUpdateTFSData(UserModels userModels, string collectionName, string collectionId, string projectId, string teamId, string teamFolder, string teamName, string rootFolder, float offset, bool autoConnect, bool isDefaultTeam)
        {
            DebugLogger.LogDebug("UserController.OAuthUpdateTFSData(): Start");

            string guid = null;
            // Stays null unless a later branch assigns it, so a failed disconnect makes the method
            // return null.
            OperationResult operationResult = null;

            OperationResult disconnectResult = null;
            if (!isProjectConnected)
            {
                        // Only a Success status from this call lets the cache clearing and the
                        // reconnect run; any other status skips straight to the final log and
                        // return.
                        disconnectResult = DisconnectCore(projectId, teamName);                        
                        DebugLogger.LogInfo("##Disconnect Result(" + disconnectResult.OperationStatus + ")");
                        if (disconnectResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            // These cached jobs are keyed by TokenKey alone, with no project or
                            // team in the key. Each job has an _ID entry and a result entry, and
                            // both are removed so work cached for the previous project is not read
                            // after the switch.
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

                            // Cleared before reconnecting; TfsProjectInfo is only filled again if
                            // the Connect response carries a non-empty body.
                            UsersInfo = null;
                            TfsProjectInfo = null;
                            // A null normalized collection name becomes an empty string, so the
                            // SetCollectionName header below never receives null.
                            ProjectCollectionName = VstsHandler.GetServerCompatibleCollectionName(TfsServerURL, collectionName) ?? string.Empty;
                            ProjectUri = projectId;
                            ProjectName = rootFolder;
                            ProjectRootFolder = rootFolder;                            
                            // The guid is kept in TempData and later returned as the result tag.
                            guid = GetCurrentUiGuid(true);
                            base.TempData["Guid"] = guid;
                            IsDefaultTeam = isDefaultTeam;
                            TeamGUID = teamId;
                            
                            // For the default team, TeamName is stored as empty rather than as the
                            // passed name.
                            if (!isDefaultTeam)
                            {
                                TeamName = teamName;
                            }
                            else
                            {
                                TeamName = string.Empty;
                            }

                            DebugLogger.LogInfo("##ProjectCollectionName(" + ProjectCollectionName + "),ProjectUri(" + ProjectUri + "),ProjectName(" + ProjectName + "),ProjectRootFolder(" + ProjectRootFolder + "), TeamGUID(" + teamId + ")");
                            UserTimeZoneOffset = offset;

                            try
                            {
                                // The body is empty (ContentLength 0), so every parameter travels
                                // in request headers.
                                HttpWebRequest connectRequest = (HttpWebRequest)WebRequest.Create(new Uri(GetServiceURL(Service.Authenticator) + "/Connect"));
                                connectRequest.ContentLength = 0;
                                connectRequest.ContentType = "application/json";
                                connectRequest.Method = "POST";
                                connectRequest.Credentials = CredentialCache.DefaultNetworkCredentials;

                                string serverName = TfsServerURL;
                                // The collection is folded into the server URL only when the
                                // server is not VSTS-connected and no Tfs configuration state
                                // exists; otherwise TfsServerURL is sent as is.
                                if (!VstsHandler.IsVstsConnected(serverName) && !torneTo.Web.Common.CommonUtility.HasConfigurationState(ConfigurationStateFields.Tfs))
                                {
                                    serverName = VstsHandler.GetServerCompatibleUrl(serverName, collectionName);
                                }
                                var serverUriId = GetServerUriId();
                                // Server URI, root folder, team folder and collection name are
                                // URL-encoded because they can contain characters not allowed in
                                // headers. The GUID-style ids are sent raw.
                                connectRequest.Headers.Add("tokenkey", TokenKey);
                                connectRequest.Headers.Add("SetServerUri", System.Web.HttpUtility.UrlEncode(serverName));
                                connectRequest.Headers.Add("SetServerUriId", HttpUtility.UrlEncode(serverUriId));
                                connectRequest.Headers.Add("SetProjectUri", projectId);
                                connectRequest.Headers.Add("ScRootFolder", System.Web.HttpUtility.UrlEncode(rootFolder));

                                connectRequest.Headers.Add("connectedteamguid", teamId);
                                connectRequest.Headers.Add("connectedteamfolder", System.Web.HttpUtility.UrlEncode(teamFolder));
                                connectRequest.Headers.Add("collectionId", collectionId);
                                // Convert.ToString on a bool yields "True" or "False".
                                connectRequest.Headers.Add("isTfsUserStakeholder", Convert.ToString(IsTfsUserStakeHolder));
                                connectRequest.Headers.Add("runConnectionTask", Convert.ToString(true));
                                // The collection name is sent as normalized above.
                                connectRequest.Headers.Add("SetCollectionName", System.Web.HttpUtility.UrlEncode(ProjectCollectionName));

                                // 600000 ms is a ten-minute timeout, covering the connection task
                                // the service is asked to run.
                                connectRequest.Timeout = 600000;

                                TfsProjectInfo tfsProjectInfo = null;
                                using (HttpWebResponse connectResponse = connectRequest.GetResponse() as HttpWebResponse)
                                {
                                    // HttpWebRequest throws a WebException for error status codes,
                                    // so those reach the catch block below. This else branch only
                                    // sees non-OK statuses that do not throw.
                                    if (connectResponse.StatusCode == HttpStatusCode.OK)
                                    {
                                        var responseString = connectResponse.StatusDescription;
                                        using (var responseStream = connectResponse.GetResponseStream())
                                        {
                                            // The status description assigned above is overwritten
                                            // by the body. An empty body leaves tfsProjectInfo
                                            // null, so ProjectUri keeps the projectId set earlier.
                                            responseString = new StreamReader(responseStream, Encoding.UTF8).ReadToEnd();
                                            if (!string.IsNullOrEmpty(responseString))
                                            {
                                                tfsProjectInfo = torneTo.Web.Common.CommonUtility.Deserialize<TfsProjectInfo>(responseString);
                                            }
                                        }

                                        DefaultWorkItemType = null; //since it was causing an issue when we move from one team to another.
                                        if (tfsProjectInfo != null)
                                        {
                                            TfsProjectInfo = tfsProjectInfo;
                                            // The service's ProjectUri replaces the one passed in.
                                            ProjectUri = tfsProjectInfo.ProjectUri;
                                        }

                                        var tag = guid;
                                        // Marks the session as connected; later calls then take
                                        // the OAuthAndConnect branch.
                                        isProjectConnected = true;
                                        operationResult = new OperationResult(OperationStatusTypes.Success, tag);
                                    }
                                    else
                                    {
                                        operationResult = new OperationResult(OperationStatusTypes.Failed, connectResponse.StatusDescription);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // This path returns early, so the End debug line is written here
                                // instead of at the bottom.
                                DebugLogger.LogError(e);
                                DebugLogger.LogDebug("UserController.OAuthUpdateTFSData(): End");
                                bool IsHandled = true;
                                // ReportException may clear IsHandled through the ref argument.
                                // Both outcomes return ReLogin; the unhandled case adds an
                                // Unauthorized code and puts the report in Message.
                                var returnjson = ExceptionHelper.ReportException(e, ref IsHandled);
                                if (IsHandled)
                                    operationResult = new OperationResult(OperationStatusTypes.ReLogin, returnjson);
                                else
                                    operationResult = new OperationResult(OperationStatusTypes.ReLogin, WAStatusCode.Unauthorized) { Message = returnjson };
                                return operationResult;
                            }
                        }
            }
            else {                       
                    // The stored TfsServerURL and UserTimeZoneOffset are used, not the offset
                    // argument. autoConnect chooses AuthenticateAndConnect when true and
                    // AuthenticateOnly when false.
                    operationResult = OAuthAndConnect(userModels, TfsServerURL, collectionName, collectionId, projectId, rootFolder, teamFolder, teamId, UserTimeZoneOffset, autoConnect == true ? AuthenticateOrConnect.AuthenticateAndConnect : AuthenticateOrConnect.AuthenticateOnly);
                // On any other status, OAuthAndConnect's result is returned unchanged and the team
                // settings are not updated.
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    base.TempData["Guid"] = operationResult.Tag;
                    guid = Convert.ToString(operationResult.Tag);
                    // Replaces an existing UI_GUID header, or adds one if absent, so code reading
                    // this request later sees the new guid.
                    if (Request.Headers.AllKeys.Contains(UI_GUID))
                    {
                        Request.Headers[UI_GUID] = Convert.ToString(operationResult.Tag);
                    }
                    else
                    {
                        Request.Headers.Add(UI_GUID, Convert.ToString(operationResult.Tag));
                    }
                    IsDefaultTeam = isDefaultTeam;
                    TeamGUID = teamId;

                    // IsDefaultTeam was just set from isDefaultTeam, so this matches the check in
                    // the disconnect branch.
                    if (!IsDefaultTeam)
                    {
                        TeamName = teamName;
                    }
                    else
                    {
                        TeamName = string.Empty;
                    }

                    var tag = guid;
                    // The result is rebuilt so its tag is the string form of the returned tag.
                    operationResult = new OperationResult(OperationStatusTypes.Success, tag);
                }
            }

            // Reached by both branches unless the Connect request threw.
            DebugLogger.LogDebug("UserController.OAuthUpdateTFSData(): End");
            return operationResult;
        }

        #endregion Private Methods
    }
}
