namespace torneTo.Web.Common
{
    /// <summary>
    /// An uploaded Word file converted for display.
    /// </summary>
    public class WordImportOutput
    {
        public string ReportOutputType { get; set; }

        public string ReportName { get; set; }

        public string Text { get; set; }

        public bool Success { get; set; }
    }
}
