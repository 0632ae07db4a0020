/*
 * Builds work item comparison reports from saved baselines and hands the prepared item lists to a
 * comparer. ExecuteBaselineComparisonForReport compares a baseline either with a second baseline
 * or, when no second label is given, with the items that Get returns without a revision list.
 * ExecuteQueryBaselineComparisonForReport compares a baseline with the items of a query whose id
 * is given as a Guid, and ExecuteBaselineReportGeneration builds a report for a single baseline.
 * The comparison methods share one order of steps: start a background task that loads field and
 * definition dictionaries, drop ids that appear in a cached Redis id list, fetch each item at its
 * snapshot revision and at the revision after it, fill gaps in the second fetch from the first,
 * wait for the task, and then call the comparer. They append to the caller's totalInfoCollection
 * and deletedWorkItemIds lists, write results to Redis under the report generation id field, and
 * return a Failed OperationResult on any early exit.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System;
using System.Web;
using Newtonsoft.Json;
using torneTo.Web.Common;
using System.Data;
using System.Threading.Tasks;
using torneTo.Web.Persistence;
using MongoDB.Bson;
using System.Globalization;
using System.Security.Cryptography;
using torneTo.Web.Common.Interfaces.Mongo;

namespace torneTo.BAL
{
    public partial class BaselineRepository : IBaselineRepository, IDisposable, IIndexableMongoMeta
    {
        /// <summary>
        /// Compares two baselines, or one baseline with the items Get returns when
        /// secondBaseLineLabel is null or empty, and wraps the comparer's result collection in a
        /// BaselineComparisonResult. The caller's totalInfoCollection and deletedWorkItemIds are
        /// appended to, redisResult is filled and saved, and totalThreadCount is passed by
        /// reference into the comparer, which may change it.
        /// </summary>
        public OperationResult ExecuteBaselineComparisonForReport(string firstBaseLineLabel, string secondBaseLineLabel, bool isSumarize, bool showAllWorkItems, List<int> deletedWorkItemIds, WorkItemInfoCollection totalInfoCollection, string accessTokenKey, WorkItemComparisionResultForRedis redisResult, ref int totalThreadCount, bool isContextualComparison = false, List<int> filteredWIs = null)
        {
            DebugLogger.LogStart("BaselineRepository", "ExecuteBaselineComparisonForReport");
            // An empty second label selects the single-baseline path, which compares against items
            // fetched through Get rather than a second stored baseline.
            bool isThereFileBaseline = string.IsNullOrEmpty(secondBaseLineLabel);
            bool isDirectLinkExist = false;

            // Every early return hands back this Failed result unchanged; it is replaced only
            // after the comparer produces a result collection.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            List<BaselineWorkItemComparisonResult> deletedWorkItemComparisonResults = null;


            BaslinesCompositeModel compositeModel = new BaslinesCompositeModel();

            // Get all first Baseline workitem info
            if (string.IsNullOrEmpty(firstBaseLineLabel))
            {
                return result;
            }
            // A missing baseline ends the method with the Failed result before any background work
            // or Redis reads start.
            Baseline firstBaseline = GetBaseline(firstBaseLineLabel, double.NaN);
            Baseline secondBaseline = null;
            Dictionary<int, int> wiRevisionDict = new Dictionary<int, int>();

            if (firstBaseline == null)
            {
                return result;
            }

            // A null or empty filteredWIs means no filtering; a null answer from the filter also
            // leaves the baseline's full collection in place.
            if (filteredWIs != null && filteredWIs.Count > 0)
            {
                WorkItemInfoCollection filteredWIInfos = BalCommonUtility.FilteredWorkItemInfoByIds(firstBaseline.WorkItemInfos, filteredWIs);
                if (filteredWIInfos != null)
                {
                    firstBaseline.WorkItemInfos = filteredWIInfos;
                }
            }

            // Both dictionaries are filled by the background task below and must not be read
            // before scaffoldDictionary.Wait().
            Dictionary<string, IServerElementDefinition> definitionDict = new Dictionary<string, IServerElementDefinition>();

            Dictionary<string, Dictionary<string, WorkItemFieldsInfo>> wiFieldsTypeDict = new Dictionary<string, Dictionary<string, WorkItemFieldsInfo>>();

            // Created with new Task, so nothing runs until Start; it then loads the field
            // dictionary and one definition per work item type while the revision fetches below
            // run. The lambda assigns wiFieldsTypeDict through the captured variable, so the outer
            // variable sees the loaded dictionary only after the task has finished.
            Task scaffoldDictionary = new Task(() =>
            {
                wiFieldsTypeDict = mPersistenceServer.GetWorkitemFieldWithItemAndFieldWise(accessTokenKey);
                foreach (var witype in wiFieldsTypeDict.Keys)
                {
                    IServerElementDefinition definition = mPersistenceServer.ServerElements.GetDefinition(witype);
                    definitionDict.Add(witype, definition);
                }
            });

            scaffoldDictionary.Start();


            //Get deleted workitemids 
            List<string> dbWorkitemResult = BalCommonUtility.GetDifferenceReportWorkItemIdsFromRedis(accessTokenKey, userInterfaceReportGenerationId, redisPageSize);



            // The id list from Redis holds ids as strings; items whose id appears there are left
            // out of this comparison.
            WorkItemInfoCollection firstBaselineWorkItemInfos = firstBaseline.WorkItemInfos;

            compositeModel.FirstWorkItemInfosCollection = firstBaseline.WorkItemInfos;

            isDirectLinkExist = firstBaseline.IsDirectLinksExists;

            WorkItemInfoCollection firstWorkItemInfosCollection = new WorkItemInfoCollection();

            // Three cases: a null list keeps every item, a non-empty list keeps only items whose
            // id, turned into a string, is absent from it (id 42 is dropped if "42" is listed),
            // and an empty list keeps every item.
            if (dbWorkitemResult == null)
            {
                firstWorkItemInfosCollection = firstBaselineWorkItemInfos;
            }
            else if (dbWorkitemResult.Count > 0)
            {
                for (int count = 0; count < firstBaselineWorkItemInfos.Count; count++)
                {
                    WorkItemInfo wiInfo = firstBaselineWorkItemInfos[count];
                    if (!dbWorkitemResult.Contains(wiInfo.WorkItemId.ToString()))
                    {
                        firstWorkItemInfosCollection.Add(wiInfo);
                    }
                }
            }
            else
            {
                firstWorkItemInfosCollection = firstBaselineWorkItemInfos;
            }

            // totalInfoCollection belongs to the caller and only grows here; the second side is
            // appended to it later on the two-baseline path.
            totalInfoCollection.AddRange(firstWorkItemInfosCollection);
            int firstWorkItemCount = firstWorkItemInfosCollection.Count;
            // Ids and revisions are parallel arrays, so position i in one always describes the
            // same work item as position i in the other.
            int[] firstWorkItemIdsList = new int[firstWorkItemCount];
            int[] firstWorkItemRevisionsList = new int[firstWorkItemCount];

            Dictionary<int, int> firstWiRevision = new Dictionary<int, int>();


            for (int counter = 0; counter < firstWorkItemCount; counter++)
            {
                firstWorkItemIdsList[counter] = firstWorkItemInfosCollection[counter].WorkItemId;
                firstWorkItemRevisionsList[counter] = firstWorkItemInfosCollection[counter].RevisionNumber;

                // Dictionary.Add throws if the same work item id appears twice in the collection,
                // so ids are expected to be unique within one side.
                wiRevisionDict.Add(firstWorkItemInfosCollection[counter].WorkItemId, firstWorkItemInfosCollection[counter].RevisionNumber);

                if (!firstWiRevision.ContainsKey(firstWorkItemInfosCollection[counter].WorkItemId))
                {
                    firstWiRevision.Add(firstWorkItemInfosCollection[counter].WorkItemId, firstWorkItemInfosCollection[counter].RevisionNumber);
                }
            }

            #region  get the deleted workitems

            // On the single-baseline path this holds only the first side's ids; the two-baseline
            // path recomputes deleted ids later over both sides.
            List<int> firstSecondWorkItemIds = GetWorkItemIdsFromWorkItemInfoCollection(totalInfoCollection);


            List<int> deletedSecondBaseLineWorkItemIds = GetDeletedWorkItemIds(firstSecondWorkItemIds);

            // Except removes the deleted ids and also collapses repeated ids. Example: ids [5, 9,
            // 12] with 9 deleted become [5, 12], and the revision array is then rebuilt by
            // RemoveDeletedWorkItemsRevisionFromList so both arrays stay aligned; with no deleted
            // ids the revision array is kept as it is.
            firstWorkItemIdsList = firstWorkItemIdsList.Except(deletedSecondBaseLineWorkItemIds).ToArray();

            if (deletedSecondBaseLineWorkItemIds != null && deletedSecondBaseLineWorkItemIds.Count > 0)
            {
                firstWorkItemRevisionsList = RemoveDeletedWorkItemsRevisionFromList(wiRevisionDict, deletedSecondBaseLineWorkItemIds, firstWiRevision);
            }


            #endregion

            // Blocks on the batched fetch; each item comes back at the revision stored in the
            // baseline, which is the state captured by the snapshot.
            List<IServerElement> firstWorkItemsWithCurrentRev = mPersistenceServer.ServerElements.GetItemsInBatchAsync(firstWorkItemIdsList, firstWorkItemRevisionsList, true, true, true).Result;



            // Increments the revision array in place, so from here on it holds the revision after
            // each snapshot; a snapshot at revision 7 is looked up again at revision 8.
            for (int i = 0; i < firstWorkItemRevisionsList.Count(); i++)
            {
                firstWorkItemRevisionsList[i] = firstWorkItemRevisionsList[i] + 1;
            }

            // Fetches the same ids at the incremented revisions; an item never edited after the
            // snapshot has no such revision and may come back as null or be missing.
            List<IServerElement> firstWorkItemsWithNextRev = mPersistenceServer.ServerElements.GetItemsInBatchAsync(firstWorkItemIdsList, firstWorkItemRevisionsList, true, true, true).Result;


            IServerElementBase[] secondWorkItems = null; ;
            List<IServerElement> secondWorkItemsNext = null;


            try
            {
                bool isNullSecondItem = false;
                // If nothing at all came back for the next revisions, every item falls back to its
                // snapshot revision, as do the items past the end of a shorter answer. A null entry
                // is replaced by its snapshot revision, so an item that was never edited compares
                // to itself. Both lists are assumed to be aligned by index.
                if (firstWorkItemsWithNextRev.Count == 0)
                {
                    isNullSecondItem = true;
                }
                // The loop bound is the revision array length, so firstWorkItemsWithCurrentRev
                // must have at least that many entries; items are appended in index order, keeping
                // both lists aligned position by position.
                for (int index = 0; index < firstWorkItemRevisionsList.Count(); index++)
                {
                    if (isNullSecondItem || index >= firstWorkItemsWithNextRev.Count)
                    {
                        firstWorkItemsWithNextRev.Add(firstWorkItemsWithCurrentRev[index]);
                    }
                    else if (firstWorkItemsWithNextRev[index] == null)
                    {
                        firstWorkItemsWithNextRev[index] = firstWorkItemsWithCurrentRev[index];
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError("firstWorkItemsWithNextRev issue occur");
            }
                 


            List<IServerElement> secondWorkItemsList = null;
            

            // Every Redis read and write below is keyed by the access token and the report
            // generation id field, so the comparer and this method work on the same stored report.
            BaselineComparer comparer = new BaselineComparer(accessTokenKey, userInterfaceReportGenerationId);

            // Page 0 of the stored comparison model is reused if present; otherwise a new model is
            // created with both result dictionaries set to empty, so later saves never see null
            // collections.
            WorkItemComparisionResultForRedis sameAsSourceCompResultForRedis = BalCommonUtility.GetWorkItemComparisionModelFromRedis(accessTokenKey, userInterfaceReportGenerationId, 0);
            if (sameAsSourceCompResultForRedis == null)
            {
                sameAsSourceCompResultForRedis = new WorkItemComparisionResultForRedis();
                if (sameAsSourceCompResultForRedis.WorkItemComparisionResultCollection == null)
                {
                    sameAsSourceCompResultForRedis.WorkItemComparisionResultCollection = new Dictionary<string, BaselineWorkItemComparisonResult>();
                }
                if (sameAsSourceCompResultForRedis.DeletedWorkItemComparisionResultCollection == null)
                {
                    sameAsSourceCompResultForRedis.DeletedWorkItemComparisionResultCollection = new Dictionary<string, BaselineWorkItemComparisonResult>();
                }
            }

            // Single-baseline path: the second side is the first side's ids fetched through Get
            // without any revision list.
            if (isThereFileBaseline)
            {
                secondWorkItems = mPersistenceServer.ServerElements.Get(firstWorkItemIdsList.ToArray(), true, true, true, null, true, true);
                secondWorkItemsList = new List<IServerElement>();
                for (int i = 0; i < secondWorkItems.Length; i++)
                {
                    // Entries that are not IServerElement become null in the list, which keeps
                    // positions aligned with firstWorkItemIdsList.
                    secondWorkItemsList.Add(secondWorkItems[i] as IServerElement);
                }
                // The same list instance serves as both the second side and its next revision, so
                // both refer to one set of items.
                secondWorkItemsNext = secondWorkItemsList;

                //deleted workitems too  (only for the difference/filebaseline report)
                deletedWorkItemComparisonResults = comparer.ExecuteDeletedWorkItemsComparison(firstWorkItemInfosCollection, null, deletedSecondBaseLineWorkItemIds);

                if (deletedWorkItemComparisonResults != null && deletedWorkItemComparisonResults.Count > 0)
                {
                    BaselineWorkItemComparisonResult deletedWorkItemResultMerge = null;
                    // Each deleted-item result is saved to Redis one at a time, into the model
                    // read or created above rather than into redisResult.
                    for (int i = 0; i < deletedWorkItemComparisonResults.Count; i++)
                    {
                        deletedWorkItemResultMerge = deletedWorkItemComparisonResults[i];

                        //deleted wi Result saved with first baseline.
                        BalCommonUtility.SaveWorkItemComparisionModelToRedis(sameAsSourceCompResultForRedis, deletedWorkItemResultMerge, accessTokenKey, userInterfaceReportGenerationId, 0, true);

                    }
                }
            }
            else
            {
                //if two baseline

                secondBaseline = GetBaseline(secondBaseLineLabel, double.NaN);

                if (filteredWIs != null && filteredWIs.Count > 0)
                {
                    WorkItemInfoCollection filteredWIInfos = BalCommonUtility.FilteredWorkItemInfoByIds(secondBaseline.WorkItemInfos, filteredWIs);
                    if (filteredWIInfos != null)
                    {
                        secondBaseline.WorkItemInfos = filteredWIInfos;
                    }
                }

                WorkItemInfoCollection secondBaselineWorkItemInfosCollectionAll = secondBaseline.WorkItemInfos;
                compositeModel.SecondWorkItemInfosCollection = secondBaseline.WorkItemInfos;
                WorkItemInfoCollection secondWorkItemInfosCollection = new WorkItemInfoCollection();

                // Unlike the first side, here an empty cached list falls into the loop, but the
                // loop then keeps every item, so the outcome is the same.
                if (dbWorkitemResult == null)
                {
                    secondWorkItemInfosCollection = secondBaselineWorkItemInfosCollectionAll;
                }
                else
                {
                    for (int count = 0; count < secondBaselineWorkItemInfosCollectionAll.Count; count++)
                    {
                        WorkItemInfo wiInfo = secondBaselineWorkItemInfosCollectionAll[count];
                        if (!dbWorkitemResult.Contains(wiInfo.WorkItemId.ToString()))
                        {
                            secondWorkItemInfosCollection.Add(wiInfo);
                        }
                    }
                }


                // From here on totalInfoCollection holds both sides, so an id present in both
                // baselines appears twice in it.
                totalInfoCollection.AddRange(secondWorkItemInfosCollection);
                int secondBaselineCount = secondWorkItemInfosCollection.Count;
                List<int> secondWorkItemIdsList = new List<int>();
                List<int> secondWorkItemRevisionsList = new List<int>();

                Dictionary<int, int> wiRevisionDictSecond = new Dictionary<int, int>();

                Dictionary<int, int> secondWiRevisionDict = new Dictionary<int, int>();

                for (int counter = 0; counter < secondBaselineCount; counter++)
                {
                    WorkItemInfo wiInfo = secondWorkItemInfosCollection[counter];
                    secondWorkItemIdsList.Add(wiInfo.WorkItemId);
                    secondWorkItemRevisionsList.Add(wiInfo.RevisionNumber);

                    // As on the first side, Add throws if an id repeats within the second
                    // baseline.
                    wiRevisionDictSecond.Add(wiInfo.WorkItemId, wiInfo.RevisionNumber);

                    if (!secondWiRevisionDict.ContainsKey(wiInfo.WorkItemId))
                    {
                        secondWiRevisionDict.Add(wiInfo.WorkItemId, wiInfo.RevisionNumber);
                    }

                }

                #region handled for deleted Second Baseline 

                // Deleted ids are now worked out over both sides' ids, and only the second side's
                // id and revision lists are trimmed with them.
                List<int> firstSecondBaseLineWorkItemIds = GetWorkItemIdsFromWorkItemInfoCollection(totalInfoCollection);
                List<int> deletedFirstBaseLineWorkItemIds = GetDeletedWorkItemIds(firstSecondBaseLineWorkItemIds);

                // As above, Except also collapses repeated ids, and the revision list is rebuilt
                // only when some ids were deleted, so both lists keep the same length.
                secondWorkItemIdsList = secondWorkItemIdsList.Except(deletedFirstBaseLineWorkItemIds).ToList();

                if (deletedFirstBaseLineWorkItemIds != null && deletedFirstBaseLineWorkItemIds.Count > 0)
                {
                    secondWorkItemRevisionsList = RemoveDeletedWorkItemsRevisionFromList(wiRevisionDictSecond, deletedFirstBaseLineWorkItemIds, secondWiRevisionDict).ToList();
                }


                #endregion

                // Fetches the second baseline's items at their stored revisions, then the loop
                // below moves each revision one step on.
                secondWorkItemsList = mPersistenceServer.ServerElements.GetItemsInBatchAsync(secondWorkItemIdsList.ToArray(), secondWorkItemRevisionsList.ToArray(), true, true, true).Result;


                for (int i = 0; i < secondWorkItemRevisionsList.Count(); i++)
                {
                    secondWorkItemRevisionsList[i] = secondWorkItemRevisionsList[i] + 1;
                }

                // Second-side items at the revision after their snapshot, which may be missing or
                // null for items not edited since.
                secondWorkItemsNext = mPersistenceServer.ServerElements.GetItemsInBatchAsync(secondWorkItemIdsList.ToArray(), secondWorkItemRevisionsList.ToArray(), true, true, true).Result;

                try
                {
                    bool isNullSecondItem = false;
                    if (secondWorkItemsNext.Count == 0)
                    {
                        isNullSecondItem = true;
                    }
                    // Same fallback as for the first side: missing or null next-revision entries
                    // are replaced by the item at its stored revision, and errors are only logged.
                    for (int index = 0; index < secondWorkItemRevisionsList.Count(); index++)
                    {
                        if (isNullSecondItem || index >= secondWorkItemsNext.Count)
                        {
                            secondWorkItemsNext.Add(secondWorkItemsList[index]);
                        }
                        else if (secondWorkItemsNext[index] == null)
                        {
                            secondWorkItemsNext[index] = secondWorkItemsList[index];
                        }
                    }
                }
                catch (Exception e)
                {
                    DebugLogger.LogError("secondWorkItemsWithNextRev issue occur");
                }
                        
                // On this path both info collections are passed, and the deleted-item results are
                // saved into redisResult instead of the model read from Redis page 0.
                deletedWorkItemComparisonResults = comparer.ExecuteDeletedWorkItemsComparison(firstWorkItemInfosCollection, secondWorkItemInfosCollection, deletedFirstBaseLineWorkItemIds);

                if (deletedWorkItemComparisonResults != null && deletedWorkItemComparisonResults.Count > 0)
                {
                    BaselineWorkItemComparisonResult deletedWorkItemResult = null;
                    for (int i = 0; i < deletedWorkItemComparisonResults.Count; i++)
                    {
                        deletedWorkItemResult = deletedWorkItemComparisonResults[i];
                        //deleted wi Result saved with second baseline
                        BalCommonUtility.SaveWorkItemComparisionModelToRedis(redisResult, deletedWorkItemResult, accessTokenKey, userInterfaceReportGenerationId, 0, true);
                    }
                }

            }

            #region Worrkitem merge Logic after Deletred and moved Calculation

            DateTime firstBaselineTimeProper;
            // DateTime.TryParse leaves the value at DateTime.MinValue when the stored creation
            // time cannot be parsed, and that value is still passed to the comparer.
            bool isFirstBaselineFileModifiedTimeExists = DateTime.TryParse(firstBaseline.FileCreationDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out firstBaselineTimeProper);
            DebugLogger.LogDebug("Baseline creation time parsed " + isFirstBaselineFileModifiedTimeExists.ToString() + ": string value: " + firstBaseline.FileCreationDateTime);
            DebugLogger.LogDebug("First baseline creation time parsed " + isFirstBaselineFileModifiedTimeExists.ToString() + ": " + firstBaselineTimeProper.ToString(CultureInfo.CurrentCulture));
            DateTime secondBaselineTimeProper;
            // With no second baseline, or one whose time cannot be parsed, the second time is
            // DateTime.MaxValue, so every first-baseline time falls before it.
            if (secondBaseline == null)
            {
                secondBaselineTimeProper = DateTime.MaxValue;
            }
            else
            {
                bool isSecondBaselineFileModifiedTimeExists = DateTime.TryParse(secondBaseline.FileCreationDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out secondBaselineTimeProper);
                DebugLogger.LogDebug("Baseline creation time parsed " + isFirstBaselineFileModifiedTimeExists.ToString() + ": string value: " + secondBaseline.FileCreationDateTime);
                DebugLogger.LogDebug("Second baseline creation time parsed " + isSecondBaselineFileModifiedTimeExists.ToString() + " : " + secondBaselineTimeProper.ToString(CultureInfo.CurrentCulture));
                if (!isSecondBaselineFileModifiedTimeExists)
                {
                    secondBaselineTimeProper = DateTime.MaxValue;
                }
            }


            // Appends every work item id gathered from both sides to the caller's
            // deletedWorkItemIds, which the comparer then receives.
            deletedWorkItemIds.AddRange(totalInfoCollection.Select(x => x.WorkItemId));

            // Blocks until the dictionaries are loaded; an exception thrown inside the task
            // resurfaces here as an AggregateException.
            scaffoldDictionary.Wait();




            // The id lists are replaced with new lists, so ids from an earlier run of the same
            // redisResult are not carried over.
            redisResult.FirstWorkItemDataIds = new List<int>();
            redisResult.SecondtWorkItemDataIds = new List<int>();

            // Reads item.Id from each entry, so every next-revision entry must be non-null by now;
            // the fallback loops above only fill gaps with the stored-revision item.
            for (int i = 0; i < firstWorkItemsWithNextRev.Count; i++)
            {
                IServerElement item = firstWorkItemsWithNextRev[i];
                redisResult.FirstWorkItemDataIds.Add(item.Id);
            }
            for (int i = 0; i < secondWorkItemsNext.Count; i++)
            {
                IServerElement item = secondWorkItemsNext[i];
                redisResult.SecondtWorkItemDataIds.Add(item.Id);
            }

            // Saves the id lists to Redis with no result attached before the comparison starts.
            BalCommonUtility.SaveWorkItemComparisionModelToRedis(redisResult, null, accessTokenKey, userInterfaceReportGenerationId, 0, false);

            // Either direction of a source link, the first baseline made from the second or the
            // reverse, sets both flags; neither check can pass on the single-baseline path,
            // because secondBaseline is null there.
            if (firstBaseline != null && firstBaseline.SourceBaseline != null && secondBaseline != null && firstBaseline.SourceBaseline.BaselineLabel == secondBaseline.BaselineLabel)
            {
                compositeModel.IsCompareBaselineFromBaseline = true;
                compositeModel.IsFirstBaselineTargetAndSecondBaselineSourceMatched = true;
            }
            if (secondBaseline != null && secondBaseline.SourceBaseline != null && firstBaseline != null && secondBaseline.SourceBaseline.BaselineLabel == firstBaseline.BaselineLabel)
            {
                compositeModel.IsCompareBaselineFromBaseline = true;
                compositeModel.IsFirstBaselineTargetAndSecondBaselineSourceMatched = true;
            }

            // The comparer gets four aligned lists: first side at stored and next revision, and
            // second side at stored and next revision.
            OperationResult baselineLogicExecutionResult = comparer.ExecuteBaselineComparisonForReport(firstWorkItemsWithCurrentRev, firstWorkItemsWithNextRev, secondWorkItemsList, secondWorkItemsNext, isSumarize,
                showAllWorkItems, mPersistenceServer, firstBaselineTimeProper, secondBaselineTimeProper, deletedWorkItemIds, definitionDict, wiFieldsTypeDict, redisResult, ref totalThreadCount, isContextualComparison, isDirectLinkExist,
                compositeModel);

            // The comparer's Tag must be a BaselineWorkItemComparisonResultCollection; null means
            // nothing to report and the Failed result is returned.
            BaselineWorkItemComparisonResultCollection baselineWorkItemComparisonResult = (BaselineWorkItemComparisonResultCollection)baselineLogicExecutionResult.Tag;
            if (baselineWorkItemComparisonResult == null)
            {
                return result;
            }
            BaselineComparisonResult baselineComparisonResult = new BaselineComparisonResult();
            baselineComparisonResult.FirstBaseline = firstBaseline;
            baselineComparisonResult.SecondBaseline = secondBaseline;
            baselineComparisonResult.BaselineWorkItemComparisonResultList = baselineWorkItemComparisonResult;


            // SecondaryObject is unboxed to int, so the comparer must have stored an int there or
            // this cast throws.
            result = new OperationResult(OperationStatusTypes.Success, baselineComparisonResult, (int)baselineLogicExecutionResult.SecondaryObject);

            if (deletedWorkItemComparisonResults != null)
            {
                result = new OperationResult(OperationStatusTypes.Success, baselineComparisonResult, (int)baselineLogicExecutionResult.SecondaryObject);
            }


            #endregion
            // Only this path logs the end; the early returns above skip LogEnd.
            DebugLogger.LogEnd("BaselineRepository", "ExecuteBaselineComparisonForReport");
            return result;
        }

        /// <summary>
        /// Compares a baseline with the items returned by a query whose id is passed in
        /// secondBaseLineLabel as a Guid text. The same caller-owned lists are appended to as in
        /// the two-baseline method, and the result also carries the number of query items.
        /// </summary>
        public OperationResult ExecuteQueryBaselineComparisonForReport(string firstBaseLineLabel, string secondBaseLineLabel, bool isSumarize, bool showAllWorkItems, List<int> deletedWorkItemIds, WorkItemInfoCollection totalInfoCollection, string accessTokenKey, WorkItemComparisionResultForRedis redisResult, ref int totalThreadCount, bool isContextualComparison, List<int> filteredWIs = null)
        {
            // Stays 0 unless secondBaseLineLabel parses as a Guid.
            int queryCount = 0;
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            if (string.IsNullOrEmpty(firstBaseLineLabel))
            {
                return result;
            }
            Baseline firstBaseline = GetBaseline(firstBaseLineLabel, double.NaN);
            Baseline secondBaseline = null;
            bool isDirectLinkExist = false;

            if (firstBaseline == null)
            {
                return result;
            }

            // Here the filtered collection replaces the baseline's only when it is non-null and
            // non-empty, so a filter matching nothing keeps every item.
            if (filteredWIs != null && filteredWIs.Count > 0)
            {
                WorkItemInfoCollection filteredWIInfos = BalCommonUtility.FilteredWorkItemInfoByIds(firstBaseline.WorkItemInfos, filteredWIs);
                if (filteredWIInfos != null && filteredWIInfos.Count > 0)
                {
                    firstBaseline.WorkItemInfos = filteredWIInfos;
                }
            }

            Dictionary<string, IServerElementDefinition> definitionDict = new Dictionary<string, IServerElementDefinition>();

            Dictionary<string, Dictionary<string, WorkItemFieldsInfo>> wiFieldsTypeDict = new Dictionary<string, Dictionary<string, WorkItemFieldsInfo>>();

            // Same background load as in the two-baseline method; it must finish before the
            // comparer reads definitionDict and wiFieldsTypeDict.
            Task scaffoldDictionary = new Task(() =>
            {
                wiFieldsTypeDict = mPersistenceServer.GetWorkitemFieldWithItemAndFieldWise(accessTokenKey);
                foreach (var witype in wiFieldsTypeDict.Keys)
                {
                    IServerElementDefinition definition = mPersistenceServer.ServerElements.GetDefinition(witype);
                    definitionDict.Add(witype, definition);
                }
            });

            scaffoldDictionary.Start();

            //Get deleted workitemids 
            List<string> dbWorkitemResult = BalCommonUtility.GetDifferenceReportWorkItemIdsFromRedis(accessTokenKey, userInterfaceReportGenerationId, redisPageSize);

            WorkItemInfoCollection firstBaselineWorkItemInfos = firstBaseline.WorkItemInfos;

            BaslinesCompositeModel compositeModel = new BaslinesCompositeModel();
            compositeModel.FirstWorkItemInfosCollection = firstBaseline.WorkItemInfos;
            isDirectLinkExist = firstBaseline.IsDirectLinksExists;

            WorkItemInfoCollection firstWorkItemInfosCollection = new WorkItemInfoCollection();

            // Any non-null cached list, even an empty one, goes through the loop; an empty list
            // keeps every item.
            if (dbWorkitemResult == null)
            {
                firstWorkItemInfosCollection = firstBaselineWorkItemInfos;
            }
            else
            {
                for (int count = 0; count < firstBaselineWorkItemInfos.Count; count++)
                {
                    WorkItemInfo wiInfo = firstBaselineWorkItemInfos[count];
                    if (!dbWorkitemResult.Contains(wiInfo.WorkItemId.ToString()))
                    {
                        firstWorkItemInfosCollection.Add(wiInfo);
                    }
                }
            }

            totalInfoCollection.AddRange(firstWorkItemInfosCollection);

            List<int> firstSecondWorkItemIds = GetWorkItemIdsFromWorkItemInfoCollection(firstWorkItemInfosCollection);
            GetDeletedWorkItemIds(firstSecondWorkItemIds);


            // The next revisions are held in a separate array rather than by incrementing in
            // place; revision 7 is looked up again as 8.
            int firstWorkItemCount = firstWorkItemInfosCollection.Count;
            int[] firstWorkItemIdsList = new int[firstWorkItemCount];
            int[] firstWorkItemRevisionsList = new int[firstWorkItemCount];
            int[] firstWorkItemNextRevisionsList = new int[firstWorkItemCount];

            for (int counter = 0; counter < firstWorkItemCount; counter++)
            {
                firstWorkItemIdsList[counter] = firstWorkItemInfosCollection[counter].WorkItemId;
                firstWorkItemRevisionsList[counter] = firstWorkItemInfosCollection[counter].RevisionNumber;
                firstWorkItemNextRevisionsList[counter] = firstWorkItemInfosCollection[counter].RevisionNumber + 1;

            }

            // Both fetches block; position i in each list belongs to firstWorkItemIdsList[i].
            List<IServerElement> firstWorkItemsList = mPersistenceServer.ServerElements.GetItemsInBatchAsync(firstWorkItemIdsList, firstWorkItemRevisionsList, true, true, true).Result;
            List<IServerElement> firstWorkItemsWithNextRev = mPersistenceServer.ServerElements.GetItemsInBatchAsync(firstWorkItemIdsList, firstWorkItemNextRevisionsList, true, true, true).Result;

            try
            {
                bool isNullNextItem = false;
                // If nothing came back for the next revisions, or an entry is null or past the end
                // of a shorter answer, the item falls back to its snapshot revision. Errors are
                // logged and the comparison continues.
                if (firstWorkItemsWithNextRev.Count == 0)
                {
                    isNullNextItem = true;
                }
                for (int index = 0; index < firstWorkItemCount; index++)
                {
                    if (isNullNextItem || index >= firstWorkItemsWithNextRev.Count)
                    {
                        firstWorkItemsWithNextRev.Add(firstWorkItemsList[index]);
                    }
                    else if (firstWorkItemsWithNextRev[index] == null)
                    {
                        firstWorkItemsWithNextRev[index] = firstWorkItemsList[index];
                    }
                }
            }
            catch (Exception)
            {
                DebugLogger.LogError("firstWorkItemsWithNextRev issue occur");
            }

            // When the label is not a Guid, both second-side lists stay empty and the comparer
            // compares against nothing.
            IServerElementBase[] secondWorkItems = null;
            ProjectRepository projectRepository = new ProjectRepository(mPersistenceServer);
            List<IServerElement> secondWorkItemsList = new List<IServerElement>();
            List<IServerElement> secondWorkItemsNextList = new List<IServerElement>();

            // The label is parsed as the query's id; the query's items, as returned by
            // GetWorkItemsServerElements, form the second side.
            if (Guid.TryParse(secondBaseLineLabel, out Guid testCollId) == true)
            {
                IServerElementBase[] items = projectRepository.GetWorkItemsServerElements(testCollId);

                List<IServerElementBase> secondItemsListTemp = new List<IServerElementBase>();

                // With a filter, only query items that are IServerElement and whose Id is in
                // filteredWIs are kept; without one the raw array is used.
                if (filteredWIs != null && filteredWIs.Count > 0)
                {
                    for (int witemp = 0; witemp < items.Length; witemp++)
                    {
                        IServerElement element = items[witemp] as IServerElement;
                        if (element != null)
                        {
                            if (filteredWIs.Exists(x => x == element.Id))
                            {
                                secondItemsListTemp.Add(element);
                            }
                        }
                    }
                    secondWorkItems = secondItemsListTemp.ToArray();
                }
                else
                {
                    secondWorkItems = items;
                }
                // Counts query items after the filteredWIs step but before the cached-id step, so
                // it can exceed the number of items compared.
                queryCount = secondWorkItems.Length;
                // Without a cached id list, every query item is kept.
                if (dbWorkitemResult != null)
                {

                    // Entries that are not IServerElement are kept as null entries rather than
                    // dropped, while listed ids are dropped.
                    for (int i = 0; i < secondWorkItems.Length; i++)
                    {
                        IServerElement item = secondWorkItems[i] as IServerElement;
                        if (item != null)
                        {
                            if (!dbWorkitemResult.Contains(item.Id.ToString()))
                            {
                                secondWorkItemsList.Add(item);
                            }
                        }
                        else
                        {
                            secondWorkItemsList.Add(null);
                        }
                    }
                }
                else
                {
                    secondWorkItemsList = secondWorkItems.Select(x => x as IServerElement).ToList();
                }

                // As in the single-baseline path, one list instance stands for both the second
                // side and its next revision.
                secondWorkItemsNextList = secondWorkItemsList;
            }

            BaselineComparer comparer = new BaselineComparer(accessTokenKey, userInterfaceReportGenerationId);

            WorkItemComparisionResultForRedis sameAsSourceCompResultForRedis = BalCommonUtility.GetWorkItemComparisionModelFromRedis(accessTokenKey, userInterfaceReportGenerationId, 0);
            if (sameAsSourceCompResultForRedis == null)
            {
                sameAsSourceCompResultForRedis = new WorkItemComparisionResultForRedis();
                if (sameAsSourceCompResultForRedis.WorkItemComparisionResultCollection == null)
                {
                    sameAsSourceCompResultForRedis.WorkItemComparisionResultCollection = new Dictionary<string, BaselineWorkItemComparisonResult>();
                }
                if (sameAsSourceCompResultForRedis.DeletedWorkItemComparisionResultCollection == null)
                {
                    sameAsSourceCompResultForRedis.DeletedWorkItemComparisionResultCollection = new Dictionary<string, BaselineWorkItemComparisonResult>();
                }
            }

            #region Worrkitem merge Logic after Deletred and moved Calculation


            // secondBaseline is never assigned in this method, so the second time is always
            // DateTime.MaxValue here.
            DateTime secondBaselineTimeProper = new DateTime();
            DateTime firstBaselineTimeProper;
            bool isFirstBaselineFileModifiedTimeExists = DateTime.TryParse(firstBaseline.FileCreationDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out firstBaselineTimeProper);
            DebugLogger.LogDebug("Baseline creation time parsed " + isFirstBaselineFileModifiedTimeExists.ToString() + ": string value: " + firstBaseline.FileCreationDateTime);
            DebugLogger.LogDebug("First baseline creation time parsed " + isFirstBaselineFileModifiedTimeExists.ToString() + ": " + firstBaselineTimeProper.ToString(CultureInfo.CurrentCulture));
            if (secondBaseline == null)
            {
                secondBaselineTimeProper = DateTime.MaxValue;
            }

            // Appends every id from totalInfoCollection, which in this method holds only
            // first-baseline items, to the caller's deletedWorkItemIds.
            for (int iter = 0; iter < totalInfoCollection.Count; iter++)
            {
                int iterateId = totalInfoCollection[iter].WorkItemId;
                deletedWorkItemIds.Add(iterateId);
            }
            
            // Waits for the field and definition dictionaries before the comparer reads them.
            scaffoldDictionary.Wait();

            // Saves redisResult with no result attached; its id lists are not rebuilt in this
            // method.
            BalCommonUtility.SaveWorkItemComparisionModelToRedis(redisResult, null, accessTokenKey, userInterfaceReportGenerationId, 0, false);


            // Same comparer call as the two-baseline method, with the query items standing in for
            // both second-side lists.
            OperationResult baselineLogicExecutionResult = comparer.ExecuteBaselineComparisonForReport(firstWorkItemsList, firstWorkItemsWithNextRev, secondWorkItemsList, secondWorkItemsNextList, isSumarize,
            showAllWorkItems, mPersistenceServer, firstBaselineTimeProper, secondBaselineTimeProper, deletedWorkItemIds, definitionDict, wiFieldsTypeDict, redisResult, ref totalThreadCount, isContextualComparison, isDirectLinkExist,
            compositeModel);

            BaselineWorkItemComparisonResultCollection baselineWorkItemComparisonResult = (BaselineWorkItemComparisonResultCollection)baselineLogicExecutionResult.Tag;
            if (baselineWorkItemComparisonResult == null)
            {
                return result;
            }
            BaselineComparisonResult baselineComparisonResult = new BaselineComparisonResult();
            baselineComparisonResult.FirstBaseline = firstBaseline;
            baselineComparisonResult.SecondBaseline = secondBaseline;
            // Stores the query item count next to the comparison results.
            baselineComparisonResult.QueryCount = queryCount;
            baselineComparisonResult.BaselineWorkItemComparisonResultList = baselineWorkItemComparisonResult;
            // As above, SecondaryObject must hold an int for this cast to succeed.
            result = new OperationResult(OperationStatusTypes.Success, baselineComparisonResult, (int)baselineLogicExecutionResult.SecondaryObject);

            #endregion


            return result;
        }

        /// <summary>
        /// Fetches each id at the revision in the same position, using the individual rather than
        /// the batched fetch; both arrays must be the same length and aligned.
        /// </summary>
        private async Task<IServerElementBase[]> GetItemsAsync(int[] firstWorkItemIdsList, int[] firstWorkItemRevisionsList)
        {
            return await mPersistenceServer.ServerElements.GetItemsIndividuallyAsync(firstWorkItemIdsList, firstWorkItemRevisionsList, true, true);
        }

        /// <summary>
        /// Builds a report for one baseline against the items that Get returns, using
        /// BaselineReportLogic instead of BaselineComparer; no Redis state, cached ids or filters
        /// are involved.
        /// </summary>
        public OperationResult ExecuteBaselineReportGeneration(string firstBaseLineLabel, bool showAllWorkItems)
        {
            // Always true, so the Get-based second side below is always built.
            bool isThereFileBaseline = true;

            OperationResult result = new OperationResult(OperationStatusTypes.Failed);

            if (string.IsNullOrEmpty(firstBaseLineLabel))
            {
                return result;
            }
            Baseline firstBaseline = GetBaseline(firstBaseLineLabel, double.NaN);
            Baseline secondBaseline = null;

            if (firstBaseline == null)
            {
                return result;
            }

            // Uses the baseline's whole collection; no cached ids or deletions are removed here.
            WorkItemInfoCollection firstWorkItemInfosCollection = firstBaseline.WorkItemInfos;
            int firstWorkItemCount = firstWorkItemInfosCollection.Count;
            int[] firstWorkItemIdsList = new int[firstWorkItemCount];
            int[] firstWorkItemRevisionsList = new int[firstWorkItemCount];

            for (int counter = 0; counter < firstWorkItemCount; counter++)
            {
                firstWorkItemIdsList[counter] = firstWorkItemInfosCollection[counter].WorkItemId;
                firstWorkItemRevisionsList[counter] = firstWorkItemInfosCollection[counter].RevisionNumber;
            }

            // Blocks on the individual fetch of each item at its stored revision.
            IServerElementBase[] firstWorkItems = GetItemsAsync(firstWorkItemIdsList, firstWorkItemRevisionsList).Result;

            List<IServerElement> firstWorkItemsList = new List<IServerElement>();

            for (int i = 0; i < firstWorkItems.Length; i++)
            {
                firstWorkItemsList.Add(firstWorkItems[i] as IServerElement);
            }

            // A fresh array holds each stored revision plus one, so the snapshot revisions used
            // above are left as they were.
            firstWorkItemRevisionsList = new int[firstWorkItemCount];
            for (int counter = 0; counter < firstWorkItemCount; counter++)
            {
                firstWorkItemRevisionsList[counter] = firstWorkItemInfosCollection[counter].RevisionNumber + 1;
            }

            IServerElementBase[] firstWorkItemsNext = GetItemsAsync(firstWorkItemIdsList, firstWorkItemRevisionsList).Result;


            IServerElementBase[] secondWorkItems = null;

            List<int> refetchIds = new List<int>();
            List<int> refetchIndexes = new List<int>();

            // Walks positions 0 to firstWorkItemCount - 1, so the next-revision answer must have
            // at least that many entries; positions that are null or not IServerElement are
            // recorded for a second fetch.
            for (int i = 0; i < firstWorkItemCount; i++)
            {
                IServerElement item = firstWorkItemsNext[i] as IServerElement;
                if (item == null)
                {
                    refetchIds.Add(firstWorkItemIdsList[i]);
                    refetchIndexes.Add(i);
                }
            }

            // Refetched items are written back by position, which assumes Get answers in the order
            // of refetchIds; for example, a null at position 3 for id 40 is replaced by the item
            // Get returns for 40.
            IServerElementBase[] refetchedItems = mPersistenceServer.ServerElements.Get(refetchIds.ToArray(), true, true, true, null, true, true);
            if (refetchedItems != null)
            {
                for (int i = 0; i < refetchIds.Count; i++)
                {
                    firstWorkItemsNext[refetchIndexes[i]] = refetchedItems[i];
                }
            }

            IServerElementBase[] secondWorkItemsNext = null;
            if (isThereFileBaseline)
            {
                // The second side is the baseline's ids fetched through Get, and the same array is
                // used for both second-side lists.
                secondWorkItems = mPersistenceServer.ServerElements.Get(firstWorkItemIdsList.ToArray(), true, true, true, null, true, true);
                secondWorkItemsNext = secondWorkItems;
            }

            BaselineReportLogic comparer = new BaselineReportLogic(mPersistenceServer);

            // Built from the next-revision array after refetching, so each entry is either the
            // revision after the snapshot or the item Get returned in its place.
            List<IServerElement> firstWorkItemsCurrentRevList = new List<IServerElement>();

            for (int i = 0; i < firstWorkItemsNext.Length; i++)
            {
                firstWorkItemsCurrentRevList.Add(firstWorkItemsNext[i] as IServerElement);
            }

            // Built from the Get results, not from a next revision.
            List<IServerElement> firstWorkItemsNextRevList = new List<IServerElement>();

            for (int i = 0; i < secondWorkItems.Length; i++)
            {
                firstWorkItemsNextRevList.Add(secondWorkItems[i] as IServerElement);
            }

            List<IServerElement> secondWorkItemsNextRevList = new List<IServerElement>();

            for (int i = 0; i < secondWorkItemsNext.Length; i++)
            {
                secondWorkItemsNextRevList.Add(secondWorkItemsNext[i] as IServerElement);
            }

            // Summaries are always off for this report.
            bool isSumarize = false;




            DateTime firstBaselineTimeProper;
            // As in the other methods, a failed parse leaves DateTime.MinValue, and that value is
            // still passed on.
            bool isFirstBaselineFileModifiedTimeExists = DateTime.TryParse(firstBaseline.FileCreationDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out firstBaselineTimeProper);
            DebugLogger.LogDebug("Baseline creation time parsed " + isFirstBaselineFileModifiedTimeExists.ToString() + ": string value: " + firstBaseline.FileCreationDateTime);
            DebugLogger.LogDebug("Baseline creation time parsed " + isFirstBaselineFileModifiedTimeExists.ToString() + ": " + firstBaselineTimeProper.ToString(CultureInfo.CurrentCulture));
            // Passes the stored-revision items and the three other lists built above; a null Tag
            // returns the Failed result.
            BaselineWorkItemComparisonResultCollection baselineWorkItemComparisonResult = (BaselineWorkItemComparisonResultCollection)comparer.ExecuteBaselineLogicForReport(firstWorkItemsList, firstWorkItemsCurrentRevList, firstWorkItemsNextRevList, secondWorkItemsNextRevList, isSumarize, showAllWorkItems, firstBaselineTimeProper).Tag;
            if (baselineWorkItemComparisonResult == null)
            {
                return result;
            }
            BaselineComparisonResult baselineComparisonResult = new BaselineComparisonResult();
            baselineComparisonResult.FirstBaseline = firstBaseline;
            baselineComparisonResult.SecondBaseline = secondBaseline;
            baselineComparisonResult.BaselineWorkItemComparisonResultList = baselineWorkItemComparisonResult;
            result = new OperationResult(OperationStatusTypes.Success, baselineComparisonResult);
            return result;
        }

        /// <summary>
        /// Asks the persistence server for the project name connected through the given access
        /// token key.
        /// </summary>
        public string GetProjectName(string accessTokenKey)
        {
            return mPersistenceServer.GetConnectedProjectName(accessTokenKey);
        }
    }
}
