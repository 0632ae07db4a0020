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
        public override bool IsLocal => true;
        public override HttpBrowserCapabilitiesBase Browser { get; } = new DesktopBrowser();
    }

    /// <summary>A response that a view writes into, with the site's paths unchanged.</summary>
    internal class ViewResponse : FakeResponse
    {
        public override TextWriter Output { get; set; } = new StringWriter();
        public override string ApplyAppPathModifier(string virtualPath) => virtualPath;
        public override void AppendHeader(string name, string value) { }
    }

    /// <summary>Server.Execute of a child action (Html.Action): the child's handler runs on the same request and session, writing into the parent's writer.</summary>
    internal class ChildActionServer : HttpServerUtilityBase
    {
        private readonly HttpContextBase context;
        public ChildActionServer(HttpContextBase context) { this.context = context; }
        public override void Execute(IHttpHandler handler, TextWriter writer, bool preserveForm)
        {
            object inner = handler.GetType().GetField("_httpHandler", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(handler) ?? handler;
            TextWriter output = context.Response.Output;
            context.Response.Output = writer;
            try { typeof(MvcHandler).GetMethod("ProcessRequest", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(HttpContextBase) }, null).Invoke(inner, new object[] { context }); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            finally { context.Response.Output = output; }
        }
    }

    internal class ViewHttpContext : FakeHttpContext
    {
        private readonly ViewRequest request;
        private readonly ViewResponse response = new ViewResponse();
        public ViewHttpContext(string path) : base(path) { request = new ViewRequest(path); Server = new ChildActionServer(this); }
        public override HttpRequestBase Request => request;
        public override HttpResponseBase Response => response;
        public override HttpServerUtilityBase Server { get; }
        public override object GetService(Type serviceType) => null;
        public override System.Security.Principal.IPrincipal User { get; set; } = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(""), new string[0]);
    }

    /// <summary>
    /// The UI's views as the site finds, compiles and renders them: the routes and areas of the UI, MVC's Razor view
    /// engine over the UI's folder, and the Razor code that MvcWebRazorHostFactory generates under the Web.config's razor
    /// settings, compiled by the C# compiler against the UI's references.
    /// </summary>
    internal static class RazorViews
    {
        public static readonly string Root = FindRoot();

        /// <summary>Every view of the UI, compiled together once.</summary>
        public static readonly Lazy<Dictionary<string, Type>> All = new Lazy<Dictionary<string, Type>>(() => Compile(
            Directory.GetFiles(Root, "*.cshtml", SearchOption.AllDirectories)
                .Select(f => "~/" + f.Substring(Root.Length + 1).Replace(Path.DirectorySeparatorChar, '/'))
                .Where(p => !p.StartsWith("~/bin/") && !p.StartsWith("~/obj/"))));

        private static string FindRoot()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "torneTo.Web.UI"))) return Path.Combine(dir.FullName, "torneTo.Web.UI");
            throw new DirectoryNotFoundException("torneTo.Web.UI");
        }

        /// <summary>The site's start: the UI's areas and routes, its settings, and its views through the engine below.</summary>
        static RazorViews()
        {
            // The site's virtual application path, "/", which the pages resolve their paths against.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            UseUiSettings();
            lock (RouteTable.Routes)
                if (RouteTable.Routes.Count == 0)
                {
                    foreach (Type type in typeof(torneTo.Web.UI.MvcApplication).Assembly.GetTypes().Where(t => typeof(AreaRegistration).IsAssignableFrom(t) && !t.IsAbstract))
                    {
                        var area = (AreaRegistration)Activator.CreateInstance(type);
                        area.RegisterArea(new AreaRegistrationContext(area.AreaName, RouteTable.Routes));
                    }
                    torneTo.Web.UI.RouteConfig.RegisterRoutes(RouteTable.Routes);
                }
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(new UiViewEngine());
            ControllerBuilder.Current.SetControllerFactory(new UiControllerFactory());
        }

        /// <summary>MVC's controller factory over the UI's controllers (the site finds them through its build manager), the route's namespaces first.</summary>
        private class UiControllerFactory : DefaultControllerFactory
        {
            protected override Type GetControllerType(RequestContext requestContext, string controllerName)
            {
                var namespaces = requestContext.RouteData.DataTokens["Namespaces"] as IEnumerable<string> ?? new string[0];
                var types = typeof(torneTo.Web.UI.MvcApplication).Assembly.GetTypes()
                    .Where(t => typeof(IController).IsAssignableFrom(t) && !t.IsAbstract && string.Equals(t.Name, controllerName + "Controller", StringComparison.OrdinalIgnoreCase)).ToList();
                return types.FirstOrDefault(t => namespaces.Contains(t.Namespace)) ?? types.FirstOrDefault();
            }
        }

        /// <summary>MVC's Razor view engine over the UI's folder; a view it finds renders the compiled page.</summary>
        private class UiViewEngine : RazorViewEngine
        {
            protected override bool FileExists(ControllerContext controllerContext, string virtualPath) => File.Exists(MapPath(virtualPath));
            protected override IView CreateView(ControllerContext controllerContext, string viewPath, string masterPath) => new CompiledView(viewPath, true);
            protected override IView CreatePartialView(ControllerContext controllerContext, string partialPath) => new CompiledView(partialPath, false);
        }

        /// <summary>A view as RazorView renders it: the compiled page with the view's data, its _ViewStart pages when it is not a partial, its layout.</summary>
        internal class CompiledView : IView, System.Web.WebPages.IVirtualPathFactory
        {
            public string ViewPath { get; }
            private readonly bool runViewStartPages;
            public CompiledView(string viewPath, bool runViewStartPages) { ViewPath = viewPath; this.runViewStartPages = runViewStartPages; }

            public bool Exists(string virtualPath) => All.Value.ContainsKey(virtualPath);
            public object CreateInstance(string virtualPath) => Activator.CreateInstance(All.Value[virtualPath]);

            public void Render(ViewContext viewContext, TextWriter writer)
            {
                var page = (WebViewPage)CreateInstance(ViewPath);
                page.VirtualPath = ViewPath;
                page.ViewContext = viewContext;
                page.ViewData = viewContext.ViewData;
                page.InitHelpers();
                page.VirtualPathFactory = this;
                System.Web.WebPages.WebPageRenderingBase start = runViewStartPages ? System.Web.WebPages.StartPage.GetStartPage(page, "_ViewStart", new[] { "cshtml" }) : null;
                page.ExecutePageHierarchy(new System.Web.WebPages.WebPageContext(viewContext.HttpContext, null, null), writer, start);
            }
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
            RouteData route = RouteTable.Routes.GetRouteData(http);
            Assert(route != null, "no route for " + path);
            controller.ControllerContext = new ControllerContext(new RequestContext(http, route), controller);
            controller.Url = new UrlHelper(controller.ControllerContext.RequestContext);
            return controller;
        }

        private static void Assert(bool condition, string message) { if (!condition) throw new Xunit.Sdk.XunitException(message); }

        /// <summary>
        /// Executes the action's answer as MVC does: the engine finds the view the result names and renders it, child
        /// actions and partials included, with the result's model and data. Answers the view's site path and the page.
        /// </summary>
        public static Tuple<string, string> Open(Controller controller, ActionResult result)
        {
            var view = result as ViewResultBase;
            Assert(view != null, "the action answers " + (result == null ? "null" : result.GetType().Name) + ", not a view");
            view.ExecuteResult(controller.ControllerContext);
            return Tuple.Create(((CompiledView)view.View).ViewPath, controller.ControllerContext.HttpContext.Response.Output.ToString());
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
