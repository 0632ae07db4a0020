/*
 * Declares the work item history and link operations that callers use, and makes every implementer
 * also provide Dispose by extending IDisposable.
 */
using torneTo.Web.Common;
using System;
using System.Collections.Generic;

namespace Torrarix.TfsClients.Api
{
    public interface IWIProject : IDisposable
    {
        Dictionary<int, UpdateInfo> GetWorkItemsUpdates(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo);
        /// <summary>
        /// fetchedLatest and isSmartView both default to false, so passing only an id may return
        /// the cached history.
        /// </summary>
        UpdateInfoCollection GetWorkItemUpdates(int workItemId, bool fetchedLatest = false, bool isSmartView = false);
        UpdateInfo GetWorkItemUpdate(int workItemId, int updateId);
        List<WorkItemUpdateIdCollection> GetParticularWorkItemLinksByUpdateId(List<Tuple<int, int>> workItemInfoCollection);
        List<WorkItemUpdateIdCollection> GetWorkItemLinksByUpdateId(List<Tuple<int, int>> workItemInfoCollection);
        List<WorkItemUpdateIdCollection> GetWorkItemLinksBetweenUpdateIds(List<Tuple<int, int, int>> workItemInfoCollection);
    }
}
