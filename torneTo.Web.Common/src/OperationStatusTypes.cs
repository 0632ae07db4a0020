namespace torneTo.Web.Common
{
    public enum OperationStatusTypes
    {
        /// <summary>
        /// Success is 0, so an unset status reads as Success. Aborted is 3 here but 2 in
        /// JobStatusTypes.
        /// </summary>
        Success = 0,

        Failed = 1,

        CancelledByUser = 2,

        Aborted = 3,

        // Other distinct states callers report. Callers' other names point at these values:
        // Error, Failure, Exception, Fail, ERROR, ErrorOccured, OperationFailed, ... -> Failed;
        // SUCCESS, Succeeded, Successful, OK, NoError, Complete, Valid, ... -> Success;
        // Abort -> Aborted; CancelOperation -> CancelledByUser; ContinueOperation -> Continue;
        // InformationMessage -> Information; Warn -> Warning; InvalidInput, InvalidParameter,
        // InvalidFieldValue -> ValidationFailure; NOT_FOUND, NoRecord -> NotFound; Pending, Async
        // -> InProgress; Unknown, NotStarted -> None; BaselineAlreadyExist,
        // RevisonNumberAlreadyTaken -> Conflict.
        Denied = 4,

        Allowed = 5,

        NotApplicable = 6,

        Continue = 7,

        Information = 8,

        Warning = 9,

        Conflict = 10,

        ValidationFailure = 11,

        ReLogin = 12,

        PartialSuccess = 13,

        NotFound = 14,

        InProgress = 15,

        NotSupported = 16,

        None = 17
    }
}
