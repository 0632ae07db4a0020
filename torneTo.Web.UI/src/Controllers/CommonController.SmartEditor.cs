/*
 * Serves the smart editor plugin and several admin dialogs: it renders partial views from ViewBag
 * values, uploads posted files to a remote service, and returns project and work item type lists
 * as JSON. An upload reads the posted file, turns it into base64, posts it to the service's
 * attachment endpoint and wraps the returned string in a small JSON object of links. Project lists
 * come from GetProjectsFromCollection, are sorted by name and split in two by IsGit, then rebuilt
 * into combo tree items. A caller's UI guid is copied into the request's UI_GUID header so that
 * code running later in the same request sees it, and service failures are kept in the
 * controller's last-exception fields.
 */
namespace torneTo.Web.UI.Controllers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Web;
    using System.Web.Configuration;
    using System.Web.Mvc;
    using torneTo.Web.Common;
    using torneTo.Web.UI.Models;
    using torneTo.Web.UI.Models.JQX_QueryDropDown;
    using Newtonsoft.Json;

    public partial class CommonController : BaseController
    {
        /// <summary>
        /// Booleans and numbers are passed to the view as lowercase strings, so true arrives as
        /// "true" rather than "True" and a count of 3 as "3".
        /// </summary>
        public ActionResult SmartEditorPlugin(string containerId, string workItemType, string uiguid = "", bool editorOpenFromRightPanel = false, int totalWiCount = 0, int rowNumber = 0)
        {
            ViewBag.ControlId = containerId;
            ViewBag.WorkItemType = workItemType;
            ViewBag.WorkItemType = workItemType;
            ViewBag.EditorOpenFromRightPanel = editorOpenFromRightPanel.ToString().ToLower();
            ViewBag.TotalWiCount = totalWiCount.ToString().ToLower();
            ViewBag.RowNumber = rowNumber.ToString().ToLower();
            // The ConfigurationStateFields app setting must exist: a missing key gives null, and
            // ToLower then throws.
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            // An empty or null uiguid leaves both the header and ViewBag.UiGuid unset; otherwise
            // the header is overwritten if present and added if not, so UI_GUID holds a single
            // value.
            if (!string.IsNullOrEmpty(uiguid))
            {
                if (Request.Headers.AllKeys.Contains(UI_GUID))
                {
                    Request.Headers[UI_GUID] = uiguid;
                }
                else
                {
                    Request.Headers.Add(UI_GUID, uiguid);
                }

                ViewBag.UiGuid = uiguid;
            }

            return this.PartialView("SmartEditorPlugin");
        }

        /// <summary>
        /// Returns JSON text for the editor, or an empty string when no form file named "file" was
        /// posted, when encoding yields nothing, or when any later step throws, since the catch
        /// below swallows it.
        /// </summary>
        public string UploadToTfs(string workItemId, bool isImage, string uiGuid = null)
        {
            string returnVal = "";
            if (Request.Files["file"] != null)
            {
                // Only null skips the header update; an empty string is still written, unlike
                // SmartEditorPlugin, which also skips empty values.
                if (uiGuid != null)
                {
                    if (Request.Headers.AllKeys.Contains(UI_GUID))
                    {
                        Request.Headers[UI_GUID] = uiGuid;
                    }
                    else
                    {
                        Request.Headers.Add(UI_GUID, uiGuid);
                    }
                }

                HttpPostedFileBase ImageFile = Request.Files["file"];
                try
                {
                    string fileName = Path.GetFileName(ImageFile.FileName);
                    string base64 = ConvertImagetoBase64(ImageFile, isImage);
                    if (base64 != string.Empty)
                    {
                        Hashtable results = new Hashtable();
                        List<string> returnResults = AddFileToAttachment(base64, fileName);
                        // AddFileToAttachment returns an empty list on failure, so this indexing
                        // then throws and the catch makes the whole call return an empty string.
                        string fileAttachmentUrl = HttpUtility.UrlEncode(returnResults[0]);
                        // For an image, index 1 is the GetImage action URL built from the encoded
                        // attachment string and index 0 is the raw service string. If the service
                        // returns "abc", "url" is "abc" and "link" points to GetImage with
                        // fileAttachmentString "abc"; other files get only "link" set to the raw
                        // string.
                        if (isImage)
                        {
                            returnResults.Add(Url.Action("GetImage", "Base", new { fileAttachmentString = fileAttachmentUrl, fileName = "", uiGuid = GetCurrentUiGuid(true) }));

                            results.Add("link", returnResults[1]);
                            results.Add("url", returnResults[0]);
                        }
                        else
                        {
                            results.Add("link", returnResults[0]);
                        }

                        returnVal = JsonConvert.SerializeObject(results);
                    }
                }
                catch (Exception)
                {
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Returns the whole posted file as base64, or an empty string when the file name is null
        /// or has no file part, or when reading throws (the error is logged).
        /// </summary>
        private string ConvertImagetoBase64(HttpPostedFileBase myFile, bool isImage)
        {
            DebugLogger.LogDebug("CommonController.ConvertImagetoBase64(): Start");
            string base64Value = string.Empty;
            try
            {
                // Path.GetExtension returns null only for a null path, so this catches a missing
                // FileName; a name without an extension passes on.
                if (Path.GetExtension(myFile.FileName) == null)
                {
                    return base64Value;
                }

                // A name ending in a directory separator has an empty file part and is rejected
                // here.
                if (string.IsNullOrEmpty(Path.GetFileName(myFile.FileName)))
                {
                    return base64Value;
                }

                int ContentLength = myFile.ContentLength;
                Byte[] myContent = new Byte[ContentLength];
                myFile.InputStream.Read(myContent, 0, ContentLength);
                // Each 3 bytes become 4 characters, so a 3-byte file gives a 4-character string.
                base64Value = Convert.ToBase64String(myContent);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("CommonController.ConvertImagetoBase64(): End");
            return base64Value;
        }

        /// <summary>
        /// Posts the base64 text as a JSON string body and returns a list holding one element, the
        /// service's deserialized string reply, on success; on failure it returns an empty list. An
        /// error body is parsed into ExceptionDetails, stored in mLastExceptionOccured and
        /// reported; if none can be parsed, EnsureSuccessStatusCode throws and the catch below logs
        /// it.
        /// </summary>
        public List<string> AddFileToAttachment(string fileBase64, string fileName)
        {
            DebugLogger.LogDebug("CommonController.GetImageUrl(): Start");
            List<string> returnRes = new List<string>();
            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // The timeout is ten minutes, matching the large bodies a base64-encoded file
                    // can produce.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The file name is escaped before it is appended to the query string.
                    string apiUrl = serviceAddress + "/Services/ResourceService.svc/resources/addfileattachmenttoserver?filename=" + Uri.EscapeDataString(fileName);

                    // Blocking on Result wraps task failures in AggregateException, which is why
                    // that type is caught first and its inner exception logged.
                    HttpResponseMessage response = client.PostAsJsonAsync(apiUrl, fileBase64).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        returnRes.Add(response.Content.ReadAsAsync<string>().Result);
                    }
                    else
                    {
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionOccured == null)
                        {
                            // Throw a user friendly message if needed.
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            ExceptionHelper.ReportException(mLastExceptionOccured);
                        }
                    }
                }
            }
            catch (AggregateException AEx)
            {
                // Logging the inner exception shows the real HTTP or serialization error rather
                // than the wrapper.
                DebugLogger.LogError(AEx.InnerException ?? AEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("CommonController.GetImageUrl(): End");
            return returnRes;
        }

        public ActionResult AddNameValueDialog(string containerId)
        {
            DebugLogger.LogDebug("CommonController.AddNameValueDialog(): Start");
            ViewBag.ControlId = containerId;
            DebugLogger.LogDebug("CommonController.AddNameValueDialog(): End");
            return this.PartialView("AddNameValueDialog");
        }

        /// <summary>
        /// The access token is handed to the dialog view through ViewBag.
        /// </summary>
        public ActionResult AddWorkitemFieldValueDialog(string containerId, string newAccessToken)
        {
            DebugLogger.LogDebug("CommonController.AddWorkitemFieldValueDialog(): Start");
            ViewBag.ControlId = containerId;
            ViewBag.AccessToken = newAccessToken;
            DebugLogger.LogDebug("CommonController.AddWorkitemFieldValueDialog(): End");
            return this.PartialView("AddWorkitemFieldValueDialog");
        }

        public JsonResult GetProjectNamesByCollection(string targetTfsUrl, string projCollectionId, string oauthToken)
        {
            DebugLogger.LogDebug("CommonController.GetProjectNamesByCollection(): Start");
            DebugLogger.LogDebug("oauthToken: " + (string.IsNullOrEmpty(oauthToken) ? "not provided" : "provided"));
            // This blocks until the project lookup finishes.
            ProjectNodeCollection ds = GetProjectsFromCollection(targetTfsUrl, projCollectionId, needCredentialsFromUser: true).Result;

            List<string> listOfGitProject = new List<string>();
            List<string> listOfTfvcProject = new List<string>();
            // Sorting by name before splitting keeps both groups in name order.
            var projectName = new ProjectNodeCollection(ds.OrderBy(x => x.Name).ToList());
            foreach (ProjectNode project in projectName)
            {
                string name = project.Name;

                if (project.IsGit)
                {
                    // Each project is packed as "name,id"; GetProjectListComboTreeViewItems splits
                    // on the comma to get the two parts back.
                    listOfGitProject.Add(name + "," + project.ProjectId);
                }
                else
                {
                    listOfTfvcProject.Add(name + "," + project.ProjectId);
                }
            }

            var data = this.GetProjectListComboTreeViewItems(listOfGitProject, listOfTfvcProject);
            var returnJson = this.Json(data, JsonRequestBehavior.AllowGet);
            // Raising MaxJsonLength to Int32.MaxValue lets large project trees serialize without
            // hitting the JSON serializer's default size limit.
            returnJson.MaxJsonLength = Int32.MaxValue;

            DebugLogger.LogDebug("CommonController.GetProjectNamesByCollection() :: End");
            return returnJson;
        }

        public ActionResult GetProjectsByCollectionId(string targetTfsUrl, string projCollectionId, bool getCredentialsFromSettings)
        {
            DebugLogger.LogStart("CommonContoller", "GetProjectsByCollectionId");
            bool hasError = false;
            string returnMessage = string.Empty;
            bool vsIntConfigNotSet = CommonUtility.HasConfigurationState(ConfigurationStateFields.VSIntegrationNotConfigured);
            bool isVstsConnected = VstsHandler.IsVstsConnected(targetTfsUrl);

            // Stored credentials are never used for a VSTS-connected URL, or when the VS
            // integration is marked as not configured; in either case the flag is forced to false.
            if (getCredentialsFromSettings && (isVstsConnected || vsIntConfigNotSet))
            {
                getCredentialsFromSettings = false;
            }

            ProjectNodeCollection ds = GetProjectsFromCollection(targetTfsUrl, projCollectionId, needCredentialsFromUser: true, getCredentialsFromSettings: getCredentialsFromSettings).Result;

            if (ds != null)
            {
                ds = new ProjectNodeCollection(
                      ds.OrderBy(x => x.Name).ToList());
            }

            // mLastExceptionDetails is read after the lookup; when it is set, the reported message
            // is returned and hasError becomes true.
            if (mLastExceptionDetails != null)
            {
                returnMessage = ExceptionHelper.ReportException(mLastExceptionDetails);
                hasError = true;
            }

            // The vsIntConfigNotSet property carries the reported error message, not the flag of
            // the same name, and is empty when there was no error.
            var returnJson = Json(new { result = ds, hasError = hasError, vsIntConfigNotSet = returnMessage }, JsonRequestBehavior.AllowGet);
            returnJson.MaxJsonLength = Int32.MaxValue;
            DebugLogger.LogEnd("CommonContoller", "GetProjectsByCollectionId");
            return returnJson;
        }

        #region private methods

        /// <summary>
        /// Builds up to two folders, id "1" from the first list and id "2" from the second; an
        /// empty list adds no folder. "Alpha,42" becomes an item with Name and id "Alpha" and
        /// QueryText "42", and the folders are then flattened with a key counter starting at 0 and
        /// parent -1.
        /// </summary>
        private List<ComboTreeQueryFolderTreeViewItem> GetProjectListComboTreeViewItems(List<string> listOfGitProject, List<string> listOfTfvcProject)
        {
            WIQueryFolderCollection folderCollection = new WIQueryFolderCollection();
            WIQueryItemCollection itemCollectionGitProject = new WIQueryItemCollection();
            WIQueryItemCollection itemCollectionTfvcProject;
            WIQueryFolder gitProjectFolder;
            WIQueryItem item;
            if (listOfGitProject.Count > 0)
            {
                foreach (var queryItem in listOfGitProject)
                {
                    var queryString = queryItem.Split(',');
                    item = new WIQueryItem { Name = queryString[0].ToString(), QueryText = queryString[1].ToString(), id = queryString[0].ToString(), hasChildren = false };
                    itemCollectionGitProject.Add(item);
                }

                gitProjectFolder = new WIQueryFolder { Name = "Git", id = "1", SubFolders = null, Queries = itemCollectionGitProject, hasChildren = true };
                folderCollection.Add(gitProjectFolder);
            }

            itemCollectionTfvcProject = new WIQueryItemCollection();
            if (listOfTfvcProject.Count > 0)
            {
                foreach (var queryItem in listOfTfvcProject)
                {
                    var queryString = queryItem.Split(',');
                    item = new WIQueryItem { Name = queryString[0].ToString(), QueryText = queryString[1].ToString(), id = queryString[0].ToString(), hasChildren = false };
                    itemCollectionTfvcProject.Add(item);
                }

                WIQueryFolder tfsProjectFolder = new WIQueryFolder { Name = "TFVC", id = "2", Queries = itemCollectionTfvcProject, SubFolders = null, hasChildren = true };
                folderCollection.Add(tfsProjectFolder);
            }

            int autoDepKey = 0;
            ComboTreeQueryFolderTreeViewItem queryDropDownItemComboTreeQueryFolder = new ComboTreeQueryFolderTreeViewItem();
            return GetQueryFolderEjTreeGridViewItemCollection(folderCollection, ref autoDepKey, -1, queryDropDownItemComboTreeQueryFolder);
        }

        #endregion

        /// <summary>
        /// Asks the admin panel service for every work item type on the target server and returns
        /// them as sorted JSON; any exception is logged and an empty list is returned.
        /// </summary>
        public JsonResult GetCollectionBasedWorkItemTypes(string targetTfsUrl, string collectionName, string accessToken)
        {
            DebugLogger.LogDebug("CommonController.GetAllWorkItemTypes(): Start");
            List<string> returnRes = new List<string>();
            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("oauthtoken", accessToken);

                    // The collection name is adjusted first because the server URL below is built
                    // from the adjusted name; reversing the two calls would build the URL from the
                    // raw name.
                    collectionName = VstsHandler.GetServerCompatibleCollectionName(targetTfsUrl, collectionName);
                    string url = VstsHandler.GetServerCompatibleUrl(targetTfsUrl, collectionName);

                    // The target server URL travels in the SetServerUri header, and the access
                    // token in the oauthtoken header.
                    client.DefaultRequestHeaders.Add("SetServerUri", url);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    HttpResponseMessage response = client.GetAsync(serviceAddress + "/Services/AdminPanelService.svc/GetAllWorkItemTypes").Result;
                    // A non-success status throws here and ends in the catch below, so the caller
                    // receives an empty list.
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        returnRes = response.Content.ReadAsAsync<List<string>>().Result;
                        // Types are sorted with the default string comparer, which follows the
                        // current culture.
                        returnRes = returnRes.OrderBy(A => A).ToList();
                    }
                    else
                    {
                        mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionDetails == null)
                        {
                            // Throw a user friendly message if needed.
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            var returnJson = Json(returnRes, JsonRequestBehavior.AllowGet);
            returnJson.MaxJsonLength = Int32.MaxValue;
            DebugLogger.LogDebug("CommonController.GetAllWorkItemTypes() :: End");
            return returnJson;
        }
    }
}
