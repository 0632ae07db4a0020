/*
 * Connects to a SharePoint portal with the credentials of the caller's session and works with its
 * lists, libraries, folders and files. Per-thread state (the session found by the request's
 * "tokenkey" header, the portal URI, a NetworkCredential and a pair of connection flags) is
 * rebuilt by RetrieveFromCache at the start of every Connect. Each operation that talks to the
 * server calls Connect first and returns early unless the result is Success and
 * connectionTried.Item2 is true. Folders loaded through LoadFolder are kept in the session's
 * LibraryFolders cache. CreateFolder, UploadFile, DownloadFile, DeleteFile, CheckOutFile and
 * DiscardCheckOutFile find their parent folder or file only in that cache, while CheckInFile and
 * GetFileFromServer read the file from the server. Most failures come back as OperationResult
 * values with an ExceptionDetails status, and failing ExecuteQuery calls are retried for two or
 * three attempts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ComponentModel;
using System.Reflection;
using System.Security;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using torneTo.Web.Persistence;
using torneTo.Web.Common;
using torneTo.Web.Services.OAuth;
using Microsoft.SharePoint.Client;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace torneTo.Web.Services.Common
{
    internal static partial class SharepointManager
    {
        #region constant

        /// <summary>
        /// Several of these texts become OperationResult messages or log entries below, so changing
        /// one changes what callers receive.
        /// </summary>
        public static readonly string CONST_LOGIN_SUCCESS_MSG = "SignIn Successfully";
        public static readonly string CONST_LOGIN_FAILED_MSG = "Failed to SignIn";
        public static readonly string CONST_LOGIN_STATUS = "SignIn Status";
        public static readonly string CONST_LOGIN_STATUS_UNAUTHORIZED = "You are not authorized to access this portal";
        public static readonly string CONST_LOGIN_STATUS_BLANK_USERNAME = "User Name cannot be blank";
        public static readonly string CONST_LOGIN_STATUS_BLANK_PASSWORD = "Password cannot be blank";
        public static readonly string CONST_LOGIN_FIRST = "Please login first";
        public static readonly string CONST_SITENAME_EMPTY = "Please provide SIte Name";
        public static readonly string CONST_CLIENT_NULL = "Cannot get the client object, please login again";
        public static readonly string CONST_SITE_NOTFOUND = "Unable to find the site";
        public static readonly string CONST_Library_NOTFOUND = "Unable to find the library";
        public static readonly string CONST_FILE_NOTDELETED = "Unable to delete the file";
        public static readonly string CONST_FILE_FOUND = "File is found successfully";
        public static readonly string CONST_FILE_NOTFOUND = "Unable to find the file";
        public static readonly string CONST_FILE_COLLECTION_FAILED_TO_GET = "Unable to retrieve the file collection";
        public static readonly string CONST_FOLDER_NOTFOUND = "Unable to find the folder";
        public static readonly string CONST_FAILED_TO_EXECUTE_QUERY_TRYING_AGAIN = "Unable to execute the query trying again.";
        public static readonly string CONST_FAILED_TO_CREATELIBRARY = "Unable to create Doc library";
        public static readonly string CONST_FORMS_FOLDER_SKIP_FROM_LIBRARY = "forms";
        public static readonly string CONST_PARAM_FILE_URI_EMPTY = "File uri is null.";
        public static readonly string CONST_PARAM_FOLDER_URI_EMPTY = "Folder uri is null.";
        /// <summary>
        /// GetFolderCollection, LoadLibrary and DeleteFile compare ServerException.ServerErrorCode
        /// against this value to choose their not-found handling.
        /// </summary>
        public static readonly int CONST_STATUSCODE_FILE_NOT_FOUND = -2147024894;
        public static readonly string CONST_FAILED_TO_UPLOAD_FILE = "Unable to upload file ";
        public static readonly string CONST_FAILED_TO_GET_FILE = "Unable to get the file ";

        #endregion

        /// <summary>
        /// These fields are thread-static, so each thread keeps its own credential, portal,
        /// session, token key and connection flags, and a value must be set on the thread that
        /// serves the request. Pool threads are reused, so a value left by an earlier request stays
        /// until it is overwritten. RetrieveFromCache resets the session, credential and flags,
        /// while mPortalUri and mAccessTokenKey are only replaced through PortalUri and
        /// ValidateRequest.
        /// </summary>
        [ThreadStatic]
        static NetworkCredential mCredential = null;
        /// <summary>
        /// This field is not thread-static, so the setting is shared by every thread. When it is
        /// true, LoadLibrary creates a library that the server reports as missing and then loads it
        /// again. When it is false, the not-found result is returned as is.
        /// </summary>
        internal static bool mCreateLibraryFolderIfNotExist = true;
        /// <summary>
        /// This is the site that Connect targets and the key of the session's ClientContext
        /// dictionary. Connect reports a validation failure while it is null.
        /// </summary>
        [ThreadStatic]
        private static Uri mPortalUri = null;
        /// <summary>
        /// Holds the session from Global.TokenManager, which carries the per-portal ClientContext
        /// dictionary and the LibraryFolders cache. The cache helpers and the ClientContext
        /// property dereference it without a null check, so RetrieveFromCache must have loaded it
        /// first.
        /// </summary>
        [ThreadStatic]
        private static WorkSpaceSession mSession = null;
        /// <summary>
        /// ValidateRequest copies the header value into this field, while RetrieveFromCache reads
        /// the header again through AccessTokenKey.
        /// </summary>
        [ThreadStatic]
        private static string mAccessTokenKey = null;
        /// <summary>
        /// Item1 records that a session was loaded or a connection was attempted, and Item2 records
        /// that a ClientContext exists for the portal, which every operation checks after Connect.
        /// A [ThreadStatic] initializer runs only on the thread that first touches the class, so
        /// other threads start with null here; RetrieveFromCache assigns a fresh pair before
        /// Connect reads it.
        /// </summary>
        [ThreadStatic]
        private static Tuple<bool, bool> connectionTried = new Tuple<bool, bool>(false, false);

        /// <summary>
        /// Makes sure this thread has a working ClientContext for mPortalUri. It rebuilds the
        /// thread state from the session and returns at once when a context is already stored.
        /// Otherwise it creates a context with the session credential, proves it with a small query
        /// and stores it in the session.
        /// </summary>
        public static OperationResult Connect()
        {
            DebugLogger.LogDebug("SharepointManager.Connect: Start");
            OperationResult operationResult = null;
            bool isConnectionRequired = true;
            // RetrieveFromCache resets connectionTried, so the checks below see this request's
            // session and not a value left on the thread. Its result is returned only when no
            // branch below replaces it. That happens when a context is stored but Item2 stayed
            // false because RetrieveFromCache threw after loading the session.
            operationResult = RetrieveFromCache();
            if (connectionTried.Item2) //if already connected
            {
                DebugLogger.LogInfo(string.Format("Already connected having PortalSite: {0}.", mPortalUri));
                operationResult = new OperationResult(OperationStatusTypes.Success, "Success");
                isConnectionRequired = false;
            }
            // When mPortalUri is null, the ClientContext getter returns null, so RetrieveFromCache
            // left Item2 false and this branch alone decides the result.
            if (mPortalUri == null)
            {
                string message = "No spp site found. To assign a site with a team project please go to visual studio, open project and select ‘project portal settings’";
                DebugLogger.LogInfo(message);
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, message);
                isConnectionRequired = false;
            }
            if (isConnectionRequired)
            {
                try
                {
                    // A stored context is non-null here only when RetrieveFromCache failed after
                    // loading the session; then nothing new is connected and the earlier result is
                    // returned. If the session itself failed to load, reading ClientContext throws
                    // and the outer catch reports it.
                    if (ClientContext == null)
                    {
                        DebugLogger.LogDebug(string.Format("portal Uri: {0}", mPortalUri));
                        // The context uses the NetworkCredential built from the session user, and
                        // nothing goes to the server until ExecuteQuery.
                        ClientContext clientContext = new ClientContext(mPortalUri);
                        clientContext.Credentials = mCredential;
                        bool stop = false;
                        // Allows up to three attempts (index 0, 1 and 2) and ends early on success
                        // or on a 401. After three failures the last result is returned and no
                        // context is stored, so Item2 stays false and callers return early.
                        for (int index = 0; index <= 2 && !stop; index++) //loop to remove errors on ExecuteQuery since we have seen it
                        {
                            if (index > 0)
                            {
                                DebugLogger.LogDebug("trying to execute the query again.");
                            }
                            try
                            {
                                // The loaded Title and ServerRelativeUrl are not read afterwards;
                                // the round trip only proves that the URL and the credential work.
                                clientContext.Load(
                                       clientContext.Web,
                                       a => a.Title,
                                       a => a.ServerRelativeUrl);
                                clientContext.ExecuteQuery();
                                // The context is stored only after ExecuteQuery succeeds, so a
                                // context that never reached the server is not kept in the session
                                // for later calls.
                                ClientContext = clientContext;
                                stop = true;
                                operationResult = new OperationResult(OperationStatusTypes.Success, "Success");
                                // Setting both flags lets every later operation in this request
                                // pass its Item2 check without connecting again.
                                connectionTried = new Tuple<bool, bool>(true, true);
                            }
                            catch (System.Net.WebException wExp)
                            {
                                ExceptionDetails error = new ExceptionDetails();
                                var response = wExp.Response as HttpWebResponse;
                                // A WebException with no HTTP response, such as a DNS or socket
                                // failure, does not stop the loop, so it is retried. Any HTTP
                                // status other than 401 is handled the same way.
                                if (response == null || response.StatusCode != HttpStatusCode.Unauthorized)
                                {
                                    error.Details = wExp.Message;
                                    error.Status = 20;
                                    operationResult = new OperationResult(OperationStatusTypes.Failed, error, wExp);
                                    operationResult.Message = error.Details;
                                }
                                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    // A 401 ends the loop with status 8, the value that later
                                    // methods also set for authorization failures, because every
                                    // attempt sends the same credential.
                                    error.Details = CONST_LOGIN_STATUS_UNAUTHORIZED;
                                    error.Status = 8;
                                    operationResult = new OperationResult(OperationStatusTypes.Failed, error, wExp);
                                    operationResult.Message = error.Details;
                                    stop = true; //webexp error stop the loop
                                }
                                DebugLogger.LogError(wExp, wExp.Message);
                            }
                            catch (Exception exp)
                            {
                                // Any other exception gets the generic sign-in failure text, and
                                // the loop tries again while attempts remain.
                                operationResult = new OperationResult(OperationStatusTypes.Failed, exp);
                                operationResult.Message = CONST_LOGIN_FAILED_MSG;
                                DebugLogger.LogError(exp, exp.Message);
                            }
                        } //loop for clinet side error 
                    } // for already connected
                }
                catch (Exception exp)
                {
                    // This catch is reached when creating or storing the context throws outside
                    // the retry loop, for example when the session could not be loaded. Item1 is
                    // set to true but Item2 stays false.
                    string Message = "No spp site found. To assign a site with a team project please go to visual studio, open project and select ‘project portal settings’";
                    DebugLogger.LogError(exp, Message);
                    connectionTried = new Tuple<bool, bool>(true, false);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, exp);
                    operationResult.Message = Message;
                }
            }
            DebugLogger.LogDebug("SharepointManager.Connect: End");
            return operationResult;
        }

        /// <summary>
        /// Loads the list collection of the connected web and returns it in the result Tag.
        /// ExecuteQuery is retried for up to three attempts.
        /// </summary>
        public static OperationResult GetAllList(string siteTitle)
        {
            DebugLogger.LogDebug("SharepointManager.GetAllList: Start");

            OperationResult operationResult = null;
            operationResult = Connect();
            if (operationResult.OperationStatus != OperationStatusTypes.Success || !connectionTried.Item2)
            {
                DebugLogger.LogInfo("SharepointManager is not connected");
                DebugLogger.LogDebug("SharepointManager.GetAllList: Ends");
                return operationResult;
            }
            bool stop = false;
            for (int index = 0; index <= 2 && !stop; index++) //loop to remove errors on ExecuteQuery since we have seen it
            {
                if (index > 0)
                {
                    DebugLogger.LogDebug(CONST_FAILED_TO_EXECUTE_QUERY_TRYING_AGAIN);
                }
                try
                {
                    ClientContext clientContext = ClientContext;
                    // After a successful Connect the context is non-null. If it were null, no
                    // attempt would change anything and the Connect result would be returned.
                    if (clientContext != null)
                    {
                        var listColletion = clientContext.Web.Lists;
                        clientContext.Load(listColletion);
                        clientContext.ExecuteQuery();
                        ClientContext = clientContext;
                        stop = true;
                        operationResult = new OperationResult(OperationStatusTypes.Success, listColletion);
                        operationResult.Message = "Template listed successfully";
                    }
                }
                catch (Exception exp)
                {
                    // Each failure replaces the result, so after three failures the last exception
                    // and its message are returned.
                    operationResult = new OperationResult(OperationStatusTypes.Failed, exp);
                    operationResult.Message = exp.Message;
                }
            }
            DebugLogger.LogDebug("SharepointManager.GetAllList: Ends");
            return operationResult;
        }

        /// <summary>
        /// Appends the library's Description text to the portal's path. For a portal whose
        /// AbsolutePath is "/sites/team" and a member described as "Documents", the result is
        /// "/sites/team/Documents". With no portal set the result is empty, but the folder loaders
        /// then stop at Connect's missing-portal failure, so the empty path never reaches the
        /// server.
        /// </summary>
        public static string GetLibraryUrl(ModernLibraries libraryName)
        {
            string folderName = string.Empty;
            string libraryUrl = string.Empty;
            folderName = GetEnumDescription(libraryName);
            if (mPortalUri != null)
            {
                libraryUrl = mPortalUri.AbsolutePath + "/" + folderName;
            }
            return libraryUrl;
        }

        /// <summary>
        /// Returns the direct subfolders of a server-relative folder in the result Tag. Unlike
        /// LoadFolder, it loads only the Folders collection and adds nothing to the LibraryFolders
        /// cache.
        /// </summary>
        internal static OperationResult GetFolderCollection(string folderUri)
        {
            DebugLogger.LogDebug("SharepointManager.GetFolderCollection: Start");
            FolderCollection folderCollection = null;
            Folder folder = null;

            OperationResult operationResult = Connect();
            if (operationResult.OperationStatus != OperationStatusTypes.Success || !connectionTried.Item2)
            {
                DebugLogger.LogInfo("SharepointManager is not connected");
                DebugLogger.LogDebug("SharepointManager.GetFolderCollection: End");
                return operationResult;
            }
            try
            {
                // GetFolderByServerRelativeUrl only builds a client-side reference, so a missing
                // folder shows up as a ServerException from ExecuteQuery. A fresh reference has no
                // items loaded, which sends execution to the load branch unless the collection is
                // already filled.
                folder = ClientContext.Web.GetFolderByServerRelativeUrl(folderUri);
                if (folder != null && folder.Folders.AreItemsAvailable)
                {
                    folderCollection = folder.Folders;
                }
                else
                {
                    ClientContext.Load(
                                     folder,
                                     a => a.Folders
                                     );
                    ClientContext.ExecuteQuery();
                    folderCollection = folder.Folders;
                }
                int fileCount = 0;
                // The count is taken only from a loaded collection, because enumerating an
                // unloaded client collection throws.
                if (folderCollection != null && folderCollection.AreItemsAvailable)
                {
                    fileCount = folderCollection.Count();
                }
                string Message = string.Format("Successfully gets the files from: {0} having count :{1}", folderUri, fileCount);
                DebugLogger.LogDebug(Message);
                operationResult = new OperationResult(OperationStatusTypes.Success, folderCollection);
                operationResult.Message = Message;
            }
            catch (ServerException ex)
            {
                // The not-found case logs the library text with the URL, and other server errors
                // carry the server's message. Only ServerException is caught here; any other
                // exception from the query leaves this method.
                if (ex.ServerErrorCode == CONST_STATUSCODE_FILE_NOT_FOUND)
                {
                    string Message = CONST_Library_NOTFOUND + folderUri;
                    DebugLogger.LogError(ex, Message);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, ex);
                }
                else
                {
                    DebugLogger.LogError(ex, ex.Message);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, ex);
                    operationResult.Message = ex.Message;
                }
            }
            DebugLogger.LogDebug("SharepointManager.GetFileCollection: End");
            return operationResult;
        }

        /// <summary>The files of a library.</summary>
        internal static OperationResult GetFileCollection(ModernLibraries library)
        {
            // Loads and caches the library's root folder and returns its Files collection as the
            // Tag.
            return LoadLibrary(library, folder => folder.Files);
        }

        /// <summary>The files of a server-relative folder URL, loaded from the server.</summary>
        internal static OperationResult GetFileCollection(string folderUri, bool refreshFromServer)
        {
            // Reads the folder from the server through LoadFolder, and the loaded folder replaces
            // its entry in the LibraryFolders cache.
            return LoadFolder(folderUri, folder => folder.Files);
        }

        /// <summary>The root folder of a library with its files and subfolders.</summary>
        internal static OperationResult GetLibrary(ModernLibraries library)
        {
            // The Tag is the loaded root folder itself, with Files and Folders filled, and
            // SetCachedLibrary also receives it for the cache.
            return LoadLibrary(library, folder => folder);
        }

        /// <summary>Loads a library's root folder; a library not on the site is made first when mCreateLibraryFolderIfNotExist says so.</summary>
        private static OperationResult LoadLibrary(ModernLibraries library, Func<Folder, object> tag)
        {
            // A missing library is recognized only by the not-found code on a ServerException.
            // Other failures, including a failed Connect, are returned unchanged.
            OperationResult operationResult = LoadFolder(GetLibraryUrl(library), tag);
            if (mCreateLibraryFolderIfNotExist && operationResult.ExceptionObject is ServerException && ((ServerException)operationResult.ExceptionObject).ServerErrorCode == CONST_STATUSCODE_FILE_NOT_FOUND)
            {
                try
                {
                    // The new library is titled with the same Description text that GetLibraryUrl
                    // appends to the portal path, and the reload looks it up at that path. A
                    // ServerException while creating it gives the create-failure text, and other
                    // exception types leave this method.
                    ClientContext.Web.Lists.Add(new ListCreationInformation { Title = GetEnumDescription(library), TemplateType = (int)ListTemplateType.DocumentLibrary });
                    ClientContext.ExecuteQuery();
                    operationResult = LoadFolder(GetLibraryUrl(library), tag);
                }
                catch (ServerException ex)
                {
                    DebugLogger.LogError(ex, CONST_FAILED_TO_CREATELIBRARY);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, ex);
                    operationResult.Message = CONST_FAILED_TO_CREATELIBRARY;
                }
            }
            return operationResult;
        }

        /// <summary>A folder with its files and subfolders.</summary>
        internal static OperationResult GetFolderWithItems(string folderUri)
        {
            // This method and RefreshFolderWithItemsFromServer run the same server load, and both
            // refresh the folder's cache entry.
            return LoadFolder(folderUri, folder => folder);
        }

        /// <summary>A folder with its files and subfolders, read again from the server.</summary>
        internal static OperationResult RefreshFolderWithItemsFromServer(string folderUri)
        {
            return LoadFolder(folderUri, folder => folder);
        }

        /// <summary>Loads a folder with its files and subfolders; the result's Tag is what tag gives of it.</summary>
        private static OperationResult LoadFolder(string folderUri, Func<Folder, object> tag)
        {
            // The cache helpers depend on this method and on CreateFolder to fill LibraryFolders.
            OperationResult operationResult = Connect();
            if (operationResult.OperationStatus != OperationStatusTypes.Success || !connectionTried.Item2)
            {
                DebugLogger.LogInfo("SharepointManager is not connected");
                return operationResult;
            }
            try
            {
                Folder folder = ClientContext.Web.GetFolderByServerRelativeUrl(folderUri);
                // Files and Folders are requested in one round trip, so the cached folder can
                // serve GetCachedFile and the parent lookups in CreateFolder and UploadFile
                // without another query.
                ClientContext.Load(folder, a => a.Files, a => a.Folders);
                ClientContext.ExecuteQuery();
                // SetCachedLibrary stores the folder only when its Name and ServerRelativeUrl are
                // loaded, and its return value is not checked here, so a Success result does not
                // prove a cache entry exists.
                SetCachedLibrary(folder);
                // tag chooses what the caller receives, such as folder.Files for GetFileCollection
                // or the folder itself for GetLibrary.
                operationResult = new OperationResult(OperationStatusTypes.Success, tag(folder));
            }
            catch (ServerException ex)
            {
                // Only ServerException is turned into a result; other exception types propagate to
                // the caller.
                DebugLogger.LogError(ex, CONST_FOLDER_NOTFOUND + folderUri);
                operationResult = new OperationResult(OperationStatusTypes.Failed, ex);
                operationResult.Message = ex.Message;
            }
            return operationResult;
        }

        /// <summary>
        /// Creates a subfolder under a parent that must already be in the LibraryFolders cache and
        /// returns the new Folder in the Tag. The parent is never fetched from the server here, so
        /// a parent not loaded earlier in the session fails with "parent folder not found" without
        /// any server call.
        /// </summary>
        public static OperationResult CreateFolder(string folderName, string parentFolderUri)
        {
            DebugLogger.LogDebug("SharepointManager.CreateFolder: Start");
            OperationResult operationResult = Connect();
            // This reads the context that Connect just confirmed or stored.
            ClientContext clientContext = ClientContext;
            Folder folder = null;
            ExceptionDetails exceptionObj = new ExceptionDetails();
            if (operationResult.OperationStatus != OperationStatusTypes.Success || !connectionTried.Item2)
            {
                DebugLogger.LogInfo("SharepointManager is not connected");
                DebugLogger.LogDebug("SharepointManager.CreateFolder: Ends");
                return operationResult;
            }
            // The parameter checks run only after Connect. An empty value gives a
            // ValidationFailure with status 5.
            if (string.IsNullOrEmpty(folderName))
            {
                exceptionObj.Details = string.Format("Required Parameter(s) {0} is/are NULL", "folder name");
                exceptionObj.Status = 5;
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, exceptionObj);
                operationResult.Message = exceptionObj.Details;
                DebugLogger.LogDebug(operationResult.Message);
                DebugLogger.LogDebug("SharepointManager.CreateFolder: End");
                return operationResult;
            }
            if (string.IsNullOrEmpty(parentFolderUri))
            {
                exceptionObj.Details = string.Format("Required Parameter(s) {0} is/are NULL", "folder name");
                exceptionObj.Status = 5;
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, exceptionObj);
                operationResult.Message = exceptionObj.Details;
                DebugLogger.LogDebug(operationResult.Message);
                DebugLogger.LogDebug("SharepointManager.CreateFolder: End");
                return operationResult;
            }
            try
            {
                // The parent is matched against the cache by ServerRelativeUrl, ignoring case.
                Folder parentFolder = GetCachedLibrary(parentFolderUri);
                bool stop = false;
                if (parentFolder != null && parentFolder.Folders != null)
                {
                    // The new folder is queued once, before the loop, so each retry only repeats
                    // Load and ExecuteQuery.
                    folder = parentFolder.Folders.Add(folderName);
                    for (int index = 0; index <= 2 && !stop; index++) //loop to remove errors on ExecuteQuery since we have seen it
                    {
                        if (index > 0)
                        {
                            DebugLogger.LogDebug(CONST_FAILED_TO_EXECUTE_QUERY_TRYING_AGAIN);
                        }
                        try
                        {
                            clientContext.Load(folder);
                            DebugLogger.LogDebug("Start Executing the query to CreateFolder");
                            clientContext.ExecuteQuery();
                            DebugLogger.LogDebug("End Executing the query to CreateFolder");
                            // ServerRelativeUrl is available only when the server returned the
                            // created folder, so its absence counts as a failed creation. Either
                            // way the loop stops.
                            if (folder.IsPropertyAvailable("ServerRelativeUrl"))
                            {
                                operationResult = new OperationResult(OperationStatusTypes.Success, folder);
                                operationResult.Message = string.Format("Folder \"{0}\" is created successfully: ", folder.Name);
                                DebugLogger.LogDebug(operationResult.Message);
                                // Caching the new folder lets a later CreateFolder or UploadFile
                                // use it as a parent without a reload. SetCachedLibrary also drops
                                // any cached entries under the new folder's path.
                                SetCachedLibrary(folder);
                                ClientContext = clientContext;
                            }
                            else
                            {
                                operationResult = new OperationResult(OperationStatusTypes.Failed, "Unable to add the folder at location: " + parentFolderUri);
                                DebugLogger.LogDebug(operationResult.Message);
                            }
                            stop = true;
                        }
                        catch (ServerException ex)
                        {
                            // An unauthorized error (status 8) or a missing parent (status 13)
                            // ends the retries. Any other server error gets status 20, and the
                            // query runs again for up to three attempts.
                            if (ex.ServerErrorTypeName == "System.UnauthorizedAccessException")
                            {
                                exceptionObj.Details = string.Format("You are unauthorized to create a subfolder in \"{0}\"", parentFolder.Name);
                                exceptionObj.Status = 8;
                                stop = true;
                            }
                            else if (ex.ServerErrorTypeName == "System.IO.FileNotFoundException")
                            {
                                exceptionObj.Details = string.Format("Folder \"{0}\" doesnot exist on server.", parentFolder.Name);
                                exceptionObj.Status = 13;
                                stop = true;

                            }
                            else
                            {
                                exceptionObj.Details = string.Format("Unable to create a subfolder \"{0}\"", folderName);
                                exceptionObj.Status = 20;
                            }
                            operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionObj, ex);
                            operationResult.Message = exceptionObj.Details;
                            DebugLogger.LogError(exceptionObj.Details);
                            DebugLogger.LogError(ex, ex.Message);
                        }
                    } //for looop for query execute
                }
                else
                {
                    operationResult = new OperationResult(OperationStatusTypes.Failed, "parent folder not found at url: " + parentFolderUri);
                    DebugLogger.LogDebug(operationResult.Message);
                }
            }
            catch (Exception exp)
            {
                // This catch takes anything thrown outside the ServerException handling, including
                // other exception types from ExecuteQuery, which end the retries at once.
                operationResult = new OperationResult(OperationStatusTypes.Failed, exp);
                operationResult.Message = exp.Message;
                DebugLogger.LogError(exp, exp.Message);
            }
            DebugLogger.LogDebug("SharepointManager.CreateFolder: End");
            return operationResult;
        }

        /// <summary>
        /// Downloads a file that is listed in the cached parent folder and returns its content as a
        /// MemoryStream in the Tag. The cache only confirms that the file is known, and the bytes
        /// are fetched by fileUri.
        /// </summary>
        public static OperationResult DownloadFile(string fileUri, string parentFolderUri)
        {
            DebugLogger.LogDebug("SharepointManager.DownloadFile: Start");
            OperationResult operationResult = null;
            operationResult = Connect();
            ClientContext clientContext = ClientContext;
            Microsoft.SharePoint.Client.File file = null;
            if (operationResult.OperationStatus != OperationStatusTypes.Success || !connectionTried.Item2)
            {
                DebugLogger.LogDebug("SharepointManager.DownloadFile: End");
                return operationResult;
            }
            if (string.IsNullOrEmpty(fileUri))
            {
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, "File uri should not be empty.");
                DebugLogger.LogDebug(operationResult.Message);
                DebugLogger.LogDebug("SharepointManager.DownloadFile: End");
                return operationResult;
            }
            if (string.IsNullOrEmpty(parentFolderUri))
            {
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, "parent folder url should not be empty.");
                DebugLogger.LogDebug(operationResult.Message);
                DebugLogger.LogDebug("SharepointManager.DownloadFile: End");
                return operationResult;
            }
            try
            {
                // A file missing from the cache fails without contacting the server, so a file
                // added after the folder was loaded needs a folder reload first.
                file = GetCachedFile(fileUri, parentFolderUri);
                if(file == null)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Failed, CONST_FILE_NOTFOUND);
                }
                else
                {
                    // OpenBinaryDirect fetches the file over HTTP with the context's credentials,
                    // outside the ExecuteQuery batch.
                    var fileInformation = Microsoft.SharePoint.Client.File.OpenBinaryDirect(clientContext, fileUri);
                    if (fileInformation == null || fileInformation.Stream == null)
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Failed, "Unable to get the file stream");
                        DebugLogger.LogDebug(string.Format("{0} having uri: {1}", operationResult.Message, fileUri));
                    }
                    else
                    {
                        // Copying into a MemoryStream lets the network stream be closed here, and
                        // the caller holds the only reference to the copy. Position is reset to 0
                        // so reading starts at the first byte, and Length gives the size shown in
                        // the message.
                        Stream fs = new MemoryStream();
                        fileInformation.Stream.CopyTo(fs);
                        fileInformation.Stream.Close();
                        fs.Position = 0;
                        operationResult = new OperationResult(OperationStatusTypes.Success, fs);
                        operationResult.Message = string.Format("successfully retrieved the file stream of size: {0} bytes", fs.Length);
                        DebugLogger.LogDebug(string.Format("{0} having uri: {1}", operationResult.Message, fileUri));
                    }
                }
            }
            catch (Exception ex)
            {
                // There is no retry here, and any failure is returned with the exception's
                // message.
                operationResult = new OperationResult(OperationStatusTypes.Failed, ex);
                operationResult.Message = ex.Message;
                DebugLogger.LogError(ex, ex.Message);
            }
            DebugLogger.LogDebug("SharepointManager.DownloadFile: End");
            return operationResult;
        }

        /// <summary>
        /// Saves fileStream as fileName inside a cached parent folder, replacing an existing file
        /// only when overwriteIfExist is true, and returns the new file's URL in the Tag. The
        /// parent must have been loaded earlier in the session.
        /// </summary>
        public static OperationResult UploadFile(string fileName, string parentFolderUri, Stream fileStream, bool overwriteIfExist)
        {
            DebugLogger.LogDebug("SharepointManager.UploadFile: Start");
            OperationResult operationResult = Connect();
            ClientContext clientContext = ClientContext;
            string message = string.Format("{0} '{1}'", CONST_FAILED_TO_UPLOAD_FILE, fileName);
            ExceptionDetails exceptionObj = null;
            if (operationResult.OperationStatus != OperationStatusTypes.Success || !connectionTried.Item2)
            {
                DebugLogger.LogInfo("SharepointManager is not connected");
                DebugLogger.LogDebug("SharepointManager.UploadFile: End");
                return operationResult;
            }
            if (string.IsNullOrEmpty(fileName))
            {
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, "file name should not be empty.");
                DebugLogger.LogDebug(operationResult.Message);
                DebugLogger.LogDebug("SharepointManager.UploadFile: End");
                return operationResult;
            }
            if (string.IsNullOrEmpty(parentFolderUri))
            {
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, "parent folder url should not be empty.");
                DebugLogger.LogDebug(operationResult.Message);
                DebugLogger.LogDebug("SharepointManager.UploadFile: End");
                return operationResult;
            }
            // Only the cached parent's presence is checked; the upload itself goes by URL and does
            // not use the Folder object.
            Folder parentFolder = GetCachedLibrary(parentFolderUri);
            if(parentFolder == null)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, "file cannot be added as parent folder is not found ");
                DebugLogger.LogDebug(string.Format("{0} having uri: {1}", operationResult.Message, parentFolderUri));
                return operationResult;
            }
            // The parent URL "/sites/team/Shared" and the name "report.docx" give
            // "/sites/team/Shared/report.docx".
            string fileUrl = string.Format("{0}/{1}", parentFolderUri, fileName);
            bool stop = false;
            // The position is saved before the first attempt so that a retry resends the same
            // bytes from the same place and not from wherever the failed attempt left the stream.
            long startPosition = (fileStream != null && fileStream.CanSeek) ? fileStream.Position : 0;
            // This loop allows at most two attempts. A retry sends the same fileStream again,
            // rewound to its starting position when the stream supports seeking.
            for (int index = 0; index < 2 && !stop; index++) //loop to remove errors on ExecuteQuery since we have seen it
            {
                if (index > 0)
                {
                    DebugLogger.LogDebug(CONST_FAILED_TO_EXECUTE_QUERY_TRYING_AGAIN);
                    if (fileStream.CanSeek)
                    {
                        fileStream.Position = startPosition;
                    }
                }
                try
                {
                    // SaveBinaryDirect uploads at once over HTTP instead of queueing into the
                    // context batch.
                    Microsoft.SharePoint.Client.File.SaveBinaryDirect(clientContext, fileUrl, fileStream, overwriteIfExist);
                    operationResult = new OperationResult(OperationStatusTypes.Success, fileUrl, null);
                    operationResult.Message = string.Format("{0} file is uploaded successfully ", fileName);
                    DebugLogger.LogDebug(operationResult.Message);
                    stop = true;
                    ClientContext = clientContext;
                }
                catch (ClientRequestException exp)
                {
                    // Each ClientRequestException first records a failure with the exception's
                    // message. The checks below then flush a pending batch or end the loop, and a
                    // message matching neither text leaves stop false, so the upload is tried
                    // again.
                    DebugLogger.LogError(exp, message);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, message, exp);
                    operationResult.Message = exp.Message;
                    //Server/Communication Error: Cannot invoke HTTP DAV Request. Please do not call ClientContext.ExecuteQuery until after the request is complete.
                    if (!string.IsNullOrEmpty(exp.Message))
                    {
                        // This message means a batched query is still pending on the context. Up
                        // to two ExecuteQuery calls flush it, and the outer loop then retries the
                        // upload if attempts remain. When this happens on the second attempt, the
                        // result stays Failed even if the flush succeeds.
                        if (exp.Message.ToLower().Contains("cannot invoke http dav request."))
                        {
                            bool stop2 = false;
                            for (int index2 = 0; index2 < 2 && !stop2; index2++)//loop to retry execution of memnding query
                            {
                                if (index > 0)
                                {
                                    DebugLogger.LogDebug(CONST_FAILED_TO_EXECUTE_QUERY_TRYING_AGAIN);
                                }
                                stop = false;
                                try
                                {
                                    DebugLogger.LogDebug("Executing the pending query");
                                    DebugLogger.LogDebug("Start Executing the query to UploadFile");
                                    clientContext.ExecuteQuery();
                                    DebugLogger.LogDebug("End Executing the query to UploadFile");
                                    stop2 = true;
                                }
                                catch (ServerException ex)//The file already exists.
                                {
                                    // A server error while flushing gets status 16, and the flush
                                    // is tried once more. Exception types other than
                                    // ServerException thrown here leave UploadFile, since the
                                    // outer catch clauses do not cover code inside a catch block.
                                    exceptionObj = new ExceptionDetails();
                                    exceptionObj.Details = message;
                                    exceptionObj.Status = 16;
                                    DebugLogger.LogError(ex, message);
                                    operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionObj, ex);
                                    operationResult.Message = message;
                                }
                            }
                        }
                        else if (exp.Message.ToLower().Contains("the file already exists"))
                        {
                            // An existing-file message stops the loop with status 19, because a
                            // retry would send the same overwrite flag.
                            stop = true;
                            message = string.Format("The file already exists '{0}'", fileName);
                            DebugLogger.LogError(exp, message);
                            exceptionObj = new ExceptionDetails();
                            exceptionObj.Details = message;
                            exceptionObj.Status = 19;
                            operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionObj, exp);
                            operationResult.Message = message;
                        }

                    }
                }
                catch (ServerException ex)//2147024891
                {
                    // An unauthorized error stops the loop with status 8, and other server errors
                    // get status 16 and are retried. Exception types other than
                    // ClientRequestException and ServerException are not caught and leave
                    // UploadFile.
                    if (ex.ServerErrorTypeName == "System.UnauthorizedAccessException")
                    {
                        exceptionObj = new ExceptionDetails();
                        exceptionObj.Details = string.Format("You are unauthorized to access this folder");
                        exceptionObj.Status = 8;
                        stop = true;
                    }
                    else
                    {
                        exceptionObj = new ExceptionDetails();
                        exceptionObj.Details = String.Format("Unable to upload the file \"{0}\"", fileName);
                        exceptionObj.Status = 16;
                    }
                    operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionObj, ex);
                    operationResult.Message = ex.Message;
                    DebugLogger.LogError(ex, ex.Message);
                    DebugLogger.LogError(exceptionObj.Details);
                }
            }
            DebugLogger.LogDebug("SharepointManager.UploadFile: End");
            return operationResult;
        }

        /// <summary>
        /// Deletes a file found in the cached parent folder, trying the query up to twice, and
        /// returns fileUri in the Tag.
        /// </summary>
        public static OperationResult DeleteFile(string fileUri, string parentFolderUri)
        {
            DebugLogger.LogDebug("SharepointManager.DeleteFile: Start");
            OperationResult operationResult = null;
            ExceptionDetails exceptionObj = null;
            operationResult = Connect();
            if (operationResult.OperationStatus != OperationStatusTypes.Success || !connectionTried.Item2)
            {
                DebugLogger.LogInfo("SharepointManager is not connected");
                DebugLogger.LogDebug("SharepointManager.DeleteFile: End");
                return operationResult;
            }
            if (string.IsNullOrEmpty(fileUri))
            {
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, "file name should not be empty.");
                DebugLogger.LogDebug(operationResult.Message);
                DebugLogger.LogDebug("SharepointManager.DeleteFile: End");
                return operationResult;
            }
            if (string.IsNullOrEmpty(parentFolderUri))
            {
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, "parent folder url should not be empty.");
                DebugLogger.LogDebug(operationResult.Message);
                DebugLogger.LogDebug("SharepointManager.DeleteFile: End");
                return operationResult;
            }

            // This is a cache lookup only, so a file missing from the cached folder is reported
            // without contacting the server.
            Microsoft.SharePoint.Client.File file = GetCachedFile(fileUri, parentFolderUri);
            if (file == null)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, "File cannot be found. Please refresh and try again");
                DebugLogger.LogDebug(string.Format("{0} having uri: {1}", operationResult.Message, parentFolderUri));
            }
            else
            {
                ClientContext clientContext = ClientContext;
                bool stop = false;
                for (int index = 0; index < 2 && !stop; index++) //loop to remove errors on ExecuteQuery since we have seen it
                {
                    if (index > 0)
                    {
                        DebugLogger.LogDebug(CONST_FAILED_TO_EXECUTE_QUERY_TRYING_AGAIN);
                    }
                    try
                    {
                        // DeleteObject queues the deletion, and ExecuteQuery sends it. A second
                        // attempt queues it again before executing.
                        file.DeleteObject();
                        DebugLogger.LogDebug("Start Executing the query to DeleteFile");
                        clientContext.ExecuteQuery();
                        DebugLogger.LogDebug("End Executing the query to DeleteFile");
                        stop = true;
                        ClientContext = clientContext;
                        operationResult = new OperationResult(OperationStatusTypes.Success, fileUri, null);
                        operationResult.Message = "successfully delete the file having uri:" + fileUri;
                    }
                    catch (ServerException ex)
                    {
                        string message = string.Format("{0} '{1}'", CONST_FILE_NOTDELETED, file.Name);
                        // A not-found error (status 13) and a check-out by another user (status 8,
                        // matched by the server type name) end the retries. Any other server error
                        // gets status 20 and is retried once.
                        if (ex.ServerErrorCode == CONST_STATUSCODE_FILE_NOT_FOUND)
                        {
                            message = string.Format("{0} '{1}'", CONST_FILE_NOTFOUND, file.Name);
                            stop = true;
                            exceptionObj = new ExceptionDetails();
                            exceptionObj.Status = 13;
                            exceptionObj.Details = message;
                            exceptionObj.StatusDescription = ex.Message;
                        }
                        else if (ex.ServerErrorTypeName == "Microsoft.SharePoint.SPFileCheckOutException")
                        {
                            exceptionObj = new ExceptionDetails();
                            exceptionObj.Status = 8;
                            exceptionObj.Details = string.Format("File \"{0}\" is checked out by another user", file.Name);
                            stop = true;
                        }
                        else
                        {
                            exceptionObj = new ExceptionDetails();
                            exceptionObj.Status = 20;
                            exceptionObj.Details = message;
                            exceptionObj.StatusDescription = ex.Message;
                        }
                        operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionObj, ex);
                        DebugLogger.LogDebug(message);
                        DebugLogger.LogError(ex);
                    }
                    catch (Exception exp)
                    {
                        // Exceptions that are not ServerException also get status 20 and are
                        // retried once.
                        string message = string.Format("{0} '{1}'", CONST_FILE_NOTDELETED, file.Name);
                        exceptionObj = new ExceptionDetails();
                        exceptionObj.Status = 20;
                        exceptionObj.StatusDescription = exp.Message;
                        exceptionObj.Details = message;
                        operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionObj, exp);
                        DebugLogger.LogDebug(message);
                        DebugLogger.LogError(exp);
                    }
                }

            }
            DebugLogger.LogDebug("SharepointManager.DeleteFile: End");
            return operationResult;
        }

        /// <summary>
        /// Checks out a file found in the cached parent folder and returns that cached File object
        /// in the Tag. There are no separate argument checks: an empty fileUri or parent URL makes
        /// GetCachedFile return null, which gives the status 13 validation failure.
        /// </summary>
        internal static OperationResult CheckOutFile(string fileUri, string parentFolderUri)
        {
            DebugLogger.LogDebug("SharepointManager.CheckOutFile: Start");
            OperationResult operationResult = Connect();
            ExceptionDetails exceptionObj = null;
            if (operationResult.OperationStatus != OperationStatusTypes.Success || !connectionTried.Item2)
            {
                DebugLogger.LogInfo("SharepointManager is not connected");
                DebugLogger.LogDebug("SharepointManager.CheckOutFile: End");
                return operationResult;
            }
            Microsoft.SharePoint.Client.File file = GetCachedFile(fileUri, parentFolderUri);
            if (file == null)
            {
                exceptionObj = new ExceptionDetails();
                exceptionObj.Details = "Unable to find the file. Please refresh the folder";
                exceptionObj.Status = 13;
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, exceptionObj);
                operationResult.Message = exceptionObj.Details;
                DebugLogger.LogDebug(exceptionObj.Details);
                DebugLogger.LogDebug("SharepointManager.CheckOutFile: End");
                return operationResult;
            }
            ClientContext clientContext = ClientContext;
            bool stop = false;
            for (int index = 0; index < 2 && !stop; index++) //loop to remove errors on ExecuteQuery since we have seen it
            {
                try
                {
                    if (index > 0)
                    {
                        DebugLogger.LogDebug("trying to execute the query again.");
                    }
                    // CheckOut is queued again on each attempt, and a second attempt runs only
                    // after a failure that is not an authorization error.
                    file.CheckOut();
                    clientContext.ExecuteQuery();
                    stop = true;
                    ClientContext = clientContext;
                    operationResult = new OperationResult(OperationStatusTypes.Success, file);
                    operationResult.Message = "File has been checkedOut successfully";
                    DebugLogger.LogDebug(operationResult.Message);
                }
                catch (ServerException ex)
                {
                    // An unauthorized user gets status 8 with no retry, and any other server
                    // failure gets status 20. The exception is logged but not attached to the
                    // result.
                    if (ex.ServerErrorTypeName == "System.UnauthorizedAccessException")
                    {
                        exceptionObj = new ExceptionDetails();
                        exceptionObj.Details = string.Format("You are unauthorized to checkOut \"{0}\" documnet", file.Name);
                        exceptionObj.Status = 8;
                        stop = true;
                    }
                    else
                    {
                        exceptionObj = new ExceptionDetails();
                        exceptionObj.Details = "Unable to checkOut the file";
                        exceptionObj.Status = 20;
                    }
                    operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionObj);
                    operationResult.Message = exceptionObj.Details;
                    DebugLogger.LogDebug(operationResult.Message);
                    DebugLogger.LogError(ex);
                }
                catch (Exception exp)
                {
                    exceptionObj = new ExceptionDetails();
                    exceptionObj.Details = "Unable to checkOut the file";
                    exceptionObj.Status = 20;
                    operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionObj);
                    operationResult.Message = exceptionObj.Details;
                    DebugLogger.LogDebug(operationResult.Message);
                    DebugLogger.LogError(exp);
                }
            }
            DebugLogger.LogDebug("SharepointManager.CheckOutFile: End");
            return operationResult;
        }

        /// <summary>
        /// Puts new content into a checked-out file by discarding the check-out and then
        /// overwriting the file with fileStream. The file is read from the server so that its
        /// check-out state is current. The call is refused when the server file's name differs from
        /// fileName or when the file is not checked out, and on success fileUri is returned in the
        /// Tag.
        /// </summary>
        internal static OperationResult CheckInFile(string fileName, string fileUri, string parentFolderUri, Stream fileStream)
        {
            DebugLogger.LogDebug("SharepointManager.CheckInFile: Start");
            OperationResult operationResult = Connect();
            Microsoft.SharePoint.Client.File file = null;
            string message = string.Format("Unable to checkInFile '{0}'", fileName);
            ExceptionDetails exceptionObj = new ExceptionDetails();
            bool isValidAction = true;
            if (operationResult.OperationStatus != OperationStatusTypes.Success || !connectionTried.Item2)
            {
                DebugLogger.LogInfo("SharepointManager is not connected");
                DebugLogger.LogDebug("SharepointManager.CheckInFile: End");
                return operationResult;
            }
            if (string.IsNullOrEmpty(fileName))
            {
                exceptionObj.Details = "File name should not be empty.";
                exceptionObj.Status = 7;
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, exceptionObj);
                operationResult.Message = exceptionObj.Details;
                DebugLogger.LogDebug(operationResult.Message);
                DebugLogger.LogDebug("SharepointManager.CheckInFile: End");
                return operationResult;
            }
            // GetFileFromServer runs Connect again, which reloads this thread's session state
            // before the file is read.
            operationResult = GetFileFromServer(fileUri, parentFolderUri);
            if (operationResult.OperationStatus != OperationStatusTypes.Success)
            {
                isValidAction = false;
                exceptionObj.Details = "File does not exists on server.";
                exceptionObj.Status = 13;
            }
            else if (operationResult.Tag is Microsoft.SharePoint.Client.File)
            {
                file = operationResult.Tag as Microsoft.SharePoint.Client.File;
                // Names are compared ignoring case, so "Report.DOCX" matches "report.docx". A
                // mismatch is reported as not on the server, with status 13.
                if (file == null || string.Compare(file.Name, fileName, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    isValidAction = false;
                    exceptionObj.Details = "File does not exists on server.";
                    exceptionObj.Status = 13;
                }
                else if (file.Level != FileLevel.Checkout && file.CheckOutType == CheckOutType.None)
                {
                    // The file counts as checked out when its Level is Checkout or its
                    // CheckOutType is anything but None. The call is refused only when both say
                    // otherwise.
                    isValidAction = false;
                    exceptionObj.Details = "File is not checked Out to any user";
                    exceptionObj.Status = 20;
                }
            }
            if (!isValidAction)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionObj);
                operationResult.Message = exceptionObj.Details;
                DebugLogger.LogDebug(operationResult.Message);
                DebugLogger.LogDebug("SharepointManager.CheckInFile: End");
                return operationResult;
            }
            bool stop = false;
            ClientContext clientContext = ClientContext;
            bool isUndoCheckOutExecuted = false;
            // As in UploadFile, the start position lets a retry resend the stream from the same
            // place.
            long startPosition = (fileStream != null && fileStream.CanSeek) ? fileStream.Position : 0;
            for (int index = 0; index < 2 && !stop; index++) //loop to remove errors on ExecuteQuery since we have seen it
            {
                if (index > 0)
                {
                    DebugLogger.LogDebug(CONST_FAILED_TO_EXECUTE_QUERY_TRYING_AGAIN);
                    if (fileStream.CanSeek)
                    {
                        fileStream.Position = startPosition;
                    }
                }
                try
                {
                    // isUndoCheckOutExecuted is set before ExecuteQuery, so a retry never queues
                    // the undo a second time, even when the first ExecuteQuery threw. The retry
                    // then goes straight to the upload.
                    if (!isUndoCheckOutExecuted)
                    {
                        if (file.Level == FileLevel.Checkout || file.CheckOutType != CheckOutType.None)
                        {
                            file.UndoCheckOut();
                            isUndoCheckOutExecuted = true;
                            clientContext.ExecuteQuery();
                        }
                    }
                    // The file was confirmed to exist on the server, so the upload is sent with
                    // overwrite set to true and is addressed by fileUri, not fileName.
                    Microsoft.SharePoint.Client.File.SaveBinaryDirect(clientContext, fileUri, fileStream, true);
                    operationResult = new OperationResult(OperationStatusTypes.Success, fileUri, null);
                    operationResult.Message = string.Format("{0} file is checked in successfully ", fileName);
                    DebugLogger.LogDebug(operationResult.Message);
                    stop = true;
                    ClientContext = clientContext;
                }
                catch (ClientRequestException exp)
                {
                    DebugLogger.LogError(exp, message);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, message, exp);
                    operationResult.Message = exp.Message;
                    //Server/Communication Error: Cannot invoke HTTP DAV Request. Please do not call ClientContext.ExecuteQuery until after the request is complete.
                    if (!string.IsNullOrEmpty(exp.Message))
                    {
                        // As in UploadFile, the pending batch is flushed up to twice and the next
                        // attempt, if any, uploads again. When this happens on the second attempt,
                        // the result stays Failed.
                        if (exp.Message.ToLower().Contains("cannot invoke http dav request."))
                        {
                            bool stop2 = false;
                            for (int index2 = 0; index2 < 2 && !stop2; index2++)//loop to retry execution of memnding query
                            {
                                if (index > 0)
                                {
                                    DebugLogger.LogDebug(CONST_FAILED_TO_EXECUTE_QUERY_TRYING_AGAIN);
                                }
                                stop = false;
                                try
                                {
                                    DebugLogger.LogDebug("Executing the pending query");
                                    DebugLogger.LogDebug("Start Executing the query to CheckInFile");
                                    clientContext.ExecuteQuery();
                                    DebugLogger.LogDebug("End Executing the query to CheckInFile");
                                    stop2 = true;
                                }
                                catch (ServerException ex)//The file already exists.
                                {
                                    exceptionObj = new ExceptionDetails();
                                    exceptionObj.Details = message;
                                    exceptionObj.Status = 16;
                                    DebugLogger.LogError(ex, message);
                                    operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionObj, ex);
                                    operationResult.Message = message;
                                }
                            }
                        }
                        else if (exp.Message.ToLower().Contains("the file already exists"))
                        {
                            // An existing-file message ends the loop with status 19.
                            stop = true;
                            message = string.Format("The file '{0}' already exists", fileName);
                            DebugLogger.LogError(exp, message);
                            exceptionObj = new ExceptionDetails();
                            exceptionObj.Details = message;
                            exceptionObj.Status = 19;
                            operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionObj, exp);
                            operationResult.Message = message;
                        }
                    }
                }
                catch (ServerException ex)
                {
                    // An unauthorized error ends the loop with status 8, and other server errors
                    // get status 16 and are retried.
                    if (ex.ServerErrorTypeName == "System.UnauthorizedAccessException")
                    {
                        exceptionObj.Details = string.Format("You are unauthorized to check in this file");
                        exceptionObj.Status = 8;
                        stop = true;
                    }
                    else
                    {
                        exceptionObj = new ExceptionDetails();
                        exceptionObj.Details = String.Format("Unable to check in the file \"{0}\"", fileName);
                        exceptionObj.Status = 16;
                    }
                    operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionObj, ex);
                    operationResult.Message = ex.Message;
                    DebugLogger.LogError(ex, ex.Message);
                    DebugLogger.LogError(exceptionObj.Details);
                }

                catch (Exception ex)
                {
                    // Any other exception is retried. Its text depends on the CheckOutType held by
                    // the local File object, which was read from the server before the undo.
                    if (file.CheckOutType == CheckOutType.None)
                    {
                        exceptionObj.Details = string.Format("File \"{0}\" is discard check out due to some error ", fileName);
                    }
                    else
                    {
                        exceptionObj.Details = string.Format("Unable to check in the file \"{0}\"", fileName);
                    }
                    exceptionObj.Status = 20;
                    operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionObj, ex);
                    operationResult.Message = ex.Message;
                    DebugLogger.LogError(ex, ex.Message);
                    DebugLogger.LogError(exceptionObj.Details);
                }
            }
            DebugLogger.LogDebug("SharepointManager.CheckInFile: End");
            return operationResult;
        }

        /// <summary>
        /// Undoes a check-out on a file found in the cached parent folder, retrying once, and
        /// returns the File in the Tag. On the first attempt, a server error of an unrecognized
        /// type is checked against the file's current server state, so an undo that took effect
        /// despite the error is reported as success.
        /// </summary>
        internal static OperationResult DiscardCheckOutFile(string fileUri, string parentFolderUri)
        {
            DebugLogger.LogDebug("SharepointManager.DiscardCheckOutFile: Start");
            OperationResult operationResult = Connect();
            ExceptionDetails exceptionObj = new ExceptionDetails();
            if (operationResult.OperationStatus != OperationStatusTypes.Success || !connectionTried.Item2)
            {
                DebugLogger.LogInfo("SharepointManager is not connected");
                DebugLogger.LogDebug("SharepointManager.DiscardCheckOutFile: End");
                return operationResult;
            }
            Microsoft.SharePoint.Client.File file = GetCachedFile(fileUri, parentFolderUri);
            if (file == null)
            {
                exceptionObj = new ExceptionDetails();
                exceptionObj.Details = "Unable to find the file. Please refresh the folder";
                exceptionObj.Status = 13;
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, exceptionObj);
                operationResult.Message = exceptionObj.Details;
                DebugLogger.LogDebug(exceptionObj.Details);
                DebugLogger.LogDebug("SharepointManager.DiscardCheckOutFile: End");
                return operationResult;
            }
            ClientContext clientContext = ClientContext;
            bool stop = false;
            for (int index = 0; index < 2 && !stop; index++) //loop to remove errors on ExecuteQuery since we have seen it
            {
                try
                {
                    if (index > 0)
                    {
                        DebugLogger.LogDebug("trying to execute the query again.");
                    }
                    // UndoCheckOut is queued on whatever File object file holds. After the
                    // first-attempt server check succeeds, that object is the one just read from
                    // the server.
                    file.UndoCheckOut();
                    clientContext.ExecuteQuery();
                    stop = true;
                    ClientContext = clientContext;
                    operationResult = new OperationResult(OperationStatusTypes.Success, file);
                    operationResult.Message = "File has been discard check Out successfully";
                    DebugLogger.LogDebug(operationResult.Message);
                }
                catch (ServerException ex)
                {
                    bool isSuccessDueToError = false;
                    DebugLogger.LogError(ex);
                    if (ex.ServerErrorTypeName == "System.UnauthorizedAccessException")
                    {
                        exceptionObj = new ExceptionDetails();
                        exceptionObj.Details = string.Format("You are unauthorized to checkOut \"{0}\" documnet", file.Name);
                        exceptionObj.Status = 8;
                        stop = true;
                    }
                    else if (ex.ServerErrorTypeName == "Microsoft.SharePoint.SPFileCheckOutException")
                    {
                        //File not Checkout
                        exceptionObj = new ExceptionDetails();
                        // An SPFileCheckOutException, matched by type name, gets status 20 and is
                        // retried once.
                        exceptionObj.Details = "Unable to discard check out the file";
                        exceptionObj.Status = 20;
                    }
                    else  if(index == 0)
                    {
                        // The file is read again from the server. A Level other than Checkout
                        // means the check-out is gone, so the result becomes Success and the loop
                        // stops. Otherwise the failure below is recorded, and the second attempt
                        // uses the file just read.
                        operationResult = GetFileFromServer(fileUri, parentFolderUri);
                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            file = operationResult.Tag as Microsoft.SharePoint.Client.File;
                            if (file != null && file.Level != FileLevel.Checkout)
                            {
                                isSuccessDueToError = true;
                            }
                            if (isSuccessDueToError)
                            {
                                stop = true;
                                operationResult = new OperationResult(OperationStatusTypes.Success, file);
                                operationResult.Message = "File is discard check out successfully";
                            }
                        }
                    }

                    if(!isSuccessDueToError)
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionObj);
                        operationResult.Message = exceptionObj.Details;
                    }
                    DebugLogger.LogDebug(operationResult.Message);
                }
                catch (Exception exp)
                {
                    exceptionObj = new ExceptionDetails();
                    exceptionObj.Details = "Unable to discard check out the file";
                    exceptionObj.Status = 20;
                    operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionObj);
                    operationResult.Message = exceptionObj.Details;
                    DebugLogger.LogDebug(operationResult.Message);
                    DebugLogger.LogError(exp);
                }
            }
            DebugLogger.LogDebug("SharepointManager.DiscardCheckOutFile: End");
            return operationResult;
        }

        /// <summary>
        /// Returns the text of the first DescriptionAttribute on an enum member, or the member name
        /// when it has none. A member Docs marked [Description("Documents")] gives "Documents", and
        /// an unmarked member Docs gives "Docs".
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            string description = string.Empty;
            // The field is looked up by the ToString name, so value must be a single named member.
            // For a combined flags value or an undefined number, no field matches and fi is null.
            FieldInfo fi = value.GetType().GetField(value.ToString());

            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.
            GetCustomAttributes(typeof(DescriptionAttribute), false);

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
        /// Loads the file from the server rather than the session cache, so its check-out state is current.
        /// The Tag of a successful result holds the File.
        /// </summary>
        internal static OperationResult GetFileFromServer(string fileUri, string parentFolderUri)
        {
            DebugLogger.LogDebug("SharepointManager.GetFileFromServer: Start");
            OperationResult operationResult = Connect();
            if (operationResult.OperationStatus != OperationStatusTypes.Success || !connectionTried.Item2)
            {
                DebugLogger.LogInfo("SharepointManager is not connected");
                return operationResult;
            }
            try
            {
                ClientContext clientContext = ClientContext;
                // Only the parent's Files are loaded, and nothing is written to the LibraryFolders
                // cache.
                Folder folder = clientContext.Web.GetFolderByServerRelativeUrl(parentFolderUri);
                clientContext.Load(folder, a => a.Files);
                clientContext.ExecuteQuery();
                // The file is picked by an exact, case-sensitive ServerRelativeUrl match, so
                // fileUri must be spelled the way the server returns it.
                Microsoft.SharePoint.Client.File file = folder.Files.FirstOrDefault(x => x.ServerRelativeUrl == fileUri);
                // A missing file gives a Failed result with the not-found text instead of an
                // exception.
                operationResult = file == null ? new OperationResult(OperationStatusTypes.Failed, CONST_FILE_NOTFOUND) : new OperationResult(OperationStatusTypes.Success, file);
            }
            catch (Exception exp)
            {
                DebugLogger.LogError(exp, exp.Message);
                operationResult = new OperationResult(OperationStatusTypes.Failed, exp);
            }
            DebugLogger.LogDebug("SharepointManager.GetFileFromServer: End");
            return operationResult;
        }
        /// <summary>
        /// Looks a file up in the session's folder cache without any server call. It returns null
        /// when the parent is not cached, its Files were never loaded, the file is not among them
        /// or the lookup threw. The parent is matched ignoring case, and the file's URL must match
        /// exactly.
        /// </summary>
        private static Microsoft.SharePoint.Client.File GetCachedFile(string fileUri, string parentFolderUri)
        {
            DebugLogger.LogDebug("SharepointManager.GetCachedFile: Start");
            Microsoft.SharePoint.Client.Folder folder = null;
            Microsoft.SharePoint.Client.File file = null;
            DebugLogger.LogDebug("fileUri: " + fileUri);
            DebugLogger.LogDebug("parentFolderuri: " + parentFolderUri);
            // Only fileUri is checked here; an empty parentFolderUri is handled by
            // GetCachedLibrary returning null.
            if (string.IsNullOrEmpty(fileUri))
            {
                DebugLogger.LogDebug("parent folder uri is empty");
                DebugLogger.LogDebug("SharepointManager.GetCachedFile: End");
                return file;
            }
            try
            {
                folder = GetCachedLibrary(parentFolderUri);
                // AreItemsAvailable is false for a cached folder whose Files were never loaded,
                // and enumerating such a collection would throw.
                if (folder == null || folder.Files == null || !folder.Files.AreItemsAvailable)
                {
                    DebugLogger.LogDebug("Unable to get the folder or its files.");
                }
                else
                {
                    // Files whose ServerRelativeUrl was not loaded are skipped instead of
                    // throwing.
                    file = folder.Files.FirstOrDefault(x => x.IsPropertyAvailable("ServerRelativeUrl") && x.ServerRelativeUrl == fileUri);
                    if (file == null)
                    {
                        DebugLogger.LogDebug(string.Format("{0} having url: {1}", CONST_FILE_NOTFOUND, fileUri));
                    }
                    else
                    {
                        DebugLogger.LogDebug(string.Format("successfully retrieved the file having url: {0}", fileUri));
                    }
                }
            }
            catch (Exception exp)
            {
                DebugLogger.LogError(exp, exp.Message);
            }
            DebugLogger.LogDebug("SharepointManager.GetCachedFile: End");
            return file;
        }
        /// <summary>
        /// Finds a cached folder by ServerRelativeUrl, ignoring case, and returns the first match
        /// or null. The whole URL must match, so "/sites/team/shared" finds "/sites/team/Shared"
        /// but "/sites/team/Shared/" does not. mSession must already be loaded.
        /// </summary>
        private static Microsoft.SharePoint.Client.Folder GetCachedLibrary(string folderUrl)
        {
            DebugLogger.LogDebug("SharepointManager.GetCachedLibrary: Start");
            Microsoft.SharePoint.Client.Folder folder = null;
            if (string.IsNullOrEmpty(folderUrl))
            {
                DebugLogger.LogDebug("folder uri is empty");
                DebugLogger.LogDebug("SharepointManager.GetCachedLibrary: End");
                return folder;
            }
            if (mSession.LibraryFolders == null)
            {
                DebugLogger.LogDebug("SharepointManager.GetCachedLibrary: End");
                return folder;
            }
            DebugLogger.LogDebug("folderuri: " + folderUrl);
            List<Microsoft.SharePoint.Client.Folder> libraries = mSession.LibraryFolders;
            var index = libraries.FindIndex(item => item.ServerRelativeUrl.Equals(folderUrl, StringComparison.InvariantCultureIgnoreCase));
            if (index >= 0)
            {
                folder = libraries[index];
                DebugLogger.LogDebug("Successfully reterived the folder " + folder.Name);
            }
            else
            {
                DebugLogger.LogDebug(string.Format("{0} having url: {1}", CONST_FOLDER_NOTFOUND, folderUrl));
            }
            DebugLogger.LogDebug("SharepointManager.GetCachedLibrary: End");
            return folder;
        }

        /// <summary>
        /// Puts a loaded folder at the front of the session's LibraryFolders cache, replacing its
        /// old entry and dropping every cached folder beneath it, then does the same for each
        /// loaded subfolder. It returns false and stores nothing when the folder is null or its
        /// Name or ServerRelativeUrl is not loaded.
        /// </summary>
        private static bool SetCachedLibrary(Microsoft.SharePoint.Client.Folder folder)
        {
            DebugLogger.LogDebug("SharepointManager.SetCachedLibrary: Start");
            bool status = false;
            if(folder == null || !folder.IsPropertyAvailable("Name") || !folder.IsPropertyAvailable("ServerRelativeUrl"))
            {
                DebugLogger.LogDebug("SharepointManager.SetCachedLibrary: End");
                return status;
            }
            // The subfolders are read before the list changes and are cached after the folder
            // itself.
            FolderCollection subFolders = folder.Folders;
            if (mSession.LibraryFolders == null)
            {
                // For the first entry, the list is created with this folder, and there are no old
                // entries to remove.
                mSession.LibraryFolders = new List<Microsoft.SharePoint.Client.Folder>();
                mSession.LibraryFolders.Add(folder);
                status = true;
            }
            else
            {
                List<Microsoft.SharePoint.Client.Folder> libraries = mSession.LibraryFolders;
                var id = folder.ServerRelativeUrl;
                // The old entry for the same path (the first match, ignoring case) is removed so
                // that the fresh object takes its place.
                var index = libraries.FindIndex(item => item.ServerRelativeUrl.Equals(id, StringComparison.InvariantCultureIgnoreCase));
                if (index >= 0)
                {
                    libraries.RemoveAt(index);
                }
                // Descendants are matched by the path plus "/". Caching "/sites/team/Shared" drops
                // "/sites/team/Shared/Reports" and "/sites/team/Shared/Reports/Old" but keeps
                // "/sites/team/SharedArchive". The loaded subfolders are added back below.
                string parentFolderUri = string.Format("{0}/", id);
                libraries.RemoveAll(item => item.ServerRelativeUrl.StartsWith(parentFolderUri, StringComparison.InvariantCultureIgnoreCase));
                // Inserting at index 0 puts the most recently cached folder first, where the
                // FindIndex in GetCachedLibrary reaches it first.
                libraries.Insert(0, folder);
                status = true;
            }
            //add subfolder in cache as well
            if (status && subFolders != null && subFolders.AreItemsAvailable && subFolders.Count() > 0)
            {
                // Each child call runs the same replace-and-drop step for its own path. The
                // recursion stops at subfolders whose own Folders collection is not loaded.
                for (int index = 0; index < subFolders.Count; index++)
                {
                    // An exception from one child is swallowed so that the remaining children are
                    // still cached.
                    try { SetCachedLibrary(subFolders[index]); } catch { }
                }
            }
            DebugLogger.LogDebug("SharepointManager.SetCachedLibrary: End");
            return status;
            
        }

        /// <summary>
        /// Replaces the cache entries for folderUri and everything beneath it with folder and its
        /// loaded subfolders, appending at the end of the list instead of the front. With folder
        /// null it only removes: folderUri "/sites/team/Shared" purges that entry and every
        /// "/sites/team/Shared/..." entry.
        /// </summary>
        private static bool UpdateCachedFolder(Microsoft.SharePoint.Client.Folder folder, string folderUri)
        {
            DebugLogger.LogDebug("SharepointManager.UpdateCachedFolder: Start");
            bool status = false;
            if (string.IsNullOrEmpty(folderUri))
            {
                DebugLogger.LogDebug("parent folder uri is null");
                DebugLogger.LogDebug("SharepointManager.UpdateCachedFolder: End");
                return status;
            }
            if (mSession.LibraryFolders == null)
            {
                DebugLogger.LogDebug("SharepointManager.UpdateCachedFolder: End");
                return status;
            }
            DebugLogger.LogDebug("folderuri: " + folderUri);
            List<Microsoft.SharePoint.Client.Folder> libraries = mSession.LibraryFolders;
            try
            {
                //remove parent folder
                libraries.RemoveAll(item => item.ServerRelativeUrl.Equals(folderUri, StringComparison.InvariantCultureIgnoreCase));
                string parentFolderUri = folderUri;
                // A slash is added only when missing, so "/a/b" and "/a/b/" both use the
                // descendant prefix "/a/b/".
                if (!folderUri.EndsWith("/"))
                {
                    parentFolderUri = string.Format("{0}/", folderUri);
                }
                libraries.RemoveAll(item => item.ServerRelativeUrl.StartsWith(parentFolderUri, StringComparison.InvariantCultureIgnoreCase));

                //Add folder as well as its sub folder
                if (folder != null)
                {
                    libraries.Add(folder);
                    mSession.LibraryFolders = libraries;
                    if (folder.IsPropertyAvailable("Folders") && folder.Folders.AreItemsAvailable)
                    {
                        int count = folder.Folders.Count;
                        Folder subFolder = null;
                        for (int index = 0; index < count; index++)
                        {
                            subFolder = folder.Folders[index];
                            if(subFolder != null && subFolder.IsPropertyAvailable("ServerRelativeUrl"))
                            {
                                // Each subfolder call removes and re-adds that subfolder's own
                                // subtree.
                                UpdateCachedFolder(subFolder, subFolder.ServerRelativeUrl);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Exceptions are logged, not rethrown, and removals done before the exception stay
                // in effect.
                DebugLogger.LogDebug(exp);
            }
            DebugLogger.LogDebug("SharepointManager.UpdateCachedFolder: End");
            return status;
        }

        /// <summary>
        /// Resets this thread's session, credential and connection flags, then reloads the session
        /// for the request's token key and builds the NetworkCredential from its user's login,
        /// password and domain. mPortalUri is not touched, so PortalUri must be set on this thread
        /// beforehand.
        /// </summary>
        public static OperationResult RetrieveFromCache()
        {
            DebugLogger.LogDebug("SharepointManager.RetrieveFromCache: Start");
            connectionTried = new Tuple<bool, bool>(false, false);
            OperationResult operationResult = null;
            mSession = null;
            mCredential = null;
            try
            {
                // A missing header or session ends in the catch: a null session throws at the next
                // member access, and the flags stay false.
                mSession = Global.TokenManager.GetSession(AccessTokenKey);

                DebugLogger.LogDebug(string.Format("portal Uri: {0}", mPortalUri));
                if (mSession.ClientContext == null)
                {
                    // Creating the dictionary here lets the ClientContext getter and setter rely
                    // on it.
                    mSession.ClientContext = new Dictionary<Uri, ClientContext>();
                }
                mCredential = new NetworkCredential(mSession.User.Login, mSession.User.Password, mSession.User.Domain);
                operationResult = new OperationResult(OperationStatusTypes.Success, "success");
                ClientContext clientContext = ClientContext;
                // Item1 marks the session as loaded, and Item2 tells Connect whether it can skip
                // building a context.
                connectionTried = new Tuple<bool, bool>(true, (clientContext != null));
            }
            catch (Exception exp)
            {
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, exp);
                operationResult.Message = exp.Message;
                DebugLogger.LogError(exp);
            }
            DebugLogger.LogDebug("SharepointManager.RetrieveFromCache: End");
            return operationResult;
        }

        /// <summary>
        /// Keeps one ClientContext per portal URI in the session, so a later Connect that loads the
        /// same session and portal finds it and does not reconnect. The getter returns null when no
        /// portal is set or the dictionary is missing or has no entry, and with a portal set it
        /// needs mSession loaded. The setter adds or replaces the entry under mPortalUri, which
        /// must not be null for Dictionary.Add.
        /// </summary>
        private static ClientContext ClientContext
        {
            get
            {
                if (mPortalUri == null || mSession.ClientContext == null || !mSession.ClientContext.ContainsKey(mPortalUri))
                {
                    return null;
                }
                return mSession.ClientContext[mPortalUri];
            }
            set
            {
                if (mSession.ClientContext == null)
                {
                    mSession.ClientContext = new Dictionary<Uri, ClientContext>();
                    mSession.ClientContext.Add(mPortalUri, value);
                }
                else
                {
                    if (mSession.ClientContext.ContainsKey(mPortalUri))
                    {
                        mSession.ClientContext[mPortalUri] = value;
                    }
                    else
                    {
                        mSession.ClientContext.Add(mPortalUri, value);
                    }
                }
            }
        }
        /// <summary>
        /// Checks, in this order, that the request has a tokenkey header, that Global.TokenManager
        /// has a session for it, that a persistence server is returned and that it has a portal
        /// URI. It returns false with a ValidationFailure result naming the first failed check, and
        /// true with a Success result otherwise. As a side effect it stores the header value in
        /// mAccessTokenKey.
        /// </summary>
        public static bool ValidateRequest(ref OperationResult operationResult)
        {
            bool status = true;
            mAccessTokenKey = AccessTokenKey;
            operationResult = new OperationResult(OperationStatusTypes.Success, "successfull");
            string message;
            // The persistence server is requested before any check runs, so this call is made even
            // when the token key is missing.
            IPersistenceServer persistenceObj = BALCommon.GetPersistenceServer(null, null, null);
            if (string.IsNullOrEmpty(mAccessTokenKey))
            {
                status = false;
                message = "AccessTokenKey should not be null.";
                DebugLogger.LogInfo(message);
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, message);
            }
            else if (Global.TokenManager.GetSession(mAccessTokenKey) == null)
            {
                status = false;
                message = "Unable to get the session";
                DebugLogger.LogInfo(message);
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, message);
            }
            else if (persistenceObj == null)
            {
                status = false;
                message = "PersistenceServer should not be null.";
                DebugLogger.LogInfo(message);
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, message);
            }
            else if (persistenceObj.PortalUri == null)
            {
                status = false;
                message = "Portal uri should not be null.";
                DebugLogger.LogInfo(message);
                operationResult = new OperationResult(OperationStatusTypes.ValidationFailure, message);
            }
            return status;
        }

        public static string AccessTokenKey
        {
            get
            {
                // Needs a live HTTP request, since HttpContext.Current is null outside one. A
                // missing header reads as null, which ValidateRequest reports as a validation
                // failure.
                return System.Web.HttpContext.Current.Request.Headers["tokenkey"];
            }
        }

        /// <summary>
        /// Setting the portal on one thread has no effect on others, and the value stays on a
        /// pooled thread until it is set again. It chooses the site that Connect targets and the
        /// session's dictionary key for the ClientContext.
        /// </summary>
        public static Uri PortalUri
        {
            get
            {
                return mPortalUri;
            }
            set
            {
                mPortalUri = value;
            }
        }
    }
}
