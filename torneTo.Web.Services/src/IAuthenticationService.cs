/*
 * Declares the WCF web contract for signing in, keeping a session alive and binding the caller to
 * a project. Most operations take no arguments from the URL or body, so the user, token or project
 * they act on is not passed through this contract. Operations pair up by name: Connect and
 * Disconnect, BeginAuthenticate and EndAuthenticate, and a secondary-project connect and
 * disconnect. Several checks report back as a bool, a string, a WAStatusCode, an
 * AuthenticationStatus or a ProjectStatus.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using torneTo.Web.Common;

namespace torneTo.Web.Services
{
    [ServiceContract]
    public interface IAuthenticationService
    {
        /// <summary>
        /// tokenKey is a query value on a POST that has no body parameter, so nothing in the
        /// request body binds to an argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/Connect?tokenKey={tokenKey}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TfsProjectInfo Connect(string tokenKey);

        /// <summary>
        /// A parameterless POST that returns the full TfsProjectInfo as JSON, the same type Connect
        /// returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetTfsProjectInfo", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TfsProjectInfo GetTfsProjectInfo();

        /// <summary>
        /// A void web operation replies with no content body, so callers get only the HTTP status.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/Disconnect", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void Disconnect();

        /// <summary>
        /// Both halves of this pair are GETs returning a string; only the begin call carries
        /// tokenKey, and the end call takes no argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/BeginAuthenticate?tokenKey={tokenKey}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string BeginOAuthAuthenticate(string tokenKey);

        [OperationContract]
        [WebInvoke(UriTemplate = "/EndAuthenticate", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string EndOAuthAuthenticate();

        [OperationContract]
        [WebInvoke(UriTemplate = "/LogOff", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void LogOff();

        /// <summary>
        /// userName comes from the query string of a GET, so it appears in the request URL.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/ValidateSession?userName={userName}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool ValidateSession(string userName);

        [OperationContract]
        [WebInvoke(UriTemplate = "/ValidateUser", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool ValidateUser();

        /// <summary>
        /// The C# default of true applies only to code calling this method directly. Over HTTP the
        /// value comes from the query string, and an omitted key binds as false, the default of
        /// bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/ValidateMrUser?allowAllAuthenticationForApproval={allowAllAuthenticationForApproval}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AuthenticationStatus ValidateMrUser(bool allowAllAuthenticationForApproval = true);

        [OperationContract]
        [WebInvoke(UriTemplate = "/ValidateUserSession", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WAStatusCode ValidateUserSession();

        /// <summary>
        /// A POST with no body, no arguments and no result.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/KeepSessionAlive", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void KeepSessionAlive();

        [OperationContract]
        [WebInvoke(UriTemplate = "/UpdateExtensionAccessToken", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool UpdateExtensionAccessToken();

        /// <summary>
        /// Both ids are query values; an omitted key binds as null for these string parameters.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/IsConnectedToProject?projectId={projectId}&teamId={teamId}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool IsConnectedToProject(string projectId, string teamId);

        #region "Secondary project Connect & Disconnect"
        /// <summary>
        /// The secondary pair uses POST for both connect and disconnect, unlike the primary
        /// Disconnect above, which is a GET.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/ConnectSecondaryProject", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TfsProjectInfo ConnectSecondaryProject();

        [OperationContract]
        [WebInvoke(UriTemplate = "/DisconnectSecondaryProject", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void DisconnectSecondaryProject();
        #endregion

        /// <summary>
        /// flagType is an int parsed from the query; a non-numeric value fails conversion before
        /// the operation runs.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/AuthenticateAndConnect?flagType={flagType}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TfsProjectInfo AuthenticateAndConnect(int flagType);

        [OperationContract]
        [WebInvoke(UriTemplate = "/UpdateOAuthAccessToken", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool UpdateOAuthAccessToken();

        /// <summary>
        /// The answer comes back as a string, not a bool, and checkProject binds from the query of
        /// this GET.
        /// </summary>
        [OperationContract(Name = "IsAdminCollectionUser")]
        [WebInvoke(UriTemplate = "/IsAdminCollectionUser?checkProject={checkProject}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string IsAdminCollectionUser(bool checkProject);

        [OperationContract]
        [WebInvoke(UriTemplate = "/CheckForTfsUserStakeholder", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool CheckForTfsUserStakeholder();
        
        [OperationContract]
        [WebInvoke(UriTemplate = "/IsTfsProjectConnected", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool IsTfsProjectConnected();

        /// <summary>
        /// A parameterless GET that returns a ProjectStatus, a richer answer than the bool from
        /// IsTfsProjectConnected above.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetTfsProjectConnectionStatus", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProjectStatus GetTfsProjectConnectionStatus();
    }
}
