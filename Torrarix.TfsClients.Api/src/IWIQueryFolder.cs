/*
 * A node in the query folder tree: identity, path and flags, plus navigation to its subfolders and
 * queries.
 */
using System;

namespace Torrarix.TfsClients.Api
{
    public interface IWIQueryFolder
    {
        String Name { get; }

        bool IsRootNode { get; }

        bool IsDeleted { get; }

        string Path { get; }

        Guid Id { get; }

        IWIQueryFolder[] GetSubFolders();

        IWIQueryItem[] GetQueries();
    }

}
