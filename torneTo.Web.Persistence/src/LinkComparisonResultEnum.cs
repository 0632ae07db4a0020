namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Comparison result of work item links
    /// </summary>
    public enum LinkComparisonResultEnum
    {
        /// <summary>
        /// When work item links are deleted
        /// </summary>
        Deleted,
        /// <summary>
        /// When work item links are not change
        /// </summary>
        None,
        /// <summary>
        /// When work item links are newly added
        /// </summary>
        Added,
    }
}
