using System;

namespace Torrarix.TfsClients.Api
{



    /// <summary>
    /// An item as stored at a given changeset on the source-control server.
    /// </summary>
    public interface ISCItem
    {
        /// <summary>
        /// Gets the artifact identifier (Node GUID and changeset ID) of the target changeset package.
        /// </summary>
        Uri ArtifactUri { get; }
        /// <summary>
        /// Changeset containing this item
        /// </summary>
        int ChangesetId { get; }
        /// <summary>
        /// Time when this tiem was created
        /// </summary>
        DateTime CheckinDate { get; }
        /// <summary>
        /// True if the item is a branch item
        /// </summary>
        bool IsBranch { get; }
        /// <summary>
        /// Item ID
        /// </summary>
        int ItemId { get; }
        /// <summary>
        /// Path of this item ON the SC
        /// </summary>
        string ServerItem { get; }



    }
}
