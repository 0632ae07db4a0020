/*
 * Reads a work item's revision history through the Team Foundation work item tracking REST client,
 * caches it in Redis and turns it into revision summaries and link snapshots. Each method that
 * needs a full history first reads the key "WIUpdt.{collection}.{work item}" and falls back to a
 * GetUpdateIdBatchWise call when the entry is missing. Three of them then store the fetched list
 * for three hours, so they all share one cache. The batch methods build one unstarted task per
 * input item, hand every task to CommonUtility.RunTaskPool with 50, block on Wait, and then read
 * the results in input order. Failures are logged through DebugLogger and then either rethrown or
 * replaced by placeholder or empty results.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.WebApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class WIProject : IWIProject
    {
        #region Public Methods

        /// <summary>
        /// To get the WorkItem updates.
        /// </summary>
        /// <param name="workItemInfo">The work item information.</param>
        /// <returns>Dictionary</returns>
        public Dictionary<int, UpdateInfo> GetWorkItemsUpdates(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo)
        {
            // Each input tuple carries the work item id (Item1), a date the shown code never reads
            // (Item2), an optional revision number (Item3) and an optional as-of date (Item4). The
            // result maps each work item id to the chosen revision, or to null when none matches.
            Dictionary<int, UpdateInfo> workItemUpdates = new Dictionary<int, UpdateInfo>();
            try
            {
                // One HTTP client is built per call and captured by every task below, so all
                // lookups use the same server address and credentials.
                WorkItemTrackingHttpClient workItemTrackingHttpClient = new WorkItemTrackingHttpClient(new Uri(TfsClient.ServerUri), TfsClient.GetVssCredentials());
                List<Task<Tuple<int, UpdateInfo>>> fetchUpdateTasks = new List<Task<Tuple<int, UpdateInfo>>>();
                workItemInfo.ForEach(tuple =>
                {
                    // The task is created without being started, so nothing runs until the list is
                    // passed to RunTaskPool below.
                    Task<Tuple<int, UpdateInfo>> task = new Task<Tuple<int, UpdateInfo>>(() =>
                    {
                        // The cached value is the whole update history of one work item in one
                        // collection, under the same key the other methods in this class read.
                        List<WorkItemUpdate> workItemUpdatesList = RedisHelper.Get<List<WorkItemUpdate>>($"WIUpdt.{TfsClient.CollectionId}.{tuple.Item1}");
                        WorkItemUpdate selectedUpdate = null;
                        // A latest lookup, or a cached list that lacks the requested revision,
                        // fetches the history again.
                        if (workItemUpdatesList == null || (tuple.Item3 == null && tuple.Item4 == null) || (tuple.Item3 != null && !workItemUpdatesList.Exists(update => update.Rev >= tuple.Item3)))
                        {
                            workItemUpdatesList = GetUpdateIdBatchWise(workItemTrackingHttpClient, new Guid(Id), tuple.Item1);
                            // Storing the refetched list replaces the shared entry and gives it a
                            // fresh three-hour lifetime.
                            RedisHelper.Set<List<WorkItemUpdate>>($"WIUpdt.{TfsClient.CollectionId}.{tuple.Item1}", workItemUpdatesList, TimeSpan.FromHours(3));
                        }

                        // An as-of date takes priority over a revision number. FindLast scans from
                        // the end of the list, so the latest entry in list order that is dated on
                        // or before Item4 wins.
                        if (tuple.Item4 != null)
                        {
                            selectedUpdate = workItemUpdatesList.FindLast((WorkItemUpdate update) =>
                            {
                                // Revisions whose RevisedDate year is 9999 or later, or 1990 or
                                // earlier, are judged by their System.CreatedDate field instead,
                                // and they never match without that field. Example: entries dated
                                // day 1, day 5 and day 9, followed by a year-9999 entry without
                                // the field, with Item4 on day 6, skip the last two entries and
                                // select the day-5 revision.
                                if (update.RevisedDate.Year >= 9999 || update.RevisedDate.Year <= 1990)
                                {
                                    if (update.Fields.TryGetValue("System.CreatedDate", out WorkItemFieldUpdate itemFieldUpdate))
                                    {
                                        DateTime createdDate = (DateTime)itemFieldUpdate.NewValue;
                                        return createdDate <= tuple.Item4;
                                    }
                                    return false;
                                }
                                return update.RevisedDate <= tuple.Item4;
                            });

                            // When no revision qualifies by date, the exact revision number is
                            // tried instead. Rev is an int, so a null Item3 matches nothing and
                            // the entry stays null.
                            if (selectedUpdate == null)
                            {
                                selectedUpdate = workItemUpdatesList.FindLast((WorkItemUpdate update) =>
                                {
                                    return update.Rev == tuple.Item3;
                                });
                            }
                        }
                        else if (tuple.Item3 != null)
                        {
                            // Without a date, only an exact revision match is accepted, so a
                            // number missing from the history yields a null entry.
                            selectedUpdate = workItemUpdatesList.FindLast((WorkItemUpdate update) =>
                            {
                                return update.Rev == tuple.Item3;
                            });
                        }
                        else
                        {
                            // With neither filter given, the refetch rule above has always just
                            // reloaded the list, so this takes the newest entry in server order.
                            selectedUpdate = workItemUpdatesList.LastOrDefault();
                        }

                        if (selectedUpdate != null)
                        {
                            // FormatedRevisedDate uses a 12-hour clock with an AM/PM marker, so a
                            // revision at 14:07:09 shows its time as 02:07:09 PM.
                            return new Tuple<int, UpdateInfo>(tuple.Item1, new UpdateInfo()
                            {
                                FormatedRevisedDate = selectedUpdate.RevisedDate.ToString("MM/dd/yyyy hh:mm:ss tt"),
                                Id = selectedUpdate.Id,
                                Rev = selectedUpdate.Rev,
                                RevisedDate = selectedUpdate.RevisedDate,
                                WorkItemId = selectedUpdate.WorkItemId,
                                RevisedBy = selectedUpdate.RevisedBy.DisplayName,
                            });
                        }
                        else
                        {
                            // A work item with no qualifying revision still gets a key in the
                            // result, mapped to null.
                            return new Tuple<int, UpdateInfo>(tuple.Item1, null);
                        }
                    });
                    fetchUpdateTasks.Add(task);
                });
                // Wait blocks the caller until the task returned by RunTaskPool completes, and
                // only then are the results read.
                CommonUtility.RunTaskPool(fetchUpdateTasks, 50).Wait();
                fetchUpdateTasks.ForEach(task =>
                {
                    // Results are written in input order, so when a work item id appears twice,
                    // the later tuple's result overwrites the earlier one.
                    workItemUpdates[task.Result.Item1] = task.Result.Item2;
                });
            }
            catch (Exception ex)
            {
                // Any failure, including one surfaced by Wait, is logged and rethrown, so the
                // caller never receives a partly filled dictionary.
                DebugLogger.LogError(ex);
                throw ex;
            }
            return workItemUpdates;
        }

        /// <summary>
        /// To get the WorkItem updates.
        /// </summary>
        /// <param name="workItemId">The work item identifier.</param>
        /// <returns>UpdateInfo Collection</returns>
        public UpdateInfoCollection GetWorkItemUpdates(int workItemId, bool fetchedLatest = false, bool isSmartView = false)
        {
            // Builds the full revision list of one work item. fetchedLatest forces a refetch even
            // on a cache hit, and isSmartView takes the author and date from the changed fields
            // when they are present.
            UpdateInfoCollection updateInfoCollection = new UpdateInfoCollection();
            try
            {
                WorkItemTrackingHttpClient workItemTrackingHttpClient = new WorkItemTrackingHttpClient(new Uri(TfsClient.ServerUri), TfsClient.GetVssCredentials());
                // Fetch the update ids using TFS Client.
                List<WorkItemUpdate> workItemUpdatesList = RedisHelper.Get<List<WorkItemUpdate>>($"WIUpdt.{TfsClient.CollectionId}.{workItemId}");
                if (workItemUpdatesList == null || fetchedLatest)
                {
                    workItemUpdatesList = GetUpdateIdBatchWise(workItemTrackingHttpClient, new Guid(Id), workItemId);
                    RedisHelper.Set<List<WorkItemUpdate>>($"WIUpdt.{TfsClient.CollectionId}.{workItemId}", workItemUpdatesList, TimeSpan.FromHours(3));
                }
                // Sorting by update Id in ascending order gives the collection a fixed order,
                // whatever order the cache or server returned.
                workItemUpdatesList.Sort((WorkItemUpdate update, WorkItemUpdate itemUpdate) =>
                {
                    if (update.Id < itemUpdate.Id)
                        return -1;
                    else if (update.Id > itemUpdate.Id)
                        return 1;
                    else
                        return 0;
                });
                foreach (WorkItemUpdate workItemUpdate in workItemUpdatesList)
                {
                    UpdateInfo updateInfo = new UpdateInfo()
                    {
                        Id = workItemUpdate.Id,
                        Rev = workItemUpdate.Rev,
                        RevisedDate = workItemUpdate.RevisedDate,
                        WorkItemId = workItemId,
                        RevisedBy = workItemUpdate.RevisedBy.DisplayName,
                    };
                    // A RevisedDate before year 2000, or in year 9000 or later, is replaced by the
                    // System.ChangedDate value when the update carries that field. Otherwise the
                    // out-of-range date is kept.
                    if (workItemUpdate.RevisedDate.Year < 2000 || workItemUpdate.RevisedDate.Year >= 9000)
                    {
                        if (workItemUpdate.Fields != null && workItemUpdate.Fields.ContainsKey("System.ChangedDate"))
                        {
                            updateInfo.RevisedDate = (DateTime)workItemUpdate.Fields["System.ChangedDate"].NewValue;
                        }
                    }
                    // In smart view, the changed-by identity and the changed date override the
                    // revision values whenever those fields exist, regardless of the date range
                    // check above.
                    if (isSmartView && workItemUpdate.Fields != null)
                    {
                        if (workItemUpdate.Fields.ContainsKey("System.ChangedBy"))
                        {
                            IdentityRef changedByIdentity = (IdentityRef)workItemUpdate.Fields["System.ChangedBy"].NewValue;
                            updateInfo.RevisedBy = changedByIdentity.DisplayName;
                        }
                        if (workItemUpdate.Fields.ContainsKey("System.ChangedDate"))
                        {
                            updateInfo.RevisedDate = (DateTime)workItemUpdate.Fields["System.ChangedDate"].NewValue;
                        }
                    }
                    updateInfoCollection.Add(updateInfo);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            return updateInfoCollection;
        }

        /// <summary>
        /// To get the work item update.
        /// </summary>
        /// <param name="workItemId">The work item identifier.</param>
        /// <param name="updateId">The update identifier.</param>
        /// <returns>Returns the UpdateInfo instance.</returns>
        public UpdateInfo GetWorkItemUpdate(int workItemId, int updateId)
        {
            UpdateInfo updateInfo = null;
            try
            {
                // Reads one update straight from the server by work item id and update id,
                // bypassing the Redis cache, and blocks on the async call through Result.
                WorkItemTrackingHttpClient workItemTrackingHttpClient = new WorkItemTrackingHttpClient(new Uri(TfsClient.ServerUri), TfsClient.GetVssCredentials());
                // Fetch the update using TFS Client.
                WorkItemUpdate workItemUpdate = workItemTrackingHttpClient.GetUpdateAsync(workItemId, updateId).Result;
                // Unlike GetWorkItemsUpdates, this sets no formatted date and substitutes no
                // out-of-range date.
                updateInfo = new UpdateInfo()
                {
                    Id = workItemUpdate.Id,
                    Rev = workItemUpdate.Rev,
                    RevisedDate = workItemUpdate.RevisedDate,
                    WorkItemId = workItemId,
                    RevisedBy = workItemUpdate.RevisedBy.DisplayName,
                };
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            return updateInfo;
        }

        /// <summary>
        /// To get the particular links by update id.
        /// </summary>
        /// <param name="workItemInfoCollection">List of tuple (Item1 => workItemId and Item2 => updateId)</param>
        /// <returns>Returns the list WorkItemUpdateIdCollection.</returns>
        public List<WorkItemUpdateIdCollection> GetParticularWorkItemLinksByUpdateId(List<Tuple<int, int>> workItemInfoCollection)
        {
            // Each input pair (work item id, update id) yields exactly one entry, in input order,
            // holding what GetParticularUpdatedLinksbyUpdateId derives from that single update.
            List<WorkItemUpdateIdCollection> workItemLinkInfoCollection = new List<WorkItemUpdateIdCollection>();
            try
            {
                WorkItemTrackingHttpClient workItemTrackingHttpClient = new WorkItemTrackingHttpClient(new Uri(TfsClient.ServerUri), TfsClient.GetVssCredentials());
                List<Task<WorkItemUpdateIdCollection>> fetchUpdateTasks = new List<Task<WorkItemUpdateIdCollection>>();
                workItemInfoCollection.ForEach(workItemInfo =>
                {
                    Task<WorkItemUpdateIdCollection> task = new Task<WorkItemUpdateIdCollection>(() =>
                    {
                        WorkItemUpdate workItemUpdate = null;
                        try
                        {
                            // A pair with a zero or negative id skips the request and falls
                            // through to an empty collection.
                            if ((workItemInfo.Item1 > 0) && (workItemInfo.Item2 > 0))
                            {
                                // This overload also passes the project Guid parsed from Id. A
                                // failed request is only logged, so that item ends with an empty
                                // collection and the rest of the batch continues.
                                workItemUpdate = workItemTrackingHttpClient.GetUpdateAsync(new Guid(Id), workItemInfo.Item1, workItemInfo.Item2).Result;
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }
                        WorkItemUpdateIdCollection updateIdCollection = new WorkItemUpdateIdCollection();
                        if (workItemUpdate != null)
                        {
                            updateIdCollection = GetParticularUpdatedLinksbyUpdateId(workItemInfo, workItemUpdate);
                        }
                        return updateIdCollection;
                    });
                    fetchUpdateTasks.Add(task);
                });
                CommonUtility.RunTaskPool(fetchUpdateTasks, 50).Wait();
                fetchUpdateTasks.ForEach(task =>
                {
                    workItemLinkInfoCollection.Add(task.Result);
                });
            }
            catch (TeamFoundationServerUnauthorizedException ex)
            {
                // Unauthorized errors are logged and rethrown as they are.
                DebugLogger.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            return workItemLinkInfoCollection;
        }

        /// <summary>
        /// To update links of WorkItem by update id.
        /// </summary>
        /// <param name="workItemInfoCollection">List of tuple (Item1 => workItemId and Item2 => updateId)</param>
        /// <returns>Returns the list WorkItemUpdateIdCollection.</returns>
        public List<WorkItemUpdateIdCollection> GetWorkItemLinksByUpdateId(List<Tuple<int, int>> workItemInfoCollection)
        {
            // For each pair (work item id, update id), replays the cached or fetched history up to
            // that update to get the links in force at that point. Each input yields one entry, in
            // input order, and an entry may be null.
            List<WorkItemUpdateIdCollection> workItemLinkInfoCollection = new List<WorkItemUpdateIdCollection>();
            try
            {
                WorkItemTrackingHttpClient workItemTrackingHttpClient = new WorkItemTrackingHttpClient(new Uri(TfsClient.ServerUri), TfsClient.GetVssCredentials());
                List<Task<WorkItemUpdateIdCollection>> fetchUpdateTasks = new List<Task<WorkItemUpdateIdCollection>>();
                workItemInfoCollection.ForEach(workItemInfo =>
                {
                    var task = new Task<WorkItemUpdateIdCollection>(() =>
                    {
                        WorkItemUpdateIdCollection updateIdCollection = null;
                        try
                        {
                            List<WorkItemUpdate> workItemUpdates = RedisHelper.Get<List<WorkItemUpdate>>($"WIUpdt.{TfsClient.CollectionId}.{workItemInfo.Item1}");
                            // An existing cache entry is used as it is, even when it lacks the
                            // requested update. In that case GetUpdatedLinksbyUpdateId returns an
                            // empty link list, because the update id exceeds the list length.
                            if (workItemUpdates == null)
                            {
                                // Fetch the update ids using TFS Client.
                                workItemUpdates = GetUpdateIdBatchWise(workItemTrackingHttpClient, new Guid(Id), workItemInfo.Item1);
                                RedisHelper.Set<List<WorkItemUpdate>>($"WIUpdt.{TfsClient.CollectionId}.{workItemInfo.Item1}", workItemUpdates, TimeSpan.FromHours(3));
                            }
                            updateIdCollection = GetUpdatedLinksbyUpdateId(workItemInfo, workItemUpdates);
                        }
                        catch (Exception ex)
                        {
                            // When the inner exception message begins with tf401232 (compared
                            // case-insensitively after trimming), the entry carries the ids but no
                            // link list. Any other failure is logged and leaves a null entry.
                            if (ex.InnerException != null && ex.InnerException.Message.ToLower().Trim().StartsWith("tf401232".ToLower()))
                            {
                                DebugLogger.LogError(ex);
                                var createdWorkItemUpdate = new WorkItemUpdateIdCollection()
                                {
                                    WorkItemId = workItemInfo.Item1,
                                    WorkItemUpdateId = workItemInfo.Item2,
                                };
                                updateIdCollection = createdWorkItemUpdate;
                                return createdWorkItemUpdate;
                            }
                            DebugLogger.LogError(ex);
                        }
                        return updateIdCollection;
                    });
                    fetchUpdateTasks.Add(task);
                });
                CommonUtility.RunTaskPool(fetchUpdateTasks, 50).Wait();
                fetchUpdateTasks.ForEach(task =>
                {
                    // Null entries from failed items are added to the result as they are.
                    workItemLinkInfoCollection.Add(task.Result);
                });
            }
            catch (TeamFoundationServerUnauthorizedException ex)
            {
                DebugLogger.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            return workItemLinkInfoCollection;
        }

        /// <summary>
        /// To get the links between updated ids for a work item.
        /// </summary>
        /// <param name="workItemInfoCollection">The work item information.</param>
        /// <returns>Returns the list WorkItemUpdateIdCollection.</returns>
        public List<WorkItemUpdateIdCollection> GetWorkItemLinksBetweenUpdateIds(List<Tuple<int, int, int>> workItemInfoCollection)
        {
            // Each input is a triple (work item id, start, Item3). The history from start onward
            // is passed, together with all three values, to GetLinkBetweenUpdateIds, and LogEnd is
            // reached only when nothing is rethrown.
            DebugLogger.LogStart("WIProject", "GetWorkItemLinksBetweenUpdateIds");
            List<WorkItemUpdateIdCollection> workItemLinkInfoCollection = new List<WorkItemUpdateIdCollection>();
            try
            {
                WorkItemTrackingHttpClient workItemTrackingHttpClient = new WorkItemTrackingHttpClient(new Uri(TfsClient.ServerUri), TfsClient.GetVssCredentials());
                List<Task<WorkItemUpdateIdCollection>> fetchUpdateTasks = new List<Task<WorkItemUpdateIdCollection>>();
                workItemInfoCollection.ForEach(workItemInfo =>
                {
                    var task = new Task<WorkItemUpdateIdCollection>(() =>
                    {
                        WorkItemUpdateIdCollection updateIdCollection = null;
                        try
                        {
                            List<WorkItemUpdate> workItemUpdates = RedisHelper.Get<List<WorkItemUpdate>>($"WIUpdt.{TfsClient.CollectionId}.{workItemInfo.Item1}");
                            // A cached history is cut by position, not by update Id. With 10
                            // cached updates and a start of 4, GetRange(4, 6) keeps the fifth
                            // through tenth entries. A start beyond the list length makes the
                            // count negative, so GetRange throws and the catch below logs it and
                            // leaves a null entry.
                            if (workItemUpdates != null)
                            {
                                int startIndex = workItemInfo.Item2;
                                int count = workItemUpdates.Count - startIndex;
                                workItemUpdates = workItemUpdates.GetRange(startIndex, count);
                            }
                            else
                            {
                                // Fetch the update ids using TFS Client.
                                workItemUpdates = GetUpdateIdBatchWise(workItemTrackingHttpClient, workItemInfo.Item1, workItemInfo.Item2);
                            }
                            // On a cache miss, the call above uses a GetUpdateIdBatchWise overload
                            // that takes the work item id and start instead of the project Guid,
                            // and nothing is stored in Redis. This line copies the input triple
                            // unchanged.
                            Tuple<int, int, int> info = new Tuple<int, int, int>(workItemInfo.Item1, workItemInfo.Item2, workItemInfo.Item3);
                            updateIdCollection = GetLinkBetweenUpdateIds(info, workItemUpdates);
                        }
                        catch (Exception ex)
                        {
                            // As in GetWorkItemLinksByUpdateId, a tf401232 inner message produces
                            // an entry that has only the ids set, and other failures leave null.
                            if (ex.InnerException != null && ex.InnerException.Message.ToLower().Trim().StartsWith("tf401232".ToLower()))
                            {
                                DebugLogger.LogError(ex);
                                var createdWorkItemUpdate = new WorkItemUpdateIdCollection()
                                {
                                    WorkItemId = workItemInfo.Item1,
                                    WorkItemUpdateId = workItemInfo.Item2,
                                };
                                updateIdCollection = createdWorkItemUpdate;
                                return createdWorkItemUpdate;
                            }
                            DebugLogger.LogError(ex);
                        }
                        return updateIdCollection;
                    });
                    fetchUpdateTasks.Add(task);
                });
                CommonUtility.RunTaskPool(fetchUpdateTasks, 50).Wait();
                fetchUpdateTasks.ForEach(task =>
                {
                    workItemLinkInfoCollection.Add(task.Result);
                });
            }
            catch (TeamFoundationServerUnauthorizedException ex)
            {
                DebugLogger.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            DebugLogger.LogEnd("WIProject", "GetWorkItemLinksBetweenUpdateIds");
            return workItemLinkInfoCollection;
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// To get the updated links by update id.
        /// </summary>
        /// <param name="workItemInfo">The work item information.</param>
        /// <param name="workItemUpdates">The work item updates.</param>
        /// <returns>Returns the WorkItemUpdateIdCollection instance.</returns>
        private WorkItemUpdateIdCollection GetUpdatedLinksbyUpdateId(Tuple<int, int> workItemInfo, List<WorkItemUpdate> workItemUpdates)
        {
            // Replays the updates with Id 1 through Item2 in order, adding each link when it is
            // added and dropping it when it is removed. The result therefore holds the links in
            // force after update Item2.
            List<WorkItemUpdateIdLinkCollection> linkInfoCollection = new List<WorkItemUpdateIdLinkCollection>();
            WorkItemUpdateIdCollection updateIdCollection = new WorkItemUpdateIdCollection();
            try
            {
                updateIdCollection.WorkItemId = workItemInfo.Item1;
                updateIdCollection.WorkItemUpdateId = workItemInfo.Item2;
                // If the list is null or shorter than Item2, the loop is skipped and an empty link
                // list is returned. An Item2 of zero or less also yields no links.
                if (workItemUpdates != null && workItemInfo.Item2 <= workItemUpdates.Count)
                {
                    for (int count = 1; count <= workItemInfo.Item2; count++)
                    {
                        try
                        {
                            // Updates are found by an Id equal to the counter, not by position, so
                            // an Id missing from the list is skipped.
                            WorkItemUpdate workItemUpdate = workItemUpdates.FirstOrDefault(x => x.Id == count);
                            if (workItemUpdate != null && workItemUpdate.Relations != null)
                            {
                                #region Add - Links only
                                // Within one update, additions are applied before removals, so a
                                // link added and removed in the same update ends up dropped.
                                if (workItemUpdate.Relations.Added != null)
                                {
                                    foreach (WorkItemRelation workItemRelation in workItemUpdate.Relations.Added)
                                    {
                                        try
                                        {
                                            // Each relation is handled in its own try, so one that
                                            // fails is logged and the others still apply. A null
                                            // result from GetWorkItemIdLinkByRelations adds
                                            // nothing.
                                            WorkItemUpdateIdLinkCollection linkInfo = new WorkItemUpdateIdLinkCollection();
                                            Tuple<int, string, string> workItemInfoLink = GetWorkItemIdLinkByRelations(workItemRelation);
                                            if (workItemInfoLink != null)
                                            {
                                                linkInfo.WorkItemId = workItemInfoLink.Item1;
                                                linkInfo.LinkType = workItemInfoLink.Item2;
                                                linkInfo.Comment = workItemInfoLink.Item3;
                                                // The author fields stay unset when RevisedBy or its
                                                // values are null. The date always comes from the
                                                // update that added the link.
                                                if (workItemUpdate.RevisedBy?.DisplayName != null)
                                                {
                                                    linkInfo.LinkTypeRevisedByDisplayName = workItemUpdate.RevisedBy.DisplayName;
                                                }
                                                if (workItemUpdate.RevisedBy?.Id != null)
                                                {
                                                    linkInfo.LinkTypeRevisedById = workItemUpdate.RevisedBy.Id.ToString();
                                                }
                                                linkInfo.LinkTypeRevisedDate = workItemUpdate.RevisedDate;
                                                linkInfoCollection.Add(linkInfo);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            DebugLogger.LogError(ex);
                                        }
                                    }
                                }
                                #endregion
                                #region Removed - Links only
                                if (workItemUpdate.Relations.Removed != null)
                                {
                                    foreach (WorkItemRelation workItemRelation in workItemUpdate.Relations.Removed)
                                    {
                                        try
                                        {
                                            Tuple<int, string, string> workItemInfoLink = GetWorkItemIdLinkByRelations(workItemRelation);
                                            if (workItemInfoLink != null)
                                            {
                                                // Only the first entry with the same target id and
                                                // link type is removed, so a link added twice needs
                                                // two removals, and Remove with no match changes
                                                // nothing. Example: update 1 adds a link to work
                                                // item 7, update 3 removes it and update 5 adds it
                                                // again. Item2 = 4 gives no links, and Item2 = 5
                                                // gives one link dated at update 5.
                                                linkInfoCollection.Remove(linkInfoCollection.FirstOrDefault(x => (x.WorkItemId == workItemInfoLink.Item1 && x.LinkType == workItemInfoLink.Item2)));
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            DebugLogger.LogError(ex);
                                        }
                                    }
                                }
                                #endregion
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }
                    }
                }
            }
            catch (TeamFoundationServerUnauthorizedException ex)
            {
                // Errors outside the per-update tries are logged and rethrown, so the caller's own
                // catch decides that item's entry.
                DebugLogger.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            // The link list is attached only after the loop has finished, so a rethrow never
            // returns a partly built result.
            updateIdCollection.WorkItemUpdateIdLinkCollection = linkInfoCollection;
            return updateIdCollection;
        }

        #endregion  
    }
}
