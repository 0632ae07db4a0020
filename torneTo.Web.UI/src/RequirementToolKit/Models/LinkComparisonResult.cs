namespace torneTo.Web.UI.RequirementToolKit.Models
{
    using System;
    using System.Runtime.Serialization;

    using UI.Models;

    /// <summary>
    /// Represents a task link comparison result.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "", Name = "LinkComparisonResult")]
    public class LinkComparisonResult
    {
        /// <summary>
        /// Gets or sets the name of the link type.
        /// </summary>
        [DataMember(Name = "LinkTypeName")]
        public string LinkTypeName { get; set; }

        /// <summary>
        /// Gets or sets the id of the linked task.
        /// </summary>
        [DataMember(Name = "TargetLinkWorkItemId")]
        public int TargetLinkWorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the properties of the linked task.
        /// </summary>
        [DataMember(Name = "TargetLinkWorkItemInfo")]
        public WorkItemInfo TargetLinkWorkItemInfo { get; set; }

        /// <summary>
        /// Gets or sets the task link comparison status.
        /// </summary>
        [DataMember(Name = "LinkComparisonStatus")]
        public LinkComparisonResultEnum LinkComparisonStatus { get; set; }

        /// <summary>
        /// Gets or sets the task link comments
        /// </summary>
        [DataMember(Name = "LinkComments")]
        public string LinkComments { get; set; }
    }
}
