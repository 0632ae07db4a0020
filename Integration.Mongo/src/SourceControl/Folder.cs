/*
 * Maps a document in the Folders collection, whose ParentFolderId links folders to a parent within
 * a project, and copies a folder through Clone.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace Integration.Mongo.SourceControl
{
  public class Folder : ICloneable
  {
    internal static String COLLECTION_NAME = "Folders";

    [BsonId]
    public Guid FolderId { get; set; }

    [BsonElement("timestamp")]
    public DateTime Timestamp { get; set; }

    [BsonElement("parentFolderId")]
    public Guid ParentFolderId { get; set; }

    [BsonElement("projectId")]
    public Guid ProjectId { get; set; }

    [BsonElement("name")]
    public String Name { get; set; }

    [BsonElement("isRoot")]
    public Boolean IsRoot { get; set; }

    [BsonElement("isDeleted")]
    public Boolean IsDeleted { get; set; }

    [BsonElement("description")]
    public String Description { get; set; }

    [BsonElement("tags")]
    public String Tags { get; set; }

    [BsonElement("createdDate")]
    public DateTime CreatedDate { get; set; }

    [BsonElement("createdBy")]
    public Guid CreatedBy { get; set; }

    /// <summary>
    /// Only the name, flags and project are carried over; the copy gets a new FolderId, an empty
    /// ParentFolderId and the current UTC time, while Description, Tags, CreatedDate and CreatedBy
    /// keep their defaults of null, null, DateTime.MinValue and Guid.Empty.
    /// </summary>
    public Object Clone()
    {
      return new Folder()
      {
        FolderId = Guid.NewGuid(),
        Name = this.Name,
        IsDeleted = this.IsDeleted,
        IsRoot = this.IsRoot,
        ParentFolderId = Guid.Empty,
        ProjectId = this.ProjectId,
        Timestamp = DateTime.UtcNow,
      };
    }
  }
}
