/*
 * Controller actions that forward requests to a back-end service over HTTP and shape the answers
 * for the browser. The methods that call the service each build an HttpClient from the
 * ServiceAddress app setting and send a JSON Accept header plus the tokenkey header. They then
 * either return the deserialized data or wrap it in a JsonResult. In the select-file flow,
 * GetFoldersAndFilesHierarchy or GetDMSFoldersHierarchy fetch a folder collection and flatten it
 * into parent/child tree items, UploadTemplateFile checks a posted file and forwards it as Base64,
 * and the two cache actions keep the last chosen file name in session. When a service call fails,
 * the service's ExceptionDetails is stored in the shared mLastExceptionOccured field before it is
 * logged.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JQX_FoldersAndFilesTreeDropDown;
using torneTo.Web.UI.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// Fetches the test configurations and also stores them in TestConfigurations. It returns
        /// null on any failure: a non-success reply either logs the service's ExceptionDetails, or
        /// throws from EnsureSuccessStatusCode into the catch blocks below.
        /// </summary>
        public async Task<List<TestConfigurationInfo>> GetTestConfigurationsTask()
        {
            DebugLogger.LogDebug("CommonController.GetTestConfigurationsTask(): Start");
            List<TestConfigurationInfo> infos = null;
            try
            {
                var address = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(address);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Ten-minute timeout (0 hours, 10 minutes, 0 seconds), the same value used by
                    // every service call in this file.
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // Blocking on .Result wraps a transport failure in an AggregateException,
                    // which is why the AggregateException handler below logs its inner exception.
                    var response = client.GetAsync(address + "/Services/CommonService.svc/GetTestConfigurations").Result;
                    if (response.IsSuccessStatusCode)
                    {
                        infos = await response.Content.ReadAsAsync<List<TestConfigurationInfo>>();
                        TestConfigurations = infos;
                    }
                    else
                    {
                        // On failure the service may send an ExceptionDetails body. If the body
                        // cannot be read that way, the error is logged and the assignment to
                        // mLastExceptionOccured is skipped.
                        try
                        {
                            mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex); // If value cannot be serialized from response
                        }

                        if (mLastExceptionOccured == null)
                        {
                            // With no details available, this throws HttpRequestException, which
                            // the catch below logs, so the method still returns null.
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("CommonController.GetTestConfigurationsTask(): End");
            return infos;
        }

        /// <summary>
        /// Same request pattern as GetTestConfigurationsTask, against GetTestConfigurationModels.
        /// The result is only returned, not stored in a member, and null means the call failed.
        /// </summary>
        public async Task<List<TestConfigModel>> GetTestConfigurationModelsTask()
        {
            DebugLogger.LogDebug("CommonController.GetTestConfigurationModelsTask(): Start");
            List<TestConfigModel> infos = null;
            try
            {
                var address = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(address);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    var response = client.GetAsync(address + "/Services/CommonService.svc/GetTestConfigurationModels").Result;
                    if (response.IsSuccessStatusCode)
                    {
                        infos = await response.Content.ReadAsAsync<List<TestConfigModel>>();
                    }
                    else
                    {
                        try
                        {
                            mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex); // If value cannot be serialized from response
                        }

                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("CommonController.GetTestConfigurationModelsTask(): End");
            return infos;
        }

        /// <summary>
        /// Returns the work item types the service lists for category, or null on failure. The
        /// category value is appended directly after '?category=' in the request URL.
        /// </summary>
        public async Task<List<string>> GetCategorySpecificWorkItemTypesTask(string category)
        {
            DebugLogger.LogDebug("CommonController.GetCategorySpecificWorkItemTypesTask(): Start");
            List<string> infos = null;
            try
            {
                var address = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(address);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    var response = client.GetAsync(address + "/Services/CommonService.svc/GetCategorySpecificWorkItemTypes?category=" + category).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        infos = await response.Content.ReadAsAsync<List<string>>();
                    }
                    else
                    {
                        try
                        {
                            mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex); // If value cannot be serialized from response
                        }

                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("CommonController.GetCategorySpecificWorkItemTypesTask(): End");
            return infos;
        }

        /// <summary>
        /// Posts the new work item with its links and returns one JSON object holding the created
        /// item, a ranking flag and error fields, so the client checks isException before using
        /// workItemInfo.
        /// </summary>
        public JsonResult CreateWorkItemWithMultipleLinks(WorkItemInfoWithLinks workItemInfoWithLinks)
        {
            var address = ConfigurationManager.AppSettings["ServiceAddress"];
            var indicateRankingFlag = false;
            var isException = false;
            var exMessage = string.Empty;
            // Starts as an empty WorkItemInfo so the reply always carries an object, even when
            // creation fails.
            var data = new WorkItemInfo();

            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(address);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                httpClient.Timeout = new TimeSpan(0, 10, 0);
                var response = httpClient.PostAsJsonAsync(address + "/Services/ProjectService.svc/CreateWorkItemWithMultipleLinks", workItemInfoWithLinks).Result;

                if (response.IsSuccessStatusCode)
                {
                    data = response.Content.ReadAsAsync<WorkItemInfo>().Result;

                    // SetColorCodeValue works on a LinkedWorkItemModel, so the returned fields are
                    // copied into one only to compute the color, which is then written back onto
                    // data.
                    var linkedModel = new LinkedWorkItemModel
                    {
                        WorkItemId = data.WorkItemId,
                        WorkItemTitle = data.WorkItemTitle,
                        WorkItemType = data.WorkItemType,
                        State = data.State,
                        RevisionNumber = data.RevisionNumber,
                        AreaPath = data.AreaPath,
                        Iteration = data.Iteration
                    };

                    SetColorCodeValue(linkedModel);
                    data.WorkItemColorCode = linkedModel.WorkItemColorCode;

                    // A LimitExceeded status still counts as a success here; it only sets
                    // indicateRankingFlag for the client.
                    if (data.StatusCode == WAStatusCode.LimitExceeded)
                    {
                        indicateRankingFlag = true;
                    }
                }
                else
                {
                    //Alert the user about the problem
                    try
                    {
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex); // If value cannot be serialized from response
                    }
                    isException = true;
                    
                    // Without parsed details, the user gets a fixed message and the HTTP status
                    // code is logged. With details, ExceptionHelper turns them into the message
                    // shown.
                    if (mLastExceptionOccured == null)
                    {
                        exMessage = "Unable to create work item";
                        DebugLogger.LogError(exMessage + ": " + response.StatusCode);
                    }
                    else
                    {
                        exMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                        DebugLogger.LogError(mLastExceptionOccured.Details);
                    }
                }
            }

            return Json(new { workItemInfo = data, indicateRankingFlag, isException, exceptionMessage = exMessage });
        }

        /// <summary>
        /// Posts the id list as a JSON array and returns the parent work item info as WiData. On
        /// failure WiData stays an empty collection and isException is true. A failure without
        /// readable details throws from EnsureSuccessStatusCode, which this action does not catch.
        /// </summary>
        public JsonResult GetImpactParentWorkItemInfo(List<int> workItemIds)
        {
            var address = ConfigurationManager.AppSettings["ServiceAddress"];
            var successData = new WorkItemInfoCollection();
            var isException = false;
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(address);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                client.Timeout = new TimeSpan(0, 10, 0);
                var response = client.PostAsJsonAsync(address + "/Services/ProjectService.svc/GetParentWiInfo", workItemIds).Result;
                if (response.IsSuccessStatusCode)
                {
                    successData = response.Content.ReadAsAsync<WorkItemInfoCollection>().Result;
                }
                else
                {
                    mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                    isException = true;
                    if (mLastExceptionOccured == null)
                    {
                        response.EnsureSuccessStatusCode();
                    }
                    else
                    {
                        DebugLogger.LogError(mLastExceptionOccured.Details);
                    }
                }
            }

            return Json(new { WiData = successData, isException });
        }

        /// <summary>
        /// Builds the select-file tree for the given file types. Every early exit returns the same
        /// shape (isSessionExpired true, a Message and an empty FoldersCollection), whether the
        /// cause is a missing user, missing or disallowed types, no data, or an exception.
        /// </summary>
        public JsonResult GetFoldersAndFilesHierarchy(string[] fileTypes, SelectFilePluginConfig selectFilePluginConfig)
        {
            DebugLogger.LogDebug("CommonController.GetFoldersAndFilesHierarchy : Start");
            try
            {
                if (string.IsNullOrEmpty(UserName))
                {
                    return Json(new
                    {
                        isSessionExpired = true,
                        Message = "Session is not found. You are attempting to access the requested endpoint without authentication or an active session.",
                        FoldersCollection = new { }
                    });
                }

                // Null and empty arrays are both refused before any service call is made.
                if (fileTypes == null || fileTypes.Length == 0)
                {
                    return Json(new
                    {
                        isSessionExpired = true,
                        Message = "No file types specified",
                        FoldersCollection = new { }
                    });
                }

                // Types are lowercased before the lookup, so 'XLSX' and 'xlsx' are treated alike.
                // The first type not in ALLOWED_FILE_EXTENSIONS stops the whole request.
                foreach (var fileType in fileTypes)
                {
                    var normalizedType = fileType.ToLowerInvariant();
                    if (!ALLOWED_FILE_EXTENSIONS.Contains(normalizedType))
                    {
                        DebugLogger.LogDebug("GetFoldersAndFilesHierarchy : Invalid file type detected - " + fileType);
                        return Json(new
                        {
                            isSessionExpired = true,
                            Message = $"Invalid file type: {fileType}. Allowed types are: {string.Join(", ", ALLOWED_FILE_EXTENSIONS)}",
                            FoldersCollection = new { }
                        });
                    }
                }

                // Any HTTP failure throws inside this call and lands in the catch below.
                var foldersAndFilesCollection = GetFoldersAndFilesCollectionByConfiguration(fileTypes, selectFilePluginConfig);

                // Reached when the service answers successfully but the body holds no collection.
                if (foldersAndFilesCollection == null)
                {
                    return Json(new
                    {
                        isSessionExpired = true,
                        Message = "Unable to retrieve folders collection",
                        FoldersCollection = new { }
                    });
                }

                // Returned as it is, so a successful reply has status and collection fields
                // instead of the error shape above.
                var hierarchy = GenerateJQXModelForFoldersAndFilesCollection(foldersAndFilesCollection);
                DebugLogger.LogDebug("CommonController.GetFoldersAndFilesHierarchy : End");
                return hierarchy;
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug("GetFoldersAndFilesHierarchy : Error - " + ex.Message);
                return Json(new
                {
                    isSessionExpired = true,
                    Message = "Error retrieving folder hierarchy",
                    FoldersCollection = new { }
                });
            }
        }

        /// <summary>
        /// Returns the DMS folder tree. Unlike GetFoldersAndFilesHierarchy, it checks the session
        /// through sessionValidate and reports failures as status 'failed' with the exception
        /// message.
        /// </summary>
        public JsonResult GetDMSFoldersHierarchy()
        {
            DebugLogger.LogStart("CommonController", "GetDMSFoldersHierarchy");

            // The session is checked before any service call; a failed check returns the same
            // session message the other select-file actions use.
            if (!sessionValidate())
            {
                return Json(new
                {
                    isSessionExpired = true,
                    Message = "Session is not found. You are attempting to access the requested endpoint without authentication or an active session.",
                    FoldersCollection = new { }
                });
            }
            JsonResult folderResult;
            try
            {
                DMSFoldersCollection foldersCollection = GetDMSFolders();
                folderResult = GenerateJQXModelForFoldersCollection(foldersCollection);
                // Lifts the serializer's size limit so that a large folder tree is not rejected
                // when it is serialized.
                folderResult.MaxJsonLength = int.MaxValue;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                folderResult = Json(new { status = "failed", statusInformation = ex.Message });
            }
            DebugLogger.LogEnd("CommonController", "GetDMSFoldersHierarchy");
            return folderResult;
        }

        /// <summary>
        /// Posts the file types as a JSON array and names the plugin configuration in the query
        /// string. The enum is formatted by name, so Default gives
        /// '?selectFilePluginConfig=Default'. Any non-success status throws, so callers see
        /// failures as exceptions.
        /// </summary>
        private FoldersCollection GetFoldersAndFilesCollectionByConfiguration(string[] fileTypes, SelectFilePluginConfig selectFilePluginConfig)
        {
            var address = ConfigurationManager.AppSettings["ServiceAddress"];
            FoldersCollection foldersAndFilesCollection = null;
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(address);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Unlike the calls above, the token is URL-encoded before it goes into the header.
                client.DefaultRequestHeaders.Add("tokenkey", HttpUtility.UrlEncode(TokenKey));
                client.Timeout = new TimeSpan(0, 10, 0);
                var response = client.PostAsJsonAsync(address + "/Services/CommonService.svc/report/template/folders?selectFilePluginConfig=" + selectFilePluginConfig, fileTypes).Result;

                response.EnsureSuccessStatusCode();
                if (response.IsSuccessStatusCode)
                {
                    foldersAndFilesCollection = response.Content.ReadAsAsync<FoldersCollection>().Result;
                }
            }

            return foldersAndFilesCollection;
        }

        /// <summary>
        /// Fetches the DMS folder list with a GET. As in the configuration-based fetch, a
        /// non-success status throws instead of returning null.
        /// </summary>
        private DMSFoldersCollection GetDMSFolders()
        {
            DebugLogger.LogStart("CommonController", "GetDMSFolders");
            var address = ConfigurationManager.AppSettings["ServiceAddress"];
            DMSFoldersCollection foldersAndFilesCollection = null;
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(address);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("tokenkey", HttpUtility.UrlEncode(TokenKey));
                client.Timeout = new TimeSpan(0, 10, 0);
                var response = client.GetAsync(address + "/Services/CommonService.svc/dms/getfolders").Result;

                response.EnsureSuccessStatusCode();
                if (response.IsSuccessStatusCode)
                {
                    foldersAndFilesCollection = response.Content.ReadAsAsync<DMSFoldersCollection>().Result;
                }
            }

            DebugLogger.LogEnd("CommonController", "GetDMSFolders");
            return foldersAndFilesCollection;
        }

        /// <summary>
        /// Flattens folders and their files into one list in which each item points at its parent
        /// by id, with folders as roots. Folder ids are 1-based positions, so the second folder
        /// (index 1) gets '2' and each of its files gets parentid '2'.
        /// </summary>
        private JsonResult GenerateJQXModelForFoldersAndFilesCollection(FoldersCollection foldersCollection)
        {
            DebugLogger.LogDebug("CommonController.GenerateJQXModelForFoldersAndFilesCollection : START");
            var foldersAndFilesHierarchy = new List<JQXTreeItemInfoForFoldersAndFilesCollection>();
            for (int folderIndex = 0; folderIndex < foldersCollection.Count; folderIndex++)
            {
                Folder folder = foldersCollection[folderIndex];
                JQXTreeItemInfoForFoldersAndFilesCollection folderItem = new JQXTreeItemInfoForFoldersAndFilesCollection();
                folderItem.id = Convert.ToString(folderIndex + 1);//The ID must be consistent across child and it chould be greater than 0
                // The label to be displayed on tree node
                folderItem.parentid = null;  //The ID of the parent for child items
                folderItem.text = folder.Name;
                // Used to store additional information
                folderItem.value = "IsFolder";
                folderItem.fullname = folder.Name;
                foldersAndFilesHierarchy.Add(folderItem);
                FilesCollection filesCollection = folder.Files;
                for (int fileIndex = 0; fileIndex < filesCollection.Count; fileIndex++)
                {
                    FileItem file = filesCollection[fileIndex];
                    // A file's id is its path encrypted by CommonUtility.EncryptString and then
                    // Base64-URL encoded, so the plain path is not placed in the tree.
                    string encodedPath = ToBase64UrlEncode(CommonUtility.EncryptString(file.FilePath, "<PASS_PHRASE>", "<SALT_VALUE>", "MD5", 3, "<INIT_VECTOR>", 256));
                    JQXTreeItemInfoForFoldersAndFilesCollection fileItem = new JQXTreeItemInfoForFoldersAndFilesCollection();
                    fileItem.id = encodedPath;//The ID must be consistent across child and it chould be greater than 0
                    // The label to be displayed on tree node
                    fileItem.parentid = Convert.ToString(folderIndex + 1);  //The ID of the parent for child items
                    fileItem.text = file.Name;
                    // Used to store additional information
                    fileItem.value = "IsFile";
                    fileItem.fullname = file.Name;
                    foldersAndFilesHierarchy.Add(fileItem);
                }
            }
            // status is false even on success, and callers read collection. AllowGet lets this
            // result answer GET requests.
            JsonResult jsonResult = Json(new { status = false, collection = foldersAndFilesHierarchy }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("CommonController.GenerateJQXModelForFoldersAndFilesCollection : END");
            return jsonResult;
        }

        /// <summary>
        /// Unlike the files tree, the nesting here comes from the service: id is the folder's Path
        /// and parentid is its Parent. A folder therefore appears under the folder whose Path
        /// equals its Parent, and every item gets the same folder icon.
        /// </summary>
        private JsonResult GenerateJQXModelForFoldersCollection(DMSFoldersCollection foldersCollection)
        {
            DebugLogger.LogDebug("CommonController.GenerateJQXModelForFoldersCollection : START");
            var foldersAndFilesHierarchy = new List<JQXTreeItemInfoForFoldersAndFilesCollection>();
            for (int folderIndex = 0; folderIndex < foldersCollection.Count; folderIndex++)
            {
                DMSFolder folder = foldersCollection[folderIndex];               
                JQXTreeItemInfoForFoldersAndFilesCollection folderItem = new JQXTreeItemInfoForFoldersAndFilesCollection();
                folderItem.id = folder.Path;
                folderItem.parentid = folder.Parent;
                folderItem.text = folder.Name;
                folderItem.value = "IsFolder";
                folderItem.fullname = folder.Name;
                folderItem.icon = "../Content/Icons/MRFF-folder.ico";
                foldersAndFilesHierarchy.Add(folderItem);
            }
            JsonResult jsonResult = Json(new { status = false, collection = foldersAndFilesHierarchy }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("CommonController.GenerateJQXModelForFoldersCollection : END");
            return jsonResult;
        }

        /// <summary>
        /// Checks the first posted file, converts it to Base64 and forwards it to the service with
        /// the plugin configuration read from the form. The reply is { status }, which is false
        /// unless the service reports success; rejections use the isSessionExpired shape.
        /// </summary>
        public JsonResult UploadTemplateFile()
        {
            DebugLogger.LogDebug("CommonController.UploadTemplateFile() : START");
            if (string.IsNullOrEmpty(UserName))
            {
                return Json(new { isSessionExpired = true, Message = "Session is not found. You are attempting to access the requested endpoint without authentication or an active session." });
            }

            // Only the first file in the request is used; any others are ignored.
            if (Request.Files.Count == 0 || Request.Files[0] == null)
            {
                return Json(new { isSessionExpired = true, Message = "No file uploaded" });
            }

            var postedFile = Request.Files[0];
            // GetExtension keeps the leading dot, so 'Report.XLSX' yields '.xlsx' for the lookup.
            // A name with no extension yields an empty string and is rejected.
            var extension = System.IO.Path.GetExtension(postedFile.FileName)?.ToLowerInvariant();

            if (string.IsNullOrEmpty(extension) || !ALLOWED_FILE_EXTENSIONS.Contains(extension))
            {
                DebugLogger.LogDebug($"UploadTemplateFile : Invalid file extension detected - {extension}");
                return Json(new
                {
                    isSessionExpired = true,
                    Message = $"Invalid file type. Allowed types are: {string.Join(", ", ALLOWED_FILE_EXTENSIONS)}"
                });
            }

            // Rejects names that contain a parent-directory sequence. GetFileName below also
            // strips any directory part before the name is sent.
            if (postedFile.FileName.Contains(".."))
            {
                return Json(new { isSessionExpired = true, Message = "Access denied. Invalid template path." });
            }

            bool status = false;
            FileItem fileData = new FileItem();
            try
            {
                if (Request.Files[0] != null)
                {
                    var file = Request.Files[0];
                    // The configuration arrives as a form field next to the file;
                    // ParseSelectFilePluginConfigValue supplies the fallback when it does not
                    // parse.
                    var selectFilePluginConfig = ParseSelectFilePluginConfigValue(Request.Form["SelectFilePluginConfig"].ToString());
                    string base64String = ConvertFiletoBase64(file);
                    // An empty conversion result skips the upload and leaves status false.
                    if (base64String != string.Empty)
                    {
                        fileData.Name = System.IO.Path.GetFileName(file.FileName);
                        fileData.FileBase64String = base64String;
                        // FilePath is sent empty, so only the name, the content and the
                        // configuration go to the service.
                        fileData.FilePath = string.Empty;
                        status = UploadFileByConfiguration(fileData, selectFilePluginConfig);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a non-success upload response, is logged and answered as
                // status false.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            JsonResult uploadJsonResult = Json(new { status });
            DebugLogger.LogDebug("CommonController.UploadTemplateFile() : END");

            return uploadJsonResult;
        }

        /// <summary>
        /// Falls back to SelectFilePluginConfig.Default when value is null, empty or not a member
        /// name. Enum.TryParse is case-sensitive in this overload and also accepts numeric strings
        /// such as '1'.
        /// </summary>
        private SelectFilePluginConfig ParseSelectFilePluginConfigValue(string value)
        {
            DebugLogger.LogStart("CommonController", "ParseSelectFilePluginConfigValue");
            SelectFilePluginConfig selectFilePluginConfig = SelectFilePluginConfig.Default;
            if (Enum.TryParse<SelectFilePluginConfig>(value, out SelectFilePluginConfig _selectFilePluginConfig))
            {
                selectFilePluginConfig = _selectFilePluginConfig;
            }
            DebugLogger.LogEnd("CommonController", "ParseSelectFilePluginConfigValue");
            return selectFilePluginConfig;
        }

        /// <summary>
        /// Posts the file as JSON with the configuration name in the query string and returns the
        /// service's boolean reply. A non-success status throws to the caller.
        /// </summary>
        private bool UploadFileByConfiguration(FileItem fileData, SelectFilePluginConfig selectFilePluginConfig)
        {
            var address = ConfigurationManager.AppSettings["ServiceAddress"];
            bool status = false;
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(address);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("tokenkey", HttpUtility.UrlEncode(TokenKey));
                client.Timeout = new TimeSpan(0, 10, 0);
                var response = client.PostAsJsonAsync(address + "/Services/CommonService.svc/report/myTemplate/uploadFile?selectFilePluginConfig=" + selectFilePluginConfig, fileData).Result;

                response.EnsureSuccessStatusCode();
                if (response.IsSuccessStatusCode)
                {
                    status = response.Content.ReadAsAsync<bool>().Result;
                }
            }
            return status;
        }

        /// <summary>
        /// Keeps the last chosen file name in session, using a separate key for Excel selections so
        /// that Excel and non-Excel choices are held apart.
        /// </summary>
        public void CacheSelectFilePreviousSelection(string fileName, bool isExcel)
        {
            DebugLogger.LogStart("CommonController", "CacheSelectFilePreviousSelection");
            try
            {
                if (isExcel)
                {
                    Session["SelectFilePluginPreviousSelectionForExcel"] = fileName;
                }
                else
                {
                    Session["SelectFilePluginPreviousSelection"] = fileName;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("CommonController", "CacheSelectFilePreviousSelection");
        }

        /// <summary>
        /// Reads back the value stored by CacheSelectFilePreviousSelection under the key that
        /// matches isExcel. If nothing was stored, Data stays null.
        /// </summary>
        public JsonResult GetCacheSelectFilePreviousSelection(bool isExcel)
        {
            DebugLogger.LogStart("CommonController", "GetCacheSelectFilePreviousSelection");
            JsonResult jsonResult = new JsonResult();
            jsonResult.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            try
            {
                if (isExcel)
                {
                    jsonResult.Data = Session["SelectFilePluginPreviousSelectionForExcel"];
                }
                else
                {
                    jsonResult.Data = Session["SelectFilePluginPreviousSelection"];
                }
            }
            catch (Exception ex)
            {
                jsonResult.Data = null;
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("CommonController", "GetCacheSelectFilePreviousSelection");
            return jsonResult;
        }

        /// <summary>
        /// Returns the link mapping details from GetLinkDetailsCore as JSON, allowed over GET.
        /// </summary>
        public JsonResult GetLinkTypeDetails()
        {
            DebugLogger.LogDebug("CommonController.GetLinkTypeDetails: Start");

            List<LinkMappingDetails> response = GetLinkDetailsCore();
            DebugLogger.LogDebug("CommonController.GetLinkTypeDetails: End");
            return Json(response, JsonRequestBehavior.AllowGet);
        }

    }
}
