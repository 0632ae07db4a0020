/*
 * A credential holder that exposes raw credential items read-only alongside an ICredentials
 * object.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Net;

namespace torneTo.Web.Persistence
{
    [ContractClass(typeof(IPersistenceServerCredential))]
    public interface IPersistenceServerCredential
    {
        IReadOnlyDictionary<string, object> Items { get; }
        ICredentials CredentialsObject { get; }
    }
}
