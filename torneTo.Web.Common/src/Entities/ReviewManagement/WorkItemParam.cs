/*
 * Data contracts that name a work item together with a span of its history. WorkItemParam gives
 * the span as start and end Rev and Ver numbers. WorkItemWithStartToEndRev lists each Rev and Ver
 * value in StartToEndRev and StartToEndVer. Neither type checks that a start comes before its end.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.ReviewManagement
{
    [Serializable]
    [DataContract(Name = "WorkItemParam", Namespace = "")]
    public class WorkItemParam
    {
        [DataMember(Name = "workItemId")]
        public int WorkItemId { get; set; }
        [DataMember(Name = "workItemStartRev")]
        public int WorkItemStartRev { get; set; }
        [DataMember(Name = "workItemEndRev")]
        public int WorkItemEndRev { get; set; }
        [DataMember(Name = "workItemStartVer")]
        public int WorkItemStartVer { get; set; }
        [DataMember(Name = "workItemEndVer")]
        public int WorkItemEndVer { get; set; }
    }

    [Serializable]
    [DataContract(Name = "WorkItemWithStartToEndRev", Namespace = "")]
    public class WorkItemWithStartToEndRev
    {
        [DataMember(Name = "workItemId")]
        public int WorkItemId { get; set; }
        [DataMember(Name = "startToEndRev")]
        public System.Collections.Generic.List<int> StartToEndRev { get; set; }
        [DataMember(Name = "startToEndVer")]
        public System.Collections.Generic.List<int> StartToEndVer { get; set; }

    }
}
