/*
 * Stores each document version's user-defined properties as one MongoDB document whose _id is the
 * version's Guid. The controller opens the collection once in its constructor, and reads, upserts
 * and deletes all match on that same _id, so a version has at most one properties document.
 */
using System;
using Integration.Mongo.Utility;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;

namespace Integration.Mongo.ArtifactProperties
{
    /// <summary>
    /// The user defined properties of one document version.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class DocumentProperties
    {
        internal static string COLLECTION_NAME = "DocumentProperties";

        [BsonId]
        public Guid DocumentIdentification { get; set; }

        [BsonElement("docProperties")]
        public DocumentPropertyModelCollection DocProperties { get; set; }
    }

    public class DocumentPropertiesController
    {
        private readonly IMongoCollection<DocumentProperties> mProperties;

        public DocumentPropertiesController()
        {
            mProperties = MongoUtility.GetDatabase().GetCollection<DocumentProperties>(DocumentProperties.COLLECTION_NAME);
        }

        public DocumentProperties GetDocumentProperties(Guid documentId)
        {
            // Null when no properties were ever stored for this version.
            return mProperties.Find(p => p.DocumentIdentification == documentId).FirstOrDefault();
        }

        public bool UpdateDocumentProperties(DocumentProperties documentProperties)
        {
            // Upsert: an existing document with this id is replaced whole, otherwise a new one is
            // inserted. The result only says whether the server acknowledged the write, not
            // whether anything changed.
            return mProperties.ReplaceOne(p => p.DocumentIdentification == documentProperties.DocumentIdentification, documentProperties, new ReplaceOptions { IsUpsert = true }).IsAcknowledged;
        }

        public bool DeletePropertiesFromMongo(Guid documentId)
        {
            // False when no document had this id, so a second delete of the same version returns
            // false.
            return mProperties.DeleteOne(p => p.DocumentIdentification == documentId).DeletedCount > 0;
        }
    }
}
