/*
 * Compares the work items held in two baselines, or a baseline against current server data, and
 * produces one comparison row per work item with a status such as Added, Deleted, Removed, Change
 * or NoChange. The grid methods index both element arrays by id, start background link fetches by
 * creation time or by update id, then walk a slice of first-baseline infos and decide each row
 * through CompareWorkitemPropertiesAndLinks, which checks configured fields first and links
 * second. The report method splits first-baseline items into chunks and runs each chunk as a task
 * that configures a WorkItemComparer per item and saves every row to a shared cache, then handles
 * second-only items in a second chunked pass. Shared state is BaselineComparerParams, whose
 * creation date strings become DateTime.MaxValue when absent or unparsable, plus the access token
 * and report id attached to report-path cache writes. Background tasks fill lists that the row
 * loops read only after waiting on them.
 */
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using MongoDB.Bson.Serialization.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace torneTo.BAL
{
    /// <summary>
    /// Instances carry state into the comparison methods in two forms. BaselineComparerParams holds
    /// the first and second creation date strings, which the grid methods parse. The access token
    /// and the report generation id are read only by the report path, which passes both with every
    /// chunk registration and every saved row. The parameterless constructor leaves those two
    /// values null, so it fits the grid methods, which never call BalCommonUtility.
    /// </summary>
    internal class BaselineComparer
    {
        /// <summary>
        /// Number of work items per chunk in the report path. The same size is used for the
        /// first-baseline pass and for the pass over items found only in the second baseline. Each
        /// chunk becomes one task, so a larger value means fewer, longer tasks and fewer cache
        /// slots.
        /// </summary>
        private const int NO_OF_WORKITEMS_IN_TASK = 100;
        /// <summary>
        /// Report generation id passed unchanged to every BalCommonUtility cache save made by the
        /// report path. Only the two-argument constructor sets it, and it stays null otherwise.
        /// </summary>
        private string userInterfaceReportGenerationId;

        /// <summary>
        /// Each grid method parses these date strings with the invariant culture at the start of
        /// its call. They must therefore be set before the call, and a change made while a
        /// comparison runs has no effect on it. The report path takes its creation times as
        /// parameters and does not read them.
        /// </summary>
        public BaselineComparerParam BaselineComparerParams { get; set; }
        /// <summary>
        /// Access token forwarded with each report-path cache save. Like the report id, it is null
        /// unless the two-argument constructor was used.
        /// </summary>
        private string accessToken { get; set; }

        /// <summary>
        /// Only the parameter holder is created here, so callers fill the creation dates through
        /// the property before they run a grid comparison.
        /// </summary>
        public BaselineComparer()
        {
            BaselineComparerParams = new BaselineComparerParam();
        }

        /// <summary>
        /// Used when the comparer will run the report path. That path passes both values to
        /// BalCommonUtility when it registers each chunk and again with every row it saves.
        /// </summary>
        public BaselineComparer(string accessToken, string userInterfaceReportGenerationId)
        {
            BaselineComparerParams = new BaselineComparerParam();
            this.accessToken = accessToken;
            this.userInterfaceReportGenerationId = userInterfaceReportGenerationId;
        }

        /// <summary>
        /// This is a linear scan that returns the first match, or null when the id is absent.
        /// </summary>
        private WorkItemInfo FindWorkItemIdByIdFromList(WorkItemInfoCollection listInfoCollection, int id)
        {
            // The collection must not be null, since Count is read without a check.
            // ExecuteBaselineComparisonToBaseLine calls this once per row, so the cost of a page
            // grows with the number of rows times the size of the second collection.
            WorkItemInfo workItemsInfoObject = null;

            int count = listInfoCollection.Count;
            for (int index = 0; index < count; index++)
            {
                WorkItemInfo workItemInfo = listInfoCollection[index];
                // Ids are compared exactly. When several infos share an id, the loop stops at the
                // first one, so later duplicates are never returned.
                if (workItemInfo.WorkItemId == id)
                {
                    workItemsInfoObject = workItemInfo;
                    break;
                }
            }

            return workItemsInfoObject;
        }

        /// <summary>
        /// Builds one grid page for the index range FirstIndex up to LastIndex, capped at the info
        /// count. Links come from one of three sources: the baseline's saved direct links, a
        /// batched lookup by update id run on a background task, or a fetch by creation time. A row
        /// is Deleted when no second element exists. Otherwise its status comes from
        /// CompareWorkitemPropertiesAndLinks and may be raised to Change by a contextual link pass.
        /// The result is Success with the rows or Failed with the exception.
        /// </summary>
        internal OperationResult ExecuteBaselineComparison(CompareBaselineModel compareBaselineModel)
        {
            // The result starts as Failed and is replaced only by the Success assignment at the
            // end of the try block or by the Failed result built in the catch.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            // The stopwatch covers the whole call, including calls that end in the catch, because
            // it is stopped and logged after the try block.
            Stopwatch watch = new Stopwatch();
            watch.Start();
            try
            {
                // Only the contextual link pass inside the row loop uses this comparer. When the
                // per-row comparison compares links, it creates a comparer of its own.
                WorkItemComparer wiComparer = new WorkItemComparer(compareBaselineModel.PersistenceServer);

                // A missing or unparsable date becomes DateTime.MaxValue. Elsewhere in this class
                // that value marks a comparison against current data.
                if (!DateTime.TryParse(this.BaselineComparerParams.SecondBaselineCreationDate,
                    System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime sBaselineCreationTime))
                {
                    sBaselineCreationTime = DateTime.MaxValue;
                }
                // This task is created only when links count as changes, the baseline has no saved
                // direct links, and at least one first-baseline info has update id 0. The row loop
                // reads its Result on that same path for rows whose update id is not positive. A
                // row with update id 0 guarantees that the task was started.
                Task<Dictionary<int, List<LinkInfo>>> taskInfoNext = null;
                // The flag starts true and becomes false only on the path without saved direct
                // links. When links do not count as changes, the row loop never reads it.
                bool isDirectLinksExists = true;
                // Keyed by work item id and filled only on the direct-link path. A repeated id in
                // FirstWorkItems makes Add throw, and the catch then turns the whole call into a
                // Failed result.
                Dictionary<int, List<LinkInfo>> dicListInfoNext = new Dictionary<int, List<LinkInfo>>();
                // The list stays empty unless links count as changes. In that case the same list
                // filters the saved links, drives both creation-time fetches and limits the
                // contextual pass to the configured link types.
                List<string> types = new List<string>();
                if (compareBaselineModel.IsConsiderLinksAsChange)
                {
                    types = SettingsHelper.GetMultipleLinkTypes(compareBaselineModel.CollectionName, compareBaselineModel.CollectionId);
                    if (compareBaselineModel.Baseline.IsDirectLinksExists)
                    {
                        // The log line records the flag that selects saved direct links over
                        // server fetches for the first side.
                        DebugLogger.LogInfo("compareBaselineModel.Baseline.IsDirectLinksExists: " + compareBaselineModel.Baseline.IsDirectLinksExists);
                        if (compareBaselineModel.Baseline?.WorkItemInfos != null && compareBaselineModel.Baseline.WorkItemInfos.Count > 0)
                        {
                            WorkItemInfoCollection childCollection = compareBaselineModel.Baseline.WorkItemInfos;
                            if (childCollection != null && childCollection.Count > 0)
                            {
                                foreach (IServerElementBase item in compareBaselineModel.FirstWorkItems)
                                {
                                    // Each info is found by a linear search, so this step costs
                                    // the number of first elements times the number of baseline
                                    // infos. A first element with no matching info, or with no
                                    // saved links, gets no entry and later compares against an
                                    // empty first-side list.
                                    WorkItemInfo currentworkItemInfo = childCollection.Find(x => x.WorkItemId == item.Id);
                                    if (currentworkItemInfo?.WorkItemsDirectLinkInfo?.LinkInfos != null && currentworkItemInfo.WorkItemsDirectLinkInfo.LinkInfos.Count > 0)
                                    {
                                        // Rows compare the list returned here, not the raw saved
                                        // links, and the same configured types are passed to the
                                        // filter.
                                        List<LinkInfo> listLinkInfos = compareBaselineModel.Repository.FilterLinksByAdminPanelConfiguration(currentworkItemInfo.WorkItemsDirectLinkInfo.LinkInfos, types);
                                        dicListInfoNext.Add(item.Id, listLinkInfos);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Clearing the flag sends every row with a recorded update id to the
                        // batched lookup, and every other row to the creation-time fetch.
                        isDirectLinksExists = false;
                        // The revision-time link fetch is needed only when some first-baseline
                        // item lacks an update id. Items that have one get their links through the
                        // update-id lookup instead.
                        if (compareBaselineModel.FirstWorkItemInfos.Any(x => x.WorkItemUpdateId == 0)) //only check for update id === 0
                        {
                            // The first baseline's date is parsed only inside this branch, because
                            // only the first-side creation-time fetch needs it. An unparsable date
                            // becomes DateTime.MaxValue in the same way as the second one.
                            if (!DateTime.TryParse(this.BaselineComparerParams.FirstBaselineCreationDate,
                                       System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime fBaselineCreationTime))
                            {
                                fBaselineCreationTime = DateTime.MaxValue;
                            }
                            // This fetch runs on LstServerElementsOfNextRev, not on
                            // FirstWorkItems. The row loop reads its results through TryGetValue
                            // with the info's work item id.
                            taskInfoNext = compareBaselineModel.LstServerElementsOfNextRev.GetServerElementsLinksInfo(fBaselineCreationTime, true, mutlipleLinkTypeList: types);
                        }
                    }
                }

                // Collects the second-set elements for the second-side creation-time fetch.
                List<IServerElement> serverElementList = new List<IServerElement>();
                // Only elements that are IServerElement are indexed. On duplicate ids the first
                // occurrence wins.
                int firstworkItemsLength = compareBaselineModel.FirstWorkItems.Length;
                // Both lookup dictionaries use the id as a string. Every lookup in the row loop
                // therefore converts the info's integer id in the same way, and a mismatch in key
                // form would make every item look deleted.
                Dictionary<string, IServerElement> FirstworkItemDict = new Dictionary<string, IServerElement>();
                for (int i = 0; i < firstworkItemsLength; i++)
                {
                    if (compareBaselineModel.FirstWorkItems[i] is IServerElement firstElem)
                    {
                        string key = firstElem.Id.ToString();
                        if (!FirstworkItemDict.ContainsKey(key))
                        {
                            FirstworkItemDict.Add(key, firstElem);
                        }
                    }
                }
                int secondworkItemsLength = compareBaselineModel.SecondWorkItems.Length;
                Dictionary<string, IServerElement> secondWorkItemDict = new Dictionary<string, IServerElement>();

                // serverElementList keeps every second element, duplicates included. Duplicates
                // mean a repeated id is included in the link fetch more than once.
                for (int i = 0; i < secondworkItemsLength; i++)
                {
                    if (compareBaselineModel.SecondWorkItems[i] is IServerElement secondElem)
                    {

                        // Only the first second element per id goes into the dictionary, so the
                        // row loop compares against that one even when a later element carries a
                        // newer revision.
                        string key = secondElem.Id.ToString();
                        if (!secondWorkItemDict.ContainsKey(key))
                        {
                            secondWorkItemDict.Add(key, secondElem);
                        }

                        // fill server elements w.r.to id and revision
                        serverElementList.Add(secondElem);

                    }
                }

                // Unlike the first-side fetch, this one does not depend on IsDirectLinksExists.
                // Whenever links count as changes and some first info has update id 0, second-side
                // links are fetched by creation time, even on the direct-link path.
                Task<Dictionary<int, List<LinkInfo>>> revTaskInfoNext = null;
                if (compareBaselineModel.IsConsiderLinksAsChange)
                {
                    if (compareBaselineModel.FirstWorkItemInfos.Any(x => x.WorkItemUpdateId == 0)) //only if updateId is not exists 
                    {
                        // The fetch uses the second baseline's creation time, which is
                        // DateTime.MaxValue when that date was missing or unparsable.
                        revTaskInfoNext = serverElementList.GetServerElementsLinksInfo(sBaselineCreationTime, true, mutlipleLinkTypeList: types);
                    }
                }

                // Rows are appended in slice order, one per non-null info.
                BaselineWorkItemComparisonResultCollection gridData = new BaselineWorkItemComparisonResultCollection();
                // totalWorkItems bounds both the background task's loop and the row loop, so
                // neither reads past the end of FirstWorkItemInfos even when LastIndex is larger.
                int totalWorkItems = compareBaselineModel.FirstWorkItemInfos.Count;
                // These three variables are assigned only inside the background task. The row loop
                // reads them only after task.Wait, which makes the task's writes visible to the
                // waiting thread.
                List<Tuple<int, int, int>> firstAndSecondWithWorkItemUpdateIds = null;
                List<WorkItemUpdateIdCollection> secondWorkItemUpdateIdCollections = null;
                List<Tuple<int, int>> firstAndSecondWorkItemUpdateIds = null;
                // This task is started before the main loop so the update-id link lookup overlaps
                // with building rows. The loop waits on it only for items that need those links.
                Task task = new Task(() =>
        {
            // The lists are created inside the task, so they are still null until the task body
            // runs.
            firstAndSecondWithWorkItemUpdateIds = new List<Tuple<int, int, int>>();
            firstAndSecondWorkItemUpdateIds = new List<Tuple<int, int>>();
            // This loop must cover the same index range as the main loop below, or rows would look
            // up update-id links that were never fetched.
            for (int i = compareBaselineModel.FirstIndex; i < compareBaselineModel.LastIndex && i < totalWorkItems; i++)
            {
                WorkItemInfo firstWorkItemInfo = compareBaselineModel.FirstWorkItemInfos[i];
                if (firstWorkItemInfo != null)
                {
                    IServerElement firstWorkItemOfNextRev = null;
                    IServerElement secondWorkItemOfNextRev = null;
                    // The task repeats the row loop's lookups because it runs independently and
                    // cannot share the row loop's results.
                    string key = firstWorkItemInfo.WorkItemId.ToString();
                    if (secondWorkItemDict.ContainsKey(key))
                    {
                        secondWorkItemOfNextRev = secondWorkItemDict[key];
                    }
                    if (FirstworkItemDict.ContainsKey(key))
                    {
                        firstWorkItemOfNextRev = FirstworkItemDict[key];
                    }

                    {
                        // Only items that still exist in the second set contribute pairs, so
                        // deleted items take no part in the lookup.
                        if (secondWorkItemOfNextRev != null)
                        {
                            // Both the first-baseline update id and the current update id are
                            // requested for the same item. The two-id pairs are deduplicated
                            // before the single batched lookup.
                            WorkItemInfo secondWorkItemInfo = compareBaselineModel.FirstWorkItemInfos.Find(x => x.WorkItemId == firstWorkItemOfNextRev.Id);
                            // Items whose first-baseline info has update id 0 add nothing and rely
                            // on the creation-time fetch instead. For example, item 7 with
                            // recorded update id 12 and current update id 15 adds the triple (7,
                            // 12, 15) and the pairs (7, 12) and (7, 15).
                            if (secondWorkItemInfo != null && secondWorkItemInfo.WorkItemUpdateId > 0)
                            {
                                firstAndSecondWithWorkItemUpdateIds.Add(new Tuple<int, int, int>(firstWorkItemOfNextRev.Id, secondWorkItemInfo.WorkItemUpdateId, secondWorkItemOfNextRev.UpdateId));
                                firstAndSecondWorkItemUpdateIds.Add(new Tuple<int, int>(firstWorkItemOfNextRev.Id, secondWorkItemInfo.WorkItemUpdateId));
                                firstAndSecondWorkItemUpdateIds.Add(new Tuple<int, int>(firstWorkItemOfNextRev.Id, secondWorkItemOfNextRev.UpdateId));
                            }
                        }
                    }
                }
            }
            // The list is assigned before any lookup, so after the task finishes it is empty
            // rather than null when no pair qualified.
            secondWorkItemUpdateIdCollections = new List<WorkItemUpdateIdCollection>();
            if (firstAndSecondWithWorkItemUpdateIds.Count > 0)
            {
                // Distinct on tuples compares by value, so an item listed twice asks for its links
                // only once.
                firstAndSecondWithWorkItemUpdateIds = firstAndSecondWithWorkItemUpdateIds.Distinct().ToList();
                // Only the deduplicated pairs are sent to the lookup.
                firstAndSecondWorkItemUpdateIds = firstAndSecondWorkItemUpdateIds.Distinct().ToList();
                // One call covers every pair in the slice. The row loop then finds each side's
                // link set in the returned list by id and update id.
                secondWorkItemUpdateIdCollections = compareBaselineModel.PersistenceServer.ServerElements.GetWorkItemLinksByUpdateId(firstAndSecondWorkItemUpdateIds);
            }
        });
                // new Task does not start the task, so this Start call is required. Without it,
                // task.Wait in the row loop would never return.
                task.Start();
                // The loop uses the same bounds as the task's loop, so every row that waits on the
                // task finds its pairs in the lookup.
                for (int i = compareBaselineModel.FirstIndex; i < compareBaselineModel.LastIndex && i < totalWorkItems; i++)
                {
                    // A null info produces no row, so the page can hold fewer rows than the slice
                    // length.
                    WorkItemInfo firstWorkItemInfo = compareBaselineModel.FirstWorkItemInfos[i];
                    if (firstWorkItemInfo != null)
                    {
                        IServerElement firstWorkItemOfNextRev = null;
                        IServerElement secondWorkItemOfNextRev = null;
                        string key = firstWorkItemInfo.WorkItemId.ToString();
                        // The second set decides the branch: an id missing there gives a Deleted
                        // row whatever the first set holds.
                        if (secondWorkItemDict.ContainsKey(key))
                        {
                            secondWorkItemOfNextRev = secondWorkItemDict[key];
                        }
                        if (FirstworkItemDict.ContainsKey(key))
                        {
                            firstWorkItemOfNextRev = FirstworkItemDict[key];
                        }

                        // No element in the second set means the item no longer exists, so the row
                        // gets no second revision. When the first baseline recorded no update id,
                        // the revision number stands in for it.
                        if (secondWorkItemOfNextRev == null) //Deleted case
                        {
                            // The deleted row's revision columns come from the first-baseline
                            // info, because no element exists on the second side.
                            BaselineWorkItemComparisonResult wiResult = new BaselineWorkItemComparisonResult
                            {
                                FirstWorkItemId = firstWorkItemInfo.WorkItemId,
                                FirstRevisionId = firstWorkItemInfo.RevisionNumber.ToString(),
                                FirstWorkItemTitle = firstWorkItemInfo.WorkItemTitle,
                                FirstWorkItemType = firstWorkItemInfo.WorkItemType,
                                SecondRevisionId = "-",
                                BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Deleted
                            };

                            if (firstWorkItemInfo.WorkItemUpdateId == 0)
                            {
                                wiResult.FirstWorkItemUpdateId = firstWorkItemInfo.RevisionNumber.ToString();
                                // The second update id on a deleted row is always "-". Only the
                                // first column and the flag depend on whether an update id was
                                // recorded.
                                wiResult.SecondWorkItemUpdateId = "-";
                                wiResult.IsWorkItemUpdateIdExists = false;
                            }
                            else
                            {
                                wiResult.FirstWorkItemUpdateId = firstWorkItemInfo.WorkItemUpdateId.ToString();
                                wiResult.SecondWorkItemUpdateId = "-";
                                wiResult.IsWorkItemUpdateIdExists = true;
                            }
                            gridData.Add(wiResult);
                        }
                        else
                        {
                            // This branch assumes the first set also holds the item. A second
                            // element with no first element would make this dereference fail, and
                            // the catch below would turn the whole call into a Fail.
                            int firstRevisionNumber = firstWorkItemOfNextRev.Revision;
                            // Revisions come from the elements, not from the infos, so the
                            // revision columns show the element values even when the info's
                            // RevisionNumber differs.
                            int secondRevisionNumber = secondWorkItemOfNextRev.Revision;

                            // Each of these lists receives at most one entry, the link set that
                            // matches this item's id and update id, before it is converted to
                            // links.
                            List<WorkItemUpdateIdCollection> firstWorkItemServerElementUpdateInfo = new List<WorkItemUpdateIdCollection>();

                            List<WorkItemUpdateIdCollection> secondWorkItemServerElementUpdateInfo = new List<WorkItemUpdateIdCollection>();
                            // A linear search returns the first info with this id. Its recorded
                            // update id selects the first-side link set from the batched lookup.
                            WorkItemInfo firstWorkItemInfoCreationDetails = compareBaselineModel.FirstWorkItemInfos.Find(x => x.WorkItemId == firstWorkItemOfNextRev.Id);

                            BaselineWorkItemComparisonResult wiResult = new BaselineWorkItemComparisonResult
                            {
                                FirstWorkItemId = firstWorkItemInfo.WorkItemId,
                                FirstRevisionId = firstRevisionNumber.ToString(),
                                FirstWorkItemTitle = firstWorkItemInfo.WorkItemTitle,
                                FirstWorkItemType = firstWorkItemInfo.WorkItemType,
                                SecondRevisionId = secondRevisionNumber.ToString()

                            };

                            // Without a recorded update id, the first column shows the info's
                            // revision and the second shows the second element's revision. For
                            // example, info revision 3 and second revision 5 give "3" and "5".
                            if (firstWorkItemInfo.WorkItemUpdateId == 0)
                            {
                                wiResult.FirstWorkItemUpdateId = firstWorkItemInfo.RevisionNumber.ToString();
                                wiResult.SecondWorkItemUpdateId = secondRevisionNumber.ToString();
                                wiResult.IsWorkItemUpdateIdExists = false;
                            }
                            else
                            {
                                wiResult.FirstWorkItemUpdateId = firstWorkItemInfo.WorkItemUpdateId.ToString();
                                // With a recorded update id, the second column shows the second
                                // element's current UpdateId, which is the same value the batched
                                // lookup used for that side.
                                wiResult.SecondWorkItemUpdateId = secondWorkItemOfNextRev.UpdateId.ToString();
                                wiResult.IsWorkItemUpdateIdExists = true;
                            }

                            // Filled only on the update-id path. On every other path it stays
                            // empty.
                            List<LinkInfo> secondWorkItemLinks = new List<LinkInfo>();
                            WorkItemComparisonResultEnum resultStatus;

                            if (compareBaselineModel.IsConsiderLinksAsChange)
                            {
                                // The list starts empty, so an item with no saved direct links or
                                // no matching update-id entry is compared against no first-side
                                // links.
                                List<LinkInfo> firstWorkItemLinks = new List<LinkInfo>();
                                if (isDirectLinksExists)
                                {
                                    if (dicListInfoNext != null && dicListInfoNext.ContainsKey(firstWorkItemInfo.WorkItemId))
                                    {
                                        firstWorkItemLinks = dicListInfoNext[firstWorkItemInfo.WorkItemId];
                                    }
                                }
                                else
                                {
                                    // Rows are split by whether the first baseline recorded an
                                    // update id. Those rows use the batched lookup, and rows
                                    // without one use the creation-time fetch.
                                    if (firstWorkItemInfo.WorkItemUpdateId > 0)
                                    {
                                        // This blocks until the batched lookup finishes. It is
                                        // reached only for items whose first baseline recorded an
                                        // update id.
                                        task.Wait();

                                        WorkItemUpdateIdCollection firstGetWorkitemUpdateId = null;
                                        // When the lookup returned nothing, no entry is found and
                                        // the first-side links stay empty.
                                        if (secondWorkItemUpdateIdCollections != null && secondWorkItemUpdateIdCollections.Count > 0)
                                        {
                                            // The match needs both the id and the update id
                                            // recorded in the first baseline, so the link set
                                            // found belongs to the baseline's revision and not to
                                            // the current one.
                                            firstGetWorkitemUpdateId = secondWorkItemUpdateIdCollections.Find(x => x.WorkItemId == firstWorkItemOfNextRev.Id && x.WorkItemUpdateId == firstWorkItemInfoCreationDetails.WorkItemUpdateId);
                                        }
                                        if (firstGetWorkitemUpdateId != null)
                                        {
                                            firstWorkItemServerElementUpdateInfo.Add(firstGetWorkitemUpdateId);
                                        }
                                        if (firstWorkItemServerElementUpdateInfo != null && firstWorkItemServerElementUpdateInfo.Count > 0)
                                        {
                                            // The conversion yields a dictionary keyed by work
                                            // item id, and only this item's entry is taken.
                                            Dictionary<int, List<LinkInfo>> linkInfo = firstWorkItemServerElementUpdateInfo.ConvertWorkItemLinkUpdateIdInfoIntoLinkInfo();
                                            if (firstWorkItemOfNextRev != null && linkInfo != null && linkInfo.Count > 0 && linkInfo.ContainsKey(firstWorkItemOfNextRev.Id))
                                            {
                                                firstWorkItemLinks = linkInfo[firstWorkItemOfNextRev.Id];
                                            }
                                        }
                                        // This side matches the second element's current update
                                        // id. The list is read without a null check, since the
                                        // task assigns it before it finishes and the wait above
                                        // has completed.
                                        WorkItemUpdateIdCollection secondGetWorkitemUpdateId = secondWorkItemUpdateIdCollections.Find(x => x.WorkItemId == secondWorkItemOfNextRev.Id && x.WorkItemUpdateId == secondWorkItemOfNextRev.UpdateId);
                                        if (secondGetWorkitemUpdateId != null)
                                        {
                                            secondWorkItemServerElementUpdateInfo.Add(secondGetWorkitemUpdateId);
                                        }
                                        if (secondWorkItemServerElementUpdateInfo != null && secondWorkItemServerElementUpdateInfo.Count > 0)
                                        {
                                            // The second side's conversion mirrors the first. Its
                                            // result takes precedence over the creation-time fetch
                                            // when the two sides are compared.
                                            Dictionary<int, List<LinkInfo>> linkInfo = secondWorkItemServerElementUpdateInfo.ConvertWorkItemLinkUpdateIdInfoIntoLinkInfo();
                                            if (secondWorkItemOfNextRev != null && linkInfo != null && linkInfo.Count > 0 && linkInfo.ContainsKey(secondWorkItemOfNextRev.Id))
                                            {
                                                secondWorkItemLinks = linkInfo[secondWorkItemOfNextRev.Id];
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Items without an update id take their first-side links
                                        // from the revision-time fetch started earlier.
                                        taskInfoNext.Result.TryGetValue(firstWorkItemInfo.WorkItemId, out firstWorkItemLinks);
                                        // TryGetValue sets the out value to null for a missing id,
                                        // so this step replaces it with an empty list.
                                        if (firstWorkItemLinks == null)
                                        {
                                            firstWorkItemLinks = new List<LinkInfo>();
                                        }
                                    }
                                }
                                // The baseline's ids limit which link targets count in contextual
                                // mode. A baseline without infos yields an empty list.
                                List<int> workItemIds = compareBaselineModel.Baseline.WorkItemInfos?.Select(wi => wi.WorkItemId).ToList() ?? new List<int>();
                                if (workItemIds == null)
                                {
                                    workItemIds = new List<int>();
                                }
                                // Second-side links from the update-id lookup take precedence.
                                // When that lookup found none, the revision-time fetch is used if
                                // it was started.
                                resultStatus = CompareWorkitemPropertiesAndLinks(firstWorkItemOfNextRev, secondWorkItemOfNextRev, compareBaselineModel.CollectionName, compareBaselineModel.CollectionId, firstWorkItemLinks, secondWorkItemLinks.Count > 0 ? secondWorkItemLinks : revTaskInfoNext?.Result[secondWorkItemOfNextRev.Id], compareBaselineModel.PersistenceServer, compareBaselineModel.IsContextualComparison, false, workItemIds);

                                // The contextual pass compares links again with no type list and
                                // no id list. It then raises the status to Change only for a
                                // changed link whose target is in the baseline and whose type is
                                // configured. The pass runs only in contextual mode and only when
                                // the status is not the enum's zero value.
                                if (compareBaselineModel.IsContextualComparison && resultStatus != default(WorkItemComparisonResultEnum))
                                {
                                    DebugLogger.LogInfo("BaselineComparer ExecuteBaselineComparison : WokitemId " + secondWorkItemOfNextRev.Id + " No Chnage Detected");

                                    if (compareBaselineModel.Baseline.WorkItemInfos != null && compareBaselineModel.Baseline.WorkItemInfos.Count > 0)
                                    {
                                        LinkComparisonResultCollection linkComparisonResultCollection = null;

                                        // The pass needs the second-side creation-time fetch.
                                        // Without it the collection stays null, the else branch
                                        // logs, and the status stays as computed. The fetched
                                        // dictionary must hold the second element's id, since the
                                        // indexer throws for a missing key and the catch then
                                        // returns Failed.
                                        if (revTaskInfoNext != null)
                                        {
                                            linkComparisonResultCollection = wiComparer.CompareLinks(firstWorkItemLinks, revTaskInfoNext.Result[secondWorkItemOfNextRev.Id], true, mutlipleLinkTypeList: null, baselineAllWorkItemIds: null);
                                        }

                                        if (linkComparisonResultCollection != null && linkComparisonResultCollection.Count > 0)
                                        {
                                            DebugLogger.LogInfo("BaselineComparer ExecuteBaselineComparison Links Count " + linkComparisonResultCollection.Count + " against WokitemId " + secondWorkItemOfNextRev.Id);
                                            foreach (LinkComparisonResult linkComparisonResult in linkComparisonResultCollection)
                                            {
                                                // FindIndex scans the baseline infos for each
                                                // changed link, so the cost is the number of links
                                                // times the number of infos.
                                                if (linkComparisonResult.LinkComparisonStatus != LinkComparisonResultEnum.None && compareBaselineModel.Baseline.WorkItemInfos.FindIndex(x => x.WorkItemId == linkComparisonResult.TargetLinkWorkItemId) > -1)
                                                {
                                                    if (types.FindIndex(x => x == linkComparisonResult.LinkTypeName) > -1)
                                                    {
                                                        // The loop keeps going after a match, but later
                                                        // links can only set Change again, so the outcome is
                                                        // the same.
                                                        resultStatus = WorkItemComparisonResultEnum.Change;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            DebugLogger.LogInfo("BaselineComparer ExecuteBaselineComparison : WokitemId " + secondWorkItemOfNextRev.Id + " linkComparisonResultCollection is null");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without link comparison, both link lists are null and contextual
                                // mode is not passed.
                                resultStatus = CompareWorkitemPropertiesAndLinks(firstWorkItemOfNextRev, secondWorkItemOfNextRev, compareBaselineModel.CollectionName, compareBaselineModel.CollectionId, null, null, compareBaselineModel.PersistenceServer);
                                wiResult.BaselineWorkItemComparisonStatus = resultStatus;
                            }
                            // Both branches end here, so the row always carries the status of the
                            // branch taken.
                            wiResult.BaselineWorkItemComparisonStatus = resultStatus;

                            gridData.Add(wiResult);
                        }
                    }
                }

                // Any exception in this method yields a Fail result that carries the exception.
                // Rows already built are discarded.
                if (gridData != null)
                {
                    // gridData is created before the loop and never set to null, so any call that
                    // reaches this point returns Success, including one with zero rows.
                    result = new OperationResult(OperationStatusTypes.Success, gridData);
                }
            }
            catch (Exception ex)
            {
                // The exception's message is copied to Message in addition to the exception
                // carried on the result.
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
                result.Message = ex.Message;
            }
            watch.Stop();
            DebugLogger.LogInfo("BaselineComparer ExecuteBaselineComparison : Time taken for comparison " + watch.ElapsedMilliseconds + " ms");
            return result;
        }
        /// <summary>
        /// To Generate Work Item Link Info
        /// </summary>
        /// <param name="firstAndSecondWIWithRev"></param>
        /// <param name="workItemInfoCollection"></param>
        /// <returns></returns>
        private Dictionary<int, List<LinkInfo>> GenerateWorkItemLinkInfo(List<Tuple<IServerElement, IServerElement>> firstAndSecondWIWithRev, WorkItemInfoCollection workItemInfoCollection)
        {
            DebugLogger.LogStart("BaselineComparer", "GenerateWorkItemLinkInfo");
            // Keyed by the id of each tuple's first element. The second element of each tuple is
            // ignored. The saved direct links are stored without type filtering, unlike the grid
            // path, and a repeated first id makes Add throw.
            var wiLinkRevisionDict = new Dictionary<int, List<LinkInfo>>();
            // A null or empty info collection returns an empty dictionary, and later lookups then
            // find no direct links.
            if (workItemInfoCollection != null && workItemInfoCollection.Count > 0)
            {
                foreach (Tuple<IServerElement, IServerElement> wiRev in firstAndSecondWIWithRev)
                {
                    IServerElement serverElement = wiRev.Item1;
                    if (serverElement != null)
                    {
                        // The linear search per tuple makes the cost the chunk size times the
                        // collection size.
                        WorkItemInfo currentworkItemInfo = workItemInfoCollection.Find(x => x.WorkItemId == serverElement.Id);
                        if (currentworkItemInfo?.WorkItemsDirectLinkInfo?.LinkInfos != null && currentworkItemInfo.WorkItemsDirectLinkInfo.LinkInfos.Count > 0)
                        {
                            wiLinkRevisionDict.Add(serverElement.Id, currentworkItemInfo.WorkItemsDirectLinkInfo.LinkInfos);
                        }
                    }
                }
            }
            DebugLogger.LogEnd("BaselineComparer", "GenerateWorkItemLinkInfo");
            return wiLinkRevisionDict;
        }
        /// <summary>
        /// Comapre first and second baseline workitems.
        /// </summary>
        internal OperationResult ExecuteBaselineComparison(Baseline baseline, WorkItemInfoCollection firstWorkItemInfos,
            IServerElementBase[] firstWorkItems, IServerElementBase[] secondWorkItems,
            List<IServerElement> lstServerElementsOfNextRev,
            int firstIndex, int lastIndex, BaselineWorkItemComparisonResultCollection gridData,
            string collectionName, string collectionId,
            IPersistenceServer persistenceServer, bool isContextualComparison)
        {
            // Builds rows for a range of first-baseline infos when gridData is null or empty.
            // Otherwise it recomputes the rows for the given first elements and writes them back
            // into gridData. When the collection setting counts links as changes, first and second
            // links are fetched by creation time for all elements before either loop starts.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                int firstworkItemsLength = firstWorkItems.Length;
                // Only the first element per id is kept, and elements that are not IServerElement
                // are left out.
                Dictionary<string, IServerElement> firstworkItemDict = new Dictionary<string, IServerElement>();

                for (int i = 0; i < firstworkItemsLength; i++)
                {
                    if (firstWorkItems[i] is IServerElement firstElem)
                    {
                        string key = firstElem.Id.ToString();
                        if (!firstworkItemDict.ContainsKey(key))
                        {
                            firstworkItemDict.Add(key, firstElem);
                        }
                    }
                }

                int secondworkItemsLength = secondWorkItems.Length;

                Dictionary<string, IServerElement> secondworkItemDict = new Dictionary<string, IServerElement>();
                // This list receives only the first element per id, so unlike the
                // CompareBaselineModel overload no id is fetched twice.
                List<IServerElement> serverElementList = new List<IServerElement>();

                for (int i = 0; i < secondworkItemsLength; i++)
                {
                    if (secondWorkItems[i] is IServerElement secondElem)
                    {

                        string key = secondElem.Id.ToString();
                        if (!secondworkItemDict.ContainsKey(key))
                        {
                            secondworkItemDict.Add(key, secondElem);

                            // fill server elements w.r.to id and revision
                            serverElementList.Add(secondElem);
                        }
                    }
                }

                BaselineWorkItemComparisonResultCollection results = new BaselineWorkItemComparisonResultCollection();
                int totalWorkItems = firstWorkItemInfos.Count;

                // The first date comes from the baseline's own properties here, not from
                // BaselineComparerParams.
                if (!DateTime.TryParse(baseline.Properties.CreatedDate,
                    System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime fBaselineCreationTime))
                {
                    fBaselineCreationTime = DateTime.MaxValue;
                }

                if (!DateTime.TryParse(this.BaselineComparerParams.SecondBaselineCreationDate,
                    System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime sBaselineCreationTime))
                {
                    sBaselineCreationTime = DateTime.MaxValue;
                }
                // The link setting is read from the collection settings rather than passed in by
                // the caller.
                bool isConsiderLinks = SettingsHelper.ConsiderLinkAsChange(collectionName, collectionId);

                Task<Dictionary<int, List<LinkInfo>>> taskInfoNext = null;
                Task<Dictionary<int, List<LinkInfo>>> revTaskInfoNext = null;

                if (isConsiderLinks)
                {
                    List<string> types = SettingsHelper.GetMultipleLinkTypes(collectionName, collectionId);
                    // Both fetches start before the row loop. Rows read them through the indexer,
                    // so each compared id must be present in the result. A missing key throws and
                    // the call returns Failed.
                    taskInfoNext = lstServerElementsOfNextRev.GetServerElementsLinksInfo(fBaselineCreationTime, true, mutlipleLinkTypeList: types);
                    revTaskInfoNext = serverElementList.GetServerElementsLinksInfo(sBaselineCreationTime, true, mutlipleLinkTypeList: types);
                }

                // An empty gridData selects the build path, and any existing rows select the
                // refresh path.
                if ((gridData == null || gridData.Count == 0))
                {
                    // This loop has no bound against the list size, so the caller must keep
                    // lastIndex at most firstWorkItemInfos.Count.
                    for (int i = firstIndex; i < lastIndex; i++)
                    {
                        // A null info is skipped and produces no row.
                        WorkItemInfo firstWorkItemInfo = firstWorkItemInfos[i];
                        if (firstWorkItemInfo != null)
                        {
                            IServerElement firstWorkItemOfNextRev = null;
                            IServerElement secondWorkItemOfNextRev = null;
                            string key = firstWorkItemInfo.WorkItemId.ToString();
                            if (secondworkItemDict.ContainsKey(key))
                            {
                                secondWorkItemOfNextRev = secondworkItemDict[key];
                            }
                            if (firstworkItemDict.ContainsKey(key))
                            {
                                firstWorkItemOfNextRev = firstworkItemDict[key];
                            }

                            if (secondWorkItemOfNextRev == null) //Deleted case which was not rendered in UI.
                            {
                                // Rows here use the numeric revision properties instead of the
                                // string revision ids used by the other grid methods, and deleted
                                // rows get no update id columns.
                                BaselineWorkItemComparisonResult wiResult = new BaselineWorkItemComparisonResult
                                {
                                    FirstWorkItemId = firstWorkItemInfo.WorkItemId,
                                    FirstRevisionNumber = firstWorkItemInfo.RevisionNumber,
                                    FirstWorkItemTitle = firstWorkItemInfo.WorkItemTitle,
                                    FirstWorkItemType = firstWorkItemInfo.WorkItemType,
                                    BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Deleted
                                };
                                results.Add(wiResult);
                            }
                            else
                            {
                                int firstRevisionNumber = firstWorkItemOfNextRev.Revision;
                                int secondRevisionNumber = secondWorkItemOfNextRev.Revision;

                                BaselineWorkItemComparisonResult wiResult = new BaselineWorkItemComparisonResult
                                {
                                    FirstWorkItemId = firstWorkItemInfo.WorkItemId,
                                    FirstRevisionNumber = firstRevisionNumber,
                                    FirstWorkItemTitle = firstWorkItemInfo.WorkItemTitle,
                                    FirstWorkItemType = firstWorkItemInfo.WorkItemType,
                                    SecondRevisionNumber = secondRevisionNumber
                                };

                                // Without a recorded update id, the build path shows the info's
                                // revision on the first side and the second element's revision on
                                // the other. With one, it shows the recorded id and the second
                                // element's current UpdateId.
                                if (firstWorkItemInfo.WorkItemUpdateId == 0)
                                {
                                    wiResult.FirstWorkItemUpdateId = firstWorkItemInfo.RevisionNumber.ToString();
                                    wiResult.SecondWorkItemUpdateId = secondWorkItemOfNextRev.Revision.ToString();
                                    wiResult.IsWorkItemUpdateIdExists = false;
                                }
                                else
                                {
                                    wiResult.FirstWorkItemUpdateId = firstWorkItemInfo.WorkItemUpdateId.ToString();
                                    wiResult.SecondWorkItemUpdateId = secondWorkItemOfNextRev.UpdateId.ToString();
                                    wiResult.IsWorkItemUpdateIdExists = true;
                                }

                                if (isConsiderLinks)
                                {
                                    // First-side links come from the fetch over the next-revision
                                    // list, keyed by the first element's id. Second-side links
                                    // come from the fetch over the second elements.
                                    var resultStatus = CompareWorkitemPropertiesAndLinks(firstWorkItemOfNextRev, secondWorkItemOfNextRev, collectionName, collectionId, taskInfoNext.Result[firstWorkItemOfNextRev.Id], revTaskInfoNext.Result[secondWorkItemOfNextRev.Id], persistenceServer);
                                    wiResult.BaselineWorkItemComparisonStatus = resultStatus;
                                }
                                else
                                {
                                    // With links off, null lists are passed, and the comparison
                                    // still reads the link setting itself.
                                    var resultStatus = CompareWorkitemPropertiesAndLinks(firstWorkItemOfNextRev, secondWorkItemOfNextRev, collectionName, collectionId, null, null, persistenceServer);
                                    wiResult.BaselineWorkItemComparisonStatus = resultStatus;
                                }
                                results.Add(wiResult);
                            }
                        }
                    }
                }
                else
                {
                    // Refresh path: this walks firstWorkItems.Length infos starting at firstIndex
                    // and replaces the matching rows of gridData in place. Deleted items go only
                    // to the discarded local list.
                    for (int i = 0; i < firstWorkItems.Length; i++)
                    {
                        // firstIndex advances once per first element, so the infos read are
                        // consecutive from the starting index. For example, firstIndex 40 with 10
                        // first elements reads infos 40 to 49, so the caller must keep that range
                        // inside the collection.
                        WorkItemInfo firstWorkItemInfo = firstWorkItemInfos[firstIndex++];
                        if (firstWorkItemInfo != null)
                        {
                            IServerElement firstWorkItemOfNextRev = null;
                            IServerElement secondWorkItemOfNextRev = null;
                            string key = firstWorkItemInfo.WorkItemId.ToString();
                            if (secondworkItemDict.ContainsKey(key))
                            {
                                secondWorkItemOfNextRev = secondworkItemDict[key];
                            }
                            if (firstworkItemDict.ContainsKey(key))
                            {
                                firstWorkItemOfNextRev = firstworkItemDict[key];
                            }

                            // The local list is replaced by gridData afterwards, so the grid keeps
                            // its earlier row for a deleted id.
                            if (secondWorkItemOfNextRev == null) //Deleted case
                            {
                                BaselineWorkItemComparisonResult wiResult = new BaselineWorkItemComparisonResult
                                {
                                    FirstWorkItemId = firstWorkItemInfo.WorkItemId,
                                    FirstRevisionNumber = firstWorkItemInfo.RevisionNumber,
                                    FirstWorkItemTitle = firstWorkItemInfo.WorkItemTitle,
                                    FirstWorkItemType = firstWorkItemInfo.WorkItemType,
                                    BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Deleted
                                };
                                results.Add(wiResult);
                            }
                            else
                            {
                                int firstRevisionNumber = firstWorkItemOfNextRev.Revision;
                                int secondRevisionNumber = secondWorkItemOfNextRev.Revision;

                                BaselineWorkItemComparisonResult wiResult = new BaselineWorkItemComparisonResult
                                {
                                    FirstWorkItemId = firstWorkItemInfo.WorkItemId,
                                    FirstRevisionNumber = firstRevisionNumber,
                                    FirstWorkItemTitle = firstWorkItemInfo.WorkItemTitle,
                                    FirstWorkItemType = firstWorkItemInfo.WorkItemType,
                                    SecondRevisionNumber = secondRevisionNumber
                                };

                                if (firstWorkItemInfo.WorkItemUpdateId == 0)
                                {
                                    // Unlike the build path, a missing update id here shows the
                                    // first element's revision rather than the info's revision.
                                    wiResult.FirstWorkItemUpdateId = firstWorkItemOfNextRev.Revision.ToString();
                                    wiResult.SecondWorkItemUpdateId = secondWorkItemOfNextRev.Revision.ToString();
                                    wiResult.IsWorkItemUpdateIdExists = false;
                                }
                                else
                                {
                                    wiResult.FirstWorkItemUpdateId = firstWorkItemInfo.WorkItemUpdateId.ToString();
                                    wiResult.SecondWorkItemUpdateId = secondWorkItemOfNextRev.UpdateId.ToString();
                                    wiResult.IsWorkItemUpdateIdExists = true;
                                }

                                if (isConsiderLinks)
                                {
                                    var resultStatus = CompareWorkitemPropertiesAndLinks(firstWorkItemOfNextRev, secondWorkItemOfNextRev, collectionName, collectionId, taskInfoNext.Result[firstWorkItemOfNextRev.Id], revTaskInfoNext.Result[secondWorkItemOfNextRev.Id], persistenceServer);
                                    wiResult.BaselineWorkItemComparisonStatus = resultStatus;
                                }
                                else
                                {
                                    var resultStatus = CompareWorkitemPropertiesAndLinks(firstWorkItemOfNextRev, secondWorkItemOfNextRev, collectionName, collectionId, null, null, persistenceServer);
                                    wiResult.BaselineWorkItemComparisonStatus = resultStatus;
                                }
                                // The row for this id must already exist in gridData. Otherwise
                                // FindIndex returns -1, the indexer throws, and the call returns
                                // Failed.
                                int index = gridData.FindIndex(x => x.FirstWorkItemId == wiResult.FirstWorkItemId);
                                gridData[index] = wiResult;
                            }
                        }
                    }
                    // The caller's collection is returned after being modified in place, so the
                    // caller and the result share the same rows.
                    results = gridData;
                }

                if (results != null)
                {
                    // results is never null at this point, so reaching here means Success.
                    result = new OperationResult(OperationStatusTypes.Success, results);
                }
            }
            catch (Exception ex)
            {
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Compares two baselines where each side has its own next-revision element list and both
        /// creation dates come from BaselineComparerParams. When gridData is empty, it builds rows
        /// for an index range. Otherwise it recomputes rows for the ids in the first element set
        /// and writes them back into gridData. Any exception ends the call as Failed with that
        /// exception.
        /// </summary>
        internal OperationResult ExecuteBaselineComparisonWithBaseLine(WorkItemInfoCollection firstWorkItemInfos,
            IServerElementBase[] firstWorkItems, IServerElementBase[] secondWorkItems,
            List<IServerElement> lstServerElementsOfFirstNextRev, List<IServerElement> lstServerElementsOfSecondNextRev,
            int firstIndex, int lastIndex, BaselineWorkItemComparisonResultCollection gridData,
            string collectionName, string collectionId,
            IPersistenceServer persistenceServer)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // Both dates are parsed first, because both creation-time fetches may start right
                // after.
                if (!DateTime.TryParse(this.BaselineComparerParams.FirstBaselineCreationDate,
                   System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime fBaselineCreationTime))
                {
                    fBaselineCreationTime = DateTime.MaxValue;
                }

                if (!DateTime.TryParse(this.BaselineComparerParams.SecondBaselineCreationDate,
                    System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime sBaselineCreationTime))
                {
                    sBaselineCreationTime = DateTime.MaxValue;
                }

                bool isConsiderLinks = SettingsHelper.ConsiderLinkAsChange(collectionName, collectionId);
                Task<Dictionary<int, List<LinkInfo>>> taskInfoNext = null;
                Task<Dictionary<int, List<LinkInfo>>> revTaskInfoNext = null;

                if (isConsiderLinks)
                {
                    List<string> types = SettingsHelper.GetMultipleLinkTypes(collectionName, collectionId);
                    // Each side's links are fetched from its own next-revision list at its own
                    // creation time, so the two sides can reflect different points in time.
                    taskInfoNext = lstServerElementsOfFirstNextRev.GetServerElementsLinksInfo(fBaselineCreationTime, true, mutlipleLinkTypeList: types);
                    revTaskInfoNext = lstServerElementsOfSecondNextRev.GetServerElementsLinksInfo(sBaselineCreationTime, true, mutlipleLinkTypeList: types);
                }

                int firstworkItemsLength = firstWorkItems.Length;
                Dictionary<string, IServerElement> firstworkItemDict = new Dictionary<string, IServerElement>();

                for (int i = 0; i < firstworkItemsLength; i++)
                {
                    if (firstWorkItems[i] is IServerElement firstElem)
                    {
                        string key = firstElem.Id.ToString();
                        if (!firstworkItemDict.ContainsKey(key))
                        {
                            firstworkItemDict.Add(key, firstElem);
                        }
                    }
                }

                int secondworkItemsLength = secondWorkItems.Length;
                // No element list is built here, since both fetches use the lists passed in.
                Dictionary<string, IServerElement> secondworkItemDict = new Dictionary<string, IServerElement>();

                for (int i = 0; i < secondworkItemsLength; i++)
                {
                    if (secondWorkItems[i] is IServerElement secondElem)
                    {
                        string key = secondElem.Id.ToString();
                        if (!secondworkItemDict.ContainsKey(key))
                        {
                            secondworkItemDict.Add(key, secondElem);
                        }
                    }
                }

                BaselineWorkItemComparisonResultCollection results = new BaselineWorkItemComparisonResultCollection();
                int totalWorkItems = firstWorkItemInfos.Count;

                if (gridData == null || gridData.Count == 0)
                {
                    // The loop has no bound against the info count, so lastIndex must not exceed
                    // it. Otherwise the indexer throws and the call returns Failed.
                    for (int i = firstIndex; i < lastIndex; i++)
                    {
                        WorkItemInfo firstWorkItemInfo = firstWorkItemInfos[i];
                        if (firstWorkItemInfo != null)
                        {
                            IServerElement firstWorkItemOfNextRev = null;
                            IServerElement secondWorkItemOfNextRev = null;
                            string key = firstWorkItemInfo.WorkItemId.ToString();
                            if (secondworkItemDict.ContainsKey(key))
                            {
                                secondWorkItemOfNextRev = secondworkItemDict[key];
                            }
                            if (firstworkItemDict.ContainsKey(key))
                            {
                                firstWorkItemOfNextRev = firstworkItemDict[key];
                            }

                            if (secondWorkItemOfNextRev == null) //Deleted case
                            {
                                BaselineWorkItemComparisonResult wiResult = new BaselineWorkItemComparisonResult
                                {
                                    FirstWorkItemId = firstWorkItemInfo.WorkItemId,
                                    FirstRevisionNumber = firstWorkItemInfo.RevisionNumber,
                                    FirstWorkItemTitle = firstWorkItemInfo.WorkItemTitle,
                                    FirstWorkItemType = firstWorkItemInfo.WorkItemType,
                                    BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Deleted
                                };
                                results.Add(wiResult);
                            }
                            else
                            {
                                int firstRevisionNumber = firstWorkItemOfNextRev.Revision;
                                int secondRevisionNumber = secondWorkItemOfNextRev.Revision;

                                BaselineWorkItemComparisonResult wiResult = new BaselineWorkItemComparisonResult
                                {
                                    FirstWorkItemId = firstWorkItemInfo.WorkItemId,
                                    FirstRevisionNumber = firstRevisionNumber,
                                    FirstWorkItemTitle = firstWorkItemInfo.WorkItemTitle,
                                    FirstWorkItemType = firstWorkItemInfo.WorkItemType,
                                    SecondRevisionNumber = secondRevisionNumber
                                };

                                if (firstWorkItemInfo.WorkItemUpdateId == 0)
                                {
                                    // In this method both the build and refresh paths show element
                                    // revisions when no update id was recorded.
                                    wiResult.FirstWorkItemUpdateId = firstWorkItemOfNextRev.Revision.ToString();
                                    wiResult.SecondWorkItemUpdateId = secondWorkItemOfNextRev.Revision.ToString();
                                    wiResult.IsWorkItemUpdateIdExists = false;
                                }
                                else
                                {
                                    wiResult.FirstWorkItemUpdateId = firstWorkItemInfo.WorkItemUpdateId.ToString();
                                    wiResult.SecondWorkItemUpdateId = secondWorkItemOfNextRev.UpdateId.ToString();
                                    wiResult.IsWorkItemUpdateIdExists = true;
                                }

                                WorkItemComparisonResultEnum resultStatus;
                                if (isConsiderLinks)
                                {
                                    // Both lookups use the indexer, so an element id missing from
                                    // either fetched dictionary throws and ends the call as
                                    // Failed.
                                    resultStatus = CompareWorkitemPropertiesAndLinks(firstWorkItemOfNextRev, secondWorkItemOfNextRev, collectionName, collectionId, taskInfoNext.Result[firstWorkItemOfNextRev.Id], revTaskInfoNext.Result[secondWorkItemOfNextRev.Id], persistenceServer);
                                }
                                else
                                {
                                    resultStatus = CompareWorkitemPropertiesAndLinks(firstWorkItemOfNextRev, secondWorkItemOfNextRev, collectionName, collectionId, null, null, persistenceServer);
                                }
                                wiResult.BaselineWorkItemComparisonStatus = resultStatus;
                                results.Add(wiResult);
                            }
                        }
                    }
                }
                else
                {
                    // Refresh path: only ids present in the first element set are recomputed, and
                    // their rows are replaced in gridData in place.
                    foreach (KeyValuePair<string, IServerElement> workitem in firstworkItemDict)
                    {
                        // Each dictionary key is converted back to an integer inside the
                        // predicate, and Find scans the infos for every key, so the refresh cost
                        // is the number of keys times the number of infos.
                        WorkItemInfo firstWorkItemInfo = firstWorkItemInfos.Find(x => x.WorkItemId == Convert.ToInt32(workitem.Key));
                        if (firstWorkItemInfo != null)
                        {
                            IServerElement firstWorkItemOfNextRev = null;
                            IServerElement secondWorkItemOfNextRev = null;
                            string key = firstWorkItemInfo.WorkItemId.ToString();
                            if (secondworkItemDict.ContainsKey(key))
                            {
                                secondWorkItemOfNextRev = secondworkItemDict[key];
                            }
                            if (firstworkItemDict.ContainsKey(key))
                            {
                                firstWorkItemOfNextRev = firstworkItemDict[key];
                            }

                            // A deleted id is added only to the local list, which gridData
                            // replaces afterwards, so its earlier grid row stays unchanged.
                            if (secondWorkItemOfNextRev == null) //Deleted case
                            {
                                BaselineWorkItemComparisonResult wiResult = new BaselineWorkItemComparisonResult
                                {
                                    FirstWorkItemId = firstWorkItemInfo.WorkItemId,
                                    FirstRevisionNumber = firstWorkItemInfo.RevisionNumber,
                                    FirstWorkItemTitle = firstWorkItemInfo.WorkItemTitle,
                                    FirstWorkItemType = firstWorkItemInfo.WorkItemType,
                                    BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Deleted
                                };
                                results.Add(wiResult);
                            }
                            else
                            {
                                int firstRevisionNumber = firstWorkItemOfNextRev.Revision;
                                int secondRevisionNumber = secondWorkItemOfNextRev.Revision;

                                BaselineWorkItemComparisonResult wiResult = new BaselineWorkItemComparisonResult
                                {
                                    FirstWorkItemId = firstWorkItemInfo.WorkItemId,
                                    FirstRevisionNumber = firstRevisionNumber,
                                    FirstWorkItemTitle = firstWorkItemInfo.WorkItemTitle,
                                    FirstWorkItemType = firstWorkItemInfo.WorkItemType,
                                    SecondRevisionNumber = secondRevisionNumber
                                };

                                if (firstWorkItemInfo.WorkItemUpdateId == 0)
                                {
                                    wiResult.FirstWorkItemUpdateId = firstWorkItemOfNextRev.Revision.ToString();
                                    wiResult.SecondWorkItemUpdateId = secondWorkItemOfNextRev.Revision.ToString();
                                    wiResult.IsWorkItemUpdateIdExists = false;
                                }
                                else
                                {
                                    wiResult.FirstWorkItemUpdateId = firstWorkItemInfo.WorkItemUpdateId.ToString();
                                    wiResult.SecondWorkItemUpdateId = secondWorkItemOfNextRev.UpdateId.ToString();
                                    wiResult.IsWorkItemUpdateIdExists = true;
                                }

                                WorkItemComparisonResultEnum resultStatusFinal;
                                if (isConsiderLinks)
                                {
                                    resultStatusFinal = CompareWorkitemPropertiesAndLinks(firstWorkItemOfNextRev, secondWorkItemOfNextRev, collectionName, collectionId, taskInfoNext.Result[firstWorkItemOfNextRev.Id], revTaskInfoNext.Result[secondWorkItemOfNextRev.Id], persistenceServer);
                                }
                                else
                                {
                                    resultStatusFinal = CompareWorkitemPropertiesAndLinks(firstWorkItemOfNextRev, secondWorkItemOfNextRev, collectionName, collectionId, null, null, persistenceServer);
                                }
                                wiResult.BaselineWorkItemComparisonStatus = resultStatusFinal;

                                // The id must already have a row in gridData. Otherwise FindIndex
                                // gives -1 and the assignment throws.
                                int index = gridData.FindIndex(x => x.FirstWorkItemId == wiResult.FirstWorkItemId);
                                gridData[index] = wiResult;
                            }
                        }
                    }
                    // The caller's own collection is returned, updated in place.
                    results = gridData;
                }

                if (results != null)
                {
                    result = new OperationResult(OperationStatusTypes.Success, results);
                }
            }
            catch (Exception ex)
            {
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
                result.Message = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// Compares the work item details
        /// </summary>
        /// <param name="FirstWorkItem"></param>
        /// <param name="SecondWorkItem"></param>
        /// <param name="collectionName"></param>
        /// <param name="collectionId"></param>
        /// <param name="firstWorkItemLinks"></param>
        /// <param name="secondWorkItemLinks"></param>
        /// <param name="persistenceServer"></param>
        /// <param name="isContextualComparison"></param>
        /// <returns></returns>
        private WorkItemComparisonResultEnum CompareWorkitemPropertiesAndLinks(IServerElement FirstWorkItem, IServerElement SecondWorkItem,
          string collectionName, string collectionId, List<LinkInfo> firstWorkItemLinks, List<LinkInfo> secondWorkItemLinks,
          IPersistenceServer persistenceServer, bool isContextualComparison = false, bool updateRevisedDate = true, List<int> workItemIds = null)
        {
            // Returns Change as soon as one configured field differs. It then checks links when
            // the collection setting counts links as changes, and returns NoChange otherwise.
            // Settings are read on every call, so a page of rows reads the same settings once per
            // compared item.
            try
            {
                // A null second item throws here and the catch returns NoChange. A null first item
                // also throws here, but the catch's log line reads its Id again, so that exception
                // leaves the method.
                IServerElementPropertyCollection FirstWIProp = FirstWorkItem.Properties;
                IServerElementPropertyCollection SecondWIProp = SecondWorkItem.Properties;
                // The settings map each work item type name to a list of field reference names.
                // The key "Any" applies to every type.
                Dictionary<string, List<string>> adminPanelProperties = SettingsHelper.GetPropertiesFromAdminPanel(SettingsType.WorkItemProperty, collectionName, collectionId, "WorkItemDisplayPropertiesForCompare");

                // These values are read here rather than taken from the caller. Callers that pass
                // null link lists therefore still reach CompareLinks when the setting is on.
                List<string> linkTypes = SettingsHelper.GetMultipleLinkTypes(collectionName, collectionId);
                bool considerLinksAsChange = SettingsHelper.ConsiderLinkAsChange(collectionName, collectionId);

                if (adminPanelProperties != null && adminPanelProperties.Count > 0)
                {
                    List<string> anyProperties = new List<string>();
                    // The "Any" entry always includes System.Title. The settings dictionary is
                    // changed in place to add it.
                    if (adminPanelProperties.Keys.Contains("Any"))
                    {
                        // anyProperties refers to the list held in adminPanelProperties, so Add
                        // changes that list directly, and the reassignment stores the same list.
                        anyProperties = adminPanelProperties["Any"];
                        if (!anyProperties.Contains("System.Title"))
                        {
                            anyProperties.Add("System.Title");
                            adminPanelProperties["Any"] = anyProperties;
                        }
                    }
                    else
                    {
                        anyProperties.Add("System.Title");
                        adminPanelProperties.Add("Any", anyProperties);
                    }

                    // Entries are compared in dictionary order. Adding to a value list inside the
                    // loop is allowed because the dictionary itself is not modified.
                    foreach (var property in adminPanelProperties)
                    {
                        List<string> properties = property.Value;
                        string workItemType = property.Key;
                        // A list that has Parameters also gets LocalDataSource, so both fields are
                        // compared together.
                        if (properties.Contains("Microsoft.VSTS.TCM.Parameters") && !properties.Contains("Microsoft.VSTS.TCM.LocalDataSource"))
                        {
                            properties.Add("Microsoft.VSTS.TCM.LocalDataSource");
                        }
                        // Lists for the item's own type and for "Any" are both checked. The first
                        // differing field returns Change at once.
                        if (string.Compare(FirstWorkItem.Type, workItemType, StringComparison.InvariantCulture) == 0 || string.Compare(workItemType, "Any", StringComparison.InvariantCulture) == 0)
                        {
                            // Fields are compared in list order and the first difference returns.
                            // An item whose type has its own entry is checked against that list
                            // and against "Any".
                            foreach (string propertyKey in properties)
                            {
                                // A field is compared only when both items have it. Both values
                                // null counts as equal.
                                if (FirstWIProp.Contains(propertyKey) && SecondWIProp.Contains(propertyKey))
                                {
                                    // Values are compared as strings with the invariant culture,
                                    // so an integer 3 and the text "3" count as equal.
                                    if (FirstWorkItem.Properties[propertyKey].Value != null
                                        && SecondWorkItem.Properties[propertyKey].Value != null)
                                    {
                                        if (string.Compare(FirstWorkItem.Properties[propertyKey].Value.ToString(), SecondWorkItem.Properties[propertyKey].Value.ToString(), StringComparison.InvariantCulture) == 0)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            return WorkItemComparisonResultEnum.Change;
                                        }
                                    }
                                    else if (FirstWorkItem.Properties[propertyKey].Value != null
                                        || SecondWorkItem.Properties[propertyKey].Value != null)
                                    {
                                        // Exactly one null value counts as Change, for example a
                                        // field that is set on one side and cleared on the other.
                                        return WorkItemComparisonResultEnum.Change;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no configured fields, fields are matched by position. This assumes both
                    // collections list the same fields in the same order, and only fields visible
                    // in the UI count.
                    for (int propertyIndex = 0; propertyIndex < FirstWIProp.Count; propertyIndex++)
                    {
                        // In this branch a field counts only when both values are non-null, so a
                        // value that was cleared or newly set is not reported. Visibility is
                        // checked on the first item only, and string.Compare uses its default
                        // culture-sensitive rules here.
                        if (FirstWorkItem.Properties[propertyIndex].Value != null &&
                            SecondWorkItem.Properties[propertyIndex].Value != null &&
                            FirstWorkItem.CheckVisibleOnUI(FirstWorkItem.Properties[propertyIndex].ReferenceName) &&
                            string.Compare(FirstWorkItem.Properties[propertyIndex].Value.ToString(),
                                           SecondWorkItem.Properties[propertyIndex].Value.ToString()) != 0)
                        {
                            return WorkItemComparisonResultEnum.Change;
                        }
                    }
                }
                DebugLogger.LogInfo("CompareLinks: considerLinksAsChange: " + considerLinksAsChange);
                if (considerLinksAsChange)
                {
                    // A new comparer is created per call from the persistence server passed in by
                    // the caller.
                    WorkItemComparer wiComparer = new WorkItemComparer(persistenceServer);
                    // updateRevisedDate, the id list and the contextual flag are passed through
                    // unchanged. The CompareBaselineModel overload passes false for
                    // updateRevisedDate, and the other grid callers pass true or leave the
                    // default.
                    LinkComparisonResultCollection linkComparisonResultCollection = wiComparer.CompareLinks(firstWorkItemLinks, secondWorkItemLinks, updateRevisedDate, mutlipleLinkTypeList: linkTypes, baselineAllWorkItemIds: workItemIds, isContextualLinkComparison: isContextualComparison);

                    // A hash set makes each target check constant time. With no ids passed, it
                    // stays null.
                    var intWorkItemIds = workItemIds != null ? new HashSet<int>(workItemIds) : null;

                    foreach (var linkComparisonResult in linkComparisonResultCollection)
                    {
                        // Links whose status is None are skipped, and any other status is a
                        // change.
                        if (linkComparisonResult.LinkComparisonStatus != LinkComparisonResultEnum.None)
                        {
                            // In contextual mode a changed link counts only when its target id is
                            // in workItemIds. With no ids, every link change is ignored.
                            if (isContextualComparison)
                            {
                                if (intWorkItemIds == null || !intWorkItemIds.Contains(linkComparisonResult.TargetLinkWorkItemId))
                                {
                                    continue;
                                }

                                return WorkItemComparisonResultEnum.Change;
                            }

                            // Outside contextual mode, the first changed link decides the result,
                            // whatever its target.
                            return WorkItemComparisonResultEnum.Change;
                        }
                    }
                }
            }
            catch (Exception exx)
            {
                // The exception is logged with the item's id instead of being rethrown.
                DebugLogger.LogError("BaselineComparer CompareWorkitemPropertiesAndLinks" + exx.Message);
                DebugLogger.LogInfo("BaselineComparer CompareWorkitemPropertiesAndLinks Exception occured in WorkItem " + FirstWorkItem.Id.ToString() + " Id");
            }
            // NoChange is returned when no field or counted link differs, and also after an
            // exception.
            return WorkItemComparisonResultEnum.NoChange;
        }
        /// <summary>
        /// Comapre first and second baseline workitems.
        /// </summary>
        /// <param name="isCalledFromBaselineToQueryComparision">isCalledFromBaselineToQueryComparision</param>
        /// <returns></returns>
        internal OperationResult ExecuteBaselineComparisonToBaseLine(WorkItemInfoCollection firstWorkItemInfos,
                                        WorkItemInfoCollection secondWorkItemInfos,
                                        IServerElementBase[] firstWorkItems,
                                        IServerElementBase[] secondWorkItems,
                                        List<IServerElement> lstServerElementsOfFirstNextRev,
                                        List<IServerElement> lstServerElementsOfSecondNextRev,
                                        int firstIndex, int lastindex,
                                        string collectionName, string collectionId,
                                        IPersistenceServer persistenceServer, int pageNumber, int pageSize, string fbl = "", string sbl = "", bool isContextualComparison = false, bool isDirectLinksExists = false, BaselineRepository repository = null, bool isCalledFromBaselineToQueryComparision = false)
        {
            // Builds one page of rows for two baselines. First-baseline infos in the index range
            // become Added rows when the second baseline lacks them and compared rows otherwise.
            // When the page is then short, items found only in the second baseline fill it as
            // Removed rows. Paging totals and the second-only list are kept in the cache under
            // keys built from the request's token header and the two baseline identifiers.
            DebugLogger.LogInfo("BaselineComparer.ExecuteBaselineComparisonToBaseLine() Start");
            Stopwatch watch = Stopwatch.StartNew();
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            // Created before the try, so the contextual link passes in both revision branches
            // share one comparer.
            WorkItemComparer wiComparer = new WorkItemComparer(persistenceServer);
            try
            {
                // The parse result is kept here, and DateTime.MaxValue is applied a few steps
                // later. The date is not read before that.
                bool isSecondBaselineDateParsed = DateTime.TryParse(this.BaselineComparerParams.SecondBaselineCreationDate,
                    System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime sBaselineCreationTime);
                // allWorkItems holds the union of both baselines, with the first baseline's entry
                // kept on duplicate ids. The contextual link checks test link targets against this
                // set, and allWorkItemIds holds the same ids in the same order.
                WorkItemInfoCollection allWorkItems = new WorkItemInfoCollection();
                List<int> allWorkItemIds = new List<int>();
                if (firstWorkItemInfos != null)
                {
                    foreach (var item in firstWorkItemInfos)
                    {
                        allWorkItems.Add(item);
                        allWorkItemIds.Add(item.WorkItemId);
                    }
                }
                if (secondWorkItemInfos != null)
                {
                    foreach (var item2 in secondWorkItemInfos)
                    {
                        // Exists scans the union for every second info, so building it costs the
                        // product of the two sizes. For example, first ids {1, 2} and second ids
                        // {2, 3} give {1, 2, 3}.
                        if (!allWorkItems.Exists(x => x.WorkItemId == item2.WorkItemId))
                        {
                            allWorkItems.Add(item2);
                            allWorkItemIds.Add(item2.WorkItemId);
                        }
                    }

                }
                if (!isSecondBaselineDateParsed)
                {
                    sBaselineCreationTime = DateTime.MaxValue;
                }
                // The link setting comes from the collection settings. isDirectLinksExists only
                // chooses where links come from.
                bool isConsiderLinks = SettingsHelper.ConsiderLinkAsChange(collectionName, collectionId);

                Task<Dictionary<int, List<LinkInfo>>> taskInfoNext = null;
                Task<Dictionary<int, List<LinkInfo>>> revTaskInfoNext = null;
                List<string> types = new List<string>();
                // Keyed by work item id and filled only on the direct-link path. An element id
                // repeated within an array makes Add throw, which ends the call as Failed.
                Dictionary<int, List<LinkInfo>> firstWorkItemDirectLinksDict = new Dictionary<int, List<LinkInfo>>();
                Dictionary<int, List<LinkInfo>> secondWorkItemDirectLinksDict = new Dictionary<int, List<LinkInfo>>();
                // Each task exists only when its baseline has at least one info with an update id,
                // and rows check for null before they wait.
                Task revTaskInfoNextFirstWorkItemWithUpdateId = null;
                Task revTaskInfoNextSecondWorkItemWithUpdateId = null;
                // Shared with the background tasks, which append to them. Each list is written by
                // one task only.
                List<WorkItemUpdateIdCollection> firstWorkItemServerElementUpdateInfo = new List<WorkItemUpdateIdCollection>();
                List<WorkItemUpdateIdCollection> secondWorkItemServerElementUpdateInfo = new List<WorkItemUpdateIdCollection>();

                if (isConsiderLinks)
                {
                    types = SettingsHelper.GetMultipleLinkTypes(collectionName, collectionId);
                    // With direct links stored in the baselines, links come from the saved
                    // metadata, filtered by the configured types. Items with no saved links get no
                    // dictionary entry.
                    if (isDirectLinksExists)
                    {
                        if (firstWorkItemInfos != null && firstWorkItemInfos.Count > 0)
                        {
                            // The loop walks the element array and finds each info by linear
                            // search, so infos without a matching element are never read.
                            for (int i = 0; i < firstWorkItems.Length; i++)
                            {
                                IServerElementBase item = firstWorkItems[i];
                                WorkItemInfo currentworkItemInfo = firstWorkItemInfos.Find(x => x.WorkItemId == item.Id);
                                // Without a repository nothing is added, and rows on this path
                                // then compare against null first-side links.
                                if (currentworkItemInfo?.WorkItemsDirectLinkInfo?.LinkInfos != null && currentworkItemInfo.WorkItemsDirectLinkInfo.LinkInfos.Count > 0 && repository != null)
                                {
                                    List<LinkInfo> listLinkInfos = repository.FilterLinksByAdminPanelConfiguration(currentworkItemInfo.WorkItemsDirectLinkInfo.LinkInfos, types);
                                    firstWorkItemDirectLinksDict.Add(item.Id, listLinkInfos);
                                }
                            }
                        }
                        if (secondWorkItemInfos != null && secondWorkItemInfos.Count > 0)
                        {
                            for (int i = 0; i < secondWorkItems.Length; i++)
                            {
                                IServerElementBase item = secondWorkItems[i];
                                WorkItemInfo currentworkItemInfo = secondWorkItemInfos.Find(x => x.WorkItemId == item.Id);
                                if (currentworkItemInfo?.WorkItemsDirectLinkInfo?.LinkInfos != null && currentworkItemInfo.WorkItemsDirectLinkInfo.LinkInfos.Count > 0 && repository != null)
                                {
                                    List<LinkInfo> listLinkInfos = repository.FilterLinksByAdminPanelConfiguration(currentworkItemInfo.WorkItemsDirectLinkInfo.LinkInfos, types);
                                    secondWorkItemDirectLinksDict.Add(item.Id, listLinkInfos);
                                }
                            }
                        }

                    }
                    else
                    {
                        // Declared outside the branch so that the creation-time decision below can
                        // read it. It stays false when the first baseline has no infos.
                        bool serverElementUpdateInfoExists = false;
                        if (firstWorkItemInfos != null && firstWorkItemInfos.Count > 0)
                        {
                            serverElementUpdateInfoExists = firstWorkItemInfos.Any(x => x.WorkItemUpdateId > 0);
                            // The two update-id fetches run as background tasks. Each issues one
                            // lookup per work item that is also present in the matching element
                            // array.
                            if (serverElementUpdateInfoExists) // All work item elements in a baseline have either 0 or other than 0 for updateid.
                            {
                                revTaskInfoNextFirstWorkItemWithUpdateId = new Task(() =>
                                {

                                    foreach (var workItemInfo in firstWorkItemInfos)
                                    {
                                        // An info is looked up only when its id is in the element
                                        // array. The array is copied to a list on each check, so
                                        // this costs the number of infos times the number of
                                        // elements.
                                        if (firstWorkItems.ToList().Exists(x => x.Id == workItemInfo.WorkItemId))
                                        {
                                            // One lookup is made per item, unlike the
                                            // CompareBaselineModel overload, which batches every
                                            // pair into a single call.
                                            List<WorkItemUpdateIdCollection> firstGetWorkItemUpdateId = persistenceServer.ServerElements.GetWorkItemLinksByUpdateId(new List<Tuple<int, int>>() { new Tuple<int, int>(workItemInfo.WorkItemId, workItemInfo.WorkItemUpdateId) });
                                            if (firstGetWorkItemUpdateId != null)
                                            {
                                                // AddRange into this shared list runs only on this
                                                // task's thread. Readers must Wait on the task
                                                // before they touch the list, as the loops below do.
                                                firstWorkItemServerElementUpdateInfo.AddRange(firstGetWorkItemUpdateId);
                                            }
                                        }

                                    }
                                });
                                revTaskInfoNextFirstWorkItemWithUpdateId.Start();
                            }
                        }
                        if (secondWorkItemInfos != null && secondWorkItemInfos.Count > 0)
                        {
                            // The second task is decided from the second baseline's own infos,
                            // independently of the first.
                            bool secondServerElementUpdateInfoExists = secondWorkItemInfos.Any(x => x.WorkItemUpdateId > 0);
                            if (secondServerElementUpdateInfoExists)
                            {
                                revTaskInfoNextSecondWorkItemWithUpdateId = new Task(() =>
                                {
                                    foreach (var workItemInfo in secondWorkItemInfos)
                                    {
                                        if (secondWorkItems.ToList().Exists(x => x.Id == workItemInfo.WorkItemId))
                                        {
                                            List<WorkItemUpdateIdCollection> secondGetWorkItemUpdateId = persistenceServer.ServerElements.GetWorkItemLinksByUpdateId(new List<Tuple<int, int>>() { new Tuple<int, int>(workItemInfo.WorkItemId, workItemInfo.WorkItemUpdateId) });
                                            if (secondGetWorkItemUpdateId != null)
                                            {
                                                secondWorkItemServerElementUpdateInfo.AddRange(secondGetWorkItemUpdateId);
                                            }
                                        }
                                    }
                                });
                                revTaskInfoNextSecondWorkItemWithUpdateId.Start();
                            }
                        }
                        // This flag holds the check made on the first baseline. The revision-time
                        // link fetch starts only when that flag shows no update ids.
                        if (!serverElementUpdateInfoExists)
                        {

                            if (!DateTime.TryParse(this.BaselineComparerParams.FirstBaselineCreationDate,
                                                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime fBaselineCreationTime))
                            {
                                fBaselineCreationTime = DateTime.MaxValue;
                            }

                            // The first-side creation-time fetch runs on the next-revision list
                            // with the first baseline's date.
                            taskInfoNext = lstServerElementsOfFirstNextRev.GetServerElementsLinksInfo(fBaselineCreationTime, true, mutlipleLinkTypeList: types);
                        }
                    }
                    // Links for the second side are always fetched by creation time when links
                    // count as changes, even on the direct-link path. An empty second-revision
                    // list skips the fetch and leaves the task null.
                    if (revTaskInfoNext == null)
                    {
                        DebugLogger.LogInfo("dicListInfoSecondNext is null");
                        // The second next-revision list must not be null here, since its Count is
                        // read directly.
                        if (lstServerElementsOfSecondNextRev.Count > 0)
                        {
                            DebugLogger.LogInfo("lstServerElementsOfSecondNextRev = " + lstServerElementsOfSecondNextRev.Count + " count");
                            revTaskInfoNext = lstServerElementsOfSecondNextRev.GetServerElementsLinksInfo(sBaselineCreationTime, true, mutlipleLinkTypeList: types);
                        }
                    }
                }

                // Only the first element per id is kept, keyed by the id as a string.
                int firstworkItemsLength = firstWorkItems.Length;
                Dictionary<string, IServerElement> firstworkItemDict = new Dictionary<string, IServerElement>();

                for (int i = 0; i < firstworkItemsLength; i++)
                {
                    if (firstWorkItems[i] is IServerElement firstElem)
                    {
                        string key = firstElem.Id.ToString();
                        if (!firstworkItemDict.ContainsKey(key))
                        {
                            firstworkItemDict.Add(key, firstElem);
                        }
                    }
                }
                int secondworkItemsLength = secondWorkItems.Length;
                Dictionary<string, IServerElement> secondWorkItemDict = new Dictionary<string, IServerElement>();

                for (int i = 0; i < secondworkItemsLength; i++)
                {
                    if (secondWorkItems[i] is IServerElement secondElem)
                    {
                        string key = secondElem.Id.ToString();
                        if (!secondWorkItemDict.ContainsKey(key))
                        {
                            secondWorkItemDict.Add(key, secondElem);
                        }

                    }
                }

                BaselineWorkItemComparisonResultCollection results = new BaselineWorkItemComparisonResultCollection();
                int totalWorkItems = firstWorkItemInfos.Count;
                // The loop stops at the info count or at lastindex, whichever comes first.
                for (int i = firstIndex; i < totalWorkItems && i < lastindex; i++)
                {
                    // Null infos are skipped and leave no row.
                    WorkItemInfo firstWorkItemInfo = firstWorkItemInfos[i];
                    if (firstWorkItemInfo != null)
                    {
                        // A first item with no counterpart in the second baseline is reported as
                        // Added. The first baseline is the one treated as newer here.
                        WorkItemInfo secondWorkItemInfo = FindWorkItemIdByIdFromList(secondWorkItemInfos, firstWorkItemInfo.WorkItemId);

                        if (secondWorkItemInfo == null)
                        {
                            // The update id column falls back to the revision when no update id
                            // was recorded. For example, update id 0 with revision 5 shows "5",
                            // and update id 42 shows "42".
                            BaselineWorkItemComparisonResult wiResult = new BaselineWorkItemComparisonResult
                            {
                                FirstWorkItemId = firstWorkItemInfo.WorkItemId,
                                FirstRevisionId = firstWorkItemInfo.RevisionNumber.ToString(),
                                FirstWorkItemUpdateId = firstWorkItemInfo.WorkItemUpdateId == 0 ? firstWorkItemInfo.RevisionNumber.ToString() : firstWorkItemInfo.WorkItemUpdateId.ToString(),
                                FirstWorkItemTitle = firstWorkItemInfo.WorkItemTitle,
                                FirstWorkItemType = firstWorkItemInfo.WorkItemType,
                                IsWorkItemUpdateIdExists = firstWorkItemInfo.WorkItemUpdateId > 0,
                                SecondRevisionId = "-",
                                SecondWorkItemUpdateId = "-",
                                BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Added
                            };
                            results.Add(wiResult);
                        }
                        else
                        {
                            // Revisions come from the two baseline infos here, not from the
                            // elements, and they decide which branch runs.
                            int firstRevisionNumber = firstWorkItemInfo.RevisionNumber;
                            int secondRevisionNumber = secondWorkItemInfo.RevisionNumber;
                            // IsWorkItemUpdateIdExists reflects only the first baseline's info,
                            // even when the second side has its own update id.
                            BaselineWorkItemComparisonResult wiResult = new BaselineWorkItemComparisonResult
                            {
                                FirstWorkItemId = firstWorkItemInfo.WorkItemId,
                                FirstRevisionId = firstRevisionNumber.ToString(),
                                FirstWorkItemUpdateId = firstWorkItemInfo.WorkItemUpdateId == 0 ? firstWorkItemInfo.RevisionNumber.ToString() : firstWorkItemInfo.WorkItemUpdateId.ToString(),
                                FirstWorkItemTitle = firstWorkItemInfo.WorkItemTitle,
                                FirstWorkItemType = firstWorkItemInfo.WorkItemType,
                                SecondRevisionId = secondRevisionNumber.ToString(),
                                SecondWorkItemUpdateId = secondWorkItemInfo.WorkItemUpdateId == 0 ? secondWorkItemInfo.RevisionNumber.ToString() : secondWorkItemInfo.WorkItemUpdateId.ToString(),
                                IsWorkItemUpdateIdExists = firstWorkItemInfo.WorkItemUpdateId != 0
                            };

                            // Any revision difference, in either direction, first marks the row as
                            // Change. The comparison below then overwrites that status with the
                            // detailed result.
                            if (firstRevisionNumber < secondRevisionNumber || firstRevisionNumber > secondRevisionNumber)
                            {
                                //Opposite case which is backdated change
                                DebugLogger.LogInfo("WokitemId " + firstWorkItemInfo.WorkItemId + "Compare " + firstRevisionNumber + "revision with " + secondRevisionNumber + "revision -- Start");
                                wiResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Change;
                                IServerElement firstWorkItemOfNextRev = null;
                                IServerElement secondWorkItemOfNextRev = null;
                                string key = firstWorkItemInfo.WorkItemId.ToString();
                                if (secondWorkItemDict.ContainsKey(key))
                                {
                                    secondWorkItemOfNextRev = secondWorkItemDict[key];
                                }
                                if (firstworkItemDict.ContainsKey(key))
                                {
                                    firstWorkItemOfNextRev = firstworkItemDict[key];
                                }
                                WorkItemComparisonResultEnum resultStatus;
                                if (isConsiderLinks)
                                {
                                    // Both lists start null. On the direct-link path this branch
                                    // fills only the first side, so the second side reaches the
                                    // comparison as null.
                                    List<LinkInfo> firstWorkItemLinks = null;
                                    List<LinkInfo> secondWorkItemLinks = null;
                                    if (isDirectLinksExists)
                                    {
                                        // The lookup reads firstWorkItemOfNextRev.Id, so this
                                        // branch needs the element to exist in the first array. A
                                        // missing element throws and the call returns Failed.
                                        if (firstWorkItemDirectLinksDict.ContainsKey(firstWorkItemOfNextRev.Id))
                                        {
                                            firstWorkItemLinks = firstWorkItemDirectLinksDict[firstWorkItemOfNextRev.Id];
                                        }
                                    }
                                    else
                                    {
                                        if (firstWorkItemInfo.WorkItemUpdateId > 0)
                                        {
                                            // When the first baseline has no update ids the task
                                            // is null, and the first-side links stay null.
                                            if (revTaskInfoNextFirstWorkItemWithUpdateId != null)
                                            {
                                                // Waiting here makes sure the background fetch has
                                                // filled firstWorkItemServerElementUpdateInfo before
                                                // it is converted to links.
                                                revTaskInfoNextFirstWorkItemWithUpdateId.Wait();
                                                if (firstWorkItemServerElementUpdateInfo != null && firstWorkItemServerElementUpdateInfo.Count > 0)
                                                {
                                                    Dictionary<int, List<LinkInfo>> linkInfo = firstWorkItemServerElementUpdateInfo.ConvertWorkItemLinkUpdateIdInfoIntoLinkInfo();
                                                    if (firstWorkItemOfNextRev != null && linkInfo != null && linkInfo.Count > 0 && linkInfo.ContainsKey(firstWorkItemOfNextRev.Id))
                                                    {
                                                        firstWorkItemLinks = linkInfo[firstWorkItemOfNextRev.Id];
                                                    }
                                                }
                                            }
                                            // The second task is waited on separately, and it may
                                            // be null even when the first exists.
                                            if (revTaskInfoNextSecondWorkItemWithUpdateId != null)
                                            {
                                                revTaskInfoNextSecondWorkItemWithUpdateId.Wait();
                                                if (secondWorkItemServerElementUpdateInfo != null && secondWorkItemServerElementUpdateInfo.Count > 0)
                                                {
                                                    Dictionary<int, List<LinkInfo>> linkInfo = secondWorkItemServerElementUpdateInfo.ConvertWorkItemLinkUpdateIdInfoIntoLinkInfo();
                                                    if (secondWorkItemOfNextRev != null && linkInfo != null && linkInfo.Count > 0 && linkInfo.ContainsKey(secondWorkItemOfNextRev.Id))
                                                    {
                                                        secondWorkItemLinks = linkInfo[secondWorkItemOfNextRev.Id];
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Rows whose first info has no positive update id read
                                            // the creation-time fetches. Result blocks until each
                                            // fetch has finished.
                                            if (taskInfoNext != null && taskInfoNext.Result != null)
                                            {
                                                // TryGetValue leaves the list null for a missing id,
                                                // so an item with no recorded links is compared
                                                // against an empty list.
                                                taskInfoNext.Result.TryGetValue(firstWorkItemOfNextRev.Id, out firstWorkItemLinks);
                                            }
                                            if (firstWorkItemLinks == null)
                                            {
                                                firstWorkItemLinks = new List<LinkInfo>();
                                            }
                                            // Reading secondWorkItemOfNextRev.Id requires the
                                            // element to exist in the second array.
                                            if (lstServerElementsOfSecondNextRev.Count > 0 && revTaskInfoNext != null && revTaskInfoNext.Result != null)
                                            {
                                                revTaskInfoNext.Result.TryGetValue(secondWorkItemOfNextRev.Id, out secondWorkItemLinks);
                                            }
                                            if (secondWorkItemLinks == null)
                                            {
                                                secondWorkItemLinks = new List<LinkInfo>();
                                            }
                                        }
                                    }
                                    // allWorkItemIds, the union of both baselines, is the set the
                                    // contextual filter tests link targets against.
                                    resultStatus = CompareWorkitemPropertiesAndLinks(firstWorkItemOfNextRev, secondWorkItemOfNextRev, collectionName, collectionId, firstWorkItemLinks, secondWorkItemLinks, persistenceServer, isContextualComparison, true, allWorkItemIds);

                                    // The extra link pass runs only in contextual mode and only
                                    // when the status differs from the enum's zero value. A row
                                    // becomes Change only for a changed link whose target is in
                                    // either baseline and whose type is one of the configured link
                                    // types.
                                    if (isContextualComparison && resultStatus != default(WorkItemComparisonResultEnum))
                                    {
                                        DebugLogger.LogInfo("BaselineComparer ExecuteBaselineComparisonToBaseLine : WokitemId " + secondWorkItemOfNextRev.Id + " No Chnage Detected and isContextualComparison is true");

                                        // The contextual pass reads second-side links from the
                                        // creation-time fetch again, even when the update-id
                                        // lookup supplied them above.
                                        List<LinkInfo> secondWorkItemLinksNext = null;

                                        if (revTaskInfoNext != null && revTaskInfoNext.Result != null)
                                        {
                                            revTaskInfoNext.Result.TryGetValue(secondWorkItemOfNextRev.Id, out secondWorkItemLinksNext);
                                        }

                                        if (secondWorkItemLinksNext == null)
                                        {
                                            secondWorkItemLinksNext = new List<LinkInfo>();
                                        }
                                        // No type list and no id list are passed, so every link
                                        // change comes back and is filtered below.
                                        LinkComparisonResultCollection linkComparisonResultCollection = wiComparer.CompareLinks(firstWorkItemLinks, secondWorkItemLinksNext, true, mutlipleLinkTypeList: null, baselineAllWorkItemIds: null);

                                        if (linkComparisonResultCollection != null && linkComparisonResultCollection.Count > 0)
                                        {
                                            DebugLogger.LogInfo("BaselineComparer ExecuteBaselineComparisonToBaseLine Links Count " + linkComparisonResultCollection.Count + " against WokitemId " + secondWorkItemOfNextRev.Id);
                                            foreach (LinkComparisonResult linkComparisonResult in linkComparisonResultCollection)
                                            {
                                                // Targets are looked up in allWorkItems by a linear
                                                // search for each changed link.
                                                if (linkComparisonResult.LinkComparisonStatus != LinkComparisonResultEnum.None && allWorkItems.FindIndex(x => x.WorkItemId == linkComparisonResult.TargetLinkWorkItemId) > -1)
                                                {
                                                    DebugLogger.LogInfo("WokitemId " + secondWorkItemOfNextRev.Id + " Found in All work items info");
                                                    if (types.FindIndex(x => x == linkComparisonResult.LinkTypeName) > -1)
                                                    {
                                                        wiResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Change;
                                                        // Setting resultStatus as well keeps the final
                                                        // assignment below from undoing this Change.
                                                        resultStatus = WorkItemComparisonResultEnum.Change;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            DebugLogger.LogInfo("BaselineComparer ExecuteBaselineComparisonToBaseLine : WokitemId " + secondWorkItemOfNextRev.Id + " linkComparisonResultCollection is null");
                                        }
                                    }
                                }
                                else
                                {
                                    // With links off, null lists are passed and contextual mode is
                                    // not used.
                                    resultStatus = CompareWorkitemPropertiesAndLinks(firstWorkItemOfNextRev, secondWorkItemOfNextRev, collectionName, collectionId, null, null, persistenceServer);
                                    wiResult.BaselineWorkItemComparisonStatus = resultStatus;
                                }
                                // For example, revisions 3 and 5 with equal configured fields and
                                // no link change end as NoChange here.
                                wiResult.BaselineWorkItemComparisonStatus = resultStatus;
                                DebugLogger.LogInfo("WokitemId " + firstWorkItemInfo.WorkItemId + "Compare " + firstRevisionNumber + "revision with " + secondRevisionNumber + "revision -- End");
                            }
                            else if (firstRevisionNumber == secondRevisionNumber)
                            {
                                // Equal revisions start as NoChange. The status changes below only
                                // when links are considered and the link comparison says so.
                                wiResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.NoChange;
                                IServerElement firstWorkItemOfNextRev = null;
                                IServerElement secondWorkItemOfNextRev = null;
                                string key = firstWorkItemInfo.WorkItemId.ToString();
                                if (secondWorkItemDict.ContainsKey(key))
                                {
                                    secondWorkItemOfNextRev = secondWorkItemDict[key];
                                }
                                if (firstworkItemDict.ContainsKey(key))
                                {
                                    firstWorkItemOfNextRev = firstworkItemDict[key];
                                }
                                // With links off, this branch never compares fields, so equal
                                // revisions always stay NoChange.
                                if (isConsiderLinks)
                                {
                                    List<LinkInfo> firstWorkItemLinks = null;
                                    List<LinkInfo> secondWorkItemLinks = null;
                                    if (isDirectLinksExists)
                                    {
                                        // Both sides' saved links are read here, unlike the
                                        // revision-differs branch, which reads only the first
                                        // side.
                                        if (firstWorkItemDirectLinksDict != null && firstWorkItemDirectLinksDict.ContainsKey(firstWorkItemInfo.WorkItemId))
                                        {
                                            firstWorkItemLinks = firstWorkItemDirectLinksDict[firstWorkItemInfo.WorkItemId];
                                        }
                                        if (secondWorkItemDirectLinksDict != null && secondWorkItemDirectLinksDict.ContainsKey(firstWorkItemInfo.WorkItemId))
                                        {
                                            secondWorkItemLinks = secondWorkItemDirectLinksDict[firstWorkItemInfo.WorkItemId];
                                        }
                                        // Only in baseline-to-query mode does a missing
                                        // second-side saved list fall back to the creation-time
                                        // fetch, and then to an empty list.
                                        if (secondWorkItemLinks == null && isCalledFromBaselineToQueryComparision)
                                        {
                                            if (lstServerElementsOfSecondNextRev.Count > 0 && revTaskInfoNext != null && revTaskInfoNext.Result != null)
                                            {
                                                revTaskInfoNext.Result.TryGetValue(secondWorkItemOfNextRev.Id, out secondWorkItemLinks);
                                            }

                                            if (secondWorkItemLinks == null)
                                            {
                                                secondWorkItemLinks = new List<LinkInfo>();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (firstWorkItemInfo.WorkItemUpdateId > 0)
                                        {
                                            if (revTaskInfoNextFirstWorkItemWithUpdateId != null)
                                            {
                                                revTaskInfoNextFirstWorkItemWithUpdateId.Wait();
                                                if (firstWorkItemServerElementUpdateInfo != null && firstWorkItemServerElementUpdateInfo.Count > 0)
                                                {
                                                    Dictionary<int, List<LinkInfo>> linkInfo = firstWorkItemServerElementUpdateInfo.ConvertWorkItemLinkUpdateIdInfoIntoLinkInfo();
                                                    if (firstWorkItemOfNextRev != null && linkInfo != null && linkInfo.Count > 0 && linkInfo.ContainsKey(firstWorkItemOfNextRev.Id))
                                                    {
                                                        firstWorkItemLinks = linkInfo[firstWorkItemOfNextRev.Id];
                                                    }
                                                }
                                            }
                                            if (revTaskInfoNextSecondWorkItemWithUpdateId != null)
                                            {
                                                revTaskInfoNextSecondWorkItemWithUpdateId.Wait();
                                                if (secondWorkItemServerElementUpdateInfo != null && secondWorkItemServerElementUpdateInfo.Count > 0)
                                                {
                                                    Dictionary<int, List<LinkInfo>> linkInfo = secondWorkItemServerElementUpdateInfo.ConvertWorkItemLinkUpdateIdInfoIntoLinkInfo();
                                                    if (secondWorkItemOfNextRev != null && linkInfo != null && linkInfo.Count > 0 && linkInfo.ContainsKey(secondWorkItemOfNextRev.Id))
                                                    {
                                                        secondWorkItemLinks = linkInfo[secondWorkItemOfNextRev.Id];
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (taskInfoNext != null && taskInfoNext.Result != null)
                                            {
                                                taskInfoNext.Result.TryGetValue(firstWorkItemInfo.WorkItemId, out firstWorkItemLinks);
                                            }

                                            if (firstWorkItemLinks == null)
                                            {
                                                firstWorkItemLinks = new List<LinkInfo>();
                                            }

                                            if (lstServerElementsOfSecondNextRev.Count > 0 && revTaskInfoNext != null && revTaskInfoNext.Result != null)
                                            {
                                                revTaskInfoNext.Result.TryGetValue(secondWorkItemOfNextRev.Id, out secondWorkItemLinks);
                                            }

                                            if (secondWorkItemLinks == null)
                                            {
                                                secondWorkItemLinks = new List<LinkInfo>();
                                            }
                                        }
                                    }

                                    // Fields are compared here too, so equal revisions can still
                                    // end as Change when a configured field or a counted link
                                    // differs.
                                    var resultStatus = CompareWorkitemPropertiesAndLinks(firstWorkItemOfNextRev, secondWorkItemOfNextRev, collectionName, collectionId, firstWorkItemLinks, secondWorkItemLinks, persistenceServer, isContextualComparison, true, allWorkItemIds);

                                    // In contextual mode with a status other than the enum's zero
                                    // value, resultStatus is not written to the row. The row stays
                                    // NoChange unless the link pass below sets Change.
                                    if (isContextualComparison && resultStatus != default(WorkItemComparisonResultEnum))
                                    {
                                        DebugLogger.LogInfo("BaselineComparer ExecuteBaselineComparisonToBaseLine : WokitemId " + secondWorkItemOfNextRev.Id + " No Chnage Detected");

                                        // Unlike the revision-differs branch, this pass reuses the
                                        // second-side links chosen above.
                                        LinkComparisonResultCollection linkComparisonResultCollection = wiComparer.CompareLinks(firstWorkItemLinks, secondWorkItemLinks, true, mutlipleLinkTypeList: null, baselineAllWorkItemIds: null);

                                        if (linkComparisonResultCollection != null && linkComparisonResultCollection.Count > 0)
                                        {
                                            DebugLogger.LogInfo("BaselineComparer ExecuteBaselineComparisonToBaseLine Links Count " + linkComparisonResultCollection.Count + " against WokitemId " + secondWorkItemOfNextRev.Id);
                                            foreach (LinkComparisonResult linkComparisonResult in linkComparisonResultCollection)
                                            {
                                                if (linkComparisonResult.LinkComparisonStatus != LinkComparisonResultEnum.None && allWorkItems.FindIndex(x => x.WorkItemId == linkComparisonResult.TargetLinkWorkItemId) > -1)
                                                {
                                                    if (types.FindIndex(x => x == linkComparisonResult.LinkTypeName) > -1)
                                                    {
                                                        wiResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Change;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            DebugLogger.LogInfo("BaselineComparer ExecuteBaselineComparisonToBaseLine : WokitemId " + secondWorkItemOfNextRev.Id + " linkComparisonResultCollection is null");
                                        }
                                    }
                                    else
                                    {
                                        // Outside the contextual path, the property and link
                                        // result replaces the NoChange status set above.
                                        wiResult.BaselineWorkItemComparisonStatus = resultStatus;
                                    }
                                }
                            }
                            // Every matched info adds exactly one row here, since the two branches
                            // cover every revision pair.
                            results.Add(wiResult);
                        }
                    }
                }

                // Stays 0 unless the cache holds a count or the union of ids is built below.
                int totalRecordsCount = 0;

                // The token is read from the current request's headers, so this method must run on
                // a request thread. HttpContext.Current is null elsewhere, and the call would then
                // end as Failed.
                string fieldHttpContext = System.Web.HttpContext.Current.Request.Headers["tokenkey"];
                // Cache keys combine the request's "tokenkey" header with both baseline
                // identifiers. Each caller and baseline pair therefore gets its own paging state,
                // and every entry written below expires after one day.
                string sessionkey = fieldHttpContext + "BaselineCompare:" + fbl + sbl;
                bool isSessionSet = RedisHelper.KeyExist(sessionkey);
                List<int> sessBaselineWorkItemSelected = null;
                // The second-only list and the merge flag are cached under their own keys, next to
                // the count key.
                string UpdateWorkItemInfoKey = fieldHttpContext + "BaselineCompare.UpdatedSecondWorkItemInfo:" + fbl + sbl;
                string commonWorkItemIdsKey = fieldHttpContext + "BaselineCompare.CommonWorkItems:" + fbl + sbl;
                bool isMerge = false;
                WorkItemInfoCollection collectionWorkitems = new WorkItemInfoCollection();
                if (isSessionSet)
                {
                    // The cached count is read whenever it exists, but any call that rebuilds the
                    // second-only list replaces it below.
                    totalRecordsCount = Convert.ToInt32(RedisHelper.LoadFromCache(sessionkey));
                }
                // After the first page has cached the second-only items and the merge flag, later
                // pages reuse them instead of rebuilding them. In that case totalRecordsCount
                // comes only from the session key read above.
                if (RedisHelper.KeyExist(UpdateWorkItemInfoKey))
                {
                    string workitemsjson = RedisHelper.LoadFromCache(UpdateWorkItemInfoKey);
                    if (!string.IsNullOrEmpty(workitemsjson))
                    {
                        collectionWorkitems = JsonConvert.DeserializeObject<WorkItemInfoCollection>(workitemsjson);
                    }
                    DebugLogger.LogDebug("load count: " + collectionWorkitems.Count);
                    // The merge flag is stored as text and converted back here.
                    isMerge = Convert.ToBoolean(RedisHelper.LoadFromCache(commonWorkItemIdsKey));
                }
                else
                {
                    // Filled with every first id and then every second id, duplicates included.
                    // The duplicates are removed before counting.
                    sessBaselineWorkItemSelected = new List<int>();

                    foreach (var item in firstWorkItemInfos)
                    {
                        sessBaselineWorkItemSelected.Add(item.WorkItemId);
                    }
                    List<int> between_result_workitems = new List<int>();
                    // A copy of the first ids, used to test whether each second item also exists
                    // in the first baseline.
                    between_result_workitems.AddRange(sessBaselineWorkItemSelected);
                    foreach (var item in secondWorkItemInfos)
                    {
                        if (sessBaselineWorkItemSelected != null)
                        {
                            sessBaselineWorkItemSelected.Add(item.WorkItemId);
                        }

                        // Find returns the matching id, or 0 when none matches, so the test relies
                        // on work item ids being positive. For example, with first ids {1, 2, 3},
                        // second item 2 sets the merge flag, and second item 4 goes to the
                        // second-only list.
                        if (between_result_workitems.Find(x => x == item.WorkItemId) > 0)
                        {
                            isMerge = true;
                        }
                        else
                        {
                            collectionWorkitems.Add(item);
                        }


                    }
                    DebugLogger.LogDebug("save count: " + collectionWorkitems.Count);
                    // Both entries expire after one day, after which the next call rebuilds them.
                    RedisHelper.SaveInCache(UpdateWorkItemInfoKey, JsonConvert.SerializeObject(collectionWorkitems), TimeSpan.FromDays(1));
                    RedisHelper.SaveInCache(commonWorkItemIdsKey, isMerge.ToString(), TimeSpan.FromDays(1));
                }
                // This is the distinct count of ids across both baselines and is set only on the
                // pass that builds the cache. For example, first ids {1,2,3} and second ids {2,4}
                // give 4.
                if (sessBaselineWorkItemSelected != null)
                {
                    sessBaselineWorkItemSelected = sessBaselineWorkItemSelected.Distinct().ToList();
                    totalRecordsCount = sessBaselineWorkItemSelected.Count;
                }


                // Removed rows are appended only when the compared rows leave this page short and
                // more records exist in total. For example, with pageSize 50, 20 compared rows and
                // 120 total records, up to 30 removed rows are added and the loop stops when the
                // page reaches 50.
                if (results.Count < pageSize && totalRecordsCount > pageSize || (results.Count < totalRecordsCount && results.Count < pageSize))
                {
                    WorkItemInfoCollection workItemCollection = new WorkItemInfoCollection();
                    // When the two baselines share ids, only the cached second-only items are
                    // listed as removed. Otherwise every second-baseline item is listed.
                    if (isMerge)
                    {
                        workItemCollection.AddRange(collectionWorkitems);
                    }
                    else
                    {
                        workItemCollection.AddRange(secondWorkItemInfos);
                    }
                    int index = 0;
                    // When firstIndex lies past every first-baseline item, the page starts inside
                    // the removed list. For example, with 100 first items and firstIndex 150, the
                    // removed rows start at position 50. Otherwise the removed rows start at 0.
                    if (firstIndex > firstWorkItemInfos.Count)
                    {
                        index = firstIndex - firstWorkItemInfos.Count;
                    }
                    for (; index < workItemCollection.Count; index++)
                    {
                        // A removed row puts the second baseline's id, title and type into the
                        // first columns and its revision into the second columns, with "-" for the
                        // first revision and update id.
                        var workItem = workItemCollection[index];
                        BaselineWorkItemComparisonResult wiResult = new BaselineWorkItemComparisonResult
                        {
                            FirstWorkItemId = workItem.WorkItemId,
                            FirstRevisionId = "-",
                            FirstWorkItemUpdateId = "-",
                            FirstWorkItemTitle = workItem.WorkItemTitle,
                            FirstWorkItemType = workItem.WorkItemType,
                            IsWorkItemUpdateIdExists = workItem.WorkItemUpdateId > 0,
                            SecondRevisionId = workItem.RevisionNumber.ToString(),
                            SecondWorkItemUpdateId = workItem.WorkItemUpdateId == 0 ? workItem.RevisionNumber.ToString() : workItem.WorkItemUpdateId.ToString(),
                            BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Removed
                        };
                        results.Add(wiResult);
                        // The page never exceeds pageSize. When the compared rows already fill it,
                        // the condition above skips this loop.
                        if (results.Count == pageSize)
                        {
                            break;
                        }
                    }
                }

                if (results != null)
                {
                    // results is never null here, so the call succeeds with whatever rows were
                    // built.
                    result = new OperationResult(OperationStatusTypes.Success, results);
                }

            }
            catch (Exception ex)
            {
                // The exception is logged in full before the Failed result is built.
                DebugLogger.LogError(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
                result.Message = ex.Message;
            }
            watch.Stop();
            // Only the minute and second components are logged, so a run of 1 hour 2 minutes 3
            // seconds logs as 2 minutes and 3 seconds.
            DebugLogger.LogDebug("Time taken to get BaselineComparer.ExecuteBaselineComparisonToBaseLine(): is: " + watch.Elapsed.Minutes + "Mins and " + watch.Elapsed.Seconds + "secs.");
            DebugLogger.LogInfo("BaselineComparer.ExecuteBaselineComparisonToBaseLine() End");
            return result;
        }

        /// <summary>
        /// The scan stops at the first item that has saved direct links. An empty or null
        /// collection gives false.
        /// </summary>
        public bool IsDirectLinksExistsInBaselineWorkItemInfos(WorkItemInfoCollection collection)
        {
            DebugLogger.LogEnd("BaselineService", "IsDirectLinksExistsInBaselineWorkItemInfos");
            // A null entry in the collection is skipped by the null-conditional chain, and an
            // entry with an empty link list does not count.
            bool result = false;
            WorkItemInfo workItemInfo = null;
            if (collection != null && collection.Count > 0)
            {
                for (int i = 0; i < collection.Count; i++)
                {
                    workItemInfo = collection[i];
                    if (workItemInfo?.WorkItemsDirectLinkInfo?.LinkInfos != null && workItemInfo.WorkItemsDirectLinkInfo.LinkInfos.Count > 0)
                    {
                        result = true;
                        break;
                    }
                }
            }
            DebugLogger.LogEnd("BaselineService", "IsDirectLinksExistsInBaselineWorkItemInfos");
            return result;
        }

        /// <summary>
        /// Comapre first and second baseline workitems.
        /// </summary>
        internal OperationResult ExecuteBaselineComparisonForReport(List<IServerElement> firstWorkItems,
            List<IServerElement> firstWorkItemsWithNextRev, List<IServerElement> secondWorkItems, List<IServerElement> secondWorkItemsWithNextRev,
            bool isSumarize,
            bool showAllWorkItems,
            IPersistenceServer persistenceServer,
            DateTime firstBaselineCreationTime, DateTime secondBaselineCreationTime, List<int> deletedWorkItemIds,
            Dictionary<string, IServerElementDefinition> definitionDict,
            Dictionary<string, Dictionary<string, WorkItemFieldsInfo>> wiFieldsTypeDict,
            WorkItemComparisionResultForRedis redisResult, ref int totalThreadCount,
            bool isContextualLinkComparison,
            bool isDirectLinksExistsInMetaFile,
            BaslinesCompositeModel baslinesCompositeModel
            )
        {
            // Runs the report comparison in chunked tasks. First-baseline items that have a
            // next-revision element are paired by id with their second-baseline counterpart and
            // compared in chunks. Second-baseline items left unmatched are compared afterwards in
            // their own chunks. deletedWorkItemIds shrinks for every item that reaches a chunk,
            // totalThreadCount comes back through ref, and the result carries the rows in chunk
            // order with that count.
            DebugLogger.LogStart("BaselineComparer", "ExecuteBaselineComparisonForReport");
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // All three dictionaries key elements by their id as a string and keep the first
                // element per id.
                Dictionary<string, IServerElement> secondWorkItemDict = new Dictionary<string, IServerElement>();
                Dictionary<string, IServerElement> firstwithNextWorkItemDict = new Dictionary<string, IServerElement>();
                Dictionary<string, IServerElement> secondwithNextWorkItemDict = new Dictionary<string, IServerElement>();


                // Rows are added after each pass, in chunk order.
                BaselineWorkItemComparisonResultCollection result2 = new BaselineWorkItemComparisonResultCollection();


                // In contextual mode this list is the union of ids from both baselines. Otherwise
                // it is empty, and the batch comparers receive it unchanged.
                List<int> baselineAllWorkItemIds = GetBaselineWorkItemIds(firstWorkItems, secondWorkItems, isContextualLinkComparison);

                // Maximum tasks that can run in parellel
                int maximumThreads = 20;
                int noWorkItems = NO_OF_WORKITEMS_IN_TASK;
                List<Task<BaselineWorkItemComparisonResultCollection>> consolidatedResult = new List<Task<BaselineWorkItemComparisonResultCollection>>();
                List<IServerElement[]> chunks = new List<IServerElement[]>();
                IServerElement firstWorkItemOfNextRev = null;
                // These two variables are reused across items. TryGetValue resets
                // secondWorkItemOfNextRev to null for a missing id, so a value from an earlier
                // item never carries over.
                IServerElement secondWorkItemOfNextRev = null;
                for (int x = 0; x < secondWorkItems.Count; x++)
                {
                    if (secondWorkItems[x] is IServerElement secondElem)
                    {

                        string key = secondElem.Id.ToString();
                        if (!secondWorkItemDict.ContainsKey(key))
                        {
                            secondWorkItemDict.Add(key, secondElem);
                        }

                    }
                }
                for (int x = 0; x < firstWorkItemsWithNextRev.Count; x++)
                {
                    if (firstWorkItemsWithNextRev[x] is IServerElement firstElem)
                    {

                        string key = firstElem.Id.ToString();
                        if (!firstwithNextWorkItemDict.ContainsKey(key))
                        {
                            firstwithNextWorkItemDict.Add(key, firstElem);
                        }
                    }
                }

                for (int x = 0; x < secondWorkItemsWithNextRev.Count; x++)
                {
                    if (secondWorkItemsWithNextRev[x] is IServerElement secondElem)
                    {
                        string key = secondElem.Id.ToString();

                        if (!secondwithNextWorkItemDict.ContainsKey(key))
                        {
                            secondwithNextWorkItemDict.Add(key, secondElem);
                        }
                    }
                }

                var item = 0;
                while (item < firstWorkItems.Count)
                {
                    // The first-baseline items are split into chunks of NO_OF_WORKITEMS_IN_TASK.
                    // For example, 250 items give chunks of 100, 100 and 50, which means three
                    // tasks.
                    chunks.Add(firstWorkItems
                       .GetRange(item, Math.Min(noWorkItems, firstWorkItems.Count - item))
                       .ToArray());

                    item += noWorkItems;
                }

                // Chunk numbers start at 1 and name each chunk's cache slot.
                int counter = 1;
                // totalThreadCount is reported back through ref and grows below when second-only
                // items need their own chunks.
                totalThreadCount = chunks.Count;
                for (int chunk = 0; chunk < chunks.Count; chunk++)
                {
                    List<Tuple<IServerElement, IServerElement>> fwiAndRevChunkList = new List<Tuple<IServerElement, IServerElement>>();
                    List<Tuple<IServerElement, IServerElement>> swiAndRevChunkList = new List<Tuple<IServerElement, IServerElement>>();
                    // A failure while preparing a chunk is logged and that chunk gets no task.
                    // counter still advances, so later chunk numbers stay aligned with their
                    // position.
                    try
                    {
                        var enumerable = chunks[chunk].ToList();
                        // Each chunk gets its own result holder, so tasks never write into a
                        // shared holder. The null checks cover a holder created without its
                        // dictionaries.
                        var currentResult = new WorkItemComparisionResultForRedis();
                        if (currentResult.WorkItemComparisionResultCollection == null)
                        {
                            currentResult.WorkItemComparisionResultCollection = new Dictionary<string, BaselineWorkItemComparisonResult>();
                        }
                        if (currentResult.DeletedWorkItemComparisionResultCollection == null)
                        {
                            currentResult.DeletedWorkItemComparisionResultCollection = new Dictionary<string, BaselineWorkItemComparisonResult>();
                        }
                        // ThreadCount on the holder is the chunk number that the task later passes
                        // with each saved row.
                        currentResult.ThreadCount = counter;

                        // Each chunk's slot is registered in the shared cache before its task
                        // runs, so progress can be tracked for every chunk.
                        BalCommonUtility.SaveWorkItemComparisionModelToRedis(redisResult, null, accessToken, userInterfaceReportGenerationId, counter, false);

                        for (int fwiIndex = 0; fwiIndex < enumerable.Count(); fwiIndex++)
                        {
                            IServerElement fWI = enumerable.ElementAt(fwiIndex);
                            if (fWI != null)
                            {
                                IServerElement sWI;
                                try
                                {
                                    string fwiId = fWI.Id.ToString();
                                    // A first item with no next-revision element throws
                                    // KeyNotFoundException here. The catch skips that item, so it
                                    // is neither compared nor taken out of deletedWorkItemIds.
                                    firstWorkItemOfNextRev = firstwithNextWorkItemDict[fwiId];

                                    // deletedWorkItemIds is modified here, before any task is
                                    // started, so the tasks only see the list after these
                                    // removals.
                                    deletedWorkItemIds.Remove(fWI.Id);
                                    fwiAndRevChunkList.Add(new Tuple<IServerElement, IServerElement>(fWI, firstWorkItemOfNextRev));
                                }
                                catch
                                {
                                    continue;
                                }
                                sWI = null;
                                string key = fWI.Id.ToString();
                                if (secondWorkItemDict.ContainsKey(key))
                                {
                                    sWI = secondWorkItemDict[key];
                                    secondwithNextWorkItemDict.TryGetValue(key, out secondWorkItemOfNextRev);

                                    // Matched ids are removed, so whatever is left after this loop
                                    // is the set of items found only in the second baseline.
                                    secondWorkItemDict.Remove(key);

                                    // sWI.Id equals fWI.Id here, since the match was made by id.
                                    deletedWorkItemIds.Remove(sWI.Id);
                                    // The second element is paired with its next-revision element
                                    // at the same position as the first-side tuple.
                                    swiAndRevChunkList.Add(new Tuple<IServerElement, IServerElement>(sWI, secondWorkItemOfNextRev));

                                }
                                else
                                {
                                    // A null entry keeps swiAndRevChunkList aligned by index with
                                    // fwiAndRevChunkList. The batch comparer reads both lists by
                                    // the same position.
                                    swiAndRevChunkList.Add(null);
                                }
                            }
                        }
                        // The task is only created here. RunTaskPool below starts the tasks with
                        // at most maximumThreads running at once.
                        var task = new Task<BaselineWorkItemComparisonResultCollection>(() => CompareWorkItemsinBatchAsync(fwiAndRevChunkList, swiAndRevChunkList, isSumarize, showAllWorkItems, persistenceServer, firstBaselineCreationTime, secondBaselineCreationTime, definitionDict, wiFieldsTypeDict, currentResult, counter, isContextualLinkComparison, baselineAllWorkItemIds, isDirectLinksExistsInMetaFile, baslinesCompositeModel, deletedWorkItemIds));
                        consolidatedResult.Add(task);
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                    counter++;
                }
                CommonUtility.RunTaskPool(consolidatedResult, maximumThreads).Wait();
                // Results are added in chunk order, whatever order the tasks finished in.
                for (int i = 0; i < consolidatedResult.Count; i++)
                {
                    // A faulted task throws on Wait, and the outer catch then returns Failed.
                    // Result is read only after a successful wait.
                    consolidatedResult[i].Wait();
                    BaselineWorkItemComparisonResultCollection workitemResultTemp = consolidatedResult[i].Result;
                    result2.AddRange(workitemResultTemp);
                }

                // Any ids still in the dictionary were never matched by a first-baseline item.
                if (secondWorkItemDict.Count > 0)
                {
                    // The task list is cleared so that the second pass collects only its own
                    // tasks.
                    consolidatedResult.Clear();
                    List<IServerElement[]> remainingChunks = new List<IServerElement[]>();
                    List<IServerElement> secondElementsList = new List<IServerElement>();
                    // ElementAt walks the dictionary from the start for each index, so copying
                    // costs the square of the remaining count.
                    for (int i = 0; i < secondWorkItemDict.Count; i++)
                    {
                        secondElementsList.Add(secondWorkItemDict.ElementAt(i).Value);
                    }
                    var secIter = 0;
                    while (secIter < secondWorkItemDict.Count)
                    {
                        remainingChunks.Add(secondElementsList
                           .GetRange(secIter, Math.Min(noWorkItems, secondElementsList.Count - secIter))
                           .ToArray());

                        secIter += noWorkItems;
                    }

                    // Chunk numbers for the second pass continue after the first pass. For
                    // example, 3 first chunks and 2 remaining chunks give numbers 4 and 5 and a
                    // total of 5.
                    int threadCounter = totalThreadCount + 1;
                    totalThreadCount = totalThreadCount + remainingChunks.Count;
                    for (int chunk = 0; chunk < remainingChunks.Count; chunk++)
                    {
                        List<Tuple<IServerElement, IServerElement>> swiAndRevRemainingChunkList = new List<Tuple<IServerElement, IServerElement>>();

                        IServerElement[] enumerableRemaining = remainingChunks[chunk];

                        // As in the first pass, each remaining chunk gets its own result holder,
                        // registered in the cache before its task runs.
                        var currentResult = new WorkItemComparisionResultForRedis();

                        if (currentResult.WorkItemComparisionResultCollection == null)
                        {
                            currentResult.WorkItemComparisionResultCollection = new Dictionary<string, BaselineWorkItemComparisonResult>();
                        }
                        if (currentResult.DeletedWorkItemComparisionResultCollection == null)
                        {
                            currentResult.DeletedWorkItemComparisionResultCollection = new Dictionary<string, BaselineWorkItemComparisonResult>();
                        }
                        currentResult.ThreadCount = threadCounter;

                        BalCommonUtility.SaveWorkItemComparisionModelToRedis(redisResult, null, accessToken, userInterfaceReportGenerationId, threadCounter, false);

                        for (int sweI = 0; sweI < enumerableRemaining.Length; sweI++)
                        {
                            IServerElement sWI = enumerableRemaining[sweI];
                            try
                            {
                                // A second-only item with no next-revision element is skipped
                                // silently by the empty catch.
                                secondWorkItemOfNextRev = secondwithNextWorkItemDict[sWI.Id.ToString()];

                                // Each second-only item that has a next-revision element is
                                // removed from deletedWorkItemIds before any second-pass task
                                // starts.
                                deletedWorkItemIds.Remove(sWI.Id);
                                swiAndRevRemainingChunkList.Add(new Tuple<IServerElement, IServerElement>(sWI, secondWorkItemOfNextRev));

                            }
                            catch
                            {

                            }
                        }
                        // Second-only items are passed as the first list with a null second list.
                        // The batch comparer then takes its IsRemoved branch, and no composite
                        // model is passed, so no link lookup by update id is made.
                        var task = new Task<BaselineWorkItemComparisonResultCollection>(() => CompareWorkItemsinBatchAsync(swiAndRevRemainingChunkList, null, isSumarize, showAllWorkItems, persistenceServer, firstBaselineCreationTime, secondBaselineCreationTime, definitionDict, wiFieldsTypeDict, currentResult, threadCounter, isContextualLinkComparison, baselineAllWorkItemIds, isDirectLinksExistsInMetaFile, baslinesCompositeModel: null, deletedWorkItemIds));
                        consolidatedResult.Add(task);

                        threadCounter++;
                    }

                    // The second pass uses the same concurrency limit as the first.
                    CommonUtility.RunTaskPool(consolidatedResult, maximumThreads).Wait();
                    for (int i = 0; i < consolidatedResult.Count; i++)
                    {
                        consolidatedResult[i].Wait();
                        BaselineWorkItemComparisonResultCollection workitemResultTemp = consolidatedResult[i].Result;
                        result2.AddRange(workitemResultTemp);
                    }
                }

                // totalThreadCount is passed with the rows, so the result carries the chunk count
                // of both passes.
                result = new OperationResult(OperationStatusTypes.Success, result2, totalThreadCount);

            }
            catch (Exception ex)
            {
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
                result.Message = ex.Message;
            }
            DebugLogger.LogEnd("BaselineComparer", "ExecuteBaselineComparisonForReport");
            return result;
        }


        /// <summary>
        /// The union drops duplicates. Outside contextual mode an empty list is returned, even when
        /// both inputs have items.
        /// </summary>
        private List<int> GetBaselineWorkItemIds(List<IServerElement> firstWorkItems, List<IServerElement> secondWorkItems, bool isContextualLinkComparison)
        {
            DebugLogger.LogStart("BaselineComparer", "GetBaselineWorkItemIds");
            List<int> firstBaselineWorkItemIds = new List<int>();
            List<int> secondBaselineWorkItemIds = new List<int>();
            List<int> allBaselineWorkItemIds = new List<int>();

            if (isContextualLinkComparison)
            {
                if (firstWorkItems != null && firstWorkItems.Count > 0)
                {
                    foreach (var item in firstWorkItems)
                    {
                        firstBaselineWorkItemIds.Add(item.Id);
                    }
                }
                if (secondWorkItems != null && secondWorkItems.Count > 0)
                {
                    foreach (var item in secondWorkItems)
                    {
                        secondBaselineWorkItemIds.Add(item.Id);
                    }
                }

                // Union keeps first-seen order and drops repeats. For example, first ids {5, 3}
                // and second ids {3, 8} give [5, 3, 8].
                allBaselineWorkItemIds = firstBaselineWorkItemIds.Union(secondBaselineWorkItemIds).ToList();
            }

            DebugLogger.LogEnd("BaselineComparer", "GetBaselineWorkItemIds");
            return allBaselineWorkItemIds;
        }

        /// <summary>
        /// Each call builds its own result collection and comparers. The shared inputs it receives
        /// are only read, apart from the cache writes.
        /// </summary>
        private BaselineWorkItemComparisonResultCollection CompareWorkItemsinBatchAsync(List<Tuple<IServerElement, IServerElement>> fwiAndRevChunkList, List<Tuple<IServerElement, IServerElement>> swiAndRevChunkList, bool isSumarize,
                        bool showAllWorkItems,
                        IPersistenceServer persistenceServer,
                        DateTime firstBaselineCreationTime, DateTime secondBaselineCreationTime,
                        Dictionary<string, IServerElementDefinition> definitionDict,
                        Dictionary<string, Dictionary<string, WorkItemFieldsInfo>> wiFieldsTypeDict,
                        WorkItemComparisionResultForRedis redisResult, int chunkNumber, bool isContextualLinkComparison,
                        List<int> baselineAllWorkItemIds,
                        bool isDirectLinksExistsInMetaFile = false,
                        BaslinesCompositeModel baslinesCompositeModel = null, List<int> deletedWorkItemIds = null)
        {
            // Compares one chunk item by item. Link sources are prepared once for the chunk:
            // either saved direct links from the composite model, or one batched update-id lookup
            // covering both baselines and this chunk's next revisions. Each item then takes the
            // deleted branch when no second element is paired, a swapped or forward comparison
            // when one is, or the removed branch when no second list was passed. Every non-null
            // row is saved to the cache under this chunk's number.
            DebugLogger.LogStart("BaselineComparer", "CompareWorkItemsinBatchAsync");
            BaselineWorkItemComparisonResultCollection wiResultCollection = new BaselineWorkItemComparisonResultCollection();


            // Both dictionaries stay null unless direct links exist in the metadata and a
            // composite model was passed.
            Dictionary<int, List<LinkInfo>> firstWorkItemfirstBaselineLinkAttributeCollectionDict = null;
            Dictionary<int, List<LinkInfo>> secondWorkItemfirstBaselineLinkAttributeCollectionDict = null;
            // Stays empty unless the batched lookup runs, in which case items find no update-id
            // links.
            List<WorkItemUpdateIdCollection> firstGetWorkItemUpdateIdInfo = new List<WorkItemUpdateIdCollection>();
            List<Tuple<int, int>> firstAndSecondWorkItemUpdateIds = new List<Tuple<int, int>>();
            // The second pass passes no composite model, so its items get no prepared link
            // sources.
            if (baslinesCompositeModel != null)
            {
                // With direct links stored in the metadata, both dictionaries are keyed by the
                // first-side element ids of this chunk. The second baseline's links are therefore
                // found only for ids that also occur in the first side.
                if (isDirectLinksExistsInMetaFile)
                {
                    firstWorkItemfirstBaselineLinkAttributeCollectionDict = this.GenerateWorkItemLinkInfo(fwiAndRevChunkList, baslinesCompositeModel.FirstWorkItemInfosCollection);
                    if (baslinesCompositeModel.SecondWorkItemInfosCollection != null && baslinesCompositeModel.SecondWorkItemInfosCollection.Count > 0)
                    {
                        secondWorkItemfirstBaselineLinkAttributeCollectionDict = this.GenerateWorkItemLinkInfo(fwiAndRevChunkList, baslinesCompositeModel.SecondWorkItemInfosCollection);
                    }
                }
                else
                {
                    // Otherwise all update ids of both baselines, plus the next-revision update
                    // ids of this chunk, go into one batched lookup.
                    if (baslinesCompositeModel.FirstWorkItemInfosCollection != null && baslinesCompositeModel.FirstWorkItemInfosCollection.Count > 0)
                    {
                        foreach (var firstWorkitem in baslinesCompositeModel.FirstWorkItemInfosCollection)
                        {
                            // Every info is added, including those with update id 0.
                            firstAndSecondWorkItemUpdateIds.Add(new Tuple<int, int>(firstWorkitem.WorkItemId, firstWorkitem.WorkItemUpdateId));
                        }
                    }
                    if (baslinesCompositeModel.SecondWorkItemInfosCollection != null && baslinesCompositeModel.SecondWorkItemInfosCollection.Count > 0)
                    {
                        foreach (var firstWorkitem in baslinesCompositeModel.SecondWorkItemInfosCollection)
                        {
                            firstAndSecondWorkItemUpdateIds.Add(new Tuple<int, int>(firstWorkitem.WorkItemId, firstWorkitem.WorkItemUpdateId));
                        }
                    }

                    // Next-revision elements contribute their current update ids, so the lookup
                    // also returns current link sets.
                    foreach (Tuple<IServerElement, IServerElement> firstWorkItem in fwiAndRevChunkList)
                    {
                        if (firstWorkItem != null && firstWorkItem.Item2 != null)
                        {
                            firstAndSecondWorkItemUpdateIds.Add(new Tuple<int, int>(firstWorkItem.Item2.Id, firstWorkItem.Item2.UpdateId));
                        }
                    }

                    if (swiAndRevChunkList != null)
                    {
                        foreach (Tuple<IServerElement, IServerElement> secondWorkItem in swiAndRevChunkList)
                        {
                            if (secondWorkItem != null && secondWorkItem.Item2 != null)
                            {
                                firstAndSecondWorkItemUpdateIds.Add(new Tuple<int, int>(secondWorkItem.Item2.Id, secondWorkItem.Item2.UpdateId));
                            }
                        }
                    }

                    if (firstAndSecondWorkItemUpdateIds.Count > 0)
                    {

                        // Value equality on tuples drops repeats. For example, the pair (10, 3)
                        // present in both baselines is requested once.
                        firstAndSecondWorkItemUpdateIds = firstAndSecondWorkItemUpdateIds.Distinct().ToList();
                        // Deleted items are dropped from the lookup, so no links are requested for
                        // ids that no longer exist.
                        firstAndSecondWorkItemUpdateIds.RemoveAll(tuple => deletedWorkItemIds != null && deletedWorkItemIds.Contains(tuple.Item1));

                        // One server call covers the whole chunk. Items later pick their entries
                        // from the returned list by id and update id.
                        firstGetWorkItemUpdateIdInfo = persistenceServer.ServerElements.GetWorkItemLinksByUpdateId(firstAndSecondWorkItemUpdateIds);


                    }
                }
            }
            int firstworkItemsLength = fwiAndRevChunkList.Count;

            for (int index = 0; index < firstworkItemsLength; index++)
            {
                IServerElement fWI = fwiAndRevChunkList[index].Item1;
                BaselineWorkItemComparisonResult wiResult;
                WorkItemComparer workItemComparer;
                IServerElementDefinition fWIObjDef;

                // First server element of next revision
                IServerElement fWI_NextRev = fwiAndRevChunkList[index].Item2;
                IServerElement sWI = null;
                IServerElement sWI_NextRev = null;

                // Direct-link lists start empty, so the comparer always receives a list. Update-id
                // lists start null and are set on the comparer only when found.
                List<LinkInfo> fWI_DirectLinkInfoCollection = new List<LinkInfo>();
                List<LinkInfo> sWI_DirectLinkInfoCollection = new List<LinkInfo>();
                List<LinkInfo> fWI_LinkInfoCollection = null;
                List<LinkInfo> sWI_LinkInfoCollection = null;

                WorkItemInfo firstWorkItemInfo = null;
                WorkItemInfo secondWorkItemInfo = null;
                // firstWorkItemInfo stays null without a composite model, and then no update-id
                // entry can match the first side.
                if (baslinesCompositeModel != null && baslinesCompositeModel.FirstWorkItemInfosCollection != null)
                {
                    WorkItemInfo chWorkItemInfo = baslinesCompositeModel.FirstWorkItemInfosCollection.Find(x => x.WorkItemId == fWI.Id);
                    if (chWorkItemInfo != null)
                    {
                        firstWorkItemInfo = chWorkItemInfo;
                    }
                }

                if (swiAndRevChunkList != null)
                {
                    // ElementAtOrDefault returns null both for positions past the end and for the
                    // placeholder entries added for unmatched items.
                    if (swiAndRevChunkList.ElementAtOrDefault(index) != null)
                    {
                        // The shared position pairs this second element with the first element at
                        // the same index.
                        sWI = swiAndRevChunkList[index].Item1;
                        sWI_NextRev = swiAndRevChunkList[index].Item2;
                    }

                    if (baslinesCompositeModel != null && baslinesCompositeModel.SecondWorkItemInfosCollection != null && sWI != null)
                    {
                        WorkItemInfo chWorkItemInfo = baslinesCompositeModel.SecondWorkItemInfosCollection.Find(x => x.WorkItemId == sWI.Id);
                        if (chWorkItemInfo != null)
                        {
                            secondWorkItemInfo = chWorkItemInfo;
                        }
                    }

                    if (isDirectLinksExistsInMetaFile)
                    {
                        if (fWI != null && firstWorkItemfirstBaselineLinkAttributeCollectionDict != null && firstWorkItemfirstBaselineLinkAttributeCollectionDict.Count > 0 && firstWorkItemfirstBaselineLinkAttributeCollectionDict.ContainsKey(fWI.Id))
                        {
                            fWI_DirectLinkInfoCollection = firstWorkItemfirstBaselineLinkAttributeCollectionDict[fWI.Id];
                        }

                        // sWI has the same id as fWI because pairs are matched by id, so the
                        // dictionary built from first-side ids serves the second side too.
                        if (sWI != null && secondWorkItemfirstBaselineLinkAttributeCollectionDict != null && secondWorkItemfirstBaselineLinkAttributeCollectionDict.Count > 0 && secondWorkItemfirstBaselineLinkAttributeCollectionDict.ContainsKey(sWI.Id))
                        {
                            sWI_DirectLinkInfoCollection = secondWorkItemfirstBaselineLinkAttributeCollectionDict[sWI.Id];
                        }
                    }
                    else if (fWI.UpdateId > 0)
                    {
                        if (firstGetWorkItemUpdateIdInfo != null && firstGetWorkItemUpdateIdInfo.Count > 0)
                        {
                            // The first-side link set is the entry whose update id matches the one
                            // recorded in the first baseline's info. Without that info nothing
                            // matches, and the links stay unset.
                            WorkItemUpdateIdCollection firstGetWorkitemUpdateId = firstGetWorkItemUpdateIdInfo.Find(x => firstWorkItemInfo != null && x.WorkItemId == fWI.Id && x.WorkItemUpdateId == firstWorkItemInfo.WorkItemUpdateId);
                            List<WorkItemUpdateIdCollection> masterFirstWorkItemServerElementUpdateInfo = new List<WorkItemUpdateIdCollection>();
                            if (firstGetWorkitemUpdateId != null)
                            {
                                masterFirstWorkItemServerElementUpdateInfo.Add(firstGetWorkitemUpdateId);
                            }

                            Dictionary<int, List<LinkInfo>> linkInfo = masterFirstWorkItemServerElementUpdateInfo.ConvertWorkItemLinkUpdateIdInfoIntoLinkInfo();
                            if (fWI != null && linkInfo != null && linkInfo.Count > 0 && linkInfo.ContainsKey(fWI.Id))
                            {
                                if (fWI_LinkInfoCollection == null)
                                {
                                    fWI_LinkInfoCollection = new List<LinkInfo>();
                                }
                                fWI_LinkInfoCollection = linkInfo[fWI.Id];
                            }
                        }

                        if (firstGetWorkItemUpdateIdInfo != null && firstGetWorkItemUpdateIdInfo.Count > 0)
                        {
                            int secondWorkItemUpdateId = 0;

                            // With no second-baseline info, the first item's next-revision update
                            // id is used, which fits comparing against current data. An update id
                            // of 0 finds no links.
                            if (secondWorkItemInfo == null)
                            {
                                if (fWI_NextRev != null && fWI_NextRev.UpdateId > 0)
                                {
                                    secondWorkItemUpdateId = fWI_NextRev.UpdateId;
                                }
                            }
                            else
                            {
                                secondWorkItemUpdateId = secondWorkItemInfo.WorkItemUpdateId;
                            }

                            // For example, with no second-baseline info and a first next-revision
                            // update id of 31, the lookup takes the entry for the second item's id
                            // with update id 31.
                            WorkItemUpdateIdCollection secondGetWorkitemUpdateId = firstGetWorkItemUpdateIdInfo.Find(x => sWI != null && secondWorkItemUpdateId > 0 && x.WorkItemId == sWI.Id && x.WorkItemUpdateId == secondWorkItemUpdateId);
                            List<WorkItemUpdateIdCollection> masterSecondWorkItemServerElementUpdateInfo = new List<WorkItemUpdateIdCollection>();
                            if (secondGetWorkitemUpdateId != null)
                            {
                                masterSecondWorkItemServerElementUpdateInfo.Add(secondGetWorkitemUpdateId);
                            }
                            Dictionary<int, List<LinkInfo>> linkInfo = masterSecondWorkItemServerElementUpdateInfo.ConvertWorkItemLinkUpdateIdInfoIntoLinkInfo();
                            if (sWI != null && linkInfo != null && linkInfo.Count > 0 && linkInfo.ContainsKey(sWI.Id))
                            {
                                if (sWI_LinkInfoCollection == null)
                                {
                                    sWI_LinkInfoCollection = new List<LinkInfo>();
                                }
                                sWI_LinkInfoCollection = linkInfo[sWI.Id];
                            }
                        }
                    }

                    if (sWI == null) //Deleted case
                    {
                        // Deleted rows configure the comparer with the first element's definition
                        // on both sides and a fixed link time rule.
                        workItemComparer = new WorkItemComparer(persistenceServer);
                        {
                            workItemComparer.WorkItemComparerParams.FirstWorkItem = fWI;
                            workItemComparer.WorkItemComparerParams.FirstWorkItemOfNextRev = fWI_NextRev;
                            workItemComparer.WorkItemComparerParams.SecondWorkItem = sWI;
                            workItemComparer.WorkItemComparerParams.SecondWorkItemOfNextRev = sWI_NextRev;
                            workItemComparer.WorkItemComparerParams.FirstBaselineCreationTime = firstBaselineCreationTime;
                            workItemComparer.WorkItemComparerParams.SecondBaselineCreationTime = secondBaselineCreationTime;
                            // A second creation time of DateTime.MaxValue means the comparison is
                            // against current data, not a second snapshot.
                            workItemComparer.WorkItemComparerParams.ComparingWithCurrentVersion = (secondBaselineCreationTime == DateTime.MaxValue) ? true : false;
                            workItemComparer.WorkItemComparerParams.IsDirectLinksExists = isDirectLinksExistsInMetaFile;
                            workItemComparer.WorkItemComparerParams.FirstWorkItemDirectLinkInfoCollection = fWI_DirectLinkInfoCollection;
                            if (fWI_LinkInfoCollection != null)
                            {
                                workItemComparer.WorkItemComparerParams.FirstWorkItemLinkInfoCollection = fWI_LinkInfoCollection;
                            }
                            if (sWI_LinkInfoCollection != null)
                            {
                                workItemComparer.WorkItemComparerParams.SecondWorkItemLinkInfoCollection = sWI_LinkInfoCollection;
                            }
                            // Definitions come from the prefetched dictionary when the type is
                            // there. Otherwise each item triggers a server call.
                            fWIObjDef = definitionDict.ContainsKey(fWI.Type) ? definitionDict[fWI.Type] : persistenceServer.ServerElements.GetDefinition(fWI.Type);
                            workItemComparer.WorkItemComparerParams.FirstWorkItemDef = fWIObjDef;
                            workItemComparer.WorkItemComparerParams.SecondWorkItemDef = fWIObjDef;
                            workItemComparer.WorkItemComparerParams.IsSummarize = isSumarize;
                            workItemComparer.WorkItemComparerParams.ShowAllWorkItems = showAllWorkItems;
                            workItemComparer.WorkItemComparerParams.MatchLinkTimeToFileCreationTime = MatchLinkTimeToFileCreationTime.BothFirstAndSecondAreEqual;

                            workItemComparer.WorkItemComparerParams.FirstWorkItemInfo = firstWorkItemInfo;
                            workItemComparer.WorkItemComparerParams.SecondWorkItemInfo = secondWorkItemInfo;

                            // The comparer returns its row in Tag. A null Tag adds no row and
                            // saves nothing.
                            wiResult = (BaselineWorkItemComparisonResult)workItemComparer.ExecuteWorkItemComparisonForReport(wiFieldsTypeDict, isContextualLinkComparison, baselineAllWorkItemIds).Tag;
                            if (wiResult != null)
                            {
                                // Deleted rows are added whatever the summarise and show-all flags
                                // say.
                                wiResultCollection.Add(wiResult);

                                // redisResult here is the chunk's own holder, whose ThreadCount is
                                // the chunk number.
                                BalCommonUtility.SaveWorkItemComparisionModelToRedis(redisResult, wiResult, accessToken, userInterfaceReportGenerationId, redisResult.ThreadCount, false);

                            }
                        }
                    }

                    else
                    {
                        int firstRevisionNumber = fWI.Revision;
                        int secondRevisionNumber = sWI.Revision;

                        if (isDirectLinksExistsInMetaFile)
                        {
                            if (sWI != null && secondWorkItemfirstBaselineLinkAttributeCollectionDict != null && secondWorkItemfirstBaselineLinkAttributeCollectionDict.Count > 0 && secondWorkItemfirstBaselineLinkAttributeCollectionDict.ContainsKey(sWI.Id))
                            {
                                sWI_DirectLinkInfoCollection = secondWorkItemfirstBaselineLinkAttributeCollectionDict[sWI.Id];
                            }
                        }

                        // When the first revision is the later one, both sides are swapped so the
                        // comparer always moves forward. IsOpposite records the swap for the
                        // caller.
                        if (firstRevisionNumber > secondRevisionNumber) // For backdated change, swap args and set propertes
                        {
                            // The swapped comparer puts the second element, its next revision, its
                            // creation time and its info on the first side, and the first
                            // element's values on the second side.
                            workItemComparer = new WorkItemComparer(persistenceServer);
                            {
                                workItemComparer.WorkItemComparerParams.FirstWorkItem = sWI;
                                workItemComparer.WorkItemComparerParams.FirstWorkItemOfNextRev = sWI_NextRev;
                                workItemComparer.WorkItemComparerParams.SecondWorkItem = fWI;
                                workItemComparer.WorkItemComparerParams.SecondWorkItemOfNextRev = fWI_NextRev;

                                workItemComparer.WorkItemComparerParams.FirstBaselineCreationTime = secondBaselineCreationTime;
                                workItemComparer.WorkItemComparerParams.SecondBaselineCreationTime = firstBaselineCreationTime;
                                // The current-data check uses the unswapped second creation time,
                                // so a swap does not change it.
                                bool comparingWithCurrentVersion = (secondBaselineCreationTime == DateTime.MaxValue);

                                workItemComparer.WorkItemComparerParams.IsDirectLinksExists = isDirectLinksExistsInMetaFile;
                                // Only one direct-link list is set here, and after the swap it is
                                // the second element's.
                                workItemComparer.WorkItemComparerParams.FirstWorkItemDirectLinkInfoCollection = sWI_DirectLinkInfoCollection;
                                if (sWI_LinkInfoCollection != null)
                                {
                                    workItemComparer.WorkItemComparerParams.FirstWorkItemLinkInfoCollection = sWI_LinkInfoCollection;
                                }
                                if (fWI_LinkInfoCollection != null)
                                {
                                    workItemComparer.WorkItemComparerParams.SecondWorkItemLinkInfoCollection = fWI_LinkInfoCollection;
                                }
                                workItemComparer.WorkItemComparerParams.ComparingWithCurrentVersion = comparingWithCurrentVersion;
                                workItemComparer.WorkItemComparerParams.IsSummarize = isSumarize;
                                workItemComparer.WorkItemComparerParams.ShowAllWorkItems = showAllWorkItems;

                                // The second definition reuses the first when both items share a
                                // type, which avoids a second lookup.
                                IServerElementDefinition fWISObjDef = definitionDict.ContainsKey(sWI.Type) ? definitionDict[sWI.Type] : persistenceServer.ServerElements.GetDefinition(sWI.Type);

                                workItemComparer.WorkItemComparerParams.FirstWorkItemDef = fWISObjDef;
                                workItemComparer.WorkItemComparerParams.SecondWorkItemDef = (fWI.Type == sWI.Type) ? fWISObjDef : (definitionDict.ContainsKey(fWI.Type) ? definitionDict[fWI.Type] : persistenceServer.ServerElements.GetDefinition(fWI.Type));
                                // When comparing against current data, the swapped case leaves the
                                // link time rule at the comparer's default.
                                if (comparingWithCurrentVersion == false)
                                {
                                    workItemComparer.WorkItemComparerParams.MatchLinkTimeToFileCreationTime = MatchLinkTimeToFileCreationTime.BothFirstAndSecondAreEqual;
                                }

                                workItemComparer.WorkItemComparerParams.FirstWorkItemInfo = secondWorkItemInfo;
                                workItemComparer.WorkItemComparerParams.SecondWorkItemInfo = firstWorkItemInfo;

                                wiResult = (BaselineWorkItemComparisonResult)workItemComparer.ExecuteWorkItemComparisonForReport(wiFieldsTypeDict, isContextualLinkComparison, baselineAllWorkItemIds).Tag;

                                if (wiResult != null)
                                {
                                    wiResult.IsOpposite = true;
                                    // When summarising or not showing all items, only changed rows
                                    // are returned. Every row is still written to the cache.
                                    if (isSumarize || (!isSumarize && !showAllWorkItems))
                                    {
                                        // The condition equals isSumarize || !showAllWorkItems.
                                        // For example, isSumarize false with showAllWorkItems true
                                        // adds every row, while isSumarize false with
                                        // showAllWorkItems false keeps only changed rows.
                                        if (wiResult.BaselineWorkItemComparisonStatus != WorkItemComparisonResultEnum.NoChange)
                                        {
                                            wiResultCollection.Add(wiResult);
                                        }
                                    }
                                    else
                                    {
                                        wiResultCollection.Add(wiResult);
                                    }
                                    BalCommonUtility.SaveWorkItemComparisionModelToRedis(redisResult, wiResult, accessToken, userInterfaceReportGenerationId, redisResult.ThreadCount, false);


                                }
                            }
                        }
                        else
                        {
                            // The forward comparer keeps the original sides and also passes the
                            // first element's revision and update id.
                            workItemComparer = new WorkItemComparer(persistenceServer);
                            {
                                workItemComparer.WorkItemComparerParams.FirstWorkItem = fWI;
                                workItemComparer.WorkItemComparerParams.SecondWorkItem = sWI;

                                workItemComparer.WorkItemComparerParams.FirstBaselineCreationTime = firstBaselineCreationTime;
                                workItemComparer.WorkItemComparerParams.SecondBaselineCreationTime = secondBaselineCreationTime;
                                workItemComparer.WorkItemComparerParams.IsSummarize = isSumarize;
                                workItemComparer.WorkItemComparerParams.ShowAllWorkItems = showAllWorkItems;

                                bool comparingWithCurrentVersion = (secondBaselineCreationTime == DateTime.MaxValue);

                                workItemComparer.WorkItemComparerParams.IsDirectLinksExists = isDirectLinksExistsInMetaFile;
                                workItemComparer.WorkItemComparerParams.FirstWorkItemDirectLinkInfoCollection = fWI_DirectLinkInfoCollection;
                                workItemComparer.WorkItemComparerParams.FirstBaselineWorkItemRevisionNumber = fWI.Revision;
                                workItemComparer.WorkItemComparerParams.FirstUpdateId = fWI.UpdateId;
                                if (fWI_LinkInfoCollection != null)
                                {
                                    workItemComparer.WorkItemComparerParams.FirstWorkItemLinkInfoCollection = fWI_LinkInfoCollection;
                                }
                                if (sWI_LinkInfoCollection != null)
                                {
                                    workItemComparer.WorkItemComparerParams.SecondWorkItemLinkInfoCollection = sWI_LinkInfoCollection;
                                }
                                // With the same id and the same revision, both sides' saved direct
                                // links are compared. When the first baseline's target matches the
                                // second's source, each element serves as its own next revision.
                                if (fWI.Id == sWI.Id && firstRevisionNumber == secondRevisionNumber)
                                {
                                    workItemComparer.WorkItemComparerParams.SecondWorkItemDirectLinkInfoCollection = sWI_DirectLinkInfoCollection;
                                    // Without a composite model, this equal-revision case sets
                                    // neither next-revision element, so the comparer keeps its
                                    // defaults.
                                    if (baslinesCompositeModel != null)
                                    {
                                        if (baslinesCompositeModel.IsFirstBaselineTargetAndSecondBaselineSourceMatched)
                                        {
                                            workItemComparer.WorkItemComparerParams.FirstWorkItemOfNextRev = fWI;
                                            workItemComparer.WorkItemComparerParams.SecondWorkItemOfNextRev = sWI;
                                        }
                                        else
                                        {
                                            workItemComparer.WorkItemComparerParams.FirstWorkItemOfNextRev = fWI_NextRev;
                                            workItemComparer.WorkItemComparerParams.SecondWorkItemOfNextRev = sWI_NextRev;
                                        }
                                    }
                                }
                                else
                                {
                                    // Different ids or different revisions always use the
                                    // next-revision elements paired with each side.
                                    workItemComparer.WorkItemComparerParams.FirstWorkItemOfNextRev = fWI_NextRev;
                                    workItemComparer.WorkItemComparerParams.SecondWorkItemOfNextRev = sWI_NextRev;
                                }

                                workItemComparer.WorkItemComparerParams.ComparingWithCurrentVersion = comparingWithCurrentVersion;
                                if (comparingWithCurrentVersion == false)
                                {
                                    workItemComparer.WorkItemComparerParams.MatchLinkTimeToFileCreationTime = MatchLinkTimeToFileCreationTime.BothFirstAndSecondAreEqual;
                                }
                                else
                                {
                                    // Against current data, the link time rule is derived from the
                                    // two revisions, with the first revision passed twice.
                                    MatchLinkTimeToFileCreationTime secondWorkitemLinkMatchStatus = CommonUtility.GetCompareLinkStatusWithCreationTime(fWI.Revision, sWI.Revision, fWI.Revision);
                                    workItemComparer.WorkItemComparerParams.MatchLinkTimeToFileCreationTime = secondWorkitemLinkMatchStatus;
                                }

                                fWIObjDef = definitionDict.ContainsKey(fWI.Type) ? definitionDict[fWI.Type] : persistenceServer.ServerElements.GetDefinition(fWI.Type);

                                workItemComparer.WorkItemComparerParams.FirstWorkItemDef = fWIObjDef;
                                workItemComparer.WorkItemComparerParams.SecondWorkItemDef = (fWI.Type == sWI.Type) ? fWIObjDef : (definitionDict.ContainsKey(sWI.Type) ? definitionDict[sWI.Type] : persistenceServer.ServerElements.GetDefinition(sWI.Type));

                                workItemComparer.WorkItemComparerParams.FirstWorkItemInfo = firstWorkItemInfo;
                                workItemComparer.WorkItemComparerParams.SecondWorkItemInfo = secondWorkItemInfo;

                                wiResult = (BaselineWorkItemComparisonResult)workItemComparer.ExecuteWorkItemComparisonForReport(wiFieldsTypeDict, isContextualLinkComparison, baselineAllWorkItemIds).Tag;

                                if (wiResult != null)
                                {
                                    wiResult.IsOpposite = false;
                                    if (isSumarize || (!isSumarize && !showAllWorkItems))
                                    {
                                        if (wiResult.BaselineWorkItemComparisonStatus != WorkItemComparisonResultEnum.NoChange)
                                        {
                                            wiResultCollection.Add(wiResult);
                                        }
                                    }
                                    else
                                    {
                                        wiResultCollection.Add(wiResult);
                                    }
                                    BalCommonUtility.SaveWorkItemComparisionModelToRedis(redisResult, wiResult, accessToken, userInterfaceReportGenerationId, redisResult.ThreadCount, false);
                                }
                            }
                        }

                    }
                }
                else
                {
                    // Reached only when no second list was passed, which is how the second pass
                    // marks its items as removed.
                    workItemComparer = new WorkItemComparer(persistenceServer);
                    {
                        workItemComparer.WorkItemComparerParams.FirstWorkItem = fWI;
                        workItemComparer.WorkItemComparerParams.FirstWorkItemOfNextRev = fWI_NextRev;
                        workItemComparer.WorkItemComparerParams.SecondWorkItem = null;
                        // For removed items the first next-revision element stands in for the
                        // second one, and IsRemoved marks the row.
                        workItemComparer.WorkItemComparerParams.SecondWorkItemOfNextRev = fWI_NextRev;
                        workItemComparer.WorkItemComparerParams.FirstBaselineCreationTime = firstBaselineCreationTime;
                        workItemComparer.WorkItemComparerParams.SecondBaselineCreationTime = secondBaselineCreationTime;
                        workItemComparer.WorkItemComparerParams.ComparingWithCurrentVersion = (secondBaselineCreationTime == DateTime.MaxValue);
                        workItemComparer.WorkItemComparerParams.IsRemoved = true;
                        fWIObjDef = definitionDict.ContainsKey(fWI.Type) ? definitionDict[fWI.Type] : persistenceServer.ServerElements.GetDefinition(fWI.Type);
                        workItemComparer.WorkItemComparerParams.FirstWorkItemDef = fWIObjDef;
                        workItemComparer.WorkItemComparerParams.SecondWorkItemDef = fWIObjDef;
                        workItemComparer.WorkItemComparerParams.IsSummarize = isSumarize;
                        workItemComparer.WorkItemComparerParams.ShowAllWorkItems = showAllWorkItems;
                        workItemComparer.WorkItemComparerParams.IsDirectLinksExists = isDirectLinksExistsInMetaFile;
                        workItemComparer.WorkItemComparerParams.FirstWorkItemDirectLinkInfoCollection = fWI_DirectLinkInfoCollection;
                        // The direct-link list is still the empty initial list and the info is
                        // null here, because the second pass passes no composite model and no
                        // second list.
                        workItemComparer.WorkItemComparerParams.FirstWorkItemInfo = firstWorkItemInfo;

                        wiResult = (BaselineWorkItemComparisonResult)workItemComparer.ExecuteWorkItemComparisonForReport(wiFieldsTypeDict, isContextualLinkComparison, baselineAllWorkItemIds).Tag;
                        if (wiResult != null)
                        {
                            wiResultCollection.Add(wiResult);
                            BalCommonUtility.SaveWorkItemComparisionModelToRedis(redisResult, wiResult, accessToken, userInterfaceReportGenerationId, redisResult.ThreadCount, false);
                        }
                    }
                }
            }
            DebugLogger.LogEnd("BaselineComparer", "CompareWorkItemsinBatchAsync");
            return wiResultCollection;
        }

        /// <summary>
        /// For each id, rows are classified this way. If both baselines have the item, equal
        /// revisions mean NoChange and any other pair means Change. If only the first has it, the
        /// row is Deleted when there is no second collection and Added otherwise. If only the
        /// second has it, the row is Removed.
        /// </summary>
        public List<BaselineWorkItemComparisonResult> ExecuteDeletedWorkItemsComparison(WorkItemInfoCollection firstWorkItemInfoCollection, WorkItemInfoCollection secondWorkItemInfoCollection, List<int> deletedworkitemiIds)
        {
            // Builds one row per id in deletedworkitemiIds, in the same order, from the infos
            // alone, with no server calls.
            DebugLogger.LogStart("BaselineComparer", "ExecuteDeletedWorkItemsComparison");
            List<BaselineWorkItemComparisonResult> deletedWorkItemInfos = new List<BaselineWorkItemComparisonResult>();
            // Declared outside the loop, so it keeps the previous row until a branch assigns a new
            // one.
            BaselineWorkItemComparisonResult workItemResult = null;
            WorkItemInfo secondWorkItemInfo = null;
            try
            {
                // A null id list throws on Count, the catch logs it, and an empty list is
                // returned. A failure partway through returns the rows built so far.
                for (int i = 0; i < deletedworkitemiIds.Count; i++)
                {
                    var workId = deletedworkitemiIds[i];
                    WorkItemInfo firstWorkItemInfo = firstWorkItemInfoCollection.Find(info => info.WorkItemId == workId);
                    if (secondWorkItemInfoCollection != null)
                    {
                        // secondWorkItemInfo is declared outside the loop and set only when a
                        // second collection exists. Without one it stays null for every id.
                        secondWorkItemInfo = secondWorkItemInfoCollection.Find(info => info.WorkItemId == workId);
                    }

                    if (firstWorkItemInfo != null && secondWorkItemInfo != null) //changed revision.
                    {
                        // Matched rows carry both titles but no update id columns.
                        workItemResult = new BaselineWorkItemComparisonResult
                        {
                            FirstWorkItemId = firstWorkItemInfo.WorkItemId,
                            FirstRevisionId = firstWorkItemInfo.RevisionNumber.ToString(),
                            SecondRevisionId = secondWorkItemInfo.RevisionNumber.ToString(),
                            FirstWorkItemType = firstWorkItemInfo.WorkItemType,
                            FirstWorkItemTitle = firstWorkItemInfo.WorkItemTitle,
                            SecondWorkItemTitle = secondWorkItemInfo.WorkItemTitle
                        };

                        // For example, revisions 4 and 4 give NoChange, and 4 and 6 give Change,
                        // in either order.
                        if (firstWorkItemInfo.RevisionNumber == secondWorkItemInfo.RevisionNumber)
                        {
                            workItemResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.NoChange;
                        }
                        else
                        {
                            workItemResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Change;
                        }
                    }
                    else if (firstWorkItemInfo != null)
                    {
                        if (secondWorkItemInfoCollection == null)
                        {
                            // Update ids are shown as recorded, so a missing one appears as "0"
                            // rather than as the revision the grid methods use.
                            workItemResult = new BaselineWorkItemComparisonResult
                            {
                                FirstWorkItemId = firstWorkItemInfo.WorkItemId,
                                FirstRevisionId = firstWorkItemInfo.RevisionNumber.ToString(),
                                FirstWorkItemUpdateId = firstWorkItemInfo.WorkItemUpdateId.ToString(),
                                SecondRevisionId = "-",
                                SecondWorkItemUpdateId = "-",
                                BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Deleted,
                                FirstWorkItemType = firstWorkItemInfo.WorkItemType,
                                FirstWorkItemTitle = firstWorkItemInfo.WorkItemTitle
                            };
                        }
                        else
                        {
                            workItemResult = new BaselineWorkItemComparisonResult
                            {
                                FirstWorkItemId = firstWorkItemInfo.WorkItemId,
                                FirstRevisionId = firstWorkItemInfo.RevisionNumber.ToString(),
                                FirstWorkItemUpdateId = firstWorkItemInfo.WorkItemUpdateId.ToString(),
                                SecondRevisionId = "-",
                                SecondWorkItemUpdateId = "-",
                                BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Added,
                                FirstWorkItemType = firstWorkItemInfo.WorkItemType,
                                FirstWorkItemTitle = firstWorkItemInfo.WorkItemTitle
                            };
                        }
                    }
                    else if (secondWorkItemInfo != null)
                    {
                        // The removed row puts the second info's id and type in the first columns
                        // and its title in SecondWorkItemTitle.
                        workItemResult = new BaselineWorkItemComparisonResult
                        {
                            FirstWorkItemId = secondWorkItemInfo.WorkItemId,
                            FirstRevisionId = "-",
                            FirstWorkItemUpdateId = "-",
                            SecondRevisionId = secondWorkItemInfo.RevisionNumber.ToString(),
                            SecondWorkItemUpdateId = secondWorkItemInfo.WorkItemUpdateId.ToString(),
                            BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Removed,
                            SecondWorkItemTitle = secondWorkItemInfo.WorkItemTitle,
                            FirstWorkItemType = secondWorkItemInfo.WorkItemType
                        };
                    }
                    // An id found in neither collection adds the row built for the previous id
                    // again, or null for the first id.
                    deletedWorkItemInfos.Add(workItemResult);
                }
            }
            catch (Exception exx)
            {
                DebugLogger.LogError(exx);
            }
            DebugLogger.LogEnd("BaselineComparer", "ExecuteDeletedWorkItemsComparison");
            return deletedWorkItemInfos;
        }
    }
}
