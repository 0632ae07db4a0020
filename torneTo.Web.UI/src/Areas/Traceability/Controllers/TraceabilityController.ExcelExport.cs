/*
 * Builds traceability Excel workbooks and either streams them to the browser or uploads them,
 * base64-encoded, to a document-management service, and also assembles notification emails that
 * link back into the application. Each export action first decodes and decrypts the template path,
 * picks the output extension from that template, then hands its data to TMExportToExcel, whose
 * MemoryStream is copied into a byte array. The two upload actions pass that array through
 * UploadFileToDocumentManagementLibrary, which posts JSON to the service. The email senders build
 * an EmailInfo by replacing placeholders in a URL and a content template, then post it through
 * SendEmailTask. Failures inside the export try blocks are logged, together with the exporter's
 * ErrorLog, and reach the caller only as a generic exception.
 */
namespace torneTo.Web.UI.Areas.Traceability.Controllers
{
    using torneTo.Web.Common;
    using torneTo.Web.Common.Entities;
    using torneTo.Web.UI.Controllers;
    using torneTo.Web.UI.Models;
    using torneTo.Web.UI.Models.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Web.Mvc;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.IO;
    using System.Net.Http;
    using System.Web;
    using System.Diagnostics;
    using Newtonsoft.Json;
    using Syncfusion.XlsIO;

