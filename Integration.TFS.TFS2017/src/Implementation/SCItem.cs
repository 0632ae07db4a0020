/*
 * Exposes a version control Item through ISCItem by forwarding each read-only property to the
 * wrapped object, with no caching, so every read reflects that object's current values.
 */
using System;

namespace Integration.TFS.TFS2017.Implementation
{
    using Microsoft.TeamFoundation.VersionControl.Client;
    using Torrarix.TfsClients.Api;

    internal class SCItem : ISCItem
    {
        private Item mItem;

        /// <summary>
        /// The item is stored as given without a null check; a null surfaces as a
        /// NullReferenceException on the first property read.
        /// </summary>
        internal SCItem(Item item)
        {
            mItem = item;
        }

        /// <summary>
        /// Returns the same Item passed to the constructor, letting other code in this assembly
        /// reach members that ISCItem does not expose.
        /// </summary>
        internal Item ItemInternal
        {
            get
            {
                return this.mItem;
            }
        }

        #region IWIItem Members

        public Uri ArtifactUri
        {
            get 
            {
                return this.mItem.ArtifactUri;
            }
        }

        public int ChangesetId
        {
            get
            {
                return this.mItem.ChangesetId;
            }
        }

        public DateTime CheckinDate
        {
            get
            {
                return this.mItem.CheckinDate;
            }
        }

        public bool IsBranch
        {
            get
            {
                return this.mItem.IsBranch;
            }
        }

        public int ItemId
        {
            get
            {
                return this.mItem.ItemId;
            }
        }

        public string ServerItem
        {
            get
            {
                return this.mItem.ServerItem;
            }
        }

        #endregion
    }
}
