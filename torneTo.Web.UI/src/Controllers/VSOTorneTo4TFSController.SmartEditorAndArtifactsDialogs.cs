/*
 * Three MVC actions each fill ViewBag with ids, license codes and settings, then render their
 * default view: a smart editor dialog, an MR artifacts button and an MR artifacts dialog. The two
 * dialogs follow the same steps. They fetch the current UI GUID, derive the site base URL from the
 * request, and put the GUID on the request headers when it is not already there. All three actions
 * read the ConfigurationStateFields app setting and lowercase it, so that setting must be present.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.XPath;
using System.ServiceModel;

using torneTo.Web.Common;

using Newtonsoft.Json.Linq;
using System.Configuration;
using log4net;

namespace torneTo.Web.UI.Controllers
{
    public partial class VSOTorneTo4TFSController : BaseController, torneTo.Web.UI.Models.ISmartReportGenerator, Models.Interfaces.ICopyWorkItem, Models.IWIManagment, Models.IJobManagement, Models.Interfaces.ICopyTestPlan
    {
        public ActionResult SmartEditorDialog(string smartEditorDialogId, string workItemType)
        {
            
            ViewBag.ControlId = smartEditorDialogId;
            ViewBag.WorkItemType = workItemType;
            ViewBag.FroalaSerialCode = CONST_FROALA_SERIAL_CODE;
            ViewBag.UiGuid = GetCurrentUiGuid(true);
            ViewBag.ConfigurationState = System.Web.Configuration.WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            
            if (Url.RequestContext.HttpContext.Request.Url != null)
            {
                // Cuts the lowercased URL at the controller path so the view gets the site base.
                // For a path like /app/VSOTorneTo4TFS/SmartEditorDialog?id=1 it keeps everything
                // up to and including /app. The URL must contain this segment, because otherwise
                // IndexOf returns -1 and Remove throws.
                ViewBag.OriginalDir = Url.RequestContext.HttpContext.Request.Url.OriginalString.ToLower().Remove(Url.RequestContext.HttpContext.Request.Url.OriginalString.ToLower().IndexOf("/vsotorneto4tfs/smarteditordialog", StringComparison.CurrentCultureIgnoreCase));
            }

            // Adds the GUID only when the header is missing, so an existing value is not
            // duplicated.
            if (!Request.Headers.AllKeys.Contains(UI_GUID))
            {
                Request.Headers.Add(UI_GUID, ViewBag.UiGuid);
            }

            return View();
        }

        public ActionResult MRArtifactsButton(string mrArtifactsCtxMenuItem, string mrArtifactsDialogId, string mrArtifactsSubHubId, string loginDialogContributerId)
        {
            // Ctx menu options
            ViewBag.MRArtifactsButtonId = mrArtifactsCtxMenuItem;

            // Dialogs
            ViewBag.MRArtifactsDialogId = mrArtifactsDialogId;

            // SubHubs
            ViewBag.MRArtifactsSubHubId = mrArtifactsSubHubId;

            // Trim needs a non-null id.
            ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();
            ViewBag.ConfigurationState = System.Web.Configuration.WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            // Records a telemetry event each time the button view is served.
            MvcApplication.AppInsights.TrackEvent("MRArtifacts", new Dictionary<string, string> { { "Module", "EXT MRArtifacts" } });

            return View();
        }

        public ActionResult MRArtifactsDialog(string mrArtifactsDialogId, string moduleHubContributionIds)
        {
            ViewBag.ModuleHubContributionId = moduleHubContributionIds;
            ViewBag.MRArtifactsDialogId = mrArtifactsDialogId;
            ViewBag.TreeGridSerialCode = CONST_TREEGRID_SERIAL_CODE;
            string UiGuidStr = GetCurrentUiGuid(true);
            ViewBag.UiGuid = UiGuidStr;
            ViewBag.ConfigurationState = System.Web.Configuration.WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();

            if (Url.RequestContext.HttpContext.Request.Url != null)
            {
                // Same base-URL cut as the editor dialog, keyed on this action's path segment.
                ViewBag.OriginalDir = Url.RequestContext.HttpContext.Request.Url.OriginalString.ToLower().Remove(Url.RequestContext.HttpContext.Request.Url.OriginalString.ToLower().IndexOf("/vsotorneto4tfs/mrartifactsdialog", StringComparison.CurrentCultureIgnoreCase));
            }

            // Unlike the editor dialog, this also skips the header when no GUID was returned.
            if (!Request.Headers.AllKeys.Contains(UI_GUID) && !string.IsNullOrEmpty(UiGuidStr))
            {
                Request.Headers.Add(UI_GUID, ViewBag.UiGuid);
            }

            return View();

        }
    }
}