    /// <summary>
    /// Traceability controller class
    /// </summary>
    public partial class TraceabilityController : BaseController, IFileManagement, IWIManagment, ICountableComponent, IJobManagement, ISmartReportGenerator
    {
        /// <summary>
        /// upload export to excel file to DMS
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fieldStructure"></param>
        /// <param name="linkFilterType"></param>
        /// <param name="templatePath"></param>
        /// <param name="dmsFolderPath"></param>
        /// <param name="isOverwrite"></param>
        /// <param name="isSaveToLibrary"></param>
        /// <returns></returns>
        public JsonResult UploadIMExportToExcelFileToDMS(string fileName, string fieldStructure, string linkFilterType, string templatePath, string dmsFolderPath, bool isOverwrite, bool isSaveToLibrary)
        {
            // Exports the current traceability matrix held on the controller, not data posted with
            // the request, and uploads the workbook to the document-management service, answering
            // with the service's isError, message and code as JSON.
            DebugLogger.LogStart(nameof(TraceabilityController), nameof(UploadIMExportToExcelFileToDMS));
            // The template path arrives base64-url encoded and encrypted. It is decoded and then
            // decrypted with the controller's encPass, sSalt and sVector before any use, because
            // both the extension choice and the exporter need the plain path.
            templatePath = CommonUtility.DecryptString(CommonController.FromBase64UrlDecode(templatePath), encPass, sSalt, "MD5", 3, sVector, 256);
            string templateExtension = GetExtensionFromTemplatePath(templatePath);
            // fileName arrives without an extension. For example, "Matrix" with a template ending
            // in ".xltm" becomes "Matrix.xlsm", and with any non-macro template it becomes
            // "Matrix.xlsx".
            fileName = fileName + templateExtension;
            // The grid data comes from the CurrentTraceabilityDataSource property. If it is null,
            // nothing has been loaded for this controller, so the action throws before any
            // conversion or timing starts.
            TraceabilityGridDataSource gridDataSource = this.CurrentTraceabilityDataSource;
            if (gridDataSource == null)
            {
                DebugLogger.LogError("traceability datasource is not avaliable");
                DebugLogger.LogEnd(nameof(TraceabilityController), nameof(UploadIMExportToExcelFileToDMS));
                throw new System.Exception("Unbale to create export to excel file");
            }
            // TMExportToExcel's constructor takes the row and column collections as serialized
            // strings. A null side is left as an empty string rather than being serialized.
            string rowWIDatasourceJson = string.Empty;
            string columnWIDatasourceJson = string.Empty;
            if (gridDataSource.rowDataSource != null)
            {
                rowWIDatasourceJson = CommonUtility.Serialize(gridDataSource.rowDataSource);
            }

            if (gridDataSource.columnDataSource != null)
            {
                columnWIDatasourceJson = CommonUtility.Serialize(gridDataSource.columnDataSource);
            }

            Stopwatch timer = new Stopwatch();
            timer.Start();
            // Enum.TryParse ignores case here, so "alllinks" and "AllLinks" both parse. On failure
            // it writes the enum's default value into the out variable, which is why AllLinks is
            // assigned again in the fallback branch.
            TMExportToExcel.TraceabilityLinkFilter linkFilter = TMExportToExcel.TraceabilityLinkFilter.AllLinks;
            
            if (!Enum.TryParse(linkFilterType, true, out linkFilter))
            {
                linkFilter = TMExportToExcel.TraceabilityLinkFilter.AllLinks;
            }
            TMExportToExcel tmExportToExcel = new TMExportToExcel(rowWIDatasourceJson, columnWIDatasourceJson, fieldStructure);
            // Fills the exporter's work item type colour table before the conversion call uses the
            // exporter.
            SetExportToExcelProperties(tmExportToExcel);
            try
            {
                byte[] excelFile = null;
                // ToArray copies the whole buffer whatever the stream position is, so the stream
                // can be disposed straight after the copy.
                using (MemoryStream stream = tmExportToExcel.TMToExcelConversion(linkFilter, templatePath))
                {                    
                    excelFile = stream.ToArray();
                }
                timer.Stop();
                DebugLogger.LogDebug($"Time taken to generate horizontal export to excel file is:{timer.Elapsed}");
                // Restart zeroes the elapsed time, so the next log line measures only the base64
                // encoding and the upload.
                timer.Restart();

                //save excel file in base64 encoded format
                string excelFileBase64String = Convert.ToBase64String(excelFile);
                   
                UploadFile uploadFileInfo = new UploadFile()
                {
                    FileName = fileName,
                    Base64String = excelFileBase64String,
                    FilePath = dmsFolderPath,
                    IsOverwrite = isOverwrite
                };

                // The call blocks on .Result until the upload finishes.
                // UploadFileToDocumentManagementLibrary catches its own exceptions and returns
                // null on any failure, so the null test below is the only failure signal from the
                // upload.
                DocumentManagementResponse result = UploadFileToDocumentManagementLibrary(uploadFileInfo).Result;
                timer.Stop();
                DebugLogger.LogDebug($"Time taken to upload horizontal export to excel file is: {timer.Elapsed}.");
                // This throw happens inside the try, so the catch below logs it and the method
                // then ends with the generic exception at its bottom instead of this message.
                if (result == null)
                {
                    throw new System.Exception("Unbale to create/upload export to excel file");
                }
                DebugLogger.LogDebug($"file upload status isError:{result.isError} code:{result.code} msg:{result.message}");
                // JsonRequestBehavior.AllowGet lets the JSON be returned to GET requests as well
                // as POSTs.
                JsonResult returnData = this.Json(new { isError = result.isError, message = result.message, code = result.code }, JsonRequestBehavior.AllowGet);
                DebugLogger.LogEnd(nameof(TraceabilityController), nameof(UploadIMExportToExcelFileToDMS));
                return returnData;
            }
            catch (System.Exception ex)
            {
                // Logs the inner exception when there is one, which unwraps exceptions wrapped by
                // the conversion or by the blocking .Result calls.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            // The exporter keeps its own error text in ErrorLog, which is logged separately
            // because the caught exception may not carry it.
            if (!string.IsNullOrEmpty(tmExportToExcel.ErrorLog))
            {
                DebugLogger.LogError("ExportToExcel Error: " + tmExportToExcel.ErrorLog);
            }
            // Reached only after the try block failed, so a failed export never returns a JSON
            // result and always surfaces as an exception.
            throw new System.Exception("Unbale to create export to excel file");
        }

        /// <summary>
        /// export to excel for horizontal matrix
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="columnStructure"></param>
        /// <param name="isMergeView"></param>
        /// <param name="templatePath"></param>
        /// <param name="datasource"></param>
        /// <returns></returns>
        [HttpPost]
        [FileDownload("fileDownload", "/")]
        public async Task<FileResult> ExportToExcelHM(string fileName, string columnStructure, bool isMergeView, string templatePath, string datasource)
        {
            // Converts posted horizontal-matrix data into a workbook and returns it as a file
            // download. Unlike the upload action above, the data comes in the datasource parameter
            // rather than from a controller property.
            DebugLogger.LogDebug("TraceabilityController.ExportToExcelHM: Start");

            // The template path is decoded, decrypted and given an extension exactly as in the
            // upload actions, so all three produce the same extension for the same template.
            templatePath = CommonUtility.DecryptString(CommonController.FromBase64UrlDecode(templatePath), encPass, sSalt, "MD5", 3, sVector, 256);
            string templateExtension = GetExtensionFromTemplatePath(templatePath);
            fileName = fileName + templateExtension;
            DebugLogger.LogDebug($"fileName: {fileName}");
            if (string.IsNullOrEmpty(fileName))
            {
                DebugLogger.LogError("horizontal matrix filename is not avaliable");
                DebugLogger.LogDebug("TraceabilityController.ExportToExcelHM: End");
                throw new System.Exception("Unbale to create export to excel file");
            }

            // The column structure and the posted data are both required. Each guard logs the
            // reason and throws before the timer and the exporter are created.
            if (string.IsNullOrEmpty(columnStructure))
            {
                DebugLogger.LogError("horizontal matrix column structure is not avaliable");
                DebugLogger.LogDebug("TraceabilityController.ExportToExcelHM: End");
                throw new System.Exception("Unbale to create export to excel file");
            }

            if (string.IsNullOrEmpty(datasource))
            {
                DebugLogger.LogError("string.IsNullOrEmpty(datasource)");
                DebugLogger.LogDebug("TraceabilityController.ExportToExcelHM: End");
                throw new System.Exception("Unbale to create export to excel file");
            }

            // The horizontal data source held on the controller must exist even though the
            // workbook is built from the posted datasource string. Here it is only tested for
            // null.
            if (this.CurrentHorizontalTraceabilityDataSource == null)
            {
                DebugLogger.LogError("horizontal matrix datasource is not avaliable");
                DebugLogger.LogDebug("TraceabilityController.ExportToExcelHM: End");
                throw new System.Exception("Unbale to create export to excel file");
            }
            Stopwatch timer = new Stopwatch();
            timer.Start();
            // The parameterless exporter is used because the data, column structure and template
            // are all passed to HMExportToExcelData.
            TMExportToExcel tmExportToExcel = new TMExportToExcel();
            try
            {
                // Decode the html encoded data source
                datasource = HttpUtility.HtmlDecode(datasource);
                byte[] done;
                // Receives the HTML-decoded datasource, the column structure, the merge-view flag
                // and the decrypted template path, and returns the workbook as a stream.
                using (MemoryStream stream = tmExportToExcel.HMExportToExcelData(datasource, columnStructure, isMergeView, templatePath))
                {
                    done = stream.ToArray();
                }
                timer.Stop();
                // Minutes and Seconds are components of the elapsed time, not totals. A run of 1h
                // 2m 3s logs as "2mins and 3 seconds".
                DebugLogger.LogDebug($"Time taken to create horizontal export to excel file is: {timer.Elapsed.Minutes}mins and {timer.Elapsed.Seconds} seconds.");
                // The generic octet-stream content type, together with the file download name,
                // makes the browser save the bytes as a file named fileName.
                return File(done, "application/octet-stream", fileName);
            }
            catch (System.Exception ex)
            {
                // Any failure in decoding, conversion or copying lands here and is logged, then
                // control falls through to the generic exception below.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            if (!string.IsNullOrEmpty(tmExportToExcel.ErrorLog))
            {
                DebugLogger.LogError("ExportToExcel Error: " + tmExportToExcel.ErrorLog);
            }
            // As in the other export actions, any failure ends in this exception and no partial
            // file is returned.
            throw new System.Exception("Unbale to create export to excel file");
        }

        /// <summary>
        /// upload export to excel file to DMS
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="columnStructure"></param>
        /// <param name="isMergeView"></param>
        /// <param name="templatePath"></param>
        /// <param name="datasource"></param>
        /// <param name="dmsFolderPath"></param>
        /// <param name="isOverwrite"></param>
        /// <returns></returns>
        public JsonResult UploadHMExportToExcelFileToDMS(string fileName, string columnStructure, bool isMergeView, string templatePath, string datasource, string dmsFolderPath, bool isOverwrite)
        {
            // Builds the horizontal-matrix workbook from posted data like ExportToExcelHM, but
            // uploads it to the document-management service and returns the service's status as
            // JSON instead of a download.
            DebugLogger.LogStart(nameof(TraceabilityController), nameof(UploadHMExportToExcelFileToDMS));
            // The template path is decoded, decrypted and its extension chosen before the guards
            // below run, so fileName already has an extension when it is checked.
            templatePath = CommonUtility.DecryptString(CommonController.FromBase64UrlDecode(templatePath), encPass, sSalt, "MD5", 3, sVector, 256);
            string templateExtension = GetExtensionFromTemplatePath(templatePath);
            fileName = fileName + templateExtension;
            DebugLogger.LogDebug($"fileName: {fileName}");

            if (string.IsNullOrEmpty(fileName))
            {
                DebugLogger.LogError("horizontal matrix filename is not avaliable");
                DebugLogger.LogEnd(nameof(TraceabilityController), nameof(UploadHMExportToExcelFileToDMS));
                throw new System.Exception("Unbale to create export to excel file");
            }

            // The column structure, the posted data and the controller's horizontal data source
            // are required. Each missing one is logged and causes an exception before the export
            // starts.
            if (string.IsNullOrEmpty(columnStructure))
            {
                DebugLogger.LogError("horizontal matrix column structure is not avaliable");
                DebugLogger.LogEnd(nameof(TraceabilityController), nameof(UploadHMExportToExcelFileToDMS));
                throw new System.Exception("Unbale to create export to excel file");
            }

            if (string.IsNullOrEmpty(datasource))
            {
                DebugLogger.LogError("string.IsNullOrEmpty(datasource)");
                DebugLogger.LogEnd(nameof(TraceabilityController), nameof(UploadHMExportToExcelFileToDMS));
                throw new System.Exception("Unbale to create export to excel file");
            }

            if (this.CurrentHorizontalTraceabilityDataSource == null)
            {
                DebugLogger.LogError("horizontal matrix datasource is not avaliable");
                DebugLogger.LogEnd(nameof(TraceabilityController), nameof(UploadHMExportToExcelFileToDMS));
                throw new System.Exception("Unbale to create export to excel file");
            }
            Stopwatch timer = new Stopwatch();
            timer.Start();
            TMExportToExcel tmExportToExcel = new TMExportToExcel();
            // status receives result.isError, so true means the service reported an error, not a
            // success.
            bool status = false;
            string message = string.Empty;
            try
            {
                // Decode the html encoded data source
                datasource = HttpUtility.HtmlDecode(datasource);
                byte[] excelFile = null;
                // Conversion is identical to ExportToExcelHM; only what happens to the bytes
                // afterwards differs.
                using (MemoryStream stream = tmExportToExcel.HMExportToExcelData(datasource, columnStructure, isMergeView, templatePath))
                {
                    excelFile = stream.ToArray();
                }
                timer.Stop();
                DebugLogger.LogDebug($"Time taken to generate horizontal export to excel file is:{timer.Elapsed}");
                // The timer is restarted so the second timing covers encoding and upload only.
                timer.Restart();

                //save excel file in base64 encoded format
                string excelFileBase64String = Convert.ToBase64String(excelFile);


                UploadFile uploadFileInfo = new UploadFile()
                {
                    FileName = fileName,
                    Base64String = excelFileBase64String,
                    FilePath = dmsFolderPath,
                    IsOverwrite = isOverwrite
                };
                                
                // The call blocks until the upload finishes. A null result means the helper caught
                // a failure, because it returns null instead of throwing.
                DocumentManagementResponse result = UploadFileToDocumentManagementLibrary(uploadFileInfo).Result;
                timer.Stop();
                DebugLogger.LogDebug($"Time taken to upload horizontal export to excel file is: {timer.Elapsed}.");
                // As in the vertical upload, this throw is caught by the catch below, so the
                // caller receives the generic exception at the end of the method.
                if (result == null){
                    throw new System.Exception("Unbale to create/upload export to excel file");
                }
                status = result.isError;
                message = result.message;
                string code = result.code;
                DebugLogger.LogDebug($"file upload status isError:{status} code:{code} msg:{message}");
                    
                // The service's flag, message and code are forwarded unchanged to the client.
                JsonResult returnData = this.Json(new { isError = status,  message = message, code = code }, JsonRequestBehavior.AllowGet);
                DebugLogger.LogEnd(nameof(TraceabilityController), nameof(UploadHMExportToExcelFileToDMS));
                return returnData;
            }
            catch (System.Exception ex)
            {
                // The inner exception is logged when present, so errors wrapped by .Result show
                // their real cause.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            if (!string.IsNullOrEmpty(tmExportToExcel.ErrorLog))
            {
                DebugLogger.LogError("ExportToExcel Error: " + tmExportToExcel.ErrorLog);
            }

            // Reached only when the try failed. The ErrorLog from the exporter, when set, has
            // already been logged above.
            throw new System.Exception("Unbale to create/upload export to excel file");
        }

        /// <summary>
        ///  upload file to document management library
        /// </summary>
        /// <param name="uploadFileInfo"></param>
        /// <returns></returns>
        private async Task<DocumentManagementResponse> UploadFileToDocumentManagementLibrary(UploadFile uploadFileInfo)
        {
            // Posts the upload description as JSON to the common service's upload route and
            // deserializes the reply. It never throws: every failure is logged and null is
            // returned, which both upload actions treat as an error.
            DebugLogger.LogStart("TraceabilityController", "UploadFileToDocumentManagementLibrary");
            // info stays null unless a successful response is read, so callers must test for null.
            DocumentManagementResponse info = null;
            try
            {
                string spURI = string.Format("/common/uploadfiletodocumentmanagement");
                // The full URL is service address, then SERVICE_COMMON_PATH, then the route. It is
                // an absolute URL, so BaseAddress does not change where the request goes.
                string spURL = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_COMMON_PATH, spURI);

                using (var client = new System.Net.Http.HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(
                            "application/json"));

                    // The tokenkey header carries the controller's TokenKey to the service on this
                    // request.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    // The timeout is twenty minutes, replacing HttpClient's default, because the
                    // whole base64 workbook is sent in one request body.
                    client.Timeout = new TimeSpan(0, 20, 0);

                    // .Result blocks until the response arrives. Transport failures surface as an
                    // AggregateException, which the catch below logs.
                    var response = client.PostAsJsonAsync(spURL, uploadFileInfo).Result;
                    // A non-2xx status throws HttpRequestException here, which is caught below, so
                    // the method returns null for such responses.
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        // ReadAsAsync deserializes the JSON body into DocumentManagementResponse,
                        // and ConfigureAwait(false) resumes without the request context.
                        info = await response.Content.ReadAsAsync<DocumentManagementResponse>().ConfigureAwait(false);
                    }
                    else
                    {
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>().ConfigureAwait(false);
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
            catch (System.Exception ex)
            {
                // All failures, including connection errors, timeouts and bad status codes, end
                // here and the method returns null.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("TraceabilityController", "UploadFileToDocumentManagementLibrary");
            return info;
        }

        /// <summary>
        /// Gets the extension from template path.
        /// </summary>
        /// <param name="templatePath">The templatePath.</param>
        /// <returns></returns>
        private string GetExtensionFromTemplatePath(string templatePath)
        {
            // Defaults to ".xlsx". Only the macro-capable extensions ".xlsm" and ".xltm" map to
            // ".xlsm", because an .xlsx file cannot hold macros.
            string templateExtension = ".xlsx";
            try
            {
                string templatePathExtension = System.IO.Path.GetExtension(templatePath);
                // The comparison is case-sensitive, so a template ending in ".XLSM" yields
                // ".xlsx". A null path gives a null extension and also falls back to ".xlsx".
                if (templatePathExtension == ".xlsm" || templatePathExtension == ".xltm")
                {
                    templateExtension = ".xlsm";
                }
            }
            catch (System.Exception ex)
            {
                // Path.GetExtension can throw on a path with invalid characters. That case is
                // logged and the default ".xlsx" is returned.
                DebugLogger.LogError(ex);
            }
            return templateExtension;
        }

        /// <summary>
        /// Gets the application URL for traceability file.
        /// </summary>
        /// <value>
        /// The application URL for traceability file.
        /// </value>
        private string GetApplicationUrlForTraceabilityFile
        {
            get
            {
                // Builds an application link that ends with an id attribute followed by the
                // CONST_TRACEABILITY_ID_TAG placeholder. The email builders later replace that
                // placeholder and the module command type value.
                string appUrl = null;
                string paramAddon = string.Empty;

                // When the Rest configuration state is set, the link is built on CompleteUrlForVSO
                // with only the module command type in the query.
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Rest))//if VSO then
                {
                    appUrl = CompleteUrlForVSO + "?" + "modulecommandtype" + "=" + CONST_TRACEABILITY_URL_MODULE_COMMAND_TYPE_ATTRIBUTE_VALUE + "&";
                    // In this branch the team id goes into a "#teamId=" fragment, which is
                    // appended after the id placeholder. A missing TeamGUID leaves the fragment
                    // out.
                    if (!string.IsNullOrEmpty(TeamGUID))
                    {
                        paramAddon = string.Format("{0}{1}", "#teamId=", TeamGUID);
                    }
                }
                else
                {
                     string webPathIgExternalCommand = torneTo.Web.UI.Models.UIUtility.GetApplicationBaseUrl(Url, "IgExternalCommand");

                    // Otherwise the link uses the current request's scheme and authority plus the
                    // IgExternalCommand path. It carries the server URL, collection, project and
                    // team as query values, concatenated as they are.
                    appUrl = Request.Url.Scheme + "://" + Request.Url.Authority + webPathIgExternalCommand + "?" + "sUrl" + "=" + TfsServerURL + "&" + "cName" + "=" + ProjectCollectionName + "&" + "pName" + "=" + ProjectName + "&" + "tName" + "=" + TeamGUID + "&" + "modulecommandtype" + "=" + CONST_TRACEABILITY_URL_MODULE_COMMAND_TYPE_ATTRIBUTE_VALUE + "&";
                }
                // Both branches end their query with "&", so the id attribute and placeholder tag
                // join directly as the last parameter, followed by the team fragment when one was
                // built.
                appUrl = appUrl + CONST_TRACEABILITY_URL_ID_ATTRIBUTE + CONST_TRACEABILITY_ID_TAG + paramAddon;
                return appUrl;
            }
        }
        
        #region File Save

        /// <summary>
        /// Saving file
        /// </summary>
        /// <param name="filePath">filePath</param>
        /// <param name="fileBytes">fileBytes</param>
        private OperationResult SaveFileToFolder(string filePath, byte[] fileBytes)
        {
            // Writes the bytes to filePath with File.WriteAllBytes, which replaces any existing
            // file. The result starts as Failed and becomes Success only if the write completes,
            // so every exception leaves it Failed.
            DebugLogger.LogDebug("TraceabilityController.SaveFileToFolder: Start");
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);

            try
            {
                System.IO.File.WriteAllBytes(filePath, fileBytes);
                opResult = new OperationResult(OperationStatusTypes.Success);
            }
            catch (System.Exception e)
            {
                // The error is logged at debug level only and is not rethrown, so callers must
                // inspect the returned status.
                DebugLogger.LogDebug("Error writing file to following path: " + filePath);
                DebugLogger.LogDebug("having following error: " + e.Message);
            }
            DebugLogger.LogDebug("TraceabilityController.SaveFileToFolder: End");
            return opResult;
        }

        /// <summary>
        /// Create email content
        /// </summary>
        /// <param name="relServerPath">relServerPath</param>
        /// <param name="cachedDataGuid">cachedDataGuid</param>
        /// <param name="trFileName">trFileName</param>
        /// <param name="applicationUrl">applicationUrl</param>
        /// <param name="loginUserEmailAddress">loginUserEmailAddress</param>
        private EmailInfo CreateTraceabilityGenerationEmailParams(string relServerPath, string cachedDataGuid, string trFileName, string applicationUrl, string loginUserEmailAddress)
        {
            // Fills the generation email template and turns the application link into one that
            // opens the cached data source, addressed to the logged-in user.
            DebugLogger.LogDebug("TraceabilityController.CreateTraceabilityGenerationEmailParams(): Start");
            string emailContent = string.Empty;

            emailContent = TRACEABILITY_SUCCESSFUL_GENERATION_EMAIL_CONTENT;

            // string.Replace substitutes every occurrence of the name placeholder in the content.
            emailContent = emailContent.Replace(CONST_TRACEABILITY_NAME, trFileName);

            // The id placeholder becomes the cached data id followed by an extra query parameter.
            // For example, id "abc" and path "p/q" give "abc&relServerPath=p/q".
            string paramAddon = cachedDataGuid + "&relServerPath=" + relServerPath;
            // These three replacements assume applicationUrl came from
            // GetApplicationUrlForTraceabilityFile. If a constant is absent, that Replace leaves
            // the URL unchanged.
            applicationUrl = applicationUrl.Replace(CONST_TRACEABILITY_URL_ID_ATTRIBUTE, CONST_TRACEABILITY_DATA_SOURCE_URL_ID_ATTRIBUTE);
            applicationUrl = applicationUrl.Replace(CONST_TRACEABILITY_ID_TAG, paramAddon);
            // Replaces every occurrence of the command type value with OpenCachedDataResource, so
            // the link opens the cached resource instead of the default traceability command.
            applicationUrl = applicationUrl.Replace(CONST_TRACEABILITY_URL_MODULE_COMMAND_TYPE_ATTRIBUTE_VALUE, ExternalModuleCommandType.OpenCachedDataResource.ToString());

            emailContent = emailContent.Replace(CONST_TRACEABILITY_LINK, applicationUrl);

            // The email has exactly one recipient, the address passed in.
            List<string> emailTo = new List<string>();
            emailTo.Add(loginUserEmailAddress);

            EmailInfo emailInfo = new EmailInfo();
            emailInfo.EmailSubject = CONST_TRACEABILITY_GENERATION_EMAIL_SUBJECT;
            emailInfo.EmailContent = emailContent;
            emailInfo.EmailSender = "guest@example.com";
            emailInfo.EmailTo = emailTo;
            DebugLogger.LogDebug("TraceabilityController.CreateTraceabilityGenerationEmailParams(): End");
            return emailInfo;
        }


        /// <summary>
        /// Create email content
        /// </summary>
        /// <param name="relServerPath">relServerPath</param>
        /// <param name="cachedDataGuid">cachedDataGuid</param>
        /// <param name="trFileName">trFileName</param>
        /// <param name="applicationUrl">applicationUrl</param>
        /// <param name="loginUserEmailAddress">loginUserEmailAddress</param>
        private EmailInfo CreateTraceabilityExcelFileGenerationEmailParams(string relServerPath, string cachedDataGuid, string trFileName, string applicationUrl, string loginUserEmailAddress)
        {
            // Works like CreateTraceabilityGenerationEmailParams but links to downloading a cached
            // report file, using the export-to-excel template, the report-link placeholder and the
            // export subject.
            DebugLogger.LogDebug("TraceabilityController.CreateTraceabilityExcelFileGenerationEmailParams(): Start");

            string emailContent = string.Empty;

            emailContent = TRACEABILITY_SUCCESSFUL_EXPORT_TO_EXCEL_CONTENT;

            emailContent = emailContent.Replace(CONST_TRACEABILITY_NAME, trFileName);

            // Here the id placeholder becomes id and file name joined by a colon. For example,
            // "abc" and "Matrix.xlsx" give "abc:Matrix.xlsx", and relServerPath is not used in the
            // link.
            string paramAddon = cachedDataGuid + ":" + trFileName;
            applicationUrl = applicationUrl.Replace(CONST_TRACEABILITY_URL_ID_ATTRIBUTE, CONST_TRACEABILITY_DATA_SOURCE_URL_ID_ATTRIBUTE);
            applicationUrl = applicationUrl.Replace(CONST_TRACEABILITY_ID_TAG, paramAddon);
            // The command type value is swapped for DownloadCachedReportFile, which selects the
            // download behaviour of the link.
            applicationUrl = applicationUrl.Replace(CONST_TRACEABILITY_URL_MODULE_COMMAND_TYPE_ATTRIBUTE_VALUE, ExternalModuleCommandType.DownloadCachedReportFile.ToString());

            emailContent = emailContent.Replace(CONST_TRACEABILITY_REPORT_LINK, applicationUrl);

            List<string> emailTo = new List<string>();
            emailTo.Add(loginUserEmailAddress);

            EmailInfo emailInfo = new EmailInfo();
            emailInfo.EmailSubject = CONST_TRACEABILITY_EXPORT_TO_EXCEL_GENERATION_EMAIL_SUBJECT;
            emailInfo.EmailContent = emailContent;
            emailInfo.EmailSender = "guest@example.com";
            emailInfo.EmailTo = emailTo;
            DebugLogger.LogDebug("TraceabilityController.CreateTraceabilityExcelFileGenerationEmailParams(): End");
            return emailInfo;
        }
        /// <summary>
        /// Send email to user with link of file
        /// </summary>
        /// <param name="relServerPath">relative server path</param>
        /// <param name="fileGuid">file guid</param>
        /// <param name="fileName">file name</param>
        /// <param name="applicationUrl">application url</param>
        /// <param name="loginUserEmailAddress">login user email address</param>
        /// <param name="tokenKey">token key</param>
        private void SendTraceabilityDataSourceGenerationEmailToUser(string relServerPath, string fileGuid, string fileName, string applicationUrl, string loginUserEmailAddress, string tokenKey)
        {
            // Builds the data-source email and sends it synchronously by blocking on
            // SendEmailTask.
            DebugLogger.LogDebug("TraceabilityController.SendTraceabilityDataSourceGenerationEmailToUser(): Start");
            EmailInfo emailInfo = CreateTraceabilityGenerationEmailParams(relServerPath, fileGuid, fileName, applicationUrl, loginUserEmailAddress);
            // The returned status is not examined. SendEmailTask catches its own exceptions, so a
            // failed send does not interrupt the caller.
            WAStatusCode status = this.SendEmailTask(emailInfo, tokenKey).Result;
            DebugLogger.LogDebug("TraceabilityController.SendTraceabilityDataSourceGenerationEmailToUser(): End");
        }

        /// <summary>
        /// Send email to user with link of report file
        /// </summary>
        /// <param name="relServerPath">relative server path</param>
        /// <param name="fileGuid">file guid</param>
        /// <param name="fileName">file name</param>
        /// <param name="applicationUrl">application url</param>
        /// <param name="loginUserEmailAddress">login user email address</param>
        /// <param name="tokenKey">token key</param>
        private void SendTraceabilityReportFileGenerationEmailToUser(string relServerPath, string fileGuid, string fileName, string applicationUrl, string loginUserEmailAddress, string tokenKey)
        {
            // Same flow as the data-source email but with the report-file content and link. The
            // send status is likewise ignored.
            DebugLogger.LogDebug("TraceabilityController.SendTraceabilityReportFileGenerationEmailToUser(): Start");
            EmailInfo emailInfo = CreateTraceabilityExcelFileGenerationEmailParams(relServerPath, fileGuid, fileName, applicationUrl, loginUserEmailAddress);
            WAStatusCode status = this.SendEmailTask(emailInfo, tokenKey).Result;
            DebugLogger.LogDebug("TraceabilityController.SendTraceabilityReportFileGenerationEmailToUser(): End");
        }
        #endregion

        /// <summary>
        /// Sends an email task.
        /// </summary>
        /// <param name="emailInfo">The e mail information.</param>
        /// <param name="tokenKey">The token key.</param>
        /// <returns></returns>
        private async Task<WAStatusCode> SendEmailTask(EmailInfo emailInfo, string tokenKey)
        {
            // Posts the email description to the common service's SendEmail route and returns the
            // service's status code, or WA_ERROR_NOT_FOUND whenever the call fails.
            DebugLogger.LogDebug("TraceabilityController.SendEmailTask(): Start");
            // This default is what callers receive after any exception or an unparsed error
            // response.
            WAStatusCode emailIaSendResult = WAStatusCode.WA_ERROR_NOT_FOUND;

            try
            {
                // The service address here comes from the ServiceAddress app setting rather than
                // mServiceAddress. It must be an absolute URI, otherwise the Uri constructor
                // throws and the default result is returned.
                string portNo = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var client = new System.Net.Http.HttpClient())
                {
                    client.BaseAddress = new Uri(portNo);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(
                            "application/json"));

                    // The caller's tokenKey is sent as the tokenkey header, not the controller's
                    // own TokenKey property.
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);

                    // The timeout is ten minutes, half of the upload timeout.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The fixed service path is appended directly to the configured address, so
                    // that address must not end with a slash if a doubled slash is to be avoided.
                    var response = client.PostAsJsonAsync(portNo + "/Services/CommonService.svc/common/SendEmail", emailInfo).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // On success the body is deserialized directly into a WAStatusCode value,
                        // which becomes the result.
                        emailIaSendResult = await response.Content.ReadAsAsync<WAStatusCode>();
                    }
                    else
                    {
                        // The error body is parsed in its own try, so an unreadable body is logged
                        // and the status check below still runs.
                        try
                        {
                            mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        }
                        catch (System.Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }
                        // mLastExceptionOccured is a controller field. When it is null,
                        // EnsureSuccessStatusCode throws, the outer catch logs the exception, and
                        // the default result is returned.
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
            catch (AggregateException ex)
            {
                // Blocking on .Result wraps failures in AggregateException, so the first inner
                // exception is logged when there is one.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (System.Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("TraceabilityController.SendEmailTask(): End");
            return emailIaSendResult;
        }

        /// <summary>
        /// Sets the export to excel properties.
        /// </summary>
        /// <param name="export">The export.</param>
        private void SetExportToExcelProperties(TMExportToExcel export)
        {
            // Adds work item type names, plus a "default" key, mapped to six-digit hex colour
            // strings into the exporter's WITypeColor table. A null exporter is ignored.
            if (export == null) return;
            export.WITypeColor.Add("default", "FF9D00");
            export.WITypeColor.Add("Requirement", "009CCC");
            export.WITypeColor.Add("User Story", "009CCC");
            export.WITypeColor.Add("Product Backlog Item", "009CCC");
            export.WITypeColor.Add("Task", "F2CB1D");
            export.WITypeColor.Add("Feature", "773B93");
            export.WITypeColor.Add("Bug", "CC293D");
        }

        /// <summary>
        /// Gets the link details.
        /// </summary>
        /// <returns></returns>
        public JsonResult GetLinkDetails()
        {
            // Returns the list from GetLinkDetailsCore as JSON. AllowGet lets it answer GET
            // requests.
            DebugLogger.LogDebug("TraceabilityController.GetLinkDetails: Start");
            List<LinkMappingDetails> linkDetails = GetLinkDetailsCore();
            DebugLogger.LogDebug("TraceabilityController.GetLinkDetails: End");
            return Json(linkDetails, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Sorts the traceability grid data source.
        /// </summary>
        /// <param name="gridDataSource">The grid data source.</param>
        /// <returns></returns>
        private TraceabilityGridDataSource SortTraceabilityGridDataSource(TraceabilityGridDataSource gridDataSource)
        {
            // Sorts the row and column collections of the grid data in place by work item id and
            // returns the same instance. A null argument is returned unchanged.
            DebugLogger.LogDebug("TraceabilityController.SortTraceabilityGridDataSource: Start");
            if (gridDataSource == null)
            {
                DebugLogger.LogDebug("TraceabilityController.SortTraceabilityGridDataSource: End");
                return gridDataSource;
            }
            TraceabilityWIModelCollection wiObjectList = null;
            // The loop runs twice: pass 0 handles rowDataSource and pass 1 handles
            // columnDataSource. This reuses one sort block for both sides.
            for (int i = 0; i < 2; i++)
            {
                // first do for row data source and second do for column data source
                if (i == 0)
                {
                    wiObjectList = gridDataSource.rowDataSource;
                }
                else
                {
                    wiObjectList = gridDataSource.columnDataSource;
                }
                // A null or empty side is skipped. When id is numeric, items with ids 12, 3 and 7
                // end up as 3, 7, 12.
                if (wiObjectList != null && wiObjectList.Count >= 1)
                {
                    // sort it. because the grid shows the object in server defined order only. Here the server is TFS.
                    try
                    {
                        wiObjectList.Sort(delegate (TraceabilityWIModel wi1, TraceabilityWIModel wi2) { return wi1.id.CompareTo(wi2.id); });
                    }
                    catch(System.Exception ex)
                    {
                        // A comparison failure, such as a null id, is logged and the loop
                        // continues, so one side can remain unsorted while the other is sorted.
                        DebugLogger.LogError(ex);
                    }
                }
            }
            DebugLogger.LogDebug("TraceabilityController.SortTraceabilityGridDataSource: End");
            return gridDataSource;
        }
    }
}
