using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// TORNETO TFS Class : Work Item Link/Relation between two work items
    /// </summary>
    class RelatedLink : IRelatedLink
    {

        /// <summary>
        /// Always set by one of the constructors; every member reads it without a null check.
        /// </summary>
        Microsoft.TeamFoundation.WorkItemTracking.Client.RelatedLink localLink = null;

        private WIProject mWiProject;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="RelationWorkItemId"></param>
        /// <param name="wiProject"></param>
        public RelatedLink(int RelationWorkItemId, WIProject wiProject)
        {
            localLink = new Microsoft.TeamFoundation.WorkItemTracking.Client.RelatedLink(RelationWorkItemId);
            mWiProject = wiProject;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="linkTypeName"></param>
        /// <param name="RelationWorkItemId"></param>
        /// <param name="wiProject"></param>
        public RelatedLink(string linkTypeName, int RelationWorkItemId, WIProject wiProject)
        {
            Helper.IsNull(linkTypeName);
            // An unknown link type name gives a null end here, which goes straight to the
            // RelatedLink constructor.
            WorkItemLinkTypeEnd m_End = wiProject.GetLinkTypeEnd(linkTypeName);
            localLink = new Microsoft.TeamFoundation.WorkItemTracking.Client.RelatedLink(m_End, RelationWorkItemId);
            mWiProject = wiProject;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lnk"></param>
        /// <param name="wiProject"></param>
        internal RelatedLink(Microsoft.TeamFoundation.WorkItemTracking.Client.RelatedLink lnk, WIProject wiProject)
        {
            localLink = lnk;
            mWiProject = wiProject;
        }

        internal Microsoft.TeamFoundation.WorkItemTracking.Client.RelatedLink LocalLink
        {
            get { return localLink; }
        }

        #region RelatedLink Members
        /// <summary>
        /// Gets the name of the link.
        /// </summary>
        public string Name
        {
            // Names the end of the link type seen from this work item; ReverseName gives the
            // opposite end.
            get { return localLink.LinkTypeEnd.Name; }
        }

        /// <summary>
        /// Gets the comments for the link.
        /// </summary>
        public string Comment
        {
            get { return localLink.Comment; }
            set { localLink.Comment = value; }
        }

        /// <summary>
        /// Gets the value signifying that the Link has changed and needs to be synchronized with the server.
        /// </summary>
        public bool IsNew
        {
            get { return localLink.IsNew; }
        }

        /// <summary>
        /// Gets the Locked status of a given link.
        /// </summary>
        public bool IsLocked
        {
            get { return localLink.IsLocked; }
            set { localLink.IsLocked = value; }
        }
        #endregion

        #region IRelatedLink Members

        /// <summary>
        /// ID of the related work item.
        /// </summary>
        public int RelatedWorkItemId
        {
            get
            {
                return localLink.RelatedWorkItemId;
            }
        }

        /// <summary>
        /// Gets the name of the reciprocal relationship between the related work item and the related
        /// work item.
        /// </summary>
        public string ReverseName
        {
            get
            {
                return localLink.LinkTypeEnd.OppositeEnd.Name;
            }
        }
        #endregion
    }
}
