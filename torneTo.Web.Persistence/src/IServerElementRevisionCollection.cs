namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Used to represent a collection of element revisions
    /// </summary>
    public interface IServerElementRevisionCollection
    {
        /// <summary>
        /// The number of elements in the collection
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets (or in some cases loads) an element at the specified index
        /// </summary>
        /// <param name="index">Index of element to fetch.</param>
        /// <returns>Element of the specified index</returns>
        IServerElementRevision this[int index] { get; }

        /// <summary>
        /// Checks if an element is present in the collection already
        /// </summary>
        /// <param name="value">Element to check for existance.</param>
        /// <returns>True if element is found in the collection, else false</returns>
        bool Contains(IServerElementRevision value);

        /// <summary>
        /// Looks for an element at the specified index
        /// </summary>
        /// <param name="value">Element to identify the index for.</param>
        /// <returns>Index of the specified element.</returns>
        int IndexOf(IServerElementRevision value);

        /// <summary>
        /// Finds and returns an element collection by it's backup version
        /// </summary>
        /// <param name="revVersion">Revision number to find the element.</param>
        /// <returns>Element at the specified revision.</returns>
        IServerElementRevision FindByVersion(int revVersion);

        /// <summary>
        /// Finds revisions that is modified for a certain field
        /// </summary>
        /// <param name="offsetRevId">Revision Id
        /// Finds revision before this Revison Id
        /// should be negetive</param>
        /// <param name="FieldIds">Start field id</param>
        /// <returns>Revisions list</returns>
        IServerElementRevision[] FindMostRecentUpdatedRevisionForField(int offsetRevId, int[] FieldIds);
    }
}
