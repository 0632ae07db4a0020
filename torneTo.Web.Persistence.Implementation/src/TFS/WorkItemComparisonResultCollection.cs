using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Read-only view over the list passed in. The list is not copied, so later changes by the
    /// caller show through here, and a null list fails on first use.
    /// </summary>
    internal class WorkItemComparisonResultCollection : IWorkItemComparisonResultCollection
    {
        //Member variable to store the collection of the work Item comparison object
        private List<IWorkItemComparisonResult> mWorkItemComparisonResult = null;

        /// <summary>
        /// Method to intialize the object of the work item comparison result collection with the list
        /// of the work item comparison result objects
        /// </summary>
        /// <param name="workItemComparisonResults"></param>
        internal WorkItemComparisonResultCollection(List<IWorkItemComparisonResult> workItemComparisonResults)
        {
            // Keeps the caller's list reference as is; no copy and no null check.
            mWorkItemComparisonResult = workItemComparisonResults;
        }

        /// <summary>
        /// Indexer to retrieve a particular element from the list
        /// </summary>
        /// <param name="index">Index of the element to retrieve</param>
        /// <returns></returns>
        public IWorkItemComparisonResult this[int index] 
        {
            get
            {
                // Out-of-range indexes throw from List, not a null result.
                return mWorkItemComparisonResult[index];
            }
        }

        public int Count 
        {
            get
            {
                return mWorkItemComparisonResult.Count;
            }
        }


        /// <summary>
        /// Method To get the enumerator for the list mWorkItemComparisonResult
        /// </summary>
        /// <returns></returns>
        public IEnumerator<IWorkItemComparisonResult> GetEnumerator()
        {
            // Enumerating while the caller changes the shared list throws on the next MoveNext.
            return mWorkItemComparisonResult.GetEnumerator();
        }

        /// <summary>
        /// Non-generic enumerator
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return mWorkItemComparisonResult.GetEnumerator();
        }
    }
}
