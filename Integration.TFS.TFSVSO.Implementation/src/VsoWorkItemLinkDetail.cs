/*
 * Describes one link between two work items by wrapping a WorkItemLink and adding the link type's
 * reference name, title and topology as given by the caller.
 */
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;

namespace Integration.TFS.TFSVSO.Implementation
{
    public class VsoWorkItemLinkDetail : Torrarix.TfsClients.Api.IWorkItemLinkDetail
    {
        WorkItemLink mLinkInfo;
        public VsoWorkItemLinkDetail(WorkItemLink link, string linkTypeReferenceName, string linkTitle, string linkTopology)
        {
            this.mLinkInfo = link;
            this.LinkTitle = linkTitle;
            this.LinkTopology = linkTopology;
            this.LinkTypeReferenceName = linkTypeReferenceName;
        }
        /// <summary>
        /// Paired with LinkTypeId returning -1: no numeric type id is given to this class, so the
        /// link type is known only by LinkTypeReferenceName.
        /// </summary>
        public bool IsLinkTypeIdExist
        {
            get { return false; }
        }

        public int SourceId
        {
            get
            {
                // Source and target ids are read from the wrapped link's Source and Target
                // references on each access, not stored here.
                return this.mLinkInfo.Source.Id;
            }
        }

        public int TargetId
        {
            get
            {
                return this.mLinkInfo.Target.Id;
            }
        }

        public int LinkTypeId
        {
            get
            {
                return -1;
            }
        }

        public string LinkTypeReferenceName
        {
            get;
            private set;
        }

        public string LinkTitle
        {
            get;
            private set;
        }

        public bool IsLinkForward
        {
            get;
            private set;
        }

        public string LinkTopology
        {
            get;
            private set;
        }
    }
}
