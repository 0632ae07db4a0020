/*
 * Per-project custom instruction record for a MongoDB collection, also carried by data contract.
 * It pairs project and collection identity and a User with the settings Temperature, OutputLength,
 * Language and Model. It also holds the instruction text, its details, a Component and a Code
 * string. Id is the document key through BsonId.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Alice
{
    [Serializable]
    [DataContract(Name = "CopilotCustomInstructions", Namespace = "")]
    public class CopilotCustomInstructions
    {

        [DataMember(Name = "id")]
        [BsonId]
        public Guid Id { get; set; }

        [DataMember(Name = "projectId")]
        public string ProjectId { get; set; }

        [DataMember(Name = "projectName")]
        public string ProjectName { get; set; }

        [DataMember(Name = "collectionName")]
        public string CollectionName { get; set; }

        [DataMember(Name = "collectionId")]
        public string CollectionId { get; set; }

        [DataMember(Name = "user")]
        public TfsUserInfo User { get; set; }

        /// <summary>
        /// A double with no initializer, so an unset record carries 0.
        /// </summary>
        [DataMember(Name = "temperature")]
        public double Temperature { get; set; }
        
        /// <summary>
        /// OutputLength is held as a string, not a number.
        /// </summary>
        [DataMember(Name = "outputLength")]
        public string OutputLength { get; set; }
        
        [DataMember(Name = "language")]
        public string Language { get; set; }

        [DataMember(Name = "instructions")]
        public string Instructions { get; set; }

        [DataMember(Name = "instructionsDetails")]
        public string InstructionsDetails { get; set; }


        [DataMember(Name = "component")]
        public CopilotComponent Component { get; set; }
        
        [DataMember(Name = "model")]
        public string Model { get; set; }

        [DataMember(Name = "code")]
        public string Code { get; set; }

        /// <summary>
        /// Static, so it is not serialized. It names the MongoDB collection and equals the class
        /// name.
        /// </summary>
        public static string MongoCollectionName
        {
            get
            {
                return "CopilotCustomInstructions";
            }
        }
    }
}
