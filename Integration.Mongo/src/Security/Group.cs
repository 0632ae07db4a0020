/*
 * Defines the MongoDB document shape for a security group, plus a list type for groups. The BSON
 * attributes fix the stored field names, while the data contract attributes control serialization
 * under their own names, such as "Groups" for a single Group. Both classes only hold data and have
 * no behaviour.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace Integration.Mongo.Security
{
    [Serializable]
    [DataContract(Name = "Groups")]
    public class Group
    {
        internal static string COLLECTION_NAME = "Groups";

        /// <summary>
        /// Mapped to the document's _id field, so each group's Guid must be unique within its
        /// collection.
        /// </summary>
        [BsonId]
        public Guid Id { get; set; }

        [BsonElement("name")]
        public string Name { get; set; }

        [BsonElement("description")]
        public string Description { get; set; }

        [BsonElement("association")]
        public GroupAssociation Association { get; set; }

        [BsonElement("associationId")]
        public Guid AssociationId { get; set; }

        [BsonElement("isDefaultGroup")]
        public bool IsDefaultGroup { get; set; }

        [BsonElement("isAdminGroup")]
        public bool IsAdminGroup { get; set; }

        [BsonElement("isAadGroup")]
        public bool IsAadGroup { get; set; }

        [BsonElement("memberGroups")]
        public torneTo.Web.Common.GuidCollection MemberGroups { get; set; }

        [BsonElement("permissions")]
        public torneTo.Web.Common.PermissionCollection Permissions { get; set; }

        [BsonElement("memberTfsUsers")]
        public torneTo.Web.Common.GuidCollection MemberTfsUsers { get; set; }

        [BsonElement("memberTfsGroups")]
        public torneTo.Web.Common.GuidCollection MemberTfsGroups { get; set; }

        [BsonElement("fileVersion")]
        public string FileVersion { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "GroupCollection")]
    public class GroupCollection : List<Group>
    {
        public GroupCollection() : base() { }
    }
}
