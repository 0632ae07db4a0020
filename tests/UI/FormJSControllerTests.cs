/*
 * Tests the Simulation module's FormJS controller on a faked request to
 * "/Simulation/FormJS/Index". They cover its routing, saving controls into an XML control file,
 * and counting and deleting pages in the session's folder tree. They also cover unlinking work
 * items from a control, starting a smart-report job, the designer's licensed tools, page
 * downloads, and saving images from the web. Controller() supplies the controller and Data() turns
 * a JsonResult into a JObject that can be indexed by field name. ImageSite is a local HTTP
 * listener that answers every request with a PNG and counts the hits. SaveFromTheWeb uses it to
 * show which servers the image download will fetch from.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Simulation.Controllers;
using Xunit;

namespace torneTo.Tests.UI
{
    public class FormJSControllerTests
    {
        /// <summary>
        /// Gives the controller a request at the FormJS index path, so actions that read Request,
        /// such as SaveFromTheWeb's header, have one.
        /// </summary>
        private static FormJSController Controller()
        {
            return UiTestContext.WithRequest(new FormJSController(), "/Simulation/FormJS/Index");
        }

        /// <summary>
        /// Assert.IsType fails the test when the action answers anything but a JsonResult.
        /// JObject.FromObject lets an anonymous data object be read field by field.
        /// </summary>
        private static JObject Data(ActionResult result)
        {
            return JObject.FromObject(Assert.IsType<JsonResult>(result).Data);
        }

        /// <summary>A site on a free local port whose every address answers a small PNG; it counts the requests.</summary>
        private sealed class ImageSite : System.IDisposable
        {
            private readonly System.Net.HttpListener listener = new System.Net.HttpListener();
            /// <summary>
            /// HttpListener prefixes must end with "/". The port comes from UiTestContext.FreePort,
            /// so parallel sites do not clash.
            /// </summary>
            public readonly string Address = "http://127.0.0.1:" + UiTestContext.FreePort() + "/";
            /// <summary>
            /// Incremented on the listener thread with Interlocked and read by the tests once each
            /// save has returned. It tells whether the controller actually fetched.
            /// </summary>
            public int Requests;

            public ImageSite()
            {
                // A 4x4 bitmap is encoded as PNG once. Every request, whatever its path, gets
                // these same bytes.
                var png = new MemoryStream();
                using (var image = new System.Drawing.Bitmap(4, 4)) image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                listener.Prefixes.Add(Address);
                listener.Start();
                // A background thread, so a listener that was never disposed cannot keep the test
                // process alive.
                new System.Threading.Thread(() =>
                {
                    while (listener.IsListening)
                    {
                        System.Net.HttpListenerContext context;
                        // GetContext throws once Dispose closes the listener. Returning here is
                        // how the serving thread ends.
                        try { context = listener.GetContext(); } catch (System.Exception) { return; }
                        System.Threading.Interlocked.Increment(ref Requests);
                        context.Response.ContentType = "image/png";
                        context.Response.ContentLength64 = png.Length;
                        // ToArray copies the whole stream regardless of its position, so the
                        // position left by Bitmap.Save does not matter.
                        context.Response.OutputStream.Write(png.ToArray(), 0, (int)png.Length);
                        context.Response.Close();
                    }
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Closing the listener stops IsListening and breaks the blocked GetContext, which ends
            /// the thread.
            /// </summary>
            public void Dispose() { listener.Close(); }
        }

        /// <summary>The Simulation designer's "save from the web" of an image of the site into a new folder, on a tab connected to the server.</summary>
        private static string SaveFromTheWeb(ImageSite site, string folder, string server)
        {
            FormJSController controller = Controller();
            // The request is marked as coming from UI tab "tab1"; the header name is the
            // BaseController.UI_GUID constant.
            controller.Request.Headers[Web.UI.Controllers.BaseController.UI_GUID] = "tab1";
            // The connected server's URL decides which local hosts the image download may reach,
            // as the test at 334 shows.
            controller.TfsServerURL = server;
            string url = site.Address + "logo.png";
            // The page URL and the image URL are the same address here, and the ContentResult's
            // text is what the designer gets back.
            return Assert.IsType<ContentResult>(controller.SaveFilesFromWeb(new[] { folder }, url, "logo", url, "image", false)).Content;
        }

        [Fact]
        public void SimulationHooksComeFromTheControllerThatHasThem()
        {
            string simulation = ComponentName.torneToWebSimulation.ToString();
            // The same module name must resolve to FormJSController as module controller and to
            // SimulationCoreController as work item management component.
            Assert.IsType<FormJSController>(UIUtility.GetModuleController(simulation, null));
            Assert.IsType<SimulationCoreController>(UIUtility.GetWIManagementComponent(simulation, null));
        }

        [Fact]
        public void SimulationTabUrlReachesFormJS()
        {
            var routes = new System.Web.Routing.RouteCollection();
            var area = new torneTo.Web.UI.Areas.Simulation.SimulationAreaRegistration();
            // Registers only the Simulation area's routes into an empty collection, so any match
            // below comes from that area.
            area.RegisterArea(new AreaRegistrationContext(area.AreaName, routes));

            System.Web.Routing.RouteData data = routes.GetRouteData(new FakeHttpContext("/Simulation/FormJS/Index"));

            Assert.Equal("Simulation", data.DataTokens["area"]);
            Assert.Equal("FormJS", data.Values["controller"]);
            // The area's Namespaces token must include FormJSController's namespace, or a FormJS
            // controller in another namespace could be chosen.
            Assert.Contains(typeof(FormJSController).Namespace, (string[])data.DataTokens["Namespaces"]);
            // The extension host's module link (VSOTorneTo4TFSController.AdminPagesAndHostHooks).
            Assert.Equal("FormJS", routes.GetRouteData(new FakeHttpContext("/Simulation/Simulation/Simulation")).Values["controller"]);
        }

        [Fact]
        public void SavedControlJoinsItsGroupAndIsNotReplacedUnasked()
        {
            // A unique temp file per run, deleted in finally, so saved controls never carry over
            // between tests.
            string xmlPath = Path.Combine(Path.GetTempPath(), "formjs-controls-" + System.Guid.NewGuid() + ".xml");
            File.WriteAllText(xmlPath, "<Controls><ControlGroup name=\"Buttons\"/></Controls>");
            FormJSController controller = Controller();
            try
            {
                // The last argument is false in both saves. With it, the second save of id "ok"
                // must fail instead of replacing v1 with v2.
                JObject saved = Data(controller.SaveAsControl(new[] { xmlPath }, "Buttons", "ok", "OK", "<Control id=\"ok\" icon=\"\">v1</Control>", false));
                JObject again = Data(controller.SaveAsControl(new[] { xmlPath }, "Buttons", "ok", "OK", "<Control id=\"ok\" icon=\"\">v2</Control>", false));

                Assert.True((bool)saved["success"]);
                Assert.False((bool)again["success"]);
                Assert.True((bool)Data(controller.CheckControlExist(xmlPath, "Buttons", "ok"))["exist"]);
                // The file still holds v1, proving the failed second save wrote nothing.
                Assert.Contains(">v1<", File.ReadAllText(xmlPath));
            }
            finally
            {
                File.Delete(xmlPath);
            }
        }

        [Fact]
        public void AControlJoinsAGroupWhoseNameHasAnApostrophe()
        {
            string xmlPath = Path.Combine(Path.GetTempPath(), "formjs-controls-" + System.Guid.NewGuid() + ".xml");
            // The group name carries an apostrophe. Both the save and the existence check below
            // must still find that group.
            File.WriteAllText(xmlPath, "<Controls><ControlGroup name=\"Bob's buttons\"/></Controls>");
            FormJSController controller = Controller();
            try
            {
                Assert.True((bool)Data(controller.SaveAsControl(new[] { xmlPath }, "Bob's buttons", "ok", "OK", "<Control id=\"ok\" icon=\"\">v1</Control>", false))["success"]);
                Assert.True((bool)Data(controller.CheckControlExist(xmlPath, "Bob's buttons", "ok"))["exist"]);
            }
            finally
            {
                File.Delete(xmlPath);
            }
        }

        [Fact]
        public void PageCountIsOfTheKindAskedForInEveryFolder()
        {
            FormJSController controller = Controller();
            // A folder with one Simulation and one Scenario file. With the Home page added at the
            // root, the tree holds two Simulation files and one Scenario file across two levels.
            var folder = new ScFolderItem { Name = "Flows", RelServerPath = "/Flows", Children = new ScItemCollection
            {
                new ScFileItem { Name = "Login", RelServerPath = "/Flows/Login.html", FileId = 2, FileType = "Simulation" },
                new ScFileItem { Name = "Checkout", RelServerPath = "/Flows/Checkout.htm", FileId = 3, FileType = "Scenario" }
            } };
            // Stores the tree as the controller's folder explorer content, which GetItemsCount
            // then counts.
            controller.AfterPopulateFolderExplorer(new ScItemCollection { folder, new ScFileItem { Name = "Home", RelServerPath = "/Home.html", FileId = 1, FileType = "Simulation" } });

            Assert.Equal(1, controller.GetItemsCount("Scenario").Result.Count);
            Assert.Equal(2, controller.GetItemsCount("Simulation").Result.Count);
            // An empty kind counts all three files of any type; the folder itself is not counted.
            Assert.Equal(3, controller.GetItemsCount("").Result.Count);
        }

        [Fact]
        public void APageTwoFoldersDownLeavesTheTreeWhenDeleted()
        {
            FormJSController controller = Controller();
            // Pay sits two folders down, under Flows and Cart, and is the tree's only file.
            var cart = new ScFolderItem { Name = "Cart", RelServerPath = "/Flows/Cart", Children = new ScItemCollection
            {
                new ScFileItem { Name = "Pay", RelServerPath = "/Flows/Cart/Pay.html", FileId = 4, FileType = "Simulation" }
            } };
            controller.AfterPopulateFolderExplorer(new ScItemCollection { new ScFolderItem { Name = "Flows", RelServerPath = "/Flows", Children = new ScItemCollection { cart } } });

            // The item is named by its FileId as a string, "4" for Pay.
            controller.DeleteScItemFromSession("4");

            // A count of 0 shows the nested file itself left the tree, not just a top-level entry.
            Assert.Equal(0, controller.GetItemsCount("").Result.Count);
        }

        [Fact]
        public void UnlinkingOneWorkItemOfAControlKeepsItsOtherLinks()
        {
            FormJSController controller = Controller();
            var links = new LinkedWorkItemCollectionModel { new LinkedWorkItemModel { WorkItemId = 7 }, new LinkedWorkItemModel { WorkItemId = 8 } };
            // The outer key "10button1" joins the id "10" and the control "button1" that the calls
            // below pass.
            controller.ControlsCollection = new Dictionary<string, Dictionary<string, LinkedWorkItemCollectionModel>>
            {
                { "10button1", new Dictionary<string, LinkedWorkItemCollectionModel> { { "button1", links } } }
            };

            // Unlinking work item 7 answers True and leaves only 8 under the control.
            Assert.True((bool)controller.UpdateSessionOfControlCollection("button1", "10", "7").Data);
            Assert.Equal(new[] { 8 }, controller.ControlsCollection["10button1"]["button1"].Select(link => link.WorkItemId));

            // Passing "0" as the work item leaves no entry at all, as the next assert shows: the
            // outer key is removed, not kept empty.
            Assert.True((bool)controller.UpdateSessionOfControlCollection("button1", "10", "0").Data);
            Assert.Empty(controller.ControlsCollection);
        }

        [Fact]
        public void SmartReportJobNamesTheItemsAtTheirRevisions()
        {
            // "5-2,7-3" lists id-revision pairs: work item 5 at revision 2 and 7 at revision 3.
            OperationResult result = Controller().BeforeStartJob("{\"workitemIds\":\"5-2,7-3\",\"reportPath\":\"r.html\"}", "smartReport");

            var job = Assert.IsType<JobEventResult>(result.Tag);
            Assert.Equal(OperationStatusTypes.Success, result.OperationStatus);
            Assert.EndsWith("/Services/ProjectService.svc/workitem/smartreportbyworkitem", job.JobUri);
            // The job's data is the serialized parameter collection. Deserializing it shows the
            // pairs split into ids {5, 7} and revisions {2, 3}, kept in order.
            SmartReportParamCollection reportParams = CommonUtility.Deserialize<SmartReportParamCollection>(job.JobData);
            Assert.Equal(new[] { 5, 7 }, reportParams.AllWorkItemIDs);
            Assert.Equal(new[] { 2, 3 }, reportParams.AllWorkItemRevisions);
            Assert.Equal("r.html", reportParams.ReportFilePath);
        }

        [Fact]
        public void DesignerOfAFullLicenceOffersEveryToolIncludingTheSmartReport()
        {
            FormJSController controller = Controller();

            controller.SyncfusionDesignerPartialView();

            // The partial view leaves the licensed tools in ViewBag as one comma-separated string.
            string[] features = ((string)controller.ViewBag.SimLicensedFeatures).Split(',');
            // Twenty tools, the smart report among them, and the user is not treated as a
            // stakeholder.
            Assert.Equal(20, features.Length);
            Assert.Contains("simTBSmartReport", features);
            Assert.False((bool)controller.ViewBag.IsStakeHolder);
        }

        [Fact]
        public void APageIsDownloadedFromTheWebAppsFolderButNotFromElsewhere()
        {
            // A real file outside the web app's folder, so the refusal below cannot be a
            // missing-file error.
            string elsewhere = Path.Combine(Path.GetTempPath(), "formjs-page-" + System.Guid.NewGuid() + ".html");
            File.WriteAllText(elsewhere, "<p>page</p>");
            try
            {
                FormJSController controller = Controller();
                // An app-relative "~/Pages/..." path is answered as a file download named after
                // the page.
                Assert.Equal("Home.html", Assert.IsType<FilePathResult>(controller.downloadPage("~/Pages/Home.html")).FileDownloadName);
                // An absolute path outside the app's folder throws UnauthorizedAccessException
                // instead of being served.
                Assert.Throws<System.UnauthorizedAccessException>(() => controller.downloadPage(elsewhere));
            }
            finally
            {
                File.Delete(elsewhere);
            }
        }

        [Fact]
        public void EachOfThreeImagesOfOneSiteIsSavedInTheFolderAndAnswered()
        {
            // The folder is not created here; the first save must create it.
            string folder = Path.Combine(Path.GetTempPath(), "formjs-images-" + System.Guid.NewGuid());
            using (var site = new ImageSite())
            {
                try
                {
                    // Each save answers with the image inlined as a PNG data URI.
                    for (int i = 0; i < 3; i++) Assert.Contains("data:image/png;base64,", SaveFromTheWeb(site, folder, site.Address + "tfs"));
                    // Each clash with an existing name adds "_copy" before the extension, giving
                    // logo.png, logo_copy.png, logo_copy_copy.png. The names differ in length, so
                    // ordering by length makes the comparison stable.
                    Assert.Equal(new[] { "logo.png", "logo_copy.png", "logo_copy_copy.png" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name.Length));
                }
                finally
                {
                    if (Directory.Exists(folder)) Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void AnImageIsFetchedFromTheWebOrTheConnectedServerButNoOtherLocalHost()
        {
            string folder = Path.Combine(Path.GetTempPath(), "formjs-images-" + System.Guid.NewGuid());
            using (var site = new ImageSite())
            {
                try
                {
                    // The server is the site itself plus "/tfs", the same host and port as the
                    // image, so the fetch goes ahead.
                    SaveFromTheWeb(site, folder, site.Address + "tfs");
                    Assert.Equal(1, site.Requests);
                    Assert.Equal("", SaveFromTheWeb(site, folder, "http://127.0.0.1/tfs"));
                    // The count is still 1, proving the refused save sent no request at all.
                    Assert.Equal(1, site.Requests);
                }
                finally
                {
                    if (Directory.Exists(folder)) Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void DeleteThatTheServiceDidNotDoIsReportedAsFailed()
        {
            // The delete has no service carrying it out here. The JSON answer must say so rather
            // than report success.
            JObject answer = Data(Controller().DeleteFileFromServer("/Flows/Login.html"));

            Assert.False((bool)answer["Success"]);
            Assert.False(string.IsNullOrEmpty((string)answer["ExceptionMessage"]));
        }
    }
}
