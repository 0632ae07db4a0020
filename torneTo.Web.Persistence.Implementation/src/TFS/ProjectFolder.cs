/*
 * Represents one project collection on a TFS server. It keeps the server address, credentials and
 * OAuth token it was built with, and exposes the collection's name, description and GUID.
 * GetProjects reuses those same stored values to query the server for the collection's projects
 * and wraps each result in a Project.
 */
using Torrarix.TfsClients.Api;
using Integration.Mongo.Review;
using Integration.TFS.Common;
using torneTo.Web.Common;
using torneTo.Web.Persistence.Interfaces;
using System;
using System.Collections.Generic;
using System.Net;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    internal class ProjectFolder : IProjectFolder
    {
        private Uri mServerUri;
        private System.Net.ICredentials mCredentials;
        string mName = string.Empty;
        string mDescription = string.Empty;
        Guid mGuid = Guid.Empty;
        string mOauthAccessToken = string.Empty;

        /// <summary>
        /// Stores every argument as given, without checks. GetProjects later passes the URI, GUID,
        /// credentials and token unchanged to the project-list query.
        /// </summary>
        internal ProjectFolder(Uri serverUri, string name, string description, Guid guid, ICredentials credentials, string oauthAccessToken)
        {
            mName = name;
            mDescription = description;
            mGuid = guid;
            mServerUri = serverUri;
            mCredentials = credentials;
            mOauthAccessToken = oauthAccessToken;
        }

        public string Name
        {
            get
            {
                return mName;
            }
        }

        public string Description
        {
            get
            {
                return mDescription;
            }
        }
        public Guid CollectionGuid
        {
            get
            {
                return mGuid;
            }
        }

        /// <summary>
        /// A failed query and a server with no projects both yield an empty collection, never null,
        /// so callers cannot tell them apart. On success each project info becomes a Project with
        /// id 0 and a Uri parsed from its string form, so two infos give a two-item collection in
        /// array order. A Uri string that cannot be parsed makes the Uri constructor throw out of
        /// this method.
        /// </summary>
        public IProjectCollection GetProjects()
        {
            IProjectCollection projectCollection = null;
            OperationResult result = PersistenceUtility.GetOperationResult(TFSFactory.GetTFSClient().GetTfsUtility().GetProjectList(mServerUri, string.Empty, mGuid, mCredentials, mOauthAccessToken, false, false));

            if (result.OperationStatus == OperationStatusTypes.Success && result.Tag is ITFSProjectInfo[])
            {
                ITFSProjectInfo[] projects = (ITFSProjectInfo[])result.Tag;
                List<IProject> pList = new List<IProject>();
                for (int i = 0; i < projects.Length; i++)
                    pList.Add(new Project(0, projects[i].Name, new Uri(projects[i].Uri), projects[i].ProcessTemplate, projects[i].isGit));
                projectCollection = new ProjectCollection(pList);
            }
            else
            {
                projectCollection = new ProjectCollection(new List<IProject>());
            }

            return projectCollection;
        }
    }
}
