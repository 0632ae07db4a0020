using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// The user's session with the services: sign-out, checks of a stored token and of a project
    /// connection, and the cookie cache of tokens per user and server.
    /// </summary>
    public partial class UserController
    {
        /// <summary>
        /// Signs the user out of the services and clears his session and cookies; with redirect,
        /// the sign-in screen follows.
        /// </summary>
        [AllowAnonymous]
        public ActionResult LogOff(bool redirect = true)
        {
            DebugLogger.LogDebug("UserController.LogOff(): Start");
            if (!string.IsNullOrEmpty(TokenKey))
            {
                try
                {
                    using (HttpClient client = CreateAuthenticatorClient(TokenKey))
                    {
                        client.GetAsync(GetServiceURL(Service.Authenticator) + "/LogOff").Result.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            }
            ClearCookiesAndSessions();
            DebugLogger.LogDebug("UserController.LogOff(): End");
            return redirect ? RedirectToAction("SignIn", "User", new { area = "" }) : null;
        }

        /// <summary>
        /// Forgets the signed-in user: the remembered sign-in cookies and the whole session.
        /// </summary>
        private void ClearCookiesAndSessions()
        {
            SaveCookieValue(Constants.COOKIES_VALUE_TFS_SERVER_URL, null);
            SaveCookieValue(Constants.COOKIES_VALUE_USER_ID, null);
            SaveCookieValue(Constants.COOKIES_VALUE_TOKEN_KEY, null);
            UserName = string.Empty;
            UserDomain = string.Empty;
            IsUserLoggedIn = false;
            TfsServerURL = string.Empty;
            TokenKey = string.Empty;
            Session.Clear();
        }

        /// <summary>
        /// True when the services still know the token (a remembered sign-in) for the remembered user.
        /// </summary>
        private bool ValidateSessionFromServer(string tokenKey)
        {
            try
            {
                using (HttpClient client = CreateAuthenticatorClient(tokenKey))
                {
                    HttpResponseMessage response = client.GetAsync(GetServiceURL(Service.Authenticator) + "/ValidateSession?userName=" +
                        HttpUtility.UrlEncode(GetCookieValue(Constants.COOKIES_VALUE_USER_ID))).Result;
                    return response.IsSuccessStatusCode && response.Content.ReadAsAsync<bool>().Result;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Checks a cached token with the user's credentials at the services; a failed call is ExceptionOccured.
        /// </summary>
        private WAStatusCode ValidateUserSession(string tokenKey, string userName, string password, string domain, string oAuthAccessToken)
        {
            try
            {
                using (HttpClient client = CreateAuthenticatorClient(tokenKey))
                {
                    client.DefaultRequestHeaders.Add("id", HttpUtility.UrlEncode(userName));
                    if (string.IsNullOrEmpty(oAuthAccessToken))
                        client.DefaultRequestHeaders.Add("pwd", HttpUtility.UrlEncode(CommonUtility.EncryptString(password ?? string.Empty, "YOUR_PASSPHRASE", "YOUR_SALT", "MD5", 3, "YOUR_INIT_VECTOR", 256)));
                    else
                        client.DefaultRequestHeaders.Add("oauthtoken", oAuthAccessToken);
                    client.DefaultRequestHeaders.Add("domain", HttpUtility.UrlEncode(domain ?? string.Empty));
                    HttpResponseMessage response = client.GetAsync(GetServiceURL(Service.Authenticator) + "/ValidateUserSession").Result;
                    response.EnsureSuccessStatusCode();
                    return response.Content.ReadAsAsync<WAStatusCode>().Result;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return WAStatusCode.ExceptionOccured;
            }
        }

        /// <summary>
        /// The tokens per user and server remembered in the credentialCache cookie, or null.
        /// </summary>
        private CredentialInfoCache GetCredentialInfoCache()
        {
            string data = GetCookieValue(Constants.COOKIES_CREDENTIAL_CACHE);
            if (string.IsNullOrEmpty(data))
                return null;
            try
            {
                return CommonUtility.Deserialize<CredentialInfoCache>(data);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// Success when the tab of the project and team has a token that the services hold connected
        /// to that project and team; Error when the project must be connected again.
        /// </summary>
        private OperationResult ValidateProjectSession(string tfsProjectId, string teamId, OAuthAccessTokenInfo oAuthAccessTokenInfo, bool isDefaultTeam, string tfsProject)
        {
            SetUiGuidInRequestHeader(teamId, tfsProjectId, isDefaultTeam, tfsProject);
            string tokenKey = TokenKey;
            if (string.IsNullOrEmpty(tokenKey))
                return new OperationResult(OperationStatusTypes.Failed) { Message = "No session for the project." };
            try
            {
                using (HttpClient client = CreateAuthenticatorClient(tokenKey))
                {
                    HttpResponseMessage response = client.GetAsync(GetServiceURL(Service.Authenticator) + "/IsConnectedToProject?projectId=" +
                        HttpUtility.UrlEncode(tfsProjectId) + "&teamId=" + HttpUtility.UrlEncode(teamId)).Result;
                    bool connected = response.IsSuccessStatusCode && response.Content.ReadAsAsync<bool>().Result;
                    return new OperationResult(connected ? OperationStatusTypes.Success : OperationStatusTypes.Failed);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return new OperationResult(OperationStatusTypes.Failed) { Message = ex.Message };
            }
        }

        private static HttpClient CreateAuthenticatorClient(string tokenKey)
        {
            var client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
            return client;
        }
    }
}
