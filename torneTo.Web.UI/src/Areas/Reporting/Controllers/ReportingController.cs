/*
 * Serves the reporting area of the web UI: page and panel views, smart-section report rendering,
 * and the folder and file hooks, title search, item count and rename, delete and move job
 * callbacks that shared explorer, search and job code call through the implemented interfaces. The
 * reporting folder tree lives in session through ReportingFolderAndFileCollection. When it is
 * absent, GetItemsCount queues GetAllFolderExplorerHierarchyJob, which saves the tree as
 * type-tagged JSON in Redis. BeforePopulateFolderExplorer, SearchByTitle or a later GetItemsCount
 * then moves it from Redis into session. GetSmartSectionsHtmlFromTask groups incoming sections by
 * component, posts each group to the reporting service through ExecuteReport in parallel, and
 * restores the caller's section order before returning the HTML list. Job hooks update the session
 * tree after success and roll renames and moves back on error.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Common.Entities.Report;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.Reporting.Controllers
{
    /// <summary>
    /// Every hook of the implemented interfaces returns an OperationResult, and many of them report
    /// Success and do nothing. The reporting-specific work sits in folder population, item and
    /// folder creation, copy and the job callbacks.
    /// </summary>
    public class ReportingController : BaseController, IFileManagement, ISearchableComponent, ICountableComponent, IJobManagement
    {
        /// <summary>
        /// Session key of the per-server, per-project cache read by AllReportingFilesinfo;
        /// AfterCopyCompleted also passes it to the copy helper.
        /// </summary>
        private const string SESSION_ALL_REPORTING_FILES = "allreportingfiles";
        /// <summary>
        /// Pipe-separated value that Reporting and SetSelectedTab assign to SelectedTab, kept as
        /// one string.
        /// </summary>
        private const string CONST_REPORTING_TAB_STRING = "Reporting|Reporting|Reporting|Reporting|ig-reporting-container|torneTo.Web.Reporting";
        private const string CONST_GRIDLOADING_SOME_ERROR = "An error occurred while fetching data. See the log file.";
        /// <summary>
        /// Holds the same text as the key literal used by ReportingFolderAndFileCollection;
        /// AfterJob passes it to the rename, delete and move helpers.
        /// </summary>
        private const string SESSION_REPORTING_FOLDER_FILE_COLLECTION_DICTIONARY = "ReportingFolderAndFileCollectionDictionary";

        /// <summary>
        /// Holds the error body from the last non-success reply read by ExecuteReport; in this
        /// class it is set and its Details logged, nothing more.
        /// </summary>
        private ExceptionDetails mLastExceptionOccured;

        #region Properties

        /// <summary>
        /// Two-level lookup keyed first by server-and-collection URL, then by project-and-team, the
        /// same keys FilesAndFolderCollection builds.
        /// </summary>
        private Dictionary<string, Dictionary<string, ScItemCollection>> AllReportingFilesinfo
        {
            get
            {
                object obj;
                // Returns null both when the session entry is missing and when it holds another
                // type, so callers need only one null check.
                if ((obj = Session[SESSION_ALL_REPORTING_FILES]) != null && obj is Dictionary<string, Dictionary<string, ScItemCollection>>)
                {
                    return obj as Dictionary<string, Dictionary<string, ScItemCollection>>;
                }

                return null;
            }

            set
            {
                // Setting null stores null, which the getter then reports as absent.
                Session[SESSION_ALL_REPORTING_FILES] = value;
            }
        }
        #endregion Properties

        #region Private Methods
        /// <summary>
        /// Loads the reporting tree into session when it is missing, blocking on the
        /// file-management task; when session already holds the tree, that tree is returned.
        /// </summary>
        private ScItemCollection GetReportingFilesAndFolder()
        {
            DebugLogger.LogDebug("ReportingController.GetReportingFilesAndFolder(): Start");
            ScItemCollection scItems = null;
            if (ReportingFolderAndFileCollection == null)
            {
                FileManagementController fileManagementController = new FileManagementController();
                // The helper controller shares this ControllerContext, so it works with the same
                // request and session as this one.
                fileManagementController.ControllerContext = this.ControllerContext;
                // Blocking on Result keeps this method synchronous; the setter stores the loaded
                // tree in session for later reads.
                ReportingFolderAndFileCollection = fileManagementController.GetAllFolderExplorerHierarchyTask(FileType.Reporting.ToString(), TokenKey).Result;
            }
            else
                scItems = ReportingFolderAndFileCollection;
            DebugLogger.LogDebug("ReportingController.GetReportingFilesAndFolder(): End");
            return scItems;
        }

        /// <summary>
        /// Maps one report item to a search hit: its server path becomes the item URL, the
        /// component name the subtitle, its parent path the parent URL, and a fixed inline style
        /// draws the reporting icon.
        /// </summary>
        private SearchItem GetSearchItem(ScItem reportingScItem, string searchableComponemtName)
        {
            return new SearchItem()
            {
                ItemUrl = reportingScItem.RelServerPath,
                SubTitle = searchableComponemtName,
                Title = reportingScItem.Name,
                Id = reportingScItem.id,
                ParentUrl = reportingScItem.ParentFolderPath,
                ImageUrl = "background-image: url('../../Content/Icons/Reporting.ico');display: inline-block; width: 100%; height: 100%; overflow: hidden; vertical - align: middle; text - decoration: none;"
            };
        }
        /// <summary>
        /// Posts one group of smart sections to the reporting service and returns the parsed result
        /// list, or null when the call fails, the body can't be read or any exception is thrown.
        /// </summary>
        private async Task<SmartReportResultCollection> ExecuteReport(List<SmartSection> smartSectionCollection, string uriTemplate)
        {
            DebugLogger.LogDebug("ReportingController.ExecuteReport() : START");
            SmartReportResultCollection resultCollection = null;
            try
            {
                // ServiceAddress is read from app settings on every call; the request URL below
                // also starts with it, so the post goes to an absolute address.
                var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The session token is sent in a custom tokenkey header with each request.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Allows one request for a whole group up to ten minutes, against the
                    // HttpClient default of 100 seconds.
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // The offset from GetTimeZoneOffsetByUtcSetting is appended to the URL as the
                    // tzOffset query value.
                    float timezonoffset = GetTimeZoneOffsetByUtcSetting(null, null);
                    // URL shape: ServiceAddress + SERVICE_REPORTING_PATH +
                    // "/report/reviews/smartsection" + "?tzOffset=" + offset. The sections go as
                    // the JSON body, and Result blocks until the response arrives.
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceAddress + SERVICE_REPORTING_PATH + uriTemplate + "?tzOffset=" + timezonoffset, smartSectionCollection).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        resultCollection = await response.Content.ReadAsAsync<SmartReportResultCollection>();
                        if (resultCollection == null)
                            response.EnsureSuccessStatusCode();
                    }
                    else
                    {
                        // On a failed status the body is read as ExceptionDetails; when that
                        // yields null, EnsureSuccessStatusCode throws, the catch below logs it and
                        // null is returned.
                        this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (this.mLastExceptionOccured == null)
                            response.EnsureSuccessStatusCode();
                        else
                            DebugLogger.LogError(this.mLastExceptionOccured.Details);
                    }
                }
            }
            catch (AggregateException ae)
            {
                // Blocking on Result wraps failures in AggregateException; logging the inner
                // exception shows the underlying cause.
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReportingController.ExecuteReport() : END");
            return resultCollection;
        }

        /// <summary>
        /// Runs as the background job queued by GetItemsCount: it loads the full reporting tree and
        /// saves it in Redis for 24 hours under the token key plus
        /// ALL_FOLDER_EXPLORER_HIERARCHY_REPORTING_JOB, for the request handlers to pick up.
        /// </summary>
        private void GetAllFolderExplorerHierarchyJob(string tokenKey)
        {
            DebugLogger.LogDebug("ReportingController.GetAllFolderExplorerHierarchyJob() : Start");
            var startime = DateTime.Now.Ticks;
            try
            {
                // TypeNameHandling.All writes .NET type names into the JSON; every reader of this
                // entry in this class deserializes with the same setting, so item types come back
                // as they were saved.
                var jsonSerializerSettings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.All
                };
                FileManagementController fileManagementController = new FileManagementController();
                fileManagementController.ControllerContext = this.ControllerContext;
                ScItemCollection allFolderExplorerHierachyCollection = null;
                allFolderExplorerHierachyCollection = fileManagementController.GetAllFolderExplorerHierarchyTask(FileType.Reporting.ToString(), tokenKey).Result;
                // A null collection makes Count throw here; the catch logs it and nothing is
                // saved.
                DebugLogger.LogDebug("Reporting FolderFileCollection.Count" + allFolderExplorerHierachyCollection.Count);
                RedisHelper.SaveInCache(tokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_REPORTING_JOB, JsonConvert.SerializeObject(allFolderExplorerHierachyCollection, jsonSerializerSettings), TimeSpan.FromHours(24));
                DebugLogger.LogDebug(tokenKey + " : GetAllFolderExplorerHierarchyReportingJobsaved in Redis.");
                DebugLogger.LogDebug("Reporting controller Job Completed.");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            startime = DateTime.Now.Ticks - startime;

            // Elapsed ticks are turned into a DateTime only to read its parts: 75.5 seconds shows
            // as 1 mins 15 secs 500 millisec, and whole hours are not shown.
            DateTime ReportingControllerTime = new DateTime(startime);
            DebugLogger.LogInfo("Time taken to ReportingController.GetAllFolderExplorerHierarchyJob is: " + ReportingControllerTime.Minute + " mins " + ReportingControllerTime.Second + " secs " + ReportingControllerTime.Millisecond + " millisec.");

            DebugLogger.LogDebug("ReportingController.GetAllFolderExplorerHierarchyJob() : End");
        }
        #endregion Private Methods
        #region Reporting

        /// <summary>
        /// Get the ScItemCollection of Reporting File from Session.
        /// </summary>
        public ScItemCollection ReportingFolderAndFileCollection
        {
            get
            {
                // Reads through the base session helper with a key that equals
                // SESSION_REPORTING_FOLDER_FILE_COLLECTION_DICTIONARY; callers treat null as a
                // tree that has not been loaded yet.
                return GetFoldersAndFilesCollectionFromSession("ReportingFolderAndFileCollectionDictionary");
            }
            set
            {
                // Callers that change the tree assign it back through this setter so the change is
                // stored in session.
                SetFoldersAndFilesCollectionInSession(value, "ReportingFolderAndFileCollectionDictionary");
            }
        }

        /// <summary>
        /// This method decodes the specified Base64URL-encoded string.
        /// </summary>
        /// <param name="input">The Base64URL string to decode.</param>
        /// <returns>A string of decoded data.</returns>
        /// <exception cref="FormatException">input is not a Base64URL encoded string.</exception>
        private static string FromBase64UrlDecode(string input)
        {
            // Null or empty input returns null rather than throwing.
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            // Base64URL uses '-' and '_' where standard Base64 uses '+' and '/', and drops the
            // trailing padding.
            var base64 = input.Replace('-', '+').Replace('_', '/');
            // Padding restores a length that is a multiple of four: length 6 gets "==" and length
            // 7 gets "=". Length 5 leaves one stray character, which can't be valid Base64.
            // Lengths 4 or 8 need nothing.
            switch (base64.Length % 4)
            {
                case 2: base64 += "=="; break;
                case 3: base64 += "="; break;
                case 1: throw new FormatException("Invalid Base64Url string");
            }

            var data = Convert.FromBase64String(base64);

            // The decoded bytes are read as UTF-8 text.
            return System.Text.Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Get all Reports(directly from Store and Forwarder) based on the Smart Section data provided
        /// </summary>
        /// <param name="smartSectionCollection">Collection of Smart Section</param>
        /// <returns>JsonResult</returns>
        public async Task<JsonResult> GetSmartSectionsHtmlFromTask(SmartSectionCollection smartSectionCollection)
        {
            // Decode Base64URLCSS and ReportPath because the data is encoded by Base64URL.
            foreach (var smartSection in smartSectionCollection)
            {
                // Each path arrives Base64URL-encoded and encrypted; it is decoded, then
                // decrypted, and the plain value replaces the incoming one in place. This happens
                // before the session check below.
                smartSection.CssPath = CommonUtility.DecryptString(FromBase64UrlDecode(smartSection.CssPath), "<passphrase>", "<salt>", "MD5", 3, "<initial-vector>", 256);
                smartSection.ReportPath = CommonUtility.DecryptString(FromBase64UrlDecode(smartSection.ReportPath), "<passphrase>", "<salt>", "MD5", 3, "<initial-vector>", 256);
            }

            DebugLogger.LogDebug("ReportingController.GetSmartSectionsHtmlFromTask() : START");
            // Without a valid session the action returns a JSON message object instead of the list
            // of HTML strings.
            if (!sessionValidate())
                return Json(new { success = true, responseText = "Session is not found. You are attempting to access the requested endpoint without authentication or an active session.", stackTrace = new { } });

            // This empty JsonResult is what the caller gets if anything below throws.
            var jsonResult = new JsonResult();
            try
            {
                var smartSectionsOfBaselines = new List<SmartSection>();
                var smartSectionsOfReviews = new List<SmartSection>();
                var smartSectionsOfTraceabilities = new List<SmartSection>();
                var smartSectionsOfQueries = new List<SmartSection>();
                List<string> allSmartSections = new List<string>();

                // Sections are split into four groups by ComponentName; a null name counts as a
                // query, and any other name fits no group and produces no HTML in the output.
                for (int i = 0; i < smartSectionCollection.Count; i++)
                {
                    var smartSection = smartSectionCollection[i];

                    if (smartSection.ComponentName == torneTo.Web.UI.Models.ComponentName.torneToWebBaseline.ToString())
                        smartSectionsOfBaselines.Add(smartSection);
                    else if (smartSection.ComponentName == torneTo.Web.UI.Models.ComponentName.torneToWebReviewManagement.ToString())
                        smartSectionsOfReviews.Add(smartSection);
                    else if (smartSection.ComponentName == torneTo.Web.UI.Models.ComponentName.torneToWebTraceability.ToString())
                        smartSectionsOfTraceabilities.Add(smartSection);
                    else if (smartSection.ComponentName == null)
                        smartSectionsOfQueries.Add(smartSection);
                }
                // The dictionary keys must match the keys used when rebuilding the order below.
                // Queries use the literal "torneToWebTfsQueries" in both places, so that string
                // must change in both or not at all.
                Dictionary<string,Task<SmartReportResultCollection>> smartSectionTasks = new Dictionary<string, Task<SmartReportResultCollection>>();
                Dictionary<string, List<string>> htmlList = new Dictionary<string, List<string>>();

                if (smartSectionsOfBaselines.Count > 0)
                {
                    var uriTemplate = "/report/baselines/smartsection";
                    // Each group runs as its own started task, so up to four service calls run at
                    // once; the task blocks on ExecuteReport's Result on a thread-pool thread.
                    var task = new Task<SmartReportResultCollection>(() => ExecuteReport(smartSectionsOfBaselines, uriTemplate).Result);
                    task.Start();
                    smartSectionTasks.Add(torneTo.Web.UI.Models.ComponentName.torneToWebBaseline.ToString(), task);
                }
                if (smartSectionsOfReviews.Count > 0)
                {
                    var uriTemplate = "/report/reviews/smartsection";
                    var task = new Task<SmartReportResultCollection>(() => ExecuteReport(smartSectionsOfReviews, uriTemplate).Result);
                    task.Start();
                    smartSectionTasks.Add(torneTo.Web.UI.Models.ComponentName.torneToWebReviewManagement.ToString(), task);

                }
                if (smartSectionsOfTraceabilities.Count > 0)
                {
                    var uriTemplate = "/report/traceabilities/smartsection";
                    var task = new Task<SmartReportResultCollection>(() => ExecuteReport(smartSectionsOfTraceabilities, uriTemplate).Result);
                    task.Start();
                    smartSectionTasks.Add(torneTo.Web.UI.Models.ComponentName.torneToWebTraceability.ToString(), task);


                }
                if (smartSectionsOfQueries.Count > 0)
                {
                    var uriTemplate = "/report/queries/smartsection";
                    var task = new Task<SmartReportResultCollection>(() => ExecuteReport(smartSectionsOfQueries, uriTemplate).Result);
                    task.Start();
                    smartSectionTasks.Add("torneToWebTfsQueries", task);
                }

                // Waiting on each Result in turn collects every group; since the calls already run
                // in parallel, the total wait is roughly that of the slowest one.
                foreach (var task in smartSectionTasks)
                {
                    var taskResult = task.Value.Result;

                    var taskResultHTMLList = new List<string>();
                    // ExecuteReport returns null on any failure. That group is read as one with no
                    // results, so the sections of the other groups are still returned.
                    foreach (var result in taskResult ?? new SmartReportResultCollection())
                    {
                        // A failed result still adds one entry, a readable message in place of the
                        // HTML, so each group's list keeps one entry per result.
                        if (result.IsSuccess)
                        {
                            taskResultHTMLList.Add(result.SmartReportHtml);
                        }
                        else
                        {
                            string exceptionMessage = ExceptionHelper.ReportException(result.WaStatusCode);
                            // Only InvalidReportPath messages get the part name formatted in. Other
                            // status codes use the message text unchanged, so their text must hold
                            // no format placeholders.
                            var exceptionMessageNew = result.WaStatusCode == WAStatusCode.InvalidReportPath ? string.Format(exceptionMessage, result.SmartPartName) : exceptionMessage;

                            taskResultHTMLList.Add(exceptionMessageNew);
                        }
                    }
                    // A group whose list is empty gets no htmlList entry, so its sections are
                    // skipped below instead of indexed.
                    if (taskResultHTMLList != null && taskResultHTMLList.Count > 0)
                    {
                        htmlList.Add(task.Key, taskResultHTMLList);

                    }
                }

                int baselineReportIndex = 0;
                int reviewReportIndex = 0;
                int traceabilityReportIndex = 0;
                int queryReportIndex = 0;
                // Rebuilds the caller's order: each section takes the next unused entry from its
                // group's list. With sections [Baseline, Review, Baseline] and lists baseline [b0,
                // b1], review [r0], the output is [b0, r0, b1]. This relies on the service
                // returning results in the order the group was sent. If a group returns fewer
                // results than sections, the index runs past the end and the catch below returns
                // the empty JsonResult.
                for (int i = 0; i < smartSectionCollection.Count; i++)
                {
                    var smartSection = smartSectionCollection[i];

                    if (smartSection.ComponentName == torneTo.Web.UI.Models.ComponentName.torneToWebBaseline.ToString())
                    {
                        if (htmlList.ContainsKey(torneTo.Web.UI.Models.ComponentName.torneToWebBaseline.ToString()))
                        {
                            allSmartSections.Add(htmlList[torneTo.Web.UI.Models.ComponentName.torneToWebBaseline.ToString()][baselineReportIndex++]);
                        }
                    }
                    else if (smartSection.ComponentName == torneTo.Web.UI.Models.ComponentName.torneToWebReviewManagement.ToString())
                    {
                        if (htmlList.ContainsKey(torneTo.Web.UI.Models.ComponentName.torneToWebReviewManagement.ToString()))
                            allSmartSections.Add(htmlList[torneTo.Web.UI.Models.ComponentName.torneToWebReviewManagement.ToString()][reviewReportIndex++]);
                    }
                    else if (smartSection.ComponentName == torneTo.Web.UI.Models.ComponentName.torneToWebTraceability.ToString())
                    {
                        if (htmlList.ContainsKey(torneTo.Web.UI.Models.ComponentName.torneToWebTraceability.ToString()))
                            allSmartSections.Add(htmlList[torneTo.Web.UI.Models.ComponentName.torneToWebTraceability.ToString()][traceabilityReportIndex++]);
                    }
                    else if (smartSection.ComponentName == null)
                    {
                        if (htmlList.ContainsKey("torneToWebTfsQueries"))
                            allSmartSections.Add(htmlList["torneToWebTfsQueries"][queryReportIndex++]);
                    }
                }

                // Get the images if exists to avoid that they are lost when scrolling.
                for (int i = 0; i < allSmartSections.Count; i++)
                {
                    var htmlString = allSmartSections[i];
                    ExtractAndReplaceImagePathFromHtmlString(ref htmlString, true);
                    allSmartSections[i] = htmlString;
                }

                jsonResult = Json(allSmartSections, JsonRequestBehavior.AllowGet);
                // The HTML for many sections can exceed the serializer's default size limit, so
                // the limit is raised to the maximum.
                jsonResult.MaxJsonLength = int.MaxValue;
                DebugLogger.LogDebug("ReportingController.GetSmartSectionsHtmlFromTask() : END");
            }
            catch (Exception exGeneral)
            {
                DebugLogger.LogError(exGeneral);
                DebugLogger.LogDebug("ReportingController.GetSmartSectionsHtmlFromTask() : END");
            }
            return jsonResult;
        }

        /// <summary>
        /// Returns the View of Reporting
        /// </summary>
        /// <returns>Reporting View</returns>
        public ActionResult Reporting()
        {
            // Each visit is recorded as an Application Insights event before the feature check, so
            // denied visits are counted too.
            MvcApplication.AppInsights.TrackEvent("Advance Reporting", new Dictionary<string, string> { { "Module", "Advance Reporting" } });
            // Offline configurations skip the license check; otherwise the license must list the
            // reporting feature or the user is redirected to the error page.
            if (!CommonUtility.HasConfigurationState(ConfigurationStateFields.Offline) && !AllowedFeatures.Contains("torneTo.Web.Reporting"))
            {
                DebugLogger.LogDebug("ReportingController.Reporting(): End");
                return RedirectToAction("ErrorExPartial", "ErrorPage", new { area = "", heading = "", param = "You are not authorized to access this feature." });

            }
            // The tab is marked only after the feature check passes.
            this.SelectedTab = CONST_REPORTING_TAB_STRING;
            return View();
        }

        /// <summary>
        /// Returns the Partial View of ReportingLeftPanel View.
        /// </summary>
        /// <returns>ReportingLeftPanel Partial View.</returns>
        public ActionResult ReportingLeftPanel()
        {
            var fileType = FileType.Reporting.ToString();
            ViewData["filetypes"] = fileType;
            ViewBag.New = true;
            // Both flags start false and stay false when any part of the license or settings chain
            // is missing.
            var isSideKickAIApplicableandApprovedByAdmin = false;
            var isCopilotApprovedByAdmin = false;
            if (LicenseInformation?.AllowedFeatures != null)
            {
                isSideKickAIApplicableandApprovedByAdmin = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsLite"));
            }
            if (isSideKickAIApplicableandApprovedByAdmin)
            {
                // Collection settings are fetched only when the license includes the Copilot lite
                // feature.
                var generalSettings = GetCollectionSettingsFromService(ProjectCollectionName, ProjectCollectionId);
                if (generalSettings != null && generalSettings.UserSettings != null && generalSettings.UserSettings.GeneralSettings != null)
                {
                    var generalSetting = generalSettings.UserSettings.GeneralSettings as GeneralSettings;
                    if (generalSetting != null)
                    {
                        // Looks for a config field named ApplyCopilotPermissions with a
                        // case-sensitive name comparison. Its Value must parse as a bool, so
                        // "True" or "false" work and anything else leaves the flag false.
                        var isCollectionSettingsUsingCopilot = generalSetting.PermissionsSettings?.ConfigField?.Find(cf => string.Compare(cf.Name, "ApplyCopilotPermissions", StringComparison.CurrentCulture) == 0);
                        if (isCollectionSettingsUsingCopilot != null)
                        {
                            if (bool.TryParse(isCollectionSettingsUsingCopilot.Value, out bool result))
                            {
                                isCopilotApprovedByAdmin = result;
                            }
                        }
                    }
                }
            }
            // Always set, false by default, so the view can read it without a null check.
            ViewBag.IsCopilotApprovedByAdmin = isCopilotApprovedByAdmin;

            return View();
        }

        /// <summary>
        /// Returns the Partial View of ReportingMainPanel.
        /// </summary>
        /// <returns>ReportingMainPanel Partial View.</returns>
        public ActionResult ReportingMainPanel()
        {
            return View();
        }

        /// <summary>
        /// Sets the Selected tab to Reporting
        /// </summary>
        public void SetSelectedTab()
        {
            this.SelectedTab = CONST_REPORTING_TAB_STRING;
        }

        public ActionResult AdvancedReportEditorPartialView()
        {
            return PartialView();
        }

        #endregion

        #region StartupReporting
        /// <summary>
        /// Returns the StartupReporting View.
        /// </summary>
        /// <returns>StartupReporting View</returns>
        public ActionResult StartupReporting()
        {
            return View();
        }
        #endregion StartupReporting
        #region IFileManagement Implementation
        /// <summary>
        /// Lets every file creation proceed; reporting adds no check before a file is created.
        /// </summary>
        public OperationResult BeforeCreateFile(string fileName, string fileType, string parentPath)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Adds a newly created file under its parent in the session tree so later reads of the
        /// tree include it; nothing happens when the tree isn't loaded yet.
        /// </summary>
        public OperationResult AfterCreateFile(torneTo.Web.Common.ScItem scFileItem, string fileType, string parentPath)
        {
            DebugLogger.LogDebug("ReportingController.AfterCreateFile() :: End");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            if (ReportingFolderAndFileCollection != null)
            {
                ReportingFolderAndFileCollection.AddScItemToParent(scFileItem, parentPath);
            }
            DebugLogger.LogDebug("ReportingController.AfterCreateFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// The get, edit, save, check-in and silent-update hooks below all report Success and
        /// change nothing.
        /// </summary>
        public OperationResult BeforeGetFile()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetFile()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeEditFile()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterEditFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeSaveFile()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterSaveFile()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeCheckInFile()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterCheckInFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeSilentFileUpdate()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterSilentFileUpdate()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Starts as Failed and stays so unless a tree is available, either already in session or
        /// produced by the background job whose id sits in Redis.
        /// </summary>
        public OperationResult BeforePopulateFolderExplorer()
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (!sessionValidate())
            {
                operationResult.Message = "Session is not found. You are attempting to access the requested endpoint without authentication or an active session.";
                return operationResult;
            }
            if (ReportingFolderAndFileCollection == null)
            {
                // A job id under this key means a background load was queued, so its result is
                // used instead of loading again.
                if (RedisHelper.KeyExist(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_REPORTING_JOB_ID))
                {
                    string jobId = RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_REPORTING_JOB_ID);
                    var jsonSerializerSettings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.All
                    };
                    // Only a Succeeded state loads the tree; any other outcome returns the Failed
                    // result and leaves Redis unchanged.
                    if (JobManager.WaitWhileSucceeded(jobId) == JobStates.Succeeded)
                    {
                        var allFolderExplorerHierachyCollection = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_REPORTING_JOB), jsonSerializerSettings);
                        ReportingFolderAndFileCollection = allFolderExplorerHierachyCollection;
                        // The payload entry is dropped once copied into session; the job id entry
                        // stays.
                        RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_REPORTING_JOB);
                        operationResult = new OperationResult(OperationStatusTypes.Success, allFolderExplorerHierachyCollection);
                    }
                    DebugLogger.LogDebug("ReportController.BeforePopulateFolderExplorer() :: End");
                    return operationResult;
                }
            }
            else
                operationResult = new OperationResult(OperationStatusTypes.Success, ReportingFolderAndFileCollection);

            // Reached with Failed when session has no tree and Redis has no job id entry.
            return operationResult;
        }

        /// <summary>
        /// Stores the tree the explorer built; a null tree leaves session untouched and reports
        /// Failed.
        /// </summary>
        public OperationResult AfterPopulateFolderExplorer(ScItemCollection scItemCollection)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (scItemCollection != null)
            {
                ReportingFolderAndFileCollection = scItemCollection;
                operationResult = new OperationResult(OperationStatusTypes.Success);
            }
            return operationResult;
        }

        public OperationResult BeforePopulateDraftExplorer()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterPopulateDraftExplorer()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Both discard-checkout hooks report Failed rather than Success.
        /// </summary>
        public OperationResult BeforeDiscardCheckout()
        {
            return new OperationResult(OperationStatusTypes.Failed);
        }

        public OperationResult AfterDiscardCheckout(string serverPath, ScItemStatus scItemStatus)
        {
            return new OperationResult(OperationStatusTypes.Failed);
        }

        /// <summary>
        /// Looks up cached files for the current server and project. The outer key is TfsServerURL
        /// + "/" + ProjectCollectionName; the inner key is ProjectUri followed by TeamName when one
        /// is set. When either key is missing, an empty collection comes back; otherwise
        /// GetFileCollection filters the entry with "All".
        /// </summary>
        public ScItemCollection FilesAndFolderCollection
        {
            get
            {
                var tfsserver = TfsServerURL + "/" + ProjectCollectionName + "";
                var projectname = ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName);
                // When the cache has no entry for this server or project, a
                // FileManagementController is created but not used, and an empty collection is
                // returned.
                if (AllReportingFilesinfo == null || !AllReportingFilesinfo.ContainsKey(tfsserver) || !AllReportingFilesinfo[tfsserver].ContainsKey(projectname))
                {
                    FileManagementController fileManagementController = new FileManagementController();
                    fileManagementController.ControllerContext = this.ControllerContext;
                }

                var fileandcollection = AllReportingFilesinfo;
                if (fileandcollection != null && fileandcollection.ContainsKey(tfsserver) && fileandcollection[tfsserver].ContainsKey(projectname))
                    return GetFileCollection(fileandcollection[tfsserver][projectname], "All");
                return new ScItemCollection();
            }
        }

        public OperationResult BeforeAddNewFolder()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Adds the new folder under folderServerPath in the session tree when the tree is loaded;
        /// Success is returned either way.
        /// </summary>
        public OperationResult AfterAddNewFolder(ScItem folder, string folderServerPath, ScItemType type)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            if (ReportingFolderAndFileCollection != null)
            {
                ReportingFolderAndFileCollection.AddScItemToParent(folder, folderServerPath);
            }
            return operationResult;
        }

        /// <summary>
        /// Passes the template content through unchanged as the result's data.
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
        /// Reports Success without removing anything.
        /// </summary>
        public OperationResult DeleteScItemFromSession(string workItemId)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// This method detects a copy or move operation for the virrtual path explorer tfs
        /// </summary>
        /// <returns>The operation result.</returns>
        public OperationResult AfterCopyCompleted(string data, string result)
        {
            DebugLogger.LogDebug("ReportingController.AfterCopyCompleted() :: Start");

            // Information is the default result; the copy helper's result replaces it, and an
            // exception turns it into Information carrying the request data and the exception
            // message.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Information);

            try
            {
                var allReportingFolderAndFileCollection = ReportingFolderAndFileCollection;
                operationResult = AfterCopyOperationCommpleted(data, result, SESSION_ALL_REPORTING_FILES, allReportingFolderAndFileCollection);
                // Assigned back through the setter so changes the helper made to the tree are
                // stored in session.
                ReportingFolderAndFileCollection = allReportingFolderAndFileCollection;
            }
            catch (Exception ex)
            {
                var jsonData = Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Information, jsonData) { Message = ex.Message };
            }

            DebugLogger.LogDebug("ReportingController.AfterCopyCompleted() :: End");
            return operationResult;
        }

        public OperationResult GetBlankTemplateFileContent()
        {
            // An empty JSON object serves as the blank template content.
            string blankTemplateFileContent = "{}";//not avaidable for Advanced Reporting 
            return new OperationResult(OperationStatusTypes.Success, blankTemplateFileContent);
        }

        #endregion IFileManagement Implementation

        #region ISearchableComponent Implementation
        /// <summary>
        /// Searches the session tree by item name and returns at most ten hits. When session has no
        /// tree, it is loaded first, either directly or from a finished background job.
        /// </summary>
        public async Task<SearchItemCollection> SearchByTitle(string searchItem, string searchableComponemtName)
        {
            DebugLogger.LogDebug("ReportingController.SearchByTitle() :: Start");
            SearchItemCollection searchItemCollection = new SearchItemCollection();
            List<SearchItem> similarSearchItemsCollection = new List<SearchItem>();
            List<SearchItem> containsingSearchItemsCollection = new List<SearchItem>();
            List<SearchItem> startsWithSearchItemsCollection = new List<SearchItem>();

            try
            {
                if (ReportingFolderAndFileCollection == null)
                {
                    // With no queued job the tree is loaded synchronously into session; with one,
                    // its Redis result is used once the job has succeeded.
                    if (!RedisHelper.KeyExist(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_REPORTING_JOB_ID))
                        GetReportingFilesAndFolder();
                    else
                    {
                        ScItemCollection allFolderExplorerHierachyCollection = null;
                        if (JobManager.WaitWhileSucceeded(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_REPORTING_JOB_ID)) == JobStates.Succeeded)
                        {
                            var jsonSerializerSettings = new JsonSerializerSettings
                            {
                                TypeNameHandling = TypeNameHandling.All
                            };
                            allFolderExplorerHierachyCollection = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_REPORTING_JOB), jsonSerializerSettings);
                            RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_REPORTING_JOB_ID);
                        }
                        // A failed or empty job result leaves session untouched; the check below
                        // then finds no tree and no hits are returned.
                        if (allFolderExplorerHierachyCollection == null)
                            allFolderExplorerHierachyCollection = new ScItemCollection();
                        else
                            ReportingFolderAndFileCollection = allFolderExplorerHierachyCollection;
                    }
                }

                if (ReportingFolderAndFileCollection != null)
                {
                    var items = ReportingFolderAndFileCollection.GetFlatCollection();
                    foreach (ScItem reportingScItem in items)
                    {
                        // Matching is case-insensitive in three tiers (equal name, then
                        // starts-with, then contains), and each item lands in the first tier it
                        // fits. Searching "sales" puts "Sales" in the first tier, "Sales Q1" in
                        // the second and "Q1 Sales" in the third.
                        if (string.Equals(reportingScItem.Name, searchItem, StringComparison.CurrentCultureIgnoreCase))
                            similarSearchItemsCollection.Add(GetSearchItem(reportingScItem, searchableComponemtName));
                        else if (reportingScItem.Name.ToLower().StartsWith(searchItem.ToLower()))
                            startsWithSearchItemsCollection.Add(GetSearchItem(reportingScItem, searchableComponemtName));
                        else if (reportingScItem.Name.ToLower().Contains(searchItem.ToLower()))
                            containsingSearchItemsCollection.Add(GetSearchItem(reportingScItem, searchableComponemtName));

                        // Stops scanning after the tenth hit across all tiers.
                        if (similarSearchItemsCollection.Count + startsWithSearchItemsCollection.Count + containsingSearchItemsCollection.Count > 9)
                            break;
                    }
                    // Output order is exact matches, then contains matches, then starts-with
                    // matches; the last two lists are reversed, so within each of them later-found
                    // items come first.
                    startsWithSearchItemsCollection.Reverse();
                    containsingSearchItemsCollection.Reverse();
                    var reportingSearchItemCollection = new SearchItemCollection();
                    reportingSearchItemCollection.AddRange(similarSearchItemsCollection);
                    reportingSearchItemCollection.AddRange(containsingSearchItemsCollection);
                    reportingSearchItemCollection.AddRange(startsWithSearchItemsCollection);
                    searchItemCollection.AddRange(reportingSearchItemCollection);
                }
            }
            catch (Exception exception)
            {
                // A null search term or item name throws inside the loop; the error is logged and
                // an empty collection is returned, because hits are copied into the result only
                // after the loop.
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogDebug("ReportingController.SearchByTitle() :: End");
            return searchItemCollection;
        }
        #endregion ISearchableComponent Implementation

        #region ICountableComponent Implementation
        /// <summary>
        /// Meant to be polled. The first call with no tree queues the background load and answers
        /// IsPending. Later calls answer IsPending until the job has succeeded; then the tree is
        /// moved into session and counted.
        /// </summary>
        public async Task<CountableComponentResult> GetItemsCount(string fileType)
        {
            DebugLogger.LogDebug("ReportingController.GetItemsCount(): Start");
            ScItemCollection scItemCollection = new ScItemCollection();
            // The job lambda captures this local copy, so the background job saves its result
            // under the token key of this request.
            var tokenKey = TokenKey;
            if (ReportingFolderAndFileCollection == null)
            {
                if (RedisHelper.KeyExist(TokenKey + " : GetAllFolderExplorerHierarchyReportingJobId").Equals(false))
                {
                    // JobManager.Add returns the id that later calls use to check the job's state.
                    var jobId = JobManager.Add(() => GetAllFolderExplorerHierarchyJob(tokenKey), null);
                    // The job id is kept for 24 hours, the same lifetime the job gives its payload
                    // entry.
                    RedisHelper.SaveInCache(tokenKey + " : GetAllFolderExplorerHierarchyReportingJobId", jobId, TimeSpan.FromHours(24));
                    DebugLogger.LogDebug("ReportingController.GetItemsCount(): End");
                    return new CountableComponentResult() { IsPending = true };
                }
                else
                {
                    try
                    {
                        // Only Succeeded ends the wait; any other state, failure included, keeps
                        // answering IsPending.
                        if (JobManager.GetJobState(RedisHelper.LoadFromCache(TokenKey + " : GetAllFolderExplorerHierarchyReportingJobId")) == JobStates.Succeeded)
                        {
                            var jsonSerializerSettings = new JsonSerializerSettings
                            {
                                TypeNameHandling = TypeNameHandling.All
                            };
                            // Deserialized with the same type-name setting the job used when
                            // saving.
                            var allFolderExplorerHierachyCollection = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(tokenKey + " : GetAllFolderExplorerHierarchyReportingJob"), jsonSerializerSettings);
                            this.ReportingFolderAndFileCollection = allFolderExplorerHierachyCollection;
                            //Remove the Cache keys as it will take space in Cache.
                            RedisHelper.RemoveFromCache(TokenKey + " : GetAllFolderExplorerHierarchyReportingJobId");
                            RedisHelper.RemoveFromCache(TokenKey + " : GetAllFolderExplorerHierarchyReportingJob");

                            // GetFileCollection filters by fileType; a null return counts as zero.
                            scItemCollection = GetFileCollection(allFolderExplorerHierachyCollection, fileType);
                            if (scItemCollection == null)
                                scItemCollection = new ScItemCollection();
                            DebugLogger.LogDebug("ReportingController.GetItemsCount(): End");
                            return new CountableComponentResult() { Count = scItemCollection.Count, IsPending = false };
                        }
                        else
                        {
                            DebugLogger.LogDebug("ReportingController.GetItemsCount(): End");
                            return new CountableComponentResult() { IsPending = true };
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged at debug level and answered as not pending with no
                        // count set, so the caller stops waiting.
                        DebugLogger.LogDebug(ex);
                        DebugLogger.LogDebug("ReportingController.GetItemsCount(): End");
                        return new CountableComponentResult() { IsPending = false };
                    }
                }
            }
            else
            {
                //Remove the Cache keys as it will take space in Cache.
                if (RedisHelper.KeyExist(TokenKey + " : GetAllFolderExplorerHierarchyReportingJobId"))
                {
                    RedisHelper.RemoveFromCache(TokenKey + " : GetAllFolderExplorerHierarchyReportingJobId");
                    RedisHelper.RemoveFromCache(TokenKey + " : GetAllFolderExplorerHierarchyReportingJob");
                }
                // With the tree already in session no job is needed; GetFileCollection filters it
                // by fileType for the count.
                scItemCollection = this.ReportingFolderAndFileCollection;
                scItemCollection = GetFileCollection(scItemCollection, fileType);
                DebugLogger.LogDebug("ReportingController.GetItemsCount(): End");
                return new CountableComponentResult() { Count = scItemCollection.Count, IsPending = false };
            }
        }
        #endregion ICountableComponent Implementation

        #region IJobManagement Implementation
        /// <summary>
        /// Runs the rename, delete or move request through the base helpers before the job starts.
        /// Any other operation name returns Information untouched, and an exception is logged and
        /// also returns Information.
        /// </summary>
        public OperationResult BeforeStartJob(string data, string operation)
        {
            DebugLogger.LogDebug("ReportingController.BeforeJobOperation(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Information);
            try
            {
                // Operation names are matched exactly and case-sensitively.
                if (operation == "Rename")
                    operationResult = Rename(data);
                else if (operation == "Delete")
                    operationResult = Delete(data);
                else if (operation == "Move")
                    operationResult = MoveItem(data);
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }
            DebugLogger.LogDebug("ReportingController.BeforeJobOperation(): End");
            return operationResult;
        }

        /// <summary>
        /// Applies a finished job's result to the session tree with the helper for the operation,
        /// then assigns the tree back so the change is stored.
        /// </summary>
        public OperationResult AfterJob(string data, string result, string operation, string serviceOperationJobGuid, string clientData)
        {
            DebugLogger.LogDebug("ReportingController.AfterJob(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Information);
            try
            {
                var allReportingFolderAndFileCollection = ReportingFolderAndFileCollection;
                if (operation == "Rename")
                    operationResult = AfterRenameOperation(data, result, SESSION_REPORTING_FOLDER_FILE_COLLECTION_DICTIONARY, allReportingFolderAndFileCollection);
                else if (operation == "Delete")
                    operationResult = AfterDeleteOperation(data, result, SESSION_REPORTING_FOLDER_FILE_COLLECTION_DICTIONARY, allReportingFolderAndFileCollection);
                else if (operation == "Move")
                    operationResult = AfterMoveOperation(data, result, SESSION_REPORTING_FOLDER_FILE_COLLECTION_DICTIONARY, allReportingFolderAndFileCollection);
                // Runs even for an unknown operation name, in which case the tree is written back
                // unchanged.
                ReportingFolderAndFileCollection = allReportingFolderAndFileCollection;
            }
            catch (Exception ex)
            {
                var jsonData = Json(data);
                operationResult = new OperationResult(OperationStatusTypes.Information, jsonData) { Message = ex.Message };
            }
            DebugLogger.LogDebug("ReportingController.AfterJob(): End");
            return operationResult;
        }

        /// <summary>
        /// Rolls back session-tree changes when a job fails, and returns the job data as JSON for
        /// the client.
        /// </summary>
        public OperationResult JobError(string data, string operation)
        {
            DebugLogger.LogDebug("ReportingController.JobError(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Information);
            try
            {
                if (operation == "Rename")
                {
                    // Rename job data supplies the item's RelServerPath together with OldValue and
                    // NewValue.
                    var jobData = JsonConvert.DeserializeObject<RenameJobData>(data);
                    var allReportingFolderAndFileCollection = ReportingFolderAndFileCollection;
                    if (allReportingFolderAndFileCollection != null)
                    {
                        var scItem = GetScItemByRelServerPath(jobData.RelServerPath, allReportingFolderAndFileCollection);
                        if (scItem != null)
                        {
                            // Restores the old name and swaps the new name for the old one in the
                            // path: with path "/Reports/New.rpt", NewValue "New.rpt" and OldValue
                            // "Old.rpt", the path becomes "/Reports/Old.rpt". Replace changes
                            // every occurrence in the path.
                            scItem.Name = jobData.OldValue;
                            scItem.RelServerPath = scItem.RelServerPath.Replace(jobData.NewValue, jobData.OldValue);
                            ReportingFolderAndFileCollection = allReportingFolderAndFileCollection;
                        }
                    }
                    string jsondata = JsonConvert.SerializeObject(jobData);
                    var jsonResult = Json(jsondata);
                    operationResult = new OperationResult(OperationStatusTypes.Information, jsonResult);
                }
                else if (operation == "Delete")
                {
                    // A failed delete changes nothing in session; the data is only echoed back.
                    var jobData = JsonConvert.DeserializeObject<DeleteJobData>(data);
                    string jsondata = JsonConvert.SerializeObject(jobData);
                    var jsonResult = Json(jsondata);
                    operationResult = new OperationResult(OperationStatusTypes.Information, jsonResult);
                }
                if (operation == "Move")
                {
                    var jobData = JsonConvert.DeserializeObject<MoveJobResult>(data);
                    var allReportingFoldersAndFileCollection = ReportingFolderAndFileCollection;
                    if (allReportingFoldersAndFileCollection != null)
                    {
                        // The item is found by its old path, and any part of its path equal to the
                        // new path is put back to the old path.
                        var scItem = GetScItemByRelServerPath(jobData.OldRelServerPath, allReportingFoldersAndFileCollection);
                        if (scItem != null)
                        {
                            scItem.RelServerPath = scItem.RelServerPath.Replace(jobData.RelServerPath, jobData.OldRelServerPath);
                            ReportingFolderAndFileCollection = allReportingFoldersAndFileCollection;
                        }
                    }
                    string jsondata = JsonConvert.SerializeObject(jobData);
                    var jsonResult = Json(jsondata);
                    operationResult = new OperationResult(OperationStatusTypes.Information, jsonResult);
                }
            }
            catch (Exception) { }
            DebugLogger.LogDebug("ReportingController.JobError(): End");
            return operationResult;
        }

        #endregion IJobManagement Implementation

        /// <summary>
        /// Gets the list of Reviews available in the current Review Management Tab.
        /// </summary>
        /// <returns>A JSON result containing an array of Reviews.</returns>
        public ActionResult GetReviewsFromReviewManagement(string reviewType)
        {
            // Borrows the review management controller to build the review list; it shares this
            // ControllerContext, so it reads the same request and session.
            DebugLogger.LogDebug("ReportingController.GetReviewsFromReviewManagement(): START");
            JsonResult jsonResult = null;
            try
            {
                torneTo.Web.UI.Areas.ReviewMngt.Controllers.ReviewMngtController rmController = new torneTo.Web.UI.Areas.ReviewMngt.Controllers.ReviewMngtController();
                rmController.ControllerContext = ControllerContext;
                // The cast expects a JsonResult; any other result type throws, is logged, and the
                // action returns null.
                jsonResult = (JsonResult)rmController.GetAllReviewsForJqxDropDownWidget("", false, ComboTreeTypes.EjTreeGrid);
            }
            catch (Exception exGeneral)
            {
                // Logs the inner exception when there is one, otherwise the exception itself.
                DebugLogger.LogError(exGeneral != null && exGeneral.InnerException != null ? exGeneral.InnerException : exGeneral);
            }
            DebugLogger.LogDebug("ReportingController.GetReviewsFromReviewManagement(): END");
            return jsonResult;
        }
    }
}
