using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Read-only list of IWorkItemInfo by position.
    /// </summary>
    public interface IWorkItemInfoCollection : IReadOnlyList<IWorkItemInfo>
    {
    }
}
