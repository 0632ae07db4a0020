/*
 * Wraps one area or iteration classification node as an ISCNode and builds its backslash-separated
 * path from its parent chain. Child nodes are not stored: each read of ChildNodes creates fresh
 * wrappers around the underlying node's children, with this node as their parent. The two
 * FindNodeInSubTree overloads search depth first through those wrappers, by path or by id. The
 * permission properties report read and write rights as granted for every node.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Integration.TFS.TFSVSO.Implementation
{
    class VsoScNode : Torrarix.TfsClients.Api.ISCNode
    {
        private WorkItemClassificationNode mWorkItemClassificationNode;
        private VsoScNode mParentNode;
        private string mPath = string.Empty;
        internal VsoScNode(WorkItemClassificationNode workItemClassificationNode, VsoScNode parentNode)
        {
            mWorkItemClassificationNode = workItemClassificationNode;
            mParentNode = parentNode;

            if (mParentNode == null)
            {
                mPath = mWorkItemClassificationNode.Name;
                return;
            }
            // Example: a root named Proj has the path Proj, and its child Sprint 1 gets
            // Proj\Sprint 1. This relies on the parent's path being set first, which holds because
            // children are only created from an already constructed parent.
            mPath = $@"{mParentNode.Path}\{mWorkItemClassificationNode.Name}";

        }

        #region Public Methods
        public ISCNode FindNodeInSubTree(string path)
        {
            ISCNode retScNode = null;
            // Only descendants are compared, not this node. The return inside the lambda ends just
            // that call, so later siblings are still visited and a later match replaces an earlier
            // one; the children of a matching node are not searched.
            ChildNodes.ToList().ForEach(node =>
            {
                if (node.Path == path)
                {
                    retScNode = node;
                    return;
                }
                var childNode = node.FindNodeInSubTree(path);
                if (childNode != null)
                    retScNode = childNode;

            });

            return retScNode;
        }

        public ISCNode FindNodeInSubTree(int nodeId)
        {
            ISCNode retScNode = null;
            // Same traversal as the path overload, matching on the classification node id instead.
            ChildNodes.ToList().ForEach(node =>
            {
                if (node.Id == nodeId)
                {
                    retScNode = node;
                    return;
                }
                var childNode = node.FindNodeInSubTree(nodeId);
                if (childNode != null)
                    retScNode = childNode;

            });

            return retScNode;
        }

        #endregion Public Methods

        #region properties
        public int Id
        {
            get { return mWorkItemClassificationNode.Id; }
        }

        public string Name
        {
            get { return mWorkItemClassificationNode.Name; }
        }

        public ISCNode ParentNode
        {
            get { return mParentNode; }
        }

        public bool HasChildNodes
        {
            get
            {
                // A null children list counts as no children, the same as an empty one.
                if (mWorkItemClassificationNode.Children == null)
                    return false;
                return mWorkItemClassificationNode.Children.Any();
            }
        }

        public WrapperCollection<ISCNode> ChildNodes
        {
            get
            {
                if (mWorkItemClassificationNode.Children == null)
                    return new WrapperCollection<ISCNode>();

                var childList = mWorkItemClassificationNode.Children.ToList();
                List<ISCNode> scNodes = new List<ISCNode>();
                childList.ForEach(node =>
                {
                    // Passing this as the parent makes each child's Path extend this node's Path.
                    scNodes.Add(new VsoScNode(node, this));
                });
                return new WrapperCollection<ISCNode>(scNodes);
            }
        }

        public Uri Uri
        {
            get
            {
                return new Uri(mWorkItemClassificationNode.Url);
            }
        }

        public string Path
        {
            get
            {
                return mPath;
            }
        }

        public bool IsIterationNode
        {
            get
            {
                return mWorkItemClassificationNode.StructureType == TreeNodeStructureType.Iteration;
            }
        }

        public bool IsAreaNode
        {
            get
            {
                return mWorkItemClassificationNode.StructureType == TreeNodeStructureType.Area;
            }
        }

        public bool HasWorkItemReadRights
        {
            get
            {
                // Fixed to true, as are the other three rights properties; no rights lookup is
                // made for this node or its subtree.
                return true;
            }
        }

        public bool HasWorkItemWriteRights
        {
            get
            {
                return true;
            }
        }

        public bool HasWorkItemReadRightsRecursive
        {
            get
            {
                return true;
            }
        }

        public bool HasWorkItemWriteRightsRecursive
        {
            get
            {
                return true;
            }
        }

        #endregion properties
    }
}
