namespace torneTo.Web.UI.Areas.Traceability.Models
{
    /// <summary>
    /// Input source of a traceability matrix.
    /// </summary>
    public enum InputOptionType
    {
        /// <summary>
        /// Zero is the default, so an unset option reads as Queries.
        /// </summary>
        Queries = 0,
        WorkItemType = 1
    }
}
