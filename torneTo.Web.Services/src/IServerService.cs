using torneTo.Web.Common;
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace torneTo.Web.Services
{
	/// <summary>
	/// The Server service interface
	/// </summary>
	[ServiceContract]
	public interface IServerService
	{
		/// <summary>
		/// Gets the project collection.
		/// </summary>
		/// <returns>list of available projects on server</returns>
		[OperationContract]
		[WebInvoke(UriTemplate = "/projectfolders", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		ProjectFolderCollection GetProjectCollection();

		/// <summary>
		/// Gets the team projects of a project folder.
		/// </summary>
		/// <param name="guid">The unique id for project folder on server</param>
		/// <param name="onlyGit">The flag to check whether all projects return or git projects return.</param>
		/// <param name="getCredentialsFromSettings">if set to <c>true</c> [get credentials from settings].</param>
		/// <returns>list of projects for a project folder</returns>
		[OperationContract]
		[WebInvoke(UriTemplate = "/projectfolders/{guid}/projects?onlyGit={onlyGit}&getCredentialsFromSettings={getCredentialsFromSettings}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		ProjectCollection GetProjects(string guid, bool onlyGit, bool getCredentialsFromSettings);

		/// <summary>
		/// Gets the teams of project.
		/// </summary>
		/// <param name="guid">project folder id</param>
		/// <param name="projectUri">project uri</param>
		/// <param name="projectName">The teams project name.</param>
		/// <returns>list of teams for a project</returns>
		[OperationContract]
		[WebInvoke(UriTemplate = "/projectfolders/{guid}/projects/teams?projectUri={projectUri}&projectName={projectName}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		TfsTeamCollection GetTeams(string guid, string projectUri, string projectName);

		/// <summary>
		/// Gets the TFS TeamRoom URL.
		/// </summary>
		/// <returns>The TFS TeamRoom Url that points to www.visualstudio.com or my.visualstudio.com</returns>
		[OperationContract]
		[WebInvoke(UriTemplate = "/teamroomurl/", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		string GetTeamRoomUrl();

		/// <summary>
		/// Gets the TFS server instance id.
		/// </summary>
		[OperationContract]
		[WebInvoke(UriTemplate = "/serverinstanceid/", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		string GetTfsServerInstanceId();

		/// <summary>
		/// Feature to get teams for TFS2018 Server without login popup.
		/// </summary>
		/// <param name="guid">project folder id</param>
		/// <param name="projectUri">project uri</param>
		/// <param name="projectName">The teams project name.</param>
		/// <returns>list of teams for a project</returns>
		[OperationContract]
		[WebInvoke(UriTemplate = "/projectfoldersTfs2018/{guid}/projects/teams?projectUri={projectUri}&projectName={projectName}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		TfsTeamCollection GetTeamsForTfs2018WithoutLoginPopup(string guid, string projectUri, string projectName);

        /// <summary>
        /// Feature to get projects for TFS
        /// </summary>
        /// <param name="projectName">name of project</param>
        /// <returns>Gets the compatible projects.</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetCompatibleProjectsByWorkItemTypes?projectName={projectName}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProjectCollection GetCompatibleProjectsByWorkItemTypes(string projectName);        
    }
}
