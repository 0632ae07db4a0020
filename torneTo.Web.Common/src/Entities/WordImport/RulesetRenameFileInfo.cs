namespace torneTo.Web.Common
{
    /// <summary>
    /// The result of renaming a Word import rule set file.
    /// </summary>
    public class RulesetRenameFileInfo
    {
        public string OldFileName { get; set; }

        public string NewFileName { get; set; }

        public WAStatusCode StatusCode { get; set; }
    }
}
