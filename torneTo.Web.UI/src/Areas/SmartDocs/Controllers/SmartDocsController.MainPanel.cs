/*
 * Two MVC actions that render the SmartDocs main panel and its splitter view. Both pass flags and
 * settings to their views through ViewBag. Each one starts the stakeholder flag at false and sets
 * it to true only when IsFeaturesAllowedForStakeholder allows it. The splitter action also reads a
 * review creation limit from app settings and checks the license features for the two Copilot
 * tiers. When the lower tier is licensed, it loads the collection's general settings to find out
 * whether an admin approved Copilot and which model provider and version to use.
 */
using Microsoft.ApplicationInsights;
using Microsoft.WindowsAzure.ServiceRuntime;
using Microsoft.WindowsAzure.Storage;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Helpers;
using torneTo.Web.UI.Models.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Task = System.Threading.Tasks.Task;
using StackExchange.Redis;
using System.Configuration;
using log4net;
using System.ComponentModel.DataAnnotations;
using HtmlAgilityPack;

namespace torneTo.Web.UI.Areas.SmartDocs.Controllers
{
	/// <summary>
	/// The SmartDocs controller.
	/// </summary>
	/// <seealso cref="torneTo.Web.UI.Controllers.BaseController" />
	/// <seealso cref="torneTo.Web.UI.Models.Interfaces.IFileManagement" />
	/// <seealso cref="torneTo.Web.UI.Models.ISearchableComponent" />
	/// <seealso cref="torneTo.Web.UI.Models.IWIManagment" />
	/// <seealso cref="torneTo.Web.UI.Models.ICountableComponent" />
	/// <seealso cref="torneTo.Web.UI.Models.IJobManagement" />
	/// <seealso cref="torneTo.Web.UI.Models.ISmartReportGenerator" />
	/// <seealso cref="torneTo.Web.UI.Models.Interfaces.IBaselineComponent" />
	/// <seealso cref="torneTo.Web.Common.Interfaces.ISaveAsTemplateComponent" />
	/// <seealso cref="torneTo.Web.UI.Models.IVersionable" />
	/// <seealso cref="torneTo.Web.UI.Models.ICopyable" />
	/// <seealso cref="torneTo.Web.UI.Models.IRollbackable" />
	public partial class SmartDocsController : BaseController, IFileManagement, ISearchableComponent, IWIManagment, ICountableComponent, IJobManagement, ISmartReportGenerator,
		torneTo.Web.UI.Models.Interfaces.IBaselineComponent,
		ISaveAsTemplateComponent,
		torneTo.Web.UI.Models.IVersionable, ICopyable, torneTo.Web.UI.Models.IRollbackable
	{
		#region Actions

		/// <summary>
		/// Returns the visual component
		/// </summary>
		/// <returns></returns>
		public ActionResult SmartDocsMainPanel()
		{
			// Marks the SmartDocs tab as the selected one before the view renders.
			SelectedTab = CONST_SMARTDOCS_TAB_STRING;
			ViewBag.IsStakeHolderLicense = false;
			if (IsFeaturesAllowedForStakeholder())
			{
				ViewBag.IsStakeHolderLicense = true;
			}

			return View();
		}

		/// <summary>
		/// Return the Smart Docs Main Panel Splitter View
		/// </summary>
		/// <returns></returns>
		public ActionResult SmartDocsMainPanelSplitter()
		{
			ViewBag.IsStakeHolderLicense = false;
			ViewBag.FroalaSerialCode = CONST_FROALA_SERIAL_CODE;
			int reviewCreationLimit;
			// If the setting is missing or not a valid integer (for example "abc"), the limit
			// falls back to 10000.
			if (!Int32.TryParse(ConfigurationManager.AppSettings["Review.Creation.Limit"], out reviewCreationLimit))
			{
				reviewCreationLimit = 10000;
			}
			ViewBag.ReviewWorkItemCreationLimit = reviewCreationLimit;
			if (IsFeaturesAllowedForStakeholder())
			{
				ViewBag.IsStakeHolderLicense = true;
			}

			// These defaults go to the view unchanged unless the lower Copilot tier is licensed,
			// an admin approved it, and model settings are present.
			bool isApprovedByAdmin = false;
			bool isCopilotAllowed = false;
			string copilotApiModel = "OpenAI";
			string copilotModelVersions = "gpt-3.5-turbo";
			bool isCopilotPlusAllowed = false;

			// When LicenseInformation or its feature list is null, both tier flags stay false and
			// ViewBag.licenseInformation is never assigned.
			if (LicenseInformation?.AllowedFeatures != null)
			{
				// The feature names must match exactly: Equals is ordinal and case-sensitive.
				isCopilotAllowed = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsLite"));
				isCopilotPlusAllowed = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsPlus"));
				ViewBag.licenseInformation = JsonConvert.SerializeObject(LicenseInformation);
			}

			// Collection settings are fetched only for the lower tier, so a license with only the
			// plus feature keeps approval false.
			if (isCopilotAllowed)
			{
				var collection = this.GetCollectionSettingsFromService(ProjectCollectionName, ProjectCollectionId);

				if (collection != null && collection.UserSettings != null && collection.UserSettings.GeneralSettings != null)
				{
					// The as cast yields null for any other GeneralSettings type, and in that case
					// approval stays false.
					var commonConfigLocal = collection.UserSettings.GeneralSettings as torneTo.Web.Common.GeneralSettings;
					if (commonConfigLocal != null)
					{
						var configField = commonConfigLocal.PermissionsSettings?.ConfigField?.Find(cf => String.Compare(cf.Name, "ApplyCopilotPermissions", StringComparison.CurrentCulture) == 0);
						bool isApplyCopilotPermissions;
						// A value that bool.TryParse rejects, such as "yes", leaves approval
						// false.
						if (configField != null && bool.TryParse(configField.Value, out isApplyCopilotPermissions))
						{
							isApprovedByAdmin = isApplyCopilotPermissions;
						}

						// The model provider and version are read only after admin approval.
						if (isApprovedByAdmin && commonConfigLocal.CopilotModelSettings != null)
						{
							var copilotModelSttings = commonConfigLocal.CopilotModelSettings?.ConfigField;

							if (copilotModelSttings != null && copilotModelSttings.Count > 0)
							{
								// If a name appears more than once, the later entry overwrites the
								// earlier one, so the last match wins.
								foreach (var setting in copilotModelSttings)
								{
									if (setting.Name.Equals("CopilotApiModel"))
									{
										copilotApiModel = setting.Value;
									}
									else if (setting.Name.Equals("CopilotModelVersions"))
									{
										copilotModelVersions = setting.Value;
									}
								}
							}
						}
					}
				}
			}

			// These ViewBag values are assigned on every path, so the view always receives them,
			// defaults included.
			ViewBag.IsCopilotApprovedByAdmin = isApprovedByAdmin;
			ViewBag.CopilotApiModel = copilotApiModel;
			ViewBag.CopilotModelVersions = copilotModelVersions;
			ViewBag.IsCopilotPlus = isCopilotPlusAllowed;
			// The URL is built from the configured application URL plus the module base path, then
			// sanitized and URL-encoded.
			ViewBag.CopilotServiceUrl = HttpUtility.UrlEncode(SecurityHelper.SanitizeInput(ConfigurationManager.AppSettings[COPILOT_APPLICATION_URL] + COPILOT_MODULE_BASE_URL));

			return View();
		}

		#endregion

	}
}
