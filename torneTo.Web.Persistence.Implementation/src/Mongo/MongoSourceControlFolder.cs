/*
 * Wraps a Folder record held by MongoSourceController as an ISourceControlFolder: it answers
 * lookups for child items and performs create, add, rename, move, copy, update and delete on files
 * and folders through that controller. Every child item it hands back is a new
 * MongoSourceControlFolder or MongoSourceControlFile built with the same controller, locking
 * manager, user id, application folder name, RapidScData, scheduler and sync delegate, so the
 * whole tree shares one context. After a successful store write, when mRapidScData is set and
 * mIsSyncToTFSAllowed returns true, most mutating methods queue a task on
 * mSourceControlTasksScheduler. That task converts the path with GetTfsVcCompatibleServerPath,
 * writes it into the shared RapidScData object and calls the TFVC or Git client chosen by
 * GITRepoName. The flat child list is cached by RefreshItemsCore, while GetSubItems builds a
 * nested virtual-item tree keyed by paths relative to this folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Torrarix.TfsClients.Api;

using Integration.Mongo.SourceControl;
using Integration.TFS.Common;
using Integration.TFS.Utility;

using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Persistence.Implementation.TFS;

using File = Integration.Mongo.SourceControl.File;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    /// <summary>
    /// Represents source control folder
    /// </summary>
    internal class MongoSourceControlFolder : ISourceControlFolder
    {
        #region Member Variables

        // Reference of source controller
        private readonly MongoSourceController mSourceController;

        // Folder which is represented
        private Folder mFolder;

        // Locking manager
        private readonly TfsFileCommonLockingManager mFileCommonLockingManager;

        // Sub items
        private List<ISourceControlItem> mSubItems;

        // read-only sub items
        private ISourceControlItemCollection mSubItemsReadOnlyCollection;

        /// <summary>
        /// Rapid Source Control Data
        /// </summary>
        private readonly RapidScData mRapidScData;

        /// <summary>
        /// User Id
        /// </summary>
        private readonly string mUserId = string.Empty;

        /// <summary>
        /// TFS Server Path
        /// </summary>
        private string mServerPath = string.Empty;

        /// <summary>
        /// To limit the AddItem operation to execute with max 5 threads at a time
        /// </summary>
        private readonly LimitedConcurrencyLevelTaskScheduler mSourceControlTasksScheduler;

        /// <summary>
        /// Variable contains Sync Rapid SC Data to TFS getter
        /// </summary>
        IsSyncToTFSAllowed mIsSyncToTFSAllowed;

        /// <summary>
        /// Root directory name of ui Path.
        /// E.g. In TFS Uipath is "$/ns/Project/Publish/Development" then application folder is "Publish".
        /// And Another e.g. In TFS Uipath is "torneTo_$/ns/Project/Development" then application folder is "torneTo_".
        /// </summary>
        private readonly string mAppFolderName = string.Empty;

        #endregion

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="sourceController">Source controller instannce</param>
        /// <param name="folder">Folder instance</param>
        /// <param name="lockingManager">Locking Manager</param>
        /// <param name="userId"></param>
        /// <param name="appFolderName">Application folder name where current Project is located e.g. <c>Publish</c>.</param>
        /// <param name="rapidScData"></param>
        /// <param name="sourceControlTasksScheduler"></param>
        /// <param name="isSyncToTFSAllowed"></param>
        public MongoSourceControlFolder(MongoSourceController sourceController, Folder folder,
            TfsFileCommonLockingManager lockingManager, string userId, string appFolderName, RapidScData rapidScData = null,
            LimitedConcurrencyLevelTaskScheduler sourceControlTasksScheduler = null, IsSyncToTFSAllowed isSyncToTFSAllowed = null)
        {
            // The constructor only stores its arguments and computes mServerPath once from the
            // given folder. Later code prefixes relative paths with that value, and Refresh
            // replaces mFolder without recomputing it, so Path keeps the value from construction.
            mSourceController = sourceController;
            mFolder = folder;
            mFileCommonLockingManager = lockingManager;
            mUserId = userId;
            mRapidScData = rapidScData;
            mAppFolderName = appFolderName;
            mSourceControlTasksScheduler = sourceControlTasksScheduler;
            mIsSyncToTFSAllowed = isSyncToTFSAllowed;
            mServerPath = mSourceController.GetServerFolderPath(folder);
        }

        #region Implementation of ISourceControlItem

        /// <summary>
        /// Item name
        /// </summary>
        public string Name
        {
            get
            {
                return mFolder.Name;
            }
        }

        /// <summary>
        /// Description and Tags read from the wrapped Folder record, so they show the values loaded
        /// at construction or by the last Refresh whose reload did not throw.
        /// </summary>
        public string Description
        {
            get
            {
                return mFolder.Description;
            }
        }

        public string Tags
        {
            get
            {
                return mFolder.Tags;
            }
        }

        /// <summary>
        /// Returns the cached server path rather than asking the controller, so reading it costs no
        /// store call.
        /// </summary>
        public string Path
        {
            get
            {
                return mServerPath;
            }
        }

        public bool IsFile
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A trimmed, case-insensitive match against this folder's own path returns this very
        /// instance without any store lookup; any other path goes through the same file-then-folder
        /// lookup as Get.
        /// </summary>
        public ISourceControlItem GetByServerPath(string serverPath)
        {
            if(string.Compare(serverPath.Trim(), this.mServerPath.Trim(), StringComparison.CurrentCultureIgnoreCase)==0)
                return this;

            ISourceControlItem item = null;
            // The file lookup runs first, so a file wins over a folder with the same path. The
            // false argument is the case-sensitivity flag that IsServerItem passes to this same
            // call, so the match ignores case.
            File sourceFile = mSourceController.GetFileByServerPath(serverPath, false);
            if (sourceFile == null)
            {
                Folder sourceFolder = mSourceController.GetFolderByServerPath(serverPath, false);
                if (sourceFolder != null)
                {
                    item = new MongoSourceControlFolder(mSourceController, sourceFolder, mFileCommonLockingManager, mUserId, mAppFolderName, mRapidScData, mSourceControlTasksScheduler, mIsSyncToTFSAllowed);
                }
            }
            else
            {
                item = new MongoSourceControlFile(mSourceController, sourceFile, mFileCommonLockingManager, mUserId, mAppFolderName, mRapidScData, mSourceControlTasksScheduler, mIsSyncToTFSAllowed);
            }
            // The result is null when neither lookup finds an item, so callers must check it
            // before use.
            return item;
        }

        /// <summary>
        /// Refresh logs failures from reloading the folder record instead of throwing them, so this
        /// still reports success when that reload failed.
        /// </summary>
        public OperationResult GetLatest()
        {
            Refresh();
            return OperationResult.SuccessWithNoMessage;
        }

        /// <summary>
        /// Reports Information status with a fixed message and touches neither the store nor the
        /// cached child list.
        /// </summary>
        public OperationResult GetSpecificVersion(string version)
        {
            return new OperationResult(OperationStatusTypes.Information, "Operation currently not implemented.");
        }

        /// <summary>
        /// The rebuildItems flag is not read, and the child list is rebuilt by Refresh in every
        /// case.
        /// </summary>
        public OperationResult GetLatest(bool rebuildItems)
        {
            Refresh();
            return OperationResult.SuccessWithNoMessage;
        }

        /// <summary>
        /// Both flags are ignored, so these overloads behave exactly like Refresh().
        /// </summary>
        public void Refresh(bool refreshStatus)
        {
            Refresh();
        }

        public void Refresh(bool refreshStatus, bool rebuildItems)
        {
            Refresh();
        }

        /// <summary>
        /// Refresh is the only place that replaces mFolder after construction, and through
        /// GetLatest it is also how callers rebuild the cached child list.
        /// </summary>
        public void Refresh()
        {
            try
            {
                // Reloading by FolderId picks up name, description and tag changes made elsewhere
                // before the children are rebuilt from the fresh record.
                mFolder = mSourceController.GetFolderById(this.mFolder.FolderId);
                RefreshItemsCore();
            }
            catch (Exception ex)
            {
                // Errors from the reload are logged and swallowed, so GetLatest and the Refresh
                // overloads keep running.
                DebugLogger.LogError(ex);
            }
            // This rebuild sits outside the try. The child list is therefore rebuilt from whatever
            // mFolder holds, including the old record when the reload threw, and an exception from
            // this call reaches the caller.
            RefreshItemsCore();
        }

        public ISourceControlItemCollection Items
        {
            get
            {
                // The child list is built lazily on first read and then cached. CreateFolder,
                // AddFile and the rename, move, copy and delete methods do not rebuild it; only
                // Refresh and CreateFolderByServerPath do.
                if (mSubItemsReadOnlyCollection == null)
                {
                    RefreshItemsCore();
                }
                return mSubItemsReadOnlyCollection;
            }
        }

        #endregion

        #region Implementation of ISourceControlFolder

        public OperationResult CreateFolder(string folderName)
        {
            // The controller creates the child under mFolder. On success its Tag carries the new
            // Folder, which is wrapped so the caller gets an ISourceControlFolder sharing this
            // instance's context instead of the raw record.
            OperationResult opResult = mSourceController.CreateFolder(folderName, mFolder);
            if (opResult.OperationStatus == OperationStatusTypes.Success)
            {
                Folder newFolder = (Folder) opResult.Tag;
                opResult = new OperationResult(OperationStatusTypes.Success,
                    new MongoSourceControlFolder(mSourceController, newFolder, mFileCommonLockingManager, mUserId,
                        mAppFolderName, mRapidScData, mSourceControlTasksScheduler, mIsSyncToTFSAllowed));

                // Sync is attempted only after the store write succeeded. A failed create returns
                // the controller's result unchanged and queues nothing.
                if (mRapidScData != null && mIsSyncToTFSAllowed())
                {
                    // The task runs on the shared limited scheduler and is not awaited.
                    // CreateFolder therefore returns before the remote folder exists, and a remote
                    // failure shows up only in the debug log.
                    Task.Factory.StartNew(() =>
                    {
                        // A null or empty GITRepoName selects the TFVC client and any other value
                        // selects the Git client. GetTfsVcCompatibleServerPath tests the same
                        // field, so the client choice and the path form always agree.
                        IRapidSourceControl rapidClient = RapidSourceControlFactory.GetInstance(
                            string.IsNullOrEmpty(this.mRapidScData.GITRepoName) ? RapidSourceControlTypes.Tfvc : RapidSourceControlTypes.Git);

                        // Generate TFVC server path
                        mRapidScData.ServerPath = GetTfsVcCompatibleServerPath(mServerPath + "/" + folderName);

                        // ServerPath is written on the shared mRapidScData object just before the
                        // call, and the client reads it from there. For example, mServerPath
                        // "$/ns/Project/Development" and folderName "Specs" give
                        // "$/ns/Project/Development/Specs" before conversion.
                        OperationResult result = rapidClient.AddFolder(mRapidScData);
                        DebugLogger.LogDebug(string.Format("Rapid SC.UpdateFile Result: {0}", result.OperationStatus));
                    }, CancellationToken.None, TaskCreationOptions.None, mSourceControlTasksScheduler);
                }
            }
            return opResult;
        }

        public OperationResult AddFile(Stream stream, string fileName, string template, string description = "", string tags = "", SmartDocsTemplate smartDocsTemplate = null)
        {
            MemoryStream streamCopy;
            OperationResult opResult = null;

            // Keeping a copy of the stream
            using (MemoryStream copyStream = new MemoryStream())
            {
                // The caller's stream is rewound first, so the whole content is stored whatever
                // its position was; the stream must therefore support seeking.
                stream.Position = 0;
                stream.CopyTo(copyStream);
                stream.Flush();
                // The controller receives a byte array, so the temporary copy can be disposed as
                // soon as this block ends.
                opResult = mSourceController.AddFile(fileName, copyStream.ToArray(), mFolder);
            }
            
            if (opResult.OperationStatus == OperationStatusTypes.Success)
            {
                // On success the Tag holds the stored File, which is wrapped as a
                // MongoSourceControlFile carrying this folder's context.
                File newFile = (File) opResult.Tag;
                opResult = new OperationResult(OperationStatusTypes.Success,
                    new MongoSourceControlFile(mSourceController, newFile, mFileCommonLockingManager, mUserId, mAppFolderName, mRapidScData, mSourceControlTasksScheduler, mIsSyncToTFSAllowed));

                if (mRapidScData != null && mIsSyncToTFSAllowed())
                {
                    // A second copy of the caller's stream is made for the background task, so the
                    // upload does not read the caller's stream after AddFile has returned.
                    streamCopy = new MemoryStream();
                    stream.Position = 0;
                    stream.CopyTo(streamCopy);

                    Task.Factory.StartNew(() =>
                    {
                        IRapidSourceControl rapidClient = RapidSourceControlFactory.GetInstance(
                            string.IsNullOrEmpty(this.mRapidScData.GITRepoName) ? RapidSourceControlTypes.Tfvc : RapidSourceControlTypes.Git);

                        // Generate TFVC server path
                        mRapidScData.ServerPath = GetTfsVcCompatibleServerPath(mServerPath ?? "");
                        // The file name is joined to the folder path with exactly one '/'. A
                        // converted path ending in '/' takes the name directly, and any other path
                        // gets a separator first, e.g. ".../Development" and "a.docx" give
                        // ".../Development/a.docx".
                        if (mRapidScData.ServerPath.EndsWith("/"))
                        {
                            mRapidScData.ServerPath = mRapidScData.ServerPath + fileName;
                        }
                        else
                        {
                            mRapidScData.ServerPath = mRapidScData.ServerPath + "/" + fileName;
                        }

                        using (MemoryStream _tempStream = new MemoryStream())
                        {
                            // streamCopy is rewound so its full content is copied into a fresh
                            // stream for this run.
                            streamCopy.Position = 0;
                            streamCopy.CopyTo(_tempStream);
                            streamCopy.Flush();

                            // Content points at a stream that is disposed when this using block
                            // ends, so the client must finish reading it inside AddFile.
                            mRapidScData.Content = _tempStream;

                            OperationResult result = rapidClient.AddFile(mRapidScData);
                            DebugLogger.LogDebug(String.Format("Rapid SC.UpdateFile Result: {0}", result.OperationStatus));
                        }
                    }, CancellationToken.None, TaskCreationOptions.None, mSourceControlTasksScheduler);

                }
            }

            return opResult;
        }

        /// <summary>
        /// Add file to current folder
        /// </summary>
        /// <param name="stream">Stream containing file</param>
        /// <param name="fileName">File name</param>
        /// <param name="shouldRefresh">Should refresh current folder</param>
        /// <param name="template">Document template</param>
        /// <param name="description">Document description</param>
        /// <param name="tags">Document tag</param>
        /// <param name="smartDocsTemplate">SmartDocs template</param>
        /// <returns>Opertion result instance</returns>
        public OperationResult AddFile(Stream stream, string fileName, bool shouldRefresh, string template, string description = "", string tags = "", SmartDocsTemplate smartDocsTemplate = null)
        {
            // In MongoSourceController, content Id o operation is not needed, so using overloaded method without content Id
            return AddFile(stream, fileName, template, "", "", null);
        }

        /// <summary>
        /// Reports success without calling the controller, so nothing is stored and the result
        /// carries no item in its Tag.
        /// </summary>
        public OperationResult AddFile(Guid contentId, string fileName, string template, string description = "", string tags = "")
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Method to check if document exists in target folder
        /// </summary>
        /// <param name="fileName">File Name</param>
        /// <returns>True if document already exists else false</returns>
        public bool IsFileExistsInSourceControl(string fileName)
        {
            // Lists this folder's files with isDeleted false; the second argument is the same
            // isDeleted flag that GetSubItems passes. Names are trimmed and compared ignoring case
            // under the current culture, so " Plan.DOCX" matches "plan.docx".
            var file =
                mSourceController.GetChildFiles(this.mFolder, false, false)
                    .ToList()
                    .Find(file1 => string.Compare(file1.Name.Trim(), fileName.Trim(), StringComparison.CurrentCultureIgnoreCase) == 0);

            if (file == null)
                return false;

            return true;
        }

        /// <summary>
        /// Rename File
        /// </summary>
        /// <param name="oldFileName">Old file name</param>
        /// <param name="newFileName">New file name</param>
        /// <param name="isCaseSensitive"></param>
        /// <returns></returns>
        public OperationResult RenameFile(string oldFileName, string newFileName, bool isCaseSensitive = false)
        {
            OperationResult operation = null;
            // The old name is matched with the same trimmed, culture-aware case-insensitive
            // comparison as IsFileExistsInSourceControl, and the first match in the returned order
            // is the one renamed.
            var file =
                mSourceController.GetChildFiles(this.mFolder, false, false)
                    .ToList()
                    .Find(file1 => string.Compare(file1.Name.Trim(), oldFileName.Trim(), StringComparison.CurrentCultureIgnoreCase) == 0);

            if (file == null)
            {
                // A name that is not found fails without calling the controller and queues no
                // sync.
                operation = new OperationResult(OperationStatusTypes.Failed,
                    string.Format("File with name '{0}' not found in current folder", oldFileName));
            }
            else
            {
                // isCaseSensitive is passed through unchanged to the controller. The remote rename
                // below is queued only when this call succeeds.
                operation = mSourceController.RenameFile(newFileName, file, isCaseSensitive);
                if (operation.OperationStatus == OperationStatusTypes.Success && mRapidScData != null && mIsSyncToTFSAllowed())
                {
                    Task.Factory.StartNew(() =>
                    {
                        IRapidSourceControl rapidClient = RapidSourceControlFactory.GetInstance(string.IsNullOrEmpty(this.mRapidScData.GITRepoName) ? RapidSourceControlTypes.Tfvc : RapidSourceControlTypes.Git);

                        // Generate server path in TFVC source conytrol
                        mRapidScData.ServerPath = GetTfsVcCompatibleServerPath(mServerPath);
                        // One leading '/' is stripped from each name so the join below yields a
                        // single separator, e.g. "/a.docx" under
                        // "$/ns/Publish/Project/Development" gives
                        // "$/ns/Publish/Project/Development/a.docx". Both paths start from
                        // mServerPath, so the remote rename stays inside this folder.
                        if (oldFileName.StartsWith("/"))
                        {
                            oldFileName = oldFileName.Remove(0, 1);
                        }
                        if (mRapidScData.ServerPath.EndsWith("/"))
                        {
                            mRapidScData.ServerPath = mRapidScData.ServerPath + oldFileName;
                        }
                        else
                        {
                            mRapidScData.ServerPath = mRapidScData.ServerPath + "/" + oldFileName;
                        }

                        // Generate new server path in TFVC source conytrol
                        mRapidScData.NewServerPath = GetTfsVcCompatibleServerPath(mServerPath);
                        if (newFileName.StartsWith("/"))
                        {
                            newFileName = newFileName.Remove(0, 1);
                        }
                        if (mRapidScData.NewServerPath.EndsWith("/"))
                        {
                            mRapidScData.NewServerPath = mRapidScData.NewServerPath + newFileName;
                        }
                        else
                        {
                            mRapidScData.NewServerPath = mRapidScData.NewServerPath + "/" + newFileName;
                        }

                        // The client reads both ServerPath and NewServerPath from the shared data
                        // object filled just above.
                        OperationResult result = rapidClient.RenameFile(mRapidScData);
                        DebugLogger.LogDebug(String.Format("Rapid SC.UpdateFile Result: {0}", result.OperationStatus));
                    }, CancellationToken.None, TaskCreationOptions.None, mSourceControlTasksScheduler);
                }
            }

            return operation;
        }

        /// <summary>
        /// Defaults to any item type, full recursion and status lookups for files.
        /// </summary>
        public Task<IList<IVirtualItem>> GetSubItems(string type, bool withWorkItem, bool isDeleted)
        {
            return GetSubItems(type, ExtendedItemType.Any, ItemSpecRecursionType.Full, true, withWorkItem, isDeleted);
        }

        public async Task<IList<IVirtualItem>> GetSubItems(string type, ExtendedItemType itemType, ItemSpecRecursionType recursionType, bool getFileStatus, bool withWorkItem, bool isDeleted)
        {
            IList<IVirtualItem> lstControlItems = new List<IVirtualItem>();
            // The same two arrays feed both helpers. Entries nested deeper than this folder's
            // direct children are linked under their parent folder by the helpers rather than
            // listed at the top.
            File[] childFiles = mSourceController.GetChildFiles(mFolder, isDeleted, true);
            Folder[] childFolders = mSourceController.GetSubFolders(mFolder, isDeleted, true);
            // An empty folder yields null, not an empty list, so callers must handle null. A
            // folder holding only items of the kind that is filtered out yields an empty list
            // instead.
            if (childFiles.Length == 0 && childFolders.Length == 0)
            {
                return null;
            }
            // Keys are paths relative to this folder, e.g. "/Specs" for a child folder and
            // "/Specs/a.docx" for a file inside it.
            Dictionary<string, IVirtualItem> virtualItems = new Dictionary<string, IVirtualItem>();
            // Folders must be processed before files, because ProcessVirtualFiles attaches each
            // file to a VirtualFolder it finds among the keys already in the dictionary.
            if ( itemType == ExtendedItemType.Folder || itemType == ExtendedItemType.Any)
            {
                ProcessVirtualFolder(childFolders, virtualItems);
            }
            if (itemType == ExtendedItemType.File || itemType == ExtendedItemType.Any)
            {
                await ProcessVirtualFiles(childFiles, virtualItems, type, getFileStatus, withWorkItem);
            }
            // Only entries whose relative path passes the GetCountOf('/') check are returned at
            // this level. Nested entries stay reachable through the VirtualFolder they were
            // attached to.
            virtualItems.Values.ToList().ForEach(item =>
            {
                if (item.ServerPath.GetCountOf('/') <= 1)
                {
                    lstControlItems.Add(item);
                }
                    
            });
            return lstControlItems;
        }

        /// <summary>
        /// Unlike GetByServerPath, this makes no comparison with this folder's own path, so asking
        /// for it yields a new wrapper rather than this instance.
        /// </summary>
        public ISourceControlItem Get(string serverPath)
        {
            ISourceControlItem item = null;
            File sourceFile = mSourceController.GetFileByServerPath(serverPath, false);
            if (sourceFile == null)
            {
                Folder sourceFolder = mSourceController.GetFolderByServerPath(serverPath, false);
                if (sourceFolder != null)
                {
                    item = new MongoSourceControlFolder(mSourceController, sourceFolder, mFileCommonLockingManager, mUserId, mAppFolderName, mRapidScData, mSourceControlTasksScheduler, mIsSyncToTFSAllowed);
                }
            }
            else
            {
                item = new MongoSourceControlFile(mSourceController, sourceFile, mFileCommonLockingManager, mUserId, mAppFolderName, mRapidScData, mSourceControlTasksScheduler, mIsSyncToTFSAllowed);
            }

            return item;
        }

        /// <summary>
        /// Delete provided item
        /// </summary>
        /// <param name="serverPath">Source control item server path</param>
        /// <param name="isFile">Provided item is file or folder</param>
        public OperationResult Delete(string serverPath, bool isFile)
        {
            OperationResult operationResult = null;
            if (isFile)
            {
                // A file locked in the locking manager is not deleted. The result still has
                // Success status, and the resource key in Message tells the outcomes apart.
                if (mFileCommonLockingManager.IsFileLocked(serverPath, false))
                {
                    // The enum value is turned into its integer text, which callers read from
                    // Message as a resource key.
                    int resKey = (int) PerceptionAssistResourceStringsEnum.DELETE_CURRENT_SELECTED_ITEM_OPERATION_FAILED_WHILE_FILE_OR_ITEM_ALREADY_CHECKED_OUT_BY_OTHER_USER;
                    operationResult = new OperationResult(OperationStatusTypes.Success, resKey.ToString());
                }
                else
                {
                    // A missing file is answered with the same key as a locked one.
                    File deletingFile = mSourceController.GetFileByServerPath(serverPath, false);
                    if (deletingFile == null)
                    {
                        int resKey = (int) PerceptionAssistResourceStringsEnum.DELETE_CURRENT_SELECTED_ITEM_OPERATION_FAILED_WHILE_FILE_OR_ITEM_ALREADY_CHECKED_OUT_BY_OTHER_USER;
                        operationResult = new OperationResult(OperationStatusTypes.Success, resKey.ToString());
                    }
                    else
                    {
                        // Only a successful controller delete has its result replaced by the
                        // completed-delete key. A failed delete is returned as the controller
                        // produced it and queues no sync.
                        operationResult = mSourceController.DeleteFile(deletingFile);

                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            int resKey = (int) PerceptionAssistResourceStringsEnum.DELETE_OPERTION_ON_FILE_SUCCESSFULLY_COMPLETED;
                            operationResult = new OperationResult(OperationStatusTypes.Success, resKey.ToString());
                        }
                    }
                }
            }
            else
            {
                // Folders get no lock check, and a missing folder reuses the locked-item key.
                Folder deletingFolder = mSourceController.GetFolderByServerPath(serverPath, false);
                if (deletingFolder == null)
                {
                    int resKey = (int) PerceptionAssistResourceStringsEnum.DELETE_CURRENT_SELECTED_ITEM_OPERATION_FAILED_WHILE_FILE_OR_ITEM_ALREADY_CHECKED_OUT_BY_OTHER_USER;
                    operationResult = new OperationResult(OperationStatusTypes.Success, resKey.ToString());
                }
                else
                {
                    operationResult = mSourceController.DeleteFolder(deletingFolder);

                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        int resKey = (int) PerceptionAssistResourceStringsEnum.DELETE_OPERTION_ON_FOLDER_SUCCESSFULLY_COMPLETED;
                        operationResult = new OperationResult(OperationStatusTypes.Success, resKey.ToString());
                    }
                }
            }

            // The remote delete is queued only when the result ends with Success status and sync
            // is enabled.
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                // Delete files on TFS if any to create a folder
                if (operationResult.OperationStatus == OperationStatusTypes.Success && mRapidScData != null && mIsSyncToTFSAllowed())
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Get TFVC object
                        IRapidSourceControl rapidClient = RapidSourceControlFactory.GetInstance(string.IsNullOrEmpty(this.mRapidScData.GITRepoName) ? RapidSourceControlTypes.Tfvc : RapidSourceControlTypes.Git);

                        // Generate server path in TFVC source conytrol
                        mRapidScData.ServerPath = GetTfsVcCompatibleServerPath(serverPath);
                        // serverPath is already a full path here, so it is converted directly
                        // rather than joined with mServerPath. isFile picks the client's file or
                        // folder delete.
                        OperationResult result = isFile ? rapidClient.DeleteFile(mRapidScData) : rapidClient.DeleteFolder(mRapidScData);
                        DebugLogger.LogDebug(String.Format("Rapid SC.UpdateFile Result: {0}", result.OperationStatus));
                    }, CancellationToken.None, TaskCreationOptions.None, mSourceControlTasksScheduler);
                }
            }

            return operationResult;
        }

        /// <summary>
        /// Check whether the item exists on the server
        /// </summary>
        /// <param name="serverPath">Server path or path relative to current folder</param>
        /// <param name="isFile">Provided item is file or folder</param>
        /// <param name="isCaseSensitive">Compare path case sensitive</param>
        /// <returns>True if item exists else false</returns>
        public bool IsServerItem(string serverPath, bool isFile, bool isCaseSensitive = false)
        {
            // A path starting with "$" is treated as a full server path. Any other path is
            // relative: it gains a leading '/' and is prefixed with mServerPath, e.g.
            // "Specs/a.docx" under "$/ns/Project/Development" becomes
            // "$/ns/Project/Development/Specs/a.docx".
            bool isServerItem = false;
            if (!serverPath.StartsWith("$"))
            {
                if (!serverPath.StartsWith("/"))
                {
                    serverPath = string.Format("/{0}", serverPath);
                }
                serverPath = string.Format("{0}{1}", mServerPath, serverPath);
            }

            // isCaseSensitive goes to the controller lookup, and the item counts as present when
            // that lookup returns non-null.
            if (isFile)
            {
                isServerItem = mSourceController.GetFileByServerPath(serverPath, isCaseSensitive) != null;
            }
            else
            {
                isServerItem = mSourceController.GetFolderByServerPath(serverPath, isCaseSensitive) != null;
            }

            return isServerItem;
        }

        /// <summary>
        /// Get status of file
        /// </summary>
        /// <param name="fileServerPath">Sever path file</param>
        /// <returns>Source control item status instance</returns>
        public ISourceControlItemStatus GetFileStatus(string fileServerPath)
        {
            // No lookup happens here. The status object receives the controller, locking manager
            // and path and works with them itself.
            return new MongoSourceControlItemStatus(mSourceController, mFileCommonLockingManager, fileServerPath);
        }

        public ISourceControlItem[] Find(string name)
        {
            List<ISourceControlItem> lstResultItems = new List<ISourceControlItem>();
            // Get server path of item to search
            string serverPath = mSourceController.GenerateServerPath(this.mFolder, name);

            // This is one exact-path lookup built by GenerateServerPath from this folder and the
            // name, not a pattern search. The array therefore holds zero or one item, with a file
            // taking precedence over a folder.
            File sourceFile = mSourceController.GetFileByServerPath(serverPath, false);
            if (sourceFile == null)
            {
                Folder sourceFolder = mSourceController.GetFolderByServerPath(serverPath, false);
                if (sourceFolder != null)
                {
                    lstResultItems.Add(new MongoSourceControlFolder(mSourceController, sourceFolder,
                        mFileCommonLockingManager, this.mUserId, mAppFolderName, mRapidScData, mSourceControlTasksScheduler, mIsSyncToTFSAllowed));
                }
            }
            else
            {
                lstResultItems.Add(new MongoSourceControlFile(mSourceController,
                    sourceFile, mFileCommonLockingManager, this.mUserId, mAppFolderName, mRapidScData, mSourceControlTasksScheduler, mIsSyncToTFSAllowed));
            }

            return lstResultItems.ToArray();
        }

        /// <summary>
        /// Move Source Control Item Item
        /// </summary>
        /// <param name="oldRelServerPath"></param>
        /// <param name="newRelServerPath"></param>
        /// <param name="isFile"></param>
        /// <param name="withWorkItemId"></param>
        /// <param name="isPerformMoveOperationBetweenModules"></param>
        /// <returns></returns>
        public OperationResult MoveSourceControlItemItem(string oldRelServerPath, string newRelServerPath, bool isFile, bool withWorkItemId, bool isPerformMoveOperationBetweenModules = false)
        {
            OperationResult operationResult = null;
            try
            {
                string oldServerPath = string.Empty, newServerPath = string.Empty;
                // Between modules, both paths are full server paths used unchanged. Otherwise they
                // are relative and are resolved against this folder's record, fetched again by
                // mServerPath.
                if (isPerformMoveOperationBetweenModules)
                {
                    oldServerPath = oldRelServerPath;
                    newServerPath = newRelServerPath;
                }
                else
                {
                    Folder rootFolder = mSourceController.GetFolderByServerPath(mServerPath, false);
                    oldServerPath = mSourceController.GenerateServerPath(rootFolder, oldRelServerPath);
                    newServerPath = mSourceController.GenerateServerPath(rootFolder, newRelServerPath);
                }

                if (isFile)
                {
                    File srcFile = mSourceController.GetFileByServerPath(oldServerPath, false);
                    if (srcFile == null)
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Failed, string.Format("File not found on mentioned server path:'{0}'", oldServerPath));
                    }
                    else
                    {
                        // The parent of the new path is everything before its last '/', e.g.
                        // ".../Development/Specs/a.docx" gives ".../Development/Specs". Only that
                        // parent is handed to MoveFile. A new path with no '/' makes Remove throw,
                        // which the catch below turns into a Failed result.
                        int idx = newServerPath.LastIndexOf("/", StringComparison.CurrentCulture);
                        string newParentFolderServerPath = newServerPath.Remove(idx);
                        Folder targetFolder = mSourceController.GetFolderByServerPath(newParentFolderServerPath, false);
                        if (targetFolder == null)
                        {
                            operationResult = new OperationResult(OperationStatusTypes.Failed, string.Format("New parent folder not found on mentioned server path:'{0}'", newParentFolderServerPath));
                        }
                        else
                        {
                            operationResult = mSourceController.MoveFile(srcFile, targetFolder);
                        }
                    }
                }
                else
                {
                    Folder srcFolder = mSourceController.GetFolderByServerPath(oldServerPath, false);
                    if (srcFolder == null)
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Failed, string.Format("Folder not found on mentioned server path:'{0}'", oldServerPath));
                    }
                    else
                    {
                        // Folders use the same parent derivation as files, and MoveFolder receives
                        // only the source record and the target folder.
                        int idx = newServerPath.LastIndexOf("/", StringComparison.CurrentCulture);
                        string newParentFolderServerPath = newServerPath.Remove(idx);
                        Folder targetFolder = mSourceController.GetFolderByServerPath(newParentFolderServerPath, false);
                        if (targetFolder == null)
                        {
                            operationResult = new OperationResult(OperationStatusTypes.Failed, string.Format("New parent folder not found on mentioned server path:'{0}'", newParentFolderServerPath));
                        }
                        else
                        {
                            operationResult = mSourceController.MoveFolder(srcFolder, targetFolder);
                        }
                    }
                }

                // Any non-Success result, including the not-found results above, is replaced by
                // this fixed Failed message, so the specific reason is not returned.
                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Failed, "CheckIn File to the TFS is Failed On Moving.");
                }
                else
                {
                    // A move between modules returns the controller's own result. Only moves
                    // inside this folder's tree get a MoveJobResult.
                    if (!isPerformMoveOperationBetweenModules)
                    {
                        // The text before the last '/' of the relative new path becomes
                        // ParentFolderPath, with "" mapped to "/", e.g. "/Specs/a.docx" gives
                        // "/Specs" and "/a.docx" gives "/".
                        int idx = newRelServerPath.LastIndexOf('/');
                        string parentFolderPath = newRelServerPath.Substring(0, idx);
                        if (string.IsNullOrEmpty(parentFolderPath))
                        {
                            parentFolderPath = "/";
                        }
                        MoveJobResult resultToReturn = new MoveJobResult()
                        {
                            OldName = CommonUtility.GetScItemNameWithoutExt(oldRelServerPath, isFile, withWorkItemId),
                            Name = CommonUtility.GetScItemNameWithoutExt(newRelServerPath, isFile, withWorkItemId),
                            OldRelServerPath = oldRelServerPath,
                            RelServerPath = newRelServerPath,
                            IsOperationSuccess = true,
                            ParentFolderPath = parentFolderPath,
                            Id = newRelServerPath,
                        };

                        if (isFile)
                        {
                            resultToReturn.Result = (int) PerceptionAssistResourceStringsEnum.MOVE_COP_FILE;
                            resultToReturn.IsFolder = false;
                            resultToReturn.Extension = System.IO.Path.GetExtension(newRelServerPath);
                            if (withWorkItemId)
                            {
                                // With work item ids, the Id is the part of the file name before
                                // its first '_', e.g. "/Specs/ABC_Plan.docx" gives "ABC".
                                // Otherwise the Id stays the relative path.
                                int idx1 = newRelServerPath.LastIndexOf('/');
                                string[] arr = newRelServerPath.Substring(idx1 + 1).Split('_');
                                resultToReturn.Id = arr[0];
                                resultToReturn.WithWorkItemId = withWorkItemId;
                            }
                            else
                            {
                                resultToReturn.Id = newRelServerPath;
                            }
                        }
                        else
                        {

                            // Folders keep the relative path as Id and get no Extension.
                            resultToReturn.Result = (int) PerceptionAssistResourceStringsEnum.MOVE_COP_FILE_2;
                            resultToReturn.IsFolder = true;
                        }

                        operationResult = new OperationResult(OperationStatusTypes.Success, resultToReturn);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including those from the path handling above, becomes a Failed
                // result carrying the exception. That status also keeps the sync step below from
                // running.
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            // The remote move is queued only for a Success result with sync enabled.
            if (operationResult.OperationStatus == OperationStatusTypes.Success && mRapidScData != null && mIsSyncToTFSAllowed())
            {
                Task.Factory.StartNew(() =>
                {
                    IRapidSourceControl rapidClient = RapidSourceControlFactory.GetInstance(string.IsNullOrEmpty(this.mRapidScData.GITRepoName) ? RapidSourceControlTypes.Tfvc : RapidSourceControlTypes.Git);

                    // Generate server path in TFVC source conytrol
                    if (isPerformMoveOperationBetweenModules)
                    {
                        // Module moves convert the full paths directly. In-tree moves first prefix
                        // mServerPath, so their relative paths are expected to start with '/'.
                        mRapidScData.ServerPath = GetTfsVcCompatibleServerPath(oldRelServerPath);
                        mRapidScData.NewServerPath = GetTfsVcCompatibleServerPath(newRelServerPath);
                    }
                    else
                    {
                        mRapidScData.ServerPath = GetTfsVcCompatibleServerPath(mServerPath + oldRelServerPath);
                        mRapidScData.NewServerPath = GetTfsVcCompatibleServerPath(mServerPath + newRelServerPath);
                    }

                    OperationResult result = null;
                    if (isFile)
                    {
                        result = rapidClient.MoveFile(mRapidScData);
                        DebugLogger.LogDebug(String.Format("Rapid SC.MoveFile Result: {0}", result.OperationStatus));
                    }
                    else
                    {
                        result = rapidClient.MoveFolder(mRapidScData);
                        DebugLogger.LogDebug(String.Format("Rapid SC.MoveFolder Result: {0}", result.OperationStatus));
                    }
                }, CancellationToken.None, TaskCreationOptions.None, mSourceControlTasksScheduler);
            }

            return operationResult;
        }

        /// <summary>
        /// Copy Source Control Item Item
        /// </summary>
        /// <param name="oldRelServerPath"></param>
        /// <param name="newRelServerPath"></param>
        /// <param name="isFolder"></param>
        /// <param name="targetParentPath"></param>
        /// <param name="withWorkItemId"></param>
        /// <returns></returns>
        public OperationResult CopySourceControlItem(string oldRelServerPath, string newRelServerPath, bool isFolder, string targetParentPath, bool withWorkItemId)
        {
            OperationResult opResult = null;
            try
            {
                // Backslashes become '/' and the relative path is appended to mServerPath, e.g.
                // "\\Specs\\a.docx" gives "$/ns/Project/Development/Specs/a.docx".
                string sourceItemPath = mServerPath + oldRelServerPath.Replace("\\", "/");
                if (isFolder)
                {
                    Folder sourceFolder = mSourceController.GetFolderByServerPath(sourceItemPath, false);
                    // targetParentPath is relative too and is resolved the same way. Both lookups
                    // run before either null check.
                    string destinationServerFolderPath = this.mServerPath + targetParentPath.Replace("\\", "/");
                    Folder destination = mSourceController.GetFolderByServerPath(destinationServerFolderPath, false);

                    if (sourceFolder == null)
                    {
                        return new OperationResult(OperationStatusTypes.Failed, string.Format("Failed to find target folder from path: '{0}'", sourceItemPath));
                    }
                    if (destination == null)
                    {
                        // The message shows the relative targetParentPath, not the resolved
                        // destination path.
                        return new OperationResult(OperationStatusTypes.Failed, string.Format("Failed to find destination folder from path: '{0}'", targetParentPath));
                    }

                    // The folder copy receives no new name, so newRelServerPath is used only for
                    // the remote copy path. The controller's result is returned without wrapping.
                    opResult = mSourceController.CopyFolder(sourceFolder, destination);

                    // Copy Folder to TFS
                    if (opResult.OperationStatus == OperationStatusTypes.Success && mRapidScData != null && mIsSyncToTFSAllowed())
                    {
                        Task.Factory.StartNew(() =>
                        {
                            IRapidSourceControl rapidClient = RapidSourceControlFactory.GetInstance(string.IsNullOrEmpty(this.mRapidScData.GITRepoName) ? RapidSourceControlTypes.Tfvc : RapidSourceControlTypes.Git);

                            // Generate server path in TFVC source conytrol
                            mRapidScData.ServerPath = GetTfsVcCompatibleServerPath(this.mServerPath + oldRelServerPath);
                            mRapidScData.NewServerPath = GetTfsVcCompatibleServerPath(this.mServerPath + newRelServerPath);

                            OperationResult result = rapidClient.CopyFolder(mRapidScData);
                            DebugLogger.LogDebug(String.Format("Rapid SC.CopyFolder Result: {0}", result.OperationStatus));
                        }, CancellationToken.None, TaskCreationOptions.None, mSourceControlTasksScheduler);
                    }
                }
                else
                {
                    File sourceFile = mSourceController.GetFileByServerPath(sourceItemPath, false);

                    string destinationServerFolderPath = this.mServerPath + targetParentPath.Replace("\\", "/");
                    Folder destination = mSourceController.GetFolderByServerPath(destinationServerFolderPath, false);

                    // The new file name is the last segment of newRelServerPath, e.g.
                    // "/Archive/a_copy.docx" gives "a_copy.docx". A path without '/' is used
                    // whole, because LastIndexOf returns -1.
                    int idx = newRelServerPath.LastIndexOf('/');
                    string newFileName = newRelServerPath.Substring(idx + 1);

                    if (sourceFile == null)
                    {
                        return new OperationResult(OperationStatusTypes.Failed, string.Format("Failed to find target file from path: '{0}'", sourceItemPath));
                    }
                    if (destination == null)
                    {
                        return new OperationResult(OperationStatusTypes.Failed, string.Format("Failed to find destination folder from path: '{0}'", targetParentPath));
                    }
                    opResult = mSourceController.CopyFile(sourceFile, destination, newFileName);

                    if (opResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // A successful file copy is wrapped as a MongoSourceControlFile, and only
                        // then is the remote copy queued.
                        File copiedFile = (File) opResult.Tag;
                        opResult = new OperationResult(OperationStatusTypes.Success,
                            new MongoSourceControlFile(mSourceController, copiedFile, mFileCommonLockingManager, mUserId, mAppFolderName, mRapidScData, mSourceControlTasksScheduler, mIsSyncToTFSAllowed));

                        // Copy file on TFS
                        if (mRapidScData != null && mIsSyncToTFSAllowed())
                        {
                            Task.Factory.StartNew(() =>
                            {
                                IRapidSourceControl rapidClient = RapidSourceControlFactory.GetInstance(
                                    string.IsNullOrEmpty(this.mRapidScData.GITRepoName) ? RapidSourceControlTypes.Tfvc : RapidSourceControlTypes.Git);

                                // Generate server path in TFVC source conytrol
                                mRapidScData.ServerPath = GetTfsVcCompatibleServerPath(mServerPath + oldRelServerPath);
                                // Both remote paths are built from mServerPath plus the relative
                                // paths before conversion, so the relative paths are expected to
                                // start with a separator.
                                mRapidScData.NewServerPath = GetTfsVcCompatibleServerPath(mServerPath + newRelServerPath);

                                OperationResult result = rapidClient.CopyFile(mRapidScData);
                                DebugLogger.LogDebug(String.Format("Rapid SC.CopyFile Result: {0}", result.OperationStatus));
                            }, CancellationToken.None, TaskCreationOptions.None, mSourceControlTasksScheduler);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions become a Failed result with the exception attached. The early
                // not-found returns above bypass this path.
                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            return opResult;
        }

        /// <summary>
        /// Reports Information status and changes nothing.
        /// </summary>
        public OperationResult RenameCopiedScFolderItem(string oldRelServerPath, string newRelServerPath, bool isFolder)
        {
            return new OperationResult(OperationStatusTypes.Information, "Operation currently not implemented.");
        }

        /// <summary>
        /// Create folder on SCM Server against given server path
        /// </summary>
        /// <param name="folderServerPath"></param>
        /// <param name="localPath"></param>
        /// <param name="waitForTFVCFolderCreation">wait for TFVC Folder Creation, default is false</param>
        /// <returns></returns>
        public OperationResult CreateFolderByServerPath(string folderServerPath, string localPath, bool waitForTFVCFolderCreation = false)
        {
            OperationResult operationResult = null;

            // Get folder name from complete folder path
            int idx = folderServerPath.Replace("\\", "/").LastIndexOf("/", StringComparison.CurrentCulture);
            // The index comes from a copy with backslashes turned into '/', while Substring and
            // Remove act on the original string; the replacement is one character for one, so the
            // positions line up. For example, "$/ns/Project/Development/Specs" gives folder
            // "Specs" and parent "$/ns/Project/Development".
            string folderName = folderServerPath.Substring(idx + 1);
            string parentFolderPath = folderServerPath.Remove(idx);

            Folder parentFolder = null;
            if (folderName.StartsWith("/") || folderName.StartsWith("\\"))
            {
                folderName = folderName.Remove(0, 1);
            }

            // When the parent is this folder, compared ordinally ignoring case, mFolder is used
            // directly and no lookup is made.
            if (string.Compare(parentFolderPath, mServerPath, StringComparison.OrdinalIgnoreCase) == 0)
            {
                parentFolder = this.mFolder;
            }
            else
            {
                parentFolder = mSourceController.GetFolderByServerPath(parentFolderPath, false);
            }

            // On success the new folder is wrapped, and this folder's cached child list is rebuilt
            // right after so that Items shows the new folder at once.
            operationResult = mSourceController.CreateFolder(folderName, parentFolder);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                Folder newFolder = (Folder) operationResult.Tag;
                operationResult = new OperationResult(OperationStatusTypes.Success,
                    new MongoSourceControlFolder(mSourceController, newFolder, mFileCommonLockingManager, mUserId, mAppFolderName, mRapidScData, mSourceControlTasksScheduler, mIsSyncToTFSAllowed));

                // Refresh current folder to update items
                RefreshItemsCore();

                if (mRapidScData != null && mIsSyncToTFSAllowed())
                {
                    // The task is kept so the caller can choose to wait for the remote folder.
                    // Here the full folderServerPath is converted rather than joined with
                    // mServerPath.
                    var task = Task.Factory.StartNew(() =>
                    {
                    IRapidSourceControl rapidClient = RapidSourceControlFactory.GetInstance(string.IsNullOrEmpty(this.mRapidScData.GITRepoName) ? RapidSourceControlTypes.Tfvc : RapidSourceControlTypes.Git);

                        // Generate server path in TFVC source conytrol                        
                        mRapidScData.ServerPath = GetTfsVcCompatibleServerPath(folderServerPath);

                        OperationResult result = rapidClient.AddFolder(mRapidScData);
                        DebugLogger.LogDebug(String.Format("Rapid SC.UpdateFile Result: {0}", result.OperationStatus));
                    }, CancellationToken.None, TaskCreationOptions.None, mSourceControlTasksScheduler);

                    // Waiting blocks the calling thread until the task has run on the limited
                    // scheduler. An exception thrown in the task surfaces from Wait wrapped in an
                    // AggregateException.
                    if (waitForTFVCFolderCreation)
                    {
                        // Wait until folder is created on tfvc source control
                        task.Wait();
                    }
                }
            }

            return operationResult;
        }

        public OperationResult UpdateSourceControlItemItem(string description, string tags, string serverPath, bool isFile, bool isWithWorkItemId, string relServerPath)
        {
            // Start and end are logged around the update. No remote sync is queued here; only the
            // store record's description and tags change.
            DebugLogger.LogStart("MongoSourceControlFolder", "UpdateSourceControlItemItem");

            OperationResult result = null;
            if (isFile)
            {
                // serverPath is a full path. The record is then updated by its FileId, and a
                // folder by its FolderId below.
                File file = mSourceController.GetFileByServerPath(serverPath, false);
                if (file != null)
                {
                    result = mSourceController.UpdateFileInfoCore(file.FileId, description, tags);
                }
                else
                {
                    result = new OperationResult(OperationStatusTypes.Failed, string.Format("File not found on mentioned server path:'{0}'", serverPath));
                }
            }
            else
            {
                Folder folder = mSourceController.GetFolderByServerPath(serverPath, false);
                if (folder != null)
                {
                    result = mSourceController.UpdateFolderInfoCore(folder.FolderId, description, tags);
                }
                else
                {
                    result = new OperationResult(OperationStatusTypes.Failed, string.Format("Folder not found on mentioned server path:'{0}'", serverPath));
                }
            }

            // relServerPath supplies the parent path: "/Specs/a.docx" gives "/Specs", and a
            // top-level "/a.docx" gives "", which becomes "/". Name and Extension come from the
            // full serverPath instead.
            if (result.OperationStatus == OperationStatusTypes.Success)
            {
                // Parent folder path
                int idx = relServerPath.LastIndexOf('/');
                string parentFolderPath = relServerPath.Substring(0, idx);

                UpdateJobResult resultToReturn = new UpdateJobResult()
                {
                    IsOperationSuccess = true,
                    IsFolder = !isFile,
                    Result = isFile ? (int) PerceptionAssistResourceStringsEnum.FILE_UPDATED : (int) PerceptionAssistResourceStringsEnum.FOLDER_UPDATED,
                    Name = CommonUtility.GetScItemNameWithoutExt(System.IO.Path.GetFileName(serverPath), isFile, isWithWorkItemId),
                    Extension = isFile ? System.IO.Path.GetExtension(serverPath) : "",
                    RelServerPath = relServerPath,
                    WithWorkItemId = isWithWorkItemId,
                    ParentFolderPath = string.IsNullOrEmpty(parentFolderPath) ? "/" : parentFolderPath,
                    Description = description,
                    Tags = tags,
                };

                result = new OperationResult(OperationStatusTypes.Success, resultToReturn);
            }
            DebugLogger.LogEnd("MongoSourceControlFolder", "UpdateSourceControlItemItem");

            return result;
        }

        public OperationResult RenameSourceControlItemItem(string oldFileName, string newFileName, bool isFile, bool
            isWithWorkItemId)
        {
            OperationResult operationResult = null;
            bool isCaseSensitive = false;
            // The case-sensitivity flag for the controller is true only when the two paths differ
            // in letter case alone, e.g. "/Specs/plan.docx" to "/Specs/Plan.docx".
            if (string.Compare(newFileName, oldFileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                isCaseSensitive = true;
            }
            if (isFile)
            {
                // oldFileName is a path relative to this folder and is appended to mServerPath as
                // is, so it must start with '/'.
                string fileSourcePath = string.Format("{0}{1}", mServerPath, oldFileName);
                File file = mSourceController.GetFileByServerPath(fileSourcePath, false);
                if (file == null)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Failed,
                        string.Format("File with name '{0}' not found in current folder.", oldFileName));
                }
                else
                {
                    // Only the last segment of newFileName is the new name, so the item is renamed
                    // where it is. The directory part of newFileName is not sent to the
                    // controller.
                    int idx = newFileName.LastIndexOf("/", StringComparison.CurrentCulture);
                    string newName = newFileName.Substring(idx + 1);
                    operationResult = mSourceController.RenameFile(newName, file, isCaseSensitive);
                }
            }
            else
            {
                // Folders are looked up and renamed the same way, through RenameFolder.
                string srcFolderPath = string.Format("{0}{1}", mServerPath, oldFileName);
                Folder folder = mSourceController.GetFolderByServerPath(srcFolderPath, false);
                if (folder == null)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Failed,
                        string.Format("File with name '{0}' not found in current folder.", oldFileName));
                }
                else
                {
                    int idx = newFileName.LastIndexOf("/", StringComparison.CurrentCulture);
                    string newName = newFileName.Substring(idx + 1);
                    operationResult = mSourceController.RenameFolder(newName, folder, isCaseSensitive);
                }
            }

            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                RenameJobResult resultToReturn = new RenameJobResult();
                int idx1 = newFileName.LastIndexOf("/", StringComparison.CurrentCulture);
                // The last segment is split at its first '_' into at most two parts, e.g.
                // "ABC_Plan_v2.docx" gives "ABC" and "Plan_v2.docx". The first part becomes the Id
                // when work item ids are used.
                string[] strArrayName = newFileName.Substring(idx1 + 1).Split(new char[]
                {
                    '_'
                }, 2);

                resultToReturn.OldName = CommonUtility.GetScItemNameWithoutExt(oldFileName, isFile, isWithWorkItemId);
                resultToReturn.Name = CommonUtility.GetScItemNameWithoutExt(newFileName, isFile, isWithWorkItemId);
                resultToReturn.OldRelServerPath = oldFileName;
                resultToReturn.RelServerPath = newFileName;
                resultToReturn.IsOperationSuccess = true;

                // ParentFolderPath follows the same rule as the other results: the text before the
                // last '/', with "" mapped to "/".
                int idx2 = newFileName.LastIndexOf('/');
                string parentFolderPath = newFileName.Substring(0, idx2);
                if (string.IsNullOrEmpty(parentFolderPath))
                {
                    resultToReturn.ParentFolderPath = "/";
                }
                else
                {
                    resultToReturn.ParentFolderPath = parentFolderPath;
                }

                if (isFile)
                {
                    resultToReturn.Result = (int) PerceptionAssistResourceStringsEnum.RENAME_FILE;
                    resultToReturn.IsFolder = false;
                    resultToReturn.Extension = System.IO.Path.GetExtension(newFileName);
                    if (isWithWorkItemId)
                    {
                        resultToReturn.Id = strArrayName[0];
                    }
                    else
                    {
                        resultToReturn.Id = newFileName;
                    }
                    resultToReturn.WithWorkItemId = isWithWorkItemId;

                    //get changeset details here.
                    Integration.Mongo.SourceControl.FileChangeset changeset = mSourceController.GetChangeset(((File)
                        operationResult.Tag).CurrentChangesetId);
                    // The changeset id comes from the File the controller placed in the rename
                    // result's Tag. A missing changeset leaves the changed-by and date fields
                    // unset.
                    if (changeset != null)
                    {
                        // A missing user leaves ChangedBy and ChangedByName unset, while the date
                        // is still filled.
                        Integration.Mongo.SourceControl.User user = this.mSourceController.GetUser(changeset.ChangedBy);
                        if (user != null)
                        {
                            resultToReturn.ChangedBy = user.AccountName;
                            resultToReturn.ChangedByName = user.DisplayName;
                        }

                        // changeset.Date is converted to local time before it goes into the
                        // result.
                        resultToReturn.ChangedDate = CommonUtility.ConvertDateTimeToLocal(changeset.Date, true);
                    }
                }
                else
                {
                    // Folder results use the new relative path as Id and carry no changeset
                    // details.
                    resultToReturn.Result = (int) PerceptionAssistResourceStringsEnum.RENAME_FOLDER;
                    resultToReturn.IsFolder = true;
                    resultToReturn.Id = newFileName;
                }

                operationResult = new OperationResult(OperationStatusTypes.Success, resultToReturn);

                // Edit and rename item in TFVC
                if (operationResult.OperationStatus == OperationStatusTypes.Success && mRapidScData != null && mIsSyncToTFSAllowed())
                {
                    // The remote paths are built as in RenameFile: both start from this folder's
                    // converted path, with one leading '/' stripped from each name before the
                    // join.
                    Task.Factory.StartNew(() =>
                    {
                        IRapidSourceControl rapidClient = RapidSourceControlFactory.GetInstance(string.IsNullOrEmpty(this.mRapidScData.GITRepoName) ? RapidSourceControlTypes.Tfvc : RapidSourceControlTypes.Git);

                        // Generate server path in TFVC source conytrol
                        mRapidScData.ServerPath = GetTfsVcCompatibleServerPath(mServerPath);
                        if (oldFileName.StartsWith("/"))
                        {
                            oldFileName = oldFileName.Remove(0, 1);
                        }
                        if (mRapidScData.ServerPath.EndsWith("/"))
                        {
                            mRapidScData.ServerPath = mRapidScData.ServerPath + oldFileName;
                        }
                        else
                        {
                            mRapidScData.ServerPath = mRapidScData.ServerPath + "/" + oldFileName;
                        }

                        // Generate new server path in TFVC source conytrol
                        mRapidScData.NewServerPath = GetTfsVcCompatibleServerPath(mServerPath);
                        if (newFileName.StartsWith("/"))
                        {
                            newFileName = newFileName.Remove(0, 1);
                        }
                        if (mRapidScData.NewServerPath.EndsWith("/"))
                        {
                            mRapidScData.NewServerPath = mRapidScData.NewServerPath + newFileName;
                        }
                        else
                        {
                            mRapidScData.NewServerPath = mRapidScData.NewServerPath + "/" + newFileName;
                        }

                        OperationResult result = null;
                        if (isFile)
                        {
                            result = rapidClient.RenameFile(mRapidScData);
                            DebugLogger.LogDebug(String.Format("Rapid SC.RenameFile Result: {0}", result.OperationStatus));
                        }
                        else
                        {
                            result = rapidClient.RenameFolder(mRapidScData);
                            DebugLogger.LogDebug(String.Format("Rapid SC.RenameFolder Result: {0}", result.OperationStatus));
                        }
                    }, CancellationToken.None, TaskCreationOptions.None, mSourceControlTasksScheduler);
                }
            }

            return operationResult;
        }

        public OperationResult DeleteSourceControlItem(string serverPath, bool isFile)
        {
            // Unlike Delete, this method makes no lock check before deleting.
            OperationResult operationResult = null;
            if (isFile)
            {
                File deletingFile = mSourceController.GetFileByServerPath(serverPath, false);

                if (deletingFile == null)
                {
                    int resKey = (int) PerceptionAssistResourceStringsEnum.DELETE_CURRENT_SELECTED_ITEM_OPERATION_FAILED_WHILE_FILE_OR_ITEM_ALREADY_CHECKED_OUT_BY_OTHER_USER;
                    // A missing item gets Success status here, and its message is set again below.
                    operationResult = new OperationResult(OperationStatusTypes.Success, resKey.ToString());
                }
                else
                {
                    operationResult = mSourceController.DeleteFile(deletingFile);
                }
            }
            else
            {
                Folder deletingFolder = mSourceController.GetFolderByServerPath(serverPath, false);

                if (deletingFolder == null)
                {
                    int resKey = (int) PerceptionAssistResourceStringsEnum.DELETE_CURRENT_SELECTED_ITEM_OPERATION_FAILED_WHILE_FILE_OR_ITEM_ALREADY_CHECKED_OUT_BY_OTHER_USER;
                    operationResult = new OperationResult(OperationStatusTypes.Success, resKey.ToString());
                }
                else
                {
                    operationResult = mSourceController.DeleteFolder(deletingFolder);
                }
            }

            // Success results get the file or folder deletion key as their message. Any other
            // result gets the checked-out key in place of the controller's message.
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                if (isFile)
                {
                    operationResult.Message = ((int)PerceptionAssistResourceStringsEnum.DELETE_FILE).ToString();
                }
                else
                {
                    operationResult.Message = ((int)PerceptionAssistResourceStringsEnum.DELETE_FOLDER).ToString();
                }
            }
            else
            {
                operationResult.Message = ((int) PerceptionAssistResourceStringsEnum.DELETE_CURRENT_SELECTED_ITEM_OPERATION_FAILED_WHILE_FILE_OR_ITEM_ALREADY_CHECKED_OUT_BY_OTHER_USER).ToString();
            }
            
            // Delete files on TFS if any to create a folder
            if (operationResult.OperationStatus == OperationStatusTypes.Success && mRapidScData != null && mIsSyncToTFSAllowed())
            {
                // serverPath is a full path and is converted directly; isFile picks the client's
                // file or folder delete.
                Task.Factory.StartNew(() =>
                {
                    // Get TFVC object
                    IRapidSourceControl rapidClient = RapidSourceControlFactory.GetInstance(string.IsNullOrEmpty(this.mRapidScData.GITRepoName) ? RapidSourceControlTypes.Tfvc : RapidSourceControlTypes.Git);

                    // Generate server path in TFVC source conytrol
                    mRapidScData.ServerPath = GetTfsVcCompatibleServerPath(serverPath);

                    OperationResult result = null;
                    if (isFile)
                    {
                        result = rapidClient.DeleteFile(mRapidScData);
                        DebugLogger.LogDebug(String.Format("Rapid SC.DeleteFile Result: {0}", result.OperationStatus));
                    }
                    else
                    {
                        result = rapidClient.DeleteFolder(mRapidScData);
                        DebugLogger.LogDebug(String.Format("Rapid SC.DeleteFolder Result: {0}", result.OperationStatus));
                    }
                }, CancellationToken.None, TaskCreationOptions.None, mSourceControlTasksScheduler);
            }

            return operationResult;
        }

        #endregion

        #region Internal Implementaion

        private void RefreshItemsCore()
        {
            // A new list is built and swapped in at the end, so readers of Items see either the
            // old or the new collection, never a half-built one. Folders come before files.
            List<ISourceControlItem> items = new List<ISourceControlItem>();

            // Passing false for isDeleted leaves deleted items out of the cached list.
            Folder[] childFolders = mSourceController.GetSubFolders(this.mFolder, false, false);
            File[] childFiles = mSourceController.GetChildFiles(this.mFolder, false, false);

            childFolders.ToList().ForEach(folder =>
            {
                items.Add(new MongoSourceControlFolder(mSourceController, folder, mFileCommonLockingManager, mUserId, mAppFolderName, mRapidScData, mSourceControlTasksScheduler, mIsSyncToTFSAllowed));
            });

            childFiles.ToList().ForEach(file =>
            {
                items.Add(new MongoSourceControlFile(mSourceController, file, mFileCommonLockingManager, mUserId, mAppFolderName, mRapidScData, mSourceControlTasksScheduler, mIsSyncToTFSAllowed));
            });

            mSubItems = items;
            mSubItemsReadOnlyCollection = new SourceControlItemCollection(mSubItems);
        }

        private async Task ProcessVirtualFiles(File[] files, IDictionary<string, IVirtualItem> virtualItems,
            string type, bool getFileStatus, bool withWorkItem)
        {
            string extensions2 = string.Empty;

            // A comma list such as "a,b" becomes the extension of each type joined by '|', with no
            // separator after the last one.
            if (type.Contains(','))
            {
                string[] types = type.Split(',');

                for (int index = 0; index < types.Length; index++)
                {
                    if (index == types.Length - 1)
                    {
                        extensions2 += CommonUtility.GetFileExtension(types[index]);
                    }
                    else
                    {
                        extensions2 += CommonUtility.GetFileExtension(types[index]) + "|";
                    }
                }
            }
            else
            {
                extensions2 = CommonUtility.GetFileExtension(type);
            }

            // The alternation is wrapped in a group but is neither anchored nor escaped, so a name
            // matches when any extension text appears anywhere in it.
            string extensionPattern2 = string.Format("({0})", extensions2);
            Regex tempRegex = new Regex(extensionPattern2);

            // The length of the parent prefix is used to cut full file paths down to paths
            // relative to this folder.
            var parentFolderServerPath = mServerPath;
            List<Task<VirtualFile>> tasks = new List<Task<VirtualFile>>();
            Task<VirtualFile> task = null;
            foreach (File file in files)
            {
                // Each file gets its own task. The tasks only read shared data; the dictionary is
                // changed only in the loop below, after each task has finished.
                task = new Task<VirtualFile>(() =>
                {
                    var fileName = file.Name;
                    var fileServerPath =  Integration.Mongo.Utility.MongoUtility.GetServerFilePath(file);

                    // Files whose name fails the extension pattern yield null and are skipped
                    // later.
                    if (tempRegex.IsMatch(fileName) == false)
                        return null;

                    string lockOwner = "";
                    ItemStatuses status = ItemStatuses.None;
                    // When no status is requested, files keep the None status and an empty
                    // lock owner, which avoids a lock lookup for each file.
                    if (getFileStatus)
                    {
                        lockOwner = mFileCommonLockingManager.GetLockOwner(fileServerPath);
                        status = GetItemStatus(lockOwner);
                    }

                    // For example, "$/ns/Project/Development/Specs/a.docx" under
                    // "$/ns/Project/Development" becomes "/Specs/a.docx".
                    return new VirtualFile(fileServerPath.Substring(parentFolderServerPath.Length), status, lockOwner, withWorkItem);
                });
                task.Start();
                tasks.Add(task);
            }

            // Results are awaited in the order of the files array, so insertions follow the input
            // order no matter which task finishes first.
            foreach (var t in tasks)
            {
                VirtualFolder parentFolder = null;
                VirtualFile virtualFile = await t;
                if (virtualFile != null && virtualFile.ServerPath != null)
                {
                    var virtualFileServerPath = virtualFile.ServerPath;
                    foreach (string key in virtualItems.Keys)
                    {
                        // The parent of "/Specs/a.docx" is "/Specs", and a top-level "/a.docx"
                        // yields "", which becomes "/". Keys are compared ordinally, so the case
                        // must match exactly.
                        string parentServerPath =
                            virtualFileServerPath.Substring(0, virtualFileServerPath.LastIndexOf("/", StringComparison.Ordinal));
                        if (string.IsNullOrEmpty(parentServerPath))
                        {
                            parentServerPath = "/";
                        }
                        if (string.CompareOrdinal(parentServerPath, key) == 0)
                        {
                            // The as-cast gives null when the matching key belongs to a file, and
                            // the file is then treated as having no parent.
                            parentFolder = virtualItems[key] as VirtualFolder;
                            break;
                        }
                    }
                    // A file without a VirtualFolder parent goes in at the top under its own path,
                    // and a repeated path is dropped.
                    if (parentFolder == null)
                    {
                        if (!virtualItems.ContainsKey(virtualFileServerPath))
                            virtualItems.Add(virtualFileServerPath, virtualFile);
                    }
                    else
                    {
                        parentFolder.AddVirtualFile(virtualFile);
                    }
                }
                // The parent is reset so the next file starts its search without a parent left
                // over from this one.
                parentFolder = null;
            }
        }

        /// <summary>
        /// Get item status from lock owner
        /// </summary>
        /// <param name="lockOwner">Lock owner</param>
        /// <returns>Item status</returns>
        private ItemStatuses GetItemStatus(string lockOwner)
        {
            // An empty or null owner means CheckedIn, an owner equal to mUserId by ordinal
            // comparison means CheckedOut, and any other owner means CheckedOutToOther.
            ItemStatuses status;
            if (string.IsNullOrEmpty(lockOwner))
            {
                status = ItemStatuses.CheckedIn;
            }
            else if (lockOwner == mUserId)
            {
                status = ItemStatuses.CheckedOut;
            }
            else
            {
                status = ItemStatuses.CheckedOutToOther;
            }
            return status;
        }

        /// <summary>
        /// Process virtual folder list and generated hierarchy
        /// </summary>
        /// <param name="folders">Source control file</param>
        /// <param name="virtualItems">Virtual item list</param>
        private void ProcessVirtualFolder(Folder[] folders, IDictionary<string, IVirtualItem> virtualItems)
        {
            string parentFolderServerPath = mServerPath;
            foreach (Folder folder in folders)
            {
                ItemStatuses status = ItemStatuses.None;
                // The folder's full path is cut to a path relative to this folder, e.g.
                // "/Specs/Draft". Folders always get None status and an empty owner.
                string folderServerPath = mSourceController.GetServerFolderPath(folder).Substring(parentFolderServerPath.Length);

                VirtualFolder virtualFolder = new VirtualFolder(folderServerPath, status, "");

                // A path already present is skipped, so among duplicates the first entry is kept.
                if (!virtualItems.ContainsKey(folderServerPath))
                {
                    VirtualFolder parentFolder = null;
                    // "/Specs/Draft" gives the parent "/Specs". A top-level "/Specs" gives "",
                    // which is replaced by "/", the text up to and including the slash.
                    string parentServerPath = folderServerPath.Substring(0, folderServerPath.LastIndexOf("/", StringComparison.CurrentCulture));
                    if (string.IsNullOrEmpty(parentServerPath))
                    {
                        parentServerPath = folderServerPath.Substring(0, folderServerPath.LastIndexOf("/", StringComparison.CurrentCulture) + 1);
                    }

                    // Nesting works only when the parent folder came earlier in the array.
                    // Otherwise the child is stored as a top-level entry with no link.
                    if (virtualItems.ContainsKey(parentServerPath))
                    {
                        parentFolder = virtualItems[parentServerPath] as VirtualFolder;
                    }

                    if (parentFolder == null)
                    {
                        virtualItems.Add(folderServerPath, virtualFolder);
                    }
                    else
                    {
                        // A nested folder is both linked under its parent and kept in the
                        // dictionary, so deeper folders and files can still find it by key.
                        parentFolder.AddVirtualFile(virtualFolder);
                        virtualItems.Add(folderServerPath, virtualFolder);
                    }
                }
            }
        }

        /// <summary>
        /// Generate TFVC server path from source control server path by inserting the application folder name
        /// </summary>
        /// <returns></returns>
        private string GetTfsVcCompatibleServerPath(string serverPath)
        {
            // Only the sync tasks call this, and they run only when mRapidScData is non-null,
            // which the Git check below relies on.
            string tfsServerPath = string.Empty;
            // The search starts at index 2 to skip the leading "$/", and the application folder is
            // inserted before the next '/'. With mAppFolderName "Publish",
            // "$/ns/Project/Development/Specs" becomes "$/ns/Publish/Project/Development/Specs".
            int idx = serverPath.IndexOf("/", 2, StringComparison.CurrentCulture);
            tfsServerPath = serverPath.Insert(idx, string.Format("/{0}", this.mAppFolderName));

            // Check if git repository is defined in scheduler settings, then remove repository name from server path
            // since, it is not defined in TFVC.
            // For e.g. If git repo name is 'DevelopmentGIT' branch is 'Development' then remove 'DevelopmentGIT' from tfs server path
            if (!string.IsNullOrEmpty(mRapidScData.GITRepoName))
            {
                // For Git, everything up to and including the first '/' after index 1 is then
                // dropped, turning "$/ns/Publish/Project/Development/Specs" into
                // "Publish/Project/Development/Specs". Without such a '/', the path is kept.
                idx = tfsServerPath.IndexOf("/", 2, StringComparison.CurrentCulture);
                if (idx != -1)
                {
                    tfsServerPath = tfsServerPath.Substring(idx + 1);
                }
            }
            return tfsServerPath;
        }

        #endregion
    }
}
