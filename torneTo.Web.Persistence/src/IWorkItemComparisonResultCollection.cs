using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Read-only list of IWorkItemComparisonResult by position.
    /// </summary>
    public interface IWorkItemComparisonResultCollection : IReadOnlyList<IWorkItemComparisonResult>
    {
    }
}
