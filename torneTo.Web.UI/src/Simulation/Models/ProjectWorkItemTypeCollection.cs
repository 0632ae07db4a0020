/*
 * Serializable list of ProjectWorkItemType entries, serialized under the name
 * projectWorkItemTypeCollection.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Simulation.Models
{
    [Serializable, CollectionDataContract(Name = "projectWorkItemTypeCollection", Namespace = "")]
    public class ProjectWorkItemTypeCollection : System.Collections.Generic.List<ProjectWorkItemType>
    {

    }
}
