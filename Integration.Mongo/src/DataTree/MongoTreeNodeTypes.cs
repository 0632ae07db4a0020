using System;
using MongoDB.Bson.Serialization.Attributes;

namespace Integration.Mongo.DataTree
{
    /// <summary>
    /// Kinds of node kept in the DataNodes collection; stored as integers.
    /// </summary>
    public enum MongoTreeNodeTypes
    {
        Node = 0,
        String = 1,
        Blob = 2
    }

    /// <summary>
    /// A node whose value is a byte array, stored inline as BSON binary.
    /// </summary>
    public class BlobMongoTreeNode : MongoTreeNode
    {
        public override MongoTreeNodeTypes NodeType
        {
            get
            {
                return MongoTreeNodeTypes.Blob;
            }
            set
            {

            }
        }

        [BsonElement("value")]
        public Byte[] Value { get; set; }
    }
}
