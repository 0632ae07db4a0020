using System;

namespace Torrarix.TfsClients.Api
{



    /// <summary>
    /// A source-control changeset as seen by the client, together with the work items linked to it.
    /// </summary>
    public interface ISCChangeset
    {
        /// <summary>
        /// Gets the artifact identifier (Node GUID and changeset ID) of the target changeset package.
        /// </summary>
        Uri ArtifactUri { get; }

        /// <summary>
        /// Gets the numeric ID of this changeset.
        /// </summary>
        int ChangesetId { get; }

        /// <summary>
        /// Gets the comment associated with this changeset.
        /// </summary>
        string Comment { get; }

       


        /// <summary>
        /// Gets the committer of the changeset.
        /// </summary>
        string Committer { get; }

        /// <summary>
        /// Gets the date and time when this changeset was committed.
        /// </summary>
        DateTime CreationDate { get; }

        /// <summary>
        /// Gets the owner (who checked it in) of the changeset.
        /// </summary>
        string Owner { get; }



        /// <summary>
        /// Gets the list of WorkItems currently associated with this changeset.
        /// </summary>
        IWorkItem[] WorkItems { get; }
    }
}
