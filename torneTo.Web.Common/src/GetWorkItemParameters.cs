using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Represents the get work item parameters.
    /// </summary>
    [DataContract(Name = "GetWorkItemParameters", Namespace = "")]
    [Serializable]
    public class GetWorkItemParameters
    {
        /// <summary>
        /// Gets or sets the work item id.
        /// </summary>
        [DataMember(Name = "WorkItemId")]
        public string? WorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the revision id of the work item.
        /// </summary>
        [DataMember(Name = "RevisionId")]
        public string? RevisionId { get; set; }

        /// <summary>
        /// Gets or sets the list of all work items(including child/First page child/second page child and beyond).
        /// </summary>
        [DataMember(Name = "ListForGetWorkItem")]
        public ReportWorkItemParametersCollection? ListForGetWorkItem { get; set; }
    }
}
