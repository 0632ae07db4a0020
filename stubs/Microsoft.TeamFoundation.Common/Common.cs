// Stands in for Microsoft.TeamFoundation.Common (TFS object model): the exceptions and the identity
// and catalog enums the program uses.
using System;

namespace Microsoft.TeamFoundation
{
    public class TeamFoundationServerException : Exception
    {
        public TeamFoundationServerException(string message) : base(message) { }
        public TeamFoundationServerException(string message, Exception inner) : base(message, inner) { }
    }
    /// <summary>The server refused the credentials (TF30063).</summary>
    public class TeamFoundationServerUnauthorizedException : TeamFoundationServerException
    {
        public TeamFoundationServerUnauthorizedException(string message) : base(message) { }
    }
    public class TeamFoundationServerInvalidResponseException : TeamFoundationServerException
    {
        public TeamFoundationServerInvalidResponseException(string message, Exception inner) : base(message, inner) { }
    }
    public class TeamFoundationServiceUnavailableException : TeamFoundationServerException
    {
        public TeamFoundationServiceUnavailableException(string message) : base(message) { }
    }
}

namespace Microsoft.TeamFoundation.Framework.Common
{
    public enum IdentitySearchFactor { AccountName, DisplayName, AdministratorsGroup, Identifier, MailAddress, General }
    public enum MembershipQuery { None, Direct, Expanded }
    [Flags] public enum ReadIdentityOptions { None = 0, IncludeReadFromSource = 1, TrueSid = 2, ExtendedProperties = 4 }
    public static class CatalogResourceTypes
    {
        public static readonly Guid ProjectCollection = new Guid("26338d9e-d437-44aa-91f2-55880a328b54");
        public static readonly Guid TeamProject = new Guid("48577a4a-801e-412c-b8ae-cf7ef3529616");
    }
    [Flags] public enum CatalogQueryOptions { None = 0, ExpandDependencies = 1, IncludeParents = 2 }
}
