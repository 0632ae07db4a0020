using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// Represents jqxTreeNodeView in project node.
    /// </summary>
    [Serializable]
    [DataContract(Name = "JqxProjectNode", Namespace = "")]
    public class JqxProjectNode
    {
        /// <summary>
        /// Gets or sets ID.
        /// </summary>
        [DataMember(Name = "id")]
        public string id { get; set; }

        /// <summary>
        /// Gets or sets label.
        /// </summary>
        [DataMember(Name = "label")]
        public string label { get; set; }

        /// <summary>
        /// Gets or sets value.
        /// </summary>
        [DataMember(Name = "value")]
        public string value { get; set; }

        /// <summary>
        /// Gets or sets items.
        /// </summary>
        [DataMember(Name = "items")]
        public List<JqxProjectNode> items { get; set; }
    }

    //// JqxProjectNode collection Or List object;

    /// <summary>
    /// Represents List object of type JqxProjectNode.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "JqxProjectNodeCollection", Namespace = "")]
    public class JqxProjectNodeCollection : List<JqxProjectNode>
    {
    }
}
