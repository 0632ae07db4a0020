/*
 * Data contract for a project, exposing its id, name, URI and process template name as public
 * fields serialized under lowercase member names.
 */
using System;
using System.Web;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    [Serializable()]
    [DataContract(Name = "project", Namespace = "")]
    public class Project
    {
        [DataMember(Name = "id")]
        public Int32 Id;

        [DataMember(Name = "name")]
        public String Name;

        [DataMember(Name = "projecturi")]
        public Uri ProjectUri;

        [DataMember(Name = "processtemplatename")]
        public string ProcessTemplateName;
    }
}
