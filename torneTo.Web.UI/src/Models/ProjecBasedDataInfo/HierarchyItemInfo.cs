/*
 * Serializable tree node whose data-contract names differ from its property names: title and path
 * are written as text and value, and parentId as parentid. This matches the member names of
 * AreaIterationItemInfo.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models.ProjecBasedDataInfo
{
    [Serializable]
    [DataContract(Name = "HierarchyItemInfo", Namespace = "")]
    public class HierarchyItemInfo
    {
        [DataMember(Name = "id")]
        public int id { get; set; }

        [DataMember(Name = "text")]
        public string title { get; set; }

        [DataMember(Name = "value")]
        public string path { get; set; }

        [DataMember(Name = "parentid")]
        public int parentId { get; set; }

        [DataMember(Name = "hasChildren")]
        public bool hasChildren { get; set; }

        [DataMember(Name = "children")]
        public List<HierarchyItemInfo> children { get; set; }

        /// <summary>
        /// itemType is the only member with no counterpart in AreaIterationItemInfo.
        /// </summary>
        [DataMember(Name = "itemType")]
        public string itemType { get; set; }
    }
}
