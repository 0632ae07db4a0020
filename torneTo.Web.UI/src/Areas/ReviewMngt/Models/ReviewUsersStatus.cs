namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    /// <summary>
    /// Holds the review participating users status information
    /// </summary>
    public class ReviewUsersStatus
    {
        /// <summary>
        /// Holds the user name
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Holds the status
        /// </summary>
        public string Status { get; set; }
    }
}
