/*
 * Server-level operations that sit above any single project. They list project folders, projects,
 * teams and process templates, and validate access through ICredentials, an OAuth token or a
 * server check. Collection-wide queries for work item types, fields, link types and compatible
 * projects take the server URL and an OAuth token as arguments. Callers holding only a token
 * therefore use those overloads rather than ServerSettings.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Net;

namespace torneTo.Web.Persistence
{
    [ContractClass(typeof(IServer))]
    public interface IServer
    {
        IProjectFolderCollection GetProjectFolders();
        /// <summary>
        /// The isTfsEmbed and onlyGit flags and the NetworkCredential must all be supplied on every
        /// call.
        /// </summary>
        IProjectCollection GetProjects(Guid collectionGuid, string collectionName, bool isTfsEmbed, bool onlyGit, NetworkCredential networkCredential);
        /// <summary>
        /// useWithOutCredentialsForTeams defaults to false.
        /// </summary>
        TfsTeamCollection GetTeamCollection(Guid collectionGuid, string collectionName, string projectUri, string projectName, bool useWithOutCredentialsForTeams = false);
        string[] GetProcessTemplatesOfCollection(Guid collectionGuid);
        string GetProcessTemplateOfProject(Guid collectionGuid, string projectName);
        Uri ServerUri { get; }
        IServerSettings ServerSettings { get; }
        Guid GUID { get; }
        /// <summary>
        /// Two overloads: one validates an ICredentials object, the other an OAuth access token
        /// string.
        /// </summary>
        OperationResult ValidateCredential(ICredentials cred);
        OperationResult ValidateCredential(string oauthAccessToken);
        bool ValidateUserServer(ICredentials credentials);
        string GetTfsServerInstanceId(string serverUrl);
        bool IsTfsUserStakeholder(string serverUrl);
        OperationResult UpdateServerCredentials(IDictionary<string, object> serverCredentials);
        bool CheckTfsServerAccessible();
        List<string> GetCollectionLevelWorkItemTypes(string serverUrl, string oAuthAccessToken);
        List<WorkItemFieldsInfo> GetWorkItemFieldsByWorkItemType(string wiType, string serverUrl, string oAuthAccessToken);
        ProjectInfo GetSecondaryProjectInfo(string secProjectGuid, string serverUrl, string oAuthToken);
        List<string> GetCollectionLevelLinkTypes(string serverUrl, string oAuthAccessToken);
        /// <summary>
        /// checkProject defaults to false and projectId defaults to null.
        /// </summary>
        bool IsCollectionAdminUser(string serverUrl, string currentUserName, string oAuthAccessToken, bool checkProject = false, string projectId = null);
        IProjectCollection GetCompatibleProjectsByWorkItemTypes(string serverUrl, string oAuthAccessToken, string projectName);
    }
}
