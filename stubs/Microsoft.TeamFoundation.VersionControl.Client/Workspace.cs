// Stands in for Microsoft.TeamFoundation.VersionControl.Client's Workspace (TFS object model): working
// folder mappings between server paths and local folders, pending changes, get and check-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class WorkingFolder
    {
        public WorkingFolder(string serverItem, string localItem) { ServerItem = serverItem.TrimEnd('/'); LocalItem = localItem; }
        public string ServerItem { get; } public string LocalItem { get; }
    }
    public class PendingChange
    {
        internal PendingChange(string server, string local, ChangeType t, string source = null) { ServerItem = server; LocalItem = local; ChangeType = t; SourceServerItem = source ?? server; }
        public string ServerItem { get; internal set; } public string LocalItem { get; } public ChangeType ChangeType { get; internal set; }
        public string SourceServerItem { get; }
        public ItemType ItemType => Directory.Exists(LocalItem) ? ItemType.Folder : ItemType.File;
        public static string GetLocalizedStringForChangeType(ChangeType t) => t.ToString().ToLowerInvariant();
    }
    public class Failure { internal Failure(string item, string msg) { ServerItem = item; Message = msg; } public string ServerItem { get; } public string Message { get; } public string GetFormattedMessage() => Message; public override string ToString() => Message; }
    public class GetStatus
    {
        internal GetStatus(int n, List<Failure> f) { NumOperations = n; failures = f; }
        readonly List<Failure> failures;
        public int NumOperations { get; } public int NumFailures => failures.Count; public bool NoActionNeeded => NumOperations == 0;
        /// <summary>
        /// NumConflicts is fixed at zero in this stub. A local pending change that Get meets is
        /// reported as a failure instead (see Get), whereas the real GetStatus counts such items as
        /// conflicts.
        /// </summary>
        public int NumConflicts => 0;
        public Failure[] GetFailures() => failures.ToArray();
    }
    /// <summary>A local file changed by hand where the server has a newer version.</summary>
    public class Conflict { internal Conflict(string server) { ServerPath = server; } public string ServerPath { get; } public ItemType BaseItemType => ItemType.File; public ChangeType YourChangeType => ChangeType.Edit; public Resolution Resolution { get; set; } public bool IsResolved { get; internal set; } }
    public class ExtendedItem
    {
        internal ExtendedItem(Item latest, int local, string localItem) { SourceServerItem = latest.ServerItem; VersionLatest = latest.ChangesetId; VersionLocal = local; DeletionId = latest.DeletionId; ItemId = latest.ItemId; CheckinDate = latest.CheckinDate; LocalItem = localItem; ItemType = latest.ItemType; }
        /// <summary>
        /// TargetServerItem just repeats SourceServerItem in this stub, so a pending rename never
        /// shows on it, unlike the real ExtendedItem.
        /// </summary>
        public string SourceServerItem { get; } public string TargetServerItem => SourceServerItem; public string LocalItem { get; }
        public int VersionLatest { get; } public int VersionLocal { get; } public int DeletionId { get; } public int ItemId { get; }
        public DateTime CheckinDate { get; set; } public ItemType ItemType { get; }
        public bool IsLatest => VersionLocal == VersionLatest; public bool IsInWorkspace => VersionLocal > 0;
        public ChangeType ChangeType { get; internal set; } = ChangeType.None;
    }

    public class Workspace
    {
        readonly List<WorkingFolder> folders = new List<WorkingFolder>();
        readonly List<PendingChange> pending = new List<PendingChange>();
        readonly Dictionary<string, int> localVersions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        internal Workspace(VersionControlServer vcs, string name) { VersionControlServer = vcs; Name = name; }
        public VersionControlServer VersionControlServer { get; }
        public string Name { get; }
        public string OwnerName => VersionControlServer.AuthorizedUser;
        public bool IsDeleted { get; private set; }
        public WorkingFolder[] Folders => folders.ToArray();
        /// <summary>
        /// The stub grants Read, Use, CheckIn and Administer to every caller on every workspace,
        /// instead of the permissions the server grants.
        /// </summary>
        public WorkspacePermissions EffectivePermissions => WorkspacePermissions.Read | WorkspacePermissions.Use | WorkspacePermissions.CheckIn | WorkspacePermissions.Administer;
        public void Map(string serverItem, string localItem) { folders.RemoveAll(f => f.ServerItem == serverItem.TrimEnd('/')); folders.Add(new WorkingFolder(serverItem, localItem)); }
        public bool Delete() { IsDeleted = true; folders.Clear(); pending.Clear(); return true; }

        public string GetLocalItemForServerItem(string server)
        {
            var f = folders.Where(x => VersionControlServer.InScope(server, x.ServerItem, RecursionType.Full)).OrderByDescending(x => x.ServerItem.Length).FirstOrDefault()
                ?? throw new VersionControlException("TF14061: The workspace " + Name + " has no mapping for " + server + ".");
            return Path.Combine(f.LocalItem, server.Substring(f.ServerItem.Length).TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }
        public string GetServerItemForLocalItem(string local)
        {
            var full = Path.GetFullPath(local);
            var f = folders.Where(x => full.StartsWith(Path.GetFullPath(x.LocalItem), StringComparison.OrdinalIgnoreCase)).OrderByDescending(x => x.LocalItem.Length).FirstOrDefault()
                ?? throw new VersionControlException("TF14061: no mapping for " + local + ".");
            return (f.ServerItem + "/" + full.Substring(Path.GetFullPath(f.LocalItem).Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/')).TrimEnd('/');
        }
        string Server(string p) => p.StartsWith("$/") ? p.TrimEnd('/') : GetServerItemForLocalItem(p);

        int Pend(IEnumerable<string> paths, ChangeType t)
        {
            int n = 0;
            foreach (var p in paths.Select(Server))
            {
                var old = pending.FirstOrDefault(c => c.ServerItem == p);
                if (old != null) { old.ChangeType |= t; continue; }
                pending.Add(new PendingChange(p, GetLocalItemForServerItem(p), t)); n++;
            }
            return n;
        }
        public int PendAdd(string path) => PendAdd(path, false);
        public int PendAdd(string path, bool recursive)
        {
            var local = path.StartsWith("$/") ? GetLocalItemForServerItem(path) : path;
            var all = new List<string> { local };
            if (recursive && Directory.Exists(local)) all.AddRange(Directory.GetFileSystemEntries(local, "*", SearchOption.AllDirectories));
            return Pend(all, ChangeType.Add);
        }
        public int PendEdit(string[] paths) => Pend(paths, ChangeType.Edit);
        /// <summary>
        /// The recursion argument is ignored and the local item stays on disk, whereas the real
        /// PendDelete honours recursion for folders and deletes the local copy.
        /// </summary>
        public int PendDelete(string path, RecursionType r) => Pend(new[] { path }, ChangeType.Delete);
        public int PendRename(string oldPath, string newPath)
        {
            var from = Server(oldPath); var to = Server(newPath);
            var local = GetLocalItemForServerItem(to);
            // Only a local file is moved and the result is always 1. A folder stays where it is,
            // though the real PendRename moves renamed folders too.
            if (File.Exists(GetLocalItemForServerItem(from)) && !File.Exists(local)) File.Move(GetLocalItemForServerItem(from), local);
            pending.Add(new PendingChange(to, local, ChangeType.Rename, from)); return 1;
        }
        public PendingChange[] GetPendingChanges() => pending.ToArray();
        public PendingChange[] GetPendingChanges(string item) => GetPendingChanges(item, RecursionType.None);
        public PendingChange[] GetPendingChanges(string item, RecursionType r) => pending.Where(c => VersionControlServer.InScope(c.ServerItem, Server(item), r)).ToArray();
        public int Undo(string item) => Undo(item, RecursionType.None);
        public int Undo(string item, RecursionType r) => Undo(GetPendingChanges(item, r));
        public int Undo(string[] items) => items.Sum(i => Undo(i));
        /// <summary>
        /// Undo here only drops the pending entries: edited local files keep their content and a
        /// renamed file is not moved back, whereas the real Undo restores the workspace version on
        /// disk.
        /// </summary>
        public int Undo(PendingChange[] changes) => changes.Count(c => pending.Remove(pending.FirstOrDefault(p => p.ServerItem == c.ServerItem)));

        /// <summary>Checks the given pending changes in as one changeset, with the local files' contents; returns its id.</summary>
        public int CheckIn(PendingChange[] changes, string comment)
        {
            var mine = changes.Select(c => pending.FirstOrDefault(p => p.ServerItem == c.ServerItem)).Where(c => c != null).ToList();
            if (mine.Count == 0) return 0;
            var list = new List<(string, ChangeType, byte[], bool)>();
            foreach (var c in mine)
            {
                var folder = Directory.Exists(c.LocalItem);
                if ((c.ChangeType & ChangeType.Rename) != 0) list.Add((c.SourceServerItem, ChangeType.Delete, null, folder));
                list.Add((c.ServerItem, c.ChangeType, (c.ChangeType & ChangeType.Delete) != 0 || folder ? null : File.ReadAllBytes(c.LocalItem), folder));
            }
            var id = VersionControlServer.CheckIn(list, comment);
            foreach (var c in mine) { pending.Remove(c); localVersions[c.ServerItem] = id; }
            return id;
        }

        public GetStatus Get(GetRequest request, GetOptions options) => Get(new[] { request.ItemSpec.Item }, request.VersionSpec, request.ItemSpec.RecursionType, options);
        public GetStatus Get(VersionSpec version, GetOptions options) => Get(folders.Select(f => f.ServerItem).ToArray(), version, RecursionType.Full, options);
        /// <summary>Writes the items' versions to their local paths (Preview only counts them); a local file with a pending edit is a failure unless Overwrite.</summary>
        public GetStatus Get(string[] items, VersionSpec version, RecursionType r, GetOptions options)
        {
            int n = 0; var failures = new List<Failure>();
            foreach (var i in items.SelectMany(p => VersionControlServer.GetItems(Server(p), version, r).Items))
            {
                var local = GetLocalItemForServerItem(i.ServerItem);
                if (localVersions.TryGetValue(i.ServerItem, out var v) && v == i.ChangesetId && (options & GetOptions.GetAll) == 0) continue;
                if (pending.Any(c => c.ServerItem == i.ServerItem) && (options & GetOptions.Overwrite) == 0) { failures.Add(new Failure(i.ServerItem, "TF10141: " + i.ServerItem + " has pending changes.")); continue; }
                n++;
                if ((options & GetOptions.Preview) != 0) continue;
                if (i.ItemType == ItemType.Folder) Directory.CreateDirectory(local);
                else { Directory.CreateDirectory(Path.GetDirectoryName(local)); i.DownloadFile(local); }
                localVersions[i.ServerItem] = i.ChangesetId;
            }
            return new GetStatus(n, failures);
        }
        public Conflict[] QueryConflicts(string[] paths, bool recursive) =>
            pending.Where(c => (c.ChangeType & ChangeType.Edit) != 0 && paths.Any(p => VersionControlServer.InScope(c.ServerItem, Server(p), recursive ? RecursionType.Full : RecursionType.None))
                && localVersions.TryGetValue(c.ServerItem, out var v) && v < VersionControlServer.GetItem(c.ServerItem).ChangesetId).Select(c => new Conflict(c.ServerItem)).ToArray();
        /// <summary>AcceptTheirs takes the server's version and drops the pending edit; AcceptYours keeps the local file as the newest version.</summary>
        public void ResolveConflict(Conflict c)
        {
            if (c.Resolution == Resolution.AcceptTheirs) { Undo(c.ServerPath); localVersions.Remove(c.ServerPath); Get(new[] { c.ServerPath }, VersionSpec.Latest, RecursionType.None, GetOptions.Overwrite); }
            else localVersions[c.ServerPath] = VersionControlServer.GetItem(c.ServerPath).ChangesetId;
            c.IsResolved = true;
        }
        public ExtendedItem[][] GetExtendedItems(ItemSpec[] specs, DeletedState d, ItemType t) =>
            specs.Select(s => VersionControlServer.GetItems(Server(s.Item), VersionSpec.Latest, s.RecursionType, d, t).Items
                .Select(i => new ExtendedItem(i, localVersions.TryGetValue(i.ServerItem, out var v) ? v : 0, folders.Count == 0 ? null : GetLocalItemForServerItem(i.ServerItem))).ToArray()).ToArray();
    }
}
