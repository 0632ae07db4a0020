namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents a collection of WorkItem versions.
    /// </summary>
    public interface IRevisionCollection 
    {
       
        /// <summary>
        /// Gets the number of revisions in the collection.
        /// </summary>
        int Count { get; }


        /// <summary>
        /// Gets the revision at the specified index.
        /// </summary>
        IRevision this[int index] { get; }


        /// <summary>
        /// Returns a value indicating whether the revision is in the collection.
        /// </summary>
        /// <param name="value">The Revision object to search for.</param>
        /// <returns>True is the object is in the collection; otherwise, false.</returns>
        bool Contains(IRevision value);

        /// <summary>
        /// Gets the index of the given revision in the collection.
        /// </summary>
        /// <param name="value">The revision to locate in the collection.</param>
        /// <returns>The 1-based index of the revision in the collection, if found; otherwise -1.</returns>
        int IndexOf(IRevision value);

        /// <summary>
        /// Get a revision with a specified version
        /// </summary>
        /// <param name="revVersion">Version number</param>
        /// <returns>IRevision</returns>
        IRevision FindByVersion(int revVersion);

        /// <summary>
        /// Description: Added Helper Method for generating Field \ Type Change History in WorkItem History 
        /// Gets a list of updates to one or more field(s) specified in the parameter (by type). Returns the STOP revision and FROM revision in the Array.
        /// </summary>
        /// <param name="offsetRevId">revision id of the revision from when to start to search for the field update</param>
        /// <param name="FieldIds">int value specifying the field to search the update</param>
        /// <returns>IRevision array</returns>
        IRevision[] FindMostRecentUpdatedRevisionForField(int offsetRevId, int[] FieldIds);
    }
}
