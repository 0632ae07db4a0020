/*
 * Exposes create, read, rename, copy, move and delete operations on a Team Foundation Version
 * Control repository through TfvcHttpClient. Each outcome is wrapped in an OperationResult whose
 * Tag carries the payload. Every public method builds credentials from the caller's RapidScData,
 * opens its own client, blocks on the async call with .Result, and turns any exception into a
 * Failed result. Single-item writes submit one-change changesets, while copies and moves are
 * composed from GetFile, AddFile, AddFolder and the delete methods. Those compositions overwrite
 * data.ServerPath and data.Content as they go, so the caller's RapidScData carries state between
 * calls and is left changed afterwards.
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
using System.Threading.Tasks;

namespace Integration.TFS.TFS2017.Implementation.RapidSc
{
    /// <summary>
    /// Holds no fields, so calls share nothing except what they write into the RapidScData they are
    /// given.
    /// </summary>
    public class TfvcRapidSc : IRapidSourceControl
    {
        /// <summary>
        /// Turns the flat, recursive item listing into a tree rooted at rootPath, matching paths
        /// case-insensitively by lowercasing every key. A file's parent is the text before its last
        /// '/', and each non-root folder's parent is found the same way; that parent must be in the
        /// listing, or the dictionary indexer throws KeyNotFoundException. For example, root
        /// "$/Proj", folder "$/Proj/src" and file "$/Proj/src/a.cs" give the file key "$/proj/src",
        /// so a.cs goes into src and src goes into the root.
        /// </summary>
        private TfvcRapidScFolder GetScItems(List<TfvcItem> tfvcItems, string rootPath)
        {
            DebugLogger.LogStart("TfvcRapidSc", "GetScItems");
            TfvcRapidScFolder item = null;
            // The root is looked up among the lowercased folder keys, so it must equal one
            // folder's path apart from case; a trailing slash would make the final lookup throw.
            string lowerRootPath = rootPath.ToLower();

            Dictionary<string, TfvcRapidScFolder> folders = new Dictionary<string, TfvcRapidScFolder>();
            Dictionary<string, List<TfvcRapidScFile>> folderFiles = new Dictionary<string, List<TfvcRapidScFile>>();

            for (int i = 0; i < tfvcItems.Count; i++)
            {
                if (tfvcItems[i].IsFolder)
                {
                    TfvcRapidScFolder folder = new TfvcRapidScFolder(tfvcItems[i]);
                    // Add throws ArgumentException if two folders have the same path apart from
                    // case, which GetFileStructure's catch turns into a Failed result.
                    folders.Add(folder.Path.ToLower(), folder);
                }
                else
                {
                    // Files are first grouped by parent key so that each folder receives all of
                    // its files in one AddRange below.
                    TfvcRapidScFile file = new TfvcRapidScFile(tfvcItems[i]);
                    int index = file.Path.LastIndexOf("/");
                    string parentFolderKey = file.Path.Substring(0, index).ToLower();
                    if (!folderFiles.ContainsKey(parentFolderKey))
                    {
                        folderFiles.Add(parentFolderKey, new List<TfvcRapidScFile>());
                    }
                    folderFiles[parentFolderKey].Add(file);
                }
            }

            // Every file group needs a matching folder entry; a file whose parent folder is
            // missing from the listing makes this indexer throw.
            foreach (string key in folderFiles.Keys)
            {
                TfvcRapidScFolder folder = folders[key];
                folder.FilesInternal.AddRange(folderFiles[key]);
            }

            foreach (string key in folders.Keys)
            {
                // The root is the one folder left unattached; every other folder is hung under the
                // key formed by cutting its last segment, so "$/proj/src/lib" goes under
                // "$/proj/src".
                if (key != lowerRootPath)
                {
                    int index = key.LastIndexOf("/");
                    string parentKey = key.Substring(0, index);
                    TfvcRapidScFolder parentFolder = folders[parentKey];
                    parentFolder.FoldersInternal.Add(folders[key]);
                }
            }

            // The root comes back with its whole subtree linked, since the loops above changed the
            // folder objects held in the dictionary.
            item = folders[lowerRootPath];

            DebugLogger.LogEnd("TfvcRapidSc", "GetScItems");
            return item;
        }

        /// <summary>
        /// Copies the tree at data.ServerPath by replaying it item by item: each folder becomes an
        /// AddFolder changeset, and each file is read with GetFile and written with AddFile, so
        /// copying n items creates n separate changesets. The first failure stops the walk and is
        /// returned, and items already copied stay in place. data.ServerPath and data.Content are
        /// overwritten for every item, so callers that need the source path must save it first, as
        /// MoveFolder does.
        /// </summary>
        private OperationResult CopyFolderCore(RapidScData data)
        {
            DebugLogger.LogStart("TfvcRapidSc", "CopyFolderCore");
            OperationResult result = null;

            try
            {
                string fromPath = data.ServerPath;
                string toPath = data.NewServerPath;
                string fromMinusProject = string.Empty;
                string toPath2 = string.Empty;

                // Copying the project root itself is refused before any server call is made.
                if (fromPath == "$/" + data.ProjectName)
                {
                    DebugLogger.LogDebug("From path cannot be root '$/" + data.ProjectName + "'");
                    DebugLogger.LogEnd("TfvcRapidSc", "CopyFolderCore");

                    result = new OperationResult(OperationStatusTypes.Failed, "From path cannot be root '$/" + data.ProjectName + "'");
                    return result;
                }

                // Trailing slashes are trimmed so that the LastIndexOf calls below find the
                // separator before the last segment, not the final character.
                if (fromPath.EndsWith("/"))
                {
                    fromPath = fromPath.Remove(fromPath.Length - 1);
                }

                if (toPath != "$/" + data.ProjectName)
                {
                    if (toPath.EndsWith("/"))
                    {
                        toPath = toPath.Remove(toPath.Length - 1);
                    }
                }

                VssCredentials vssCredentials = RapidScUtility.GetVssCredentials(data.Credential);
                TfvcHttpClient client = new TfvcHttpClient(data.BaseUri, vssCredentials);
                // Full recursion lists the source folder itself as well as everything beneath it,
                // all at the latest version.
                List<TfvcItem> items = client.GetItemsAsync(data.ProjectId, fromPath, VersionControlRecursionType.Full, versionDescriptor: new TfvcVersionDescriptor() { VersionType = TfvcVersionType.Latest }).Result;

                // fromDir is the source's parent with a trailing slash, and cutting it off each
                // item path leaves a part that starts with the source's own name. For
                // "$/Proj/src/lib" the last slash is at index 10, so fromDir is "$/Proj/src/" and
                // "$/Proj/src/lib/a.cs" becomes "lib/a.cs". An index of 1 means the source sits
                // directly under "$/", and fromDir stays empty.
                int fromLastIndex = fromPath.LastIndexOf("/");
                string fromDir = string.Empty;
                if (fromLastIndex > 1)
                {
                    fromDir = fromPath.Substring(0, fromLastIndex + 1);
                }

                // toPath is cut back to its parent plus a trailing slash, so its last segment
                // gives way to the source's own name: "$/Proj/dest/lib" becomes "$/Proj/dest/",
                // and the copied folder "lib" lands at "$/Proj/dest/lib".
                int toLastIndex = toPath.LastIndexOf("/");
                if (toLastIndex > 0)
                {
                    toPath = toPath.Substring(0, toLastIndex + 1);
                }

                foreach (TfvcItem tfvcItem in items)
                {
                    fromMinusProject = tfvcItem.Path;
                    // With no fromDir, the "$/" plus project name prefix is removed instead, so
                    // "$/Proj/a.cs" becomes "/a.cs" with its leading slash kept.
                    fromMinusProject = string.IsNullOrEmpty(fromDir) ? fromMinusProject.Substring(("$/" + data.ProjectName).Length) : fromMinusProject.Substring(fromDir.Length);
                    toPath2 = toPath == "$/" + data.ProjectName || toPath.EndsWith("/") ? toPath + fromMinusProject : toPath + "/" + fromMinusProject;

                    if (tfvcItem.IsFolder)
                    {
                        // AddFolder reads its target from data.ServerPath, so the shared data is
                        // repointed at the copy's path before each call.
                        data.ServerPath = toPath2;
                        result = AddFolder(data);

                        if (result.OperationStatus == OperationStatusTypes.Success)
                        {
                            // A successful folder add moves on to the next item; any failure ends
                            // the walk and keeps that result.
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        // The source file is read from its own listed path; data is then repointed
                        // at the target, with the read stream as content for AddFile.
                        data.ServerPath = tfvcItem.Path;
                        result = GetFile(data);
                        if (result.OperationStatus != OperationStatusTypes.Success)
                        {
                            break;
                        }

                        // GetFile puts a MemoryStream in Tag, and AddFile rewinds it to position 0
                        // before reading, so the stream needs no reset here.
                        Stream stream = (Stream)result.Tag;
                        data.ServerPath = toPath2;
                        data.Content = stream;
                        result = AddFile(data);

                        if (result.OperationStatus != OperationStatusTypes.Success)
                        {
                            break;
                        }
                    }
                }
                // A fully successful copy returns SuccessWithNoMessage instead of the last
                // changeset reference. If the listing was empty, result is still null here, so
                // this check throws and the catch reports Failed.
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    result = OperationResult.SuccessWithNoMessage;
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd("TfvcRapidSc", "CopyFolderCore");
            return result;
        }

        /// <summary>
        /// Returns the tree under data.ServerPath, fully recursive, at the latest version. An empty
        /// ServerPath is sent to the server as null, which lists the project's root "$/" plus
        /// data.ProjectName, and the tree is rooted there.
        /// </summary>
        public OperationResult GetFileStructure(RapidScData data, bool includeData = false)
        {
            DebugLogger.LogStart("TfvcRapidSc", "GetFileStructure");
            OperationResult result = null;

            try
            {
                VssCredentials vssCredentials = RapidScUtility.GetVssCredentials(data.Credential);
                TfvcHttpClient client = new TfvcHttpClient(data.BaseUri, vssCredentials);
                List<TfvcItem> items = client.GetItemsAsync(data.ProjectId, string.IsNullOrEmpty(data.ServerPath) ? null : data.ServerPath, VersionControlRecursionType.Full, versionDescriptor: new TfvcVersionDescriptor() { VersionType = TfvcVersionType.Latest }).Result;

                // With includeData, each file is fetched a second time with its content, and all
                // requests run at once; folder entries are kept as first listed.
                if (includeData)
                {
                    List<Task> tasks = new List<Task>();
                    Task<TfvcItem> task = null;
                    List<TfvcItem> tbdItems = new List<TfvcItem>();
                    foreach (TfvcItem item in items)
                    {
                        if (!item.IsFolder)
                        {
                            tbdItems.Add(item);
                            // The true argument asks for the file's content, and each task starts
                            // at once, so all downloads overlap before the wait below.
                            task = client.GetItemAsync(data.ProjectId, item.Path, null, null, null, null, null, true, null);
                            tasks.Add(task);
                        }
                    }
                    // The content-less file entries are dropped and their fetched versions
                    // appended after the wait, which places files after folders in the list;
                    // GetScItems does not depend on that order.
                    items.RemoveAll(it => tbdItems.Contains(it));

                    // If any download fails, WaitAll throws an AggregateException, and the whole
                    // call returns Failed rather than a partial tree.
                    Task.WaitAll(tasks.ToArray());
                    foreach (Task t in tasks)
                    {
                        items.Add(((Task<TfvcItem>)t).Result);
                    }
                }

                // The root passed here is the same path the listing was requested for, so
                // GetScItems can find it among the folder keys.
                TfvcRapidScFolder folder = GetScItems(items, string.IsNullOrEmpty(data.ServerPath) ? "$/" + data.ProjectName : data.ServerPath);
                // Tag holds the root TfvcRapidScFolder with its files and subfolders already
                // linked.
                result = new OperationResult(OperationStatusTypes.Success, folder);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }
            DebugLogger.LogEnd("TfvcRapidSc", "GetFileStructure");
            return result;
        }

        /// <summary>
        /// Adds one new file at data.ServerPath in its own changeset, with data.Comments as the
        /// comment; Tag carries the returned TfvcChangesetRef.
        /// </summary>
        public OperationResult AddFile(RapidScData data)
        {
            DebugLogger.LogStart("TfvcRapidSc", "AddFile");
            OperationResult result = null;

            try
            {
                VssCredentials vssCredentials = RapidScUtility.GetVssCredentials(data.Credential);
                byte[] content;
                using (var ms = new MemoryStream())
                {
                    // The stream is rewound before copying, so a stream already read to its end is
                    // still sent whole; a stream that cannot seek throws here, and the call
                    // returns Failed.
                    data.Content.Position = 0;
                    data.Content.CopyTo(ms);
                    content = ms.ToArray();
                }
                // Content travels as Base64 text, so arbitrary bytes can be sent, and the metadata
                // below states Base64 together with the UTF-8 code page.
                string encodedContent = Convert.ToBase64String(content);

                TfvcHttpClient client = new TfvcHttpClient(data.BaseUri, vssCredentials);

                TfvcChangeset changeset = new TfvcChangeset
                {
                    TeamProjectIds = new Guid[] { data.ProjectId }.ToList(),
                    Changes = new TfvcChange[]
                    {
                        new TfvcChange
                        {
                            // An Add change needs no base version, unlike the edit, rename and
                            // delete methods, which look one up first.
                            ChangeType = VersionControlChangeType.Add,
                            Item = new TfvcItem
                            {
                                Path = data.ServerPath,
                                ContentMetadata = new FileContentMetadata
                                {
                                    Encoding = Encoding.UTF8.CodePage,
                                    ContentType = ItemContentType.Base64Encoded.ToString()
                                },
                            },
                            NewContent = new ItemContent
                            {
                                Content = encodedContent,
                                ContentType = ItemContentType.Base64Encoded,
                            }
                        }
                    },
                    Comment = data.Comments
                };

                // Blocking on .Result makes the changeset creation synchronous, and a rejection
                // from the server arrives as an exception that becomes a Failed result.
                TfvcChangesetRef changesetRef = client.CreateChangesetAsync(changeset).Result;

                result = new OperationResult(OperationStatusTypes.Success, changesetRef);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd("TfvcRapidSc", "AddFile");
            return result;
        }

        /// <summary>
        /// Replaces the content of the existing file at data.ServerPath with data.Content, encoded
        /// as in AddFile, in a single Edit changeset.
        /// </summary>
        public OperationResult UpdateFile(RapidScData data)
        {
            DebugLogger.LogStart("TfvcRapidSc", "UpdateFile");
            OperationResult result = null;

            try
            {
                VssCredentials vssCredentials = RapidScUtility.GetVssCredentials(data.Credential);
                byte[] content;
                using (var ms = new MemoryStream())
                {
                    data.Content.Position = 0;
                    data.Content.CopyTo(ms);
                    content = ms.ToArray();
                }
                string encodedContent = Convert.ToBase64String(content);

                TfvcHttpClient client = new TfvcHttpClient(data.BaseUri, vssCredentials);

                // The edit is based on the single changeset that the top: 1 query returns for this
                // path; a path with no history leaves the list empty, and indexing it throws,
                // giving Failed.
                List<TfvcChangesetRef> changesetRefs = client.GetChangesetsAsync(data.ProjectId, top: 1, searchCriteria: new TfvcChangesetSearchCriteria() { ItemPath = data.ServerPath }).Result;

                TfvcChangeset changeset = new TfvcChangeset
                {
                    TeamProjectIds = new Guid[] { data.ProjectId }.ToList(),
                    Changes = new TfvcChange[]
                    {
                        new TfvcChange
                        {
                            ChangeType = VersionControlChangeType.Edit,
                            Item = new TfvcItem
                            {
                                Path = data.ServerPath,
                                ContentMetadata = new FileContentMetadata
                                {
                                    Encoding = Encoding.UTF8.CodePage,
                                    ContentType = ItemContentType.Base64Encoded.ToString()
                                },
                                ChangesetVersion = changesetRefs[0].ChangesetId,
                            },
                            NewContent = new ItemContent
                            {
                                Content = encodedContent,
                                ContentType = ItemContentType.Base64Encoded,
                            }
                        }
                    },
                    Comment = data.Comments
                };

                TfvcChangesetRef changesetRef = client.CreateChangesetAsync(changeset).Result;

                result = new OperationResult(OperationStatusTypes.Success, changesetRef);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd("TfvcRapidSc", "UpdateFile");
            return result;
        }

        /// <summary>
        /// Renames a file from data.ServerPath to data.NewServerPath as one Rename change; no
        /// content is read or sent.
        /// </summary>
        public OperationResult RenameFile(RapidScData data)
        {
            DebugLogger.LogStart("TfvcRapidSc", "RenameFile");
            OperationResult result = null;

            try
            {
                VssCredentials vssCredentials = RapidScUtility.GetVssCredentials(data.Credential);
                TfvcHttpClient client = new TfvcHttpClient(data.BaseUri, vssCredentials);

                // As in UpdateFile, the base version comes from the one changeset returned for the
                // old path, and an empty result throws into the catch.
                List<TfvcChangesetRef> changesetRefs = client.GetChangesetsAsync(data.ProjectId, top: 1, searchCriteria: new TfvcChangesetSearchCriteria() { ItemPath = data.ServerPath }).Result;

                TfvcChangeset changeset = new TfvcChangeset
                {
                    TeamProjectIds = new Guid[] { data.ProjectId }.ToList(),
                    Changes = new TfvcChange[]
                    {
                        new TfvcChange
                        {
                            // Item carries the new path, while SourceServerItem names the path
                            // being renamed.
                            ChangeType = VersionControlChangeType.Rename,
                            Item = new TfvcItem
                            {
                                Path = data.NewServerPath,
                                ChangesetVersion = changesetRefs[0].ChangesetId,
                            },
                            SourceServerItem = data.ServerPath
                        }
                    },
                    Comment = data.Comments
                };

                TfvcChangesetRef changesetRef = client.CreateChangesetAsync(changeset).Result;

                result = new OperationResult(OperationStatusTypes.Success, changesetRef);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd("TfvcRapidSc", "RenameFile");
            return result;
        }

        /// <summary>
        /// Deletes the file at data.ServerPath in a single Delete changeset, based on the one
        /// changeset found for that path.
        /// </summary>
        public OperationResult DeleteFile(RapidScData data)
        {
            DebugLogger.LogStart("TfvcRapidSc", "DeleteFile");
            OperationResult result = null;

            try
            {
                VssCredentials vssCredentials = RapidScUtility.GetVssCredentials(data.Credential);
                TfvcHttpClient client = new TfvcHttpClient(data.BaseUri, vssCredentials);

                List<TfvcChangesetRef> changesetRefs = client.GetChangesetsAsync(data.ProjectId, top: 1, searchCriteria: new TfvcChangesetSearchCriteria() { ItemPath = data.ServerPath }).Result;

                TfvcChangeset changeset = new TfvcChangeset
                {
                    TeamProjectIds = new Guid[] { data.ProjectId }.ToList(),
                    Changes = new TfvcChange[]
                    {
                        new TfvcChange
                        {
                            ChangeType = VersionControlChangeType.Delete,
                            Item = new TfvcItem
                            {
                                Path = data.ServerPath,
                                ChangesetVersion = changesetRefs[0].ChangesetId,
                            }
                        }
                    },
                    Comment = data.Comments
                };

                TfvcChangesetRef changesetRef = client.CreateChangesetAsync(changeset).Result;

                result = new OperationResult(OperationStatusTypes.Success, changesetRef);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd("TfvcRapidSc", "DeleteFile");
            return result;
        }

        /// <summary>
        /// Moves a file as two changesets, a copy to data.NewServerPath followed by a delete of the
        /// original, rather than a server-side rename. If the copy fails, nothing is deleted; if
        /// the delete fails, the copy remains, and the delete's result is what is returned.
        /// </summary>
        public OperationResult MoveFile(RapidScData data)
        {
            DebugLogger.LogStart("TfvcRapidSc", "MoveFile");
            OperationResult result = null;

            try
            {
                string origServerPath = data.ServerPath;
                string origNewServerPath = data.NewServerPath;
                result = CopyFile(data);
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    // CopyFile leaves data.ServerPath set to the new path, so the original is
                    // restored before deleting; Content is cleared, since DeleteFile does not read
                    // it.
                    data.ServerPath = origServerPath;
                    data.Content = null;
                    result = DeleteFile(data);
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd("TfvcRapidSc", "MoveFile");
            return result;
        }

        /// <summary>
        /// Copies one file by reading it with GetFile and adding its bytes at data.NewServerPath
        /// with AddFile, so the copy arrives as a plain Add. On return, data.ServerPath holds the
        /// new path and data.Content holds the read stream.
        /// </summary>
        public OperationResult CopyFile(RapidScData data)
        {
            DebugLogger.LogStart("TfvcRapidSc", "CopyFile");
            OperationResult result = null;

            try
            {
                string origServerPath = data.ServerPath;
                string origNewServerPath = data.NewServerPath;
                result = GetFile(data);

                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    // Tag holds the MemoryStream from GetFile; if GetFile fails, the add is
                    // skipped and GetFile's result is returned unchanged.
                    Stream stream = (Stream)result.Tag;
                    data.ServerPath = origNewServerPath;
                    data.Content = stream;
                    result = AddFile(data);
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd("TfvcRapidSc", "CopyFile");
            return result;
        }

        /// <summary>
        /// Reads the latest content of the file at data.ServerPath and returns it in Tag as a
        /// MemoryStream positioned at the start, which the caller then holds.
        /// </summary>
        public OperationResult GetFile(RapidScData data)
        {
            DebugLogger.LogStart("TfvcRapidSc", "GetFile");
            OperationResult result = null;

            try
            {
                VssCredentials vssCredentials = RapidScUtility.GetVssCredentials(data.Credential);
                TfvcHttpClient client = new TfvcHttpClient(data.BaseUri, vssCredentials);
                // The true argument asks for the content, which the returned item carries as a
                // string.
                TfvcItem item = client.GetItemAsync(data.ProjectId, data.ServerPath, null, null, null, null, null, true).Result;

                if (item == null)
                {
                    result = new OperationResult(OperationStatusTypes.Failed, "Item not found at path " + data.ServerPath);
                }
                else
                {
                    // The string is turned back into bytes as UTF-8, so the text "héllo" yields 6
                    // bytes, because é takes two.
                    byte[] byteArray = Encoding.UTF8.GetBytes(item.Content);
                    MemoryStream stream = new MemoryStream(byteArray);
                    result = new OperationResult(OperationStatusTypes.Success, stream);
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd("TfvcRapidSc", "GetFile");
            return result;
        }

        /// <summary>
        /// Checks that data.ServerPath names a folder and wraps just that item; unlike
        /// GetFileStructure, it attaches no files or subfolders.
        /// </summary>
        public OperationResult GetFolder(RapidScData data)
        {
            DebugLogger.LogStart("TfvcRapidSc", "GetFolder");
            OperationResult result = null;

            try
            {
                VssCredentials vssCredentials = RapidScUtility.GetVssCredentials(data.Credential);
                TfvcHttpClient client = new TfvcHttpClient(data.BaseUri, vssCredentials);
                TfvcItem tfvcItem = client.GetItemAsync(data.ProjectId, data.ServerPath).Result;

                if (tfvcItem == null)
                {
                    result = new OperationResult(OperationStatusTypes.Failed, "Item not found at path " + data.ServerPath);
                }
                else
                {
                    // A path that exists but is a file is reported with its own "Folder not found"
                    // message, separate from the missing-item case.
                    if (!tfvcItem.IsFolder)
                    {
                        result = new OperationResult(OperationStatusTypes.Failed, "Folder not found at path " + data.ServerPath);
                    }
                    else
                    {
                        TfvcRapidScFolder folder = new TfvcRapidScFolder(tfvcItem);
                        result = new OperationResult(OperationStatusTypes.Success, folder);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd("TfvcRapidSc", "GetFolder");
            return result;
        }

        /// <summary>
        /// Creates an empty folder at data.ServerPath in its own changeset; CopyFolderCore calls it
        /// once for each folder in the source tree.
        /// </summary>
        public OperationResult AddFolder(RapidScData data)
        {
            DebugLogger.LogStart("TfvcRapidSc", "AddFolder");
            OperationResult result = null;

            try
            {
                VssCredentials vssCredentials = RapidScUtility.GetVssCredentials(data.Credential);
                TfvcHttpClient client = new TfvcHttpClient(data.BaseUri, vssCredentials);

                TfvcChangeset changeset = new TfvcChangeset
                {
                    TeamProjectIds = new Guid[] { data.ProjectId }.ToList(),
                    Changes = new TfvcChange[]
                    {
                        new TfvcChange
                        {
                            // A folder carries no content, so the change needs only the path and
                            // the folder flag.
                            ChangeType = VersionControlChangeType.Add,
                            Item = new TfvcItem
                            {
                                Path = data.ServerPath,
                                IsFolder = true
                            }
                        }
                    },
                    Comment = data.Comments
                };

                TfvcChangesetRef changesetRef = client.CreateChangesetAsync(changeset).Result;

                result = new OperationResult(OperationStatusTypes.Success, changesetRef);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd("TfvcRapidSc", "AddFolder");
            return result;
        }

        /// <summary>
        /// Renames a folder from data.ServerPath to data.NewServerPath as one Rename change, unlike
        /// MoveFolder, which copies and deletes item by item.
        /// </summary>
        public OperationResult RenameFolder(RapidScData data)
        {
            DebugLogger.LogStart("TfvcRapidSc", "RenameFolder");
            OperationResult result = null;

            try
            {
                VssCredentials vssCredentials = RapidScUtility.GetVssCredentials(data.Credential);
                TfvcHttpClient client = new TfvcHttpClient(data.BaseUri, vssCredentials);

                // The base version comes from the one changeset that the top: 1 query returns for
                // the old path; a path with no history makes indexing throw and the call return
                // Failed.
                List<TfvcChangesetRef> versionRef = client.GetChangesetsAsync(data.ProjectId, top: 1, searchCriteria: new TfvcChangesetSearchCriteria() { ItemPath = data.ServerPath }).Result;

                TfvcChangeset changeset = new TfvcChangeset
                {
                    TeamProjectIds = new Guid[] { data.ProjectId }.ToList(),
                    Changes = new TfvcChange[]
                    {
                        new TfvcChange
                        {
                            ChangeType = VersionControlChangeType.Rename,
                            Item = new TfvcItem
                            {
                                Path = data.NewServerPath,
                                IsFolder = true,
                                ChangesetVersion = versionRef[0].ChangesetId,
                            },
                            SourceServerItem = data.ServerPath
                        }
                    },
                    Comment = data.Comments
                };

                TfvcChangesetRef changesetRef = client.CreateChangesetAsync(changeset).Result;
                result = new OperationResult(OperationStatusTypes.Success, changesetRef);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd("TfvcRapidSc", "RenameFolder");
            return result;
        }

        /// <summary>
        /// Deletes the folder at data.ServerPath in a single Delete change marked as a folder.
        /// </summary>
        public OperationResult DeleteFolder(RapidScData data)
        {
            DebugLogger.LogStart("TfvcRapidSc", "DeleteFolder");
            OperationResult result = null;

            try
            {
                VssCredentials vssCredentials = RapidScUtility.GetVssCredentials(data.Credential);
                TfvcHttpClient client = new TfvcHttpClient(data.BaseUri, vssCredentials);

                // This query has no top limit, and the base version is taken from the last entry
                // of the returned list; an empty list gives index -1, which throws and yields
                // Failed.
                List<TfvcChangesetRef> changesetRefs = client.GetChangesetsAsync(data.ProjectId, searchCriteria: new TfvcChangesetSearchCriteria() { ItemPath = data.ServerPath }).Result;

                TfvcChangeset changeset = new TfvcChangeset
                {
                    TeamProjectIds = new Guid[] { data.ProjectId }.ToList(),
                    Changes = new TfvcChange[]
                    {
                        new TfvcChange
                        {
                            ChangeType = VersionControlChangeType.Delete,
                            Item = new TfvcItem
                            {
                                Path = data.ServerPath,
                                IsFolder = true,
                                ChangesetVersion = changesetRefs[changesetRefs.Count - 1].ChangesetId,
                            }
                        }
                    },
                    Comment = data.Comments
                };

                TfvcChangesetRef changesetRef =  client.CreateChangesetAsync(changeset).Result;

                result = new OperationResult(OperationStatusTypes.Success, changesetRef);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd("TfvcRapidSc", "DeleteFolder");
            return result;
        }

        /// <summary>
        /// Moves a folder by copying its tree item by item with CopyFolderCore and then deleting
        /// the source with DeleteFolder. The delete runs only after a fully successful copy, and
        /// the copy's changesets remain if the delete then fails.
        /// </summary>
        public OperationResult MoveFolder(RapidScData data)
        {
            DebugLogger.LogStart("TfvcRapidSc", "MoveFolder");
            OperationResult result = null;

            try
            {
                string oldServerPath = data.ServerPath;
                result = CopyFolderCore(data);
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    // CopyFolderCore leaves data.ServerPath at the last copied item's target, so
                    // the saved source path is put back before the delete.
                    data.ServerPath = oldServerPath;
                    result = DeleteFolder(data);
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd("TfvcRapidSc", "MoveFolder");
            return result;
        }

        /// <summary>
        /// Copies the tree at data.ServerPath under the parent of data.NewServerPath, keeping the
        /// source folder's name as traced in CopyFolderCore; afterwards data points at the last
        /// copied item.
        /// </summary>
        public OperationResult CopyFolder(RapidScData data)
        {
            DebugLogger.LogStart("TfvcRapidSc", "CopyFolder");
            OperationResult result = null;

            try
            {
                result = CopyFolderCore(data);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogEnd("TfvcRapidSc", "CopyFolder");
            return result;
        }
    }
}
