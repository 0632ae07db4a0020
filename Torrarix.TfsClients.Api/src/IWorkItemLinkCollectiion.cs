/*
 * A disposable, indexable link collection that also exposes the added and deleted links as
 * separate lists.
 */
using System;
using System.Collections.Generic;

namespace Torrarix.TfsClients.Api
{
    public interface IWorkItemLinkCollectiion: IDisposable
    {
        IWorkItemLink this[int index] { get; }

        IList<IWorkItemLink> AddedWorkItemLinks { get; }

        IList<IWorkItemLink> DeletedWorkItemLinks { get; }

        int Count { get; }
    }

}
