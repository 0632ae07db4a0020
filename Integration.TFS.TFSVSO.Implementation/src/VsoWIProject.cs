/*
 * Presents one Azure DevOps team project through the work item tracking, test management and test
 * plan REST clients. Every server call blocks on `.Result`. Query methods reduce WIQL results to
 * id lists, then `GetItems` fetches those ids with relations, drops items from other projects
 * unless `anyProject` is set, and wraps each one as a `VsoWorkItem` with its type's field
 * definitions. The type, field and relation-type lists are fetched lazily and cached in fields
 * until `RefreshWorkItemStore` clears them. Traceability, matrix and test case requests are handed
 * to query runners built on each call from this project and its relation types.
 */
using Integration.TFS.TFSVSO.Classes;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;

namespace Integration.TFS.TFSVSO.Implementation
{
    /// <summary>
    /// The team project on the Azure DevOps REST clients (011's IWIProject): work items, queries,
    /// types, link types, areas and iterations, and the test project through the query runners.
    /// </summary>
    internal partial class VsoWIProject : IWIProject
    {
        /// <summary>
        /// Passed unchanged to every work item, definition, query folder and query runner built
        /// here.
        /// </summary>
        private readonly WITrackingHttpClientParam mWiTrackingHttpClientParam;
        private readonly Uri mBaseUri;
        /// <summary>
        /// Not readonly because `UpdateVssCredentials` replaces it; the client properties read it
        /// on every access.
        /// </summary>
        private VssCredentials mVssCredentials;
        private NetworkCredential mNetworkCredential;
        /// <summary>
        /// Reported by both `IsGitProject` and `HasRepoCreated`.
        /// </summary>
        private readonly bool mIsGit;
        private readonly VsoGuids mVsoGuids;
        private readonly TeamProject mTeamProject;
        private readonly string mTeamName;
        private readonly ILoggedInUserInfo mUserInfo;
        /// <summary>
        /// Lazy caches: null means not fetched yet. `RefreshWorkItemStore` resets all three to null
        /// so the next read goes back to the server.
        /// </summary>
        private List<WorkItemType> mWorkItemTypes;
        private List<WorkItemField> mAllFields;
        private IDictionary<string, WorkItemRelationType> mRelationTypes;

        /// <summary>
        /// Only stores its arguments and makes no server call, so the first request happens on the
        /// first property or method that needs data.
        /// </summary>
        internal VsoWIProject(WITrackingHttpClientParam wiTrackingHttpClientParam, Uri baseUri, VssCredentials vssCredentials, bool isGit, NetworkCredential networkCredential, VsoGuids vsoGuids, TeamProject teamProject, string teamName, ILoggedInUserInfo userInfo)
        {
            mWiTrackingHttpClientParam = wiTrackingHttpClientParam;
            mBaseUri = baseUri;
            mVssCredentials = vssCredentials;
            mIsGit = isGit;
            mNetworkCredential = networkCredential;
            mVsoGuids = vsoGuids;
            mTeamProject = teamProject;
            mTeamName = teamName;
            mUserInfo = userInfo;
        }

        internal TeamProject TeamProjectInternal => mTeamProject;
        /// <summary>
        /// Every access builds a new client from `mBaseUri` and the current `mVssCredentials`. A
        /// single expression that reads `WorkItemClient` more than once, such as
        /// `GetCategorySpecificWorkItemTypes`, creates several clients.
        /// </summary>
        internal WorkItemTrackingHttpClient WorkItemClient => new WorkItemTrackingHttpClient(mBaseUri, mVssCredentials);
        internal TestManagementHttpClient TestManagementClient => new TestManagementHttpClient(mBaseUri, mVssCredentials);
        internal Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestPlanHttpClient PlanClient => new Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestPlanHttpClient(mBaseUri, mVssCredentials);

        /// <summary>
        /// Credentials apply from the next client creation onward; the cached types, fields and
        /// relation types are kept.
        /// </summary>
        internal void UpdateVssCredentials(VssCredentials vssCredentials, NetworkCredential networkCredential)
        {
            mVssCredentials = vssCredentials;
            mNetworkCredential = networkCredential;
        }

        /// <summary>Link types by the reference name of each end, read once.</summary>
        internal IDictionary<string, WorkItemRelationType> RelationTypes =>
            mRelationTypes ?? (mRelationTypes = WorkItemClient.GetRelationTypesAsync().Result.ToDictionary(r => r.ReferenceName, r => r));

        /// <summary>
        /// Fetched for this project's id on first read; `Task.Result` blocks and rethrows failures
        /// wrapped in an `AggregateException`.
        /// </summary>
        private List<WorkItemType> Types => mWorkItemTypes ?? (mWorkItemTypes = WorkItemClient.GetWorkItemTypesAsync(mTeamProject.Id).Result);
        /// <summary>
        /// The field list is read without a project filter and kept until `RefreshWorkItemStore`,
        /// or `UpdateWiFields(true)`, clears it.
        /// </summary>
        private List<WorkItemField> AllFields => mAllFields ?? (mAllFields = WorkItemClient.GetFieldsAsync().Result);

