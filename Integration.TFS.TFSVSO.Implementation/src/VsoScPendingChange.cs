/*
 * Exposes a wrapped TfvcChangeEx as an ISCPendingChange, giving its local and server paths and
 * translating its change type by name into ScChangeType.
 */
using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using System;

namespace Integration.TFS.TFSVSO.Implementation
{
    class VsoScPendingChange : Torrarix.TfsClients.Api.ISCPendingChange
    {
        #region internal
        private TfvcChangeEx mTfvcChange;
        internal VsoScPendingChange(TfvcChangeEx tfvcChange)
        {
            mTfvcChange = tfvcChange;
        }

        internal TfvcChangeEx TfvcChangeInternal
        {
            get
            {
                return mTfvcChange;
            }
        }
        #endregion internal

        public string LocalItem
        {
            get { return mTfvcChange.LocalPath; }
        }

        public string ServerItem
        {
            get { return mTfvcChange.Item.Path; }
        }

        public ScChangeType ChangeType
        {
            get
            {
                ScChangeType retValue = ScChangeType.NoChange;
                // Enum.TryParse matches names ignoring case; when no name matches, it writes the
                // zero value of ScChangeType, overwriting the preset NoChange.
                Enum.TryParse<ScChangeType>(mTfvcChange.ChangeType.ToString(), true, out retValue);
                return retValue;
            }
        }

        public string GetLocalizedStringForChangeType()
        {
            // No localized text is produced for any change type.
            return string.Empty;
        }
    }
}
