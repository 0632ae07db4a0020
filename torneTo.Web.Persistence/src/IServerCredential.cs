/*
 * The same shape as IPersistenceServerCredential, but a distinct type, so the two cannot be used
 * in place of each other.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Net;

namespace torneTo.Web.Persistence
{
    [ContractClass(typeof(IServerCredential))]
    public interface IServerCredential
    {
        IReadOnlyDictionary<string, object> Items { get; }
        ICredentials CredentialsObject { get; }
    }
}
