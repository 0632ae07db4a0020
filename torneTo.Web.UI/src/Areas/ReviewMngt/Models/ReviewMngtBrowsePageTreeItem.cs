using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    /// <summary>
    /// Holds the tree items information in Browse page
    /// </summary>
    public class ReviewMngtBrowsePageTreeItem : ScFileItem
    {
        /// <summary>
        /// Holds the review id
        /// </summary>
        [DataMember(Name = "reviewId")]
        public string ReviewId { get; set; }

        /// <summary>
        /// Holds the styles of the sprite
        /// </summary>
        [DataMember(Name = "spriteCssClass")]
        public string spriteCssClass { get; set; }

        /// <summary>
        /// Holds the value indicating whether the current user is an approver in this review.
        /// </summary>
        [DataMember(Name = "currentUserIsApprover")]
        public bool currentUserIsApprover { get; set; }

        /// <summary>
        /// Holds the value indicating whether the approval re authentication is required or not.
        /// </summary>
        [DataMember(Name = "reAuthenticationRequired")]
        public bool reAuthenticationRequired { get; set; }

        /// <summary>
        /// Holds the value indicating whether the review will be approved as package
        /// </summary>
        [DataMember(Name = "approveAsPackage")]
        public bool approveAsPackage { get; set; }

        /// <summary>
        /// Holds the value indicating whether the auto close rule is applied or not
        /// </summary>
        [DataMember(Name = "autoCloseRuleApplied")]
        public bool autoCloseRuleApplied { get; set; }

        /// <summary>
        /// Holds the value indicating whether the review is assigned to the logged in user.
        /// </summary>
        [DataMember(Name = "isReviewAssignedToMe")]
        public bool isReviewAssignedToMe { get; set; }

        /// <summary>
        /// Holds the review description
        /// </summary>
        [DataMember(Name = "reqReviewDescription")]
        public string reqReviewDescription { get; set; }

        /// <summary>
        /// Holds the created by display name
        /// </summary>
        [DataMember(Name = "createdBy")]
        public string createdBy { get; set; }

        /// <summary>
        /// Holds the raw created date
        /// </summary>
        [DataMember(Name = "createdDate")]
        public string createdDate { get; set; }

        /// <summary>
        /// Holds the formatted created date
        /// </summary>
        [DataMember(Name = "formattedCreatedDate")]
        public string formattedCreatedDate { get; set; }

        /// <summary>
        /// Holds the duedate of the review
        /// </summary>
        [DataMember(Name = "dueDate")]
        public string dueDate { get; set; }

        /// <summary>
        /// Holds the review state
        /// </summary>
        [DataMember(Name = "ReviewState")]
        public ReviewStates ReviewState { get; set; }

        /// <summary>
        /// Holds the value indicating whether the current user is the initiator
        /// </summary>
        [DataMember(Name = "currentUserIsInitiator")]
        public bool currentUserIsInitiator { get; set; }

        /// <summary>
        /// Holds the error message
        /// </summary>
        [DataMember(Name = "errorMessage")]
        public string errorMessage { get; set; }

        /// <summary>
        /// Holds the post state
        /// </summary>
        [DataMember(Name = "postState")]
        public string PostState { get; set; }

        /// <summary>
        /// Holds the change state
        /// </summary>
        [DataMember(Name = "changeState")]
        public StateUpdationTime ChangeState { get; set; }

        /// <summary>
        /// Holds the baseline federated server path
        /// </summary>
        [DataMember(Name = "baselineRelServerPath")]
        public string BaselineRelServerPath { get; set; }

        /// <summary>
        /// Holds the value indicating whether the current user is added as a respond all 
        /// </summary>
        [DataMember(Name = "currentUserRespondAll")]
        public bool CurrentUserRespondAll { get; set; }

        /// <summary>
        /// Holds the area path
        /// </summary>
        [DataMember(Name = "areaPth")]
        public string AreaPath { get; set; }

        /// <summary>
        /// Holds the details of the stake holders.
        /// </summary>
        [DataMember(Name = "stakeHolders")]
        public List<StakeHolderInfo> StakeHolders { get; set; }

        /// <summary>
        /// Holds the details of the approvers the user has chosen for approval authentication.
        /// </summary>
        [DataMember(Name = "approvers")]
        public List<StakeHolderInfo> Approvers { get; set; }

        /// <summary>
        /// Holds the value indicating whether the review request is automatically closed.
        /// </summary>
        [DataMember(Name = "autoClosed")]
        public bool AutoClosed { get; set; }

        /// <summary>
        /// Holds the linked component data.
        /// </summary>
        [DataMember(Name = "linkComponentData")]
        public String LinkComponentData { get; set; }

        /// <summary>
        /// Holds the information indicating whether the audit reports are attached or not.
        /// </summary>
        [DataMember(Name = "auditReportsAttachedStatus")]
        public string AuditReportsAttachedStatus { get; set; }

        /// <summary>
        /// Flag indicating whether this review in the red dog table or not.
        /// </summary>
        [DataMember(Name = "existsInMongo")]
        public bool ExistsInMongo { get; set; }

        /// <summary>
        /// Flag indicating whether the work item history of this review is in process or not.
        /// </summary>
        [DataMember(Name = "workIremHistoryInProcess")]
        public bool WorkIremHistoryInProcess { get; set; }

        /// <summary>
        /// Free text tag sent under the key "tag".
        /// </summary>
        [DataMember(Name = "tag")]
        public string Tag { get; set; }

        /// <summary>
        /// Guid of the team; when not set it is Guid.Empty, not null.
        /// </summary>
        [DataMember(Name = "teamId")]
        public Guid TeamId { get; set; }

        /// <summary>
        /// Display name sent alongside TeamId.
        /// </summary>
        [DataMember(Name = "teamName")]
        public string TeamName { get; set; }

        /// <summary>
        /// Holds the StakeHolder email id of the initiator.
        /// </summary>
        [DataMember(Name = "InitiatorEmailId")]
        public string InitiatorEmailId { get; set; }

        /// <summary>
        /// Full user details of the initiator, beside the bare email id in InitiatorEmailId.
        /// </summary>
        [DataMember(Name = "InitiatorUserInfo")]
        public TfsUserInfo InitiatorUserInfo { get; set; }

        /// <summary>
        /// Holds the value indicating whether the loggedin user is the initiator.
        /// </summary>
        [DataMember(Name = "MyRequestedReviews")]
        public bool MyRequestedReviews { get; set; }

        /// <summary>
        /// Holds the value indicating whether the loggedin user is not the initiator.
        /// </summary>
        [DataMember(Name = "OtherReviews")]
        public bool OtherReviews { get; set; }

        /// <summary>
        /// Holds the review file tool tip text.
        /// </summary>
        [DataMember(Name ="ReviewFileToolTip")]
        public string ReviewFileToolTip { get; set; }

        /// <summary>
        /// Holds the review created item.
        /// </summary>
        [DataMember(Name="createdOn")]
        public string CreatedOn { get; set; }
    }
}
