/*
 * Stores a SmartDocs template for one package, along with the id of the user who last changed it
 * and the UTC time of that change.
 */
using System;
using System.Runtime.Serialization;

using MongoDB.Bson.Serialization.Attributes;
using torneTo.Web.Common.Entities;


namespace torneTo.Web.Common.Entities.RevisionLink
{
    [Serializable]
    [DataContract(Namespace = "", Name = "revVersionPackageTemplate")]
    public class RevVersionPackageTemplate
    {
        public static string COLLECTION_NAME = "RevVersionPackageTemplate";

        /// <summary>
        /// PackageId is the MongoDB document id, so each package id has at most one stored
        /// template.
        /// </summary>
        [BsonId]
        [DataMember(Name = "packageId")]
        public string PackageId { get; set; }

        [DataMember(Name = "template")]
        public SmartDocsTemplate Template { get; set; }

        [DataMember(Name = "lastUpdatedByUserId")]
        public Guid LastUpdatedByUserId { get; set; }

        [DataMember(Name = "lastUpdateDateUtc")]
        public System.DateTime LastUpdateDateUtc { get; set; }

    }
}
