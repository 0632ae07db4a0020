using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.RequirementToolKit.Models
{
    /// <summary>
    /// List of WorkItemComparisonResult.
    /// </summary>
    [CollectionDataContract(Namespace = "", Name = "WorkItemComparisonResultCollection")]
    public class WorkItemComparisonResultCollection : List<WorkItemComparisonResult>
    { }
}
