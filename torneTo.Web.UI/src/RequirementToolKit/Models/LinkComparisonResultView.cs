namespace torneTo.Web.UI.RequirementToolKit.Models
{
    using System;
    using System.Runtime.Serialization;

    using UI.Models;

    /// <summary>
    /// Result View Class for Link Comparison.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "", Name = "LinkComparisonResultView")]
    public class LinkComparisonResultView
    {
        /// <summary>
        /// Gets or sets the link comparison status string.
        /// </summary>
        [DataMember(Name = "LinkComparisonStatusString")]
        public string LinkComparisonStatusString { get; set; }

        /// <summary>
        /// Gets or sets the work item id.
        /// </summary>
        [DataMember(Name = "WorkItemId")]
        public string WorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the link type name.
        /// </summary>
        [DataMember(Name = "LinkTypeName")]
        public string LinkTypeName { get; set; }

        /// <summary>
        /// Gets or sets the work item title.
        /// </summary>
        [DataMember(Name = "WorkItemTitle")]
        public string WorkItemTitle { get; set; }

        /// <summary>
        /// Gets or sets the work item type.
        /// </summary>
        [DataMember(Name = "WorkItemType")]
        public string WorkItemType { get; set; }

        /// <summary>
        /// Gets or sets the work item state.
        /// </summary>
        [DataMember(Name = "WorkItemState")]
        public string WorkItemState { get; set; }

        /// <summary>
        /// Gets or sets the linked work item info.
        /// </summary>
        [DataMember(Name = "LinkedWorkItemInfo")]
        public WorkItemInfo LinkedWorkItemInfo { get; set; }

        /// <summary>
        /// Gets or sets the requirement link comments.
        /// </summary>
        [DataMember(Name = "LinkComments")]
        public string LinkComments { get; set; }
    }
}
