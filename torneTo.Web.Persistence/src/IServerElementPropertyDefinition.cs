using System;
using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Defines metadata for a server element property
    /// </summary>
    public interface IServerElementPropertyDefinition
    {
        /// <summary>
        /// Gets a criteria of values to set on this element - ex. {"DD-MM/YY" , "MM,DD/YY"}
        /// </summary>
        ICollection<string> AllowedValues { get; }

        /// <summary>
        /// Gets a value indicating if the property can be sorted by the source
        /// </summary>
        bool CanSortBy { get; }

        /// <summary>
        /// Gets user friendly helptext, if applicable
        /// </summary>
        string HelpText { get; }

        /// <summary>
        /// Gets the store id of this property
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets a value indicating if on server this field is automatically computed and not editable
        /// </summary>
        bool IsComputed { get; }

        /// <summary>
        /// Gets a value indicating ifthe property is editable since some properties are read only and computed such as
        /// ChangeDate
        /// </summary>
        bool IsEditable { get; }

        /// <summary>
        /// Gets a value indicating if this property is indexed and can be used as
        /// part of a hard filter and/or OData querying.
        /// </summary>
        bool IsIndexed { get; }

        /// <summary>
        /// Gets a value indicating if the property can be used as part of a filter
        /// </summary>
        bool IsQueryable { get; }

        /// <summary>
        /// Gets a value indicating if the property can be used as part of a report
        /// </summary>
        bool IsReportable { get; }

        /// <summary>
        /// Gets the name of the element used as an identifier
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the user friendly display name for this property
        /// </summary>
        string Label { get; }

        /// <summary>
        /// Gets the type of the element as a system type, ex. Int, String, DateTime as DCR defines
        /// </summary>
        Type SystemType { get; }

        /// <summary>
        /// Gets the property type for this IServerElementProperty.
        /// </summary>
        ServerElementPropertyType FieldType { get; }

        /// <summary>
        /// Specifies whether the property should be visible in UI
        /// </summary>
        bool IsVisibleOnUI { get; }

        /// <summary>
        /// Gets the reference name of this property
        /// </summary>
        string ReferenceName { get; }
    }
}
