/*
 * Wraps one TFS or Azure DevOps project connection behind IPersistenceServer. Initialize must run
 * first. It casts the settings, connects the client, reads the logged-in user and the connected
 * team's team field, and builds the server elements. It then creates the Mongo-backed stores and
 * has each source-control store prepare its folders, and the other members read the client, its
 * project and these fields. Types and fields are asked of the project on each call; only the
 * per-type states are cached, in mStates. Content moves between two projects by pairing the stores
 * of BlobStores by position, and Dispose releases the secondary connection and disconnects the
 * client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Variant_Management;
using torneTo.Web.Persistence.Implementation.Mongo;
using torneTo.Web.Persistence.Interfaces;
using torneTo.Web.Persistence.Interfaces.Copilot4Devops;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// One project's connection: the TFS client that PersistenceUtility connects through TFSFactory,
    /// the server elements over its project, and the Mongo-backed stores of the project and team.
    /// </summary>
    internal sealed partial class PersistenceServer : IPersistenceServer
    {
        /// <summary>
        /// Reference name of the state field, used to look up each type's allowed states.
        /// </summary>
        private const string CONST_STATE_FIELD = "System.State";
        /// <summary>
        /// Made once per instance, so GUID tells apart connections to the same project.
        /// </summary>
        private readonly Guid mGuid = Guid.NewGuid();
        private PersistenceServerSettings mServerSettings;
        private ITFSClient mTfsClient;
        private ServerElementCollection mServerElements;
        private TfsUserInfo mLoggedInUser;
        /// <summary>
        /// The connected team's team field: reference name mapped to its values, read once in
        /// Initialize.
        /// </summary>
        private Dictionary<string, List<string>> mTeamField;
        /// <summary>
        /// Cache for GetServerElementStates; it stays null until the first call without
        /// getAllProjectWiTypeAndStates.
        /// </summary>
        private ServerElementStatesCollection mStates;
        private string mWorkingFolder;
        /// <summary>
        /// Set only by CopyContentsToSecondaryPersistence, and disposed with this instance.
        /// </summary>
        private PersistenceServer mSecondaryPersistence;

        /// <summary>
        /// Connects the TFS client and makes the stores. isConfigStateSet (Git loose source) is read
        /// again by GetTfsClient, which picks the Git client for it.
        /// </summary>
        internal OperationResult Initialize(IPersistenceServerSettings serverSettings, string workingfolder, bool isConfigStateSet, string accessTokenKey, bool enableLoadBalancer, bool useCredentialsForChangeServer)
        {
            // Only PersistenceServerSettings carries the settings dictionary and the credential
            // type the later steps read, so other settings types fail at once.
            mServerSettings = serverSettings as PersistenceServerSettings;
            if (mServerSettings == null)
                return new OperationResult(OperationStatusTypes.Failed, "Persistence Server Settings: Not compatible with Team Foundation Server settings");
            mWorkingFolder = workingfolder;
            // On success the result's Tag carries the connected client, taken on the next line.
            OperationResult result = PersistenceUtility.GetTfsClient(mServerSettings, accessTokenKey, CommonUtility.HasConfigurationState(ConfigurationStateFields.Vso), enableLoadBalancer, useCredentialsForChangeServer);
            if (result.OperationStatus != OperationStatusTypes.Success)
                return result;
            mTfsClient = (ITFSClient)result.Tag;

            ILoggedInUserInfo user = mTfsClient.User;
            // Without a user the instance gets an empty TfsUserInfo, whose IsLoggedInUser stays
            // false.
            mLoggedInUser = user == null ? new TfsUserInfo() : new TfsUserInfo { Id = user.TeamFoundationId.ToString(), AccountName = user.AccountName, DisplayName = user.DisplayName, EmailAddress = user.EmailAddress, DomainName = user.DomainName, IsLoggedInUser = true };
            string teamGuid = Setting(TFSConstants.PARAM_CONNECTED_TEAM_GUID);
            // Read before the server elements are built, because they take the team field map.
            mTeamField = mTfsClient.GetTeamField(teamGuid);
            string collectionId = Setting(TFSConstants.PARAM_CONNECTED_COLLECTION_ID);
            mServerElements = new ServerElementCollection(mTfsClient.Project, mTeamField, mLoggedInUser, collectionId);

            Guid projectId;
            // A project id that is not a GUID leaves projectId as Guid.Empty rather than throwing.
            Guid.TryParse(mTfsClient.Project.Id, out projectId);
            string projectName = Setting(TFSConstants.PARAM_SERVER_SETTINGS_PROJECT_NAME), projectUri = Setting(TFSConstants.PARAM_SERVER_SETTINGS_PROJECT_URI);
            string rootDir = Setting(TFSConstants.PARAM_SOURCE_CONTROL_ROOT_FOLDER), teamName = Setting(TFSConstants.PARAM_CONNECTED_TEAM_FOLDER);
            string appFolder = Setting(TFSConstants.PARAM_APPLICATION_FOLDER), collectionName = Setting(TFSConstants.PARAM_CONNECTED_COLLECTION_NAME);

            // Eleven stores share the same parameters; BlobStores lists them in this order, and
            // CopyContents pairs two servers' stores by that position, so a new store must go into
            // both places at the same index.
            Persistence = new DiagramMongoSourceControl(mLoggedInUser, projectId, projectName, projectUri, rootDir, teamName, appFolder, collectionName, collectionId, null);
            BaselinePersistance = new BaselineMongoSourceControl(mLoggedInUser, projectId, projectName, projectUri, rootDir, teamName, appFolder, collectionName, collectionId, null);
            UsecasePersistence = new UsecaseMongoSourceControl(mLoggedInUser, projectId, projectName, projectUri, rootDir, teamName, appFolder, collectionName, collectionId, null);
            TraceabilityPersistance = new TraceabilityMongoSourceControl(mLoggedInUser, projectId, projectName, projectUri, rootDir, teamName, appFolder, collectionName, collectionId, null);
            ModelPersistance = new ModelMongoSourceControl(mLoggedInUser, projectId, projectName, projectUri, rootDir, teamName, appFolder, collectionName, collectionId, null);
            QWizardPersistance = new QWizardMongoSourceControl(mLoggedInUser, projectId, projectName, projectUri, rootDir, teamName, appFolder, collectionName, collectionId, null);
            ReportingPersistance = new ReportingMongoSourceControl(mLoggedInUser, projectId, projectName, projectUri, rootDir, teamName, appFolder, collectionName, collectionId, null);
            SmartNotePersistance = new SmartNoteMongoSourceControl(mLoggedInUser, projectId, projectName, projectUri, rootDir, teamName, appFolder, collectionName, collectionId, null);
            SmartDocsPersistance = new SmartDocsMongoSourceControl(mLoggedInUser, projectId, projectName, projectUri, rootDir, teamName, appFolder, collectionName, collectionId, null);
            AliceBotPersistence = new AliceBotMongoSourceControl(mLoggedInUser, projectId, projectName, projectUri, rootDir, teamName, appFolder, collectionName, collectionId, null);
            VersionManagementPersistence = new VersionManagementMongoSourceControl(mLoggedInUser, projectId, projectName, projectUri, rootDir, teamName, appFolder, collectionName, collectionId, null);
            // Sets RevVersionPackagePersistance; it is not in BlobStores, so it is not copied
            // between projects, but the loop below prepares it.
            CreateRevisionLinkPersistences(projectId, projectName, projectUri, rootDir, teamName, teamGuid, appFolder, collectionName, collectionId);

            ReviewPersistence = new ReviewPersistence(projectId, appFolder, mLoggedInUser);
            VariantManagementPersistence = new VariantManagementPersistence(projectId, null, appFolder, mLoggedInUser, teamName, rootDir, collectionId);
            RightManagementPersistence = new RightManagementPersistence(Setting(TFSConstants.PARAM_SERVER_SETTINGS_SERVER_URI), collectionId);
            UsersManagementPersistence = new UsersPersistence();
            Copilot4Devops = new CopilotPersistence();
            // Null when the client has no working project.
            ProcessTemplate = mTfsClient.WorkingProject?.ProcessTemplate;

            // Callers use ActiveRootDirectory straight away, so every store finds or creates its
            // project, team and working folders now.
            foreach (ISourceControl store in BlobStores.Concat(new[] { RevVersionPackagePersistance }).OfType<ISourceControl>())
            {
                // The first store that fails ends Initialize with its result; the stores made so
                // far stay assigned.
                OperationResult storeResult = store.GetSourceControlItems(accessTokenKey);
                if (storeResult.OperationStatus != OperationStatusTypes.Success)
                    return storeResult;
            }
            // The success result hands the connected client on in Tag.
            return new OperationResult(OperationStatusTypes.Success, result.Tag);
        }

        /// <summary>
        /// Makes the model store of the revision version packages (PersistenceServer.RevisionLink.cs).
        /// </summary>
        partial void CreateRevisionLinkPersistences(Guid projectId, string projectName, string projectUri, string rootDir, string teamName, string teamGuid, string appFolder, string collectionName, string collectionId);

        private string Setting(string key)
        {
            object value;
            // A missing key or a null value gives an empty string, so callers never get null; any
            // other value is turned into text with ToString.
            return mServerSettings.Settings.TryGetValue(key, out value) && value != null ? value.ToString() : string.Empty;
        }

        /// <summary>
        /// Every project query below goes through the client's current project, so it needs
        /// Initialize to have connected it.
        /// </summary>
        private IWIProject Project { get { return mTfsClient.Project; } }

        public IPersistenceServerSettings ServerSettings { get { return mServerSettings; } }
        public IServerElementCollection ServerElements { get { return mServerElements; } }
        public Guid GUID { get { return mGuid; } }
        public IBlobPersistence Persistence { get; private set; }
        public IBlobPersistence BaselinePersistance { get; private set; }
        public IBlobPersistence UsecasePersistence { get; private set; }
        public IBlobPersistence TraceabilityPersistance { get; private set; }
        public IBlobPersistence ModelPersistance { get; private set; }
        public IBlobPersistence QWizardPersistance { get; private set; }
        public IBlobPersistence ReportingPersistance { get; private set; }
        public IBlobPersistence SmartNotePersistance { get; private set; }
        public IBlobPersistence SmartDocsPersistance { get; private set; }
        public IBlobPersistence AliceBotPersistence { get; private set; }
        public IBlobPersistence VersionManagementPersistence { get; private set; }
        public IBlobPersistence RevVersionPackagePersistance { get; private set; }
        public IReviewPersistence ReviewPersistence { get; private set; }
        public IVariantManagementPersistence VariantManagementPersistence { get; private set; }
        public IRightManagementPersistence RightManagementPersistence { get; private set; }
        public IUsersManagementPersistence UsersManagementPersistence { get; private set; }
        public ICopilot4Devops Copilot4Devops { get; private set; }
        public string ProcessTemplate { get; private set; }
        public Uri PortalUri { get { return mTfsClient.PortalUri; } }
        public ProjectConnectionInfo ProjectConnectionInfo { get { return mTfsClient.ProjectConnectionInfo; } }
        public string DisplayName { get { return mLoggedInUser.DisplayName; } }
        public TfsUserInfo TfsLoggedInUserInfo { get { return mLoggedInUser; } }
        public Dictionary<string, List<string>> TeamFieldInfo { get { return mTeamField; } }
        /// <summary>
        /// True only when the project has a work item type named exactly Feedback Request.
        /// </summary>
        public bool FeedbackAvailable { get { return Project.WorkItemTypes.Contains("Feedback Request"); } }

        public ICollection<string> GetWorkitemTypes(string accessTokenKey, bool withHiddenWorkItemTypes = false, bool isGetWorkItemTypesForShowLoginDialog = false)
        {
            // The login dialog reads its own list of types from the project.
            ICollection<string> types = isGetWorkItemTypesForShowLoginDialog ? Project.WorkItemTypesForShowLoginDialog : Project.WorkItemTypes;
            // Union drops types that are both visible and hidden; without hidden types the
            // project's own collection is returned.
            return withHiddenWorkItemTypes ? types.Union(Project.HiddenWorkItemTypes).ToList() : types;
        }

        public ICollection<string> GetHiddenWorkitemTypes(string accessTokenKey) { return Project.HiddenWorkItemTypes; }

        /// <summary>
        /// The fields of every work item type of the project, by type name and field reference name.
        /// </summary>
        public Dictionary<string, Dictionary<string, WorkItemFieldsInfo>> GetWorkitemFieldWithItemAndFieldWise(string tokenKey)
        {
            // Built fresh on each call, so the field info objects are new each time and flags set
            // on them later do not carry over.
            var result = new Dictionary<string, Dictionary<string, WorkItemFieldsInfo>>();
            foreach (string type in Project.WorkItemTypes)
            {
                IFieldDefinitionCollection definitions = Project.GetWorkItemDefinition(type).FieldDefinitions;
                var fields = new Dictionary<string, WorkItemFieldsInfo>();
                for (int i = 0; i < definitions.Count; i++)
                {
                    IFieldDefinition definition = definitions[i];
                    // A second definition with the same reference name in one type overwrites the
                    // first.
                    fields[definition.ReferenceName] = new WorkItemFieldsInfo { Type = definition.FieldType.ToString(), Name = definition.Name, ReferenceName = definition.ReferenceName, Label = definition.Label, IsVisibleOnUI = definition.IsVisibleOnUI, AllowedValues = definition.AllowedValues };
                }
                result[type] = fields;
            }
            return result;
        }

        public List<WorkItemFieldsInfo> GetWorkitemFields(string tokenKey)
        {
            // Flattens all types' fields and keeps one per reference name, the first one met, so a
            // field shared by Bug and Task appears once.
            return GetWorkitemFieldWithItemAndFieldWise(tokenKey).Values.SelectMany(fields => fields.Values).GroupBy(field => field.ReferenceName).Select(group => group.First()).ToList();
        }

        /// <summary>
        /// JSON of the fields by work item type; with getMultiValueControlBindingInfo the fields bound
        /// to a multi-value control are flagged.
        /// </summary>
        public string GetWorkitemFieldsWithWorkItemType(string tokenKey, bool getMultiValueControlBindingInfo = false)
        {
            // Turns each type's field map into a plain list, so the JSON holds an array of fields
            // for each type name.
            var fieldsByType = GetWorkitemFieldWithItemAndFieldWise(tokenKey).ToDictionary(pair => pair.Key, pair => pair.Value.Values.ToList());
            if (getMultiValueControlBindingInfo)
            {
                // Read once and used for every type's binding lookup.
                Guid processTemplateGuid = Project.GetCurrentProcessTemplateGuid();
                foreach (var pair in fieldsByType)
                {
                    // A null answer counts as no bound fields, so every flag of that type becomes
                    // false.
                    List<string> bound = Project.GetMultiValueControlBindedFieldsName(pair.Key, processTemplateGuid) ?? new List<string>();
                    // A field counts as bound when the list holds its reference name or its
                    // display name.
                    pair.Value.ForEach(field => field.isBindedWithMultiValueControl = bound.Contains(field.ReferenceName) || bound.Contains(field.Name));
                }
            }
            return JsonConvert.SerializeObject(fieldsByType);
        }

        /// <summary>
        /// The states of each work item type, kept until forceToRefresh; getAllProjectWiTypeAndStates
        /// takes the types of every project of the collection.
        /// </summary>
        public ServerElementStatesCollection GetServerElementStates(string tokenKey, bool forceToRefresh, bool getAllProjectWiTypeAndStates = false)
        {
            // This path reads every project of the collection, and it neither reads nor fills the
            // mStates cache.
            if (getAllProjectWiTypeAndStates)
            {
                var all = new ServerElementStatesCollection();
                all.AddRange(mTfsClient.GetAllProjectWiTypesFieldInfoByRefName(CONST_STATE_FIELD).Select(info => new ServerElementStates { Type = info.Type, States = info.AllowedValues.ToList() }));
                return all;
            }
            // Rebuilt on the first call or when forced; otherwise the earlier list is returned as
            // it is.
            if (mStates == null || forceToRefresh)
            {
                var states = new ServerElementStatesCollection();
                foreach (string type in Project.WorkItemTypes)
                {
                    IFieldDefinitionCollection definitions = Project.GetWorkItemDefinition(type).FieldDefinitions;
                    // A type without a state field gets an empty list, not a missing entry.
                    ICollection<string> allowed = definitions.Contains(CONST_STATE_FIELD) ? definitions[CONST_STATE_FIELD].AllowedValues : null;
                    states.Add(new ServerElementStates { Type = type, States = allowed == null ? new List<string>() : allowed.ToList() });
                }
                // The new list replaces the cache whole, after all types are read.
                mStates = states;
            }
            return mStates;
        }

        public List<LinkTypeInfo> GetLinkTypes(string accessTokenKey) { return Project.WorkItemLinkTypes; }
        public string GetConnectedProjectName(string accessTokenKey) { return Project.Name; }
        public string ConnectedProjectId(string accessTokenKey) { return Project.Id; }
        public string GetConnectedProjectUri(string accessTokenKey) { return Project.ProjectUri?.ToString(); }
        public bool isFlatQuery(Guid id) { return Project.isFlatQuery(id); }
        /// <summary>
        /// Copies the project's query folders into a new collection on each call.
        /// </summary>
        public IWIQueryFolderCollection GetQueries(string accessTokenKey) { return new WIQueryFolderCollection(Project.GetQueryFolders().ToList()); }
        public OperationResult DownloadFileFromTfsServer(Uri fileUri, string downloadPath) { return mTfsClient.DownloadFile(fileUri, downloadPath); }
        public OperationResult UploadFileToTfsServer(Stream fileStream, string filename) { return mTfsClient.UploadFileToTfsServer(fileStream, filename); }
        public OperationResult UploadFileToTfsServer(Stream fileStream, string filename, bool withCredentials) { return mTfsClient.UploadFileToTfsServer(fileStream, filename, withCredentials); }
        /// <summary>The attachment as a downloaded file (004's IDownloadedFile), from the stream or file the client hands on.</summary>
        public OperationResult DownloadFileFromTfsServerAsStream(Uri fileUri)
        {
            OperationResult result = mTfsClient.DownloadFileAsStream(fileUri);
            var file = result.Tag as Torrarix.TfsClients.Api.IDownloadedFile;
            var stream = file != null ? file.FileData : result.Tag as Stream;
            // The stream comes from a downloaded file or a bare stream; with neither, the result
            // is returned unchanged. The name is the file's own, else the FileName parameter of
            // the URI, else the last path segment unescaped, so a segment my%20file.txt gives my
            // file.txt.
            if (stream != null)
                result.Tag = new DownloadedFile { FileData = stream, FileName = string.IsNullOrEmpty(file?.FileName) ? CommonUtility.GetParameterValueFromUri(fileUri.AbsoluteUri, "FileName") ?? Uri.UnescapeDataString(fileUri.Segments.Last()) : file.FileName };
            return result;
        }
        /// <summary>
        /// Each area node of the project is wrapped in an SCNode for the callers.
        /// </summary>
        public WrapperCollection<ISCNode> GetAreaRootNodes(string accessTokenKey) { return new WrapperCollection<ISCNode>(Project.AreaRootNodes.Select(node => (ISCNode)new SCNode(node))); }
        public WrapperCollection<ISCNode> GetIterationRootNodes(string accessTokenKey) { return new WrapperCollection<ISCNode>(Project.IterationRootNodes.Select(node => (ISCNode)new SCNode(node))); }
        public void RefreshWorkItemStore(string accessTokenKey) { Project.RefreshWorkItemStore(); }
        public Dictionary<string, Dictionary<string, string>> GetTfsIdentities() { return mTfsClient.GetTfsIdentities(Project.Name); }
        public List<TfsGroup> GetTfsGroups(string projectUri, string collectionId, string oauthAccessToken) { return mTfsClient.GetTfsGroups(projectUri, collectionId, oauthAccessToken); }
        public Guid GetServerGuid(string accessToken, Uri serverUri) { return mTfsClient.GetServerGuid(accessToken, serverUri); }
        public List<TfsUserInfo> GetTfsIdentities(Guid[] teamFoundationIdsGuids) { return mTfsClient.GetTfsIdentities(teamFoundationIdsGuids); }
        public TfsUserInfo GetTfsUserByDisplayName(string displayName) { return mTfsClient.GetTfsUserByDisplayName(displayName); }
        public List<TfsUserInfo> GetTfsUsersByDisplayNames(string[] displayName) { return mTfsClient.GetTfsUsersByDisplayNames(displayName); }
        public TfsUserInfo GetTfsUserByAccountName(string accountName) { return mTfsClient.GetTfsUserByAccountName(accountName); }
        public string GetTeamRoomUrl(string accessTokenKey) { return Project.TeamRoomUrl; }
        public Common.Entities.UserProfileImageInfo GetTfsUserProfileImage(string userAccountName) { return mTfsClient.GetTfsUserProfileImage(userAccountName); }
        public bool GetTfsUserByWIFieldProperty(object property, out TfsUserInfo tfsUserInfo) { return mTfsClient.GetTfsUserByWIFieldProperty(property, out tfsUserInfo); }
        public bool CheckConnectedTeamIsDefault() { return mTfsClient.CheckIsDefaultTeam(Setting(TFSConstants.PARAM_CONNECTED_TEAM_GUID)); }
        public bool IsDefaultTeamGuid(string teamGuid) { return mTfsClient.CheckIsDefaultTeam(teamGuid); }
        public List<int> GetValidWorkItemsIds(List<int> workItemIds) { return Project.GetValidWorkItemsIds(workItemIds); }
        public TfsTeamCollection GetTeamCollection(Guid collectionGuid, string projectUri, string projectName) { return mTfsClient.GetTeams(collectionGuid, projectUri); }

        public Dictionary<string, WorkItemLayoutInfo> GetWorkItemsLayoutInfos(List<string> workItemTypes, string accessTokenKey, bool withPagesInfo)
        {
            // Distinct keeps ToDictionary from throwing when a type name is passed twice, and each
            // type's layout is asked once.
            return workItemTypes.Distinct().ToDictionary(type => type, type => Project.GetWorkItemLayoutInfo(type, withPagesInfo));
        }

        /// <summary>
        /// The HTML fields of each type, in form order.
        /// </summary>
        public Dictionary<string, List<string>> GetHtmlFieldsByTypes(ICollection<string> workItemTypes)
        {
            // Distinct keeps ToDictionary from throwing on a repeated type name.
            return workItemTypes.Distinct().ToDictionary(type => type, type => Project.GetFieldNamesOrderList(type, true));
        }

        /// <summary>
        /// The team field values of the connected team, the area paths when the team field is the area path.
        /// </summary>
        public List<string> GetAreaPathNodesFromTeamField()
        {
            // Flattens the values of all team fields into one list, and returns an empty list when
            // no team field was read.
            return mTeamField == null ? new List<string>() : mTeamField.Values.SelectMany(values => values).ToList();
        }

        /// <summary>
        /// Sets the first value of each team field on the element, as a new work item gets it.
        /// </summary>
        public OperationResult SetTeamFieldValue(IServerElement serverElement)
        {
            // Stays Failed when there is no team field, no element, or no field with a value.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (mTeamField != null && serverElement != null)
                {
                    // Fields with no values are skipped, so indexing the first value cannot fail.
                    foreach (KeyValuePair<string, List<string>> teamField in mTeamField.Where(pair => pair.Value.Count > 0))
                    {
                        // For example, a map AreaPath to [Proj\A, Proj\B] sets Proj\A on the
                        // element and makes the result Success.
                        serverElement[teamField.Key] = teamField.Value[0];
                        result = new OperationResult(OperationStatusTypes.Success);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // An exception ends the loop; fields already set stay on the element.
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            return result;
        }

        /// <summary>
        /// Takes a new OAuth access token into the credentials.
        /// </summary>
        public OperationResult UpdateServerCredentials(IDictionary<string, object> serverCredentials)
        {
            (mServerSettings.ServerCredential as PersistenceServerCredential).UpdateOauthAccessToken(serverCredentials);
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Connects the persistence of another project (on this or another server) and copies the
        /// documents of every Mongo store into it; that persistence is kept as the secondary one.
        /// </summary>
        public OperationResult CopyContentsToSecondaryPersistence(IDictionary<string, object> projectSettings, IDictionary<string, object> credentials, string accessTokenKey)
        {
            // The other project's settings are merged with this connection's own, and on success
            // Tag holds the new PersistenceServer.
            OperationResult result = PersistenceServerFactory.CreateServer(PersitenceServerTypes.TeamFoundationServer, WithOwnSettings(projectSettings), credentials, mWorkingFolder, accessTokenKey, false, false);
            if (result.OperationStatus != OperationStatusTypes.Success)
                return result;
            // Kept so that Dispose also disposes this connection.
            mSecondaryPersistence = (PersistenceServer)result.Tag;
            // Copies from this project into the new one.
            return CopyContents(this, mSecondaryPersistence);
        }

        /// <summary>
        /// Copies the documents of every Mongo store of the given project into this one.
        /// </summary>
        public OperationResult CopyContentsToPrimaryPersistence(IDictionary<string, object> projectSettings, IDictionary<string, object> credentials, string accessTokenKey)
        {
            // Connected the same way as the secondary, but used only as the copy source.
            OperationResult result = PersistenceServerFactory.CreateServer(PersitenceServerTypes.TeamFoundationServer, WithOwnSettings(projectSettings), credentials, mWorkingFolder, accessTokenKey, false, false);
            if (result.OperationStatus != OperationStatusTypes.Success)
                return result;
            // The using block disposes the source connection once the copy returns, whatever the
            // result.
            using (PersistenceServer source = (PersistenceServer)result.Tag)
                return CopyContents(source, this);
        }

        /// <summary>
        /// The given project settings, completed with this connection's own for the keys the caller leaves out
        /// (the admin panel names the project by its name and folders only, the client also needs its URI, team and collection).
        /// </summary>
        private IDictionary<string, object> WithOwnSettings(IDictionary<string, object> projectSettings)
        {
            // Starts from a copy of this connection's settings, so the caller's values win. For
            // example, own {ProjectName: A, TeamGuid: t1} with given {ProjectName: B} gives
            // {ProjectName: B, TeamGuid: t1}.
            var settings = mServerSettings.Settings.ToDictionary(setting => setting.Key, setting => setting.Value);
            foreach (var setting in projectSettings)
                settings[setting.Key] = setting.Value;
            return settings;
        }

        /// <summary>
        /// Copies the stores of from into to, store by store.
        /// </summary>
        private static OperationResult CopyContents(PersistenceServer from, PersistenceServer to)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            // Both arrays come from BlobStores, so index i names the same kind of store on both
            // sides.
            IBlobPersistence[] fromStores = from.BlobStores, toStores = to.BlobStores;
            // Copying stops at the first pair whose import does not succeed, and that result is
            // returned.
            for (int i = 0; i < fromStores.Length && result.OperationStatus == OperationStatusTypes.Success; i++)
            {
                // Pairs where either side is not a source-control store are skipped.
                if (fromStores[i] is ISourceControl && toStores[i] is ISourceControl)
                    result = new SourceControlToMongoImport((ISourceControl)fromStores[i], (ISourceControl)toStores[i]).Import() ?? result; // null: the store had nothing to copy
            }
            return result;
        }

        /// <summary>
        /// A new array on each read, in the same order as the stores are made in Initialize.
        /// </summary>
        private IBlobPersistence[] BlobStores
        {
            get { return new[] { Persistence, BaselinePersistance, UsecasePersistence, TraceabilityPersistance, ModelPersistance, QWizardPersistance, ReportingPersistance, SmartNotePersistance, SmartDocsPersistance, AliceBotPersistence, VersionManagementPersistence }; }
        }

        /// <summary>
        /// The team GUIDs of the given project of the connected collection.
        /// </summary>
        public List<string> GetTeamsGuidFromPrimaryPersistence(string projectGuid, string userName)
        {
            Guid collectionGuid;
            // A collection id that does not parse leaves collectionGuid as Guid.Empty.
            Guid.TryParse(Setting(TFSConstants.PARAM_CONNECTED_COLLECTION_ID), out collectionGuid);
            return mTfsClient.GetTeams(collectionGuid, "vstfs:///Classification/TeamProject/" + projectGuid).Select(team => team.TeamId.ToString()).ToList();
        }

        /// <summary>
        /// The tree path fields (area and iteration kind) of the given work item types.
        /// </summary>
        public List<HierarchyFieldsInfo> GetWorkItemHierarchicalFields(List<string> workItemType)
        {
            var fields = new List<HierarchyFieldsInfo>();
            // Distinct reads each type's definition once even if it is passed twice.
            foreach (string type in workItemType.Distinct())
            {
                IFieldDefinitionCollection definitions = Project.GetWorkItemDefinition(type).FieldDefinitions;
                for (int i = 0; i < definitions.Count; i++)
                {
                    // A tree path field is kept only the first time its reference name is seen, so
                    // if Bug and Task both have System.AreaPath there is one entry with Type Bug.
                    if (definitions[i].FieldType == WIFieldType.TreePath && !fields.Exists(field => field.RefName == definitions[i].ReferenceName))
                        fields.Add(new HierarchyFieldsInfo { Name = definitions[i].Name, RefName = definitions[i].ReferenceName, Label = definitions[i].Label, Type = type });
                }
            }
            return fields;
        }

        /// <summary>
        /// The tree path fields of all work item types of the connected project.
        /// </summary>
        public List<HierarchyFieldsInfo> GetAreaIterationInfo(string projGuid, Dictionary<string, object> credentials)
        {
            // Covers every work item type of the connected project.
            return GetWorkItemHierarchicalFields(Project.WorkItemTypes.ToList());
        }

        public void Dispose()
        {
            // The secondary connection is released first and then forgotten, so another Dispose
            // does not reach it again.
            mSecondaryPersistence?.Dispose();
            mSecondaryPersistence = null;
            // Null-conditional, so Dispose also works on an instance whose Initialize failed
            // before the client was set.
            mTfsClient?.Disconnect();
            mServerElements = null;
        }
    }
}
