using Torrarix.TfsClients.Api;
using Integration.TFS.TFS2017.Classes;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// TORNETO TFS Class : It combines both RelatedLink and HyperLink class for Torneto.
    /// </summary>
    class Link : ILink
    {
        /// <summary>
        /// Only one of localLink and virtualLink is set, depending on which constructor ran.
        /// </summary>
        Microsoft.TeamFoundation.WorkItemTracking.Client.Link localLink = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lnk">Link</param>
        internal Link(Microsoft.TeamFoundation.WorkItemTracking.Client.Link lnk)
        {
            localLink = lnk;
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="virtualWorkItem">Virtual work item</param>
        internal Link(VirtualWorkItem virtualWorkItem)
        {
            // With this constructor localLink stays null; Name, Comment, IsLocked and IsNew then
            // answer as the VirtualLink wrapper of the same work item does.
            virtualLink = virtualWorkItem;
            virtualLinkWrapper = new VirtualLink(virtualWorkItem);
        }

        VirtualWorkItem virtualLink = null;

        VirtualLink virtualLinkWrapper = null;


        /// <summary>
        /// Gets the Link assigned to this item.
        /// </summary>
        internal Microsoft.TeamFoundation.WorkItemTracking.Client.Link LocalLink
        {
            get { return localLink; }
        }

        #region ILink Members
        /// <summary>
        /// Gets the TORNETO TFS Link
        /// </summary>
        public object link
        {
            get
            {
                // The client link wins when present; the virtual work item is returned only for
                // virtual links.
                if (localLink == null)
                {
                    return virtualLink;
                }
                else
                {
                    return localLink;
                }
            }
        }

        /// <summary>
        /// Gets the name of the link.
        /// </summary>
        public string Name
        {
            // Reads through ArtifactLinkType, so a link without an artifact type throws here.
            get { return localLink == null ? virtualLinkWrapper.Name : localLink.ArtifactLinkType.Name; }
        }

        /// <summary>
        /// Gets the comments for the link.
        /// </summary>
        public string Comment
        {
            get { return localLink == null ? virtualLinkWrapper.Comment : localLink.Comment; }
            set { if (localLink == null) virtualLinkWrapper.Comment = value; else localLink.Comment = value; }
        }

        /// <summary>
        /// Gets the Locked status of a given link.
        /// </summary>
        public bool IsLocked
        {
            get { return localLink == null ? virtualLinkWrapper.IsLocked : localLink.IsLocked; }
            set { if (localLink == null) virtualLinkWrapper.IsLocked = value; else localLink.IsLocked = value; }
        }

        /// <summary>
        /// Gets the value signifying that the Link has changed and needs to be synchronized with the server.
        /// </summary>
        public bool IsNew
        {
            get { return localLink == null ? virtualLinkWrapper.IsNew : localLink.IsNew; }
        }
        #endregion //ILink Members
    }
}
