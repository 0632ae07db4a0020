namespace torneTo.Web.Common
{
    /// <summary>
    /// The result of uploading a Word import rule set file.
    /// </summary>
    public class RulesetUploadFileInfo
    {
        public string FileName { get; set; }

        public WAStatusCode StatusCode { get; set; }
    }
}
