/*
 * Defines the documents stored in the DataNodes collection: a base node with id, parent,
 * partition, name and time, and a string-valued subclass.
 */
using System;

using Newtonsoft.Json;

using torneTo.Web.Common;

using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Integration.Mongo.DataTree
{
    public class MongoTreeNode
    {
        /// <summary>
        /// Shared by every DataTreeManager query and write.
        /// </summary>
        internal static String COLLECTION_NAME = "DataNodes";


        [BsonId()]
        public Guid NodeId { get; set; }

        [BsonElement("timestamp")]
        public DateTime Timestamp { get; set; }

        [BsonElement("parentTreeNodeId")]
        public Guid ParentTreeNodeId { get; set; }

        [BsonElement("partitionId")]
        public Guid PartitionId { get; set; }

        [BsonElement("name")]
        public String Name { get; set; }

        /// <summary>
        /// The setter discards its input, so the stored and read type always comes from the getter
        /// of the runtime class.
        /// </summary>
        [BsonElement("nodeType")]
        public virtual MongoTreeNodeTypes NodeType
        {
            get
            {
                return MongoTreeNodeTypes.Node;
            }
            set
            {

            }
        }
    }

    public class StringMongoTreeNode : MongoTreeNode
    {
        #region Public Members

        public override MongoTreeNodeTypes NodeType
        {
            get
            {
                return MongoTreeNodeTypes.String;
            }
            set
            {

            }
        }

        /// <summary>
        /// Stored under "value", the field UpdateNodeCore sets for string nodes.
        /// </summary>
        [BsonElement("value")]
        public String Value { get; set; }

        #endregion
    }
}
