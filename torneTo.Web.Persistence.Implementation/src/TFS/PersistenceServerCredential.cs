/*
 * Wraps the credentials for a persistence server. They come either from a dictionary of named
 * items or from an ICredentials object, and each constructor sets only its own field, leaving the
 * other null.
 */
using torneTo.Web.Common;
using torneTo.Web.Persistence.Interfaces;
using System;
using System.Collections.Generic;
using System.Net;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    internal class PersistenceServerCredential : IPersistenceServerCredential
    {
        private CredentialItems mItems = null;
        private ICredentials mCredentialsObject = null;

        internal PersistenceServerCredential(IDictionary<String, object> credentialItems)
        {
            mItems = new CredentialItems(credentialItems);
        }

        internal PersistenceServerCredential(ICredentials credentialsObject)
        {
            mCredentialsObject = credentialsObject;
        }

        /// <summary>
        /// Copies only the OAuth access token entry into the stored items, replacing or adding it,
        /// and ignores any other keys. It needs the dictionary constructor, because mItems stays
        /// null after the ICredentials one.
        /// </summary>
        internal void UpdateOauthAccessToken(IDictionary<string, object> items)
        {
            DebugLogger.LogDebug("PersistenceServerCredential.UpdateOauthAccessToken() :: Start");
            if (items.ContainsKey("CreoAuthAccessToken"))
            {
                DebugLogger.LogDebug("Found OAuth Access Token to update");
                mItems["CreoAuthAccessToken"] = items["CreoAuthAccessToken"];

                DebugLogger.LogDebug("Acccess Token updated");
            }
            DebugLogger.LogDebug("PersistenceServerCredential.UpdateOauthAccessToken() :: End");
        }

        /// <summary>
        /// The items are exposed through CredentialItems, so reading a missing key through this
        /// view gives null instead of throwing.
        /// </summary>
        public IReadOnlyDictionary<String, object> Items
        {
            get
            {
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
}
