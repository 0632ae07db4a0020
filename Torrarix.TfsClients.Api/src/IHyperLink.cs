namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents a link to a URI associated with a WorkItem.
    /// </summary>
    public interface IHyperLink : ILink
    {
        /// <summary>
        /// Gets the component of the Location string following the # in the string.
        /// </summary>
        string Location { get; }
    }
}
