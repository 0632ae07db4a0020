namespace torneTo.Web.Common
{
    using System;
    using System.Net;

    /// <summary>
    /// An error a service reports to its caller: ErrorHandlerUtility turns its ExceptionDetail
    /// (status code and details) into the HTTP fault body.
    /// </summary>
    [Serializable]
    public class CustomWebServiceException : Exception
    {
        public CustomWebServiceException(WAStatusCode statusCode, string details)
            : this(HttpStatusCode.InternalServerError, details, statusCode)
        {
        }

        public CustomWebServiceException(HttpStatusCode httpStatusCode, string details, WAStatusCode statusCode, string debugInfo = null, object data = null)
            : base(details)
        {
            ExceptionDetail = new ExceptionDetails
            {
                Status = (int)statusCode,
                Details = details,
                HttpStatusCode = httpStatusCode
            };
            DebugInfo = debugInfo;
            ErrorData = data;
        }

        public ExceptionDetails ExceptionDetail { get; private set; }

        public string DebugInfo { get; private set; }

        public object ErrorData { get; private set; }
    }
}
