/*
 * Tree item serialized under the contract name ItemInfo. It keeps id and parentid as strings
 * rather than integers, uses an isFolder flag to separate folders from leaf entries, and carries a
 * component name and file type for each entry.
 */
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models.ProjecBasedDataInfo
{
    [DataContract(Name = "ItemInfo", Namespace = "")]
    public class JQXItemInfoReuseBaseline
    {
        [DataMember(Name = "id")]
        public string id { get; set; }

        [DataMember(Name = "text")]
        public string text { get; set; }

        [DataMember(Name = "value")]
        public string value { get; set; }

        [DataMember(Name = "parentid")]
        public string parentid { get; set; }

        [DataMember(Name = "isFolder")]
        public bool isFolder { get; set; }

        [DataMember(Name = "componentName")]
        public string componentName { get; set; }

        [DataMember(Name = "fileType")]
        public string fileType { get; set; }
    }
}
