/*
 * Serializable tree node holding an id, title, path, parent id and child list, with contract names
 * equal to the property names and an empty namespace.
 */
namespace torneTo.Web.Services {
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract(Name = "ItemInfo", Namespace = "")]
    public class ItemInfo {

        [DataMember(Name = "id")]
        public int id { get; set; }

        [DataMember(Name = "title")]
        public string title { get; set; }

        [DataMember(Name = "path")]
        public string path { get; set; }

        [DataMember(Name = "parentId")]
        public int parentId { get; set; }

        /// <summary>
        /// Set independently of children; nothing here keeps the two in step.
        /// </summary>
        [DataMember(Name = "hasChildren")]
        public bool hasChildren { get; set; }

        [DataMember(Name = "children")]
        public List<ItemInfo> children { get; set; }
    }
}
