using System;

namespace Integration.TFS.TFS2017.Implementation
{
    using Microsoft.TeamFoundation.VersionControl.Client;
    using Microsoft.TeamFoundation.Client;
    using Microsoft.TeamFoundation.Framework.Client;

    using Torrarix.TfsClients.Api;
    using torneTo.Web.Common;
    using Integration.TFS;
    using Integration.TFS.Utility;

    /// <summary>
    /// SCExtendedItem encapsulates Microsoft.TeamFoundation.VersionControl.Client.ExtendedItem as ISCExtendedItem.
    /// </summary>
    internal sealed class SCExtendedItem : ISCExtendedItem
    {
        /// <summary>
        /// Wraps an extended item; lock state always comes from the locking manager, never from the
        /// item itself.
        /// </summary>
        private ExtendedItem mExtendedItem;
        private string mLastChangedBy = string.Empty;
        private string mComments = string.Empty;
        private int mLatestChangeSetID = -1;
        private TeamFoundationIdentity mIdentity;
        private TfsFileCommonLockingManager mTfsFileLockingManager;
        private SCExtendedItemType mItemType;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="extendedItem">Microsoft.TeamFoundation.VersionControl.ExtendedItem</param>
        /// <param name="lastChangedBy">The account name of the user that checked in the item associated with this ChangeSet.</param>
        /// <param name="comments">Comments associated with this item.</param>
        /// <param name="identity">ID of user who last changed the file.</param>
        /// <param name="tfsFileLockingManager">TFS-based locking manager.</param>
        /// <param name="changeSetID">Changeset ID of the last item.</param>
        public SCExtendedItem(ExtendedItem extendedItem, string lastChangedBy, string comments, TeamFoundationIdentity identity, TfsFileCommonLockingManager tfsFileLockingManager, int changeSetID)
        {
            Helper.Log(LogLevel.Debug, "SCExtendedItem.SCExtendedItem::Start");
            Helper.Log(LogLevel.Debug, string.Format("SCExtendedItem.SCExtendedItem::Details are Changeset Id = {0} LastChangeBy = {1}", changeSetID, lastChangedBy));
            this.mExtendedItem = extendedItem;
            this.mLastChangedBy = lastChangedBy;
            this.mComments = comments;
            this.mIdentity = identity;
            this.mTfsFileLockingManager = tfsFileLockingManager;
            this.mLatestChangeSetID = changeSetID;
            // Maps the item type by name, so every member of the client's item type enum must also
            // exist in SCExtendedItemType or Parse throws.
            this.mItemType = (SCExtendedItemType)Enum.Parse(typeof(SCExtendedItemType), extendedItem.ItemType.ToString());
            Helper.Log(LogLevel.Debug, "SCExtendedItem.SCExtendedItem::End");
        }

        /// <summary>
        /// Return the lock owner for this ExtendedItem.SourceServerItem
        /// </summary>
        /// <returns></returns>
        private string GetLockOwner()
        {
            Helper.Log(LogLevel.Debug, "SCExtendedItem:GetLockOwner::Start");
            Helper.Log(LogLevel.Debug, "SCExtendedItem:GetLockOwner::Server Item is " + mExtendedItem.SourceServerItem);

            // This queries the locking manager on every call; LockOwner does not cache the result.
            string lockOwner = mTfsFileLockingManager.GetLockOwner(mExtendedItem.SourceServerItem);
            Helper.Log(LogLevel.Debug, "SCExtendedItem:GetLockOwner::Lock owner in redis is " + lockOwner);

            Helper.Log(LogLevel.Debug, "SCExtendedItem:GetLockOwner::End");
            
            return lockOwner;
        }

        #region IWIExtendedItem Members

        /// <summary>
        /// Gets or sets the date and time the item was checked in or shelved.
        /// </summary>
        /// <returns>
        /// The date and time of the last check-in or shelveset creation of the item.
        /// </returns>
        public DateTime CheckinDate
        {
            get
            {
                return this.mExtendedItem.CheckinDate;
            }

            set
            {
                this.mExtendedItem.CheckinDate = value;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the item is the latest version of the item.
        /// </summary>
        /// <returns>
        /// true if the item is at the latest version when it was retrieved; otherwise, false.
        /// </returns>
        public bool IsLatest
        {
            get
            {
                return this.mExtendedItem.IsLatest;
            }
        }

        /// <summary>
        /// Gets the id of the item.
        /// </summary>
        /// <returns>
        /// The id of the item.
        /// </returns>
        public int ItemId
        {
            get
            {
                return this.mExtendedItem.ItemId;
            }
        }

        /// <summary>
        /// Account name of the user that locked the file.
        /// </summary>
        public string LockOwner
        {
            get
            {
                // Computed on each read, so two reads in a row can differ if the lock changes in
                // between.
                return GetLockOwner();
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the item is locked by the TFS-based locking manager.
        /// The shouldGetLatest value is not used.
        /// </summary>
        /// <returns>
        /// true if item is locked; otherwise, false.
        /// </returns>
        public bool IsLocallyLocked(bool shouldGetLatest)
        {
            // The argument is ignored; true is always passed to the locking manager.
            return mTfsFileLockingManager.IsFileLocked(mExtendedItem.SourceServerItem, true);
        }

        /// <summary>
        /// Gets the server path (source control path) to the item.
        /// </summary>
        /// <returns>
        /// The server version control path to the item.
        /// </returns>
        public string SourceServerItem
        {
            get
            {
                return this.mExtendedItem.SourceServerItem;
            }
        }

        /// <summary>
        /// Gets the latest (server) version of the item.
        /// </summary>
        /// <returns>
        /// The version at the head of the branch (on the server).
        /// </returns>
        public int VersionLatest
        {
            get
            {
                return this.mExtendedItem.VersionLatest;
            }
        }

        /// <summary>
        /// Gets the local version number of the item.
        /// </summary>
        /// <returns>
        /// The latest local version associated with this workspace.
        /// </returns>
        public int VersionLocal
        {
            get
            {
                return this.mExtendedItem.VersionLocal;
            }
        }

        /// <summary>
        /// The account name of the user that checked in the item associated with this ChangeSet.
        /// </summary>
        public string LastChangedBy
        {
            get
            {
                return this.mLastChangedBy;
            }
        }

        /// <summary>
        /// The unique numeric id for the Changeset from which this ExtendedItem was created.
        /// It will contain -1 if this ExtendedItem was created independently of a Changeset.
        /// </summary>
        public int LatestChangeSetID
        {
            get
            {
                return this.mLatestChangeSetID;
            }
        }

        /// <summary>
        /// The latest changeset ID for the Changeset from which this ExtendedItem was created.
        /// </summary>
        public string LatestChangeSetGuid
        {
            get
            {
                // Returns the numeric changeset id as text, for example "35633", or "-1" when no
                // changeset was given.
                return this.mLatestChangeSetID.ToString();
            }
        }

        /// <summary>
        /// Comments associated with this item.
        /// </summary>
        public string Comments
        {
            get
            {
                return this.mComments;
            }
        }

        /// <summary>
        /// Type of item.
        /// </summary>
        public SCExtendedItemType ExtendedItemType
        {
            get { return mItemType; }
        }

        #endregion
    }
}
