namespace torneTo.Web.Common
{
    /// <summary>
    /// Failure states of the review workflow, sent as ExceptionDetails.Status.
    /// </summary>
    public enum WorkflowState
    {
        MetaInfoNotFound = 1,
        FeedbackRequestNotFound = 2,
        InvalidParameters = 3,
        ReviewingwItemNotFound = 4
    }
}
