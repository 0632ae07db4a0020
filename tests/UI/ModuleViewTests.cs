/*
 * A theory checks that each module's main screen renders its Razor view. SignedIn gives a
 * controller the session values of a licensed sign-in and stores it in the static field opened.
 * Screens maps each module to its path, required feature, opening delegate, expected view path and
 * a page fragment. The theory calls the delegate, then passes opened and the result to
 * RazorViews.Open. The delegate must therefore call SignedIn before Open reads opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using Xunit;

namespace torneTo.Tests.UI
{
    /// <summary>
    /// Each module's screen opens behind the licence check: with the session that a licensed sign-in leaves (the module
    /// among the allowed features, a project connected), its main action answers its view, which the view engine finds,
    /// compiles and renders with the values the action sets, its panels' child actions included.
    /// </summary>
    public class ModuleViewTests
    {
        /// <summary>The controller whose screen a test opens.</summary>
        private static Controller opened;

        /// <summary>The controller of a request for path, in the session that CheckProductIsActivated and the project connection leave.</summary>
        internal static T SignedIn<T>(T controller, string path, string feature) where T : BaseController
        {
            // The routed request has to exist first, because the lines below write into its
            // headers and controller state.
            RazorViews.Request(controller, path);
            // The tab id "tab1" set here is the same one AdminPanel's Index is called with.
            controller.Request.Headers[BaseController.UI_GUID] = "tab1";
            controller.UserName = "alice";
            controller.UserDomain = "SAMPLE";
            controller.TokenKey = "token1";
            controller.TfsServerURL = "http://127.0.0.1/tfs";
            controller.ProjectCollectionName = "DefaultCollection";
            controller.ProjectName = "SampleProject";
            controller.ProjectUri = "vstfs:///Classification/TeamProject/1";
            // The licence is defined, activated and validated, and allows only the one feature
            // passed in, so each screen is opened with just the feature it needs.
            var licence = new LicenseInfo { ProductDefined = true, ProductActivated = true, LicenseValidated = true, LicenseType = LicenseType.MonthlySubscription, AllowedFeatures = new List<string> { feature } };
            controller.LicenseInformation = licence;
            controller.AllowedFeatures = licence.AllowedFeatures;
            controller.CurrentLicenseType = licence.LicenseType.ToString();
            controller.IsUserLoggedIn = true;
            // Open renders with this controller's context, so the last controller signed in is the
            // one whose screen is rendered.
            opened = controller;
            return controller;
        }

        [Fact]
        public void EveryViewCompiles()
        {
            // Reading All.Value compiles every view once and throws with the compiler's errors if
            // any view fails; finding the shared layout among the keys confirms the views were
            // collected.
            Assert.Contains("~/Views/Shared/_Layout.cshtml", RazorViews.All.Value.Keys);
        }

        /// <summary>Each module's main screen: its path, the licence feature it needs, its action, the view it answers and a part of the page (its panels' own where it has them).</summary>
        private static readonly Dictionary<string, Tuple<string, string, Func<string, string, ActionResult>, string, string>> Screens = new Dictionary<string, Tuple<string, string, Func<string, string, ActionResult>, string, string>>
        {
            { "AliceBot", Screen("/AliceBot/AliceBot/AliceBot", "torneTo.Web.AliceBot", (p, f) => SignedIn(new Web.UI.Areas.AliceBot.Controllers.AliceBotController(), p, f).AliceBot(), "~/Areas/AliceBot/Views/AliceBot/AliceBot.cshtml", "bot-help") },
            { "QWizard", Screen("/QWizard/QWizard/QWizard", "torneTo.Web.QWizard", (p, f) => SignedIn(new Web.UI.Areas.QWizard.Controllers.QWizardController(), p, f).QWizard(), "~/Areas/QWizard/Views/QWizard/QWizard.cshtml", "qwizard-main-panel") },
            { "SmartNote", Screen("/SmartNote/SmartNote/SmartNote", "torneTo.Web.SmartNote", (p, f) => SignedIn(new Web.UI.Areas.SmartNote.Controllers.SmartNoteController(), p, f).SmartNote(), "~/Areas/SmartNote/Views/SmartNote/SmartNote.cshtml", "smartnote-main-panel") },
            { "Reporting", Screen("/Reporting/Reporting/Reporting", "torneTo.Web.Reporting", (p, f) => SignedIn(new Web.UI.Areas.Reporting.Controllers.ReportingController(), p, f).Reporting(), "~/Areas/Reporting/Views/Reporting/Reporting.cshtml", "reporting-startup") },
            { "Traceability", Screen("/Traceability/Traceability/Traceability", "torneTo.Web.Traceability", (p, f) => SignedIn(new Web.UI.Areas.Traceability.Controllers.TraceabilityController(), p, f).Traceability(), "~/Areas/Traceability/Views/Traceability/Traceability.cshtml", "traceability-startup") },
            { "VersionPackages", Screen("/VersionPackages/VersionPackages/VersionPackagesMainPanelSplitter", "torneTo.Web.VersionPackageManagement", (p, f) => SignedIn(new Web.UI.Areas.VersionPackages.Controllers.VersionPackagesController(), p, f).VersionPackagesMainPanelSplitter(), "~/Areas/VersionPackages/Views/VersionPackages/VersionPackagesMainPanelSplitter.cshtml", "versionpackages-results") },
            { "ReviewMngt", Screen("/ReviewMngt/ReviewMngt/ReviewMngt", "torneTo.Web.ReviewManagement", (p, f) => SignedIn(new Web.UI.Areas.ReviewMngt.Controllers.ReviewMngtController(), p, f).ReviewMngt(), "~/Areas/ReviewMngt/Views/ReviewMngt/ReviewMngt.cshtml", "reviewmngt-startup") },
            { "Baseline", Screen("/RequirementToolkit/Baseline/ViewBaselines", "torneTo.Web.Baseline", (p, f) => SignedIn(new Web.UI.RequirementToolKit.Controllers.BaselineController(), p, f).ViewBaselines(), "~/Views/Baseline/ViewBaselines.cshtml", "ig-baslining-container") },
            { "ReferenceDocument", Screen("/ReferenceDocuments/ReferenceDocument/ViewReferenceDocument", "torneTo.Web.SmartOfficeLibrary", (p, f) => SignedIn(new Web.UI.ReferenceDocuments.Controllers.ReferenceDocumentController(), p, f).ViewReferenceDocument(), "~/Views/ReferenceDocument/ViewReferenceDocument.cshtml", "refdoc-files") },
            { "FormJS", Screen("/Simulation/FormJS/Index", "torneTo.Web.Simulation", (p, f) => SignedIn(new Web.UI.Simulation.Controllers.FormJSController(), p, f).Index(), "~/Areas/Simulation/Views/FormJS/Index.cshtml", "ig-simulation-container") },
            { "AdminPanel", Screen("/AdminPanel/Index", "torneTo.Web.VersionPackageManagement", (p, f) => SignedIn(new AdminPanelController(), p, f).Index("tab1"), "~/Views/AdminPanel/Index.cshtml", "<h2>Admin Panel</h2>") },
            { "FeedBack", Screen("/FeedBack/FeedBackRequest", "torneTo.Web.FeedBack", (p, f) => SignedIn(new FeedBackController(), p, f).FeedBackRequest(), "~/Views/FeedBack/FeedBackRequest.cshtml", "feedback-question-collection") },
            { "AllLinks", Screen("/AllLinks/ViewAllLinks", "torneTo.Web.AllLinkPlugin", (p, f) => SignedIn(new AllLinksController(), p, f).ViewAllLinks(7, "", false, true, true, "links1", "torneToWebSmartDocs", false, new[] { "LinkNew" }), "~/Views/AllLinks/AllLinks.cshtml", "btn-LinkNew") },
            { "Common", Screen("/Common/ViewImpactAnalyze", "torneTo.Web.ImpactAnalyzer", (p, f) => SignedIn(new CommonController(), p, f).ViewImpactAnalyze("7"), "~/Views/Common/ImpactAnalyze.cshtml", "impact-analyzer-grid") },
        };

        private static Tuple<string, string, Func<string, string, ActionResult>, string, string> Screen(string path, string feature, Func<string, string, ActionResult> open, string view, string part)
        {
            return Tuple.Create(path, feature, open, view, part);
        }

        /// <summary>
        /// One theory case per module name, taken from the keys of Screens.
        /// </summary>
        public static IEnumerable<object[]> Modules => Screens.Keys.Select(module => new object[] { module });

        [Theory]
        [MemberData(nameof(Modules))]
        public void ModuleScreenOpensItsView(string module)
        {
            var screen = Screens[module];
            // The delegate gets the screen's path (Item1) and its feature (Item2), signs in and
            // calls the action.
            ActionResult result = screen.Item3(screen.Item1, screen.Item2);
            // Open fails unless the result is a view; it returns the view's site path and the
            // rendered page.
            Tuple<string, string> page = RazorViews.Open(opened, result);
            // The engine must have found exactly the expected view file.
            Assert.Equal(screen.Item4, page.Item1);
            // A substring check: the fragment only has to appear somewhere in the page.
            Assert.Contains(screen.Item5, page.Item2);
        }
    }
}
