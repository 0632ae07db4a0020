/*
 * Adapts a TFS client WorkItemLinkCollection to IWorkItemLinkCollectiion. The constructor stores
 * the collection and caches its count once, so Count reports that snapshot even if links are later
 * added or removed. The added and deleted views and the index lookup wrap client links in new
 * WorkItemLink objects on each call. Dispose drops the collection reference and zeroes the count.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using System;
using System.Collections.Generic;

namespace Integration.TFS.TFS2017.Implementation
{
    internal class WorkItemLinkCollectiion : IWorkItemLinkCollectiion
    {
        Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkCollection mLinks;
        /// <summary>
        /// Snapshot taken in the constructor and reset to 0 by Dispose; never refreshed in between.
        /// </summary>
        int mLinksCount;

        public WorkItemLinkCollectiion(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkCollection workItemLinks)
        {
            try
            {
                mLinks = workItemLinks;
                // For a null argument the Count read throws; the exception is logged, mLinks stays
                // null and the count stays 0.
                mLinksCount = workItemLinks.Count;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        public IList<IWorkItemLink> AddedWorkItemLinks
        {
            get
            {
                // A new list is built on every access, so callers can modify it without affecting
                // the client collection.
                IList<IWorkItemLink> itemLinks = new List<IWorkItemLink>();
                foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLink item in mLinks.AddedLinks)
                {
                    itemLinks.Add(new WorkItemLink(item));
                }
                return itemLinks;
            }
        }
       
        public IList<IWorkItemLink> DeletedWorkItemLinks
        {
            get
            {
                IList<IWorkItemLink> itemLinks = new List<IWorkItemLink>();
                foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLink item in mLinks.DeletedLinks)
                {
                    itemLinks.Add(new WorkItemLink(item));
                }
                return itemLinks;
            }
        }

        public int Count
        {
            get
            {
                return mLinksCount;
            }
        }

        public IWorkItemLink this[int index]
        {
            get
            {
                // Index range checks are left to the client collection; each call returns a fresh
                // wrapper.
                IWorkItemLink workItemLink = new WorkItemLink(mLinks[index]);
                return workItemLink;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            // Besides releasing references, Dispose forces a full garbage collection on every
            // call.
            GC.Collect();
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After this, Count reports 0 and the link accessors have no collection left to
                // read from.
                mLinks = null;
                mLinksCount = 0;
            }
        }
    }
}
