/*
 * Serves the AliceBot pages and keeps a per-session folder and file tree of Text files in step
 * with file and job operations. The page actions check feature permissions, set view flags for
 * stakeholder licenses, return bundled JSON files and forward backlog publish requests to the
 * backend service. The tree sits in session under one key. It is filled either directly through
 * FileManagementController or by a background job: GetItemsCount schedules that job and stores its
 * id in Redis under the user's token, and SearchByTitle, BeforePopulateFolderExplorer and
 * GetItemsCount later read the job's serialized result. The After hooks patch the cached tree for
 * created files, new folders, check-out state changes and finished jobs, while JobError reverts
 * rename and move changes when a job fails.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.AliceBot.Controllers
{
    /// <summary>
    /// Class AliceBotController
    /// </summary>
    public class AliceBotController : BaseController, IFileManagement, IJobManagement, ISearchableComponent, ICountableComponent
    {
        /// <summary>
        /// The service address.
        /// </summary>
        public readonly static string mServiceAddress = ConfigurationManager.AppSettings["ServiceAddress"].ToString();
        /// <summary>
        /// Configured tabs
        /// </summary>
        private const string CONST_ALICEBOT_TAB_STRING = @"AliceBot|AliceBot|AliceBot|AliceBot|ig-bot-container|torneTo.Web.AliceBot";
        /// <summary>
        /// AliceBotModels session name
        /// </summary>
        private const string SESSION_ALICEBOT_FOLDER_AND_FILE_SESSION = "AliceBotFolderAndFileSession";

        /// <summary>
        /// Gets the alice bot folder and file.
        /// </summary>
        /// <value>
        /// The alice bot folder and file.
        /// </value>
        public ScItemCollection AliceBotFolderAndFileCollection
        {
            // Reads the session on every access, so a null here means the tree has not been loaded
            // for this session yet; callers test for null before choosing a loading path.
            get
            {
                return GetFoldersAndFilesCollectionFromSession(SESSION_ALICEBOT_FOLDER_AND_FILE_SESSION);
            }
            // Stores the given collection under the AliceBot session key; assigning null clears
            // the cached tree, which forces the next reader to load it again.
            set
            {
                SetFoldersAndFilesCollectionInSession(value, SESSION_ALICEBOT_FOLDER_AND_FILE_SESSION);
            }
        }

        /// <summary>
        /// Action for AliceBot.
        /// </summary>
        /// <returns></returns>
        public ActionResult AliceBot()
        {
            DebugLogger.LogDebug($"AliceBotController.AliceBot() :: Start");

            // The telemetry event is sent before the permission check, so visits that end in the
            // redirect below are counted too.
            MvcApplication.AppInsights.TrackEvent("AliceBot", new Dictionary<string, string> { { "Module", "AliceBot" } });
            // The feature check is skipped when the configuration state is Offline; otherwise the
            // user needs the torneTo.Web.AliceBot feature.
            if (!CommonUtility.HasConfigurationState(ConfigurationStateFields.Offline) &&  !AllowedFeatures.Contains("torneTo.Web.AliceBot"))
            {
                DebugLogger.LogDebug($"AliceBotController.AliceBot(): End");
                // Sends the request to the error page in the root area and passes the message text
                // as the param route value.
                return RedirectToAction("ErrorExPartial", "ErrorPage", new { area = "", param = "You are not authorized to access this feature." });
            }

            // The same tab descriptor is used by SetSelectedTab and, through
            // GetTabIdentificationString, for the stakeholder permission lookups in the two panel
            // actions.
            SelectedTab = CONST_ALICEBOT_TAB_STRING;
            DebugLogger.LogDebug($"AliceBotController.AliceBot() :: Start");

            return View();
        }

        /// <summary>
        /// Renders AliceBot left panel view.
        /// </summary>
        /// <returns></returns>
        public ActionResult AliceBotLeftPanel()
        {
            DebugLogger.LogDebug($"AliceBotController.AliceBotLeftPanel() :: Start");
            // Text is the file type this controller works with throughout; the folder hierarchy
            // loads below also request FileType.Text.
            string fileTypes = FileType.Text.ToString();

            ViewData["filetypes"] = fileTypes;

            // Users without a stakeholder license get every button; only the stakeholder branch
            // below can turn them off.
            ViewBag.New = true;
            ViewBag.BotRenameBtn = true;
            ViewBag.BotDeleteBtn = true;
            ViewBag.BotCopyBtn = true;
            ViewBag.BotPasteBtn = true;

            // Stakeholders start with every button off, and each one is turned back on only when
            // its feature name is listed for this tab.
            if (IsFeaturesAllowedForStakeholder())
            {
                ViewBag.New = false;
                ViewBag.BotRenameBtn = false;
                ViewBag.BotDeleteBtn = false;
                ViewBag.BotCopyBtn = false;
                ViewBag.BotPasteBtn = false;

                // The tab descriptor is reduced to its identification string, and the operations
                // allowed for that tab are looked up for the current stakeholder.
                var tabStakeholderFeatures = GetStakeHolderOperations(GetTabIdentificationString(CONST_ALICEBOT_TAB_STRING));

                // When no operations or no feature list come back, every button stays off for the
                // stakeholder.
                if (tabStakeholderFeatures != null && tabStakeholderFeatures.AllowedFeatures != null)
                {
                    // Matching is exact and case-sensitive. For example, a list holding only the
                    // Rename entry leaves New, Delete, Copy and Paste off and turns Rename on.
                    if (tabStakeholderFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.AliceBot.New.Conversation")))
                    {
                        ViewBag.New = true;
                    }

                    if (tabStakeholderFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.AliceBot.ContextMenu.Rename")))
                    {
                        ViewBag.BotRenameBtn = true;
                    }

                    if (tabStakeholderFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.AliceBot.ContextMenu.Delete")))
                    {
                        ViewBag.BotDeleteBtn = true;
                    }

                    if (tabStakeholderFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.AliceBot.ContextMenu.Copy")))
                    {
                        ViewBag.BotCopyBtn = true;
                    }

                    if (tabStakeholderFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.AliceBot.ContextMenu.Paste")))
                    {
                        ViewBag.BotPasteBtn = true;
                    }
                }
            }

            DebugLogger.LogDebug($"AliceBotController.AliceBotLeftPanel() :: End");
            return View();
        }

        /// <summary>
        /// Renders main area of AliceBot feature
        /// </summary>
        /// <returns></returns>
        public ActionResult AliceBotMainPanel()
        {
            DebugLogger.LogDebug($"AliceBotController.AliceBotMainPanel() :: Start");
            var bingStr = string.Empty;
            // The speech key from web.config goes to the view as is; a missing key gives null.
            string bingtoken = WebConfigurationManager.AppSettings["BingSpeechAPIKey"];

            ViewBag.bingCredential = bingtoken;
            ViewBag.IsStakeHolderLicense = false;
            ViewBag.Save = true;
            ViewBag.UserName = UserName;
            // The view gets an embed flag that is true when the configuration state is Offline,
            // the same condition that skips the feature check in AliceBot.
            ViewBag.isEmbed = CommonUtility.HasConfigurationState(ConfigurationStateFields.Offline);

            // Stakeholders lose Save unless "torneTo.Web.AliceBot.Save" is listed for this tab.
            // Other licenses always keep it.
            if (IsFeaturesAllowedForStakeholder())
            {
                // Stakeholders lose Save by default and get it back only through the Save feature
                // check below.
                ViewBag.IsStakeHolderLicense = true;
                ViewBag.Save = false;

                var tabStakeholderFeatures = GetStakeHolderOperations(GetTabIdentificationString(CONST_ALICEBOT_TAB_STRING));

                if (tabStakeholderFeatures != null && tabStakeholderFeatures.AllowedFeatures != null)
                {
                    if (tabStakeholderFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.AliceBot.Save")))
                    {
                        ViewBag.Save = true;
                    }

                    // For stakeholders with a feature list, BotLicensedFeatures is set to the
                    // empty string held in bingStr; other users never have it set.
                    ViewBag.BotLicensedFeatures = bingStr;
                }
            }

            DebugLogger.LogDebug($"AliceBotController.AliceBotMainPanel() :: End");
            return View();
        }

        /// <summary>
        /// Loads the AliceBot startup view.
        /// </summary>
        /// <returns></returns>
        public ActionResult StartupAliceBot()
        {
            DebugLogger.LogDebug($"AliceBotController.StartupAliiceBot() :: Start");

            DebugLogger.LogDebug($"AliceBotController.StartupAliiceBot() :: End");
            return View();
        }

        /// <summary>
        /// Loads the AliceBot Default Help PartialView
        /// </summary>
        /// <returns>Return the AliceBot Default Help PartialView</returns>
        public ActionResult AliceBotDefaultHelpPartialView()
        {
            DebugLogger.LogDebug($"AliceBotController.AliceBotDefaultHelpPartialView() :: Start");
            DebugLogger.LogDebug($"AliceBotController.AliceBotDefaultHelpPartialView() :: End");
            // The three help actions only log and return their partial views with no model or view
            // data.
            return PartialView();
        }

        /// <summary>
        /// Loads the AliceBot Commands Help PartialView.
        /// </summary>
        /// <returns>Return the AliceBot Commands Help PartialView</returns>
        public ActionResult AliceBotCommandsHelpPartialView()
        {
            DebugLogger.LogDebug($"AliceBotController.AliceBotCommandsHelpPartialView() :: Start");
            DebugLogger.LogDebug($"AliceBotController.AliceBotCommandsHelpPartialView() :: End");
            return PartialView();
        }

        /// <summary>
        /// Loads the AliceBot System Help PartialView.
        /// </summary>
        /// <returns>Return the AliceBot System Help PartialView</returns>
        public ActionResult AliceBotSystemHelpPartialView()
        {
            DebugLogger.LogDebug($"AliceBotController.AliceBotSystemHelpPartialView() :: Start");
            DebugLogger.LogDebug($"AliceBotController.AliceBotSystemHelpPartialView() :: End");
            return PartialView();
        }

        /// <summary>
        /// Sets the selected tab.
        /// </summary>
        public void SetSelectedTab()
        {
            DebugLogger.LogDebug($"AliceBotController.SetSelectedTab() :: Start");

            // Uses the same descriptor the AliceBot action sets, so a caller can mark this tab as
            // selected without rendering the page.
            SelectedTab = CONST_ALICEBOT_TAB_STRING;

            DebugLogger.LogDebug($"AliceBotController.SetSelectedTab() :: End");
        }

        /// <summary>
        /// Gets the json files.
        /// </summary>
        /// <returns>JsonResult.</returns>
        public ActionResult GetJsonFiles()
        {
            DebugLogger.LogDebug($"AliceBotController.GetJsonFiles() :: Start");
            JsonResult jsonResult = Json(new { success = false });
            try
            {
                // The relative content path is resolved against the current request URL and then
                // mapped to a physical folder on the server.
                string fileLocation = Server.MapPath(Url.Content("../../Areas/AliceBot/Content/Json/"));
                if (Directory.Exists(fileLocation))
                {
                    // Directory.GetFiles without a pattern returns every file in the top folder
                    // only, whatever its extension; subfolders are not read.
                    List<string> allfiles = Directory.GetFiles(fileLocation).ToList();
                    string jsonFiles = null;
                    var fileContents = new Dictionary<string, string>();

                    foreach (string filePath in allfiles)
                    {
                        // Each file is read whole as text, and the reader is disposed before the
                        // next file is opened.
                        using (StreamReader streamReader = new StreamReader(filePath))
                        {
                            var jsonData = streamReader.ReadToEnd();
                            var fileName = Path.GetFileNameWithoutExtension(filePath);
                            // A file whose name is only an extension, such as ".json", yields an
                            // empty key and is skipped.
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                // Keys are file names without extension, so two files like a.json
                                // and a.txt collide; Dictionary.Add then throws and the catch
                                // below returns the failure result.
                                fileContents.Add(fileName, jsonData);
                            }
                        }
                    }

                    // The name-to-content map is serialized to a JSON string and sent as the
                    // filecontent value, so the client gets it double-encoded and must parse it a
                    // second time. An empty folder gives "{}".
                    jsonFiles = JsonConvert.SerializeObject(fileContents);
                    jsonResult = Json(new { success = true, filecontent = jsonFiles }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    // A missing folder returns at once with a failure message and skips the end
                    // log line.
                    jsonResult = Json(new { success = false, message = "Unable to get files." }, JsonRequestBehavior.AllowGet);
                    return jsonResult;
                }
            }
            catch(Exception exception)
            {
                // ExceptionHelper.ReportException supplies the text that is logged and appended to
                // the message sent to the client.
                var errorMessage = ExceptionHelper.ReportException(exception);
                DebugLogger.LogError(exception, "AliceBotController.GetJsonFiles() :: End - " + errorMessage);
                jsonResult = Json(new { success = false, message = "Unable to get files. \n" + errorMessage }, JsonRequestBehavior.AllowGet);
            }

            DebugLogger.LogDebug($"AliceBotController.GetJsonFiles() :: End");
            return jsonResult;
        }

        /// <summary>
        /// Publishes the backlog work items.
        /// </summary>
        /// <param name="publishBacklogJsonData">The publish backlog json data.</param>
        /// <returns>JsonResult.</returns>
        public JsonResult PublishBacklogWorkItems(string publishBacklogJsonData)
        {
            DebugLogger.LogDebug($"AliceBotController.PublishBacklogWorkItems() :: Start");
            JsonResult jsonResult;
            try
            {
                // The telemetry event is recorded before the publish call, so failed publishes are
                // counted too.
                MvcApplication.AppInsights.TrackEvent("PublishBacklogItems", new Dictionary<string, string> { { "Module", "AliceBot" } });
                // The async publish is waited on synchronously; any exception that escapes it
                // reaches the catch below wrapped by the task.
                jsonResult = PublishBacklogWorkItemTask(publishBacklogJsonData).Result;
            }
            catch (Exception exception)
            {
                // Task.Result wraps failures in an AggregateException, so the inner exception is
                // logged when there is one.
                DebugLogger.LogError(exception.InnerException ?? exception);
                jsonResult = Json(new { success = false, message = "Unable to publish grid data." }, JsonRequestBehavior.AllowGet);
                DebugLogger.LogDebug($"AliceBotController.PublishBacklogWorkItems() :: End");
            }

            DebugLogger.LogDebug($"AliceBotController.PublishBacklogWorkItems() :: End");
            return jsonResult;
        }

        /// <summary>
        /// Gets the alice bot files and folder.
        /// </summary>
        /// <returns>ScItemCollection.</returns>
        private ScItemCollection GetAliceBotFilesAndFolder()
        {
            DebugLogger.LogDebug($"AliceBotController.GetModelsInfo(): Start");
            ScItemCollection fileCollection = null;
            if (AliceBotFolderAndFileCollection == null)
            {
                // The helper controller shares this request's ControllerContext, so it sees the
                // same request, session and token.
                var fileManagementController = new FileManagementController { ControllerContext = ControllerContext };
                // The loaded tree goes straight into session through the property setter.
                AliceBotFolderAndFileCollection = fileManagementController.GetAllFolderExplorerHierarchyTask(FileType.Text.ToString(),
                            TokenKey, false, true, false).Result;
            }
            else
            {
                // Only this branch fills fileCollection; the caller in SearchByTitle ignores the
                // return value and reads the session property afterwards.
                fileCollection = AliceBotFolderAndFileCollection;
            }

            DebugLogger.LogDebug($"AliceBotController.GetModelsInfo(): End");

            return fileCollection;
        }

        /// <summary>
        /// Gets the item of search.
        /// </summary>
        /// <param name="aliceBotScItem">The alice bot sc item.</param>
        /// <param name="searchableComponemtName">Name of the searchable componemt.</param>
        /// <returns></returns>
        private SearchItem GetSearchItem(ScItem aliceBotScItem, string searchableComponemtName)
        {
            DebugLogger.LogDebug($"AliceBotController.GetSearchItem() :: Start");

            SearchItem searchItem = new SearchItem();
            // The search hit links to the item's relative server path and keeps its parent folder
            // path, and the caller's component name becomes the subtitle.
            searchItem.ItemUrl = aliceBotScItem.RelServerPath;
            searchItem.SubTitle = searchableComponemtName;
            searchItem.Title = aliceBotScItem.Name;
            searchItem.Id = aliceBotScItem.id;
            // ImageUrl holds an inline CSS style string with a background icon, not a bare URL.
            searchItem.ImageUrl = "background-image: url('../../Content/Icons/AliceBot.ico');display: inline-block; width: 100%; height: 100%; overflow: hidden; vertical - align: middle; text - decoration: none;";
            searchItem.ParentUrl = aliceBotScItem.ParentFolderPath;
            DebugLogger.LogDebug($"AliceBotController.GetSearchItem() :: End");
            return searchItem;
        }

        /// <summary>
        /// Publishes the backlog work item task.
        /// </summary>
        /// <param name="publishBacklogJsonData">The publish backlog json data.</param>
        /// <returns>Task&lt;JsonResult&gt;.</returns>
        private async Task<JsonResult> PublishBacklogWorkItemTask(string publishBacklogJsonData)
        {
            DebugLogger.LogDebug($"AliceBotController.PublishBacklogWorkItemTask() :: Start");
            JsonResult jsonResult = Json(new { success = false });
            try
            {
                var requestURLAction = string.Format(@"/aliceBot/publishBacklogWorkItems");
                // mServiceAddress is read once from the ServiceAddress app setting when the type
                // is first used, and the full URL is that address, then SERVICE_ALICEBOT, then the
                // action path, joined with no separator added.
                var requestURL = string.Format("{0}{1}{2}", mServiceAddress, SERVICE_ALICEBOT, requestURLAction);

                using (var client = new HttpClient())
                {
                    // The base address is set, but the request below passes the full absolute URL.
                    client.BaseAddress = new Uri(mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    // The caller's token goes in a custom tokenkey header so the backend can
                    // identify the session.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Ten-minute timeout, much longer than the HttpClient default of 100 seconds.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // PostAsJsonAsync serializes the string argument itself, so the body is a
                    // quoted JSON string that wraps the caller's JSON, not the raw JSON object.
                    var httpResponse = client.PostAsJsonAsync(requestURL, publishBacklogJsonData).Result;
                    // Any non-success status throws here and ends in the catch, which returns the
                    // generic failure message.
                    httpResponse.EnsureSuccessStatusCode();
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        var serviceResponse = httpResponse.Content.ReadAsStringAsync().Result;
                        if (serviceResponse == null)
                        {
                            DebugLogger.LogDebug("(AliceBotController : Service response str is null");
                            // A null body gives success=false, with the original input echoed back
                            // and an empty resultJson.
                            jsonResult = Json(new { success = false, jsonContent = publishBacklogJsonData, resultJson = "", messageToBeDisplayed = "Message" });
                        }
                        else
                        {
                            // The service body is a JSON string literal that holds JSON, so it is
                            // deserialized twice: first into the inner string, then into the
                            // result object.
                            var result = JsonConvert.DeserializeObject<String>(serviceResponse);
                            var apiResult = JsonConvert.DeserializeObject<PublishedBackLogWorkItemResult>(result);
                            // The service's publish message is turned into display text by
                            // UIUtility.GetSuccessMessage.
                            var messageToBeDisplayed = UIUtility.GetSuccessMessage(apiResult.PublishBacklogWorkItemMessage);
                            // The client gets back its own input, the inner JSON returned by the
                            // service and the display message.
                            jsonResult = Json(new { success = true, jsonContent = publishBacklogJsonData, resultJson = result, messageToBeDisplayed = messageToBeDisplayed });
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception.InnerException ?? exception);
                DebugLogger.LogDebug($"AliceBotController.PublishBacklogWorkItemTask() :: End");
                // Any failure, including a non-success status or unreadable JSON, returns this
                // fixed message; the exception detail goes only to the log.
                return Json(new { success = false, message = "Unable to publish grid data." }, JsonRequestBehavior.AllowGet);
            }

            DebugLogger.LogDebug($"AliceBotController.PublishBacklogWorkItemTask() :: End");
            return jsonResult;
        }
        /// <summary>
        /// Searches the by title.
        /// </summary>
        /// <param name="searchItem">The search item.</param>
        /// <param name="searchableComponemtName">Name of the searchable componemt.</param>
        /// <returns></returns>
        public async Task<SearchItemCollection> SearchByTitle(string searchItem, string searchableComponemtName)
        {
            DebugLogger.LogDebug($"AliceBotController.SearchByTitle() :: Start");
            // Hits are sorted into three buckets: exact name matches, names that start with the
            // term and names that merely contain it.
            SearchItemCollection searchCollection = new SearchItemCollection();
            List<SearchItem> startSearchTypeItems = new List<SearchItem>();
            List<SearchItem> afterSearchTypeItems = new List<SearchItem>();
            List<SearchItem> endSearchTypeItems = new List<SearchItem>();
            try
            {
                // When the session has no tree, a finished background job result in Redis is used
                // if there is one, and otherwise the tree is loaded directly.
                if (AliceBotFolderAndFileCollection == null)
                {
                    // A job id under the token key means GetItemsCount has already scheduled the
                    // hierarchy job for this user.
                    if (RedisHelper.KeyExist(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB_ID))
                    {
                        ScItemCollection redisFolderCollection = null;
                        // The serialized tree is read only when the job reports Succeeded;
                        // otherwise redisFolderCollection stays null.
                        if (JobManager.WaitWhileSucceeded(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB_ID)) == JobStates.Succeeded)
                        {
                            // The same TypeNameHandling.Objects setting the job used for
                            // serializing lets the $type entries rebuild subclasses such as
                            // ScFileItem.
                            var settings = new JsonSerializerSettings()
                                            {TypeNameHandling = TypeNameHandling.Objects};
                            redisFolderCollection = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB), settings);
                            // Only the job id key is removed here; the serialized tree stays in
                            // Redis until it expires after 24 hours or another reader removes it.
                            RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB_ID);
                        }

                        if (redisFolderCollection == null)
                        {
                            // A null result becomes an empty local collection but the session
                            // stays empty, so the search below finds nothing and a later call
                            // tries to load again.
                            redisFolderCollection = new ScItemCollection();
                        }
                        else
                        {
                            AliceBotFolderAndFileCollection = redisFolderCollection;
                        }
                    }
                    else
                    {
                        // With no job scheduled, the tree is loaded synchronously and stored in
                        // session by the helper.
                        GetAliceBotFilesAndFolder();
                    }
                }

                if (AliceBotFolderAndFileCollection != null)
                {
                    // The nested tree is flattened so every folder and file is compared at one
                    // level.
                    var fileTemplateCollection = AliceBotFolderAndFileCollection.GetFlatCollection();
                    foreach (ScItem aliceBotScItem in fileTemplateCollection)
                    {
                        // An exact match uses culture-aware ignore-case comparison, while the
                        // prefix and contains checks use lower-cased strings.
                        if (string.Equals(aliceBotScItem.Name, searchItem, StringComparison.CurrentCultureIgnoreCase))
                        {
                            startSearchTypeItems.Add(GetSearchItem(aliceBotScItem, searchableComponemtName));
                        }
                        else if (aliceBotScItem.Name.ToLower().StartsWith(searchItem.ToLower()))
                        {
                            // Prefix matches go into endSearchTypeItems, which despite the name is
                            // placed last in the result.
                            endSearchTypeItems.Add(GetSearchItem(aliceBotScItem, searchableComponemtName));
                        }
                        else if (aliceBotScItem.Name.ToLower().Contains(searchItem.ToLower()))
                        {
                            // Names that only contain the term go into afterSearchTypeItems, which
                            // is placed second.
                            afterSearchTypeItems.Add(GetSearchItem(aliceBotScItem, searchableComponemtName));
                        }

                        // The scan stops once 10 hits are collected across all three buckets, so
                        // later items in the flat list are never looked at.
                        if (startSearchTypeItems.Count + endSearchTypeItems.Count + afterSearchTypeItems.Count > 9)
                        {
                            break;
                        }
                    }

                    // Both partial-match buckets are reversed, so within each one the last
                    // matching item in the flat list comes first.
                    endSearchTypeItems.Reverse();
                    afterSearchTypeItems.Reverse();
                    var filteredCollection = new SearchItemCollection();
                    // Final order is exact, then contains, then prefix. For "bot" over Bot, BotA
                    // and MyBot, the order is Bot, MyBot, BotA.
                    filteredCollection.AddRange(startSearchTypeItems);
                    filteredCollection.AddRange(afterSearchTypeItems);
                    filteredCollection.AddRange(endSearchTypeItems);

                    searchCollection.AddRange(filteredCollection);
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogDebug($"AliceBotController.SearchByTitle() :: End");
            return searchCollection;
        }

        /// <summary>
        /// Before creating the file
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <param name="fileType">file content type</param>
        /// <param name="parentPath">parent file path</param>
        /// <returns>OperationResult</returns>
        public OperationResult BeforeCreateFile(string fileName, string fileType, string parentPath)
        {
            DebugLogger.LogDebug($"AliceBotController.BeforeCreateFile() :: Start");
            // Like the other Before and After hooks that only create a result, this returns
            // NotApplicable and changes nothing.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable);

            DebugLogger.LogDebug($"AliceBotController.BeforeCreateFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// Performs after createing file
        /// </summary>
        /// <param name="scFileItem">file item</param>
        /// <param name="fileType">file content type</param>
        /// <param name="parentPath">parant file path</param>
        /// <returns>OperationResult</returns>
        public OperationResult AfterCreateFile(ScItem scFileItem, string fileType, string parentPath)
        {
            DebugLogger.LogDebug($"AliceBotController.AfterCreateFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable);
            // A new file is added to the cached tree only when the tree is already loaded;
            // otherwise nothing happens here.
            if (AliceBotFolderAndFileCollection != null)
            {
                // The item is placed under the node that matches parentPath in the session
                // collection.
                AliceBotFolderAndFileCollection.AddScItemToParent(scFileItem, parentPath);
            }

            DebugLogger.LogDebug($"AliceBotController.AfterCreateFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// Before getting the file
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult BeforeGetFile()
        {
            DebugLogger.LogDebug($"AliceBotController.BeforeGetFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable);

            DebugLogger.LogDebug($"AliceBotController.BeforeGetFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// Performs after getting the file
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult AfterGetFile()
        {
            DebugLogger.LogDebug($"AliceBotController.AfterGetFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable);

            DebugLogger.LogDebug($"AliceBotController.AfterGetFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// Before editing the file
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult BeforeEditFile()
        {
            DebugLogger.LogDebug($"AliceBotController.BeforeEditFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable);

            DebugLogger.LogDebug($"AliceBotController.BeforeEditFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// Performs after editing the file
        /// </summary>
        /// <param name="fileServerPath">file server path</param>
        /// <param name="scItemStatus">file model status</param>
        /// <returns>OperationResult</returns>
        public OperationResult AfterEditFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            DebugLogger.LogDebug($"AliceBotController.AfterEditFile() :: Start");
            // The result stays Success unless a matching file node is found and updated, which
            // switches it to NotApplicable.
            var operationResult = new OperationResult(OperationStatusTypes.Success);
            if (AliceBotFolderAndFileCollection != null && !string.IsNullOrEmpty(fileServerPath) && scItemStatus != null)
            {
                try
                {
                    // The node is looked up by its server path within the cached tree.
                    var scItem = FindScItemByWorkItemId(fileServerPath, AliceBotFolderAndFileCollection);
                    if (scItem != null && scItem is ScFileItem fileItem)
                    {
                        // After an edit the check-out owner is set to the current user rather than
                        // taken from scItemStatus, unlike check-in and discard, which copy it.
                        fileItem.Status.CheckedoutBy = UserName;
                        fileItem.Status.IsCheckedOut = scItemStatus.IsCheckedOut;
                        fileItem.Status.IsCheckedByOther = scItemStatus.IsCheckedByOther;
                        // An exception during the lookup or update is only logged; the result then
                        // stays Success.
                        operationResult = new OperationResult(OperationStatusTypes.NotApplicable);
                    }

                    DebugLogger.LogDebug($"AliceBotController.AfterEditFile() :: End");
                }
                catch (Exception exception)
                {
                    DebugLogger.LogError(exception, "AliceBotController.AfterEditFile() :: End with Exception");
                }
            }

            DebugLogger.LogDebug($"AliceBotController.AfterEditFile() :: End");
            return operationResult;
        }
        /// <summary>
        /// Performs before saving the file
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult BeforeSaveFile()
        {
            DebugLogger.LogDebug($"AliceBotController.BeforeSaveFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable);

            DebugLogger.LogDebug($"AliceBotController.BeforeSaveFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// Performs after saving the file
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult AfterSaveFile()
        {
            DebugLogger.LogDebug($"AliceBotController.BeforeCheckInFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable);

            DebugLogger.LogDebug($"AliceBotController.BeforeCheckInFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// Performs before checkin the file
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult BeforeCheckInFile()
        {
            DebugLogger.LogDebug($"AliceBotController.BeforeCheckInFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable);

            DebugLogger.LogDebug($"AliceBotController.BeforeCheckInFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// Performs after after checking file
        /// </summary>
        /// <param name="fileServerPath">file server path</param>
        /// <param name="scItemStatus">file model status</param>
        /// <returns>OperationResult</returns>
        public OperationResult AfterCheckInFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            DebugLogger.LogDebug($"AliceBotController.AfterCheckInFile() :: Start");
            // Same flow as AfterEditFile, but all three status fields, including the check-out
            // owner, come from scItemStatus.
            var operationResult = new OperationResult(OperationStatusTypes.Success);
            if (AliceBotFolderAndFileCollection != null && !string.IsNullOrEmpty(fileServerPath) && scItemStatus != null)
            {
                try
                {
                    var scItem = FindScItemByWorkItemId(fileServerPath, AliceBotFolderAndFileCollection);
                    if (scItem != null && scItem is ScFileItem fileItem)
                    {
                        fileItem.Status.CheckedoutBy = scItemStatus.CheckedoutBy;
                        fileItem.Status.IsCheckedOut = scItemStatus.IsCheckedOut;
                        fileItem.Status.IsCheckedByOther = scItemStatus.IsCheckedByOther;
                        operationResult = new OperationResult(OperationStatusTypes.NotApplicable);
                    }

                    DebugLogger.LogDebug($"AliceBotController.AfterCheckInFile() :: End");
                }
                catch (Exception exception)
                {
                    DebugLogger.LogError(exception, "AliceBotController.AfterCheckInFile() :: End with Exception");
                }
            }

            DebugLogger.LogDebug($"AliceBotController.AfterCheckInFile() :: End");
            return operationResult;
        }
        /// <summary>
        /// Performs after silent file update
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult AfterSilentFileUpdate()
        {
            DebugLogger.LogDebug($"AliceBotController.AfterSilentFileUpdate() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable);

            DebugLogger.LogDebug($"AliceBotController.AfterSilentFileUpdate() :: End");
            return operationResult;
        }

        /// <summary>
        /// Performs before silent file update
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult BeforeSilentFileUpdate()
        {
            DebugLogger.LogDebug($"AliceBotController.BeforeSilentFileUpdate() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable);

            DebugLogger.LogDebug($"AliceBotController.BeforeSilentFileUpdate() :: End");
            return operationResult;
        }

        /// <summary>
        /// Performs before populating the folder explorer
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult BeforePopulateFolderExplorer()
        {
            DebugLogger.LogDebug($"AliceBotController.BeforePopulateFolderExplorer() :: Start");
            
            // Starts as Failed and stays so when there is no cached tree and no finished job
            // result to give the folder explorer.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (AliceBotFolderAndFileCollection == null)
            {
                // With no tree in session, a Redis job id means a background load was started that
                // may now supply the tree.
                if (RedisHelper.KeyExist(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB_ID))
                {
                    var jobState = RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB_ID);
                    var settings = new JsonSerializerSettings()
                                    {TypeNameHandling = TypeNameHandling.Objects};
                    // Only a Succeeded job yields the tree; any other state returns Failed right
                    // away.
                    if (JobManager.WaitWhileSucceeded(jobState) == JobStates.Succeeded)
                    {
                        var folderfileCollection = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB), settings);
                        AliceBotFolderAndFileCollection = folderfileCollection;
                        // After loading, the serialized tree key is removed from Redis while the
                        // job id key remains.
                        RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB);
                        operationResult = new OperationResult(OperationStatusTypes.NotApplicable, folderfileCollection);
                    }

                    DebugLogger.LogDebug($"AliceBotController.BeforePopulateFolderExplorer() :: End");
                    return operationResult;
                }
            }
            else
            {
                // An already cached tree is handed to the explorer as the result data.
                operationResult = new OperationResult(OperationStatusTypes.NotApplicable, AliceBotFolderAndFileCollection);
            }

            DebugLogger.LogDebug($"AliceBotController.BeforePopulateFolderExplorer() :: End");
            return operationResult;
        }

        /// <summary>
        /// Performs after populating the folder explorer
        /// </summary>
        /// <param name="scItemCollection">file model collection</param>
        /// <returns>OperationResult</returns>
        public OperationResult AfterPopulateFolderExplorer(ScItemCollection scItemCollection)
        {
            DebugLogger.LogDebug($"AliceBotController.AfterPopulateFolderExplorer() :: Start");
            
            // Failed is kept when the explorer supplies no collection, and the session is then
            // left as it was.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (scItemCollection != null)
            {
                // The collection built by the explorer replaces whatever tree was cached in
                // session.
                AliceBotFolderAndFileCollection = scItemCollection;
                operationResult = new OperationResult(OperationStatusTypes.NotApplicable);
            }

            DebugLogger.LogDebug($"AliceBotController.AfterPopulateFolderExplorer() :: End");
            return operationResult;
        }

        /// <summary>
        /// Performs before populating the Draft explorer
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult BeforePopulateDraftExplorer()
        {
            DebugLogger.LogDebug($"AliceBotController.BeforePopulateDraftExplorer() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable);

            DebugLogger.LogDebug($"AliceBotController.BeforePopulateDraftExplorer() :: End");
            return operationResult;
        }

        /// <summary>
        /// Performs after populating the Draft explorer
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult AfterPopulateDraftExplorer()
        {
            DebugLogger.LogDebug($"AliceBotController.AfterPopulateDraftExplorer() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable);

            DebugLogger.LogDebug($"AliceBotController.AfterPopulateDraftExplorer() :: End");
            return operationResult;
        }

        /// <summary>
        /// Performs before discard checkout
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult BeforeDiscardCheckout()
        {
            DebugLogger.LogDebug($"AliceBotController.BeforeDiscardCheckout() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable);

            DebugLogger.LogDebug($"AliceBotController.BeforeDiscardCheckout() :: End");
            return operationResult;
        }
        /// <summary>
        /// Performs after discarding the checkout
        /// </summary>
        /// <param name="serverPath">file server path</param>
        /// <param name="scItemStatus">file model status</param>
        /// <returns>OperationResult</returns>
        public OperationResult AfterDiscardCheckout(string serverPath, ScItemStatus scItemStatus)
        {
            DebugLogger.LogDebug($"AliceBotController.AfterDiscardCheckout() :: Start");
            var operationResult = new OperationResult(OperationStatusTypes.Success);
            if (AliceBotFolderAndFileCollection != null && !string.IsNullOrEmpty(serverPath) && scItemStatus != null)
            {
                try
                {
                    var scItem = FindScItemByWorkItemId(serverPath, AliceBotFolderAndFileCollection);
                    if (scItem != null && scItem is ScFileItem fileItem)
                    {
                        fileItem.Status.CheckedoutBy = scItemStatus.CheckedoutBy;
                        fileItem.Status.IsCheckedOut = scItemStatus.IsCheckedOut;
                        fileItem.Status.IsCheckedByOther = scItemStatus.IsCheckedByOther;
                        operationResult = new OperationResult(OperationStatusTypes.NotApplicable);
                    }

                    DebugLogger.LogDebug($"AliceBotController.AfterDiscardCheckout() :: End");
                }
                catch (Exception exception)
                {
                    DebugLogger.LogError(exception, "AliceBotController.AfterDiscardCheckout() :: End with Exception");
                }
            }

            DebugLogger.LogDebug($"AliceBotController.AfterDiscardCheckout() :: End");
            return operationResult;
        }

        /// <summary>
        /// Gets the sc item collection
        /// </summary>
        public ScItemCollection FilesAndFolderCollection { private set; get; }

        /// <summary>
        /// Performs before adding new folder
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult BeforeAddNewFolder()
        {
            DebugLogger.LogDebug($"AliceBotController.BeforeAddNewFolder() :: Start");
            
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable);

            DebugLogger.LogDebug($"AliceBotController.BeforeAddNewFolder() :: End");
            return operationResult;
        }

        /// <summary>
        /// Performs after adding new folder
        /// </summary>
        /// <param name="folder">folder item</param>
        /// <param name="folderServerPath">folder model path</param>
        /// <param name="type">folder item type</param>
        /// <returns>OperationResult</returns>
        public OperationResult AfterAddNewFolder(ScItem folder, string folderServerPath, ScItemType type)
        {
            DebugLogger.LogDebug($"AliceBotController.AfterAddNewFolder() :: Start");
            // Success is returned when no tree is cached; NotApplicable once the folder has been
            // inserted under folderServerPath.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            if(AliceBotFolderAndFileCollection != null)
            {
                AliceBotFolderAndFileCollection.AddScItemToParent(folder, folderServerPath);
                operationResult = new OperationResult(OperationStatusTypes.NotApplicable);
            }
            
            DebugLogger.LogDebug($"AliceBotController.AfterAddNewFolder() :: End");
            return operationResult;
        }
        /// <summary>
        /// Performs before saving the file as template
        /// </summary>
        /// <param name="fileContent">file content</param>
        /// <param name="overrideTemplate">if override true, file duplicate file will override else file copy will be created</param>
        /// <returns>OperationResult</returns>
        public OperationResult BeforeSaveFileAsTemplate(string fileContent, bool overrideTemplate)
        {
            DebugLogger.LogDebug($"AliceBotController.BeforeSaveFileAsTemplate() :: Start");
            // The template content goes back unchanged as the result data.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable, fileContent);

            DebugLogger.LogDebug($"AliceBotController.BeforeSaveFileAsTemplate() :: End");
            return operationResult;
        }

        /// <summary>
        /// Performs after saving the file as template
        /// </summary>
        /// <returns>OperationResult</returns>
        public OperationResult AfterSaveFileAsTemplate()
        {
            DebugLogger.LogDebug($"AliceBotController.AfterSaveFileAsTemplate() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.NotApplicable);

            DebugLogger.LogDebug($"AliceBotController.AfterSaveFileAsTemplate() :: End");
            return operationResult;
        }

        /// <summary>
        /// Deletes the item/Removes from the Session
        /// </summary>
        /// <param name="workItemId">work item Id</param>
        /// <returns></returns>
        public OperationResult DeleteScItemFromSession(string workItemId)
        {
            DebugLogger.LogDebug($"AliceBotController.DeleteScItemFromSession() :: Start");

            // Returns NotApplicable without removing anything from the session tree.
            var operationResult = new OperationResult(OperationStatusTypes.NotApplicable);

            DebugLogger.LogDebug($"AliceBotController.DeleteScItemFromSession() :: End");
            return operationResult;
        }

        /// <summary>
        /// Performs after copy operation is completed
        /// </summary>
        /// <param name="data">data to process</param>
        /// <param name="result">result of copy operation</param>
        public OperationResult AfterCopyCompleted(string data, string result)
        {
            DebugLogger.LogDebug($"AliceBotController.AfterCopyCompleted() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            try
            {
                // The session tree is copied to a local, updated by the shared helper together
                // with the session key, and written back so the updated collection is stored
                // again.
                var folderFileCollection = AliceBotFolderAndFileCollection;
                operationResult = AfterCopyOperationCommpleted(data, result, SESSION_ALICEBOT_FOLDER_AND_FILE_SESSION, folderFileCollection);
                AliceBotFolderAndFileCollection = folderFileCollection;
            }
            catch (Exception exception)
            {
                // On an exception the caller still gets Success, with the original data wrapped as
                // JSON and the exception text in Message.
                var jsonResult = Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Success, jsonResult)
                {
                    Message = exception.Message
                };
            }

            DebugLogger.LogDebug($"AliceBotController.AfterCopyCompleted() :: End");
            return operationResult;
        }

        /// <summary>
        /// Gets the blank template file content
        /// </summary>
        /// <returns></returns>
        public OperationResult GetBlankTemplateFileContent()
        {
            DebugLogger.LogDebug($"AliceBotController.GetBlankTemplateFileContent() :: Start");

            // Returns Success with no content attached.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);

            DebugLogger.LogDebug($"AliceBotController.GetBlankTemplateFileContent() :: End");
            return operationResult;
        }

        /// <summary>
        /// This method Performs before start the job.
        /// </summary>
        /// <param name="data">data</param>
        /// <param name="operation">operation eg: Add/Delete/copy/paste.....</param>
        /// <returns></returns>
        public OperationResult BeforeStartJob(string data, string operation)
        {
            DebugLogger.LogDebug($"AliceBotController.BeforeStartJob(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            try
            {
                // Operation names are matched exactly and case-sensitively; any other value
                // returns the starting Success result with no action.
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
            }
            catch (Exception exception)
            {
                // An exception is only logged, and the result returned is whatever was set before
                // it was thrown.
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogDebug($"AliceBotController.BeforeStartJob(): End");
            return operationResult;
        }

        /// <summary>
        /// Performs after completion of the job.
        /// </summary>
        /// <param name="data">data</param>
        /// <param name="result">result of the operation</param>
        /// <param name="operation">operation eg: Add/Delete/copy/paste.....</param>
        /// <param name="serviceOperationJobGuid">service operation job reference</param>
        /// <param name="clientData">This param is use for client to share data with job, client can send extra data which come back in after job</param>
        /// <returns></returns>
        public OperationResult AfterJob(string data, string result, string operation, string serviceOperationJobGuid, string clientData)
        {
            DebugLogger.LogDebug($"AliceBotController.AfterJob(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            try
            {
                // Same read, update and write-back pattern as AfterCopyCompleted, with the helper
                // chosen by the operation name.
                var folderFileCollection = AliceBotFolderAndFileCollection;
                if (operation == "Rename")
                {
                    operationResult = AfterRenameOperation(data, result, SESSION_ALICEBOT_FOLDER_AND_FILE_SESSION, folderFileCollection);
                }
                else if (operation == "Delete")
                {
                    operationResult = AfterDeleteOperation(data, result, SESSION_ALICEBOT_FOLDER_AND_FILE_SESSION, folderFileCollection);
                }
                else if (operation == "Move")
                {
                    operationResult = AfterMoveOperation(data, result, SESSION_ALICEBOT_FOLDER_AND_FILE_SESSION, folderFileCollection);
                }

                // The collection is written back even for unknown operations, which stores the
                // same session value again.
                AliceBotFolderAndFileCollection = folderFileCollection;
            }
            catch (Exception exception)
            {
                // A failure in any helper still reports Success, carrying the original data and
                // the exception message.
                var jsonResult = Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Success, jsonResult)
                {
                    Message = exception.Message
                };
            }

            DebugLogger.LogDebug($"AliceBotController.AfterJob(): End");
            return operationResult;
        }

        /// <summary>
        /// Handles a failed job and restores the cached items.
        /// </summary>
        /// <param name="data">job data</param>
        /// <param name="operation">operation eg: Rename/Delete/Move</param>
        /// <returns>OperationResult</returns>
        public OperationResult JobError(string data, string operation)
        {
            DebugLogger.LogDebug($"AliceBotController.JobError(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            try
            {
                if (operation == "Rename")
                {
                    // The rename job data is read to find the item and to undo the rename in the
                    // cached tree.
                    var renameData = JsonConvert.DeserializeObject<RenameJobData>(data);
                    var folderFileCollection = AliceBotFolderAndFileCollection;
                    if (folderFileCollection != null)
                    {
                        // The item is looked up by the RelServerPath carried in the job data.
                        var scItem = GetScItemByRelServerPath(renameData.RelServerPath, folderFileCollection);
                        if (scItem != null)
                        {
                            scItem.Name = renameData.OldValue;
                            // Every occurrence of the new name in the path is replaced. For
                            // example, OldValue a.txt, NewValue b.txt and path /f/b.txt give
                            // /f/a.txt.
                            scItem.RelServerPath = scItem.RelServerPath.Replace(renameData.NewValue, renameData.OldValue);
                            AliceBotFolderAndFileCollection = folderFileCollection;
                        }
                    }

                    var resultJson = JsonConvert.SerializeObject(renameData);
                    var jsonResult = Json(resultJson);
                    operationResult = new OperationResult(OperationStatusTypes.Success, jsonResult);
                }
                else if (operation == "Delete")
                {
                    // A failed delete needs no tree repair; the job data is only deserialized and
                    // sent back as JSON.
                    var deleteData = JsonConvert.DeserializeObject<DeleteJobData>(data);
                    var resultJson = JsonConvert.SerializeObject(deleteData);
                    var jsonResult = Json(resultJson);
                    operationResult = new OperationResult(OperationStatusTypes.Success, jsonResult);
                }

                if (operation == "Move")
                {
                    var result = JsonConvert.DeserializeObject<MoveJobResult>(data);
                    var folderFileCollection = AliceBotFolderAndFileCollection;
                    if (folderFileCollection != null)
                    {
                        var scItem = GetScItemByRelServerPath(result.OldRelServerPath, folderFileCollection);
                        if (scItem != null)
                        {
                            // The move is undone by putting the old path back. For example,
                            // OldRelServerPath /a/x, RelServerPath /b/x and a current path of /b/x
                            // give /a/x.
                            scItem.RelServerPath = scItem.RelServerPath.Replace(result.RelServerPath, result.OldRelServerPath);
                            AliceBotFolderAndFileCollection = folderFileCollection;
                        }
                    }

                    var resultJson = JsonConvert.SerializeObject(result);
                    var jsonResult = Json(resultJson);
                    operationResult = new OperationResult(OperationStatusTypes.Success, jsonResult);
                }
            }
            catch (Exception exception)
            {
                // A parse error or any other failure still returns Success, with the raw data and
                // the exception message.
                var jsonResult = Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Success, jsonResult)
                {
                    Message = exception.Message
                };
            }

            DebugLogger.LogDebug($"AliceBotController.JobError(): End");
            return operationResult;
        }

        /// <summary>
        /// Gets all folder explorer hierarchy alicebot job.
        /// </summary>
        /// <param name="tokenKey">The token key.</param>
        public void GetAllFolderExplorerHierarchyJob(string tokenKey)
        {
            DebugLogger.LogDebug($"AliceBotController.GetAllFolderExplorerHierarchyJob() : Start");
            // The start time is taken in ticks so the elapsed time can be logged after the load,
            // whether it succeeds or fails.
            var timer = DateTime.Now.Ticks;
            try
            {
                var jsonSerializerSettings = new JsonSerializerSettings()
                                                {TypeNameHandling = TypeNameHandling.Objects};
                // The job builds its own FileManagementController with this controller's context
                // and uses the token passed in, not the TokenKey property.
                var fileManagementController = new FileManagementController { ControllerContext = ControllerContext };
                ScItemCollection folderFileCollection = null;
                folderFileCollection = fileManagementController.GetAllFolderExplorerHierarchyTask(FileType.Text.ToString(),
                            tokenKey, false, true, false).Result;
                // Logs the number of top-level entries returned, not the number of files in the
                // whole tree.
                DebugLogger.LogDebug("AliceBot FolderFileCollection.Count" + folderFileCollection.Count);

                // The tree is stored with type names included, and the same settings must be used
                // when reading it back. The entry expires after 24 hours.
                RedisHelper.SaveInCache(tokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB, JsonConvert.SerializeObject(folderFileCollection, jsonSerializerSettings), TimeSpan.FromHours(24));

                DebugLogger.LogDebug(tokenKey + " : GetAllFolderExplorerHierarchyAliceBotJobsaved in Redis.");
                DebugLogger.LogDebug($"AliceBot controller Job Completed.");
            }
            catch (Exception exception)
            {
                // On failure nothing is saved, so readers that wait for the job find no tree in
                // Redis.
                DebugLogger.LogError(exception);
            }

            timer = DateTime.Now.Ticks - timer;
            // The elapsed ticks are shown as a time of day. For example, 755,000,000 ticks (75.5
            // seconds) is logged as 1 mins 15 secs 500 millisec.
            var ts = new DateTime(timer);
            DebugLogger.LogInfo("Time taken to AliceBotController.GetAllFolderExplorerHierarchyJob is: " + ts.Minute + " mins " + ts.Second + " secs " + ts.Millisecond + " millisec.");
            DebugLogger.LogDebug($"AliceBotController.GetAllFolderExplorerHierarchyJob() : End");
        }

        /// <summary>
        /// Gets the items count.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <returns>CountableComponentResult.</returns>
        public async Task<CountableComponentResult> GetItemsCount(string fileType)
        {
            DebugLogger.LogDebug($"AliceBotController.GetItemsCount(): Start");

            var countableComponentResult = new CountableComponentResult();
            // The token is copied to a local so the job lambda below uses the value read when the
            // job is scheduled.
            ScItemCollection folderFileCollection = new ScItemCollection();
            var tokenKey = TokenKey;

            //Checks if the AliceBot collection is null 
            if (AliceBotFolderAndFileCollection == null)
            {
                //Checks whether jobID is present on redis or not
                if (!RedisHelper.KeyExist(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB_ID))
                {
                    // create a job to push item and subitems in redis. 
                    string jobId = JobManager.Add(() => GetAllFolderExplorerHierarchyJob(tokenKey), null);
                    // The job id is kept for 24 hours, and its presence stops a second job from
                    // being scheduled while one is pending.
                    RedisHelper.SaveInCache(tokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB_ID, jobId, TimeSpan.FromHours(24));
                    DebugLogger.LogDebug($"AliceBotController.GetItemsCount(): End");
                    // The first call for a session only schedules the load and returns IsPending
                    // with no count, so the client is expected to ask again.
                    countableComponentResult = new CountableComponentResult
                    {
                        IsPending = true
                    };
                    return countableComponentResult;
                }
                else
                {
                    try
                    {
                        // This checks the job state once without waiting; an unfinished job
                        // returns IsPending again.
                        if (JobManager.GetJobState(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB_ID)) == JobStates.Succeeded)
                        {
                            var settings = new JsonSerializerSettings()
                                                 { TypeNameHandling = TypeNameHandling.Objects};
                            // The serialized tree is read back with the same type settings, stored
                            // in session, and both Redis keys are removed so the job result is
                            // used only once.
                            var fileCollection = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(tokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB), settings);
                            AliceBotFolderAndFileCollection = fileCollection;
                            RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB_ID);
                            RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB);
                            // The count covers only the items GetFileCollection keeps for the
                            // requested fileType; a null result counts as zero.
                            folderFileCollection = GetFileCollection(fileCollection, fileType);
                            if (folderFileCollection == null)
                            {
                                folderFileCollection = new ScItemCollection();
                            }
                            DebugLogger.LogDebug($"AliceBotController.GetItemsCount(): End");
                            countableComponentResult = new CountableComponentResult
                            {
                                Count = folderFileCollection.Count,
                                IsPending = false
                            };
                            return countableComponentResult;
                        }

                        DebugLogger.LogDebug($"AliceBotController.GetItemsCount(): End");
                        countableComponentResult = new CountableComponentResult
                        {
                            IsPending = true
                        };
                        return countableComponentResult;
                    }
                    catch (Exception exception)
                    {
                        // On an exception the count is reported as not pending with the default
                        // count, so the client stops waiting.
                        DebugLogger.LogDebug(exception);
                        DebugLogger.LogDebug($"AliceBotController.GetItemsCount(): End");
                        countableComponentResult = new CountableComponentResult
                        {
                            IsPending = false
                        };
                        return countableComponentResult;
                    }
                }
            }
            // With a tree already in session, leftover job keys are cleared so a later reader does
            // not load an older copy from Redis.
            if (RedisHelper.KeyExist(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB_ID))
            {
                RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB_ID);
                RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_ALICEBOT_JOB);
            }
            folderFileCollection = AliceBotFolderAndFileCollection;
            // The count comes from the session tree filtered by fileType.
            folderFileCollection = GetFileCollection(folderFileCollection, fileType);
            DebugLogger.LogDebug($"AliceBotController.GetItemsCount(): End");
            countableComponentResult = new CountableComponentResult
            {
                Count = folderFileCollection.Count,
                IsPending = false
            };
            return countableComponentResult;
        }
    }
}
