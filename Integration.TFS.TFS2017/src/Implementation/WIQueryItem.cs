/*
 * Wraps a single work item query entry as IWIQueryItem, forwarding its name, id, deleted flag and
 * path and returning the folder wrapper that listed it as its parent.
 */
using System;

namespace Integration.TFS.TFS2017.Implementation
{
    using Microsoft.TeamFoundation.WorkItemTracking.Client;
    using Torrarix.TfsClients.Api;

    internal class WIQueryItem : IWIQueryItem
    {
        private QueryItem _queryItem;

        private WIQueryFolder _parent;

        internal WIQueryItem(QueryItem queryItem, WIQueryFolder parent)
        {
            this._queryItem = queryItem;
            this._parent = parent;
        }

        #region IWIQueryItem Members

        public string Name
        {
            get
            {
                return this._queryItem.Name;
            }
        }

        public Guid Id
        {
            get
            {
                return this._queryItem.Id;
            }
        }

        public bool IsDeleted
        {
            get
            {
                return this._queryItem.IsDeleted;
            }
        }

        /// <summary>
        /// Returns the WIQueryFolder given at construction, not a lookup on the underlying item.
        /// </summary>
        public IWIQueryFolder Parent
        {
            get
            {
                return this._parent;
            }
        }

        public string Path
        {
            get
            {
                return this._queryItem.Path;
            }
        }

        public string QueryText
        {
            get
            {
                // Only a QueryDefinition carries query text; for any other QueryItem subtype the
                // as-cast yields null and the null-conditional returns null instead of throwing.
                QueryDefinition queryDef = this._queryItem as QueryDefinition;

                return queryDef?.QueryText;
            }
        }

        #endregion

        
    }
}
