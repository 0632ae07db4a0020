using torneTo.Web.Common;
using log4net;
using Microsoft.AspNet.SignalR;
using Microsoft.Azure;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.Notifications;
using Microsoft.Owin.Security.OpenIdConnect;
using Owin;
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;


namespace torneTo.Web.UI
{
    public class Startup
    {
        #region Variables
        //Values come from web.config.
        private string clientId = ConfigurationManager.AppSettings["ClientId"];
        private string redirectUri = ConfigurationManager.AppSettings["RedirectUri"];
        private static string tenant = ConfigurationManager.AppSettings["Tenant"];
        /// <summary>
        /// The Authority setting is a format pattern whose {0} receives the tenant. Tenant must be
        /// static because an instance field initializer cannot read another instance field.
        /// </summary>
        private string authority = string.Format(CultureInfo.InvariantCulture, ConfigurationManager.AppSettings["Authority"], tenant);

        private const string HANGFIRE_REDIS_CONNECTION_STRING = "Hangfire.RedisCache.ConnectionString";
        private const string DEFAULT_DATABASE_STRING = "DefaultDatabase";
        #endregion Variables

        public void Configuration(IAppBuilder app)
        {
            // The SignalR timeouts below are set on GlobalHost before MapSignalR.
            // DisconnectTimeout cannot be under 6 seconds, and setting it resets KeepAlive to a
            // third of it, so KeepAlive has to be set after it and may be at most a third: 6 s / 3
            // = 2 s.
            HubConfiguration hubConfiguration = new HubConfiguration();

            //This defines the maximum amount of time the server will hold a connection open waiting for some data to send to the client. Default is 110 seconds
            GlobalHost.Configuration.ConnectionTimeout = TimeSpan.FromSeconds(100);

            //This defines the amount of time the server will wait before deciding that a client connection has failed. Default is 30 seconds.
            GlobalHost.Configuration.DisconnectTimeout = TimeSpan.FromSeconds(6);

            //This defines the amount of time the server will wait before deciding that a connection has failed to deliver messages and should be dropped. Default is 10 seconds
            GlobalHost.Configuration.KeepAlive = TimeSpan.FromSeconds(2);

            // OWIN Map branches the pipeline here, so requests under this path never reach the
            // cookie and OpenID Connect middleware registered below.
            app.MapSignalR("/Models/signalr", hubConfiguration);

            // Identities validated by the OpenID Connect middleware are signed in through the
            // cookie middleware registered next.
            app.SetDefaultSignInAsAuthenticationType(CookieAuthenticationDefaults.AuthenticationType);

            //Configure the app to use cookie authentication.
            app.UseCookieAuthentication(new CookieAuthenticationOptions());

            app.UseOpenIdConnectAuthentication(
                new OpenIdConnectAuthenticationOptions
                {
                    ClientId = clientId,
                    Authority = authority,
                    RedirectUri = redirectUri,
                    PostLogoutRedirectUri = redirectUri,
                    Scope = "openid profile",
                    ResponseType = "code id_token",
                    TokenValidationParameters = new TokenValidationParameters
                    {
                        // The issuer is not validated, so users from any tenant can sign in.
                        ValidateIssuer = false
                    },

                    Notifications = new OpenIdConnectAuthenticationNotifications()
                    {
                        AuthenticationFailed = OnAuthenticationFailed,
                        SecurityTokenValidated = (SecurityTokenValidatedNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions> context) =>
                        {
                            // RedirectToIdentityProvider appended "&redirecturi=..." to the state,
                            // and the provider echoes the state back here.
                            string state = context.ProtocolMessage.GetParameter("state");
                            if (state != null)
                            {
                                NameValueCollection qscoll = HttpUtility.ParseQueryString(state);
                                // An empty state parses to an empty collection, so nothing is
                                // changed.
                                if (qscoll != null && qscoll.Count > 0)
                                {
                                    try
                                    {
                                        string redirecturi = qscoll["redirecturi"];
                                        redirecturi = HttpUtility.UrlDecode(redirecturi);
                                        // Only a path on this site or a URL on the current host is
                                        // accepted; otherwise the ticket keeps its default
                                        // redirect.
                                        if (IsLocalRedirect(redirecturi, context.Request))
                                        {
                                            // This decides where the browser lands once sign-in
                                            // completes.
                                            context.AuthenticationTicket.Properties.RedirectUri = redirecturi;
                                        }
                                    }
                                    catch { };
                                }
                            }
                            return Task.FromResult(0);
                        },
                        RedirectToIdentityProvider = (RedirectToIdentityProviderNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions> context) =>
                        {
                            // These are the AuthenticationProperties passed to the Challenge call
                            // that started sign-in.
                            var resourceDictionary = context.OwinContext.Authentication.AuthenticationResponseChallenge.Properties.Dictionary;
                            if (resourceDictionary != null)
                            {
                                string value;
                                if (resourceDictionary.TryGetValue("prompt", out value))
                                {
                                    // Only the presence of the "prompt" key matters; its value is
                                    // ignored and login is always forced.
                                    context.ProtocolMessage.Prompt = "login";
                                }
                                string login_hint;
                                if (resourceDictionary.TryGetValue("login_hint", out login_hint))
                                {
                                    context.ProtocolMessage.LoginHint = login_hint;
                                }

                                string redirecturi;
                                if (resourceDictionary.TryGetValue("redirecturi", out redirecturi))
                                {
                                    //Update the state
                                    redirecturi = HttpUtility.UrlEncode(redirecturi);
                                    // The pair is appended rather than replacing State, so the
                                    // value the middleware already put there is kept. It is
                                    // URL-encoded so that any '&' or '=' inside it does not break
                                    // the pair.
                                    context.ProtocolMessage.State = context.ProtocolMessage.State + "&redirecturi=" + redirecturi;
                                }
                            }

                            return Task.FromResult(0);
                        }
                    }
                }
            );
        }


        /// <summary>
        /// Returns true if the url is a path on this site or an absolute http(s) url on the host of the current request.
        /// </summary>
        private static bool IsLocalRedirect(string url, IOwinRequest request)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            // A single "/" is accepted. "//host" and "/\host" are rejected because browsers treat
            // them as protocol-relative URLs that lead to another host. For example, "/orders"
            // passes and "//example.com" fails.
            if (url[0] == '/')
            {
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
            }
            Uri absolute;
            return Uri.TryCreate(url, UriKind.Absolute, out absolute)
                && (absolute.Scheme == Uri.UriSchemeHttps || absolute.Scheme == Uri.UriSchemeHttp)
                && string.Equals(absolute.Authority, request.Uri.Authority, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Handle failed authentication requests by redirecting the user to the home page with an error in the query string
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private Task OnAuthenticationFailed(AuthenticationFailedNotification<OpenIdConnectMessage, OpenIdConnectAuthenticationOptions> context)
        {
            // This marks the response as handled, so the middleware does not rethrow the exception
            // and the redirect below is what the client gets.
            context.HandleResponse();

            context.Response.Redirect("/?errormessage=" + context.Exception.Message);
            return Task.FromResult(0);
        }
    }
}
