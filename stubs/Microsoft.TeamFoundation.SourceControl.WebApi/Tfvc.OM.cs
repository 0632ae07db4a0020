// Stands in for more of Microsoft.TeamFoundation.SourceControl.WebApi, the part the TFS 2017 client (010) calls:
// reading TFVC items with their content, listing changesets of a path and checking in a changeset of adds,
// edits, renames and deletes, on the AzureDevOpsStandIn store; and Git items with their content metadata.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AzureDevOpsStandIn;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;

namespace Microsoft.TeamFoundation.SourceControl.WebApi
{
    public enum VersionControlRecursionType { None = 0, OneLevel = 1, OneLevelPlusNestedEmptyFolders = 4, Full = 120 }
    public enum TfvcVersionType { None, Changeset, Shelveset, Change, Date, Latest, Tip, MergeSource }
    public enum TfvcVersionOption { None, Previous, UseRename }
    public class TfvcVersionDescriptor { public TfvcVersionType VersionType { get; set; } public string Version { get; set; } public TfvcVersionOption VersionOption { get; set; } }
    public class TfvcChangesetSearchCriteria { public string ItemPath { get; set; } public string Author { get; set; } public int FromId { get; set; } public int ToId { get; set; } }
    public class FileContentMetadata
    {
        public int Encoding { get; set; } public string ContentType { get; set; } public string FileName { get; set; } public string Extension { get; set; }
        public bool IsBinary { get; set; } public bool IsImage { get; set; } public string VsLink { get; set; }
    }
    public partial class ItemModel { public FileContentMetadata ContentMetadata { get; set; } }
    public partial class TfvcChange { public string SourceServerItem { get; set; } }
    public partial class TfvcChangeset { public List<Guid> TeamProjectIds { get; set; } }
    public class GitItem : ItemModel { public string ObjectId { get; set; } public string CommitId { get; set; } }

    public partial class TfvcHttpClient
    {
        /// <summary>The version of the path current at changeset cs (or the latest); null when it has none or was deleted.</summary>
        TfvcItemRecord At(string path, int? cs = null) =>
            Store.TfvcItems.Where(i => string.Equals(i.Path, path, StringComparison.OrdinalIgnoreCase) && (cs == null || i.ChangesetId <= cs)).OrderBy(i => i.ChangesetId).LastOrDefault() is TfvcItemRecord r && !r.Deleted ? r : null;
        static bool Under(string p, string scope, VersionControlRecursionType? rec)
        {
            scope = scope.TrimEnd('/');
            if (string.Equals(p, scope, StringComparison.OrdinalIgnoreCase)) return true;
            if (rec == null || rec == VersionControlRecursionType.None || !p.StartsWith(scope + "/", StringComparison.OrdinalIgnoreCase)) return false;
            // OneLevelPlusNestedEmptyFolders is treated like OneLevel in this stub, so nested
            // empty folders are not returned as the service would return them.
            return rec == VersionControlRecursionType.Full || p.IndexOf('/', scope.Length + 1) < 0;
        }
        /// <summary>
        /// Only a changeset version is honoured in this stub; every other version type, and any
        /// version option, falls back to the latest version, unlike the service.
        /// </summary>
        static int? Version(TfvcVersionDescriptor d) => d != null && d.VersionType == TfvcVersionType.Changeset ? int.Parse(d.Version) : null;
        TfvcItem Item(TfvcItemRecord r, bool content)
        {
            var item = ToItem(r, Store.Changesets.FirstOrDefault(c => c.Id == r.ChangesetId));
            var name = r.Path.Substring(r.Path.LastIndexOf('/') + 1);
            // The metadata is a fixed UTF-8 text description whatever the file holds, while the
            // service derives it from the content.
            if (!r.IsFolder) item.ContentMetadata = new FileContentMetadata { Encoding = 65001, FileName = name, Extension = System.IO.Path.GetExtension(name), ContentType = "text/plain" };
            if (content && !r.IsFolder) SetContent(item, r.ContentBase64 == null ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(r.ContentBase64)));
            return item;
        }
        /// <summary>The item's text content: ItemModel.Content is a string in the client library (ItemContent in the stub's first cut).</summary>
        static void SetContent(ItemModel item, string text)
        {
            var p = typeof(ItemModel).GetProperty("Content");
            p.SetValue(item, p.PropertyType == typeof(string) ? text : new ItemContent { Content = text, ContentType = ItemContentType.RawText });
        }

