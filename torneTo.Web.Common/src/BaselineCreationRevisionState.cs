/*
 * States for creating a baseline or review from a revision, plus outcome states. No member has an
 * explicit number, so each value is its position from 0 (None is 6), and inserting a member shifts
 * every later value.
 */
namespace torneTo.Web.Common
{
    public enum BaselineCreationRevisionState
    {
        CreateBaselineWithLatestRevision,

        CreateBaselineWithExistingRevision,

        CreateReviewWithLatestRevision,

        CreateReviewWithWorkItemRevisionApprovedOrReject,

        CreateReviewWithWorkItemLatestRevisionNotApprovedOrReject,

        CreateReviewWithExistingRevision,

        None,

        WorkItemRevisionChanged,

        PreviousBaselineMissing,

        WorkItemIndexUpdated,
    }
}
