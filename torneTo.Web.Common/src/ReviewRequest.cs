using MongoDB.Bson.Serialization.Attributes;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// This class is used for the Review Request
    /// </summary>
    [DataContract(Name = "ReviewRequest ", Namespace = "")]
    public class ReviewRequest
    {

        /// <summary>
        /// SourceReviewId
        /// </summary>
        [DataMember(Name = "sourceReviewId")]
        public int SourceReviewId { get; set; }

        /// <summary>
        /// InitiatedBy
        /// </summary>
        [DataMember(Name = "initiatedBy")]
        public UserInfo InitiatedBy { get; set; }

        /// <summary>
        /// StakeHolders
        /// </summary>
        [DataMember(Name = "stakeHolders")]
        public List<UserInfo> StakeHolders { get; set; }

        /// <summary>
        /// Approvers
        /// </summary>
        [DataMember(Name = "approvers")]
        public List<UserInfo> Approvers { get; set; }

        /// <summary>
        /// Subject
        /// </summary>
        [DataMember(Name = "subject")]
        public string Subject { get; set; }

        /// <summary>
        /// ReviewItems
        /// </summary>
        [DataMember(Name = "reviewitems")]
        public List<ReviewItemInfo> ReviewItems { get; set; }

        /// <summary>
        /// Area Path
        /// </summary>
        [DataMember(Name = "areaPath")]
        public string AreaPath { get; set; }


        /// <summary>
        /// DueDate
        /// </summary>
        [DataMember(Name = "dueDate")]
        public string DueDate { get; set; }

        /// <summary>
        /// EmailContent
        /// </summary>
        [DataMember(Name = "emailcontent")]
        public string EmailContent { get; set; }

        /// <summary>
        /// EmailSubject
        /// </summary>
        [DataMember(Name = "emailsubject")]
        public string EmailSubject { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        [DataMember(Name = "description")]
        public string Description { get; set; }


        /// <summary>
        /// This property will identify whether user credentials is required when respond
        /// </summary>
        [DataMember(Name = "reAuthenticationRequired")]
        public bool ReAuthenticationRequired { get; set; }

        /// <summary>
        /// This property will identify whether review can be approved as a package
        /// </summary>
        [DataMember(Name = "approveAsPackage")]
        public bool ApproveAsPackage { get; set; }

        /// <summary>
        /// This property will identify whether review should be closed automatically based on custom rule
        /// </summary>
        [DataMember(Name = "autoCloseRuleApplied")]
        public bool AutoCloseRuleApplied { get; set; }

        /// <summary>
        /// PostState
        /// </summary>
        [DataMember(Name = "postState")]
        public string PostState { get; set; }

        /// <summary>
        /// StateUpdationTime
        /// </summary>
        [DataMember(Name = "stateUpdationTime")]
        public StateUpdationTime StateUpdationTime { get; set; }

        /// <summary>
        /// BaselineRelServerPath
        /// </summary>
        [DataMember(Name = "baselineRelServerPath")]
        public string BaselineRelServerPath { get; set; }

        /// <summary>
        /// CompleteUrlForVSO
        /// </summary>
        [DataMember(Name = "completeUrlForVSO")]
        public string CompleteUrlForVSO { get; set; }

        /// <summary>
        /// Url
        /// </summary>
        [DataMember(Name = "url")]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the LinkComponentData
        /// </summary>
        [DataMember(Name = "linkComponentData")]
        public string LinkComponentData { get; set; }

        /// <summary>
        /// AddHyperlinkInWorkItem
        /// </summary>
        [DataMember(Name = "addHyperlinkInWorkItem")]
        public bool AddHyperlinkInWorkItem { get; set; }


        /// <summary>
        /// This property will indicate whether assigned to information of tasks should be sent as part of review review mail.
        /// </summary>
        [DataMember(Name = "assignedTo")]
        public bool AssignedTo { get; set; }


        /// <summary>
        /// This property will indicate whether account name information of tasks should be sent as part of review review mail.
        /// </summary>
        [DataMember(Name = "accountName")]
        public bool AccountName { get; set; }


        /// <summary>
        /// This property will indicate whether account email address information of tasks should be sent as part of review review mail.
        /// </summary>
        [DataMember(Name = "accountEmailAddress")]
        public bool AccountEmailAddress { get; set; }


        /// <summary>
        /// Determines review association with the tag
        /// </summary>
        /// <date>
        /// 20 Feb 2019
        /// </date>
        [DataMember(Name = "tag")]
        public string Tag { get; set; }

        /// <summary>
        /// IsReviewCreationOnLatestRevision
        /// </summary>
        [BsonIgnore]
        [DataMember(Name = "isReviewCreationOnLatestRevision")]
        public bool IsReviewCreationOnLatestRevision { get; set; }

        /// <summary>
        /// Sent under the same wire name "createdOn" as ReviewRequestInfo.CreatedOn, so one client
        /// field maps to both.
        /// </summary>
        [DataMember(Name = "createdOn")]
        public string CreatedOn { get; set; }
    }

    /// <summary>
    /// This class is used for the Review Workitem
    /// </summary>
    [DataContract(Name = "ReviewItemInfo ", Namespace = "")]
    public class ReviewItemInfo
    {
        /// <summary>
        /// ItemId
        /// </summary>
        [DataMember(Name = "itemId")]
        public int ItemId { get; set; }

        /// <summary>
        /// ItemTitle
        /// </summary>
        [DataMember(Name = "itemTitle")]
        public string ItemTitle { get; set; }

        /// <summary>
        /// ItemType
        /// </summary>
        [DataMember(Name = "itemType")]
        public string ItemType { get; set; }

        /// <summary>
        /// ItemRevisionNumber
        /// </summary>
        [DataMember(Name = "itemRevisionNumber")]
        public int ItemRevisionNumber { get; set; }

        /// <summary>
        /// ItemRevisionDateTime
        /// </summary>
        [DataMember(Name = "itemRevisionDateTime")]
        public string ItemRevisionDateTime { get; set; }

        /// <summary>
        /// ItemUpdateId
        /// </summary>
        [DataMember(Name = "itemUpdateId")]
        public int ItemUpdateId { get; set; }

        /// <summary>
        /// ItemAssignedTo
        /// </summary>
        [DataMember(Name = "itemAssignedTo")]
        public string ItemAssignedTo { get; set; }

        /// <summary>
        /// ItemAccountName
        /// </summary>
        [DataMember(Name = "itemAccountName")]
        public string ItemAccountName { get; set; }

        /// <summary>
        /// ItemAccountEmailAddress
        /// </summary>
        [DataMember(Name = "itemAccountEmailAddress")]
        public string ItemAccountEmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the review response meta infos.
        /// </summary>
        /// <value>The review response meta infos.</value>
        [DataMember(Name = "responseMetaInfos")]
        public List<ReviewResponseMetaInfo> ResponseMetaInfos { get; set; }

        /// <summary>
        /// Gets or sets the ItemProperties.
        /// </summary>
        [DataMember(Name = "itemProperties")]
        public WorkItemPropertiesCollection ItemProperties { get; set; }

        /// <summary>
        /// Gets or sets the IsRoot.
        /// </summary>
        [DataMember(Name = "isRoot")]
        public bool IsRoot { get; set; }
    }
}
