/*
 * Serves the QWizard area. It renders the page and its two panels, turns license and stakeholder
 * feature strings into ViewBag button flags, and keeps the user's QWizard folder and file tree in
 * session through QWizardFolderAndFileCollection. That tree is built either inline or by a
 * background job that stores it as JSON in the cache under keys prefixed with the token key, where
 * BeforePopulateFolderExplorer, SearchByTitle and GetItemsCount pick it up. Most file and
 * work-item hooks only return Success, while a few patch the session tree. Job hooks dispatch on
 * an operation string, and smart reports are built from comma-separated work item ids and posted
 * to a service.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Script.Serialization;

namespace torneTo.Web.UI.Areas.QWizard.Controllers
{
    /// <summary>
    /// Besides the MVC actions, the class implements six interfaces whose members are grouped by
    /// region below. The Before/After hooks return an OperationResult, and most of them only log
    /// and report Success.
    /// </summary>
    public class QWizardController : BaseController, IFileManagement, ISearchableComponent, IWIManagment, ICountableComponent, IJobManagement, ISmartReportGenerator
    {
        /// <summary>
        /// Pipe-separated tab descriptor. It is assigned to SelectedTab and, through
        /// GetTabIdentificationString, used to look up stakeholder operations for this tab. Its
        /// last segment is the same string QWizard() looks for in AllowedFeatures.
        /// </summary>
        private const string CONST_QWIZARD_TAB_STRING = "QWizard|QWizard|QWizard|QWizard|ig-qwizard-container|torneTo.Web.QWizard";
        /// <summary>
        /// Session key for the QWizard folder and file tree. It is also handed to the
        /// After*Operation helpers so that rename, delete, move and copy results update the same
        /// session slot.
        /// </summary>
        private const string SESSION_QWIZARD_FOLDER_AND_FILE_SESSION = "QWizardFolderAndFileSession";

        /// <summary>
        /// Entry page. It logs a telemetry event, then lets the user in if the configuration is
        /// flagged IsForRIO or the license lists torneTo.Web.QWizard. Only when both checks fail is
        /// the request sent to the error page, with the message in param.
        /// </summary>
        public ActionResult QWizard()
        {
            MvcApplication.AppInsights.TrackEvent("FAQ",
                new Dictionary<string, string>() { { "Module", "FAQ" } });

            // Example: IsForRIO false and no torneTo.Web.QWizard feature gives the redirect.
            // IsForRIO true lets the request through whatever AllowedFeatures holds.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.IsForRIO) == false && AllowedFeatures.Contains("torneTo.Web.QWizard") == false)
            {
                DebugLogger.LogDebug("QWizardController.QWizard(): End");
                return RedirectToAction("ErrorExPartial", "ErrorPage", new { area = "", enceHorsZone = "", param = "You are not authorized to access this feature." });
            }
            // Reached only on the allowed path, so a refused request leaves SelectedTab unchanged.
            SelectedTab = CONST_QWIZARD_TAB_STRING;
            return View();
        }


        /// <summary>
        /// Left explorer panel. Every action button starts enabled. For a stakeholder license all
        /// of them are turned off and then switched back on one by one, for each matching allowed
        /// feature of this tab.
        /// </summary>
        public ActionResult QWizardLeftPanel()
        {
            // The view receives the QWizard file type so the explorer lists only QWizard (FAQ) items.
            string fileTypes = FileType.QWizard.ToString();
            ViewData["filetypes"] = fileTypes;
            
            ViewBag.New = true;
            ViewBag.FaqRenameBtn = true;
            ViewBag.FaqDeleteBtn = true;
            ViewBag.FaqCopyBtn = true;
            ViewBag.FaqPasteBtn = true;
            // If the stakeholder lookup returns null or has no feature list, all five flags stay
            // false for that user.
            if (this.IsFeaturesAllowedForStakeholder() == true)
            {
                ViewBag.New = false;
                ViewBag.FaqRenameBtn = false;
                ViewBag.FaqDeleteBtn = false;
                ViewBag.FaqCopyBtn = false;
                ViewBag.FaqPasteBtn = false;

                StakeHolderFeaturesAndOperations stakeHolderFeaturesAndOperations =
                    GetStakeHolderOperations(GetTabIdentificationString(CONST_QWIZARD_TAB_STRING));
                if (stakeHolderFeaturesAndOperations != null && stakeHolderFeaturesAndOperations.AllowedFeatures != null)
                {
                    // Feature strings are compared exactly and case-sensitively. New uses the
                    // torneTo.Web.QWizard prefix while the four context-menu entries use
                    // torneTo.Web.FAQ, so each string has to appear exactly as written here in the
                    // stakeholder feature list to grant its button.
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.QWizard.New")) == true)
                    {
                        ViewBag.New = true;
                    }
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.FAQ.ContextMenu.Rename")) == true)
                    {
                        ViewBag.FaqRenameBtn = true;
                    }
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.FAQ.ContextMenu.Delete")) == true)
                    {
                        ViewBag.FaqDeleteBtn = true;
                    }
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.FAQ.ContextMenu.Copy")) == true)
                    {
                        ViewBag.FaqCopyBtn = true;
                    }
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.FAQ.ContextMenu.Paste")) == true)
                    {
                        ViewBag.FaqPasteBtn = true;
                    }
                }
            }
            return View();
        }

        /// <summary>
        /// Main editing panel. It sets toolbar flags, reads copilot options from the collection
        /// settings, and picks a default work item type index for the view's type list.
        /// </summary>
        public ActionResult QWizardMainPanel()
        {
            List<string> workItemTypes = new List<string>();

            // Toolbar buttons default to enabled; only the stakeholder branch below can turn them
            // off.
            ViewBag.Save = true;
            ViewBag.Delete = true;
            ViewBag.TopicRefresh = true;
            ViewBag.AddAnswer = true;
            ViewBag.AddQuestion = true;
            ViewBag.MoveUp = true;
            ViewBag.MoveDown = true;
            ViewBag.SmartReport = true;
            ViewBag.AliceGTP = true;

            // Set to true only in the stakeholder branch, so the view can tell a stakeholder
            // license apart from a full one.
            ViewBag.IsStakeHolderLicense = false;

            ViewBag.FroalaSerialCode = CONST_FROALA_SERIAL_CODE;

            // Index into the sorted WorkItemTypes list. It stays 0, the first type, when none of
            // the preferred types exists or there is no project info.
            int selectedWorkItem = 0;


            // Copilot flags default to false and are raised only by the license and settings
            // checks below.
            bool isCopilotApprovedByAdmin = false;
            bool isCopilot4DevOpsLite = false;
            bool isCopilotPlus = false;
            // Null-conditional access: with no LicenseInformation or no feature list, both license
            // flags stay false.
            if (this.LicenseInformation?.AllowedFeatures != null)
            {
                isCopilot4DevOpsLite = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsLite"));
                isCopilotPlus = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsPlus"));
            }

            // Collection settings are fetched only for the Lite feature. With the Plus feature
            // alone, IsCopilotApprovedByAdmin stays false and no model values reach the ViewBag.
            if (isCopilot4DevOpsLite == true)
            {
                CollectionSettings stateProperties = GetCollectionSettingsFromService(this.ProjectCollectionName, this.ProjectCollectionId);
                if (stateProperties != null && stateProperties.UserSettings != null && stateProperties.UserSettings.GeneralSettings != null)
                {
                    // The as cast yields null when GeneralSettings holds some other type, and in
                    // that case no copilot values are set.
                    GeneralSettings generalSettings = stateProperties.UserSettings.GeneralSettings as GeneralSettings;
                    if (generalSettings != null)
                    {
                        // Find returns null when no field is named ApplyCopilotPermissions. The ?.
                        // chain returns null when PermissionsSettings or its ConfigField list is
                        // missing. Both cases leave approval false.
                        ConfigField copilotPermissions = generalSettings.PermissionsSettings?.ConfigField?
                            .Find(cf => string.Compare(cf.Name, "ApplyCopilotPermissions", StringComparison.CurrentCulture) == 0);
                        bool isApplyCopilotPermissions;
                        // Only a value that bool.TryParse accepts changes the flag: True or false
                        // in any letter case is taken, while any other text leaves approval false.
                        if (copilotPermissions != null && bool.TryParse(copilotPermissions.Value, out isApplyCopilotPermissions) == true)
                        {
                            isCopilotApprovedByAdmin = isApplyCopilotPermissions;
                        }
                        // The two model values are passed to the view as raw strings. When a field
                        // is absent, the matching ViewBag entry is never set, so the view sees
                        // null.
                        if (generalSettings.CopilotModelSettings?.ConfigField != null)
                        {
                            ConfigField copilotApiModelVersion = generalSettings.CopilotModelSettings?.ConfigField?
                                .Find(cf => string.Compare(cf.Name, "CopilotApiModel", StringComparison.CurrentCulture) == 0);
                            if (copilotApiModelVersion != null)
                            {
                                ViewBag.CopilotApiModels = copilotApiModelVersion.Value;
                            }
                            ConfigField copilotModelVersion = generalSettings.CopilotModelSettings?.ConfigField?
                                .Find(cf => string.Compare(cf.Name, "CopilotModelVersions", StringComparison.CurrentCulture) == 0);
                            if (copilotModelVersion != null)
                            {
                                ViewBag.CopilotModelVersions = copilotModelVersion.Value;
                            }
                        }
                    }
                }
            }

            // Written outside the stakeholder branch, so these copilot flags are set for every
            // license type.
            ViewBag.IsCopilotApprovedByAdmin = isCopilotApprovedByAdmin;
            ViewBag.IsCopilotPlus = isCopilotPlus;

            // Same reset-then-grant scheme as the left panel. All nine toolbar flags go false,
            // then each is re-enabled by its own feature string.
            if (IsFeaturesAllowedForStakeholder() == true)
            {
                ViewBag.IsStakeHolderLicense = true;

                ViewBag.Save = false;
                ViewBag.Delete = false;
                ViewBag.TopicRefresh = false;
                ViewBag.AddAnswer = false;
                ViewBag.AddQuestion = false;
                ViewBag.MoveUp = false;
                ViewBag.MoveDown = false;
                ViewBag.SmartReport = false;
                ViewBag.AliceGTP = false;

                StakeHolderFeaturesAndOperations stakeHolderFeaturesAndOperations =
                    GetStakeHolderOperations(GetTabIdentificationString(CONST_QWIZARD_TAB_STRING));
                if (stakeHolderFeaturesAndOperations != null && stakeHolderFeaturesAndOperations.AllowedFeatures != null)
                {
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.QWizard.Save")) == true)
                    {
                        ViewBag.Save = true;
                    }
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.QWizard.Delete")) == true)
                    {
                        ViewBag.Delete = true;
                    }
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.QWizard.Topic.Refresh")) == true)
                    {
                        ViewBag.TopicRefresh = true;
                    }
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.QWizard.AddAnswer")) == true)
                    {
                        ViewBag.AddAnswer = true;
                    }
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.QWizard.AddQuestion")) == true)
                    {
                        ViewBag.AddQuestion = true;
                    }
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.QWizard.MoveUp")) == true)
                    {
                        ViewBag.MoveUp = true;
                    }
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.QWizard.MoveDown")) == true)
                    {
                        ViewBag.MoveDown = true;
                    }
                    // SmartReport and AliceGTP are both switched on by
                    // torneTo.Web.FAQ.SmartReport, so for a stakeholder the two flags always end
                    // up equal.
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.FAQ.SmartReport")) == true)
                    {
                        ViewBag.SmartReport = true;
                    }
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.FAQ.SmartReport")) == true)
                    {
                        ViewBag.AliceGTP = true;
                    }
                }
            }

            // The types are sorted before the preferred one is searched, so the index refers to
            // the sorted order. Priority is Requirement, then Product Backlog Item, then User
            // Story, then Feature. Example: Task, User Story, Feature, Bug sort to Bug, Feature,
            // Task, User Story. With no Requirement or Product Backlog Item, User Story wins at
            // index 3 even though Feature is present.
            if (this.TfsProjectInfo != null && this.TfsProjectInfo.WorkItemTypes != null)
            {
                workItemTypes = this.TfsProjectInfo.WorkItemTypes.ToList<string>();
                workItemTypes.Sort();
                // -1 marks that no preferred type was found, which leaves selectedWorkItem at 0.
                int indexToSet = -1;
                if (workItemTypes.Contains("Requirement") == true)
                {
                    indexToSet = workItemTypes.IndexOf("Requirement");
                }
                else if (workItemTypes.Contains("Product Backlog Item") == true)
                {
                    indexToSet = workItemTypes.IndexOf("Product Backlog Item");
                }
                else if (workItemTypes.Contains("User Story") == true)
                {
                    indexToSet = workItemTypes.IndexOf("User Story");
                }
                else if (workItemTypes.Contains("Feature") == true)
                {
                    indexToSet = workItemTypes.IndexOf("Feature");
                }

                if (indexToSet != -1)
                {
                    selectedWorkItem = indexToSet;
                }
            }
            ViewBag.SelectedIndex = selectedWorkItem;
            // An empty list is sent when there is no project info, together with SelectedIndex 0.
            ViewData["WorkItemTypes"] = workItemTypes;

            return View();
        }

        /// <summary>
        /// JSON version of the type selection in QWizardMainPanel, with the same sort and priority
        /// order. success is always true, even when the list is empty.
        /// </summary>
        public JsonResult GetWorkItemTypes()
        {
            DebugLogger.LogStart("QWizardController", "GetWorkItemTypes");
            List<string> workItemTypes = new List<string>();

            int selectedWorkItem = 0;

            if (this.TfsProjectInfo != null && this.TfsProjectInfo.WorkItemTypes != null)
            {
                workItemTypes = this.TfsProjectInfo.WorkItemTypes.ToList<string>();
                workItemTypes.Sort();
                int indexToSet = -1;
                if (workItemTypes.Contains("Requirement") == true)
                {
                    indexToSet = workItemTypes.IndexOf("Requirement");
                }
                else if (workItemTypes.Contains("Product Backlog Item") == true)
                {
                    indexToSet = workItemTypes.IndexOf("Product Backlog Item");
                }
                else if (workItemTypes.Contains("User Story") == true)
                {
                    indexToSet = workItemTypes.IndexOf("User Story");
                }
                else if (workItemTypes.Contains("Feature") == true)
                {
                    indexToSet = workItemTypes.IndexOf("Feature");
                }

                if (indexToSet != -1)
                {
                    selectedWorkItem = indexToSet;
                }
            }

            DebugLogger.LogEnd("QWizardController", "GetWorkItemTypes");
            // AllowGet is required because MVC refuses JSON results on GET requests by default.
            return Json(new { success = true, workitemstypes = workItemTypes, selectedindex = selectedWorkItem },
                JsonRequestBehavior.AllowGet);
        }

        public ActionResult StartupQWizard()
        {
            return View();
        }

        /// <summary>
        /// Marks the QWizard tab as selected without rendering a view.
        /// </summary>
        public void SetSelectedTab()
        {
            SelectedTab = CONST_QWIZARD_TAB_STRING;
        }

        /// <summary>
        /// Background job body queued by GetItemsCount. It loads the full QWizard hierarchy through
        /// FileManagementController, waiting on the task, and caches it as JSON for 24 hours under
        /// tokenKey plus ALL_FOLDER_EXPLORER_HIERARCHY_QWIZARD_JOB. The token key arrives as a
        /// parameter instead of being read from the TokenKey property.
        /// </summary>
        public void GetAllFolderExplorerHierarchyJob(String tokenKey)
        {
            DebugLogger.LogDebug("QWizardController.GetAllFolderExplorerHierarchyJob() : Start");
            long startTime = DateTime.Now.Ticks;
            try
            {
                // TypeNameHandling.Auto writes $type for items whose runtime type differs from the
                // declared one, such as ScFileItem within ScItem lists. The readers use the same
                // setting, so they rebuild those subclasses.
                var jsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
                // The helper controller gets this controller's ControllerContext so its calls run
                // against the same request and session.
                FileManagementController filemanagement = new FileManagementController();
                filemanagement.ControllerContext = this.ControllerContext;
                ScItemCollection FolderFileCollection = null;

                FolderFileCollection = filemanagement.GetAllFolderExplorerHierarchyTask(FileType.QWizard.ToString(), tokenKey)
                    .Result;
                // A null result makes Count throw here. The catch below logs it, and nothing is
                // written to the cache.
                DebugLogger.LogDebug("QWizard FolderFileCollection.Count" + FolderFileCollection.Count.ToString());
                RedisHelper.SaveInCache((tokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_QWIZARD_JOB),
                    JsonConvert.SerializeObject(FolderFileCollection, jsonSettings), TimeSpan.FromHours(24));
                DebugLogger.LogDebug(tokenKey + " : GetAllFolderExplorerHierarchyQwizardJobsaved in Redis.");
                DebugLogger.LogDebug("QWizard controller Job Completed.");
            }
            catch (Exception ex)
            {
                // Errors are only logged. The method still returns normally, and no payload is
                // stored.
                DebugLogger.LogError(ex);
            }

            // Elapsed ticks are turned into a DateTime only to read its minute, second and
            // millisecond parts. Hours are not printed, so a run of 1 h 2 min 5 s logs as 2 mins 5
            // secs.
            startTime = DateTime.Now.Ticks - startTime;
            DateTime dt = new DateTime(startTime);
            DebugLogger.LogInfo("Time taken to QWizardController.GetAllFolderExplorerHierarchyJob is: " + dt.Minute.ToString() + " mins " +
                              dt.Second.ToString() + " secs " + dt.Millisecond.ToString() + " millisec.");
            DebugLogger.LogDebug("QWizardController.GetAllFolderExplorerHierarchyJob() : End");
        }


        /// <summary>
        /// Loads the tree into session when it is empty. The return value is the session tree only
        /// when one was already there; on the loading path it returns null. That is why
        /// SearchByTitle ignores the result and reads QWizardFolderAndFileCollection afterwards.
        /// </summary>
        private ScItemCollection GetQwizardFilesAndFolder()
        {
            DebugLogger.LogDebug("QWizardController.GetModelsInfo(): Start");
            ScItemCollection filesAndFolderCollection = null;
            if (QWizardFolderAndFileCollection == null)
            {
                FileManagementController filemanagement = new FileManagementController();
                filemanagement.ControllerContext = this.ControllerContext;
                // Waits synchronously on the hierarchy task for the current TokenKey and stores
                // the result through the session-backed setter.
                QWizardFolderAndFileCollection =
                    filemanagement.GetAllFolderExplorerHierarchyTask(FileType.QWizard.ToString(), TokenKey).Result;
            }
            else
            {
                filesAndFolderCollection = QWizardFolderAndFileCollection;
            }


            DebugLogger.LogDebug("QWizardController.GetModelsInfo(): End");
            return filesAndFolderCollection;
        }
        /// <summary>
        /// Maps one tree item to a search hit. Its path becomes ItemUrl, and its id, name and
        /// parent path carry over. ImageUrl holds an inline CSS style string with the icon as
        /// background, not a bare URL.
        /// </summary>
        private SearchItem GetSearchItem(ScItem qwizardScItem, string searchableComponemtName)
        {
            return new SearchItem()
            {
                ItemUrl = qwizardScItem.RelServerPath,
                SubTitle = searchableComponemtName,
                Title = qwizardScItem.Name,
                Id = qwizardScItem.id,
                ImageUrl = "background-image: url('../../Content/Icons/Model.ico');" +
                           "display: inline-block; width: 100%; height: 100%; overflow: hidden; vertical - align: middle; text - decoration: none;",
                ParentUrl = qwizardScItem.ParentFolderPath
            };
        }

        #region IFileMangement methods

        /// <summary>
        /// Session-backed view of the tree: each get and set goes through the base session helpers
        /// under SESSION_QWIZARD_FOLDER_AND_FILE_SESSION. Several methods below that change the
        /// tree assign it back through this setter, so the session holds the updated collection.
        /// </summary>
        public ScItemCollection QWizardFolderAndFileCollection
        {
            get { return GetFoldersAndFilesCollectionFromSession(SESSION_QWIZARD_FOLDER_AND_FILE_SESSION); }
            set { SetFoldersAndFilesCollectionInSession(value, SESSION_QWIZARD_FOLDER_AND_FILE_SESSION); }
        }

        /// <summary>
        /// Pre-create hook with no checks. It always reports Success and leaves the tree alone.
        /// </summary>
        public OperationResult BeforeCreateFile(string fileName, string fileType, string parentPath)
        {
            DebugLogger.LogDebug("QWizardController.BeforeCreateFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeCreateFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// Inserts the newly created file under parentPath in the cached tree. When no tree is in
        /// session, the step is skipped.
        /// </summary>
        public OperationResult AfterCreateFile(ScItem scFileItem, string fileType, string parentPath)
        {
            DebugLogger.LogDebug("QWizardController.AfterCreateFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);

            if (this.QWizardFolderAndFileCollection != null)
            {
                this.QWizardFolderAndFileCollection.AddScItemToParent(scFileItem, parentPath);
            }
            DebugLogger.LogDebug("QWizardController.AfterCreateFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// The get, save, silent-update and draft hooks in this region have no QWizard-specific
        /// work; they only log and return Success.
        /// </summary>
        public OperationResult BeforeGetFile()
        {
            DebugLogger.LogDebug("QWizardController.BeforeGetFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeGetFile() :: End");
            return operationResult;
        }

        public OperationResult AfterGetFile()
        {
            DebugLogger.LogDebug("QWizardController.AfterGetFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterGetFile() :: End");
            return operationResult;
        }

        public OperationResult BeforeEditFile()
        {
            DebugLogger.LogDebug("QWizardController.BeforeEditFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeEditFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// Mirrors a checkout into the session tree. The item is found by passing fileServerPath to
        /// FindScItemByWorkItemId, and folders are ignored. CheckedoutBy is set to the current
        /// UserName rather than taken from scItemStatus, unlike the check-in and discard hooks. A
        /// missing tree, an empty path or a null status skips the update. Exceptions are logged
        /// while the result stays Success.
        /// </summary>
        public OperationResult AfterEditFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            DebugLogger.LogDebug("QWizardController.AfterEditFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            if (QWizardFolderAndFileCollection != null && !String.IsNullOrEmpty(fileServerPath)
                                                      && scItemStatus != null)
            {
                try
                {
                    ScItem item = FindScItemByWorkItemId(fileServerPath, QWizardFolderAndFileCollection);
                    if (item != null && item is ScFileItem)
                    {
                        ScFileItem fileItem = item as ScFileItem;
                        fileItem.Status.CheckedoutBy = this.UserName;
                        fileItem.Status.IsCheckedOut = scItemStatus.IsCheckedOut;
                        fileItem.Status.IsCheckedByOther = scItemStatus.IsCheckedByOther;
                    }
                    DebugLogger.LogDebug("QWizardController.AfterEditFile() :: End");
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "QWizardController.AfterEditFile() :: End with Exception");
                }
            }
            DebugLogger.LogDebug("QWizardController.AfterEditFile() :: End");
            return operationResult;
        }

        public OperationResult BeforeSaveFile()
        {
            DebugLogger.LogDebug("QWizardController.BeforeSaveFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeSaveFile() :: End");
            return operationResult;
        }

        public OperationResult AfterSaveFile()
        {
            DebugLogger.LogDebug("QWizardController.AfterSaveFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterSaveFile() :: End");
            return operationResult;
        }

        public OperationResult BeforeCheckInFile()
        {
            DebugLogger.LogDebug("QWizardController.BeforeCheckInFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeCheckInFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// Copies all three checkout fields from scItemStatus onto the matching file item. After
        /// check-in, the tree shows whatever owner and flags the caller reports. Folders, a missing
        /// tree, an empty path or a null status are skipped, as in AfterEditFile.
        /// </summary>
        public OperationResult AfterCheckInFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            DebugLogger.LogDebug("QWizardController.AfterCheckInFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            if (QWizardFolderAndFileCollection != null && !String.IsNullOrEmpty(fileServerPath)
                                                      && scItemStatus != null)
            {
                try
                {
                    ScItem item = FindScItemByWorkItemId(fileServerPath, QWizardFolderAndFileCollection);
                    if (item != null && item is ScFileItem)
                    {
                        ScFileItem fileItem = item as ScFileItem;
                        fileItem.Status.CheckedoutBy = scItemStatus.CheckedoutBy;
                        fileItem.Status.IsCheckedOut = scItemStatus.IsCheckedOut;
                        fileItem.Status.IsCheckedByOther = scItemStatus.IsCheckedByOther;
                    }
                    DebugLogger.LogDebug("QWizardController.AfterCheckInFile() :: End");
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "QWizardController.AfterCheckInFile() :: End with Exception");
                }
            }
            DebugLogger.LogDebug("QWizardController.AfterCheckInFile() :: End");
            return operationResult;
        }

        public OperationResult AfterSilentFileUpdate()
        {
            DebugLogger.LogDebug("QWizardController.AfterSilentFileUpdate() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterSilentFileUpdate() :: End");
            return operationResult;
        }

        public OperationResult BeforeSilentFileUpdate()
        {
            DebugLogger.LogDebug("QWizardController.BeforeSilentFileUpdate() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeSilentFileUpdate() :: End");
            return operationResult;
        }

        /// <summary>
        /// Supplies the tree for the folder explorer. A session tree is returned at once. Without
        /// one, if a hierarchy job id is cached, the job outcome is checked and, on success, the
        /// payload is deserialized, stored in session and returned. With neither, the result is
        /// Failed with no data.
        /// </summary>
        public OperationResult BeforePopulateFolderExplorer()
        {
            DebugLogger.LogDebug("QWizardController.BeforePopulateFolderExplorer() :: Start");
            // Failed is the default, so a job that does not succeed and a missing job id both
            // yield Failed.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (QWizardFolderAndFileCollection == null)
            {
                if (RedisHelper.KeyExist(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_QWIZARD_JOB_ID) == true)
                {
                    string jobId = RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_QWIZARD_JOB_ID);
                    var jsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
                    // The value from WaitWhileSucceeded is compared with Succeeded. Any other
                    // state returns Failed and leaves the payload in the cache.
                    if (JobManager.WaitWhileSucceeded(jobId) == JobStates.Succeeded)
                    {
                        // Uses the same TypeNameHandling.Auto setting as the job's writer, so
                        // ScItem subclasses come back intact.
                        ScItemCollection FolderFileCollection = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_QWIZARD_JOB), jsonSettings);
                        QWizardFolderAndFileCollection = FolderFileCollection;
                        // Only the payload key is removed; the job id key stays in the cache.
                        RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_QWIZARD_JOB);
                        operationResult = new OperationResult(OperationStatusTypes.Success, FolderFileCollection);
                    }
                    DebugLogger.LogDebug("QWizardController.BeforePopulateFolderExplorer() :: End");
                    return operationResult;
                }
            }
            else
            {
                // Session hit: the cached tree is returned without touching any cache key.
                operationResult = new OperationResult(OperationStatusTypes.Success, QWizardFolderAndFileCollection);
            }

            DebugLogger.LogDebug("QWizardController.BeforePopulateFolderExplorer() :: End");
            return operationResult;
        }

        /// <summary>
        /// Stores the tree the explorer built. A null tree gives Failed and leaves the session as
        /// it was.
        /// </summary>
        public OperationResult AfterPopulateFolderExplorer(ScItemCollection scItemCollection)
        {
            DebugLogger.LogDebug("QWizardController.AfterPopulateFolderExplorer() :: End");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (scItemCollection != null)
            {
                QWizardFolderAndFileCollection = scItemCollection;
                operationResult = new OperationResult(OperationStatusTypes.Success);
            }
            DebugLogger.LogDebug("QWizardController.AfterPopulateFolderExplorer() :: End");
            return operationResult;
        }

        public OperationResult BeforePopulateDraftExplorer()
        {
            DebugLogger.LogDebug("QWizardController.BeforePopulateDraftExplorer() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforePopulateDraftExplorer() :: End");
            return operationResult;
        }

        public OperationResult AfterPopulateDraftExplorer()
        {
            DebugLogger.LogDebug("QWizardController.AfterPopulateDraftExplorer() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterPopulateDraftExplorer() :: End");
            return operationResult;
        }

        public OperationResult BeforeDiscardCheckout()
        {
            DebugLogger.LogDebug("QWizardController.BeforeDiscardCheckout() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeDiscardCheckout() :: End");
            return operationResult;
        }

        /// <summary>
        /// Same update as AfterCheckInFile, applied after a checkout is discarded, with the status
        /// taken entirely from scItemStatus.
        /// </summary>
        public OperationResult AfterDiscardCheckout(string serverPath, ScItemStatus scItemStatus)
        {
            DebugLogger.LogDebug("QWizardController.AfterDiscardCheckout() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            if (QWizardFolderAndFileCollection != null && !String.IsNullOrEmpty(serverPath)
                                                      && scItemStatus != null)
            {
                try
                {
                    ScItem item = FindScItemByWorkItemId(serverPath, QWizardFolderAndFileCollection);
                    if (item != null && item is ScFileItem)
                    {
                        ScFileItem fileItem = item as ScFileItem;
                        fileItem.Status.CheckedoutBy = scItemStatus.CheckedoutBy;
                        fileItem.Status.IsCheckedOut = scItemStatus.IsCheckedOut;
                        fileItem.Status.IsCheckedByOther = scItemStatus.IsCheckedByOther;
                    }
                    DebugLogger.LogDebug("QWizardController.AfterDiscardCheckout() :: End");
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "QWizardController.AfterDiscardCheckout() :: End with Exception");
                }
            }
            DebugLogger.LogDebug("QWizardController.AfterDiscardCheckout() :: End");
            return operationResult;
        }

        public ScItemCollection FilesAndFolderCollection { get; private set; }

        public OperationResult BeforeAddNewFolder()
        {
            DebugLogger.LogDebug("QWizardController.BeforeAddNewFolder() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeAddNewFolder() :: End");
            return operationResult;
        }

        /// <summary>
        /// Adds the new folder under folderServerPath in the cached tree. The step is skipped when
        /// no tree is in session.
        /// </summary>
        public OperationResult AfterAddNewFolder(ScItem folder, string folderServerPath, ScItemType type)
        {
            DebugLogger.LogDebug("QWizardController.AfterAddNewFolder() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            if (this.QWizardFolderAndFileCollection != null)
            {
                this.QWizardFolderAndFileCollection.AddScItemToParent(folder, folderServerPath);
            }
            DebugLogger.LogDebug("QWizardController.AfterAddNewFolder() :: End");
            return operationResult;
        }

        /// <summary>
        /// Passes fileContent back unchanged as the result data, with Success.
        /// </summary>
        public OperationResult BeforeSaveFileAsTemplate(string fileContent, bool overrideTemplate)
        {
            return new OperationResult(OperationStatusTypes.Success, fileContent);
        }

        public OperationResult AfterSaveFileAsTemplate()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Returns Success without touching the session tree.
        /// </summary>
        public OperationResult DeleteScItemFromSession(string workItemId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Reads the tree, lets AfterCopyOperationCommpleted apply the copy result with the session
        /// key, then writes the tree back. On any exception the result becomes Failed, carrying the
        /// original data wrapped as JSON and the exception message.
        /// </summary>
        public OperationResult AfterCopyCompleted(string data, string result)
        {
            DebugLogger.LogDebug("QWizardController.AfterCopyCompleted(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                var QWizardScItemCollection = this.QWizardFolderAndFileCollection;
                operationResult = this.AfterCopyOperationCommpleted(data, result,
                    SESSION_QWIZARD_FOLDER_AND_FILE_SESSION,
                    QWizardScItemCollection);
                this.QWizardFolderAndFileCollection = QWizardScItemCollection;
            }
            catch (Exception e)
            {
                // base.Json wraps the raw data string in a JsonResult, so the failure result
                // carries the caller's input.
                var res = base.Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Failed, res) {Message = e.Message};
            }

            DebugLogger.LogDebug("QWizardController.AfterCopyCompleted(): End");
            return operationResult;
        }

        #endregion

        /// <summary>
        /// An empty JSON object is the content of a new blank QWizard file.
        /// </summary>
        public OperationResult GetBlankTemplateFileContent()
        {
            string blankTemplateFileContent = "{}";
            return new OperationResult(OperationStatusTypes.Success, blankTemplateFileContent);
        }

        #region IWIManagment methods

        /// <summary>
        /// The work item hooks in this region have no QWizard-specific behaviour. Each one at most
        /// logs its start and end, then returns Success.
        /// </summary>
        public OperationResult BeforeCreateWorkItem(string wiType, string wiTitle, string customData)

        {
            DebugLogger.LogDebug("QWizardController.BeforeCreateWorkItem() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeCreateWorkItem() :: End");
            return operationResult;
        }

        public OperationResult AfterCreateWorkItem(WorkItemInfo workItemInfo, string customData)
        {
            DebugLogger.LogDebug("QWizardController.AfterCreateWorkItem() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterCreateWorkItem() :: End");
            return operationResult;
        }

        public OperationResult BeforeCreateWorkItemFromWorkItemMapping(string wiType, string wiTitle, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterCreateWorkItemFromWorkItemMapping(WorkItemInfo workItemInfo, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeCreateLinkedWorkItem(string wiType, string wiTitle, string linkType,
            string workitemId)
        {
            DebugLogger.LogDebug("QWizardController.BeforeCreateLinkedWorkItem() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeCreateLinkedWorkItem() :: End");
            return operationResult;
        }

        public OperationResult AfterCreateLinkedWorkItem(string wId, string linkedWid, string linkType,
            WorkItemInfo workItemInfo, LinkInfoCollection linkInfoCollection)
        {
            DebugLogger.LogDebug("QWizardController.AfterCreateLinkedWorkItem() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterCreateLinkedWorkItem() :: End");
            return operationResult;
        }

        public OperationResult BeforeCreateLinkToExistingWorkItem(List<int> workitemIds, string workitemId)
        {
            DebugLogger.LogDebug("QWizardController.BeforeCreateLinkToExistingWorkItem() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeCreateLinkToExistingWorkItem() :: End");
            return operationResult;
        }

        public OperationResult AfterCreateLinkToExistingWorkItem(LinkedWorkItemCollectionModel workItemCollection,
            string linkType, string wId)
        {
            DebugLogger.LogDebug("QWizardController.AfterCreateLinkToExistingWorkItem() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterCreateLinkToExistingWorkItem() :: End");
            return operationResult;
        }

        public OperationResult BeforeDeleteLinkBetweenWorkItems()
        {
            DebugLogger.LogDebug("QWizardController.BeforeDeleteLinkBetweenWorkItems() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeDeleteLinkBetweenWorkItems() :: End");
            return operationResult;
        }

        public OperationResult AfterDeleteLinkBetweenWorkItems(string wId, List<int> linkedWid, string linkType)
        {
            DebugLogger.LogDebug("QWizardController.AfterDeleteLinkBetweenWorkItems() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterDeleteLinkBetweenWorkItems() :: End");
            return operationResult;
        }

        public OperationResult BeforeGetAllLinkedWorkItemsWithPage(string wId)
        {
            DebugLogger.LogDebug("QWizardController.BeforeGetAllLinkedWorkItemsWithPage() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeGetAllLinkedWorkItemsWithPage() :: End");
            return operationResult;
        }

        public OperationResult AfterGetAllLinkedWorkItemsWithPage(AllLinkInfoParam allLinkInfoParam)
        {
            DebugLogger.LogDebug("QWizardController.AfterGetAllLinkedWorkItemsWithPage() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterGetAllLinkedWorkItemsWithPage() :: End");
            return operationResult;
        }

        public OperationResult BeforeGetWorkItemByIds(List<int> workItemIds, string customData)
        {
            DebugLogger.LogDebug("QWizardController.BeforeGetWorkItemByIds() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeGetWorkItemByIds() :: End");
            return operationResult;
        }

        public OperationResult AfterGetWorkItemByIds(WorkItemInfoCollection workItemCollection, string customdata)
        {
            DebugLogger.LogDebug("QWizardController.AfterGetWorkItemByIds() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterGetWorkItemByIds() :: End");
            return operationResult;
        }

        public OperationResult BeforeGetWorkItemByRevisions(List<int> workItemIds, List<int> revisions, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetWorkItemByRevisions(WorkItemInfoCollection workItemCollection, string customdata)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetWorkItemByTitle(string title)
        {
            DebugLogger.LogDebug("QWizardController.BeforeGetWorkItemByTitle() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeGetWorkItemByTitle() :: End");
            return operationResult;
        }

        public OperationResult AfterGetWorkItemByTitle(WorkItemInfoCollection workItemInfoCollection)
        {
            DebugLogger.LogDebug("QWizardController.AfterGetWorkItemByTitle() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterGetWorkItemByTitle() :: End");
            return operationResult;
        }

        public OperationResult BeforeGetWorkItemsByQuery(string queryGuid)
        {
            DebugLogger.LogDebug("QWizardController.BeforeGetWorkItemsByQuery() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeGetWorkItemsByQuery() :: End");
            return operationResult;
        }

        public OperationResult AfterGetWorkItemsByQuery(WorkItemInfoCollection workItemInfoCollection)
        {
            DebugLogger.LogDebug("QWizardController.AfterGetWorkItemsByQuery() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterGetWorkItemsByQuery() :: End");
            return operationResult;
        }

        public OperationResult BeforeGetWorkItemsByQueryString(string queryString)
        {
            DebugLogger.LogDebug("QWizardController.BeforeGetWorkItemsByQueryString() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeGetWorkItemsByQueryString() :: End");
            return operationResult;
        }

        public OperationResult AfterGetWorkItemsByQueryString(WorkItemInfoCollection workItemInfoCollection)
        {
            DebugLogger.LogDebug("QWizardController.AfterGetWorkItemsByQueryString() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterGetWorkItemsByQueryString() :: End");
            return operationResult;
        }

        public OperationResult BeforeGetWorkItemByCreateDate()
        {
            DebugLogger.LogDebug("QWizardController.BeforeGetWorkItemByCreateDate() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeGetWorkItemByCreateDate() :: End");
            return operationResult;
        }

        public OperationResult AfterGetWorkItemByCreateDate(WorkItemInfoCollection workItemInfoCollection)
        {
            DebugLogger.LogDebug("QWizardController.AfterGetWorkItemByCreateDate() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterGetWorkItemByCreateDate() :: End");
            return operationResult;
        }

        public OperationResult BeforeGetWorkItemByRevision()
        {
            DebugLogger.LogDebug("QWizardController.BeforeGetWorkItemByRevision() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeGetWorkItemByRevision() :: End");
            return operationResult;
        }





        public OperationResult AfterGetWorkItemByRevision(WorkItemInfo workItemInfo)
        {
            DebugLogger.LogDebug("QWizardController.AfterGetWorkItemByRevision() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterGetWorkItemByRevision() :: End");
            return operationResult;
        }

        public OperationResult BeforePublishUserStory()
        {
            DebugLogger.LogDebug("QWizardController.BeforePublishUserStory() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforePublishUserStory() :: End");
            return operationResult;
        }

        public OperationResult AfterPublishUserStory()
        {
            DebugLogger.LogDebug("QWizardController.AfterPublishUserStory() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterPublishUserStory() :: End");
            return operationResult;
        }

        public OperationResult BeforePublishUseCase()
        {
            DebugLogger.LogDebug("QWizardController.BeforePublishUseCase() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforePublishUseCase() :: End");
            return operationResult;
        }

        public OperationResult AfterPublishUseCase(WorkItemInfo workItemInfo)
        {
            DebugLogger.LogDebug("QWizardController.AfterPublishUseCase() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterPublishUseCase() :: End");
            return operationResult;
        }

        public OperationResult BeforeCreateTestCase()
        {
            DebugLogger.LogDebug("QWizardController.BeforeCreateTestCase() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.BeforeCreateTestCase() :: End");
            return operationResult;
        }

        public OperationResult AfterCreateTestCase()
        {
            DebugLogger.LogDebug("QWizardController.AfterCreateTestCase() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("QWizardController.AfterCreateTestCase() :: End");
            return operationResult;
        }

        /// <summary>
        /// The query type, query count and hyperlink hooks return Success without logging.
        /// </summary>
        public OperationResult BeforeGetWorkitemQueryType()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetWorkitemQueryType()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetQueryWorkItemsCount()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetQueryWorkItemsCount()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeAddHyperlinkToWorkItem()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterAddHyperlinkToWorkItem()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        #endregion IWIManagment methods

        #region ISearchableComponent method

        /// <summary>
        /// Title search over the QWizard tree. It first makes sure a tree is in session: loaded
        /// directly when no hierarchy job id is cached, otherwise taken from a succeeded job's
        /// payload. The body has no await, so it runs synchronously and returns a completed task.
        /// Matches are ranked exact, then contains, then starts-with, with at most ten hits.
        /// </summary>
        public async Task<SearchItemCollection> SearchByTitle(string searchItem, string searchableComponemtName)
        {
            DebugLogger.LogDebug("QWizardController.SearchByTitle() :: Start");
            SearchItemCollection searchResult = new SearchItemCollection();
            // Three buckets keep the ranking apart until the final merge.
            List<SearchItem> searchExactOrder = new List<SearchItem>();
            List<SearchItem> searchOtherThanStartWith = new List<SearchItem>();
            List<SearchItem> searchStartWith = new List<SearchItem>();
            try
            {
                if (QWizardFolderAndFileCollection == null)
                {
                    // No job id is cached, so the tree is loaded inline. GetQwizardFilesAndFolder
                    // stores it in session, and its return value is not needed.
                    if (RedisHelper.KeyExist(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_QWIZARD_JOB_ID) == false)
                    {
                        GetQwizardFilesAndFolder();
                    }
                    else
                    {
                        ScItemCollection QWizardScItemCollection = null;
                        // Checks the cached job id with WaitWhileSucceeded. Any outcome other than
                        // Succeeded leaves the local collection null.
                        if (JobManager.WaitWhileSucceeded(RedisHelper.LoadFromCache(TokenKey +
                                                            ALL_FOLDER_EXPLORER_HIERARCHY_QWIZARD_JOB_ID)) ==
                            JobStates.Succeeded)
                        {
                            var jsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
                            QWizardScItemCollection = JsonConvert.DeserializeObject<ScItemCollection>(
                                RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_QWIZARD_JOB), jsonSettings);
                            // Here the job id key is removed and the payload key is kept, the
                            // reverse of BeforePopulateFolderExplorer.
                            RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_QWIZARD_JOB_ID);
                        }

                        // A failed job gives a fresh empty local collection that is not stored.
                        // The session stays empty, so the search below is skipped and no hits are
                        // returned.
                        if (QWizardScItemCollection == null)
                        {
                            QWizardScItemCollection = new ScItemCollection();
                        }
                        else
                            QWizardFolderAndFileCollection = QWizardScItemCollection;
                    }
                }

                if (QWizardFolderAndFileCollection != null)
                {
                    // The flat collection is walked in its own order, which decides which ten
                    // items are found first.
                    foreach (var scItem in QWizardFolderAndFileCollection.GetFlatCollection())
                    {
                        // The exact match ignores case under the current culture, and the
                        // starts-with and contains tests lowercase both sides with the current
                        // culture. An item that matches none of the three is skipped. A null Name
                        // throws at ToLower, ending the search through the catch.
                        if (string.Equals(scItem.Name, searchItem, StringComparison.CurrentCultureIgnoreCase))
                        {
                            searchExactOrder.Add(GetSearchItem(scItem, searchableComponemtName));
                        }
                        else if (scItem.Name.ToLower().StartsWith(searchItem.ToLower()))
                        {
                            searchStartWith.Add(GetSearchItem(scItem, searchableComponemtName));
                        }
                        else if (scItem.Name.ToLower().Contains(searchItem.ToLower()))
                        {
                            searchOtherThanStartWith.Add(GetSearchItem(scItem, searchableComponemtName));
                        }

                        // Stops once ten matches are collected. The check runs after every item,
                        // so the total never exceeds ten.
                        if (searchExactOrder.Count + searchStartWith.Count + searchOtherThanStartWith.Count > 9)
                        {
                            break;
                        }
                    }

                    // Both partial-match lists are reversed before merging, so the last one found
                    // comes first. Example, searching setup over Setup, Setup guide, My setup,
                    // Setup FAQ: exact holds Setup, starts-with holds Setup guide and Setup FAQ,
                    // and contains holds My setup. The result is Setup, My setup, Setup FAQ, Setup
                    // guide.
                    searchStartWith.Reverse();
                    searchOtherThanStartWith.Reverse();

                    SearchItemCollection combinedList = new SearchItemCollection();
                    combinedList.AddRange(searchExactOrder);
                    combinedList.AddRange(searchOtherThanStartWith);
                    combinedList.AddRange(searchStartWith);
                    searchResult.AddRange(combinedList);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. Hits are copied into searchResult only at the very end,
                // so an exception in the loop returns an empty collection.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("QWizardController.SearchByTitle() :: End");
            return searchResult;
        }

        #endregion ISearchableComponent method

        #region ICountableComponent methods

        /// <summary>
        /// Count endpoint built for repeated calls. With no session tree and no cached job id, it
        /// queues GetAllFolderExplorerHierarchyJob, caches the job id for 24 hours and answers
        /// pending. Later calls read the job state: on success the payload becomes the session
        /// tree, both keys are removed and the count is returned; otherwise the answer is pending
        /// again. Once a tree is in session, the count comes straight from it. It has no await and
        /// completes synchronously.
        /// </summary>
        public async Task<CountableComponentResult> GetItemsCount(string fileType)
        {
            DebugLogger.LogDebug("QWizardController.GetItemsCount(): Start");
            ScItemCollection localCollection = new ScItemCollection();
            // The token key is copied into a local, so the queued lambda captures this value.
            var tokenKey = TokenKey;
            if (QWizardFolderAndFileCollection == null)
            {
                // The cache keys here are built from the token key and literal suffixes, not from
                // the ALL_FOLDER_EXPLORER_HIERARCHY_QWIZARD_JOB constants used elsewhere in this
                // class.
                if (RedisHelper.KeyExist(TokenKey + " : GetAllFolderExplorerHierarchyQwizardJobId") == false)
                {
                    string jobId = JobManager.Add(() => GetAllFolderExplorerHierarchyJob(tokenKey));
                    RedisHelper.SaveInCache((tokenKey + " : GetAllFolderExplorerHierarchyQwizardJobId"), jobId,
                        System.TimeSpan.FromHours(24));
                    DebugLogger.LogDebug("QWizardController.GetItemsCount(): End");
                    return new CountableComponentResult()
                    {
                        IsPending = true
                    };
                }
                else
                {
                    try
                    {
                        // The job state is read once here rather than waited on. Anything but
                        // Succeeded falls through to the pending answer below.
                        if (JobManager.GetJobState(RedisHelper.LoadFromCache(TokenKey +
                                                       " : GetAllFolderExplorerHierarchyQwizardJobId")) == JobStates.Succeeded)
                        {
                            var jsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
                            // Deserialized with TypeNameHandling.Auto to match the job's writer.
                            ScItemCollection FolderFileCollection = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(tokenKey + " : GetAllFolderExplorerHierarchyQwizardJob"),jsonSettings);
                            QWizardFolderAndFileCollection = FolderFileCollection;
                            RedisHelper.RemoveFromCache(TokenKey + " : GetAllFolderExplorerHierarchyQwizardJobId");
                            RedisHelper.RemoveFromCache(TokenKey + " : GetAllFolderExplorerHierarchyQwizardJob");
                            // GetFileCollection narrows the tree to the requested fileType. A null
                            // answer is replaced by an empty collection, so the count is 0.
                            localCollection = GetFileCollection(FolderFileCollection, fileType);
                            if (localCollection == null)
                            {
                                localCollection = new ScItemCollection();
                            }
                            DebugLogger.LogDebug("QWizardController.GetItemsCount(): End");
                            return new CountableComponentResult()
                            {
                                Count = localCollection.Count,
                                IsPending = false
                            };
                        }

                        DebugLogger.LogDebug("QWizardController.GetItemsCount(): End");
                        return new CountableComponentResult()
                        {
                            IsPending = true
                        };
                    }
                    catch (Exception ex)
                    {
                        // An exception is logged at debug level, and the method answers not
                        // pending with Count left at its default.
                        DebugLogger.LogDebug(ex);
                    }

                    DebugLogger.LogDebug("QWizardController.GetItemsCount(): End");
                    return new CountableComponentResult()
                    {
                        IsPending = false
                    };
                }
            }
            else
            {
                // With a tree already in session, any leftover job id and payload keys are
                // deleted. If the session later empties, the next call then queues a fresh job.
                if (RedisHelper.KeyExist(TokenKey + " : GetAllFolderExplorerHierarchyQwizardJobId") == true)
                {
                    RedisHelper.RemoveFromCache(TokenKey + " : GetAllFolderExplorerHierarchyQwizardJobId");
                    RedisHelper.RemoveFromCache(TokenKey + " : GetAllFolderExplorerHierarchyQwizardJob");
                }
            }

            // The session tree is filtered by fileType and its size returned.
            localCollection = QWizardFolderAndFileCollection;

            localCollection = GetFileCollection(localCollection, fileType);
            DebugLogger.LogDebug("QWizardController.GetItemsCount(): End");
            return new CountableComponentResult()
            {
                Count = localCollection.Count,
                IsPending = false
            };
        }

        #endregion ICountableComponent methods

        #region IJobManagement methods

        /// <summary>
        /// Prepares a job by operation name, compared case-sensitively. Rename, Delete and Move are
        /// handed to their helpers. smartReport builds the report parameters and returns a
        /// JobEventResult naming the service endpoint and the serialized payload. Any other
        /// operation, or an exception, returns the default Failed result.
        /// </summary>
        public OperationResult BeforeStartJob(string data, string operation)
        {
            DebugLogger.LogDebug("QWizardController.BeforeJobOperation(): Start");
            // Base address of the backend service from the application settings; only the
            // smartReport branch uses it.
            var serviceUri = ConfigurationManager.AppSettings["ServiceAddress"];
            var result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (operation == "Rename")
                {
                    result = Rename(data);
                }
                else if (operation == "Delete")
                {
                    result = Delete(data);
                }
                else if (operation == "Move")
                {
                    result = MoveItem(data);
                }
                else if (operation == "smartReport")
                {
                    // data is read as a JSON object of string values, from which workitemIds,
                    // UiGuid and the report path keys are taken.
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    Dictionary<string, string> settings =
                        serializer.Deserialize<Dictionary<string, string>>(data);
                    SmartReportParamCollection workitems = this.GetSmartReportParam(settings);
                    // A null from GetSmartReportParam means no usable work item id was found. That
                    // is reported as Failed, with No Result Found as the EventResult.
                    if (workitems == null)
                    {
                        result = new OperationResult(OperationStatusTypes.Failed, new JobEventResult()
                        {
                            JobUri = "",
                            JobData = "",
                            EventResult = JsonConvert.SerializeObject("No Result Found.")
                        });
                    }
                    else
                    {
                        // Copies the caller's UiGuid into the current request headers under the
                        // UI_GUID name. A missing UiGuid key throws KeyNotFoundException, and the
                        // catch leaves the result Failed.
                        this.Request.Headers.Add(UI_GUID, settings["UiGuid"]);
                        // No report is produced in this method. The result only names the
                        // smartreportbyworkitem endpoint and carries the parameters serialized by
                        // CommonUtility.
                        result = new OperationResult(OperationStatusTypes.Success, new JobEventResult()
                        {
                            JobUri = serviceUri + "/Services/ProjectService.svc/workitem/smartreportbyworkitem",
                            JobData = CommonUtility.Serialize<SmartReportParamCollection>(workitems),
                            EventResult = JsonConvert.SerializeObject("")
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("QWizardController.BeforeJobOperation(): End");
            return result;
        }

        /// <summary>
        /// Finishes a job by dispatching on the same operation names. Rename, Delete and Move go to
        /// helpers that update the tree under the session key, and smartReport goes to
        /// AfterSmartReportJobOperation. The tree is written back for every operation, including
        /// smartReport and unknown ones. On exception the result is Failed, with the input data
        /// wrapped as JSON and the message.
        /// </summary>
        public OperationResult AfterJob(string data, string result, string operation, string serviceOperationJobGuid,
            string clientData)
        {
            DebugLogger.LogDebug("QWizardController.AfterJob(): Start");
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // Read once before dispatch, so the helpers and the final write-back work on the
                // same collection reference.
                var QWizardScItemCollection = this.QWizardFolderAndFileCollection;
                if (operation == "Rename")
                {
                    operationResult =
                        this.AfterRenameOperation(data, result, SESSION_QWIZARD_FOLDER_AND_FILE_SESSION,
                            QWizardScItemCollection);
                }
                else if (operation == "Delete")
                {
                    operationResult = this.AfterDeleteOperation(data, result, SESSION_QWIZARD_FOLDER_AND_FILE_SESSION,
                        QWizardScItemCollection);
                }
                else if (operation == "Move")
                {
                    operationResult = this.AfterMoveOperation(data, result, SESSION_QWIZARD_FOLDER_AND_FILE_SESSION,
                        QWizardScItemCollection);
                }
                else if (operation == "smartReport")
                {
                    operationResult = this.AfterSmartReportJobOperation(result);
                }

                this.QWizardFolderAndFileCollection = QWizardScItemCollection;
            }
            catch (Exception e)
            {
                var res = base.Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Failed, res) {Message = e.Message};
            }

            DebugLogger.LogDebug("QWizardController.AfterJob(): End");
            return operationResult;
        }

        /// <summary>
        /// Rolls back local changes after a failed job, and every path returns Failed. Rename and
        /// Move also restore the item in the session tree and return the job data as JSON; Delete
        /// only echoes its data. Exceptions are swallowed, returning Failed with no data.
        /// </summary>
        public OperationResult JobError(string data, string operation)
        {
            DebugLogger.LogDebug("QWizardController.JobError(): Start");
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (operation == "Rename")
                {
                    RenameJobData jsonData = JsonConvert.DeserializeObject<RenameJobData>(data);
                    ScItemCollection filesAndFolderCollection = this.QWizardFolderAndFileCollection;
                    if (filesAndFolderCollection != null)
                    {
                        // For Rename, the item is looked up by the RelServerPath held in the job
                        // data.
                        ScItem itemToSet = GetScItemByRelServerPath(jsonData.RelServerPath, filesAndFolderCollection);
                        if (itemToSet != null)
                        {
                            itemToSet.Name = jsonData.OldValue;
                            // Restores the old name and swaps the new name for the old one in the
                            // path. Example: NewValue Setup, OldValue Install and path /FAQ/Setup
                            // give name Install and path /FAQ/Install. Replace changes every
                            // occurrence of the new name in the path.
                            itemToSet.RelServerPath = itemToSet.RelServerPath.Replace(jsonData.NewValue, jsonData.OldValue);
                            this.QWizardFolderAndFileCollection = filesAndFolderCollection;
                        }
                    }

                    var jsondata = JsonConvert.SerializeObject(jsonData);
                    var res = base.Json(jsondata);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, res);
                }
                else if (operation == "Delete")
                {
                    var jsondata = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<DeleteJobData>(data));
                    var res = base.Json(jsondata);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, res);
                }

                // A plain if rather than else-if. Since the operation names differ, at most one
                // branch runs.
                if (operation == "Move")
                {
                    // For Move, the data is a MoveJobResult. The item is found by
                    // OldRelServerPath, and the RelServerPath part of its path is replaced with
                    // OldRelServerPath.
                    MoveJobResult jsonData = JsonConvert.DeserializeObject<MoveJobResult>(data);
                    ScItemCollection filesAndFolderCollection = this.QWizardFolderAndFileCollection;
                    if (filesAndFolderCollection != null)
                    {
                        ScItem itemToSet =
                            GetScItemByRelServerPath(jsonData.OldRelServerPath, filesAndFolderCollection);
                        if (itemToSet != null)
                        {
                            itemToSet.RelServerPath = itemToSet.RelServerPath.Replace(jsonData.RelServerPath, jsonData.OldRelServerPath);
                            this.QWizardFolderAndFileCollection = filesAndFolderCollection;
                        }
                    }

                    var jsondata = JsonConvert.SerializeObject(jsonData);
                    var res = base.Json(jsondata);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, res);
                }
            }
            catch (Exception)
            {
            }

            DebugLogger.LogDebug("QWizardController.JobError(): End");
            return operationResult;
        }

        #endregion IJobManagement methods

        #region ISmartReportGenerator

        /// <summary>
        /// Produces the smart report for export. The settings come from the JSON data, and the
        /// report is fetched through GetSmartReport. A recorded mLastExceptionDetails together with
        /// a non-null result turns the outcome into Failed with the reported message. Otherwise the
        /// result is Success carrying the export, which may be null.
        /// </summary>
        public OperationResult GetSmartReportExportResult(string data, string component, string tokenKey,
            float timeZoneOffset, string parameter, bool isGetHtml = false, bool isAllowedTestApiWork = false, LicenseInfo licInfo = null)
        {
            DebugLogger.LogStart("QWizardController", "GetHtml");
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            // data is parsed before the try block, so malformed JSON propagates to the caller
            // instead of becoming a Failed result.
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, string> settings =
                serializer.Deserialize<Dictionary<string, string>>(data);
            try
            {
                ExportFileResult resultOnPage = this.GetSmartReport(settings, tokenKey, isGetHtml, timeZoneOffset);
                // GetSmartReportHtmlCore sets mLastExceptionDetails when the service answers with
                // an error body and then returns an empty ExportFileResult, not null, so this test
                // catches that case.
                if (resultOnPage != null && mLastExceptionDetails != null)
                {
                    string messageToSet = ExceptionHelper.ReportException(mLastExceptionDetails);
                    operationResult.Message = messageToSet;
                }
                else
                {
                    operationResult = new OperationResult(OperationStatusTypes.Success, resultOnPage);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from GetSmartReport, such as a missing settings key or a faulted
                // service call, end as Failed with the exception text.
                DebugLogger.LogError(ex);
                operationResult.Message = ex.Message;
            }

            DebugLogger.LogEnd("QWizardController", "GetHtml");
            return operationResult;
        }

        /// <summary>
        /// Counts work items for a report. workitemIds is split on commas and each part is trimmed
        /// and converted, so "12, 15" becomes 12 and 15. An empty value gives an empty list, while
        /// a blank or non-numeric part throws out of the method, since nothing here catches it. The
        /// count comes from GetQueryCountForWIDirectLink, waited on synchronously.
        /// </summary>
        public OperationResult GetSmartReportCount(string data, string component)
        {
            DebugLogger.LogStart("QWizardController", "GetSmartReportCount");
            List<int> workItemIds = new List<int>();
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, string> settings =
                serializer.Deserialize<Dictionary<string, string>>(data);
            if (!string.IsNullOrEmpty(settings["workitemIds"]))
            {
                string[] links = settings["workitemIds"].Split(',');
                foreach (string wid in links)
                {
                    workItemIds.Add(Convert.ToInt32(wid.Trim()));
                }
            }
            int resultCount = this.GetQueryCountForWIDirectLink(TokenKey,workItemIds).Result;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success, resultCount);
            DebugLogger.LogEnd("QWizardController", "GetSmartReportCount");
            return operationResult;
        }

        /// <summary>
        /// Turns workitemIds into job parameters. Empty parts and parts containing a hyphen are
        /// skipped, so 101,102-3,,104 yields ids 101 and 104, and a part that int.Parse rejects
        /// throws. With no ids left it returns null. The workItemUrl, reportPath, cssPath and
        /// dateTime keys are read only when at least one id exists.
        /// </summary>
        private SmartReportParamCollection GetSmartReportParam(Dictionary<string, string> settings)
        {
            DebugLogger.LogDebug("QWizardController.GetSmartReportParam(): Start");
            char[] hyphen = new char[] { '-' };
            char[] comma = new char[] { ',' };
            string reportTitle = string.Empty;
            // A missing workitemIds key throws KeyNotFoundException here.
            string[] linkParameterArray = settings["workitemIds"].Split(comma);
            SmartReportParamCollection workItemInfos = null;
            List<SmartReportParam> workItemList = new List<SmartReportParam>();
            List<int> allWorkItemIDs = new List<int>();
            foreach (string param in linkParameterArray)
            {
                SmartReportParam smartReportParam = new SmartReportParam();
                if (!string.IsNullOrEmpty(param))
                {
                    string[] workitemIdArray = param.Split(hyphen);
                    if (workitemIdArray.Length == 1)
                    {
                        int wItemId = int.Parse(workitemIdArray[0]);
                        smartReportParam.WorkItemId = wItemId;
                        allWorkItemIDs.Add(wItemId);
                        workItemList.Add(smartReportParam);
                    }
                }
            }

            if (workItemList != null && workItemList.Count > 0)
            {
                workItemInfos = new SmartReportParamCollection();
                workItemInfos.WorkItemList = workItemList;
                workItemInfos.DefaultWorkItemURL = settings["workItemUrl"];
                workItemInfos.ReportFilePath = settings["reportPath"];
                workItemInfos.CssFilePath = settings["cssPath"];
                workItemInfos.AllWorkItemIDs = allWorkItemIDs;
                workItemInfos.AllWorkItemRevisions = null;
                workItemInfos.FileCreationDateTime = settings["dateTime"];
            }

            DebugLogger.LogDebug("QWizardController.GetSmartReportParam(): End");
            return workItemInfos;
        }


        /// <summary>
        /// Same id parsing as GetSmartReportParam plus the GetHtml flag, then a synchronous wait on
        /// GetSmartReportHtmlCore. With no usable id the parameters stay null, and the core method
        /// returns an empty ExportFileResult without calling the service.
        /// </summary>
        private ExportFileResult GetSmartReport(Dictionary<string, string> settings,
            string tokenKey, bool getHtml, float timeZoneOffset)
        {
            DebugLogger.LogDebug("QWizardController.GetSmartReport(): Start");
            char[] hyphen = new char[] { '-' };
            char[] comma = new char[] { ',' };
            ReportLinkParametersCollection linkParametersCollection = new ReportLinkParametersCollection();
            string reportTitle = string.Empty;
            string fileCreationDateTime = string.Empty;
            string[] linkParameterArray = settings["workitemIds"].Split(comma);
            SmartReportParamCollection workItemInfos = null;
            List<SmartReportParam> workItemList = new List<SmartReportParam>();
            List<int> allWorkItemIDs = new List<int>();
            foreach (string param in linkParameterArray)
            {
                SmartReportParam smartReportParam = new SmartReportParam();
                if (!string.IsNullOrEmpty(param))
                {
                    string[] workitemIdArray = param.Split(hyphen);
                    if (workitemIdArray.Length == 1)
                    {
                        int wItemId = int.Parse(workitemIdArray[0]);
                        smartReportParam.WorkItemId = wItemId;
                        allWorkItemIDs.Add(wItemId);
                        workItemList.Add(smartReportParam);
                    }
                }
            }

            if (workItemList != null && workItemList.Count > 0)
            {
                workItemInfos = new SmartReportParamCollection();
                workItemInfos.WorkItemList = workItemList;
                workItemInfos.DefaultWorkItemURL = settings["workItemUrl"];
                workItemInfos.ReportFilePath = settings["reportPath"];
                workItemInfos.CssFilePath = settings["cssPath"];
                workItemInfos.AllWorkItemIDs = allWorkItemIDs;
                workItemInfos.AllWorkItemRevisions = null;
                workItemInfos.FileCreationDateTime = settings["dateTime"];
                // GetHtml is the only field this method sets beyond those set by
                // GetSmartReportParam.
                workItemInfos.GetHtml = getHtml;
            }

            DebugLogger.LogDebug("QWizardController.GetSmartReport(): End");
            return this.GetSmartReportHtmlCore(workItemInfos, tokenKey, timeZoneOffset).Result;
        }

        /// <summary>
        /// Posts the parameters to the smartreportbyworkitem endpoint and returns the parsed
        /// ExportFileResult. A null tokenKey falls back to the controller's TokenKey.
        /// </summary>
        private async Task<ExportFileResult> GetSmartReportHtmlCore(
            SmartReportParamCollection workItemInfos, string tokenKey = null, float timeZoneOffset = 0)
        {
            DebugLogger.LogDebug("QWizardController.GetSmartReportHtmlCore(): Start");
            if (tokenKey == null)
            {
                tokenKey = TokenKey;
            }

            string reportHtml = string.Empty;
            var serviceUri = ConfigurationManager.AppSettings["ServiceAddress"];
            ExportFileResult resultOnPage = new ExportFileResult();
            if (workItemInfos != null)
            {
                // A new HttpClient is created for each call and disposed when the using block
                // ends.
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceUri);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(
                        "application/json"));
                    // The tokenkey header carries the caller's token to the service.
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    // Timeout of two hours, far above HttpClient's default of 100 seconds.
                    client.Timeout = new TimeSpan(2, 0, 0);
                    // The absolute URL given here takes precedence over BaseAddress, and the time
                    // zone offset travels as the tzoffset query value. The post is waited on
                    // through .Result before the awaits below.
                    HttpResponseMessage response = client
                        .PostAsJsonAsync(serviceUri +
                                         "/Services/ProjectService.svc/workitem/smartreportbyworkitem?tzoffset=" +
                                         timeZoneOffset.ToString(), workItemInfos).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        resultOnPage =
                            await response.Content.ReadAsAsync<ExportFileResult>();
                    }
                    else
                    {
                        // An error response is read as ExceptionDetails into
                        // mLastExceptionDetails, which GetSmartReportExportResult checks
                        // afterwards.
                        mLastExceptionDetails =
                            await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionDetails != null)
                        {
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                        else
                        {
                            // Without an error body, EnsureSuccessStatusCode throws. The exception
                            // surfaces through the .Result wait in GetSmartReport and reaches the
                            // catch in GetSmartReportExportResult.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }

            DebugLogger.LogDebug("QWizardController.GetSmartReportHtmlCore(): End");
            // The result is an empty ExportFileResult when the parameters were null or the service
            // returned an error body.
            return resultOnPage;
        }

        #endregion ISmartReportGenerator
    }
}
