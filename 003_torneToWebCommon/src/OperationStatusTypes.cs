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

        Aborted = 3
    }
}
