/*
 * Reviewer kinds; Approver is 0, so an unset value means Approver.
 */
namespace torneTo.Web.Common
{
    public enum ReviewerType
    {
        Approver = 0,

        StakeHolder = 1,

        Initiator = 2,

        WorkItem = 3,
        Unknown = 4
    }
}
