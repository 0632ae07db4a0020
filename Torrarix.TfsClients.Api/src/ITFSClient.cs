/*
 * Declares a disposable client for a Team Foundation Server collection and project. It connects
 * with a token or credentials, exposes the connected project, user, culture and credentials, and
 * offers lookups for collections, projects, users, groups and teams, as well as file upload and
 * download. Several members take their own server URI, credentials or access token as arguments.
 * Others, such as Project, WorkingProject and ActiveCredentials, read state that the
 * implementation holds for the client.
 */
using System;
using System.Collections.Generic;
using torneTo.Web.Common;
using System.Net;
using System.Globalization;
using System.IO;
using Integration.TFS.Utility;

namespace Torrarix.TfsClients.Api
{
    public interface ITFSClient : IDisposable
    {
        IWIProject Project { get; }
        ILoggedInUserInfo User { get; }
        bool IsConnected { get; }
        string ServerUri { get; }
        string Name { get; }
        string CollectionName { get; }
        string TfsServerVersion { get; }
        ITFSProjectInfo WorkingProject { get; }
        Uri PortalUri { get; }
        /// <summary>
        /// Only the last three arguments are optional, and they default to null. Every caller must
        /// supply accessTokenKey, isVsoMode and enableLoadBalancer. The outcome is reported as an
        /// OperationResult.
        /// </summary>
        OperationResult Connect(string appUri, string projectName, string projectUri, string teamName, string accessTokenKey, bool isVsoMode, bool enableLoadBalancer, string oAuthAccessToken = null, string collectionName = null, string collectionId = null);
        OperationResult Disconnect();
        ICollection<string> GetProjectCollections(string serverUri);
        ICollection<string> GetRegisteredServers();
        ICollection<ITFSProjectInfo> GetProjects();
        void SetLoggerInstance(ILogger logger);
        ITfsUser[] GetAllTfsServerUsers();
        ITfsUser[] GetAllTfsServerUsers(Uri serverUri, ICredentials credentials);

        CultureInfo CultureInformation { get; }
        /// <summary>
        /// This is the only member here with a setter, so callers can replace the held credentials
        /// after construction; GITCredentials is read-only.
        /// </summary>
        ICredentials ActiveCredentials { set; get; }
        ICredentials GITCredentials { get; }

        bool Authenticate();
        ProjectConnectionInfo ProjectConnectionInfo { get; }

        ITfsUtility GetTfsUtility();

        OperationResult DownloadFile(Uri fileUri, string downloadPath);

        Guid GetServerGuid(string accessToken, Uri serverUri);

        OperationResult UploadFileToTfsServer(Stream fileStream, string filename);

        OperationResult UploadFileToTfsServer(Stream fileStream, string filename, bool withCredentials);
        OperationResult DownloadFileAsStream(Uri fileUri);


        string GetProcessTemplateNameOfSelectedProject(string accessToken);

        List<TfsGroup> GetTfsGroups(string projectUri, string collectionId, string oauthAccessToken);

        Dictionary<string, Dictionary<string, string>> GetTfsIdentities(string projectName);

        List<TfsUserInfo> GetTfsIdentities(Guid[] teamFoundationIdsGuids);

        bool IsCollectionAdminUser(string currentUserName, string serverUrl, string constTfsUserList, ICredentials activeCredentials, string oAuthAccessToken = null);

        /// <summary>
        /// Here oAuthAccessToken defaults to an empty string, but in IsCollectionAdminUser and
        /// IsTfsUserStakeholder it defaults to null, so code reading an omitted token must handle
        /// both values.
        /// </summary>
        bool IsProjectAdminUser(string currentUserName, string serverUrl, string projectId, string oAuthAccessToken = "");

        TfsUserInfo GetTfsUserByDisplayName(string displayName);
        List<TfsUserInfo> GetTfsUsersByDisplayNames(string[] displayNames);
        /// <summary>
        /// Uses the try-pattern shape: the bool reports the outcome and the user arrives through
        /// the out parameter. IWIProject declares the same signature.
        /// </summary>
        bool GetTfsUserByWIFieldProperty(object property, out TfsUserInfo tfsUserInfo);

        TfsUserInfo GetTfsUserByAccountName(string userAccountName);
        List<TfsUserInfo> GetTfsUsersByAccountNames(string[] userAccountNames);
        TFSClientType ClientType { get; }
        torneTo.Web.Common.Entities.UserProfileImageInfo GetTfsUserProfileImage(string userAccountName);
        Dictionary<string, List<string>> GetTeamField(string strTeamGuid);
        bool CheckIsDefaultTeam(string strTeamGuid);
        void SetVsoTfsClientToken(string baseUri, string userEmail, string oAuthAccessToken);

        TfsTeamCollection GetTeams(Guid collectionGuid, string projectUri);

        bool IsTfsUserStakeholder(ICredentials activeCredentials, string serverUri, string oAuthAccessToken = null);

        List<WorkItemFieldsInfo> GetAllProjectWiTypesFieldInfoByRefName(string filedRefName);

        /// <summary>
        /// teamId defaults to null, so a call without arguments passes no team.
        /// </summary>
        string GetCurrentIterationPath(string teamId = null);
    }

}
