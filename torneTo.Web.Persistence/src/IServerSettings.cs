using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Defines an interface to an immutable configuration settings object that contains the connection credentials and
    /// all settings for a particular data-source.
    /// </summary>
    public interface IServerSettings {
        /// <summary>
        /// Gets the credentials to connect to the data-store
        /// </summary>
        IServerCredential ServerCredential { get; }

        /// <summary>
        /// All settings settings including ServerCredentials which are available as a key-value collection
        /// </summary>
        IReadOnlyDictionary<string, object> Settings { get; }
    }
}
