/*
 * Relays a set of MVC actions to a backend web service and returns the replies as JSON or file
 * results. Each service call builds an HttpClient, sends a "tokenkey" header, posts JSON, and
 * blocks on the task's Result. Failed responses are parsed into the shared mLastExceptionOccured
 * field, which RollbackVersion reads after RollbackVersionCore returns null. A rollback runs in
 * three steps: the optional module controller's BeforeRollback, then RollbackVersionCore, then
 * AfterRollback. For report exports, SaveFile writes PDF and DOCX bytes to GUID-named files in the
 * temp directory, and the notification email links to FileDownload, which serves only files inside
 * that directory.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.Variant_Management;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        #region Methods

        #region Web API for Rollback only
        /// <summary>
        /// Rollback the version
        /// </summary>
        /// <returns>the operation result with Json</returns>
        public JsonResult RollbackVersion(string rollbackVersionData, string componentName, FileType fileType)
        {
            DebugLogger.LogStart("CommonController", "RollbackVersion");

            // This default reply is returned when an exception is caught, and also when the
            // rollback succeeds but no module controller was found to build the reply.
            JsonResult result = Json(new
            {
                serverError = false,
                message = "Rollback workitem failed"
            }, JsonRequestBehavior.AllowGet);

            try
            {
                // The telemetry event name includes the file type, for example "Rollback version "
                // plus the enum name, and the module name goes in as a property.
                MvcApplication.AppInsights.TrackEvent("Rollback version " + fileType.ToString(), new Dictionary<string, string> { { "Module", componentName } });

                string errorMessage = string.Empty;
                OperationResult returnResult = new OperationResult(OperationStatusTypes.Success);
                OperationResult deleteChildrenWorkItemResult = new OperationResult(OperationStatusTypes.Success);

                // The module controller is resolved from componentName and may be null. In that
                // case both the before and after hooks are skipped.
                var Controller = UIUtility.GetRollbackVersionModuleController(componentName, ControllerContext);
                if (Controller != null)
                {
                    // The hook runs before the core rollback, so the module can act on the state
                    // as it was before the version changes.
                    Controller.BeforeRollback();
                }

                //Rollback ui version and snapshot version
                RollbackVersionResult rollbackResult = RollbackVersionCore(rollbackVersionData, fileType);
                // A null result means the core rollback failed. The shared exception field then
                // decides whether the user sees a generic message or the reported exception text.
                if (rollbackResult == null)
                {
                    if (mLastExceptionOccured == null)
                    {
                        result = Json(new
                        {
                            serverError = false,
                            message = "Unable to rollback"
                        }, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // ReportException turns the service's exception details into the message
                        // text sent back to the client.
                        errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                        result = Json(new
                        {
                            serverError = false,
                            message = errorMessage
                        }, JsonRequestBehavior.AllowGet);
                    }
                }
                else
                {
                     if (Controller != null)
                    {
                        // The reply is whatever AfterRollback puts in Tag. If Tag is not a
                        // JsonResult, the cast throws, the catch below logs it, and the default
                        // failure reply is returned.
                        result = (JsonResult)Controller.AfterRollback(rollbackResult).Tag;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged but not rethrown, so the caller still gets the value
                // result held at that moment.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonController", "RollBackWorkItem");
            return result;
        }
      

        public FileResult FileDownload(string filePath, string ReportName)
        {
            // GetFullPath normalises both paths, so ".." segments are resolved before the prefix
            // test. For example, a temp directory of C:\Temp\ and a request for C:\Temp\..\x.pdf
            // resolves to C:\x.pdf and is rejected.
            var baseDirectory = Path.GetFullPath(Path.GetTempPath());
            var fullPath = Path.GetFullPath(filePath);
            if (!fullPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
            {
                // Paths outside the temp directory raise an exception rather than returning an
                // error result.
                throw new UnauthorizedAccessException("The requested file is not available for download");
            }
            var fileBytes = System.IO.File.ReadAllBytes(fullPath);
            var fileName = Path.GetFileName(fullPath);
            // The name the browser sees comes from ReportName, not from the file on disk, so the
            // GUID file name stays hidden.
            return File(fileBytes, System.Net.Mime.MediaTypeNames.Application.Octet, ReportName);
        }
        
        private void SaveFile(ExportFileResult exportFileResult)
        {
            try
            {
                // One GUID names both files, so the PDF and DOCX of the same export sit side by
                // side in the temp directory.
                string fileName = Guid.NewGuid().ToString();
                // GetTempPath returns a path ending in a separator, so plain concatenation gives a
                // valid path. These stored paths are later used in the email links and must stay
                // inside the temp directory for FileDownload to serve them.
                exportFileResult.FilesPath.Docx = Path.GetTempPath() + fileName + ".docx";
                exportFileResult.FilesPath.Pdf = Path.GetTempPath() + fileName + ".pdf";

                var docStream = exportFileResult.FilesPath.PdfStream;
                // Any existing file at the target path is removed before the new bytes are
                // written.
                if (System.IO.File.Exists(exportFileResult.FilesPath.Pdf))
                {
                    System.IO.File.Delete(exportFileResult.FilesPath.Pdf);
                }
                System.IO.File.WriteAllBytes(exportFileResult.FilesPath.Pdf, exportFileResult.FilesPath.PdfStream);

                if (System.IO.File.Exists(exportFileResult.FilesPath.Docx))
                {
                    System.IO.File.Delete(exportFileResult.FilesPath.Docx);
                }
                // The DOCX is written only after the PDF. If the PDF write throws, no DOCX is
                // written, although both paths are already stored in FilesPath.
                System.IO.File.WriteAllBytes(exportFileResult.FilesPath.Docx, exportFileResult.FilesPath.DocsStream);
            }
            catch (Exception e)
            {
                // Errors are printed to the console and swallowed, so callers cannot tell whether
                // the files exist.
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Builds the email and blocks until SendEmailTask finishes. The returned status is not
        /// checked, and failures show up only in the log.
        /// </summary>
        private void SendReportFileGenerationEmailToUser(ExportFileResult exportFileResult, string tokenKey, string loginUserEmailAddress, string paramater)
        {
            DebugLogger.LogStart("CommonController", "SendReportFileGenerationEmailToUser");
            EmailInfo emailInfo = CreateSmartReportFileGenerationEmailParams(exportFileResult, paramater, loginUserEmailAddress);
            var result = SendEmailTask(emailInfo, tokenKey).Result;
            DebugLogger.LogEnd("CommonController", "SendReportFileGenerationEmailToUser");
        }

        private EmailInfo CreateSmartReportFileGenerationEmailParams(ExportFileResult exportFileResult, string paramater, string loginUserEmailAddress)
        {
            DebugLogger.LogStart("CommonController", "CreateSmartReportFileGenerationEmailParams");
            string emailContent = string.Empty;
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            // paramater must be a JSON object of string pairs containing DocFormat, originalDir
            // and ReportName. If any key is missing, the dictionary indexer throws
            // KeyNotFoundException.
            var paramDic = serializer.Deserialize<Dictionary<string, string>>(paramater);
            // DocFormat is a comma-separated list matched exactly. For example, "docx,pdf" adds
            // both links, but "docx, pdf" yields " pdf" and drops the PDF link.
            var strListDocFormat = paramDic["DocFormat"].Split(',').ToList<string>();
            string originalServerUri = paramDic["originalDir"];
            string reportName = paramDic["ReportName"];

            emailContent += "<div>Hi</div><br>";

            if (strListDocFormat.Contains("docx"))
            {
                // The Word template is appended first, and its link placeholder is then replaced
                // with the download URL.
                emailContent += SMARTREPORT_SUCCESSFUL_DOWNLOAD_TO_WORD_CONTENT;

                // The link points back at FileDownload on originalDir, passing the saved DOCX path
                // and the report name with a ".docx" suffix.
                emailContent = emailContent.Replace(CONST_WORD_LINK, originalServerUri + "/common/FileDownload?filePath=" + exportFileResult.FilesPath.Docx + "&ReportName=" + reportName + ".docx");

                emailContent += "<br>";
            }
            if (strListDocFormat.Contains("pdf"))
            {
                // Add pdf download link
                emailContent += SMARTREPORT_SUCCESSFUL_DOWNLOAD_TO_PDF_CONTENT;

                // Same pattern as the Word link, using the PDF placeholder, the saved PDF path and
                // a ".pdf" download name.
                emailContent = emailContent.Replace(CONST_PDF_LINK, originalServerUri + "/common/FileDownload?filePath=" + exportFileResult.FilesPath.Pdf + "&ReportName=" + reportName + ".pdf");
            }

            emailContent += "<br><br>Thanks";

            // The file-name placeholder is replaced only after both templates are added, so it is
            // filled in whichever sections were included.
            emailContent = emailContent.Replace(CONST_SMART_REPORT_FILE_NAME, reportName);

            // The notification goes to one recipient, the logged-in user.
            List<string> emaillist = new List<string>();
            emaillist.Add(loginUserEmailAddress);

            EmailInfo emailInfo = new EmailInfo();
            emailInfo.EmailSubject = CONST_SMARTREPORT_GENERATION_EMAIL_SUBJECT;
            emailInfo.EmailContent = emailContent;
            emailInfo.EmailSender = "guest@example.com";
            emailInfo.EmailTo = emaillist;

            DebugLogger.LogEnd("CommonController", "CreateSmartReportFileGenerationEmailParams");

            return emailInfo;
        }

        /// <summary>
        /// This task is for sending email
        /// </summary>
        /// <returns></returns>
        private async Task<WAStatusCode> SendEmailTask(EmailInfo emailInfo, string tokenKey)
        {
            DebugLogger.LogStart("CommonController", "SendEmailTask");

            // This stays the failure value unless the service answers with a success status and a
            // readable body.
            WAStatusCode emailIaSendResult = WAStatusCode.SendEmailFailed;
            try
            {
                var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    // The caller's token is forwarded so the service can authenticate the request.
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    // The ten-minute timeout covers slow mail delivery on the service side.
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // The request URI is absolute, so HttpClient ignores BaseAddress when
                    // resolving it.
                    var result = client.PostAsJsonAsync(serviceAddress + "/Services/CommonService.svc/common/SendEmail", emailInfo).Result;

                    if (result.IsSuccessStatusCode)
                    {
                        // On success the service's own status code for the send is returned.
                        emailIaSendResult = await result.Content.ReadAsAsync<WAStatusCode>();
                    }
                    else
                    {
                        try
                        {
                            // The error body is read as exception details into the shared field.
                            // If it cannot be parsed, the parse error is logged instead.
                            mLastExceptionOccured = await result.Content.ReadAsAsync<ExceptionDetails>();
                        }
                        catch (Exception e)
                        {
                            DebugLogger.LogError(e);
                        }

                        if (mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        else
                        {
                            // With no details available, EnsureSuccessStatusCode throws an
                            // HttpRequestException. The catch below logs it, and the result stays
                            // SendEmailFailed.
                            result.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ae)
            {
                // Blocking on Result wraps failures in AggregateException, so the inner exception
                // is logged when present.
                DebugLogger.LogError(ae.InnerException != null ? ae.InnerException : ae);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd("CommonController", "SendEmailTask");
            return emailIaSendResult;
        }

        #endregion

        #region Get Fields For Rules Plugin
        [HttpPost]
        public JsonResult GetFieldsDataForRulesPugin(List<string> workItemTypes, string projectGuid)
        {
            DebugLogger.LogStart("CommonController", "GetFieldsDataForRulesPugin()");
            // The field list is serialised to a string and then passed to Json, so the client
            // receives a JSON-encoded string that must be parsed a second time.
            var hierarchyFields = Newtonsoft.Json.JsonConvert.SerializeObject(GetHierarchicalFields(workItemTypes, projectGuid));
            DebugLogger.LogEnd("CommonController", "GetFieldsDataForRulesPugin()");
            return Json(hierarchyFields);
        }
        private List<HierarchyFieldsInfo> GetHierarchicalFields(List<string> workItemTypes, string projectGuid)
        {
            DebugLogger.LogStart("CommonController", "GetHierarchicalFields()");
            // Null is returned whenever the call fails, including on a non-success response that
            // carries exception details.
            List<HierarchyFieldsInfo> result = null;
            try
            {
                var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                // The OAuth token is optional. Without one, the oauthtoken header is sent with an
                // empty value.
                var oAuthInfo = OAuthAccessTokenInfo;
                var oAuthTokenKey = string.Empty;
                if (oAuthInfo != null && !string.IsNullOrEmpty(oAuthInfo.OAuthTokenKey))
                {
                    oAuthTokenKey = oAuthInfo.OAuthTokenKey;
                }
                using (HttpClient client = new HttpClient())
                {
                    // The TFS server URL and collection name are combined into the URI the service
                    // should contact, and sent in the SetServerUri header.
                    string serverCompatibleUri = VstsHandler.GetServerCompatibleUrl(TfsServerURL, ProjectCollectionName);
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("oauthtoken", oAuthTokenKey);
                    client.DefaultRequestHeaders.Add("SetServerUri", serverCompatibleUri);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // The project GUID travels in the query string, while the work item types go
                    // in the JSON body.
                    var endPoint = serviceAddress + "/Services/VariantManagementService.svc/versionManagement/getHierarchicalFields?projGuid=" + projectGuid;
                    var response = client.PostAsJsonAsync(endPoint, workItemTypes).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        result = response.Content.ReadAsAsync<List<HierarchyFieldsInfo>>().Result;
                        if (result == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        // Both reads here block on Result, so failures inside them reach the
                        // AggregateException handler below.
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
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
            catch (AggregateException ae)
            {
                // Only the inner exception is logged when one exists, which keeps the log focused
                // on the real cause.
                DebugLogger.LogError(ae.InnerException != null ? ae.InnerException : ae);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd("CommonController", "GetHierarchicalFields()");
            return result;
        }
        #endregion

        #region RemoveNotificaton
        public JsonResult RemoveNotificaton(string notificationId)
        {
            DebugLogger.LogStart("CommonController", "RemoveNotificaton");

            // The bool from the notify helper is forwarded to the client unchanged as isSuccess.
            bool result = NotifyHelper.Helper.RemoveNotification(notificationId);

            DebugLogger.LogEnd("CommonController", "RemoveNotificaton");
            return Json(new
            {
                isSuccess = result,
            });
        }
        #endregion

        #region Save configuration parameters to DB
        /// <summary>
        /// Save Parameters in DB
        /// </summary>
        public JsonResult SaveConfigParams(ConfigureParameterField configureParameter, string projectId, string projectName)
        {
            DebugLogger.LogStart("CommonController", "SaveConfigParams");
            bool saveResult = false;
            // A null parameter skips saving entirely, and the reply reports status false.
            if (configureParameter != null)
            {
                foreach (var paramValues in configureParameter.ConfigureParameterFieldValues)
                {
                    if (paramValues.ConfigureParamsPair != null)
                    {
                        foreach (var configureParam in paramValues.ConfigureParamsPair)
                        {
                            //For model validation, if user select `None` then Value would be equal to null. For None case, we assign value as string.empty.
                            if(configureParam.Value == null)
                            {
                                configureParam.Value = string.Empty;
                            }
                        }
                    }
                }

                string collectionName = ProjectCollectionName;
                string collectionId = ProjectCollectionId;
                // The single posted parameter is wrapped in a list because the project record
                // holds a list of field values.
                List<ConfigureParameterField> configureParameterFields = new List<ConfigureParameterField>() { configureParameter };
                // A malformed or null projectId throws here. It is not caught in this method.
                Guid id = new Guid(projectId);

                ProjectConfigureField projConfigureField = new ProjectConfigureField()
                {
                    ProjectName = projectName,
                    ProjectId = id,
                    CollectionName = collectionName,
                    CollectionId = collectionId,
                    ListConfigureFieldRefValues = configureParameterFields
                };
                // Blocks on the save. SaveConfigParamsToDb returns false instead of throwing when
                // the service call fails.
                saveResult = SaveConfigParamsToDb(projConfigureField).Result;
            }
            DebugLogger.LogEnd("CommonController", "SaveConfigParams");
            // A status of true means the service accepted the save. A status of false covers null
            // input, a service error and an exception.
            return Json(new { status = saveResult }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Get work item field values params
        /// </summary>
        public JsonResult GetWorkItemFieldValuesParams(PropertyPair workItemFieldPair, string projectGuid)
        {
            DebugLogger.LogStart("CommonController", "GetWorkItemFieldValuesParams");
            // Blocks on the service call. The returned object is empty, not null, when the call
            // fails.
            ConfigureParameterFieldValues configureParameterFieldValues = GetWorkItemFieldValuesParamsFromService(workItemFieldPair, projectGuid).Result;
            DebugLogger.LogEnd("CommonController", "GetWorkItemFieldValuesParams");
            return Json(configureParameterFieldValues, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Get work item field values params from service
        /// </summary>
        private async Task<ConfigureParameterFieldValues> GetWorkItemFieldValuesParamsFromService(PropertyPair workItemFieldPair, string projectGuid)
        {
            DebugLogger.LogStart("CommonController", "GetWorkItemFieldValuesParamsFromService");
            // An empty instance is the fallback reply, so the client gets an object even when the
            // service errors.
            ConfigureParameterFieldValues configureParameterField = new ConfigureParameterFieldValues();
            // The URL joins mServiceAddress, the project data path and the project GUID in the
            // query string.
            string url = string.Format("{0}{1}/getWorkItemFieldValueParams?projectGuid={2}", mServiceAddress, SERVICE_PROJECT_DATA_INFO_PATH, projectGuid);
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    var result = client.PostAsJsonAsync(url, workItemFieldPair).Result;

                    if (result.IsSuccessStatusCode)
                    {
                        configureParameterField = result.Content.ReadAsAsync<ConfigureParameterFieldValues>().Result;
                    }
                    else
                    {
                        // Error details go into the shared field. If there are none,
                        // EnsureSuccessStatusCode throws and the catch below logs it.
                        mLastExceptionOccured = await result.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            result.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ae)
            {
                DebugLogger.LogError(ae.InnerException != null ? ae.InnerException : ae);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("CommonController", "GetWorkItemFieldValuesParamsFromService");
            return configureParameterField;
        }

        /// <summary>
        /// Save configuration params in Database
        /// </summary>
        /// <param name="projConfigureField"></param>
        /// <returns></returns>
        private async Task<bool> SaveConfigParamsToDb(ProjectConfigureField projConfigureField)
        {
            DebugLogger.LogStart("CommonController", "SaveConfigParamsToDb");
            // The save endpoint lives under the same project data path as the field-values
            // endpoint.
            var url = String.Format("{0}{1}/saveConfigParamsToDb", mServiceAddress, SERVICE_PROJECT_DATA_INFO_PATH);
            bool isSuccess = false;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    var result = client.PostAsJsonAsync(url, projConfigureField).Result;

                    if (result.IsSuccessStatusCode)
                    {
                        // The service replies with a bool body indicating whether the database
                        // write succeeded.
                        isSuccess = result.Content.ReadAsAsync<bool>().Result;
                    }
                    else
                    {
                        mLastExceptionOccured = await result.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            result.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            // Both the formatted report and the raw details are logged for a
                            // failed save.
                            var error = ExceptionHelper.ReportException(mLastExceptionOccured);
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                            DebugLogger.LogError(error);
                        }
                    }
                }
            }
            catch (AggregateException ae)
            {
                DebugLogger.LogError(ae.InnerException != null ? ae.InnerException : ae);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("CommonController", "SaveConfigParamsToDb");
            return isSuccess;
        }
        #endregion

        #region File Download
        [FileDownload("fileDownload","/")]
        public FileResult GetTestResultAttachment(string fileName, string uiGuid)
        {
            DebugLogger.LogStart("CommonController", "GetTestResultAttachment");
            // uiGuid is added to the incoming request's headers under UI_GUID before the service
            // call.
            Request.Headers.Add(UI_GUID, uiGuid);

            DebugLogger.LogDebug(string.Format("fileName: {0}", fileName));

            // An empty file name fails before any service call is made.
            if (string.IsNullOrEmpty(fileName))
            {
                DebugLogger.LogError("Test result attachment filename is not avaliable");
                throw new Exception("Unbale get test result attachment");
            }

            try
            {
                AttachmentInfo attachmentInfo = new AttachmentInfo();
                AttachmentInfo info = null;
                // The requested file name is sent to the service as the attachment's FileId.
                attachmentInfo.FileId = fileName;

                info = GetTestResultAttachmentContentFromService(attachmentInfo).Result;
                DebugLogger.LogEnd("CommonController", "GetTestResultAttachment");
                // A missing attachment or empty content throws. The catch below logs it, and the
                // method's final throw then fires.
                if (info == null || info.FileContent == null)
                {
                    throw new Exception("Unbale get test result attachment");
                }
                else
                {
                    // The download name comes from the service's AttachmentInfo, not from the
                    // requested file name.
                    return File(info.FileContent, System.Net.Mime.MediaTypeNames.Application.Octet, info.FileName);
                }
            }
            catch (Exception ex)
            {
               // Every failure inside the try ends up here and then at the single throw below, so
               // callers always see the same message.
               DebugLogger.LogError(ex.InnerException != null ? ex.InnerException : ex);
            }
            DebugLogger.LogEnd("CommonController", "GetTestResultAttachment");
            throw new Exception("Unbale get test result attachment");
        }

        private async Task<AttachmentInfo> GetTestResultAttachmentContentFromService(AttachmentInfo attachmentInfo)
        {
            DebugLogger.LogStart("TraceabilityController", "GetTestResultAttachmentContentFromService");
            AttachmentInfo info = null;
            try
            {
                string tag = string.Format("/GetTestResultAttachmentContent");
                string url = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_TRACEABILITY, tag);
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Attachments get twenty minutes, double the other calls, because the response
                    // carries the whole file content.
                    client.Timeout = new TimeSpan(0, 20, 0);
                    var response = client.PostAsJsonAsync(url, attachmentInfo).Result;
                    // A non-success status throws here, so such responses end in the catch below
                    // and the method returns null.
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        // The body carries both the file bytes and the file name used for the
                        // download.
                        info = await response.Content.ReadAsAsync<AttachmentInfo>();
                    }
                    else
                    {
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            ExceptionHelper.ReportException(mLastExceptionOccured);
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (Exception en22)
            {
                // All errors are logged and swallowed. The null return makes the calling action
                // throw its generic error.
                DebugLogger.LogError(en22);
            }
            DebugLogger.LogEnd("TraceabilityController", "GetTestResultAttachmentContentFromService");
            return info;
        }

        #endregion

        #region Property Definition Plugin
        public ActionResult PropertyDefinitionPlugin(string containerId)
        {
            DebugLogger.LogStart("CommonController", "PropertyDefinitionPlugin");

            // The container id is passed to the partial view so it can render inside the caller's
            // element.
            ViewBag.containerId = containerId;

            DebugLogger.LogEnd("CommonController", "PropertyDefinitionPlugin");
            // The partial view is resolved by the action's name.
            return PartialView();
        }
        #endregion
        #endregion
    }   
}
