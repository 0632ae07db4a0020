namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Enum identifiying a property type
    /// </summary>
    public enum ServerElementPropertyType
    {
        /// <summary>
        /// Internal property - ex. Changed Date, Changed By, Rev etc. Set by the data-store - all properties are readonly
        /// </summary>
        Internal,

        /// <summary>
        /// Text/Short String
        /// </summary>
        String,

        /// <summary>
        /// Stored as an integer i.e. 1, 2, 3 etc
        /// </summary>
        Integer,

        /// <summary>
        /// A datetime property
        /// </summary>
        DateTime,

        /// <summary>
        /// Unformmated text field
        /// </summary>
        PlainText,

        /// <summary>
        /// String that contains HTML
        /// </summary>
        Html,

        /// <summary>
        /// A string value indicating position in a tree filed such as Iteration Path or Area Path. A '\' character indicates a child node fields
        /// example : primary \ subarea \
        /// </summary>
        TreePath,

        /// <summary>
        /// Read-only property which identifies the history
        /// </summary>
        History,

        /// <summary>
        /// Double Value
        /// </summary>
        Double,

        /// <summary>
        /// Guid Value
        /// </summary>
        Guid,

        /// <summary>
        /// Boolean Value
        /// </summary>
        Boolean,
    }
}
