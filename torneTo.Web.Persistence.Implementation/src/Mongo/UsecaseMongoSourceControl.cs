/*
 * Configures a MongoSourceControl subclass whose working folder, metafile and root item names are
 * fixed, with construction handed straight to the base class.
 */
using torneTo.Web.Common;
using System;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    internal class UsecaseMongoSourceControl : MongoSourceControl
    {
        private const String USECASE_WORKING_FOLDER_NAME = "Usecases";
        private const String USECASE_METAFILE_NAME = "scitemmetafile.xml";
        /// <summary>
        /// The root item name contains a space and differs from the working folder name, so the two
        /// are not interchangeable.
        /// </summary>
        private const String ROOT_SCITEM_NAME = "Use Cases";

        /// <summary>
        /// Unlike most sibling classes, rapidScData has no default here, so every caller must
        /// supply it, even when the value is null.
        /// </summary>
        internal UsecaseMongoSourceControl(TfsUserInfo userInfo
                                             , Guid projectId
                                             , string projectName
                                             , string projectUri
                                             , string rootServerPath
                                             , string teamName
                                             , string appFolderName
                                             , string collectionName
                                             , string collectionId
                                             , RapidScData rapidScData)
                                             : base(userInfo, projectId, projectName
                  , projectUri, rootServerPath
                  , teamName, appFolderName
                  , collectionName, collectionId, rapidScData)
        {

        }

        #region Data properties

        /// <summary>
        /// Base-class code that reads WorkingFolderName on this object receives the constant above
        /// through virtual dispatch.
        /// </summary>
        internal override String WorkingFolderName
        {
            get
            {
                return USECASE_WORKING_FOLDER_NAME;
            }
        }
        #endregion Data properties - End

        /// <summary>
        /// Returns the metafile name used by the sibling subclasses.
        /// </summary>
        internal override String ScItemMetaFile
        {
            get
            {
                return USECASE_METAFILE_NAME;
            }
        }

        /// <summary>
        /// Supplies this type's root item name in place of the base value.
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
