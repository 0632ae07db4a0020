/*
 * Copies the fields of one work item link detail into an object whose properties have private
 * setters, so later changes to the source are not reflected in it.
 */
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    public class ServerElementLinkDetail : IServerElementLinkDetail
    {
        public ServerElementLinkDetail(IWorkItemLinkDetail linkDetail)
        {
            // A null detail leaves every property at its default: SourceId, TargetId and
            // LinkTypeId read 0, IsLinkForward reads false, and the three strings read null.
            if (linkDetail == null)
            {
                return;
            }

            this.IsLinkForward = linkDetail.IsLinkForward;
            this.LinkTitle = linkDetail.LinkTitle;
            this.LinkTopology = linkDetail.LinkTopology;
            this.LinkTypeId = linkDetail.LinkTypeId;
            this.LinkTypeReferenceName = linkDetail.LinkTypeReferenceName;
            this.SourceId = linkDetail.SourceId;
            this.TargetId = linkDetail.TargetId;
        }

        public int SourceId { get; private set; }

        public int TargetId { get; private set; }

        public int LinkTypeId { get; private set; }

        public string LinkTypeReferenceName { get; private set; }

        public string LinkTitle { get; private set; }

        public bool IsLinkForward { get; private set; }

        public string LinkTopology { get; private set; }
    }
}
