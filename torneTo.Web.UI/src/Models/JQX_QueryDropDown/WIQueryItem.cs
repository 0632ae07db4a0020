/*
 * Data-contract query entry with Name, id (serialized as "Id") and QueryText. hasChildren always
 * reads false, ignores assignments and is not a data member.
 */
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models.JQX_QueryDropDown
{
    [DataContract(Name = "WIQueryItem", Namespace = "")]
    public class WIQueryItem
    {
        [DataMember(Name = "Name")]
        public string Name { get; set; }
        [DataMember(Name = "Id")]
        public string id { get; set; }
        [DataMember(Name = "QueryText")]
        public string QueryText { get; set; }
        public bool hasChildren { get { return false; } set { } }
    }
}
