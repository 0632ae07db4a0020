/*
 * Wraps one stored source-control file record behind ISourceControlFile. It combines three things:
 * a controller that reads and writes files, changesets and contents; a locking manager that tracks
 * check-out state; and an in-memory buffer of uncommitted edits that is persisted whenever it
 * changes. The constructor reloads any stored uncommitted contents, so a new instance for the same
 * file resumes the pending edits. The expected order is CheckOut, then UpdateFile to fill the
 * buffer, then CheckIn, which writes the buffer as the new contents, releases the lock and clears
 * the buffer. When sync data is present and the delegate allows it, CheckIn also queues a copy to
 * an external Git or TFVC store on a limited-concurrency scheduler.
 */
#region U S A G E S

using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Integration.Mongo.SourceControl;
using Integration.Mongo.Utility;
using Integration.TFS.Common;
using Integration.TFS.Utility;
using File = Integration.Mongo.SourceControl.File;

#endregion U S A G E S

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    using MongoUtility = Integration.Mongo.Utility.MongoUtility;

    #region C L A S S   M O N G O  S O U R C E   C O N T R O L   F I L E

    internal class MongoSourceControlFile : ISourceControlFile
    {
        #region D A T A

        /// <summary>
        /// Not read by this class's own operations; it is handed on to the items built by
        /// GetByServerPath.
        /// </summary>
        private string mUserId = string.Empty;

        private MongoSourceController mSourceController = null;

        /// <summary>
        /// The stored record. Refresh replaces it, so Name, Template, FileContentGuid and similar
        /// properties show the record as of construction or the last successful Refresh.
        /// </summary>
        private File mFile = null;

        /// <summary>
        /// Lock state is keyed by mServerPath. Judging by the messages returned, the second
        /// argument of IsFileLocked selects a lock held by the current user (true) or by someone
        /// else (false).
        /// </summary>
        private TfsFileCommonLockingManager mFileCommonLockingManager = null;

        /// <summary>
        /// Computed once in the constructor and used as the lock key, for path matching and as the
        /// source of the sync path.
        /// </summary>
        private string mServerPath = string.Empty;

        /// <summary>
        /// Pending uncommitted contents. Null means no edits are pending: CheckIn then reports a
        /// conflict, and GetFileStream serves the stored contents instead.
        /// </summary>
        private MemoryStream mFileStream = null;

        /// <summary>
        /// Null disables external sync entirely. When present, its ServerPath and Content are
        /// overwritten for each sync, and the same object is handed to every item built by
        /// GetByServerPath.
        /// </summary>
        private RapidScData mRapidScData = null;

        /// <summary>
        /// Inserted into the server path to build the sync path; see GetTfsVcCompatibleServerPath.
        /// </summary>
        private string mAppFolderName = string.Empty;

        /// <summary>
        /// Scheduler that every sync task queued by CheckIn runs on.
        /// </summary>
        private LimitedConcurrencyLevelTaskScheduler mSourceControlTasksScheduler = null;

        /// <summary>
        /// Queried at every successful check-in that has sync data, just before a sync task is
        /// queued.
        /// </summary>
        private IsSyncToTFSAllowed mIsSyncToTFSAllowed = null;

        /// <summary>
        /// Set by Refresh and turned into the result of both GetLatest overloads.
        /// </summary>
        private bool mRefreshFailed;

        #endregion D A T A

        #region C O N S T R U C T O R S

        public MongoSourceControlFile(MongoSourceController sourceController, File file, TfsFileCommonLockingManager lockingManager, string userId, string appFolderName, RapidScData rapidScData = null, LimitedConcurrencyLevelTaskScheduler sourceControlTasksScheduler = null, IsSyncToTFSAllowed isSyncToTFSAllowed = null)
        {
            this.mSourceController = sourceController;
            this.mFile = file;
            this.mFileCommonLockingManager = lockingManager;
            this.mUserId = userId;
            this.mRapidScData = rapidScData;
            this.mAppFolderName = appFolderName;
            this.mSourceControlTasksScheduler = sourceControlTasksScheduler;
            this.mIsSyncToTFSAllowed = isSyncToTFSAllowed;

            // The path is resolved before anything else, because every lock and status call
            // depends on it.
            this.mServerPath = MongoUtility.GetServerFilePath(file);

            // If the controller reports anything other than success, the buffer stays null and the
            // instance starts with no pending edits.
            LoadUnCommitedFile();
        }

        #endregion C O N S T R U C T O R S

        #region P R I V A T E   M E T H O D S

        /// <summary>
        /// Called after every change to mFileStream, so the stored uncommitted copy matches the
        /// in-memory buffer.
        /// </summary>
        private void SaveUnCommitedFile()
        {
            if (this.mFileStream == null)
            {
                // With no buffer, null is passed in place of contents; CheckIn and DiscardCheckOut
                // reach this branch right after dropping the buffer.
                this.mSourceController.StoreUnCommitedFileContents(this.mFile, null);
                return;
            }

            this.mSourceController.StoreUnCommitedFileContents(this.mFile, this.mFileStream.ToArray());
        }

        private void LoadUnCommitedFile()
        {
            OperationResult operationResult = this.mSourceController.GetUnCommitedFileContents(this.mFile);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                // On success the Tag carries the stored uncommitted contents, which become the new
                // buffer.
                var fileContent = (UnCommitedFileContent)operationResult.Tag;

                var fileStream = new MemoryStream(fileContent.Contents);
                this.mFileStream = fileStream;
            }
        }

        /// <summary>
        /// Hardcoded conversion.
        /// Combines the App Folder name with server path and remove's repo name if present.
        /// </summary>
        /// <param name="serverPath"></param>
        /// <returns></returns>
        private string GetTfsVcCompatibleServerPath(string serverPath)
        {
            // e.g. serverPath: $/My Desktop, GIT: YourAppFolderName/My Desktop
            string retStr = string.Empty;
            // Searching from index 2 skips the leading "$/". For example, "$/Proj/My
            // Desktop/a.txt" with folder "App" finds the slash at 6 and gives "$/Proj/App/My
            // Desktop/a.txt". If no slash follows the prefix, IndexOf returns -1 and Insert
            // throws.
            int index = serverPath.IndexOf("/", 2, StringComparison.CurrentCulture);
            retStr = serverPath.Insert(index, $"/{mAppFolderName}");

            // TFVC  : $/YourProjectName/YourAppFolderName/My Desktop/
            // GIT TP: $/ScRepoName/My Desktop/
            if (!string.IsNullOrEmpty(mRapidScData.GITRepoName))
            {
                // For Git the leading "$/Proj/" part is cut off, so the example above becomes
                // "App/My Desktop/a.txt". This path is only reached from CheckIn, where
                // mRapidScData is known to be non-null.
                index = retStr.IndexOf("/", 2, StringComparison.CurrentCulture);
                if (index != -1)
                {
                    retStr = retStr.Substring(index + 1);
                }
            }

            return retStr;
        }

        #endregion P R I V A T E   M E T H O D S

        #region I S O U R C E   C O N T R O L   I T E M   I M P L E M E N T A T I O N

        public string Name
        {
            get
            {
                return this.mFile.Name;
            }
        }

        public string Path
        {
            get
            {
                return this.mServerPath;
            }
        }

        public bool IsFile
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// A trimmed, case-insensitive match returns this same instance, keeping its buffer.
        /// Otherwise a file lookup is tried first, then a folder lookup. The result is null when
        /// neither exists.
        /// </summary>
        public ISourceControlItem GetByServerPath(string serverPath)
        {
            if (String.Compare(serverPath.Trim(), this.mServerPath.Trim(), true) == 0)
            {
                return this;
            }

            ISourceControlItem retItem = null;
            File file = this.mSourceController.GetFileByServerPath(serverPath, false);
            if (file == null)
            {
                Folder folder = this.mSourceController.GetFolderByServerPath(serverPath, false);
                if (folder != null)
                {
                    retItem = new MongoSourceControlFolder(mSourceController, folder, mFileCommonLockingManager, mUserId, mAppFolderName, mRapidScData, mSourceControlTasksScheduler, mIsSyncToTFSAllowed);
                }
            }
            else
            {
                // The new instance shares all collaborators and loads its own stored uncommitted
                // contents in its constructor.
                retItem = new MongoSourceControlFile(mSourceController, file, mFileCommonLockingManager, mUserId, mAppFolderName, mRapidScData, mSourceControlTasksScheduler, mIsSyncToTFSAllowed);
            }

                return retItem;
        }

        /// <summary>
        /// Only the metadata record is reloaded; the buffer of pending edits is left untouched. A
        /// failure returns a result with no message, and the cause appears only in the debug log.
        /// </summary>
        public OperationResult GetLatest()
        {
            Refresh();
            return mRefreshFailed ? new OperationResult(OperationStatusTypes.Failed) : OperationResult.SuccessWithNoMessage;
        }

        public OperationResult GetSpecificVersion(string version)
        {
            return GetPreviousVersionCore(version);
        }

        /// <summary>
        /// The version string must parse as a changeset Guid. A non-Guid string or an unknown
        /// changeset falls through to the plain Failed result set on the next line, with no
        /// message.
        /// </summary>
        private OperationResult GetPreviousVersionCore(string versionId)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                Guid guid;
                if (Guid.TryParse(versionId, out guid))
                {
                    FileChangeset changeset = mSourceController.GetChangeset(guid);
                    if (changeset != null)
                    {
                        FileContent fileContent = mSourceController.GetFileContent(changeset.FileContentId);
                        if (fileContent != null)
                        {
                            var fileStream = new MemoryStream(fileContent.Contents);
                            // The stream wraps that changeset's contents and is independent of the
                            // pending buffer.
                            operationResult = new OperationResult(OperationStatusTypes.Success, fileStream);
                        }
                        else
                        {
                            operationResult = new OperationResult(OperationStatusTypes.Failed, $"Contents for file: '{this.mServerPath}' not found.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PersistenceUtility.Log(LogLevel.Error, e);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
            }
            return operationResult;
        }

        /// <summary>
        /// Behaves exactly like GetLatest().
        /// </summary>
        public OperationResult GetLatest(bool rebuildItems)
        {
            Refresh();
            return mRefreshFailed ? new OperationResult(OperationStatusTypes.Failed) : OperationResult.SuccessWithNoMessage;
        }

        /// <summary>
        /// Both overloads ignore their flags and perform a plain Refresh.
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
        /// Reloads the record by id. Exceptions are logged and recorded in mRefreshFailed rather
        /// than thrown.
        /// </summary>
        public void Refresh()
        {
            try
            {
                mFile = mSourceController.GetFileById(mFile.FileId);
                mRefreshFailed = false;
            }
            catch (Exception e)
            {
                mRefreshFailed = true;
                DebugLogger.LogError(e);
            }
        }

        public Guid FileGuid
        {
            get
            {
                return this.mFile.FileId;
            }
        }

        public Guid FileContentGuid
        {
            get
            {
                return this.mFile.FileContentId;
            }
        }

        public string Template
        {
            get
            {
                return mFile.Template;
            }
        }

        public string Description
        {
            get
            {
                return mFile.Description;
            }
        }

        public string Tags
        {
            get
            {
                return mFile.Tags;
            }
        }

        /// <summary>
        /// Requires a lock held by the current user and a non-null buffer. Either failure returns
        /// Conflict before anything is written.
        /// </summary>
        public OperationResult CheckIn(IDictionary<string, object> parameters)
        {
            if (!mFileCommonLockingManager.IsFileLocked(mServerPath, true))
            {
                return new OperationResult(OperationStatusTypes.Conflict, "File not checked out to current user.");
            }
            if (mFileStream == null)
            {
                return new OperationResult(OperationStatusTypes.Conflict, "No changes detected.");
            }

            OperationResult operationResult = null;
            try
            {
                operationResult = mSourceController.UpdateFileContents(mFile, mFileStream.ToArray());
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // The lock is released only after the contents are stored. If the release
                    // fails, the new contents remain stored, the buffer is kept and the result
                    // becomes Failed.
                    if (mFileCommonLockingManager.ReleaseFile(mServerPath))
                    {
                        if ( mRapidScData != null)
                        {
                            // A separate copy is taken because the buffer is set to null further
                            // down, while the queued task may run later. The task disposes this
                            // copy itself.
                            MemoryStream memoryStream = new MemoryStream();
                            mFileStream.Position = 0;
                            mFileStream.CopyTo(memoryStream);
                            mFileStream.Flush();

                            if (mIsSyncToTFSAllowed())
                            {
                                // Fire-and-forget: CheckIn returns without waiting, and the sync
                                // result is only written to the debug log.
                                Task.Factory.StartNew(() =>
                                {
                                    // Git is chosen when a Git repo name is set; otherwise TFVC.
                                    var rapidSc = RapidSourceControlFactory.GetInstance(!string.IsNullOrEmpty(mRapidScData.GITRepoName) ? RapidSourceControlTypes.Git : RapidSourceControlTypes.Tfvc);

                                    mRapidScData.ServerPath = GetTfsVcCompatibleServerPath(mServerPath);
                                    mRapidScData.Content = memoryStream;

                                    var updateResult = rapidSc.UpdateFile(mRapidScData);
                                    DebugLogger.LogDebug($"Rapid SC.UpdateFile Result: {updateResult.OperationStatus}");

                                    memoryStream.Dispose();
                                }
                                , System.Threading.CancellationToken.None, TaskCreationOptions.None, mSourceControlTasksScheduler);
                            }
                        }

                        // Dropping the buffer and persisting that state keeps later instances from
                        // reloading edits that are already checked in.
                        mFileStream = null;
                        SaveUnCommitedFile();
                    }
                    else
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Failed, $"Failed to release file: '{mServerPath}'");
                    }
                }
            }
            catch (Exception e)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            return operationResult;
        }

        /// <summary>
        /// The current user is checked before other users, so each case gets its own Conflict
        /// message. The buffer is not touched here.
        /// </summary>
        public OperationResult CheckOut(IDictionary<string, object> parameters)
        {
            if (this.mFileCommonLockingManager.IsFileLocked(this.mServerPath, true))
            {
                return new OperationResult(OperationStatusTypes.Conflict, "File already checked out to current user.");
            }
            if (mFileCommonLockingManager.IsFileLocked(mServerPath, false))
            {
                return new OperationResult(OperationStatusTypes.Conflict, "File already checked out to another user.");
            }

            OperationResult operationResult = null;
            try
            {
                if (mFileCommonLockingManager.LockFile(mServerPath))
                {
                    operationResult = OperationResult.SuccessWithNoMessage;
                }
                else
                {
                    operationResult = new OperationResult(OperationStatusTypes.Failed, $"Failed to lock file: {this.mServerPath}");
                }
            }
            catch (Exception e)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            return operationResult;
        }

        /// <summary>
        /// Drops the pending edits both in memory and in storage and releases the lock. The stored
        /// committed contents are unchanged.
        /// </summary>
        public OperationResult DiscardCheckOut(IDictionary<string, object> parameters)
        {
            if (!mFileCommonLockingManager.IsFileLocked(mServerPath, true))
            {
                return new OperationResult(OperationStatusTypes.Conflict, "File not checked out to current user.");
            }

            OperationResult operationResult = null;
            try
            {
                if (mFileCommonLockingManager.ReleaseFile(mServerPath))
                {
                    this.mFileStream = null;
                    this.SaveUnCommitedFile();
                    operationResult = OperationResult.SuccessWithNoMessage;
                }
                else
                {
                    operationResult = new OperationResult(OperationStatusTypes.Failed, $"Failed to release file: '{mServerPath}'");
                }
            }
            catch (Exception e)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            return operationResult;
        }

        /// <summary>
        /// Pending edits take precedence over the stored contents. The stored contents are found
        /// through the FileContentId of the cached record.
        /// </summary>
        public OperationResult GetFileStream()
        {
            OperationResult operationResult = null;

            try
            {
                if (this.mFileStream == null)
                {
                    FileContent fileContent = mSourceController.GetFileContent(mFile.FileContentId);
                    if (fileContent == null)
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Failed, $"Contents for file: '{this.mServerPath}' not found.");
                    }
                    else
                    {
                        var theStream = new MemoryStream(fileContent.Contents);
                        operationResult = new OperationResult(OperationStatusTypes.Success, theStream);
                    }
                }
                else
                {
                    // Every call returns a fresh copy, so callers can read or dispose it without
                    // moving or closing the buffer.
                    MemoryStream memoryStream = new MemoryStream();
                    mFileStream.Position = 0;
                    mFileStream.CopyTo(memoryStream);
                    mFileStream.Flush();
                    // Rewound so the caller reads from the start; the copy leaves the position at
                    // the end.
                    memoryStream.Position = 0;
                    operationResult = new OperationResult(OperationStatusTypes.Success, memoryStream);
                }
            }
            catch (Exception e)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            return operationResult;
        }

        /// <summary>
        /// No lock check is made here; the lock is enforced only at CheckIn. Each call replaces the
        /// whole buffer and does not append to it.
        /// </summary>
        public OperationResult UpdateFile(Stream stream, bool useLatestVersion = true)
        {
            if (stream == null)
            {
                return new OperationResult(OperationStatusTypes.Failed, null, new ArgumentNullException(nameof(stream)));
            }

            OperationResult operationResult = null;

            try
            {
                MemoryStream memoryStream = new MemoryStream();
                // The input must be seekable. Setting Position on a stream that is not seekable
                // throws, and that exception comes back as a Failed result.
                stream.Position = 0;
                stream.CopyTo(memoryStream);
                stream.Flush();

                mFileStream = memoryStream;
                SaveUnCommitedFile();

                operationResult = OperationResult.SuccessWithNoMessage;
            }
            catch (Exception e)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            return operationResult;
        }

        /// <summary>
        /// A new status object is built on each read, so it reflects the lock and store state at
        /// the time of the call.
        /// </summary>
        public ISourceControlItemStatus Status
        {
            get
            {
                return new MongoSourceControlItemStatus(this.mSourceController, this.mFileCommonLockingManager, this.mServerPath);
            }
        }

        /// <summary>
        /// Reads a fresh record from the store rather than mFile. The result is -1 when the record
        /// is missing or any lookup throws, including when the changeset is not found.
        /// </summary>
        public int LatestChangeSetID
        {
            get
            {
                int retId = -1;

                try
                {
                    File file = mSourceController.GetFileById(mFile.FileId);
                    if (file != null)
                    {
                        retId = mSourceController.GetChangeset(file.CurrentChangesetId).ChangesetSequenceId;
                    }
                }
                catch (Exception e)
                {
                    DebugLogger.LogError(e);
                }

                return retId;
            }
        }

        /// <summary>
        /// The same fresh lookup as LatestChangeSetID, returning an empty string when the record is
        /// missing or a lookup throws.
        /// </summary>
        public String LatestChangeSetGuid
        {
            get
            {
                string retStr = string.Empty;

                try
                {
                    File file = mSourceController.GetFileById(mFile.FileId);
                    if (file != null)
                    {
                        retStr = file.CurrentChangesetId.ToString();
                    }
                }
                catch (Exception e)
                {
                    DebugLogger.LogError(e);
                }

                return retStr;
            }
        }

        public DateTime FileCreationDateTime
        {
            get
            {
                DateTime retDateTime = DateTime.MinValue;

                // Uses the first changeset of type Add in the order the controller returns them.
                // If none exists, DateTime.MinValue is converted instead.
                var changeSet = mSourceController.GetChangesets(mFile.FileId).ToList().Find(chset => chset.ChangeType == FileChangeTypes.Add);

                if (changeSet != null)
                {
                    retDateTime = changeSet.Date;
                }

                return retDateTime.ToLocalTime();
            }
        }

        public string FileCreatedBy
        {
            get
            {
                string retStr = string.Empty;

                // Finds the creator through the same Add changeset. The result is empty when there
                // is no such changeset or the user is not found.
                var changeSet = mSourceController.GetChangesets(mFile.FileId).ToList().Find(chset => chset.ChangeType == FileChangeTypes.Add);
                if (changeSet != null)
                {
                    var userId = changeSet.ChangedBy;
                    var user = mSourceController.GetUser(userId);

                    if (user != null)
                    {
                        retStr = user.AccountName;
                    }
                }

                return retStr;
            }
        }

        public DateTime LatestUpdateDateTime
        {
            get
            {
                DateTime retDateTime = DateTime.MinValue;

                // Unlike LatestChangeSetID, this uses the cached record's changeset id, so it can
                // lag behind the store until Refresh is called.
                FileChangeset changeSet = mSourceController.GetChangeset(mFile.CurrentChangesetId);
                if (changeSet != null)
                {
                    retDateTime = changeSet.Date;
                }

                return retDateTime.ToLocalTime();
            }
        }

        #endregion I S O U R C E   C O N T R O L   I T E M   I M P L E M E N T A T I O N
    }

    #endregion C L A S S   M O N G O  S O U R C E   C O N T R O L   F I L E
}
