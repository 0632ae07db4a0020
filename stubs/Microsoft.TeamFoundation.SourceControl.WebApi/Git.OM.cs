// Stands in for the Git part of Microsoft.TeamFoundation.SourceControl.WebApi that the TFS 2017 client (010) calls:
// a repository's items and their content, its branch head, and pushes of one commit, on the AzureDevOpsStandIn store.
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
    public class GitChange : Change<GitItem> { public string SourceServerItem { get; set; } }
    public class GitCommitRef { public string CommitId { get; set; } public string Comment { get; set; } public IEnumerable<GitChange> Changes { get; set; } }
    public class GitRefUpdate { public string Name { get; set; } public string OldObjectId { get; set; } public string NewObjectId { get; set; } }
    public class GitRef { public string Name { get; set; } public string ObjectId { get; set; } }
    public class GitPush { public int PushId { get; set; } public IEnumerable<GitRefUpdate> RefUpdates { get; set; } public IEnumerable<GitCommitRef> Commits { get; set; } public DateTime Date { get; set; } }

    public partial class GitHttpClient
    {
        GitRepositoryRecord Repo(Guid project, string repository)
        {
            var p = Project(project);
            return Store.GitRepositories.FirstOrDefault(r => r.Project == p.Name && (string.Equals(r.Name, repository, StringComparison.OrdinalIgnoreCase) || r.Id.ToString() == repository))
                ?? throw new VssServiceException("TF401019: The Git repository with name or identifier " + repository + " does not exist.");
        }
        static string Norm(string path) => "/" + (path ?? "").Trim('/');
        static bool Under(string p, string scope, VersionControlRecursionType? rec)
        {
            scope = Norm(scope);
            if (string.Equals(p, scope, StringComparison.OrdinalIgnoreCase)) return true;
            var prefix = scope == "/" ? "/" : scope + "/";
            if (rec == null || rec == VersionControlRecursionType.None || !p.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return false;
            return rec == VersionControlRecursionType.Full || p.IndexOf('/', prefix.Length) < 0;
        }
        GitItem Item(GitItemRecord r, bool content)
        {
            // ObjectId is set to the commit id here, while in the service an item's ObjectId is
            // the blob or tree object id, which differs from the commit id.
            var item = new GitItem { Path = r.Path, IsFolder = r.IsFolder, CommitId = r.CommitId, ObjectId = r.CommitId, Url = HostStore.BaseUrl + "_apis/git/repositories/" + r.RepositoryId + "/items?path=" + Uri.EscapeDataString(r.Path) };
            var name = r.Path.Substring(r.Path.LastIndexOf('/') + 1);
            // The content metadata is a fixed UTF-8 text description whatever the file holds,
            // while the service derives encoding and content type from the content itself.
            if (!r.IsFolder) item.ContentMetadata = new FileContentMetadata { Encoding = 65001, FileName = name, Extension = System.IO.Path.GetExtension(name), ContentType = "text/plain" };
            if (content && !r.IsFolder)
            {
                var text = r.ContentBase64 == null ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(r.ContentBase64));
                var prop = typeof(ItemModel).GetProperty("Content");
                prop.SetValue(item, prop.PropertyType == typeof(string) ? text : new ItemContent { Content = text, ContentType = ItemContentType.RawText });
            }
            return item;
        }
        /// <summary>The repository root "/" and every folder and file under the scope.</summary>
        public Task<List<GitItem>> GetItemsAsync(Guid project, string repositoryId, string scopePath = null, VersionControlRecursionType? recursionLevel = null, bool? includeContentMetadata = null, bool? latestProcessedChange = null, bool? download = null, bool? includeLinks = null, object versionDescriptor = null, object userState = null) => Call(_ =>
        {
            // In this stub the version descriptor, includeContentMetadata and download arguments
            // are ignored, so items always come from the head of the repository with metadata on
            // every file; the service honours them.
            var repo = Repo(project, repositoryId);
            var root = new GitItemRecord { RepositoryId = repo.Id, Path = "/", IsFolder = true, CommitId = Store.GitHead(repo.Id) };
            return new[] { root }.Concat(Store.GitTree(repo.Id)).Where(i => Under(i.Path, scopePath, recursionLevel)).OrderBy(i => i.Path).Select(i => Item(i, false)).ToList();
        });
        public Task<GitItem> GetItemAsync(Guid project, string repositoryId, string path, string scopePath = null, VersionControlRecursionType? recursionLevel = null, bool? includeContentMetadata = null, bool? latestProcessedChange = null, bool? download = null, object versionDescriptor = null, bool? includeContent = null, object userState = null) => Call(_ =>
        {
            var repo = Repo(project, repositoryId); var p = Norm(path);
            if (p == "/") return Item(new GitItemRecord { RepositoryId = repo.Id, Path = "/", IsFolder = true, CommitId = Store.GitHead(repo.Id) }, false);
            var r = Store.GitTree(repo.Id).FirstOrDefault(i => string.Equals(i.Path, p, StringComparison.OrdinalIgnoreCase)) ?? throw new VssServiceException("TF401174: The item " + path + " could not be found in the repository " + repo.Name + ".");
            return Item(r, includeContent == true);
        });
        public Task<List<GitRef>> GetRefsAsync(Guid project, string repositoryId, string filter = null, object userState = null) => Call(_ =>
        {
            var repo = Repo(project, repositoryId);
            // Only the default branch is returned here, and the filter is matched against the end
            // of its name; the service lists every ref and matches the filter as a prefix.
            return new List<GitRef> { new GitRef { Name = repo.DefaultBranch, ObjectId = Store.GitHead(repo.Id) } }.Where(r => filter == null || r.Name.EndsWith(filter.TrimStart('/'))).ToList();
        });
        /// <summary>
        /// Applies each commit of the push to the default branch: adds, edits, renames and deletes of files and folders.
        /// The push must name the branch head it starts from (OldObjectId), or it is refused as on the host.
        /// </summary>
        public Task<GitPush> CreatePushAsync(GitPush push, Guid project, string repositoryId, object userState = null) => Call(user =>
        {
            var repo = Repo(project, repositoryId);
            // Only the first ref update is used and its name is not checked, so every push lands
            // on the stub's single branch head; the service updates the named ref.
            var update = push.RefUpdates.First();
            if (update.OldObjectId != Store.GitHead(repo.Id)) throw new VssServiceException("TF401028: The reference " + update.Name + " has already been updated by another client.");
            foreach (var c in push.Commits)
            {
                // Commit ids here are a random GUID padded to 40 characters, not the SHA-1 of the
                // commit as in Git.
                var id = Guid.NewGuid().ToString("N") + "00000000"; var tree = Store.GitTree(repo.Id).ToList();
                var commit = new GitCommitRecord { CommitId = id, RepositoryId = repo.Id, Author = user.IdentityName, Comment = c.Comment, Date = DateTime.UtcNow };
                foreach (var ch in c.Changes)
                {
                    var path = Norm(ch.Item.Path); var source = ch.SourceServerItem == null ? null : Norm(ch.SourceServerItem);
                    var existing = tree.FirstOrDefault(i => string.Equals(i.Path, source ?? path, StringComparison.OrdinalIgnoreCase));
                    if ((ch.ChangeType & VersionControlChangeType.Add) != 0 && tree.Any(i => string.Equals(i.Path, path, StringComparison.OrdinalIgnoreCase))) throw new VssServiceException("TF401028: The path " + path + " already exists.");
                    if ((ch.ChangeType & VersionControlChangeType.Add) == 0 && existing == null) throw new VssServiceException("TF401174: The item " + (source ?? path) + " could not be found.");
                    string content = ch.NewContent == null ? existing?.ContentBase64 : ch.NewContent.ContentType == ItemContentType.Base64Encoded ? ch.NewContent.Content : Convert.ToBase64String(Encoding.UTF8.GetBytes(ch.NewContent.Content ?? ""));
                    if ((ch.ChangeType & (VersionControlChangeType.Rename | VersionControlChangeType.Delete)) != 0)
                        foreach (var u in tree.Where(i => Under(i.Path, source ?? path, VersionControlRecursionType.Full)).ToList())
                        {
                            Store.GitItems.Add(new GitItemRecord { RepositoryId = repo.Id, Path = u.Path, IsFolder = u.IsFolder, Deleted = true, CommitId = id });
                            if ((ch.ChangeType & VersionControlChangeType.Rename) != 0)
                                Store.GitItems.Add(new GitItemRecord { RepositoryId = repo.Id, Path = path + u.Path.Substring(source.Length), IsFolder = u.IsFolder, ContentBase64 = u.ContentBase64, CommitId = id });
                        }
                    else Store.GitItems.Add(new GitItemRecord { RepositoryId = repo.Id, Path = path, IsFolder = ch.Item.IsFolder, ContentBase64 = ch.Item.IsFolder ? null : content, CommitId = id });
                    commit.Paths.Add(path);
                }
                Store.GitCommits.Add(commit);
                c.CommitId = id;
            }
            Store.Save();
            return new GitPush { PushId = Store.GitCommits.Count, Date = DateTime.UtcNow, Commits = push.Commits, RefUpdates = new[] { new GitRefUpdate { Name = update.Name, OldObjectId = update.OldObjectId, NewObjectId = Store.GitHead(repo.Id) } } };
        });
    }
}
