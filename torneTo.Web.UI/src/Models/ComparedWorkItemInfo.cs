using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// One work item as the work item panel shows a comparison of two of its versions: the basics and
    /// the fields as comparison markup, the links and attachments with their comparison status.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ComparedWorkItemInfo", Namespace = "")]
    public class ComparedWorkItemInfo
    {
        /// <summary>
        /// The DataMember names, not the property names, are what the client reads, so a property
        /// can be renamed but its Name must stay. Namespace is empty, so the elements carry no XML
        /// namespace.
        /// </summary>
        [DataMember(Name = "WorkItemId")]
        public int WorkItemId { get; set; }
        [DataMember(Name = "RevisionNumber")]
        public int RevisionNumber { get; set; }
        [DataMember(Name = "WorkItemUpdateId")]
        public int WorkItemUpdateId { get; set; }
        [DataMember(Name = "WorkItemTitle")]
        public string WorkItemTitle { get; set; }
        [DataMember(Name = "WorkItemType")]
        public string WorkItemType { get; set; }
        [DataMember(Name = "AssignedTo")]
        public string AssignedTo { get; set; }
        [DataMember(Name = "State")]
        public string State { get; set; }
        [DataMember(Name = "StateSecondValue")]
        public string StateSecondValue { get; set; }
        [DataMember(Name = "StateComparedString")]
        public string StateComparedString { get; set; }
        [DataMember(Name = "Reason")]
        public string Reason { get; set; }
        [DataMember(Name = "AreaPath")]
        public string AreaPath { get; set; }
        [DataMember(Name = "Iteration")]
        public string Iteration { get; set; }
        [DataMember(Name = "RevisedBy")]
        public string RevisedBy { get; set; }
        /// <summary>
        /// Dates travel as preformatted strings, so their format is set where the object is filled,
        /// not here.
        /// </summary>
        [DataMember(Name = "RevisedDate")]
        public string RevisedDate { get; set; }
        [DataMember(Name = "SecondRevisedDateTimeString")]
        public string SecondRevisedDateTimeString { get; set; }
        [DataMember(Name = "WorkItemPropertiesCollection")]
        public WorkItemPropertiesCollection WorkItemPropertiesCollection { get; set; }
        [DataMember(Name = "WorkItemsDirectLinkInfo")]
        public WorkItemDirectLinksInfo WorkItemsDirectLinkInfo { get; set; }
        [DataMember(Name = "Attachments")]
        public List<AttachmentInfo> Attachments { get; set; }
        [DataMember(Name = "WorkItemLayoutInfo")]
        public WorkItemLayoutInfo WorkItemLayoutInfo { get; set; }
        [DataMember(Name = "WorkItemDeleted")]
        public bool WorkItemDeleted { get; set; }
    }
}
