namespace torneTo.Web.UI.Utilities
{
    /// <summary>
    /// State of a background job.
    /// </summary>
    public enum JobStates
    {
        /// <summary>
        /// Values are powers of two, so states can be combined as bit flags; zero is not a defined
        /// state.
        /// </summary>
        Queued = 1,
        Processing = 2,
        Succeeded = 4,
        NotFound = 8,
        Error = 16,
        WaitingForParentTask = 32
    }
}
