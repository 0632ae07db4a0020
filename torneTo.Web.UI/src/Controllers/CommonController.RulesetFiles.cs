/*
 * Controller actions for the ruleset and Word-import flow, plus file copy and project/team
 * pickers, all calling a backend service whose base URL comes from the ServiceAddress app setting
 * and sending the session token in a "tokenkey" header. GetRuleSetFile stores the fetched ruleset
 * text in Session["WordImportRuleSet"], and GetPreviewHTML later reads it together with the
 * uploaded Word bytes and name held in session, so the ruleset fetch has to run before the
 * preview. CopyVersion runs a module controller's before-hook, then CopyVersionCore, then the
 * after-hook. CopyVersion reads the controller field mLastExceptionOccured that CopyVersionCore
 * fills from service error bodies. The project and team actions turn service results into
 * label-sorted node lists for a client tree.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.OAuthVSO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Mvc;
using System.Text.RegularExpressions;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// Common Controller
    /// </summary>
    public partial class CommonController : BaseController
    {
        #region Common Methods

        /// <summary>
        /// Returns JSON {error, success, fileContent}; success is true only when the service
        /// answers with a success status and a non-null string body, and in every other case
        /// fileContent is left empty or null.
        /// </summary>
        public async Task<JsonResult> GetRuleSetFile(string containerId, string filePath, string componentName)
        {

            string fileContent = "";
            bool success = false;
            string errorMsg = string.Empty;
            // The path arrives base64-url encoded and encrypted and is decoded and decrypted here
            // with fixed parameters. This runs before the try block, so a decoding or decryption
            // exception leaves the action instead of becoming errorMsg.
            string ruleSetFilePath = CommonUtility.DecryptString(FromBase64UrlDecode(filePath), "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "MD5", 3, "IV_PLACEHOLDER16", 256);

            try
            {
                // The component name maps to a FileType name; if Enum.Parse gets a string that is
                // not a member name it throws ArgumentException, the general catch handles it, and
                // success stays false.
                string fileTypes = UIUtility.GetFileTypesByComponent(componentName);
                FileType fileType = (FileType)Enum.Parse(typeof(FileType), fileTypes);

                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                // Instantiate the HttpClient  
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Ten-minute timeout, the same as the other service calls in this controller.
                    client.Timeout = new TimeSpan(0, 10, 0);


                    // The decrypted path is URL-encoded so characters such as spaces, '&' or '\'
                    // cannot break the query; for example "C:\r s.xml" is sent as
                    // "C%3a%5cr+s.xml". .Result waits synchronously, so a send failure arrives
                    // wrapped in an AggregateException and is handled by the first catch.
                    HttpResponseMessage response = client.GetAsync(serviceAddress + "/Services/ResourceService.svc/resources/getrulesetfilecontent?filePath=" + HttpUtility.UrlEncode(ruleSetFilePath) + "&fileType=" + fileType.ToString()).Result; ;

                    if (response.IsSuccessStatusCode)
                    {
                        // Read the file content from response  
                        fileContent = await response.Content.ReadAsAsync<string>();
                        // Session is written before the null check, so a null body also replaces
                        // any earlier ruleset with null.
                        Session["WordImportRuleSet"] = fileContent;
                        if (fileContent == null)
                        {
                            // The status is already a success here, so this call returns without
                            // throwing; success stays false and the "Ruleset is invalid" log below
                            // is written.
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            success = true;
                        }
                    }
                    else
                    {
                        // The stored ruleset is cleared on failure so that a later preview cannot
                        // pick up a ruleset from an earlier request.
                        Session["WordImportRuleSet"] = null;
                        // Error bodies are read as ExceptionDetails into the shared field. When
                        // nothing can be read, EnsureSuccessStatusCode throws
                        // HttpRequestException, which the general catch turns into errorMsg.
                        mLastExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            errorMsg = ExceptionHelper.ReportException(mLastExceptionDetails);
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                // The inner exception from a blocked .Result is the meaningful one; the aggregate
                // itself is reported only when it has no inner exception.
                errorMsg = ExceptionHelper.ReportException(ex.InnerException ?? ex);
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                errorMsg = ExceptionHelper.ReportException(ex);
                DebugLogger.LogError(ex);
            }
            if (success == false)
            {
                // Runs for every failure path, including exceptions, and logs the decrypted path.
                DebugLogger.LogError("Ruleset is invalid: " + ruleSetFilePath);
            }
            var jsonResult = Json(new { error = errorMsg, success = success, fileContent = fileContent }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("CommonController.GetCollectionBasedLinkTypes() :: End");
            return jsonResult;
        }

        /// <summary>
        /// Returns JSON {error, success, preview}. preview stays a blank PreviewOutput unless the
        /// service answers 200 and its body deserializes.
        /// </summary>
        public async Task<JsonResult> GetPreviewHTML(string containerId, string componentName)
        {
            PreviewOutput preview = new PreviewOutput();

            string errorMsg = string.Empty;
            bool success = false;

            WorkItemMetaInfo checkInResult = null;
            PreviewParam param = new PreviewParam();

            // Missing session entries cast to null. A null byte array makes WriteAllBytes throw
            // inside the try, so the call ends with success false.
            Byte[] word = (Byte[])Session["WordImportFile"];
            string ruleSet = (string)Session["WordImportRuleSet"];
            string fileName = (string)Session["WordImportFileName"];


            try
            {
                // The temp name is a 32-hex-digit GUID ("N" format has no hyphens), an underscore
                // and the client file name with its directory removed; "C:\docs\spec.docx" becomes
                // "<guid>_spec.docx" in the temp folder, and two uploads with the same name cannot
                // collide.
                param.FilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_" + System.IO.Path.GetFileName(fileName));
                // The path, not the bytes, is sent in PreviewParam, so the file has to stay on
                // disk until the response is read; it is deleted only after the request completes.
                System.IO.File.WriteAllBytes(param.FilePath, word);

                param.RuleSet = ruleSet;

                string fileTypes = UIUtility.GetFileTypesByComponent(componentName);
                // fileType is computed the same way as in GetRuleSetFile, and an unknown name
                // throws here before any request is sent.
                FileType fileType = (FileType)Enum.Parse(typeof(FileType), fileTypes);
                
                var webRequest = System.Net.WebRequest.Create(ConfigurationManager.AppSettings["ServiceAddress"] + "/Services/WordImportService.svc/getpreviewhtml");
                string result = string.Empty;
                HttpWebRequest req = (HttpWebRequest)webRequest;
                req.ContentType = "application/json";
                req.Method = "POST";
                // The request authenticates with the process identity's network credentials in
                // addition to the token header.
                req.Credentials = CredentialCache.DefaultNetworkCredentials;
                // 600000 ms equals ten minutes, matching the HttpClient timeouts used elsewhere.
                req.Timeout = 600000;


                req.Headers.Add("tokenkey", TokenKey);


                string jsonParameters = CommonUtility.Serialize(param);
                Byte[] bytes = null;
                using (var stream = req.GetRequestStream())
                {

                    // Encoding.Unicode produces UTF-16 little-endian bytes, two per ASCII
                    // character ("{" becomes 0x7B 0x00), and the Content-Type carries no charset,
                    // while the response is read as UTF-8 below.
                    bytes = Encoding.Unicode.GetBytes(jsonParameters);
                    stream.Write(bytes, 0, bytes.Length);
                }
                // GetResponse throws WebException for HTTP error statuses, and the general catch
                // reports it. Only non-error statuses other than 200 reach the else branch.
                using (HttpWebResponse httpResponse = req.GetResponse() as HttpWebResponse)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream httpResponseStream = httpResponse.GetResponseStream())
                        {
                            StreamReader reader = new StreamReader(httpResponseStream, Encoding.UTF8);
                            string retVal = reader.ReadToEnd();
                            // success is set only after deserialization returns, so a
                            // deserialization exception leaves it false.
                            preview = CommonUtility.Deserialize<PreviewOutput>(retVal);
                            success = true;
                        }
                        var opResult = new OperationResult(OperationStatusTypes.Success, checkInResult);
                    }
                    else
                    {
                        var opResult = new OperationResult(OperationStatusTypes.Failed, "Unable to Apply License File");
                    }
                }
            }
            catch (AggregateException ex)
            {
                errorMsg = ExceptionHelper.ReportException(ex.InnerException ?? ex);
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                errorMsg = ExceptionHelper.ReportException(ex);
                DebugLogger.LogError(ex);
            }
            // The result is built before cleanup so the JSON reflects the service outcome,
            // whatever happens when the file is deleted.
            var jsonResult = Json(new { error = errorMsg, success = success, preview = preview }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("CommonController.GetCollectionBasedLinkTypes() :: End");

            if (success == false)
            {
                DebugLogger.LogError("Error message is: " + errorMsg);
            }

            // Placed after the catch blocks, so the temp file is removed after both successful and
            // failed previews.
            CommonUtility.DeleteFile(param.FilePath);

            return jsonResult;
        }


        /// <summary>
        /// UploadRulesetFile
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult UploadRulesetFile(IEnumerable<HttpPostedFileBase> files, string uiGuid)
        {
            // Only the first posted file is used. Once validation passes, SaveRulesetFile's result
            // is returned directly, so the JSON at the end is reached only for validation errors
            // or a copy exception, and its resultData is an empty RulesetUploadFileInfo.
            var wordImportFileInfo = new RulesetUploadFileInfo();
            DebugLogger.LogDebug("LicenseController.UploadFile: Start");
             string fileName = string.Empty;
            string errorMsg = string.Empty;
            bool isUploadError = false;
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);

            // The caller's UI guid is put into the request headers under the UI_GUID name before
            // anything else, so code that reads that header later in this request sees it.
            Request.Headers.Add(UI_GUID, uiGuid);
            // A missing user name ends the request here, before the files are examined; this reply
            // uses the default JSON content type, not "text/plain".
            if (string.IsNullOrEmpty(UserName))
                return Json(new { isError = true, errorMessage = "Session is not found. You are attempting to access the requested endpoint without authentication or an active session." });

            // Covers a null collection, an empty collection and a null first entry, any of which
            // can come from model binding.
            if (files == null || files.Count() == 0 || files.FirstOrDefault() == null)
            {
                isUploadError = true;
                errorMsg = "Selected file is invalid.";
            }
            else
            {
                var file = files.FirstOrDefault();
                // A zero-length upload is rejected, for example a form submitted with an empty
                // file input.
                if (file.ContentLength == 0)
                {
                    isUploadError = true;
                    errorMsg = "Selected file size should be greater than 0.";
                }
                else
                {
                    try
                    {
                        Byte[] fileData = null;
                        using (var streamSource = new MemoryStream())
                        {
                            // The whole upload is buffered in memory and handed to SaveRulesetFile
                            // as a byte array.
                            file.InputStream.CopyTo(streamSource);
                            fileData = streamSource.ToArray();
                        }

                        return SaveRulesetFile(file.FileName, fileData);
                    }
                    catch (Exception ex)
                    {
                        errorMsg = ExceptionHelper.ReportException(ex);
                        isUploadError = true;
                    }
                }
            }

            DebugLogger.LogDebug("LicenseController.UploadResponseFile: End");
            // "text/plain" is used as the content type for this upload reply.
            return Json(new { resultData = wordImportFileInfo, isError = isUploadError ? true : false, errorMessage = errorMsg }, "text/plain", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Check if file import requested file name exists
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult isRulesetFileExists(string fileName)
        {
            // Returns {result, isError:false} with result being the service's existence flag, or
            // {isError:true, errorMessage} otherwise. The same message is used for a Failed result
            // and for an exception.
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);
            var jsonResult = new JsonResult();
            try
            {
                // Blocks on the async core; the core catches its own exceptions and returns
                // Failed, which lands in the else branch.
                opResult = isRulesetFileExistsCore(fileName).Result;
                if (opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    jsonResult = Json(new { result = opResult.Tag, isError = false }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    jsonResult = Json(new { isError = true, errorMessage = "Unable to upload file." }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception)
            {
                jsonResult = Json(new { isError = true, errorMessage = "Unable to upload file." }, JsonRequestBehavior.AllowGet);
            }

            return jsonResult;
        }

        /// <summary>
        /// isRulesetFileExistsCore
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<OperationResult> isRulesetFileExistsCore(string fileName)
        {
            // The result stays Failed unless the service returns a success status and a bool body;
            // then Success carries that bool in Tag.
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);
            bool isExists = false;
            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                // Instantiate the HttpClient  
                using (HttpClient client = new HttpClient())
                {
                    // The name is wrapped in an UploadFile entity so the service receives a JSON
                    // object with a FileName field rather than a bare string.
                    torneTo.Web.Common.Entities.UploadFile myFile = new torneTo.Web.Common.Entities.UploadFile();
                    myFile.FileName = fileName;
                
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    string endPointURL = serviceAddress + "/Services/WordImportService.svc/isRulesetFileExists";
                    // StringContent with an encoding sets a text/plain content type; the next line
                    // replaces it with application/json so the service reads the body as JSON.
                    HttpContent payload = new StringContent(torneTo.Web.Common.CommonUtility.Serialize(myFile), Encoding.UTF8);
                    payload.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    HttpResponseMessage response = client.PostAsync(endPointURL, payload).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // Read the file content from response  
                        isExists = await response.Content.ReadAsAsync<bool>();
                        opResult = new OperationResult(OperationStatusTypes.Success, isExists);
                    }
                    else
                    {
                        // On failure the error details are kept in the shared field and logged. If
                        // none can be read, EnsureSuccessStatusCode throws, the catch logs it, and
                        // Failed is returned.
                        this.mLastExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (this.mLastExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(this.mLastExceptionDetails.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return opResult;
        }

        /// <summary>
        /// CopyVersionCore
        /// </summary>
        /// <param name="copyFileData"></param>
        /// <returns></returns>
        private CopyFileResult CopyVersionCore(string copyFileData, FileType fileType)
        {
            // Returns null for an exception, an empty success body or any service error except
            // access-denied. For access-denied it returns a result with IsSuccess false and
            // WaStatusCode set, and CopyVersion treats a null or unsuccessful result as failure.
            DebugLogger.LogStart("CommonController", "CopyVersionCore");
            CopyFileResult copyFileResult = null;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // The target token for the TFS server is sent twice: as the "targtoken" header
                    // and as TargetAccessTokenKey in the body.
                    string targetTfsToken = GetTargetTfsToken(TfsServerURL);
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("targtoken", targetTfsToken);

                    client.Timeout = new TimeSpan(0, 10, 0);
                    // copyFileData is client JSON, already title-sanitized by CopyVersion;
                    // malformed JSON throws here and the general catch returns null.
                    CopyFileParams copyFileParams = JsonConvert.DeserializeObject<CopyFileParams>(copyFileData);
                    string serverUriId = GetServerUriId();
                    string serverUri = VstsHandler.GetServerCompatibleUrl(TfsServerURL, ProjectCollectionName);
                    // Header values are URL-encoded so spaces and non-ASCII characters in server
                    // URIs, collection or project names stay header-safe; a space becomes "+".
                    client.DefaultRequestHeaders.Add("SetServerUri", HttpUtility.UrlEncode(serverUri));
                    client.DefaultRequestHeaders.Add("SetServerUriId", HttpUtility.UrlEncode(serverUriId));
                    client.DefaultRequestHeaders.Add("collectionId", HttpUtility.UrlEncode(ProjectCollectionId));
                    client.DefaultRequestHeaders.Add("collectionName", HttpUtility.UrlEncode(ProjectCollectionName));
                    client.DefaultRequestHeaders.Add("SetProjectName", HttpUtility.UrlEncode(ProjectName));
                    copyFileParams.AccessTokenKey = TokenKey;
                    copyFileParams.TargetAccessTokenKey = targetTfsToken;
                    // The file type name and the user's time-zone offset go in the query string,
                    // and the parameters go in the JSON body.
                    var requestedUrl = mServiceAddress + "/Services/ResourceService.svc/resources/copy/version?filetype=" + fileType.ToString() + "&tzoffset=" + UserTimeZoneOffset.ToString(); ;
                    HttpResponseMessage response = client.PostAsJsonAsync(requestedUrl, copyFileParams).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string content = response.Content.ReadAsStringAsync().Result;
                        // An empty body leaves copyFileResult null even though the status was a
                        // success.
                        if (!string.IsNullOrEmpty(content))
                        {
                            copyFileResult = CommonUtility.Deserialize<CopyFileResult>(content);
                        }
                    }
                    else
                    {
                        // Service error details go into mLastExceptionOccured, which CopyVersion
                        // reads after this method returns to choose its error message.
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);

                            if (mLastExceptionOccured.Status == Convert.ToInt32(WAStatusCode.StatusTFSAcessDeniedError))
                            {
                                // copyFileResult is still null on this path, so a new result is
                                // always created to carry the access-denied status.
                                if (copyFileResult == null)
                                {
                                    copyFileResult = new CopyFileResult();
                                }
                                copyFileResult.WaStatusCode = WAStatusCode.StatusTFSAcessDeniedError;
                                copyFileResult.IsSuccess = false;
                            }
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("CommonController", "CopyVersionCore");
            return copyFileResult;
        }

        /// <summary>
        /// CopyVersion
        /// </summary>
        /// <returns></returns>
        public JsonResult CopyVersion(string copyFileData, string componentName, FileType fileType)
        {
            // The default reply is {result:false}. The outer catch returns early with "Unable to
            // copy file.", which skips the end log.
            DebugLogger.LogStart("CommonController", "CopyVersion");
            JsonResult jsonResult = Json(new { result = false }, JsonRequestBehavior.AllowGet);

            try
            {
                // The telemetry event name includes the file type, for example "Create Copy "
                // followed by the type name, and the component name is attached as the Module
                // property.
                MvcApplication.AppInsights.TrackEvent("Create Copy " + fileType.ToString(),
                     new Dictionary<string, string>()
                     {
                            {"Module", componentName}
                     }, null);

                // Sanitize newTitle to prevent XSS attacks when server parses/stores it
                try
                {
                    // Captures the value of the first "newTitle" string property; the character
                    // class stops at the first double quote, so {"newTitle" : "A<b>"} captures
                    // A<b>.
                    var titleRegex = new Regex("\"newTitle\"\\s*:\\s*\"([^\"]*)\"");
                    var titleMatch = titleRegex.Match(copyFileData);
                    if (titleMatch.Success)
                    {
                        string rawTitle = titleMatch.Groups[1].Value;
                        string sanitizedTitle = torneTo.Web.UI.Helpers.SecurityHelper.SanitizeInput(rawTitle);
                        // Every "newTitle" value in the text is replaced with the sanitized first
                        // match. The match evaluator inserts the title literally, so characters
                        // such as "$1" in it are not treated as substitution patterns.
                        copyFileData = Regex.Replace(copyFileData,
                            "(\"newTitle\"\\s*:\\s*\")[^\"]*(\")",
                            m => m.Groups[1].Value + sanitizedTitle + m.Groups[2].Value);
                    }
                }
                catch { /* If sanitization fails, proceed with original data */ }

                string errorMessage = string.Empty;
                OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);
                OperationResult opOutput = new OperationResult(OperationStatusTypes.Failed);
                // The module controller is chosen by component name. When none is returned, both
                // hooks are skipped and opOutput stays Failed, so even a successful copy answers
                // "Unable to add item".
                ICopyable icpy = UIUtility.GetCopyableFileModuleController(componentName, ControllerContext);
                if (icpy != null)
                {
                    icpy.BeforeCopyFile();
                }
                CopyFileResult copy = CopyVersionCore(copyFileData, fileType);
                if (copy != null && copy.IsSuccess)
                {
                    if (icpy != null)
                    {
                        opOutput = icpy.AfterCopyFile(copy);
                    }
                    if (opOutput.OperationStatus == OperationStatusTypes.Success)
                    {
                        // The after-hook is expected to put a JsonResult in Tag; any other type
                        // throws InvalidCastException, which the outer catch turns into "Unable to
                        // copy file."
                        jsonResult = (JsonResult)(opOutput.Tag);
                    }
                    else
                    {
                        jsonResult = Json(new { result = false, error = "Unable to add item" }, JsonRequestBehavior.AllowGet);
                    }
                }
                else if (mLastExceptionOccured != null)
                {
                    // The status flag (access denied) and the projectStatus flag (object not
                    // found) let the client tell these two permission failures apart from a
                    // general error.
                    if (mLastExceptionOccured.Status == Convert.ToInt32(WAStatusCode.StatusTFSAcessDeniedError))
                    {
                        errorMessage = "The current user does not have permissions to edit/create work items in ADO.";

                        jsonResult = Json(new { result = false, error = errorMessage, status = true }, JsonRequestBehavior.AllowGet);
                    }
                    else if (mLastExceptionOccured.Status == Convert.ToInt32(WAStatusCode.HttpObjectNotFound))
                    {
                        errorMessage = "You don't have permissions on this project/team";

                        jsonResult = Json(new { result = false, error = errorMessage, projectStatus = true }, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                        jsonResult = Json(new { result = false, error = errorMessage }, JsonRequestBehavior.AllowGet);
                    }
                }
                else
                {
                    jsonResult = Json(new { result = false, error = "Unable to add item" }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "";
                errorMessage = ExceptionHelper.ReportException(ex);
                DebugLogger.LogError(ex, "CommonController.CopyVersion() :: End - " + errorMessage);
                jsonResult = Json(new { result = false, error = "Unable to copy file." }, JsonRequestBehavior.AllowGet);
                return jsonResult;
            }
            DebugLogger.LogEnd("CommonController", "CopyVersion");
            return jsonResult;
        }

        /// <summary>
        /// Builds root nodes for a client tree from the compatible projects. Each node gets one
        /// shared "Loading..." child with id "-1" so it appears expandable. If an exception occurs,
        /// the nodes added so far are returned, possibly unsorted.
        /// </summary>
        public JsonResult GetCompatibleProjectsByWorkItemTypes(string targetTfsUrl, string collectionName, string accessToken)
        {
            DebugLogger.LogStart("CommonController", "GetCompatibleProjectsByWorkItemTypes");
            var jqxNodeColl = new JqxProjectNodeCollection();

            try
            {
                ProjectNodeCollection projCollection = GetCompatibleProjectsByWorkItemTypesTask().Result;
                JqxProjectNode loadingNode = new JqxProjectNode() { id = "-1", label = "Loading...", value = "" };

                VSOClientsTokenCache cache = new VSOClientsTokenCache();

                foreach (ProjectNode pNode in projCollection)
                {
                    // ProjectCollectionId must be a GUID string; otherwise the Guid constructor
                    // throws FormatException and the catch ends the loop.
                    pNode.CollectionGuid = new Guid(ProjectCollectionId);
                    JqxProjectNode node = new JqxProjectNode();

                    if (cache.IsTfs2018WithoutShowLoginDialog)
                    {
                        var currentProjUri = ProjectUri;

                        // In this TFS 2018 mode, the node for the current project takes the
                        // session's ProjectUri as its id, so it matches the currentProjectUrl
                        // returned below. The test is a case-sensitive substring check against the
                        // project id.
                        if (currentProjUri.Contains(pNode.ProjectId))
                        {
                            node.id = currentProjUri;
                        }
                        else
                        {
                            // Falls back to the project name when the service gives no URI, so
                            // every node still gets an id.
                            node.id = pNode.ProjectUri != null ? pNode.ProjectUri : pNode.Name;
                        }
                    }
                    else
                    {
                        node.id = pNode.ProjectUri != null ? pNode.ProjectUri : pNode.Name;
                    }

                    node.label = pNode.Name;
                    node.value = pNode.ProjectId;
                    node.items = new List<JqxProjectNode>();
                    node.items.Add(loadingNode);
                    jqxNodeColl.Add(node);
                }

                // Ordinal, case-insensitive ordering by label, so "alpha" sorts before "Beta".
                jqxNodeColl.Sort(delegate (JqxProjectNode node1, JqxProjectNode node2)
                {
                    return string.Compare(node1.label, node2.label, StringComparison.OrdinalIgnoreCase);
                });
            }
            catch (Exception ex)
            {
                ExceptionHelper.ReportException(ex);
            }
            DebugLogger.LogEnd("CommonController", "GetCompatibleProjectsByWorkItemTypes");
            return Json(new { resultData = jqxNodeColl, currentProjectName = ProjectName, currentProjectUrl = ProjectUri }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Delegates to UserController.TeamCollection and maps teams to childless nodes sorted by
        /// label. There is no try/catch, so any exception leaves the action.
        /// </summary>
        public JsonResult GetProjectTeamsCollection(string collectionGuid, string projectUri, string expandNode)
        {
            DebugLogger.LogDebug("CommonController.GetProjectTeamsCollection(): Start");

            var projTeamController = new UserController();
            // Sharing this ControllerContext gives the helper controller the same request, session
            // and user.
            projTeamController.ControllerContext = ControllerContext;
            ProjectNodeCollection projCollection = new ProjectNodeCollection();
            
            projCollection = projTeamController.TeamCollection(collectionGuid, projectUri);

            var jqxNodeColl = new JqxProjectNodeCollection();
            foreach (ProjectNode pNode in projCollection)
            {
                JqxProjectNode node = new JqxProjectNode();
                node.id = pNode.id;
                node.label = pNode.Name;
                // The value is the collection GUID in the default hyphenated format.
                node.value = pNode.CollectionGuid.ToString();
                node.items = new List<JqxProjectNode>();
                jqxNodeColl.Add(node);
            }
            jqxNodeColl.Sort(delegate (JqxProjectNode node1, JqxProjectNode node2)
            {
                return string.Compare(node1.label, node2.label, StringComparison.OrdinalIgnoreCase);
            });
            DebugLogger.LogDebug("CommonController.GetProjectTeamsCollection(): Start");
            return Json(new { resultData = jqxNodeColl, currentProjectName = ProjectName, currentProjectUrl = ProjectUri }, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetCompatibleProjectsListByWorkItemTypes()
        {
            // Returns the raw project nodes sorted by name. If the task faults, the assignment
            // never happens and the initial empty collection is serialized.
            DebugLogger.LogStart("CommonController", "GetCompatibleProjectsListByWorkItemTypes");
            var projNodeCollection = new ProjectNodeCollection();

            try
            {
                projNodeCollection = GetCompatibleProjectsByWorkItemTypesTask().Result;
                projNodeCollection.Sort(delegate (ProjectNode node1, ProjectNode node2)
                {
                    return string.Compare(node1.Name, node2.Name, StringComparison.OrdinalIgnoreCase);
                });
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "GetCompatibleProjectsListByWorkItemTypes");
            }
            DebugLogger.LogEnd("CommonController", "GetCompatibleProjectsListByWorkItemTypes");
            return Json(projNodeCollection, JsonRequestBehavior.AllowGet);
        }

        #endregion
    }
}
