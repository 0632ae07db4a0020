using System;
using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Represents a collection of links on work items.
    /// </summary>
    public interface IServerElementLinkCollection : IDisposable
    {
        /// <summary>
        /// Gets the newly added work item links.
        /// </summary>
        IList<IServerElementLink> AddedWorkItemLinks { get; }

        /// <summary>
        /// Gets the work item links deleted.
        /// </summary>
        IList<IServerElementLink> DeletedWorkItemLinks { get; }

        /// <summary>
        /// Gets the number of links.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the link at specified index.
        /// </summary>
        /// <param name="index">Index of the link.</param>
        /// <returns>Link at the index.</returns>
        IServerElementLink this[int index] { get; }
    }
}
