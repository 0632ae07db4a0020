using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Read-only list of ILinkComparisonResult by position.
    /// </summary>
    public interface ILinkComparisonResultCollection : IReadOnlyList<ILinkComparisonResult>
    {
    }
}
