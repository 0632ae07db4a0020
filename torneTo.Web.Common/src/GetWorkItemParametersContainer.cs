using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Represents the get work item parameters.
    /// </summary>
    [DataContract(Name = "GetWorkItemParametersContainer", Namespace = "")]
    [Serializable]
    public class GetWorkItemParametersContainer
    {
        /// <summary>
        /// Gets or sets the list of all work items(including child/First page child/second page child and beyond).
        /// </summary>
        [DataMember(Name = "ListForGetWorkItem")]
        public ReportWorkItemParametersCollection? ListForGetWorkItem { get; set; }
    }
}
