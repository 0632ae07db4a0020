namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Defines the various types of statuses an item
    /// </summary>
    public enum ItemStatuses
    {
        /// <summary>
        /// The item is checked in
        /// </summary>
        CheckedIn,

        /// <summary>
        /// The item is checkout
        /// </summary>
        CheckedOut,

        /// <summary>
        /// The item is checked out by another user
        /// </summary>
        CheckedOutToOther,

        /// <summary>
        /// When the statuses are not meaningful.
        /// </summary>
        None
    }
}
