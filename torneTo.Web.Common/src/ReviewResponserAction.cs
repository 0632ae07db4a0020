/*
 * Responder actions; None is 4, so default 0 is AddComment.
 */
namespace torneTo.Web.Common
{
    public enum ReviewResponserAction
    {
        AddComment = 0,

        UpdateWiLink = 1,

        Reject = 2,

        DecisionOnReviewAction = 3,

        None = 4
    }
}
