// Stands in for Microsoft.TeamFoundation.SourceControl.WebApi: TFVC items and changesets and Git repositories of the
// AzureDevOpsStandIn store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AzureDevOpsStandIn;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;

namespace Microsoft.TeamFoundation.SourceControl.WebApi
{
    [Flags] public enum VersionControlChangeType { None = 0, Add = 1, Edit = 2, Encoding = 4, Rename = 8, Delete = 16, Undelete = 32, Branch = 64, Merge = 128, Lock = 256, Rollback = 512, SourceRename = 1024, TargetRename = 2048, Property = 4096, All = 8191 }
    public enum ItemContentType { RawText, Base64Encoded }
    public partial class ItemContent { public string Content { get; set; } public ItemContentType ContentType { get; set; } }
    public abstract partial class ItemModel { public string Path { get; set; } public bool IsFolder { get; set; } public string Url { get; set; } public string Content { get; set; } }
    public partial class TfvcItem : ItemModel
    {
        public int Id { get; set; }
        public int ChangesetVersion { get; set; }
        public DateTime ChangeDate { get; set; }
        public bool IsBranch { get; set; }
        public bool IsPendingChange { get; set; }
        public int Size { get; set; }
        public string HashValue { get; set; }
    }
    public partial class Change<T> { public Change() { } public Change(T item, VersionControlChangeType changeType) { Item = item; ChangeType = changeType; } public T Item { get; set; } public VersionControlChangeType ChangeType { get; set; } public ItemContent NewContent { get; set; } }
    public partial class TfvcChange : Change<TfvcItem> { public TfvcChange() { } public TfvcChange(TfvcItem item, VersionControlChangeType changeType) : base(item, changeType) { } }
    public partial class AssociatedWorkItem { public int Id { get; set; } public string Title { get; set; } public string WorkItemType { get; set; } public string State { get; set; } public string AssignedTo { get; set; } public string Url { get; set; } }
    public partial class TfvcChangesetRef
    {
        public int ChangesetId { get; set; }
        public string Url { get; set; }
        public IdentityRef Author { get; set; }
        public IdentityRef CheckedInBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Comment { get; set; }
    }
    public partial class TfvcChangeset : TfvcChangesetRef { public IEnumerable<TfvcChange> Changes { get; set; } public List<AssociatedWorkItem> WorkItems { get; set; } }
    public partial class GitRepository { public Guid Id { get; set; } public string Name { get; set; } public string DefaultBranch { get; set; } public string Url { get; set; } public TeamProjectReference ProjectReference { get; set; } }

    public partial class TfvcHttpClient : VssHttpClientBase
    {
        public TfvcHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }
        public static TfvcItem ToItem(TfvcItemRecord r, ChangesetRecord cs) => new TfvcItem
        {
            Path = r.Path, IsFolder = r.IsFolder, ChangesetVersion = r.ChangesetId, ChangeDate = cs?.CreatedDate ?? DateTime.MinValue, Id = Math.Abs(r.Path.ToLowerInvariant().GetHashCode()),
            Url = HostStore.BaseUrl + "_apis/tfvc/items/" + Uri.EscapeDataString(r.Path), Size = r.ContentBase64 == null ? 0 : Convert.FromBase64String(r.ContentBase64).Length,
        };
        public Task<TfvcChangeset> GetChangesetAsync(int id, int? maxChangeCount = null, bool? includeDetails = null, bool? includeWorkItems = null, int? maxCommentLength = null, bool? includeSourceRename = null, int? skip = null, int? top = null, string orderby = null, object searchCriteria = null, object userState = null) => Call(_ =>
        {
            var c = Store.Changesets.FirstOrDefault(x => x.Id == id) ?? throw new VssServiceException("TF14019: The changeset " + id + " does not exist.");
            AssociatedWorkItem Wi(int i) { var w = Store.GetWorkItem(i)?.Current; return new AssociatedWorkItem { Id = i, Url = HostStore.WorkItemUrl(i), Title = Convert.ToString(w?["System.Title"]), WorkItemType = Convert.ToString(w?["System.WorkItemType"]), State = Convert.ToString(w?["System.State"]), AssignedTo = Convert.ToString(w?["System.AssignedTo"]) }; }
            // The stub uses the author as the check-in identity as well, whereas the service can
            // report a different CheckedInBy.
            var who = new IdentityRef(Store.FindUser(c.Author));
            // This stub always returns all changes and work items, ignoring maxChangeCount,
            // includeDetails, includeWorkItems, skip and top, while the service includes changes
            // and work items only when asked for them.
            return new TfvcChangeset
            {
                ChangesetId = c.Id, Comment = c.Comment, CreatedDate = c.CreatedDate, Author = who, CheckedInBy = who, Url = HostStore.BaseUrl + "_apis/tfvc/changesets/" + c.Id,
                WorkItems = c.WorkItems.Select(Wi).ToList(),
                Changes = c.Changes.Select(ch => new TfvcChange(ToItem(Store.TfvcItems.Where(i => i.Path == ch.Path && i.ChangesetId <= c.Id).OrderBy(i => i.ChangesetId).LastOrDefault() ?? new TfvcItemRecord { Path = ch.Path, ChangesetId = c.Id }, c),
                    (VersionControlChangeType)Enum.Parse(typeof(VersionControlChangeType), ch.ChangeType, true))).ToList(),
            };
        });
    }

    public partial class GitHttpClient : VssHttpClientBase
    {
        public GitHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }
        public Task<List<GitRepository>> GetRepositoriesAsync(string project = null, bool? includeLinks = null, bool? includeAllUrls = null, bool? includeHidden = null, object userState = null) => Call(_ =>
        {
            var p = project == null ? null : Project(project);
            return Store.GitRepositories.Where(r => p == null || r.Project == p.Name).Select(r => new GitRepository { Id = r.Id, Name = r.Name, DefaultBranch = r.DefaultBranch, Url = HostStore.BaseUrl + "_apis/git/repositories/" + r.Id, ProjectReference = TeamProjectReference.From<TeamProjectReference>(Store.FindProject(r.Project)) }).ToList();
        });
    }
}
