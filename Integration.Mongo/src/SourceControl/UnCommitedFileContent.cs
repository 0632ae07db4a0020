/*
 * Maps one stored document that holds a file's uncommitted byte contents. It is keyed by its own
 * Guid and tagged with the Guids of the project, user and file it belongs to.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.IdGenerators;

namespace Integration.Mongo.SourceControl
{
    public class UnCommitedFileContent
    {
        internal static string COLLECTION_NAME = "UnCommitedFileContent";

        [BsonId]
        public Guid UnCommitedFileContentContentId { get; set; }

        [BsonElement("timestamp")]
        public DateTime Timestamp { get; set; }

        [BsonElement("projectId")]
        public Guid ProjectId { get; set; }

        [BsonElement("userId")]
        public Guid UserId { get; set; }

        [BsonElement("fileId")]
        public Guid FileId { get; set; }

        /// <summary>
        /// Stored as a BSON binary value holding the raw file bytes.
        /// </summary>
        [BsonElement("contents")]
        public byte[] Contents { get; set; }

        [BsonElement("date")]
        public DateTime Date { get; set; }

        public UnCommitedFileContent() { }


    }
}
