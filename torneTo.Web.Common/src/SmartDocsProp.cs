/*
 * String triples of name, value and reference name, with a list form. SmartDocsTemplate and
 * SmartDocsTemplateItem hold these lists as their props.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "SmartDocsProp", Namespace = "")]
    [KnownType(typeof(SmartDocsProp))]
    [System.Serializable]
    public class SmartDocsProp
    {
        [DataMember(Name = "name")]
        public string name { get; set; }

        [DataMember(Name = "value")]
        public string value { get; set; }

        [DataMember(Name = "referenceName")]
        public string referenceName { get; set; }
    }

    /// <summary>
    /// The contract name keeps the lowercase p of the class name, smartDocspropCollection, and
    /// clients must match it exactly.
    /// </summary>
    [CollectionDataContract(Name = "smartDocspropCollection", Namespace = "")]
    [System.Serializable]
    public class SmartDocspropCollection : List<SmartDocsProp>
    { }
}
