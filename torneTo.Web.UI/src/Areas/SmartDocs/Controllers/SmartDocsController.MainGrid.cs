/*
 * Serves the SmartDocs module's partial views and, for the main grid, fills ViewBag flags that
 * turn grid features on or off. The flags start from fixed defaults and app settings, then are
 * narrowed by the stakeholder licence check and the tab's allowed-feature list. SetSelectedTab
 * stores the SmartDocs tab string in the controller's SelectedTab state.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using Microsoft.Azure;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Configuration;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Mvc;
using System.Web.SessionState;

namespace torneTo.Web.UI.Areas.SmartDocs.Controllers
{
    /// <summary>
    /// Following class contains Action methods for SmartDocs Module
    /// </summary>
    public partial class SmartDocsController : UI.Controllers.BaseController,IFileManagement,
                                        ISearchableComponent, IWIManagment, ICountableComponent,
                                        IJobManagement, ISmartReportGenerator, Models.Interfaces.IBaselineComponent, ISaveAsTemplateComponent,IVersionable,
                                        ICopyable, IRollbackable
    {
        /// <summary>
        /// SmartDocs tab of the template designer
        /// </summary>
        /// <returns>returns respective partial view</returns>
        public ActionResult SmartDocsTemplateDesignerTab()
        {
            // With no view name given, MVC resolves the partial view from the action name,
            // SmartDocsTemplateDesignerTab.
            return PartialView();
        }

        /// <summary>
        /// SmartDocs Main Grid 
        /// </summary>
        /// <returns>returns respective partial view</returns>
        public ActionResult SmartDocsMainGrid()
        {
            // These are defaults only; the stakeholder check and the tab's allowed-feature list
            // below may overwrite all three.
            ViewBag.IsStakeHolderLicense = false;
            ViewBag.AddChildWorkItem = true;
            ViewBag.DragAndDrop = true;

            // App settings are passed to the view as raw strings, or null when a key is absent,
            // and are not parsed into booleans here.
            ViewBag.IsTreeGridInSmDocs = WebConfigurationManager.AppSettings["SmartDoc.Grid.IsTreeGrid"];
            ViewBag.IsExpandCollapseInGrid = WebConfigurationManager.AppSettings["SmartDoc.Grid.IsExpandCollape"];
            ViewBag.IsEnableSearch = WebConfigurationManager.AppSettings["SmartDoc.Search.Enable"];
            ViewBag.IsEnableSmartEditorRp = WebConfigurationManager.AppSettings["SmartDoc.SmartEditor.RightPanel.Enable"];

            ViewBag.TreeGridSerialCode = CONST_TREEGRID_SERIAL_CODE;
            ViewBag.FroalaSerialCode = CONST_FROALA_SERIAL_CODE;

            // The out message is exposed to the view as ConfigParameterField, and the returned
            // flag is combined with the licence features after the checks below.
            bool enableConfigParameter = GetConfigureParamFieldFromAdminPanel(out var msg);
            ViewBag.IsEnableConfigParameter = enableConfigParameter;
            ViewBag.ConfigParameterField = msg;
            // A stakeholder licence disables drag-and-drop and adding child work items before the
            // feature list is consulted.
            if (IsFeaturesAllowedForStakeholder())
            {
                ViewBag.IsStakeHolderLicense = true;
                ViewBag.DragAndDrop = false;
                ViewBag.AddChildWorkItem = false;
            }
            // When a feature list exists, AddChildWorkItem is reset to false and turned on only if
            // it is listed, while DragAndDrop is only ever set to true here. For example, a
            // stakeholder whose list holds only the drag-and-drop entry ends with AddChildWorkItem
            // false and DragAndDrop true.
            var operations = GetStakeHolderOperations(GetTabIdentificationString(CONST_SMARTDOCS_TAB_STRING));
            if (operations != null && operations.AllowedFeatures != null)
            {
                ViewBag.AddChildWorkItem = false;
                // string.Equals is an exact, case-sensitive ordinal match, so feature names must
                // match exactly.
                if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.AddChildWorkItem")))
                {
                    ViewBag.AddChildWorkItem = true;
                }
                if (operations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Grid.DragAndDrop")))
                {
                    ViewBag.DragAndDrop = true;
                }

            }

            // Condition for hiding/unhiding the Configure Parameter tab based on the Admin Panel enable/disable.
            ViewBag.IsEnableConfigParameter = (LicenseInformation?.AllowedFeatures != null && ViewBag.IsEnableConfigParameter) && LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ConfigureParameter"));

            // Resolves to the SmartDocsMainGrid partial view, which reads the ViewBag flags set
            // above.
            return PartialView();


        }

        /// <summary>
        /// SmartDocs Drop down for WI Template
        /// </summary>
        /// <returns>returns respective partial view</returns>
        public ActionResult SmartDocsJqxDropdown()
        {
            return PartialView("SmartDocsJqxDropdown");
        }

        /// <summary>
        /// SetSelectedTab
        /// </summary>
        public void SetSelectedTab()
        {
            // Marks SmartDocs as the active tab by storing the same tab constant that is used for
            // the stakeholder lookup.
            SelectedTab = CONST_SMARTDOCS_TAB_STRING;
        }
    }
}
