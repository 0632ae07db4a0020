using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi.Patch;
using System.Web.Mvc;
using torneTo.Web.UI.Models.Interfaces;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Configuration = torneTo.Web.Common.Configuration;
using System.Security.Principal;
using JobAction = WindowsAzure.ServiceBus.Messages.JobAction;
using System.Web.Configuration;
using Newtonsoft.Json;
using System.Configuration;
using IjnRequestContext = Microsoft.IJobNotification.WebApi.RequestContext;
using IjnWebApiClient = Microsoft.IJobNotification.WebApi.DefaultIJobNotificationWebApiClient;

namespace torneTo.Web.UI.Controllers
{
    public partial class VSOTorneTo4TFSController : BaseController, ISmartReportGenerator, ICopyWorkItem, IWIManagment, IJobManagement, ICopyTestPlan
    {
        /// <summary>
        /// Builds the spreadsheet report from a saved query held in the settings. When a
        /// ConfigurationState is raised, the cached sign-in is erased before the exception is
        /// rethrown.
        /// </summary>
        private async Task<ExportFileResult> GetSmartReportDataByQueryText(Dictionary<string, string> settings, string tokenKey, bool getHtml, float timeZoneOffset, LicenseInfo licInfo)
        {
            try
            {
                var query = Serialization.DeserializeObject<Query>(settings[torneToReportSerializationConstants.Query_Report_Template_Setting]);

                var executer = TFSUtilities.GetInstance(tokenKey).GetTaskExecuter(query, TFSUtilities.ProxyServerAddress);
                var queryTask = TFSUtilities.GetInstance(tokenKey).ExcuteQueryWithTimeLimit(executer);
                var executeTask = Task.WhenAny(queryTask, Task.Delay(TimeSpan.FromMinutes(7)));
                var result = await executeTask;
                // Task.WhenAny returns the finished task without throwing, so a faulted query must
                // be rethrown here. The rethrown value is the AggregateException, not the inner
                // error.
                if (result.IsFaulted && result.Exception != null) throw result.Exception;
                // Reached either when the seven-minute delay wins the race or when the query task
                // ended cancelled. The query task is not stopped by this, it is only abandoned.
                if (result != queryTask || result.IsCanceled || result.Status == TaskStatus.Canceled)
                {
                    throw new Exception(@"Connectivity to VSO is too slow, failed to retrieve work items, please try again later, if the issue persists contact support");
                }
                var workItems = queryTask.Result.WorkItems;
                // Area paths are separated by semicolons. Empty entries are kept, so an empty
                // setting gives one empty path.
                var areaPaths = settings[QueryInputForms.TFS_Area_Path]
                   .Split(';')
                   .ToList();

                // Only the fields the report needs are fetched: the closed, created and changed
                // dates, any user-settings field, and any field whose reference name matches a
                // settings key, ignoring case. A field with an empty reference name passes only
                // through the first five tests.
                var askingForMyFields = query.Fields.Where(p => p.ReferenceName.Equals(ClosedDate, StringComparison.InvariantCultureIgnoreCase)
                                                      || p.ReferenceName.Equals(WorkItemClosedDate, StringComparison.InvariantCultureIgnoreCase)
                                                      || p.ReferenceName.Equals(SystemCreatedDate, StringComparison.InvariantCultureIgnoreCase)
                                                      || p.ReferenceName.Equals(SystemChangedDate, StringComparison.InvariantCultureIgnoreCase)
                                                      || p.ReferenceName.StartsWith(ReferenceUserSettings, StringComparison.InvariantCultureIgnoreCase)
                                                      ||
                                                      (!string.IsNullOrEmpty(p.ReferenceName) && settings.Any(a => a.Key.EqualsIgnoreCase(p.ReferenceName))))
                                              .ToArray();

                // Starts as an empty array so the variable has a value before the guarded call
                // assigns it.
                var rows = (new List<Dictionary<string, string>>()).ToArray();

                try
                {
                    rows = TFSUtilities.GetInstance(tokenKey).GetWorkItemData(workItems, askingForMyFields, areaPaths);
                }
                catch (Exception ex)
                {
                    // Any failure while reading field values is wrapped, and the original is kept
                    // as the inner exception.
                    throw new Exception(@"Failed to get work items data, please contact Support. Task 272242.", ex);
                }

                var file = SmartReport.GenerateReport(rows, "", settings, workItems, query, OxmlWorkBookReadWrite.CreateInstance(TFSUtilities.GetInstance(tokenKey).Client), TFSUtilities.GetInstance(tokenKey), User.Identity.Name, timeZoneOffset, licInfo);

                return new ExportFileResult(file, "SmartReport.xlsx")
                {
                    HtmlReport = getHtml
                };
            }
            catch (ConfigurationState cs)
            {
                string userToken = null;

                if (HttpContext != null) //will be nulled when using unit tests
                {
                    // A new configuration state takes the token only from the query string.
                    // Otherwise the cookie is preferred and the query string is the fallback. With
                    // no HttpContext the token stays null and is still passed to Erase.
                    userToken = (cs.IsNewState)
                        ? Request.QueryString["authtoken"]
                        : HttpContext.Request.Cookies["AuthToken"]?.Value ??
                          Request.QueryString["authtoken"];
                }

                TFSUtilities.Erase(userToken);
                // The ConfigurationState is rethrown unchanged after the stored sign-in is
                // cleared, so the caller still sees the configuration change.
                throw;
            }
        }

