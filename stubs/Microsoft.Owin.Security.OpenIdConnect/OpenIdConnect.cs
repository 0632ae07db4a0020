// Stands in for Microsoft.Owin.Security.OpenIdConnect (Katana). Plain stand-in for sign-in through Azure AD:
// no identity provider can be reached here, so a challenge builds the sign-in message, runs the app's
// RedirectToIdentityProvider notification, then reports the failure through AuthenticationFailed.
using System;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;
using Microsoft.Owin.Security.Notifications;
using Microsoft.Owin.Security.OpenIdConnect;

namespace Microsoft.Owin.Security.OpenIdConnect
{
    public static class OpenIdConnectAuthenticationDefaults { public const string AuthenticationType = "OpenIdConnect"; }

    public class OpenIdConnectAuthenticationNotifications
    {
        public Func<AuthenticationFailedNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions>, Task> AuthenticationFailed { get; set; } = n => Task.FromResult(0);
        /// <summary>
        /// Never raised here, since no token ever comes back from a provider.
        /// </summary>
        public Func<SecurityTokenValidatedNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions>, Task> SecurityTokenValidated { get; set; } = n => Task.FromResult(0);
        public Func<RedirectToIdentityProviderNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions>, Task> RedirectToIdentityProvider { get; set; } = n => Task.FromResult(0);
    }

    public class OpenIdConnectAuthenticationOptions : AuthenticationOptions
    {
        public OpenIdConnectAuthenticationOptions() : base(OpenIdConnectAuthenticationDefaults.AuthenticationType) { }
        public string ClientId { get; set; }
        public string Authority { get; set; }
        public string RedirectUri { get; set; }
        public string PostLogoutRedirectUri { get; set; }
        public string Scope { get; set; }
        public string ResponseType { get; set; }
        public TokenValidationParameters TokenValidationParameters { get; set; }
        public OpenIdConnectAuthenticationNotifications Notifications { get; set; } = new OpenIdConnectAuthenticationNotifications();
    }

    public class OpenIdConnectAuthenticationMiddleware : AuthenticationMiddleware
    {
        public OpenIdConnectAuthenticationMiddleware(OpenIdConnectAuthenticationOptions options) { Options = options; }
        public OpenIdConnectAuthenticationOptions Options { get; }
        public override string AuthenticationType => Options.AuthenticationType;

        /// <summary>
        /// Katana redirects the browser to the provider's authorize endpoint, found through
        /// metadata. This stub builds the address from Authority plus /oauth2/authorize and never
        /// redirects. After the redirect notification it always reports failure through
        /// AuthenticationFailed, unless the app called HandleResponse.
        /// </summary>
        public override void ApplyResponseChallenge(IOwinContext context, AuthenticationResponseChallenge challenge)
        {
            var message = new OpenIdConnectMessage
            {
                ClientId = Options.ClientId, RedirectUri = Options.RedirectUri, Scope = Options.Scope,
                ResponseType = Options.ResponseType, IssuerAddress = (Options.Authority ?? "").TrimEnd('/') + "/oauth2/authorize",
                State = "OpenIdConnect.AuthenticationProperties=" + Uri.EscapeDataString(challenge.Properties.RedirectUri ?? "/")
            };
            var redirect = new RedirectToIdentityProviderNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions>(context, Options) { ProtocolMessage = message };
            Options.Notifications.RedirectToIdentityProvider(redirect).Wait();
            if (redirect.Handled) return;
            var failed = new AuthenticationFailedNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions>(context, Options)
            {
                ProtocolMessage = message,
                Exception = new InvalidOperationException("Sign-in through Azure AD is not available on this server.")
            };
            Options.Notifications.AuthenticationFailed(failed).Wait();
        }
    }
}

namespace Owin
{
    public static class OpenIdConnectAuthenticationExtensions
    {
        public static IAppBuilder UseOpenIdConnectAuthentication(this IAppBuilder app, OpenIdConnectAuthenticationOptions options)
        { return app.Use(new OpenIdConnectAuthenticationMiddleware(options)); }
    }
}
