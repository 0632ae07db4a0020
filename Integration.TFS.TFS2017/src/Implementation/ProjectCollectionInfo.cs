/*
 * Reads the name, URI and offline flag of a registered project collection once, when constructed,
 * and hands them back through read-only properties.
 */
using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.Client;
using System;

namespace Integration.TFS.TFS2017.Implementation
{
    class ProjectCollectionInfo : IProjectCollectionInfo
    {
        string _name;
        Uri _uri;
        bool _offline;

        /// <summary>
        /// The three values are taken from proj here, so changes made to proj afterwards do not
        /// show through this object.
        /// </summary>
        internal ProjectCollectionInfo(RegisteredProjectCollection proj)
        {
            _name = proj.Name;
            _uri = proj.Uri;
            _offline = proj.Offline;
        }

        #region IProjectCollectionInfo implementation

        public string Name
        {
            get { return _name; }
        }

        public Uri Uri
        {
            get { return _uri; }
        }

        public bool Offline
        {
            get { return _offline; }
        }

        #endregion
    }
}
