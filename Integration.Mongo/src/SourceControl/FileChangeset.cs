/*
 * Maps a document in the FileChangesets collection that ties a file, through FileId, to a
 * FileContentId, with a sequence number, comments, a change type and the id of who changed it.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace Integration.Mongo.SourceControl
{
  public class FileChangeset
  {
    internal static String COLLECTION_NAME = "FileChangesets";

    [BsonId]
    public Guid FileChangesetId { get; set; }

    /// <summary>
    /// An Int32 sequence number, distinct from the Guid FileChangesetId that is the document's key.
    /// </summary>
    [BsonElement("changesetSequenceId")]
    public Int32 ChangesetSequenceId { get; set; }

    [BsonElement("timestamp")]
    public DateTime Timestamp { get; set; }

    [BsonElement("projectId")]
    public Guid ProjectId { get; set; }

    [BsonElement("fileContentId")]
    public Guid FileContentId { get; set; }
    
    [BsonElement("fileId")]
    public Guid FileId { get; set; }

    [BsonElement("date")]
    public DateTime Date { get; set; }

    [BsonElement("name")]
    public String Name { get; set; }

    [BsonElement("comments")]
    public String Comments { get; set; }

    [BsonElement("changeType")]
    public Int32 ChangeType { get; set; }
    
    [BsonElement("changedBy")]
    public Guid ChangedBy { get; set; }
  }
}
