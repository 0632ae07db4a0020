/*
 * Supports the baseline WCF service in comparing two baselines, or a baseline with the current
 * work item state. Each public method resolves a persistence server for the request, builds a
 * BaselineRepository over it, runs one comparison or count operation and unwraps the Tag of the
 * returned OperationResult, logging the elapsed time and returning null or -1 when no result is
 * produced. The private helpers serve comparisons of single items. GetAllBaselineWorkItemInfos
 * loads both baselines through GetBaselineFromCache, falling back to the repository; that cache is
 * held per access token, either in Redis or in the Global.AllBaselines dictionary. GetWorkItems
 * fetches two work items at their stored and next revisions, and GetReviewDirectLinksInfo fills
 * direct-link data for the first item of a review. The public methods and those two baseline and
 * review helpers catch and log exceptions, while GetBaselineFromCache and the work item fetchers
 * let them propagate.
 */
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using torneTo.Web.Services.Common;
using System.ServiceModel.Web;
using System.Web;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Implementation of BaseLine Service Interface
    /// </summary>
    public partial class BaselineService : IBaselineService
    {
        /// <summary>
        /// Fills direct-link information for the first work item of a review, where the review ID
        /// comes from Item1Id; passing an existing directLinksInfo lets a caller add to a partly
        /// filled object instead of starting fresh.
        /// </summary>
        private WorkItemsDirectLinksInfo GetReviewDirectLinksInfo(WorkItemsToCompare workItemsToCompare, IPersistenceServer persistenceServer, WorkItemsDirectLinksInfo directLinksInfo = null)
        {
            DebugLogger.LogStart("BaselineService", "GetReviewDirectLinksInfo");

            // When directLinksInfo is supplied, that same instance is modified and returned, so
            // the caller's object reflects every change made below.
            WorkItemsDirectLinksInfo returnDirectLinksInfo = directLinksInfo == null ? new WorkItemsDirectLinksInfo() : directLinksInfo;
            try
            {
                ReviewRepository reviewRepository = new ReviewRepository(persistenceServer);
                int reviewID = 0;
                // A non-numeric Item1Id leaves result false, so nothing is looked up and the info
                // object comes back unchanged.
                bool result = int.TryParse(workItemsToCompare.Item1Id, out reviewID);
                bool firstItemHasDirectLinks = false;
                // Work is skipped when the first item is already marked as having direct links,
                // which avoids reloading metadata for an object that was filled earlier.
                if (result && !returnDirectLinksInfo.IsFirstItemDirectLinksExist)
                {
                    ReviewMetaInfo reviewMetaInfo = reviewRepository.GetReviewMetaInfoFromMongo(reviewID, true);
                    if (reviewMetaInfo != null)
                    {
                        // The flag is copied from this review's own metadata, so it stays false
                        // even when only the source review has direct links.
                        returnDirectLinksInfo.IsFirstItemDirectLinksExist = reviewMetaInfo.IsDirectLinksExists;

                        if (!reviewMetaInfo.IsDirectLinksExists)
                        {
                            // A review without direct links of its own may come from a source
                            // review that has them; in that case only the local
                            // firstItemHasDirectLinks flag is set.
                            if (reviewMetaInfo.SorurceReviewInfo != null)
                            {
                                DebugLogger.LogInfo("Review has direct links property IsDirectLinksExists is false but Source Review has.");
                                int sourceReviewID = reviewMetaInfo.SorurceReviewInfo.ReviewId;
                                if (sourceReviewID > 0)
                                {
                                    ReviewMetaInfo srcReviewMetaInfo = reviewRepository.GetReviewMetaInfoFromMongo(sourceReviewID, true);
                                    if (srcReviewMetaInfo.IsDirectLinksExists)
                                        firstItemHasDirectLinks = srcReviewMetaInfo.IsDirectLinksExists;
                                }
                            }
                        }
                        // Either this review or its source having direct links leads into this
                        // branch, but the links themselves are always read from this review's own
                        // WorkItemsDirectLinkInfoCollection. Example: review 42 has
                        // IsDirectLinksExists false and its source review 7 has true, so the links
                        // of the entry for FirstWorkItemId are read from review 42's collection.
                        if (reviewMetaInfo.IsDirectLinksExists || firstItemHasDirectLinks)
                        {
                            DebugLogger.LogInfo("Review has direct links and property IsDirectLinksExists is true");
                            // Only the hierarchy entry whose Id equals FirstWorkItemId is used;
                            // its child Links are that item's direct links.
                            WorkItemHierarchyInfo hierarchyInfo = reviewMetaInfo.WorkItemsDirectLinkInfoCollection.Find(x => x.Id == workItemsToCompare.FirstWorkItemId);
                            if (hierarchyInfo != null)
                            {
                                // The revision stored with the hierarchy entry is recorded, so the
                                // caller knows which revision of the first item the links belong
                                // to.
                                returnDirectLinksInfo.FirstWorkItemRevisionNumber = hierarchyInfo.RevisionId;
                                if (hierarchyInfo.Links != null && hierarchyInfo.Links.Count > 0)
                                {
                                    BAL.LinkInfo workItemLink = null;
                                    // A new list replaces any list that was already on the info
                                    // object, so links from an earlier call are discarded rather
                                    // than merged.
                                    returnDirectLinksInfo.FirstWorkItemsDirectLinkInfos = new List<BAL.LinkInfo>();
                                    foreach (WorkItemHierarchyInfo linkHierarchyInfo in hierarchyInfo.Links)
                                    {
                                        // Each child hierarchy entry becomes one LinkInfo holding
                                        // only the related item's ID and the link type; other
                                        // fields of the child are not carried over.
                                        workItemLink = new BAL.LinkInfo()
                                        {
                                            RelatedWorkItemId = linkHierarchyInfo.Id,
                                            LinkType = linkHierarchyInfo.LinkType
                                        };

                                        returnDirectLinksInfo.FirstWorkItemsDirectLinkInfos.Add(workItemLink);
                                    }
                                }
                                else
                                {
                                    DebugLogger.LogInfo("Review has direct links property IsDirectLinksExists is true but count is " + hierarchyInfo.Links.Count);
                                }
                            }
                            else
                            {
                                DebugLogger.LogInfo("Review has direct links and property IsDirectLinksExists is true but hierarchyInfo is null.");
                            }
                        }
                        else
                        {
                            DebugLogger.LogInfo("Review direct link is false");
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo("Unable to get Review Meta Info");
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, and whatever was filled before the
                // exception is still returned to the caller.
                DebugLogger.LogError("BaselineService -- GetReviewDirectLinksInfo " + ex.Message);
            }

            DebugLogger.LogEnd("BaselineService", "GetReviewDirectLinksInfo");
            // The returned object is never null; it is the supplied instance or a fresh one.
            return returnDirectLinksInfo;
        }

        /// <summary>
        /// For two baseline items, it will get all the work items corresponding to each baseline.
        /// </summary>
        /// <param name="workItemsToCompare"></param>
        /// <param name="persistenceServer"></param>
        /// <param name="baselineRepository"></param>
        /// <returns></returns>
        private WorkItemInfoCollection GetAllBaselineWorkItemInfos(WorkItemsToCompare workItemsToCompare, IPersistenceServer persistenceServer, IBaselineRepository baselineRepository)
        {

            // Returns the combined work item infos of the two baselines named in Item1Id and
            // Item2Id, first baseline's items followed by the second's.
            DebugLogger.LogStart("BaselineService", "GetAllBaselineWorkItemInfos");
            WorkItemInfoCollection workItemInfoCollection = new WorkItemInfoCollection();

            try
            {
                Baseline baseline1 = null;
                Baseline baseline2 = null;

                if (!string.IsNullOrEmpty(workItemsToCompare.Item1Id))
                {
                    try
                    {
                        // The per-token cache is tried first, and the repository is used only when
                        // the cache returns null, which includes the case where the project is not
                        // cached at all.
                        baseline1 = GetBaselineFromCache(workItemsToCompare.Item1Id, persistenceServer, baselineRepository, workItemsToCompare.TZOffset);
                        if (baseline1 == null)
                        {
                            baseline1 = baselineRepository.GetBaseline(workItemsToCompare.Item1Id, workItemsToCompare.TZOffset);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here is only logged, and baseline1 stays null, so the second
                        // baseline can still contribute its items.
                        DebugLogger.LogInfo("Exception occurs while get FIRST baseline from cache" + ex.Message);
                    }
                }

                // The second baseline is skipped when its label matches the first while ignoring
                // case, so comparing "BL1" with "bl1" adds that baseline's items only once.
                if (!string.IsNullOrEmpty(workItemsToCompare.Item2Id) && string.Compare(workItemsToCompare.Item1Id, workItemsToCompare.Item2Id, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    try
                    {
                        baseline2 = GetBaselineFromCache(workItemsToCompare.Item2Id, persistenceServer, baselineRepository, workItemsToCompare.TZOffset);
                        if (baseline2 == null)
                        {
                            baseline2 = baselineRepository.GetBaseline(workItemsToCompare.Item2Id, workItemsToCompare.TZOffset);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogInfo("Exception occurs while get SECOND baseline from cache" + ex.Message);
                    }
                }

                // Baselines that are missing or have no work items add nothing, so the result can
                // be empty but is not null.
                if (baseline1 != null && baseline1.WorkItemInfos != null && baseline1.WorkItemInfos.Count > 0)
                {
                    workItemInfoCollection.AddRange(baseline1.WorkItemInfos);
                }

                if (baseline2 != null && baseline2.WorkItemInfos != null && baseline2.WorkItemInfos.Count > 0)
                {
                    workItemInfoCollection.AddRange(baseline2.WorkItemInfos);
                }
            }
            catch (Exception ex)
            {
                // Only the inner exception is written to the log here; the collection gathered so
                // far is still returned.
                DebugLogger.LogError("BaselineService GetAllBaselineWorkItemInfos Error : " + ex.InnerException);
            }
            DebugLogger.LogEnd("BaselineService", "GetAllBaselineWorkItemInfos");
            return workItemInfoCollection;
        }

        /// <summary>
        /// Looks up a baseline by label in the cache held for the caller's access token and the
        /// project currently set on the persistence server, returning null when the token or
        /// project has no cache entry.
        /// </summary>
        private Baseline GetBaselineFromCache(string baselineLabel, IPersistenceServer persistenceServer, IBaselineRepository baselineRepository, double tzoffset, string accessTokenKey = null)
        {
            DebugLogger.LogStart("BaselineService", "GetBaselineFromCache");

            var ticksRetrivalStart = DateTime.Now.Ticks;

            Baseline baseline = null;
            // When no token is passed, it is taken from the "tokenkey" request header; outside an
            // HTTP request the token stays null or empty.
            if (string.IsNullOrEmpty(accessTokenKey))
            {
                if (HttpContext.Current != null && HttpContext.Current.Request.Headers != null)
                    accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            }
            BaselinesCache cache = null;
            Dictionary<string, BaselinesCache> dict = null;
            // With the load balancer enabled, the cache lives in Redis so that every server sees
            // the same data; otherwise it lives in the process-wide Global.AllBaselines
            // dictionary.
            if (Global.EnableLoadBalancer)
            {
                if (RedisHelper.KeyExist(accessTokenKey + " : Baseline"))
                {
                    // The Redis value is a JSON dictionary from access token to BaselinesCache,
                    // stored under the key made of the token followed by " : Baseline".
                    dict = JsonConvert.DeserializeObject<Dictionary<string, BaselinesCache>>(RedisHelper.LoadFromCache(accessTokenKey + " : Baseline"));
                    // Reading the entry renews its expiry to 1440 minutes, which is 24 hours, so a
                    // cache in active use does not expire.
                    RedisHelper.SetKeyExpire(accessTokenKey + " : Baseline", TimeSpan.FromMinutes(1440));
                    // The entry for this token is taken from the deserialized dictionary, so any
                    // change to cache below also changes dict and is written back when dict is
                    // serialized.
                    cache = dict[accessTokenKey];
                }
            }
            else
            {
                // In-memory mode hands back the shared BaselinesCache object itself, so changes
                // made to it below are seen by later calls without a save.
                if (Global.AllBaselines.ContainsKey(accessTokenKey))
                {
                    cache = Global.AllBaselines[accessTokenKey];
                }
            }
            if (cache != null)
            {
                // The access time is recorded on the cache object; in Redis mode this reaches the
                // store only if the dictionary is saved again below.
                cache.LastAccessedTicks = DateTime.Now.Ticks;

                Dictionary<string, BaselineCollection> projectCache = cache.ProjectBasedBaselines;

                // Baselines are grouped by project URI, taken from the "SetProjectUri" server
                // setting; a project with no group gives a null result.
                if (projectCache.ContainsKey(persistenceServer.ServerSettings.Settings["SetProjectUri"].ToString()))
                {
                    BaselineCollection baselineCollection = projectCache[persistenceServer.ServerSettings.Settings["SetProjectUri"].ToString()];

                    // Labels are matched with ordinal, case-sensitive string equality.
                    baseline = baselineCollection.Find(b => b.BaselineLabel == baselineLabel);

                    // Baseline not found in local cache. 
                    // But, Baseline that this client is interest in might have been cached by other client. 
                    // Refresh the cache and look for the Baseline. 
                    if (baseline == null)
                    {
                        // On a cache miss the baseline is loaded from the repository with the
                        // caller's time zone offset and then added to this project's collection.
                        baseline = baselineRepository.GetBaseline(baselineLabel, tzoffset);
                        if (baseline != null)
                        {
                            baselineCollection.Add(baseline);
                            // In Redis mode the whole token dictionary is serialized and saved
                            // again with a fresh 24-hour expiry, so the added baseline is
                            // available to every server.
                            if (Global.EnableLoadBalancer)
                                RedisHelper.SaveInCache(accessTokenKey + " : Baseline", JsonConvert.SerializeObject(dict), TimeSpan.FromMinutes(1440));
                            DebugLogger.LogDebug("Baselinefoundfromcache::" + baseline.BaselineLabel);
                        }
                    }
                }
            }
            // The variable is reused to hold the elapsed ticks, and the Second field of a DateTime
            // built from them is written to the log.
            ticksRetrivalStart = DateTime.Now.Ticks - ticksRetrivalStart;
            DebugLogger.LogInfo("Time taken to get Baseline from Cache is: " + new DateTime(ticksRetrivalStart).Second + "secs.");

            DebugLogger.LogEnd("BaselineService", "GetBaselineFromCache");

            return baseline;
        }

        /// <summary>
        /// Fetches the work items described by tfsCompositeInfo by handing the request to a new
        /// TfsDataRetrievalManager.
        /// </summary>
        private List<object> GetWorkItemsFromCache(TfsCompositeInfo tfsCompositeInfo, IPersistenceServer persistenceServer)
        {
            DebugLogger.LogStart("BaselineService", "GetWorkItemsFromCache");

            TfsDataRetrievalManager tfsDataRetrievalManager = new TfsDataRetrievalManager();

            DebugLogger.LogEnd("BaselineService", "GetWorkItemsFromCache");

            // The end of the method is logged before the retrieval call runs, so any time spent in
            // GetWorkItems falls outside the logged start and end.
            return tfsDataRetrievalManager.GetWorkItems(tfsCompositeInfo, persistenceServer);
        }

        /// <summary>
        /// Fetches two work items, each at its recorded revision and at the following revision; the
        /// following revision serves to find a work item's old path.
        /// </summary>
        private List<object> GetWorkItems(TfsCompositeInfo tfsCompositeInfo, IPersistenceServer persistenceServer)
        {
            DebugLogger.LogStart("BaselineService", "GetWorkItems");
            List<object> workItems = new List<object>();

            // The batch call takes arrays of IDs and revisions, so every value is wrapped in a
            // one-element array.
            int[] firstWorkItemIdArr = new int[1];
            int[] secondWorkItemIdArr = new int[1];

            int[] firstRevisionArr = new int[1];
            int[] secondRevisionArr = new int[1];

            int[] firstRevisionNextArr = new int[1];
            int[] secondRevisionNextArr = new int[1];
            // A revision of -1 is passed as the fallback request when the next revision cannot be
            // used.
            int[] revisionMinusArr = { -1 };

            firstWorkItemIdArr[0] = tfsCompositeInfo.FirstWorkItemId;
            secondWorkItemIdArr[0] = tfsCompositeInfo.SecondWorkItemId;

            firstRevisionArr[0] = tfsCompositeInfo.FirstRevisionId;
            secondRevisionArr[0] = tfsCompositeInfo.SecondRevisionId;

            // Example: a first item at revision 5 is also requested at revision 6, and the state
            // stored at revision 6 is used as the "old" view.
            firstRevisionNextArr[0] = tfsCompositeInfo.FirstRevisionId + 1;
            secondRevisionNextArr[0] = tfsCompositeInfo.SecondRevisionId + 1;

            // Get the WI with the current revision
            List<IServerElement> item1 = persistenceServer.ServerElements.GetItemsInBatchAsync(firstWorkItemIdArr.ToArray(), firstRevisionArr, false, true, true).Result;
            // Each batch call is awaited synchronously through Result, so the four requests run
            // one after another.
            List<IServerElement> item2 = persistenceServer.ServerElements.GetItemsInBatchAsync(secondWorkItemIdArr.ToArray(), secondRevisionArr, false, true, true).Result;

            // Get the WI with the next revision - To get the old path
            List<IServerElement> item1Old = persistenceServer.ServerElements.GetItemsInBatchAsync(firstWorkItemIdArr.ToArray(), firstRevisionNextArr, false, true, true).Result;
            List<IServerElement> item2Old = persistenceServer.ServerElements.GetItemsInBatchAsync(secondWorkItemIdArr.ToArray(), secondRevisionNextArr, false, true, true).Result;

            // AddingCurrent reivision WI to results
            if (item1[0] != null)
                workItems.Add(item1[0]);

            // In the usual case the result list holds four entries in this order: first current,
            // second current, first next, second next.
            if (item2[0] != null)
                workItems.Add(item2[0]);

            // When nothing comes back for the next revision, the current revision of the first
            // item is added again, keeping the next-revision slot filled.
            if (item1Old == null || item1Old.Count == 0)
            {
                workItems.Add(item1[0]);
            }
            else
            {
                // Adding the next revision WI to results
                if (item1Old[0] != null)
                {
                    // The next-revision item fills the slot of the first item's old state.
                    workItems.Add(item1Old[0]);
                }
                else
                {
                    // When the requested next revision is exactly one past the current one, the
                    // current item is repeated in place of the missing next revision.
                    if (firstRevisionNextArr[0] - 1 == firstRevisionArr[0])
                    {
                        if (item1[0] != null)
                            workItems.Add(item1[0]);
                    }
                    else
                    {
                        // In the remaining case the item is requested with revision -1 and added
                        // if present.
                        item1Old = persistenceServer.ServerElements.GetItemsInBatchAsync(firstWorkItemIdArr.ToArray(), revisionMinusArr, false, true, true).Result;
                        if (item1Old[0] != null)
                            workItems.Add(item1Old[0]);
                    }
                }
            }

            // The second item's next-revision slot is filled by the same rules as the first's.
            if (item2Old == null || item2Old.Count == 0)
            {
                workItems.Add(item2[0]);
            }
            else
            {
                if (item2Old[0] != null)
                {
                    workItems.Add(item2Old[0]);
                }
                else
                {
                    if (secondRevisionNextArr[0] - 1 == secondRevisionArr[0])
                    {
                        if (item2[0] != null)
                            workItems.Add(item2[0]);
                    }
                    else
                    {
                        item2Old = persistenceServer.ServerElements.GetItemsInBatchAsync(secondWorkItemIdArr.ToArray(), revisionMinusArr, false, true, true).Result;
                        if (item2Old[0] != null)
                            workItems.Add(item2Old[0]);
                    }
                }
            }

            DebugLogger.LogEnd("BaselineService", "GetWorkItems");
            // Callers read the items by position, so the order in which they were added above
            // matters.
            return workItems;
        }

        /// <summary>
        /// Returns one page of the comparison between two baselines, or null when no persistence
        /// server is available, the repository reports a status other than Success, or an exception
        /// occurs.
        /// </summary>
        public BaselineWorkItemComparisonResultCollection GetBaselineComparisonResult(string firstBaseline, string secondBaseline, int pageNumber, int pageSize, bool isContextualComparison)
        {
            DebugLogger.LogStart("BaselineService", "GetBaselineComparisonResult");
            var ticksRetrivalStart = DateTime.Now.Ticks;
            BaselineWorkItemComparisonResultCollection comparisonResult = null;
            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                // A server without baseline persistence is treated the same as no server, and the
                // method returns null.
                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    IBaselineRepository baselineRepository = new BaselineRepository(persistenceServer);

                    // Paging and the contextual flag are passed straight to the repository; this
                    // method does not check their values.
                    OperationResult comparisonResultTask = baselineRepository.ExecuteBaselineComparison(firstBaseline, secondBaseline, pageNumber, pageSize, isContextualComparison);
                    // On Success the Tag is expected to hold a
                    // BaselineWorkItemComparisonResultCollection; any other status leaves the
                    // result null.
                    if (comparisonResultTask.OperationStatus == OperationStatusTypes.Success)
                        comparisonResult = (BaselineWorkItemComparisonResultCollection)comparisonResultTask.Tag;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticksRetrivalStart = DateTime.Now.Ticks - ticksRetrivalStart;
            // Elapsed ticks are turned into a DateTime counted from its minimum value, so its
            // Minute and Second fields read as the elapsed minutes and seconds; for example, 75
            // seconds logs as 1 min 15 secs.
            DateTime ts = new DateTime(ticksRetrivalStart);
            DebugLogger.LogInfo("Time taken to get baselines comparison result (" + firstBaseline + " and " + secondBaseline + ") is: " + ts.Minute + " mins " + ts.Second + " secs. page = " + pageNumber + " return collection count = " + (comparisonResult != null ? comparisonResult.Count : 0));

            DebugLogger.LogEnd("BaselineService", "GetBaselineComparisonResult");
            return comparisonResult;
        }

        /// <summary>
        /// Returns the number of differences between two baselines, or -1 when the count could not
        /// be obtained.
        /// </summary>
        public int GetBaselineComparisonCount(string firstBaseline, string secondBaseline)
        {
            DebugLogger.LogStart("BaselineService", "GetBaselineComparisonCount");
            var ticksRetrivalStart = DateTime.Now.Ticks;
            // -1 marks failure, which keeps it apart from a real count of zero.
            int comparisonCount = -1;
            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                // Unlike the result methods, only a null server is checked here;
                // BaselinePersistance is not.
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    IBaselineRepository baselineRepository = new BaselineRepository(persistenceServer);
                    OperationResult comparisonCountTask = baselineRepository.ExecuteBaselineComparisonCount(firstBaseline, secondBaseline);
                    // The Tag is unboxed to int on Success; any other status leaves -1.
                    if (comparisonCountTask.OperationStatus == OperationStatusTypes.Success)
                        comparisonCount = (int)comparisonCountTask.Tag;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticksRetrivalStart = DateTime.Now.Ticks - ticksRetrivalStart;
            DateTime ts = new DateTime(ticksRetrivalStart);
            DebugLogger.LogInfo("Time taken to get baselines comparison result (" + firstBaseline + " and " + secondBaseline + ") is: " + ts.Minute + " mins " + ts.Second + " secs.");

            DebugLogger.LogEnd("BaselineService", "GetBaselineComparisonCount");
            return comparisonCount;
        }

        /// <summary>
        /// Returns the count from the repository's query-type comparison of two baselines, or -1 on
        /// failure, following the same steps as GetBaselineComparisonCount.
        /// </summary>
        public int GetBaselineComparisonQueryTypeCount(string firstBaseline, string secondBaseline)
        {
            DebugLogger.LogStart("BaselineService", "GetBaselineComparisonQueryTypeCount");
            var ticksRetrivalStart = DateTime.Now.Ticks;
            int comparisonCount = -1;
            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    IBaselineRepository baselineRepository = new BaselineRepository(persistenceServer);
                    // Only the repository operation differs from GetBaselineComparisonCount; the
                    // status check and the unboxing of Tag are the same.
                    OperationResult comparisonCountTask = baselineRepository.ExecuteBaselineComparisonQueryTypeCount(firstBaseline, secondBaseline);
                    if (comparisonCountTask.OperationStatus == OperationStatusTypes.Success)
                        comparisonCount = (int)comparisonCountTask.Tag;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticksRetrivalStart = DateTime.Now.Ticks - ticksRetrivalStart;
            DateTime ts = new DateTime(ticksRetrivalStart);
            DebugLogger.LogInfo("Time taken to get baselines comparison result (" + firstBaseline + " and " + secondBaseline + ") is: " + ts.Minute + " mins " + ts.Second + " secs.");

            DebugLogger.LogEnd("BaselineService", "GetBaselineComparisonQueryTypeCount");
            return comparisonCount;
        }

        /// <summary>
        /// Returns one page of the query comparison between two baselines, using the same guards,
        /// status check and null-on-failure rule as GetBaselineComparisonResult.
        /// </summary>
        public BaselineWorkItemComparisonResultCollection GetBaselineQueryComparisonResult(string firstBaseline, string secondBaseline, int pageNumber, int pageSize, bool isContextualComparison)
        {
            DebugLogger.LogStart("BaselineService", "GetBaselineQueryComparisonResult");
            var ticksRetrivalStart = DateTime.Now.Ticks;
            BaselineWorkItemComparisonResultCollection comparisonResult = null;
            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    IBaselineRepository baselineRepository = new BaselineRepository(persistenceServer);

                    // The repository's query comparison operation is used here; the arguments are
                    // passed through exactly as GetBaselineComparisonResult passes them.
                    OperationResult comparisonResultTask = baselineRepository.ExecuteBaselineQueryComparison(firstBaseline, secondBaseline, pageNumber, pageSize, isContextualComparison);
                    if (comparisonResultTask.OperationStatus == OperationStatusTypes.Success)
                        comparisonResult = (BaselineWorkItemComparisonResultCollection)comparisonResultTask.Tag;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticksRetrivalStart = DateTime.Now.Ticks - ticksRetrivalStart;
            DateTime ts = new DateTime(ticksRetrivalStart);
            DebugLogger.LogInfo("Time taken to get baselines comparison result (" + firstBaseline + " and " + secondBaseline + ") is: " + ts.Minute + " mins " + ts.Second + " secs.");

            DebugLogger.LogEnd("BaselineService", "GetBaselineQueryComparisonResult");
            return comparisonResult;
        }

        /// <summary>
        /// Returns one page comparing a single baseline with the current state of its work items,
        /// where comparedBaselineType is passed through to the repository unchanged.
        /// </summary>
        public BaselineWorkItemComparisonResultCollection GetBaselineComparisonResultWithCurrentState(string baseline, int pageNumber, int pageSize, bool isContextualComparison, string comparedBaselineType)
        {
            DebugLogger.LogStart("BaselineService", "GetBaselineComparisonResultWithCurrentState");
            var ticksRetrivalStart = DateTime.Now.Ticks;
            BaselineWorkItemComparisonResultCollection comparisonResult = null;
            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    IBaselineRepository baselineRepository = new BaselineRepository(persistenceServer);

                    // The result is null unless the repository reports Success.
                    OperationResult comparisonResultTask = baselineRepository.ExecuteBaselineComparisonWithCurrentState(baseline, pageNumber, pageSize, isContextualComparison, comparedBaselineType);
                    if (comparisonResultTask.OperationStatus == OperationStatusTypes.Success)
                        comparisonResult = (BaselineWorkItemComparisonResultCollection)comparisonResultTask.Tag;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticksRetrivalStart = DateTime.Now.Ticks - ticksRetrivalStart;
            DateTime ts = new DateTime(ticksRetrivalStart);
            DebugLogger.LogInfo("Time taken to get baselines comparison result with curr state (" + baseline + ") is: " + ts.Minute + " mins " + ts.Second + "secs.");

            DebugLogger.LogEnd("BaselineService", "GetBaselineComparisonResultWithCurrentState");
            return comparisonResult;
        }

        /// <summary>
        /// Compares a single baseline with current state over the index range firstIndex to
        /// lastIndex, passing the caller's existing gridData and the persistence server on to the
        /// repository.
        /// </summary>
        public BaselineWorkItemComparisonResultCollection GetBaselineComparisonResultWithCurrentStateByPageSize(string baseline, int firstIndex, int lastIndex, BaselineWorkItemComparisonResultCollection gridData)
        {
            // The start and end entries are logged under the name
            // GetBaselineComparisonResultWithCurrentState, so they match that method's entries in
            // the log.
            DebugLogger.LogStart("BaselineService", "GetBaselineComparisonResultWithCurrentState");
            var ticksRetrivalStart = DateTime.Now.Ticks;
            BaselineWorkItemComparisonResultCollection comparisonResult = null;
            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    IBaselineRepository baselineRepository = new BaselineRepository(persistenceServer);

                    // This overload of ExecuteBaselineComparisonWithCurrentState takes index
                    // bounds and grid data instead of a page number and size.
                    OperationResult comparisonResultTask = baselineRepository.ExecuteBaselineComparisonWithCurrentState(baseline, firstIndex, lastIndex, gridData, persistenceServer);
                    if (comparisonResultTask.OperationStatus == OperationStatusTypes.Success)
                        comparisonResult = (BaselineWorkItemComparisonResultCollection)comparisonResultTask.Tag;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticksRetrivalStart = DateTime.Now.Ticks - ticksRetrivalStart;
            DateTime ts = new DateTime(ticksRetrivalStart);
            DebugLogger.LogInfo("Time taken to get baselines comparison result with curr state (" + baseline + ") is: " + ts.Minute + " mins " + ts.Second + "secs.");

            DebugLogger.LogEnd("BaselineService", "GetBaselineComparisonResultWithCurrentState");
            return comparisonResult;
        }

        /// <summary>
        /// Compares two baselines over an index range by calling the repository's current-state
        /// operation with both labels and the caller's grid data; the result is null on failure.
        /// </summary>
        public BaselineWorkItemComparisonResultCollection GetBaselineComparisonResultWithBaseLineByPageSize(string fbaseline, string sbaseline, int firstIndex, int lastIndex, BaselineWorkItemComparisonResultCollection gridData)
        {
            // This method also logs under the name GetBaselineComparisonResultWithCurrentState.
            DebugLogger.LogStart("BaselineService", "GetBaselineComparisonResultWithCurrentState");
            var ticksRetrivalStart = DateTime.Now.Ticks;
            BaselineWorkItemComparisonResultCollection comparisonResult = null;
            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    IBaselineRepository baselineRepository = new BaselineRepository(persistenceServer);

                    // Both baseline labels go to the two-label overload of
                    // ExecuteBaselineComparisonWithCurrentState, together with the index range and
                    // grid data.
                    OperationResult comparisonResultTask = baselineRepository.ExecuteBaselineComparisonWithCurrentState(fbaseline, sbaseline, firstIndex, lastIndex, gridData, persistenceServer);


                    if (comparisonResultTask.OperationStatus == OperationStatusTypes.Success)
                        comparisonResult = (BaselineWorkItemComparisonResultCollection)comparisonResultTask.Tag;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticksRetrivalStart = DateTime.Now.Ticks - ticksRetrivalStart;
            DateTime ts = new DateTime(ticksRetrivalStart);
            // Only the first baseline label is written to this timing entry.
            DebugLogger.LogInfo("Time taken to get baselines comparison result with curr state (" + fbaseline + ") is: " + ts.Minute + " mins " + ts.Second + "secs.");

            DebugLogger.LogEnd("BaselineService", "GetBaselineComparisonResultWithCurrentState");
            return comparisonResult;
        }

        /// <summary>
        /// The query-comparison counterpart of GetBaselineComparisonResultWithBaseLineByPageSize,
        /// calling ExecuteQueryBaselineComparisonWithCurrentState with the same arguments.
        /// </summary>
        public BaselineWorkItemComparisonResultCollection GetQueryBaselineComparisonResultWithBaseLineByPageSize(string fbaseline, string sbaseline, int firstIndex, int lastIndex, BaselineWorkItemComparisonResultCollection gridData)
        {
            DebugLogger.LogStart("BaselineService", "GetBaselineComparisonResultWithCurrentState");
            var ticksRetrivalStart = DateTime.Now.Ticks;
            BaselineWorkItemComparisonResultCollection comparisonResult = null;
            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer();
                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    IBaselineRepository baselineRepository = new BaselineRepository(persistenceServer);

                    // As in the other methods, only a Success status leads to the Tag being cast
                    // and returned; any other status gives null.
                    OperationResult comparisonResultTask = baselineRepository.ExecuteQueryBaselineComparisonWithCurrentState(fbaseline, sbaseline, firstIndex, lastIndex, gridData, persistenceServer);
                    if (comparisonResultTask.OperationStatus == OperationStatusTypes.Success)
                        comparisonResult = (BaselineWorkItemComparisonResultCollection)comparisonResultTask.Tag;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticksRetrivalStart = DateTime.Now.Ticks - ticksRetrivalStart;
            DateTime ts = new DateTime(ticksRetrivalStart);
            DebugLogger.LogInfo("Time taken to get baselines comparison result with curr state (" + fbaseline + ") is: " + ts.Minute + " mins " + ts.Second + "secs.");

            DebugLogger.LogEnd("BaselineService", "GetBaselineComparisonResultWithCurrentState");
            // The result is null whenever any guard, status check or operation above did not
            // succeed.
            return comparisonResult;
        }

    }
}
