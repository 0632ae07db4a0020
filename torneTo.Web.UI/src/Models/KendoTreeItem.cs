using System;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// Represents model object for KendoTreeItem
    /// </summary>
    [Serializable]
    [DataContract(Name = "KendoTreeItem ", Namespace = "")]
    public class KendoTreeItem
    {
        /// <summary>
        /// Represents id of tree item.
        /// </summary>
        [DataMember(Name = "id")]
        public string id { get; set; }

        /// <summary>
        /// Represents text of tree item.
        /// </summary>
        [DataMember(Name = "text")]
        public string text { get; set; }

        /// <summary>
        /// Represents a flag to find whether particular tree item is folder or not.
        /// </summary>
        [DataMember(Name = "IsFolder")]
        public bool IsFolder { get; set; }

        /// <summary>
        /// Represents a flag to find whether particular tree item has any children or not.
        /// </summary>
        [DataMember(Name = "hasChildren")]
        public bool hasChildren { get; set; }

        /// <summary>
        /// Represents a sprte css class of tree item.
        /// </summary>
        [DataMember(Name = "spriteCssClass")]
        public string spriteCssClass { get; set; }
    }
}
