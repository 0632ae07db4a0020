// Stands in for Microsoft.VisualStudio.Services.WebApi (VssConnection, VssHttpClientBase, IdentityRef, reference links,
// paged lists, TeamMember, the OAuth token credential): clients read and write the AzureDevOpsStandIn store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AzureDevOpsStandIn;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.Identity;

namespace Microsoft.VisualStudio.Services.WebApi
{
    /// <summary>Base of every REST client: the base address, the credentials and the store they work on.</summary>
    public abstract partial class VssHttpClientBase : IDisposable
    {
        protected VssHttpClientBase(Uri baseUrl, VssCredentials credentials) { BaseAddress = baseUrl; Credentials = credentials; }
        public Uri BaseAddress { get; }
        public VssCredentials Credentials { get; }
        public HostStore Store => HostStore.Current;
        /// <summary>The signed-in user; throws VssUnauthorizedException for credentials the store doesn't know.</summary>
        public UserRecord User => Credentials == null ? throw new VssUnauthorizedException("VS30063: You are not authorized to access " + BaseAddress + ".") : Credentials.Authenticate(Store, BaseAddress);
        public CollectionRecord Collection => Store.FindCollection(BaseAddress);
        /// <summary>Runs a call on the store: checks the credentials, then evaluates under the store's lock.</summary>
        protected Task<T> Call<T>(Func<UserRecord, T> f)
        {
            // No HTTP request is made here. The result is computed on the calling thread, so the
            // returned task is already complete or faulted.
            try { var u = User; lock (Store) return Task.FromResult(f(u)); }
            catch (Exception e) { return Task.FromException<T>(e); }
        }
        protected ProjectRecord Project(object project) =>
            project == null ? null : Store.FindProject(project.ToString()) ?? throw new VssServiceException("TF200016: The following project does not exist: " + project + ".");
        /// <summary>
        /// Disposing frees nothing here, unlike the real client, which disposes its HTTP client.
        /// </summary>
        public void Dispose() { }
    }

    public partial class VssConnection : IDisposable
    {
        readonly Dictionary<Type, object> clients = new Dictionary<Type, object>();
        public VssConnection(Uri baseUrl, VssCredentials credentials) { Uri = baseUrl; Credentials = credentials; }
        public Uri Uri { get; }
        public VssCredentials Credentials { get; }
        /// <summary>The id of the collection the connection points at.</summary>
        public Guid ServerId => HostStore.Current.FindCollection(Uri)?.Id ?? Guid.Empty;
        public bool HasAuthenticated { get; private set; }
        public Task ConnectAsync() { try { Connect(); return Task.CompletedTask; } catch (Exception e) { return Task.FromException(e); } }
        public void Connect() { Credentials.Authenticate(HostStore.Current, Uri); HasAuthenticated = true; }
        public Identity.Identity AuthenticatedIdentity => IdentityOf(Credentials.Authenticate(HostStore.Current, Uri));
        public T GetClient<T>() where T : VssHttpClientBase
        {
            lock (clients)
            {
                if (!clients.TryGetValue(typeof(T), out var c)) clients[typeof(T)] = c = Activator.CreateInstance(typeof(T), Uri, Credentials);
                return (T)c;
            }
        }
        public Task<T> GetClientAsync<T>() where T : VssHttpClientBase => Task.FromResult(GetClient<T>());
        public void Dispose() { }

