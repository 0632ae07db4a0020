using System;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    /// <summary>
    /// Class to define version magagement source control
    /// </summary>
    internal class VersionManagementMongoSourceControl : MongoSourceControl
    {
        #region Private Field - Start
        /// <summary>
        /// Version Management Temp Folder Name
        /// </summary>
        private const String VERSION_MANAGEMENT_WORKING_FOLDER_NAME = "VersionManagement";

        /// <summary>
        /// Sc Item Meta Data File
        /// </summary>
        private const String VERSION_MANAGEMENT_METAFILE_NAME = "scitemmetafile.xml";

        /// <summary>
        /// Name of the Root Sc Item
        /// </summary>
        private const String ROOT_SCITEM_NAME = "VersionManagement";
        #endregion Private Field - End

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="userInfo">Tfs User Information</param>
        /// <param name="projectId">tfs project id</param>
        /// <param name="projectName">tfs project name</param>
        /// <param name="projectUri">tfs project uri</param>
        /// <param name="rootServerPath">tfs root server path</param>
        /// <param name="teamName">Team name</param>
        /// <param name="appFolderName">app folder name</param>
        /// <param name="collectionName">collection name</param>
        /// <param name="collectionId">collection id</param>
        /// <param name="rapidScData">rapid sc data</param>
        public VersionManagementMongoSourceControl(TfsUserInfo userInfo
                                             , Guid projectId
                                             , string projectName
                                             , string projectUri
                                             , string rootServerPath
                                             , string teamName
                                             , string appFolderName
                                             , string collectionName
                                             , string collectionId
                                             , RapidScData rapidScData = null)
            : base(userInfo, projectId, projectName
                  , projectUri, rootServerPath
                  , teamName, appFolderName
                  , collectionName, collectionId, rapidScData)
        {

        }

        /// <summary>
        /// to get working folder name
        /// </summary>
        internal override String WorkingFolderName
        {
            get
            {
                // This storage area uses "VersionManagement" for both the working folder and the
                // root item name.
                return VERSION_MANAGEMENT_WORKING_FOLDER_NAME;
            }
        }

        /// <summary>
        ///  to get sc item meta file
        /// </summary>
        internal override String ScItemMetaFile
        {
            get
            {
                return VERSION_MANAGEMENT_METAFILE_NAME;
            }
        }

        /// <summary>
        /// to get root sc item name
        /// </summary>
        internal override String RootScItemName
        {
            get
            {
                return ROOT_SCITEM_NAME;
            }
        }
    }
}
