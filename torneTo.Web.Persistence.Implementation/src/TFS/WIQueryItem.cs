using System;
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Class to intall wrapper object of the IWIQueryItem of the TFSApi
    /// </summary>
    internal class WIQueryItem : IWIQueryItem
    {
        //Member variable to store the object which inherits the IWIQueryItem interface
        private Torrarix.TfsClients.Api.IWIQueryItem mQueryItem = null;

        /// <summary>
        /// Internal constuctor used to initialize the object of the class WIQueryItem
        /// </summary>
        /// <param name="queryItem"></param>
        internal WIQueryItem(Torrarix.TfsClients.Api.IWIQueryItem queryItem)
        {
            // Stored without a null check; every member then reads through it.
            mQueryItem = queryItem;
        }

        public string Name
        {
            get
            {
                return mQueryItem.Name;
            }
        }

        public Guid Id
        {
            get
            {
                return mQueryItem.Id;
            }
        }

        public bool IsDeleted
        {
            get
            {
                return mQueryItem.IsDeleted;
            }
        }

        /// <summary>
        /// Makes a new wrapper on each read, so two reads are not the same reference. A null server
        /// parent gives a wrapper that throws on use.
        /// </summary>
        public IWIQueryFolder Parent
        {
            get
            {
                return new WIQueryFolder(mQueryItem.Parent);
            }
        }

        public string Path
        {
            get
            {
                return mQueryItem.Path;
            }
        }

        public string QueryText
        {
            get
            {
                return mQueryItem.QueryText;
            }
        }
    }
}
