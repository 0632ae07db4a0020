/*
 * Declares the serialization shapes exchanged for work items and their links, user-story edits,
 * e-mail, image uploads, background jobs, generated reports and review audit reports. The types
 * hold data only and have no behaviour, shared state or required call order. Most carry
 * DataContract with an empty namespace, so DataMember names alone set the wire element names. Data
 * flows through nesting: AllLinkedWorkItems holds LinkedWorkItemCollection.
 * ReviewAuditReportMetaData holds work-item entries, and each of those holds its response rows.
 * ReviewAuditReportApprovalAndReviewalMetaData holds work items, then their responses, then their
 * links.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    #region CUSTOM-SUBMITTERS

    /// <summary>
    /// The item element name comes from the item type's contract, so each entry is written as
    /// "linkedWorkItemInfo" inside a "links" element.
    /// </summary>
    [CollectionDataContract(Name = "links", Namespace = "")]
    [Serializable]
    public class LinkedWorkItemCollection : List<LinkedWorkItemInfo>
    {
    }

    /// <summary>
    /// Without an Order on any DataMember, DataContractSerializer writes these members in ordinal
    /// order of their names. Renaming a member's Name therefore also moves it within the XML.
    /// </summary>
    [DataContract(Name = "linkedWorkItemInfo", Namespace = "")]
    [Serializable]
    public class LinkedWorkItemInfo
    {
        /// <summary>
        /// Only DataMember Name reaches the wire, so mixed-case property names here do not affect
        /// the payload.
        /// </summary>
        [DataMember(Name = "id")]
        public int id { get; set; }
        [DataMember(Name = "revision")]
        public int Revision { get; set; }
        [DataMember(Name = "updateId")]
        public int UpdateId { get; set; }
        [DataMember(Name = "title")]
        public string title { get; set; }
        [DataMember(Name = "state")]
        public string state { get; set; }
        [DataMember(Name = "wiType")]
        public string wiType { get; set; }
        [DataMember(Name = "assignedTo")]
        public string assignedTo { get; set; }
        [DataMember(Name = "iteration")]
        public string iteration { get; set; }
        [DataMember(Name = "areaPath")]
        public string areaPath { get; set; }
        /// <summary>
        /// This is a list of paths, while userImagePath below is a single string.
        /// </summary>
        [DataMember(Name = "imagePath")]
        public List<string> imagePath { get; set; }
        [DataMember(Name = "userImagePath")]
        public string userImagePath { get; set; }
        [DataMember(Name = "colorCode")]
        public string colorCode { get; set; }
        [DataMember(Name = "linkType")]
        public string linkType { get; set; }
        [DataMember(Name = "tags")]
        public string tags { get; set; }
        /// <summary>
        /// Because est has no DataMember and the class is a DataContract, DataContractSerializer
        /// leaves it out of the payload. The same field on AllLinkedWorkItems is serialized.
        /// </summary>
        public string est { get; set; }
    }

    /// <summary>
    /// Carries the same work-item fields as LinkedWorkItemInfo, minus revision, updateId and
    /// linkType. Its own linked items are nested under links.
    /// </summary>
    [DataContract(Name = "allLinkedWorkItems", Namespace = "")]
    [Serializable]
    public class AllLinkedWorkItems
    {
        [DataMember(Name = "id")]
        public int id { get; set; }
        [DataMember(Name = "title")]
        public string title { get; set; }
        [DataMember(Name = "state")]
        public string state { get; set; }
        [DataMember(Name = "wiType")]
        public string wiType { get; set; }
        [DataMember(Name = "assignedTo")]
        public string assignedTo { get; set; }
        [DataMember(Name = "iteration")]
        public string iteration { get; set; }
        [DataMember(Name = "areaPath")]
        public string areaPath { get; set; }
        [DataMember(Name = "imagePath")]
        public List<string> imagePath { get; set; }
        [DataMember(Name = "userImagePath")]
        public string userImagePath { get; set; }
        [DataMember(Name = "colorCode")]
        public string colorCode { get; set; }
        /// <summary>
        /// A null value here is serialized as a nil element rather than an empty list. Consumers
        /// must handle both cases.
        /// </summary>
        [DataMember(Name = "links")]
        public LinkedWorkItemCollection links { get; set; }
        [DataMember(Name = "tags")]
        public string tags { get; set; }
        /// <summary>
        /// Here est is a data member, unlike on LinkedWorkItemInfo.
        /// </summary>
        [DataMember(Name = "est")]
        public string est { get; set; }
    }

    /// <summary>
    /// Unlike the neighbouring types, this class carries neither DataContract nor Serializable.
    /// Only its DataMember attributes name the members.
    /// </summary>
    public class UserStoryData
    {
        [DataMember(Name = "workItemId")]
        public string WorkItemId { get; set; }
        [DataMember(Name = "workItemTitle")]
        public string WorkItemTitle { get; set; }
        [DataMember(Name = "workItemType")]
        public string WorkItemType { get; set; }
        /// <summary>
        /// Work items are identified by int here, while WorkItemId above is a string.
        /// </summary>
        [DataMember(Name = "linkIds")]
        public List<int> LinkIds { get; set; }
        [DataMember(Name = "wiDescription")]
        public string WiDescription { get; set; }
        /// <summary>
        /// Image content is held as a string here, whereas ImageDataParam carries images as byte
        /// arrays.
        /// </summary>
        [DataMember(Name = "imageData")]
        public string ImageData { get; set; }
        [DataMember(Name = "isAddSnapshot")]
        public Boolean IsAddSnapshot { get; set; }
        [DataMember(Name = "attachmentName")]
        public string AttachmentName { get; set; }

    }

    /// <summary>
    /// Recipients are a list, so one message can address several people. Subject, body and sender
    /// are single strings.
    /// </summary>
    [DataContract(Name = "EmailInfo ", Namespace = "")]
    [Serializable]
    public class EmailInfo
    {
        [DataMember(Name = "emailTo")]
        public List<string> EmailTo { get; set; }
        [DataMember(Name = "emailSubject")]
        public string EmailSubject { get; set; }
        [DataMember(Name = "emailContent")]
        public string EmailContent { get; set; }
        [DataMember(Name = "emailSender")]
        public string EmailSender { get; set; }
    }

    /// <summary>
    /// Link targets and link types are held in two separate lists. Nothing in this type checks
    /// their lengths against each other.
    /// </summary>
    [DataContract(Name = "workItemInfoWithLinks", Namespace = "")]
    [Serializable]
    public class WorkItemInfoWithLinks
    {
        [DataMember(Name = "linkWId")]
        public List<int> LinkWId { get; set; }
        [DataMember(Name = "linkType")]
        public List<string> LinkType { get; set; }
        [DataMember(Name = "wid")]
        public int Wid { get; set; }
        [DataMember(Name = "workItemType")]
        public string WorkItemType { get; set; }
        [DataMember(Name = "workItemTitle")]
        public string WorkItemTitle { get; set; }
        [DataMember(Name = "workItemFields")]
        public List<PropertyPair> WorkItemFields { get; set; }
        [DataMember(Name = "tags")]
        public string Tags { get; set; }
    }

    /// <summary>
    /// Property names and wire names match exactly here, including the leading capitals.
    /// </summary>
    [DataContract(Name = "ImageDataParam ", Namespace = "")]
    [Serializable]
    public class ImageDataParam
    {
        [DataMember(Name = "ServerPath")]
        public string ServerPath { get; set; }
        [DataMember(Name = "WorkItemId")]
        public string WorkItemId { get; set; }
        [DataMember(Name = "FileType")]
        public string FileType { get; set; }
        [DataMember(Name = "FileName")]
        public string FileName { get; set; }
        /// <summary>
        /// DataContractSerializer writes byte arrays as base64 text, so the payload grows by about
        /// a third. A 3,000-byte image becomes 4,000 characters.
        /// </summary>
        [DataMember(Name = "ImageData")]
        public byte[] ImageData { get; set; }
        [DataMember(Name = "ImageSteps")]
        public byte[] ImageSteps { get; set; }
    }

    /// <summary>
    /// All three identifiers are strings, so no format is checked when the object is built or
    /// deserialized.
    /// </summary>
    [DataContract(Name = "JobIdentity ", Namespace = "")]
    [Serializable]
    public class JobIdentity
    {
        [DataMember(Name = "jobId")]
        public string JobId { get; set; }
        [DataMember(Name = "jobGuid")]
        public string JobGuid { get; set; }
        [DataMember(Name = "watcherJobId")]
        public string WatcherJobId { get; set; }

    }

    [DataContract(Name = "JobResultData", Namespace = "")]
    [Serializable]
    public class JobResultData
    {
        /// <summary>
        /// DataContractSerializer writes an enum by its member name. A numeric value that matches
        /// no JobStatusTypes member fails serialization.
        /// </summary>
        [DataMember(Name = "status")]
        public JobStatusTypes Status { get; set; }
        [DataMember(Name = "result")]
        public string Result { get; set; }
    }

    /// <summary>
    /// A plain settings holder with no serialization attributes. It carries the server address,
    /// credentials, project and repository identity, paths, comments and a content stream for a
    /// single operation.
    /// </summary>
    public class RapidScData
    {
        public Uri BaseUri { get; set; }
        public NetworkCredential Credential { get; set; }
        public Guid ProjectId { get; set; }
        public string ProjectName { get; set; }
        public string GITRepoName { get; set; }
        public string ServerPath { get; set; }
        public string NewServerPath { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// The class has no Dispose, so closing this stream is left to whoever opened it.
        /// </summary>
        public System.IO.Stream Content { get; set; }
    }

    /// <summary>
    /// Unlike most types here, this one is not marked Serializable. Only its DataContract shape
    /// applies.
    /// </summary>
    [DataContract(Name = "ReportResult", Namespace = "")]
    public class ReportResult
    {
        [DataMember(Name = "ReportOutputType")]
        public ReportOutputType ReportOutputType { get; set; }
        [DataMember(Name = "ReportName")]
        public string ReportName { get; set; }
        /// <summary>
        /// Holds the generated report file bytes. ReportOutputType and ReportName describe them,
        /// and Success and Status report the outcome.
        /// </summary>
        [DataMember(Name = "FileBytes")]
        public byte[] FileBytes { get; set; }
        [DataMember(Name = "Success")]
        public bool Success { get; set; }
        [DataMember(Name = "Status")]
        public WAStatusCode Status { get; set; }
        [DataMember(Name = "ReportsAttachmentStatus")]
        public string ReportsAttachmentStatus { get; set; }
    }

    /// <summary>
    /// Combines the status code, the closed-review status and an expiry flag with two text states
    /// returned after a review changes state.
    /// </summary>
    [DataContract(Name = "ChangeReviewStateInfo ", Namespace = "")]
    [Serializable]
    public class ChangeReviewStateInfo
    {
        [DataMember(Name = "statusCode")]
        public WAStatusCode StatusCode { get; set; }
        [DataMember(Name = "closeReviewStatus")]
        public ClosedReviewStatus CloseReviewStatus { get; set; }
        [DataMember(Name = "reviewExpired")]
        public bool ReviewExpired { get; set; }
        [DataMember(Name = "reviewResponseState")]
        [System.ComponentModel.Description("This property is used to set Review Status Icons on behalf of its Approvers responses")]
        public string ReviewResponseState { get; set; }
        [DataMember(Name = "auditReportsAttachedStatus")]
        public string AuditReportsAttachedStatus { get; set; }
    }

    /// <summary>
    /// Filters the responses of a single review by work item ids and types, creators and custom
    /// response states, and pages the result.
    /// </summary>
    [DataContract(Name = "ResponseMetaInfoFilterParam", Namespace = "")]
    [Serializable]
    public class ResponseMetaInfoFilterParam
    {
        [DataMember(Name = "ReviewId")]
        public int ReviewId { get; set; }
        [DataMember(Name = "ReviewingWorkItemIds")]
        public List<int> ReviewingWorkItemIds { get; set; }
        [DataMember(Name = "ReviewingWorkItemTypes")]
        public List<string> ReviewingWorkItemTypes { get; set; }
        [DataMember(Name = "CreatedBy")]
        public List<string> CreatedBy { get; set; }
        [DataMember(Name = "ResponseCustomState")]
        public List<string> ResponseCustomState { get; set; }
        /// <summary>
        /// These initializers run only when the object is built with new. DataContractSerializer
        /// creates instances without running them, so a payload that omits PageLimit yields 0
        /// rather than 100.
        /// </summary>
        int mDefaultPageLimit = 100;
        int mDefaultPageNumber = 1;
        /// <summary>
        /// For example, PageLimit 100 with PageNumber 2 asks for the second block of 100 results.
        /// Nothing here rejects zero or negative values.
        /// </summary>
        [DataMember(Name = "PageLimit")]
        public int PageLimit { get { return mDefaultPageLimit; } set { mDefaultPageLimit = value; } }
        [DataMember(Name = "PageNumber")]
        public int PageNumber { get { return mDefaultPageNumber; } set { mDefaultPageNumber = value; } }
    }

    /// <summary>
    /// Holds the review header, its people and discussions, and a tree of work items, each with its
    /// responses.
    /// </summary>
    [DataContract(Name = "ReviewAuditReportApprovalAndReviewalMetaData ", Namespace = "")]
    [Serializable]
    public class ReviewAuditReportApprovalAndReviewalMetaData
    {
        [DataMember(Name = "reviewId")]
        public int ReviewId { get; set; }
        [DataMember(Name = "reviewState")]
        public ReviewStates ReviewState { get; set; }
        [DataMember(Name = "reviewTitle")]
        public string ReviewTitle { get; set; }
        [DataMember(Name = "purpose")]
        public string Purpose { get; set; }
        [DataMember(Name = "author")]
        public TfsUserInfo Author { get; set; }
        [DataMember(Name = "wiCount")]
        public int WiCount { get; set; }
        /// <summary>
        /// These dates are DateTime, while SourceReviewInfo keeps its dates as strings.
        /// </summary>
        [DataMember(Name = "startDate")]
        public DateTime StartDate { get; set; }
        [DataMember(Name = "endDate")]
        public DateTime EndDate { get; set; }
        [DataMember(Name = "approvers")]
        public IEnumerable<UserInfoWithCompletedState> Approvers { get; set; }
        [DataMember(Name = "reviewers")]
        public IEnumerable<UserInfoWithCompletedState> Reviewers { get; set; }
        /// <summary>
        /// Two separate descriptions of the source review travel side by side: the metadata form
        /// ReviewCreatedInfo and the SourceReviewInfo summary.
        /// </summary>
        [DataMember(Name = "sourceReviewFromMeta")]
        public ReviewCreatedInfo SourceReviewFromMeta { get; set; }
        [DataMember(Name = "sourceReview")]
        public SourceReviewInfo SourceReviewInfo { get; set; }
        [DataMember(Name = "reviewDetailDiscussions")]
        public DiscussionModelCollection ReviewDetailDiscussions { get; set; }
        [DataMember(Name = "usersReviewStateInfo")]
        public List<UserBasedStateAtReview> UsersReviewStateInfo { get; set; }
        [DataMember(Name = "workItems")]
        public IEnumerable<ReviewReportWorkItemsMetaData> WorkItems { get; set; }
    }

    /// <summary>
    /// Inherits its members from ReviewItemInfo and adds location, assignee, a hyperlink and the
    /// per-response metadata.
    /// </summary>
    [DataContract(Name = "ReviewReportWorkItemsMetaData ", Namespace = "")]
    [Serializable]
    public class ReviewReportWorkItemsMetaData : ReviewItemInfo
    {
        [DataMember(Name = "areaPath")]
        public string AreaPath { get; set; }
        [DataMember(Name = "iterationPath")]
        public string IterationPath { get; set; }
        [DataMember(Name = "assignedTo")]
        public string AssignedTo { get; set; }
        [DataMember(Name = "wiHyperLink")]
        public string WiHyperLink { get; set; }
        [DataMember(Name = "wiResponsesMetaData")]
        public List<ReviewReportResponsesMetaData> WiResponsesMetaData { get; set; }
    }

    /// <summary>
    /// One row per response to a work item in a review, holding the remarks, comments, state,
    /// links, responder and decision.
    /// </summary>
    [DataContract(Name = "ReviewReportResponsesMetaData ", Namespace = "")]
    [Serializable]
    public class ReviewReportResponsesMetaData
    {
        [DataMember(Name = "reviewId")]
        public int ReviewId { get; set; }
        
        [DataMember(Name = "responseId")]
        public int ResponseId { get; set; }
        
        [DataMember(Name = "workItemId")]
        public int WorkItemId { get; set; }
        
        [DataMember(Name = "revWiActionRemarks")]
        public string RevWiActionRemarks { get; set; }
        
        [DataMember(Name = "revWiActionComments")]
        public DiscussionModelCollection RevWiActionComments { get; set; }
        
        [DataMember(Name = "revWiActionState")]
        public ResponseState RevWiActionState { get; set; }
        
        /// <summary>
        /// Each element is a ReviewReportLinkMetaInfoCollection, which derives from
        /// ReviewLinkMetaInfo and adds WiHyperLinks. It is not a list type.
        /// </summary>
        [DataMember(Name = "wiLinks")]
        public IEnumerable<ReviewReportLinkMetaInfoCollection> WiLinks { get; set; }
        
        [DataMember(Name = "responderInfo")]
        public TfsUserInfo ResponderInfo { get; set; }
        
        /// <summary>
        /// The responder appears twice, as full user info in ResponderInfo and as a bare string id
        /// here.
        /// </summary>
        [DataMember(Name = "responderId")]
        public string ResponderId { get; set; }

        [DataMember(Name = "descision")]
        public ReviewResponseData Descision { get; set; }

        [DataMember(Name = "legacyResponseId")]
        public int LegacyResponseId { get; set; }

    }

    /// <summary>
    /// Extends the base link metadata with a single hyperlink string.
    /// </summary>
    [DataContract(Name = "ReviewReportLinkMetaInfoCollection ", Namespace = "")]
    [Serializable]
    public class ReviewReportLinkMetaInfoCollection : ReviewLinkMetaInfo
    {
        [DataMember(Name = "wiHyperLinks")]
        public string WiHyperLinks { get; set; }
    }

    /// <summary>
    /// Adds a completion flag to UserInfo, so each approver and reviewer carries whether they have
    /// finished.
    /// </summary>
    [DataContract(Name = "UserInfoWithCompletedState ", Namespace = "")]
    [Serializable]
    public class UserInfoWithCompletedState : UserInfo
    {
        [DataMember(Name = "reviewCompleted")]
        public bool ReviewCompleted { get; set; }
    }

    /// <summary>
    /// The start and end dates are strings, so their format is fixed by whoever fills them.
    /// Consumers must parse them.
    /// </summary>
    [DataContract(Name = "SourceReviewInfo ", Namespace = "")]
    [Serializable]
    public class SourceReviewInfo
    {
        [DataMember(Name = "reviewId")]
        public int ReviewId { get; set; }
        [DataMember(Name = "reviewTitle")]
        public string ReviewTitle { get; set; }
        [DataMember(Name = "createdBy")]
        public TfsUserInfo CreatedBy { get; set; }
        [DataMember(Name = "startDate")]
        public string StartDate { get; set; }
        [DataMember(Name = "endDate")]
        public string EndDate { get; set; }
        [DataMember(Name = "sourceReviewState")]
        public ReviewStates SourceReviewState { get; set; }
        [DataMember(Name = "sourceReviewWiCount")]
        public int SourceReviewWiCount { get; set; }
    }

    /// <summary>
    /// Describes one linked work item by its target id, type and title, for listing under a work
    /// item in the audit report.
    /// </summary>
    [DataContract(Name = "ReviewAuditReportAssociatedLinksInfo", Namespace = "")]
    [Serializable]
    public class ReviewAuditReportAssociatedLinksInfo
    {
        [DataMember(Name = "WorkItemTargetId")]
        public int WorkItemTargetId { get; set; }
        [DataMember(Name = "WorkItemType")]
        public string WorkItemType { get; set; }
        [DataMember(Name = "Title")]
        public string Title { get; set; }
    }

    /// <summary>
    /// This type carries CollectionDataContract because it derives from List.
    /// DataContractSerializer will not accept a plain DataContract for a collection type.
    /// Changing the attribute also changes the wire shape, so peers must be updated together with
    /// it.
    /// </summary>
    [CollectionDataContract(Name = "ReviewAuditReportAssociatedLinksInfoCollection", Namespace = "")]
    [Serializable]
    public class ReviewAuditReportAssociatedLinksInfoCollection : List<ReviewAuditReportAssociatedLinksInfo>
    {
    }

    /// <summary>
    /// All counts here are strings rather than ints, so the report receives them already formatted,
    /// for example "3", and does no arithmetic on them.
    /// </summary>
    [DataContract(Name = "ReviewAuditReportMetaData ", Namespace = "")]
    [Serializable]
    public class ReviewAuditReportMetaData
    {
        [DataMember(Name = "approvalAsPackage")]
        public bool ApprovalAsPackage { get; set; }
        [DataMember(Name = "signatureRequired")]
        public bool SignatureRequired { get; set; }
        [DataMember(Name = "author")]
        public string Author { get; set; }
        [DataMember(Name = "purpose")]
        public string Purpose { get; set; }
        [DataMember(Name = "totalApprovedCount")]
        public string TotalApprovedCount { get; set; }
        [DataMember(Name = "totalRejectedCount")]
        public string TotalRejectedCount { get; set; }
        [DataMember(Name = "totalNotRespondedCount")]
        public string TotalNotRespondedCount { get; set; }
        [DataMember(Name = "totalReviewedCount")]
        public string TotalReviewedCount { get; set; }
        [DataMember(Name = "workItemId")]
        public string WorkItemId { get; set; }
        [DataMember(Name = "workItemTitle")]
        public string WorkItemTitle { get; set; }
        [DataMember(Name = "workItemCount")]
        public string WorkItemCount { get; set; }
        [DataMember(Name = "workItemMetaData")]
        public ReviewAuditReportWorkItemMetaDataCollection WorkItemMetaDataCollection { get; set; }
        [DataMember(Name = "isUpdateIdVisible")]
        public bool IsUpdateIdVisible { get; set; }
    }

    /// <summary>
    /// Holds one responder's row for a work item: the vote counts, status, revision, update id,
    /// time, comments, role and decision, all as text.
    /// </summary>
    [DataContract(Name = "ReviewAuditReportReponsesData ", Namespace = "")]
    [Serializable]
    public class ReviewAuditReportReponsesData
    {
        [DataMember(Name = "responseId")]
        public int ResponseId { get; set; }
        [DataMember(Name = "approvedCount")]
        public string ApprovedCount { get; set; }
        [DataMember(Name = "rejectedCount")]
        public string RejectedCount { get; set; }
        [DataMember(Name = "notRatedCount")]
        public string NotRatedCount { get; set; }
        [DataMember(Name = "ResponderName")]
        public string ResponderName { get; set; }
        [DataMember(Name = "status")]
        public string Status { get; set; }
        [DataMember(Name = "reviewingItemResponseRev")]
        public string ReviewingItemResponseRev { get; set; }
        /// <summary>
        /// Defaults to "0" only when constructed with new. Under DataContractSerializer, an absent
        /// element leaves null.
        /// </summary>
        [DataMember(Name = "reviewingItemResponseUpdateId")]
        public string ReviewingItemResponseUpdateId { get; set; } = "0";
        [DataMember(Name = "responseTime")]
        public string ResponseTime { get; set; }
        [DataMember(Name = "comments")]
        public string Comments { get; set; }
        [DataMember(Name = "responderId")]
        public string ResponderId { get; set; }
        [DataMember(Name = "role")]
        public string Role { get; set; }
        [DataMember(Name = "decision")]
        public string Decision { get; set; }
    }

    /// <summary>
    /// The contract Name differs from the class name, so "ReviewAuditReportResponsesData" is the
    /// element name peers see.
    /// </summary>
    [CollectionDataContract(Name = "ReviewAuditReportResponsesData", Namespace = "")]
    [Serializable]
    public class ReviewAuditReportResponsesDataCollection : List<ReviewAuditReportReponsesData>
    {

    }

    /// <summary>
    /// Holds one work item's counts and responses, plus discussions and associated links grouped by
    /// a string key.
    /// </summary>
    [DataContract(Name = "ReviewAuditReportWorkItemMetaData ", Namespace = "")]
    [Serializable]
    public class ReviewAuditReportWorkItemMetaData
    {
        [DataMember(Name = "approvedCount")]
        public string ApprovedCount { get; set; }
        [DataMember(Name = "rejectedCount")]
        public string RejectedCount { get; set; }
        [DataMember(Name = "notRespondedCount")]
        public string NotRespondedCount { get; set; }
        [DataMember(Name = "reviewedCount")]
        public string ReviewedCount { get; set; }
        [DataMember(Name = "workItemTitle")]
        public string WorkItemTitle { get; set; }
        [DataMember(Name = "workItemId")]
        public string WorkItemId { get; set; }
        /// <summary>
        /// DataContractSerializer writes a dictionary as a list of key/value entries. Duplicate
        /// keys cannot occur in memory, but a duplicate key in incoming data makes deserialization
        /// fail.
        /// </summary>
        [DataMember(Name = "discussionData")]
        public Dictionary<string, DiscussionModelCollection> DiscussionData { get; set; }
        [DataMember(Name = "associatedLinks")]
        public Dictionary<string, ReviewAuditReportAssociatedLinksInfoCollection> AssociatedLinks { get; set; }
        [DataMember(Name = "responsesData")]
        public ReviewAuditReportResponsesDataCollection ResponsesData { get; set; }
    }

    /// <summary>
    /// Holds the per-work-item entries that ReviewAuditReportMetaData exposes under
    /// "workItemMetaData".
    /// </summary>
    [CollectionDataContract(Name = "ReviewAuditReportWorkItemMetaDataCollection", Namespace = "")]
    [Serializable]
    public class ReviewAuditReportWorkItemMetaDataCollection : List<ReviewAuditReportWorkItemMetaData>
    {

    }

    #endregion
}
