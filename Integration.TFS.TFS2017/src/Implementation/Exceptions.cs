using System;

namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// Raised when a batch save of work items fails as a whole, before per-item results exist.
    /// </summary>
    [Serializable]
    public class BatchSaveException : Exception
    {
        public BatchSaveException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Raised when a field or query argument is refused by the work item store.
    /// </summary>
    [Serializable]
    public class InvalidArgumentException : ArgumentException
    {
        public InvalidArgumentException(string message, Exception innerException) : base(message, innerException) { }
    }
}
