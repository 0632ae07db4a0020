using HtmlAgilityPack;
using torneTo.BAL.Models;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;

namespace torneTo.BAL
{
    public partial class ResourceRepository : IDisposable
    {
        #region CheckIn
        /// <summary>
        /// Checks out controlFile and then records IsCheckedOut = true in its meta file through
        /// mSourceControl.UpdateScItemDirectory with the Update action. Every failure throws a
        /// WebFaultException instead of returning false: a null controlFile gives FileNotFound with
        /// HTTP 404, a failed checkout gives CheckOutFileFailed with HTTP 500, and a failed meta
        /// update gives MetaUpdateFailed with HTTP 500. When controlFile is non-null,
        /// scItemDirectoryUpdationModel and its ScItemMetaFileInfo must be non-null, because both
        /// are dereferenced after a successful checkout.
        /// </summary>
        public bool CheckOutFile(ISourceControlFile controlFile, ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            Utility.Log(LogLevel.Info, "ResourceRepository.CheckOutFile::Start");
            bool isCheckedOut = false;
            OperationResult operationResult = null;
            if (controlFile != null)
            {
                operationResult = controlFile.CheckOut(new Dictionary<string, object> { });
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    isCheckedOut = true;
                    // The in-memory meta info is flagged before the update call, so the persisted
                    // meta file records the checkout.
                    scItemDirectoryUpdationModel.ScItemMetaFileInfo.IsCheckedOut = true;
                    var updateResult = mSourceControl.UpdateScItemDirectory(scItemDirectoryUpdationModel, ScItemDirectoryUpdationAction.Update);   
                    // If the meta file cannot be written, the source-control checkout made above
                    // stays in place and the caller receives a MetaUpdateFailed fault.
                    if (updateResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        Utility.Log(LogLevel.Error, string.Format("Failed to update meta file for {0}", scItemDirectoryUpdationModel.ScItemMetaFileInfo.Name));
                        ExceptionDetails detail = new ExceptionDetails();
                        detail.Details = string.Format("Failed to update meta file for {0}", scItemDirectoryUpdationModel.ScItemMetaFileInfo.Name);
                        detail.Status = (int)CustomExceptionType.MetaUpdateFailed;
                        throw new WebFaultException<ExceptionDetails>(detail, HttpStatusCode.InternalServerError);
                    }
                }
                else
                {
                    ExceptionDetails detail = new ExceptionDetails();
                    detail.Status = (int)CustomExceptionType.CheckOutFileFailed;
                    // The exception's message is preferred when the result carries one; otherwise
                    // the result's own Message goes to the caller and to the log.
                    if (operationResult.ExceptionObject == null)
                    {
                        detail.Details = operationResult.Message;
                        Utility.Log(LogLevel.Error, operationResult.Message);
                    }
                    else
                    {
                        detail.Details = operationResult.ExceptionObject.Message;
                        Utility.Log(LogLevel.Error, operationResult.ExceptionObject);
                    }
                    throw new WebFaultException<ExceptionDetails>(detail, HttpStatusCode.InternalServerError);
                }
            }
            else
            {
                // A null controlFile is reported as FileNotFound and answered with HTTP 404 rather
                // than 500.
                ExceptionDetails detail = new ExceptionDetails();
                detail.Status = (int)CustomExceptionType.FileNotFound;
                if (operationResult == null)
                {
                    detail.Details = "File not found";
                    Utility.Log(LogLevel.Error, detail.Details);
                }
                else if (operationResult.ExceptionObject == null)
                {
                    detail.Details = operationResult.Message;
                    Utility.Log(LogLevel.Error, operationResult.Message);
                }
                else
                {
                    detail.Details = operationResult.ExceptionObject.Message;
                    Utility.Log(LogLevel.Error, operationResult.ExceptionObject);
                }
                throw new WebFaultException<ExceptionDetails>(detail, HttpStatusCode.NotFound);
            }
            // Reached only after both the checkout and the meta update succeeded, so the value
            // returned here is always true.
            Utility.Log(LogLevel.Info, "ResourceRepository.CheckOutFile::End");
            return isCheckedOut;
        }

