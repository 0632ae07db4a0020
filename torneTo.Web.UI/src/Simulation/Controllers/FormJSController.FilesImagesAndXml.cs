/*
 * Serves the simulation designer's file work on the server. It builds folder and file JSON trees
 * from disk, saves pages and templates, edits control-library XML and CSS files, and stores, lists
 * and deletes images. Images travel as base64 data URIs built by the chain GetImageObjAsString,
 * GetImageDataByPath and getBase64String. Client paths are resolved through GetPath before they
 * touch the disk. When a page-tree folder path is supplied and IsSyncfusion is false, a file's
 * existence is taken from the cached FolderAndFileTreeData rather than the disk. The tree lookups
 * compare a named property of each item by reflection.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Simulation.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Xml;

namespace torneTo.Web.UI.Simulation.Controllers
{
    public partial class FormJSController : BaseController, IFileManagement, ICountableComponent, IJobManagement, ISmartReportGenerator
    {
        /// <summary>
        /// Adding Events and Attributes for Folder and Files
        /// </summary>
        /// <param name="parentFolder"></param>
        /// <param name="directory"></param>
        /// <param name="extensions"></param>
        /// <param name="serverUrl"></param>
        /// <param name="isHierarchy"></param>
        /// <param name="isAbsolutePath"></param>
        /// <returns></returns>
        private ScFolderItem getScFolder(ScFolderItem parentFolder, DirectoryInfo directory, string[] extensions, string serverUrl, bool isHierarchy, bool isAbsolutePath)
        {
            // With isHierarchy, each subdirectory becomes a child folder and is walked recursively
            // before this folder's own files are listed. The child's RelServerPath extends the
            // parent's, so serverUrl "root" and subfolder "Forms" give "root/Forms". Without
            // isHierarchy only the files directly in this directory are added. The same
            // parentFolder object is filled and returned.
            if (isHierarchy)
            {
                DirectoryInfo[] SubDirectoryInfos = directory.GetDirectories();
                for (int i = 0; i < SubDirectoryInfos.Count(); i++)
                {
                    ScFolderItem folderJsonData = new ScFolderItem();
                    folderJsonData.Name = SubDirectoryInfos[i].Name;
                    folderJsonData.IsFolder = true;
                    folderJsonData.RelServerPath = serverUrl + "/" + folderJsonData.Name;
                    parentFolder.SubFolders.Add(folderJsonData);
                    getScFolder(folderJsonData, SubDirectoryInfos[i], extensions, folderJsonData.RelServerPath, isHierarchy, isAbsolutePath);
                }
            }
            System.IO.FileInfo[] files = directory.GetFiles();
            for (int i = 0; i < files.Count(); i++)
            {
                FileJsonData fileJsonData = new FileJsonData();
                string extension = files[i].Extension.ToLower();
                // The extension is lower-cased before the lookup, so entries in extensions must be
                // lower-case with a leading dot, such as ".html". An entry "*" accepts every file.
                if (extensions.Contains(extension) || extensions.Contains("*"))
                {
                    // Files ending in .html are tagged "Simulation". Any other image file gets its
                    // JSON image object in Info, but only when isAbsolutePath is set, because that
                    // object is read from serverUrl + "/" + name without GetPath.
                    if (files[i].Extension.ToLower() == ".html")
                        fileJsonData.FileType = "Simulation";
                    else if (isAbsolutePath && isImageFile(files[i].Name))
                    {
                        fileJsonData.Info = GetImageObjAsString(serverUrl, files[i].Name, files[i].Extension);
                    }
                    // Name holds the file name without its extension. RelServerPath adds the
                    // extension back in its original case.
                    fileJsonData.Name = Path.GetFileNameWithoutExtension(files[i].Name);
                    fileJsonData.Extension = files[i].Extension;
                    fileJsonData.IsFolder = false;
                    fileJsonData.RelServerPath = serverUrl + "/" + fileJsonData.Name + files[i].Extension;
                    parentFolder.SubFiles.Add(fileJsonData);
                }
            }
            return parentFolder;
        }
        /// <summary>
        /// The image is decoded with System.Drawing and saved again in its own raw format, so the
        /// base64 comes from re-encoded bytes. Image.FromFile throws if the file is not a valid
        /// image. The using blocks release the file as soon as encoding ends.
        /// </summary>
        public string getBase64String(string imagePath)
        {
            using (Image image = Image.FromFile(imagePath))
            {
                using (MemoryStream m = new MemoryStream())
                {
                    image.Save(m, image.RawFormat);
                    return Convert.ToBase64String(m.ToArray());
                }
            }
        }
        /// <summary>
        /// Shared resolver for the client URLs in this controller. It delegates to utility.GetPath.
        /// </summary>
        public string GetPath(string path)
        {
            return utility.GetPath(path);
        }
        [HttpPost]
        public ActionResult GetUserFileNames(List<Selectors> selectors)
        {
            // Builds one FilesList per selector, in input order. A hierarchy selector gets a tree
            // only when its resolved directory exists; otherwise its entry is still added, with
            // FileJsonList left unset. A flat selector lists files through GetFilesFromUrl,
            // filtered by the selector's extension. A null selectors list throws at Count.
            List<FilesList> fileList = new List<FilesList>();

            for (int i = 0; i < selectors.Count; i++)
            {
                FilesList list = new FilesList();
                list.UrlName = selectors[i].Url;
                if (selectors[i].IsHierArchy)
                {
                    if (Directory.Exists(GetPath(selectors[i].Url)))
                    {
                        list.FileJsonList = GetTreeData(selectors[i]);
                    }
                }
                else
                    list.FileNames = GetFilesFromUrl(selectors[i].Url, selectors[i].Extension);
                fileList.Add(list);
            }
            return Json(new { data = fileList });
        }

        [HttpPost]
        public ActionResult Getimages(string[] imageUrl)
        {
            // Adds one array per non-empty URL, and skips null or empty URLs entirely, so output
            // positions can shift. For example, ["a", "", "b"] yields two arrays. A missing
            // directory still adds an empty array. Only .jpeg, .png, .bmp, .gif and .jpg files are
            // included, compared in lower case.
            List<string[]> fileList = new List<string[]>();

            for (int i = 0; i < imageUrl.Length; i++)
            {
                List<string> imageList = new List<string>();
                if (imageUrl[i] != null && imageUrl[i] != "")
                {
                    string path = GetPath(imageUrl[i]);
                    if (Directory.Exists(path))
                    {
                        var filePaths = Directory.GetFiles(path);
                        foreach (var filePath in filePaths)
                        {
                            string extension = Path.GetExtension(filePath);
                            extension = extension.ToLower();
                            if (extension == ".jpeg" || extension == ".png" || extension == ".bmp" || extension == ".gif" || extension == ".jpg")
                            {
                                imageList.Add(GetImageObjAsString(Path.GetDirectoryName(filePath), Path.GetFileName(filePath), extension));
                            }
                        }
                    }
                    fileList.Add(imageList.ToArray());
                }
            }
            // A JavaScriptSerializer with the length limit raised to int.MaxValue is used, because
            // base64 image payloads can exceed its default limit. The text is returned as raw JSON
            // content.
            var json = new JavaScriptSerializer();
            json.MaxJsonLength = int.MaxValue;
            var value = new { data = fileList };
            return new ContentResult
            {
                Content = json.Serialize(value),
                ContentType = "application/json"
            };

        }

        [HttpPost]
        public ActionResult IsFileExist(string url, ScFileRelServerDetail fileRelServerDetail)
        {
            // The disk check runs first. When IsSyncfusion is false and a folder path is supplied,
            // the tree lookup replaces the disk result. The response returns the resolved path,
            // not the URL as sent.
            url = GetPath(url);
            bool filePresent = System.IO.File.Exists(url);
            if (!IsSyncfusion && fileRelServerDetail != null && fileRelServerDetail.FolderPath != null && fileRelServerDetail.FolderPath != "")
            {
                filePresent = (GetTreeFileItemByFileDetail(fileRelServerDetail) != null);
            }
            return Json(new { isPresent = filePresent, data = url });
        }

        public FileResult downloadPage(string url)
        {
            url = GetPath(url);
            // A page is downloaded from the web app's folder or from the user's own content folder, where the pages he opens are kept.
            if (!CommonUtility.IsPathInsideFolder(GetPath("~/"), url) && (string.IsNullOrEmpty(PublicPath) || !CommonUtility.IsPathInsideFolder(UserExportPath, url)))
            {
                throw new UnauthorizedAccessException("The requested file is not available for download");
            }
            string fullName = Path.GetFileName(url);
            string extensions = Path.GetExtension(url);
            string fileType = "application/" + extensions;

            return File(url, fileType, fullName);
        }

        /// <summary>
        /// Check whether the uniquePropertyName with respect to the uniquePropertyValue exists or not in FolderAndFileTreeData
        /// </summary>
        /// <param name="uniquePropertyName"></param>
        /// <param name="uniquePropertyValue"></param>
        /// <returns></returns>
        private bool _IsFileInTreeData(string uniquePropertyName, string uniquePropertyValue)
        {
            // Returns true only when the tree is loaded and some file at any depth under element 0
            // has the named property's ToString exactly equal to the value, compared
            // case-sensitively.
            if (FolderAndFileTreeData != null && FolderAndFileTreeData[0] != null && GetTreeFileItemByProperty(FolderAndFileTreeData[0] as ScFolderItem, uniquePropertyName, uniquePropertyValue) != null)
                return true;
            return false;
        }
        /// <summary>
        /// Get the tree file item which matches the file deatil ie. folder path and filename
        /// </summary>
        /// <param name="fileDetail"></param>
        /// <returns></returns>
        private ScFileItem GetTreeFileItemByFileDetail(ScFileRelServerDetail fileDetail)
        {
            // Reads FolderAndFileTreeData[0] without a null check, so the tree must already be
            // loaded. First it finds the folder whose RelServerPath equals FolderPath exactly.
            // Then it searches only that folder's direct SubFiles for an item whose Name and
            // FileType both match, ignoring case.
            ScFolderItem rootFolder = FolderAndFileTreeData[0] as ScFolderItem;
            ScFolderItem parentFolder = GetTreeFolderItemByProperty(rootFolder, "RelServerPath", fileDetail.FolderPath);
            ScFileItem file = null;
            if (parentFolder != null && parentFolder.SubFiles != null && parentFolder.SubFiles.Count > 0)
                file = parentFolder.SubFiles.Find(item => (string.Compare(item.GetType().GetProperty("Name").GetValue(item, null).ToString(), fileDetail.FileName, true) == 0 && string.Compare(item.GetType().GetProperty("FileType").GetValue(item, null).ToString(), fileDetail.FileType, true) == 0)) as ScFileItem;
            return file;
        }
        /// <summary>
        /// Get the folder object which matches the uniquePropertyName and uniquePropertyValue using recursion
        /// </summary>
        /// <param name="parentFolder"></param>
        /// <param name="uniquePropertyName"></param>
        /// <param name="uniquePropertyValue"></param>
        /// <returns></returns>
        private ScFolderItem GetTreeFolderItemByProperty(ScFolderItem parentFolder, string uniquePropertyName, string uniquePropertyValue)
        {
            ScFolderItem folderItem = null;
            // The search order is: the folder itself, then its direct children in one pass, then
            // each child's subtree, depth-first. The first match wins, and matching is a
            // case-sensitive comparison of the property's ToString.
            if (parentFolder.GetType().GetProperty(uniquePropertyName).GetValue(parentFolder, null).ToString().Equals(uniquePropertyValue))
                return parentFolder;
            if (folderItem == null && parentFolder.SubFolders != null)
            {
                folderItem = parentFolder.SubFolders.Find(folder => folder.GetType().GetProperty(uniquePropertyName).GetValue(folder, null).ToString().Equals(uniquePropertyValue)) as ScFolderItem;
                if (folderItem == null)
                {
                    for (int i = 0; i < parentFolder.SubFolders.Count; i++)
                    {
                        folderItem = GetTreeFolderItemByProperty(parentFolder.SubFolders[i] as ScFolderItem, uniquePropertyName, uniquePropertyValue);
                        if (folderItem != null)
                            break;
                    }
                }
            }
            return folderItem;
        }
        /// <summary>
        /// Get the file object which matches the uniquePropertyName and uniquePropertyValue using recursion
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="uniquePropertyName"></param>
        /// <param name="uniquePropertyValue"></param>
        /// <returns></returns>
        private ScFileItem GetTreeFileItemByProperty(ScFolderItem folder, string uniquePropertyName, string uniquePropertyValue)
        {
            // This folder's own files are searched before any subfolder. Subfolders are then
            // searched recursively, in list order, and the first hit stops the walk. The folder
            // argument must not be null.
            ScFileItem fileItem = null;
            if (folder.SubFiles != null && folder.SubFiles.Count > 0)
            {
                fileItem = folder.SubFiles.Find(file => file.GetType().GetProperty(uniquePropertyName).GetValue(file, null).ToString().Equals(uniquePropertyValue)) as ScFileItem;
            }
            if (fileItem == null && folder.SubFolders != null)
            {
                for (int i = 0; i < folder.SubFolders.Count; i++)
                {
                    fileItem = GetTreeFileItemByProperty(folder.SubFolders[i] as ScFolderItem, uniquePropertyName, uniquePropertyValue);
                    if (fileItem != null)
                        break;
                }
            }
            return fileItem;
        }

        /// <summary>
        /// Existence is checked only under the first URL, so url must have at least one element. An
        /// existing file without isUpdate returns success false and writes nothing. Otherwise the
        /// same content is saved under every URL, and this method creates only the first URL's
        /// directory. savedPath comes from the last save, and scItem is always null here.
        /// </summary>
        public ActionResult SaveAsTemplate(string html, string formName, bool isUpdate, string type, string[] url, string height, string width, string extension, ScFileRelServerDetail fileRelServerDetail, ScFileItem fileJsonData)
        {
            string path = GetPath(url[0]);

            bool filePresent = System.IO.File.Exists(path + "//" + formName + extension);
            ScFileItem isFileUpdated = null;
            if (filePresent && !isUpdate)
            {
                return Json(new { success = false, isFilePresent = true, savedPath = "" });
            }
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            SaveAs saveAs = null;
            for (int i = 0; i < url.Length; i++)
            {
                saveAs = new SaveAs(type, html, formName, GetPath(url[i]), height, width, extension);
                saveAs.save();
            }
            return Json(new { success = true, isFilePresent = true, savedPath = saveAs.savedPath, scItem = isFileUpdated });
        }

        [HttpPost]
        public ActionResult SaveAs(string html, string formName, bool isUpdate, string type, string url, string height, string width, string extension, ScFileRelServerDetail fileRelServerDetail, ScFileItem fileJsonData)
        {
            // For type "file" with a folder path, existence comes from the tree rather than the
            // disk, so fileRelServerDetail must be non-null for that type. If the file exists and
            // isUpdate is false, the save is refused. If it exists and isUpdate is true, scItem is
            // the found tree item. If a new file is being made, scItem is the client's
            // fileJsonData when IsSyncfusion is false, or a new item added to the tree when it is
            // true.
            string path = GetPath(url);
            bool filePresent = System.IO.File.Exists(path + "//" + formName + extension);
            ScFileItem ScFileDetail = null, isFileUpdated = null;
            if (type.ToLower() == "file" && (fileRelServerDetail.FolderPath != null && fileRelServerDetail.FolderPath != ""))
            {
                ScFileDetail = GetTreeFileItemByFileDetail(fileRelServerDetail);
                filePresent = (ScFileDetail != null);
            }

            if (filePresent)
            {
                if (!isUpdate)
                {
                    return Json(new { success = false, isFilePresent = true, savedPath = "" });
                }
                else if (ScFileDetail != null)
                {
                    isFileUpdated = ScFileDetail;
                }
            }
            else if (type.ToLower() == "file")
            {
                if (!IsSyncfusion)
                {
                    isFileUpdated = fileJsonData;
                }
                else
                {
                    isFileUpdated = AddScFileItemInColletion(url, formName, extension);
                }
            }

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            SaveAs saveAs;
            // When IsSyncfusion is false, an existing file at path\formName+extension is deleted
            // before writing, except for templates.
            if (!IsSyncfusion)
            {
                string filepath = path + "\\" + formName + extension;
                if (System.IO.File.Exists(filepath) && type.ToLower() != "template")
                {
                    System.IO.File.Delete(filepath);
                }
            }
            saveAs = new SaveAs(type, html, formName, path, height, width, extension);
            saveAs.save();
            return Json(new { success = true, isFilePresent = true, savedPath = saveAs.savedPath, scItem = isFileUpdated });
        }
        /// <summary>
        /// Add the Sc File Item in the collection
        /// </summary>
        /// <param name="parentFolderPath"></param>
        /// <param name="fileName"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        private ScFileItem AddScFileItemInColletion(string parentFolderPath, string fileName, string extension)
        {
            // The parent folder is found by removing the root's RelServerPath from
            // parentFolderPath and walking what remains. For example, root "root" and "root/A/B"
            // leave "/A/B", which is then walked as A then B. If no parent is found, an unattached
            // blank item is returned. If the tree is not loaded, a new blank item is returned. The
            // extension is lower-cased, so ".HTML" is also tagged Simulation.
            if (FolderAndFileTreeData != null && FolderAndFileTreeData[0] != null)
            {
                extension = extension.ToLower();
                ScFolderItem rootFolderItem = FolderAndFileTreeData[0] as ScFolderItem;
                ScFolderItem parentFolder = GetFolderItemByPath(rootFolderItem, parentFolderPath.Replace(rootFolderItem.RelServerPath, ""));
                ScFileItem scFileItem = new ScFileItem();
                if (parentFolder != null)
                {
                    scFileItem.Name = fileName;
                    scFileItem.Extension = extension;
                    scFileItem.RelServerPath = parentFolder.RelServerPath + "/" + fileName + extension;
                    if (extension.ToLower() == ".html")
                        scFileItem.FileType = "Simulation";
                    parentFolder.SubFiles.Add(scFileItem);
                }
                return scFileItem;
            }
            return new ScFileItem();
        }
        /// <summary>
        /// Get the folder item based on the relative path form the rootFolder
        /// </summary>
        /// <param name="rootFolder"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private ScFolderItem GetFolderItemByPath(ScFolderItem rootFolder, string path)
        {
            // Splits on '/', drops empty segments, matches the first segment exactly against
            // SubFolders names, and recurses on the rest. An empty path returns the folder it
            // starts from. A segment with no match makes Find return null, and the recursive call
            // on null returns null.
            if (rootFolder != null)
            {
                string[] folderRoutes = path.Split('/');
                folderRoutes = folderRoutes.Where(x => !string.IsNullOrEmpty(x)).ToArray();
                if (folderRoutes.Length > 0)
                {
                    rootFolder = (rootFolder.SubFolders.Find(folder => folder.Name.Equals(folderRoutes[0])) as ScFolderItem);
                    folderRoutes = folderRoutes.Skip(1).ToArray();
                    path = string.Join("/", folderRoutes);
                    rootFolder = GetFolderItemByPath(rootFolder, path);
                }
                return rootFolder;
            }
            return null;
        }
        [HttpPost]
        public ActionResult SaveAll(string documets)
        {
            // The whole document string is handed to the SaveAll helper, and an empty JSON object
            // is returned.
            SaveAll saveAll = new SaveAll(documets);
            saveAll.saveAll();
            return Json(new { });
        }
        public ActionResult GetXmlStringFromUploadRequest()
        {
            // Each uploaded file is parsed as XML, and the text of every document is appended with
            // no separator. Malformed XML makes XDocument.Load throw. The combined text is
            // returned under xmlData.
            var outputString = "";
            for (var i = 0; i < Request.Files.Count; i++)
            {
                var file = Request.Files[i];
                var fileSize = file.ContentLength;
                var fileName = Path.GetFileName(file.FileName);
                var contentType = file.ContentType;

                var doc = System.Xml.Linq.XDocument.Load(file.InputStream);
                outputString += doc.ToString();
            }
            var json = JsonSerialize(Json(new { xmlData = outputString }));
            return Content(json);
        }
        public ActionResult UpdateXmlFile(string xmlURL, string newXmlString)
        {
            // newXmlString is parsed completely before Save, so invalid XML throws and the
            // existing file is left unchanged. Valid XML overwrites the whole file.
            var path = GetPath(xmlURL);
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(newXmlString);
            xmlDocument.Save(path);
            return Content("");
        }
        [HttpPost]
        public JsonResult CheckControlExist(string xmlURL, string controlGroupName, string controlID)
        {
            // Both names pass through ToXPathLiteral before they go into the XPath. The control
            // query begins with "//", so it searches the whole document for a Control with that id
            // under any group with that name. A missing file reports false.
            var path = GetPath(xmlURL);
            bool nodeExist = false;
            if (System.IO.File.Exists(path))
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(path);
                var selectedNode = xmlDoc.DocumentElement.SelectSingleNode("//ControlGroup[@name=" + CommonUtility.ToXPathLiteral(controlGroupName) + "]");
                var sNode = selectedNode != null ? selectedNode.SelectSingleNode("//ControlGroup[@name=" + CommonUtility.ToXPathLiteral(controlGroupName) + "]//Control[@id=" + CommonUtility.ToXPathLiteral(controlID) + "]") : null;
                if (sNode != null && selectedNode != null)
                    nodeExist = true;
            }
            return Json(new { exist = nodeExist });
        }
        /// <summary>
        /// Get the xml content from the url
        /// </summary>
        /// <returns></returns>
        public ActionResult GetXmlString()
        {
            // Before the XML is returned, every Control whose icon names an existing file gets
            // that icon attribute replaced by a data URI. Empty icons are left as they are. Every
            // Control must carry an icon attribute, because GetNamedItem returns null otherwise
            // and reading Value throws.
            var xmlUrl = Request.Form["xmlUrl"];
            var path = GetPath(xmlUrl);
            var outputString = "";
            if (System.IO.File.Exists(path))
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(path);
                var controlInnerElements = xmlDoc.GetElementsByTagName("Control");
                for (var i = 0; i < controlInnerElements.Count; i++)
                {
                    var controlNode = controlInnerElements[i];
                    var iconAttributeValue = controlNode.Attributes.GetNamedItem("icon").Value;
                    if (iconAttributeValue != "")
                    {
                        iconAttributeValue = GetPath(iconAttributeValue);
                        if (System.IO.File.Exists(iconAttributeValue))
                        {
                            controlNode.Attributes.GetNamedItem("icon").Value = GetImageDataByPath(iconAttributeValue, System.IO.Path.GetExtension(iconAttributeValue));
                        }
                    }
                }
                outputString = xmlDoc.InnerXml;
            }

            var json = JsonSerialize(Json(new { xmlData = outputString }));
            return Content(json);
        }

        [HttpPost]
        public ActionResult LoadXML()
        {
            DebugLogger.LogDebug("FormJSController.LoadXml() :: Start");
            // Returns the default controls XML unchanged, without the icon inlining done by
            // GetXmlString. A missing file gives an empty xmlData. Any exception is logged, and
            // the response body is then an empty string, not JSON.
            string outputJson = string.Empty;
            try
            {
                var defaultControlUrl = Request.Form["defaultControlsUrl"];
                var defaultControlpath = GetPath(defaultControlUrl);
                var outputString = "";
                if (System.IO.File.Exists(defaultControlpath))
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(defaultControlpath);
                    int totalNodes = xmlDoc.DocumentElement.SelectNodes("ControlGroup").Count;
                    outputString = xmlDoc.InnerXml;
                }
                outputJson = JsonSerialize(Json(new { xmlData = outputString }));
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e, "FormJSController.LoadXml() :: Exception");
            }
            DebugLogger.LogDebug("FormJSController.LoadXml() :: End");
            return Content(outputJson);
        }

        [HttpPost]
        public ActionResult SaveAsControl(string[] xmlURL, string controlGroupName, string controlID, string displayName, string xmlElementValue, bool isReplace)
        {
            // Each URL is processed on its own. The control is appended when its group exists and
            // the id is absent. It replaces the existing node only when the id is found and
            // isReplace is true. success is true if any file changed, isFilePresent is always
            // false, and savedPath names the last file written.
            bool isAdded = false, isUpdated = false;
            string savedPath = "";
            for (int index = 0; index < xmlURL.Length; index++)
            {
                string path = GetPath(xmlURL[index]);
                if (System.IO.File.Exists(path))
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(path);
                    var selectedNode = xmlDoc.DocumentElement.SelectSingleNode("//ControlGroup[@name=" + CommonUtility.ToXPathLiteral(controlGroupName) + "]");
                    var selectedControlIDNode = selectedNode != null ? selectedNode.SelectSingleNode("//ControlGroup[@name=" + CommonUtility.ToXPathLiteral(controlGroupName) + "]//Control[@id=" + CommonUtility.ToXPathLiteral(controlID) + "]") : null;
                    if (selectedControlIDNode == null && selectedNode != null)
                    {
                        if (selectedNode.Attributes.GetNamedItem("name").Value.ToString().ToLower() == controlGroupName.ToString().ToLower())
                        {
                            var xmlDocument = new XmlDocument();
                            xmlDocument.LoadXml(xmlElementValue);
                            // The element parsed from xmlElementValue belongs to another
                            // XmlDocument, so ImportNode copies it into xmlDoc first. Appending or
                            // replacing with a node from another document throws.
                            var doc1Node = xmlDoc.ImportNode(xmlDocument.DocumentElement, true);
                            selectedNode.AppendChild(doc1Node);
                            xmlDoc.Save(path);
                            isAdded = true;
                            isUpdated = false;
                            savedPath = path;
                        }
                    }
                    else if (selectedControlIDNode != null && selectedNode != null)
                    {
                        if (isReplace == true)
                        {
                            var xmlDocument = new XmlDocument();
                            xmlDocument.LoadXml(xmlElementValue);
                            var doc1Node = xmlDoc.ImportNode(xmlDocument.DocumentElement, true);
                            selectedNode.ReplaceChild(doc1Node, selectedControlIDNode);
                            xmlDoc.Save(path);
                            isAdded = true;
                            isUpdated = false;
                            savedPath = path;
                        }
                    }
                }
            }
            return Json(new { success = isAdded, isFilePresent = isUpdated, savedPath = savedPath });
        }
        [HttpPost]
        public JsonResult SaveCss()
        {
            // Files without a .css extension are skipped. Each CSS file is saved under the export
            // css folder by its own name, overwriting any earlier copy. Only the last file's name
            // and the last CSS content, with line breaks removed, are returned. fileName is
            // assigned before the extension check, so a trailing non-CSS file still sets the
            // returned name.
            var fileName = "";
            var content = "";

            for (var i = 0; i < Request.Files.Count; i++)
            {
                var file = Request.Files[i];
                var fileSize = file.ContentLength;
                fileName = Path.GetFileName(file.FileName);
                if (!string.Equals(Path.GetExtension(fileName), ".css", StringComparison.OrdinalIgnoreCase))
                    continue;
                var contentType = file.ContentType;
                Stream fileContent = file.InputStream;
                string savepath = GetPath("~/Areas/Simulation/Content/Export/css/") + fileName;
                file.SaveAs(savepath);
                content = System.IO.File.ReadAllText(savepath);
                content = content.Replace("\n", string.Empty);
                content = content.Replace("\r", string.Empty);

            }
            return Json(new { fileName = fileName, content = content });
        }

        [HttpPost]
        public ActionResult UploadFiles()
        {
            // The file name can have escape characters stripped, when form field removeEscapeChars
            // parses as true; Convert.ToBoolean throws on other text. Non-image names are skipped
            // after that clean-up. Each image is saved into every folder in the comma-separated
            // saveUrl, creating folders as needed. The output holds only the JSON for the last
            // copy saved.
            string savepath = "";
            var filelist = utility.getEscapeCharsList();
            string output = "";

            for (var i = 0; i < Request.Files.Count; i++)
            {
                var file = Request.Files[i];
                var fileSize = file.ContentLength;
                savepath = Path.GetFileName(file.FileName);
                var removeEscapeChars = Request.Form["removeEscapeChars"];

                var removingEscapingChars = Convert.ToBoolean(removeEscapeChars == null ? "false" : removeEscapeChars.ToString());
                if (removingEscapingChars)
                    savepath = utility.removeEscapingChars(savepath, filelist);
                var contentType = file.ContentType;
                Stream fileContent = file.InputStream;
                if (!isImageFile(savepath))
                    continue;
                var urlList = Request.Form["saveUrl"].Split(',');
                for (int j = 0; j < urlList.Length; j++)
                {
                    var url = GetPath(urlList[j]);
                    if (!Directory.Exists(url))
                    {
                        Directory.CreateDirectory(url);
                    }
                    url = GetPath(url + "\\" + savepath);
                    file.SaveAs(url);
                    var extension = Path.GetExtension(savepath).ToLower();

                    output = GetImageObjAsString(urlList[j], savepath, extension);
                }
            }
            return Content(output);
        }

        private string GetImageDataByPath(string filePath, string extension)
        {
            // The extension's leading dot is dropped to form the media type, so ".png" gives
            // "data:image/png;base64," followed by the encoded image. An empty extension makes
            // Substring(1) throw.
            return "data:image/" + extension.Substring(1) + ";base64," + getBase64String(filePath);
        }

        /// <summary>
        /// Get the image fileJSON object as a string
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="fileName"></param>
        /// <param name="extension"></param>
        /// <returns>Return the image string</returns>
        private string GetImageObjAsString(string folderPath, string fileName, string extension)
        {
            // folderPath and fileName are joined with "/" and passed straight to the image reader,
            // without GetPath. The path field sent back uses forward slashes, and extension is
            // sent without its dot.
            string url = folderPath + "/" + fileName;
            var fileData = new { data = GetImageDataByPath(url, extension), name = Path.GetFileName(fileName), path = url.Replace("\\", "/"), extension = extension.Substring(1) };
            return JsonSerialize(Json(fileData));
        }

        /// <summary>
        /// Deleting images based on folderpath and filename
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Deleteimage(string[] folderPath, string fileName)
        {
            // Only names that pass isImageFile are handled, and Path.GetFileName strips any
            // directory part. The file is deleted from each given folder where it exists, and
            // missing files are ignored. The action returns null instead of a result object.
            if(fileName!=null && isImageFile(fileName))
            {
                fileName = Path.GetFileName(fileName);
                for (int i = 0; i < folderPath.Length; i++)
                {
                    var file = new System.IO.FileInfo(GetPath(folderPath[i] + "/" + fileName));

                    if (file.Exists)
                    {
                        file.Delete();
                    }
                }
            }
            return null;
        }

        [HttpPost]
        public ActionResult UpdateCss(string fileName, string url, string selectorText, string content)
        {
            // The file is read with its line breaks removed and split at each occurrence of
            // selectorText. The text after the first occurrence up to its first '}' is replaced by
            // the new rule. For example, "a{x}b{y}" with selector "b" and content "z" splits into
            // "a{x}" and "{y}"; the '}' is at index 2, so the result is "a{x}b{z}". If the
            // selector is not found, nothing is written.
            if (!string.Equals(Path.GetExtension(fileName), ".css", StringComparison.OrdinalIgnoreCase))
                return Content("");
            fileName = Path.GetFileName(fileName);
            var path = GetPath("/" + url + "\\" + fileName);

            if (System.IO.File.Exists(path))
            {
                StringBuilder fileContent = new StringBuilder();
                using (StreamReader reader = new StreamReader(path))
                {
                    string[] spliter1 = reader.ReadToEnd().Replace("\n", string.Empty).Replace("\r", string.Empty).Split(new string[] { selectorText }, StringSplitOptions.None);
                    if (spliter1.Length < 2)
                        return Content("");
                    string beforeContent = spliter1[0];
                    int index = spliter1[1].IndexOf('}');
                    var afterContent = spliter1[1].Substring(index + 1, spliter1[1].Count() - (index + 1));
                    string newContent = selectorText + "{" + content + "}";
                    fileContent.Append(beforeContent);
                    fileContent.Append(newContent);
                    fileContent.Append(afterContent);

                }
                using (StreamWriter writer = new StreamWriter(path))
                {
                    writer.Write(fileContent.ToString());
                }
                return Json(new { fileContent });
            }
            else
                return Content("");
        }


        #region save as image
        public string saveAsImage(imageObject image)
        {
            // Each base64 entry is written to a temp file under a random name, retried until the
            // name is unused, and loaded as an Image. The first pass of the URL loop starts from
            // the temp folder. When isSave is set, each pass instead uses the resolved URL,
            // creating it if needed. savedPath is whatever the last SaveAsImage call returns.
            int imageCount = image.imagedata.Length;
            Image[] images = new Image[imageCount];
            string[] paths = new string[imageCount];

            Random random = new Random();
            string tmp = Path.GetTempPath();

            for (int i = 0; i < imageCount; i++)
            {
                string imageData = image.imagedata[i];
                string tempFilePath = tmp + "temp-" + random.Next().ToString() + ".tmp";
                while (System.IO.File.Exists(tempFilePath))
                {
                    tempFilePath = tmp + "temp-" + random.Next().ToString() + ".tmp";
                }
                using (FileStream fs = new FileStream(tempFilePath, FileMode.Create))
                {
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        byte[] data = Convert.FromBase64String(imageData);
                        bw.Write(data);
                    }
                }

                images[i] = Image.FromFile(tempFilePath);
                paths[i] = tempFilePath;
            }
            string savedPath = "";
            string savePath = "";
            for (int i = 0; i < image.url.Length; i++)
            {
                savePath = (savePath != "") ? savePath : tmp;
                if (image.isSave)
                {
                    savePath = GetPath(image.url[i]);
                    if (!Directory.Exists(savePath))
                    {
                        Directory.CreateDirectory(savePath);
                    }
                }
                SaveAs saveAs = new SaveAs();
                savedPath = saveAs.SaveAsImage(images, image, savePath);
            }
            // Each Image is disposed before its temp file is deleted, because Image.FromFile keeps
            // the file open until disposal.
            for (int i = 0; i < imageCount; i++)
            {
                images[i].Dispose();
                var file = new System.IO.FileInfo(paths[i]);
                if (file.Exists)
                {
                    file.Delete();
                }
            }
            return savedPath;
        }
        public string SaveHTMLasImage(imageObject image)
        {
            // success is true whenever saveAsImage returned a non-empty path. The url, file name,
            // format and isSave values are echoed back from the request.
            string[] url = image.url;
            string filename = image.filename;
            string htmlAsImageSavePath = saveAsImage(image);
            var json = JsonSerialize(Json(new
            {
                success = htmlAsImageSavePath != "",
                url = url,
                fileName = filename,
                format = image.format,
                htmlAsImageSavePath = htmlAsImageSavePath,
                isSave = image.isSave
            }));
            return json;
        }

        [HttpPost]
        public string htmltoimage()
        {
            // The whole request payload arrives in the form field "url" and is parsed by the
            // imageObject constructor.
            string data = this.Request.Form["url"];
            var imageData = new imageObject(data);

            return SaveHTMLasImage(imageData);

        }
        #endregion

        public string GetExtensionFromType(string fileType)
        {
            // Ignores fileType and returns "html" without a leading dot for every input.
            return "html";
        }
    }
}
