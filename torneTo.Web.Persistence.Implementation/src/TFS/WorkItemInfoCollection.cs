using System.Collections;
using System.Collections.Generic;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// To maintain the collection of the work item info object
    /// </summary>
    internal class WorkItemInfoCollection : IWorkItemInfoCollection
    {

        //Member variable to store the collection of the work Item info object
        private List<IWorkItemInfo> mWorkItemInfos;

        /// <summary>
        /// Method to intialize the object of the work item info collection with the list with the
        /// object of the work item info
        /// </summary>
        /// <param name="workItemInfos"></param>
        internal WorkItemInfoCollection(List<IWorkItemInfo> workItemInfos) 
        {
            // The list is stored by reference; null is accepted here.
            mWorkItemInfos = workItemInfos;            
        }

        /// <summary>
        /// Indexer to retrieve a particular element from the list
        /// </summary>
        /// <param name="index">Index of the element to retrieve</param>
        /// <returns></returns>
        public IWorkItemInfo this[int index]
        {
            get
            {
                IWorkItemInfo wiInfo = null;
                // Only the indexer guards against a null list; Count and the enumerators throw on
                // it.
                if (mWorkItemInfos != null) 
                {
                    // A non-null list with a bad index still throws.
                    wiInfo =  mWorkItemInfos[index];
                }
                return wiInfo;
            }
        }

        public int Count
        {
            get 
            {
                // Throws when the collection was built with a null list.
                return mWorkItemInfos.Count;
            }
        }

        /// <summary>
        /// Method To get the enumerator for the list mWorkItemInfos
        /// </summary>
        /// <returns></returns>
        public IEnumerator<IWorkItemInfo> GetEnumerator()
        {
            return mWorkItemInfos.GetEnumerator();
        }

        /// <summary>
        /// Non-generic enumerator
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return mWorkItemInfos.GetEnumerator();
        }
    }
}
