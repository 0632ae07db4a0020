using System;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents information about the specified Project Collection.
    /// </summary>
    public interface IProjectCollectionNode
    {
        /// <summary>
        /// Gets the name of the Project Collection.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the description of the Project Collection.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the GUID of the Project Collection.
        /// </summary>
        Guid CollectionGuid { get; }
    }
}
