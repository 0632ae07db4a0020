/*
 * Stores a tree of named nodes in one MongoDB collection, where each document points to its parent
 * by id and carries a partition id so several trees can share the collection. The constructor
 * registers the driver class maps for the node types and creates a client that every later call of
 * the instance reuses. Each public method validates its arguments, delegates to a private Core or
 * query method and wraps the outcome: writes report through an OperationResult, while reads log
 * failures and fall back to an empty array or null. Top-level nodes have Guid.Empty as their
 * parent id, which is what RootNodes queries.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

using torneTo.Web.Common;

using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

namespace Integration.Mongo.DataTree
{
    public class DataTreeManager
    {
        #region Private Constants

        #region Configurations

        /// <summary>
        /// MongoDB connection string.
        /// </summary>
        private static readonly string MONGODB_CONNECTION_STRING = ConfigurationManager.AppSettings["MongoDB.ConnectionString"] ?? string.Empty;

        /// <summary>
        /// Used by the partition-only constructor; when the appSettings key is absent this literal
        /// database name applies.
        /// </summary>
        private static readonly string DB_NAME = ConfigurationManager.AppSettings["MongoDB.DBName"] ?? "MRtorneTo001";

        #endregion

        #region Locks

        /// <summary>
        /// Locked through string.Intern so that every instance, and any other code locking the same
        /// interned text, shares one monitor for class-map registration.
        /// </summary>
        private static string LOCK_CLASS_MAP = "LOCK_CLASS_MAP";

        #endregion

        #endregion 

        #region Private Members

        /// <summary>
        /// Mongo Client.
        /// </summary>
        private MongoClient mMongoClient;

        /// <summary>
        /// Database Name for Data Tree.
        /// </summary>
        private string mDbName = string.Empty;

        /// <summary>
        /// Mongo Data Tree Partition Id.
        /// </summary>
        private Guid mPartitionId = Guid.Empty;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Takes the connection string and database name from the two configuration fields above.
        /// </summary>
        public DataTreeManager(Guid partitionId) : this(MONGODB_CONNECTION_STRING, DB_NAME, partitionId) { }

        /// <summary>
        /// Registers serialization mappings before creating the client, so the node subtypes are
        /// known to the driver before any insert or read through this instance.
        /// </summary>
        public DataTreeManager(string connectionString, string dataBaseName, Guid partitionId)
        {
            DebugLogger.LogDebug("DataTreeManager.DataTreeManager() - Start");

            

            Utility.MongoUtility.RegisterGuidSerializer();
            // BsonClassMap registration is process-wide, so the check and the registration run
            // under one lock; without it two constructors running at once could both find a type
            // unregistered and both try to register it.
            lock (string.Intern(LOCK_CLASS_MAP))
            {
                if (!BsonClassMap.IsClassMapRegistered(typeof(MongoTreeNode)))
                {
                    BsonClassMap.RegisterClassMap<MongoTreeNode>();
                }

                if (!BsonClassMap.IsClassMapRegistered(typeof(StringMongoTreeNode)))
                {
                    BsonClassMap.RegisterClassMap<StringMongoTreeNode>();
                }

                if (!BsonClassMap.IsClassMapRegistered(typeof(BlobMongoTreeNode)))
                {
                    BsonClassMap.RegisterClassMap<BlobMongoTreeNode>();
                }
            }


            // A failure while building the client, such as a malformed connection string, is
            // logged and rethrown wrapped, so the caller never receives a half-built manager.
            try
            {
                mMongoClient = new MongoClient(connectionString);
                mDbName = dataBaseName;
                mPartitionId = partitionId;
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);

                Exception exception = new Exception("Failed to initialize Data Tree Manager", ex);

                DebugLogger.LogDebug("MongoSourceController.DataTreeManager() - End");

                throw exception;
            }


            DebugLogger.LogDebug("DataTreeManager.DataTreeManager() - End");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a node of the requested kind with a fresh Guid id, the given parent id, this
        /// manager's partition and the current UTC time, inserts it, and returns it in a Success
        /// result. Database errors are not caught here; the public Add methods catch them. A
        /// nodeType outside the three cases inserts nothing and still returns Success with a null
        /// node.
        /// </summary>
        private OperationResult AddNodeCore(Guid parentNodeId, string name, object value, MongoTreeNodeTypes nodeType)
        {
            DebugLogger.LogDebug("DataTreeManager.AddNodeCore() - Start : parentNodeId(" + parentNodeId.ToString() + "), name(" + name + "), nodeType(" + nodeType.ToString() + ")");

            // All node kinds share one collection typed as the base class; subclass instances are
            // written through it.
            var collection = this.mMongoClient.GetDatabase(this.mDbName).GetCollection<MongoTreeNode>(MongoTreeNode.COLLECTION_NAME);

            MongoTreeNode mongoTreeNode = null;

            switch (nodeType)
            {
                case MongoTreeNodeTypes.String:

                    // value.ToString() throws on null, which AddStringNode rules out by rejecting
                    // null or empty values first.
                    var stringTreeNode = new StringMongoTreeNode
                    {
                        Name = name,
                        NodeId = Guid.NewGuid(),
                        NodeType = MongoTreeNodeTypes.String,
                        ParentTreeNodeId = parentNodeId,
                        PartitionId = this.mPartitionId,
                        Timestamp = DateTime.UtcNow,
                        Value = value.ToString()
                    };

                    collection.InsertOne(stringTreeNode);

                    mongoTreeNode = stringTreeNode;
                    break;

                case MongoTreeNodeTypes.Blob:

                    // The cast throws InvalidCastException if value is not a BinaryReader;
                    // AddBlobNode, the only caller passing Blob, always supplies one.
                    var binaryReader = (BinaryReader)value;
                    // Rewinding stores the whole stream regardless of how far the caller had read:
                    // a 10-byte stream at position 4 is reset to 0 and all 10 bytes are read.
                    // Setting Position on a stream that cannot seek throws NotSupportedException,
                    // and the caller's reader is left at the end.
                    binaryReader.BaseStream.Position = 0;
                    var buffer = binaryReader.ReadBytes((Int32)binaryReader.BaseStream.Length);


                    var blobTreeNode = new BlobMongoTreeNode
                    {
                        Name = name,
                        NodeId = Guid.NewGuid(),
                        NodeType = MongoTreeNodeTypes.String,
                        ParentTreeNodeId = parentNodeId,
                        PartitionId = this.mPartitionId,
                        Timestamp = DateTime.UtcNow,
                        Value = buffer
                    };

                    collection.InsertOne(blobTreeNode);

                    mongoTreeNode = blobTreeNode;
                    break;

                case MongoTreeNodeTypes.Node:

                    // MongoTreeNode's setter discards the NodeType assigned below; its getter
                    // always yields Node, and that is what gets stored and later drives
                    // UpdateNodeCore's switch.
                    var treeNode = new MongoTreeNode
                    {
                        Name = name,
                        NodeId = Guid.NewGuid(),
                        NodeType = MongoTreeNodeTypes.String,
                        ParentTreeNodeId = parentNodeId,
                        PartitionId = this.mPartitionId,
                        Timestamp = DateTime.UtcNow
                    };

                    collection.InsertOne(treeNode);

                    mongoTreeNode = treeNode;
                    break;
            }

            DebugLogger.LogDebug("DataTreeManager.AddNodeCore() - End");

            // The returned node is the in-memory object just inserted, not a re-read from the
            // database.
            return new OperationResult(OperationStatusTypes.Success, mongoTreeNode);
        }

        /// <summary>
        /// Case-insensitive lookup by name among the direct children of parentId: it loads all
        /// children through the overload below and filters in memory with an ordinal ignore-case
        /// comparison, so names are not unique and every match is returned. Example: children named
        /// "Config", "config" and "Data" searched with "CONFIG" yield the first two.
        /// </summary>
        private MongoTreeNode[] GetChildNodes(Guid parentId, string name)
        {
            DebugLogger.LogDebug("DataTreeManager.GetChildNodes() - Start : parentId(" + parentId.ToString() + "), name(" + name + ")");

            List<MongoTreeNode> searchedNodes = new List<MongoTreeNode>();

            List<MongoTreeNode> childNodes = new List<MongoTreeNode>(this.GetChildNodes(parentId));

            childNodes.ForEach((node) =>
            {
                if (String.Compare(node.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    searchedNodes.Add(node);
                }
            });

            DebugLogger.LogDebug("DataTreeManager.GetChildNodes() - End");

            return searchedNodes.ToArray();
        }

        /// <summary>
        /// Loads every document in this partition whose parentTreeNodeId equals parentId, draining
        /// the cursor batch by batch into one array; no match gives an empty array. Passing
        /// Guid.Empty returns the top-level nodes, as RootNodes does.
        /// </summary>
        private MongoTreeNode[] GetChildNodes(Guid parentId)
        {
            DebugLogger.LogDebug("DataTreeManager.GetChildNodes() - Start : parentId(" + parentId.ToString() + ")");

            var collection = this.mMongoClient.GetDatabase(this.mDbName).GetCollection<MongoTreeNode>(MongoTreeNode.COLLECTION_NAME);

            // These are the BsonElement names from MongoTreeNode, not the C# property names, so
            // renaming an element there must be mirrored in every filter and update here.
            var filter = Builders<MongoTreeNode>.Filter.Eq("partitionId", this.mPartitionId) & Builders<MongoTreeNode>.Filter.Eq("parentTreeNodeId", parentId);

            var searchedTreeNodes = new List<MongoTreeNode>();

            // The using block disposes the cursor even if iteration throws.
            using (var cursor = collection.FindSync(filter))
            {
                while (cursor.MoveNext())
                {
                    var batch = cursor.Current;
                    if ((batch != null) && batch.Any())
                    {
                        searchedTreeNodes.AddRange(batch);
                    }
                }
            }

            DebugLogger.LogDebug("DataTreeManager.GetChildNodes() - End");

            return searchedTreeNodes.ToArray();
        }

        /// <summary>
        /// Returns the node with this _id only if it also belongs to this manager's partition,
        /// otherwise null, so a node from another partition is treated as missing. The loop stops
        /// at the first non-empty batch and takes its first document; with _id unique there is at
        /// most one.
        /// </summary>
        private MongoTreeNode GetNodeByIdCore(Guid nodeId)
        {
            DebugLogger.LogDebug("DataTreeManager.GetNodeByIdCore() - Start : nodeId(" + nodeId.ToString() + ")");

            var collection = this.mMongoClient.GetDatabase(this.mDbName).GetCollection<MongoTreeNode>(MongoTreeNode.COLLECTION_NAME);

            MongoTreeNode foundTreeNode = null;

            var filter = Builders<MongoTreeNode>.Filter.Eq("_id", nodeId) & Builders<MongoTreeNode>.Filter.Eq("partitionId", this.mPartitionId);

            using (var cursor = collection.FindSync(filter))
            {
                while (cursor.MoveNext())
                {
                    var batch = cursor.Current;
                    if ((batch != null) && batch.Any())
                    {
                        foundTreeNode = batch.First();
                        break;
                    }
                }
            }

            DebugLogger.LogDebug("DataTreeManager.GetNodeByIdCore() - End");

            return foundTreeNode;
        }

        /// <summary>
        /// Checks the node exists in this partition, then writes only name, timestamp and, for
        /// String and Blob nodes, value; parent and partition are never changed here. On an
        /// acknowledged write it re-reads the node so the result holds the stored state including
        /// the new timestamp. The result is null when the write is not acknowledged or the NodeType
        /// matches none of the cases.
        /// </summary>
        private OperationResult UpdateNodeCore(MongoTreeNode treeNode)
        {
            DebugLogger.LogDebug("DataTreeManager.UpdateNodeCore() - Start");

            // This partition-scoped lookup is the only partition check; the update filters below
            // match on _id alone.
            if (this.GetNodeByIdCore(treeNode.NodeId) == null)
            {
                DebugLogger.LogError("Tree Node having ID '" + treeNode.NodeId + "' not found.");

                DebugLogger.LogDebug("DataTreeManager.UpdateNodeCore() - End");

                return new OperationResult(OperationStatusTypes.Failed, null, new ArgumentException("Tree Node having ID '" + treeNode.NodeId + "' not found."));
            }

            OperationResult resultWrapper = null;

            var database = this.mMongoClient.GetDatabase(this.mDbName);

            // The switch follows the NodeType getter of the passed object's runtime class, so a
            // plain MongoTreeNode always takes the Node branch and a StringMongoTreeNode the
            // String branch.
            switch (treeNode.NodeType)
            {
                case MongoTreeNodeTypes.String:

                    var stringCollection = database.GetCollection<MongoTreeNode>(MongoTreeNode.COLLECTION_NAME);

                    var stringFilter = Builders<MongoTreeNode>.Filter.Eq("_id", treeNode.NodeId);

                    // The timestamp comes from this process's clock at update time;
                    // treeNode.Timestamp is ignored.
                    var stringUpdate = Builders<MongoTreeNode>.Update.Set("name", treeNode.Name).Set("value", ((StringMongoTreeNode)treeNode).Value).Set("timestamp", DateTime.UtcNow);

                    var stringUpdateResult = stringCollection.UpdateOne(stringFilter, stringUpdate);

                    if (stringUpdateResult.IsAcknowledged)
                    {
                        var updatedTreeNode = this.GetNodeByIdCore(treeNode.NodeId);

                        resultWrapper = new OperationResult(OperationStatusTypes.Success, updatedTreeNode);
                    }

                    break;

                case MongoTreeNodeTypes.Blob:

                    var blobCollection = database.GetCollection<BlobMongoTreeNode>(MongoTreeNode.COLLECTION_NAME);

                    var blobFilter = Builders<BlobMongoTreeNode>.Filter.Eq("_id", treeNode.NodeId);

                    var blobUpdate = Builders<BlobMongoTreeNode>.Update.Set("name", treeNode.Name).Set("value", ((BlobMongoTreeNode)treeNode).Value).Set("timestamp", DateTime.UtcNow);

                    var blobUpdateResult = blobCollection.UpdateOne(blobFilter, blobUpdate);

                    if (blobUpdateResult.IsAcknowledged)
                    {
                        var updatedTreeNode = this.GetNodeByIdCore(treeNode.NodeId);

                        resultWrapper = new OperationResult(OperationStatusTypes.Success, updatedTreeNode);
                    }

                    break;


                case MongoTreeNodeTypes.Node:

                    var treeCollection = database.GetCollection<MongoTreeNode>(MongoTreeNode.COLLECTION_NAME);

                    var treeFilter = Builders<MongoTreeNode>.Filter.Eq("_id", treeNode.NodeId);

                    // Plain nodes carry no value, so only name and timestamp change.
                    var treeUpdate = Builders<MongoTreeNode>.Update.Set("name", treeNode.Name).Set("timestamp", DateTime.UtcNow);

                    var treeUpdateResult = treeCollection.UpdateOne(treeFilter, treeUpdate);

                    if (treeUpdateResult.IsAcknowledged)
                    {
                        var updatedTreeNode = this.GetNodeByIdCore(treeNode.NodeId);

                        resultWrapper = new OperationResult(OperationStatusTypes.Success, updatedTreeNode);
                    }

                    break;
            }

            DebugLogger.LogDebug("DataTreeManager.UpdateNodeCore() - End");

            return resultWrapper;
        }

        /// <summary>
        /// Confirms the node exists in this partition, deletes the document by _id, and re-reads
        /// it. The Success result carries that re-read, which is null once the document is gone.
        /// Child nodes are not touched, so their parentTreeNodeId keeps the deleted id. An
        /// unacknowledged delete returns null instead of an OperationResult.
        /// </summary>
        private OperationResult DeleteNodeCore(MongoTreeNode treeNode)
        {
            DebugLogger.LogDebug("DataTreeManager.DeleteNodeCore() - Start");

            if (this.GetNodeByIdCore(treeNode.NodeId) == null)
            {
                DebugLogger.LogError("Tree Node having ID '" + treeNode.NodeId + "' not found.");

                DebugLogger.LogDebug("DataTreeManager.DeleteNodeCore() - End");

                return new OperationResult(OperationStatusTypes.Failed, null, new ArgumentException("Tree Node having ID '" + treeNode.NodeId + "' not found."));
            }

            OperationResult resultWrapper = null;

            var database = this.mMongoClient.GetDatabase(this.mDbName);

            var collection = database.GetCollection<MongoTreeNode>(MongoTreeNode.COLLECTION_NAME);

            var filter = Builders<MongoTreeNode>.Filter.Eq("_id", treeNode.NodeId);

            var deleteResult = collection.DeleteOne(filter);

            if (deleteResult.IsAcknowledged)
            {
                var updatedTreeNode = this.GetNodeByIdCore(treeNode.NodeId);

                resultWrapper = new OperationResult(OperationStatusTypes.Success, updatedTreeNode);
            }

            DebugLogger.LogDebug("DataTreeManager.DeleteNodeCore() - End");

            return resultWrapper;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a value-less node under parentNode, or at the top level (parent id Guid.Empty) when
        /// parentNode is null. An invalid name and database errors come back as a Failed result
        /// rather than an exception.
        /// </summary>
        public OperationResult AddNode(MongoTreeNode parentNode, string name)
        {
            DebugLogger.LogDebug("DataTreeManager.AddNode() - Start : name(" + name + ")");

            if (string.IsNullOrEmpty(name))
            {
                DebugLogger.LogError("Parameter 'name' cannot be null or empty.");

                DebugLogger.LogDebug("DataTreeManager.AddNode() - End");

                return new OperationResult(OperationStatusTypes.Failed, null, new ArgumentNullException("name"));
            }

            OperationResult resultWrapper = null;

            try
            {
                resultWrapper = this.AddNodeCore(parentNode == null ? Guid.Empty : parentNode.NodeId, name, null, MongoTreeNodeTypes.Node);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);

                resultWrapper = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug("DataTreeManager.AddNode() - End");

            return resultWrapper;
        }

        /// <summary>
        /// Like AddNode but stores value as text; an empty string is rejected like null, so a
        /// string node created here always has at least one character.
        /// </summary>
        public OperationResult AddStringNode(MongoTreeNode parentNode, string name, string value)
        {
            DebugLogger.LogDebug("DataTreeManager.AddStringNode() - Start : name(" + name + ")");

            if (string.IsNullOrEmpty(name))
            {
                DebugLogger.LogError("Parameter 'name' cannot be null or empty.");

                DebugLogger.LogDebug("DataTreeManager.AddStringNode() - End");

                return new OperationResult(OperationStatusTypes.Failed, null, new ArgumentNullException("name"));
            }

            if (string.IsNullOrEmpty(value))
            {
                DebugLogger.LogError("Parameter 'value' cannot be null or empty.");

                DebugLogger.LogDebug("DataTreeManager.AddStringNode() - End");

                return new OperationResult(OperationStatusTypes.Failed, null, new ArgumentNullException("value"));
            }

            OperationResult resultWrapper = null;

            try
            {
                resultWrapper = this.AddNodeCore(parentNode == null ? Guid.Empty : parentNode.NodeId, name, value, MongoTreeNodeTypes.String);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);

                resultWrapper = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug("DataTreeManager.AddStringNode() - End");

            return resultWrapper;
        }

        /// <summary>
        /// Stores the full contents of the reader's underlying stream as bytes, read from the start
        /// as AddNodeCore does; a stream that cannot seek surfaces as a Failed result.
        /// </summary>
        public OperationResult AddBlobNode(MongoTreeNode parentNode, string name, BinaryReader binaryReader)
        {
            DebugLogger.LogDebug("DataTreeManager.AddBlobNode() - Start : name(" + name + ")");

            if (string.IsNullOrEmpty(name))
            {
                DebugLogger.LogError("Parameter 'name' cannot be null or empty.");

                DebugLogger.LogDebug("DataTreeManager.AddBlobNode() - End");

                return new OperationResult(OperationStatusTypes.Failed, null, new ArgumentNullException("name"));
            }

            if (binaryReader == null)
            {
                DebugLogger.LogError("Parameter 'binaryReader' cannot be null or empty.");

                DebugLogger.LogDebug("DataTreeManager.AddBlobNode() - End");

                return new OperationResult(OperationStatusTypes.Failed, null, new ArgumentNullException("binaryReader"));
            }

            OperationResult resultWrapper = null;

            try
            {
                resultWrapper = this.AddNodeCore(parentNode == null ? Guid.Empty : parentNode.NodeId, name, binaryReader, MongoTreeNodeTypes.Blob);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);

                resultWrapper = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug("DataTreeManager.AddBlobNode() - End");

            return resultWrapper;
        }

        /// <summary>
        /// Unlike the Add methods, a null argument throws here, while database errors are logged
        /// and turned into an empty array, so callers cannot tell a failed query from a node with
        /// no children.
        /// </summary>
        public MongoTreeNode[] GetChildNodes(MongoTreeNode parentNode)
        {
            DebugLogger.LogDebug("DataTreeManager.GetChildNodes() - Start");

            if (parentNode == null)
            {
                DebugLogger.LogError("Parameter 'parentNode' cannot be null.");

                DebugLogger.LogDebug("DataTreeManager.GetChildNodes() - End");

                throw new ArgumentNullException("parentNode");
            }

            MongoTreeNode[] mongoTreeNodes = new MongoTreeNode[] { };

            try
            {
                mongoTreeNodes = this.GetChildNodes(parentNode.NodeId);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("DataTreeManager.GetChildNodes() - End");

            return mongoTreeNodes;
        }

        /// <summary>
        /// A null parentNode or a null or empty name throws; a query failure yields an empty array
        /// as in the overload above.
        /// </summary>
        public MongoTreeNode[] GetChildNodes(MongoTreeNode parentNode, string name)
        {
            DebugLogger.LogDebug("DataTreeManager.GetChildNodes() - Start : name(" + name + ")");

            if (parentNode == null)
            {
                DebugLogger.LogError("Parameter 'parentNode' cannot be null.");

                DebugLogger.LogDebug("DataTreeManager.GetChildNodes() - End");

                throw new ArgumentNullException("parentNode");
            }

            if (string.IsNullOrEmpty(name))
            {
                DebugLogger.LogError("Parameter 'name' cannot be null or empty.");

                DebugLogger.LogDebug("DataTreeManager.GetChildNodes() - End");

                throw new ArgumentNullException("name");
            }

            MongoTreeNode[] mongoTreeNodes = new MongoTreeNode[] { };

            try
            {
                mongoTreeNodes = this.GetChildNodes(parentNode.NodeId, name);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("DataTreeManager.GetChildNodes() - End");

            return mongoTreeNodes;
        }

        /// <summary>
        /// Guid.Empty, the parent id of top-level nodes, throws ArgumentNullException. A missing
        /// node, a node in another partition and a query failure all return null.
        /// </summary>
        public MongoTreeNode GetTreeNodeById(Guid nodeId)
        {
            DebugLogger.LogDebug("DataTreeManager.GetTreeNodeById() - Start : nodeId(" + nodeId.ToString() + ")");

            if (nodeId == Guid.Empty)
            {
                DebugLogger.LogError("Parameter 'nodeId' cannot be empty.");

                DebugLogger.LogDebug("DataTreeManager.GetTreeNodeById() - End");

                throw new ArgumentNullException("nodeId");
            }

            MongoTreeNode mongoTreeNode = null;

            try
            {
                mongoTreeNode = this.GetNodeByIdCore(nodeId);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("DataTreeManager.GetTreeNodeById() - End");

            return mongoTreeNode;
        }

        /// <summary>
        /// A null treeNode and any exception from UpdateNodeCore both give a Failed result; the
        /// return can also be null, as UpdateNodeCore describes.
        /// </summary>
        public OperationResult UpdateNode(MongoTreeNode treeNode)
        {
            DebugLogger.LogDebug("DataTreeManager.UpdateNode() - Start");

            if (treeNode == null)
            {
                DebugLogger.LogError("Parameter 'treeNode' cannot be null or empty.");

                DebugLogger.LogDebug("DataTreeManager.UpdateNode() - End");

                return new OperationResult(OperationStatusTypes.Failed, null, new ArgumentNullException("treeNode"));
            }

            OperationResult resultWrapper = null;

            try
            {
                resultWrapper = this.UpdateNodeCore(treeNode);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);

                resultWrapper = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug("DataTreeManager.UpdateNode() - End");

            return resultWrapper;
        }

        /// <summary>
        /// Deletes only the given node; DeleteNodeCore decides what the result carries.
        /// </summary>
        public OperationResult DeleteNode(MongoTreeNode treeNode)
        {
            DebugLogger.LogDebug("DataTreeManager.DeleteNode() - Start");

            if (treeNode == null)
            {
                DebugLogger.LogError("Parameter 'treeNode' cannot be null or empty.");

                DebugLogger.LogDebug("DataTreeManager.DeleteNode() - End");

                return new OperationResult(OperationStatusTypes.Failed, null, new ArgumentNullException("treeNode"));
            }

            OperationResult resultWrapper = null;

            try
            {
                resultWrapper = this.DeleteNodeCore(treeNode);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);

                resultWrapper = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug("DataTreeManager.DeleteNode() - End");

            return resultWrapper;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Top-level nodes of this partition, found as the children of Guid.Empty; each read runs a
        /// fresh query, and errors give an empty array.
        /// </summary>
        public MongoTreeNode[] RootNodes
        {
            get
            {
                DebugLogger.LogDebug("DataTreeManager.RootNodes - Start");

                MongoTreeNode[] mongoTreeNodes = new MongoTreeNode[] { };

                try
                {
                    mongoTreeNodes = this.GetChildNodes(Guid.Empty);
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }

                DebugLogger.LogDebug("DataTreeManager.RootNodes - End");

                return mongoTreeNodes;
            }
        }

        #endregion
    }
}
