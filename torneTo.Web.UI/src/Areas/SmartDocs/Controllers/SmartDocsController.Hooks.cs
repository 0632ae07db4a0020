using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web.Mvc;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.SmartDocs;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Utilities;

namespace torneTo.Web.UI.Areas.SmartDocs.Controllers
{
    /// <summary>
    /// The SmartDocs hooks of versioning, rollback, copy, baseline, count and templates. The
    /// document work itself is done by the services (VersionManagement, Rollback and Copy of
    /// CommonController, SmartDocsService, ResourceService); these hooks shape what the page gets.
    /// </summary>
    public partial class SmartDocsController
    {
        /// <summary>Redis keys (after the token key) of the SmartDocs folder tree job.</summary>
        protected const string ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB = "_AllFolderExplorerHierarchySmartDocsJob";
        protected const string ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB_ID = "_AllFolderExplorerHierarchySmartDocsJobId";

        #region IVersionable
        public OperationResult BeforeGetVersionCollection() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterGetVersionCollection() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeDeleteVersion() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterDeleteVersion() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeVersionComparision() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeOpenVersion() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeCreateVersion() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterCreateVersion() { return new OperationResult(OperationStatusTypes.Success); }

        /// <summary>
        /// The compared sections (a SmartDocsSectionCollection) become the answer of the
        /// comparison: VersionManagementController sends the Tag of a cancelling hook as it is.
        /// </summary>
        public OperationResult AfterVersionComparision(string contentData)
        {
            return VersionContentAnswer(string.IsNullOrEmpty(contentData) ? null : CommonUtility.Deserialize<SmartDocsSectionCollection>(contentData));
        }

        /// <summary>The opened version (a SmartDocsResult: read-only sections and the version's template) becomes the answer.</summary>
        public OperationResult AfterOpenVersion(string contentData)
        {
            return VersionContentAnswer(string.IsNullOrEmpty(contentData) ? null : CommonUtility.Deserialize<SmartDocsResult>(contentData));
        }

        private OperationResult VersionContentAnswer(object content)
        {
            if (content == null)
            {
                return new OperationResult(OperationStatusTypes.Failed);
            }
            JsonResult jsonResult = Json(new { result = true, data = content }, JsonRequestBehavior.AllowGet);
            jsonResult.MaxJsonLength = int.MaxValue;
            return new OperationResult(OperationStatusTypes.CancelledByUser, jsonResult);
        }
        #endregion

        #region IRollbackable
        public OperationResult BeforeRollback() { return new OperationResult(OperationStatusTypes.Success); }

        /// <summary>
        /// The rolled back document (a SmartDocsResult) goes back as its sections and display
        /// properties key; a rollback without content answers its message.
        /// </summary>
        public OperationResult AfterRollback(RollbackVersionResult rollbackVersionResult)
        {
            SmartDocsResult smartDocsResult = string.IsNullOrEmpty(rollbackVersionResult?.VersionContent) ? null : CommonUtility.Deserialize<SmartDocsResult>(rollbackVersionResult.VersionContent);
            JsonResult jsonResult = smartDocsResult != null
                ? Json(new { success = true, data = smartDocsResult.SmartDocsSectionCollection, displayPropertiesKey = smartDocsResult.SmartdocDisplayPropertiesRedisKey, rollbackResult = CONST_ROLLBACK_VERSION_SUCCESS }, JsonRequestBehavior.AllowGet)
                : Json(new { success = false, message = string.IsNullOrEmpty(rollbackVersionResult?.Message) ? CONST_ROLLBACK_VERSION_FAILED : rollbackVersionResult.Message }, JsonRequestBehavior.AllowGet);
            jsonResult.MaxJsonLength = int.MaxValue;
            return new OperationResult(smartDocsResult != null ? OperationStatusTypes.Success : OperationStatusTypes.Failed, jsonResult);
        }
        #endregion

        #region ICopyable
        public OperationResult BeforeCopyFile() { return new OperationResult(OperationStatusTypes.Success); }

