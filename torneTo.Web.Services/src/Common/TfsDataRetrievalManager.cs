/*
 * Assembles the four work item versions a comparison needs: the first and second items at their
 * given revisions, plus each one's next revision. It keeps them in a process-wide cache scoped by
 * user token, project URI and a string key. GetWorkItems first asks GetWorkItemFromCache for each
 * version and queues whatever is missing for baselineRepository.GetCoreWorkItems, falling back to
 * the id-only overload when a next revision comes back empty. Unless the NoCache configuration
 * state is set, it then writes every non-null version back through SetWorkItemInCache. All three
 * cache methods build the same key shapes and hold CacheLock while touching
 * Global.WorkItemRepositoryDictionary.
 */
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace torneTo.Web.Services.Common
{
    /// <summary>
    /// Instances hold no fields; GetWorkItems uses the instance itself as a lock object, while
    /// cached data lives in Global.WorkItemRepositoryDictionary.
    /// </summary>
    public class TfsDataRetrievalManager
    {
        /// <summary>
        /// Key prefix that marks a next-revision entry, so 'NextRev_10,4' and the plain '10,4'
        /// entry for the same id and revision are stored apart.
        /// </summary>
        private const string CONST_NEXT_REVISION = "NextRev_";
        /// <summary>
        /// Key prefix added when IsCurrentOfSecondWorkItem is set (in SetWorkItemInCache only for
        /// the second side), keeping those entries apart from ones for the same id and revision
        /// without the flag.
        /// </summary>
        private const string CONST_CURRENT_VERSION = "CurrentVer_";

        /// <summary>
        /// Guards the global work item cache and the dictionaries inside it, which concurrent
        /// requests read and change; log-off and the cache sweep take it too.
        /// </summary>
        internal static readonly object CacheLock = new object();

        /// <summary>
        /// Returns four entries in the order first, second, first next revision, second next
        /// revision. Any entry stays null when neither the cache nor the repository produced it.
        /// The next revision is always computed as FirstRevisionId + 1 or SecondRevisionId + 1.
        /// </summary>
        internal List<object> GetWorkItems(TfsCompositeInfo tfsCompositeInfo, IPersistenceServer persistenceServer)
        {
            object firstNextRevTfsWorkItem = null, secondNextRevTfsWorkItem = null;
            
            // The isFirst flag selects which baseline time and key prefix the lookup uses; the
            // next-revision lookups from the cache happen only when the current revision was found
            // there.
            object firstTfsWobject = GetWorkItemFromCache(tfsCompositeInfo, tfsCompositeInfo.FirstWorkItemId, tfsCompositeInfo.FirstRevisionId, false, true);
            object secondTfsWobject = GetWorkItemFromCache(tfsCompositeInfo, tfsCompositeInfo.SecondWorkItemId, tfsCompositeInfo.SecondRevisionId, false, false);

            
            // baselineWorkItems collects ids for both sides while their revisions go into two
            // separate lists; concatenating those lists into revIds keeps each id aligned with its
            // revision by position.
            List<int> baselineWorkItems = new List<int>();
            List<int> revIds = new List<int>();
            List<int> baselineWorkItemRevs = new List<int>();
            List<int> currentWorkItemRevs = new List<int>();

            // A cache miss on the first side's current revision means neither it nor its next
            // revision is taken from the cache.
            if (firstTfsWobject == null)
            {
                if (!baselineWorkItemRevs.Contains(tfsCompositeInfo.FirstRevisionId))
                {
                    // Each uncached side queues two pairs, its revision and the one after it, so a
                    // single request fetches both.
                    baselineWorkItems.Add(tfsCompositeInfo.FirstWorkItemId);
                    baselineWorkItemRevs.Add(tfsCompositeInfo.FirstRevisionId);
                    baselineWorkItems.Add(tfsCompositeInfo.FirstWorkItemId);
                    baselineWorkItemRevs.Add(tfsCompositeInfo.FirstRevisionId + 1);
                }
            }
            else
            {
                // The current revision is cached, so only the next revision is looked up; if it
                // misses, it is filled later from the repository.
                firstNextRevTfsWorkItem = GetWorkItemFromCache(tfsCompositeInfo, tfsCompositeInfo.FirstWorkItemId, tfsCompositeInfo.FirstRevisionId + 1, true, true);
            }

            // The second side follows the same rule, but its revisions go to currentWorkItemRevs
            // so they land after the first side's revisions in revIds.
            if (secondTfsWobject == null)
            {
                if (!currentWorkItemRevs.Contains(tfsCompositeInfo.SecondRevisionId))
                {
                    baselineWorkItems.Add(tfsCompositeInfo.SecondWorkItemId);
                    currentWorkItemRevs.Add(tfsCompositeInfo.SecondRevisionId);                    
                    baselineWorkItems.Add(tfsCompositeInfo.SecondWorkItemId);
                    currentWorkItemRevs.Add(tfsCompositeInfo.SecondRevisionId + 1);
                }
            }
            else
            {
                secondNextRevTfsWorkItem = GetWorkItemFromCache(tfsCompositeInfo, tfsCompositeInfo.SecondWorkItemId, tfsCompositeInfo.SecondRevisionId + 1, true, false);
            }

            // Example: first item 10 rev 3 and second item 20 rev 5, neither cached, give ids
            // [10,10,20,20] and revIds [3,4,5,6]. If only the second side was uncached, they are
            // [20,20] and [5,6].
            revIds = baselineWorkItemRevs.Concat(currentWorkItemRevs).ToList();

            IBaselineRepository baselineRepository = new BaselineRepository(persistenceServer);

            List<object> lstWorkItems;

            // Taken when at least one current revision missed the cache; otherwise the else branch
            // below has only next revisions left to fetch.
            if (baselineWorkItems.Count > 0 && revIds.Count > 0)
            {
                // Serializes the repository calls made through this instance.
                lock (this)
                {
                    BALCommon.LogRequestInfo();
                    OperationResult OperationResult = baselineRepository.GetCoreWorkItems(baselineWorkItems, revIds);

                    List<object> lstRetrivedWorkItems = OperationResult.Tag as List<object>;

                    if (lstRetrivedWorkItems != null && lstRetrivedWorkItems.Count > 0)
                    {
                        // Both sides name the same item and revision, so one retrieved object
                        // serves both slots.
                        if (tfsCompositeInfo.FirstWorkItemId == tfsCompositeInfo.SecondWorkItemId && tfsCompositeInfo.FirstRevisionId == tfsCompositeInfo.SecondRevisionId)
                        {
                            if (firstTfsWobject == null)
                            {
                                firstTfsWobject = lstRetrivedWorkItems[0];
                            }
                            if (secondTfsWobject == null)
                            {
                                secondTfsWobject = lstRetrivedWorkItems[0];
                            }

                            // With both sides queued the revisions are [r, r+1, r, r+1], so entry
                            // 1 is the next revision; for item 10 rev 3 the request is ids
                            // [10,10,10,10] with revs [3,4,3,4].
                            if (revIds.Count > 3 && revIds[1] == revIds[3] && lstRetrivedWorkItems[1] != null)
                            {
                                if (firstNextRevTfsWorkItem == null)
                                {
                                    firstNextRevTfsWorkItem = lstRetrivedWorkItems[1];
                                }
                                if (secondNextRevTfsWorkItem == null)
                                {
                                    secondNextRevTfsWorkItem = lstRetrivedWorkItems[1];
                                }
                            }
                            else
                            {
                                // With fewer than four revisions queued, or no entry at index 1,
                                // the id-only overload is asked instead, and its first entry fills
                                // whichever next-revision slot is still empty.
                                var workItemIds = new List<int>()
                                {
                                    tfsCompositeInfo.FirstWorkItemId
                                };

                                OperationResult = baselineRepository.GetCoreWorkItems(workItemIds);

                                lstRetrivedWorkItems = OperationResult.Tag as List<object>;
                                if (lstRetrivedWorkItems != null && lstRetrivedWorkItems.Count > 0)
                                {
                                    if (firstNextRevTfsWorkItem == null)
                                    {
                                        firstNextRevTfsWorkItem = lstRetrivedWorkItems[0];
                                    }
                                    if (secondNextRevTfsWorkItem == null)
                                    {
                                        secondNextRevTfsWorkItem = lstRetrivedWorkItems[0];
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Four entries follow the queue order built above: first, first next,
                            // second, second next.
                            if (lstRetrivedWorkItems.Count == 4)
                            {
                                firstTfsWobject = lstRetrivedWorkItems[0];
                                firstNextRevTfsWorkItem = lstRetrivedWorkItems[1];
                                secondTfsWobject = lstRetrivedWorkItems[2];
                                secondNextRevTfsWorkItem = lstRetrivedWorkItems[3];
                            }
                            else if (lstRetrivedWorkItems.Count == 2)
                            {
                                if (firstTfsWobject == null)
                                {
                                    firstTfsWobject = lstRetrivedWorkItems[0];
                                    firstNextRevTfsWorkItem = lstRetrivedWorkItems[1];
                                }
                                if (secondTfsWobject == null)
                                {
                                    secondTfsWobject = lstRetrivedWorkItems[0];
                                    secondNextRevTfsWorkItem = lstRetrivedWorkItems[1];
                                }
                            }

                            // Any next revision still null is requested by id alone. The second id
                            // is skipped when it equals the first, and the single result then
                            // fills both slots.
                            List<int> workItemIds = new List<int>();

                            if (firstNextRevTfsWorkItem == null)
                            {
                                workItemIds.Add(tfsCompositeInfo.FirstWorkItemId);
                            }
                            if (secondNextRevTfsWorkItem == null && !workItemIds.Contains(tfsCompositeInfo.SecondWorkItemId))
                            {
                                workItemIds.Add(tfsCompositeInfo.SecondWorkItemId);
                            }

                            OperationResult = baselineRepository.GetCoreWorkItems(workItemIds);

                            lstRetrivedWorkItems = OperationResult.Tag as List<object>;
                            if (lstRetrivedWorkItems != null && lstRetrivedWorkItems.Count > 0)
                            {
                                // Two ids were requested, so the entries map to first and second
                                // in request order.
                                if(workItemIds.Count == 2)
                                {
                                    firstNextRevTfsWorkItem = lstRetrivedWorkItems[0];
                                    secondNextRevTfsWorkItem = lstRetrivedWorkItems[1];
                                }
                                else
                                {
                                    if (firstNextRevTfsWorkItem == null)
                                    {
                                        firstNextRevTfsWorkItem = lstRetrivedWorkItems[0];
                                    }
                                    if (secondNextRevTfsWorkItem == null)
                                    {
                                        secondNextRevTfsWorkItem = lstRetrivedWorkItems[0];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Reached when both current revisions came from the cache, so only next revisions
                // may be missing.
                if (tfsCompositeInfo.FirstWorkItemId == tfsCompositeInfo.SecondWorkItemId && tfsCompositeInfo.FirstRevisionId == tfsCompositeInfo.SecondRevisionId)
                {
                    if (firstNextRevTfsWorkItem == null || secondNextRevTfsWorkItem == null)
                    {
                        // The lists are still empty here, so this asks for the single pair
                        // (FirstWorkItemId, FirstRevisionId + 1).
                        baselineWorkItems.Add(tfsCompositeInfo.FirstWorkItemId);
                        revIds.Add(tfsCompositeInfo.FirstRevisionId + 1);
                        OperationResult OperationResult = baselineRepository.GetCoreWorkItems(baselineWorkItems, revIds);
                        List<object> lstRetrivedWorkItems = OperationResult.Tag as List<object>;

                        if (lstRetrivedWorkItems == null || lstRetrivedWorkItems.Count == 0 || lstRetrivedWorkItems[0] == null) // Incase after a work item is deleted, the Next rev is not available as the history is not available
                        {
                            OperationResult = baselineRepository.GetCoreWorkItems(baselineWorkItems);
                            lstRetrivedWorkItems = OperationResult.Tag as List<object>;
                        }

                        // Index 0 is read only when the list has at least one entry.
                        if (lstRetrivedWorkItems != null && lstRetrivedWorkItems.Count > 0)
                        {
                            // Same item and revision on both sides, so both next-revision slots
                            // share the one result.
                            firstNextRevTfsWorkItem = lstRetrivedWorkItems[0];
                            secondNextRevTfsWorkItem = lstRetrivedWorkItems[0];
                        }
                    }
                }
                else
                {
                    // Queues the next revision of each side not yet cached; with both missing for
                    // item 10 rev 3 and item 20 rev 5, the request is ids [10,20] with revs [4,6].
                    if (firstNextRevTfsWorkItem == null)
                    {
                        baselineWorkItems.Add(tfsCompositeInfo.FirstWorkItemId);
                        revIds.Add(tfsCompositeInfo.FirstRevisionId + 1);
                    }
                    if (secondNextRevTfsWorkItem == null)
                    {
                        baselineWorkItems.Add(tfsCompositeInfo.SecondWorkItemId);
                        revIds.Add(tfsCompositeInfo.SecondRevisionId + 1);
                    }


                    OperationResult OperationResult = baselineRepository.GetCoreWorkItems(baselineWorkItems, revIds);
                    List<object> lstRetrivedWorkItems = OperationResult.Tag as List<object>;
                    // An empty or missing result leaves the next revisions null; they are returned
                    // that way and skipped when caching.
                    if (lstRetrivedWorkItems != null && lstRetrivedWorkItems.Count > 0)
                    {
                        List<int> workItemIds = new List<int>();
                        if (firstNextRevTfsWorkItem == null)
                        {
                            // A null entry means that revision was not returned, so the item is
                            // queued for the id-only retry below.
                            if (lstRetrivedWorkItems[0] == null)
                            {
                                workItemIds.Add(tfsCompositeInfo.FirstWorkItemId);
                            }
                            else
                            {
                                firstNextRevTfsWorkItem = lstRetrivedWorkItems[0];
                            }
                        }
                        if (secondNextRevTfsWorkItem == null)
                        {
                            // The second side's entry sits at index 1 only when two entries came
                            // back; when only the second side was queued, it is at index 0.
                            var index = lstRetrivedWorkItems.Count == 2 ? 1 : 0;
                            object committedTfsWItem = lstRetrivedWorkItems[index];
                            if (committedTfsWItem == null)
                            {
                                workItemIds.Add(tfsCompositeInfo.SecondWorkItemId);
                            }
                            else
                            {
                                secondNextRevTfsWorkItem = committedTfsWItem;
                            }
                        }

                        // Only items whose next revision came back null are retried.
                        if (workItemIds.Count > 0)
                        {
                            OperationResult = baselineRepository.GetCoreWorkItems(workItemIds);

                            lstRetrivedWorkItems = OperationResult.Tag as List<object>;
                            if (lstRetrivedWorkItems != null && lstRetrivedWorkItems.Count > 0)
                            {
                                if (firstNextRevTfsWorkItem == null)
                                {
                                    firstNextRevTfsWorkItem = lstRetrivedWorkItems[0];
                                }
                                if (secondNextRevTfsWorkItem == null)
                                {
                                    // Mirrors the index rule above: with both ids retried, the
                                    // second result is at index 1.
                                    var index = workItemIds.Count == 2 ? 1 : 0;
                                    secondNextRevTfsWorkItem = lstRetrivedWorkItems[index];
                                }
                            }
                        }
                    }
                }
            }
            

            lstWorkItems = new List<object>();

            ////Updating Cache
            if (!CommonUtility.HasConfigurationState(ConfigurationStateFields.NoCache))
            {
                // Null versions are skipped inside SetWorkItemInCache and existing keys are left
                // unchanged, so writing back versions that came from the cache alters nothing.
                SetWorkItemInCache(tfsCompositeInfo, firstTfsWobject, tfsCompositeInfo.FirstWorkItemId, tfsCompositeInfo.FirstRevisionId, false, true);
                SetWorkItemInCache(tfsCompositeInfo, firstNextRevTfsWorkItem, tfsCompositeInfo.FirstWorkItemId, tfsCompositeInfo.FirstRevisionId + 1, true, true);
                SetWorkItemInCache(tfsCompositeInfo, secondTfsWobject, tfsCompositeInfo.SecondWorkItemId, tfsCompositeInfo.SecondRevisionId, false, false);
                SetWorkItemInCache(tfsCompositeInfo, secondNextRevTfsWorkItem, tfsCompositeInfo.SecondWorkItemId, tfsCompositeInfo.SecondRevisionId + 1, true, false);
            }

            // The returned order is first, second, first next, second next, unlike the four-entry
            // repository result.
            lstWorkItems.Add(firstTfsWobject);
            lstWorkItems.Add(secondTfsWobject);
            lstWorkItems.Add(firstNextRevTfsWorkItem);
            lstWorkItems.Add(secondNextRevTfsWorkItem);

            return lstWorkItems;
        }

        /// <summary>
        /// Stores one version under the user's token and project, creating the outer dictionaries
        /// on demand. Null items are ignored and an existing key is never replaced, so the first
        /// object stored for a key stays until removed.
        /// </summary>
        private void SetWorkItemInCache(TfsCompositeInfo tfsCompositeInfo, object workItem, int workItemId, int revisionId, bool isNextRev, bool isFirst)
        {
            lock (CacheLock)
            {
                if (workItem != null)
                {
                    // The global dictionary is created lazily on the first write.
                    if (Global.WorkItemRepositoryDictionary == null)
                    {
                        Global.WorkItemRepositoryDictionary = new Dictionary<string, WorkItemRepositoryCache>();
                    }

                    WorkItemRepositoryCache workItemRepositoryCache;
                    // One WorkItemRepositoryCache per user token; it holds a dictionary of
                    // projects keyed by TfsProjectUri.
                    if (Global.WorkItemRepositoryDictionary.ContainsKey(tfsCompositeInfo.UserTokenKey))
                    {
                        workItemRepositoryCache = Global.WorkItemRepositoryDictionary[tfsCompositeInfo.UserTokenKey];
                    }
                    else
                    {
                        workItemRepositoryCache = new WorkItemRepositoryCache();
                        workItemRepositoryCache.WorkItemsRepository = new Dictionary<string, TfsProjectInfo>();
                        Global.WorkItemRepositoryDictionary.Add(tfsCompositeInfo.UserTokenKey, workItemRepositoryCache);
                    }


                    // Every write refreshes the user's last-access time, in ticks of local time.
                    workItemRepositoryCache.LastAccessedTicks = DateTime.Now.Ticks;

                    Dictionary<string, TfsProjectInfo> WorkItemsRepository = workItemRepositoryCache.WorkItemsRepository;
                    TfsProjectInfo tfsProjectInfo;
                    // Each project gets its own TfsProjectInfo, whose WorkItemCollection holds the
                    // keyed versions.
                    if (WorkItemsRepository.ContainsKey(tfsCompositeInfo.TfsProjectUri))
                    {
                        tfsProjectInfo = WorkItemsRepository[tfsCompositeInfo.TfsProjectUri];
                    }
                    else
                    {
                        tfsProjectInfo = new TfsProjectInfo();
                        WorkItemsRepository.Add(tfsCompositeInfo.TfsProjectUri, tfsProjectInfo);
                    }


                    if (isNextRev)
                    {
                        string baselineTime = string.Empty;
                        if (isFirst)
                        {
                            // DateTime.MaxValue stands for no baseline time, and the time segment
                            // is then left out of the key.
                            if (tfsCompositeInfo.FirstBaselineCreatedTime != DateTime.MaxValue)
                            {
                                baselineTime = tfsCompositeInfo.FirstBaselineCreatedTime.ToString(CultureInfo.InvariantCulture)+"_";
                            }
                        }
                        else
                        {
                            if (tfsCompositeInfo.SecondBaselineCreatedTime != DateTime.MaxValue)
                            {
                                baselineTime = tfsCompositeInfo.SecondBaselineCreatedTime.ToString(CultureInfo.InvariantCulture) + "_";
                            }
                        }

                        // Key example for next revision 4 of item 10 on the first side with no
                        // baseline time: 'NextRev_10,4'. On the second side with
                        // IsCurrentOfSecondWorkItem set it becomes 'NextRev_CurrentVer_10,4', and
                        // a baseline time adds its invariant-culture text plus '_' before the id.
                        string workItemKey = CONST_NEXT_REVISION + (!isFirst && tfsCompositeInfo.IsCurrentOfSecondWorkItem ? CONST_CURRENT_VERSION : string.Empty) + baselineTime + workItemId.ToString() + "," + revisionId.ToString();
                        // First write wins; a later object for the same key is dropped.
                        if (!tfsProjectInfo.WorkItemCollection.ContainsKey(workItemKey))
                        {
                            tfsProjectInfo.WorkItemCollection.Add(workItemKey, workItem);
                        }
                    }
                    else
                    {
                        // Current-revision keys never include the baseline time, for example
                        // '20,5' or 'CurrentVer_20,5'.
                        string workItemKey = ((!isFirst && tfsCompositeInfo.IsCurrentOfSecondWorkItem) ? CONST_CURRENT_VERSION : string.Empty) + workItemId.ToString() + "," + revisionId.ToString();
                        if (!tfsProjectInfo.WorkItemCollection.ContainsKey(workItemKey))
                        {
                            tfsProjectInfo.WorkItemCollection.Add(workItemKey, workItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up one version using the same user, project and key layout that SetWorkItemInCache
        /// writes. It returns null when any level is missing or when the NoCache state is set.
        /// </summary>
        private object GetWorkItemFromCache(TfsCompositeInfo tfsCompositeInfo, int workItemId, int revisionId, bool isNextRev, bool isFirst)
        {
            object workItem = null;

            // With caching disabled every lookup misses, so GetWorkItems goes to the repository
            // each time.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.NoCache))
            {
                return null;
            }

            lock (CacheLock)
            {
                // Each level is checked for null, emptiness and the key before indexing, so a
                // partly built cache simply misses.
                if (Global.WorkItemRepositoryDictionary != null && Global.WorkItemRepositoryDictionary.Count > 0 &&
                    Global.WorkItemRepositoryDictionary.ContainsKey(tfsCompositeInfo.UserTokenKey))
                {
                    WorkItemRepositoryCache workItemRepositoryCache = Global.WorkItemRepositoryDictionary[tfsCompositeInfo.UserTokenKey];

                    // A hit on the user entry refreshes its last-access time even when the item
                    // itself is not found.
                    workItemRepositoryCache.LastAccessedTicks = DateTime.Now.Ticks;

                    Dictionary<string, TfsProjectInfo> WorkItemsRepository = workItemRepositoryCache.WorkItemsRepository;
                    if (WorkItemsRepository != null && WorkItemsRepository.Count > 0 && WorkItemsRepository.ContainsKey(tfsCompositeInfo.TfsProjectUri))
                    {
                        TfsProjectInfo tfsProjectInfo = WorkItemsRepository[tfsCompositeInfo.TfsProjectUri];
                        if (tfsProjectInfo != null)
                        {
                            Dictionary<string, object> WorkItemCollection = tfsProjectInfo.WorkItemCollection;
                            if (WorkItemCollection != null && WorkItemCollection.Count > 0)
                            {
                                if (isNextRev)
                                {
                                    string baselineTime = string.Empty;
                                    if (isFirst)
                                    {
                                        if (tfsCompositeInfo.FirstBaselineCreatedTime != DateTime.MaxValue)
                                        {
                                            baselineTime = tfsCompositeInfo.FirstBaselineCreatedTime.ToString(CultureInfo.InvariantCulture) + "_";
                                        }
                                    }
                                    else
                                    {
                                        if (tfsCompositeInfo.SecondBaselineCreatedTime != DateTime.MaxValue)
                                        {
                                            baselineTime = tfsCompositeInfo.SecondBaselineCreatedTime.ToString(CultureInfo.InvariantCulture) + "_";
                                        }
                                    }
                                    // Here the CurrentVer_ segment depends only on
                                    // IsCurrentOfSecondWorkItem, whichever side isFirst names.
                                    string workItemKey = CONST_NEXT_REVISION +
                                                         (tfsCompositeInfo.IsCurrentOfSecondWorkItem
                                                             ? CONST_CURRENT_VERSION
                                                             : string.Empty) + baselineTime + workItemId.ToString() + "," + revisionId.ToString();

                                    if (WorkItemCollection.ContainsKey(workItemKey))
                                    {
                                        workItem = WorkItemCollection[workItemKey];
                                    }
                                }
                                else
                                {
                                    string workItemKey = (tfsCompositeInfo.IsCurrentOfSecondWorkItem
                                                             ? CONST_CURRENT_VERSION
                                                             : string.Empty) + workItemId.ToString() + "," + revisionId.ToString();

                                    if (WorkItemCollection.ContainsKey(workItemKey))
                                    {
                                        workItem = WorkItemCollection[workItemKey];
                                    }
                                }
                            }
                        }
                    }
                }
            }


            return workItem;
        }

        /// <summary>
        /// Deletes the entry built with the same key layout as GetWorkItemFromCache; nothing is
        /// removed if any level of the cache is missing.
        /// </summary>
        internal object RemoveWorkItemFromCache(TfsCompositeInfo tfsCompositeInfo, int workItemId, int revisionId, bool isNextRev, bool isFirst)
        {
            object workItem = null;

            lock (CacheLock)
            {
                if (Global.WorkItemRepositoryDictionary != null && Global.WorkItemRepositoryDictionary.Count > 0 &&
                    Global.WorkItemRepositoryDictionary.ContainsKey(tfsCompositeInfo.UserTokenKey))
                {
                    WorkItemRepositoryCache workItemRepositoryCache = Global.WorkItemRepositoryDictionary[tfsCompositeInfo.UserTokenKey];

                    // Same walk as in GetWorkItemFromCache, including the refresh of the user's
                    // last-access time.
                    workItemRepositoryCache.LastAccessedTicks = DateTime.Now.Ticks;

                    Dictionary<string, TfsProjectInfo> WorkItemsRepository = workItemRepositoryCache.WorkItemsRepository;
                    if (WorkItemsRepository != null && WorkItemsRepository.Count > 0 && WorkItemsRepository.ContainsKey(tfsCompositeInfo.TfsProjectUri))
                    {
                        TfsProjectInfo tfsProjectInfo = WorkItemsRepository[tfsCompositeInfo.TfsProjectUri];
                        if (tfsProjectInfo != null)
                        {
                            Dictionary<string, object> WorkItemCollection = tfsProjectInfo.WorkItemCollection;
                            if (WorkItemCollection != null && WorkItemCollection.Count > 0)
                            {
                                if (isNextRev)
                                {
                                    string baselineTime = string.Empty;
                                    if (isFirst)
                                    {
                                        if (tfsCompositeInfo.FirstBaselineCreatedTime != DateTime.MaxValue)
                                        {
                                            baselineTime = tfsCompositeInfo.FirstBaselineCreatedTime.ToString(CultureInfo.InvariantCulture) + "_";
                                        }
                                    }
                                    else
                                    {
                                        if (tfsCompositeInfo.SecondBaselineCreatedTime != DateTime.MaxValue)
                                        {
                                            baselineTime = tfsCompositeInfo.SecondBaselineCreatedTime.ToString(CultureInfo.InvariantCulture) + "_";
                                        }
                                    }
                                    string workItemKey = CONST_NEXT_REVISION +
                                                         (tfsCompositeInfo.IsCurrentOfSecondWorkItem
                                                             ? CONST_CURRENT_VERSION
                                                             : string.Empty) + baselineTime + workItemId.ToString() + "," + revisionId.ToString();

                                    if (WorkItemCollection.ContainsKey(workItemKey))
                                    {
                                        WorkItemCollection.Remove(workItemKey);
                                    }
                                }
                                else
                                {
                                    string workItemKey = (tfsCompositeInfo.IsCurrentOfSecondWorkItem
                                                             ? CONST_CURRENT_VERSION
                                                             : string.Empty) + workItemId.ToString() + "," + revisionId.ToString();

                                    if (WorkItemCollection.ContainsKey(workItemKey))
                                    {
                                        WorkItemCollection.Remove(workItemKey);
                                    }
                                }
                            }
                        }
                    }
                }
            }


            return workItem;
        }
    }
}
