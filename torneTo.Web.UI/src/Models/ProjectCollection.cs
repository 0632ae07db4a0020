/*
 * A list of Project serialized as a collection contract named projectCollection.
 */
using System.Collections.Generic;
using System.Web;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    [CollectionDataContract(Name = "projectCollection", Namespace = "")]
    public class ProjectCollection : List<Project>
    {

    }
}
