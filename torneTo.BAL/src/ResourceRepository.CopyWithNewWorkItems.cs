/*
 * Copies source-control items and documents and reads file version history, in each case by
 * handing the work to the source-control object or to components obtained from BalFactory, with
 * connection details read from the persistence server's settings. SoftCopy turns a copy job result
 * into a file or folder item and asks source control to copy it. UpdatedScItem walks an item tree
 * and records each file's rewritten path. CopyFileWithNewWorkItems runs a permission check first
 * when settings enable it, then creates the new document. Dispose clears the source-control
 * reference and disposes the persistence server, so later calls can no longer reach either.
 */
using torneTo.BAL.Models;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;

namespace torneTo.BAL
{
    /// <summary>
    /// Class is used to interact with lower layers.
    /// </summary>
    public partial class ResourceRepository:IDisposable
    {
        /// <summary>
        /// To Copy a file with new resource Id.
        /// </summary>
        /// <param name="fileName">FileName.</param>
        /// <param name="type">File type.</param>
        /// <param name="withWorkItemId">With Work Item Id</param>
        /// <param name="copyJobResult">copyJobResult</param>
        /// <returns>CopyJobResult</returns>
        public CopyJobResult SoftCopy(string fileName, string type, bool withWorkItemId, CopyJobResult copyJobResult)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.SoftCopy::Start");
            // This empty result is what the caller gets back when the copy does not report success
            // or when any exception other than a web fault is caught below.
            CopyJobResult actualCopyJobResult = new CopyJobResult();
            try
            {

                ScItem targetScItem = null;
                // Folders carry only name and path data, while files also take the type, extension
                // and numeric id that the copy needs.
                if (copyJobResult.IsFolder)
                {
                    var folder = new ScFolderItem();
                    folder.Name = copyJobResult.Name;
                    folder.RelServerPath = copyJobResult.RelServerPath;
                    folder.ParentFolderPath = copyJobResult.ParentFolderPath;
                    targetScItem = folder;
                }
                else
                {
                    var file = new ScFileItem();
                    file.Name = copyJobResult.Name;
                    file.FileType = type;
                    file.Extension = copyJobResult.Extension;
                    file.RelServerPath = copyJobResult.RelServerPath;
                    file.ParentFolderPath = copyJobResult.ParentFolderPath;
                    // A CloneId that cannot be converted to a long throws here, and the general
                    // catch below turns that into an empty result.
                    file.FileId = Convert.ToInt64(copyJobResult.CloneId);
                    targetScItem = file;
                }
                // SetProjectName and collectionId are not null-guarded, unlike collectionName and
                // connectedteamfolder, so a null value for either throws a NullReferenceException
                // that ends in the general catch.
                var projectName = mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
                var collectionName = (mPersistenceServer.ServerSettings.Settings["collectionName"] ?? string.Empty).ToString();
                var collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();

                ScItemDirectoryUpdationModel copyModel = new ScItemDirectoryUpdationModel()
                {

                    ScItemMetaFileInfo = targetScItem,
                    RelServerPath = copyJobResult.CopiedRelServerPath,
                    TFSServerUri = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString(),
                    TFSProjectUri = mPersistenceServer.ServerSettings.Settings["SetProjectUri"].ToString(),
                    TeamName = (mPersistenceServer.ServerSettings.Settings["connectedteamfolder"] ?? string.Empty).ToString(),
                    GitRepoName = CommonUtility.GetGitProjectBasedRepoName(projectName, collectionName, collectionId),
                    FileType = type,
                    WithWorkItemId = withWorkItemId,
                    SourceControlPath = mSourceControl.ServerPath,
                    ParentServerPath = copyJobResult.ParentFolderPath,
                    ScFolderName = mSourceControl.ActiveRootDirectory.Name
                };
                // On success the operation's Tag is expected to hold the CopyJobResult that
                // describes the copied item; on any other status the empty result is kept.
                OperationResult copyOperationResult = mSourceControl.UpdateScItemDirectory(copyModel, ScItemDirectoryUpdationAction.Copy);
                if (copyOperationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // If Tag holds some other type, the cast throws and the general catch returns
                    // the empty result instead.
                    actualCopyJobResult = (CopyJobResult)copyOperationResult.Tag;
                }
            }
            catch(WebFaultException<ExceptionDetails>)
            {
                // Web faults are rethrown so their HTTP status and details reach the service
                // caller; every other exception is only logged.
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.SoftCopy::End");
            return actualCopyJobResult;
        }
        /// <summary>
        /// Rewrites each file's RelServerPath by replacing the leading sourceNode with
        /// sourceUpdatedName under targetNode, then adds old path → JSON of the updated file to the
        /// dictionary. Folders are only descended into, never recorded. Example: sourceNode "/A",
        /// sourceUpdatedName "B", path "/A/x.doc" gives "B/x.doc" after Remove and Insert, so
        /// "/B/x.doc" when targetNode is "/" and "/T/B/x.doc" when targetNode is "/T". The file
        /// objects in the collection are changed in place.
        /// </summary>
        private bool UpdatedScItem(string sourceNode, string targetNode, string sourceUpdatedName, ScItemCollection itemCollection, ref Dictionary<string, string> relServerPathDictionary)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.updatedScItem::Start");
            bool status = true;
            try
            {
                foreach (ScItem item in itemCollection)
                {
                    string updatedRelServerPath = string.Empty;

                    if (item is ScFileItem)
                    {
                        ScFileItem file = item as ScFileItem;
                        var oldRelPath = file.RelServerPath;
                        // A root target is special-cased so the result starts with a single slash
                        // instead of "//".
                        if (targetNode == "/")
                        {
                            // Assumes the path starts with sourceNode; a path shorter than
                            // sourceNode makes Remove throw, which ends the loop and returns
                            // false.
                            updatedRelServerPath = "/" + file.RelServerPath.Remove(0, sourceNode.Count()).Insert(0, sourceUpdatedName);

                        }
                        else
                        {
                            updatedRelServerPath = string.Format("{0}{1}", targetNode, "/" + file.RelServerPath.Remove(0, sourceNode.Count()).Insert(0, sourceUpdatedName));

                        }
                        if (!string.IsNullOrEmpty(updatedRelServerPath))
                        {
                            file.RelServerPath = updatedRelServerPath;
                        }

                        string jsonRepresentation = JsonConvert.SerializeObject(file);
                        if (!string.IsNullOrEmpty(jsonRepresentation))
                        {
                            // A duplicate old path makes Add throw, so the remaining items in this
                            // collection are skipped and false is returned.
                            relServerPathDictionary.Add(oldRelPath, jsonRepresentation);
                        }
                    }
                    else if (item is ScFolderItem)
                    {
                        ScFolderItem dir = item as ScFolderItem;
                        if (dir.hasChildren && dir.Children != null && dir.Children.Count > 0)
                        {
                            // The nested call's return value is not checked, so an exception
                            // inside a subfolder stops only that subfolder's loop and the outer
                            // call can still return true.
                            this.UpdatedScItem(sourceNode, targetNode, sourceUpdatedName, dir.Children, ref relServerPathDictionary);
                        }
                    }
                }
            }
            catch (Exception)
            {
                status = false;
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.updatedScItem::End");
            return status;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            // Forces a full garbage collection each time the repository is disposed.
            GC.Collect();
        }

