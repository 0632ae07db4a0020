/*
 * Holds string constants for the resource service: the class name and operation names it logs, the
 * request header that names a new folder, and the job names that CrudOperations passes on. Because
 * these are const, each value is copied into the calling code at build time, so a changed value
 * only reaches a caller once that caller is rebuilt.
 */
namespace torneTo.Web.Services
{
    /// <summary>
    /// Names the ResourceService logs under and the values its requests carry.
    /// </summary>
    public static class ServiceConstants
    {
        /// <summary>
        /// Kept equal to the class name by hand; nothing ties it to the type, so renaming the class
        /// leaves this value unchanged.
        /// </summary>
        public const string CLASS_RESOURCE_SERVICE = "ResourceService";

        /// <summary>The request header that names a new folder (the folder path comes in resourcePath).</summary>
        public const string ResourceName = "resourceName";

        /// <summary>The operations CrudOperations passes on, as the UI's job names them.</summary>
        public const string Rename = "Rename";
        /// <summary>
        /// Delete and Methods.DELETE carry the same text, as do Rename and Methods.RENAME, but they
        /// play different roles: these name a job, and those name a logged operation.
        /// </summary>
        public const string Delete = "Delete";
        public const string Move = "Move";
        /// <summary>
        /// Move and Update have no Methods entry with the same text; the logged names closest to
        /// them are MoveItem and UpdateItem.
        /// </summary>
        public const string Update = "Update";

        /// <summary>The operation names logged at the start and end of each call.</summary>
        public static class Methods
        {
            /// <summary>
            /// The logged text is each constant's value, which can differ from its name:
            /// GET_CUSTOM_CONTROL logs "GetCustomControls", PROJECT_SCITEMCOLLECTION logs
            /// "GetSpecificProjectScItemCollection", and GET_TEMPLATES_Info logs
            /// "GetTemplatesInfo".
            /// </summary>
            public const string ADD_FILE = "AddFile";
            public const string ADD_FILE_ATTACHMENT_TO_SERVER = "AddFileAttachmentToServer";
            public const string ADD_FOLDER = "AddFolder";
            public const string CHECKIN_FILE = "CheckInFile";
            public const string CHECK_OUT_FILE = "CheckOutFile";
            public const string CHECK_TEMPLATE_FILE_ASSOCIATION = "CheckTemplateFileAssociation";
            public const string CHECK_TEMPLATE_FILE_EXIST = "CheckTemplateFileExist";
            public const string COMPARE_VERSION = "CompareVersion";
            public const string CONVERT_TO_WORD_FILE = "ConvertToWordFile";
            public const string COPY_ITEM = "CopyItem";
            public const string CREATE_VERSION = "CreateVersion";
            public const string CRUD_OPERATIONS = "CrudOperations";
            public const string DELETE = "Delete";
            public const string DELETE_TEMPLATE_FILE = "DeleteTemplateFile";
            public const string DELETE_VERSION = "DeleteVersion";
            public const string DELETE_WORKITEM_DESC_IMAGE_AND_FILE_BYID = "DeleteWorkItemDescriptionImageAndFileById";
            public const string DISCARD_CHECK_OUT = "DiscardCheckOut";
            public const string EDIT_FILE = "EditFile";
            public const string GET_CUSTOM_CONTROL = "GetCustomControls";
            public const string GET_FILE = "GetFile";
            public const string GET_FILE_WITHOUT_WORKITEM = "GetFileWithoutWorkItem";
            public const string GET_LATEST_CHANGE_SET_ID = "GetLatestChangeSetID";
            public const string GET_RESOURCE_STATUS = "GetResourceStatus";
            public const string GET_SC_ITEM = "GetScItem";
            public const string GET_SC_ITEMS = "GetScItems";
            public const string GET_SC_ITEM_COLLECTION = "GetScItemCollection";
            public const string GET_TEMPLATES_Info = "GetTemplatesInfo";
            public const string GET_TEMPLATE_FILES = "GetTemplateFiles";
            public const string GET_TEMPLATE_FILE_CONTENT = "GetTemplateFileContent";
            public const string GET_TEMPLATE_FOLDERS = "GetTemplateFolders";
            public const string GET_TEMPLATE_FOLDERS_AND_SUBFOLDERS = "GetTemplateFoldersAndSubFolders";
            public const string GET_VERSION_COLLECTION = "GetVersionCollection";
            public const string GET_WORKITEM_DESC_IMAGE = "GetWorkItemDescriptionImage";
            /// <summary>
            /// The logged text names CustomControlXml, which the constant's name leaves out.
            /// </summary>
            public const string IS_CUSTOM_CONTROL_ALREADY_EXISTS = "IsCustomControlXmlAlreadyExists";
            public const string MOVE_ITEM = "MoveItem";
            public const string MOVE_TEMPLATE_ITEM = "MoveTemplateItem";
            public const string MOVE_TEMPLATE_TO_RECYCLE_BIN = "MoveTemplateToRecycleBin";
            public const string OPEN_VERSION = "OpenVersion";
            public const string PROJECT_SCITEMCOLLECTION = "GetSpecificProjectScItemCollection";
            public const string RENAME = "Rename";
            public const string RENAME_TEMPLATE_FILE = "RenameTemplateFile";
            public const string RESTORE_TEMPLATE_FILE = "RestoreTemplateFile";
            public const string ROLLBACK_VERSION = "RollbackVersion";
            public const string SAVE = "Save";
            public const string SAVE_AS_TEMPLATE = "SaveAsTemplate";
            public const string SAVE_CUSTOM_CONTROL = "SaveCustomControls";
            public const string SEARCH_ARTIFACTS = "SearchArtifacts";
            public const string SILENT_FILE_UPDATE = "SilentFileUpdate";
            public const string UPDATE_ALL_TEMPLATES = "UpdateAllTemplates";
            public const string UPDATE_ITEM = "UpdateItem";
        }
    }
}
