using torneTo.Web.Common;
using torneTo.Web.Persistence;

namespace torneTo.BAL.Models.SmartDocs
{
    /// <summary>
    /// Change to a parent-child link queued while a SmartDocs hierarchy is walked; Create names
    /// the same operation as Add (a new link made from the template data item).
    /// </summary>
    public enum SmartDocsHierarchyLinkOp
    {
        Add,
        Create = Add,
        Remove
    }

    /// <summary>
    /// One queued link change between a parent work item and a child of the document, applied
    /// after the walk by SmartDocsRepository.PerformSmartDocsHierarchyLinksOperation.
    /// </summary>
    public class SmartDocsHierarchyLinks
    {
        public SmartDocsHierarchyLinkOp LinkOperation { get; set; }

        public IServerElement ParentServerElement { get; set; }

        public IServerElement ChildServerElement { get; set; }

        public SmartDocsMetaInfo ChildMetaInfo { get; set; }

        public SmartDocsTemplateItem DataItem { get; set; }
    }
}
