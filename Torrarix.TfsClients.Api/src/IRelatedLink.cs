namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents a work item that is dependent on the current work item.
    /// </summary>
    public interface IRelatedLink : ILink
    {
        /// <summary>
        /// Gets the inverse link type of the link.
        /// </summary>
        string ReverseName { get; }

        /// <summary>
        /// Gets the ID of the related work item.
        /// </summary>
        int RelatedWorkItemId { get; }
    }
}
