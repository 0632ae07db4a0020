using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using System.Runtime.Serialization;


namespace torneTo.Web.Common
{
    /// <summary>
    /// Permission state for one feature id; saved in the "Permissions" collection through BSON
    /// element names and exchanged through contract names.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Permissions")]
    public class Permission
    {
        internal static string COLLECTION_NAME = "Permissions";

        /// <summary>
        /// BsonId makes this the document key; Id carries no DataMember, so it is left out of
        /// contract data.
        /// </summary>
        [BsonId]
        public System.Guid Id { get; set; }

        [DataMember(Name = "featureId")]
        [BsonElement("featureId")]
        public string FeatureId { get; set; }


        [DataMember(Name = "state")]
        [BsonElement("state")]
        public PermissionState State { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "PermissionCollection")]
    public class PermissionCollection : List<Permission>
    {

    }

    /// <summary>
    /// A permission together with whether it comes from inheritance; the type name keeps the
    /// spelling "Persmission".
    /// </summary>
    [Serializable]
    [DataContract(Name = "EffectivePersmission ", Namespace = "")]
    public class EffectivePersmission
    {
        [DataMember(Name = "permission")]
        public Permission Permission { get; set; }

        [DataMember(Name = "isInherited")]
        public bool IsInherited { get; set; }
    }

    /// <summary>
    /// Default feature setup, read as JSON by way of JsonProperty names, not contract attributes.
    /// </summary>
    [Serializable]
    public class RightManagementDefaultFeatures
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("modulesGroups")]
        public List<ModulesGroup> ModulesGroups { get; set; }

        [JsonProperty("tfsGroupCollection")]
        public List<TfsGroup> TfsGroupCollection { get; set; }
    }

    /// <summary>
    /// Joins the default features with the effective permissions for a user or group.
    /// </summary>
    [Serializable]
    [DataContract(Name = "RightManagementFeaturesAndPermissions ", Namespace = "")]
    public class RightManagementFeaturesAndPermissions
    {
        [DataMember(Name = "rightManagementDefaultFeatures")]
        public RightManagementDefaultFeatures RightManagementDefaultFeatures { get; set; }

        [DataMember(Name = "effectivePersmission")]
        public EffectivePersmission[] EffectivePersmission { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "TfsGroupCollection")]
    public class TfsGroupCollection : List<TfsGroup>
    {

    }

    [Serializable]
    [CollectionDataContract(Name = "GuidCollection")]
    public class GuidCollection : List<Guid>
    {

    }

    /// <summary>
    /// A group and its links to other groups, its permissions and, only for AAD groups, its member
    /// groups and users.
    /// </summary>
    [Serializable]
    [DataContract(Name = "TfsGroup")]
    public class TfsGroup
    {
        [DataMember(Name = "name")]
        public String Name { get; set; }

        /// <summary>
        /// The member name is spelled "decription", and existing data uses that spelling.
        /// </summary>
        [DataMember(Name = "decription")]
        public string Description { get; set; }

        [DataMember(Name = "association")]
        public GroupAssociation Association { get; set; }

        [DataMember(Name = "projectGuid")]
        public Guid ProjectGuid { get; set; }

        /// <summary>
        /// Gets or sets the group guid.
        /// </summary>
        [DataMember(Name = "groupGuid")]
        public Guid GroupGuid { get; set; }

        /// <summary>
        /// Gets or sets whether the group is an admin group.
        /// </summary>
        [DataMember(Name = "isAdminGroup")]
        public Boolean IsAdminGroup { get; set; }

        /// <summary>
        /// Gets or sets whether the group is an AAD group.
        /// </summary>
        [DataMember(Name = "isAadGroup")]
        public Boolean IsAadGroup { get; set; }

        /// <summary>
        /// Gets or sets whether the group is a team group.
        /// </summary>
        [DataMember(Name = "isTeamGroup")]
        public Boolean IsTeamGroup { get; set; }

        /// <summary>
        /// Gets or sets the childern of group.
        /// </summary>
        [DataMember(Name = "children")]
        public TfsGroupCollection Children { get; set; }

        /// <summary>
        /// Gets or sets the groups in which this group is memeber of.
        /// </summary>
        [DataMember(Name = "memberOfGroups")]
        public TfsGroupCollection MemberOfGroups { get; set; }

        /// <summary>
        /// Gets or sets the groups in which this group is memeber of.
        /// Note only use for AAD Groups
        /// </summary>
        [DataMember(Name = "memberTfsGroups")]
        public GuidCollection MemberTfsGroups { get; set; }

        /// <summary>
        /// Gets or sets the users that are members of this group.
        /// Note only use for AAD Groups
        /// </summary>
        [DataMember(Name = "memberTfsUsers")]
        public List<TfsUserInfo> MemberTfsUsers { get; set; }

        /// <summary>
        /// Gets or sets the permissions
        /// </summary>
        [DataMember(Name = "modulesGroups")]
        public List<ModulesGroup> ModulesGroups { get; set; }
    }
}
