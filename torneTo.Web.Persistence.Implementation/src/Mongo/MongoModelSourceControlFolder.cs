namespace torneTo.Web.Persistence.Implementation.Mongo
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using torneTo.Web.Persistence.Implementation.TFS;
    using torneTo.Web.Common;
    using torneTo.Web.Common.Entities.JobManagement;
    using torneTo.Web.Common.Interfaces.Mongo;
    using Integration.TFS.Utility;
    using Utility = torneTo.Web.Common.CommonUtility;

    /// <summary>
    /// Represents a collection of items that share a folder under source control.
    /// </summary>
    internal class MongoModelSourceControlFolder : ISourceControlFolder
    {
        /// <summary>
        /// DataSource connection object.
        /// </summary>
        private IMongoModelSourceController mSourceController;

        /// <summary>
        /// Object of IMongoModelSCFolder.
        /// </summary>
        private IMongoModelSCFolder mFolder;

        /// <summary>
        /// Manager of lock and unlock.
        /// </summary>
        private TfsFileCommonLockingManager mFileCommonLockingManager;

        /// <summary>
        /// Collection of items.
        /// </summary>
        private List<ISourceControlItem> mSubItems;

        /// <summary>
        /// Collection of items.
        /// </summary>
        private ISourceControlItemCollection mSubItemsReadOnlyCollection;

        private RapidScData mRapidScData;

        private LimitedConcurrencyLevelTaskScheduler mSourceControlTasksScheduler;

        private IsSyncToTFSAllowed mIsSyncToTFSAllowed;

        /// <summary>
        /// Object of user id.
        /// </summary>
        private string mUserId = string.Empty;

        /// <summary>
        /// Server folder name.
        /// </summary>
        private string mServerPath = string.Empty;

        /// <summary>
        /// Folder name.
        /// </summary>
        private string mAppFolderName = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="MongoModelSourceControlFolder"/> class.
        /// </summary>
        /// <param name="sourceController">The Source Controller implementation.</param>
        /// <param name="folder">The TFS fodler.</param>
        /// <param name="lockingManager">The Files locking manager.</param>
        /// <param name="userId">The user name, using retrieve folder item.</param>
        /// <param name="appFolderName">The database name.</param>
        public MongoModelSourceControlFolder(IMongoModelSourceController sourceController, IMongoModelSCFolder folder, TfsFileCommonLockingManager lockingManager, string userId, string appFolderName)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder));

            this.mSourceController = sourceController;
            this.mFolder = folder;
            this.mFileCommonLockingManager = lockingManager;
            this.mUserId = userId;
            this.mAppFolderName = appFolderName;
            // The server path is copied once here. Methods that use mServerPath keep this value,
            // while Path and Name read the current record, which Refresh replaces.
            this.mServerPath = folder.ServerPath;
            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder));
        }

        /// <summary>
        /// Gets the name of the folder.
        /// </summary>
        public string Name
        {
            get
            {
                return this.mFolder.Name;
            }
        }

        /// <summary>
        /// Gets the Server Path of the Source Control Content Folder.
        /// </summary>
        public string Path
        {
            get
            {
                return this.mFolder.ServerPath;
            }
        }

        /// <summary>
        /// Gets a value indicating whether IsFile for the Source Control Content.
        /// </summary>
        public bool IsFile
        {
            get
            {
                // This type always stands for a folder. Files are represented by
                // MongoModelSourceControlFile.
                return false;
            }
        }

        /// <summary>
        /// Gets the Description for folder.
        /// </summary>
        public string Description
        {
            get
            {
                return this.mFolder.Description;
            }
        }

        /// <summary>
        /// Gets the Tag for folder.
        /// </summary>
        public string Tags
        {
            get
            {
                return this.mFolder.Tags;
            }
        }

        /// <summary>
        /// Add file in selected folder.
        /// </summary>
        /// <param name="stream">The stream object.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="template">The Template to follow.</param>
        /// <param name="description">The file description.</param>
        /// <param name="tags">The file tags.</param>
        /// <param name="smartDocsTemplate">SmartDocs Template.</param>
        /// <returns>OperatioResult object.</returns>
        public OperationResult AddFile(Stream stream, string fileName, string template, string description = "", string tags = "", SmartDocsTemplate smartDocsTemplate = null)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(AddFile));
            // The result starts as ERROR, so the two validation branches below only need to set a
            // message.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            // Empty streams are rejected before the controller is called, so a zero-length file is
            // never stored. Stream.Length throws on streams that cannot seek.
            if (stream == null || stream.Length <= 0)
            {
                operationResult.Message = "File stream is empty to add.";
            }
            else if (string.IsNullOrEmpty(fileName))
            {
                operationResult.Message = "File name is empty to add.";
            }
            else
            {
                // fileName is joined to this folder's path with "/", so it is a name or relative
                // path with no leading separator.
                operationResult = this.mSourceController.AddFile(stream, this.mServerPath + "/" + fileName, template, description, tags, smartDocsTemplate);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // On success, the controller's Tag holds the stored record. It is wrapped so
                    // that callers receive an ISourceControlItem rather than the raw record.
                    operationResult = new OperationResult(OperationStatusTypes.Success, new MongoModelSourceControlFile(this.mSourceController, operationResult.Tag as IMongoModelSCFile, this.mFileCommonLockingManager, this.mUserId, this.mAppFolderName, this.mRapidScData, this.mSourceControlTasksScheduler, this.mIsSyncToTFSAllowed));
                }
            }

            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(AddFile));
            return operationResult;
        }

        /// <summary>
        /// Add file in selected folder.
        /// </summary>
        /// <param name="contentId">The ObjectId of SourceControlContent.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="template">The Template to follow.</param>
        /// <param name="description">The file description.</param>
        /// <param name="tags">The file tags.</param>
        /// <returns>OperatioResult object.</returns>
        public OperationResult AddFile(Guid contentId, string fileName, string template, string description = "", string tags = "")
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(AddFile));
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (string.IsNullOrEmpty(fileName))
            {
                operationResult.Message = "File name is empty to add.";
            }
            else
            {
                // The content is referenced by its id instead of being uploaded again from a
                // stream.
                operationResult = this.mSourceController.AddScFile(contentId, this.mServerPath + "/" + fileName, template, description, tags);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Success, new MongoModelSourceControlFile(this.mSourceController, operationResult.Tag as IMongoModelSCFile, this.mFileCommonLockingManager, this.mUserId, this.mAppFolderName, this.mRapidScData, this.mSourceControlTasksScheduler, this.mIsSyncToTFSAllowed));
                }
            }

            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(AddFile));
            return operationResult;
        }

        /// <summary>
        /// Add file in selected folder.
        /// </summary>
        /// <param name="stream">The stream object.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="shouldRefresh">The refresh option.</param>
        /// <param name="template">The Template to follow.</param>
        /// <param name="description">The file description.</param>
        /// <param name="tags">The file tags.</param>
        /// <param name="smartDocsTemplate">SmartDocs Template.</param>
        /// <returns>OperatioResult object.</returns>
        public OperationResult AddFile(Stream stream, string fileName, bool shouldRefresh, string template, string description = "", string tags = "", SmartDocsTemplate smartDocsTemplate = null)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(AddFile));
            // This overload forwards to the stream overload with the given description and tags.
            OperationResult operationResult = this.AddFile(stream, fileName, template, description, tags, smartDocsTemplate);
            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(AddFile));
            return operationResult;
        }

        /// <summary>
        /// Copies source control folder item in the selected folder.
        /// </summary>
        /// <param name="oldRelServerPath">The source Folder Path.</param>
        /// <param name="newRelServerPath">The new Folder Name.</param>
        /// <param name="isFolder">IS folder.</param>
        /// <param name="targetParentPath">The target parent Folder Path.</param>
        /// <param name="withWorkItemId">IS with Work item Id.</param>
        /// <returns>The operation result.</returns>
        public OperationResult CopySourceControlItem(string oldRelServerPath, string newRelServerPath, bool isFolder, string targetParentPath, bool withWorkItemId)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder.CopySourceControlItem));
            OperationResult operationResult = null;
            try
            {
                // The relative paths are appended directly to this folder's path, so they must
                // start with a separator. For example, "\Reqs\a.docx" becomes
                // "$/App/Docs/Reqs/a.docx".
                string sourcePath = this.mServerPath + oldRelServerPath.Replace("\\", "/");
                string targetFolderPath = this.mServerPath + targetParentPath.Replace("\\", "/");

                if (isFolder)
                {
                    // Folder copies return the controller's result as it is, without wrapping it
                    // in an item object.
                    operationResult = this.mSourceController.CopyFolder(sourcePath, targetFolderPath);
                }
                else
                {
                    // The copy's name is the last segment of the new relative path. If there is no
                    // "/", the whole string is used, because -1 + 1 is 0.
                    int refPos = newRelServerPath.LastIndexOf('/');
                    string name = newRelServerPath.Substring(refPos + 1);

                    operationResult = this.mSourceController.CopyFile(sourcePath, targetFolderPath, name);
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        IMongoModelSCFile scFile = (IMongoModelSCFile)operationResult.Tag;
                        operationResult = new OperationResult(OperationStatusTypes.Success, new MongoModelSourceControlFile(this.mSourceController, scFile, this.mFileCommonLockingManager, this.mUserId, this.mAppFolderName, this.mRapidScData, this.mSourceControlTasksScheduler, this.mIsSyncToTFSAllowed));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including those from null paths, become ERROR results that carry the
                // exception, so callers always get a result object.
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder.CopySourceControlItem));
            return operationResult;
        }

        /// <summary>
        /// Creates a new folder in the TFS for the user constrained by the Application Space.
        /// </summary>
        /// <param name="folderName">The Name of the folder including relative path to create in this folder.</param>
        /// <returns>Return the Operation Result.</returns>
        public OperationResult CreateFolder(string folderName)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(CreateFolder));
            // folderName is resolved by the controller relative to the loaded folder record, not
            // to a server path string.
            OperationResult operationResult = this.mSourceController.CreateFolder(folderName, this.mFolder);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                IMongoModelSCFolder scFolder = (IMongoModelSCFolder)operationResult.Tag;
                operationResult = new OperationResult(OperationStatusTypes.Success, new MongoModelSourceControlFolder(this.mSourceController, scFolder, this.mFileCommonLockingManager, this.mUserId, this.mAppFolderName));
            }

            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(CreateFolder));
            return operationResult;
        }

        /// <summary>
        /// Creates the folder by server path.
        /// </summary>
        /// <param name="folderServerPath">The folder server path.</param>
        /// <param name="localPath">The folder local path.</param>
        /// <param name="waitForTFVCFodlerCreation">control flag for CreateFolderByServerPath.</param>
        /// <returns>Return the Operation Result.</returns>
        public OperationResult CreateFolderByServerPath(string folderServerPath, string localPath, bool waitForTFVCFodlerCreation = false)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(CreateFolderByServerPath));
            OperationResult operationResult = null;
            // Backslashes are turned into "/" only to find the split position. This does not
            // change the string length, so the index also fits the original string. For example,
            // "$/App/Docs/New" gives the name "New" and the parent "$/App/Docs". A path with no
            // separator gives -1, and Remove(-1) throws.
            int indexOfFolder = folderServerPath.Replace(@"\", "/").LastIndexOf("/", StringComparison.CurrentCulture);
            string folderName = folderServerPath.Substring(indexOfFolder + 1);
            string parentPath = folderServerPath.Remove(indexOfFolder);
            IMongoModelSCFolder tempFolder = null;
            if (folderName.StartsWith("/") || folderName.StartsWith(@"\"))
            {
                folderName = folderName.Remove(0, 1);
            }

            // When the parent is this folder, compared case-insensitively, the loaded record is
            // reused instead of being fetched again by path.
            if (string.Compare(parentPath, this.mServerPath, StringComparison.OrdinalIgnoreCase) == 0)
            {
                tempFolder = this.mFolder;
            }
            else
            {
                tempFolder = this.mSourceController.GetFolderByServerPath(parentPath);
            }

            operationResult = this.mSourceController.CreateFolder(folderName, tempFolder);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                IMongoModelSCFolder scFolder = (IMongoModelSCFolder)operationResult.Tag;
                operationResult = new OperationResult(OperationStatusTypes.Success, new MongoModelSourceControlFolder(this.mSourceController, scFolder, this.mFileCommonLockingManager, this.mUserId, this.mAppFolderName));
            }

            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(CreateFolderByServerPath));
            return operationResult;
        }

        /// <summary>
        /// Delete a Source Control Item (File or Directory) from the Source Control Repository.
        /// </summary>
        /// <param name="serverPath">The Version Control Server Path for the Source Control Item.</param>
        /// <param name="isFile">The item file or Folder.</param>
        /// <returns>Return the Operation Result.</returns>
        public OperationResult Delete(string serverPath, bool isFile)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(Delete));
            OperationResult operationResult = null;
            if (isFile)
            {
                // A locked file is not deleted, yet the status is still Successful. The web client
                // tells the outcomes apart only by the job result code carried as a string:
                // XFILEDELETEERR here and XFILEDELETESUCCESS below.
                if (this.mFileCommonLockingManager.IsFileLocked(serverPath, false))
                {
                    int result = (int)JobResultStatusTypes.XFILEDELETEERR;
                    operationResult = new OperationResult(OperationStatusTypes.Success, result.ToString());
                }
                else
                {
                    // A failed delete keeps the controller's own result unchanged, so its status
                    // is not Successful and it carries no job code.
                    operationResult = this.mSourceController.DeleteFile(serverPath);
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        int result = (int)JobResultStatusTypes.XFILEDELETESUCCESS;
                        operationResult = new OperationResult(OperationStatusTypes.Success, result.ToString());
                    }
                }
            }
            else
            {
                // Folders are deleted without any lock check. Only files go through the locking
                // manager.
                operationResult = this.mSourceController.DeleteFolder(serverPath);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    int result = (int)JobResultStatusTypes.XFOLDERDELETESUCCESS;
                    operationResult = new OperationResult(OperationStatusTypes.Success, result.ToString());
                }
            }

            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(Delete));
            return operationResult;
        }

        /// <summary>
        /// Delete a Source Control Item (File or Directory) from the Source Control Repository.
        /// </summary>
        /// <param name="serverPath">The Version Control Server Path for the Source Control Item.</param>
        /// <param name="isFile">File or Folder.</param>
        /// <returns>Return the Operation Result.</returns>
        public OperationResult DeleteSourceControlItem(string serverPath, bool isFile)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(DeleteSourceControlItem));
            // This method is a plain alias of Delete.
            OperationResult operationResult = this.Delete(serverPath, isFile);
            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(DeleteSourceControlItem));
            return operationResult;
        }

        /// <summary>
        /// Find the Item in the source control for the user constrained by any Application Space.
        /// </summary>
        /// <param name="name">Name of the item.</param>
        /// <returns>Returns Source Control Items.</returns>
        public ISourceControlItem[] Find(string name)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder.Find));
            List<ISourceControlItem> scList = new List<ISourceControlItem>();
            // An empty name is logged and produces an empty array, not an exception.
            if (string.IsNullOrEmpty(name))
            {
                DebugLogger.LogError("Item name is empty");
            }
            else
            {
                // Whether the name has an extension decides the lookup. Any name containing a dot
                // in its last segment is looked up as a file, and all others as folders.
                if (System.IO.Path.HasExtension(this.Path + "/" + name))
                {
                    IMongoModelSCFile scFile = this.mSourceController.GetFileByServerPath(this.Path + "/" + name);
                    scList.Add(new MongoModelSourceControlFile(this.mSourceController, scFile, this.mFileCommonLockingManager, this.mUserId, this.mAppFolderName, this.mRapidScData, this.mSourceControlTasksScheduler, this.mIsSyncToTFSAllowed));
                }
                else
                {
                    IMongoModelSCFolder scFolder = this.mSourceController.GetFolderByServerPath(this.Path + "/" + name);
                    scList.Add(new MongoModelSourceControlFolder(this.mSourceController, scFolder, this.mFileCommonLockingManager, this.mUserId, this.mAppFolderName));
                }
            }

            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder.Find));
            return scList.ToArray();
        }

        /// <summary>
        /// Gets a specific item from the Source Control Repository.
        /// </summary>
        /// <param name="serverPath">The Version Control Server Path for the Source Control Item.</param>
        /// <returns>Return the Source Control Item.</returns>
        public ISourceControlItem Get(string serverPath)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(Get));
            ISourceControlItem scItem = null;
            // An empty path is logged and produces null.
            if (string.IsNullOrEmpty(serverPath))
            {
                DebugLogger.LogError("serverPath is empty");
            }
            else
            {
                // This cuts off as many leading characters as this folder's path has, so
                // serverPath is expected to start with this.Path. For example, with Path
                // "$/App/Docs", "$/App/Docs/Spec.docx" becomes "/Spec.docx". An input shorter than
                // Path makes Substring throw ArgumentOutOfRangeException.
                serverPath = serverPath.Substring(this.Path.Length);
                if (serverPath.StartsWith("/"))
                {
                    serverPath = serverPath.Substring(1);
                }

                // The full path is rebuilt from this folder's path with a single "/" separator. An
                // empty remainder maps back to this folder's own path. For example, "Spec.docx"
                // gives "$/App/Docs/Spec.docx".
                serverPath = this.Path + (string.IsNullOrEmpty(serverPath) ? string.Empty : "/" + serverPath);
                IMongoModelSCFile scFile = this.mSourceController.GetFileByServerPath(serverPath);
                // The file lookup runs before the folder lookup, so a path that resolves to a file
                // is always returned as a file item.
                if (scFile != null)
                {
                    scItem = new MongoModelSourceControlFile(this.mSourceController, scFile, this.mFileCommonLockingManager, this.mUserId, this.mAppFolderName, this.mRapidScData, this.mSourceControlTasksScheduler, this.mIsSyncToTFSAllowed);
                }
                else if (string.Compare(serverPath, this.Path, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // A request for this folder's own path returns this instance, with no further
                    // lookup.
                    scItem = this;
                }
                else
                {
                    IMongoModelSCFolder scFolder = this.mSourceController.GetFolderByServerPath(serverPath);
                    scItem = new MongoModelSourceControlFolder(this.mSourceController, scFolder, this.mFileCommonLockingManager, this.mUserId, this.mAppFolderName);
                }
            }

            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(Get));
            return scItem;
        }

        /// <summary>
        /// Gets a specific item from the Source Control Repository.
        /// </summary>
        /// <param name="serverPath">The Version Control Server Path for the Source Control Item.</param>
        /// <returns>Return the Source Control Item.</returns>
        public ISourceControlItem GetByServerPath(string serverPath)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(GetByServerPath));
            // This method is a plain alias of Get. Its result is null when the path is empty.
            ISourceControlItem scItem = this.Get(serverPath);
            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(GetByServerPath));
            return scItem;
        }

        /// <summary>
        /// Gets the Source Control Item Status (Checked Out or Not!).
        /// </summary>
        /// <param name="fileServerPath">The Version Control Server Path for the Source Control Item.</param>
        /// <returns>Return the Source Control Item Status.</returns>
        public ISourceControlItemStatus GetFileStatus(string fileServerPath)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(GetFileStatus));
            // A new default status object is returned for any path. The given path is not looked
            // up.
            MongoModelSourceControlItemStatus mongoModelSourceControlItemStatus = new MongoModelSourceControlItemStatus();

            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(GetFileStatus));
            return mongoModelSourceControlItemStatus;
        }

        /// <summary>
        /// Get latest file.
        /// </summary>
        /// <returns>File get successfully.</returns>
        public OperationResult GetLatest()
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder.GetLatest));
            // Refresh swallows its own errors, so this method reports success even if the reload
            // failed.
            this.Refresh();
            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder.GetLatest));
            return OperationResult.SuccessWithNoMessage;
        }

        /// <summary>
        /// Get latest file.
        /// </summary>
        /// <param name="rebuildItems">The rebuild item.</param>
        /// <returns>File get successfully.</returns>
        public OperationResult GetLatest(bool rebuildItems)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder.GetLatest));
            // rebuildItems has no effect. The behaviour is the same as the parameterless overload.
            this.Refresh();
            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder.GetLatest));
            return OperationResult.SuccessWithNoMessage;
        }

        /// <summary>
        /// Checks whether server path exist.
        /// </summary>
        /// <param name="serverPath">The server path.</param>
        /// <param name="isFile">IS file.</param>
        /// <param name="isCaseSensitive">Is With Case Sensitive.</param>
        /// <returns>The operation result.</returns>
        public bool IsServerItem(string serverPath, bool isFile, bool isCaseSensitive = false)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(IsServerItem));
            bool isServerItem = false;

            // Paths starting with "$" are taken as full server paths and passed through as they
            // are. Other paths get a leading "/" and then this folder's path prefixed, unless they
            // already begin with it. For example, "Spec.docx" becomes "$/App/Docs/Spec.docx".
            if (serverPath.StartsWith("$") == false)
            {
                if (serverPath.StartsWith("/") == false)
                {
                    serverPath = string.Format("/{0}", serverPath);
                }

                if (serverPath.StartsWith(this.mServerPath) == false)
                {
                    serverPath = string.Format("{0}{1}", this.mServerPath, serverPath);
                }
            }

            // The caller's flag decides which collection is searched. The path itself is not
            // inspected to tell files from folders.
            if (isFile)
            {
                isServerItem = this.mSourceController.IsFileExist(serverPath, isCaseSensitive);
            }
            else
            {
                isServerItem = this.mSourceController.IsFolderExist(serverPath, isCaseSensitive);
            }

            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(IsServerItem));
            return isServerItem;
        }

        /// <summary>
        /// Move source control folder item in the selected folder.
        /// </summary>
        /// <param name="oldRelServerPath">The source Folder Path.</param>
        /// <param name="newRelServerPath">The new Folder Name.</param>
        /// <param name="isFile">IS folder.</param>
        /// <param name="withWorkItemId">IS with Work item Id.</param>
        /// <param name="isPerformMoveOperationBetweenModules">Is Moved between Modules.</param>
        /// <returns>The operation result.</returns>
        public OperationResult MoveSourceControlItemItem(string oldRelServerPath, string newRelServerPath, bool isFile, bool withWorkItemId, bool isPerformMoveOperationBetweenModules = false)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(MoveSourceControlItemItem));
            OperationResult operationResult = null;

            try
            {
                // Whether a "/" is inserted depends only on the old relative path, and the same
                // choice is reused for the destination. Callers must pass both relative paths in
                // the same form, either both with or both without a leading "/".
                string sourcePath = this.mServerPath + (oldRelServerPath.StartsWith("/") ? string.Empty : "/") + oldRelServerPath;
                string destinationPath = this.mServerPath + (oldRelServerPath.StartsWith("/") ? string.Empty : "/") + newRelServerPath;
                // Only the destination's parent folder is passed to the controller. The part after
                // the last "/" is dropped here. For example, "$/App/Docs/Reqs/a.docx" gives
                // "$/App/Docs/Reqs".
                int indexOfParent = destinationPath.LastIndexOf("/", StringComparison.CurrentCulture);
                string parentPath = destinationPath.Remove(indexOfParent);

                if (isFile)
                {
                    operationResult = this.mSourceController.MoveFile(sourcePath, parentPath);
                }
                else
                {
                    operationResult = this.mSourceController.MoveFolder(sourcePath, parentPath);
                }

                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // ParentFolderPath is the relative part before the last "/", and the root is
                    // reported as "/". For example, "/Reqs/a.docx" gives "/Reqs", and "/a.docx"
                    // gives "/". A path without any "/" makes Substring throw, and the catch below
                    // turns that into an ERROR result.
                    int refPos = newRelServerPath.LastIndexOf('/');
                    string name = newRelServerPath.Substring(0, refPos);
                    if (string.IsNullOrEmpty(name))
                    {
                        name = "/";
                    }

                    MoveJobResult result = new MoveJobResult();
                    result.OldName = Utility.GetScItemNameWithoutExt(oldRelServerPath, isFile, withWorkItemId);
                    result.Name = Utility.GetScItemNameWithoutExt(newRelServerPath, isFile, withWorkItemId);
                    result.OldRelServerPath = oldRelServerPath;
                    result.RelServerPath = newRelServerPath;
                    result.IsOperationSuccess = true;
                    result.ParentFolderPath = name;
                    result.Id = newRelServerPath;
                    if (isFile)
                    {
                        result.Result = (int)JobResultStatusTypes.XFILEMOVESUCCESS;
                        result.IsFolder = false;
                        result.Extension = System.IO.Path.GetExtension(newRelServerPath);
                        if (withWorkItemId)
                        {
                            int temp = newRelServerPath.LastIndexOf('/');
                            // This takes the text before the first underscore of the last path
                            // segment as the work item id. For example, "/Reqs/123_Login.docx"
                            // gives "123". A name with no underscore yields the whole file name.
                            string strWorkItemId = newRelServerPath.Substring(temp + 1).Split('_')[0];
                            result.Id = strWorkItemId;
                            result.WithWorkItemId = withWorkItemId;
                        }
                        else
                        {
                            result.Id = newRelServerPath;
                        }
                    }
                    else
                    {
                        result.Result = (int)JobResultStatusTypes.XFOLDERMOVESUCCESS;
                        result.IsFolder = true;
                    }

                    operationResult = new OperationResult(OperationStatusTypes.Success, result);
                }
                else
                {
                    // Any non-successful move from the controller is replaced by this fixed
                    // message, so the controller's own message does not reach the caller.
                    operationResult = new OperationResult(OperationStatusTypes.Failed, "CheckIn File to the TFS is Failed On Moving.");
                }
            }
            catch (Exception ex)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(MoveSourceControlItemItem));
            return operationResult;
        }

        /// <summary>
        /// Refresh the folder and its items with the lastest status of the Repository.
        /// </summary>
        /// <param name="refreshStatus">The Status to Refresh or Not.</param>
        public void Refresh(bool refreshStatus)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder.Refresh));
            // The flag has no effect. Every Refresh overload does the same single reload.
            this.Refresh();
            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder.Refresh));
        }

        /// <summary>
        /// Refresh the folder and its items with the lastest status of the Repository.
        /// </summary>
        public void Refresh()
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder.Refresh));
            try
            {
                // The record is reloaded by its stored server path. If the reload throws, the
                // error is logged and the previous record stays in use.
                this.mFolder = this.mSourceController.GetFolderByServerPath(this.mFolder.ServerPath);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder.Refresh));
        }

        /// <summary>
        /// Refresh the folder and its items with the lastest status of the Repository.
        /// </summary>
        /// <param name="refreshStatus">Set to true to refresh the status.</param>
        /// <param name="rebuildItems">Set to true to rebuild ascFile Items.</param>
        public void Refresh(bool refreshStatus, bool rebuildItems)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder.Refresh));
            // Both flags have no effect, and this overload performs the same reload as the
            // parameterless one.
            this.Refresh();
            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(MongoModelSourceControlFolder.Refresh));
        }

        /// <summary>
        /// Renames copied Folder name in selected folder.
        /// </summary>
        /// <param name="oldRelServerPath">The source folder Path.</param>
        /// <param name="newRelServerPath">The new Folder Name.</param>
        /// <param name="isFolder">IS folder.</param>
        /// <returns>The operation result.</returns>
        public OperationResult RenameCopiedScFolderItem(string oldRelServerPath, string newRelServerPath, bool isFolder)
        {
            // This operation always reports NotSupported and changes nothing.
            return new OperationResult(OperationStatusTypes.NotSupported, "Operation currently not implemented.");
        }

        /// <summary>
        /// Renames the file in selected folder.
        /// </summary>
        /// <param name="oldFileName">The source name.</param>
        /// <param name="newFileName">The new name.</param>
        /// <param name="isCaseSensitive">Control flag for case sensetive.</param>
        /// <returns>The operation result.</returns>
        public OperationResult RenameFile(string oldFileName, string newFileName, bool isCaseSensitive = false)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(RenameFile));
            // The folder path and oldFileName are concatenated without a separator, so oldFileName
            // must start with "/".
            OperationResult operationResult = this.mSourceController.RenameFile(this.Path + oldFileName, oldFileName, newFileName, isCaseSensitive);
            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(RenameFile));
            return operationResult;
        }

        /// <summary>
        /// update source control folder item in the selected folder.
        /// </summary>
        /// <param name="description">The item description.</param>
        /// <param name="tags">The item tags.</param>
        /// <param name="serverPath">The item Path.</param>
        /// <param name="isFile">IS file.</param>
        /// <param name="isWithWorkItemId">IS with Work item Id.</param>
        /// <param name="relServerPath">The item relative server path.</param>
        /// <returns>The operation result.</returns>
        public OperationResult UpdateSourceControlItemItem(string description, string tags, string serverPath, bool isFile, bool isWithWorkItemId, string relServerPath)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(UpdateSourceControlItemItem));
            OperationResult operationResult = null;

            if (isFile)
            {
                operationResult = this.mSourceController.UpdateFileInfo(serverPath, description, tags);
            }
            else
            {
                operationResult = this.mSourceController.UpdateFolderInfo(serverPath, description, tags);
            }

            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                // The display name is taken from the full server path, while the parent folder
                // comes from the relative path. The two paths must point to the same item.
                string itemName = System.IO.Path.GetFileName(serverPath);
                // relServerPath must contain a "/". Otherwise Substring(0, -1) throws, and this
                // method has no catch around it. For example, "/Reqs/a.docx" gives the parent
                // "/Reqs", and "/a.docx" gives an empty string, which is reported as "/".
                int refPos = relServerPath.LastIndexOf('/');
                string name = relServerPath.Substring(0, refPos);
                UpdateJobResult result = new UpdateJobResult
                {
                    IsOperationSuccess = true,
                    IsFolder = !isFile,
                    Result = isFile ? (int)JobResultStatusTypes.XFILEUPDATESUCCESS : (int)JobResultStatusTypes.XFOLDERUPDATESUCCESS,
                    Name = Utility.GetScItemNameWithoutExt(itemName, isFile, isWithWorkItemId),
                    Extension = isFile ? System.IO.Path.GetExtension(serverPath) : string.Empty,
                    RelServerPath = relServerPath,
                    WithWorkItemId = isWithWorkItemId,
                    ParentFolderPath = string.IsNullOrEmpty(name) ? "/" : name,
                    Description = description,
                    Tags = tags
                };

                operationResult = new OperationResult(OperationStatusTypes.Success, result);
            }

            return operationResult;
        }

        /// <summary>
        /// Renames the file in selected folder.
        /// </summary>
        /// <param name="oldFileName">The source Folder/File Name.</param>
        /// <param name="newFileName">The new Folder/File Name.</param>
        /// <param name="isFile">File or Folder to Rename.</param>
        /// <param name="isWithWorkItemId">IS with Work item Id.</param>
        /// <returns>The operation result.</returns>
        public OperationResult RenameSourceControlItemItem(string oldFileName, string newFileName, bool isFile, bool isWithWorkItemId)
        {
            DebugLogger.LogStart(nameof(MongoModelSourceControlFolder), nameof(RenameSourceControlItemItem));
            OperationResult operationResult = null;
            bool isCaseSensitive = false;
            // An equal comparison that ignores case means the new name differs from the old one
            // only in letter casing. The controller is then told to do a case-sensitive rename,
            // because a case-insensitive lookup would treat the two names as the same item.
            if (string.Compare(newFileName, oldFileName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                isCaseSensitive = true;
            }

            if (isFile)
            {
                // oldFileName must start with "/", because it is appended directly to the server
                // path.
                string oldPath = string.Format("{0}{1}", this.mServerPath, oldFileName);
                operationResult = this.mSourceController.RenameFile(oldPath, oldFileName, newFileName, isCaseSensitive);
            }
            else
            {
                string oldPath = string.Format("{0}{1}", this.mServerPath, oldFileName);

                // The folder rename receives only the last segment of the new relative path as the
                // new name. For example, "/Reqs/Specs2" gives "Specs2".
                int indexFolder = newFileName.LastIndexOf("/", StringComparison.CurrentCulture);
                string newFolderName = newFileName.Substring(indexFolder + 1);
                operationResult = this.mSourceController.RenameFolder(oldPath, newFolderName, oldFileName, isCaseSensitive);
            }

            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                RenameJobResult result = new RenameJobResult();
                int indexFolder = newFileName.LastIndexOf("/", StringComparison.CurrentCulture);
                // The new file name is split on its first underscore only, into at most two parts.
                // When the name carries a work item id prefix, the first part is that id. For
                // example, "/Reqs/123_Login_Spec.docx" gives "123" and "Login_Spec.docx".
                string[] files = newFileName.Substring(indexFolder + 1).Split(new[] { '_' }, 2);
                result.OldName = Utility.GetScItemNameWithoutExt(oldFileName, isFile, isWithWorkItemId);
                result.Name = Utility.GetScItemNameWithoutExt(newFileName, isFile, isWithWorkItemId);
                result.OldRelServerPath = oldFileName;
                result.RelServerPath = newFileName;
                result.IsOperationSuccess = true;
                // A newFileName without "/" makes Substring(0, -1) throw, and this method does not
                // catch it.
                int refPos = newFileName.LastIndexOf('/');
                string name = newFileName.Substring(0, refPos);
                if (string.IsNullOrEmpty(name))
                {
                    result.ParentFolderPath = "/";
                }
                else
                {
                    result.ParentFolderPath = name;
                }

                if (isFile)
                {
                    result.Result = (int)JobResultStatusTypes.XFILERENAMESUCCESS;
                    result.IsFolder = false;
                    result.Extension = System.IO.Path.GetExtension(newFileName);
                    if (isWithWorkItemId)
                    {
                        // With a work item id, the client identifies the file by that id. Without
                        // one, it uses the relative path.
                        result.Id = files[0];
                    }
                    else
                    {
                        result.Id = newFileName;
                    }

                    result.WithWorkItemId = isWithWorkItemId;
                }
                else
                {
                    result.Result = (int)JobResultStatusTypes.XFOLDERRENAMESUCCESS;
                    result.IsFolder = true;
                    // Folders are always identified by their relative path.
                    result.Id = newFileName;
                }

                operationResult = new OperationResult(OperationStatusTypes.Success, result);
            }

            DebugLogger.LogEnd(nameof(MongoModelSourceControlFolder), nameof(RenameSourceControlItemItem));
            return operationResult;
        }

        #region - Sub items and versions

        /// <summary>
        /// The folder's children as the record holds them; built on first access.
        /// </summary>
        public ISourceControlItemCollection Items
        {
            get
            {
                if (this.mSubItemsReadOnlyCollection == null)
                {
                    this.mSubItems = new List<ISourceControlItem>();
                    foreach (IMongoModelSCItem item in this.mFolder.Childern ?? new List<IMongoModelSCItem>())
                    {
                        if (item is IMongoModelSCFile)
                            this.mSubItems.Add(new MongoModelSourceControlFile(this.mSourceController, (IMongoModelSCFile)item, this.mFileCommonLockingManager, this.mUserId, this.mAppFolderName, this.mRapidScData, this.mSourceControlTasksScheduler, this.mIsSyncToTFSAllowed));
                        else if (item is IMongoModelSCFolder)
                            this.mSubItems.Add(new MongoModelSourceControlFolder(this.mSourceController, (IMongoModelSCFolder)item, this.mFileCommonLockingManager, this.mUserId, this.mAppFolderName));
                    }
                    this.mSubItemsReadOnlyCollection = new SourceControlItemCollection(this.mSubItems);
                }
                return this.mSubItemsReadOnlyCollection;
            }
        }

        /// <summary>
        /// Whether this folder holds a file of that name, ignoring case and surrounding spaces.
        /// </summary>
        public bool IsFileExistsInSourceControl(string fileName)
        {
            return this.mSourceController.IsFileExist(this.mServerPath + "/" + fileName.Trim(), false);
        }

        /// <summary>
        /// Folders keep no versions.
        /// </summary>
        public OperationResult GetSpecificVersion(string version)
        {
            return new OperationResult(OperationStatusTypes.NotSupported, "Folders keep no versions.");
        }

        public Task<IList<IVirtualItem>> GetSubItems(string type, bool withWorkItem, bool isDeleted)
        {
            return GetSubItems(type, ExtendedItemType.Any, ItemSpecRecursionType.Full, true, withWorkItem, isDeleted);
        }

        /// <summary>
        /// The children as virtual items, paths relative to this folder; with full recursion the
        /// sub folders' children are listed too. Model items are not deleted softly, so isDeleted
        /// lists nothing.
        /// </summary>
        public Task<IList<IVirtualItem>> GetSubItems(string type, ExtendedItemType itemType, ItemSpecRecursionType recursionType, bool getFileStatus, bool withWorkItem, bool isDeleted)
        {
            IList<IVirtualItem> items = new List<IVirtualItem>();
            if (!isDeleted)
                AddVirtualItems(this.mFolder, items, itemType, recursionType == ItemSpecRecursionType.Full, getFileStatus, withWorkItem);
            return Task.FromResult(items);
        }

        private void AddVirtualItems(IMongoModelSCFolder folder, IList<IVirtualItem> items, ExtendedItemType itemType, bool recursive, bool getFileStatus, bool withWorkItem)
        {
            foreach (IMongoModelSCItem item in folder.Childern ?? new List<IMongoModelSCItem>())
            {
                string relativePath = item.ServerPath.Substring(this.mServerPath.Length);
                if (item is IMongoModelSCFile && itemType != ExtendedItemType.Folder)
                {
                    string lockOwner = getFileStatus ? this.mFileCommonLockingManager.GetLockOwner(item.ServerPath) : string.Empty;
                    ItemStatuses status = string.IsNullOrEmpty(lockOwner) ? ItemStatuses.CheckedIn : (lockOwner == this.mUserId ? ItemStatuses.CheckedOut : ItemStatuses.CheckedOutToOther);
                    items.Add(new VirtualFile(relativePath, status, lockOwner, withWorkItem));
                }
                else if (item is IMongoModelSCFolder)
                {
                    if (itemType != ExtendedItemType.File)
                        items.Add(new VirtualFolder(relativePath, ItemStatuses.None, string.Empty));
                    if (recursive)
                        AddVirtualItems(this.mSourceController.GetFolderByServerPath(item.ServerPath) ?? (IMongoModelSCFolder)item, items, itemType, true, getFileStatus, withWorkItem);
                }
            }
        }

        #endregion
    }
}
