using System;
using System.Collections.Generic;

namespace Integration.TFS.TFS2017.Implementation
{
    using Microsoft.TeamFoundation.WorkItemTracking.Client;
    using Torrarix.TfsClients.Api;
    using torneTo.Web.Common;

    /// <summary>
    /// SCNode wraps Microsoft.TeamFoundation.WorkItemTracking.Client.Node
    /// </summary>
    internal sealed class SCNode : ISCNode
    {
        private Node mNode;

        /// <summary>
        /// A null node is accepted, and each member will then throw when it is used.
        /// </summary>
        internal SCNode(Node node)
        {
            this.mNode = node;
        }

        #region IWINode Members

        /// <summary>
        /// This method recurses the node hierarchy underneath this node for a node with the specified path.
        /// Note: This leverages Microsoft.TeamFoundation.WorkItemTracking.Client.Node.FindNodeInSubTree:
        /// http://msdn.microsoft.com/en-us/library/microsoft.teamfoundation.workitemtracking.client.node.findnodeinsubtree(vs.80).aspx
        /// </summary>
        public ISCNode FindNodeInSubTree(string path)
        {
            // If no match is found, the wrapper is built around whatever the client returns, so
            // callers should not rely on a null result.
            Node node = mNode.FindNodeInSubTree(path);
            return new SCNode(node);
        }

        /// <summary>
        /// This method recurses the node hierarchy underneath this node for a node with the specified id.
        /// Note: This leverages Microsoft.TeamFoundation.WorkItemTracking.Client.Node.FindNodeInSubTree:
        /// http://msdn.microsoft.com/en-us/library/microsoft.teamfoundation.workitemtracking.client.node.findnodeinsubtree(vs.80).aspx
        /// </summary>
        public ISCNode FindNodeInSubTree(int nodeId)
        {
            Node node = mNode.FindNodeInSubTree(nodeId);
            return new SCNode(node);
        }

        /// <summary>
        /// The unique global node ID for the node.
        /// </summary>
        public int Id
        {
            get 
            {
                return this.mNode.Id; 
            }
        }

        /// <summary>
        /// The name of the node.
        /// </summary>
        public string Name
        {
            get 
            {
                return this.mNode.Name;
            }
        }

        /// <summary>
        /// The parent node of this node. Returns null if no parent exists (if it is a root node).
        /// </summary>
        public ISCNode ParentNode
        {
            get 
            {
                Node n = mNode.ParentNode;
                // Null is returned for a root node instead of a wrapper around null.
                if (n == null)
                    return null;

                return new SCNode(n);
            }
        }

        /// <summary>
        /// True if this Node contains child nodes, otherwise false.
        /// </summary>
        public bool HasChildNodes
        {
            get
            {
                return this.mNode.HasChildNodes;
            }
        }

        /// <summary>
        /// Get the child nodes of this node.
        /// </summary>
        public WrapperCollection<ISCNode> ChildNodes
        {
            get
            {
                // A new list of new wrappers is built on each read, so changes to the returned
                // collection are not reflected in this node.
                NodeCollection _nc = mNode.ChildNodes;
                List<ISCNode> _children = new List<ISCNode>();
                for (int i = 0; i < _nc.Count; i++)
                {
                    _children.Add(new SCNode(_nc[i]));
                }
                return new WrapperCollection<ISCNode>(_children);
            }
        }

        /// <summary>
        /// A url that references the node location.
        ///	vstfs:///Classification/Node/5e6d6bc6-f1fc-4a66-952b-b03cf927c864
        /// </summary>
        public Uri Uri
        {
            get { return this.mNode.Uri; }
        }

        /// <summary>
        /// The path uniquely identifying this node. 
        /// Note that all paths will always have "\" as their lead values.
        /// For example "\\MyProject or \\MyProject\\Iteration 1".
        /// </summary>
        public string Path
        {
            get { return this.mNode.Path; }
        }

        /// <summary>
        /// True if the current node is an iteration node, otherwise false.
        /// </summary>
        public bool IsIterationNode
        {
            get { return this.mNode.IsIterationNode; }
        }

        /// <summary>
        /// True if the current node is an area node, otherwise false.
        /// </summary>
        public bool IsAreaNode
        {
            get 
            {
                return this.mNode.IsAreaNode;
            }
        }

        /// <summary>
        /// Indicates whether the current account in Team Foundation Server User Profile object
        /// can write work items or code against a node or its descendant nodes.
        /// </summary>
        public bool HasWorkItemWriteRights
        {
            get
            {
                return this.mNode.HasWorkItemWriteRights;
            }
        }

        /// <summary>
        /// Indicates whether the current account in the Team Foundation Server user profile object
        /// can read the work items or code checked in against a node or any of its descendant nodes.
        /// </summary>
        public bool HasWorkItemReadRights
        {
            get
            {
                return this.mNode.HasWorkItemReadRights;
            }
        }
        
        /// <summary>
        /// Indicates whether the current account in the Team Foundation Server user profile object
        /// can read the work items or code checked in against a node or any of its descendant nodes.
        /// Recursive
        /// </summary>
        public bool HasWorkItemReadRightsRecursive
        {
            get
            {
                return this.mNode.HasWorkItemReadRightsRecursive;
            }
        }

        /// <summary>
        /// Indicates whether the current account in Team Foundation Server User Profile object
        /// can write work items or code against a node or its descendant nodes.
        /// Recursive
        /// </summary>
        public bool HasWorkItemWriteRightsRecursive
        {
            get
            {
                return this.mNode.HasWorkItemWriteRightsRecursive;
            }
        }

        #endregion
    }
}
