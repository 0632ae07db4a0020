namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents a Source Control pending check-in.
    /// </summary>
    public interface ISCPendingChange
    {
        /// <summary>
        /// Gets the local path of the Source Control pending change.
        /// </summary>
        string LocalItem { get; }

        /// <summary>
        /// Gets the full path of the pending change on the Source Control server.
        /// </summary>
        string ServerItem { get; }

        /// <summary>
        /// Gets the type of the pending change.
        /// </summary>
        ScChangeType ChangeType { get; }

        /// <summary>
        /// Returns a display string for ChangeType.
        /// </summary>
        string GetLocalizedStringForChangeType();
    }
}
