/*
 * Top-level document template. It holds work item mappings as SmartDocsTemplateItem nodes, an
 * alternate link type, a template GUID string, the root work item, numbering settings, a ghost
 * link flag, and property and display property collections.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "template", Namespace = "")]
    [System.Serializable]
    public class SmartDocsTemplate
    {
        [DataMember(Name = "wiMappings")]
        public List<SmartDocsTemplateItem> WIMappings { get; set; }

        [DataMember(Name = "alternateLinkType")]
        public string AlternateLinkType { get; set; }

        [DataMember(Name = "templateGuid")]
        public string TemplateGuid { get; set; }

        /// <summary>
        /// This collection and displayProps start empty when the template is built in code, so
        /// callers can add to them without a null check. A payload missing either member leaves it
        /// null after deserialization.
        /// </summary>
        [DataMember(Name = "props")]
        public SmartDocspropCollection props { get; set; } = new SmartDocspropCollection();

        [DataMember(Name = "displayProps")]
        public SmartDocDisplayPropsCollection displayProps { get; set; } = new SmartDocDisplayPropsCollection();

        [DataMember(Name = "rootWI")]
        public string RootWI { get; set; }

        [DataMember(Name = "numbering")]
        public Numbering Numbering { get; set; }

        [DataMember(Name = "isGhostLink")]
        public bool isGhostLink { get; set; }

        [DataMember(Name = "displayPropsNumbering")]
        public Numbering displayPropsNumbering { get; set; }
    }
}
