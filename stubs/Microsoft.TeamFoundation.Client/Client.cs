// Stands in for Microsoft.TeamFoundation.Client (TFS object model): connections to the configuration
// server and to project collections on the host stand-in's store, with their services and catalog.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using AzureDevOpsStandIn;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.VisualStudio.Services.Common;

[assembly: InternalsVisibleTo("Microsoft.TeamFoundation.WorkItemTracking.Client")]
[assembly: InternalsVisibleTo("Microsoft.TeamFoundation.VersionControl.Client")]
[assembly: InternalsVisibleTo("Microsoft.TeamFoundation.TestManagement.Client")]
[assembly: InternalsVisibleTo("Microsoft.TeamFoundation.ProcessConfiguration.Client")]

namespace Microsoft.TeamFoundation.Client
{
    /// <summary>A connection to the host: it signs in with its credentials on first use and hands out services.</summary>
    public abstract partial class TfsConnection : IDisposable
    {
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        ICredentials credentials;
        UserRecord user;

        protected TfsConnection(Uri uri, ICredentials creds) { Uri = uri; credentials = creds; }
        public Uri Uri { get; }
        public string Name => Uri.Host;
        public ICredentials Credentials { get => credentials; set { credentials = value; user = null; } }
        public bool HasAuthenticated => user != null;
        public abstract Guid InstanceId { get; }
        public Guid CachedInstanceId => InstanceId;
        internal HostStore Store => HostStore.Current;
        /// <summary>The signed-in user of the store; signs in first.</summary>
        internal UserRecord User { get { EnsureAuthenticated(); return user; } }
        public TeamFoundationIdentity AuthorizedIdentity => new TeamFoundationIdentity(User);

        public void Authenticate() => EnsureAuthenticated();
        /// <summary>Checks the credentials against the store's users: a user name and password, or a token as the password of any user name.</summary>
        public void EnsureAuthenticated()
        {
            if (user != null) return;
            if (!Store.Serves(Uri)) throw new TeamFoundationServiceUnavailableException("TF400324: Team Foundation services are not available from server " + Uri + ".");
            UserRecord u = null;
            if (ClientCredentials != null) try { u = ClientCredentials.Authenticate(Store, Uri); } catch (VssUnauthorizedException) { }
            else { var c = credentials?.GetCredential(Uri, "Basic"); u = c == null ? null : Store.Authenticate(c.UserName, c.Password, c.Domain); }
            user = u ?? throw new TeamFoundationServerUnauthorizedException("TF30063: You are not authorized to access " + Uri + ".");
        }
        VssCredentials clientCredentials;
        /// <summary>Credentials of the newer client style; when set they are used instead of Credentials.</summary>
        public VssCredentials ClientCredentials { get => clientCredentials; set { clientCredentials = value; user = null; } }

        public T GetService<T>() => (T)GetService(typeof(T));
        /// <summary>One instance per service type, made by its class's constructor taking this connection.</summary>
        public object GetService(Type t)
        {
            lock (services)
            {
                if (services.TryGetValue(t, out var s)) return s;
                var impl = t.IsInterface || t.IsAbstract ? t.Assembly.GetTypes().FirstOrDefault(x => !x.IsAbstract && t.IsAssignableFrom(x)) : t;
                if (impl == null) return null;
                var ctor = impl.GetConstructors(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .FirstOrDefault(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType.IsAssignableFrom(GetType()));
                if (ctor == null) return null;
                EnsureAuthenticated();
                return services[t] = ctor.Invoke(new object[] { this });
            }
        }
        public void FlushServices() { lock (services) services.Clear(); }
        public void Disconnect() { user = null; FlushServices(); }
        public void Dispose() => Disconnect();
    }

    public partial class TfsTeamProjectCollection : TfsConnection
    {
        public TfsTeamProjectCollection(Uri uri) : this(uri, CredentialCache.DefaultCredentials) { }
        public TfsTeamProjectCollection(Uri uri, ICredentials creds) : base(uri, creds) { }
        public TfsTeamProjectCollection(Uri uri, VssCredentials creds) : base(uri, null) { ClientCredentials = creds; }
        internal CollectionRecord Collection => Store.FindCollection(Uri);
        public override Guid InstanceId => Collection?.Id ?? Guid.Empty;
        public string DisplayName => Collection?.Name;
        public TfsConfigurationServer ConfigurationServer => new TfsConfigurationServer(new Uri(Uri.GetLeftPart(UriPartial.Authority) + "/tfs"), Credentials);
        public CatalogNode CatalogNode => ConfigurationServer.CollectionNode(Collection);
    }

