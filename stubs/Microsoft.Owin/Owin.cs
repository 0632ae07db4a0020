// Stands in for Microsoft.Owin (Katana): the OWIN context, request, response, the authentication manager
// and an AppBuilder that keeps the registered middleware in order. Nothing here talks to a real OWIN host.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Owin.Security;
using Owin;

namespace Microsoft.Owin
{
    public interface IOwinRequest { Uri Uri { get; } }
    public interface IOwinResponse { int StatusCode { get; set; } string RedirectLocation { get; } void Redirect(string location); }
    public interface IOwinContext
    {
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
        IAuthenticationManager Authentication { get; }
        IDictionary<string, object> Environment { get; }
    }

    public class OwinRequest : IOwinRequest
    {
        public OwinRequest(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
    }

    public class OwinResponse : IOwinResponse
    {
        public int StatusCode { get; set; } = 200;
        public string RedirectLocation { get; private set; }
        public void Redirect(string location) { StatusCode = 302; RedirectLocation = location; }
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext(Uri requestUri)
        {
            Request = new OwinRequest(requestUri);
            Authentication = new AuthenticationManager();
        }
        public IOwinRequest Request { get; }
        public IOwinResponse Response { get; } = new OwinResponse();
        public IAuthenticationManager Authentication { get; }
        /// <summary>
        /// Request, response and authentication live in fields, not in this dictionary, so entries
        /// here reach none of them. In Katana the context reads all three from the environment.
        /// </summary>
        public IDictionary<string, object> Environment { get; } = new Dictionary<string, object>();
    }
}

namespace Microsoft.Owin.Security
{
    public class AuthenticationProperties
    {
        public AuthenticationProperties() : this(null) { }
        public AuthenticationProperties(IDictionary<string, string> dictionary) { Dictionary = dictionary ?? new Dictionary<string, string>(StringComparer.Ordinal); }
        public IDictionary<string, string> Dictionary { get; }
        public string RedirectUri { get => Get(".redirect"); set => Dictionary[".redirect"] = value; }
        private string Get(string key) { string v; return Dictionary.TryGetValue(key, out v) ? v : null; }
    }

    public class AuthenticationResponseChallenge
    {
        public AuthenticationResponseChallenge(string[] authenticationTypes, AuthenticationProperties properties)
        { AuthenticationTypes = authenticationTypes; Properties = properties ?? new AuthenticationProperties(); }
        public string[] AuthenticationTypes { get; }
        public AuthenticationProperties Properties { get; }
    }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(System.Security.Claims.ClaimsIdentity identity, AuthenticationProperties properties)
        { Identity = identity; Properties = properties ?? new AuthenticationProperties(); }
        public System.Security.Claims.ClaimsIdentity Identity { get; }
        public AuthenticationProperties Properties { get; }
    }

    public interface IAuthenticationManager
    {
        AuthenticationResponseChallenge AuthenticationResponseChallenge { get; set; }
        void Challenge(AuthenticationProperties properties, params string[] authenticationTypes);
        void Challenge(params string[] authenticationTypes);
    }

    public class AuthenticationManager : IAuthenticationManager
    {
        public AuthenticationResponseChallenge AuthenticationResponseChallenge { get; set; }
        public void Challenge(params string[] authenticationTypes) { Challenge(new AuthenticationProperties(), authenticationTypes); }
        public void Challenge(AuthenticationProperties properties, params string[] authenticationTypes)
        {
            // Types add up over calls: Challenge("A") then Challenge(p, "B") gives types A and B
            // with properties p. Later properties replace earlier ones and the status code stays
            // as it was. Katana merges the properties and sets 401.
            var old = AuthenticationResponseChallenge;
            var types = old == null ? authenticationTypes : old.AuthenticationTypes.Concat(authenticationTypes).ToArray();
            AuthenticationResponseChallenge = new AuthenticationResponseChallenge(types, properties);
        }
    }
}

namespace Microsoft.Owin.Builder
{
    /// <summary>Keeps the middleware registered by a startup class, in order, for the host stand-in to run.</summary>
    public class AppBuilder : IAppBuilder
    {
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public List<Tuple<object, object[]>> Middleware { get; } = new List<Tuple<object, object[]>>();
        public IAppBuilder Use(object middleware, params object[] args) { Middleware.Add(Tuple.Create(middleware, args)); return this; }
        public object Build(Type returnType) { return this; }
        public IAppBuilder New() { return new AppBuilder(); }
    }
}
