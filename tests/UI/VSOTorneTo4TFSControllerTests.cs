/*
 * Exercises VSOTorneTo4TFSController and the extension-facing entry of UserController. Tests that
 * depend on appSettings build a probe in an app domain configured by Common.SettingsDomain and
 * call it across the boundary, getting plain strings back. StartServices runs a local HttpListener
 * thread that plays the services: it records each call as one string in a shared queue and answers
 * the sign-in, connect and diagnostic paths with fixed JSON. Tests can therefore assert both on
 * the controller's answer and on the calls it made. The remaining tests set values on controller
 * properties and call controller methods directly, and the last one hosts the real ProjectService
 * over HTTP.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using Xunit;

namespace torneTo.Tests.UI
{
    public class VSOTorneTo4TFSControllerTests
    {
        /// <summary>
        /// Every controller here gets its request from UiTestContext.WithRequest at the given path.
        /// </summary>
        private static VSOTorneTo4TFSController Controller(string path)
        {
            return UiTestContext.WithRequest(new VSOTorneTo4TFSController(), path);
        }

        /// <summary>Serves the extension's button pages in a domain whose appSettings the test gives.</summary>
        public class ButtonProbe : System.MarshalByRefObject
        {
            public string[] RequestReviewButton()
            {
                var controller = Controller("/VSOTorneTo4TFS/RequestReviewButton");
                // The login id is passed with spaces around it; the expected answer "login" shows
                // that the controller trims it.
                controller.RequestReviewButton("btn", "dlg", "hub", " login ");
                // The limit is turned into text so it fits the string array, so a
                // Review.Creation.Limit setting of 250 comes back as "250".
                return new string[] { controller.ViewBag.ExtensionPointIdentification, controller.ViewBag.ReviewWorkItemCreationLimit.ToString(), controller.ViewBag.loginDialogContributerId };
            }
        }

        /// <summary>The extension's frame entering in the extension's mode (ShowLoginDialog), then its index.</summary>
        public class ExtensionProbe : System.MarshalByRefObject
        {
            public string[] EnterAndOpenIndex(bool withFrameHeaders)
            {
                UiTestContext.KeepSettingsPastTheFirstCookie();
                var http = new FakeHttpContext("/User/OAuthForExtensions");
                var route = new System.Web.Routing.RouteData();
                route.Values["controller"] = "User";
                route.Values["action"] = "OAuthForExtensions";
                // Without the frame headers, the entry is not tried; only the embed home page's
                // redirect is read below.
                if (withFrameHeaders)
                {
                    // Select with an index and then GroupBy on index / 2 pairs each header name
                    // with the value after it: items 0 and 1 form group 0 (tfsServer and its URL),
                    // items 2 and 3 form group 1, so First is the name and Last is the value.
                    foreach (var header in new[] { "tfsServer", "http://127.0.0.1/tfs/DefaultCollection", "tfsCollection", "DefaultCollection", "tfsCollectionId", "c1",
                        "tfsProjectId", "p1", "tfsProject", "SampleProject", "userName", "SAMPLE%5Calice", "localVsoAccessToken", "alice-token", "teamId", "t1", "teamName", "SampleProject%20Team" }
                        .Select((v, i) => new { v, i }).GroupBy(x => x.i / 2, x => x.v))
                        http.Request.Headers[header.First()] = header.Last();
                }
                http.Request.Cookies.Add(new System.Web.HttpCookie(BaseController.UI_GUID, "tab-1"));
                // The credential cache cookie holds the sign-in identity; the test expects the
                // sign-in call to carry the cached id with a password header instead of the
                // frame's token.
                http.Request.Cookies.Add(new System.Web.HttpCookie("embedCredentialCache",
                    "[{\"EmailAddress\":\"alice\",\"Password\":\"alice-pass\",\"UserDomain\":\"SAMPLE\",\"TFSServerURL\":\"http://127.0.0.1/tfs/DefaultCollection\"}]"));
                var user = new UserController();
                // The controller context and the UrlHelper share one FakeHttpContext and route, so
                // the headers and cookies set above are what the controller reads.
                user.ControllerContext = new ControllerContext(http, route, user);
                user.Url = new UrlHelper(new System.Web.Routing.RequestContext(http, route), new System.Web.Routing.RouteCollection(null));
                if (!withFrameHeaders)
                    return new[] { ((RedirectToRouteResult)user.EmbedHomePage()).RouteValues["action"].ToString() };
                // Converting to a JObject at this point captures the entry's answer before the
                // licence and the second controller come into play.
                JObject entry = JObject.FromObject(user.OAuthForExtensions().Data);

                // The licence server always refuses: the session is set as a licensed sign-in sets it.
                user.LicenseInformation = new LicenseInfo { LicenseType = LicenseType.MonthlySubscription, AllowedFeatures = new List<string> { "torneTo.Web.Baseline" } };
                var extension = new VSOTorneTo4TFSController();
                // The extension controller reuses the same FakeHttpContext object, so Index runs
                // against the request the entry handled.
                extension.ControllerContext = new ControllerContext(http, new System.Web.Routing.RouteData(), extension);
                // Only the module name and the user are given; an answer that is not a view fails
                // the test before any ViewBag value is read.
                Assert.IsType<ViewResult>(extension.Index("baseline", null, null, null, null, null, null, null, "SAMPLE\\alice"));
                // The order matches the expected array in the test: the entry's JSON, the token
                // from sign-in, the project from connect, then three ViewBag values.
                return new string[] { entry.ToString(Newtonsoft.Json.Formatting.None), user.TokenKey, user.ProjectName, extension.ViewBag.LicensedActivatedUser,
                    extension.ViewBag.AllowedFeatureForCurrentUser, extension.ViewBag.SelectedModuleUrl };
            }
        }

        /// <summary>The services as the extension's entry calls them: sign-in, disconnect, connect, diagnostics. Each call is kept
        /// with its id header, whether it carried a password and, where it has one, its token header.</summary>
        internal static System.Net.HttpListener StartServices(int port, System.Collections.Concurrent.ConcurrentQueue<string> calls)
        {
            // The caller picks the port and disposes the listener to stop serving.
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // A background thread serves one request at a time and ends when GetContext throws
            // HttpListenerException.
            new System.Threading.Thread(() =>
            {
                while (listener.IsListening)
                {
                    System.Net.HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (System.Net.HttpListenerException) { return; }
                    string path = context.Request.Url.AbsolutePath;
                    // The record is the last path segment, the id header, whether a pwd header
                    // came, then the oauthtoken header if present; for example, id "x" with a
                    // password and no token is kept as "BeginAuthenticate x True".
                    calls.Enqueue(path.Substring(path.LastIndexOf('/') + 1) + " " + context.Request.Headers["id"] + " " + (context.Request.Headers["pwd"] != null)
                        + (context.Request.Headers["oauthtoken"] is string token ? " " + token : ""));
                    // The body is chosen by path suffix: a JSON string token for
                    // BeginAuthenticate, a project name and URI for Connect, a healthy status for
                    // diagnostic, and an empty body for any other path.
                    string body = path.EndsWith("/BeginAuthenticate") ? "\"tok-1\"" : path.EndsWith("/Connect") ? "{\"ProjectName\":\"SampleProject\",\"ProjectUri\":\"p1\"}"
                        : path.EndsWith("/diagnostic") ? "{\"isServiceRunning\":true,\"isRedisRunning\":true,\"isMongoDbServiceRunning\":true}" : "";
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(body);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }


        [Fact]
        public void TheExtensionsEntryInItsModeSignsInConnectsAndReachesTheIndex()
        {
            // One port serves both the listener and the probe domain's ServiceAddress.
            int port = UiTestContext.FreePort();
            var calls = new System.Collections.Concurrent.ConcurrentQueue<string>();
            using (StartServices(port, calls))
            {
                // ShowLoginDialog among the ConfigurationStateFields puts the entry in the
                // extension's mode; the other settings point at the listener and set
                // MRIsSecureSite to false.
                var probe = Common.SettingsDomain.Create<ExtensionProbe>("ConfigurationStateFields", "Standalone, Tfs, ShowLoginDialog",
                    "ServiceAddress", "http://127.0.0.1:" + port, "MRIsSecureSite", "false", "RedisConnectionString", "127.0.0.1:6379");

                string[] answer = probe.EnterAndOpenIndex(true);

                // tok-1 and SampleProject are the listener's BeginAuthenticate and Connect
                // answers, which the entry must have kept on the user controller.
                Assert.Equal(new[] { "{\"success\":true,\"uiGuid\":\"tab-1\"}", "tok-1", "SampleProject", "True", "True", "/RequirementToolkit/Baseline/ViewBaselines" }, answer);
                Assert.Contains("BeginAuthenticate alice True", calls);
                Assert.Contains(calls, c => c.StartsWith("Connect "));
                // The same probe is called again without frame headers and must only redirect.
                Assert.Equal(new[] { "EmbedOMInstructions" }, probe.EnterAndOpenIndex(false));
            }
        }

        [Fact]
        public void OutsideTheExtensionsModeTheEntrySaysSo()
        {
            var user = UiTestContext.WithRequest(new UserController(), "/User/OAuthForExtensions");

            // Run in the test's own domain without a probe, the entry must refuse with this
            // message.
            Assert.Equal("Application is not working in VSO mode.", (string)JObject.FromObject(user.OAuthForExtensions().Data)["msg"]);
        }

        private static WorkItemInfoCollection Items(params int[] ids)
        {
            // Each item is titled "old N", so a replaced copy can be told apart from the fetched
            // one.
            var items = new WorkItemInfoCollection();
            items.AddRange(ids.Select(id => new WorkItemInfo { WorkItemId = id, WorkItemTitle = "old " + id }));
            return items;
        }

        [Fact]
        public void ReviewButtonNamesTheReviewTabAndTheReviewLimit()
        {
            // The settings pairs give the state fields and a review limit of 250, which must come
            // back as the second value.
            var probe = Common.SettingsDomain.Create<ButtonProbe>("ConfigurationStateFields", "Standalone, Tfs", "Review.Creation.Limit", "250");

            Assert.Equal(new[] { "torneTo.Web.ReviewManagement", "250", "login" }, probe.RequestReviewButton());
        }

        [Fact]
        public void OldCopilotButtonForwardsItsIdsUnderTheNamesTheAliceButtonTakes()
        {
            var controller = Controller("/VSOTorneTo4TFS/Copilot4DevOpsButton");

            // The old button redirects to AliceGPTButton, passing its button and dialog ids under
            // the new route value names.
            var result = Assert.IsType<RedirectToRouteResult>(controller.Copilot4DevOpsButton("b1", "d1", "l1"));

            Assert.Equal("AliceGPTButton", result.RouteValues["action"]);
            Assert.Equal("b1", result.RouteValues["aliceButtonId"]);
            Assert.Equal("d1", result.RouteValues["aliceDialogId"]);
        }

        [Fact]
        public void FetchedWorkItemsReplaceTheirOlderCopiesAndComeFirst()
        {
            var controller = Controller("/VSOTorneTo4TFS/Index");
            // The cache holds 1, 2 and 3; the fetched items are 3 (retitled "new 3") and 4. The
            // expected result is 3, 4, 1, 2: fetched items come first in their order, the old copy
            // of 3 is dropped, and the rest keep their order.
            controller.VSOWorkItemInfoCollection = Items(1, 2, 3);
            WorkItemInfoCollection fetched = Items(3, 4);
            fetched[0].WorkItemTitle = "new 3";

            ((IWIManagment)controller).AfterGetWorkItemByIds(fetched, null);

            Assert.Equal(new[] { 3, 4, 1, 2 }, controller.VSOWorkItemInfoCollection.Select(w => w.WorkItemId));
            Assert.Equal("new 3", controller.VSOWorkItemInfoCollection[0].WorkItemTitle);
        }

        [Fact]
        public void SmartReportJobOfWorkItemIdsGoesToTheProjectService()
        {
            var controller = Controller("/Job/StartJob");
            // workitemIds is a JSON array inside a string, and isQueryText is the string "false";
            // the expected job parameters show the ids parsed to 5 and 6 and the wiql kept as the
            // query data.
            string data = "{\"isQueryText\":\"false\",\"UiGuid\":\"g1\",\"reportPath\":\"r.xml\",\"cssPath\":\"r.css\",\"workItemUrl\":\"u\",\"workitemIds\":\"[5,6]\",\"wiql\":\"SELECT\"}";

            // The JobEventResult in Tag carries the job's target URI and its serialized
            // parameters.
            OperationResult result = controller.BeforeStartJob(data, "smartReport");

            var job = Assert.IsType<JobEventResult>(result.Tag);
            Assert.Equal(OperationStatusTypes.Success, result.OperationStatus);
            Assert.EndsWith("/Services/ProjectService.svc/workitem/smartreportbyworkitemId", job.JobUri);
            var param = CommonUtility.Deserialize<SmartReportParamCollection>(job.JobData);
            Assert.Equal(new[] { 5, 6 }, param.AllWorkItemIDs);
            Assert.Equal("SELECT", param.SmartReportQueryData);
            // The UiGuid from the data must also be copied onto the request's headers.
            Assert.Equal("g1", controller.Request.Headers[BaseController.UI_GUID]);
        }

        [Fact]
        public void LicenceInformationAnswersFromTheSession()
        {
            var controller = Controller("/VSOTorneTo4TFS/GetLicenseInformation");
            // Only the licence's features are set; the answer must mark the lite feature as
            // enabled and include the feature name in its LicenseInformation text.
            controller.LicenseInformation = new LicenseInfo { AllowedFeatures = new List<string> { "torneTo.Web.Copilot4DevOpsLite" } };

            JObject answer = JObject.FromObject(controller.GetLicenseInformation().Data);

            Assert.Equal("True", (string)answer["IsCopilot4DevOpsLiteEnabled"]);
            Assert.Contains("torneTo.Web.Copilot4DevOpsLite", (string)answer["LicenseInformation"]);
        }

        [Fact]
        public void TestPlanCopyIsRefusedWithoutTheTestManagementFeature()
        {
            var controller = Controller("/VSOTorneTo4TFS/CopyTestPlan");
            // Baseline is granted but TestManagementAPI is not, so the copy must be refused with
            // this message and no Tag.
            controller.LicenseInformation = new LicenseInfo { AllowedFeatures = new List<string> { "torneTo.Web.Baseline" } };

            OperationResult result = controller.CopyTestPlan(new CopyTestPlanParam());

            Assert.Equal("You are not allowed to use this feature. Please contact your administrator.", result.Message);
            Assert.Null(result.Tag);
        }

        [Fact]
        public void TestPlanCopiedByTheServiceIsASuccess()
        {
            // The token comes from a sign-in made through ReviewManagementServiceTests.Connect.
            string token = Services.ReviewManagementServiceTests.Connect();
            System.Web.HttpContext.Current = null;
            using (var services = Services.ServiceHttpTests.Host<Web.Services.ProjectService, Web.Services.IProjectService>())
            {
                RazorViews.UseUiSettings();
                System.Configuration.ConfigurationManager.AppSettings["ServiceAddress"] = services.BaseAddresses[0].GetLeftPart(System.UriPartial.Authority);
                var controller = Controller("/VSOTorneTo4TFS/CopyTestPlan");
                controller.TokenKey = token;
                controller.LicenseInformation = new LicenseInfo { AllowedFeatures = new List<string> { "torneTo.Web.TestManagementAPI" } };
                // A fresh GUID in the name makes the final Contains find only the plan that this
                // test copied.
                string name = "Copy " + System.Guid.NewGuid().ToString("N");

                // Copies the first plan in VsoStandIn's store with all of its suites; the test
                // expects Tag to be true when the service reports the copy as done.
                OperationResult result = controller.CopyTestPlan(new CopyTestPlanParam { SourceTestPlanId = Vso.VsoStandIn.Store.TestPlans.First().Id, TestPlanName = name, CopyAllSuites = true });

                Assert.Equal(OperationStatusTypes.Success, result.OperationStatus);
                Assert.Equal(true, result.Tag);
                Assert.Contains(Vso.VsoStandIn.Store.TestPlans, plan => plan.Name == name);
            }
        }
    }
}
