/*
 * Responder kinds: None 0 is the default, and 3 names the combined role.
 */
namespace torneTo.Web.Common
{
    public enum ResponderType
    {
        None = 0,

        Approver = 1,

        Reviewer = 2,

        ApproverAndReviewer = 3,
        Conflict = 4,
        Reject = 5
    }
}
