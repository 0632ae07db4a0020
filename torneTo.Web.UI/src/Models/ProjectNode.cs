/*
 * Data contract for a node that can be flagged as a project or a team. It carries ids, name, URI,
 * description, collection guid and process template name, plus a team member count and Git and
 * default-team flags.
 */
using System;
using System.Web;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    [Serializable()]
    [DataContract(Name = "projectNode", Namespace = "")]
    public class ProjectNode
    {
        [DataMember(Name = "id")]
        public string id { get; set; }

        [DataMember(Name = "name")]
        public String Name { get; set; }

        [DataMember(Name = "projecturi")]
        public String ProjectUri { get; set; }

        [DataMember(Name = "description")]
        public String Description { get; set; }

        [DataMember(Name = "collectionguid")]
        public Guid CollectionGuid { get; set; }

        /// <summary>
        /// This property has no DataMember attribute, so data contract serialization omits
        /// hasChildren.
        /// </summary>
        public bool hasChildren { get; set; }

        /// <summary>
        /// Unlike its neighbours this is a public field, but its DataMember attribute still
        /// serializes it.
        /// </summary>
        [DataMember(Name = "processtemplatename")]
        public string ProcessTemplateName;

        [DataMember(Name = "isTeam")]
        public bool IsTeam { get; set; }

        [DataMember(Name = "isProject")]
        public bool IsProject { get; set; }

        [DataMember(Name = "teamMemberCount")]
        public int TeamMemberCount { get; set; }

        [DataMember(Name = "isGit")]
        public bool IsGit { get; set; }

        [DataMember(Name = "projectId")]
        public string ProjectId { get; set; }

        [DataMember(Name = "isDefaultTeam")]
        public bool IsDefaultTeam { get; set; }
    }
}
