/*
 * Shared base for TFVC files and folders that holds the wrapped TfvcItem and forwards its path,
 * folder flag and URL.
 */
using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.SourceControl.WebApi;

namespace Integration.TFS.TFS2017.Implementation.RapidSc
{
    internal abstract class TfvcRapidScItem : IRapidScItem
    {
        /// <summary>
        /// Protected so that subclasses read content and metadata from this same item.
        /// </summary>
        protected TfvcItem mInternalTfvcItem;

        protected TfvcRapidScItem(TfvcItem tfvcItem)
        {
            mInternalTfvcItem = tfvcItem;
        }

        public string Path => mInternalTfvcItem.Path;

        public bool IsFolder => mInternalTfvcItem.IsFolder;

        public string Url => mInternalTfvcItem.Url;
    }
}
