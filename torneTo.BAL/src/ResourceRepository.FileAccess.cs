/*
 * Performs source-control operations on versioned resources: renaming, deleting, reading current
 * or earlier content, checking out, discarding checkouts and reading changeset ids. Relative
 * server paths are made full by prefixing mSourceControl.ServerPath. Whether a path names a file
 * or a folder is usually decided by whether it has an extension. When a work-item flag is set, the
 * incoming string is first resolved to a relative path through GetScItemCollection and
 * FindScItemByWorkItemId, and only then is the full path built. Failures either come back as a
 * null, empty or -1 result with a log entry, or are thrown as CustomWebServiceException or
 * WebFaultException faults carrying a WAStatusCode.
 */
namespace torneTo.BAL
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.ServiceModel.Web;
    using torneTo.Web.Common;
    using torneTo.Web.Common.Entities.JobManagement;
    using torneTo.Web.Common.Interfaces.Mongo;
    using torneTo.Web.Common.Mongo;
    using torneTo.Web.Persistence;

    /// <summary>
    /// The ResourceRepository
    /// </summary>
    public partial class ResourceRepository : IDisposable
    {
        /// <summary>
        /// The function to RenameScItem
        /// </summary>
        /// <param name="newName">the newName</param>
        /// <param name="fileServerPath">the fileServerPath</param>
        /// <param name="withWorkItemId">the withWorkItemId</param>
        /// <param name="isFolder">the isFolder</param>
        /// <returns>Returns the rename job result</returns>
        public RenameJobResult RenameScItem(string newName, string fileServerPath, bool withWorkItemId, bool isFolder = false)
        {
            // Starts as Failed only as a default; RenameCore always replaces it before it is read.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            Utility.Log(LogLevel.Debug, "ResourceRepository.RenameScItem::Start");
            RenameJobResult renameJobResult = new RenameJobResult();

            // Old and new names are tracked twice, once as full server paths and once relative to
            // ServerPath, because RenameCore receives both forms.
            string fileServerName = this.mSourceControl.ServerPath + fileServerPath;
            string newServerName = string.Empty;
            string newFileServerName = newName;
            string newFormattedName = "/" + newFileServerName;
            bool isfile = false;
            string fileExtension = string.Empty;

            // With isFolder set, the extension test is skipped, so a folder whose name contains a
            // dot is still renamed as a folder. Without it, a path with no extension is also
            // treated as a folder.
            if (!isFolder)
            {
                /* Getting Extension for the Versionede File name */
                fileExtension = Path.GetExtension(fileServerName);
                isfile = !string.IsNullOrEmpty(fileExtension);
            }

            // Folder branch: ReplaceRelServerPath swaps in "/" plus the new name, unchanged, in
            // both the full and the relative path. For example, newName "Reports" is passed as
            // "/Reports".
            if (!isfile)
            {
                newServerName = this.ReplaceRelServerPath(fileServerName, newFormattedName);
                newFileServerName = this.ReplaceRelServerPath(fileServerPath, newFormattedName);
            }
            else
            {
                /* This is used File.Rename() */
                newFileServerName = this.GetFileName(newName, fileExtension, "0", false);

                /* This is used in SourceControl.Get() */
                if (withWorkItemId)
                {
                    // The prefix handling below runs only when the relative path contains at least
                    // one underscore anywhere, because Split then yields more than one part.
                    // Otherwise newServerName keeps its empty start value, and newFileServerName
                    // keeps the GetFileName result when RenameCore is called.
                    if (fileServerPath.Split(new char[] { '_' }).Count() > 1)
                    {
                        int lastIndex = fileServerPath.LastIndexOf('/');
                        // Keeps the part of the last segment before its first underscore. Example:
                        // for "/Models/1234_Old.xml", lastIndex is at the final '/', Substring
                        // gives "/1234_Old.xml", and a split with count 2 yields "/1234".
                        // newFormattedName becomes "/1234_" plus the new file name, so the leading
                        // slash matches the form used in the other branches.
                        newFormattedName = fileServerPath.Substring(lastIndex).Split(new char[] { '_' }, 2)[0] + "_" + newFileServerName;
                        newServerName = this.ReplaceRelServerPath(fileServerName, newFormattedName);
                        newFileServerName = this.ReplaceRelServerPath(fileServerPath, newFormattedName);
                    }
                }
                else
                {
                    // Without the work-item prefix, the GetFileName result replaces the last path
                    // segment directly in both path forms.
                    newServerName = this.ReplaceRelServerPath(fileServerName, "/" + newFileServerName);
                    newFileServerName = this.ReplaceRelServerPath(fileServerPath, "/" + newFileServerName);
                }
            }

            // RenameCore gets the old and new full paths, the file flag, the new and old relative
            // paths and the work-item flag. It does the actual rename and returns the job result
            // in Tag.
            operationResult = this.RenameCore(fileServerName, newServerName, isfile, newFileServerName, fileServerPath, withWorkItemId);

            // On any non-success status, the RenameJobResult constructed at the top is returned,
            // without the success code set here.
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                // On success, RenameCore must place a RenameJobResult in Tag, because this direct
                // cast throws InvalidCastException for any other type.
                renameJobResult = (RenameJobResult)operationResult.Tag;
                // The persistence gives its own resource key (Mongo's RENAME_FILE); the callers read a WAStatusCode.
                renameJobResult.Result = (int)WAStatusCode.ResourceRenameSuccess;
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.RenameScItem::End");
            return renameJobResult;
        }

        /// <summary>
        /// Method to DeleteScItem
        /// </summary>
        /// <param name="deleteJobData">the delete JobData</param>
        /// <returns>Returns the delete Json</returns>
        public string DeleteScItem(DeleteJobData deleteJobData)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.DeleteScItem::Start");
            // The full path goes to DeleteCore as its first argument, and the relative path stays
            // available inside deleteJobData.
            string serverPath = this.mSourceControl.ServerPath + deleteJobData.RelServerPath;
            string jsonResult = string.Empty;
            bool isFile = false;

            // Same rule as in RenameScItem: IsFolder wins, and otherwise an extension marks a
            // file. For example, "/Models/a.xml" is a file and "/Models/Archive" is a folder.
            if (!deleteJobData.IsFolder)
            {
                isFile = !string.IsNullOrEmpty(Path.GetExtension(deleteJobData.RelServerPath));
            }

            // Both branches call DeleteCore and differ only in the file flag. Its JSON string is
            // returned unchanged.
            if (!isFile)
            {
                jsonResult = this.DeleteCore(serverPath, false, deleteJobData);
            }
            else
            {
                jsonResult = this.DeleteCore(serverPath, true, deleteJobData);
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.DeleteScItem::End");
            return jsonResult;
        }

        /// <summary>
        /// Method to DiscardCheckout
        /// </summary>
        /// <param name="itemServerPath">itemServerPath</param>
        /// <param name="type">type</param>
        /// <param name="withWorkItem">withWorkItem</param>
        /// <returns>Returns the DiscardCheckout</returns>
        public bool DiscardCheckout(string itemServerPath, string type, bool withWorkItem)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.DiscardCheckout::Start");
            bool result = false;
            // With no active source control, the method returns false after a warning and throws
            // nothing.
            if (!this.mSourceControl.IsSourceControl)
            {
                Utility.Log(LogLevel.Warn, "Persistance Server is Null.");
            }
            else
            {
                // A stored LastException from the source-control connection aborts with a
                // ServerError fault carrying its message, before any item is looked up.
                if (this.mSourceControl.LastException != null)
                {
                    Utility.Log(LogLevel.Warn, "sourceControl.LastException::" + this.mSourceControl.LastException.Message);
                    Utility.Log(LogLevel.Debug, "ResourceRepository.DiscardCheckout::End");
                    throw new CustomWebServiceException(WAStatusCode.ServerError, this.mSourceControl.LastException.Message);
                }

                // A missing root directory also yields false with only a warning.
                if (this.mSourceControl.ActiveRootDirectory == null)
                {
                    Utility.Log(LogLevel.Warn, "sourceControl.ActiveRootDirectory is null");
                }
                else
                {
                    string serverName;
                    ISourceControlFile versionedItem;
                    // With withWorkItem, itemServerPath arrives as a work-item identifier rather
                    // than a path. It is searched in the collection that GetScItemCollection(type,
                    // true, true) returns.
                    if (withWorkItem)
                    {
                        /* Getting SC item with TeamID, putting the relPath back into itemServerPath */
                        ScItemCollection scItemCollection = this.GetScItemCollection(type, true, true);
                        // The work item id is resolved to its relative path before the server name
                        // is built. An id with no match raises an ItemNotFound fault.
                        ScItem newScItem = this.FindScItemByWorkItemId(itemServerPath, scItemCollection);
                        if (newScItem == null)
                        {
                            Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", itemServerPath));
                            throw new CustomWebServiceException(WAStatusCode.ItemNotFound, string.Format("{0} not found.Either it is deleted or renamed", itemServerPath));
                        }

                        // Overwriting the parameter lets the single path-building step below serve
                        // both the work-item and the plain-path cases.
                        itemServerPath = newScItem.RelServerPath;
                    }

                    serverName = this.mSourceControl.ServerPath + itemServerPath;
                    // The as-cast makes folders and missing items null. In that case nothing is
                    // logged and false is returned.
                    versionedItem = this.mSourceControl.ActiveRootDirectory.GetByServerPath(serverName) as ISourceControlFile;

                    if (versionedItem != null)
                    {
                        // Status is refreshed before ItemStatus is read, so the check uses current
                        // state rather than whatever was cached when the item was loaded.
                        versionedItem.Status.Refresh();
                        if (versionedItem.Status.ItemStatus == ItemStatuses.CheckedOut)
                        {
                            // An empty option dictionary means DiscardCheckOut is called with no
                            // options.
                            var difoOption = new Dictionary<string, object>();
                            OperationResult operationResult = versionedItem.DiscardCheckOut(difoOption);

                            // A failed discard does not throw. The exception message is logged if
                            // present, otherwise Message, and false is returned.
                            if (operationResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                result = true;
                            }
                            else if (operationResult.ExceptionObject != null)
                            {
                                Utility.Log(LogLevel.Warn, operationResult.ExceptionObject.Message);
                            }
                            else
                            {
                                Utility.Log(LogLevel.Warn, operationResult.Message);
                            }
                        }
                        else
                        {
                            // Only None and CheckedIn produce a warning. Any other non-checked-out
                            // status falls through silently and also returns false.
                            if (versionedItem.Status.ItemStatus == ItemStatuses.None ||
                                versionedItem.Status.ItemStatus == ItemStatuses.CheckedIn)
                            {
                                Utility.Log(LogLevel.Warn, string.Format("{0} is not checked out.", versionedItem.Name));
                            }
                        }
                    }
                }
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.DiscardCheckout::End");
            return result;
        }
        
        /// <summary>
        /// Method to GetLatestChangeSetID
        /// </summary>
        /// <param name="itemServerPath">itemServerPath</param>
        /// <returns>Returns the Item</returns>
        public int GetLatestChangeSetID(string itemServerPath)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetChangeSetID::Start");
            ScFileItem item = new ScFileItem();
            // -1 is the result for every unsuccessful path except a missing item, which throws
            // instead.
            int changeSetID = -1;

            if (!this.mSourceControl.IsSourceControl)
            {
                Utility.Log(LogLevel.Warn, "Persistance Server is Null.");
            }
            else
            {
                // Unlike DiscardCheckout and GetFile, a stored LastException here returns -1
                // rather than throwing.
                if (this.mSourceControl.LastException != null)
                {
                    Utility.Log(LogLevel.Warn, "sourceControl.LastException::" + this.mSourceControl.LastException.Message);
                    Utility.Log(LogLevel.Debug, "ResourceRepository.GetChangeSetID::End");
                    return changeSetID;
                }

                if (this.mSourceControl.ActiveRootDirectory == null)
                {
                    Utility.Log(LogLevel.Warn, "sourceControl.ActiveRootDirectory is null");
                }
                else
                {
                    // An extension marks a file. The flag is passed to IsServerItem and is also
                    // required below before a changeset id is read, so a folder path such as
                    // "/Models" ends with -1.
                    bool isEver = !string.IsNullOrEmpty(Path.GetExtension(itemServerPath));
                    // A path unknown to the root directory is the one case that raises an
                    // ItemNotFound fault.
                    if (!this.mSourceControl.ActiveRootDirectory.IsServerItem(this.mSourceControl.ServerPath + itemServerPath, isEver))
                    {
                        Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", itemServerPath));
                        throw new CustomWebServiceException(WAStatusCode.ItemNotFound, string.Format("{0} not found.Either it is deleted or renamed", itemServerPath));
                    }

                    string serverName = this.mSourceControl.ServerPath + itemServerPath;
                    // GetByServerPath is tried first, and Get with the same full path is used only
                    // when it returns null.
                    ISourceControlItem version = this.mSourceControl.ActiveRootDirectory.GetByServerPath(serverName) ?? this.mSourceControl.ActiveRootDirectory.Get(serverName);
                    if (version == null)
                    {
                        version = this.mSourceControl.ActiveRootDirectory.Get(serverName) as ISourceControlFile;
                    }

                    // The id is read only when an item was found and the path looked like a file.
                    // Otherwise "not found" is logged and -1 is kept.
                    if (version != null && isEver)
                    {
                        changeSetID = ((ISourceControlFile)version).LatestChangeSetID;
                    }
                    else
                    {
                        Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", itemServerPath));
                    }
                }
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.GetChangeSetID::End");
            return changeSetID;
        }
        
        /// <summary>
        /// Method to GetLatestChangesetIdBySourceControl
        /// </summary>
        /// <param name="itemServerPath">itemServerPath</param>
        /// <returns>Returns the Item</returns>
        public string GetLatestChangesetIdBySourceControl(string itemServerPath)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetLatestChangesetIdBySourceControl::Start");
            // An empty string plays the role that -1 plays in GetLatestChangeSetID.
            string changeSet = string.Empty;

            if (!this.mSourceControl.IsSourceControl)
            {
                Utility.Log(LogLevel.Warn, "Persistance Server is Null.");
            }
            else
            {
                // As in GetLatestChangeSetID, a stored LastException returns the empty result
                // instead of throwing.
                if (this.mSourceControl.LastException != null)
                {
                    Utility.Log(LogLevel.Warn, "sourceControl.LastException::" + this.mSourceControl.LastException.Message);
                    Utility.Log(LogLevel.Debug, "ResourceRepository.GetChangeSetID::End");
                    return changeSet;
                }

                if (this.mSourceControl.ActiveRootDirectory == null)
                {
                    Utility.Log(LogLevel.Warn, "sourceControl.ActiveRootDirectory is null");
                }
                else
                {
                    // An extension marks a file. Folder paths pass the existence check with the
                    // folder flag but then return an empty string.
                    bool isEver = !string.IsNullOrEmpty(Path.GetExtension(itemServerPath));
                    if (!this.mSourceControl.ActiveRootDirectory.IsServerItem(this.mSourceControl.ServerPath + itemServerPath, isEver))
                    {
                        Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", itemServerPath));
                        throw new CustomWebServiceException(WAStatusCode.ItemNotFound, string.Format("{0} not found.Either it is deleted or renamed", itemServerPath));
                    }

                    string serverName = this.mSourceControl.ServerPath + itemServerPath;
                    ISourceControlItem version = this.mSourceControl.ActiveRootDirectory.GetByServerPath(serverName) ?? this.mSourceControl.ActiveRootDirectory.Get(serverName);
                    if (version == null)
                    {
                        version = this.mSourceControl.ActiveRootDirectory.Get(serverName) as ISourceControlFile;
                    }

                    if (version != null && isEver)
                    {
                        // The lookup matches GetLatestChangeSetID, but this reads
                        // LatestChangeSetGuid, a string, instead of the numeric LatestChangeSetID.
                        changeSet = ((ISourceControlFile)version).LatestChangeSetGuid;
                    }
                    else
                    {
                        Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", itemServerPath));
                    }
                }
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.GetLatestChangesetIdBySourceControl::End");
            return changeSet;
        }

        /// <summary>
        /// Method to GetFile
        /// </summary>
        /// <param name="item">item</param>
        /// <param name="type">type</param>
        /// <param name="withWorkItem">with work item</param>
        /// <returns>Returns the file</returns>
        public Stream GetFile(string item, string type, bool withWorkItem = false)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetFile::Start");
            Stream stream = null;

            string fileName = Path.GetFileName(item);
            string serverElementItem = string.Empty;

            if (!this.mSourceControl.IsSourceControl)
            {
                Utility.Log(LogLevel.Warn, "Persistance Server is Null.");
            }
            else
            {
                /* Getting SC item with TeamID, putting the relPath back into item */
                if (withWorkItem)
                {
                    // With withWorkItem, item is a key into mPersistenceServer.ServerElements.
                    // serverElementItem keeps that key, because item is overwritten with the
                    // resolved path further down.
                    serverElementItem = item;
                    // If the value found is not an IServerElement, null included, the method
                    // returns a null stream with only a debug log and raises no fault.
                    if (!(this.mPersistenceServer.ServerElements[serverElementItem] is IServerElement))
                    {
                        Utility.Log(LogLevel.Debug, string.Format("{0} not found.Either it is deleted or renamed", "Server Element(" + serverElementItem + ")"));
                        return stream;
                    }

                    // A null collection means nothing can be resolved, which is reported as
                    // ItemNotFound.
                    ScItemCollection scItemCollection = this.GetScItemCollection(type, true, true);
                    if (scItemCollection == null)
                    {
                        Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", item));
                        throw new CustomWebServiceException(WAStatusCode.ItemNotFound, string.Format("{0} not found.Either it is deleted or renamed", item));
                    }

                    ScItem newScItem = this.FindScItemByWorkItemId(serverElementItem, scItemCollection);
                    if (newScItem == null)
                    {
                        Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", item));
                        throw new CustomWebServiceException(WAStatusCode.ItemNotFound, string.Format("{0} not found.Either it is deleted or renamed", item));
                    }

                    // From here on, item is a relative server path, whichever way it arrived.
                    item = newScItem.RelServerPath;
                }
                
                // The LastException check comes after work-item resolution, so resolution faults
                // are raised first.
                if (this.mSourceControl.LastException != null)
                {
                    Utility.Log(LogLevel.Warn, "sourceControl.LastException::" + this.mSourceControl.LastException.Message);
                    Utility.Log(LogLevel.Debug, "ResourceRepository.GetFile::End");
                    throw new CustomWebServiceException(WAStatusCode.ServerError, this.mSourceControl.LastException.Message);
                }

                if (this.mSourceControl.ActiveRootDirectory == null)
                {
                    Utility.Log(LogLevel.Warn, "sourceControl.ActiveRootDirectory is null");
                }
                else
                {
                    // IsServerItem is always called with the file flag here, whatever the path's
                    // extension.
                    string serverName = this.mSourceControl.ServerPath + item;
                    if (!this.mSourceControl.ActiveRootDirectory.IsServerItem(serverName, true))
                    {
                        Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", serverName));
                        throw new CustomWebServiceException(WAStatusCode.ItemNotFound, string.Format("{0} not found.Either it is deleted or renamed", serverName));
                    }

                    // Only an item found by GetByServerPath can be refreshed with GetLatest. An
                    // item found through the Get fallback is streamed as is.
                    ISourceControlFile version = this.mSourceControl.ActiveRootDirectory.GetByServerPath(serverName) as ISourceControlFile;
                    if (version == null)
                    {
                        version = this.mSourceControl.ActiveRootDirectory.Get(serverName) as ISourceControlFile;
                    }
                    else
                    {
                        /* we will not GetLatest() if the checkout in TFS was done through sourcecontrol client 
                        * and to see that we will use the Status(ie) this.Status.ItemStatus == ItemStatuses.CheckedOut.
                        */
                        if (version.Status.ItemStatus != ItemStatuses.CheckedOut || !this.mPersistenceServer.ServerSettings.ServerCredential.Items.ContainsKey("CreoAuthAccessToken"))
                        {
                            // GetLatest is skipped only when both conditions hold: the item is
                            // checked out and the server credential items contain the access-token
                            // key. For example, a checked-out item without that key is still
                            // refreshed.
                            version.GetLatest();
                        }
                    }

                    // Reached only when neither lookup produced an ISourceControlFile.
                    if (version == null)
                    {
                        Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", item));
                        throw new CustomWebServiceException(WAStatusCode.ItemNotFound, string.Format("{0} not found.Either it is deleted or renamed", item));
                    }
                   
                    // On success the stream comes back in Tag. On failure the method logs and
                    // returns null rather than throwing.
                    OperationResult operationResult = version.GetFileStream();
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        stream = operationResult.Tag as Stream;
                    }
                    else
                    {
                        // Any exception message is appended directly to this fixed text before it
                        // is logged.
                        string message = "Failed to get diagram from server";
                        if (operationResult.ExceptionObject != null)
                        {
                            message += operationResult.ExceptionObject.Message;
                        }

                        Utility.Log(LogLevel.Warn, message);
                    }
                }
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.GetFile::End");
            return stream;
        }

        /// <summary>
        /// Method to GetPreviousVersionFile
        /// </summary>
        /// <param name="item">item</param>
        /// <param name="type">type</param>
        /// <param name="withWorkItem">with work item</param>
        /// <param name="version">version</param>
        /// <returns>Returns the file</returns>
        public Stream GetPreviousVersionFile(string item, string type, bool withWorkItem, string version)
        {
            // The log labels reuse the GetFile names, so these entries cannot be told apart from
            // GetFile's by label.
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetFile::Start");
            Stream stream = null;

            string serverElementItem = string.Empty;

            if (!this.mSourceControl.IsSourceControl)
            {
                Utility.Log(LogLevel.Warn, "Persistance Server is Null.");
            }
            else
            {
                /* Getting SC item with TeamID, putting the relPath back into item */
                if (withWorkItem)
                {
                    // Work-item resolution is the same as in GetFile: a non-IServerElement key
                    // returns null quietly, and a null collection or no match raises ItemNotFound.
                    serverElementItem = item;
                    if (!(this.mPersistenceServer.ServerElements[serverElementItem] is IServerElement))
                    {
                        Utility.Log(LogLevel.Debug, string.Format("{0} not found.Either it is deleted or renamed", "Server Element(" + serverElementItem + ")"));
                        return stream;
                    }

                    ScItemCollection scItemCollection = this.GetScItemCollection(type, true, true);
                    if (scItemCollection == null)
                    {
                        Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", item));
                        throw new CustomWebServiceException(WAStatusCode.ItemNotFound, string.Format("{0} not found.Either it is deleted or renamed", item));
                    }

                    ScItem newScItem = this.FindScItemByWorkItemId(serverElementItem, scItemCollection);
                    if (newScItem == null)
                    {
                        Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", item));
                        throw new CustomWebServiceException(WAStatusCode.ItemNotFound, string.Format("{0} not found.Either it is deleted or renamed", item));
                    }

                    item = newScItem.RelServerPath;
                }

                if (this.mSourceControl.LastException != null)
                {
                    Utility.Log(LogLevel.Warn, "sourceControl.LastException::" + this.mSourceControl.LastException.Message);
                    Utility.Log(LogLevel.Debug, "ResourceRepository.GetFile::End");
                    throw new CustomWebServiceException(WAStatusCode.ServerError, this.mSourceControl.LastException.Message);
                }

                if (this.mSourceControl.ActiveRootDirectory == null)
                {
                    Utility.Log(LogLevel.Warn, "sourceControl.ActiveRootDirectory is null");
                }
                else
                {
                    string serverName = this.mSourceControl.ServerPath + item;
                    if (!this.mSourceControl.ActiveRootDirectory.IsServerItem(serverName, true))
                    {
                        Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", serverName));
                        throw new CustomWebServiceException(WAStatusCode.ItemNotFound, string.Format("{0} not found.Either it is deleted or renamed", serverName));
                    }

                    // Unlike GetFile, no GetLatest is done here, because the content requested is
                    // a specific earlier version and not the working copy.
                    ISourceControlFile versionFile = this.mSourceControl.ActiveRootDirectory.GetByServerPath(serverName) as ISourceControlFile;
                    if (versionFile == null)
                    {
                        versionFile = this.mSourceControl.ActiveRootDirectory.Get(serverName) as ISourceControlFile;
                    }

                    if (versionFile == null)
                    {
                        Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", item));
                        throw new CustomWebServiceException(WAStatusCode.ItemNotFound, string.Format("{0} not found.Either it is deleted or renamed", item));
                    }

                    // The version string goes to GetSpecificVersion unchecked, and its stream is
                    // returned through Tag on success.
                    OperationResult operationResult = versionFile.GetSpecificVersion(version);
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        stream = operationResult.Tag as Stream;
                    }
                    else
                    {
                        string message = "Failed to get diagram from server";
                        if (operationResult.ExceptionObject != null)
                        {
                            message += operationResult.ExceptionObject.Message;
                        }

                        Utility.Log(LogLevel.Warn, message);
                    }
                }
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.GetFile::End");
            return stream;
        }


        /// <summary>
        /// Get the teamGuId of the given version
        /// </summary>
        /// <param name="fileType">the file type</param>
        /// <param name="versionId">the version id</param>
        /// <param name="collectionId">the collection id</param>
        /// <returns>Returns the team guid</returns>
        public string GetVersionFileTeamGuid( FileType fileType, string versionId, string collectionId)
        {
            // Any failure, thrown or returned, ends with an empty string.
            DebugLogger.LogStart("ResourceRepository", "GetVersionFileTeamGuid");
            string result = string.Empty;
            try
            {
                // The repository is chosen per fileType by the factory. A null repository skips
                // the search and leaves the empty result.
                IIndexableMongoMeta repo = Models.BalFactory.GetIndexableRepo(this.mPersistenceServer, fileType);
                

                if (repo != null)
                {
                    // The search matches on the version id, restricted to the given file type.
                    SearchClause searchClause = new SearchClause() { Criteria = SearchCriteria.VersionId, Data = versionId, FileType = fileType };
                    // new Guid throws FormatException for a malformed collectionId and
                    // ArgumentNullException for null. Both are caught below, so the method returns
                    // an empty string.
                    OperationResult operationResult = repo.SearchIndexableMongoMeta(searchClause, new Guid(collectionId));
                    if (operationResult != null)
                    {
                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            // A string Tag takes precedence. Otherwise a non-blank Message is
                            // used. For example, a null Tag with Message "abc" returns "abc", and
                            // a blank Message leaves the result empty.
                            if (operationResult.Tag is string)
                            {
                                result = operationResult.Tag as string;
                            }
                            else if (!string.IsNullOrWhiteSpace(operationResult.Message))
                            {
                                result = operationResult.Message;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception is logged and swallowed, so callers cannot tell a failed lookup
                // from a version with no team guid.
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd("ResourceRepository", "GetVersionFileTeamGuid");
            return result;
        }

        /// <summary>
        /// Method To GetFileWithoutId
        /// </summary>
        /// <param name="item">item</param>
        /// <returns>Returns the SourceControlFile</returns>
        public ISourceControlFile GetFileWithoutId(string item)
        {
            // The log labels say GetSourceControlFile and GetFile, not this method's name.
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetSourceControlFile::Start");
            ISourceControlFile versionFile = null;

            string fileName = Path.GetFileName(item);
            // With no active source control or no root directory, null is returned without a
            // fault.
            if (!this.mSourceControl.IsSourceControl)
            {
                Utility.Log(LogLevel.Warn, "Persistance Server is Null.");
            }
            else
            {
                if (this.mSourceControl.LastException != null)
                {
                    Utility.Log(LogLevel.Warn, "sourceControl.LastException::" + this.mSourceControl.LastException.Message);
                    Utility.Log(LogLevel.Debug, "ResourceRepository.GetFile::End");
                    throw new CustomWebServiceException(WAStatusCode.ServerError, this.mSourceControl.LastException.Message);
                }

                if (this.mSourceControl.ActiveRootDirectory == null)
                {
                    Utility.Log(LogLevel.Warn, "sourceControl.ActiveRootDirectory is null");
                }
                else
                {
                    string serverName = this.mSourceControl.ServerPath + item;
                    DebugLogger.LogDebug("BaselineRelInfoLogging:FileServerPath:" + serverName);
                    // The path is tried first exactly as built, and only on a miss is it rewritten
                    // and tried again.
                    if (!this.mSourceControl.ActiveRootDirectory.IsServerItem(serverName, true))
                    {
                        // Fallback for paths where ServerPath carries a guid segment. Example:
                        // ServerPath "$/Proj/<guid>/Branch" splits into "$", "Proj", "<guid>" and
                        // "Branch". Index 2 is checked, and the Length > 2 guard ensures it
                        // exists.
                        string[] serverPathParentBranches = this.mSourceControl.ServerPath.Split(new string[] { "/" }, StringSplitOptions.None);
                        if (serverPathParentBranches.Length > 2)
                        {
                            Guid parentRelGuid;

                            if (Guid.TryParse(serverPathParentBranches[2], out parentRelGuid))
                            {
                                // Replace removes every occurrence of the guid followed by "/".
                                // For example, "$/Proj/<guid>/Branch/a.xml" becomes
                                // "$/Proj/Branch/a.xml". If index 2 is not a guid, the path is
                                // retried unchanged.
                                serverName = serverName.Replace(serverPathParentBranches[2] + "/", string.Empty);
                            }
                            DebugLogger.LogDebug("BaselineRelInfoLogging:Updated File Server Path:" + serverName);
                        }
                        // A second miss, with or without the rewrite, raises ItemNotFound naming
                        // the rewritten path.
                        if (!this.mSourceControl.ActiveRootDirectory.IsServerItem(serverName, true))
                        {
                            Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", serverName));
                            DebugLogger.LogDebug("BaselineRelInfoLogging:serverpath:" + serverName + ":is not server item");
                            throw new CustomWebServiceException(WAStatusCode.ItemNotFound, string.Format("{0} not found.Either it is deleted or renamed", serverName));
                        }

                    }

                    // The lookup and refresh follow the same rule as GetFile. GetLatest runs only
                    // for an item found by GetByServerPath, unless it is checked out and the
                    // access-token key is present.
                    versionFile = this.mSourceControl.ActiveRootDirectory.GetByServerPath(serverName) as ISourceControlFile;
                    if (versionFile == null)
                    {
                        versionFile = this.mSourceControl.ActiveRootDirectory.Get(serverName) as ISourceControlFile;
                        DebugLogger.LogDebug("BaselineRelInfoLogging:ISourceControlFile is null");
                    }
                    else
                    {
                        /* we will not GetLatest() if the checkout in TFS was done through sourcecontrol client 
                        * and to see that we will use the Status(ie) this.Status.ItemStatus == ItemStatuses.CheckedOut.
                        */
                        if (versionFile.Status.ItemStatus != ItemStatuses.CheckedOut || !this.mPersistenceServer.ServerSettings.ServerCredential.Items.ContainsKey("CreoAuthAccessToken"))
                        {
                            versionFile.GetLatest();
                        }
                    }

                    // Reached only when both lookups fail, and reported with the caller's original
                    // relative path.
                    if (versionFile == null)
                    {
                        Utility.Log(LogLevel.Warn, string.Format("{0} not found.Either it is deleted or renamed", item));
                        throw new CustomWebServiceException(WAStatusCode.ItemNotFound, string.Format("{0} not found.Either it is deleted or renamed", item));
                    }
                }
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.GetSourceControlFile::End");
            return versionFile;
        }

        /// <summary>
        /// Method To EditFile
        /// </summary>
        /// <param name="item">item</param>
        /// <param name="type">type</param>
        /// <param name="withWorkItem">withWorkItem</param>
        /// <returns>Returns the stream</returns>
        public Stream EditFile(string item, string type, bool withWorkItem)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.EditFile::Start");
            Stream stream = null;
            // GetSourceControlFile resolves the item. On success its Tag is expected to be the
            // ISourceControlFile. On failure its Tag may carry ExceptionDetails.
            OperationResult operationResult = this.GetSourceControlFile(item, type, withWorkItem);

            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                ISourceControlFile versionFile = operationResult.Tag as ISourceControlFile;
                if (versionFile != null)
                {
                    // Unlike GetFile, GetLatest runs unconditionally here, so even an item already
                    // checked out is refreshed before it is streamed.
                    versionFile.GetLatest();
                    // The stream is read before the checkout. If the checkout then fails, the
                    // fault is thrown and this stream is never returned.
                    operationResult = versionFile.GetFileStream();

                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        stream = operationResult.Tag as Stream;

                        /* to Checkout the file */
                        var difoOption = new Dictionary<string, object>();
                        // The checkout is requested with an empty option dictionary. A failure
                        // becomes an HTTP 500 fault with ServerError status, with details taken
                        // from the exception if present, otherwise from Message.
                        operationResult = versionFile.CheckOut(difoOption);
                        if (operationResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            ExceptionDetails exceptionDetails = new ExceptionDetails();
                            exceptionDetails.Status = (int)WAStatusCode.ServerError;
                            if (operationResult.ExceptionObject == null)
                            {
                                exceptionDetails.Details = operationResult.Message;
                                Utility.Log(LogLevel.Warn, operationResult.Message);
                            }
                            else
                            {
                                exceptionDetails.Details = operationResult.ExceptionObject.Message;
                                Utility.Log(LogLevel.Warn, operationResult.ExceptionObject);
                            }

                            throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                        }
                    }
                    else
                    {
                        // If the stream cannot be read, no checkout is attempted and null is
                        // returned after a warning.
                        string message = "Failed to get diagram from server";
                        if (operationResult.ExceptionObject != null)
                        {
                            message += operationResult.ExceptionObject.Message;
                        }

                        Utility.Log(LogLevel.Warn, message);
                    }
                }
                else
                {
                    // A success result without a file in Tag is reported as HTTP 404 with
                    // ItemNotFound status.
                    ExceptionDetails exceptionDetails = new ExceptionDetails();
                    exceptionDetails.Status = (int)WAStatusCode.ItemNotFound;
                    if (operationResult.ExceptionObject == null)
                    {
                        exceptionDetails.Details = operationResult.Message;
                        Utility.Log(LogLevel.Warn, operationResult.Message);
                    }
                    else
                    {
                        exceptionDetails.Details = operationResult.ExceptionObject.Message;
                        Utility.Log(LogLevel.Warn, operationResult.ExceptionObject);
                    }

                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.NotFound);
                }
            }
            else
            {
                // A failed lookup is thrown as a 404 only when it carries ExceptionDetails. Any
                // other failure falls through and returns a null stream.
                if (operationResult.Tag is ExceptionDetails)
                {
                    throw new WebFaultException<ExceptionDetails>(operationResult.Tag as ExceptionDetails, HttpStatusCode.NotFound);
                }
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.EditFile::End");
            return stream;
        }

        /// <summary>
        /// Method To CheckOutFile
        /// </summary>
        /// <param name="item">item</param>
        /// <param name="type">type</param>
        /// <param name="withWorkItem">withWorkItem</param>
        /// <returns>Returns the boolean</returns>
        public bool CheckOutFile(string item, string type, bool withWorkItem = true)
        {
            // withWorkItem defaults to true here, unlike GetFile, where it defaults to false.
            Utility.Log(LogLevel.Debug, "ResourceRepository.CheckOutFile::Start");
            bool result = false;

            // Item resolution goes through the same GetSourceControlFile call as EditFile.
            OperationResult operationResult = this.GetSourceControlFile(item, type, withWorkItem);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                ISourceControlFile versionFile = operationResult.Tag as ISourceControlFile;
                if (versionFile != null)
                {
                    var difoOption = new Dictionary<string, object>();
                    // This only checks the file out: no GetLatest or stream read happens first.
                    operationResult = versionFile.CheckOut(difoOption);
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        result = true;
                    }
                    else
                    {
                        // A failed checkout is thrown as HTTP 500 with ServerError status, and
                        // true is never returned in that case.
                        ExceptionDetails exceptionDetails = new ExceptionDetails();
                        exceptionDetails.Status = (int)WAStatusCode.ServerError;
                        if (operationResult.ExceptionObject == null)
                        {
                            exceptionDetails.Details = operationResult.Message;
                            Utility.Log(LogLevel.Warn, operationResult.Message);
                        }
                        else
                        {
                            exceptionDetails.Details = operationResult.ExceptionObject.Message;
                            Utility.Log(LogLevel.Warn, operationResult.ExceptionObject);
                        }

                        throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                    }
                }
                else
                {
                    // A success result without a file in Tag becomes a 404 fault with ItemNotFound
                    // status.
                    ExceptionDetails exceptionDetails = new ExceptionDetails();
                    exceptionDetails.Status = (int)WAStatusCode.ItemNotFound;
                    if (operationResult.ExceptionObject == null)
                    {
                        exceptionDetails.Details = operationResult.Message;
                        Utility.Log(LogLevel.Warn, operationResult.Message);
                    }
                    else
                    {
                        exceptionDetails.Details = operationResult.ExceptionObject.Message;
                        Utility.Log(LogLevel.Warn, operationResult.ExceptionObject);
                    }

                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.NotFound);
                }
            }
            else
            {
                // A failed lookup carrying ExceptionDetails becomes a 404. Any other failed lookup
                // returns false without a fault.
                if (operationResult.Tag is ExceptionDetails)
                {
                    throw new WebFaultException<ExceptionDetails>(operationResult.Tag as ExceptionDetails, HttpStatusCode.NotFound);
                }
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.CheckOutFile::End");
            return result;
        }
    }
}
