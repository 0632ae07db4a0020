namespace torneTo.Web.Common
{
    // Other names callers use: Error, Exception, Failure, Fail -> Failed; Complete, Completed -> Success.
    public enum JobStatusTypes
    {
        /// <summary>
        /// Success is 0, so an unset status reads as Success.
        /// </summary>
        Success = 0,

        Failed = 1,

        Aborted = 2
    }
}
