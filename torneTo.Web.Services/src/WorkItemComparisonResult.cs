using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using System.Runtime.Serialization;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Data conract for exchange on Work item value comparison
    /// </summary>
    [DataContract(Name = "WorkItemComparisonResult", Namespace = "")]
    public class WorkItemComparisonResult
    {
        /// <summary>
        /// definition of first work item that need to be compared
        /// </summary>
        [DataMember(Name = "FirstWorkItem")]
        public WorkItemInfo FirstWorkItem { get; set; }

        /// <summary>
        /// definition of second work item that need to be compared
        /// </summary>
        [DataMember(Name = "SecondWorkItem")]
        public WorkItemInfo SecondWorkItem { get; set; }

        /// <summary>
        /// List of field comparison results for the comparison execution
        /// </summary>
        [DataMember(Name = "FieldComparisonResultList")]
        public FieldComparisonResultCollection FieldComparisonResultList { get; set; }

        /// <summary>
        /// List of attachment comparison results for the comparison execution
        /// </summary>
        [DataMember(Name = "AttachmentComparisonResultList")]
        public AttachmentComparisonResultCollection AttachmentComparisonResultList { get; set; }

        /// <summary>
        /// List of link comparison results for the comparison execution
        /// </summary>
        [DataMember(Name = "LinkComparisonResultList")]
        public LinkComparisonResultCollection LinkComparisonResultList { get; set; }


        /// <summary>
        /// Latest revision number of the first work item
        /// </summary>
        [DataMember(Name = "FirstWILatestRevisionNumber")]
        public int FirstWILatestRevisionNumber { get; set; }

        /// <summary>
        /// Work Item comparison Result Status option(if baseline comparision)
        /// </summary>
        [DataMember(Name = "WorkItemComparisonStatus")]
        public WorkItemComparisonResultEnum WorkItemComparisonStatus { get; set; }

        /// <summary>
        /// Work Item Basics comparison Result (if baseline comparision)
        /// </summary>
        [DataMember(Name = "WorkItemBasicsComparisonResultProp")]
        public WorkItemBasicsComparisonResult WorkItemBasicsComparisonResultProp { get; set; }

        /// <summary>
        /// Work Item deleted status (if baseline comparision)
        /// </summary>
        [DataMember(Name = "isWorkItemDeleted")]
        public bool IsWorkItemDeleted { get; set; }
        /// <summary>
        /// Gets or sets the work item layout information
        /// </summary>
        [DataMember(Name = "workItemLayoutInfo")]

        public WorkItemLayoutInfo WorkItemLayoutInfo { get; set; }
    }
}
