/*
 * Represents a project collection by name, description and collection GUID as a read-only object.
 * The constructor sets the three fields once, and the getters only return them.
 */
using Torrarix.TfsClients.Api;
using System;

namespace Integration.TFS.TFSVSO.Implementation {
    internal class ProjectCollectionNode : IProjectCollectionNode {

        private string mName = string.Empty;
        private string mDescription = string.Empty;
        private Guid mCollectionGuid = Guid.Empty;

        /// <summary>
        /// Arguments replace the field defaults as given, so a null name or description is stored
        /// as null rather than empty.
        /// </summary>
        internal ProjectCollectionNode(string name, string description, Guid collectionGuid) {
            mName = name;
            mDescription = description;
            mCollectionGuid = collectionGuid;
        }
        #region IProjectCollection Members

        public string Name {
            get {
                return mName;
            }
        }

        public string Description {
            get {
                return mDescription;
            }
        }

        public Guid CollectionGuid {
            get {
                return mCollectionGuid;
            }
        }

        #endregion
    }
}
