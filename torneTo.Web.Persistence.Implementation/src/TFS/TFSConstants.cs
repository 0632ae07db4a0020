using System;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Each value is the key text itself. Changing a value changes the key that every user of the
    /// constant reads or writes, while renaming a constant only affects source.
    /// </summary>
    public sealed class TFSConstants
    {
        #region Parameter Constants

        /// <summary>
        /// SourceControl GetLatest value
        /// Value is boolean type.
        /// </summary>
        public const string PARAM_SOURCE_CONTROL_GETLATEST = "GetLatest";

        /// <summary>
        /// SourceControl Check In comments value
        /// Value is string type.
        /// </summary>
        public const string PARAM_SOURCE_CONTROL_CHECKIN_COMMENTS = "Comments";

        /// <summary>
        /// Whether to release file or not when working with Source Control - Value is boolean
        /// </summary>
        public const string PARAM_SOURCE_CONTROL_RELEASE_FILE = "ReleaseFile";

        /// <summary>
        /// UserName value for TFS credential for a TFS instance authenticated by IIS.
        /// </summary>
        public const string PARAM_CREDENTIAL_USERNAME = "CreUserName";

        /// <summary>
        /// Password value for TFS credential for a TFS instance authenticated by IIS.
        /// </summary>
        public const string PARAM_CREDENTIAL_PASSWORD = "CrePassword";

        /// <summary>
        /// Domain value for TFS credential for a TFS instance authenticated by IIS for a domain user.
        /// </summary>
        public const string PARAM_CREDENTIAL_DOMAIN = "CreUserDomain";
        
        /// <summary>
        /// Contains oAuth Access Token for VSOnline based TFS instance
        /// </summary>
        public const string PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN = "CreoAuthAccessToken";

        /// <summary>
        /// Credential Object of a TFS instance (Use this if you created instance of TFS.Common.<LibName>Credential object).
        /// </summary>
        public const string PARAM_CREDENTIAL_OBJECT = "CreObject";

        /// <summary>
        /// Constant representation for Source Server when setting up the TFS Client
        /// </summary>
        public const string PARAM_SERVER_SETTINGS_SOURCE_SERVER_URI = "SetSourceServerUri";

        /// <summary>
        /// Constant representation for Destination Server when setting up the TFS Client
        /// </summary>
        public const string PARAM_SERVER_SETTINGS_SERVER_URI = "SetServerUri";

        /// <summary>
        /// Constant representation for Destination Server id when setting up the TFS Client
        /// </summary>
        public const string PARAM_SERVER_SETTINGS_SERVER_URI_ID = "SetServerUriId";

        /// <summary>
        /// Constant representation for Default Server when setting up the TFS Client
        /// </summary>
        public const string PARAM_SERVER_SETTINGS_DEFAULT_SERVER_URI = "SetDefaultServerUri";

        /// <summary>
        /// Constant representation for Project when setting up the TFS Client
        /// </summary>
        public const string PARAM_SERVER_SETTINGS_PROJECT_URI = "SetProjectUri";

        /// <summary>
        /// Key for the collection name, distinct from the lowercase collectionName key further
        /// down.
        /// </summary>
        public const string PARAM_SERVER_SETTINGS_COLLECTION_NAME = "SetCollectionName";

        /// <summary>
        /// Constant representation for Source Control Root Folder when setting up the Source Control Client.
        /// </summary>
        public const string PARAM_SOURCE_CONTROL_ROOT_FOLDER = "ScRootFolder";
        
        /// <summary>
        /// Constant representation for Project name when setting up the TFS Client
        /// </summary>
        public const string PARAM_SERVER_SETTINGS_PROJECT_NAME = "SetProjectName";

        /// <summary>
        /// Constant representation for Baseline Source Control Root Folder when setting up the Source Control Client.
        /// </summary>
        public const string PARAM_BASELINE_SOURCE_CONTROL_ROOT_FOLDER = "ScBaselineRootFolder";

        /// <summary>
        /// Unprefixed keys follow the same rule: each is a lookup string, and every value in this
        /// class is different from every other.
        /// </summary>
        public const string CONST_PROJ_SETTING = "ProjectSetting";
        public const string CONST_PROJ_CRED = "ProjectCred";
        public const string CONST_LINKEDITEM_TO_COPY = "LinkedItemTypeToCopy";
        public const string CONST_LINK_COMMENT = "LinkComments";
        public const string CONST_SHOULD_COPY_ATTACH = "ShouldCopyAttachment";
        public const string CONST_SHOULD_COPY_LINKEDITEM = "ShouldCopyLinkedItem";
        public const string CONST_PREFIX_TITLE = "PrefixTitle";
        public const string CONST_POSTFIX_TITLE = "PostfixTitle";
        public const string CONST_CREATE_LINKED_WITH_SRCITEM = "ShouldCreateLinkWithSrcItem";
        public const string CONST_SOURCE_BASELINE = "SourceBaseline";
        public const string CONST_WORKITEMS = "WorkItemInfoCollection";

        /// <summary>
        /// From here to the end of the region, key values are all lowercase. A case-sensitive
        /// lookup must use exactly this casing.
        /// </summary>
        public const string PARAM_APPLICATION_FOLDER = "applicationfolder";
        public const string PARAM_CONNECTED_TEAM_FOLDER = "connectedteamfolder";
        public const string PARAM_CONNECTED_TEAM_GUID = "connectedteamguid";
        public const string PARAM_CONNECTED_COLLECTION_NAME = "collectionName";
        public const string PARAM_CONNECTED_COLLECTION_ID = "collectionId";
        public const string PARAM_IS_TFS_USER_STAKEHOLDER = "isTfsUserStakeholder";
        /// <summary>
        /// The three Baseline.CopyBaseline keys share a dotted prefix, so they read as one group of
        /// settings.
        /// </summary>
        public const string CONST_CONFIGURABLE_WORKITEM_PROPERTY_NAME = "Baseline.CopyBaseline.Field.Name";
        public const string CONST_CONFIGURABLE_WORKITEM_PROPERTY_VALUE = "Baseline.CopyBaseline.Field.Value";
        public const string CONST_CONFIGURABLE_WORKITEM_LINK_TO_SOURCE_TYPE = "Baseline.CopyBaseline.WorkItem.Copy.LinkToSource.Relation.Name";
        public const string CONST_WORKITEM_TAG_FIELD_TO_COPY = "WorkItemTagValue";
        public const string CONST_WORKITEM_PARENT_ID = "ParentId";
        public const string SOURCE_PROJECT_NAME = "sourceprojectname";
        public const string TARGET_PROJECT_NAME = "targetprojectname";
        public const string SOURCE_PROJECT_ROOT_FOLDER = "sourceprojectrootfolder";
        public const string TARGET_PROJECT_ROOT_FOLDER = "targetprojectrootfolder";
        public const string SOURCE_TEAM_NAME = "sourceteamname";
        public const string SOURCE_TEAM_GUID = "sourceteamguid";
        public const string SOURCE_PROJECT_URI = "sourceprojecturi";
        public const string TARGET_TEAM_NAME = "targetteamname";
        public const string TARGET_TEAM_GUID = "targetteamguid";
        public const string TARGET_PROJECT_URI = "targetprojecturi";
        public const string TARGET_SERVER_URI = "targetserveruri";
        public const string SOURCE_SERVER_URI = "sourceserveruri";
        public const string TARGET_COLLECTION_NAME = "targetcollectionname";
        public const string SOURCE_COLLECTION_NAME = "sourcecollectionname";
        #endregion Parameter Constants

        /// <summary>
        /// Short forms of the path keys. The work item keys below use the separate values
        /// WIAreaPath and WIIterationPath.
        /// </summary>
        public const string CONST_AREA_PATH = "AreaPath";
        public const string CONST_ITERATION_PATH = "IterationPath";

        /// <summary>
        /// Constant represents max date time of TFS if the link is with in use. When link is soft deleted, this is replaced by Date.UTCDate
        /// </summary>
        public const string CONST_TFS_LINK_REMOVED_MAX_DATE = "1/1/9999 12:00:00 AM";

        /// <summary>
        /// Constant name for the source control root.
        /// </summary>
        internal const String TFS_SC_NAME = "torneTo";

        /// <summary>
        /// File extenion for Baseline
        /// </summary>
        public const string BASELINE_FILE_EXT = ".baseline";

        /// <summary>
        /// Work item summary keys carry a WI prefix in their values, which keeps them apart from
        /// the baseline keys below.
        /// </summary>
        public const string PARAM_WORKITEM_ID = "WIID";
        public const string PARAM_WORKITEM_REV = "WIRev";
        public const string PARAM_WORKITEM_TITLE = "WITitle";
        public const string PARAM_WORKITEM_TYPE = "WIType";
        public const string PARAM_WORKITEM_REV_DATE = "WIRevDate";
        public const string PARAM_WORKITEM_STATE = "WIState";
        public const string PARAM_WORKITEM_AREA_PATH = "WIAreaPath";
        public const string PARAM_WORKITEM_ITERATION_PATH = "WIIterationPath";
        public const string PARAM_COMPARE_BASELINE_SETTING = "CompareBaselineWithCurrentVersionByDefault";


        public const string PART_BASICS = "Basics";
        public const string PART_LINKS = "Links";
        public const string PART_ATTACHMENTS = "Attachments";
        public const string PART_FIELDS = "Fields";

        /// <summary>
        /// These are the work tracking server's own field reference names. They must match the
        /// server's text exactly to find the field.
        /// </summary>
        public const string TESTCASE_STEPS_REFERENCE_NAME = "Microsoft.VSTS.TCM.Steps";
        public const string CHANGED_BY_REFERENCE_NAME = "System.ChangedBy";

        /// <summary>
        /// Length limit for a work item title, in characters. For example, a 300-character title is
        /// 45 over this limit.
        /// </summary>
        public const int CONST_WORK_ITEM_NAME_LENGTH = 255;

        /// <summary>
        /// The doubled n is part of the key text. Correcting the spelling would change the key
        /// itself.
        /// </summary>
        public const string CONST_OPENNED_BASELINE_CREATION_TIME = "OpennedBaselineCreationTime";

        public const string CONST_TFS_RESERVED_USER = "TFS Everyone";

        public const string CONST_TFS_WORKITEM_HYPERLINK = "Workitem Hyperlink";

        
        /// <summary>
        /// Keys for the metadata recorded with a baseline: label, work item count, creator and
        /// creation date.
        /// </summary>
        public const string PARAM_BASELINE_LABEL = "BaselineLabel";
        public const string PARAM_BASELINE_WORKITEM_COUNT = "BaselineWorkItemCount";
        public const string PARAM_BASELINE_CREATED_BY = "BaselineCreatedBy";
        public const string PARAM_BASELINE_CREATED_DATE = "BaselineCreateDate";
        
        #region Parallel Code
        /// <summary>
        /// The two limits work together. For example, 1,000 entries split into chunks of 50 make 20
        /// chunks, which fits exactly within 20 concurrent workers.
        /// </summary>
        public const int MAX_DEGREE_OF_PARALLELISM = 20;
        public const int MAX_CHUNK_SIZE = 50;
        #endregion
    }
}
