/*
 * Per-project settings record for the MongoDB collection named by MongoCollectionName, also
 * exchanged by data contract. Id is the document key through BsonId. Project and collection
 * identity sit beside ApiName and the ModelVersions list, which starts null.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Alice
{
    [Serializable]
    [DataContract(Name = "CopilotAdminSettingsStandalone", Namespace = "")]
    public class CopilotAdminSettingsStandalone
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

        [DataMember(Name = "apiName")]
        public string ApiName { get; set; }

        [DataMember(Name = "modelVersions")]
        public List<string> ModelVersions { get; set; }


        /// <summary>
        /// Static, so neither serializer writes it. It returns a constant equal to the class name.
        /// </summary>
        public static string MongoCollectionName
        {
            get
            {
                return "CopilotAdminSettingsStandalone";
            }
        }
    }
}