    public partial class TfsConfigurationServer : TfsConnection
    {
        public TfsConfigurationServer(Uri uri) : this(uri, CredentialCache.DefaultCredentials) { }
        public TfsConfigurationServer(Uri uri, ICredentials creds) : base(uri, creds) { }
        /// <summary>
        /// The instance id is worked out locally as an MD5 hash of the lowercased scheme, host and
        /// port, so one address always gives the same id; the real class reads the instance id from
        /// the server.
        /// </summary>
        public override Guid InstanceId => new Guid(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(System.Text.Encoding.UTF8.GetBytes(Uri.GetLeftPart(UriPartial.Authority).ToLowerInvariant())));
        /// <summary>The catalog's root: reading it signs in.</summary>
        public CatalogNode CatalogNode { get { EnsureAuthenticated(); return new CatalogNode(this, null); } }
        internal CatalogNode CollectionNode(CollectionRecord c) => new CatalogNode(this, c);
        public TfsTeamProjectCollection GetTeamProjectCollection(Guid id)
        {
            var c = Store.Collections.FirstOrDefault(x => x.Id == id) ?? throw new TeamFoundationServerException("TF31002: project collection " + id + " not found.");
            return new TfsTeamProjectCollection(new Uri(Uri.ToString().TrimEnd('/') + "/" + c.Name), Credentials) { ClientCredentials = ClientCredentials };
        }
    }

    public static class TfsConfigurationServerFactory
    {
        public static TfsConfigurationServer GetConfigurationServer(Uri uri) => new TfsConfigurationServer(uri);
    }
    public static class TfsTeamProjectCollectionFactory
    {
        public static TfsTeamProjectCollection GetTeamProjectCollection(Uri uri) => new TfsTeamProjectCollection(uri);
    }

    /// <summary>A collection known to this machine: each collection of the store.</summary>
    public class RegisteredProjectCollection
    {
        internal RegisteredProjectCollection(CollectionRecord c, Uri uri) { Name = c.Name; InstanceId = c.Id; Uri = uri; }
        public string Name { get; } public Guid InstanceId { get; } public Uri Uri { get; }
        public string DisplayName => Name;
        /// <summary>
        /// Always false in this stub, unlike the real class, which reports the offline state stored
        /// with the registration.
        /// </summary>
        public bool Offline => false;
    }
    public static class RegisteredTfsConnections
    {
        /// <summary>
        /// Lists every collection of the store, whether or not this machine ever connected to it;
        /// the real class reads the collections registered for the current user on the local
        /// machine.
        /// </summary>
        public static RegisteredProjectCollection[] GetProjectCollections() =>
            HostStore.Current.Collections.Select(c => new RegisteredProjectCollection(c, new Uri(HostStore.BaseUrl.Replace("DefaultCollection/", "") + c.Name))).ToArray();
    }

    /// <summary>The process templates of the collection: one per process its projects use.</summary>
    public interface IProcessTemplates
    {
        TemplateHeader[] TemplateHeaders();
        string GetTemplateData(int templateId);
        int GetTemplateIndex(string name);
    }
    public class TemplateHeader
    {
        internal TemplateHeader(int id, string name) { TemplateId = id; Name = name; }
        public int TemplateId { get; } public string Name { get; }
        /// <summary>
        /// Description, Rank and State are fixed or come from the name and index here, and
        /// GetVersion always reports 1.0 with a type id hashed from the name; the real headers
        /// carry what the server stores for each template.
        /// </summary>
        public string Description => Name + " process";
        public int Rank => TemplateId;
        public string State => "visible";
        public TemplateVersion GetVersion() => new TemplateVersion(new Guid(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(System.Text.Encoding.UTF8.GetBytes(Name))));
    }
    public class TemplateVersion { internal TemplateVersion(Guid id) { TypeId = id; } public Guid TypeId { get; } public int Major => 1; public int Minor => 0; }
    class OmProcessTemplates : IProcessTemplates
    {
        readonly TfsTeamProjectCollection tpc;
        public OmProcessTemplates(TfsTeamProjectCollection c) { tpc = c; }
        List<string> Names => tpc.Store.Projects.Select(p => p.Process).Distinct().ToList();
        public TemplateHeader[] TemplateHeaders() => Names.Select((n, i) => new TemplateHeader(i + 1, n)).ToArray();
        public int GetTemplateIndex(string name) => Names.IndexOf(name) + 1;
        /// <summary>Writes the process's work item type definitions to a zip file and returns its path.</summary>
        public string GetTemplateData(int templateId)
        {
            var name = Names[templateId - 1];
            // The zip holds only a ProcessTemplate.xml with the process name in its metadata; the
            // real service downloads the whole template package to a temporary file.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "process-" + name + "-" + Guid.NewGuid().ToString("N") + ".zip");
            using (var zip = System.IO.Compression.ZipFile.Open(path, System.IO.Compression.ZipArchiveMode.Create))
            {
                var e = zip.CreateEntry("ProcessTemplate.xml");
                using (var w = new System.IO.StreamWriter(e.Open()))
                    w.Write("<ProcessTemplate><metadata><name>" + System.Security.SecurityElement.Escape(name) + "</name></metadata></ProcessTemplate>");
            }
            return path;
        }
    }

