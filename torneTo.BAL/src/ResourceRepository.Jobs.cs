using System;
using System.IO;
using System.Net;
using System.ServiceModel.Web;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Persistence;

namespace torneTo.BAL
{
    /// <summary>
    /// The delete, move and copy jobs of the resource tree. As with rename and update, the soft step changes the cached
    /// tree of the source control (ScItemDirectoryUpdationAction) and the hard step changes the stored items.
    /// </summary>
    public partial class ResourceRepository : IDisposable
    {
        /// <summary>
        /// Takes the item out of the cached tree. Gives HardDeleteReady when the hard delete may follow, otherwise the
        /// source control's message; an item (or a file under the folder) that is checked out is a
        /// ResourceSoftDeleteCheckOut fault.
        /// </summary>
        public string SoftDelete(string name, string relServerPath, string type, bool isFolder, bool withWorkItemId)
        {
            DebugLogger.LogStart("ResourceRepository", "SoftDelete");
            if (IsJobItemCheckedOut(relServerPath, type, isFolder))
            {
                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)WAStatusCode.ResourceSoftDeleteCheckOut }, HttpStatusCode.InternalServerError);
            }
            ScItem scItemInfo = isFolder ? new ScFolderItem { Name = name } : new ScFileItem { Name = name, FileType = type };
            OperationResult deleteResult = mSourceControl.UpdateScItemDirectory(GetJobDirectoryModel(scItemInfo, relServerPath, null, type, isFolder, withWorkItemId), ScItemDirectoryUpdationAction.Delete);
            DebugLogger.LogEnd("ResourceRepository", "SoftDelete");
            return deleteResult.OperationStatus == OperationStatusTypes.Success ? WAStatusCode.HardDeleteReady.ToString() : deleteResult.Message;
        }

        /// <summary>
        /// Deletes the stored item (DeleteScItem). Gives the number of HardDeleteComplete, or of
        /// HardDeleteCompleteWithoutWorkItems for an item without work item; otherwise DeleteScItem's message.
        /// </summary>
        public string HardDelete(DeleteJobData deleteJobData)
        {
            DebugLogger.LogStart("ResourceRepository", "HardDelete");
            string result = DeleteScItem(deleteJobData);
            if (!string.IsNullOrEmpty(result) && mSourceControl.LastException == null)
            {
                result = ((int)(deleteJobData.WithWorkItemId ? WAStatusCode.HardDeleteComplete : WAStatusCode.HardDeleteCompleteWithoutWorkItems)).ToString();
            }
            DebugLogger.LogEnd("ResourceRepository", "HardDelete");
            return result;
        }

        /// <summary>
        /// Moves the item under parentPath in the cached tree. A checked-out item is a ResourceCheckedOut fault; the
        /// tree's own faults (143 same name in the target, 144 source not found) reach the caller; any other failure
        /// is logged and gives an empty MoveJobResult.
        /// </summary>
        public MoveJobResult SoftMoveItem(string name, string relServerPath, string parentPath, string type, bool isFolder, bool withWorkItemId)
        {
            DebugLogger.LogStart("ResourceRepository", "SoftMoveItem");
            MoveJobResult moveResult = new MoveJobResult();
            try
            {
                if (IsJobItemCheckedOut(relServerPath, type, isFolder))
                {
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)WAStatusCode.ResourceCheckedOut }, HttpStatusCode.InternalServerError);
                }
                ScItem scItemInfo = isFolder ? new ScFolderItem { Name = name } : new ScFileItem { Name = name, FileType = type };
                OperationResult moveScItemResult = mSourceControl.UpdateScItemDirectory(GetJobDirectoryModel(scItemInfo, relServerPath, parentPath, type, isFolder, withWorkItemId), ScItemDirectoryUpdationAction.Move);
                if (moveScItemResult.OperationStatus == OperationStatusTypes.Success)
                {
                    moveResult = (MoveJobResult)moveScItemResult.Tag;
                }
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ResourceRepository", "SoftMoveItem");
            return moveResult;
        }

        /// <summary>
        /// Moves the stored item (with its name) under parentPath; a failed move is a ResourceMoveItemFailed fault.
        /// </summary>
        public MoveJobResult HardMove(string parentPath, string relServerPath, string type, bool withWorkItemId, bool isFolder = false)
        {
            DebugLogger.LogStart("ResourceRepository", "HardMove");
            bool isFile = !isFolder && !string.IsNullOrEmpty(Path.GetExtension(relServerPath));
            int nameIndex = relServerPath.LastIndexOf('/');
            string name = relServerPath.Substring(nameIndex + 1);
            string newRelServerPath = parentPath.TrimEnd('/') + "/" + name;
            OperationResult moveResult = mSourceControl.ActiveRootDirectory.MoveSourceControlItemItem(relServerPath, newRelServerPath, isFile, withWorkItemId);
            if (moveResult.OperationStatus != OperationStatusTypes.Success)
            {
                DebugLogger.LogError(moveResult.Message);
                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)WAStatusCode.ResourceMoveItemFailed, Details = moveResult.Message }, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("ResourceRepository", "HardMove");
            return new MoveJobResult
            {
                WithWorkItemId = withWorkItemId,
                OldRelServerPath = relServerPath,
                RelServerPath = newRelServerPath,
                OldParentFolderPath = nameIndex > 0 ? relServerPath.Substring(0, nameIndex) : "/",
                ParentFolderPath = parentPath,
                Name = isFile ? Path.GetFileNameWithoutExtension(name) : name,
                Extension = isFile ? Path.GetExtension(name) : string.Empty,
                IsFolder = !isFile,
                Result = (int)WAStatusCode.ResourceMoveItemSuccess,
                IsOperationSuccess = true
            };
        }

        /// <summary>
        /// Copies the item at relServerPath into the folder targetRelServerPath (a name taken there gets a copy name)
        /// and adds a copied file to the cached tree (CopyCoreScItem does so for a folder). Null when nothing was copied.
        /// </summary>
        public CopyJobResult CopyOperation(string name, string relServerPath, string targetRelServerPath, string type, bool isWithWorkItemId, bool replaceChildLinks)
        {
            DebugLogger.LogStart("ResourceRepository", "CopyOperation");
            bool isFile = !string.IsNullOrEmpty(Path.GetExtension(relServerPath));
            OperationResult copyResult = CopyCoreScItem(name, isFile, type, relServerPath, targetRelServerPath, isWithWorkItemId, replaceChildLinks);
            CopyJobResult copyJobResult = copyResult.OperationStatus == OperationStatusTypes.Success ? copyResult.Tag as CopyJobResult : null;
            if (copyJobResult != null && isFile)
            {
                SoftCopy(name, type, isWithWorkItemId, copyJobResult);
            }
            DebugLogger.LogEnd("ResourceRepository", "CopyOperation");
            return copyJobResult;
        }

        /// <summary>True when the file, or a file under the folder, is checked out by anyone; a file no longer stored is not.</summary>
        private bool IsJobItemCheckedOut(string relServerPath, string type, bool isFolder)
        {
            if (!isFolder && !mSourceControl.ActiveRootDirectory.IsServerItem(mSourceControl.ServerPath + relServerPath, true))
            {
                return false;
            }
            if (isFolder)
            {
                ScFolderItem folderItem = GetScItemCollection(type).FindScItemUsingServerPath(relServerPath) as ScFolderItem;
                return folderItem != null && folderItem.hasChildren && IsAnyFileCheckOut(folderItem.Children);
            }
            ScItemStatus itemStatus = GetFileStatus(relServerPath, type, false);
            return itemStatus != null && (itemStatus.IsCheckedOut || itemStatus.IsCheckedByOther);
        }

        /// <summary>The cached tree's update request for the connected project and team, as SoftRename builds it.</summary>
        private ScItemDirectoryUpdationModel GetJobDirectoryModel(ScItem scItemInfo, string relServerPath, string parentPath, string type, bool isFolder, bool withWorkItemId)
        {
            var settings = mPersistenceServer.ServerSettings.Settings;
            string projectName = settings["SetProjectName"].ToString();
            string collectionName = (settings["collectionName"] ?? string.Empty).ToString();
            return new ScItemDirectoryUpdationModel()
            {
                ScItemMetaFileInfo = scItemInfo,
                RelServerPath = relServerPath,
                TFSServerUri = settings["SetServerUri"].ToString(),
                TFSProjectUri = settings["SetProjectUri"].ToString(),
                TeamName = (settings["connectedteamfolder"] ?? string.Empty).ToString(),
                GitRepoName = CommonUtility.GetGitProjectBasedRepoName(projectName, collectionName, settings["collectionId"].ToString()),
                FileType = type,
                WithWorkItemId = !isFolder && withWorkItemId,
                SourceControlPath = mSourceControl.ServerPath,
                ParentServerPath = parentPath,
                ScFolderName = mSourceControl.ActiveRootDirectory.Name
            };
        }
    }
}
