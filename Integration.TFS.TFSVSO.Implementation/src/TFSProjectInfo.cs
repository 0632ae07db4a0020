/*
 * Holds the identity and metadata of one team project as read-only values behind the
 * ITFSProjectInfo interface. Code in the same assembly creates it through one of two constructors,
 * after which the getters only return what was stored.
 */
using System;

namespace Integration.TFS.TFSVSO.Implementation
{
    class TFSProjectInfo : Torrarix.TfsClients.Api.ITFSProjectInfo
    {
        private Guid _projectId;
        private string _name;
        private string _status;
        private string _uri;
        private string _processTemplate;

        /// <summary>
        /// Shorter form sets only the four text values; ProjectId and isGit are never assigned here
        /// and keep their type defaults.
        /// </summary>
        internal TFSProjectInfo(string uri, string name ,string status,string processTemplate)
        {
            _uri = uri;
            _name = name;
            _status = status;
            _processTemplate = processTemplate;
        }
        /// <summary>
        /// Full form also records the project id and whether the project uses Git.
        /// </summary>
        internal TFSProjectInfo(string uri, string name, string status, string processTemplate,Guid projectId, bool isGitProject)
        {
            _uri = uri;
            _name = name;
            _status = status;
            _processTemplate = processTemplate;
            _projectId = projectId;
            this.isGit = isGitProject;
        }

        #region ITFSProjectInfo Members

        public Guid ProjectId
        {
            get
            {
                return this._projectId;
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public string Status
        {
            get
            {
                return this._status;
            }
        }

        public string Uri
        {
            get
            {
                return this._uri;
            }
        }

        public string ProcessTemplate
        {
            get
            {
                return this._processTemplate;
            }
        }

        #endregion

        #region ITFSProjectInfo Members


        /// <summary>
        /// Set only by the second constructor; the private setter keeps it fixed after creation.
        /// </summary>
        public bool isGit { get; private set; }

        #endregion
    }
}
