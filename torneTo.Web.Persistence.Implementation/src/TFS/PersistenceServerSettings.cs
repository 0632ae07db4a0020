/*
 * Holds a persistence server's settings together with its credential. The settings are copied into
 * a private dictionary, and the credential is built from items or from an ICredentials object,
 * depending on the constructor.
 */
using torneTo.Web.Common;
using torneTo.Web.Persistence.Interfaces;
using System;
using System.Collections.Generic;
using System.Net;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    internal class PersistenceServerSettings : IPersistenceServerSettings
    {
        private Dictionary<String, object> mSettings = null;
        private PersistenceServerCredential mServerCredential = null;

        internal PersistenceServerSettings(IDictionary<String, object> settings, IDictionary<String, object> credentialItems)
        {
            // The copy keeps later edits to the caller's dictionary from reaching these settings,
            // and a null settings argument throws here.
            mSettings = new Dictionary<String, object>(settings);
            mServerCredential = new PersistenceServerCredential(credentialItems);
        }

        internal PersistenceServerSettings(IDictionary<String, object> settings, ICredentials credentialsObject)
        {
            mSettings = new Dictionary<String, object>(settings);
            mServerCredential = new PersistenceServerCredential(credentialsObject);
        }

        public IPersistenceServerCredential ServerCredential
        {
            get
            {
                return mServerCredential;
            }
        }

        public IReadOnlyDictionary<String, object> Settings
        {
            get
            {
                return mSettings;
            }
        }

        /// <summary>
        /// Overwrites the project URI setting only when that key was already supplied at
        /// construction. Otherwise the call does nothing, so it never adds the key.
        /// </summary>
        public void UpdateProjectUri(String uri)
        {
            if (mSettings.ContainsKey("SetProjectUri"))
            {
                mSettings["SetProjectUri"] = uri;
            }
        }
    }
}
