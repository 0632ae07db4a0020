using System.Xml;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents a collection of FieldDefinition objects.
    /// </summary>
    public interface IFieldDefinitionCollection
    {
        /// <summary>
        /// Gets the number of fields in the collection.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the Fields definition and correcponding values on their visiblilty on the current workitem.
        /// Returns null when it comes as null or empty from TFS.
        /// </summary>
        XmlDocument VisibleFieldsData { get; }

        /// <summary>
        /// Gets the field definition by its index position.
        /// </summary>
        IFieldDefinition this[int index] { get; }

        /// <summary>
        /// Gets the field definition by its name.
        /// </summary>
        IFieldDefinition this[string name] { get; }

        /// <summary>
        /// Returns a value indicating whether a field definition is in the collection.
        /// </summary>
        bool Contains(IFieldDefinition fieldDefinition);

        /// <summary>
        /// Returns a value indicating whether a field definition is in the collection.
        /// </summary>
        /// <param name="id">The ID of the field definition to search for.</param>
        /// <returns>True if the field definition is found in the collection; otherwise, false.</returns>
        bool Contains(int id);

        /// <summary>
        /// Returns a value indicating whether a field definition is in the collection.
        /// </summary>
        /// <param name="name">The name of the field definition to search for.</param>
        /// <returns>True if the field definition is found in the collection; otherwise, false.</returns>
        bool Contains(string name);

        /// <summary>
        /// Gets the field definition by its ID.
        /// </summary>
        /// <param name="id">The ID of the field definition to return.</param>
        /// <returns>The IFieldDefinition object for the specified ID.</returns>
        IFieldDefinition GetById(int id);

        /// <summary>
        /// Gets the index of a field definition in the collection.
        /// </summary>
        /// <param name="fieldDefinition">The field definition to locate in the collection.</param>
        /// <returns>The index of the field definition in the collection, if found; otherwise, -1.</returns>
        int IndexOf(IFieldDefinition fieldDefinition);
    }

}
