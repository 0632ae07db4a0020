// Stand-in for the Azure DevOps / TFS host: the store behind the REST and object-model client stubs.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace AzureDevOpsStandIn
{
    public partial class CollectionRecord { public Guid Id; public string Name; }
    public partial class ProjectRecord { public Guid Id; public string Collection; public string Name; public string Description; public string Process = "Agile"; public string State = "wellFormed"; public string SourceControl = "Tfvc"; }
    public partial class TeamRecord { public Guid Id; public string Project; public string Name; public string DefaultArea; public List<string> Members = new List<string>(); public List<string> Iterations = new List<string>(); }
    /// <summary>Area ("Area") or iteration ("Iteration") node; Path starts with the project name.</summary>
    public partial class NodeRecord { public int Id; public Guid Identifier; public string Project; public string StructureType; public string Path; public DateTime? StartDate; public DateTime? FinishDate; }
    public partial class UserRecord
    {
        public Guid Id; public string Account; public string DisplayName; public string Email; public string Domain; public string Password;
        public List<string> Tokens = new List<string>(); public List<string> Groups = new List<string>(); public bool IsGroup;
        /// <summary>The profile image and its content type; null when the user has none.</summary>
        public byte[] Image; public string ImageType;
        /// <summary>The form identity fields hold: "Display Name &lt;email&gt;".</summary>
        public string IdentityName => DisplayName + " <" + Email + ">";
    }
    public partial class FieldRecord { public string ReferenceName; public string Name; public string Type = "String"; public bool ReadOnly; public List<string> AllowedValues = new List<string>(); public string HelpText; }
    public partial class WorkItemTypeRecord
    {
        public string Project; public string Name; public string Description; public string Category; public string Color = "009CCC";
        public List<string> Fields = new List<string>(); public List<string> Required = new List<string>(); public List<string> States = new List<string>();
        /// <summary>Fields a new work item of the type gets its creator in when they are left empty (a default rule of the type).</summary>
        public List<string> CreatorDefaults = new List<string>();
        /// <summary>Form layout: pages of groups of field reference names, "Page/Group" => fields.</summary>
        public Dictionary<string, List<string>> Layout = new Dictionary<string, List<string>>();
    }
    public partial class LinkTypeRecord { public string ReferenceName; public string Name; public string OppositeName; public string Topology = "Network"; public bool Directional; }
    public partial class RelationRecord
    {
        public string Rel; public int TargetId; public string Url;
        public Dictionary<string, object> Attributes = new Dictionary<string, object>();
        public RelationRecord Clone() => new RelationRecord { Rel = Rel, TargetId = TargetId, Url = Url, Attributes = new Dictionary<string, object>(Attributes) };
    }
    /// <summary>One revision: the whole state of the work item after the change.</summary>
    public partial class RevisionRecord
    {
        public int Rev; public Dictionary<string, object> Fields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public List<RelationRecord> Relations = new List<RelationRecord>();
        public DateTime ChangedDate => Fields.TryGetValue("System.ChangedDate", out var d) ? Convert.ToDateTime(d) : DateTime.MinValue;
        public object this[string field] => Fields.TryGetValue(field, out var v) ? v : null;
    }
    public partial class WorkItemRecord
    {
        public int Id; public bool Deleted; public List<RevisionRecord> Revisions = new List<RevisionRecord>();
        [JsonIgnore] public RevisionRecord Current => Revisions[Revisions.Count - 1];
        public RevisionRecord AsOf(DateTime? asOf) => asOf == null ? Current : Revisions.LastOrDefault(r => r.ChangedDate <= asOf.Value);
    }
    public partial class AttachmentRecord { public Guid Id; public string FileName; public long Length; public DateTime Created; }
    /// <summary>Stored query or query folder; Path is "Shared Queries/Folder/Name".</summary>
    public partial class QueryRecord { public Guid Id; public string Project; public string Path; public bool IsFolder; public string Wiql; public string QueryType = "flat"; public bool IsPublic = true; }
    public partial class TestPlanRecord { public int Id; public string Project; public string Name; public int RootSuiteId; public string AreaPath; public string Iteration; public string State = "Active"; public string Owner; }
    public partial class TestSuiteRecord { public int Id; public int PlanId; public int ParentId; public string Name; public string SuiteType = "StaticTestSuite"; public int RequirementId; public string QueryString; public List<int> TestCaseIds = new List<int>(); }
    public partial class TestConfigurationRecord { public int Id; public string Project; public string Name; public bool IsDefault; public string Description; public string State = "Active"; public Dictionary<string, string> Values = new Dictionary<string, string>(); }
    public partial class TestPointRecord { public int Id; public int PlanId; public int SuiteId; public int TestCaseId; public int ConfigurationId; public string Outcome = "Unspecified"; public string State = "Ready"; public int LastRunId; public int LastResultId; public string Tester; }
    public partial class TestRunRecord { public int Id; public string Project; public string Name; public int PlanId; public string State = "Completed"; public string Owner; public DateTime StartedDate; public DateTime CompletedDate; public string BuildNumber; }
    public partial class TestResultRecord { public int Id; public int RunId; public int TestCaseId; public int TestCaseRevision = 1; public int PointId; public int SuiteId; public int ConfigurationId; public string Outcome; public string Comment; public string Owner; public DateTime CompletedDate; public List<int> AssociatedBugs = new List<int>(); public List<string> StepOutcomes = new List<string>(); }
    public partial class TfvcItemRecord { public string Path; public bool IsFolder; public int ChangesetId; public bool Deleted; public string ContentBase64; }
    public partial class TfvcChangeRecord { public string Path; public string ChangeType; }
    public partial class ChangesetRecord { public int Id; public string Author; public string Comment; public DateTime CreatedDate; public List<TfvcChangeRecord> Changes = new List<TfvcChangeRecord>(); public List<int> WorkItems = new List<int>(); }
    public partial class GitRepositoryRecord { public Guid Id; public string Project; public string Name; public string DefaultBranch = "refs/heads/main"; }
    /// <summary>A named list of values (a global list of the collection; a picklist to the REST process client).</summary>
    public partial class GlobalListRecord { public Guid Id; public string Name; public List<string> Items = new List<string>(); }
    public partial class LabelRecord { public int Id; public string Name; public string Scope; public string Comment; public string Owner; public DateTime Modified; public List<string> Items = new List<string>(); public int ChangesetId; }

    /// <summary>
    /// The host's data: every list is kept in its own JSON file in <see cref="Folder"/>; attachment contents as
    /// files under attachments/. Opened once per folder; a new, empty folder is seeded with the sample.
    /// </summary>
    public partial class HostStore
    {
        public const string FolderSetting = "AzureDevOps.StandIn.Folder";
        static readonly Dictionary<string, HostStore> Open = new Dictionary<string, HostStore>(StringComparer.OrdinalIgnoreCase);
        static readonly JsonSerializerSettings Json = new JsonSerializerSettings { Formatting = Formatting.Indented, TypeNameHandling = TypeNameHandling.None, DateTimeZoneHandling = DateTimeZoneHandling.Utc };

        [JsonIgnore] public string Folder { get; private set; }
        public List<CollectionRecord> Collections = new List<CollectionRecord>();
        public List<ProjectRecord> Projects = new List<ProjectRecord>();
        public List<TeamRecord> Teams = new List<TeamRecord>();
        public List<NodeRecord> Nodes = new List<NodeRecord>();
        public List<UserRecord> Users = new List<UserRecord>();
        public List<FieldRecord> Fields = new List<FieldRecord>();
        public List<WorkItemTypeRecord> WorkItemTypes = new List<WorkItemTypeRecord>();
        public List<LinkTypeRecord> LinkTypes = new List<LinkTypeRecord>();
        public List<WorkItemRecord> WorkItems = new List<WorkItemRecord>();
        public List<AttachmentRecord> Attachments = new List<AttachmentRecord>();
        public List<QueryRecord> Queries = new List<QueryRecord>();
        public List<TestPlanRecord> TestPlans = new List<TestPlanRecord>();
        public List<TestSuiteRecord> TestSuites = new List<TestSuiteRecord>();
        public List<TestConfigurationRecord> TestConfigurations = new List<TestConfigurationRecord>();
        public List<TestPointRecord> TestPoints = new List<TestPointRecord>();
        public List<TestRunRecord> TestRuns = new List<TestRunRecord>();
        public List<TestResultRecord> TestResults = new List<TestResultRecord>();
        public List<TfvcItemRecord> TfvcItems = new List<TfvcItemRecord>();
        public List<ChangesetRecord> Changesets = new List<ChangesetRecord>();
        public List<LabelRecord> Labels = new List<LabelRecord>();
        public List<GitRepositoryRecord> GitRepositories = new List<GitRepositoryRecord>();
        public List<GlobalListRecord> GlobalLists = new List<GlobalListRecord>();

        /// <summary>The folder the setting names (app setting, else environment variable of the same name), else a folder in the temp directory.</summary>
        public static string DefaultFolder =>
            ConfigurationManager.AppSettings[FolderSetting] ?? Environment.GetEnvironmentVariable(FolderSetting)
            ?? Environment.GetEnvironmentVariable("AZUREDEVOPS_STANDIN_FOLDER") ?? Path.Combine(Path.GetTempPath(), "azuredevops-standin");

        public static HostStore Current => OpenFolder(DefaultFolder);

        public static HostStore OpenFolder(string folder)
        {
            folder = Path.GetFullPath(folder);
            lock (Open)
            {
                if (Open.TryGetValue(folder, out var s)) return s;
                s = new HostStore { Folder = folder };
                Directory.CreateDirectory(folder);
                if (File.Exists(Path.Combine(folder, "Collections.json"))) s.Load(); else { s.Seed(); s.Save(); }
                return Open[folder] = s;
            }
        }

        IEnumerable<System.Reflection.FieldInfo> Lists => GetType().GetFields().Where(f => f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>));

        void Load()
        {
            foreach (var f in Lists)
            {
                var file = Path.Combine(Folder, f.Name + ".json");
                if (File.Exists(file)) f.SetValue(this, JsonConvert.DeserializeObject(File.ReadAllText(file), f.FieldType, Json));
            }
            foreach (var w in WorkItems) foreach (var r in w.Revisions) r.Fields = new Dictionary<string, object>(r.Fields, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Writes every list to its file. Callers that change the store call this under the store's lock.</summary>
        public void Save()
        {
            lock (this) foreach (var f in Lists) File.WriteAllText(Path.Combine(Folder, f.Name + ".json"), JsonConvert.SerializeObject(f.GetValue(this), Json));
        }

        // ---- users and credentials ----
        /// <summary>The user whose account, e-mail or "domain\name" is <paramref name="userName"/> and whose password matches; null otherwise.</summary>
        public UserRecord Authenticate(string userName, string password, string domain = null)
        {
            var u = FindUser(string.IsNullOrEmpty(domain) ? userName : domain + "\\" + userName) ?? FindUser(userName);
            return u != null && !u.IsGroup && u.Password == password ? u : null;
        }
        /// <summary>The user holding the personal access or OAuth token; null when no user holds it.</summary>
        public UserRecord AuthenticateToken(string token) => string.IsNullOrEmpty(token) ? null : Users.FirstOrDefault(u => u.Tokens.Contains(token));
        public UserRecord FindUser(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var n = name.Trim();
            var lt = n.IndexOf('<');
            if (lt >= 0 && n.EndsWith(">")) n = n.Substring(lt + 1, n.Length - lt - 2);
            return Users.FirstOrDefault(u => Eq(u.Account, n) || Eq(u.Email, n) || Eq(u.DisplayName, n) || Eq(u.Domain + "\\" + u.Account, n) || u.Id.ToString() == n);
        }
        static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        // ---- projects ----
        /// <summary>Whether the address is this host's: its server address (BaseUrl less the collection), alone or followed by one of its collections.</summary>
        public bool Serves(Uri uri)
        {
            var server = new Uri(BaseUrl.Substring(0, BaseUrl.TrimEnd('/').LastIndexOf('/') + 1));
            if (uri == null || !uri.IsAbsoluteUri || !Eq(uri.GetLeftPart(UriPartial.Authority), server.GetLeftPart(UriPartial.Authority))) return false;
            var segs = uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var root = server.AbsolutePath.Trim('/');
            return segs.Length > 0 && Eq(segs[0], root) && (segs.Length == 1 || Collections.Any(c => Eq(Uri.UnescapeDataString(segs[1]), c.Name)));
        }
        public CollectionRecord FindCollection(Uri uri)
        {
            var segs = uri == null ? new string[0] : uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return Collections.FirstOrDefault(c => segs.Any(s => Eq(Uri.UnescapeDataString(s), c.Name))) ?? Collections.FirstOrDefault();
        }
        public ProjectRecord FindProject(string nameOrId) => Projects.FirstOrDefault(p => Eq(p.Name, nameOrId) || Guid.TryParse(nameOrId, out Guid id) && p.Id == id);
        public IEnumerable<ProjectRecord> ProjectsOf(string collection) => Projects.Where(p => collection == null || Eq(p.Collection, collection));
        public FieldRecord FindField(string refOrName) => Fields.FirstOrDefault(f => Eq(f.ReferenceName, refOrName) || Eq(f.Name, refOrName));
        public WorkItemTypeRecord FindType(string project, string name) => WorkItemTypes.FirstOrDefault(t => Eq(t.Name, name) && (project == null || Eq(t.Project, project)));
        public IEnumerable<string> TypesInCategory(string category) => WorkItemTypes.Where(t => Eq(t.Category, category)).Select(t => t.Name).Distinct();
        public LinkTypeRecord FindLinkType(string refOrName) => LinkTypes.FirstOrDefault(l => Eq(l.ReferenceName, refOrName) || Eq(l.Name, refOrName));

        // ---- work items ----
        public WorkItemRecord GetWorkItem(int id) => WorkItems.FirstOrDefault(w => w.Id == id && !w.Deleted);

        /// <summary>The reverse end of a link end ("X-Forward" gives "X-Reverse"; a non-directional end is its own reverse).</summary>
        public static string ReverseEnd(string rel) =>
            rel.EndsWith("-Forward") ? rel.Substring(0, rel.Length - 8) + "-Reverse" : rel.EndsWith("-Reverse") ? rel.Substring(0, rel.Length - 8) + "-Forward" : rel;

        /// <summary>
        /// Makes a new work item (id 0) or a new revision of one: field values (null removes), relations to add and to
        /// remove. Work item links are mirrored on the other item, which gets a revision of its own. Returns the item.
        /// </summary>
        public WorkItemRecord Update(int id, string type, string project, IDictionary<string, object> fields, IEnumerable<RelationRecord> addRelations, IEnumerable<RelationRecord> removeRelations, string changedBy, bool save = true)
        {
            lock (this)
            {
                var now = NextChangeDate();
                var w = id > 0 ? GetWorkItem(id) : null;
                if (id > 0 && w == null) throw new KeyNotFoundException("TF401232: Work item " + id + " does not exist, or you do not have permissions to read it.");
                var rev = new RevisionRecord(); WorkItemTypeRecord t = null;
                if (w == null)
                {
                    w = new WorkItemRecord { Id = WorkItems.Count == 0 ? 1 : WorkItems.Max(x => x.Id) + 1 };
                    t = FindType(project, type) ?? throw new ArgumentException("TF401326: Invalid work item type " + type);
                    rev.Fields["System.Id"] = (long)w.Id; rev.Fields["System.WorkItemType"] = t.Name; rev.Fields["System.TeamProject"] = project;
                    rev.Fields["System.State"] = t.States.FirstOrDefault(); rev.Fields["System.AreaPath"] = project; rev.Fields["System.IterationPath"] = project;
                    rev.Fields["System.CreatedDate"] = now; rev.Fields["System.CreatedBy"] = changedBy; rev.Fields["System.Reason"] = "New";
                    WorkItems.Add(w);
                }
                else
                {
                    foreach (var kv in w.Current.Fields) if (!Eq(kv.Key, "System.History")) rev.Fields[kv.Key] = kv.Value;
                    rev.Relations = w.Current.Relations.Select(r => r.Clone()).ToList();
                }
                // An existing item gets a revision only for a field that changes (an empty comment is none) or a link added or removed.
                var changed = t != null;
                // A revision is stored without checking the type's Required list or the fields'
                // AllowedValues and ReadOnly settings. The host differs: it rejects a save that
                // leaves a required field empty or sets a value outside a field's allowed list.
                if (fields != null) foreach (var kv in fields) { changed |= !Same(rev[kv.Key], kv.Value); if (kv.Value == null) rev.Fields.Remove(kv.Key); else rev.Fields[kv.Key] = kv.Value; }
                foreach (var f in t?.CreatorDefaults ?? new List<string>()) if (string.IsNullOrEmpty(Convert.ToString(rev[f]))) rev.Fields[f] = changedBy;
                foreach (var r in removeRelations ?? new RelationRecord[0])
                {
                    if (rev.Relations.RemoveAll(x => SameRelation(x, r)) == 0) continue;
                    changed = true;
                    if (r.TargetId != 0 && r.TargetId != w.Id) Mirror(r.TargetId, ReverseEnd(r.Rel), w.Id, false, changedBy, now);
                }
                foreach (var r in addRelations ?? new RelationRecord[0])
                {
                    if (r.TargetId != 0 && GetWorkItem(r.TargetId) == null) throw new KeyNotFoundException("TF201063: Work item " + r.TargetId + " does not exist.");
                    if (rev.Relations.Any(x => SameRelation(x, r))) continue;
                    changed = true;
                    rev.Relations.Add(r.Clone());
                    if (r.TargetId != 0) Mirror(r.TargetId, ReverseEnd(r.Rel), w.Id, true, changedBy, now);
                }
                if (!changed) return w;
                rev.Rev = w.Revisions.Count + 1;
                rev.Fields["System.Rev"] = (long)rev.Rev; rev.Fields["System.ChangedDate"] = now; rev.Fields["System.ChangedBy"] = changedBy;
                rev.Fields["System.AuthorizedAs"] = changedBy; rev.Fields["System.Watermark"] = (long)(WorkItems.Sum(x => x.Revisions.Count) + 1);
                w.Revisions.Add(rev);
                if (save) Save();
                return w;
            }
        }

        static bool SameRelation(RelationRecord a, RelationRecord b) => Eq(a.Rel, b.Rel) && (b.TargetId != 0 ? a.TargetId == b.TargetId : Eq(a.Url, b.Url));
        /// <summary>Field values compare as the host stores them: null and empty alike, numbers and dates by value.</summary>
        static bool Same(object a, object b) => Equals(a, b) || (a is DateTime x && b is DateTime y ? x.ToUniversalTime() == y.ToUniversalTime()
            : Convert.ToString(a ?? "", System.Globalization.CultureInfo.InvariantCulture) == Convert.ToString(b ?? "", System.Globalization.CultureInfo.InvariantCulture));

        void Mirror(int id, string rel, int target, bool add, string by, DateTime now)
        {
            var o = GetWorkItem(id);
            if (o == null) return;
            var rev = new RevisionRecord { Rev = o.Revisions.Count + 1, Relations = o.Current.Relations.Select(r => r.Clone()).ToList() };
            foreach (var kv in o.Current.Fields) if (!Eq(kv.Key, "System.History")) rev.Fields[kv.Key] = kv.Value;
            if (add) rev.Relations.Add(new RelationRecord { Rel = rel, TargetId = target, Url = WorkItemUrl(target) });
            else rev.Relations.RemoveAll(x => Eq(x.Rel, rel) && x.TargetId == target);
            rev.Fields["System.Rev"] = (long)rev.Rev; rev.Fields["System.ChangedDate"] = now; rev.Fields["System.ChangedBy"] = by;
            o.Revisions.Add(rev);
        }

        DateTime lastChange;
        /// <summary>Set while seeding: the sample's changes are dated an hour apart from this time on.</summary>
        DateTime? seedClock;
        /// <summary>Change dates are strictly increasing, so every revision can be told apart by ASOF.</summary>
        DateTime NextChangeDate()
        {
            if (seedClock != null) { seedClock = seedClock.Value.AddHours(1); return lastChange = seedClock.Value; }
            var now = DateTime.UtcNow;
            var last = WorkItems.SelectMany(w => w.Revisions).Select(r => r.ChangedDate).DefaultIfEmpty(DateTime.MinValue).Max();
            if (last < lastChange) last = lastChange;
            if (now <= last) now = last.AddMilliseconds(10);
            return lastChange = now;
        }

        /// <summary>
        /// Work item and attachment URLs are always built on this fixed base, whatever collection
        /// or address the client used. The host differs: the URLs in its REST responses carry its
        /// own server address and collection.
        /// </summary>
        public static string BaseUrl = "http://127.0.0.1/tfs/DefaultCollection/";
        public static string WorkItemUrl(int id) => BaseUrl + "_apis/wit/workItems/" + id;
        public static string AttachmentUrl(Guid id) => BaseUrl + "_apis/wit/attachments/" + id;

        // ---- attachments ----
        public AttachmentRecord AddAttachment(string fileName, byte[] content)
        {
            lock (this)
            {
                var a = new AttachmentRecord { Id = Guid.NewGuid(), FileName = fileName, Length = content.Length, Created = DateTime.UtcNow };
                Directory.CreateDirectory(Path.Combine(Folder, "attachments"));
                File.WriteAllBytes(Path.Combine(Folder, "attachments", a.Id.ToString()), content);
                Attachments.Add(a);
                Save();
                return a;
            }
        }
        public byte[] AttachmentContent(Guid id)
        {
            var f = Path.Combine(Folder, "attachments", id.ToString());
            if (!File.Exists(f)) throw new FileNotFoundException("TF401331: Attachment " + id + " not found.");
            return File.ReadAllBytes(f);
        }
    }
}
