/*
 * Prepares the version packages main panel page by loading its settings into ViewBag and then
 * returning the default view. Values are set in layers, and each later layer overrides the one
 * before it. First come the configured review creation limit and the general toolbar flags. Next
 * come Copilot licensing, admin approval and model settings, read from the license and the
 * collection settings. Last, when the user is a stakeholder, every flag is switched off and only
 * the features on the stakeholder allow-list are switched back on.
 */
using System;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models.Interfaces;
using System.Linq;
using Newtonsoft.Json;
using Syncfusion.XlsIO;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Helpers;
using System.Web;

namespace torneTo.Web.UI.Areas.VersionPackages.Controllers
{
    public partial class VersionPackagesController : BaseController, IFileManagement, IJobManagement, IWIManagment, IVersionable, IRollbackable, ISmartReportGenerator
    {
        /// <summary>
        /// Works only by writing to ViewBag, so the view depends on which keys are present and in
        /// what state; the stakeholder block must stay after the default assignments, or its
        /// restrictions would be overwritten.
        /// </summary>
        public ActionResult VersionPackagesMainPanelSplitter()
        {
            ViewBag.IsStakeHolderLicense = false;

            // The configured limit is used when it parses as an int; a missing key gives null and
            // TryParse fails, so the limit falls back to 10000. For example "500" gives 500, while
            // "abc" or an absent setting gives 10000.
            int reviewCreationLimit;
            if (!int.TryParse(System.Configuration.ConfigurationManager.AppSettings["Review.Creation.Limit"], out reviewCreationLimit))
                reviewCreationLimit = 10000;
            ViewBag.ReviewWorkItemCreationLimit = reviewCreationLimit;
            // The two serial code constants are passed to the view unchanged.
            ViewBag.TreeGridSerialCode = CONST_TREEGRID_SERIAL_CODE;
            ViewBag.FroalaSerialCode = CONST_FROALA_SERIAL_CODE;
            // These toolbar flags start as true for every request; the stakeholder branch below
            // resets each of them to false and never turns them back on.
            ViewBag.New = true;
            ViewBag.OpenEditor = true;
            ViewBag.Remove = true;
            ViewBag.SmartReport = true;
            ViewBag.Indent = true;
            ViewBag.Outdent = true;
            ViewBag.UpdateTemplate = true;
            ViewBag.ReviewRequest = true;
            ViewBag.CreateBaseline = true;
            ViewBag.SaveAsTemplate = true;
            ViewBag.CopyFile = true;
            ViewBag.InsertWorkItem = true;
            ViewBag.Rollback = true;
            ViewBag.OpenReview = true;
            ViewBag.CopyUrl = true;
            ViewBag.ExportFiles = true;
            ViewBag.EditWorkItems = true;
            // Copilot defaults: not approved and not licensed, with a hard-coded model name and
            // version that stay in effect unless admin approval and model settings both replace
            // them.
            bool isCopilotApprovedByAdmin = false;
            bool isCopilotAllowedFeatures = false;
            
            bool isCopilotPlus = false;
            string copilotApiModel = "OpenAI";
            string copilotModelVersions = "gpt-3.5-turbo";
                
            // When LicenseInformation or its AllowedFeatures is null, both Copilot flags stay
            // false and ViewBag.licenseInformation is never assigned, so the view reads it as
            // null.
            if (LicenseInformation?.AllowedFeatures != null)
            {
                // Matching is an exact, case-sensitive Equals. Only the Lite feature unlocks the
                // collection settings lookup below; the Plus feature only sets IsCopilotPlus. A
                // license with Plus but without Lite therefore gets IsCopilotPlus true while
                // approval and the model defaults stay unchanged.
                isCopilotAllowedFeatures = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsLite"));
                isCopilotPlus = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsPlus"));

                ViewBag.licenseInformation = (JsonConvert.SerializeObject(LicenseInformation));
            }
            
            if (isCopilotAllowedFeatures)
            {
                // Collection settings are fetched only for Lite-licensed users. Each null in the
                // settings chain leaves all Copilot values at their defaults.
                CollectionSettings collectionSetting = GetCollectionSettingsFromService(ProjectCollectionName, ProjectCollectionId);
                if (collectionSetting != null && collectionSetting.UserSettings != null && collectionSetting.UserSettings.GeneralSettings != null)
                {
                    // The as cast gives null when GeneralSettings is some other type, and the
                    // check below then skips all Copilot configuration.
                    GeneralSettings generalSettings
                        = collectionSetting.UserSettings.GeneralSettings as GeneralSettings;
                    if (generalSettings != null)
                    {
                        // Takes the first config field named ApplyCopilotPermissions, compared
                        // with the current culture; the null-conditional chain gives null if
                        // PermissionsSettings or ConfigField is missing.
                        var copilotConfigField
                            = generalSettings.PermissionsSettings?.ConfigField?.Find(
                                cf => string.Compare(cf.Name, "ApplyCopilotPermissions",
                                    StringComparison.CurrentCulture) == 0);
                        // The field value must parse as a boolean: "true" or "True" approves,
                        // while "yes", an empty string or null fails to parse and leaves approval
                        // false.
                        if (copilotConfigField != null && bool.TryParse(copilotConfigField.Value, out bool copilotApprovedByAdmin))
                        {
                            isCopilotApprovedByAdmin = copilotApprovedByAdmin;
                        }
                        
                        // Model settings are read only after admin approval; without approval the
                        // hard-coded model name and version are sent to the view even if settings
                        // exist.
                        if(isCopilotApprovedByAdmin && generalSettings.CopilotModelSettings != null)
                        {
                            var copilotSetting = generalSettings.CopilotModelSettings?.ConfigField;
                            if (copilotSetting != null && copilotSetting.Count > 0 )
                            {
                                // Every entry is scanned, and later entries overwrite earlier
                                // ones, so if CopilotApiModel appears twice the last value wins.
                                // Names must match exactly and with the same case; other names are
                                // ignored.
                                foreach (var config in copilotSetting)
                                {
                                    if (config.Name.Equals("CopilotApiModel"))
                                    {
                                        copilotApiModel = config.Value;
                                    }
                                    else if (config.Name.Equals("CopilotModelVersions"))
                                    {
                                        copilotModelVersions = config.Value;
                                    }
                                }
                            }
                        }
                        
                    }
                }
            }

            // These four Copilot values are assigned on every request, so the view always receives
            // either the defaults or the resolved settings.
            ViewBag.IsCopilotApprovedByAdmin = isCopilotApprovedByAdmin;
            ViewBag.CopilotApiModel = copilotApiModel;
            ViewBag.CopilotModelVersions = copilotModelVersions;
            ViewBag.IsCopilotPlus = isCopilotPlus;
            
            // The app setting named by COPILOT_APPLICATION_URL is joined with the module base
            // path, then passed through SecurityHelper.SanitizeInput and URL-encoded for embedding
            // in the page. If the setting is missing, concatenating null leaves just the base
            // path.
            ViewBag.CopilotServiceUrl = HttpUtility.UrlEncode(SecurityHelper.SanitizeInput(
                System.Configuration.ConfigurationManager.AppSettings[COPILOT_APPLICATION_URL]
                + COPILOT_MODULE_BASE_URL));
            // The stakeholder branch works as an allow-list: it first disables every feature flag,
            // then re-enables flags one at a time for the features the stakeholder lookup returns.
            if (IsFeaturesAllowedForStakeholder())
            {
                ViewBag.IsStakeHolderLicense = true;
                // The BrowsePage, tab, toolbar, context menu and panel flags are assigned only in
                // this branch; for other users these ViewBag entries are never set and read as
                // null in the view.
                ViewBag.BrowsePage_AllTab = false;
                ViewBag.BrowsePage_Refresh = false;
                ViewBag.AllTab_Toolbar_Refresh = false;
                ViewBag.AllTab_Toolbar_OpenPackages = false;
                ViewBag.Package_AllTab_ContextMenu_CopyURL = false;
                ViewBag.OpenPackage_ResultsTab = false;
                ViewBag.OpenPackage_CompareTab = false;
                ViewBag.OpenPackage_VariantsTab = false;
                ViewBag.OpenPackage_InfoTab = false;
                ViewBag.ResultsTab_Toolbar_Version = false;
                ViewBag.ResultsTab_Toolbar_RightPanelDropdown = false;
                ViewBag.ResultsTab_Toolbar_OpenSmartView = false;
                ViewBag.ResultsTab_Toolbar_OpenADOEditor = false;
                ViewBag.ResultsTab_Toolbar_Search = false;
                ViewBag.ResultsTab_Toolbar_ColumnOptions = false;
                ViewBag.ResultsTab_ContextMenu_SmartView = false;
                ViewBag.ResultsTab_ContextMenu_OpenWorkItem = false;
                ViewBag.ResultsTab_Version_OpenVersion = false;
                ViewBag.ResultsTab_Version_Refresh = false;
                ViewBag.ResultsTab_SmartView_DetailsTab = false;
                ViewBag.ResultsTab_SmartView_LinksTab = false;
                ViewBag.ResultsTab_SmartView_AttachmentTab = false;
                ViewBag.RightPanel_AssociatedPackages = false;
                ViewBag.RightPanel_Search = false;
                ViewBag.RightPanel_ColumnOptions = false;
                ViewBag.CompareTab_Toolbar_CompareDropdown = false;
                ViewBag.CompareTab_Toolbar_OpenWorkItem = false;
                ViewBag.InfoTab_Toolbar_AssociatedMetaTemplate = false;
                ViewBag.InfoTab_Toolbar_DescriptionReadOnly = false;
                ViewBag.InfoTab_Toolbar_TagsReadOnly = false;
                // These reset the general toolbar flags that were set to true above; none of them
                // is re-enabled by the checks that follow.
                ViewBag.New = false;
                ViewBag.OpenEditor = false;
                ViewBag.Remove = false;
                ViewBag.SmartReport = false;
                ViewBag.Indent = false;
                ViewBag.Outdent = false;
                ViewBag.UpdateTemplate = false;
                ViewBag.ReviewRequest = false;
                ViewBag.CreateBaseline = false;
                ViewBag.SaveAsTemplate = false;
                ViewBag.CopyFile = false;
                ViewBag.InsertWorkItem = false;
                ViewBag.Rollback = false;
                ViewBag.OpenReview = false;
                ViewBag.CopyUrl = false;
                ViewBag.ExportFiles = false;
                ViewBag.EditWorkItems = false;
                // Allowed operations are looked up by the identification string of the version
                // packages tab. If the result or its AllowedFeatures is null, every flag stays
                // false and the stakeholder sees all of these features disabled.
                StakeHolderFeaturesAndOperations stakeholderAllowedResources = GetStakeHolderOperations(GetTabIdentificationString(CONST_VERSIONPACKAGES_TAB_STRING));
                if (stakeholderAllowedResources != null && stakeholderAllowedResources.AllowedFeatures != null)
                {
                    // Each check below is an independent, exact, case-sensitive match against one
                    // feature string. For example, a list holding only the BrowsePage.AllTab
                    // string sets BrowsePage_AllTab to true and leaves every other flag false.
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.BrowsePage.AllTab")))
                    {
                        ViewBag.BrowsePage_AllTab = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.BrowsePage.Refresh")))
                    {
                        ViewBag.BrowsePage_Refresh = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.AllTab.Toolbar.Refresh")))
                    {
                        ViewBag.AllTab_Toolbar_Refresh = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.AllTab.Toolbar.OpenPackages")))
                    {
                        ViewBag.AllTab_Toolbar_OpenPackages = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.AllTab.ContextMenu.CopyURL")))
                    {
                        ViewBag.Package_AllTab_ContextMenu_CopyURL = true;
                    }
                    // The OpenPackage tab flags for Results, Compare, Variants and Info are
                    // granted separately, so a stakeholder may see some tabs of an opened package
                    // and not others.
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.OpenPackage.ResultsTab")))
                    {
                        ViewBag.OpenPackage_ResultsTab = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.OpenPackage.CompareTab")))
                    {
                        ViewBag.OpenPackage_CompareTab = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.OpenPackage.VariantsTab")))
                    {
                        ViewBag.OpenPackage_VariantsTab = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.OpenPackage.InfoTab")))
                    {
                        ViewBag.OpenPackage_InfoTab = true;
                    }
                    // Results tab toolbar items are checked one by one; enabling the tab itself
                    // does not enable any of its toolbar buttons.
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.Version")))
                    {
                        ViewBag.ResultsTab_Toolbar_Version = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.RightPanelDropdown")))
                    {
                        ViewBag.ResultsTab_Toolbar_RightPanelDropdown = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.OpenSmartView")))
                    {
                        ViewBag.ResultsTab_Toolbar_OpenSmartView = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.OpenADOEditor")))
                    {
                        ViewBag.ResultsTab_Toolbar_OpenADOEditor = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.Search")))
                    {
                        ViewBag.ResultsTab_Toolbar_Search = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.ColumnOptions")))
                    {
                        ViewBag.ResultsTab_Toolbar_ColumnOptions = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.ResultsTab.ContextMenu.SmartView")))
                    {
                        ViewBag.ResultsTab_ContextMenu_SmartView = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.ResultsTab.ContextMenu.OpenWorkItem")))
                    {
                        ViewBag.ResultsTab_ContextMenu_OpenWorkItem = true;
                    }
                    // The Version submenu flags are separate from ResultsTab_Toolbar_Version, so
                    // each needs its own feature string to be enabled.
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.ResultsTab.Version.OpenVersion")))
                    {
                        ViewBag.ResultsTab_Version_OpenVersion = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.ResultsTab.Version.Refresh")))
                    {
                        ViewBag.ResultsTab_Version_Refresh = true;
                    }
                    // The SmartView detail, link and attachment tab flags are independent of the
                    // SmartView open actions checked above.
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.ResultsTab.SmartView.DetailsTab")))
                    {
                        ViewBag.ResultsTab_SmartView_DetailsTab = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.ResultsTab.SmartView.LinksTab")))
                    {
                        ViewBag.ResultsTab_SmartView_LinksTab = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.ResultsTab.SmartView.AttachmentTab")))
                    {
                        ViewBag.ResultsTab_SmartView_AttachmentTab = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.RightPanel.AssociatedPackages")))
                    {
                        ViewBag.RightPanel_AssociatedPackages = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.RightPanel.Search")))
                    {
                        ViewBag.RightPanel_Search = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.RightPanel.ColumnOptions")))
                    {
                        ViewBag.RightPanel_ColumnOptions = true;
                    }
                    // The feature string spells CompareDropDown with a capital D while the ViewBag
                    // key uses Dropdown; because the match is exact, the allowed feature must use
                    // the string's spelling.
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.CompareTab.Toolbar.CompareDropDown")))
                    {
                        ViewBag.CompareTab_Toolbar_CompareDropdown = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.CompareTab.Toolbar.OpenWorkItem")))
                    {
                        ViewBag.CompareTab_Toolbar_OpenWorkItem = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.InfoTab.Toolbar.AssociatedMetaTemplate")))
                    {
                        ViewBag.InfoTab_Toolbar_AssociatedMetaTemplate = true;
                    }
                    // The two ReadOnly flags become true only when their feature strings are
                    // present, and otherwise stay false like all the other flags.
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.InfoTab.Toolbar.DescriptionReadOnly")))
                    {
                        ViewBag.InfoTab_Toolbar_DescriptionReadOnly = true;
                    }
                    if (stakeholderAllowedResources.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.InfoTab.Toolbar.TagsReadOnly")))
                    {
                        ViewBag.InfoTab_Toolbar_TagsReadOnly = true;
                    }
                }
            }
            // Called with no view name, View() resolves the view by the action's name under the
            // VersionPackages area, and that view reads every ViewBag value set above.
            return View();
        }
    }
}
