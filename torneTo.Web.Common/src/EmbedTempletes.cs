namespace torneTo.Web.Common
{
    /// <summary>
    /// The names match FileType members, but the values are 0 and 1 here and 7 and 8 there.
    /// </summary>
    public enum EmbedTempletes
    {
        // ReSharper disable once InconsistentNaming
        VstsQueriesSmartReport,

        // ReSharper disable once InconsistentNaming
        VstsBacklogsSmartReport
    }
}
