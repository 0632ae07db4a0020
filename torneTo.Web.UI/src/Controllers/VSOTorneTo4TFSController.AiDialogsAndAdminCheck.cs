/*
 * Renders the AI dialog and AI edit views and answers an admin and license check. The dialog
 * actions fill ViewBag from app settings, add the UI guid to the request headers when it is
 * absent, and build a copilot service URL from the configured application URL plus a module path.
 * The Copilot4DevOps actions only redirect to the AliceGPT actions, renaming their parameters.
 * CheckForAdminUser reads posted form fields, checks admin status only when the standalone setting
 * parses as true, and reports two licensed features.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Reflection;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Helpers;
using torneTo.Web.UI.Models.Interfaces;
using Microsoft.Azure;
using Newtonsoft.Json;

namespace torneTo.Web.UI.Controllers
{
    public partial class VSOTorneTo4TFSController : BaseController, ISmartReportGenerator, ICopyWorkItem, IWIManagment, IJobManagement, ICopyTestPlan
	{
		public ActionResult AliceGPTDialog(string aliceDialogId)
		{
			ViewBag.aliceDialogId = aliceDialogId;
			ViewBag.FroalaSerialCode = CONST_FROALA_SERIAL_CODE;

			//Get the current UI Guid if exists inside the app settings config file of the extension deployment
			var uiGuid = GetCurrentUiGuid(true);
			// The ConfigurationStateFields setting must be present, because ToLower is called on
			// it directly.
			ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
			ViewBag.UiGuid = uiGuid;

			//Adding the UiGuid to the headers to be used for licensing
			if (!Request.Headers.AllKeys.Contains(UI_GUID) && !string.IsNullOrEmpty(uiGuid))
				Request.Headers.Add(UI_GUID, ViewBag.UiGuid);

			var isStandAlone = System.Configuration.ConfigurationManager.AppSettings[COPILOT_IS_STANDALONE];
			var isStandAloneResult = false;
			// If the setting is missing or not a boolean, isStandAloneResult stays false. For
			// example, "True" parses to true and "yes" gives false.
			bool.TryParse(isStandAlone, out isStandAloneResult);

			//Getting the copilot url
			ViewBag.CopilotStandalone = isStandAloneResult.ToString();
			// The application URL and the module path are joined, sanitized and then URL-encoded,
			// so the view receives them as one encoded value.
			ViewBag.CopilotServiceUrl = HttpUtility.UrlEncode(SecurityHelper.SanitizeInput(ConfigurationManager.AppSettings[COPILOT_APPLICATION_URL] + COPILOT_MODULE_BASE_URL));

			return View();
		}

		public ActionResult Copilot4DevOpsButton(string Copilot4DevOpsButtonId, string Copilot4DevOpsDialogId, string loginDialogContributerId)
		{
			// The incoming parameter names are mapped onto the names that AliceGPTButton expects.
			// The client therefore makes a second request after this redirect.
			return RedirectToAction("AliceGPTButton", "VSOTorneTo4TFS",
				new { aliceButtonId = Copilot4DevOpsButtonId, aliceDialogId = Copilot4DevOpsDialogId, loginDialogContributerId = loginDialogContributerId });
		}

		public ActionResult Copilot4DevOpsDialog(string Copilot4DevOpsDialogId)
		{
			return RedirectToAction("AliceGPTDialog", "VSOTorneTo4TFS",
				new { aliceDialogId = Copilot4DevOpsDialogId });
		}

		public ActionResult AiEditButton(string ButtonId, string DialogId, string loginDialogContributerId)
		{
			ViewBag.buttonId = ButtonId;
			ViewBag.dialogId = DialogId;
			// A loginDialogContributerId value must be supplied, since Trim is called on it
			// without a null check.
			ViewBag.loginDialogContributerId = loginDialogContributerId.Trim();

			//Getting the app setting to make changes to the ai edit ui if we are pulling it as studio based vs automatically displaying the buttons
			ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();

			//Tracking metrics for this module
			MvcApplication.AppInsights.TrackEvent("AliceGPT", new Dictionary<string, string>()
			{
				{ "Module", "EXT AI Edit" }
			});

			return View();
		}

		public ActionResult AiEditDialog(string DialogId)
		{
			ViewBag.dialogId = DialogId;

			//Get the current UI Guid if exists inside the app settings config file of the extension deployment
			var uiGuid = GetCurrentUiGuid(true);
			ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
			ViewBag.UiGuid = uiGuid;

			//Adding the UiGuid to the headers to be used for licensing
			if (!Request.Headers.AllKeys.Contains(UI_GUID) && !string.IsNullOrEmpty(uiGuid))
				Request.Headers.Add(UI_GUID, ViewBag.UiGuid);

			// Unlike AliceGPTDialog, this action always reports standalone as "false" and does not
			// read the setting.
			ViewBag.CopilotStandalone = "false";
			//Getting the copilot url
			ViewBag.CopilotServiceUrl = HttpUtility.UrlEncode(SecurityHelper.SanitizeInput(ConfigurationManager.AppSettings[COPILOT_APPLICATION_URL] + COPILOT_AI_EDIT_URL));

			return View();
		}

		[HttpPost]
		public JsonResult CheckForAdminUser()
		{
			DebugLogger.LogInfo($"{nameof(VSOTorneTo4TFSController)}-{nameof(CheckForAdminUser)}() : Start");

            var isAdminResult = false;

			//check if copilot is standalone
			var isStandAlone = System.Configuration.ConfigurationManager.AppSettings[COPILOT_IS_STANDALONE];

			// A form field that is not posted becomes an empty string, not null, before it is
			// passed to IsAdminUser.
			var collectionName = Request.Form.AllKeys.Contains("collectionName") ? Request.Form["collectionName"] : "";
			var project = Request.Form.AllKeys.Contains("projectId") ? Request.Form["projectId"] : "";
			var serverUrl = Request.Form.AllKeys.Contains("serverUrl") ? Request.Form["serverUrl"] : "";
			var userName = Request.Form.AllKeys.Contains("userName") ? Request.Form["userName"] : "";
			var accessToken = Request.Form.AllKeys.Contains("accessToken") ? Request.Form["accessToken"] : "";

			bool isStandAloneResult;

			// If the setting is missing or cannot be parsed, the admin lookup is skipped and
			// isAdmin stays false.
			if (Boolean.TryParse(isStandAlone, out isStandAloneResult))
            {
                if (isStandAloneResult)
                {
                    // The call waits for IsAdminUser to finish before the response is built.
                    isAdminResult = IsAdminUser(collectionName, accessToken, project, serverUrl, userName, true).Result.Value;
                }
            }

			var copilot4DevOpsLiteAllowed = false;
			var copilot4DevOpsPlusAllowed = false;
			// If LicenseInformation or its AllowedFeatures list is null, both feature flags stay
			// false.
			if (LicenseInformation?.AllowedFeatures != null)
			{
				// This is an exact, case-sensitive match on each feature name.
				copilot4DevOpsLiteAllowed = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsLite"));
				copilot4DevOpsPlusAllowed = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsPlus"));
			}

            DebugLogger.LogInfo($"Is Copilot Standalone : {isStandAloneResult}");
            DebugLogger.LogInfo($"Is Admin User : {isAdminResult}");

            // The booleans are sent as strings, so the client receives "True" or "False" and not
            // JSON booleans.
            var jsonResult = Json(new { isAdmin = isAdminResult.ToString(), copilot4devopsLiteAllowed = copilot4DevOpsLiteAllowed.ToString(), copilot4devopsPlusAllowed = copilot4DevOpsPlusAllowed.ToString() }, JsonRequestBehavior.AllowGet);
			// Raising MaxJsonLength to Int32.MaxValue removes the serializer's default length
			// limit.
			jsonResult.MaxJsonLength = Int32.MaxValue;

			DebugLogger.LogInfo($"{nameof(VSOTorneTo4TFSController)}-{nameof(CheckForAdminUser)}() : End");

			return jsonResult;
		}
    }
}
