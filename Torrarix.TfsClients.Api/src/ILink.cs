namespace Torrarix.TfsClients.Api
{

    /// <summary>
    /// Represents the base link type that is extended by IHyperLink and IRelatedLink.
    /// </summary>
    public interface ILink
    {
        /// <summary>
        /// Gets the name of the link type.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets or sets an editorial comment associated with the link when it was saved.
        /// </summary>
        string Comment { get; set; }

        /// <summary>
        /// Gets or sets whether potential editors can change this link.
        /// </summary>
        bool IsLocked { get; set; }

        /// <summary>
        /// Gets whether the link has been saved to the Work Item Tracking server.
        /// </summary>
        bool IsNew { get; }


    }
}
