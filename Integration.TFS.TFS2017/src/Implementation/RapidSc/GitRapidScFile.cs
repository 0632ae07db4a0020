/*
 * Presents a Git item as a file, returning its content text directly and wrapping its content
 * metadata for callers of the file interface.
 */
using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.SourceControl.WebApi;

namespace Integration.TFS.TFS2017.Implementation.RapidSc
{
    class GitRapidScFile : GitRapidScItem , IRapidScFile
    {
        internal GitRapidScFile(GitItem tfvcItem) : base(tfvcItem)
        {
        }

        public IRapidScFileContentMetaData ContentMetaData
        {
            get
            {
                // Each read builds a new wrapper around the item's ContentMetadata, so two reads
                // give distinct objects.
                return new RapidScFileContentMetaData(mInternalGitItem.ContentMetadata);
            }
        }

        public string Content
        {
            get
            {
                return mInternalGitItem.Content;
            }
        }
    }
}
