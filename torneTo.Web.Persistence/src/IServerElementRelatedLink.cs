namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Defines an IServerProperty that is a related-property
    /// </summary>
    public interface IServerElementRelatedLink : ILink
    {
        /// <summary>
        /// Gets the display/user friendly name of the opposite (reverse direction) of the name.
        /// For example if the relationship is parent-child, while the Name is parent, the ReverseName is child.
        /// </summary>
        string ReverseName { get; }

        /// <summary>
        /// Gets the id of the linked element if one exists
        /// </summary>
        int RelatedWorkItemId { get; }
    }
}
