/*
 * Wraps nodes of the work item query hierarchy from the work item tracking REST client as folder
 * and query objects. A folder sorts its node's children into queries and subfolders on every
 * GetQueries or GetSubFolders call, building new wrappers each time with no caching. When a child
 * folder reports children that did not arrive with it, the folder fetches that subtree with a
 * blocking request, using the stored connection parameters and project GUID. Each wrapper keeps a
 * reference to the folder that created it.
 */
using System;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.WebApi;
using Torrarix.TfsClients.Api;
using System.Collections.Generic;

namespace Integration.TFS.TFSVSO.Implementation
{
    internal class VsoWIQueryFolder : IWIQueryFolder
    {
        /// <summary>
        /// A null parent marks the root of the hierarchy; IsRootNode reads nothing else.
        /// </summary>
        private VsoWIQueryFolder _parent = null;
        private QueryHierarchyItem _queryFolder = null;
        /// <summary>
        /// Kept so that subfolders created below can open their own HTTP clients when they must
        /// load missing children.
        /// </summary>
        private TFSVSO.Classes.WITrackingHttpClientParam mWiTrackingHttpClientParam;

        private VsoGuids _mVsoGuids;

        internal VsoWIQueryFolder(QueryHierarchyItem queryFolder, VsoWIQueryFolder parent, TFSVSO.Classes.WITrackingHttpClientParam wiTrackingHttpClientParam, VsoGuids mVsoGuids)
        {
            _queryFolder = queryFolder;
            _parent = parent;
            this.mWiTrackingHttpClientParam = wiTrackingHttpClientParam;
            _mVsoGuids = mVsoGuids;
        }

        #region IQueryFolder Members

        /// <summary>
        /// Returns only the direct children of this node that are not folders; no request is made,
        /// so only children already loaded on the node appear.
        /// </summary>
        private IWIQueryItem[] GetQueryItems()
        {
            List<IWIQueryItem> queries = new List<IWIQueryItem>();
            // A HasChildren left unset by the server counts as no children.
            if (_queryFolder.HasChildren == true)
                if( _queryFolder.Children != null)
                    for (int i = 0; i < _queryFolder.Children.Count; i++)
                    {
                        // A child whose IsFolder is unset is kept as a query, so every child lands
                        // in exactly one of the two lists.
                        if (_queryFolder.Children[i].IsFolder.HasValue)
                            if (_queryFolder.Children[i].IsFolder.Value == true)
                                continue;
                        queries.Add(new VsoWIQueryItem(_queryFolder.Children[i], this));
                    }
            return queries.ToArray();
        }

        private IWIQueryFolder[] GetQueryFolders()
        {
            List<IWIQueryFolder> queryFolders = new List<IWIQueryFolder>();
            // Like GetQueryItems, an unset HasChildren or a null Children list yields an empty
            // array.
            if( _queryFolder.HasChildren ==true)
                if( _queryFolder.Children != null)
                    for (int i = 0; i < _queryFolder.Children.Count; i++)
                    {
                        if( _queryFolder.Children[i].IsFolder.HasValue)
                            if (_queryFolder.Children[i].IsFolder.Value == true)
                            {
                                // A folder child that says it has children but came without them
                                // is loaded again from the server before it is wrapped.
                                if (_queryFolder.Children[i].HasChildren.HasValue)
                                    if (_queryFolder.Children[i].HasChildren.Value == true)
                                        if (_queryFolder.Children[i].Children == null)
                                        {
                                            try
                                            {
                                                // A new client is built for each such child from the
                                                // stored base URI and credentials.
                                                var wiTrackingHttpClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                                                // QueryExpand.All with depth 2 returns the folder
                                                // with its children and their children; reading
                                                // Result blocks until the request ends and throws if
                                                // it failed.
                                                var res = wiTrackingHttpClient.GetQueryAsync(_mVsoGuids.ProjectGuid, _queryFolder.Children[i].Id.ToString(), Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.QueryExpand.All, 2, null, null);
                                                var q = res.Result;
                                                queryFolders.Add(new VsoWIQueryFolder(q, this, mWiTrackingHttpClientParam, _mVsoGuids));
                                                // Skips the add below so the unloaded node is not
                                                // wrapped as well.
                                                continue;
                                            }
                                            catch (Exception ex)
                                            {
                                                // On failure the folder is logged and left out of
                                                // the result; the unloaded node is not used in its
                                                // place.
                                                Helper.Log(torneTo.Web.Common.LogLevel.Fatal, ex);
                                                continue;
                                            }
                                        }
                                // Reached for folders whose children are already present, or that
                                // report none or leave HasChildren unset.
                                queryFolders.Add(new VsoWIQueryFolder(_queryFolder.Children[i], this, mWiTrackingHttpClientParam, _mVsoGuids));
                            }
               }
            return queryFolders.ToArray();
        }

        #endregion

        #region IWIQueryFolder Members

        public string Name
        {
            get { return _queryFolder.Name; }
        }

        public bool IsRootNode
        {
            get { return (_parent == null) ? true : false; }
        }

        public bool IsDeleted
        {
            get { return _queryFolder.IsDeleted; }
        }

        public string Path
        {
            get { return _queryFolder.Path; }
        }

        public Guid Id
        {
            get { return _queryFolder.Id; }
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

    internal class VsoWIQueryItem : IWIQueryItem
    {
        private VsoWIQueryFolder _parent;
        private QueryHierarchyItem _queryItem;

        /// <summary>
        /// The parent is the folder whose GetQueries built this item and is returned as Parent.
        /// </summary>
        internal VsoWIQueryItem(QueryHierarchyItem queryItem, VsoWIQueryFolder parent)
        {
            _queryItem = queryItem;
            _parent = parent;
        }

        #region IWIQueryItem Members

        public string Name
        {
            get { return _queryItem.Name; }
        }

        public Guid Id
        {
            get { return _queryItem.Id; }
        }

        public bool IsDeleted
        {
            get { return _queryItem.IsDeleted; }
        }

        public IWIQueryFolder Parent
        {
            get { return _parent; }
        }

        public string Path
        {
            get { return _queryItem.Path; }
        }

        public string QueryText
        {
            // The query's WIQL text as held on the node; no request is made to fetch it.
            get { return _queryItem.Wiql; }
        }

        #endregion

    }
}
