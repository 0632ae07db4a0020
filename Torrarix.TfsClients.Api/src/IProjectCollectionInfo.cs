using System;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents information about the project collection.
    /// </summary>
    public interface IProjectCollectionInfo
    {
        /// <summary>
        /// Gets the name of the project collection.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the tfs url of the project collection.
        /// </summary>
        Uri Uri { get; }

        /// <summary>
        /// Gets whether the project collection is offline or not.
        /// </summary>
        bool Offline { get; }

    }
}
