namespace torneTo.Web.Common
{
    /// <summary>
    /// The link type that joins an imported work item to its parent.
    /// </summary>
    public class LinkTypeMetaInfo
    {
        public string Linktype { get; set; }
    }
}
