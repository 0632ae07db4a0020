/*
 * A person's role in a review; Initiator is 0, the default, and NotAPartOfReview is 5.
 */
namespace torneTo.Web.Common
{
    public enum ResponderRoles
    {
        Initiator = 0,

        Approver = 1,

        Reviewer = 2, 

        InitiatorAndApprover = 3,

        InitiatorAndReviewer = 4,

        NotAPartOfReview = 5
    }
}
