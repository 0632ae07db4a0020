/*
 * Configures a MongoSourceControl subclass that fixes its working folder, item metafile and root
 * item names, while every constructor argument goes unchanged to the base class.
 */
using torneTo.Web.Common;
using System;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    internal class ReportingMongoSourceControl : MongoSourceControl
    {
        /// <summary>
        /// Shares its text with ROOT_SCITEM_NAME, but as a separate constant, so the working folder
        /// and root item names can be changed apart.
        /// </summary>
        private const String REPORTING_HUB_WORKING_FOLDER_NAME = "Reporting";
        private const String REPORTING_HUB_METAFILE_NAME = "scitemmetafile.xml";
        private const String ROOT_SCITEM_NAME = "Reporting";

        // this is for creating repository at time of workspace add.
        internal ReportingMongoSourceControl(TfsUserInfo userInfo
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
        /// Virtual dispatch means any base-class read of WorkingFolderName on this object returns
        /// the constant above instead of a base value.
        /// </summary>
        internal override String WorkingFolderName
        {
            get
            {
                return REPORTING_HUB_WORKING_FOLDER_NAME;
            }
        }
        #endregion Data properties - End

        /// <summary>
        /// Returns the metafile name used by the sibling subclasses that override this property.
        /// </summary>
        internal override String ScItemMetaFile
        {
            get
            {
                return REPORTING_HUB_METAFILE_NAME;
            }
        }

        /// <summary>
        /// Replaces the base root item name with this type's constant.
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
