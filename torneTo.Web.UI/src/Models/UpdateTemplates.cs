/*
 * Data contract pairing a template identifier with its title and name. It is serialized with an
 * empty XML namespace and holds no logic.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    [Serializable]
    [DataContract(Name = "UpdateTemplates", Namespace = "")]
    public class UpdateTemplates
    {
        [DataMember(Name = "TemplateId")]
        public string TemplateId { get; set; }

        [DataMember(Name = "Title")]
        public string Title { get; set; }

        [DataMember(Name = "TemplateName")]
        public string TemplateName { get; set; }
    }
}
