using System;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Defines an interface for a element discussion
    /// </summary>
    public interface IServerElementDiscussion
    {
        /// <summary>
        /// User name of the creator of this discussion item
        /// </summary>
        string AddedBy { get; }

        /// <summary>
        /// The comment of this discussion item. Note - this can contain HTML / XML markup coming from the data store
        /// </summary>
        string Comment { get; }

        /// <summary>
        /// Date of creation of this discussion item (local time)
        /// </summary>
        DateTime AddDate { get; }
    }
}
