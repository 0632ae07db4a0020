/*
 * Serves the Version Packages tab views and searches an item tree for a server path. Each action
 * stores flags in ViewBag for its view to read. The result tab applies its flags in a fixed order,
 * and each step can overwrite an earlier one. It starts with defaults, then applies stakeholder
 * license limits, then the tab's allowed features, then license gating of the configure-parameter
 * flag.
 */
namespace torneTo.Web.UI.Areas.VersionPackages.Controllers
{
    #region Using Directives

    using System.Linq;
    using System.Web.Mvc;
    using torneTo.Web.UI.Controllers;
    using torneTo.Web.UI.Models;
    using torneTo.Web.UI.Models.Interfaces;
    using torneTo.Web.Common;

    #endregion Using Directives

    public partial class VersionPackagesController : BaseController, IFileManagement, IJobManagement, IWIManagment,
        IVersionable, IRollbackable, ISmartReportGenerator
    {
        #region Constants

        /// <summary>
        /// Stores the CONST_VERSIONPACKAGES_TAB_STRING value
        /// </summary>
        private const string CONST_VERSIONPACKAGES_TAB_STRING = "Version Packages|VersionPackages|VersionPackages|VersionPackages|ig-Versionpackage-container|torneTo.Web.VersionPackageManagement";

        #endregion Constants

        #region Partial Action Methods

        public ActionResult VersionPackagesInfoTab(string containerId)
        {
            // The caller's containerId goes to the view unchanged as ControlId, with no check for
            // null or empty.
            ViewBag.ControlId = containerId;
            return View();
        }

        public ActionResult VersionPackagesVariantsTab()
        {
            ViewBag.TreeGridSerialCode = CONST_TREEGRID_SERIAL_CODE;
            return View();
        }     

        public ActionResult VersionPackageResultTab()
        {
            ViewBag.AddChildWorkItem = true;
            ViewBag.DragAndDrop = true;
            // These three flags are the string "true", not bools like the two flags above.
            ViewBag.IsExpandCollapseInGrid = "true";
            ViewBag.IsEnableSearch = "true";
            ViewBag.IsEnableSmartEditorRp = "true";

            ViewBag.TreeGridSerialCode = CONST_TREEGRID_SERIAL_CODE;
            ViewBag.FroalaSerialCode = CONST_FROALA_SERIAL_CODE;
            bool isConfigParameterEnable;
            string parameterConfiguredFieldName;
            // The returned flag is only provisional, because the license check further down can
            // still switch it off.
            isConfigParameterEnable = GetConfigureParamFieldFromAdminPanel(out parameterConfiguredFieldName);
            ViewBag.IsEnableConfigParameter = isConfigParameterEnable;
            ViewBag.ConfigParameterField = parameterConfiguredFieldName;

            // A stakeholder license turns off drag-and-drop and child-item creation, though the
            // allowed-features check below can turn them back on.
            if (IsFeaturesAllowedForStakeholder())
            {
                ViewBag.IsStakeHolderLicense = true;
                ViewBag.DragAndDrop = false;
                ViewBag.AddChildWorkItem = false;               
            }

            // The stakeholder operations are looked up by the tab identifier taken from the
            // pipe-separated tab constant.
            StakeHolderFeaturesAndOperations stakeHolderOperations = GetStakeHolderOperations(GetTabIdentificationString(CONST_VERSIONPACKAGES_TAB_STRING));

            if (stakeHolderOperations != null && stakeHolderOperations.AllowedFeatures != null)
            {
                // With a feature list present, AddChildWorkItem is reset and comes back only on an
                // exact name match, while DragAndDrop can only be raised. For example, a
                // stakeholder whose list holds only the DragAndDrop feature ends with
                // AddChildWorkItem false and DragAndDrop true.
                ViewBag.AddChildWorkItem = false;
                if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.Toolbar.AddChildWorkItem")))
                {
                    ViewBag.AddChildWorkItem = true;
                }

                if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.VersionPackageManagement.Grid.DragAndDrop")))
                {
                    ViewBag.DragAndDrop = true;
                }
            }

            // The configure-parameter flag stays true only if the admin panel enabled it and the
            // license lists ConfigureParameter. A null license or a null feature list forces it
            // false.
            if (LicenseInformation?.AllowedFeatures != null && ViewBag.IsEnableConfigParameter)
            {
                ViewBag.IsEnableConfigParameter = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ConfigureParameter"));
            }
            else
            {
                ViewBag.IsEnableConfigParameter = false;
            }
            return View();
        }

        /// <summary>
        /// Renders the version package compare dropdown
        /// </summary>
        public ActionResult VersionPackageCompareDropdown()
        {
            return PartialView("VersionPackageCompareDropdown");
        }

        #endregion Partial Action Methods

        /// <summary>
        /// Method to check variant/other files exist in version or not recursively
        /// </summary>
        public bool CheckVersionPackFileExistRecursively(ScItemCollection itemCollection, string fileServePath)
        {
            // This is a depth-first search that stops at the first match. A null collection
            // returns false.
            bool isFileExist = false;
            if (itemCollection != null)
            {
                foreach (var item in itemCollection)
                {
                    // A folder that has children is searched rather than compared, so only leaves
                    // and empty folders are matched against the path.
                    if (item.IsFolder && item.hasChildren)
                    {
                        ScFolderItem folder = (ScFolderItem)item;
                        // A miss in a subfolder leaves the flag false and moves on to the next
                        // sibling. A hit ends the loop at once.
                        isFileExist= CheckVersionPackFileExistRecursively(folder.Children, fileServePath);
                        if (isFileExist)
                        {
                            break;
                        }
                    }
                    else if (item.RelServerPath == fileServePath)
                    {
                        isFileExist = true;
                        break;
                    }
                }
            }
            return isFileExist;
        }
    }
}
