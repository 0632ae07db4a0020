/*
 * Wraps a TFS client library behind IServer. A Server is built with a mode flag, bound to
 * validated settings by Initialize, and then answers queries for project collections, projects,
 * teams, process templates, work item and link types, and permission checks. Each query asks
 * TFSFactory for a fresh client of the VSO type or the default type and calls its ITfsUtility. The
 * Core methods and most other queries pass the stored OAuth access token when the credential items
 * hold its key, and otherwise a credentials object from GetCredentialsObject. Utility results come
 * back in an OperationResult whose Tag is type-checked before use, and many failures become empty
 * results instead of exceptions. Initialize stores the settings and clears them again when
 * validation reports Failed; the Core methods and GetTeamCollection return empty results while
 * settings are null, but other public methods read them without a check and need a successful
 * Initialize first.
 */
using Torrarix.TfsClients.Api;
using Integration.TFS.Common;
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.Net;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    class Server : IServer
    {
        /// <summary>
        /// Null until Initialize stores settings, and null again after a validation that reports
        /// Failed; every query reads the server URI and credential items from here.
        /// </summary>
        private ServerSettings mServerSettings = null;
        /// <summary>
        /// Chooses the client type in the constructor, the Core methods, GetTeamCollection, the
        /// ValidateCredential overloads, ValidateUserServer and GetTfsServerInstanceId; Initialize
        /// and the work item, link type, admin and project-compatibility queries read the
        /// configuration state instead.
        /// </summary>
        private bool mInVSOMode = false;
        /// <summary>
        /// Fresh per instance and never changed afterwards, so GUID tells one Server instance from
        /// another.
        /// </summary>
        Guid mGuid = Guid.Empty;
        /// <summary>
        /// The client built here is not stored; it exists only so the shared logger can be handed
        /// to its utility, and later methods each ask the factory for their own client.
        /// </summary>
        internal Server(bool inVSOMode)
        {
            this.mInVSOMode = inVSOMode;
            this.mGuid = Guid.NewGuid();
            ITFSClient objITFSClient = null;
            if (inVSOMode)
                objITFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);//VSO - setting for new PAT token feature.
            else
                objITFSClient = TFSFactory.GetTFSClient();

            if (PersistenceUtility.HasLogger)
            {
                // The logger is attached only when PersistenceUtility has one and the factory
                // returned a client; otherwise construction goes on without logging setup.
                if (objITFSClient != null)
                    objITFSClient.GetTfsUtility().SetLoggerInstance(PersistenceUtility.LoggerInstance);
            }
        }

        /// <summary>
        /// Checks run in a fixed order: the settings type, the server URI key, then the credential
        /// items, and only after those succeed are the settings stored and validated against the
        /// server. useWithOutCredentialsForTeams lets a caller skip the user name, password and
        /// domain requirement without changing any other check.
        /// </summary>
        internal OperationResult Initialize(IServerSettings serverSettings,bool useWithOutCredentialsForTeams=false)
        {
            // The cast to ServerSettings further down relies on this test; any other
            // IServerSettings implementation is rejected before it is stored.
            if (!(serverSettings is ServerSettings))
                return new OperationResult(OperationStatusTypes.Failed, "Server Settings: Not compatible with Team Foundation Server settings");
            // Only the key's presence is checked here, not its value.
            if (!serverSettings.Settings.ContainsKey("SetServerUri"))
                return new OperationResult(OperationStatusTypes.Failed, "Server Settings: Server URI missing");

            // Computed only when no credentials object is supplied, so with a supplied object it
            // stays false and the default client type is used below.
            bool IsVSOMode = false;
            if (serverSettings.ServerCredential.CredentialsObject == null)
            {
                IReadOnlyDictionary<string, object> parameters = serverSettings.ServerCredential.Items;
                IsVSOMode = CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso);
                // Under the Vso or Embed configuration state the credential items are not checked
                // at all.
                if (!IsVSOMode && !CommonUtility.HasConfigurationState(ConfigurationStateFields.Embed))
                {
                    // All three of CreUserName, CrePassword and CreUserDomain must be present; a
                    // single missing key fails unless useWithOutCredentialsForTeams is set.
                    if (!parameters.ContainsKey("CreUserName") || !parameters.ContainsKey("CrePassword") || !parameters.ContainsKey("CreUserDomain"))
                    {
                        if (!useWithOutCredentialsForTeams)
                            return new OperationResult(OperationStatusTypes.Failed, "Server Credentials: UserName, Password or Domain missing");
                    }
                }
            }

            // Stored before validation because GetServerUri and GetCredentialsObject read the
            // field, not the parameter.
            this.mServerSettings = (ServerSettings)serverSettings;

            OperationResult result = null;
            Uri serverUri = GetServerUri();
            ITFSClient objTFSClient = null;

            if (IsVSOMode)
                objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);
            else
                objTFSClient = TFSFactory.GetTFSClient();

            ITfsUtility objTFSUtil = objTFSClient.GetTfsUtility();
            // With the OAuth token key present, the token path is taken even if a credentials
            // object was also supplied.
            if (this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN))
            {
                // The server is contacted with the token only under the Embed or Tfs configuration
                // state; in any other state the token is accepted as Success without a call.
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Embed)||CommonUtility.HasConfigurationState(ConfigurationStateFields.Tfs))
                {
                    result = PersistenceUtility.GetOperationResult(objTFSUtil.ValidateCredentials(serverUri, null, this.ServerSettings.ServerCredential.Items[TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN].ToString()));
                }
                else
                    result = new OperationResult(OperationStatusTypes.Success);
            }
            else
            {
                // Either the supplied credentials object or a NetworkCredential assembled from the
                // credential items.
                ICredentials credentials = this.GetCredentialsObject();
                result = PersistenceUtility.GetOperationResult(objTFSUtil.ValidateCredentials(serverUri, credentials, null));
            }

            // Only a Failed status clears the settings; any other status, including other
            // non-success ones, leaves them stored for later queries.
            if (result.OperationStatus == OperationStatusTypes.Failed)
                this.mServerSettings = null;

            return result;
        }

        /// <summary>
        /// Returns one ProjectFolder per project collection the server reports, in the order
        /// reported. Each folder receives the server URI and the same authentication used for the
        /// listing: the token path gives it null credentials and the token, and the credentials
        /// path gives it the credentials object and an empty token.
        /// </summary>
        private IProjectFolderCollection GetProjectFoldersCore()
        {
            IProjectFolderCollection projectFolderCollection = null;

            // Without settings there is nothing to query, so an empty collection is returned.
            if (this.mServerSettings == null)
                return new ProjectFolderCollection(new List<IProjectFolder>());

            Uri serverUri = new Uri(Convert.ToString(this.mServerSettings.Settings["SetServerUri"] ?? string.Empty));

            ICredentials credentials = null;
            // Starts as an empty string, not null, and stays so in the credentials path, so each
            // folder receives an empty token there.
            string oauthAccessToken = string.Empty;
            OperationResult clientResult = null;
            ITFSClient objTFSClient = null;

            if (this.mInVSOMode)
                objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);//VSO - setting for new PAT token feature.
            else
                objTFSClient = TFSFactory.GetTFSClient();

            ITfsUtility objTFSUtil = objTFSClient.GetTfsUtility();

            if (this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN))
            {
                oauthAccessToken = this.mServerSettings.ServerCredential.Items[TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN].ToString();

                clientResult = PersistenceUtility.GetOperationResult(objTFSUtil.GetProjectCollectionList(serverUri, null, oauthAccessToken));
            }
            else
            {
                credentials = this.GetCredentialsObject();
                clientResult = PersistenceUtility.GetOperationResult(objTFSUtil.GetProjectCollectionList(serverUri, credentials, null));
            }

            // A failed call and a result whose Tag is not an IProjectCollectionNode array both end
            // in an empty collection, so callers cannot tell an error from a server with no
            // collections.
            if (clientResult.OperationStatus == OperationStatusTypes.Success && clientResult.Tag is IProjectCollectionNode[])
            {
                IProjectCollectionNode[] projectCollectionnodes = (IProjectCollectionNode[])clientResult.Tag;
                List<IProjectFolder> projectFolderlist = new List<IProjectFolder>();
                for (int index = 0; index < projectCollectionnodes.Length; index++)
                {
                    // For example, three collection nodes produce three folders, each copying its
                    // node's name, description and collection GUID.
                    projectFolderlist.Add(new ProjectFolder(serverUri, projectCollectionnodes[index].Name, projectCollectionnodes[index].Description, projectCollectionnodes[index].CollectionGuid, credentials, oauthAccessToken));
                }

                projectFolderCollection = new ProjectFolderCollection(projectFolderlist);
            }
            else
            {
                projectFolderCollection = new ProjectFolderCollection(new List<IProjectFolder>());
            }

            return projectFolderCollection;
        }

        /// <summary>
        /// Precedence: a supplied credentials object always wins; without one, the presence of the
        /// OAuth token key yields null so that callers send the token alone; otherwise a
        /// NetworkCredential is built from the credential items.
        /// </summary>
        private ICredentials GetCredentialsObject()
        {
            ICredentials credentials = null;
            if (this.mServerSettings.ServerCredential.CredentialsObject == null)
            {
                if (this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN))
                    return null;

                // Missing user name, password or domain entries are treated as empty strings.
                string username = Convert.ToString(this.mServerSettings.ServerCredential.Items.ContainsKey("CreUserName") ? (this.mServerSettings.ServerCredential.Items["CreUserName"] ?? string.Empty) : string.Empty);
                string password = Convert.ToString(this.mServerSettings.ServerCredential.Items.ContainsKey("CrePassword") ? (this.mServerSettings.ServerCredential.Items["CrePassword"] ?? string.Empty) : string.Empty);
                string domain = Convert.ToString(this.mServerSettings.ServerCredential.Items.ContainsKey("CreUserDomain") ? (this.mServerSettings.ServerCredential.Items["CreUserDomain"] ?? string.Empty) : string.Empty);

                // For example, items with CreUserName "u" and no password or domain entries give
                // NetworkCredential("u", "", "").
                credentials = new NetworkCredential(username, password, domain);
            }
            else
            {
                // Returned as stored, even when the credential items also hold an OAuth token.
                credentials = this.mServerSettings.ServerCredential.CredentialsObject;
            }

            return credentials;
        }

        /// <summary>
        /// Reads mServerSettings without a null check, so every caller relies on Initialize having
        /// stored settings.
        /// </summary>
        private Uri GetServerUri()
        {
            return new Uri(Convert.ToString(this.mServerSettings.Settings["SetServerUri"] ?? string.Empty));
        }


        /// <summary>
        /// Appends a slash and the collection name to the configured URI; a base ending in "tfs"
        /// and the name "Coll" give a URI ending in "tfs/Coll".
        /// </summary>
        private Uri GetServerUriWithCollection(string collectionName)
        {
            return new Uri(Convert.ToString(this.mServerSettings.Settings["SetServerUri"] ?? string.Empty)+"/"+ collectionName);
        }

        /// <summary>
        /// A non-null networkCredential takes precedence over the stored token and stored
        /// credentials. The last argument passed to GetProjectList is false on the token path and
        /// true on both credential paths. Unlike the other Core methods, exceptions are logged at
        /// Fatal level and rethrown, and then the closing debug log line is skipped.
        /// </summary>
        private IProjectCollection GetProjectsCore(Guid folderCollectionGuid, string collectionName, bool isTfsEmbed, bool onlyGit, NetworkCredential networkCredential)
        {
            PersistenceUtility.Log(LogLevel.Debug, "Server.GetProjectsCore() :: Start");
            IProjectCollection projectCollection = null;
            try
            {
                // This early return also skips the closing debug log line.
                if (this.mServerSettings == null)
                    return new ProjectCollection(new List<IProject>());

                Uri serverUri = this.GetServerUri();

                OperationResult clientResult = null;
                ITFSClient objTFSClient = null;

                if (this.mInVSOMode)
                    objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);//VSO - setting for new PAT token feature.
                else
                    objTFSClient = TFSFactory.GetTFSClient();

                ITfsUtility objTFSUtil = objTFSClient.GetTfsUtility();

                if (networkCredential == null)
                {
                    if (this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN))
                    {
                        PersistenceUtility.Log(LogLevel.Debug, "this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN) :: Succeed");
                        string oauthAccessToken = this.mServerSettings.ServerCredential.Items[TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN].ToString();
                        clientResult = PersistenceUtility.GetOperationResult(objTFSUtil.GetProjectList(serverUri, collectionName, folderCollectionGuid, null, oauthAccessToken, onlyGit, false));
                    }
                    else
                    {
                        PersistenceUtility.Log(LogLevel.Debug, "this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN) :: Fail");
                        ICredentials credentials = this.GetCredentialsObject();
                        clientResult = PersistenceUtility.GetOperationResult(objTFSUtil.GetProjectList(serverUri, collectionName, folderCollectionGuid, credentials, null, onlyGit, true));
                    }
                }
                else
                {
                    // The stored token is ignored on this path even when the credential items
                    // contain one.
                    clientResult = PersistenceUtility.GetOperationResult(objTFSUtil.GetProjectList(serverUri, collectionName, folderCollectionGuid, networkCredential, null, onlyGit, true));
                }

                // Any failure, a null Tag or a Tag of another type gives an empty collection
                // instead of an error.
                if (clientResult != null && clientResult.Tag != null && clientResult.OperationStatus == OperationStatusTypes.Success && clientResult.Tag is ITFSProjectInfo[])
                {
                    ITFSProjectInfo[] projectInfo = (ITFSProjectInfo[])clientResult.Tag;
                    List<IProject> projectList = new List<IProject>();
                    if (projectInfo != null)
                    {
                        for (int index = 0; index < projectInfo.Length; index++)
                        {
                            // Every project is created with 0 as its first argument; the project
                            // URI string from the utility is parsed into a Uri here.
                            projectList.Add(new Project(0, projectInfo[index].Name, new Uri(projectInfo[index].Uri), projectInfo[index].ProcessTemplate, projectInfo[index].isGit,projectInfo[index].ProjectId));
                        }
                    }
                    projectCollection = new ProjectCollection(projectList);
                }
                else
                {
                    projectCollection = new ProjectCollection(new List<IProject>());
                }
            }
            catch(Exception ex)
            {
                PersistenceUtility.Log(LogLevel.Fatal, ex);
                // A bare throw keeps the original stack trace for the caller after logging.
                throw;
            }
            PersistenceUtility.Log(LogLevel.Debug, "Server.GetProjectsCore() :: End");
            return projectCollection;
        }

        /// <summary>
        /// Returns the template names the utility reports for the collection, or an empty array
        /// when settings are missing, the call fails or the Tag is not a string array.
        /// </summary>
        private string[] GetProcessTemplatesOfCollectionCore(Guid folderCollectionGuid)
        {
            string[] processTemplates = new string[] { };

            if (this.mServerSettings == null)
                return processTemplates;

            OperationResult clientResult = null;
            Uri serverUri = new Uri(Convert.ToString(this.mServerSettings.Settings["SetServerUri"] ?? string.Empty));
            ITFSClient objTFSClient = null;

            if (this.mInVSOMode)
                objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);//VSO - setting for new PAT token feature.
            else
                objTFSClient = TFSFactory.GetTFSClient();

            ITfsUtility objTFSUtil = objTFSClient.GetTfsUtility();
            if (this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN))
            {
                string oauthAccessToken = this.mServerSettings.ServerCredential.Items[TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN].ToString();

                clientResult = PersistenceUtility.GetOperationResult(objTFSUtil.GetProcessTemplatesOfCollection(serverUri, folderCollectionGuid, null, oauthAccessToken));
            }
            else
            {
                ICredentials credentials = this.GetCredentialsObject();
                clientResult = PersistenceUtility.GetOperationResult(objTFSUtil.GetProcessTemplatesOfCollection(serverUri, folderCollectionGuid, credentials, null));
            }

            if (clientResult.OperationStatus == OperationStatusTypes.Success && clientResult.Tag is String[])
                processTemplates = (String[])clientResult.Tag;

            return processTemplates;
        }

        /// <summary>
        /// Returns the project's process template name, or an empty string when settings are
        /// missing, the call fails or the Tag is not a string.
        /// </summary>
        private string GetProcessTemplateOfProjectCore(Guid folderCollectionGuid, string projectName)
        {
            string processTemplateOfProject = string.Empty;

            if (this.mServerSettings == null)
                return processTemplateOfProject;

            Uri serverUri = new Uri(Convert.ToString(this.mServerSettings.Settings["SetServerUri"] ?? string.Empty));

            OperationResult clientResult = null;
            ITFSClient objTFSClient = null;

            if (this.mInVSOMode)
                objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);//VSO - setting for new PAT token feature.
            else
                objTFSClient = TFSFactory.GetTFSClient();

            ITfsUtility objTFSUtil = objTFSClient.GetTfsUtility();
            if (this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN))
            {
                string oauthAccessToken = this.mServerSettings.ServerCredential.Items[TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN].ToString();

                clientResult = PersistenceUtility.GetOperationResult(objTFSUtil.GetProcessTemplateOfProject(serverUri, folderCollectionGuid, projectName, null, oauthAccessToken));
            }
            else
            {
                ICredentials credentials = this.GetCredentialsObject();
                clientResult = PersistenceUtility.GetOperationResult(objTFSUtil.GetProcessTemplateOfProject(serverUri, folderCollectionGuid, projectName, credentials, null));
            }

            if (clientResult.OperationStatus == OperationStatusTypes.Success && clientResult.Tag is string)
                processTemplateOfProject = (string)clientResult.Tag;

            return processTemplateOfProject;
        }

        public IProjectFolderCollection GetProjectFolders()
        {
            return this.GetProjectFoldersCore();
        }

        /// <summary>
        /// The isTfsEmbed flag is forwarded to GetProjectsCore with the other arguments; an
        /// explicit credential here overrides the stored authentication.
        /// </summary>
        public IProjectCollection GetProjects(Guid collectionGuid, string collectionName, bool isTfsEmbed, bool onlyGit, NetworkCredential credential)
        {
            return this.GetProjectsCore(collectionGuid, collectionName, isTfsEmbed, onlyGit, credential);
        }


        /// <summary>
        /// Returns an empty TfsTeamCollection instead of failing when settings are null or the
        /// utility call does not yield a TfsTeamCollection.
        /// </summary>
        public TfsTeamCollection GetTeamCollection(Guid collectionGuid, string collectionName, string projectUri, string projectName,bool useWithOutCredentialsForTeams=false)
        {
            PersistenceUtility.Log(LogLevel.Debug, "Server.GetTeamCollection :: Start");
            if (this.mServerSettings == null)
            {
                PersistenceUtility.Log(LogLevel.Debug, "Server setting is null");
                PersistenceUtility.Log(LogLevel.Debug, "Server.GetTeamCollection :: Start");
                return new TfsTeamCollection();
            }

            Uri serverUri = GetServerUri();
            OperationResult clientResult = null;
            TfsTeamCollection teamCollection = null;
            ITFSClient objTFSClient = null;
            if (this.mInVSOMode)
                objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);
            else
                objTFSClient = TFSFactory.GetTFSClient();

            ITfsUtility objTFSUtil = objTFSClient.GetTfsUtility();
            if (this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN))
            {
                // A null token value becomes an empty string here, unlike the other token reads,
                // which call ToString directly.
                string oauthAccessToken = Convert.ToString(this.mServerSettings.ServerCredential.Items[TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN] ?? string.Empty);
                // Only the token path passes projectName; the credentials path passes null in its
                // place.
                clientResult = PersistenceUtility.GetOperationResult(objTFSUtil.GetTeams(serverUri, collectionName, collectionGuid, projectUri, null, projectName, oauthAccessToken));
            }
            else
            {
                ICredentials credentials = this.GetCredentialsObject();
                clientResult = PersistenceUtility.GetOperationResult(objTFSUtil.GetTeams(serverUri, collectionName, collectionGuid, projectUri, credentials, null, null));
            }

            if (clientResult.OperationStatus == OperationStatusTypes.Success && clientResult.Tag is TfsTeamCollection)
            {
                teamCollection = clientResult.Tag as TfsTeamCollection;
            }
            else
            {
                teamCollection = new TfsTeamCollection();
            }

            PersistenceUtility.Log(LogLevel.Debug, "Server.GetTeamCollection :: End");
            return teamCollection;
        }

        public string[] GetProcessTemplatesOfCollection(Guid collectionGuid)
        {
            return this.GetProcessTemplatesOfCollectionCore(collectionGuid);
        }

        public string GetProcessTemplateOfProject(Guid collectionGuid, string projectName)
        {
            return this.GetProcessTemplateOfProjectCore(collectionGuid, projectName);
        }

        /// <summary>
        /// Validates the given credentials against the stored server URI without changing the
        /// stored settings or credentials, so Initialize must have run first.
        /// </summary>
        public OperationResult ValidateCredential(ICredentials credentials)
        {
            Uri serverUri = this.GetServerUri();

            ITFSClient objTFSClient = null;
            if (this.mInVSOMode)
                objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);
            else
                objTFSClient = TFSFactory.GetTFSClient();

            return PersistenceUtility.GetOperationResult(objTFSClient.GetTfsUtility().ValidateCredentials(serverUri, credentials, null));
        }

        /// <summary>
        /// Returns the utility's boolean verdict directly, without wrapping it in an
        /// OperationResult.
        /// </summary>
        public bool ValidateUserServer(ICredentials credentials)
        {
            Uri serverUri = this.GetServerUri();

            ITFSClient objTFSClient = null;
            if (this.mInVSOMode)
                objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);
            else
                objTFSClient = TFSFactory.GetTFSClient();

            return objTFSClient.GetTfsUtility().ValidateUserServer(serverUri, credentials);
        }

        /// <summary>
        /// Token counterpart of the overload above: credentials are passed as null and the caller's
        /// token is used instead of the stored one.
        /// </summary>
        public OperationResult ValidateCredential(string oauthAccessToken)
        {
            Uri serverUri = this.GetServerUri();

            ITFSClient objTFSClient = null;
            if (this.mInVSOMode)
                objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);
            else
                objTFSClient = TFSFactory.GetTFSClient();

            return PersistenceUtility.GetOperationResult(objTFSClient.GetTfsUtility().ValidateCredentials(serverUri, null, oauthAccessToken));
        }

        /// <summary>
        /// Queries the serverUrl argument, not the stored URI, and passes only the credentials
        /// object; when the items hold a token and no credentials object exists, that object is
        /// null and no token is sent.
        /// </summary>
        public string GetTfsServerInstanceId(string serverUrl)
        {
            DebugLogger.LogDebug("Server.GetTfsServerInstanceId() :: START");
            ITFSClient objTFSClient = null;
            if (this.mInVSOMode)
                objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);
            else
                objTFSClient = TFSFactory.GetTFSClient();

            ITfsUtility objTFSUtil = objTFSClient.GetTfsUtility();
            ICredentials cred = this.GetCredentialsObject();
            DebugLogger.LogDebug("Server.GetTfsServerInstanceId() :: START");
            return objTFSUtil.GetTfsServerInstanceId(serverUrl, cred);
        }

        /// <summary>
        /// Null-safe counterpart of GetServerUri: returns null before Initialize instead of
        /// dereferencing null settings.
        /// </summary>
        public Uri ServerUri
        {
            get
            {
                if (this.mServerSettings == null)
                    return null;

                return new Uri(Convert.ToString(this.mServerSettings.Settings["SetServerUri"] ?? string.Empty));
            }
        }

        /// <summary>
        /// Always uses the default client type, whatever mInVSOMode holds. Any exception, including
        /// one from reading null settings, is logged and turns into false, so false means either
        /// "not a stakeholder" or "the check failed".
        /// </summary>
        public bool IsTfsUserStakeholder(string serverUrl)
        {
            DebugLogger.LogStart("Server", "IsTfsUserStakeholder");
            try
            {

                ITFSClient objTFSClient = TFSFactory.GetTFSClient();
                if (objTFSClient != null)
                {
                    ICredentials cred = this.GetCredentialsObject();
                    // Here the flag only records whether the credential items contain the token
                    // key; the stored token is then sent along with the credentials object.
                    bool isVSOMode = this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN);
                    string oauthAccessToken = string.Empty;
                    if (isVSOMode)
                        oauthAccessToken = Convert.ToString(this.mServerSettings.ServerCredential.Items[TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN] ?? string.Empty);

                    var res = objTFSClient.IsTfsUserStakeholder(cred, serverUrl, oauthAccessToken);
                    DebugLogger.LogEnd("Server", "IsTfsUserStakeholder");
                    return res;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("Server", "IsTfsUserStakeholder");
            return false;
        }

        /// <summary>
        /// Exposes the stored settings as is: null before Initialize and after a validation that
        /// reported Failed.
        /// </summary>
        public IServerSettings ServerSettings
        {
            get
            {
                return this.mServerSettings;
            }
        }

        public Guid GUID
        {
            get { return this.mGuid; }
        }

        /// <summary>
        /// Only OAuth token updates are applied: a dictionary with the token key updates the cached
        /// server credential and returns Success, any other non-empty dictionary returns Denied,
        /// and an empty one returns Failed.
        /// </summary>
        public OperationResult UpdateServerCredentials(IDictionary<string, object> serverCredentials)
        {
            DebugLogger.LogDebug("Server.UpdateServerCredentials() :: Start");

            OperationResult result = null;
            if (serverCredentials.Count > 0)
            {
                if (serverCredentials.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN))
                {
                    DebugLogger.LogDebug("Found OAuth Access Token to update");
                    DebugLogger.LogDebug("Updated Server Setting Credentials cache.");
                    ((ServerCredential)this.mServerSettings.ServerCredential).UpdateOauthAccessToken(serverCredentials);
                    result = new OperationResult(OperationStatusTypes.Success, "TFS server updated with new OAuth access token.");
                }
                else
                {
                    result= new OperationResult(OperationStatusTypes.Denied, "TFS server currently only supports OAuth Access Token updates.");
                }

            }
            else
            {
                result= new OperationResult(OperationStatusTypes.Failed, "No Server Credentials found to update.");
            }
            DebugLogger.LogDebug("Server.UpdateServerCredentials() :: End");
            return result;
        }


        /// <summary>
        /// Sends a plain GET to the stored server URI, with no credentials set on the request, and
        /// reports accessibility. The result starts true and turns false only on a status other
        /// than OK or an exception whose inner exception carries one specific HResult.
        /// </summary>
        public bool CheckTfsServerAccessible()
        {
            DebugLogger.LogDebug("Server.CheckTfsServerAccessible() :: Start");
            Uri serverUri = GetServerUri();
            bool isAccessible = true;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(serverUri);
                request.Method = "GET";
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        isAccessible = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any other exception, including the ones GetResponse raises for error status
                // codes, leaves the result true; each exception is still logged at Fatal level.
                if (ex.InnerException != null && ex.InnerException.HResult == -2147467259)
                {
                    isAccessible = false;
                }

                PersistenceUtility.Log(LogLevel.Fatal, ex);
            }
            DebugLogger.LogDebug("Server.CheckTfsServerAccessible() :: End");
            return isAccessible;
        }

        /// <summary>
        /// Picks the client type from the Vso configuration state rather than mInVSOMode. The
        /// caller's token is forwarded only when the stored credential items contain the token key,
        /// and an empty string otherwise. A null result from the utility becomes an empty list.
        /// </summary>
        public List<string> GetCollectionLevelWorkItemTypes(string serverUrl, string oAuthToken)
        {
            ITFSClient objTFSClient = null;
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso))
            {
                objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);
            }
            else
            {
                objTFSClient = TFSFactory.GetTFSClient();
            }

            List<string> retVal = null;
            if (objTFSClient != null)
            {
                ICredentials cred = this.GetCredentialsObject();
                // For example, with the token key stored and "abc" passed in, "abc" is sent;
                // without the key, an empty string is sent whatever the caller passes.
                bool isVSOMode = this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN);
                string oauthAccessToken = string.Empty;
                if (isVSOMode)
                    oauthAccessToken = oAuthToken;
                retVal= objTFSClient.GetTfsUtility().GetCollectionLevelWorkItemTypes(serverUrl, cred, oauthAccessToken);
            }
            if (retVal == null)
                return new List<string>();

            return retVal;
        }

        /// <summary>
        /// Same client choice and token filtering as GetCollectionLevelWorkItemTypes, narrowed to
        /// the fields of one work item type; a null result becomes an empty list.
        /// </summary>
        public List<WorkItemFieldsInfo> GetWorkItemFieldsByWorkItemType(string wiType, string serverUrl, string oAuthToken)
        {

            ITFSClient objTFSClient = null;
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso))
            {
                objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);
            }
            else
            {
                objTFSClient = TFSFactory.GetTFSClient();
            }

            List<WorkItemFieldsInfo> retVal = null;
            if (objTFSClient != null)
            {
                ICredentials cred = this.GetCredentialsObject();
                bool isVSOMode = this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN);
                string oauthAccessToken = string.Empty;
                if (isVSOMode)
                    oauthAccessToken = oAuthToken;
                retVal= objTFSClient.GetTfsUtility().GetWorkItemFieldsByWorkItemType(wiType, serverUrl, cred, oauthAccessToken);
            }
            if (retVal == null)
                return new List<WorkItemFieldsInfo>();
            return retVal;
        }

        /// <summary>
        /// Returns a default ProjectInfo when the factory yields no client; otherwise the utility's
        /// result is returned unchanged, with no null replacement.
        /// </summary>
        public ProjectInfo GetSecondaryProjectInfo(string secProjectGuid, string serverUrl, string oAuthToken)
        {
            DebugLogger.LogStart("Server", "GetSecondaryProjectInfo");
            ITFSClient objTFSClient;
            ProjectInfo retVal = new ProjectInfo();
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso))
            {
                objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);
            }
            else
            {
                objTFSClient = TFSFactory.GetTFSClient();
            }
            if (objTFSClient != null)
            {
                ITfsUtility tfsUtility = objTFSClient.GetTfsUtility();
                ICredentials cred = this.GetCredentialsObject();
                bool isVSOMode = this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN);
                string oauthAccessToken = string.Empty;
                if (isVSOMode)
                    oauthAccessToken = oAuthToken;
                retVal = tfsUtility.GetSecondaryProjectInfo(secProjectGuid, serverUrl, cred, oauthAccessToken);
            }
            DebugLogger.LogEnd("Server", "GetSecondaryProjectInfo");
            return retVal;
        }

        /// <summary>
        /// Follows the same pattern as the work item type query for link types; a null result
        /// becomes an empty list.
        /// </summary>
        public List<string> GetCollectionLevelLinkTypes(string serverUrl, string oAuthToken)
        {

            ITFSClient objTFSClient = null;
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso))
            {
                objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);
            }
            else
            {
                objTFSClient = TFSFactory.GetTFSClient();
            }

            List<string> retVal = null;
            if (objTFSClient != null)
            {
                ITfsUtility tfsUtility = objTFSClient.GetTfsUtility();
                ICredentials cred = this.GetCredentialsObject();
                bool isVSOMode = this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN);
                string oauthAccessToken = string.Empty;
                if (isVSOMode)
                    oauthAccessToken = oAuthToken;
                retVal= tfsUtility.GetCollectionLevelLinkTypes(serverUrl, cred, oauthAccessToken);
            }
            if (retVal == null)
                return new List<string>();
            
            return retVal;
        }

        /// <summary>
        /// Checks membership in the collection administrators group first; only when checkProject
        /// is set and that check is false does it fall back to a project-level admin check.
        /// </summary>
        public bool IsCollectionAdminUser(string serverUrl, string currentUserName, string oAuthAccessToken, bool checkProject = false, string projectId = null)
        {
            DebugLogger.LogStart("Server", "IsCollectionAdminUser");
            ITFSClient objTFSClient = null;
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso))
            {
                objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);
            }
            else
            {
                objTFSClient = TFSFactory.GetTFSClient();
            }
            bool retVal = false;
            if (objTFSClient != null)
            {
                ICredentials cred = this.GetCredentialsObject();
                bool isVSOMode = this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN);
                string oauthAccessToken = string.Empty;
                if (isVSOMode)
                    oauthAccessToken = oAuthAccessToken;

                // The group is looked up by this fixed display name.
                string adminGroupName = "Project Collection Administrators";

                retVal = objTFSClient.IsCollectionAdminUser(currentUserName, serverUrl, adminGroupName, cred, oauthAccessToken);
                DebugLogger.LogDebug("IsCollectionAdminUser : " + retVal.ToString() + " UserName : " + currentUserName);
                if (checkProject && !retVal)
                {
                    DebugLogger.LogDebug("Checking Project Admin User");
                    // This check receives the caller's token as given, unfiltered by the stored
                    // token key, and no credentials object.
                    retVal = objTFSClient.IsProjectAdminUser(currentUserName, serverUrl,projectId, oAuthAccessToken);
                }
            }
            DebugLogger.LogEnd("Server", "IsCollectionAdminUser");
            return retVal;
        }

        /// <summary>
        /// Returns projects the utility reports as compatible with the named project's work item
        /// types. The result is an empty collection when the call fails, and null when the factory
        /// yields no client.
        /// </summary>
        public IProjectCollection GetCompatibleProjectsByWorkItemTypes(string serverUrl, string oAuthToken,string projectName)
        {
            DebugLogger.LogStart("Server", "GetCompatibleProjectsByWorkItemTypes");
            IProjectCollection retProj = null;
            ITFSClient objTFSClient = null;
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso))
            {
                objTFSClient = TFSFactory.GetTFSClient(TFSClientType.TFSVSO);
            }
            else
            {
                objTFSClient = TFSFactory.GetTFSClient();
            }
            OperationResult result = null;
            if (objTFSClient != null)
            {
                ITfsUtility tfsUtility = objTFSClient.GetTfsUtility();
                ICredentials cred = this.GetCredentialsObject();
                bool isVSOMode = this.mServerSettings.ServerCredential.Items.ContainsKey(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN);
                string oauthAccessToken = string.Empty;
                if (isVSOMode)
                    oauthAccessToken = oAuthToken;
                // The utility's OperationResult is used directly here, not passed through
                // PersistenceUtility.GetOperationResult as in the Core methods.
                result = tfsUtility.GetCompatibleProjectsByWorkItemTypes(serverUrl, cred, projectName, oauthAccessToken);
                if (result != null && result.Tag != null && result.OperationStatus == OperationStatusTypes.Success && result.Tag is ITFSProjectInfo[])
                {
                    ITFSProjectInfo[] projectInfo = result.Tag as ITFSProjectInfo[];
                    List<IProject> projectList = new List<IProject>();
                    if (projectInfo != null)
                    {
                        for (int index = 0; index < projectInfo.Length; index++)
                        {
                            // Projects are built as in GetProjectsCore, with 0 as the first
                            // argument and the URI string parsed into a Uri.
                            projectList.Add(new Project(0, projectInfo[index].Name, new Uri(projectInfo[index].Uri), projectInfo[index].ProcessTemplate, projectInfo[index].isGit,projectInfo[index].ProjectId));
                        }
                    }
                    retProj = new ProjectCollection(projectList);
                }
                else
                {
                    retProj = new ProjectCollection(new List<IProject>());
                }
            }
            DebugLogger.LogEnd("Server", "GetCompatibleProjectsByWorkItemTypes");
            return retProj;
        }

    }
}
