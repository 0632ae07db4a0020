/*
 * Configures a MongoSourceControl subclass that supplies fixed names for its working folder, item
 * metafile and root item, and leaves everything else to the base class it constructs.
 */
using torneTo.Web.Common;
using System;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    internal class AliceBotMongoSourceControl : MongoSourceControl
    {
        /// <summary>
        /// Holds the same text as ROOT_SCITEM_NAME, but the two are separate constants, so editing
        /// one leaves the other unchanged.
        /// </summary>
        private const String BOT_WORKING_FOLDER_NAME = "AliceBot";
        private const String BOT_METAFILE_NAME = "scitemmetafile.xml";
        private const String ROOT_SCITEM_NAME = "AliceBot";

        /// <summary>
        /// Forwards every argument to the base constructor unchanged; rapidScData may be left out,
        /// in which case null is passed on.
        /// </summary>
        internal AliceBotMongoSourceControl(TfsUserInfo userInfo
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
        /// The override is resolved at run time, so base-class code reading WorkingFolderName on
        /// this object gets the constant above instead of any base value.
        /// </summary>
        internal override String WorkingFolderName
        {
            get
            {
                return BOT_WORKING_FOLDER_NAME;
            }
        }
        #endregion Data properties - End

        internal override String ScItemMetaFile
        {
            get
            {
                return BOT_METAFILE_NAME;
            }
        }

        internal override String RootScItemName
        {
            get
            {
                return ROOT_SCITEM_NAME;
            }
        }
    }
}
