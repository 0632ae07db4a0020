/*
 * Drives UserController directly with faked requests: sign-in, the online frame's entry and the
 * recent-projects grid. Before each sign-in, the ServiceAddress setting is pointed either at a
 * local HttpListener thread that answers every request with a healthy diagnostic JSON, or at a
 * port where no listener is started, so the controller's service check has a known outcome. The
 * online-entry test runs its probe in a separate app domain built with its own appSettings. It
 * then reads back the calls recorded by the listener from
 * VSOTorneTo4TFSControllerTests.StartServices.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web.Mvc;
using Kendo.Mvc.UI;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using Xunit;

namespace torneTo.Tests.UI
{
    public class UserControllerTests
    {

        private static void PointServiceAddressAt(int port)
        {
            NameValueCollection settings = ConfigurationManager.AppSettings;
            // ConfigurationManager.AppSettings is read-only at run time; clearing the non-public
            // IsReadOnly flag of NameObjectCollectionBase lets the test write ServiceAddress, and
            // the new value stays in the shared collection for later tests in this app domain.
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
            settings["ServiceAddress"] = "http://127.0.0.1:" + port;
        }

        private static ViewResult SignIn(UserController controller, string userName)
        {
            // Values go through DefaultModelBinder with the controller's own ModelState, so a
            // validation error such as a missing email lands where SignInWithoutUserNameAsksForIt
            // reads it.
            var form = new FormCollection { { "EmailAddress", userName }, { "TFSServerURL", "http://127.0.0.1/tfs" } };
            var binding = new ModelBindingContext
            {
                ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(null, typeof(UserModels)),
                ModelState = controller.ModelState,
                ValueProvider = form.ToValueProvider()
            };
            var model = (UserModels)new DefaultModelBinder().BindModel(controller.ControllerContext, binding);
            // SignIn must answer with a view, not a redirect or JSON, or Assert.IsType fails the
            // test.
            return Assert.IsType<ViewResult>(controller.SignIn(model, null));
        }

        /// <summary>A services app that only answers the diagnostic call: services, Redis and Mongo up.</summary>
        private static HttpListener StartDiagnosticService()
        {
            int port = UiTestContext.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // A background thread cannot keep the test process alive; it serves one request at a
            // time until the listener stops listening or GetContext throws HttpListenerException,
            // which the caller brings about by disposing the listener.
            new System.Threading.Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (HttpListenerException) { return; }
                    // The same healthy body is sent whatever path or method is asked for.
                    byte[] body = Encoding.UTF8.GetBytes("{\"isServiceRunning\":true,\"isRedisRunning\":true,\"isMongoDbServiceRunning\":true}");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            // The address is repointed only after Start, so it never names a port that has no
            // listener yet.
            PointServiceAddressAt(port);
            return listener;
        }

        /// <summary>The frame's entry into the UI of an online (Vso) server, in a domain whose appSettings the test gives.</summary>
        public class OnlineEntryProbe : System.MarshalByRefObject
        {
            public string Enter()
            {
                UiTestContext.KeepSettingsPastTheFirstCookie();
                var user = UiTestContext.WithRequest(new UserController(), "/User/OAuthForExtensions");
                user.RouteData.Values["controller"] = "User";
                user.RouteData.Values["action"] = "OAuthForExtensions";
                user.Url = new UrlHelper(new System.Web.Routing.RequestContext(user.HttpContext, user.RouteData), new System.Web.Routing.RouteCollection(null));
                string[] frame = { "tfsServer", "http://127.0.0.1/tfs", "tfsCollection", "DefaultCollection", "tfsCollectionId", "c1", "tfsProjectId", "p1",
                    "tfsProject", "SampleProject", "email", "alice@sample.local", "localVsoAccessToken", "alice-token", "teamId", "t1", "teamName", "SampleProject%20Team" };
                // frame holds name/value pairs, so the loop steps by two: items 0 and 1 set the
                // tfsServer header, items 2 and 3 set tfsCollection, and so on.
                for (int i = 0; i < frame.Length; i += 2) user.Request.Headers[frame[i]] = frame[i + 1];
                // The cookie's value is what the entry is expected to echo back as uiGuid.
                user.Request.Cookies.Add(new System.Web.HttpCookie(BaseController.UI_GUID, "tab-1"));
                return Newtonsoft.Json.JsonConvert.SerializeObject(user.OAuthForExtensions().Data);
            }
        }

        /// <summary>In the UI of an online (Vso) server the frame's entry signs in with the frame's token and connects.</summary>
        [Fact]
        public void TheOnlineEntrySignsInWithTheFramesToken()
        {
            int port = UiTestContext.FreePort();
            var calls = new System.Collections.Concurrent.ConcurrentQueue<string>();
            using (VSOTorneTo4TFSControllerTests.StartServices(port, calls))
            {
                // Settings are given as name/value pairs; the probe is a MarshalByRefObject, so
                // Enter runs inside that domain and only its JSON string comes back.
                var probe = Common.SettingsDomain.Create<OnlineEntryProbe>("ConfigurationStateFields", "Standalone, Vso",
                    "ServiceAddress", "http://127.0.0.1:" + port, "MRIsSecureSite", "false", "RedisConnectionString", "127.0.0.1:6379");

                Assert.Equal("{\"success\":true,\"uiGuid\":\"tab-1\"}", probe.Enter());
                // Each recorded call reads "name id hasPassword token"; the sign-in is expected
                // with no password header (False) and with the frame's token.
                Assert.Contains(calls, c => c.StartsWith("BeginAuthenticate ") && c.EndsWith(" False alice-token"));
                Assert.Contains(calls, c => c.StartsWith("Connect "));
            }
        }

        [Fact]
        public void SignInWithoutUserNameAsksForIt()
        {
            // The cast lets the using block dispose the listener, which ends its serving thread.
            using (StartDiagnosticService() as System.IDisposable)
            {
                var controller = UiTestContext.WithRequest(new UserController(), "/User/SignIn");

                // An empty email must fail model validation with the email message, while
                // ErrorMessage, which the services-down path sets, stays unset.
                SignIn(controller, "");

                Assert.Null(controller.ViewBag.ErrorMessage);
                Assert.Equal(torneTo.Web.UI.Resources.User.ValidationMsgEmail, controller.ModelState["EmailAddress"].Errors.Single().ErrorMessage);
            }
        }

        [Fact]
        public void SignInWhileTheServicesAreDownSaysSo()
        {
            // No listener is started on this port, so the controller's service check gets no
            // answer and sign-in must report the services as down.
            PointServiceAddressAt(UiTestContext.FreePort());
            var controller = UiTestContext.WithRequest(new UserController(), "/User/SignIn");

            ViewResult result = SignIn(controller, "user@example.com");

            Assert.Equal("SignIn", result.ViewName);
            Assert.Equal("Application service is not running.", controller.ViewBag.ErrorMessage);
        }

        [Fact]
        public void RecentProjectsGridPagesAndSorts()
        {
            var controller = UiTestContext.WithRequest(new UserController(), "/User/GetRecentProjects");
            controller.RecentProjects = new RecentProjectCollection
            {
                new RecentProject { ProjectName = "Beta", ProjectConnectDateTime = System.DateTime.Now },
                new RecentProject { ProjectName = "Alpha", ProjectConnectDateTime = System.DateTime.Now },
                new RecentProject { ProjectName = "Gamma", ProjectConnectDateTime = System.DateTime.Now }
            };
            // Three projects sorted by name descending give Gamma, Beta, Alpha; page 2 with a size
            // of 2 holds only Alpha, while Total still counts all three.
            var form = new FormCollection { { "page", "2" }, { "pageSize", "2" }, { "sort", "ProjectName-desc" } };
            var request = (DataSourceRequest)new DataSourceRequestModelBinder().BindModel(controller.ControllerContext,
                new ModelBindingContext { ValueProvider = form.ToValueProvider() });

            var result = (DataSourceResult)Assert.IsType<JsonResult>(controller.GetRecentProjects(request)).Data;

            Assert.Equal(3, result.Total);
            Assert.Equal(new[] { "Alpha" }, result.Data.Cast<RecentProject>().Select(p => p.ProjectName));
        }
    }
}
