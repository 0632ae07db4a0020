// Stands in for Microsoft.Owin.Security.Cookies (Katana): cookie sign-in options and UseCookieAuthentication.
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.Infrastructure;

namespace Microsoft.Owin.Security.Cookies
{
    public static class CookieAuthenticationDefaults { public const string AuthenticationType = "Cookies"; }

    public class CookieAuthenticationOptions : AuthenticationOptions
    {
        public CookieAuthenticationOptions() : base(CookieAuthenticationDefaults.AuthenticationType) { }
    }

    /// <summary>The app keeps its sign-in in its own session and cookies; this middleware only holds the options.</summary>
    public class CookieAuthenticationMiddleware : AuthenticationMiddleware
    {
        public CookieAuthenticationMiddleware(CookieAuthenticationOptions options) { Options = options; }
        public CookieAuthenticationOptions Options { get; }
        public override string AuthenticationType => Options.AuthenticationType;
    }
}

namespace Owin
{
    public static class CookieAuthenticationExtensions
    {
        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options)
        { return app.Use(new CookieAuthenticationMiddleware(options)); }
    }
}
