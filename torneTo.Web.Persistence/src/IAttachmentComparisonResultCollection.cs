using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Read-only list of IAttachmentComparisonResult by position.
    /// </summary>
    public interface IAttachmentComparisonResultCollection : IReadOnlyList<IAttachmentComparisonResult>
    {
    }
}
