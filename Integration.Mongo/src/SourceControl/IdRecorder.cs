/*
 * Maps a document in the IdRecorders collection that stores one Int64 ChangesetId under a Guid
 * key.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace Integration.Mongo.SourceControl
{
  public class IdRecorder
  {
    internal static String COLLECTION_NAME = "IdRecorders";

    [BsonId]
    public Guid RecorderId { get; set; }

    [BsonElement("changesetId")]
    public Int64 ChangesetId { get; set; }
  }
}
