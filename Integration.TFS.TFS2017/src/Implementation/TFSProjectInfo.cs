/*
 * Holds descriptive data for one Team Foundation project and exposes it through the
 * ITFSProjectInfo interface. Either constructor sets the values once, and the getter-only
 * properties then read them back, so an instance does not change after it is built. The two
 * constructors differ only in whether a project Guid is supplied.
 */
using Torrarix.TfsClients.Api;
using System;
using System.Security.Cryptography.X509Certificates;

namespace Integration.TFS.TFS2017.Implementation
{
    internal class TFSProjectInfo : ITFSProjectInfo
    {
        /// <summary>
        /// Stays at the default Guid.Empty when the constructor without a Guid is used, because
        /// Guid is a value type.
        /// </summary>
        Guid _projectId;
        string _name;
        string _status;
        string _uri;
        string _processTemplate;
        bool _isGit;

        //create the TFSProjectInfo object without a given Guid
        internal TFSProjectInfo(string uri, string name, string status, string processTemplate, bool isGit)
        {
            _uri = uri;
            _name = name;
            _status = status;
            _processTemplate = processTemplate;
            _processTemplate = processTemplate;
            _isGit = isGit;
        }

        //create the TFSProjectInfo object with a given Guid
        internal TFSProjectInfo(string uri, string name, string status, string processTemplate, bool isGit, Guid projectId)
        {
            _uri = uri;
            _name = name;
            _status = status;
            _processTemplate = processTemplate;
            _processTemplate = processTemplate;
            _isGit = isGit;
            _projectId = projectId;
        }


        /// <summary>
        /// Callers get Guid.Empty here for instances made by the first constructor.
        /// </summary>
        public Guid ProjectId { get { return _projectId; } }
        public string Name { get { return _name; } }
        public string Status { get { return _status; } }
        public string Uri { get { return _uri; } }
        public string ProcessTemplate { get { return _processTemplate; } }
        public bool isGit { get { return _isGit; } }
    }
}
