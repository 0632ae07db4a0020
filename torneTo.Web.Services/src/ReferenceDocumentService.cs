/*
 * Serves SharePoint document-library operations over WCF: listing files and folders, creating
 * folders, uploading, checking in and out, deleting, refreshing and downloading files. Each
 * operation first calls ValidateRequest, which checks the token session and the persistence server
 * and stores the portal URI in SharepointManager.PortalUri, the value GetAbsoluteUri later uses to
 * build absolute links. The work itself is delegated to SharepointManager, whose OperationResult
 * status picks the path and whose Tag carries the payload or ExceptionDetails. Loaded File and
 * Folder objects are mapped into ReferenceDocument info objects, recursing through loaded
 * children, and failures mostly leave as WebFaultException through ThrowExceptionDetails.
 */
using System;
using System.Linq;
using System.Web;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.SharePoint.Client;
using System.IO;
using System.Net;
using System.ServiceModel.Web;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Activation;
using torneTo.Web.Persistence;
using torneTo.Web.Services.Common;
using torneTo.Web.Common;
using System.Globalization;
using File = Microsoft.SharePoint.Client.File;


namespace torneTo.Web.Services
{
    /// <summary>
    /// Service to handle reference document's requests
    /// </summary>
    [ErrorBehavior(ErrorHandlerType = typeof(ErrorHandler), EnforceFaultContract = false)]
    public class ReferenceDocumentService : IReferenceDocumentService
    {
        /// <summary>
        /// Gets files of the library
        /// </summary>
        public ReferenceDocumentFileInfoCollection GetFiles(ModernLibraries library)
        {
            // Lists a library's files as converted info objects whose parent ID is the library
            // URL. Only the SharePoint calls sit inside the try, so a failed fetch, a non-success
            // result or an exception there all end in a null return rather than a fault.
            // Exceptions thrown by ValidateRequest itself are outside the try and reach the
            // caller.
            DebugLogger.LogStart("ReferenceDocumentService", "GetFiles");
            ReferenceDocumentFileInfoCollection output = null;
            BALCommon.LogRequestInfo();
            CustomWebServiceException webExcep = null;

            // ValidateRequest returns false with webExcep still null when the persistence server
            // is missing; then neither branch throws and the method returns null.
            if (ValidateRequest(ref webExcep))
            {
                try
                {
                    OperationResult opResult = SharepointManager.GetFileCollection(library);
                    if (opResult != null && opResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // The `as` cast yields null when Tag is not a FileCollection, and the
                        // converter then returns null, so such a success result also ends as a
                        // null response.
                        FileCollection filesColl = opResult.Tag as FileCollection;
                        // The library URL becomes the ParentID of every returned file.
                        string parentUri = SharepointManager.GetLibraryUrl(library);
                        output = ConvertToReferenceDocumentFileInfoCollection(filesColl,
                            parentUri);
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            }
            else if (webExcep != null)
            {
                // Only the unknown-token-session case in ValidateRequest produces an exception
                // object, so this throw always carries AccessDenied.
                throw webExcep;
            }
            DebugLogger.LogEnd("ReferenceDocumentService", "GetFiles");
            return output;
        }        

        /// <summary>
        /// Gets Library details
        /// </summary>
        /// <returns></returns>
        public ReferenceDocumentFolderInfo GetLibrary(ModernLibraries library)
        {
            // Loads a library's root folder. Unlike GetFiles there is no try/catch here, so a
            // non-success result always becomes a fault instead of a null return.
            DebugLogger.LogStart("ReferenceDocumentService", "GetLibrary");
            ReferenceDocumentFolderInfo output = null;
            CustomWebServiceException webExcep = null;
            if (ValidateRequest(ref webExcep))
            {
                OperationResult opResult = SharepointManager.GetLibrary(library);
                if (opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    Folder spFolder = opResult.Tag as Folder;
                    // Passing null as the parent makes the converter fall back to the folder's own
                    // name for parentID, so the root of a library is its own parent.
                    output = convertToReferenceDocumentFolderInfo(spFolder,null);
                }
                else
                {
                    // When the manager supplied structured ExceptionDetails, ThrowExceptionDetails
                    // forwards them with 417 Expectation Failed; any other failure ends in the
                    // generic fault thrown below.
                    if (opResult.Tag is ExceptionDetails)
                    {
                        ThrowExceptionDetails(opResult, HttpStatusCode.ExpectationFailed);
                    }
                    else
                    {
                        ServerException exceptionObj = opResult.ExceptionObject as ServerException;

                        if (exceptionObj != null)
                        {
                            int errorCode = exceptionObj.ServerErrorCode;
                        }
                        string msg = string.Format("Failed to refresh folder from server", opResult.Message);
                        DebugLogger.LogDebug(msg);
                        // The generic fault carries UnknownError and HTTP 500 with the fixed
                        // message that was logged just above.
                        throw new CustomWebServiceException(
                            HttpStatusCode.InternalServerError,
                            msg,
                            WAStatusCode.UnknownError,
                            "",
                            new object());
                    }
                }
            }
            else if (webExcep != null)
            {
                throw webExcep;
            }
            DebugLogger.LogEnd("ReferenceDocumentService", "GetLibrary");
            return output;
        }        

        /// <summary>
        /// Gets folder with all files/folders
        /// </summary>
        public ReferenceDocumentFolderInfoCollection GetFolderCollection(string folderUri)
        {
            // Returns the subfolders at folderUri, each with folderUri as its parentID. Failures
            // are not reported: a null or non-success result yields null, and so does a folder
            // with no subfolders, because the folder-collection converter returns null when it has
            // no items.
            DebugLogger.LogStart("ReferenceDocumentService", "GetFolderCollection");
            ReferenceDocumentFolderInfoCollection output = null;
            CustomWebServiceException webExcep = null;
            if (ValidateRequest(ref webExcep))
            {
                OperationResult opResult = SharepointManager.GetFolderCollection(folderUri);
                if (opResult != null && opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    FolderCollection spFolder = opResult.Tag as FolderCollection;
                    output = convertToReferenceDocumentFolderInfoCollection(spFolder, folderUri);
                }
            }
            else if (webExcep != null)
            {
                throw webExcep;
            }
            DebugLogger.LogEnd("ReferenceDocumentService", "GetFolderCollection");
            return output;
        }

        /// <summary>
        /// Gets folder with all files/folders
        /// </summary>
        public ReferenceDocumentFolderInfo GetFolderWithItem(string folderUri, string parentFolderUri)
        {
            // Loads one folder with whatever files and subfolders the manager fetched and converts
            // the whole tree. The caller's parentFolderUri becomes the parentID of the top folder
            // only; nested items take their own folder's server-relative URL as parent. Any
            // non-success result throws: 417 when ExceptionDetails came back, otherwise 500.
            DebugLogger.LogStart("ReferenceDocumentService", "GetFolderWithItem");
            ReferenceDocumentFolderInfo output = null;
            CustomWebServiceException webExcep = null;
            if (ValidateRequest(ref webExcep))
            {
                OperationResult opResult = SharepointManager.GetFolderWithItems(folderUri);
                if (opResult.OperationStatus == OperationStatusTypes.Success )
                {
                    Folder spFolder = opResult.Tag as Folder;
                    output = convertToReferenceDocumentFolderInfo(spFolder, parentFolderUri);
                }
                else
                {
                    ThrowExceptionDetails(opResult, HttpStatusCode.ExpectationFailed);
                }
            }
            else if (webExcep != null)
            {
                throw webExcep;
            }
            DebugLogger.LogEnd("ReferenceDocumentService", "GetFolderWithItem");
            return output;
        }

        /// <summary>
        /// Refreshs folder and item
        /// </summary>
        public ReferenceDocumentFolderInfo RefreshFolderItems(string folderUri, string parentFolderUri)
        {
            // Maps and reports errors exactly like GetFolderWithItem; only the manager call
            // differs, so any difference in freshness lies in how SharepointManager obtains the
            // folder.
            DebugLogger.LogStart("ReferenceDocumentService", "RefreshFolderItems");
            ReferenceDocumentFolderInfo output = null;
            CustomWebServiceException webExcep = null;
            if (ValidateRequest(ref webExcep))
            {
                OperationResult opResult = SharepointManager.RefreshFolderWithItemsFromServer(folderUri);
                if (opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    Folder spFolder = opResult.Tag as Folder;
                    output = convertToReferenceDocumentFolderInfo(spFolder, parentFolderUri);
                }
                else
                {
                    ThrowExceptionDetails(opResult, HttpStatusCode.ExpectationFailed);
                }
            }
            else if (webExcep != null)
            {
                throw webExcep;
            }
            DebugLogger.LogEnd("ReferenceDocumentService", "RefreshFolderItems");
            return output;
        }

        /// <summary>
        /// Create folder
        /// </summary>
        public ReferenceDocumentFolderInfo CreateFolder(string folderName, string parentFolderUri)
        {
            // Creates folderName under parentFolderUri and returns the new folder converted with
            // parentFolderUri as its parent. The time between the tick reading taken here and the
            // one at the end is logged; when validation throws, that log line is never reached.
            DebugLogger.LogStart("ReferenceDocumentService", "CreateFolder");
            ReferenceDocumentFolderInfo output = null;
            string msg = string.Empty;
            long ticks = DateTime.Now.Ticks;
            CustomWebServiceException webExcep = null;
            if (ValidateRequest(ref webExcep))
            {
                OperationResult opResult = SharepointManager.CreateFolder(folderName, parentFolderUri);
                if (opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    Folder spFolder = opResult.Tag as Folder;
                    output = convertToReferenceDocumentFolderInfo(spFolder, parentFolderUri);
                }
                else
                {
                    ThrowExceptionDetails(opResult, HttpStatusCode.ExpectationFailed);
                }
            }
            else if (webExcep != null)
            {
                throw webExcep;
            }

            ticks = DateTime.Now.Ticks - ticks;
            DebugLogger.LogInfo("Time taken to create folder is: " + (new DateTime(ticks).Second).ToString() + "secs.");
            DebugLogger.LogEnd("ReferenceDocumentService", "CreateFolder");
            return output;
        }

        /// <summary>
        ///  Downloads file from the file uri
        /// </summary>
        public Stream DownloadFileStream(string fileUri, string parentFolderUri)
        {
            // Streams a file's content back to the caller. Validation only throws when it produced
            // an exception object; a false result without one falls through to the persistence
            // check below. All later failures are logged and null is returned, so a failed
            // download gives an empty response rather than a fault.
            DebugLogger.LogDebug("ReferenceDocumentService.DownloadFile: Start");
            long ticks = DateTime.Now.Ticks;
            Stream output = null;
            CustomWebServiceException webExcep = null;
            if (!ValidateRequest(ref webExcep) && webExcep != null)
            {
                throw webExcep;
            }
            try
            {
                BALCommon.LogRequestInfo();
                // When the persistence server is null the download is skipped and the method
                // returns null.
                IPersistenceServer persistServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    OperationResult opResult = SharepointManager.DownloadFile(fileUri, parentFolderUri);
                    if (opResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // Tag is handed out as the response stream; if it is not a Stream, the
                        // `as` cast yields null.
                        output = opResult.Tag as Stream;
                    }
                    else
                    {
                        DebugLogger.LogDebug(opResult.Message);
                        DebugLogger.LogError(opResult.ExceptionObject);

                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            ticks = DateTime.Now.Ticks - ticks;
            DebugLogger.LogInfo("Time taken to get file is: " + (new DateTime(ticks).Second).ToString() + "secs.");
            DebugLogger.LogDebug("ReferenceDocumentService.DownloadFile: End");
            return output;
        }

        /// <summary>
        /// Uploads single file to sharepoint
        /// </summary>
        public ReferenceDocumentFileInfo UploadFile(Stream fileStream)
        {
            // Uploads the request body as a file. The target name, folder and overwrite flag come
            // from HTTP headers, since the body is the raw file stream. After a successful upload
            // the file is read back so the response carries full metadata instead of just the URI.
            DebugLogger.LogStart("ReferenceDocumentService", "UploadFile");
            long ticks = DateTime.Now.Ticks;
            CustomWebServiceException webExcep = null;
            ReferenceDocumentFileInfo output = null;
            if (ValidateRequest(ref webExcep))
            {
                HttpRequestMessageProperty httpRequest = OperationContext.Current.IncomingMessageProperties["httpRequest"] as HttpRequestMessageProperty;
                // Header values are URL-decoded, so clients send names with spaces or other
                // special characters percent-encoded; for example "My%20Doc.docx" becomes "My
                // Doc.docx".
                string fileName = HttpUtility.UrlDecode(httpRequest.Headers.Get("fileName"));
                string folderUri = HttpUtility.UrlDecode(httpRequest.Headers.Get("folderUri"));
                // Convert.ToBoolean turns a missing header (null) into false and accepts "true" or
                // "false" in any letter case; any other text throws FormatException.
                bool overwriteIfExist = Convert.ToBoolean(httpRequest.Headers.Get("overwriteIfExist"));

                OperationResult opResult = SharepointManager.UploadFile(fileName, folderUri, fileStream, overwriteIfExist);
                if (opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // On success Tag holds the new file's URI as a string; an empty or missing one
                    // is turned into a 500 fault even though the upload itself reported success.
                    string fileUri = opResult.Tag as string;
                    output = new ReferenceDocumentFileInfo();
                    output.Uri = fileUri;
                    if (String.IsNullOrEmpty(fileUri))
                    {
                        string errorMsg = "failed to get the uploaded file uri";
                        DebugLogger.LogDebug(errorMsg);
                        throw new CustomWebServiceException(
                           HttpStatusCode.InternalServerError,
                           errorMsg,
                           WAStatusCode.UnknownError,
                           "",
                           new object());
                    }
                    //- get the uploaded file
                    opResult = SharepointManager.GetFileFromServer(fileUri, folderUri);
                    // If reading the uploaded file back fails, ThrowExceptionDetails uses 204 No
                    // Content when ExceptionDetails came back and 500 otherwise. It never returns
                    // on a non-success result, so the conversion below only runs after a
                    // successful read.
                    if (opResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        ThrowExceptionDetails(opResult, HttpStatusCode.NoContent);
                    }
                    File file = opResult.Tag as File;
                    // This replaces the URI-only object built above; the converter returns null
                    // when the fetched file has no loaded Name.
                    output = ConvertToReferenceDocumentFileInfo(file, folderUri);
                    DebugLogger.LogDebug("gets the file");
                }
                else
                {
                    ThrowExceptionDetails(opResult, HttpStatusCode.InternalServerError);
                }
            }
            else if (webExcep != null)
            {
                throw webExcep;
            }

            ticks = DateTime.Now.Ticks - ticks;
            DebugLogger.LogInfo("Time taken to upload file is: " + (new DateTime(ticks).Second).ToString() + "secs.");
            DebugLogger.LogEnd("ReferenceDocumentService", "UploadFile");
            return output;
        }

        /// <summary>
        /// Checks in a new version from the request body with the same header-driven flow as
        /// UploadFile: check in, take the returned URI, then read the file back to return its
        /// metadata. fileName and folderUri are URL-decoded, while fileUri is passed on exactly as
        /// received.
        /// </summary>
        public ReferenceDocumentFileInfo CheckInFile(Stream fileStream)
        {
            DebugLogger.LogStart("ReferenceDocumentService", "CheckInFile");
            long ticks = DateTime.Now.Ticks;
            CustomWebServiceException webExcep = null;
            ReferenceDocumentFileInfo output = null;
            if (ValidateRequest(ref webExcep))
            {
                HttpRequestMessageProperty httpRequest = OperationContext.Current.IncomingMessageProperties["httpRequest"] as HttpRequestMessageProperty;
                string fileName = HttpUtility.UrlDecode(httpRequest.Headers.Get("fileName"));
                string folderUri = HttpUtility.UrlDecode(httpRequest.Headers.Get("folderUri"));
                string fileUri = httpRequest.Headers.Get("fileUri");

                OperationResult opResult = SharepointManager.CheckInFile(fileName, fileUri, folderUri, fileStream);
                if (opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // The URI returned by the manager replaces the one sent in the header, and the
                    // file is read back by that returned value.
                    fileUri = opResult.Tag as string;
                    output = new ReferenceDocumentFileInfo();
                    output.Uri = fileUri;
                    if (String.IsNullOrEmpty(fileUri))
                    {
                        string errorMsg = String.Format("failed to get the checked in file '{0}'", fileName);
                        DebugLogger.LogDebug(errorMsg);
                        throw new CustomWebServiceException(
                           HttpStatusCode.InternalServerError,
                           errorMsg,
                           WAStatusCode.UnknownError,
                           "",
                           new object());
                    }
                    //- get the uploaded file
                    opResult = SharepointManager.GetFileFromServer(fileUri, folderUri);
                    if (opResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        ThrowExceptionDetails(opResult, HttpStatusCode.NoContent);
                    }
                    File file = opResult.Tag as File;
                    output = ConvertToReferenceDocumentFileInfo(file, folderUri);
                    DebugLogger.LogDebug("gets the file");
                }
                else
                {
                    ThrowExceptionDetails(opResult, HttpStatusCode.InternalServerError);
                }
            }
            else if (webExcep != null)
            {
                throw webExcep;
            }

            ticks = DateTime.Now.Ticks - ticks;
            DebugLogger.LogInfo("Time taken to checkin file is: " + (new DateTime(ticks).Second).ToString() + "secs.");
            DebugLogger.LogEnd("ReferenceDocumentService", "CheckInFile");
            return output;
        }

        /// <summary>
        /// Deletes file
        /// </summary>
        public ReferenceDocumentFileInfoCollection DeleteFile()
        {
            // Deletes the file named by the fileUri and folderUri headers and returns the
            // remaining files of that folder. The headers are read as received, without URL
            // decoding.
            DebugLogger.LogStart("ReferenceDocumentService", "DeleteFile");
            ReferenceDocumentFileInfoCollection output = null;
            CustomWebServiceException webExcep = null;
            bool isContinue = true;
            ExceptionDetails exceptionDetails = null;
            string fileuri = string.Empty;
            string parentFolderUri = string.Empty;

            // isContinue turns false either when validation fails or when a header is missing; a
            // fault is thrown only when an exception object exists, so a validation failure
            // without one makes the method return null.
            isContinue = ValidateRequest(ref webExcep);

            if (isContinue)
            {
                fileuri = System.Web.HttpContext.Current.Request.Headers["fileUri"];
                parentFolderUri = System.Web.HttpContext.Current.Request.Headers["folderUri"];

                if (string.IsNullOrEmpty(fileuri))
                {
                    isContinue = false;
                    webExcep = new CustomWebServiceException(WAStatusCode.FileUriEmpty,
                        SharepointManager.CONST_PARAM_FILE_URI_EMPTY);
                }
                else if (string.IsNullOrEmpty(parentFolderUri))
                {
                    isContinue = false;
                    // Both missing-header cases use the FileUriEmpty status; only the message
                    // distinguishes a missing file URI from a missing folder URI.
                    webExcep = new CustomWebServiceException(WAStatusCode.FileUriEmpty,
                        SharepointManager.CONST_PARAM_FOLDER_URI_EMPTY);
                }
            }

            if (!isContinue && webExcep != null)
            {
                throw webExcep;
            }

            if (isContinue)
            {
                OperationResult opResult = SharepointManager.DeleteFile(fileuri, parentFolderUri);
                if (opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // The folder listing is read again after the delete so the client receives the
                    // folder's current contents; this uses the folder-URI overload of
                    // GetFileCollection with the flag set to true.
                    OperationResult opFolderResult = SharepointManager.GetFileCollection(parentFolderUri, true);
                    if (opFolderResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        FileCollection files = opFolderResult.Tag as FileCollection;
                        output = ConvertToReferenceDocumentFileInfoCollection(files, parentFolderUri);
                    }
                    else
                    {
                        // The delete has already happened at this point, so failing to list the
                        // folder is reported as 206 Partial Content with
                        // LoadSucceededWithoutFullData rather than as a failed delete.
                        exceptionDetails = new ExceptionDetails();
                        exceptionDetails.Status = (int)WAStatusCode.LoadSucceededWithoutFullData;
                        exceptionDetails.Details = SharepointManager.CONST_FILE_COLLECTION_FAILED_TO_GET;
                        throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.PartialContent);
                    }
                }
                else
                {
                    ThrowExceptionDetails(opResult, HttpStatusCode.InternalServerError);
                }
            }
            DebugLogger.LogEnd("ReferenceDocumentService", "DeleteFile");
            return output;
        }

        /// <summary>
        /// Checks out the file named by the headers and returns its reloaded metadata, including
        /// IsCheckedOut and the checked-out user's title in StatusDetail when those properties were
        /// loaded. Header checks and fault statuses follow DeleteFile.
        /// </summary>
        public ReferenceDocumentFileInfo CheckOutFile()
        {
            DebugLogger.LogStart("ReferenceDocumentService", "CheckOutFile");
            ReferenceDocumentFileInfo output = null;
            CustomWebServiceException webExcep = null;
            bool isContinue = true;
            ExceptionDetails exceptionDetails = null;
            string fileUri = string.Empty;
            string parentFolderUri = string.Empty;

            isContinue = ValidateRequest(ref webExcep);
            
            if (isContinue)
            {
                fileUri = System.Web.HttpContext.Current.Request.Headers["fileUri"];
                parentFolderUri = System.Web.HttpContext.Current.Request.Headers["folderUri"];
                DebugLogger.LogDebug(string.Format("parentFolderUri: {0} \r\n fileUri: {1}", parentFolderUri, fileUri));

                if (string.IsNullOrEmpty(fileUri))
                {
                    isContinue = false;
                    webExcep = new CustomWebServiceException(WAStatusCode.FileUriEmpty,
                        SharepointManager.CONST_PARAM_FILE_URI_EMPTY);
                }
                else if (string.IsNullOrEmpty(parentFolderUri))
                {
                    isContinue = false;
                    webExcep = new CustomWebServiceException(WAStatusCode.FileUriEmpty,
                        SharepointManager.CONST_PARAM_FOLDER_URI_EMPTY);
                }
            }

            if (!isContinue && webExcep != null)
            {
                throw webExcep;
            }

            if (isContinue)
            {
                OperationResult opResult = SharepointManager.CheckOutFile(fileUri, parentFolderUri);
                if (opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // The file is read again after the checkout so the response shows its new
                    // checkout state rather than the client's earlier copy.
                    OperationResult opFolderResult = SharepointManager.GetFileFromServer(fileUri, parentFolderUri);
                    if (opFolderResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        File file = opFolderResult.Tag as File;
                        output = ConvertToReferenceDocumentFileInfo(file, parentFolderUri);
                    }
                    else
                    {
                        // A failed read after a successful checkout is reported as 206 Partial
                        // Content, telling the client to refresh rather than repeat the checkout.
                        exceptionDetails = new ExceptionDetails();
                        exceptionDetails.Status = (int)WAStatusCode.LoadSucceededWithoutFullData;
                        exceptionDetails.Details = "File is checkedOut successfully. Please refresh the folder";
                        throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.PartialContent);
                    }
                }
                else
                {
                    ThrowExceptionDetails(opResult, HttpStatusCode.InternalServerError);
                }
            }
            DebugLogger.LogEnd("ReferenceDocumentService", "CheckOutFile");
            return output;
        }

        /// <summary>
        /// Undoes the checkout of the file named by the headers and returns its reloaded metadata,
        /// with the same header checks, read-back step and fault statuses as CheckOutFile.
        /// </summary>
        public ReferenceDocumentFileInfo DiscardCheckOutFile()
        {
            DebugLogger.LogStart("ReferenceDocumentService", "DiscardCheckOutFile");
            ReferenceDocumentFileInfo output = null;
            CustomWebServiceException webExcep = null;
            bool isContinue = true;
            ExceptionDetails exceptionDetails = null;
            string fileUri = string.Empty;
            string parentFolderUri = string.Empty;

            isContinue = ValidateRequest(ref webExcep);

            if (isContinue)
            {
                fileUri = System.Web.HttpContext.Current.Request.Headers["fileUri"];
                parentFolderUri = System.Web.HttpContext.Current.Request.Headers["folderUri"];
                DebugLogger.LogDebug(string.Format("parentFolderUri: {0} \r\n fileUri: {1}", parentFolderUri, fileUri));

                if (string.IsNullOrEmpty(fileUri))
                {
                    isContinue = false;
                    webExcep = new CustomWebServiceException(WAStatusCode.FileUriEmpty,
                        SharepointManager.CONST_PARAM_FILE_URI_EMPTY);
                }
                else if (string.IsNullOrEmpty(parentFolderUri))
                {
                    isContinue = false;
                    webExcep = new CustomWebServiceException(WAStatusCode.FileUriEmpty,
                        SharepointManager.CONST_PARAM_FOLDER_URI_EMPTY);
                }
            }

            if (!isContinue && webExcep != null)
            {
                throw webExcep;
            }

            if (isContinue)
            {
                OperationResult opResult = SharepointManager.DiscardCheckOutFile(fileUri, parentFolderUri);
                if (opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // Reading the file back after the discard lets the response reflect the ended
                    // checkout, provided the checkout properties were loaded.
                    OperationResult opFolderResult = SharepointManager.GetFileFromServer(fileUri, parentFolderUri);
                    if (opFolderResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        File file = opFolderResult.Tag as File;
                        output = ConvertToReferenceDocumentFileInfo(file, parentFolderUri);
                    }
                    else
                    {
                        exceptionDetails = new ExceptionDetails();
                        exceptionDetails.Status = (int)WAStatusCode.LoadSucceededWithoutFullData;
                        exceptionDetails.Details = "File is checkedOut successfully. Please refresh the folder";
                        throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.PartialContent);
                    }
                }
                else
                {
                    ThrowExceptionDetails(opResult, HttpStatusCode.InternalServerError);
                }
            }
            DebugLogger.LogEnd("ReferenceDocumentService", "DiscardCheckOutFile");
            return output;
        }

        /// <summary>
        /// Reads one file's metadata from the server without changing it. Headers are checked as in
        /// DeleteFile, and a failed read throws through ThrowExceptionDetails with 500 as the
        /// status for supplied ExceptionDetails.
        /// </summary>
        public ReferenceDocumentFileInfo RefreshFile()
        {
            DebugLogger.LogStart("ReferenceDocumentService", "RefreshFile");
            ReferenceDocumentFileInfo output = null;
            CustomWebServiceException webExcep = null;
            bool isContinue = true;
            string fileUri = string.Empty;
            string parentFolderUri = string.Empty;

            isContinue = ValidateRequest(ref webExcep);

            if (isContinue)
            {
                fileUri = System.Web.HttpContext.Current.Request.Headers["fileUri"];
                parentFolderUri = System.Web.HttpContext.Current.Request.Headers["folderUri"];
                DebugLogger.LogDebug(string.Format("parentFolderUri: {0} \r\n fileUri: {1}", parentFolderUri, fileUri));

                if (string.IsNullOrEmpty(fileUri))
                {
                    isContinue = false;
                    webExcep = new CustomWebServiceException(WAStatusCode.FileUriEmpty,
                        SharepointManager.CONST_PARAM_FILE_URI_EMPTY);
                }
                else if (string.IsNullOrEmpty(parentFolderUri))
                {
                    isContinue = false;
                    webExcep = new CustomWebServiceException(WAStatusCode.FileUriEmpty,
                        SharepointManager.CONST_PARAM_FOLDER_URI_EMPTY);
                }
            }

            if (!isContinue && webExcep != null)
            {
                throw webExcep;
            }

            if (isContinue)
            {
                OperationResult opFolderResult = SharepointManager.GetFileFromServer(fileUri, parentFolderUri);
                if (opFolderResult.OperationStatus == OperationStatusTypes.Success)
                {
                    File file = opFolderResult.Tag as File;
                    output = ConvertToReferenceDocumentFileInfo(file, parentFolderUri);
                }
                else
                {
                    ThrowExceptionDetails(opFolderResult, HttpStatusCode.InternalServerError);
                }
            }
            DebugLogger.LogEnd("ReferenceDocumentService", "RefreshFile");
            return output;
        }

        /// <summary>
        /// Throws expection with exception details
        /// </summary>
        /// <param name="operationResult"></param>
        private void ThrowExceptionDetails(OperationResult operationResult, HttpStatusCode defaultStatus)
        {
            // Turns a non-success OperationResult into a WebFaultException and returns without
            // throwing only on success, so callers treat the line after it as the success path.
            // When Tag already carries ExceptionDetails, they are sent with the caller's
            // defaultStatus; otherwise new details are built from Message with UnknownError and
            // always sent as 500. For example, GetFolderWithItem passing 417 yields 417 only for
            // structured details.
            ExceptionDetails exceptionDetails = operationResult.Tag as ExceptionDetails;

            if (operationResult == null || (operationResult.OperationStatus == OperationStatusTypes.Success))
            {
                return;
            }

            DebugLogger.LogDebug(operationResult.Message);
            if (exceptionDetails == null)
            {
                exceptionDetails = new ExceptionDetails();
                exceptionDetails.Details = operationResult.Message;
                exceptionDetails.Status = (int)WAStatusCode.UnknownError;

                DebugLogger.LogDebug(exceptionDetails);
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            else
                DebugLogger.LogDebug(exceptionDetails);
            throw new WebFaultException<ExceptionDetails>(exceptionDetails, defaultStatus);
        }

        /// <summary>
        /// Validate access token, BAL variable, sharepoint connection
        /// </summary>
        /// <param name="customWebExp"> custom exection object </param>
        /// <returns>whether the request is valid</returns>
        private static bool ValidateRequest(ref CustomWebServiceException customWebExp)
        {
            // Checks the request in three steps and reports the outcome three ways: an unknown
            // token session returns false with an AccessDenied exception for the caller to throw,
            // a missing persistence server returns false with no exception, and a missing portal
            // URI throws 403 Forbidden directly. Every path that returns overwrites
            // SharepointManager.PortalUri, with null unless all checks passed.
            bool output = true;
            BALCommon.LogRequestInfo();
            string exceptionErrorMsg = string.Empty;
            Uri uri = null;

            ////Check header values
            string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];

            // The session is looked up by the tokenkey header; a missing header reaches
            // IsSessionExists as null, and a null token manager fails the check as well.
            OAuth.OAuthConsumerTokenManager tokenManager = Global.TokenManager;
            if (tokenManager == null || !(tokenManager.IsSessionExists(tokenKey)))
            {
                exceptionErrorMsg = "Session with the given TokenKey does not exist";
                DebugLogger.LogInfo(exceptionErrorMsg);
                customWebExp = new CustomWebServiceException(WAStatusCode.AccessDenied, exceptionErrorMsg);
                output = false;
            }
            else
            {
                IPersistenceServer persistServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                    output = false;
                }
                else
                {
                    // This branch throws instead of returning false, so callers never see it
                    // through webExcep; the fault carries UserNotExistInSharePoint with HTTP 403.
                    if (persistServer.PortalUri == null)
                    {
                        output = false;
                        exceptionErrorMsg = "No spp site found. " +
                                    "To assign a site with a team project please go to visual studio, " +
                                    "open project and select ‘project portal settings’";
                        DebugLogger.LogInfo(exceptionErrorMsg);
                        ExceptionDetails exceptionDetails = new ExceptionDetails();
                        exceptionDetails.Details = exceptionErrorMsg;
                        exceptionDetails.Status = (int)WAStatusCode.UserNotExistInSharePoint;
                        DebugLogger.LogDebug(exceptionDetails);
                        throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.Forbidden);
                    }
                    uri = persistServer.PortalUri;
                }

            }
            // GetAbsoluteUri later combines this value with server-relative URLs; after a failed
            // check it is null, and absolute links then come out empty.
            SharepointManager.PortalUri = uri;
            return output;
        }

