namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents a collection of Fields that specify the parameters and dimensions of a single WorkItem.
    /// </summary>
    public interface IFieldCollection
    {
        /// <summary>
        /// Gets the number of fields in this collection.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the field at the specified index.
        /// </summary>
        IField this[int index] { get; }

        /// <summary>
        /// Gets the field with the specified name or index.
        /// </summary>
        IField this[string name] { get; }

        /// <summary>
        /// Returns a value indicating whether a field is in the collection.
        /// </summary>
        /// <param name="value">The IField object to search for.</param>
        /// <returns>True if the IField object is found in the collection; otherwise, false.</returns>
        bool Contains(IField value);

        /// <summary>
        /// Returns a value indicating whether a field is in the collection.
        /// </summary>
        /// <param name="id">The ID of the field to search for.</param>
        /// <returns>True if the field is found in the collection; otherwise, false.</returns>
        bool Contains(int id);

        /// <summary>
        /// Returns a value indicating whether a field is in the collection.
        /// </summary>
        /// <param name="fieldName">The Name of the field to search for.</param>
        /// <returns>True if the field is found in the collection; otherwise, false.</returns>
        bool Contains(string fieldName);

        /// <summary>
        /// Gets a field from the field collection by its unique ID.
        /// </summary>
        /// <param name="id">The ID of the field to return.</param>
        /// <returns>The IField of the specified ID.</returns>
        IField GetById(int id);

        /// <summary>
        /// Gets the index number of the given field in this collection.
        /// </summary>
        /// <param name="value">The field to search for.</param>
        /// <returns>The 1-based index of the field, otherwise -1.</returns>
        int IndexOf(IField value);

        /// <summary>
        /// Gets a field from the field collection by its unique ID.
        /// </summary>
        /// <param name="id">The ID of the field to return.</param>
        /// <returns>The IField of the specified ID, otherwise NULL.</returns>
        IField TryGetById(int id);
    }
}
