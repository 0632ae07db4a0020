/*
 * Stands in for the ASP.NET pipeline so MVC controllers can be called directly. FakeHttpContext
 * bundles a request built from a path, a response that keeps appended cookies, a dictionary-backed
 * session, an items table and a server that maps app paths into the UI project folder.
 * UiTestContext.WithRequest attaches such a context with empty route data to any controller.
 * UiOverServices.Tab adds a UrlHelper, a tab header and connection fields, and runs in an
 * application domain created with a ServiceAddress setting, returning each answer as JSON text.
 * Static helpers restore app settings after the first cookie and pick a free loopback port.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;

namespace torneTo.Tests.UI
{
    /// <summary>A request to the UI without a web server: a URL, a form, cookies, headers and a session.</summary>
    internal class FakeRequest : HttpRequestBase
    {
        private readonly string path;
        public FakeRequest(string path) { this.path = path; }
        public override string AppRelativeCurrentExecutionFilePath => "~" + path;
        public override string PathInfo => string.Empty;
        public override string ApplicationPath => "/";
        /// <summary>
        /// Each collection is created once per request and stays writable, so Tab can set the
        /// UI_GUID header on it.
        /// </summary>
        public override NameValueCollection Form { get; } = new NameValueCollection();
        public override NameValueCollection QueryString { get; } = new NameValueCollection();
        public override NameValueCollection Headers { get; } = new NameValueCollection();
        public override HttpCookieCollection Cookies { get; } = new HttpCookieCollection();
        public override System.Uri Url => new System.Uri("http://127.0.0.1" + path);
        /// <summary>
        /// Files stays null unless a test assigns PostedFiles.
        /// </summary>
        public HttpFileCollectionBase PostedFiles;
        public override HttpFileCollectionBase Files => PostedFiles;
    }

    internal class FakeResponse : HttpResponseBase
    {
        public override HttpCookieCollection Cookies { get; } = new HttpCookieCollection();
        /// <summary>
        /// AppendCookie adds to the same collection that Cookies returns, so a test can read back
        /// the cookies a controller wrote.
        /// </summary>
        public override void AppendCookie(HttpCookie cookie) { Cookies.Add(cookie); }
    }

    internal class FakeSession : HttpSessionStateBase
    {
        private readonly Dictionary<string, object> items = new Dictionary<string, object>();
        /// <summary>
        /// A missing key reads as null instead of throwing, and setting a key again replaces its
        /// value.
        /// </summary>
        public override object this[string name] { get { object v; return items.TryGetValue(name, out v) ? v : null; } set { items[name] = value; } }
        public override void Clear() { items.Clear(); }
    }

    /// <summary>Maps an app path to the UI's web root, torneTo.Web.UI beside tests/.</summary>
    internal class FakeServer : HttpServerUtilityBase
    {
        /// <summary>
        /// Walks up from the test's base directory until a folder containing torneTo.Web.UI
        /// appears, then appends the path stripped of leading '~' and '/'. For example,
        /// "~/App_Data/x" maps to that folder's torneTo.Web.UI/App_Data/x.
        /// </summary>
        public override string MapPath(string path)
        {
            var folder = new System.IO.DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
            while (!System.IO.Directory.Exists(System.IO.Path.Combine(folder.FullName, "torneTo.Web.UI"))) folder = folder.Parent;
            return System.IO.Path.Combine(folder.FullName, "torneTo.Web.UI", path.TrimStart('~', '/'));
        }
    }

    internal class FakeHttpContext : HttpContextBase
    {
        private readonly FakeRequest request;
        /// <summary>
        /// The session, response and items are created once per context, so repeated reads within
        /// one controller see the same state.
        /// </summary>
        private readonly HttpSessionStateBase session = new FakeSession();
        private readonly HttpResponseBase response = new FakeResponse();
        private readonly IDictionary items = new Hashtable();
        public FakeHttpContext(string path) { request = new FakeRequest(path); }
        public override HttpRequestBase Request => request;
        public override HttpSessionStateBase Session => session;
        public override HttpResponseBase Response => response;
        public override IDictionary Items => items;
        public override HttpServerUtilityBase Server { get; } = new FakeServer();
    }

    /// <summary>
    /// UI controllers on a connected tab, in an application domain whose ServiceAddress is the root of the services
    /// that the test hosts (BaseController reads it once); each answer comes back as its JSON.
    /// </summary>
    public class UiOverServices : System.MarshalByRefObject
    {
        public static UiOverServices For(System.ServiceModel.ServiceHostBase services)
        {
            // GetLeftPart with Authority keeps the scheme, host and port of the first base address
            // and drops any path, giving the services' root as ServiceAddress.
            return Common.SettingsDomain.Create<UiOverServices>("ServiceAddress", services.BaseAddresses[0].GetLeftPart(System.UriPartial.Authority));
        }

        internal static T Tab<T>(T controller, string path, string token) where T : Web.UI.Controllers.BaseController
        {
            // WithRequest gives the controller its context, and the UrlHelper over an empty route
            // collection gives it a non-null Url.
            UiTestContext.WithRequest(controller, path).Url = new UrlHelper(new RequestContext(controller.HttpContext, new RouteData()), new RouteCollection());
            // Every controller made here shares the tab id "tab1" and the same fixed server,
            // collection and project values.
            controller.Request.Headers[Web.UI.Controllers.BaseController.UI_GUID] = "tab1";
            controller.TokenKey = token;
            controller.TfsServerURL = "http://127.0.0.1/tfs";
            controller.ProjectCollectionName = "DefaultCollection";
            controller.ProjectName = "SampleProject";
            return controller;
        }

        public string WordImportRuleSets(string token, string component)
        {
            // The answer's Data is serialized inside the domain, so only a string crosses back to
            // the caller.
            return Newtonsoft.Json.JsonConvert.SerializeObject(Tab(new Web.UI.Controllers.CommonController(), "/Common/GetWordImportRuleSets", token).GetWordImportRuleSets(component).Data);
        }

        public string UpdateReview(string token, int reviewId, string reviewState)
        {
            var review = Tab(new Web.UI.Areas.ReviewMngt.Controllers.ReviewMngtController(), "/ReviewMngt/ReviewMngt/UpdateReview", token);
            return Newtonsoft.Json.JsonConvert.SerializeObject(((JsonResult)review.UpdateReview(reviewId, reviewState, false, false)).Data);
        }
    }

    internal static class UiTestContext
    {
        /// <summary>Gives the controller a request for path, with the route data the routes find for it.</summary>
        public static T WithRequest<T>(T controller, string path) where T : Controller
        {
            // Each call builds a new context, so session, cookies and items are never shared
            // between controllers.
            var http = new FakeHttpContext(path);
            controller.ControllerContext = new ControllerContext(http, new RouteData(), controller);
            return controller;
        }

        /// <summary>Outside a web host, Mono's System.Web turns to the web configuration at the first cookie: the domain's settings are set on it again.</summary>
        public static void KeepSettingsPastTheFirstCookie()
        {
            // The settings are copied before any cookie exists, so they survive whatever the first
            // cookie loads.
            var settings = new NameValueCollection(System.Configuration.ConfigurationManager.AppSettings);
            // Creating this cookie is what triggers the configuration load described above; the
            // cookie itself is discarded.
            new HttpCookie("probe");
            foreach (var target in new[] { System.Configuration.ConfigurationManager.AppSettings, System.Web.Configuration.WebConfigurationManager.AppSettings })
            {
                // Reflection clears the non-public IsReadOnly flag so that the saved values can be
                // written into both the ConfigurationManager and WebConfigurationManager
                // collections.
                typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, false);
                foreach (string key in settings) target[key] = settings[key];
            }
        }

        public static int FreePort()
        {
            // Binding port 0 makes the system choose a free port, which is read back and released
            // for the caller to bind.
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
