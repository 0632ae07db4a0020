/*
 * Maps a document in the FileContents collection that holds a file's raw bytes under its own Guid
 * key, which File and FileChangeset reference through FileContentId.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace Integration.Mongo.SourceControl
{
  public class FileContent
  {
    internal static String COLLECTION_NAME = "FileContents";

    [BsonId]
    public Guid FileContentId { get; set; }

    [BsonElement("timestamp")]
    public DateTime Timestamp { get; set; }

    [BsonElement("projectId")]
    public Guid ProjectId { get; set; }

    [BsonElement("contents")]
    public Byte[] Contents { get; set; }

    [BsonElement("date")]
    public DateTime Date { get; set; }
  }
}
