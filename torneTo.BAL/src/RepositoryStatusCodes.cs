namespace torneTo.BAL
{
    /// <summary>
    /// Status codes that the repositories put in ExceptionDetails.Status of the faults they throw
    /// (values start at 1, so 0 never reads as a failure).
    /// </summary>
    internal static class ExceptionCode
    {
        internal const int InvalidParameter = 1;
        internal const int FeedbackReadFailed = 2;
        internal const int FeedbackNotFound = 3;
        internal const int FeedbackCancelled = 4;
        internal const int ReviewExistCheckFailed = 5;
    }

    /// <summary>Faults of the review request queries (ReviewRepository).</summary>
    internal enum ReviewRepositoryStatusCode
    {
        INVALID_ARGUMENT = 1,
        INVALID_META_INFO,
        REVIEW_NOT_FOUND,
        NULL_SERVER_ELEMENT_TO_GET_REQUEST_REVIEW_ITEM,
        ME_REVIEWS_REQUEST_CANNOT_BE_FETCHED,
        ASSIGNED_TO_ME_OLD_REVIEWS_REQUEST_CANNOT_BE_FETCHED
    }

    /// <summary>Faults of the template and file operations of ResourceRepository.</summary>
    internal enum CustomExceptionType
    {
        FolderOrFileAlreadyExists = 1,
        FileOrFolderDoesNotExist,
        AlreadyAddedAsTemplateFileOrFolder,
        SaveAsTemplateFailed,
        MetaUpdateFailed,
        CheckOutFileFailed,
        FileNotFound
    }

    /// <summary>Faults of ResourceRepository's check-in and upload of files.</summary>
    internal enum DataStatus
    {
        NotFound = 1,
        AlreadyExists,
        CheckInError,
        RemoveError
    }

    /// <summary>Faults of reading review and feedback requests (ReviewRepository).</summary>
    internal enum ResourceStatusMessages
    {
        InvalidParams = 1,
        FeedbackRequestDoesNotExist,
        FeedbackRequestDidNotHaveValidState,
        ReviewRequestCanceled,
        GetDoumentsFailed
    }

    /// <summary>Where AdminPanelRepository reads and writes collection settings.</summary>
    public enum AdminPanelSettingsStorage
    {
        File,
        Mongo,
        Redis
    }
}

namespace torneTo.BAL.Repositories
{
    /// <summary>Faults of SmartDocs creation and editing (SmartDocsRepository).</summary>
    internal enum ErrorType
    {
        Smartdoc_WorkItemNotFound = 1,
        Smartdoc_RootCreationFailed,
        Smartdoc_RootWorkitemNotFound,
        Smartdoc_FileAlreadyExists,
        Smartdoc_EditIncompatibleTemplate,
        Smartdoc_CreateSmartdocFailed
    }

    /// <summary>Faults of copying a document (SmartDocsRepository.CopyFile).</summary>
    internal enum CopyDocumentReturns
    {
        CopyFile_CloneNotCreated = 1,
        Diagram_Create_Duplicate_attachment_Fail,
        CPD_Create_Duplicate_New_CLM_TA237111_Error
    }

    /// <summary>Faults of variant operations called without a required parameter (VariantManagementRepository).</summary>
    internal enum InternalServerError
    {
        Missing_RequiredParameter_CreateVariant = 1,
        Missing_RequiredParameter_CreateExistingVariant,
        Missing_RequiredParameter_CreateReplaceVariant,
        Missing_RequiredParameter_DeleteVariant,
        Missing_RequiredParameter_GetVariant,
        Missing_RequiredParameter_SwitchVariant,
        Missing_RequiredParameter_UpdateLinkComment
    }

    /// <summary>Change made to the node-locked floating licence list (LicenseRepository).</summary>
    public enum NodeLockFloatingOperation
    {
        Add,
        Update
    }
}

namespace torneTo.Web.WordImport
{
    /// <summary>Status codes of failed work item and file operations.</summary>
    internal static class ErrorCodes
    {
        internal const int OperationFailed = 1;
        internal const int ElementNotFoundInCurrentProject = 2;
        internal const int InvalidValueSpecified = 3;
        // A file already stored under the name (ResourceRepository.AddFile): the status the baseline screen reads for a label taken.
        internal const int FileAlreadyExists = (int)torneTo.Web.Common.WAStatusCode.BaselineAlreadyExist;
    }
}
