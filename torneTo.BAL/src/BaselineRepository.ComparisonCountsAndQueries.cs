/*
 * Answers baseline comparison requests. It counts distinct work items across two saved baselines,
 * or across a baseline and a work item set fetched by GUID. It also builds paged comparison
 * results, either against that GUID set or against the current state of the items. Each public
 * method first loads the first baseline through a read-through binary file cache:
 * GetBaselineFilePath gives the path, a missing or unlabeled file falls back to GetBaseline, and
 * the loaded baseline is written back. The count methods merge ids through
 * GetTwoBaselineInfoActualResultCount and store the count in Redis for one day. The comparison
 * methods page the baseline's work item infos, fetch element revisions from mPersistenceServer,
 * resolve the contextual-links flag through GetLinksComparisonStateFromAdminConfiguration and hand
 * everything to BaselineComparer.
 */
namespace torneTo.BAL
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Web;
    using torneTo.Web.Common;
    using torneTo.Web.Common.Interfaces.Mongo;
    using torneTo.Web.Persistence;
    using System.Xml.Serialization;
    using System.Diagnostics;

    /// <summary>
    /// Represents a repository for <see cref="IBaseline"/>
    /// </summary>
    public partial class BaselineRepository : IBaselineRepository, IDisposable, IIndexableMongoMeta
    {
        /// <summary>
        /// Counts distinct work item ids across two saved baselines, caches that count for one day
        /// and returns it as the success payload. Returns an Error result when either label is null
        /// or empty, or when either baseline cannot be read.
        /// </summary>
        public OperationResult ExecuteBaselineComparisonCount(string firstBaseLineLabel, string secondBaseLineLabel)
        {
            DebugLogger.LogInfo("BaselineRepository.ExecuteBaselineComparisonCount() Start");
            // The result starts as Failed, and every early return hands back this Failed result
            // with no payload.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            Baseline firstBaseline = null;
            // The path is null for an empty label or one that cannot be used as a file name. In
            // that case the file read is skipped and the baseline comes straight from GetBaseline.
            var firstBasePath = this.GetBaselineFilePath(firstBaseLineLabel);
            firstBaseline = firstBasePath == null ? null : CommonUtility.ReadFromBinaryFile<Baseline>(firstBasePath);
            // A file that yields no object, or an object with an empty BaselineLabel, counts as a
            // cache miss and triggers a load through GetBaseline.
            if (firstBaseline == null || string.IsNullOrEmpty(firstBaseline.BaselineLabel))
            {
                firstBaseline = this.GetBaseline(firstBaseLineLabel);
                if (firstBaseline == null)
                {
                    return operationResult;
                }

                // Stores the freshly loaded baseline so later calls with the same label can read
                // it from file. This is skipped when the label gave no valid path.
                if (firstBasePath != null)
                {
                    CommonUtility.WriteToBinaryFile<Baseline>(firstBasePath, firstBaseline);
                }
            }

            Baseline secondBaseline = null;
            // The second baseline goes through the same read, fallback and write-back steps as the
            // first.
            var secondBasePath = this.GetBaselineFilePath(secondBaseLineLabel);
            secondBaseline = secondBasePath == null ? null : CommonUtility.ReadFromBinaryFile<Baseline>(secondBasePath);
            if (secondBaseline == null || string.IsNullOrEmpty(secondBaseline.BaselineLabel))
            {
                secondBaseline = this.GetBaseline(secondBaseLineLabel);
                if (secondBaseline == null)
                {
                    return operationResult;
                }

                if (secondBasePath != null)
                {
                    CommonUtility.WriteToBinaryFile<Baseline>(secondBasePath, secondBaseline);
                }
            }

            // The label check runs after both loads. An empty label therefore still reaches
            // GetBaseline first, because GetBaselineFilePath returned null for it.
            if (string.IsNullOrEmpty(firstBaseLineLabel) || string.IsNullOrEmpty(secondBaseLineLabel))
            {
                return operationResult;
            }

            WorkItemInfoCollection firstWorkItemInfos = firstBaseline.WorkItemInfos;
            WorkItemInfoCollection secondWorkItemInfos = secondBaseline.WorkItemInfos;
            // The count is the size of the union of both baselines' work item ids, so an id
            // present in both is counted once.
            int totalCount = this.GetTwoBaselineInfoActualResultCount(firstWorkItemInfos, secondWorkItemInfos);
            // The cache key joins the request's tokenkey header, the text "BaselineCompare:" and
            // both labels with no separator. For example, token "t" with labels "A" and "B" gives
            // "tBaselineCompare:AB". The count is stored as a string and expires after one day.
            RedisHelper.SaveInCache(HttpContext.Current.Request.Headers["tokenkey"] + "BaselineCompare:" + firstBaseLineLabel + secondBaseLineLabel, totalCount.ToString(), TimeSpan.FromDays(1));
            operationResult = new OperationResult(OperationStatusTypes.Success, totalCount);
            DebugLogger.LogInfo("BaselineRepository.ExecuteBaselineComparisonCount() End");
            return operationResult;

        }

        /// <summary>
        /// Gets the two baseline information actual result count.
        /// </summary>
        /// <param name="firstWorkItemInfos">The first work item information object.</param>
        /// <param name="secondWorkItemInfos">The second work item information object.</param>
        /// <returns>Two baseline info result count.</returns>
        private int GetTwoBaselineInfoActualResultCount(WorkItemInfoCollection firstWorkItemInfos, WorkItemInfoCollection secondWorkItemInfos)
        {
            DebugLogger.LogInfo("BaselineRepository.GetTwoBaselineInfoActualResultCount() Start");
            // Collects the ids of both collections in one list and removes duplicates at the end.
            // Both collections must be non-null, because foreach over null throws.
            List<int> workItemIDList = new List<int>();

            foreach (WorkItemInfo firstWorkItemInfo in firstWorkItemInfos)
            {
                workItemIDList.Add(firstWorkItemInfo.WorkItemId);
            }

            foreach (WorkItemInfo firstWorkItemInfo in secondWorkItemInfos)
            {
                workItemIDList.Add(firstWorkItemInfo.WorkItemId);
            }

            // Example: first ids {1, 2, 3} and second ids {2, 3, 4} make a six-entry list.
            // Distinct leaves {1, 2, 3, 4}, so the method returns 4. Two empty collections return
            // 0.
            workItemIDList = workItemIDList.Distinct().ToList();
            DebugLogger.LogInfo("BaselineRepository.GetTwoBaselineInfoActualResultCount() End");
            return workItemIDList.Count;
        }

        /// <summary>
        /// Gets the cache file path of a baseline, or null when the label is not a plain file name.
        /// </summary>
        /// <param name="baseLineLabel">The base line label.</param>
        /// <returns>The cache file path or null.</returns>
        private string GetBaselineFilePath(string baseLineLabel)
        {
            // Refuses null or empty labels, the directory names "." and "..", and any character in
            // Path.GetInvalidFileNameChars, such as path separators. A label that passes can only
            // name an entry directly under the cache folder.
            if (string.IsNullOrEmpty(baseLineLabel) || baseLineLabel == "." || baseLineLabel == ".." || baseLineLabel.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return null;
            }

            // The label is appended to GetFilePath's result as is, with no separator added here.
            return this.GetFilePath() + baseLineLabel;
        }

        /// <summary>
        /// Executes the baseline comparison count.
        /// </summary>
        /// <param name="firstBaseLineLabel">The first base line label.</param>
        /// <param name="secondBaseLineLabel">The second base line label.</param>
        /// <returns>Returns baseline compare standard filter count</returns>
        public OperationResult ExecuteBaselineComparisonQueryTypeCount(string firstBaseLineLabel, string secondBaseLineLabel)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogInfo("BaselineRepository.ExecuteBaselineComparisonQueryTypeCount() Start");
            Baseline firstBaseline = null;
            // The first baseline uses the same file cache with GetBaseline fallback as
            // ExecuteBaselineComparisonCount. The second side is never a saved baseline here.
            string filePath = this.GetBaselineFilePath(firstBaseLineLabel);
            firstBaseline = filePath == null ? null : CommonUtility.ReadFromBinaryFile<Baseline>(filePath);
            if (firstBaseline == null || string.IsNullOrEmpty(firstBaseline.BaselineLabel))
            {
                firstBaseline = this.GetBaseline(firstBaseLineLabel);
                if (firstBaseline == null)
                {
                    return operationResult;
                }

                if (filePath != null)
                {
                    CommonUtility.WriteToBinaryFile(filePath, firstBaseline);
                }
            }

            // Checked only after the first baseline is loaded, so an empty second label still
            // costs a first-baseline load before Failed is returned.
            if (string.IsNullOrEmpty(firstBaseLineLabel) == true || string.IsNullOrEmpty(secondBaseLineLabel) == true)
            {
                return operationResult;
            }

            WorkItemInfoCollection firstWorkItemInfos = firstBaseline.WorkItemInfos;
            // Starts empty, so a second label that is not a GUID makes the count cover only the
            // first baseline's ids.
            WorkItemInfoCollection secondWorkItemInfos = new WorkItemInfoCollection();
            ProjectRepository projectRepo = new ProjectRepository(this.mPersistenceServer);
            Guid outGuidToBaseline;
            // The second label is read as a GUID and passed to ProjectRepository.GetWorkItems to
            // get the work item set compared against.
            if (Guid.TryParse(secondBaseLineLabel, out outGuidToBaseline))
            {
                secondWorkItemInfos = projectRepo.GetWorkItems(outGuidToBaseline, true, true, true, true);
            }

            // A null from GetWorkItems becomes an empty collection, so the union count can still
            // enumerate both sides.
            if (secondWorkItemInfos == null)
            {
                secondWorkItemInfos = new WorkItemInfoCollection();
            }

            int totalCount = this.GetTwoBaselineInfoActualResultCount(firstWorkItemInfos, secondWorkItemInfos);
            // Uses the same key shape as ExecuteBaselineComparisonCount. For the same pair of
            // labels, both methods write to one cache entry, and the later call overwrites the
            // earlier value.
            RedisHelper.SaveInCache(HttpContext.Current.Request.Headers["tokenkey"] + "BaselineCompare:" + firstBaseLineLabel + secondBaseLineLabel, totalCount.ToString(), TimeSpan.FromDays(1));
            operationResult = new OperationResult(OperationStatusTypes.Success, totalCount);
            DebugLogger.LogInfo("BaselineRepository.ExecuteBaselineComparisonQueryTypeCount() End");
            return operationResult;
        }

        /// <summary>
        /// Executes the baseline query comparison.
        /// </summary>
        /// <param name="firstBaseLineLabel">The first base line label.</param>
        /// <param name="secondBaseLineLabel">The second base line label.</param>
        /// <param name="pageNumber">Page Number</param>
        /// <param name="pageSize">The page Size</param>
        /// <param name="isContextualComparison">if set to <c>true</c>Considers links as contextual for comparison</param>
        /// <returns>Return baseline query comparison</returns>
        public OperationResult ExecuteBaselineQueryComparison(string firstBaseLineLabel, string secondBaseLineLabel, int pageNumber, int pageSize, bool isContextualComparison)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            Baseline firstBaseline = null;
            string filePath = this.GetBaselineFilePath(firstBaseLineLabel);
            // The first baseline is loaded through the file cache with GetBaseline fallback. A
            // missing baseline returns Failed before the second label is examined.
            firstBaseline = filePath == null ? null : CommonUtility.ReadFromBinaryFile<Baseline>(filePath);
            if (firstBaseline == null || string.IsNullOrEmpty(firstBaseline.BaselineLabel))
            {
                firstBaseline = this.GetBaseline(firstBaseLineLabel);
                if (firstBaseline == null)
                {
                    return operationResult;
                }

                if (filePath != null)
                {
                    CommonUtility.WriteToBinaryFile(filePath, firstBaseline);
                }
            }

            ProjectRepository projectRepo = new ProjectRepository(this.mPersistenceServer);
            Guid outGuidToBaseline;
            // The whole comparison runs only when the second label parses as a GUID. Otherwise the
            // initial Failed result is returned unchanged at the end.
            if (Guid.TryParse(secondBaseLineLabel, out outGuidToBaseline))
            {
                WorkItemInfoCollection secondWorkItemInfos = projectRepo.GetWorkItems(outGuidToBaseline, true, true, true, true);
                // Page numbers start at 1, and lastIndex is exclusive. For example, pageNumber 2
                // with pageSize 50 covers indexes 50 to 99. Page 0 would give a negative start
                // index.
                int firstIndex = (pageNumber - 1) * pageSize;
                int lastIndex = pageNumber * pageSize;
                if (string.IsNullOrEmpty(firstBaseLineLabel) == true || string.IsNullOrEmpty(secondBaseLineLabel) == true)
                {
                    return operationResult;
                }

                WorkItemInfoCollection firstWorkItemInfos = firstBaseline.WorkItemInfos;
                // Defaults to an empty collection, so a null from GetWorkItems makes every page
                // item look absent from the second side.
                WorkItemInfoCollection actualSecondBaseline = new WorkItemInfoCollection();
                if (secondWorkItemInfos != null)
                {
                    actualSecondBaseline = secondWorkItemInfos;
                }

                // The lists run in parallel: entry i of an id list matches entry i of the revision
                // lists built beside it. The first lists get one entry per page item; the second
                // lists get one only when the id is found on the second side.
                List<int> firstWorkItemIdsList = new List<int>();
                List<int> nextRevisionList = new List<int>();
                List<int> secondWorkItemIdsList = new List<int>();
                List<int> secondRevisionList = new List<int>();
                List<int> currentRevisionList = new List<int>();
                List<int> lastRevisionList = new List<int>();
                // Stops at the end of the collection as well as the page end, so the last page may
                // be short. A firstIndex past the end leaves every list empty.
                for (int navCount = firstIndex; navCount < lastIndex && navCount < firstWorkItemInfos.Count; navCount++)
                {
                    firstWorkItemIdsList.Add(firstWorkItemInfos[navCount].WorkItemId);
                    nextRevisionList.Add(firstWorkItemInfos[navCount].RevisionNumber);
                    // Records revision plus one for each baseline item; those revisions are
                    // requested later as the "next" revision when links count as changes.
                    lastRevisionList.Add(firstWorkItemInfos[navCount].RevisionNumber + 1);

                    // Removing deleted baseline item while comparing
                    WorkItemInfo workBseLineInfo = actualSecondBaseline.Find(info => info.WorkItemId == firstWorkItemInfos[navCount].WorkItemId);
                    // Items missing from the second collection are left out of the second lists,
                    // so the second arrays can be shorter than the first. Each lookup is a linear
                    // Find over the whole second collection.
                    if (workBseLineInfo != null)
                    {
                        secondWorkItemIdsList.Add(workBseLineInfo.WorkItemId);
                        secondRevisionList.Add(workBseLineInfo.RevisionNumber);
                        currentRevisionList.Add(workBseLineInfo.RevisionNumber);
                    }
                }

                int[] firstWorkItemIds = firstWorkItemIdsList.ToArray();
                int[] firstWorkItemReversionNumbers = nextRevisionList.ToArray();
                int[] firstWorkItemNextReversionNumbers = lastRevisionList.ToArray();
                int[] secondWorkItemIds = secondWorkItemIdsList.ToArray();
                int[] secondWorkItemReversionNumbers = secondRevisionList.ToArray();
                int[] secondWorkItemCurrReversionNumbers = currentRevisionList.ToArray();
                // Fetches the page's items at their baseline revisions, and the matching
                // second-side items at the revisions the GUID set recorded.
                IServerElementBase[] firstWorkItems = this.mPersistenceServer.ServerElements.GetItems(firstWorkItemIds, firstWorkItemReversionNumbers, true, true, true);
                IServerElementBase[] actualSecondWorkItems = this.mPersistenceServer.ServerElements.GetItems(secondWorkItemIds, secondWorkItemReversionNumbers, true, true, true);
                // Collection name and id come from server settings, and a value that is not a
                // string gives null through the as cast.
                string collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
                string collectionId = this.mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                bool considerLinksAsChange = SettingsHelper.ConsiderLinkAsChange(collectionName, collectionId);
                // Replaces the caller's contextual flag with the value worked out from admin
                // settings and the considerLinksAsChange setting.
                isContextualComparison = GetLinksComparisonStateFromAdminConfiguration(collectionName, collectionId, isContextualComparison, considerLinksAsChange);
                List<IServerElement> lstServerElementsOfNextRev = new List<IServerElement>();
                List<IServerElement> lstServerElementsOfLastRev = new List<IServerElement>();
                // The next-revision lists stay empty unless links count as changes and no item in
                // the whole baseline, not just this page, has a WorkItemUpdateId above 0.
                if (considerLinksAsChange == true)
                {
                    bool workItemUpdateIdNotExists = !firstWorkItemInfos.Any(x => x.WorkItemUpdateId > 0);
                    if (workItemUpdateIdNotExists)
                    {
                        // Blocks on the batch request through Result. Ids are paired with revision
                        // plus one.
                        lstServerElementsOfNextRev = this.mPersistenceServer.ServerElements.GetItemsInBatchAsync(firstWorkItemIds, firstWorkItemNextReversionNumbers, true, true, true).Result;
                        List<int> lstWorkItemIds = new List<int>();
                        int iElement=0;
                        // Compacts nulls out in place. On a null the index is not advanced, so the
                        // next element slides into that slot. For example, [A, null, B] keeps A at
                        // 0, removes the null, then keeps B at the new index 1, giving [A, B] and
                        // ids {A, B}.
                        while(iElement < lstServerElementsOfNextRev.Count)
                        {
                            if (lstServerElementsOfNextRev[iElement] == null)
                            {
                                lstServerElementsOfNextRev.Remove(lstServerElementsOfNextRev[iElement]);
                            }
                            else
                            {
                                lstWorkItemIds.Add(lstServerElementsOfNextRev[iElement].Id);
                                iElement++;
                            }
                            
                        }

                        // Page ids for which no next-revision element came back take their
                        // baseline-revision element instead. That way the list has an entry for
                        // each page id that the first fetch returned.
                        List<int> workItemIds = firstWorkItemIds.ToList().Except(lstWorkItemIds).ToList();
                        foreach (IServerElementBase element in firstWorkItems)
                        {
                            if (workItemIds.Contains(element.Id))
                            {
                                // The as cast adds null when an element is not an IServerElement.
                                lstServerElementsOfNextRev.Add(element as IServerElement);
                            }
                        }

                        // Skipped when no page item was found on the second side, which leaves the
                        // last-revision list empty.
                        if (secondWorkItemIds.Count() > 0)
                        {
                            // Fetches the second side's items again, at the same revisions as the
                            // earlier GetItems call, through the batch method; nulls are then
                            // compacted out the same way as above.
                            lstServerElementsOfLastRev = this.mPersistenceServer.ServerElements.GetItemsInBatchAsync(secondWorkItemIds, secondWorkItemCurrReversionNumbers, true, true, true).Result;
                            lstWorkItemIds = new List<int>();
                            iElement=0;
                            while(iElement < lstServerElementsOfLastRev.Count)
                            {
                                if (lstServerElementsOfLastRev[iElement] == null)
                                {
                                    lstServerElementsOfLastRev.Remove(lstServerElementsOfLastRev[iElement]);
                                }
                                else
                                {
                                    lstWorkItemIds.Add(lstServerElementsOfLastRev[iElement].Id);
                                    iElement++;
                                }
                                
                            }

                            workItemIds = firstWorkItemIds.ToList().Except(lstWorkItemIds).ToList();
                            foreach (IServerElementBase element in actualSecondWorkItems)
                            {
                                if (workItemIds.Contains(element.Id))
                                {
                                    lstServerElementsOfLastRev.Add(element as IServerElement);
                                }
                            }
                        }
                    }
                }

                // The comparer receives both info collections, both element arrays, the next- and
                // last-revision lists, the page bounds, both labels and the resolved flags. The
                // second creation date is a fixed dash string.
                operationResult = new BaselineComparer
                {
                    BaselineComparerParams =
                    {
                        FirstBaselineCreationDate = firstBaseline.Properties.CreatedDate,
                        SecondBaselineCreationDate = "----------"
                    }
                }.ExecuteBaselineComparisonToBaseLine(firstWorkItemInfos, actualSecondBaseline, firstWorkItems, actualSecondWorkItems, lstServerElementsOfNextRev, lstServerElementsOfLastRev, firstIndex, lastIndex, collectionName, collectionId, this.mPersistenceServer, pageNumber, pageSize, firstBaseLineLabel, secondBaseLineLabel, isContextualComparison, firstBaseline.IsDirectLinksExists, this,true);
            }

            return operationResult;
        }

        /// <summary>
        /// Executes the baseline comparison with current state model.
        /// </summary>
        /// <param name="baseLineLabel">The base line label.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="isContextualComparison">if set to <c>true</c>Considers links as contextual for comparing links</param>
        /// <returns>Returns the baseline comparison result with the current state</returns>
        public OperationResult ExecuteBaselineComparisonWithCurrentState(string baseLineLabel, int pageNumber, int pageSize, bool isContextualComparison, string comparedBaselineType)
        {
            DebugLogger.LogStart("BaselineRepository", "ExecuteBaselineComparisonWithCurrentState");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            // One stopwatch is restarted for each phase, and each phase logs only whole minutes
            // and seconds of elapsed time.
            Stopwatch stopWatch = Stopwatch.StartNew();
            try
            {
                // An empty label returns a Failed result with a message instead of an empty Failed
                // result.
                if (string.IsNullOrEmpty(baseLineLabel) == true)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Failed, "Empty Baseline Name");
                    return operationResult;
                }

                //// Get the baseline information based on label.
                Baseline firstBaseline = null;
                string filePath = this.GetBaselineFilePath(baseLineLabel);
                CompareBaselineTypes parsedBaselineType;
                // The file cache is read only when comparedBaselineType parses as
                // CompareBaselineTypes.Full. Any other type, including null or unparsable text,
                // always loads the baseline through GetBaseline.
                if (filePath != null && Enum.TryParse(comparedBaselineType, out parsedBaselineType) && parsedBaselineType == CompareBaselineTypes.Full)
                    firstBaseline = CommonUtility.ReadFromBinaryFile<Baseline>(filePath);
                //Loading existing baseline if Baselinetype is Full else get a partial baselin every time as in previous version.
                else
                    firstBaseline = this.GetBaseline(baseLineLabel);

                // When the earlier branch already called GetBaseline and got nothing, GetBaseline
                // is called a second time here before the method fails with a message naming the
                // label.
                if (firstBaseline == null || string.IsNullOrEmpty(firstBaseline.BaselineLabel))
                {
                    firstBaseline = this.GetBaseline(baseLineLabel);
                    if (firstBaseline == null)
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Failed, "Couldn't get " + baseLineLabel + " Baseline");
                        return operationResult;
                    }

                    // Writes the file whenever the path is valid, even when the type was not Full,
                    // so a later Full request can read this copy.
                    if (filePath != null)
                    {
                        CommonUtility.WriteToBinaryFile(filePath, firstBaseline);
                    }
                }

                //// Get first and second workitems info from base line.
                WorkItemInfoCollection firstWorkItemInfos = firstBaseline.WorkItemInfos;//Contains pair of work item and reversion number
                // Stays false for a null or empty collection. Otherwise it is true when at least
                // one item has a WorkItemUpdateId of 0.
                bool workItemUpdateIdNotExists = false;
                if (firstWorkItemInfos != null && firstWorkItemInfos.Count > 0)
                {
                    workItemUpdateIdNotExists = firstWorkItemInfos.Any(x => x.WorkItemUpdateId == 0);
                    DebugLogger.LogInfo("firstWorkItemInfos.Count: " + firstWorkItemInfos.Count);
                }
                stopWatch.Stop();
                DebugLogger.LogDebug("Time taken to get BaselineRepository.ExecuteBaselineComparisonWithCurrentState() for firstWorkItemInfos: is: " + stopWatch.Elapsed.Minutes + "Mins and " + stopWatch.Elapsed.Seconds + "secs.");

                stopWatch = Stopwatch.StartNew();
                List<int> firstWorkItemIds = this.GetWorkItemIdsFromWorkItemInfoCollection(firstWorkItemInfos);
                DebugLogger.LogInfo("firstWorkItemIds.Count: " + firstWorkItemIds.Count);
                stopWatch.Stop();
                DebugLogger.LogDebug("Time taken to get BaselineRepository.ExecuteBaselineComparisonWithCurrentState() for GetWorkItemIdsFromWorkItemInfoCollection: is: " + stopWatch.Elapsed.Minutes + "Mins and " + stopWatch.Elapsed.Seconds + "secs.");

                stopWatch = Stopwatch.StartNew();
                // Deleted ids are looked up for every item in the baseline, not only the current
                // page.
                List<int> deletedWorkItemListIds = this.GetDeletedWorkItemIds(firstWorkItemIds);
                DebugLogger.LogInfo("deletedWorkItemListIds.Count: " + deletedWorkItemListIds.Count);
                stopWatch.Stop();
                DebugLogger.LogDebug("Time taken to get BaselineRepository.ExecuteBaselineComparisonWithCurrentState() for GetDeletedWorkItemIds: is: " + stopWatch.Elapsed.Minutes + "Mins and " + stopWatch.Elapsed.Seconds + "secs.");

                int firstWorkItemsCount = firstWorkItemInfos.Count;
                List<int> listFirstWorkItemIds = new List<int>();
                List<int> firstRevisionList = new List<int>();
                List<int> nextRevisionList = new List<int>();
                // Same page arithmetic as ExecuteBaselineQueryComparison: page 1 with size 20
                // covers indexes 0 to 19.
                int firstIndex = (pageNumber - 1) * pageSize;
                int lastIndex = pageNumber * pageSize;
                for (int navCount = firstIndex; navCount < lastIndex && navCount < firstWorkItemsCount; navCount++)
                {
                    int workItemId = firstWorkItemInfos[navCount].WorkItemId;
                    // Deleted items are skipped but still use a page slot. For example, a page of
                    // 10 with 2 deleted items in range yields 8 ids, and the three lists stay
                    // parallel because they are filled together.
                    if (deletedWorkItemListIds == null || !deletedWorkItemListIds.Exists(x => x == workItemId))
                    {
                        listFirstWorkItemIds.Add(workItemId);
                        firstRevisionList.Add(firstWorkItemInfos[navCount].RevisionNumber);
                        nextRevisionList.Add(firstWorkItemInfos[navCount].RevisionNumber + 1);
                    }
                }

                listFirstWorkItemIds = listFirstWorkItemIds.Except(deletedWorkItemListIds).ToList();
                int[] firstWorkItemIdsList = listFirstWorkItemIds.ToArray();
                int[] firstWorkItemRevisionNumbers = firstRevisionList.ToArray();
                int[] firstWorkItemNextRevisionNumbers = nextRevisionList.ToArray();
                stopWatch.Stop();
                DebugLogger.LogDebug("Time taken to get BaselineRepository.ExecuteBaselineComparisonWithCurrentState() for listFirstWorkItemIds: is: " + stopWatch.Elapsed.Minutes + "Mins and " + stopWatch.Elapsed.Seconds + "secs.");

                stopWatch = Stopwatch.StartNew();
                DebugLogger.LogInfo("firstWorkItemIdsList.Length:" + firstWorkItemIdsList.Length);

                // Loads the page's remaining items at their baseline revisions. Result blocks
                // until the batch completes.
                List<IServerElement> firstWorkItemsArray = this.mPersistenceServer.ServerElements.GetItemsInBatchAsync(firstWorkItemIdsList, firstWorkItemRevisionNumbers, true, true, true).Result;
                DebugLogger.LogInfo("firstWorkItems.Count: " + firstWorkItemsArray.Count);
                stopWatch.Stop();
                DebugLogger.LogDebug("Time taken to get BaselineRepository.ExecuteBaselineComparisonWithCurrentState() for GetItemsInBatchAsync: is: " + stopWatch.Elapsed.Minutes + "Mins and " + stopWatch.Elapsed.Seconds + "secs.");
                stopWatch = Stopwatch.StartNew();
                // Loads the same ids without revision numbers; these elements form the
                // current-state side of the comparison.
                IServerElementBase[] secondWorkItems = this.mPersistenceServer.ServerElements.Get(firstWorkItemIdsList, true, true, true, null, true, false);
                DebugLogger.LogInfo("secondWorkItems.Length: " + secondWorkItems.Length);
                stopWatch.Stop();
                DebugLogger.LogDebug("Time taken to get BaselineRepository.ExecuteBaselineComparisonWithCurrentState() for Get: is: " + stopWatch.Elapsed.Minutes + "Mins and " + stopWatch.Elapsed.Seconds + "secs.");

                stopWatch = Stopwatch.StartNew();
                //// Get the collection name from setting.
                string collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
                //// Get the collection id.
                string collectionId = this.mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                bool considerLinksAsChange = SettingsHelper.ConsiderLinkAsChange(collectionName, collectionId);
                isContextualComparison = GetLinksComparisonStateFromAdminConfiguration(collectionName, collectionId, isContextualComparison, considerLinksAsChange);
                List<IServerElement> lstServerElementsOfNextRev = new List<IServerElement>();
                DebugLogger.LogInfo("considerLinksAsChange: " + considerLinksAsChange);
                DebugLogger.LogInfo("workItemUpdateIdNotExists: " + workItemUpdateIdNotExists);
                // Next revisions are fetched only when the page has ids and the id and
                // next-revision arrays line up one to one.
                if (firstWorkItemIdsList.Length>0 && firstWorkItemIdsList.Length == firstWorkItemNextRevisionNumbers.Length)
                {
                    if (considerLinksAsChange == true)
                    {
                        if (workItemUpdateIdNotExists)
                        {
                            // Requests revision plus one for each page item, with nulls compacted
                            // out below the same way as in ExecuteBaselineQueryComparison.
                            lstServerElementsOfNextRev = this.mPersistenceServer.ServerElements.GetItemsInBatchAsync(firstWorkItemIdsList, firstWorkItemNextRevisionNumbers, true, true, false).Result;
                            DebugLogger.LogInfo("lstServerElementsOfNextRev.Count: " + lstServerElementsOfNextRev.Count);
                            List<int> lstWorkItemIds = new List<int>();
                            int iElement=0;
                            while(iElement < lstServerElementsOfNextRev.Count)
                            {
                                if (lstServerElementsOfNextRev[iElement] == null)
                                {
                                    lstServerElementsOfNextRev.Remove(lstServerElementsOfNextRev[iElement]);
                                }
                                else
                                {
                                    lstWorkItemIds.Add(lstServerElementsOfNextRev[iElement].Id);
                                    iElement++;
                                }
                                
                            }

                            // Page ids with no next-revision element are filled from the
                            // current-state elements, so the list has an entry for each page id
                            // the current-state fetch returned.
                            List<int> workItemIds = firstWorkItemIdsList.ToList().Except(lstWorkItemIds).ToList();
                            foreach (IServerElementBase element in secondWorkItems)
                            {
                                // Null current-state elements are skipped, so an id with neither a
                                // next revision nor a current element has no entry.
                                if (element != null)
                                {
                                    if (workItemIds.Contains(element.Id))
                                    {
                                        lstServerElementsOfNextRev.Add(element as IServerElement);
                                    }
                                }
                            }
                        }
                    }
                }

                // Bundles the baseline, page bounds, both element sets, the next-revision list and
                // the resolved link flags, so BaselineComparer takes one argument instead of a
                // long parameter list.
                CompareBaselineModel baseLineModel = new CompareBaselineModel()
                {
                    Baseline = firstBaseline,
                    FirstWorkItemInfos = firstWorkItemInfos,
                    FirstWorkItems = firstWorkItemsArray.ToArray(),
                    SecondWorkItems = secondWorkItems.ToArray(),
                    LstServerElementsOfNextRev = lstServerElementsOfNextRev,
                    FirstIndex = firstIndex,
                    LastIndex = lastIndex,
                    CollectionName = collectionName,
                    CollectionId = collectionId,
                    PersistenceServer = this.mPersistenceServer,
                    IsContextualComparison = isContextualComparison,
                    Repository = this,
                    IsConsiderLinksAsChange = considerLinksAsChange
                };

                BaselineComparer baselineComparer = new BaselineComparer();
                baselineComparer.BaselineComparerParams.FirstBaselineCreationDate = firstBaseline.Properties.CreatedDate;
                baselineComparer.BaselineComparerParams.SecondBaselineCreationDate = null;//Always should be null
                DebugLogger.LogInfo("lstServerElementsOfNextRev.Count: " + lstServerElementsOfNextRev.Count);
                operationResult = baselineComparer.ExecuteBaselineComparison(baseLineModel);
            }
            catch (Exception ex)
            {
                // Any exception inside the try becomes a Failed result carrying the exception and
                // its message. The timing and end logs below still run.
                operationResult = new OperationResult(OperationStatusTypes.Failed, ex);
                operationResult.Message = ex.Message;
            }

            // Measures only the time since the stopwatch was last restarted, not the whole call.
            stopWatch.Stop();
            DebugLogger.LogDebug("Time taken to get BaselineRepository.ExecuteBaselineComparisonWithCurrentState(): is: " + stopWatch.Elapsed.Minutes + "Mins and " + stopWatch.Elapsed.Seconds + "secs.");
            DebugLogger.LogEnd("BaselineRepository", "ExecuteBaselineComparisonWithCurrentState");
            return operationResult;
        }

        /// <summary>
        /// Get links comparison state from admin configuration
        /// </summary>
        /// <param name="collectionName">collection Name</param>
        /// <param name="collectionId">collection Id</param>
        /// <param name="isContextualComparison">Is Contextual Comparison</param>
        /// <returns>Links Comparison State</returns>
        private static bool GetLinksComparisonStateFromAdminConfiguration(string collectionName, string collectionId, bool isContextualComparison, bool considerLinksAsChange)
        {
            DebugLogger.LogStart("BaselineRepository", "GetLinksComparisonStateFromAdminConfiguration");
            // When links do not count as changes, the result is always false, whatever the caller
            // passed.
            if (considerLinksAsChange == true)
            {
                // When the contextual toggle is visible, the caller's value is returned unchanged,
                // so the user's choice stands.
                bool eConfigItem = SettingsHelper.GetLinkComparisonValue(collectionName, collectionId, ConfigurableElements.ContextualToggleBtnVissiblity.ToString());
                DebugLogger.LogInfo("BaselineRepository GetLinksComparisonStateFromAdminConfiguration : Contexual Links Comparison Vissiblity : " + eConfigItem);
                // With the toggle hidden, GlobalLinkComparison decides the result: enabled gives
                // false and disabled gives true. The caller's value is ignored in both cases.
                if (!eConfigItem)
                {
                    bool isGlobalLinkEnable = SettingsHelper.GetLinkComparisonValue(collectionName, collectionId, ConfigurableElements.GlobalLinkComparison.ToString());
                    if (isGlobalLinkEnable)
                        isContextualComparison = false;
                    else
                        isContextualComparison = true;
                }
            }
            else
            {
                isContextualComparison = false;
                DebugLogger.LogInfo("BaselineRepository ExecuteBaselineComparisonWithCurrentState : Link Type Value is Null");
            }

            DebugLogger.LogEnd("BaselineRepository", "GetLinksComparisonStateFromAdminConfiguration");
            return isContextualComparison;
        }
    }
}
