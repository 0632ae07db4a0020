namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Defines a read-only collection of field metadata (IFieldDefinition) objects.
    /// </summary>
    public interface IServerElementPropertyDefinitionCollection
    {
        /// <summary>
        /// Gets the number of items in this collection.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets an object fromt he collection by index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        IServerElementPropertyDefinition this[int index] { get; }

        /// <summary>
        /// Gets an object from the collection by name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        IServerElementPropertyDefinition this[string name] { get; }

        /// <summary>
        /// Checks to if the collection contains the specified field metadata.
        /// </summary>
        /// <param name="fieldDefinition"></param>
        /// <returns></returns>
        bool Contains(IServerElementPropertyDefinition fieldDefinition);

        /// <summary>
        /// Checks if the field with a specified id exists in the collection.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        bool Contains(int id);

        /// <summary>
        /// Checks if a field with a specified name exists in the collection.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool Contains(string name);

        /// <summary>
        /// Gets a field definition from the collection by id.
        /// If the element is not found, an exception will be thrown of type KeyNotFoundException
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IServerElementPropertyDefinition GetById(int id);

        /// <summary>
        /// Gets the index of the specified field definition or -1 if not found.
        /// </summary>
        /// <param name="fieldDefinition"></param>
        /// <returns></returns>
        int IndexOf(IServerElementPropertyDefinition fieldDefinition);
    }
}