        /// <summary>
        /// Writes fileContents into an existing source-control file and checks it in, returning the
        /// file's LatestChangeSetID after a successful check-in, or -1 otherwise. With withWorkItem
        /// set, fileServerpath is passed to FindScItemByWorkItemId instead of being used as a path,
        /// and the found item's RelServerPath replaces it. type must name a FileType member,
        /// because it is parsed with Enum.Parse after a successful check-in. A file checked out to
        /// another user raises CustomWebServiceException; the other failures shown below are logged
        /// and give -1.
        /// </summary>
        public int CheckInFile(string fileServerpath, Stream fileContents, string type, bool withWorkItem = false)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.CheckInFile::Start");
            // -1 stays the result on every path that ends without a successful check-in.
            int changeSetId = -1;
            // The incoming stream is copied into a MemoryStream that lives for the whole
            // operation, and that copy is what UpdateFile receives below.
            using (MemoryStream stream = new MemoryStream())
            {
                fileContents.CopyTo(stream);
                if (mSourceControl.IsSourceControl)
                {
                    if (withWorkItem)
                    {
                        ScItemCollection scItemCollection = GetScItemCollection(type, true, true, false, false, false);
                        // A null collection, or an id that matches no item, ends the call with -1
                        // before any source-control work.
                        if (scItemCollection == null)
                        {
                            Utility.Log(LogLevel.Error, "scItemCollection is NULL");
                            Utility.Log(LogLevel.Debug, "ResourceRepository.CheckInFile::End");
                            return -1;
                        }
                        ScItem scItem = FindScItemByWorkItemId(fileServerpath, scItemCollection);
                        if (scItem == null)
                        {
                            Utility.Log(LogLevel.Error, "scItem is NULL");
                            Utility.Log(LogLevel.Debug, "ResourceRepository.CheckInFile::End");
                            return -1;
                        }
                        fileServerpath = scItem.RelServerPath;
                    }

                    ISourceControlFile controlFile = null;
                    // The relative path is joined to the workspace ServerPath by plain
                    // concatenation, so it must carry whatever separator the server path needs;
                    // the lookup tries GetByServerPath first and falls back to Get with the same
                    // full path.
                    fileServerpath = mSourceControl.ServerPath + fileServerpath;
                    controlFile = mSourceControl.ActiveRootDirectory.GetByServerPath(fileServerpath) as ISourceControlFile;
                    if (controlFile == null)
                        controlFile = mSourceControl.ActiveRootDirectory.Get(fileServerpath) as ISourceControlFile;

                    // A file found by neither lookup is only logged below, and the method returns
                    // -1.
                    if (controlFile != null)
                    {
                        Utility.Log(LogLevel.Debug, string.Format("File: {0} exists", controlFile.Path));
                        // isCheckedOut ends true only when the file was already checked out to
                        // this workspace or the checkout below succeeds; any other status leaves
                        // it false, so nothing is written and -1 is returned.
                        bool isCheckedOut = false;
                        if (controlFile.Status.ItemStatus == ItemStatuses.CheckedOut)
                        {
                            Utility.Log(LogLevel.Debug, "Already checkedout");
                            isCheckedOut = true;
                        }
                        else if (controlFile.Status.ItemStatus == ItemStatuses.CheckedOutToOther)
                        {
                            // The fault names the file and its CheckedOutBy value through
                            // CONST_RESOURCE_CHECKED_OUT_TO_OTHER and is thrown at once, so no
                            // write or check-in is tried.
                            CustomWebServiceException ex = new CustomWebServiceException(WAStatusCode.CheckedOutByOtherUser, string.Format(Utility.CONST_RESOURCE_CHECKED_OUT_TO_OTHER, "file", controlFile.Name, controlFile.Status.CheckedOutBy));
                            Utility.Log(LogLevel.Error, ex);
                            Utility.Log(LogLevel.Debug, "ResourceRepository.CheckInFile::End");
                            throw ex;
                        }
                        else if (controlFile.Status.ItemStatus == ItemStatuses.CheckedIn)
                        {
                            // GetLatest runs before the checkout; its failure is only logged and
                            // the checkout is still attempted.
                            OperationResult getLatestResult = controlFile.GetLatest();
                            if (getLatestResult.OperationStatus != OperationStatusTypes.Success)
                            {
                                Utility.Log(LogLevel.Info, "Failed GetLatest");
                                if (getLatestResult.ExceptionObject != null)
                                {
                                    Utility.Log(LogLevel.Error, getLatestResult.ExceptionObject);
                                }
                            }
                            // A failed checkout is logged and leaves isCheckedOut false, so the
                            // method falls through to return -1 without writing.
                            OperationResult checkOutResult = controlFile.CheckOut(new Dictionary<string, object> { });
                            if (checkOutResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                Utility.Log(LogLevel.Info, "Successfully checkout");
                                isCheckedOut = true;
                            }
                            else
                            {
                                Utility.Log(LogLevel.Info, "Failed checkout");
                                if (checkOutResult.ExceptionObject != null)
                                {
                                    Utility.Log(LogLevel.Error, checkOutResult.ExceptionObject);
                                }
                            }
                        }
                        if (isCheckedOut)
                        {
                            // checkInResult is reused: it holds the UpdateFile result when the
                            // write fails, and otherwise the CheckIn result, so the failure test
                            // below covers a failure of either step.
                            OperationResult checkInResult = controlFile.UpdateFile(stream, true);
                            if (checkInResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                Utility.Log(LogLevel.Info, "After Successful save, checkin in file");
                                // The check-in happens only after the content was saved. The
                                // changeset id is read only after a successful check-in.
                                checkInResult = controlFile.CheckIn(new Dictionary<string, object> { });
                                if (checkInResult.OperationStatus == OperationStatusTypes.Success)
                                    changeSetId = controlFile.LatestChangeSetID;
                            }
                            // Either a failed write or a failed check-in lands here; the checkout
                            // is discarded with ReleaseFile set to true, a failed discard is only
                            // logged, and changeSetId stays -1.
                            if (checkInResult.OperationStatus != OperationStatusTypes.Success)
                            {
                                Utility.Log(LogLevel.Info, "ControlFile.UpdateFile::Failed");
                                if (checkInResult.ExceptionObject != null)
                                {
                                    Utility.Log(LogLevel.Error, checkInResult.ExceptionObject);
                                }
                                Dictionary<string, object> discardParameters = new Dictionary<string, object>();
                                discardParameters.Add("ReleaseFile", true);
                                OperationResult discardResult = controlFile.DiscardCheckOut(discardParameters);
                                if (discardResult.OperationStatus != OperationStatusTypes.Success)
                                {
                                    Utility.Log(LogLevel.Info, "ControlFile.DiscardCheckOut::Failed");
                                    if (discardResult.ExceptionObject != null)
                                    {
                                        Utility.Log(LogLevel.Error, discardResult.ExceptionObject);
                                    }
                                }
                            }
                            // After a successful check-in, the FileType parsed from type selects
                            // an indexable repository from BalFactory; when one exists it receives
                            // the connected project id, the file's FileGuid and fileContents. A
                            // null repository for the type means no index update.
                            if (checkInResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                // Enum.Parse throws ArgumentException when type is not a FileType
                                // name, and this happens after the check-in has already been made.
                                FileType fileType = (FileType)Enum.Parse(typeof(FileType), type);
                                // ConnectedProjectId must yield a GUID string, since Guid.Parse
                                // below throws FormatException otherwise.
                                string ProjectId = mPersistenceServer.ConnectedProjectId(null);
                                IIndexableMongoMeta indexableMongo = BalFactory.GetIndexableRepo(mPersistenceServer, fileType);
                                if (indexableMongo != null)
                                {
                                    indexableMongo.UpdateIndexableMongoMeta(Guid.Parse(ProjectId), controlFile.FileGuid, fileContents);
                                }
                            }
                        }
                    }
                    else
                    {
                        Utility.Log(LogLevel.Error, string.Format("{0} not found.Either it is deleted or renamed", fileServerpath));
                    }
                }
                else
                {
                    // When mSourceControl reports no source control, the contents are copied but
                    // nothing else happens, and -1 is returned.
                    Utility.Log(LogLevel.Debug, string.Format("Persistance Server is Null."));
                }
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.CheckInFile::End");
            return changeSetId;
        }
        #endregion CheckIn

