/*
 * Supplies read-only collections that allow indexing and enumeration over lists of baselines,
 * comparison results, link and revision infos, and query folders and items. Each collection keeps
 * the list it is given, not a copy, so later changes to that list show through Count, the indexers
 * and enumeration. The baseline collection adds lookup by label. The query collections add lookup
 * by Guid and wrap each client-library folder or item in a new WIQueryFolder or WIQueryItem on
 * every access, so the same element gives a different object each time.
 */
using System;
using System.Collections.Generic;
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    #region TFS
    #region TFS-Baseline
    #region AttachmentComparisonResult
  
    /// <summary>
    /// Offers only an indexer, Count and enumeration; an index out of range throws
    /// ArgumentOutOfRangeException from the list.
    /// </summary>
    internal class AttachmentComparisonResultCollection : IAttachmentComparisonResultCollection
    {
        private List<IAttachmentComparisonResult> mAttachmentComparisonResult;

        internal AttachmentComparisonResultCollection(List<IAttachmentComparisonResult> mAttachmentComparisonResult)
        {
            // Stores the caller's list by reference.
            this.mAttachmentComparisonResult = mAttachmentComparisonResult;
        }

        public IAttachmentComparisonResult this[int index]
        {
            get { return mAttachmentComparisonResult[index]; }
        }

        public int Count
        {
            get { return mAttachmentComparisonResult.Count; }
        }


        public System.Collections.Generic.IEnumerator<IAttachmentComparisonResult> GetEnumerator()
        {
            return mAttachmentComparisonResult.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mAttachmentComparisonResult.GetEnumerator();
        }
    }

    #endregion

    internal class BaselineCollection : IBaselineCollection
    {
        private List<IBaseline> mBaselines;

        internal BaselineCollection(List<IBaseline> lstBaselines)
        {
            this.mBaselines = lstBaselines;
        }

        /// <summary>
        /// Returns the first baseline whose label equals the argument under ordinal, case-sensitive
        /// string ==, or null when none matches; with labels "Rel1" and "rel1", looking up "rel1"
        /// returns the second.
        /// </summary>
        public IBaseline this[string label] => mBaselines.Find(baseline => baseline.BaselineLabel == label);

        /// <summary>
        /// Unlike the label lookup, an unknown index throws instead of returning null.
        /// </summary>
        public IBaseline this[int index] => mBaselines[index];

        public int Count
        {
            get { return mBaselines.Count; }
        }


        public System.Collections.Generic.IEnumerator<IBaseline> GetEnumerator()
        {
            return mBaselines.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mBaselines.GetEnumerator();
        }
    }

    /// <summary>
    /// Same pattern as the attachment collection: the list passed in is kept and read through
    /// directly.
    /// </summary>
    internal class BaselineWorkItemComparisonResultCollection : IBaselineWorkItemComparisonResultCollection
    {
        private List<IBaselineWorkItemComparisonResult> mBaselineWorkItemComparisonResults;
        internal BaselineWorkItemComparisonResultCollection(List<IBaselineWorkItemComparisonResult> mBaselineWorkItemComparisonResultList)
        {
            this.mBaselineWorkItemComparisonResults = mBaselineWorkItemComparisonResultList;
        }

        public IBaselineWorkItemComparisonResult this[int index]
        {
            get { return mBaselineWorkItemComparisonResults[index];  }
        }

        public int Count
        {
            get { return mBaselineWorkItemComparisonResults.Count; }
        }
     
        public System.Collections.Generic.IEnumerator<IBaselineWorkItemComparisonResult> GetEnumerator()
        {
            return mBaselineWorkItemComparisonResults.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mBaselineWorkItemComparisonResults.GetEnumerator();
        }
    }
    #endregion



    #region ILinkInfoCollection

    /// <summary>
    /// The class is public but its constructor is internal, so only this assembly can create
    /// instances.
    /// </summary>
    public class LinkInfoCollection : ILinkInfoCollection
    {
        private List<ILinkInfo> mlinkInfos;

        internal LinkInfoCollection(List<ILinkInfo> linkInfos)
        {
            mlinkInfos = linkInfos;
        }

        public ILinkInfo this[int index]
        {
            get
            {
                ILinkInfo linkInfo = null;
                // A null list makes the indexer return null instead of throwing; with a non-null
                // list, an index out of range still throws.
                if (mlinkInfos != null)
                {
                    linkInfo = mlinkInfos[index];
                }
                return linkInfo;
            }
        }

        public int Count { get { return mlinkInfos.Count; } }

        public System.Collections.Generic.IEnumerator<ILinkInfo> GetEnumerator()
        {
            return mlinkInfos.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mlinkInfos.GetEnumerator();
        }
    }
    #endregion
    #region IRevisionInfoCollection

    internal class RevisionInfoCollection : IRevisionInfoCollection
    {
        private List<IRevisionInfo> mRevisionInfos;

        internal RevisionInfoCollection(List<IRevisionInfo> revisionInfos)
        {
            mRevisionInfos = revisionInfos;
        }

        public IRevisionInfo this[int index]
        {
            get
            {
                IRevisionInfo revisionInfo = null;
                // Same guard as LinkInfoCollection: a null list gives null, and an out-of-range
                // index on a real list still throws.
                if (mRevisionInfos != null)
                {
                    revisionInfo = mRevisionInfos[index];
                }
                return revisionInfo;
               
            }
        }

        public int Count { get { return mRevisionInfos.Count; } }

        public System.Collections.Generic.IEnumerator<IRevisionInfo> GetEnumerator()
        {
            return mRevisionInfos.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mRevisionInfos.GetEnumerator();
        }
    }
    #endregion
    #region Comparison Interface Implementation

    #region FieldComparisonResultCollection
  
    /// <summary>
    /// Read-only view over the field comparison results it is given.
    /// </summary>
    internal class FieldComparisonResultCollection : IFieldComparisonResultCollection
    {
        private List<IFieldComparisonResult> mFieldComparisonResult;

        internal FieldComparisonResultCollection(List<IFieldComparisonResult> mFieldComparisonResult)
        {
            this.mFieldComparisonResult = mFieldComparisonResult;
        }

        public IFieldComparisonResult this[int index]
        {
            get { return mFieldComparisonResult[index]; }
        }

        public int Count
        {
            get { return mFieldComparisonResult.Count; }
        }


        public System.Collections.Generic.IEnumerator<IFieldComparisonResult> GetEnumerator()
        {
            return mFieldComparisonResult.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mFieldComparisonResult.GetEnumerator();
        }
    }

    #endregion

    #region LinkComparisonResultCollection
  
    /// <summary>
    /// Read-only view over the link comparison results it is given.
    /// </summary>
    internal class LinkComparisonResultCollection : ILinkComparisonResultCollection
    {
        private List<ILinkComparisonResult> mLinkComparisonResult;

        internal LinkComparisonResultCollection(List<ILinkComparisonResult> mLinkComparisonResult)
        {
            this.mLinkComparisonResult = mLinkComparisonResult;
        }

        public ILinkComparisonResult this[int index]
        {
            get { return mLinkComparisonResult[index]; }
        }

        public int Count
        {
            get { return mLinkComparisonResult.Count; }
        }


        public System.Collections.Generic.IEnumerator<ILinkComparisonResult> GetEnumerator()
        {
            return mLinkComparisonResult.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mLinkComparisonResult.GetEnumerator();
        }
    }

    #endregion
    #endregion
    #region Query
    /// <summary>
    /// Stores client-library query folders and hands out WIQueryFolder wrappers for them.
    /// </summary>
    internal class WIQueryFolderCollection : IWIQueryFolderCollection
    {
        private List<Torrarix.TfsClients.Api.IWIQueryFolder> mQueryFolders;

        internal WIQueryFolderCollection(List<Torrarix.TfsClients.Api.IWIQueryFolder> queryItems)
        {
            mQueryFolders = queryItems;
        }

        public IWIQueryFolder this[Guid id]
        {
            // When no folder has the id, Find yields null and null is returned.
            get
            {
                // Compares Guids by value and takes the first folder with a matching Id.
                var queryFolder = mQueryFolders.Find(query => query.Id == id);
                // A new wrapper is made on every call, so two lookups of the same id give
                // different objects; compare them by Id, not by reference.
                return queryFolder == null ? null : new WIQueryFolder(queryFolder);
            }
        }

        public IWIQueryFolder this[int index]
        {
            // Also wraps on each access, and an out-of-range index throws from the list.
            get { return new WIQueryFolder(mQueryFolders[index]); }
        }

        public int Count
        {
            get { return mQueryFolders.Count; }
        }

        /// <summary>
        /// Wraps every folder before enumerating, so each enumeration costs one new wrapper per
        /// folder and sees the list as it was when this method was called.
        /// </summary>
        public System.Collections.Generic.IEnumerator<IWIQueryFolder> GetEnumerator()
        {
            List<IWIQueryFolder> queryFolders = new List<IWIQueryFolder>();
            for (int i = 0; i < this.mQueryFolders.Count; i++)
            {
                queryFolders.Add(new WIQueryFolder(mQueryFolders[i]));
            }

            return queryFolders.GetEnumerator();
        }

        /// <summary>
        /// Builds the same snapshot of wrappers as the generic enumerator.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            List<IWIQueryFolder> queryFolders = new List<IWIQueryFolder>();
            for (int i = 0; i < this.mQueryFolders.Count; i++)
            {
                queryFolders.Add(new WIQueryFolder(mQueryFolders[i]));
            }

            return queryFolders.GetEnumerator();
        }
    }

    /// <summary>
    /// Mirrors WIQueryFolderCollection for client-library query items wrapped in WIQueryItem.
    /// </summary>
    internal class WIQueryItemCollection : IWIQueryItemCollection
    {
        private List<Torrarix.TfsClients.Api.IWIQueryItem> mQueryItems;

        internal WIQueryItemCollection(List<Torrarix.TfsClients.Api.IWIQueryItem> queryItems)
        {
            mQueryItems = queryItems;
        }

        /// <summary>
        /// The id lookup is reachable only through the interface, and a missing id returns null.
        /// </summary>
        IWIQueryItem IWIQueryItemCollection.this[Guid id]
        {
            get
            {
                // Guid value comparison, first match only.
                var queryItem = mQueryItems.Find(query => query.Id == id);
                return queryItem == null ? null : new WIQueryItem(queryItem);
            }
        }

        /// <summary>
        /// Unlike the id lookup, this indexer is public on the class and returns a new WIQueryItem
        /// on each call.
        /// </summary>
        public IWIQueryItem this[int index]
        {
            get { return new WIQueryItem(mQueryItems[index]); }
        }

        public int Count
        {
            get { return mQueryItems.Count; }
        }

        /// <summary>
        /// Wraps every item up front, so the enumeration is a snapshot and never runs over the
        /// stored list directly.
        /// </summary>
        public System.Collections.Generic.IEnumerator<IWIQueryItem> GetEnumerator()
        {
            List<IWIQueryItem> queryItems = new List<IWIQueryItem>();
            for (int i = 0; i < this.mQueryItems.Count; i++)
            {
                queryItems.Add(new WIQueryItem(mQueryItems[i]));
            }

            return queryItems.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            List<IWIQueryItem> queryItems = new List<IWIQueryItem>();
            for (int i = 0; i < this.mQueryItems.Count; i++)
            {
                queryItems.Add(new WIQueryItem(mQueryItems[i]));
            }

            return queryItems.GetEnumerator();
        }
    }
    #endregion
    #endregion
}
