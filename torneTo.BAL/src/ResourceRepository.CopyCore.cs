using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using Integration.Mongo;
using torneTo.BAL.Models;
#if !NETFRAMEWORK
#else
using System.ServiceModel.Web;
using torneTo.Web.Common;
#endif
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using MongoDB.Bson;
using Newtonsoft.Json;

namespace torneTo.BAL
{
    /// <summary>
    /// ResourceRepository class
    /// </summary>
    public partial class ResourceRepository : IDisposable
    {
        #region "Repository Funcations"

        /// <summary>
        /// to Copy the core scitem(i.e.,File System Item)
        /// </summary>
        /// <param name="sourceName"></param>
        /// <param name="isFile"></param>
        /// <param name="type"></param>
        /// <param name="sourceNode"></param>
        /// <param name="targetNode"></param>
        /// <returns></returns>
        private OperationResult CopyCoreScItem(string sourceName, bool isFile, string type, string sourceNode, string targetNode, bool isWithWorkItemId, bool replaceChildLinks)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.CopyCoreScItem::Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                CopyJobResult copyJobResult = new CopyJobResult();
                if (string.IsNullOrEmpty(sourceNode) == false)
                {
                    ScItemCollection scItemCollection = null;
                    // Get the source node name
                    int lastSlashIndex = sourceNode.LastIndexOf('/');
                    string sourceRelPath = sourceNode.Substring(0, lastSlashIndex);
                    string sourceUpdatedName = sourceNode.Substring(lastSlashIndex + 1);
                    if (string.IsNullOrEmpty(sourceRelPath))
                    {
                        sourceRelPath = "/";
                    }

                    if (isFile)
                    {
                        int sourceNodeLastIndex = sourceNode.LastIndexOf('/');
                        string sourceFileString = sourceNode.Substring(sourceNodeLastIndex);
                        string updatedRelServerPath = string.Empty;
                        if (targetNode == "/")
                        {
                            updatedRelServerPath = sourceFileString;
                        }
                        else
                        {
                            updatedRelServerPath = $"{targetNode}{sourceFileString}";
                        }
                        int lastIndexOfSlash = updatedRelServerPath.LastIndexOf('/');
                        string parentFolderPath = updatedRelServerPath.Substring(0, lastIndexOfSlash);
                        copyJobResult.CopiedRelServerPath = sourceNode;
                        copyJobResult.CopiedParentFolderPath = sourceRelPath;
                        if (isWithWorkItemId)
                        {
                            if (sourceNode.Split(new[] { '_' }, 2).Length > 1)
                            {
                                string[] orignalIdAndName = sourceUpdatedName.Split(new[] { '_' }, 2);
                                copyJobResult.OrignalId = orignalIdAndName[0];
                                copyJobResult.CopiedName = orignalIdAndName[1];
                            }

                            // If Work Item Id available then clone the orignal workItem and update new Id to ScItem file
                            operationResult = CreateCloneWorkItemForScItem(copyJobResult, replaceChildLinks);

                            if (operationResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                scItemCollection = GetScItemCollection(type, true, true);
                                // Get the qualified node name                            
                                string qualifiedNodeName = FindScItembyAppendCopyInName(sourceName, parentFolderPath, scItemCollection, false);
                                operationResult = UpdatedScItemInfo(qualifiedNodeName, false, updatedRelServerPath, true, copyJobResult);
                            }
                            if (operationResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                // Copy Actual IFile From Source To Destination
                                operationResult = mSourceControl.ActiveRootDirectory.CopySourceControlItem(sourceNode, copyJobResult.RelServerPath, false, targetNode, true);

                                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                                {
                                    Utility.Log(LogLevel.Error, "File does not exists on Server");
                                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)WAStatusCode.ItemDoesnotExists }, HttpStatusCode.InternalServerError);
                                }

                                copyJobResult.Result = (int)WAStatusCode.ItemCopiedSucessfully;
                                operationResult.Message = WAStatusCode.ItemCopiedSucessfully.ToString();
                                copyJobResult.IsOperationSuccess = true;
                                operationResult = new OperationResult(OperationStatusTypes.Success, copyJobResult);
                            }
                        }
                        else
                        {
                            scItemCollection = GetScItemCollection(type, true, false);
                            // Get the qualified node name                            
                            string qualifiedNodeName = FindScItembyAppendCopyInName(sourceName, parentFolderPath, scItemCollection, false);
                            // if work item need not to be cloned just Update ScItem
                            operationResult = UpdatedScItemInfo(qualifiedNodeName, false, updatedRelServerPath, false, copyJobResult);

                            if (operationResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                // Copy Actual IFile From Source To Destination
                                operationResult = mSourceControl.ActiveRootDirectory.CopySourceControlItem(sourceNode, copyJobResult.RelServerPath, false, targetNode, false);

                                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                                {
                                    Utility.Log(LogLevel.Error, "File does not exists on Server");
                                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)WAStatusCode.ItemDoesnotExists }, HttpStatusCode.InternalServerError);
                                }

                                FileType fileTypeEnum = (FileType)Enum.Parse(typeof(FileType), type);
                                IIndexableMongoMeta indexableRepo = BalFactory.GetIndexableRepo(mPersistenceServer, fileTypeEnum);

                                if (indexableRepo != null)
                                {
                                    string name = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                                    string id = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                                    string projectId = mPersistenceServer.ConnectedProjectId(null);
                                    string projectName = mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
                                    string connectedteamfolder = (mPersistenceServer.ServerSettings.Settings["connectedteamfolder"] ?? string.Empty).ToString();
                                    string projectUri = (mPersistenceServer.ServerSettings.Settings["SetProjectUri"] ?? string.Empty).ToString();

                                    Guid teamGuid = Guid.Empty;
                                    string teamName = string.Empty;

                                    Guid.TryParse(connectedteamfolder, out teamGuid);

                                    TfsTeamCollection teamCollectionParams = mPersistenceServer.GetTeamCollection(Guid.Parse(id), projectId, projectName);
                                    TfsTeam team = new TfsTeam();

                                    if (teamGuid == Guid.Empty || connectedteamfolder == string.Empty)
                                    {
                                        team = teamCollectionParams.Find(t => t.IsDefaultTeam);
                                    }
                                    else
                                    {
                                        team = teamCollectionParams.Find(t => t.TeamId == teamGuid);
                                    }
                                    teamGuid = team.TeamId;
                                    teamName = team.Name;

                                    ISourceControlFile scFile = operationResult.Tag as ISourceControlFile;
                                    OperationResult getResult = scFile.GetFileStream();
                                    if (getResult.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        Stream stream = getResult.Tag as Stream;
                                        if ((bool)(indexableRepo?.AddIndexableMongoMeta(Guid.Parse(id), name, Guid.Parse(projectId), projectName, teamGuid, teamName, scFile.FileGuid, stream)).Tag)
                                        {
                                            DebugLogger.LogInfo("Copied item index created in Mongo.");
                                        }
                                    }
                                }
                                copyJobResult.Result = (int)WAStatusCode.ItemCopiedSucessfully;
                                operationResult.Message = WAStatusCode.ItemCopiedSucessfully.ToString();
                                copyJobResult.IsOperationSuccess = true;
                                operationResult = new OperationResult(OperationStatusTypes.Success, copyJobResult);
                            }
                        }
                    }
                    else
                    {
                        copyJobResult.CopiedRelServerPath = sourceNode;
                        copyJobResult.CopiedParentFolderPath = sourceRelPath;
                        copyJobResult.CopiedName = sourceUpdatedName;
                        copyJobResult.ParentFolderPath = targetNode;
                        string qualifiedNodeName = string.Empty;

                        scItemCollection = GetScItemCollection(type, true, true);
                        if (scItemCollection != null)
                        {
                            ScItem selectedNode = scItemCollection.FindScItemUsingServerPath(sourceNode);
                            if (selectedNode != null)
                            {
                                // Get the qualified node name                            
                                qualifiedNodeName = FindScItembyAppendCopyInName(sourceName, targetNode, scItemCollection, true);
                                copyJobResult.IsFolder = true;
                                copyJobResult.Name = qualifiedNodeName;
                                if (targetNode == "/")
                                {
                                    copyJobResult.RelServerPath = targetNode + qualifiedNodeName;
                                }
                                else
                                {
                                    copyJobResult.RelServerPath = $"{targetNode + "/"}{qualifiedNodeName}";
                                }

                                operationResult = mSourceControl.ActiveRootDirectory.CopySourceControlItem(copyJobResult.CopiedRelServerPath, copyJobResult.RelServerPath, selectedNode.IsFolder, targetNode, isWithWorkItemId);
                                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                                {
                                    if (selectedNode is ScFolderItem srcFolderItem)
                                    {
                                        // The copy gets its own clone of the children, so rewriting
                                        // the copied items leaves the source folder's items as they are.
                                        ScFolderItem copiedScFolderItem = new ScFolderItem()
                                        {
                                            IsFolder = srcFolderItem.IsFolder,
                                            Children = CommonUtility.DeepClone(srcFolderItem.Children),
                                            CreatedBy = srcFolderItem.CreatedBy,
                                            CreatedDate = srcFolderItem.CreatedDate,
                                            hasChildren = srcFolderItem.hasChildren,
                                            id = srcFolderItem.id,
                                            imageUrl = srcFolderItem.imageUrl,
                                            IsCheckedOut = srcFolderItem.IsCheckedOut,
                                            Name = copyJobResult.Name,
                                            ParentFolderPath = copyJobResult.ParentFolderPath,
                                            RelServerPath = copyJobResult.RelServerPath
                                        };
                                        if (scItemCollection.AddScItemToParent(copiedScFolderItem, copiedScFolderItem.ParentFolderPath))
                                        {
                                            Dictionary<string, string> relServerPathDictionary = new Dictionary<string, string>();
                                            ScItemCollection copiedChildren = copiedScFolderItem.Children;
                                            if (copiedChildren != null && copiedChildren.Count > 0)
                                            {
                                                // Copy Actual work items From Source To Destination recursively
                                                bool isUpdated = false;
                                                if (isWithWorkItemId)
                                                {
                                                    isUpdated = IsUpdateRecursiveChilds(copiedChildren, sourceNode, targetNode, qualifiedNodeName, scItemCollection, ref relServerPathDictionary);
                                                }
                                                else
                                                {
                                                    isUpdated = UpdatedScItem(sourceNode, targetNode, qualifiedNodeName, copiedChildren, ref relServerPathDictionary);
                                                }

                                                if (isUpdated)
                                                {
                                                    var relPathDictionaryString = JsonConvert.SerializeObject(relServerPathDictionary);
                                                    if (!string.IsNullOrEmpty(relPathDictionaryString))
                                                    {
                                                        copyJobResult.RelServerPathDictionary = relPathDictionaryString;
                                                    }

                                                    copyJobResult.Result = (int)WAStatusCode.ItemAlreadyExistsAndRenamed;
                                                    operationResult.Message = WAStatusCode.ItemAlreadyExistsAndRenamed.ToString();
                                                    copyJobResult.IsOperationSuccess = true;
                                                    operationResult = new OperationResult(OperationStatusTypes.Success, copyJobResult);
                                                }

                                                //Redis Code
                                                var serializerSettings = new JsonSerializerSettings
                                                {
                                                    TypeNameHandling = TypeNameHandling.All,
                                                    Formatting = Formatting.Indented
                                                };

                                                string repoName = mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
                                                string colName = (mPersistenceServer.ServerSettings.Settings["collectionName"] ?? string.Empty).ToString();
                                                string colId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();

                                                ScItemDirectoryUpdationModel scItemUpdationRedisModel = new ScItemDirectoryUpdationModel
                                                {
                                                    // Saving updated scitems in redis cache

                                                    TFSServerUri = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString(),
                                                    TFSProjectUri = mPersistenceServer.ServerSettings.Settings["SetProjectUri"].ToString(),
                                                    TeamName = (mPersistenceServer.ServerSettings.Settings["connectedteamfolder"] ?? string.Empty).ToString(),
                                                    GitRepoName = CommonUtility.GetGitProjectBasedRepoName(repoName, colName, colId),
                                                    FileType = type,
                                                    ScFolderName = mSourceControl.ActiveRootDirectory.Name
                                                };

                                                var cachedItems = JsonConvert.SerializeObject(scItemCollection, serializerSettings);
                                                RedisHelper.SaveInCache(scItemUpdationRedisModel.RedisScItemsKey, cachedItems, null);


                                                //Redis Code End 
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Utility.Log(LogLevel.Error, "Folder does not exists on Server");
                                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)WAStatusCode.ItemDoesnotExists }, HttpStatusCode.InternalServerError);
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.CopyCoreScItem::End");
            return operationResult;
        }

        /// <summary>
        /// Update the Children 
        /// </summary>
        /// <param name="children"></param>
        /// <param name="sourceNode"></param>
        /// <param name="targetNode"></param>
        /// <param name="sourceUpdatedName"></param>
        /// <param name="scItemCollection"></param>
        /// <returns></returns>
        private bool IsUpdateRecursiveChilds(ScItemCollection children, string sourceNode, string targetNode, string sourceUpdatedName, ScItemCollection scItemCollection, ref Dictionary<string, string> relServerPathDictionary)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.IsUpdateRecursiveChilds::Start");
            bool isUpdated = true;
            try
            {
                foreach (ScItem item in children)
                {
                    if (item is ScFileItem sourceFileItem)
                    {
                        CopyJobResult copyJobResult = new CopyJobResult
                        {
                            OrignalId = sourceFileItem.id,
                            CopiedRelServerPath = sourceFileItem.RelServerPath,
                            CopiedParentFolderPath = sourceFileItem.ParentFolderPath,
                            CopiedName = sourceFileItem.Name,
                        };

                        ScItem scItem = UpdateScItemInfoAndRenameCopiedScFolderItem(item, copyJobResult, sourceNode, targetNode, sourceUpdatedName, scItemCollection);
                        if (scItem != null)
                        {
                            string serializedScItem = JsonConvert.SerializeObject(scItem);
                            relServerPathDictionary.Add(copyJobResult.CopiedRelServerPath, serializedScItem);
                        }
                    }
                    else if (item is ScFolderItem sourceFolderItem)
                    {
                        if (sourceFolderItem.hasChildren && sourceFolderItem.Children != null && sourceFolderItem.Children.Count > 0)
                        {
                            isUpdated = IsUpdateRecursiveChilds(sourceFolderItem.Children, sourceNode, targetNode, sourceUpdatedName, scItemCollection, ref relServerPathDictionary) && isUpdated;
                        }
                    }
                }
            }
            catch (Exception)
            {
                isUpdated = false;
                throw;
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.IsUpdateRecursiveChilds::End");
            return isUpdated;
        }

        /// <summary>
        /// Update the ScItemInfo
        /// </summary>
        /// <param name="item"></param>
        /// <param name="copyJobResult"></param>
        /// <param name="sourceNode"></param>
        /// <param name="targetNode"></param>
        /// <param name="sourceUpdatedName"></param>
        /// <param name="scItemCollection"></param>
        /// <returns></returns>
        public ScItem UpdateScItemInfoAndRenameCopiedScFolderItem(ScItem item, CopyJobResult copyJobResult, string sourceNode, string targetNode, string sourceUpdatedName, ScItemCollection scItemCollection)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.UpdateScItemInfoAndRenameCopiedScFolderItem::Start");
            ScItem copiedScFileItem = null;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (item is ScFileItem srcFileItem)
                {
                    operationResult = CreateCloneWorkItemForScItem(copyJobResult, false);
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        string updatedRelServerPath = string.Empty;
                        if (targetNode == "/")
                        {
                            updatedRelServerPath = "/" + srcFileItem.RelServerPath.Remove(0, sourceNode.Count()).Insert(0, sourceUpdatedName);
                        }
                        else
                        {
                            updatedRelServerPath = $"{targetNode}{"/" + srcFileItem.RelServerPath.Remove(0, sourceNode.Count()).Insert(0, sourceUpdatedName)}";
                        }

                        operationResult = UpdatedScItemInfo(srcFileItem.Name, srcFileItem.IsFolder, updatedRelServerPath, true, copyJobResult);

                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            CopyJobResult updatedCopyJobResult = (CopyJobResult)operationResult.Tag;
                            // Rename the Copied Folder
                            operationResult = mSourceControl.ActiveRootDirectory.RenameCopiedScFolderItem(updatedCopyJobResult.NewFileExistsRelServerPath,
                                                                                                          updatedCopyJobResult.RelServerPath,
                                                                                                          srcFileItem.IsFolder);

                            if (operationResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                // item is the copied folder's own file item (a lookup by the
                                // copied path would find the source's).
                                ScFileItem copiedScFile = srcFileItem;
                                if (copiedScFile != null)
                                {
                                    copiedScFile.RelServerPath = updatedCopyJobResult.RelServerPath;
                                    copiedScFile.Name = updatedCopyJobResult.Name;
                                    copiedScFile.text = updatedCopyJobResult.Name;

                                    if (long.TryParse(updatedCopyJobResult.CloneId, out long fileId))
                                    {
                                        copiedScFile.FileId = fileId;
                                    }
                                }
                                copiedScFileItem = copiedScFile;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.UpdateScItemInfoAndRenameCopiedScFolderItem::End");
            return copiedScFileItem;
        }

        /// <summary>
        /// To Update ScItem Info
        /// </summary>
        /// <param name="sourceName"></param>
        /// <param name="isFolder"></param>
        /// <param name="newRelServerPath"></param>
        /// <param name="isWithWorkItemId"></param>
        /// <param name="copyJobResult"></param>
        /// <returns></returns>
        private OperationResult UpdatedScItemInfo(string sourceName, bool isFolder, string newRelServerPath, bool isWithWorkItemId, CopyJobResult copyJobResult)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.UpdatedScItemInfo::Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                string newParentPath = string.Empty;
                int newIndex = newRelServerPath.LastIndexOf('/');
                if (isFolder)
                {
                    copyJobResult.IsFolder = true;
                    copyJobResult.Name = sourceName;
                }
                else
                {
                    copyJobResult.Extension = Path.GetExtension(newRelServerPath);
                    copyJobResult.IsFolder = false;
                    newParentPath = newRelServerPath.Substring(0, newIndex);
                    if (isWithWorkItemId)
                    {
                        copyJobResult.Name = sourceName;
                        string fileExistsName = "/" + GetFileName(copyJobResult.Name, copyJobResult.Extension, copyJobResult.CloneId, true);
                        copyJobResult.RelServerPath = newParentPath + fileExistsName;

                        if (copyJobResult.RelServerPath != null)
                        {
                            string newFileName = "/" + GetFileName(copyJobResult.Name, copyJobResult.Extension, copyJobResult.OrignalId, true);
                            int lastRelServerNameIndex = copyJobResult.RelServerPath.LastIndexOf('/');
                            string relServerParentPath = copyJobResult.RelServerPath.Substring(0, lastRelServerNameIndex);
                            copyJobResult.NewFileExistsRelServerPath = relServerParentPath + newFileName;
                        }
                    }
                    else
                    {
                        copyJobResult.Name = sourceName;
                        string fileName = "/" + copyJobResult.Name + copyJobResult.Extension;
                        copyJobResult.RelServerPath = newParentPath + fileName;
                        copyJobResult.NewFileExistsRelServerPath = copyJobResult.RelServerPath;
                        copyJobResult.CopiedName = Path.GetFileNameWithoutExtension(copyJobResult.CopiedRelServerPath);
                    }
                    copyJobResult.IsWithWorkItemId = isWithWorkItemId;
                }

                operationResult = new OperationResult(OperationStatusTypes.Success, copyJobResult);
            }
            catch
            {
                throw;
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.UpdatedScItemInfo::End");
            return operationResult;
        }

        /// <summary>
        /// To Find the Qualified Name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parentFolderPath"></param>
        /// <param name="itemCollection"></param>
        /// <param name="isFolder"></param>
        /// <returns></returns>
        private string FindScItembyAppendCopyInName(string name, string parentFolderPath, ScItemCollection itemCollection, bool isFolder)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.FindScItembyAppendCopyInName::start");
            string updatedName = name;
            if (name != null && itemCollection != null && itemCollection.Count > 0)
            {
                if (string.IsNullOrEmpty(parentFolderPath))
                {
                    parentFolderPath = "/";
                }

                ScItem foundItem = null;
                foundItem = FirstLevelSearchScItemByName(name, parentFolderPath, isFolder, itemCollection);
                if (foundItem != null)
                {
                    updatedName += " - Copy";
                    if (foundItem.IsFolder)
                    {
                        return FindScItembyAppendCopyInName(updatedName, foundItem.ParentFolderPath, itemCollection, isFolder);
                    }
                    return FindScItembyAppendCopyInName(updatedName, parentFolderPath, itemCollection, isFolder);
                }

                updatedName = name;
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.FindScItembyAppendCopyInName::End");
            return updatedName;
        }

        /// <summary>
        /// chcek the equality of copy item
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parentPath"></param>
        /// <param name="isFolder"></param>
        /// <param name="itemCollection"></param>
        /// <returns></returns>
        private ScItem FirstLevelSearchScItemByName(string name, string parentPath, bool isFolder, ScItemCollection itemCollection)
        {
            ScItem foundItem = null;
            if (string.IsNullOrEmpty(name) == false)
            {
                if (parentPath == "/")
                {
                    foundItem = itemCollection.Find(item => (item != null && string.Compare(item.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0 &&
                                                               string.Compare(item.ParentFolderPath, parentPath, StringComparison.CurrentCultureIgnoreCase) == 0
                                                               && item.IsFolder == isFolder));
                }
                else
                {
                    foundItem = itemCollection.FindScItemUsingServerPath(parentPath);
                    // If Item Founded then Check in its children either have same file exists or not, if so then return this item
                    // Else get the parent of this founded item recursively
                    if (foundItem is ScFolderItem folderItem)
                    {
                        if (folderItem.hasChildren && folderItem.Children != null && folderItem.Children.Count > 0)
                        {
                            foreach (ScItem child in folderItem.Children)
                            {
                                if (string.Compare(child.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0 && child.IsFolder == isFolder)
                                {
                                    foundItem = child;
                                    break;
                                }
                                foundItem = null;
                            }
                        }
                        else
                        {
                            foundItem = null;
                        }
                    }
                }
            }

            return foundItem;
        }

        /// <summary>
        /// To remove related links
        /// </summary>
        /// <param name="clonedWorkItem"></param>
        /// <param name="linkId"></param>
        /// <returns></returns>
        private OperationResult RemoveRelatedWorkItemLinks(ref IServerElement clonedWorkItem, string linkId)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.RemoveAllWorkItemLinks::Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                IServerElementLinkCollection serverElementLinkCollections = clonedWorkItem.WorkItemLinks;
                if (serverElementLinkCollections.Count > 0)
                {
                    List<int> ids = new List<int>();
                    for (int i = 0; i < serverElementLinkCollections.Count; i++)
                    {
                        IServerElementLink serverElementLink = serverElementLinkCollections[i];
                        if (serverElementLink.TargetId.ToString() == linkId && serverElementLink.Name == "Related")
                        {
                            ids.Add(serverElementLink.TargetId);
                        }
                    }

                    operationResult = clonedWorkItem.DeleteLinks(ids, "Related");

                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Success);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.RemoveAllWorkItemLinks::Start");
            return operationResult;
        }

        /// <summary>
        /// To Replace Child links 
        /// </summary>
        /// <param name="clonedWorkItem"></param>
        /// <param name="sourceWorkItem"></param>
        /// <returns></returns>
        private OperationResult ReplaceAllChildLinkTypeWithRelated(ref IServerElement clonedWorkItem, IServerElement sourceWorkItem)
        {
            DebugLogger.LogDebug("ResourceRepository.ReplaceAllChildLinkTypeWithRelated::Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                IServerElementLinkCollection serverElementLinkCollections = sourceWorkItem.WorkItemLinks;
                if (serverElementLinkCollections.Count > 0)
                {
                    List<int> ids = new List<int>();
                    for (int i = 0; i < serverElementLinkCollections.Count; i++)
                    {
                        IServerElementLink serverElementLink = serverElementLinkCollections[i];
                        if (serverElementLink.Name == "Child")
                        {
                            ids.Add(serverElementLink.TargetId);
                        }
                    }

                    if (ids.Count > 0)
                    {
                        operationResult = clonedWorkItem.CreateLinkToExistingWorkItem(ids.ToArray(), "Related", string.Empty, false);
                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            operationResult = new OperationResult(OperationStatusTypes.Success);
                        }
                    }
                    else
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Success);
                    }
                }
                else
                {
                    operationResult = new OperationResult(OperationStatusTypes.Success);
                }
            }
            catch (Exception)
            {
                throw;
            }
            DebugLogger.LogDebug("ResourceRepository.ReplaceAllChildLinkTypeWithRelated::End");
            return operationResult;
        }

        /// <summary>
        /// To Cretae Clone of Work Item for Scitem
        /// </summary>
        /// <param name="copyJobResult"></param>
        /// <param name="replaceChildLinks"></param>
        /// <returns></returns>
        public OperationResult CreateCloneWorkItemForScItem(CopyJobResult copyJobResult, bool replaceChildLinks)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.CreateCloneWorkItemForScItem::Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                IServerElementBase[] serverElementBases = new IServerElementBase[] { mPersistenceServer.ServerElements[copyJobResult.OrignalId] };
                if (serverElementBases != null && serverElementBases.Count() > 0)
                {
                    // Clone or copy the Source Work Item and set the return item
                    IServerElement serverelement = serverElementBases.FirstOrDefault() as IServerElement;
                    if (serverelement != null)
                    {
                        OperationResult operationResultServerElement = serverelement.Copy();
                        if (operationResultServerElement.OperationStatus == OperationStatusTypes.Success)
                        {
                            // Copied WorkItem
                            IServerElement clonedWorkItem = operationResultServerElement.Tag as IServerElement;
                            if (clonedWorkItem != null)
                            {
                                // Save the cloned workItem 
                                clonedWorkItem.Save(true);

                                // Remove Links
                                OperationResult removeRelatedLinksResult = RemoveRelatedWorkItemLinks(ref clonedWorkItem, copyJobResult.OrignalId);

                                // Change the links types source work item - is-child to cloned work - is-related
                                if (replaceChildLinks)
                                {
                                    ReplaceAllChildLinkTypeWithRelated(ref clonedWorkItem, serverelement);
                                }

                                if (removeRelatedLinksResult.OperationStatus == OperationStatusTypes.Success)
                                {
                                    // After save get the cloned work item Id
                                    copyJobResult.CloneId = clonedWorkItem.Id.ToString();
                                    operationResult = new OperationResult(OperationStatusTypes.Success, copyJobResult);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.CreateCloneWorkItemForScItem::End");
            return operationResult;
        }
        #endregion

    }
}
