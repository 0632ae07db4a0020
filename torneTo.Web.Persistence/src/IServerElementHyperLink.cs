namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Interface representing an element property that is a hyper-link
    /// </summary>
    public interface IServerElementHyperLink : ILink
    {
        /// <summary>
        /// Gets the Location of the link.
        /// </summary>
        string Location { get; }
    }
}
