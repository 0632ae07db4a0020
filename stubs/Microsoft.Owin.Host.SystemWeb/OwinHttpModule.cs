// Stands in for Microsoft.Owin.Host.SystemWeb (Katana on System.Web). Plain host stand-in: at the first request
// it runs the app's startup class (by convention the type "<assembly>.Startup" of the application's assembly)
// on an AppBuilder, gives each request an OWIN context (HttpContext.GetOwinContext()), and after the handler
// passes a raised challenge to the registered authentication middleware of that type. Register the module in
// Web.config (system.web/httpModules and system.webServer/modules).
using System;
using System.Linq;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.Builder;
using Microsoft.Owin.Security.Infrastructure;

namespace Microsoft.Owin.Host.SystemWeb
{
    public class OwinHttpModule : IHttpModule
    {
        private static readonly object Sync = new object();
        private static AppBuilder builder;

        public void Init(HttpApplication app)
        {
            app.BeginRequest += (s, e) => { EnsureStarted(app); };
            app.PostRequestHandlerExecute += (s, e) => ApplyChallenge(app.Context);
        }

        private static void EnsureStarted(HttpApplication app)
        {
            lock (Sync)
            {
                if (builder != null) return;
                builder = new AppBuilder();
                var asm = app.GetType().BaseType.Assembly;
                var startup = asm.GetType(asm.GetName().Name + ".Startup");
                var configure = startup?.GetMethod("Configuration", new[] { typeof(global::Owin.IAppBuilder) });
                if (configure != null) configure.Invoke(Activator.CreateInstance(startup), new object[] { builder });
            }
        }

        private static void ApplyChallenge(HttpContext http)
        {
            var ctx = http.Items[HttpContextExtensions.OwinContextKey] as IOwinContext;
            var challenge = ctx?.Authentication.AuthenticationResponseChallenge;
            if (challenge == null || builder == null) return;
            foreach (var m in builder.Middleware.Select(t => t.Item1).OfType<AuthenticationMiddleware>()
                .Where(m => challenge.AuthenticationTypes.Contains(m.AuthenticationType)))
                m.ApplyResponseChallenge(ctx, challenge);
            if (ctx.Response.RedirectLocation != null) http.Response.Redirect(ctx.Response.RedirectLocation, false);
        }

        public void Dispose() { }
    }
}

namespace System.Web
{
    public static class HttpContextExtensions
    {
        internal const string OwinContextKey = "owin.Environment";

        public static IOwinContext GetOwinContext(this HttpContext context)
        {
            var ctx = context.Items[OwinContextKey] as IOwinContext;
            if (ctx == null) context.Items[OwinContextKey] = ctx = new OwinContext(context.Request.Url);
            return ctx;
        }

        public static IOwinContext GetOwinContext(this HttpContextBase context)
        {
            var ctx = context.Items[OwinContextKey] as IOwinContext;
            if (ctx == null) context.Items[OwinContextKey] = ctx = new OwinContext(context.Request.Url);
            return ctx;
        }
    }
}
