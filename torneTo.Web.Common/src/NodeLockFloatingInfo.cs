/*
 * MongoDB document for a floating node-lock record keyed by a Guid and stored under lowercase
 * element names. It comes with a data-contract list type for passing several records together.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.Runtime.Serialization;
    using MongoDB.Bson.Serialization.Attributes;

    [Serializable]
    [DataContract(Name = "NodeLockFloatingInfo", Namespace = "")]
    public class NodeLockFloatingInfo
    {
        [BsonId]
        public Guid UniqueId { get; set; }

        [BsonElement("encryptedkey")]
        public string EncryptedKey { get; set; }

        [BsonElement("username")]
        public string UserName { get; set; }

        [BsonElement("userinstances")]
        public int UserInstances { get; set; }

        [BsonElement("lastaccessdatetime")]
        public DateTime LastAccessDateTime { get; set; }

        /// <summary>
        /// Name of the MongoDB collection holding these records; being static, it is not stored as
        /// a document field.
        /// </summary>
        public static string COLLECTION_NAME = "NodeLockFloatingInfo";
    }

    [CollectionDataContract(Name = "NodeLockFloatingInfoCollection", Namespace = "")]
    public class NodeLockFloatingInfoCollection : System.Collections.Generic.List<NodeLockFloatingInfo>
    {
    }
}
