using System.Collections.Generic;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents the current value for a WorkItem field.
    /// </summary>
    public interface IField
    {
       
       
        /// <summary>
        /// Gets a list of the values that are valid for the field.
        /// </summary>
        ICollection<string> AllowedValues { get; }

        /// <summary>
        /// Gets whether the AllowedValues collection has a restricted set of values for this field.
        /// </summary>
        bool HasAllowedValuesList { get; }

        /// <summary>
        /// Gets whether this field is constrained by a regular expression.
        /// </summary>
        bool HasPatternMatch { get; }

        /// <summary>
        /// Gets the ID for this field.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets if the current value of this field is computed and not directly editable.
        /// </summary>
        bool IsComputed { get; }

        /// <summary>
        /// Gets if the value of this field has been modified since the parent WorkItem was retrieved or last saved.
        /// </summary>
        bool IsDirty { get; }

        /// <summary>
        /// Gets whether this field is editable. If the field is non-editable trying to set the value will throw an exception.
        /// </summary>
        bool IsEditable { get; }

        /// <summary>
        /// Gets whether the Value of this Field MUST be one of the AllowedValues.
        /// </summary>
        bool IsLimitedToAllowedValues { get; }

        /// <summary>
        /// Gets whether this field is required (cannot be set to DBNull.Value or Null). Attempting to save the parent WorkItem with an empty required field will generate an error when you call IWorkItemStore.Save().
        /// </summary>
        bool IsRequired { get; }

        /// <summary>
        /// Gets whether the Value of this Field is valid, given the AllowedValues list and the consistency of this field with any other fields on the WorkItem.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Gets the name of this field.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the original value of this field when the parent WorkItem was retrieved.
        /// </summary>
        object OriginalValue { get; }

        /// <summary>
        /// Gets the full name of this field.
        /// </summary>
        string ReferenceName { get; }

        /// <summary>
        /// Gets whether this field is valid in the current context. If it is not, the Status property will contain an error message.
        /// </summary>
        string Status { get; }

        /// <summary>
        /// Gets or sets the current value of this field.
        /// </summary>
        object Value { get; set; }


        /// <summary>
        /// Gets a value indicating a Html Field
        /// </summary>
        bool IsHtml { get; }

        /// <summary>
        /// Gets the DataType of the field value
        /// </summary>
        string FieldDataType { get; }
    }
}
