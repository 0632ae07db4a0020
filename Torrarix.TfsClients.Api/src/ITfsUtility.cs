/*
 * Declares server-level helpers that receive the server URI or URL, credentials and usually an
 * access token on each call, so every call carries its own target and identity. Broad lookups of
 * process templates, collections, projects and teams, and credential validation, return
 * OperationResult. The remaining members return typed values directly.
 */
using System;
using System.Collections.Generic;
using System.Net;
using torneTo.Web.Common;

namespace Torrarix.TfsClients.Api
{
    public interface ITfsUtility
    {
        OperationResult GetProcessTemplatesOfCollection(Uri serverUri, Guid projectCollectionGuid, ICredentials credentials, string accessToken);
        OperationResult GetProcessTemplateOfProject(Uri serverUri, Guid projectCollectionGuid, string projectName, ICredentials credentials, string accessToken);

        OperationResult GetProjectCollectionList(Uri serverUri, ICredentials credentials, string accessToken);

        /// <summary>
        /// Both a collection name and a collection Guid are passed. onlyGit has no default, while
        /// isTargetTeamProject defaults to false.
        /// </summary>
        OperationResult GetProjectList(Uri serverUri, string collectionName, Guid projectCollectionGuid, ICredentials credentials, string accessToken, bool onlyGit, bool isTargetTeamProject = false);

        OperationResult GetTeams(Uri serverUri, string collectionName, Guid projectCollectionGuid, string projectUri, ICredentials credentials, string projectName = null, string accessToken = null);

        void SetLoggerInstance(ILogger logger);

        OperationResult ValidateCredentials(Uri serverUri, ICredentials credentials, string accessToken);

        /// <summary>
        /// Unlike ValidateCredentials, this reports through a bool, and its access token is
        /// optional with a default of null.
        /// </summary>
        bool ValidateUserServer(Uri serverUrl, ICredentials credentials, string accessToken = null);

        /// <summary>
        /// Takes a URL string and credentials only, with no access token parameter, unlike most
        /// members here.
        /// </summary>
        string GetTfsServerInstanceId(string serverUrl, ICredentials credentials);

        List<string> GetCollectionLevelWorkItemTypes(string serverUrl, ICredentials activeCredentials, string oAuthAccessToken = null);

        List<WorkItemFieldsInfo> GetWorkItemFieldsByWorkItemType(string wiType, string serverUrl, ICredentials activeCredentials, string oAuthAccessToken = null);

        ProjectInfo GetSecondaryProjectInfo(string secProjectGuid, string serverUrl, ICredentials activeCredentials, string oAuthAccessToken = null);

        List<string> GetCollectionLevelLinkTypes(string serverUrl, ICredentials activeCredentials, string oAuthAccessToken = null);

        OperationResult GetCompatibleProjectsByWorkItemTypes(string serverUrl, ICredentials activeCredentials, string projectName, string oAuthAccessToken = null);
    }

}
