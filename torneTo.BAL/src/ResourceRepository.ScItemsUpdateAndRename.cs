/*
 * Resolves source-control items and applies metadata updates and renames to them, working against
 * the shared mSourceControl and mPersistenceServer state. Work-item ids and relative server paths
 * are resolved by searching the typed ScItem tree depth-first, and a path is then checked against
 * the active root directory to yield an ISourceControlFile. The soft update and rename paths first
 * refuse items that are checked out, then build an ScItemDirectoryUpdationModel from server
 * settings and pass it to UpdateScItemDirectory. The hard paths delegate directly to UpdateScItem
 * or RenameScItem. Two HtmlAgilityPack helpers extract or strip the img element with id saveAsImg
 * from an HTML description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;
using System.Net;

using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Persistence;
using HtmlAgilityPack;

namespace torneTo.BAL
{
    public partial class ResourceRepository : IDisposable
    {
        /// <summary>
        /// With withWorkItem, item is a work-item id that is first mapped to its RelServerPath;
        /// otherwise item is already a relative path. Success carries the ISourceControlFile as its
        /// payload. Failures that carry ExceptionDetails use InternalError for a pending
        /// source-control exception and ItemNotFound for a missing path; other failures carry no
        /// details.
        /// </summary>
        private OperationResult GetSourceControlFile(string item, string type, bool withWorkItem = true)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetSourceControlFile::Start");
            // This default Failed result, which has no details, is what returns when source
            // control is inactive, the server element is absent, or ActiveRootDirectory is null.
            var operationResult = new OperationResult(OperationStatusTypes.Failed);

            // When source control is inactive, only a log entry is written, and the caller gets
            // the detail-less Failed result.
            if (mSourceControl.IsSourceControl == false)
            {
                Utility.Log(LogLevel.Info, "Persistance Server is Null.");
            }
            else
            {
                if (withWorkItem)
                {
                    // The id must be a key of ServerElements. A null entry also fails the is-test,
                    // so it is treated the same as an absent one and only logged.
                    if (!(mPersistenceServer.ServerElements[item] is IServerElement))
                    {
                        Utility.Log(LogLevel.Debug, string.Format("{0} not found.Either it is deleted or renamed", "Server Element(" + item + ")"));
                    }
                    else
                    {
                        var scItemCollection = GetScItemCollection(type);
                        // A null collection would make the lookup below throw, so it ends here as
                        // a detail-less failure.
                        if (scItemCollection == null)
                        {
                            Utility.Log(LogLevel.Info, "scItemCollection is NULL");
                            return new OperationResult(OperationStatusTypes.Failed);
                        }

                        // The search checks top-level items first, then nested items, and the
                        // first match wins.
                        var scItem = FindScItemByWorkItemId(item, scItemCollection);

                        if (scItem == null)
                        {
                            Utility.Log(LogLevel.Info, "scItem is NULL");
                            return new OperationResult(OperationStatusTypes.Failed);
                        }
                        // From here item holds the relative path instead of the id, so the
                        // remaining steps match the withWorkItem-false branch below.
                        item = scItem.RelServerPath;

                        // A pending source-control exception takes priority over the lookup and is
                        // reported as InternalError with its message.
                        if (mSourceControl.LastException != null)
                        {
                            Utility.Log(LogLevel.Info, "sourceControl.LastException::" + mSourceControl.LastException.Message);
                            Utility.Log(LogLevel.Debug, "ResourceRepository.EditFile::End");
                            ExceptionDetails details = new ExceptionDetails();
                            details.Status = (int)WAStatusCode.InternalError;
                            details.Details = mSourceControl.LastException.Message;
                            return new OperationResult(OperationStatusTypes.Failed, details);
                        }

                        if (mSourceControl.ActiveRootDirectory == null)
                        {
                            Utility.Log(LogLevel.Info, "sourceControl.ActiveRootDirectory is null");
                        }
                        else
                        {
                            // This is plain concatenation with no separator added. For example,
                            // ServerPath "$/Proj" and item "/docs/a.txt" give "$/Proj/docs/a.txt",
                            // so item must carry its own leading separator.
                            string serverPath = mSourceControl.ServerPath + item;
                            if (!mSourceControl.ActiveRootDirectory.IsServerItem(serverPath, true, false))
                            {
                                Utility.Log(LogLevel.Info, string.Format("{0} not found.Either it is deleted or renamed", serverPath));
                                ExceptionDetails exceptionDetails = new ExceptionDetails();
                                exceptionDetails.Status = (int)WAStatusCode.ItemNotFound;
                                exceptionDetails.Details = string.Format("{0} not found.Either it is deleted or renamed", serverPath);
                                return new OperationResult(OperationStatusTypes.Failed, exceptionDetails);
                            }

                            // Because of the as-cast, a hit that is not an ISourceControlFile (for
                            // example a folder) counts as null, so the second lookup runs and may
                            // also end in ItemNotFound.
                            var file = mSourceControl.ActiveRootDirectory.GetByServerPath(serverPath) as ISourceControlFile;
                            if (file == null)
                            {
                                file = mSourceControl.ActiveRootDirectory.Get(serverPath) as ISourceControlFile;
                            }
                            // Both lookups failing is reported the same way as a missing path,
                            // with ItemNotFound.
                            if (file == null)
                            {
                                Utility.Log(LogLevel.Info, string.Format("{0} not found.Either it is deleted or renamed", serverPath));
                                ExceptionDetails exceptionDetails = new ExceptionDetails();
                                exceptionDetails.Status = (int)WAStatusCode.ItemNotFound;
                                exceptionDetails.Details = string.Format("{0} not found.Either it is deleted or renamed", serverPath);
                                return new OperationResult(OperationStatusTypes.Failed, exceptionDetails);
                            }
                            operationResult = new OperationResult(OperationStatusTypes.Success, file);
                        }
                    }
                }
                else
                {
                    // Without a work item, item is used as the relative path as given, and the
                    // same exception, root, existence and file checks run in the same order.
                    if (mSourceControl.LastException != null)
                    {
                        Utility.Log(LogLevel.Info, "sourceControl.LastException::" + mSourceControl.LastException.Message);
                        Utility.Log(LogLevel.Debug, "ResourceRepository.EditFile::End");
                        ExceptionDetails details = new ExceptionDetails();
                        details.Status = (int)WAStatusCode.InternalError;
                        details.Details = mSourceControl.LastException.Message;
                        return new OperationResult(OperationStatusTypes.Failed, details);
                    }

                    if (mSourceControl.ActiveRootDirectory == null)
                    {
                        Utility.Log(LogLevel.Info, "sourceControl.ActiveRootDirectory is null");
                    }
                    else
                    {
                        string serverPath = mSourceControl.ServerPath + item;
                        if (!mSourceControl.ActiveRootDirectory.IsServerItem(serverPath, true, false))
                        {
                            Utility.Log(LogLevel.Info, string.Format("{0} not found.Either it is deleted or renamed", serverPath));
                            ExceptionDetails exceptionDetails = new ExceptionDetails();
                            exceptionDetails.Status = (int)WAStatusCode.ItemNotFound;
                            exceptionDetails.Details = string.Format("{0} not found.Either it is deleted or renamed", serverPath);
                            return new OperationResult(OperationStatusTypes.Failed, exceptionDetails);
                        }

                        var file = mSourceControl.ActiveRootDirectory.GetByServerPath(serverPath) as ISourceControlFile;
                        if (file == null)
                        {
                            file = mSourceControl.ActiveRootDirectory.Get(serverPath) as ISourceControlFile;
                        }
                        if (file == null)
                        {
                            Utility.Log(LogLevel.Info, string.Format("{0} not found.Either it is deleted or renamed", serverPath));
                            ExceptionDetails exceptionDetails = new ExceptionDetails();
                            exceptionDetails.Status = (int)WAStatusCode.ItemNotFound;
                            exceptionDetails.Details = string.Format("{0} not found.Either it is deleted or renamed", serverPath);
                            return new OperationResult(OperationStatusTypes.Failed, exceptionDetails);
                        }
                        operationResult = new OperationResult(OperationStatusTypes.Success, file);
                    }
                }

            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.GetSourceControlFile::End");
            return operationResult;
        }
        /// <summary>
        /// The collection must not be null. A top-level Find by id runs first; if it misses, each
        /// top-level item is searched depth-first in collection order and the first hit is
        /// returned. The method returns null when nothing matches, and it returns folders as well
        /// as files.
        /// </summary>
        public ScItem FindScItemByWorkItemId(string id, ScItemCollection scItemCollection)
        {
            var collection = scItemCollection;
            var found = collection.Find(item => item.id == id);
            if (found == null)
            {
                foreach (var item in collection)
                {
                    var fileItem = FindSubScItemByWorkItemId(id, item);

                    if (fileItem != null)
                    {
                        found = fileItem;
                        break;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// This is the same two-stage search as FindScItemByWorkItemId, but each hit is cast to
        /// ScFileItem, so a folder whose id matches becomes null and the search continues. As a
        /// result only files are returned.
        /// </summary>
        public ScItem GetScItem(string id, string fileType)
        {
            var scItemCollection = GetScItemCollection(fileType);
            var found = scItemCollection.Find(item => item.id == id) as ScFileItem;
            if (found == null)
            {
                foreach (var item in scItemCollection)
                {
                    var fileItem = FindSubScItemByWorkItemId(id, item) as ScFileItem;

                    if (fileItem != null)
                    {
                        found = fileItem;
                        break;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Matching uses a culture-invariant, case-sensitive compare, so "/Docs/a.txt" does not
        /// match "/docs/a.txt". As with GetScItem, folder hits are discarded by the cast, and null
        /// means no file has that path.
        /// </summary>
        public ScItem GetScItemByRelServerPath(string relPath, string fileType)
        {
            var scItemCollection = GetScItemCollection(fileType);
            var found = scItemCollection.Find(item => string.Compare(item.RelServerPath, relPath, System.StringComparison.InvariantCulture) == 0) as ScFileItem;
            if (found == null)
            {
                foreach (var item in scItemCollection)
                {
                    var fileItem = FindSubScItemByRelServerPath(relPath, item) as ScFileItem;

                    if (fileItem != null)
                    {
                        found = fileItem;
                        break;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// A file or a childless folder is compared by its own path. A folder with children is not
        /// compared itself; only its descendants are searched, in child order, and the first match
        /// returns.
        /// </summary>
        private ScItem FindSubScItemByRelServerPath(string relPath, ScItem item)
        {
            if (!item.IsFolder || !item.hasChildren)
            {
                return string.Compare(item.RelServerPath, relPath, System.StringComparison.InvariantCulture) == 0 ? item : null;
            }

            // A folder flagged hasChildren whose Children list is null or empty, or which is not
            // an ScFolderItem, yields null without its own path being compared.
            if (!(item is ScFolderItem folderItem) || folderItem.Children == null || folderItem.Children.Count <= 0)
            {
                return null;
            }

            foreach (var obj in folderItem.Children)
            {
                // item.hasChildren is already true here, so every child folder is searched
                // recursively. A childless child folder is then matched by its own path in the
                // leaf case of the recursion.
                if (obj.IsFolder && item.hasChildren)
                {
                    var scFolderResultItem = FindSubScItemByRelServerPath(relPath, obj);
                    if (scFolderResultItem == null)
                    {
                        continue;
                    }

                    return scFolderResultItem;
                }

                // Only file children reach this check, because folders were handled above.
                if (string.Compare(obj.RelServerPath, relPath, System.StringComparison.InvariantCulture) != 0)
                {
                    continue;
                }


                return obj;
            }

            return null;
        }

        /// <summary>
        /// This mirrors FindSubScItemByRelServerPath but matches on id with ordinal string
        /// equality. A folder with children is only searched through its descendants, never matched
        /// itself.
        /// </summary>
        private ScItem FindSubScItemByWorkItemId(string id, ScItem item)
        {
            if (!item.IsFolder || !item.hasChildren)
            {
                return item.id == id ? item : null;
            }

            if (!(item is ScFolderItem folderItem) || folderItem.Children == null || folderItem.Children.Count <= 0)
            {
                return null;
            }

            foreach (var obj in folderItem.Children)
            {
                // As in the path search, the parent's hasChildren is true at this point, so each
                // child folder is recursed into. A miss continues with the next sibling rather
                // than returning.
                if (obj.IsFolder && item.hasChildren)
                {
                    var scFolderResultItem = FindSubScItemByWorkItemId(id, obj);
                    if (scFolderResultItem == null)
                    {
                        continue;
                    }

                    return scFolderResultItem;
                }

                if (obj.id != id)
                {
                    continue;
                }


                return obj;
            }

            return null;
        }

        /// <summary>
        /// Returns the OuterHtml of the first img with id saveAsImg, or an empty string when there
        /// is none or parsing throws. A null or empty input is returned unchanged, so null gives
        /// null.
        /// </summary>
        private string GetImageTagFromDescription(string description)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetImageTagFromDescription::Start");
            var result = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(description))
                {
                    return description;
                }

                HtmlDocument htmlDoc = new HtmlDocument();
                htmlDoc.LoadHtml(description);

                // SelectNodes returns null rather than an empty list when nothing matches, hence
                // the null check that follows.
                var imgNodes = htmlDoc.DocumentNode.SelectNodes("//img[@id=\"saveAsImg\"]");

                if (imgNodes != null)
                {
                    foreach (HtmlNode img in imgNodes)
                    {
                        // The XPath already filters on id, so the first node matches, and the
                        // break keeps only that one.
                        if (img.Id == "saveAsImg")
                        {
                            result = img.OuterHtml;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.GetImageTagFromDescription::End");

            return result;
        }

        /// <summary>
        /// Returns the whole re-serialized document with the first saveAsImg img removed. For
        /// example, "&lt;p&gt;x&lt;/p&gt;&lt;img id=\"saveAsImg\"&gt;" becomes
        /// "&lt;p&gt;x&lt;/p&gt;". The original text is returned when the input is null or empty,
        /// when no such img exists, when removal fails, or when an exception is logged.
        /// </summary>
        private string RemoveImageTagFromDescription(string description)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.RemoveImageTagFromDescription::Start");
            string result = description;
            try
            {
                if (string.IsNullOrEmpty(description))
                {
                    return result;
                }

                HtmlDocument htmlDoc = new HtmlDocument();
                htmlDoc.LoadHtml(description);

                var imgNodes = htmlDoc.DocumentNode.SelectNodes("//img[@id=\"saveAsImg\"]");

                if (imgNodes != null)
                {
                    foreach (HtmlNode img in imgNodes)
                    {
                        if (img.Id == "saveAsImg")
                        {
                            // Remove reports false when the node was not in its parent's child
                            // list. In that case result keeps the original description.
                            if (!img.ParentNode.ChildNodes.Remove(img))
                            {
                                break;
                            }
                            // The output is taken from the document root, not from the removed
                            // node's parent, so markup outside the parent is kept.
                            result = htmlDoc.DocumentNode.OuterHtml;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.RemoveImageTagFromDescription::End");
            return result;
        }

        /// <summary>
        /// Refuses checked-out items by throwing WebFaultException with status 123 (a folder holds
        /// a checked-out file), 256 (the file is checked out) or 255 (the file is checked by
        /// another). Otherwise it sends the new description and tags with the Update action. Other
        /// exceptions are logged and the empty UpdateJobResult is returned.
        /// </summary>
        public UpdateJobResult SoftUpdate(string description, string tags, string fileServerPath, string parentPath, string type, bool isFolder, bool withWorkItemId)
        {
            DebugLogger.LogStart("ResourceRepository", "SoftUpdate");
            UpdateJobResult updateResult = new UpdateJobResult();
            try
            {
                if (isFolder)
                {
                    // If the path does not resolve to an ScFolderItem (including a null result),
                    // the folder check is skipped and the update still proceeds.
                    var fileItem = GetScItemCollection(type).FindScItemUsingServerPath(fileServerPath);
                    if (fileItem is ScFolderItem)
                    {
                        var folderItem = fileItem as ScFolderItem;
                        if (folderItem.hasChildren && folderItem.Children != null && folderItem.Children.Count > 0)
                        {
                            if (IsAnyFileCheckOut(folderItem.Children))
                            {
                                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails() { Status = 123 }, HttpStatusCode.InternalServerError);
                            }
                        }
                    }
                }
                else
                {
                    var itemStatus = GetFileStatus(fileServerPath, type, false);
                    // IsCheckedOut is tested first, so when both flags are set the status is 256.
                    if (itemStatus.IsCheckedOut)
                    {
                        DebugLogger.LogError("File is already checked out.");
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails() { Status = 256 }, HttpStatusCode.InternalServerError);
                    }
                    else if (itemStatus.IsCheckedByOther)
                    {
                        DebugLogger.LogError("File is already checked out.");
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails() { Status = 255 }, HttpStatusCode.InternalServerError);
                    }
                }

                ScItem scItemInfo;
                if (isFolder)
                {
                    // Only the fields being changed are set on the item sent with the request.
                    scItemInfo = new ScFolderItem() { Description = description, Tags = tags };
                }
                else
                {
                    scItemInfo = new ScFileItem() { Description = description, Tags = tags, FileType = type };
                }

                // collectionName and connectedteamfolder fall back to an empty string when null.
                // The other settings are dereferenced directly, so a null there throws and ends in
                // the general catch with the empty result.
                var projectName = mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
                var collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] == null ? string.Empty : mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                var collectionID = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                var gitRepoName = CommonUtility.GetGitProjectBasedRepoName(projectName, collectionName, collectionID);

                // WithWorkItemId is true only for a file with withWorkItemId set; folders always
                // send false. A null ActiveRootDirectory makes the Name read throw, which is
                // caught below.
                var scItemDirectoryInfo = new ScItemDirectoryUpdationModel()
                {
                    ScItemMetaFileInfo = scItemInfo,
                    RelServerPath = fileServerPath,

                    TFSServerUri = (mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString()),
                    TFSProjectUri = (mPersistenceServer.ServerSettings.Settings["SetProjectUri"].ToString()),
                    TeamName = (mPersistenceServer.ServerSettings.Settings["connectedteamfolder"] == null) ? string.Empty : mPersistenceServer.ServerSettings.Settings["connectedteamfolder"].ToString(),
                    GitRepoName = gitRepoName,

                    FileType = type,
                    WithWorkItemId = (isFolder || withWorkItemId == false) ? false : true,
                    SourceControlPath = mSourceControl.ServerPath,
                    ParentServerPath = parentPath,
                    ScFolderName = mSourceControl.ActiveRootDirectory.Name
                };

                var updateScItemResult = mSourceControl.UpdateScItemDirectory(scItemDirectoryInfo, ScItemDirectoryUpdationAction.Update);
                // Only on Success is Tag used; a non-Success result leaves the empty
                // UpdateJobResult. A null Tag casts to null, while a Tag of another type throws
                // and is caught and logged.
                if (updateScItemResult.OperationStatus == OperationStatusTypes.Success)
                {
                    updateResult = (UpdateJobResult)updateScItemResult.Tag;
                }
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                // This catch must precede the general one; the rethrow lets the checkout status
                // codes reach the caller instead of being logged and swallowed.
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("ResourceRepository", "SoftUpdate");
            return updateResult;
        }

        /// <summary>
        /// Follows the same flow as SoftUpdate but sends only the new name with the Rename action.
        /// The status codes differ: 123 for a folder holding a checked-out file, 122 for a
        /// checked-out file, and 124 for a file checked by another.
        /// </summary>
        public RenameJobResult SoftRename(string newName, string fileServerPath, string parentPath, string type, bool isFolder, bool withWorkItemId)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.SoftRename::Start");

            RenameJobResult renameResult = new RenameJobResult();
            try
            {

                if (isFolder)
                {
                    var fileItem = GetScItemCollection(type).FindScItemUsingServerPath(fileServerPath);
                    if (fileItem is ScFolderItem)
                    {
                        var folderItem = fileItem as ScFolderItem;
                        if (folderItem.hasChildren && folderItem.Children != null && folderItem.Children.Count > 0)
                        {
                            if (IsAnyFileCheckOut(folderItem.Children))
                            {
                                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails() { Status = 123 }, HttpStatusCode.InternalServerError);
                            }
                        }
                    }
                }
                else
                {
                    var itemStatus = GetFileStatus(fileServerPath, type, false);
                    // IsCheckedOut is tested first, so when both flags are set the status is 122.
                    if (itemStatus.IsCheckedOut)
                    {
                        Utility.Log(LogLevel.Info, "File is already checked out.");
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails() { Status = 122 }, HttpStatusCode.InternalServerError);
                    }
                    else if (itemStatus.IsCheckedByOther)
                    {
                        Utility.Log(LogLevel.Info, "File is already checked out.");
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails() { Status = 124 }, HttpStatusCode.InternalServerError);
                    }
                }

                ScItem scItemInfo;
                if (isFolder)
                {
                    scItemInfo = new ScFolderItem() { Name = newName };
                }
                else
                {
                    scItemInfo = new ScFileItem() { Name = newName, FileType = type };
                }

                // Null handling of these settings matches SoftUpdate: only collectionName and
                // connectedteamfolder tolerate null.
                var projectName = mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
                var collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] == null ? string.Empty : mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                var collectionID = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                var gitRepoName = CommonUtility.GetGitProjectBasedRepoName(projectName, collectionName, collectionID);

                var scItemDirectoryInfo = new ScItemDirectoryUpdationModel()
                {
                    ScItemMetaFileInfo = scItemInfo,
                    RelServerPath = fileServerPath,

                    TFSServerUri = (mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString()),
                    TFSProjectUri = (mPersistenceServer.ServerSettings.Settings["SetProjectUri"].ToString()),
                    TeamName = (mPersistenceServer.ServerSettings.Settings["connectedteamfolder"] == null) ? string.Empty : mPersistenceServer.ServerSettings.Settings["connectedteamfolder"].ToString(),
                    GitRepoName = gitRepoName,

                    FileType = type,
                    WithWorkItemId = (isFolder || withWorkItemId == false) ? false : true,
                    SourceControlPath = mSourceControl.ServerPath,
                    ParentServerPath = parentPath,
                    ScFolderName = mSourceControl.ActiveRootDirectory.Name
                };

                // On failure, or when a caught exception occurs, the empty RenameJobResult created
                // at the start is returned.
                var updateScItemResult = mSourceControl.UpdateScItemDirectory(scItemDirectoryInfo, ScItemDirectoryUpdationAction.Rename);
                if (updateScItemResult.OperationStatus == OperationStatusTypes.Success)
                {
                    renameResult = (RenameJobResult)updateScItemResult.Tag;
                }
                
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                // Rethrowing keeps the checkout codes from being logged away by the general catch
                // that follows.
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.SoftRename::End");

            return renameResult;
        }

        /// <summary>
        /// A null collection gives false. The search is depth-first and stops at the first file
        /// that is checked out or checked by another. For example, folder A holding folder B
        /// holding a file checked by another yields true. Items that are neither files nor folders
        /// are ignored.
        /// </summary>
        private bool IsAnyFileCheckOut(ScItemCollection scItemCollection)
        {
            bool isAnyFileCheckedout = false;
            if (scItemCollection != null)
            {
                foreach (var item in scItemCollection)
                {
                    if (item is ScFileItem)
                    {
                        var fileItem = item as ScFileItem;
                        if (fileItem != null && (fileItem.Status.IsCheckedOut || fileItem.Status.IsCheckedByOther))
                        {
                            isAnyFileCheckedout = true;
                            break;
                        }

                    }
                    else if (item is ScFolderItem)
                    {
                        var folderItem = item as ScFolderItem;
                        if (folderItem != null && folderItem.hasChildren && folderItem.Children != null && folderItem.Children.Count > 0)
                        {
                            if (IsAnyFileCheckOut(folderItem.Children))
                            {
                                isAnyFileCheckedout = true;
                                break;
                            }
                        }
                    }
                }
            }
            return isAnyFileCheckedout;
        }

        /// <summary>
        /// Delegates to UpdateScItem and performs no checkout check itself. Any exception is logged
        /// and null is returned, so callers must handle a null result.
        /// </summary>
        public UpdateJobResult HardUpdate(string description, string tags, string fileServerPath, string type, bool withWorkItemId, bool isFolder = false)
        {
            DebugLogger.LogStart("ResourceRepository", "HardUpdate");
            UpdateJobResult updateResult = null;
            try
            {
                updateResult = UpdateScItem(description, tags, fileServerPath, withWorkItemId, isFolder);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }


            DebugLogger.LogEnd("ResourceRepository", "HardUpdate");
            return updateResult;
        }

        /// <summary>
        /// Delegates to RenameScItem. Unlike HardUpdate, exceptions propagate to the caller, and
        /// the End log is skipped when one occurs.
        /// </summary>
        public RenameJobResult HardRename(string newName, string fileServerPath, string type, bool withWorkItemId, bool isFolder = false)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.HardRename::Start");
            RenameJobResult renameResult = null;
            try
            {
                renameResult = RenameScItem(newName, fileServerPath, withWorkItemId, isFolder);
            }
            catch
            {
                throw;
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.HardRename::End");
            return renameResult;
        }
    }
}
