using System;
using System.ComponentModel;

using Microsoft.Win32;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

using torneTo.Web.Common;
using Torrarix.TfsClients.Api;
using Microsoft.VisualStudio.Services.Identity;

namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// A proejct collection node items, containing information about
    /// a project collection associated with a TFS Server.
    /// </summary>
    internal class ProjectCollectionNode : IProjectCollectionNode
    {        
        private string mName = string.Empty;
        private string mDescription = string.Empty;
        private Guid mCollectionGuid = Guid.Empty;
        
        /// <summary>
        /// Values are kept as passed; the Guid.Empty and empty string field defaults are always
        /// overwritten here, so they never show.
        /// </summary>
        internal ProjectCollectionNode(string name, string description, Guid collectionGuid)
        {
            mName = name;
            mDescription = description;
            mCollectionGuid = collectionGuid;
        }

        /// <summary>
        /// The name given to the project collection
        /// </summary>
        public string Name
        {
            get { return mName; }
        }

        /// <summary>
        /// The description given to the project collection
        /// </summary>
        public string Description
        {
            get { return mDescription; }
        }

        /// <summary>
        /// Every project collection has a GUID associated with it. The project collection node
        /// holds information about this GUID.
        /// </summary>
        public Guid CollectionGuid
        {
            get { return mCollectionGuid; }
        }
    }
}
