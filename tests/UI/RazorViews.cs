using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.Razor;
using System.Web.Routing;
using System.Web.WebPages.Razor;
using System.Xml.Linq;

namespace torneTo.Tests.UI
{
    /// <summary>A request that the view engine can ask for its browser: a desktop one.</summary>
    internal class ViewRequest : FakeRequest
    {
        private class DesktopBrowser : HttpBrowserCapabilitiesBase { public override bool IsMobileDevice => false; }
        public ViewRequest(string path) : base(path) { }
        public override string UserAgent => "xunit";
        public override HttpBrowserCapabilitiesBase Browser { get; } = new DesktopBrowser();
    }

    internal class ViewHttpContext : FakeHttpContext
    {
        private readonly ViewRequest request;
        public ViewHttpContext(string path) : base(path) { request = new ViewRequest(path); }
        public override HttpRequestBase Request => request;
    }

    /// <summary>
    /// The UI's views as the site finds and compiles them: the routes and areas of the UI, MVC's Razor view engine over
    /// the UI's folder, and the Razor code that MvcWebRazorHostFactory generates under the Web.config's razor settings,
    /// compiled by the C# compiler against the UI's references.
    /// </summary>
    internal static class RazorViews
    {
        public static readonly string Root = FindRoot();
        private static readonly RouteCollection Routes = UiRoutes();

        private static string FindRoot()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "007_torneToWebUI"))) return Path.Combine(dir.FullName, "007_torneToWebUI");
            throw new DirectoryNotFoundException("007_torneToWebUI");
        }

        private static RouteCollection UiRoutes()
        {
            var routes = new RouteCollection();
            foreach (Type type in typeof(torneTo.Web.UI.MvcApplication).Assembly.GetTypes().Where(t => typeof(AreaRegistration).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var area = (AreaRegistration)Activator.CreateInstance(type);
                area.RegisterArea(new AreaRegistrationContext(area.AreaName, routes));
            }
            torneTo.Web.UI.RouteConfig.RegisterRoutes(routes);
            return routes;
        }

        private class UiViewEngine : RazorViewEngine
        {
            protected override bool FileExists(ControllerContext controllerContext, string virtualPath) => File.Exists(MapPath(virtualPath));
        }

        /// <summary>
        /// The UI's own settings (its Web.config's appSettings) beside those the test process has, in the configuration
        /// that System.Web gives the process once it is touched, as in the site.
        /// </summary>
        public static void UseUiSettings()
        {
            if (System.Web.Hosting.HostingEnvironment.IsHosted) return;
            var settings = System.Configuration.ConfigurationManager.AppSettings;
            typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
            foreach (XElement add in XDocument.Load(Path.Combine(Root, "Web.config")).Root.Element("appSettings").Elements("add"))
                if (settings[add.Attribute("key").Value] == null) settings[add.Attribute("key").Value] = add.Attribute("value").Value;
        }

        public static string MapPath(string virtualPath) => Path.Combine(Root, virtualPath.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar));

        /// <summary>Gives the controller a request for path with the route data that the UI's routes find for it.</summary>
        public static T Request<T>(T controller, string path) where T : Controller
        {
            var http = new ViewHttpContext(path);
            RouteData route = Routes.GetRouteData(http);
            Assert(route != null, "no route for " + path);
            controller.ControllerContext = new ControllerContext(new RequestContext(http, route), controller);
            controller.Url = new UrlHelper(controller.ControllerContext.RequestContext, Routes);
            return controller;
        }

        private static void Assert(bool condition, string message) { if (!condition) throw new Xunit.Sdk.XunitException(message); }

        /// <summary>The site path of the view that the result names, as the view engine finds it for the controller.</summary>
        public static string Find(Controller controller, ActionResult result)
        {
            var view = result as ViewResultBase;
            Assert(view != null, "the action answers " + (result == null ? "null" : result.GetType().Name) + ", not a view");
            string name = string.IsNullOrEmpty(view.ViewName) ? controller.ControllerContext.RouteData.GetRequiredString("action") : view.ViewName;
            var engine = new UiViewEngine();
            ViewEngineResult found = view is PartialViewResult
                ? engine.FindPartialView(controller.ControllerContext, name, false)
                : engine.FindView(controller.ControllerContext, name, ((ViewResult)view).MasterName, false);
            Assert(found.View != null, "view " + name + " not found in " + string.Join(", ", found.SearchedLocations ?? new string[0]));
            return ((RazorView)found.View).ViewPath;
        }

        /// <summary>Compiles the views at the site paths; answers each view's class, or fails with the compiler's errors.</summary>
        public static Dictionary<string, Type> Compile(IEnumerable<string> virtualPaths)
        {
            XElement razor = XDocument.Load(Path.Combine(Root, "Web.config")).Root.Element("system.web.webPages.razor");
            var units = new Dictionary<string, CodeCompileUnit>();
            foreach (string virtualPath in virtualPaths)
            {
                WebPageRazorHost host = new MvcWebRazorHostFactory().CreateHost(virtualPath, MapPath(virtualPath));
                host.DefaultPageBaseClass = razor.Element("pages").Attribute("pageBaseType").Value;
                foreach (XElement ns in razor.Element("pages").Element("namespaces").Elements("add")) host.NamespaceImports.Add(ns.Attribute("namespace").Value);
                GeneratorResults generated;
                using (var reader = new StreamReader(MapPath(virtualPath)))
                    generated = new RazorTemplateEngine(host).GenerateCode(reader, host.DefaultClassName, host.DefaultNamespace, MapPath(virtualPath));
                Assert(generated.Success, virtualPath + ": " + string.Join("; ", generated.ParserErrors.Select(e => e.ToString())));
                units[virtualPath] = generated.GeneratedCode;
            }
            var parameters = new CompilerParameters { GenerateInMemory = true };
            parameters.ReferencedAssemblies.AddRange(References().ToArray());
            CompilerResults results = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromDom(parameters, units.Values.ToArray());
            Assert(!results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.FileName + "(" + e.Line + "): " + e.ErrorText)));
            return units.ToDictionary(u => u.Key, u => results.CompiledAssembly.GetType(u.Value.Namespaces[0].Name + "." + u.Value.Namespaces[0].Types[0].Name, true));
        }

        private static IEnumerable<string> References()
        {
            Assembly ui = typeof(torneTo.Web.UI.MvcApplication).Assembly;
            return new[] { ui, typeof(object).Assembly, typeof(Uri).Assembly, typeof(Enumerable).Assembly, typeof(Microsoft.CSharp.RuntimeBinder.Binder).Assembly, typeof(System.Web.WebPages.WebPageBase).Assembly, typeof(RazorTemplateEngine).Assembly }
                .Concat(ui.GetReferencedAssemblies().Select(Assembly.Load))
                .Select(a => a.Location).Distinct();
        }
    }
}
