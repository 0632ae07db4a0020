/*
 * Request shape for a smart report: one work item chosen by id, revision and update id, with child
 * requests nested recursively under the wire name "childrens", so a whole tree travels in one
 * object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "reviewMngtSmartReportParam", Namespace = "")]
    public class ReviewMngtSmartReportParam
    {
        [DataMember(Name = "id")]
        public int WorkItemId { get; set; }

        [DataMember(Name = "revisionId")]
        public int RevisionId { get; set; }

        [DataMember(Name = "updateId")]
        public int UpdateId { get; set; }

        [DataMember(Name = "childrens")]
        public List<ReviewMngtSmartReportParam> Links { get; set; }
    }

}
