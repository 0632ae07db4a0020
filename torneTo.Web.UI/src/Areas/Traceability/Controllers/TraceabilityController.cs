/*
 * Serves the traceability area's pages and sends a few of its requests to a backend service over
 * HTTP. The view actions fill ViewBag and ViewData from license features, collection settings and
 * the project's work item types before rendering. The two count actions post a filter object to
 * the project data service and wrap the count or the error in a JSON payload. The attachment
 * download action calls a private helper that posts the attachment id to the traceability service
 * and streams back the returned bytes. Failed service calls store the service's error in the
 * mLastExceptionOccured field, and the count actions read it to build IsError.
 */
#pragma warning disable 1591
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using Common = torneTo.Web.Common;

namespace torneTo.Web.UI.Areas.Traceability.Controllers
{
    /// <summary>
    /// Controller .
    /// </summary>
    public partial class TraceabilityController : BaseController, IFileManagement, IWIManagment, ICountableComponent,
                                          IJobManagement, ISmartReportGenerator
    {
        /// <summary>
        /// Property to store last exception.
        /// </summary>
        private Common.ExceptionDetails mLastExceptionOccured;

        /// <summary>
        /// Property to SmartReportWIBasedDic.
        /// </summary>
        private Dictionary<int, int> mSmartReportWIBasedDic;

        #region Constants

        /// <summary>
        /// Session Key.
        /// </summary>
        private const string SESSION_ALL_TRACEABILITY_FILES = "alltraceabilityfiles";

        /// <summary>
        /// Session Key.
        /// </summary>
        private const string SESSION_CURRENT_TRACEABILITY_DATASOURCE = "traceabilityDataSource";

        /// <summary>
        /// Session Key.
        /// </summary>
        private const string SESSION_CURRENT_HORIZONTAL_TRACEABILITY_DATASOURCE =
                                                        "horizontalTraceabilityDataSource";
        /// <summary>
        /// Session Key.
        /// </summary>
        private const string SESSION_CURRENT_HORIZONTAL_TRACEABILITY_DATASOURCE_CUSTOMFIELD =
                                                        "horizontalTraceabilityDataSourceCustomField";
        /// <summary>
        /// Const tab key for File Manager.
        /// </summary>
        private const string CONST_TRACEABILITY_TAB_STRING =
                    "TRACEABILITY|Traceability|Traceability|Traceability|ig-traceability-container"
                    + "|torneTo.Web.Traceability";

        /// <summary>
        /// Const grid requets error message.
        /// </summary>
        private const string CONST_GRIDLOADING_SOME_ERROR = "An error occurred while fetching data. See the log file.";

        /// <summary>
        /// Const GenerateITMQueryType QueryType.
        /// </summary>
        private const string CONST_GENERATE_ITM_QUERY_TYPE = "generateITMQueryType";

        /// <summary>
        /// Const GenerateITMWIType QueryType.
        /// </summary>
        private const string CONST_GENERATE_ITM_WI_TYPE = "generateITMWIType";

        /// <summary>
        /// Const GenerateHMQueryType QueryType.
        /// </summary>
        private const string CONST_GENERATE_HM_QUERY_TYPE = "generateHMQueryType";

        /// <summary>
        /// Const GenerateHMWIType QueryType.
        /// </summary>
        private const string CONST_GENERATE_HM_WI_TYPE = "generateHMWIType";

        /// <summary>
        /// Const Traceability link tag name.
        /// </summary>
        private const string CONST_TRACEABILITY_LINK = "[traceabilitylink]";

        /// <summary>
        /// Const trace report link tag name.
        /// </summary>
        private const string CONST_TRACEABILITY_REPORT_LINK = "[traceabilityfilelink]";

        /// <summary>
        /// Const trace report link tag name.
        /// </summary>
        private const string CONST_TRACEABILITY_NAME = "[traceabilityname]";

        /// <summary>
        /// Traceability Email Subject.
        /// </summary>
        private const string CONST_TRACEABILITY_GENERATION_EMAIL_SUBJECT =
                                                "[Notifier] Access generated traceability file";

        /// <summary>
        /// Traceability export to excel  Email Subject.
        /// </summary>
        private const string CONST_TRACEABILITY_EXPORT_TO_EXCEL_GENERATION_EMAIL_SUBJECT =
                                                "[Notifier] Access generated traceability excel file";

        /// <summary>
        /// Const trace rel server tage.
        /// </summary>
        private const string CONST_TRACEABILITY_ID_TAG = "[traceabilityrelserverpath]";

        /// <summary>
        /// Const trace rel server tage.
        /// </summary>
        private const string CONST_TRACEABILITY_EXCEL_ID_TAG = "[traceabilityexcelid]";

        /// <summary>
        /// Const url id attribute.
        /// </summary>
        private const string CONST_TRACEABILITY_URL_ID_ATTRIBUTE = "[urlidattribute]";

        /// <summary>
        /// modulecommandattribute attribute.
        /// </summary>
        private const string CONST_TRACEABILITY_URL_MODULE_COMMAND_TYPE_ATTRIBUTE = "modulecommandtype=";

        /// <summary>
        /// modulecommandattribute attribute value.
        /// </summary>
        private const string CONST_TRACEABILITY_URL_MODULE_COMMAND_TYPE_ATTRIBUTE_VALUE = "[modulecommandattribute]";

        /// <summary>
        /// Const trace report link tag name.
        /// </summary>
        private const string CONST_TEST_STEP_RUN = "Test Step Run";

        #endregion

        #region Actions
        /// <summary>
        /// This handles the Main index actionresult
        /// </summary>
        /// <returns>This returns the ActionResult.</returns>
        public ActionResult Traceability()
        {
            // Stores the pipe-delimited tab descriptor in the base controller's SelectedTab
            // property before the default view is returned.
            SelectedTab = CONST_TRACEABILITY_TAB_STRING;
            return this.View();
        }

        /// <summary>
        /// This handles the left panel actionresult
        /// </summary>
        /// <returns>This returns the ActionResult.</returns>
        public ActionResult TraceabilityLeftPanel()
        {
            // Enum ToString yields the member name, so the left panel view receives the text
            // "Traceability" under the "filetypes" key.
            string tempFileType = Common.FileType.Traceability.ToString();
            ViewData["filetypes"] = tempFileType;
            return this.View();

        }

        /// <summary>
        /// This handles the main panel actionresult
        /// </summary>
        /// <returns>This returns the ActionResult.</returns>
        public ActionResult TraceabilityMainPanel()
        {
            //setting embed mode
            ViewBag.isEmbed = Common.CommonUtility.HasConfigurationState(Common
                .ConfigurationStateFields.Embed);

            // All three flags start false, so a missing license, a missing feature list or missing
            // settings leave the matching features off in the view.
            bool isLiteEnabled = false;
            bool isCopilotPermisionEnable = false;
            bool isTsdUsed = false;
            if (LicenseInformation?.AllowedFeatures != null)
            {
                // The Copilot lite flag is set only when the allowed features contain this exact
                // name; it decides whether collection settings are fetched below.
                isTsdUsed = LicenseInformation.AllowedFeatures.Any(x =>
                    x.Equals("torneTo.Web.Copilot4DevOpsLite"));
                // The test management API feature sets TestApiWork on its own, with no link to the
                // Copilot check.
                if (LicenseInformation.AllowedFeatures.Any(x =>
                    x.Equals("torneTo.Web.TestManagementAPI")))
                {
                    isLiteEnabled = true;
                }
            }

            // Collection settings are fetched from the service only when the Copilot lite feature
            // is licensed; otherwise IsCopilotApprovedByAdmin stays false and no service call is
            // made.
            if (isTsdUsed)
            {
                Common.CollectionSettings collectionSettings = GetCollectionSettingsFromService(
                    ProjectCollectionName, ProjectCollectionId);

                // Each level of the settings chain is checked, so a null at any level leaves the
                // Copilot permission flag false.
                if (collectionSettings != null &&
                    collectionSettings.UserSettings != null &&
                    collectionSettings.UserSettings.GeneralSettings != null)
                {
                    // The as-cast yields null when GeneralSettings is not a Common.GeneralSettings
                    // instance, and then the flag stays false.
                    Common.GeneralSettings generalSettings =
                        collectionSettings.UserSettings.GeneralSettings as Common.GeneralSettings;

                    if (generalSettings != null)
                    {
                        // The null-conditional operators give null when PermissionsSettings or its
                        // ConfigField list is absent; otherwise Find returns the first field whose
                        // name equals "ApplyCopilotPermissions" under a culture-sensitive,
                        // case-sensitive comparison.
                        Common.ConfigField applyCopilotPermission = generalSettings.PermissionsSettings?
                            .ConfigField?.Find(cf => string.Compare(
                                    cf.Name,
                                    "ApplyCopilotPermissions",
                                    StringComparison.CurrentCulture) == 0);
                        if (applyCopilotPermission != null)
                        {
                            // bool.TryParse accepts "true" or "false" in any letter case, so
                            // "True" gives true, while a value such as "yes" or "1" fails to parse
                            // and leaves the flag false.
                            if (bool.TryParse(applyCopilotPermission.Value, out bool result))
                            {
                                isCopilotPermisionEnable = result;
                            }
                        }
                    }
                }
            }

            // Both flags reach the main panel view through ViewBag, next to the embed flag set
            // earlier.
            ViewBag.IsCopilotApprovedByAdmin = isCopilotPermisionEnable;
            ViewBag.TestApiWork = isLiteEnabled;

            return View();
        }

        /// <summary>
        /// Returns the PartialView.
        /// </summary>
        /// <returns>Returns the PartialView.</returns>
        public ActionResult TraceabilityEditorPartialView()
        {
            // The list starts empty, so the view gets an empty work item type list when project
            // info or its type list is missing.
            List<string> testPlanList = new List<string>();
            if (TfsProjectInfo != null && TfsProjectInfo.WorkItemTypes != null)
            {
                // Visible and hidden work item types are merged into one list and sorted with the
                // default string comparer; a name present in both lists appears twice.
                testPlanList = TfsProjectInfo.WorkItemTypes.ToList();
                testPlanList.AddRange(TfsProjectInfo.HiddenWorkItemTypes.ToList());
                testPlanList.Sort();
            }
            // The fixed run-state options reach the view in this insertion order, with "[Any]"
            // first, and are not sorted.
            List<string> runStateList = new List<string>();
            runStateList.Add("[Any]");
            runStateList.Add("Unspecified");
            runStateList.Add("NotStarted");
            runStateList.Add("InProgress");
            runStateList.Add("Completed");
            runStateList.Add("Aborted");
            runStateList.Add("Waiting");
            runStateList.Add("NeedsInvestigation");

            ViewData["runStates"] = runStateList;
            ViewData["WorkItemTypes"] = testPlanList;

            return PartialView();
        }

        /// <summary>
        /// Returns Partial view of Traceability Generation Area.
        /// </summary>
        /// <returns>Returns Partial view in ActionResult.</returns>
        public ActionResult TraceabilityGenerationTasksPartialView()
        {
            // Builds the same merged and sorted work item type list as the editor view, but passes
            // no run states.
            List<string> testPlanList = new List<string>();
            if (TfsProjectInfo != null && TfsProjectInfo.WorkItemTypes != null)
            {
                testPlanList = TfsProjectInfo.WorkItemTypes.ToList();
                testPlanList.AddRange(TfsProjectInfo.HiddenWorkItemTypes.ToList());
                testPlanList.Sort();
            }
            ViewData["WorkItemTypes"] = testPlanList;
            return PartialView();
        }
        /// <summary>
        /// This method is to get query count
        /// </summary>
        /// <param name="tmCustomFields">Traceability Query Custom Fields Object.</param>
        /// <returns>returns JsonResult</returns>
        public async Task<JsonResult> GetQueryCount(Common.TraceabilityMatrixQueryTypeField tmCustomFields)
        {
            // Posts the query-type filter to the project data service and returns its work item
            // count as JSON.
            Common.DebugLogger.LogDebug("TraceabilityController.GetQueryCount: Start");
            // The request URL is absolute, built as service address, then data info path, then
            // "/query/workitemcount", so the client's BaseAddress does not change where the
            // request goes.
            string serviceModule = string.Format("{0}{1}/query/workitemcount", mServiceAddress,
                SERVICE_PROJECT_DATA_INFO_PATH);
            // Both values start empty, so the JSON always carries count and ErrorMessage even when
            // one of them is never set.
            string count = string.Empty;
            string errorMessage = string.Empty;
            try
            {
                // A new HttpClient is created for this call and disposed when the using block
                // ends.
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.BaseAddress = new System.Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new
                        System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    // The tokenkey header carries the current TokenKey to the service with every
                    // request from this client.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // A ten-minute timeout; when it expires, the blocking .Result throws an
                    // AggregateException that the first catch turns into ErrorMessage.
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // Blocking on .Result wraps any send failure in an AggregateException, which
                    // is why that type is caught separately below.
                    System.Net.Http.HttpResponseMessage response = client.PostAsJsonAsync(serviceModule,
                        tmCustomFields).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // The body is read as a string, so the count reaches the client as text
                        // rather than as a number.
                        count = await response.Content.ReadAsAsync<string>();
                    }
                    else
                    {
                        // On a non-success status the body is read as ExceptionDetails, and a
                        // non-null result is what makes IsError true;
                        // CurrentTraceabilityDataSource is cleared in the same branch.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<Common.ExceptionDetails>();
                        CurrentTraceabilityDataSource = null;
                        if (mLastExceptionOccured != null)
                        {
                            Common.DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        else
                        {
                            // When no error details could be read, this throws
                            // HttpRequestException, which the general catch logs and whose message
                            // becomes ErrorMessage.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                // The inner exception is logged and its message is returned when present, because
                // it holds the real cause hidden by the AggregateException wrapper.
                Common.DebugLogger.LogError(ex.InnerException ?? ex);
                if (ex.InnerException != null)
                {
                    errorMessage = ex.InnerException.Message;
                }
                else
                {
                    errorMessage = ex.Message;
                }
            }
            catch (Exception ex)
            {
                Common.DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }

            // IsError depends only on mLastExceptionOccured, so an exception caught above sets
            // ErrorMessage without making IsError true; AllowGet lets the JSON be returned to GET
            // requests.
            JsonResult queryresults = Json(new
            {
                count = count,
                IsError = mLastExceptionOccured != null,
                ErrorMessage = errorMessage
            }, JsonRequestBehavior.AllowGet);
            Common.DebugLogger.LogDebug("TraceabilityController.GetQueryCount: End");
            return queryresults;
        }
        /// <summary>
        /// This method is to get query count
        /// </summary>
        /// <param name="tmCustomFields">Traceability Query Custom Fields Object.</param>
        /// <returns>returns JsonResult</returns>
        public async Task<JsonResult> GetQueryCountForWIType(Common.TraceabilityMatrixCustomeFields tmCustomFields)
        {
            // Runs the same request and error flow as GetQueryCount, but posts the work-item-type
            // filter to the "/query/witype/workitemcount" endpoint; the debug log lines still
            // carry GetQueryCount's name.
            Common.DebugLogger.LogDebug("TraceabilityController.GetQueryCount: Start");
            string serviceModule = string.Format("{0}{1}/query/witype/workitemcount", mServiceAddress,
                SERVICE_PROJECT_DATA_INFO_PATH);
            string count = string.Empty;
            string errorMessage = string.Empty;
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.BaseAddress = new System.Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new
                        System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    System.Net.Http.HttpResponseMessage response = client.PostAsJsonAsync(serviceModule,
                        tmCustomFields).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        count = await response.Content.ReadAsAsync<string>();
                    }
                    else
                    {
                        mLastExceptionOccured = await response.Content.ReadAsAsync<Common.ExceptionDetails>();
                        // A failed count request clears the current traceability data source here
                        // as well, the same as in GetQueryCount.
                        CurrentTraceabilityDataSource = null;
                        if (mLastExceptionOccured != null)
                        {
                            Common.DebugLogger.LogError(mLastExceptionOccured.Details);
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
                // Unwraps the AggregateException raised by the blocking .Result so the log and
                // ErrorMessage show the inner cause.
                Common.DebugLogger.LogError(ex.InnerException ?? ex);
                if (ex.InnerException != null)
                {
                    errorMessage = ex.InnerException.Message;
                }
                else
                {
                    errorMessage = ex.Message;
                }
            }
            catch (Exception ex)
            {
                Common.DebugLogger.LogError(ex);
                errorMessage = ex.Message;
            }

            JsonResult queryresults = Json(new
            {
                count = count,
                IsError = mLastExceptionOccured != null,
                ErrorMessage = errorMessage
            }, JsonRequestBehavior.AllowGet);
            Common.DebugLogger.LogDebug("TraceabilityController.GetQueryCount: End");
            return queryresults;
        }

        #region Copilot

        /// <summary>
        /// Traceability report download.
        /// </summary>
        /// <param name="fileName">returns filename.</param>
        /// <param name="uiGuid">Uniques Guid of UI call.</param>
        /// <returns>Returns FileResult of attachment.</returns>
        [FileDownload("fileDownload", "/")]
        public FileResult GetTestResultAttachment(string fileName, string uiGuid)
        {
            // Downloads a test result attachment by its file id and returns it as a binary file.
            Common.DebugLogger.LogStart(nameof(TraceabilityController),
                nameof(GetTestResultAttachment));

            // Adds the caller's uiGuid to the request headers under the UI_GUID key before any
            // other work.
            Request.Headers.Add(UI_GUID, uiGuid);

            Common.DebugLogger.LogDebug($"fileName: {fileName}");

            // A null or empty file name throws at once, before any service call or try block, so
            // that error is not logged a second time by the catch below.
            if (string.IsNullOrEmpty(fileName))
            {
                Common.DebugLogger.LogError("Test result attachment filename is not avaliable");
                throw new Exception("Unbale get test result attachment");
            }

            try
            {
                // Only FileId is set, taken from fileName; the service is expected to fill in the
                // content and the file name.
                var attachmentInfo = new Common.Entities.AttachmentInfo();
                Common.Entities.AttachmentInfo resultAttachment = null;
                attachmentInfo.FileId = fileName;

                // Blocks on the helper, which catches its own exceptions and returns null on any
                // failure.
                resultAttachment = GetTestResultAttachmentContentFromService(attachmentInfo).Result;

                // The end marker is logged before the result is checked, so it appears even when
                // the method goes on to throw.
                Common.DebugLogger.LogEnd(nameof(TraceabilityController),
                    nameof(GetTestResultAttachment));

                // A null attachment or null content throws here; the catch below logs it and the
                // final throw reports the same message, so every failure ends with one exception
                // text.
                if (resultAttachment == null || resultAttachment.FileContent == null)
                {
                    throw new Exception("Unbale get test result attachment");
                }
                else
                {
                    // The bytes are sent as application/octet-stream, with the service-supplied
                    // name as the download file name.
                    return File(resultAttachment.FileContent, "application/octet-stream",
                        resultAttachment.FileName);
                }
            }
            catch (Exception ex)
            {
                // Logs the inner exception when present, otherwise the exception itself; execution
                // then falls through to the final throw.
                Common.DebugLogger.LogError(ex.InnerException ?? ex);
            }

            // Reached only when the try block failed, since its success path returns a file.
            throw new Exception("Unbale get test result attachment");
        }
        /// <summary>
        /// Returns Attachment Content.
        /// </summary>
        /// <param name="attachmentInfo">Attachment Info.</param>
        /// <returns>returns Attachment Info asynchronusly.</returns>
        private async Task<Common.Entities.AttachmentInfo> GetTestResultAttachmentContentFromService(
            Common.Entities.AttachmentInfo attachmentInfo)
        {
            // Posts the attachment info to the traceability service and returns the attachment it
            // sends back, or null on failure.
            Common.DebugLogger.LogStart(nameof(TraceabilityController),
                nameof(GetTestResultAttachmentContentFromService));

            Common.Entities.AttachmentInfo resultAttachment = null;

            try
            {
                // string.Format with no arguments returns the literal, so serviceModule is just
                // the endpoint path.
                var serviceModule = string.Format("/GetTestResultAttachmentContent");

                // The URL is the service address, then the traceability service path, then
                // "/GetTestResultAttachmentContent".
                string serviceUrl =
                    $"{mServiceAddress}{SERVICE_TRACEABILITY}{serviceModule}";

                using (var client = new System.Net.Http.HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();

                    client.DefaultRequestHeaders.Accept.Add(new
                        System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Twenty-minute timeout, twice that of the count requests, to leave room for
                    // large attachment content.
                    client.Timeout = new TimeSpan(0, 20, 0);

                    System.Net.Http.HttpResponseMessage response = client.PostAsJsonAsync(serviceUrl,
                        attachmentInfo).Result;

                    // A non-success status throws here and is caught below, so in that case the
                    // method returns null.
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // ConfigureAwait(false) lets the continuation run without the captured
                        // request context, which the calling action is blocking on with .Result.
                        resultAttachment = await response.Content.ReadAsAsync<Common.Entities.AttachmentInfo>()
                            .ConfigureAwait(false);
                    }
                    else
                    {
                        mLastExceptionOccured = await response.Content.ReadAsAsync<Common.ExceptionDetails>()
                            .ConfigureAwait(false);

                        if (mLastExceptionOccured != null)
                        {
                            // Error details returned by the service are reported through
                            // ExceptionHelper and logged, and are also kept in
                            // mLastExceptionOccured.
                            ExceptionHelper.ReportException(mLastExceptionOccured);
                            Common.DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        else
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged and swallowed; resultAttachment stays null, and the
                // calling action turns that into its own exception.
                Common.DebugLogger.LogError(ex);
            }

            Common.DebugLogger.LogEnd(nameof(TraceabilityController),
    nameof(GetTestResultAttachmentContentFromService));

            return resultAttachment;
        }
        #endregion
        #endregion

    }

}
#pragma warning restore 1591
