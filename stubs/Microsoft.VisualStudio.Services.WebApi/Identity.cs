// Stands in for Microsoft.VisualStudio.Services.Identity(.Client), .Licensing(.Client), .Account and .Profile:
// identities, licences and accounts answered from the users and groups of the AzureDevOpsStandIn store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AzureDevOpsStandIn;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;

namespace Microsoft.VisualStudio.Services.Identity
{
    public partial class IdentityDescriptor
    {
        public IdentityDescriptor(string identityType, string identifier) { IdentityType = identityType; Identifier = identifier; }
        public string IdentityType { get; set; }
        public string Identifier { get; set; }
        public override bool Equals(object o) => o is IdentityDescriptor d && string.Equals(d.IdentityType, IdentityType, StringComparison.OrdinalIgnoreCase) && string.Equals(d.Identifier, Identifier, StringComparison.OrdinalIgnoreCase);
        public override int GetHashCode() => (Identifier ?? "").ToLowerInvariant().GetHashCode();
        public override string ToString() => IdentityType + ";" + Identifier;
    }
    public partial class PropertiesCollection : Dictionary<string, object> { public PropertiesCollection() : base(StringComparer.OrdinalIgnoreCase) { } }
    public partial class Identity
    {
        public Guid Id { get; set; }
        public IdentityDescriptor Descriptor { get; set; }
        public string DisplayName { get; set; }
        public string ProviderDisplayName { get; set; }
        public string CustomDisplayName { get; set; }
        public bool IsActive { get; set; }
        public bool IsContainer { get; set; }
        public PropertiesCollection Properties { get; } = new PropertiesCollection();
        public ICollection<IdentityDescriptor> Members { get; } = new List<IdentityDescriptor>();
        public ICollection<Guid> MemberIds { get; } = new List<Guid>();
        public ICollection<IdentityDescriptor> MemberOf { get; } = new List<IdentityDescriptor>();
        public ICollection<Guid> MemberOfIds { get; } = new List<Guid>();
        public T GetProperty<T>(string name, T defaultValue) => Properties.TryGetValue(name, out var v) && v is T t ? t : defaultValue;
        public bool TryGetProperty(string name, out object value) => Properties.TryGetValue(name, out value);
    }
    public partial class IdentitiesCollection : List<Identity>
    {
        public IdentitiesCollection() { }
        public IdentitiesCollection(IEnumerable<Identity> items) : base(items) { }
    }
    public enum IdentitySearchFilter { AccountName, DisplayName, AdministratorsGroup, Identifier, MailAddress, General, Alias, DirectoryAlias, LocalGroupName }
    public enum QueryMembership { None, Direct, Expanded, ExpandedUp, ExpandedDown }
}

namespace Microsoft.VisualStudio.Services.Identity.Client
{
    public partial class IdentityHttpClient : VssHttpClientBase
    {
        public IdentityHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }
        Identity Of(UserRecord u) => u == null ? null : VssConnection.IdentityOf(u);
        IdentitiesCollection Many(IEnumerable<UserRecord> us) => new IdentitiesCollection(us.Where(u => u != null).Select(Of));

