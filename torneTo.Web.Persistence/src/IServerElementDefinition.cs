namespace torneTo.Web.Persistence {
    /// <summary>
    /// Defines metadata for elements (rows) of certain type in a data-store
    /// </summary>
    public interface IServerElementDefinition {

        /// <summary>
        /// A user friendly description of the element type
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the field definitions comprising this element.
        /// </summary>
        IServerElementPropertyDefinitionCollection FieldDefinitions { get; }

        /// <summary>
        /// The element type name (i.e incident, requirement, test etc)
        /// </summary>
        string Name { get; }
    }
}
