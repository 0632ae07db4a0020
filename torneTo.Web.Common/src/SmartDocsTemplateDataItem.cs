/*
 * Extends the template item with a template type, color code and icon. It nests further data items
 * in dataItemLinks, which is a separate list from the inherited links collection.
 * DataTemplateLinkInfo is an unrelated holder for a default link, a list of child links and
 * alternative links.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "SmartDocsTemplateDataItem", Namespace = "")]
    [Serializable]
    [KnownType(typeof(SmartDocsTemplateDataItem))]
    public class SmartDocsTemplateDataItem : SmartDocsTemplateItem
    {
        [DataMember(Name = "templateType")]
        public string TemplateType { get; set; }

        [DataMember(Name = "colorCode")]
        public string ColorCode { get; set; }

        [DataMember(Name = "icon")]
        public string icon { get; set; }

        [DataMember(Name = "dataItemLinks")]
        public List<SmartDocsTemplateDataItem> dataItemLinks { get; set; }
    }

    [DataContract(Name = "DataTemplateLinkInfo", Namespace = "")]
    [Serializable]
    [KnownType(typeof(DataTemplateLinkInfo))]
    public class DataTemplateLinkInfo
    {
        [DataMember(Name = "defaultLink")]
        public string defaultLink { get; set; }

        [DataMember(Name = "childLinks")]
        public List<string> childLinks { get; set; }

        /// <summary>
        /// Despite the plural name, this is a single string, not a list like childLinks.
        /// </summary>
        [DataMember(Name = "alternativeLinks")]
        public string alternativeLinks { get; set; }
    }
}
