/*
 * Drives the server side of the simulation editor: it renders the main and partial views, pulls
 * page files from a resource service into the user's Export folder, and keeps a folder-and-file
 * tree cached in session. Download and checkout each have a synchronous action that blocks on an
 * async task. That task sends the token and the work item id as headers and writes the response
 * body to disk; the checkout variants record the work item in session after success. The tree is
 * built by GetTreeData and stored under the "TreeData" session key when the isSyncfusion setting
 * is on and a folder path is given, and LoadSessionData, GetTreeDataCollection and Preview read
 * that cached copy. The remaining actions save images fetched from web addresses or decoded from
 * data URLs, render HTML to a base64 image, and pass custom data to a shared utility.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Simulation.Models;
using Newtonsoft.Json.Linq;
using Syncfusion.HtmlConverter;

namespace torneTo.Web.UI.Simulation.Controllers
{
    public partial class FormJSController : BaseController, IFileManagement, ICountableComponent, IJobManagement, ISmartReportGenerator
    {
        /// <summary>
        /// Appended to every non-Scenario page file saved to the export folder and echoed back in
        /// the returned url, so a page named "Login" becomes "Login.html"; it holds the same value
        /// as htmlFileExt.
        /// </summary>
        public const string NewFileName = ".html";
        public const string htmlFileExt = ".html";
        /// <summary>
        /// Scenario pages use this shorter extension instead, so "Login" of type Scenario is saved
        /// and returned as "Login.htm".
        /// </summary>
        public const string mHtmlScenarioFileExt = ".htm";
        /// <summary>
        /// Compared with exact, case-sensitive equality against the fileType request value; any
        /// other value, including "scenario", takes the .html path.
        /// </summary>
        public const string mScenarioFileType = "Scenario";

        public const string CONST_DOWNLOADFILES_ERROR_MESSAGE = "Unable to download files from TFS.";

        /// <summary>
        /// Pipe-separated tab key that is passed through GetTabIdentificationString when looking up
        /// this tab's stakeholder operations.
        /// </summary>
        private const string CONST_SIMULATION_TAB_STRING = "SIMULATION|Simulation|FormJS|BackLogs|ig-simulation-container|torneTo.Web.Simulation";
        private const string CONST_SIMULATION_DEFAULT_CUSTOMCONTROL_PATH = "~/Areas/Simulation/Content/FormJS/content/CustomControls.xml";

        /// <summary>
        /// Rebuilds the session tree only when a folder path is given; an empty path leaves
        /// whatever tree the session already holds.
        /// </summary>
        private void LoadSyncfusionSessionData(string userFolderPath)
        {
            if (userFolderPath != "")
            {
                Selectors selector = new Selectors();
                selector.Url = userFolderPath;
                // Both page extensions are listed so that Scenario (.htm) and other (.html) pages
                // appear in the tree, and the flat, non-hierarchy selection is passed on to
                // getScFolder.
                selector.Extension = new string[] { FormJSController.mHtmlScenarioFileExt, FormJSController.htmlFileExt };
                selector.IsHierArchy = false;
                // The collection wraps a single root folder item, which is why Preview looks at
                // index 0.
                ScItemCollection treeData = new ScItemCollection();
                treeData.Add(GetTreeData(selector));
                FolderAndFileTreeData = treeData;
            }
        }

        /// <summary>
        /// Passing an empty path means Index never rebuilds the tree; the page renders over
        /// whatever the session currently holds.
        /// </summary>
        public ActionResult Index()
        {
            this.LoadSessionData(string.Empty);
            return View("~/Areas/Simulation/Views/FormJS/Index.cshtml");
        }

        public ActionResult _SimulationPartialView(string features, string[] bingCredentials, bool isEmbed)
        {
            // Stored as the lowercase strings "true" or "false" rather than as a bool, so the view
            // can write the value straight into script.
            ViewData["IsSyncfusion"] = this.IsSyncfusion ? "true" : "false";
            // Null inputs become an empty string and an empty array, so the view never has to
            // null-check them.
            ViewData["FeatureList"] = (features == null) ? "" : features;
            ViewData["BingCredentials"] = (bingCredentials == null) ? new string[] { } : bingCredentials;
            ViewData["isEmbed"] = isEmbed;
            return View("~/Areas/Simulation/Views/FormJS/_SimulationPartialView.cshtml");
        }

        #region DownLoad Files & CheckOut : Web UI related Functionality

        /// <summary>
        /// Fetches a page from the resource service and writes it under the user's Export folder.
        /// The returned url holds only the file name plus extension, not the full path, so the
        /// client must resolve it against that folder.
        /// </summary>
        public async Task<JsonResult> DownloadPageFromTfsTask(string fileName, string wid, string fileType)
        {
            try
            {
                DebugLogger.LogDebug("FormJSController.DownloadPageFromTfsTask() :: Start");
                // Accepts only a bare file name: for "..\x" GetFileName returns "x", which differs
                // from the input, so the request is refused before any path is built.
                if (Path.GetFileName(fileName) != fileName)
                {
                    DebugLogger.LogDebug("FormJSController.DownloadPageFromTfsTask() :: End");
                    return Json(new { success = false, message = "Unable to open file.", isFileResult = false }, JsonRequestBehavior.AllowGet);
                }
                string downloadFileContent = string.Empty;
                string exportPath = string.Empty;
                // The Export folder is created on demand, and CreateDirectory also creates any
                // missing parent folders.
                exportPath = UserExportPath + @"\Export\";
                if (!Directory.Exists(exportPath))
                {
                    Directory.CreateDirectory(exportPath);
                }
                // Example: fileName "Login" with fileType "Scenario" gives UserExportPath +
                // "\Export\Login.htm"; any other type gives "\Export\Login.html".
                if (fileType == FormJSController.mScenarioFileType)
                {
                    exportPath = exportPath + fileName + FormJSController.mHtmlScenarioFileExt;
                }
                else
                {
                    exportPath = exportPath + fileName + FormJSController.NewFileName;
                }
                DebugLogger.LogDebug("Path to save the file is " + exportPath);
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(FormJSController.ServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The work item id travels in the resourcePath header and the token in
                    // tokenkey, while the query carries only the type; true.ToString() renders as
                    // "True".
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("resourcePath", wid);
                    // A request still running after ten minutes is cancelled and surfaces as an
                    // exception in the outer catch.
                    client.Timeout = new TimeSpan(0, 10, 0); // 10 minutes
                    string uri = FormJSController.ServiceAddress + @"/Services/ResourceService.svc/resources/getfile?" + "fileType=" + fileType + "&withWorkItem=" + (true.ToString());
                    // Result waits synchronously for the response; only the body read below is
                    // awaited.
                    HttpResponseMessage response = client.GetAsync(uri).Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        downloadFileContent = strResult;
                        // A stale copy is removed first, and a failed delete is ignored. The
                        // StreamWriter below still replaces the file's contents, because it opens
                        // the file in overwrite mode.
                        try
                        {
                            if (System.IO.File.Exists(exportPath))
                            {
                                System.IO.File.Delete(exportPath);
                            }
                        }
                        catch (Exception)
                        {

                        }
                        // The body is written unchanged, using the StreamWriter's default UTF-8
                        // encoding.
                        using (StreamWriter writer = new StreamWriter(exportPath))
                        {
                            writer.Write(downloadFileContent);
                            writer.Close();
                        }
                        DebugLogger.LogDebug("FormJSController.DownloadPageFromTfsTask() :: End");
                        // The reply repeats the same extension choice as the saved path, so the
                        // client asks for the file that was actually written.
                        if (fileType == FormJSController.mScenarioFileType)
                        {
                            return Json(new { success = true, url = $"{fileName}{FormJSController.mHtmlScenarioFileExt}" , isFileResult = true }, JsonRequestBehavior.AllowGet);
                        }
                        else
                        {
                            return Json(new { success = true, url = $"{fileName}{FormJSController.NewFileName}", isFileResult = true }, JsonRequestBehavior.AllowGet);
                        }
                    }
                    else
                    {
                        try
                        {
                            if (System.IO.File.Exists(exportPath))
                            {
                                System.IO.File.Delete(exportPath);
                            }
                        }
                        catch (Exception)
                        {

                        }
                        DebugLogger.LogDebug("FormJSController.DownloadPageFromTfsTask() :: End");
                        return Json(new { success = false, message = "Unable to download file from Tfs", isFileResult = false }, JsonRequestBehavior.AllowGet);
                    }
                }
            }
            catch (Exception ex)
            {
                // The text returned by ReportException is appended to the user-facing message
                // after a line break.
                string strPath = "";
                strPath = ExceptionHelper.ReportException(ex);
                DebugLogger.LogDebug("FormJSController.DownloadPageFromTfsTask() :: End");          
                return Json(new { success = false, message = "Unable to open file. \n" + strPath, isFileResult = false }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Follows the same flow as DownloadPageFromTfsTask but calls the service's edit operation,
        /// which takes the page type as "type" rather than "fileType". It then marks the work item
        /// as checked out in session once the file is written.
        /// </summary>
        public async Task<JsonResult> DownloadPageFromTfsAndCheckOutTask(string fileName, string wid, string fileType)
        {
            try
            {
                DebugLogger.LogDebug("FormJSController.DownloadPageFromTfsAndCheckOutTask() :: Start");
                if (Path.GetFileName(fileName) != fileName)
                {
                    DebugLogger.LogDebug("FormJSController.DownloadPageFromTfsAndCheckOutTask() :: End");
                    return Json(new { success = false, message = "Unable to open file.", isFileResult = false }, JsonRequestBehavior.AllowGet);
                }
                string downloadFileContent = string.Empty;
                string exportPath = string.Empty;
                exportPath = UserExportPath + @"\Export\";
                if (!Directory.Exists(exportPath))
                {
                    Directory.CreateDirectory(exportPath);
                }
                if (fileType == FormJSController.mScenarioFileType)
                {
                    exportPath = exportPath + fileName + FormJSController.mHtmlScenarioFileExt;
                }
                else
                {
                    exportPath = exportPath + fileName + FormJSController.NewFileName;
                }

                DebugLogger.LogDebug("Path to save the file is " + exportPath);
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(FormJSController.ServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("resourcePath", wid);
                    client.Timeout = new TimeSpan(0, 10, 0); // 10 minutes
                    string uri = FormJSController.ServiceAddress + @"/Services/ResourceService.svc/resources/filesops/edit?" + "type=" + fileType + "&withWorkItem=" + (true.ToString());
                    HttpResponseMessage response = client.GetAsync(uri).Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        downloadFileContent = strResult;
                        try
                        {
                            if (System.IO.File.Exists(exportPath))
                            {
                                System.IO.File.Delete(exportPath);
                            }
                        }
                        catch (Exception)
                        {

                        }
                        using (StreamWriter writer = new StreamWriter(exportPath))
                        {
                            writer.Write(downloadFileContent);
                            writer.Close();
                        }
                        // Runs only after the local file has been written, so a failed download or
                        // a failed write never records a checkout in session.
                        UpdateFileCheckOutInSession(wid);
                        DebugLogger.LogDebug("FormJSController.DownloadPageFromTfsAndCheckOutTask() :: End");
                        if (fileType == FormJSController.mScenarioFileType)
                        {
                            return Json(new { success = true, url = $"{fileName}{FormJSController.mHtmlScenarioFileExt}" , isFileResult = true }, JsonRequestBehavior.AllowGet);
                        }
                        else
                        {
                            return Json(new { success = true, url = $"{fileName}{FormJSController.NewFileName}", isFileResult = true }, JsonRequestBehavior.AllowGet);
                        }
                    }
                    else
                    {
                        try
                        {
                            if (System.IO.File.Exists(exportPath))
                            {
                                System.IO.File.Delete(exportPath);
                            }
                        }
                        catch (Exception)
                        {

                        }
                        DebugLogger.LogDebug("FormJSController.DownloadPageFromTfsAndCheckOutTask() :: End");
                        return Json(new { success = false, message = "Unable to download file from Tfs", isFileResult = false }, JsonRequestBehavior.AllowGet);
                    }
                }
            }
            catch (Exception ex)
            {
                string strPath = "";
                strPath = ExceptionHelper.ReportException(ex);
                DebugLogger.LogDebug("FormJSController.DownloadPageFromTfsAndCheckOutTask() :: End");
                return Json(new { success = false, message = "Unable to open file. \n" + strPath, isFileResult = false }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Asks the service to check out the work item's page; the page type comes from
        /// GetSimFileType rather than from the caller.
        /// </summary>
        public async Task<JsonResult> CheckOutPageFromTfsTask(string wid)
        {
            try
            {
                DebugLogger.LogDebug("FormJSController.CheckOutPageFromTfsTask() :: Start");
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(FormJSController.ServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("resourcePath", wid);
                    client.Timeout = new TimeSpan(0, 10, 0); // 10 minutes
                    string strType = GetSimFileType();
                    string uri = FormJSController.ServiceAddress + @"/Services/ResourceService.svc/resources/filesops/checkoutfile?" + "type=" + strType + "&withWorkItem=" + (true.ToString());
                    HttpResponseMessage response = client.GetAsync(uri).Result;
                    ExceptionDetails ex = null;
                    if (response.IsSuccessStatusCode)
                    {
                        // The success body is read as a bare boolean. A false value skips the
                        // session update and falls through to the generic failure reply after the
                        // using block.
                        var isSuccess = await response.Content.ReadAsAsync<bool>().ConfigureAwait(false);
                        DebugLogger.LogDebug("FormJSController.CheckOutPageFromTfsTask() :: End");
                        if (isSuccess)
                        {
                            UpdateFileCheckOutInSession(wid);
                            return Json(new { IsNewSimulation = true, success = true }, JsonRequestBehavior.AllowGet);
                        }
                    }
                    else
                    {
                        // On an error status the body is read as ExceptionDetails. When details
                        // are present they are logged and reported back; otherwise
                        // EnsureSuccessStatusCode throws and the outer catch builds the reply.
                        ex = await response.Content.ReadAsAsync<ExceptionDetails>().ConfigureAwait(false);
                        if (ex != null)
                        {
                            DebugLogger.LogError(ex.Details);
                            DebugLogger.LogDebug("FormJSController.CheckOutPageFromTfsTask() :: End");
                            return Json(new { success = false, message = ExceptionHelper.ReportException(ex), isFileResult = false }, JsonRequestBehavior.AllowGet);
                        }
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
            catch (Exception ex)
            {
                string strPath = "";
                strPath = ExceptionHelper.ReportException(ex);
                DebugLogger.LogDebug("FormJSController.CheckOutPageFromTfsTask() :: End");
                return Json(new { success = false, message = "Unable to CheckOut file. \n" + strPath, isFileResult = false }, JsonRequestBehavior.AllowGet);
            }
            DebugLogger.LogDebug("FormJSController.CheckOutPageFromTfsTask() :: End");
            // Reached when the service answered with a success status but returned false.
            return Json(new { success = false, message = "Unable to CheckeOut file.", isFileResult = false }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Synchronous entry point that refuses a null serverPath with a failure reply and
        /// otherwise blocks on CheckOutPageFromTfsTask for the given wid.
        /// </summary>
        public JsonResult CheckOutPageFromTfs(string serverPath, string wid)
        {
            DebugLogger.LogDebug("FormJSController.CheckOutPageFromTfs() :: Start");
            if (serverPath == null)
            {
                return Json(new { success = false, message = "Unable to CheckeOut file.", isFileResult = false }, JsonRequestBehavior.AllowGet);
            }
            try
            {
                DebugLogger.LogDebug("FormJSController.CheckOutPageFromTfs() :: End");
                // Blocking on Result wraps any task exception in an AggregateException, which the
                // catch below turns into a failure reply; the task itself already converts most
                // errors into JSON.
                return CheckOutPageFromTfsTask(wid).Result;
            }
            catch (Exception ex)
            {
                string strPath = "";
                strPath = ExceptionHelper.ReportException(ex);
                DebugLogger.LogDebug("FormJSController.CheckOutPageFromTfs() :: End");
                return Json(new
                {
                    success = false,
                    message = "Unable to CheckedOut file. \n" + strPath,
                    isFileResult = false
                }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// This action takes wid before fileName, while the task takes fileName first, so the call
        /// below swaps their order.
        /// </summary>
        public JsonResult DownloadPageFromTfs(string wid, string fileName, string serverPath, string fileType)
        {
            try
            {
                DebugLogger.LogDebug("FormJSController.DownloadPageFromTfs() :: Start");
                // Each open is recorded as an Application Insights event named "Open " plus the
                // file type, e.g. "Open Scenario", tagged with the simulation module name.
                MvcApplication.AppInsights.TrackEvent("Open " + fileType, new Dictionary<string, string> { { "Module", ComponentName.torneToWebSimulation.ToString() } }, null);
                DebugLogger.LogDebug("FormJSController.DownloadPageFromTfs() :: End");
                return DownloadPageFromTfsTask(fileName, wid, fileType).Result;
            }
            catch (Exception ex)
            {
                string strPath = "";
                strPath = ExceptionHelper.ReportException(ex);
                DebugLogger.LogDebug("FormJSController.DownloadPageFromTfs() :: End");
                return Json(new { success = false, message = "Unable to open file. \n" + strPath, isFileResult = false }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Checkout variant of DownloadPageFromTfs; it records no telemetry event and, like
        /// DownloadPageFromTfs, swaps wid and fileName when calling the task.
        /// </summary>
        public JsonResult DownloadPageFromTfsAndCheckOut(string wid, string fileName, string serverPath, string fileType)
        {
            try
            {
                DebugLogger.LogDebug("FormJSController.DownloadPageFromTfsAndCheckOut() :: End");
                return DownloadPageFromTfsAndCheckOutTask(fileName, wid, fileType).Result;
            }
            catch (Exception ex)
            {
                string strPath = "";
                strPath = ExceptionHelper.ReportException(ex);
                DebugLogger.LogDebug("FormJSController.DownloadPageFromTfsAndCheckOut() :: End");
                return Json(new { success = false, message = "Unable to open file. \n" + strPath, isFileResult = false }, JsonRequestBehavior.AllowGet);
            }
        }

        #endregion DownLoad Files & CheckOut : Web UI related Functionality

        /// <summary>
        /// Returns the session tree whether or not it was rebuilt, so the result can be null when
        /// no tree was ever stored.
        /// </summary>
        public JsonResult LoadSessionData(string userFolderPath = "")
        {
            if (this.IsSyncfusion)
            {
                LoadSyncfusionSessionData(userFolderPath);
            }

            // Without JsonRequestBehavior.AllowGet, MVC refuses this result for GET requests,
            // unlike most of the actions here.
            return Json(FolderAndFileTreeData);
        }

        public Boolean IsSyncfusion
        {
            // Convert.ToBoolean returns false for a missing setting, accepts "true" in any letter
            // case, and throws FormatException for any text other than true or false.
            get { return Convert.ToBoolean(ConfigurationManager.AppSettings["isSyncfusion"]); }
        }

        /// <summary>
        /// Session-backed cache of the folder-and-file tree under the "TreeData" key. It is written
        /// by LoadSyncfusionSessionData and read by LoadSessionData, GetTreeDataCollection and
        /// Preview; the as-cast yields null when the key is missing or holds another type.
        /// </summary>
        public ScItemCollection FolderAndFileTreeData
        {
            get
            {
                return Session["TreeData"] as ScItemCollection;
            }

            set
            {
                Session["TreeData"] = value;
            }
        }

        public ActionResult GetTreeDataCollection()
        {
            var jsonResult = Json(FolderAndFileTreeData, JsonRequestBehavior.AllowGet);
            // The raised limit goes along with the result into JsonSerialize, whose text is
            // returned as raw content rather than as a JsonResult.
            jsonResult.MaxJsonLength = int.MaxValue;

            string jsonValue = JsonSerialize(jsonResult);
            return Content(jsonValue);
        }

        /// <summary>
        /// Builds the preview model from the session tree: when a tree exists, one Files entry
        /// carries the user's location, the selected relative path and the whole tree as JSON.
        /// </summary>
        public ActionResult Preview(string filePath, string userLocation)
        {
            try
            {
                DebugLogger.LogDebug("FormJSController.Preview() :: Start");
                DebugLogger.LogDebug("FormJSController.Preview() :: Path is " + filePath);
                // When the tree is missing or its first item is null, the view is rendered without
                // a model.
                if (FolderAndFileTreeData != null && FolderAndFileTreeData[0] != null)
                {
                    List<Files> fileList = new List<Files>();
                    Files file = new Files();
                    file.LocalServerPath = userLocation;
                    file.IsSyncfusion = this.IsSyncfusion;
                    file.SelectedFileRelServerPath = filePath;
                    var jsonResult = Json(FolderAndFileTreeData, JsonRequestBehavior.AllowGet);
                    jsonResult.MaxJsonLength = int.MaxValue;
                    file.FileJsonList = jsonResult;

                    fileList.Add(file);
                    DebugLogger.LogDebug("FormJSController.Preview() :: End");
                    return View("~/Areas/Simulation/Views/FormJS/Preview.cshtml", fileList.AsEnumerable().ToList());
                }
                else
                {
                    DebugLogger.LogDebug("FormJSController.Preview() :: End");
                    return View("~/Areas/Simulation/Views/FormJS/Preview.cshtml");
                }
            }
            catch (Exception ex)
            {
                // On error the action returns the view resolved by action-name convention with an
                // empty list as its model, not the explicit Preview path used above.
                DebugLogger.LogError(ex, "FormJSController.Preview() :: End With Error");
                return View(new List<Files>());
            }
        }

        public ActionResult PlaceHolderTop()
        {
            return PartialView("~/Areas/Simulation/Views/FormJS/PlaceHolderTop.cshtml");
        }

        public ActionResult PlaceHolderBottom()
        {
            return PartialView("~/Areas/Simulation/Views/FormJS/PlaceHolderBottom.cshtml");
        }

        /// <summary>
        /// Downloads the image named by webUrl into each folder listed in serverUrl and returns the
        /// GetImageObjAsString result for the last one saved. Errors are logged, and whatever
        /// string was built so far, possibly empty, is returned.
        /// </summary>
        [HttpPost]
        public ActionResult SaveFilesFromWeb(string[] serverUrl, string webUrl, string fileName, string fileUrl, string type, Boolean removeEscapeChar)
        {
            string strImgString = "";
            string fileExtention = "";
            // The shared escape list is extended with "%", ":" and "|" for this call before it is
            // applied to the file name.
            List<string> escapeChars = utility.getEscapeCharsList();
            escapeChars.Add("%");
            escapeChars.Add(":");
            escapeChars.Add("|");
            DebugLogger.LogDebug("FormJSController.SaveFilesFromWeb() :: Start");
            try
            {
                for (int count = 0; count < serverUrl.Length; count++)
                {
                    string serverPath = serverUrl[count];
                    // Only the "image" type does any work; other types loop without saving
                    // anything and return an empty string.
                    if (type == "image")
                    {
                        System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(webUrl);
                        req.UserAgent = ".NET Framework Test Client";
                        req.Accept = "text/html";
                        serverPath = GetPath(serverPath);
                        Uri myUri = new Uri(webUrl);
                        // The name is derived from webUrl's path on every pass, so for images the
                        // fileName parameter is always replaced.
                        fileName = Path.GetFileName(myUri.LocalPath);
                        // With removeEscapeChar set, every character in the extended list is
                        // stripped; otherwise only percent signs are removed, so "my%20logo.png"
                        // becomes "my20logo.png".
                        if (removeEscapeChar)
                        {
                            fileName = utility.removeEscapingChars(fileName, escapeChars);
                        }
                        else
                        {
                            fileName = fileName.Replace("%", "");
                        }
                        if (!Directory.Exists(serverPath))
                        {
                            Directory.CreateDirectory(serverPath);
                        }
                        // While the name is taken, "_copy" is inserted before the extension:
                        // "logo.png" becomes "logo_copy.png", then "logo_copy_copy.png". When the
                        // URL path has no extension, ".png" is used as the new one.
                        while (System.IO.File.Exists(Path.Combine(serverPath, fileName)))
                        {

                            if (Path.HasExtension(myUri.LocalPath))
                            {
                                fileExtention = Path.GetExtension(fileName);
                            }
                            else
                            {
                                fileExtention = ".png";
                            }
                            fileName = fileName.Substring(0, fileName.LastIndexOf(".", StringComparison.CurrentCulture)) + "_copy" + fileExtention;
                        }
                        try
                        {
                            // The address check runs before any request goes out, and a rejected
                            // webUrl is thrown as a WebException so that the fallback below can
                            // try fileUrl.
                            if (!IsWebAddressToFetch(webUrl))
                            {
                                throw new System.Net.WebException("Not an address to fetch: " + webUrl);
                            }
                            using (System.Net.WebResponse response = req.GetResponse())
                            using (Image img = Image.FromStream(response.GetResponseStream()))
                            {
                                img.Save(Path.Combine(serverPath, fileName));
                                strImgString = GetImageObjAsString(serverPath, fileName, Path.GetExtension(fileName));
                            }
                        }
                        catch
                        {
                            // The fallback uses fileUrl only when it also passes the check;
                            // otherwise the original error is rethrown to the outer catch, which
                            // logs it.
                            if (!IsWebAddressToFetch(fileUrl))
                            {
                                throw;
                            }
                            req = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(fileUrl);
                            req.UserAgent = ".NET Framework Test Client";
                            req.Accept = "text/html";
                            using (System.Net.WebResponse response = req.GetResponse())
                            using (Image img = Image.FromStream(response.GetResponseStream()))
                            {
                                img.Save(Path.Combine(serverPath, fileName));
                                strImgString = GetImageObjAsString(serverPath, fileName, Path.GetExtension(fileName));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "FormJSController.SaveFilesFromWeb() :: Exception occured");
            }
            DebugLogger.LogDebug("FormJSController.SaveFilesFromWeb() :: End");
            return Content(strImgString);
        }

        /// <summary>
        /// Decodes a base64 data URL and saves it as an image named fileName plus extention under
        /// the folder that GetPath resolves from serverUrl; the reply echoes fileName as success.
        /// </summary>
        [HttpPost]
        public ActionResult SaveDiagramAsImage(string serverUrl, string dataUrl, string fileName, string extention)
        {
            string imageFileName = fileName + extention;
            // Examples: "diagram" + ".png" passes, while "..\diagram" + ".png" fails because
            // GetFileName drops the folder part, and "." or "  " fails the trim test. An invalid
            // name throws ArgumentException instead of returning a JSON failure.
            if (string.IsNullOrEmpty(imageFileName) || Path.GetFileName(imageFileName) != imageFileName
                || imageFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                || imageFileName.Trim().Trim('.').Length == 0)
            {
                throw new ArgumentException("Invalid image file name.", nameof(fileName));
            }

            string serverPath = GetPath(serverUrl);

            if (!Directory.Exists(serverPath))
            {
                Directory.CreateDirectory(serverPath);
            }

            // For "data:image/png;base64,AAA…" the type group captures "png;base64" and the data
            // group takes everything after the first comma. A non-matching string yields empty
            // data, which Image.FromStream then rejects with an exception.
            MemoryStream stream = new MemoryStream(Convert.FromBase64String(Regex.Match(dataUrl, "data:image/(?<type>.+?),(?<data>.+)").Groups["data"].Value));

            using (Image image = Image.FromStream(stream))
            {
                // The path is plain concatenation with no separator added, so the file lands
                // inside the folder only when GetPath's result ends with a separator.
                image.Save(serverPath + fileName + extention);
            }

            return Json(new { success = fileName });
        }

        /// <summary>
        /// Compares the lowercased extension by suffix: "Photo.JPEG" gives ".jpeg" and returns
        /// true, while "notes.txt" returns false.
        /// </summary>
        public bool isImageFile(string fileName)
        {
            string extension = Path.GetExtension(fileName).ToLower();
            return extension.EndsWith("jpg") || extension.EndsWith("bmp") || extension.EndsWith("gif") || extension.EndsWith("png") || extension.EndsWith("jpeg");
        }

        /// <summary>
        /// Recursively turns a folder into a JSON object holding its name, its child folders and
        /// its matching file names. Extensions must be given in lowercase with the dot, e.g.
        /// ".png", and an entry of "*" lists every file.
        /// </summary>
        private JToken GetDirectory(DirectoryInfo directory, string[] extensions)
        {
            return JToken.FromObject(new
            {
                name = directory.Name,
                directories = directory.EnumerateDirectories().Select(x => GetDirectory(x, extensions)).ToList(),
                files =
                    directory.GetFiles().Where(x => extensions.Contains(x.Extension.ToLower()) || extensions.Contains("*")).Select(x => x.Name).ToList(),
            });
        }

        /// <summary>
        /// Passes each entry's Required value to the utility, skipping entries whose Required is
        /// null, and replies with an empty JSON object.
        /// </summary>
        public JsonResult UpdateRequiredCustomData(List<CustomData> CustomDataValues)
        {
            for (int i = 0; i < CustomDataValues.Count; i++)
            {
                if (CustomDataValues[i].Required != null)
                {
                    utility.UpdateRequiredCustomData(CustomDataValues[i].Required, "");
                }
            }
            return Json(new { });
        }

        public ActionResult CopyCustomData(List<CustomData> CustomDataValues)
        {
            // Hands the whole list to the utility with an empty second argument and replies with
            // empty content.
            utility.CopyCustomData(CustomDataValues, "");
            return Content("");
        }

        /// <summary>
        /// Renders HTML to an image with the WebKit engine and returns it as a base64 data URI
        /// string in the result field.
        /// </summary>
        public JsonResult ConvertHtmlToImage(string htmlText, int width, int height)
        {
            // Leading slashes are dropped from these app-rooted paths so they resolve against
            // basePath, the application root; for example, "/Scripts/a.js" becomes "Scripts/a.js".
            htmlText = htmlText.Replace("/Areas", "Areas").Replace("/Content/Syncfusion", "Content/Syncfusion").Replace("/Scripts", "Scripts");
            HtmlToPdfConverter htmlConverter = new HtmlToPdfConverter(Syncfusion.HtmlConverter.HtmlRenderingEngine.WebKit);

            // The WebKit binaries are loaded from the app's QtBinaries folder, and width and
            // height set the viewport the page is laid out in.
            WebKitConverterSettings settings = new WebKitConverterSettings();
            //Set WebKit path
            settings.WebKitPath = HttpContext.Server.MapPath("~/QtBinaries/");
            //Set WebKit viewport preferred width and height
            settings.WebKitViewPort = new Size(width, height);

            htmlConverter.ConverterSettings = settings;

            string basePath = HttpContext.Server.MapPath("~/");

            //Convert HTML to image
            Image imge = htmlConverter.ConvertToImage(htmlText, basePath)[0];
            // Only the first image returned by the converter is used.
            string imageString = "";

            // The image is encoded into memory and converted to Base64 without being written to
            // disk.
            using (var m = new MemoryStream())
            {
                imge.Save(m, imge.RawFormat);
                byte[] imageBytes = m.ToArray();

                // Convert byte[] to Base64 String
                imageString = "data:image/png;base64," + Convert.ToBase64String(imageBytes);
            }
            return Json(new { result = imageString });


        }

        /// <summary>
        /// Lists the names of top-level files in the folder that GetPath resolves from url whose
        /// lowercased extension is in extensions. It returns null, not an empty list, when the
        /// folder is missing or url is empty, and unlike GetDirectory it has no "*" wildcard.
        /// </summary>
        public List<string> GetFilesFromUrl(string url, string[] extensions)
        {
            List<string> fileList = null;
            string imgPath = GetPath(url);
            if (Directory.Exists(imgPath) && url != null && url != "")
            {
                DirectoryInfo dirinfo = new DirectoryInfo(imgPath);
                fileList = dirinfo.GetFiles().Where(f => extensions.Contains(f.Extension.ToLower())).Select(x => x.Name).ToList();
            }
            return fileList;
        }

        /// <summary>
        /// Resolves the selector's relative url to a folder, creating the folder if absent so the
        /// tree always has a root. It then lets getScFolder fill the root in using the selector's
        /// extensions, hierarchy flag and absolute-path flag.
        /// </summary>
        private ScFolderItem GetTreeData(Selectors selector)
        {
            string strPath = GetPath(selector.Url);
            if (!Directory.Exists(strPath))
            {
                Directory.CreateDirectory(strPath);
            }

            DirectoryInfo p = new DirectoryInfo(strPath);

            ScFolderItem workItemFolder = new ScFolderItem();
            workItemFolder.Name = p.Name;
            workItemFolder.IsFolder = true;
            // The root keeps the selector's relative url rather than the resolved physical path,
            // and the same value is passed on as the base relative path for its children.
            workItemFolder.RelServerPath = selector.Url;

            return getScFolder(workItemFolder, p, selector.Extension, workItemFolder.RelServerPath, selector.IsHierArchy, selector.IsAbsolutePath);
        }
    }
}
