/*
 * Three MVC actions copy their request parameters, lowercased app settings and extension-point
 * identification into ViewBag and then return their default view. DiagramDialogView also makes
 * sure the current UI GUID is present in the request headers. ReviewMacroButton passes a
 * configured limit on review work item creation to its view.
 */
using System.Security.Principal;
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.UI.Models;
using System.Collections.Generic;
using torneTo.Web.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Configuration;
using System.Configuration;
using System.Net.Http;
using torneTo.Web.UI.Areas.ReviewMngt.Controllers;

namespace torneTo.Web.UI.Controllers
{
    public partial class VSOTorneTo4TFSController : BaseController, ISmartReportGenerator, IWIManagment, Models.Interfaces.ICopyWorkItem, Models.Interfaces.ICopyTestPlan, IJobManagement
    {
        #region Diagram & Review & Macro

        public ActionResult DiagramDialogView(string workItemId, bool existing, string fileName, string relServerPath, string subHubId, string simulationandUsecaseSubHubId)
        {
            ViewBag.WorkItemId = workItemId;
            ViewBag.ExistingFile = existing;
            // The file name is URL-encoded so the view can place it in a query string. For
            // example, "my diagram.vsdx" becomes "my+diagram.vsdx".
            ViewBag.FileName = HttpUtility.UrlEncode(fileName);
            ViewBag.subHubId = subHubId;
            ViewBag.simulationandUsecaseSubHubId = simulationandUsecaseSubHubId;
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            ViewBag.IsSecureSite = WebConfigurationManager.AppSettings["MRIsSecureSite"].ToLower();

            // Backslashes become forward slashes before encoding, so "a\b c" is stored as
            // "a%2fb+c". A null or empty path leaves ViewBag.relServerPath unset.
            if (!String.IsNullOrEmpty(relServerPath))
                ViewBag.relServerPath = HttpUtility.UrlEncode(relServerPath.Replace("\\", "/"));

            ViewBag.UiGuid = GetCurrentUiGuid(true);

            // The GUID is added only when the header key is absent, so a value the client already
            // sent is kept.
            if (!Request.Headers.AllKeys.Contains(UI_GUID))
                Request.Headers.Add(UI_GUID, ViewBag.UiGuid);

            return View();
        }

        public ActionResult ModelPane(string loginDialogContributerId)
        {
            // Each request to this action records one "New Model" telemetry event tagged with its
            // module.
            MvcApplication.AppInsights.TrackEvent("New Model", new Dictionary<string, string> { { "Module", "EXT Model" } });

            ModelController obj = new ModelController();
            ViewBag.ExtensionPointIdentification = GetTabIdentificationString(obj.GetTabIdentification()); //identifies this tab is loading in this extensioh point
            ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();

            return View();
        }
        public ActionResult ReviewMacroButton(string reviewButtonId, string reviewDialogId, string reviewSubHubId, string loginDialogContributerId)
        {
            ViewBag.ReviewButtonId = reviewButtonId;
            ViewBag.ReviewDialogId = reviewDialogId;
            ViewBag.ReviewSubHubId = reviewSubHubId;
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();

            ReviewMngtController obj = new ReviewMngtController();
            ViewBag.ExtensionPointIdentification = GetTabIdentificationString(obj.GetTabIdentification()); //identifies this tab is loading in this extensioh point
            // A missing or non-numeric setting falls back to 10000. For example, "abc" fails
            // TryParse and gives 10000, while "250" gives 250.
            if (!int.TryParse(ConfigurationManager.AppSettings["Review.Creation.Limit"], out var limit))
                limit = 10000;

            ViewBag.ReviewWorkItemCreationLimit = limit;
            MvcApplication.AppInsights.TrackEvent("New Review Management", new Dictionary<string, string> { { "Module", "EXT Review Management" } });

            return View();
        }
        #endregion
    }
}
