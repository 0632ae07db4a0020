/*
 * Fills view state for three review dialogs and runs two smart report operations: an export and a
 * count. The three dialog actions copy element ids into ViewBag and read the lowercased
 * ConfigurationStateFields setting. Each also reads the review creation limit from configuration,
 * falling back to 10000. The export parses a JSON parameter map, adds isSkipTestCase and component
 * entries, then takes the query-text path or the work-item-id path; the count chooses between the
 * same two paths. Both wait on asynchronous helpers through .Result.
 */
using System;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Web;
using torneTo.Web.Common;
using Newtonsoft.Json;
using System.Linq;
using System.Xml.Serialization;
using System.Web.Configuration;
using System.Web.UI;
using torneTo.Web.UI.Models;
using System.Web.Script.Serialization;
using System.Configuration;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Areas.ReviewMngt.Controllers;
namespace torneTo.Web.UI.Controllers
{
    public partial class VSOTorneTo4TFSController : BaseController, ISmartReportGenerator, ICopyWorkItem, IWIManagment, IJobManagement, ICopyTestPlan
    {


        public ActionResult RequestReviewButton(string reviewButtonId, string reviewDialogId, string reviewSubHubId, string loginDialogContributerId)
        {
            ViewBag.ReviewButtonId = reviewButtonId;
            ViewBag.ReviewDialogId = reviewDialogId;
            ViewBag.ReviewSubHubId = reviewSubHubId;
            // AppSettings gives null for an absent key, so ConfigurationStateFields must be
            // configured or ToLower throws.
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            // loginDialogContributerId must be non-null, since it is trimmed without a check.
            ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();
            var review = new ReviewMngtController();
            // A new ReviewMngtController is built here just to read its tab identification, which
            // GetTabIdentificationString formats for the view.
            ViewBag.ExtensionPointIdentification = GetTabIdentificationString(review.GetTabIdentification());
            int iReviewLimit = 0;
            // A missing or non-numeric setting leaves TryParse false and the limit becomes 10000;
            // for example "250" gives 250, while "abc" gives 10000.
            if (!int.TryParse(ConfigurationManager.AppSettings["Review.Creation.Limit"], out iReviewLimit))
            {
                iReviewLimit = 10000;
            }
            ViewBag.ReviewWorkItemCreationLimit = iReviewLimit;

            MvcApplication.AppInsights.TrackEvent("New Review Management", new Dictionary<string, string>() { { "Module", "EXT Review Management" } });
            return View();
        }

        public ActionResult RequestReviewDialog(string reviewDialogId)
        {
            ViewBag.ReviewDialogId = reviewDialogId;
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            // GetCurrentUiGuid is called with true before the header check, so ViewBag always
            // receives a value.
            ViewBag.UiGuid = GetCurrentUiGuid(true);
            // The header is added only when absent, so a UI_GUID header already sent by the client
            // is kept and not given a second value.
            if (!Request.Headers.AllKeys.Contains(UI_GUID))
            {
                Request.Headers.Add(UI_GUID, ViewBag.UiGuid);
            }
            int iReviewLimit = 0;
            if (!int.TryParse(ConfigurationManager.AppSettings["Review.Creation.Limit"], out iReviewLimit))
            {
                iReviewLimit = 10000;
            }
            ViewBag.ReviewWorkItemCreationLimit = iReviewLimit;

            return View();
        }

        public ActionResult ReviewMacroDialog(string reviewDialogId)
        {
            ViewBag.ReviewDialogId = reviewDialogId;
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            // Same UI GUID handling as RequestReviewDialog: the view always gets a value, and an
            // existing header is left alone.
            ViewBag.UiGuid = GetCurrentUiGuid(true);
            if (!Request.Headers.AllKeys.Contains(UI_GUID))
            {
                Request.Headers.Add(UI_GUID, ViewBag.UiGuid);
            }
            int iReviewLimit = 0;
            if (!int.TryParse(ConfigurationManager.AppSettings["Review.Creation.Limit"], out iReviewLimit))
            {
                iReviewLimit = 10000;
            }
            ViewBag.ReviewWorkItemCreationLimit = iReviewLimit;
            return View();
        }

