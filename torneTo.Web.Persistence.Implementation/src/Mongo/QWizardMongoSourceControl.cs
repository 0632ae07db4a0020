/*
 * Configures a MongoSourceControl subclass that returns fixed names for its working folder, item
 * metafile and root item, with every constructor argument passed through to the base.
 */
using torneTo.Web.Common;
using System;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    internal class QWizardMongoSourceControl : MongoSourceControl
    {
        /// <summary>
        /// Same text as ROOT_SCITEM_NAME, yet kept as its own constant, so the folder and root item
        /// names can be changed independently.
        /// </summary>
        private const String QWIZARD_WORKING_FOLDER_NAME = "QWizard";
        private const String QWIZARD_METAFILE_NAME = "scitemmetafile.xml";
        private const String ROOT_SCITEM_NAME = "QWizard";

        // this is for creating repository at time of workspace add.
        internal QWizardMongoSourceControl(TfsUserInfo userInfo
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
        /// Because this overrides the base property, any base-class use of WorkingFolderName on
        /// this object picks up the constant above.
        /// </summary>
        internal override String WorkingFolderName
        {
            get
            {
                return QWIZARD_WORKING_FOLDER_NAME;
            }
        }
        #endregion Data properties - End

        /// <summary>
        /// Gives the same metafile name as the sibling subclasses, so these types do not differ in
        /// that respect.
        /// </summary>
        internal override String ScItemMetaFile
        {
            get
            {
                return QWIZARD_METAFILE_NAME;
            }
        }

        /// <summary>
        /// Supplies the root item name for this type in place of the base value.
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
