using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    /// <summary>One folder or file of a folder tree as the jqx tree reads it (flat, linked by parentid).</summary>
    [DataContract(Name = "JQXTreeItemInfoForFoldersAndFilesCollection", Namespace = "")]
    public class JQXTreeItemInfoForFoldersAndFilesCollection
    {
        [DataMember(Name = "id")] public string id { get; set; }
        [DataMember(Name = "parentid")] public string parentid { get; set; }
        [DataMember(Name = "text")] public string text { get; set; }
        [DataMember(Name = "value")] public string value { get; set; }
        [DataMember(Name = "fullname")] public string fullname { get; set; }
        [DataMember(Name = "icon")] public string icon { get; set; }
    }
}
