using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Read-only list of IRevisionInfo by position.
    /// </summary>
    public interface IRevisionInfoCollection : IReadOnlyList<IRevisionInfo>
    {
    }
}
