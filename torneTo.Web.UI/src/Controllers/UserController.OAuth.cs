/*
 * Completes a sign-in that arrives as request headers from a TFS or VSO host and returns an
 * OperationResult whose status code tells the caller which redirect or failure applies.
 * OAuthCallHandleCore reads and normalises the server, collection, project, team, user and token
 * headers, checks them against the configuration state flags, and decides whether the session must
 * connect to the project afresh. It then calls OAuthInitiateService, which either revalidates the
 * service token the controller already holds or requests a new one from the Authenticator service,
 * and fills TokenKey, UserName, UserDomain, IsUserLoggedIn and TfsServerURL. autoConnect travels
 * by ref, so a newly issued token switches it on before it reaches OAuthUpdateTFSData. State is
 * shared through Session (VSO.LoggedInState, VSO.Email), cookies prefixed VSO., TempData and the
 * UI_GUID request header, and MaskSecretForLog keeps token values out of the log.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Net;
using System.Collections.Generic;
using System.Configuration;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using System.Linq;


namespace torneTo.Web.UI.Controllers
{
    public partial class UserController : BaseController
    {
        #region Public Methods
        
        /// <summary>
        /// Main Method that handles further flow for OAuth call back call from VSO
        /// </summary>
        /// <returns>Result in form of operation result (status and message)</returns>
        public OperationResult OAuthCallHandleCore(bool autoConnect = false, bool connectToCollectionOnly = false)
        {
            //Parse all variables
            #region parsingHeaderstuff
            string tfsServer = string.Empty;
            // Every header is read the same way: GetValues returns null for an absent header, so
            // the null and length checks keep the empty-string default, and only the first value
            // is used when a header is repeated.
            if (Request.Headers.GetValues("tfsServer") != null && Request.Headers.GetValues("tfsServer").Length > 0)
            {
                // The server header is taken as sent, without URL decoding, unlike the collection,
                // email, user name, project and team name headers.
                tfsServer = Request.Headers.GetValues("tfsServer")[0];
            }

            string tfsCollection = string.Empty;
            if (Request.Headers.GetValues("tfsCollection") != null && Request.Headers.GetValues("tfsCollection").Length > 0)
            {
                tfsCollection = HttpUtility.UrlDecode(Request.Headers.GetValues("tfsCollection")[0]);
                // The decoded collection name is adjusted against the server value before the
                // server is normalised below, so this call still sees the server with any trailing
                // slash.
                tfsCollection = VstsHandler.GetServerCompatibleCollectionName(tfsServer, tfsCollection);
            }

            //Remove the trailing slash from tfsServer.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso))
            {
                // Only one trailing slash is trimmed: "server/" becomes "server", while a value
                // ending in "//" keeps one slash.
                if (tfsServer.EndsWith("/"))
                {
                    tfsServer = tfsServer.Remove(tfsServer.Length - 1);
                }

                // Runs after the trim, so GetServerCompatibleUrl gets the server without its
                // trailing slash together with the already adjusted collection name.
                tfsServer = VstsHandler.GetServerCompatibleUrl(tfsServer, tfsCollection);
            }

            string email = string.Empty;
            if (Request.Headers.GetValues("email") != null && Request.Headers.GetValues("email").Length > 0)
            {
                email = HttpUtility.UrlDecode(Request.Headers.GetValues("email")[0]);
            }

            string userName = string.Empty;
            if (Request.Headers.GetValues("userName") != null && Request.Headers.GetValues("userName").Length > 0)
            {
                userName = HttpUtility.UrlDecode(Request.Headers.GetValues("userName")[0]);
            }

            //If we are working on Azure Container controller, then we should not ask for user id and password from the user.
            //Instead we should use OAuth token, which is already available with the VSO object.
            string localVsoAccessToken = string.Empty;
            // In Oauth mode a missing value here fails the parameter check below; outside Oauth
            // mode this value becomes the access token handed to OAuthInitiateService.
            if (Request.Headers.GetValues("localVsoAccessToken") != null && Request.Headers.GetValues("localVsoAccessToken").Length > 0)
            {
                localVsoAccessToken = Request.Headers.GetValues("localVsoAccessToken")[0];
            }

            string tfsCollectionId = string.Empty;
            if (Request.Headers.GetValues("tfsCollectionId") != null && Request.Headers.GetValues("tfsCollectionId").Length > 0)
            {
                tfsCollectionId = Request.Headers.GetValues("tfsCollectionId")[0];
            }

            string isTfsUserStakeholder = string.Empty;
            if (Request.Headers.GetValues("isTfsUserStakeholder") != null && Request.Headers.GetValues("isTfsUserStakeholder").Length > 0)
            {
                isTfsUserStakeholder = Request.Headers.GetValues("isTfsUserStakeholder")[0];
            }

            string tokenValidTo = string.Empty;
            if (Request.Headers.GetValues("tokenValidTo") != null && Request.Headers.GetValues("tokenValidTo").Length > 0)
            {
                // Kept as text here; it is parsed further down with the invariant culture.
                tokenValidTo = Request.Headers.GetValues("tokenValidTo")[0];
            }

            //Below header can be empty.
            string tfsProjectId = string.Empty;
            string tfsProject = string.Empty;
            string teamId = string.Empty;
            string teamName = string.Empty;
            bool isDefaultTeam = true;
            // With connectToCollectionOnly the project and team headers are ignored, so these stay
            // empty and isDefaultTeam stays true; the project cookies and the parameter check
            // below are skipped as well.
            if (!connectToCollectionOnly)
            {
                if (Request.Headers.GetValues("tfsProjectId") != null && Request.Headers.GetValues("tfsProjectId").Length > 0)
                {
                    tfsProjectId = Request.Headers.GetValues("tfsProjectId")[0];
                }

                if (Request.Headers.GetValues("tfsProject") != null && Request.Headers.GetValues("tfsProject").Length > 0)
                {
                    tfsProject = HttpUtility.UrlDecode(Request.Headers.GetValues("tfsProject")[0]);
                }

                if (Request.Headers.GetValues("teamId") != null && Request.Headers.GetValues("teamId").Length > 0)
                {
                    teamId = Request.Headers.GetValues("teamId")[0];
                }

                if (Request.Headers.GetValues("teamName") != null && Request.Headers.GetValues("teamName").Length > 0)
                {
                    teamName = HttpUtility.UrlDecode(Request.Headers.GetValues("teamName")[0]);
                }

                if (Request.Headers.GetValues("isDefaultTeam") != null && Request.Headers.GetValues("isDefaultTeam").Length > 0)
                {
                    // Convert.ToBoolean accepts "true" or "false" in any letter case; any other
                    // text, an empty value included, throws FormatException out of this method.
                    isDefaultTeam = Convert.ToBoolean(Request.Headers.GetValues("isDefaultTeam")[0]);
                }
            }
            
            // Only the masked token goes to the log; the other values are written as read.
            DebugLogger.LogDebug(string.Format("UserController.OAuthSignIn(): Start - tfsServer({0}),tfsCollection({1}),tfsProjectId({2}),tfsProject({3}), email({4}), localVsoAccessToken({5}), userName({6})", tfsServer, tfsCollection, tfsProjectId, tfsProject, email, MaskSecretForLog(localVsoAccessToken), userName));

            #endregion
            #region Merging OnPremise and OnPremise with TFS Credential mode
            // In ShowLoginDialog mode the header user is compared with the user already held by
            // the controller, and the old session is ended when they differ.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ShowLoginDialog))
            {
                var usernameFromDomain = this.GetUserNameFromDomain(userName);
                DebugLogger.LogDebug("Username from request header = " + usernameFromDomain);
                DebugLogger.LogDebug("Username from controller property = " + this.UserName);
                // Example: the controller holds "user1" and the header gives "user2", so the
                // session is logged off; an empty controller UserName never triggers the first
                // test, so a fresh session is only logged off when it arrives flagged as
                // stakeholder and the current flag is false.
                if ((!string.IsNullOrEmpty(this.UserName) && this.UserName != usernameFromDomain) || (!this.IsTfsUserStakeHolder && isTfsUserStakeholder == "true"))
                {
                    // The offset is saved before LogOff(false) and put back after it, so the new
                    // session keeps the same time zone offset.
                    var timezoneOffsetSaved = this.UserTimeZoneOffset;
                    this.LogOff(false);
                    this.UserTimeZoneOffset = timezoneOffsetSaved;
                    // Set after the logoff so the logoff cannot reset it; only the exact lowercase
                    // text "true" counts as stakeholder.
                    this.IsTfsUserStakeHolder = isTfsUserStakeholder == "true" ? true : false;
                }
            }
            #endregion
            // Without either the Vso or the ShowLoginDialog state the callback is refused with
            // UrlNotInVsoMode before any cookie is read or any session value is written.
            if (!CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso) && !CommonUtility.HasConfigurationState(ConfigurationStateFields.ShowLoginDialog))
            {
                #region OnPremise mode
                DebugLogger.LogWarn("Application is not working in VSO mode, exiting from OAuth Call Handle");
                return new OperationResult(OperationStatusTypes.Failed, WAStatusCode.UrlNotInVsoMode);
                #endregion
            }
            else
            {
                #region VSO mode
                MvcApplication.AppInsights.TrackEvent("Login");

                DebugLogger.LogDebug("##Checking if VSO Login");

                // In container controller mode, values missing from the headers fall back to the
                // cookies saved by an earlier callback further down, so a later call may carry
                // fewer headers.
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.CONTAINER_CONTROLLER_MODE))
                {
                    if (string.IsNullOrEmpty(tfsServer))
                    {
                        tfsServer = GetCookieValue("VSO.TfsServer");
                    }

                    if (string.IsNullOrEmpty(tfsCollection))
                    {
                        tfsCollection = GetCookieValue("VSO.TfsCollection");
                    }

                    if (string.IsNullOrEmpty(teamId))
                    {
                        teamId = GetCookieValue("VSO.TeamGuid");
                    }

                    if (string.IsNullOrEmpty(teamName))
                    {
                        teamName = GetCookieValue("VSO.TeamName");
                    }

                    if (string.IsNullOrEmpty(tfsProjectId))
                    {
                        tfsProjectId = GetCookieValue("VSO.TfsProjectId");
                    }

                    if (string.IsNullOrEmpty(tfsProject))
                    {
                        tfsProject = GetCookieValue("VSO.TfsProject");
                    }

                    // The email cookie is used only when the Tfs state is absent; with Tfs set, a
                    // missing email header stays empty.
                    if (string.IsNullOrEmpty(email) && !CommonUtility.HasConfigurationState(ConfigurationStateFields.Tfs))
                    {
                        email = GetCookieValue("VSO.Email");
                    }
                }

                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ShowLoginDialog))
                {
                    // In ShowLoginDialog mode the user name replaces the email, and this value is
                    // what is compared with the VSO.Email cookie and used as the token cache key
                    // below.
                    email = userName;
                }

                bool addToRequestHeader = false;
                // In Oauth mode a callback without localVsoAccessToken sets this flag, which on
                // its own makes the parameter check below fail; it has no effect when
                // connectToCollectionOnly skips that check.
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Oauth) && string.IsNullOrEmpty(localVsoAccessToken))
                {
                    addToRequestHeader = true;
                }

                if (!connectToCollectionOnly)
                {
                    // Required are server, project id, project name and email, plus the collection
                    // outside container mode; team id and team name may be empty.
                    if ((string.IsNullOrEmpty(tfsServer) || (string.IsNullOrEmpty(tfsCollection) && !CommonUtility.HasConfigurationState(ConfigurationStateFields.CONTAINER_CONTROLLER_MODE)) || string.IsNullOrEmpty(tfsProjectId) || string.IsNullOrEmpty(tfsProject) || string.IsNullOrEmpty(email)) || addToRequestHeader)
                    {
                        DebugLogger.LogError(string.Format("One or more parameters missing:  tfsServer({0}),tfsCollection({1}),tfsProjectId({2}),tfsProject({3}), email({4})", tfsServer, tfsCollection, tfsProjectId, tfsProject, email));
                        return new OperationResult(OperationStatusTypes.Failed, WAStatusCode.ParameterMissing);
                    }
                }

                // A braced id such as "{1234}" becomes "1234": Substring drops the first and the
                // last character, and only the leading brace is tested.
                if (!string.IsNullOrEmpty(teamId) && teamId.StartsWith("{"))
                {
                    teamId = teamId.Substring(1, teamId.Length - 2);
                }

                // The cookies saved here feed the fallback above on the next callback; the access
                // token cookie is written even when empty, replacing any earlier value.
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.CONTAINER_CONTROLLER_MODE))
                {
                    SaveCookieValue("VSO.TfsServer", tfsServer);
                    SaveCookieValue("VSO.TfsCollection", tfsCollection);
                    if (!connectToCollectionOnly)
                    {
                        SaveCookieValue("VSO.TeamGuid", teamId);
                        SaveCookieValue("VSO.TeamName", teamName);
                        SaveCookieValue("VSO.TfsProjectId", tfsProjectId);
                        SaveCookieValue("VSO.TfsProject", tfsProject);
                    }

                    SaveCookieValue("VSO.LocalVSOAccessToken", localVsoAccessToken);
                }

                DebugLogger.LogDebug(string.Format("##tfsServer({0}),tfsCollection({1}),tfsProjectId({2}),tfsProject({3}), email({4})", tfsServer, tfsCollection, tfsProjectId, tfsProject, email));

                //Remove the trailing slash from tfsServer.
                if (tfsServer.EndsWith("/"))
                {
                    // Trimmed again because the earlier trim runs only in Vso mode, and a server
                    // value taken from a cookie may still end in a slash.
                    tfsServer = tfsServer.Remove(tfsServer.Length - 1);
                }

                // A missing session value becomes an empty string; this method only tests it for
                // empty or not, and writes it at the end of a successful sign-in.
                var loggedInState = (Session["VSO.LoggedInState"] ?? string.Empty).ToString();

                string currentVsoLoginState = string.Empty;

                // For server "host/coll" and project "Proj" this gives "host/coll/Proj", stored
                // lowercased at the end.
                currentVsoLoginState = string.Format("{0}/{1}", tfsServer, tfsProject);

                //The below flag is needed to make sure that we connected to the project once.
                bool connectToProject = false;

                DebugLogger.LogDebug("##VSOLoginState(" + loggedInState + ")");

                DateTime tokenExpireDateTime = DateTime.Now;
                // TryParse always writes its out value, DateTime.MinValue when the text cannot be
                // parsed, so the Now initializer is replaced in every case.
                DateTime.TryParse(tokenValidTo, CultureInfo.InvariantCulture, DateTimeStyles.None, out tokenExpireDateTime);

                // This token info is only handed to ValidateProjectSession; the model gets the
                // expiry separately.
                OAuthAccessTokenInfo oAuthAccessTokenInfo = new OAuthAccessTokenInfo()
                {
                    OAuthTokenKey = localVsoAccessToken,
                    OAuthTokenExpireDateTime = tokenExpireDateTime
                };

                // First callback in this session: the email is kept in the session and cookie, and
                // a project connect is forced.
                if (string.IsNullOrEmpty(loggedInState))
                {
                    Session["VSO.Email"] = email;
                    SaveCookieValue("VSO.Email", email);

                    //We have not connected to any project yet, we should connect
                    connectToProject = true;
                }
                else
                {
                    //Check if user has switched builds from one tfs to another.
                    string existingUiGuid = GetUiGuidForTeamAndProject(teamId, tfsProjectId, isDefaultTeam, tfsProject, tfsCollectionId, connectToCollectionOnly);
                    // When no UI guid exists for this team, project and collection, or the email
                    // differs from the cookie (a missing cookie compares as empty), the callback
                    // is treated as a new connection.
                    if (string.IsNullOrEmpty(existingUiGuid) || (GetCookieValue("VSO.Email") ?? string.Empty) != email)
                    {
                        Session["VSO.Email"] = email;
                        SaveCookieValue("VSO.Email", email);

                        //User has switched builds from one tfs to another
                        connectToProject = true;

                        if (connectToCollectionOnly)
                        {
                            // For a collection-only connect an existing UI_GUID header takes the
                            // looked-up value.
                            if( Request.Headers.AllKeys.Contains(UI_GUID))
                            {
                                Request.Headers[UI_GUID] = existingUiGuid;
                            }
                        }
                    }
                    // A found UI guid on a collection-only connect is set or added as the UI_GUID
                    // header, so code later in this request that reads that header sees it.
                    if (!String.IsNullOrEmpty(existingUiGuid) && connectToCollectionOnly)
                    {
                        if (Request.Headers.AllKeys.Contains(UI_GUID))
                        {
                            Request.Headers[UI_GUID] = existingUiGuid;
                        }
                        else
                        {
                            Request.Headers.Add(UI_GUID, existingUiGuid);
                        }
                    }
                }

                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Oauth))
                {
                    // An unregistered email ends the call with WASuccessRegisterOAuthRedirect and
                    // the email in Message; the session email stored above stays in place.
                    if (!MvcApplication.VSOClientsTokenCache.IsRegistered(email))
                    {
                        // redirect action to get token code url code then OAuthSignIn
                        DebugLogger.LogDebug("##Redirecting to OAuth registration");
                        return new OperationResult(OperationStatusTypes.Failed, WAStatusCode.WASuccessRegisterOAuthRedirect) { Message = email };
                    }

                    //if user OAuth access token is not valid, redirect to login page
                    OperationResult validateTokenResult = MvcApplication.VSOClientsTokenCache.ValidateToken(email, this.TokenKey);
                    // The token is validated together with the controller's current TokenKey, and
                    // the failure message is passed on under WASuccessOAuthLogin.
                    if (validateTokenResult.OperationStatus == OperationStatusTypes.Failed)
                    {
                        return new OperationResult(OperationStatusTypes.Failed, WAStatusCode.WASuccessOAuthLogin) { Message = validateTokenResult.Message };
                    }
                }

                //get OAuth access token from session stored after logged In or refreshed

                var oAuthAccessToken = CommonUtility.HasConfigurationState(ConfigurationStateFields.Oauth) ? MvcApplication.VSOClientsTokenCache.GetOAuthAccessToken(email) : localVsoAccessToken;

                // In Oauth mode the token comes from the cache by email; otherwise it is the
                // header token, which may be empty.
                DebugLogger.LogDebug("## oAuthAccessToken found oAuthAccessToken(" + MaskSecretForLog(oAuthAccessToken) + ")");

                UserModels model = new UserModels();
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ShowLoginDialog))
                {
                    // The model here comes from GetUserModelForShowLoginDialog, so the token,
                    // expiry, server and email set in the else branch are not filled by this
                    // method; OAuthInitiateService then sends a password instead of a token.
                    model = GetUserModelForShowLoginDialog(userName);
                }
                else
                {
                    model.OAuthAccessToken = oAuthAccessToken;
                    model.OAuthTokenExpireDateTime = tokenExpireDateTime;
                    model.TFSServerURL = tfsServer;
                    model.EmailAddress = email;

                }

                DebugLogger.LogDebug("##Signing in with model");

                //Email address for task/bug list, login id, email address for which vso acceess token available
                //Check if the same user was reusing old project.
                object uiGuid = null;
                // The reuse check runs only for project connects not already forced above; a
                // failed ValidateProjectSession turns this into a full connect.
                if (!connectToCollectionOnly && !connectToProject)
                {
                    OperationStatusTypes validateStatus = this.ValidateProjectSession(tfsProjectId, teamId, oAuthAccessTokenInfo, isDefaultTeam, tfsProject).OperationStatus;
                    // Read after ValidateProjectSession, and returned in place of the connect path
                    // only when this block ran.
                    uiGuid = this.GetCurrentUiGuid(true);
                    //This happens when the user relaunch the Applicaiton after deleting the cookie 
                    if (validateStatus == OperationStatusTypes.Failed)
                    {
                        DebugLogger.LogDebug("Connect to project required.");
                        connectToProject = true;
                    }
                }

                //Initiate service
                OperationResult initializeServiceResult = OAuthInitiateService(model, tfsServer, ref autoConnect);


                // Set before the failure check, so TempData holds the current UI guid even when
                // service initiation failed.
                if (connectToCollectionOnly)
                {
                    TempData["Guid"] = GetCurrentUiGuid(true);
                }

                // Any initiation failure is reported as WALogOffConnect, carrying the message from
                // OAuthInitiateService.
                if (initializeServiceResult.OperationStatus == OperationStatusTypes.Failed)
                {
                    return new OperationResult(OperationStatusTypes.Failed, WAStatusCode.WALogOffConnect) { Message = initializeServiceResult.Message };
                }

                DebugLogger.LogDebug("##connectToProject(" + connectToProject + ")");

                var tfsUserStakeholder = IsTfsUserStakeHolder;
                // The license controller shares this ControllerContext, so the session value and
                // cookie it writes belong to this request.
                LicenseController controller = new LicenseController
                {
                    ControllerContext = this.ControllerContext
                };


                // Only a true flag is applied; a false flag leaves the existing stakeholder cookie
                // as it is.
                if (tfsUserStakeholder)
                {
                    controller.ContinueAsStakeHolderLicense(tfsUserStakeholder);
                }
                //Update TFS data if required.
                if (uiGuid != null)
                {
                    initializeServiceResult = new OperationResult(OperationStatusTypes.Success, uiGuid);
                }
                if (!connectToCollectionOnly)
                {
                    if (connectToProject)
                    {
                        DebugLogger.LogDebug("##Updating TFS Data");
                        string teamIdToPass = string.Empty;
                        // A default team passes an empty team id here, while teamId itself is
                        // still passed separately.
                        if (!isDefaultTeam)
                        {
                            teamIdToPass = teamId;
                        }

                        OAuthUpdateTFSData(model, tfsCollection, tfsCollectionId, tfsProjectId, teamId, teamIdToPass, teamName, tfsProject, this.UserTimeZoneOffset, autoConnect, isDefaultTeam);
                    }
                }


                // Written only on this success path; every earlier return leaves the logged-in
                // state as it was, so an empty state makes the next callback a first connect
                // again.
                Session["VSO.LoggedInState"] = currentVsoLoginState.ToLower();
                // Read again after the project update, and returned as the value of the successful
                // result.
                uiGuid = GetCurrentUiGuid(true);
                OperationResult operationResult = new OperationResult(OperationStatusTypes.Success, uiGuid);
                // Saves the connection info for the current UI guid after the result has been
                // built.
                SaveConnectionInfoAginstUiGuid(tfsProjectId);
                //If we have come so far, then login must be a success.
                return operationResult;

                #endregion
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Creates new service access token and saves model information.
        /// </summary>
        /// <param name="model">user model</param>
        private OperationResult OAuthInitiateService(UserModels model, string vsoTfsServer, ref bool autoConnect)
        {
            DebugLogger.LogDebug("UserController.OAuthInitiateService(): Start");
            OperationResult operationResult = null;
            string currentToken = TokenKey;

            string userDomain = string.Empty;
            string emailAddress = string.Empty;
            emailAddress = model.EmailAddress;
            if (!string.IsNullOrEmpty(model.EmailAddress) && model.EmailAddress.Contains("\\"))
            {
                string[] _arrParts = model.EmailAddress.Split('\\');
                if (_arrParts != null && _arrParts.Length == 2)
                {
                    emailAddress = _arrParts[1].ToString();
                    userDomain = _arrParts[0].ToString();
                }
            }

            // An empty TokenKey requests a new service token; otherwise the branch further down
            // validates the existing one.
            if (string.IsNullOrEmpty(currentToken))
            {
                DebugLogger.LogDebug("## Service token not found, creating new token with service.");
                // The consumer credentials come from appSettings and are sent as headers with
                // every token request.
                string consumerKey = ConfigurationManager.AppSettings["WebServiceConsumerKey"];
                string consumerSecret = ConfigurationManager.AppSettings["WebServiceConsumerSecret"];
                string serverUserDomain = model.UserDomain;
                string oAuthAccessToken = model.OAuthAccessToken;
                DateTime tokenExpireDateTime = model.OAuthTokenExpireDateTime;
                string password = model.Password;

                //Callback URL
                string controllerName = ControllerContext.RouteData.GetRequiredString("controller");
                string controllerActionName = "GetAccessKey";
                // The callback is the scheme, host and port of this request followed by the route
                // of GetAccessKey on the current controller.
                string redirectURL = Request.Url.GetLeftPart(UriPartial.Authority) + Url.Action(controllerActionName, controllerName);

                HttpWebRequest request;
                // A bodiless GET; all user values travel URL-encoded in headers.
                request = (HttpWebRequest)WebRequest.Create(new Uri(GetServiceURL(Service.Authenticator) + "/BeginAuthenticate"));
                request.Method = "GET";
                request.ContentLength = 0;
                request.ContentType = "application/json";
                request.Headers.Add("consumerkey", consumerKey);
                request.Headers.Add("consumersecret", consumerSecret);
                request.Headers.Add("callback", redirectURL);
                request.Headers.Add("SetServerUri", HttpUtility.UrlEncode(vsoTfsServer));
                request.Headers.Add("id", HttpUtility.UrlEncode(emailAddress));
                request.Headers.Add("domain", HttpUtility.UrlEncode(serverUserDomain));
                // Only ShowLoginDialog mode sends a password; the token path sends the OAuth token
                // and waits 600000 ms, ten minutes, while the password path keeps the
                // HttpWebRequest default timeout.
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ShowLoginDialog))
                {
                    request.Headers.Add("pwd", HttpUtility.UrlEncode(password));
                }
                else
                {
                    request.Timeout = 600000;
                    request.Headers.Add("oauthtoken", oAuthAccessToken);
                }
                try
                {
                    // GetResponse throws WebException for error statuses, and any other status
                    // than OK is turned into HttpException here, so both end in the catch below.
                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    {
                        if (response == null || response.StatusCode != HttpStatusCode.OK)
                        {
                            throw new HttpException((int)response.StatusCode, response.StatusDescription);
                        }
                        else
                        {
                            using (Stream dataStream = response.GetResponseStream())
                            {
                                if (dataStream == null)
                                {
                                    // A response without a stream fails with a generic message and
                                    // leaves the controller state untouched.
                                    operationResult = new OperationResult(OperationStatusTypes.Failed, "Some error occured");
                                }
                                else
                                {
                                    StreamReader reader = new StreamReader(dataStream, Encoding.UTF8);
                                    // The whole body is read as UTF-8 before parsing.
                                    string responseFromServer = reader.ReadToEnd();

                                    if (!string.IsNullOrEmpty(responseFromServer))
                                    {
                                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                                        // The body must be a JSON string: the text "\"k\"" yields
                                        // k, while a JSON null yields an empty key, which counts
                                        // as failure.
                                        string cookieTokenKey = (serializer.Deserialize(responseFromServer, typeof(string)) ?? string.Empty).ToString();

                                        if (string.IsNullOrEmpty(cookieTokenKey))
                                        {
                                            DebugLogger.LogDebug("## Failed to get token key.");
                                            operationResult = new OperationResult(OperationStatusTypes.Failed, "Failed to get token key.");
                                        }
                                        else
                                        {
                                            DebugLogger.LogInfo("cookieTokenKey: " + MaskSecretForLog(cookieTokenKey) + " TokenCollection.Count:" + TokenCollection.Count.ToString());
                                            DebugLogger.LogInfo("UserName: " + UserName + " userDomain: " + UserDomain);

                                            // Set through ref, so OAuthCallHandleCore passes true
                                            // to OAuthUpdateTFSData after a new token is issued.
                                            autoConnect = true;
                                            TokenKey = cookieTokenKey;
                                            OAuthAccessTokenInfo = new OAuthAccessTokenInfo()
                                            {
                                                OAuthTokenKey = oAuthAccessToken,
                                                OAuthTokenExpireDateTime = tokenExpireDateTime
                                            };
                                            UserName = emailAddress;
                                            // A domain on the model wins over the one split from
                                            // the email.
                                            UserDomain = string.IsNullOrEmpty(model.UserDomain) ? userDomain : model.UserDomain;
                                            IsUserLoggedIn = true;
                                            TfsServerURL = vsoTfsServer;
                                            var cachedUserTokenWithTFSServer = UserTokensWithTfsServer;
                                            // Entries are keyed by the model's server URL but
                                            // store vsoTfsServer; an existing entry for the key is
                                            // kept and not refreshed.
                                            if(!cachedUserTokenWithTFSServer.ContainsKey(model.TFSServerURL))
                                            {
                                                var obj = new TargetServerInfo();
                                                obj.UserName = emailAddress;
                                                obj.TargetServerUrl = vsoTfsServer;
                                                obj.Domain = model.UserDomain;
                                                obj.TargteServerTokenKey = cookieTokenKey;
                                                cachedUserTokenWithTFSServer.Add(model.TFSServerURL, obj);
                                                // The changed dictionary is written back through the
                                                // property.
                                                UserTokensWithTfsServer = cachedUserTokenWithTFSServer;
                                            }
                                            DebugLogger.LogDebug("## New token key generated successfully");
                                            operationResult = new OperationResult(OperationStatusTypes.Success);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    //In case of Exception, make sure we don't have any junk information left.
                    TokenKey = string.Empty;
                    UserName = string.Empty;
                    UserDomain = string.Empty;
                    IsUserLoggedIn = false;
                    TfsServerURL = string.Empty;

                    // isReported starts true and ReportException may change it through ref; a
                    // reported exception yields a result carrying exceptionId, otherwise the
                    // exception object itself.
                    bool isReported = true;
                    var exceptionId = ExceptionHelper.ReportException(ex, ref isReported);
                    DebugLogger.LogError(ex);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
                    if (isReported)
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionId);
                    }
                }
            }
            else
            {
                // Branch for a token already held: the identity is cleared first so a failed
                // validation leaves nothing signed in.
                DebugLogger.LogDebug("## Existing service token found, ValidateUserSession() with this token: " + MaskSecretForLog(TokenKey));
                //Clear the current state completely, then do validation.
                TokenKey = string.Empty;
                // Logs the current UI guid and the now emptied token.
                DebugLogger.LogDebug("Token Key For UIGUID after clearing it in validate session: "+this.GetCurrentUiGuid(true)+ " is: "+TokenKey);
                UserName = string.Empty;
                UserDomain = string.Empty;
                IsUserLoggedIn = false;
                TfsServerURL = string.Empty;

                //Service token found in request cookies. Now validate this token.
                bool isValidSession = ValidateSessionFromServer(currentToken);
                // The boolean maps to only two codes: WASuccess for a valid session,
                // WASuccessContinue otherwise.
                WAStatusCode signInStatus = WAStatusCode.WASuccessContinue;
                if (isValidSession)
                    signInStatus = WAStatusCode.WASuccess;

                DebugLogger.LogDebug("## ValidateUserSession() signInStatus: " + signInStatus.ToString());

                switch (signInStatus)
                {
                    case WAStatusCode.WASuccess:
                        {
                            DebugLogger.LogDebug("## Token is valid");
                            DebugLogger.LogInfo("cookieTokenKey: " + MaskSecretForLog(currentToken) + " TokenCollection.Count:" + TokenCollection.Count.ToString());
                            DebugLogger.LogInfo("UserName: " + UserName + " userDomain: " + UserDomain);
                            // Restores the token that validated and sets the identity from the
                            // model as the creation branch does, but leaves OAuthAccessTokenInfo,
                            // autoConnect and UserTokensWithTfsServer unchanged.
                            TokenKey = currentToken;
                            UserName = emailAddress;
                            UserDomain = string.IsNullOrEmpty(model.UserDomain) ? userDomain : model.UserDomain;
                            IsUserLoggedIn = true;
                            TfsServerURL = vsoTfsServer;

                            DebugLogger.LogInfo("cookieTokenKey: " + MaskSecretForLog(currentToken) + " TokenCollection.Count:" + TokenCollection.Count.ToString());
                            DebugLogger.LogInfo("UserName: " + UserName + " userDomain: " + UserDomain);
                            operationResult = new OperationResult(OperationStatusTypes.Success);
                            break;
                        }
                    case WAStatusCode.WALogOffConnect:
                    case WAStatusCode.WASuccessContinue:
                        {
                            //Token is not valid, set it to null and try to create new token.
                            DebugLogger.LogDebug("## Token is not valid, setting current token null and creating new token.");
                            // Relies on TokenKey having been emptied above, so the nested call
                            // takes the creation branch; its result becomes this call's result.
                            operationResult = OAuthInitiateService(model, vsoTfsServer, ref autoConnect);
                            DebugLogger.LogDebug("Token Key After session Expired: " + MaskSecretForLog(TokenKey));
                            break;
                        }

                }
            }
            DebugLogger.LogDebug("UserController.OAuthInitiateService(): End");
            return operationResult;
        }

        /// <summary>
        /// Hides a secret value so that it can be written to the log.
        /// </summary>
        private static string MaskSecretForLog(string value)
        {
            // Any non-empty value becomes "***" and null or empty becomes empty, so the log shows
            // only whether a secret was present, never its length or characters.
            return string.IsNullOrEmpty(value) ? string.Empty : "***";
        }
        #endregion
    }
}
