namespace torneTo.Web.Common
{
    /// <summary>
    /// The Word file to preview and the rule set to read it with.
    /// </summary>
    public class PreviewParam
    {
        public string FilePath { get; set; }

        public string RuleSet { get; set; }
    }
}
