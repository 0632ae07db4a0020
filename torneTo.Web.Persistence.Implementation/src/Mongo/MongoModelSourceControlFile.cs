/*
 * Wraps one file record from the document store behind the source-control file interface, so
 * callers can read, lock, edit and check in a file without a version-control server. Read-only
 * properties pass through the held record, and the Refresh and GetLatest overloads reload it by
 * item id through the controller, noting whether the reload failed. Editing follows an order:
 * CheckOut takes the lock for the current user through the locking manager, UpdateFile copies new
 * content into a private buffer, and CheckIn writes that buffer through the controller, swaps in
 * the returned record and releases the lock. DiscardCheckOut drops the buffer and releases the
 * lock instead.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using Integration.TFS.Utility;
using System;
using System.Collections.Generic;
using System.IO;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    /// <summary>
    /// Adapts a file record from the document store to ISourceControlFile; the change-set id is
    /// fixed, and the change-set guid is the file's content id, which each check-in renews.
    /// </summary>
    internal class MongoModelSourceControlFile : ISourceControlFile
    {
        #region Private fields

        private IMongoModelSourceController mSourceController;
        private IMongoModelSCFile mFile;
        private TfsFileCommonLockingManager mFileCommonLockingManager;
        private RapidScData mRapidScData;
        private string mUserId = string.Empty;
        /// <summary>
        /// Captured once in the constructor; Refresh and CheckIn replace mFile but not this path,
        /// so every lock and controller call keeps using the path the object was built with.
        /// </summary>
        private string mServerPath = string.Empty;
        private string mAppFolderName = string.Empty;
        private LimitedConcurrencyLevelTaskScheduler mSourceControlTasksScheduler;
        private IsSyncToTFSAllowed mIsSyncToTFSAllowed;
        /// <summary>
        /// Created in the constructor and not replaced anywhere here, so LatestUpdateDateTime reads
        /// this object rather than the stored record.
        /// </summary>
        private ISourceControlItemStatus mStatus;
        /// <summary>
        /// Content staged by UpdateFile; null means nothing is staged. CheckIn clears it after a
        /// successful write and DiscardCheckOut clears it unconditionally.
        /// </summary>
        private MemoryStream mFileStream;
        /// <summary>
        /// Starts false and is overwritten by each Refresh, so it reflects only the most recent
        /// reload.
        /// </summary>
        private bool mRefreshFailed;

        #endregion

        public MongoModelSourceControlFile(
            IMongoModelSourceController sourceController,
            IMongoModelSCFile file,
            TfsFileCommonLockingManager lockingManager,
            string userId,
            string appFolderName,
            RapidScData rapidScData = null,
            LimitedConcurrencyLevelTaskScheduler sourceControlTasksScheduler = null,
            IsSyncToTFSAllowed isSyncToTFSAllowed = null)
        {
            // Only file is dereferenced here, for its ServerPath; the optional arguments may stay
            // null without failing construction.
            DebugLogger.LogStart(GetType().Name, "MongoModelSourceControlFile");
            mSourceController = sourceController;
            mFile = file;
            mFileCommonLockingManager = lockingManager;
            mUserId = userId;
            mRapidScData = rapidScData;
            mAppFolderName = appFolderName;
            mSourceControlTasksScheduler = sourceControlTasksScheduler;
            mIsSyncToTFSAllowed = isSyncToTFSAllowed;
            mStatus = new MongoModelSourceControlItemStatus();
            mServerPath = file.ServerPath;
            DebugLogger.LogEnd(GetType().Name, "MongoModelSourceControlFile");
        }

        #region - ISourceControlItem (& sub class) properties

        public ISourceControlItemStatus Status { get { return mStatus; } }

        /// <summary>
        /// Fixed at 0 for every file, so versions can only be told apart by LatestChangeSetGuid.
        /// </summary>
        public int LatestChangeSetID { get { return 0; } }

        /// <summary>
        /// The string form of the content id, which GetSpecificVersion parses back with
        /// Guid.TryParse to fetch that content.
        /// </summary>
        public string LatestChangeSetGuid { get { return mFile.FileContentId.ToString(); } }

        public DateTime FileCreationDateTime { get { return mFile.CreatedDate; } }

        public string FileCreatedBy { get { return mFile.CreatedBy; } }

        public DateTime LatestUpdateDateTime { get { return mStatus.LastCheckedInDate; } }


        public Guid FileGuid { get { return mFile.ItemId; } }

        public Guid FileContentGuid { get { return mFile.FileContentId; } }

        public string Template { get { return mFile.Template; } }

        public string Description { get { return mFile.Description; } }

        public string Tags { get { return mFile.Tags; } }


        public string Name { get { return mFile.Name; } }

        /// <summary>
        /// Reads the current record, whereas the methods below use mServerPath fixed at
        /// construction.
        /// </summary>
        public string Path { get { return mFile.ServerPath; } }

        public bool IsFile { get { return true; } }


        #endregion

        #region - ISourceControlItem (& sub class) methods

        /// <summary>
        /// Returns null for every path, as a file has no child items to look up.
        /// </summary>
        public ISourceControlItem GetByServerPath(string serverPath)
        {
            return null;
        }

        public OperationResult GetFileStream()
        {
            DebugLogger.LogStart(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            // Starts as Failed and becomes Success, carrying the stream, only when the controller
            // returns a non-null stream; content staged by UpdateFile but not checked in is not
            // returned, since the read goes by server path.
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);

            // get memory file
            Stream file = mSourceController.GetFileStream(mServerPath);

            // check for fail and succes fi the method call
            if (file != null)
            {
                opResult = new OperationResult(OperationStatusTypes.Success, file);
            }

            DebugLogger.LogEnd(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            return opResult;
        }

        public OperationResult GetLatest()
        {
            DebugLogger.LogStart(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            // refresh the item from the DB
            Refresh();

            DebugLogger.LogEnd(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            // Reports failure when Refresh caught and logged an error, so callers can
            // tell whether the record was reloaded.
            return mRefreshFailed ? new OperationResult(OperationStatusTypes.Failed) : OperationResult.SuccessWithNoMessage;
        }

        public OperationResult GetLatest(bool rebuildItems)
        {
            DebugLogger.LogStart(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            // refresh the item from the DB
            Refresh();

            DebugLogger.LogEnd(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            // The rebuildItems argument is ignored; this behaves exactly like the parameterless
            // GetLatest.
            return mRefreshFailed ? new OperationResult(OperationStatusTypes.Failed) : OperationResult.SuccessWithNoMessage;
        }

        public void Refresh(bool refreshStatus)
        {
            DebugLogger.LogStart(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            // refresh the item from the DB
            Refresh();

            DebugLogger.LogEnd(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public void Refresh(bool refreshStatus, bool rebuildItems)
        {
            DebugLogger.LogStart(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            // refresh the item from the DB
            Refresh();

            DebugLogger.LogEnd(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public void Refresh()
        {
            DebugLogger.LogStart(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            try
            {
                // wntitiy id is the same as the item id from the mongo store
                mFile = mSourceController.GetFileById(mFile.ItemId);
                // Cleared on success so that one earlier failure does not make later GetLatest
                // calls report Failed.
                mRefreshFailed = false;
            }
            catch (Exception error)
            {
                // Exceptions are logged and swallowed; because the assignment above did not
                // complete, mFile keeps the previously loaded record.
                mRefreshFailed = true;
                DebugLogger.LogError(error);
            }

            DebugLogger.LogEnd(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        #endregion

        #region - ISourceControlFile check-out and check-in

        /// <summary>
        /// The file's content at the version, a content id that LatestChangeSetGuid gave.
        /// </summary>
        public OperationResult GetSpecificVersion(string version)
        {
            Guid contentId;
            // A version that is not a guid, such as "3", fails TryParse, leaves content null and
            // yields Failed with a message naming the version and the path.
            Stream content = Guid.TryParse(version, out contentId) ? mSourceController.GetFileContent(contentId) : null;
            return content == null ? new OperationResult(OperationStatusTypes.Failed, $"No version '{version}' of file: '{mServerPath}'") : new OperationResult(OperationStatusTypes.Success, content);
        }

        public OperationResult CheckOut(IDictionary<string, object> parameters)
        {
            // The current-user check runs first, so a user checking out their own file again gets
            // that message rather than the other-user conflict.
            if (mFileCommonLockingManager.IsFileLocked(mServerPath, true))
                return new OperationResult(OperationStatusTypes.Conflict, "File already checked out to current user.");
            if (mFileCommonLockingManager.IsFileLocked(mServerPath, false))
                return new OperationResult(OperationStatusTypes.Conflict, "File already checked out to another user.");
            // Only reached when neither lock check found a lock; a false return from LockFile
            // becomes Failed, not Conflict.
            return mFileCommonLockingManager.LockFile(mServerPath) ? OperationResult.SuccessWithNoMessage : new OperationResult(OperationStatusTypes.Failed, $"Failed to lock file: {mServerPath}");
        }

        /// <summary>
        /// Stages the new content until CheckIn.
        /// </summary>
        public OperationResult UpdateFile(Stream stream, bool useLatestVersion = true)
        {
            if (stream == null)
                return new OperationResult(OperationStatusTypes.Failed, null, new ArgumentNullException(nameof(stream)));
            // A new buffer on each call replaces any earlier staged content, so only the last
            // UpdateFile before CheckIn is written.
            mFileStream = new MemoryStream();
            // Rewinds the caller's stream so the whole content is copied even if it was already
            // read; setting Position on a non-seekable stream throws NotSupportedException.
            stream.Position = 0;
            stream.CopyTo(mFileStream);
            return OperationResult.SuccessWithNoMessage;
        }

        /// <summary>
        /// The staged content becomes the file's next version.
        /// </summary>
        public OperationResult CheckIn(IDictionary<string, object> parameters)
        {
            // The lock is checked before the buffer, so a user without the lock gets this conflict
            // even when content is staged.
            if (!mFileCommonLockingManager.IsFileLocked(mServerPath, true))
                return new OperationResult(OperationStatusTypes.Conflict, "File not checked out to current user.");
            if (mFileStream == null)
                return new OperationResult(OperationStatusTypes.Conflict, "No changes detected.");
            // Rewinds because CopyTo in UpdateFile left the buffer's position at its end, which
            // would otherwise write no bytes.
            mFileStream.Position = 0;
            OperationResult operationResult = mSourceController.UpdateFileContent(mServerPath, mFileStream);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                // When the result's Tag is not a file record, the old record stays, so
                // FileContentGuid and LatestChangeSetGuid keep their previous values.
                mFile = operationResult.Tag as IMongoModelSCFile ?? mFile;
                mFileStream = null;
                mFileCommonLockingManager.ReleaseFile(mServerPath);
            }
            // On any non-success result the buffer and the lock are both kept, so the same CheckIn
            // can be retried.
            return operationResult;
        }

        public OperationResult DiscardCheckOut(IDictionary<string, object> parameters)
        {
            if (!mFileCommonLockingManager.IsFileLocked(mServerPath, true))
                return new OperationResult(OperationStatusTypes.Conflict, "File not checked out to current user.");
            // The buffer is cleared before the release is attempted, so staged content is gone
            // even if ReleaseFile returns false.
            mFileStream = null;
            return mFileCommonLockingManager.ReleaseFile(mServerPath) ? OperationResult.SuccessWithNoMessage : new OperationResult(OperationStatusTypes.Failed, $"Failed to release file: '{mServerPath}'");
        }

        #endregion
    }
}
