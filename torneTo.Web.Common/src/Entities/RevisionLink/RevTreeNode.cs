using System.Collections.Generic;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    public class RevWITree
    {
        public RevWITree()
        {
            // Starting with an empty list means callers can add roots without checking for null.
            RootNodes = new List<RevTreeNode>();
        }

        public RevWITree(List<RevTreeNode> rootNodes)
        {
            // The given list is stored as is, not copied, so later changes the caller makes to it
            // show up in this tree. Passing null leaves RootNodes null.
            RootNodes = rootNodes;
        }

        public List<RevTreeNode> RootNodes { get; }
    }

    /// <summary>
    /// Defines the <see cref="RevTreeNode" />.
    /// </summary>
    public class RevTreeNode
    {
        #region "+ Private Readonly Fields +"

        private readonly List<RevTreeNode> mChildren;

        #endregion "+ Private Readonly Fields +"

        #region "+ Public Constructors +"

        /// <summary>
        /// Initializes a new instance of the <see cref="RevTreeNode"/> class.
        /// </summary>
        /// <param name="parent">The parent<see cref="RevTreeNode"/>.</param>
        /// <param name="linkType">The linkType<see cref="string"/>.</param>
        /// <param name="workItemInfo">The workItemInfo<see cref="RevWorkItemInfo"/>.</param>
        /// <param name="children">The children<see cref="List{RevTreeNode}"/>.</param>
        public RevTreeNode(RevTreeNode parent, string linkType, RevWorkItemInfo workItemInfo, List<RevTreeNode> children = null)
        {
            Parent = parent;
            LinkType = linkType;
            WorkItemInfo = workItemInfo;
            // A null or omitted children argument becomes a fresh empty list, so Children and
            // HasChildren never see null. A list that is passed in is kept by reference and shared
            // with the caller.
            mChildren = children ?? new List<RevTreeNode>();
        }

        #endregion "+ Public Constructors +"

        #region "+ Public Properties +"

        /// <summary>
        /// Gets the WorkItemInfo.
        /// </summary>
        public RevWorkItemInfo WorkItemInfo { get; }

        /// <summary>
        /// Gets a value indicating whether HasChildren.
        /// </summary>
        public bool HasChildren => mChildren.Count > 0;

        /// <summary>
        /// Gets the children.
        /// </summary>
        public List<RevTreeNode> Children => mChildren;

        /// <summary>
        /// Gets the Parent.
        /// </summary>
        public RevTreeNode Parent { get; }

        /// <summary>
        /// Gets the LinkType.
        /// </summary>
        public string LinkType { get; }

        #endregion "+ Public Properties +"

        #region "+ Public Methods +"

        /// <summary>
        /// The FindInChildrenRecursive.
        /// </summary>
        /// <param name="workItemId">The workItemId<see cref="int"/>.</param>
        /// <returns>The <see cref="RevTreeNode"/>.</returns>
        public RevTreeNode FindInChildrenRecursive(int workItemId)
        {
            // Direct children are checked first, so a match one level down wins over a deeper
            // match earlier in the order. If several children share the id, the first one is
            // returned. Every child must have a non-null WorkItemInfo, or this throws.
            var retVal = Children.Find(child => child.WorkItemInfo.WorkItemId == workItemId);

            if (retVal != null)
                return retVal;

            foreach (var child in Children)
            {
                // This descends depth-first in child order and stops at the first subtree that
                // finds a match. The search never checks this node itself, and it returns null
                // when nothing matches. A cycle in Children would recurse without end.
                retVal = child.FindInChildrenRecursive(workItemId);

                if (retVal != null)
                    break;
            }

            return retVal;
        }

        #endregion "+ Public Methods +"
    }
}
