/*
 * Serves the MVC views for license activation, the smart report dialog and button, and the copy
 * test plan dialog and button. Each action fills ViewBag with what its view needs: the contributor
 * ids passed in and the lowercased "ConfigurationStateFields" app setting. It then returns the
 * view named after the action, or a named partial view. The smart report actions work out a
 * test-API flag from the license's allowed features. The two dialog actions fetch the current UI
 * guid and copy it into the request headers when it is missing there, and the two button actions
 * send an Application Insights event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using HtmlAgilityPack;
using torneTo.Web.UI;
using System.IO.Compression;
using torneTo.Web.UI.Controllers;
using System.Web.UI.WebControls;
using System.Web.Configuration;

namespace torneTo.Web.UI.Controllers
{
    public partial class VSOTorneTo4TFSController : BaseController, ISmartReportGenerator, ICopyWorkItem, IWIManagment, IJobManagement, ICopyTestPlan
    {
        public ActionResult LicenseActivationDialog()
        {
            DebugLogger.LogDebug("UserController.VSOTorneTo4TFSController-LicenseActivationDialog() : Start");
            DebugLogger.LogDebug("UserController.VSOTorneTo4TFSController-LicenseActivationDialog() : End");
            return View();
        }

        /// <summary>
        /// productDefined is passed to the partial view unchanged.
        /// </summary>
        public ActionResult LicenseActivationPartialView(bool productDefined)
        {
            DebugLogger.LogDebug("UserController.VSOTorneTo4TFSController-LicenseActivationPartialView() : Start");
            ViewBag.ProductDefined = productDefined;
            // The app setting must exist, because a missing key makes ToLower run on null and the
            // action throws.
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            DebugLogger.LogDebug("UserController.VSOTorneTo4TFSController-LicenseActivationPartialView() : End");
            return PartialView("LicenseActivationPartialView");
        }


        #region SmartReportDialog 

        public ActionResult SmartReportDialogView(string smartReportDialogContributerId)
        {
            DebugLogger.LogDebug("BaseController.VSOTorneTo4TFSController-SmartReportDialogView() : Start");
            var isTestApiWork = false;
            // If LicenseInformation or its AllowedFeatures is null, the flag stays false.
            // Otherwise it becomes true only when a feature exactly equals
            // "torneTo.Web.TestManagementAPI", and the match is case-sensitive.
            if (LicenseInformation?.AllowedFeatures != null)
            {
                if (LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.TestManagementAPI")))
                {
                    isTestApiWork = true;
                }
            }
            var currentUiGuid = GetCurrentUiGuid(true);
            ViewBag.UiGuid = currentUiGuid;
            ViewBag.isTestApiWork = isTestApiWork;
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            // The header is added only when none is present and the guid is non-empty. An existing
            // UI_GUID header is never overwritten, and no empty value is added.
            if (!Request.Headers.AllKeys.Contains(UI_GUID) && !string.IsNullOrEmpty(currentUiGuid))
            {
                Request.Headers.Add(UI_GUID, currentUiGuid);
            }
            // The caller must supply a non-null id, since Trim throws on null. Surrounding spaces
            // are stripped before the view sees the id.
            ViewBag.smartReportDialogContributerId = smartReportDialogContributerId.Trim();
            DebugLogger.LogDebug("BaseController.VSOTorneTo4TFSController-SmartReportDialogView() : End");
            return View();
        }

        public ActionResult SmartReportBtnClickAction(string smartReportBtnContributerId, string smartReportDialogContributerId, string loginDialogContributerId)
        {
            DebugLogger.LogDebug("BaseController.VSOTorneTo4TFSController-SmartReportBtnClickAction() : Start");
            var isTestApiWork = false;
            if (LicenseInformation?.AllowedFeatures != null)
            {
                if (LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.TestManagementAPI")))
                {
                    isTestApiWork = true;
                }
            }
            // The button view gets the flag as the lowercase string "true" or "false", while
            // SmartReportDialogView stores it as a bool.
            ViewBag.isTestApiWork = isTestApiWork.ToString().ToLower();
            // All three ids are trimmed here, so each must be non-null.
            ViewBag.smartReportBtnId = smartReportBtnContributerId.Trim();
            ViewBag.smartReportDialogContributerId = smartReportDialogContributerId.Trim();
            ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            // The "Open Smart Report" event is recorded each time the button view is requested,
            // with the module tagged "EXT Smart Report".
            MvcApplication.AppInsights.TrackEvent("Open Smart Report", new Dictionary<string, string> { { "Module", "EXT Smart Report" } });
            DebugLogger.LogDebug("BaseController.VSOTorneTo4TFSController-SmartReportBtnClickAction() : End");
            return View();
        }

        #endregion SmartReportDialog 

        #region CopyTestPlanDialog 

        public ActionResult CopyTestPlanButton(string copyTestPlanButtonId, string copyTestPlanDialogId, string loginDialogContributerId)
        {
            DebugLogger.LogDebug("BaseController.VSOTorneTo4TFSController-CopyTestPlanButton() : Start");
            // The button and dialog ids are stored as given, without trimming, so null or padded
            // values reach the view unchanged. Only the login dialog id below is trimmed and must
            // be non-null.
            ViewBag.copyTestPlanButtonId = copyTestPlanButtonId;
            ViewBag.copyTestPlanDialogId = copyTestPlanDialogId;
            ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            // The event name "CopyTestPlan" and module "EXT CopyTestPlan" are what telemetry
            // queries would filter on.
            MvcApplication.AppInsights.TrackEvent("CopyTestPlan", new Dictionary<string, string> { { "Module", "EXT CopyTestPlan" } });
            DebugLogger.LogDebug("BaseController.VSOTorneTo4TFSController-CopyTestPlanButton() : End");

            return View();
        }

        public ActionResult CopyTestPlanDialog(string copyTestPlanDialogId)
        {
            DebugLogger.LogDebug("BaseController.VSOTorneTo4TFSController-CopyTestPlanDialog() : Start");
            // The dialog id is not trimmed here, unlike in SmartReportDialogView.
            ViewBag.copyTestPlanDialogId = copyTestPlanDialogId;
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            var currentUiGuid = GetCurrentUiGuid(true);
            ViewBag.UiGuid = currentUiGuid;
            if (!Request.Headers.AllKeys.Contains(UI_GUID) && !string.IsNullOrEmpty(currentUiGuid))
            {
                // ViewBag.UiGuid holds the same value as currentUiGuid, so the header gets the
                // guid that was just fetched.
                Request.Headers.Add(UI_GUID, ViewBag.UiGuid);
            }
            DebugLogger.LogDebug("BaseController.VSOTorneTo4TFSController-CopyTestPlanDialog() : End");
            return View();
        }

        #endregion CopyTestPlanDialog 
    }
}
