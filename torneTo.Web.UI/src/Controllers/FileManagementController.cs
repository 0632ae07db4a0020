using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// The folders and files of a module (baselines, smart docs, reports, ...) as the resource
    /// service lists them; the modules create it with their own controller context.
    /// </summary>
    public class FileManagementController : BaseController
    {
        /// <summary>The whole folder tree of a file type, from ResourceService /resources.</summary>
        public async Task<ScItemCollection> GetAllFolderExplorerHierarchyTask(string fileType, string tokenKey, bool withCreatedInfo = false, bool withWorkItem = false,
            bool folderFileFromServer = false, bool withModifiedInfo = false, string secondaryPersistenceGuid = "")
        {
            return await GetScItemCollection(fileType, tokenKey, withCreatedInfo, withWorkItem, folderFileFromServer, false, withModifiedInfo, secondaryPersistenceGuid);
        }

        /// <summary>
        /// The folder tree of a module's file type, handed to the module's folder explorer hooks
        /// (which keep it in their session) and answered as JSON.
        /// </summary>
        public async Task<ActionResult> GetFoldersAndFilesCollection(string fileType, string componentName, bool withCreatedInfo = false, bool withWorkItem = false,
            bool folderFileFromServer = false, bool isDeleted = false, bool withModifiedInfo = false, string secondaryPersistenceGuid = "")
        {
            DebugLogger.LogDebug("FileManagementController.GetFoldersAndFilesCollection(): Start");
            IFileManagement component = UIUtility.GetModuleController(componentName, ControllerContext);
            if (component != null && component.BeforePopulateFolderExplorer().OperationStatus == OperationStatusTypes.Failed)
            {
                return Json(new { success = false }, JsonRequestBehavior.AllowGet);
            }
            ScItemCollection items = await GetScItemCollection(fileType, TokenKey, withCreatedInfo, withWorkItem, folderFileFromServer, isDeleted, withModifiedInfo, secondaryPersistenceGuid);
            component?.AfterPopulateFolderExplorer(items);
            DebugLogger.LogDebug("FileManagementController.GetFoldersAndFilesCollection(): End");
            return Json(new { success = items != null, result = items }, JsonRequestBehavior.AllowGet);
        }

        private async Task<ScItemCollection> GetScItemCollection(string fileType, string tokenKey, bool withCreatedInfo, bool withWorkItem, bool folderFileFromServer, bool isDeleted, bool withModifiedInfo, string secondaryPersistenceGuid)
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                client.Timeout = new TimeSpan(0, 10, 0);
                HttpResponseMessage response = await client.GetAsync(ServiceAddress + SERVICE_RESOURCE_PATH + "/resources?type=" + fileType + "&withCreatedInfo=" + withCreatedInfo + "&withWorkItem=" + withWorkItem
                    + "&folderFileFromServer=" + folderFileFromServer + "&isDeleted=" + isDeleted + "&withModifiedInfo=" + withModifiedInfo + "&secondaryPersistenceGuid=" + secondaryPersistenceGuid);
                if (!response.IsSuccessStatusCode)
                {
                    DebugLogger.LogInfo("FileManagementController: resources of " + fileType + " answered " + response.StatusCode);
                    return null;
                }
                // The service writes each item with its data contract __type (folder or file), which only the data contract reader reads back.
                return await response.Content.ReadAsAsync<ScItemCollection>(new[] { new JsonMediaTypeFormatter { UseDataContractJsonSerializer = true } });
            }
        }
    }
}
