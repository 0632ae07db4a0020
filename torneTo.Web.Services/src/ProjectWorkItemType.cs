using System.Runtime.Serialization;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Service Data Contract to exchange the details of Teamproject, its file extensions and corresponding default work item type
    /// </summary>
    [DataContract(Name = "projectWorkItemType", Namespace = "")]
    public class ProjectWorkItemType
    {
        /// <summary>
        /// file type - extensions 
        /// </summary>
        [DataMember(Name = "fileType")]
        public string FileType { get; set; }

        /// <summary>
        /// Default Work Item type
        /// </summary>
        [DataMember(Name = "defaultWorkItemType")]
        public string DefaultWorkItemType { get; set; }
    }
}
