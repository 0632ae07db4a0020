namespace torneTo.Web.Common
{
    using System;

    /// <summary>
    /// A work-item operation the server refused: the server's error code (e.g. "TF201033"), its
    /// message, and the kind of link failure it means.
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
