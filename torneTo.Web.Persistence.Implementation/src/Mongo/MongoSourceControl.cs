/*
 * Gives one project's source control a folder tree kept by a MongoSourceController, plus a Redis
 * cache of that tree as ScItem records. The constructor sets up the controller, the lock manager,
 * the sync predicate and, when RapidScData is given, a one-task scheduler. GetSourceControlItems
 * must succeed before most other members work, because it sets mRootFolder, and ServerPath,
 * GetScItem and ActiveRootDirectory all read that field. GetScItemCollection reads the item tree
 * from Redis, or builds it from ActiveRootDirectory through GetScItem and Populate and stores it
 * there. It then filters the tree by file type and lays checkout state from the lock manager over
 * it. Directory changes go straight to RedisMediatorForScItem, and subclasses supply the working
 * folder and meta file names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Integration.Mongo.SourceControl;
using Integration.TFS.Utility;
using torneTo.Web.Common;
using torneTo.Web.Persistence.Implementation.TFS;
using torneTo.Web.Persistence.Implementation.Mongo;
using torneTo.Web.Persistence;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    /// <summary>
    /// Abstract base: subclasses override WorkingFolderName, ScItemMetaFile and RootScItemName, and
    /// may override GetSourceControlServerPath, to choose where in the project tree they work and
    /// how their paths are built.
    /// </summary>
    internal abstract class MongoSourceControl : ISourceControl, IBlobPersistence
    {
        /// <summary>
        /// Every server read and write in this class goes through this controller, which the
        /// constructor builds from the user and project id.
        /// </summary>
        MongoSourceController mSourceController = null;
        string mProjectName = string.Empty;
        string mUserId = string.Empty;
        string mScItemMetaFileServerPath = string.Empty;
        /// <summary>
        /// Stays null until SetRootFolder completes. Each successful GetSourceControlItems call
        /// replaces it with a new wrapper.
        /// </summary>
        ISourceControlFolder mRootFolder = null;

        string mRootServerPath = string.Empty;
        string mAppFolderName = string.Empty;
        /// <summary>
        /// Gives the checkout list that GetScItemCollection lays over items, and is handed on to
        /// the root folder wrapper.
        /// </summary>
        TfsFileCommonLockingManager mFileCommonLockingManager = null;
        string mCollectionName = string.Empty;
        protected string mTeamName = string.Empty;

        /// <summary>
        /// Per-project lock key that SetRootFolder interns, so that every instance for the same
        /// project name serialises on one string object.
        /// </summary>
        string LOCK_ROOT_FOLDER = string.Empty;
        ScItemMetaInfoDataReader mScItemMetaInfoDataReader = null;
        protected RapidScData mRapidScData = null;
        /// <summary>
        /// The delegate reads IsSyncAllowed each time it is called, not once here, so the folder
        /// wrapper that receives it sees later changes to the property.
        /// </summary>
        protected IsSyncToTFSAllowed isSyncToTFSAllowed = null;
        /// <summary>
        /// Exists only when RapidScData was passed. Its concurrency level of 1 runs the folder's
        /// queued tasks one at a time.
        /// </summary>
        LimitedConcurrencyLevelTaskScheduler mSourceControlTasksScheduler = null;
        /// <summary>
        /// GetSourceControlServerPath and ScItemMetaFile are virtual and are called here, so
        /// derived overrides run before the derived constructor body and must not depend on fields
        /// set there.
        /// </summary>
        public MongoSourceControl(TfsUserInfo userInfo, Guid projectId, string projectName, string projectUri, string rootServerPath, string teamName, string appFolderName, string collectionName, string collectionId, RapidScData rapidScData = null)
        {
            //Connect.
            mSourceController = new MongoSourceController(userInfo, projectId);
            mRapidScData = rapidScData;
            mProjectName = projectName;
            mUserId = userInfo.AccountName;
            mRootServerPath = rootServerPath;
            mTeamName = teamName;
            mCollectionName = collectionName;  
            mAppFolderName = appFolderName;
            mFileCommonLockingManager = new TfsFileCommonLockingManager(userInfo.AccountName, projectUri, teamName, projectName, collectionName, collectionId);
            // For project "Alpha" the key is "MongoSourceControl.SetRootFolder.Alpha", so two
            // projects never block each other.
            LOCK_ROOT_FOLDER = string.Format("MongoSourceControl.SetRootFolder.{0}", mProjectName);
            // Sync starts enabled. The delegate built next reports whatever value the property
            // holds later.
            IsSyncAllowed = true;
            isSyncToTFSAllowed = new IsSyncToTFSAllowed(delegate ()
            {
                return IsSyncAllowed;
            });
            // With rootServerPath "$/P", team "T", working folder "W" and meta file "m.json" this
            // gives "$/P/T/W/m.json".
            mScItemMetaFileServerPath = GetSourceControlServerPath(mRootServerPath) + "/" + ScItemMetaFile;
            // The scheduler is created only alongside RapidScData; otherwise a null scheduler is
            // passed to the folder wrapper.
            if (mRapidScData != null)
            {
                mSourceControlTasksScheduler = new LimitedConcurrencyLevelTaskScheduler(1);
            }
        }
        /// <summary>
        /// Joins root, optional team and working folder with "/": root "$/P", no team and working
        /// "W" give "$/P/W", while team "T" gives "$/P/T/W". When the working name is empty the
        /// result ends in "/".
        /// </summary>
        protected virtual string GetSourceControlServerPath(string rootDirectory)
        {
            return rootDirectory + (String.IsNullOrEmpty(mTeamName) ? string.Empty : "/" + mTeamName) + "/" + WorkingFolderName;
        }
        /// <summary>
        /// Empty in the base, which makes SetRootFolder skip the working-folder step and leaves a
        /// trailing "/" in server paths.
        /// </summary>
        internal virtual string WorkingFolderName
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Empty in the base. The constructor appends it to the server path to form
        /// mScItemMetaFileServerPath.
        /// </summary>
        internal virtual string ScItemMetaFile
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Empty in the base; subclasses that use a named root item override it.
        /// </summary>
        internal virtual string RootScItemName
        {
            get
            {
                return string.Empty;
            }
        }
        #region Private Functions

        /// <summary>
        /// Turns one virtual item into an ScItem, and recurses into folders through Populate.
        /// Server lookups join ServerPath with the item's ServerPath, so item paths are relative to
        /// the root folder, and mRootFolder must already be set. An item that is neither a file nor
        /// a folder yields null.
        /// </summary>
        private ScItem GetScItem(IVirtualItem item, bool withCreatedInfo, bool withWorkItem, bool withModifiedInfo = false)
        {
            ScItem scItem = null;
            // IsCheckedOut covers both checked out by this user and by another user, while Status
            // keeps the two apart.
            if (item is IVirtualFile)
            {
                if (withWorkItem)
                {
                    scItem = new ScFileItem()
                    {
                        Name = ((IVirtualFile)item).DisplayName,
                        FileType = ((IVirtualFile)item).FileType,
                        IsCheckedOut = ((item.Status == ItemStatuses.CheckedOutToOther) || (item.Status == ItemStatuses.CheckedOut)),
                        RelServerPath = item.ServerPath,
                        FileId = ((IVirtualFile)item).Id,
                        Status = new ScItemStatus()
                        {
                            IsCheckedOut = (item.Status == ItemStatuses.CheckedOut),
                            CheckedoutBy = item.CheckedOutBy,
                            IsCheckedByOther = (item.Status == ItemStatuses.CheckedOutToOther)
                        }
                    };
                }
                else
                {
                    scItem = new ScFileItem()
                    {
                        Name = ((IVirtualFile)item).DisplayName,
                        FileType = ((IVirtualFile)item).FileType,
                        IsCheckedOut = ((item.Status == ItemStatuses.CheckedOutToOther) || (item.Status == ItemStatuses.CheckedOut)),
                        RelServerPath = item.ServerPath,
                        FileId = ((IVirtualFile)item).Id,
                        Status = new ScItemStatus()
                        {
                            IsCheckedOut = (item.Status == ItemStatuses.CheckedOut),
                            CheckedoutBy = item.CheckedOutBy,
                            IsCheckedByOther = (item.Status == ItemStatuses.CheckedOutToOther)
                        }
                    };
                    // This branch, used only without work items, looks up the stored file to fill
                    // FileGuid and IsDeleted. When the file is not found those fields keep their
                    // defaults.
                    File file = mSourceController.GetFileByServerPath(ServerPath + scItem.RelServerPath, false);
                    if (file != null)
                    {
                        ((ScFileItem)scItem).FileGuid = file.FileId;
                        ((ScFileItem)scItem).IsDeleted = file.IsDeleted;
                    }
                }
                // The file is looked up again here even if the previous branch already fetched it.
                if (withCreatedInfo || withModifiedInfo)
                {
                    File file = mSourceController.GetFileByServerPath(ServerPath + scItem.RelServerPath, false);
                    if (file != null)
                    {
                        FileChangeset[] changesets = mSourceController.GetChangesets(file.FileId);
                        // With no changesets no created or modified fields are set at all,
                        // including the fallback further down.
                        if (changesets.Length > 0)
                        {
                            if (withCreatedInfo)
                            {
                                // A changeset with ChangeType Add is read as the creation. Only the
                                // first one in the returned order is used.
                                FileChangeset createdAction = changesets.ToList().Find(delegate (FileChangeset chset)
                                {
                                    return chset.ChangeType == FileChangeTypes.Add;
                                });
                                if (createdAction != null)
                                {
                                    User user = mSourceController.GetUser(createdAction.ChangedBy);
                                    if (user != null)
                                    {
                                        scItem.CreatedBy = user.AccountName;
                                        scItem.CreatedByName = user.DisplayName;
                                    }
                                    scItem.CreatedDate = CommonUtility.ConvertDateTimeToLocal(createdAction.Date, true);
                                }
                            }
                            // Modified fields copy Created ones unless a modifier with a known
                            // user is found. Example: changesets [Add by A, Edit by B, Edit by C,
                            // Delete] give Created A and Modified C. If C's user is not found,
                            // ModifiedDate is first set from C and then replaced by CreatedDate.
                            bool setCreatedInfo = true;
                            if (withModifiedInfo)
                            {
                                // The modifier is taken from the last changeset whose type is
                                // neither Add nor Delete.
                                FileChangeset modifiedAction = changesets.ToList().FindLast(delegate (FileChangeset chset)
                                {
                                    return ((chset.ChangeType != FileChangeTypes.Add) && (chset.ChangeType != FileChangeTypes.Delete));
                                });
                                if (modifiedAction != null)
                                {
                                    User user = mSourceController.GetUser(modifiedAction.ChangedBy);
                                    if (user != null)
                                    {
                                        scItem.ModifiedBy = user.AccountName;
                                        scItem.ModifiedByName = user.DisplayName;
                                        setCreatedInfo = false;
                                    }
                                    scItem.ModifiedDate = CommonUtility.ConvertDateTimeToLocal(modifiedAction.Date, true);
                                }
                            }
                            // Without withCreatedInfo, CreatedBy and CreatedDate were never set,
                            // so this copies their unset values into the Modified fields.
                            if (setCreatedInfo)
                            {
                                scItem.ModifiedBy = scItem.CreatedBy;
                                scItem.ModifiedByName = scItem.CreatedByName;
                                scItem.ModifiedDate = scItem.CreatedDate;
                            }
                        }
                    }
                }
            }
            else if (item is IVirtualFolder)
            {
                // Children are built first and recursively, so a deep folder costs one server
                // lookup per descendant before its own lookup.
                ScItemCollection scItemCollection = new ScItemCollection();
                scItemCollection.AddRange(Populate(((IVirtualFolder)item).SubVirtualItems, withCreatedInfo, withWorkItem, withModifiedInfo));
                scItem = new ScFolderItem()
                {
                    Name = item.Name,
                    IsCheckedOut = ((item.Status == ItemStatuses.CheckedOutToOther) || (item.Status == ItemStatuses.CheckedOut)),
                    RelServerPath = item.ServerPath,
                    Children = scItemCollection
                };
                // Folders carry only creation info, read from the folder record and not from
                // changesets.
                Folder folder = mSourceController.GetFolderByServerPath(ServerPath + scItem.RelServerPath, false);
                if (folder != null)
                {
                    Guid createdById = folder.CreatedBy;
                    // Guid.Empty and DateTime.MinValue both mean "not recorded", and in those
                    // cases the fields stay unset.
                    if (createdById != Guid.Empty)
                    {
                        User user = mSourceController.GetUser(createdById);
                        if (user != null)
                        {
                            scItem.CreatedBy = user.AccountName;
                            scItem.CreatedByName = user.DisplayName;
                        }
                    }
                    if (folder.CreatedDate != DateTime.MinValue)
                    {
                        scItem.CreatedDate = CommonUtility.ConvertDateTimeToLocal(folder.CreatedDate, true);
                    }
                }
            }
            return scItem;
        }
        /// <summary>
        /// Returns exactly one entry per input item in input order, null entries from GetScItem
        /// included. Both branches make the same call.
        /// </summary>
        private IList<ScItem> Populate(IList<IVirtualItem> sbVirtualItems, bool withCreatedInfo, bool withWorkItem, bool withModifiedInfo = false)
        {
            List<ScItem> scItemCollection = new List<ScItem>();
            foreach (IVirtualItem item in sbVirtualItems)
            {
                if (item is IVirtualFile)
                {
                    scItemCollection.Add(GetScItem(item, withCreatedInfo, withWorkItem, withModifiedInfo));
                }
                else
                {
                    scItemCollection.Add(GetScItem(item, withCreatedInfo, withWorkItem, withModifiedInfo));
                }
            }
            return scItemCollection;
        }
        /// <summary>
        /// Resolves the folder this instance works in, under a per-project lock: first the project
        /// folder, then the optional team subfolder, then the optional working subfolder, creating
        /// any that are missing. It runs on every GetSourceControlItems call and wraps the result
        /// in a new MongoSourceControlFolder.
        /// </summary>
        private void SetRootFolder()
        {
            OperationResult operationResult = null;
            // string.Intern maps equal key strings to one instance, which lets separate objects
            // for the same project take the same lock. Any other code that locks an equal interned
            // string shares this lock.
            lock (string.Intern(LOCK_ROOT_FOLDER))
            {
                // A null parent lists top-level folders. The project folder is matched with
                // trimmed, case-insensitive names.
                Folder[] folders = mSourceController.GetSubFolders(null, false, false);
                Folder rootFolder = null;
                if (folders.Length > 0)
                {
                    rootFolder = folders.ToList().Find(delegate (Folder folder1)
                    {
                        return string.Compare(folder1.Name.Trim(), mProjectName.Trim(), StringComparison.CurrentCultureIgnoreCase) == 0;
                    });
                    if (rootFolder == null)
                    {
                        // When folders exist but none matches, the first listed top-level folder
                        // is renamed to the project name. Example: after a project is renamed from
                        // "Old" to "New", the folder "Old" becomes "New". With several top-level
                        // folders only folders[0] is taken.
                        operationResult = mSourceController.RenameFolder(mProjectName, folders[0], false);
                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            rootFolder = (Folder)operationResult.Tag;
                        }
                        else
                        {
                            throw new InvalidOperationException("Unable to rename old root folder after project name changed.");
                        }
                    }
                }
                if (rootFolder == null)
                {
                    // Reached only when no top-level folder existed. A failed create throws, and
                    // mRootFolder is left unset.
                    operationResult = mSourceController.CreateFolder(mProjectName, null);
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        rootFolder = (Folder)operationResult.Tag;
                    }
                    else
                    {
                        // Throws without setting mRootFolder. GetSourceControlItems turns that
                        // into an Error result.
                        throw new InvalidOperationException("Unable to create root folder.");
                    }
                }
                // If creating the team folder fails, rootFolder stays the project folder and no
                // error is raised.
                if (!string.IsNullOrEmpty(mTeamName))
                {
                    folders = mSourceController.GetSubFolders(rootFolder, false, false);
                    Folder teamFolder = folders.ToList().Find(delegate (Folder folder1)
                    {
                        return string.Compare(folder1.Name.Trim(), mTeamName.Trim(), StringComparison.CurrentCultureIgnoreCase) == 0;
                    });
                    if (teamFolder == null)
                    {
                        DebugLogger.LogInfo("Team folder not found, creating new team folder : " + mTeamName);
                        operationResult = mSourceController.CreateFolder(mTeamName, rootFolder);
                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            rootFolder = (Folder)operationResult.Tag;
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo("Team folder set as root folder : " + teamFolder.FolderId.ToString() + ", " + teamFolder.Name);
                        rootFolder = teamFolder;
                    }
                }
                // Same pattern one level down. A failed create leaves rootFolder at the team or
                // project folder without an error.
                if (!string.IsNullOrEmpty(WorkingFolderName))
                {
                    folders = mSourceController.GetSubFolders(rootFolder, false, false);
                    Folder workingFolder = folders.ToList().Find(delegate (Folder folder1)
                    {
                        return string.Compare(folder1.Name.Trim(), WorkingFolderName.Trim(), StringComparison.CurrentCultureIgnoreCase) == 0;
                    });
                    if (workingFolder == null)
                    {
                        DebugLogger.LogInfo("Working folder not found, creating new working folder : " + WorkingFolderName);
                        operationResult = mSourceController.CreateFolder(WorkingFolderName, rootFolder);
                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            rootFolder = (Folder)operationResult.Tag;
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo("Working folder set as root folder : " + workingFolder.FolderId.ToString() + ", " + workingFolder.Name);
                        rootFolder = workingFolder;
                    }
                }
                if (rootFolder != null)
                {
                    // The wrapper receives the shared lock manager, the scheduler and the sync
                    // predicate, so folder operations use this instance's state.
                    mRootFolder = new MongoSourceControlFolder(mSourceController, rootFolder, mFileCommonLockingManager, mUserId, mAppFolderName, mRapidScData, mSourceControlTasksScheduler, isSyncToTFSAllowed);
                }
            }
        }
        /// <summary>
        /// Pre-order walk: each folder's full server path is appended before the paths of its
        /// subfolders, one GetSubFolders call per folder.
        /// </summary>
        private void CollectFoldersPath(Folder folder, List<string> folders)
        {
            string folderPath = mSourceController.GetServerFolderPath(folder);
            folders.Add(folderPath);
            Folder[] subFolders = mSourceController.GetSubFolders(folder, false, false);
            foreach (Folder subFolder in subFolders)
            {
                CollectFoldersPath(subFolder, folders);
            }
        }
        /// <summary>
        /// Matches Item3 of each tuple against the full server path, for example "$/P/T/W" +
        /// "/a/b.x". The match is exact and case-sensitive, and the first hit wins. A null list is
        /// logged and gives null, the same as no match.
        /// </summary>
        private Tuple<string, string, string> FindCheckOutFileInfo(List<Tuple<string, string, string>> checkOutFilesInfo, string relServerPath)
        {
            Tuple<string, string, string> foundCheckOutFilesInfo = null;
            string sourceControlServerPath = GetSourceControlServerPath(mRootServerPath);
            if (checkOutFilesInfo != null)
            {
                for (int i = 0; i < checkOutFilesInfo.Count; i++)
                {
                    if (checkOutFilesInfo[i] != null && checkOutFilesInfo[i].Item3 == sourceControlServerPath + relServerPath)
                    {
                        foundCheckOutFilesInfo = checkOutFilesInfo[i];
                        break;
                    }
                }
            }
            else
            {
                DebugLogger.LogDebug("CheckOut file is not loaded");
            }
            return foundCheckOutFilesInfo;
        }
        /// <summary>
        /// The Redis helpers below each forward the model to the matching RedisMediatorForScItem
        /// call. Their catch blocks rethrow, so exceptions reach UpdateScItemDirectory and its
        /// caller as they were.
        /// </summary>
        private OperationResult AddRedisScItemInfo(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            return RedisMediatorForScItem.AddRedisScItemInfo(scItemDirectoryUpdationModel);
        }
        private OperationResult RenameRedisScItemInfo(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            try
            {
                return RedisMediatorForScItem.RenameRedisScItemInfo(scItemDirectoryUpdationModel);
            }
            catch
            {
                throw;
            }
        }
        private OperationResult DeleteRedisScItemInfo(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            try
            {
                return RedisMediatorForScItem.DeleteRedisScItemInfo(scItemDirectoryUpdationModel);
            }
            catch
            {
                throw;
            }
        }
        private OperationResult UpdateRedisScItemInfo(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            try
            {
                return RedisMediatorForScItem.UpdateRedisScItemInfo(scItemDirectoryUpdationModel);
            }
            catch
            {
                throw;
            }
        }
        private OperationResult MoveItemRedisScItemInfo(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            try
            {
                return RedisMediatorForScItem.MoveItemRedisScItemInfo(scItemDirectoryUpdationModel);
            }
            catch
            {
                throw;
            }
        }
        private OperationResult CopyItemRedisScItemInfo(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            try
            {
                return RedisMediatorForScItem.CopyItemRedisScItemInfo(scItemDirectoryUpdationModel);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Descends the cached tree one path segment at a time. Child items hold full relative
        /// paths such as "/a/b", not bare names. Example "/a/b": look for "/a" at top level, move
        /// into its children, then look for "/a/b" and return it.
        /// </summary>
        ScItem FindScItemMetaFileInfoUsingServerPath(string relServerPath, ScItemCollection scItemCollection)
        {
            DebugLogger.LogDebug("SourceControl.FindScItemMetaFileInfoUsingServerPath::End");
            ScItem foundScItemMetaFileInfo = null;
            if (scItemCollection != null)
            {
                // The root path "/" is searched only in the top-level collection.
                if (relServerPath == "/")
                {
                    foundScItemMetaFileInfo = scItemCollection.Find(delegate (ScItem item)
                    {
                        return item.RelServerPath == relServerPath;
                    });
                }
                else
                {
                    string subDir = "/";
                    string[] subDirs = relServerPath.Split('/');
                    // Index 0 is the empty text before the leading "/", so the walk starts at
                    // index 1.
                    for (int i = 1; i < subDirs.Count(); i++)
                    {
                        subDir += subDirs[i];
                        foundScItemMetaFileInfo = scItemCollection.Find(delegate (ScItem item)
                        {
                            return item.RelServerPath == subDir;
                        });
                        if (foundScItemMetaFileInfo != null)
                        {
                            if (foundScItemMetaFileInfo.RelServerPath == relServerPath)
                            {
                                return foundScItemMetaFileInfo;
                            }
                            else
                            {
                                // A matched folder without children ends the walk. That folder, an
                                // ancestor of the path, is then returned instead of the exact
                                // item.
                                if (foundScItemMetaFileInfo.IsFolder)
                                {
                                    ScFolderItem folder = foundScItemMetaFileInfo as ScFolderItem;
                                    if (folder != null && folder.Children != null)
                                    {
                                        scItemCollection = folder.Children;
                                        subDir += "/";
                                        continue;
                                    }
                                    break;
                                }
                                subDir += "/";
                            }
                        }
                        else
                        {
                            DebugLogger.LogDebug("Resource not found");
                        }
                    }
                }
            }
            else
            {
                DebugLogger.LogDebug("Resource meta file is not loaded");
            }
            DebugLogger.LogDebug("SourceControl.FindScItemMetaFileInfoUsingServerPath::End");
            return foundScItemMetaFileInfo;
        }
        /// <summary>
        /// Copies one level of items into the target module and recurses into subfolders. Files
        /// move by path to toSourceControl.ServerPath plus their remaining segments, while folders
        /// are found or created under parentFolder. Success means every item at this level counted;
        /// results of the recursive calls are not checked. An empty collection returns Failed.
        /// </summary>
        private OperationResult MoveFoldersAndFilesToAnotherModule(ISourceControlItemCollection itemsToBeMoved, ISourceControlFolder parentFolder, ISourceControl toSourceControl, string fileExtension = "")
        {
            DebugLogger.LogDebug("SourceControl.MoveFoldersAndFilesToAnotherModule::Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                ISourceControlItem item = null;
                int noOfItemsMoved = 0;
                for (int index = 0; index < itemsToBeMoved.Count; index++)
                {
                    item = itemsToBeMoved[index];
                    bool isFile = item.IsFile;
                    OperationResult moveItemOperationResult = null;
                    if (isFile)
                    {
                        string relDestinationPath = string.Empty;
                        string[] path = item.Path.Split('/');
                        // Drops the first three path segments: "$/P/T/a/b.x" splits into
                        // ["$","P","T","a","b.x"] and gives "/a/b.x".
                        for (int i = 3; i < path.Length; i++)
                        {
                            relDestinationPath = relDestinationPath + "/" + path[i];
                        }
                        string destinationPath = toSourceControl.ServerPath + relDestinationPath;
                        if (string.IsNullOrEmpty(fileExtension))
                        {
                            moveItemOperationResult = toSourceControl.ActiveRootDirectory.MoveSourceControlItemItem(item.Path, destinationPath, isFile, true, true);
                        }
                        else
                        {
                            // Only the second dot-separated part of the name is compared,
                            // case-sensitively: "x.b.c" is tested as "b". A leading "." in
                            // fileExtension is removed once, and the changed value is passed on to
                            // recursive calls.
                            string[] fileNames = item.Name.Split('.');
                            if (fileExtension.StartsWith("."))
                            {
                                fileExtension = fileExtension.Remove(0, 1);
                            }
                            // A file skipped by the extension filter is not counted, so any level
                            // that holds a non-matching file reports Failed.
                            if (fileNames.Length > 1 && string.Compare(fileNames[1].Trim(), fileExtension.Trim(), StringComparison.CurrentCulture) == 0)
                            {
                                moveItemOperationResult = toSourceControl.ActiveRootDirectory.MoveSourceControlItemItem(item.Path, destinationPath, isFile, true, true);
                            }
                        }
                        if (moveItemOperationResult != null && moveItemOperationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            noOfItemsMoved++;
                        }
                    }
                    else
                    {
                        ISourceControlFolder sourceControlFolder = (ISourceControlFolder)item;
                        ISourceControlItem[] existingItems = parentFolder.Find(sourceControlFolder.Name);
                        ISourceControlFolder foundOrCreatedFolder = null;
                        if (existingItems == null || existingItems.Length == 0)
                        {
                            moveItemOperationResult = parentFolder.CreateFolder(sourceControlFolder.Name);
                            if (moveItemOperationResult != null && moveItemOperationResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                foundOrCreatedFolder = (ISourceControlFolder)moveItemOperationResult.Tag;
                            }
                        }
                        else
                        {
                            // When the name already exists, the first non-file match is reused. If
                            // all matches are files, the result is null and is logged as a
                            // failure.
                            foundOrCreatedFolder = (existingItems.Where(existingItem => !(existingItem.IsFile)).FirstOrDefault()) as ISourceControlFolder;
                        }
                        if (foundOrCreatedFolder == null)
                        {
                            DebugLogger.LogError("Failed to create or find folder: " + sourceControlFolder.Name);
                        }
                        else
                        {
                            noOfItemsMoved++;
                            ISourceControlItemCollection childrens = sourceControlFolder.Items;
                            if (childrens.Count > 0)
                            {
                                MoveFoldersAndFilesToAnotherModule(childrens, foundOrCreatedFolder, toSourceControl, fileExtension);
                            }
                        }
                    }
                    // Success is checked after every item, so it is set only once the count
                    // reaches the size of this level.
                    if (noOfItemsMoved == itemsToBeMoved.Count)
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Success);
                    }
                }
            }
            catch (Exception excep)
            {
                DebugLogger.LogError(excep);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, excep);
            }
            DebugLogger.LogDebug("SourceControl.MoveFoldersAndFilesToAnotherModule::End");
            return operationResult;
        }
        #endregion
        #region Public Functions
        /// <summary>
        /// Returns a new collection but changes the given items in place. Folders are always kept,
        /// even when empty after filtering, and their Children are replaced recursively. Files are
        /// kept only when fileType contains their FileType as a substring: "xml,json" keeps "json"
        /// files. Checkout state then comes from checkOutFilesInfo, not from the cached values.
        /// </summary>
        public ScItemCollection ProcessScItemCollection(ScItemCollection scItemCollection, string fileType, string currentUser, List<Tuple<string, string, string>> checkOutFilesInfo, bool withWorkItem)
        {
            DebugLogger.LogDebug("SourceControl.ProcessScItemCollection::Start");
            ScItemCollection filterScItemCollection = new ScItemCollection();
            if (scItemCollection != null)
            {
                for (int i = 0; i < scItemCollection.Count; i++)
                {
                    ScItem scItem = scItemCollection[i];
                    if (scItem != null)
                    {
                        if (scItem.IsFolder)
                        {
                            ScFolderItem folder = scItem as ScFolderItem;
                            if (folder != null)
                            {
                                folder.Children = ProcessScItemCollection(folder.Children, fileType, currentUser, checkOutFilesInfo, withWorkItem);
                                filterScItemCollection.Add(folder);
                            }
                        }
                        else
                        {
                            ScFileItem file = scItem as ScFileItem;
                            if (file != null && fileType.Contains(file.FileType))
                            {
                                if (!withWorkItem)
                                {
                                    // Without work items the numeric FileId is cleared to 0 in the
                                    // returned items.
                                    file.FileId = 0;
                                }
                                Tuple<string, string, string> foundCheckOutFilesInfo = FindCheckOutFileInfo(checkOutFilesInfo, file.RelServerPath);
                                if (foundCheckOutFilesInfo != null)
                                {
                                    // Item2 of the tuple is the user holding the checkout,
                                    // compared with currentUser to tell own checkouts from
                                    // others'.
                                    file.Status.CheckedoutBy = foundCheckOutFilesInfo.Item2;
                                    file.IsCheckedOut = true;
                                    if (foundCheckOutFilesInfo.Item2 == currentUser)
                                    {
                                        file.Status.IsCheckedByOther = false;
                                        file.Status.IsCheckedOut = true;
                                    }
                                    else
                                    {
                                        file.Status.IsCheckedByOther = true;
                                        file.Status.IsCheckedOut = false;
                                    }
                                }
                                else
                                {
                                    // No lock entry means every checkout flag is cleared, whatever
                                    // the cached item said.
                                    file.IsCheckedOut = false;
                                    file.Status.CheckedoutBy = string.Empty;
                                    file.Status.IsCheckedOut = false;
                                    file.Status.IsCheckedByOther = false;
                                }
                                filterScItemCollection.Add(file);
                            }
                        }
                    }
                }
            }
            DebugLogger.LogDebug("SourceControl.ProcessScItemCollection::End");
            return filterScItemCollection;
        }
        public bool IsSyncAllowed { get; set; }
        public bool IsSourceControl
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Null until GetSourceControlItems has succeeded.
        /// </summary>
        public ISourceControlFolder ActiveRootDirectory
        {
            get
            {
                return mRootFolder;
            }
        }
        /// <summary>
        /// Re-resolves the root folder on every call. A failure returns Failed with the exception
        /// and leaves mRootFolder as it was before the call. accessTokenKey is not read.
        /// </summary>
        public OperationResult GetSourceControlItems(string accessTokenKey = null)
        {
            OperationResult operationResult = null;
            try
            {
                SetRootFolder();
                operationResult = new OperationResult(OperationStatusTypes.Success, mRootFolder);
            }
            catch (Exception excep)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, excep);
            }
            return operationResult;
        }
        /// <summary>
        /// Get last exception
        /// </summary>
        public Exception LastException
        {
            get
            {
                // Always null; errors are reported through OperationResult instead.
                return null;
            }
        }
        /// <summary>
        /// Gets sc server path of rootfolder
        /// </summary>
        public string ServerPath
        {
            get
            {
                // Throws NullReferenceException if read before GetSourceControlItems has set
                // mRootFolder.
                return mRootFolder.Path;
            }
        }
        /// <summary>
        /// Gets sourcecontrol type
        /// </summary>
        public SourceControlTypes SourceControlType
        {
            get
            {
                return SourceControlTypes.MongoDB;
            }
        }
        /// <summary>
        /// Only checks that a file exists at root path + "/" + fileName. On success it returns no
        /// file data.
        /// </summary>
        public OperationResult GetFile(string fileName)
        {
            OperationResult operationResult = null;
            string filePath = ServerPath + "/" + fileName;
            try
            {
                File file = mSourceController.GetFileByServerPath(filePath, false);
                if (file == null)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Failed, string.Format("File not found at server path: '{0}'", filePath));
                }
                else
                {
                    operationResult = OperationResult.SuccessWithNoMessage;
                }
            }
            catch (Exception ex)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            return operationResult;
        }
        /// <summary>
        /// Moves items only when the target root has no items after refreshing it. When the target
        /// already has items, the method returns null instead of an OperationResult.
        /// </summary>
        public OperationResult MoveSourceControlItemsToAnotherModule(ISourceControl fromSourceControl, ISourceControl toSourceControl, string fileExtension = "")
        {
            DebugLogger.LogDebug("SourceControl.MoveSourceControlItemsToAnotherModule::Start");
            OperationResult operationResult = null;
            try
            {
                toSourceControl.GetSourceControlItems();
                toSourceControl.ActiveRootDirectory.GetLatest(true);
                if (toSourceControl.ActiveRootDirectory.Items.Count == 0)
                {
                    fromSourceControl.GetSourceControlItems();
                    fromSourceControl.ActiveRootDirectory.GetLatest(true);
                    ISourceControlItemCollection fromSourceControlMdItems = fromSourceControl.ActiveRootDirectory.Items;
                    ISourceControlFolder folderOfNewModule = toSourceControl.ActiveRootDirectory;
                    operationResult = MoveFoldersAndFilesToAnotherModule(fromSourceControlMdItems, folderOfNewModule, toSourceControl, fileExtension);
                }
            }
            catch (Exception excep)
            {
                DebugLogger.LogError(excep);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, excep);
            }
            DebugLogger.LogDebug("SourceControl.MoveSourceControlItemsToAnotherModule::End");
            return operationResult;
        }
        /// <summary>
        /// Cache-first listing. Without folderFileFromServer, a Redis hit skips the server. On a
        /// miss, or when the server is forced, the tree is built from GetSubItems and written to
        /// Redis before filtering. Checkout state for mUserId is then laid over it on every call,
        /// whether or not the tree came from the cache.
        /// </summary>
        public ScItemCollection GetScItemCollection(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel, bool withCreatedInfo, bool withWorkItem, bool folderFileFromServer, bool isDeleted, bool withModifiedInfo)
        {
            DebugLogger.LogDebug("SourceControl.GetScItemMetaInfoCollection::Start");
            ScItemCollection scItemCollection = null;
            if (!folderFileFromServer)
            {
                scItemCollection = RedisMediatorForScItem.GetRedisScItemInfoCollection(scItemDirectoryUpdationModel);
                if (scItemCollection != null)
                {
                    DebugLogger.LogInfo("$$$scItemCollection found in Redis : " + scItemCollection.Count.ToString());
                }
            }
            if (scItemCollection == null)
            {
                scItemCollection = new ScItemCollection();
                // fileType, withWorkItem and isDeleted go to GetSubItems, which narrows the list
                // before GetScItem converts each item.
                Task<IList<IVirtualItem>> subItems = ActiveRootDirectory.GetSubItems(scItemDirectoryUpdationModel.FileType, withWorkItem, isDeleted);

                if (subItems!= null)
                {
                    // .Result blocks the calling thread until the sub-item task finishes, and
                    // surfaces a task failure as an exception here.
                    IList <IVirtualItem> result = subItems.Result;
                    if(result != null)
                    {
                        foreach (IVirtualItem item in result)
                        {
                            scItemCollection.Add(GetScItem(item, withCreatedInfo, withWorkItem, withModifiedInfo));
                        }
                    }
                    // A null task skips caching, while a null result caches an empty collection.
                    if (RedisMediatorForScItem.SetRedisScItemInfoCollection(scItemDirectoryUpdationModel, scItemCollection).OperationStatus == OperationStatusTypes.Success)
                    {
                        DebugLogger.LogInfo("$$$scItemCollection added in Redis : " + scItemCollection.Count.ToString());
                    }
                }

            }
            // The lock list is read fresh on each call, so the cached tree never decides checkout
            // state.
            List<Tuple<string, string, string>> checkOutFilesInfo = mFileCommonLockingManager.GetCheckOutFilesInfo();
            scItemCollection = ProcessScItemCollection(scItemCollection, scItemDirectoryUpdationModel.FileType, mUserId, checkOutFilesInfo, withWorkItem);
            DebugLogger.LogDebug("SourceControl.GetScItemMetaInfoCollection::End");
            return scItemCollection;
        }
        public OperationResult IsScItemAlreadyExist(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            DebugLogger.LogInfo("SourceControl.IsScItemAlreadyExist::Start");
            // When Redis holds no tree (as after its restart), the listing reads it from the server into the cache, so the
            // add that follows this check finds its parent there and the cache is not begun anew with the new item alone.
            if (!RedisHelper.KeyExist(scItemDirectoryUpdationModel.RedisScItemsKey))
            {
                // The returned listing is discarded; the call is made only for its side effect of
                // filling the Redis key. The existence answer below comes from Redis alone.
                GetScItemCollection(scItemDirectoryUpdationModel, true, true, false, false, false);
            }
            DebugLogger.LogInfo("SourceControl.IsScItemAlreadyExist::End");
            return RedisMediatorForScItem.IsRedisScItemAlreadyExist(scItemDirectoryUpdationModel);
        }
        /// <summary>
        /// Maps each action to its Redis helper. An action with no case returns the initial Failed
        /// result. Exceptions propagate unchanged, and mUserId is used only in the log lines.
        /// </summary>
        public OperationResult UpdateScItemDirectory(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel, ScItemDirectoryUpdationAction scItemDirectoryUpdationAction)
        {
            DebugLogger.LogInfo("SourceControl.UpdateScItemDirectory::Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                string user = mUserId;
                DebugLogger.LogInfo("SourceControl.UpdateScItemRedisInfo::Start- User: " + user);
                switch (scItemDirectoryUpdationAction)
                {
                    case ScItemDirectoryUpdationAction.Add:
                        operationResult = AddRedisScItemInfo(scItemDirectoryUpdationModel);
                        break;
                    case ScItemDirectoryUpdationAction.Rename:
                        operationResult = RenameRedisScItemInfo(scItemDirectoryUpdationModel);
                        break;
                    case ScItemDirectoryUpdationAction.Delete:
                        operationResult = DeleteRedisScItemInfo(scItemDirectoryUpdationModel);
                        break;
                    case ScItemDirectoryUpdationAction.Update:
                        operationResult = UpdateRedisScItemInfo(scItemDirectoryUpdationModel);
                        break;
                    case ScItemDirectoryUpdationAction.Move:
                        operationResult = MoveItemRedisScItemInfo(scItemDirectoryUpdationModel);
                        break;
                    case ScItemDirectoryUpdationAction.Copy:
                        operationResult = CopyItemRedisScItemInfo(scItemDirectoryUpdationModel);
                        break;
                }
                DebugLogger.LogInfo("SourceControl.UpdateScItemRedisInfo::End- User: " + user);
                DebugLogger.LogInfo("SourceControl.UpdateScItemDirectory::End");
                return operationResult;
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
