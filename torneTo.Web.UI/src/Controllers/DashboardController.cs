/*
 * Builds the dashboard for the current project: DashboardPartialView turns each '#'-separated
 * entry of the WebAccessAreas app setting into a module tile with its create commands and a
 * pinned-item entry, and hands the result to the partial view through ViewData. Entries are
 * dropped when they are malformed, when their feature is not in AllowedFeatures, when their
 * container id is unknown, or when the project lacks something the module needs; that last case
 * also adds a notification. Under a FreeTrial license each create command is further gated by
 * IsContentAllowed, which looks up the stake-holder operations for the tab. DashBoardTeamRoomUrl
 * blocks on GetTfsTeamRoomUrl, which asks the configured service for the team room URL and returns
 * an empty string on any failure.
 */
#region References

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using torneTo.Web;
using torneTo.Web.Common;
using torneTo.Web.UI;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;

#endregion

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    ///     The Dashboard Controller will handle all of the request when user clicked on dashboard tab
    /// </summary>
    public class DashboardController : BaseController
    {
        #region Main Data Entities

        #region Constants

        #region Disable Features

        /// <summary>
        /// Uses the same six pipe-separated fields as a WebAccessAreas entry; splitting on '|'
        /// gives "Home", "", "Dashboard", "Index", "ig-dashboard-container", "", which are the
        /// name, tabId, controller, action, container id and identification positions read by
        /// DashboardPartialView. Its container id matches no case there, so an entry shaped like
        /// this would be skipped by the default branch.
        /// </summary>
        private const string CONST_DASHBOARD_TAB_STRING = @"Home||Dashboard|Index|ig-dashboard-container|";

        #endregion

        #region Tiles ID

        /// <summary>
        ///     Constant for smartofficelibrary container id
        /// </summary>
        private const string CONST_SMARTOFFICE_LIBRARY_CONTAINER_ID = "ig-sol-container";

        /// <summary>
        ///     Constant for simulation container id
        /// </summary>
        private const string CONST_SIMULATION_CONTAINER_ID = "ig-simulation-container";
        /// <summary>
        ///     Constant for trcaeability container id
        /// </summary>
        private const string CONST_TRACEABILITY_CONTAINER_ID = "ig-traceability-container";
        /// <summary>
        ///     Constant for baseline container id
        /// </summary>
        private const string CONST_BASELINE_CONTAINER_ID = "ig-baslining-container";
        /// <summary>
        ///     Constant for reviewmanagement container id
        /// </summary>
        private const string CONST_REVIEWMNGT_CONTAINER_ID = "ig-reviewmngt-container";

        /// <summary>
        ///     Constant for model container id
        /// </summary>
        private const string CONST_MODEL_CONTAINER_ID = "ig-model-container";

        /// <summary>
        ///     Constant for qwizard container id
        /// </summary>
        private const string CONST_QWIZARD_CONTAINER_ID = "ig-qwizard-container";

        /// <summary>
        ///     Constant for reporting container id
        /// </summary>
        private const string CONST_REPORTING_CONTAINER_ID = "ig-reporting-container";
        /// <summary>
        ///     Constant for bot container id
        /// </summary>
        private const string CONST_BOT_CONTAINER_ID = "ig-bot-container";
        /// <summary>
        ///     Constant for smartnote container id
        /// </summary>
        private const string CONST_SMARTNOTE_CONTAINER_ID = "ig-smartnote-container";
        /// <summary>
        ///     Constant for smartdocs container id
        /// </summary>
        private const string CONST_SMARTDOCS_CONTAINER_ID = "ig-smartdocs-container";

        #endregion

        #region Tiles Description

        /// <summary>
        ///     SmartOffice Library tile description
        /// </summary>
        private const string CONST_SMARTOFFICE_LIBRARY_TILE_DESC =
            @"Create and manage your content and documents. Organise your data or tracking processes";

        /// <summary>
        ///     Simulation tile description
        /// </summary>
        private const string CONST_SIMULATION_TILE_DESC = @"Create and manage your Simulation in minutes";

        /// <summary>
        ///     Baseline title description
        /// </summary>
        private const string CONST_BASELINE_TILE_DESC = @"Create, manage and compare your work-item baseline in minutes";

        /// <summary>
        ///     Model tile description
        /// </summary>
        private const string CONST_MODEL_TILE_DESC = @"Create and manage your Model diagrams";

        /// <summary>
        ///     Qwizard tile description
        /// </summary>
        private const string CONST_QWIZARD_TILE_DESC =
            @"Create and manage your question and answers in project elicitation process";

        /// <summary>
        ///     Reporting tile description
        /// </summary>
        private const string CONST_REPORTING_TILE_DESC = @"Create, manage and design your reports";

        /// <summary>
        ///     Review management tile description
        /// </summary>
        private const string CONST_REVIEWMNGT_TILE_DESC =
            "Create and manage yours and reviewers reviews";

        /// <summary>
        ///     AliceBot tile description
        /// </summary>
        private const string CONST_ALICEBOT_TILE_DESC =
            @"Create conversation for user to elicit requirements";

        /// <summary>
        ///     SmartNote tile description
        /// </summary>
        private const string CONST_SMARTNOTE_TILE_DESC =
            @"Gather and organize requirements";

        /// <summary>
        ///     SmartDocs tile description
        /// </summary>
        private const string CONST_SMARTDOCS_TILE_DESC =
            @"Author and manage requirements as Document";

        #endregion

        #region Tiles Color

        /// <summary>
        ///     SmartOffice Library tile color
        /// </summary>
        private const string CONST_SMARTOFFICE_LIBRARY_TILE_COLOR = @"#009ccc";

        /// <summary>
        ///     Simulation tile color
        /// </summary>
        private const string CONST_SIMULATION_TILE_COLOR = @"#68217a";
        /// <summary>
        ///     Baseline tile color
        /// </summary>
        private const string CONST_BASELINE_TILE_COLOR = @"#748189";

        /// <summary>
        ///     Review management tile color
        /// </summary>
        private const string CONST_REVIEWMNGT_TILE_COLOR = @"#007ACC";

        /// <summary>
        ///     Model tile color
        /// </summary>
        private const string CONST_MODEL_TILE_COLOR = @"#007ACC";

        /// <summary>
        ///     Qwizard tile color
        /// </summary>
        private const string CONST_QWIZARD_TILE_COLOR = @"#007ACC";

        /// <summary>
        ///     Reporting tile color
        /// </summary>
        private const string CONST_REPORTING_TILE_COLOR = @"#68217a";

        /// <summary>
        ///     SmartNote tile color
        /// </summary>
        private const string CONST_SMARTNOTE_TILE_COLOR = @"#007ACC";

        /// <summary>
        ///     SmartDocs tile color
        /// </summary>
        private const string CONST_SMARTDOCS_TILE_COLOR = @"#007ACC";

        /// <summary>
        ///     Alicebot tile color
        /// </summary>
        private const string CONST_ALICEBOT_TILE_COLOR = @"#007ACC";

        #endregion

        #region Tile Pinned Name

        /// <summary>
        ///     Simulation Pinned tile name
        /// </summary>
        private const string CONST_SIMULATION_PINNED_TILE_NAME = @"Mockups";

        /// <summary>
        ///     Baseline pinned tile name
        /// </summary>
        private const string CONST_BASELINE_PINNED_TILE_NAME = @"Baselines";

        /// <summary>
        ///     Trcaeability Pinned Tile Name
        /// </summary>
        private const string CONST_TRACEABILITY_PINNED_TILE_NAME = @"Traceability";

        /// <summary>
        ///     Simulation Scenario Pinned tile name
        /// </summary>
        private const string CONST_SIMULATION_SCENARIO_PINNED_TILE_NAME = @"Scenarios";
        /// <summary>
        ///     Simulation Use Case Pinned tile name
        /// </summary>
        private const string CONST_SIMULATION_USECASE_PINNED_TILE_NAME = @"Use cases";
        /// <summary>
        ///     Review management Pinned tile name
        /// </summary>
        private const string CONST_REVIEWMNGT_PINNED_TILE_NAME = @"Pending Reviews";

        /// <summary>
        ///     Model  Pinned tile name
        /// </summary>
        private const string CONST_DIAGRAM_PINNED_TILE_NAME = @"Diagrams";

        /// <summary>
        ///     Qwizard Pinned tile name
        /// </summary>
        private const string CONST_QWIZARD_PINNED_TILE_NAME = @"FAQ";
        /// <summary>
        ///     AliceBot Pinned tile name
        /// </summary>
        private const string CONST_ALICEBOT_PINNED_TILE_NAME = @"Alice Conversations";
        /// <summary>
        ///     Reporting Pinned tile name
        /// </summary>
        private const string CONST_REPORTING_PINNED_TILE_NAME = @"Reports";

        /// <summary>
        ///     SmartDocs Pinned tile name
        /// </summary>
        private const string CONST_SMARTDOCS_PINNED_TILE_NAME = @"Smart Docs";

        /// <summary>
        ///     SmartNote Pinned tile name
        /// </summary>
        private const string CONST_SMARTNOTE_PINNED_TILE_NAME = @"Smart Note";

        #endregion

        #region Pinned Tile Color

        /// <summary>
        ///     Simulation Pinned tile color
        /// </summary>
        private const string CONST_SIMULATION_PINNED_TILE_COLOR = @"#009ccc";

        /// <summary>
        ///     Baseline Pinned tile color
        /// </summary>
        private const string CONST_BASELINE_PINNED_TILE_COLOR = @"#009ccc";

        /// <summary>
        ///     Traceability Pinned tile color
        /// </summary>
        private const string CONST_TRACEABILITY_PINNED_TILE_COLOR = @"#009ccc";
        /// <summary>
        ///     Simulation Scenario Pinned tile color
        /// </summary>
        private const string CONST_SIMULATION_SCENARIO_PINNED_TILE_COLOR = @"#009ccc";
        /// <summary>
        ///     Simulation Use Case Pinned tile color
        /// </summary>
        private const string CONST_SIMULATION_USECASE_PINNED_TILE_COLOR = @"#009ccc";

        /// <summary>
        ///     Review managemnent Pinned tile color
        /// </summary>
        private const string CONST_REVIEWMNGT_PINNED_TILE_COLOR = @"#009ccc";

        /// <summary>
        ///     Model Pinned tile color
        /// </summary>
        private const string CONST_MODEL_PINNED_TILE_COLOR = @"#009ccc";

        /// <summary>
        ///     Qwizard Pinned tile color
        /// </summary>
        private const string CONST_QWIZARD_PINNED_TILE_COLOR = @"#009ccc";

        /// <summary>
        ///     Reporting Pinned tile color
        /// </summary>
        private const string CONST_REPORTING_PINNED_TILE_COLOR = @"#009ccc";

        /// <summary>
        ///     SmartNote Pinned tile color
        /// </summary>
        private const string CONST_SMARTNOTE_PINNED_TILE_COLOR = @"#009ccc";

        /// <summary>
        ///     SmartDocs Pinned tile color
        /// </summary>
        private const string CONST_SMARTDOCS_PINNED_TILE_COLOR = @"#009ccc";

        /// <summary>
        ///     AliceBot Pinned tile color
        /// </summary>
        private const string CONST_ALICEBOT_PINNED_TILE_COLOR = @"#009ccc";

        #endregion

        #region Content Name

        /// <summary>
        ///     Simulation content name
        /// </summary>
        private const string CONST_SIMULATION_CONTENT_NAME = @"Mockup";

        /// <summary>
        ///     Baseline content name
        /// </summary>
        private const string CONST_BASELINE_CONTENT_NAME = @"Baseline";

        /// <summary>
        ///     Trcaeability Content Name
        /// </summary>
        private const string CONST_TRACEABILITY_CONTENT_NAME = @"Traceability";

        /// <summary>
        ///     Simulation Scenario Content Name
        /// </summary>
        private const string CONST_SIMULATION_SCENARIO_CONTENT_NAME = @"Scenario";
        /// <summary>
        ///     Simulation use case Content Name
        /// </summary>
        private const string CONST_SIMULATION_USECASE_CONTENT_NAME = @"Use case";

        /// <summary>
        ///     Review management content name
        /// </summary>
        private const string CONST_REVIEWMNGT_CONTENT_NAME = @"Review Request";

        /// <summary>
        ///     Model content name
        /// </summary>
        private const string CONST_MODEL_CONTENT_NAME = @"Diagram";

        /// <summary>
        ///     Impact Analyzer content name
        /// </summary>
        private const string CONST_IMPACTANALYZE_NAME = @"Impact Analyzer";

        /// <summary>
        ///     Qwizard content name
        /// </summary>
        private const string CONST_QWIZARD_CONTENT_NAME = @"Topic";
        /// <summary>
        ///     Reporting content name
        /// </summary>
        private const string CONST_REPORTING_CONTENT_NAME = @"Report";
        /// <summary>
        ///     Bot content name
        /// </summary>
        private const string CONST_BOT_CONTENT_NAME = @"Chat";

        /// <summary>
        ///     SmartDocs content name
        /// </summary>
        private const string CONST_SMARTDOCS_CONTENT_NAME = @"Smart Docs";

        /// <summary>
        ///     SmartNote content name
        /// </summary>
        private const string CONST_SMARTNOTE_CONTENT_NAME = @"Page";

        /// <summary>
        ///     SmartDocs command name
        /// </summary>
        private const string CONST_SMARTDOCS_COMMAND_NAME = @"createNewSmartDocs";

        /// <summary>
        ///     SmartNote command name
        /// </summary>
        private const string CONST_SMARTNOTE_COMMAND_NAME = @"createNewSmartNote";

        #endregion

        #endregion

        #endregion

        /// <summary>
        ///     Main Action method for DashboardController
        /// </summary>
        public ActionResult Index()
        {
            // Setting SelectedTab before rendering lets the layout mark the dashboard tab; the
            // tiles themselves are not built here but by DashboardPartialView, which the page
            // requests separately.
            SelectedTab = CONST_DASHBOARD_TAB_STRING;
            return View();
        }

        #region Sets Selected Tab Method

        /// <summary>
        ///     This method is used to set a private field needed to select the Menu tab in Layout
        /// </summary>
        public void SetSelectedTab()
        {
            // Assigns the same value Index uses, so a caller can mark the dashboard tab as
            // selected without rendering the view.
            SelectedTab = CONST_DASHBOARD_TAB_STRING;
        }

        #endregion

        #region Dashboard Data

        /// <summary>
        ///     This method is used to send the Dashboard contents using Partial View
        /// </summary>
        public ActionResult DashboardPartialView()
        {
            DebugLogger.LogDebug(@"DashboardController.DashboardMainPartialView(): Start");
            // All collections start empty, so the view gets non-null lists and an
            // ImpactAnalyzeConfigData object even when no entry passes the filters below.
            var viewModel = new DashboardConfigData
            {
                ModuleConfigureData = new List<ModuleConfigData>(),
                PinnedItemsConfigData = new List<PinnedItemsConfigData>(),
                WorkItemTypes = new List<string>(),
                ImpactAnalyzeConfigData = new ImpactAnalyzeConfigData()
            };
            // The flags read here are later compared with the exact string "true", so "True" or
            // "1" in the configuration counts as off.
            var feedBackEnabled = WebConfigurationManager.AppSettings["EnableFeedBack"];
            var webAccessAreas = WebConfigurationManager.AppSettings["WebAccessAreas"];
            var showScenario = WebConfigurationManager.AppSettings["ShowScenario"];
            var showUsecase = WebConfigurationManager.AppSettings["ShowUsecase"];
            // WebAccessAreas must be present: splitting a missing (null) setting throws before any
            // tile is built. Each '#'-separated piece describes one candidate tile.
            var tabValues = webAccessAreas.Split(new[] { '#' });
            // The SmartOffice Library tile needs a portal site, so it is only offered when the
            // project info carries a PortalUri.
            var isSpDocumentLibIsAvailable = false;
            // Collects the reasons modules were hidden; it ends up in viewModel.NotificationList
            // for the view to show.
            var notificationList = new List<string>();
            // Counts only tiles whose isTileAllowed stays true, so it can be smaller than the
            // number of modules added to ModuleConfigureData.
            var tileCount = 0;

            if (TfsProjectInfo != null && TfsProjectInfo.PortalUri != null)
            {
                isSpDocumentLibIsAvailable = true;
            }
            for (var i = 0; i < tabValues.Length; i++)
            {
                // Empty pieces come from leading, trailing or doubled '#' separators; for example
                // "a#b#" splits into "a", "b" and "", and the last one is skipped here.
                if (string.IsNullOrEmpty(tabValues[i]))
                {
                    continue;
                }

                // Positions are read by index below: 0 is the tile name, 1 the tabId route value,
                // 2 the controller, 3 the action, 4 the container id used by the switch, and 5 the
                // feature identification.
                var subValues = tabValues[i].Split(new[] { '|' });
                // The current request's scheme is passed to Url.Action below, which makes the tile
                // URL absolute and keeps it on the same scheme as the page.
                var requestUri = Url.RequestContext.HttpContext.Request.Url.Scheme;

                // An entry needs exactly six fields and a non-empty identification that
                // AllowedFeatures contains; for example "Models|3|Model|Index|ig-model-container"
                // has only five fields and is skipped, as is any entry whose feature is not
                // allowed.
                if (subValues.Length != 6 || string.IsNullOrEmpty(subValues[5]) ||
                    !AllowedFeatures.Contains(subValues[5]))
                {
                    continue;
                }

                // Fresh per entry so commands from one module never leak into the next; tileDesc
                // and tileColor stay empty for any case that does not set them.
                var moduleConfigDataObj = new ModuleConfigData();
                var commandsConfigData = new List<CommandConfigData>();
                string tileDesc = string.Empty, tileColor = string.Empty;
                // Only the traceability case clears this; every other case that reaches the end of
                // the switch produces a visible, counted tile.
                var isTileAllowed = true;

                // The container id selects how the tile is configured; any id not listed reaches
                // the default branch and the entry is skipped.
                switch (subValues[4])
                {
                    case CONST_SMARTOFFICE_LIBRARY_CONTAINER_ID:
                        {
                            // The continue inside this switch applies to the enclosing for loop,
                            // so the entry is dropped before any module is added and only a
                            // notification remains.
                            if (!isSpDocumentLibIsAvailable)
                            {
                                notificationList.Add(
                                    @"No SPP Site configured for this project so SmartOffice Library is invisible");
                                continue;
                            }
                            // This tile gets a description and color but no create commands and no
                            // pinned item.
                            tileDesc = CONST_SMARTOFFICE_LIBRARY_TILE_DESC;
                            tileColor = CONST_SMARTOFFICE_LIBRARY_TILE_COLOR;
                            break;
                        }
                    case CONST_SIMULATION_CONTAINER_ID:
                        {
                            tileDesc = CONST_SIMULATION_TILE_DESC;
                            tileColor = CONST_SIMULATION_TILE_COLOR;
                            // Any module that reaches its case sets this, so one such module is
                            // enough for the view to show the pinned-items area.
                            viewModel.ShowPinnedItem = true;

                            // Under a FreeTrial license all simulation create commands depend on
                            // the tab's stake-holder operations allowing
                            // "torneTo.Web.Simulation.New"; otherwise they are added without that
                            // check.
                            if (LicenseInformation != null && LicenseInformation.LicenseType == LicenseType.FreeTrial)
                            {
                                if (IsContentAllowed(subValues[5], @"torneTo.Web.Simulation.New"))
                                {
                                    commandsConfigData.Add(new CommandConfigData
                                    {
                                        ContentType = CONST_SIMULATION_CONTENT_NAME,
                                        CommandName = @"createNewMockup",
                                        CommandValue = true,
                                        IsCommandAllowed = true
                                    });
                                    // Scenario creation is offered only when ShowScenario is
                                    // exactly "true".
                                    if (showScenario == "true")
                                    {
                                        commandsConfigData.Add(new CommandConfigData
                                        {
                                            ContentType = CONST_SIMULATION_SCENARIO_CONTENT_NAME,
                                            CommandName = @"createNewScenario",
                                            CommandValue = true,
                                            IsCommandAllowed = true
                                        });
                                    }
                                    // The && short-circuits, so CheckUseCaseLicenseStatus runs
                                    // only when ShowUsecase is "true"; both must hold for the
                                    // use-case command.
                                    if (showUsecase == "true" && CheckUseCaseLicenseStatus())
                                    {
                                        commandsConfigData.Add(new CommandConfigData
                                        {
                                            ContentType = CONST_SIMULATION_USECASE_CONTENT_NAME,
                                            CommandName = @"createNewUsecase",
                                            CommandValue = true,
                                            IsCommandAllowed = true
                                        });
                                    }

                                }
                            }
                            else
                            {
                                // Outside FreeTrial the same commands as above are added, without
                                // the stake-holder check.
                                commandsConfigData.Add(new CommandConfigData
                                {
                                    ContentType = CONST_SIMULATION_CONTENT_NAME,
                                    CommandName = @"createNewMockup",
                                    CommandValue = true,
                                    IsCommandAllowed = true
                                });

                                if (showScenario == "true")
                                {
                                    commandsConfigData.Add(new CommandConfigData
                                    {
                                        ContentType = CONST_SIMULATION_SCENARIO_CONTENT_NAME,
                                        CommandName = @"createNewScenario",
                                        CommandValue = true,
                                        IsCommandAllowed = true
                                    });
                                }
                                if (showUsecase == "true" && CheckUseCaseLicenseStatus())
                                {
                                    commandsConfigData.Add(new CommandConfigData
                                    {
                                        ContentType = CONST_SIMULATION_USECASE_CONTENT_NAME,
                                        CommandName = @"createNewUsecase",
                                        CommandValue = true,
                                        IsCommandAllowed = true
                                    });
                                }
                            }
                            // The feedback request flag is decided differently per license type;
                            // this FreeTrial branch can only assign false, and the true assignment
                            // exists only in the non-FreeTrial branch.
                            if (LicenseInformation != null && LicenseInformation.LicenseType == LicenseType.FreeTrial)
                            {
                                if (feedBackEnabled == @"true" && TfsProjectInfo != null && TfsProjectInfo.FeedbackAvailable &&
                                    !CommonUtility.HasConfigurationState(
                                        ConfigurationStateFields.IsProjectConfigurationFailed) &&
                                    IsContentAllowed(@"torneTo.Web.FeedBack", @"torneTo.Web.Simulation.New"))
                                {
                                    // Reached when feedback is enabled, the project supports it,
                                    // project configuration has not failed and the feedback
                                    // content is allowed for the trial.
                                    viewModel.ShowRequestFeedBackItem = false;
                                }
                            }
                            else if (feedBackEnabled == @"true" && TfsProjectInfo != null && TfsProjectInfo.FeedbackAvailable &&
                                     !CommonUtility.HasConfigurationState(
                                         ConfigurationStateFields.IsProjectConfigurationFailed))
                            {
                                // Outside FreeTrial the feedback item is shown when EnableFeedBack
                                // is "true", the project reports FeedbackAvailable and the project
                                // configuration has not failed.
                                viewModel.ShowRequestFeedBackItem = true;
                            }
                            // Pinned items are identified by the component name and file type
                            // joined with ';', so the simulation entry and the scenario and
                            // use-case entries below differ only in the part after the semicolon.
                            viewModel.PinnedItemsConfigData.Add(new PinnedItemsConfigData
                            {
                                Name = CONST_SIMULATION_PINNED_TILE_NAME,
                                Color = @"#009ccc",
                                ComponentName = ComponentName.torneToWebSimulation + @";" + FileType.Simulation
                            });
                            // The scenario and use-case pinned items use the same setting and
                            // license checks as their create commands, but do not depend on the
                            // FreeTrial stake-holder check.
                            if (showScenario == "true")
                            {
                                viewModel.PinnedItemsConfigData.Add(new PinnedItemsConfigData
                                {
                                    Name = CONST_SIMULATION_SCENARIO_PINNED_TILE_NAME,
                                    Color = @"#009ccc",
                                    ComponentName = ComponentName.torneToWebSimulation + @";" + FileType.Scenario
                                });
                            }
                            if (showUsecase == "true" && CheckUseCaseLicenseStatus())
                            {
                                viewModel.PinnedItemsConfigData.Add(new PinnedItemsConfigData
                                {
                                    Name = CONST_SIMULATION_USECASE_PINNED_TILE_NAME,
                                    Color = @"#009ccc",
                                    ComponentName = ComponentName.torneToWebSimulation + @";" + FileType.Usecase
                                });
                            }
                            break;
                        }
                    // Baselines have no FreeTrial check: the create command and the pinned item
                    // are added whenever the entry passes the common filters.
                    case CONST_BASELINE_CONTAINER_ID:
                        {
                            tileDesc = CONST_BASELINE_TILE_DESC;
                            tileColor = CONST_BASELINE_TILE_COLOR;
                            viewModel.ShowPinnedItem = true;

                            commandsConfigData.Add(new CommandConfigData
                            {
                                ContentType = CONST_BASELINE_CONTENT_NAME,
                                CommandName = @"createNewBaseline",
                                CommandValue = true,
                                IsCommandAllowed = true
                            });
                            // The baseline pinned item carries only the component name, with no
                            // ';' and file type part.
                            viewModel.PinnedItemsConfigData.Add(new PinnedItemsConfigData
                            {
                                Name = CONST_BASELINE_PINNED_TILE_NAME,
                                Color = @"#009ccc",
                                ComponentName = ComponentName.torneToWebBaseline.ToString()
                            });
                            break;
                        }
                    case CONST_TRACEABILITY_CONTAINER_ID:
                        {
                            // Traceability gets commands and a pinned item but no tile: the module
                            // is still added with IsTileAllowed false, empty description and
                            // color, and it is not counted in tileCount.
                            isTileAllowed=false;
                            viewModel.ShowPinnedItem = true;

                            commandsConfigData.Add(new CommandConfigData
                            {
                                ContentType = CONST_TRACEABILITY_CONTENT_NAME,
                                CommandName = @"createNewTraceability",
                                CommandValue = true,
                                IsCommandAllowed = true
                            });
                            viewModel.PinnedItemsConfigData.Add(new PinnedItemsConfigData
                            {
                                Name = CONST_TRACEABILITY_PINNED_TILE_NAME,
                                Color = @"#009ccc",
                                ComponentName = ComponentName.torneToWebTraceability.ToString()
                            });
                            break;
                        }
                    case CONST_REVIEWMNGT_CONTAINER_ID:
                        {
                            // Review management depends on the project supporting feedback;
                            // without it the entry is dropped with a notification instead of a
                            // tile.
                            if (TfsProjectInfo != null && TfsProjectInfo.FeedbackAvailable)
                            {
                                tileDesc = CONST_REVIEWMNGT_TILE_DESC;
                                tileColor = CONST_REVIEWMNGT_TILE_COLOR;
                                viewModel.ShowPinnedItem = true;

                                if (LicenseInformation != null &&
                                    LicenseInformation.LicenseType == LicenseType.FreeTrial)
                                {
                                    // The trial check is against
                                    // "torneTo.Web.ReviewManagement.New"; the pinned item below is
                                    // added regardless of its result.
                                    if (IsContentAllowed(subValues[5], @"torneTo.Web.ReviewManagement.New"))
                                    {
                                        commandsConfigData.Add(new CommandConfigData
                                        {
                                            ContentType = CONST_REVIEWMNGT_CONTENT_NAME,
                                            CommandName = @"createNewReview",
                                            CommandValue = true,
                                            IsCommandAllowed = true
                                        });
                                    }
                                }
                                else
                                {
                                    commandsConfigData.Add(new CommandConfigData
                                    {
                                        ContentType = CONST_REVIEWMNGT_CONTENT_NAME,
                                        CommandName = @"createNewReview",
                                        CommandValue = true,
                                        IsCommandAllowed = true
                                    });
                                }
                                viewModel.PinnedItemsConfigData.Add(new PinnedItemsConfigData
                                {
                                    Name = CONST_REVIEWMNGT_PINNED_TILE_NAME,
                                    Color = @"#009ccc",
                                    ComponentName = ComponentName.torneToWebReviewManagement.ToString()
                                });
                            }
                            else
                            {
                                notificationList.Add(
                                    @"Review and Feedback features are not supported in TFS 2010 templates");
                                // Like the SmartOffice case, this continue skips the rest of the
                                // loop body, so no module and no impact analyzer name are set for
                                // this entry.
                                continue;
                            }
                            break;
                        }
                    case CONST_MODEL_CONTAINER_ID:
                        {
                            tileDesc = CONST_MODEL_TILE_DESC;
                            tileColor = CONST_MODEL_TILE_COLOR;
                            viewModel.ShowPinnedItem = true;
                            if (LicenseInformation != null && LicenseInformation.LicenseType == LicenseType.FreeTrial)
                            {
                                // Under FreeTrial the diagram command needs
                                // "torneTo.Web.Model.New" in the tab's stake-holder operations;
                                // outside FreeTrial it is added unconditionally.
                                if (IsContentAllowed(subValues[5], @"torneTo.Web.Model.New"))
                                {
                                    commandsConfigData.Add(new CommandConfigData
                                    {
                                        ContentType = CONST_MODEL_CONTENT_NAME,
                                        CommandName = @"createNewModel",
                                        CommandValue = true,
                                        IsCommandAllowed = true
                                    });
                                }
                            }
                            else
                            {
                                commandsConfigData.Add(new CommandConfigData
                                {
                                    ContentType = CONST_MODEL_CONTENT_NAME,
                                    CommandName = @"createNewModel",
                                    CommandValue = true,
                                    IsCommandAllowed = true
                                });
                            }
                            // The diagram pinned item is keyed by the model component name
                            // followed by ';' and FileType.Scenario.
                            viewModel.PinnedItemsConfigData.Add(new PinnedItemsConfigData
                            {
                                Name = CONST_DIAGRAM_PINNED_TILE_NAME,
                                Color = @"#009ccc",
                                ComponentName = ComponentName.torneToWebModel + @";" + FileType.Scenario
                            });
                            break;
                        }
                    case CONST_SMARTDOCS_CONTAINER_ID:
                        {
                            tileDesc = CONST_SMARTDOCS_TILE_DESC;
                            tileColor = CONST_SMARTDOCS_TILE_COLOR;
                            viewModel.ShowPinnedItem = true;
                            // SmartDocs follows the same pattern as the model tile: trial-gated
                            // command, then an unconditional pinned item.
                            if (LicenseInformation != null && LicenseInformation.LicenseType == LicenseType.FreeTrial)
                            {
                                // The trial gate uses "torneTo.Web.SmartNote.LeftPanel.New", the
                                // same content name the SmartNote case checks, so both commands
                                // depend on one stake-holder entry.
                                if (IsContentAllowed(subValues[5], @"torneTo.Web.SmartNote.LeftPanel.New"))
                                {
                                    commandsConfigData.Add(new CommandConfigData
                                    {
                                        ContentType = CONST_SMARTDOCS_CONTENT_NAME,
                                        CommandName = CONST_SMARTDOCS_COMMAND_NAME,
                                        CommandValue = true,
                                        IsCommandAllowed = true
                                    });
                                }
                            }
                            else
                            {
                                commandsConfigData.Add(new CommandConfigData
                                {
                                    ContentType = CONST_SMARTDOCS_CONTENT_NAME,
                                    CommandName = CONST_SMARTDOCS_COMMAND_NAME,
                                    CommandValue = true,
                                    IsCommandAllowed = true
                                });
                            }
                            viewModel.PinnedItemsConfigData.Add(new PinnedItemsConfigData
                            {
                                Name = CONST_SMARTDOCS_PINNED_TILE_NAME,
                                Color = @"#009ccc",
                                ComponentName = ComponentName.torneToWebSmartDocs + @";" + FileType.SmartDocs
                            });
                            break;
                        }
                    case CONST_SMARTNOTE_CONTAINER_ID:
                        {
                            tileDesc = CONST_SMARTNOTE_TILE_DESC;
                            tileColor = CONST_SMARTNOTE_TILE_COLOR;
                            // Note content is created as a "Page" through
                            // CONST_SMARTNOTE_COMMAND_NAME; the license handling matches the
                            // SmartDocs case.
                            viewModel.ShowPinnedItem = true;
                            if (LicenseInformation != null && LicenseInformation.LicenseType == LicenseType.FreeTrial)
                            {
                                if (IsContentAllowed(subValues[5], @"torneTo.Web.SmartNote.LeftPanel.New"))
                                {
                                    commandsConfigData.Add(new CommandConfigData
                                    {
                                        ContentType = CONST_SMARTNOTE_CONTENT_NAME,
                                        CommandName = CONST_SMARTNOTE_COMMAND_NAME,
                                        CommandValue = true,
                                        IsCommandAllowed = true
                                    });
                                }
                            }
                            else
                            {
                                commandsConfigData.Add(new CommandConfigData
                                {
                                    ContentType = CONST_SMARTNOTE_CONTENT_NAME,
                                    CommandName = CONST_SMARTNOTE_COMMAND_NAME,
                                    CommandValue = true,
                                    IsCommandAllowed = true
                                });
                            }
                            viewModel.PinnedItemsConfigData.Add(new PinnedItemsConfigData
                            {
                                Name = CONST_SMARTNOTE_PINNED_TILE_NAME,
                                Color = @"#009ccc",
                                ComponentName = ComponentName.torneToWebSmartNote + @";" + FileType.SmartNote
                            });
                            break;
                        }
                    case CONST_QWIZARD_CONTAINER_ID:
                        {
                            tileDesc = CONST_QWIZARD_TILE_DESC;
                            tileColor = CONST_QWIZARD_TILE_COLOR;
                            viewModel.ShowPinnedItem = true;
                            if (LicenseInformation != null && LicenseInformation.LicenseType == LicenseType.FreeTrial)
                            {
                                // Under FreeTrial the topic command requires
                                // "torneTo.Web.QWizard.New".
                                if (IsContentAllowed(subValues[5], @"torneTo.Web.QWizard.New"))
                                {
                                    commandsConfigData.Add(new CommandConfigData
                                    {
                                        ContentType = CONST_QWIZARD_CONTENT_NAME,
                                        CommandName = @"createNewQwizard",
                                        CommandValue = true,
                                        IsCommandAllowed = true
                                    });
                                }
                            }
                            else
                            {
                                commandsConfigData.Add(new CommandConfigData
                                {
                                    ContentType = CONST_QWIZARD_CONTENT_NAME,
                                    CommandName = @"createNewQwizard",
                                    CommandValue = true,
                                    IsCommandAllowed = true
                                });
                            }
                            viewModel.PinnedItemsConfigData.Add(new PinnedItemsConfigData
                            {
                                Name = CONST_QWIZARD_PINNED_TILE_NAME,
                                Color = @"#009ccc",
                                ComponentName = ComponentName.torneToWebQWizard + @";" + FileType.QWizard
                            });
                            break;
                        }
                    case CONST_BOT_CONTAINER_ID:
                        {
                            tileDesc = CONST_ALICEBOT_TILE_DESC;
                            tileColor = CONST_ALICEBOT_TILE_COLOR;
                            viewModel.ShowPinnedItem = true;

                            if (LicenseInformation != null && LicenseInformation.LicenseType == LicenseType.FreeTrial)
                            {
                                // Under FreeTrial a conversation can be created only if
                                // "torneTo.Web.AliceBot.New.Conversation" is among the allowed
                                // features of the tab.
                                if (IsContentAllowed(subValues[5], @"torneTo.Web.AliceBot.New.Conversation"))
                                {
                                    commandsConfigData.Add(new CommandConfigData
                                    {
                                        ContentType = CONST_BOT_CONTENT_NAME,
                                        CommandName = @"createNewConversation",
                                        CommandValue = true,
                                        IsCommandAllowed = true
                                    });
                                }
                            }
                            else
                            {
                                commandsConfigData.Add(new CommandConfigData
                                {
                                    ContentType = CONST_BOT_CONTENT_NAME,
                                    CommandName = @"createNewConversation",
                                    CommandValue = true,
                                    IsCommandAllowed = true
                                });
                            }
                            viewModel.PinnedItemsConfigData.Add(new PinnedItemsConfigData
                            {
                                Name = CONST_ALICEBOT_PINNED_TILE_NAME,
                                Color = @"#009ccc",
                                ComponentName = ComponentName.torneToWebAliceBot + @";" + FileType.AliceBot
                            });
                            break;
                        }
                    // Reporting has no license check; its command and pinned item are added
                    // whenever the entry passes the common filters.
                    case CONST_REPORTING_CONTAINER_ID:
                        {
                            tileDesc = CONST_REPORTING_TILE_DESC;
                            tileColor = CONST_REPORTING_TILE_COLOR;
                            viewModel.ShowPinnedItem = true;

                            commandsConfigData.Add(new CommandConfigData
                            {
                                ContentType = CONST_REPORTING_CONTENT_NAME,
                                CommandName = @"createNewReport",
                                CommandValue = true,
                                IsCommandAllowed = true
                            });
                            viewModel.PinnedItemsConfigData.Add(new PinnedItemsConfigData
                            {
                                Name = CONST_REPORTING_PINNED_TILE_NAME,
                                Color = @"#009ccc",
                                ComponentName = ComponentName.torneToWebReporting + @";" + FileType.Reporting
                            });
                            break;
                        }
                    default:
                        // Unknown container ids, including the dashboard's own, skip the rest of
                        // the loop body without a notification.
                        continue;
                }
                // Example: entries for simulation, traceability and baseline give three modules in
                // ModuleConfigureData but a tileCount of 2.
                if (isTileAllowed)
                {
                    tileCount = tileCount + 1;
                }
                // The module takes its display name from field 0 and its id from field 4, the
                // container id that matched the switch.
                moduleConfigDataObj.Name = subValues[0];
                moduleConfigDataObj.Description = tileDesc;
                moduleConfigDataObj.TileColor = tileColor;
                // Builds an absolute URL from the entry: field 3 is the action, field 2 the
                // controller and field 1 the tabId route value; for "Models|3|Model|Index|..."
                // this is the Index action of Model with tabId=3 on the current scheme.
                moduleConfigDataObj.Url = Url.Action(subValues[3], subValues[2], new { tabId = subValues[1] }, requestUri);
                moduleConfigDataObj.Id = subValues[4];
                // The module takes this entry's command list; an empty list means the tile shows
                // no create commands.
                moduleConfigDataObj.CommandConfigureData = commandsConfigData;
                moduleConfigDataObj.IsTileAllowed = isTileAllowed;
                // The identification is kept so the client can relate the tile to the feature
                // checked against AllowedFeatures.
                moduleConfigDataObj.Identification = subValues[5];
                viewModel.ModuleConfigureData.Add(moduleConfigDataObj);
                // The impact analyzer name is set inside the loop, so it is only set once at least
                // one entry reaches this point; with no surviving entries the Name keeps whatever
                // value the new object started with. Repeated assignments write the same constant.
                if (LicenseInformation != null && LicenseInformation.LicenseType == LicenseType.FreeTrial)
                {
                    // Under FreeTrial the analyzer is offered only when
                    // "torneTo.Web.ImpactAnalyzer.AnalyzeWorkItem" is allowed for the
                    // "torneTo.Web.ImpactAnalyzer" tab.
                    if (IsContentAllowed(@"torneTo.Web.ImpactAnalyzer",
                        @"torneTo.Web.ImpactAnalyzer.AnalyzeWorkItem"))
                    {
                        viewModel.ImpactAnalyzeConfigData.Name = CONST_IMPACTANALYZE_NAME;
                    }
                }
                else
                {
                    viewModel.ImpactAnalyzeConfigData.Name = CONST_IMPACTANALYZE_NAME;
                }
            }
            viewModel.ServerName = TfsServerURL;
            viewModel.ProjectName = ProjectName;
            viewModel.CollectionName = ProjectCollectionName;
            // The notifications gathered for dropped SmartOffice Library and review management
            // entries are passed on as they are, in loop order.
            viewModel.NotificationList = notificationList;
            viewModel.VisableTileCount = tileCount;
            // A null team name becomes an empty string, so the view never receives null here.
            viewModel.TeamName = string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName;
            if (TfsProjectInfo != null && TfsProjectInfo.WorkItemTypes != null)
            {
                // ToList makes a new list, so sorting it leaves the project info's own collection
                // in its original order; when WorkItemTypes is null the empty list created at the
                // start is kept.
                viewModel.WorkItemTypes = TfsProjectInfo.WorkItemTypes.ToList();
                viewModel.WorkItemTypes.Sort();
            }

            // PartialView is returned without a model, so the view reads the configuration from
            // ViewData under the "ModulesConfigData" key; renaming the key means changing the view
            // too.
            ViewData["ModulesConfigData"] = viewModel;
            DebugLogger.LogDebug(@"DashboardController.DashboardMainPartialView(): End");
            return PartialView();
        }

        /// <summary>
        ///     Method that returns the team room url to the caller
        /// </summary>
        /// <returns>Returns the URL to the caller</returns>
        public ActionResult DashBoardTeamRoomUrl()
        {
            DebugLogger.LogDebug(@"DashboardController.DashBoardTeamRoomUrl(): Start");

            var teamRoomUrl = string.Empty;
            // Blocks on the task's Result to get the URL synchronously; GetTfsTeamRoomUrl catches
            // and logs its own exceptions, so a failed lookup yields an empty string rather than
            // an error.
            teamRoomUrl = GetTfsTeamRoomUrl().Result;
            DebugLogger.LogDebug(@"DashboardController.DashBoardTeamRoomUrl(): End");
            // AllowGet lets the JSON be returned to a GET request; the caller receives an object
            // whose TeamRoomUrl is empty when the lookup failed.
            return Json(new { TeamRoomUrl = teamRoomUrl }, JsonRequestBehavior.AllowGet);
        }

        #region Private Methods

        /// <summary>
        ///     Method that get the team room url from the server
        /// </summary>
        /// <returns>team room url as string</returns>
        private async Task<string> GetTfsTeamRoomUrl()
        {
            DebugLogger.LogDebug(@"DashboardController.GetTfsTeamRoomUrl(): start");
            // Stays empty unless a successful response is read, which is what the caller receives
            // on every failure path.
            var teamRoomUrl = string.Empty;
            try
            {
                // A missing ServiceAddress makes the Uri constructor below throw; that exception
                // is caught by the general handler and the method returns an empty string.
                var serviceUrl = ConfigurationManager.AppSettings[@"ServiceAddress"];

                using (var client = new HttpClient())
                {
                    client.BaseAddress =
                        new Uri(serviceUrl);
                    // Clearing before adding leaves JSON as the only accepted media type.
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(@"application/json"));
                    // TokenKey comes from the base controller and is sent as the "tokenkey" header
                    // on this request.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // The client waits up to ten minutes for the service before the request fails
                    // with an exception that the handlers below log.
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // The request URI is built by concatenation and is absolute, so the
                    // BaseAddress set above does not change it; taking Result waits synchronously
                    // and wraps failures in an AggregateException.
                    var responseMessage =
                        client.GetAsync(serviceUrl + @"/Services/ServerService.svc/teamroomurl/").Result;
                    // Non-success status codes are not treated as errors; they leave the URL
                    // empty.
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        // ReadAsAsync<string> deserializes the response body into a string, so the
                        // service is expected to return the URL as a JSON string value.
                        teamRoomUrl =
                            await responseMessage.Content.ReadAsAsync<string>();
                    }
                }
            }
            catch (AggregateException exception)
            {
                // Logs the inner exception when there is one, so the log shows the underlying HTTP
                // or network failure instead of the AggregateException wrapper.
                DebugLogger.LogError(exception.InnerException ?? exception);
            }
            catch (Exception exception)
            {
                // Covers everything else, such as a missing or invalid ServiceAddress or a body
                // that cannot be read as a string.
                DebugLogger.LogError(exception);
            }
            DebugLogger.LogDebug(@"DashboardController.GetTfsTeamRoomUrl(): End");
            return teamRoomUrl;
        }

        /// <summary>
        ///     Method that checks the whether content is allowed or not
        /// </summary>
        /// <param name="identifiIdentificationTabString">identification string of the tab</param>
        /// <param name="contentName">string that contains the content name</param>
        /// <returns>True if content is allowed and vice-versa</returns>
        private bool IsContentAllowed(string identifiIdentificationTabString, string contentName)
        {
            DebugLogger.LogDebug(@"DashboardController.DashboardMainPartialView():IsContentAllowed Start");
            var isAllowed = false;
            // Returns false outside FreeTrial and when no stake-holder operations are loaded;
            // every caller in this controller invokes it only inside a FreeTrial branch, where
            // false hides the command.
            if (LicenseInformation != null && LicenseInformation.LicenseType == LicenseType.FreeTrial &&
                LicenseInformation.StakeHolderOperations != null)
            {
                // The operations are looked up by the tab identification, such as field 5 of a
                // WebAccessAreas entry or a fixed feature name like "torneTo.Web.FeedBack".
                var adminObject = GetStakeHolderOperations(identifiIdentificationTabString);
                // Matching uses string.Equals, so the content name must match an allowed feature
                // exactly, including case; a null result from the lookup means not allowed.
                if (adminObject != null &&
                    adminObject.AllowedFeatures.Any(x => x.Equals(contentName)))
                {
                    isAllowed = true;
                }
            }
            DebugLogger.LogDebug(@"DashboardController.DashboardMainPartialView():IsContentAllowed End");
            return isAllowed;
        }
        #endregion

        #endregion
    }
}
