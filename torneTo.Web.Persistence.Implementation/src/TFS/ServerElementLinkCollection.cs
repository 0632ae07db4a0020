using System;
using System.Collections.Generic;
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Wrapper around WorkItemLink object from TfsApi.
    /// </summary>
    public class ServerElementLinkCollection : IServerElementLinkCollection
    {
        Torrarix.TfsClients.Api.IWorkItemLinkCollectiion mWorkItemLinkCollectiion;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workItemLinkCollectiion">Any collection of WorkItemLink object (used in Tfs).</param>
        public ServerElementLinkCollection(Torrarix.TfsClients.Api.IWorkItemLinkCollectiion workItemLinkCollectiion)
        {
            mWorkItemLinkCollectiion = workItemLinkCollectiion;
        }

        /// <summary>
        /// Returns those links which are added latey (after the retreiving of work item)
        /// </summary>
        public IList<IServerElementLink> AddedWorkItemLinks
        {
            get
            {
                IList<IServerElementLink> list = new List<IServerElementLink>();

                // Each read builds a new list and wraps every added link afresh, so callers get a
                // snapshot and the wrappers are not shared between reads.
                foreach(var mInstance in mWorkItemLinkCollectiion.AddedWorkItemLinks)
                {
                    list.Add(new ServerElementLink(mInstance));
                }

                return list;
            }
        }

        /// <summary>
        /// Returns those links which are deleted latey (after the retreiving of work item)
        /// </summary>
        public IList<IServerElementLink> DeletedWorkItemLinks
        {
            get
            {
                IList<IServerElementLink> list = new List<IServerElementLink>();

                // Same as the added links: a fresh snapshot on every read.
                foreach (var mInstance in mWorkItemLinkCollectiion.DeletedWorkItemLinks)
                {
                    list.Add(new ServerElementLink(mInstance));
                }

                return list;
            }
        }

        /// <summary>
        /// Number of links (associated with a work item).
        /// </summary>
        public int Count
        {
            get
            {
                return mWorkItemLinkCollectiion.Count;
            }
        }

        /// <summary>
        /// Returns a link at <paramref name="index"/> position.
        /// </summary>
        /// <param name="index">Position at which link should be extracted </param>
        /// <returns>The requested link.</returns>
        public IServerElementLink this[int index]
        {
            get
            {
                // A new wrapper is made on each access, so two reads of one index do not give the
                // same object.
                return new ServerElementLink(mWorkItemLinkCollectiion[index]);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);

            // Dispose forces a full garbage collection on every call.
            GC.Collect();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(mWorkItemLinkCollectiion!=null)
                   mWorkItemLinkCollectiion.Dispose();
            }
        }

        #endregion
    }
}
