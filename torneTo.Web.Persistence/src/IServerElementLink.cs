using System;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Linked work items details.
    /// </summary>
    public interface IServerElementLink
    {
        /// <summary>
        /// Gets the added date of the link in local time.
        /// </summary>
        DateTime AddedDate { get; }

        /// <summary>
        /// Gets the added date of the link in UTC..
        /// </summary>
        DateTime AddedDateUtc { get; }

        /// <summary>
        /// Gets the removed date of the link in local time.
        /// </summary>
        DateTime RemovedDate { get; }

        /// <summary>
        /// Gets the added date of the link in UTC.
        /// </summary>
        DateTime RemovedDateUTc { get; }

        /// <summary>
        /// Gets the id of the source work item.
        /// </summary>
        int SourceId { get; }

        /// <summary>
        /// Gets the id of the target work item.
        /// </summary>
        int TargetId { get; }

        /// <summary>
        /// Gets the value indicating the link is new or not.
        /// </summary>
        bool IsNew { get; }

        /// <summary>
        /// Gets the link name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the user credential info of added user.
        /// </summary>
        string AddedBy { get; }

        /// <summary>
        /// Gets the user credential info of removed user.
        /// </summary>
        string RemovedBy { get; }

        /// <summary>
        /// Gets the comments added on link
        /// </summary>
        string Comment { get; }
    }
}
