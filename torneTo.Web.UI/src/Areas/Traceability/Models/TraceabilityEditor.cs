/*
 * Holds the settings for a traceability editor: an input option type, plus a query record with a
 * guid and a label each for the row and the column.
 */
namespace torneTo.Web.UI.Areas.Traceability.Models
{
    public class TraceabilityEditorInfo
    {
        public InputOptionType InputOptionType { get; set; }
        public TraceabilityEditorQueryInfo EditorQueriesInfo { get; set; }
    }

    public class TraceabilityEditorQueryInfo
    {
        public string RowGuid { get; set; }
        public string RowLabel { get; set; }
        public string ColumnGuid { get; set; }
        public string ColumnLabel { get; set; }
    }
}
