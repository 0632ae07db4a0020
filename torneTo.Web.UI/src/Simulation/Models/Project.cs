/*
 * Data contracts for a project, with its id, name and URI, and for a list of projects serialized
 * as projectCollection.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace torneTo.Web.UI.Simulation.Models
{
    [DataContract(Name = "project", Namespace = "")]
    public class Project
    {
        [DataMember(Name = "id")]
        public int Id;

        [DataMember(Name = "name")]
        public string Name;

        [DataMember(Name = "projecturi")]
        public Uri ProjectUri;
    }

    /// <summary>
    /// Because the class inherits List&lt;Project&gt;, the collection contract serializes the items
    /// directly, with no wrapper property.
    /// </summary>
    [CollectionDataContract(Name = "projectCollection", Namespace = "")]
    public class ProjectCollection : System.Collections.Generic.List<Project>
    {

    }
}