        /// <summary>
        /// Matches the project's types by name ignoring case, so "bug" finds "Bug". When nothing
        /// matches it looks the name up in `mVirtualTypes`; if that fails too it throws
        /// `ArgumentException` instead of returning null.
        /// </summary>
        private WorkItemType FindType(string workItemType) =>
            Types.FirstOrDefault(t => string.Equals(t.Name, workItemType, StringComparison.OrdinalIgnoreCase)) ?? (mVirtualTypes.TryGetValue(workItemType, out var v) ? v : null) ?? throw new ArgumentException("Unknown work item type: " + workItemType);

        /// <summary>The field definitions of a work item type.</summary>
        internal List<WorkItemField> GetWorkItemFields(string workItemType)
        {
            var type = FindType(workItemType);
            // The set holds the reference names the type itself lists, compared without case, so
            // casing differences between the two sources do not drop a field.
            var names = new HashSet<string>(type.Fields.Select(f => f.ReferenceName), StringComparer.OrdinalIgnoreCase);
            // Keeps the definitions from `FieldsFor(type)` that the type lists, in `FieldsFor`
            // order; anything the type does not list is left out.
            return FieldsFor(type).Where(f => names.Contains(f.ReferenceName)).ToList();
        }

        /// <summary>
        /// The item's own `System.WorkItemType` value picks its field definitions, so items of
        /// different types in one batch each get the right set. The dictionary indexer requires
        /// that field to be present on the fetched item.
        /// </summary>
        private VsoWorkItem Wrap(WorkItem workItem) =>
            new VsoWorkItem(mWiTrackingHttpClientParam, this, GetWorkItemFields(workItem.Fields["System.WorkItemType"].ToString()), workItem, RelationTypes, mUserInfo);

        /// <summary>
        /// Nulls are skipped because batch fetches with `WorkItemErrorPolicy.Omit` leave null
        /// entries for ids that could not be read.
        /// </summary>
        private IList<IWorkItem> Wrap(IEnumerable<WorkItem> workItems) => workItems.Where(w => w != null).Select(w => (IWorkItem)Wrap(w)).ToList();