        #region Save
        /// <summary>
        /// Writes fileContents into an existing source-control file without checking it in, and
        /// only when the file is already checked out to this workspace. The other outcomes in the
        /// branches below (an unknown work item id, a missing file, a checked-in file, a file
        /// checked out to another user, a failed write, or no source control) are only logged, and
        /// the method returns normally, so the caller gets no signal of them. Path resolution
        /// matches CheckInFile: optional work item lookup, then the ServerPath prefix, then
        /// GetByServerPath with Get as fallback.
        /// </summary>
        public void Save(string fileServerpath, Stream fileContents, string type, bool withWorkItem)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.Save::Start");
            if (withWorkItem)
            {
                // A work item id that resolves to no item is only logged, like a missing file.
                ScItemCollection scItemCollection = GetScItemCollection(type, true, true, false, false, false);
                ScItem scItem = FindScItemByWorkItemId(fileServerpath, scItemCollection);
                if (scItem == null)
                {
                    Utility.Log(LogLevel.Error, "scItem is NULL");
                    Utility.Log(LogLevel.Debug, "ResourceRepository.Save::End");
                    return;
                }
                fileServerpath = scItem.RelServerPath;
            }
            // Content is buffered into a MemoryStream, and that copy is what UpdateFile receives.
            using (MemoryStream stream = new MemoryStream())
            {
                fileContents.CopyTo(stream);
                if (mSourceControl.IsSourceControl)
                {
                    fileServerpath = mSourceControl.ServerPath + fileServerpath;
                    ISourceControlFile controlFile = mSourceControl.ActiveRootDirectory.GetByServerPath(fileServerpath) as ISourceControlFile;
                    if (controlFile == null)
                        controlFile = mSourceControl.ActiveRootDirectory.Get(fileServerpath) as ISourceControlFile;

                    if (controlFile != null)
                    {
                        Utility.Log(LogLevel.Debug, string.Format("File: {0} exists", controlFile.Path));
                        // Only a file already checked out here is written; this method never
                        // checks a file out or in, and a status outside the three tested here is
                        // passed over without a log entry.
                        if (controlFile.Status.ItemStatus == ItemStatuses.CheckedOut)
                        {
                            OperationResult checkInResult = controlFile.UpdateFile(stream, true);
                            if (checkInResult.OperationStatus != OperationStatusTypes.Success)
                            {
                                Utility.Log(LogLevel.Error, "Failed to save file");
                                Utility.Log(LogLevel.Error, checkInResult.Message);
                            }

                        }
                        else if (controlFile.Status.ItemStatus == ItemStatuses.CheckedIn)
                        {
                            // A checked-in file is treated as read-only: it is reported and left
                            // unchanged.
                            Utility.Log(LogLevel.Error, "File is in read only mode.");
                        }
                        else if (controlFile.Status.ItemStatus == ItemStatuses.CheckedOutToOther)
                        {
                            Utility.Log(LogLevel.Error, string.Format(Utility.CONST_RESOURCE_CHECKED_OUT_TO_OTHER, "file", controlFile.Name, controlFile.Status.CheckedOutBy));
                        }
                    }
                    else
                    {
                        Utility.Log(LogLevel.Error, string.Format("{0} not found.Either it is deleted or renamed", fileServerpath));
                    }
                }
                else
                {
                    Utility.Log(LogLevel.Debug, string.Format("Persistance Server is Null."));
                }
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.Saves::End");
        }
        #endregion Save

