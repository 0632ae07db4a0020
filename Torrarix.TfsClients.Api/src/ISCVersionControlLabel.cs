using System;
using torneTo.Web.Common;


namespace Torrarix.TfsClients.Api
{


    /// <summary>
    /// A named label applied to a set of source-control items within a scope.
    /// </summary>
    public interface ISCVersionControlLabel
    {
        /// <summary>
        /// Gets the artifact identifier (Node GUID and changeset ID) of the target changeset package.
        /// </summary>
        Uri ArtifactUri { get; }

        /// <summary>
        /// Gets the comment associated with this changeset.
        /// </summary>
        string Comment { get; }

        /// <summary>
        /// Items associated with the changeset
        /// </summary>
        ISCItem[] Items { get; }


        /// <summary>
        /// Label ID
        /// </summary>
        int LabelId { get; }

        /// <summary>
        /// Last Sorce Control Modify date
        /// </summary>
        DateTime LastModifiedDate { get; }

        /// <summary>
        /// Label
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Owner of this version label
        /// </summary>
        string OwnerName { get; }

        /// <summary>
        /// The source control scope
        /// </summary>
        string Scope { get; }
    }
}
