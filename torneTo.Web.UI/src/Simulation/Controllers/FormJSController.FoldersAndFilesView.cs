/*
 * Builds the partial view for the simulation folders-and-files panel, passing it the page limits,
 * the list of file types to show and one flag per toolbar or context-menu action. Every action
 * flag starts enabled. When the stakeholder check applies, all flags are switched off, and only
 * those whose feature string appears in the stakeholder's allowed features are switched back on.
 * The simulation tab's feature set drives six flags, and a separate feedback feature set drives
 * the feedback-request flag.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using Kendo.Mvc.UI;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Syncfusion.HtmlConverter;
using Syncfusion.XlsIO;
using System;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.UI;
using System.Xml.Serialization;

namespace torneTo.Web.UI.Simulation.Controllers
{
    public partial class FormJSController : BaseController, IFileManagement, ICountableComponent, IJobManagement, ISmartReportGenerator
    {
        #region JavaScript Instances
        public ActionResult FoldersAndFilesPartialView()
        {
            DebugLogger.LogDebug("FormJSController.FoldersAndFilesPartialView() :: Start");
            ViewData["DraftPagesLimit"] = SimulationCoreController.DraftPagesLimit;
            ViewData["RecentPagesLimit"] = SimulationCoreController.RecentPagesLimit;


            // Simulation is always listed; Scenario and Usecase are appended as a comma-separated
            // list, e.g. "Simulation,Scenario,Usecase" when both are on.
            string filetypes = FileType.Simulation.ToString();
            // showScenario is compared to the exact lowercase string "true", so any other value,
            // including "True" or null, leaves Scenario out.
            if (showScenario == "true")
            {
                filetypes = filetypes + "," + FileType.Scenario.ToString();
            }
            // Because && short-circuits, the licence check runs only when showUsecase is "true",
            // and Usecase is added only when both conditions hold.
            if (showUsecase == "true" && CheckUseCaseLicenseStatus())
            {
                // Concatenating the enum value yields its name, the same text that ToString gives
                // on the Scenario line.
                filetypes = filetypes + "," + FileType.Usecase;
            }
            ViewData["filetypes"] = filetypes;

            #region check permission and unlock controls

            #region folder & File  control 

            // These defaults stand for users outside the stakeholder check and leave all seven
            // actions visible.
            ViewBag.SimNewBtn = true; // just for intial

            ViewBag.SimRefreshBtn = true;
            ViewBag.SimFeedBackRequest = true;
            ViewBag.SimRenameBtn = true;
            ViewBag.SimDeleteBtn = true;
            ViewBag.SimCopyBtn = true;
            ViewBag.SimPasteBtn = true;

            #endregion file


            #region check permission

            // For stakeholders the logic becomes an allow-list: everything is disabled first, so a
            // null operations object or a null feature list leaves every action hidden.
            if (IsFeaturesAllowedForStakeholder())
            {
                ViewBag.SimNewBtn = false;
                ViewBag.SimRefreshBtn = false;
                ViewBag.SimFeedBackRequest = false;
                ViewBag.SimRenameBtn = false;
                ViewBag.SimDeleteBtn = false;
                ViewBag.SimCopyBtn = false;
                ViewBag.SimPasteBtn = false;

                // The feature set is looked up by the simulation tab's identification string, and
                // each matching entry re-enables one button.
                StakeHolderFeaturesAndOperations stakeHolderOperations = GetStakeHolderOperations(GetTabIdentificationString(CONST_SIMULATION_TAB_STRING));
                if (stakeHolderOperations != null && stakeHolderOperations.AllowedFeatures != null)
                {
                    // Equals is an exact, case-sensitive match, so a feature string that differs
                    // only in case does not enable the button.
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.New")))
                    {
                        ViewBag.SimNewBtn = true;
                    }


                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.Refresh")))
                    {
                        ViewBag.SimRefreshBtn = true;
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.ContextMenu.Rename")))
                    {
                        ViewBag.SimRenameBtn = true;
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.ContextMenu.Delete")))
                    {
                        ViewBag.SimDeleteBtn = true;
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.ContextMenu.Copy")))
                    {
                        ViewBag.SimCopyBtn = true;
                    }
                    if (stakeHolderOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Simulation.ContextMenu.Paste")))
                    {
                        ViewBag.SimPasteBtn = true;
                    }

                }

                // Feedback permission comes from its own feature group rather than the simulation
                // tab, so a stakeholder can have simulation actions without feedback, or the
                // reverse.
                StakeHolderFeaturesAndOperations stakeHolderOperationsFeedback = GetStakeHolderOperations("torneTo.Web.FeedBack");
                if (stakeHolderOperationsFeedback != null && stakeHolderOperationsFeedback.AllowedFeatures != null)
                {
                    if (stakeHolderOperationsFeedback.AllowedFeatures.Any(x => x.Equals("torneTo.Web.FeedBack.RequestFeedBack")))
                    {
                        ViewBag.SimFeedBackRequest = true;
                    }
                }
            }
            #endregion check permission

            #endregion unlock


            DebugLogger.LogDebug("FormJSController.FoldersAndFilesPartialView() :: End");

            // With no view name given, MVC resolves the view named after this action.
            return PartialView();
        }
        #endregion JavaScript Instances
    }
}
