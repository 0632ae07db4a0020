/*
 * A read model of one link to a version package, with its naming, its lock and audit data, and the
 * link's type and propagation type. It also holds comments and the file record that represents the
 * package's structure. Id is the MongoDB document id.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    [Serializable]
    [DataContract(Namespace = "", Name = "revVersionPackageLinkInfo")]
    public class RevVersionPackageLinkInfo
    {
        [BsonId]
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "collectionId")]
        public string CollectionId { get; set; }

        [DataMember(Name = "versionPackageName")]
        public string VersionPackageName { get; set; }

        [DataMember(Name = "folder")]
        public string Folder { get; set; }

        [DataMember(Name = "template")]
        public string Template { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Tags is a list here, while the file and folder records store tags as one string.
        /// </summary>
        [DataMember(Name = "tags")]
        public List<string> Tags { get; set; }

        [DataMember(Name = "locked")]
        public bool Locked { get; set; }

        [DataMember(Name = "addedBy")]
        public string AddedBy { get; set; }

        [DataMember(Name = "addedDateUtc")]
        public System.DateTime AddedDateUtc { get; set; }

        [DataMember(Name = "lastUpdatedBy")]
        public string LastUpdatedBy { get; set; }

        [DataMember(Name = "linkType")]
        public string LinkType { get; set; }

        /// <summary>
        /// Tells how a change is passed along this link. Its allowed values come from
        /// RevPropagationType.
        /// </summary>
        [DataMember(Name = "propagationType")]
        public RevPropagationType PropagationType { get; set; }

        [DataMember(Name = "lastUpdateDateUtc")]
        public System.DateTime LastUpdateDateUtc { get; set; }

        [DataMember(Name = "comments")]

        public List<LinkCommentInfo> Comments { get; set; }

        /// <summary>
        /// Holds a whole file record, not just its id, so the structure travels with the link info.
        /// </summary>
        [DataMember(Name = "packageStructure")]
        public RevVersionPackageFile PackageStructure { get; set; }


    }
}
