namespace Integration.TFS.TFS2017.Implementation
{
    using Microsoft.TeamFoundation.VersionControl.Client;
    using Torrarix.TfsClients.Api;

    /// <summary>
    /// SCWorkingFolder encapsulates
    /// Microsoft.TeamFoundation.VersionControl.Client.WorkingFolder as ISCWorkingFolder.
    /// </summary>
    internal class SCWorkingFolder : ISCWorkingFolder
    {
        /// <summary>
        /// Wraps a workspace mapping between a server path and a local path.
        /// </summary>
        private WorkingFolder mWorkingFolder;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="workingFolder">Microsoft.TeamFoundation.VersionControl.Client.WorkingFolder</param>
        internal SCWorkingFolder (WorkingFolder workingFolder)
        {
            // The values are not copied; each property reads from the wrapped folder when it is
            // accessed.
            this.mWorkingFolder = workingFolder;
        }

        #region IWIWorkingFolder Members

        /// <summary>
        /// Gets the local, absolute Microsoft Windows file system path to the folder that is being version controlled.
        /// </summary>
        /// <returns>
        /// The local, absolute Windows file system path to the version controlled folder.
        /// </returns>
        public string LocalItem
        {
            get
            {
                return this.mWorkingFolder.LocalItem;
            }
        }

        /// <summary>
        /// Gets the source control path to the folder being version controlled.
        /// </summary>
        /// <returns>
        /// The source control path of the folder.
        /// </returns>
        public string ServerItem
        {
            get
            {
                return this.mWorkingFolder.ServerItem;
            }
        }

        #endregion
    }
}
