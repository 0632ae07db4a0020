/*
 * This part holds the constants and fields of VariantManagementRepository and the constructor that
 * sets them up. The constructor binds a ResourceRepository of file type VariantManagement to the
 * primary persistence server. It also creates a Mongo variant controller keyed by the collection
 * id from that server's settings. The secondary server and its resource repository are only set
 * when a secondary server is passed, and are left null otherwise.
 */
using System.Collections.Generic;
using Integration.Mongo.Variant_Management;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Persistence;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Fields, constants and constructor of VariantManagementRepository (version packages and
    /// variants): the persistence server, the resource repository over the package files, the
    /// Mongo variant store of the collection and which work item fields the packages keep.
    /// </summary>
    public partial class VariantManagementRepository
    {
        /// <summary>
        /// These are the names of the package link kinds: up, down, sub package and variant.
        /// </summary>
        private const string CONST_PKG_LINK_UP = "Up";
        private const string CONST_PKG_LINK_DOWN = "Down";
        private const string CONST_PKG_LINK_SUB_PACKAGE = "SubPackage";
        private const string CONST_PKG_LINK_VARIANT = "Variant";
        private const string CONST_CURRENT_VERSION_CONTENT_KEY = "VersionPackageCurrentContent_";

        private const string CONST_TEMPLATE_BASIC_TYPE = "Basic";
        private const string CONST_TEMPLATE_CUSTOM_TYPE = "Custom";
        private const string CONST_SMART_DOC_WI_DEFAULT_COLOR = "Default Color";
        private const string CONST_MR_DIAGRAM_REF = "MR.Diagram";
        private const string CONST_MR_DIAGRAM_IMG_PATH = "../Content/Icons/scenario.ico";
        private const string CONST_CHILD_WI_LINK_TYPE = "Child";
        private const string CONST_RELATED_WI_LINK_TYPE = "Related";
        private const string CONST_CREATED_DATE = "createdDate";
        private const string CONST_VERSION_ID = "versionId";
        private const string CONST_WORK_ITEMS_DESCRIPTION_REF_NAME = "System.Description";
        public const string CONST_WORKITEM_LINK_EXCEED = "AddLinkLimitExceeded";

        /// <summary>
        /// These are CSS classes for heading levels zero (the root node) through nine, followed by
        /// the row classes for added and deleted levels.
        /// </summary>
        private const string CONST_HEADING_LEVEL_CLASS_ZERO = "smd-grid-item-rootnode";
        private const string CONST_HEADING_LEVEL_CLASS_ONE = "smd-grid-item-level1";
        private const string CONST_HEADING_LEVEL_CLASS_TWO = "smd-grid-item-level2";
        private const string CONST_HEADING_LEVEL_CLASS_THREE = "smd-grid-item-level3";
        private const string CONST_HEADING_LEVEL_CLASS_FOUR = "smd-grid-item-level4";
        private const string CONST_HEADING_LEVEL_CLASS_FIVE = "smd-grid-item-level5";
        private const string CONST_HEADING_LEVEL_CLASS_SIX = "smd-grid-item-level6";
        private const string CONST_HEADING_LEVEL_CLASS_SEVEN = "smd-grid-item-level7";
        private const string CONST_HEADING_LEVEL_CLASS_EIGHT = "smd-grid-item-level8";
        private const string CONST_HEADING_LEVEL_CLASS_NINE = "smd-grid-item-level9";
        private const string CONST_ADD_LEVEL_CSS_CLASS = "smd-grid-row-data-add";
        private const string CONST_DELETE_LEVEL_CSS_CLASS = "smd-grid-row-data-delete";

        /// <summary>
        /// These are the error texts of this repository. The required-fields and
        /// work-item-not-found texts carry a {0} placeholder for string.Format.
        /// </summary>
        private const string CONST_VERSIONS_FETCH_FAILED = "Versions fetching failed.";
        private const string CONST_VERSION_COMPARE_FAILED = "Version compare failed.";
        private const string CONST_VERSION_OPENING_FAILED = "Version opening failed.";
        private const string CONST_VERSION_NOT_FOUND_OR_DELETED = "Version doesn't exist or deleted.";
        private const string CONST_REQUIRED_PARAMETER_ERR_MSG = "Required parameter(s) missing.";
        private const string CONST_REQUIRED_FIELDS_ERR_MSG = "Required field(s) {0} missing.";
        private const string CONST_WI_NOT_FOUND_ERR_MSG = "Work item {0} not found.";
        private const string CONST_WI_SELF_LINK_ERR_MSG = "A work item can not be linked to itself.";
        private const string CONST_WI_ADD_EXISTING_ERR_MSG = "Adding the existing work item failed.";
        private const string CONST_WI_LINK_CREATION_ERR_MSG = "Link creation failed.";
        private const string CONST_WI_LINK_DELETION_ERR_MSG = "Link deletion failed.";

        private IPersistenceServer mPersistenceServer;
        /// <summary>
        /// mSecondaryPersistenceServer and mSecondaryResourceRepository stay null unless the
        /// constructor receives a secondary server.
        /// </summary>
        private IPersistenceServer mSecondaryPersistenceServer;
        private ResourceRepository mResourceRepository;
        private ResourceRepository mSecondaryResourceRepository;
        private MongoVariantController mVariantMongoController;
        /// <summary>
        /// This holds the revWiFieldsDetailMode given to the constructor, which is Complete when
        /// none is passed.
        /// </summary>
        private RevWIFieldsDetailMode mRevWiFieldsDetailMode;

        /// <summary>
        /// typeMapping is the work item type mapping of the package files; revWiFieldsDetailMode
        /// says which fields of the work items the packages keep; a second persistence server is
        /// the target project of a copy.
        /// </summary>
        public VariantManagementRepository(IPersistenceServer persistenceServer, IList<string> typeMapping = null, RevWIFieldsDetailMode revWiFieldsDetailMode = RevWIFieldsDetailMode.Complete, IPersistenceServer secondaryPersistenceServer = null)
        {
            mPersistenceServer = persistenceServer;
            mRevWiFieldsDetailMode = revWiFieldsDetailMode;
            // The file type name and typeMapping are passed on to the resource repository that
            // reads and writes the package files.
            mResourceRepository = new ResourceRepository(persistenceServer, FileType.VariantManagement.ToString(), typeMapping);
            // The collection id is read from the server settings with as string, so a value of
            // another type arrives as null. It passes through GetMongoCompatibleId before keying
            // the controller.
            mVariantMongoController = new MongoVariantController(CommonUtility.GetMongoCompatibleId(persistenceServer.ServerSettings.Settings["collectionId"] as string));
            if (secondaryPersistenceServer != null)
            {
                mSecondaryPersistenceServer = secondaryPersistenceServer;
                // The secondary repository gets the same file type and typeMapping as the primary
                // one, but works against the target project's server.
                mSecondaryResourceRepository = new ResourceRepository(secondaryPersistenceServer, FileType.VariantManagement.ToString(), typeMapping);
            }
        }
    }
}
