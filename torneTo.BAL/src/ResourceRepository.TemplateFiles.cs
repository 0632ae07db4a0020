/*
 * Restores, renames, deletes and inspects template files and folders stored on disk, and checks
 * whether documents reference a template. Each public method reads its inputs from an
 * UpdateTemplateParam, asks GetServerFolderPath for a base folder and file extension, and builds
 * target paths from these. Most built paths are passed through EnsurePathInFolder, which throws
 * when a path leaves its base folder. The change operations report failure as a WebFaultException
 * carrying ExceptionDetails with a WAStatusCode status and HTTP 500, while the two check methods
 * return a WAStatusCode instead. The association check gets a template GUID from
 * GetDataToSearchForAssociationCheck and queries the Mongo index through IsTemplateAssociated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using torneTo.BAL.Models;

namespace torneTo.BAL
{
    public partial class ResourceRepository : IDisposable
    {
        /// <summary>
        /// Restore archived template file 
        /// </summary>
        public void RestoreTemplateFile(UpdateTemplateParam param)
        {
            DebugLogger.LogStart("ResourceRepository", "RestoreTemplateFile");
            try
            {
                string fileName = param.FileName;
                string newFileName = param.NewFileName;
                string fileType = param.FileType;
                TemplateType templateType = param.TemplateType;
                bool isMetaTemplate = param.IsMetaTemplate;
                bool isFolder = param.IsFolder;
                string RelServerPath = param.RelServerPath;
                string RestoreRelServerPath = param.RestoreRelServerPath;
                // A missing persistence server turns the call into a silent no-op: it logs and
                // returns without throwing, so the caller sees success.
                if (mPersistenceServer == null)
                {
                    DebugLogger.LogError("Persistance Server is Null.");
                    DebugLogger.LogEnd("ResourceRepository", "RestoreTemplateFile");
                    return;
                }
                // A fileType that is not a FileType name makes Enum.Parse throw; the generic
                // handler below reports that as OperationFailed.
                FileType type = (FileType)Enum.Parse(typeof(FileType), fileType);
                string Extension = "";
                string ServerFolderPath = "";
                string RestoreFilePath = "";
                string RestoreServerFolderPath = "";
                string ServerFolderPath_Root = "";
                string ArchiveFolderPath = "";

                // Two base folders are resolved. The archive location always uses the non-meta
                // root folder (restrictToRootFolder), while the restore target honours
                // isMetaTemplate. Both calls write Extension, so the value kept is the one from
                // the second call.
                ArchiveFolderPath = GetServerFolderPath(fileType, templateType, false, out Extension, restrictToRootFolder: true);
                RestoreServerFolderPath = GetServerFolderPath(fileType, templateType, isMetaTemplate, out Extension);

                // A non-empty NewFileName restores the item under a different name; otherwise the
                // archived name is kept.
                string fileNameToRestore = string.IsNullOrEmpty(newFileName) ? fileName : newFileName;

                // Only Company templates build source and target paths. For other types the paths
                // stay empty, so the existence checks below fail and FileDoesNotExist is thrown.
                if (templateType == TemplateType.Company)
                {
                    // The archived item is found by the last segment of RelServerPath, placed
                    // directly in the archive folder, e.g. "Archive/Report" gives "Report".
                    string restoredFileName = RelServerPath.Substring(RelServerPath.LastIndexOf("/") + 1);

                    string TemplateRelativeServerPath = CommonUtility.GetPathWithoutRootName(RestoreRelServerPath);
                    // The slash count of RestoreRelServerPath decides whether the item returns to
                    // a subfolder. "Root/A/Report" has two slashes, so the target is restore root
                    // + the folder from GetPathWithoutRootName + name; "Root/Report" has one, so
                    // the item lands directly in the restore root.
                    int Count = RestoreRelServerPath.Count(x => x == '/');

                    ServerFolderPath = string.Format("{0}\\{1}", ArchiveFolderPath, restoredFileName);

                    if (Count > 1)
                    {
                        ServerFolderPath_Root = string.Format("{0}\\{1}", RestoreServerFolderPath, TemplateRelativeServerPath);
                        RestoreFilePath = string.Format("{0}\\{1}", ServerFolderPath_Root, fileNameToRestore);
                    }
                    else
                    {
                        ServerFolderPath_Root = RestoreServerFolderPath;
                        RestoreFilePath = string.Format("{0}\\{1}", RestoreServerFolderPath, fileNameToRestore);
                    }

                    // Folders are moved by name alone; files get the extension from
                    // GetServerFolderPath appended.
                    if (!isFolder)
                    {
                        RestoreFilePath = string.Format("{0}{1}", RestoreFilePath, Extension);
                    }

                    // Every derived path is checked against its base before anything is created or
                    // moved. A ".." segment in the inputs raises ArgumentException, which is
                    // reported as OperationFailed.
                    EnsurePathInFolder(ServerFolderPath, ArchiveFolderPath);
                    EnsurePathInFolder(ServerFolderPath_Root, RestoreServerFolderPath);
                    EnsurePathInFolder(RestoreFilePath, RestoreServerFolderPath);
                }

                // Create the Root Folder, if does not exist
                if (!string.IsNullOrEmpty(ServerFolderPath_Root) && !Directory.Exists(ServerFolderPath_Root))
                    Directory.CreateDirectory(ServerFolderPath_Root);

                if (isFolder)
                {
                    // For a folder restore, the archived folder must exist and the target must
                    // not; Directory.Move then carries the whole subtree across.
                    if (Directory.Exists(ServerFolderPath))
                    {
                        if (Directory.Exists(RestoreFilePath))
                        {
                            ExceptionDetails Detail = new ExceptionDetails();
                            Detail.Status = (int)WAStatusCode.AlreadyExist;

                            DebugLogger.LogEnd("ResourceRepository", "RestoreTemplateFile");
                            // AlreadyExist leaves both the archived folder and the existing target
                            // untouched.
                            throw new WebFaultException<ExceptionDetails>(Detail, HttpStatusCode.InternalServerError);
                        }

                        // Move the Folders & sub contents
                        Directory.Move(ServerFolderPath, RestoreFilePath);
                    }
                    else
                    {
                        ExceptionDetails Detail = new ExceptionDetails();
                        Detail.Status = (int)WAStatusCode.FileDoesNotExist;
                        DebugLogger.LogEnd("ResourceRepository", "RestoreTemplateFile");
                        throw new WebFaultException<ExceptionDetails>(Detail, HttpStatusCode.InternalServerError);
                    }
                }
                else
                {
                    // A file restore follows the same rule: the source must be present and the
                    // target absent, then a single File.Move is done.
                    if (File.Exists(ServerFolderPath))
                    {
                        if (File.Exists(RestoreFilePath))
                        {
                            ExceptionDetails Detail = new ExceptionDetails();
                            Detail.Status = (int)WAStatusCode.AlreadyExist;

                            DebugLogger.LogEnd("ResourceRepository", "RestoreTemplateFile");
                            throw new WebFaultException<ExceptionDetails>(Detail, HttpStatusCode.InternalServerError);
                        }
                        
                        File.Move(ServerFolderPath, RestoreFilePath);
                    }
                    else
                    {
                        ExceptionDetails Detail = new ExceptionDetails();
                        Detail.Status = (int)WAStatusCode.FileDoesNotExist;

                        DebugLogger.LogEnd("ResourceRepository", "RestoreTemplateFile");
                        throw new WebFaultException<ExceptionDetails>(Detail, HttpStatusCode.InternalServerError);
                    }
                }
            }
            catch (System.ServiceModel.Web.WebFaultException<ExceptionDetails> e)
            {
                // Faults that already carry a specific status are rethrown here, so the generic
                // handler below does not overwrite them with OperationFailed.
                throw e;
            }
            catch (Exception ex)
            {
                // Any other error, including an ArgumentException from EnsurePathInFolder or an IO
                // error from the move, is logged and surfaced as OperationFailed.
                DebugLogger.LogDebug("ResourceRepository.RstoreTemplateFile:: Restore As Template error " + ex);
                ExceptionDetails Detail = new ExceptionDetails();
                Detail.Status = (int)WAStatusCode.OperationFailed;

                DebugLogger.LogEnd("ResourceRepository", "RestoreTemplateFile");
                throw new WebFaultException<ExceptionDetails>(Detail, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("ResourceRepository", "RestoreTemplateFile");
        }

        /// <summary>
        /// Rename the template file
        /// </summary>
        /// <param name="param">Template file or folder to rename and its new name</param>
        public void RenameTemplateFile(UpdateTemplateParam param)
        {
            DebugLogger.LogStart("ResourceRepository", "RenameTemplateFile");
            try
            {
                string fileName = param.FileName;
                string newFileName = param.NewFileName;
                string fileType = param.FileType;
                TemplateType templateType = param.TemplateType;
                bool isMetaTemplate = param.IsMetaTemplate;
                bool isFolder = param.IsFolder;
                string RelServerPath = param.RelServerPath;
                // Like the other operations, this returns silently without error when the
                // persistence server is missing.
                if (mPersistenceServer == null)
                {
                    DebugLogger.LogError("Persistance Server is Null.");
                    DebugLogger.LogEnd("ResourceRepository", "RenameTemplateFile");
                    return;
                }

                string extension = string.Empty;
                string ServerFolderPath = string.Empty;
                string TemplateRelativeServerPath = string.Empty;
                string RelativePath = string.Empty;

                int Count = 0;

                // The folder branch and the file branch are both built on this base. If it is
                // empty, all work is skipped and the call returns without error.
                ServerFolderPath = GetServerFolderPath(fileType, templateType, isMetaTemplate, out extension);
                if (templateType == TemplateType.Company)
                {
                    // For Company templates, RelativePath is the relative path up to its last
                    // slash (the parent folder), and Count is the number of slashes in the full
                    // RelServerPath. A relative path without any slash makes Substring throw,
                    // which ends as InvalidParameters.
                    TemplateRelativeServerPath = CommonUtility.GetPathWithoutRootName(RelServerPath);
                    RelativePath = TemplateRelativeServerPath.Substring(0, TemplateRelativeServerPath.LastIndexOf("/"));
                    Count = RelServerPath.Count(x => x == '/');
                }


                if (isFolder)
                {
                    // Code to rename the template folder
                    string fullPath = string.Format("{0}{1}", ServerFolderPath, TemplateRelativeServerPath);
                    if (!string.IsNullOrEmpty(ServerFolderPath))
                    {
                        string[] directories = null;
                        string destinationTempDirectory = string.Empty;
                        string destinationRenamedDirectory = string.Empty;
                        string DirPath = string.Empty;

                        // More than two slashes means the item sits below a subfolder, so the new
                        // name and the temporary name are resolved in that parent. For example,
                        // "Root/A/B/Doc" (three slashes) uses the parent folder, while
                        // "Root/A/Doc" (two) uses the base folder itself. A new GUID makes the
                        // temporary name unique.
                        if (Count > 2)
                        {
                            DirPath = string.Format("{0}{1}", ServerFolderPath, RelativePath);
                            destinationRenamedDirectory = string.Format("{0}\\{1}", DirPath, newFileName);
                            destinationTempDirectory = string.Format("{0}\\{1}", DirPath, "temp-" + Guid.NewGuid().ToString());
                        }
                        else
                        {
                            DirPath = ServerFolderPath;
                            destinationRenamedDirectory = string.Format("{0}\\{1}", ServerFolderPath, newFileName);
                            destinationTempDirectory = string.Format("{0}\\{1}", ServerFolderPath, "temp-" + Guid.NewGuid().ToString());
                        }

                        // All three paths are validated against the base before any directory
                        // lookup.
                        EnsurePathInFolder(DirPath, ServerFolderPath);
                        EnsurePathInFolder(fullPath, ServerFolderPath);
                        EnsurePathInFolder(destinationRenamedDirectory, ServerFolderPath);

                        // Both the parent folder and the folder being renamed must exist;
                        // otherwise FileDoesNotExist is thrown.
                        if (Directory.Exists(DirPath) && Directory.Exists(fullPath))
                        {
                            directories = Directory.GetDirectories(DirPath);
                        }
                        else
                        {
                            ExceptionDetails Detail = new ExceptionDetails();
                            Detail.Status = (int)WAStatusCode.FileDoesNotExist;
                            DebugLogger.LogEnd("ResourceRepository", "RenameTemplateFile");
                            throw new WebFaultException<ExceptionDetails>(Detail, HttpStatusCode.InternalServerError);
                        }


                        // A sibling whose path string equals the destination blocks the rename
                        // with AlreadyExist. The match is exact and case-sensitive, so a new name
                        // that differs only in letter case passes this check.
                        if (directories != null && directories.Count() > 0)
                        {
                            if (directories.Contains(destinationRenamedDirectory))
                            {
                                ExceptionDetails Detail = new ExceptionDetails();
                                Detail.Status = (int)WAStatusCode.AlreadyExist;
                                DebugLogger.LogDebug("ResourceRepository.RenameTemplateFile::End");
                                throw new WebFaultException<ExceptionDetails>(Detail, HttpStatusCode.InternalServerError);
                            }

                            // DirectoryInfo.MoveTo updates the instance's own path, so the second
                            // MoveTo moves the temporary folder and not the original one. The
                            // detour through a temporary name lets a rename that changes only
                            // letter case go through, because a direct move between paths equal
                            // apart from case is refused.
                            DirectoryInfo directoryInfo = new DirectoryInfo(fullPath);

                            // Move the old directory to the temporary directory
                            directoryInfo.MoveTo(destinationTempDirectory);

                            // Move the temporary directory back to the original directory with the new name
                            directoryInfo.MoveTo(destinationRenamedDirectory);
                        }
                    }
                }
                else
                {
                    // Code to rename the template file
                    List<string> files = null;
                    string filePath = string.Empty;
                    string destinationFilePath = string.Empty;
                    string fullPath = string.Empty;

                    if (!string.IsNullOrEmpty(ServerFolderPath))
                    {
                        // This uses the same depth rule as folders: with more than two slashes the
                        // file lives in RelativePath under the base. Both the source name and the
                        // destination name get the extension appended.
                        if (Count > 2)
                        {
                            fullPath = string.Format("{0}{1}", ServerFolderPath, RelativePath);
                            filePath = string.Format("{0}\\{1}", fullPath, fileName + extension);
                            destinationFilePath = string.Format("{0}\\{1}", fullPath, newFileName + extension);
                        }
                        else
                        {
                            fullPath = ServerFolderPath;
                            filePath = string.Format("{0}\\{1}", ServerFolderPath, fileName + extension);
                            destinationFilePath = string.Format("{0}\\{1}", ServerFolderPath, newFileName + extension);
                        }

                        EnsurePathInFolder(filePath, ServerFolderPath);
                        EnsurePathInFolder(destinationFilePath, ServerFolderPath);

                        // The source file must exist. The listing then holds every file with the
                        // extension in that folder, for the duplicate check below.
                        if (Directory.Exists(fullPath) && File.Exists(filePath))
                        {
                            files = Directory.GetFiles(fullPath, "*" + extension).ToList();
                        }
                        else
                        {
                            ExceptionDetails Detail = new ExceptionDetails();
                            Detail.Status = (int)WAStatusCode.FileDoesNotExist;
                            DebugLogger.LogEnd("ResourceRepository", "RenameTemplateFile");
                            throw new WebFaultException<ExceptionDetails>(Detail, HttpStatusCode.InternalServerError);
                        }
                    }
                    if (files != null && files.Count > 0)
                    {
                        bool blnFileExist = false;
                        // string.Compare is a culture-aware, case-sensitive comparison of full
                        // paths. Only an exact match counts as a clash and yields
                        // FileAlreadyExist.
                        foreach (string file in files)
                        {
                            int fileExists = string.Compare(file, destinationFilePath);
                            if (fileExists == 0)
                            {
                                blnFileExist = true;
                                break;
                            }
                        }
                        if (blnFileExist)
                        {
                            ExceptionDetails Detail = new ExceptionDetails();
                            Detail.Status = (int)WAStatusCode.FileAlreadyExist;
                            DebugLogger.LogDebug("ResourceRepository.RenameTemplateFile::End");
                            throw new WebFaultException<ExceptionDetails>(Detail, HttpStatusCode.InternalServerError);

                        }

                        // If a file whose name differs only in case already exists, File.Move
                        // throws an IOException whose message the generic handler maps to
                        // FileAlreadyExist.
                        File.Move(filePath, destinationFilePath);
                    }
                }
            }
            catch (System.ServiceModel.Web.WebFaultException<ExceptionDetails> ex)
            {
                // Faults that already carry a specific status pass through unchanged instead of
                // being remapped below.
                throw ex;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                ExceptionDetails Detail = new ExceptionDetails();
                // The status is chosen by the exact text of the exception message. The system
                // "file already exists" message becomes FileAlreadyExist, and every other failure,
                // including an EnsurePathInFolder rejection, becomes InvalidParameters.
                if (ex.Message == "Cannot create a file when that file already exists.\r\n")
                {
                    Detail.Status = (int)WAStatusCode.FileAlreadyExist;
                }
                else
                {
                    Detail.Status = (int)WAStatusCode.InvalidParameters;
                }

                DebugLogger.LogEnd("ResourceRepository", "RenameTemplateFile");
                throw new WebFaultException<ExceptionDetails>(Detail, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("ResourceRepository", "RenameTemplateFile");
        }

        /// <summary>
        /// Soft Delete the template file
        /// </summary>
        /// <param name="param">Template file or folder to delete</param>
        public void DeleteTemplateFile(UpdateTemplateParam param)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.DeleteTemplateFile::Start");
            try
            {
                string fileName = param.FileName;
                string fileType = param.FileType;
                TemplateType templateType = param.TemplateType;
                bool isMetaTemplate = param.IsMetaTemplate;
                bool isFolder = param.IsFolder;
                string RelServerPath = param.RelServerPath;
                if (mPersistenceServer == null)
                {
                    DebugLogger.LogError("Persistance Server is Null.");
                    DebugLogger.LogDebug("ResourceRepository.DeleteTemplateFile::End");
                    return;
                }

                string Extension = "";
                string ServerFolderPath = "";
                string FilePath = "";

                FileType type = (FileType)Enum.Parse(typeof(FileType), fileType);
                // SmartDocs and VariantManagement items are always looked up in the non-meta root
                // folder. When DirPathWithComponentName is set, the item sits in a subfolder named
                // by ComponentName under the base. All other cases use the base folder directly.
                if (type == FileType.SmartDocs || type == FileType.VariantManagement)
                {
                    ServerFolderPath = GetServerFolderPath(fileType, templateType, false, out Extension, restrictToRootFolder: true);
                }
                else if (param.DirPathWithComponentName)
                {
                    string componentRootPath = GetServerFolderPath(fileType, templateType, isMetaTemplate, out Extension);
                    ServerFolderPath = string.Format("{0}\\{1}", componentRootPath, param.ComponentName);
                    // ComponentName is checked so that it cannot point outside the component root.
                    EnsurePathInFolder(ServerFolderPath, componentRootPath);
                }
                else
                {
                    ServerFolderPath = GetServerFolderPath(fileType, templateType, isMetaTemplate, out Extension);
                }

                // Files of type baf are addressed by name alone, with no extension appended.
                if (fileType == FileType.baf.ToString())
                {
                    FilePath = string.Format("{0}\\{1}", ServerFolderPath, fileName);
                }
                else
                {
                    FilePath = string.Format("{0}\\{1}", ServerFolderPath, fileName + Extension);
                }

                if (templateType == TemplateType.Company)
                {
                    // Company items are addressed by the last segment of RelServerPath, placed
                    // directly under the base folder, e.g. "Root/A/Report" gives "Report".
                    string TemplateRelativeServerPath = RelServerPath.Substring(RelServerPath.LastIndexOf("/") + 1);

                    if (isFolder)
                    {
                        string folderPath = string.Format("{0}\\{1}", ServerFolderPath, TemplateRelativeServerPath);
                        // A soft delete renames the folder in place to "{guid}_{name}.del". The
                        // content stays on disk, and repeated deletes of the same name do not
                        // collide.
                        string toBeDeletedFolderPath = string.Format("{0}\\{1}", ServerFolderPath, Guid.NewGuid().ToString() + "_" + TemplateRelativeServerPath + ".del");

                        EnsurePathInFolder(folderPath, ServerFolderPath);
                        EnsurePathInFolder(toBeDeletedFolderPath, ServerFolderPath);

                        if (Directory.Exists(folderPath))
                        {
                            Directory.Move(folderPath, toBeDeletedFolderPath);
                            DebugLogger.LogInfo("Soft Deleted folder : " + TemplateRelativeServerPath + " and folderPath : " + toBeDeletedFolderPath + " and name updated with .del");
                        }
                        else
                        {
                            ExceptionDetails Detail = new ExceptionDetails();
                            Detail.Status = (int)WAStatusCode.FileDoesNotExist;
                            DebugLogger.LogDebug("ResourceRepository.DeleteTemplateFile::End");
                            throw new WebFaultException<ExceptionDetails>(Detail, HttpStatusCode.InternalServerError);
                        }
                    }
                    else
                    {
                        //Move the template to 'To Be Deleted' directory
                        string filePath = string.Format("{0}\\{1}", ServerFolderPath, TemplateRelativeServerPath);
                        // The file is first moved to a GUID-prefixed name, and then
                        // Path.ChangeExtension swaps its last extension for .del, e.g.
                        // "{guid}_Report.x" ends as "{guid}_Report.del". A name without an
                        // extension simply gains .del.
                        string toBeDeletedfilePath = string.Format("{0}\\{1}", ServerFolderPath, Guid.NewGuid().ToString() + "_" + TemplateRelativeServerPath);

                        EnsurePathInFolder(filePath, ServerFolderPath);
                        EnsurePathInFolder(toBeDeletedfilePath, ServerFolderPath);

                        if (File.Exists(filePath))
                        {
                            File.Move(filePath, toBeDeletedfilePath);
                            File.Move(toBeDeletedfilePath, Path.ChangeExtension(toBeDeletedfilePath, ".del"));

                            DebugLogger.LogInfo("Soft Deleted file : " + fileName + " and filePath : "+ toBeDeletedfilePath+ " and ext changed to .del");
                        }
                        else
                        {
                            ExceptionDetails Detail = new ExceptionDetails();
                            Detail.Status = (int)WAStatusCode.FileDoesNotExist;
                            DebugLogger.LogDebug("ResourceRepository.DeleteTemplateFile::End");
                            throw new WebFaultException<ExceptionDetails>(Detail, HttpStatusCode.InternalServerError);
                        }
                    }
                }
                else
                {
                    // Non-Company items use the FilePath built above from the base folder, the
                    // name and, except for baf, the extension.
                    EnsurePathInFolder(FilePath, ServerFolderPath);

                    if (File.Exists(FilePath))
                    {
                        // Only SmartDocs files are soft deleted, using the same GUID prefix and
                        // .del steps as Company files. Every other type is removed permanently
                        // with File.Delete.
                        if (type == FileType.SmartDocs)
                        {
                            string existingFilePath = FilePath;
                            FilePath = string.Format("{0}\\{1}", ServerFolderPath, Guid.NewGuid().ToString() + "_" + fileName + Extension);
                            EnsurePathInFolder(FilePath, ServerFolderPath);
                            File.Move(existingFilePath, FilePath);
                            File.Move(FilePath, Path.ChangeExtension(FilePath, ".del"));
                            DebugLogger.LogInfo("Soft Deleted file : " + fileName + " and filePath : " + FilePath + " and ext changed to .del from .smd");
                        } else
                        {
                            File.Delete(FilePath);
                        }
                    }
                    else
                    {

                        ExceptionDetails Detail = new ExceptionDetails();

                        Detail.Status = (int)WAStatusCode.FileDoesNotExist;

                        DebugLogger.LogDebug("ResourceRepository.DeleteTemplateFile::End");
                        throw new WebFaultException<ExceptionDetails>(Detail, HttpStatusCode.InternalServerError);
                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                // Faults that already carry a status such as FileDoesNotExist pass through without
                // being turned into BALError.
                throw ex;
            }
            catch (Exception ex)
            {
                // Other failures, such as a bad fileType name or a path rejected by
                // EnsurePathInFolder, are reported as BALError.
                DebugLogger.LogError("ResourceRepository.DeleteTemplateFile:: Delete Template file error " + ex);
                ExceptionDetails Detail = new ExceptionDetails();

                Detail.Status = (int)WAStatusCode.BALError;

                DebugLogger.LogDebug("ResourceRepository.DeleteTemplateFile::End");
                throw new WebFaultException<ExceptionDetails>(Detail, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogDebug("ResourceRepository.DeleteTemplateFile::End");
        }

        /// <summary>
        /// Check whether the template file already exist
        /// </summary>
        public WAStatusCode CheckTemplateFileAlreadyExist(UpdateTemplateParam param)
        {
            DebugLogger.LogDebug("ResourceRepository.CheckTemplateFileAlreadyExist::Start");
            // NOT_CHECKED_IN is the result whenever the check could not run: the persistence
            // server is missing, or any exception occurred.
            WAStatusCode statusCode = WAStatusCode.NOT_CHECKED_IN;
            try
            {
                string fileName = param.FileName;
                string fileType = param.FileType;
                TemplateType templateType = param.TemplateType;
                bool isMetaTemplate = param.IsMetaTemplate;
                string ParentFolderPath = param.ParentFolderPath;

                if (mPersistenceServer == null)
                {
                    DebugLogger.LogError("Persistance Server is Null.");
                    DebugLogger.LogDebug("ResourceRepository.CheckTemplateFileAlreadyExist::End");
                    return statusCode;
                }
                // An unknown fileType name throws here, and the catch below turns that into the
                // NOT_CHECKED_IN result.
                FileType type = (FileType)Enum.Parse(typeof(FileType), fileType);

                string extension = string.Empty;
                string ServerFolderPath = string.Empty;
                ServerFolderPath = GetServerFolderPath(fileType, templateType, isMetaTemplate, out extension);

                // By default the template is looked for directly in the base folder. For Company
                // templates, a non-empty folder derived from ParentFolderPath is inserted between
                // the base and the file name.
                string templatePath = string.Format("{0}\\{1}", ServerFolderPath, fileName + extension);

                if (templateType == TemplateType.Company)
                {
                    string folderPath = CommonUtility.GetPathWithoutRootName(ParentFolderPath);
                    if (!string.IsNullOrEmpty(folderPath))
                    {
                        templatePath = string.Format("{0}\\{1}\\{2}", ServerFolderPath, folderPath, fileName + extension);
                    }
                }

                EnsurePathInFolder(templatePath, ServerFolderPath);

                // Only a file counts; a folder at the same path reports FILE_NOT_EXIST.
                if (File.Exists(templatePath))
                {
                    statusCode = WAStatusCode.AlreadyExist;
                }
                else
                {
                    statusCode = WAStatusCode.FILE_NOT_EXIST;
                }
            }
            catch (Exception exp)
            {
                DebugLogger.LogDebug("ResourceRepository.CheckTemplateFileAlreadyExist:: CheckTemplateFileAlreadyExist error " + exp);
            }
            DebugLogger.LogDebug("ResourceRepository.CheckTemplateFileAlreadyExist::End");
            return statusCode;
        }

        /// <summary>
        /// Check whether the template is associated with any document
        /// </summary>
        public WAStatusCode CheckTemplateFileAssociation(UpdateTemplateParam param)
        {
            DebugLogger.LogStart("ResourceRepository", "CheckTemplateFileAssociation");
            // NOT_CHECKED_IN is returned when an exception stops the check before a final status
            // is set.
            WAStatusCode statusCode = WAStatusCode.NOT_CHECKED_IN;

            // These start ticks feed the timing log written after the try block.
            long ticks = DateTime.Now.Ticks;
            try
            {
                string fileName = param.FileName;
                string fileType = param.FileType;
                TemplateType templateType = param.TemplateType;
                bool isMetaTemplate = param.IsMetaTemplate;
                string tempGuid = param.TempFileGuid;
                string RelServerPath = param.RelServerPath;
                string RestoreRelServerPath = param.RestoreRelServerPath;
                string ParentFolderPath = param.ParentFolderPath;
                bool IsFolder = param.IsFolder;

                string folderPathOfTemplate = String.Empty;
                bool restrictToRootFolder = false;

                string TemplateRelativeServerPath = string.Empty;

                // Case to check the file association after restore
                if (string.IsNullOrEmpty(RestoreRelServerPath))
                {
                    // Without RestoreRelServerPath, the template is checked in its normal location
                    // and ParentFolderPath is passed on. With it, the check targets the
                    // root-restricted folder and passes the restore path instead.
                    restrictToRootFolder = false;
                    folderPathOfTemplate = ParentFolderPath;
                }
                else
                {
                    restrictToRootFolder = true;
                    folderPathOfTemplate = RestoreRelServerPath;
                }

                string ServerFolderPath = string.Empty;
                string templatePath = string.Empty;
                string Extension = string.Empty;

                ServerFolderPath = GetServerFolderPath(fileType, templateType, isMetaTemplate, out Extension, restrictToRootFolder: restrictToRootFolder);

                // Non-Company templates are found by name plus extension in the base folder.
                // Company templates instead use the relative part of RelServerPath, which names
                // the file or folder itself.
                templatePath = string.Format("{0}\\{1}", ServerFolderPath, fileName + Extension);

                if (templateType == TemplateType.Company)
                {
                    TemplateRelativeServerPath = CommonUtility.GetPathWithoutRootName(RelServerPath);
                    templatePath = string.Format("{0}\\{1}", ServerFolderPath, TemplateRelativeServerPath);
                }

                EnsurePathInFolder(templatePath, ServerFolderPath);

                bool templateAssociation = false;
                FileType type = (FileType)Enum.Parse(typeof(FileType), fileType);
                // The repository for the parsed file type is fetched once and reused for every
                // lookup; IsTemplateAssociated returns false if it is null.
                IIndexableMongoMeta indexableMongoMeta = BalFactory.GetIndexableRepo(mPersistenceServer, type);

                if (IsFolder)
                {
                    if (Directory.Exists(templatePath))
                    {
                        // For a folder, every file with the template extension in all subfolders
                        // is checked, stopping at the first one that has associated documents.
                        foreach (string Fpath in Directory.GetFiles(templatePath, "*" + Extension, SearchOption.AllDirectories))
                        {
                            if (File.Exists(Fpath))
                            {
                                // Each file's own template GUID is read, unless the caller
                                // supplied TempFileGuid, in which case every file searches for
                                // that same GUID.
                                string dataToSearch = GetDataToSearchForAssociationCheck(Fpath, ServerFolderPath, fileName, folderPathOfTemplate, type, tempGuid);
                                templateAssociation = IsTemplateAssociated(dataToSearch, type, indexableMongoMeta);

                                if (templateAssociation)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                DebugLogger.LogInfo("Template does not exist at: " + Fpath);
                            }
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo("Template directory does not exist at: " + templatePath);
                        statusCode = WAStatusCode.FILE_NOT_EXIST;
                    }
                }
                else
                {
                    if (File.Exists(templatePath))
                    {
                        string dataToSearch = GetDataToSearchForAssociationCheck(templatePath, ServerFolderPath, fileName, folderPathOfTemplate, type, tempGuid);
                        templateAssociation = IsTemplateAssociated(dataToSearch, type, indexableMongoMeta);
                    }
                    else
                    {
                        DebugLogger.LogInfo("Template does not exist at: " + templatePath);
                        statusCode = WAStatusCode.TemplateDoesNotExist;
                    }
                }

                // The result is TemplateIsAssociated when any checked template has documents,
                // otherwise TemplateIsNotAssociated.
                if (templateAssociation)
                {
                    DebugLogger.LogInfo("Template is associated with one or more documents");
                    statusCode = WAStatusCode.TemplateIsAssociated;
                }
                else
                {
                    DebugLogger.LogInfo("Template association not found.");
                    statusCode = WAStatusCode.TemplateIsNotAssociated;
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including those rethrown by IsTemplateAssociated, are logged and not
                // propagated.
                DebugLogger.LogError(ex);
            }

            //Log time taken to execute
            ticks = DateTime.Now.Ticks - ticks;
            // Elapsed ticks are shown through DateTime components. For example, 75,250 ms of
            // elapsed time prints as 1 mins, 15 secs and 250 milliseconds.
            DebugLogger.LogInfo("Time taken to execute BAL logic for CheckTemplateFileAssociation is: " + new DateTime(ticks).Minute.ToString() + "mins and " + new DateTime(ticks).Second.ToString() + "secs and " + new DateTime(ticks).Millisecond.ToString() + " milliseconds.");

            DebugLogger.LogEnd("ResourceRepository", "CheckTemplateFileAssociation");
            return statusCode;
        }

        /// <summary>
        /// This method will check whether the template is associated or not with SD and BA file.
        /// </summary>
        /// <param name="dataToSearch">Data to search the SD & BA, Eg. Template Guid for SD</param>
        /// <param name="fileType">File Type SD or BA</param>
        /// <param name="indexableMongoMeta">Indexable Mongo Meta object</param>
        /// <returns>Boolean</returns>
        private bool IsTemplateAssociated(string dataToSearch, FileType fileType, IIndexableMongoMeta indexableMongoMeta)
        {
            // A missing repository is treated as no association rather than as an error.
            if (indexableMongoMeta == null)
            {
                DebugLogger.LogInfo("ResourceRepository: IsTemplateAssociated - IndexableMongoMeta object is null.");
                return false;
            }

            int associatedFilesCount = 0;
            try
            {
                if (indexableMongoMeta != null)
                {
                    // The search matches indexed metadata whose template GUID equals dataToSearch,
                    // limited to the given file type.
                    SearchClause querySearch = new SearchClause
                    {
                        FileType = fileType,
                        Data = dataToSearch,
                        Criteria = SearchCriteria.TemplateGuid
                    };

                    OperationResult opResult = indexableMongoMeta.SearchIndexableMongoMeta(querySearch, new Guid());
                    if (opResult != null && opResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // Tag holds the matched entries as a typed list of revision-package files
                        // or SmartDocs files. Any other Tag type, a null result or a non-success
                        // status leaves the count at zero, which gives false.
                        switch (opResult.Tag)
                        {
                            case List<MetaFile<RevVersionPackageFile>> chgSetList:
                                associatedFilesCount = chgSetList.Count;
                                break;

                            case List<MetaFile<SmartDocsFile>> smartDocsList:
                                associatedFilesCount = smartDocsList.Count;
                                break;
                        }                            
                    }
                    return associatedFilesCount > 0;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // Errors are logged and rethrown, and CheckTemplateFileAssociation catches them.
                throw;
            }
            return false;
        }

        /// <summary>
        /// Supplies the GUID to search for. A tempGuid from the caller is used as is; otherwise the
        /// file is read as JSON into SmartDocsFile and its Template.TemplateGuid is taken. A file
        /// without a Template, an empty file, or any read or parse error yields an empty string,
        /// and errors are only logged.
        /// </summary>
        private string GetDataToSearchForAssociationCheck(string filePath, string serverFolderPath, string fileName, string rootPath, FileType fileType, string tempGuid = null)
        {
            string templateGuid = string.Empty;

            try
            {
                if (tempGuid == null)
                {
                    using (StreamReader r = new StreamReader(filePath))
                    {
                        SmartDocsFile sdFile = Newtonsoft.Json.JsonConvert.DeserializeObject<SmartDocsFile>((r.ReadToEnd()));
                        templateGuid = sdFile?.Template != null ? sdFile.Template.TemplateGuid : string.Empty;
                    }
                }
                else
                {
                    templateGuid = tempGuid;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return templateGuid;
        }

        /// <summary>
        /// Throws ArgumentException unless path resolves inside baseFolder. Both are made absolute
        /// with Path.GetFullPath, which collapses ".." segments, and are given exactly one trailing
        /// separator so that a prefix match succeeds only on whole folder names. For example, base
        /// C:\T becomes C:\T\ and rejects C:\Templates\x, while the base folder itself passes. The
        /// comparison ignores case.
        /// </summary>
        private static void EnsurePathInFolder(string path, string baseFolder)
        {
            string fullBase = Path.GetFullPath(baseFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Path is outside the template folder: " + path);
            }
        }

        /// <summary>
        /// To get the user information for user name
        /// </summary>
        /// <param name="userName">Account name of the user</param>
        /// <returns>User information</returns>
        private UserInformation GetUserFullIndentity(string userName)
        {
            DebugLogger.LogStart("ResourceRepository", "GetUserFullIndentity");
            UserInformation oUserInfo = new UserInformation();
            try
            {
                // The account is looked up by name. Missing fields fall back to empty strings, and
                // DisplayName falls back to userName.
                TfsUserInfo oEntry = mPersistenceServer.GetTfsUserByAccountName(userName);

                if (oEntry != null)
                {
                    oUserInfo.AccountName = oEntry.AccountName != null ? oEntry.AccountName : "";
                    oUserInfo.DisplayName = oEntry.DisplayName != null ? oEntry.DisplayName : userName;
                    oUserInfo.EmailAddress = oEntry.EmailAddress != null ? oEntry.EmailAddress : "";
                    oUserInfo.Id = oEntry.Id != null ? oEntry.Id : "";
                }
                else
                {
                    // An unknown account still yields a usable object that names the user by the
                    // given name.
                    oUserInfo.DisplayName = userName;
                    oUserInfo.AccountName = userName;
                }
            }
            catch (Exception Ex)
            {
                // Errors are only logged, so the caller receives whatever was filled in before the
                // failure.
                DebugLogger.LogError(Ex);
            }
            DebugLogger.LogEnd("ResourceRepository", "GetUserFullIndentity");
            return oUserInfo;
        }
    }
}
