using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models.Interfaces;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// Finds the module controller behind a component name (the ComponentName values) so that one module can
    /// call another's hooks in-process, and holds the small helpers the pages share.
    /// </summary>
    public static partial class UIUtility
    {
        private const int RECENT_PROJECTS_COUNT = 10;

        /// <summary>The controller class of each component; where a component's hooks stand in several controllers, they are
        /// named one after another, separated by commas, and the first that does an interface's work serves it.</summary>
        private static readonly Dictionary<string, string> ComponentControllers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ComponentName.torneToWebBaseline.ToString(), "torneTo.Web.UI.RequirementToolKit.Controllers.BaselineController" },
            { ComponentName.torneToWebSimulation.ToString(), "torneTo.Web.UI.Simulation.Controllers.FormJSController,torneTo.Web.UI.Simulation.Controllers.SimulationCoreController" },
            { ComponentName.torneToWebTraceability.ToString(), "torneTo.Web.UI.Areas.Traceability.Controllers.TraceabilityController" },
            { ComponentName.torneToWebReviewManagement.ToString(), "torneTo.Web.UI.Areas.ReviewMngt.Controllers.ReviewMngtController" },
            { ComponentName.torneToWebModel.ToString(), "torneTo.Web.UI.Controllers.ModelController" },
            { ComponentName.torneToVstsQueriesSmartReport.ToString(), "torneTo.Web.UI.Controllers.VSOTorneTo4TFSController" },
            { ComponentName.torneToVstsBacklogsSmartReport.ToString(), "torneTo.Web.UI.Controllers.VSOTorneTo4TFSController" },
            { ComponentName.torneToVstsTestPlanSmartReport.ToString(), "torneTo.Web.UI.Controllers.VSOTorneTo4TFSController" },
            { ComponentName.torneToWebQWizard.ToString(), "torneTo.Web.UI.Areas.QWizard.Controllers.QWizardController" },
            { ComponentName.torneToWebReporting.ToString(), "torneTo.Web.UI.Areas.Reporting.Controllers.ReportingController" },
            { ComponentName.torneToWebSmartNote.ToString(), "torneTo.Web.UI.Areas.SmartNote.Controllers.SmartNoteController" },
            { ComponentName.torneToWebSmartDocs.ToString(), "torneTo.Web.UI.Areas.SmartDocs.Controllers.SmartDocsController" },
            { ComponentName.torneToWebAliceBot.ToString(), "torneTo.Web.UI.Areas.AliceBot.Controllers.AliceBotController" },
            { ComponentName.torneToWebVersionPackages.ToString(), "torneTo.Web.UI.Areas.VersionPackages.Controllers.VersionPackagesController" },
            { "torneToWebTfsWorkItem", "torneTo.Web.UI.Controllers.WorkItemManagementController" }
        };

        /// <summary>
        /// A new controller of the component, sharing the caller's request; null when the component is unknown,
        /// its controller is not part of this build, or it does not do T's work.
        /// </summary>
        private static T GetComponent<T>(string componentName, ControllerContext controllerContext) where T : class
        {
            string typeName;
            if (string.IsNullOrEmpty(componentName) || !ComponentControllers.TryGetValue(componentName, out typeName))
                return null;
            Type type = typeName.Split(',').Select(name => typeof(UIUtility).Assembly.GetType(name)).FirstOrDefault(t => t != null && typeof(T).IsAssignableFrom(t));
            if (type == null)
                return null;
            var controller = (Controller)Activator.CreateInstance(type);
            controller.ControllerContext = controllerContext;
            return controller as T;
        }

        public static IFileManagement GetModuleController(string componentName, ControllerContext controllerContext) => GetComponent<IFileManagement>(componentName, controllerContext);
        public static IVersionable GetModuleVersionController(string componentName, ControllerContext controllerContext) => GetComponent<IVersionable>(componentName, controllerContext);
        public static IRollbackable GetRollbackVersionModuleController(string componentName, ControllerContext controllerContext) => GetComponent<IRollbackable>(componentName, controllerContext);
        public static ICopyable GetCopyableFileModuleController(string componentName, ControllerContext controllerContext) => GetComponent<ICopyable>(componentName, controllerContext);
        public static IBaselineComponent GetBaselineableComponent(string componentName, ControllerContext controllerContext) => GetComponent<IBaselineComponent>(componentName, controllerContext);
        public static ICopyWorkItem GetCopyWorkItemComponent(string componentName, ControllerContext controllerContext) => GetComponent<ICopyWorkItem>(componentName, controllerContext);
        public static ISearchableComponent GetSearchableComponent(string componentName, ControllerContext controllerContext) => GetComponent<ISearchableComponent>(componentName, controllerContext);
        public static ISuggestionComponent GetSuggestionComponent(string componentName, ControllerContext controllerContext) => GetComponent<ISuggestionComponent>(componentName, controllerContext);
        public static ICountableComponent GetCountableComponent(string componentName, ControllerContext controllerContext) => GetComponent<ICountableComponent>(componentName, controllerContext);
        public static ISmartReportGenerator GetSmartReportManager(string componentName, ControllerContext controllerContext) => GetComponent<ISmartReportGenerator>(componentName, controllerContext);
        public static IProjectConnection GetProjectConnectionManager(string componentName, ControllerContext controllerContext) => GetComponent<IProjectConnection>(componentName, controllerContext);

        /// <summary>The component's job hooks; the controller also gets the caller's Url helper for the job links.</summary>
        public static IJobManagement GetJobManager(string componentName, ControllerContext controllerContext, UrlHelper url)
        {
            IJobManagement jobManager = GetComponent<IJobManagement>(componentName, controllerContext);
            var controller = jobManager as Controller;
            if (controller != null)
                controller.Url = url;
            return jobManager;
        }

        /// <summary>The workspace page's address for an action of PeldaDex4TFS (Index, IgExternalCommand).</summary>
        public static string GetApplicationBaseUrl(UrlHelper url, string actionName)
        {
            return url.Action(actionName, "PeldaDex4TFS", new { area = "" });
        }

        /// <summary>The account of a work item identity "Display Name &lt;DOMAIN\account&gt;"; the name itself when it has none.</summary>
        public static string GetValidUserAccountName(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                return string.Empty;
            Match account = Regex.Match(userName, "<([^<>]+)>\\s*$");
            return account.Success ? account.Groups[1].Value.Trim() : userName.Trim();
        }

        /// <summary>How many recent projects the project list keeps.</summary>
        public static int GetRecentProjectsCount()
        {
            return RECENT_PROJECTS_COUNT;
        }

        /// <summary>The readable name of a component: "torneToWebReviewManagement" gives "Review Management".</summary>
        public static string GetComponentDisplayName(string componentName)
        {
            string name = Regex.Replace(componentName ?? string.Empty, "^torneTo(Web|Vsts)", string.Empty);
            return Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
        }

        public static string GetSuccessMessage(WAStatusCode statusCode)
        {
            return WAStatusCodeExternsion.StatusDescription(statusCode);
        }

        /// <summary>The bundles a module tab's page includes; the review dialog comes with the modules that start reviews.</summary>
        public static MRScriptBundle GetMRScriptBundle(string selectedTab)
        {
            string tab = (selectedTab ?? string.Empty).ToLowerInvariant();
            return new MRScriptBundle
            {
                KendoScriptBundle = "~/bundles/kendo",
                JQXScriptBundle = "~/bundles/jqx",
                IGPluginScriptBundle = "~/bundles/igplugins",
                OtherScriptBundle = "~/bundles/other",
                OtherStylesBundle = "~/Content/otherstyles",
                SfScriptBundle = "~/bundles/sf",
                SfCommonScriptBundle = "~/bundles/sfcommon",
                SfDependentBundle = "~/bundles/sfdependent",
                IncludeReviewDialog = new[] { "baseline", "reviewmanagement", "smartdocs", "traceability" }.Contains(tab),
                IncludeFreeLancerBundles = false,
                FreeLancerScriptBundle = "~/bundles/freelancer",
                FreeLancerStylesBundle = "~/Content/freelancer"
            };
        }
    }
}