        /// <summary>
        /// queryMembership is ignored by every overload. Members, MemberOf and their ids are always
        /// filled through IdentityOf, whereas the service leaves them empty for
        /// QueryMembership.None.
        /// </summary>
        public Task<IdentitiesCollection> ReadIdentitiesAsync(IdentitySearchFilter searchFilter, string filterValue, QueryMembership queryMembership = QueryMembership.None, object userState = null) =>
            Call(_ => Many(Store.Users.Where(u =>
                searchFilter == IdentitySearchFilter.DisplayName ? string.Equals(u.DisplayName, filterValue, StringComparison.OrdinalIgnoreCase)
                : searchFilter == IdentitySearchFilter.MailAddress ? string.Equals(u.Email, filterValue, StringComparison.OrdinalIgnoreCase)
                : Store.FindUser(filterValue) == u)));
        /// <summary>
        /// A descriptor is matched only by the part of its identifier after the first backslash,
        /// looked up as a user or group name. Its IdentityType is never checked, unlike the
        /// service, which resolves the descriptor as a whole.
        /// </summary>
        public Task<IdentitiesCollection> ReadIdentitiesAsync(IList<IdentityDescriptor> descriptors, QueryMembership queryMembership = QueryMembership.None, object userState = null) =>
            Call(_ => Many(descriptors.Select(d => Store.FindUser(d.Identifier.Contains("\\") ? d.Identifier.Substring(d.Identifier.IndexOf('\\') + 1) : d.Identifier))));
        public Task<IdentitiesCollection> ReadIdentitiesAsync(IList<Guid> identityIds, QueryMembership queryMembership = QueryMembership.None, object userState = null) =>
            Call(_ => Many(identityIds.Select(i => Store.Users.FirstOrDefault(u => u.Id == i))));
        /// <summary>The groups scoped to a project (its id) or, for any other scope, the collection's groups.</summary>
        public Task<IdentitiesCollection> ReadIdentitiesAsync(Guid scopeId, QueryMembership queryMembership = QueryMembership.None, object userState = null) =>
            Call(_ => { var p = Store.Projects.FirstOrDefault(x => x.Id == scopeId); return Many(Store.Users.Where(u => u.IsGroup && (p == null ? !u.Account.StartsWith("[") : u.Account.StartsWith("[" + p.Name + "]")))); });
        public Task<Identity> ReadIdentityAsync(Guid identityId, QueryMembership queryMembership = QueryMembership.None, object userState = null) => Call(_ => Of(Store.Users.FirstOrDefault(u => u.Id == identityId)));
        public Task<Identity> ReadIdentityAsync(IdentityDescriptor descriptor, QueryMembership queryMembership = QueryMembership.None, object userState = null) => ReadIdentitiesAsync(new[] { descriptor }, queryMembership).ContinueWith(t => t.Result.FirstOrDefault());
    }
}

namespace Microsoft.VisualStudio.Services.Licensing
{
    public enum AccountLicenseType { None, EarlyAdopter, Express, Professional, Advanced, Stakeholder }
    public abstract partial class License { }
    public partial class AccountLicense : License { public AccountLicense(AccountLicenseType license) { License = license; } public AccountLicenseType License { get; } }
    public partial class AccountEntitlement { public License License { get; set; } public Guid UserId { get; set; } }
}

namespace Microsoft.VisualStudio.Services.Licensing.Client
{
    /// <summary>Every user of the stand-in has the Basic (Express) access level.</summary>
    public partial class LicensingHttpClient : VssHttpClientBase
    {
        public LicensingHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }
        public Task<AccountEntitlement> GetAccountEntitlementAsync(object userState = null) => Call(u => new AccountEntitlement { UserId = u.Id, License = new AccountLicense(AccountLicenseType.Express) });
    }
}

namespace Microsoft.VisualStudio.Services.Account
{
    public enum AccountStatus { None, Enabled, Disabled, Deleted, Moved }
    public partial class Account
    {
        public Guid AccountId { get; set; }
        public string AccountName { get; set; }
        public AccountStatus AccountStatus { get; set; }
    }
}

namespace Microsoft.VisualStudio.Services.Profile
{
    public enum AttributesScope { Core, Application }
    [Flags] public enum CoreProfileAttributes { Minimal = 0, Email = 1, Avatar = 2, DisplayName = 4, ContactWithOffers = 8, All = 65535 }
    public partial class ProfileQueryContext { public ProfileQueryContext(AttributesScope scope, CoreProfileAttributes coreAttributes = CoreProfileAttributes.All) { Scope = scope; CoreAttributes = coreAttributes; } public AttributesScope Scope { get; } public CoreProfileAttributes CoreAttributes { get; } }
    public partial class Profile { public Guid Id { get; set; } public string DisplayName { get; set; } public string EmailAddress { get; set; } public string PublicAlias { get; set; } public int Revision { get; set; } }
}

namespace Microsoft.VisualStudio.Services.Profile.Client
{
    public partial class ProfileHttpClient : VssHttpClientBase
    {
        public ProfileHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }
        /// <summary>The signed-in user's profile.</summary>
        public Task<Profile> GetProfileAsync(ProfileQueryContext profileQueryContext, object userState = null) =>
            Call(u => new Profile { Id = u.Id, DisplayName = u.DisplayName, EmailAddress = u.Email, PublicAlias = u.Id.ToString(), Revision = 1 });
    }
}
