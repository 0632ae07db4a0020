using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

using System.ComponentModel;

namespace torneTo.Web.Common
{
    #region ReviewResponseMetaInfo(Data Transfer Object)

    /// <summary>
    /// Contract data for one responder's response on one reviewed work item, stored in the
    /// collection named by CollectionName; contract names here keep their exact spelling, including
    /// trailing spaces, because they appear in exchanged data.
    /// </summary>
    [Serializable]
    [DataContract(Name = "reviewResponseMetaInfo ", Namespace = "")]
    public class ReviewResponseMetaInfo
    {
        #region Constructor(s)

        /// <summary>
        /// Leaves Discussions null, unlike the other constructor, so callers that read Discussions
        /// must handle null when this one is used.
        /// </summary>
        public ReviewResponseMetaInfo()
        {
        }
        /// <summary>
        /// Initializes a new instance of the ReviewResponseMetaInfo class.
        /// </summary>
        /// <param name="reviewId">Review id.</param>
        /// <param name="reviewingItemId">Reviewing work item id.</param>
        /// <param name="responderRating">Response rating.</param>
        public ReviewResponseMetaInfo(int reviewId, int reviewingItemId, ResponseState responderRating)
        {
            // Starts with an empty discussion collection so that new responses never carry a null
            // Discussions.
            this.Discussions = new DiscussionModelCollection();
            this.ResponderRating = responderRating;
            this.ReviewingWorkItemId = reviewingItemId;
            this.ReviewId = reviewId;
        }

        #endregion


        #region Static Properties(s)


        /// <summary>
        /// Gets the name of the collection against which this entity will be realized/backed.
        /// </summary>
        public static string CollectionName
        {
            // Stored documents are found by this exact name, so renaming it separates new data
            // from existing data.
            get { return "ResponseMetaInfos"; }
        }

        /// <summary>
        /// Gets the name of the work item fields response meta infos collection.
        /// </summary>
        public static string WorkItemFieldsResponseMetaInfos
        {
            // A second collection name kept beside CollectionName; its value is likewise used as
            // stored and must not change.
            get { return "WorkItemFieldsResponseMetaInfos"; }
        }

        #endregion




        #region Properties

