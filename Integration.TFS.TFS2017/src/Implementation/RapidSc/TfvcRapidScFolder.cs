/*
 * Represents a TFVC folder whose child files and folders sit in internal lists that code in this
 * assembly fills, while the public interface hands them out as arrays.
 */
using System.Collections.Generic;
using System.Linq;
using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.SourceControl.WebApi;

namespace Integration.TFS.TFS2017.Implementation.RapidSc
{
    internal class TfvcRapidScFolder : TfvcRapidScItem, IRapidScFolder
    {
        internal TfvcRapidScFolder(TfvcItem tfvcItem) : base(tfvcItem)
        {
        }

        /// <summary>
        /// Mutable child lists; the public properties copy them, so later additions do not change
        /// arrays already returned.
        /// </summary>
        internal List<TfvcRapidScFile> FilesInternal { get; } = new List<TfvcRapidScFile>();

        internal List<TfvcRapidScFolder> FoldersInternal { get; } = new List<TfvcRapidScFolder>();

        /// <summary>
        /// ToArray copies the list, and array covariance lets the file array be returned as
        /// IRapidScFile[].
        /// </summary>
        public IRapidScFile[] Files
        {
            get
            {
                var files = FilesInternal.ToArray();

                return files;
            }
        }

        public IRapidScFolder[] Folders
        {
            get
            {
                var folders = FoldersInternal.ToArray();

                return folders;
            }
        }
    }
}