        /// <summary>The copy made in the selected project: its file item, and whether a version of it was made too.</summary>
        public OperationResult AfterCopyFile(CopyFileResult copyFileResult)
        {
            JsonResult jsonResult = Json(new
            {
                result = true,
                message = copyFileResult.VersionManagementResult != null ? CONST_COPY_VERSION_FILE_SUCCESS : CONST_COPY_FILE_SUCCESS,
                scFileItem = copyFileResult.ScFileItem,
                filePath = copyFileResult.FilePath,
                documentGuid = copyFileResult.DocumentGuid
            }, JsonRequestBehavior.AllowGet);
            return new OperationResult(OperationStatusTypes.Success, jsonResult);
        }
        #endregion

        #region IBaselineComponent
        /// <summary>Baselines are listed by the baseline module, so SmartDocs lets them go on as they are.</summary>
        public OperationResult BeforeCreateBaseline(string fileName, string fileType, string parentPath) { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterCreateBaseline(ScFileItem scFileItem, string fileType, string parentPath, int? reviewid) { return new OperationResult(OperationStatusTypes.Success); }
        #endregion

        #region ICountableComponent
        /// <summary>
        /// The number of documents (files of type fileType, all when empty) in the folder tree. With
        /// no tree in session the tree job is queued and IsPending answered until it has succeeded.
        /// </summary>
        public Task<CountableComponentResult> GetItemsCount(string fileType)
        {
            string tokenKey = TokenKey;
            string filter = string.IsNullOrEmpty(fileType) ? "All" : fileType;
            if (SmartDocsFolderAndFileCollection == null)
            {
                string jobIdKey = tokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB_ID;
                if (!RedisHelper.KeyExist(jobIdKey))
                {
                    RedisHelper.SaveInCache(jobIdKey, JobManager.Add(() => GetAllFolderExplorerHierarchyJob(tokenKey)), TimeSpan.FromHours(24));
                    return Task.FromResult(new CountableComponentResult { IsPending = true });
                }
                if (JobManager.GetJobState(RedisHelper.LoadFromCache(jobIdKey)) != JobStates.Succeeded)
                {
                    return Task.FromResult(new CountableComponentResult { IsPending = true });
                }
                SmartDocsFolderAndFileCollection = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(tokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB), new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
                RedisHelper.RemoveFromCache(jobIdKey);
                RedisHelper.RemoveFromCache(tokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB);
            }
            return Task.FromResult(new CountableComponentResult { Count = GetFileCollection(SmartDocsFolderAndFileCollection, filter).Count });
        }
        #endregion

        #region ISaveAsTemplateComponent
        /// <summary>
        /// A SmartDocs template file holds a SmartDocsFile: a meta template only its Template, a
        /// document template document content too. Gives the template's guid and kind; a document
        /// template only when document templates are asked for, and no file that is no template.
        /// </summary>
        public string BeforAddTemplateFile(string fileContent, bool isCalledFromTemplateDesigner, bool withContent, ref string tempGuidId, ref bool isMetaTemplate, bool loadDocumentTemplateFiles)
        {
            SmartDocsFile templateFile = string.IsNullOrEmpty(fileContent) ? null : CommonUtility.Deserialize<SmartDocsFile>(fileContent);
            if (templateFile?.Template == null)
            {
                return null;
            }
            isMetaTemplate = templateFile.SmartDocsMetaInfo == null;
            if (!isMetaTemplate && !loadDocumentTemplateFiles)
            {
                return null;
            }
            tempGuidId = templateFile.Template.TemplateGuid;
            return withContent ? fileContent : string.Empty;
        }

        /// <summary>Success when every work item type of the template is among the project's types.</summary>
        public OperationResult CheckTemplateCompatiblity(string fileContent, IList<string> persistenceWorkItemList)
        {
            List<string> types = GetWorkItemTypesFromTemplate(CommonUtility.Deserialize<SmartDocsFile>(fileContent)?.Template);
            bool compatible = types != null && persistenceWorkItemList != null
                && types.All(type => persistenceWorkItemList.Contains(type, StringComparer.OrdinalIgnoreCase));
            return new OperationResult(compatible ? OperationStatusTypes.Success : OperationStatusTypes.Failed);
        }

        /// <summary>
        /// The template file made from the document at fileServerPath (save as template): its
        /// template under a new guid; excludeDeletedWIType drops the levels whose type the project lacks.
        /// </summary>
        public string GetFileContent(string newFileName, string fileServerPath, bool excludeDeletedWIType)
        {
            SmartDocsTemplate template = GetSmartDocsFileFromService(fileServerPath, null, false).Result?.SmartDocsFile?.Template;
            if (template == null)
            {
                return null;
            }
            template.TemplateGuid = Guid.NewGuid().ToString();
            if (excludeDeletedWIType && template.WIMappings != null)
            {
                template.WIMappings = ValidateWITypes(template.WIMappings);
            }
            return JsonConvert.SerializeObject(new SmartDocsFile { Template = template });
        }

        /// <summary>The content of the SmartDocs template named templateName (or with the guid templateGuid), from the resource service.</summary>
        public Stream GetTemplateFileContent(string templateName, string areaPath = null, string templateGuid = null, bool isCalledFromTemplateDesigner = false)
        {
            string content = PostToService<string>(SERVICE_RESOURCE_PATH + "/resources/getTemplateFileContent?fileType=" + FileType.SmartDocs + "&areaPath=" + Uri.EscapeDataString(areaPath ?? string.Empty) + "&templateGuid=" + Uri.EscapeDataString(templateGuid ?? string.Empty), templateName);
            return string.IsNullOrEmpty(content) ? null : new MemoryStream(Encoding.UTF8.GetBytes(content));
        }

        /// <summary>The service runs the document's own after-add work when it stores the file; the page keeps nothing of it.</summary>
        public void AfterAddFile(ScFileItem fileItem, string accessTokenKey = "", string newFileRelServerPath = "")
        {
        }

        /// <summary>SmartDocs keeps no template copies in Mongo (the document repository does nothing here either).</summary>
        public void AddTemplateFileCopiesInBulkToMongo(ScItemCollection scItems)
        {
        }

        public List<SmartDoctemplateInfo> GetTemplatesInfo(List<string> filePaths)
        {
            return PostToService<List<SmartDoctemplateInfo>>(SERVICE_RESOURCE_PATH + "/resources/getTemplatesInfo?fileType=" + FileType.SmartDocs, filePaths);
        }

        public List<UpdateTemplateStatus> UpdateAllTemplate(List<string> filePaths)
        {
            return PostToService<List<UpdateTemplateStatus>>(SERVICE_RESOURCE_PATH + "/resources/updateAllTemplates?fileType=" + FileType.SmartDocs, filePaths);
        }
        #endregion

        /// <summary>The exported document (docx, pdf, html) made by the SmartDocs service from the export info.</summary>
        private Task<ExportFileResult> GetSmartDocFileTask(SmartDocExportFileInfo smartDocExportFileInfo, string displayPropertiesKey)
        {
            return Task.FromResult(PostToService<ExportFileResult>(SERVICE_SMARTDOCS + "/smartdoc/GenerateDocument?displayPropertiesKey=" + Uri.EscapeDataString(displayPropertiesKey ?? string.Empty), smartDocExportFileInfo));
        }

        /// <summary>
        /// Posts body as JSON to the service path and reads the answer; an error answer is kept in
        /// mLastExceptionOccured and gives default(T).
        /// </summary>
        private T PostToService<T>(string servicePath, object body)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    HttpResponseMessage response = client.PostAsJsonAsync(mServiceAddress + servicePath, body).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        return response.Content.ReadAsAsync<T>().Result;
                    }
                    mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                    DebugLogger.LogError(mLastExceptionOccured?.Details ?? response.StatusCode.ToString());
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            return default(T);
        }
    }
}
