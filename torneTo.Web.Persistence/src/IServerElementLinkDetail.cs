namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Detailed information about the work item link.
    /// </summary>
    public interface IServerElementLinkDetail
    {
        /// <summary>
        /// Gets the id of the source work item.
        /// </summary>
        int SourceId { get; }

        /// <summary>
        /// Gets the target work item id.
        /// </summary>
        int TargetId { get; }

        /// <summary>
        /// Gets the local link id.
        /// </summary>
        int LinkTypeId { get; }

        /// <summary>
        /// Gets the link reference name if any.
        /// </summary>
        string LinkTypeReferenceName { get; }

        /// <summary>
        /// Name of the link.
        /// </summary>
        string LinkTitle { get; }

        /// <summary>
        /// Gets the value indicating the link forward reference.
        /// </summary>
        bool IsLinkForward { get; }

        /// <summary>
        /// Gets the value indicating the link topology. Possible values - Dependency - 1:1 Tree - Unlimited Network - Many:Many
        /// </summary>
        string LinkTopology { get; }
    }
}
