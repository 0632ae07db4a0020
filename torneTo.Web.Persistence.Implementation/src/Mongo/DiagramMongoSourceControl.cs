/*
 * Configures a MongoSourceControl subclass with fixed working folder, metafile and root item
 * names, and passes its construction data straight to the base.
 */
using torneTo.Web.Common;
using System;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    internal class DiagramMongoSourceControl : MongoSourceControl
    {
        private const String DIAGRAMS_WORKING_FOLDER_NAME = "Diagrams";
        private const String DIAGRAMS_METAFILE_NAME = "scitemmetafile.xml";
        /// <summary>
        /// The root item name is not the working folder name, so code that expects the two to match
        /// will not find one under the other.
        /// </summary>
        private const String ROOT_SCITEM_NAME = "Requirements Definition";

        /// <summary>
        /// Unlike most sibling classes, rapidScData has no default value here, so every caller must
        /// pass it explicitly, even when the value is null.
        /// </summary>
        internal DiagramMongoSourceControl(TfsUserInfo userInfo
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
        /// Supplies the working folder name through virtual dispatch, replacing the base value for
        /// this object.
        /// </summary>
        internal override String WorkingFolderName
        {
            get
            {
                return DIAGRAMS_WORKING_FOLDER_NAME;
            }
        }
        #endregion Data properties - End

        /// <summary>
        /// Returns the same metafile name as the sibling subclasses that override this property.
        /// </summary>
        internal override String ScItemMetaFile
        {
            get
            {
                return DIAGRAMS_METAFILE_NAME;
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
