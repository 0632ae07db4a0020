/*
 * Builds a tree under a new GUID in the configured Mongo database and adds a root with one string
 * child and one blob child. The children should come back typed as StringMongoTreeNode and
 * BlobMongoTreeNode, with their values.
 */
using System;
using System.IO;
using System.Linq;
using Integration.Mongo.DataTree;
using Integration.Mongo.Utility;
using Xunit;

namespace torneTo.Tests.Mongo
{
    public class DataTreeManagerTests
    {
        [Fact]
        public void StringAndBlobNodesComeBackAsTheirOwnKind()
        {
            var tree = new DataTreeManager(MongoUtility.MONGODB_CONNECTION_STRING, MongoUtility.DB_NAME, Guid.NewGuid());
            // AddNode returns an operation result whose Tag holds the new node. A null parent
            // makes the node a root.
            var root = (MongoTreeNode)tree.AddNode(null, "root").Tag;
            tree.AddStringNode(root, "user", "alice");
            tree.AddBlobNode(root, "key", new BinaryReader(new MemoryStream(new byte[] { 1, 2 })));

            MongoTreeNode[] children = tree.GetChildNodes(root);

            Assert.Equal("alice", children.OfType<StringMongoTreeNode>().Single().Value);
            Assert.Equal(new byte[] { 1, 2 }, children.OfType<BlobMongoTreeNode>().Single().Value);
            // The root added here is expected to be the tree's only root.
            Assert.Equal(root.NodeId, tree.RootNodes.Single().NodeId);
        }
    }
}
