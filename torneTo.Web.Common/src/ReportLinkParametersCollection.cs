using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web.Services;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Represents the Collection of Report link parameters.
    /// </summary>
    [CollectionDataContract(Name = "ReportLinkParametersCollection", Namespace = "")]
    [Serializable]
    public class ReportLinkParametersCollection : List<GetLinkParameters>
    {
    }
}
