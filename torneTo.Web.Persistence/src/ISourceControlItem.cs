using torneTo.Web.Common;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Base Interface for a source control item.
    /// </summary>
    public interface ISourceControlItem
    {
        /// <summary>
        /// Gets the name of the source control item,
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the server path of the source control item.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ISourceControlItem"/> is file.
        /// </summary>
        bool IsFile { get; }

        /// <summary>
        /// Gets the Description of the item (for file types).
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the tags of the item (for file types).
        /// </summary>
        string Tags { get; }

        /// <summary>
        /// Gets the source control item based on its server path.
        /// </summary>
        /// <param name="serverPath">server path of source control item.</param>
        /// <returns>SC Item details of search server path item</returns>
        ISourceControlItem GetByServerPath(string serverPath);

        /// <summary>
        /// Gets the latest version of the file from source control.
        /// </summary>
        /// <returns>Returns response of web api</returns>
        OperationResult GetLatest();

        /// <summary>
        /// Gets the specific version of the file from source control.
        /// </summary>
        /// <param name="version">file revision number</param>
        /// <returns>Returns response of web api</returns>
        OperationResult GetSpecificVersion(string version);

        /// <summary>
        /// Gets the latest version of the file from source control.
        /// </summary>
        /// <param name="rebuildItems">rebuildItems</param>
        /// <returns>Returns response of web api</returns>
        OperationResult GetLatest(bool rebuildItems);

        /// <summary>
        /// Refreshes the entire hierarchy items with lazy load.
        /// </summary>
        /// <param name="refreshStatus">Refresh the status</param>
        void Refresh(bool refreshStatus);

        /// <summary>
        /// Refreshes the entire hierarchy items with lazy load.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Refreshes the entire hierarchy items with lazy load.
        /// </summary>
        /// <param name="refreshStatus">Refresh the status</param>
        ///<param name="rebuildItems">rebuild sc items based on status</param>
        void Refresh(bool refreshStatus, bool rebuildItems);

    }
}
