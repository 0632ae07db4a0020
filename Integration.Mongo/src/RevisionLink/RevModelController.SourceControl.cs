/*
 * Keeps one project's tree of folders and files for the model source-control interface in Mongo,
 * with each file's bytes stored in GridFS under a content id. Every lookup loads all folders and
 * files of mProjectId and matches ServerPath strings in memory through SamePath and IsUnder, and
 * Tree links the loaded records into nested Childern lists. Public writes run inside
 * MongoUtility.Run and hand back an OperationResult: Failed with a message for a missing or
 * clashing path, Success with the affected item otherwise. Every path change goes through
 * Relocate, which rewrites the stored ServerPath of the item and, for a folder, of everything
 * below it by replacing the path prefix. A content id can be shared by copied files, and
 * RemoveFile drops the GridFS content only once no file record refers to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Integration.Mongo.Utility;
using MongoDB.Driver;
using MongoDB.Driver.GridFS;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Interfaces.Mongo;

namespace Integration.Mongo.RevisionLink
{
    /// <summary>
    /// The model source control of the version packages: folders and files of one project in the
    /// RevVersionPackageFF collection ("$/" + project + "/team/working folder/..."), file contents in
    /// GridFS under the file's content id. A check-in gives the file a new content id and keeps the earlier
    /// contents as its versions. Deleting removes the items; a content goes with its last file.
    /// </summary>
    public partial class RevModelController : IMongoModelSourceController
    {
        /// <summary>
        /// Scopes every folder and file query; new items are stamped with it.
        /// </summary>
        private readonly Guid mProjectId;
        /// <summary>
        /// Copied onto each folder and file this controller creates.
        /// </summary>
        private readonly string mTeamGuid;
        /// <summary>
        /// Name given to the folder CreateTeamFolder adds; also stamped on new items.
        /// </summary>
        private readonly string mTeamName;
        /// <summary>
        /// Name CreateWorkingFolder uses for the folder it adds; until SetWorkingFolderName is
        /// called that folder would be named with an empty string.
        /// </summary>
        private string mWorkingFolderName = string.Empty;
        /// <summary>
        /// Default path for GetScItemCollection when the caller passes none; while empty, the
        /// lookup is for a folder whose ServerPath is the empty string.
        /// </summary>
        private string mWorkingFolderPath = string.Empty;

        #region Root Folders

        public void SetWorkingFolderName(string workingFolderName)
        {
            mWorkingFolderName = workingFolderName;
        }

        public void SetWorkingFolderPath(string workingFolderPath)
        {
            mWorkingFolderPath = workingFolderPath;
        }

        public IMongoModelSCFolder GetProjectFolder()
        {
            List<RevVersionPackageFolder> folders = LoadFolders();
            // Takes the first folder flagged IsProjectRoot; null when the project has none,
            // because Tree returns null for a null folder.
            return Tree(folders.FirstOrDefault(f => f.IsProjectRoot), folders, LoadFiles());
        }

        /// <summary>
        /// Finds or creates the project folder, the team folder and the working folder; the Tag is the
        /// innermost one.
        /// </summary>
        public OperationResult CreateRootFolders(string projectName, string teamName, string workingFolderName)
        {
            return MongoUtility.Run(() =>
            {
                // An existing project root is reused whatever its name; otherwise a new root is
                // created with path "$/" + projectName and no parent (Guid.Empty).
                IMongoModelSCFolder folder = GetProjectFolder() ?? AddFolder(projectName, null, f => f.IsProjectRoot = true);
                if (!string.IsNullOrEmpty(teamName))
                {
                    // Looked up by path, e.g. "$/P" + "/" + "Team" gives "$/P/Team", and created
                    // flagged IsTeamRoot only when absent; with an empty teamName the working
                    // folder goes straight under the project root.
                    folder = GetFolderByServerPath(folder.ServerPath + "/" + teamName) ?? AddFolder(teamName, folder, f => f.IsTeamRoot = true);
                }
                if (!string.IsNullOrEmpty(workingFolderName))
                {
                    // Same find-or-create step one level down, so calling this twice with the same
                    // names creates nothing new.
                    folder = GetFolderByServerPath(folder.ServerPath + "/" + workingFolderName) ?? AddFolder(workingFolderName, folder, f => f.IsWorkingFolderRoot = true);
                }
                return new OperationResult(OperationStatusTypes.Success, folder);
            });
        }

        public OperationResult CreateTeamFolder(IMongoModelSCFolder projectFolder)
        {
            // Adds the folder without checking whether a folder of that name already exists under
            // projectFolder.
            return MongoUtility.Run(() => new OperationResult(OperationStatusTypes.Success, AddFolder(mTeamName, projectFolder, f => f.IsTeamRoot = true)));
        }

        public OperationResult CreateWorkingFolder(IMongoModelSCFolder parentFolder)
        {
            // Like CreateTeamFolder, no existence check; the name comes from SetWorkingFolderName.
            return MongoUtility.Run(() => new OperationResult(OperationStatusTypes.Success, AddFolder(mWorkingFolderName, parentFolder, f => f.IsWorkingFolderRoot = true)));
        }

        #endregion

        #region Reads

        /// <summary>
        /// The items under the folder (the working folder when no path is given), sub folders with
        /// their children. Deleted items are removed, so isDeleted adds none.
        /// </summary>
        public List<IMongoModelSCItem> GetScItemCollection(string serverPath, bool isDeleted)
        {
            IMongoModelSCFolder folder = GetFolderByServerPath(string.IsNullOrEmpty(serverPath) ? mWorkingFolderPath : serverPath);
            // The resolved folder's Childern were filled by Tree: sub folders first, then files,
            // each group ordered by name.
            return folder == null ? null : folder.Childern;
        }

        public bool IsScItemAlreadyExist(string name, string parentServerPath, bool isFile)
        {
            string serverPath = parentServerPath + "/" + name;
            // Joins parent and name, e.g. "$/P/T" and "Model" give "$/P/T/Model", and always
            // compares case-insensitively.
            return isFile ? IsFileExist(serverPath, false) : IsFolderExist(serverPath, false);
        }

        /// <summary>
        /// The folder with its sub folders and files, down the whole tree.
        /// </summary>
        public IMongoModelSCFolder GetFolderByServerPath(string serverPath)
        {
            List<RevVersionPackageFolder> folders = LoadFolders();
            // Both lists are loaded once and the tree is built in memory from them; the path match
            // ignores case.
            return Tree(folders.FirstOrDefault(f => SamePath(f.ServerPath, serverPath, false)), folders, LoadFiles());
        }

        public IMongoModelSCFile GetFileByServerPath(string serverPath)
        {
            return FindFile(serverPath, false);
        }

        public IMongoModelSCFile GetFileById(Guid itemId)
        {
            // Unlike the path lookups, this queries the file collection directly by ItemId with no
            // project or IsFile filter.
            return Files().Find(f => f.ItemId == itemId).FirstOrDefault();
        }

        public Stream GetFileStream(string serverPath)
        {
            RevVersionPackageFile file = FindFile(serverPath, false);
            // The whole stored content is read into a byte array and wrapped; null only when no
            // file has the path.
            return file == null ? null : new MemoryStream(Contents().GetFile(file.FileContentId));
        }

        /// <summary>
        /// The content stored under the id (a version of a file); null when there is none.
        /// </summary>
        public Stream GetFileContent(Guid contentId)
        {
            try
            {
                // The content id alone selects the bytes, so any earlier version kept in GridFS
                // can be read here.
                return new MemoryStream(Contents().GetFile(contentId));
            }
            catch (GridFSFileNotFoundException ex)
            {
                // Only a missing GridFS file is turned into null; other exceptions propagate to
                // the caller.
                DebugLogger.LogError(ex);
                return null;
            }
        }

        public bool IsFileExist(string serverPath, bool isCaseSensitive)
        {
            return FindFile(serverPath, isCaseSensitive) != null;
        }

        public bool IsFolderExist(string serverPath, bool isCaseSensitive)
        {
            // Checks folders only; a file at the same path does not count.
            return LoadFolders().Any(f => SamePath(f.ServerPath, serverPath, isCaseSensitive));
        }

        #endregion

        #region Writes

        /// <summary>
        /// Creates the folders of the relative path under the parent that are not there yet; the
        /// last one must be new.
        /// </summary>
        public OperationResult CreateFolder(string folderName, IMongoModelSCFolder parentFolder)
        {
            return MongoUtility.Run(() =>
            {
                if (parentFolder == null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "Parent folder not found.");
                }
                // Backslashes count as separators and empty segments are dropped, e.g. "A\\B//C"
                // gives ["A", "B", "C"].
                string[] names = folderName.Replace("\\", "/").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                IMongoModelSCFolder folder = parentFolder;
                for (int i = 0; i < names.Length; i++)
                {
                    IMongoModelSCFolder child = GetFolderByServerPath(folder.ServerPath + "/" + names[i]);
                    // An existing folder is only an error for the last segment; existing
                    // intermediate folders are reused.
                    if (child != null && i == names.Length - 1)
                    {
                        return new OperationResult(OperationStatusTypes.Failed, "Folder already exists: " + child.ServerPath);
                    }
                    // Each segment is looked up again from the database, so a folder created in an
                    // earlier pass is found by path on the next.
                    folder = child ?? AddFolder(names[i], folder, null);
                }
                // With no segments (empty or only slashes) the loop is skipped and the parent
                // itself is returned as Success.
                return new OperationResult(OperationStatusTypes.Success, folder);
            });
        }

        /// <summary>
        /// Uploads the content to GridFS and adds the file at the server path.
        /// </summary>
        public OperationResult AddFile(Stream stream, string serverPath, string template, string description, string tags, SmartDocsTemplate smartDocsTemplate)
        {
            return MongoUtility.Run(() =>
            {
                // Checked before the upload so a duplicate path does not store new content in
                // GridFS.
                if (FindFile(serverPath, false) != null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "File already exists: " + serverPath);
                }
                // AddScFile repeats the duplicate check and also requires the parent folder to
                // exist.
                return AddScFile(AddContent(stream, serverPath), serverPath, template, description, tags);
            });
        }

        /// <summary>
        /// Adds a file at the server path whose content is the stored content with the id.
        /// </summary>
        public OperationResult AddScFile(Guid contentId, string serverPath, string template, string description, string tags)
        {
            return MongoUtility.Run(() =>
            {
                // The parent is found case-insensitively from the path without its last segment,
                // e.g. "$/P/T/a.rvt" gives "$/P/T".
                RevVersionPackageFolder parent = FindFolder(ParentPath(serverPath));
                if (parent == null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "Parent folder not found: " + ParentPath(serverPath));
                }
                if (FindFile(serverPath, false) != null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "File already exists: " + serverPath);
                }
                // The name is the text after the last '/', e.g. "a.rvt"; FileType becomes ".rvt"
                // through Path.GetExtension.
                string name = serverPath.Substring(serverPath.LastIndexOf('/') + 1);
                // ParentFolderId links the file to the folder record, which is how Tree places it;
                // CreatedDate and ModifiedDate are both set to the current UTC time.
                var file = new RevVersionPackageFile
                {
                    ItemId = Guid.NewGuid(), Name = name, ServerPath = serverPath, ParentFolderId = parent.ItemId, FileContentId = contentId,
                    FileType = Path.GetExtension(name), Template = template, Description = description, Tags = tags,
                    ProjectId = mProjectId, TeamName = mTeamName, TeamGuid = mTeamGuid, WorkingFolderName = mWorkingFolderName,
                    CreatedBy = UserName, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow
                };
                Files().InsertOne(file);
                return new OperationResult(OperationStatusTypes.Success, file);
            });
        }

        /// <summary>
        /// A new file named name in the target folder that shares the source file's content.
        /// </summary>
        public OperationResult CopyFile(string sourcePath, string targetFolderPath, string name)
        {
            return MongoUtility.Run(() =>
            {
                // Both lookups ignore case; the target must be an existing folder.
                RevVersionPackageFile source = FindFile(sourcePath, false);
                RevVersionPackageFolder target = FindFolder(targetFolderPath);
                if (source == null || target == null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "Source file or target folder not found.");
                }
                // No bytes are uploaded: the copy points at the source's content id, which
                // RemoveFile then keeps until both files are gone.
                return AddScFile(source.FileContentId, target.ServerPath + "/" + name, source.Template, source.Description, source.Tags);
            });
        }

        /// <summary>
        /// Copies the folder with everything under it into the target folder.
        /// </summary>
        public OperationResult CopyFolder(string sourcePath, string targetFolderPath)
        {
            return MongoUtility.Run(() =>
            {
                // The source tree, with all its children, is loaded before anything is written, so
                // folders added by CopyTree are not among the children it walks.
                IMongoModelSCFolder source = GetFolderByServerPath(sourcePath);
                IMongoModelSCFolder target = GetFolderByServerPath(targetFolderPath);
                if (source == null || target == null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "Source or target folder not found.");
                }
                // Refuses when the target already has a folder with the source's name, the path
                // the copy would take.
                if (GetFolderByServerPath(target.ServerPath + "/" + source.Name) != null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "Folder already exists in the target folder.");
                }
                CopyTree(source, target);
                // Reloads the new copy by path so the result carries its freshly built children.
                return new OperationResult(OperationStatusTypes.Success, GetFolderByServerPath(target.ServerPath + "/" + source.Name));
            });
        }

        public OperationResult MoveFile(string sourcePath, string targetFolderPath)
        {
            return MongoUtility.Run(() =>
            {
                RevVersionPackageFile file = FindFile(sourcePath, false);
                RevVersionPackageFolder target = FindFolder(targetFolderPath);
                if (file == null || target == null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "File or target folder not found.");
                }
                // The new path is target path + "/" + name; only the file's own ParentFolderId is
                // changed to the target folder.
                return Relocate(file.ServerPath, target.ServerPath + "/" + file.Name, false, f => f.ParentFolderId = target.ItemId, null);
            });
        }

        public OperationResult MoveFolder(string sourcePath, string targetFolderPath)
        {
            return MongoUtility.Run(() =>
            {
                RevVersionPackageFolder folder = FindFolder(sourcePath);
                RevVersionPackageFolder target = FindFolder(targetFolderPath);
                if (folder == null || target == null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "Folder or target folder not found.");
                }
                // Relocate also rewrites the paths of every folder and file below; their
                // ParentFolderId links stay as they are, since they still point into the moved
                // subtree.
                return Relocate(folder.ServerPath, target.ServerPath + "/" + folder.Name, false, null, f => f.ParentFolderId = target.ItemId);
            });
        }

        /// <summary>
        /// Gives the file the last segment of newRelPath as its name, in the same folder.
        /// </summary>
        public OperationResult RenameFile(string oldPath, string oldRelPath, string newRelPath, bool isCaseSensitive)
        {
            return MongoUtility.Run(() =>
            {
                // Only the last segment of newRelPath is used, e.g. "Sub/new.rvt" renames
                // "$/P/T/old.rvt" to "$/P/T/new.rvt"; FileType is refreshed from the new
                // extension.
                string name = newRelPath.Substring(newRelPath.LastIndexOf('/') + 1);
                return Relocate(oldPath, ParentPath(oldPath) + "/" + name, isCaseSensitive, f => { f.Name = name; f.FileType = Path.GetExtension(name); }, null);
            });
        }

        public OperationResult RenameFolder(string oldPath, string newFolderName, string oldRelPath, bool isCaseSensitive)
        {
            // Renaming a folder changes the prefix of every path below it, e.g. "$/P/A/x.rvt"
            // becomes "$/P/B/x.rvt" when A is renamed to B.
            return MongoUtility.Run(() => Relocate(oldPath, ParentPath(oldPath) + "/" + newFolderName, isCaseSensitive, null, f => f.Name = newFolderName));
        }

        /// <summary>
        /// Stores the stream as the file's new content under a new content id; the earlier content
        /// stays in GridFS as the file's previous version.
        /// </summary>
        public OperationResult UpdateFileContent(string serverPath, Stream stream)
        {
            return MongoUtility.Run(() =>
            {
                // The upload happens first; the file record is then pointed at the new content id.
                Guid contentId = AddContent(stream, serverPath);
                // Old and new path are equal here, so Relocate skips its clash check and only
                // updates the record and ModifiedDate.
                return Relocate(serverPath, serverPath, false, f => f.FileContentId = contentId, null);
            });
        }

        public OperationResult UpdateFileInfo(string serverPath, string description, string tags)
        {
            // Same path in and out: Relocate only applies the change to the file record.
            return MongoUtility.Run(() => Relocate(serverPath, serverPath, false, f => { f.Description = description; f.Tags = tags; }, null));
        }

        public OperationResult UpdateFolderInfo(string serverPath, string description, string tags)
        {
            // Passes changeFolder so the lookup is among folders; the paths below are rewritten to
            // the same values.
            return MongoUtility.Run(() => Relocate(serverPath, serverPath, false, null, f => { f.Description = description; f.Tags = tags; }));
        }

        public OperationResult DeleteFile(string serverPath)
        {
            return MongoUtility.Run(() =>
            {
                RevVersionPackageFile file = FindFile(serverPath, false);
                if (file == null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "File not found: " + serverPath);
                }
                // The record goes first, and the content follows only when no other file shares
                // it.
                RemoveFile(file);
                return new OperationResult(OperationStatusTypes.Success);
            });
        }

        /// <summary>
        /// Removes the folder with its sub folders and files.
        /// </summary>
        public OperationResult DeleteFolder(string serverPath)
        {
            return MongoUtility.Run(() =>
            {
                if (FindFolder(serverPath) == null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "Folder not found: " + serverPath);
                }
                // Each file below the folder goes through RemoveFile, so shared content is checked
                // file by file; IsUnder keeps "$/P/AB/x" out when deleting "$/P/A".
                LoadFiles().Where(f => IsUnder(f.ServerPath, serverPath)).ToList().ForEach(RemoveFile);
                // IsUnder matches the folder's own path too, so the folder itself is among the ids
                // deleted.
                List<Guid> folderIds = LoadFolders().Where(f => IsUnder(f.ServerPath, serverPath)).Select(f => f.ItemId).ToList();
                // One DeleteMany removes the whole subtree of folder records by id.
                Folders().DeleteMany(Builders<RevVersionPackageFolder>.Filter.In(f => f.ItemId, folderIds));
                return new OperationResult(OperationStatusTypes.Success);
            });
        }

        #endregion

        #region Private Methods

        private IMongoCollection<RevVersionPackageFolder> Folders()
        {
            // The collection handle is fetched from mDatabase on each call.
            return mDatabase.GetCollection<RevVersionPackageFolder>(RevVersionPackageFolder.COLLECTION_NAME);
        }

        private IMongoCollection<RevVersionPackageFile> Files()
        {
            return mDatabase.GetCollection<RevVersionPackageFile>(RevVersionPackageFile.COLLECTION_NAME);
        }

        private MongoGridFs<byte[]> Contents()
        {
            // A new GridFS wrapper over mDatabase is created each time content is read, stored or
            // deleted.
            return new MongoGridFs<byte[]>(mDatabase);
        }

        /// <summary>
        /// Uploads the stream to GridFS under a new content id, named as the file at the server path.
        /// </summary>
        private Guid AddContent(Stream stream, string serverPath)
        {
            // The stream is copied from its current position into memory, because the content is
            // stored as one byte array.
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            Guid contentId = Guid.NewGuid();
            // The GridFS entry is named after the last path segment, e.g. "a.rvt", while the new
            // Guid is its id.
            Contents().AddFile(bytes.ToArray(), contentId, Path.GetFileName(serverPath));
            return contentId;
        }

        private List<RevVersionPackageFolder> LoadFolders()
        {
            // IsFile == false keeps only folder records of this project.
            return Folders().Find(f => f.ProjectId == mProjectId && f.IsFile == false).ToList();
        }

        private List<RevVersionPackageFile> LoadFiles()
        {
            // IsFile == true keeps only file records of this project.
            return Files().Find(f => f.ProjectId == mProjectId && f.IsFile == true).ToList();
        }

        private RevVersionPackageFolder FindFolder(string serverPath)
        {
            // Folder lookup by path always ignores case.
            return LoadFolders().FirstOrDefault(f => SamePath(f.ServerPath, serverPath, false));
        }

        private RevVersionPackageFile FindFile(string serverPath, bool isCaseSensitive)
        {
            return LoadFiles().FirstOrDefault(f => SamePath(f.ServerPath, serverPath, isCaseSensitive));
        }

        private static bool SamePath(string path, string other, bool isCaseSensitive)
        {
            // Ordinal comparison, with or without case; no path normalising, so "$/P/" and "$/P"
            // differ.
            return string.Equals(path, other, isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsUnder(string path, string folderPath)
        {
            // The trailing "/" stops prefix matches on sibling names: "$/P/AB" is not under
            // "$/P/A", while "$/P/A/B" is.
            return SamePath(path, folderPath, false) || path.StartsWith(folderPath + "/", StringComparison.OrdinalIgnoreCase);
        }

        private static string ParentPath(string serverPath)
        {
            // With no '/' LastIndexOf gives -1, clamped to 0, so the parent path is the empty
            // string.
            return serverPath.Substring(0, Math.Max(serverPath.LastIndexOf('/'), 0));
        }

        /// <summary>
        /// Fills Childern of the folder and of every folder below it.
        /// </summary>
        private static IMongoModelSCFolder Tree(RevVersionPackageFolder folder, List<RevVersionPackageFolder> folders, List<RevVersionPackageFile> files)
        {
            if (folder == null)
            {
                return null;
            }
            // Recursion runs down through the in-memory lists only; child folders are cast to
            // items and put before the files, each group ordered by name.
            folder.Childern = folders.Where(f => f.ParentFolderId == folder.ItemId).OrderBy(f => f.Name).Select(f => (IMongoModelSCItem)Tree(f, folders, files))
                .Concat(files.Where(f => f.ParentFolderId == folder.ItemId).OrderBy(f => f.Name)).ToList();
            // The loaded folder objects themselves are filled and returned, so the caller gets the
            // same instances Tree was given.
            folder.HasChildern = folder.Childern.Count > 0;
            return folder;
        }

        private IMongoModelSCFolder AddFolder(string name, IMongoModelSCFolder parent, Action<RevVersionPackageFolder> mark)
        {
            // A null parent makes a root: path "$/" + name and ParentFolderId Guid.Empty.
            var folder = new RevVersionPackageFolder
            {
                ItemId = Guid.NewGuid(), Name = name, ServerPath = parent == null ? "$/" + name : parent.ServerPath + "/" + name, ParentFolderId = parent == null ? Guid.Empty : parent.ItemId,
                ProjectId = mProjectId, TeamName = mTeamName, TeamGuid = mTeamGuid, WorkingFolderName = mWorkingFolderName,
                CreatedBy = UserName, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow, Childern = new List<IMongoModelSCItem>()
            };
            // The mark runs before the insert, so root flags and copied fields are stored with the
            // record.
            mark?.Invoke(folder);
            Folders().InsertOne(folder);
            return folder;
        }

        private void CopyTree(IMongoModelSCFolder source, IMongoModelSCFolder target)
        {
            // The copy keeps the source's Description and Tags; its path is built from the target
            // folder's path.
            IMongoModelSCFolder copy = AddFolder(source.Name, target, f => { f.Description = source.Description; f.Tags = source.Tags; });
            foreach (IMongoModelSCItem item in source.Childern)
            {
                if (item is IMongoModelSCFolder)
                {
                    // Sub folders are copied depth-first under the new copy.
                    CopyTree((IMongoModelSCFolder)item, copy);
                }
                else
                {
                    var file = (IMongoModelSCFile)item;
                    // Files share the source content id, so nothing is uploaded.
                    AddScFile(file.FileContentId, copy.ServerPath + "/" + file.Name, file.Template, file.Description, file.Tags);
                }
            }
        }

        /// <summary>
        /// Changes the file (changeFile) or folder (changeFolder) at oldPath, which moves to newPath
        /// with everything under it; fails when another item already has newPath.
        /// </summary>
        private OperationResult Relocate(string oldPath, string newPath, bool isCaseSensitive, Action<RevVersionPackageFile> changeFile, Action<RevVersionPackageFolder> changeFolder)
        {
            // Both lists are loaded once; the clash check and the path rewrite all work on these
            // snapshots.
            List<RevVersionPackageFolder> folders = LoadFolders();
            List<RevVersionPackageFile> files = LoadFiles();
            // Whether changeFile is given decides if oldPath is looked for among files or among
            // folders.
            IMongoModelSCItem item = changeFile != null ? files.FirstOrDefault(f => SamePath(f.ServerPath, oldPath, isCaseSensitive))
                : folders.FirstOrDefault(f => SamePath(f.ServerPath, oldPath, isCaseSensitive));
            if (item == null)
            {
                return new OperationResult(OperationStatusTypes.Failed, "Item not found: " + oldPath);
            }
            // The clash check is skipped only when old and new path are exactly the same, as in
            // the update methods.
            if (!SamePath(oldPath, newPath, true) && (folders.Any(f => SamePath(f.ServerPath, newPath, isCaseSensitive)) || files.Any(f => SamePath(f.ServerPath, newPath, isCaseSensitive))))
            {
                return new OperationResult(OperationStatusTypes.Failed, "An item already exists at " + newPath);
            }
            item.ModifiedDate = DateTime.UtcNow;
            // Only one of the two actions is non-null for a call; the cast of the other kind
            // yields null and is not used.
            changeFile?.Invoke(item as RevVersionPackageFile);
            changeFolder?.Invoke(item as RevVersionPackageFolder);
            // Read after the change actions, which set Name or ids but not ServerPath, so this is
            // still the old path.
            string from = item.ServerPath;
            // f == item compares references, which finds the item because it came from this same
            // list; descendants are included only for a folder change.
            foreach (RevVersionPackageFolder folder in folders.Where(f => f == item || (changeFolder != null && IsUnder(f.ServerPath, from))))
            {
                // Prefix swap: moving "$/P/A" to "$/P/B/A" turns "$/P/A/x" into "$/P/B/A" + "/x".
                folder.ServerPath = newPath + folder.ServerPath.Substring(from.Length);
                // Each record is replaced whole by its ItemId, so every change made above is
                // stored with it.
                Folders().ReplaceOne(f => f.ItemId == folder.ItemId, folder);
            }
            // For a file change only the file itself matches; for a folder every file below it is
            // moved too.
            foreach (RevVersionPackageFile file in files.Where(f => f == item || (changeFolder != null && IsUnder(f.ServerPath, from))))
            {
                file.ServerPath = newPath + file.ServerPath.Substring(from.Length);
                Files().ReplaceOne(f => f.ItemId == file.ItemId, file);
            }
            return new OperationResult(OperationStatusTypes.Success, item);
        }

        /// <summary>
        /// Removes the file, and its content from GridFS when no other file shares it.
        /// </summary>
        private void RemoveFile(RevVersionPackageFile file)
        {
            // The record is deleted first so the check below does not find this file itself.
            Files().DeleteOne(f => f.ItemId == file.ItemId);
            // This content query is not limited to the project, so a file anywhere sharing the
            // content id keeps it.
            if (!Files().Find(f => f.FileContentId == file.FileContentId).Any())
            {
                // Content already missing from GridFS is logged and does not fail the deletion.
                try
                {
                    Contents().DeleteFile(file.FileContentId);
                }
                catch (GridFSFileNotFoundException ex)
                {
                    DebugLogger.LogError(ex);
                }
            }
        }

        #endregion
    }
}
