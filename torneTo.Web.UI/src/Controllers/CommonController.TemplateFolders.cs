/*
 * Serves template folders and files to the UI as JSON, fetching them from a remote resource
 * service over HTTP. GetTemplatesFolders and GetTemplateFolders both block on
 * GetTemplateFoldersRequest. That method sends the file type and loading flags as query parameters
 * and returns an empty list on any failure, saving the service's error details in the shared
 * mLastExceptionDetails field. GetTemplatesFolderAndFiles either lists folders, optionally
 * converting them into a nested item tree through ConvertTemplateFileCollectionToScItemCollection
 * and ConvertTemplateFilesToScItemsRecursively, or lists the files of one folder. Files with
 * SmartDocs mappings get a serialized designer tree from PopulateTemplateDesingerTree, and the
 * Basic folder can get a Blank template from the module controller.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Mvc;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// Returns the folders for a component's file type as { root, total }. A Basic folder is
        /// always present, and with loadFiles a Blank template is put first in it when the module
        /// controller supplies one. An empty componentName skips the service call and yields just
        /// the Basic folder.
        /// </summary>
        public JsonResult GetTemplatesFolders(string componentName, bool loadOnlyBasicAndMyMetaTemplateFolder = false,
                                            bool loadDocumentTemplates = false, bool loadFiles = false)
        {
            DebugLogger.LogDebug("CommonController.GetTemplatesFolders(): Start");
            List<TemplateFolder> templateFolders = new List<TemplateFolder>();

            if (!string.IsNullOrEmpty(componentName))
            {
                // The component's file-type string must match a FileType member name exactly,
                // because Enum.Parse throws otherwise, and nothing in this method catches that.
                string fileTypes = UIUtility.GetFileTypesByComponent(componentName);
                FileType fileType = (FileType)Enum.Parse(typeof(FileType), (fileTypes));

                // .Result blocks the request thread until the service call ends, up to the
                // ten-minute client timeout. The called method catches its own failures, so they
                // show up here only as an empty list.
                templateFolders = GetTemplateFoldersRequest(fileType, loadOnlyBasicAndMyMetaTemplateFolder, loadDocumentTemplates, loadFiles).Result;
            }

            // Inserts a Basic folder at index 0 when the service returned none, so the loop below
            // always finds one.
            if (templateFolders.Exists(folder => folder.Name == "Basic") == false)
            {
                templateFolders.Insert(0, new TemplateFolder() { Name = "Basic" });
            }

            if (loadFiles)
            {
                // Only the first folder named Basic is handled, because the loop breaks after it
                // whether or not the blank content was obtained.
                for (int counter = 0; counter < templateFolders.Count; counter++)
                {
                    var templateFolder = templateFolders[counter];
                    if (templateFolder.Name == "Basic")
                    {
                        // Starts as Failed, so a missing module controller is treated the same as
                        // a failed content request.
                        OperationResult blankTemplateFileContentResult = new OperationResult(OperationStatusTypes.Failed);
                        IFileManagement controller = UIUtility.GetModuleController(componentName, ControllerContext);
                        string fileContent = string.Empty;

                        if (controller != null)
                        {
                            blankTemplateFileContentResult = controller.GetBlankTemplateFileContent();
                        }

                        // On failure no Blank entry is added and the folders are returned as the
                        // service gave them.
                        if (blankTemplateFileContentResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            break;
                        }

                        // Tag carries the blank content, and if it is not a string, the Blank file
                        // gets null content.
                        fileContent = blankTemplateFileContentResult.Tag as string;

                        // Blank goes in at position 0, so it is listed before the service-supplied
                        // files.
                        templateFolder.Children.Insert(0, new TemplateFile() { Name = "Blank", FileContent = fileContent });
                        break;
                    }
                }
            }

            var jsonResult = Json(new { root = templateFolders, total = templateFolders.Count }, JsonRequestBehavior.AllowGet);
            // Raised to Int32.MaxValue so payloads holding file contents are not rejected by the
            // serializer's default length limit.
            jsonResult.MaxJsonLength = Int32.MaxValue;
            DebugLogger.LogDebug("CommonController.GetTemplatesFolders(): End");
            return jsonResult;
        }

        /// <summary>
        /// Blocking wrapper that never requests files (loadFiles false) but lets the caller choose
        /// whether Recycle Bin templates are included. GetTemplatesFolders instead always leaves
        /// that flag at its default of true.
        /// </summary>
        public List<TemplateFolder> GetTemplateFolders(FileType fileType, bool loadOnlyBasicAndMyMetaTemplateFolder, bool loadDocumentTemplates, bool loadRecycleBinTemplates)
        {
            DebugLogger.LogDebug("CommonController.GetTemplateFolders(): Start");
            List<TemplateFolder> templateFolders = new List<TemplateFolder>();

            templateFolders = GetTemplateFoldersRequest(fileType, loadOnlyBasicAndMyMetaTemplateFolder, loadDocumentTemplates, false, loadRecycleBinTemplates).Result;
            DebugLogger.LogDebug("CommonController.GetTemplateFolders(): End");
            return templateFolders;
        }

        /// <summary>
        /// Calls the resource service's gettemplatefolders endpoint and returns the folder list,
        /// with an empty list on every failure path. A non-success response also stores the
        /// service's error payload in mLastExceptionDetails, which later successful calls do not
        /// clear.
        /// </summary>
        private async Task<List<TemplateFolder>> GetTemplateFoldersRequest(FileType fileType, bool loadOnlyBasicAndMyMetaTemplateFolder = false, bool loadDocumentTemplates = false, bool loadFiles = false, bool loadRecycleBinTemplates = true)
        {
            List<TemplateFolder> folderList = new List<TemplateFolder>();

            try
            {
                // The setting is read on each call, and a missing value makes new Uri throw, which
                // the general catch logs.
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The controller's TokenKey is forwarded in a tokenkey header on every
                    // request.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Allows up to ten minutes before the request is abandoned.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The URL is built as an absolute address from serviceAddress, and the flags
                    // go out through bool.ToString as True or False. GetAsync is waited on with
                    // .Result, so a transport failure arrives as an AggregateException.
                    var response = client.GetAsync(serviceAddress + string.Format("/Services/ResourceService.svc/resources/gettemplatefolders?fileType={0}&loadOnlyBasicAndMyMetaTemplateFolder={1}&loadDocumentTemplates={2}&loadFiles={3}&loadRecycleBinTemplates={4}", fileType.ToString(), loadOnlyBasicAndMyMetaTemplateFolder.ToString(), loadDocumentTemplates.ToString(), loadFiles.ToString(), loadRecycleBinTemplates.ToString())).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // A successful but null body becomes an empty list, so callers never
                        // receive null.
                        folderList = await response.Content.ReadAsAsync<List<TemplateFolder>>();
                        if (folderList == null)
                        {
                            response.EnsureSuccessStatusCode();
                            folderList = new List<TemplateFolder>();
                        }
                    }
                    else
                    {
                        // On an error status the body is read as ExceptionDetails, and if that
                        // yields an object, its Details are logged and the empty list is returned.
                        mLastExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionDetails != null)
                        {
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                        else
                        {
                            // With no readable error details, EnsureSuccessStatusCode throws an
                            // HttpRequestException, which the general catch below logs.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                // Logs the inner exception from a blocked .Result when there is one, instead of
                // the wrapper.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return folderList;
        }

        /// <summary>
        /// Passes the posted configuration to the partial view through ViewBag.
        /// </summary>
        [HttpPost]
        public ActionResult TemplateDesigner(TemplateDesignerConfigParams templateDesignerConfigParams)
        {
            ViewBag.TemplateDesignerConfigParams = templateDesignerConfigParams;
            return PartialView();
        }

        /// <summary>
        /// Like TemplateDesigner, but also gives the view the date pattern from GetDatePattern.
        /// </summary>
        public ActionResult TemplateDesignerRightPanel(TemplateDesignerConfigParams templateDesignerConfigParams)
        {
            DebugLogger.LogDebug("CommonController.TemplateDesignerRightPanel: Start");
            ViewBag.DateFormat = GetDatePattern();
            ViewBag.TemplateDesignerConfigParams = templateDesignerConfigParams;
            DebugLogger.LogDebug("CommonController.TemplateDesignerRightPanel: End");
            return PartialView();
        }

        /// <summary>
        /// With no id, returns the template folders for fileType in one of three shapes chosen by
        /// fileType and isScItemConversionApply. With an id, returns the files of the folder named
        /// by id, and each SmartDocs-mapped file carries a serialized designer tree and an icon
        /// URL.
        /// </summary>
        public ActionResult GetTemplatesFolderAndFiles(string id, bool isTemplateCompatiblityEnable, bool withContent, bool loadOnlyBasicAndMyMetaTemplateFolder, bool loadDocumentTemplates, FileType fileType, bool isScItemConversionApply, bool loadRecycleBinTemplates = true, bool isCalledFromTemplateDesigner = true)
        {
            DebugLogger.LogDebug("CommonController.GetTemplatesFolderAndFiles(): Start");
            // Records a telemetry event tagged with the module name each time this action runs.
            MvcApplication.AppInsights.TrackEvent("GetTemplatesFolderAndFiles", new Dictionary<string, string> { { "Module", "Smart Docs Templates" } });
            JsonResult jsonResult = null;
            // A second controller instance shares this request's ControllerContext, so the helper
            // calls made through it work against the same request.
            CommonController commonController = new CommonController();
            commonController.ControllerContext = this.ControllerContext;
            if (string.IsNullOrEmpty(id))
            {
                List<TemplateFolder> templateFolders = new List<TemplateFolder>();

                templateFolders = commonController.GetTemplateFolders(fileType, loadOnlyBasicAndMyMetaTemplateFolder, loadDocumentTemplates, loadRecycleBinTemplates);

                // Plain SmartDocs requests return the folders without files. Any request with
                // isScItemConversionApply goes through the nested item conversion instead,
                // whatever the file type.
                if (fileType == FileType.SmartDocs && !(isScItemConversionApply))
                {
                    jsonResult = Json(templateFolders, JsonRequestBehavior.AllowGet);
                }
                else if (isScItemConversionApply)
                {
                    TemplateItemToScItemCollectionDTO scItemCollection = new TemplateItemToScItemCollectionDTO();
                    scItemCollection = ConvertTemplateFileCollectionToScItemCollection(templateFolders, fileType, isTemplateCompatiblityEnable, withContent, commonController, isCalledFromTemplateDesigner, loadDocumentTemplates);
                    jsonResult = Json(scItemCollection, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    // Otherwise each folder's Children are replaced by its files, which takes one
                    // GetTemplatesFiles call per folder.
                    foreach (var templateFolder in templateFolders)
                    {
                        TemplateFileCollection templateFiles = new TemplateFileCollection();
                        templateFiles = commonController.GetTemplatesFiles(fileType, templateFolder.Name, isTemplateCompatiblityEnable, withContent, false, true);

                        // Lower-casing both sides makes this a case-insensitive name match. An
                        // empty My Meta Templates or Document Templates folder gets a single
                        // placeholder file whose GUID ends in _dummyNode and whose name is a
                        // no-items message, so the folder does not show up empty.
                        if ((string.Compare(templateFolder.Name.ToLower(), CONST_MY_META_TEMPLATES.ToLower(), StringComparison.CurrentCulture) == 0)
                            && templateFiles.Count == 0)
                        {
                            templateFiles.Add(new TemplateFile() { FileContent = string.Empty, TemplateGuidId = CONST_MY_META_TEMPLATES + "_dummyNode", Name = "No items in this folder." });
                        }
                        else if ((string.Compare(templateFolder.Name.ToLower(), CONST_DOCUMENT_TEMPLATES.ToLower(), StringComparison.CurrentCulture) == 0)
                            && templateFiles.Count == 0)
                        {
                            templateFiles.Add(new TemplateFile() { FileContent = string.Empty, TemplateGuidId = CONST_DOCUMENT_TEMPLATES + "_dummyNode", Name = "No items in this folder." });
                        }

                        if (fileType == FileType.SmartDocs)
                        {
                            for (int counter = 0; counter < templateFiles.Count; counter++)
                            {
                                TemplateFile templateFile = templateFiles[counter];
                                SmartDocsFile sdFile = JsonConvert.DeserializeObject<SmartDocsFile>(templateFile.FileContent);
                                if (sdFile != null && sdFile.Template != null && sdFile.Template.WIMappings != null)
                                {
                                    templateFiles[counter] = templateFile;
                                    if (templateFiles[counter].IsMetaTemplate)
                                    {
                                        templateFiles[counter].imageUrl = "../Content/Icons/meta-template.ico";
                                    }
                                    else
                                    {
                                        templateFiles[counter].imageUrl = "../Content/Icons/document-template.ico";
                                    }
                                }
                            }
                        }
                        templateFolder.Children = templateFiles;
                    }
                    jsonResult = Json(templateFolders, JsonRequestBehavior.AllowGet);
                }
                // Applies the unlimited length to whichever of the three shapes was chosen.
                jsonResult.MaxJsonLength = Int32.MaxValue;
            }
            else
            {
                TemplateFileCollection templateFiles = new TemplateFileCollection();
                // Fetches only the folder named by id, passing true as the fifth argument where
                // the folder branch passes false.
                templateFiles = commonController.GetTemplatesFiles(fileType, id, isTemplateCompatiblityEnable, withContent, true, true);

                // The same placeholder rule as the folder branch, matched against id.
                if ((string.Compare(id.ToLower(), CONST_MY_META_TEMPLATES.ToLower(), StringComparison.CurrentCulture) == 0)
                    && templateFiles.Count == 0)
                {
                    templateFiles.Add(new TemplateFile() { FileContent = string.Empty, TemplateGuidId = CONST_MY_META_TEMPLATES + "_dummyNode", Name = "No items in this folder." });
                }
                else if ((string.Compare(id.ToLower(), CONST_DOCUMENT_TEMPLATES.ToLower(), StringComparison.CurrentCulture) == 0)
                      && templateFiles.Count == 0)
                {
                    templateFiles.Add(new TemplateFile() { FileContent = string.Empty, TemplateGuidId = CONST_DOCUMENT_TEMPLATES + "_dummyNode", Name = "No items in this folder." });
                }

                for (int counter = 0; counter < templateFiles.Count; counter++)
                {
                    TemplateFile templateFile = templateFiles[counter];
                    // Only files whose content yields a template with WIMappings get tree content
                    // and an icon, and the others, including any placeholder, are returned as they
                    // are.
                    SmartDocsFile sdFile = JsonConvert.DeserializeObject<SmartDocsFile>(templateFile.FileContent);
                    if (sdFile != null && sdFile.Template != null && sdFile.Template.WIMappings != null)
                    {
                        // Builds a fresh top-level tree from the mappings and stores it as a JSON
                        // string on the file.
                        List<TemplateDesingerTreeItem> templateTreeItems = this.PopulateTemplateDesingerTree(new List<TemplateDesingerTreeItem>(), sdFile.Template.WIMappings, null);
                        templateFile.TemplateTreeItemContent = JsonConvert.SerializeObject(templateTreeItems);
                        templateFiles[counter] = templateFile;
                        // Meta templates and document templates get different icon paths, relative
                        // to the page.
                        if (templateFiles[counter].IsMetaTemplate)
                        {
                            templateFiles[counter].imageUrl = "../Content/Icons/meta-template.ico";
                        }
                        else
                        {
                            templateFiles[counter].imageUrl = "../Content/Icons/document-template.ico";
                        }
                    }
                }
                jsonResult = Json(templateFiles, JsonRequestBehavior.AllowGet);
                jsonResult.MaxJsonLength = Int32.MaxValue;
            }
            DebugLogger.LogDebug("CommonController.GetTemplatesFolderAndFiles(): End");
            return jsonResult;
        }

        /// <summary>
        /// Builds one root folder item per template folder, with RelServerPath set to / plus the
        /// folder name, whose children are that folder's files converted recursively. Any exception
        /// stops the loop and is logged, so the returned collection holds only the folders finished
        /// before it.
        /// </summary>
        private TemplateItemToScItemCollectionDTO ConvertTemplateFileCollectionToScItemCollection(List<TemplateFolder> templateFolders, FileType fileType, bool isTemplateCompatiblityEnable, bool withContent, CommonController commonController, bool isCalledFromTemplateDesigner, bool loadDocumentTemplates)
        {
            TemplateItemToScItemCollectionDTO collection = new TemplateItemToScItemCollectionDTO();
            try
            {
                // The component name is worked out from fileType so the module controller can
                // supply the Blank template.
                string componentName = UIUtility.GetComponentNameByFileType(fileType);
                foreach (var templateFolder in templateFolders)
                {
                    TemplateFolderToScFolderItemDTO folder = new TemplateFolderToScFolderItemDTO();
                    folder.Name = templateFolder.Name;
                    folder.isRoot = true;
                    folder.RelServerPath = "/" + templateFolder.Name;
                    folder.RightsManagementFeature = templateFolder.Rightsmanagementfeature;
                    folder.Children = new TemplateItemToScItemCollectionDTO();

                    // Among root folders, only My Meta Templates sets IsContextMenuEnable here.
                    if (templateFolder.Name == "My Meta Templates")
                    {
                        folder.IsContextMenuEnable = true;
                    }

                    TemplateFileCollection templateFiles = new TemplateFileCollection();
                    templateFiles = commonController.GetTemplatesFiles(fileType, templateFolder.Name, isTemplateCompatiblityEnable, withContent, isCalledFromTemplateDesigner, loadDocumentTemplates);
                    // Unlike GetTemplatesFolders, a failed blank-content request ends nothing
                    // early here: the Basic folder is converted without a Blank entry and the loop
                    // goes on.
                    if (templateFolder.Name == "Basic")
                    {
                        OperationResult blankTemplateFileContentResult = new OperationResult(OperationStatusTypes.Failed);
                        IFileManagement controller = UIUtility.GetModuleController(componentName, ControllerContext);
                        string fileContent = string.Empty;

                        if (controller != null)
                        {
                            blankTemplateFileContentResult = controller.GetBlankTemplateFileContent();
                        }

                        if (blankTemplateFileContentResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            fileContent = blankTemplateFileContentResult.Tag as string;
                            // The Blank file gets the file type's extension, so its converted path
                            // and id end with an extension like the other files.
                            templateFiles.Insert(0, new TemplateFile()
                            {
                                Name = "Blank",
                                FileContent = fileContent,
                                FileExtension = CommonUtility.GetFileExtension(fileType.ToString())
                            });
                        }
                    }

                    TemplateItemToScItemCollectionDTO templateFilesColletion = new TemplateItemToScItemCollectionDTO();
                    foreach (TemplateFile templateFile in templateFiles)
                    {
                        // Each file starts the recursion with the folder name as both its parent
                        // path and its root name, and with no restore path.
                        templateFilesColletion.Add(ConvertTemplateFilesToScItemsRecursively(templateFile, templateFolder.Name, fileType, templateFolder.Name, null, isCalledFromTemplateDesigner));
                    }
                    folder.Children = templateFilesColletion;
                    collection.Add(folder);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return collection;
        }

        /// <summary>
        /// Converts one template file or folder into a DTO, recursing into folder children, with
        /// RelServerPath built from the parent path plus the item's original name. Under the
        /// Recycle Bin root it also works out RestoreRelServerPath and may trim a bracketed suffix
        /// from the shown Name.
        /// </summary>
        private TemplateItemToScItemDTO ConvertTemplateFilesToScItemsRecursively(TemplateFile templateFile, string folderName, FileType fileType, string rootName, string restoreRelServerPath = null, bool isCalledFromTemplateDesigner = true)
        {
            TemplateItemToScItemDTO toScItemDto = null;
            bool isContextMenu = true;
            // Keeps the name from before any Recycle Bin trimming. Paths are built from it, so a
            // recycled item's RelServerPath keeps its bracketed suffix while its Name does not.
            string backupTemplateName = templateFile.Name;
            string backupFileName = string.Empty;
            // Restore paths are computed only when the root is exactly Recycle Bin, and other
            // items just pass on whatever restore path they were given.
            if (rootName == "Recycle Bin")
            {
                // Example: for Report[$Meta Templates$Sales], startIndex is 6, moved to 7 past the
                // bracket, and endIndex is 28. The 21 characters between give $Meta
                // Templates$Sales, which becomes the restore path /Meta Templates/Sales, and the
                // name is cut to Report. This changes the Name on the incoming TemplateFile
                // itself.
                int startIndex = templateFile.Name.IndexOf("[");
                int endIndex = templateFile.Name.LastIndexOf("]");
                if (startIndex > -1 && endIndex > -1)
                {
                    startIndex++;
                    restoreRelServerPath = templateFile.Name.Substring(startIndex, endIndex - startIndex);
                    restoreRelServerPath = restoreRelServerPath.Replace("$", "/");
                    templateFile.Name = templateFile.Name.Substring(0, templateFile.Name.IndexOf("["));
                }
                else
                {
                    // Without brackets, the restore path is based on what
                    // CommonUtility.GetPathWithoutRootName returns for the parent path.
                    string backUpRelServerPath = CommonUtility.GetPathWithoutRootName(folderName);
                    // An empty result sends the item back to /Meta Templates and keeps the context
                    // menu on.
                    if (string.IsNullOrEmpty(backUpRelServerPath))
                    {
                        isContextMenu = true;
                        restoreRelServerPath = "/Meta Templates";
                    }
                    else
                    {
                        // A non-empty result turns the context menu off. The part appended to the
                        // inherited restore path depends on its slash count: with exactly one
                        // slash, the text before the first [ is used, and otherwise the text after
                        // the first ].
                        isContextMenu = false;
                        if (restoreRelServerPath.Count(x => x == '/') == 1)
                        {
                            backupFileName = backUpRelServerPath.Substring(0, backUpRelServerPath.IndexOf("["));
                        }
                        else
                        {
                            backupFileName = backUpRelServerPath.Substring(backUpRelServerPath.IndexOf(']') + 1);
                        }
                        restoreRelServerPath += backupFileName;
                    }
                }
            }

            // Checks for TemplateFolder, a kind of TemplateFile, because folders recurse into
            // their children while plain files end the recursion.
            if (templateFile is TemplateFolder)
            {
                TemplateFolder templateFolder = (TemplateFolder)templateFile;
                TemplateItemToScItemCollectionDTO childrenscItemDtoCollection = new TemplateItemToScItemCollectionDTO();
                // Adds the leading slash only once. For example, a folder Sub under Basic gets
                // /Basic/Sub, and its children then receive /Basic/Sub as their parent path.
                if (folderName.StartsWith("/"))
                {
                    folderName = folderName + "/" + backupTemplateName;
                }
                else
                {
                    folderName = "/" + folderName + "/" + backupTemplateName;
                }

                foreach (TemplateFile childTemplateFile in templateFolder.Children)
                {
                    // A non-empty restore path is extended with this folder's possibly trimmed
                    // Name before being passed to each child, and an empty or null one is passed
                    // on unchanged.
                    string copyOfRestoreRelServerPath = restoreRelServerPath;
                    if (!string.IsNullOrEmpty(restoreRelServerPath))
                    {
                        copyOfRestoreRelServerPath = string.Format("{0}/{1}", restoreRelServerPath, templateFolder.Name);
                    }
                    childrenscItemDtoCollection.Add(ConvertTemplateFilesToScItemsRecursively(childTemplateFile, folderName, fileType, rootName, copyOfRestoreRelServerPath, isCalledFromTemplateDesigner));
                }
                // Folder items carry no file content; their RelServerPath is the path built above,
                // and isRoot is false below the top level.
                toScItemDto = new TemplateFolderToScFolderItemDTO
                {
                    IsContextMenuEnable = isContextMenu,
                    IsMetaTemplate = templateFolder.IsMetaTemplate,
                    IsRecycleTemplate = templateFolder.IsRecycleTemplate,
                    Name = templateFolder.Name,
                    RelServerPath = folderName,
                    isRoot = false,
                    Children = childrenscItemDtoCollection,
                    RestoreRelServerPath = restoreRelServerPath
                };
            }
            else
            {
                // Files also get their extension, so parent Basic and name Invoice give
                // /Basic/Invoice followed by FileExtension, and this path doubles as the item id.
                if (folderName.StartsWith("/"))
                {
                    folderName = folderName + "/" + backupTemplateName + templateFile.FileExtension;
                }
                else
                {
                    folderName = "/" + folderName + "/" + backupTemplateName + templateFile.FileExtension;
                }

                List<TemplateDesingerTreeItem> templateTreeItems = new List<TemplateDesingerTreeItem>();

                // The designer tree is built only for designer calls; otherwise
                // TemplateTreeItemContent holds the serialized empty list, [].
                if (isCalledFromTemplateDesigner)
                {
                    SmartDocsFile sdFile = JsonConvert.DeserializeObject<SmartDocsFile>(templateFile.FileContent);
                    if (sdFile != null && sdFile.Template != null && sdFile.Template.WIMappings != null)
                    {
                        templateTreeItems = this.PopulateTemplateDesingerTree(new List<TemplateDesingerTreeItem>(), sdFile.Template.WIMappings, null);
                    }
                }

                toScItemDto = new TemplateFileToScFileItemDTO
                {
                    IsContextMenuEnable = isContextMenu,
                    IsMetaTemplate = templateFile.IsMetaTemplate,
                    IsRecycleTemplate = templateFile.IsRecycleTemplate,
                    Name = templateFile.Name,
                    FileContent = templateFile.FileContent,
                    FileExtension = templateFile.FileExtension,
                    FileType = fileType,
                    RelServerPath = folderName,
                    FileGuid = templateFile.TemplateGuidId,
                    id = folderName,
                    RestoreRelServerPath = restoreRelServerPath,
                    TemplateTreeItemContent = JsonConvert.SerializeObject(templateTreeItems)
                };
            }
            return toScItemDto;
        }

        /// <summary>
        /// Turns WIMappings into designer tree items. At the top level (treeItem null) each
        /// non-null item is added to treeItemList. Below that, each link of the parent node is
        /// replaced in place by a new designer node, so only top-level nodes end up in the returned
        /// list, which is the same list passed in.
        /// </summary>
        private List<TemplateDesingerTreeItem> PopulateTemplateDesingerTree(List<TemplateDesingerTreeItem> treeItemList, List<SmartDocsTemplateItem> items, TemplateDesingerTreeItem treeItem)
        {
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                // Null entries are skipped and left unconverted.
                if (item != null)
                {
                    if (treeItem != null)
                    {
                        // Replacing links[i] in place keeps the sibling order, and the recursion
                        // then goes into the new node's own links.
                        treeItem.links[i] = new TemplateDesingerTreeItem(item);
                        if (treeItem.links[i].links.Count > 0) { this.PopulateTemplateDesingerTree(treeItemList, treeItem.links[i].links, treeItem.links[i] as TemplateDesingerTreeItem); }
                    }
                    else
                    {
                        treeItemList.Add(new TemplateDesingerTreeItem(item));
                        if (item.links.Count > 0) { this.PopulateTemplateDesingerTree(treeItemList, item.links, treeItemList[i]); }
                    }
                }
            }
            return treeItemList;
        }
    }
}
