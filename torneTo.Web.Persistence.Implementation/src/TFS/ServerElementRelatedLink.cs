using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Wraps a link to another work item. Link-level members go through the library's link
    /// interface, while ReverseName and RelatedWorkItemId come from the related-link type itself.
    /// </summary>
    public class ServerElementRelatedLink : IServerElementRelatedLink, ILink
    {
        private IRelatedLink mRelatedLink = null;

        /// <summary>
        /// A null relatedLink is not rejected. The first member access then throws
        /// NullReferenceException.
        /// </summary>
        public ServerElementRelatedLink(IRelatedLink relatedLink)
        {
            mRelatedLink = relatedLink;
        }

        /// <summary>
        /// Name of the link
        /// </summary>
        public string Name
        {
            get
            {
                return mRelatedLink.Name;
            }
        }

        /// <summary>
        /// Comment associated to the link. Allows you to set the value.
        /// </summary>
        public string Comment
        {
            get
            {
                return mRelatedLink.Comment;
            }
            set
            {
                mRelatedLink.Comment = value;
            }
        }
        /// <summary>
        /// Whether the link is locked or not. Locked links cannot be deleted by users. Allows you to set the value.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return mRelatedLink.IsLocked;
            }
            set
            {
                mRelatedLink.IsLocked = value;
            }
        }

        /// <summary>
        /// True if the link is new and not yet saved to the server
        /// </summary>
        public bool IsNew
        {
            get
            {
                return mRelatedLink.IsNew;
            }
        }

        /// <summary>
        /// Can be null if not a reciprocal link
        /// </summary>
        public string ReverseName
        {
            get { return mRelatedLink.ReverseName; }
        }

        public int RelatedWorkItemId
        {
            get { return mRelatedLink.RelatedWorkItemId; }
        }
    }
}
