/*
 * Exposes two controller actions: a GET endpoint that returns the current license data as JSON,
 * and a debug entry point that copies its request values into ViewBag and renders a view.
 */
namespace torneTo.Web.UI.Controllers
{
    using System;
    using System.Linq;
    using System.Web.Mvc;
    using Newtonsoft.Json;
    using torneTo.Web.Common;
    using torneTo.Web.UI.Models;
    using torneTo.Web.UI.Models.Interfaces;

    public partial class VSOTorneTo4TFSController : BaseController, ISmartReportGenerator, ICopyWorkItem, IWIManagment, IJobManagement, ICopyTestPlan
    {
        /// <summary>
        /// MVC rejects JSON results on GET by default, so this attribute works together with
        /// JsonRequestBehavior.AllowGet below.
        /// </summary>
        [HttpGet]
        public JsonResult GetLicenseInformation()
        {
            DebugLogger.LogInfo("VSOTorneTo4TFSController-GetLicenseInformation() : Start");
            // These defaults are what the response carries when no license is loaded: the flag
            // "False" and an empty string.
            var isCopilot4devopsliteEnabled = false;
            var licenseInformation = "";
            if (LicenseInformation != null && LicenseInformation.AllowedFeatures != null)
            {
                // Any single entry that matches the feature string exactly and case-sensitively
                // sets the flag.
                isCopilot4devopsliteEnabled = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsLite"));
                // The whole license object is serialized to a string, so the client receives JSON
                // text nested inside the JSON response.
                licenseInformation = JsonConvert.SerializeObject(LicenseInformation);
            }          
            // The flag is sent as the text "True" or "False" rather than as a boolean.
            var jsonResult = Json(new { IsCopilot4DevOpsLiteEnabled = isCopilot4devopsliteEnabled.ToString(), LicenseInformation = licenseInformation }, JsonRequestBehavior.AllowGet);
            // This raises the serializer's length limit so a large license payload is not
            // rejected.
            jsonResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogInfo("VSOTorneTo4TFSController-GetLicenseInformation() : End");
            return jsonResult;
        }
        /// <summary>
        /// View() with no name renders the view named after this action, which reads these ViewBag
        /// entries.
        /// </summary>
        public ActionResult IndexForDebug(string tfsServer, string tfsCollection, string tfsProjectId, string tfsProject, string teamId, string teamName, string isDefaultTeam, string selectedTab, string email, string userName, string reviewId, string completeUrlForVso, string localVsoAccessToken, string itemId, string relServerPath, string subHubId)
        {
            DebugLogger.LogDebug("BaseController.IndexForDebug() : Start");
            DebugLogger.LogDebug($"BaseController.IndexForDebug() : SelectedTab = {selectedTab}");

            // Set ViewBag values
            ViewBag.TfsServer = tfsServer;
            ViewBag.TfsCollection = tfsCollection;
            ViewBag.TfsProjectId = tfsProjectId;
            ViewBag.TfsProject = tfsProject;
            ViewBag.TeamId = teamId;
            ViewBag.TeamName = teamName;
            // Only "true" in any casing gives true; null, empty or "1" give false.
            ViewBag.IsDefaultTeam = string.Equals(isDefaultTeam, "true", StringComparison.OrdinalIgnoreCase);
            ViewBag.Email = email;
            ViewBag.UserName = userName;
            ViewBag.ReviewId = reviewId;
            ViewBag.CompleteUrlForVso = completeUrlForVso;
            ViewBag.LocalVsoAccessToken = localVsoAccessToken;
            ViewBag.SelectedTab = selectedTab;
            ViewBag.ItemId = itemId;
            ViewBag.RelServerPath = relServerPath;
            ViewBag.SubHubId = subHubId;
            DebugLogger.LogDebug("BaseController.IndexForDebug() : End");
            // Return the view
            return View();
        }
    }
}
