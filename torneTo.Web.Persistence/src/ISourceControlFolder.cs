using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Interface representing source control folder
    /// </summary>
    public interface ISourceControlFolder : ISourceControlItem
    {
        /// <summary>
        /// Gets the collection of sub items.
        /// </summary>
        ISourceControlItemCollection Items { get; }

        /// <summary>
        /// Creates a folder inside the current folder
        /// </summary>
        /// <param name="folderName">Name of the folder.</param>
        /// <returns>Returns response of web api</returns>
        OperationResult CreateFolder(string folderName);

        /// <summary>
        /// Adds the file to current folder.
        /// </summary>
        /// <param name="stream">Stream of the file content.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="template">Template type of the file.</param>
        /// <param name="description">Description of the file,default "".</param>
        /// <param name="tags">Tags of the file,default "".</param>
        /// <param name="smartDocsTemplate">IsValidationRequired,IsActiveTemplate,InputParmCnt,OutputParmCnt,DefaultColumnCount </param>
        /// <returns>Returns response of web api</returns>
        OperationResult AddFile(Stream stream, string fileName, string template, string description = "", string tags = "", SmartDocsTemplate smartDocsTemplate = null);

        /// <summary>
        /// Adds the file to current folder.
        /// </summary>
        /// <param name="contentId">Content Id of the file.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="template">Template type of the file.</param>
        /// <param name="description">Description of the file,default "".</param>
        /// <param name="tags">Tags of the file,default "".</param>
        /// <returns>Returns response of web api</returns>
        OperationResult AddFile(Guid contentId, string fileName, string template, string description = "", string tags = "");

        /// <summary>
        /// Add file to current directory from stream
        /// </summary>
        /// <param name="stream">Stream of the file content</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="shouldRefresh"> </param>
        /// <param name="template">Template type of the file</param>
        /// <param name="description">Description of the file,default "".</param>
        /// <param name="tags">Tags of the file,default "".</param>
        /// <returns>IfileStatus</returns>
        OperationResult AddFile(Stream stream, string fileName, bool shouldRefresh, string template, string description = "", string tags = "", SmartDocsTemplate smartDocsTemplate = null);

        /// <summary>
        /// Validates the file exist in source control folder or not.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        bool IsFileExistsInSourceControl(string fileName);

        /// <summary>
        /// Renames the file.
        /// </summary>
        /// <param name="oldFileName">Old Name of the file</param>
        /// <param name="newFileName">New name of the file</param>
        /// <param name="isCaseSensitive">check for case sensitive true/false</param>
        /// <returns>Returns response of web api</returns>
        OperationResult RenameFile(string oldFileName, string newFileName, bool isCaseSensitive = false);

        /// <summary>
        /// Gets the virtual item sub items.
        /// </summary>
        /// <param name="type">Template for file extension filter.</param>
        /// <param name="withWorkItem">should get workitem information also</param>
        /// <param name="isDeleted">determines whether to return deleted source control scitem or not</param>
        Task<IList<IVirtualItem>> GetSubItems(string type, bool withWorkItem, bool isDeleted);

        /// <summary>
        /// Gets the virtual item sub items.
        /// </summary>
        /// <param name="type">Template for file extension filter.</param>
        /// <param name="itemType">Type of the item you want to get.
        /// <para>Latest - Get latest item from server.</para>
        /// <para>Offline - Getfrom the in-memory cached item, fastest option.</para>
        /// <para>SpecificChangeset - Use SpecifiedChangeset to query the exact item which get check-in or updated by any user.</para>
        /// </param>
        /// <param name="recursionType">Indicates should we need to get the sub items, this is paramour useful when we get list of item from the server (item type != ExtendedItemType.Offline)</param>
        /// <param name="getFileStatus">true if we want file status also, remember it might not get the latest update</param>
        /// <returns>returns the virtual items</returns>
        Task<IList<IVirtualItem>> GetSubItems(string type, ExtendedItemType itemType, ItemSpecRecursionType recursionType, bool getFileStatus ,bool withWorkItem, bool isDeleted);

        /// <summary>
        /// Gets the sc item based on the serever path.
        /// </summary>
        /// <param name="serverPath">Server path of the folder.</param>
        /// <returns>Returns ISourceControlItem.</returns>
        ISourceControlItem Get(string serverPath);

        /// <summary>
        /// Delete sc item from server (TFVC) based on ServerPath
        /// </summary>
        /// <param name="serverPath">Server Path of item you need to delete</param>
        /// <param name="isFile">Pass true if the given server path item is file, false if folder</param>
        /// <returns>Returns response of web api</returns>
        OperationResult Delete(string serverPath, bool isFile);

        /// <summary>
        /// Determines whether [is server item] [the specified server path].
        /// </summary>
        /// <param name="serverPath">Server path to verify.</param>
        /// <param name="isFile">Check the blob type and return result respectively.</param>
        /// <param name="isCaseSensitive">check for case sensitive true/false</param>
        /// <returns>
        ///   <c>true</c> if [is server item] [the specified server path]; otherwise, <c>false</c>.
        /// </returns>
        bool IsServerItem(string serverPath, bool isFile, bool isCaseSensitive = false);

        /// <summary>
        /// Create folder based on the path(local path), if any of the folder is not created then it will create folder recursively
        /// </summary>
        /// <param name="folderServerPath">Server path of the folder</param>
        /// <param name="localPath">Local path where we need to create the folder</param>
        /// <param name="waitForTFVCFodlerCreation">flag to check whether to wait for folder creation or not</param>
        /// <returns>Returns response of web api</returns>
        OperationResult CreateFolderByServerPath(string folderServerPath, string localPath, bool waitForTFVCFodlerCreation = false);

        /// <summary>
        /// Updates the source control item item.
        /// </summary>
        /// <param name="description">Description of the file, folder.</param>
        /// <param name="tags">Tags</param>
        /// <param name="serverPath">Server path of the item</param>
        /// <param name="isFile">Check the blob type</param>
        /// <param name="isWithWorkItemId">do we need to uodate the workitem id also</param>
        /// <param name="relServerPath">Server path of the item</param>
        /// <returns>Returns response of web api</returns>
        OperationResult UpdateSourceControlItemItem(string description, string tags, string serverPath, bool isFile, bool isWithWorkItemId, string relServerPath);

        /// <summary>
        /// Rename the sc item based on the relative server path for item and isfile
        /// </summary>
        /// <param name="oldFileName">Old Name of the file</param>
        /// <param name="newFileName">New name of the file</param>
        /// <param name="isFile">Check the blob type</param>
        /// <param name="isWithWorkItemId">Check if we require to change to workitemid file/folder also</param>
        /// <returns>Returns response of web api</returns>
        OperationResult RenameSourceControlItemItem(string oldFileName, string newFileName, bool isFile, bool isWithWorkItemId);

        /// <summary>
        /// Delete sc item based on ServerPath
        /// </summary>
        /// <param name="serverPath">Server Path of item you need to delete</param>
        /// <param name="isFile">Pass true if the given server path item is file, false if folder</param>
        /// <returns>Returns response of web api</returns>
        OperationResult DeleteSourceControlItem(string serverPath, bool isFile);

        /// <summary>
        /// Gets the file status of input file 
        /// </summary>
        /// <param name="fileServerPath">server path of file for which we need to get fileStatus</param>
        /// <returns>Returns Status of file.</returns>
        /// <remarks>Don/t use this method in the mid of scItem collection method to reduce the server call. </remarks>
        ISourceControlItemStatus GetFileStatus(string fileServerPath);

        /// <summary>
        /// Find item based on the name
        /// </summary>
        /// <param name="name">name of the item which you need to search</param>
        /// <returns>Array of ScItem</returns>
        ISourceControlItem[] Find(string name);

        /// <summary>
        /// Move the Sc Item (folder/file) from one location to another based on the relative server path.
        /// </summary>
        /// <param name="oldRelServerPath">need to update the folder name in relative server path</param>
        /// <param name="newRelServerPath">updated folder name in relative server path</param>
        /// <param name="isFile">Update the folder name in the source control item</param>
        /// <param name="withWorkItemId">Update the workitemid if any attached with the file</param>
        /// <param name="isPerformMoveOperationBetweenModules">should perform move operation between modules</param>
        /// <returns>Operation result</returns>
        OperationResult MoveSourceControlItemItem(string oldRelServerPath, string newRelServerPath, bool isFile, bool withWorkItemId, bool isPerformMoveOperationBetweenModules=false);

        /// <summary>
        /// Copy the Sc Item (folder) from one location to another based on the relative server path.
        /// </summary>
        /// <param name="oldRelServerPath">old server path of folder</param>
        /// <param name="newFileName">new folder name</param>
        /// <param name="isFolder">true if folder or false</param>
        /// <param name="targetParentPath">target server path of folder</param>
        /// <param name="withWorkItemId">Update the workitemid if any attached with the file</param>
        /// <returns>Operation result</returns>
        OperationResult CopySourceControlItem(string oldRelServerPath, string newFileName, bool isFolder,string targetParentPath , bool withWorkItemId);

        /// <summary>
        /// renaming Copied ScFolderItem and its content from one location to another based on the relative server path.
        /// </summary>
        /// <param name="oldRelServerPath">old server path of folder</param>
        /// <param name="newRelServerPath">new server path of folder</param>
        /// <param name="isFolder">true if folder or false</param>
        /// <returns>Operation result</returns>
        OperationResult RenameCopiedScFolderItem(string oldRelServerPath, string newRelServerPath, bool isFolder);
    }
}
