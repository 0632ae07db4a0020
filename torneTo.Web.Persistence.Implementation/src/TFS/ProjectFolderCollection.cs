using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Same rules as ProjectCollection: a List is needed, it is kept by reference, and there is no
    /// null guard.
    /// </summary>
    internal class ProjectFolderCollection : IProjectFolderCollection
    {
        //Member variable to store the collection of the IProjectFolder object
        private List<IProjectFolder> mProjectFolders;

        /// <summary>
        /// Method to intialize the object of the ProjectFolder collection with the list with the
        /// object of the Project Folder
        /// </summary>
        /// <param name="projectFolders"></param>
        internal ProjectFolderCollection(IList<IProjectFolder> projectFolders)
        {
            // An array or another IList implementation throws InvalidCastException here.
            mProjectFolders = (List<IProjectFolder>)projectFolders;
        }

        /// <summary>
        /// Indexer to retrieve a particular element from the list
        /// </summary>
        /// <param name="index">Index of the element to retrieve</param>
        /// <returns></returns>
        public IProjectFolder this[int index]
        {
            get
            {
                return mProjectFolders[index];
            }
        }

        /// <summary>
        /// To get the numbers of the element in this collection
        /// </summary>
        public int Count
        {
            get
            {
                return mProjectFolders.Count;
            }
        }

        /// <summary>
        /// Method To get the enumerator for the list mProjectFolders
        /// </summary>
        /// <returns></returns>
        public IEnumerator<IProjectFolder> GetEnumerator()
        {
            return mProjectFolders.GetEnumerator();
        }

        /// <summary>
        /// Non-generic enumerator
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return mProjectFolders.GetEnumerator();
        }        
    }
}
