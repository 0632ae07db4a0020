/*
 * Connection settings: a credential and a read-only settings dictionary, with UpdateProjectUri as
 * the only member that changes state.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace torneTo.Web.Persistence
{
    [ContractClass(typeof(IPersistenceServerSettings))]
    public interface IPersistenceServerSettings
    {
        IPersistenceServerCredential ServerCredential { get; }

        IReadOnlyDictionary<string, object> Settings { get; }
        void UpdateProjectUri(string uri);
    }
}
