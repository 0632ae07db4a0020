using System;
using System.Collections.Generic;
using torneTo.Web.Common;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Workspace contract over source control, covering get, pending changes, check-in, labels,
    /// mappings and the caller's permissions.
    /// </summary>
    public interface ISCWorkspace
    {
        /// <summary>
        /// Returns OperationResult.Success if request is completed without error.
        /// If error occurs then return OperationResult.Failed.
        /// This method execute tf get with provides parameter.
        /// </summary>
        /// <param name="itemPath">Gets the last version of specified item. If the folder specified then recursively download underlying items</param>
        /// <returns></returns>
        OperationResult Get(string itemPath = "", string changeSetVersion = "");

        /// <summary>
        /// When isFile is false the path is treated as a folder; changeSetVersion picks the version
        /// to fetch instead of the latest.
        /// </summary>
        OperationResult Get(string itemPath, bool isFile, string changeSetVersion);

        /// <summary>
        /// Same as the three-argument overload with no changeset version given.
        /// </summary>
        OperationResult Get(string itemPath, bool isFile);

        /// <summary>
        /// Returns OperationResult.Success if request is completed without error.
        /// If error occurs then return OperationResult.Failed.
        /// This method execute tf get with provides parameter
        /// </summary>
        /// <returns></returns>
        OperationResult Get(ISCVersionControlLabel vcLabel);

        /// <summary>
        /// Fetches the workspace content as of the given changeset.
        /// </summary>
        OperationResult Get(ISCChangeset changeSet);

        /// <summary>
        /// Gets all the working folders associated with a workspace
        /// </summary>
        /// <returns>Array of working folder associated with a workspace</returns>
        ISCWorkingFolder[] Folders { get; }

        /// <summary>
        /// Add one or more local files or folders to the list of files in your workspace
        /// that will be added to source control when the next check-in occurs
        /// </summary>
        /// <param name="path">local file path. If folder path is specified then local items are only queued add</param>
        /// <returns>Status</returns>
        int PendAdd(string path);
        /// <summary>
        /// With isRescursive true the add also covers items under a folder path, not just the
        /// folder itself.
        /// </summary>
        int PendAdd(string path, bool isRescursive);

        /// <summary>
        /// Gets all the pending changes for all the folders in a workspace
        /// </summary>
        /// <returns>Array of pending changes of the entire workspace</returns>
        ISCPendingChange[] GetPendingChanges();

        /// <summary>
        /// Gets all the pending changes for the given path
        /// </summary>
        /// <param name="item">Server/local path of the folder  or the file</param>
        /// <returns>Array of pending changes for the path given</returns>
        ISCPendingChange[] GetPendingChanges(string item);

        /// <summary>
        /// Gets all the pending changes for the given path and its sub folders 
        /// if the item fetches a folder and recursion type is "full"
        /// </summary>
        /// <param name="item">Server/local path of the folder or the file</param>
        /// <param name="recursion">Enum specifying full or none</param>
        /// <returns>Array of pending changes for the path given and does recursively for sub folders if the recursion type is "full"</returns>
        ISCPendingChange[] GetPendingChanges(string item, SCRecursionType recursion);

        /// <summary>
        /// Check in the given pending changes
        /// </summary>
        /// <param name="changes">Pending change obects which needs to be checked in</param>
        /// <param name="comment">Check in comment</param>
        /// <returns>Status</returns>
        int CheckIn(ISCPendingChange[] changes, string comment);

        /// <summary>
        /// Pend a edit operation on a server item 
        /// This is the equivalent of checking out a file
        /// </summary>
        /// <param name="path">Server path of file which needs to be checked out</param>
        /// <returns>Status</returns>
        int PendEdit(string path, bool useLatestVersion=true);

        /// <summary>
        /// Pend a delete operation on a server item
        /// </summary>
        /// <param name="path">Server path which needs to be deleted</param>
        /// <param name="recursion">Whether the delete should proogate to all the paths inside this path</param>
        /// <returns>Status</returns>
        int PendDelete(string path, SCRecursionType recursion);

        /// <summary>
        /// Undo all the pending changes from the given local path
        /// </summary>
        /// <param name="item">Item path - could be either local or server path</param>
        /// <returns>Status</returns>
        int Undo(string item);

        /// <summary>
        /// Undo all the pending changes from the given local path
        /// </summary>
        /// <param name="item">Item path - could be either local or server path</param>
        /// <param name="recursion">Whether the Undo all pending changes should happen to all the items inside a given folder path</param>
        /// <returns>Status</returns>
        int Undo(string item, SCRecursionType recursion);

        /// <summary>
        /// Undo all the given pending changes
        /// </summary>
        /// <param name="pendingChanges">Pending changes which needs to be undone</param>
        /// <returns>Status</returns>
        int Undo(ISCPendingChange[] pendingChanges);

        /// <summary>
        /// forceToReleaseFile lets the undo release a file that is held, not only revert the local
        /// edit.
        /// </summary>
        int Undo(string serverFilePath, bool forceToReleaseFile);

        /// <summary>
        /// Gets all the information on the particular file or folder in the server
        /// </summary>
        /// <param name="serverFilePath">Server path of the file/folder</param>
        /// <returns>File information object which describes the file/folder</returns>
        ISCExtendedItem GetItemStatus(string serverFilePath);

        /// <summary>
        /// Only labels within the given scope path are returned.
        /// </summary>
        ISCVersionControlLabel[] GetLabels(string scope);

        /// <summary>
        /// Returns labels with no scope filter.
        /// </summary>
        ISCVersionControlLabel[] GetLabels();

        /// <summary>
        /// Returns changeset of a workspace on a particular date / latest.
        /// If no changeset is of workspace then all the team project is returned
        /// </summary>
        ISCChangeset[] GetChangeSets(string path);

        /// <summary>
        /// Applies a label to the items under scope and returns OperationResult rather than an int
        /// status.
        /// </summary>
        OperationResult AddLabel(string label, string scope, string comment);

        /// <summary>
        /// Removes the workspace itself; the returned flag reports whether it succeeded.
        /// </summary>
        bool Delete();

        /// <summary>
        /// Local root folder of the workspace.
        /// </summary>
        string WorkingFolder { get; }

        /// <summary>
        /// These flags report the caller's rights on the workspace, so callers can check them
        /// before pending or checking in changes.
        /// </summary>
        bool HasReadPermission { get; }
        bool HasAdministratorPermission { get; }
        bool HasCheckInPermission { get; }
        bool HasUsePermission { get; }
        /// <summary>
        /// True when the project is backed by Git rather than centralized version control.
        /// </summary>
        bool IsGitMode { get; }

        /// <summary>
        /// Pends a rename; it takes effect on the server only at the next check-in.
        /// </summary>
        int PendRename(string oldPath, string newPath);

        /// <summary>
        /// Maps a server path to a local folder; items fetched afterwards land under that folder.
        /// </summary>
        void Map(string serverPath, string localFolder);

        IList<ISCExtendedItem> GetServerItems(string serverFilePath);

        /// <summary>
        /// itemType and recursionType limit which items are returned and how far below the path the
        /// search goes.
        /// </summary>
        IList<ISCExtendedItem> GetServerItems(string serverFilePath, ExtendedItemType itemType, ItemSpecRecursionType recursionType);

        DateTime GetCreationDateTime(string serverFilePath);

        string GetCreatedBy(string serverFilePath);

        DateTime GetLatestUpdateDateTime(string serverFilePath);

        bool IsDeleted { get; }

        /// <summary>
        /// Resolves the local path mapped for a server item in this workspace.
        /// </summary>
        string GetLocalItemForServerItem(string serverItem);
        /// <summary>
        /// Each tuple holds three strings of information about one checked-out file.
        /// </summary>
        List<Tuple<string, string, string>> GetCheckOutFilesInfo();
    }

}