        /// <summary>
        /// Convert to microsoft file to internal file
        /// </summary>
        /// <param name="spFile"></param>
        /// <param name="parentID"></param>
        /// <returns></returns>
        private ReferenceDocumentFileInfo ConvertToReferenceDocumentFileInfo(File spFile, string parentID)
        {
            // Maps a client-object-model File to a ReferenceDocumentFileInfo, reading each
            // property only if it was loaded and otherwise using an empty string, zero or false.
            // Returns null when the file is null or its Name was not loaded, which the collection
            // converter uses to drop such items. An exception after that point is logged and the
            // partly filled object is still returned.
            DebugLogger.LogDebug("ReferenceDocumentService.ConvertToReferenceDocumentFileInfo: Start");
            //Check if the passed file object is null or not
            //Also check if the object has valid data
            if (spFile == null || (!spFile.IsPropertyAvailable("Name")))
            {
                DebugLogger.LogDebug("ReferenceDocumentService.ConvertToReferenceDocumentFileInfo: End");
                return null;
            }

            ReferenceDocumentFileInfo fileInfo = new ReferenceDocumentFileInfo();
            try
            {
                DebugLogger.LogDebug("converting File: " + spFile.Name);
                fileInfo.Name = spFile.IsPropertyAvailable("Name") ? spFile.Name : string.Empty;
                fileInfo.Title = spFile.IsPropertyAvailable("Title") ? spFile.Title : string.Empty;
                // ModifiedBy first holds the user object's ToString text; it is replaced below by
                // the user's Title when the ModifiedBy object and its Title were loaded.
                fileInfo.ModifiedBy = spFile.IsPropertyAvailable("ModifiedBy") ? spFile.ModifiedBy.ToString() : string.Empty;
                fileInfo.VersionLabel = spFile.IsPropertyAvailable("UIVersionLabel") ? spFile.UIVersionLabel : string.Empty;
                // Timestamps are converted to the server's local time and formatted with the
                // current culture, so the text follows the service's regional settings; for
                // example a UTC 14:00 value shows as 16:00 on a UTC+2 server.
                fileInfo.ModifiedDate = spFile.IsPropertyAvailable("TimeLastModified") ? Convert.ToString(spFile.TimeLastModified.ToLocalTime(), CultureInfo.CurrentCulture) : string.Empty;
                fileInfo.CreatedDate = spFile.IsPropertyAvailable("TimeCreated") ? Convert.ToString(spFile.TimeCreated.ToLocalTime(), CultureInfo.CurrentCulture) : string.Empty;
                fileInfo.Uri = spFile.IsPropertyAvailable("ServerRelativeUrl") ? spFile.ServerRelativeUrl : string.Empty;
                fileInfo.CreatedBy = spFile.IsPropertyAvailable("Author") ? spFile.Author.ToString() : string.Empty;
                // ID keeps the server-relative URL while Uri may be replaced by an absolute URL
                // below.
                fileInfo.ID = fileInfo.Uri;
                fileInfo.ParentID = parentID;
                fileInfo.Size = spFile.IsPropertyAvailable("Length") ? spFile.Length : 0;
                // IsCheckedOut starts from a comparison of Level with the value 255 and may be set
                // to true again below from the checkout type.
                fileInfo.IsCheckedOut = spFile.IsPropertyAvailable("Level") ? (spFile.Level == (FileLevel)255) : false;

                var modifiedBy = spFile.IsObjectPropertyInstantiated("ModifiedBy") ? spFile.ModifiedBy : null;
                if(modifiedBy != null && modifiedBy.IsPropertyAvailable("Title"))
                {
                    fileInfo.ModifiedBy = modifiedBy.Title;
                }
                // CheckOutType is read directly, so this step and the URI conversion after it
                // depend on that property having been loaded; an exception here is logged by the
                // catch and leaves Uri server-relative.
                var checkoutType = spFile.CheckOutType;
                if(checkoutType == CheckOutType.None)
                {
                    fileInfo.StatusDetail = "";
                }
                else if (spFile.CheckOutType != CheckOutType.None
                    && spFile.IsObjectPropertyInstantiated("CheckedOutByUser"))
                {
                    // The checked-out user's Title becomes StatusDetail only when that user object
                    // was loaded; otherwise StatusDetail stays unset for a checked-out file.
                    fileInfo.StatusDetail = spFile.CheckedOutByUser.Title;
                    fileInfo.IsCheckedOut = true;
                }
                    

                var serverUri = GetAbsoluteUri(fileInfo.ID);
                if(!string.IsNullOrEmpty(serverUri))
                {
                    fileInfo.Uri = serverUri;
                }
            }
            catch(Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }

            DebugLogger.LogDebug("ReferenceDocumentService.ConvertToReferenceDocumentFileInfo: End");
            return fileInfo;
        }

