/*
 * Deletes source-control items once nothing in them is checked out, reads and strips image tags in
 * work-item descriptions, collects source-control items by work-item id, and builds template trees
 * from the local template folders. The public methods work through the instance fields
 * mSourceControl and mPersistenceServer. GetScItems reassigns mSourceControl for each file type,
 * so later calls on the same instance see the last store it chose. Template listing flows from
 * GetTemplateFiles, which maps a folder name to a local path through GetServerFolderPath and
 * CombineWithinFolder, into GetTemplateFilesFromFolderPath, which walks the folder tree with an
 * explicit stack. Most methods log and swallow exceptions, returning an empty or false result,
 * while Delete reports failures by throwing CustomWebServiceException.
 */
namespace torneTo.BAL
{
    using torneTo.Web.Common;
    using torneTo.Web.Common.Interfaces;
    using torneTo.Web.Persistence;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Security.Principal;
    using System.Dynamic;
    using System.Xml.XPath;

    using torneTo.BAL.Models;

    public partial class ResourceRepository : IDisposable
    {
        /// <summary>
        /// Delete a file/folder from tfs
        /// </summary>
        /// <param name="itemServerPath">the server path of file</param>
        /// <returns>true or false depending on success/failure</returns>
        public bool Delete(string itemServerPath)
        {
            // Returns false without throwing when source control is unavailable, when it holds a
            // LastException, when the active root directory is null, or when the item lookup
            // yields null. A missing item, a checked-out file or folder, or a failed delete is
            // reported by throwing CustomWebServiceException instead.
            Utility.Log(LogLevel.Debug, "ResourceRepository.Delete::Start");
            bool result = false;
            if (!this.mSourceControl.IsSourceControl)
            {
                Utility.Log(LogLevel.Error, "Persistance Server is Null.");
            }
            else
            {
                // A pending LastException from an earlier source-control operation blocks the
                // delete, so nothing is attempted against a connection already in error.
                if (this.mSourceControl.LastException != null)
                {
                    Utility.Log(LogLevel.Error, "sourceControl.LastException::" + this.mSourceControl.LastException.Message);
                    Utility.Log(LogLevel.Debug, "ResourceRepository.GetFile::End");
                    return result;
                }

                if (this.mSourceControl.ActiveRootDirectory == null)
                {
                    Utility.Log(LogLevel.Error, "sourceControl.ActiveRootDirectory is null");
                }
                else
                {
                    // File versus folder is decided only by whether the path has an extension.
                    // "Docs/a.xml" is treated as a file and "Docs/Sub" as a folder, so a folder
                    // whose name contains a dot is checked and deleted as a file.
                    bool isItemAFile = !string.IsNullOrEmpty(Path.GetExtension(itemServerPath));
                    // The existence check runs before any lookup, so a vanished or renamed item
                    // reaches the caller as ResourceNotFound rather than as a plain false.
                    if (!this.mSourceControl.ActiveRootDirectory.IsServerItem(this.mSourceControl.ServerPath + itemServerPath, isItemAFile, false))
                    {
                        Utility.Log(LogLevel.Error, string.Format("{0} not found.Either it is deleted or renamed", itemServerPath));
                        throw new CustomWebServiceException(torneTo.Web.Common.WAStatusCode.ResourceNotFound, string.Format("{0} not found.Either it is deleted or renamed", itemServerPath));
                    }

                    // The full server path is the source control's ServerPath joined to the
                    // caller's path by plain concatenation. The item is looked up by server path
                    // first and by Get as a fallback.
                    string sourcePath = this.mSourceControl.ServerPath + itemServerPath;
                    ISourceControlItem scElement = this.mSourceControl.ActiveRootDirectory.GetByServerPath(sourcePath) ?? this.mSourceControl.ActiveRootDirectory.Get(sourcePath);

                    if (scElement == null)
                    {
                        scElement = this.mSourceControl.ActiveRootDirectory.Get(sourcePath) as ISourceControlFile;
                    }

                    if (scElement != null)
                    {
                        if (isItemAFile)
                        {
                            // Status is refreshed before it is read, so the check-out test
                            // reflects the server's current state. A file checked out by anyone,
                            // including the current user, blocks deletion.
                            var status = ((ISourceControlFile)scElement).Status;
                            status.Refresh();
                            if (status.ItemStatus == ItemStatuses.CheckedOut || status.ItemStatus == ItemStatuses.CheckedOutToOther)
                            {
                                Utility.Log(LogLevel.Error, string.Format(Utility.CONST_RESOURCE_CHECKED_OUT_TO_OTHER, "File", scElement.Name, status.CheckedOutBy));
                                throw new CustomWebServiceException(torneTo.Web.Common.WAStatusCode.ResourceCheckedOut, string.Format(Utility.CONST_RESOURCE_CHECKED_OUT_TO_OTHER, "File", scElement.Name, status.CheckedOutBy));
                            }
                        }
                        else
                        {
                            // For a folder, the latest version is fetched first and then
                            // IsAnyFileCheckedOut is asked about the folder's path. Any
                            // checked-out file inside stops the whole folder delete.
                            scElement.GetLatest();
                            if (IsAnyFileCheckedOut(scElement.Path))
                            {
                                Utility.Log(LogLevel.Error, string.Format("Cannot Delete the folders. files are checked out."));
                                throw new CustomWebServiceException(torneTo.Web.Common.WAStatusCode.ResourceCheckedOut, string.Format("Cannot Delete the folders. files are checked out."));
                            }
                        }

                        // The delete call is told whether the target is a file. Any status other
                        // than Success leaves result false and also throws, so a normal return
                        // from this branch always yields true.
                        var operationResult = this.mSourceControl.ActiveRootDirectory.Delete(sourcePath, isItemAFile);
                        result = (operationResult.OperationStatus == OperationStatusTypes.Success);

                        if (operationResult.OperationStatus != torneTo.Web.Common.OperationStatusTypes.Success)
                        {
                            Utility.Log(LogLevel.Error, "{0} already exists");
                            throw new CustomWebServiceException(torneTo.Web.Common.WAStatusCode.ResourceItemAlreadyExist, string.Format("{0} not found.Either it is deleted or renamed", sourcePath));
                        }
                    }
                    else
                    {
                        Utility.Log(LogLevel.Error, string.Format("{0} not found.Either it is deleted or renamed", itemServerPath));
                    }
                }
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.Delete::End");
            return result;
        }

        public string GetWorkItemDescriptionImageById(string workItemId)
        {
            // Availability is tested on mSourceControl, but the work item itself is read from
            // mPersistenceServer.ServerElements by id. A missing element, unavailable source
            // control or any exception leaves the empty string as the result.
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetWorkItemDescriptionById::Start");

            string result = string.Empty;

            try
            {
                if (!this.mSourceControl.IsSourceControl)
                {
                    Utility.Log(LogLevel.Error, "Persistance Server is Null.");
                }
                else
                {
                    IServerElement serverElement = this.mPersistenceServer.ServerElements[workItemId] as IServerElement;

                    if (serverElement == null)
                    {
                        Utility.Log(LogLevel.Debug, string.Format("{0} not found.Either it is deleted or renamed", "Server Element(" + workItemId + ")"));
                    }
                    else
                    {
                        // The element is synced to its latest revision before Description is read,
                        // so GetImageTagFromDescription works on the current server text.
                        serverElement.SyncToLatest();
                        string descrpition = serverElement.Description;

                        result = GetImageTagFromDescription(descrpition);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.GetWorkItemDescriptionById::End");
            return result;
        }

        public bool RemoveWorkItemDescriptionImageById(string workItemId)
        {
            // Works like GetWorkItemDescriptionImageById but writes back: the description has its
            // image tag removed by RemoveImageTagFromDescription and is saved. True is returned
            // only when Save reports Success, and errors are logged with false as the result.
            Utility.Log(LogLevel.Debug, "ResourceRepository.RemoveWorkItemDescriptionImageById::Start");

            bool result = false;

            try
            {
                if (!this.mSourceControl.IsSourceControl)
                {
                    Utility.Log(LogLevel.Error, "Persistance Server is Null.");
                }
                else
                {
                    IServerElement serverElement = this.mPersistenceServer.ServerElements[workItemId] as IServerElement;

                    if (serverElement == null)
                    {
                        Utility.Log(LogLevel.Debug, string.Format("{0} not found.Either it is deleted or renamed", "Server Element(" + workItemId + ")"));
                    }
                    else
                    {
                        // Syncing first means the edit is applied to the latest description rather
                        // than a cached copy before Save(true) writes it.
                        serverElement.SyncToLatest();
                        string descrpition = serverElement.Description;

                        serverElement.Description = RemoveImageTagFromDescription(descrpition);
                        if (serverElement.Save(true).OperationStatus == OperationStatusTypes.Success)
                        {
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.RemoveWorkItemDescriptionImageById::End");
            return result;
        }

        public List<ScFileItem> GetScItems(Dictionary<string, List<string>> typeBaseWorkItemIds, IPersistenceServer persistenceServer)
        {
            // Keys of typeBaseWorkItemIds are FileType names and values are work-item ids. The
            // result holds each matching ScFileItem once, in the order found. An unknown key makes
            // Enum.Parse throw, which is logged and ends the loop, so only the items collected
            // before it are returned.
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetScItems::Start");
            List<ScFileItem> scFileItems = new List<ScFileItem>();

            try
            {
                foreach (string key in typeBaseWorkItemIds.Keys)
                {
                    FileType fileType = (FileType)Enum.Parse(typeof(FileType), key);

                    // mSourceControl is replaced with the persistence for this file type so that
                    // GetScItemCollection reads the matching store. The replacement stays on the
                    // instance after the method returns, and a FileType other than Model, Usecase
                    // or Template keeps whichever store was set last.
                    if (fileType == FileType.Model)
                        this.mSourceControl = persistenceServer.ModelPersistance as ISourceControl;
                    else if (fileType == FileType.Usecase)
                        this.mSourceControl = persistenceServer.UsecasePersistence as ISourceControl;
                    else if (fileType == FileType.Template)
                        this.mSourceControl = persistenceServer.Persistence as ISourceControl;

                    // GetScItemCollection receives the raw key string and reads from the store
                    // just selected.
                    var scItemCollection = GetScItemCollection(key, true, true, false, false, false);

                    foreach (string id in typeBaseWorkItemIds[key])
                    {
                        // A top-level item whose id equals the work-item id is used directly.
                        // Otherwise each top-level item is searched with
                        // FindSubScItemByWorkItemId, and the first nested match not already in the
                        // result is added.
                        var scItem = scItemCollection.Find(item => item.id == id) as ScFileItem;

                        if (scItem == null)
                        {
                            foreach (var item in scItemCollection)
                            {
                                var subScItem = FindSubScItemByWorkItemId(id, item) as ScFileItem;
                                if (subScItem != null && !scFileItems.Contains(subScItem))
                                {
                                    scFileItems.Add(subScItem);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // The Contains checks keep duplicates out. If id "7" matches a
                            // top-level item and appears twice in the list, it is added once.
                            if (!scFileItems.Contains(scItem))
                                scFileItems.Add(scItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.Log(LogLevel.Error, ex.Message);
            }

            Utility.Log(LogLevel.Debug, "ResourceRepository.GetScItems::Start");
            return scFileItems;
        }

        public TemplateFileCollection GetTemplateFiles(FileType fileType, string folderName, bool isTemplateCompatiblityEnable = false, bool withContent = true, bool isCalledFromTemplateDesigner = false, bool loadDocumentTemplateFiles = false, string filePath = null)
        {
            DebugLogger.LogStart("ResourceRepository", "GetTemplateFiles");
            var templateFiles = new TemplateFileCollection();

            try
            {
                string subFolderPath = "";
                // folderName may carry a subfolder after its first backslash. "Custom\Sub\Deep"
                // becomes folderName "Custom" and subFolderPath "\Sub\Deep", which is later
                // resolved inside the chosen folder by CombineWithinFolder.
                int indexofFirstBackSlash = folderName.IndexOf("\\", StringComparison.Ordinal);
                if (indexofFirstBackSlash != -1)
                {
                    subFolderPath = folderName.Substring(indexofFirstBackSlash);
                    folderName = folderName.Substring(0, indexofFirstBackSlash);
                }
                // When Document Templates is requested with loadDocumentTemplateFiles set,
                // withContent is forced to true, so file contents are always loaded for that
                // folder.
                if (String.Equals(folderName, "Document Templates", StringComparison.CurrentCultureIgnoreCase)
                    && loadDocumentTemplateFiles)
                {
                    withContent = loadDocumentTemplateFiles;
                }

                // Unavailable source control returns the empty collection before any folder is
                // touched; the finally block still writes the end log.
                if (!this.mSourceControl.IsSourceControl)
                {
                    DebugLogger.LogError("Persistance Server is Null.");
                    return templateFiles;
                }

                // Each FileType has its own shared, personal, personal meta and recycle-bin
                // template roots, plus one file extension used to filter template files.
                string templateFolderPath = CommonUtility.GetTemplateFolderPath(fileType);
                string myTemplateFolderPath = CommonUtility.GetMyTemplateFolderPath(fileType);
                string myMetaTemplateFolderPath = CommonUtility.GetMyMetaTemplateFolderPath(fileType);
                string recycleBinTemplateFolderPath = CommonUtility.GetRecycleBinTemplateFolderPath(fileType);

                string fileExtension = CommonUtility.GetFileExtension(fileType.ToString());

                bool isRecycleTemplate = false;
                bool isMetaTemplateFolder = false;

                string templateFolder = string.Empty;

                // My Templates and Document Templates share the personal root, My Meta Templates
                // and Meta Templates share the personal meta root, and Recycle Bin uses the
                // recycle root. Any other name is looked up among the shared root's
                // subdirectories. For the first three groups the path listed is the
                // server-specific subfolder from GetServerFolderPath, and templateFolder stays
                // empty if the root does not exist.
                switch (folderName)
                {
                    case "My Templates":
                    case "Document Templates":
                        if (Directory.Exists(myTemplateFolderPath))
                        {
                            templateFolder = GetServerFolderPath(myTemplateFolderPath);
                        }
                        break;
                    case "My Meta Templates":
                    case "Meta Templates":
                        // The meta and recycle server subfolders are created on demand, so a first
                        // listing for a new server finds an existing folder; the personal My
                        // Templates subfolder is not created here.
                        if (Directory.Exists(myMetaTemplateFolderPath))
                        {
                            templateFolder = GetServerFolderPath(myMetaTemplateFolderPath);

                            if (!Directory.Exists(templateFolder))
                            {
                                Directory.CreateDirectory(templateFolder);
                            }
                        }

                        // filePath narrows a meta listing to a path inside the meta folder.
                        // CombineWithinFolder rejects a path that resolves outside it with
                        // UnauthorizedAccessException, which the catch below logs, and the
                        // collection comes back empty.
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            templateFolder = CombineWithinFolder(templateFolder, filePath);
                        }

                        isMetaTemplateFolder = true;
                        break;
                    case "Recycle Bin":
                        if (Directory.Exists(recycleBinTemplateFolderPath))
                        {
                            templateFolder = GetServerFolderPath(recycleBinTemplateFolderPath);

                            if (!Directory.Exists(templateFolder))
                            {
                                Directory.CreateDirectory(templateFolder);
                            }
                        }
                        // The recycle flag is copied onto every file and subfolder built from this
                        // listing, and the meta flag onto every subfolder.
                        isRecycleTemplate = true;
                        isMetaTemplateFolder = true;
                        break;
                    default:
                        if (Directory.Exists(templateFolderPath))
                        {
                            // The first shared-root subdirectory whose full path contains
                            // folderName as a substring is chosen; if none matches, templateFolder
                            // is null.
                            templateFolder = Directory.GetDirectories(templateFolderPath).FirstOrDefault(b => b.Contains(folderName));
                        }
                        break;
                }
                if (!string.IsNullOrEmpty(subFolderPath))
                {
                    templateFolder = CombineWithinFolder(templateFolder, subFolderPath);
                }
                // Passing null as root and parent makes the walk start from templateFolder itself
                // and add top-level entries straight into templateFiles.
                templateFiles = GetTemplateFilesFromFolderPath(templateFolder, fileExtension, fileType, isCalledFromTemplateDesigner,
                                                               withContent, isTemplateCompatiblityEnable, templateFiles, loadDocumentTemplateFiles,
                                                               isRecycleTemplate, null, null, isMetaTemplateFolder);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            finally
            {
                DebugLogger.LogEnd("ResourceRepository", "GetTemplateFiles");
            }

            return templateFiles;
        }

        private static string CombineWithinFolder(string baseFolder, string relativePath)
        {
            // Both paths are made absolute, and the result must equal the base folder or lie
            // beneath it, compared without regard to case; otherwise UnauthorizedAccessException
            // is thrown. Leading separators on relativePath are trimmed so Path.Combine does not
            // treat it as rooted. With base C:\T, "\Sub" yields C:\T\Sub, while "..\x" resolves to
            // C:\x and is rejected. The separator appended to basePath keeps a sibling such as
            // C:\T2 from matching. An empty base means the current directory.
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(separators);
            string combined = Path.GetFullPath(Path.Combine(basePath, relativePath.TrimStart(separators)));
            if (!string.Equals(combined.TrimEnd(separators), basePath, StringComparison.OrdinalIgnoreCase)
                && !combined.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException(string.Format("{0} is outside the template folder.", relativePath));
            }

            return combined;
        }

        private TemplateFileCollection GetTemplateFilesFromFolderPath(string folderPath, string fileExtension,
                                                                      FileType fileType, bool isCalledFromTemplateDesigner,
                                                                      bool withContent, bool isTemplateCompatiblityEnable,
                                                                      TemplateFileCollection templateFiles, bool loadDocumentTemplateFiles = false,
                                                                      bool isRecycleTemplate = false, DirectoryInfo root = null, TemplateFolder parent = null,
                                                                      bool isMetaTemplateFolder = false)
        {
            // Walks the folder tree depth-first with an explicit stack instead of recursion. Each
            // entry carries a path, its DirectoryInfo (null for the starting folder) and the
            // TemplateFolder that receives its children, or null to add to templateFiles. The
            // passed collection is filled in place and also returned.
            DebugLogger.LogStart("ResourceRepository", "GetTemplateFilesFromFolderPath");
            Stack<(string path, DirectoryInfo root, TemplateFolder parent)> stack = new Stack<(string path, DirectoryInfo root, TemplateFolder parent)>();
            stack.Push((folderPath, root, parent));
            IList<string> workItemTypes = null;
            try
            {
                // Work-item types are fetched once per walk, and only when compatibility checking
                // is on, then reused for every file.
                if (isTemplateCompatiblityEnable)
                    workItemTypes = mPersistenceServer.GetWorkitemTypes("tokenkey", true, false).ToList();

                while (stack.Count > 0)
                {
                    var currentDir = stack.Pop();
                    string path = currentDir.path;
                    DirectoryInfo rootDirInfo = currentDir.root;
                    TemplateFolder templateParentFolder = currentDir.parent;

                    // folderPath may name a single file rather than a directory, in which case
                    // just that file is read.
                    IEnumerable<string> filesInFolder = null;
                    if (Directory.Exists(path))
                        filesInFolder = Directory.EnumerateFiles(path, "*" + fileExtension);
                    else if (File.Exists(path))
                        filesInFolder = new List<string> { path };

                    foreach (string file in filesInFolder)
                    {
                        // Each file has its own try block, so an unreadable or malformed template
                        // is logged and skipped without ending the walk.
                        try
                        {
                            string fileNameWithoutExtn = Path.GetFileNameWithoutExtension(file);

                            if (fileNameWithoutExtn != null)
                            {
                                string fileContent;
                                string tGuidToHide = string.Empty;
                                bool isMetaTemplate = false;
                                // The save-as-template component prepares each file's content.
                                // Through its ref arguments it reports the template GUID to hide
                                // and whether the file is a meta template, and returning null
                                // excludes the file from the listing.
                                ISaveAsTemplateComponent saveAsTemplateComp = BalFactory.GetSaveAsTemplateComponent(mPersistenceServer, fileType);

                                using (var reader = new StreamReader(file))
                                {
                                    fileContent = reader.ReadToEnd(); //entire content retrieved here
                                }

                                if (saveAsTemplateComp != null)
                                {
                                    var content = saveAsTemplateComp.BeforAddTemplateFile(fileContent, isCalledFromTemplateDesigner, withContent, ref tGuidToHide, ref isMetaTemplate, loadDocumentTemplateFiles);
                                    if (content == null)
                                        continue;
                                    fileContent = content;
                                }

                                // A file counts as compatible unless the check is enabled and
                                // fails. The designer omits incompatible files, while other
                                // callers receive them with IsEnable false.
                                bool isCompatible = true;
                                if (isTemplateCompatiblityEnable && saveAsTemplateComp != null)
                                {
                                    isCompatible = (saveAsTemplateComp.CheckTemplateCompatiblity(fileContent, workItemTypes).OperationStatus == OperationStatusTypes.Success);
                                }

                                if (isCalledFromTemplateDesigner && !isCompatible)
                                    continue;

                                var templateFile = new TemplateFile
                                {
                                    Name = fileNameWithoutExtn,
                                    FileType = fileType,
                                    FileContent = fileContent,
                                    IsEnable = isCompatible,
                                    FileExtension = fileExtension,
                                    TemplateGuidId = tGuidToHide,
                                    IsMetaTemplate = isMetaTemplate,
                                    IsRecycleTemplate = isRecycleTemplate
                                };
                                // Files in the starting folder go into templateFiles, and files in
                                // a subfolder go into that subfolder's Children, so the output is
                                // nested like the disk.
                                if (templateParentFolder == null)
                                    templateFiles.Add(templateFile);
                                else
                                    templateParentFolder.Children.Add(templateFile);
                            }
                        }
                        catch (Exception e)
                        {
                            DebugLogger.LogError(e);
                        }
                    }

                    // Outside the designer, each .jpg in the folder is attached as a base64 data
                    // URI to the top-level entry with the same name. A file named Blank with no
                    // such entry becomes an image-only entry at index 0. Only the top-level
                    // collection is searched, so images in subfolders attach only to top-level
                    // entries of the same name.
                    if (!isCalledFromTemplateDesigner)
                    {
                        var imageFilesInFolder = Directory.EnumerateFiles(path, "*" + ".jpg");
                        foreach (var imageFile in imageFilesInFolder)
                        {
                            var name = Path.GetFileNameWithoutExtension(imageFile);
                            var imageBytes = File.ReadAllBytes(imageFile);
                            var imageContent = "data:image/jpeg;base64," + Convert.ToBase64String(imageBytes);

                            if (templateFiles.Exists(t => t.Name == name))
                            {
                                var index = templateFiles.FindIndex(t => t.Name == name);
                                templateFiles[index].ImageContent = imageContent;
                            }
                            else if (name == "Blank")
                            {
                                templateFiles.Insert(0, new TemplateFile { ImageContent = imageContent });
                            }
                        }
                    }

                    // The starting folder's subdirectories come from a new DirectoryInfo on its
                    // path, while deeper levels reuse the DirectoryInfo pushed with them. Names
                    // containing .del are skipped along with everything beneath them.
                    var subFolders = rootDirInfo == null ? new DirectoryInfo(path).GetDirectories() : rootDirInfo.GetDirectories();
                    foreach (var templateSubFolder in subFolders)
                    {
                        if (!templateSubFolder.Name.Contains(".del"))
                        {
                            // Each kept subfolder is added to its parent before its contents are
                            // read, then pushed. Because the stack is last-in first-out, the last
                            // subfolder listed is walked first, but the order of entries within
                            // each parent follows the directory listing.
                            TemplateFolder templateFolder = new TemplateFolder
                            {
                                Name = templateSubFolder.Name,
                                Children = (new TemplateFileCollection()),
                                FileType = fileType,
                                IsRecycleTemplate = isRecycleTemplate,
                                IsMetaTemplate = isMetaTemplateFolder
                            };
                            if (templateParentFolder == null)
                                templateFiles.Add(templateFolder);
                            else
                                templateParentFolder.Children.Add(templateFolder);
                            stack.Push((Path.Combine(path, templateSubFolder.Name), templateSubFolder, templateFolder));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            finally
            {
                DebugLogger.LogEnd("ResourceRepository", "GetTemplateFilesFromFolderPath");
            }

            return templateFiles;
        }

        private bool MyMetaTemplateBackwardCompatibility(string myTemplateFolderPath, string myMetaTemplateFolderPath,
                                                         string fileExtension, FileType fileType, bool isCalledFromTemplateDesigner,
                                                         bool withContent, bool isTemplateCompatiblityEnable)
        {
            // Resolves the server-specific personal template folder and delegates to
            // MoveMetaFilesToMetaFolder, so meta templates stored among personal templates move
            // into the personal meta folder. Returns true if at least one meta template was sent
            // to be moved, and false otherwise or on error.
            DebugLogger.LogDebug("ResourceRepository.MyMetaTemplateBackwardCompatibility() :: START");

            bool result = false;

            try
            {
                // Get the server complaint folder
                string myServerTemplateFolder = GetServerFolderPath(myTemplateFolderPath);

                // The meta folder path is passed unresolved; MoveMetaFilesToMetaFolder converts it
                // with GetServerFolderPath only once a meta template turns up.
                result = MoveMetaFilesToMetaFolder(myServerTemplateFolder, myMetaTemplateFolderPath, fileExtension, fileType, isCalledFromTemplateDesigner, withContent, isTemplateCompatiblityEnable);

                DebugLogger.LogDebug("ResourceRepository.MyMetaTemplateBackwardCompatibility() :: END");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("ResourceRepository.MyMetaTemplateBackwardCompatibility() :: END");
            }

            return result;
        }

        private bool MoveMetaFilesToMetaFolder(string myTemplateServerFolderPath, string myMetaTemplateFolderPath,
                                               string fileExtension, FileType fileType, bool isCalledFromTemplateDesigner,
                                               bool withContent, bool isTemplateCompatiblityEnable)
        {
            // Scans only the top level of the personal server folder for files with the template
            // extension. Files that BeforAddTemplateFile flags as meta templates are moved into
            // the server-specific meta folder. An empty source path skips the scan and returns
            // false.
            DebugLogger.LogStart("ResourceRepository", "MoveMetaFilesToMetaFolder");

            bool result = false;

            try
            {
                string myServerMetaTemplateFolder = string.Empty;

                if (!string.IsNullOrEmpty(myTemplateServerFolderPath))
                {
                    List<string> myTemplateFiles = Directory.GetFiles(myTemplateServerFolderPath, "*" + fileExtension).ToList();

                    // Work-item types are loaded once before the loop, and only when compatibility
                    // checking is on.
                    IList<string> workItemTypes = null;
                    if (isTemplateCompatiblityEnable)
                        workItemTypes = mPersistenceServer.GetWorkitemTypes("tokenkey", true, false).ToList();

                    foreach (string file in myTemplateFiles)
                    {
                        try
                        {
                            string fileName = Path.GetFileName(file);
                            if (fileName != null)
                            {
                                fileName = fileName.Replace(fileExtension, "");
                                string fileContent;
                                var tGuidToHide = string.Empty;
                                bool isMetaTemplate = false;

                                ISaveAsTemplateComponent saveAsTemplateComp = BalFactory.GetSaveAsTemplateComponent(mPersistenceServer, fileType);
                                using (var reader = new StreamReader(file))
                                {
                                    fileContent = reader.ReadToEnd(); //entire content retrieved here
                                }

                                if (saveAsTemplateComp != null)
                                {
                                    var content = saveAsTemplateComp.BeforAddTemplateFile(fileContent, isCalledFromTemplateDesigner, withContent, ref tGuidToHide, ref isMetaTemplate, false);
                                    if (content == null)
                                        continue;
                                    fileContent = content;
                                }

                                // With compatibility checking on, a designer caller leaves
                                // incompatible files in place, while other callers move every
                                // detected meta template; with checking off, every detected meta
                                // template moves.
                                if (isTemplateCompatiblityEnable)
                                {
                                    bool isCompatible = false;
                                    if (saveAsTemplateComp != null && saveAsTemplateComp.CheckTemplateCompatiblity(fileContent, workItemTypes).OperationStatus == OperationStatusTypes.Success)
                                    {
                                        isCompatible = true;
                                    }

                                    if (isCalledFromTemplateDesigner && !isCompatible)
                                        continue;

                                    if (isMetaTemplate)
                                    {
                                        // The destination is resolved on the first meta template
                                        // and reused for the rest.
                                        if (string.IsNullOrEmpty(myServerMetaTemplateFolder))
                                        {
                                            myServerMetaTemplateFolder = GetServerFolderPath(myMetaTemplateFolderPath);
                                        }

                                        MoveFileToAnotherFolder(file, myServerMetaTemplateFolder);

                                        // result becomes true after the move call even when the
                                        // move fails, because MoveFileToAnotherFolder logs and
                                        // swallows its own errors.
                                        result = true;
                                    }
                                }
                                else if (isMetaTemplate)
                                {
                                    if (string.IsNullOrEmpty(myServerMetaTemplateFolder))
                                    {
                                        myServerMetaTemplateFolder = GetServerFolderPath(myMetaTemplateFolderPath);
                                    }

                                    MoveFileToAnotherFolder(file, myServerMetaTemplateFolder);

                                    result = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }
                    }
                }

                DebugLogger.LogEnd("ResourceRepository", "MoveMetaFilesToMetaFolder");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("ResourceRepository", "MoveMetaFilesToMetaFolder");
            }

            return result;
        }

        private void MoveFileToAnotherFolder(string filePath, string destinationFolderPath)
        {
            // Creates the destination folder if needed and moves the file there under its own
            // name. File.Move throws when a file of that name already exists at the destination.
            // That error, like any other, is logged and swallowed, and the source stays in place.
            DebugLogger.LogStart("ResourceRepository", "MoveFileToAnotherFolder()");

            try
            {
                if (!Directory.Exists(destinationFolderPath))
                {
                    Directory.CreateDirectory(destinationFolderPath);
                }

                File.Move(filePath, Path.Combine(destinationFolderPath, Path.GetFileName(filePath)));
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("ResourceRepository", "MoveFileToAnotherFolder()");
        }

        private string GetServerFolderPath(string templateFolderPath)
        {
            // Builds the server-specific subfolder of a template root. The SetServerUri and
            // collectionName settings are turned into a folder name by
            // GetServerCompatibleFolderName, which is appended after a backslash to give
            // templateFolderPath\name. An empty URI, a URI without a host, or any exception yields
            // the empty string.
            DebugLogger.LogStart("ResourceRepository", "GetServerFolderPath");

            string host = string.Empty;

            try
            {
                var collectionUri = (this.mPersistenceServer.ServerSettings.Settings)["SetServerUri"].ToString();
                var collectionName = (this.mPersistenceServer.ServerSettings.Settings)["collectionName"].ToString();

                var serverFolderName = CommonUtility.GetServerCompatibleFolderName(
                    collectionUri,
                    collectionName,
                    templateFolderPath, true);

                if (!string.IsNullOrEmpty(collectionUri))
                {
                    // The host comes from the parsed URI; new Uri throws on a malformed value, and
                    // the catch turns that into the empty result.
                    Uri uri = new Uri(collectionUri);
                    host = uri.Host;
                }

                if (!string.IsNullOrEmpty(host) && !string.IsNullOrEmpty(collectionUri))
                {
                    return string.Format("{0}\\{1}", templateFolderPath, serverFolderName);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("ResourceRepository", "GetServerFolderPath");

            return string.Empty;
        }

        /// <summary>
        /// Get template folders and sub folders from given fileType
        /// </summary>
        /// <param name="fileType">Enum: Model, Template or UseCase are allowed</param>
        /// <returns>TemplateFolderToScFolderItemDTO object with type folder </returns>
        public List<TemplateFolderToScFolderItemDTO> GetTemplateFoldersAndSubFolders(FileType fileType, bool loadOnlyMetaTemplateFolders)
        {
            // An old-layout My Templates folder, if present, is first handed to
            // MyTemplateBackwardCompatibility with the current personal root. A tree is built only
            // when loadOnlyMetaTemplateFolders is true: one root DTO for the meta folder with its
            // subfolders beneath it. Otherwise, or when source control is unavailable, the list is
            // empty.
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetTemplateFoldersAndSubfolders::Start");
            List<TemplateFolderToScFolderItemDTO> templateFolderToScFolderItems = new List<TemplateFolderToScFolderItemDTO>();
            try
            {
                if (!mSourceControl.IsSourceControl)
                {
                    Utility.Log(LogLevel.Error, "Persistance Server is Null.");
                }
                else
                {
                    string templateFolderPath = CommonUtility.GetTemplateFolderPath(fileType);
                    string myTemplateFolderPath = CommonUtility.GetMyTemplateFolderPath(fileType);
                    string myMetaTemplateFolderPath = CommonUtility.GetMyMetaTemplateFolderPath(fileType);
                    string oldTemplateFolderPath = CommonUtility.GetOldTemplateFolderPath(fileType);
                    string myOldTemplateFolderPath = $"{oldTemplateFolderPath}\\{"My Templates"}";
                    string recycleBinTemplateFolderPath = CommonUtility.GetRecycleBinTemplateFolderPath(fileType);

                    if (Directory.Exists(myOldTemplateFolderPath))
                    {
                        MyTemplateBackwardCompatibility(myOldTemplateFolderPath, myTemplateFolderPath);
                    }

                    if (loadOnlyMetaTemplateFolders)
                    {
                        // The root's Name, RelServerPath and id all equal the meta folder name,
                        // and the subfolders are read from the server-specific meta folder. If
                        // reading them throws, the catch logs it and the root is not added.
                        TemplateFolderToScFolderItemDTO myMetaTemplatesFolder = new TemplateFolderToScFolderItemDTO();
                        myMetaTemplatesFolder.Name = CommonUtility.GetMetaTemplateFolderName(fileType);
                        myMetaTemplatesFolder.RelServerPath = CommonUtility.GetMetaTemplateFolderName(fileType);
                        myMetaTemplatesFolder.isRoot = true;
                        myMetaTemplatesFolder.id = myMetaTemplatesFolder.RelServerPath;
                        myMetaTemplateFolderPath = GetServerFolderPath(myMetaTemplateFolderPath);
                        GetSubFolders(myMetaTemplateFolderPath, myMetaTemplatesFolder);

                        templateFolderToScFolderItems.Add(myMetaTemplatesFolder);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return templateFolderToScFolderItems;
        }

        private void GetSubFolders(string folderPath, TemplateFolderToScFolderItemDTO parentFolder)
        {
            // Recursively mirrors the subdirectory tree under folderPath into
            // parentFolder.Children, assigning a fresh collection even to leaves. Each child's
            // RelServerPath and id are the parent's RelServerPath plus "/" and the folder name:
            // under root Meta, folder A holding B gives Meta/A and Meta/A/B. A missing folderPath
            // makes GetDirectories throw, and nothing here catches it.
            List<DirectoryInfo> folder = null;
            folder = new DirectoryInfo(folderPath).GetDirectories().ToList();
            parentFolder.Children = new TemplateItemToScItemCollectionDTO();

            if (folder.Count > 0)
            {
                foreach (DirectoryInfo f in folder)
                {
                    TemplateFolderToScFolderItemDTO folderInfo = new TemplateFolderToScFolderItemDTO();
                    folderInfo.Name = f.Name;
                    folderInfo.RelServerPath = parentFolder.RelServerPath + "/" + f.Name;
                    folderInfo.id = folderInfo.RelServerPath;
                    parentFolder.Children.Add(folderInfo);

                    string path = folderPath + "/" + f.Name;
                    GetSubFolders(path, folderInfo);
                }
            }
        }
    }
}
