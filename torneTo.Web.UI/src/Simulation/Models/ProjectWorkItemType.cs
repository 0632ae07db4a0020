/*
 * Data contract that maps a file type to its default work item type, using camel-case member
 * names.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Simulation.Models
{
    [Serializable, DataContract(Name = "projectWorkItemType", Namespace = "")]
    public class ProjectWorkItemType
    {
        [DataMember(Name = "fileType")]
        public string FileType { get; set; }

        [DataMember(Name = "defaultWorkItemType")]
        public string DefaultWorkItemType { get; set; }
    }
}
