using System;
using torneTo.Web.Common;


namespace Torrarix.TfsClients.Api
{


    /// <summary>
    /// Represents a node of a tree hierarchy.
    /// </summary>
    public interface ISCNode
    {
        /// <summary>
        /// Desc: Find the specified node by searching in its  subtree.
        /// </summary>
        /// <param name="path">The path of the node to be found</param>
        /// <returns>The ScNode object if the node was found. Or null if the node could not be found</returns>
        ISCNode FindNodeInSubTree(string path);

        /// <summary>
        /// Desc: Find the specified node by searching in its  subtree.
        /// </summary>
        /// <param name="nodeId">The id of the node to be found</param>
        /// <returns>The ScNode object if the node was found. Or null if the node could not be found</returns>
        ISCNode FindNodeInSubTree(int nodeId);

        /// <summary>
        /// Gets / sets the id of the node
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets / sets the name of the node
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets / sets the parent node of the current node if any
        /// </summary>
        ISCNode ParentNode { get; }

        /// <summary>
        /// Returns bool value indicating if the node has any child nodes
        /// </summary>
        bool HasChildNodes { get; }


        /// <summary>
        /// Returns ScNode collection containing child nodes
        /// </summary>
        WrapperCollection<ISCNode> ChildNodes { get; }

        /// <summary>
        /// Gets the artifact identifier of the node.
        /// </summary>
        Uri Uri { get; }


        /// <summary>
        /// Gets path of the node.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Gets path of the node.
        /// </summary>
        bool IsIterationNode { get; }

        /// <summary>
        /// Gets path of the node.
        /// </summary>
        bool IsAreaNode { get; }

        /// <summary>
        /// Checks if the node has work item read rights
        /// </summary>
        bool HasWorkItemReadRights { get; }

        /// <summary>
        /// Checks if the node has work item write rights
        /// </summary>
        bool HasWorkItemWriteRights { get; }

        /// <summary>
        /// Checks if the node and its children has work item read rights
        /// </summary>
        bool HasWorkItemReadRightsRecursive { get; }

        /// <summary>
        /// Checks if the node and its children has work item write rights
        /// </summary>
        bool HasWorkItemWriteRightsRecursive { get; }
    }
}
