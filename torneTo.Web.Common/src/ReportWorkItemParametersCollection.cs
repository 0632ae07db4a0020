using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web.Services;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Represents the Collection of Report work item parameters.
    /// </summary>
    [CollectionDataContract(Name = "ReportWorkItemParametersCollection", Namespace = "")]
    [Serializable]
    public class ReportWorkItemParametersCollection : List<GetWorkItemParameters>
    {
    }
}
