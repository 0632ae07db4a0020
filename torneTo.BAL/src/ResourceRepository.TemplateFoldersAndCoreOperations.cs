/*
 * Builds the ordered list of template folders for a file type from the directories under the
 * template paths, creating missing special folders and moving content out of older folder layouts
 * on the way. It also rewrites a file on the server by checking it out and back in, attaches
 * images to server elements, uploads base64 files and converts HTML into Word bytes with
 * GemBox.Document through a temporary file. The private update, rename and delete operations share
 * one guard sequence on mSourceControl and report failures as WebFaultException with a DataStatus
 * code. A successful delete also removes indexable Mongo metadata and notifies
 * VariantManagementRepository. The remaining helpers detect checked-out items and build file names
 * and server paths.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using torneTo.BAL.Models;
using torneTo.BAL.Repositories;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Text;
using torneTo.Web.Common.Entities.JobManagement;

namespace torneTo.BAL
{
    /// <summary>
    /// Class to handle <see cref="Resource"/>
    /// </summary>
    public partial class ResourceRepository : IDisposable
    {
        #region Public Methods
        /// <summary>
        /// Gets the template folders.
        /// </summary>
        /// <returns></returns>
        public List<TemplateFolder> GetTemplateFolders(FileType fileType, bool loadOnlyBasicAndMyMetaTemplateFolder, bool loadDocumentTemplates = false, bool loadRecycleBinTemplates = true)
        {
            // Works in two modes: the basic-only mode returns Basic, the meta folder and, when the
            // flags allow, the My Templates and recycle bin entries. The full mode returns Basic
            // first, then My Templates, then the other directories found, with the meta folder
            // last. Any exception is logged, and the folders collected up to that point are
            // returned.
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetTemplateFolders::Start");
            List<TemplateFolder> templateFolders = new List<TemplateFolder>();
            try
            {
                // Without source control the method logs and returns an empty list, and no
                // directory is created or migrated.
                if (!mSourceControl.IsSourceControl)
                {
                    Utility.Log(LogLevel.Error, "Persistance Server is Null.");
                }
                else
                {
                    string templateFolderPath = CommonUtility.GetTemplateFolderPath(fileType);
                    string myTemplateFolderPath = CommonUtility.GetMyTemplateFolderPath(fileType);//new path to include document and metadata templates
                    string myMetaTemplateFolderPath = CommonUtility.GetMyMetaTemplateFolderPath(fileType);
                    string oldTemplateFolderPath = CommonUtility.GetOldTemplateFolderPath(fileType);
                    // The old My Templates location is the old template path plus a backslash and
                    // the literal folder name "My Templates".
                    string oldMyTemplateFolderPath = $@"{oldTemplateFolderPath}\{"My Templates"}";
                    string recycleBinTemplateFolderPath = CommonUtility.GetRecycleBinTemplateFolderPath(fileType);
                    // The migration runs before anything is listed, so content moved into the new
                    // My Templates folder is already in place when that folder is checked further
                    // down.
                    if (Directory.Exists(oldMyTemplateFolderPath))
                    {
                        MyTemplateBackwardCompatibility(oldMyTemplateFolderPath, myTemplateFolderPath);
                    }
                    if (Directory.Exists(templateFolderPath))
                    {
                        // Only the direct subdirectories are read; their names become the folder
                        // entries.
                        var directories = Directory.GetDirectories(templateFolderPath).ToList<string>();
                        // In the basic-only mode every other directory is ignored, and Basic is
                        // listed only if a directory with exactly that name exists on disk (the
                        // culture comparison here is case-sensitive).
                        if (loadOnlyBasicAndMyMetaTemplateFolder)
                        {
                            if (directories.Any(subDirectory => string.Compare(Path.GetFileName(subDirectory), "Basic", StringComparison.CurrentCulture) == 0))
                            {
                                // Only SmartDocs entries carry a rights-management feature value.
                                if (fileType == FileType.SmartDocs)
                                {
                                    templateFolders.Insert(0, new TemplateFolder { Name = "Basic", Rightsmanagementfeature = CONST_SMARTDOC_TEMPLATE_BASIC });
                                }
                                else
                                {
                                    templateFolders.Insert(0, new TemplateFolder { Name = "Basic" });
                                }
                            }
                        }
                        else
                        {
                            // Basic goes to index 0 wherever it falls in the enumeration order.
                            // All other directories are appended in the order GetDirectories
                            // returns them.
                            foreach (string directory in directories)
                            {
                                if (string.Compare(Path.GetFileName(directory), "Basic", StringComparison.CurrentCulture) == 0)
                                {
                                    if (fileType == FileType.SmartDocs)
                                    {
                                        templateFolders.Insert(0, new TemplateFolder { Name = "Basic", Rightsmanagementfeature = CONST_SMARTDOC_TEMPLATE_BASIC });
                                    }
                                    else
                                    {
                                        templateFolders.Insert(0, new TemplateFolder { Name = "Basic" });
                                    }

                                }
                                else
                                {
                                    templateFolders.Add(new TemplateFolder { Name = Path.GetFileName(directory) });
                                }
                            }
                        }
                    }
                    if (!loadOnlyBasicAndMyMetaTemplateFolder)
                    {
                        // In the full mode Basic is always present, even when the template path
                        // does not exist. Later code relies on that, because it inserts at index
                        // 1.
                        if (!templateFolders.Exists(folder => folder.Name == "Basic"))
                        {
                            if (fileType == FileType.SmartDocs)
                            {
                                templateFolders.Insert(0, new TemplateFolder { Name = "Basic", Rightsmanagementfeature = CONST_SMARTDOC_TEMPLATE_BASIC });
                            }
                            else
                            {
                                templateFolders.Insert(0, new TemplateFolder { Name = "Basic" });
                            }
                        }
                    }

                    // In the basic-only mode, items are inserted at indexes 1, 2 and 3 after
                    // "Basic" at index 0; without a Basic folder, each index is capped at the
                    // list length so the items follow one another from the start.
                    if (loadOnlyBasicAndMyMetaTemplateFolder)
                    {
                        // The meta folder entry is listed whether or not its directory existed; a
                        // missing directory is created first.
                        if (Directory.Exists(myMetaTemplateFolderPath))
                        {
                            string metaTemplateFolderName = CommonUtility.GetMetaTemplateFolderName(fileType);
                            if (fileType == FileType.SmartDocs)
                            {
                                templateFolders.Insert(Math.Min(1, templateFolders.Count), new TemplateFolder { Name = metaTemplateFolderName, Rightsmanagementfeature = CONST_SMARTDOC_TEMPLATE_META });
                            }
                            else
                            {
                                templateFolders.Insert(Math.Min(1, templateFolders.Count), new TemplateFolder { Name = metaTemplateFolderName });
                            }
                        }
                        else
                        {
                            // The migration below runs only when the meta folder is created. Later
                            // calls find the folder and skip it, so the move from My Templates
                            // happens once per file type.
                            Directory.CreateDirectory(myMetaTemplateFolderPath);
                            string metaTemplateFolderName = CommonUtility.GetMetaTemplateFolderName(fileType);
                            if (fileType == FileType.SmartDocs)
                            {
                                templateFolders.Insert(Math.Min(1, templateFolders.Count), new TemplateFolder { Name = metaTemplateFolderName, Rightsmanagementfeature = CONST_SMARTDOC_TEMPLATE_META });
                            }
                            else
                            {
                                templateFolders.Insert(Math.Min(1, templateFolders.Count), new TemplateFolder { Name = metaTemplateFolderName });
                            }

                            if (Directory.Exists(myTemplateFolderPath))
                            {
                                String fileTypeExtension = CommonUtility.GetFileExtension(fileType.ToString());
                                // Content of the My Templates folder is passed to the meta
                                // migration together with the file type's extension.
                                MyMetaTemplateBackwardCompatibility(myTemplateFolderPath, myMetaTemplateFolderPath,
                                    fileTypeExtension, fileType, true,
                                    true, true);
                            }
                        }

                        // Example with Basic on disk and both flags set: the list is Basic, meta,
                        // My Templates, recycle bin. Without Basic, the meta entry goes to
                        // min(1,0)=0 and My Templates to min(2,1)=1.
                        if (loadDocumentTemplates)
                        {
                            if (Directory.Exists(myTemplateFolderPath))
                            {
                                string myTemplateFolderName = CommonUtility.GetMyTemplateFolderName(fileType);
                                templateFolders.Insert(Math.Min(2, templateFolders.Count), new TemplateFolder { Name = myTemplateFolderName });
                            }
                            else
                            {
                                // A missing My Templates directory is created so the listed entry
                                // always has a folder behind it.
                                Directory.CreateDirectory(myTemplateFolderPath);
                                string myTemplateFolderName = CommonUtility.GetMyTemplateFolderName(fileType);
                                templateFolders.Insert(Math.Min(2, templateFolders.Count), new TemplateFolder { Name = myTemplateFolderName });
                            }
                        }

                        if (loadRecycleBinTemplates)
                        {
                            // The recycle bin follows My Templates when that entry was added,
                            // otherwise the meta entry. For example, with no Basic and no document
                            // templates, pos 2 becomes min(2,1)=1.
                            int pos = loadDocumentTemplates ? 3 : 2;
                            if (Directory.Exists(recycleBinTemplateFolderPath))
                            {
                                string recycleBinTemplateFolderName = CommonUtility.GetRecycleBinTemplateFolderName(fileType);
                                templateFolders.Insert(Math.Min(pos, templateFolders.Count), new TemplateFolder { Name = recycleBinTemplateFolderName });
                            }
                            else
                            {
                                Directory.CreateDirectory(recycleBinTemplateFolderPath);
                                string recycleBinTemplateFolderName = CommonUtility.GetRecycleBinTemplateFolderName(fileType);
                                templateFolders.Insert(Math.Min(pos, templateFolders.Count), new TemplateFolder { Name = recycleBinTemplateFolderName });
                            }
                        }
                        // The basic-only mode ends here; the full-mode entries below are never
                        // added to its list.
                        return templateFolders;
                    }

                    if (Directory.Exists(myTemplateFolderPath))
                    {
                        string myTemplateFolderName = CommonUtility.GetMyTemplateFolderName(fileType);
                        // Index 1 is valid because Basic was guaranteed at index 0 above, so My
                        // Templates sits right after Basic and before the ordinary folders.
                        templateFolders.Insert(1, new TemplateFolder { Name = myTemplateFolderName });
                    }

                    // In the full mode the meta folder is appended, so it always comes last.
                    if (Directory.Exists(myMetaTemplateFolderPath))
                    {
                        string metaTemplateFolderName = CommonUtility.GetMetaTemplateFolderName(fileType);
                        if (fileType == FileType.SmartDocs)
                        {
                            templateFolders.Add(new TemplateFolder { Name = metaTemplateFolderName, Rightsmanagementfeature = CONST_SMARTDOC_TEMPLATE_META });
                        }
                        else
                        {
                            templateFolders.Add(new TemplateFolder { Name = metaTemplateFolderName });
                        }
                    }
                    else
                    {
                        // As in the basic-only mode, the meta directory is created on first use,
                        // and the My Templates content is migrated into it only in that case.
                        Directory.CreateDirectory(myMetaTemplateFolderPath);
                        string metaTemplateFolderName = CommonUtility.GetMetaTemplateFolderName(fileType);
                        if (fileType == FileType.SmartDocs)
                        {
                            templateFolders.Add(new TemplateFolder { Name = metaTemplateFolderName, Rightsmanagementfeature = CONST_SMARTDOC_TEMPLATE_META });
                        }
                        else
                        {
                            templateFolders.Add(new TemplateFolder { Name = metaTemplateFolderName });
                        }

                        if (Directory.Exists(myTemplateFolderPath))
                        {
                            String fileTypeExtension = CommonUtility.GetFileExtension(fileType.ToString());
                            MyMetaTemplateBackwardCompatibility(myTemplateFolderPath, myMetaTemplateFolderPath,
                                fileTypeExtension, fileType, true,
                                true, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors such as I/O failures are only logged, and the caller gets the partial
                // list returned below.
                DebugLogger.LogError(ex);
            }
            return templateFolders;
        }

        //To ensure that code migrates files and empty directories from the old My Templates folder to the new My Templates folder
        private void MyTemplateBackwardCompatibility(string oldMyTemplateFolderPath, string newMyTemplateFolderPath)
        {
            // Moves every file from the old My Templates tree into the same relative place under
            // the new folder, keeping file names, and then deletes the old tree. Any failure is
            // logged and ends the method early, leaving the old folder in place with whatever was
            // not yet moved.
            DebugLogger.LogDebug("ResourceRepository.MyTemplateBackwardCompatibility() :: START");

            try
            {
                // The new folder is created only when it is missing and the old one exists.
                if (!Directory.Exists(newMyTemplateFolderPath) && Directory.Exists(oldMyTemplateFolderPath))
                {
                    Directory.CreateDirectory(newMyTemplateFolderPath);
                }

                // Files directly in the old folder are moved first, then every subfolder at any
                // depth is recreated under the new folder and its files are moved into it.
                foreach (string topLevelFile in Directory.GetFiles(oldMyTemplateFolderPath))
                {
                    var topLevelFileInfo = new FileInfo(topLevelFile);
                    // FileInfo.MoveTo without an overwrite flag throws if the target name already
                    // exists, which stops the whole migration through the catch below.
                    topLevelFileInfo.MoveTo(newMyTemplateFolderPath + @"\" + topLevelFileInfo.Name);
                }
                // AllDirectories returns subfolders at every depth, parents before their children,
                // so even empty nested folders are recreated in the loop.
                var directories = Directory.GetDirectories(oldMyTemplateFolderPath, "*", SearchOption.AllDirectories).ToList();

                // The destination swaps the old prefix for the new one. For example, with old
                // "C:\T\My Templates" and directory "C:\T\My Templates\A\B", the suffix "\A\B" is
                // appended to the new path.
                foreach (var directory in directories)
                {
                    //move all files of the folder, same file name as it is

                    string destinationDir = newMyTemplateFolderPath + directory.Substring(oldMyTemplateFolderPath.Length);
                    string sourceDir = directory;
                    if (!Directory.Exists(destinationDir))
                    {
                        // CreateDirectory also creates any missing intermediate folders.
                        Directory.CreateDirectory(destinationDir);
                    }
                    // Only files directly inside this folder are moved; deeper files are handled
                    // when the loop reaches their own folder.
                    var filesInSourceDir = Directory.GetFiles(sourceDir);
                    foreach (string fileName in filesInSourceDir)
                    {
                        var fileInfo = new FileInfo(fileName);
                        fileInfo.MoveTo(destinationDir + @"\" + fileInfo.Name);
                    }
                }
                // The recursive delete runs only after every move has succeeded, and it removes
                // the now-empty old tree.
                Directory.Delete(oldMyTemplateFolderPath, true);
                DebugLogger.LogDebug("ResourceRepository.MyTemplateBackwardCompatibility() :: END");

            }
            catch (Exception ex)
            {
                // The exception is swallowed, so the caller continues with the listing no matter
                // how the migration ended.
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("ResourceRepository.MyTemplateBackwardCompatibility() :: END");

            }
        }

        /// <summary>
        /// Silently checks out and checks in the file.
        /// </summary>
        /// <param name="serviceDataParam">The service data parameter.</param>
        /// <returns>
        /// The check-in result, or -1 if the file was not checked in.
        /// </returns>
        public int SilentFileUpdate(ServiceDataParam serviceDataParam)
        {
            // Replaces a file's content on the server by checking it out and then checking in the
            // bytes from serviceDataParam.FileData, using a separate repository built for the
            // parameter's type.
            DebugLogger.LogDebug("ResourceRepository.SilentFileUpdate::Start");

            long startTicks = DateTime.Now.Ticks;
            // -1 stays as the result when the server path is null or empty, or when the checkout
            // fails.
            int resultCode = -1;
            string serverPath = serviceDataParam.ServerPath;

            if (!string.IsNullOrEmpty(serverPath))
            {
                // The helper repository shares this instance's persistence server but is built for
                // the type carried by the parameter.
                var repository = new ResourceRepository(mPersistenceServer, serviceDataParam.Type);
                lock (repository)
                {
                    // The check-in is attempted only after a successful checkout; the same
                    // WithWorkItem flag is passed to both calls.
                    if (repository.CheckOutFile(serverPath, serviceDataParam.Type, serviceDataParam.WithWorkItem))
                    {
                        // The byte array is wrapped in a stream that is disposed as soon as the
                        // check-in returns.
                        using (MemoryStream fileDataStream = new MemoryStream(serviceDataParam.FileData))
                        {
                            resultCode = repository.CheckInFile(serverPath, fileDataStream,
                                serviceDataParam.Type, serviceDataParam.WithWorkItem);
                        }
                    }
                }
            }
            // The elapsed ticks are turned into a DateTime, and only its seconds component is
            // written to the log.
            startTicks = DateTime.Now.Ticks - startTicks;
            DebugLogger.LogInfo("Time taken to check in file is: " + new DateTime(startTicks).Second.ToString() + "secs.");
            DebugLogger.LogDebug("ResourceRepository.SilentFileUpdate::End");
            return resultCode;
        }
        #region Image Support
        /// <summary>
        /// Gets the image URL.
        /// </summary>
        /// <param name="imageFileData">The image file data.</param>
        /// <returns>Image URL</returns>

        public string GetImageUrl(ImageFileData imageFileData)
        {
            // Attaches the file at FileSaveLocation to the server element whose id is given and
            // returns that attachment's absolute URI, or an empty string.
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetImageUrl::Start");
            string imageUrl = string.Empty;
            int workItemId = 0;
            // An id that does not parse leaves workItemId at 0, and that value is still looked up.
            int.TryParse(imageFileData.WorkItemId, out workItemId);
            int[] workItemIds = { workItemId };
            // A single id is requested, so the first element of the result is the one wanted; the
            // as-cast yields null when that element is not an IServerElement.
            IServerElement linkedWorkItem = mPersistenceServer.ServerElements.Get(workItemIds)[0] as IServerElement;
            AttachmentInfo attachmentInfo = new AttachmentInfo();
            if (linkedWorkItem != null)
            {
                // Attachments.Add returns -1 when the attachment was not added. In that case
                // nothing is saved and the URL stays empty.
                int attachIndex = linkedWorkItem.Attachments.Add(imageFileData.FileSaveLocation);
                if (attachIndex != -1)
                {
                    // The element is saved before the URI is read from the attachment at the
                    // returned index.
                    linkedWorkItem.Save(true);
                    imageUrl = linkedWorkItem.Attachments[attachIndex].Uri.AbsoluteUri;
                }
            }
            return imageUrl;
        }

        /// <summary>
        /// To upload a file to tfs server
        /// </summary>
        /// <param name="fileBase64String"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string UploadFileToTfsServer(string fileBase64String, string filename)
        {
            // Decodes the base64 text into a stream, uploads it under the given file name and
            // returns the upload result's Tag as a string. Invalid base64 raises a FormatException
            // from Convert.FromBase64String, which reaches the caller.
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetImageUrl::Start");
            string imageReference = string.Empty;
            try
            {
                OperationResult uploadResult;
                using (var fileDataStream = new MemoryStream(Convert.FromBase64String(fileBase64String)))
                {
                    // The stream is disposed right after the upload call, so the persistence
                    // server has to finish reading it within that call.
                    uploadResult = mPersistenceServer.UploadFileToTfsServer(fileDataStream, filename);
                }
                imageReference = uploadResult.Tag.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.UploadFileToTfsServer::End");
            return imageReference;
        }

        #endregion Image Support

        /// <summary>
        /// Turns the HTML in FileHtmlContent into Word document bytes. When the parameters are null
        /// or any step throws, the freshly created result is returned with Success never set to
        /// true, so callers must check Success before they use FileBytes.
        /// </summary>
        public ConvertToWordResult ConvertToWord(ConvertToWordParameters convertToWordParameters)
        {
            DebugLogger.LogStart("ResourceRepository", "ConvertToWord");

            ConvertToWordResult convertToWordResult = new ConvertToWordResult();

            try
            {
                if (convertToWordParameters != null)
                {
                    long startTicks = DateTime.Now.Ticks;

                    string fileName = convertToWordParameters.FileName;
                    GemBox.Document.ComponentInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");

                    // When the free limit is reached, the handler tells GemBox.Document to
                    // continue in trial mode rather than stop the load or save.
                    GemBox.Document.ComponentInfo.FreeLimitReached += (sender, e) =>{e.FreeLimitReachedAction = GemBox.Document.FreeLimitReachedAction.ContinueAsTrial;};
                    // The HTML string is encoded as UTF-8, and the load options name UTF-8 as
                    // well, so the bytes are decoded with the same encoding that produced them.
                    GemBox.Document.DocumentModel document = GemBox.Document.DocumentModel.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(convertToWordParameters.FileHtmlContent)), new GemBox.Document.HtmlLoadOptions { Encoding = System.Text.Encoding.UTF8 });
                    string tempFolder = System.IO.Path.GetFullPath(System.IO.Path.GetTempPath());
                    // The trailing separator makes the prefix check below exact: without it,
                    // "C:\Temp" would also match a path such as "C:\TempOther\x".
                    if (!tempFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    {
                        tempFolder += System.IO.Path.DirectorySeparatorChar;
                    }
                    // The temp file keeps the caller's file name with a unique suffix plus the
                    // Word extension, so conversions with the same name do not share a file.
                    var tempLocation = System.IO.Path.GetFullPath(System.IO.Path.Combine(tempFolder, fileName + "_" + Guid.NewGuid().ToString("N") + CONST_WORD_DOCUMENT));
                    // GetFullPath resolves any ".." in the caller's file name, so a name such as
                    // "..\x" ends up outside the temp folder and is rejected here.
                    if (!tempLocation.StartsWith(tempFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ArgumentException("The file name must not point outside the temporary folder.", nameof(convertToWordParameters));
                    }
                    byte[] documentBytes;
                    try
                    {
                        // The document is saved to disk in the format given by the Word extension
                        // in the temp file name.
                        document.Save(tempLocation);

                        // The bytes are read back from disk after saving; the temp file is
                        // removed afterwards.
                        documentBytes = System.IO.File.ReadAllBytes(new FileInfo(tempLocation).FullName);
                    }
                    finally
                    {
                        // The finally block deletes the temp file even when the save or the read
                        // fails, so no converted copy is left behind.
                        if (System.IO.File.Exists(tempLocation))
                        {
                            System.IO.File.Delete(tempLocation);
                        }
                    }

                    // The result keeps the caller's original file name, without the unique suffix
                    // used on disk.
                    convertToWordResult.FileName = convertToWordParameters.FileName;
                    convertToWordResult.Success = true;
                    convertToWordResult.FileBytes = documentBytes;

                    startTicks = DateTime.Now.Ticks - startTicks;
                    // Only the minute and second components of the elapsed time are logged.
                    DebugLogger.LogInfo("Time taken to convert Html to word is: " + new DateTime(startTicks).Minute.ToString() + "mins " + new DateTime(startTicks).Second.ToString() + "secs.");
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("ResourceRepository", "ConvertToWord");

            return convertToWordResult;
        }

        /// <summary>
        /// Updates the Core.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <param name="tags">The tags.</param>
        /// <param name="serverPath">The server path.</param>
        /// <returns>OperationStatus response</returns>
        private OperationResult UpdateCore(string description, string tags, string serverPath, bool isFile, bool isWithWorkItemId, string relServerPath)
        {
            // Updates description and tags of an existing item. It returns Failed without throwing
            // when there is no source control or no active root directory. A stored LastException
            // throws CheckInError, a missing item throws NotFound, and an unsuccessful update
            // throws AlreadyExists.
            DebugLogger.LogStart("ResourceRepository", "UpdateCore");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (!mSourceControl.IsSourceControl)
            {
                DebugLogger.LogError("Persistance Server is Null.");
            }
            else
            {
                // An exception kept from an earlier source control call aborts the update, and its
                // message is passed to the client as Details.
                if (mSourceControl.LastException != null)
                {
                    DebugLogger.LogError("sourceControl.LastException::" + mSourceControl.LastException.Message);
                    DebugLogger.LogEnd("ResourceRepository", "UpdateCore");
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)DataStatus.CheckInError, Details = mSourceControl.LastException.Message }, HttpStatusCode.InternalServerError);
                }
                else if (mSourceControl.ActiveRootDirectory == null)
                {
                    DebugLogger.LogError("sourceControl.ActiveRootDirectory is null");
                }
                else
                {
                    // The existence check comes before the lookup, so a deleted or renamed item is
                    // reported to the client as NotFound.
                    if (!mSourceControl.ActiveRootDirectory.IsServerItem(serverPath, isFile, false))
                    {
                        DebugLogger.LogError(String.Format("{0} not found.Either it is deleted or renamed", serverPath));
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)DataStatus.NotFound }, HttpStatusCode.InternalServerError);
                    }
                    // The item is looked up by server path first, and Get is tried only when that
                    // returns null.
                    ISourceControlItem sourceControlItem = mSourceControl.ActiveRootDirectory.GetByServerPath(serverPath) ?? mSourceControl.ActiveRootDirectory.Get(serverPath);

                    if (sourceControlItem != null)
                    {
                        // Any non-success result of the update is reported to the client as
                        // AlreadyExists.
                        operationResult = mSourceControl.ActiveRootDirectory.UpdateSourceControlItemItem(description, tags, serverPath, isFile, isWithWorkItemId, relServerPath);
                        if (operationResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            DebugLogger.LogError("{0} already exists");
                            throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)DataStatus.AlreadyExists }, HttpStatusCode.InternalServerError);
                        }
                    }
                    else
                    {
                        DebugLogger.LogError(String.Format("{0} not found.Either it is deleted or renamed", serverPath));
                    }
                }
            }
            DebugLogger.LogEnd("ResourceRepository", "UpdateCore");
            return operationResult;
        }

        /// <summary>
        /// Renames the core.
        /// </summary>
        /// <param name="oldServerPath">The old server path.</param>
        /// <param name="newServerPath">The new server path.</param>
        /// <param name="isFile">if set to <c>true</c> [is file].</param>
        /// <param name="newName">Name of the new.</param>
        /// <param name="oldName">Name of the old.</param>
        /// <param name="isWithWorkItemId">if set to <c>true</c> [is with work item identifier].</param>
        /// <returns>OperationStatus response</returns>
        private OperationResult RenameCore(string oldServerPath, string newServerPath, bool isFile,
            string newName, string oldName, bool isWithWorkItemId)
        {
            // Renames an item after checking that the old path exists and the new one does not. It
            // uses the same guards and fault codes as UpdateCore, and tells variant management
            // about the rename once it has succeeded.
            Utility.Log(LogLevel.Debug, "ResourceRepository.RenameCore::Start");

            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (!mSourceControl.IsSourceControl)
            {
                Utility.Log(LogLevel.Error, "Persistance Server is Null.");
            }
            else
            {
                if (mSourceControl.LastException != null)
                {
                    Utility.Log(LogLevel.Error, "sourceControl.LastException::" + mSourceControl.LastException.Message);
                    Utility.Log(LogLevel.Debug, "ResourceRepository.RenameCore::End");

                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)DataStatus.CheckInError, Details = mSourceControl.LastException.Message }, HttpStatusCode.InternalServerError);
                }
                else if (mSourceControl.ActiveRootDirectory == null)
                {
                    Utility.Log(LogLevel.Error, "sourceControl.ActiveRootDirectory is null");
                }
                else
                {
                    bool isSamePath = false;
                    // The paths are compared ignoring case, so a rename that only changes letter
                    // case, such as "a.docx" to "A.docx", sets isSamePath; the flag is passed to
                    // both existence checks.
                    if (string.Compare(newServerPath, oldServerPath, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        isSamePath = true;
                    }
                    if (!mSourceControl.ActiveRootDirectory.IsServerItem(oldServerPath, isFile, isSamePath))
                    {
                        Utility.Log(LogLevel.Error, string.Format("{0} not found.Either it is deleted or renamed", oldServerPath));
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)DataStatus.NotFound },
                            HttpStatusCode.InternalServerError);
                    }
                    // An item already present at the new path stops the rename with AlreadyExists
                    // before anything is changed.
                    if (mSourceControl.ActiveRootDirectory.IsServerItem(newServerPath, isFile, isSamePath))
                    {
                        Utility.Log(LogLevel.Error, "{0} already exists");
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)DataStatus.AlreadyExists }, HttpStatusCode.InternalServerError);
                    }
                    ISourceControlItem sourceControlItem = mSourceControl.ActiveRootDirectory.GetByServerPath(oldServerPath)
                        ?? mSourceControl.ActiveRootDirectory.Get(oldServerPath);

                    if (sourceControlItem != null)
                    {
                        // The rename itself is driven by the old and new names, not by the server
                        // paths.
                        operationResult = mSourceControl.ActiveRootDirectory.RenameSourceControlItemItem(oldName, newName, isFile, isWithWorkItemId);
                        if (operationResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            Utility.Log(LogLevel.Error, "{0} already exists");
                            throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)DataStatus.AlreadyExists }, HttpStatusCode.InternalServerError);
                        }
                        // Variant management is updated only after a successful rename, with both
                        // paths and both names.
                        VariantManagementRepository variantManagementRepository = new VariantManagementRepository(mPersistenceServer);
                        variantManagementRepository.AfterRenameFile(oldServerPath, newServerPath, isFile, newName, oldName, isWithWorkItemId);
                    }
                    else
                    {
                        Utility.Log(LogLevel.Error, string.Format("{0} not found.Either it is deleted or renamed", oldServerPath));
                    }
                }
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.RenameCore::End");
            return operationResult;
        }

        /// <summary>
        /// Deletes each server element in the list and logs each failure without stopping. Only the
        /// last deletion's result is returned, and an empty list returns the initial Failed result.
        /// </summary>
        public OperationResult DeleteWorkItems(List<int> wIds)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogStart("ResourceRepository", "DeleteWorkItems");
            foreach (int workItemId in wIds)
            {
                operationResult = mPersistenceServer.ServerElements.Delete(workItemId);
                if (operationResult.OperationStatus == OperationStatusTypes.Failed)
                {
                    DebugLogger.LogError(operationResult.Message);
                }
            }
            DebugLogger.LogEnd("ResourceRepository", "DeleteWorkItems");
            return operationResult;
        }

        /// <summary>
        /// Deletes the core.
        /// </summary>
        /// <param name="relServerPath">The server path.</param>
        /// <param name="isFile">if set to <c>true</c> [is file].</param>
        /// <param name="deleteJobData">The delete job data.</param>
        /// <returns>OperationStatus response</returns>
        private string DeleteCore(string relServerPath, bool isFile, DeleteJobData deleteJobData)
        {
            // Deletes a file or folder item and then cleans up its indexable Mongo metadata and
            // its variant data. Unlike the other core operations, a stored LastException is
            // returned as the message instead of being thrown. An empty string is returned when
            // there is no source control or no active root directory.
            Utility.Log(LogLevel.Debug, "ResourceRepository.DeleteCore::Start");
            string operationResultMessage = string.Empty;
            if (!mSourceControl.IsSourceControl)
            {
                Utility.Log(LogLevel.Error, "Persistance Server is Null.");
            }
            else
            {
                if (mSourceControl.LastException != null)
                {
                    Utility.Log(LogLevel.Error, "sourceControl.LastException::" + mSourceControl.LastException.Message);
                    Utility.Log(LogLevel.Debug, "ResourceRepository.DeleteCore::End");
                    return mSourceControl.LastException.Message;
                }
                else if (mSourceControl.ActiveRootDirectory == null)
                {
                    Utility.Log(LogLevel.Error, "sourceControl.ActiveRootDirectory is null");
                }
                else
                {
                    if (!mSourceControl.ActiveRootDirectory.IsServerItem(relServerPath, isFile, false))
                    {

                        Utility.Log(LogLevel.Error, String.Format("{0} not found.Either it is deleted or renamed", relServerPath));
                        // A missing item is reported as NotFound before any lookup or deletion
                        // takes place.
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)DataStatus.NotFound }, HttpStatusCode.InternalServerError);
                    }
                    ISourceControlItem sourceControlItem = mSourceControl.ActiveRootDirectory.GetByServerPath(relServerPath) ?? mSourceControl.ActiveRootDirectory.Get(relServerPath);

                    if (sourceControlItem != null)
                    {
                        OperationResult operationResult = mSourceControl.ActiveRootDirectory.DeleteSourceControlItem(relServerPath, isFile);
                        if (operationResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            // A failed delete throws RemoveError, so the cleanup below runs only
                            // after the item was removed.
                            throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)DataStatus.RemoveError }, HttpStatusCode.InternalServerError);
                        }

                        operationResultMessage = operationResult.Message;

                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            // deleteJobData.Type must be a FileType member name; otherwise
                            // Enum.Parse throws.
                            var fileType = (Web.Common.FileType)Enum.Parse(typeof(Web.Common.FileType), deleteJobData.Type);
                            // The connected project id is parsed as a Guid to scope the metadata
                            // deletion.
                            string projectId = mPersistenceServer.ConnectedProjectId(null);
                            // The indexable repository depends on the file type; when none is
                            // returned, the metadata cleanup is skipped.
                            IIndexableMongoMeta indexableRepo = BalFactory.GetIndexableRepo(mPersistenceServer, fileType);
                            if (indexableRepo != null)
                            {
                                if (operationResult.Tag != null)
                                {
                                    // The delete result's Tag holds one Guid for a file and a list
                                    // of Guids for a folder's files, and it is cast to match.
                                    if (isFile)
                                    {
                                        Guid fileId = (Guid)operationResult.Tag; // Doc file and its meta deleted
                                        OperationResult operationResultDelMongoMeta = indexableRepo.DeleteIndexableMongoMeta(
                                            Guid.Parse(projectId),
                                            new List<Guid> { fileId }, true); // Delete mongo collections
                                        if (operationResultDelMongoMeta.OperationStatus == OperationStatusTypes.Failed)
                                        {
                                            // A failed metadata deletion is only logged at debug
                                            // level; the item deletion still counts as successful.
                                            Utility.Log(LogLevel.Debug, "Failed to delete mongo meta file with file Id: " + fileId);
                                        }
                                    }
                                    else
                                    {
                                        List<Guid> fileIds = (List<Guid>)operationResult.Tag;
                                        OperationResult operationResultDelMongMeta = indexableRepo.DeleteIndexableMongoMeta(
                                            Guid.Parse(projectId), fileIds, true); // Delete mongo collections
                                        if (operationResultDelMongMeta.OperationStatus == OperationStatusTypes.Failed)
                                        {
                                            Utility.Log(LogLevel.Debug, "Failed to delete mongo meta file with file Id: " + string.Join(",", fileIds));
                                        }
                                    }
                                }
                            }
                            // Variant management is notified after every successful delete, even
                            // when the metadata cleanup was skipped.
                            VariantManagementRepository variantManagementRepository = new VariantManagementRepository(mPersistenceServer);
                            variantManagementRepository.AfterDeletedFile(relServerPath, isFile, deleteJobData);
                        }
                    }
                    else
                    {
                        Utility.Log(LogLevel.Error, String.Format("{0} not found.Either it is deleted or renamed", relServerPath));
                    }
                }
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.RenameCore::End");
            return operationResultMessage;
        }

        private bool IsAnyFileCheckedOut(string relativeServerPath)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.IsAnyFileCheckedOut::Start");

            // The item collection is built again on every call, including every recursive call for
            // a child.
            var itemCol = GetScItemCollection(mFileType.ToString(), false, true, false, false, false);
            var item = itemCol.FindScItemUsingServerPath(relativeServerPath, false);
            bool isCheckedOut = item.IsCheckedOut;
            // A checked-out item answers at once. Otherwise, a folder's children are searched
            // depth-first, and the search stops at the first checked-out item found.
            if (!isCheckedOut)
            {
                if (item.IsFolder)
                {
                    var parent = item as ScFolderItem;
                    if (parent.hasChildren)
                    {
                        foreach (var child in parent.Children)
                        {
                            isCheckedOut = IsAnyFileCheckedOut(child.RelServerPath);
                            if (isCheckedOut)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.IsAnyFileCheckedOut::End");
            return isCheckedOut;
        }

        private bool IsCheckedOutCore(ISourceControlItemCollection item)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.IsCheckedOutCore::Start");
            bool isCheckOut = false;
            // Only the files directly in the collection are checked; folders in it are skipped,
            // not searched.
            foreach (ISourceControlItem scItem in item)
            {
                if (scItem.IsFile)
                {
                    ISourceControlFile scFile = scItem as ISourceControlFile;
                    if (scFile != null)
                    {
                        // The status is refreshed before it is read so the checked-out state
                        // reflects the server now, not a cached value.
                        scFile.Status.Refresh();
                        if (scFile.Status.ItemStatus == ItemStatuses.CheckedOut)
                        {
                            isCheckOut = true;
                            break;
                        }
                    }
                }
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.IsCheckedOutCore::End");
            return isCheckOut;
        }

        /// <summary>
        /// Gets the name of the file with the work item attached.
        /// </summary>
        /// <param name="name">The file name.</param>
        /// <param name="fileTypeExtension">Extension of the file type.</param>
        /// <param name="wId">The w identifier.</param>
        /// <returns>Returns file name with work item id</returns>
        private string GetFileName(string name, string fileTypeExtension, string wId, bool withWorkItemId = true)
        {
            // For example, name "Spec", extension ".docx" and wId "42" give "42_Spec.docx", or
            // "Spec.docx" when withWorkItemId is false; the extension is appended exactly as
            // given.
            if (withWorkItemId)
            {
                return wId + "_" + name + fileTypeExtension;
            }
            else
            {
                return name + fileTypeExtension;
            }
        }

        /// <summary>
        /// Gets the correct server path.
        /// </summary>
        /// <param name="parFolder">The par folder.</param>
        /// <returns>returns the correct server path</returns>
        private string GetServerPath(string parFolder)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetServerPath::Start");
            string serverPath;
            // "/" stands for the root, so the source control server path is returned unchanged.
            if (string.Compare(parFolder, "/", StringComparison.CurrentCulture) == 0)
            {
                serverPath = mSourceControl.ServerPath;
            }
            else
            {
                // The folder is appended with no separator added, so parFolder must begin with
                // one; for example "$/Proj" plus "/Docs" gives "$/Proj/Docs".
                serverPath = mSourceControl.ServerPath + parFolder;
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetServerPath::End");
            return serverPath;
        }

        /// <summary>
        /// Gets the relative path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="isFile">if set to <c>true</c> [is file].</param>
        /// <returns>Returns a relative path</returns>
        public string GetRelativePath(string path, bool isFile)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetRelativePath::Start");
            string relativePath = string.Empty;
            Utility.Log(LogLevel.Debug, "path.length:" + path.Length.ToString());
            Utility.Log(LogLevel.Debug, "path:" + path);
            Utility.Log(LogLevel.Debug, "mSourceControl.ServerPath.Length:" + mSourceControl.ServerPath.Length.ToString());
            Utility.Log(LogLevel.Debug, "mSourceControl.ServerPath:" + mSourceControl.ServerPath);
            // The prefix is removed by length alone, without checking that the path really starts
            // with the server path; a path that is not longer than it gives an empty string.
            if (path.Length > mSourceControl.ServerPath.Length)
            {
                // For example, with server path "$/Proj" (6 characters), "$/Proj/Docs/a.docx"
                // becomes "/Docs/a.docx".
                relativePath = path.Substring(mSourceControl.ServerPath.Length);
            }
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetRelativePath::End");
            return relativePath;
        }

        #endregion Private Methods
    }
}
