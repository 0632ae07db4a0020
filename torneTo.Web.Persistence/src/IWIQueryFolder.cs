using System;

namespace torneTo.Web.Persistence {
    /// <summary>
    /// Defines a folder containing work item queries
    /// </summary>
    public interface IWIQueryFolder {
        /// <summary>
        /// Name of the folder
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Indicates whether the folder is the root node, aka Shared Queries
        /// </summary>
        bool IsRootNode { get; }

        /// <summary>
        /// Indicates whether the folder is fetched into Recycle Bin or not
        /// </summary>
        bool IsDeleted { get; }

        /// <summary>
        /// Gets the fully qualified folder path.
        /// </summary>
        /// <example>Shared Queries/Bugs/Bug - P1</example>
        string Path { get; }

        /// <summary>
        /// Folder's id.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Sub-folders.
        /// </summary>
        IWIQueryFolderCollection SubFolders { get; }

        /// <summary>
        /// The work item queries contained under this folder.
        /// </summary>
        IWIQueryItemCollection Queries { get; }
    }
}
