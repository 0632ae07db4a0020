/*
 * MongoDB document for a stored license, holding a Guid id, a sequence number, the encrypted key
 * and the list of user names.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using MongoDB.Bson.Serialization.Attributes;

    [Serializable]
    [DataContract(Name = "NodeLockLicenseFile", Namespace = "")]
    public class NodeLockLicenseFile
    {
        [BsonId]
        public Guid UniqueId { get; set; }

        [BsonElement("sequenceid")]
        public int SequenceId
        {
            get;
            set;
        }


        /// <summary>
        /// Stored under the element name "encrptedkey" exactly as written, so existing documents
        /// are read only while this name matches.
        /// </summary>
        [BsonElement("encrptedkey")]
        public string EncryptedKey { get; set; }

        [BsonElement("userlist")]
        public List<string> UserList { get; set; }

        public static string COLLECTION_NAME = "NodeLockLicenseFile";
    }
}
