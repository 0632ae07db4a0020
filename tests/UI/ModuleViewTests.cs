using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using Xunit;

namespace torneTo.Tests.UI
{
    /// <summary>
    /// Each module's screen opens behind the licence check: with the session that a licensed sign-in leaves (the module
    /// among the allowed features, a project connected), its main action answers its view, which the view engine finds
    /// and which compiles, with the model the action hands it.
    /// </summary>
    public class ModuleViewTests
    {
        static ModuleViewTests() { RazorViews.UseUiSettings(); }

        /// <summary>Every view of the UI, compiled together once.</summary>
        private static readonly Lazy<Dictionary<string, Type>> Compiled = new Lazy<Dictionary<string, Type>>(() => RazorViews.Compile(
            Directory.GetFiles(RazorViews.Root, "*.cshtml", SearchOption.AllDirectories)
                .Where(f => !f.Contains(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar) && !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
                .Select(f => "~/" + f.Substring(RazorViews.Root.Length + 1).Replace(Path.DirectorySeparatorChar, '/'))));

        /// <summary>The controller whose screen a test opens.</summary>
        private static Controller opened;

        /// <summary>The controller of a request for path, in the session that CheckProductIsActivated and the project connection leave.</summary>
        private static T SignedIn<T>(T controller, string path, string feature) where T : BaseController
        {
            RazorViews.Request(controller, path);
            controller.Request.Headers[BaseController.UI_GUID] = "tab1";
            controller.UserName = "alice";
            controller.UserDomain = "SAMPLE";
            controller.TokenKey = "token1";
            controller.TfsServerURL = "http://127.0.0.1/tfs";
            controller.ProjectCollectionName = "DefaultCollection";
            controller.ProjectName = "SampleProject";
            controller.ProjectUri = "vstfs:///Classification/TeamProject/1";
            var licence = new LicenseInfo { ProductDefined = true, ProductActivated = true, LicenseValidated = true, LicenseType = LicenseType.MonthlySubscription, AllowedFeatures = new List<string> { feature } };
            controller.LicenseInformation = licence;
            controller.AllowedFeatures = licence.AllowedFeatures;
            controller.CurrentLicenseType = licence.LicenseType.ToString();
            controller.IsUserLoggedIn = true;
            opened = controller;
            return controller;
        }

        /// <summary>The view that the action's answer names is found and compiled, and takes the model the action gives.</summary>
        private static string Opens(ActionResult result)
        {
            string path = RazorViews.Find(opened, result);
            Type page = Compiled.Value[path];
            object model = ((ViewResultBase)result).Model;
            Type modelType = page.BaseType.IsGenericType ? page.BaseType.GetGenericArguments()[0] : typeof(object);
            Assert.True(model == null || modelType.IsInstanceOfType(model), path + " takes " + modelType + ", not " + model?.GetType());
            return path;
        }

        [Fact]
        public void EveryViewCompiles()
        {
            Assert.Contains("~/Views/Shared/_Layout.cshtml", Compiled.Value.Keys);
        }

        /// <summary>Each module's main screen: its path, the licence feature it needs, its action and the view it answers.</summary>
        private static readonly Dictionary<string, Tuple<string, string, Func<string, string, ActionResult>, string>> Screens = new Dictionary<string, Tuple<string, string, Func<string, string, ActionResult>, string>>
        {
            { "AliceBot", Screen("/AliceBot/AliceBot/AliceBot", "torneTo.Web.AliceBot", (p, f) => SignedIn(new Web.UI.Areas.AliceBot.Controllers.AliceBotController(), p, f).AliceBot(), "~/Areas/AliceBot/Views/AliceBot/AliceBot.cshtml") },
            { "QWizard", Screen("/QWizard/QWizard/QWizard", "torneTo.Web.QWizard", (p, f) => SignedIn(new Web.UI.Areas.QWizard.Controllers.QWizardController(), p, f).QWizard(), "~/Areas/QWizard/Views/QWizard/QWizard.cshtml") },
            { "SmartNote", Screen("/SmartNote/SmartNote/SmartNote", "torneTo.Web.SmartNote", (p, f) => SignedIn(new Web.UI.Areas.SmartNote.Controllers.SmartNoteController(), p, f).SmartNote(), "~/Areas/SmartNote/Views/SmartNote/SmartNote.cshtml") },
            { "Reporting", Screen("/Reporting/Reporting/Reporting", "torneTo.Web.Reporting", (p, f) => SignedIn(new Web.UI.Areas.Reporting.Controllers.ReportingController(), p, f).Reporting(), "~/Areas/Reporting/Views/Reporting/Reporting.cshtml") },
            { "Traceability", Screen("/Traceability/Traceability/Traceability", "torneTo.Web.Traceability", (p, f) => SignedIn(new Web.UI.Areas.Traceability.Controllers.TraceabilityController(), p, f).Traceability(), "~/Areas/Traceability/Views/Traceability/Traceability.cshtml") },
            { "VersionPackages", Screen("/VersionPackages/VersionPackages/VersionPackagesMainPanelSplitter", "torneTo.Web.VersionPackageManagement", (p, f) => SignedIn(new Web.UI.Areas.VersionPackages.Controllers.VersionPackagesController(), p, f).VersionPackagesMainPanelSplitter(), "~/Areas/VersionPackages/Views/VersionPackages/VersionPackagesMainPanelSplitter.cshtml") },
            { "ReviewMngt", Screen("/ReviewMngt/ReviewMngt/ReviewMngt", "torneTo.Web.ReviewManagement", (p, f) => SignedIn(new Web.UI.Areas.ReviewMngt.Controllers.ReviewMngtController(), p, f).ReviewMngt(), "~/Areas/ReviewMngt/Views/ReviewMngt/ReviewMngt.cshtml") },
            { "Baseline", Screen("/RequirementToolkit/Baseline/ViewBaselines", "torneTo.Web.Baseline", (p, f) => SignedIn(new Web.UI.RequirementToolKit.Controllers.BaselineController(), p, f).ViewBaselines(), "~/Views/Baseline/ViewBaselines.cshtml") },
            { "ReferenceDocument", Screen("/ReferenceDocuments/ReferenceDocument/ViewReferenceDocument", "torneTo.Web.SmartOfficeLibrary", (p, f) => SignedIn(new Web.UI.ReferenceDocuments.Controllers.ReferenceDocumentController(), p, f).ViewReferenceDocument(), "~/Views/ReferenceDocument/ViewReferenceDocument.cshtml") },
            { "FormJS", Screen("/Simulation/FormJS/Index", "torneTo.Web.Simulation", (p, f) => SignedIn(new Web.UI.Simulation.Controllers.FormJSController(), p, f).Index(), "~/Areas/Simulation/Views/FormJS/Index.cshtml") },
            { "AdminPanel", Screen("/AdminPanel/Index", "torneTo.Web.VersionPackageManagement", (p, f) => SignedIn(new AdminPanelController(), p, f).Index("tab1"), "~/Views/AdminPanel/Index.cshtml") },
            { "FeedBack", Screen("/FeedBack/FeedBackRequest", "torneTo.Web.FeedBack", (p, f) => SignedIn(new FeedBackController(), p, f).FeedBackRequest(), "~/Views/FeedBack/FeedBackRequest.cshtml") },
            { "AllLinks", Screen("/AllLinks/ViewAllLinks", "torneTo.Web.AllLinkPlugin", (p, f) => SignedIn(new AllLinksController(), p, f).ViewAllLinks(7, "", false, true, true, "links1", "torneToWebSmartDocs", false, new[] { "LinkNew" }), "~/Views/AllLinks/AllLinks.cshtml") },
            { "Common", Screen("/Common/ViewImpactAnalyze", "torneTo.Web.ImpactAnalyzer", (p, f) => SignedIn(new CommonController(), p, f).ViewImpactAnalyze("7"), "~/Views/Common/ImpactAnalyze.cshtml") },
        };

        private static Tuple<string, string, Func<string, string, ActionResult>, string> Screen(string path, string feature, Func<string, string, ActionResult> open, string view)
        {
            return Tuple.Create(path, feature, open, view);
        }

        public static IEnumerable<object[]> Modules => Screens.Keys.Select(module => new object[] { module });

        [Theory]
        [MemberData(nameof(Modules))]
        public void ModuleScreenOpensItsView(string module)
        {
            var screen = Screens[module];
            Assert.Equal(screen.Item4, Opens(screen.Item3(screen.Item1, screen.Item2)));
        }
    }
}
