/*
 * String constants for work item fields. Display names such as "Area Path" are used to look fields
 * up by name, and dotted reference names such as "System.State" are used to look them up by
 * reference. The class also holds the two feedback work item type names and a few parameter and
 * property keys. Callers pick a display name or a reference name depending on which lookup they
 * do. Because every member is a public const, other assemblies keep the old value until they are
 * rebuilt.
 */
namespace torneTo.Web.Persistence
{
    public class CommonConstant
    {
        #region Tfs HTML Field Constants
        public const string TITLE_FIELD_NAME = "Title";
        public const string WORK_ITEM_TYPE_FIELD_NAME = "WorkItemType";
        public const string STATE_FIELD_NAME = "State";
        public const string REASON_FIELD_NAME = "Reason";
        /// <summary>
        /// Holds the same text as AREA_PATH_BY_NAME, so the two constants can be used in place of
        /// each other.
        /// </summary>
        public const string AREA_PATH_FIELD_NAME = "Area Path";
        /// <summary>
        /// "Iteration" differs from ITERATION_PATH_BY_NAME ("Iteration Path"), so the two do not
        /// name the same field label.
        /// </summary>
        public const string ITERATION_FIELD_NAME = "Iteration";
        public const string REVISED_DATE_FIELD_NAME = "Revised Date";
        public const string REVISED_BY_FIELD_NAME = "Revised By";
        public const string ASSIGNED_TO_FIELD_NAME = "Assigned To";
        public const string DESC_FIELD_REF_NAME = "System.Description";
        /// <summary>
        /// Holds the same value as CONST_REF_ASSIGNED_TO.
        /// </summary>
        public const string ASSIGNED_TO_REF_NAME = "System.AssignedTo";
        public const string CREATED_DATE_REF_FIELD = "System.CreatedDate";
        public const string CREATED_BY_REF_FIELD = "System.CreatedBy";
        public const string AREA_REF_FIELD = "System.AreaPath";
        public const string ITERATION_REF_FIELD = "System.IterationPath";
        /// <summary>
        /// Holds the same value as AREA_PATH_FIELD_NAME.
        /// </summary>
        public const string AREA_PATH_BY_NAME = "Area Path";
        public const string ITERATION_PATH_BY_NAME = "Iteration Path";
        public const string FEEDBACK_APPLICATION_LAUNCHINST = "Microsoft.VSTS.Feedback.ApplicationLaunchInstructions";
        public const string FEEDBACK_APPLICATION_STARTINFO = "Microsoft.VSTS.Feedback.ApplicationStartInformation";
        public const string FEEDBACK_APPLICATION_TYPE = "Microsoft.VSTS.Feedback.ApplicationType";
        public const string CONST_WI_FIELD_CLOSEDBY_REF_NAME = "Microsoft.VSTS.Common.ClosedBy";
        #endregion
        public const string DESC_FIELD_NAME = "Description";
        public const string CONST_REF_STATE = "System.State";
        public const string CONST_REF_DISCUSSION = "System.History";
        public const string CONST_REF_REASON = "System.Reason";
        public const string CONST_REF_ASSIGNED_TO = "System.AssignedTo";
        public const string CONST_REF_RATINGS = "Microsoft.VSTS.Common.Rating";
        /// <summary>
        /// Together with CONST_FEEDBACK_RESPONSE_TYPE, this is a work item type name, not a field
        /// name.
        /// </summary>
        public const string CONST_FEEDBACK_REQUEST_TYPE = "Feedback Request";
        public const string CONST_FEEDBACK_RESPONSE_TYPE = "Feedback Response";
        public const string CONST_TFS_WORK_ITEM_URL = "workItemUrl";
        public const string TAGS_FIELD = "System.Tags";
        public const string WORK_ITEM_DISPLAY_PROPERTIES_COMPARE = "WorkItemDisplayPropertiesForCompare";
        public const string WORK_ITEM_DISPLAY_PROPERTIES = "WorkItemDisplayProperties";
        public const string TITLE_REF_FIELD = "System.Title";
        public const string PARAM_CONNECTED_COLLECTION_NAME = "collectionName";
        public const string PARAM_CONNECTED_COLLECTION_ID = "collectionId";
    }
}
