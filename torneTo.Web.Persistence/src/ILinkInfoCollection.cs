using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Read-only list of ILinkInfo by position.
    /// </summary>
    public interface ILinkInfoCollection : IReadOnlyList<ILinkInfo>
    {
    }
}
