/*
 * Connects to one team project on a TFS or Visual Studio Team Services server and answers project,
 * user, group, team, iteration, attachment and field-value queries through the VSS REST clients.
 * SetVsoTfsClientToken has to run before Connect: it stores the OAuth token and the work-item
 * client parameters, and Connect rejects the call while that stored token is empty. Connect then
 * fills the state that later calls read: the base URI, the project HTTP client, the team project,
 * the credentials, the logged-in user info and the work-item project wrapper. Most query methods
 * block on async REST calls with .Result, log failures through Helper or DebugLogger, and return
 * an empty or null result instead of throwing. Identity lookups first choose a host, which is the
 * collection URI for on-premises servers and the account's vssps host otherwise. Project and field
 * scans split into tasks that go to CommonUtility.RunTaskPool with a limit of 20, and locks guard
 * the shared lists.
 */
using Integration.TFS.TFSVSO.Classes;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.Identity;
using Microsoft.VisualStudio.Services.Identity.Client;
using Microsoft.VisualStudio.Services.OAuth;
using Microsoft.VisualStudio.Services.WebApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Torrarix.TfsClients.Api;

namespace Integration.TFS.TFSVSO.Implementation
{
    /// <summary>
    /// Holds one connection at a time, because each Connect overwrites the shared fields.
    /// Helper.Logger and Helper.TFSProject are static, so every instance uses the same logger and
    /// sees the project most recently stored by CreateWiProject.
    /// </summary>
    public class VsoTfsClient : ITFSClient, IDisposable
    {
        #region -- Constants --
        /// <summary>
        /// The only entry GetProjectCollections ever returns, whatever server URI it is given.
        /// </summary>
        private const string DEFAULT_VSO_COLLECTION = "DefaultCollection";
        /// <summary>
        /// Error-code prefix that switches the identity readers from one batched read to one read
        /// per identity. It is matched case-insensitively against the start of the trimmed
        /// exception message.
        /// </summary>
        private const string TFS_ERROR_CODE_IDENTITY = "TF400815";
        /// <summary>
        /// Query-parameter names that carry the attachment guid and file name in older attachment
        /// URIs. GetFileStream compares them case-insensitively, and
        /// DownloadFileAsStreamUsingRestApi passes them to CommonUtility.GetParameterValueFromUri.
        /// </summary>
        private const string CONST_FILENAME_GUID = "FileNameGuid";
        private const string CONST_FILENAME = "FileName";
        /// <summary>
        /// When GetAllProjectWiTypesFieldInfoByRefName is asked for this field reference name, it
        /// reads each work-item type's state list instead of the field's allowed values.
        /// </summary>
        private const string CONST_REF_STATE = "System.State";
        /// <summary>
        /// Group account names whose expanded member ids seed the user scans: valid users for
        /// GetTfsIdentities and administrators for GetTfsUsersList.
        /// </summary>
        private const string CONST_PROJECT_COLLECTION_VALID_USERS = "Project Collection Valid Users";
        private const string CONST_PROJECT_COLLECTION_ADMINISTRATORS = "Project Collection Administrators";
        /// <summary>
        /// Descriptor identity types that count as users in the membership scans. An identity whose
        /// SchemaClassName is User but whose descriptor has another type is still skipped.
        /// </summary>
        private const string CONST_WINDOWS_IDENTITY = "System.Security.Principal.WindowsIdentity";
        private const string CONST_CLAIMS_IDENTITY = "Microsoft.IdentityModel.Claims.ClaimsIdentity";
        /// <summary>
        /// SchemaClassName value an identity must have before its descriptor type is checked in the
        /// user scans.
        /// </summary>
        private const string CONST_IDENTITY_TYPE_USER = "User";
        #endregion

        #region -- Members --

        /// <summary>
        /// The application URI passed to Connect, kept exactly as given. ServerUri returns it, and
        /// the identity methods derive their host from it. It is reset to null when Connect fails.
        /// </summary>
        private Uri mBaseUri = null;
        /// <summary>
        /// Built in Connect from the collection-only server URI. Its BaseAddress is reused as the
        /// base for the work, team and work-item wrapper clients, and Authenticate only checks
        /// whether it exists.
        /// </summary>
        private ProjectHttpClient mProjectHttpClient = null;
        /// <summary>
        /// The connected team project. CheckIsDefaultTeam and PortalUri read it, so both need a
        /// successful Connect.
        /// </summary>
        private TeamProject mTeamProject = null;
        /// <summary>
        /// Credentials wrapping the current OAuth token. They are replaced, not changed, whenever
        /// the token changes, so only clients built after the change carry the new token.
        /// </summary>
        private VssCredentials mVssCredentials;
        /// <summary>
        /// Token stored by SetVsoTfsClientToken. Connect refuses to run while it is empty.
        /// DownloadFileAsStreamUsingRestApi and GetTfsUserProfileImage build their own requests
        /// from it directly.
        /// </summary>
        private string mOAuthAccessToken = string.Empty;
        /// <summary>
        /// Created in Connect. When the token is refreshed, its EmailAddress is paired with the
        /// token to make the network credentials handed to the work-item wrapper.
        /// </summary>
        private ILoggedInUserInfo mUserInfo;
        /// <summary>
        /// Work-item project wrapper built by CreateWiProject. Project exposes it, and its Id is
        /// parsed as the project guid by the iteration and team-field queries.
        /// </summary>
        private VsoWIProject mWiProject;
        /// <summary>
        /// Team value passed to Connect. GetCurrentIterationPath falls back to it, parsed as a
        /// guid, when the caller gives no valid team id.
        /// </summary>
        private string mTeamName = string.Empty;


        /// <summary>
        /// Client must store the active project info and return
        /// it whenever implementation of ActiveProject method is called. 
        /// </summary>
        private TFSProjectInfo mActiveProjectInfo = null;
        /// <summary>
        /// Project connection info object, this will gives the loggedin user access (Read or Read-Write) to the selected project. 
        /// And user can publish test results to TFS, if he has Read-Write access to the project. 
        /// </summary>
        private ProjectConnectionInfo projectConnectionInfo = null;

        /// <summary>
        /// Parameters for the work item tracking REST clients.
        /// </summary>
        private WITrackingHttpClientParam mWiTrackingHttpClientParam = null;
        #endregion

        #region -- private Method(s) --

