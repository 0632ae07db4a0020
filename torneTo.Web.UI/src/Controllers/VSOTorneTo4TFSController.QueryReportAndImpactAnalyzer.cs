/*
 * Serves the extension's report and dialog endpoints. The report method posts a WIQL query and
 * report settings to the remote project service and turns the reply into an ExportFileResult,
 * swallowing and logging any failure. The remaining actions render the extension's contribution
 * views: they copy the host-supplied contribution ids into ViewBag, and some also read the
 * configuration-state setting, record a telemetry event or make sure the UI GUID header is
 * present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using Microsoft.ApplicationInsights.DataContracts;
using System.Web.Mvc;
using torneTo.Web.UI.Models.Interfaces;
using System.Security.Principal;
using System.Web.Configuration;
using Newtonsoft.Json;
using System.Configuration;

namespace torneTo.Web.UI.Controllers
{
    public partial class VSOTorneTo4TFSController : BaseController, ISmartReportGenerator, ICopyWorkItem, IWIManagment, IJobManagement, ICopyTestPlan
    {
        /// <summary>
        /// Builds the smart report of the work items the WIQL in settings["wiql"] finds, through the
        /// project service, as the id-based report in piece .SmartReportByIds does. A failure is logged (the
        /// service's error details kept in mLastExceptionOccured) and an empty result is returned.
        /// </summary>
        private async Task<ExportFileResult> GetSmartReportDataByQueryText(Dictionary<string, string> settings, string tokenKey, bool getHtml, float timeZoneOffset, LicenseInfo licInfo)
        {
            LicenseInfo license = licInfo ?? LicenseInformation;
            // The flag is true only when a license, the passed one or else LicenseInformation,
            // lists this exact feature name (case-sensitive Equals); a null license or feature
            // list gives false.
            bool isAllowedTestApiWork = license?.AllowedFeatures != null && license.AllowedFeatures.Any(x => x.Equals("torneTo.Web.TestManagementAPI"));
            // Starting with an empty result means every failure path below returns an empty report
            // rather than null.
            ExportFileResult result = new ExportFileResult();
            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey ?? TokenKey);
                    // Two hours, since the service may build large reports before replying.
                    client.Timeout = new TimeSpan(2, 0, 0);
                    // Settings must hold reportPath, cssPath, workItemUrl, selectedRowsIds and
                    // wiql; a missing key throws and is caught below. The WIQL text goes as the
                    // JSON body and the rest as query parameters, with the booleans rendered as
                    // "True"/"False". The offset is formatted with the current culture. The call
                    // blocks through .Result.
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceAddress + "/Services/ProjectService.svc/workitem/smartreportbyquerystring?reportPath=" + WebUtility.UrlEncode(settings["reportPath"])
                        + "&cssPath=" + WebUtility.UrlEncode(settings["cssPath"]) + "&workItemUrl=" + WebUtility.UrlEncode(settings["workItemUrl"]) + "&getHtml=" + getHtml
                        + "&selectedRowsIds=" + WebUtility.UrlEncode(settings["selectedRowsIds"]) + "&isAllowedTestApiWork=" + isAllowedTestApiWork + "&tzoffset=" + WebUtility.UrlEncode(timeZoneOffset.ToString()), settings["wiql"]).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        result = await response.Content.ReadAsAsync<ExportFileResult>();
                    }
                    else
                    {
                        this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        // When the error body yields no details, EnsureSuccessStatusCode throws so
                        // the status itself is logged by the catch.
                        if (this.mLastExceptionOccured == null)
                            response.EnsureSuccessStatusCode();
                        else
                            DebugLogger.LogError(this.mLastExceptionOccured.Details);
                    }
                }
            }
            catch (Exception ex)
            {
                // The inner exception is preferred because .Result wraps request failures in an
                // AggregateException.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            return result;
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
            // Trim requires a non-null id; a null one throws before the view renders.
            ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();
            return View();
        }
        public ActionResult ImpactAnalyzerContextMenuItem(string impactAnalyzerCtxContributionId, string impactAnalyzerDialogId, string impactAnalyzerSubHubId, string loginDialogContributerId)
        {
            ViewBag.impactAnalyzerCtxContributionId = impactAnalyzerCtxContributionId;
            ViewBag.loginDialogContributerId = loginDialogContributerId;
            ViewBag.impactAnalyzerDialogId = impactAnalyzerDialogId;
            ViewBag.impactAnalyzerSubHubId = impactAnalyzerSubHubId;
            // Lowercased so the view can compare state names case-insensitively; the app setting
            // must exist or ToLower throws.
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();

            // Counts each opening of the analyzer under the "EXT Impact Analyzer" module in
            // Application Insights.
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

            // The header is added only if absent, so a GUID already sent by the client is kept,
            // and later code reading this request's headers finds the same value the view gets.
            if (!Request.Headers.AllKeys.Contains(UI_GUID))
            {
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
            // Same lowercased setting as the impact analyzer menu item, so both views see
            // identical state names.
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();
            return View();
        }
    }
}
