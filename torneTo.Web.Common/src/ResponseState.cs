/*
 * State of a review response. Approved is 0, so an unset value reads as Approved. Values 9 to 11
 * are the iteration statement states.
 */
namespace torneTo.Web.Common
{
    public enum ResponseState
    {
        Approved = 0,

        Rejected = 1,

        NotRated = 2,

        Comment = 3,

        TextComment = 4,
        // Accepted, Approve -> Approved; Reject -> Rejected; NoResponse, NotResponded -> NotRated.
        ChangeRequested = 5,
        Removed = 6,
        Incomplete = 7,
        Completed = 8,
        ApprovedIterationStatement = 9,
        ModificationRequestIterationStatement = 10,
        RemovedIterationStatement = 11,
        UnRelease = 12
    }
}
