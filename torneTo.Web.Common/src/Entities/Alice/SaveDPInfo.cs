/*
 * Saved prompt record for a MongoDB collection, also exchanged by data contract. It holds a prompt
 * name, text and context, then two parallel query slots. Each slot has a query id, value, text,
 * field list and checked flag. Project, collection and user complete the record.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Alice
{
    [Serializable]
    [DataContract(Name = "SaveDPInfo", Namespace = "")]
    public class SaveDPInfo
    {

        /// <summary>
        /// Static, so it is not serialized. It returns the collection name, which equals the class
        /// name.
        /// </summary>
        public static string MongoCollectionName
        {
            get
            {
                return "SaveDPInfo";
            }
        }

        /// <summary>
        /// A const, so its value is compiled into each caller and is never serialized; the string
        /// equals the member name.
        /// </summary>
        public const string DynamicPromptSave = "DynamicPromptSave";

        [DataMember(Name = "id")]
        [BsonId]
        public Guid Id { get; set; }

        /// <summary>
        /// Wire names here mix cases, such as "PromptName", "Querytext1", "fields1" and
        /// "isquery1checked". Data contract names are case-sensitive, so clients must use them
        /// exactly.
        /// </summary>
        [DataMember(Name = "PromptName")]
        public string PromptName { get; set; }

        [DataMember(Name = "Prompt")]
        public string Prompt { get; set; }

        [DataMember(Name = "Context")]
        public string Context { get; set; }

        [DataMember(Name = "Query1")]
        public string Query1 { get; set; }

        [DataMember(Name = "Query2")]
        public string Query2 { get; set; }

        [DataMember(Name = "Query1Value")]
        public string Query1Value { get; set; }

        [DataMember(Name = "Query2Value")]
        public string Query2Value { get; set; }

        [DataMember(Name = "Querytext1")]
        public string Querytext1 { get; set; }

        [DataMember(Name = "Querytext2")]
        public string Querytext2 { get; set; }

        [DataMember(Name = "fields1")]
        public string fields1 { get; set; }

        [DataMember(Name = "fields2")]
        public string fields2 { get; set; }

        [DataMember(Name = "projectId")]
        public string ProjectId { get; set; }

        [DataMember(Name = "projectName")]
        public string ProjectName { get; set; }

        [DataMember(Name = "collectionName")]
        public string CollectionName { get; set; }

        [DataMember(Name = "collectionId")]
        public string CollectionId { get; set; }

        /// <summary>
        /// The checked state is a string, not a bool, so callers compare text.
        /// </summary>
        [DataMember(Name = "isquery1checked")]
        public string isQuery1Checked { get; set; }

        [DataMember(Name = "isquery2checked")]
        public string isQuery2Checked { get; set; }

        /// <summary>
        /// The property is lower-case but its wire name is "UserInfo".
        /// </summary>
        [DataMember(Name = "UserInfo")]
        public TfsUserInfo userInfo { get; set; }
    }
}
