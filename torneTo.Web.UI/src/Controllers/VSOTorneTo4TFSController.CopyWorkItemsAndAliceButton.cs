/*
 * Prepares the views for three extension contributions: the copy work items dialog, the button
 * that opens it, and an AliceGPT button. Each action copies its contributor ids and the
 * lower-cased ConfigurationStateFields setting into ViewBag, then returns its default view. Both
 * button actions also send an Application Insights event. The dialog action also passes copy
 * limits, the UI guid and the server URL, and makes sure the request carries the UI guid header.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;

namespace torneTo.Web.UI.Controllers
{
    public partial class VSOTorneTo4TFSController : BaseController, ISmartReportGenerator, ICopyWorkItem, IWIManagment
        , IJobManagement, ICopyTestPlan
    {
        #region Copy Workitem Dialog
        public ActionResult CopyWorkItemsDialogView(string copyWorkItemsDialogContributerId)
        {
            DebugLogger.LogStart("VSOTorneTo4TFSController", "CopyWorkItemsDialogView");


            // Convert.ToInt32 turns a missing setting (null) into 0, while a non-numeric value
            // throws FormatException.
            int onpbCopyLimit = Convert.ToInt32(ConfigurationManager.AppSettings["OnPrem.Baseline.CopyLimit"]);
            int vstsCopyLimit = Convert.ToInt32(ConfigurationManager.AppSettings["VSTS.Baseline.CopyLimit"]);

            ViewBag.OnPremCopyBaselineLimit = onpbCopyLimit;
            ViewBag.VSTSCopyBaselineLimit = vstsCopyLimit;

            // The ConfigurationStateFields setting must exist, because ToLower is called on it
            // directly.
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            ViewBag.UiGuid = GetCurrentUiGuid(true);
            ViewBag.TfsServerUrl = TfsServerURL;

            // The header is added only when it is absent, so an existing value is not given a
            // second entry. When it is missing, the header gets the same guid that ViewBag.UiGuid
            // holds.
            if (!Request.Headers.AllKeys.Contains(UI_GUID)) //Check UiGuid is missing from Request Headers.
            {
                Request.Headers.Add(UI_GUID, ViewBag.UiGuid); //If missing add the UiGuid Value.
            }

            // The argument is trimmed without a null check, so a null contributor id throws here.
            ViewBag.copyWorkItemsDialogContributerId = copyWorkItemsDialogContributerId.Trim();

            DebugLogger.LogEnd("VSOTorneTo4TFSController", "CopyWorkItemsDialogView");
            return View();
        }
        #endregion

        
      
        #region Call CopyWorkItemsDialogView
        public ActionResult CopyWorkItemsBtnClickAction(string copyWorkItemsBtnContributerId, string copyWorkItemsDialogContributerId, string loginDialogContributerId)
        {
            DebugLogger.LogDebug("BaseController.VSOTorneTo4TFSController-CopyWorkItemsBtnClickAction() : Start");

            // All three ids are trimmed, so any null argument throws before the event is tracked.
            ViewBag.copyWorkItemBtnId = copyWorkItemsBtnContributerId.Trim();
            ViewBag.copyWorkItemDialogContributerId = copyWorkItemsDialogContributerId.Trim();
            ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();

            //Application Insights:Track Open Reuse WorkItems
            MvcApplication.AppInsights.TrackEvent("Open Reuse WorkItems",
                new Dictionary<string, string> { { "Module", "EXT Smart Report" } }, null);

            DebugLogger.LogDebug("BaseController.VSOTorneTo4TFSController-CopyWorkItemsBtnClickAction() : End");
            return View();
        }
        #endregion


        #region Call AliceGPT Window
        public ActionResult AliceGPTButton(string aliceButtonId, string aliceDialogId, string loginDialogContributerId)
        {
            // Unlike the login dialog id, the button and dialog ids are stored untrimmed, so nulls
            // for them pass through to the view.
            ViewBag.aliceButtonId = aliceButtonId;
            ViewBag.aliceDialogId = aliceDialogId;
            ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            //Application Insights:Track AliceGPT
            MvcApplication.AppInsights.TrackEvent("AliceGPT",
                new Dictionary<string, string> { { "Module", "EXT AliceGPT" } }, null);

            return View();
        }

        #endregion



    }

}
