// Stands in for Microsoft.Owin.Security (Katana): authentication options, the middleware base that the host
// stand-in asks to answer a challenge, the notification contexts, and SetDefaultSignInAsAuthenticationType.
using System;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;

namespace Microsoft.Owin.Security
{
    public abstract class AuthenticationOptions
    {
        protected AuthenticationOptions(string authenticationType) { AuthenticationType = authenticationType; }
        public string AuthenticationType { get; set; }
    }
}

namespace Microsoft.Owin.Security.Infrastructure
{
    /// <summary>A registered authentication middleware; the host answers a challenge for its type through it.</summary>
    public abstract class AuthenticationMiddleware
    {
        public abstract string AuthenticationType { get; }
        public virtual void ApplyResponseChallenge(IOwinContext context, AuthenticationResponseChallenge challenge) { }
    }
}

namespace Microsoft.Owin.Security.Notifications
{
    public class BaseNotification<TOptions>
    {
        public BaseNotification(IOwinContext context, TOptions options) { OwinContext = context; Options = options; }
        public IOwinContext OwinContext { get; }
        public TOptions Options { get; }
        public IOwinRequest Request => OwinContext.Request;
        public IOwinResponse Response => OwinContext.Response;
        /// <summary>
        /// Katana notifications keep a state that HandleResponse or SkipToNextMiddleware sets. Here
        /// there is only this flag and no way to skip.
        /// </summary>
        public bool Handled { get; private set; }
        public void HandleResponse() { Handled = true; }
    }

    public class RedirectToIdentityProviderNotification<TMessage, TOptions> : BaseNotification<TOptions>
    {
        public RedirectToIdentityProviderNotification(IOwinContext context, TOptions options) : base(context, options) { }
        public TMessage ProtocolMessage { get; set; }
    }

    public class SecurityTokenValidatedNotification<TMessage, TOptions> : BaseNotification<TOptions>
    {
        public SecurityTokenValidatedNotification(IOwinContext context, TOptions options) : base(context, options) { }
        public TMessage ProtocolMessage { get; set; }
        public AuthenticationTicket AuthenticationTicket { get; set; }
    }

    public class AuthenticationFailedNotification<TMessage, TOptions> : BaseNotification<TOptions>
    {
        public AuthenticationFailedNotification(IOwinContext context, TOptions options) : base(context, options) { }
        public TMessage ProtocolMessage { get; set; }
        public Exception Exception { get; set; }
    }
}

namespace Owin
{
    public static class AppBuilderSecurityExtensions
    {
        private const string Key = "Microsoft.Owin.Security.Constants.DefaultSignInAsAuthenticationType";
        public static void SetDefaultSignInAsAuthenticationType(this IAppBuilder app, string authenticationType) { app.Properties[Key] = authenticationType; }
        public static string GetDefaultSignInAsAuthenticationType(this IAppBuilder app) { object v; return app.Properties.TryGetValue(Key, out v) ? (string)v : null; }
    }
}
