namespace torneTo.Web.Persistence {
    /// <summary>
    /// Defines a saved revision of an  element.
    /// A revision is IServerProperties (or IServerElementPropertyCollection) at a particular state as defined
    /// by the data storage
    /// </summary>
    public interface IServerElementRevision {
        /// <summary>
        /// The attachments collection for this revision.
        /// </summary>
        IServerElementAttachmentCollection Attachments { get; }

        /// <summary>
        /// A collection of all IServerProperties objects associated with and making up this element
        /// </summary>
        IServerElementPropertyCollection Fields { get; }

        /// <summary>
        /// Index of this item in a collection of instances of IServerElementRevision
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Gets the links collection.
        /// </summary>
        ILinksCollection Links { get; }

        /// <summary>
        /// The dependent/parent element
        /// </summary>
        IServerElement WorkItem { get; }

        /// <summary>
        /// Gets the tagline containing backup date and user.
        /// </summary>
        /// <returns>tag line string.</returns>
        string GetTagLine();

        /// <summary>
        /// The revision version. For TFS this should correspond with the revision number,
        /// for backup storages this would signify the version of the backup
        /// </summary>
        int Version { get; }
    }
}
