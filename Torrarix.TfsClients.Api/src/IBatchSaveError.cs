using System;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// An error returned by the WorkItemStore while saving a WorkItem collection.
    /// </summary>
    public interface IBatchSaveError
    {
        /// <summary>
        /// Gets the exception that contains the details of the error.
        /// </summary>
        Exception Exception { get; }


        /// <summary>
        /// Gets the WorkItem associated with the error.
        /// </summary>
        IWorkItem WorkItem { get; }
    }
}
