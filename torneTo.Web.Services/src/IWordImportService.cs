/*
 * Declares the WCF web contract for Word import: uploading a document, getting a preview, and
 * uploading, checking, deleting or renaming ruleset files. Every operation is a POST with one body
 * parameter; only the preview sets JSON formats, and the rest use the endpoint default.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using System.Threading.Tasks;
using System.ServiceModel;
using System.ServiceModel.Web;
using System;

namespace torneTo.Web.Services
{
    [ServiceContract]
    public interface IWordImportService
    {
        [OperationContract(Name = "UploadWordImportFile")]
        [WebInvoke(UriTemplate = "/uploadfile", Method = "POST")]
        WordImportOutput UploadWordImportFile(UploadFile uploadfileinfo);

        /// <summary>
        /// Returns a Task, so the service can complete it asynchronously under WCF's task-based
        /// pattern; the client still receives a single response.
        /// </summary>
        [OperationContract(Name = "GetPreviewHTML")]
        [WebInvoke(UriTemplate = "/getpreviewhtml", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Task<PreviewOutput> GetPreviewHTML(PreviewParam previewParam);

        [OperationContract(Name = "UploadRulesetFile")]
        [WebInvoke(UriTemplate = "/uploadRulesetfile", Method = "POST")]
        RulesetUploadFileInfo UploadRulesetFile(UploadFile uploadfileinfo);

        [OperationContract(Name = "isRulesetFileExists")]
        [WebInvoke(UriTemplate = "/isRulesetFileExists", Method = "POST")]
        bool IsRulesetFileExists(UploadFile uploadfileinfo);

        [OperationContract(Name = "DeleteRulesetFile")]
        [WebInvoke(UriTemplate = "/deleterulesetfile", Method = "POST")]
        RulesetDeleteFileInfo DeleteRulesetFile(UploadFile uploadfileinfo);

        [OperationContract(Name = "RenameRulesetFile")]
        [WebInvoke(UriTemplate = "/renamerulesetfile", Method = "POST")]
        RulesetRenameFileInfo RenameRulesetFile(RenameFile renamefileinfo);
    }
}
