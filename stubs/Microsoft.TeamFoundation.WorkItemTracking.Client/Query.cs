// Stands in for Microsoft.TeamFoundation.WorkItemTracking.Client's Query and the stored query hierarchy
// (TFS object model). WIQL is evaluated by the host stand-in's one WIQL evaluation (AzureDevOpsStandIn.WiqlQuery).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class Query
    {
        readonly IDictionary<string, object> context; readonly int[] ids;
        public Query(WorkItemStore store, string wiql) : this(store, wiql, (IDictionary)null) { }
        public Query(WorkItemStore store, string wiql, IDictionary context)
        {
            Store = store; QueryString = wiql;
            this.context = context?.Keys.Cast<object>().ToDictionary(k => k.ToString(), k => context[k]);
            parsed = AzureDevOpsStandIn.WiqlQuery.Parse(wiql, store.Backend.Macros(this.context));
        }
        public Query(WorkItemStore store, string wiql, int[] ids) : this(store, wiql) { this.ids = ids; }
        public Query(WorkItemStore store, string wiql, BatchReadParameterCollection batch) : this(store, wiql, batch.Select(b => b.Id).ToArray()) { }
        readonly AzureDevOpsStandIn.WiqlQuery parsed;
        public WorkItemStore Store { get; }
        public string QueryString { get; }
        public bool IsLinkQuery => parsed.IsLinkQuery;
        public bool IsTreeQuery => parsed.IsLinkQuery && parsed.Mode.Equals("Recursive", StringComparison.OrdinalIgnoreCase);
        public bool IsBatchReadMode => ids != null;
        public DisplayFieldList DisplayFieldList => new DisplayFieldList(parsed.Columns.Select(c => Store.FieldDefinitions.TryGetByName(c)).Where(f => f != null));
        public SortFieldList SortFieldList => new SortFieldList(parsed.Order.Select(o => new SortField(Store.FieldDefinitions.TryGetByName(o.Field), o.Desc ? SortType.Descending : SortType.Ascending)).Where(s => s.FieldDefinition != null));
        AzureDevOpsStandIn.WiqlResult Run()
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            try { return Store.Backend.Run(Store, QueryString, context, ids); }
            finally { Store.Diagnostics.RoundTripCount++; Store.Diagnostics.RoundTripTime += sw.ElapsedMilliseconds; }
        }

        public WorkItemCollection RunQuery()
        {
            if (IsLinkQuery) throw new InvalidOperationException("TF248021: You have specified a query string that is not valid when you use the query method for a flat list of work items.");
            var asOf = parsed.AsOf;
            return new WorkItemCollection((ids == null ? Run().Ids.AsEnumerable() : Run().Ids.OrderBy(i => Array.IndexOf(ids, i))).Select(i => Store.Backend.Load(Store, i, asOf)).Where(w => w != null), this);
        }
        public WorkItemLinkInfo[] RunLinkQuery()
        {
            if (!IsLinkQuery) throw new InvalidOperationException("TF248021: the query is not a link query.");
            var ends = Store.WorkItemLinkTypes.LinkTypeEnds;
            return Run().Links.Select(l => new WorkItemLinkInfo(l.SourceId, l.TargetId, l.LinkType != null && ends.TryGetByName(l.LinkType, out var e) ? e.Id : 0)).ToArray();
        }
        /// <summary>The ids a flat query selects, in its order.</summary>
        public int[] RunRegularQuery() => Run().Ids.ToArray();
        public int RunCountQuery() { var r = Run(); return r.IsLinkQuery ? r.Links.Count : r.Ids.Count; }
        /// <summary>
        /// BeginQuery and BeginLinkQuery start nothing here. The handle they return is already
        /// complete, and Cancel does nothing. The query runs synchronously inside EndQuery or
        /// EndLinkQuery, unlike the library, which runs it in the background and can cancel it.
        /// </summary>
        public ICancelableAsyncResult BeginQuery() => new AsyncQuery(this);
        public WorkItemCollection EndQuery(ICancelableAsyncResult r) => RunQuery();
        public ICancelableAsyncResult BeginLinkQuery() => new AsyncQuery(this);
        public WorkItemLinkInfo[] EndLinkQuery(ICancelableAsyncResult r) => RunLinkQuery();
        class AsyncQuery : ICancelableAsyncResult
        {
            public AsyncQuery(Query q) { } public object AsyncState => null; public System.Threading.WaitHandle AsyncWaitHandle => new System.Threading.ManualResetEvent(true);
            public bool CompletedSynchronously => true; public bool IsCompleted => true; public void Cancel() { }
        }
    }
    public interface ICancelableAsyncResult : IAsyncResult { void Cancel(); }
    public class DisplayFieldList : ReadOnlyList<FieldDefinition> { public DisplayFieldList(IEnumerable<FieldDefinition> f) : base(f) { } }
    public enum SortType { Ascending, Descending }
    public class SortField { public SortField(FieldDefinition f, SortType t) { FieldDefinition = f; SortType = t; } public FieldDefinition FieldDefinition { get; } public SortType SortType { get; } }
    public class SortFieldList : ReadOnlyList<SortField> { public SortFieldList(IEnumerable<SortField> s) : base(s) { } }

    public abstract class QueryItem
    {
        protected QueryItem(string name, Guid id) { Name = name; Id = id; }
        public string Name { get; set; }
        public Guid Id { get; }
        public QueryFolder Parent { get; internal set; }
        public Project Project => (this as QueryHierarchy)?.Project ?? Parent?.Project;
        public bool IsPersonal { get; set; }
        /// <summary>
        /// IsNew and IsDeleted are fixed at false in this stub, unlike the library, which reports
        /// items that were added or deleted but not yet saved.
        /// </summary>
        public bool IsNew => false;
        public bool IsDeleted => false;
        public bool IsRootNode => Parent == null;
        public string Path => Parent == null || Parent.Parent == null ? Name : Parent.Path + "/" + Name;
        /// <summary>
        /// Delete takes the item out of its folder at once here, whereas the library only marks it
        /// deleted until the hierarchy is saved.
        /// </summary>
        public void Delete() => Parent?.Remove(this);
    }
    public class QueryFolder : QueryItem, IEnumerable<QueryItem>
    {
        readonly List<QueryItem> items = new List<QueryItem>();
        public QueryFolder(string name) : this(name, Guid.NewGuid()) { }
        internal QueryFolder(string name, Guid id) : base(name, id) { }
        public int Count => items.Count;
        public QueryItem this[string name] => items.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("TF237018: " + name);
        public QueryItem this[Guid id] => items.FirstOrDefault(i => i.Id == id) ?? throw new ArgumentException("TF237018: " + id);
        public bool Contains(string name) => items.Any(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        public bool Contains(Guid id) => items.Any(i => i.Id == id);
        public void Add(QueryItem i) { i.Parent = this; items.Add(i); }
        internal void Remove(QueryItem i) => items.Remove(i);
        internal QueryItem Find(Guid id) => items.Select(i => i.Id == id ? i : (i as QueryFolder)?.Find(id)).FirstOrDefault(i => i != null);
        public IEnumerator<QueryItem> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
    public class QueryHierarchy : QueryFolder
    {
        readonly Project project;
        internal QueryHierarchy(Project p) : base(p.Name, Guid.Empty) { project = p; }
        public new Project Project => project;
        /// <summary>
        /// Save and Refresh do nothing in this stub, while the library sends the hierarchy's
        /// changes to the server and reloads it from there.
        /// </summary>
        public void Save() { }
        public void Refresh() { }
    }
    public class QueryDefinition : QueryItem
    {
        public QueryDefinition(string name, string wiql) : this(name, wiql, Guid.NewGuid()) { }
        internal QueryDefinition(string name, string wiql, Guid id) : base(name, id) { QueryText = wiql; }
        public string QueryText { get; set; }
        internal string QueryTypeText;
        public QueryType QueryType => QueryTypeText == "tree" ? QueryType.Tree : QueryTypeText == "oneHop" ? QueryType.OneHop : QueryType.List;
    }
}