        #endregion

        #region IDisposable Helper

        /// <summary>
        /// Only the managed path does any work: the source-control reference is dropped and the
        /// persistence server disposed; a call with disposing false does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose of managed resources
                mSourceControl = null;
                if (mPersistenceServer != null)
                {
                    mPersistenceServer.Dispose();
                }
            }
        }

        #endregion
        /// <summary>
        /// Creates New Document From Existing file(Copy and Work Item Copy)
        /// </summary>
        /// <param name="copyFileParams"></param>
        /// <returns></returns>
        public CopyFileResult CopyFileWithNewWorkItems(CopyFileParams copyFileParams, FileType fileType, float tzoffset = 0)
        {
            // When the ApplyPermissions setting is true, the copy runs only if a logged-in user
            // exists and has rights on the target project or team; otherwise it runs directly. A
            // null component from the factory leads to a null result without an error.
            DebugLogger.LogStart("ResourceRepository", "CopyFileWithNewWorkItems");
            CopyFileResult copyFileResultObject = null;
            try
            {
                // The factory picks the copy component by file type and may also use the secondary
                // persistence server.
                ICopyFile copyFileObject = BalFactory.GetCopyFileComponent(mPersistenceServer, fileType, mSecondaryPersistenceServer);
                if (copyFileObject != null)
                {
                    #region Check User Rights
                    var collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                    // Unlike SoftCopy, collectionName is not null-guarded here, so a null setting
                    // throws and is rethrown to the caller.
                    var collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                    var isUserRightFromCloudPlm = SettingsHelper.GetGeneralUserSettings("ApplyPermissions", SettingsType.PermissionsSettings, collectionName, collectionId);
                    DebugLogger.LogInfo("collectionName:" + collectionName + " applyPermission: " + isUserRightFromCloudPlm);
                    bool prevUserRight;
                    // TryParse leaves prevUserRight false for null or any text other than "true"
                    // (case-insensitive), so the permission check is skipped in those cases.
                    bool.TryParse(isUserRightFromCloudPlm, out prevUserRight);
                    if (prevUserRight)
                    {
                        string uri = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
                        string serverName = string.Empty;
                        // An empty URI leaves serverName empty; a malformed one makes the Uri
                        // constructor throw, and the catch below rethrows it.
                        if (!string.IsNullOrEmpty(uri))
                        {
                            System.Uri tfsUri = new Uri(uri);
                            serverName = tfsUri.Host;
                        }
                        var rightManagementMongoObj = new RightManagementPersistence(serverName, uri);
                        TfsUserInfo tfsUserInfo = mPersistenceServer.TfsLoggedInUserInfo;
                        if (tfsUserInfo != null)
                        {
                            var projectUri = "";
                            // The project GUID takes precedence over the team GUID. This value is
                            // the one the user's rights are checked against.
                            if (!string.IsNullOrEmpty(copyFileParams.TargetProjectGuid))
                            {
                                projectUri = copyFileParams.TargetProjectGuid;
                            }
                            else if (!string.IsNullOrEmpty(copyFileParams.TargetTeamGuid))
                            {
                                projectUri = copyFileParams.TargetTeamGuid;

                            }

                            // With neither GUID supplied, the method only logs and returns null,
                            // without copying and without raising a fault.
                            if (string.IsNullOrEmpty(projectUri))
                            {
                                DebugLogger.LogInfo("ResourceRepository -- CopyFileWithNewWorkItems : projectUri is empty");
                            }
                            else if (rightManagementMongoObj.GetUserRightsOnCompatibleProjects(tfsUserInfo, projectUri))
                            {
                                // The handler is attached before the document is created so the
                                // component can resolve work item types through this repository's
                                // OnGetWorkItemType event during creation.
                                copyFileObject.OnGetWorkItemType += Component_OnGetWorkItemType;
                                copyFileResultObject = copyFileObject.CreateNewDocumentFromExisting(copyFileParams, tzoffset);
                            }
                            else
                            {
                                // Lacking rights and having no logged-in user (below) both produce
                                // the same fault: HTTP 500 with Status 232 in the details.
                                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails() { Details = "You don't have permissions to work in this area. Please contact your administrator for the appropriate permission(s).'", Status = 232 }, System.Net.HttpStatusCode.InternalServerError);
                            }
                        }
                        else
                        {
                            throw new WebFaultException<ExceptionDetails>(new ExceptionDetails() { Details = "You don't have permissions to work in this area. Please contact your administrator for the appropriate permission(s).'", Status = 232 }, System.Net.HttpStatusCode.InternalServerError);
                        }
                    }
                    else { 
                        copyFileObject.OnGetWorkItemType += Component_OnGetWorkItemType;
                        copyFileResultObject = copyFileObject.CreateNewDocumentFromExisting(copyFileParams, tzoffset);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // Every exception, including the permission faults above, is logged and then
                // passed on to the caller.
                throw ex;
            }
            DebugLogger.LogEnd("ResourceRepository", "CopyFileWithNewWorkItems");
            return copyFileResultObject;
        }
        /// <summary>
        /// Forwards the component's request to this repository's own OnGetWorkItemType subscriber
        /// and returns an empty string when nobody is subscribed.
        /// </summary>
        string Component_OnGetWorkItemType(string type)
        {
            if (OnGetWorkItemType != null)
            {
                return OnGetWorkItemType(type);
            }
            return string.Empty;
        }
        /// <summary>
        /// To Get the version Collection of the File.
        /// </summary>
        /// <param name="filePath">FilePath.</param>
        /// <param name="fileType">File type.</param>
        /// <returns>VersionCollection</returns>
        public FileVersionCollection GetVersionCollection(String filePath, torneTo.Web.Common.FileType fileType)
        {
            // Fetches the file's versions through the component chosen for the file type; a null
            // component gives a null result, and exceptions are logged and rethrown.
            DebugLogger.LogStart("ResourceRepository", "GetVersionCollection");
            FileVersionCollection versionCollection = null;
            try
            {
                IVersionManagement versionManagementComponent = BalFactory.GetVersionManagementComponent(mPersistenceServer, fileType);
                if (versionManagementComponent != null)
                {
                    versionCollection = versionManagementComponent.GetVersionCollection(filePath);
                    if (versionCollection != null && versionCollection.Count > 0)
                    {
                        // SetVersionStatus runs only on a non-empty collection, and its return
                        // value replaces the fetched collection.
                        versionCollection = SetVersionStatus(versionCollection);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            DebugLogger.LogEnd("ResourceRepository", "GetVersionCollection");
            return versionCollection;
        }
    }
}
