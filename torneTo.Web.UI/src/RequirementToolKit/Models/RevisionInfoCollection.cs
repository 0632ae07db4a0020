using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.RequirementToolKit.Models
{
    /// <summary>
    /// Revision Information Collection.
    /// </summary>
    [CollectionDataContract(Namespace = "", Name = "RevisionInfoCollection")]
    public class RevisionInfoCollection : List<RevisionInfo>
    { }
}
