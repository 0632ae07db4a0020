/*
 * Three MVC actions render the views for a work-item compare dialog, a new-package button and a
 * new-package dialog. Each passes its element ids and the lowercased ConfigurationStateFields app
 * setting to its view through ViewBag. Both dialogs also get the current UI GUID and add it to the
 * request headers under UI_GUID if that header is missing. The button action instead asks a new
 * VersionPackagesController for its tab identification.
 */
namespace torneTo.Web.UI.Controllers
{
    using System;
    using System.Linq;
    using System.Web.Configuration;
    using System.Web.Mvc;
    using Common;
    using torneTo.Web.UI.Models;
    using torneTo.Web.UI.Models.Interfaces;
    using torneTo.Web.UI.Areas.VersionPackages.Controllers;
    using torneTo.Web.Common;
    using log4net;
    using System.Web;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;


    public partial class VSOTorneTo4TFSController : BaseController, ISmartReportGenerator, ICopyWorkItem, IWIManagment, IJobManagement, ICopyTestPlan
    {
        public ActionResult CompareWorkItemDialog(string compaerWorkItemDialogId)
        {
            ViewBag.CompareWorkItemDialogId = compaerWorkItemDialogId;
            // The ConfigurationStateFields setting must exist, because a missing key makes ToLower
            // throw.
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();

            string guid = GetCurrentUiGuid(true);
            ViewBag.UiGuid = guid;

            // The header is added only when it is absent and the GUID is non-empty, so a value the
            // caller already sent is kept.
            if (!Request.Headers.AllKeys.Contains(UI_GUID) && !string.IsNullOrEmpty(guid))
            {
                Request.Headers.Add(UI_GUID, ViewBag.UiGuid);
            }

            return View();
        }

        public ActionResult CreateNewPackageButton(string newPackageButtonId, string newPackageDialogId, string newPackageSubHubId, string loginDialogContributerId)
        {
            ViewBag.NewPackageButtonId = newPackageButtonId;
            ViewBag.NewPackageDialogId = newPackageDialogId;
            ViewBag.NewPackageSubHubId = newPackageSubHubId;
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();

            // The caller must pass a non-null contributor id, or Trim throws.
            ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();

            var versionPackagesController = new VersionPackagesController();

            ViewBag.ExtensionPointIdentification = GetTabIdentificationString(versionPackagesController.GetTabIdentification());

            return View();
        }

        public ActionResult CreateNewPackageDialog(string newPackageDialogId)
        {
            ViewBag.NewPackageDialogId = newPackageDialogId;
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();

            ViewBag.UiGuid = GetCurrentUiGuid(true);

            // This dialog does not check the GUID for emptiness, so an empty value can still be
            // added as the header.
            if (!Request.Headers.AllKeys.Contains(UI_GUID))
            {
                Request.Headers.Add(UI_GUID, ViewBag.UiGuid);
            }
            return View();
        }
    }
}
