/*
 * Data contracts for a folder and file tree shown in a tree drop-down, plus a helper that turns a
 * nested DMS folder tree into a flat list. FileItem and Folder nest through FilesCollection.
 * DMSFolder nests through its Items collection of the same type, which is what
 * FlattenDMSFolderTree walks. The helper copies each qualifying entry with Items cleared and
 * appends it ahead of its descendants, so the output keeps depth-first order without any nesting.
 * Every contract here sets an empty namespace.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.JQX_FoldersAndFilesTreeDropDown
{
    [DataContract(Name = "FileItem", Namespace = "")]
    public class FileItem
    {
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "FilePath")]
        public string FilePath { get; set; }

        [DataMember(Name = "FileBase64String")]
        public string FileBase64String { get; set; }
    }

    [CollectionDataContract(Name = "FilesCollection", Namespace = "")]
    public class FilesCollection : List<FileItem>
    {

    }

    [DataContract(Name = "Folder", Namespace = "")]
    public class Folder
    {
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "Files")]
        public FilesCollection Files { get; set; }
    }

    [CollectionDataContract(Name = "FoldersCollection", Namespace = "")]
    public class FoldersCollection : List<Folder>
    {

    }

    [DataContract(Name = "DMSFolder", Namespace = "")]
    public class DMSFolder
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "teamId")]
        public Guid? TeamId { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "parent")]
        public string Parent { get; set; }

        [DataMember(Name = "path")]
        public string Path { get; set; }

        [DataMember(Name = "isFolder")]
        public bool IsFolder { get; set; }

        [DataMember(Name = "isRoot")]
        public bool IsRoot { get; set; }

        [DataMember(Name = "repositoryId")]
        public Guid? RepositoryId { get; set; }

        [DataMember(Name = "items")]
        public DMSFoldersCollection Items { get; set; }
    }

    public static class DMSFolderHelper
    {
        /// <summary>
        /// Returns entries whose IsFolder is true or whose Name is exactly "My Documents" or
        /// "Shared Documents", in depth-first pre-order. Example: a "My Documents" root with
        /// IsFolder false holds folder A, which holds file f.txt and folder B; the result is [My
        /// Documents, A, B] and f.txt is dropped. A null input gives an empty collection, not null.
        /// </summary>
        public static DMSFoldersCollection FlattenDMSFolderTree(IEnumerable<DMSFolder> folders)
        {
            DebugLogger.LogStart(nameof(DMSFolderHelper), nameof(FlattenDMSFolderTree));
            try
            {
                var flattenedFolders = new DMSFoldersCollection();
                if (folders != null)
                {
                    foreach (var folder in folders)
                    {
                        if (folder != null)
                        {
                            // Both names are matched case-sensitively and let those roots through
                            // even when IsFolder is false; the copy still keeps the original
                            // IsFolder value.
                            if (folder.IsFolder || 
                                folder.Name == "My Documents" || folder.Name == "Shared Documents") // only add folders
                            {
                                // Log the folder being processed
                                DebugLogger.LogDebug($"Processing folder: {folder.Name}, Path: {folder.Path}");
                                
                                // A new object is built so that clearing Items leaves the caller's
                                // tree as it was, and the output has no nested entries.
                                var flattenedFolder = new DMSFolder
                                {
                                    Id = folder.Id,
                                    TeamId = folder.TeamId,
                                    Name = folder.Name,
                                    Parent = folder.Parent,
                                    Path = folder.Path,
                                    IsFolder = folder.IsFolder,
                                    IsRoot = folder.IsRoot,
                                    RepositoryId = folder.RepositoryId,
                                    Items = null
                                };
                                flattenedFolders.Add(flattenedFolder);
                            }
                            else
                            {
                                // Log non-folder items being skipped
                                DebugLogger.LogDebug($"Skipping non-folder item: {folder.Name}, Path: {folder.Path}");
                            }

                            // Process nested items
                            if (folder.Items != null && folder.Items.Count > 0)
                            {
                                DebugLogger.LogDebug($"Processing {folder.Items.Count} child items for folder: {folder.Name}");
                                // Recursion runs for skipped non-folder entries too, so folders
                                // beneath them still reach the output. The recursive call returns
                                // a collection or throws, so only its count decides the branch
                                // below.
                                var nestedFolders = FlattenDMSFolderTree(folder.Items);
                                if (nestedFolders != null && nestedFolders.Count > 0)
                                {
                                    flattenedFolders.AddRange(nestedFolders);
                                    DebugLogger.LogDebug($"Added {nestedFolders.Count} flattened child folders from {folder.Name}");
                                }
                                else
                                {
                                    DebugLogger.LogDebug($"No valid child folders found for: {folder.Name}");
                                }
                            }
                            else
                            {
                                DebugLogger.LogDebug($"No child items for folder: {folder.Name}");
                            }
                        }
                        else
                        {
                            DebugLogger.LogDebug("Skipped null folder item");
                        }
                    }
                }
                else
                {
                    DebugLogger.LogDebug("Input folders collection is null");
                }
                DebugLogger.LogDebug($"Total flattened folders: {flattenedFolders.Count}");
                return flattenedFolders;
            }
            catch (Exception e)
            {
                // A failure in a nested call is logged at its own level and again at each level it
                // passes through on its way up, and it is rethrown unchanged each time.
                DebugLogger.LogError(e);
                throw;
            }
            finally
            {
                // Runs on success and on failure, so each LogStart is paired with one LogEnd.
                DebugLogger.LogEnd(nameof(DMSFolderHelper), nameof(FlattenDMSFolderTree));
            }
        }
    }

    /// <summary>
    /// Collection contract for DMSFolder lists; it serves both as a node's Items and as the
    /// flattened result.
    /// </summary>
    [CollectionDataContract(Name = "DMSFoldersCollection", Namespace = "")]
    public class DMSFoldersCollection : List<DMSFolder>
    {

    }
}
