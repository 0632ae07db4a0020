/*
 * Adapts a TFS client query folder to this layer's IWIQueryFolder interface. Simple properties
 * read straight through to the wrapped folder, while SubFolders and Queries call the client on
 * every access and wrap the arrays it returns in new collection objects.
 */
using System;
using System.Linq;
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Class to intall wrapper object of the IWIQueryFolder of the TFSApi
    /// </summary>
    internal class WIQueryFolder : IWIQueryFolder
    {
        //Member variable to store the object of the interface IWIQueryFolder of the TFSApi
        private Torrarix.TfsClients.Api.IWIQueryFolder mQueryFolder = null;

        /// <summary>
        /// Internal constructor to intialize the object of the class
        /// </summary>
        /// <param name="queryFolder"></param>
        internal WIQueryFolder(Torrarix.TfsClients.Api.IWIQueryFolder queryFolder)
        {
            // The wrapped folder is stored without a null check, so a null here fails at the first
            // property access.
            mQueryFolder = queryFolder;
        }

        public string Name
        {
            get
            {
                return mQueryFolder.Name;
            }
        }

        public bool IsRootNode
        {
            get
            {
                return mQueryFolder.IsRootNode;
            }
        }

        public bool IsDeleted
        {
            get
            {
                return mQueryFolder.IsDeleted;
            }
        }

        public string Path
        {
            get
            {
                return mQueryFolder.Path;
            }
        }

        public Guid Id
        {
            get
            {
                return mQueryFolder.Id;
            }
        }

        public IWIQueryFolderCollection SubFolders
        {
            get
            {
                // Returns null, not an empty collection, when the client gives back no array; an
                // empty array still yields an empty collection. Each read builds a new wrapper, so
                // callers should keep the result rather than read the property repeatedly.
                IWIQueryFolderCollection subFolder = null;
                Torrarix.TfsClients.Api.IWIQueryFolder[] queryFolders = mQueryFolder.GetSubFolders();
                if (queryFolders != null) 
                {
                    subFolder = new WIQueryFolderCollection(queryFolders.ToList());
                }
               return subFolder;
            }
        }

        public IWIQueryItemCollection Queries
        {
            get 
            {
                // Works the same way as SubFolders: a null from GetQueries gives null here, and
                // each access asks the client again.
                IWIQueryItemCollection queryItem = null;
                Torrarix.TfsClients.Api.IWIQueryItem[] queryItems = mQueryFolder.GetQueries();
                if (queryItems != null)
                {
                    queryItem = new WIQueryItemCollection(queryItems.ToList());
                }
                return queryItem;
            }
        }
    }
}