        /// <summary>
        /// Disconnect form the Current Project
        /// </summary>
        private void DisconnectCore()
        {
            // Clearing mActiveProjectInfo is what turns IsConnected false. The base URI, the
            // credentials, the user info and the work-item wrapper keep their values.
            mActiveProjectInfo = null;
            mTeamProject = null;
            mProjectHttpClient = null;
            // projectConnectionInfo is only created inside Connect, so Disconnect needs a Connect
            // that got at least that far.
            projectConnectionInfo.ProjectConnectionStatus = ProjectConnectionStatus.NotConnected;
        }
        /// <summary>
        /// Updates the access token in client objects
        /// </summary>
        private void UpdateOAuthAccessToken()
        {
            // Before Connect has built credentials there is nothing to rebuild. The caller has
            // already stored the new token, and the next Connect builds its credentials from it.
            if (mVssCredentials == null)
            {
                return;
            }

            // The project client is rebuilt because credentials are fixed when an HTTP client is
            // constructed. It keeps the previous base address, so it is rebuilt only while a
            // project client exists.
            mVssCredentials = new VssCredentials(new VssOAuthAccessTokenCredential(this.mOAuthAccessToken));
            if (this.mProjectHttpClient != null)
            {
                mProjectHttpClient = new ProjectHttpClient(this.mProjectHttpClient.BaseAddress, mVssCredentials);
            }
            // The wrapper gets both the VSS credentials and a NetworkCredential made of the user's
            // email with the token as password. mUserInfo is set in Connect before the wrapper is
            // created, so it is available whenever the wrapper exists.
            if (this.mWiProject != null)
            {
                mWiProject.UpdateVssCredentials(mVssCredentials, new NetworkCredential(mUserInfo.EmailAddress, this.mOAuthAccessToken));
            }
        }
        /// <summary>
        /// Downloads the file from VSO server using File's guid.
        /// </summary>
        /// <param name="fileUri">Uri of the file as stored in workitem.</param>
        /// <param name="uriFileName">File's original file name in TFS.</param>
        /// <returns></returns>
        private OperationResult GetFileStream(Uri fileUri, out string uriFileName)
        {
            // Extracts the attachment guid, and for the query form also the file name, then
            // streams the attachment through a work-item tracking client built from
            // mWiTrackingHttpClientParam. On success the stream is the result's payload and
            // uriFileName holds the parsed name. Every malformed shape returns Failed with
            // "Invalid file URI", and any exception is logged and returned as Failed with the
            // exception attached.
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            var serverUri = TFSUtility.GetServerUriWithCollectionOnly(mBaseUri);
            uriFileName = string.Empty;
            string fileGuid = string.Empty;
            string fileName = string.Empty;
            try
            {
                string query = fileUri.Query;
                // Two URI shapes are accepted. REST attachment URLs contain _apis/wit/attachments/
                // and carry the guid as a path piece. Other URLs must carry the guid and name as
                // query parameters.
                var isNewFileUri = fileUri.ToString().Contains("_apis/wit/attachments/");
                if (!isNewFileUri)
                {
                    if (string.IsNullOrEmpty(query))
                    {
                        return new OperationResult(OperationStatusTypes.Failed, "Invalid file URI");
                    }

                    // Uri.Query keeps the leading '?', so it is dropped before splitting;
                    // otherwise the first key would read "?FileNameGuid" and never match.
                    if (query.StartsWith("?"))
                    {
                        query = query.Remove(0, 1);
                    }
                    // At least two &-separated pairs are required, and only the first two are
                    // examined. Each must split on '=' into exactly two pieces, so a value that
                    // itself contains '=' is rejected. Example: "FileNameGuid=abc&FileName=a.txt"
                    // gives the guid abc and the name a.txt, and the reversed order gives the same
                    // result.
                    string[] parts = query.Split('&');
                    if (parts.Length < 2)
                    {
                        return new OperationResult(OperationStatusTypes.Failed, "Invalid file URI");
                    }
                    string[] str1 = parts[0].Split('=');
                    if (str1.Length != 2)
                    {
                        return new OperationResult(OperationStatusTypes.Failed, "Invalid file URI");
                    }
                    string[] str2 = parts[1].Split('=');
                    if (str2.Length != 2)
                    {
                        return new OperationResult(OperationStatusTypes.Failed, "Invalid file URI");
                    }

                    // Keys are compared case-insensitively, and either of the two pairs may hold
                    // either key. Two pairs that both hold the same key fail the second lookup.
                    if (str1[0].ToLower() == CONST_FILENAME_GUID.ToLower())
                    {
                        fileGuid = str1[1];
                    }
                    else if (str2[0].ToLower() == CONST_FILENAME_GUID.ToLower())
                    {
                        fileGuid = str2[1];
                    }
                    else
                    {
                        return new OperationResult(OperationStatusTypes.Failed, "Invalid file URI");
                    }

                    if (str1[0].ToLower() == CONST_FILENAME.ToLower())
                    {
                        fileName = str1[1];
                    }
                    else if (str2[0].ToLower() == CONST_FILENAME.ToLower())
                    {
                        fileName = str2[1];
                    }
                    else
                    {
                        return new OperationResult(OperationStatusTypes.Failed, "Invalid file URI");
                    }

                    // A pair such as "FileName=" passes the split check with an empty value, so
                    // empty values are rejected here.
                    if (string.IsNullOrEmpty(fileGuid) || string.IsNullOrEmpty(fileName))
                    {
                        return new OperationResult(OperationStatusTypes.Failed, "Invalid file URI");
                    }
                }
                else
                {
                    string[] attachments = fileUri.ToString().Split('/');
                    if (attachments.Length == 9)
                    {
                        fileGuid = attachments[8];
                        fileName = string.Empty;
                    }
                    else
                    {
                        return new OperationResult(OperationStatusTypes.Failed, "Invalid file URI");
                    }

                }
                // A new client is created per call with credentials from
                // mWiTrackingHttpClientParam, so SetVsoTfsClientToken must have run. A guid string
                // that does not parse makes new Guid throw FormatException, and a server error
                // arrives as an AggregateException from .Result. The catch below turns both into
                // Failed.
                var workItemTrackingHttpClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                var fileStream = workItemTrackingHttpClient.GetAttachmentContentAsync(new Guid(fileGuid), fileName).Result;
                uriFileName = fileName;
                result = new OperationResult(OperationStatusTypes.Success, fileStream);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            return result;
        }

        /// <summary>
        /// To create all Wi Project objects
        /// </summary>
        /// <param name="projectId"></param>
        private void CreateWiProject(string projectId)
        {
            // Fetches the project again with capabilities included, decides Git or not from the
            // versioncontrol capability, and builds the work-item wrapper from the shared
            // parameters, the project base address, the credentials, the team name and the user
            // info.
            Helper.Log(LogLevel.Debug, "WorkItemManager.GetProject(): Trying to get project from WorkItemStore");
            TeamProject wiProject = null;
            try
            {
                wiProject = mProjectHttpClient.GetProject(projectId, true, false).Result;
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            VsoGuids vsoGuids = new VsoGuids();
            vsoGuids.ProjectGuid = wiProject.Id;
            // Compared case-insensitively, so any casing of "git" marks the project as Git and
            // every other source-control type gives false.
            bool isGit = wiProject.Capabilities["versioncontrol"]["sourceControlType"].ToLower() == "git";
            mWiProject = new VsoWIProject(mWiTrackingHttpClientParam, this.mProjectHttpClient.BaseAddress, mVssCredentials, isGit, null, vsoGuids, wiProject, mTeamName, mUserInfo);

            // Stored on the static Helper, so the project is visible to everything that reads
            // Helper.TFSProject, not only to this instance.
            Helper.TFSProject = wiProject;
            Helper.Log(LogLevel.Debug, "WorkItemManager.GetProject(): Project get from WorkItemStore - Success");
        }

        #endregion

        #region "connect/disconnect"

        /// <summary>
        /// Connects to TFS
        /// </summary>
        /// <param name="appUri">the Uri of application</param>
        /// <param name="projectName">Name of the project</param>
        /// <param name="teamName">Name of the Team to which the User belongs</param>
        /// <param name="oAuthAccessToken">OAuthAccessToken required to access TFS VSO</param>
        /// <param name="collectionName">Collection name, if the TFS is OnPrem</param>
        /// <returns>Result of the connection</returns>
        public OperationResult Connect(string appUri, string projectName, string projectId, string teamName, string accessTokenKey, bool isVsoMode, bool enableLoadBalancer, string oAuthAccessToken = null, string collectionName = null, string collectionId = null)
        {
            // The token checked here is the one stored by SetVsoTfsClientToken, so that call must
            // come first or every Connect fails at this point.
            if (string.IsNullOrEmpty(mOAuthAccessToken))
            {
                return new OperationResult(OperationStatusTypes.Failed, "For TFS VSO OAuth Access Token cannot be null or empty.");
            }

            // Both values are dereferenced below, so empty ones stop here with a Failed result
            // before any field changes.
            if (string.IsNullOrEmpty(appUri) || string.IsNullOrEmpty(projectId))
            {
                return new OperationResult(OperationStatusTypes.Failed, "Server & project URI cannot be null or empty.");
            }

            try
            {
                // The project client is rooted at the collection-only form of appUri, while
                // mBaseUri keeps appUri exactly as given.
                Uri serverUri = TFSUtility.GetServerUriWithCollectionOnly(appUri);

                mVssCredentials = new VssCredentials(new VssOAuthAccessTokenCredential(this.mOAuthAccessToken));

                DebugLogger.LogDebug("OAuth Access Token is " + (string.IsNullOrEmpty(mOAuthAccessToken) ? "empty" : "set"));
                DebugLogger.LogDebug("Project id is " + projectId);
                DebugLogger.LogDebug("ServerUri id is " + serverUri);
                mBaseUri = new Uri(appUri);
                mProjectHttpClient = new ProjectHttpClient(serverUri, mVssCredentials);
                // A projectId given as a full URI under the server is cut down to its last path
                // segment with the braces removed; for example, "<server>_apis/projects/{p1}"
                // becomes "p1". A plain id or name that does not contain the server URI is used
                // unchanged.
                if (projectId.Contains(serverUri.ToString()))
                {
                    var suiteIdarray = projectId.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    if (suiteIdarray != null && suiteIdarray.Length > 0)
                    {
                        projectId = suiteIdarray[suiteIdarray.Length - 1];
                    }
                    projectId = projectId.Replace("{", "").Replace("}", "");
                }

                // Blocking read with capabilities included, which the processTemplate lookup below
                // and the versioncontrol lookup in CreateWiProject need. A transport or server
                // error throws here and goes to the catch, which clears all connection state.
                mTeamProject = mProjectHttpClient.GetProject(projectId, true, false).Result;
                if (mTeamProject == null)
                {
                    // When no project comes back, the credentials and project client are dropped
                    // so Authenticate reports false, and the call fails without touching the other
                    // fields.
                    mVssCredentials = null;
                    mProjectHttpClient = null;
                    return new OperationResult(OperationStatusTypes.Failed, "Project not found.");
                }

                // Setting mActiveProjectInfo is what makes IsConnected true. It also stores the
                // process template name that GetProcessTemplateNameOfSelectedProject later
                // returns.
                mActiveProjectInfo = new TFSProjectInfo(mTeamProject.Url, mTeamProject.Name, mTeamProject.State.ToString(), mTeamProject.Capabilities["processTemplate"]["templateName"]);
                // Built from mBaseUri and the new credentials. It must exist before
                // CreateWiProject, which passes it into the wrapper.
                mUserInfo = new LoggedInUserInfo(mBaseUri, this.mVssCredentials);

                VsoGuids vsoGuids = new VsoGuids() { ProjectGuid = mTeamProject.Id, CollectionGuid = TFSUtility.DEFAULT_COLLECTION_GUID };
                mTeamName = teamName;
                // Each Connect makes a new status object. Its status becomes Connected only after
                // CreateWiProject returns, so if that step throws, the catch marks it
                // NotConnected.
                projectConnectionInfo = new ProjectConnectionInfo();

                // CreateWiProject reads mProjectHttpClient, mTeamName, mUserInfo, mVssCredentials
                // and mWiTrackingHttpClientParam, so it has to run after all of them are set.
                CreateWiProject(projectId);

                projectConnectionInfo.ProjectConnectionStatus = ProjectConnectionStatus.Connected;
                return new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception ex)
            {
                // Any failure clears the project client, credentials, user info, wrapper and
                // project info, so IsConnected and Authenticate both report false. The token and
                // mWiTrackingHttpClientParam are kept, so Connect can be tried again without
                // setting them.
                this.mBaseUri = null;
                this.mWiProject = null;
                this.mUserInfo = null;
                this.mActiveProjectInfo = null;
                this.mTeamProject = null;
                this.mProjectHttpClient = null;
                this.mVssCredentials = null;
                Helper.Log(LogLevel.Error, ex);
                // The REST calls are awaited with .Result, which wraps the server's exception in
                // an AggregateException, so the inner exception is logged separately to show the
                // server error.
                if (ex.InnerException != null)
                {
                    Helper.Log(LogLevel.Error, ex.InnerException);
                }
                if (projectConnectionInfo != null)
                {
                    projectConnectionInfo.ProjectConnectionStatus = ProjectConnectionStatus.NotConnected;
                }
                Helper.Log(LogLevel.Error, ex);
                return new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
        }


        #endregion

        #region "ITFSClient Implementation"

        /// <summary>
        /// Project object
        /// </summary>
        public IWIProject Project => mWiProject;
        /// <summary>
        /// Gets the active logged-in user info object.
        /// </summary>
        public ILoggedInUserInfo User
        {
            get { return mUserInfo; }
        }


        /// <summary>
        /// Checks only mActiveProjectInfo. That value is set at the end of a successful Connect and
        /// cleared by Disconnect or by a failed Connect.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return mActiveProjectInfo != null;
            }
        }
        public string ServerUri
        {
            get
            {
                if (mBaseUri != null)
                {
                    return mBaseUri.ToString();
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Reads the project client's base address, which is null before Connect and after
        /// Disconnect, so this property needs a live connection.
        /// </summary>
        public string Name => mProjectHttpClient.BaseAddress.ToString();

        public ITFSProjectInfo WorkingProject => mActiveProjectInfo;

        /// <summary>
        /// Taken from the "web" entry in the connected project's reference links, so it needs
        /// Connect and a project that carries that link.
        /// </summary>
        public Uri PortalUri => new Uri(((ReferenceLink)mTeamProject.Links.Links["web"]).Href);

        public string TfsServerVersion => string.Empty;

        /// <summary>
        /// DisconnectCore does the clearing, and the result always reports success.
        /// </summary>
        public OperationResult Disconnect()
        {
            DisconnectCore();
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Returns the collection the VSO TFS has (only default collection).
        /// </summary>
        /// <param name="serverUri">Parameter ignored for VSO.</param>
        /// <returns>Collection of collection names.</returns>
        public ICollection<string> GetProjectCollections(string serverUri)
        {
            List<string> collections = new List<string>();
            collections.Add(VsoTfsClient.DEFAULT_VSO_COLLECTION);

            return collections;
        }

        public ICollection<string> GetRegisteredServers()
        {
            // Returns a new empty collection on every call without contacting a server.
            return new System.Collections.ObjectModel.Collection<string>();
        }

        public ICollection<ITFSProjectInfo> GetProjects()
        {
            // Pages through project references until a page comes back null or empty. It then
            // fetches each project's full details in parallel tasks to read its Git flag and
            // process template. Any failure is logged and the projects gathered so far are
            // returned, so the list can be partial or empty.
            List<ITFSProjectInfo> projectInfoList = new List<ITFSProjectInfo>();

            try
            {
                List<TeamProjectReference> teamProjects = new List<TeamProjectReference>();
                int skipProjects = 0;
                IEnumerable<TeamProjectReference> projectPageResults = null;
                do
                {
                    // skip is set to the number of projects collected so far. If the server
                    // returns pages of 100, for example, the calls skip 0, then 100, then 200, and
                    // the loop ends on the first empty page.
                    projectPageResults = mProjectHttpClient.GetProjects(null, null, skip: skipProjects).Result;

                    if (projectPageResults != null && projectPageResults.Any())
                    { 
                        teamProjects.AddRange(projectPageResults);
                        skipProjects = teamProjects.Count;
                    }
                }
                while (projectPageResults != null && projectPageResults.Any());

                List<Task> tasks = new List<Task>();
                for(int i=0;i<teamProjects.Count; i++)
                {
                    // Copied into a local declared inside the loop, so each task captures its own
                    // project reference and not the shared index i.
                    TeamProjectReference teamProjectref = teamProjects[i];
                    // new Task creates a task that has not started. The whole list is handed to
                    // CommonUtility.RunTaskPool with a limit of 20, and the caller waits on it.
                    var task = new Task(() =>
                    {
                        TeamProject teamProject = mProjectHttpClient.GetProject(teamProjectref.Id.ToString(), true, false).Result;
                        // Git is read from the gitEnabled capability here, while CreateWiProject
                        // compares the sourceControlType capability instead.
                        bool isGit = Convert.ToBoolean(teamProject.Capabilities["versioncontrol"]["gitEnabled"]);
                        TFSProjectInfo projectInfo = new TFSProjectInfo(teamProject.Url, teamProject.Name, teamProject.State.ToString(), teamProject.Capabilities["processTemplate"]["templateName"], teamProject.Id, isGit);
                        // Tasks can finish on different threads and List<T> is not thread-safe, so
                        // adds are serialized. The final order follows completion order, not the
                        // server's paging order.
                        lock (projectInfoList)
                        {
                            projectInfoList.Add(projectInfo);
                        }
                    });

                    tasks.Add(task);
                }

                // A faulted task comes back out of Wait as an AggregateException, and the catch
                // logs it while keeping the projects already added.
                CommonUtility.RunTaskPool(tasks, 20).Wait();
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            return projectInfoList;
        }

        /// <summary>
        /// Sets the static Helper.Logger, so the logger applies to every client and helper that
        /// logs through Helper, not only this instance.
        /// </summary>
        public void SetLoggerInstance(ILogger logger)
        {
            Helper.Logger = logger;
        }

        public ITfsUser[] GetAllTfsServerUsers()
        {
            // Returns an empty array without contacting the server; the overload below does the
            // same.
            List<ITfsUser> userList = new List<ITfsUser>();
            return userList.ToArray();
        }

        public ITfsUser[] GetAllTfsServerUsers(Uri serverUri, ICredentials credentials)
        {
            return new ITfsUser[0];
        }

        public System.Globalization.CultureInfo CultureInformation
        {
            // Reading this property always throws NotSupportedException, so callers must not rely
            // on it for this client type.
            get { throw new NotSupportedException(); }
        }

        public ICredentials ActiveCredentials
        {
            // Always returns null, and the setter ignores assignments. Requests are authenticated
            // with mVssCredentials or the stored token instead.
            get { return null; }
            set { }
        }

        public ICredentials GITCredentials
        {
            get { return null; }
            set { }
        }
        public bool CheckIsDefaultTeam(string strTeamGuid)
        {
            // Returns true only when the string parses as a guid equal to the connected project's
            // default team id. An empty or unparsable string gives false, and an exception, such
            // as one raised before Connect, is logged and also gives false.
            bool bIsDefaultindexUpdated = false;
            try
            {
                if (!string.IsNullOrEmpty(strTeamGuid))
                {
                    Guid gTeamGuid;
                    var status = Guid.TryParse(strTeamGuid, out gTeamGuid);
                    if (status && mTeamProject.DefaultTeam.Id == gTeamGuid)
                    {
                        bIsDefaultindexUpdated = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            return bIsDefaultindexUpdated;
        }

        #endregion

        /// <summary>
        /// Store the OAuthAccessToken being used in DI so that we don't need to further create one and store it so that it can used for accessing TFSVSO server.
        /// </summary>
        /// <param name="userEmail">User's email address</param>
        /// <param name="oAuthAccessToken">The OAuthAccessToken value provided by DI. It would be used for accessing TFSVSO server.</param>
        public void SetVsoTfsClientToken(string baseUri, string userEmail, string oAuthAccessToken)
        {
            // The base URI is reduced to its collection-only form. These parameters feed every
            // client built through TFSUtility.GetVssCredentials, including the attachment, work,
            // team and field-value clients.
            mWiTrackingHttpClientParam = new WITrackingHttpClientParam { BaseUri = TFSUtility.GetServerUriWithCollectionOnly(baseUri), UserEmailAddress = userEmail };
            string key = mWiTrackingHttpClientParam.VstsTokenKey;
            // The token is saved in the Redis cache under the key taken from the new parameters'
            // VstsTokenKey, so it is cached before the in-memory copy changes.
            RedisHelper.SaveInCache(key, oAuthAccessToken);

            this.mOAuthAccessToken = oAuthAccessToken;
            // Must come after the assignment above, because the refresh builds new credentials
            // from mOAuthAccessToken.
            UpdateOAuthAccessToken();
        }

        /// <summary>
        /// Checks authentication
        /// </summary>
        /// <returns></returns>
        public bool Authenticate()
        {
            // Only reports whether a project client exists. No server call is made, so the answer
            // does not show whether the token is still accepted.
            return (mProjectHttpClient != null);
        }

        public ProjectConnectionInfo ProjectConnectionInfo
        {
            get { return this.projectConnectionInfo; }
        }


        /// <summary>
        /// TFS Utility object
        /// </summary>
        /// <returns>TFS Utiliy Instance.</returns>
        public Torrarix.TfsClients.Api.ITfsUtility GetTfsUtility()
        {
            return TFSUtility.GetInstance();
        }

        public string GetCurrentIterationPath(string teamId = null)
        {
            // Resolves a team guid, asks the work client for that team's current iterations, and
            // returns the path of the first one whose start and finish bracket the local time.
            // teamId is used when it parses as a guid, and otherwise the team name from Connect is
            // tried. Returns null when no team or project guid parses or when no iteration
            // matches.
            Guid teamGuid;
            bool isValidGuid = Guid.TryParse(teamId, out teamGuid);
            Guid projectGuid;
            // mWiProject is dereferenced here, so this method needs a successful Connect.
            bool isValidprojectGuid = Guid.TryParse(mWiProject.Id, out projectGuid);
            System.DateTime currentDate;
            if (isValidGuid)
            {
                if (isValidprojectGuid)
                {
                    var tfsProvider = new Microsoft.TeamFoundation.Work.WebApi.WorkHttpClient(this.mProjectHttpClient.BaseAddress, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                    var context = new Microsoft.TeamFoundation.Core.WebApi.Types.TeamContext(projectGuid, teamGuid);
                    // The "current" timeframe filter is sent to the server. The date checks below
                    // then pick a single iteration from whatever list comes back.
                    List<Microsoft.TeamFoundation.Work.WebApi.TeamSettingsIteration> iteration = tfsProvider.GetTeamIterationsAsync(context, "current").Result;
                    foreach (var iter in iteration)
                    {
                        currentDate = DateTime.Now;
                        // Both bounds are inclusive and are compared with local DateTime.Now,
                        // including the time of day. If an iteration's dates are null, both
                        // comparisons are false and it never matches.
                        if (currentDate >= iter.Attributes.StartDate)
                        {
                            if (currentDate <= iter.Attributes.FinishDate)
                            {
                                return iter.Path;
                            }
                        }
                    }

                }
            }
            else
            {
                if (isValidprojectGuid)
                {
                    // Fallback branch: the team name stored by Connect is used only when it is
                    // itself a guid. A plain team name, or an empty one, ends in the null return
                    // below.
                    isValidGuid = Guid.TryParse(mTeamName, out teamGuid);
                    if (isValidGuid)
                    {
                        var tfsProvider = new Microsoft.TeamFoundation.Work.WebApi.WorkHttpClient(this.mProjectHttpClient.BaseAddress, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                        var context = new Microsoft.TeamFoundation.Core.WebApi.Types.TeamContext(projectGuid, teamGuid);
                        List<Microsoft.TeamFoundation.Work.WebApi.TeamSettingsIteration> iteration = tfsProvider.GetTeamIterationsAsync(context, "current").Result;
                        foreach (var iter in iteration)
                        {
                            currentDate = DateTime.Now;
                            if (currentDate >= iter.Attributes.StartDate)
                            {
                                if (currentDate <= iter.Attributes.FinishDate)
                                {
                                    return iter.Path;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Download file from TFS related with workitem to local.
        /// </summary>
        /// <param name="fileUri">Attached file url</param>
        /// <param name="downloadPath">File download path</param>
        /// <returns>OperationResult</returns>
        public OperationResult DownloadFile(Uri fileUri, string downloadPath)
        {
            // Gets the attachment stream, then writes it to downloadPath, creating the file or
            // overwriting an existing one. A failed download comes back unchanged. A write failure
            // is logged and returned as Failed with the exception attached.
            OperationResult result = DownloadFileAsStreamUsingRestApi(fileUri);
            if (result.OperationStatus == OperationStatusTypes.Success)
            {
                try
                {
                    Stream webFile = (Stream)result.Tag;
                    // FileMode.Create truncates an existing file, and the using block disposes the
                    // file stream even when CopyTo throws.
                    using (FileStream outStream = new FileStream(downloadPath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        webFile.CopyTo(outStream);
                        outStream.Close();
                    }
                }
                catch (Exception exc)
                {
                    Helper.Log(LogLevel.Error, exc);
                    result = new OperationResult(OperationStatusTypes.Failed, null, exc);
                }
            }
            return result;
        }

        public OperationResult UploadFileToTfsServer(Stream fileStream, string filename)
        {
            // Uploads the stream as a new work-item attachment and returns the attachment's URL as
            // the result payload. Any error is logged and returned as Failed.
            OperationResult result = OperationResult.SuccessWithNoMessage;
            try
            {
                // Rewinds first, so a stream that has already been read or written to the end
                // still uploads its whole content. This means the stream must support seeking.
                fileStream.Position = 0;
                // Built on mBaseUri with mVssCredentials, which Connect sets, so uploads need a
                // connected client.
                var workItemTrackingHttpClient = new WorkItemTrackingHttpClient(mBaseUri, mVssCredentials);
                AttachmentReference attachment = workItemTrackingHttpClient.CreateAttachmentAsync(fileStream, filename).Result;
                result = new OperationResult(OperationStatusTypes.Success, attachment.Url);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            return result;
        }
        private OperationResult DownloadFileAsStreamUsingRestApi(Uri fileUri)
        {
            // Takes the attachment guid from the FileNameGuid query parameter, or else from the
            // last path segment, and takes the name from FileName. It then returns the attachment
            // content stream as the result's payload. Credentials are rebuilt from the stored
            // token on every call, and the client is rooted at ServerUri, which is mBaseUri.
            OperationResult result = new OperationResult(OperationStatusTypes.Success);

            try
            {
                string fileGuid;
                string fileName;

                if (!string.IsNullOrEmpty(fileUri.AbsolutePath) && !string.IsNullOrEmpty(fileUri.AbsoluteUri))
                {
                    fileGuid = CommonUtility.GetParameterValueFromUri(fileUri.AbsoluteUri, CONST_FILENAME_GUID);
                    fileName = CommonUtility.GetParameterValueFromUri(fileUri.AbsoluteUri, CONST_FILENAME);

                    if (string.IsNullOrEmpty(fileGuid))
                    {
                        // Without a guid parameter, the text after the last '/' is used; for
                        // ".../_apis/wit/attachments/g" that is g. A value that is not a guid
                        // makes new Guid throw, and the catch turns that into Failed.
                        int fileGuidStartIndex = fileUri.AbsolutePath.LastIndexOf('/') + 1;
                        if ((fileGuidStartIndex) != -1)
                        {
                            fileGuid = fileUri.AbsolutePath.Substring(fileGuidStartIndex);
                        }
                    }
                }
                else
                    return new OperationResult(OperationStatusTypes.Failed, "Invalid file URI");

                VssCredentials credentials = new VssCredentials(new VssOAuthAccessTokenCredential(this.mOAuthAccessToken));

                if (credentials != null)
                {
                    var workItemTrackingHttpClient = new WorkItemTrackingHttpClient(new Uri(ServerUri), credentials);
                    if (fileGuid != null)
                    {
                        // fileName is whatever the FileName parameter held, so it may be empty
                        // when the URI has no such parameter.
                        System.IO.Stream stream = workItemTrackingHttpClient.GetAttachmentContentAsync(new Guid(fileGuid), fileName).Result;
                        result = new OperationResult(OperationStatusTypes.Success, stream);
                    }
                    else
                        return new OperationResult(OperationStatusTypes.Failed, "File guid is not found");
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);

                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            return result;
        }

        public OperationResult UploadFileToTfsServer(Stream fileStream, string filename, bool withCredentials)
        {
            // The withCredentials overload always throws NotSupportedException, so callers must
            // use the two-argument upload.
            throw new NotSupportedException();
        }


        /// <summary>
        /// Gets the fileStream aand fileName from the input url from TFS
        /// </summary>
        /// <param name="fileUri"></param>
        /// <returns>OperationResult</returns>
        public OperationResult DownloadFileAsStream(Uri fileUri)
        {
            string fileName = string.Empty;
            // On success the returned result still carries the raw attachment stream from
            // DownloadFileAsStreamUsingRestApi as its payload.
            OperationResult result = DownloadFileAsStreamUsingRestApi(fileUri);
            if (result.OperationStatus == OperationStatusTypes.Success)
            {
                try
                {
                    DownloadedFile downloadedFile = new DownloadedFile();
                    Stream webFile = (Stream)result.Tag;
                    downloadedFile.FileData = webFile;
                    downloadedFile.FileName = fileName;
                }
                catch (Exception exc)
                {
                    Helper.Log(LogLevel.Error, exc);
                    result = new OperationResult(OperationStatusTypes.Failed, null, exc);
                }
            }
            return result;
        }
        /// <summary>
        /// Gets the process template name of the selected project.
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns>process template</returns>
        public string GetProcessTemplateNameOfSelectedProject(string accessToken)
        {
            // Returns the process template captured at Connect from the project's processTemplate
            // capability, so IsConnected must be true.
            return this.mActiveProjectInfo.ProcessTemplate;
        }

        /// <summary>
        /// To get users identities list
        /// </summary>
        /// <param name="projectName"></param>
        /// <returns></returns>
        public Dictionary<string, Dictionary<string, string>> GetTfsIdentities(string projectname = null)
        {
            // Maps account names to details for users in the Project Collection Valid Users group.
            // The group is read with expanded membership and its member ids are batch-read. Only
            // identities with SchemaClassName User and a Windows or Claims descriptor are kept.
            // Each entry holds the display name, account, mail, domain, id, active status and a
            // JSON list of the user's direct groups. Errors are logged and the map built so far is
            // returned.
            Helper.Log(LogLevel.Debug, "Start - VsoTfsClient.GetTfsIdentities()");
            Dictionary<string, Dictionary<string, string>> listIdentities = new Dictionary<string, Dictionary<string, string>>();
            try
            {
                Uri serverUri = null;

                // On-premises servers answer identity calls at the collection URI. Hosted accounts
                // use a vssps host built from the account name in mBaseUri.
                if (TFSUtility.IsOnPremTFS(mBaseUri))
                {
                    serverUri = TFSUtility.GetServerUriWithCollectionOnly(mBaseUri);
                }
                else
                {
                    var VsoAcName = TFSUtility.GetVsoAccountName(mBaseUri);

                    Helper.Log(LogLevel.Debug, "##User VSTS AccountName: " + VsoAcName);
                    serverUri = new Uri(string.Format("https://{0}.vssps.visualstudio.com", VsoAcName));
                    Helper.Log(LogLevel.Debug, "##User VSTS URL: " + serverUri);
                }

                var identityHttpClient = new IdentityHttpClient(serverUri, mVssCredentials);

                List<Guid> vssUsers = new List<Guid>();

                IdentitiesCollection identityCollection = identityHttpClient.ReadIdentitiesAsync(IdentitySearchFilter.AccountName, CONST_PROJECT_COLLECTION_VALID_USERS, QueryMembership.Expanded).Result;
                // Only the first identity matching the group name is used. If the lookup finds
                // nothing, indexing throws and the outer catch returns the empty map.
                vssUsers = identityCollection[0].MemberIds.ToList<Guid>();

                try
                {
                    // Direct membership is requested so that each returned identity has
                    // MemberOfIds filled, which AssociatedGroups reads.
                    var identities = identityHttpClient.ReadIdentitiesAsync(vssUsers, QueryMembership.Direct).Result;
                    List<Identity> userIdentities = new List<Identity>();

                    Helper.Log(LogLevel.Debug, "##Total Identities count: " + identities.Count.ToString());

                    for (int i = 0; i < identities.Count; i++)
                    {
                        var identity = identities[i];

                        //Filtering to get only users
                        if (identity.Properties["SchemaClassName"].ToString() == CONST_IDENTITY_TYPE_USER)
                        {
                            if (identity.Descriptor.IdentityType == CONST_WINDOWS_IDENTITY || identity.Descriptor.IdentityType == CONST_CLAIMS_IDENTITY)
                                userIdentities.Add(identity);
                        }
                    }

                    Helper.Log(LogLevel.Debug, "##UserIdentities count: " + userIdentities.Count.ToString());

                    // The first identity seen for an account name wins, later duplicates are
                    // skipped, and identities with an empty account name are dropped. Each user
                    // kept here costs one more server round trip inside AssociatedGroups.
                    userIdentities.ForEach(identity =>
                    {
                        Dictionary<string, string> identitiesDictObj = new Dictionary<string, string>();
                        string accountName = identity.Properties["Account"].ToString();

                        string mailAddress = identity.Properties["Mail"].ToString();
                        string domain = identity.Properties["Domain"].ToString();
                        string Id = identity.Id.ToString();
                        if (!string.IsNullOrEmpty(accountName))
                        {
                            if (!listIdentities.ContainsKey(accountName))
                            {
                                // CustomDisplayName is used when it is set, and DisplayName
                                // otherwise.
                                identitiesDictObj.Add("DisplayName", string.IsNullOrEmpty(identity.CustomDisplayName) ? identity.DisplayName : identity.CustomDisplayName);
                                identitiesDictObj.Add("AccountName", accountName);
                                identitiesDictObj.Add("MailAddress", mailAddress);
                                identitiesDictObj.Add("Domain", domain);
                                identitiesDictObj.Add("Id", Id);
                                identitiesDictObj.Add("UserStatus", identity.IsActive ? "Active" : "Inactive");
                                identitiesDictObj.Add("IdentityAssociatedGroups", AssociatedGroups(identityHttpClient, identity));
                                listIdentities.Add(accountName, identitiesDictObj);
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Fallback when the batch read fails with the TFS_ERROR_CODE_IDENTITY code.
                    // Each member id is read on its own with direct membership, and the same user
                    // filters and first-wins rule apply. Entries built here have no Id key. An
                    // exception inside the per-id loop ends the loop but keeps the entries already
                    // added.
                    if (ex.Message.ToLower().Trim().StartsWith(TFS_ERROR_CODE_IDENTITY.ToLower()))
                    {
                        Helper.Log(LogLevel.Warn, "Handling error : " + TFS_ERROR_CODE_IDENTITY);
                        Microsoft.VisualStudio.Services.Identity.Identity identity = null;
                        try
                        {
                            for (int i = 0; i < vssUsers.Count; i++)
                            {
                                identity = identityHttpClient.ReadIdentityAsync(vssUsers[i], QueryMembership.Direct).Result;

                                if (identity.Properties["SchemaClassName"].ToString() == CONST_IDENTITY_TYPE_USER)
                                {
                                    if (identity.Descriptor.IdentityType == CONST_WINDOWS_IDENTITY || identity.Descriptor.IdentityType == CONST_CLAIMS_IDENTITY)
                                    {
                                        Dictionary<string, string> identitiesDictObj = new Dictionary<string, string>();
                                        string accountName = identity.Properties["Account"].ToString();

                                        string mailAddress = identity.Properties["Mail"].ToString();
                                        string domain = identity.Properties["Domain"].ToString();
                                        if (!string.IsNullOrEmpty(accountName))
                                        {
                                            if (!listIdentities.ContainsKey(accountName))
                                            {
                                                identitiesDictObj.Add("DisplayName", string.IsNullOrEmpty(identity.CustomDisplayName) ? identity.DisplayName : identity.CustomDisplayName);
                                                identitiesDictObj.Add("AccountName", accountName);
                                                identitiesDictObj.Add("MailAddress", mailAddress);
                                                identitiesDictObj.Add("Domain", domain);
                                                identitiesDictObj.Add("UserStatus", identity.IsActive ? "Active" : "Inactive");
                                                identitiesDictObj.Add("IdentityAssociatedGroups", AssociatedGroups(identityHttpClient, identity));
                                                listIdentities.Add(accountName, identitiesDictObj);
                                            }
                                        }

                                    }
                                }

                            }
                        }
                        catch (Exception innerEx)
                        {
                            Helper.Log(LogLevel.Error, innerEx);
                        }
                    }
                    else
                    {
                        Helper.Log(LogLevel.Error, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            Helper.Log(LogLevel.Debug, "End - VsoTfsClient.GetTfsIdentities()");
            return listIdentities;
        }

        /// <summary>The groups the identity is a direct member of, as JSON of IdentityAssociatedGroup (id and name).</summary>
        private static string AssociatedGroups(IdentityHttpClient identityHttpClient, Microsoft.VisualStudio.Services.Identity.Identity identity)
        {
            // One batch read of the identity's MemberOfIds without membership expansion. Null
            // entries and non-container identities are dropped, so only groups remain, each
            // reduced to its id and display name before serialization.
            return CommonUtility.Serialize(identityHttpClient.ReadIdentitiesAsync(identity.MemberOfIds.ToList(), QueryMembership.None).Result
                .Where(g => g != null && g.IsContainer).Select(g => new IdentityAssociatedGroup { GroupId = g.Id.ToString(), GroupName = g.DisplayName }).ToList());
        }

        /// <summary>
        /// To get the groups of a project
        /// </summary>
        /// <param name="projectUri"></param>
        /// <returns></returns>
        public List<TfsGroup> GetTfsGroups(string projectUri, string collectionId, string oauthAccessToken)
        {
            // Builds TfsGroup models for the groups scoped to one project. All identities in the
            // project scope are read and stored by descriptor, and the containers among them are
            // read again with direct membership. Each group is then modelled against that
            // descriptor map. Errors are logged and the models built so far are returned, along
            // with the elapsed time in the log.
            DebugLogger.LogStart("VsoTfsClient", "GetTfsGroups");
            Stopwatch sw = new Stopwatch(); sw.Start();

            var groupsModelObjList = new List<TfsGroup>();

            try
            {
                Uri serverUri = null;
                // The host is derived from ServerUri, which is mBaseUri, so Connect must have run;
                // with no base URI, new Uri of an empty string throws into the catch.
                Uri vssPsServerUrl = new Uri(this.ServerUri);

                if (TFSUtility.IsOnPremTFS(vssPsServerUrl))
                {
                    serverUri = TFSUtility.GetServerUriWithCollectionOnly(vssPsServerUrl);
                }
                else
                {
                    var VsoAcName = TFSUtility.GetVsoAccountName(vssPsServerUrl);

                    Helper.Log(LogLevel.Debug, "##User VSTS AccountName: " + VsoAcName);
                    serverUri = new Uri(string.Format("https://{0}.vssps.visualstudio.com", VsoAcName));
                    Helper.Log(LogLevel.Debug, "##User VSTS URL: " + serverUri);
                }

                var identityHttpClient = new IdentityHttpClient(serverUri, this.mVssCredentials);

                // projectUri must be a bare guid string. Anything else throws FormatException, and
                // the catch turns that into an empty list.
                var projectId = new Guid(projectUri);

                // get All project groups
                IdentitiesCollection identityCollection = identityHttpClient.ReadIdentitiesAsync(projectId, QueryMembership.None).Result;

                var dictPotentialGroups = new List<IdentityDescriptor>(); // container for each group
                var groupsIdentitiesCollection = new IdentitiesCollection();
                var mIdentities = new Dictionary<IdentityDescriptor, Microsoft.VisualStudio.Services.Identity.Identity>();

                // The descriptor map is the only lookup SetTfsGroupModel uses for members and
                // parents, so identities outside this project scope never appear in those lists. A
                // duplicate descriptor would make Dictionary.Add throw, which ends the whole call
                // in the catch.
                foreach (var identity in ((System.Collections.Generic.List<Microsoft.VisualStudio.Services.Identity.Identity>)identityCollection))
                {
                    if (identity == null) { DebugLogger.LogError("Identity is null"); continue; }

                    if (identity.IsContainer)
                    {
                        dictPotentialGroups.Add(identity.Descriptor);
                    }

                    mIdentities.Add(identity.Descriptor, identity);
                }

                // only work with group descriptors now
                identityCollection = identityHttpClient.ReadIdentitiesAsync(dictPotentialGroups, QueryMembership.Direct).Result;

                foreach (var group in ((System.Collections.Generic.List<Microsoft.VisualStudio.Services.Identity.Identity>)identityCollection))
                {
                    if (group == null) {
                        DebugLogger.LogError("Group is null");
                        continue;
                    }

                    if (group.IsContainer)
                    {
                        groupsIdentitiesCollection.Add(group);
                    }
                }

                DebugLogger.LogInfo("TfsGroupAndTeamCollectionCount: " + groupsIdentitiesCollection.Count.ToString());

                var tfsTeamCollection = new TfsTeamCollection();

                // Teams are only fetched for on-premises servers when both ids are given.
                // Otherwise the empty collection leaves IsTeamGroup false on every group.
                if (TFSUtility.IsOnPremTFS(vssPsServerUrl) && !string.IsNullOrEmpty(collectionId) && !string.IsNullOrEmpty(projectUri))
                {
                    tfsTeamCollection = GetTeams(Guid.Parse(collectionId), projectUri);
                    DebugLogger.LogInfo("TfsTeamCollectionCount:" + tfsTeamCollection.Count.ToString());
                }

                foreach (var group in ((System.Collections.Generic.List<Microsoft.VisualStudio.Services.Identity.Identity>)groupsIdentitiesCollection))
                {
                    var groupsModelObj = SetTfsGroupModel(group, projectUri, tfsTeamCollection, mIdentities);
                    groupsModelObjList.Add(groupsModelObj);
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            sw.Stop();
            DebugLogger.LogInfo(string.Format("Time taken to  GetTfsGroups: {0}min:{1}sec:{2}mil", sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds));

            DebugLogger.LogEnd("VsoTfsClient", "GetTfsGroups");

            return groupsModelObjList;
        }

        /// <summary>
        /// Merges the related data regarding TFS Group and its related projecturi at team name.
        /// </summary>
        /// <param name="group">Group</param>
        /// <param name="projectUri">Project id.</param>
        /// <returns>Group Model.</returns>
        private TfsGroup SetTfsGroupModel(Microsoft.VisualStudio.Services.Identity.Identity group, string projectUri, TfsTeamCollection tfsTeamCollection, Dictionary<IdentityDescriptor, Microsoft.VisualStudio.Services.Identity.Identity> m_identities)
        {
            // Classifies the group and fills in its relations from the descriptor map. A team in
            // tfsTeamCollection with the group's id makes it a team group, and the SpecialType
            // property marks admin or AAD groups. Members give children and users, and MemberOf
            // gives parents. Names are shortened with GetGroupName, so "[P]\\Readers" becomes
            // "Readers".
            DebugLogger.LogStart("TFSClient", "SetTfsGroupModel");

            bool isTeamGroup = tfsTeamCollection.Exists((TfsTeam x) => { return x.TeamId == group.Id; });

            bool isAdminGroup = false;
            bool isAadGroup = false;

            // TryGetProperty leaves each value null when the property is missing, so a group
            // without SpecialType counts as neither an admin nor an AAD group.
            object objSpecialType; group.TryGetProperty("SpecialType", out objSpecialType);
            object objGlobalScope; group.TryGetProperty("GlobalScope", out objGlobalScope);
            object objScopeName; group.TryGetProperty("ScopeName", out objScopeName);
            object objScopeType; group.TryGetProperty("ScopeType", out objScopeType);

            DebugLogger.LogInfo("ScopeName:" + objScopeName + "ScopeType"+ objScopeType);
            if (objSpecialType != null)
            {
                DebugLogger.LogInfo("group name " + group.DisplayName + " SpecialType: " + objSpecialType.ToString());
                // SpecialType is compared as exact, case-sensitive text, and only these two values
                // set a flag.
                if (objSpecialType.ToString() == "AdministrativeApplicationGroup")
                {
                    isAdminGroup = true;
                }
                else if (objSpecialType.ToString() == "AzureActiveDirectoryApplicationGroup")
                {
                    isAadGroup = true;
                }
            }
            if (objGlobalScope != null)
            {
                DebugLogger.LogInfo("group name " + group.DisplayName + " GlobalScope: " + objGlobalScope.ToString());
            }


            var groupModelObj = new TfsGroup
            {
                Name = GetGroupName(group.DisplayName),
                GroupGuid = group.Id,
                IsTeamGroup = isTeamGroup,
                IsAdminGroup = isAdminGroup,
                IsAadGroup = isAadGroup
            };

            var childrenGroups = new TfsGroupCollection();
            var parentGroup = new TfsGroupCollection();
            var groupUsers = new List<TfsUserInfo>();

            DebugLogger.LogInfo("group members ids count: " + group.MemberIds.Count.ToString());
            DebugLogger.LogInfo("group members count: " + group.Members.Count.ToString());

            // AAD group members are not looked up in the map. Each member id becomes a user entry
            // with only its Id set and every name field empty.
            if (isAadGroup)
            {
                foreach (var memberId in group.MemberIds)
                {
                    var groupUserModelObj = new TfsUserInfo
                    {
                        Id = memberId.ToString(),
                        DisplayName = string.Empty,
                        AccountName = string.Empty,
                        EmailAddress = string.Empty,
                        DomainName = string.Empty
                    };

                    groupUsers.Add(groupUserModelObj);
                }
            }
            else
            {
                foreach (var groupMember in group.Members)
                {
                    if (groupMember == null)
                    {
                        DebugLogger.LogInfo("groupMember is null");
                        continue;
                    }
                    // Members missing from the descriptor map are skipped without logging.
                    // Containers become child groups, and every other member becomes a user built
                    // from its Account, Mail and Domain properties.
                    if (m_identities.ContainsKey(groupMember))
                    {
                        bool isContainer = m_identities[groupMember].IsContainer;
                        if (isContainer)
                        {
                            string displayName = m_identities[groupMember].DisplayName;
                            displayName = GetGroupName(displayName);
                            var childGroupModelObj = new TfsGroup { Name = displayName, GroupGuid = m_identities[groupMember].Id };
                            childrenGroups.Add(childGroupModelObj);
                        }
                        else
                        {
                            var user = m_identities[groupMember];
                            var groupUserModelObj = new TfsUserInfo
                            {
                                Id = m_identities[groupMember].Id.ToString(),
                                DisplayName = user.DisplayName,
                                AccountName = user.Properties["Account"].ToString(),
                                EmailAddress = user.Properties["Mail"].ToString(),
                                DomainName = user.Properties["Domain"].ToString(),
                            };

                            groupUsers.Add(groupUserModelObj);
                        }
                    }
                }
            }

            // A parent is kept only when it is in the map, has a display name and is a container.
            // An exception on one parent is logged and the loop moves on to the next.
            foreach (var membershipdescriptor in group.MemberOf)
            {
                try
                {
                    if (membershipdescriptor == null)
                        continue;
                    bool contains = m_identities.ContainsKey(membershipdescriptor);
                    if (!contains)
                        continue;

                    if (string.IsNullOrEmpty(m_identities[membershipdescriptor].DisplayName))
                    { continue; }

                    var displayName = m_identities[membershipdescriptor].DisplayName;
                    displayName = GetGroupName(displayName);
                    bool isContainer = m_identities[membershipdescriptor].IsContainer;
                    if (isContainer)
                    {
                        var memberGroup = new TfsGroup
                        {
                            Name = displayName,
                            GroupGuid = m_identities[membershipdescriptor].Id
                        };

                        parentGroup.Add(memberGroup);
                    }
                }
                catch (Exception ex) { DebugLogger.LogError(ex); };
            }

            if (!string.IsNullOrEmpty(projectUri))
            {
                // A non-empty projectUri must be a guid, or new Guid throws out of this method and
                // into the catch in GetTfsGroups.
                Guid projectGuid = new Guid(projectUri);
                groupModelObj.ProjectGuid = projectGuid;
            }
            groupModelObj.Children = childrenGroups;
            groupModelObj.MemberOfGroups = parentGroup;
            groupModelObj.MemberTfsUsers = groupUsers;

            DebugLogger.LogInfo("GroupName: " + group.DisplayName + " UsersCount: " + groupUsers.Count.ToString() + " membersCount: " + childrenGroups.Count.ToString() + " membersCount: " + parentGroup.Count.ToString());
            DebugLogger.LogEnd("TFSClient", "SetTfsGroupModel");
            return groupModelObj;
        }

        /// <summary>
        /// To get users/groups identities list by their container guid.
        /// </summary>
        /// <param name="teamFoundationIdsGuids"></param>
        /// <returns></returns>
        public List<TfsUserInfo> GetTfsIdentities(Guid[] teamFoundationIdsGuids)
        {
            // Resolves the given ids to TfsUserInfo records with one batch read, keyed by account
            // name, so the first identity per account wins and ones without an account name are
            // dropped. No SchemaClassName or descriptor-type filter is applied here. After a
            // TFS_ERROR_CODE_IDENTITY failure it retries one id at a time; other errors are logged
            // and a partial or empty list is returned.
            Helper.Log(LogLevel.Debug, "Start - VsoTfsClient.GetTfsIdentities()");
            Dictionary<string, TfsUserInfo> listIdentities = new Dictionary<string, TfsUserInfo>();
            try
            {
                Uri serverUri = null;

                if (TFSUtility.IsOnPremTFS(mBaseUri))
                {
                    serverUri = TFSUtility.GetServerUriWithCollectionOnly(mBaseUri);
                }
                else
                {
                    var VsoAcName = TFSUtility.GetVsoAccountName(mBaseUri);

                    Helper.Log(LogLevel.Debug, "##User VSTS AccountName: " + VsoAcName);
                    serverUri = new Uri(string.Format("https://{0}.vssps.visualstudio.com", VsoAcName));
                    Helper.Log(LogLevel.Debug, "##User VSTS URL: " + serverUri);
                }

                var identityHttpClient = new IdentityHttpClient(serverUri, mVssCredentials);

                try
                {
                    var identities = identityHttpClient.ReadIdentitiesAsync(teamFoundationIdsGuids, QueryMembership.None).Result;

                    Helper.Log(LogLevel.Debug, "##Identities count: " + identities.Count.ToString());

                    identities.ForEach(identity =>
                    {
                        TfsUserInfo identitiesDict = new TfsUserInfo();
                        string accountName = identity.Properties["Account"].ToString();
                        string mailAddress = identity.Properties["Mail"].ToString();
                        string domain = identity.Properties["Domain"].ToString();
                        if (!string.IsNullOrEmpty(accountName))
                        {
                            if (!listIdentities.ContainsKey(accountName))
                            {
                                identitiesDict.AccountName = accountName;
                                identitiesDict.DisplayName = string.IsNullOrEmpty(identity.CustomDisplayName) ? identity.DisplayName : identity.CustomDisplayName;
                                identitiesDict.DomainName = domain;
                                identitiesDict.EmailAddress = mailAddress;
                                identitiesDict.Id = identity.Id.ToString();
                                listIdentities.Add(accountName, identitiesDict);
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    if (ex.Message.ToLower().Trim().StartsWith(TFS_ERROR_CODE_IDENTITY.ToLower()))
                    {
                        Helper.Log(LogLevel.Warn, "Handling error : " + TFS_ERROR_CODE_IDENTITY);
                        Microsoft.VisualStudio.Services.Identity.Identity identity = null;
                        try
                        {
                            for (int i = 0; i < teamFoundationIdsGuids.Length; i++)
                            {
                                identity = identityHttpClient.ReadIdentityAsync(teamFoundationIdsGuids[i], QueryMembership.None).Result;
                                string accountName = identity.Properties["Account"].ToString();
                                string mailAddress = identity.Properties["Mail"].ToString();
                                string domain = identity.Properties["Domain"].ToString();
                                if (!string.IsNullOrEmpty(accountName))
                                {
                                    if (!listIdentities.ContainsKey(accountName))
                                    {
                                        TfsUserInfo identitiesDict = new TfsUserInfo();
                                        identitiesDict.AccountName = accountName;
                                        identitiesDict.DisplayName = string.IsNullOrEmpty(identity.CustomDisplayName) ? identity.DisplayName : identity.CustomDisplayName;
                                        identitiesDict.DomainName = domain;
                                        identitiesDict.EmailAddress = mailAddress;
                                        // In the per-id path the Id is taken from the requested
                                        // guid, not from the returned identity.
                                        identitiesDict.Id = teamFoundationIdsGuids[i].ToString();
                                        listIdentities.Add(accountName, identitiesDict);
                                    }
                                }
                            }
                        }
                        catch (Exception innerEx)
                        {
                            Helper.Log(LogLevel.Error, innerEx);
                        }
                    }
                    else
                    {
                        Helper.Log(LogLevel.Error, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            Helper.Log(LogLevel.Debug, "End - VsoTfsClient.GetTfsIdentities()");
            return listIdentities.Values.ToList();
        }

        /// <summary>
        /// gets group name without identity
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        private static string GetGroupName(string groupName)
        {
            // Keeps the text after the last backslash, with empty pieces removed. For example,
            // "[P]\\Team A" becomes "Team A", a name without backslashes comes back unchanged, and
            // null stays null.
            if (groupName != null)
            {
                var groupNameSplit = groupName.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                groupName = groupNameSplit[groupNameSplit.Length - 1];
            }

            return groupName;
        }
        /// <summary>
        /// To get TFS user details list by user display name.
        /// </summary>
        /// <param name="displayName"></param>
        /// <returns></returns>
        public TfsUserInfo GetTfsUserByDisplayName(string displayName)
        {
            // Searches identities by display name and returns one user, or null when nothing
            // matches or the lookup fails. The lambda overwrites tfsUserInfo for each match that
            // has an account name, so when several identities share a display name, the last one
            // in the server's order is returned.
            Helper.Log(LogLevel.Debug, "Start - VsoTfsClient.GetTfsUserByDisplayName()");
            TfsUserInfo tfsUserInfo = null;
            try
            {
                Uri serverUri = null;

                if (TFSUtility.IsOnPremTFS(mBaseUri))
                {
                    serverUri = TFSUtility.GetServerUriWithCollectionOnly(mBaseUri);
                }
                else
                {
                    var VsoAcName = TFSUtility.GetVsoAccountName(mBaseUri);

                    Helper.Log(LogLevel.Debug, "##User VSTS AccountName: " + VsoAcName);
                    serverUri = new Uri(string.Format("https://{0}.vssps.visualstudio.com", VsoAcName));
                    Helper.Log(LogLevel.Debug, "##User VSTS URL: " + serverUri);
                }

                var identityHttpClient = new IdentityHttpClient(serverUri, mVssCredentials);

                try
                {
                    var identities = identityHttpClient.ReadIdentitiesAsync(IdentitySearchFilter.DisplayName, displayName, QueryMembership.None).Result;

                    Helper.Log(LogLevel.Debug, "##Identities count: " + identities.Count.ToString());

                    identities.ForEach(identity =>
                    {
                        string accountName = identity.Properties["Account"].ToString();
                        string mailAddress = identity.Properties["Mail"].ToString();
                        string domain = identity.Properties["Domain"].ToString();
                        if (!string.IsNullOrEmpty(accountName))
                        {
                            tfsUserInfo = new TfsUserInfo()
                            {
                                AccountName = accountName,
                                DisplayName = string.IsNullOrEmpty(identity.CustomDisplayName) ? identity.DisplayName : identity.CustomDisplayName,
                                DomainName = domain,
                                EmailAddress = mailAddress,
                                Id = identity.Id.ToString()
                            };
                        }
                    });
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            Helper.Log(LogLevel.Debug, "End - VsoTfsClient.GetTfsUserByDisplayName()");
            return tfsUserInfo;
        }

        /// <summary>
        /// To get TFS user details list by user display name.
        /// </summary>
        /// <param name="displayName"></param>
        /// <returns></returns>
        public List<TfsUserInfo> GetTfsUsersByDisplayNames(string[] displayName)
        {
            // Runs the display-name lookup once per name with a shared identity client. Each name
            // adds at most one user, the last match with an account name. Names with no match or a
            // failed lookup are skipped, so the result can be shorter than the input, and its
            // order follows the input.
            Helper.Log(LogLevel.Debug, "Start - VsoTfsClient.GetTfsUsersByDisplayNames()");
            TfsUserInfo tfsUserInfo = null;
            List<TfsUserInfo> tfsUsers = new List<TfsUserInfo>();
            try
            {
                Uri serverUri = null;

                if (TFSUtility.IsOnPremTFS(mBaseUri))
                {
                    serverUri = TFSUtility.GetServerUriWithCollectionOnly(mBaseUri);
                }
                else
                {
                    var VsoAcName = TFSUtility.GetVsoAccountName(mBaseUri);

                    Helper.Log(LogLevel.Debug, "##User VSTS AccountName: " + VsoAcName);
                    serverUri = new Uri(string.Format("https://{0}.vssps.visualstudio.com", VsoAcName));
                    Helper.Log(LogLevel.Debug, "##User VSTS URL: " + serverUri);
                }

                var identityHttpClient = new IdentityHttpClient(serverUri, mVssCredentials);

                foreach (var name in displayName)
                {
                    // Reset for each name, so a name that finds nothing does not add the previous
                    // name's user again.
                    tfsUserInfo = null;
                    try
                    {
                        var identities = identityHttpClient.ReadIdentitiesAsync(IdentitySearchFilter.DisplayName, name, QueryMembership.None).Result;

                        Helper.Log(LogLevel.Debug, "##Identities count: " + identities.Count.ToString());

                        identities.ForEach(identity =>
                        {
                            string accountName = identity.Properties["Account"].ToString();
                            string mailAddress = identity.Properties["Mail"].ToString();
                            string domain = identity.Properties["Domain"].ToString();
                            if (!string.IsNullOrEmpty(accountName))
                            {
                                tfsUserInfo = new TfsUserInfo()
                                {
                                    AccountName = accountName,
                                    DisplayName = string.IsNullOrEmpty(identity.CustomDisplayName) ? identity.DisplayName : identity.CustomDisplayName,
                                    DomainName = domain,
                                    EmailAddress = mailAddress,
                                    Id = identity.Id.ToString()
                                };
                            }
                        });
                    }
                    catch (Exception)
                    {
                    }
                    if (tfsUserInfo != null)
                    {
                        tfsUsers.Add(tfsUserInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            Helper.Log(LogLevel.Debug, "End - VsoTfsClient.GetTfsUsersByDisplayNames()");
            return tfsUsers;
        }

        public bool GetTfsUserByWIFieldProperty(object property, out TfsUserInfo tfsUserInfo)
        {
            // Delegates to the work-item wrapper, so it needs a successful Connect.
            return mWiProject.GetTfsUserByWIFieldProperty(property, out tfsUserInfo);
        }

        /// <summary>
        /// To get TFS user details list by user account name.
        /// </summary>
        /// <param name="userAccountName"></param>
        /// <returns></returns>
        public TfsUserInfo GetTfsUserByAccountName(string userAccountName)
        {
            // Same shape as the display-name lookup, but filtered by account name and without an
            // inner catch. Any failure, including one before Connect, is logged and null is
            // returned, and with several matches the last one with an account name wins.
            Helper.Log(LogLevel.Debug, "Start - VsoTfsClient.GetTfsUserByAccountName()");
            TfsUserInfo tfsUserInfo = null;
            try
            {
                Uri serverUri = null;

                if (TFSUtility.IsOnPremTFS(mBaseUri))
                {
                    serverUri = TFSUtility.GetServerUriWithCollectionOnly(mBaseUri);
                }
                else
                {
                    var VsoAcName = TFSUtility.GetVsoAccountName(mBaseUri);

                    Helper.Log(LogLevel.Debug, "##User VSTS AccountName: " + VsoAcName);
                    serverUri = new Uri(string.Format("https://{0}.vssps.visualstudio.com", VsoAcName));
                    Helper.Log(LogLevel.Debug, "##User VSTS URL: " + serverUri);
                }

                var identityHttpClient = new IdentityHttpClient(serverUri, mVssCredentials);

                var identities = identityHttpClient.ReadIdentitiesAsync(IdentitySearchFilter.AccountName, userAccountName, QueryMembership.None).Result;

                Helper.Log(LogLevel.Debug, "##Identities count: " + identities.Count.ToString());

                identities.ForEach(identity =>
                {
                    string accountName = identity.Properties["Account"].ToString();
                    string mailAddress = identity.Properties["Mail"].ToString();
                    string domain = identity.Properties["Domain"].ToString();
                    if (!string.IsNullOrEmpty(accountName))
                    {
                        tfsUserInfo = new TfsUserInfo()
                        {
                            AccountName = accountName,
                            DisplayName = string.IsNullOrEmpty(identity.CustomDisplayName) ? identity.DisplayName : identity.CustomDisplayName,
                            DomainName = domain,
                            EmailAddress = mailAddress,
                            Id = identity.Id.ToString()
                        };
                    }
                });
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            Helper.Log(LogLevel.Debug, "End - VsoTfsClient.GetTfsUserByAccountName()");
            return tfsUserInfo;
        }

        /// <summary>
        /// To get TFS user details list by user account name.
        /// </summary>
        /// <param name="userAccountNames"></param>
        /// <returns></returns>
        public List<TfsUserInfo> GetTfsUsersByAccountNames(string[] userAccountNames)
        {
            // Unlike the display-name variant, there is no catch per name, so a failure on one
            // name ends the whole loop in the outer catch and returns only the users found before
            // it.
            Helper.Log(LogLevel.Debug, "Start - VsoTfsClient.GetTfsUsersByAccountNames()");
            TfsUserInfo tfsUserInfo = null;
            List<TfsUserInfo> tfsUsers = new List<TfsUserInfo>();
            try
            {
                Uri serverUri = null;

                if (TFSUtility.IsOnPremTFS(mBaseUri))
                {
                    serverUri = TFSUtility.GetServerUriWithCollectionOnly(mBaseUri);
                }
                else
                {
                    var VsoAcName = TFSUtility.GetVsoAccountName(mBaseUri);

                    Helper.Log(LogLevel.Debug, "##User VSTS AccountName: " + VsoAcName);
                    serverUri = new Uri(string.Format("https://{0}.vssps.visualstudio.com", VsoAcName));
                    Helper.Log(LogLevel.Debug, "##User VSTS URL: " + serverUri);
                }

                var identityHttpClient = new IdentityHttpClient(serverUri, mVssCredentials);

                foreach (var name in userAccountNames)
                {
                    tfsUserInfo = null;
                    var identities = identityHttpClient.ReadIdentitiesAsync(IdentitySearchFilter.AccountName, name, QueryMembership.None).Result;

                    Helper.Log(LogLevel.Debug, "##Identities count: " + identities.Count.ToString());

                    identities.ForEach(identity =>
                    {
                        string accountName = identity.Properties["Account"].ToString();
                        string mailAddress = identity.Properties["Mail"].ToString();
                        string domain = identity.Properties["Domain"].ToString();
                        if (!string.IsNullOrEmpty(accountName))
                        {
                            tfsUserInfo = new TfsUserInfo()
                            {
                                AccountName = accountName,
                                DisplayName = string.IsNullOrEmpty(identity.CustomDisplayName) ? identity.DisplayName : identity.CustomDisplayName,
                                DomainName = domain,
                                EmailAddress = mailAddress,
                                Id = identity.Id.ToString()
                            };
                        }
                    });
                    if (tfsUserInfo != null)
                    {
                        tfsUsers.Add(tfsUserInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            Helper.Log(LogLevel.Debug, "End - VsoTfsClient.GetTfsUserByAccountName()");
            return tfsUsers;
        }

        /// <summary>
        /// Validates whether user belongs to Collection Administrator group
        /// </summary>
        /// <param name="currentUserName">Current Logged in user name</param>
        /// <param name="serverUrl">Server Url</param>
        /// <returns>true is user belongs to collection group, otherwise false</returns>
        public bool IsCollectionAdminUser(string currentUserName, string serverUrl, string constTfsUserList, ICredentials activeCredentials, string oAuthAccessToken = null)
        {
            // Builds credentials from the oAuthAccessToken argument rather than the stored token,
            // lists the members of Project Collection Administrators on serverUrl, and matches
            // currentUserName against them with IsCurrentUserAdmin.
            bool status = true;
            VssCredentials credentials = new VssCredentials(new VssOAuthAccessTokenCredential(oAuthAccessToken));
            Dictionary<string, Dictionary<string, string>> users = GetTfsUsersList(new Uri(serverUrl), credentials);
            if (users != null)
            {
                status = IsCurrentUserAdmin(currentUserName, users);
            }
            return status;
        }

        public bool IsProjectAdminUser(string currentUserName, string serverUrl, string projectId, string oAuthAccessToken = "")
        {
            // Walks the project's administrators group down to its users. It reads all identities
            // in the project scope, takes the first with SpecialType
            // AdministrativeApplicationGroup, reads that group with expanded membership, then
            // reads its members. It returns true when a non-container member's Account equals
            // currentUserName exactly, which is case-sensitive. There is no try/catch, so server
            // errors reach the caller, and the stored credentials are used.
            Uri serverUri = null;
            Uri vsoServerUrl = new Uri(serverUrl);
            if (TFSUtility.IsOnPremTFS(vsoServerUrl))
            {
                serverUri = TFSUtility.GetServerUriWithCollectionOnly(vsoServerUrl);
            }
            else
            {
                var VsoAcName = TFSUtility.GetVsoAccountName(vsoServerUrl);

                Helper.Log(LogLevel.Debug, "##User VSTS AccountName: " + VsoAcName);
                serverUri = new Uri(string.Format("https://{0}.vssps.visualstudio.com", VsoAcName));
                Helper.Log(LogLevel.Debug, "##User VSTS URL: " + serverUri);
            }

            var identityHttpClient = new IdentityHttpClient(serverUri, mVssCredentials);

            // get All groups in project scope
            Guid projectGuid = new Guid(projectId);
            IdentitiesCollection identityCollection = identityHttpClient.ReadIdentitiesAsync(projectGuid, QueryMembership.None).Result;

            var dictGroups = new List<IdentityDescriptor>();

            // find the "Project Admins" group
            foreach (var identity in ((System.Collections.Generic.List<Microsoft.VisualStudio.Services.Identity.Identity>)identityCollection))
            {
                var specialTypeKey = identity.Properties["SpecialType"];
                if (specialTypeKey.ToString() == "AdministrativeApplicationGroup")
                {
                    dictGroups.Add(identity.Descriptor);
                    // Only the first administrative group found is used, and the loop stops there.
                    break;
                }
            }

            // only work with group descriptors now
            identityCollection = identityHttpClient.ReadIdentitiesAsync(dictGroups, QueryMembership.Expanded).Result;

            // The same descriptor list is cleared and reused to hold the admin group's members for
            // the third read.
            dictGroups.Clear();
            foreach (var group in ((System.Collections.Generic.List<Microsoft.VisualStudio.Services.Identity.Identity>)identityCollection))
            {
                foreach (var groupMember in group.Members)
                {
                    dictGroups.Add(groupMember);
                }
            }

            var dictUsers = identityHttpClient.ReadIdentitiesAsync(dictGroups, QueryMembership.Expanded).Result;

            foreach (var user in ((System.Collections.Generic.List<Microsoft.VisualStudio.Services.Identity.Identity>)dictUsers))
            {
                if (user.IsContainer)
                    continue;

                var accountNameKey = user.Properties["Account"];
                if (accountNameKey.ToString() == currentUserName)
                {
                    return true;
                }
            }

            return false;
        }

        private Dictionary<string, Dictionary<string, string>> GetTfsUsersList(Uri serverUrl, VssCredentials vssCredentials)
        {
            // Lists the members of Project Collection Administrators keyed by account name, with
            // the same user filters, first-wins rule and per-id fallback as GetTfsIdentities, but
            // without status or group data. For on-premises servers it uses the server-only URI,
            // where the other identity methods use the collection URI.
            Helper.Log(LogLevel.Debug, "Start - VsoTfsClient.GetTfsIdentities()");
            Dictionary<string, Dictionary<string, string>> listIdentities = new Dictionary<string, Dictionary<string, string>>();
            try
            {
                Uri serverUri = null;

                if (TFSUtility.IsOnPremTFS(serverUrl))
                {
                    serverUri = TFSUtility.GetServerUriWithServerOnly(serverUrl);
                }
                else
                {
                    var VsoAcName = TFSUtility.GetVsoAccountName(serverUrl);

                    Helper.Log(LogLevel.Debug, "##User VSTS AccountName: " + VsoAcName);
                    serverUri = new Uri(string.Format("https://{0}.vssps.visualstudio.com", VsoAcName));
                    Helper.Log(LogLevel.Debug, "##User VSTS URL: " + serverUri);
                }

                var identityHttpClient = new IdentityHttpClient(serverUri, vssCredentials);

                List<Guid> vssUsers = new List<Guid>();

                IdentitiesCollection identityCollection = identityHttpClient.ReadIdentitiesAsync(IdentitySearchFilter.AccountName, CONST_PROJECT_COLLECTION_ADMINISTRATORS, QueryMembership.Expanded).Result;
                vssUsers = identityCollection[0].MemberIds.ToList<Guid>();

                try
                {
                    var identities = identityHttpClient.ReadIdentitiesAsync(vssUsers, QueryMembership.None).Result;
                    List<Identity> userIdentities = new List<Identity>();

                    Helper.Log(LogLevel.Debug, "##Total Identities count: " + identities.Count.ToString());

                    for (int i = 0; i < identities.Count; i++)
                    {
                        var identity = identities[i];

                        //Filtering to get only users
                        if (identity.Properties["SchemaClassName"].ToString() == CONST_IDENTITY_TYPE_USER)
                        {
                            if (identity.Descriptor.IdentityType == CONST_WINDOWS_IDENTITY || identity.Descriptor.IdentityType == CONST_CLAIMS_IDENTITY)
                                userIdentities.Add(identity);
                        }
                    }

                    Helper.Log(LogLevel.Debug, "##UserIdentities count: " + userIdentities.Count.ToString());

                    userIdentities.ForEach(identity =>
                    {
                        Dictionary<string, string> identitiesDictObj = new Dictionary<string, string>();
                        string accountName = identity.Properties["Account"].ToString();

                        string mailAddress = identity.Properties["Mail"].ToString();
                        string domain = identity.Properties["Domain"].ToString();
                        string Id = identity.Id.ToString();
                        if (!string.IsNullOrEmpty(accountName))
                        {
                            if (!listIdentities.ContainsKey(accountName))
                            {
                                identitiesDictObj.Add("DisplayName", string.IsNullOrEmpty(identity.CustomDisplayName) ? identity.DisplayName : identity.CustomDisplayName);
                                identitiesDictObj.Add("AccountName", accountName);
                                identitiesDictObj.Add("MailAddress", mailAddress);
                                identitiesDictObj.Add("Domain", domain);
                                identitiesDictObj.Add("Id", Id);
                                listIdentities.Add(accountName, identitiesDictObj);
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    if (ex.Message.ToLower().Trim().StartsWith(TFS_ERROR_CODE_IDENTITY.ToLower()))
                    {
                        Helper.Log(LogLevel.Warn, "Handling error : " + TFS_ERROR_CODE_IDENTITY);
                        Microsoft.VisualStudio.Services.Identity.Identity identity = null;
                        try
                        {
                            for (int i = 0; i < vssUsers.Count; i++)
                            {
                                identity = identityHttpClient.ReadIdentityAsync(vssUsers[i], QueryMembership.None).Result;

                                if (identity.Properties["SchemaClassName"].ToString() == CONST_IDENTITY_TYPE_USER)
                                {
                                    if (identity.Descriptor.IdentityType == CONST_WINDOWS_IDENTITY || identity.Descriptor.IdentityType == CONST_CLAIMS_IDENTITY)
                                    {
                                        Dictionary<string, string> identitiesDictObj = new Dictionary<string, string>();
                                        string accountName = identity.Properties["Account"].ToString();

                                        string mailAddress = identity.Properties["Mail"].ToString();
                                        string domain = identity.Properties["Domain"].ToString();
                                        if (!string.IsNullOrEmpty(accountName))
                                        {
                                            if (!listIdentities.ContainsKey(accountName))
                                            {
                                                identitiesDictObj.Add("DisplayName", string.IsNullOrEmpty(identity.CustomDisplayName) ? identity.DisplayName : identity.CustomDisplayName);
                                                identitiesDictObj.Add("AccountName", accountName);
                                                identitiesDictObj.Add("MailAddress", mailAddress);
                                                identitiesDictObj.Add("Domain", domain);
                                                listIdentities.Add(accountName, identitiesDictObj);
                                            }
                                        }

                                    }
                                }

                            }
                        }
                        catch (Exception innerEx)
                        {
                            Helper.Log(LogLevel.Error, innerEx);
                        }
                    }
                    else
                    {
                        Helper.Log(LogLevel.Error, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            Helper.Log(LogLevel.Debug, "End - VsoTfsClient.GetTfsIdentities()");
            return listIdentities;
        }

        /// <summary>
        /// To check whether user belongs to collection/project administrators group or not
        /// </summary>
        /// <param name="userName">user which need to be checked for collection administrator</param>
        /// <param name="userLists">List of User identities</param>
        /// <returns>true if user belongs to collection administrators list otherwise false</returns>
        private bool IsCurrentUserAdmin(string userName, Dictionary<string, Dictionary<string, string>> userLists)
        {
            bool status = false;

            if (string.IsNullOrEmpty(userName))
            {
                return status;
            }

            foreach (KeyValuePair<string, Dictionary<string, string>> kvp in userLists)
            {
                string accountName = kvp.Key;
                Dictionary<string, string> individualUserDetails = kvp.Value;
                string mailAddress = null;
                string domain = null;
                if (individualUserDetails != null)
                {
                    // TryGetValue leaves the value null when a key is missing. string.Equals with
                    // a null side returns false, so a missing mail address never matches, and an
                    // empty domain skips the domain form.
                    individualUserDetails.TryGetValue("MailAddress", out mailAddress);
                    individualUserDetails.TryGetValue("Domain", out domain);
                }

                if (string.Equals(accountName, userName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(mailAddress, userName, StringComparison.OrdinalIgnoreCase)
                    || (!string.IsNullOrEmpty(domain) && string.Equals(domain + "\\" + accountName, userName, StringComparison.OrdinalIgnoreCase)))
                {
                    status = true;
                    break;
                }
            }

            return status;
        }

        public TFSClientType ClientType
        {
            get { return TFSClientType.TFSVSO; }
        }

        public string CollectionName
        {
            get
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// Get the user profile image from server using oath token
        /// </summary>
        /// <param name="userAccountName">Current user name</param>
        /// <returns>FileStream</returns>
        public UserProfileImageInfo GetTfsUserProfileImage(string userAccountName)
        {
            // Resolves the account to its identity id, then fetches that profile's avatar from the
            // hosted profile service, whatever mBaseUri is. It returns the image bytes, or null
            // for a non-OK status or any error. An unknown account makes GetTfsUserByAccountName
            // return null, so reading its Id throws, and the catch logs that and returns null.
            UserProfileImageInfo resultObj = null;
            try
            {
                TfsUserInfo profileUser = GetTfsUserByAccountName(userAccountName);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://app.vssps.visualstudio.com/_apis/profile/profiles/" + profileUser.Id + "/avatar");
                request.ContentType = "application/octet-stream";
                request.Method = "GET";
                request.Credentials = CredentialCache.DefaultNetworkCredentials;
                // The token is sent as the Bearer header value.
                request.Headers.Add("Authorization", "Bearer " + this.mOAuthAccessToken);

                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            // The body is read as raw bytes. The image type is
                            // always reported as png, whatever the server sent.
                            MemoryStream ms = new MemoryStream();
                            stream.CopyTo(ms);
                            resultObj = new UserProfileImageInfo();
                            resultObj.ImageData = ms.ToArray();
                            resultObj.ImageType = "png";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            return resultObj;


        }

        public Dictionary<string, List<string>> GetTeamField(string strTeamGuid)
        {
            // Reads the team's field values through the work client and returns one entry keyed by
            // the team field's reference name with every value in server order, for example one
            // key mapping to ["A", "A\\B"]. An empty team id, a project id that does not parse, or
            // any error gives an empty map.
            Dictionary<string, List<string>> bActivated = new Dictionary<string, List<string>>();
            try
            {
                if (!string.IsNullOrEmpty(strTeamGuid))
                {
                    Guid gTeamGuid;
                    var status = Guid.TryParse(strTeamGuid, out gTeamGuid);
                    Guid gProjectGuid;
                    status = Guid.TryParse(mWiProject.Id, out gProjectGuid);
                    if (status)
                    {
                        List<string> ccArray = new List<string>();
                        var tfsProvider = new Microsoft.TeamFoundation.Work.WebApi.WorkHttpClient(this.mProjectHttpClient.BaseAddress, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                        var context = new Microsoft.TeamFoundation.Core.WebApi.Types.TeamContext(gProjectGuid, gTeamGuid);
                        var teamFieldValues = tfsProvider.GetTeamFieldValuesAsync(context).Result;
                        var fieldValues = teamFieldValues.Values;
                        foreach (var val in fieldValues)
                        {
                            ccArray.Add(val.Value);
                        }
                        bActivated.Add(teamFieldValues.Field.ReferenceName, ccArray);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            return bActivated;
        }

        public TfsTeamCollection GetTeams(Guid collectionGuid, string projectUri)
        {
            // Lists the project's teams through a team client on the project base address and
            // marks each default team with CheckIsDefaultTeam, which compares against the
            // connected project. collectionGuid is copied onto every team unchanged. On error the
            // inner exception is logged when there is one, and the teams gathered so far are
            // returned.
            DebugLogger.LogStart("VsoTfsClient", "GetTeams");

            var queriedTeams = new TfsTeamCollection();

            try
            {
                TeamHttpClient tfsTeamClient = new TeamHttpClient(mProjectHttpClient.BaseAddress, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));

                var teamResults = tfsTeamClient.GetTeamsAsync(projectUri).Result;

                foreach (var teamRef in teamResults)
                {
                    //add a new team
                    var tfsTeam = new TfsTeam();

                    //set values
                    tfsTeam.Description = teamRef.Description;
                    tfsTeam.Name = teamRef.Name;
                    tfsTeam.ProjectUri = projectUri;
                    tfsTeam.TeamId = teamRef.Id;
                    tfsTeam.CollectionId = collectionGuid;
                    tfsTeam.IsDefaultTeam = CheckIsDefaultTeam(teamRef.Id.ToString());

                    //add the current team to the queried team list
                    queriedTeams.Add(tfsTeam);
                }
            }
            catch (Exception exc)
            {
                DebugLogger.LogError(exc.InnerException ?? exc);
            }

            DebugLogger.LogEnd("VsoTfsClient", "GetTeams");

            return queriedTeams;
        }

        public bool IsTfsUserStakeholder(ICredentials activeCredentials, string serverUri, string oAuthAccessToken = null)
        {
            // Connects with basic credentials made of an empty user name and the token as
            // password, then reads the caller's account entitlement. It returns true only when
            // that entitlement's license is an account license of type Stakeholder. Any other
            // license kind, or any error, gives false.
            DebugLogger.LogStart("VsoTfsClient", "IsTfsUserStakeholder");

            bool status = false;

            try
            {
                // Create credentails with token as your password
                VssBasicCredential credentials = new VssBasicCredential("", oAuthAccessToken);

                // create a connection
                VssConnection conn = new VssConnection(new System.Uri(serverUri), credentials);

                // get the account entitlement
                var licensingClient = conn.GetClient<Microsoft.VisualStudio.Services.Licensing.Client.LicensingHttpClient>();
                var entitlement = licensingClient.GetAccountEntitlementAsync().Result;

                var license = entitlement.License;

                if(license is Microsoft.VisualStudio.Services.Licensing.AccountLicense)
                {
                    var accountLicense = license as Microsoft.VisualStudio.Services.Licensing.AccountLicense;
                    var licenseType = accountLicense.License;

                    status = (licenseType == Microsoft.VisualStudio.Services.Licensing.AccountLicenseType.Stakeholder);
                }

            }
            catch (Exception exc)
            {
                DebugLogger.LogError(exc);
            }

            DebugLogger.LogEnd("VsoTfsClient", "IsTfsUserStakeholder");

            return status;
        }

        public List<WorkItemFieldsInfo> GetAllProjectWiTypesFieldInfoByRefName(string filedRefName)
        {
            // Collects, for each work-item type name, the allowed values of one field across the
            // projects GetProjects returns. For every distinct process template, one project is
            // sampled for its work-item types. Each type is then queried in parallel for the
            // field's allowed values, or for its states when the field is System.State. Values for
            // the same type name from different templates are merged.
            DebugLogger.LogStart("VsoTfsClient", "GetAllProjectWiTypesFieldInfoByRefName");
            var startTimeTick = DateTime.Now.Ticks;
            var workItemFieldsInfo = new List<WorkItemFieldsInfo>();

            if(string.IsNullOrEmpty(filedRefName))
            {
                DebugLogger.LogDebug("VsoTfsClient filedRefName is empty");
                DebugLogger.LogEnd("VsoTfsClient", "GetAllProjectWiTypesFieldInfoByRefName");
                return workItemFieldsInfo;
            }

            try
            {
                var processTemplateArray = new List<string>();
                var tasks = new List<Task>();
                var tasksToGetProjectWiTypes = new List<Task>();
                var projectWiTypes = new Dictionary<Guid, List<WorkItemType>>();
                var projects = GetProjects().ToList();
                DebugLogger.LogDebug("Projects count is: " + projects.Count.ToString());

                var timeTake = DateTime.Now.Ticks - startTimeTick;
                DebugLogger.LogInfo("Time take to GetAllProjects is " + new DateTime(timeTake).Minute + "mint and" + new DateTime(timeTake).Second + "secs.");

                var workItemTrackingHttpClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));

                for (var i = 0; i < projects.Count; i++)
                {
                    var project = projects[i];
                    // Only the first project with each process template name is queried, so later
                    // projects with the same template add no calls.
                    if (!processTemplateArray.Contains(project.ProcessTemplate))
                    {
                        processTemplateArray.Add(project.ProcessTemplate);
                        // project is declared inside the loop body, so each task captures its own
                        // project and not the shared index.
                        var getWiTypesTasks = new Task(() =>
                        {
                            var workItemsForProject = workItemTrackingHttpClient.GetWorkItemTypesAsync(project.ProjectId).Result;
                            lock (projectWiTypes)
                            {
                                // Keyed by project id. There is one key per sampled template, so
                                // concurrent adds never collide on the same key.
                                projectWiTypes.Add(project.ProjectId, workItemsForProject);
                            }
                        });

                        tasks.Add(getWiTypesTasks);
                    }
                }

                CommonUtility.RunTaskPool(tasks, 20).Wait();
                DebugLogger.LogDebug("Process template count is: " + processTemplateArray.Count.ToString());

                foreach (var kvp in projectWiTypes)
                {
                    var projectId = kvp.Key;
                    var workItems = kvp.Value;

                    for(var i=0; i< workItems.Count; i++)
                    {
                        // workitemType is a local declared for each iteration, so each task
                        // captures its own type name even though i is shared.
                        var workitemType = workItems[i].Name;

                        var getWiTypesTasks = new Task(() =>
                        {
                            var allowedValues = new List<string>();
                            // The field name is compared case-insensitively. State names come from
                            // the type's state list, and every other field is read with
                            // AllowedValues expansion and stored as strings, with null values
                            // skipped.
                            if (string.Compare(filedRefName, CONST_REF_STATE, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                var vWorkItemStateColors = workItemTrackingHttpClient.GetWorkItemTypeStatesAsync(projectId, workitemType).Result;
                                allowedValues = vWorkItemStateColors.Select(s => s.Name).ToList();
                            }
                            else
                            {
                                var vWorkItemType = workItemTrackingHttpClient.GetWorkItemTypeFieldWithReferencesAsync(projectId, workitemType, filedRefName, WorkItemTypeFieldsExpandLevel.AllowedValues).Result;
                                foreach(var value in vWorkItemType.AllowedValues)
                                {
                                    if(value != null)
                                    {
                                        allowedValues.Add(value.ToString());
                                    }
                                    
                                }
                            }
                            // Merged under a lock because the tasks run concurrently. A type name
                            // found in two templates ends up with the union of both lists; for
                            // example, [New, Done] and [New, Closed] give [New, Done, Closed].
                            lock (workItemFieldsInfo)
                            {
                                var workItemFieldsInfoObj = workItemFieldsInfo.Find(st => st.Type == workitemType);
                                if (workItemFieldsInfoObj == null)
                                {
                                    workItemFieldsInfo.Add(new WorkItemFieldsInfo() { Type = workitemType, AllowedValues = allowedValues });
                                }
                                else
                                {
                                    var allowedValuesTemp = workItemFieldsInfoObj.AllowedValues.Union(allowedValues).ToList();
                                    workItemFieldsInfoObj.AllowedValues = allowedValuesTemp;
                                }
                            }

                        });
                        tasksToGetProjectWiTypes.Add(getWiTypesTasks);
                    }
                }

                // A failed task comes back out of Wait and is logged, and the types merged before
                // that failure are still returned.
                CommonUtility.RunTaskPool(tasksToGetProjectWiTypes, 20).Wait();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            startTimeTick = DateTime.Now.Ticks - startTimeTick;
            DebugLogger.LogInfo("Time take to GetAllProjectWiTypesFieldInfoByRefName is " + new DateTime(startTimeTick).Minute + "mint and" + new DateTime(startTimeTick).Second + "secs.");
            DebugLogger.LogEnd("VsoTfsClient", "GetAllProjectWiTypesFieldInfoByRefName");
            return workItemFieldsInfo;
        }

        public void Dispose()
        {
            // Dispose always throws NotSupportedException, so a using block around this client
            // ends with that exception.
            throw new NotSupportedException();
        }
        public Guid GetServerGuid(string accessToken, Uri serverUri)
        {
            DebugLogger.LogStart("VsoTfsClient", "GetServerGuid");

            // Uses the credentials stored at Connect, so serverUri must accept the current token.
            // The returned guid is the connection's ServerId.
            VssConnection visualStudioServiceConnection = new VssConnection(serverUri, this.mVssCredentials);
            Guid serverGuid = visualStudioServiceConnection.ServerId;

            DebugLogger.LogEnd("VsoTfsClient", "GetServerGuid");

            return serverGuid;
        }
    }
}
