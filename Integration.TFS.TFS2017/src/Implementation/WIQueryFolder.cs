/*
 * Wraps a work item query folder as IWIQueryFolder and splits its direct children into two arrays:
 * subfolders become WIQueryFolder instances and every other entry becomes a WIQueryItem. Each
 * child receives this wrapper as its parent, so a WIQueryItem can walk back up to the folder it
 * was read from. The split is recomputed on every call, so results follow the current contents of
 * the underlying folder and are new objects each time.
 */
using System;
using System.Collections.Generic;

namespace Integration.TFS.TFS2017.Implementation
{
    using Microsoft.TeamFoundation.WorkItemTracking.Client;
    using Torrarix.TfsClients.Api;

    internal class WIQueryFolder : IWIQueryFolder
    {
        private QueryFolder _queryFolder;

        private WIQueryFolder _parent;

        /// <summary>
        /// The parent argument is stored as given; GetQueryFolders passes this instance so nested
        /// folders keep a link to the one that listed them.
        /// </summary>
        internal WIQueryFolder(QueryFolder queryFolder, WIQueryFolder parent)
        {
            this._queryFolder = queryFolder;
            this._parent = parent;
        }

        private IWIQueryItem[] GetQueryItems()
        {
            List<IWIQueryItem> items = new List<IWIQueryItem>();
            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.QueryItem i in this._queryFolder)
            {
                // Anything that is not a QueryFolder, such as a QueryDefinition, is treated as a
                // query.
                if (!(i is Microsoft.TeamFoundation.WorkItemTracking.Client.QueryFolder))
                {
                    items.Add(new WIQueryItem(i, this));
                }
            }
            return items.ToArray();
        }

        private IWIQueryFolder[] GetQueryFolders()
        {
            List<IWIQueryFolder> folders = new List<IWIQueryFolder>();
            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.QueryItem i in this._queryFolder)
            {
                if (i is Microsoft.TeamFoundation.WorkItemTracking.Client.QueryFolder)
                {
                    folders.Add(new WIQueryFolder((Microsoft.TeamFoundation.WorkItemTracking.Client.QueryFolder)i, this));
                }
            }
            return folders.ToArray();
        }

        #region IWIQueryFolder Members

        public string Name
        {
            get
            {
                return this._queryFolder.Name;
            }
        }

        public bool IsRootNode
        {
            get
            {
                return this._queryFolder.IsRootNode;
            }
        }

        public bool IsDeleted
        {
            get
            {
                return this._queryFolder.IsDeleted;
            }
        }

        public string Path
        {
            get
            {
                return this._queryFolder.Path;
            }
        }

        public Guid Id
        {
            get
            {
                return this._queryFolder.Id;
            }
        }

        public IWIQueryFolder[] GetSubFolders()
        {
            return GetQueryFolders();
        }

        public IWIQueryItem[] GetQueries()
        {
            return GetQueryItems();
        }

        #endregion
    }
}
