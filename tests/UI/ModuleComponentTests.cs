/*
 * Tests the UI's module controllers against real services hosted over HTTP. Connected opens a
 * session in process through ReviewManagementServiceTests.Connect, optionally prepares data on it,
 * and returns its token. Each test then hosts one service with ServiceHttpTests.Host and creates a
 * ConnectedTab in a settings domain whose ServiceAddress is that host's root, so the controller
 * actions call that service with the token. ConnectedTab's methods return the actions' data as
 * JSON strings, which the tests read with JObject and JArray. A few tests build a controller
 * directly and render its Razor view to check attributes in the page.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using Kendo.Mvc.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using torneTo.BAL;
using torneTo.Tests.Services;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Services;
using torneTo.Web.UI.Controllers;
using Xunit;

namespace torneTo.Tests.UI
{
    /// <summary>The modules' screens on a connected tab, each over the component or service their scripts reach.</summary>
    public class ModuleComponentTests
    {
        /// <summary>The UI's actions on a connected tab, in a domain whose ServiceAddress is the hosted services' root.</summary>
        public class ConnectedTab : UiOverServices
        {
            public static ConnectedTab Over(ServiceHostBase services)
            {
                return Common.SettingsDomain.Create<ConnectedTab>("ServiceAddress", services.BaseAddresses[0].GetLeftPart(UriPartial.Authority));
            }

            /// <summary>
            /// Each action's data becomes a JSON string, the form the tests parse.
            /// </summary>
            private static string Json(object data) => JsonConvert.SerializeObject(data);

            public string[] SearchWorkItems(string token, string id, string word)
            {
                var common = Tab(new CommonController(), "/Common/SearchForWorkItem", token);
                var workspace = Tab(new PeldaDex4TFSController(), "/PeldaDex4TFS/SearchForTorneTo", token);
                // Three answers in order: the work item suggestions by id, the suggestions by a
                // title word with false as second argument, and the workspace search in the TFS
                // work item component.
                return new[] { Json(common.SearchForWorkItem(id).Result.Data), Json(common.SearchForWorkItem(word, false).Result.Data),
                    Json(workspace.SearchForTorneTo(word, "torneToWebTfsWorkItem/torneToWebTfsWorkItem").Result.Data) };
            }

            /// <summary>The dashboard's baseline count (Common/GetCounts), asked twice as the dashboard asks it again.</summary>
            public string[] BaselineCounts(string token)
            {
                var common = Tab(new CommonController(), "/Common/GetCounts", token);
                // The same controller is asked twice, so the second answer shows what a repeated
                // dashboard request gets.
                return new[] { Json(common.GetCounts("torneToWebBaseline").Result.Data), Json(common.GetCounts("torneToWebBaseline").Result.Data) };
            }

            public string WorkItemsAt(string token, int[] ids, int[] revisions)
            {
                // Ids and revisions pair by position: ids {1, 2} with revisions {1, 2} ask for
                // item 1 at revision 1 and item 2 at revision 2.
                return Tab(new WorkItemManagementController(), "/WorkItemManagement/GetWorkItemByIds", token).GetWorkItemByIds(ids.ToList(), null, revisions: revisions.ToList());
            }

            /// <summary>The dashboard's QWizard count, asked until its tree job has ended; then the workspace search of the tree.</summary>
            public string[] QWizardCountAndSearch(string token, string name)
            {
                var common = Tab(new CommonController(), "/Common/GetCounts", token);
                string count = null;
                // At most 100 tries 200 ms apart, about 20 seconds, until the answer no longer
                // contains "IsPending":true. The last answer is returned even if it is still
                // pending.
                for (int i = 0; i < 100 && (count == null || count.Contains("\"IsPending\":true")); i++, Thread.Sleep(200))
                    count = Json(common.GetCounts("torneToWebQWizard;QWizard").Result.Data);
                var workspace = Tab(new PeldaDex4TFSController(), "/PeldaDex4TFS/SearchForTorneTo", token);
                // The search runs after the count loop, once the tree the count waited on should
                // be complete.
                return new[] { count, Json(workspace.SearchForTorneTo(name, "torneToWebQWizard/QWIZARD").Result.Data) };
            }

            public string PageLinks(string token, string pageId)
            {
                var formJs = Tab(new Web.UI.Simulation.Controllers.FormJSController(), "/Simulation/FormJS/PopulateAllLinksListView", token);
                return Json(((JsonResult)formJs.PopulateAllLinksListView(new DataSourceRequest(), pageId)).Data);
            }

            public string Artifacts(string token, int workItemId)
            {
                return Json(((JsonResult)Tab(new VSOTorneTo4TFSController(), "/VSOTorneTo4TFS/SearchMRArtifacts", token).SearchMRArtifacts(workItemId)).Data);
            }

            /// <summary>A variant of the package asked for with variants of its sub-packages, as the variant dialog posts it.</summary>
            public string PackageVariantWithSubPackageVariants(string token, string sourcePackageId, string name, string template)
            {
                var packages = Tab(new Web.UI.Areas.VersionPackages.Controllers.VersionPackagesController(), "/VersionPackages/VersionPackages/CreatePackageVariant", token);
                // The controller gets alice as its signed-in user before the variant is created.
                packages.LoginUserInfo = new TfsUserInfo { Id = "5a1e0000-0000-0000-0000-0000000000a1", AccountName = "alice", DisplayName = "Alice Admin", EmailAddress = "alice@sample.local", DomainName = "SAMPLE" };
                // createSubPkgVariant asks for variants of the sub-packages too, and prefix "v_"
                // goes before each sub-package's name, as the test at 625 checks.
                return Json(packages.CreatePackageVariant(sourcePackageId, name, "/", template, createSubPkgVariant: true, prefix: "v_").Data);
            }

            /// <summary>The report's sections (a component and a report path each) as the reporting screen posts them, each path encrypted and Base64URL-encoded.</summary>
            public string SmartSections(string token, string[] componentsAndReportPaths)
            {
                // Each path is encrypted with CommonUtility.EncryptString and Base64-encoded, then
                // made URL-safe: "=" padding is trimmed, "+" becomes "-" and "/" becomes "_".
                Func<string, string> posted = path => Convert.ToBase64String(Encoding.UTF8.GetBytes(CommonUtility.EncryptString(path, "<passphrase>", "<salt>", "MD5", 3, "<initial-vector>", 256))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                var sections = new Web.Common.Entities.Report.SmartSectionCollection();
                // The array is read in pairs: even index the component name, odd index its report
                // path. An odd length would read past the end.
                for (int i = 0; i < componentsAndReportPaths.Length; i += 2)
                    sections.Add(new Web.Common.Entities.Report.SmartSection { ComponentName = componentsAndReportPaths[i], ReportPath = posted(componentsAndReportPaths[i + 1]), CssPath = posted("/nonexistent/Report.css"), QueryGuid = Guid.Empty.ToString() });
                return Json(Tab(new Web.UI.Areas.Reporting.Controllers.ReportingController(), "/Reporting/Reporting/GetSmartSectionsHtmlFromTask", token).GetSmartSectionsHtmlFromTask(sections).Result.Data);
            }
        }

        /// <summary>Calls the services in process on alice's connected session; answers her token.</summary>
        private static string Connected(Action<string> withSession = null)
        {
            string token = ReviewManagementServiceTests.Connect();
            try
            {
                // The callback runs while the session's context is current, so services it calls
                // act on alice's session.
                withSession?.Invoke(token);
            }
            finally
            {
                // HttpContext.Current is cleared even if the callback fails, so later calls on
                // this thread do not see the session's context.
                HttpContext.Current = null;
            }
            return token;
        }

        [Fact]
        public void TheWorkItemSuggestionsAndTheWorkspaceSearchFindAWorkItemByItsIdAndAWordOfItsTitle()
        {
            string token = Connected();
            using (var services = ServiceHttpTests.Host<ProjectService, IProjectService>())
            {
                string[] found = ConnectedTab.Over(services).SearchWorkItems(token, "2", "password");

                // Searching by id "2" must yield exactly one suggestion, whose itemUrl is "2".
                Assert.Equal(new[] { "2" }, JArray.Parse(found[0]).Select(item => (string)item["itemUrl"]));
                Assert.Contains("2", JArray.Parse(found[1]).Select(item => (string)item["itemUrl"]));
                Assert.Contains("User signs in with a password", JArray.Parse(found[2]).Select(item => (string)item["title"]));
            }
        }

        [Fact]
        public void WorkItemsAskedAtRevisionsComeAtThoseRevisions()
        {
            string token = Connected();
            using (var services = ServiceHttpTests.Host<ProjectService, IProjectService>())
            {
                // Items come back in the order asked, each at the revision given in the same
                // position.
                JArray items = JArray.Parse(ConnectedTab.Over(services).WorkItemsAt(token, new[] { 1, 2 }, new[] { 1, 2 }));

                Assert.Equal(new[] { "1-1", "2-2" }, items.Select(item => item["WorkItemId"] + "-" + item["RevisionNumber"]));
            }
        }

        [Fact]
        public void TheQWizardTreeListsASavedQWizardFileAndTheDashboardCountsIt()
        {
            // A unique name, so the search below can expect exactly one match.
            string name = "Onboarding " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The QWizard file is added at the root through ResourceService on the session, before
            // the service is hosted.
            string token = Connected(session => Assert.NotNull(new ResourceService().AddFile(new UploadDataInfo { FileName = name, ParentFolder = "/", Type = FileType.QWizard.ToString(), FileData = Encoding.UTF8.GetBytes("<q/>") }).Result));
            using (var services = ServiceHttpTests.Host<ResourceService, IResourceService>())
            {
                string[] answers = ConnectedTab.Over(services).QWizardCountAndSearch(token, name);

                // At least one, since QWizard files from other tests may also be counted.
                Assert.InRange((int)JObject.Parse(answers[0])["torneToWebQWizard;QWizard"]["Count"], 1, int.MaxValue);
                // The tree lists the file at "/" plus its name, with ".qwz" added.
                Assert.Equal(new[] { "/" + name + ".qwz" }, JArray.Parse(answers[1]).Select(item => (string)item["itemUrl"]));
            }
        }

        [Fact]
        public void APageLinkedToAWorkItemListsThatLink()
        {
            int page = 0;
            string token = Connected(session =>
            {
                // A uniquely named diagram gives the page whose id the links are kept under.
                page = new DiagramService().AddDiagram(new Diagram { Name = "Login " + Guid.NewGuid().ToString("N") }, null).Id;
                // Links the page to work item 2 with a Related link, as a Simulation item.
                new ProjectService().CreateLinksToExistingWorkItem(new LinkInfoParam { LinkType = "System.LinkTypes.Related", LinkIds = new List<int> { 2 } }, page.ToString(), FileType.Simulation, true, false);
            });
            using (var services = ServiceHttpTests.Host<DiagramService, IDiagramService>())
            {
                // The page id is passed as a string, as the FormJS action takes it.
                JObject links = JObject.Parse(ConnectedTab.Over(services).PageLinks(token, page.ToString()));

                Assert.Equal(new[] { 2 }, links["Data"].Select(link => (int)link["WorkItemId"]));
            }
        }

        [Fact]
        public void AVariantAskedWithSubPackageVariantsHasAVariantOfEachSubPackage()
        {
            RevVersionPackage package = null, subPackage = null;
            Connected(session =>
            {
                // Two fresh packages: the first becomes the parent and the second its linked
                // sub-package.
                VariantManagementServiceTests.NewPackage(out _, out package, out _);
                VariantManagementServiceTests.NewPackage(out _, out subPackage, out _);
                Assert.True(new VariantManagementService().CreateSubPackageLink(package.Id, subPackage.Id));
            });
            // A new session for the tab, separate from the one that created the packages.
            string token = Connected();
            using (var services = ServiceHttpTests.Host<VariantManagementService, IVariantManagementService>())
            {
                // A unique variant name, with the source package's own template.
                JObject answer = JObject.Parse(ConnectedTab.Over(services).PackageVariantWithSubPackageVariants(token, package.Id, "V" + Guid.NewGuid().ToString("N"), package.Template));

                // On failure the answer's errorMsg is shown as the assertion message.
                Assert.True((bool)answer["success"], (string)answer["errorMsg"]);
                List<RevVersionPackageLinkInfo> subPackages = null;
                // The new variant's sub-packages are read by its fileContentGuid on yet another
                // session.
                Connected(session => subPackages = new VariantManagementService().GetSubPackages((string)answer["fileItem"]["fileContentGuid"]));
                RevVersionPackageLinkInfo subVariant = Assert.Single(subPackages);
                Assert.Equal("v_" + subPackage.VersionPackageName, subVariant.VersionPackageName);
                // A different id shows the sub-package variant is a new package, not the original
                // sub-package linked again.
                Assert.NotEqual(subPackage.Id, subVariant.Id);
            }
        }

        [Fact]
        public void TheReportingTreeOfAProjectTheSessionHasNoneForIsEmpty()
        {
            // No service is hosted and the token is a placeholder; only the session's reporting
            // files matter.
            var reporting = UiOverServices.Tab(new Web.UI.Areas.Reporting.Controllers.ReportingController(), "/Reporting/Reporting/Reporting", "token");
            // The session keeps the reporting files of another collection only.
            reporting.Session["allreportingfiles"] = new Dictionary<string, Dictionary<string, ScItemCollection>> { ["http://127.0.0.1/tfs/OtherCollection"] = new Dictionary<string, ScItemCollection>() };

            // Files kept only for another collection must give an empty tree for this one.
            Assert.Empty(reporting.FilesAndFolderCollection);
        }

        [Fact]
        public void AReportGroupWhoseCallFailsKeepsTheOtherGroupsSections()
        {
            string token = Connected();
            // GetTempFileName creates the file. It is filled with plain text and deleted in
            // finally.
            string notAReport = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(notAReport, "plain text");
            try
            {
                using (var services = ServiceHttpTests.Host<ReportingService, IReportingService>())
                {
                    // A query section whose report is gone, and a traceability section whose report is no report: the traceabilities' call fails.
                    string answer = ConnectedTab.Over(services).SmartSections(token, new[] { null, "/nonexistent/Missing.xml", "torneToWebTraceability", notAReport });

                    // The query section's entry is still answered.
                    Assert.Single(JToken.Parse(answer));
                }
            }
            finally
            {
                System.IO.File.Delete(notAReport);
            }
        }

        /// <summary>A UI that keeps its baselines per server (the ProjectUri state) counts the project's baselines, the first time and again.</summary>
        [Fact]
        public void TheDashboardCountsTheBaselinesOfAUiKeepingThemPerServer()
        {
            // A session of a team of its own, with one baseline.
            string token = null;
            // The baseline is created inside BaselineProjectServiceTests.InCall, and the session
            // token is taken from that call's "tokenkey" header.
            BaselineProjectServiceTests.InCall(service =>
            {
                token = HttpContext.Current.Request.Headers["tokenkey"];
                // One baseline holding work item 1, at the root.
                Assert.NotNull(service.CreateBaseline(new Baseline { BaselineLabel = "Release " + Guid.NewGuid().ToString("N"), RelServerPath = "/", SelectedWisIds = new List<int> { 1 }, Properties = new BaselineProperties() }, 0));
            });
            using (var services = ServiceHttpTests.Host<ResourceService, IResourceService>())
            {
                // Besides the service address, this domain's ConfigurationStateFields includes
                // ProjectUri, so the UI keeps its baselines per server.
                string[] counts = Common.SettingsDomain.Create<ConnectedTab>("ServiceAddress", services.BaseAddresses[0].GetLeftPart(UriPartial.Authority),
                    "ConfigurationStateFields", "Standalone, Tfs, ProjectUri").BaselineCounts(token);

                // Both answers, the first request and the repeated one, must count exactly the one
                // baseline of this team.
                Assert.All(counts, count => Assert.Equal(1, (int)JObject.Parse(count)["torneToWebBaseline"]["Count"]));
            }
        }

        [Fact]
        public void TheExtensionsArtifactSearchListsAReviewHoldingTheWorkItem()
        {
            int reviewId = 0;
            // The review is requested and answered inside the session, and its id is kept for the
            // check below.
            Connected(session => reviewId = ReviewManagementServiceTests.RequestAReviewAnsweredByBob(new ReviewManagementService()));
            string token = Connected();
            using (var services = ServiceHttpTests.Host<ResourceService, IResourceService>())
            {
                JArray folders = JArray.Parse(ConnectedTab.Over(services).Artifacts(token, 2));

                // The "Review" folder of the artifacts found for work item 2 must list the new
                // review's id among its children's paths.
                Assert.Contains(reviewId.ToString(), folders.Single(folder => (string)folder["Name"] == "Review")["Children"].Select(review => (string)review["Path"]));
            }
        }

        [Fact]
        public void TheWorkspacePageOpenedFromAReviewLinkCarriesTheReviewsId()
        {
            using (var services = ServiceHttpTests.Host<ServiceMetadata, IServiceMetadata>())
            {
                RazorViews.UseUiSettings();
                // Unlike the other tests, the service address is written into this domain's app
                // settings directly.
                ConfigurationManager.AppSettings["ServiceAddress"] = services.BaseAddresses[0].GetLeftPart(UriPartial.Authority);
                var workspace = ModuleViewTests.SignedIn(new PeldaDex4TFSController(), "/PeldaDex4TFS/Index", "torneTo.Web.ReviewManagement");
                // An empty project info, so the page is built for a tab with a project.
                workspace.TfsProjectInfo = new Web.UI.Models.TfsProjectInfo();
                // What PeldaDex4TFS/IgExternalCommand?sUrl=...&cName=...&pName=...&id=71 hands on.
                workspace.TempData["sUrl"] = "http://127.0.0.1/tfs";
                workspace.TempData["cName"] = "DefaultCollection";
                workspace.TempData["pName"] = "SampleProject";
                workspace.TempData["id"] = "71";

                // Item2 is the rendered HTML of the page.
                string page = RazorViews.Open(workspace, workspace.Index()).Item2;

                // The page marks the external command, carries the review's id 71, and reports the
                // project as connected.
                Assert.Contains("data-external-command=\"True\" data-external-command-id=\"71\" data-project-connected=\"True\"", page);
            }
        }

        [Fact]
        public void TheSmartEditorDialogOpensThePluginWithItsContainerTypeAndTab()
        {
            var extension = ModuleViewTests.SignedIn(new VSOTorneTo4TFSController(), "/VSOTorneTo4TFS/SmartEditorDialog", "torneTo.Web.SmartDocs");

            // Opens the dialog for container "editor1" and work item type "Bug".
            string page = RazorViews.Open(extension, extension.SmartEditorDialog("editor1", "Bug")).Item2;

            // The ampersands are HTML-encoded because the plugin URL is written into the page's
            // markup; the query carries the container, the type and tab "tab1".
            Assert.Contains("/Common/SmartEditorPlugin?containerId=editor1&amp;workItemType=Bug&amp;uiguid=tab1\"", page);
        }
    }
}
