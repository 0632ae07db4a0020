// Stands in for Microsoft.TeamFoundation.WorkItemTracking.WebApi.WorkItemTrackingHttpClient: work items, revisions, WIQL,
// stored queries, attachments, types, fields and link types, read from and written to the AzureDevOpsStandIn store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AzureDevOpsStandIn;
using Microsoft.TeamFoundation.Core.WebApi.Types;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;
using Microsoft.VisualStudio.Services.WebApi.Patch;
using Microsoft.VisualStudio.Services.WebApi.Patch.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.WebApi
{
    public partial class WorkItemTrackingHttpClient : VssHttpClientBase
    {
        public WorkItemTrackingHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }

        static readonly DateTime MaxRevised = new DateTime(9999, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        static VssServiceException NotFound(int id) => new VssServiceException("TF401232: Work item " + id + " does not exist, or you do not have permissions to read it.");

        /// <summary>A work item as the service returns it: one revision's fields, and its relations when expanded.</summary>
        public static WorkItem ToWorkItem(WorkItemRecord w, RevisionRecord r, WorkItemExpand? expand = null, IEnumerable<string> fields = null)
        {
            var next = w.Revisions.FirstOrDefault(x => x.Rev == r.Rev + 1);
            var f = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in r.Fields) if (fields == null || fields.Contains(kv.Key, StringComparer.OrdinalIgnoreCase)) f[kv.Key] = kv.Value is long l && l <= int.MaxValue && l >= int.MinValue ? (int)l : kv.Value;
            if (fields == null) f["System.RevisedDate"] = next?.ChangedDate ?? MaxRevised;
            var wi = new WorkItem { Id = w.Id, Rev = r.Rev, Fields = f, Url = HostStore.WorkItemUrl(w.Id) };
            if (expand == WorkItemExpand.Relations || expand == WorkItemExpand.All)
                wi.Relations = r.Relations.Select(ToRelation).ToList();
            wi.Links = new ReferenceLinks(); wi.Links.AddLink("self", wi.Url); wi.Links.AddLink("html", HostStore.BaseUrl + "_workitems/edit/" + w.Id);
            return wi;
        }
        /// <summary>A relation as the service returns it: a work item link's attributes name its link end ("Child", "Tested By").</summary>
        static WorkItemRelation ToRelation(RelationRecord x)
        {
            var a = new Dictionary<string, object>(x.Attributes);
            var l = x.TargetId == 0 ? null : HostStore.Current.FindLinkType(x.Rel.Replace("-Forward", "").Replace("-Reverse", ""));
            if (l != null && !a.ContainsKey("name")) a["name"] = x.Rel.EndsWith("-Reverse") ? l.OppositeName : l.Name;
            return new WorkItemRelation { Rel = x.Rel, Url = x.Url ?? HostStore.WorkItemUrl(x.TargetId), Attributes = a };
        }
        WorkItemRecord Get(int id) => Store.GetWorkItem(id) ?? throw NotFound(id);
        static RevisionRecord At(WorkItemRecord w, DateTime? asOf) => w.AsOf(asOf) ?? throw NotFound(w.Id);

        // ---- read ----
        public Task<WorkItem> GetWorkItemAsync(int id, IEnumerable<string> fields = null, DateTime? asOf = null, WorkItemExpand? expand = null, object userState = null) =>
            Call(_ => { var w = Get(id); return ToWorkItem(w, At(w, asOf), expand, fields); });
        public Task<WorkItem> GetWorkItemAsync(string project, int id, IEnumerable<string> fields = null, DateTime? asOf = null, WorkItemExpand? expand = null, object userState = null) => GetWorkItemAsync(id, fields, asOf, expand, userState);
        public Task<WorkItem> GetWorkItemAsync(Guid project, int id, IEnumerable<string> fields = null, DateTime? asOf = null, WorkItemExpand? expand = null, object userState = null) => GetWorkItemAsync(id, fields, asOf, expand, userState);
        /// <summary>
        /// Any number of ids is accepted here, unlike the service, which rejects a request for more
        /// than 200 work items.
        /// </summary>
        public Task<List<WorkItem>> GetWorkItemsAsync(IEnumerable<int> ids, IEnumerable<string> fields = null, DateTime? asOf = null, WorkItemExpand? expand = null, WorkItemErrorPolicy? errorPolicy = null, object userState = null) => Call(_ =>
            ids.Select(id =>
            {
                var w = Store.GetWorkItem(id); var r = w?.AsOf(asOf);
                if (r == null) { if (errorPolicy == WorkItemErrorPolicy.Omit) return null; throw NotFound(id); }
                return ToWorkItem(w, r, expand, fields);
            }).ToList());
        public Task<List<WorkItem>> GetWorkItemsAsync(string project, IEnumerable<int> ids, IEnumerable<string> fields = null, DateTime? asOf = null, WorkItemExpand? expand = null, WorkItemErrorPolicy? errorPolicy = null, object userState = null) => GetWorkItemsAsync(ids, fields, asOf, expand, errorPolicy, userState);
        public Task<List<WorkItem>> GetRevisionsAsync(int id, int? top = null, int? skip = null, WorkItemExpand? expand = null, object userState = null) =>
            Call(_ => { var w = Get(id); return w.Revisions.Skip(skip ?? 0).Take(top ?? int.MaxValue).Select(r => ToWorkItem(w, r, expand)).ToList(); });
        public Task<WorkItem> GetRevisionAsync(int id, int revisionNumber, WorkItemExpand? expand = null, object userState = null) =>
            Call(_ => { var w = Get(id); return ToWorkItem(w, w.Revisions.FirstOrDefault(r => r.Rev == revisionNumber) ?? throw new VssServiceException("TF401235: Revision " + revisionNumber + " of work item " + id + " does not exist."), expand); });
        public Task<List<WorkItemUpdate>> GetUpdatesAsync(int id, int? top = null, int? skip = null, object userState = null) =>
            Call(_ => { var w = Get(id); return w.Revisions.Select(r => Update(w, r)).Skip(skip ?? 0).Take(top ?? int.MaxValue).ToList(); });
        /// <summary>
        /// A missing update number makes First throw InvalidOperationException here, not the
        /// VssServiceException that the service's not-found answer gives.
        /// </summary>
        public Task<WorkItemUpdate> GetUpdateAsync(int id, int updateNumber, object userState = null) => Call(_ => { var w = Get(id); return Update(w, w.Revisions.First(r => r.Rev == updateNumber)); });

        WorkItemUpdate Update(WorkItemRecord w, RevisionRecord r)
        {
            var prev = w.Revisions.FirstOrDefault(x => x.Rev == r.Rev - 1);
            var u = new WorkItemUpdate { Id = r.Rev, WorkItemId = w.Id, Rev = r.Rev, RevisedDate = r.ChangedDate, RevisedBy = new IdentityRef(Store.FindUser(Convert.ToString(r["System.ChangedBy"]))), Fields = new Dictionary<string, WorkItemFieldUpdate>() };
            foreach (var k in r.Fields.Keys.Union(prev?.Fields.Keys ?? Enumerable.Empty<string>()))
            {
                var o = prev?[k]; var n = r[k];
                if (!Equals(o, n) || k == "System.History" && n != null) u.Fields[k] = new WorkItemFieldUpdate { OldValue = o, NewValue = n };
            }
            bool Same(RelationRecord a, RelationRecord b) => a.Rel == b.Rel && a.TargetId == b.TargetId && a.Url == b.Url;
            var before = prev?.Relations ?? new List<RelationRecord>();
            var added = r.Relations.Where(x => !before.Any(y => Same(x, y))).Select(ToRelation).ToList();
            var removed = before.Where(x => !r.Relations.Any(y => Same(x, y))).Select(ToRelation).ToList();
            if (added.Count + removed.Count > 0) u.Relations = new WorkItemRelationUpdates { Added = added.Count > 0 ? added : null, Removed = removed.Count > 0 ? removed : null };
            return u;
        }

        // ---- write ----
        public Task<WorkItem> UpdateWorkItemAsync(JsonPatchDocument document, int id, bool? validateOnly = null, bool? bypassRules = null, bool? suppressNotifications = null, WorkItemExpand? expand = null, object userState = null) =>
            Call(u => Save(document, id, null, null, u, validateOnly == true));
        public Task<WorkItem> UpdateWorkItemAsync(JsonPatchDocument document, string project, int id, bool? validateOnly = null, bool? bypassRules = null, bool? suppressNotifications = null, WorkItemExpand? expand = null, object userState = null) =>
            UpdateWorkItemAsync(document, id, validateOnly, bypassRules, suppressNotifications, expand, userState);
        public Task<WorkItem> CreateWorkItemAsync(JsonPatchDocument document, string project, string type, bool? validateOnly = null, bool? bypassRules = null, bool? suppressNotifications = null, WorkItemExpand? expand = null, object userState = null) =>
            Call(u => Save(document, 0, Project(project).Name, type, u, validateOnly == true));
        public Task<WorkItem> CreateWorkItemAsync(JsonPatchDocument document, Guid project, string type, bool? validateOnly = null, bool? bypassRules = null, bool? suppressNotifications = null, WorkItemExpand? expand = null, object userState = null) =>
            CreateWorkItemAsync(document, project.ToString(), type, validateOnly, bypassRules, suppressNotifications, expand, userState);
        /// <summary>
        /// Only Id, DeletedBy and DeletedDate are filled in the result, while the service also
        /// reports the item's project, type and name. A delete without destroy only flags the
        /// record, where the service moves the item to its recycle bin.
        /// </summary>
        public Task<WorkItemDelete> DeleteWorkItemAsync(int id, bool? destroy = null, object userState = null) => Call(u =>
        {
            var w = Get(id);
            if (destroy == true) Store.WorkItems.Remove(w); else w.Deleted = true;
            Store.Save();
            return new WorkItemDelete { Id = id, DeletedBy = u.IdentityName, DeletedDate = DateTime.UtcNow };
        });

        static object Plain(object v)
        {
            if (v is JValue jv) return jv.Value;
            if (v is JToken) return v;
            if (v is int i) return (long)i;
            return v;
        }

        /// <summary>Applies a JSON patch (/fields/…, /relations/-, /relations/N, /rev tests) as one new revision.</summary>
        WorkItem Save(JsonPatchDocument doc, int id, string project, string type, UserRecord user, bool validateOnly)
        {
            var w = id > 0 ? Get(id) : null;
            var cur = w?.Current;
            var fields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var add = new List<RelationRecord>(); var remove = new List<RelationRecord>();
            var changed = cur?.Relations.Select(r => r.Clone()).ToList();
            foreach (var op in doc)
            {
                var path = op.Path ?? "";
                if (path.StartsWith("/fields/", StringComparison.OrdinalIgnoreCase))
                {
                    var name = path.Substring(8);
                    if (op.Operation == Operation.Test) { if (!Equals(Convert.ToString(cur?[name]), Convert.ToString(Plain(op.Value)))) throw new VssServiceException("TF401320: Test operation failed for field " + name + "."); continue; }
                    if (Store.FindField(name) == null) throw new VssServiceException("TF51535: Cannot find field " + name + ".");
                    fields[name] = op.Operation == Operation.Remove ? null : Plain(op.Value);
                }
                else if (path.Equals("/rev", StringComparison.OrdinalIgnoreCase))
                {
                    if (op.Operation == Operation.Test && cur != null && Convert.ToInt32(Plain(op.Value)) != cur.Rev) throw new VssServiceException("VS403351: The work item has been updated since it was read (TF26071).");
                }
                else if (path.StartsWith("/relations/", StringComparison.OrdinalIgnoreCase))
                {
                    var rest = path.Substring(11).Split('/');
                    if (rest[0] == "-" && op.Operation == Operation.Add)
                    {
                        var o = JObject.FromObject(op.Value);
                        var rel = new RelationRecord { Rel = (string)o["rel"] ?? (string)o["Rel"], Url = (string)o["url"] ?? (string)o["Url"] };
                        var attrs = (o["attributes"] ?? o["Attributes"]) as JObject;
                        if (attrs != null) foreach (var p in attrs.Properties()) rel.Attributes[p.Name] = Plain(p.Value);
                        var marker = "/_apis/wit/workItems/";
                        var at = rel.Url?.IndexOf(marker, StringComparison.OrdinalIgnoreCase) ?? -1;
                        if (at >= 0) rel.TargetId = int.Parse(rel.Url.Substring(at + marker.Length).TrimEnd('/'));
                        if (cur != null && rel.TargetId != 0 && cur.Relations.Any(x => x.Rel == rel.Rel && x.TargetId == rel.TargetId))
                            throw new VssServiceException("TF201035: The link to work item " + rel.TargetId + " already exists.");
                        add.Add(rel);
                    }
                    else if (int.TryParse(rest[0], out var index) && changed != null && index < changed.Count)
                    {
                        if (op.Operation == Operation.Remove) remove.Add(changed[index]);
                        else if (rest.Length == 3 && rest[1] == "attributes") { changed[index].Attributes[rest[2]] = Plain(op.Value); remove.Add(cur.Relations[index]); add.Add(changed[index]); }
                    }
                    else throw new VssServiceException("TF401349: Invalid relation path " + path + ".");
                }
            }
            var t = Store.FindType(project ?? Convert.ToString(cur["System.TeamProject"]), type ?? Convert.ToString(cur["System.WorkItemType"])) ?? throw new VssServiceException("TF401326: Invalid work item type " + type + ".");
            foreach (var req in t.Required)
                if ((fields.TryGetValue(req, out var v) ? v : cur?[req]) is null || Convert.ToString(fields.TryGetValue(req, out v) ? v : cur?[req]) == "")
                    throw new VssServiceException("TF401320: Rule Error for field " + Store.FindField(req)?.Name + ". Error code: Required, HasValues, LimitedToValues, AllowsOldValue, InvalidEmpty.");
            if (fields.TryGetValue("System.State", out var st) && st != null && !t.States.Contains(Convert.ToString(st)))
                throw new VssServiceException("TF401320: Rule Error for field State. Error code: LimitedToValues, InvalidListValue.");
            // With validateOnly, an existing item comes back as its current revision without the
            // patch applied, and a new one as the bare patched fields with no id. The service
            // instead returns the item as it would be after the change.
            if (validateOnly) return cur == null ? new WorkItem { Fields = fields } : ToWorkItem(w, cur, WorkItemExpand.All);
            var saved = Store.Update(id, t.Name, project ?? t.Project, fields, add, remove, user.IdentityName);
            return ToWorkItem(saved, saved.Current, WorkItemExpand.All);
        }

        // ---- attachments ----
        public Task<AttachmentReference> CreateAttachmentAsync(Stream uploadStream, string fileName = null, string uploadType = null, string areaPath = null, object userState = null) => Call(_ =>
        {
            // uploadType and areaPath are ignored, so every upload is read whole and stored in one
            // step. A chunked upload type does not start a chunked upload as it does on the
            // service.
            var ms = new MemoryStream(); uploadStream.CopyTo(ms);
            var a = Store.AddAttachment(fileName ?? "attachment", ms.ToArray());
            return new AttachmentReference { Id = a.Id, Url = HostStore.AttachmentUrl(a.Id) };
        });
        public Task<AttachmentReference> CreateAttachmentAsync(Stream uploadStream, string project, string fileName, string uploadType = null, string areaPath = null, object userState = null) => CreateAttachmentAsync(uploadStream, fileName, uploadType, areaPath, userState);
        public Task<Stream> GetAttachmentContentAsync(Guid id, string fileName = null, bool? download = null, object userState = null) => Call(_ => (Stream)new MemoryStream(Store.AttachmentContent(id)));
        public Task<Stream> GetAttachmentContentAsync(string project, Guid id, string fileName = null, bool? download = null, object userState = null) => GetAttachmentContentAsync(id, fileName, download, userState);

        // ---- WIQL and stored queries ----
        public Task<WorkItemQueryResult> QueryByWiqlAsync(Wiql wiql, string project = null, bool? timePrecision = null, int? top = null, object userState = null) =>
            Call(u => Run(wiql.Query, project == null ? null : Project(project).Name, u, top));
        public Task<WorkItemQueryResult> QueryByWiqlAsync(Wiql wiql, Guid project, bool? timePrecision = null, int? top = null, object userState = null) => QueryByWiqlAsync(wiql, project.ToString(), timePrecision, top, userState);
        public Task<WorkItemQueryResult> QueryByWiqlAsync(Wiql wiql, TeamContext teamContext, bool? timePrecision = null, int? top = null, object userState = null) => QueryByWiqlAsync(wiql, teamContext.Project ?? teamContext.ProjectId?.ToString(), timePrecision, top, userState);
        public Task<WorkItemQueryResult> QueryByIdAsync(Guid project, Guid id, bool? timePrecision = null, int? top = null, object userState = null) => QueryByIdAsync(project.ToString(), id, timePrecision, top, userState);
        /// <summary>
        /// The project argument is not used here: the stored query runs in the project it was saved
        /// in, whereas the service looks the query up within the named project.
        /// </summary>
        public Task<WorkItemQueryResult> QueryByIdAsync(string project, Guid id, bool? timePrecision = null, int? top = null, object userState = null) => Call(u =>
        {
            var q = Store.Queries.FirstOrDefault(x => x.Id == id && !x.IsFolder) ?? throw new VssServiceException("TF401243: The query " + id + " does not exist.");
            return Run(q.Wiql, q.Project, u, top);
        });
        public Task<WorkItemQueryResult> QueryByIdAsync(Guid id, bool? timePrecision = null, int? top = null, object userState = null) => QueryByIdAsync((string)null, id, timePrecision, top, userState);

        /// <summary>
        /// timePrecision is dropped before this point, and top only trims the store's result. The
        /// service's limit of 20000 work items for a query without top is not applied.
        /// </summary>
        WorkItemQueryResult Run(string wiql, string project, UserRecord u, int? top)
        {
            WiqlResult r;
            try { r = Store.Query(wiql, project, u); }
            catch (WiqlException e) { throw new VssServiceException(e.Message, e); }
            WorkItemReference Ref(int id) => id == 0 ? null : new WorkItemReference { Id = id, Url = HostStore.WorkItemUrl(id) };
            var res = new WorkItemQueryResult
            {
                AsOf = r.AsOf ?? DateTime.UtcNow, QueryResultType = r.IsLinkQuery ? QueryResultType.WorkItemLink : QueryResultType.WorkItem,
                QueryType = !r.IsLinkQuery ? QueryType.Flat : r.Mode.Equals("Recursive", StringComparison.OrdinalIgnoreCase) ? QueryType.Tree : QueryType.OneHop,
                Columns = r.Columns.Select(c => new WorkItemFieldReference { ReferenceName = c, Name = Store.FindField(c)?.Name ?? c }).ToList(),
                SortColumns = r.SortColumns.Select(c => new WorkItemQuerySortColumn { Field = new WorkItemFieldReference { ReferenceName = c.Field }, Descending = c.Desc }).ToList(),
            };
            if (r.IsLinkQuery) res.WorkItemRelations = r.Links.Take(top ?? int.MaxValue).Select(l => new WorkItemLink { Source = Ref(l.SourceId), Target = Ref(l.TargetId), Rel = l.LinkType }).ToList();
            else res.WorkItems = r.Ids.Take(top ?? int.MaxValue).Select(Ref).ToList();
            return res;
        }

        QueryHierarchyItem ToQueryItem(QueryRecord q, QueryExpand? expand, int depth)
        {
            var name = q.Path.Substring(q.Path.LastIndexOf('/') + 1);
            var children = Store.Queries.Where(c => c.Project == q.Project && c.Path.StartsWith(q.Path + "/") && c.Path.IndexOf('/', q.Path.Length + 1) < 0).ToList();
            return new QueryHierarchyItem
            {
                Id = q.Id, Name = name, Path = q.Path, IsFolder = q.IsFolder ? true : null, IsPublic = q.IsPublic, HasChildren = children.Count > 0, Url = HostStore.BaseUrl + "_apis/wit/queries/" + q.Id,
                Wiql = expand == QueryExpand.Wiql || expand == QueryExpand.All ? q.Wiql : null,
                QueryType = q.IsFolder ? null : q.QueryType == "tree" ? QueryType.Tree : q.QueryType == "oneHop" ? QueryType.OneHop : QueryType.Flat,
                Children = depth > 0 && children.Count > 0 ? children.Select(c => ToQueryItem(c, expand, depth - 1)).ToList() : null,
            };
        }
        /// <summary>
        /// includeDeleted is ignored here, while the service also lists deleted queries when it is
        /// true.
        /// </summary>
        public Task<List<QueryHierarchyItem>> GetQueriesAsync(string project, QueryExpand? expand = null, int? depth = null, bool? includeDeleted = null, object userState = null) =>
            Call(_ => { var p = Project(project); return Store.Queries.Where(q => q.Project == p.Name && !q.Path.Contains("/")).Select(q => ToQueryItem(q, expand, depth ?? 0)).ToList(); });
        public Task<List<QueryHierarchyItem>> GetQueriesAsync(Guid project, QueryExpand? expand = null, int? depth = null, bool? includeDeleted = null, object userState = null) => GetQueriesAsync(project.ToString(), expand, depth, includeDeleted, userState);
        public Task<QueryHierarchyItem> GetQueryAsync(string project, string query, QueryExpand? expand = null, int? depth = null, bool? includeDeleted = null, object userState = null) => Call(_ =>
        {
            var p = Project(project);
            var q = Store.Queries.FirstOrDefault(x => x.Project == p.Name && (x.Id.ToString() == query || string.Equals(x.Path, query, StringComparison.OrdinalIgnoreCase))) ?? throw new VssServiceException("TF401243: The query " + query + " does not exist.");
            return ToQueryItem(q, expand, depth ?? 0);
        });
        public Task<QueryHierarchyItem> GetQueryAsync(Guid project, string query, QueryExpand? expand = null, int? depth = null, bool? includeDeleted = null, object userState = null) => GetQueryAsync(project.ToString(), query, expand, depth, includeDeleted, userState);

        // ---- process: types, fields, link types, classification ----
        static FieldType TypeOf(string t) => Enum.TryParse<FieldType>(t, true, out var f) ? f : FieldType.String;
        public static WorkItemField ToField(FieldRecord f) => new WorkItemField { Name = f.Name, ReferenceName = f.ReferenceName, Type = TypeOf(f.Type), ReadOnly = f.ReadOnly, IsIdentity = f.Type == "Identity", IsPicklist = f.AllowedValues.Count > 0, Description = f.HelpText, Url = HostStore.BaseUrl + "_apis/wit/fields/" + f.ReferenceName };
        WorkItemType ToType(WorkItemTypeRecord t)
        {
            var fields = t.Fields.Select(Store.FindField).Where(f => f != null).Select(f => new WorkItemTypeFieldInstance { Name = f.Name, ReferenceName = f.ReferenceName, AlwaysRequired = t.Required.Contains(f.ReferenceName), AllowedValues = f.ReferenceName == "System.State" ? t.States.ToArray() : f.AllowedValues.ToArray(), HelpText = f.HelpText, Url = HostStore.BaseUrl + "_apis/wit/fields/" + f.ReferenceName, Field = new WorkItemFieldReference { Name = f.Name, ReferenceName = f.ReferenceName, Url = HostStore.BaseUrl + "_apis/wit/fields/" + f.ReferenceName } }).ToList();
            // ReferenceName is the type name without spaces, not the service's form (such as
            // Microsoft.VSTS.WorkItemTypes.UserStory) that the process client's RefName builds.
            // State colors and categories are fixed by position rather than read from the process:
            // the first state is Proposed, the last Completed and the rest InProgress, so New,
            // Active, Closed give Proposed, InProgress, Completed.
            return new WorkItemType
            {
                Name = t.Name, ReferenceName = t.Name.Replace(" ", ""), Description = t.Description, Color = t.Color, Fields = fields, FieldInstances = fields, XmlForm = FormXml(t),
                States = t.States.Select((s, i) => new WorkItemStateColor { Name = s, Color = i == 0 ? "b2b2b2" : i == t.States.Count - 1 ? "339933" : "007acc", Category = i == 0 ? "Proposed" : i == t.States.Count - 1 ? "Completed" : "InProgress" }).ToList(),
                Url = HostStore.BaseUrl + "_apis/wit/workItemTypes/" + Uri.EscapeDataString(t.Name),
            };
        }
        /// <summary>The type's form in the WITD FORM layout XML: one tab per page, one group per layout group.</summary>
        string FormXml(WorkItemTypeRecord t)
        {
            var x = new System.Text.StringBuilder("<FORM><Layout><TabGroup>");
            foreach (var page in t.Layout.GroupBy(k => k.Key.Split('/')[0]))
            {
                x.Append("<Tab Label=\"" + page.Key + "\">");
                foreach (var g in page) { x.Append("<Group Label=\"" + g.Key.Split('/')[1] + "\"><Column PercentWidth=\"100\">"); foreach (var f in g.Value) x.Append("<Control FieldName=\"" + f + "\" Type=\"FieldControl\" Label=\"" + Store.FindField(f)?.Name + "\" />"); x.Append("</Column></Group>"); }
                x.Append("</Tab>");
            }
            return x.Append("</TabGroup></Layout></FORM>").ToString();
        }
        WorkItemTypeRecord TypeRec(string project, string type) => Store.FindType(Project(project).Name, type) ?? throw new VssServiceException("TF401326: Invalid work item type " + type + ".");
        public Task<List<WorkItemType>> GetWorkItemTypesAsync(string project, object userState = null) => Call(_ => { var p = Project(project); return Store.WorkItemTypes.Where(t => t.Project == p.Name).Select(ToType).ToList(); });
        public Task<List<WorkItemType>> GetWorkItemTypesAsync(Guid project, object userState = null) => GetWorkItemTypesAsync(project.ToString(), userState);
        public Task<WorkItemType> GetWorkItemTypeAsync(string project, string type, object userState = null) => Call(_ => ToType(TypeRec(project, type)));
        public Task<WorkItemType> GetWorkItemTypeAsync(Guid project, string type, object userState = null) => GetWorkItemTypeAsync(project.ToString(), type, userState);
        public Task<List<WorkItemStateColor>> GetWorkItemTypeStatesAsync(string project, string type, object userState = null) => Call(_ => ToType(TypeRec(project, type)).States.ToList());
        public Task<List<WorkItemStateColor>> GetWorkItemTypeStatesAsync(Guid project, string type, object userState = null) => GetWorkItemTypeStatesAsync(project.ToString(), type, userState);
        public Task<List<WorkItemTypeFieldWithReferences>> GetWorkItemTypeFieldsWithReferencesAsync(string project, string type, WorkItemTypeFieldsExpandLevel? expand = null, object userState = null) =>
            Call(_ => ToType(TypeRec(project, type)).Fields.Select(f => new WorkItemTypeFieldWithReferences { Name = f.Name, ReferenceName = f.ReferenceName, AlwaysRequired = f.AlwaysRequired, HelpText = f.HelpText, Url = f.Url, AllowedValues = expand == WorkItemTypeFieldsExpandLevel.None ? null : f.AllowedValues.Cast<object>().ToArray() }).ToList());
        public Task<WorkItemTypeFieldWithReferences> GetWorkItemTypeFieldWithReferencesAsync(string project, string type, string field, WorkItemTypeFieldsExpandLevel? expand = null, object userState = null) =>
            GetWorkItemTypeFieldsWithReferencesAsync(project, type, expand, userState).ContinueWith(t => t.Result.FirstOrDefault(f => string.Equals(f.ReferenceName, field, StringComparison.OrdinalIgnoreCase)) ?? throw new VssServiceException("TF51535: Cannot find field " + field + "."));
        public Task<WorkItemTypeFieldWithReferences> GetWorkItemTypeFieldWithReferencesAsync(Guid project, string type, string field, WorkItemTypeFieldsExpandLevel? expand = null, object userState = null) => GetWorkItemTypeFieldWithReferencesAsync(project.ToString(), type, field, expand, userState);
        public Task<List<WorkItemField>> GetFieldsAsync(string project = null, object expand = null, object userState = null) => Call(_ => Store.Fields.Select(ToField).ToList());
        public Task<WorkItemField> GetFieldAsync(string fieldNameOrRefName, object userState = null) => Call(_ => ToField(Store.FindField(fieldNameOrRefName) ?? throw new VssServiceException("TF51535: Cannot find field " + fieldNameOrRefName + ".")));

        /// <summary>Link types by end: directional types give a -Forward and a -Reverse end; attachments and hyperlinks are resource links.</summary>
        public Task<List<WorkItemRelationType>> GetRelationTypesAsync(object userState = null) => Call(_ =>
        {
            var list = new List<WorkItemRelationType>();
            WorkItemRelationType T(string name, string refName, bool directional, string topology, bool forward, string opposite) => new WorkItemRelationType
            {
                Name = name, ReferenceName = refName, Url = HostStore.BaseUrl + "_apis/wit/workItemRelationTypes/" + refName,
                Attributes = new Dictionary<string, object> { ["usage"] = "workItemLink", ["editable"] = true, ["enabled"] = true, ["acyclic"] = topology == "Tree" || topology == "Dependency", ["directional"] = directional, ["singleTarget"] = topology == "Tree" && !forward, ["topology"] = topology.ToLowerInvariant(), ["oppositeEndReferenceName"] = opposite },
            };
            foreach (var l in Store.LinkTypes)
            {
                if (!l.Directional) { list.Add(T(l.Name, l.ReferenceName, false, l.Topology, true, l.ReferenceName)); continue; }
                list.Add(T(l.Name, l.ReferenceName + "-Forward", true, l.Topology, true, l.ReferenceName + "-Reverse"));
                list.Add(T(l.OppositeName, l.ReferenceName + "-Reverse", true, l.Topology, false, l.ReferenceName + "-Forward"));
            }
            foreach (var (n, r) in new[] { ("Attached File", "AttachedFile"), ("Hyperlink", "Hyperlink"), ("Artifact Link", "ArtifactLink") })
                list.Add(new WorkItemRelationType { Name = n, ReferenceName = r, Url = HostStore.BaseUrl + "_apis/wit/workItemRelationTypes/" + r, Attributes = new Dictionary<string, object> { ["usage"] = "resourceLink", ["editable"] = false, ["enabled"] = true } });
            return list;
        });
        public Task<List<WorkItemRelationType>> GetRelationTypesAsync(string project, object userState = null) => GetRelationTypesAsync(userState);
        public Task<List<WorkItemRelationType>> GetRelationTypesAsync(Guid project, object userState = null) => GetRelationTypesAsync(userState);

        /// <summary>The link feed: one entry per link added or removed, from the forward (or lower-id) side, in one batch.</summary>
        public Task<ReportingWorkItemLinksBatch> GetReportingLinksByLinkTypeAsync(string project, IEnumerable<string> linkTypes = null, IEnumerable<string> types = null, string continuationToken = null, DateTime? startDateTime = null, object userState = null) => Call(_ =>
        {
            // linkTypes filters the feed, but types, continuationToken and startDateTime are
            // ignored. The whole link history comes back in one batch with IsLastBatch true, while
            // the service pages it with continuation tokens and can start at a given date.
            var values = new List<WorkItemRelation>();
            var p = project == null ? null : Project(project).Name;
            foreach (var w in Store.WorkItems.Where(x => p == null || string.Equals(Convert.ToString(x.Current["System.TeamProject"]), p, StringComparison.OrdinalIgnoreCase)))
            {
                List<RelationRecord> before = new List<RelationRecord>();
                foreach (var r in w.Revisions)
                {
                    bool Own(RelationRecord x) => x.TargetId != 0 && (x.Rel.EndsWith("-Forward") || !x.Rel.EndsWith("-Reverse") && w.Id < x.TargetId);
                    void Emit(RelationRecord x, bool active)
                    {
                        var refName = x.Rel.EndsWith("-Forward") ? x.Rel.Substring(0, x.Rel.Length - 8) : x.Rel;
                        if (linkTypes != null && !linkTypes.Contains(refName)) return;
                        values.Add(new WorkItemRelation { Rel = refName, Url = HostStore.WorkItemUrl(x.TargetId), Attributes = new Dictionary<string, object> { ["sourceId"] = w.Id, ["targetId"] = x.TargetId, ["isActive"] = active, ["changedDate"] = r.ChangedDate } });
                    }
                    foreach (var x in r.Relations.Where(Own).Where(x => !before.Any(y => y.Rel == x.Rel && y.TargetId == x.TargetId))) Emit(x, true);
                    foreach (var x in before.Where(Own).Where(x => !r.Relations.Any(y => y.Rel == x.Rel && y.TargetId == x.TargetId))) Emit(x, false);
                    before = r.Relations;
                }
            }
            return new ReportingWorkItemLinksBatch { Values = values.OrderBy(v => (DateTime)v.Attributes["changedDate"]).ToList(), IsLastBatch = true, ContinuationToken = null };
        });

        WorkItemClassificationNode Node(NodeRecord n, int depth)
        {
            var kids = Store.Nodes.Where(c => c.StructureType == n.StructureType && c.Path.StartsWith(n.Path + "\\") && c.Path.IndexOf('\\', n.Path.Length + 1) < 0).ToList();
            return new WorkItemClassificationNode
            {
                Id = n.Id, Identifier = n.Identifier, Name = n.Path.Substring(n.Path.LastIndexOf('\\') + 1), Path = "\\" + n.Path, HasChildren = kids.Count > 0,
                StructureType = n.StructureType == "Area" ? TreeNodeStructureType.Area : TreeNodeStructureType.Iteration,
                Children = depth > 0 && kids.Count > 0 ? kids.Select(k => Node(k, depth - 1)).ToList() : null,
                Attributes = n.StartDate == null ? null : new Dictionary<string, object> { ["startDate"] = n.StartDate, ["finishDate"] = n.FinishDate },
                Url = HostStore.BaseUrl + "_apis/wit/classificationNodes/" + (n.StructureType == "Area" ? "Areas" : "Iterations") + "/" + n.Id,
            };
        }
        public Task<List<WorkItemClassificationNode>> GetRootNodesAsync(string project, int? depth = null, object userState = null) =>
            Call(_ => { var p = Project(project); return Store.Nodes.Where(n => n.Project == p.Name && n.Path == p.Name).Select(n => Node(n, depth ?? 0)).ToList(); });
        public Task<List<WorkItemClassificationNode>> GetRootNodesAsync(Guid project, int? depth = null, object userState = null) => GetRootNodesAsync(project.ToString(), depth, userState);
        public Task<WorkItemClassificationNode> GetClassificationNodeAsync(string project, TreeStructureGroup structureGroup, string path = null, int? depth = null, object userState = null) => Call(_ =>
        {
            var p = Project(project); var kind = structureGroup == TreeStructureGroup.Areas ? "Area" : "Iteration";
            var full = string.IsNullOrEmpty(path) ? p.Name : p.Name + "\\" + path.Trim('\\', '/').Replace('/', '\\');
            return Node(Store.Nodes.FirstOrDefault(n => n.StructureType == kind && string.Equals(n.Path, full, StringComparison.OrdinalIgnoreCase)) ?? throw new VssServiceException("VS402485: The node " + full + " does not exist."), depth ?? 0);
        });
        public Task<WorkItemClassificationNode> GetClassificationNodeAsync(Guid project, TreeStructureGroup structureGroup, string path = null, int? depth = null, object userState = null) => GetClassificationNodeAsync(project.ToString(), structureGroup, path, depth, userState);
    }
}
