// Stands in for the server side of Microsoft.TeamFoundation.WorkItemTracking.Client: maps the object
// model's work items, links, types, nodes and stored queries to and from the host stand-in's store.
using System;
using System.Collections.Generic;
using System.Linq;
using AzureDevOpsStandIn;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    internal class OmBackend
    {
        readonly TfsTeamProjectCollection tpc;
        OmBackend(TfsTeamProjectCollection c) { tpc = c; }
        internal static OmBackend For(TfsTeamProjectCollection c) => new OmBackend(c);
        internal HostStore S => tpc.Store;
        internal string ChangedBy => tpc.User.IdentityName;

        public IEnumerable<string> ProjectNames() => S.ProjectsOf(tpc.DisplayName).Select(p => p.Name);
        public Guid ProjectGuid(string name) => S.FindProject(name)?.Id ?? Guid.Empty;
        public IEnumerable<string> TypeNames(string project) => S.WorkItemTypes.Where(t => t.Project == project).Select(t => t.Name);
        public string TypeDescription(string project, string type) => S.FindType(project, type)?.Description;
        public string TypeForm(string project, string type) =>
            "<Layout>" + string.Concat(S.FindType(project, type).Layout.Select(g => "<Group Label=\"" + g.Key + "\">" + string.Concat(g.Value.Select(f => "<Control FieldName=\"" + f + "\" Type=\"FieldControl\" Label=\"" + S.FindField(f)?.Name + "\" />")) + "</Group>")) + "</Layout>";
        public string InitialState(string project, string type) => S.FindType(project, type)?.States.FirstOrDefault();
        /// <summary>
        /// The action argument is ignored. The next state is simply the one after the current state
        /// in the type's state list, and null at the last state or an unknown state, whereas the
        /// real work item follows the workflow transition defined for that action.
        /// </summary>
        public string NextState(WorkItem w, string action)
        {
            var st = S.FindType(w.Project.Name, w.Type.Name).States; var i = st.IndexOf(w.State);
            return i >= 0 && i + 1 < st.Count ? st[i + 1] : null;
        }
        public bool IsRequired(WorkItem w, string field) => S.FindType(w.Project.Name, w.Type.Name)?.Required.Contains(field) == true;

        static FieldType TypeOf(string t) => t == "Identity" ? FieldType.String : Enum.TryParse<FieldType>(t, out var f) ? f : FieldType.String;
        /// <summary>The fields of a type, or of the whole collection when type is null.</summary>
        public IEnumerable<FieldDefinition> FieldDefinitions(WorkItemType type)
        {
            var names = type == null ? S.Fields.Select(f => f.ReferenceName) : S.FindType(type.Project.Name, type.Name).Fields;
            return names.Select(n => S.FindField(n)).Where(f => f != null)
                .Select(f => new FieldDefinition(f.Name, f.ReferenceName, TypeOf(f.Type), !f.ReadOnly, f.AllowedValues, S.Fields.IndexOf(f) + 1));
        }
        public IEnumerable<WorkItemLinkType> LinkTypes(WorkItemStore store) =>
            S.LinkTypes.Select((l, i) => new WorkItemLinkType(l.ReferenceName, l.Name, l.OppositeName, i + 1, l.Topology, l.Directional) { Store = store });
        public NodeCollection Nodes(Project p, string kind)
        {
            var all = S.Nodes.Where(n => n.Project == p.Name && n.StructureType == kind).OrderBy(n => n.Path.Length).ToList();
            var map = new Dictionary<string, Node>(StringComparer.OrdinalIgnoreCase);
            var roots = new NodeCollection();
            foreach (var n in all)
            {
                var cut = n.Path.LastIndexOf('\\');
                if (cut < 0) { map[n.Path] = null; continue; }
                map.TryGetValue(n.Path.Substring(0, cut), out var parent);
                var node = new Node(n.Id, n.Path.Substring(cut + 1), n.Path, parent) { IsAreaNode = kind == "Area" };
                (parent?.ChildNodes ?? roots).Add(node); map[n.Path] = node;
            }
            return roots;
        }
        public int NodeId(Project p, string path, string kind) => S.Nodes.FirstOrDefault(n => n.Project == p.Name && n.StructureType == kind && string.Equals(n.Path, path, StringComparison.OrdinalIgnoreCase))?.Id ?? 0;
        /// <summary>
        /// A category's display name is built from its reference name by text replacement, not read
        /// from the process configuration as on the server.
        /// </summary>
        public IEnumerable<Category> Categories(Project p) =>
            S.WorkItemTypes.Where(t => t.Project == p.Name && t.Category != null).GroupBy(t => t.Category)
                .Select(g => new Category(g.Key.Replace("Microsoft.", "").Replace("Category", " Category"), g.Key, g.Select(t => new WorkItemType(p, t.Name))));

        // ---- work items ----
        /// <summary>The work item as it is now, or as it was at asOf; null when it doesn't exist then.</summary>
        public WorkItem Load(WorkItemStore store, int id, DateTime? asOf)
        {
            lock (S)
            {
                var rec = S.GetWorkItem(id);
                var cur = rec?.AsOf(asOf?.ToUniversalTime());
                if (cur == null) return null;
                var project = new Project(store, (string)cur["System.TeamProject"]);
                var w = new WorkItem(store, new WorkItemType(project, (string)cur["System.WorkItemType"]));
                var revs = rec.Revisions.TakeWhile(r => r.Rev <= cur.Rev).ToList();
                // History is the comment a save adds: a loaded item starts with none (its revisions keep theirs).
                w.Values = Values(cur); w.Saved = Values(cur); w.Values.Remove("System.History"); w.Saved.Remove("System.History");
                w.RevisionValues = revs.Select(Values).ToList();
                var ends = store.WorkItemLinkTypes.LinkTypeEnds;
                // Walk the revisions: a relation present from one revision on is a link added then; gone later, removed then.
                var open = new Dictionary<string, Link>(); var links = new List<Link>(); var atts = new List<Attachment>();
                foreach (var r in revs)
                {
                    var keys = new HashSet<string>();
                    foreach (var rel in r.Relations)
                    {
                        var k = rel.Rel + "|" + rel.TargetId + "|" + rel.Url; keys.Add(k);
                        if (open.ContainsKey(k)) continue;
                        var l = ToLink(rel, ends, id);
                        if (l == null) continue;
                        l.AddedDate = ToLocal(r.ChangedDate); l.IsNew = false; open[k] = l; links.Add(l);
                    }
                    foreach (var k in open.Keys.Where(k => !keys.Contains(k)).ToList()) { open[k].RemovedDate = ToLocal(r.ChangedDate); open.Remove(k); }
                }
                foreach (var rel in cur.Relations.Where(x => x.Rel == "AttachedFile"))
                {
                    var gid = Guid.Parse(rel.Url.Substring(rel.Url.LastIndexOf('/') + 1));
                    var a = S.Attachments.FirstOrDefault(x => x.Id == gid);
                    atts.Add(new Attachment(null, Attr(rel, "name") ?? a?.FileName, Attr(rel, "comment")) { Uri = new Uri(rel.Url), FileGuid = gid.ToString(), IsSaved = true, Id = atts.Count + 1, AttachedTimeUtc = a?.Created ?? DateTime.MinValue, Content = null });
                }
                w.Links.Set(links, w); w.Attachments.Set(atts);
                return w;
            }
        }
        static DateTime ToLocal(DateTime d) => d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d;
        /// <summary>A revision's values as the object model answers them: identity fields hold the user's display name.</summary>
        Dictionary<string, object> Values(RevisionRecord r)
        {
            var d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in r.Fields) d[kv.Key] = kv.Value is long l && l <= int.MaxValue && l >= int.MinValue ? (int)l : kv.Value is DateTime t ? ToLocal(t) : IsIdentity(kv.Key) ? S.FindUser(kv.Value as string)?.DisplayName ?? kv.Value : kv.Value;
            return d;
        }
        bool IsIdentity(string field) => S.FindField(field)?.Type == "Identity";
        static string Attr(RelationRecord r, string k) => r.Attributes.TryGetValue(k, out var v) ? v?.ToString() : null;
        static Link ToLink(RelationRecord rel, WorkItemLinkTypeEndCollection ends, int id)
        {
            Link l;
            if (rel.TargetId != 0 && ends.TryGetByName(rel.Rel, out var end)) l = new RelatedLink(end, rel.TargetId) { SourceId = id };
            else if (rel.Rel == "Hyperlink") l = new Hyperlink(rel.Url);
            else if (rel.Rel == "ArtifactLink") l = new ExternalLink(new RegisteredLinkType(Attr(rel, "name") ?? "Fixed in Changeset"), rel.Url);
            else return null;
            l.Comment = Attr(rel, "comment"); l.IsLocked = Attr(rel, "isLocked") == "True";
            return l;
        }
        static RelationRecord ToRelation(Link l)
        {
            var r = l is RelatedLink rl ? new RelationRecord { Rel = rl.LinkTypeEnd.ImmutableName, TargetId = rl.RelatedWorkItemId, Url = HostStore.WorkItemUrl(rl.RelatedWorkItemId) }
                : l is Hyperlink h ? new RelationRecord { Rel = "Hyperlink", Url = h.Location }
                : new RelationRecord { Rel = "ArtifactLink", Url = ((ExternalLink)l).LinkedArtifactUri, Attributes = { ["name"] = ((ExternalLink)l).LinkType.Name } };
            if (!string.IsNullOrEmpty(l.Comment)) r.Attributes["comment"] = l.Comment;
            return r;
        }

        /// <summary>Writes the changed fields, the added and removed links and attachments as one new revision, then reloads the item.</summary>
        public void Save(WorkItem w)
        {
            if (!w.IsDirty) return;
            if (!w.IsNew && S.GetWorkItem(w.Id)?.Current.Rev > w.Rev)
                throw new ValidationException("TF237079: The work item has been changed by someone else since revision " + w.Rev + ". Refresh it and make your changes again.");
            var changed = w.Values.Where(kv => w.IsChanged(kv.Key, kv.Value)).ToDictionary(kv => kv.Key, kv => kv.Value);
            var add = w.Links.All.Where(l => l.IsNew && l.RemovedDate == Link.Active).Select(ToRelation).ToList();
            var remove = w.Links.All.Where(l => !l.IsNew && l.RemovedDate == DateTime.MinValue).Select(ToRelation).ToList();
            var pending = w.Attachments.Where(a => !a.IsSaved).ToList();
            foreach (var a in pending)
            {
                var rec = S.AddAttachment(a.Name, a.Content);
                a.FileGuid = rec.Id.ToString();
                add.Add(new RelationRecord { Rel = "AttachedFile", Url = HostStore.AttachmentUrl(rec.Id), Attributes = { ["name"] = a.Name, ["comment"] = a.Comment, ["resourceSize"] = a.Length } });
            }
            foreach (var a in w.Attachments.Removed) remove.Add(new RelationRecord { Rel = "AttachedFile", Url = a.Uri.ToString() });
            if (w.IsNew)
                foreach (var kv in w.Values) changed[kv.Key] = kv.Value;
            changed.Remove("System.Id"); changed.Remove("System.Rev");
            // The store keeps identities as "Display Name <email>".
            foreach (var k in changed.Keys.Where(IsIdentity).ToList()) changed[k] = S.FindUser(changed[k] as string)?.IdentityName ?? changed[k];
            try
            {
                var rec = S.Update(w.IsNew ? 0 : w.Id, w.Type.Name, w.Project.Name, changed, add, remove, ChangedBy);
                w.CopyFrom(Load(w.Store, rec.Id, null));
                // As on the host, an attachment just added stays the same object, now saved with its id and address.
                w.Attachments.Set(w.Attachments.Select(saved => pending.FirstOrDefault(a => a.FileGuid == saved.FileGuid) is Attachment a
                    ? Saved(a, saved) : saved).ToList());
            }
            catch (KeyNotFoundException e) { throw new ValidationException(e.Message); }
        }
        static Attachment Saved(Attachment a, Attachment saved)
        {
            a.Id = saved.Id; a.Uri = saved.Uri; a.AttachedTimeUtc = saved.AttachedTimeUtc; a.IsSaved = true;
            return a;
        }
        public bool Destroy(int id)
        {
            lock (S) { var w = S.GetWorkItem(id); if (w == null) return false; w.Deleted = true; S.Save(); return true; }
        }
        /// <summary>Every link the item ever had, with the dates it was added and removed.</summary>
        public IEnumerable<RelatedLink> LinkHistory(WorkItem w) => (Load(w.Store, w.Id, null)?.Links.All ?? new Link[0]).OfType<RelatedLink>();

        // ---- queries ----
        /// <summary>The macros a query resolves: the caller's context over @me and @project.</summary>
        public IDictionary<string, object> Macros(IDictionary<string, object> context)
        {
            var macros = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["me"] = tpc.User.IdentityName, ["project"] = "" };
            if (context != null) foreach (var kv in context) macros[kv.Key] = kv.Value;
            return macros;
        }
        public WiqlResult Run(WorkItemStore store, string wiql, IDictionary<string, object> context, int[] ids)
        {
            var res = WiqlQuery.Parse(wiql, Macros(context)).Run(S);
            if (ids != null && !res.IsLinkQuery) res.Ids = res.Ids.Where(ids.Contains).ToList();
            return res;
        }
        public QueryHierarchy Queries(Project p)
        {
            var root = new QueryHierarchy(p);
            var folders = new Dictionary<string, QueryFolder>(StringComparer.OrdinalIgnoreCase) { [""] = root };
            foreach (var q in S.Queries.Where(x => x.Project == p.Name).OrderBy(x => x.Path.Count(c => c == '/')))
            {
                var cut = q.Path.LastIndexOf('/');
                folders.TryGetValue(cut < 0 ? "" : q.Path.Substring(0, cut), out var parent);
                parent = parent ?? root;
                var name = q.Path.Substring(cut + 1);
                if (q.IsFolder) parent.Add(folders[q.Path] = new QueryFolder(name, q.Id) { IsPersonal = !q.IsPublic });
                else parent.Add(new QueryDefinition(name, q.Wiql, q.Id) { QueryTypeText = q.QueryType });
            }
            return root;
        }
        public QueryDefinition QueryDefinition(WorkItemStore store, Guid id)
        {
            var q = S.Queries.FirstOrDefault(x => x.Id == id && !x.IsFolder);
            return q == null ? null : Queries(new Project(store, q.Project)).Find(id) as QueryDefinition;
        }
    }
}
