/*
 * Pairs a server's settings dictionary with a ServerCredential built from credential items or from
 * an ICredentials object. It has no update method, so the settings stay as they were copied at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    internal class ServerSettings : IServerSettings
    {
        private Dictionary<String, object> mSettings = null;
        private ServerCredential mServerCredential = null;

        internal ServerSettings(IDictionary<String,object> settings,IDictionary<String,object> credentialItems)
        {
            // Copying protects the stored settings from later edits to the caller's dictionary,
            // and a null settings argument throws here.
            mSettings = new Dictionary<String, object>(settings);
            mServerCredential = new ServerCredential(credentialItems);
        }

        internal ServerSettings(IDictionary<String, object> settings, ICredentials credentialsObject)
        {
            mSettings = new Dictionary<String, object>(settings);
            mServerCredential = new ServerCredential(credentialsObject);
        }

        public IServerCredential ServerCredential
        {
            get
            {
                return mServerCredential;
            }
        }

        public IReadOnlyDictionary<String,object> Settings
        {
            get
            {
                return mSettings;
            }
        }
    }
}
