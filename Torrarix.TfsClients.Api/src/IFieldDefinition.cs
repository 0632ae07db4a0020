using System.Collections.Generic;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents the definition of the fields used by WorkItems.
    /// </summary>
    public interface IFieldDefinition
    {

       
        /// <summary>
        /// Gets a list of the values that are valid for this field. This property will return an empty collection if the field does not have restricted set of values.
        /// </summary>
        ICollection<string> AllowedValues { get; }

        /// <summary>
        /// Gets whether you can sort the query results by this field. If false, attempting to do so will generate an exception.
        /// </summary>
        bool CanSortBy { get; }

        /// <summary>
        /// Gets a help string for this field, explaining its purpose and use.
        /// </summary>
        string HelpText { get; }

        /// <summary>
        /// Gets the ID of this field in the TFS data store.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets whether the value of this field is computed based on other factors.
        /// </summary>
        bool IsComputed { get; }

        /// <summary>
        /// Gets whether the value of this field is editable in this context.
        /// </summary>
        bool IsEditable { get; }

        /// <summary>
        /// Gets whether the value of this field is indexed in the data store.
        /// </summary>
        bool IsIndexed { get; }

        /// <summary>
        /// Gets whether this field can be used in a query.
        /// </summary>
        bool IsQueryable { get; }

        /// <summary>
        /// Gets whether this field can be used to generate a report.
        /// </summary>
        bool IsReportable { get; }

        /// <summary>
        /// Gets the name of this field.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Gets the displaylabel of this field.
        /// </summary>
        string Label { get; }

        /// <summary>
        /// Gets the system data type of the value this field can accept.
        /// </summary>
        System.Type SystemType { get; }
        /// <summary>
        /// Gets the field type of the value this field can accept.
        /// </summary>
        WIFieldType FieldType { get; }

        /// <summary>
        /// Gets whether the value of this field is visble and editable
        /// </summary>
        bool IsVisibleOnUI { get; }

        /// <summary>
        /// Gets the reference name of the value of this field
        /// </summary>
        string ReferenceName { get; }
    }
}
