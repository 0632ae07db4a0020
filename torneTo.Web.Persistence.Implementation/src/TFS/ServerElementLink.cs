using System;
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Read-only view of a work item link. Every property reads through to the wrapped link when
    /// called, so values track the wrapped object.
    /// </summary>
    public class ServerElementLink : IServerElementLink
    {
        private IWorkItemLink mWorkItemLink = null;

        /// <summary>
        /// A null workItemLink is accepted here and surfaces as NullReferenceException on the first
        /// property read.
        /// </summary>
        public ServerElementLink(IWorkItemLink workItemLink)
        {
            mWorkItemLink = workItemLink;
        }
        /// <summary>
        /// The date the link was added
        /// </summary>
        public DateTime AddedDate
        {
            get { return mWorkItemLink.AddedDate; }
        }

        /// <summary>
        /// The local and UTC forms are both passed through as the wrapped link gives them. No
        /// conversion between them happens in this class.
        /// </summary>
        public DateTime AddedDateUtc
        {
            get { return mWorkItemLink.AddedDateUtc; }
        }

        /// <summary>
        /// The date the link was removed
        /// </summary>
        public DateTime RemovedDate
        {
            get { return mWorkItemLink.RemovedDate; }
        }

        /// <summary>
        /// Spelled as the wrapped member is spelled, which differs from AddedDateUtc above.
        /// </summary>
        public DateTime RemovedDateUTc
        {
            get { return mWorkItemLink.RemovedDateUTc; }
        }

        /// <summary>
        /// The ID of the source (start point) of the link
        /// </summary>
        public int SourceId
        {
            get { return mWorkItemLink.SourceId; }
        }

        /// <summary>
        /// The ID of the target (end point) of the link
        /// </summary>
        public int TargetId
        {
            get { return mWorkItemLink.TargetId; }
        }

        /// <summary>
        /// True if the link is new and not yet saved to the server
        /// </summary>
        public bool IsNew
        {
            get
            {
                return mWorkItemLink.IsNew;
            }
        }

        /// <summary>
        /// Name of the link
        /// </summary>
        public string Name
        {
            get { return mWorkItemLink.Name; }
        }

        /// <summary>
        /// identifier of the user who added the link
        /// </summary>
        public string AddedBy
        {
            get { return mWorkItemLink.AddedBy; }
        }

        /// <summary>
        /// identifier of the user who removed the link, always return empty value for Added links
        /// </summary>
        public string RemovedBy
        {
            get { return mWorkItemLink.RemovedBy; }
        }

        /// <summary>
        /// user-set comment associated to the link
        /// </summary>
        public string Comment
        {
            // Read-only here, whereas the hyperlink and related-link wrappers also let callers set
            // the comment.
            get { return mWorkItemLink.Comment; }
        }
    }
}
