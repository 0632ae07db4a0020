using System.Collections.Generic;

namespace torneTo.Web.Common
{
    /// <summary>
    /// A work item built by the Word import: its type, properties, link to its parent and children.
    /// </summary>
    public class WorkItemMetaInfo
    {
        public WorkItemPropertyMetaInfo WorkItemType { get; set; }

        public List<WorkItemPropertyMetaInfo> Properties { get; set; } = new List<WorkItemPropertyMetaInfo>();

        public LinkTypeMetaInfo LinkTypeWithParent { get; set; }

        public WorkItemMetaInfoCollection Childern { get; set; } = new WorkItemMetaInfoCollection();
    }
}
