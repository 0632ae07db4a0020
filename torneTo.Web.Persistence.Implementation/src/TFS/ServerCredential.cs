using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.Net;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Holds either a copy of the credential items or an ICredentials object, never both. The other
    /// one stays null.
    /// </summary>
    internal class ServerCredential : IServerCredential
    {
        private CredentialItems mItems = null;
        private ICredentials mCredentialsObject = null;

        internal ServerCredential(IDictionary<String, object> credentialItems)
        {
            // Copies the dictionary, so the caller's later edits do not show here. A null argument
            // throws ArgumentNullException.
            mItems = new CredentialItems(credentialItems);
        }

        internal ServerCredential(ICredentials credentialsObject)
        {
            // Items stays null on this path, so UpdateOauthAccessToken would throw.
            mCredentialsObject = credentialsObject;
        }
        /// <summary>
        /// Updates the OAuth access token, iif it exists. Else, do nothing. 
        /// </summary>
        /// <param name="items">Items.</param>
        internal void UpdateOauthAccessToken(IDictionary<string, object> items)
        {
            DebugLogger.LogDebug("ServerCredential.UpdateOauthAccessToken() :: Start");
            // Only replaces an existing token key; nothing happens when the key is absent from the
            // input. It needs the dictionary constructor.
            if (items.ContainsKey("CreoAuthAccessToken"))
            {
                DebugLogger.LogDebug("Found OAuth Access Token to update");
                // Indexer assignment adds the key when it is missing and replaces it otherwise.
                mItems["CreoAuthAccessToken"] = items["CreoAuthAccessToken"];

                DebugLogger.LogDebug("Acccess Token updated");
            }
            DebugLogger.LogDebug("ServerCredential.UpdateOauthAccessToken() :: End");
        }

        public IReadOnlyDictionary<String, object> Items
        {
            get
            {
                // The live internal dictionary, so later token updates show through to holders of
                // this reference.
                return mItems;
            }
        }

        public ICredentials CredentialsObject
        {
            get
            {
                return mCredentialsObject;
            }
        }

    }

    /// <summary>
    /// The credential items. Read through IReadOnlyDictionary, a key that is not there answers null
    /// (as the callers read an item that a session may lack, such as "CreoAuthAccessToken" of a
    /// password session); ContainsKey still tells whether the item is there.
    /// </summary>
    internal class CredentialItems : Dictionary<String, object>, IReadOnlyDictionary<String, object>
    {
        internal CredentialItems(IDictionary<String, object> credentialItems) : base(credentialItems)
        {
        }

        object IReadOnlyDictionary<String, object>.this[String key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
        }
    }
}
