/*
 * Connect builds the connected state in order: a collection-only server URI, an authenticated
 * TfsTeamProjectCollection, the project from the work item store, its properties from the common
 * structure service, and then the project info, user info and WIProject. DisconnectCore clears the
 * same fields, and Dispose calls it. Most other methods use mTeamProjectCollection or mWiProject
 * and so need a successful Connect first. Each REST client property builds a new HTTP client on
 * every read, with credentials that GetVssCredentials picks from the stored OAuth token or the
 * active credentials. Many failures are logged through Helper.Log and answered with a Failed
 * result, an empty collection, false or null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.ProcessConfiguration.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.OAuth;
using Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using Torrarix.TfsClients.Api;

namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// The on-premise TFS client: connects to one project of a project collection through the TFS
    /// object model, and hands out the REST clients that parts of the work item project use.
    /// </summary>
    public class TFSClient : ITFSClient, IDisposable
    {
        /// <summary>
        /// Account name of the group whose members count as the collection's users, read by
        /// GetAllTfsServerUsers and GetTfsIdentities.
        /// </summary>
        private const string CONST_PROJECT_COLLECTION_VALID_USERS = "Project Collection Valid Users";
        /// <summary>
        /// Used both as a group to read in IsCollectionAdminUser and as the unique name that marks
        /// the admin group in GetTfsGroups.
        /// </summary>
        private const string CONST_PROJECT_COLLECTION_ADMINISTRATORS = "Project Collection Administrators";
        /// <summary>
        /// Name of the project property holding the process template name.
        /// </summary>
        private const string CONST_PROCESS_TEMPLATE = "Process Template";
        private const string CONST_HIDDEN_CATEGORY = "Microsoft.HiddenCategory";
        /// <summary>
        /// Written into attachment URLs by UploadFileToTfsServer and read back by
        /// DownloadFileAsStream, so both must use the same name.
        /// </summary>
        private const string CONST_FILE_NAME_GUID = "FileNameGuid";
        /// <summary>
        /// The two identity property names read together by GetTfsUserProfileImage.
        /// </summary>
        private const string CONST_IDENTITY_IMAGE_DATA = "Microsoft.TeamFoundation.Identity.Image.Data";
        private const string CONST_IDENTITY_IMAGE_TYPE = "Microsoft.TeamFoundation.Identity.Image.Type";

        /// <summary>
        /// Set by Connect and kept after a disconnect; the REST clients and GetVssCredentials use
        /// it too.
        /// </summary>
        private Uri mServerUri;
        /// <summary>
        /// Must be set through ActiveCredentials before Connect; used whenever no OAuth token is
        /// stored.
        /// </summary>
        private ICredentials mActiveCredentials;
        /// <summary>
        /// Replaced only by a non-empty token, so once set it keeps deciding how later connections
        /// authenticate.
        /// </summary>
        private string mOAuthAccessToken;
        /// <summary>
        /// Null when not connected; most identity, team and project methods dereference it.
        /// </summary>
        private TfsTeamProjectCollection mTeamProjectCollection;
        private WIProject mWiProject;
        private LoggedInUserInfo mUserInfo;
        /// <summary>
        /// Its null state is what IsConnected reports.
        /// </summary>
        private TFSProjectInfo mActiveProjectInfo;
        /// <summary>
        /// Only Connect changes it; Disconnect leaves the last status in place.
        /// </summary>
        private ProjectConnectionInfo mProjectConnectionInfo;
        /// <summary>
        /// Read only by GetCurrentIterationPath, and only when it parses as a team guid.
        /// </summary>
        private string mTeamName;
        /// <summary>
        /// Values passed to Connect; when null, the collection's own display name and instance id
        /// answer instead.
        /// </summary>
        private string mCollectionName;
        private string mCollectionId;
        /// <summary>
        /// Taken at construction and handed to WIProject on each Connect.
        /// </summary>
        private CultureInfo mCultureInformation = CultureInfo.CurrentCulture;

        #region ITFSClient

        /// <summary>
        /// Null before Connect succeeds and after a disconnect.
        /// </summary>
        public IWIProject Project => mWiProject;

        public ILoggedInUserInfo User => mUserInfo;

        /// <summary>
        /// Connected means the project info is set, which happens once the collection accepted the credentials.
        /// </summary>
        public bool IsConnected => mActiveProjectInfo != null;

        /// <summary>
        /// Empty before the first Connect, but stays filled after a disconnect because mServerUri
        /// is not cleared.
        /// </summary>
        public string ServerUri => mServerUri == null ? string.Empty : mServerUri.ToString();

        public string Name => mTeamProjectCollection == null ? string.Empty : mTeamProjectCollection.Name;

        /// <summary>
        /// A name passed to Connect wins over the collection's display name; null when neither
        /// exists.
        /// </summary>
        public string CollectionName => mCollectionName ?? mTeamProjectCollection?.DisplayName;

        /// <summary>
        /// The collection's instance id, as text.
        /// </summary>
        public string CollectionId => mCollectionId ?? mTeamProjectCollection?.InstanceId.ToString();

        public string TfsServerVersion => "TFS2017";

        public ITFSProjectInfo WorkingProject => mActiveProjectInfo;

        /// <summary>
        /// Null when there is no project or its portal address is empty.
        /// </summary>
        public Uri PortalUri => mWiProject == null || string.IsNullOrEmpty(mWiProject.PortalUri) ? null : new Uri(mWiProject.PortalUri);

        public CultureInfo CultureInformation => mCultureInformation;

        public ICredentials ActiveCredentials
        {
            get { return mActiveCredentials; }
            set { mActiveCredentials = value; }
        }

        /// <summary>
        /// The same object as ActiveCredentials; the Git clients sign in the same way as the object
        /// model.
        /// </summary>
        public ICredentials GITCredentials => mActiveCredentials;

        internal ICredentials GitCredentials => GITCredentials;

        public ProjectConnectionInfo ProjectConnectionInfo => mProjectConnectionInfo;

        public TFSClientType ClientType => TFSClientType.TFS2017;

        /// <summary>
        /// Connects to the collection of appUri with the OAuth token when one was given, else with
        /// the active credentials, and opens the project named projectName. Any failure leaves the
        /// client disconnected and is returned as a Failed result.
        /// </summary>
        public OperationResult Connect(string appUri, string projectName, string projectUri, string teamName, string accessTokenKey, bool isVsoMode, bool enableLoadBalancer, string oAuthAccessToken = null, string collectionName = null, string collectionId = null)
        {
            DebugLogger.LogStart("TFSClient", "Connect");
            // Checked before any state changes, so a call rejected here leaves an existing
            // connection untouched.
            if (string.IsNullOrEmpty(appUri) || string.IsNullOrEmpty(projectName))
            {
                return new OperationResult(OperationStatusTypes.Failed, "Server URI and project name cannot be null or empty.");
            }
            try
            {
                // An empty token keeps any token stored earlier, which then still selects OAuth
                // below.
                if (!string.IsNullOrEmpty(oAuthAccessToken))
                {
                    mOAuthAccessToken = oAuthAccessToken;
                }
                // Stored before authenticating, so it stays set even when the connection fails.
                mServerUri = TFSUtility.GetServerUriWithCollectionOnly(appUri);
                mTeamProjectCollection = string.IsNullOrEmpty(mOAuthAccessToken)
                    ? new TfsTeamProjectCollection(mServerUri, mActiveCredentials)
                    : new TfsTeamProjectCollection(mServerUri, GetVssCredentials());
                // Refused credentials throw here, and the catch below clears the connected state.
                mTeamProjectCollection.EnsureAuthenticated();
                // These are stored only once the collection has accepted the credentials.
                mCollectionName = collectionName;
                mCollectionId = collectionId;
                mTeamName = teamName;

                WorkItemStore store = mTeamProjectCollection.GetService<WorkItemStore>();
                Microsoft.TeamFoundation.WorkItemTracking.Client.Project project = store.Projects[projectName];
                ICommonStructureService css = mTeamProjectCollection.GetService<ICommonStructureService>();
                string name, state;
                int templateId;
                ProjectProperty[] properties;
                // One call returns the project's state and its property list through out
                // parameters; the template id is not used.
                css.GetProjectProperties(project.Uri.ToString(), out name, out state, out templateId, out properties);
                string processTemplate = properties.Where(p => p.Name == CONST_PROCESS_TEMPLATE).Select(p => p.Value).FirstOrDefault();
                // Counts as Git only when Git is enabled and TFVC is not; a project with both
                // enabled is treated as not Git here.
                bool isGitProject = properties.Any(p => p.Name == "System.SourceControlGitEnabled" && p.Value == bool.TrueString)
                    && !properties.Any(p => p.Name == "System.SourceControlTfvcEnabled" && p.Value == bool.TrueString);

                // From this point IsConnected is true, but a throw from the WIProject constructor
                // still reaches the catch and clears it again.
                mActiveProjectInfo = new TFSProjectInfo(project.Uri.ToString(), project.Name, state, processTemplate, isGitProject, project.Guid);
                mUserInfo = new LoggedInUserInfo(mTeamProjectCollection.AuthorizedIdentity, mTeamProjectCollection.GetService<IIdentityManagementService>());
                // Passing this lets the work item project use this client's REST clients and
                // credentials.
                mWiProject = new WIProject(project, mCultureInformation, isGitProject, mTeamProjectCollection, this);
                mProjectConnectionInfo = new ProjectConnectionInfo { ProjectConnectionStatus = ProjectConnectionStatus.Connected };
                return new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                // Clears the project, user and collection fields, so a failed Connect leaves no
                // connection even when one existed before.
                DisconnectCore();
                mProjectConnectionInfo = new ProjectConnectionInfo { ProjectConnectionStatus = ProjectConnectionStatus.NotConnected };
                return new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            finally
            {
                // Runs on success and failure alike, but not for the argument check above, which
                // returns before the try.
                DebugLogger.LogEnd("TFSClient", "Connect");
            }
        }

        public OperationResult Disconnect()
        {
            // Always reports Success; ProjectConnectionInfo keeps its last value.
            DisconnectCore();
            return new OperationResult(OperationStatusTypes.Success);
        }

        private void DisconnectCore()
        {
            if (mWiProject != null)
            {
                // The project is disposed before the collection it was opened from.
                mWiProject.Dispose();
            }
            mTeamProjectCollection?.Dispose();
            // Server URI, credentials, token, team and collection names are not cleared, so a
            // later Connect can reuse them.
            mTeamProjectCollection = null;
            mWiProject = null;
            mUserInfo = null;
            mActiveProjectInfo = null;
        }

        /// <summary>
        /// Names of the project collections of the configuration server at serverUri.
        /// </summary>
        public ICollection<string> GetProjectCollections(string serverUri)
        {
            var names = new List<string>();
            // No try here; exceptions from the utility reach the caller.
            OperationResult result = GetTfsUtility().GetProjectCollectionList(new Uri(serverUri), mActiveCredentials, mOAuthAccessToken);
            // Anything other than a successful list of collection nodes gives an empty list.
            if (result.OperationStatus == OperationStatusTypes.Success && result.Tag is IEnumerable<IProjectCollectionNode> nodes)
            {
                names.AddRange(nodes.Select(n => n.Name));
            }
            return names;
        }

        public ICollection<string> GetRegisteredServers()
        {
            // Collections registered on the local machine; a server with several collections
            // appears once per distinct URI.
            return RegisteredTfsConnections.GetProjectCollections().Select(c => c.Uri.ToString()).Distinct().ToList();
        }

        public ICollection<ITFSProjectInfo> GetProjects()
        {
            var projects = new List<ITFSProjectInfo>();
            try
            {
                // Without a connection this throws, and the catch returns an empty list.
                ICommonStructureService css = mTeamProjectCollection.GetService<ICommonStructureService>();
                foreach (Microsoft.TeamFoundation.Server.ProjectInfo info in css.ListAllProjects())
                {
                    string name, state;
                    int templateId;
                    ProjectProperty[] properties;
                    // A second server call per project to read its state and properties.
                    css.GetProjectProperties(info.Uri, out name, out state, out templateId, out properties);
                    string processTemplate = properties.Where(p => p.Name == CONST_PROCESS_TEMPLATE).Select(p => p.Value).FirstOrDefault();
                    // Only the Git flag is checked here, so a project with both Git and TFVC
                    // enabled is Git here but not in Connect.
                    bool isGit = properties.Any(p => p.Name == "System.SourceControlGitEnabled" && p.Value == bool.TrueString);
                    // The text after the last '/' of the project URI is parsed as its guid; a URI
                    // not ending in one throws and ends the loop with the projects found so far.
                    projects.Add(new TFSProjectInfo(info.Uri, info.Name, state, processTemplate, isGit, new Guid(info.Uri.Substring(info.Uri.LastIndexOf('/') + 1))));
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            return projects;
        }

        public void SetLoggerInstance(ILogger logger)
        {
            GetTfsUtility().SetLoggerInstance(logger);
        }

        public ITfsUser[] GetAllTfsServerUsers()
        {
            // Uses the stored server URI and credentials; the OAuth token plays no part.
            return GetAllTfsServerUsers(mServerUri, mActiveCredentials);
        }

        /// <summary>
        /// The members of the collection's valid users group.
        /// </summary>
        public ITfsUser[] GetAllTfsServerUsers(Uri serverUri, ICredentials credentials)
        {
            try
            {
                // A separate collection connection is opened and disposed for this call only.
                using (var tpc = new TfsTeamProjectCollection(TFSUtility.GetServerUriWithCollectionOnly(serverUri), credentials))
                {
                    return ReadGroupMembers(tpc, CONST_PROJECT_COLLECTION_VALID_USERS).Select(i => (ITfsUser)new TfsUser(i)).ToArray();
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                return new ITfsUser[0];
            }
        }

        private static List<TeamFoundationIdentity> ReadGroupMembers(TfsTeamProjectCollection tpc, string group)
        {
            IIdentityManagementService ims = tpc.GetService<IIdentityManagementService>();
            // Expanded membership makes the group's Members include those reached through nested
            // groups; an unknown group name gives null.
            TeamFoundationIdentity groupIdentity = ims.ReadIdentity(IdentitySearchFactor.AccountName, group, MembershipQuery.Expanded, ReadIdentityOptions.None);
            if (groupIdentity == null)
            {
                return new List<TeamFoundationIdentity>();
            }
            // The second read drops unreadable identities (null) and groups (IsContainer), so only
            // users remain.
            return ims.ReadIdentities(groupIdentity.Members, MembershipQuery.Direct, ReadIdentityOptions.ExtendedProperties).Where(i => i != null && !i.IsContainer).ToList();
        }

        /// <summary>
        /// True when the collection accepts the client's credentials.
        /// </summary>
        public bool Authenticate()
        {
            try
            {
                // Without a collection the call is skipped and false returned; only an
                // unauthorized error is caught, and other exceptions reach the caller.
                mTeamProjectCollection?.EnsureAuthenticated();
                return mTeamProjectCollection != null;
            }
            catch (TeamFoundationServerUnauthorizedException ex)
            {
                Helper.Log(LogLevel.Error, ex);
                return false;
            }
        }

        public ITfsUtility GetTfsUtility()
        {
            // Every call returns the same shared utility instance.
            return TFSUtility.GetInstance();
        }

        public OperationResult DownloadFile(Uri fileUri, string downloadPath)
        {
            // A failed stream result is returned unchanged; on success the Tag changes from the
            // stream to downloadPath.
            OperationResult result = DownloadFileAsStream(fileUri);
            if (result.OperationStatus == OperationStatusTypes.Success)
            {
                try
                {
                    using (Stream webFile = (Stream)result.Tag)
                    using (FileStream outStream = new FileStream(downloadPath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        webFile.CopyTo(outStream);
                    }
                    result = new OperationResult(OperationStatusTypes.Success, downloadPath);
                }
                catch (Exception ex)
                {
                    Helper.Log(LogLevel.Error, ex);
                    result = new OperationResult(OperationStatusTypes.Failed, null, ex);
                }
            }
            return result;
        }

        /// <summary>
        /// The content of a work item attachment, addressed by its URL (the id is its FileNameGuid query value, else its last segment).
        /// </summary>
        public OperationResult DownloadFileAsStream(Uri fileUri)
        {
            try
            {
                // For example, "...AttachFileHandler.ashx?FileNameGuid=<id>&FileName=a.txt" yields
                // its query value, and a URL ending ".../<id>" yields its last segment.
                string id = CommonUtility.GetParameterValueFromUri(fileUri.AbsoluteUri, CONST_FILE_NAME_GUID);
                if (string.IsNullOrEmpty(id))
                {
                    id = fileUri.Segments.Last().Trim('/');
                }
                // A non-guid id makes the Guid constructor throw, which becomes a Failed result.
                Stream stream = WorkItemTrackingWebApiClient.GetAttachmentContentAsync(new Guid(id)).Result;
                return new OperationResult(OperationStatusTypes.Success, stream);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                return new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
        }

        public Guid GetServerGuid(string accessToken, Uri serverUri)
        {
            // Opens a configuration server with the active credentials; only its instance id is
            // used.
            return new TfsConfigurationServer(serverUri, mActiveCredentials).InstanceId;
        }

        public OperationResult UploadFileToTfsServer(Stream fileStream, string filename)
        {
            // Forwards to the three-argument overload with withCredentials set to true.
            return UploadFileToTfsServer(fileStream, filename, true);
        }

        /// <summary>
        /// Uploads a work item attachment from the stream's start; the result's Tag is its URL on the
        /// collection's attachment handler, whose FileNameGuid and FileName query values name the file.
        /// </summary>
        public OperationResult UploadFileToTfsServer(Stream fileStream, string filename, bool withCredentials)
        {
            try
            {
                if (fileStream.CanSeek)
                {
                    // A non-seekable stream is uploaded from wherever its position already is.
                    fileStream.Position = 0;
                }
                var reference = WorkItemTrackingWebApiClient.CreateAttachmentAsync(fileStream, fileName: filename).Result;
                // For example, a file named "a b.txt" gives
                // "<collection>/WorkItemTracking/v1.0/AttachFileHandler.ashx?FileNameGuid=<id>&FileName=a%20b.txt";
                // the id is escaped nowhere because a guid needs none.
                string url = mTeamProjectCollection.Uri.AbsoluteUri.TrimEnd('/') + "/WorkItemTracking/v1.0/AttachFileHandler.ashx?" + CONST_FILE_NAME_GUID + "=" + reference.Id + "&FileName=" + Uri.EscapeDataString(filename);
                return new OperationResult(OperationStatusTypes.Success, url);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                return new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
        }

        public string GetProcessTemplateNameOfSelectedProject(string accessToken)
        {
            // The template name read during Connect; null when not connected.
            return mActiveProjectInfo?.ProcessTemplate;
        }

        /// <summary>
        /// The process template of a project: its name and the id of its version.
        /// </summary>
        internal string[] GetProcessTemplateNameProject(string projectName)
        {
            ICommonStructureService css = mTeamProjectCollection.GetService<ICommonStructureService>();
            string name, state;
            int templateId;
            ProjectProperty[] properties;
            // The project is looked up by name here rather than from the connected project, so any
            // project of the collection can be asked about.
            css.GetProjectProperties(css.GetProjectFromName(projectName).Uri, out name, out state, out templateId, out properties);
            string template = properties.Where(p => p.Name == CONST_PROCESS_TEMPLATE).Select(p => p.Value).FirstOrDefault();
            // Headers are matched by template name; no match gives an empty version id rather than
            // a failure.
            TemplateHeader header = mTeamProjectCollection.GetService<IProcessTemplates>().TemplateHeaders().FirstOrDefault(h => h.Name == template);
            return new[] { template, header == null ? string.Empty : header.GetVersion().TypeId.ToString() };
        }

        /// <summary>
        /// The work item types of the project's hidden category.
        /// </summary>
        internal List<string> GetHiddenWiTypesFromProjectCategoryInRestApi()
        {
            var categories = mWiProject.LocalWIProject.Categories;
            // A project without the hidden category gives an empty list instead of an index error.
            return categories.Contains(CONST_HIDDEN_CATEGORY) ? categories[CONST_HIDDEN_CATEGORY].WorkItemTypes.Select(t => t.Name).ToList() : new List<string>();
        }

        /// <summary>
        /// The groups of the collection and of the project, from the identity service, each with its
        /// member groups (Children), the groups it is a member of and its member users; each carries the project's guid, under
        /// which the rights are kept.
        /// </summary>
        public List<TfsGroup> GetTfsGroups(string projectUri, string collectionId, string oauthAccessToken)
        {
            var groups = new List<TfsGroup>();
            try
            {
                IIdentityManagementService ims = mTeamProjectCollection.GetService<IIdentityManagementService>();
                // Collection groups come from a null scope and project groups from projectUri;
                // each is tagged with its association.
                var identities = ims.ListApplicationGroups(null, ReadIdentityOptions.None).Select(i => Tuple.Create(i, GroupAssociation.Collection))
                    .Concat(ims.ListApplicationGroups(projectUri, ReadIdentityOptions.None).Select(i => Tuple.Create(i, GroupAssociation.Project))).ToList();
                foreach (var identity in identities)
                {
                    groups.Add(new TfsGroup
                    {
                        Name = identity.Item1.DisplayName,
                        Association = identity.Item2,
                        ProjectGuid = new Guid(mWiProject.Id),
                        GroupGuid = identity.Item1.TeamFoundationId,
                        IsAdminGroup = identity.Item1.UniqueName == CONST_PROJECT_COLLECTION_ADMINISTRATORS,
                        Children = new TfsGroupCollection(),
                        MemberOfGroups = new TfsGroupCollection(),
                        MemberTfsUsers = new List<TfsUserInfo>()
                    });
                }
                // A second pass is needed because members can be linked only once every group
                // exists in the list.
                foreach (var identity in identities)
                {
                    TfsGroup group = groups.First(g => g.GroupGuid == identity.Item1.TeamFoundationId);
                    // Members are read without their own memberships; unreadable ones (null) are
                    // skipped.
                    foreach (TeamFoundationIdentity member in ims.ReadIdentities(identity.Item1.Members, MembershipQuery.None, ReadIdentityOptions.ExtendedProperties).Where(i => i != null))
                    {
                        // A member that is a group outside this list, and so neither known nor a
                        // user, is ignored.
                        TfsGroup child = groups.FirstOrDefault(g => g.GroupGuid == member.TeamFoundationId);
                        // Children and parents are named by reference (name and guid); the caller links the children to the full groups.
                        if (child != null)
                        {
                            // The child copy carries an empty Children collection, so nesting is
                            // only one level deep in these stubs.
                            group.Children.Add(new TfsGroup { Name = child.Name, GroupGuid = child.GroupGuid, Association = child.Association, Children = new TfsGroupCollection() });
                            // The parent copy has no Children or MemberOfGroups collections at
                            // all.
                            child.MemberOfGroups.Add(new TfsGroup { Name = group.Name, GroupGuid = group.GroupGuid, Association = group.Association });
                        }
                        else if (!member.IsContainer)
                        {
                            // Users are converted through ToUserInfo, so IsLoggedInUser is filled
                            // against the signed-in user.
                            group.MemberTfsUsers.Add(ToUserInfo(member));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            return groups;
        }

        /// <summary>
        /// The collection's users by account name, each with DisplayName, AccountName (the unique name, DOMAIN\account, as the
        /// signed-in user's LoggedInUserInfo gives it), MailAddress, Domain, Id, UserStatus
        /// and IdentityAssociatedGroups (the groups the user is a direct member of, as JSON).
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetTfsIdentities(string projectName)
        {
            var identities = new Dictionary<string, Dictionary<string, string>>();
            try
            {
                IIdentityManagementService ims = mTeamProjectCollection.GetService<IIdentityManagementService>();
                // Only users of the valid users group are listed, including those reached through
                // nested groups.
                foreach (TeamFoundationIdentity identity in ReadGroupMembers(mTeamProjectCollection, CONST_PROJECT_COLLECTION_VALID_USERS))
                {
                    string account = (string)identity.GetProperty("Account");
                    // Identities with no Account property are skipped, and for a repeated account
                    // the first identity wins.
                    if (!string.IsNullOrEmpty(account) && !identities.ContainsKey(account))
                    {
                        identities.Add(account, new Dictionary<string, string>
                        {
                            { "DisplayName", identity.DisplayName },
                            { "AccountName", identity.UniqueName },
                            { "MailAddress", (string)identity.GetProperty("Mail") },
                            { "Domain", (string)identity.GetProperty("Domain") },
                            { "Id", identity.TeamFoundationId.ToString() },
                            { "UserStatus", identity.IsActive ? "Active" : "Inactive" },
                            { "IdentityAssociatedGroups", CommonUtility.Serialize(ims.ReadIdentities(identity.MemberOf, MembershipQuery.None, ReadIdentityOptions.None).Where(g => g != null && g.IsContainer)
                                .Select(g => new IdentityAssociatedGroup { GroupId = g.TeamFoundationId.ToString(), GroupName = g.DisplayName }).ToList()) }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // An error returns the users collected so far, not an empty dictionary.
                Helper.Log(LogLevel.Error, ex);
            }
            return identities;
        }

        public List<TfsUserInfo> GetTfsIdentities(Guid[] teamFoundationIdsGuids)
        {
            IIdentityManagementService ims = mTeamProjectCollection.GetService<IIdentityManagementService>();
            // No try here; ids that match no identity are dropped, and the rest keep the input
            // order.
            return teamFoundationIdsGuids.Select(id => ims.ReadIdentity(IdentitySearchFactor.Identifier, id.ToString(), MembershipQuery.None, ReadIdentityOptions.None))
                .Where(i => i != null).Select(ToUserInfo).ToList();
        }

        private TfsUserInfo ToUserInfo(TeamFoundationIdentity identity)
        {
            return new TfsUserInfo
            {
                Id = identity.TeamFoundationId.ToString(),
                AccountName = (string)identity.GetProperty("Account"),
                DisplayName = identity.DisplayName,
                EmailAddress = (string)identity.GetProperty("Mail"),
                DomainName = (string)identity.GetProperty("Domain"),
                IsLoggedInUser = mUserInfo != null && mUserInfo.TeamFoundationId == identity.TeamFoundationId
            };
        }

        private TfsUserInfo ReadUser(IdentitySearchFactor factor, string value)
        {
            // Empty input returns null without a server call.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            TeamFoundationIdentity identity = mTeamProjectCollection.GetService<IIdentityManagementService>().ReadIdentity(factor, value, MembershipQuery.None, ReadIdentityOptions.ExtendedProperties);
            return identity == null ? null : ToUserInfo(identity);
        }

        public bool IsCollectionAdminUser(string currentUserName, string serverUrl, string constTfsUserList, ICredentials activeCredentials, string oAuthAccessToken = null)
        {
            try
            {
                // Uses its own connection from serverUrl and activeCredentials, not the connected
                // collection.
                using (var tpc = new TfsTeamProjectCollection(TFSUtility.GetServerUriWithCollectionOnly(serverUrl), activeCredentials))
                {
                    return ReadGroupMembers(tpc, CONST_PROJECT_COLLECTION_ADMINISTRATORS).Any(i => string.Equals(i.UniqueName, currentUserName, StringComparison.OrdinalIgnoreCase)
                        || string.Equals((string)i.GetProperty("Account"), currentUserName, StringComparison.OrdinalIgnoreCase));
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                return false;
            }
        }

        /// <summary>
        /// True when the user is in the project's administrators group.
        /// </summary>
        public bool IsProjectAdminUser(string currentUserName, string serverUrl, string projectId, string oAuthAccessToken = "")
        {
            try
            {
                // For a project named Alpha this reads "[Alpha]\Project Administrators"; only the
                // Account property is compared, not the unique name.
                string group = "[" + mWiProject.Name + "]\\Project Administrators";
                return ReadGroupMembers(mTeamProjectCollection, group).Any(i => string.Equals((string)i.GetProperty("Account"), currentUserName, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                return false;
            }
        }

        public TfsUserInfo GetTfsUserByDisplayName(string displayName)
        {
            return ReadUser(IdentitySearchFactor.DisplayName, displayName);
        }

        public List<TfsUserInfo> GetTfsUsersByDisplayNames(string[] displayNames)
        {
            // One server read per name; names without a match are dropped.
            return displayNames.Select(GetTfsUserByDisplayName).Where(u => u != null).ToList();
        }

        public bool GetTfsUserByWIFieldProperty(object property, out TfsUserInfo tfsUserInfo)
        {
            // Delegates to the work item project, so it needs a connection.
            return mWiProject.GetTfsUserByWIFieldProperty(property, out tfsUserInfo);
        }

        public TfsUserInfo GetTfsUserByAccountName(string userAccountName)
        {
            return ReadUser(IdentitySearchFactor.AccountName, userAccountName);
        }

        public List<TfsUserInfo> GetTfsUsersByAccountNames(string[] userAccountNames)
        {
            // One server read per account; accounts without a match are dropped.
            return userAccountNames.Select(GetTfsUserByAccountName).Where(u => u != null).ToList();
        }

        /// <summary>
        /// The user's profile image, from the identity's image properties; null when the user has none.
        /// </summary>
        public UserProfileImageInfo GetTfsUserProfileImage(string userAccountName)
        {
            TeamFoundationIdentity identity = string.IsNullOrEmpty(userAccountName) ? null : mTeamProjectCollection.GetService<IIdentityManagementService>().ReadIdentity(IdentitySearchFactor.AccountName, userAccountName, MembershipQuery.None, ReadIdentityOptions.ExtendedProperties);
            object data, type;
            // No identity, or no image data property, gives null.
            if (identity == null || !identity.TryGetProperty(CONST_IDENTITY_IMAGE_DATA, out data))
            {
                return null;
            }
            // The image type may be missing, leaving ImageType null while the data is still
            // returned.
            identity.TryGetProperty(CONST_IDENTITY_IMAGE_TYPE, out type);
            return new UserProfileImageInfo { ImageData = (byte[])data, ImageType = type as string };
        }

        /// <summary>
        /// The team's field (the area path) with the areas the team owns.
        /// </summary>
        public Dictionary<string, List<string>> GetTeamField(string strTeamGuid)
        {
            var teamField = new Dictionary<string, List<string>>();
            Guid teamGuid;
            if (Guid.TryParse(strTeamGuid, out teamGuid))
            {
                // The single entry is keyed by the area path reference name and holds the team
                // settings' backlog iteration path; a non-guid id or an unknown team gives an
                // empty dictionary.
                TeamConfiguration configuration = mTeamProjectCollection.GetService<TeamSettingsConfigurationService>().GetTeamConfigurations(new[] { teamGuid }).FirstOrDefault();
                if (configuration != null)
                {
                    teamField.Add(CoreFieldReferenceNames.AreaPath, new List<string> { configuration.TeamSettings.BacklogIterationPath });
                }
            }
            return teamField;
        }

        public bool CheckIsDefaultTeam(string strTeamGuid)
        {
            Guid teamGuid;
            if (!Guid.TryParse(strTeamGuid, out teamGuid))
            {
                return false;
            }
            // Unknown teams count as not default, as do ids that are not guids.
            TeamConfiguration configuration = mTeamProjectCollection.GetService<TeamSettingsConfigurationService>().GetTeamConfigurations(new[] { teamGuid }).FirstOrDefault();
            return configuration != null && configuration.IsDefaultTeam;
        }

        /// <summary>
        /// The on-premise client signs in with credentials; a token is only kept for the REST clients.
        /// </summary>
        public void SetVsoTfsClientToken(string baseUri, string userEmail, string oAuthAccessToken)
        {
            // Only the token is stored; the REST clients use it at once, and the next Connect
            // signs in with OAuth.
            mOAuthAccessToken = oAuthAccessToken;
        }

        public TfsTeamCollection GetTeams(Guid collectionGuid, string projectUri)
        {
            OperationResult result = GetTfsUtility().GetTeams(mServerUri, CollectionName, collectionGuid, projectUri, mActiveCredentials, null, mOAuthAccessToken);
            // A failed call, or a Tag of another type, gives an empty collection.
            return result.Tag as TfsTeamCollection ?? new TfsTeamCollection();
        }

        /// <summary>
        /// On-premise servers have no stakeholder licences.
        /// </summary>
        public bool IsTfsUserStakeholder(ICredentials activeCredentials, string serverUri, string oAuthAccessToken = null)
        {
            return false;
        }

        /// <summary>
        /// The allowed values of a field in each work item type of the collection's projects.
        /// </summary>
        public List<WorkItemFieldsInfo> GetAllProjectWiTypesFieldInfoByRefName(string filedRefName)
        {
            var infos = new List<WorkItemFieldsInfo>();
            // Empty input returns an empty list without touching the server.
            if (string.IsNullOrEmpty(filedRefName))
            {
                return infos;
            }
            WorkItemStore store = mTeamProjectCollection.GetService<WorkItemStore>();
            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Project project in store.Projects)
            {
                foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemType type in project.WorkItemTypes)
                {
                    if (!type.FieldDefinitions.Contains(filedRefName))
                    {
                        continue;
                    }
                    List<string> allowed = type.FieldDefinitions[filedRefName].AllowedValues.ToList();
                    // Types are merged by name across every project of the collection.
                    WorkItemFieldsInfo info = infos.Find(i => i.Type == type.Name);
                    if (info == null)
                    {
                        infos.Add(new WorkItemFieldsInfo { Type = type.Name, AllowedValues = allowed });
                    }
                    else
                    {
                        // For example, Bug allowing {New, Active} in one project and {Active,
                        // Closed} in another ends as {New, Active, Closed}.
                        info.AllowedValues = info.AllowedValues.Union(allowed).ToList();
                    }
                }
            }
            return infos;
        }

        /// <summary>
        /// The path of the team's current iteration (the team settings' current iteration); teamId is tried first,
        /// then mTeamName, each only when it is a team id. Null when neither is one or the team has none.
        /// </summary>
        public string GetCurrentIterationPath(string teamId = null)
        {
            Guid teamGuid;
            // For example, a teamId "abc" with a team guid in mTeamName uses mTeamName's team; a
            // null teamId fails TryParse and falls through the same way.
            if (!Guid.TryParse(teamId, out teamGuid) && !Guid.TryParse(mTeamName, out teamGuid))
            {
                return null;
            }
            TeamConfiguration configuration = mTeamProjectCollection.GetService<TeamSettingsConfigurationService>().GetTeamConfigurations(new[] { teamGuid }).FirstOrDefault();
            // Null when the team has no configuration.
            return configuration?.TeamSettings.CurrentIterationPath;
        }

        public void Dispose()
        {
            // Same teardown as a disconnect; the object can be connected again afterwards.
            DisconnectCore();
        }

        #endregion

        #region REST clients

        /// <summary>
        /// Credentials for the REST clients: the OAuth token when one was given, else the active credentials.
        /// </summary>
        internal VssCredentials GetVssCredentials()
        {
            if (!string.IsNullOrEmpty(mOAuthAccessToken))
            {
                // A stored token always wins over the active credentials.
                return new VssCredentials(new VssOAuthAccessTokenCredential(mOAuthAccessToken));
            }
            // A NetworkCredential is used directly; other credential types are asked for a Basic
            // credential for the server URI.
            NetworkCredential credential = mActiveCredentials as NetworkCredential ?? mActiveCredentials?.GetCredential(mServerUri, "Basic");
            // With no usable credential, a default VssCredentials object is used.
            return credential == null ? new VssCredentials() : RapidSc.RapidScUtility.GetVssCredentials(credential);
        }

        /// <summary>
        /// Each read builds a new client, so two reads give two separate clients.
        /// </summary>
        internal WorkItemTrackingHttpClient WorkItemTrackingWebApiClient => new WorkItemTrackingHttpClient(mServerUri, GetVssCredentials());

        internal WorkItemTrackingProcessHttpClient WorkItemTrackingProcessClient => new WorkItemTrackingProcessHttpClient(mServerUri, GetVssCredentials());

        internal TestManagementHttpClient TestManagementWebApiClient => new TestManagementHttpClient(mServerUri, GetVssCredentials());

        /// <summary>
        /// The same new-client-per-read behaviour, typed as the base client.
        /// </summary>
        internal TestHttpClientBase TestManagementWebApiClientBase => TestManagementWebApiClient;

        internal TestPlanHttpClient TestManagementWebApiPlanClient => new TestPlanHttpClient(mServerUri, GetVssCredentials());

        internal ProjectHttpClient ProjectClient => new ProjectHttpClient(mServerUri, GetVssCredentials());

        #endregion
    }
}
