/*
 * Implements the simulation module's hooks for file management, item counting, background jobs and
 * smart reports, and keeps the session's folder tree of pages in step with the server. Each hook
 * builds a fresh SimulationCoreController over the current ControllerContext and TempData, so all
 * of them work on the same session tree. After a hook changes that tree, it re-runs
 * ConvertFolderExplorerCollectionForSyncfusion and stores the result in FolderAndFileTreeData so
 * the explorer view matches. Deletes go to the resource service over HTTP and change the session
 * tree only when the service reports a hard delete. The job hooks pick their branch by comparing
 * the operation name in BeforeStartJob and AfterJob.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Simulation.Models;

namespace torneTo.Web.UI.Simulation.Controllers
{
    /// <summary>
    /// What the simulation parts call and the component hooks of the simulation module: its pages'
    /// folder tree is SimulationCore's session tree (files of the Simulation kind: pages, scenarios,
    /// use cases), the links of a page and of its controls are kept in the session per project.
    /// </summary>
    public partial class FormJSController
    {
        private readonly Utility utility = new Utility();

        /// <summary>
        /// Both settings are read from AppSettings on each access and are null when the key is
        /// absent.
        /// </summary>
        private static string showScenario => ConfigurationManager.AppSettings["ShowScenario"];
        private static string showUsecase => ConfigurationManager.AppSettings["ShowUsecase"];

        /// <summary>Setting: "true" makes a refresh read the pages' folders and files from the team server, not the cache.</summary>
        private static string GetFolderFileFromServer => ConfigurationManager.AppSettings["GetFolderFileFromServer"];

        /// <summary>The simulation core controller over this request (its session tree of the pages).</summary>
        private SimulationCoreController SimulationCore => new SimulationCoreController { ControllerContext = ControllerContext, TempData = TempData };

        /// <summary>Links of each control of a page: ProjectName + page id + control id, then control id.</summary>
        public Dictionary<string, Dictionary<string, LinkedWorkItemCollectionModel>> ControlsCollection
        {
            // The session stores an object, so the as-cast gives null both when nothing is stored
            // yet and when another type is stored there; callers must handle null.
            get { return Session[Constants.SESSION_CONTROLS_COLLECTION] as Dictionary<string, Dictionary<string, LinkedWorkItemCollectionModel>>; }
            set { Session[Constants.SESSION_CONTROLS_COLLECTION] = value; }
        }

        /// <summary>Links of each page: ProjectName, then page work item id.</summary>
        public Dictionary<string, Dictionary<string, LinkedWorkItemCollectionModel>> LinkedWIdsCollection
        {
            // Null until it is first set; CreateSessionForNewMockUp creates it when it is missing.
            get { return Session[Constants.SESSION_LINKED_WI_COLLECTION] as Dictionary<string, Dictionary<string, LinkedWorkItemCollectionModel>>; }
            set { Session[Constants.SESSION_LINKED_WI_COLLECTION] = value; }
        }

        /// <summary>
        /// Serializes only the result's Data, with MaxJsonLength raised to int.MaxValue so that
        /// large payloads do not hit JavaScriptSerializer's default length limit.
        /// </summary>
        private string JsonSerialize(JsonResult jsonResult)
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(jsonResult.Data);
        }

        /// <summary>
        /// The file types registered for the web simulation component, as one string; it filters
        /// the folder tree and is also the fallback type of a delete request.
        /// </summary>
        private static string GetSimFileType()
        {
            return UIUtility.GetFileTypesByComponent(ComponentName.torneToWebSimulation.ToString());
        }

        private ScItemCollection ConvertFolderExplorerCollectionForSyncfusion(ScItemCollection scItemCollection)
        {
            return SimulationCore.ConvertFolderExplorerCollectionForSyncfusion(scItemCollection);
        }

        /// <summary>The pages' folder tree from the resource service.</summary>
        private Task<ScItemCollection> GetAllFolderExplorerHierarchyTask(string tokenKey, string secondaryPersistenceGuid, bool folderFileFromServer)
        {
            // The positional flags passed to FileManagementController are fixed here and only
            // folderFileFromServer varies; a null secondary persistence guid is sent as an empty
            // string.
            return new FileManagementController { ControllerContext = ControllerContext }
                .GetAllFolderExplorerHierarchyTask(GetSimFileType(), tokenKey, true, true, folderFileFromServer, false, secondaryPersistenceGuid ?? string.Empty);
        }

        /// <summary>Marks the page (by its id) checked out by the user in the session tree.</summary>
        private bool UpdateFileCheckOutInSession(string wid)
        {
            // Returns what UpdateFileStatusInSession returns; the new status records the current
            // UserName as the one who checked the page out.
            return SimulationCore.UpdateFileStatusInSession(wid, new ScItemStatus { IsCheckedOut = true, CheckedoutBy = UserName });
        }

        /// <summary>The work items linked to a page, as the links list shows them.</summary>
        private LinkedWorkItemCollectionModel GetLinkedWorkItemForPage(string workItemId)
        {
            WorkItemManagementController controller = new WorkItemManagementController { ControllerContext = ControllerContext };
            // If the call's Data is not a LinkedWorkItemCollectionModel, or is null, an empty
            // collection is returned, so callers never receive null.
            return controller.GetAllLinkedWorkItems(workItemId, ComponentName.torneToWebSimulation.ToString(), true).Data as LinkedWorkItemCollectionModel
                ?? new LinkedWorkItemCollectionModel();
        }

        /// <summary>Keeps a page's links in the session under the project.</summary>
        private void CreateSessionForNewMockUp(string workItemId, LinkedWorkItemCollectionModel linkedWorkItems)
        {
            // Creates the outer dictionary when the session does not hold one yet.
            var linkedWIdsSession = LinkedWIdsCollection ?? new Dictionary<string, Dictionary<string, LinkedWorkItemCollectionModel>>();
            Dictionary<string, LinkedWorkItemCollectionModel> projectLinks;
            // A project entry that exists but is null gets replaced, the same as a missing one.
            if (!linkedWIdsSession.TryGetValue(ProjectName, out projectLinks) || projectLinks == null)
            {
                linkedWIdsSession[ProjectName] = projectLinks = new Dictionary<string, LinkedWorkItemCollectionModel>();
            }
            // Overwrites any links stored earlier for the same page id.
            projectLinks[workItemId] = linkedWorkItems;
            // Writes the dictionary back to the session explicitly; this is needed when it was
            // created above, and otherwise it stores the same reference again.
            LinkedWIdsCollection = linkedWIdsSession;
        }

        /// <summary>
        /// Both wrappers share one delete path and differ only in the IsFolder flag sent to the
        /// service.
        /// </summary>
        private Task<OperationResult> DeleteFileFromServerTask(string filePath)
        {
            return DeleteScItemFromServerTask(filePath, false);
        }

        private Task<OperationResult> DeleteFolderFromServerTask(string folderPath)
        {
            return DeleteScItemFromServerTask(folderPath, true);
        }

        /// <summary>
        /// Deletes a page or folder (and its work items) through the resource service and takes it
        /// out of the session tree. Tag: whether the service deleted it.
        /// </summary>
        private async Task<OperationResult> DeleteScItemFromServerTask(string relServerPath, bool isFolder)
        {
            // Any exception, network failures and timeouts included, is logged and returned as a
            // Failed result instead of being thrown.
            try
            {
                ScItemCollection folderAndFileCollection = SimulationCore.FolderAndFileCollection;
                // The session tree may be absent; then no item is looked up and the request is
                // built from the path alone.
                ScItem scItem = folderAndFileCollection == null ? null : GetScItemByRelServerPath(relServerPath, folderAndFileCollection);
                // Fallbacks, traced for a made-up path "Pages/Login" with no item found: Name
                // becomes "Login", the last segment after '/'. Type also falls back to the
                // simulation file types when the item is a folder, is missing or has a null
                // FileType.
                DeleteJobData deleteJobData = new DeleteJobData
                {
                    Name = scItem != null ? scItem.Name : relServerPath.Split('/').Last(),
                    Type = (scItem as ScFileItem)?.FileType ?? GetSimFileType(),
                    RelServerPath = relServerPath,
                    IsFolder = isFolder,
                    WithWorkItemId = true,
                    isDeleteWI = true
                };
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Ten minutes are allowed for the request; a timeout surfaces as an exception
                    // and is caught below.
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // The job's JSON text is passed through CommonUtility.Serialize<string> before
                    // it is sent as the UTF-8 body.
                    HttpContent content = new StringContent(CommonUtility.Serialize<string>(JsonConvert.SerializeObject(deleteJobData)), Encoding.UTF8, "application/json");
                    // softDelete=false requests a hard delete, which is the outcome
                    // IsHardDeleteComplete checks for.
                    HttpResponseMessage response = await client.PostAsync(ServiceAddress + SERVICE_RESOURCE_PATH + "/resources/delete?softDelete=false", content).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        // On an error status the body is read as ExceptionDetails; its Details
                        // becomes the exception message, or the status code name is used when the
                        // body gives none.
                        ExceptionDetails details = await response.Content.ReadAsAsync<ExceptionDetails>().ConfigureAwait(false);
                        return new OperationResult(OperationStatusTypes.Failed, false, new Exception(details != null ? details.Details : response.StatusCode.ToString()));
                    }
                    // The item is taken out of the session tree, and the tree data rebuilt, only
                    // when the body reports a hard delete and a session tree exists.
                    bool isDeleted = IsHardDeleteComplete(await response.Content.ReadAsAsync<string>().ConfigureAwait(false));
                    if (isDeleted && folderAndFileCollection != null)
                    {
                        DeleteScItemByRelServerPath(relServerPath, folderAndFileCollection);
                        FolderAndFileTreeData = ConvertFolderExplorerCollectionForSyncfusion(folderAndFileCollection);
                    }
                    // A success status whose body does not report a hard delete still gives Failed
                    // with false.
                    return new OperationResult(isDeleted ? OperationStatusTypes.Success : OperationStatusTypes.Failed, isDeleted);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return new OperationResult(OperationStatusTypes.Failed, false, ex);
            }
        }

        /// <summary>The delete service answers the delete's result, or the name of the status that stopped it.</summary>
        internal static bool IsHardDeleteComplete(string result)
        {
            // A body that is empty, or that does not start with '{' after leading whitespace (a
            // bare status name, for example), counts as not deleted without any attempt to parse
            // it.
            if (string.IsNullOrEmpty(result) || !result.TrimStart().StartsWith("{"))
                return false;
            WAStatusCode statusCode = JsonConvert.DeserializeObject<DeleteJobResult>(result).WaStatusCode;
            // Either hard-delete code counts as done, whether or not the work items were deleted
            // with the item.
            return statusCode == WAStatusCode.HardDeleteComplete || statusCode == WAStatusCode.HardDeleteCompleteWithoutWorkItems;
        }

        #region IFileManagement
        public ScItemCollection FilesAndFolderCollection => SimulationCore.FolderAndFileCollection;

        /// <summary>
        /// Hooks like this one, which only return Success, let the file manager go on unchanged.
        /// </summary>
        public OperationResult BeforeCreateFile(string fileName, string fileType, string parentPath) { return new OperationResult(OperationStatusTypes.Success); }

        public OperationResult AfterCreateFile(ScItem scFileItem, string fileType, string parentPath)
        {
            return AddScItemInSession(scFileItem, parentPath);
        }

        public OperationResult BeforeAddNewFolder() { return new OperationResult(OperationStatusTypes.Success); }

        public OperationResult AfterAddNewFolder(ScItem folder, string folderServerPath, ScItemType type)
        {
            return AddScItemInSession(folder, folderServerPath);
        }

        /// <summary>
        /// Adds the item to the session tree only when a tree is already loaded; without one the
        /// tree stays unloaded, and Success is returned in both cases.
        /// </summary>
        private OperationResult AddScItemInSession(ScItem scItem, string parentPath)
        {
            SimulationCoreController simulationCore = SimulationCore;
            if (simulationCore.FolderAndFileCollection != null)
            {
                simulationCore.AddScitemInSession(scItem, parentPath);
                FolderAndFileTreeData = ConvertFolderExplorerCollectionForSyncfusion(simulationCore.FolderAndFileCollection);
            }
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetFile() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterGetFile() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeEditFile() { return new OperationResult(OperationStatusTypes.Success); }

        public OperationResult AfterEditFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            // A null status leaves the session tree unchanged; AfterCheckInFile and
            // AfterDiscardCheckout reuse this method.
            if (scItemStatus != null)
                SimulationCore.UpdateFileStatusInSession(fileServerPath, scItemStatus);
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeSaveFile() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterSaveFile() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeCheckInFile() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterCheckInFile(string fileServerPath, ScItemStatus scItemStatus) { return AfterEditFile(fileServerPath, scItemStatus); }
        public OperationResult AfterSilentFileUpdate() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeSilentFileUpdate() { return new OperationResult(OperationStatusTypes.Success); }

        /// <summary>The tree kept in the session when there is one (then the explorer uses it).</summary>
        public OperationResult BeforePopulateFolderExplorer()
        {
            ScItemCollection folderAndFileCollection = SimulationCore.FolderAndFileCollection;
            // Returns Continue when no tree is cached; otherwise returns Success with the cached
            // tree as the result.
            return folderAndFileCollection == null ? new OperationResult(OperationStatusTypes.Continue) : new OperationResult(OperationStatusTypes.Success, folderAndFileCollection);
        }

        public OperationResult AfterPopulateFolderExplorer(ScItemCollection scItemCollection)
        {
            // A null tree is not stored and the session stays as it was.
            if (scItemCollection == null)
                return new OperationResult(OperationStatusTypes.Continue);
            // Caches the tree in the session so that later BeforePopulateFolderExplorer calls
            // return it, then rebuilds the tree data.
            SimulationCore.FolderAndFileCollection = scItemCollection;
            FolderAndFileTreeData = ConvertFolderExplorerCollectionForSyncfusion(scItemCollection);
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforePopulateDraftExplorer() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterPopulateDraftExplorer() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult BeforeDiscardCheckout() { return new OperationResult(OperationStatusTypes.Success); }
        public OperationResult AfterDiscardCheckout(string serverPath, ScItemStatus scItemStatus) { return AfterEditFile(serverPath, scItemStatus); }
        /// <summary>
        /// Passes the template content through unchanged as the result.
        /// </summary>
        public OperationResult BeforeSaveFileAsTemplate(string fileContent, bool overrideTemplate) { return new OperationResult(OperationStatusTypes.Success, fileContent); }
        public OperationResult AfterSaveFileAsTemplate() { return new OperationResult(OperationStatusTypes.Success); }

        /// <summary>Takes the page with this work item id out of the session tree.</summary>
        public OperationResult DeleteScItemFromSession(string workItemId)
        {
            ScItemCollection folderAndFileCollection = SimulationCore.FolderAndFileCollection;
            // Looks the item up by work item id and then deletes it by its own RelServerPath,
            // because the tree removal works on paths.
            ScItem scItem = folderAndFileCollection == null ? null : FindScItemByWorkItemId(workItemId, folderAndFileCollection);
            if (scItem != null)
            {
                DeleteScItemByRelServerPath(scItem.RelServerPath, folderAndFileCollection);
                FolderAndFileTreeData = ConvertFolderExplorerCollectionForSyncfusion(folderAndFileCollection);
            }
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterCopyCompleted(string data, string result)
        {
            // Passes an empty third argument and the current session tree, which may be null.
            return AfterCopyOperationCommpleted(data, result, string.Empty, SimulationCore.FolderAndFileCollection);
        }

        public OperationResult GetBlankTemplateFileContent()
        {
            return new OperationResult(OperationStatusTypes.Success, " ");
        }
        #endregion

        #region ICountableComponent
        /// <summary>The number of pages of the kind customData names (Simulation, Scenario, Usecase); all pages when empty.</summary>
        public async Task<CountableComponentResult> GetItemsCount(string customData)
        {
            try
            {
                // Loads the tree through GetFoldersAndFilesCollection; if that fails, the catch
                // below returns a default result.
                ScItemCollection folderAndFileCollection = await GetFoldersAndFilesCollection();
                // An empty or null customData becomes "All"; a value such as "Scenario" counts
                // only the files that GetFileCollection selects for that kind.
                return new CountableComponentResult { Count = GetFileCollection(folderAndFileCollection, string.IsNullOrEmpty(customData) ? "All" : customData).Count };
            }
            catch (Exception ex)
            {
                // No tree (the resource service did not answer): nothing to count.
                DebugLogger.LogError(ex);
                return new CountableComponentResult();
            }
        }
        #endregion

        #region IJobManagement
        public OperationResult BeforeStartJob(string data, string operation)
        {
            DebugLogger.LogDebug("FormJSController.BeforeStartJob(): Start");
            // Starts as Failed, so an unknown operation name or an exception returns Failed; names
            // are compared case-sensitively.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (operation == "Rename")
                {
                    operationResult = Rename(data);
                }
                else if (operation == "Delete")
                {
                    operationResult = Delete(data);
                }
                else if (operation == "Move")
                {
                    operationResult = MoveItem(data);
                }
                else if (operation == "smartReport")
                {
                    // For smartReport no job runs here: the result gives the job manager the
                    // service URI to call and the serialized report parameters, and EventResult is
                    // an empty string in JSON form.
                    Dictionary<string, string> settings = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(data);
                    operationResult = new OperationResult(OperationStatusTypes.Success, new JobEventResult
                    {
                        JobUri = ServiceAddress + "/Services/ProjectService.svc/workitem/smartreportbyworkitem",
                        JobData = CommonUtility.Serialize(GetSmartReportParam(settings, false)),
                        EventResult = JsonConvert.SerializeObject("")
                    });
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and the Failed result set earlier is returned unless a
                // branch had already replaced it.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("FormJSController.BeforeStartJob(): End");
            return operationResult;
        }

        public OperationResult AfterJob(string data, string result, string operation, string serviceOperationJobGuid, string clientData)
        {
            DebugLogger.LogDebug("FormJSController.AfterJob(): Start");
            // Defaults to Continue, which is what an unknown operation returns.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Continue);
            try
            {
                // The tree is read once and handed to the After...Operation chosen; whenever a
                // tree exists, its tree data is rebuilt afterwards, for known and unknown
                // operations alike.
                ScItemCollection folderAndFileCollection = SimulationCore.FolderAndFileCollection;
                if (operation == "Rename")
                {
                    operationResult = AfterRenameOperation(data, result, string.Empty, folderAndFileCollection);
                }
                else if (operation == "Delete")
                {
                    operationResult = AfterDeleteOperation(data, result, string.Empty, folderAndFileCollection);
                }
                else if (operation == "Move")
                {
                    operationResult = AfterMoveOperation(data, result, string.Empty, folderAndFileCollection);
                }
                else if (operation == "smartReport")
                {
                    operationResult = AfterSmartReportJobOperation(result);
                }
                if (folderAndFileCollection != null)
                {
                    FolderAndFileTreeData = ConvertFolderExplorerCollectionForSyncfusion(folderAndFileCollection);
                }
            }
            catch (Exception ex)
            {
                // On an exception the result is still Continue; it carries the original data as
                // JSON and the exception's message.
                operationResult = new OperationResult(OperationStatusTypes.Continue, Json(data)) { Message = ex.Message };
            }
            DebugLogger.LogDebug("FormJSController.AfterJob(): End");
            return operationResult;
        }

        public OperationResult JobError(string data, string operation)
        {
            // Returns Failed with the job data echoed back as JSON.
            return new OperationResult(OperationStatusTypes.Failed, Json(data));
        }
        #endregion

        #region ISmartReportGenerator
        /// <summary>
        /// The report parameters of the page's linked work items: workitemIds is "id[-revision]"
        /// joined by commas; workItemUrl, reportPath, cssPath and dateTime are taken when present.
        /// </summary>
        internal static SmartReportParamCollection GetSmartReportParam(Dictionary<string, string> settings, bool getHtml)
        {
            List<SmartReportParam> reportItems = new List<SmartReportParam>();
            // Example: "12-3, 15" gives items (12, 3) and (15, 0). Entries are trimmed and split
            // on '-', and a missing revision becomes 0; a missing workitemIds key or a non-numeric
            // part throws.
            foreach (string itemVersion in settings["workitemIds"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = itemVersion.Trim().Split('-');
                reportItems.Add(new SmartReportParam { WorkItemId = int.Parse(parts[0]), WorkItemRevisionId = parts.Length > 1 ? int.Parse(parts[1]) : 0 });
            }
            SmartReportParamCollection reportParams = new SmartReportParamCollection
            {
                WorkItemList = reportItems,
                AllWorkItemIDs = reportItems.Select(item => item.WorkItemId).ToList(),
                AllWorkItemRevisions = reportItems.Any(item => item.WorkItemRevisionId > 0) ? reportItems.Select(item => item.WorkItemRevisionId).ToList() : null,
                GetHtml = getHtml
            };
            // Optional keys are copied only when present; otherwise the collection keeps its
            // defaults.
            string value;
            if (settings.TryGetValue("workItemUrl", out value)) reportParams.DefaultWorkItemURL = value;
            if (settings.TryGetValue("reportPath", out value)) reportParams.ReportFilePath = value;
            if (settings.TryGetValue("cssPath", out value)) reportParams.CssFilePath = value;
            if (settings.TryGetValue("dateTime", out value)) reportParams.FileCreationDateTime = value;
            return reportParams;
        }

        public OperationResult GetSmartReportCount(string data, string component)
        {
            Dictionary<string, string> settings = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(data);
            // Only the work item ids are used for the count; revisions are ignored.
            List<int> workItemIds = GetSmartReportParam(settings, false).AllWorkItemIDs;
            // Blocks on the count task and returns its value as the result.
            return new OperationResult(OperationStatusTypes.Success, GetQueryCountForWIDirectLink(TokenKey, workItemIds).Result);
        }

        /// <summary>The smart report of the page's linked work items, made by the project service.</summary>
        public OperationResult GetSmartReportExportResult(string data, string component, string tokenKey, float timeZoneOffset, string parameters, bool isGetHtml = false, bool isAllowedTestApiWork = false, LicenseInfo licInfo = null)
        {
            DebugLogger.LogDebug("FormJSController.GetSmartReportExportResult(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                SmartReportParamCollection reportParams = GetSmartReportParam(new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(data), isGetHtml);
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // A tokenKey passed in is used ahead of the controller's own TokenKey.
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey ?? TokenKey);
                    // Report generation is allowed up to two hours.
                    client.Timeout = new TimeSpan(2, 0, 0);
                    // Posts the parameters as JSON with the time zone offset in the query string,
                    // and waits synchronously for the response.
                    HttpResponseMessage response = client.PostAsJsonAsync(ServiceAddress + "/Services/ProjectService.svc/workitem/smartreportbyworkitem?tzoffset=" + timeZoneOffset, reportParams).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Success, response.Content.ReadAsAsync<ExportFileResult>().Result);
                    }
                    else
                    {
                        ExceptionDetails details = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        // The result stays Failed. Its message comes from
                        // ExceptionHelper.ReportException when the body has ExceptionDetails, and
                        // is the status code name otherwise.
                        operationResult.Message = details != null ? ExceptionHelper.ReportException(details) : response.StatusCode.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // Any exception, timeouts included, leaves the result Failed with the exception's
                // message.
                operationResult.Message = ex.Message;
            }
            DebugLogger.LogDebug("FormJSController.GetSmartReportExportResult(): End");
            return operationResult;
        }
        #endregion
    }
}
