/*
 * Serves the Word-import dialogs and their ruleset tree, and passes ruleset file saves, renames
 * and deletes and Word document uploads through to the WordImportService endpoints under the
 * configured ServiceAddress. Ruleset loading runs from GetWordImportRuleSets through
 * GetWordImportRuleSetsCore, which fetches the ruleset configuration, into GetJQXModelForRuleSets,
 * which flattens it into folder and file items, and then into GetRulesetComboTreeViewItems, which
 * regroups them into a folder tree for a combo box. The file operations send the "tokenkey" header
 * from TokenKey and block on each service call. On a non-success reply, delete and rename store
 * the service's error body in the shared mLastExceptionOccured field.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.UI.Models;
using System.Linq;
using System.Security.Claims;
using System.Web.Security;
using System.Web.Configuration;
using System.Collections.Concurrent;
using HtmlAgilityPack;
using System.Net.Http.Formatting;
using System.Security.Cryptography;
using System.Web.Helpers;
using System.Web.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;


namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        #region Word Import

        #region Word Import 

        /// <summary>
        /// Groups the flat list into folders: an "IsFolder" item opens a new item collection, and
        /// each later "IsFile" item joins the most recently opened one. For example, [folder A,
        /// file x, file y, folder B, file z] gives A{x, y} and B{z}. Files that come before any
        /// folder are dropped, because the collection is still null. A folder whose name already
        /// exists is not added and does not open a new collection, so the files after it join the
        /// previous folder.
        /// </summary>
        private List<Models.JQX_QueryDropDown.ComboTreeQueryFolderTreeViewItem> GetRulesetComboTreeViewItems(List<Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline> operationResult)
        {
            DebugLogger.LogEnd(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            int lCurrentQueryCount = 0;
            Models.JQX_QueryDropDown.ComboTreeQueryFolderTreeViewItem rootNode;
            Models.JQX_QueryDropDown.WIQueryFolderCollection lWIQueryFolderCollection = new Models.JQX_QueryDropDown.WIQueryFolderCollection();
            Models.JQX_QueryDropDown.WIQueryItemCollection lWIQueryItemCollection = null;
            Models.JQX_QueryDropDown.WIQueryItem wiFileItem;
            foreach (var eJQXItemInfoReuseBaseline in operationResult)
            {
                #region Storing data to Query Folder and Query Item Collection
                if (eJQXItemInfoReuseBaseline.value == "IsFolder")
                {
                    Models.JQX_QueryDropDown.WIQueryFolder wiQueryFolder;
                    wiQueryFolder = new Models.JQX_QueryDropDown.WIQueryFolder();

                    if (eJQXItemInfoReuseBaseline.value == "IsFolder")
                    {
                        // The name check keeps one folder per name; only a new name gets a fresh
                        // collection, which later file items are added to.
                        if (!lWIQueryFolderCollection.FindAll(w => w.Name == eJQXItemInfoReuseBaseline.text).Any())
                        {
                            lWIQueryItemCollection = new Models.JQX_QueryDropDown.WIQueryItemCollection();
                            wiQueryFolder.Queries = lWIQueryItemCollection;
                            lWIQueryFolderCollection.Add(wiQueryFolder);
                        }
                    }

                    // These properties are set after the Add, which is fine because the list holds
                    // a reference to this same object.
                    wiQueryFolder.Name = eJQXItemInfoReuseBaseline.text;
                    wiQueryFolder.id = eJQXItemInfoReuseBaseline.id;
                    wiQueryFolder.SubFolders = null;
                    wiQueryFolder.hasChildren = true;
                }
                else if (eJQXItemInfoReuseBaseline.value == "IsFile" && lWIQueryItemCollection != null)
                {
                    wiFileItem = new Models.JQX_QueryDropDown.WIQueryItem
                    {
                        Name = eJQXItemInfoReuseBaseline.text,
                        QueryText = "",
                        id = eJQXItemInfoReuseBaseline.id,
                        hasChildren = false
                    };
                    lWIQueryItemCollection.Add(wiFileItem);
                }
                #endregion
            }
            // The counter is passed by reference starting at zero, with -1 and a new empty root
            // node, so each call builds its numbering from scratch.
            lCurrentQueryCount = 0;
            rootNode = new Models.JQX_QueryDropDown.ComboTreeQueryFolderTreeViewItem();
            List<Models.JQX_QueryDropDown.ComboTreeQueryFolderTreeViewItem> comboItemsCollection = GetQueryFolderEjTreeGridViewItemCollection(lWIQueryFolderCollection, ref lCurrentQueryCount, -1, rootNode);
            DebugLogger.LogEnd(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return comboItemsCollection;
        }

        /// <summary>
        /// Fetches the ruleset configuration for the given file type and converts it into flat tree
        /// items. Any failure, including one raised while waiting on the task, which arrives
        /// wrapped in an AggregateException, is logged. In that case an empty list is returned,
        /// because items is only replaced after both steps succeed.
        /// </summary>
        public List<Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline> GetWordImportRuleSetsCore(FileType fileType)
        {
            DebugLogger.LogStart("CommonController", "GetWordImportRuleSetsCore");

            WordImportRuleset reportConfiguration = new WordImportRuleset();
            List<Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline> items = new List<Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline>();

            try
            {
                // .Result blocks the request thread until the service call completes.
                reportConfiguration = GetWordImportRuleSetsFromService(fileType).Result;
                items = GetJQXModelForRuleSets(reportConfiguration, fileType);

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("CommonController", "GetWordImportRuleSetsCore");

            return items;
        }

        /// <summary>
        /// Builds the flat item list: first the "Default" folder with id "-1" from
        /// DefaultRulesetFile, then one folder per FileType name from RulesetFiles, each given its
        /// position in the reordered list as its id.
        /// </summary>
        private List<Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline> GetJQXModelForRuleSets(WordImportRuleset reportConfiguration, FileType fileType)
        {
            //Data for Generating tree
            DebugLogger.LogDebug("CommonController.GetAllJQXModelForXmlReportParts(): Start");
            List<Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline> items = new List<Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline>();
            // Names are sorted alphabetically, and then the requested type is moved to the front.
            // For example, sorted names X, Y, Z with fileType Y become Y, X, Z, so the requested
            // type's folder gets id "0".
            List<string> fileTypes = Enum.GetNames(typeof(FileType)).ToList();
            fileTypes.Sort();
            // The match uses Contains, so the removed entry is the first sorted name that includes
            // the requested name as a substring. The requested name itself is then inserted at
            // position 0.
            var index = fileTypes.FindIndex(x => x.Contains(fileType.ToString()));
            if (index > -1)
            {
                fileTypes.RemoveAt(index);
                fileTypes.Insert(0, fileType.ToString());
            }

            List<Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline> newItems = null;

            string wordDefaultRulesetFolderPath = CommonUtility.GetWordImportRulesetDefaultFolderPath(fileType);
            newItems = CreateJqxItemForWordImportRuleSetFolder("-1", "Default", wordDefaultRulesetFolderPath, null, reportConfiguration.DefaultRulesetFile);
            if (newItems != null && newItems.Count > 0)
                items.AddRange(newItems);

            for (int i = 0; i < fileTypes.Count; i++)
            {
                FileType fileTypeEnum;
                // TryParse skips any name that does not parse back to a FileType.
                if (Enum.TryParse(fileTypes[i], out fileTypeEnum))
                {
                    string rootFolderPath = CommonUtility.GetWordImportRuleSetFolderPath(fileTypeEnum);
                    string rootFolderName = CommonUtility.GetWordImportModuleSpecificFolderName(fileTypeEnum);
                    string componentName = UIUtility.GetComponentNameByFileType(fileTypeEnum);

                    newItems = CreateJqxItemForWordImportRuleSetFolder(i.ToString(), rootFolderName, rootFolderPath, componentName, reportConfiguration.RulesetFiles);
                    if (newItems != null && newItems.Count > 0)
                        items.AddRange(newItems);
                }

            }

            DebugLogger.LogDebug("CommonController.GetAllJQXModelForXmlReportParts(): End");
            return items;
        }


        /// <summary>
        /// Maps a component name to a FileType and returns the ruleset combo tree as JSON. An empty
        /// component gets an explicit error. A component with no mapped file type falls through to
        /// a failure reply with an empty message. Enum.Parse throws for a name that is not a
        /// FileType member, and the catch turns that into a failure reply carrying the exception
        /// message.
        /// </summary>
        public JsonResult GetWordImportRuleSets(string component)
        {
            DebugLogger.LogStart(GetType().Name, "CommonController.GetWordImportRuleSets(): Start");
            try
            {
                if (string.IsNullOrEmpty(component))
                {
                    return Json(new { status = "failed", errorMessage = "Invalid component name." });
                }
                var enumFileType = UIUtility.GetFileTypesByComponent(component);
                if (!string.IsNullOrEmpty(enumFileType))
                {
                    FileType fileType = (FileType)Enum.Parse(typeof(FileType), enumFileType);
                    //Get ruleset for render designer control
                    List<Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline> items = GetWordImportRuleSetsCore(fileType);
                    List<Models.JQX_QueryDropDown.ComboTreeQueryFolderTreeViewItem> comboTree = GetRulesetComboTreeViewItems(items);
                    var jsonResult = Json(comboTree, JsonRequestBehavior.AllowGet);
                    // Raises the serializer's length limit to the maximum, so a large ruleset tree
                    // is not rejected by JavaScriptSerializer's default cap.
                    jsonResult.MaxJsonLength = int.MaxValue;
                    DebugLogger.LogEnd(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                    return jsonResult;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return Json(new { status = "failed", errorMessage = ex.Message });
            }
            DebugLogger.LogEnd(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return Json(new { status = "failed", errorMessage = "" });
        }

        /// <summary>
        /// Renders the Word import dialog partial view for the given container. The
        /// ShowRulesetDesignerTab app setting is passed through as a raw string, which is null when
        /// the key is absent, so the view decides how to read it.
        /// </summary>
        public ActionResult WordImportDialog(string containerId)
        {
            DebugLogger.LogDebug("CommonController.DiscoverPanel(): Start");

            ViewBag.ContainerId = containerId;

            string enableRulesetDesignerTabSetting = WebConfigurationManager.AppSettings["SmartDoc.WordImport.ShowRulesetDesignerTab"];
            ViewBag.ShowRulesetDesignerTab = enableRulesetDesignerTabSetting;

            DebugLogger.LogDebug("CommonController.DiscoverPanel(): End");

            return PartialView("WordImportDialog");
        }
        #region Word Import Plugin
        /// <summary>
        /// Renders the plugin variant of the dialog, which receives only the container id.
        /// </summary>
        public ActionResult WordImportDialogPlugin(string containerId)
        {
            DebugLogger.LogDebug("CommonController.DiscoverPanel(): Start");
            ViewBag.ContainerId = containerId;
            DebugLogger.LogDebug("CommonController.DiscoverPanel(): End");
            return PartialView("WordImportDialogPlugin");

        }

        #endregion
        /// <summary>
        /// Asks the service to delete a ruleset file by name and returns {data, isError, error} as
        /// text/plain JSON. An empty name is rejected before any request is made. Exceptions,
        /// including timeouts after the ten-minute limit, are reported through ExceptionHelper.
        /// </summary>
        public JsonResult DeleteRulesetFile(string fileName)
        {
            DebugLogger.LogDebug("CommonController.DeleteRulesetFile(): Start");
            string errorMessage = string.Empty;
            bool isError = false;
            RulesetDeleteFileInfo responseData = new RulesetDeleteFileInfo();
            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                UploadFile data = new UploadFile();
                data.FileName = fileName;
                if (!string.IsNullOrEmpty(data.FileName))
                {
                    Uri uri = new Uri(serviceAddress + "/Services/WordImportService.svc/deleterulesetfile");

                    using (HttpClient client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(serviceAddress);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                        client.Timeout = new TimeSpan(0, 10, 0);
                        var URI = serviceAddress + "/Services/WordImportService.svc/deleterulesetfile";
                        var serializedObject = CommonUtility.Serialize(data);
                        var content = new StringContent(serializedObject, Encoding.UTF8);
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        HttpResponseMessage response = client.PostAsync(URI, content).Result;
                        if (response.IsSuccessStatusCode)
                        {
                            // ReadAsAsync parses the body with the formatters from
                            // System.Net.Http.Formatting, here into RulesetDeleteFileInfo.
                            responseData = response.Content.ReadAsAsync<RulesetDeleteFileInfo>().Result;
                        }
                        else
                        {
                            isError = true;
                            // On a non-success status the body is read as ExceptionDetails and
                            // kept in the shared mLastExceptionOccured field. If it parses to
                            // null, a fixed message is used instead.
                            mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                            if (mLastExceptionOccured == null)
                            {
                                errorMessage = "Unable to delete file.";
                            }
                            else
                            {
                                errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                                DebugLogger.LogError(mLastExceptionOccured.Details);
                            }
                        }

                    }
                }
                else
                {
                    isError = true;
                    errorMessage = "File name is invalid.";
                }
            }
            catch (Exception ex)
            {
                errorMessage = ExceptionHelper.ReportException(ex);
                isError = true;
            }
            DebugLogger.LogDebug("CommonController.DeleteRulesetFile(): End");
            return Json(new { data = responseData, isError = isError ? true : false, error = errorMessage }, "text/plain", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Same request pattern as DeleteRulesetFile, but it posts the old and new names to
        /// renamerulesetfile. Both names must be non-empty, otherwise the reply says the path is
        /// invalid without calling the service.
        /// </summary>
        public JsonResult RenameRulesetFile(string oldFileName, string newFileName)
        {
            DebugLogger.LogDebug("CommonController.RenameRulesetFile(): Start");
            string errorMessage = string.Empty;
            bool isError = false;
            RulesetRenameFileInfo responseData = new RulesetRenameFileInfo();
            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                RenameFile data = new RenameFile();
                data.OldFileName = oldFileName;
                data.NewFileName = newFileName;
                if (!string.IsNullOrEmpty(data.OldFileName) && !string.IsNullOrEmpty(data.NewFileName))
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(serviceAddress);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                        client.Timeout = new TimeSpan(0, 10, 0);
                        var URI = serviceAddress + "/Services/WordImportService.svc/renamerulesetfile";
                        var serializedObject = CommonUtility.Serialize<RenameFile>(data);
                        var content = new StringContent(serializedObject, Encoding.UTF8);
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        HttpResponseMessage response = client.PostAsync(URI, content).Result;
                        if (response.IsSuccessStatusCode)
                        {
                            responseData = response.Content.ReadAsAsync<RulesetRenameFileInfo>().Result;
                        }
                        else
                        {
                            isError = true;
                            mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                            if (mLastExceptionOccured == null)
                            {
                                errorMessage = "Unable to rename file.";
                            }
                            else
                            {
                                errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                                DebugLogger.LogError(mLastExceptionOccured.Details);
                            }
                        }
                    }

                }
                else
                {
                    isError = true;
                    errorMessage = "File path is invalid.";
                }
            }
            catch (Exception ex)
            {
                errorMessage = ExceptionHelper.ReportException(ex);
                isError = true;
            }
            DebugLogger.LogDebug("CommonController.RenameRulesetFile(): End");
            return Json(new { data = responseData, isError = isError ? true : false, error = errorMessage }, "text/plain", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Converts the posted ruleset text to UTF-8 bytes and hands them to SaveRulesetFile. A
        /// null fileData makes GetBytes throw ArgumentNullException, which lands in the catch.
        /// Exceptions thrown inside SaveRulesetFile, such as a WebException for an error status,
        /// are also turned into the error reply here.
        /// </summary>
        public JsonResult SaveRuleset(string fileName, string fileData)
        {
            DebugLogger.LogDebug("CommonController.SaveRuleset(): Start");
            string errorMessage = string.Empty;
            bool isError = false;
            RulesetUploadFileInfo responseData = new RulesetUploadFileInfo();
            try
            {
                byte[] fileDataInByte = Encoding.UTF8.GetBytes(fileData);
                var resultData = SaveRulesetFile(fileName, fileDataInByte);
                DebugLogger.LogDebug("CommonController.SaveRuleset: End");
                return resultData;
            }
            catch (Exception ex)
            {
                errorMessage = ExceptionHelper.ReportException(ex);
                isError = true;
            }
            DebugLogger.LogDebug("CommonController.SaveRuleset: End");
            return Json(new { data = responseData, isError = isError ? true : false, error = errorMessage }, "text/plain", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Uploads ruleset bytes to uploadrulesetfile through HttpWebRequest with default network
        /// credentials and a 600000 ms (ten-minute) timeout. The JSON reply is deserialized into
        /// RulesetUploadFileInfo, whose FileName is then replaced before it goes to the browser.
        /// </summary>
        private JsonResult SaveRulesetFile(string fileName, byte[] fileDataInByte)
        {
            DebugLogger.LogDebug("CommonController.SaveRulesetFile: Start");
            RulesetUploadFileInfo responseData = new RulesetUploadFileInfo();
            string errorMessage = string.Empty;
            bool isError = false;
            string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
            UploadFile data = new UploadFile();
            data.FileName = fileName;
            data.FileData = fileDataInByte;
            // This check only rejects null data. A zero-length array still passes and is uploaded.
            if (data.FileData != null)
            {
                Uri uri = new Uri(serviceAddress + "/Services/WordImportService.svc/uploadrulesetfile");

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpRequest.ContentType = "application/json";
                httpRequest.Method = "POST";
                httpRequest.Credentials = CredentialCache.DefaultNetworkCredentials;
                httpRequest.Timeout = 600000;
                httpRequest.Headers.Add("tokenkey", TokenKey);
                var serializedObject = CommonUtility.Serialize(data);

                using (Stream request = httpRequest.GetRequestStream())
                {
                    // The serialized JSON is written as UTF-16 bytes (Encoding.Unicode), and the
                    // fileDataInByte variable is reused as the body buffer.
                    fileDataInByte = Encoding.Unicode.GetBytes(serializedObject);
                    request.Write(fileDataInByte, 0, fileDataInByte.Length);
                }

                // HttpWebRequest.GetResponse throws a WebException for error status codes, so the
                // else branch below only sees non-200 responses that do not throw.
                using (var httpResponse = httpRequest.GetResponse() as HttpWebResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream response = httpResponse.GetResponseStream())
                        {
                            StreamReader jsonResponse = new StreamReader(response);
                            responseData = CommonUtility.Deserialize<RulesetUploadFileInfo>(jsonResponse.ReadToEnd());
                            // The returned file name is replaced by the output of
                            // CommonUtility.EncryptString with the fixed arguments shown, then
                            // passed through ToBase64UrlEncode.
                            responseData.FileName = ToBase64UrlEncode(CommonUtility.EncryptString(responseData.FileName, "<passphrase>", "<salt>", "MD5", 3, "<init-vector-16>", 256));
                        }
                    }
                    else
                    {
                        isError = true;
                        // Unlike delete and rename, this branch does not read the response body,
                        // so it reports whatever mLastExceptionOccured already holds, or the fixed
                        // message when that field is null.
                        if (mLastExceptionOccured == null)
                        {
                            errorMessage = "Unable to upload file.";
                        }
                        else
                        {
                            errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            else
            {
                isError = true;
                errorMessage = "The selected file is empty.";
            }
            DebugLogger.LogDebug("CommonController.SaveRulesetFile: End");
            return Json(new { data = responseData, isError = isError ? true : false, error = errorMessage }, "text/plain", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Copies the posted Word file into memory, writes it to the temp folder, keeps the name
        /// and bytes in session, and posts a JSON request to uploadfile. The request carries the
        /// file name and temp path, not the file bytes. The temp file is deleted once the response
        /// has been handled. A 200 reply is wrapped in a Success OperationResult holding the
        /// deserialized WordImportOutput.
        /// </summary>
        private OperationResult UploadFileThroughService(HttpPostedFileBase file)
        {
            DebugLogger.LogDebug("CommonController.UploadFileThroughService(): Start");
            WordImportOutput responseData = new WordImportOutput();
            OperationResult operationResult = null;
            string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
            // The name is stripped of any client path and lower-cased, so "C:\Docs\Report.DOCX"
            // becomes "report.docx".
            string fileName = Path.GetFileName(file.FileName).ToLower();
            UploadFile data = new UploadFile();
            data.FileName = fileName;
            byte[] dataStream = null;
            using (MemoryStream target = new MemoryStream())
            {
                file.InputStream.CopyTo(target);
                dataStream = target.ToArray();
            }
            string filePath = Path.GetTempPath();
            // A 32-hex-digit GUID ("N" format) prefix keeps concurrent uploads of the same name
            // from colliding, for example "<guid>_report.docx".
            data.FilePath = Path.Combine(filePath, Guid.NewGuid().ToString("N") + "_" + fileName);
            if (data.FilePath != null)
            {
                System.IO.File.WriteAllBytes(data.FilePath, dataStream);
                // Session keeps the original name and bytes, so later requests in the same session
                // can use the uploaded document without re-posting it.
                Session["WordImportFileName"] = fileName;
                Session["WordImportFile"] = dataStream;
                Uri uri = new Uri(serviceAddress + "/Services/WordImportService.svc/uploadfile");

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpRequest.ContentType = "application/json";
                httpRequest.Method = "POST";
                httpRequest.Credentials = CredentialCache.DefaultNetworkCredentials;
                httpRequest.Timeout = 600000;
                httpRequest.Headers.Add("tokenkey", TokenKey);
                var serializedObject = CommonUtility.Serialize(data);
                using (Stream request = httpRequest.GetRequestStream())
                {
                    // dataStream is reused here as the UTF-16 body buffer, replacing the file
                    // bytes, which are already on disk and in session.
                    dataStream = Encoding.Unicode.GetBytes(serializedObject);
                    request.Write(dataStream, 0, dataStream.Length);
                }

                using (var httpResponse = httpRequest.GetResponse() as HttpWebResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream response = httpResponse.GetResponseStream())
                        {
                            StreamReader jsonResponse = new StreamReader(response, Encoding.UTF8);
                            responseData = CommonUtility.Deserialize<WordImportOutput>(jsonResponse.ReadToEnd());
                        }
                        operationResult = new OperationResult(OperationStatusTypes.Success, responseData);
                    }
                    else
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Failed, "Unable to Apply License File");
                    }
                }
            }
            else
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, "The selected file is empty");
                DebugLogger.LogDebug("CommonController.UploadFileThroughService: End");
                CommonUtility.DeleteFile(data.FilePath);
                return operationResult;
            }
            DebugLogger.LogDebug("CommonController.UploadFileThroughService: End");
            CommonUtility.DeleteFile(data.FilePath);
            return operationResult;
        }

        /// <summary>
        /// Entry point for the Word document upload. It requires a logged-in user, takes only the
        /// first posted file, checks its extension and size, and returns the service's output on
        /// success. The reply shapes differ: the early rejections send IsError as a boolean, while
        /// the closing reply sends "true" or "false" as strings. Id is always -1.
        /// </summary>
        public ActionResult UploadFile(IEnumerable<HttpPostedFileBase> file, string uiGuid)
        {
            DebugLogger.LogDebug("CommonController.UploadFile: Start");
            string errorMessage = string.Empty;
            bool isError = false;
            int documentId = -1;
            OperationResult response = null;
            // Add UI_GUID to the request.
            Request.Headers.Add(UI_GUID, uiGuid);

            // If UserName is null or empty, there is no active session
            if (string.IsNullOrEmpty(UserName))
            {
                return Json(new
                {
                    IsError = true,
                    ErrorDescription = "Session is not found. You are attempting to access the requested endpoint without authentication or an active session.",
                    Id = documentId
                });
            }

            // A null sequence, an empty one, or a null first element are all treated as no valid
            // file.
            if (file == null || file.Count() == 0 || file.FirstOrDefault() == null)
            {
                isError = true;
                errorMessage = "Selected file is invalid.";
            }
            else
            {
                // Get first file
                var uploadedFile = file.FirstOrDefault();
                // Path.GetExtension includes the dot and the value is lower-cased, so
                // "Report.DOCX" is checked as ".docx" against ALLOWED_WORD_IMPORT_FILE_EXTENSIONS.
                if (!ALLOWED_WORD_IMPORT_FILE_EXTENSIONS.Contains(Path.GetExtension(uploadedFile.FileName).ToLowerInvariant()))
                {
                    return Json(new
                    {
                        IsError = true,
                        ErrorDescription = "Selected file is not a valid Word document. Please select a file with one of the following extensions: "
                            + string.Join(", ", ALLOWED_WORD_IMPORT_FILE_EXTENSIONS),
                        Id = documentId
                    });
                }
                // Empty files are rejected here, before any temp file is written or any service
                // call is made.
                if (uploadedFile.ContentLength == 0)
                {
                    isError = true;
                    errorMessage = "Selected file size should be greater than 0.";
                }
                else
                {
                    try
                    {
                        response = UploadFileThroughService(uploadedFile);
                        if (response.OperationStatus == OperationStatusTypes.Success)
                        {
                            // On success the reply is response.Tag, the object the OperationResult
                            // was built with, rather than the error envelope. A Failed status
                            // without an exception falls through to the closing reply with isError
                            // still false and an empty message.
                            return Json(response.Tag, JsonRequestBehavior.AllowGet);
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMessage = ExceptionHelper.ReportException(ex);
                        isError = true;
                    }
                }
            }
            DebugLogger.LogDebug("CommonController.UploadResponseFile: End");
            return Json(new { IsError = isError ? "true" : "false", ErrorDescription = errorMessage, Id = documentId }, "text/plain", JsonRequestBehavior.AllowGet);
        }

        #endregion

        #endregion
    }
}
