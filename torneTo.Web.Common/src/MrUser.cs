/*
 * A user kept in MongoDB with its Guid as the document id, its credentials and the fields of a
 * sign-in block; stored fields this class lacks are skipped on read.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;
    using MongoDB.Bson.Serialization.Attributes;

    /// <summary>A user registered with the program itself (not through the server), kept in MongoDB.</summary>
    [Serializable]
    [BsonIgnoreExtraElements]
    public class MrUser
    {
        /// <summary>
        /// BsonId maps Id to the document's _id, which MongoDB keeps unique within a collection.
        /// </summary>
        [BsonId]
        public Guid Id { get; set; }
        public string AccountName { get; set; }
        public string DomainName { get; set; }
        public string Password { get; set; }
        public List<string> AllPasswords { get; set; }
        public EnumEncryptionMethods EncryptionMethod { get; set; }
        public DateTime CredentialsResetDate { get; set; }
        public DateTime BlockingDateTime { get; set; }
        public int BlockingDuration { get; set; }
    }
}
