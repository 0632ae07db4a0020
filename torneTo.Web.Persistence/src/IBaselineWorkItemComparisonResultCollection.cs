using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Read-only list of IBaselineWorkItemComparisonResult by position.
    /// </summary>
    public interface IBaselineWorkItemComparisonResultCollection : IReadOnlyList<IBaselineWorkItemComparisonResult>
    {
    }
}
