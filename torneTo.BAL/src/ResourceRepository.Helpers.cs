using System.Collections.Generic;
using torneTo.Web.Persistence;

namespace torneTo.BAL
{
    /// <summary>
    /// Server path helpers of ResourceRepository: renaming the last segment of a path and listing
    /// the files under a folder.
    /// </summary>
    public partial class ResourceRepository
    {
        /// <summary>
        /// The path with its last segment ("/" and name) replaced by newName, which starts with "/":
        /// "/docs/12_spec.xml" and "/12_draft.xml" give "/docs/12_draft.xml".
        /// </summary>
        private string ReplaceRelServerPath(string serverPath, string newName)
        {
            int lastIndex = serverPath.LastIndexOf('/');
            return (lastIndex < 0 ? string.Empty : serverPath.Substring(0, lastIndex)) + newName;
        }

        /// <summary>
        /// The relative server paths of every file under the folder (relative server path), at
        /// any depth; none when the folder is not found.
        /// </summary>
        private List<string> GetAllRelServerPathFilesUnderFolder(string type, string folderRelServerPath)
        {
            var relServerPaths = new List<string>();
            var folder = mSourceControl.ActiveRootDirectory.Get(mSourceControl.ServerPath + folderRelServerPath) as ISourceControlFolder;
            var folders = new Queue<ISourceControlFolder>();
            if (folder != null)
            {
                folders.Enqueue(folder);
            }
            while (folders.Count > 0)
            {
                foreach (ISourceControlItem item in folders.Dequeue().Items)
                {
                    if (item.IsFile)
                    {
                        relServerPaths.Add(GetRelativePath(item.Path, true));
                    }
                    else if (item is ISourceControlFolder subFolder)
                    {
                        folders.Enqueue(subFolder);
                    }
                }
            }
            return relServerPaths;
        }
    }
}
