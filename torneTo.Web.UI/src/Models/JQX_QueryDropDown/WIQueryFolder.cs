/*
 * Data-contract query folder that nests SubFolders and holds its Queries, with id serialized under
 * the name "Id". hasChildren has no DataMember attribute, so it stays out of the contract.
 */
using System.Runtime.Serialization;
using torneTo.Web.UI.Models.JQX_QueryDropDown;

namespace torneTo.Web.UI.Models.JQX_QueryDropDown
{
    [DataContract(Name = "WIQueryFolder", Namespace = "")]
    public class WIQueryFolder
    {
        [DataMember(Name = "Name")]
        public string Name { get; set; }
        [DataMember(Name = "Id")]
        public string id { get; set; }
        [DataMember(Name = "SubFolders")]
        public WIQueryFolderCollection SubFolders { get; set; }
        [DataMember(Name = "Queries")]
        public WIQueryItemCollection Queries { get; set; }
        public bool hasChildren { get; set; }
    }
}
