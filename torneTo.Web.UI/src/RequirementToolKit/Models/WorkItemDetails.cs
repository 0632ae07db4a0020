using System.Runtime.Serialization;

namespace torneTo.Web.UI.RequirementToolKit.Models
{
    /// <summary>
    /// Represents a WorkItemDetail
    /// </summary>
    [DataContract(Namespace = "", Name = "workItemDetails")]
    public class WorkItemDetails
    {
        /// <summary>
        /// Gets or sets the WorkItem's Revision Number
        /// </summary>
        [DataMember(Name = "workItemRevisionNumber")]
        public string WorkItemRevisionNumber { get; set; }

        /// <summary>
        /// Gets or sets the WorkItem's Id
        /// </summary>
        [DataMember(Name = "workItemId")]
        public string WorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the WorkItem's UpdateId
        /// </summary>
        [DataMember(Name = "workItemUpdateId")]
        public string WorkItemUpdateId { get; set; } // Work Item's Update Id.
    }
}
