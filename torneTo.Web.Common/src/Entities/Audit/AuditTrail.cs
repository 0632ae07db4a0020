/*
 * Audit document keyed by collection. CollectionId is the MongoDB document key through BsonId, so
 * each collection has at most one document, and AuditTrailInfoList holds all its entries.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace torneTo.Web.Common.Entities.Audit
{
    [Serializable]
    [DataContract(Name = "auditTrail", Namespace = "")]
    public class AuditTrail
    {
        [DataMember(Name = "auditTrailInfoList")]
        public List<AuditTrailInfo> AuditTrailInfoList { get; set; }

        [BsonId]
        [DataMember(Name = "collectionId")]
        public Guid CollectionId { get; set; }

        /// <summary>
        /// A const, so callers compile its value in; it names the MongoDB collection.
        /// </summary>
        public const string COLLECTION_NAME = "AuditTrail";
    }
}
