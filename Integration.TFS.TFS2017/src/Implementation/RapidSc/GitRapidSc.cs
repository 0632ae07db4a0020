/*
 * Each write builds one GitChange, or many for CopyFolder, and passes it to Push. Push reads the
 * repository's first ref and sends one commit on top of that ref's current commit as a single
 * push. Reads go through GetItemAsync or GetItemsAsync and wrap the returned items in
 * GitRapidScFile and GitRapidScFolder. Every call makes a new GitHttpClient from data.BaseUri and
 * data.Credential and blocks on the server through .Result. Most failures are logged and returned
 * as Failed results carrying the exception; IsRepoExists answers false instead.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.VisualStudio.Services.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Integration.TFS.TFS2017.Implementation.RapidSc
{
    /// <summary>
    /// Rapid source control over the project's Git repository (data.GITRepoName): every change is
    /// one commit pushed onto the default branch from its current head. Paths are repository paths
    /// such as "/Docs/a.txt".
    /// </summary>
    public class GitRapidSc : IRapidSourceControl
    {
        /// <summary>
        /// True when the project has a Git repository of the given name; any failure counts as no.
        /// </summary>
        public static bool IsRepoExists(RapidScData data)
        {
            try
            {
                GitHttpClient client = new GitHttpClient(data.BaseUri, RapidScUtility.GetVssCredentials(data.Credential));
                // The repository name is compared case-insensitively, so "Docs" and "docs" both
                // match; the project is addressed by its id as text.
                return client.GetRepositoriesAsync(data.ProjectId.ToString()).Result.Any(r => string.Equals(r.Name, data.GITRepoName, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                return false;
            }
        }

        private static GitHttpClient Client(RapidScData data)
        {
            // A new client per call; nothing is cached between operations.
            return new GitHttpClient(data.BaseUri, RapidScUtility.GetVssCredentials(data.Credential));
        }

        /// <summary>
        /// Pushes one commit with the given changes; the result's Tag is the push.
        /// </summary>
        private static OperationResult Push(RapidScData data, string method, params GitChange[] changes)
        {
            DebugLogger.LogStart("GitRapidSc", method);
            OperationResult result;
            try
            {
                GitHttpClient client = Client(data);
                // The first ref the server lists is the one moved; an empty ref list makes First
                // throw, which ends as a Failed result.
                GitRef head = client.GetRefsAsync(data.ProjectId, data.GITRepoName).Result.First();
                // OldObjectId is the ref's current commit, so the server accepts the push only if
                // the ref has not moved since it was read.
                GitPush push = new GitPush
                {
                    RefUpdates = new[] { new GitRefUpdate { Name = head.Name, OldObjectId = head.ObjectId } },
                    Commits = new[] { new GitCommitRef { Comment = data.Comments, Changes = changes } }
                };
                // Blocks until the server answers; the pushed GitPush becomes the result's Tag.
                result = new OperationResult(OperationStatusTypes.Success, client.CreatePushAsync(push, data.ProjectId, data.GITRepoName).Result);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                // The exception travels in the result, so callers can inspect it without a throw.
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }
            DebugLogger.LogEnd("GitRapidSc", method);
            return result;
        }

        private static ItemContent Content(RapidScData data)
        {
            // The whole stream is buffered in memory before encoding, so memory use follows file
            // size.
            using (MemoryStream ms = new MemoryStream())
            {
                // Rewinding needs a seekable stream; content is always sent from the start,
                // whatever position the caller left.
                data.Content.Position = 0;
                data.Content.CopyTo(ms);
                // For example, the two bytes 0x48 0x69 are sent as "SGk=".
                return new ItemContent { Content = Convert.ToBase64String(ms.ToArray()), ContentType = ItemContentType.Base64Encoded };
            }
        }

        public OperationResult AddFile(RapidScData data)
        {
            // Content(data) runs before Push, outside Push's try, so an error reading the stream
            // is thrown to the caller.
            return Push(data, "AddFile", new GitChange { ChangeType = VersionControlChangeType.Add, Item = new GitItem { Path = data.ServerPath }, NewContent = Content(data) });
        }

        public OperationResult UpdateFile(RapidScData data)
        {
            return Push(data, "UpdateFile", new GitChange { ChangeType = VersionControlChangeType.Edit, Item = new GitItem { Path = data.ServerPath }, NewContent = Content(data) });
        }

        public OperationResult RenameFile(RapidScData data)
        {
            // Item.Path is the destination; SourceServerItem names the old path.
            return Push(data, "RenameFile", new GitChange { ChangeType = VersionControlChangeType.Rename, Item = new GitItem { Path = data.NewServerPath }, SourceServerItem = data.ServerPath });
        }

        public OperationResult DeleteFile(RapidScData data)
        {
            return Push(data, "DeleteFile", new GitChange { ChangeType = VersionControlChangeType.Delete, Item = new GitItem { Path = data.ServerPath } });
        }

        /// <summary>
        /// A move is a rename to the new path.
        /// </summary>
        public OperationResult MoveFile(RapidScData data)
        {
            return RenameFile(data);
        }

        public OperationResult CopyFile(RapidScData data)
        {
            // The copied content comes from GetFile, which re-encodes the file's text as UTF-8.
            OperationResult result = GetFile(data);
            if (result.OperationStatus == OperationStatusTypes.Success)
            {
                string origServerPath = data.ServerPath;
                // AddFile reads data.ServerPath, so it is pointed at the destination for that call
                // and restored afterwards.
                data.ServerPath = data.NewServerPath;
                // data.Content stays the copied stream after return; only ServerPath is put back.
                data.Content = (Stream)result.Tag;
                result = AddFile(data);
                data.ServerPath = origServerPath;
            }
            return result;
        }

        /// <summary>
        /// The file's content as a UTF-8 stream.
        /// </summary>
        public OperationResult GetFile(RapidScData data)
        {
            try
            {
                // includeContent makes the server return the file body with the item; a folder
                // path is answered as not found.
                GitItem item = Client(data).GetItemAsync(data.ProjectId, data.GITRepoName, data.ServerPath, includeContent: true).Result;
                if (item == null || item.IsFolder)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "File not found at path " + data.ServerPath);
                }
                // A file with no content gives an empty stream at position 0.
                return new OperationResult(OperationStatusTypes.Success, new MemoryStream(Encoding.UTF8.GetBytes(new GitRapidScFile(item).Content ?? string.Empty)));
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                return new OperationResult(OperationStatusTypes.Failed, null, e);
            }
        }

        /// <summary>
        /// Only the folder item itself, without its children.
        /// </summary>
        public OperationResult GetFolder(RapidScData data)
        {
            try
            {
                // Without includeContent only the item's metadata comes back, which is enough to
                // build the folder object.
                GitItem item = Client(data).GetItemAsync(data.ProjectId, data.GITRepoName, data.ServerPath).Result;
                if (item == null || !item.IsFolder)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "Folder not found at path " + data.ServerPath);
                }
                return new OperationResult(OperationStatusTypes.Success, new GitRapidScFolder(item));
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                return new OperationResult(OperationStatusTypes.Failed, null, e);
            }
        }

        public OperationResult AddFolder(RapidScData data)
        {
            // The folder is sent as its own Add change with IsFolder set and no content.
            return Push(data, "AddFolder", new GitChange { ChangeType = VersionControlChangeType.Add, Item = new GitItem { Path = data.ServerPath, IsFolder = true } });
        }

        public OperationResult RenameFolder(RapidScData data)
        {
            // Same shape as RenameFile, with IsFolder set on the destination item.
            return Push(data, "RenameFolder", new GitChange { ChangeType = VersionControlChangeType.Rename, Item = new GitItem { Path = data.NewServerPath, IsFolder = true }, SourceServerItem = data.ServerPath });
        }

        public OperationResult DeleteFolder(RapidScData data)
        {
            return Push(data, "DeleteFolder", new GitChange { ChangeType = VersionControlChangeType.Delete, Item = new GitItem { Path = data.ServerPath, IsFolder = true } });
        }

        public OperationResult MoveFolder(RapidScData data)
        {
            return RenameFolder(data);
        }

        /// <summary>
        /// Copies every file under the folder, keeping their places below the new path, in one commit.
        /// </summary>
        public OperationResult CopyFolder(RapidScData data)
        {
            try
            {
                GitHttpClient client = Client(data);
                // Trimming lets a trailing slash on ServerPath still match the item paths returned
                // below.
                string from = data.ServerPath.TrimEnd('/');
                // Each file is read again with its content, so a folder of n files costs n+1
                // server calls before the push.
                List<GitChange> changes = client.GetItemsAsync(data.ProjectId, data.GITRepoName, from, VersionControlRecursionType.Full).Result
                    .Where(i => !i.IsFolder)
                    .Select(i => client.GetItemAsync(data.ProjectId, data.GITRepoName, i.Path, includeContent: true).Result)
                    .Select(i => new GitChange
                    {
                        ChangeType = VersionControlChangeType.Add,
                        Item = new GitItem { Path = data.NewServerPath.TrimEnd('/') + i.Path.Substring(from.Length) },
                        NewContent = new ItemContent { Content = new GitRapidScFile(i).Content ?? string.Empty, ContentType = ItemContentType.RawText }
                    }).ToList();
                // A folder with no files gives a push with an empty change array.
                return Push(data, "CopyFolder", changes.ToArray());
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                return new OperationResult(OperationStatusTypes.Failed, null, e);
            }
        }

        /// <summary>
        /// The folder at data.ServerPath (the repository root when empty) with everything under it;
        /// with includeData the files carry their content.
        /// </summary>
        public OperationResult GetFileStructure(RapidScData data, bool includeData = false)
        {
            try
            {
                GitHttpClient client = Client(data);
                // An empty ServerPath means the whole repository from "/".
                string root = string.IsNullOrEmpty(data.ServerPath) ? "/" : data.ServerPath;
                // Full recursion lists the scope item itself and everything below it in one call.
                List<GitItem> items = client.GetItemsAsync(data.ProjectId, data.GITRepoName, root, VersionControlRecursionType.Full).Result;
                if (includeData)
                {
                    // Folders stay as listed; each file costs one more call to get its body.
                    items = items.Select(i => i.IsFolder ? i : client.GetItemAsync(data.ProjectId, data.GITRepoName, i.Path, includeContent: true).Result).ToList();
                }
                // Keys are lower-cased paths, so lookups below ignore case; two folders differing
                // only in case make ToDictionary throw, ending as a Failed result.
                Dictionary<string, GitRapidScFolder> folders = items.Where(i => i.IsFolder).ToDictionary(i => i.Path.ToLower(), i => new GitRapidScFolder(i));
                foreach (GitItem item in items)
                {
                    // Worked examples: "/Docs/a.txt" has its last '/' at index 5, giving parent
                    // "/Docs" as "/docs"; "/a.txt" has its last '/' at 0, and Math.Max makes that
                    // 1, giving "/"; "/" itself has no parent.
                    string parent = item.Path == "/" ? null : item.Path.Substring(0, Math.Max(1, item.Path.LastIndexOf('/'))).ToLower();
                    // The requested folder's own parent lies outside the listing, so it is skipped
                    // here and the requested folder stays the top of the tree.
                    if (parent == null || !folders.ContainsKey(parent))
                    {
                        continue;
                    }
                    if (item.IsFolder)
                    {
                        // Children are linked by reference to the same dictionary objects, so
                        // deeper levels fill in whatever the loop's order.
                        folders[parent].FoldersInternal.Add(folders[item.Path.ToLower()]);
                    }
                    else
                    {
                        folders[parent].FilesInternal.Add(new GitRapidScFile(item));
                    }
                }
                // For example, ServerPath "/Docs/" looks up "/docs" and "" looks up "/"; a path
                // that is a file has no folder key, and the KeyNotFoundException ends as a Failed
                // result.
                return new OperationResult(OperationStatusTypes.Success, folders[root.TrimEnd('/').Length == 0 ? "/" : root.TrimEnd('/').ToLower()]);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                return new OperationResult(OperationStatusTypes.Failed, null, e);
            }
        }
    }
}
