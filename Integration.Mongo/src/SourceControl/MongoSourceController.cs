/*
 * Stores a project's folder and file tree in MongoDB collections and answers path and tree queries
 * over it. Folders link to their parents by ParentFolderId, with Guid.Empty for roots. Path
 * lookups walk names down from the roots, and subtree queries grow a breadth-first list of folder
 * ids. Each file write other than the description and tag updates records a changeset that copies
 * the file's current content id and name. That changeset is numbered from a per-project counter
 * document that is incremented atomically. Writes run inside MongoUtility.Run, return an
 * OperationResult whose Tag carries the affected item, and resolve the acting user through a
 * cached lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Integration.Mongo.Utility;
using MongoDB.Bson;
using MongoDB.Driver;
using torneTo.Web.Common;

namespace Integration.Mongo.SourceControl
{
    /// <summary>
    /// Values of FileChangeset.ChangeType.
    /// </summary>
    public static class FileChangeTypes
    {
        /// <summary>
        /// AddChangeset stores these in FileChangeset.ChangeType: AddFile and CopyFile write Add,
        /// UpdateFileContents writes Edit, RenameFile writes Rename, DeleteFile writes Delete and
        /// MoveFile writes Move.
        /// </summary>
        public const int Add = 1;
        public const int Edit = 2;
        public const int Rename = 3;
        public const int Delete = 4;
        public const int Move = 5;
    }

    /// <summary>
    /// InitialCreate has the same value as Add (1), so a file's first changeset, written with Add
    /// by AddFile or CopyFile, matches it.
    /// </summary>
    public static class FileChangesetTypes
    {
        public const int InitialCreate = FileChangeTypes.Add;
    }

    /// <summary>
    /// The Mongo source control of one project: folders and files addressed by server paths
    /// ("$/" + root folder name + "/..."), every content change kept as a changeset with its own
    /// content record, and each user's uncommitted copy of a file. Deleting marks items deleted.
    /// </summary>
    public class MongoSourceController
    {
        /// <summary>
        /// May be null; then UserInfo gives an empty string and GetCurrentUserId stays Guid.Empty.
        /// </summary>
        private readonly TfsUserInfo mUserInfo;
        /// <summary>
        /// Tree queries and inserts filter by or stamp this id; the lookups by id, such as
        /// GetFolderById and GetFileById, do not.
        /// </summary>
        private readonly Guid mProjectId;
        private readonly IMongoCollection<Folder> mFolders;
        private readonly IMongoCollection<File> mFiles;
        private readonly IMongoCollection<FileChangeset> mChangesets;
        private readonly IMongoCollection<FileContent> mContents;
        private readonly IMongoCollection<UnCommitedFileContent> mUnCommitedContents;
        private readonly IMongoCollection<User> mUsers;
        /// <summary>
        /// Holds one counter document per project, keyed by the project id, which AddChangeset
        /// increments to number changesets.
        /// </summary>
        private readonly IMongoCollection<IdRecorder> mIdRecorders;
        /// <summary>
        /// Cache for GetCurrentUserId; Guid.Empty means the user is not yet resolved.
        /// </summary>
        private Guid mUserGuid = Guid.Empty;

        public MongoSourceController(TfsUserInfo userInfo, Guid projectId)
        {
            mUserInfo = userInfo;
            mProjectId = projectId;
            IMongoDatabase database = MongoUtility.GetDatabase();
            mFolders = database.GetCollection<Folder>(Folder.COLLECTION_NAME);
            mFiles = database.GetCollection<File>(File.COLLECTION_NAME);
            mChangesets = database.GetCollection<FileChangeset>(FileChangeset.COLLECTION_NAME);
            mContents = database.GetCollection<FileContent>(FileContent.COLLECTION_NAME);
            mUnCommitedContents = database.GetCollection<UnCommitedFileContent>(UnCommitedFileContent.COLLECTION_NAME);
            mUsers = database.GetCollection<User>(User.COLLECTION_NAME);
            mIdRecorders = database.GetCollection<IdRecorder>(IdRecorder.COLLECTION_NAME);
        }

        /// <summary>
        /// The account name of the user this controller works for.
        /// </summary>
        public string UserInfo
        {
            get { return mUserInfo == null ? string.Empty : mUserInfo.AccountName; }
        }

        /// <summary>
        /// True when the MongoDB server answers a ping within five seconds.
        /// </summary>
        public static bool IsAlive()
        {
            try
            {
                MongoUtility.RegisterGuidSerializer();
                MongoClientSettings settings = MongoClientSettings.FromConnectionString(MongoUtility.MONGODB_CONNECTION_STRING);
                // Bounds how long the driver waits to find a server, so an unreachable server
                // makes the ping throw after about five seconds.
                settings.ServerSelectionTimeout = TimeSpan.FromSeconds(5);
                new MongoClient(settings).GetDatabase(MongoUtility.DB_NAME).RunCommand<BsonDocument>(new BsonDocument("ping", 1));
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a bad connection string or a timeout, is logged and
                // reported as false instead of thrown.
                DebugLogger.LogError(ex);
                return false;
            }
        }

        #region Reads

        public Folder GetFolderById(Guid folderId)
        {
            return mFolders.Find(f => f.FolderId == folderId).FirstOrDefault();
        }

        public File GetFileById(Guid fileId)
        {
            return mFiles.Find(f => f.FileId == fileId).FirstOrDefault();
        }

        public FileChangeset GetChangeset(Guid changesetId)
        {
            return mChangesets.Find(c => c.FileChangesetId == changesetId).FirstOrDefault();
        }

        /// <summary>
        /// The file's changesets, oldest first.
        /// </summary>
        public FileChangeset[] GetChangesets(Guid fileId)
        {
            // Sequence ids come from the per-project counter in AddChangeset, so ascending order
            // is the order the changesets were recorded.
            return mChangesets.Find(c => c.FileId == fileId).SortBy(c => c.ChangesetSequenceId).ToList().ToArray();
        }

        public FileContent GetFileContent(Guid fileContentId)
        {
            return mContents.Find(c => c.FileContentId == fileContentId).FirstOrDefault();
        }

        public User GetUser(Guid userId)
        {
            return mUsers.Find(u => u.UserUniqueId == userId).FirstOrDefault();
        }

        /// <summary>
        /// The folders under parent (the project's root folders when parent is null) whose deleted
        /// flag equals isDeleted; with recursive, those of the whole subtree too, each after its parent
        /// (the tree listing links items to their folders by path).
        /// </summary>
        public Folder[] GetSubFolders(Folder parent, bool isDeleted = false, bool recursive = false)
        {
            // A non-recursive query looks at one parent id. Guid.Empty stands for the root level,
            // matching the ParentFolderId that CreateFolder gives root folders.
            List<Guid> parentIds = recursive ? SubtreeFolderIds(parent) : new List<Guid> { parent == null ? Guid.Empty : parent.FolderId };
            var folders = mFolders.Find(f => f.ProjectId == mProjectId && parentIds.Contains(f.ParentFolderId) && f.IsDeleted == isDeleted).ToList();
            // parentIds is in breadth-first order and OrderBy is stable, so sorting by the index
            // of each folder's parent puts every folder after its own parent. E.g. with ids [R, A,
            // B], R's children come first, then A's, then B's.
            return folders.OrderBy(f => parentIds.IndexOf(f.ParentFolderId)).ToArray();
        }

        /// <summary>The files in parent (whose deleted flag equals isDeleted); with recursive, those of the whole subtree.</summary>
        public File[] GetChildFiles(Folder parent, bool isDeleted = false, bool recursive = false)
        {
            List<Guid> parentIds = recursive ? SubtreeFolderIds(parent) : new List<Guid> { parent == null ? Guid.Empty : parent.FolderId };
            // Unlike GetSubFolders, the files keep the order the server returns.
            return mFiles.Find(f => f.ProjectId == mProjectId && parentIds.Contains(f.ParentFolderId) && f.IsDeleted == isDeleted).ToList().ToArray();
        }

        /// <summary>The ids of parent and of every folder under it, each after its parent.</summary>
        private List<Guid> SubtreeFolderIds(Folder parent)
        {
            // Starts with the parent's id (Guid.Empty for the root level) and appends each
            // folder's children behind it. The loop reads ids.Count on every pass, so ids added
            // during the walk are visited too. It ends when no pass finds anything new.
            List<Guid> ids = new List<Guid> { parent == null ? Guid.Empty : parent.FolderId };
            for (int i = 0; i < ids.Count; i++)
            {
                Guid id = ids[i];
                // This query has no IsDeleted filter, so deleted folders and their descendants are
                // walked as well. The callers filter by deleted state in their final query.
                ids.AddRange(mFolders.Find(f => f.ProjectId == mProjectId && f.ParentFolderId == id).ToList().Select(f => f.FolderId));
            }
            return ids;
        }

        public string GetServerFolderPath(Folder folder)
        {
            return MongoUtility.GetServerFolderPath(mFolders, folder.FolderId);
        }

        public string GenerateServerPath(Folder folder, string name)
        {
            // Leading slashes are trimmed from name so the result has one separator: a folder path
            // F and the name "/a.txt" give F + "/a.txt".
            return GetServerFolderPath(folder) + "/" + name.TrimStart('/');
        }

        public Folder GetFolderByServerPath(string serverPath, bool isCaseSensitive = false)
        {
            // Trimming '$' and dropping empty entries turns "$/Proj/Src/" into ["Proj", "Src"].
            // The first name is matched among the root folders, because folder starts as null, and
            // each later name among the previous folder's children.
            string[] names = serverPath.TrimStart('$').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            Folder folder = null;
            foreach (string name in names)
            {
                folder = FindByName(GetSubFolders(folder), f => f.Name, name, isCaseSensitive);
                // Only non-deleted folders are searched, so a path through a deleted folder gives
                // null. An empty path such as "$" leaves folder null and also returns null.
                if (folder == null)
                {
                    return null;
                }
            }
            return folder;
        }

        public File GetFileByServerPath(string serverPath, bool isCaseSensitive = false)
        {
            // For "$/Proj/a.txt" the last separator is at index 6, giving the parent path "$/Proj"
            // and the name "a.txt"; a trailing slash is ignored. "$/a.txt" gives the parent "$",
            // which resolves to no folder, so files at the root level are not found by path.
            int index = serverPath.TrimEnd('/').LastIndexOf('/');
            if (index <= 0)
            {
                return null;
            }
            Folder parent = GetFolderByServerPath(serverPath.Substring(0, index), isCaseSensitive);
            if (parent == null)
            {
                return null;
            }
            return FindByName(GetChildFiles(parent), f => f.Name, serverPath.Substring(index + 1).TrimEnd('/'), isCaseSensitive);
        }

        private static T FindByName<T>(IEnumerable<T> items, Func<T, string> nameOf, string name, bool isCaseSensitive)
        {
            // Returns the first item whose name matches ordinally, with or without case, or null
            // when none does.
            return items.FirstOrDefault(i => string.Equals(nameOf(i), name, isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Writes

        public OperationResult CreateFolder(string name, Folder parent)
        {
            return MongoUtility.Run(() =>
            {
                // The check ignores case and sees only non-deleted folders, so "Src" blocks "src"
                // but a deleted "Src" does not block a new one.
                if (FindByName(GetSubFolders(parent), f => f.Name, name, false) != null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, string.Format("Folder '{0}' already exists.", name));
                }
                // A null parent makes a root folder: ParentFolderId is Guid.Empty and IsRoot is
                // true.
                var folder = new Folder
                {
                    FolderId = Guid.NewGuid(),
                    Timestamp = DateTime.UtcNow,
                    ParentFolderId = parent == null ? Guid.Empty : parent.FolderId,
                    ProjectId = mProjectId,
                    Name = name,
                    IsRoot = parent == null,
                    CreatedDate = DateTime.UtcNow,
                    CreatedBy = GetCurrentUserId()
                };
                mFolders.InsertOne(folder);
                return new OperationResult(OperationStatusTypes.Success, folder);
            });
        }

        public OperationResult AddFile(string name, byte[] contents, Folder parent)
        {
            return MongoUtility.Run(() =>
            {
                if (FindByName(GetChildFiles(parent), f => f.Name, name, false) != null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, string.Format("File '{0}' already exists.", name));
                }
                var file = new File
                {
                    FileId = Guid.NewGuid(),
                    Timestamp = DateTime.UtcNow,
                    ProjectId = mProjectId,
                    ParentFolderId = parent.FolderId,
                    Name = name
                };
                // Order matters: the content is stored first because AddChangeset copies
                // file.FileContentId into the changeset. The file is inserted last, so it is
                // written with both ids set.
                file.FileContentId = StoreContent(contents);
                file.CurrentChangesetId = AddChangeset(file, FileChangeTypes.Add);
                mFiles.InsertOne(file);
                return new OperationResult(OperationStatusTypes.Success, file);
            });
        }

        /// <summary>
        /// Stores the contents as a new version of the file.
        /// </summary>
        public OperationResult UpdateFileContents(File file, byte[] contents)
        {
            return MongoUtility.Run(() =>
            {
                // Each update stores a whole new content record. Earlier records stay in place and
                // remain reachable through earlier changesets.
                file.FileContentId = StoreContent(contents);
                file.CurrentChangesetId = AddChangeset(file, FileChangeTypes.Edit);
                file.Timestamp = DateTime.UtcNow;
                // Save replaces the whole stored document with this object, so any other field
                // changes the caller made on it are written too.
                return Save(file);
            });
        }

        public OperationResult RenameFile(string newName, File file, bool isCaseSensitive)
        {
            return MongoUtility.Run(() =>
            {
                // Only the parent folder's non-deleted files are checked. A match that is the file
                // itself is allowed, so a case-only rename such as "a.txt" to "A.txt" passes when
                // isCaseSensitive is false.
                File other = FindByName(GetChildFiles(GetFolderById(file.ParentFolderId)), f => f.Name, newName, isCaseSensitive);
                if (other != null && other.FileId != file.FileId)
                {
                    return new OperationResult(OperationStatusTypes.Failed, string.Format("File '{0}' already exists.", newName));
                }
                file.Name = newName;
                // The Rename changeset records the new name with the unchanged content id.
                file.CurrentChangesetId = AddChangeset(file, FileChangeTypes.Rename);
                return Save(file);
            });
        }

        public OperationResult RenameFolder(string newName, Folder folder, bool isCaseSensitive)
        {
            return MongoUtility.Run(() =>
            {
                // A root folder's siblings are the other root folders, found by passing a null
                // parent.
                Folder parent = folder.ParentFolderId == Guid.Empty ? null : GetFolderById(folder.ParentFolderId);
                Folder other = FindByName(GetSubFolders(parent), f => f.Name, newName, isCaseSensitive);
                if (other != null && other.FolderId != folder.FolderId)
                {
                    return new OperationResult(OperationStatusTypes.Failed, string.Format("Folder '{0}' already exists.", newName));
                }
                // Folder renames record no changeset; Save only stamps the Timestamp.
                folder.Name = newName;
                return Save(folder);
            });
        }

        /// <summary>
        /// Marks the file deleted; the result's Tag is the file's id, whose indexed metadata the caller removes.
        /// </summary>
        public OperationResult DeleteFile(File file)
        {
            return MongoUtility.Run(() =>
            {
                // The document stays in the collection with only the flag set. Its changesets keep
                // their content ids, so earlier versions stay readable.
                file.IsDeleted = true;
                file.CurrentChangesetId = AddChangeset(file, FileChangeTypes.Delete);
                Save(file);
                return new OperationResult(OperationStatusTypes.Success, file.FileId);
            });
        }

        /// <summary>
        /// Marks the folder and everything under it deleted; the result's Tag lists the ids of the files deleted.
        /// </summary>
        public OperationResult DeleteFolder(Folder folder)
        {
            return MongoUtility.Run(() =>
            {
                // The delete is depth-first: subfolders go before this folder's files, and the
                // folder is flagged last. E.g. a folder with one file and a subfolder holding two
                // files returns three ids, the subfolder's two first.
                var fileIds = new List<Guid>();
                // Only non-deleted children are visited, so items already deleted are not flagged
                // or listed again.
                foreach (Folder subFolder in GetSubFolders(folder))
                {
                    // The recursive call's Tag is the List<Guid> built by its own success result.
                    fileIds.AddRange((List<Guid>)DeleteFolder(subFolder).Tag);
                }
                foreach (File file in GetChildFiles(folder))
                {
                    DeleteFile(file);
                    fileIds.Add(file.FileId);
                }
                // Folders get no changeset; only their flag and Timestamp change.
                folder.IsDeleted = true;
                Save(folder);
                return new OperationResult(OperationStatusTypes.Success, fileIds);
            });
        }

        public OperationResult MoveFile(File file, Folder targetFolder)
        {
            return MongoUtility.Run(() =>
            {
                // The target's non-deleted files are checked by name, ignoring case.
                if (FindByName(GetChildFiles(targetFolder), f => f.Name, file.Name, false) != null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, string.Format("File '{0}' already exists in the target folder.", file.Name));
                }
                file.ParentFolderId = targetFolder.FolderId;
                // The Move changeset records the same name and content id; only ParentFolderId has
                // changed.
                file.CurrentChangesetId = AddChangeset(file, FileChangeTypes.Move);
                return Save(file);
            });
        }

        public OperationResult MoveFolder(Folder folder, Folder targetFolder)
        {
            return MongoUtility.Run(() =>
            {
                // Walks from the target up through its ancestors to a root. If the moved folder is
                // met, the target lies inside it: moving A into A/B visits B, then A, and fails.
                for (Folder f = targetFolder; f != null; f = f.ParentFolderId == Guid.Empty ? null : GetFolderById(f.ParentFolderId))
                {
                    if (f.FolderId == folder.FolderId)
                    {
                        return new OperationResult(OperationStatusTypes.Failed, "A folder can't be moved into itself.");
                    }
                }
                if (FindByName(GetSubFolders(targetFolder), f => f.Name, folder.Name, false) != null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, string.Format("Folder '{0}' already exists in the target folder.", folder.Name));
                }
                folder.ParentFolderId = targetFolder.FolderId;
                // After the move the folder sits under targetFolder, so it is no longer a root.
                folder.IsRoot = false;
                return Save(folder);
            });
        }

        /// <summary>
        /// The copy shares the source's content and starts its own history with an Add changeset.
        /// </summary>
        public OperationResult CopyFile(File sourceFile, Folder destination, string newFileName = null)
        {
            return MongoUtility.Run(() =>
            {
                var copy = (File)sourceFile.Clone();
                copy.ParentFolderId = destination.FolderId;
                // A null or empty newFileName keeps the source name, which must then be unused in
                // the destination.
                copy.Name = string.IsNullOrEmpty(newFileName) ? sourceFile.Name : newFileName;
                if (FindByName(GetChildFiles(destination), f => f.Name, copy.Name, false) != null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, string.Format("File '{0}' already exists.", copy.Name));
                }
                // The Add changeset points at the content id carried over from the source.
                copy.CurrentChangesetId = AddChangeset(copy, FileChangeTypes.Add);
                mFiles.InsertOne(copy);
                return new OperationResult(OperationStatusTypes.Success, copy);
            });
        }

        public OperationResult CopyFolder(Folder sourceFolder, Folder destination)
        {
            return MongoUtility.Run(() =>
            {
                // CreateFolder's name check makes the whole copy fail, with nothing copied, when
                // the destination already holds a non-deleted folder of that name.
                OperationResult result = CreateFolder(sourceFolder.Name, destination);
                if (result.OperationStatus != OperationStatusTypes.Success)
                {
                    return result;
                }
                var copy = (Folder)result.Tag;
                // Files are copied before subfolders, and each nested copy uses the new folder as
                // its destination.
                foreach (File file in GetChildFiles(sourceFolder))
                {
                    CopyFile(file, copy);
                }
                foreach (Folder subFolder in GetSubFolders(sourceFolder))
                {
                    CopyFolder(subFolder, copy);
                }
                // The returned result is the top CreateFolder result, with the new folder as Tag.
                return result;
            });
        }

        public OperationResult UpdateFileInfoCore(Guid fileId, string description, string tags)
        {
            // Only the description, tags and Timestamp are set in place, so the file's other
            // fields stay as they are and no changeset is recorded.
            return MongoUtility.Run(() => Updated(mFiles.UpdateOne(f => f.FileId == fileId,
                Builders<File>.Update.Set(f => f.Description, description).Set(f => f.Tags, tags).Set(f => f.Timestamp, DateTime.UtcNow))));
        }

        public OperationResult UpdateFolderInfoCore(Guid folderId, string description, string tags)
        {
            // Folders get the same in-place update of description, tags and Timestamp.
            return MongoUtility.Run(() => Updated(mFolders.UpdateOne(f => f.FolderId == folderId,
                Builders<Folder>.Update.Set(f => f.Description, description).Set(f => f.Tags, tags).Set(f => f.Timestamp, DateTime.UtcNow))));
        }

        /// <summary>
        /// Keeps the current user's uncommitted copy of the file; null contents removes it.
        /// </summary>
        public OperationResult StoreUnCommitedFileContents(File file, byte[] contents)
        {
            return MongoUtility.Run(() =>
            {
                Guid userId = GetCurrentUserId();
                // Deleting before inserting keeps at most one copy per user and file through this
                // method. Null contents stop after the delete.
                mUnCommitedContents.DeleteMany(c => c.FileId == file.FileId && c.UserId == userId);
                if (contents != null)
                {
                    mUnCommitedContents.InsertOne(new UnCommitedFileContent
                    {
                        UnCommitedFileContentContentId = Guid.NewGuid(),
                        Timestamp = DateTime.UtcNow,
                        ProjectId = mProjectId,
                        UserId = userId,
                        FileId = file.FileId,
                        Contents = contents,
                        Date = DateTime.UtcNow
                    });
                }
                return new OperationResult(OperationStatusTypes.Success);
            });
        }

        public OperationResult GetUnCommitedFileContents(File file)
        {
            return MongoUtility.Run(() =>
            {
                Guid userId = GetCurrentUserId();
                // Matches only the current user's copy; with no user info the id is Guid.Empty.
                UnCommitedFileContent content = mUnCommitedContents.Find(c => c.FileId == file.FileId && c.UserId == userId).FirstOrDefault();
                return content == null ? new OperationResult(OperationStatusTypes.Failed, "No uncommitted contents.") : new OperationResult(OperationStatusTypes.Success, content);
            });
        }

        #endregion

        #region Private Methods

        private static OperationResult Updated(UpdateResult result)
        {
            // MatchedCount decides, not ModifiedCount, so writing values equal to the stored ones
            // still counts as success.
            return result.MatchedCount > 0 ? new OperationResult(OperationStatusTypes.Success) : new OperationResult(OperationStatusTypes.Failed, "Item not found.");
        }

        private OperationResult Save(File file)
        {
            // Unlike Save(Folder), this does not stamp Timestamp; callers that want it set it
            // first, as UpdateFileContents does.
            mFiles.ReplaceOne(f => f.FileId == file.FileId, file);
            return new OperationResult(OperationStatusTypes.Success, file);
        }

        private OperationResult Save(Folder folder)
        {
            folder.Timestamp = DateTime.UtcNow;
            mFolders.ReplaceOne(f => f.FolderId == folder.FolderId, folder);
            return new OperationResult(OperationStatusTypes.Success, folder);
        }

        private Guid StoreContent(byte[] contents)
        {
            // Null contents are stored as an empty array.
            var content = new FileContent { FileContentId = Guid.NewGuid(), Timestamp = DateTime.UtcNow, ProjectId = mProjectId, Contents = contents ?? new byte[0], Date = DateTime.UtcNow };
            mContents.InsertOne(content);
            return content.FileContentId;
        }

        /// <summary>
        /// Records a changeset of the file's current content; sequence ids count up per project.
        /// </summary>
        private Guid AddChangeset(File file, int changeType)
        {
            // This is an atomic increment-and-return: ReturnDocument.After yields the value after
            // the increment, so a stored 41 gives 42. With IsUpsert, a project without a counter
            // gets one created from the filter's RecorderId, and its first value is 1.
            IdRecorder recorder = mIdRecorders.FindOneAndUpdate<IdRecorder>(r => r.RecorderId == mProjectId, Builders<IdRecorder>.Update.Inc(r => r.ChangesetId, 1L),
                new FindOneAndUpdateOptions<IdRecorder> { IsUpsert = true, ReturnDocument = ReturnDocument.After });
            // The changeset snapshots the file's content id and name at this moment, which is why
            // callers set those before calling.
            var changeset = new FileChangeset
            {
                FileChangesetId = Guid.NewGuid(),
                ChangesetSequenceId = (int)recorder.ChangesetId,
                Timestamp = DateTime.UtcNow,
                ProjectId = mProjectId,
                FileContentId = file.FileContentId,
                FileId = file.FileId,
                Date = DateTime.UtcNow,
                Name = file.Name,
                ChangeType = changeType,
                ChangedBy = GetCurrentUserId()
            };
            mChangesets.InsertOne(changeset);
            return changeset.FileChangesetId;
        }

        /// <summary>
        /// The stored user for this controller's account, added on first use.
        /// </summary>
        private Guid GetCurrentUserId()
        {
            // The lookup repeats until an id is found. With no user info, Guid.Empty is returned
            // each time and nothing is stored.
            if (mUserGuid == Guid.Empty && mUserInfo != null)
            {
                string identifier = mUserInfo.AccountName;
                // Users are matched by UserIdentifier, which is filled with the account name when
                // a user is added.
                User user = mUsers.Find(u => u.UserIdentifier == identifier).FirstOrDefault();
                if (user == null)
                {
                    user = new User { UserUniqueId = Guid.NewGuid(), Timestamp = DateTime.UtcNow, UserIdentifier = identifier, AccountName = mUserInfo.AccountName, DisplayName = mUserInfo.DisplayName };
                    mUsers.InsertOne(user);
                }
                mUserGuid = user.UserUniqueId;
            }
            return mUserGuid;
        }

        #endregion
    }
}