    public class TeamFoundationTeam
    {
        internal TeamFoundationTeam(TeamRecord t, HostStore s) { Record = t; store = s; Identity = new TeamFoundationIdentity(new UserRecord { Id = t.Id, Account = t.Name, DisplayName = t.Name, IsGroup = true }); }
        readonly HostStore store;
        internal TeamRecord Record { get; }
        public string Name => Record.Name;
        /// <summary>
        /// Always empty here; the real team returns the description stored for it.
        /// </summary>
        public string Description => "";
        public TeamFoundationIdentity Identity { get; }
        /// <summary>
        /// The collection and membership query are ignored. Only those direct members of the team
        /// that the store knows are listed, whereas the real call can expand nested groups.
        /// </summary>
        public TeamFoundationIdentity[] GetMembers(TfsTeamProjectCollection tpc, MembershipQuery q) =>
            Record.Members.Select(m => store.FindUser(m)).Where(u => u != null).Select(u => new TeamFoundationIdentity(u)).ToArray();
    }
    public class TfsTeamService
    {
        readonly TfsTeamProjectCollection tpc;
        public TfsTeamService(TfsTeamProjectCollection c) { tpc = c; }
        /// <summary>The teams of the project whose vstfs URI, id (in any Guid format) or name is given.</summary>
        public IEnumerable<TeamFoundationTeam> QueryTeams(string projectUri)
        {
            var p = tpc.Store.FindProject(projectUri.Substring(projectUri.LastIndexOf('/') + 1));
            return tpc.Store.Teams.Where(t => p != null && t.Project == p.Name).Select(t => new TeamFoundationTeam(t, tpc.Store)).ToList();
        }
    }
}

namespace Microsoft.TeamFoundation.Framework.Client
{
    public class TeamFoundationIdentity
    {
        internal TeamFoundationIdentity(UserRecord u) { User = u; }
        internal UserRecord User { get; }
        public Guid TeamFoundationId => User.Id;
        public string DisplayName => User.DisplayName;
        public string UniqueName => User.IsGroup ? User.Account : (User.Domain == null ? User.Account : User.Domain + "\\" + User.Account);
        /// <summary>
        /// Always true here for every user; the real class reports false for inactive identities.
        /// </summary>
        public bool IsActive => true;
        public bool IsContainer => User.IsGroup;
        public IdentityDescriptor Descriptor => new IdentityDescriptor(User.IsGroup ? "Microsoft.TeamFoundation.Identity" : "System.Security.Principal.WindowsIdentity", User.Id.ToString());
        public int UniqueUserId => 0;
        public object GetProperty(string name) => name == "Mail" ? User.Email : name == "Account" ? User.Account : name == "Domain" ? User.Domain
            : name == "Microsoft.TeamFoundation.Identity.Image.Data" ? User.Image : name == "Microsoft.TeamFoundation.Identity.Image.Type" ? User.ImageType : (object)null;
        public bool TryGetProperty(string name, out object value) { value = name == "ConfirmedNotificationAddress" ? User.Email : GetProperty(name); return value != null; }
        public string GetAttribute(string name, string defaultValue) => name == "Domain" ? User.Domain ?? defaultValue : name == "Account" ? User.Account : name == "Mail" ? User.Email ?? defaultValue : defaultValue;
        /// <summary>A group's members: the users of the store in that group.</summary>
        public IdentityDescriptor[] Members => HostStore.Current.Users.Where(u => u.Groups.Contains(User.Account)).Select(u => new IdentityDescriptor("System.Security.Principal.WindowsIdentity", u.Id.ToString())).ToArray();
        public IdentityDescriptor[] MemberOf => User.Groups.Select(g => new IdentityDescriptor("Microsoft.TeamFoundation.Identity", g)).ToArray();
    }
    public class IdentityDescriptor
    {
        public IdentityDescriptor(string type, string id) { IdentityType = type; Identifier = id; }
        public string IdentityType { get; } public string Identifier { get; }
    }
    public interface IIdentityManagementService
    {
        TeamFoundationIdentity ReadIdentity(IdentitySearchFactor factor, string value, MembershipQuery membership, ReadIdentityOptions options);
        TeamFoundationIdentity[][] ReadIdentities(IdentitySearchFactor factor, string[] values, MembershipQuery membership, ReadIdentityOptions options);
        TeamFoundationIdentity[] ReadIdentities(IdentityDescriptor[] descriptors, MembershipQuery membership, ReadIdentityOptions options);
        TeamFoundationIdentity[] ListApplicationGroups(string scopeId, ReadIdentityOptions options);
    }
    class OmIdentityManagementService : IIdentityManagementService
    {
        readonly Microsoft.TeamFoundation.Client.TfsConnection c;
        public OmIdentityManagementService(Microsoft.TeamFoundation.Client.TfsConnection con) { c = con; }
        /// <summary>
        /// The search factor, membership and options are ignored, so the value is matched against
        /// whatever user keys the store accepts; the real service searches only by the given
        /// factor.
        /// </summary>
        public TeamFoundationIdentity ReadIdentity(IdentitySearchFactor factor, string value, MembershipQuery membership, ReadIdentityOptions options)
        {
            var u = c.Store.FindUser(value);
            return u == null ? null : new TeamFoundationIdentity(u);
        }
        public TeamFoundationIdentity[][] ReadIdentities(IdentitySearchFactor factor, string[] values, MembershipQuery membership, ReadIdentityOptions options) =>
            values.Select(v => ReadIdentity(factor, v, membership, options)).Select(i => i == null ? new TeamFoundationIdentity[0] : new[] { i }).ToArray();
        public TeamFoundationIdentity[] ReadIdentities(IdentityDescriptor[] descriptors, MembershipQuery membership, ReadIdentityOptions options) =>
            descriptors.Select(d => c.Store.FindUser(d.Identifier)).Select(u => u == null ? null : new TeamFoundationIdentity(u)).ToArray();
        /// <summary>The collection's groups (scope null), or the groups of the project whose URI or id is the scope ("[Project]\Group").</summary>
        public TeamFoundationIdentity[] ListApplicationGroups(string scopeId, ReadIdentityOptions options)
        {
            var p = scopeId == null ? null : c.Store.FindProject(scopeId.Substring(scopeId.LastIndexOf('/') + 1));
            if (scopeId != null && p == null) throw new ArgumentException("TF50309: scope " + scopeId + " not found.");
            return c.Store.Users.Where(u => u.IsGroup && (p == null ? !u.Account.StartsWith("[") : u.Account.StartsWith("[" + p.Name + "]\\", StringComparison.OrdinalIgnoreCase)))
                .Select(u => new TeamFoundationIdentity(u)).ToArray();
        }
    }

