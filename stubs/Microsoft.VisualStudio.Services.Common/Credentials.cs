// Stands in for Microsoft.VisualStudio.Services.Common (VssCredentials, VssBasicCredential, WindowsCredential, VssException, VssServiceException):
// credentials are checked against the users of the AzureDevOpsStandIn store.
using System;
using System.Net;
using AzureDevOpsStandIn;

namespace Microsoft.VisualStudio.Services.Common
{
    public abstract partial class IssuedTokenCredential
    {
        /// <summary>The store's user these credentials name; null when the store doesn't know them.</summary>
        public abstract UserRecord Authenticate(HostStore store);
    }
    public abstract partial class FederatedCredential : IssuedTokenCredential { }

    public partial class VssBasicCredential : FederatedCredential
    {
        public VssBasicCredential(string userName, string password) { Credentials = new NetworkCredential(userName, password); }
        /// <summary>
        /// A credential source other than a NetworkCredential is read once here, for a fixed
        /// loopback address and the Basic scheme, so a cache keyed to another host or scheme leaves
        /// Credentials null and Authenticate then refuses it.
        /// </summary>
        public VssBasicCredential(ICredentials credentials) { Credentials = credentials as NetworkCredential ?? credentials?.GetCredential(new Uri("http://127.0.0.1/"), "Basic"); }
        public VssBasicCredential(NetworkCredential credentials) : this((ICredentials)credentials) { }
        public NetworkCredential Credentials { get; }
        /// <summary>An empty user name means the password is a personal access token, as the real host reads it.</summary>
        public override UserRecord Authenticate(HostStore store) =>
            Credentials == null ? null : string.IsNullOrEmpty(Credentials.UserName) ? store.AuthenticateToken(Credentials.Password)
            : store.Authenticate(Credentials.UserName, Credentials.Password, Credentials.Domain) ?? (store.FindUser(Credentials.UserName) is UserRecord u && u.Tokens.Contains(Credentials.Password) ? u : null);
    }

    public partial class WindowsCredential : IssuedTokenCredential
    {
        public WindowsCredential() : this(true) { }
        public WindowsCredential(bool useDefaultCredentials) { UseDefaultCredentials = useDefaultCredentials; }
        public WindowsCredential(ICredentials credentials) { Credentials = credentials; }
        public ICredentials Credentials { get; set; }
        public bool UseDefaultCredentials { get; set; }
        /// <summary>Default (logged-on) credentials name no user of the store, so they are refused.</summary>
        public override UserRecord Authenticate(HostStore store)
        {
            // The same fixed loopback address is asked for, here with the NTLM scheme, and
            // UseDefaultCredentials is never read, so only credentials passed to the constructor
            // can sign in.
            var n = Credentials?.GetCredential(new Uri("http://127.0.0.1/"), "NTLM");
            return n == null || string.IsNullOrEmpty(n.UserName) ? null : store.Authenticate(n.UserName, n.Password, n.Domain);
        }
    }

    public partial class VssCredentials
    {
        public VssCredentials() : this(new WindowsCredential()) { }
        public VssCredentials(WindowsCredential windowsCredential) : this(windowsCredential, null) { }
        public VssCredentials(FederatedCredential federatedCredential) : this(null, federatedCredential) { }
        public VssCredentials(WindowsCredential windowsCredential, FederatedCredential federatedCredential) { Windows = windowsCredential; Federated = federatedCredential; }
        public WindowsCredential Windows { get; }
        public FederatedCredential Federated { get; }
        public static implicit operator VssCredentials(FederatedCredential c) => new VssCredentials(c);
        public static implicit operator VssCredentials(WindowsCredential c) => new VssCredentials(c);

        /// <summary>The user of the store these credentials sign in as; throws VssUnauthorizedException as the real client does.</summary>
        public UserRecord Authenticate(HostStore store, Uri uri)
        {
            if (!store.Serves(uri)) throw new VssServiceException("TF400324: Team Foundation services are not available from server " + uri + ".");
            var u = Federated?.Authenticate(store) ?? Windows?.Authenticate(store);
            if (u == null) throw new VssUnauthorizedException("VS30063: You are not authorized to access " + uri + ".");
            return u;
        }
    }

    [Serializable]
    public partial class VssException : ApplicationException
    {
        public VssException(string message) : base(message) { }
        public VssException(string message, Exception inner) : base(message, inner) { }
    }
    [Serializable]
    public partial class VssServiceException : VssException
    {
        public VssServiceException(string message) : base(message) { }
        public VssServiceException(string message, Exception inner) : base(message, inner) { }
    }
    [Serializable]
    public partial class VssUnauthorizedException : VssException { public VssUnauthorizedException(string message) : base(message) { } }
    [Serializable]
    public partial class VssServiceResponseException : VssException
    {
        public VssServiceResponseException(HttpStatusCode code, string message, Exception inner) : base(message, inner) { HttpStatusCode = code; }
        public HttpStatusCode HttpStatusCode { get; }
    }
}
