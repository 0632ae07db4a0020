namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Work item changes types
    /// </summary>
    public enum WorkItemComparisonResultEnum
    {
        /// <summary>
        /// When work item changes
        /// </summary>
        Change,

        /// <summary>
        /// When work item not chanegd
        /// </summary>
        NoChange,

        /// <summary>
        /// When work item not found
        /// </summary>
        NotFounded,
    }
}
