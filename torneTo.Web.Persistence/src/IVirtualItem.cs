using torneTo.Web.Common;

namespace torneTo.Web.Persistence {
    /// <summary>
    /// Base contract shared by virtual files and folders. Status reuses the ItemStatuses values,
    /// and CheckedOutBy names the user who currently has the item checked out. ServerPath and
    /// LocalPath give the item's location on the server and on the local machine respectively.
    /// </summary>
    public interface IVirtualItem {
        /// <summary>
        /// Gets the name of virtual item.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the serevr path of virtual item.
        /// </summary>
        string ServerPath { get; }

        /// <summary>
        /// Gets the local path of virtual item.
        /// </summary>
        string LocalPath { get; }

        /// <summary>
        /// Gets the status of the item.
        /// </summary>
        ItemStatuses Status { get; }

        /// <summary>
        /// Gets the user name who currently CheckedOut the file.
        /// </summary>
        string CheckedOutBy { get; }
    }
}
