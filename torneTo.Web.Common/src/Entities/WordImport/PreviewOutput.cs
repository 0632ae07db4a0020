namespace torneTo.Web.Common
{
    /// <summary>
    /// The preview of a Word import: the work items found, the document as HTML and the cache key
    /// under which the work items are kept.
    /// </summary>
    public class PreviewOutput
    {
        public WorkItemMetaInfoCollection WorkItemMetaInfoColl { get; set; }

        public string Html { get; set; }

        public string RedisGuidId { get; set; }
    }
}
