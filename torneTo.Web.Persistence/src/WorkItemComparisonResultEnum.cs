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

        /// <summary>
        /// When the work item is only in the first side of the comparison
        /// </summary>
        Added,

        /// <summary>
        /// When the work item is only in the second side of the comparison
        /// </summary>
        Removed,

        /// <summary>
        /// When the work item no longer exists on the server
        /// </summary>
        Deleted,
    }
}
