using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// Represents Project WorkItemType object.
    /// </summary>
    [Serializable]
    [DataContract(Name = "projectWorkItemType", Namespace = "")]
    public class ProjectWorkItemType
    {
        /// <summary>
        /// Gets or sets work item file type.
        /// </summary>
        [DataMember(Name = "fileType")]
        public string FileType { get; set; }

        /// <summary>
        /// Gets or sets default type for selected file type.
        /// </summary>
        [DataMember(Name = "defaultWorkItemType")]
        public string DefaultWorkItemType { get; set; }
    }

    /// <summary>
    /// Holds Collection of type ProjectWorkItemType.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "projectWorkItemTypeCollection", Namespace = "")]
    public class ProjectWorkItemTypeCollection : List<ProjectWorkItemType>
    {
    }
}
