/*
 * Maps a document in the Files collection to properties named by their BSON elements, and copies a
 * file record into a new unparented one through Clone.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace Integration.Mongo.SourceControl
{
  /// <summary>
  /// Stored elements with no matching property are skipped on read instead of failing
  /// deserialization.
  /// </summary>
  [BsonIgnoreExtraElements]
  public class File : ICloneable
  {
    internal static String COLLECTION_NAME = "Files";

    [BsonId]
    public Guid FileId { get; set; }

    [BsonElement("timestamp")]
    public DateTime Timestamp { get; set; }

    [BsonElement("projectId")]
    public Guid ProjectId { get; set; }

    [BsonElement("parentFolderId")]
    public Guid ParentFolderId { get; set; }

    [BsonElement("name")]
    public String Name { get; set; }

    [BsonElement("isRoot")]
    public Boolean IsRoot { get; set; }

    [BsonElement("currentChangesetId")]
    public Guid CurrentChangesetId { get; set; }

    [BsonElement("fileContentId")]
    public Guid FileContentId { get; set; }

    [BsonElement("description")]
    public String Description { get; set; }

    [BsonElement("tags")]
    public String Tags { get; set; }

    [BsonElement("template")]
    public String Template { get; set; }

    [BsonElement("isDeleted")]
    public Boolean IsDeleted { get; set; }


    /// <summary>
    /// The copy gets a new FileId, an empty ParentFolderId and the current UTC time, but keeps
    /// FileContentId and CurrentChangesetId, so both records point at the same content and
    /// changeset ids.
    /// </summary>
    public Object Clone()
    {
      return new File()
      {
        CurrentChangesetId = this.CurrentChangesetId,
        FileContentId = this.FileContentId,
        FileId = Guid.NewGuid(),
        IsDeleted = this.IsDeleted,
        IsRoot = this.IsRoot,
        Name = this.Name,
        ParentFolderId = Guid.Empty,
        ProjectId = this.ProjectId,
        Timestamp = DateTime.UtcNow,
        Description = this.Description,
        Tags = this.Tags,
        Template = this.Template
      };
    }
  }
}
