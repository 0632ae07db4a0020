using torneTo.Web.Common;
using System.Collections.Generic;
using System.Web;

namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    /// <summary>
    /// Holds the email detail
    /// </summary>
    public class ReviewEmailDetails
    {
        /// <summary>
        /// Holds the requested review title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Holds the requested review description
        /// </summary>
        public string Description { get; set; }
        
        /// <summary>
        /// Holds the value whether it's update to existed review 
        /// </summary>
        public bool IsUpdateReview { get; set; }

        /// <summary>
        /// Holds the email ids
        /// </summary>
        public List<string> EmailIds { get; set; }

        /// <summary>
        /// Holds the approvers information.
        /// </summary>
        public List<UserInfo> Approvers { get; set; }

        /// <summary>
        /// Holds the deleted approvers information.
        /// </summary>
        public List<UserInfo> DeletedApprovers { get; set; }

        /// <summary>
        /// Holds the reviewers information.
        /// </summary>
        public List<UserInfo> Reviewers { get; set; }

        /// <summary>
        /// Holds the deleted reviewers information.
        /// </summary>
        public List<UserInfo> DeletedReviewers { get; set; }
    }
}
