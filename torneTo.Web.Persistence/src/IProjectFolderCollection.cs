using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Read-only list of IProjectFolder by position.
    /// </summary>
    public interface IProjectFolderCollection : IReadOnlyList<IProjectFolder>
    {
    }
}
