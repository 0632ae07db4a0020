/*
 * Summary of one work item under review. It holds the id, title, type, progress, assignee and
 * colour, the revision and update numbers of the item and of the review response, and whether the
 * current user has responded or is an approver. The deleted state is not stored; it is read
 * through the attached SmartDocsSection. The review status, reviewer summary and layout info feed
 * the status and work item icons.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{

    [Serializable()]
    [DataContract(Name = "ReviewResponseItemInfo ", Namespace = "")]
    public class ReviewResponseItemInfo
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "progress")]
        public string Progress { get; set; }

        [DataMember(Name = "currentUserResponded")]
        public bool CurrentUserResponded { get; set; }


        [DataMember(Name = "revisionNumber")]
        public int RevisionNumber { get; set; }


        [DataMember(Name = "updateId")]
        public int UpdateId { get; set; }

        [DataMember(Name = "isUpdateIdVisibleOnUI")]
        public bool IsUpdateIdVisibleOnUI { get; set; }

        [DataMember(Name = "userIsApprover")]
        public bool UserIsApprover { get; set; }

        /// <summary>
        /// Plain text here, while ReviewResponseItem types its responseState member as
        /// ResponseState.
        /// </summary>
        [DataMember(Name = "responseState")]
        public string ResponseState { get; set; }

        [DataMember(Name = "reviewResponseRevisionNumber")]
        public int ReviewResponseRevisionNumber { get; set; }

        [DataMember(Name = "reviewResponseUpdateId")]
        public int ReviewResponseUpdateId { get; set; }

        [DataMember(Name = "workItemType")]
        public string WorkItemType { get; set; }

        [DataMember(Name = "reviewingWorkItemRevisionTime")]
        public string ReviewingWorkItemRevisionTime { get; set; }

        [DataMember(Name = "assignedTo")]
        public string AssignedTo { get; set; }

        /// <summary>
        /// These two serialized names start with a capital letter, unlike most members here, so
        /// consumers must match that exact casing.
        /// </summary>
        [DataMember(Name = "AccountName")]
        public string AccountName { get; set; }

        [DataMember(Name = "AccountEmailAddress")]
        public string AccountEmailAddress { get; set; }

        [DataMember(Name = "smartDocsSection")]
        public SmartDocsSection SmartDocsSection { get; set; }

        /// <summary>
        /// Derived from SmartDocsSection: false when no section is attached, otherwise the
        /// section's own flag. The empty setter lets the data contract serializer treat it as a
        /// read/write member, so the value is written out but any incoming value is dropped on
        /// deserialization.
        /// </summary>
        [DataMember(Name = "isDeleted")]
        public bool IsDeleted
        {
            get { return SmartDocsSection != null && SmartDocsSection.IsDeleted; }
            set { }
        }

        [DataMember(Name = "WorkItemColorCode")]
        public string WorkItemColorCode { get; set; }

        [DataMember(Name = "reviewResponseState")]
        [Description("This property is used to set Review Status Icons on behalf of its Approvers responses")]
        public string ReviewResponseState { get; set; }

        [DataMember(Name = "WorkItemReviewersSummary")]
        [Description("This property is used to set workitem review status summary icons")]
        public WorkItemReviewersSummary WorkItemReviewersSummary { get; set; }

        [DataMember(Name = "WorkItemLayoutInfo")]
        [Description("This property is used to set workitem icons")]
        public WorkItemLayoutInfo WorkItemLayoutInfo { get; set; }


    }
}
