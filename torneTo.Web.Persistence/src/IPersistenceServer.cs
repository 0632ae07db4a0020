/*
 * The connection to one project on the work item server. It exposes settings, the element
 * collection and a set of named storage handles for application modules, along with review,
 * variant, rights and user management services. Many lookups of types, fields, states, links,
 * queries and area or iteration trees take an access token key string. It also offers file
 * transfer, identity and team queries, and copying of contents to primary or secondary
 * persistence. Because it is IDisposable, holders should dispose it when they are done.
 */
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.IO;
using torneTo.Web.Common.Entities.Variant_Management;
using torneTo.Web.Persistence.Interfaces;

namespace torneTo.Web.Persistence
{
    public interface IPersistenceServer : IDisposable
    {
        /// <summary>
        /// Carries the credential and the read-only settings dictionary used by this connection.
        /// </summary>
        IPersistenceServerSettings ServerSettings { get; }
        IServerElementCollection ServerElements { get; }
        /// <summary>
        /// Each handle in this group is typed only as IBlobPersistence, so a caller needs a more
        /// specific type to do anything beyond reading IsSourceControl.
        /// </summary>
        IBlobPersistence Persistence { get; }
        Guid GUID { get; }
        IBlobPersistence BaselinePersistance { get; }
        IBlobPersistence UsecasePersistence { get; }
        IBlobPersistence TraceabilityPersistance { get; }
        IBlobPersistence ModelPersistance { get; }
        IBlobPersistence QWizardPersistance { get; }
        IBlobPersistence ReportingPersistance { get; }
        IBlobPersistence SmartNotePersistance { get; }
        IBlobPersistence SmartDocsPersistance { get; }
        IBlobPersistence AliceBotPersistence { get; }
        IBlobPersistence VersionManagementPersistence { get; }
        IBlobPersistence RevVersionPackagePersistance { get; }

