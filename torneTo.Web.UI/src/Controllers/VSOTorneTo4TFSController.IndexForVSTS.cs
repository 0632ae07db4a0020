/*
 * Prepares the state for an embedded hub page and returns its default view, passing everything
 * through ViewBag. Request values and several app settings are copied in first. A chain of
 * case-insensitive substring tests on the selected tab then decides which input becomes the
 * external command id. That id, or a module command type that parses as an enum value, then sets
 * both command flags. ExternalCommandId must be settled before that final check, since the check
 * reads it back from ViewBag.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using System;
using System.Web;
using System.Web.Mvc;

namespace torneTo.Web.UI.Controllers
{
    public partial class VSOTorneTo4TFSController : BaseController, ISmartReportGenerator, Models.Interfaces.ICopyWorkItem, IWIManagment, IJobManagement, Models.Interfaces.ICopyTestPlan
    {
        public ActionResult IndexForVSTS(string selectedTab, string reviewId, string itemId, string relServerPath, string subHubId, string adminHubId, string moduleCommandType, string cachedFileGuid)
        {
            DebugLogger.LogDebug("BaseController.IndexForVSTS() : Start");
            DebugLogger.LogDebug("BaseController.IndexForVSTS() : SelectedTab = " + selectedTab);
            ViewBag.SelectedTab = selectedTab;
            ViewBag.MRScriptBundle = UIUtility.GetMRScriptBundle(selectedTab);
            ViewBag.ReviewId = reviewId;
            // Only the view copies are URL-encoded. ExternalCommandId, RelativeServerPath and
            // ExternalId get the raw values.
            ViewBag.ItemId = HttpUtility.UrlEncode(itemId);
            ViewBag.RelServerPath = System.Net.WebUtility.UrlEncode(relServerPath);
            ViewBag.SubHubId = subHubId;
            ViewBag.AdminHubId = adminHubId;
            ViewBag.ModuleCommandType = moduleCommandType;
            ViewBag.ConfigurationState = System.Web.Configuration.WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            ViewBag.Tfs2019 = System.Web.Configuration.WebConfigurationManager.AppSettings["Embed.Tfs2019"].ToLower();
            ViewBag.CachedFileGuid = cachedFileGuid;
            ViewBag.IsSecureSite = System.Web.Configuration.WebConfigurationManager.AppSettings["MRIsSecureSite"].ToLower();
            ViewBag.NewsTipsUrl = System.Web.Configuration.WebConfigurationManager.AppSettings[COPILOT_APPLICATION_URL].ToLower() + "newstips?productCode=MR";
            ViewBag.NewsTipsGeneralUrl = System.Web.Configuration.WebConfigurationManager.AppSettings[COPILOT_APPLICATION_URL].ToLower() + "newstipsgeneral?productCode=MR";
            // True for a tab equal to "copilotchat" in any casing, such as "CopilotChat"; false
            // for null, empty or any other tab.
            ViewBag.HideTeamsDropdownAndStartup = !string.IsNullOrEmpty(selectedTab) && selectedTab.ToLower() == "copilotchat" ? true : false;
            ViewBag.ExternalId = itemId;
            ExternalModuleCommandType moduleCommandEnum = ExternalModuleCommandType.CreateNewBaseline;
            bool isModuleCommandTypeParsed = false;

            // The first matching branch wins. A "ReviewManagement" tab with an empty reviewId
            // fails this test but still contains "reviewmanagement", so the next branch uses
            // itemId instead.
            if (selectedTab.ToLower().Contains("reviewmngt") || (selectedTab.ToLower().Contains("reviewmanagement") && !string.IsNullOrEmpty(reviewId)))
            {
                ViewBag.ExternalCommandId = reviewId;
            }
            else if (selectedTab.ToLower().Contains("simulation") || selectedTab.ToLower().Contains("model") || selectedTab.ToLower().Contains("reviewmngt") || selectedTab.ToLower().Contains("reviewmanagement") || (selectedTab.ToLower().Contains("diagram") && !string.IsNullOrEmpty(itemId)))
            {
                ViewBag.ExternalCommandId = itemId;
                ViewBag.RelativeServerPath = relServerPath;
            }
            else if (selectedTab.ToLower().Contains("traceability"))
            {
                // Assigns the same value already set before the branches, so traceability tabs
                // keep the cached file guid either way.
                ViewBag.CachedFileGuid = cachedFileGuid;
                ViewBag.ExternalCommandId = relServerPath;
                ViewBag.RelativeServerPath = relServerPath;
            }
            else if (selectedTab.ToLower().Contains("smartdocs") || selectedTab.ToLower().Contains("baseline"))
            {
                ViewBag.ExternalCommandId = relServerPath;
                ViewBag.RelativeServerPath = relServerPath;
            }
            else if (selectedTab.ToLower() == "copilotchat")
            {
                ViewBag.ExternalCommandId = itemId;
                ViewBag.RelativeServerPath = relServerPath;
            }
            else
            {
                // ExternalCommandId is left unassigned here, so the command flags below depend
                // only on the module command type.
                ViewBag.RelativeServerPath = string.Empty;
            }

            if (!string.IsNullOrEmpty(ViewBag.ModuleCommandType))
            {
                // Parsing ignores case. An unknown name returns false and leaves the flag unset.
                isModuleCommandTypeParsed = Enum.TryParse(ViewBag.ModuleCommandType, true, out moduleCommandEnum);
            }

            // Both flags always get the same value: true when either a command id was chosen or
            // the module command type named an enum value.
            if (!string.IsNullOrEmpty(ViewBag.ExternalCommandId) || isModuleCommandTypeParsed)
            {
                ViewBag.ExternalCommand = true;

                ViewBag.ProjectConnectedSuccessfully = true;
            }
            else
            {
                ViewBag.ExternalCommand = false;

                ViewBag.ProjectConnectedSuccessfully = false;
            }

            // Reads the same bundle as before, this time for its review-dialog setting.
            MRScriptBundle mRScriptBundle = UIUtility.GetMRScriptBundle(selectedTab);

            ViewBag.IncludeReviewDialog = mRScriptBundle.IncludeReviewDialog;

            DebugLogger.LogDebug("BaseController.IndexForVSTS() : End");

            return View();
        }
    }
}
