/*
 * Describes one template node: the work item type it maps to, its label, link types, child nodes
 * in links, and property, display property and inherited parent property collections. It also
 * holds flags for recursion, ghost links and preferring default props over inherited ones. The
 * KnownType entries let a SmartDocsTemplateDataItem stand where this type is declared, such as in
 * links or SmartDocsTemplate.WIMappings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace torneTo.Web.Common
{
    [DataContract(Name = "SmartDocsTemplateItem", Namespace = "")]
    [KnownType(typeof(SmartDocsTemplateItem))]
    [KnownType(typeof(SmartDocsTemplateDataItem))]
    [System.Serializable]
    public class SmartDocsTemplateItem
    {
        /// <summary>
        /// Leaves every property at its default, so all collections are null until assigned.
        /// </summary>
        public SmartDocsTemplateItem()
        {

        }
        /// <summary>
        /// Shallow copy of all fourteen properties declared on this class. The lists linkTypes,
        /// links and props are shared by reference, so adding to one on the copy also changes obj.
        /// A null obj throws NullReferenceException. A SmartDocsTemplateDataItem argument still
        /// yields a plain SmartDocsTemplateItem without TemplateType, ColorCode, icon or
        /// dataItemLinks.
        /// </summary>
        public SmartDocsTemplateItem(SmartDocsTemplateItem obj)
        {
            isRecursive = obj.isRecursive;
            label = obj.label;
            linkTypes = obj.linkTypes;
            links = obj.links;
            props = obj.props;
            wiType = obj.wiType;
            wiTypeGuid = obj.wiTypeGuid;
            displayProps = obj.displayProps;
            displayPropsNumbering = obj.displayPropsNumbering;
            isGhostLink = obj.isGhostLink;
            refName = obj.refName;
            inheritParentItemPropsCollection = obj.inheritParentItemPropsCollection;
            isInheritParentWiProp = obj.isInheritParentWiProp;
            preferDefaultPropOverInheritParentWiProp = obj.preferDefaultPropOverInheritParentWiProp;
        }
        [DataMember(Name = "isRecursive")]
        public bool isRecursive { get; set; }

        [DataMember(Name = "label")]
        public string label { get; set; }

        [DataMember(Name = "linkTypes")]
        public List<string> linkTypes { get; set; }

        [DataMember(Name = "links")]
        public SmartDocsTemplateItemCollection links { get; set; }

        [DataMember(Name = "props")]
        public SmartDocspropCollection props { get; set; }

        [DataMember(Name = "displayProps")]
        public SmartDocDisplayPropsCollection displayProps { get; set; }

        [DataMember(Name = "inheritParentItemPropsCollection")]
        public SmartDocDisplayPropsCollection inheritParentItemPropsCollection { get; set; }

        [DataMember(Name = "displayPropsNumbering")]
        public Numbering displayPropsNumbering { get; set; }

        [DataMember(Name = "wiType")]
        public string wiType { get; set; }

        [DataMember(Name = "wiTypeGuid")]
        public string wiTypeGuid { get; set; }

        [DataMember(Name = "isGhostLink")]
        public bool isGhostLink { get; set; }

        [DataMember(Name = "refName")]
        public string refName { get; set; }

        [DataMember(Name = "isInheritParentWiProp")]
        public bool isInheritParentWiProp { get; set; }

        [DataMember(Name = "preferDefaultPropOverInheritParentWiProp")]
        public bool preferDefaultPropOverInheritParentWiProp { get; set; }
    }

    /// <summary>
    /// List form used for links, so child nodes may also be SmartDocsTemplateDataItem instances.
    /// </summary>
    [CollectionDataContract(Name = "SmartDocsTemplateItemCollection", Namespace = "")]
    [System.Serializable]
    public class SmartDocsTemplateItemCollection : List<SmartDocsTemplateItem>
    { }
}
