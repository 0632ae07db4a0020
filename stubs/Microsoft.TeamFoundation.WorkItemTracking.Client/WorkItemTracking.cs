// Stands in for Microsoft.TeamFoundation.WorkItemTracking.Client (TFS object model, work item tracking):
// the members the program calls, working on the host stand-in's store through OmBackend (Backend.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public enum FieldType { String, Integer, DateTime, PlainText, Html, TreePath, History, Double, Guid, Boolean, Identity, Internal }
    public enum QueryType { Invalid, List, OneHop, Tree, Flat = List }
    public enum CoreField { Id = -3, Title = 1, State = 2, ChangedDate = -4, ChangedBy = 9, History = 54, AreaPath = -7, IterationPath = -105, WorkItemType = 25, Description = 52 }
    [Flags] public enum WorkItemCopyFlags { None = 0, CopyFiles = 1, CopyLinks = 2 }
    [Flags] public enum WorkItemStoreFlags { None = 0, BypassRules = 1 }

    public static class CoreFieldReferenceNames
    {
        public const string Id = "System.Id", Title = "System.Title", State = "System.State", Reason = "System.Reason",
            ChangedDate = "System.ChangedDate", ChangedBy = "System.ChangedBy", CreatedDate = "System.CreatedDate", CreatedBy = "System.CreatedBy",
            AreaPath = "System.AreaPath", IterationPath = "System.IterationPath", WorkItemType = "System.WorkItemType", History = "System.History",
            Description = "System.Description", AssignedTo = "System.AssignedTo", TeamProject = "System.TeamProject", Rev = "System.Rev",
            AreaId = "System.AreaId", IterationId = "System.IterationId", RevisedDate = "System.RevisedDate", Tags = "System.Tags";
    }

    /// <summary>Connection to the work item tracking of one collection.</summary>
    public partial class WorkItemStore
    {
        internal readonly OmBackend Backend;
        public WorkItemStore(TfsTeamProjectCollection tpc) { TeamProjectCollection = tpc; Backend = OmBackend.For(tpc); }
        /// <summary>
        /// The flags are ignored here, so BypassRules has no effect, unlike the library, where it
        /// lets saves skip the work item type's rules.
        /// </summary>
        public WorkItemStore(TfsTeamProjectCollection tpc, WorkItemStoreFlags flags) : this(tpc) { }
        public TfsTeamProjectCollection TeamProjectCollection { get; }
        public ProjectCollection Projects => new ProjectCollection(Backend.ProjectNames().Select(n => new Project(this, n)));
        public WorkItemLinkTypeCollection WorkItemLinkTypes => new WorkItemLinkTypeCollection(Backend.LinkTypes(this));
        public FieldDefinitionCollection FieldDefinitions => new FieldDefinitionCollection(Backend.FieldDefinitions(null));
        public WorkItemStoreDiagnostics Diagnostics { get; } = new WorkItemStoreDiagnostics();
        public string UserDisplayName => TeamProjectCollection.AuthorizedIdentity?.DisplayName;
        public WorkItem GetWorkItem(int id) => Backend.Load(this, id, null) ?? throw new DeniedOrNotExistException("TF26198: The work item does not exist, or you do not have permission to access it.");
        public WorkItem GetWorkItem(int id, int revision)
        {
            var w = GetWorkItem(id);
            if (revision < 1 || revision > w.Revisions.Count) throw new DeniedOrNotExistException("TF26198: The work item does not exist, or you do not have permission to access it.");
            return w.Revisions[revision - 1].AsWorkItem();
        }
        public WorkItem GetWorkItem(int id, DateTime asOf) => Backend.Load(this, id, asOf) ?? throw new DeniedOrNotExistException("TF26198");
        public WorkItemCollection Query(string wiql) => new Query(this, wiql).RunQuery();
        public WorkItemCollection Query(string wiql, IDictionary context) => new Query(this, wiql, context).RunQuery();
        public WorkItemCollection Query(int[] ids, string wiql) => new Query(this, wiql, ids).RunQuery();
        /// <summary>The work items at the given revisions (ids and revisions are parallel arrays; revision -1 is the latest); one the host refuses (no such item or revision) stands as an access-denied item, so the answer stays parallel.</summary>
        public WorkItemCollection Query(int[] ids, int[] revisions, string wiql) => new WorkItemCollection(ids.Select((id, i) =>
        {
            try { return revisions[i] == -1 ? GetWorkItem(id) : GetWorkItem(id, revisions[i]); }
            catch (DeniedOrNotExistException) { return new WorkItem(this, null) { IsAccessDenied = true }; }
        }));
        /// <summary>
        /// Only each parameter's Id is used, so a Revision set in a BatchReadParameter is ignored
        /// here, whereas the library reads that revision.
        /// </summary>
        public WorkItemCollection Query(BatchReadParameterCollection batch, string wiql) => new Query(this, wiql, batch.Select(b => b.Id).ToArray()).RunQuery();
        public int QueryCount(string wiql) => new Query(this, wiql).RunCountQuery();
        public int QueryCount(string wiql, IDictionary context) => new Query(this, wiql, context).RunCountQuery();
        public BatchSaveError[] BatchSave(WorkItem[] items) => BatchSave(items, SaveFlags.None);
        /// <summary>
        /// The flags are ignored in this stub, whereas the library applies the merge that
        /// MergeLinks or MergeAll asks for.
        /// </summary>
        public BatchSaveError[] BatchSave(WorkItem[] items, SaveFlags flags)
        {
            var errors = new List<BatchSaveError>();
            foreach (var wi in items)
                try { wi.Save(); } catch (Exception e) { errors.Add(new BatchSaveError(wi, e)); }
            return errors.ToArray();
        }
        public IEnumerable<WorkItemOperationError> DestroyWorkItems(IEnumerable<int> ids) => ids.Where(i => !Backend.Destroy(i)).Select(i => new WorkItemOperationError(i, new DeniedOrNotExistException("TF26198"))).ToList();
        public QueryDefinition GetQueryDefinition(Guid id) => Backend.QueryDefinition(this, id) ?? throw new ArgumentException("TF237018: The query does not exist.");
        /// <summary>
        /// RefreshCache, ResetCachedData and SyncToCache do nothing here, while the library reloads
        /// or updates its cached metadata from the server.
        /// </summary>
        public void RefreshCache() { }
        public void RefreshCache(bool force) { }
        public void ResetCachedData() { }
        public void SyncToCache() { }
        /// <summary>The collection's global lists: a GLOBALLIST element (name) of LISTITEM elements (value) for each.</summary>
        public System.Xml.XmlDocument ExportGlobalLists()
        {
            var d = new System.Xml.XmlDocument();
            d.LoadXml("<gl:GLOBALLISTS xmlns:gl=\"http://schemas.microsoft.com/VisualStudio/2005/workitemtracking/globallists\" />");
            foreach (var list in Backend.S.GlobalLists)
            {
                var e = (System.Xml.XmlElement)d.DocumentElement.AppendChild(d.CreateElement("GLOBALLIST"));
                e.SetAttribute("name", list.Name);
                foreach (var item in list.Items) ((System.Xml.XmlElement)e.AppendChild(d.CreateElement("LISTITEM"))).SetAttribute("value", item);
            }
            return d;
        }
        /// <summary>The work items of the ids as they were at asOf.</summary>
        public WorkItemCollection Query(int[] ids, string wiql, DateTime asOf) => new WorkItemCollection(ids.Select(id => Backend.Load(this, id, asOf)).Where(w => w != null));
    }
    [Flags] public enum SaveFlags { None = 0, MergeLinks = 1, MergeAll = 3 }
    /// <summary>Counts the calls the store made to the host and the time they took (ms).</summary>
    public class WorkItemStoreDiagnostics { public int RoundTripCount { get; internal set; } public long RoundTripTime { get; internal set; } }

    public class DeniedOrNotExistException : Exception { public DeniedOrNotExistException(string m) : base(m) { } }
    public class WorkItemTypeDeniedOrNotExistException : Exception { public WorkItemTypeDeniedOrNotExistException(string m) : base(m) { } }
    public class ValidationException : Exception { public ValidationException(string m) : base(m) { } }
    public class WorkItemLinkValidationException : ValidationException
    {
        public WorkItemLinkValidationException(string m, LinkValidationExceptionType type = LinkValidationExceptionType.Unknown) : base(m) { ExceptionType = type; }
        public LinkValidationExceptionType ExceptionType { get; }
    }
    public class BatchSaveError
    {
        public BatchSaveError(WorkItem wi, Exception e) { WorkItem = wi; Exception = e; }
        public WorkItem WorkItem { get; }
        public Exception Exception { get; }
    }
    public class WorkItemOperationError
    {
        public WorkItemOperationError(int id, Exception e) { Id = id; Exception = e; }
        public int Id { get; }
        public Exception Exception { get; }
    }
    public class BatchReadParameter { public BatchReadParameter(int id) { Id = id; } public BatchReadParameter(int id, int rev) : this(id) { Revision = rev; } public int Id { get; } public int Revision { get; } public int ProjectHint { get; set; } }
    public class BatchReadParameterCollection : List<BatchReadParameter> { }

    public class ReadOnlyList<T> : IEnumerable<T>
    {
        protected readonly List<T> Items;
        public ReadOnlyList(IEnumerable<T> items) { Items = items.ToList(); }
        public int Count => Items.Count;
        public T this[int i] => Items[i];
        public bool Contains(T t) => Items.Contains(t);
        public int IndexOf(T t) => Items.IndexOf(t);
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }

    public class WorkItemCollection : ReadOnlyList<WorkItem>
    {
        public WorkItemCollection(IEnumerable<WorkItem> items, Query q = null) : base(items) { Query = q; }
        public Query Query { get; }
        public int PageSize { get; set; } = 50;
    }

    public class Project
    {
        internal Project(WorkItemStore store, string name) { Store = store; Name = name; }
        public WorkItemStore Store { get; }
        public string Name { get; }
        /// <summary>
        /// Id is computed from the hash code of the project name here, not taken from the server as
        /// the library does.
        /// </summary>
        public int Id => Math.Abs(Name.GetHashCode() % 10000);
        public Guid Guid => Store.Backend.ProjectGuid(Name);
        public Uri Uri => new Uri("vstfs:///Classification/TeamProject/" + Guid);
        public WorkItemTypeCollection WorkItemTypes => new WorkItemTypeCollection(Store.Backend.TypeNames(Name).Select(t => new WorkItemType(this, t)));
        public NodeCollection AreaRootNodes => Store.Backend.Nodes(this, "Area");
        public NodeCollection IterationRootNodes => Store.Backend.Nodes(this, "Iteration");
        public QueryHierarchy QueryHierarchy => Store.Backend.Queries(this);
        public Uri AreaRootNodeUri => new Uri("vstfs:///Classification/Node/" + Store.Backend.NodeId(this, Name, "Area"));
        /// <summary>
        /// Every rights flag is fixed at true in this stub, unlike the library, where they reflect
        /// the caller's permissions on the project.
        /// </summary>
        public bool HasWorkItemReadRights => true; public bool HasWorkItemWriteRights => true;
        public bool HasWorkItemReadRightsRecursive => true; public bool HasWorkItemWriteRightsRecursive => true;
        public CategoryCollection Categories => new CategoryCollection(Store.Backend.Categories(this));
        public override string ToString() => Name;
    }
    public class ProjectCollection : ReadOnlyList<Project>
    {
        public ProjectCollection(IEnumerable<Project> p) : base(p) { }
        public Project this[string name] => Items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("TF26027: project " + name);
        public bool Contains(string name) => Items.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }
    public class Category
    {
        public Category(string name, string refName, IEnumerable<WorkItemType> types) { Name = name; ReferenceName = refName; WorkItemTypes = new WorkItemTypeCollection(types); DefaultWorkItemType = WorkItemTypes.FirstOrDefault(); }
        public string Name { get; } public string ReferenceName { get; }
        public WorkItemTypeCollection WorkItemTypes { get; }
        public WorkItemType DefaultWorkItemType { get; }
    }
    public class CategoryCollection : ReadOnlyList<Category>
    {
        public CategoryCollection(IEnumerable<Category> c) : base(c) { }
        public Category this[string refName] => Items.FirstOrDefault(c => c.ReferenceName == refName || c.Name == refName);
        public bool Contains(string refName) => this[refName] != null;
    }

    public class Node
    {
        public Node(int id, string name, string path, Node parent, Uri uri = null) { Id = id; Name = name; Path = path; ParentNode = parent; Uri = uri ?? new Uri("vstfs:///Classification/Node/" + id); }
        public int Id { get; } public string Name { get; } public string Path { get; } public Node ParentNode { get; } public Uri Uri { get; }
        public NodeCollection ChildNodes { get; } = new NodeCollection();
        public bool HasChildNodes => ChildNodes.Count > 0;
        public bool IsAreaNode { get; set; }
        public bool IsIterationNode => !IsAreaNode;
        /// <summary>
        /// As on Project, these rights flags are always true here, while the library reflects the
        /// caller's permissions on the node.
        /// </summary>
        public bool HasWorkItemReadRights => true; public bool HasWorkItemWriteRights => true;
        public bool HasWorkItemReadRightsRecursive => true; public bool HasWorkItemWriteRightsRecursive => true;
        /// <summary>The node under this one at the relative path ("a\b"), or with the id.</summary>
        public Node FindNodeInSubTree(string path) => path.Split('\\').Aggregate(this, (n, part) => n.ChildNodes[part]);
        public Node FindNodeInSubTree(int id) => ChildNodes.GetById(id) ?? throw new ArgumentException("TF26208: node " + id);
    }
    public class NodeCollection : ReadOnlyList<Node>
    {
        public NodeCollection() : base(new Node[0]) { }
        internal void Add(Node n) => Items.Add(n);
        public Node this[string name] => Items.FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException(name);
        public Node GetById(int id) => Items.Select(n => n.Id == id ? n : n.ChildNodes.GetById(id)).FirstOrDefault(n => n != null);
    }

    public class WorkItemType
    {
        internal WorkItemType(Project p, string name) { Project = p; Name = name; }
        public Project Project { get; } public string Name { get; }
        public WorkItemStore Store => Project.Store;
        public string Description => Store.Backend.TypeDescription(Project.Name, Name);
        public FieldDefinitionCollection FieldDefinitions => new FieldDefinitionCollection(Store.Backend.FieldDefinitions(this));
        public string DisplayForm => Store.Backend.TypeForm(Project.Name, Name);
        /// <summary>
        /// includeGlobalLists is ignored here, so no global lists are written into the export,
        /// unlike the library, which adds the lists the type uses when it is true.
        /// </summary>
        public System.Xml.XmlDocument Export(bool includeGlobalLists)
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml("<witd:WITD application=\"Work item type editor\" version=\"1.0\" xmlns:witd=\"http://schemas.microsoft.com/VisualStudio/2008/workitemtracking/typedef\"><WORKITEMTYPE name=\"" + System.Security.SecurityElement.Escape(Name) + "\"><FIELDS>"
                + string.Concat(FieldDefinitions.Select(f => "<FIELD name=\"" + System.Security.SecurityElement.Escape(f.Name) + "\" refname=\"" + f.ReferenceName + "\" type=\"" + f.FieldType + "\" />"))
                + "</FIELDS><FORM>" + DisplayForm + "</FORM></WORKITEMTYPE></witd:WITD>");
            return doc;
        }
        public WorkItem NewWorkItem() => new WorkItem(this);
        public override string ToString() => Name;
    }
    public class WorkItemTypeCollection : ReadOnlyList<WorkItemType>
    {
        public WorkItemTypeCollection(IEnumerable<WorkItemType> t) : base(t) { }
        public WorkItemType this[string name] => Items.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new WorkItemTypeDeniedOrNotExistException("TF237090: " + name);
        public bool Contains(string name) => Items.Any(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class AllowedValuesCollection : ReadOnlyList<string>
    {
        public AllowedValuesCollection(IEnumerable<string> v) : base(v ?? new string[0]) { }
    }
    public class FieldDefinition
    {
        public FieldDefinition(string name, string refName, FieldType type, bool editable = true, IEnumerable<string> allowed = null, int id = 0)
        { Name = name; ReferenceName = refName; FieldType = type; IsEditable = editable; AllowedValues = new AllowedValuesCollection(allowed); Id = id; }
        public int Id { get; } public string Name { get; } public string ReferenceName { get; } public FieldType FieldType { get; }
        public bool IsEditable { get; } public bool IsComputed => !IsEditable; public bool IsCoreField => ReferenceName.StartsWith("System.");
        /// <summary>
        /// IsQueryable is fixed at true and IsIndexed at false here, while the library reads both
        /// from the field's definition on the server.
        /// </summary>
        public bool IsQueryable => true; public bool IsIndexed => false; public bool IsLongText => FieldType == FieldType.Html || FieldType == FieldType.PlainText || FieldType == FieldType.History;
        public bool IsIdentity => FieldType == FieldType.Identity; public bool CanSortBy => !IsLongText;
        public AllowedValuesCollection AllowedValues { get; }
        public Type SystemType => FieldType == FieldType.Integer ? typeof(int) : FieldType == FieldType.Double ? typeof(double) : FieldType == FieldType.DateTime ? typeof(DateTime) : FieldType == FieldType.Boolean ? typeof(bool) : typeof(string);
        /// <summary>
        /// HelpText is always empty in this stub, unlike the library, which gives the help text
        /// defined for the field.
        /// </summary>
        public string HelpText => "";
        /// <summary>Numbers and dates are measures and dimensions of the warehouse; long text is not reported.</summary>
        public bool IsReportable => !IsLongText;
    }
    public class FieldDefinitionCollection : ReadOnlyList<FieldDefinition>
    {
        public FieldDefinitionCollection(IEnumerable<FieldDefinition> f) : base(f) { }
        public FieldDefinition this[string name] => TryGet(name) ?? throw new FieldDefinitionNotExistException("TF26026: " + name);
        public FieldDefinition TryGetByName(string name) => TryGet(name);
        FieldDefinition TryGet(string name) => Items.FirstOrDefault(f => string.Equals(f.ReferenceName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        public bool Contains(string name) => TryGet(name) != null;
        public bool Contains(int id) => Items.Any(f => f.Id == id);
        public FieldDefinition GetById(int id) => Items.FirstOrDefault(f => f.Id == id) ?? throw new FieldDefinitionNotExistException("TF26026: field " + id);
        public int IndexOf(FieldDefinition f) => Items.IndexOf(f);
    }
    public class FieldDefinitionNotExistException : Exception { public FieldDefinitionNotExistException(string m) : base(m) { } }
}