        #region SaveAsTemplate
        /// <summary>
        /// Writes a template file, and optionally a preview image, to a per-server folder on the
        /// local disk. The folder is the regular or meta template folder for the file type plus a
        /// subfolder from GetServerCompatibleFolderName; when FileServerPath has no extension, its
        /// path without the root name is inserted below that folder. An existing template is
        /// refused with AlreadyAddedAsTemplateFileOrFolder unless OverrideTemplate is set. Any
        /// other exception, including a path rejected by EnsureWithinFolder or bad base64 image
        /// data, becomes a SaveAsTemplateFailed fault with HTTP 500.
        /// </summary>
        public void SaveAsTemplate(TemplateFile templateFileParam)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.SaveAsTemplate::Start");
            try
            {
                // Without source control nothing is written; the call only logs and returns.
                if (!mSourceControl.IsSourceControl)
                {
                    Utility.Log(LogLevel.Error, "Persistance Server is Null.");
                }
                else
                {

                    string templateFilePath = CommonUtility.GetMyTemplateFolderPath(templateFileParam.FileType);
                    string oldTemplateParentPath = CommonUtility.GetOldTemplateFolderPath(templateFileParam.FileType);
                    string metaTemplateFolder = CommonUtility.GetMyMetaTemplateFolderPath(templateFileParam.FileType);

                    // The old location is a 'My Templates' folder under the old template parent;
                    // if it still exists on disk, MyTemplateBackwardCompatibility is called with
                    // it and the current folder before any target path is built.
                    string oldTemplateFolderPath = string.Format(@"{0}\{1}", oldTemplateParentPath, "My Templates");
                    if (Directory.Exists(oldTemplateFolderPath))
                    {
                        // Enable backward compatibility for 'My Templates' parent folder
                        MyTemplateBackwardCompatibility(oldTemplateFolderPath, templateFilePath);
                    }
                    // Meta templates switch to the meta template folder; this comes after the
                    // compatibility step, which always works on the regular folder.
                    if (templateFileParam.IsMetaTemplate) templateFilePath = metaTemplateFolder;
                    // The server URI and collection name settings are passed with the chosen
                    // template folder to GetServerCompatibleFolderName, whose result becomes the
                    // subfolder that holds the templates for this server.
                    string tfsUrl = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
                    string tfsProjectName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                    string serverFolder = CommonUtility.GetServerCompatibleFolderName(tfsUrl, tfsProjectName, templateFilePath, true);

                    string serverTemplateFolderPath = string.Format(@"{0}\{1}", templateFilePath, serverFolder);

                    // The server subfolder is created on first use; CreateDirectory also creates
                    // any missing parent folders.
                    if (!Directory.Exists(serverTemplateFolderPath))
                    {
                        Directory.CreateDirectory(serverTemplateFolderPath);
                    }

                    string fileExtension = CommonUtility.GetFileExtension(templateFileParam.FileType.ToString());
                    string savedTemplateFileName = serverTemplateFolderPath + @"\" + templateFileParam.Name + fileExtension;

                    // A FileServerPath with an extension is treated as a file, so the template
                    // goes straight into the server folder with an empty middle segment; one
                    // without an extension is treated as a folder, and its path without the root
                    // name becomes the middle segment.
                    string fileFullPath = Path.HasExtension(templateFileParam.FileServerPath) ? string.Empty : CommonUtility.GetPathWithoutRootName(templateFileParam.FileServerPath);
                    savedTemplateFileName = string.Format(@"{0}\{1}\{2}", serverTemplateFolderPath, fileFullPath, templateFileParam.Name + fileExtension);
                    // A composed name that resolves outside the server folder makes
                    // EnsureWithinFolder throw ArgumentException, which reaches the caller as
                    // SaveAsTemplateFailed.
                    EnsureWithinFolder(serverTemplateFolderPath, savedTemplateFileName);

                    // An existing file at the same path is kept unless OverrideTemplate is set;
                    // with it set, the write below replaces the file.
                    if (File.Exists(savedTemplateFileName) && !templateFileParam.OverrideTemplate)
                    {
                        ExceptionDetails ex = new ExceptionDetails();
                        ex.Status = (int)CustomExceptionType.AlreadyAddedAsTemplateFileOrFolder;
                        Utility.Log(LogLevel.Debug, "ResourceRepository.SaveAsTemplate::End");
                        throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                    }

                    //Convert image string to image and save.
                    if (templateFileParam.ImageContent != null)
                    {
                        // ImageContent is base64: invalid text makes FromBase64String throw
                        // FormatException, and bytes that are not an image make Image.FromStream
                        // throw, both ending as SaveAsTemplateFailed. The image is written before
                        // the template text, so a later failure can leave the image on disk.
                        using (var ms = new MemoryStream(Convert.FromBase64String(templateFileParam.ImageContent)))
                        {
                            Image image = Image.FromStream(ms);
                            // The image goes directly into the server folder as Name.jpg, not into
                            // the middle-segment subfolder used for the template itself.
                            string imageFileName = string.Format(@"{0}\{1}", serverTemplateFolderPath, templateFileParam.Name + ".jpg");
                            EnsureWithinFolder(serverTemplateFolderPath, imageFileName);
                            image.Save(imageFileName);
                        }
                    }

                    // When the caller sends no content, a component chosen by file type from
                    // BalFactory builds it from Name, FileServerPath and ExcludeDeletedWIType; a
                    // null component or a null result leaves FileContent unchanged.
                    if (string.IsNullOrEmpty(templateFileParam.FileContent))
                    {
                        ISaveAsTemplateComponent saveAsTemplateComponent = BalFactory.GetSaveAsTemplateComponent(mPersistenceServer, templateFileParam.FileType);
                        if (saveAsTemplateComponent != null)
                        {
                            string fileContent = saveAsTemplateComponent.GetFileContent(templateFileParam.Name, templateFileParam.FileServerPath, templateFileParam.ExcludeDeletedWIType);
                            if (fileContent != null)
                                templateFileParam.FileContent = fileContent;
                        }
                    }

                    // File.WriteAllText creates or overwrites the target; with FileContent still
                    // null or empty, an empty file is written.
                    File.WriteAllText(savedTemplateFileName, templateFileParam.FileContent);
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                // Faults already shaped for the caller, such as the duplicate-template fault, are
                // rethrown without being wrapped.
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and replaced by a SaveAsTemplateFailed fault with
                // HTTP 500, so its message does not reach the caller.
                Utility.Log(LogLevel.Debug, "ResourceRepository.SaveAsTemplate:: Save As Template error " + ex);
                ExceptionDetails detail = new ExceptionDetails();
                detail.Status = (int)CustomExceptionType.SaveAsTemplateFailed;
                DebugLogger.LogDebug("ProjectRepository.GetSmartReportHtmlByQueryString::End");
                throw new WebFaultException<ExceptionDetails>(detail, HttpStatusCode.InternalServerError);
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.SaveAsTemplate::End");
        }
        #endregion SaveAsTemplate

        /// <summary>
        /// Throws ArgumentException unless path lies under baseFolder after GetFullPath has
        /// resolved '.' and '..' segments and made relative paths absolute against the current
        /// directory. The base gets exactly one trailing separator, so a prefix-sharing sibling
        /// does not match: with base C:\T\srv, C:\T\srv\a.xml passes, while C:\T\srv2\a.xml fails,
        /// and C:\T\srv\..\x.xml resolves to C:\T\x.xml and fails. The base itself written without
        /// a trailing separator also fails. An empty baseFolder becomes a single separator, which
        /// resolves to the root of the current drive. Comparison ignores case.
        /// </summary>
        private static void EnsureWithinFolder(string baseFolder, string path)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? Path.DirectorySeparatorChar.ToString() : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Path is outside the template folder.");
            }
        }

        /// <summary>
        /// Returns the local folder that holds templates of the given TemplateType and file type,
        /// and sets fileExt to the extension those files use. itemtemplate picks the regular, meta
        /// or recycle-bin folder and appends the server subfolder unless restrictToRootFolder is
        /// set; smartreports uses the SmartReportUtility XML folder with '.xml'; the two uploaded
        /// template types use their own folders plus the server subfolder with an empty extension.
        /// Any other TemplateType returns an empty string with an empty fileExt. strFileType must
        /// be a FileType name, or Enum.Parse throws.
        /// </summary>
        private string GetServerFolderPath(string strFileType, TemplateType templateType, bool isMetaTemplate, out string fileExt, bool recycleBinTemplate = false, bool restrictToRootFolder = false)
        {
            FileType fileType = (FileType)Enum.Parse(typeof(FileType), strFileType);

            // get tfs server details
            string tfsUrl = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
            string tfsProjectName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();

            string tfsHost = string.Empty;
            string serverFolder = string.Empty;
            fileExt = string.Empty;

            // An empty URI setting skips parsing; a non-empty value that is not a valid absolute
            // URI makes the Uri constructor throw UriFormatException.
            if (!string.IsNullOrEmpty(tfsUrl))
            {
                Uri uri = new Uri(tfsUrl);
                tfsHost = uri.Host;
            }

            if (templateType == TemplateType.itemtemplate)
            {
                string templateFilePath = CommonUtility.GetMyMetaTemplateFolderPath(fileType);
                string templateFilePath1 = CommonUtility.GetMyTemplateFolderPath(fileType);
                string templateOldPath = CommonUtility.GetOldTemplateFolderPath(fileType);
                string oldTemplateFolderPath = string.Format(@"{0}\{1}", templateOldPath, "My Templates");
                string recycleBinTemplatePath = CommonUtility.GetRecycleBinTemplateFolderPath(fileType);
                // The same compatibility step as in SaveAsTemplate runs on every item-template
                // lookup while the old folder still exists.
                if (Directory.Exists(oldTemplateFolderPath))
                {
                    // Enable backward compatibility for 'My Templates' parent folder
                    MyTemplateBackwardCompatibility(oldTemplateFolderPath, templateFilePath1);
                }
                if (isMetaTemplate)
                {
                    templateFilePath1 = templateFilePath;
                }
                // This assignment comes after the meta choice, so recycleBinTemplate overrides
                // isMetaTemplate when both are set.
                if (recycleBinTemplate)
                {
                    templateFilePath1 = recycleBinTemplatePath;
                }
                serverFolder = CommonUtility.GetServerCompatibleFolderName(tfsUrl, tfsProjectName, templateFilePath1, true);
                // Restricted to the root folder, the path stops above the server's own folder.
                templateFilePath = restrictToRootFolder ? templateFilePath1 : string.Format(@"{0}\{1}", templateFilePath1, serverFolder);
                fileExt = CommonUtility.GetFileExtension(fileType.ToString());
                return templateFilePath;
            }
            else if (templateType == TemplateType.smartreports)
            {
                // Smart report folders come from SmartReportUtility and get no server subfolder
                // here.
                SmartReportUtility smartReportUtility = new SmartReportUtility(mPersistenceServer);
                string templateFilePath = smartReportUtility.GetXmlFolderPath(fileType, false);
                fileExt = ".xml";
                return templateFilePath;
            }
            else if (templateType == TemplateType.uploadedwordtemplate)
            {
                string templateFilePath = CommonUtility.GetMyUploadedWordTemplateFolderPath();
                serverFolder = CommonUtility.GetServerCompatibleFolderName(tfsUrl, tfsProjectName, templateFilePath, true);
                templateFilePath = string.Format(@"{0}\{1}", templateFilePath, serverFolder);
                fileExt = "";
                return templateFilePath;
            }
            else if (templateType == TemplateType.uploadedexceltemplate)
            {
                string templateFilePath = CommonUtility.GetMyUploadedExcelTemplateFolderPath();
                serverFolder = CommonUtility.GetServerCompatibleFolderName(tfsUrl, tfsProjectName, templateFilePath, true);
                templateFilePath = string.Format(@"{0}\{1}", templateFilePath, serverFolder);
                fileExt = "";
                return templateFilePath;
            }
            return string.Empty;
        }

        #region MoveTemplateItem
        /// <summary>
        /// Code to move the selected item to its new location from template explorer
        /// </summary>
        public void MoveTemplateItem(UpdateTemplateParam param)
        {
            // Moves a file or folder between folders of the item template tree for this server;
            // only TemplateType.itemtemplate is acted on, and other types return without changes.
            // The source is the template folder plus RelServerPath without its root name, and the
            // destination is the template folder, ParentFolderPath without its root name and
            // FileName, plus fileExt for files. A missing source gives FileOrFolderDoesNotExist
            // and an occupied destination gives FolderOrFileAlreadyExists, both HTTP 500 faults.
            // Other exceptions, such as a path rejected by EnsureWithinFolder or an I/O error from
            // the move, are logged, and the method returns normally.
            DebugLogger.LogStart("ResourceRepository", "MoveTemplateItem");
            try
            {
                string fileName = param.FileName;
                string strFileType = param.FileType;
                TemplateType templateType = param.TemplateType;
                bool isMetaTemplate = param.IsMetaTemplate;
                bool isFolder = param.IsFolder;
                string relServerPath = param.RelServerPath;
                string parentFolderPath = param.ParentFolderPath;

                // This check must come before GetServerFolderPath, which reads settings from
                // mPersistenceServer.
                if (mPersistenceServer == null)
                {
                    DebugLogger.LogError("Persistance Server is Null.");
                    DebugLogger.LogEnd("ResourceRepository", "MoveTemplateItem");
                    return;
                }
                FileType fileType = (FileType)Enum.Parse(typeof(FileType), strFileType);
                string fileExt = string.Empty;
                // Called with default flags, so the folder is the regular or meta item-template
                // folder with its server subfolder, never the recycle bin.
                var templateFilePath = GetServerFolderPath(strFileType, templateType, isMetaTemplate, out fileExt);
                if (templateType == TemplateType.itemtemplate)
                {
                    //wrt to the local file/folder
                    string sourceRelativePath = CommonUtility.GetPathWithoutRootName(relServerPath);
                    string destinationRelativePath = CommonUtility.GetPathWithoutRootName(parentFolderPath);
                    if (isFolder == true)
                    {
                        //source of the move
                        string sourcePath = string.Format(@"{0}\{1}", templateFilePath, sourceRelativePath);
                        //destination of the move
                        string destinationTemplateFilePath = string.Format(@"{0}\{1}\{2}", templateFilePath, destinationRelativePath, fileName);
                        // Both ends are checked before anything on disk is touched; a path that
                        // leaves the template folder raises ArgumentException, which the general
                        // catch only logs.
                        EnsureWithinFolder(templateFilePath, sourcePath);
                        EnsureWithinFolder(templateFilePath, destinationTemplateFilePath);
                        if (Directory.Exists(sourcePath))
                        {
                            // Directory.Move would also fail on an existing destination, but
                            // checking first gives the caller the specific
                            // FolderOrFileAlreadyExists status.
                            if (Directory.Exists(destinationTemplateFilePath))
                            {
                                ExceptionDetails ex = new ExceptionDetails();
                                ex.Status = (int)CustomExceptionType.FolderOrFileAlreadyExists;
                                DebugLogger.LogEnd("ResourceRepository", "MoveTemplateItem");
                                throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                            }
                            Directory.Move(sourcePath, destinationTemplateFilePath);
                        }
                        else
                        {
                            ExceptionDetails ex = new ExceptionDetails();
                            ex.Status = (int)CustomExceptionType.FileOrFolderDoesNotExist;
                            DebugLogger.LogEnd("ResourceRepository", "MoveTemplateItem");
                            throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                        }
                    }
                    else
                    {
                        //source of the move
                        string sourcePath = string.Format(@"{0}\{1}", templateFilePath, sourceRelativePath);
                        //destination of the move
                        string destinationTemplateFilePath = string.Format(@"{0}\{1}\{2}", templateFilePath, destinationRelativePath, fileName + fileExt);
                        // The source gets no extension added, so RelServerPath must already end
                        // with the file's name and extension for File.Exists to find it; only the
                        // destination gets fileExt appended to FileName.
                        EnsureWithinFolder(templateFilePath, sourcePath);
                        EnsureWithinFolder(templateFilePath, destinationTemplateFilePath);

                        if (File.Exists(sourcePath))
                        {
                            if (File.Exists(destinationTemplateFilePath))
                            {
                                ExceptionDetails ex = new ExceptionDetails();
                                ex.Status = (int)CustomExceptionType.FolderOrFileAlreadyExists;
                                DebugLogger.LogEnd("ResourceRepository", "MoveTemplateItem");
                                throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                            }
                            File.Move(sourcePath, destinationTemplateFilePath);
                        }
                        else
                        {
                            ExceptionDetails ex = new ExceptionDetails();
                            ex.Status = (int)CustomExceptionType.FileOrFolderDoesNotExist;
                            DebugLogger.LogEnd("ResourceRepository", "MoveTemplateItem");
                            throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                        }
                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                // Caller-facing faults pass through unchanged.
                throw ex;
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and not rethrown, so the caller sees a normal return
                // even when nothing was moved.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ResourceRepository", "MoveTemplateItem");

        }
        #endregion MoveTemplateItem


        #region MoveTemplateToRecycleBin
        /// <summary>
        /// Code to move the selected item to recycle bin.
        /// </summary>
        public void MoveTemplateToRecycleBin(UpdateTemplateParam param)
        {
            // Moves a template file or folder into the recycle-bin folder for this server,
            // creating that folder when it is missing. For item templates the moved item is
            // renamed to FileName[ParentFolderPath], with each '/' in the parent path replaced by
            // '$', so the bracketed part records where it came from: FileName 'Plan' with
            // ParentFolderPath 'Root/A/B' becomes 'Plan[Root$A$B]', plus fileExt for a file. A
            // missing source and an occupied destination give the same faults as MoveTemplateItem;
            // other exceptions are logged, and the method returns normally.
            DebugLogger.LogStart("ResourceRepository", "MoveTemplateToRecycleBin");
            try
            {
                string fileName = param.FileName;
                string strFileType = param.FileType;
                TemplateType templateType = param.TemplateType;
                bool isMetaTemplate = param.IsMetaTemplate;
                bool isFolder = param.IsFolder;
                string relServerPath = param.RelServerPath;
                string parentFolderPath = param.ParentFolderPath;

                if (mPersistenceServer == null)
                {
                    DebugLogger.LogError("Persistance Server is Null.");
                    DebugLogger.LogEnd("ResourceRepository", "MoveTemplateToRecycleBin");
                    return;
                }
                FileType fileType = (FileType)Enum.Parse(typeof(FileType), strFileType);
                string recycleBinTemplateFilePath = CommonUtility.GetRecycleBinTemplateFolderPath(fileType);
                // Get tfs server details
                string tfsUrl = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
                string tfsProjectName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();

                string fileExt = string.Empty;
                // The recycle-bin folder gets the same server subfolder scheme as the template
                // folders.
                string serverFolder = CommonUtility.GetServerCompatibleFolderName(tfsUrl, tfsProjectName, recycleBinTemplateFilePath, true);
                recycleBinTemplateFilePath = string.Format(@"{0}\{1}", recycleBinTemplateFilePath, serverFolder);
                if (!Directory.Exists(recycleBinTemplateFilePath))
                {
                    Directory.CreateDirectory(recycleBinTemplateFilePath);
                }

                // The source side comes from GetServerFolderPath with default flags, so items are
                // taken from the regular or meta folder, never from the bin itself.
                var templateFilePath = GetServerFolderPath(strFileType, templateType, isMetaTemplate, out fileExt);

                string sourceRelativePath = string.Empty;
                string parentRelativePath = string.Empty;
                int qlfSlashCount = 0;
                // For template types other than itemtemplate, destinationFilePath stays the bare
                // FileName and both relative paths stay empty.
                string destinationFilePath = fileName;
                //File name in a format a[b$c$d]
                if (templateType == TemplateType.itemtemplate)
                {
                    sourceRelativePath = CommonUtility.GetPathWithoutRootName(relServerPath);
                    // parentRelativePath is everything before the last '/' of the path without its
                    // root name; a path containing no '/' makes Substring throw
                    // ArgumentOutOfRangeException, which the general catch logs.
                    parentRelativePath = sourceRelativePath.Substring(0, sourceRelativePath.LastIndexOf(@"/"));
                    // The slash count covers the full RelServerPath, root included, and decides
                    // the file source below: 'R/A/B/Plan.xml' has 3 slashes, so the file is looked
                    // up under parentRelativePath, while 'R/A/Plan.xml' has 2 and is looked up
                    // directly in the template folder.
                    qlfSlashCount = relServerPath.Count(x => x == '/');
                    // ParentFolderPath goes into the bracketed name as given, root included, while
                    // the source paths drop the root name.
                    parentFolderPath = parentFolderPath.Replace("/", "$");
                    destinationFilePath = fileName + "[" + parentFolderPath + "]";
                }
                if (isFolder == true)
                {
                    // For folders, the source is the relative path itself without fileExt, and the
                    // bin entry is the bracketed name with no extension.
                    string sourcePath = string.Format(@"{0}\{1}", templateFilePath, sourceRelativePath);
                    EnsureWithinFolder(templateFilePath, sourcePath);
                    if (Directory.Exists(sourcePath))
                    {
                        string destinationTemplateFilePath = string.Format(@"{0}\{1}", recycleBinTemplateFilePath, destinationFilePath);
                        EnsureWithinFolder(recycleBinTemplateFilePath, destinationTemplateFilePath);
                        if (Directory.Exists(destinationTemplateFilePath))
                        {
                            ExceptionDetails ex = new ExceptionDetails();
                            ex.Status = (int)CustomExceptionType.FolderOrFileAlreadyExists;
                            DebugLogger.LogEnd("ResourceRepository", "MoveTemplateToRecycleBin");
                            throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                        }
                        Directory.Move(sourcePath, destinationTemplateFilePath);
                    }
                    else
                    {
                        ExceptionDetails ex = new ExceptionDetails();
                        ex.Status = (int)CustomExceptionType.FileOrFolderDoesNotExist;
                        DebugLogger.LogEnd("ResourceRepository", "MoveTemplateToRecycleBin");
                        throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                    }
                }
                else
                {
                    // Files are located by FileName plus fileExt rather than by RelServerPath,
                    // directly in the template folder unless the slash count shows a nested item.
                    string sourceFilePath = string.Format(@"{0}\{1}", templateFilePath, fileName + fileExt);
                    if (qlfSlashCount > 2)
                    {
                        // The parent path is appended to the template folder with no separator
                        // inserted between them, and the file name follows after a backslash.
                        sourceFilePath = string.Format(@"{0}{1}\{2}", templateFilePath, parentRelativePath, fileName + fileExt);
                    }
                    // The source is checked before the existence test and the destination before
                    // the move, so no file is touched when either resolves outside its folder.
                    EnsureWithinFolder(templateFilePath, sourceFilePath);
                    if (System.IO.File.Exists(sourceFilePath))
                    {
                        string destinationTemplateFilePath = string.Format(@"{0}\{1}", recycleBinTemplateFilePath, destinationFilePath + fileExt);
                        EnsureWithinFolder(recycleBinTemplateFilePath, destinationTemplateFilePath);
                        // An existing bin entry with the same bracketed name is reported rather
                        // than overwritten.
                        if (File.Exists(destinationTemplateFilePath))
                        {
                            ExceptionDetails ex = new ExceptionDetails();
                            ex.Status = (int)CustomExceptionType.FolderOrFileAlreadyExists;
                            DebugLogger.LogEnd("ResourceRepository", "MoveTemplateToRecycleBin");
                            throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                        }
                        File.Move(sourceFilePath, destinationTemplateFilePath);
                    }
                    else
                    {
                        ExceptionDetails ex = new ExceptionDetails();
                        ex.Status = (int)CustomExceptionType.FileOrFolderDoesNotExist;
                        DebugLogger.LogEnd("ResourceRepository", "MoveTemplateToRecycleBin");
                        throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Non-fault exceptions, including path rejections and I/O errors, are logged and
                // swallowed, so the caller sees a normal return.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ResourceRepository", "MoveTemplateToRecycleBin");
        }
        #endregion MoveTemplateToRecycleBin
    }
}
