/*
 * A node in an area or iteration tree. It links to its parent and children, has a path and a URI,
 * and finds descendants in its subtree by path or by id. Read and write right flags apply to the
 * node itself and, separately, recursively.
 */
using torneTo.Web.Common;
using System;
using System.Diagnostics.Contracts;

namespace torneTo.Web.Persistence
{
    [ContractClass(typeof(ISCNode))]
    public interface ISCNode
    {
        ISCNode FindNodeInSubTree(string path);
        ISCNode FindNodeInSubTree(int nodeId);
        int Id { get; }
        string Name { get; }
        ISCNode ParentNode { get; }
        bool HasChildNodes { get; }
        WrapperCollection<ISCNode> ChildNodes { get; }
        Uri Uri { get; }
        string Path { get; }
        bool IsIterationNode { get; }
        bool IsAreaNode { get; }
        bool HasWorkItemReadRights { get;}
        bool HasWorkItemWriteRights { get; }
        bool HasWorkItemReadRightsRecursive { get; }
        bool HasWorkItemWriteRightsRecursive { get;}
    }
}
