/*
 * Renders the partial views behind the work-item dialogs: rollback, adding or linking a work item,
 * and configuring or cloning parameters. Each action copies its request arguments into ViewBag for
 * the named view to read, with a debug entry at start and end. A private helper turns a text
 * revision state into BaselineCreationRevisionState and falls back to None.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using System.Security.Principal;
using System.Web.SessionState;
using System.Web.Configuration;
using System.Net.Http;
using System.Xml.XPath;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// Passes the caller's container id, drop-down list, footer check-box settings and
        /// rollback-type flag to the dialog view unchanged; no argument is checked or parsed here.
        /// </summary>
        public ActionResult RollbackWorkItemDialog(string containerId, string dropDownList, bool showCheckBoxInFooter, String checkBoxInFooterLabel, bool showTypeOfRollback)
        {
            DebugLogger.LogDebug("CommonController.RollbackWorkItemDialog(): Start");
            ViewBag.ControlId = containerId;
            ViewBag.DropDownList = dropDownList;
            ViewBag.ShowCheckBoxInFooter = showCheckBoxInFooter;
            ViewBag.CheckBoxInFooterLabel = checkBoxInFooterLabel;
            ViewBag.showTypeOfRollback = showTypeOfRollback;
            DebugLogger.LogDebug("CommonController.RollbackWorkItemDialog(): End");
            return PartialView("RollbackWorkItemDialog");
        }

        /// <summary>
        /// Sets the same five ViewBag entries as RollbackWorkItemDialog but renders the partial
        /// view rather than the dialog wrapper, so both views read identical keys.
        /// </summary>
        public ActionResult RollbackWorkItemPartialView(string containerId, string dropDownList, bool showCheckBoxInFooter, String checkBoxInFooterLabel, bool showTypeOfRollback)
        {
            DebugLogger.LogDebug("CommonController.RollbackWorkItemPartialView(): Start");
            ViewBag.ControlId = containerId;
            ViewBag.DropDownList = dropDownList;
            ViewBag.ShowCheckBoxInFooter = showCheckBoxInFooter;
            ViewBag.CheckBoxInFooterLabel = checkBoxInFooterLabel;
            ViewBag.showTypeOfRollback = showTypeOfRollback;
            DebugLogger.LogDebug("CommonController.RollbackWorkItemPartialView(): End");
            return PartialView("RollbackWorkItemPartialView");
        }

        /// <summary>
        /// Only the container id reaches the view, stored as ViewBag.ControlId like in every other
        /// action here.
        /// </summary>
        public ActionResult AddNewLinkedWorkItemDialog(string containerId)
        {
            DebugLogger.LogDebug("CommonController.AddNewLinkedWorkItemDialog(): Start");
            ViewBag.ControlId = containerId;
            DebugLogger.LogDebug("CommonController.AddNewLinkedWorkItemDialog(): End");
            return PartialView("AddNewLinkedWorkItemDialog");
        }
        /// <summary>
        /// Hands the container id to the view as ViewBag.ControlId.
        /// </summary>
        public ActionResult ConfigureParameterDialog(string containerId)
        {
            DebugLogger.LogDebug("CommonController.ConfigureParameterDialog(): Start");
            ViewBag.ControlId = containerId;
            DebugLogger.LogDebug("CommonController.ConfigureParameterDialog(): End");
            return PartialView("ConfigureParameterDialog");
        }

        /// <summary>
        /// Passes only the container id through ViewBag.ControlId.
        /// </summary>
        public ActionResult CloneConfigureParametersDialog(string containerId)
        {
            DebugLogger.LogDebug("CommonController.CloneConfigureParametersDialog(): Start");
            ViewBag.ControlId = containerId;
            DebugLogger.LogDebug("CommonController.CloneConfigureParametersDialog(): End");
            // The view name is shortened and differs from the action name, so renaming either side
            // means keeping this string in step.
            return PartialView("CloneConfigureParamsDialog");
        }

        public ActionResult AddNewLinkedWorkItemPartialView(string containerId)
        {
            DebugLogger.LogDebug("CommonController.AddNewLinkedWorkItemPartialView(): Start");
            ViewBag.ControlId = containerId;
            DebugLogger.LogDebug("CommonController.AddNewLinkedWorkItemPartialView(): End");
            return PartialView("AddNewLinkedWorkItemPartialView");
        }

        /// <summary>
        /// Same pattern as AddNewLinkedWorkItemDialog: the container id becomes ViewBag.ControlId.
        /// </summary>
        public ActionResult LinkToWorkItemDialog(string containerId)
        {
            DebugLogger.LogDebug("CommonController.LinkToWorkItemDialog(): Start");
            ViewBag.ControlId = containerId;
            DebugLogger.LogDebug("CommonController.LinkToWorkItemDialog(): End");
            return PartialView("LinkToWorkItemDialog");
        }

        /// <summary>
        /// Renders the link view's partial form with the container id as ViewBag.ControlId.
        /// </summary>
        public ActionResult LinkToWorkItemPartialView(string containerId)
        {
            DebugLogger.LogDebug("CommonController.LinkToWorkItemPartialView(): Start");
            ViewBag.ControlId = containerId;
            DebugLogger.LogDebug("CommonController.LinkToWorkItemPartialView(): End");
            return PartialView("LinkToWorkItemPartialView");
        }

        /// <summary>
        /// Converts a text revision state to the enum and never throws to the caller: null, empty
        /// or unparsable input all give None.
        /// </summary>
        private BaselineCreationRevisionState ParseBaselineCreationRevisionState(String baselineCreationRevState)
        {
            DebugLogger.LogStart("CommonController", "ParseBaselineCreationRevisionState");
            var baselineCreationRevisionState = BaselineCreationRevisionState.None;
            try
            {
                // Null or empty input skips parsing and keeps the None default.
                if (!String.IsNullOrEmpty(baselineCreationRevState))
                {
                    // Enum.Parse is case-sensitive here and also accepts numeric text, so "3"
                    // gives whatever value 3 maps to even if no named member has it.
                    baselineCreationRevisionState = (BaselineCreationRevisionState)Enum.Parse(typeof(BaselineCreationRevisionState), baselineCreationRevState);
                }
            }
            catch (Exception ex)
            {
                // An unknown name or whitespace-only text makes Enum.Parse throw; the error is
                // logged and the variable keeps None, so "Foo" returns None.
                DebugLogger.LogError("CommonController -- ParseBaselineCreationRevisionState" + ex);
            }
            DebugLogger.LogInfo("baselineCreationRevisionState value is" + baselineCreationRevisionState);
            DebugLogger.LogEnd("CommonController", "ParseBaselineCreationRevisionState");
            return baselineCreationRevisionState;
        }
    
    }
}
