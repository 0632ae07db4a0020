/*
 * Wraps a TFS client Hyperlink as IHyperLink. The public constructor builds a new client link from
 * a location, while the internal one wraps an existing link. Comment and IsLocked write through to
 * the client link; the rest are read from it.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Integration.TFS.TFS2017.Implementation
{
    internal class HyperLink : IHyperLink
    {
        private Microsoft.TeamFoundation.WorkItemTracking.Client.Hyperlink localLink;

        public HyperLink(string location)
        {
            localLink = new Microsoft.TeamFoundation.WorkItemTracking.Client.Hyperlink(location);
        }
        internal HyperLink(Microsoft.TeamFoundation.WorkItemTracking.Client.Hyperlink lnk)
        {
            localLink = lnk;
        }

        /// <summary>
        /// Gives adapter code the underlying client link, for example to add it to a work item's
        /// link collection.
        /// </summary>
        internal Microsoft.TeamFoundation.WorkItemTracking.Client.Hyperlink LocalLink { get { return localLink; } }

        /// <summary>
        /// Returns the name of the link's artifact link type, not the location.
        /// </summary>
        public string Name => localLink.ArtifactLinkType.Name;

        public string Comment { get { return localLink.Comment; } set { localLink.Comment = value; } }

        public bool IsNew => localLink.IsNew;

        public bool IsLocked { get { return localLink.IsLocked; } set { localLink.IsLocked = value; } }

        public string Location => localLink.Location;
    }
}