        /// <summary>
        /// Builds the spreadsheet report from an explicit list of item numbers. It uses the same
        /// sign-in clearing as the query-based report.
        /// </summary>
        private async Task<ExportFileResult> GetSmartReportDataByWorkItemIds(Dictionary<string, string> settings, string tokenKey, bool isGetHtml, float timeZoneOffset, LicenseInfo licInfo)
        {
            try
            {
                var areaPaths = settings[QueryInputForms.TFS_Area_Path]
                    .Split(';')
                    .ToList();

                var askingForMyFields = SmartReport.GetAskingForMyFields(settings);

                // Item numbers are separated by semicolons, and empty entries are skipped so a
                // trailing separator is allowed. Any other non-numeric entry makes int.Parse throw
                // a FormatException, which is not caught here.
                var wiIds = settings["templatetextbox19"]
                    .Split(';')
                    .Where(a => !string.IsNullOrEmpty(a))
                    .Select(int.Parse)
                    .ToArray();

                int totalWorkItems = wiIds.Length;

                GetWorkItemsExpandEnum wiExpand = GetWorkItemsExpandEnum.Relations;
                var workItems = new List<WorkItem>();
                // Items are requested with their relations in chunks, and the chunks are flattened
                // into one list in the order they arrive.
                var workItemsInChunks = TFSUtilities.GetInstance(tokenKey).GetWorkItemsInChunks(wiIds, wiExpand);

                foreach (var chunkItems in workItemsInChunks)
                {
                    workItems.AddRange(chunkItems);
                }

                var file = SmartReport.GenerateReport(workItems, "", settings, OxmlWorkBookReadWrite.CreateInstance(TFSUtilities.GetInstance(tokenKey).Client), TFSUtilities.GetInstance(tokenKey), User.Identity.Name, timeZoneOffset, licInfo);

                return new ExportFileResult(file, "SmartReport.xlsx")
                {
                    HtmlReport = isGetHtml
                };

            }
            catch (ConfigurationState cs)
            {
                string userToken = null;
                if (HttpContext != null) //will be nulled when using unit tests
                {
                    userToken = (cs.IsNewState)
                        ? Request.QueryString["authtoken"]
                        : HttpContext.Request.Cookies["AuthToken"]?.Value ??
                          Request.QueryString["authtoken"];
                }
                TFSUtilities.Erase(userToken);
                throw;
            }
        }

        public ActionResult EmbedOMInstructions()
        {
            return View();
        }
        public ActionResult SignOutInstructions()
        {
            return View();
        }
        public ActionResult LoginPageDialog(string loginDialogContributerId)
        {
            // Trim throws if the contributor id is missing from the request.
            ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();
            return View();
        }
        public ActionResult ImpactAnalyzerContextMenuItem(string impactAnalyzerCtxContributionId, string impactAnalyzerDialogId, string impactAnalyzerSubHubId, string loginDialogContributerId)
        {
            ViewBag.impactAnalyzerCtxContributionId = impactAnalyzerCtxContributionId;
            ViewBag.loginDialogContributerId = loginDialogContributerId;
            ViewBag.impactAnalyzerDialogId = impactAnalyzerDialogId;
            ViewBag.impactAnalyzerSubHubId = impactAnalyzerSubHubId;
            // Throws if the ConfigurationStateFields app setting is absent. The value is
            // lower-cased for the view.
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();

            MvcApplication.AppInsights.TrackEvent("Open Impact Analyzer", new Dictionary<string, string>
            {
                { "Module", "EXT Impact Analyzer" }
            });
            return View();
        }

        public ActionResult ImpactAnalyzerDialog(string impactAnalyzerDialogId)
        {
            ViewBag.ImpactAnalyzerWorkItemDialogId = impactAnalyzerDialogId;
            ViewBag.UiGuid = GetCurrentUiGuid(true);

            if (!Request.Headers.AllKeys.Contains(UI_GUID))
            {
                // Adds the UI GUID header only when the request does not already carry one, so an
                // existing value is never duplicated.
                Request.Headers.Add(UI_GUID, ViewBag.UiGuid);
            }

            return View();
        }

        public ActionResult LicenseActivationView(string licenseActivationContributerId, string adminHubId)
        {
            ViewBag.LicenseActivationContributerId = licenseActivationContributerId.Trim();
            ViewBag.AdminHubId = adminHubId;
            return View();
        }
        public ActionResult CompareWorkItemButton(string compareWiButtonId, string compareWiDialogId, string compareWiSubHubId, string loginDialogContributerId)
        {
            ViewBag.CompareWiButtonId = compareWiButtonId;
            ViewBag.CompareWiDialogId = compareWiDialogId;
            ViewBag.CompareWiSubHubId = compareWiSubHubId;
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();
            return View();
        }
    }
}
