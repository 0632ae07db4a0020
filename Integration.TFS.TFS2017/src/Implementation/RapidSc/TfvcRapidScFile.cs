/*
 * Exposes one TFVC file through the shared item wrapper, adding its content and content metadata
 * read from the wrapped TfvcItem.
 */
using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.SourceControl.WebApi;

namespace Integration.TFS.TFS2017.Implementation.RapidSc
{
    internal class TfvcRapidScFile : TfvcRapidScItem, IRapidScFile
    {
        internal TfvcRapidScFile(TfvcItem tfvcItem)
            : base(tfvcItem)
        {

        }

        /// <summary>
        /// Builds a new metadata wrapper on every read, so repeated reads give distinct instances.
        /// </summary>
        public IRapidScFileContentMetaData ContentMetaData => new RapidScFileContentMetaData(mInternalTfvcItem.ContentMetadata);

        public string Content => mInternalTfvcItem.Content;
    }
}
