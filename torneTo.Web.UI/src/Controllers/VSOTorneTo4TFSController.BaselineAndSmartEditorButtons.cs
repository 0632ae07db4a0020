/*
 * Three MVC actions render the views for an extension's baseline button, its baseline dialog and a
 * smart-editor button. Each action copies its element ids into ViewBag and adds the
 * ConfigurationStateFields app setting in lower case. The two button actions also trim the login
 * dialog id and log an Application Insights event. The dialog action instead stores a UI guid for
 * its view and request.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using log4net;
using HtmlAgilityPack;
using torneTo.Web.UI.Models;
using System.Web.SessionState;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.RequirementToolKit.Controllers;
using Microsoft.IdentityModel.Protocols;

namespace torneTo.Web.UI.Controllers
{
	public partial class VSOTorneTo4TFSController : BaseController, ISmartReportGenerator, ICopyWorkItem, IWIManagment, IJobManagement, ICopyTestPlan
	{
        public ActionResult CreateBaselineButton(string baselineButtonId, string baselineDialogId, string baselineSubHubId, string loginDialogContributerId)
        {
            ViewBag.BaselineButtonId = baselineButtonId;            
            ViewBag.BaselineDialogId = baselineDialogId;
            ViewBag.BaselineSubHubId = baselineSubHubId;         
            // If the ConfigurationStateFields key is missing, ToLower throws and the view is not
            // rendered.
            ViewBag.ConfigurationState = System.Web.Configuration.WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
		    // The caller must pass a non-null id, since Trim is called on it.
		    ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();
            BaselineController baseLinecontroller = new BaselineController();
            // A BaselineController is created here only to supply the tab identification that this
            // view needs.
            ViewBag.ExtensionPointIdentification = GetTabIdentificationString(baseLinecontroller.GetTabIdentification());
            MvcApplication.AppInsights.TrackEvent("New Baseline", new Dictionary<string, string>() { { "Module", "EXT Baseline" } });
            return View();
        }

        public ActionResult CreateBaselineDialog(string baselineDialogId)
        {
            ViewBag.BaselineDialogId = baselineDialogId;
            ViewBag.ConfigurationState = System.Web.Configuration.WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();

            ViewBag.UiGuid = GetCurrentUiGuid(true);
            // The header is added only when absent, so an existing client value is kept even if it
            // differs from ViewBag.UiGuid.
            if (!Request.Headers.AllKeys.Contains(UI_GUID))
                Request.Headers.Add(UI_GUID, ViewBag.UiGuid);

            return View();
        }
        
        public ActionResult SmartEditorButton(string smartEditorButtonId, string smartEditorDialogId, string smartEditorsmartEditorSubHubId, string loginDialogContributerId)
        {
            ViewBag.SmartEditorButtonId = smartEditorButtonId;
            ViewBag.SmartEditorDialogId = smartEditorDialogId;
            ViewBag.SmartEditorSubHubId = smartEditorsmartEditorSubHubId;
            ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();
            ViewBag.ConfigurationState = System.Web.Configuration.WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            MvcApplication.AppInsights.TrackEvent("SmartEditor", new Dictionary<string, string>() { { "Module", "EXT SmartEditor" } });
            return View();
        }
    }
}
