/*
 * Data contract for one link type: its display name, reference name, numeric id, kind, direction
 * and the name of its opposite link, each serialized under the name given in its DataMember
 * attribute.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Carries both Serializable and DataContract, so runtime serialization and the data contract
    /// serializer can both handle it.
    /// </summary>
    [Serializable()]
    [DataContract(Name = "LinkTypeInfo", Namespace = "")]
    public class LinkTypeInfo
    {
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "ReferenceName")]
        public string ReferenceName { get; set; }

        [DataMember(Name = "Id")]
        public int Id { get; set; }

        [DataMember(Name = "LinkType")]
        public string LinkType { get; set; }

        [DataMember(Name = "IsForwardLink")]
        public bool IsForwardLink { get; set; }

        [DataMember(Name = "OppositeLinkName")]
        public string OppositeLinkName { get; set; }
    }

}
