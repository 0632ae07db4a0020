/*
 * Configures a MongoSourceControl subclass that also implements IBaselineSourceControl, overriding
 * only the working folder and root item names.
 */
using torneTo.Web.Common;
using torneTo.Web.Persistence.Interfaces;
using System;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    /// <summary>
    /// There is no ScItemMetaFile override here, so this type keeps whatever the base class returns
    /// for that property, unlike its sibling subclasses.
    /// </summary>
    internal class BaselineMongoSourceControl : MongoSourceControl, IBaselineSourceControl
    {
        /// <summary>
        /// Differs from ROOT_SCITEM_NAME, so the working folder and the root item carry different
        /// names.
        /// </summary>
        private const String BASELINE_WORKING_FOLDER_NAME = "WI Baseline";
        private const String ROOT_SCITEM_NAME = "Baseline";

        // this is for creating repository at time of workspace add.
        internal BaselineMongoSourceControl(TfsUserInfo userInfo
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
        /// Returned in place of the base value wherever WorkingFolderName is read on this object,
        /// whatever the static type of the reference.
        /// </summary>
        internal override String WorkingFolderName
        {
            get
            {
                return BASELINE_WORKING_FOLDER_NAME;
            }
        }

        /// <summary>
        /// Overrides the base root item name with the constant above.
        /// </summary>
        internal override String RootScItemName
        {
            get
            {
                return ROOT_SCITEM_NAME;
            }
        }
        #endregion Data properties - End
    }
}