        /// <summary>The identity of a store user or group, as the identity service returns it.</summary>
        public static Identity.Identity IdentityOf(UserRecord u)
        {
            var s = HostStore.Current;
            var i = new Identity.Identity
            {
                Id = u.Id, DisplayName = u.DisplayName, ProviderDisplayName = u.DisplayName, IsContainer = u.IsGroup, IsActive = true,
                Descriptor = new IdentityDescriptor(u.IsGroup ? "Microsoft.TeamFoundation.Identity" : "Microsoft.IdentityModel.Claims.ClaimsIdentity", u.IsGroup ? u.Account : u.Domain + "\\" + u.Email),
            };
            i.Properties["Account"] = u.IsGroup ? u.Account : u.Email; i.Properties["Mail"] = u.IsGroup ? "" : u.Email; i.Properties["Domain"] = u.Domain ?? "";
            i.Properties["SchemaClassName"] = u.IsGroup ? "Group" : "User"; i.Properties["Description"] = u.DisplayName;
            if (u.IsGroup)
            {
                foreach (var m in s.Users.Where(x => x.Groups.Contains(u.Account))) { i.MemberIds.Add(m.Id); i.Members.Add(IdentityOf(m).Descriptor); }
                i.Properties["SpecialType"] = "Generic"; i.Properties["ScopeName"] = u.Account.StartsWith("[") ? u.Account.Substring(1, u.Account.IndexOf(']') - 1) : HostStore.SampleCollection;
                i.Properties["ScopeType"] = u.Account.StartsWith("[") ? "TeamProject" : "ServiceHost"; i.Properties["GlobalScope"] = u.Account.StartsWith("[") ? "false" : "true";
            }
            foreach (var g in u.Groups.Select(s.FindUser).Where(g => g != null)) { i.MemberOfIds.Add(g.Id); i.MemberOf.Add(new IdentityDescriptor("Microsoft.TeamFoundation.Identity", g.Account)); }
            return i;
        }
    }

    [DataContract]
    public partial class IdentityRef
    {
        public IdentityRef() { }
        public IdentityRef(UserRecord u) { if (u == null) return; Id = u.Id.ToString(); DisplayName = u.DisplayName; UniqueName = u.IsGroup ? u.Account : u.Email; Url = HostStore.BaseUrl + "_apis/Identities/" + u.Id; ImageUrl = HostStore.BaseUrl + "_api/_common/identityImage?id=" + u.Id; Descriptor = u.Account; }
        [DataMember] public string Id { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string UniqueName { get; set; }
        [DataMember] public string Url { get; set; }
        [DataMember] public string ImageUrl { get; set; }
        [DataMember] public string Descriptor { get; set; }
        [DataMember] public bool IsContainer { get; set; }
        public override string ToString() => DisplayName + " <" + UniqueName + ">";
    }

    public partial class ReferenceLink { public string Href { get; set; } }
    public partial class ReferenceLinks
    {
        readonly Dictionary<string, object> links = new Dictionary<string, object>();
        public IReadOnlyDictionary<string, object> Links => links;
        public void AddLink(string name, string href) => links[name] = new ReferenceLink { Href = href };
    }

    public interface IPagedList<T> : IList<T> { string ContinuationToken { get; } }
    public partial class PagedList<T> : List<T>, IPagedList<T>
    {
        public PagedList(IEnumerable<T> items, string continuationToken) : base(items) { ContinuationToken = continuationToken; }
        public string ContinuationToken { get; }
    }

    public partial class TeamMember { public IdentityRef Identity { get; set; } public bool IsTeamAdmin { get; set; } }
}

namespace Microsoft.VisualStudio.Services.OAuth
{
    public partial class VssOAuthToken { public VssOAuthToken(string token) { Token = token; } public string Token { get; } }
    public partial class VssOAuthAccessToken : VssOAuthToken { public VssOAuthAccessToken(string accessToken) : base(accessToken) { } public string Value => Token; }
    public partial class VssOAuthAccessTokenCredential : FederatedCredential
    {
        public VssOAuthAccessTokenCredential(string accessToken) { AccessToken = accessToken; }
        public VssOAuthAccessTokenCredential(VssOAuthAccessToken accessToken) : this(accessToken?.Value) { }
        public string AccessToken { get; }
        public override UserRecord Authenticate(HostStore store) => store.AuthenticateToken(AccessToken);
    }
}
