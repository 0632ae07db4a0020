using System.Collections.Generic;

namespace torneTo.Web.Common
{
    /// <summary>
    /// The work items of a Word import.
    /// </summary>
    public class WorkItemMetaInfoCollection : List<WorkItemMetaInfo>
    {
    }
}