        /// <summary>
        /// Unlike the storage handles above, these services have their own typed interfaces.
        /// </summary>
        IReviewPersistence ReviewPersistence { get; }
        IVariantManagementPersistence VariantManagementPersistence { get; }
        IRightManagementPersistence RightManagementPersistence { get; }
        IUsersManagementPersistence UsersManagementPersistence { get; }
        Interfaces.Copilot4Devops.ICopilot4Devops Copilot4Devops { get; }
        string ProcessTemplate { get; }
        Uri PortalUri { get; }
        ProjectConnectionInfo ProjectConnectionInfo { get; }
        /// <summary>
        /// Both flags default to false, so plain calls return the visible types for the normal
        /// case.
        /// </summary>
        ICollection<string> GetWorkitemTypes(string accessTokenKey, bool withHiddenWorkItemTypes = false, bool isGetWorkItemTypesForShowLoginDialog = false);
        // Get charmApplication Hidden Work Item Types
        ICollection<string> GetHiddenWorkitemTypes(string accessTokenKey);
        List<WorkItemFieldsInfo> GetWorkitemFields(string tokenKey);
        /// <summary>
        /// Returns the field data as a single string; getMultiValueControlBindingInfo defaults to
        /// false.
        /// </summary>
        string GetWorkitemFieldsWithWorkItemType(string tokenKey, bool getMultiValueControlBindingInfo = false);
        /// <summary>
        /// Returns a two-level dictionary whose leaves are WorkItemFieldsInfo.
        /// </summary>
        Dictionary<string, Dictionary<string, WorkItemFieldsInfo>> GetWorkitemFieldWithItemAndFieldWise(string tokenKey);
        /// <summary>
        /// forceToRefresh must always be given, while getAllProjectWiTypeAndStates defaults to
        /// false.
        /// </summary>
        ServerElementStatesCollection GetServerElementStates(string tokenKey, bool forceToRefresh, bool getAllProjectWiTypeAndStates = false);
        List<LinkTypeInfo> GetLinkTypes(string accessTokenKey);
        string GetConnectedProjectName(string accessTokenKey);
        string ConnectedProjectId(string accessTokenKey);
        string DisplayName { get; }
        bool isFlatQuery(Guid id);
        IWIQueryFolderCollection GetQueries(string accessTokenKey);
        /// <summary>
        /// Transfers files in both directions; one upload overload adds a withCredentials flag, and
        /// the download can write to a path or return a stream.
        /// </summary>
        OperationResult DownloadFileFromTfsServer(Uri fileUri, string downloadPath);
        OperationResult UploadFileToTfsServer(Stream fileStream, string filename);
        OperationResult UploadFileToTfsServer(Stream fileStream, string filename,bool withCredentials);
        OperationResult DownloadFileFromTfsServerAsStream(Uri fileUri);
        WrapperCollection<ISCNode> GetAreaRootNodes(string accessTokenKey);
        WrapperCollection<ISCNode> GetIterationRootNodes(string accessTokenKey);
        void RefreshWorkItemStore(string accessTokenKey);
        /// <summary>
        /// This overload takes no token and returns nested string dictionaries, while the Guid[]
        /// overload below returns TfsUserInfo objects.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetTfsIdentities();
        List<TfsGroup> GetTfsGroups(string projectUri, string collectionId, string oauthAccessToken);
        Guid GetServerGuid(string accessToken, Uri serverUri);
        List<TfsUserInfo> GetTfsIdentities(Guid[] teamFoundationIdsGuids);
        TfsUserInfo GetTfsUserByDisplayName(string displayName);
        List<TfsUserInfo> GetTfsUsersByDisplayNames(string[] displayName);
        TfsUserInfo GetTfsUserByAccountName(string accountName);
        string GetTeamRoomUrl(string accessTokenKey);
        OperationResult UpdateServerCredentials(IDictionary<string, object> serverCredentials);
        Common.Entities.UserProfileImageInfo GetTfsUserProfileImage(string userAccountName);
        /// <summary>
        /// Uses the try pattern: the bool reports success and the user comes back through the out
        /// parameter.
        /// </summary>
        bool GetTfsUserByWIFieldProperty(object property, out TfsUserInfo tfsUserInfo);
        TfsUserInfo TfsLoggedInUserInfo { get; }
        OperationResult SetTeamFieldValue(IServerElement serverElement);
        List<string> GetAreaPathNodesFromTeamField();
        /// <summary>
        /// Unlike GetWorkItemLayoutInfo on IServerElement, here withPagesInfo has no default.
        /// </summary>
        Dictionary<string, WorkItemLayoutInfo> GetWorkItemsLayoutInfos(List<string> workItemTypes, string accessTokenKey, bool withPagesInfo);
        Dictionary<string, List<string>> TeamFieldInfo { get; }
        bool FeedbackAvailable { get; }
        bool CheckConnectedTeamIsDefault();
        string GetConnectedProjectUri(string accessTokenKey);
        Dictionary<string, List<string>> GetHtmlFieldsByTypes(ICollection<string> workItemTypes);
        List<int> GetValidWorkItemsIds(List<int> workItemIds);
        TfsTeamCollection GetTeamCollection(Guid collectionGuid, string projectUri, string projectName);
        /// <summary>
        /// It is to be used for copying at the cross tfs server and there after sets secondary persistence properties
        /// </summary>
        /// <param name="projectSettings"></param>
        /// <param name="credentials"></param>
        /// <returns></returns>
        OperationResult CopyContentsToSecondaryPersistence(IDictionary<string, object> projectSettings, IDictionary<string, object> credentials, string accessTokenKey);
        /// <summary>
        /// Takes the same three arguments as CopyContentsToSecondaryPersistence, but targets
        /// primary persistence.
        /// </summary>
        OperationResult CopyContentsToPrimaryPersistence(IDictionary<string, object> projectSettings, IDictionary<string, object> credentials, string accessTokenKey);
        List<string> GetTeamsGuidFromPrimaryPersistence(string projectGuid, string userName);
        bool IsDefaultTeamGuid(string teamGuid);
        List<HierarchyFieldsInfo> GetWorkItemHierarchicalFields(List<string> workItemType);
        /// <summary>
        /// Credentials are passed as a dictionary rather than through ServerSettings.
        /// </summary>
        List<HierarchyFieldsInfo> GetAreaIterationInfo(string projGuid, Dictionary<string, object> credentials);
    }
}
