/*
 * Exposes a WCF service over source-controlled artifacts, templates, custom controls, attachments
 * and file versions by turning each request into calls on a ResourceRepository. Most operations
 * share one shape: they log a start marker, resolve the caller's persistence server through
 * BALCommon, check the required inputs taken from arguments, a JSON payload or HTTP headers, build
 * a fresh repository for that server and a file-type string, delegate to it, then log the elapsed
 * time and an end marker. When the server or an input is missing they log and return a default
 * such as null, -1, false or an empty string instead of failing. A few operations open a temporary
 * persistence server for another project or team from request headers and the caller's token
 * session, use it, and may ask the token manager to clear it afterwards. Rename and move perform
 * either the soft or the hard step per call, chosen by a flag, while delete and update run the
 * soft step and then the hard step within one call.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using torneTo.BAL;
using torneTo.BAL.Models;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Common.Entities.SmartDocs;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Persistence;
using torneTo.Web.Services.OAuth;
using System.Configuration;
using torneTo.Web.Common.Mongo;

namespace torneTo.Web.Services
{
    /// <summary>
    /// The class declares no fields, so its operations share no state of their own; everything they
    /// need comes from the current request, BALCommon, Global.TokenManager and a ResourceRepository
    /// built inside each call. Several methods catch, log and return their default result, while
    /// the version-management and copy methods log and then rethrow, so their failures leave the
    /// service method.
    /// </summary>
    [ErrorBehavior(EnforceFaultContract = false, ErrorHandlerType = typeof(ErrorHandler))]
    public class ResourceService : IResourceService
    {
        /// <summary>
        /// Gets collection of ScItems "e.g requirements" depending on filetype
        /// </summary>
        /// <param name="type">Type of the artifact</param>
        /// <param name="withCreatedInfo">whether first and last authors emails should be returned or not</param>
        /// <param name="withWorkItem">whether first and last work items should be returned or not</param>
        /// <returns></returns>
        public ScItemCollection GetScItemCollection(string type, bool withCreatedInfo, bool withWorkItem, bool folderFileFromServer, bool isDeleted = false, bool withModifiedInfo = false,string secondaryPersistenceGuid="")
        {
            // The whole body after the start marker sits in a try block, so any failure in server
            // lookup or in the repository is logged and the method returns null rather than a
            // partial collection.
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_SC_ITEM_COLLECTION);

            // DateTime.Now.Ticks counts 100-nanosecond intervals; the start value is kept here and
            // replaced by the difference at the end, a pattern repeated by most methods in this
            // class.
            long lngTicks = DateTime.Now.Ticks;

            ScItemCollection scItemCollection = null;
            try
            {
                IPersistenceServer persistenceServer = null;

                BALCommon.LogRequestInfo();


                // An empty secondaryPersistenceGuid means the caller's main connection; a
                // non-empty one selects a connection registered under that key, such as the ones
                // GetSpecificProjectScItemCollection and CopyVersion add to the session's
                // SecondaryConnectionInfo.
                if(string.IsNullOrEmpty(secondaryPersistenceGuid))
                {
                     persistenceServer = BALCommon.GetPersistenceServer();
                }
                else
                {
                    persistenceServer = BALCommon.GetPersistenceServer(secondaryPersistenceGuid);
                }

                // With no server found, scItemCollection stays null and that null is what the
                // caller receives; no exception is raised for this case.
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    ResourceRepository repository = new ResourceRepository(persistenceServer, type);
                    // The type string is passed both to the repository constructor and to the
                    // query, and the flags go through unchanged, so withCreatedInfo, withWorkItem,
                    // isDeleted and withModifiedInfo only shape what the repository returns.
                    scItemCollection = repository.GetScItemCollection(type, withCreatedInfo, withWorkItem, folderFileFromServer, isDeleted, withModifiedInfo);

                }
            }
            catch (Exception excep)
            {

                DebugLogger.LogError(excep);
            }

            lngTicks = DateTime.Now.Ticks - lngTicks;

            // The elapsed ticks are wrapped in a DateTime and its Second property is logged, so
            // 35,000,000 ticks (3.5 seconds) are reported as 3 secs; the minutes part of the
            // elapsed time does not appear in this figure.
            DebugLogger.LogInfo("Time taken to get directory is: " + new DateTime(lngTicks).Second.ToString() + "secs.");

            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_SC_ITEM_COLLECTION);
            return scItemCollection;
        }

        /// <summary>
        /// Gets the image scfile "e.g. a png built from a diagram"
        /// </summary>
        /// <param name="fileType">Type of the artifact</param>
        /// <param name="withWorkItem">whether work items should be returned or not</param>
        /// <returns></returns>
        public Stream GetFile(string fileType, bool withWorkItem)
        {

            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_FILE);

            long lngTicks = DateTime.Now.Ticks;

            Stream resultStream = null;
            BALCommon.LogRequestInfo();


            // The artifact path arrives in an HTTP header rather than in the URI, so this reads
            // the raw HTTP request property from the WCF operation context and URL-decodes the
            // header value; for example "Req%20One.xml" becomes "Req One.xml", and an unencoded
            // plus sign would be decoded to a space.
            HttpRequestMessageProperty httpRequestPropertyObj = OperationContext.Current.IncomingMessageProperties[Constants.HTTP_REQUEST] as HttpRequestMessageProperty;
            string scServerPath = HttpUtility.UrlDecode(httpRequestPropertyObj.Headers.Get(Constants.RESOURCE_PATH));



            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            // A missing header makes Headers.Get return null, UrlDecode passes that null through,
            // and IsNullOrEmpty then routes the call to the logging branch, leaving resultStream
            // null.
            if (persistenceServer == null || string.IsNullOrEmpty(scServerPath))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, fileType);
                // The repository returns the stream itself, and it is handed back to WCF as the
                // response body without being read or wrapped here.
                resultStream = repository.GetFile(scServerPath, fileType, withWorkItem);
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to get file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");

            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_FILE);
            return resultStream;
        }

        /// <summary>
        /// Gets the file without work item.
        /// </summary>
        /// <param name="fileType">Type of the artifact</param>
        /// <returns></returns>
        public ISourceControlFile GetFileWithoutWorkItem(string fileType)
        {

            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_FILE_WITHOUT_WORKITEM);

            long lngTicks = DateTime.Now.Ticks;

            ISourceControlFile resultStream = null;
            BALCommon.LogRequestInfo();
            // Same header-based path lookup as GetFile, but the repository is asked for an
            // ISourceControlFile object via GetFileWithoutId, and withWorkItem is not part of this
            // call.
            HttpRequestMessageProperty httpRequestPropertyObj = OperationContext.Current.IncomingMessageProperties[Constants.HTTP_REQUEST] as HttpRequestMessageProperty;
            string scServerPath = HttpUtility.UrlDecode(httpRequestPropertyObj.Headers.Get(Constants.RESOURCE_PATH));

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null || string.IsNullOrEmpty(scServerPath))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, fileType);
                resultStream = repository.GetFileWithoutId(scServerPath);
            }

            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to get file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");

            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_FILE_WITHOUT_WORKITEM);

            return resultStream;
        }

        /// <summary>
        /// Gets the latest changeset id corresponding to a file.
        /// </summary>
        /// <returns>The latest changeset id.</returns>
        public int GetLatestChangeSetID(string fileType)
        {
            // -1 is the result whenever the server or the path header is missing, so callers have
            // to treat -1 as "no changeset found" rather than a real identifier.
            int latestChangeSetID = -1;

            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_LATEST_CHANGE_SET_ID);
            BALCommon.LogRequestInfo();


            HttpRequestMessageProperty httpRequestPropertyObj = OperationContext.Current.IncomingMessageProperties[Constants.HTTP_REQUEST] as HttpRequestMessageProperty;
            string scServerPath = HttpUtility.UrlDecode(httpRequestPropertyObj.Headers.Get(Constants.RESOURCE_PATH));



            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null || string.IsNullOrEmpty(scServerPath))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, fileType);
                latestChangeSetID = repository.GetLatestChangeSetID(scServerPath);
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_LATEST_CHANGE_SET_ID);
            return latestChangeSetID;
        }


        /// <summary>
        /// Checks- in the file corresponding to the specified type
        /// </summary>
        /// <param name="serviceDataParam">Type, path, contents and work item options of the artifact</param>
        /// <returns></returns>
        public int CheckInFile(ServiceDataParam serviceDataParam)
        {
            // -1 is returned when the server or ServerPath is missing; in that case neither the
            // check-in nor the background image step below runs.
            int returnStatus = -1;
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.CHECKIN_FILE);

            long lngTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            string scServerPath = serviceDataParam.ServerPath;
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null || string.IsNullOrEmpty(scServerPath))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {

                ResourceRepository repository = new ResourceRepository(persistenceServer, serviceDataParam.Type);

                // FileData is wrapped in a MemoryStream that is disposed as soon as CheckInFile
                // returns, so the repository has to finish reading it within that call; a null
                // FileData makes the MemoryStream constructor throw, and nothing in this method
                // catches it.
                using (MemoryStream filestream = new MemoryStream(serviceDataParam.FileData))
                {
                    returnStatus = repository.CheckInFile(scServerPath, filestream, serviceDataParam.Type, serviceDataParam.WithWorkItem);
                }

                // The image and description update runs on a separate task that is started
                // whatever status the check-in returned and is never awaited, so the method
                // returns returnStatus straight away and exceptions thrown inside the task do not
                // reach the caller; the captured repository and serviceDataParam stay in use after
                // the method has returned.
                Task.Factory.StartNew(() =>
                {
                    if (serviceDataParam.ImagePath != null)
                    {
                        // Missing description, start tag or end tag values are replaced with empty
                        // strings, so SaveDescAndImageinWiDescription always receives non-null
                        // text for these three arguments.
                        string workitemDescription = string.Empty;
                        string startTag = string.Empty;
                        string endTag = string.Empty;

                        if (serviceDataParam.ImageDescription != null)
                        {
                            // The description arrives as raw bytes and is decoded as UTF-8 here;
                            // bytes that are not valid UTF-8 are replaced with the Unicode
                            // replacement character rather than causing an error.
                            workitemDescription = Encoding.UTF8.GetString(serviceDataParam.ImageDescription);
                        }

                        if (serviceDataParam.StartTag != null)
                        {
                            startTag = serviceDataParam.StartTag;
                        }

                        if (serviceDataParam.EndTag != null)
                        {
                            endTag = serviceDataParam.EndTag;
                        }

                        // ImagePath is resolved to an absolute, normalized path and must lie under
                        // the workspace folder: with WorkspaceFolder "D:\ws" the root becomes
                        // "D:\ws\", so "D:\ws\img\a.png" passes, while "D:\ws2\a.png" and
                        // "D:\ws\..\a.png" (which normalizes to "D:\a.png") fail; the comparison
                        // ignores letter case.
                        string imageFullPath = Path.GetFullPath(serviceDataParam.ImagePath);
                        string workspaceRoot = Path.GetFullPath(BALCommon.WorkspaceFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                        if (!imageFullPath.StartsWith(workspaceRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            DebugLogger.LogInfo("Image path is outside the workspace folder.");
                            // This return leaves only the lambda; the check-in result computed
                            // above is unaffected and still returned to the caller.
                            return;
                        }

                        // The whole image file is read into memory before the stream is built, so
                        // the file is no longer held open while the work item description is
                        // saved.
                        byte[] imagebytes = File.ReadAllBytes(imageFullPath);

                        using (MemoryStream imageStream = new MemoryStream(imagebytes))
                        {

                            repository.SaveDescAndImageinWiDescription(imageStream, workitemDescription, serviceDataParam.WorkItemId, serviceDataParam.Type, serviceDataParam.FileName, startTag, endTag, serviceDataParam.MaintainOldDescription);
                        }
                    }

                    return;

                });
            }

            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to check in file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");

            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.CHECKIN_FILE);
            return returnStatus;
        }


        /// <summary>
        /// Saves the file content without version control as a scfile
        /// </summary>
        /// <param name="serviceDataParam">Type, path, contents and work item options of the artifact</param>
        public void Save(ServiceDataParam serviceDataParam)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.SAVE);

            long lngTicks = DateTime.Now.Ticks;

            BALCommon.LogRequestInfo();

            // Save follows the same checks as CheckInFile, requiring a server and a non-empty
            // ServerPath, but returns nothing, so the caller gets no signal when these checks fail
            // or when the repository declines the save.
            string scServerPath = serviceDataParam.ServerPath;
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null || string.IsNullOrEmpty(scServerPath))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, serviceDataParam.Type);
                // The MemoryStream over FileData is disposed as soon as repository.Save returns,
                // so the repository must consume it within that call.
                using (MemoryStream filestream = new MemoryStream(serviceDataParam.FileData))
                {
                    repository.Save(scServerPath, filestream, serviceDataParam.Type, serviceDataParam.WithWorkItem);
                }
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to save file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");

            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.SAVE);
        }

        /// <summary>
        /// Saves FileContentAsTemplate.
        /// </summary>
        /// <param name="templateFileParam">The template file parameter.</param>
        public void SaveAsTemplate(TemplateFile templateFileParam)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.SAVE_AS_TEMPLATE);
            long lngTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            // Only the template Name is checked here; FileType is an enum, so its ToString below
            // always yields a name or a number rather than null.
            if (persistenceServer == null || string.IsNullOrEmpty(templateFileParam.Name))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, templateFileParam.FileType.ToString());
                // The handler is attached before SaveAsTemplate runs so that, while saving, the
                // repository can ask this service for the work item type of a file type; the
                // handler reads the request's token header, so it relies on being raised while the
                // request's HttpContext is still current.
                repository.OnGetWorkItemType += new ResourceRepository.GetWorkItemType(Repository_OnGetWorkItemType);
                repository.SaveAsTemplate(templateFileParam);
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to SaveAsTemplate file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.SAVE_AS_TEMPLATE);
        }

        /// <summary>
        /// Moves the template item.
        /// </summary>
        /// <param name="param">The parameter.</param>
        public void MoveTemplateItem(UpdateTemplateParam param)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.MOVE_TEMPLATE_ITEM);
            string fileName = param.FileName, fileType = param.FileType;
            long lngTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            // Moving a template needs both the file type and the file name from the parameter
            // object; when either is empty the call only logs, and the caller receives no error.
            if (persistenceServer == null || string.IsNullOrEmpty(fileType) || string.IsNullOrEmpty(fileName))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, fileType);
                repository.MoveTemplateItem(param);
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to MoveTemplateItem is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.MOVE_TEMPLATE_ITEM);
        }

        /// <summary>
        /// Moves the template to recycle bin.
        /// </summary>
        /// <param name="param">The parameter.</param>
        public void MoveTemplateToRecycleBin(UpdateTemplateParam param)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.MOVE_TEMPLATE_TO_RECYCLE_BIN);
            string fileName = param.FileName, fileType = param.FileType;
            long lngTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            // Same required inputs as MoveTemplateItem; the repository does the recycle-bin move,
            // and nothing is returned to signal success or failure.
            if (persistenceServer == null || string.IsNullOrEmpty(fileType) || string.IsNullOrEmpty(fileName))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, fileType);
                repository.MoveTemplateToRecycleBin(param);
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to MoveTemplateToRecycleBin file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.MOVE_TEMPLATE_TO_RECYCLE_BIN);
        }

        /// <summary>
        /// Restores the template file.
        /// </summary>
        /// <param name="param">The parameter.</param>
        public void RestoreTemplateFile(UpdateTemplateParam param)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.RESTORE_TEMPLATE_FILE);
            string fileName = param.FileName, fileType = param.FileType;
            long lngTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            // Restoring out of the recycle bin uses the same checks; the whole UpdateTemplateParam
            // object is handed on so the repository can read any further fields it needs.
            if (persistenceServer == null || string.IsNullOrEmpty(fileType) || string.IsNullOrEmpty(fileName))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, fileType);
                repository.RestoreTemplateFile(param);
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to Restore Template File is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.RESTORE_TEMPLATE_FILE);
        }

        /// <summary>
        /// Renames the template file.
        /// </summary>
        /// <param name="param">The parameter.</param>
        public void RenameTemplateFile(UpdateTemplateParam param)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.RENAME_TEMPLATE_FILE);
            string fileName = param.FileName, newFileName = param.NewFileName, fileType = param.FileType;
            long lngTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            // Renaming additionally requires NewFileName, so a rename with an empty new name never
            // reaches the repository.
            if (persistenceServer == null || string.IsNullOrEmpty(fileType) || string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(newFileName))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, fileType);
                repository.RenameTemplateFile(param);
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to RenameTemplateFile file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.RENAME_TEMPLATE_FILE);
        }

        /// <summary>
        /// Deletes the template file.
        /// </summary>
        /// <param name="param">The parameter.</param>
        public void DeleteTemplateFile(UpdateTemplateParam param)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.DELETE_TEMPLATE_FILE);
            string fileName = param.FileName, fileType = param.FileType;
            long lngTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            // Deleting a template uses the same three checks as the other template operations and
            // returns no result of its own.
            if (persistenceServer == null || string.IsNullOrEmpty(fileType) || string.IsNullOrEmpty(fileName))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, fileType);
                repository.DeleteTemplateFile(param);
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to DeleteTemplateFile file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.DELETE_TEMPLATE_FILE);
        }

        /// <summary>
        /// Checks the template file exist.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns></returns>
        public WAStatusCode CheckTemplateFileExist(UpdateTemplateParam param)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.CHECK_TEMPLATE_FILE_EXIST);
            // The status starts as WIAlreadyExists and stays so when the server or an input is
            // missing or an exception is caught, so a caller cannot tell those cases apart from a
            // real "already exists" answer.
            WAStatusCode statusCode = WAStatusCode.WIAlreadyExists;
            try
            {
                string fileName = param.FileName, fileType = param.FileType;
                long lngTicks = DateTime.Now.Ticks;
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null || string.IsNullOrEmpty(fileType) || string.IsNullOrEmpty(fileName))
                {
                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else
                {
                    ResourceRepository repository = new ResourceRepository(persistenceServer, fileType);
                    statusCode = repository.CheckTemplateFileAlreadyExist(param);
                }
                lngTicks = DateTime.Now.Ticks - lngTicks;
                DebugLogger.LogInfo("Time taken to CheckTemplateFileExist file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.CHECK_TEMPLATE_FILE_EXIST);
            return statusCode;
        }

        /// <summary>
        /// Checks the template file association.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns></returns>
        public WAStatusCode CheckTemplateFileAssociation(UpdateTemplateParam param)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.CHECK_TEMPLATE_FILE_ASSOCIATION);
            // As in CheckTemplateFileExist, WIAlreadyExists is the value returned for missing
            // inputs, a missing template GUID or a caught exception.
            WAStatusCode statusCode = WAStatusCode.WIAlreadyExists;
            try
            {
                string fileName = param.FileName, fileType = param.FileType, templateFileGuid = param.TempFileGuid;
                long lngTicks = DateTime.Now.Ticks;
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null || string.IsNullOrEmpty(fileType) || string.IsNullOrEmpty(fileName))
                {
                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else if (!param.IsFolder && string.IsNullOrEmpty(templateFileGuid))
                {
                    DebugLogger.LogInfo(string.Format("{0}-Value:{1}", "Template GUID is null or empty.", templateFileGuid));

                }
                else
                {
                    ResourceRepository repository = new ResourceRepository(persistenceServer, fileType);
                    statusCode = repository.CheckTemplateFileAssociation(param);
                }
                lngTicks = DateTime.Now.Ticks - lngTicks;

                // Unlike the other timings this one logs minutes, seconds and milliseconds of the
                // elapsed time: 12,345,000 ticks (1.2345 seconds) log as 0 mins, 1 secs and 234
                // milliseconds.
                DebugLogger.LogInfo("Time taken to CheckTemplateFileAssociation is: " + new DateTime(lngTicks).Minute.ToString() + "mins and " + new DateTime(lngTicks).Second.ToString() + "secs and " + new DateTime(lngTicks).Millisecond.ToString() + " milliseconds.");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.CHECK_TEMPLATE_FILE_ASSOCIATION);
            return statusCode;
        }

        /// <summary>
        /// Adds the file.
        /// </summary>
        /// <param name="fileInfo">The file information.</param>
        /// <returns></returns>
        public async Task<ScFileItem> AddFile(UploadDataInfo fileInfo)
        {
            // AddFile resolves the work item type and any type mapping on the request thread, then
            // runs the repository upload on a separate task and awaits it, returning the created
            // item or null when no server is found.
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.ADD_FILE);
            IList<string> typeMapping;
            string workItemType;
            ScFileItem scFileItem = null;
            string fileName = fileInfo.FileName;
            string parentDirectory = fileInfo.ParentFolder;
            string fileType = fileInfo.Type;
            var fileStream = fileInfo.FileData;
            bool getTemplateFileContent;
            DebugLogger.LogDebug("ResourceService.AddFile:: name= " + fileName + " parFolder=  " + parentDirectory + fileType);

            // These checks only log; an empty array still goes on to the upload, and a null array
            // reaches the MemoryStream constructor inside the task, which throws, and the await
            // below rethrows that exception.
            if (fileStream == null)
                DebugLogger.LogDebug("ResourceService.AddFile:: content is null");
            else if (fileStream.Length == 0)
                DebugLogger.LogDebug("ResourceService.AddFile:: content.Length <= 0");


            // The token is read from the current request before the task starts and captured by
            // the lambda, so the task body needs no request context of its own.
            string accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];

            long lngTicks = DateTime.Now.Ticks;

            BALCommon.LogRequestInfo();

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null)
                DebugLogger.LogInfo("Persistance Server is Null.");
            else{
            workItemType = string.Empty;


            // A work item type is looked up only when the upload asks for a work item; otherwise
            // an empty string is passed on to the repository.
            if (fileInfo.WithWorkItem)
            {
                workItemType = BALCommon.GetWorkItemForType(fileType, persistenceServer, accessTokenKey, "");
                DebugLogger.LogInfo("ResourceService.AddFile :: workItemType" + workItemType);
            }

            FileType type = FileType.Text;
            typeMapping = null;
            // Enum.TryParse is case-sensitive here and, on a string that does not parse, sets type
            // to the zero value of FileType rather than keeping the Text it was given above.
            Enum.TryParse<FileType>(fileType, out type);
            getTemplateFileContent = false;

            // Only the Profile type loads a work item mapping and asks the repository for template
            // file content; for any other type typeMapping stays null and the flag stays false.
            if (type == FileType.Profile)
            {
                typeMapping = BALCommon.WorkItemMappingReader.Mapping.Get(type.ToString());
                getTemplateFileContent = true;
            }

            // The task is created cold and started explicitly below; scFileItem is assigned inside
            // it and read after the await, so its value is visible only once the task has
            // finished.
            Task addFileTask = new Task(() =>
            {
                using (MemoryStream filestream = new MemoryStream(fileStream))
                {
                    try
                    {
                        DebugLogger.LogDebug("ResourceService.AddFile: TASK: name= " + fileName + " parFolder=  " + parentDirectory + fileType);

                        // This constructor overload also takes the type mapping, which is null for
                        // every type except Profile.
                        var resRepository = new ResourceRepository(persistenceServer, fileType, typeMapping);

                        if (resRepository != null)
                        {
                            {
                                // The diagram prefix comes from BALCommon, and the remaining
                                // upload options (check-out, work item id, template, area path,
                                // description and tags) are taken straight from the
                                // UploadDataInfo.
                                scFileItem = resRepository.AddFile(fileName, parentDirectory, fileType, filestream, workItemType, BALCommon.GetDiagramPrefix(), fileInfo.CheckOutFile, fileInfo.WithWorkItem, fileInfo.WorkItemId, fileInfo.TemplateName, fileInfo.AreaPath, accessTokenKey, fileInfo.Description, fileInfo.Tags, getTemplateFileContent: getTemplateFileContent);
                            }
                        }
                    }
                    catch (WebFaultException<ExceptionDetails> webFaultEx)
                    {
                        // Web faults carrying ExceptionDetails are passed on without logging,
                        // while any other exception is logged at debug level before being
                        // rethrown; in both cases the await in AddFile rethrows it to the caller.
                        throw webFaultEx;
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogDebug("ResourceService.AddFile:: addFileTask " + ex);

                        throw;
                    }

                }
            });
            DebugLogger.LogDebug("ResourceService.AddFile:: before addFileTask.Start ");

            addFileTask.Start();

            DebugLogger.LogDebug("ResourceService.AddFile:: after addFileTask.Start ");

            // Awaiting here is what propagates exceptions from the task; the timing that follows
            // therefore includes the whole upload.
            await addFileTask;
            }

            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to add file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");

            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.ADD_FILE);
            // Null is returned when no persistence server was found, since the upload task never
            // ran in that case.
            return scFileItem;


        }

        /// <summary>
        /// Adds the folder.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="isTemplateFolder">if set to <c>true</c> [is template folder].</param>
        /// <returns></returns>
        public ScFolderItem AddFolder(string type, bool isTemplateFolder)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.ADD_FOLDER);

            ScFolderItem scFolderItem = null;
            long lngTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            // Both the new folder's name and its parent path come from URL-decoded request
            // headers, and both must be non-empty for the folder to be created.
            HttpRequestMessageProperty httpRequestPropertyObj = OperationContext.Current.IncomingMessageProperties[Constants.HTTP_REQUEST] as HttpRequestMessageProperty;
            string name = HttpUtility.UrlDecode(httpRequestPropertyObj.Headers.Get(ServiceConstants.ResourceName));
            string path = HttpUtility.UrlDecode(httpRequestPropertyObj.Headers.Get(Constants.RESOURCE_PATH));
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(path))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, type);
                // The fourth argument is always false from this entry point; isTemplateFolder is
                // passed through from the caller.
                scFolderItem = repository.AddFolder(name, path, type, false, isTemplateFolder);
            }

            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to add folder is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.ADD_FOLDER);
            return scFolderItem;
        }

        /// <summary>
        /// Renames the specified soft rename.
        /// </summary>
        /// <param name="softRename">if set to <c>true</c> [soft rename].</param>
        /// <param name="data">The rename job data.</param>
        /// <returns></returns>
        public string Rename(bool softRename, string data)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.RENAME);
            long lngTicks = DateTime.Now.Ticks;

            string result = string.Empty;
            // The request body is a JSON-serialized RenameJobData, which carries the new name, the
            // current relative path, the parent folder path, the type and the folder and work item
            // flags.
            RenameJobData renameJobData = JsonConvert.DeserializeObject<RenameJobData>(data);
            RenameJobResult renameJobResult = new RenameJobResult();
            BALCommon.LogRequestInfo();
            HttpRequestMessageProperty httpRequestPropertyObj = OperationContext.Current.IncomingMessageProperties[Constants.HTTP_REQUEST] as HttpRequestMessageProperty;
            string accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            // A missing server, new name or relative path short-circuits to an empty string
            // result.
            if (persistenceServer == null || string.IsNullOrEmpty(renameJobData.NewValue) || string.IsNullOrEmpty(renameJobData.RelServerPath))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, renameJobData.Type);
                // As with moves, the UI renames the cached tree first (softRename) and the stored item in the job that follows (BaseController.Rename).
                renameJobResult = softRename ? repository.SoftRename(renameJobData.NewValue, renameJobData.RelServerPath, renameJobData.ParentFolderPath, renameJobData.Type, renameJobData.IsFolder, renameJobData.WithWorkItemId)
                    : repository.HardRename(renameJobData.NewValue, renameJobData.RelServerPath, renameJobData.Type, renameJobData.WithWorkItemId, renameJobData.IsFolder);
                // Only a successful rename is serialized; a failed one returns an empty string, so
                // callers read an empty result as failure.
                if (renameJobResult.IsOperationSuccess)
                {
                    result = JsonConvert.SerializeObject(renameJobResult);
                }
            }

            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to rename file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.RENAME);
            return result;
        }

        /// <summary>
        /// Deletes the specified soft delete.
        /// </summary>
        /// <param name="softDelete">if set to <c>true</c> [soft delete].</param>
        /// <param name="data">The delete job data.</param>
        /// <returns></returns>
        public string Delete(bool softDelete, string data)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.DELETE);
            long lngTicks = DateTime.Now.Ticks;

            string result = string.Empty;
            // The request body is a JSON-serialized DeleteJobData; only the server is checked
            // before the repository is called, so missing fields in the payload are left to the
            // repository.
            DeleteJobData deleteJobData = JsonConvert.DeserializeObject<DeleteJobData>(data);
            DeleteJobResult deleteJobResult = new DeleteJobResult();
            BALCommon.LogRequestInfo();

            HttpRequestMessageProperty httpRequestPropertyObj = OperationContext.Current.IncomingMessageProperties[Constants.HTTP_REQUEST] as HttpRequestMessageProperty;

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, deleteJobData.Type);
                List<int> idList = new List<int>();
                // Work item ids are gathered before anything is deleted, because the soft and hard
                // deletes that follow remove the files and folders those ids are read from.
                if (deleteJobData.isDeleteWI)
                {
                    idList = repository.GetWidsFromFolderAndFiles(deleteJobData);
                }
                // The soft delete returns a status string; only when it equals the name
                // HardDeleteReady does the method carry on to the hard delete, and any other value
                // is returned to the caller as it is, not as JSON.
                result = repository.SoftDelete(deleteJobData.Name, deleteJobData.RelServerPath, deleteJobData.Type, deleteJobData.IsFolder, deleteJobData.WithWorkItemId);
                if (result == WAStatusCode.HardDeleteReady.ToString())
                {
                    // For baselines with custom data, the review ids bound to those baselines are
                    // fetched before the hard delete and returned in CustomData, while the
                    // baselines can still be looked up.
                    if (deleteJobData.Type == FileType.Baselining.ToString() && !string.IsNullOrEmpty(deleteJobData.CustomData))
                    {
                        BaselineRepository baselineRepository = new BaselineRepository(persistenceServer);
                        deleteJobResult.CustomData = baselineRepository.GetReviewIdsBindedWithBaselines(deleteJobData.CustomData);
                    }
                    // From here on result holds the hard delete's status string, which is compared
                    // with numeric codes and then parsed as a WAStatusCode.
                    result = repository.HardDelete(deleteJobData);

                    if(deleteJobData.isDeleteWI)
                    {
                        // The hard delete reports numeric codes as strings, so the comparisons use
                        // the ints' ToString; if HardDeleteComplete had the value 7, the result
                        // would have to be exactly "7" for the collected work items to be deleted.
                        int successStatusCode = (int)WAStatusCode.HardDeleteComplete;
                        int successWithoutWStatusCode = (int)WAStatusCode.HardDeleteCompleteWithoutWorkItems;
                        if (result == successStatusCode.ToString() || result == successWithoutWStatusCode.ToString())
                        {
                            repository.DeleteWorkItems(idList);
                        }
                    }
                 
                    // Enum.Parse accepts either a member name or a numeric string; a value that is
                    // neither throws ArgumentException, which is not caught in this method.
                    deleteJobResult.WaStatusCode = (WAStatusCode)Enum.Parse(typeof(WAStatusCode), result);
                    result = JsonConvert.SerializeObject(deleteJobResult);
                }
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to delete file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.DELETE);
            return result;
        }

        /// <summary>
        /// Edits the file.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="withWorkItem">if set to <c>true</c> [with work item].</param>
        /// <returns></returns>
        public Stream EditFile(string type, bool withWorkItem)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.EDIT_FILE);
            long lngTicks = DateTime.Now.Ticks;

            Stream resultStream = null;
            BALCommon.LogRequestInfo();

            HttpRequestMessageProperty httpRequestPropertyObj = OperationContext.Current.IncomingMessageProperties[Constants.HTTP_REQUEST] as HttpRequestMessageProperty;
            // The path comes from the same URL-decoded header as in GetFile, and the repository
            // decides how the file is opened for editing according to the type and work item flag.
            string scServerPath = HttpUtility.UrlDecode(httpRequestPropertyObj.Headers.Get(Constants.RESOURCE_PATH));



            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null || string.IsNullOrEmpty(scServerPath))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, type);
                resultStream = repository.EditFile(scServerPath, type, withWorkItem);
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to edit file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.EDIT_FILE);
            return resultStream;
        }


        /// <summary>
        /// Checks the out file.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="withWorkItem">if set to <c>true</c> [with work item].</param>
        /// <returns></returns>
        public bool CheckOutFile(string type, bool withWorkItem)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.CHECK_OUT_FILE);
            long lngTicks = DateTime.Now.Ticks;

            bool isCheckedOut = false;
            BALCommon.LogRequestInfo();
            HttpRequestMessageProperty httpRequestPropertyObj = OperationContext.Current.IncomingMessageProperties[Constants.HTTP_REQUEST] as HttpRequestMessageProperty;
            string scServerPath = HttpUtility.UrlDecode(httpRequestPropertyObj.Headers.Get(Constants.RESOURCE_PATH));

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null || string.IsNullOrEmpty(scServerPath))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, type);
                // isCheckedOut stays false both when the inputs are missing and when the
                // repository refuses the check-out, so false alone does not say which happened.
                isCheckedOut = repository.CheckOutFile(scServerPath, type, withWorkItem);
            }

            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to CheckOutFile is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.CHECK_OUT_FILE);
            return isCheckedOut;
        }


        /// <summary>
        /// Gets the resource status.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="withWorkItem">if set to <c>true</c> [with work item].</param>
        /// <returns></returns>
        public ScItemStatus GetResourceStatus(string type, bool withWorkItem)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_RESOURCE_STATUS);
            long lngTicks = DateTime.Now.Ticks;

            ScItemStatus scItemStatus = null;
            BALCommon.LogRequestInfo();
            HttpRequestMessageProperty httpRequestPropertyObj = OperationContext.Current.IncomingMessageProperties[Constants.HTTP_REQUEST] as HttpRequestMessageProperty;
            string scServerPath = HttpUtility.UrlDecode(httpRequestPropertyObj.Headers.Get(Constants.RESOURCE_PATH));

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null || string.IsNullOrEmpty(scServerPath))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, type);
                // Null is returned when the inputs are missing; otherwise the repository builds
                // the status for the path, type and work item flag.
                scItemStatus = repository.GetFileStatus(scServerPath, type, withWorkItem);
            }

            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to get GetResourceStatus is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_RESOURCE_STATUS);
            return scItemStatus;
        }

        /// <summary>
        /// Discards the check out.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="withWorkItem">if set to <c>true</c> [with work item].</param>
        /// <returns></returns>
        public bool DiscardCheckOut(string type, bool withWorkItem)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.DISCARD_CHECK_OUT);
            long lngTicks = DateTime.Now.Ticks;

            bool isDiscarded = false;
            BALCommon.LogRequestInfo();

            HttpRequestMessageProperty httpRequestPropertyObj = OperationContext.Current.IncomingMessageProperties[Constants.HTTP_REQUEST] as HttpRequestMessageProperty;
            string scServerPath = HttpUtility.UrlDecode(httpRequestPropertyObj.Headers.Get(Constants.RESOURCE_PATH));

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null || string.IsNullOrEmpty(scServerPath))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, type);
                isDiscarded = repository.DiscardCheckout(scServerPath, type, withWorkItem);
            }
            // This log line is written for any false result, including the case where the server
            // or path was missing and no discard was attempted.
            if (!isDiscarded)
                DebugLogger.LogInfo("Unable to discard the file " + scServerPath);
            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to discard file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.DISCARD_CHECK_OUT);
            return isDiscarded;
        }

        /// <summary>
        /// Saves the custom controls.
        /// </summary>
        /// <param name="customControlParam">The custom control parameter.</param>
        /// <returns></returns>
        public Stream SaveCustomControls(CustomControlParam customControlParam)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.SAVE_CUSTOM_CONTROL);

            long lngTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            Stream resultantStream = null;
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // Custom controls live under the workspace folder by default; when
                    // server-based custom controls are enabled in config, a subfolder named after
                    // the connected server's host is used instead, so each server keeps its own
                    // set.
                    string folderPath = BALCommon.WorkspaceFolder;
                    bool isEnabled = false;

                    // bool.TryParse accepts "true" or "false" in any letter case; any other value
                    // leaves isEnabled false, which keeps the plain workspace folder.
                    if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings[Constants.ENABLE_SERVER_BASED_CUSTOM_CONTROLS]))
                    {
                        bool.TryParse(ConfigurationManager.AppSettings[Constants.ENABLE_SERVER_BASED_CUSTOM_CONTROLS], out isEnabled);
                    }
                    if (isEnabled)
                    {
                        // The base URL setting is converted with ToString, so a null setting
                        // throws here; the surrounding try logs that and the method returns null.
                        string tfsUrl = persistenceServer.ServerSettings.Settings[OAuth.ParameterKeys.SERVER_BASE_URL].ToString();
                        if (!string.IsNullOrEmpty(tfsUrl))
                        {
                            // Only the host part of the base URL is appended: a base URL whose
                            // host is srv01 gives the folder WorkspaceFolder + "\srv01"; a
                            // relative or malformed URL makes the Uri constructor throw, which is
                            // caught below.
                            Uri uriResult = new Uri(tfsUrl);
                            string tfsHost = uriResult.Host;
                            folderPath = folderPath + "\\" + tfsHost;
                        }
                    }
                    ResourceRepository resourceRepository = new ResourceRepository(persistenceServer, customControlParam.Type);
                    // The uploaded control file is wrapped in a MemoryStream for the duration of
                    // SaveAsCustomControls, along with the group name, control id and replace
                    // flag.
                    using (MemoryStream filestream = new MemoryStream(customControlParam.FileData))
                    {
                        resultantStream = resourceRepository.SaveAsCustomControls(filestream, folderPath, customControlParam.ControlGroupName, customControlParam.ControlId, customControlParam.IsReplace);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to SaveCustomControls is: " + new DateTime(lngTicks).Second.ToString() + "secs.");

            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.SAVE_CUSTOM_CONTROL);
            return resultantStream;
        }

        /// <summary>
        /// Gets the custom controls.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public Stream GetCustomControls(string type)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_CUSTOM_CONTROL);
            long lngTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            Stream resultStream = null;
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    string folderPath = BALCommon.WorkspaceFolder;
                    bool isEnabled = false;

                    if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings[Constants.ENABLE_SERVER_BASED_CUSTOM_CONTROLS]))
                    {

                        bool.TryParse(ConfigurationManager.AppSettings[Constants.ENABLE_SERVER_BASED_CUSTOM_CONTROLS], out isEnabled);
                    }

                    if (isEnabled)
                    {
                        string tfsUrl = persistenceServer.ServerSettings.Settings[OAuth.ParameterKeys.SERVER_BASE_URL].ToString();
                        if (!string.IsNullOrEmpty(tfsUrl))
                        {
                            Uri uriResult = new Uri(tfsUrl);
                            string tfsHost = uriResult.Host;
                            folderPath = folderPath + "\\" + tfsHost;
                        }
                    }
                    ResourceRepository resourceRepository = new ResourceRepository(persistenceServer, type);
                    // The same folder rules as in SaveCustomControls decide where the repository
                    // reads custom controls from, so saving and reading must see the same
                    // configuration to use the same folder.
                    resultStream = resourceRepository.GetCustomControls(folderPath);
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to GetCustomControls is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_CUSTOM_CONTROL);
            return resultStream;
        }
        /// <summary>
        /// Reports whether a custom controls XML already exists in the folder chosen by the same
        /// host-based rules as SaveCustomControls; false is returned when no server is found or any
        /// step throws.
        /// </summary>
        public bool IsCustomControlXmlAlreadyExists(string type)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.IS_CUSTOM_CONTROL_ALREADY_EXISTS);
            long lngTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            bool isCustomcontrolsAlreadyExists = false;
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    string tfsUrl = persistenceServer.ServerSettings.Settings[OAuth.ParameterKeys.SERVER_BASE_URL].ToString();
                    string folderPath = BALCommon.WorkspaceFolder;
                    bool isEnabled = false;

                    if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings[Constants.ENABLE_SERVER_BASED_CUSTOM_CONTROLS]))
                    {

                        bool.TryParse(ConfigurationManager.AppSettings[Constants.ENABLE_SERVER_BASED_CUSTOM_CONTROLS], out isEnabled);
                    }
                    // The host subfolder is used only when the feature flag is on and the base URL
                    // is non-empty, matching the folder that SaveCustomControls writes to.
                    if (isEnabled && !string.IsNullOrEmpty(tfsUrl))
                    {
                        Uri uriResult = new Uri(tfsUrl);
                        string tfsHost = uriResult.Host;
                        folderPath = folderPath + "\\" + tfsHost;
                    }

                    ResourceRepository resourceRepository = new ResourceRepository(persistenceServer, type);
                    isCustomcontrolsAlreadyExists = resourceRepository.IsCustomControlXmlAlreadyExists(folderPath);
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to IsCustomControlXmlAlreadyExists is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.IS_CUSTOM_CONTROL_ALREADY_EXISTS);
            return isCustomcontrolsAlreadyExists;
        }

        /// <summary>
        /// Saves the file content without version control as a scfile
        /// </summary>
        /// <param name="serviceDataParam">Type, path, contents and work item options of the artifact</param>
        public int SilentFileUpdate(ServiceDataParam serviceDataParam)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.SILENT_FILE_UPDATE);

            long lngTicks = DateTime.Now.Ticks;
            int result = -1;
            BALCommon.LogRequestInfo();

            string scServerPath = serviceDataParam.ServerPath;
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null || string.IsNullOrEmpty(scServerPath))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, serviceDataParam.Type);
                // The whole ServiceDataParam is handed to the repository, which applies the
                // update; -1 is returned when the server or ServerPath is missing.
                result = repository.SilentFileUpdate(serviceDataParam);
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to check in file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");

            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.SILENT_FILE_UPDATE);
            return result;
        }

        /// <summary>
        /// Returns the server path stored for a work item's description image, or an empty string
        /// when no persistence server is found.
        /// </summary>
        public string GetWorkItemDescriptionImage(string workItemId, string type)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_WORKITEM_DESC_IMAGE);

            long lngTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            string scServerPath = string.Empty;
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, type);
                // The repository is created in this call and is reachable only from it, so this
                // lock on it does not order calls coming from different requests.
                lock (repository)
                {
                    scServerPath = repository.GetWorkItemDescriptionImageById(workItemId);
                }
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to check in file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");

            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_WORKITEM_DESC_IMAGE);
            return scServerPath;
        }

        /// <summary>
        /// Deletes the file recorded for a work item's description image and then its image record,
        /// returning whether the record removal succeeded.
        /// </summary>
        public bool DeleteWorkItemDescriptionImageAndFileById(string workItemId, string type)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.DELETE_WORKITEM_DESC_IMAGE_AND_FILE_BYID);

            long lngTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            bool isDeleted = false;
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, type);
                lock (repository)
                {
                    // The item is looked up by work item id; when none is found nothing is deleted
                    // and false is returned.
                    var scItem = repository.GetScItem(workItemId, type);
                    if (scItem != null)
                    {
                        DeleteJobData deleteJobData = new DeleteJobData();
                        deleteJobData.Name = scItem.Name;
                        deleteJobData.RelServerPath = scItem.RelServerPath;
                        deleteJobData.Type = type;
                        // The soft delete runs with the work item flag set, and the hard delete
                        // follows without checking whether the soft delete reported
                        // HardDeleteReady, unlike Delete.
                        var deleteInfo = repository.SoftDelete(scItem.Name, scItem.RelServerPath, type, scItem.IsFolder, true);

                        // The job data built above carries only Name, RelServerPath and Type; its
                        // other fields keep their default values.
                        var deleteStatus = repository.HardDelete(deleteJobData);

                        // The returned flag reflects only this removal; the results of the soft
                        // and hard deletes are not part of it.
                        isDeleted = repository.RemoveWorkItemDescriptionImageById(workItemId);
                    }
                }
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to check in file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");

            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.DELETE_WORKITEM_DESC_IMAGE_AND_FILE_BYID);
            return isDeleted;
        }

        /// <summary>
        /// Groups the requested work item ids by file type and asks the repository for the matching
        /// files in one call; an empty request returns an empty list without touching the
        /// repository.
        /// </summary>
        public List<ScFileItem> GetScItems(ScItemInfosCollection listCollection)
        {
            var methodName = ServiceConstants.Methods.GET_SC_ITEMS;
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, methodName);

            long lngTicks = DateTime.Now.Ticks;
            List<ScFileItem> scItems = new List<ScFileItem>();
            ResourceRepository repository = null;
            BALCommon.LogRequestInfo();
            var persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                // Ids are grouped by file type: entries (Scenario, "12"), (Scenario, "15") and
                // (Profile, "7") become {"Scenario": ["12", "15"], "Profile": ["7"]}; repeated ids
                // are kept, and a null FileType makes ContainsKey throw ArgumentNullException.
                Dictionary<string, List<string>> fileTypeBasedwis = new Dictionary<string, List<string>>();
                if (listCollection.Count > 0)
                {
                    // The repository is created with the Scenario type whatever types the request
                    // contains; the grouped dictionary and the server are passed on so the lookup
                    // can cover every type in it.
                    repository = new ResourceRepository(persistenceServer, FileType.Scenario.ToString());
                    foreach (var item in listCollection)
                    {
                        if (!fileTypeBasedwis.ContainsKey(item.FileType))
                        {
                            fileTypeBasedwis.Add(item.FileType, new List<string> { item.WorkItemId });
                        }
                        else
                        {
                            fileTypeBasedwis[item.FileType].Add(item.WorkItemId);
                        }
                    }
                    scItems = repository.GetScItems(fileTypeBasedwis, persistenceServer);
                }

            }
            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to check in file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");

            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, methodName);
            return scItems;
        }

        /// <summary>
        /// Gets the template files.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="folderName">Name of the folder.</param>
        /// <returns></returns>
        public TemplateFileCollection GetTemplateFiles(FileType fileType, string folderName, bool isTemplateCompatiblityEnable, bool withContent = true, bool isCalledFromTemplateDesigner = false, bool loadDocumentTemplateFiles = false)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_TEMPLATE_FILES);
            long lngTicks = DateTime.Now.Ticks;
            TemplateFileCollection templateFiles = new TemplateFileCollection();
            BALCommon.LogRequestInfo();
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, fileType.ToString());
                // The repository receives all five options unchanged; templateFiles keeps its
                // empty collection when no server is found, so callers get an empty collection
                // rather than null.
                templateFiles = repository.GetTemplateFiles(fileType, folderName, isTemplateCompatiblityEnable, withContent, isCalledFromTemplateDesigner, loadDocumentTemplateFiles);
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to check in file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");

            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_TEMPLATE_FILES);
            return templateFiles;
        }

        /// <summary>
        /// Gets the sc item.
        /// </summary>
        /// <param name="workItemId">The work item identifier.</param>
        /// <param name="fileType">Type of the file.</param>
        /// <returns></returns>
        public ScItem GetScItem(string workItemId, string fileType)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_SC_ITEM);
            long lngTicks = DateTime.Now.Ticks;
            ScItem scItem = null;
            BALCommon.LogRequestInfo();
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, fileType);
                lock (repository)
                {
                    // Returns null when no server is found or the repository finds no item for the
                    // work item id and type.
                    scItem = repository.GetScItem(workItemId, fileType);
                }
            }

            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to check in file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");

            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_SC_ITEM);
            return scItem;

        }

        /// <summary>
        /// Gets the template folders.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <returns></returns>
        public List<TemplateFolder> GetTemplateFolders(FileType fileType, bool loadOnlyBasicAndMyMetaTemplateFolder, bool loadDocumentTemplates, bool loadFiles = false, bool loadRecycleBinTemplates = true)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_TEMPLATE_FOLDERS);
            long lngTicks = DateTime.Now.Ticks;
            List<TemplateFolder> templateFolders = new List<TemplateFolder>();
            BALCommon.LogRequestInfo();
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, fileType.ToString());
                templateFolders = repository.GetTemplateFolders(fileType, loadOnlyBasicAndMyMetaTemplateFolder, loadDocumentTemplates, loadRecycleBinTemplates);
                // With loadFiles, each folder's Children is filled by a separate repository call
                // using fixed options (compatibility on, no content, not from the designer,
                // document template files included), so the cost grows with the number of folders.
                if (loadFiles)
                {
                    foreach (var tf in templateFolders)
                    {
                        tf.Children = repository.GetTemplateFiles(fileType, tf.Name, true, false, false, true);
                    }
                }
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to check in file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_TEMPLATE_FOLDERS);
            return templateFolders;
        }


        /// <summary>
        /// Gets the template folders and Sub folders.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <returns></returns>
        public List<TemplateFolderToScFolderItemDTO> GetTemplateFoldersAndSubFolders(FileType fileType, bool loadOnlyMetaTemplateFolders)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_TEMPLATE_FOLDERS_AND_SUBFOLDERS);
            long lngTicks = DateTime.Now.Ticks;
            List<TemplateFolderToScFolderItemDTO> templateFolders = new List<TemplateFolderToScFolderItemDTO>();
            BALCommon.LogRequestInfo();
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, fileType.ToString());

                // The repository returns the folder tree already converted to
                // TemplateFolderToScFolderItemDTO; an empty list is returned when no server is
                // found.
                templateFolders = repository.GetTemplateFoldersAndSubFolders(fileType, loadOnlyMetaTemplateFolders);
            }

            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to check in file is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_TEMPLATE_FOLDERS_AND_SUBFOLDERS);
            return templateFolders;
        }

        /// <summary>
        /// Templateses the information.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="filePaths">The file paths.</param>
        /// <returns></returns>
        public List<SmartDoctemplateInfo> GetTemplatesInfo(FileType fileType, List<string> filePaths)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_TEMPLATES_Info);
            long lngTicks = DateTime.Now.Ticks;
            List<SmartDoctemplateInfo> smartDoctemplateInfoList = new List<SmartDoctemplateInfo>();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                // The factory picks a save-as-template component for the file type; a null
                // component means this type has none, and the empty list is returned.
                ISaveAsTemplateComponent saveAsTemplateComponent = BalFactory.GetSaveAsTemplateComponent(persistenceServer, fileType);
                if (saveAsTemplateComponent != null)
                {
                    smartDoctemplateInfoList = saveAsTemplateComponent.GetTemplatesInfo(filePaths);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_TEMPLATES_Info);
            return smartDoctemplateInfoList;
        }

        /// <summary>
        /// Updates all templates.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="filePaths">The file paths.</param>
        /// <returns></returns>
        public List<UpdateTemplateStatus> UpdateAllTemplates(FileType fileType, List<string> filePaths)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.UPDATE_ALL_TEMPLATES);
            long lngTicks = DateTime.Now.Ticks;
            WAStatusCode eventId = WAStatusCode.UpdateError;
            List<UpdateTemplateStatus> updatestatuscollection = new List<UpdateTemplateStatus>();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                ISaveAsTemplateComponent saveAsTemplateComponent = BalFactory.GetSaveAsTemplateComponent(persistenceServer, fileType);
                if (saveAsTemplateComponent != null)
                {
                    updatestatuscollection = saveAsTemplateComponent.UpdateAllTemplate(filePaths);

                    // At least one FileUpdateSuccess status is required; when none is present,
                    // including when filePaths is empty and the list comes back empty, a 404 web
                    // fault with the UpdateError status is raised.
                    bool isStatusFound = updatestatuscollection.Exists(status => (int)status.StatusCode == (int)(WAStatusCode.FileUpdateSuccess));
                    if (!isStatusFound)
                    {
                        const HttpStatusCode statusCode = HttpStatusCode.NotFound;
                        ExceptionDetails errorDetails = new ExceptionDetails() { Details = "Please note that some files cannot be updated due to server issues or template guid missing error.", Status = (int)eventId };
                        DebugLogger.LogDebug("ResourceService.UpdateAllTemplates::End");
                        throw new WebFaultException<ExceptionDetails>(errorDetails, statusCode);
                    }
                }
            }

            catch (WebFaultException<ExceptionDetails>)
            {
                // The web fault raised above is rethrown as is, so it reaches the client; any
                // other exception is logged below and the collection gathered so far is returned.
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.UPDATE_ALL_TEMPLATES);
            return updatestatuscollection;
        }

        /// <summary>
        /// Updates the item.
        /// </summary>
        /// <param name="softUpdate">if set to <c>true</c> [soft update].</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public string UpdateItem(bool softUpdate, string data)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.UPDATE_ITEM);
            long lngTicks = DateTime.Now.Ticks;

            string result = string.Empty;
            UpdateJobData updateJobData = JsonConvert.DeserializeObject<UpdateJobData>(data);
            UpdateJobResult updateJobResult = new UpdateJobResult();
            
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            // Updating needs the server, the parent folder path and the relative path; otherwise
            // the result is an empty string.
            if (persistenceServer == null || string.IsNullOrEmpty(updateJobData.ParentFolderPath) || string.IsNullOrEmpty(updateJobData.RelServerPath))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, updateJobData.Type);
                // The soft update runs first and the hard update only when it succeeds; the hard
                // update's result is serialized whether or not it succeeded, while a failed soft
                // update leaves the result empty.
                updateJobResult = repository.SoftUpdate(updateJobData.Description, updateJobData.Tags, updateJobData.RelServerPath, updateJobData.ParentFolderPath, updateJobData.Type, updateJobData.IsFolder, updateJobData.WithWorkItemId);
                if (updateJobResult.IsOperationSuccess)
                {
                    updateJobResult = repository.HardUpdate(updateJobData.Description, updateJobData.Tags,updateJobData.RelServerPath, updateJobData.Type, updateJobData.WithWorkItemId, updateJobData.IsFolder);
                    result = JsonConvert.SerializeObject(updateJobResult);
                }
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to updateitem is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.UPDATE_ITEM);
            return result;
        }

        /// <summary>
        /// Moves the item.
        /// </summary>
        /// <param name="softMove">if set to <c>true</c> [soft move].</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public string MoveItem(bool softMove, string data)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.MOVE_ITEM);
            long lngTicks = DateTime.Now.Ticks;

            string result = string.Empty;
            MoveJobData moveJobData = JsonConvert.DeserializeObject<MoveJobData>(data);
            MoveJobResult moveJobResult = new MoveJobResult();
            BALCommon.LogRequestInfo();
            HttpRequestMessageProperty httpRequestPropertyObj = OperationContext.Current.IncomingMessageProperties[Constants.HTTP_REQUEST] as HttpRequestMessageProperty;
            string accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            // Moving needs the target parent folder path and the item's relative path; a missing
            // one or a missing server gives an empty result.
            if (persistenceServer == null || string.IsNullOrEmpty(moveJobData.ParentFolderPath) || string.IsNullOrEmpty(moveJobData.RelServerPath))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, moveJobData.Type);
                // The UI moves the cached tree first (softMove) and the stored item in the job that follows (BaseController.MoveItem).
                moveJobResult = softMove ? repository.SoftMoveItem(moveJobData.Name, moveJobData.RelServerPath, moveJobData.ParentFolderPath, moveJobData.Type, moveJobData.IsFolder, moveJobData.WithWorkItemId)
                    : repository.HardMove(moveJobData.ParentFolderPath, moveJobData.RelServerPath, moveJobData.Type, moveJobData.WithWorkItemId, moveJobData.IsFolder);
                // Only a successful move is serialized, so an empty string tells the caller the
                // move failed or was not attempted.
                if (moveJobResult.IsOperationSuccess)
                {
                    result = JsonConvert.SerializeObject(moveJobResult);
                }
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to moveitem is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.MOVE_ITEM);
            return result;
        }

        /// <summary>
        /// Copies an item to a target path through the repository, then lets the type's
        /// save-as-template component react to the new copy, returning the copy result as JSON or
        /// an empty string.
        /// </summary>
        public string CopyItem(string data, bool replaceChildLinks)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.COPY_ITEM);
            long lngTicks = DateTime.Now.Ticks;

            string result = string.Empty;
            CopyJobData copyJobData = JsonConvert.DeserializeObject<CopyJobData>(data);
            CopyJobResult copyJobResult = new CopyJobResult();
            BALCommon.LogRequestInfo();
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null || string.IsNullOrEmpty(copyJobData.TargetRelServerPath) || string.IsNullOrEmpty(copyJobData.RelServerPath))
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, copyJobData.Type);
                copyJobResult = repository.CopyOperation(copyJobData.Name, copyJobData.RelServerPath, copyJobData.TargetRelServerPath, copyJobData.Type, copyJobData.IsWithWorkItemId,replaceChildLinks);
                if (copyJobResult != null)
                {
                    // Enum.Parse throws ArgumentException when the payload's Type is not a
                    // FileType name or number; this happens only after the copy itself has
                    // finished.
                    FileType fileType = (FileType)Enum.Parse(typeof(FileType), copyJobData.Type);
                    ISaveAsTemplateComponent saveAsTemplateComponent = BalFactory.GetSaveAsTemplateComponent(persistenceServer, fileType);
                    // The component receives a file item holding the source path and, as the third
                    // argument, the path of the new copy from the copy result.
                    ScFileItem file = new ScFileItem()
                    {
                        RelServerPath = copyJobData.RelServerPath
                    };
                    if (saveAsTemplateComponent != null)
                    {
                        saveAsTemplateComponent.AfterAddFile(file, string.Empty, copyJobResult.RelServerPath);
                    }
                    result = JsonConvert.SerializeObject(copyJobResult);
                }
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to Copy Item is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.COPY_ITEM);
            return result;
        }




        /// <summary>
        /// Cruds the operations.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="data">The job data.</param>
        /// <returns></returns>
        public string CrudOperations(string operation, string data)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.CRUD_OPERATIONS);
            long lngTicks = DateTime.Now.Ticks;

            string result = string.Empty;

            // Any other operation name, or an empty operation or payload, gives an empty string;
            // every recognized operation is run with its soft flag set to true.
            if (!string.IsNullOrEmpty(operation) && !string.IsNullOrEmpty(data))
            {
                if (operation == ServiceConstants.Rename)
                {
                    result = Rename(true, data);
                }
                else if (operation == ServiceConstants.Delete)
                {
                    result = Delete(true, data);
                }
                else if (operation == ServiceConstants.Move)
                {
                    result = MoveItem(true, data);
                }
                else if (operation == ServiceConstants.Update)
                {
                    result = UpdateItem(true, data);
                }
            }

            lngTicks = DateTime.Now.Ticks - lngTicks;

            DebugLogger.LogInfo("Time taken to perform CrudOperation is: " + new DateTime(lngTicks).Second.ToString() + "secs.");

            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.CRUD_OPERATIONS);

            return result;
        }

        /// <summary>
        /// Gets the image URL.
        /// </summary>
        /// <param name="imageFileData">The image file data.</param>
        /// <returns></returns>
		public string GetImageUrl(ImageFileData imageFileData)
        {
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            string scServerPath = null;

            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                // Image URLs are always resolved through an Attachment-typed repository; this
                // method writes no start or end log markers.
                ResourceRepository repository = new ResourceRepository(persistenceServer, FileType.Attachment.ToString());
                scServerPath = repository.GetImageUrl(imageFileData);
            }
            return scServerPath;
        }

        /// <summary>
        /// Uploads a base64-encoded file as an attachment and returns its server path, or an empty
        /// string when there is no server, the content is empty or the upload throws.
        /// </summary>
        public string AddFileAttachmentToServer(string fileBase64String, string filename)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.ADD_FILE_ATTACHMENT_TO_SERVER);

            string scServerPath = string.Empty;

            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();

                if (persistenceServer != null && !string.IsNullOrEmpty(fileBase64String))
                {
                    ResourceRepository repository = new ResourceRepository(persistenceServer, FileType.Attachment.ToString());
                    scServerPath = repository.UploadFileToTfsServer(fileBase64String, filename);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.ADD_FILE_ATTACHMENT_TO_SERVER);
            return scServerPath;
        }

        /// <summary>
        /// Gets template file's content by template file's path.
        /// </summary>
        /// <param name="filePath">Template file's path.</param>
        /// <param name="fileType">File Type.</param>
        /// <returns>A string of file's contents.</returns>
        public string GetRulesetFileContent(string filePath, FileType fileType)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_TEMPLATE_FILES);

            string fileContent = "";

            long lngTicks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                ResourceRepository repository = new ResourceRepository(persistenceServer, fileType.ToString());
                // The content is read by the repository for the given path; an empty string is
                // returned when no server is found.
                fileContent = repository.GetRulesetFileContent(filePath);
            }

            return fileContent;
        }

        /// <summary>
        /// Gets the version collection.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public FileVersionCollection GetVersionCollection(string filePath, FileType fileType)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_VERSION_COLLECTION);
            FileVersionCollection fileVersion = new FileVersionCollection();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else
                {
                    ResourceRepository repository = new ResourceRepository(persistenceServer, fileType.ToString());
                    lock (repository)
                    {
                        // Unlike most methods here, failures in this block are logged and then
                        // rethrown, so the caller receives the exception instead of an empty
                        // collection.
                        fileVersion = repository.GetVersionCollection(filePath, fileType);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_VERSION_COLLECTION);
            return fileVersion;
        }

        /// <summary>
        /// Opens the version.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="versionId">The version identifier.</param>
        /// <param name="asOfDate">As of date.</param>
        /// <returns>Open version result</returns>
        public VersionManagementResult OpenVersion(string filePath, string versionId, string asOfDate, FileType fileType, float tzoffset = Constants.ZERO)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.OPEN_VERSION);
            VersionManagementResult versionManagementResult = new VersionManagementResult();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else
                {
                    ResourceRepository repository = new ResourceRepository(persistenceServer, fileType.ToString());
                    lock (repository)
                    {
                        // versionId and asOfDate are passed as strings, and tzoffset defaults to
                        // Constants.ZERO; the repository uses them to pick and present the
                        // version.
                        versionManagementResult = repository.OpenVersionByVersionId(filePath, versionId, asOfDate, fileType, tzoffset);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.OPEN_VERSION);
            return versionManagementResult;
        }

        /// <summary>
        /// Crate gvien version.
        /// </summary>
        /// <param name="createVersionData">The create version data.</param>
        /// <param name="filetype">Type of the file.</param>
        /// <returns></returns>
        public VersionManagementResult CreateVersion(string createVersionData, FileType filetype)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.CREATE_VERSION);
            VersionManagementResult versionManagementResult = new VersionManagementResult();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else
                {
                    ResourceRepository repository = new ResourceRepository(persistenceServer, filetype.ToString());
                    lock (repository)
                    {
                        // The JSON is deserialized inside the lock; a payload that deserializes to
                        // null leaves the result as the empty VersionManagementResult created
                        // above.
                        CreateVersion createVersion = JsonConvert.DeserializeObject<CreateVersion>(createVersionData);
                        if (createVersion != null)
                        {
                            versionManagementResult = repository.CreateVersion(createVersion.FilePath, createVersion.VersionName, createVersion.VersionComment, filetype);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.CREATE_VERSION);
            return versionManagementResult;
        }

        /// <summary>
        /// Deletes the version.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="versionId">The version identifier.</param>
        /// <returns></returns>
        public VersionManagementResult DeleteVersion(string filePath, string versionId, FileType fileType)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.DELETE_VERSION);
            VersionManagementResult versionManagementResult = new VersionManagementResult();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else
                {
                    ResourceRepository repository = new ResourceRepository(persistenceServer, fileType.ToString());
                    lock (repository)
                    {
                        // The repository deletes the version identified by path and version id;
                        // exceptions are logged and rethrown as in the other version methods.
                        versionManagementResult = repository.DeleteVerionByVersionId(filePath, versionId, fileType);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.DELETE_VERSION);
            return versionManagementResult;
        }

        /// <summary>
        /// Compares the version.
        /// </summary>
        /// <param name="versionComaparisionData">The version comparision data.</param>
        /// <returns></returns>
        public VersionManagementResult CompareVersion(string versionComaparisionData, FileType fileType, float tzoffset = Constants.ZERO)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.COMPARE_VERSION);
            VersionManagementResult versionManagementResult = new VersionManagementResult();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else
                {
                    ResourceRepository repository = new ResourceRepository(persistenceServer, fileType.ToString());
                    lock (repository)
                    {
                        VersionComparision versionComparision = JsonConvert.DeserializeObject<VersionComparision>(versionComaparisionData);
                        if (versionComparision != null)
                        {
                            // The collection id comes from the server settings and the team GUID
                            // from a request header; the team owning the old version is looked up
                            // so the comparison can run against that team's data.
                            var setCollId = persistenceServer.ServerSettings.Settings[Constants.COLLECTION_ID] as string;
                            var teamGuid = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get(Constants.CONNECTED_TEAMGUID));
                            var versionTeamGuid = repository.GetVersionFileTeamGuid(fileType, versionComparision.OldVersionId, setCollId);

                            // The comparison runs on the current connection when there is no old
                            // version id or its team matches the connected team; this is a
                            // case-sensitive string comparison, so GUIDs differing only in letter
                            // case take the other path.
                            if (string.IsNullOrEmpty(versionComparision.OldVersionId) || versionTeamGuid == teamGuid)
                                versionManagementResult = repository.CompareVerions(versionComparision, fileType, tzoffset);

                            else
                            {
                                // The settings for a temporary connection to the old version's
                                // team are rebuilt from the request headers and the current
                                // server, mirroring the current connection except for the team
                                // values.
                                var serverUri = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get(Constants.WORKSPACE_CONNECTION_URI));
                                var projectUriId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get(OAuth.ParameterKeys.WORKSPACE_CONNECTION_URI_ID) ?? string.Empty);
                                var isTfsUserStakeholder = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get(Constants.TFS_USER_STAKEHOLDER) ?? string.Empty);
                                var collName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers[OAuth.ParameterKeys.COLLECTION_NAME]);
                                var projName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers[Constants.WORKSPACE_SELECTED_PROJECT]);
                                var projGuid = persistenceServer.ConnectedProjectId(string.Empty);
                                var rootFolder = HttpUtility.UrlDecode(BALCommon.GetRootFolder(projName));
                                IDictionary<string, object> settings = new Dictionary<string, object>();
                                settings.Add(Constants.SETTINGS_WORKSPACE_CONNECTION_URI, serverUri);
                                settings.Add(Constants.SETTINGS_WORKSPACE_CONNECTION_URI_ID, projectUriId);
                                settings.Add(Constants.SETTINGS_WORKSPACE_CONNECTION_PROJECT_URI, projGuid);
                                settings.Add(Constants.SETTINGS_SCROOTFOLDER, rootFolder);
                                settings.Add(Constants.SETTINGS_WORKSPACE_SELECTED_PROJECT, projName);
                                settings.Add(Constants.SETTINGS_APPLICATIONFOLDER, BALCommon.CONST_WEBACCESS_FOLDER);
                                // The default team gets an empty team folder, while any other team
                                // uses its GUID as the folder; the team GUID itself is set in both
                                // cases.
                                var isDefaultGuid = persistenceServer.IsDefaultTeamGuid(versionTeamGuid);
                                settings.Add(Constants.CONNECTED_TEAMFOLDER, isDefaultGuid ? string.Empty : versionTeamGuid);
                                settings.Add(Constants.CONNECTED_TEAMGUID, versionTeamGuid);
                                settings.Add(OAuth.ParameterKeys.COLLECTION_NAME, collName);
                                settings.Add(OAuth.ParameterKeys.COLLECTION_ID, setCollId);
                                settings.Add(Constants.TFS_USER_STAKEHOLDER, isTfsUserStakeholder);
                                var serverAccessToken = HttpContext.Current.Request.Headers["tokenkey"];
                                // The caller's session is found through the token header, and its
                                // user supplies the credentials for the temporary connection.
                                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                                WorkSpaceSession workSpaceSession = tokenManager.GetSession(serverAccessToken);
                                var userDetails = BALCommon.GetCredentials(workSpaceSession.User);
                                // A fresh GUID names the temporary server so it can be cleared by
                                // that key once the comparison is done.
                                var secondaryServerGuid = Guid.NewGuid().ToString();
                                // If the connection cannot be created, versionManagementResult
                                // stays the empty result created at the top of the method.
                                OperationResult opertionresult = BALCommon.CreatePersistanceServer(settings, userDetails, secondaryServerGuid);
                                if (opertionresult.OperationStatus == OperationStatusTypes.Success)
                                {
                                    OperationResult createPersistanceResult = new OperationResult(OperationStatusTypes.Success, opertionresult.Tag);
                                    // The Tag of the creation result is cast to
                                    // IPersistenceServer; a Tag of another type would throw
                                    // InvalidCastException, which is logged and rethrown below.
                                    persistenceServer = (IPersistenceServer)createPersistanceResult.Tag;

                                    ResourceRepository secondaryRepository = new ResourceRepository(persistenceServer, fileType.ToString());
                                    versionManagementResult = secondaryRepository.CompareVerions(versionComparision, fileType, tzoffset);

                                    // The temporary server is cleared right after the comparison
                                    // on this success path.
                                    tokenManager.ClearPersistanceServer(secondaryServerGuid, false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.COMPARE_VERSION);
            return versionManagementResult;
        }

        /// <summary>
        /// Converts to word file.
        /// </summary>
        /// <param name="versionComaparisionData">The version comaparision data.</param>
        /// <returns></returns>
        public ConvertToWordResult ConvertToWordFile(string versionComaparisionData)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.CONVERT_TO_WORD_FILE);
            BALCommon.LogRequestInfo();
            ConvertToWordResult convertToWordResult = new ConvertToWordResult();
            try
            {
                if (!string.IsNullOrEmpty(versionComaparisionData))
                {
                    IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                    // An empty payload skips all work and returns the empty ConvertToWordResult;
                    // the file type used for the repository comes from the payload.
                    ConvertToWordParameters convertToWord = JsonConvert.DeserializeObject<ConvertToWordParameters>(versionComaparisionData);
                    if (persistenceServer == null || convertToWord == null)
                    {
                        DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                    }
                    else
                    {
                        ResourceRepository repository = new ResourceRepository(persistenceServer, convertToWord.FileType);
                        convertToWordResult = repository.ConvertToWord(convertToWord);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.CONVERT_TO_WORD_FILE);
            return convertToWordResult;
        }


        /// <summary>
        /// Copies a file version into the same project and team, or into another project or team
        /// through a secondary connection built from request headers, and returns the copy result;
        /// exceptions are logged and rethrown.
        /// </summary>
        public CopyFileResult CopyVersion(CopyFileParams copyFileParams, FileType fileType, float tzoffset = Constants.ZERO)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, Constants.COPY_FILE_WITH_NEW_WORK_ITEM);
            CopyFileResult copyResult = new CopyFileResult();
            try
            {
                IPersistenceServer persistenceServer = null;
                IPersistenceServer secondaryPersistenceServer = null;
                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                string opServerId = string.Empty;

                // Same project and same team use only the current connection; any other
                // combination also builds a secondary connection for the target project.
                if (copyFileParams != null && copyFileParams.IsSameProject && !copyFileParams.IsDifferentTeamSelected)
                {
                    persistenceServer = BALCommon.GetPersistenceServer();
                }
                else
                {
                    persistenceServer = BALCommon.GetPersistenceServer();

                    // Server URI, collection and project identifiers come from request headers,
                    // while the target project's name and GUID come from the copy parameters.
                    var serverUri = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["SetServerUri"]);
                    var collName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["collectionName"]);
                    var collId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["collectionId"]);
                    var projName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["SetProjectName"]);
                    var projectUriId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["SetServerUriId"]);

                    IDictionary<string, object> settings = new Dictionary<string, object>();
                    settings.Add(Constants.SETTINGS_WORKSPACE_CONNECTION_URI, serverUri);
                    settings.Add(Constants.COLLECTION_NAME, collName);
                    settings.Add(Constants.SETTINGS_WORKSPACE_SELECTED_PROJECT, copyFileParams.TargetProjectName);
                    settings.Add(Constants.SETTINGS_SCROOTFOLDER, BALCommon.GetRootFolder(copyFileParams.TargetProjectName));
                    settings.Add(Constants.SETTINGS_APPLICATIONFOLDER, BALCommon.CONST_WEBACCESS_FOLDER);
                    settings.Add(Constants.TFS_USER_STAKEHOLDER, Constants.EMPTY_STRING);
                    settings.Add(Constants.COLLECTION_ID, collId);
                    settings.Add(Constants.SETTINGS_WORKSPACE_CONNECTION_URI_ID, projectUriId);
                    settings.Add(Constants.SETTINGS_WORKSPACE_CONNECTION_PROJECT_URI, copyFileParams.TargetProjectGuid);
                    // A different team puts its GUID in both the team folder and team GUID
                    // settings; otherwise both are empty.
                    if (copyFileParams.IsDifferentTeamSelected)
                    {
                        settings.Add(Constants.CONNECTED_TEAMFOLDER, copyFileParams.TargetTeamGuid);
                        settings.Add(Constants.CONNECTED_TEAMGUID, copyFileParams.TargetTeamGuid);
                    }
                    else
                    {
                        settings.Add(Constants.CONNECTED_TEAMFOLDER, Constants.EMPTY_STRING);
                        settings.Add(Constants.CONNECTED_TEAMGUID, Constants.EMPTY_STRING);
                    }

                    tokenManager = Global.TokenManager;
                    // The session is looked up with the access token carried in the copy
                    // parameters, not with the request header used elsewhere.
                    WorkSpaceSession workSpaceSession = tokenManager.GetSession(copyFileParams.AccessTokenKey);
                    var userDetails = BALCommon.GetCredentials(workSpaceSession.User);
                    opServerId = Guid.NewGuid().ToString();
                    OperationResult opertionresult = BALCommon.CreatePersistanceServer(settings, userDetails, opServerId);
                    if (opertionresult != null && opertionresult.OperationStatus == OperationStatusTypes.Success)
                    {
                        OperationResult createPersistanceResult = new OperationResult(OperationStatusTypes.Success, opertionresult.Tag);
                        secondaryPersistenceServer = (IPersistenceServer)createPersistanceResult.Tag;
                        // The secondary connection is registered in the session under its own
                        // GUID, creating the dictionary on first use, so later calls can select it
                        // by that key.
                        if (workSpaceSession.SecondaryConnectionInfo == null)
                        {
                            workSpaceSession.SecondaryConnectionInfo = new Dictionary<string, IPersistenceServer>();
                        }
                        var serverGuid = secondaryPersistenceServer.GUID.ToString();
                        var projectName = secondaryPersistenceServer.GetConnectedProjectName(copyFileParams.AccessTokenKey);
                        workSpaceSession.SecondaryConnectionInfo.Add(serverGuid, secondaryPersistenceServer);
                    }
                }
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else
                {
                    // The repository receives both connections; the secondary one is null for the
                    // same-project, same-team case.
                    ResourceRepository repository = new ResourceRepository(persistenceServer, fileType.ToString(), null, secondaryPersistenceServer);
                    lock (repository)
                    {
                        // The work item type handler is attached before the copy so the repository
                        // can resolve work item types while creating the new work items.
                        repository.OnGetWorkItemType += new ResourceRepository.GetWorkItemType(Repository_OnGetWorkItemType);
                        copyResult = repository.CopyFileWithNewWorkItems(copyFileParams, fileType, tzoffset);
                        if (tokenManager != null && copyFileParams.IsSameProject && !copyFileParams.IsDifferentTeamSelected && !string.IsNullOrEmpty(opServerId))
                        {
                            tokenManager.ClearPersistanceServer(opServerId, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, Constants.COPY_FILE_WITH_NEW_WORK_ITEM);
            return copyResult;
        }


        /// <summary>
        /// Copies the file with new work items.
        /// </summary>
        /// <param name="copyFileData">The copy file data.</param>
        /// <param name="fileType">Type of the file.</param>
        /// <returns>Copy file result</returns>
        public CopyFileResult CopyFileWithNewWorkItems(string copyFileData, FileType fileType)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, Constants.COPY_FILE_WITH_NEW_WORK_ITEM);
            CopyFileResult copyResult = new CopyFileResult();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else
                {
                    ResourceRepository repository = new ResourceRepository(persistenceServer, fileType.ToString());
                    lock (repository)
                    {
                        // The JSON payload is deserialized inside the lock; a null result skips
                        // the copy and returns the empty CopyFileResult.
                        CopyFileParams copyFileParams = JsonConvert.DeserializeObject<CopyFileParams>(copyFileData);
                        if (copyFileParams != null)
                        {
                            repository.OnGetWorkItemType += new ResourceRepository.GetWorkItemType(Repository_OnGetWorkItemType);
                            copyResult = repository.CopyFileWithNewWorkItems(copyFileParams, fileType);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, Constants.COPY_FILE_WITH_NEW_WORK_ITEM);
            return copyResult;
        }

        /// <summary>
        /// Rolllbacks the file version.
        /// </summary>
        /// <param name="rollbackVersionData">The rollback version data.</param>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="tzoffset">The tzoffset.</param>
        /// <returns></returns>
        public RollbackVersionResult RollbackVersion(string rollbackVersionData, FileType fileType, float tzoffset = Constants.ZERO)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.ROLLBACK_VERSION);
            RollbackVersionResult rollbackVersionResult = new RollbackVersionResult();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else
                {
                    ResourceRepository repository = new ResourceRepository(persistenceServer, fileType.ToString());
                    lock (repository)
                    {
                        // The rollback payload is deserialized and, when present, the work item
                        // type handler is attached before the rollback so new work items can be
                        // typed during it.
                        RollbackVersionParam rollbackVersionParam = JsonConvert.DeserializeObject<RollbackVersionParam>(rollbackVersionData);
                        if (rollbackVersionParam != null)
                        {
                            repository.OnGetWorkItemType += new ResourceRepository.GetWorkItemType(Repository_OnGetWorkItemType);
                            rollbackVersionResult = repository.RollbackVersion(rollbackVersionParam, fileType, tzoffset);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.ROLLBACK_VERSION);
            return rollbackVersionResult;
        }

        /// <summary>
        /// Repositories the on get work item type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public string Repository_OnGetWorkItemType(string type)
        {
            // Raised by ResourceRepository through OnGetWorkItemType; it resolves the type with
            // the current persistence server and the request's token header, so it depends on
            // HttpContext.Current being set when the repository raises it.
            var serverUrl = BALCommon.GetPersistenceServer();
            string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            return BALCommon.GetWorkItemForType(type, serverUrl, tokenKey, string.Empty);
        }

        /// <summary>
        /// Searches the artifacts.
        /// </summary>
        /// <param name="searchClause">The search clause.</param>
        /// <returns></returns>
        public ArtifactsInfoCollection SearchArtifacts(SearchClause searchClause)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.SEARCH_ARTIFACTS);

            var serverUrl = BALCommon.GetPersistenceServer();
            ArtifactsInfoCollection artifactsCollection = null;

            if (serverUrl == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                // Returns null when no server is found; otherwise the search clause's file type
                // chooses the repository and the clause is passed on unchanged.
                ResourceRepository repository = new ResourceRepository(serverUrl, searchClause.FileType.ToString());
                artifactsCollection = repository.SearchArtifacts(searchClause);
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.SEARCH_ARTIFACTS);
            return artifactsCollection;
        }

        /// <summary>
        /// GetScItemCollection for Project
        /// </summary>
        /// <param name="projectInfo"></param>
        /// <returns></returns>
        public ProjectBasedDataInfo GetSpecificProjectScItemCollection(ProjectInfoParameters projectInfo)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.PROJECT_SCITEMCOLLECTION);

            long lngTicks = DateTime.Now.Ticks;

            ProjectBasedDataInfo projectBasedData = new ProjectBasedDataInfo();
            try
            {
                BALCommon.LogRequestInfo();

                IPersistenceServer persistenceServer = null;
                //  check for same project if projectGuid is different or projectName is diff
                //  SetPersistence server accordingly

                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                string opSrvId = string.Empty;

                // For the same project the current connection is used; otherwise a temporary
                // connection is built for the requested project and optional team.
                if (projectInfo.IsSameProject)
                {
                    persistenceServer = BALCommon.GetPersistenceServer();
                }
                else
                {
                    // The token header is URL-decoded here before the session lookup, and the
                    // other connection values come from request headers and the project
                    // parameters.
                    var serverUri = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["SetServerUri"]);
                    var collName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["collectionName"]);
                    var collId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["collectionId"]);
                    var projName = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["SetProjectName"]);
                    var projectUriId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["SetServerUriId"]);
                    var serverAccessToken = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["tokenkey"]);

                    IDictionary<string, object> settings = new Dictionary<string, object>();
                    settings.Add(Constants.SETTINGS_WORKSPACE_CONNECTION_URI, serverUri);
                    settings.Add(Constants.COLLECTION_NAME, collName);
                    settings.Add(Constants.SETTINGS_WORKSPACE_SELECTED_PROJECT, projectInfo.ProjectName);
                    settings.Add(Constants.SETTINGS_SCROOTFOLDER, BALCommon.GetRootFolder(projectInfo.ProjectName));
                    settings.Add(Constants.SETTINGS_APPLICATIONFOLDER, BALCommon.CONST_WEBACCESS_FOLDER);
                    settings.Add(Constants.TFS_USER_STAKEHOLDER, string.Empty);
                    settings.Add(Constants.COLLECTION_ID, collId);
                    settings.Add(Constants.SETTINGS_WORKSPACE_CONNECTION_URI_ID, projectUriId);
                    settings.Add(Constants.SETTINGS_WORKSPACE_CONNECTION_PROJECT_URI, projectInfo.ProjectGuid);
                    // A different team sets both the team folder and team GUID to the team's GUID;
                    // otherwise both are empty.
                    if (projectInfo.IsDifferentTeam)
                    {
                        settings.Add(Constants.CONNECTED_TEAMFOLDER, projectInfo.ProjectTeamGuid);
                        settings.Add(Constants.CONNECTED_TEAMGUID, projectInfo.ProjectTeamGuid);
                    }

                    else
                    {
                        settings.Add(Constants.CONNECTED_TEAMFOLDER, Constants.EMPTY_STRING);
                        settings.Add(Constants.CONNECTED_TEAMGUID, Constants.EMPTY_STRING);
                    }
                    tokenManager = Global.TokenManager;
                    WorkSpaceSession workSpaceSession = tokenManager.GetSession(serverAccessToken);
                    var userDetails = BALCommon.GetCredentials(workSpaceSession.User);
                    opSrvId = Guid.NewGuid().ToString();
                    // The temporary server is named by a fresh GUID and added to the session's
                    // SecondaryConnectionInfo under its own GUID when creation succeeds; on
                    // failure persistenceServer stays null and the method only logs.
                    OperationResult opertionresult = BALCommon.CreatePersistanceServer(settings, userDetails, opSrvId);
                    if (opertionresult != null && opertionresult.OperationStatus == OperationStatusTypes.Success)
                    {
                        OperationResult createPersistanceResult = new OperationResult(OperationStatusTypes.Success, opertionresult.Tag);
                        persistenceServer = (IPersistenceServer)createPersistanceResult.Tag;
                        if (workSpaceSession.SecondaryConnectionInfo == null)
                        {
                            workSpaceSession.SecondaryConnectionInfo = new Dictionary<string, IPersistenceServer>();
                        }
                        var serverGuid = persistenceServer.GUID.ToString();
                        workSpaceSession.SecondaryConnectionInfo.Add(serverGuid, persistenceServer);
                    }

                }
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else
                {
                    ResourceRepository repository = new ResourceRepository(persistenceServer, projectInfo.FileType);
                    // The artifact tree is fetched with all detail flags off, then work item query
                    // data is loaded for the same server and key; opSrvId is empty for the
                    // same-project case.
                    ScItemCollection scItemCollection = repository.GetScItemCollection(projectInfo.FileType, false, false, false, false, false);
                    projectBasedData.FetchWIQueryBasedDataInfo(opSrvId, persistenceServer);
                    projectBasedData.ScItems = scItemCollection == null ? null : scItemCollection;
                    // The temporary server is cleared only when a project GUID was given and one
                    // was actually created; for the same project opSrvId is empty, so nothing is
                    // cleared.
                    if (tokenManager != null && !string.IsNullOrEmpty(projectInfo.ProjectGuid) && !string.IsNullOrEmpty(opSrvId))
                    {
                        tokenManager.ClearPersistanceServer(opSrvId, false);
                    }
                }
            }
            catch (Exception excep)
            {
                DebugLogger.LogError(excep);
            }

            lngTicks = DateTime.Now.Ticks - lngTicks;
            DebugLogger.LogInfo("Time taken to get directory is: " + new DateTime(lngTicks).Second.ToString() + "secs.");
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.PROJECT_SCITEMCOLLECTION);
            return projectBasedData;
        }
        /// <summary>
        /// Reads a template file's content through the type's save-as-template component and
        /// returns it as a string, or null when there is no component, no stream or an exception is
        /// caught.
        /// </summary>
        public string GetTemplateFileContent(string templateName, FileType fileType, string areaPath = null, string templateGuid = null)
        {
            DebugLogger.LogStart(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_TEMPLATE_FILE_CONTENT);
            string result = null;
            try
            {
                Stream templateFileStream = null;
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                ISaveAsTemplateComponent saveAsTemplateComponent = BalFactory.GetSaveAsTemplateComponent(persistenceServer, fileType);
                if (saveAsTemplateComponent != null)
                {
                    templateFileStream = saveAsTemplateComponent.GetTemplateFileContent(templateName, areaPath, templateGuid);
                    if (templateFileStream != null)
                    {
                        // The reader decodes the stream as UTF-8 unless a byte-order mark says
                        // otherwise, and the whole content is read into one string.
                        StreamReader sr = new StreamReader(templateFileStream);
                        result = sr.ReadToEnd();
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(ServiceConstants.CLASS_RESOURCE_SERVICE, ServiceConstants.Methods.GET_TEMPLATE_FILE_CONTENT);
            return result;
        }
    }
}
