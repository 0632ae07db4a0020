namespace Integration.TFS.TFS2017.Implementation
{
    using Microsoft.TeamFoundation.VersionControl.Client;
    using Torrarix.TfsClients.Api;


    /// <summary>
    /// SCPendingChange wraps the baseline tfs Api (Microsoft.TeamFoundation.VersionControl.Client.PendingChange),
    /// and provides implementation details of ISCPendingChange.
    /// </summary>
    internal class SCPendingChange : ISCPendingChange
    {
        private PendingChange mPendingChange;

        /// <summary>
        /// Creates a SCPendingChange given a VersionControl PendingChange object.
        /// </summary>
        /// <param name="pendingChange">
        /// The internal Microsoft.TeamFoundation.VersionControl.Client.PendingChange object that
        /// SCPendingChange wraps.
        /// </param>
        internal SCPendingChange(PendingChange pendingChange)
        {
            this.mPendingChange = pendingChange;
        }

        /// <summary>
        /// The Microsoft.TeamFoundation.VersionControl.Client.PendingChange that this object wraps.
        /// </summary>
        internal PendingChange PendingChangeInternal
        {
            get
            {
                return this.mPendingChange;
            }
        }

        /// <summary>
        /// The local file name associated with this pending change.
        /// </summary>
        public string LocalItem
        {
            get
            {
                return this.mPendingChange.LocalItem;
            }
        }

        /// <summary>
        /// The server file name associated with this pending change.
        /// </summary>
        public string ServerItem
        {
            get
            {
                return this.mPendingChange.ServerItem;
            }
        }

        #region IWIPendingChange Members

        /// <summary>
        /// The ChangeType of the PendingChange.  Note that if multiple
        /// changes have occurred the underlying VersionControl PendingChange object's 
        /// ChangeType would be an aggregate of the changes that occurred.
        /// </summary>		
        public ScChangeType ChangeType
        {
            get 
            {
                // A direct numeric cast, so ScChangeType must use the same flag values as the
                // client's ChangeType; combined flags pass through unchanged.
                return (ScChangeType)this.mPendingChange.ChangeType;
            }
        }

        /// <summary>
        /// Returns a localized string representing the ChangeType of the pending change.
        /// </summary>		
        public string GetLocalizedStringForChangeType()
        {
            // Uses the raw client change type, so the text can include flags that ScChangeType
            // does not name.
            return PendingChange.GetLocalizedStringForChangeType(this.mPendingChange.ChangeType);
        }

        #endregion
    }
}
