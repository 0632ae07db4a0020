/*
 * Base for the Git file and folder wrappers: keeps one GitItem and passes its Path, IsFolder and
 * Url straight through, while subclasses read the same field for their own members.
 */
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Integration.TFS.TFS2017.Implementation.RapidSc
{
    class GitRapidScItem
    {
        protected GitItem mInternalGitItem;

        /// <summary>
        /// The item is stored unchecked; with a null item every property throws when read.
        /// </summary>
        protected GitRapidScItem(GitItem gitItem)
        {
            mInternalGitItem = gitItem;
        }

        public string Path
        {
            get
            {
                return mInternalGitItem.Path;
            }
        }

        public bool IsFolder
        {
            get
            {
                return mInternalGitItem.IsFolder;
            }
        }

        public string Url
        {
            get
            {
                return mInternalGitItem.Url;
            }
        }
    }
}
