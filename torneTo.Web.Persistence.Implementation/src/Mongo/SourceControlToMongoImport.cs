using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    /// <summary>
    /// Class use to import files from source controls
    /// </summary>
    internal class SourceControlToMongoImport
    {
        #region Private Fields

        /// <summary>
        /// Source Control from where the items has to be imported
        /// </summary>
        private ISourceControl mFromSourceControl;

        /// <summary>
        /// Source Control TO where the items has to be imported
        /// </summary>
        private ISourceControl mToSourceControl;

        /// <summary>
        /// Abort the operation on case of any errors
        /// </summary>
        private bool mAbortOnError;
        #endregion Private Fields - End

        #region Constructor - Start

        /// <summary>
        /// Constructor of the class SourceControlToMongoImport
        /// </summary>
        /// <param name="fromSourceControl">Source from where item has to be imported</param>
        /// <param name="toSourceControl">Destination to where item has to be imported</param>
        /// <param name="abortOnError">Oprtion to determine, if operation has to be stoppped on any error</param>
        public SourceControlToMongoImport(ISourceControl fromSourceControl,
                                            ISourceControl toSourceControl,
                                            bool abortOnError = false)
        {
            mFromSourceControl = fromSourceControl;
            mToSourceControl = toSourceControl;
            mAbortOnError = abortOnError;
        }

        #endregion Constructor - Start

        #region Private Methods - Start

        /// <summary>
        /// Private method to perform the core operations for TFSItem
        /// from one source control to other
        /// </summary>
        /// <returns></returns>
        private OperationResult ImportCore(ImportItemInfoCollection importItemInfos = null)
        {
            DebugLogger.LogDebug("SourceControlToMongoImport - ImportCore() : Start");

            OperationResult result = null;

            try
            {
                // The flag is cleared before any copying and restored in the finally block, so an
                // exception while importing never leaves the destination with sync switched off.
                if (mToSourceControl is MongoSourceControl)
                {
                    (mToSourceControl as MongoSourceControl).IsSyncAllowed = false;
                }

                // Get the latest info from both the source controls
                mFromSourceControl.GetSourceControlItems(null);
                // Both sides are refreshed to their latest state before copying, so the existence
                // checks in Copy see the current contents of the destination rather than a stale
                // listing.
                mFromSourceControl.ActiveRootDirectory.GetLatest(true);
                mToSourceControl.GetSourceControlItems(null);
                mToSourceControl.ActiveRootDirectory.GetLatest(true);

                // Get the items to be copied
                ISourceControlItemCollection itemsToBeCopied = mFromSourceControl.ActiveRootDirectory.Items;
                // Top-level items from the source root are copied directly under the destination
                // root, keeping the same relative layout.
                ISourceControlFolder destNamespace = mToSourceControl.ActiveRootDirectory;

                ISourceControlItem spItem = null;
                OperationResult failedResult = null;
                //directory from where object will be fetched
                for (int i = 0; i < itemsToBeCopied.Count; i++)
                {
                    spItem = itemsToBeCopied[i];
                    // The collection is passed by ref so every recursive call appends to the same
                    // list of import records.
                    result = Copy(spItem, destNamespace, ref importItemInfos);

                    // Without abort-on-error, a failed item is skipped and the loop carries on;
                    // the first failure is then returned in place of the last item's result.
                    if (result.OperationStatus != OperationStatusTypes.Success)
                    {
                        if (failedResult == null)
                        {
                            failedResult = result;
                        }

                        if (mAbortOnError)
                        {
                            break;
                        }
                    }
                }

                if (failedResult != null)
                {
                    result = failedResult;
                }
            }
            catch (Exception e)
            {
                // Any exception thrown while refreshing or copying ends the whole import and is
                // returned as a Fail result instead of being thrown to the caller.
                result = new OperationResult(OperationStatusTypes.Failed, null, e);
            }
            finally
            {
                if (mToSourceControl is MongoSourceControl)
                {
                    (mToSourceControl as MongoSourceControl).IsSyncAllowed = true;
                }
            }

            DebugLogger.LogDebug("SourceControlToMongoImport - ImportCore() : End");

            // This is null when the source root has no items, because the loop never assigns it.
            return result;
        }

        /// <summary>
        /// Recursively copies a file or a folder tree into parentFolder. Existing files are
        /// overwritten and existing folders are reused. The first failure under a folder is
        /// returned, otherwise the result of the last operation.
        /// </summary>
        private OperationResult Copy(ISourceControlItem sourceControlItem
                                        , ISourceControlFolder parentFolder
                                        , ref ImportItemInfoCollection importItemInfos)
        {
            DebugLogger.LogDebug("SourceControlToMongoImport - Copy() : Start");

            OperationResult result = null;

            if (sourceControlItem.IsFile)//checking whether tfs item is file or folder              
            {
                //casting tfs item into TfsFile
                ISourceControlFile sourceControlFile = (ISourceControlFile)sourceControlItem;

                // On success the stream is carried in result.Tag; a failed read leaves the file
                // uncopied and returns that failure.
                result = sourceControlFile.GetFileStream();

                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    Stream fileStream = (Stream)result.Tag;

                    //Find for exisiting file
                    ISourceControlItem[] existingItems = parentFolder.Find(sourceControlItem.Name);

                    bool fileAlreadyPresent = false;

                    //Checking if file already exists or not
                    if (existingItems != null && existingItems.Length != 0)
                    {
                        // Only the first match is used, and it is cast to a file; a folder with
                        // the same name in that place would make this cast throw.
                        ISourceControlFile destTfsFile = (ISourceControlFile)existingItems[0];

                        //Updating the existing file
                        result = UpdateExistingFile(sourceControlFile, destTfsFile, fileStream);

                        fileAlreadyPresent = true;

                    }
                    else//if file does not exists, then adding file in the destination project
                    {
                        // adding the file at the parent folder
                        result = parentFolder.AddFile(fileStream, sourceControlFile.Name, "", "", "", null);

                    }

                    if (importItemInfos != null)
                    {
                        ImportItemInfo importItemInfo = new ImportItemInfo();
                        importItemInfo.FileId = sourceControlFile.FileGuid;
                        // The same stream object that was written to the destination is recorded,
                        // so later readers may find it at whatever position the write left it.
                        importItemInfo.fileContent = fileStream;

                        if (fileAlreadyPresent)
                        {
                            // The record says whether the item overwrote an existing file or was
                            // newly added. It is written even when the update or add failed.
                            importItemInfo.ImportType = ImportType.ModifyCopyOverwrite;
                        }
                        else
                        {
                            importItemInfo.ImportType = ImportType.Copy;
                        }

                        importItemInfos.Add(importItemInfo);
                    }
                }
            }
            else//Tfs item is a folder
            {
                //casting source control item into folder
                var sourceSourceControlFolder = (ISourceControlFolder)sourceControlItem;

                //Find for exisiting folder
                ISourceControlItem[] existingItems = parentFolder.Find(sourceSourceControlFolder.Name);

                ISourceControlFolder destSourceControlFolder = null;

                //Checking if folder exists or not
                if (existingItems == null || existingItems.Length == 0)
                {
                    // folder does not exist
                    // create folder
                    result = parentFolder.CreateFolder(sourceSourceControlFolder.Name);

                    //Checking if folder is created successfully
                    if (result.OperationStatus == OperationStatusTypes.Success)
                    {
                        destSourceControlFolder = (ISourceControlFolder)result.Tag;
                    }
                }
                else // folder exists
                {
                    // Of the matches, only a folder is taken; if every item with that name is a
                    // file, this is null and the copy fails below.
                    destSourceControlFolder = (ISourceControlFolder)(existingItems.Where(item => !item.IsFile)).FirstOrDefault();
                    // A folder found is as good as one created, so one without children is copied.
                    result = new OperationResult(OperationStatusTypes.Success);
                }
                if (destSourceControlFolder == null)
                {
                    // Children are never copied when the destination folder could not be made or
                    // found.
                    result = new OperationResult(OperationStatusTypes.Failed, "Failed to create or find folder: " + sourceSourceControlFolder.Name);
                    return result;
                }

                ISourceControlItemCollection itemsToBeCopied = sourceSourceControlFolder.Items;

                OperationResult failedResult = null;
                //Calling copy recursively for all the items under this folder
                for (int i = 0; i < itemsToBeCopied.Count; i++)
                {
                    result = Copy(itemsToBeCopied[i], destSourceControlFolder, ref importItemInfos);

                    // As in the top-level loop, any non-Success status is a failure. The first
                    // failure is returned for the folder.
                    if (result.OperationStatus != OperationStatusTypes.Success)
                    {
                        if (failedResult == null)
                        {
                            failedResult = result;
                        }

                        if (mAbortOnError)
                        {
                            break;
                        }
                    }
                }

                if (failedResult != null)
                {
                    result = failedResult;
                }
            }

            DebugLogger.LogDebug("SourceControlToMongoImport - Copy() : End");

            return result;
        }

        /// <summary>
        /// Private mehtod to update the destination file
        /// </summary>
        /// <param name="sourceControlFile">Source file</param>
        /// <param name="destSourceControlFile">Destination file</param>
        /// <param name="stream">stream</param>
        private OperationResult UpdateExistingFile(ISourceControlFile sourceControlFile, ISourceControlFile destSourceControlFile, Stream stream)
        {
            OperationResult result = null;

            // The update follows a check-out, write, check-in sequence. A failed write discards
            // the check-out so the file is not left checked out.
            result = destSourceControlFile.CheckOut(new Dictionary<string, object>());

            if (result.OperationStatus == OperationStatusTypes.Success)
            {
                result = destSourceControlFile.UpdateFile(stream, false);

                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    result = destSourceControlFile.CheckIn(new Dictionary<string, object>());

                    if (result.OperationStatus != OperationStatusTypes.Success)
                    {
                        DebugLogger.LogError("Failed to checkin file: " + destSourceControlFile.Path);
                        DebugLogger.LogError(result.Message);
                    }
                }
                else
                {
                    DebugLogger.LogError("Failed to update file: " + destSourceControlFile.Path);
                    DebugLogger.LogError(result.Message);

                    // The update failure is returned whatever the outcome of the discard.
                    OperationResult discardResult = destSourceControlFile.DiscardCheckOut(new Dictionary<string, object>());

                    if (discardResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        DebugLogger.LogError("Failed to discard checkout file: " + destSourceControlFile.Path);
                        DebugLogger.LogError(discardResult.Message);
                    }
                }
            }
            else
            {
                DebugLogger.LogError("Failed to checkout file: " + destSourceControlFile.Path);
                DebugLogger.LogError(result.Message);
            }

            return result;
        }

        #endregion Private Methods - End

        #region Public Methods - Start

        /// <summary>
        /// Method to peform the import operation
        /// </summary>
        /// <returns></returns>
        public OperationResult Import(ImportItemInfoCollection importItemInfos = null)
        {
            DebugLogger.LogDebug("SourceControlToMongoImport - Import() : Start");

            OperationResult result = ImportCore(importItemInfos);

            DebugLogger.LogDebug("SourceControlToMongoImport - Import() : End");
            return result;
        }

        #endregion Public Methods - End
    }
}
