/*
 * Presents a version control label through ISCVersionControlLabel, forwarding scalar properties to
 * the wrapped label and converting its item array into SCItem wrappers on demand.
 */
using System;

namespace Integration.TFS.TFS2017.Implementation
{
    using Microsoft.TeamFoundation.VersionControl.Client;
    using Torrarix.TfsClients.Api;

    internal class SCVersionControlLabel : ISCVersionControlLabel
    {
        private VersionControlLabel mVClabel;

        internal SCVersionControlLabel(VersionControlLabel vcLabel)
        {
            this.mVClabel = vcLabel;
        }

        internal VersionControlLabel VersionControlLabelInternal
        {
            get
            {
                return this.mVClabel;
            }
        }

        /// <summary>
        /// Allocates an array of the same length and wraps each element in order, so index i of the
        /// result corresponds to index i of the input; an empty input gives an empty array.
        /// </summary>
        private SCItem[] GetSCItem(Item[] items)
        {
            SCItem[] _items = new SCItem[items.Length];

            for (int i = 0; i < items.Length; ++i)
            {
                _items[i] = new SCItem(items[i]);
            }

            return _items;
        }

        #region IWIVersionControlLabel Members

        public Uri ArtifactUri
        {
            get 
            {
                return this.mVClabel.ArtifactUri;
            }
        }

        public string Comment
        {
            get
            {
                return this.mVClabel.Comment;
            }
        }

        /// <summary>
        /// Each read builds a fresh array of new wrappers from the label's current Items, so
        /// callers can modify the returned array without touching the label, and repeated reads are
        /// not reference-equal.
        /// </summary>
        public ISCItem[] Items
        {
            get 
            {
                ISCItem[] items = GetSCItem(this.mVClabel.Items);
                return items;
            }
        }

        public int LabelId
        {
            get 
            {
                return this.mVClabel.LabelId;
            }
        }

        public DateTime LastModifiedDate
        {
            get
            {
                return this.mVClabel.LastModifiedDate;
            }
        }

        public string Name
        {
            get
            {
                return this.mVClabel.Name;
            }
        }

        public string OwnerName
        {
            get
            {
                return this.mVClabel.OwnerName;
            }
        }

        public string Scope
        {
            get
            {
                return this.mVClabel.Scope;
            }
        }

        #endregion
    }
}
