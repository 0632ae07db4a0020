using System;

namespace torneTo.Web.Common
{
    /// <summary>
    /// A work item or link change the TFS server refused, carried in OperationResult.ExceptionObject:
    /// the server's error code (as "TF201035"), its message, and the kind of link failure.
    /// </summary>
    [Serializable]
    public class TfsWorkItemException : Exception
    {
        public string ExceptionCode { get; set; }

        public string ExceptionMessage { get; set; }

        public LinkExceptionType ExceptionType { get; set; }

        public override string Message => ExceptionMessage ?? base.Message;
    }
}
