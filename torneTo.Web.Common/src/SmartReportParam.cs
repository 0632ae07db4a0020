/*
 * Request tree for a report: each node names a work item with its revision and update ids and
 * holds its child nodes in Links.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "SmartReportParam", Namespace = "")]
    [System.Serializable]
    public class SmartReportParam
    {
        [DataMember(Name = "WorkItemId")]
        public int WorkItemId { get; set; }

        [DataMember(Name = "WorkItemRevisionId")]
        public int WorkItemRevisionId { get; set; }

        [DataMember(Name = "WorkItemUpdateId")]
        public int WorkItemUpdateId { get; set; }

        [DataMember(Name = "Links")]
        public List<SmartReportParam> Links { get; set; }

        /// <summary>
        /// IsLive is carried on every node, so a child's flag can differ from its parent's.
        /// </summary>
        [DataMember(Name = "isLive")]
        public bool IsLive { get; set; }
    }
}