        public OperationResult GetSmartReportExportResult(String data, String component, String tokenKey, float timeZoneOffset, string parameters,
            bool isGetHtml = false, bool isAllowedTestApiWork = false, LicenseInfo licInfo = null)
        {
            DebugLogger.LogStart("TorneTo4TFSController", "GetHtml");
            MvcApplication.AppInsights.TrackEvent("Generate Smart Report", new Dictionary<string, string>() { { "Module", "EXT Smart Report" } });
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            JavaScriptSerializer ser = new JavaScriptSerializer();
            // data must be a JSON object of string values; Add throws if it already holds an
            // isSkipTestCase or component key.
            Dictionary<string, string> dictParameters = ser.Deserialize<Dictionary<string, string>>(data);

            if (!string.IsNullOrEmpty(component))
            {
                // Only the test plan smart report component sets isSkipTestCase to true; any other
                // component, or none, gets false.
                if (component == ComponentName.torneToVstsTestPlanSmartReport.ToString())
                {
                    dictParameters.Add("isSkipTestCase", "true");
                }
                else
                {
                    dictParameters.Add("isSkipTestCase", "false");
                }
            }
            else
            {
                dictParameters.Add("isSkipTestCase", "false");
            }
            // The component entry is added even when component is null or empty.
            dictParameters.Add("component", component);

            String html = String.Empty;
            ExportFileResult reportResult;
            // The isQueryText key must be present or the indexer throws; the match ignores case,
            // so "True" selects the query text path.
            if (!string.IsNullOrEmpty(dictParameters["isQueryText"]) &&
                    dictParameters["isQueryText"].ToLower() == "true")
            {
                // .Result blocks the request thread until the report data is built.
                reportResult = GetSmartReportDataByQueryText(dictParameters, tokenKey, isGetHtml, timeZoneOffset, licInfo).Result;
            }
            else
            {
                reportResult = GetSmartReportDataByWorkItemIds(licInfo, tokenKey, dictParameters, isGetHtml, timeZoneOffset).Result;
            }
            // When mLastExceptionOccured is set, the result stays Failed with the reported
            // exception message; otherwise the export result is wrapped as Success.
            if (string.IsNullOrEmpty(html) && mLastExceptionOccured != null)
            {
                var errorMsg = ExceptionHelper.ReportException(mLastExceptionOccured);
                result.Message = errorMsg;
            }
            else
            {
                result = new OperationResult(OperationStatusTypes.Success, reportResult);
            }
            DebugLogger.LogEnd("VSOTorneTo4TFSController", "GetHtml");
            return result;
        }

        /// <summary>
        /// Get the count of the query base on the work item direct link
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public OperationResult GetSmartReportCount(String data, String component)
        {
            DebugLogger.LogStart("VSOTorneTo4TFSController", "GetSmartReportCount");
            List<int> workitemIds = new List<int>();
            JavaScriptSerializer ser = new JavaScriptSerializer();
            Dictionary<string, string> dictParameters = ser.Deserialize<Dictionary<string, string>>(data);
            int resultNumber = -1;
            // Convert.ToBoolean accepts "true" or "false" in any case, turns null into false, and
            // throws on other text. The two checks cover both values, so resultNumber is always
            // replaced.
            if (Convert.ToBoolean(dictParameters["isQueryText"]))
            {
                string queryText = dictParameters["wiql"];
                // The count uses the controller's TokenKey property rather than a token passed by
                // the caller.
                resultNumber = GetQueryCountForWIDirectLink(TokenKey, queryText).Result;
            }
            if (!Convert.ToBoolean(dictParameters["isQueryText"]))
            {
                // workitemIds holds a JSON array string such as "[12,34]", counted through the
                // id-list overload.
                workitemIds = JsonConvert.DeserializeObject<List<int>>(dictParameters["workitemIds"]);
                resultNumber = GetQueryCountForWIDirectLink(TokenKey, workitemIds).Result;
            }
            OperationResult result = new OperationResult(OperationStatusTypes.Success, resultNumber);
            DebugLogger.LogEnd("VSOTorneTo4TFSController", "GetSmartReportCount");
            return result;
        }
    }
}
