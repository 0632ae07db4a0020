using torneTo.Web.Common;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    /// <summary>
    /// Holds the review preview information
    /// </summary>
    public class ReviewRequestPreviewParam
    {
        /// <summary>
        /// Holds the selected email ids
        /// </summary>
        [DataMember(Name = "selectedemailids")]
        public List<string> SelectedEmailIds { get; set; }

        /// <summary>
        /// Holds the reviewers information.
        /// </summary>
        [DataMember(Name = "reviewersinfo")]
        public List<UserInfo> ReviewersInfo { get; set; }

        /// <summary>
        /// Holds the deleted reviewers information.
        /// </summary>
        [DataMember(Name = "deletedreviewersinfo")]
        public List<UserInfo> DeletedReviewersInfo { get; set; }

        /// <summary>
        /// Holds the approvers information.
        /// </summary>
        [DataMember(Name = "approversinfo")]
        public List<UserInfo> ApproversInfo { get; set; }

        /// <summary>
        /// Holds the deleted approvers information.
        /// </summary>
        [DataMember(Name = "deletedapproversinfo")]
        public List<UserInfo> DeletedApproversInfo { get; set; }

        /// <summary>
        /// Holds the value whether it's update to existed review 
        /// </summary>
        [DataMember(Name = "isupdatereview")]
        public bool IsUpdateReview { get; set; }

        /// <summary>
        /// Holds the selected work item ids
        /// </summary>
        [DataMember(Name = "selectedworkitemids")]
        public List<int> SelectedWorkItemIds { get; set; }

        /// <summary>
        /// Holds the review due date
        /// </summary>
        [DataMember(Name = "duedate")]
        public string DueDate { get; set; }

        /// <summary>
        /// Holds the review title
        /// </summary>
        [DataMember(Name = "reviewtitle")]
        public string ReviewTitle { get; set; }

        /// <summary>
        /// Holds the value whether Review will be approved as package
        /// </summary>
        [DataMember(Name = "approveaspackage")]
        public bool ApproveAsPackage { get; set; }

        /// <summary>
        /// Holds the value whether re-authentication will be required or not
        /// </summary>
        [DataMember(Name = "passwordonapproval")]
        public bool PasswordOnApproval { get; set; }

        /// <summary>
        /// Holds the value whether the auto close rule is applied or not.
        /// </summary>
        [DataMember(Name = "autocloseruleapplied")]
        public bool AutoCloseRuleApplied { get; set; }

        /// <summary>
        /// Holds the description of the review.
        /// </summary>
        [DataMember(Name = "reviewDescription")]
        public string ReviewDescription { get; set; }

        /// <summary>
        /// Holds the review state (Active, Pending Approval, Complete, Closed)
        /// </summary>
        [DataMember(Name = "postState")]
        public string PostState { get; set; }

        /// <summary>
        /// Holds the review next state auto update
        /// </summary>
        [DataMember(Name = "changeState")]
        public string ChangeState { get; set; }

        /// <summary>
        /// Holds the reminder sender
        /// </summary>
        [DataMember(Name = "reminderSender")]
        public ReminderSenders ReminderSender { get; set; }

        /// <summary>
        /// Holds the review created by display name
        /// </summary>
        [DataMember(Name = "createdBy")]
        public string CreatedBy { get; set; }
    }
}
