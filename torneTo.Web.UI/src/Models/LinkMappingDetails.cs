using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    /// <summary>A link type of the project with the names of its two ends.</summary>
    [DataContract(Name = "LinkMappingDetails", Namespace = "")]
    public class LinkMappingDetails
    {
        [DataMember(Name = "ReferenceName")]
        public string ReferenceName { get; set; }

        [DataMember(Name = "ForwardName")]
        public string ForwardName { get; set; }

        [DataMember(Name = "ReverseName")]
        public string ReverseName { get; set; }
    }
}
