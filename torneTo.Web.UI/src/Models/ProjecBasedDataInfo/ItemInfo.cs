/*
 * Data contract for one node in a tree of titled items addressed by path, serialized with
 * lowercase member names; each node holds its parent id and may carry its child nodes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models.ProjecBasedDataInfo
{
    [DataContract(Name = "ItemInfo", Namespace = "")]
    public class ItemInfo
    {
        [DataMember(Name = "id")]
        public int id { get; set; }
        [DataMember(Name = "title")]
        public string title { get; set; }
        [DataMember(Name = "path")]
        public string path { get; set; }
        [DataMember(Name = "parentId")]
        public int parentId { get; set; }
        /// <summary>
        /// This is set on its own, so it can be true while children is null or empty.
        /// </summary>
        [DataMember(Name = "hasChildren")]
        public bool hasChildren { get; set; }
        [DataMember(Name = "children")]
        public List<ItemInfo> children { get; set; }
    }
}
