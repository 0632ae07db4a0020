/*
 * Outcome of a closed review. None = 0 is the default and 1 means no status could be found. Values
 * 2 to 11 summarize the mix of approved, rejected and missing responses from approvers and
 * stakeholders. Every value is explicit, so reordering members keeps each number.
 */
namespace torneTo.Web.Common
{
  public enum ClosedReviewStatus
  {
    None = 0,

    UnableToFindStatus = 1,

    AllRejected = 2,

    AllApproved = 3,

    AllNotResponded = 4,

    SomeApprovedSomeRejected = 5,

    SomeApprovedSomeRejectedSomeNotResponded = 6,

    SomeApprovedSomeNotRespondd = 7,

    SomeRejectedSomeNotRespondd = 8,

    StakeHolderAllResponded = 9,

    StakeHolderAllNotResponded = 10,

    StakeHolderSomeRespondedSomeNot = 11,

    // Closing outcomes that reject the review as a whole, whatever the single responses were.
    Rejected = 12,

    ForcedRejectedPartialResponse = 13,

    ForcedRejectedOfflineMode = 14,

    ForcedRejectedEditorsPickDyet = 15,

    ApproversUnVoted = 16,

    ApproversVotingIncomplete = 17,

    ApproversRejected = 18,

    RejectWithOneNo = 19,
  }
}