        /// <summary>
        /// With `anyProject` false, an item passes only when its `System.TeamProject` equals this
        /// project's name, ignoring case.
        /// </summary>
        private bool InProject(WorkItem workItem, bool anyProject) =>
            anyProject || string.Equals(workItem.Fields["System.TeamProject"]?.ToString(), Name, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Both runners are rebuilt on every access and receive this project and the cached
        /// relation-type map.
        /// </summary>
        private VsoQueryRunnerForTraceability TraceabilityRunner => new VsoQueryRunnerForTraceability(mWiTrackingHttpClientParam, this, RelationTypes, mUserInfo);
        private VsoQueryRunnerForTestManagementProject TestRunner => new VsoQueryRunnerForTestManagementProject(mWiTrackingHttpClientParam, this, RelationTypes, mUserInfo);

        #region IWIProject: project
        /// <summary>
        /// These four rights report a fixed true without asking the server.
        /// </summary>
        public bool CanReadRights => true;
        public bool CanReadRightsRecursive => true;
        public bool CanWriteRights => true;
        public bool CanWriteRightsRecursive => true;
        /// <summary>
        /// A project counts as deleted while its deletion is still in progress as well as after it.
        /// </summary>
        public bool IsDeleted => mTeamProject.State == ProjectState.Deleted || mTeamProject.State == ProjectState.Deleting;
        public string Id => mTeamProject.Id.ToString();
        public string Name => mTeamProject.Name;
        /// <summary>
        /// Both URIs are built from the project's REST URL on each read.
        /// </summary>
        public Uri ProjectUri => new Uri(mTeamProject.Url);
        public Uri Uri => new Uri(mTeamProject.Url);
        public CultureInfo CultureInformation => CultureInfo.CurrentCulture;
        /// <summary>
        /// Prefers the project's "web" link when `_links` carries one, otherwise falls back to the
        /// REST URL. The `== true` comparison turns a null `Links` into the fallback.
        /// </summary>
        public string PortalUri => (mTeamProject.Links?.Links.TryGetValue("web", out var web) == true ? ((ReferenceLink)web).Href : mTeamProject.Url);
        public string PortalType => "WebAccess";
        /// <summary>
        /// Reads the template name from the project's capabilities and gives null when the project
        /// carries no capabilities.
        /// </summary>
        public string ProcessGuidance => mTeamProject.Capabilities?["processTemplate"]["templateName"];
        public string ProcessGuidanceType => "ProcessTemplate";
        public string ReportFolder => string.Empty;
        public string TeamRoomUrl => PortalUri;
        public bool IsGitProject => mIsGit;
        public bool HasRepoCreated => mIsGit;
        /// <summary>
        /// After this, the next read of `Types`, `AllFields` or `RelationTypes` fetches fresh data
        /// from the server.
        /// </summary>
        public void RefreshWorkItemStore()
        {
            mWorkItemTypes = null;
            mAllFields = null;
            mRelationTypes = null;
        }
        /// <summary>
        /// Only a refresh request clears the field cache; false leaves every cache as it is.
        /// </summary>
        public void UpdateWiFields(bool isRefresh)
        {
            if (isRefresh)
            {
                mAllFields = null;
            }
        }
        /// <summary>
        /// Round-trip statistics report zero, and `Dispose` has nothing to release because every
        /// client is created per access.
        /// </summary>
        public int GetRoundTripCount() => 0;
        public long GetRoundTripTime() => 0;
        public void Dispose() { }
        /// <summary>
        /// A missing or unparsable template type id yields `Guid.Empty` instead of an exception.
        /// </summary>
        public Guid GetCurrentProcessTemplateGuid() => Guid.TryParse(mTeamProject.Capabilities?["processTemplate"]["templateTypeId"], out var g) ? g : Guid.Empty;
        #endregion

        #region IWIProject: types, fields, link types, areas, iterations
        /// <summary>
        /// Names come in server order and include disabled types; `HiddenWorkItemTypes` lists only
        /// the disabled ones.
        /// </summary>
        public ICollection<string> WorkItemTypes => Types.Select(t => t.Name).ToList();
        public ICollection<string> WorkItemTypesForShowLoginDialog => WorkItemTypes;
        public ICollection<string> HiddenWorkItemTypes => Types.Where(t => t.IsDisabled).Select(t => t.Name).ToList();
        /// <summary>
        /// Runs a WIQL query over the category group, then fetches each matching work item one by
        /// one just to read its type, and removes duplicates. Only types that already have work
        /// items appear, and the cost grows with the number of items. Quotes in the category are
        /// doubled: `Bug's` becomes `'Bug''s'`.
        /// </summary>
        public List<string> GetCategorySpecificWorkItemTypes(string category) =>
            WorkItemClient.QueryByWiqlAsync(new Wiql { Query = "SELECT [System.Id] FROM WorkItems WHERE [System.TeamProject] = @project AND [System.WorkItemType] IN GROUP '" + category.Replace("'", "''") + "'" }, mTeamProject.Id).Result
                .WorkItems.Select(w => WorkItemClient.GetWorkItemAsync(w.Id).Result.Fields["System.WorkItemType"].ToString()).Distinct().ToList();

        /// <summary>
        /// The definition receives the type, the type's own field list, and the full definitions
        /// from `FieldsFor`.
        /// </summary>
        public IWorkItemDefinition GetWorkItemDefinition(string workItemType)
        {
            var type = FindType(workItemType);
            return new VsoWorkItemDefinition(mWiTrackingHttpClientParam, type, type.Fields.ToList(), FieldsFor(type));
        }

        /// <summary>
        /// Keeps relation types whose "usage" attribute is "workItemLink". Without ends, "-Reverse"
        /// entries are dropped so each type shows once, and "-Forward" is removed from the
        /// reference name. "System.LinkTypes.Hierarchy-Forward" gives `LinkType`
        /// "System.LinkTypes.Hierarchy" with `IsForwardLink` true. `Id` is the 1-based position in
        /// the filtered dictionary order, so it can shift when the set changes. A missing opposite
        /// end falls back to the entry's own name.
        /// </summary>
        private List<LinkTypeInfo> LinkTypeInfos(bool ends) =>
            RelationTypes.Values.Where(r => Equals(r.Attributes["usage"], "workItemLink") && (ends || !r.ReferenceName.EndsWith("-Reverse")))
                .Select((r, i) => new LinkTypeInfo
                {
                    Id = i + 1,
                    Name = r.Name,
                    ReferenceName = ends ? r.ReferenceName : r.ReferenceName.Replace("-Forward", ""),
                    LinkType = r.ReferenceName.Replace("-Forward", "").Replace("-Reverse", ""),
                    IsForwardLink = !r.ReferenceName.EndsWith("-Reverse"),
                    OppositeLinkName = RelationTypes.TryGetValue(r.Attributes["oppositeEndReferenceName"]?.ToString() ?? "", out var o) ? o.Name : r.Name,
                }).ToList();
        public List<LinkTypeInfo> WorkItemLinkTypes => LinkTypeInfos(false);
        public List<LinkTypeInfo> WorkItemLinkTypeEnds => LinkTypeInfos(true);
        /// <summary>
        /// Accepts an exact reference name, the name plus "-Forward" (so
        /// "System.LinkTypes.Hierarchy" finds its forward end), or a display name, and takes the
        /// first match in dictionary order. A display name can match either end. Returns null when
        /// nothing matches.
        /// </summary>
        public IWorkItemLinkTypeDefinition GetWorkItemLinkTypeDefinition(string workItemLinkType)
        {
            var forward = RelationTypes.Values.FirstOrDefault(r => r.ReferenceName == workItemLinkType || r.ReferenceName == workItemLinkType + "-Forward" || r.Name == workItemLinkType);
            if (forward == null)
            {
                return null;
            }
            // The reverse name comes from the opposite-end attribute; a type without one, or
            // without a matching entry, reuses its own name.
            RelationTypes.TryGetValue(forward.Attributes["oppositeEndReferenceName"]?.ToString() ?? "", out var reverse);
            return new VsoWorkItemLinkTypeDefinition(forward, reverse?.Name ?? forward.Name);
        }

        public WrapperCollection<ISCNode> AreaRootNodes => Nodes(TreeStructureGroup.Areas);
        public WrapperCollection<ISCNode> IterationRootNodes => Nodes(TreeStructureGroup.Iterations);
        /// <summary>
        /// Fetches the area root again on every read to get its URL.
        /// </summary>
        public Uri AreaRootNodeUri => new Uri(WorkItemClient.GetClassificationNodeAsync(mTeamProject.Id, TreeStructureGroup.Areas).Result.Url);
        private WrapperCollection<ISCNode> Nodes(TreeStructureGroup group)
        {
            // Depth 10 asks the server for the root with up to ten levels of children in one
            // response. The result is one root node with no parent.
            var root = WorkItemClient.GetClassificationNodeAsync(mTeamProject.Id, group, null, 10).Result;
            return new WrapperCollection<ISCNode>(new List<ISCNode> { new VsoScNode(root, null) });
        }

        /// <summary>
        /// Maps each test configuration of the project to its id and name.
        /// </summary>
        public List<TestConfigurationInfo> TestConfiguration =>
            TestManagementClient.GetTestConfigurationsAsync(mTeamProject.Id).Result.Select(c => new TestConfigurationInfo(c.Id, c.Name)).ToList();
        #endregion

        #region IWIProject: work items
        /// <summary>
        /// Both shorter overloads fall through to the four-argument form; revision 0 or less means
        /// the latest.
        /// </summary>
        public IWorkItem GetItem(int id, int revision) => GetItem(id, revision, false, false);
        public IWorkItem GetItem(int id, int revision, bool anyProject) => GetItem(id, revision, false, anyProject);
        /// <summary>The work item at a revision (0 or less: the latest), with its relations; null outside the project unless anyProject.</summary>
        public IWorkItem GetItem(int id, int revision, bool skipWiOfflineVersion, bool anyProject)
        {
            // `WorkItemExpand.All` brings relations and links along with the fields, which `Wrap`
            // and the traceability code read.
            var workItem = revision > 0 ? WorkItemClient.GetRevisionAsync(id, revision, WorkItemExpand.All).Result : WorkItemClient.GetWorkItemAsync(id, expand: WorkItemExpand.All).Result;
            return InProject(workItem, anyProject) ? Wrap(workItem) : null;
        }
        public IList<IWorkItem> GetItems(int[] ids) => GetItems(ids, false, null);
        /// <summary>
        /// One batch request for all ids. `Omit` turns unreadable ids into nulls, which are
        /// removed; `asofDateTime` returns each item's state at that time.
        /// </summary>
        public IList<IWorkItem> GetItems(int[] ids, bool anyProject, DateTime? asofDateTime = null) =>
            Wrap(WorkItemClient.GetWorkItemsAsync(ids, null, asofDateTime, WorkItemExpand.All, WorkItemErrorPolicy.Omit).Result.Where(w => w != null && InProject(w, anyProject)));
        public IList<IWorkItem> GetItemsInBatch(int[] ids, bool skipWiOfflineVersion, bool anyProject) => GetItems(ids, anyProject, null);
        public IList<IWorkItem> GetItems(int[] ids, bool skipWiOfflineVersion, bool anyProject, string queryString = null, bool shouldGetUpdateID = true, bool useCacheUpdates = true) => GetItems(ids, anyProject, null);
        public IList<IWorkItem> GetItems(int[] ids, int[] revisions, string queryString) => GetItems(ids, revisions, false, false, queryString);
        public IList<IWorkItem> GetItems(int[] ids, int[] revisions, bool anyProject, string queryString) => GetItems(ids, revisions, false, anyProject, queryString);
        /// <summary>
        /// Pairs ids with revisions by position and uses 0 (the latest) where no revision is given.
        /// For ids {5, 7} and revisions {3}, item 5 is read at revision 3 and item 7 at its latest.
        /// Each id costs one request, and items outside the project are dropped.
        /// </summary>
        public IList<IWorkItem> GetItems(int[] ids, int[] revisions, bool skipWiOfflineVersion, bool anyProject, string queryString, bool shouldGetUpdateID = true) =>
            ids.Select((id, i) => GetItem(id, revisions != null && i < revisions.Length ? revisions[i] : 0, skipWiOfflineVersion, anyProject)).Where(w => w != null).ToList();
        /// <summary>
        /// Lists every item of one type in the project, with quotes in the type name doubled.
        /// </summary>
        public IList<IWorkItem> GetItems(string wiType) =>
            RunFlatQuery("SELECT [System.Id] FROM WorkItems WHERE [System.TeamProject] = @project AND [System.WorkItemType] = '" + wiType.Replace("'", "''") + "' ORDER BY [System.Id]");
        /// <summary>
        /// Asks only for `System.Id`, so the call just checks existence. Ids that cannot be read
        /// are omitted, and the surviving ids come back.
        /// </summary>
        public List<int> GetValidWorkItemsIds(List<int> workItemsIds) =>
            WorkItemClient.GetWorkItemsAsync(workItemsIds, new[] { "System.Id" }, null, null, WorkItemErrorPolicy.Omit).Result.Where(w => w != null).Select(w => w.Id.Value).ToList();

        /// <summary>
        /// Null picks the dictionary overload, since null cannot convert to bool.
        /// </summary>
        public IWorkItem CreateNewWorkItem(string workItemType) => CreateNewWorkItem(workItemType, null);
        public IWorkItem CreateNewWorkItem(string workItemType, bool refreshCache)
        {
            // Clearing the caches first means the type is looked up in freshly fetched data.
            if (refreshCache)
            {
                RefreshWorkItemStore();
            }
            return CreateNewWorkItem(workItemType);
        }
        /// <summary>A new, unsaved work item of the type (it has no server work item yet); saving it creates it in the project.</summary>
        public IWorkItem CreateNewWorkItem(string workItemType, IDictionary<string, string> defaultValues)
        {
            // An unknown type throws here. `type.Name` passes the server's spelling of the name
            // on, whatever casing the caller used.
            var type = FindType(workItemType);
            var newWorkItem = new VsoWorkItem(mWiTrackingHttpClientParam, this, GetWorkItemFields(type.Name), null, RelationTypes, mUserInfo, type.Name, mVsoGuids);
            if (defaultValues != null)
            {
                foreach (var kv in defaultValues)
                {
                    // Each key must name a field present in the new item's `Fields` collection.
                    newWorkItem.Fields[kv.Key].Value = kv.Value;
                }
            }
            return newWorkItem;
        }
        /// <summary>
        /// Each type gets its own create-and-save, in list order. `Tag` carries the work item so a
        /// caller can match each result to its item.
        /// </summary>
        public List<OperationResult> BatchCreate(List<string> elementTypes, IDictionary<string, string> defaultValues) =>
            elementTypes.Select(t => { var w = CreateNewWorkItem(t, defaultValues); var r = w.Save(); r.Tag = w; return r; }).ToList();
        /// <summary>
        /// Saves one item at a time, in order, and returns each result at the item's position.
        /// </summary>
        public OperationResult[] BatchSave(IList<IWorkItem> items, bool shouldGetUpdateId = true) => items.Select(i => i.Save()).ToArray();
        public OperationResult DeleteWorkItem(int wiId)
        {
            try
            {
                // `Wait` wraps server errors in an `AggregateException`, so the catch prefers the
                // inner exception's message.
                WorkItemClient.DeleteWorkItemAsync(wiId).Wait();
                return new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception ex)
            {
                return new OperationResult(OperationStatusTypes.Failed, ex.InnerException?.Message ?? ex.Message, ex);
            }
        }
        public OperationResult[] DestroyWorkItems(IList<IWorkItem> items) => items.Select(i => DeleteWorkItem(i.Id)).ToArray();
        /// <summary>
        /// The lists are parallel: entry i of the id and link-type lists applies to `workItems[i]`,
        /// so both must be at least as long as `workItems`. Comments are optional per entry.
        /// </summary>
        public List<OperationResult> AddLinkedWorkItemInBatch(IList<IWorkItem> workItems, List<int> linkedWorkItemIdList, List<string> linkTypeList, List<string> commentsList)
        {
            var results = new List<OperationResult>();
            for (int i = 0; i < workItems.Count; i++)
            {
                var workItem = workItems[i];
                var linked = workItem.Links.AddLinkedWorkItem(linkedWorkItemIdList[i], linkTypeList[i], commentsList != null && i < commentsList.Count ? commentsList[i] : null);
                // An item is saved only when the link was added; otherwise the failed add result
                // is recorded. There is one result per item, in order.
                results.Add(linked.OperationStatus == OperationStatusTypes.Success ? workItem.Save() : linked);
            }
            return results;
        }
        /// <summary>
        /// Recognizes an `IdentityRef`, whose unique name fills both account and email, or text
        /// shaped like "A B &lt;x&gt;".
        /// </summary>
        public bool GetTfsUserByWIFieldProperty(object property, out TfsUserInfo tfsUserInfo)
        {
            tfsUserInfo = null;
            if (property is IdentityRef identity)
            {
                tfsUserInfo = new TfsUserInfo { Id = identity.Id, DisplayName = identity.DisplayName, AccountName = identity.UniqueName, EmailAddress = identity.UniqueName };
            }
            else if (property is string text && text.EndsWith(">") && text.Contains("<"))
            {
                // The last '<' splits the text. "A B <x>" gives display name "A B", and
                // `Substring(at + 1, Length - at - 2)` gives "x", without the angle brackets.
                var at = text.LastIndexOf('<');
                tfsUserInfo = new TfsUserInfo { DisplayName = text.Substring(0, at).Trim(), AccountName = text.Substring(at + 1, text.Length - at - 2), EmailAddress = text.Substring(at + 1, text.Length - at - 2) };
            }
            // Returns false, with null info, for any other value.
            return tfsUserInfo != null;
        }
        #endregion

        #region IWIProject: queries
        /// <summary>
        /// Lower-cases the text first. Anything without "from workitem" is Unknown, including null.
        /// Because "from workitemlinks" also contains "from workitem", the second test separates
        /// link queries, tree queries among them, from flat ones.
        /// </summary>
        public WiQueryType GetQueryType(string queryString)
        {
            var text = (queryString ?? string.Empty).ToLowerInvariant();
            if (!text.Contains("from workitem"))
            {
                return WiQueryType.Unknown;
            }
            return text.Contains("from workitemlinks") ? WiQueryType.LinkQuery : WiQueryType.SimpleFlatQuery;
        }
        /// <summary>
        /// Loads only the stored query's minimal metadata to read its type.
        /// </summary>
        public bool isFlatQuery(Guid id) => WorkItemClient.GetQueryAsync(mTeamProject.Id, id.ToString(), QueryExpand.Minimal).Result.QueryType == QueryType.Flat;

        /// <summary>The items a WIQL query returns: a flat query's items, or a link query's sources and targets.</summary>
        private List<int> QueryIds(WorkItemQueryResult result) =>
            result.WorkItems != null ? result.WorkItems.Select(w => w.Id).ToList()
            : result.WorkItemRelations.SelectMany(l => new[] { l.Source?.Id ?? 0, l.Target?.Id ?? 0 }).Where(i => i != 0).Distinct().ToList();

        public List<IWorkItem> RunFlatQuery(string queryString, bool shouldGetUpdateID = true) =>
            GetWorkItemsByQuery(queryString).ToList();
        /// <summary>
        /// An empty result skips the item fetch. Items are fetched with `anyProject` true, so
        /// cross-project matches returned by the query are kept.
        /// </summary>
        public IList<IWorkItem> GetWorkItemsByQuery(string queryString, bool transformToList = true, int top = 0, bool shouldGetUpdateID = true, bool useCacheUpdates = true)
        {
            // A non-positive `top` passes null, which leaves the row limit to the server.
            var result = WorkItemClient.QueryByWiqlAsync(new Wiql { Query = queryString }, mTeamProject.Id, null, top > 0 ? top : null).Result;
            // A flat result yields its item ids. A link result yields sources and targets, with
            // root rows' null sources dropped and duplicates removed: rows (null→4), (4→9), (4→11)
            // give 4, 9, 11.
            var ids = QueryIds(result);
            return ids.Count == 0 ? new List<IWorkItem>() : GetItems(ids.ToArray(), true, null);
        }
        public IList<IWorkItem> GetWorkItemsByQuery(string queryString, string ids, bool transformToList = true) =>
            GetWorkItemsByQuery(queryString.Replace("@ids", ids).Replace("@Ids", ids), transformToList);
        public IWIQueryResult GetWorkItemsByQuery(Guid queryGuid) => GetWorkItemsByQuery(queryGuid, true);
        /// <summary>Runs a stored query; a tree query keeps its hierarchy unless transformTreeToList.</summary>
        public IWIQueryResult GetWorkItemsByQuery(Guid queryGuid, bool transformTreeToList, bool runQueryIfExistInCurrentProject = false, string teamId = null, bool shouldGetUpdateID = true, bool useCacheUpdates = true)
        {
            // Runs the stored query by its GUID within this project.
            var result = WorkItemClient.QueryByIdAsync(mTeamProject.Id, queryGuid).Result;
            var ids = QueryIds(result);
            var items = ids.Count == 0 ? new List<IWorkItem>() : GetItems(ids.ToArray(), true, null);
            var isTree = result.QueryType == QueryType.Tree;
            // Rebuilds the hierarchy: rows with a source are grouped by parent, each parent's
            // children follow row order, and each child records the link name that joins it to its
            // parent. The top level is made of the targets of rows with no source. Rows (null→4),
            // (4→9), (4→11) give items [4], with children [9, 11].
            if (isTree && !transformTreeToList)
            {
                // Ids are unique here because `QueryIds` removed duplicates.
                var byId = items.Cast<VsoWorkItem>().ToDictionary(w => w.Id);
                foreach (var parent in result.WorkItemRelations.Where(l => l.Source != null).GroupBy(l => l.Source.Id))
                {
                    byId[parent.Key].ChildrenInternal = parent.Select(l => byId[l.Target.Id]).ToList();
                    foreach (var link in parent)
                    {
                        byId[link.Target.Id].RelationShipToParentInternal = link.Rel;
                    }
                }
                items = result.WorkItemRelations.Where(l => l.Source == null).Select(l => (IWorkItem)byId[l.Target.Id]).ToList();
            }
            // `IsTree` reflects the query type even when the tree was flattened into a list.
            return new WIQueryResult { IsTree = isTree, WorkItems = new WrapperCollection<IWorkItem>(items.ToList()) };
        }
        /// <summary>
        /// A null revision list makes every id load at its latest revision.
        /// </summary>
        public OperationResult GetWorkItemsByQuery(int[] ids, string queryString, bool skipOfflineVersion) => GetWorkItemsByQuery(ids, null, queryString, skipOfflineVersion);
        /// <summary>
        /// The items travel in `Tag`, read with `anyProject` true. Errors surface as exceptions,
        /// not as a failed result.
        /// </summary>
        public OperationResult GetWorkItemsByQuery(int[] ids, int[] revisions, string queryString, bool skipOfflineVersion) =>
            new OperationResult(OperationStatusTypes.Success) { Tag = GetItems(ids, revisions, true, queryString) };
        /// <summary>
        /// Reads the items as they stood at `asof`, in one batch.
        /// </summary>
        public OperationResult GetWorkItemsByQuery(int[] ids, string queryString, DateTime asof, bool skipOfflineVersion, bool shouldGetUpdateID = true, bool useCacheUpdates = true, bool callFromBaseline = false) =>
            new OperationResult(OperationStatusTypes.Success) { Tag = GetItems(ids, true, asof) };
        /// <summary>
        /// Skips root rows, which have no source. Each link gets its relation's display name and
        /// "topology" attribute when the relation type is known; otherwise the raw relation name
        /// stands in for the display name and the topology is null.
        /// </summary>
        public List<IWorkItemLinkDetail> GetWorkItemLinkInfo(string queryString) =>
            WorkItemClient.QueryByWiqlAsync(new Wiql { Query = queryString }, mTeamProject.Id).Result.WorkItemRelations
                .Where(l => l.Source != null)
                .Select(l => (IWorkItemLinkDetail)new VsoWorkItemLinkDetail(l, l.Rel, RelationTypes.TryGetValue(l.Rel, out var t) ? t.Name : l.Rel, RelationTypes.TryGetValue(l.Rel, out t) ? t.Attributes["topology"]?.ToString() : null)).ToList();
        /// <summary>
        /// Loads the top two levels of the query hierarchy with full expansion; each root folder is
        /// wrapped with no parent.
        /// </summary>
        public WrapperCollection<IWIQueryFolder> GetQueryFolders() =>
            new WrapperCollection<IWIQueryFolder>(WorkItemClient.GetQueriesAsync(mTeamProject.Id, QueryExpand.All, 2).Result
                .Select(q => (IWIQueryFolder)new VsoWIQueryFolder(q, null, mWiTrackingHttpClientParam, mVsoGuids)).ToList());
        /// <summary>
        /// Ids are joined with commas, so [3, 8] becomes "3,8" inside the `IN` list.
        /// </summary>
        public int GetQueryCountForWIDirectLink(List<int> WiId) => GetQueryCountForWIDirectLink(string.Join(",", WiId));
        /// <summary>
        /// Counts the link rows that have a source, which are the direct links from the given
        /// items. The id text goes into the WIQL as given.
        /// </summary>
        public int GetQueryCountForWIDirectLink(string WiId) =>
            WorkItemClient.QueryByWiqlAsync(new Wiql { Query = "SELECT [System.Id] FROM WorkItemLinks WHERE [Source].[System.Id] IN (" + WiId + ") MODE (MustContain)" }, mTeamProject.Id).Result.WorkItemRelations.Count(l => l.Source != null);
        #endregion

        #region IWIProject: traceability and test project
        /// <summary>
        /// Fetches the items with relations, keeps those in the project, and lets the runner build
        /// the model, following links only when `traverseLinks` is set.
        /// </summary>
        public TraceabilityWIModelCollection GetItemsForTraceability(int[] ids, bool traverseLinks, bool anyProject) =>
            TraceabilityRunner.ConvertToTraceabilityWIModel(WorkItemClient.GetWorkItemsAsync(ids, null, null, WorkItemExpand.All, WorkItemErrorPolicy.Omit).Result.Where(w => w != null && InProject(w, anyProject)).ToList(), RelationTypes, traverseLinks);
        /// <summary>
        /// These overloads pass their arguments through to a newly built traceability runner.
        /// </summary>
        public TraceabilityGridDataSource GetTraceabilityDataSource(TraceabilityMatrixQueryTypeField tmCustomField) => TraceabilityRunner.RunQuery(tmCustomField);
        public TraceabilityGridDataSource GetTraceabilityDataSource(TraceabilityMatrixCustomeFields tmCustomFields) => TraceabilityRunner.RunQuery(tmCustomFields);
        public HorizontalMatrixDataSource GetHorizontalMatrixDataSource(HorizontalMatrixQueryTypeField hmQueryTypeField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true) =>
            TraceabilityRunner.RunQueryForHorizontalMatrix(hmQueryTypeField, dateTimeFormat, tzoffset, isTimeStampShow);
        public HorizontalMatrixDataSource GetHorizontalMatrixDataSource(HorizontalMatrixQueryTypeField hmQueryTypeField, SmartDocsFile smartDocsFile, string dateTimeFormat, float tzoffset, bool isTimeStampShow) =>
            TraceabilityRunner.RunQueryForHorizontalMatrix(hmQueryTypeField, dateTimeFormat, tzoffset, isTimeStampShow);
        public HorizontalMatrixDataSource GetHorizontalMatrixQueryBasedTypeDataSource(List<HorizontalMatrixQueryBasedTypeField> hmQueryTypeFields, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true) =>
            TraceabilityRunner.RunQueryForHorizontalMatrixQueryBasedType(hmQueryTypeFields, dateTimeFormat, tzoffset, isTimeStampShow);
        /// <summary>
        /// Both custom-field variants call the same runner method with null as its second argument.
        /// </summary>
        public HorizontalMatrixDataSource GetHorizontalMatrixDataSource(List<HorizontalMatrixCustomField> hmCustomField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true) =>
            TraceabilityRunner.RunQueryForHorizontalMatrix(hmCustomField, null, dateTimeFormat, tzoffset, isTimeStampShow);
        public HorizontalMatrixDataSource GetHorizontalMatrixTestReporting(List<HorizontalMatrixCustomField> hmCustomField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true) =>
            TraceabilityRunner.RunQueryForHorizontalMatrix(hmCustomField, null, dateTimeFormat, tzoffset, isTimeStampShow);
        /// <summary>
        /// Flattens the relations of every fetched item into one list; items with no relations
        /// contribute nothing.
        /// </summary>
        public HorizontalMatrixDataSource GetItemsForHorizontalMatrixDataSource(int[] ids, bool anyProject) =>
            VsoQueryRunnerForTraceability.ConvertToHorizontalWiLinkCollection(WorkItemClient.GetWorkItemsAsync(ids, null, null, WorkItemExpand.All, WorkItemErrorPolicy.Omit).Result.Where(w => w != null && InProject(w, anyProject)).SelectMany(w => w.Relations ?? new List<WorkItemRelation>()).ToList());

        /// <summary>
        /// Both test case detail calls go to a newly built test project runner.
        /// </summary>
        public TestCaseDetailedCollection GetTestCaseDetailsFromTestProject(List<int> testCaseIds, bool fetchTestResults, bool fetchTestCaseSteps, bool fetchSubSharedSteps = false, bool fetchParameterValues = false, bool fetchDetailedResult = false, List<int> revIds = null) =>
            TestRunner.GetTestCaseDetails(testCaseIds, fetchTestResults, fetchTestCaseSteps, fetchSubSharedSteps, fetchParameterValues, fetchDetailedResult);
        public TestCaseDetailedCollection GetTestCaseDeatilFromTestProjectWebApi(List<int> testCaseIds, bool fetchTestResults, bool fetchTestSteps, bool fetchSubSharedSteps = false, bool fetchParameterValues = false) =>
            TestRunner.GetTestCaseDetails(testCaseIds, fetchTestResults, fetchTestSteps, fetchSubSharedSteps, fetchParameterValues);
        /// <summary>
        /// Test steps come from the traceability runner, which is asked for sub shared steps only
        /// when the flag is set.
        /// </summary>
        public TestCaseDetailedCollection GetTestCaseCollectionFromTestProject(List<int> testCaseId, List<int> revisionId, bool fetchSubSharedSteps = false) =>
            TraceabilityRunner.GetTestSteps(testCaseId, fetchSubSharedSteps, false);
        public TestCaseDetailedCollection GetSharedStepsDetailFromTestProject(List<int> wiIDs) => TraceabilityRunner.GetTestSteps(wiIDs, false, false);
        /// <summary>
        /// Wraps the single id in a list and returns the first detail, or null when none comes
        /// back.
        /// </summary>
        public TestCaseDetailedInfo GetTestCaseStepsFromTestProject(int testCaseID, int revisionID) => TraceabilityRunner.GetTestSteps(new List<int> { testCaseID }, false, false).FirstOrDefault();
        public TestCaseDetailedInfo GetTestStep(int testCaseID, int revisionID, bool fetchSubSharedSteps) => TraceabilityRunner.GetTestSteps(new List<int> { testCaseID }, fetchSubSharedSteps, false).FirstOrDefault();
        /// <summary>
        /// Result-link info and attachment content are both read through the test project runner.
        /// </summary>
        public TestCaseDetailedCollection GetTestCaseResultLinkInfoFromServer(List<int> testCaseIDs, List<int> linkedWIIDs) => TestRunner.GetTestCaseResultLinkInfo(testCaseIDs, linkedWIIDs);
        public torneTo.Web.Common.Entities.AttachmentInfo GetTestResultAttachmentContent(int runId, int resultId, int attachmentId) => TestRunner.GetTestResultAttachmentContent(runId, resultId, attachmentId);
        #endregion
    }
}
