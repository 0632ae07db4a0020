/*
 * Data contracts for the full read-out of a review, with ReviewRequestDetails as the root holding
 * the header fields, reports, comments, reviewers, approvers and work items. Each ReviewWorkItems
 * entry carries its Responses, and each Response nests the responder's remarks, the action taken,
 * further comments and relation links, so one root object serializes the whole review as a tree.
 * Dates are kept as plain strings, and users as UserInformation or StakeholderInformation. No
 * member is parsed, checked or initialized here, so unset lists stay null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "ReviewRequestDetails ", Namespace = "")]
    public class ReviewRequestDetails
    {
        [DataMember(Name = "reviewId")]
        public int ReviewId { get; set; }

        [DataMember(Name = "reviewTitle")]
        public string ReviewTitle { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "initiatedBy")]
        public UserInformation InitiatedBy { get; set; }

        /// <summary>
        /// This date is stored as text with no format enforced, so comparing or sorting such dates
        /// needs parsing by the caller.
        /// </summary>
        [DataMember(Name = "initiatedDate")]
        public string InitiatedDate { get; set; }

        [DataMember(Name = "closedDate")]
        public string ClosedDate { get; set; }

        [DataMember(Name = "closedBy")]
        public UserInformation ClosedBy { get; set; }

        [DataMember(Name = "reviewReports")]
        public List<ReviewReport> ReviewReports { get; set; }

        [DataMember(Name = "reviewComments")]
        public List<Comments> ReviewComments { get; set; }

        [DataMember(Name = "state")]
        public string State { get; set; }

        /// <summary>
        /// Reviewers and Approvers use StakeholderInformation, which adds per-person completion
        /// fields to the user fields that UserInformation carries.
        /// </summary>
        [DataMember(Name = "reviewers")]
        public List<StakeholderInformation> Reviewers { get; set; }

        [DataMember(Name = "approvers")]
        public List<StakeholderInformation> Approvers { get; set; }

        /// <summary>
        /// WorkItems lists each reviewed item with its responses, so per-item outcomes are found
        /// here rather than on the root.
        /// </summary>
        [DataMember(Name = "workItems")]
        public List<ReviewWorkItems> WorkItems { get; set; }
    }

    [DataContract(Name = "ReviewReport", Namespace = "")]
    public class ReviewReport
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "typeId")]
        public int TypeId { get; set; }
    }

    [DataContract(Name = "ReviewWorkItems ", Namespace = "")]
    public class ReviewWorkItems
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "revisionNumber")]
        public int RevisionNumber { get; set; }

        /// <summary>
        /// RevisionNumber and VersionNumber are separate integers, and both default to 0 when
        /// absent from the input.
        /// </summary>
        [DataMember(Name = "versionNumber")]
        public int VersionNumber { get; set; }

        [DataMember(Name = "responses")]
        public List<Response> Responses { get; set; }
    }

    /// <summary>
    /// This type holds one response to a work item. The responder's own remarks, the action taken,
    /// general comments and links are kept in separate members rather than merged.
    /// </summary>
    [DataContract(Name = "Response ", Namespace = "")]
    public class Response
    {
        [DataMember(Name = "responderComments")]
        public ResponderComments ResponderComments { get; set; }

        [DataMember(Name = "reviewAction")]
        public ReviewAction ReviewAction { get; set; }

        [DataMember(Name = "comments")]
        public List<Comments> Comments { get; set; }

        [DataMember(Name = "links")]
        public List<Relation> Links { get; set; }

        /// <summary>
        /// Boolean is the same type as bool, and it defaults to false when the member is missing.
        /// </summary>
        [DataMember(Name = "esigned")]
        public Boolean ESigned { get; set; }
    }

    [DataContract(Name = "responderComments ", Namespace = "")]
    public class ResponderComments
    {
        [DataMember(Name = "responseBy")]
        public UserInformation ResponseBy { get; set; }

        [DataMember(Name = "commentDate")]
        public string CommentDate { get; set; }

        [DataMember(Name = "responder")]
        public string Responder { get; set; }

        [DataMember(Name = "responseRating")]
        public string ResponseRating { get; set; }

        [DataMember(Name = "comment")]
        public string Comment { get; set; }

        /// <summary>
        /// This type holds both a single Comment string and a list of further ResponderComment
        /// entries. The entries carry no author because ResponseBy above already names one.
        /// </summary>
        [DataMember(Name = "comments")]
        public List<ResponderComment> Comments { get; set; }
    }

    [DataContract(Name = "Relation ", Namespace = "")]
    public class Relation
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// The wire name here is "Rel" with a capital letter, unlike the lower-case "id" beside it.
        /// </summary>
        [DataMember(Name = "Rel")]
        public string Rel { get; set; }
    }

    [DataContract(Name = "ReviewAction ", Namespace = "")]
    public class ReviewAction
    {
        [DataMember(Name = "actionBy")]
        public UserInformation ActionBy { get; set; }

        [DataMember(Name = "action")]
        public string Action { get; set; }

        [DataMember(Name = "actionDate")]
        public string ActionDate { get; set; }
    }

    [DataContract(Name = "Comments ", Namespace = "")]
    public class Comments
    {
        [DataMember(Name = "commentedBy")]
        public UserInformation CommentedBy { get; set; }

        [DataMember(Name = "comment")]
        public string Comment { get; set; }

        [DataMember(Name = "commentDate")]
        public string CommentDate { get; set; }
    }

    [DataContract(Name = "responderComment ", Namespace = "")]
    public class ResponderComment
    {
        [DataMember(Name = "comment")]
        public string Comment { get; set; }

        [DataMember(Name = "commentDate")]
        public string CommentDate { get; set; }
    }

    /// <summary>
    /// UserInformation and StakeholderInformation share four members under the same wire names, so
    /// those shared fields read the same in serialized form for either type.
    /// </summary>
    [DataContract(Name = "UserInformation ", Namespace = "")]
    public class UserInformation
    {
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "accountName")]
        public string AccountName { get; set; }

        [DataMember(Name = "emailAddress")]
        public string EmailAddress { get; set; }
    }

    [DataContract(Name = "StakeholderInformation ", Namespace = "")]
    public class StakeholderInformation
    {
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "accountName")]
        public string AccountName { get; set; }

        [DataMember(Name = "emailAddress")]
        public string EmailAddress { get; set; }

        [DataMember(Name = "reviewCompletedState")]
        public string ReviewCompleted { get; set; }

        [DataMember(Name = "reviewCompletedDate")]
        public string ReviewCompletedState { get; set; }
    }
}
