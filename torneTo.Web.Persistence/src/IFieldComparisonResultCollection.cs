using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Read-only list of IFieldComparisonResult by position.
    /// </summary>
    public interface IFieldComparisonResultCollection : IReadOnlyList<IFieldComparisonResult>
    {
    }
}
