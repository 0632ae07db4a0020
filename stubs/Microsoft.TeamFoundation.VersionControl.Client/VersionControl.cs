// Stands in for Microsoft.TeamFoundation.VersionControl.Client (TFS object model, TFVC): the version
// control server's items, history, changesets and labels, and a workspace whose pending changes are
// checked in as changesets, all on the host stand-in's store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AzureDevOpsStandIn;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum RecursionType { None, OneLevel, Full }
    public enum ItemType { Any, Folder, File }
    public enum DeletedState { NonDeleted, Deleted, Any }
    [Flags] public enum GetOptions { None = 0, Overwrite = 1, GetAll = 2, Preview = 4 }
    [Flags] public enum ChangeType { None = 1, Add = 2, Edit = 4, Encoding = 8, Rename = 16, Delete = 32, Undelete = 64, Branch = 128, Merge = 256, Lock = 512 }
    public enum Resolution { None, AcceptMerge, AcceptYours, AcceptTheirs, DeleteConflict }
    public enum LabelChildOption { Fail, Replace, Merge }
    public enum LabelResultStatus { Created, Updated, Deleted }
    [Flags] public enum WorkspacePermissions { NoneOrNotSupported = 0, Read = 1, Use = 2, CheckIn = 4, Administer = 8 }

    public abstract class VersionSpec
    {
        /// <summary>
        /// ParseSingleSpec below understands only changeset (C) and label (L) specs and ignores its
        /// user argument. Date (D), workspace (W) and any other text all fall back to Latest,
        /// whereas the library parses those forms or rejects bad input.
        /// </summary>
        public static readonly VersionSpec Latest = new LatestVersionSpec();
        /// <summary>"C12" is changeset 12, "Lname@scope" a label, "T" the latest.</summary>
        public static VersionSpec ParseSingleSpec(string spec, string user) =>
            spec.StartsWith("C", StringComparison.OrdinalIgnoreCase) ? new ChangesetVersionSpec(int.Parse(spec.Substring(1)))
            : spec.StartsWith("L", StringComparison.OrdinalIgnoreCase) ? new LabelVersionSpec(spec.Substring(1).Split('@')[0], spec.Contains("@") ? spec.Split('@')[1] : null)
            : Latest;
        internal abstract int Resolve(HostStore s);
    }
    public class LatestVersionSpec : VersionSpec { internal override int Resolve(HostStore s) => s.Changesets.Select(c => c.Id).DefaultIfEmpty(0).Max(); }
    public class ChangesetVersionSpec : VersionSpec
    {
        public ChangesetVersionSpec(int id) { ChangesetId = id; }
        public int ChangesetId { get; }
        internal override int Resolve(HostStore s) => ChangesetId;
    }
    public class LabelVersionSpec : VersionSpec
    {
        public LabelVersionSpec(string label, string scope) { Label = label; Scope = scope; }
        public string Label { get; } public string Scope { get; }
        internal override int Resolve(HostStore s) => s.Labels.FirstOrDefault(l => l.Name == Label && (Scope == null || l.Scope == Scope))?.ChangesetId ?? throw new VersionControlException("TF14064: Could not find label " + Label + ".");
    }
    public class ItemSpec
    {
        public ItemSpec(string item, RecursionType recursion) { Item = item; RecursionType = recursion; }
        public string Item { get; } public RecursionType RecursionType { get; }
    }
    public class LabelItemSpec
    {
        public LabelItemSpec(ItemSpec spec, VersionSpec version, bool exclude) { ItemSpec = spec; Version = version; Exclude = exclude; }
        public ItemSpec ItemSpec { get; } public VersionSpec Version { get; } public bool Exclude { get; }
    }
    public class GetRequest
    {
        public GetRequest(ItemSpec spec, VersionSpec version) { ItemSpec = spec; VersionSpec = version; }
        public GetRequest(string item, RecursionType r, VersionSpec version) : this(new ItemSpec(item, r), version) { }
        public ItemSpec ItemSpec { get; } public VersionSpec VersionSpec { get; }
    }
    public class VersionControlException : Exception { public VersionControlException(string m) : base(m) { } }
    public class ItemNotFoundException : VersionControlException { public ItemNotFoundException(string m) : base(m) { } }

    public class Item
    {
        internal Item(VersionControlServer vcs, TfvcItemRecord r) { server = vcs; rec = r; }
        readonly VersionControlServer server; readonly TfvcItemRecord rec;
        public string ServerItem => rec.Path;
        public string Path => rec.Path;
        public int ChangesetId => rec.ChangesetId;
        /// <summary>
        /// ItemId is a hash of the lower-cased path, not a server-assigned id. On runtimes that
        /// randomize string hashes it can therefore differ between processes.
        /// </summary>
        public int ItemId => Math.Abs(rec.Path.ToLowerInvariant().GetHashCode());
        public int DeletionId => rec.Deleted ? rec.ChangesetId : 0;
        public ItemType ItemType => rec.IsFolder ? ItemType.Folder : ItemType.File;
        /// <summary>
        /// IsBranch is always false in this stub, even for paths that the real server reports as
        /// branches.
        /// </summary>
        public bool IsBranch => false;
        public long ContentLength => Content().LongLength;
        public DateTime CheckinDate => server.GetChangeset(rec.ChangesetId)?.CreationDate ?? DateTime.MinValue;
        public Uri ArtifactUri => new Uri("vstfs:///VersionControl/VersionedItem/" + Uri.EscapeDataString(rec.Path) + "%01" + rec.ChangesetId);
        internal byte[] Content() => rec.ContentBase64 == null ? new byte[0] : Convert.FromBase64String(rec.ContentBase64);
        public Stream DownloadFile() => new MemoryStream(Content());
        public void DownloadFile(string localFile) => File.WriteAllBytes(localFile, Content());
    }
    public class ItemSet { internal ItemSet(Item[] i) { Items = i; } public Item[] Items { get; } }
    public class Change
    {
        internal Change(Item item, ChangeType t) { Item = item; ChangeType = t; }
        public Item Item { get; } public ChangeType ChangeType { get; }
    }
    public class Changeset
    {
        internal Changeset(VersionControlServer vcs, ChangesetRecord r) { rec = r; server = vcs; }
        readonly VersionControlServer server; readonly ChangesetRecord rec;
        public int ChangesetId => rec.Id;
        public string Comment => rec.Comment;
        public string Committer => rec.Author;
        public string CommitterDisplayName => server.Store.FindUser(rec.Author)?.DisplayName ?? rec.Author;
        public string Owner => rec.Author;
        public string OwnerDisplayName => CommitterDisplayName;
        public DateTime CreationDate => rec.CreatedDate.ToLocalTime();
        public Uri ArtifactUri => new Uri("vstfs:///VersionControl/Changeset/" + rec.Id);
        public Change[] Changes => rec.Changes.Select(c => new Change(server.ItemAt(c.Path, rec.Id), ParseChange(c.ChangeType))).ToArray();
        /// <summary>The work items associated with the changeset, read from the collection's work item store.</summary>
        public Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem[] WorkItems { get { var store = server.Tpc.GetService<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemStore>(); return rec.WorkItems.Select(i => store.GetWorkItem(i)).ToArray(); } }
        static ChangeType ParseChange(string s) => s.Split(',').Select(x => Enum.TryParse<ChangeType>(x.Trim(), true, out var t) ? t : ChangeType.None).Aggregate((a, b) => a | b);
    }

    public class VersionControlLabel
    {
        public VersionControlLabel(VersionControlServer server, string name, string owner, string scope, string comment) { Name = name; OwnerName = owner; Scope = scope; Comment = comment; }
        internal VersionControlLabel(VersionControlServer server, LabelRecord r) : this(server, r.Name, r.Owner, r.Scope, r.Comment)
        { LabelId = r.Id; LastModifiedDate = r.Modified.ToLocalTime(); Items = r.Items.Select(p => server.ItemAt(p, r.ChangesetId)).Where(i => i != null).ToArray(); }
        public string Name { get; } public string OwnerName { get; } public string Scope { get; } public string Comment { get; }
        public int LabelId { get; } public DateTime LastModifiedDate { get; }
        public Uri ArtifactUri => new Uri("vstfs:///VersionControl/Label/" + LabelId);
        public Item[] Items { get; } = new Item[0];
    }
    public class LabelResult { internal LabelResult(string label, string scope, LabelResultStatus s) { Label = label; Scope = scope; Status = s; } public string Label { get; } public string Scope { get; } public LabelResultStatus Status { get; } }
    public class TeamProject
    {
        internal TeamProject(ProjectRecord p) { Name = p.Name; ArtifactUri = new Uri("vstfs:///Classification/TeamProject/" + p.Id); ServerItem = "$/" + p.Name; }
        public string Name { get; } public Uri ArtifactUri { get; } public string ServerItem { get; }
    }

    /// <summary>Resolves version control artifact links (vstfs:///VersionControl/...) of this server.</summary>
    public class VersionControlArtifactProvider
    {
        /// <summary>
        /// Only the server is exposed here. Unlike the library's provider, this stub has no methods
        /// that turn vstfs artifact URIs into changesets, items or labels.
        /// </summary>
        internal VersionControlArtifactProvider(VersionControlServer s) { Server = s; }
        public VersionControlServer Server { get; }
    }

    public class VersionControlServer
    {
        internal readonly TfsTeamProjectCollection Tpc;
        public VersionControlServer(TfsTeamProjectCollection tpc) { Tpc = tpc; }
        public TfsTeamProjectCollection TeamProjectCollection => Tpc;
        public VersionControlArtifactProvider ArtifactProvider => new VersionControlArtifactProvider(this);
        internal HostStore Store => Tpc.Store;
        public string AuthorizedUser => Tpc.User.IdentityName;
        /// <summary>The version of the path that was current at changeset cs; null when none was.</summary>
        internal Item ItemAt(string path, int cs)
        {
            var r = Store.TfvcItems.Where(i => string.Equals(i.Path, path, StringComparison.OrdinalIgnoreCase) && i.ChangesetId <= cs).OrderBy(i => i.ChangesetId).LastOrDefault();
            return r == null ? null : new Item(this, r);
        }
        IEnumerable<Item> Under(string path, RecursionType rec, int cs, bool deleted = false) =>
            Store.TfvcItems.Select(i => i.Path).Distinct(StringComparer.OrdinalIgnoreCase).Where(p => InScope(p, path, rec))
                .Select(p => ItemAt(p, cs)).Where(i => i != null && (deleted || i.DeletionId == 0)).OrderBy(i => i.ServerItem);
        internal static bool InScope(string p, string path, RecursionType rec)
        {
            path = path.TrimEnd('/');
            if (string.Equals(p, path, StringComparison.OrdinalIgnoreCase)) return true;
            if (rec == RecursionType.None || !p.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)) return false;
            return rec == RecursionType.Full || p.IndexOf('/', path.Length + 1) < 0;
        }
        public Item GetItem(string path) => GetItem(path, VersionSpec.Latest);
        public Item GetItem(string path, VersionSpec v) => ItemAt(path, v.Resolve(Store)) is Item i && i.DeletionId == 0 ? i : throw new ItemNotFoundException("TF10125: The path '" + path + "' does not exist.");
        public ItemSet GetItems(string path, RecursionType rec) => GetItems(path, VersionSpec.Latest, rec);
        public ItemSet GetItems(string path, VersionSpec v, RecursionType rec) => new ItemSet(Under(path, rec, v.Resolve(Store)).ToArray());
        public ItemSet GetItems(string path, VersionSpec v, RecursionType rec, DeletedState d, ItemType t) =>
            new ItemSet(Under(path, rec, v.Resolve(Store), d != DeletedState.NonDeleted).Where(i => t == ItemType.Any || i.ItemType == t).ToArray());
        public bool ServerItemExists(string path, ItemType t) => Under(path, RecursionType.None, VersionSpec.Latest.Resolve(Store)).Any(i => t == ItemType.Any || i.ItemType == t);
        public Changeset GetChangeset(int id) => Store.Changesets.FirstOrDefault(c => c.Id == id) is ChangesetRecord r ? new Changeset(this, r) : throw new VersionControlException("TF14045: The changeset " + id + " does not exist.");
        /// <summary>
        /// includeChanges and includeDownloadInfo are ignored here. The changes are always
        /// available through Changes, whereas the library leaves them out when includeChanges is
        /// false.
        /// </summary>
        public Changeset GetChangeset(int id, bool includeChanges, bool includeDownloadInfo) => GetChangeset(id);
        public int GetLatestChangesetId() => VersionSpec.Latest.Resolve(Store);
        public TeamProject GetTeamProject(string name) => Store.FindProject(name) is ProjectRecord p ? new TeamProject(p) : throw new VersionControlException("TF50309: project " + name);
        public TeamProject[] GetAllTeamProjects(bool refresh) => Store.ProjectsOf(Tpc.DisplayName).Select(p => new TeamProject(p)).ToArray();
        public IEnumerable QueryHistory(string path, RecursionType rec) => QueryHistory(path, VersionSpec.Latest, 0, rec, null, null, null, int.MaxValue, true, false);
        /// <summary>The changesets touching the path (newest first) between the two versions.</summary>
        public IEnumerable QueryHistory(string path, VersionSpec version, int deletionId, RecursionType rec, string user, VersionSpec from, VersionSpec to, int max, bool includeChanges, bool slotMode)
        {
            // deletionId, includeChanges and slotMode are ignored in this stub. The history is
            // returned as a list of Changeset objects whose changes can always be read.
            int lo = from?.Resolve(Store) ?? 0, hi = (to ?? version).Resolve(Store);
            return Store.Changesets.Where(c => c.Id >= lo && c.Id <= hi && (user == null || c.Author == user) && c.Changes.Any(ch => InScope(ch.Path, path, rec)))
                .OrderByDescending(c => c.Id).Take(max).Select(c => new Changeset(this, c)).ToList();
        }
        public VersionControlLabel[] QueryLabels(string label, string scope, string owner, bool includeItems) =>
            Store.Labels.Where(l => (label == null || l.Name == label) && (owner == null || l.Owner == owner) && (scope == null || InScope(l.Scope, scope, RecursionType.Full)))
                .Select(l => new VersionControlLabel(this, l)).ToArray();
        public LabelResult[] CreateLabel(VersionControlLabel label, LabelItemSpec[] items, LabelChildOption option)
        {
            lock (Store)
            {
                var old = Store.Labels.FirstOrDefault(l => l.Name == label.Name && l.Scope == label.Scope);
                if (old != null && option == LabelChildOption.Fail) throw new VersionControlException("TF10155: label " + label.Name + " exists.");
                var cs = items.Select(i => i.Version.Resolve(Store)).DefaultIfEmpty(GetLatestChangesetId()).Max();
                var paths = items.Where(i => !i.Exclude).SelectMany(i => Under(i.ItemSpec.Item, i.ItemSpec.RecursionType, i.Version.Resolve(Store))).Where(i => i.ItemType == ItemType.File).Select(i => i.ServerItem).Distinct().ToList();
                var rec = old ?? new LabelRecord { Id = Store.Labels.Select(l => l.Id).DefaultIfEmpty(0).Max() + 1, Name = label.Name, Scope = label.Scope };
                rec.Comment = label.Comment; rec.Owner = label.OwnerName ?? AuthorizedUser; rec.Modified = DateTime.UtcNow; rec.ChangesetId = cs;
                rec.Items = option == LabelChildOption.Merge ? rec.Items.Union(paths).ToList() : paths;
                if (old == null) Store.Labels.Add(rec);
                Store.Save();
                return new[] { new LabelResult(rec.Name, rec.Scope, old == null ? LabelResultStatus.Created : LabelResultStatus.Updated) };
            }
        }
        /// <summary>
        /// owner is ignored by both methods and no lookup is made. GetWorkspace returns a new
        /// Workspace for any name, whereas the library throws when no such workspace exists.
        /// </summary>
        public Workspace CreateWorkspace(string name, string owner) => new Workspace(this, name);
        public Workspace GetWorkspace(string name, string owner) => new Workspace(this, name);

        /// <summary>Writes the changes as one new changeset (a null content deletes the item) and returns its id.</summary>
        internal int CheckIn(IEnumerable<(string Path, ChangeType Type, byte[] Content, bool Folder)> changes, string comment)
        {
            lock (Store)
            {
                var id = GetLatestChangesetId() + 1;
                var rec = new ChangesetRecord { Id = id, Author = AuthorizedUser, Comment = comment, CreatedDate = DateTime.UtcNow };
                foreach (var c in changes)
                {
                    Store.TfvcItems.Add(new TfvcItemRecord { Path = c.Path, ChangesetId = id, IsFolder = c.Folder, Deleted = (c.Type & ChangeType.Delete) != 0, ContentBase64 = c.Content == null ? null : Convert.ToBase64String(c.Content) });
                    rec.Changes.Add(new TfvcChangeRecord { Path = c.Path, ChangeType = c.Type.ToString().ToLowerInvariant() });
                }
                Store.Changesets.Add(rec);
                Store.Save();
                return id;
            }
        }
    }
}
