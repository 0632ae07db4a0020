using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.RequirementToolKit.Models
{
    /// <summary>
    /// List of LinkComparisonResultViewCollection.
    /// </summary>
    [CollectionDataContract(Namespace = "", Name = "LinkComparisonResultViewCollection")]
    [Serializable]
    public class LinkComparisonResultViewCollection : List<LinkComparisonResultView>
    { }
}
