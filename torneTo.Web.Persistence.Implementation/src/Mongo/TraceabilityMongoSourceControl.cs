/*
 * Configures a MongoSourceControl subclass that returns constant names for its working folder,
 * item metafile and root item, with construction delegated in full to the base class.
 */
using torneTo.Web.Common;
using System;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    internal class TraceabilityMongoSourceControl : MongoSourceControl
    {
        private const String TRACEABILITY_WORKING_FOLDER_NAME = "Traceability";
        /// <summary>
        /// Holds the same metafile name as the sibling subclasses; its value, not its name, is what
        /// ScItemMetaFile returns.
        /// </summary>
        private const String DIAGRAMS_METAFILE_NAME = "scitemmetafile.xml";
        /// <summary>
        /// Same text as the working folder constant but declared separately, so the root item can
        /// be renamed without moving the folder.
        /// </summary>
        private const String ROOT_SCITEM_NAME = "Traceability";

        // this is for creating repository at time of workspace add.
        internal TraceabilityMongoSourceControl(TfsUserInfo userInfo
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
        /// Virtual dispatch routes every read of WorkingFolderName on this object, base-class reads
        /// included, to the constant above.
        /// </summary>
        internal override String WorkingFolderName
        {
            get
            {
                return TRACEABILITY_WORKING_FOLDER_NAME;
            }
        }
        #endregion Data properties - End


        internal override String ScItemMetaFile
        {
            get
            {
                return DIAGRAMS_METAFILE_NAME;
            }
        }

        /// <summary>
        /// Overrides the base root item name for objects of this type.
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
