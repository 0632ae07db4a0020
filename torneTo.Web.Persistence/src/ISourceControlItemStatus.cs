using System;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Represent the all supported statuses of a file
    /// </summary>
    public interface ISourceControlItemStatus 
    {
        /// <summary>
        /// Different possible cases.
        /// <para>CheckedIn - Indicates whether the item is checkedIn in source control.</para>
        /// <para>CheckedOut - Indicates whether the item is checkedOut in source control.</para>
        /// <para>CheckedOutToOther - Indicates whether the item is checkedOut by another user.</para>
        /// <para>None - Indicates that the status is not meaningful.</para>
        /// </summary>
        ItemStatuses ItemStatus { get; }

        /// <summary>
        /// Get the user name of checked out file.
        /// </summary>
        string CheckedOutBy { get; }

        /// <summary>
        /// Get the last checked-in date.
        /// </summary>
        DateTime LastCheckedInDate { get; }

        /// <summary>
        /// Refreshes the status of the item if applicable.
        /// </summary>
        /// <returns>Returns response of web api</returns>
        OperationResult Refresh();

        /// <summary>
        /// Gets a value indicating whether this instance is latest version or not.
        /// </summary>
        bool IsLatest { get; }
    }
}
