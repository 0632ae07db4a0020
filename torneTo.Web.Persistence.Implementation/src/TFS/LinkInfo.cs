/*
 * Holds one work item link: the related item's id, the link type, and info on both ends. The
 * setters are internal, so only this assembly fills them.
 */
namespace torneTo.Web.Persistence.Implementation.TFS
{
    public class LinkInfo : ILinkInfo
    {
        public int RelatedWorkItemId
        {
            get;
            internal set;
        }

        public string LinkType
        {
            get;
            internal set;
        }

        public IWorkItemInfo LinkedWorkItemInfo
        {
            get;
            internal set;
            
        }

        public IWorkItemInfo WorkItemInfo
        {
            get;
            internal set;

        }


    }
}
