/*
 * Holds the position and type metadata of one document node, for data contract clients and for
 * MongoDB storage through the Bson attributes. Nodes nest through Children. Each node also records
 * its place through parent id, parent path, index, parent index and level, and its type through
 * type, type GUID, link type and reference name. SmartDocsMetaInfoCollection is the list form that
 * the indent and remove results return.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;


namespace torneTo.Web.Common
{
    [DataContract(Name = "SmartDocsMetaInfo ", Namespace = "")]
    [Serializable]
    public class SmartDocsMetaInfo

    {
        /// <summary>
        /// MongoDB stores this as the document _id, and data contract clients see it as mongoId.
        /// </summary>
        [BsonId]
        [DataMember(Name = "mongoId")]
        public Guid MongoId { get; set; }
        [DataMember(Name = "uniqueid")]        
        public string UniqueId { get; set; }
        [DataMember(Name = "id")]
        public int Id { get; set; }
        [DataMember(Name = "parentid")]
        public int ParentId { get; set; }
        [DataMember(Name = "parentpath")]
        public string ParentPath { get; set; }
        [DataMember(Name = "index")]
        public int Index { get; set; }
        [DataMember(Name = "parentindex")]
        public int ParentIndex { get; set; }
        [DataMember(Name = "children")]
        public List<SmartDocsMetaInfo> Children { get; set; }
        /// <summary>
        /// The wire name is identstring, not indentstring as on SmartDocsSection, so payloads for
        /// this type must use that spelling.
        /// </summary>
        [DataMember(Name = "identstring")]
        public string IndentString { get; set; }
        [DataMember(Name = "level")]
        public int Level { get; set; }
        [DataMember(Name = "parenttypepath")]
        public string ParentTypePath { get; set; }
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "linktype")]
        public string LinkType { get; set; }

        [DataMember(Name = "typeguid")]
        public string TypeGuid { get; set; }

        [DataMember(Name = "refName")]
        public string RefName { get; set; }

        [DataMember(Name = "revisionId")]
        public int RevisionId { get; set; }

        [DataMember(Name = "updateId")]
        public int UpdateId { get; set; }

        [DataMember(Name = "isGhostLink")]
        public bool IsGhostLink { get; set; }

        [DataMember(Name = "isWiTypeChange")]
        public bool IsWiTypeChange { get; set; }


        /// <summary>
        /// Starts as true when an instance is built in code. DataContractSerializer does not run
        /// initializers, so a payload without this member gives false.
        /// </summary>
        [DataMember(Name = "workItemTypeExistInTemplate")]
        public bool WorkItemTypeExistInTemplate { get; set; } = true;


        /// <summary>
        /// BsonIgnore keeps this out of MongoDB storage, but it is still sent to data contract
        /// clients.
        /// </summary>
        [BsonIgnore]
        [DataMember(Name = "changedWorkItemTypeId")]
        public int ChangedWorkItemTypeId { get; set; }
    }

    /// <summary>
    /// Adds only a contract name to List&lt;SmartDocsMetaInfo&gt;, so the list serializes as
    /// smartDocsMetaInfoCollection.
    /// </summary>
    [CollectionDataContract(Name = "smartDocsMetaInfoCollection", Namespace = "")]
    [Serializable]
    public class SmartDocsMetaInfoCollection : List<SmartDocsMetaInfo>
    { }

    /// <summary>
    /// A plain pair of a type's text and its GUID string, with no serialization attributes.
    /// </summary>
    public class SmartDocsWITypeModel
    {
        public string TypeText { get; set; }
        public string TypeGuid { get; set; }
    }
}
