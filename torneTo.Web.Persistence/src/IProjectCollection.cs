using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Read-only list of IProject by position.
    /// </summary>
    public interface IProjectCollection : IReadOnlyList<IProject>
    {
    }
}