        /// <summary>
        /// Converts file collection to ReferenceDocumentFileInfoCollection
        /// </summary>
        /// <param name="spFiles"></param>
        /// <param name="parentID"></param>
        /// <returns></returns>
        private ReferenceDocumentFileInfoCollection ConvertToReferenceDocumentFileInfoCollection(FileCollection spFiles, string parentID)
        {
            // Converts a loaded FileCollection item by item, each with the same parentID. Returns
            // null when the collection is null, its items were not loaded, or that check throws; a
            // loaded but empty collection gives an empty, non-null result. Items that throw or
            // convert to null are skipped, so the result may hold fewer entries than the source.
            DebugLogger.LogDebug("ReferenceDocumentService.ConvertToReferenceDocumentFileInfoCollection: Start");
            bool isEmptyFiles = false;

            try
            {
                if (spFiles == null || !spFiles.AreItemsAvailable)
                {
                    isEmptyFiles = true;
                }
            }
            catch
            {
                isEmptyFiles = true;
            }

            if (isEmptyFiles)
            {
                DebugLogger.LogDebug("ReferenceDocumentService.ConvertToReferenceDocumentFileInfoCollection: End");
                return null;
            }
            ReferenceDocumentFileInfoCollection fileCollection = new ReferenceDocumentFileInfoCollection();
            // Count() enumerates the collection through LINQ; the items are then read by index in
            // the same order.
            int count = spFiles.Count();
            ReferenceDocumentFileInfo fileItem = null;

            for (int i = 0; i < count; i++)
            {
                try
                {
                    fileItem = ConvertToReferenceDocumentFileInfo(spFiles[i], parentID);
                    if (fileItem != null)
                    {
                        fileCollection.Add(fileItem);
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogDebug(ex);
                }
            }
            DebugLogger.LogDebug("ReferenceDocumentService.ConvertToReferenceDocumentFileInfoCollection: End");
            return fileCollection;
        }

        private ReferenceDocumentFolderInfo convertToReferenceDocumentFolderInfo(Folder spFolder, string parentID)
        {
            // Maps a client-object-model Folder to a ReferenceDocumentFolderInfo, recursing into
            // its files and subfolders only where those collections were loaded, so the depth of
            // the returned tree follows what SharepointManager fetched. Returns null for a null
            // folder, one without a loaded Name, or the skipped forms folder, and such folders
            // drop out of their parent's list.
            DebugLogger.LogDebug("ReferenceDocumentService.convertToReferenceDocumentFolderInfo: Start");

            if (spFolder == null || !spFolder.IsPropertyAvailable("Name"))
            {
                DebugLogger.LogDebug("ReferenceDocumentService.convertToReferenceDocumentFolderInfo: End");
                return null;
            }
            // The name is lower-cased before the comparison, so the skipped folder is filtered out
            // whatever its casing.
            if(spFolder.Name.ToLower().Equals(SharepointManager.CONST_FORMS_FOLDER_SKIP_FROM_LIBRARY))
            {
                DebugLogger.LogDebug(string.Format("Skiping \"{0}\" folder from displaying",spFolder.Name));
                DebugLogger.LogDebug("ReferenceDocumentService.convertToReferenceDocumentFolderInfo: End");
                return null;
            }

            ReferenceDocumentFolderInfo folderInfo = new ReferenceDocumentFolderInfo();
            DebugLogger.LogDebug("converting Folder: " + spFolder.Name);
            try
            {
                
                folderInfo.Name = spFolder.Name;                
                folderInfo.Uri = spFolder.IsPropertyAvailable("ServerRelativeUrl")? spFolder.ServerRelativeUrl : string.Empty;
                // hasChildren is derived from ItemCount below, not from FilesCount or FolderCount,
                // so a folder whose children were not loaded can still report that it has
                // children.
                folderInfo.ItemCount = spFolder.IsPropertyAvailable("ItemCount") ? spFolder.ItemCount : 0;
                // These flags tell the client whether the child lists are real or simply not
                // loaded; when false the counts stay 0 and Files or Folders remain unset.
                folderInfo.IsFilesFetched = (spFolder.Files != null && spFolder.Files.AreItemsAvailable) ? true : false;
                folderInfo.IsFoldersFetched = (spFolder.Folders != null && spFolder.Folders.AreItemsAvailable) ? true : false;
                folderInfo.FilesCount = folderInfo.IsFilesFetched ? spFolder.Files.Count() : 0;
                folderInfo.FolderCount = folderInfo.IsFoldersFetched ? spFolder.Folders.Count() : 0;

                folderInfo.id = folderInfo.Uri;
                // A null parentID, as GetLibrary passes, makes the folder its own parent by name;
                // for example a root named "Documents" gets parentID "Documents".
                folderInfo.parentID = parentID ?? folderInfo.Name;
                folderInfo.hasChildren = folderInfo.ItemCount > 0 ? true : false;
                // ServerUri is empty when PortalUri is null or the folder has no loaded
                // ServerRelativeUrl; unlike files, Uri itself stays server-relative.
                folderInfo.ServerUri = GetAbsoluteUri(folderInfo.Uri);
                if (folderInfo.IsFilesFetched)
                {
                    // Children take this folder's server-relative URL as their parent, linking the
                    // tree; subfolders convert their own files and folders the same way.
                    folderInfo.Files = ConvertToReferenceDocumentFileInfoCollection(spFolder.Files,folderInfo.id);
                }
                if (folderInfo.IsFoldersFetched)
                {
                    folderInfo.Folders = convertToReferenceDocumentFolderInfoCollection(spFolder.Folders, folderInfo.id);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }
            DebugLogger.LogDebug("ReferenceDocumentService.convertToReferenceDocumentFolderInfo: End");
            return folderInfo;
        }

        private ReferenceDocumentFolderInfoCollection convertToReferenceDocumentFolderInfoCollection(FolderCollection spFolderCol, string parentID)
        {
            // Converts each subfolder with the given parentID and drops those that convert to
            // null. Unlike the file converter, it returns null for an empty collection as well as
            // for a null one or one whose count cannot be read, so callers get null rather than an
            // empty list when there are no subfolders.
            DebugLogger.LogDebug("ReferenceDocumentService.convertToReferenceDocumentFolderInfoCollection: Start");

            bool isEmptyFolders = false;

            try
            {
                if (spFolderCol == null || spFolderCol.Count() == 0)
                {
                    isEmptyFolders = true;
                }
            }
            catch
            {
                isEmptyFolders = true;
            }

            if (isEmptyFolders)
            {
                DebugLogger.LogDebug("ReferenceDocumentService.convertToReferenceDocumentFolderInfoCollection: End");
                return null;
            }
            ReferenceDocumentFolderInfoCollection folderCollection = new ReferenceDocumentFolderInfoCollection();
            int count = spFolderCol.Count();
            ReferenceDocumentFolderInfo folderItem = null;

            for (int i = 0; i < count; i++)
            {
                folderItem = convertToReferenceDocumentFolderInfo(spFolderCol[i], parentID);
                if (folderItem != null)
                {
                    folderCollection.Add(folderItem);
                }
            }
            DebugLogger.LogDebug("ReferenceDocumentService.convertToReferenceDocumentFolderInfoCollection: End");
            return folderCollection;
        }

        private string GetAbsoluteUri(string serverRelativeUri)
        {
            // Combines the portal URI stored by ValidateRequest with a server-relative path.
            // Returns an empty string when either is missing, which callers take as a signal to
            // keep the relative URL.
            Uri partialUri = SharepointManager.PortalUri;
            string fullUriString = string.Empty;
            if(partialUri == null || string.IsNullOrEmpty(serverRelativeUri))
            {
                return fullUriString;
            }
            Uri fullUri = new Uri(partialUri, serverRelativeUri);
            fullUriString = fullUri.OriginalString;

            return fullUriString;
        }
    }
}
