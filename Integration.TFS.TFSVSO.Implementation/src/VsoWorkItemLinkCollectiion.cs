/*
 * Wraps a list of work item links and splits it by removal state. A link whose RemovedDate equals
 * DateTime.MaxValue is reported as added, any other value as deleted, and null entries are left
 * out of both views.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Integration.TFS.TFSVSO.Implementation
{
    class VsoWorkItemLinkCollectiion : Torrarix.TfsClients.Api.IWorkItemLinkCollectiion, IDisposable
    {
        private List<Torrarix.TfsClients.Api.IWorkItemLink> mWorkItemLinks;
        public VsoWorkItemLinkCollectiion(
            List<Torrarix.TfsClients.Api.IWorkItemLink> lstWorkItemLinks
            )
        {
            // Keeps the caller's list rather than a copy, so both views reflect later changes to
            // it.
            mWorkItemLinks = lstWorkItemLinks;
        }
        #region IWorkItemLinkCollectiion Members

        public IList<Torrarix.TfsClients.Api.IWorkItemLink> AddedWorkItemLinks
        {
            get
            {
                    // Builds a fresh list on each read, so changing the returned list does not
                    // touch the stored links.
                    List<Torrarix.TfsClients.Api.IWorkItemLink> linklist = (from c in mWorkItemLinks where (c != null) && (c.RemovedDate == DateTime.MaxValue) select c).ToList();
                    return linklist;
            }
        }

        public IList<Torrarix.TfsClients.Api.IWorkItemLink> DeletedWorkItemLinks
        {
            get
            {
                List<Torrarix.TfsClients.Api.IWorkItemLink> linklist = (from c in mWorkItemLinks where (c != null) && (c.RemovedDate != DateTime.MaxValue) select c).ToList();
                return linklist;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        #region IWorkItemLinkCollectiion Members


        /// <summary>
        /// Counts null entries too, so Count can exceed the combined size of the added and deleted
        /// lists.
        /// </summary>
        public int Count
        {
            get
            {
                return mWorkItemLinks.Count;
            }
        }

        #endregion

        #region IList<IWorkItemLink> Members

        public Torrarix.TfsClients.Api.IWorkItemLink this[int index]
        {
            get
            {
                return this.mWorkItemLinks[index];
            }
        }

        #endregion
    }
}
