namespace torneTo.Web.Common
{
    using System;

    /// <summary>
    /// Result of an operation: its status, the object it produced (Tag), a message and the exception
    /// that ended it. A string passed as the result is both the Tag and the Message; an exception
    /// passed as the result is also the ExceptionObject.
    /// </summary>
    [Serializable]
    public class OperationResult
    {
        public OperationResult()
        {
        }

        public OperationResult(OperationStatusTypes operationStatus)
        {
            OperationStatus = operationStatus;
        }

        public OperationResult(OperationStatusTypes operationStatus, string message)
        {
            OperationStatus = operationStatus;
            Message = message;
            Tag = message;
        }

        public OperationResult(OperationStatusTypes operationStatus, object tag)
        {
            OperationStatus = operationStatus;
            Tag = tag;
            Message = tag as string;
            if (tag is Exception exception)
            {
                ExceptionObject = exception;
                Message = exception.Message;
            }
        }

        public OperationResult(OperationStatusTypes operationStatus, object tag, Exception exception)
            : this(operationStatus, tag)
        {
            ExceptionObject = exception;
            if (exception != null && Message == null)
            {
                Message = exception.Message;
            }
        }

        public OperationResult(OperationStatusTypes operationStatus, object tag, object secondaryObject)
            : this(operationStatus, tag)
        {
            SecondaryObject = secondaryObject;
        }

        /// <summary>A new Success result with no tag and no message.</summary>
        public static OperationResult SuccessWithNoMessage
        {
            get { return new OperationResult(OperationStatusTypes.Success); }
        }

        public OperationStatusTypes OperationStatus { get; set; }

        public object Tag { get; set; }

        public object SecondaryObject { get; set; }

        public string Message { get; set; }

        public Exception ExceptionObject { get; set; }
    }
}
