namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Interface representing virtual file
    /// </summary>
    public interface IVirtualFile : IVirtualItem
    {
        /// <summary>
        /// Gets the ID ie. workitem id
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets the display name of the sc Item.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the file type.
        /// </summary>
        string FileType { get; }

    }
}
