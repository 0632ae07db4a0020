/*
 * A saved query's name, ID, path and text, with a link back to its parent IWIQueryFolder.
 */
using System;

namespace Torrarix.TfsClients.Api
{
    public interface IWIQueryItem
    {
        string Name { get; }

        Guid Id { get; }

        bool IsDeleted { get; }

        IWIQueryFolder Parent { get; }

        string Path { get; }

        string QueryText { get; }
    }

}
