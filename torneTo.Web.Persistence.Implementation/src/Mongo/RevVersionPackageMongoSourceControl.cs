/*
 * Specializes MongoModelSourceControl for the RevVersionPackage area by supplying its working
 * folder name and root item name. All other behavior, and the controllers passed in, belong to the
 * base class.
 */
using torneTo.Web.Common;
using Integration.Mongo.SourceControl;
using Integration.TFS.Common;
using System;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    internal class RevVersionPackageMongoSourceControl : MongoModelSourceControl
    {
        #region Constant

        private const string VARIANT_MANAGEMENT_WORKING_FOLDER_NAME = "RevVersionPackage";
        private const string ROOT_SCITEM_NAME = "RevVersionPackage";
        #endregion

        #region Constructor
        /// <summary>
        /// Arguments go to the base constructor in the same order, and this class keeps no state of
        /// its own.
        /// </summary>
        internal RevVersionPackageMongoSourceControl(TfsUserInfo userInfo, Guid projectId, string projectName, string projectUri,
                                    string rootServerPath, string teamName, string teamGuid, string appFolderName, string collectionName, string collectionId,
                                    Common.Interfaces.Mongo.IMongoModelSourceController mongoModelSourceController, Integration.Mongo.SourceControl.MongoSourceController mongoSourceController,
                                    RapidScData rapidScData = null)
            : base(userInfo, projectId, projectName, projectUri, rootServerPath, teamName, teamGuid, appFolderName, collectionName, collectionId, mongoModelSourceController, mongoSourceController)
        {

        }
        #endregion

        #region Properties

        /// <summary>
        /// The working folder and the root item share the same name text, taken from two separate
        /// constants, so each can be changed alone.
        /// </summary>
        internal override string WorkingFolderName
        {
            get { return VARIANT_MANAGEMENT_WORKING_FOLDER_NAME; }
        }

        internal override string RootScItemName
        {
            get { return ROOT_SCITEM_NAME; }
        }

        #endregion
    }
}
