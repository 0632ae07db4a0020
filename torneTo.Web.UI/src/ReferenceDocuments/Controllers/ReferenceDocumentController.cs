/*
 * Backs the reference-document library pages with MVC actions that list folders and files, upload
 * files, check them in, check them out, discard a check-out, delete files and create folders. Each
 * action validates its input and then calls a private method that blocks on an HTTP request to the
 * remote document service, sending the tokenkey header and JSON Accept. These methods turn a
 * service error body into ExceptionDetails on the returned object. Results are merged into a flat
 * per-session folder cache under the session key "ReferenceDocumentFolders", which later requests
 * read instead of calling the service. Upload, check-in and folder creation need their folder
 * already cached, so a folder must be listed earlier in the session before these work on it. Most
 * JSON replies carry isError as the string "true" or "false" together with an errorMessage text.
 */
namespace torneTo.Web.UI.ReferenceDocuments.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using System.Web;
    using System.Web.Mvc;

    using torneTo.Web.Common;
    using torneTo.Web.UI.Controllers;
    using torneTo.Web.UI.Models;
    using torneTo.Web.UI.ReferenceDocuments.Models;

    using Kendo.Mvc.Extensions;
    using Kendo.Mvc.UI;
    /// <summary>
    /// The ReferenceDocumentController class has methods/service calls for all the Refernce document actions
    /// </summary>
    public class ReferenceDocumentController: BaseController
    {

        /// <summary>
        /// Base address of the document service, read from the ServiceAddress app setting when the
        /// controller instance is created. Every service call builds its URL by prefixing this
        /// value, and the HttpClient-based calls also use it as BaseAddress. If the setting is
        /// missing the value is null, the Uri constructor throws, and the calling method's catch
        /// logs the failure.
        /// </summary>
        private string mServiceAddress = ConfigurationManager.AppSettings["ServiceAddress"];


        /// <summary>
        /// constant: file icon path for folder icon.
        /// </summary>
        private const string CONST_ICON_PATH_FOLDER = "~/Areas/ReferenceDocuments/Content/Icons/Folder.ico";

        /// <summary>
        /// constant: maximum allowed file upload limit 
        /// </summary>
        private const int CONST_FILE_MAX_LIMIT = 52428800;

        /// <summary>
        /// Constant: error message for file uploaded failed
        /// </summary>
        private const string CONST_MSG_FILE_UPLOAD_FAILED = "Unable to upload the file '{0}'. (See logs for error)";

        /// <summary>
        /// Constant: error message for file checked-in failed.
        /// </summary>
        private const string CONST_MSG_FILE_CHECKEDIN_FAILED = "Unable to checked in the file '{0}'. (See logs for error)";

        /// <summary>
        /// Constant: error message for file delete failed
        /// </summary>
        private const string CONST_MSG_FILE_DELETE_FAILED = "Unable to delete the file. (See logs for error)";

        /// <summary>
        /// Constant: error message for file check out failed.
        /// </summary>
        private const string CONST_MSG_FILE_CHECKOUT_FAILED = "Unable to checkOut the file. (See logs for error)";

        /// <summary>
        /// Constant: error message for file discard check out failed.
        /// </summary>
        private const string CONST_MSG_FILE_DISCARDCHECKOUT_FAILED = "Unable to discard check out the file. (See logs for error)";

        /// <summary>
        /// Constant: error message regarding the refresh is required
        /// </summary>
        private const string CONST_MSG_REFRESH_REQUIRED = "Please refresh the selection. (See logs for error)";

        /// <summary>
        /// Constant: error message for if some error occurred
        /// </summary>
        private const string CONST_MSG_FAILED_SOME_ERROR = "Some error occurred. Please see the log for detail.";

        /// <summary>
        /// Constant: error message portal uri is invalid
        /// </summary>
        private const string CONST_MSG_PORTALURI_INVALID = "Please create sharepoint site for this project inorder to connect";

        /// <summary>
        /// Constnat: error message folder/library does not exists.
        /// </summary>
        private const string CONST_MSG_FOLDR_NOT_EXISTS = "The folder {0} doesnot exist on server";

        /// <summary>
        /// Constant: error message creation of new folder failed
        /// </summary>
        public const string CONST_NEW_FOLDER_ERROR = "Some error occured while creating \"{0}\" folder";


        /// <summary>
        /// Constant: Reference Document Tab string
        /// </summary>
        private const string CONST_REF_DOC_TAB_STRING = "SMARTOFFICE LIBRARY|ReferenceDocuments|ReferenceDocument|ViewReferenceDocument|ig-sol-container|torneTo.Web.SmartOfficeLibrary";
        #region Private Methods 

        /// <summary>
        /// Gets the library from service.
        /// </summary>
        /// <param name="library">The library.</param>
        /// <returns>ReferenceDocumentFolderInfo.</returns>
        private async Task<ReferenceDocumentFolderInfo> GetLibraryFromService(ModernLibraries library)
        {
            // Fetches the root folder of a library, with its files, from the Library endpoint. The
            // enum is appended by its member name, so the query reads lib=ReferenceDocument. On
            // success the folder goes to the head of the session cache. On an error status the
            // result is a new folder carrying the service's ExceptionDetails. When something
            // throws, the result is whatever was assigned before the throw: null, or that new
            // folder.
            DebugLogger.LogDebug("ReferenceDocumentController.GetLibraryFromService(): Start");

            ReferenceDocumentFolderInfo libFolder = null;
            try
            {
                var libraryUri_ = mServiceAddress + "/Services/ReferenceDocumentService.svc/Library?lib=" + library;
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    // Each call creates its own HttpClient and sets the JSON Accept header, the
                    // tokenkey header from TokenKey, and a ten-minute timeout. The other
                    // HttpClient-based methods below repeat the same setup.
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // Because the call blocks on .Result, a transport failure arrives wrapped in
                    // an AggregateException, and the first catch unwraps InnerException before
                    // logging. GetAsync buffers the body by default, so the awaits below only read
                    // content that has already arrived.
                    var response = client.GetAsync(libraryUri_).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        libFolder = await response.Content.ReadAsAsync<ReferenceDocumentFolderInfo>();
                        // SetCachedFolder caches nothing when ProjectName is empty or the folder
                        // has no id. A successful but id-less answer is still returned to the
                        // caller, just not cached.
                        this.SetCachedFolder(libFolder);
                    }
                    else
                    {
                        libFolder = new ReferenceDocumentFolderInfo();
                        // An error status is expected to carry a JSON ExceptionDetails body. When
                        // that body deserializes to null, EnsureSuccessStatusCode throws and the
                        // generic catch logs it. The caller then receives the empty folder created
                        // just above, with no ExceptionDetails set.
                        var exceptionInformation = await response.Content.ReadAsAsync<ExceptionDetails>();
                        DebugLogger.LogDebug(exceptionInformation);
                        if (exceptionInformation == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }

                        libFolder.ExceptionDetails = exceptionInformation;
                    }
                }
            }
            catch (AggregateException ex)
            {
                // ex.InnerException ?? ex logs the real cause of a blocked call. An
                // AggregateException without an inner exception is logged as it is.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReferenceDocumentController.GetLibraryFromService: End");
            return libFolder;
        }

        /// <summary>
        /// Gets the folder with items from service.
        /// </summary>
        /// <param name="folderUri">The folder URI.</param>
        /// <param name="parentFolderUri">The parent folder URI.</param>
        /// <returns>ReferenceDocumentFolderInfo.</returns>
        private async Task<ReferenceDocumentFolderInfo> GetFolderWithItemsFromService(string folderUri, string parentFolderUri)
        {
            // Loads one folder with its files and child folders from the FolderWithItem endpoint
            // and caches it. An empty folderUri returns null without a request. Callers must test
            // the result both for null and for ExceptionDetails. CreateFolderThroughService also
            // uses this method as an existence probe, so a found folder gets cached as a side
            // effect of that probe.
            DebugLogger.LogDebug("ReferenceDocumentController.GetFolderWithItemsFromService(): Start");

            ReferenceDocumentFolderInfo folder = null;
            if (string.IsNullOrEmpty(folderUri))
            {
                DebugLogger.LogDebug("folderUri is null.");
                DebugLogger.LogDebug("ReferenceDocumentController.GetFolderWithItemsFromService(): End");
                return null;
            }

            // HttpUtility.UrlEncode returns null for a null parentFolderUri, and string.Format
            // writes null as nothing, so pUri= is sent empty. A value such as 'Lib/My Docs' is
            // sent as 'Lib%2fMy+Docs'.
            try
            {
                // folderUri and parentFolderUri are URL-encoded before they go into the query
                // string.
                var serviceUri =
                    string.Format(
                        "{0}{1}/FolderWithItem?fUri={2}&pUri={3}",
                        mServiceAddress,
                        SERVICE_REFERENCE_DOCUMENT_PATH,
                        HttpUtility.UrlEncode(folderUri),
                        HttpUtility.UrlEncode(parentFolderUri));

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    var response = client.GetAsync(serviceUri).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        folder = await response.Content.ReadAsAsync<ReferenceDocumentFolderInfo>();
                        this.SetCachedFolder(folder);
                    }
                    else
                    {
                        folder = new ReferenceDocumentFolderInfo();
                        
                        folder.ExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (folder.ExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReferenceDocumentController.GetFolderWithItemsFromService: End");
            return folder;
        }

        /// <summary>
        /// Refreshes the folder items from service.
        /// </summary>
        /// <param name="folderUri">The folder URI.</param>
        /// <param name="parentFolderUri">The parent folder URI.</param>
        /// <returns>ReferenceDocumentFolderInfo.</returns>
        private async Task<ReferenceDocumentFolderInfo> RefreshFolderItemsFromService(string folderUri, string parentFolderUri)
        {
            // Sends the same request as GetFolderWithItemsFromService, but to RefreshFolderItems.
            // GetFolderCollection uses it when asked to reload a folder below the library root.
            // The success, error and catch handling are identical, including caching of a
            // successful answer.
            DebugLogger.LogDebug("ReferenceDocumentController.RefreshFolderItemsFromService(): Start");

            ReferenceDocumentFolderInfo folder = null;
            if (string.IsNullOrEmpty(folderUri))
            {
                DebugLogger.LogDebug("folderUri is null.");
                DebugLogger.LogDebug("ReferenceDocumentController.RefreshFolderItemsFromService(): End");
                return null;
            }

            // Uri.EscapeDataString throws on null, which is why the parent goes through ??
            // string.Empty. Unlike HttpUtility.UrlEncode above, it writes a space as %20 and '/'
            // as %2F, so 'Lib/My Docs' becomes 'Lib%2FMy%20Docs'.
            try
            {
                var serviceUri =
                    string.Format(
                        "{0}{1}/RefreshFolderItems?fUri={2}&pUri={3}",
                        mServiceAddress,
                        SERVICE_REFERENCE_DOCUMENT_PATH,
                        Uri.EscapeDataString(folderUri),
                        Uri.EscapeDataString(parentFolderUri ?? string.Empty));

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    var response = client.GetAsync(serviceUri).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        folder = await response.Content.ReadAsAsync<ReferenceDocumentFolderInfo>();
                        this.SetCachedFolder(folder);
                    }
                    else
                    {
                        folder = new ReferenceDocumentFolderInfo();

                        folder.ExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (folder.ExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                // This catch writes the ExceptionHelper report at debug level before logging the
                // error entry.
                DebugLogger.LogDebug(ExceptionHelper.ReportException(ex));
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReferenceDocumentController.RefreshFolderItemsFromService: End");
            return folder;
        }

        /// <summary>
        /// Gets the files collection.
        /// </summary>
        /// <param name="library">The library.</param>
        /// <returns>Task&lt;ReferenceDocumentFileInfoCollection&gt;.</returns>
        private async Task<ReferenceDocumentFileInfoCollection> GetFilesCollection(ModernLibraries library)
        {
            // Reads the flat file list of a library from the Files endpoint. No timeout is set, so
            // HttpClient's default of 100 seconds applies. EnsureSuccessStatusCode runs first, so
            // an error status becomes a logged exception and a null result, never an object with
            // ExceptionDetails.
            DebugLogger.LogDebug("ReferenceDocumentController.GetFilesCollection(): Start");

            ReferenceDocumentFileInfoCollection fileColl = null;
            try
            {
                var fileUri = mServiceAddress + "/Services/ReferenceDocumentService.svc/Files?lib=" + library;
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    var response = client.GetAsync(fileUri).Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        fileColl = await response.Content.ReadAsAsync<ReferenceDocumentFileInfoCollection>();
                        // CachedFilesUpdate replaces the Files of the cached folder whose id
                        // equals the second argument. Here that argument is fileUri, the full
                        // request address.
                        this.CachedFilesUpdate(fileColl, fileUri);
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReferenceDocumentController.GetFilesCollection(): End");
            return fileColl;
        }

        /// <summary>
        /// Gets the folder collection from service.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <returns>ReferenceDocumentFolderInfoCollection.</returns>
        private async Task<ReferenceDocumentFolderInfoCollection> GetFolderCollectionFromService(string uri)
        {
            // Fetches the child folders under uri from the FolderCollection endpoint. Each child
            // is cached as its own entry through SetCachedFolderCollection. A null or empty uri
            // returns null without a request. The uri is escaped with Uri.EscapeDataString. As in
            // GetFilesCollection, an error status throws inside the try and yields a logged error
            // and a null result.
            DebugLogger.LogDebug("ReferenceDocumentController.GetFolderCollection: Start");

            ReferenceDocumentFolderInfoCollection folderColl = null;
            string serviceUri = null;

            if (string.IsNullOrEmpty(uri))
            {
                DebugLogger.LogDebug("Folder or its Uri should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.GetFolderCollection: End");
                return folderColl;
            }

            serviceUri = mServiceAddress + "/Services/ReferenceDocumentService.svc/FolderCollection?fUri=" + Uri.EscapeDataString(uri);
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    var response = client.GetAsync(serviceUri).Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        folderColl = await response.Content.ReadAsAsync<ReferenceDocumentFolderInfoCollection>();
                        this.SetCachedFolderCollection(folderColl);
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReferenceDocumentController.GetFolderCollection: End");
            return folderColl;
        }

        /// <summary>
        /// Creates the folder through service.
        /// </summary>
        /// <param name="newFolderName">New name of the folder.</param>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <returns>ReferenceDocumentFolderInfo.</returns>
        private async Task<ReferenceDocumentFolderInfo> CreateFolderThroughService(string newFolderName, string parentFolderId)
        {
            // Creates newFolderName under parentFolderId after first probing whether that folder
            // already exists. Both arguments must be non-empty, otherwise null is returned. The
            // result is one of three things: the created folder; an object carrying
            // ExceptionDetails; or, if the create request throws, whatever the probe returned.
            DebugLogger.LogDebug("ReferenceDocumentController.AddFolderThroughService: Start");

            ReferenceDocumentFolderInfo newFolder = null;
            string serviceUri = null;

            if (string.IsNullOrEmpty(parentFolderId))
            {
                DebugLogger.LogDebug(" parent folder id should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.AddFolderThroughService: End");
                return newFolder;
            }

            if (string.IsNullOrEmpty(newFolderName))
            {
                DebugLogger.LogDebug("folder name should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.AddFolderThroughService: End");
                return newFolder;
            }

            // The expected URI is the parent id and the name joined by '/'. For example, parent
            // 'Lib/Specs' and name 'Drafts' give 'Lib/Specs/Drafts'. The probe blocks on the
            // folder lookup and caches the folder if it exists.
            string expectedFolderUri = string.Format("{0}/{1}", parentFolderId, newFolderName);
            newFolder = this.GetFolderWithItemsFromService(expectedFolderUri, parentFolderId).Result;
            // A probe result with a non-empty id means the folder exists. That object is returned
            // carrying FolderOrFileError, which CreateFolder passes to the browser unchanged. A
            // null probe result, or one with an empty id, falls through to creation and is
            // overwritten below.
            if (newFolder != null
                && !string.IsNullOrEmpty(newFolder.id))
            {
                var errorMessage = string.Format("Folder with name \"{0}\" already exist.", newFolderName);
                newFolder.ExceptionDetails = new ExceptionDetails
                    {
                        Status =
                            (int)WAStatusCode.FolderOrFileError,
                        Details =
                                errorMessage
                    };
                DebugLogger.LogDebug(errorMessage);
                DebugLogger.LogDebug("ReferenceDocumentController.AddFolderThroughService: End");
                return newFolder;
            }

            // Creation is a GET to CreateFolder with the URL-encoded name and parent in the query
            // string, sent with the same headers and timeout as the reads.
            serviceUri =
                string.Format(
                    "{0}{1}/CreateFolder?name={2}&pUri={3}",
                    mServiceAddress,
                    SERVICE_REFERENCE_DOCUMENT_PATH,
                    HttpUtility.UrlEncode(newFolderName),
                    HttpUtility.UrlEncode(parentFolderId));
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    var response = client.GetAsync(serviceUri).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        newFolder = await response.Content.ReadAsAsync<ReferenceDocumentFolderInfo>();
                        // On success the cached parent is updated so later listings show the new
                        // child without another request. Its Folders list is rebuilt from the
                        // cached children, FolderCount and ItemCount each go up by one,
                        // hasChildren and IsFoldersFetched are set, and the new folder is
                        // appended.
                        if (newFolder != null)
                        {
                            ReferenceDocumentFolderInfo parentFolder = this.GetCachedFolder(parentFolderId);
                            if (parentFolder != null)
                            {
                                parentFolder.hasChildren = true;
                                parentFolder.Folders = this.GetCachedFolderCollection(parentFolderId);
                                parentFolder.FolderCount++;
                                parentFolder.ItemCount++;
                                parentFolder.IsFoldersFetched = true;
                                if (parentFolder.Folders == null)
                                {
                                    parentFolder.Folders = new ReferenceDocumentFolderInfoCollection();
                                    parentFolder.Folders.Add(newFolder);
                                }
                                else
                                {
                                    parentFolder.Folders.Add(newFolder);
                                }
                                // Because hasChildren and IsFoldersFetched are now true,
                                // SetCachedFolder detaches this Folders list and stores each child
                                // as its own cache entry, the new folder included. If the parent
                                // is not cached, nothing is cached here and the new folder is only
                                // returned.
                                this.SetCachedFolder(parentFolder);
                            }   
                        }                   
                    }
                    else
                    {
                        newFolder = new ReferenceDocumentFolderInfo();
                        
                        newFolder.ExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (newFolder.ExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReferenceDocumentController.AddFolderThroughService: End");
            return newFolder;
        }

        /// <summary>
        /// Upload file through service.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <param name="overwriteIfExist">if set to <c>true</c> [overwrite if exist].</param>
        /// <returns>ReferenceDocumentFileInfo.</returns>
        private async Task<ReferenceDocumentFileInfo> UploadFileThroughService(HttpPostedFileBase file, string fileName, string parentFolderId, bool overwriteIfExist)
        {
            // Streams one posted file to the UploadFile endpoint as a raw application/octet-stream
            // body. The target folder, the encoded file name and the overwrite flag travel as
            // request headers. Returns the service's description of the stored file. An empty
            // folder id, an empty name or a null file returns null without a request. On success
            // the returned file is merged into the cached folder's Files.
            DebugLogger.LogDebug("ReferenceDocumentController.UploadFileThroughService(): Start");

            ReferenceDocumentFileInfo checkedinFile = null;

            if (string.IsNullOrEmpty(parentFolderId))
            {
                DebugLogger.LogDebug(" parent folder id should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.UploadFileThroughService: End");
                return checkedinFile;
            }

            if (string.IsNullOrEmpty(fileName))
            {
                DebugLogger.LogDebug("file name should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.UploadFileThroughService: End");
                return checkedinFile;
            }

            if (file == null)
            {
                DebugLogger.LogDebug("file stream should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.UploadFileThroughService: End");
                return checkedinFile;
            }

            DebugLogger.LogDebug(string.Format("File size: {0} byte", file.ContentLength));
            DebugLogger.LogDebug(string.Format("File name: {0} ", file.FileName));
            DebugLogger.LogDebug(string.Format("Folder name: {0} ", parentFolderId));
            DebugLogger.LogDebug(string.Format("overwrite File if already exists: {0} ", overwriteIfExist));

            var serviceUri = mServiceAddress + "/Services/ReferenceDocumentService.svc/UploadFile";
            try
            {
                // Uses HttpWebRequest with no Timeout set, so its default of 100 seconds applies
                // to sending and receiving.
                var request = (HttpWebRequest)WebRequest.Create(serviceUri);
                request.Method = "POST";
                request.ContentType = "application/octet-stream";
                request.Headers.Add("tokenkey", TokenKey);
                request.Headers.Add("folderUri", parentFolderId);
                // The name is URL-encoded in its header, so 'Plan v2.docx' travels as
                // 'Plan+v2.docx'. The folderUri header is sent unencoded.
                request.Headers.Add("fileName", HttpUtility.UrlEncode(fileName));
                // bool.ToString writes 'True' or 'False' into the header.
                request.Headers.Add("overwriteIfExist", overwriteIfExist.ToString());

                using (var stream = request.GetRequestStream())
                {
                    Byte[] b = null;
                    // ReadBytes with ContentLength loads the whole upload into memory. UploadFile,
                    // the caller, limits this to CONST_FILE_MAX_LIMIT bytes. Disposing the
                    // BinaryReader also closes file.InputStream, so the posted stream cannot be
                    // read a second time afterwards.
                    using (BinaryReader reader = new BinaryReader(file.InputStream))
                    {
                        b = reader.ReadBytes(file.ContentLength);
                    }

                    stream.Write(b, 0, b.Length);
                }

                // GetResponse throws a WebException for 4xx and 5xx statuses. The generic catch
                // logs it and the result stays null. Only a success status other than 200 reaches
                // the check below. There the empty file object assigned before the throw becomes
                // the result, and UploadFile reports the upload-failed message because its Uri is
                // empty.
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        checkedinFile = new ReferenceDocumentFileInfo();
                        throw new HttpException((int)response.StatusCode, response.StatusDescription);
                    }

                    using (var reader = response.GetResponseStream())
                    {
                        // This endpoint names no response format and answers in the services' JSON.
                        var jsonString = new StreamReader(reader).ReadToEnd();
                        checkedinFile = CommonUtility.Deserialize<ReferenceDocumentFileInfo>(jsonString);
                        // The stored file is inserted at the head of the parent's cached Files
                        // list, replacing any entry with the same Uri, and its icon is set from
                        // its type and check-out state.
                        this.CachedFileUpdate(checkedinFile, parentFolderId);
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ExceptionHelper.ReportException(ex));
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReferenceDocumentController.UploadFileThroughService: End");
            return checkedinFile;
        }

        /// <summary>
        /// Checks the in file through service.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="fileId">The file id.</param>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <returns>ReferenceDocumentFileInfo.</returns>
        private async Task<ReferenceDocumentFileInfo> CheckInFileThroughService(HttpPostedFileBase file, string fileName, string fileId, string parentFolderId)
        {
            // Uploads new content for an existing file through CheckInFile, after a refresh
            // confirms the file exists and is checked out. The guards, request shape, response
            // handling and catches match UploadFileThroughService. The differences are that
            // fileUri goes in an extra header and there is no overwrite flag.
            DebugLogger.LogDebug("ReferenceDocumentController.CheckInFileThroughService(): Start");
            DebugLogger.LogDebug(string.Format("parentFolderUri: {0} \r\n fileUri: {1} \r\n checkIn file name:{2}", parentFolderId, fileId, fileName));
            ReferenceDocumentFileInfo checkedinFile = null;

            if (string.IsNullOrEmpty(parentFolderId))
            {
                DebugLogger.LogDebug(" parent folder id should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.CheckInFileThroughService: End");
                return checkedinFile;
            }

            if (string.IsNullOrEmpty(fileName))
            {
                DebugLogger.LogDebug("file name should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.CheckInFileThroughService: End");
                return checkedinFile;
            }

            if (file == null)
            {
                DebugLogger.LogDebug("file stream should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.CheckInFileThroughService: End");
                return checkedinFile;
            }

            DebugLogger.LogDebug(string.Format("File size: {0} byte", file.ContentLength));

            // To overcome sharepoint exception if trying to Check-in a file that is not checked-out to anyone
            checkedinFile = this.RefreshFileThroughService(fileId, parentFolderId).Result;
            // A null refresh result, or one carrying ExceptionDetails, is returned unchanged. The
            // caller then shows that refresh error and no check-in request is sent.
            if (checkedinFile == null
                || checkedinFile.ExceptionDetails != null)
            {
                DebugLogger.LogDebug("ReferenceDocumentController.CheckInFileThroughService: End");
                return checkedinFile;
            }

            // IsCheckedOut comes from the freshly refreshed state, not from what the browser last
            // saw. A file whose check-out was already released elsewhere is therefore rejected
            // here with FileCheckedOutError.
            if (!checkedinFile.IsCheckedOut)
            {
                var errorMessage = string.Format("File '{0}' is not checked out to any user", checkedinFile.Name);
                checkedinFile.ExceptionDetails = new ExceptionDetails
                    {
                        Status =
                            (int)
                            WAStatusCode.
                                FileCheckedOutError,
                        Details =
                            errorMessage
                    };
                DebugLogger.LogDebug(errorMessage);
                DebugLogger.LogDebug("ReferenceDocumentController.CheckInFileThroughService: End");
                return checkedinFile;
            }

            var serviceUri = mServiceAddress + "/Services/ReferenceDocumentService.svc/CheckInFile";
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(serviceUri);
                request.Method = "POST";
                request.ContentType = "application/octet-stream";
                request.Headers.Add("tokenkey", TokenKey);
                request.Headers.Add("folderUri", parentFolderId);
                request.Headers.Add("fileName", HttpUtility.UrlEncode(fileName));
                request.Headers.Add("fileUri", fileId);

                using (var stream = request.GetRequestStream())
                {
                    Byte[] b = null;
                    using (BinaryReader reader = new BinaryReader(file.InputStream))
                    {
                        b = reader.ReadBytes(file.ContentLength);
                    }

                    stream.Write(b, 0, b.Length);
                }

                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        checkedinFile = new ReferenceDocumentFileInfo();
                        throw new HttpException((int)response.StatusCode, response.StatusDescription);
                    }
                    
                    using (var reader = response.GetResponseStream())
                    {
                        var jsonString = new StreamReader(reader).ReadToEnd();
                        checkedinFile = CommonUtility.Deserialize<ReferenceDocumentFileInfo>(jsonString);
                        // After a successful check-in the returned file replaces its cached entry
                        // by Uri, so its icon and check-out state change in the cache.
                        this.CachedFileUpdate(checkedinFile, parentFolderId);
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ExceptionHelper.ReportException(ex));
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReferenceDocumentController.CheckInFileThroughService: End");
            return checkedinFile;
        }

        /// <summary>
        /// Deletes the file through service.
        /// </summary>
        /// <param name="fileUri">The file URI.</param>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <returns>ReferenceDocumentFolderInfo.</returns>
        private async Task<ReferenceDocumentFolderInfo> DeleteFileThroughService(string fileUri, string parentFolderId)
        {
            // Deletes fileUri from parentFolderId through a GET to File/DeleteFile, with both
            // values in headers. It answers with the cached parent folder rather than an object
            // built from the service data. A successful response body is a file collection that
            // replaces the cached folder's Files.
            DebugLogger.LogDebug("ReferenceDocumentController.DeleteFileThroughService(): Start");

            ReferenceDocumentFileInfoCollection fileCol = null;
            ReferenceDocumentFolderInfo folder = null;

            if (string.IsNullOrEmpty(parentFolderId))
            {
                DebugLogger.LogDebug(" parent folder id should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.DeleteFileThroughService: End");
                return folder;
            }

            if (string.IsNullOrEmpty(fileUri))
            {
                DebugLogger.LogDebug("file uri should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.DeleteFileThroughService: End");
                return folder;
            }

            DebugLogger.LogDebug(string.Format("FileUri: {0} ", fileUri));
            DebugLogger.LogDebug(string.Format("FolderUri: {0} ", parentFolderId));

            // string.Format with no arguments returns the path text as it is.
            var serviceUriPath = string.Format("/File/DeleteFile");
            var serviceUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_REFERENCE_DOCUMENT_PATH, serviceUriPath);

            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("folderUri", parentFolderId);
                    client.DefaultRequestHeaders.Add("fileUri", fileUri);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    var response = client.GetAsync(serviceUri).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        fileCol = await response.Content.ReadAsAsync<ReferenceDocumentFileInfoCollection>();
                        this.CachedFilesUpdate(fileCol, parentFolderId);
                        // GetCachedFolder returns the cache entry itself, or null if the folder
                        // was never cached in this session. So the caller sees the updated Files
                        // list, or null.
                        folder = this.GetCachedFolder(parentFolderId);
                    }
                    else
                    {
                        // On an error status the cached folder carries the error. The switch below
                        // sets StatusDescription by status: FileCheckedOutError gets the
                        // delete-failed text, ItemNotFound gets the service detail plus a refresh
                        // hint, Error gets the refresh prompt, and any other status gets the
                        // generic text. DeleteFile reads Details for its message.
                        folder = this.GetCachedFolder(parentFolderId);
                        var exceptionInformation = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (exceptionInformation == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else 
                        {
                            DebugLogger.LogError(exceptionInformation);
                            switch ((WAStatusCode)exceptionInformation.Status)
                            {
                                case WAStatusCode.FileCheckedOutError:
                                    {
                                        exceptionInformation.StatusDescription = CONST_MSG_FILE_DELETE_FAILED;
                                        break;
                                    }

                                case WAStatusCode.ItemNotFound:
                                    {
                                        // Example: Details 'File not found' becomes 'File not
                                        // found . Refresh the folder', with the space before the
                                        // period kept from the format string.
                                        exceptionInformation.StatusDescription = string.Format("{0} . Refresh the folder", exceptionInformation.Details);
                                        break;
                                    }

                                case WAStatusCode.Error:
                                    {
                                        exceptionInformation.StatusDescription = CONST_MSG_REFRESH_REQUIRED;
                                        break;
                                    }

                                default:
                                    {
                                        exceptionInformation.StatusDescription = CONST_MSG_FAILED_SOME_ERROR;
                                        break;
                                    }
                            }
                        }

                        folder.ExceptionDetails = exceptionInformation;
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ExceptionHelper.ReportException(ex));
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReferenceDocumentController.DeleteFileThroughService: End");
            return folder;
        }

        /// <summary>
        /// Refreshes the file through service.
        /// </summary>
        /// <param name="fileUri">The file URI.</param>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <returns>ReferenceDocumentFileInfo.</returns>
        private async Task<ReferenceDocumentFileInfo> RefreshFileThroughService(string fileUri, string parentFolderId)
        {
            // Re-reads one file's current state from File/RefreshFile and stores it in the cache.
            // Check-in, check-out and discard call this first so their decisions rest on the
            // service's state. On an error status it returns the cached copy, or a new empty file
            // when none is cached, with the service's ExceptionDetails attached.
            DebugLogger.LogDebug("ReferenceDocumentController.RefreshFileThroughService(): Start");

            ReferenceDocumentFileInfo fileInfo = null;
            if (string.IsNullOrEmpty(parentFolderId))
            {
                DebugLogger.LogDebug("Parent folder id should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.RefreshFileThroughService: End");
                return fileInfo;
            }

            if (string.IsNullOrEmpty(fileUri))
            {
                DebugLogger.LogDebug("File uri should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.RefreshFileThroughService: End");
                return fileInfo;
            }

            
            DebugLogger.LogDebug(string.Format("FileUri: {0} ", fileUri));
            DebugLogger.LogDebug(string.Format("FolderUri: {0} ", parentFolderId));

            var serviceUriPath = string.Format("/File/RefreshFile");
            var serviceUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_REFERENCE_DOCUMENT_PATH, serviceUriPath);
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("folderUri", parentFolderId);
                    client.DefaultRequestHeaders.Add("fileUri", fileUri);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    var response = client.GetAsync(serviceUri).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        fileInfo = await response.Content.ReadAsAsync<ReferenceDocumentFileInfo>();
                        // CachedFileUpdate matches by Uri, so the refreshed entry replaces the old
                        // one at the head of the folder's file list. Its icon is recomputed from
                        // the new IsCheckedOut value.
                        this.CachedFileUpdate(fileInfo, parentFolderId);
                    }
                    else
                    {
                        // The cached object itself is returned here and receives ExceptionDetails.
                        // That is why the check-out and discard actions clear ExceptionDetails
                        // before answering.
                        fileInfo = this.GetCachedFile(fileUri, parentFolderId);
                        if (fileInfo == null)
                        {
                            fileInfo = new ReferenceDocumentFileInfo();
                        }

                        var exceptionInformation = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (exceptionInformation == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(exceptionInformation);
                        }

                        fileInfo.ExceptionDetails = exceptionInformation;
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ExceptionHelper.ReportException(ex));
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReferenceDocumentController.RefreshFileThroughService: End");
            return fileInfo;
        }

        /// <summary>
        /// Check out through service through service.
        /// </summary>
        /// <param name="fileUri">The file URI.</param>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <returns>ReferenceDocumentFileInfo.</returns>
        private async Task<ReferenceDocumentFileInfo> CheckOutFileThroughService(string fileUri, string parentFolderId)
        {
            // Checks out fileUri after refreshing it. If the refreshed StatusDetail is non-empty,
            // the file counts as already checked out and the service is not called. Otherwise a
            // GET to File/CheckOutFile runs with the folder and file in headers, and the returned
            // file replaces its cached entry.
            DebugLogger.LogDebug("ReferenceDocumentController.CheckOutFileThroughService(): Start");

            ReferenceDocumentFileInfo fileInfo = null;
            if (string.IsNullOrEmpty(parentFolderId))
            {
                DebugLogger.LogDebug("Parent folder id should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.CheckOutFileThroughService: End");
                return fileInfo;
            }

            if (string.IsNullOrEmpty(fileUri))
            {
                DebugLogger.LogDebug("File uri should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.CheckOutFileThroughService: End");
                return fileInfo;
            }

            DebugLogger.LogDebug(string.Format("FileUri: {0} ", fileUri));
            DebugLogger.LogDebug(string.Format("FolderUri: {0} ", parentFolderId));

            // To overcome check out of an already checked out file.
            fileInfo = this.RefreshFileThroughService(fileUri, parentFolderId).Result;
            if ((fileInfo == null)||
                (fileInfo.ExceptionDetails != null))
            {
                DebugLogger.LogDebug("File uri should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.CheckOutFileThroughService: End");
                return fileInfo;
            }

            if (!string.IsNullOrEmpty(fileInfo.StatusDetail))
            {
                // The owner is named only when StatusDetail differs from UserName by exact,
                // case-sensitive comparison. With StatusDetail 'u2' and UserName 'u1' the message
                // ends 'already checked out to u2.'. With both 'u1' it ends 'already checked
                // out.'.
                var statusDetail = (string.Equals(fileInfo.StatusDetail,UserName))? string.Empty : string.Format(" to {0}", fileInfo.StatusDetail);
                var errorMessage = string.Format("File '{0}' is already checked out{1}.", fileInfo.Name, statusDetail);
                fileInfo.ExceptionDetails = new ExceptionDetails
                    {
                        Status =
                            (int)WAStatusCode.FileCheckedOutError,
                        Details =
                            errorMessage
                    };
                DebugLogger.LogDebug(errorMessage);
                DebugLogger.LogDebug("ReferenceDocumentController.CheckOutFileThroughService: End");
                return fileInfo;
            }
            
            var serviceUriPath = string.Format("/File/CheckOutFile");
            var serviceUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_REFERENCE_DOCUMENT_PATH, serviceUriPath);
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("folderUri", parentFolderId);
                    client.DefaultRequestHeaders.Add("fileUri", fileUri);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    var response = client.GetAsync(serviceUri).Result;
                    
                    if (response.IsSuccessStatusCode)
                    {
                        fileInfo = await response.Content.ReadAsAsync<ReferenceDocumentFileInfo>();
                        this.CachedFileUpdate(fileInfo, parentFolderId);
                    }
                    else
                    {
                        // On an error status the cached file, or a new one when none is cached,
                        // carries ExceptionDetails. Its StatusDescription is chosen by status:
                        // ItemNotFound adds the refresh hint to Details, Error uses the refresh
                        // prompt, and anything else gets the check-out-failed text.
                        fileInfo = this.GetCachedFile(fileUri, parentFolderId);
                        var exceptionInformation = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (exceptionInformation == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            if (fileInfo == null)
                            {
                                fileInfo = new ReferenceDocumentFileInfo();
                            }

                            DebugLogger.LogError(exceptionInformation);
                            switch ((WAStatusCode)exceptionInformation.Status)
                            {
                                case WAStatusCode.ItemNotFound:
                                    {
                                        exceptionInformation.StatusDescription = string.Format("{0} . Refresh the folder", exceptionInformation.Details);
                                        break;
                                    }

                                case WAStatusCode.Error:
                                    {
                                        exceptionInformation.StatusDescription = CONST_MSG_REFRESH_REQUIRED;
                                        break;
                                    }

                                default:
                                    {
                                        exceptionInformation.StatusDescription = CONST_MSG_FILE_CHECKOUT_FAILED;
                                        break;
                                    }
                            }
                        }

                        fileInfo.ExceptionDetails = exceptionInformation;
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ExceptionHelper.ReportException(ex));
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReferenceDocumentController.CheckOutFileThroughService: End");
            return fileInfo;
        }

	/// <summary>
	/// Reverts a check-out through File/DiscardCheckOutFile in the same steps as check-out. It
	/// refreshes the file and returns any refresh error, then rejects a file that is not checked
	/// out. Only then does it call the service. Error statuses map to StatusDescription as in
	/// check-out, with the discard-failed text as the default.
	/// </summary>
	private async Task<ReferenceDocumentFileInfo> DiscardCheckOutFileThroughService(string fileUri, string parentFolderId)
        {
            DebugLogger.LogDebug("ReferenceDocumentController.DiscardCheckOutFileThroughService(): Start");

            ReferenceDocumentFileInfo fileInfo = null;
            if (string.IsNullOrEmpty(parentFolderId))
            {
                DebugLogger.LogDebug("Parent folder id should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.DiscardCheckOutFileThroughService: End");
                return fileInfo;
            }

            if (string.IsNullOrEmpty(fileUri))
            {
                DebugLogger.LogDebug("File uri should not be null");
                DebugLogger.LogDebug("ReferenceDocumentController.DiscardCheckOutFileThroughService: End");
                return fileInfo;
            }

            DebugLogger.LogDebug(string.Format("FileUri: {0} ", fileUri));
            DebugLogger.LogDebug(string.Format("FolderUri: {0} ", parentFolderId));

            // To overcome if invalid file uri has been passed!
            fileInfo = this.RefreshFileThroughService(fileUri,parentFolderId).Result;
            if ((fileInfo == null) ||
                (fileInfo.ExceptionDetails != null))
            {
                DebugLogger.LogDebug("Unable to find the file please refresh the folder.");
                DebugLogger.LogDebug("ReferenceDocumentController.DiscardCheckOutFileThroughService: End");
                return fileInfo;
            }

            // To overcome DiscardCheckOut when the file is not checkout to any user.
            if (!fileInfo.IsCheckedOut)
            {
                // Unlike CheckOutFileThroughService, which tests StatusDetail, this decision uses
                // the refreshed IsCheckedOut flag.
                var errorMessage = string.Format("File '{0}' is not checked out to any user", fileInfo.Name);
                fileInfo.ExceptionDetails = new ExceptionDetails
                    {
                        Status =
                            (int)WAStatusCode.
                                FileCheckedOutError,
                        Details =
                            errorMessage
                    };
                DebugLogger.LogDebug(errorMessage);
                DebugLogger.LogDebug("ReferenceDocumentController.CheckOutFileThroughService: End");
                return fileInfo;
            }


            var serviceUriPath = string.Format("/File/DiscardCheckOutFile");
            var serviceUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_REFERENCE_DOCUMENT_PATH, serviceUriPath);
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("folderUri", parentFolderId);
                    client.DefaultRequestHeaders.Add("fileUri", fileUri);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    var response = client.GetAsync(serviceUri).Result;
                    
                    if (response.IsSuccessStatusCode)
                    {
                        fileInfo = await response.Content.ReadAsAsync<ReferenceDocumentFileInfo>();
                        // On success the returned file replaces its cached entry by Uri, and its
                        // icon is recomputed from the returned IsCheckedOut value.
                        this.CachedFileUpdate(fileInfo, parentFolderId);
                    }
                    else
                    {
                        fileInfo = this.GetCachedFile(fileUri, parentFolderId);
                        var exceptionInformation = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (exceptionInformation == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            if (fileInfo == null)
                            {
                                fileInfo = new ReferenceDocumentFileInfo();
                            }

                            DebugLogger.LogError(exceptionInformation);
                            switch ((WAStatusCode)exceptionInformation.Status)
                            {
                                case WAStatusCode.ItemNotFound:
                                    {
                                        exceptionInformation.StatusDescription = string.Format("{0} . Refresh the folder", exceptionInformation.Details);
                                        break;
                                    }

                                case WAStatusCode.Error:
                                    {
                                        exceptionInformation.StatusDescription = CONST_MSG_REFRESH_REQUIRED;
                                        break;
                                    }

                                default:
                                    {
                                        exceptionInformation.StatusDescription = CONST_MSG_FILE_DISCARDCHECKOUT_FAILED;
                                        break;
                                    }
                            }
                        }

                        fileInfo.ExceptionDetails = exceptionInformation;
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ExceptionHelper.ReportException(ex));
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReferenceDocumentController.DiscardCheckOutFileThroughService: End");
            return fileInfo;
        }

        #endregion Private Methods

        #region ActionResult Methods

        /// <summary>
        /// References the document left panel partial view.
        /// </summary>
        /// <returns>ActionResult.</returns>
        public ActionResult ReferenceDocumentLeftPanelPartialView()
        {
            // Renders the partial view named after the action, without a model; the right-panel
            // action below works the same way.
            DebugLogger.LogDebug("ReferenceDocumentController.ReferenceDocumentLeftPanelPartialView: Start");
            DebugLogger.LogDebug("ReferenceDocumentController.ReferenceDocumentLeftPanelPartialView: End");
            return this.PartialView();
        }

        /// <summary>
        /// References the document right panel partial view.
        /// </summary>
        /// <returns>ActionResult.</returns>
        public ActionResult ReferenceDocumentRightPanelPartialView()
        {
            DebugLogger.LogDebug("ReferenceDocumentController.ReferenceDocumentRightPanelPartialView: Start");
            DebugLogger.LogDebug("ReferenceDocumentController.ReferenceDocumentRightPanelPartialView: End");
            return this.PartialView();
        }

        /// <summary>
        /// Uploads the file.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="folderId">The folder id.</param>
        /// <param name="overwriteFileIfExist">The overwrite file if exist.</param>
        /// <returns>Uploaded file.</returns>
        public ActionResult UploadFile(IEnumerable<HttpPostedFileBase> files, string folderId, string overwriteFileIfExist)
        {
            // Handles an upload posted from the browser. Only the first posted file is used. The
            // target folder must already be in the session cache, so the folder must have been
            // listed earlier in the session. The reply is JSON with uploadedFile, isError as the
            // string 'true' or 'false', and errorMessage, sent with content type text/plain.
            DebugLogger.LogDebug("ReferenceDocumentController.UploadFile: Start");

            var uploadedFile = new ReferenceDocumentFileInfo();
            var error = string.Empty;
            var isError = false;

            if (string.IsNullOrEmpty(folderId))
            {
                isError = true;
                error = "folder id is empty";
            }
            else if (files == null || files.Count() == 0 || files.FirstOrDefault() == null)
            {
                // A null sequence, an empty sequence, or a null first element are all rejected
                // with the same message.
                isError = true;
                error = "selected file is invalid";
            }
            else
            {
                var file = files.FirstOrDefault();

                var folder = this.GetCachedFolder(folderId);

                // GetCachedFolder only looks in the session cache. A folder that exists on the
                // service but was never listed in this session is reported as not found.
                if (folder == null)
                {
                    isError = true;
                    error = "unable to find the folder";
                }
                else if (file.ContentLength == 0 || file.ContentLength > CONST_FILE_MAX_LIMIT)
                {
                    // The size must be between 1 and 52,428,800 bytes (50 MB). A 52,428,800-byte
                    // file passes, one byte more is rejected, and so is an empty file.
                    isError = true;
                    error = "selected file should be greater than 0 and less than 50MB";
                }
                else
                {
                    // Path.GetFileName strips any client-side directory, so a browser that posts
                    // 'C:\docs\Plan.docx' yields 'Plan.docx'. The expected file id is then
                    // folderId, '/', and that name.
                    var fileName = Path.GetFileName(file.FileName);
                    var fileUri = string.Format("{0}/{1}", folderId, fileName);

                    var overwriteFile = false;
                    // bool.TryParse accepts 'true' or 'false' in any letter case. Anything else,
                    // including null, leaves overwriteFile false.
                    bool.TryParse(overwriteFileIfExist, out overwriteFile);

                    error = string.Empty;

                    var cachedInfo = this.GetCachedFile(fileUri, folderId);

                    // If the cache holds a file with that id and folder (compared
                    // case-insensitively), its stored Name is used. For example, uploading
                    // 'plan.DOCX' over a cached 'Plan.docx' keeps the stored spelling 'Plan.docx'.
                    if (cachedInfo != null)
                    {
                        if (!string.Equals(cachedInfo.Name, fileName))
                        {
                            fileName = cachedInfo.Name;
                        }
                    }

                    uploadedFile = this.UploadFileThroughService(file, fileName, folderId, overwriteFile).Result;

                    // There are three outcomes. Service error details become the message. A null
                    // result, or one without a Uri, becomes the upload-failed text and
                    // uploadedFile is set to null. Otherwise the upload counts as done and its Uri
                    // is logged.
                    if (uploadedFile != null
                        && uploadedFile.ExceptionDetails != null)
                    {
                        isError = true;
                        error = uploadedFile.ExceptionDetails.Details;
                        DebugLogger.LogDebug(error);
                    }
                    else if (uploadedFile == null
                             || string.IsNullOrEmpty(uploadedFile.Uri))
                    {
                        uploadedFile = null;
                        isError = true;
                        error = string.Format(CONST_MSG_FILE_UPLOAD_FAILED, fileName);
                        DebugLogger.LogDebug(error);
                    }
                    else
                    {
                        isError = false;
                        error = string.Empty;
                        DebugLogger.LogDebug("file uploaded having uri: " + uploadedFile.Uri);
                    }
                }
            }

            DebugLogger.LogDebug("ReferenceDocumentController.UploadFile: End");
            return this.Json(new { uploadedFile, isError = isError ? "true" : "false", errorMessage = error }, "text/plain", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Checks the in file.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="fileId">The file id.</param>
        /// <param name="folderId">The folder id.</param>
        /// <returns>Checked in file.</returns>
        public ActionResult CheckInFile(IEnumerable<HttpPostedFileBase> files, string fileId, string folderId)
        {
            // Validates a check-in and delegates to CheckInFileThroughService. A telemetry event
            // is recorded before validation, so rejected requests are counted too. The folder and
            // the file must both be in the session cache. The posted file must be 1 to 52,428,800
            // bytes and must carry the cached file's name.
            DebugLogger.LogDebug("ReferenceDocumentController.CheckInFile: Start");

            ReferenceDocumentFileInfo checkInedFile = null;
            var errorMsg = string.Empty;
            var isError = false;
	     MvcApplication.AppInsights.TrackEvent("SOL Check In File", new Dictionary<string, string> { { "Module", "SmartOfficeLibrary" } });

            if (string.IsNullOrEmpty(folderId))
            {
                isError = true;
                errorMsg = "Folder id is empty";
            }
            else if (string.IsNullOrEmpty(fileId))
            {
                isError = true;
                errorMsg = "Selected file id is empty";
            }
            else if (files == null || files.Count() == 0 || files.FirstOrDefault() == null)
            {
                isError = true;
                errorMsg = "File to be check inis invalid";
            }
            else
            {
                var file = files.FirstOrDefault();

                var folder = this.GetCachedFolder(folderId);
                // GetCachedFile compares fileId with each cached file's ID and folderId with its
                // ParentID, both case-insensitively, inside the Files of the cached folder.
                var fileToBeChecked = this.GetCachedFile(fileId, folderId);

                var checkInFileName = Path.GetFileName(file.FileName);

                if (folder == null)
                {
                    isError = true;
                    errorMsg = "Unable to find the folder";
                }
                else if (fileToBeChecked == null)
                {
                    isError = true;
                    errorMsg = "Unable to find the file";
                }
                else if (file.ContentLength == 0 || file.ContentLength > CONST_FILE_MAX_LIMIT)
                {
                    isError = true;
                    errorMsg = "Selected file should be greater than 0 and less than 50MB";
                }
                else if (string.IsNullOrEmpty(checkInFileName)
                         || string.Compare(checkInFileName, fileToBeChecked.Name, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    // The name test ignores case under the current culture. 'spec.DOCX' is
                    // accepted for a cached 'Spec.docx', while 'Spec (1).docx' is rejected with a
                    // message naming the expected file.
                    isError = true;
                    errorMsg = "Please select a file with name '" + fileToBeChecked.Name + "' to check in";
                }
                else
                {
                    // The service call refreshes the file first, so a check-in can still fail
                    // there even though every local check has passed.
                    checkInedFile = this.CheckInFileThroughService(file, checkInFileName, fileId, folderId).Result;
                    if (checkInedFile != null
                        && checkInedFile.ExceptionDetails != null)
                    {
                        isError = true;
                        errorMsg = checkInedFile.ExceptionDetails.Details;
                        DebugLogger.LogDebug(errorMsg);
                    }
                    else if (checkInedFile == null
                             || string.IsNullOrEmpty(checkInedFile.Uri))
                    {
                        checkInedFile = null;
                        isError = true;
                        errorMsg = string.Format(CONST_MSG_FILE_CHECKEDIN_FAILED, checkInFileName);
                        DebugLogger.LogDebug(errorMsg);
                    }
                    else
                    {
                        isError = false;
                        errorMsg = string.Empty;
                        DebugLogger.LogDebug(string.Format("file \"{0}\" checked in", checkInFileName));
                    }
                }
            }

            DebugLogger.LogDebug("ReferenceDocumentController.CheckInFile: End");
            return this.Json(new { checkInedFile, isError = isError ? "true" : "false", errorMessage = errorMsg }, "text/plain", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="fileId">The file id.</param>
        /// <param name="folderId">The folder id.</param>
        /// <returns>Deleted file.</returns>
        public ActionResult DeleteFile(string fileId, string folderId)
        {
            // Deletes a file and answers with fileId, parentFolderId, isError and errorMessage. On
            // success, errorMessage carries a confirmation text that includes the file id.
            DebugLogger.LogDebug("ReferenceDocumentController.DeleteFile: Start");

            var error = string.Empty;
            var isError = false;

            if (string.IsNullOrEmpty(folderId))
            {
                isError = true;
                error = "folder id is empty";
            }
            else if (string.IsNullOrEmpty(fileId))
            {
                isError = true;
                error = "file id is empty";
            }
            else
            {
                // DeleteFileThroughService answers with the cached parent folder. A null result,
                // whether from an uncached folder or a call that threw, produces the generic
                // delete-failed text.
                var folder = this.DeleteFileThroughService(fileId, folderId).Result;
                if (folder == null)
                {
                    isError = true;
                    error = CONST_MSG_FILE_DELETE_FAILED;
                    DebugLogger.LogDebug(error);
                }
                else if (folder.ExceptionDetails != null)
                {
                    isError = true;
                    error = folder.ExceptionDetails.Details;
                    DebugLogger.LogDebug(error);
                }
                else
                {
                    isError = false;
                    error = "File deleted successfully having uri: " + fileId;
                    DebugLogger.LogDebug(error);
                }

                // The folder here is the session cache entry. Its ExceptionDetails is cleared
                // after the message has been copied, so the error does not stay attached to the
                // cached folder and show up in later requests that read it.
                if (isError && folder != null
                    && folder.ExceptionDetails != null)
                {
                    folder.ExceptionDetails = null;
                }
            }

            DebugLogger.LogDebug("ReferenceDocumentController.DeleteFile: End");
            return this.Json(new { fileId = fileId, parentFolderId = folderId, isError = isError ? "true" : "false", errorMessage = error }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Checks out file.
        /// </summary>
        /// <param name="fileId">The file id.</param>
        /// <param name="folderId">The folder id.</param>
        /// <returns>ActionResult.</returns>
        public ActionResult CheckOutFile(string fileId, string folderId)
        {
            // Checks out a file and answers with the file state under the key checkOutEdFile, plus
            // isError and errorMessage. A telemetry event is recorded before the ids are
            // validated.
            DebugLogger.LogDebug("ReferenceDocumentController.CheckOutFile: Start");

            ReferenceDocumentFileInfo fileInfo = null;
            var error = string.Empty;
            var isError = false;

            DebugLogger.LogDebug(string.Format("parentFolderUri: {0} \r\n fileUri: {1}", folderId, fileId));
	     MvcApplication.AppInsights.TrackEvent("SOL Check Out File", new Dictionary<string, string> { { "Module", "SmartOfficeLibrary" } });
            if (string.IsNullOrEmpty(folderId))
            {
                isError = true;
                error = "Folder id is empty";
            }
            else if (string.IsNullOrEmpty(fileId))
            {
                isError = true;
                error = "File id is empty";
            }
            else
            {
                // The result may be the cached file object itself. The error details copied into
                // the message are cleared below for the same reason as in DeleteFile.
                fileInfo = this.CheckOutFileThroughService(fileId, folderId).Result;
                if (fileInfo == null)
                {
                    isError = true;
                    error = CONST_MSG_FILE_CHECKOUT_FAILED;
                    DebugLogger.LogDebug(error);
                }
                else if (fileInfo.ExceptionDetails != null)
                {
                    isError = true;
                    error = fileInfo.ExceptionDetails.Details;
                    DebugLogger.LogDebug(error);
                }
                else
                {
                    isError = false;
                    error = "File checkedOut successfully";
                    DebugLogger.LogDebug(error);
                }

                // Clearing here removes the error from the cached file entry as well, so a later
                // listing or check-out attempt does not see a leftover error.
                if (isError && fileInfo != null
                    && fileInfo.ExceptionDetails != null)
                {
                    fileInfo.ExceptionDetails = null;
                }
            }

            DebugLogger.LogDebug("ReferenceDocumentController.CheckOutFile: End");
            // Check-out and discard both reply under the key checkOutEdFile, with the file's state
            // after the call and its error details removed.
            return this.Json(new { checkOutEdFile = fileInfo, isError = isError ? "true" : "false", errorMessage = error }, JsonRequestBehavior.AllowGet);
        }

	/// <summary>
	/// Discards a check-out through DiscardCheckOutFileThroughService. It follows CheckOutFile's
	/// validation and reply shape and also clears the cached error details, but records no
	/// telemetry event.
	/// </summary>
	public ActionResult DiscardCheckOutFile(string fileId, string folderId)
        {
            DebugLogger.LogDebug("ReferenceDocumentController.DiscardCheckOutFile: Start");

            ReferenceDocumentFileInfo fileInfo = null;
            var error = string.Empty;
            var isError = false;

            DebugLogger.LogDebug(string.Format("parentFolderUri: {0} \r\n fileUri: {1}", folderId, fileId));
            if (string.IsNullOrEmpty(folderId))
            {
                isError = true;
                error = "Folder id is empty";
            }
            else if (string.IsNullOrEmpty(fileId))
            {
                isError = true;
                error = "File id is empty";
            }
            else
            {
                fileInfo = this.DiscardCheckOutFileThroughService(fileId, folderId).Result;
                if (fileInfo == null)
                {
                    isError = true;
                    error = CONST_MSG_FILE_DISCARDCHECKOUT_FAILED;
                    DebugLogger.LogDebug(error);
                }
                else if (fileInfo.ExceptionDetails != null)
                {
                    isError = true;
                    error = fileInfo.ExceptionDetails.Details;
                    DebugLogger.LogDebug(error);
                }
                else
                {
                    isError = false;
                    error = "File is discard check out successfully";
                    DebugLogger.LogDebug(error);
                }

                if (isError && fileInfo != null
                    && fileInfo.ExceptionDetails != null)
                {
                    fileInfo.ExceptionDetails = null;
                }
            }

            DebugLogger.LogDebug("ReferenceDocumentController.DiscardCheckOutFile: End");
            return this.Json(new { checkOutEdFile = fileInfo, isError = isError ? "true" : "false", errorMessage = error }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Creates the folder.
        /// </summary>
        /// <param name="folderName">Name of the folder.</param>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <returns>ActionResult.</returns>
        [HttpPost]
        public ActionResult CreateFolder(string folderName, string parentFolderId)
        {
            // Creates a folder under parentFolderId for a POST request. The name is trimmed first,
            // so '  Drafts ' becomes 'Drafts' and a name of only spaces counts as missing. The
            // parent must be in the session cache. When the parent's children have been fetched,
            // an existing child with exactly the same name is reported without calling the
            // service.
            DebugLogger.LogDebug("ReferenceDocumentController.CreateFolder: Start");

            ReferenceDocumentFolderInfo parentFolder = null;
            ReferenceDocumentFolderInfo folder = null;
            folderName = string.IsNullOrEmpty(folderName) ? string.Empty : folderName.Trim();
            if (string.IsNullOrEmpty(parentFolderId)
                || string.IsNullOrEmpty(folderName))
            {
                DebugLogger.LogDebug("ReferenceDocumentController.CreateFolder: End");
                // These early replies carry the error text under error, a different shape from the
                // folder object returned on success. They are sent without AllowGet, which this
                // POST-only action does not need.
                return this.Json(new { isError = false, error = "Invalid parameters received" });
            }

            parentFolder = this.GetCachedFolder(parentFolderId);
            if (parentFolder == null)
            {
                DebugLogger.LogDebug("ReferenceDocumentController.CreateFolder: End");
                return this.Json(new { isError = false, error = "parent folder is unavaliable" });
            }

            // The cache is checked only for a parent whose IsFoldersFetched flag is set. Otherwise
            // the existence probe inside CreateFolderThroughService decides whether the folder
            // exists.
            if (parentFolder.IsFoldersFetched)
            {
                var folders = this.GetCachedFolderCollection(parentFolderId);
                if (folders != null
                    && folders.Count > 0)
                {
                    // The comparison is exact and case-sensitive, so 'Drafts' and 'drafts' count
                    // as different names here.
                    folder = folders.FirstOrDefault(x => string.Equals(x.Name, folderName));
                }
            }

            if (folder == null)
            {
                folder = this.CreateFolderThroughService(folderName, parentFolderId).Result;
                // A null result means the service could not be reached or answered with no body.
                if (folder == null)
                {
                    DebugLogger.LogDebug("ReferenceDocumentController.CreateFolder: End");
                    return this.Json(new { folder = string.Empty, error = string.Format(CONST_NEW_FOLDER_ERROR, folderName) });
                }

                if (folder.ExceptionDetails != null)
                {
                    var error = folder.ExceptionDetails.Status;
                    var errorMsg = folder.ExceptionDetails.Details;
                    DebugLogger.LogDebug("ReferenceDocumentController.CreateFolder: End");
                    // A FolderOrFileError, which the existence probe sets, is returned as the
                    // folder object itself so the client receives Status and Details. Other errors
                    // are reduced to a message. When Details is empty, that message is
                    // CONST_NEW_FOLDER_ERROR filled with the parent's name.
                    if (error == (int)WAStatusCode.FolderOrFileError)
                    {
                        return this.Json(folder, JsonRequestBehavior.AllowGet);
                    }

                    folder.ExceptionDetails = null;

                    return this.Json(new { folder = string.Empty, error = string.IsNullOrEmpty(errorMsg) ? string.Format(CONST_NEW_FOLDER_ERROR, parentFolder.Name) : errorMsg });
                }
            }
            else
            {
                DebugLogger.LogDebug("ReferenceDocumentController.CreateFolder: End");
                return this.Json(new { folder = string.Empty, error = string.Format("Folder with name \"{0}\" already exist.", folderName) });
            }

            DebugLogger.LogDebug("ReferenceDocumentController.CreateFolder: End");
            // Success returns the created folder as JSON. It is the same object that was added to
            // the cached parent's children.
            return this.Json(folder, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Gets the folder collection.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="refreshFolderHierarchy">if set to <c>true</c> [refresh folder hierarchy].</param>
        /// <returns>JsonResult.</returns>
        public ActionResult GetFolderCollection(string id, bool refreshFolderHierarchy)
        {
            // Supplies the child folders of id for the folder tree. With no id it loads the
            // library root and answers with a one-item list holding the root. With
            // refreshFolderHierarchy it reloads from the service. Otherwise it serves the cache,
            // calling the service only when the folder is not cached or has children that were
            // never fetched. Children are then read from the session cache, where SetCachedFolder
            // stored them as separate entries.
            DebugLogger.LogDebug("ReferenceDocumentController.GetFolderCollection: Start");

            ReferenceDocumentFolderInfoCollection folgerColl = null;
            ReferenceDocumentFolderInfo folder = null;
            var folderName = string.Empty;

            if (string.IsNullOrEmpty(id))
            {
                folder = this.GetLibraryFromService(ModernLibraries.ReferenceDocument).Result;
            }
            else if (refreshFolderHierarchy)
            {
                var folderInfo = this.GetCachedFolder(id);
                if (folderInfo != null)
                {
                    // GetEnumDescription gives the enum member's Description attribute text, or
                    // its name when there is none. A folder whose parentID equals that text,
                    // ignoring case, sits directly under the library. Refreshing such a folder
                    // reloads the whole library instead of just that folder.
                    var libraryName = this.GetEnumDescription(ModernLibraries.ReferenceDocument);
                    if (!string.IsNullOrEmpty(libraryName)
                        && string.Compare(folderInfo.parentID, libraryName, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        folder = this.GetLibraryFromService(ModernLibraries.ReferenceDocument).Result;
                    }
                    else
                    {
                        // folderName only feeds the not-found message and ends with a space.
                        // 'Specs ' gives 'The folder Specs  doesnot exist on server'. If the
                        // folder is not cached in refresh mode, folder stays null and the name
                        // part is blank.
                        folderName = folderInfo.Name + " ";
                        folder = this.RefreshFolderItemsFromService(id, folderInfo.parentID).Result;
                    }
                }
            } 
            else
            {
                folder = this.GetCachedFolder(id);
                // A cached folder can still hold ExceptionDetails from an earlier failure.
                // Clearing it stops that old error from being reported for this cached read.
                if (folder != null) folder.ExceptionDetails = null;
                if (folder == null
                    || (!folder.IsFoldersFetched && folder.hasChildren))
                {
                    // This is reached only for an uncached folder or one with unfetched children.
                    // The cached parentID is forwarded when there is one; otherwise the request
                    // sends an empty pUri.
                    var parentUri = folder == null ? null : folder.parentID;

                    folder = this.GetFolderWithItemsFromService(id, parentUri).Result;
                }
            }

            var error = string.Empty;
            // hasError starts true and is cleared only in the two success branches below.
            var hasError = true;
            if (folder == null)
            {
                error = string.IsNullOrEmpty(id) ? "Unable to retrieve Document Management root folder" : string.Format(CONST_MSG_FOLDR_NOT_EXISTS,folderName);
            }
            else if (folder.ExceptionDetails != null)
            {
                var exception = folder.ExceptionDetails;
                error = string.IsNullOrEmpty(exception.Details) ? CONST_MSG_FAILED_SOME_ERROR : exception.Details;
            } 
            else
            {
                if (string.IsNullOrEmpty(id))
                {
                    folgerColl = new ReferenceDocumentFolderInfoCollection();
                    folgerColl.Add(folder);
                    hasError = false;
                }
                else
                {
                    // For a non-root id the children come from the cache, not from the returned
                    // folder, because SetCachedFolder has already stored them flat, keyed by
                    // parentID. With no cached children the result is null, which becomes an empty
                    // list below without any error.
                    folgerColl = this.GetCachedFolderCollection(id);
                    hasError = false;
                }
            }

            if (folgerColl != null)
            {
                // Folders are sorted by Name, ordinal and case-insensitive, so 'alpha', 'Beta' and
                // 'gamma' come out in that order whatever their case.
                folgerColl.Sort((folder1, folder2) => string.Compare(folder1.Name, folder2.Name, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                folgerColl = new ReferenceDocumentFolderInfoCollection();
            }

            DebugLogger.LogDebug("ReferenceDocumentController.GetFolderCollection: End");
            if (hasError)
            {
                // The error goes into ModelState with an empty key. Kendo's ToDataSourceResult
                // turns that into a result whose Errors member carries the message.
                this.ModelState.AddModelError(string.Empty, error);
                var data = this.ModelState.ToDataSourceResult();
                return this.Json(data, JsonRequestBehavior.AllowGet);
            }

            // Success is wrapped in an object with a folgerColl property, so the client reads the
            // list under that name.
            return this.Json(new { folgerColl }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Gets the files from folder.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>JsonResult.</returns>
        public JsonResult GetFilesFromFolder(string id)
        {
            // Returns a folder's files sorted by name. An empty id gives the library root's files.
            // Otherwise it uses the cached folder's Files, loading the folder from the service
            // only when it is not cached. A cached folder whose files were never fetched is
            // answered with its Files as they stand, or with an empty list when Files is null.
            DebugLogger.LogDebug("ReferenceDocumentController.GetFilesFromFolder: Start");

            ReferenceDocumentFileInfoCollection fileInfoCollection = null;
            ReferenceDocumentFolderInfo folder = null;
            if (string.IsNullOrEmpty(id))
            {
                folder = this.GetLibraryFromService(ModernLibraries.ReferenceDocument).Result;
                if (folder != null)
                {
                    fileInfoCollection = folder.Files;
                }
            }
            else
            {
                folder = this.GetCachedFolder(id);
                if (folder == null)
                {
                    // folder is null in this branch, so parentUri is null and the request sends an
                    // empty pUri.
                    var parentUri = folder == null ? null : folder.parentID;

                    folder = this.GetFolderWithItemsFromService(id, parentUri).Result;
                    if (folder != null)
                    {
                        fileInfoCollection = folder.Files;
                    }
                }
                else
                {
                    fileInfoCollection = folder.Files;
                }
            }

            if (fileInfoCollection != null)
            {
                // Sort works in place, so when the list came from the cache, the cached folder's
                // Files are reordered as well.
                fileInfoCollection.Sort((file1, file2) => string.Compare(file1.Name, file2.Name, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                fileInfoCollection = new ReferenceDocumentFileInfoCollection();
            }

            DebugLogger.LogDebug("ReferenceDocumentController.GetFilesFromFolder: End");
            return this.Json(fileInfoCollection, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Views the reference document.
        /// </summary>
        /// <returns>ActionResult.</returns>
        public ActionResult ViewReferenceDocument()
        {
            // Renders the main library page after a feature check. It sets SelectedTab and passes
            // the server, collection, project and library values to the view through ViewBag.
            DebugLogger.LogDebug("ReferenceDocumentController.ViewReferenceDocument(): Start");

            // Access needs either the testing-only configuration state or the
            // "torneTo.Web.SmartOfficeLibrary" entry in AllowedFeatures.
            if (!CommonUtility.HasConfigurationState(ConfigurationStateFields.EnableFeaturePageForTestingOnly)
                &&  !AllowedFeatures.Contains("torneTo.Web.SmartOfficeLibrary"))
            {
                // A denied request is redirected to the ErrorExPartial action of ErrorPage in the
                // root area, with the message passed as param.
                return RedirectToAction("ErrorExPartial", "ErrorPage", new { area = "", header = string.Empty, param = "You are not authorized to access this feature." });
            }

	     // The tab-selection telemetry event is recorded only after the access check has passed.
	     MvcApplication.AppInsights.TrackEvent("SOL Tab Selection", new Dictionary<string, string> { { "Module", "SmartOfficeLibrary" } });

            // SelectedTab gets the pipe-delimited tab string, the same assignment SetSelectedTab
            // makes. ProjectTfsWebAccess joins the server address, the collection name and the
            // project name with '/' between each.
            SelectedTab = CONST_REF_DOC_TAB_STRING;
            this.ViewBag.ServerUrl = this.TfsServerURL;
            this.ViewBag.CollectionName = this.ProjectCollectionName;
            this.ViewBag.ProjectName = this.ProjectName;
            this.ViewBag.ProjectTfsWebAccess = this.TfsServerURL + "/" + this.ProjectCollectionName + "/" + ProjectName;
            this.ViewBag.Library = ModernLibraries.ReferenceDocument;
            DebugLogger.LogDebug("ReferenceDocumentController.ViewReferenceDocument(): End");
            return this.View();
        }

        /// <summary>
        /// Refreshes the reference document.
        /// </summary>
        /// <returns>JsonResult.</returns>
        public JsonResult RefreshReferenceDocument()
        {
            // Reloads the library root from the service and reports the outcome as JSON with
            // isError as a boolean. When a Session "ExceptionValue" entry is present, it is taken
            // as an Exception and its Message is returned as the error. That check runs before the
            // folder result is examined.
            DebugLogger.LogDebug("ReferenceDocumentController.RefreshReferenceDocument(): Start");
            ReferenceDocumentFolderInfo folder = null;

            folder = this.GetLibraryFromService(ModernLibraries.ReferenceDocument).Result;
            if (this.Session["ExceptionValue"] != null)
            {
                DebugLogger.LogDebug("ReferenceDocumentController.RefreshReferenceDocument(): Start");
                return this.Json(new { isError = true, error = (this.Session["ExceptionValue"] as Exception).Message }, JsonRequestBehavior.AllowGet);
            }

            // A null folder, or one carrying ExceptionDetails, produces a fixed error text instead
            // of the service's details.
            if (folder == null || folder.ExceptionDetails != null)
            {
                DebugLogger.LogDebug("ReferenceDocumentController.RefreshReferenceDocument(): Start");
                return this.Json(new { isError = true, error = "Unable to get baselines from the server." }, JsonRequestBehavior.AllowGet);
            }

            this.SetCachedFolder(folder);

            DebugLogger.LogDebug("ReferenceDocumentController.RefreshReferenceDocument(): Start");
            return this.Json(new { isError = false, error = "Success" }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Populates the reference document files.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="id">The id.</param>
        /// <returns>JsonResult.</returns>
        public ActionResult PopulateReferenceDocumentFiles([DataSourceRequest] DataSourceRequest request, string id)
        {
            // Provides grid data for the files of folder id, shaped by Kendo's DataSourceRequest
            // for paging, sorting and filtering. Cached Files are used once IsFilesFetched is set.
            // Otherwise the folder is loaded from the service, with an empty parent when it is not
            // cached. An empty id gives an empty grid.
            DebugLogger.LogDebug("ReferenceDocumentController.PopulateReferenceDocumentFiles: Start");
            DebugLogger.LogDebug(string.Format("folder ID: {0}", id));

            ReferenceDocumentFolderInfo folder = null;
            ReferenceDocumentFileInfoCollection folderCollection = null;

            if (!string.IsNullOrEmpty(id))
            {
                folder = this.GetCachedFolder(id);
                if (folder == null
                    || !folder.IsFilesFetched)
                {
                    var parentUri = folder == null ? string.Empty : folder.parentID;

                    folder = this.GetFolderWithItemsFromService(id, parentUri).Result;
                    if (folder != null)
                    {
                        folderCollection = folder.Files;
                    }
                }
                else
                {
                    folderCollection = folder.Files;
                }
            }

            if (folderCollection == null)
            {
                folderCollection = new ReferenceDocumentFileInfoCollection();
            }
            else
            {
                // The name sort runs before ToDataSourceResult, which then applies any sort,
                // filter and page from the grid request on top of it.
                folderCollection.Sort((file1, file2) => string.Compare(file1.Name, file2.Name, StringComparison.OrdinalIgnoreCase));
            }

            DataSourceResult result = folderCollection.ToDataSourceResult(request);
            JsonResult jResult = this.Json(result, JsonRequestBehavior.AllowGet);
            // Setting MaxJsonLength to int.MaxValue lifts the JavaScriptSerializer default of
            // 2,097,152 characters. Without it, a large listing would fail to serialize.
            jResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug("ReferenceDocumentController.PopulateReferenceDocumentFiles: End");
            return jResult;
        }

        /// <summary>
        /// Populates the reference document.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>ActionResult.</returns>
        public ActionResult PopulateReferenceDocument([DataSourceRequest] DataSourceRequest request)
        {
            // Provides grid data for the files directly in the library root. A Session
            // "ExceptionValue" entry turns the reply into a JavaScript result that sends the
            // browser to ErrorEx on ErrorPage. A null folder returns null, which MVC turns into an
            // empty response.
            DebugLogger.LogDebug("ReferenceDocumentController.PopulateReferenceDocument: Start");
            ReferenceDocumentFolderInfo folder = null;
            ModernLibraries library = ModernLibraries.ReferenceDocument;
            folder = this.GetLibraryFromService(library).Result;
            if (this.Session["ExceptionValue"] != null)
            {
                DebugLogger.LogDebug("ReferenceDocumentController.PopulateReferenceDocument: End");
                return this.JavaScript("window.location.href = '" + this.Url.Action("ErrorEx", "ErrorPage") + "';");
            }

            if (folder == null)
            {
                DebugLogger.LogDebug("ReferenceDocumentController.PopulateReferenceDocument: End");
                return null;
            }

            // On success GetLibraryFromService has already cached the folder, so this call writes
            // it to the head of the cache again.
            this.SetCachedFolder(folder);
            // A failed load leaves Files null; an empty grid is returned in that case.
            DataSourceResult result_child = (folder.Files ?? new ReferenceDocumentFileInfoCollection()).ToDataSourceResult(request);
            JsonResult jResult_child = this.Json(result_child, JsonRequestBehavior.AllowGet);
            jResult_child.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug("ReferenceDocumentController.PopulateReferenceDocument: End");
            return jResult_child;
        }

        /// <summary>
        /// Populates the reference document files.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>ActionResult.</returns>
        public ActionResult PopulateReferenceDocumentFiles_([DataSourceRequest] DataSourceRequest request)
        {
            // Same pattern as PopulateReferenceDocument, but the rows come from the library's flat
            // Files endpoint through GetFilesCollection. An error status there gives a null list
            // and so an empty response.
            DebugLogger.LogDebug("ReferenceDocumentController.PopulateReferenceDocument: Start");
            ReferenceDocumentFileInfoCollection folderCol = null;
            ModernLibraries library = ModernLibraries.ReferenceDocument;
            folderCol = this.GetFilesCollection(library).Result;
            if (this.Session["ExceptionValue"] != null)
            {
                DebugLogger.LogDebug("ReferenceDocumentController.PopulateReferenceDocument: End");
                return this.JavaScript("window.location.href = '" + this.Url.Action("ErrorEx", "ErrorPage") + "';");
            }

            if (folderCol == null)
            {
                DebugLogger.LogDebug("ReferenceDocumentController.PopulateReferenceDocument: End");
                return null;
            }

            DataSourceResult result_child = folderCol.ToDataSourceResult(request);
            JsonResult jResult_child = this.Json(result_child, JsonRequestBehavior.AllowGet);
            jResult_child.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug("ReferenceDocumentController.PopulateReferenceDocument: End");
            return jResult_child;
        }

        /// <summary>
        /// Indexes this instance.
        /// </summary>
        /// <returns>ActionResult.</returns>
        public ActionResult Index()
        {
            // Renders the Index view with no model.
            return this.View();
        }
        #endregion ActionResult Methods

        /// <summary>
        /// Sets the selected tab.
        /// </summary>
        public void SetSelectedTab()
        {
            // Lets other code set SelectedTab to this library's tab without rendering the page.
            SelectedTab = CONST_REF_DOC_TAB_STRING;
        }

        #region private methods

        /// <summary>
        /// Gets the enum description.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>System.String.</returns>
        private string GetEnumDescription(Enum value)
        {
            // Reads the DescriptionAttribute from the enum member's field through reflection and
            // falls back to the member name. For example, a member marked [Description("Docs")]
            // yields 'Docs', and an unmarked member yields its own name.
            string description = string.Empty;
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes == null || attributes.Length == 0)
            {
                description = value.ToString();
            }
            else
            {
                description = attributes[0].Description;
            }

            return description;
        }

        /// <summary>
        /// Sets the cached folder.
        /// </summary>
        /// <param name="folderInfo">The folder information.</param>
        /// <returns>System.Boolean.</returns>
        /// <remarks>
        /// reset the folder hierarchy at top most
        /// </remarks>
        private bool SetCachedFolder(ReferenceDocumentFolderInfo folderInfo)
        {
            // Puts a folder at the head of the session folder cache, a flat list where every
            // folder is a separate entry linked to its parent by parentID. The folder's file icons
            // are set first. An entry with the same id and parentID is replaced, and cached direct
            // children are dropped. When the folder came with fetched children, those are re-added
            // one at a time as their own entries. Returns false and changes nothing when
            // ProjectName is empty or the folder has no id.
            DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFolder: Start");

            var isSet = false;
            if (string.IsNullOrEmpty(this.ProjectName))
            {
                DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFolder: End");
                return isSet;
            }

            if (folderInfo == null || string.IsNullOrEmpty(folderInfo.id))
            {
                DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFolder: End");
                return isSet;
            }

            ReferenceDocumentFolderInfoCollection folders = null;
            // Children are detached before the folder is stored, so the cached entry holds no
            // nested list. GetCachedFolderCollection later rebuilds the list from entries whose
            // parentID matches.
            if (folderInfo.IsFoldersFetched && folderInfo.hasChildren)
            {
                folders = folderInfo.Folders;
                folderInfo.Folders = null;
            }
            
            var existingFolderColl = this.CachedSessionFolders;
            // Files is indexed up to FilesCount, so FilesCount is expected to match the number of
            // entries in Files.
            for (int i = 0; i < folderInfo.FilesCount; i++)
            {
                this.SetIconAganistFileType(folderInfo.Files[i]);
            }

            if (existingFolderColl == null)
            {
                existingFolderColl = new ReferenceDocumentFolderInfoCollection();
                existingFolderColl.Add(folderInfo);
                isSet = true;
            }
            else
            {
                var id = folderInfo.id;
                var parentId = folderInfo.parentID;

                // Both id and parentID must match, ignoring case, for the old entry to be
                // replaced. An entry with the same id under a different parent stays in the list.
                var _index = existingFolderColl.FindIndex((item) => { return item.id.Equals(id, StringComparison.InvariantCultureIgnoreCase) && item.parentID.Equals(parentId, StringComparison.InvariantCultureIgnoreCase); });

                if (_index >= 0)
                {
                    existingFolderColl.RemoveAt(_index);
                }

                // Direct children are dropped before the detached list is re-added, so a folder
                // re-fetched with fewer children leaves no stale child entries behind. Worked
                // order: storing L with fetched children A and B puts L at the front, then A and B
                // are each inserted at index 0, so the list begins B, A, L.
                existingFolderColl.RemoveAll(item => (!string.IsNullOrEmpty(item.parentID) && item.parentID.Equals(id, StringComparison.InvariantCultureIgnoreCase)));
                existingFolderColl.Insert(0, folderInfo);
                isSet = true;
            }

            // The list is written back to Session so a newly created collection is stored under
            // the key.
            this.CachedSessionFolders = existingFolderColl;

            if (isSet
                && folders != null)
            {
                // Children go through SetCachedFolder one by one after the parent is stored. A
                // child that has its own fetched children recurses down in the same way.
                this.SetCachedFolderCollection(folders);
            }

            DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFolder: End");
            return isSet;
        }

        /// <summary>
        /// Sets the icon aganist file type.
        /// </summary>
        /// <param name="fileInfo">The file information.</param>
        /// <returns>System.Boolean.</returns>
        private bool SetIconAganistFileType(ReferenceDocumentFileInfo fileInfo)
        {
            // Sets fileInfo.imageUrl to a relative icon path chosen by the lower-cased extension
            // of Name, using the CheckOut variant when IsCheckedOut is set. Every case, including
            // the default, assigns a path, so the method returns true whenever the file and its
            // name are present. Example: 'Plan.DOCX' checked out gives '.docx' and
            // WordCheckout.ico.
            DebugLogger.LogDebug("ReferenceDocumentController.SetFileTypeIcon: Start");

            var isSet = false;
            if (fileInfo == null
                || string.IsNullOrEmpty(fileInfo.Name))
            {
                DebugLogger.LogDebug("file/file name is null or empty");
                DebugLogger.LogDebug("ReferenceDocumentController.SetFileTypeIcon: End");
                return isSet;
            }

            string extension = string.Empty;
            string imageUrl = string.Empty;
            // Path.HasExtension is false for names such as 'README' or 'notes.'. The extension
            // then stays empty and the default case gives File.ico, or check-out.ico when the file
            // is checked out.
            if (Path.HasExtension(fileInfo.Name))
            {
                extension = Path.GetExtension(fileInfo.Name).ToLower();
            }

	     var isCheckedOut = fileInfo.IsCheckedOut; 	    
            switch (extension)
            {
                case ".pdf":
                        imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/PDFCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/PDF.ico";
                        break;

                case ".jpg":
                        imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/JpegCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/Jpg.ico";
                        break;

                case ".png":
                case ".gif":
                case ".bmp":
                        imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/PNG2Checkout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/Png2.ico";
                        break;

                case ".doc":
                case ".docx":
			imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/WordCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/Word.ico";
                        break;

                case ".dot":
                case ".dotx":
                case ".dotm":
                        imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/WordTemplateCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/WordTemplate.ico";
                        break;
                        
                case ".accdb":
                    imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/AccessCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/Access.ico";
                    break;

                case ".accdt":
                    imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/accdt.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/Access.ico";
                    break;

                case ".xls":
                case ".xlsx":
                case ".xlsm":
                case ".xslt":
                        imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/ExcelTemplateCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/ExcelTemplate.ico";
                        break;

                case ".xltx":
                case ".xltm":
                case ".xlt":
                    imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/ExcelCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/Excel.ico";
                        break;

                case ".ppt":
                case ".pps":
                case ".pot":
                case ".pptx":
                case ".ppa":
                case ".ppsm":
                case ".potm":
                case ".potx":
                        imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/PowerPointCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/PowerPoint.ico";
                        break;

                case ".vdx":
                case ".vsd":
                case ".vsdx":
                case ".vdw":
                case ".vss":
                case ".vst":
                case ".vstm":
                case ".vsx":
                case ".vtx":
                        imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/VisioCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/visio.ico";
                        break;

                case ".txt":
                    imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/NotepadCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/Notepad.ico";
                        break;

                case ".one":
                    imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/OneNoteCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/OneNote.ico";
                        break;

                case ".msg":
                case ".eml":
                        imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/OutLook-MessageCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/OutLook-Message.ico";
                        break;

                case ".vlc":
                    imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/WindowsMediaPlayerCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/Windows-Media-Player.ico";
                        break;

                case ".wmv":
                case ".mp3":
                case ".mp4":
                        imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/Windows-Media-Player2Checkout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/Windows-Media-Player2.ico";
                        break;

                case ".xml":
                    imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/XMLCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/XML.ico";
                        break;

                case ".xsd":
                    imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/XSDCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/XSD.ico";
                        break;

                case ".zip":
                    imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/ZIPCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/ZIP.ico";
                        break;

                case ".css":
                        imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/CSS-FileCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/CSS-File.ico";
                        break;

                case ".pub":
                    imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/PublisherCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/Publisher.ico";
                        break;

                case ".htm":
                case ".html":
                    imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/URLCheckout.ico" : "../Areas/ReferenceDocuments/Content/Icons/FileType/URL.ico";
                        break;

                default:
                        imageUrl = (isCheckedOut) ? "../Areas/ReferenceDocuments/Content/Icons/FileType/CheckOut/check-out.ico" : "../Areas/ReferenceDocuments/Content/Icons/File.ico";
                        break;
            }

            if (!string.IsNullOrEmpty(imageUrl))
            {
                DebugLogger.LogDebug(string.Format("File type icon is added aganist the extension type \"{0}\"", extension));
                fileInfo.imageUrl = imageUrl;
                isSet = true;
            }

            DebugLogger.LogDebug("ReferenceDocumentController.SetFileTypeIcon: End");
            return isSet;
        }

        /// <summary>
        /// Removes the cached folder.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <returns>ReferenceDocumentFolderInfo.</returns>
        private ReferenceDocumentFolderInfo RemoveCachedFolder(string folderId)
        {
            // Removes a folder and its direct child entries from the session cache. When the
            // folder's parent entry sits at an index above zero, the method lowers the parent's
            // FolderCount, clears hasChildren at zero, and moves the parent to the end of the
            // list. Returns that adjusted parent, or null when no parent was adjusted; the removed
            // folder itself is not returned.
            DebugLogger.LogDebug("ReferenceDocumentController.RemoveCachedFolder: Start");

            ReferenceDocumentFolderInfo folder = null;
            ReferenceDocumentFolderInfo parentFolder = null;
            if (string.IsNullOrEmpty(this.ProjectName))
            {
                DebugLogger.LogDebug("ReferenceDocumentController.RemoveCachedFolder: End");
                return folder;
            }

            if (string.IsNullOrEmpty(folderId)
                || this.CachedSessionFolders == null)
            {
                DebugLogger.LogDebug("ReferenceDocumentController.RemoveCachedFolder: End");
                return folder;
            }

            var existingFoldersInfo = this.CachedSessionFolders;
            existingFoldersInfo.RemoveAll(item => (!string.IsNullOrEmpty(item.parentID) && item.parentID.Equals(folderId, StringComparison.InvariantCultureIgnoreCase)));

            var _index = existingFoldersInfo.FindIndex((item) => { return item.id.Equals(folderId, StringComparison.InvariantCultureIgnoreCase); });

            string parentUri = string.Empty;
            if (_index >= 0)
            {
                folder = existingFoldersInfo[_index];
                parentUri = folder.parentID;
                existingFoldersInfo.RemoveAt(_index);
            }

            if (!string.IsNullOrEmpty(parentUri))
            {
                var _parentIndex = existingFoldersInfo.FindIndex((item) => { return item.id.Equals(parentUri, StringComparison.InvariantCultureIgnoreCase); });
                if (_parentIndex > 0)
                {
                    parentFolder = existingFoldersInfo[_parentIndex];
                    if (parentFolder != null
                        && parentFolder.FolderCount > 0)
                    {
                        // FolderCount is lowered only from a positive value, so a count of 1
                        // becomes 0 and hasChildren is cleared, while a count of 0 is left
                        // unchanged.
                        parentFolder.FolderCount--;
                        if (parentFolder.FolderCount == 0)
                        {
                            parentFolder.hasChildren = false;
                        }

                        existingFoldersInfo.RemoveAt(_parentIndex);
                        existingFoldersInfo.Add(parentFolder);
                    }
                }
            }

            this.CachedSessionFolders = existingFoldersInfo;
            DebugLogger.LogDebug("ReferenceDocumentController.RemoveCachedFolder: End");
            return parentFolder;
        }

        /// <summary>
        /// Gets the cached folder.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <returns>ReferenceDocumentFolderInfo.</returns>
        private ReferenceDocumentFolderInfo GetCachedFolder(string folderId)
        {
            // Returns the first cache entry whose id matches folderId, ignoring case and parentID.
            // It is the entry itself, so changes made to it are changes to the cache. Returns null
            // when ProjectName or folderId is empty, the cache is missing, or no entry matches.
            DebugLogger.LogDebug("ReferenceDocumentController.GetCachedFolder: Start");

            ReferenceDocumentFolderInfo folder = null;
            if (string.IsNullOrEmpty(this.ProjectName))
            {
                DebugLogger.LogDebug("ReferenceDocumentController.GetCachedFolder: End");
                return folder;
            }

            if (string.IsNullOrEmpty(folderId)
                || this.CachedSessionFolders == null)
            {
                DebugLogger.LogDebug("ReferenceDocumentController.GetCachedFolder: End");
                return folder;
            }

            var existingFolderColl = this.CachedSessionFolders;
            var folderIndex = existingFolderColl.FindIndex((item) => { return item.id.Equals(folderId, StringComparison.InvariantCultureIgnoreCase); });
            if (folderIndex >= 0)
            {
                folder = existingFolderColl[folderIndex];
            }

            DebugLogger.LogDebug("ReferenceDocumentController.GetCachedFolder: End");
            return folder;
        }

        /// <summary>
        /// Cacheds the file update.
        /// </summary>
        /// <param name="fileInfo">The file information.</param>
        /// <param name="parentFolderId">The existing parent folder.</param>
        private bool CachedFileUpdate(ReferenceDocumentFileInfo fileInfo, string parentFolderId)
        {
            // Merges one file into its cached parent folder's Files list and moves that folder to
            // the head of the cache, after setting the file's icon. Returns false and changes
            // nothing when ProjectName or the cache is missing, the parent id is empty, or the
            // file has no Uri. It also returns false when the parent is not cached.
            DebugLogger.LogDebug("ReferenceDocumentController.CachedFileUpdate: Start");

            var isCachedFileUpdate = false;
            if (string.IsNullOrEmpty(this.ProjectName)
                || this.CachedSessionFolders == null)
            {
                DebugLogger.LogDebug("ReferenceDocumentController.CachedFileUpdate: End");
                return isCachedFileUpdate;
            }

            if (string.IsNullOrEmpty(parentFolderId)
                || fileInfo == null
                || string.IsNullOrEmpty(fileInfo.Uri))
            {
                DebugLogger.LogDebug("ReferenceDocumentController.CachedFileUpdate: End");
                return isCachedFileUpdate;
            }

            var existingFoldeInfo = this.CachedSessionFolders;
            if (existingFoldeInfo != null)
            {
                this.SetIconAganistFileType(fileInfo);
                try
                {
                    var folderIndex = existingFoldeInfo.FindIndex((item) => { return item.id.Equals(parentFolderId, StringComparison.InvariantCultureIgnoreCase); });
                    if (folderIndex >= 0)
                    {
                        var folderInfo = existingFoldeInfo[folderIndex];
                        existingFoldeInfo.RemoveAt(folderIndex);
                        
                        var referenceDocumentFileInfoCollection = folderInfo.Files;
                        // When the folder has no files yet, a new list holding just this file is
                        // made, and FilesCount, ItemCount and IsFilesFetched are updated. A cached
                        // folder whose Files list was empty is handled the same way.
                        if (referenceDocumentFileInfoCollection == null
                            || referenceDocumentFileInfoCollection.Count == 0)
                        {
                            referenceDocumentFileInfoCollection = new ReferenceDocumentFileInfoCollection();
                            referenceDocumentFileInfoCollection.Add(fileInfo);
                            folderInfo.Files = referenceDocumentFileInfoCollection;
                            folderInfo.FilesCount++;
                            folderInfo.ItemCount++;
                            folderInfo.IsFilesFetched = true;
                        } 
                        else
                        {
                            // Files are matched by Uri, ignoring case. An existing entry is
                            // removed and replaced without changing the counts, while a new Uri
                            // raises ItemCount. Either way the file goes to the head: [b, c] with
                            // an updated c becomes [c, b].
                            var fileIndex = referenceDocumentFileInfoCollection.FindIndex((item) => { return item.Uri.Equals(fileInfo.Uri, StringComparison.InvariantCultureIgnoreCase); });
                            if (fileIndex >= 0)
                            {
                                referenceDocumentFileInfoCollection.RemoveAt(fileIndex);
                            }
                            else
                            {
                                folderInfo.ItemCount++;
                            }

                            referenceDocumentFileInfoCollection.Insert(0, fileInfo);
                        }

                        folderInfo.Files = referenceDocumentFileInfoCollection;
                        existingFoldeInfo.Insert(0, folderInfo);
                        this.CachedSessionFolders = existingFoldeInfo;
                        isCachedFileUpdate = true;
                    }
                }
                catch (Exception ex)
                {
                    // A failure during the merge is logged at debug level only, and the method
                    // returns false.
                    DebugLogger.LogDebug(ex);
                }
            }

            DebugLogger.LogDebug("ReferenceDocumentController.CachedFileUpdate: End");
            return isCachedFileUpdate;
        }

        /// <summary>
        /// Caches the files update using collection.
        /// </summary>
        /// <param name="fileCollection">The file collection.</param>
        /// <param name="parentFolderID">The parent folder identifier.</param>
        /// <returns>System.Boolean.</returns>
        private bool CachedFilesUpdate(ReferenceDocumentFileInfoCollection fileCollection, string parentFolderID)
        {
            // Replaces the whole Files list of the cached folder parentFolderID with
            // fileCollection after setting each file's icon, and moves that folder to the head of
            // the cache. Counters and IsFilesFetched are left as they are. Returns true whenever a
            // cache exists, even when no folder matched.
            DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFiles: Start");

            var isSet = false;
            if (string.IsNullOrEmpty(this.ProjectName))
            {
                DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFiles: End");
                return isSet;
            }

            if (fileCollection == null
                || this.CachedSessionFolders == null)
            {
                DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFiles: End");
                return isSet;
            }

            ReferenceDocumentFolderInfoCollection existingFolderCol = this.CachedSessionFolders;
            if (existingFolderCol != null)
            {
                var folderIndex = existingFolderCol.FindIndex((item) => { return item.id.Equals(parentFolderID, StringComparison.InvariantCultureIgnoreCase); });
                if (folderIndex >= 0)
                {
                    for (int i = 0; i < fileCollection.Count; i++)
                    {
                        this.SetIconAganistFileType(fileCollection[i]);
                    }

                    var folderInfo = existingFolderCol[folderIndex];
                    existingFolderCol.RemoveAt(folderIndex);
                    folderInfo.Files = fileCollection;
                    existingFolderCol.Insert(0, folderInfo);
                }

                this.CachedSessionFolders = existingFolderCol;
                isSet = true;
            }

            DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFiles: End");
            return isSet;
        }

        /// <summary>
        /// Sets the cached files.
        /// </summary>
        /// <param name="fileCollection">The file collection.</param>
        /// <param name="parentFolderID">The parent folder identifier.</param>
        /// <returns>System.Boolean.</returns>
        private bool SetCachedFiles(ReferenceDocumentFileInfoCollection fileCollection, string parentFolderID)
        {
            // Does the same replacement as CachedFilesUpdate, but reads the session key directly
            // and sets no icons. It proceeds only when the session value is a
            // ReferenceDocumentFolderInfoCollection.
            DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFiles: Start");

            var isSet = false;
            if (string.IsNullOrEmpty(this.ProjectName))
            {
                DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFiles: End");
                return isSet;
            }

            if (fileCollection == null
                || !(this.Session["ReferenceDocumentFolders"] is ReferenceDocumentFolderInfoCollection))
            {
                DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFiles: End");
                return isSet;
            }

            var existingFolderCol = this.Session["ReferenceDocumentFolders"] as ReferenceDocumentFolderInfoCollection;
            if (existingFolderCol != null)
            {
                var folderIndex = existingFolderCol.FindIndex((item) => { return item.id.Equals(parentFolderID, StringComparison.InvariantCultureIgnoreCase); });
                if (folderIndex >= 0)
                {
                    var folderInfo = existingFolderCol[folderIndex];
                    existingFolderCol.RemoveAt(folderIndex);
                    folderInfo.Files = fileCollection;
                    existingFolderCol.Insert(0, folderInfo);
                }

                this.Session["ReferenceDocumentFolders"] = existingFolderCol;
                isSet = true;
            }

            DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFiles: End");
            return isSet;
        }

        /// <summary>
        /// Gets the cached file.
        /// </summary>
        /// <param name="fileId">The file id.</param>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <returns>ReferenceDocumentFileInfo.</returns>
        private ReferenceDocumentFileInfo GetCachedFile(string fileId, string parentFolderId)
        {
            // Looks up a file by its ID and ParentID properties, both compared ignoring case,
            // inside the Files of the cached folder parentFolderId. These are separate from Uri,
            // which CachedFileUpdate matches on. Returns null when the project name, folder id,
            // file id or cache is missing, or when nothing matches.
            DebugLogger.LogDebug("ReferenceDocumentController.GetCachedFile: Start");
            DebugLogger.LogDebug(string.Format("parentFolderId: {0} \r\n fileId: {1}", parentFolderId, fileId));

            ReferenceDocumentFileInfo fileInfo = null;
            var isValid = true;
            if (string.IsNullOrEmpty(this.ProjectName))
            {
                isValid = false;
            }
            else if (string.IsNullOrEmpty(parentFolderId)
                || !(this.Session["ReferenceDocumentFolders"] is ReferenceDocumentFolderInfoCollection))
            {
                isValid = false;
            }
            else if (string.IsNullOrEmpty(fileId))
            {
                isValid = false;
            }

            if (!isValid)
            {
                DebugLogger.LogDebug("ReferenceDocumentController.GetCachedFile: End");
                return fileInfo;
            }

            var folderInfo = this.GetCachedFolder(parentFolderId);
            if (folderInfo != null && folderInfo.Files!= null)
            {
                var fileIndex = folderInfo.Files.FindIndex((item) => { return item.ID.Equals(fileId, StringComparison.InvariantCultureIgnoreCase) && item.ParentID.Equals(parentFolderId, StringComparison.InvariantCultureIgnoreCase); });
                if (fileIndex >= 0)
                {
                    fileInfo = folderInfo.Files[fileIndex];
                }
            }

            DebugLogger.LogDebug("ReferenceDocumentController.GetCachedFile: End");
            return fileInfo;
        }

        /// <summary>
        /// Sets the cached folder collection.
        /// </summary>
        /// <param name="folderCol">The folder col.</param>
        /// <returns>System.Boolean.</returns>
        private bool SetCachedFolderCollection(ReferenceDocumentFolderInfoCollection folderCol)
        {
            // Caches each folder in turn through SetCachedFolder, so later items end up nearer the
            // head of the cache. The return value reflects only the last item, and is false for an
            // empty collection.
            DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFolderCollection: Start");

            var isSet = false;
            if (string.IsNullOrEmpty(this.ProjectName))
            {
                DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFolderCollection: End");
                return isSet;
            }

            if (folderCol == null)
            {
                DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFolderCollection: End");
                return isSet;
            }

            for (int i = 0; i < folderCol.Count(); i++)
            {
                isSet = this.SetCachedFolder(folderCol[i]);
            }

            DebugLogger.LogDebug("ReferenceDocumentController.SetCachedFolderCollection: End");
            return isSet;
        }

        /// <summary>
        /// Gets the cached folder collection.
        /// </summary>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <returns>ReferenceDocumentFolderInfoCollection.</returns>
        private ReferenceDocumentFolderInfoCollection GetCachedFolderCollection(string parentFolderId)
        {
            // Rebuilds a folder's child list by collecting, in cache order, the cache entries
            // whose parentID matches ignoring case. Returns null rather than an empty collection
            // when there are no children, so callers must test for null.
            DebugLogger.LogDebug("ReferenceDocumentController.GetCachedFolderCollection: Start");

            ReferenceDocumentFolderInfoCollection folderCol = null;
            if (string.IsNullOrEmpty(this.ProjectName))
            {
                DebugLogger.LogDebug("ReferenceDocumentController.GetCachedFolderCollection: Start");
                return folderCol;
            }

            if (string.IsNullOrEmpty(parentFolderId)
                    || !(this.Session["ReferenceDocumentFolders"] is ReferenceDocumentFolderInfoCollection))
            {
                DebugLogger.LogDebug("ReferenceDocumentController.GetCachedFolderCollection: Start");
                return folderCol;
            }

            var folderList = (this.Session["ReferenceDocumentFolders"] as ReferenceDocumentFolderInfoCollection).FindAll(item => (!string.IsNullOrEmpty(item.parentID) && item.parentID.Equals(parentFolderId, StringComparison.InvariantCultureIgnoreCase))).ToList();
            if (folderList != null
                && folderList.Count() > 0)
            {
                folderCol = new ReferenceDocumentFolderInfoCollection();
                folderCol.AddRange(folderList);
            }

            DebugLogger.LogDebug("ReferenceDocumentController.GetCachedFolderCollection: Start");

            return folderCol;
        }

        /// <summary>
        /// Gets or sets the cached session folders.
        /// </summary>
        /// <value>The cached session folders.</value>
        private ReferenceDocumentFolderInfoCollection CachedSessionFolders
        {
            // The whole folder cache is one session entry under 'ReferenceDocumentFolders'. The
            // getter yields null when the entry is missing or holds another type, and the setter
            // replaces the entry.
            get
            {
                return this.Session["ReferenceDocumentFolders"] as ReferenceDocumentFolderInfoCollection;
            }

            set
            {
                this.Session["ReferenceDocumentFolders"] = value;
            }
        }

        #endregion
    }
}
