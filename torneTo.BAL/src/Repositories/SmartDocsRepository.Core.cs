/*
 * Holds the shared state and constants of SmartDocsRepository and sets that state up once, in the
 * constructor. The constructor pairs each persistence server with a ResourceRepository over the
 * same server and file type. The primary pair is always set, while the secondary pair is set only
 * when a second server is given. The other parts of the class read these fields rather than making
 * their own connections. The link type constants drive the copy code: a copied child is linked
 * with Child unless it names its own type, and a copy is tied to its source with Related.
 */
using System.Collections.Generic;
using torneTo.Web.Common;
using torneTo.Web.Persistence;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Fields, constants and constructor of SmartDocsRepository: the persistence server of the
    /// project (and of a second project when a document is copied across projects) and the
    /// resource repositories over their SmartDocs files.
    /// </summary>
    public partial class SmartDocsRepository
    {
        /// <summary>
        /// Public, unlike every other constant here, so code outside the class can use the document
        /// file extension.
        /// </summary>
        public const string CONST_SMART_DOC_EXTENSION = ".smd";

        private const string CONST_TEMPLATE_BASIC_TYPE = "Basic";
        private const string CONST_TEMPLATE_CUSTOM_TYPE = "Custom";
        private const string CONST_SMART_DOC_WI_DEFAULT_COLOR = "Default Color";
        private const string CONST_MR_DIAGRAM_REF = "MR.Diagram";
        private const string CONST_MR_DIAGRAM_IMG_PATH = "../Content/Icons/scenario.ico";
        private const string CONST_DIAGRAM_TYPE = "Diagram";
        private const string CONST_DIAGRAM_NAME_FORMAT = "{0}_{1}";
        private const string CONST_TEST_CASE_TYPE = "Test Case";
        private const string CONST_WORKITEM_TYPE_ANY = "Any";
        /// <summary>
        /// The default link type for a copied child whose own LinkType is empty; when the server
        /// refuses a link of this type, the copy code retries it once as Related.
        /// </summary>
        private const string CONST_CHILD_WI_LINK_TYPE = "Child";
        /// <summary>
        /// Used for the fallback link between parent and child and for the link from each copy back
        /// to the work item it was copied from.
        /// </summary>
        private const string CONST_RELATED_WI_LINK_TYPE = "Related";
        private const string CONST_CREATED_DATE = "createdDate";
        private const string CONST_VERSION_ID = "versionId";
        private const string CONST_VERSION_MANAGEMENT_SUBFOLDER_NAME = "PackageManagement";
        private const string KEY_COLOR_CODE_MAPPING_XML = "SmartDocsColorCodeMapping";
        private const int CONST_DISPLAY_PROP_FETCH_FROM_REDIS_LIMIT = 500;

        /// <summary>
        /// One CSS class per heading depth: the root node, then levels one to nine, giving ten
        /// classes in all.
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
        /// Field reference names in the server's spelling, used as keys into work item property
        /// collections.
        /// </summary>
        private const string CONST_WI_FIELD_SYSTEM_ID = "System.Id";
        private const string CONST__WI_FIELD_SYSTEM_TITLE = "System.Title";
        private const string CONST_WI_FIELD_SYSTEM_STATE = "System.State";
        private const string CONST_WI_FIELD_SYSTEM_WORKITEMTYPE = "System.WorkItemType";
        private const string CONST_WI_FIELD_SYSTEM_AREA_PATH = "System.AreaPath";
        private const string CONST_WORK_ITEMS_DESCRIPTION_REF_NAME = "System.Description";
        private const string CONST_WI_FIELD_STATECHANGEDATE_REF_NAME = "Microsoft.VSTS.Common.StateChangeDate";
        private const string CONST_WI_FIELD_ACTIVATEBY_REF_NAME = "Microsoft.VSTS.Common.ActivatedBy";
        private const string CONST_WI_FIELD_ACTIVATEDATE_REF_NAME = "Microsoft.VSTS.Common.ActivatedDate";
        private const string CONST_WI_FIELD_CLOSEDBY_REF_NAME = "Microsoft.VSTS.Common.ClosedBy";
        private const string CONST_WI_FIELD_CLOSEDATE_REF_NAME = "Microsoft.VSTS.Common.ClosedDate";

        private const string CONST_VERSION_COMPARE_FAILED = "Version compare failed.";
        private const string CONST_VERSION_NOT_FOUND_OR_DELETED = "Version doesn't exist or deleted.";
        private const string CONST_VERSION_UPDATED_OR_DELETED = "Versions updated or deleted by someone else. ";
        private const string CONST_COPY_FILE_CREATION_FAILED = "Copy of the document could not be created.";
        private const string CONST_FILE_PATH_EPMTY_OR_NULL = "File path is empty or null.";
        private const string CONST_FILE_UPDATING_FAILED = "The document could not be given its unique ids.";
        private const string CONST_DUPLICATE_WI_ITSELF_MSG = "A work item can not be added under itself.";
        private const string CONST_DUPLICATE_WI_SIBLING_MSG = "The work item already exists at this level.";
        /// <summary>
        /// These two messages carry a {0} placeholder, so they must be formatted with the work item
        /// id or type before they are shown.
        /// </summary>
        private const string CONST_WORKITEM_DELETE_OR_MOVED_MSG = "Work item {0} is deleted or moved to another project.";
        private const string CONST_WORKITEM_NOT_EXIST_IN_META_TEMPLATE_MSG = "Work item type {0} does not exist in the template.";

        /// <summary>
        /// Always set by the constructor; the copy helpers use it for downloads, test step creation
        /// and server element calls.
        /// </summary>
        private IPersistenceServer mPersistenceServer;
        /// <summary>
        /// Stays null unless a second project is given, so any code that uses the secondary pair
        /// must handle null.
        /// </summary>
        private IPersistenceServer mSecondaryPersistenceServer;
        private ResourceRepository mResourceRepository;
        private ResourceRepository mSecondaryResourceRepository;

        /// <summary>
        /// fileType names the store of the documents (SmartDocs when not given); a second
        /// persistence server is the target project of a copy.
        /// </summary>
        public SmartDocsRepository(IPersistenceServer persistenceServer, string fileType = null, IPersistenceServer secondaryPersistenceServer = null)
        {
            // A null or empty file type becomes the SmartDocs enum name. Both resource
            // repositories receive this same value, so a cross-project copy reads from and writes
            // to the same kind of store in each project.
            fileType = string.IsNullOrEmpty(fileType) ? FileType.SmartDocs.ToString() : fileType;
            mPersistenceServer = persistenceServer;
            // Built over the same server as mPersistenceServer, so file reads and work item calls
            // go to one project.
            mResourceRepository = new ResourceRepository(persistenceServer, fileType);
            if (secondaryPersistenceServer != null)
            {
                // Both secondary fields are set together inside this block, so they are either
                // both null or both assigned.
                mSecondaryPersistenceServer = secondaryPersistenceServer;
                mSecondaryResourceRepository = new ResourceRepository(secondaryPersistenceServer, fileType);
            }
        }
    }
}
