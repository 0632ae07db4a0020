namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    /// <summary>
    /// The client's choices sent with a review request job: whether the user already saw (and
    /// edited) the e-mail preview, and whether the new review goes into the review tree.
    /// </summary>
    public class RequestReviewSendParam
    {
        public bool IsPreviewShown { get; set; }

        public bool AddRequestItemInTree { get; set; }
    }
}
