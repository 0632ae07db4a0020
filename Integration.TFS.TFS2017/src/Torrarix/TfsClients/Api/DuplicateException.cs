using System;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Raised when an item that already exists is added again, e.g. a link a work item already has.
    /// </summary>
    [Serializable]
    public class DuplicateException : Exception
    {
        public DuplicateException(string message) : base(message) { }
    }
}
