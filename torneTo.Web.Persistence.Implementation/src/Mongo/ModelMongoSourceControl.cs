/*
 * Configures a MongoSourceControl subclass whose working folder, metafile and root item names are
 * fixed constants, with construction handed entirely to the base.
 */
using torneTo.Web.Common;
using System;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    internal class ModelMongoSourceControl : MongoSourceControl
    {
        private const String MODEL_WORKING_FOLDER_NAME = "Model";
        private const String MODEL_METAFILE_NAME = "scitemmetafile.xml";
        /// <summary>
        /// The root item here is named "Diagram", while the working folder is "Model"; these
        /// constants are separate from DiagramMongoSourceControl's own names.
        /// </summary>
        private const String ROOT_SCITEM_NAME = "Diagram";

        // this is for creating repository at time of workspace add.
        internal ModelMongoSourceControl(TfsUserInfo userInfo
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

        #region Data properties

        /// <summary>
        /// Virtual dispatch makes base-class reads of WorkingFolderName on this object return the
        /// constant above.
        /// </summary>
        internal override String WorkingFolderName
        {
            get
            {
                return MODEL_WORKING_FOLDER_NAME;
            }
        }
        #endregion Data properties - End

        /// <summary>
        /// Returns the metafile name shared with the other subclasses that override ScItemMetaFile.
        /// </summary>
        internal override String ScItemMetaFile
        {
            get
            {
                return MODEL_METAFILE_NAME;
            }
        }

        /// <summary>
        /// Overrides the root item name; changing it affects only objects of this type.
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
