/*
 * Adapts a node of the TFS client's area or iteration tree to the web layer's ISCNode interface.
 * Every value is read live from the wrapped node. Each navigation member creates fresh SCNode
 * wrappers on every call, so two reads of the same node return different objects.
 */
using System;
using System.Collections.Generic;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    public class SCNode :  ISCNode
    {
        private Torrarix.TfsClients.Api.ISCNode mScNode;

        /// <summary>
        /// The node is stored without a null check; a null node makes every member throw on first
        /// use.
        /// </summary>
        public SCNode(Torrarix.TfsClients.Api.ISCNode scNode)
        {
            mScNode = scNode;
        }

        #region ISCNode Members

        /// <summary>
        /// The inner result is wrapped without the null check that ParentNode makes, so if the
        /// lookup returns null the caller gets a wrapper whose members throw, not null.
        /// </summary>
        public ISCNode FindNodeInSubTree(string path)
        {
            return new SCNode(mScNode.FindNodeInSubTree(path));
        }
        public ISCNode FindNodeInSubTree(int nodeId)
        {
            return new SCNode(mScNode.FindNodeInSubTree(nodeId));
        }
        public int Id
        {
            get
            {
                return mScNode.Id;
            }
        }

        public string Name
        {
            get
            {
                return mScNode.Name;
            }
        }

        /// <summary>
        /// Returns null at the tree root instead of wrapping a null node.
        /// </summary>
        public ISCNode ParentNode
        {
            get 
            {
                if (mScNode.ParentNode == null)
                {
                    return null;
                }
                else
                {
                    return new SCNode(mScNode.ParentNode);
                }
            }
        }

        public bool HasChildNodes
        {
            get 
            {
                return mScNode.HasChildNodes;
            }
        }

        /// <summary>
        /// Builds a new list of new wrappers, in the inner node's order, on every access, so
        /// reading this property inside a loop rebuilds it each time.
        /// </summary>
        public WrapperCollection<ISCNode> ChildNodes
        {
            get
            {
                List<ISCNode> scNodeChildren = new List<ISCNode>();
                foreach (Torrarix.TfsClients.Api.ISCNode node in mScNode.ChildNodes)
                {
                    scNodeChildren.Add(new SCNode(node));
                }

                return new WrapperCollection<ISCNode>(scNodeChildren);
            }
        }

        public Uri Uri
        {
            get
            {
                return mScNode.Uri;
            }
        }

        public string Path
        {
            get
            {
                return mScNode.Path;
            }
        }

        public bool IsIterationNode
        {
            get
            {
                return mScNode.IsIterationNode;
            }
        }

        public bool IsAreaNode
        {
            get 
            {
                return mScNode.IsAreaNode;
            }
        }

        public bool HasWorkItemReadRights
        {
            get
            {
                return mScNode.HasWorkItemReadRights;
            }
        }

        public bool HasWorkItemWriteRights
        {
            get 
            {
                return mScNode.HasWorkItemWriteRights;
            }
        }

        public bool HasWorkItemReadRightsRecursive
        {
            get
            {
                return mScNode.HasWorkItemReadRightsRecursive;
            }
        }

        public bool HasWorkItemWriteRightsRecursive
        {
            get 
            {
                return mScNode.HasWorkItemWriteRightsRecursive;
            }
        }
        #endregion

    }
}
