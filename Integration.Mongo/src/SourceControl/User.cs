/*
 * Maps a stored user document, keyed by a Guid in its _id field, with the user's identifier,
 * account name and display name kept as strings.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.IdGenerators;

namespace Integration.Mongo.SourceControl
{
    public class User
    {
        internal static string COLLECTION_NAME = "Users";

        [BsonId]
        public Guid UserUniqueId { get; set; }

        [BsonElement("timestamp")]
        public DateTime Timestamp { get; set; }

        [BsonElement("userIdentifier")]
        public string UserIdentifier { get; set; }

        [BsonElement("accountName")]
        public string AccountName { get; set; }

        [BsonElement("displayName")]
        public string DisplayName { get; set; }



        /// <summary>
        /// The parameterless constructor lets the driver create an instance before it fills in the
        /// properties.
        /// </summary>
        public User() { }

    }
}
