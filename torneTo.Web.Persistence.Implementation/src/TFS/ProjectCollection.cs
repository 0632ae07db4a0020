using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// To maintain the collection of the Project object
    /// </summary>
    internal class ProjectCollection : IProjectCollection
    {

        //Member variable to store the collection of the Project object
        private List<IProject> mProjects;

        /// <summary>
        /// Method to intialize the object of the project collection with the list with the
        /// object of the Project
        /// </summary>
        /// <param name="projects"></param>
        internal ProjectCollection(IList<IProject> projects)
        {
            // The cast throws InvalidCastException for any IList that is not a List, for example
            // an array. The list is kept by reference. A null value passes the cast, and the later
            // calls then fail.
            mProjects = (List<IProject>)projects;
        }

        /// <summary>
        /// Indexer to retrieve a particular element from the list
        /// </summary>
        /// <param name="index">Index of the element to retrieve</param>
        /// <returns></returns>
        public IProject this[int index]
        {
            get
            {
                // A bad index throws from List.
                return mProjects[index];
            }
        }

        /// <summary>
        /// To get the numbers of the element in this collection
        /// </summary>
        public int Count
        {
            get
            {
                return mProjects.Count;
            }
        }

        /// <summary>
        /// Method To get the enumerator for the list mProjects
        /// </summary>
        /// <returns></returns>
        public IEnumerator<IProject> GetEnumerator()
        {
            return mProjects.GetEnumerator();
        }

        /// <summary>
        /// Non-generic enumerator
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return mProjects.GetEnumerator();
        }        
    }
}
