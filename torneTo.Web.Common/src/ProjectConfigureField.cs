/*
 * Stores a project's field configuration as nested fields, their values and name/value pairs,
 * mapped for MongoDB storage as well as for data-contract exchange.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Stored elements with no matching member, including _id, are skipped on read because the
    /// class declares no id member.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ProjectConfigureField
    {
        [BsonElement("projectId")]
        public Guid ProjectId { get; set; }
        [DataMember(Name = "projectName")]
        public string? ProjectName
        {
            get;set;
        }
        [DataMember(Name = "collectionName")]
        public string? CollectionName
        {
            get; set;
        }
        [DataMember(Name = "collectionId")]
        public string? CollectionId
        {
            get; set;
        }
        [DataMember(Name = "listConfigureFieldRefValues")]
        public List<ConfigureParameterField>? ListConfigureFieldRefValues
        {
            get; set;
        }
        [DataMember(Name = "customData")]
        public string? CustomData
        {
            get;set;
        }
        
    }
}
