/*
 * Reads the check-in and check-out state of one item at a server path from Mongo source control
 * and a file lock manager. It caches the state in fields that the interface properties return. The
 * constructor runs RefreshCore at once, so the fields hold real values from creation, and Refresh
 * repeats the same lookup. Files take their owner from the lock manager and their date from their
 * current changeset. Folders are reported as checked in with their own timestamp. A failed lookup
 * leaves earlier field values in place and returns a Failed result.
 */
using torneTo.Web.Common;
using Integration.Mongo.SourceControl;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    internal class MongoSourceControlItemStatus : ISourceControlItemStatus
    {
        private Integration.Mongo.SourceControl.MongoSourceController mMongoSourceController;
        private Integration.TFS.Utility.TfsFileCommonLockingManager mFileCommonLockingManager;

        private string mServerPath = string.Empty;
        private ItemStatuses mItemStatuses = ItemStatuses.None;
        private string mCheckedOutBy = string.Empty;
        private System.DateTime mLastCheckedInDate = System.DateTime.MinValue;
        private bool mIsLatest = true;

        public MongoSourceControlItemStatus(Integration.Mongo.SourceControl.MongoSourceController mongoSourceController, Integration.TFS.Utility.TfsFileCommonLockingManager fileCommonLockingManager, string serverPath)
        {
            mMongoSourceController = mongoSourceController;
            mFileCommonLockingManager = fileCommonLockingManager;
            mServerPath = serverPath;

            // The result is discarded here, so a missing item leaves the field defaults: None
            // status, empty owner and MinValue date.
            RefreshCore();
        }

        /// <summary>
        /// Returns null when the lookup succeeds and a Failed result otherwise. A null from Refresh
        /// therefore means success, not "no result".
        /// </summary>
        private OperationResult RefreshCore()
        {
            OperationResult operationResult = null;
            try
            {
                // The path is tried as a file first; the folder lookup runs only when no file
                // matches.
                File mongoFile = mMongoSourceController.GetFileByServerPath(mServerPath, false);
                if (mongoFile == null)
                {
                    // Check whether it is folder.
                    Folder mongoFolder = mMongoSourceController.GetFolderByServerPath(mServerPath, false);
                    if (mongoFolder == null)
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Failed, "Item not found at mentioned server path.");
                    }
                    else
                    {
                        mItemStatuses = ItemStatuses.CheckedIn;
                        mCheckedOutBy = string.Empty;
                        mLastCheckedInDate = mongoFolder.Timestamp;
                    }
                }
                else
                {
                    // A file's last check-in date comes from the changeset it currently points to.
                    // If that changeset is missing, no field is updated for the file.
                    FileChangeset mongoFileChangeset = mMongoSourceController.GetChangeset(mongoFile.CurrentChangesetId);
                    if (mongoFileChangeset == null)
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Failed, "Current file changeset not found.");
                    }
                    else
                    {
                        // The lock owner decides the status: no owner gives CheckedIn, the current
                        // user gives CheckedOut, and anyone else gives CheckedOutToOther.
                        mCheckedOutBy = mFileCommonLockingManager.GetLockOwner(mServerPath);
                        if (string.IsNullOrEmpty(mCheckedOutBy))
                        {
                            mItemStatuses = ItemStatuses.CheckedIn;
                        }
                        else
                        {
                            // Both names are lowercased before the comparison, so "DOMAIN\Dev" and
                            // "domain\dev" count as the same user.
                            if (string.Compare(mCheckedOutBy.ToLower(), mMongoSourceController.UserInfo.ToLower(), System.StringComparison.CurrentCulture) == 0)
                            {
                                mItemStatuses = ItemStatuses.CheckedOut;
                            }
                            else
                            {
                                mItemStatuses = ItemStatuses.CheckedOutToOther;
                            }
                        }
                        mLastCheckedInDate = mongoFileChangeset.Date;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from the controller or the lock manager becomes a Failed result
                // that carries it. Fields assigned before the throw keep their new values.
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            return operationResult;
        }

        #region ISourceControlItemStatus Members

        public ItemStatuses ItemStatus
        {
            get { return mItemStatuses; }
        }

        public string CheckedOutBy
        {
            get { return mCheckedOutBy; }
        }

        public System.DateTime LastCheckedInDate
        {
            get { return mLastCheckedInDate; }
        }

        public OperationResult Refresh()
        {
            return RefreshCore();
        }

        /// <summary>
        /// Reports latest in every case, without consulting source control.
        /// </summary>
        public bool IsLatest
        {
            get { return true; }
        }

        #endregion
    }
}
