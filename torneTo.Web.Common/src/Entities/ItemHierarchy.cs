using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities
{
    /// <summary>
    /// Defines the <see cref="ItemHierarchy" />.
    /// </summary>
    [DataContract(Name = "ItemHierarchy", Namespace = "")]
    public class ItemHierarchy
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [DataMember(Name = "id")]
        public int id { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        [DataMember(Name = "title")]
        public string title { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        [DataMember(Name = "path")]
        public string path { get; set; }

        /// <summary>
        /// Gets or sets the parentId.
        /// </summary>
        [DataMember(Name = "parentId")]
        public int parentId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether hasChildren.
        /// </summary>
        [DataMember(Name = "hasChildren")]
        public bool hasChildren { get; set; }

        /// <summary>
        /// Gets or sets the children.
        /// </summary>
        [DataMember(Name = "children")]
        public List<ItemHierarchy> children { get; set; }

        /// <summary>
        /// Gets or sets the itemType.
        /// </summary>
        [DataMember(Name = "itemType")]
        public string itemType { get; set; }
    }
}
