using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Forwards every member to the wrapped hyperlink at call time, so nothing is cached and a
    /// Comment or IsLocked set here changes the wrapped object directly.
    /// </summary>
    public class ServerElementHyperLink : IServerElementHyperLink, ILink
    {
        private IHyperLink mHyperLink = null;
        public ServerElementHyperLink(IHyperLink hyperLink)
        {
            // A null hyperLink is not rejected here. It only fails with NullReferenceException on
            // the first member access other than this constructor.
            mHyperLink = hyperLink;
        }
        /// <summary>
        /// Location of the link links to
        /// </summary>
        public string Location
        {
            get
            {
                return mHyperLink.Location;
            }
        }

        /// <summary>
        /// Name of the link
        /// </summary>
        public string Name
        {
            get
            {
                return mHyperLink.Name;
            }
        }

        /// <summary>
        /// Comment associated to the link. Allows you to set the value.
        /// </summary>
        public string Comment
        {
            get
            {
                return mHyperLink.Comment;
            }
            set
            {
                mHyperLink.Comment = value;
            }
        }

        /// <summary>
        /// Whether the link is locked or not. Locked links cannot be deleted by users. Allows you to set the value.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return mHyperLink.IsLocked;
            }
            set
            {
                mHyperLink.IsLocked = value;
            }
        }

        /// <summary>
        /// True if the link is new and not yet saved to the server
        /// </summary>
        public bool IsNew
        {
            get
            {
                return mHyperLink.IsNew;
            }
        }
    }
}
