using System;
using System.Collections.Generic;
using Integration.Mongo.Utility;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using torneTo.Web.Common;
using torneTo.Web.Common.Mongo;

namespace Integration.Mongo.MongoMeta
{
    /// <summary>
    /// Keeps MetaFile documents (a file's id, project, deleted flag and model) in one collection.
    /// T is the MetaFile type when adding, and the bare model type when updating the model.
    /// </summary>
    public class MongoMetaController<T>
    {
        private readonly IMongoCollection<BsonDocument> mCollection;
        private readonly BsonClassMap mMetaFileMap;

        public MongoMetaController(string collectionName)
        {
            mCollection = MongoUtility.GetDatabase().GetCollection<BsonDocument>(collectionName);
            mMetaFileMap = BsonClassMap.LookupClassMap(typeof(MetaFile<T>));
        }

        /// <summary>
        /// Inserts the meta file; with replaceExisting a stored one with the same id is replaced. Tag: true once stored,
        /// as the resource copy reads it.
        /// </summary>
        public OperationResult AddMetaFile(T metaFile, bool replaceExisting)
        {
            return MongoUtility.Run(() =>
            {
                BsonDocument document = metaFile.ToBsonDocument();
                if (replaceExisting)
                {
                    mCollection.ReplaceOne(new BsonDocument(Element("FileId"), document[Element("FileId")]), document, new ReplaceOptions { IsUpsert = true });
                }
                else
                {
                    mCollection.InsertOne(document);
                }
                return new OperationResult(OperationStatusTypes.Success, true);
            });
        }

        public OperationResult GetMetaFile(Guid projectId, Guid fileId)
        {
            return MongoUtility.Run(() =>
            {
                BsonDocument document = mCollection.Find(Key(projectId, fileId)).FirstOrDefault();
                return document == null ? new OperationResult(OperationStatusTypes.Failed, "Meta file not found.")
                    : new OperationResult(OperationStatusTypes.Success, BsonSerializer.Deserialize<T>(document));
            });
        }

        /// <summary>
        /// Replaces the model of the project's meta file; a given filter must match it too.
        /// </summary>
        public OperationResult UpdateMetaFile(Guid projectId, Guid fileId, T meta, FilterDefinition<T> filter)
        {
            return MongoUtility.Run(() =>
            {
                BsonDocument query = Key(projectId, fileId);
                if (filter != null)
                {
                    query = new BsonDocument("$and", new BsonArray { query, filter.Render(new RenderArgs<T>(BsonSerializer.SerializerRegistry.GetSerializer<T>(), BsonSerializer.SerializerRegistry)) });
                }
                UpdateResult result = mCollection.UpdateOne(query, new BsonDocument("$set", new BsonDocument(Element("MetaModel"), ToBsonValue(meta))));
                return result.MatchedCount > 0 ? new OperationResult(OperationStatusTypes.Success) : new OperationResult(OperationStatusTypes.Failed, "Meta file not found.");
            });
        }

        /// <summary>
        /// Marks the files deleted, or removes them when isSoftDelete is false.
        /// </summary>
        public OperationResult DeleteMetaFile(Guid projectId, List<Guid> fileIds, bool isSoftDelete)
        {
            return MongoUtility.Run(() =>
            {
                var ids = new BsonArray();
                foreach (Guid fileId in fileIds)
                {
                    ids.Add(ToBsonValue(fileId));
                }
                var query = new BsonDocument { { Element("FileId"), new BsonDocument("$in", ids) }, { Element("ProjectId"), ToBsonValue(projectId) } };
                if (isSoftDelete)
                {
                    mCollection.UpdateMany(query, new BsonDocument("$set", new BsonDocument(Element("isDeleted"), true)));
                }
                else
                {
                    mCollection.DeleteMany(query);
                }
                return new OperationResult(OperationStatusTypes.Success);
            });
        }

        private BsonDocument Key(Guid projectId, Guid fileId)
        {
            return new BsonDocument { { Element("FileId"), ToBsonValue(fileId) }, { Element("ProjectId"), ToBsonValue(projectId) } };
        }

        private string Element(string memberName)
        {
            return mMetaFileMap.GetMemberMap(memberName).ElementName;
        }

        /// <summary>
        /// The value as the registered serializers write it (Guids in their legacy form).
        /// </summary>
        private static BsonValue ToBsonValue<TValue>(TValue value)
        {
            var document = new BsonDocument();
            using (var writer = new BsonDocumentWriter(document))
            {
                writer.WriteStartDocument();
                writer.WriteName("v");
                BsonSerializer.Serialize(writer, value);
                writer.WriteEndDocument();
            }
            return document["v"];
        }

    }
}
