using System.Collections.Generic;
using System.Runtime.Serialization;
using torneTo.Web.Common;

namespace torneTo.BAL
{
    /// <summary>
    /// A work item at the revision the client holds; CompareWorkItemState sets StatusCode to whether it is still in sync with the server.
    /// </summary>
    [DataContract(Name = "WorkItemComparisionModel", Namespace = "")]
    public class WorkItemComparisionModel
    {
        [DataMember]
        public int WorkItemId { get; set; }

        [DataMember]
        public int SourceRevisionNumber { get; set; }

        [DataMember]
        public WAStatusCode StatusCode { get; set; }
    }

    [CollectionDataContract(Name = "WorkItemComparisionModelCollection", Namespace = "")]
    public class WorkItemComparisionModelCollection : List<WorkItemComparisionModel>
    {
    }
}
