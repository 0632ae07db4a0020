/*
 * Serves the dialogs and JSON data behind report template handling and smart report design. The
 * dialog actions copy their request flags into ViewBag and render partial views, so the views get
 * all their state from those values. GetTemplateFoldersAndSubFolders blocks on an HTTP call to a
 * resource service and returns the folder list, or an empty list on any failure.
 * GetSmartReportXmlParts checks the session, maps the component to a FileType and builds the
 * design model through GetSmartReportXmlDesignParts. It then encrypts item ids in place before
 * returning the JSON.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;


namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        public ActionResult TemplateFileOperation(string containerId, bool isTemplateFolderDDLShow)
        {
            DebugLogger.LogDebug("CommonController.TemplateFileOperation: Start");

            // These ViewBag values are only read by the TemplateFileOperationsDialog partial, so
            // any renamed key must also change there.
            ViewBag.ContainerId = containerId;
            ViewBag.isTemplateFolderDDLShow = isTemplateFolderDDLShow;

            DebugLogger.LogDebug("CommonController.TemplateFileOperation: End");

            return PartialView("TemplateFileOperationsDialog");
        }
		
		public JsonResult GetTemplateFoldersAndSubFolders(FileType fileType, bool loadOnlyMetaTemplateFolders) 
        {
            DebugLogger.LogDebug("CommonController.GetTemplateFoldersAndSubFolders(): Start");
            List<TemplateFolderToScFolderItemDTO> folderList = new List<TemplateFolderToScFolderItemDTO>();

            // Blocks on the async helper. The helper catches its own exceptions and returns an
            // empty list on failure, so this action never sees a service error.
            folderList = GetTemplateFoldersAndSubfoldersRequest(fileType, loadOnlyMetaTemplateFolders).Result;
            
            DebugLogger.LogDebug("CommonController.GetTemplateFoldersAndSubFolders(): End");
            // Without JsonRequestBehavior.AllowGet, MVC refuses to serve this result to a GET
            // request, so callers must POST.
            return Json(folderList);
        }

        private async Task<List<TemplateFolderToScFolderItemDTO>> GetTemplateFoldersAndSubfoldersRequest(FileType fileType, bool loadOnlyMetaTemplateFolders)
        {
            // Starts empty so every failure path below returns an empty list rather than null.
            List<TemplateFolderToScFolderItemDTO> folderList = new List<TemplateFolderToScFolderItemDTO>();
            try
            {
                string smtpService = ConfigurationManager.AppSettings["ServiceAddress"];
                using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
                {
                    // The request below passes an absolute URL, which overrides BaseAddress, so
                    // the "ServiceAddress" setting must be an absolute URI without a trailing
                    // slash.
                    client.BaseAddress = new Uri(smtpService);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The service expects the caller's token in a custom "tokenkey" header rather
                    // than in Authorization.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Ten minutes, since the folder tree can be large and the call blocks the
                    // request thread until it returns.
                    client.Timeout = new TimeSpan(0, 10, 0);


                    // Query values come from ToString, so the enum name and "True"/"False" are
                    // sent as is.
                    var response = client.GetAsync(smtpService + @"/Services/ResourceService.svc/resources/gettemplatefoldersandsubfolders?fileType=" + fileType.ToString() + @"&loadOnlyMetaTemplateFolders=" + loadOnlyMetaTemplateFolders.ToString()).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string contents = response.Content.ReadAsStringAsync().Result;
                        if (contents == null)
                        {
                            DebugLogger.LogDebug("(CommonController) Service response str is null");
                        }
                        else
                        {
                            // If the body deserializes to null, folderList becomes null. The check
                            // below then decides what is returned.
                            folderList = CommonUtility.Deserialize<List<TemplateFolderToScFolderItemDTO>>(contents);
                        }

                        if (folderList == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        //Error handling
                        mLastExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>().ConfigureAwait(false);
                        // The error body is stored in the shared mLastExceptionDetails field. If
                        // it cannot be read as ExceptionDetails, EnsureSuccessStatusCode throws,
                        // and the catch below logs the error and the empty list is returned.
                        if (mLastExceptionDetails != null)
                        {
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                        else
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                // Blocking on .Result wraps failures in AggregateException, so the inner exception
                // is logged to keep the real cause.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return folderList;
        }

        public ActionResult SmartReportDialog(string containerId, bool isTfsEmbedeSmartReport, bool showReportTab, bool showDesignerTab, bool addSignatureButton, bool addHierarchyButton)
        {
            DebugLogger.LogDebug("CommonController.SmartReportDialog(): Start");

            // A missing setting converts to 0. A non-numeric value throws FormatException, and a
            // value above 32767 throws OverflowException.
            int displayWorkItemLimits = Convert.ToInt16(ConfigurationManager.AppSettings["SmartReportDisplayWorkItemLimits"]);
            ViewBag.ContainerId = containerId;
            ViewBag.isTfsEmbedeSmartReport = isTfsEmbedeSmartReport;
            ViewBag.showReportTab = showReportTab;
            ViewBag.showDesignerTab = showDesignerTab;
            ViewBag.displayWorkItemLimits = displayWorkItemLimits;
            ViewBag.addSignatureButton = addSignatureButton;
            ViewBag.addHierarchyButton = addHierarchyButton;
            // This is the only flag computed server-side. SmartReportDialogContent receives it
            // back from the client as testApiWork.
            ViewBag.testApiWork = getIsAllowedTestApiWork();
            DebugLogger.LogDebug("CommonController.SmartReportDialog(): End");

            return PartialView("SmartReportDialog");
        }

        public ActionResult SmartReportDialogContent(string containerId, bool showReportTab, bool showDesignerTab, bool isTfsEmbedeSmartReport, bool addSignatureButton, bool addHierarchyButton, bool testApiWork)
        {
            DebugLogger.LogDebug("CommonController.SmartReportDialogContent(): Start");

            // These keys must match those set by SmartReportDialog, because the content view is
            // loaded with the same flags the dialog received.
            ViewBag.ContainerId = containerId;
            ViewBag.showReportTab = showReportTab;
            ViewBag.showDesignerTab = showDesignerTab;
            ViewBag.isTfsEmbedeSmartReport = isTfsEmbedeSmartReport;
            ViewBag.addSignatureButton = addSignatureButton;
            ViewBag.addHierarchyButton = addHierarchyButton;
            ViewBag.testApiWork = testApiWork;

            DebugLogger.LogDebug("CommonController.SmartReportDialogContent(): Start");

            return PartialView();
        
        }

        [HttpPost]
        public JsonResult GetSmartReportXmlParts(string component)
        {
            DebugLogger.LogDebug("CommonController.GetSmartWordReportParts(): Start");
            try
            {
                // An expired session gets a normal JSON body flagged isUnauthorized instead of an
                // HTTP error status, so the client script must check that flag.
                if (!sessionValidate())
                {
                    return Json(new
                    {
                        isUnauthorized = true,
                        responseText = "Session is not found. You are attempting to access the requested endpoint without authentication or an active session.",
                        result = new object()
                    });
                }

                if (string.IsNullOrEmpty(component))
                {
                    return Json(new { result = "failed", message = "Invalid component name." });
                }

                // An empty string means the component has no report file type, which ends at the
                // generic failure reply at the bottom.
                var fileTypeStr = torneTo.Web.UI.Models.UIUtility.GetFileTypesByComponent(component);                

                if (!string.IsNullOrEmpty(fileTypeStr))
                {
                    // An unknown name makes Enum.Parse throw ArgumentException. The outer catch
                    // returns it as a failed message.
                    FileType fileType = (FileType)Enum.Parse(typeof(FileType), fileTypeStr);

                    var reportParts = this.GetSmartReportXmlDesignParts( fileType );                    
                    // A Failed result is accepted here too. It only produces output if its Tag
                    // holds a JsonResult, otherwise control falls through to the final failure
                    // reply.
                    if(reportParts.OperationStatus == OperationStatusTypes.Success || reportParts.OperationStatus == OperationStatusTypes.Failed)
                    {
                        var resultReport = reportParts.Tag as JsonResult;
                        if (resultReport?.Data != null)
                        {
                            // Data is an anonymous object, so reflection reads its "itemList"
                            // property. If it is missing or of another type, the ids are returned
                            // unencrypted.
                            var itemList = resultReport.Data.GetType().GetProperty("itemList")?.GetValue(resultReport.Data)
                                as List<Models.ProjecBasedDataInfo.JQXItemInfoReuseBaseline>;

                            if (itemList != null)
                            {
                                foreach (var item in itemList)
                                {
                                    if (!string.IsNullOrEmpty(item.id))
                                    {
                                        // Items are changed in place, so the JsonResult returned
                                        // below already carries the encrypted id and parentid
                                        // values.
                                        item.id = ToBase64UrlEncode(CommonUtility.EncryptString(item.id, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "MD5", 3, "IV_PLACEHOLDER_1", 256));
                                    }
                                    if (!string.IsNullOrEmpty(item.parentid))
                                    {
                                        item.parentid = ToBase64UrlEncode(CommonUtility.EncryptString(item.parentid, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "MD5", 3, "IV_PLACEHOLDER_1", 256));
                                    }
                                }
                            }
                        }
                        if (resultReport != null)
                        {
                            return resultReport;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // The exception message goes to the client in the same shape as the other failure
                // replies.
                return Json(new { result = "failed", message = ex.Message });
            }
            DebugLogger.LogDebug("CommonController.GetSmartWordReportParts(): End");
            return Json(new { result = "failed", message = "" });
        }

        /// <summary>
        /// Works on a JSON string instead of the model. It encrypts only data.item[].id, leaving
        /// parentid as is. Input without that array is returned unchanged, and input that is not a
        /// JSON object makes JObject.Parse throw.
        /// </summary>
        private string EncryptItemIdsInJson(string jsonInput)
        {
            Newtonsoft.Json.Linq.JObject jsonObject = Newtonsoft.Json.Linq.JObject.Parse(jsonInput);

            var items = jsonObject["data"]?["item"] as Newtonsoft.Json.Linq.JArray;
            if (items == null)
                return jsonInput;

            foreach (var item in items)
            {
                var idToken = item["id"];
                if (idToken != null && !string.IsNullOrEmpty(idToken.ToString()))
                {
                    string encryptedId = ToBase64UrlEncode(CommonUtility.EncryptString(idToken.ToString(), "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "MD5", 3, "IV_PLACEHOLDER_1", 256));
                    item["id"] = encryptedId;
                }
            }

            // The output is always re-serialized with indentation, so it differs in layout from
            // the input even when no id is present.
            return jsonObject.ToString(Newtonsoft.Json.Formatting.Indented);
        }

        private OperationResult GetSmartReportXmlDesignParts(FileType fileType)
        {
            DebugLogger.LogDebug("CommonController.GetSmartReportXmlDesignParts(): Start");

            // Starts as Failed so any exception below leaves a result with no JsonResult attached.
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);

            try
            {
                // Blocks on the async configuration load. A fault there reaches the catch and
                // leaves opResult as Failed.
                SmartReportConfiguration templateDetails = GetReportConfigurationData(fileType, ConfigurationItem.Xml).Result;

                JsonResult jsonResult = GetAllJQXModelForXmlReportParts(templateDetails, fileType);

                // Lifts the serializer's default length limit, which a large report model would
                // otherwise exceed with an exception when the result executes.
                jsonResult.MaxJsonLength = int.MaxValue;

                opResult = new OperationResult(OperationStatusTypes.Success, jsonResult);

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("CommonController.GetSmartReportXmlDesignParts(): End");

            return opResult;
        }
    }
}
