/*
 * Wraps a VirtualWorkItem as an ILink and keeps the item private; Name and IsNew are read-only,
 * while Comment and IsLocked can be set.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;

namespace Integration.TFS.TFS2017.Classes
{
    public class VirtualLink : ILink
    {

        private VirtualWorkItem localLink;

        public VirtualLink(VirtualWorkItem localLink)
        {
            this.localLink = localLink;
        }

        public string Name { get; }
        public string Comment { get; set; }
        public bool IsLocked { get; set; }
        public bool IsNew { get; }
    }
}
