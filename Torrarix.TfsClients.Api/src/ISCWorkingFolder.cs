namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Maps a server path to a folder on the local machine.
    /// </summary>
    public interface ISCWorkingFolder
    {
        /// <summary>
        /// Gets the ScWorkingFolder path on the local machine.
        /// </summary>
        string LocalItem { get; }

        /// <summary>
        /// Gets the path on the server for this ScWorkingFolder.
        /// </summary>
        string ServerItem { get; }

       
    }
}
