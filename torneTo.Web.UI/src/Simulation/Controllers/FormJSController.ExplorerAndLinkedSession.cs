/*
 * Handles the simulation designer's folder/file explorer tree and the linked work items kept in
 * session. GetFoldersAndFilesCollection loads the explorer hierarchy once, caches it in
 * SimulationCore.FolderAndFileCollection and derives FolderAndFileTreeData from it.
 * RefereshFoldersAndFilesCollection reloads the hierarchy and overwrites both. The delete actions
 * and the refresh block on async tasks and return JSON. Linked work items live in two
 * session-backed dictionaries: LinkedWIdsCollection, keyed by project and then by work item id,
 * and ControlsCollection, keyed by project + page + control id and then by control id. The methods
 * below read, seed, trim or extend these two dictionaries.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Configuration;
using System.Web.Mvc;

namespace torneTo.Web.UI.Simulation.Controllers
{
    public partial class FormJSController : BaseController, IFileManagement, ICountableComponent, IJobManagement, ISmartReportGenerator
    {
        /// <summary>
        /// FormJSController filter checkout pages
        /// </summary>
        /// <param name="itemCollection"></param>
        /// <param name="checkedOutItemCollection"></param>
        private void FilterOnlyCheckOutPages(ScItemCollection itemCollection, ScItemCollection checkedOutItemCollection)
        {
            // Walks the tree depth-first. Folders recurse into their Children with the same output
            // collection, so checked-out files from every level are appended to one flat list in
            // traversal order. The caller owns checkedOutItemCollection and must pass a non-null
            // one. A null itemCollection adds nothing.
            DebugLogger.LogDebug("FormJSController.FilterOnlyCheckOutPages() :: Start");

            if (itemCollection != null)
            {
                foreach (ScItem scItemInfo in itemCollection)
                {
                    // An item that is neither a folder nor a file fails both casts and is skipped.
                    ScFolderItem scFolderItem = scItemInfo as ScFolderItem;
                    if (scFolderItem != null)
                    {
                        FilterOnlyCheckOutPages(scFolderItem.Children, checkedOutItemCollection);
                    }
                    else
                    {
                        ScFileItem scFileItem = scItemInfo as ScFileItem;
                        if (scFileItem != null)
                        {
                            long fileId = scFileItem.FileId;
                            bool isCheckedOut = scFileItem.Status.IsCheckedOut;
                            // Only checked-out files are added. The output collection is never
                            // cleared, so calling this twice with the same collection appends the
                            // same files again.
                            if (isCheckedOut)
                            {
                                checkedOutItemCollection.Add(scFileItem);
                            }
                        }
                    }
                }
            }

            DebugLogger.LogDebug("FormJSController.FilterOnlyCheckOutPages() :: End");
        }

        public async Task<ScItemCollection> GetFoldersAndFilesCollection()
        {
            DebugLogger.LogDebug("FormJSController.GetFoldersAndFilesCollection() :: Start");

            ScItemCollection folderAndFileCollection;
            // The hierarchy is fetched only when SimulationCore holds none. After that the cached
            // collection is reused until RefereshFoldersAndFilesCollection replaces it. The false
            // argument here is the same flag the refresh path reads from GetFolderFileFromServer.
            if (SimulationCore.FolderAndFileCollection == null)
            {
                folderAndFileCollection = await GetAllFolderExplorerHierarchyTask(TokenKey, null, false);
                SimulationCore.FolderAndFileCollection = folderAndFileCollection;
                // The tree data is built from the same collection that was just cached, so the two
                // stay in step.
                FolderAndFileTreeData = ConvertFolderExplorerCollectionForSyncfusion(folderAndFileCollection);
            }
            else
            {
                folderAndFileCollection = SimulationCore.FolderAndFileCollection;
                // When the collection is cached but the tree data is missing, only the tree data
                // is rebuilt, without fetching again.
                if (FolderAndFileTreeData == null)
                {
                    FolderAndFileTreeData = ConvertFolderExplorerCollectionForSyncfusion(folderAndFileCollection);
                }
            }

            DebugLogger.LogDebug("FormJSController.GetFoldersAndFilesCollection() :: End");

            return folderAndFileCollection;
        }

        public JsonResult DeleteFileFromServer(string filePath)
        {
            DebugLogger.LogDebug("FormJSController.DeleteFileFromServer() :: Start");

            // .Result blocks the request thread until the delete task finishes. Failures are read
            // from result.ExceptionObject instead of being caught here.
            OperationResult result = DeleteFileFromServerTask(filePath).Result;
            string exceptionMsg = null;

            if (result.ExceptionObject != null)
            {
                // ReportException turns the exception into the message string sent back to the
                // client.
                exceptionMsg = ExceptionHelper.ReportException(result.ExceptionObject);
                DebugLogger.LogDebug("FormJSController.DeleteFileFromServer() :: End with exception");
            }
            else
            {
                DebugLogger.LogDebug("FormJSController.DeleteFileFromServer() :: End");
            }

            // result.Tag is cast to bool, so the task must set a boolean Tag on both success and
            // failure, or this cast throws. Success and IsRootPage both carry that same Tag value.
            return Json(new { Success = (bool)result.Tag, ExceptionMessage = exceptionMsg, IsRootPage = (bool)result.Tag }, JsonRequestBehavior.AllowGet);
        }

        public JsonResult DeleteFolderFromServer(string folderPath)
        {
            DebugLogger.LogDebug("FormJSController.DeleteFolderFromServer() :: Start");

            // Same blocking pattern as DeleteFileFromServer, applied to a folder path.
            OperationResult result = DeleteFolderFromServerTask(folderPath).Result;
            string exceptionMsg = null;

            if (result.ExceptionObject != null)
            {
                exceptionMsg = ExceptionHelper.ReportException(result.ExceptionObject);
                DebugLogger.LogDebug("FormJSController.DeleteFolderFromServer() :: End with exception");
            }
            else
            {
                DebugLogger.LogDebug("FormJSController.DeleteFolderFromServer() :: End");
            }

            // As in the file variant, Tag must be a boolean and fills both Success and IsRootPage.
            return Json(new { Success = (bool)result.Tag, ExceptionMessage = exceptionMsg, IsRootPage = (bool)result.Tag }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult SyncfusionDesignerPartialView()
        {
            DebugLogger.LogDebug("FormJSController.SyncfusionDesignerPartialView() :: Start");

            // The default is every feature key, comma-separated with no trailing comma. It is
            // replaced below only for stakeholders.
            ViewBag.SimLicensedFeatures = "simTBSave,simTBCut,simTBCopy,simTBPaste,simTBDelete,simTBUndo,simTBRedo,simTBZoom,simTBPreview,simTBTable,simTBAnalyze,simTBMedia,simTBAnnotation,simTBSettings,simTBDownload,simRPControls,simRPAllLinks,simRPComments,simRPFeedback,simTBSmartReport";
            // Endpoint and key are read from appSettings in that order. A missing setting leaves a
            // null entry in the array passed to the view.
            string[] bingCredentials = { WebConfigurationManager.AppSettings["BingAPIServiceEndpoint"], WebConfigurationManager.AppSettings["BingAPIKey"] };
            ViewBag.bingCredentials = bingCredentials;

            ViewBag.IsStakeHolder = false;
            // For stakeholders the list starts empty. If no operations, or no allowed features,
            // come back for the simulation tab, ViewBag keeps the empty string and no key is
            // enabled.
            if (IsFeaturesAllowedForStakeholder())
            {
                ViewBag.IsStakeHolder = true;
                ViewBag.SimLicensedFeatures = "";
                String SimLicensedFeatures = "";
                // Each allowed feature name maps to one key, appended with a trailing comma in a
                // fixed order. simTBSmartReport has no mapping in this block, so stakeholders
                // never receive it.
                StakeHolderFeaturesAndOperations stakeHolderOperations = GetStakeHolderOperations(GetTabIdentificationString(CONST_SIMULATION_TAB_STRING));
                if (stakeHolderOperations != null && stakeHolderOperations.AllowedFeatures != null)
                {
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Save")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simTBSave" + ",";
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Cut")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simTBCut" + ",";
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Copy")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simTBCopy" + ",";
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Paste")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simTBPaste" + ",";
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Delete")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simTBDelete" + ",";
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Undo")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simTBUndo" + ",";
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Redo")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simTBRedo" + ",";
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Zoom")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simTBZoom" + ",";
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Preview")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simTBPreview" + ",";
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Table")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simTBTable" + ",";
                    }

                    // The Analyze key depends on a separate operations lookup for the impact
                    // analyzer. That lookup runs only after the simulation tab's features were
                    // found.
                    StakeHolderFeaturesAndOperations stakeHolderOperationsAnalyze = GetStakeHolderOperations("torneTo.Web.ImpactAnalyzer");
                    if (stakeHolderOperationsAnalyze != null && stakeHolderOperationsAnalyze.AllowedFeatures != null)
                    {
                        if (stakeHolderOperationsAnalyze.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ImpactAnalyzer.AnalyzeWorkItem")))
                        {
                            SimLicensedFeatures = SimLicensedFeatures + "simTBAnalyze" + ",";
                        }
                    }

                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Media")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simTBMedia" + ",";
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Annotation")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simTBAnnotation" + ",";
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Settings")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simTBSettings" + ",";
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Download")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simTBDownload" + ",";
                    }

                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Controls")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simRPControls" + ",";
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Links")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simRPAllLinks" + ",";
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Comments")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simRPComments" + ",";
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Feedback")))
                    {
                        SimLicensedFeatures = SimLicensedFeatures + "simRPFeedback" + ",";
                    }

                    // Drops the final comma. For example, "simTBSave,simTBZoom," becomes
                    // "simTBSave,simTBZoom". An empty string skips this and stays empty.
                    if (SimLicensedFeatures.Length > 0)
                    {
                        SimLicensedFeatures = SimLicensedFeatures.Substring(0, SimLicensedFeatures.Length - 1);
                    }
                    ViewBag.SimLicensedFeatures = SimLicensedFeatures;
                }
            }

            DebugLogger.LogDebug("FormJSController.SyncfusionDesignerPartialView() :: End");

            return View();
        }

        public JsonResult RefereshFoldersAndFilesCollection()
        {
            DebugLogger.LogDebug("FormJSController.RefereshFoldersAndFilesCollection() :: Start");

            bool loadPagesFromFile = false;
            // GetFolderFileFromServer is a string flag. If it is empty or not "true"/"false",
            // loadPagesFromFile stays false.
            if (!string.IsNullOrEmpty(GetFolderFileFromServer))
            {
                bool.TryParse(GetFolderFileFromServer, out loadPagesFromFile);
            }
            // Blocks on the async load, and unlike GetFoldersAndFilesCollection it always reloads,
            // ignoring any cached collection.
            ScItemCollection folderAndFileCollection = GetAllFolderExplorerHierarchyTask(TokenKey, null, loadPagesFromFile).Result;
            if (folderAndFileCollection != null)
            {
                // Overwrites the cache, so later GetFoldersAndFilesCollection calls return this
                // fresh hierarchy and tree data.
                SimulationCore.FolderAndFileCollection = folderAndFileCollection;
                FolderAndFileTreeData = ConvertFolderExplorerCollectionForSyncfusion(folderAndFileCollection);

                DebugLogger.LogDebug("FormJSController.RefereshFoldersAndFilesCollection() :: End");
                // HasCheckedOutFiles is set to the same value as Success in both branches. No file
                // status is inspected here.
                return Json(new { Success = true, HasCheckedOutFiles = true }, JsonRequestBehavior.AllowGet);
            }
            DebugLogger.LogDebug("FormJSController.RefereshFoldersAndFilesCollection() :: End with error");
            // A null hierarchy leaves the previous cache and tree data untouched.
            return Json(new { Success = false, HasCheckedOutFiles = false }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Turns "id" or "id:revision" strings into ids in input order. For example, ["1234:5",
        /// "77"] gives [1234, 77]. A null list gives an empty list. A non-numeric id makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private static List<int> GetListOfWIds(List<string> lstWidsWithRevNo)
        {
            List<int> lstWids = new List<int>();
            if (lstWidsWithRevNo == null)
            {
                return lstWids;
            }

            foreach (string wIdRevNo in lstWidsWithRevNo)
            {
                // Only the text before the first colon is parsed, so anything after it is ignored.
                int index = wIdRevNo.IndexOf(':');
                if (index >= 0)
                {
                    string wId = wIdRevNo.Substring(0, index);
                    lstWids.Add(Convert.ToInt32(wId));
                }
                else
                {
                    lstWids.Add(Convert.ToInt32(wIdRevNo));
                }
            }

            return lstWids;
        }

        public JsonResult UpdateSessionOfControlCollection(string controlId, string pageWorkItemId, string workItemId)
        {
            DebugLogger.LogDebug("FormJSController.UpdateSessionOfControlCollection() :: Start");

            bool isControlIdExist = false;
            // All three arguments are required. If any is empty, nothing changes and false is
            // returned.
            if (!string.IsNullOrEmpty(controlId) && !string.IsNullOrEmpty(pageWorkItemId) && !string.IsNullOrEmpty(workItemId))
            {
                Dictionary<string, Dictionary<string, LinkedWorkItemCollectionModel>> controlSession = this.ControlsCollection;
                // The outer key is the plain concatenation of ProjectName, pageWorkItemId and
                // controlId. For example, project "P", page "12" and control "3" give "P123".
                // Every method touching ControlsCollection must build it the same way.
                if (controlSession != null && controlSession.ContainsKey(ProjectName + pageWorkItemId + controlId))
                {
                    Dictionary<string, LinkedWorkItemCollectionModel> linkedWIDsSession = controlSession[ProjectName + pageWorkItemId + controlId];
                    if (linkedWIDsSession != null)
                    {
                        // A work item id of zero or below removes the control's whole entry. A
                        // positive id removes only that work item. A non-numeric id makes
                        // Convert.ToInt32 throw.
                        if (Convert.ToInt32(workItemId) <= 0)
                        {
                            // The inner dictionary is keyed by controlId, so this checks that the
                            // control's own list is present before removing the entry.
                            if (linkedWIDsSession.Where(x => x.Key == controlId).Any())
                            {
                                isControlIdExist = true;
                            }

                            if (isControlIdExist)
                            {
                                controlSession.Remove(ProjectName + pageWorkItemId + controlId);
                            }
                            // Assigned back through the property so the updated dictionary is
                            // stored again.
                            this.ControlsCollection = controlSession;
                        }
                        else
                        {
                            // A filtered copy of the control's list replaces the old inner
                            // dictionary; the original list object is not modified.
                            Dictionary<string, LinkedWorkItemCollectionModel> newLinkedWIDsSession = new Dictionary<string, LinkedWorkItemCollectionModel>();
                            LinkedWorkItemCollectionModel linkedWorkItemModel = new LinkedWorkItemCollectionModel();
                            foreach (KeyValuePair<string, LinkedWorkItemCollectionModel> linkedWorkItem in linkedWIDsSession.Where(x => x.Key == controlId))
                            {
                                // Keeps every linked item except the given id. For example, ids 5,
                                // 7, 9 with workItemId 7 leave 5 and 9.
                                linkedWorkItemModel.AddRange(linkedWorkItem.Value.Where(x => x.WorkItemId != Convert.ToInt32(workItemId)));
                                newLinkedWIDsSession.Add(controlId, linkedWorkItemModel);
                                // Remove comes before Add because Dictionary.Add throws when the
                                // key already exists.
                                controlSession.Remove(ProjectName + pageWorkItemId + controlId);
                                controlSession.Add(ProjectName + pageWorkItemId + controlId, newLinkedWIDsSession);
                                this.ControlsCollection = controlSession;

                                isControlIdExist = true;
                            }
                        }
                    }
                }

            }
            // True means an entry for the control was found and then removed or trimmed. False
            // means nothing changed.
            JsonResult result = this.Json(isControlIdExist, JsonRequestBehavior.AllowGet);
            // Raised to int.MaxValue so large collections are not rejected by the serializer's
            // default length limit.
            result.MaxJsonLength = int.MaxValue;

            DebugLogger.LogDebug("FormJSController.UpdateSessionOfControlCollection() :: End");
            return result;
        }

        public JsonResult GetLinkedWorkItemsFromSession(string workItemId)
        {
            DebugLogger.LogDebug("FormJSController.GetLinkedWorkItemsFromSession() :: Start");

            // Delegates to the session lookup, which can also fetch from the page and seed the
            // session on a miss.
            LinkedWorkItemCollectionModel linkedWIDs = GetLinkedWorkItemCollectionFromSession(workItemId);
            JsonResult result = this.Json(linkedWIDs, JsonRequestBehavior.AllowGet);
            result.MaxJsonLength = int.MaxValue;

            DebugLogger.LogDebug("FormJSController.GetLinkedWorkItemsFromSession() :: End");
            return result;
        }

        /// <summary>
        /// Get LinkedWorkItemModel from session and LinkedWorkItemModel from DB based on workitemId
        /// </summary>
        /// <param name="workItemId"></param>
        /// <returns></returns>
        private LinkedWorkItemCollectionModel GetLinkedWorkItemCollectionFromSession(string workItemId)
        {
            DebugLogger.LogDebug("FormJSController.GetLinkedWorkItemCollectionFromSession() :: Start");

            //collect linked workitem ids
            LinkedWorkItemCollectionModel lstLinkedWorkItems = new LinkedWorkItemCollectionModel();

            try
            {
                // The lookup goes session, then project, then work item id. On a miss the list is
                // fetched with GetLinkedWorkItemForPage and stored with CreateSessionForNewMockUp,
                // so the next call for the same id is served from session.
                Dictionary<string, Dictionary<string, LinkedWorkItemCollectionModel>> linkedWIDsSession = this.LinkedWIdsCollection;
                if (linkedWIDsSession != null && linkedWIDsSession.ContainsKey(ProjectName))
                {
                    Dictionary<string, LinkedWorkItemCollectionModel> linkedWIDsForProject = linkedWIDsSession[ProjectName];

                    // A project entry that exists but is null returns an empty list without
                    // fetching.
                    if (linkedWIDsForProject == null)
                    {
                        return lstLinkedWorkItems;
                    }

                    if (linkedWIDsForProject.Any(linkedWorkItemModel => linkedWorkItemModel.Key == workItemId))
                    {
                        //get linked wIds from session
                        lstLinkedWorkItems = linkedWIDsForProject[workItemId];
                    }
                    else
                    {
                        lstLinkedWorkItems = GetLinkedWorkItemForPage(workItemId);
                        CreateSessionForNewMockUp(workItemId, lstLinkedWorkItems);
                    }
                }
                else
                {
                    lstLinkedWorkItems = GetLinkedWorkItemForPage(workItemId);
                    CreateSessionForNewMockUp(workItemId, lstLinkedWorkItems);
                }
            }
            catch (Exception exp)
            {
                // Exceptions are logged and not rethrown. The caller receives whatever was
                // assigned before the failure, which may still be the empty collection.
                DebugLogger.LogError(exp);

                DebugLogger.LogDebug("GetLinkedWorkItemCollectionFromSession.LinkedWorkItemCollectionModel() :: End");
            }

            DebugLogger.LogDebug("FormJSController.GetLinkedWorkItemCollectionFromSession() :: End");
            return lstLinkedWorkItems;
        }

        private void AddLinkedWIdsInSessionForControl(string pageWorkItemId, string controlId, LinkedWorkItemCollectionModel linkedWorkItemModel)
        {
            DebugLogger.LogDebug("FormJSController.AddLinkedWIdsInSessionForControl() :: Start");

            // Uses the same concatenated key as UpdateSessionOfControlCollection, so both methods
            // address the same entry.
            Dictionary<string, Dictionary<string, LinkedWorkItemCollectionModel>> controlSession = this.ControlsCollection;
            if (controlSession != null && controlSession.ContainsKey(ProjectName + pageWorkItemId + controlId))
            {
                Dictionary<string, LinkedWorkItemCollectionModel> linkedWIDsSession = controlSession[ProjectName + pageWorkItemId + controlId];
                if (linkedWIDsSession != null)
                {
                    // The indexer requires controlId to be a key in the inner dictionary, or it
                    // throws KeyNotFoundException.
                    LinkedWorkItemCollectionModel existingLinkedWorkItemModel = linkedWIDsSession[controlId];
                    if (linkedWorkItemModel != null)
                    {
                        // Appends to the list already held in session in place, without
                        // reassigning ControlsCollection. Duplicates are not filtered, so adding
                        // the same items twice stores them twice.
                        existingLinkedWorkItemModel.AddRange(linkedWorkItemModel);

                    }

                    DebugLogger.LogDebug("FormJSController.AddLinkedWIdsInSessionForControl() :: End");
                    return;
                }
                linkedWIDsSession.Add(controlId, linkedWorkItemModel);
            }

            // Reached when no entry exists for this key. A new inner dictionary maps controlId to
            // the given list.
            Dictionary<string, LinkedWorkItemCollectionModel> tempLinkedWIDsSession = new Dictionary<string, LinkedWorkItemCollectionModel>()
            {
                { controlId, linkedWorkItemModel }
            };

            Dictionary<string, Dictionary<string, LinkedWorkItemCollectionModel>> newControlSession = new Dictionary<string, Dictionary<string, LinkedWorkItemCollectionModel>>
            {
                { ProjectName + pageWorkItemId + controlId, tempLinkedWIDsSession }
            };

            // An existing session dictionary gains the new key and is stored back. With no session
            // dictionary yet, the freshly built one is stored instead.
            if (controlSession != null)
            {
                controlSession.Add(ProjectName + pageWorkItemId + controlId, tempLinkedWIDsSession);
                this.ControlsCollection = controlSession;
            }
            else
            {
                this.ControlsCollection = newControlSession;
            }

            DebugLogger.LogDebug("FormJSController.AddLinkedWIdsInSessionForControl() :: End");
        }
    }
}
