namespace torneTo.Web.Common
{
    /// <summary>
    /// The result of deleting a Word import rule set file.
    /// </summary>
    public class RulesetDeleteFileInfo
    {
        public string FileName { get; set; }

        public WAStatusCode StatusCode { get; set; }
    }
}
