using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Defines an interface for an element property
    /// </summary>
    public interface IServerElementProperty
    {
        /// <summary>
        /// Gets the Field Type for an element property, accepted values are
        /// all the types defined in the interface ServerElementPropertyType
        /// </summary>
        string FieldType { get; }

        /// <summary>
        /// Checks if the HTML have also an inner flag to check again
        /// </summary>
        bool IsHtml { get; }

        /// <summary>
        /// Gets the metadata of allowed values for a string property - ex. Task - to-do, In Progress, Done
        /// </summary>
        ICollection<string> AllowedValues { get; }

        /// <summary>
        /// Gets the flag indicating if the property has a internal meta-data hard set for constraint values
        /// </summary>
        bool HasAllowedValuesList { get; }

        /// <summary>
        /// Gets the flag indicating if the property value has a external meta-data defined contraint expression
        /// </summary>
        bool HasPatternMatch { get; }

        /// <summary>
        /// Gets the unqiue identifier
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets the flag indicating if this property is computed and not editable in the data store
        /// </summary>
        bool IsComputed { get; }

        /// <summary>
        /// Gets the flag indicating if the property value has changed from the source
        /// </summary>
        bool IsDirty { get; }

        /// <summary>
        /// Gets the flag indicating if the property is editable.
        /// </summary>
        bool IsEditable { get; }

        /// <summary>
        /// Gets a value indicating if the values for this element are allowed to changed outside of the constraints set
        /// </summary>
        bool IsLimitedToAllowedValues { get; }

        /// <summary>
        /// Gets a value indicating if the value for this element is required
        /// </summary>
        bool IsRequired { get; }

        /// <summary>
        /// Gets a value indicating if the value is valid
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Gets the display/user friendly name for this element
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the original value of the property when this element was
        /// This can be null if this element was newly created based
        /// on a certain type, if this property is null and the Value(s) is
        /// not null then all the values should be considered as new (dirty)
        /// </summary>
        object OriginalValue { get; }

        /// <summary>
        /// Gets the reference name of this property
        /// </summary>
        string ReferenceName { get; }

        /// <summary>
        /// Gets the status of this element: new [saved for the first time],
        /// unchanged [in the data-store], modified [changed since last save],
        ///  [new element field], deleted [awaiting deletion]
        /// </summary>
        string Status { get; }

        /// <summary>
        /// Gets or sets the value of this property or return null if there is no value for this property
        /// </summary>
        object Value { get; set; }
    }
}
