namespace torneTo.Web.Common.Mongo
{
    using System;
    using System.Collections.Generic;
    using MongoDB.Bson.Serialization.Attributes;

    /// <summary>
    /// The meta data of a file kept in MongoDB: where the file belongs (collection, project, team),
    /// whether it is deleted, and its model (metaModel), under the element names the searches ask for
    /// ("fileId", "teamId", "metaModel.…"); the document's own _id is the store's.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class MetaFile<T>
    {
        [BsonElement("fileId")]
        public Guid FileId { get; set; }
        [BsonElement("collectionId")]
        public Guid CollectionId { get; set; }
        [BsonElement("collectionName")]
        public string CollectionName { get; set; }
        [BsonElement("projectId")]
        public Guid ProjectId { get; set; }
        [BsonElement("projectName")]
        public string ProjectName { get; set; }
        [BsonElement("teamId")]
        public Guid TeamId { get; set; }
        [BsonElement("teamName")]
        public string TeamName { get; set; }
        public bool isDeleted { get; set; }
        [BsonElement("metaModel")]
        public T MetaModel { get; set; }
    }

    /// <summary>A file (or folder) found by a search, with where it lives and who made and changed it.</summary>
    public class ArtifactInfo
    {
        public string Name { get; set; }
        public Guid FileId { get; set; }
        public string FileType { get; set; }
        public string Path { get; set; }
        public string FileIcon { get; set; }
        public Guid CollectionId { get; set; }
        public string CollectionName { get; set; }
        public Guid ProjectId { get; set; }
        public string ProjectName { get; set; }
        public Guid TeamId { get; set; }
        public string TeamName { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedDateString { get; set; }
        public string CreatedByAccountName { get; set; }
        public string CreatedByDisplayName { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public string LastModifiedDateString { get; set; }
        public string LastModifiedBy { get; set; }
        public string LastModifiedDisplayName { get; set; }
        public string WorkItemUpdateId { get; set; }
        public string WorkItemRevisionId { get; set; }
        public ArtifactsInfoCollection Children { get; set; }
    }

    public class ArtifactsInfoCollection : List<ArtifactInfo>
    {
    }
}
