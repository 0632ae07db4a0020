/*
 * Pairs a work item with a collection of link info in two settable properties.
 */
using torneTo.BAL;

namespace torneTo.Web.Services
{
    public class AllLinkInfoParam
    {
        public WorkItemInfo WorkItemInfo { get; set; }
        public LinkInfoCollection LinkInfoCollection { get; set; }
    }
}
