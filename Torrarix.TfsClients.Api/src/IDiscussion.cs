using System;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents description of a comments associated with a WorkItem.
    /// </summary>
    public interface IDiscussion
    {
        /// <summary>
        /// Gets the ID (Name, User ID, etc) of the person who created the attachment.
        /// </summary>
        string AddedBy { get; }

        /// <summary>
        /// Gets the comment in this discussion entry.
        /// </summary>
        string Comment { get; }

        /// <summary>
        /// Gets the date/time of the creation of this file attachment.
        /// </summary>
        DateTime AddDate { get; }

    }
}
