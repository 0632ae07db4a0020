using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// This class is used to fetch the information of review
    /// </summary>

    [Serializable]
    [DataContract(Name = "ReviewRequestInfo ", Namespace = "")]
    public class ReviewRequestInfo
    {
        /// <summary>
        /// ReviewId
        /// </summary>
        [DataMember(Name = "reviewId")]
        public int ReviewId { get; set; }

        /// <summary>
        /// ReviewTitle
        /// </summary>
        [DataMember(Name = "reviewTitle")]
        public string ReviewTitle { get; set; }

        /// <summary>
        /// TeamId
        /// </summary>
        [DataMember(Name = "teamId")]
        public Guid TeamId { set; get; }

        /// <summary>
        /// TeamName
        /// </summary>
        [DataMember(Name = "teamName")]
        public string TeamName { get; set; }

        /// <summary>
        /// CurrentUserRespondedAll
        /// </summary>
        [DataMember(Name = "currentUserRespondedAll")]
        public bool CurrentUserRespondedAll { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// CurrentUserIsApprover
        /// </summary>
        [DataMember(Name = "currentUserIsApprover")]
        public bool CurrentUserIsApprover { get; set; }

        /// <summary>
        /// CurrentUserIsInitiator
        /// </summary>
        [DataMember(Name = "currentUserIsInitiator")]
        public bool CurrentUserIsInitiator { get; set; }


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
        /// CreatedBy
        /// </summary>
        [DataMember(Name = "createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// CreatedDate
        /// </summary>
        [DataMember(Name = "createdDate")]
        public string CreatedDate { get; set; }

        /// <summary>
        /// DueDate
        /// </summary>
        [DataMember(Name = "dueDate")]
        public string DueDate { get; set; }

        /// <summary>
        /// ReviewState
        /// </summary>
        [DataMember(Name = "reviewState")]
        public ReviewStates ReviewState { get; set; }

        /// <summary>
        /// ItemsStateUpdationResults
        /// </summary>
        [DataMember(Name = "itemsStateUpdationResults")]
        public List<ReviewItemStateUpdationResult> ItemsStateUpdationResults { get; set; }

        /// <summary>
        /// PostState
        /// </summary>
        [DataMember(Name = "postState")]
        public string PostState { get; set; }

        /// <summary>
        /// ChangeState
        /// </summary>
        [DataMember(Name = "changeState")]
        public StateUpdationTime ChangeState { get; set; }

        /// <summary>
        /// ReviewAssignedToMe
        /// </summary>
        [DataMember(Name = "reviewAssignedToMe")]
        public bool ReviewAssignedToMe { get; set; }


        /// <summary>
        /// RelServerPath
        /// </summary>
        [DataMember(Name = "relServerPath")]
        public string RelServerPath { get; set; }

        /// <summary>
        /// CloseReviewStatus
        /// </summary>
        [DataMember(Name = "closeReviewStatus")]
        public ClosedReviewStatus CloseReviewStatus { get; set; }


        /// <summary>
        /// Area Path
        /// </summary>
        [DataMember(Name = "areaPath")]
        public string AreaPath { get; set; }

        /// <summary>
        /// Gets or sets the review stakeholders
        /// </summary>
        [DataMember(Name = "stakeholders")]
        public List<UserInfo> Stakeholders { get; set; }

        /// <summary>
        /// Gets or sets the review approvers
        /// </summary>
        [DataMember(Name = "approvers")]
        public List<UserInfo> Approvers { get; set; }

        
        /// <summary>
        /// AuditReports Attached Status
        /// </summary>
        [DataMember(Name = "auditReportsAttachedStatus")]
        public string AuditReportsAttachedStatus { get; set; }

        /// <summary>
        /// AutocloseReview
        /// </summary>
        [DataMember(Name = "autoClosed")]
        public bool AutoClosed { get; set; }

        /// <summary>
        /// LinkComponentData
        /// </summary>
        [DataMember(Name = "linkComponentData")]
        public string LinkComponentData { get; set; }

        /// <summary>
        /// ExpirationStatus
        /// </summary>
        [DataMember(Name = "expired")]
        public bool Expired { get; set; }

        /// <summary>
        /// ExistsInMongo
        /// </summary>
        [DataMember(Name = "existsInMongo")]
        [Description("This property tells if review exists in Mongo or it is a legacy review")]
        public bool ExistsInMongo { get; set; }

        /// <summary>
        /// WorkItemHistoryInProcess
        /// </summary>
        [DataMember(Name = "workItemHistoryInProcess")]
        [Description("This property tells if review history updatation in process")]
        public bool WorkItemHistoryInProcess { get; set; }

        /// <summary>
        /// Gets or sets the last modified date
        /// </summary>
        /// <date>
        /// 23 Jan 17
        /// </date>
        [DataMember(Name = "lastModifiedDate")]
        public string LastModifiedDate { get; set; }

        /// <summary>
        /// Gets or sets the last modified by
        /// </summary>
        /// <date>
        /// 23 Jan 17
        /// </date>
        [DataMember(Name = "lastModifiedBy")]
        public TfsUserInfo LastModifiedBy { get; set; }

        /// <summary>
        /// Wire name starts with a capital letter ("InitiatorEmailId"), unlike the camelCase
        /// members around it.
        /// </summary>
        [DataMember(Name = "InitiatorEmailId")]
        public string InitiatorEmailId { get; set; }

        /// <summary>
        /// Uses the TfsUserInfo shape, the same as LastModifiedBy, not UserInfo.
        /// </summary>
        [DataMember(Name = "InitiatorUserInfo")]
        public TfsUserInfo InitiatorUserInfo { get; set; }

        /// <summary>
        /// Determines review association with the tag
        /// </summary>
        /// <date>
        /// 20 Feb 2019
        /// </date>
        [DataMember(Name = "tag")]
        [Description("This property contains the tag added during review creation.")]
        public string Tag { get; set; }

        /// <summary>
        /// Gets or sets the macro created name added during review creation
        /// </summary>
        [DataMember(Name = "createdOn")]
        [Description("This property contains the macro created name added during review creation.")]
        public string CreatedOn { get; set; }
    }
}
