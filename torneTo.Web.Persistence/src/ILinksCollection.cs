/*
 * An indexed list of links tied to one work item, exposed as WorkItem. Add accepts only hyperlinks
 * and returns an int. Related work item links and hyperlinks by location go through methods that
 * return OperationResult.
 */
using System.Collections.Generic;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;

namespace torneTo.Web.Persistence
{
    public interface ILinksCollection
    {
        int Count { get;}
        IServerElement WorkItem { get; }
        ILink this[int index] { get; }
        int Add(IServerElementHyperLink link);
        OperationResult AddLinkedWorkItem(int linkedWorkItemId, string linkType, string comments);
        OperationResult AddHyperlinkLinkInWorkItem(int workItemId, string location, string comments);
        void Clear();
        bool Contains(ILink link);
        /// <summary>
        /// Contains is overloaded for ILink, related links and hyperlinks, while IndexOf and Remove
        /// take only ILink.
        /// </summary>
        bool Contains(IServerElementRelatedLink link);
        bool Contains(IServerElementHyperLink link);
        int IndexOf(ILink link);
        void Remove(ILink link);
        void RemoveAt(int index);
        List<IServerElementHyperLink> GetHyperLinkCollection();
    }
}
