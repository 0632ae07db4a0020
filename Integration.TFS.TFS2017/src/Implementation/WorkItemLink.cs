/*
 * Exposes a TFS client WorkItemLink as read-only IWorkItemLink. Every member reads the wrapped
 * link on each access, with Name taken from the link type end's name.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;

namespace Integration.TFS.TFS2017.Implementation
{
    public class WorkItemLink : IWorkItemLink
    {
        /// <summary>
        /// Set only by the constructor; not checked for null, so a null link makes each member
        /// throw NullReferenceException on access.
        /// </summary>
        Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLink mItemLink;
        public WorkItemLink(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLink link)
        {
            mItemLink = link;
        }
        public System.DateTime AddedDate => mItemLink.AddedDate;

        public System.DateTime AddedDateUtc => mItemLink.AddedDateUtc;

        public System.DateTime RemovedDate => mItemLink.RemovedDate;

        /// <summary>
        /// Forwards the client's RemovedDateUtc under this interface's member name.
        /// </summary>
        public System.DateTime RemovedDateUTc => mItemLink.RemovedDateUtc;

        public int SourceId => mItemLink.SourceId;

        public int TargetId => mItemLink.TargetId;

        public bool IsNew => mItemLink.IsNew;

        /// <summary>
        /// Name of the link type end as seen from this link's source, not the name of the link type
        /// itself.
        /// </summary>
        public string Name => mItemLink.LinkTypeEnd.Name;

        public string AddedBy => mItemLink.AddedBy;

        public string RemovedBy => mItemLink.RemovedBy;
        public string Comment => mItemLink.Comment;
    }
}
