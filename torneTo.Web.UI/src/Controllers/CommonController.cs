/*
 * Provides MVC actions shared across controllers for project area and iteration trees, test
 * configurations, test plans and suites, and the folder-and-file tree partial view.
 * GetProjecBasedDataInfo calls GetProjecBasedDataInfoFromService, which fetches the project data
 * over HTTP. It then flattens each area or iteration tree with GetProjectItemsInfo into a list
 * linked by parent ids, adding a project-name root node. Test data actions return serialized lists
 * as JSON strings inside the JSON response, and Session-backed properties hold keyed test plan and
 * test suite collections. Text fields taken from that data go through SanitizeString, which wraps
 * SecurityHelper.SanitizeInput, before they are returned.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Helpers;
using torneTo.Web.UI.Models.ProjecBasedDataInfo;
using Kendo.Mvc.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IdentityModel.Tokens;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// This controller is used to handle common actions that can be used across controllers.
    /// For example: foldersandfiles actions are commonly dependent on the filecontroller but foldersandfiles are part of teamfoundationcontroller. 
    /// Hence every controller which needs the foldersandfilestreeview can reference the action from this controller currently.
    /// </summary>
    public partial class CommonController : BaseController
    {
        #region Private Variables

        private const string CONST_SMART_REPORT_FILE_NAME = "[File Name]";
        private const string CONST_SMART_REPORT_SIGNATURE = "Thanks";
        private const string CONST_PDF_LINK="[PDF_File_Path]";
        private const string CONST_WORD_LINK="[Word_File_Path]";
        private const string CONST_SMARTREPORT_GENERATION_EMAIL_SUBJECT = "[Notifier] Access generated Smart Report file";
        private const string CONST_HTML_TYPE = "html";
        private const string CONST_REWRITE_PHRASE = "Re-write the below text: ";
        private const string CONST_COIPILOT_AI_MODEL = "AzureAI";

        /// <summary>
        /// Read by GetTestConfigurations and GetTestConfigurationModels to put a reported exception
        /// into their JSON. As an instance field, it only carries a value between calls made on the
        /// same controller instance.
        /// </summary>
        private torneTo.Web.Common.ExceptionDetails mLastExceptionOccured;
        private const string CONST_COPILOT_USE_AZURE = "Copilot4DevOps.UseAzureApi";

        private const string ConstTotalTest = "Total Test";
        private const string ConstNotApplicable = "Not Applicable";
        private const string ConstFailed = "Failed";
        private const string ConstBlocked = "Blocked";
        private const string ConstPassed = "Passed";
        private const string ConstActive = "Active";
        private const string ConstInteger = "Integer";

        private static string mTokenKey;

        private const string WorkItemSearchType = "torneToWebTfsWorkItem";
        private Exception mLastException;

        #endregion

        private const string CONST_DESCRIPTION = "description";

        /// <summary>
        /// Fixed user-facing text; the detailed error goes to the log, not to this message.
        /// </summary>
        private const string CONST_GETTING_USERS_ERROR = @"Some error occurred in getting users. (see logs for error details). Please refresh to continue.";

        private const string CONST_COMPARE_CURRENT = "CompareCurrent";
        private const string CONST_SMARTWORD_REPORT_FILE_KEY = "bl-sw-report-";
        private const string CONST_GETTING_STATES_ERROR = "Some error occurred in getting work item states. (see logs for error details). Please refresh to continue.";
        private const string CONST_SMART_REPORT_TEMPLATE_FOLDER = "SmartReport Templates";
        private const string CONST_COMPARE_TAB = "Compare";

        private const string CONST_COMPARE_VIEW = "View";

        #region General Settings
        private const string CONST_ATTACHMENTS_USER_SETTINGS = "ShowAttachments";
        private const string CONST_LINKS_USER_SETTINGS = "ShowLinks";
        #endregion
        
        #region FolderAndFilesTreeView
        /// <summary>
        /// This action returns the partial view for the foldersAndFilesTreeView.
        /// <para><b>Note : </b>Should be called only from GetChildNodes</para>
        /// </summary>
        /// <returns>Partial view for FoldersAndFilesControl</returns>
        [HttpGet]
        public ActionResult FoldersAndFileTreeView(string tempDataKey)
        {

            // The caller stores the configuration in TempData under tempDataKey before requesting
            // this view. Reading it here consumes the entry, so the same key cannot be reused for
            // a later request.
            ViewBag.configData = TempData[tempDataKey];

            return PartialView();
        }
        #endregion FolderAndFilesTreeView

        #region Multiple Request Credentials
        //ADO Extension Credentials
        private const string CONST_MR_CREDENTIAL_ALL_AUTH_ALLOWED_DIALOG_TITLE = "This action requires user id and password/token.";
        private const string CONST_MR_CREDENTIAL_ALL_AUTH_ALLOWED_PASSWORD_BOX_TOOLTIP_MSG = "Enter MR registered password, if applicable, or ADO PAT.";
        private const string CONST_MR_CREDENTIAL_ALL_AUTH_ALLOWED_PASSWORD_BOX_PLACEHOLDER_TXT = "Password/Token";

        //Other MR Credentials
        private const string CONST_MR_CREDENTIAL_ONLY_PASSWORD_ALLOWED_DIALOG_TITLE = "This action requires user id and password.";
        private const string CONST_MR_CREDENTIAL_ONLY_PASSWORD_ALLOWED_PASSWORD_BOX_TOOLTIP_MSG = "Enter MR registered password.";
        private const string CONST_MR_CREDENTIAL_ONLY_PASSWORD_ALLOWED_PASSWORD_BOX_PLACEHOLDER_TXT = "Password";

        #endregion

        #region My MetaTemplates

        public const string CONST_MY_META_TEMPLATES = "Meta Templates";
        public const string CONST_DOCUMENT_TEMPLATES = "Document Templates";
        public const string CONST_DUMMY_NODE = "dummyNode";

        #endregion My Meta Templates

        #region FoldersAndFilesTreeView

        /// <summary>
        /// This action returns the partial view for the foldersAndFilesTreeView.
        /// <para><b>Note : </b>Should be called only from GetChildNodes</para>
        /// </summary>
        /// <returns>Partial view for FoldersAndFilesControl</returns>
        [HttpPost]
        public ActionResult FoldersAndFileTreeView(FoldersAndFilesTreeConfigData configData)
        {
            // Only the simulation component gets its file types rebuilt here. For any other
            // component, FileTypes is passed to the view exactly as posted.
            if(configData.ComponentName == ComponentName.torneToWebSimulation.ToString())
            {
                string scenarioVisibilityValue = ConfigurationManager.AppSettings["ShowScenario"];
                string useCaseVisibilityValue = ConfigurationManager.AppSettings["ShowUsecase"];

                // Folders are always allowed; other types are appended as a comma-separated list.
                // Example: ShowScenario "true", ShowUsecase "true" and a valid use case license
                // give "Folder,Scenario,Usecase".
                var allowedFileTypes = FileType.Folder.ToString();

                // Exact, case-sensitive comparison: a setting of "True" or a missing key leaves
                // scenarios out.
                if (scenarioVisibilityValue == "true")
                {
                    allowedFileTypes += "," + FileType.Scenario.ToString();
                }

                // Use cases need both the configuration switch and a passing license check. The
                // setting is tested first, so the license is not checked when the switch is off.
                if (useCaseVisibilityValue == "true" && CheckUseCaseLicenseStatus())
                {
                    allowedFileTypes += "," + FileType.Usecase.ToString();
                }

                // Replaces whatever FileTypes value the client posted for this component.
                configData.FileTypes = allowedFileTypes;
            }

            ViewBag.configData = configData;
            return PartialView();
        }

        public JsonResult GetTreeGridSerialCode()
        {
            // GET is allowed so the client can fetch the code with a plain request.
            return Json(new { code = CONST_TREEGRID_SERIAL_CODE }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Recursive Method to find node == TFS Area path and add it to the list of area path
        /// </summary>
        /// <param name="areaPathInfos"></param>
        /// <param name="lstconnectedTeamAreaPath"></param>
        private void FindAreaPathRecursive(List<Common.Entities.ItemHierarchy> areaPathInfos,
            List<Common.Entities.ItemHierarchy> lstconnectedTeamAreaPath, string node)
        {
            // Depth-first search for the node whose path equals the given node string. Matches are
            // appended to lstconnectedTeamAreaPath, which the caller shares across calls for
            // several team nodes.
            foreach (Common.Entities.ItemHierarchy item in areaPathInfos)
            {
                if (item.path == node)
                {
                    // On a match, the path is assigned as the title so a team-scoped list shows
                    // full paths rather than leaf names.
                    Common.Entities.ItemHierarchy itemHierarchy = item;
                    itemHierarchy.title = item.path;
                    lstconnectedTeamAreaPath.Add(item);
                    // Ends the scan of this level only. A recursive call returns to its parent
                    // loop, which goes on with the parent's siblings, and the matched node's own
                    // children are not searched.
                    return;
                }
                else if (item.hasChildren)
                {
                    // Only nodes that report hasChildren are descended into; a node whose children
                    // list is filled but whose flag is false is not searched.
                    FindAreaPathRecursive(item.children, lstconnectedTeamAreaPath, node);
                }
            }
        }

        /// <summary>
        /// Get the Area paths and iteration paths for a particular project GUID/requested server URL
        /// </summary>
        /// <param name="tfsServerUrl"></param>
        /// <param name="secondaryProjectGuid"></param>
        /// <param name="showAreaPathRespectedTeam"></param>
        /// <returns></returns>
        public JsonResult GetProjecBasedDataInfo(string tfsServerUrl = null, string secondaryProjectGuid = null, bool showAreaPathRespectedTeam = false)
        {
            DebugLogger.LogDebug("CommonController.GetProjecBasedDataInfo(): Start");

            List<AreaIterationItemInfo> areaPathItems = null;
            List<AreaIterationItemInfo> itertionPathItems = null;
            string projectName = string.Empty;
            string projectGuid = string.Empty;

            ProjectBasedDataInfo projectBasedDataInfo;

            bool hasChildren = false;
            int nodeId = 0;

            //Get project data including project GUID, Name, AreaPath collection and Iteration path collection from service.
            projectBasedDataInfo = GetProjecBasedDataInfoFromService(tfsServerUrl, secondaryProjectGuid).Result;

            // A null result means the service call failed and was logged. The response then
            // carries null area and iteration lists and empty name and guid.
            if (projectBasedDataInfo != null)
            {
                projectName = projectBasedDataInfo.ProjectName;
                projectGuid = projectBasedDataInfo.ProjectGuid;
                List<Common.Entities.ItemHierarchy> projectAreaPathInfos = projectBasedDataInfo.AreaPath;
                // True when the team's area nodes are exactly one entry equal to the project name.
                // Example: project "Alpha" with nodes ["Alpha"] gives true, and the full project
                // tree is used instead of a team subset. The comparison is culture-sensitive and
                // case-sensitive.
                bool defaultOutSideConnectedTeam = (projectBasedDataInfo.TeamAreaPathNodes != null && (projectBasedDataInfo.TeamAreaPathNodes.Count == 1 && string.Compare(projectBasedDataInfo.TeamAreaPathNodes[0], projectBasedDataInfo.ProjectName, StringComparison.CurrentCulture) == 0));
                // The team-scoped tree is used only when the caller asks for it, the team is not
                // the default one, and the service returned at least one team area node.
                if (showAreaPathRespectedTeam && !defaultOutSideConnectedTeam 
                    && TfsProjectInfo != null && !TfsProjectInfo.ConnectedTeamIsDefault && projectBasedDataInfo.TeamAreaPathNodes != null && projectBasedDataInfo.TeamAreaPathNodes.Count > 0)
                {
                    // only non-default connected teams will have custom connected team paths
                    List<Common.Entities.ItemHierarchy> lstconnectedTeamAreaPath = new List<Common.Entities.ItemHierarchy>();

                    // Each team area node is searched from the top of the full area tree. A path
                    // that matches nothing adds no entry.
                    for (int i = 0; i < projectBasedDataInfo.TeamAreaPathNodes.Count; i++)
                    {
                        var node = projectBasedDataInfo.TeamAreaPathNodes[i];
                        FindAreaPathRecursive(projectAreaPathInfos, lstconnectedTeamAreaPath, node);
                    }

                    // No project root node is added in this branch. The found nodes keep their own
                    // parentId values, and their descendants come in through GetProjectItemsInfo's
                    // recursion.
                    areaPathItems = GetProjectItemsInfo(lstconnectedTeamAreaPath, new List<AreaIterationItemInfo>());
               }
               else 
               {
                    //Get the first node from area path collection to get the nodeId
                    if (projectAreaPathInfos.Count > 0)
                    {
                        // The first top-level node's parentId becomes the id of the added root.
                        // Top-level nodes then point at the root: for example, nodes with parentId
                        // 5 get a root with id 5 and parentId -1.
                        nodeId = projectAreaPathInfos[0].parentId;
                        hasChildren = true;
                    }


                    //Build the root node with project name and append at the end of collection.
                    if (projectAreaPathInfos.Count >= 0)
                    {
                        // When the area tree is empty, this root keeps id 0 and hasChildren false,
                        // so the client still gets the project name as a single node.
                        Common.Entities.ItemHierarchy itemInfo = new Common.Entities.ItemHierarchy()
                        {
                            hasChildren = hasChildren,
                            id = nodeId,
                            path = projectBasedDataInfo.ProjectName,
                            title = projectBasedDataInfo.ProjectName,
                            parentId = -1
                        };

                        // The root is appended after the real nodes, so it comes last in the
                        // flattened list.
                        projectAreaPathInfos.Add(itemInfo);
                    }

                    //Get AreaIterationItemInfo collection from Area path collection
                    areaPathItems = GetProjectItemsInfo(projectAreaPathInfos, new List<AreaIterationItemInfo>()); 
               }
                // Reset so values from the area tree do not leak into the iteration root when the
                // iteration tree is empty.
                hasChildren = false;
                nodeId = 0;
                //Get Iteration path collection from response.
                List<Common.Entities.ItemHierarchy> projectIterationPathInfos = projectBasedDataInfo.IterationPath;

                //Get the first node from iteration path collection to get the nodeId
                if (projectIterationPathInfos.Count > 0)
                {
                    // Same root scheme as the area tree: the root takes the first top-level node's
                    // parentId as its id.
                    nodeId = projectIterationPathInfos[0].parentId;
                    hasChildren = true;
                }


                //Build the root node with project name and append at the end of collection.
                if (projectIterationPathInfos.Count >= 0)
                {
                    Common.Entities.ItemHierarchy itemIterationInfo = new Common.Entities.ItemHierarchy()
                    {
                        hasChildren = hasChildren,
                        id = nodeId,
                        path = projectBasedDataInfo.ProjectName,
                        title = projectBasedDataInfo.ProjectName,
                        parentId = -1
                    };

                    // The iteration root is added in both branches above, unlike the area root,
                    // which is only added in the non-team branch.
                    projectIterationPathInfos.Add(itemIterationInfo);
                }

                //Get AreaIterationItemInfo collection from Iteration path collection
                itertionPathItems = GetProjectItemsInfo(projectIterationPathInfos, new List<AreaIterationItemInfo>());
            }

            // "success" carries the iteration items and "area" the area items; the client reads
            // them by these keys.
            JsonResult jsonResult = Json(new { success = itertionPathItems, area = areaPathItems, name = projectName, guid = projectGuid }, JsonRequestBehavior.AllowGet);

            // Lifts the serializer's default length limit so large area and iteration trees can be
            // returned without an error.
            jsonResult.MaxJsonLength = int.MaxValue;

            DebugLogger.LogDebug("CommonController.GetProjecBasedDataInfo(): End");

            return jsonResult;
        }
        /// <summary>
        /// Get the test configurations from the tfs using testAPI if forceFetch is set to true and update the TestConfigurations cacheObject,
        /// if forceFetch is false, get the latest items in cacheObject if exist.
        /// </summary>
        /// <param name="fetchFromServer">If this is true, we will get the latest test configuration from tfs.</param>

        public JsonResult GetTestConfigurations(bool fetchFromServer)
        {
            DebugLogger.LogDebug("CommonController.GetTestConfiguration(): Start");

            string lastException = string.Empty;
            List<TestConfigurationInfo> testConfigs = null;

            // With fetchFromServer false, the cached TestConfigurations is tried first. For
            // example, a cached list of three entries is returned without any server call.
            if (!fetchFromServer)
            {
                testConfigs = TestConfigurations;
            }

            // Falls back to the server when the cache is empty or null, so even
            // fetchFromServer=false can trigger a server call.
            if (testConfigs == null || testConfigs.Count == 0)
            {
                testConfigs = GetTestConfigurationsTask().Result;
            }
            // Configuration names are sanitized in place before they reach the response, whether
            // they came from the cache or the server.
            testConfigs = SanitizeTestConfigInfo(testConfigs);
            // The response always has error=false; a reported exception, if any, travels only as
            // the exception text.
            if (mLastExceptionOccured != null)
            {
                lastException = ExceptionHelper.ReportException(mLastExceptionOccured);
            }

            DebugLogger.LogDebug("CommonController.GetTestConfiguration(): End");

            return Json(new { data = testConfigs, error = false, exception = lastException }, JsonRequestBehavior.AllowGet);
        }
        
        /// <summary>
        /// Get the test configuration models from the server.
        /// </summary>
        public JsonResult GetTestConfigurationModels()
        {
            DebugLogger.LogDebug("CommonController.GetTestConfigurationModels(): Start");

            string lastException = string.Empty;
            // Blocks on the task's Result, so this action waits for the server call to finish.
            List<TestConfigModel> configsModelList = GetTestConfigurationModelsTask().Result;
            configsModelList = SanitizeTestConfigModel(configsModelList);
            if (mLastExceptionOccured != null)
            {
                lastException = ExceptionHelper.ReportException(mLastExceptionOccured);
            }

            DebugLogger.LogDebug("CommonController.GetTestConfigurationModels(): End");

            return Json(new { data = configsModelList, error = false, exception = lastException }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Method to convert a collection of ItemHierarchy to AreaIterationItemInfo
        /// </summary>
        /// <param name="itemInfoCollection">Collection needs to be converted to AreaIterationItemInfo</param>
        /// <param name="items">Result</param>
        /// <returns>collection of AreaIterationItemInfo</returns>
        private List<AreaIterationItemInfo> GetProjectItemsInfo(List<Common.Entities.ItemHierarchy> itemInfoCollection, List<AreaIterationItemInfo> items)
        {
            DebugLogger.LogDebug("CommonController.GetProjectItemsInfo(): Start");

            // Callers may pass null; a new list is then created and returned as the accumulator.
            if (items == null)
            {
                items = new List<AreaIterationItemInfo>();
            }
            AreaIterationItemInfo itemInfo = null;

            if (itemInfoCollection != null)
            {
                // Flattens the tree into one list. Children are added before their parent, because
                // the recursion runs before the parent is added. Example: A with children B and C
                // gives [B, C, A], and the parent-child relation survives only through parentid.
                foreach (Common.Entities.ItemHierarchy item in itemInfoCollection)
                {
                    // text shows the title while value holds the full path; the client can display
                    // one and submit the other.
                    itemInfo = new AreaIterationItemInfo()
                    {
                        text = item.title,
                        id = item.id,
                        parentid = item.parentId,
                        hasChildren = item.hasChildren,
                        value = item.path
                    };

                    if (item.hasChildren)
                    {
                        // Descendants go into the same accumulator rather than into
                        // itemInfo.children, so each output node's children list stays empty.
                        GetProjectItemsInfo(item.children, items);
                    }

                    // An empty list rather than null, so the serialized node carries an empty
                    // children array.
                    if (itemInfo.children == null)
                    {
                        itemInfo.children = new List<AreaIterationItemInfo>();
                    }

                    // Duplicates are not filtered. A node reached from two team area matches, for
                    // example a parent and its child, appears once for each match.
                    items.Add(itemInfo);
                }
            }

            DebugLogger.LogDebug("CommonController.GetProjectItemsInfo(): End");

            return items;
        }

        /// <summary>
        /// Get the area path, iteration path collection along with projectguid and project name from service
        /// </summary>
        /// <returns cref="ProjectBasedDataInfo">ProjectBasedDataInfo</returns>
        private async Task<ProjectBasedDataInfo> GetProjecBasedDataInfoFromService(string tfsServerUrl = null, string secondaryProjectGuid = null)
        {
            DebugLogger.LogDebug("CommonController.GetProjecBasedDataInfoFromService(): Start");

            ProjectBasedDataInfo projectBasedDataInfo = null;

            string requestUrl = "/ProjectBased/GetWIQueryDataInfo";
            // Built from the service base address, the project-data route prefix and the action
            // path.
            string requestUri = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_PROJECT_DATA_INFO_PATH, requestUrl);

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // Defaults to the current session's token, replaced by a token for the other
                    // server when tfsServerUrl is given.
                    string tokenKey = TokenKey;
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    if (!string.IsNullOrEmpty(tfsServerUrl))
                    {
                        tokenKey = GetTargetTfsToken(tfsServerUrl);
                    }
                    // The backend reads the token and secondary project guid from custom request
                    // headers, not from the query string.
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.DefaultRequestHeaders.Add("secondaryProjectGuid", secondaryProjectGuid);
                    // A ten-minute timeout allows for large project trees.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // Waits on the task's Result, so failures from the request arrive wrapped in
                    // an AggregateException.
                    HttpResponseMessage response = client.GetAsync(requestUri).Result;
                    // A non-success status throws HttpRequestException here. That ends in the
                    // general catch below, and the method returns null.
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        projectBasedDataInfo = await response.Content.ReadAsAsync<ProjectBasedDataInfo>();
                    }
                    else
                    {
                        mLastExceptionOccured = await response.Content.ReadAsAsync<torneTo.Web.Common.ExceptionDetails>();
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
            catch (AggregateException aex)
            {
                // Logs the inner exception from the blocking wait when there is one, so the log
                // shows the real HTTP or network error.
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                // Errors are only logged and never rethrown; the caller sees only a null result.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("CommonController.GetProjecBasedDataInfoFromService(): End");

            // Null on any failure, otherwise the deserialized project data.
            return projectBasedDataInfo;
        }

        #endregion FolderAndFilesTreeView

        /// <summary>
        /// gets the testplans of current project
        /// </summary>
        private Dictionary<string, List<HierarchyItemInfo>> CachedTestPlanCollectionOfTestAPI
        {
            get
            {
                // Held in Session, so each user session has its own cache of test plan lists keyed
                // by string. The cast yields null when nothing has been stored yet.
                return Session["TestPlanCollectionOfTestAPI"] as Dictionary<string, List<HierarchyItemInfo>>;
            }
            set
            {
                Session["TestPlanCollectionOfTestAPI"] = value;
            }
        }

        /// <summary>
        /// This is for testSuite Caching
        /// </summary>
        private Dictionary<string, Dictionary<int, Tuple<List<HierarchyItemInfo>, List<int>>>> CachedTestSuiteCollectionOfTestAPI
        {
            get
            {
                // Maps a string key to a dictionary from an int key to a pair of a suite list and
                // an int list, the same shape GetAllTestSuiteOfProject returns per entry.
                return Session["TestSuiteCollectionOfTestAPI"] as Dictionary<string, Dictionary<int, Tuple<List<HierarchyItemInfo>, List<int>>>>;
            }
            set
            {
                Session["TestSuiteCollectionOfTestAPI"] = value;
            }
        }

        /// <summary>
        /// This is for testSuite Caching with heirarchy
        /// </summary>
        private Dictionary<string, Dictionary<int, Tuple<List<HierarchyItemInfo>, List<int>>>> CachedTestSuiteCollectionOfTestAPIWithheirarchy
        {
            get
            {
                // Same shape as the suite cache above, but under its own Session key, so the flat
                // and hierarchical variants are cached apart.
                return Session["TestSuiteCollectionOfTestAPIWithHeirarchy"] as Dictionary<string, Dictionary<int, Tuple<List<HierarchyItemInfo>, List<int>>>>;
            }
            set
            {
                Session["TestSuiteCollectionOfTestAPIWithHeirarchy"] = value;
            }
        }

        /// <summary>
        /// Get HM Replacements
        /// </summary>
        /// <param name="testPlanId"></param>
        /// <param name="isFromServer"></param>
        /// <returns></returns>
        public JsonResult GetHMTestReportModelData(int testPlanId, bool isFromServer)
        {
            DebugLogger.LogStart("CommonController", "GetHMTestReportModelData");

            // Plans are sanitized before use, so both the returned plan list and the plan id
            // chosen below come from cleaned data.
            List<HierarchyItemInfo> testPlanCollection = SanitizeHierarchyItemInfo(GetAllTestPlanOfProject(isFromServer));
            Tuple<List<HierarchyItemInfo>, List<int>> testSuiteCollection = null;
            string serializedTestPlanCollection = "[]";
            string serializedTestSuiteCollection = "[]";
            List<int> testCaseReviewData = null;


            // The first project work item type listed as a requirement-category type, or null when
            // none matches. Order follows TfsProjectInfo.WorkItemTypes.
            string requirementCategoryWIType = TfsProjectInfo.WorkItemTypes.FirstOrDefault(x => VirtualWorkItemMappedFields.RequirementCategoryWITypes.Contains(x));

            if (testPlanCollection != null && testPlanCollection.Count > 0)
            {
                //If testplan id we have received is 0, then get the value of first testplan.
                testPlanId = testPlanId > 0 ? testPlanId : testPlanCollection[0].id;

                //Get test suites associated to the test plan id we have and
                testSuiteCollection = GetAllTestSuiteOfProject(testPlanId, isFromServer);

                // Without suites, "area" stays the string "[]" and testCaseReviewData stays null.
                if (testSuiteCollection != null && testSuiteCollection.Item1 != null && testSuiteCollection.Item1.Count > 0)
                {
                    serializedTestSuiteCollection = CommonUtility.Serialize(SanitizeHierarchyItemInfo(testSuiteCollection.Item1));
                    testCaseReviewData = testSuiteCollection.Item2;
                }

                // The lists are sent as JSON strings inside the JSON response, so the client must
                // parse them a second time.
                serializedTestPlanCollection = CommonUtility.Serialize(testPlanCollection);
            }

            // id reports the resolved plan id. For example, plans [12, 15] with testPlanId 0
            // return id 12, so the client learns which plan was picked.
            JsonResult jsonResult = Json(new { success = serializedTestPlanCollection, area = serializedTestSuiteCollection, id = testPlanId, requirementCategoryWIType, testCaseReviewData }, JsonRequestBehavior.AllowGet);

            jsonResult.MaxJsonLength = int.MaxValue;

            DebugLogger.LogEnd("CommonController", "GetHMTestReportModelData");

            return jsonResult;
        }


        /// <summary>
        /// Get HM Replacements with Heirarchy
        /// </summary>
        /// <param name="testPlanId"></param>
        /// <param name="isFromServer"></param>
        /// <returns></returns>      
        public JsonResult GetHMTestReportModelDataWithHeirarchy(int testPlanId, bool isFromServer)
        {
            DebugLogger.LogStart("CommonController", "GetHMTestReportModelDataWithHeirarchy");

            // Same flow as GetHMTestReportModelData, with suites taken from the hierarchical suite
            // source.
            List<HierarchyItemInfo> testPlanCollection = GetAllTestPlanOfProject(isFromServer);
            Tuple<List<HierarchyItemInfo>, List<int>> testSuiteCollection = null;
            string serializedTestPlanCollection = "[]";
            string serializedTestSuiteCollection = "[]";
            List<int> testCaseReviewData = null;


            // Requirement-category work item type, resolved the same way as in
            // GetHMTestReportModelData.
            string requirementCategoryWIType = TfsProjectInfo.WorkItemTypes.FirstOrDefault(x => VirtualWorkItemMappedFields.RequirementCategoryWITypes.Contains(x));

            if (testPlanCollection != null && testPlanCollection.Count > 0)
            {
                //If testplan id we have received is 0, then get the value of first testplan.
                testPlanId = testPlanId > 0 ? testPlanId : testPlanCollection[0].id;

                //Get test suites associated to the test plan id we have and
                testSuiteCollection = GetAllTestSuiteOfProjectWithHeirarchy(testPlanId, isFromServer);

                // Without suites, "area" stays "[]" and testCaseReviewData stays null.
                if (testSuiteCollection != null && testSuiteCollection.Item1 != null && testSuiteCollection.Item1.Count > 0)
                {
                    serializedTestSuiteCollection = CommonUtility.Serialize(testSuiteCollection.Item1);
                    testCaseReviewData = testSuiteCollection.Item2;
                }

                serializedTestPlanCollection = CommonUtility.Serialize(testPlanCollection);
            }

            JsonResult jsonResult = Json(new { success = serializedTestPlanCollection, area = serializedTestSuiteCollection, id = testPlanId, requirementCategoryWIType, testCaseReviewData }, JsonRequestBehavior.AllowGet);

            jsonResult.MaxJsonLength = int.MaxValue;

            DebugLogger.LogEnd("CommonController", "GetHMTestReportModelDataWithHeirarchy");

            return jsonResult;
        }




        /// <summary>
        /// Get test suites by given plan ID into area path
        /// </summary>
        /// <param name="testPlanId">Plan Id</param>
        /// <param name="isFromServer">Need to be forced to get the data from the server</param>
        /// <returns>Test suite collection under the given plan</returns>
        public JsonResult GetTestSuitesInfo(int testPlanId, bool isFromServer)
        {
            DebugLogger.LogStart("CommonController", "GetTestSuitesInfo");
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            Tuple<List<HierarchyItemInfo>, List<int>> testSuiteCollection = null;
            List<int> testCaseReviewData = null;
            string serializedTestSuiteCollection = "[]";

            // A plan id of 0 or less is not resolved to a default here. The response then carries
            // "[]" and echoes the id back.
            if (testPlanId > 0)
            {
                //Get test suites associated to the test plan id we have and
                testSuiteCollection = GetAllTestSuiteOfProject(testPlanId, isFromServer);

                // The suite list is sanitized before serialization. Item2 is passed through
                // unchanged as testCaseReviewData.
                if (testSuiteCollection != null && testSuiteCollection.Item1 != null && testSuiteCollection.Item1.Count > 0)
                {
                    serializedTestSuiteCollection = CommonUtility.Serialize(SanitizeHierarchyItemInfo(testSuiteCollection.Item1));
                    testCaseReviewData = testSuiteCollection.Item2;
                }
            }

            JsonResult jsonResult = Json(new { area = serializedTestSuiteCollection, id = testPlanId, testCaseReviewData }, JsonRequestBehavior.AllowGet);
            jsonResult.MaxJsonLength = int.MaxValue;
            stopWatch.Stop();

            // Logs the Minutes and Seconds parts of the elapsed time. Example: 75 seconds logs
            // "1:15", while time beyond a full hour is not shown.
            DebugLogger.LogDebug($"Time taken to get TestSuite from TESTAPI is : {stopWatch.Elapsed.Minutes}:{stopWatch.Elapsed.Seconds}  of planID:{testPlanId}");
            DebugLogger.LogEnd("CommonController", "GetTestSuitesInfo");
            return jsonResult;
        }

        /// <summary>
        /// Get test suites by given plan ID into area path
        /// </summary>
        /// <param name="testPlanId">Plan Id</param>
        /// <param name="isFromServer">Need to be forced to get the data from the server</param>
        /// <returns>Test suite collection under the given plan</returns>
        public JsonResult GetTestSuitesInfoWithHeirarchy(int testPlanId, bool isFromServer)
        {
            DebugLogger.LogStart("CommonController", "GetTestSuitesInfoWithHeirarchy");

            Tuple<List<HierarchyItemInfo>, List<int>> testSuiteCollection = null;
            List<int> testCaseReviewData = null;
            string serializedTestSuiteCollection = "[]";

            // Plans with id 0 or less skip the fetch and return the default "[]".
            if (testPlanId > 0)
            {
                //Get test suites associated to the test plan id we have and
                testSuiteCollection = GetAllTestSuiteOfProjectWithHeirarchy(testPlanId, isFromServer);

                if (testSuiteCollection != null && testSuiteCollection.Item1 != null && testSuiteCollection.Item1.Count > 0)
                {
                    serializedTestSuiteCollection = CommonUtility.Serialize(testSuiteCollection.Item1);
                    testCaseReviewData = testSuiteCollection.Item2;
                }
            }

            JsonResult jsonResult = Json(new { area = serializedTestSuiteCollection, id = testPlanId, testCaseReviewData }, JsonRequestBehavior.AllowGet);

            jsonResult.MaxJsonLength = int.MaxValue;

            DebugLogger.LogEnd("CommonController", "GetTestSuitesInfoWithHeirarchy");

            return jsonResult;
        }

        private string SanitizeString(string strText)
        {
            // Null or empty input becomes an empty string, so sanitized fields are never null
            // afterwards.
            if (string.IsNullOrEmpty(strText))
            {
                return string.Empty;
            }
            
            // Trimmed before sanitizing. Example: "  Plan A " is passed on as "Plan A".
            strText = strText.Trim();

            string strOut = string.Empty;

            try
            {
                // If sanitizing throws, strOut stays empty, so the caller gets an empty string
                // rather than the original text.
                strOut = SecurityHelper.SanitizeInput(strText);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError("Error sanitizing string: " + ex.Message);
            }

            return strOut;
        }

        private List<HierarchyItemInfo> SanitizeHierarchyItemInfo(List<HierarchyItemInfo> items)
        {
            // Works in place: the same list instance is returned with its items changed.
            if (items == null)
            {
                return null;
            }
            
            for (int i = 0; i < items.Count; i++)
            {
                // Null entries are kept in the list as they are.
                if (items[i] == null)
                {
                    continue;
                }
                // A failure on one item is logged and the loop goes on, so the remaining items are
                // still processed.
                try
                {

                    items[i].title = SanitizeString(items[i].title);
                    items[i].path = SanitizeString(items[i].path);
                    items[i].itemType = SanitizeString(items[i].itemType);


                    //recursively process the children
                    if (items[i].children != null && items[i].children.Count > 0)
                    {
                        // Recurses into child lists so nested titles, paths and item types are
                        // cleaned at every depth.
                        items[i].children = SanitizeHierarchyItemInfo(items[i].children);
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError($"Error sanitizing HierarchyItemInfo at index {i}: {ex.Message}");
                }
            }
            // Same reference as the input, so callers holding the list, including cached copies,
            // see the sanitized values.
            return items;
        }
        
        private List<TestConfigModel> SanitizeTestConfigModel(List<TestConfigModel> configs)
        {
            if (configs == null)
            {
                return null;
            }
            
            for (int i = 0; i < configs.Count; i++)
            {
                if (configs[i] == null)
                {
                    continue;
                }
                try
                {
                    // Name and description are replaced in place on the existing model objects.
                    configs[i].Name = SanitizeString(configs[i].Name);
                    configs[i].Description = SanitizeString(configs[i].Description);

                    // A model with null Values keeps them null; only existing key-value pairs are
                    // rewritten.
                    if (configs[i].Values != null)
                    {
                        for (int j = 0; j < configs[i].Values.Count; j++)
                        {
                            var key = SanitizeString(configs[i].Values[j].Key);
                            var value = SanitizeString(configs[i].Values[j].Value);
                            // KeyValuePair is immutable, so each sanitized pair is written back as
                            // a new pair at the same index.
                            configs[i].Values[j] = new KeyValuePair<string, string>(key, value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure part way through leaves that model's earlier pairs sanitized and
                    // the later ones unchanged.
                    DebugLogger.LogError($"Error sanitizing TestConfigModel at index {i}: {ex.Message}");
                }
            }
            return configs;
        }

        private List<TestConfigurationInfo> SanitizeTestConfigInfo(List<TestConfigurationInfo> infos)
        {
            if (infos == null)
            {
                return null;
            }

            for (int i = 0; i < infos.Count; i++)
            {
                // Null entries stay in place, as in the other sanitizers.
                if (infos[i] == null)
                {
                    continue;
                }
                try
                {
                    string sanitized = SanitizeString(infos[i].configurationName);
                    // The entry is replaced with a new instance built only from the id and the
                    // sanitized name.
                    infos[i] = new TestConfigurationInfo(infos[i].id, sanitized);
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError($"Error sanitizing TestConfigurationInfo at index {i}: {ex.Message}");
                }
            }
            return infos;
        }

    }
}
