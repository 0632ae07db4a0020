/*
 * Serializable data contract that pairs search content with the row it belongs to, identified by
 * both a unique id and an index, each kept as a string.
 */
using System.Runtime.Serialization;
using System;

namespace torneTo.Web.UI.Models
{
    [Serializable]
    [DataContract(Name = "SearchDisplayModel", Namespace = "")]
    public class SearchDisplayModel
    {
        [DataMember(Name = "SearchContent")]
        public string SearchContent { get; set; }
        [DataMember(Name = "AssociatedRowUniqueId")]
        public string AssociatedRowUniqueId { get; set; }
        [DataMember(Name = "AssociatedRowIndex")]
        public string AssociatedRowIndex { get; set; }

    }
}