        /// <summary>
        /// Gets or sets the guid of the of id of Response.
        /// </summary>
        [DataMember(Name = "id")]

        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the guid of project (Review).
        /// </summary>
        [DataMember(Name = "projectId")]
        public Guid ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the Reviewing work item item id.
        /// </summary>
        [DataMember(Name = "reviewingWorkItemId")]
        public int ReviewingWorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the work item title.
        /// </summary>
        [DataMember(Name = "title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the work item description.
        /// </summary>
        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the review response data.
        /// </summary>
        [DataMember(Name = "reviewResponseData")]
        public ReviewResponseData ReviewResponseData { get; set; }

        /// <summary>
        /// Gets or sets the work item area path.
        /// </summary>
        [DataMember(Name = "areaPath")]
        public string AreaPath { get; set; }

        /// <summary>
        /// Gets or sets the work item team field.
        /// </summary>
        [DataMember(Name = "teamField")]
        public string TeamField { get; set; }

        /// <summary>
        /// Gets or sets the work item assigned to.
        /// </summary>
        [DataMember(Name = "assignedTo")]
        public string AssignedTo { get; set; }

        /// <summary>
        /// Gets or sets the work item created by.
        /// </summary>
        [DataMember(Name = "createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the work item discussions.
        /// </summary>
        [DataMember(Name = "discussions")]
        public DiscussionModelCollection Discussions { get; set; }

        /// <summary>
        /// Gets or sets the tfs user info.
        /// </summary>
        [DataMember(Name = "responderInfo")]
        public TfsUserInfo ResponderInfo { get; set; }

        /// <summary>
        /// Gets or sets the responder id.
        /// </summary>
        [DataMember(Name = "responderId")]
        public string ResponderId { get; set; }

        /// <summary>
        /// Gets or sets the response ID
        /// </summary>
        [DataMember(Name = "responseId")]
        public int ResponseId { get; set; }

        /// <summary>
        /// Gets or sets the response work item id
        /// </summary>
        [DataMember(Name = "legacyResponseWorkItemId")]
        public int LegacyResponseWorkItemId { get; set; }

        /// <summary>
        /// set response created
        /// </summary>
        [DataMember(Name = "responded")]
        public bool Responded { get; set; }

        /// <summary>
        /// set response rating
        /// </summary>
        [DataMember(Name = "responderRating")]
        public ResponseState ResponderRating { get; set; }

        /// <summary>
        /// Gets or sets whether the response is commented.
        /// </summary>
        [DataMember(Name = "isCommented")]
        public bool? IsCommented { get; set; }

        /// <summary>
        /// Gets or sets the current reviewing item revision in response
        /// </summary>
        [DataMember(Name = "reviewingItemResponseRev")]
        public int ReviewingItemResponseRev { get; set; }

        /// <summary>
        /// Gets or sets the current reviewing item updateId in response
        /// </summary>
        [DataMember(Name = "reviewingItemResponseUpdateId")]
        public int ReviewingItemResponseUpdateId { get; set; }

        /// <summary>
        /// work item type
        /// </summary>
        [DataMember(Name = "workItemType")]
        public string WorkItemType { get; set; }


        /// <summary>
        /// Gets or sets the work item Revision time in last response
        /// </summary>
        [DataMember(Name = "reviewingWorkItemRevisionTime")]
        public string ReviewingWorkItemRevisionTime { get; set; }

        /// <summary>
        /// Link info for Reviewing WorkItemId
        /// </summary>
        [DataMember(Name = "reviewLinkMetaInfoCollection")]
        public ReviewLinkMetaInfoCollection ReviewLinkMetaInfoCollection { get; set; }

        /// <summary>
        /// Gets or sets the Review id
        /// </summary>
        [DataMember(Name = "reviewId")]
        public int ReviewId { get; set; }

        /// <summary>
        /// Gets or sets the current reviewing item revision in request
        /// </summary>
        [DataMember(Name = "reviewingItemRequestRev")]
        public int ReviewingItemRequestRev { get; set; }

        /// <summary>
        /// Gets or sets the current reviewing item updateId in request
        /// </summary>
        [DataMember(Name = "reviewingItemRequestUpdateId")]
        public int ReviewingItemRequestUpdateId { get; set; }

        /// <summary>
        /// Gets or sets the current reviewing item Data to Highlight
        /// </summary>
        [DataMember(Name = "DataToHighlight ")]
        [Description("This property is used to save information of selected Text from Grid which comment posted against")]
        public string DataToHighlight { get; set; }
        #endregion Properties
    }

    /// <summary>
    /// One page of responses for a review: with CurrentPageNumber 2 of TotalPageCount 5,
    /// ResponseItems holds only that page, while TotalResponseCount counts the whole review.
    /// </summary>
    [DataContract(Name = "ReviewResponseMetaCollection", Namespace = "")]
    public class ReviewResponseMetaCollection
    {
        /// <summary>
        /// Contract member names in this class start with a capital letter, unlike those in
        /// ReviewResponseMetaInfo, and must stay as they are.
        /// </summary>
        [DataMember(Name = "ReviewId")]
        public int ReviewId { get; set; }

        [DataMember(Name = "ResponseItems")]
        public List<ReviewResponseMetaInfo> ReviewResponseMetaItems { get; set; }

        [DataMember(Name = "CurrentPageNumber")]
        public int CurrentPageNumber { get; set; }

        [DataMember(Name = "TotalPageCount")]
        public int TotalPageCount { get; set; }

        [DataMember(Name = "TotalResponseCount")]
        public int TotalResponseCount { get; set; }
    }



    /// <summary>
    /// One link of the reviewed work item, with the related item's details in LinkedWorkItemInfo.
    /// </summary>
    [Serializable]
    [DataContract(Name = "reviewLinkMetaInfo ", Namespace = "")]
    // Class to get all the links of the work item for which user is respoding
    public class ReviewLinkMetaInfo
    {
        /// <summary>
        /// Gets or sets the related work item id
        /// </summary>
        [DataMember(Name = "RelatedWorkItemId")]
        public int RelatedWorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the link type
        /// </summary>
        [DataMember(Name = "LinkType")]
        public string LinkType { get; set; }

        /// <summary>
        /// Gets or sets the linked work item info
        /// </summary>
        [DataMember(Name = "LinkedWorkItemInfo")]
        public ReviewLinkedWorkItemInfo LinkedWorkItemInfo { get; set; }
    }
    /// <summary>
    /// Exchanged under the name LinkInfoCollection rather than the class name.
    /// </summary>
    [CollectionDataContract(Name = "LinkInfoCollection", Namespace = "")]
    public class ReviewLinkMetaInfoCollection : List<ReviewLinkMetaInfo>
    {
    }


    /// <summary>
    /// Exchanged under the contract name WorkItemInfo.
    /// </summary>
    [DataContract(Name = "WorkItemInfo", Namespace = "")]
    public class ReviewLinkedWorkItemInfo
    {
        /// <summary>
        /// A public field, not a property, yet still a data member; the spelling "Attachements" is
        /// part of the contract name.
        /// </summary>
        [DataMember(Name = "Attachements")]
        public List<String> Attachements;
        [DataMember(Name = "WorkItemId")]
        public int WorkItemId { get; set; }
        [DataMember(Name = "RevisionNumber")]
        public int RevisionNumber { get; set; }
        [DataMember(Name = "WorkItemTitle")]
        public string WorkItemTitle { get; set; }
        [DataMember(Name = "WorkItemType")]
        public string WorkItemType { get; set; }
        [DataMember(Name = "State")]
        public string State { get; set; }
        [DataMember(Name = "RevisedDate")]
        public string RevisedDate { get; set; }
        /// <summary>
        /// Status of fetching this linked item, kept beside its details.
        /// </summary>
        [DataMember(Name = "StatusCode")]
        public WAStatusCode StatusCode { get; set; }
        [DataMember(Name = "AreaPath")]
        public string AreaPath { get; set; }
        [DataMember(Name = "Iteration")]
        public string Iteration { get; set; }
        [DataMember(Name = "AssignedTo")]
        public string AssignedTo { get; set; }

        [DataMember(Name = "tags")]
        public string Tags { get; set; }

        [DataMember(Name = "estimation")]
        public string Estimation { get; set; }
        /// <summary>
        /// Revision this item is compared against, next to RevisionNumber.
        /// </summary>
        [DataMember(Name = "ComparedRevisionNumber")]
        public int ComparedRevisionNumber { get; set; }
        [DataMember(Name = "RefName")]
        public string RefName { get; set; }

    }



    /// <summary>
    /// Result of submitting responses, with the overall status and the ids of items whose state is
    /// still to be updated.
    /// </summary>
    [DataContract(Name = "reviewResponseResult", Namespace = "")]
    public class ReviewResponseResult
    {
        [DataMember(Name = "responses")]
        public List<ReviewResponseItem> Responses { get; set; }

        [DataMember(Name = "responseStatus")]
        public WAStatusCode ResponseStatus { get; set; }

        [DataMember(Name = "itemIdsForStateUpdation")]
        public List<int> ItemIdsForStateUpdation { get; set; }

        /// <summary>
        /// Tells the caller that work item history is still being processed.
        /// </summary>
        [DataMember(Name = "workItemHistoryInProcess")]
        public bool WorkItemHistoryInProcess { get; set; }

        [DataMember(Name = "reviewExpired")]
        public bool ReviewExpired { get; set; }
    }



    /// <summary>
    /// Note that the member name keeps the spelling "smartDocsWorkItemtHirarchy".
    /// </summary>
    [DataContract(Name = "SmartDocsViewInfo ", Namespace = "")]
    public class SmartDocsViewInfo
    {

        [DataMember(Name = "versionManagementResult")]
        public VersionManagementResult VersionManagementResult { get; set; }

        [DataMember(Name = "smartDocsWorkItemtHirarchy")]
        public ReviewMngtSmartReportParam SmartDocsWorkItemtHirarchy { get; set; }

        
    }



    /// <summary>
    /// Class name and contract name differ: on the wire it is ChangeReviewStateInfo.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ChangeReviewStateInfo ", Namespace = "")]
    public class UpdateReviewParameters
    {

        [DataMember(Name = "requestId")]
        public int RequestId { get; set; }
        [DataMember(Name = "reviewState")]
        public String ReviewState { get; set; }
        [DataMember(Name = "serviceAddress")]
        public String ServiceAddress { get; set; }
        [DataMember(Name = "workitemUrl")]
        public String WorkitemUrl { get; set; }

        /// <summary>
        /// Due date is carried as a string, not as a date type.
        /// </summary>
        [DataMember(Name = "dueDate")]
        public String DueDate { get; set; }
    }


    /// <summary>
    /// Changes to a review: the deleted lists name the stakeholders and approvers to remove, beside
    /// the lists of those to keep or add.
    /// </summary>
    [DataContract(Name = "ReviewRequest ", Namespace = "")]
    public class UpdateReviewRequest
    {
        [DataMember(Name = "subject")]
        public String Subject { get; set; }

        [DataMember(Name = "description")]
        public String Description { get; set; }

        [DataMember(Name = "dueDate")]
        public String DueDate { get; set; }

        [DataMember(Name = "stakeHolders")]
        public List<UserInfo> StakeHolders { get; set; }

        [DataMember(Name = "deletedStakeHolders")]
        public List<UserInfo> DeletedStakeHolders { get; set; }

        [DataMember(Name = "approvers")]
        public List<UserInfo> Approvers { get; set; }

        [DataMember(Name = "deletedApprovers")]
        public List<UserInfo> DeletedApprovers { get; set; }

        [DataMember(Name = "emailsubject")]
        public string EmailSubject { get; set; }

        [DataMember(Name = "emailcontent")]
        public string EmailContent { get; set; }

        [DataMember(Name = "initiatedBy")]
        public UserInfo InitiatedBy { get; set; }

        [DataMember(Name = "completeUrlForVSO")]
        public string CompleteUrlForVSO { get; set; }

        [DataMember(Name = "url")]
        public String Url { get; set; }

    }



    [Serializable]
    [DataContract(Name = "WorkItemPropertiesMapper", Namespace = "")]
    public class WorkItemPropertiesMapper
    {
        [DataMember(Name = "workItemId")]
        public int WorkItemId { get; set; }

        [DataMember(Name = "workItemPropertiesCollection")]
        public WorkItemPropertiesCollection WorkItemPropertiesCollection { get; set; }

    }

    [Serializable]
    [CollectionDataContract(Name = "WorkItemPropertiesMapperCollection", Namespace = "")]
    public class WorkItemPropertiesMapperCollection : List<WorkItemPropertiesMapper>
    {

    }






    /// <summary>
    /// Reviewers of one work item grouped by their response, with totals for reviewers, approvers
    /// and comments.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WorkItemReviewersSummary", Namespace = "")]
    public class WorkItemReviewersSummary
    {
        /// <summary>
        /// Each group list may be null when nothing was set; readers should not assume an empty
        /// list.
        /// </summary>
        [DataMember(Name = "ApprovedBy")]
        public List<ReviewerSummary> ApprovedBy { get; set; }

        [DataMember(Name = "RejectedBy")]
        public List<ReviewerSummary> RejectedBy { get; set; }

        [DataMember(Name = "ReviewSubmittedBy")]
        public List<ReviewerSummary> ReviewSubmittedBy { get; set; }   

        [DataMember(Name = "CommentedBy")]
        public List<ReviewerSummary> CommentedBy { get; set; }

        [DataMember(Name = "TextCommentedBy")]
        public List<ReviewerSummary> TextCommentedBy { get; set; }

        [DataMember(Name = "NotResponded")]
        public List<ReviewerSummary> NotResponded { get; set; }

        [DataMember(Name = "TotalNumberOfReviewers")]
        public int TotalNumberOfReviewers { get; set; }

        [DataMember(Name = "TotalNumberOfApprovers")]
        public int TotalNumberOfApprovers { get; set; }

        [DataMember(Name = "NumberOfCommentsByAllResponders")]
        public int NumberOfCommentsByAllResponders { set; get; }

        [DataMember(Name = "NumberOfTextCommentsByAllResponders")]
        public int NumberOfTextCommentsByAllResponders { set; get; }



    }

    [Serializable]
    [DataContract(Name = "ReviewerSummary ", Namespace = "")]
    public class ReviewerSummary
    {
        [DataMember(Name = "Id")]
        public string Id { set; get; }

        [DataMember(Name = "AccountName")]
        public string AccountName { set; get; }

        /// <summary>
        /// Nullable so that "not known" stays distinct from false.
        /// </summary>
        [DataMember(Name = "IsUserApprover")]
        public Nullable<bool> IsUserApprover { set; get; }


    }



    /// <summary>
    /// Approval signature data for a review report: its approvers, approvals per work item and a
    /// summary per responder.
    /// </summary>
    [DataContract(Name = "ReviewReportApprovalSignature", Namespace = "")]
    public class ReviewReportApprovalSignature
    {
        [DataMember(Name = "reviewId")]
        public int ReviewId { set; get; }

        [DataMember(Name = "approvers")]
        public List<UserInfo> Approvers { set; get; }

        [DataMember(Name = "workitemApprovals")]
        public List<ReviewReportWorkitemApproval> WorkitemApprovals { set; get; }

        /// <summary>
        /// Times and states are passed as strings, in whatever format the producer writes.
        /// </summary>
        [DataMember(Name = "latestResponseTime")]
        public String LatestResponseTime { set; get; }

        [DataMember(Name = "latestResponseStatus")]
        public String LatestResponseStatus { set; get; }

        [DataMember(Name = "noResponseTime")]
        public String NoResponseTime { set; get; }

        [DataMember(Name = "summary")]
        public List<ReviewReportApprovalSignatureSummary> Summary { set; get; }


    }


    [DataContract(Name = "ReviewReportApprovalSignatureSummary", Namespace = "")]
    public class ReviewReportApprovalSignatureSummary
    {
        [DataMember(Name = "responderId")]
        public String ResponderId { set; get; }

        [DataMember(Name = "state")]
        public String State { set; get; }

        [DataMember(Name = "responseTime")]
        public String ResponseTime { set; get; }

    }

    [DataContract(Name = "ReviewReportWorkitemApproval", Namespace = "")]
    public class ReviewReportWorkitemApproval
    {
        [DataMember(Name = "workItemId")]
        public int WorkItemId { set; get; }

        [DataMember(Name = "revisionNumber")]
        public int RevisionNumber { set; get; }

        /// <summary>
        /// UpdateId is kept apart from RevisionNumber to identify the exact update that was
        /// approved.
        /// </summary>
        [DataMember(Name = "updateId")]
        public int UpdateId { set; get; }

        [DataMember(Name = "responses")]
        public List<ReviewReportApprovalResponse> Responses { set; get; }

    }

    [DataContract(Name = "ReviewReportApprovalResponse", Namespace = "")]
    public class ReviewReportApprovalResponse
    {

        [DataMember(Name = "Id")]
        public int Id { set; get; }

        [DataMember(Name = "responderId")]
        public String ResponderId { set; get; }

        [DataMember(Name = "state")]
        public String State { set; get; }

        [DataMember(Name = "responseTime")]
        public String ResponseTime { set; get; }

    }


    #endregion ReviewResponseMetaInfo(Data Transfer Object)
}
