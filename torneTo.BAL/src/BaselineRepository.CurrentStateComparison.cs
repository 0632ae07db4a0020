/*
 * Compares baseline snapshots of work items against a later state for one page of a results grid,
 * and offers work-item, revision and query lookups through the persistence server. Each comparison
 * method finds the first baseline by label, walks the rows from firstIndex to lastIndex, gathers
 * IDs and revision numbers, and loads the matching elements from
 * mPersistenceServer.ServerElements. When the link-as-change setting is on, it also loads each
 * item's next revision and falls back to the baseline revision for items where none comes back.
 * The gathered sets go to a new BaselineComparer, whose OperationResult is returned; any exception
 * becomes a Failed result instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTo.Web.Persistence;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using System.Globalization;

namespace torneTo.BAL
{
    public partial class BaselineRepository : IBaselineRepository, IDisposable, IIndexableMongoMeta
    {
        /// <summary>
        /// Compares one page of a single baseline against the live state of its work items. The
        /// first set holds each item at the revision stored in the baseline; the second holds the
        /// current items. Results are written into gridData by
        /// BaselineComparer.ExecuteBaselineComparison. The method returns Failed with a message
        /// when the label is empty or the baseline can't be found, and Failed carrying the
        /// exception when any step throws.
        /// </summary>
        public OperationResult ExecuteBaselineComparisonWithCurrentState(string baseLineLabel, int firstIndex, int lastIndex, BaselineWorkItemComparisonResultCollection gridData, IPersistenceServer persistenceServer)
        {

            // Starts as Failed, so any path that doesn't set a result reports failure.
            OperationResult opresult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // Both null and empty labels are rejected before any lookup.
                if (string.IsNullOrEmpty(baseLineLabel))
                {
                    opresult = new OperationResult(OperationStatusTypes.Failed, "Empty Baseline Name");
                    return opresult;
                }
                // GetBaseline returns null for an unknown label, and that case is reported as a
                // failure.
                Baseline currentBaseline = GetBaseline(baseLineLabel);
                if (currentBaseline == null)
                {
                    opresult = new OperationResult(OperationStatusTypes.Failed, "Couldn't get " + baseLineLabel + " Baseline");
                    return opresult;
                }

                // The work-item infos are read by the same index i as the grid rows, so row i of
                // gridData is taken to describe workItemInfoCollection[i].
                WorkItemInfoCollection workItemInfoCollection = currentBaseline.WorkItemInfos;
                int WICount = workItemInfoCollection.Count;
                List<int> workItemIdList = new List<int>();
                List<int> workItemRevisionList = new List<int>();
                List<int> secondWorkItemRevisionList = new List<int>();

                // The page is [firstIndex, lastIndex), clipped to gridData.Count. For example,
                // firstIndex 10, lastIndex 20 and gridData.Count 15 visit i = 10 through 14,
                // giving five entries in each list.
                for (int i = firstIndex; i < lastIndex && i < gridData.Count; i++)
                {

                    workItemIdList.Add(workItemInfoCollection[i].WorkItemId);
                    workItemRevisionList.Add(workItemInfoCollection[i].RevisionNumber);
                    // Asks for the revision right after the baseline one. For example, an item
                    // captured at revision 5 is requested at revision 6. An item with no such
                    // revision yields a null in the batch fetch further down.
                    secondWorkItemRevisionList.Add(workItemInfoCollection[i].RevisionNumber + 1);

                }
                // The three arrays stay parallel: position k in each describes the same work item.
                int[] workItemIds = workItemIdList.ToArray();
                int[] workItemRevisions = workItemRevisionList.ToArray();
                int[] workItemRevisionsToHandleNullItem = secondWorkItemRevisionList.ToArray();

                // Times the two fetches below; the elapsed tick count is logged as minutes and
                // seconds.
                DateTime begin = DateTime.Now;
                long lDiff = begin.Ticks;
                // Loads each item at its baseline revision, which becomes the comparer's first
                // set.
                var firstBaselineItems = mPersistenceServer.ServerElements.GetItems(workItemIds, workItemRevisions, true, true, true);
                //Getting current state of work items
                var secondBaselineItems = mPersistenceServer.ServerElements.Get(workItemIds, true, true, true);
                DateTime end = DateTime.Now;
                lDiff = end.Ticks - lDiff;
                // Wraps the elapsed ticks in a DateTime so Minute and Second can be read. For
                // example, 75 seconds is 750,000,000 ticks, which logs as 1 min and 15 secs.
                DateTime lDiffTime = new DateTime(lDiff);
                Utility.Log(LogLevel.Fatal, "Time taken to get current state of " + secondBaselineItems.Length + " workitems is " + lDiffTime.Minute + " mins and " + lDiffTime.Second + " secs.");

                // The collection name and ID come from the server settings and key the
                // per-collection link-as-change setting. They are also passed to the comparer.
                string projectName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
                string projectID = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                // When this is false, firstWorkItemsFromServerList stays empty and only the
                // baseline and current sets reach the comparer.
                bool considerLinkActAsChange = SettingsHelper.ConsiderLinkAsChange(projectName, projectID);
                List<IServerElement> firstWorkItemsFromServerList = new List<IServerElement>();
                // The batch fetch runs only for a non-empty page. On an empty page the follow-up
                // list stays empty.
                if (workItemIds.Length != 0 && workItemIds.Length == workItemRevisionsToHandleNullItem.Length)
                {
                    if (considerLinkActAsChange)
                    {
                        // Blocks on the asynchronous batch fetch of each item's next revision.
                        firstWorkItemsFromServerList = mPersistenceServer.ServerElements.GetItemsInBatchAsync(workItemIds, workItemRevisionsToHandleNullItem, true, true, true).Result;
                        List<int> list = new List<int>();
                        // Drops null entries, meaning items with no next revision, and records the
                        // IDs of the rest. After a removal, the index is stepped back so that the
                        // element which shifted into this slot is checked too. For example, [A,
                        // null, B] ends as [A, B] with IDs from A and B.
                        for (var idx = 0; idx < firstWorkItemsFromServerList.Count; idx++)
                        {
                            if (firstWorkItemsFromServerList[idx] == null)
                            {
                                firstWorkItemsFromServerList.Remove(firstWorkItemsFromServerList[idx]);
                                idx -= 1;
                            }
                            else
                            {
                                list.Add(firstWorkItemsFromServerList[idx].Id);
                            }
                        }
                        List<int> sourceWorkItem = workItemIds.ToList();
                        // IDs that returned no next revision. Except also removes duplicates.
                        List<int> differentWorkItemIds = sourceWorkItem.Except(list).ToList();
                        // For each such ID, the item's baseline-revision element is used in place
                        // of the missing next revision. In this way every requested item gets an
                        // entry in the follow-up list.
                        foreach (var workItem in firstBaselineItems)
                        {
                            if (differentWorkItemIds.Contains(workItem.Id))
                            {
                                firstWorkItemsFromServerList.Add(workItem as IServerElement);
                            }
                        }
                    }
                }

                // A new comparer per call. Its parameters carry the baseline's creation date and a
                // null second date, since the other side is the current state.
                BaselineComparer baselineComparer = new BaselineComparer();
                baselineComparer.BaselineComparerParams = new BaselineComparerParam()
                {
                    FirstBaselineCreationDate = currentBaseline.Properties.CreatedDate,
                    SecondBaselineCreationDate = null
                };

                // The final argument is passed as false to this comparer entry point. The
                // comparer's result is returned as is.
                opresult = baselineComparer.ExecuteBaselineComparison(currentBaseline, workItemInfoCollection, firstBaselineItems, secondBaselineItems, firstWorkItemsFromServerList, firstIndex, lastIndex, gridData, projectName, projectID, persistenceServer, false);
                return opresult;
            }
            catch (Exception ex)
            {
                // The exception text is copied into Message so callers see the reason.
                opresult = new OperationResult(OperationStatusTypes.Failed, ex);
                opresult.Message = ex.Message;

            }
            return opresult;
        }

        /// <summary>
        /// Compares one page of a first baseline against a second baseline, looking only at grid
        /// rows already marked Change. Both labels are resolved, but only the first is checked for
        /// null. The first set is each item at its first-baseline revision, and the second set is
        /// loaded using the rows' SecondRevisionNumber values. Results go to
        /// BaselineComparer.ExecuteBaselineComparisonWithBaseLine. Any exception is logged and
        /// returned as Failed.
        /// </summary>
        public OperationResult ExecuteBaselineComparisonWithCurrentState(string firstBaseLineLabel, string SecondBaseLineLabel, int firstIndex, int lastIndex, BaselineWorkItemComparisonResultCollection gridData, IPersistenceServer persistenceServer)
        {
            OperationResult opresult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (string.IsNullOrEmpty(firstBaseLineLabel))
                {
                    DebugLogger.LogError("Empty Baseline Name");
                    opresult = new OperationResult(OperationStatusTypes.Failed, "Empty Baseline Name");
                    return opresult;
                }
                // Both baselines are looked up before the null check on the first.
                Baseline firstBaseline = GetBaseline(firstBaseLineLabel);
                Baseline secondBaseline = GetBaseline(SecondBaseLineLabel);
                if (firstBaseline == null)
                {
                    opresult = new OperationResult(OperationStatusTypes.Failed, "Couldn't get " + firstBaseLineLabel + " Baseline");
                    DebugLogger.LogError("Couldn't get " + firstBaseLineLabel + " Baseline");
                    return opresult;
                }

                WorkItemInfoCollection firstBaselineWorkItemInfoCollection = firstBaseline.WorkItemInfos;
                WorkItemInfoCollection SecondBaselineWorkItemInfoCollection = secondBaseline.WorkItemInfos;
                int WICount = firstBaselineWorkItemInfoCollection.Count;

                List<int> firstWorkItemIdList = new List<int>();
                List<int> firstWorkItemRevisionList = new List<int>();
                List<int> secondWorkItemRevisionList = new List<int>();
                List<int> secondWorkItemIdList = new List<int>();
                List<int> secondWorkItemRevisionListToHandleNullItem = new List<int>();

                // Uses the same page bounds as the single-baseline overload: i runs from
                // firstIndex up to lastIndex, clipped to gridData.Count.
                for (int i = firstIndex; i < lastIndex && i < gridData.Count; i++)
                {
                    // Only rows whose status is Change are collected, so the arrays can be shorter
                    // than the page. For example, a page of 10 rows with 3 marked Change produces
                    // arrays of length 3.
                    if (gridData[i].BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Change)
                    {
                        firstWorkItemIdList.Add(firstBaselineWorkItemInfoCollection[i].WorkItemId);
                        firstWorkItemRevisionList.Add(firstBaselineWorkItemInfoCollection[i].RevisionNumber);
                        secondWorkItemRevisionListToHandleNullItem.Add(firstBaselineWorkItemInfoCollection[i].RevisionNumber + 1);

                        // secondWorkItemIdList collects each row's SecondRevisionNumber, and the
                        // next line collects that value plus one. Both keep the same order as
                        // firstWorkItemIdList.
                        secondWorkItemIdList.Add(gridData[i].SecondRevisionNumber);
                        secondWorkItemRevisionList.Add(gridData[i].SecondRevisionNumber + 1);
                    }
                }
                int[] firstWorkItemIds = firstWorkItemIdList.ToArray();
                int[] firstWorkItemRevisions = firstWorkItemRevisionList.ToArray();
                int[] secondWorkItemIds = secondWorkItemIdList.ToArray();
                int[] workItemRevisionsToHandleNullItem = secondWorkItemRevisionListToHandleNullItem.ToArray();
                int[] secondWorkItemRevisions = secondWorkItemRevisionList.ToArray();

                DateTime begin = DateTime.Now;
                long lDiff = begin.Ticks;
                // Each changed item is loaded at its first-baseline revision.
                var firstBaselineItems = mPersistenceServer.ServerElements.GetItems(firstWorkItemIds, firstWorkItemRevisions, true, true, true);

                // The same IDs are paired with the SecondRevisionNumber values as revisions, which
                // gives the second set.
                var secondBaselineItems = mPersistenceServer.ServerElements.GetItems(firstWorkItemIds, secondWorkItemIds, true, true, true);
                DateTime end = DateTime.Now;
                lDiff = end.Ticks - lDiff;
                DateTime lDiffTime = new DateTime(lDiff);
                Utility.Log(LogLevel.Fatal, "Time taken to get current state of " + secondBaselineItems.Length + " workitems is " + lDiffTime.Minute + " mins and " + lDiffTime.Second + " secs.");

                string projectName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
                string projectID = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                bool considerLinkActAsChange = SettingsHelper.ConsiderLinkAsChange(projectName, projectID);
                List<IServerElement> firstWorkItemsFromServerList = new List<IServerElement>();
                List<IServerElement> secondWorkItemsFromServerList = new List<IServerElement>();
                // The follow-up fetches run only when at least one row is marked Change.
                if (firstWorkItemIds.Length != 0 && firstWorkItemIds.Length == workItemRevisionsToHandleNullItem.Length)
                {
                    if (considerLinkActAsChange)
                    {
                        // Fetches each changed item at its first-baseline revision plus one. Nulls
                        // are then removed with the same step-back loop as in the single-baseline
                        // overload.
                        firstWorkItemsFromServerList = mPersistenceServer.ServerElements.GetItemsInBatchAsync(firstWorkItemIds, workItemRevisionsToHandleNullItem, true, true, true).Result;
                        List<int> workItemIdsOfFWIS = new List<int>();
                        for (var idx = 0; idx < firstWorkItemsFromServerList.Count; idx++)
                        {
                            if (firstWorkItemsFromServerList[idx] == null)
                            {
                                firstWorkItemsFromServerList.Remove(firstWorkItemsFromServerList[idx]);
                                idx -= 1;
                            }
                            else
                            {
                                workItemIdsOfFWIS.Add(firstWorkItemsFromServerList[idx].Id);
                            }
                        }
                        List<int> sourceWorkItem = firstWorkItemIds.ToList();
                        // Items with no next revision fall back to their first-baseline element.
                        List<int> differentWorkItemIds = sourceWorkItem.Except(workItemIdsOfFWIS).ToList();
                        foreach (var workItem in firstBaselineItems)
                        {
                            if (differentWorkItemIds.Contains(workItem.Id))
                            {
                                firstWorkItemsFromServerList.Add(workItem as IServerElement);
                            }
                        }

                        //this code fetch second workitems that was deleted between second and current baseline
                        if (secondWorkItemIds.Length != 0 && secondWorkItemIds.Length == secondWorkItemRevisions.Length)
                        {
                            // Fetches the same IDs at SecondRevisionNumber plus one, so this list
                            // holds the revision after the second baseline's.
                            secondWorkItemsFromServerList = mPersistenceServer.ServerElements.GetItemsInBatchAsync(firstWorkItemIds, secondWorkItemRevisions, true, true, true).Result;
                            List<int> workItemIdsOfSWIS = new List<int>();
                            for (var idx = 0; idx < secondWorkItemsFromServerList.Count; idx++)
                            {
                                if (secondWorkItemsFromServerList[idx] == null)
                                {
                                    secondWorkItemsFromServerList.Remove(secondWorkItemsFromServerList[idx]);
                                    idx -= 1;
                                }
                                else
                                {
                                    workItemIdsOfSWIS.Add(secondWorkItemsFromServerList[idx].Id);
                                }
                            }
                            // IDs missing from that fetch take their element from
                            // secondBaselineItems instead, so each changed item keeps an entry.
                            List<int> sourceWorkItem2 = firstWorkItemIds.ToList();
                            List<int> differentWorkItemIds2 = sourceWorkItem2.Except(workItemIdsOfSWIS).ToList();
                            foreach (var workItem in secondBaselineItems)
                            {
                                if (differentWorkItemIds2.Contains(workItem.Id))
                                {
                                    secondWorkItemsFromServerList.Add(workItem as IServerElement);
                                }
                            }
                        }
                    }
                }


                BaselineComparer baselineComparer = new BaselineComparer();
                // Both baselines' creation dates go to the comparer.
                baselineComparer.BaselineComparerParams = new BaselineComparerParam()
                {
                    FirstBaselineCreationDate = firstBaseline.Properties.CreatedDate,
                    SecondBaselineCreationDate = secondBaseline.Properties.CreatedDate
                };

                // The first-baseline infos are passed along with both fetched sets and both
                // follow-up lists. The comparer matches them to grid rows within the page.
                opresult = baselineComparer.ExecuteBaselineComparisonWithBaseLine(firstBaselineWorkItemInfoCollection, firstBaselineItems, secondBaselineItems, firstWorkItemsFromServerList, secondWorkItemsFromServerList, firstIndex, lastIndex, gridData, projectName, projectID, persistenceServer);
                return opresult;

            }
            catch (Exception ex)
            {
                // Logs the exception before converting it into a Failed result.
                DebugLogger.LogError(ex);
                opresult = new OperationResult(OperationStatusTypes.Failed, ex);
                opresult.Message = ex.Message;
                return opresult;

            }

        }

        /// <summary>
        /// Works like the two-baseline overload, but only the first label is resolved. The second
        /// side is built entirely from the grid rows' SecondRevisionNumber values. It filters rows
        /// to Change and fetches the same first, second and follow-up sets. Any exception is
        /// returned as Failed without logging.
        /// </summary>
        public OperationResult ExecuteQueryBaselineComparisonWithCurrentState(string firstBaseLineLabel, string SecondBaseLineLabel, int firstIndex, int lastIndex, BaselineWorkItemComparisonResultCollection gridData, IPersistenceServer persistenceServer)
        {
            OperationResult opresult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (string.IsNullOrEmpty(firstBaseLineLabel))
                {
                    DebugLogger.LogError("Empty Baseline Name");
                    opresult = new OperationResult(OperationStatusTypes.Failed, "Empty Baseline Name");
                    return opresult;
                }
                // Only the first baseline is looked up here, and null is reported as a failure.
                Baseline firstBaseline = GetBaseline(firstBaseLineLabel);
                if (firstBaseline == null)
                {
                    opresult = new OperationResult(OperationStatusTypes.Failed, "Couldn't get " + firstBaseLineLabel + " Baseline");
                    DebugLogger.LogError("Couldn't get " + firstBaseLineLabel + " Baseline");
                    return opresult;
                }

                WorkItemInfoCollection firstBaselineWorkItemInfoCollection = firstBaseline.WorkItemInfos;
                int WICount = firstBaselineWorkItemInfoCollection.Count;

                List<int> firstWorkItemIdList = new List<int>();
                List<int> firstWorkItemRevisionList = new List<int>();
                List<int> secondWorkItemRevisionList = new List<int>();
                List<int> secondWorkItemIdList = new List<int>();
                List<int> secondWorkItemRevisionListToHandleNullItem = new List<int>();

                // Collects only Change rows in the page, in the same parallel layout as the
                // two-baseline overload.
                for (int i = firstIndex; i < lastIndex && i < gridData.Count; i++)
                {
                    if (gridData[i].BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Change)
                    {
                        firstWorkItemIdList.Add(firstBaselineWorkItemInfoCollection[i].WorkItemId);
                        firstWorkItemRevisionList.Add(firstBaselineWorkItemInfoCollection[i].RevisionNumber);
                        secondWorkItemRevisionListToHandleNullItem.Add(firstBaselineWorkItemInfoCollection[i].RevisionNumber + 1);

                        secondWorkItemIdList.Add(gridData[i].SecondRevisionNumber);
                        secondWorkItemRevisionList.Add(gridData[i].SecondRevisionNumber + 1);
                    }
                }
                int[] firstWorkItemIds = firstWorkItemIdList.ToArray();
                int[] firstWorkItemRevisions = firstWorkItemRevisionList.ToArray();
                int[] secondWorkItemIds = secondWorkItemIdList.ToArray();
                int[] workItemRevisionsToHandleNullItem = secondWorkItemRevisionListToHandleNullItem.ToArray();
                int[] secondWorkItemRevisions = secondWorkItemRevisionList.ToArray();

                DateTime begin = DateTime.Now;
                long lDiff = begin.Ticks;
                var firstBaselineItems = mPersistenceServer.ServerElements.GetItems(firstWorkItemIds, firstWorkItemRevisions, true, true, true);

                // The second set is loaded with the rows' SecondRevisionNumber values as
                // revisions.
                var secondBaselineItems = mPersistenceServer.ServerElements.GetItems(firstWorkItemIds, secondWorkItemIds, true, true, true);
                DateTime end = DateTime.Now;
                lDiff = end.Ticks - lDiff;
                DateTime lDiffTime = new DateTime(lDiff);
                Utility.Log(LogLevel.Fatal, "Time taken to get current state of " + secondBaselineItems.Length + " workitems is " + lDiffTime.Minute + " mins and " + lDiffTime.Second + " secs.");

                string projectName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
                string projectID = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                bool considerLinkActAsChange = SettingsHelper.ConsiderLinkAsChange(projectName, projectID);
                List<IServerElement> firstWorkItemsFromServerList = new List<IServerElement>();
                List<IServerElement> secondWorkItemsFromServerList = new List<IServerElement>();
                // With no Change rows in the page, both follow-up lists stay empty.
                if (firstWorkItemIds.Length != 0 && firstWorkItemIds.Length == workItemRevisionsToHandleNullItem.Length)
                {
                    if (considerLinkActAsChange)
                    {
                        firstWorkItemsFromServerList = mPersistenceServer.ServerElements.GetItemsInBatchAsync(firstWorkItemIds, workItemRevisionsToHandleNullItem, true, true, true).Result;
                        List<int> workItemIdsOfFWIS = new List<int>();
                        for (var idx = 0; idx < firstWorkItemsFromServerList.Count; idx++)
                        {
                            if (firstWorkItemsFromServerList[idx] == null)
                            {
                                firstWorkItemsFromServerList.Remove(firstWorkItemsFromServerList[idx]);
                                idx -= 1;
                            }
                            else
                            {
                                workItemIdsOfFWIS.Add(firstWorkItemsFromServerList[idx].Id);
                            }
                        }
                        List<int> sourceWorkItem = firstWorkItemIds.ToList();
                        List<int> differentWorkItemIds = sourceWorkItem.Except(workItemIdsOfFWIS).ToList();
                        foreach (var workItem in firstBaselineItems)
                        {
                            if (differentWorkItemIds.Contains(workItem.Id))
                            {
                                firstWorkItemsFromServerList.Add(workItem as IServerElement);
                            }
                        }

                        //this code fetch second workitems that was deleted between second and current query baseline
                        if (secondWorkItemIds.Length != 0 && secondWorkItemIds.Length == secondWorkItemRevisions.Length)
                        {
                            // Next revision after the second side, with fallback to
                            // secondBaselineItems for IDs that come back null.
                            secondWorkItemsFromServerList = mPersistenceServer.ServerElements.GetItemsInBatchAsync(firstWorkItemIds, secondWorkItemRevisions, true, true, true).Result;
                            List<int> workItemIdsOfSWIS = new List<int>();
                            for (var idx = 0; idx < secondWorkItemsFromServerList.Count; idx++)
                            {
                                if (secondWorkItemsFromServerList[idx] == null)
                                {
                                    secondWorkItemsFromServerList.Remove(secondWorkItemsFromServerList[idx]);
                                    idx -= 1;
                                }
                                else
                                {
                                    workItemIdsOfSWIS.Add(secondWorkItemsFromServerList[idx].Id);
                                }
                            }
                            List<int> sourceWorkItem2 = firstWorkItemIds.ToList();
                            List<int> differentWorkItemIds2 = sourceWorkItem2.Except(workItemIdsOfSWIS).ToList();
                            foreach (var workItem in secondBaselineItems)
                            {
                                if (differentWorkItemIds2.Contains(workItem.Id))
                                {
                                    secondWorkItemsFromServerList.Add(workItem as IServerElement);
                                }
                            }
                        }
                    }
                }
                BaselineComparer baselineComparer = new BaselineComparer();
                // There is no second baseline object here, so a fixed placeholder string is sent
                // as the second creation date.
                baselineComparer.BaselineComparerParams = new BaselineComparerParam()
                {
                    FirstBaselineCreationDate = firstBaseline.Properties.CreatedDate,
                    SecondBaselineCreationDate = "----------"
                };

                // Uses the same comparer entry point as the two-baseline overload.
                opresult = baselineComparer.ExecuteBaselineComparisonWithBaseLine(firstBaselineWorkItemInfoCollection, firstBaselineItems, secondBaselineItems, firstWorkItemsFromServerList, secondWorkItemsFromServerList, firstIndex, lastIndex, gridData, projectName, projectID, persistenceServer);
                return opresult;

            }
            catch (Exception ex)
            {
                // The exception message is copied into Message for the caller.
                opresult = new OperationResult(OperationStatusTypes.Failed, ex);
                opresult.Message = ex.Message;
                return opresult;

            }

        }


        /// <summary>
        /// Reads the query tree for the given access token from the persistence server. It then
        /// converts the tree; onlyFlat is passed through to the conversion.
        /// </summary>
        public WIQueryFolderCollection GetQueries(string accessTokenKey, bool onlyFlat)
        {
            IWIQueryFolderCollection queryCollection = mPersistenceServer.GetQueries(accessTokenKey);
            return ConvertToQueryFolderCollection(queryCollection, onlyFlat);
        }

        #region --ITraceabilityRepository Implementation--
        /// <summary>
        /// Loads work items either at their latest state or at given revisions. It returns them as
        /// a Success result whose data is a list of objects. When workItemRevIds is given, it is
        /// read by the same index as workItemIds, so it must be at least as long. Any exception
        /// returns Failed with the exception.
        /// </summary>
        public OperationResult GetCoreWorkItems(List<int> workItemIds, List<int> workItemRevIds = null)
        {
            var opResult = new OperationResult(OperationStatusTypes.Failed, null);

            try
            {
                List<object> elements = new List<object>();
                List<IServerElement> workItemsList = new List<IServerElement>();
                IServerElementBase[] result;
                // No revision list means every item is loaded at its latest state in one call.
                if (workItemRevIds == null)
                {
                    result = mPersistenceServer.ServerElements.Get(workItemIds.ToArray(), true, true, true);
                    for (int i = 0; i < result.Length; i++)
                        workItemsList.Add(result[i] as IServerElement);
                }
                else
                {
                    // With a revision list, items are loaded one call at a time.
                    for (int i = 0; i < workItemIds.Count; i++)
                    {
                        int id = workItemIds[i];
                        int revisionNum = workItemRevIds[i];
                        IServerElement item = null;
                        // A revision of zero or less means the latest state. For example, ids [7,
                        // 8] with revs [3, 0] load item 7 at revision 3 and item 8 at its current
                        // state.
                        if (revisionNum > 0)
                        {
                            item = mPersistenceServer.ServerElements.Get(id, revisionNum, true, true) as IServerElement;
                        }
                        else
                        {
                            // Only the first element of the returned array is used.
                            var serverItem = mPersistenceServer.ServerElements.Get(new int[] { id }, true, true, true);
                            item = serverItem != null ? serverItem[0] as IServerElement : null;
                        }

                        workItemsList.Add(item);
                    }
                    result = workItemsList.ToArray();
                }

                // Items that came back null are still added, so the output keeps one entry per
                // requested ID in the per-item branch.
                if (result != null)
                {
                    foreach (var workItem in workItemsList)
                    {
                        elements.Add(workItem);
                    }
                }

                // The list is handed back as the result's data object.
                return new OperationResult(OperationStatusTypes.Success, elements);
            }
            catch (Exception ex)
            {
                // No data is returned on failure, only the exception.
                return new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
        }

        /// <summary>
        /// Builds the revision history of one work item from its latest state's Revisions
        /// collection. Each entry holds a 1-based position, the version number, who changed it,
        /// when it changed and the state. It returns an empty collection when the item or its
        /// revisions aren't found.
        /// </summary>
        public RevisionInfoCollection GetAllRevisionInfo(int workItemId, float tzoffset=0)
        {
            var revisionInfoList = new RevisionInfoCollection();

            // The collection settings pick the date pattern and whether timestamps are shown.
            string projectName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
            string projectID = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
            string dateTimePattern = CommonUtility.GetDateTimePattern(projectID, projectName);
            bool showTimestamp = CommonUtility.GetTimeStampShowSetting(projectID, projectName);

            // Loads the current state of the item, which carries its full revision list.
            var result = mPersistenceServer.ServerElements.Get(new int[1] {
                workItemId }, true, true, true);
            if ((result != null) && (result.Length > 0))
            {
                IServerElement workItem = result[0] as IServerElement;
                IServerElementRevisionCollection workItemVersions = workItem.Revisions;
                if ((workItemVersions != null) && (workItemVersions.Count > 0))
                {
                    // Null revisions are skipped, but the index still advances. Because of that,
                    // Id keeps the revision's position and may jump. For example, a null at index
                    // 1 gives Ids 1 and 3.
                    for (int index = 0; index < workItemVersions.Count; index++)
                    {
                        RevisionInfo revisionInfo = new RevisionInfo();
                        IServerElementRevision workItemVersion = workItemVersions[index];
                        if (workItemVersion != null)
                        {
                            // Id is the position in the revision list plus one, separate from the
                            // version number on the next line.
                            revisionInfo.Id = index + 1;
                            revisionInfo.RevisionNumber = workItemVersion.Version;

                            // A missing field or a null value leaves LastChangedBy as an empty
                            // string rather than null.
                            var changedByField = workItemVersion.Fields["System.ChangedBy"];
                            if (changedByField != null && changedByField.Value != null)
                            {
                                revisionInfo.LastChangedBy = changedByField.Value.ToString();
                            }
                            else
                            {
                                revisionInfo.LastChangedBy = string.Empty;
                            }
                            var changeDateField = workItemVersion.Fields["System.ChangedDate"];
                            if (changeDateField != null && changeDateField.Value != null)
                            {
                                // The field value is converted to a DateTime. The DateTimeKind of
                                // the result decides whether local-time conversion is applied.
                                DateTime dateTimeVal = Convert.ToDateTime(changeDateField.Value);
                                // The display string uses the collection's pattern, the caller's
                                // tzoffset and the timestamp setting.
                                bool toLocalTime = CommonUtility.GetIsDateToUtcApplyValue(dateTimeVal.Kind);
                                revisionInfo.LastChangedDate = CommonUtility.GetFormattedDateTimePattern(dateTimeVal, dateTimePattern, tzoffset, toLocalTime, showTimestamp);
                                // The raw date is also kept in invariant-culture form, so it can
                                // be parsed back regardless of the server's culture.
                                revisionInfo.LastChangedDateOriginal = dateTimeVal.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                revisionInfo.LastChangedDate = string.Empty;
                                revisionInfo.LastChangedDateOriginal = string.Empty;
                            }

                            // State is set only when present; otherwise it keeps RevisionInfo's
                            // default.
                            var stateField = workItemVersion.Fields["System.State"];
                            if (stateField != null && stateField.Value != null)
                            {
                                revisionInfo.State = stateField.Value as string;
                            }

                            // Entries are added in revision-list order.
                            revisionInfoList.Add(revisionInfo);
                        }
                    }
                }
            }

            // Empty when the item or its revisions couldn't be loaded.
            return revisionInfoList;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// GetWorkItemIdsFromWorkItemInfoCollection
        /// </summary>
        /// <param name="workItemInfoCollection"></param>
        /// <returns></returns>
        private List<int> GetWorkItemIdsFromWorkItemInfoCollection(WorkItemInfoCollection workItemInfoCollection)
        {
            DebugLogger.LogStart("BaselineRepository", "GetWorkItemIdsFromWorkItemInfoCollection");
            List<int> workItemIds = new List<int>();
            if ((workItemInfoCollection != null) && (workItemInfoCollection.Count > 0))
            {
                // Projects each info to its WorkItemId in collection order, keeping duplicates.
                // Null or empty input gives an empty list.
                workItemIds = (from x in workItemInfoCollection select x.WorkItemId).ToList();
            }
            DebugLogger.LogEnd("BaselineRepository", "GetWorkItemIdsFromWorkItemInfoCollection");
            return workItemIds;
        }

        /// <summary>
        /// GetDeletedWorkItemIds
        /// </summary>
        /// <param name="workItemInfoList"></param>
        /// <returns></returns>
        private List<int> GetDeletedWorkItemIds(List<int> workItemInfoList)
        {
            // Returns the IDs from the input that the persistence server doesn't report as valid.
            DebugLogger.LogStart("BaselineRepository", "GetDeletedWorkItemIds");
            var deletedWorkitems = new List<int>();
            if ((workItemInfoList != null) && (workItemInfoList.Count > 0))
            {
                // Only non-empty input reaches the server call; null or empty input returns an
                // empty list.
                List<int> validWorkitems = mPersistenceServer.GetValidWorkItemsIds(workItemInfoList);
                // Except yields each missing ID once, even if it appears twice in the input. For
                // example, input [4, 5, 5, 9] with valid [4] gives [5, 9].
                deletedWorkitems = workItemInfoList.Except(validWorkitems).ToList();
            }
            DebugLogger.LogEnd("BaselineRepository", "GetDeletedWorkItemIds");
            return deletedWorkitems;
        }

        /// <summary>
        /// RemoveDeletedWorkItemsRevisionFromList
        /// </summary>
        /// <param name="deletedWIInfo"></param>
        /// <param name="deletedWorkItemIds"></param>
        /// <param name="firstWorkItemRevisionsWithIdsDictionary"></param>
        /// <returns></returns>
        private int[] RemoveDeletedWorkItemsRevisionFromList(Dictionary<int, int> deletedWIInfo, List<int> deletedWorkItemIds, Dictionary<int, int> firstWorkItemRevisionsWithIdsDictionary)
        {
            // Removes, from the revision dictionary, every deleted ID that is also a key in
            // deletedWIInfo, then returns the remaining revision values. The dictionary passed in
            // is changed in place.
            DebugLogger.LogStart("BaselineRepository", "RemoveDeletedWorkItemsRevisionFromList");
            foreach (int deletedWorkItem in deletedWorkItemIds)
            {
                // An ID is removed only when it is a key in both dictionaries. Deleted IDs absent
                // from deletedWIInfo keep their revision.
                if (deletedWIInfo.ContainsKey(deletedWorkItem) && firstWorkItemRevisionsWithIdsDictionary.ContainsKey(deletedWorkItem))
                {
                    int thread = deletedWIInfo[deletedWorkItem];
                    firstWorkItemRevisionsWithIdsDictionary.Remove(deletedWorkItem);
                }
            }
            DebugLogger.LogEnd("BaselineRepository", "RemoveDeletedWorkItemsRevisionFromList");
            // The values come out in the dictionary's enumeration order. For example, {1:3, 2:7,
            // 5:2} with 2 deleted and listed in deletedWIInfo returns the revisions for keys 1 and
            // 5.
            return firstWorkItemRevisionsWithIdsDictionary.Values.ToArray();
        }
        #endregion
    }
}
