/*
 * Holds a folder's child files and subfolders in two lists that start empty and are filled from
 * outside through the internal properties. The public Files and Folders properties hand out array
 * copies of those lists.
 */
using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using System.Collections.Generic;

namespace Integration.TFS.TFS2017.Implementation.RapidSc
{
    class GitRapidScFolder :  GitRapidScItem,  IRapidScFolder
    {
        /// <summary>
        /// Nothing in this class adds to this list; callers fill it through FilesInternal.
        /// </summary>
        List<GitRapidScFile> mFiles = new List<GitRapidScFile>();
        List<GitRapidScFolder> mFolders = new List<GitRapidScFolder>();

        internal GitRapidScFolder(GitItem tfvcItem) : base(tfvcItem)
        {
        }

        /// <summary>
        /// Returns the live list, so items added by the caller appear in later reads of Files.
        /// </summary>
        internal List<GitRapidScFile> FilesInternal
        {
            get
            {
                return mFiles;
            }
        }

        internal List<GitRapidScFolder> FoldersInternal
        {
            get
            {
                return mFolders;
            }
        }

        public IRapidScFile[] Files
        {
            get
            {
                // ToArray copies the list, so changing the returned array leaves mFiles untouched;
                // a folder with no files gives a zero-length array.
                IRapidScFile[] files = mFiles.ToArray();
                return files;
            }
        }

        public IRapidScFolder[] Folders
        {
            get
            {
                IRapidScFolder[] folders = mFolders.ToArray();
                return folders;
            }
        }
    }
}