        public Task<List<TfvcItem>> GetItemsAsync(Guid project, string scopePath = null, VersionControlRecursionType? recursionLevel = null, bool? includeLinks = null, TfvcVersionDescriptor versionDescriptor = null, object userState = null) => Call(_ =>
        {
            var p = Project(project); var scope = scopePath ?? "$/" + p.Name;
            return Store.TfvcItems.Select(i => i.Path).Distinct(StringComparer.OrdinalIgnoreCase).Where(x => Under(x, scope, recursionLevel))
                .Select(x => At(x, Version(versionDescriptor))).Where(r => r != null).OrderBy(r => r.Path).Select(r => Item(r, false)).ToList();
        });
        public Task<TfvcItem> GetItemAsync(Guid project, string path, string fileName = null, bool? download = null, string scopePath = null, VersionControlRecursionType? recursionLevel = null, TfvcVersionDescriptor versionDescriptor = null, bool? includeContent = null, object userState = null) =>
            Call(_ => { Project(project); var r = At(path, Version(versionDescriptor)) ?? throw new VssServiceException("TF401174: The item " + path + " could not be found."); return Item(r, includeContent == true); });
        /// <summary>The changesets touching the search path (or all), newest first.</summary>
        public Task<List<TfvcChangesetRef>> GetChangesetsAsync(Guid project, int? maxCommentLength = null, int? skip = null, int? top = null, string orderby = null, TfvcChangesetSearchCriteria searchCriteria = null, object userState = null) => Call(_ =>
        {
            Project(project);
            // This stub filters only by item path: the project, Author, FromId, ToId, orderby and
            // maxCommentLength arguments are ignored, where the service applies them.
            return Store.Changesets.Where(c => searchCriteria?.ItemPath == null || c.Changes.Any(ch => Under(ch.Path, searchCriteria.ItemPath, VersionControlRecursionType.Full)))
                .OrderByDescending(c => c.Id).Skip(skip ?? 0).Take(top ?? int.MaxValue)
                .Select(c => new TfvcChangesetRef { ChangesetId = c.Id, Comment = c.Comment, CreatedDate = c.CreatedDate, Author = new IdentityRef(Store.FindUser(c.Author)), CheckedInBy = new IdentityRef(Store.FindUser(c.Author)), Url = HostStore.BaseUrl + "_apis/tfvc/changesets/" + c.Id }).ToList();
        });
        /// <summary>
        /// Checks the changes in as one new changeset. An edit, rename or delete must name the version it
        /// starts from (Item.ChangesetVersion): a newer change to the item is a conflict, as on the host.
        /// </summary>
        public Task<TfvcChangesetRef> CreateChangesetAsync(TfvcChangeset changeset, string project = null, object userState = null) => Call(user =>
        {
            // The project argument is ignored in this stub.
            var id = Store.Changesets.Select(c => c.Id).DefaultIfEmpty(0).Max() + 1;
            var rec = new ChangesetRecord { Id = id, Author = user.IdentityName, Comment = changeset.Comment, CreatedDate = DateTime.UtcNow };
            var items = new List<TfvcItemRecord>();
            foreach (var ch in changeset.Changes)
            {
                var path = ch.Item.Path; var type = ch.ChangeType; var source = ch.SourceServerItem ?? path;
                var old = At(source);
                if ((type & VersionControlChangeType.Add) != 0 ? At(path) != null : old == null)
                    throw new VssServiceException((type & VersionControlChangeType.Add) != 0 ? "TF14050: The item " + path + " already exists." : "TF14021: The item " + source + " does not exist.");
                if ((type & VersionControlChangeType.Add) == 0 && ch.Item.ChangesetVersion != 0 && old.ChangesetId > ch.Item.ChangesetVersion)
                    throw new VssServiceException("TF14083: The item " + source + " has been changed since version " + ch.Item.ChangesetVersion + ".");
                string content = ch.NewContent == null ? old?.ContentBase64 : ch.NewContent.ContentType == ItemContentType.Base64Encoded ? ch.NewContent.Content : Convert.ToBase64String(Encoding.UTF8.GetBytes(ch.NewContent.Content ?? ""));
                bool folder = ch.Item.IsFolder || (old?.IsFolder ?? false);
                if ((type & VersionControlChangeType.Rename) != 0)
                {
                    // A folder moves with everything under it.
                    foreach (var under in Store.TfvcItems.Select(i => i.Path).Distinct().Where(x => Under(x, source, VersionControlRecursionType.Full)).Select(x => At(x)).Where(r => r != null).ToList())
                    {
                        items.Add(new TfvcItemRecord { Path = under.Path, ChangesetId = id, Deleted = true, IsFolder = under.IsFolder });
                        items.Add(new TfvcItemRecord { Path = path + under.Path.Substring(source.Length), ChangesetId = id, IsFolder = under.IsFolder, ContentBase64 = under.ContentBase64 });
                    }
                }
                else if ((type & VersionControlChangeType.Delete) != 0)
                    foreach (var under in Store.TfvcItems.Select(i => i.Path).Distinct().Where(x => Under(x, path, VersionControlRecursionType.Full)).Select(x => At(x)).Where(r => r != null).ToList())
                        items.Add(new TfvcItemRecord { Path = under.Path, ChangesetId = id, Deleted = true, IsFolder = under.IsFolder });
                else items.Add(new TfvcItemRecord { Path = path, ChangesetId = id, IsFolder = folder, ContentBase64 = folder ? null : content });
                rec.Changes.Add(new TfvcChangeRecord { Path = path, ChangeType = type.ToString().ToLowerInvariant() });
            }
            Store.TfvcItems.AddRange(items); Store.Changesets.Add(rec); Store.Save();
            return new TfvcChangesetRef { ChangesetId = id, Comment = rec.Comment, CreatedDate = rec.CreatedDate, Author = new IdentityRef(user), CheckedInBy = new IdentityRef(user), Url = HostStore.BaseUrl + "_apis/tfvc/changesets/" + id };
        });
    }
}