    /// <summary>A node of the configuration server's catalog: the root, or one project collection.</summary>
    public class CatalogNode
    {
        readonly Microsoft.TeamFoundation.Client.TfsConfigurationServer server; readonly CollectionRecord collection;
        internal CatalogNode(Microsoft.TeamFoundation.Client.TfsConfigurationServer s, CollectionRecord c) { server = s; collection = c; }
        public CatalogResource Resource => new CatalogResource(collection);
        /// <summary>
        /// Recurse and options are ignored. Only the root yields children, which are all
        /// collections, and it does so only when the project collection type is requested; the real
        /// catalog walks its whole tree of resource types.
        /// </summary>
        public ReadOnlyCollection<CatalogNode> QueryChildren(IEnumerable<Guid> resourceTypes, bool recurse, CatalogQueryOptions options) =>
            new ReadOnlyCollection<CatalogNode>(collection != null || !resourceTypes.Contains(CatalogResourceTypes.ProjectCollection) ? new List<CatalogNode>()
                : server.Store.Collections.Select(c => new CatalogNode(server, c)).ToList());
    }
    public class CatalogResource
    {
        internal CatalogResource(CollectionRecord c)
        {
            DisplayName = c?.Name ?? "Team Foundation Server"; Description = c == null ? "" : "Collection " + c.Name;
            if (c != null) Properties["InstanceId"] = c.Id.ToString();
        }
        public string DisplayName { get; } public string Description { get; }
        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}
