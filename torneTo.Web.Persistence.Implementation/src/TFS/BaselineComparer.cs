/*
 * Compares the work items of a first baseline against a second set, matching them by work item id,
 * and returns a BaselineWorkItemComparisonResultCollection inside a Success OperationResult. The
 * two ExecuteBaselineComparison overloads compare only revision numbers. One matches against live
 * IWorkItem objects indexed in a dictionary. The other matches against another stored collection
 * searched with FindWorkItemIdByIdFromList. ExecuteBaselineComparisonForReport builds a
 * WorkItemComparer for each item, giving it next-revision items, baseline times and definitions,
 * and filters the results by the summary and show-all flags. Each method catches any exception,
 * returns Failed with the exception and its message, and reads no instance state.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Compares the first baseline's work items against a second set by id. Comparison uses the
    /// revision number, or field-level detail in the report variant.
    /// </summary>
    internal class BaselineComparer
    {
        /// <summary>
        /// The constructor fills this with a fresh BaselineComparerParam, so it is non-null unless
        /// a caller assigns null. The comparison methods below take everything they use as
        /// arguments.
        /// </summary>
        public BaselineComparerParam BaselineComparerParams { get; set; }

        public BaselineComparer()
        {
            BaselineComparerParams = new BaselineComparerParam();
        }
        #region private Methods
        /// <summary>
        /// Find Work Item in collection for perticular id
        /// </summary>
        /// <param name="listInfoCollection"> List of work Item Info</param>
        /// <param name="id"> id of the work Item</param>
        /// <returns></returns>
        private IWorkItemInfo FindWorkItemIdByIdFromList(IWorkItemInfoCollection listInfoCollection, int id)
        {
            // Returns the first entry whose WorkItemId equals id, or null when none does. The loop
            // breaks on the first hit, so later duplicates are never seen. Example: ids [4, 7, 7]
            // searched for 7 return the entry at index 1.
            IWorkItemInfo workItemInfos = null;
            for (int i = 0; i < listInfoCollection.Count; i++)
            {
                IWorkItemInfo workItem = listInfoCollection[i];
                // Both the collection and each entry are used without a null check. A null there
                // throws, and in the callers shown the catch blocks turn that into a Failed
                // result.
                if (workItem.WorkItemId == id)
                {
                    workItemInfos = workItem;
                    break;
                }

            }
            return workItemInfos;
        }


       

        #endregion private Methods
        /// <summary>
        /// Compares Baselines .
        /// </summary>
        /// <param name="firstWorkItemInfos">goe work item info of first baseline</param>
        /// <param name="secondWorkItems">IWorkIem from tfs</param>
        /// <returns> baselinecomparisoon result.</returns>
        internal OperationResult ExecuteBaselineComparison(IWorkItemInfoCollection firstWorkItemInfos, List<IWorkItem> secondWorkItems)
        {
            // Starts as Error, so if the collection check below fails the result stays Error
            // without an exception.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            // Everything that can throw sits inside this try, including Count on a null argument.
            // Failures therefore reach the caller through the returned result, not as an
            // exception.
            try
            {
                int total = secondWorkItems.Count;
                // Keys are the ids' text forms, and the first-set lookup below builds its key the
                // same way from WorkItemId. A match therefore needs both ids to produce identical
                // text.
                var workItemsDic = new Dictionary<string, IWorkItem>();

                // Indexes the second set by id string. Null entries are skipped, and for a
                // duplicate id the first occurrence is kept.
                for (int i = 0; i < total; i++)
                {
                    var workItem = secondWorkItems[i];
                    if (workItem != null)
                    {
                        string key = workItem.Id.ToString();
                        if (!workItemsDic.ContainsKey(key))
                        {
                            workItemsDic.Add(key, workItem);
                        }
                    }
                }

                var baselineWorkItemComparisonList = new List<IBaselineWorkItemComparisonResult>();

                // The first set drives the result. Ids that exist only in the second set are never
                // reported.
                for (int i = 0, firstTotal = firstWorkItemInfos.Count; i < firstTotal; i++)
                {
                    // Null first-set entries are skipped. The output holds one result per non-null
                    // first entry, in first-set order.
                    IWorkItemInfo fWorkItemInfo = firstWorkItemInfos[i];
                    if (fWorkItemInfo != null)
                    {
                        IWorkItem sWorkItem = null;
                        // Example: the first set holds id 7 at revision 3 and id 9 at revision 2,
                        // and the second set holds only id 7 at Revision 5. Id 7 yields Change
                        // with SecondRevisionNumber 5, and id 9 yields NotFounded.
                        string key = fWorkItemInfo.WorkItemId.ToString();
                        if (workItemsDic.ContainsKey(key))
                        {
                            sWorkItem = workItemsDic[key];
                        }
                     
                        if (sWorkItem == null)
                        {
                            // An id missing from the second set is reported as NotFounded,
                            // with no second revision.
                            var baselineWorkItemComparisonResult = new BaselineWorkItemComparisonResult
                            {
                                FirstWorkItemId = fWorkItemInfo.WorkItemId,
                                FirstRevisionNumber = fWorkItemInfo.RevisionNumber,
                                FirstWorkItemTitle = fWorkItemInfo.WorkItemTitle,
                                FirstWorkItemType = fWorkItemInfo.WorkItemType,
                                BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.NotFounded
                            };
                            baselineWorkItemComparisonList.Add(baselineWorkItemComparisonResult);
                        }
                        else
                        {
                            var fRev = fWorkItemInfo.RevisionNumber;
                            // The baseline's stored RevisionNumber is compared with the live
                            // item's Revision. The three checks below cannot overlap, so exactly
                            // one status is set.
                            var sRev = sWorkItem.Revision;

                            var baselineWorkItemComparisonResult = new BaselineWorkItemComparisonResult
                            {
                                FirstWorkItemId = fWorkItemInfo.WorkItemId,
                                FirstRevisionNumber = fRev,
                                FirstWorkItemTitle = fWorkItemInfo.WorkItemTitle,
                                FirstWorkItemType = fWorkItemInfo.WorkItemType,
                                SecondRevisionNumber = sRev
                            };

                            // Any revision difference in either direction counts as
                            // Change. Only equal revisions give NoChange. For
                            // example, 3 vs 5 and 5 vs 3 are both conflicts.
                            if (fRev < sRev)
                            {
                                baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Change;
                            }

                            if (fRev > sRev)
                            {
                                baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Change;
                            }

                            if (fRev == sRev)
                            {
                                baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.NoChange;
                            }
                            baselineWorkItemComparisonList.Add(baselineWorkItemComparisonResult);
                        }

                    }
                }

                // The list is wrapped only after every first-set item is processed. An empty first
                // set with a non-null second set gives Success holding an empty collection.
                var workItemComparisonResultCollection = new BaselineWorkItemComparisonResultCollection(baselineWorkItemComparisonList);
                if (workItemComparisonResultCollection != null)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Success, workItemComparisonResultCollection);
                }
            }
            catch (Exception ex)
            {
                // Any exception throws away the results built so far. The caller gets Failed with
                // the exception and its message instead of a partial list.
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
                operationResult.Message = ex.Message;
            }
            return operationResult;
        }

        /// <summary>
        /// Same rules as the list overload, but each lookup is linear, so the total cost is O(n*m).
        /// </summary>
        internal OperationResult ExecuteBaselineComparison(IWorkItemInfoCollection firstWorkItemInfos, IWorkItemInfoCollection secondWorkItemInfos)
        {
            // Unlike the list overload, the second set is not indexed up front. A null second
            // collection therefore throws only once a non-null first entry needs a lookup, and
            // with an empty first set the result is Success with no entries.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                var baselineWorkItemComparisonList = new List<IBaselineWorkItemComparisonResult>();

                for (int i = 0, total = firstWorkItemInfos.Count; i < total; i++)
                {
                    IWorkItemInfo fWorkItemInfo = firstWorkItemInfos[i];
                    if (fWorkItemInfo != null)
                    {
                        // The linear search keeps the earliest match, so a repeated id in the
                        // second collection resolves the same first-wins way as the dictionary in
                        // the list overload. Example: 100 first items against 200 second items
                        // cost up to 20,000 id checks.
                        IWorkItemInfo secondWorkItemInfo = FindWorkItemIdByIdFromList(secondWorkItemInfos, fWorkItemInfo.WorkItemId);
                       
                        if (secondWorkItemInfo == null)
                        {
                            var baselineWorkItemComparisonResult = new BaselineWorkItemComparisonResult
                            {
                                FirstWorkItemId = fWorkItemInfo.WorkItemId,
                                FirstRevisionNumber = fWorkItemInfo.RevisionNumber,
                                FirstWorkItemTitle = fWorkItemInfo.WorkItemTitle,
                                FirstWorkItemType = fWorkItemInfo.WorkItemType,
                                BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.NotFounded
                            };
                            baselineWorkItemComparisonList.Add(baselineWorkItemComparisonResult);
                        }
                        else
                        {
                            var fRev = fWorkItemInfo.RevisionNumber;
                            // Both revisions here come from IWorkItemInfoCollection sets, such as
                            // those Baseline objects expose. This overload therefore compares two
                            // stored snapshots rather than a snapshot with live items.
                            var sRev = secondWorkItemInfo.RevisionNumber;

                            var baselineWorkItemComparisonResult = new BaselineWorkItemComparisonResult
                            {
                                FirstWorkItemId = fWorkItemInfo.WorkItemId,
                                FirstRevisionNumber = fRev,
                                FirstWorkItemTitle = fWorkItemInfo.WorkItemTitle,
                                FirstWorkItemType = fWorkItemInfo.WorkItemType,
                                SecondRevisionNumber = sRev
                            };

                            // Revisions that differ either way are a conflict; equal revisions
                            // count as NoChange.
                            if (fRev < sRev)
                            {
                                baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Change;
                            }

                            if (fRev > sRev)
                            {
                                baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Change;
                            }

                            if (fRev == sRev)
                            {
                                baselineWorkItemComparisonResult.BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.NoChange;
                            }
                            baselineWorkItemComparisonList.Add(baselineWorkItemComparisonResult);
                        }

                    }
                }

                var workItemComparisonResultCollection = new BaselineWorkItemComparisonResultCollection(baselineWorkItemComparisonList);
                if (workItemComparisonResultCollection != null)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Success, workItemComparisonResultCollection);
                }
            }
            catch (Exception ex)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
                operationResult.Message = ex.Message;
            }
            return operationResult;
        }

        /// <summary>
        /// Report variant: the field-level comparison is delegated to WorkItemComparer. A second
        /// creation time of DateTime.MaxValue means the comparison is against the current version.
        /// </summary>
        internal OperationResult ExecuteBaselineComparisonForReport(List<IWorkItem> firstWorkItems, List<IWorkItem> firstWorkItemsWithNextRev, List<IWorkItem> secondWorkItems, List<IWorkItem> secondWorkItemsWithNextRev, bool isSumarize, bool showAllWorkItems, IWIProject wiProject, DateTime firstBaselineCreationTime, DateTime secondBaselineCreationTime)
        {
            // Replaced by Success only after the whole loop finishes. Any throw inside leaves
            // Failed with the exception attached.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // The second set is indexed by id text the same way as in the list overload,
                // skipping null entries and keeping the first duplicate.
                int total = secondWorkItems.Count;
                var workItemsDic = new Dictionary<string, IWorkItem>();

                for (int i = 0; i < total; i++)
                {
                    var workItem = secondWorkItems[i];
                    if (workItem != null)
                    {
                        string key = workItem.Id.ToString();
                        if (!workItemsDic.ContainsKey(key))
                        {
                            workItemsDic.Add(key, workItem);
                        }
                    }
                }

                List<IBaselineWorkItemComparisonResult> baselineWorkItemComparisonList = new List<IBaselineWorkItemComparisonResult>();

                var firstWorkItemsCount = firstWorkItems.Count;

                // Declared outside the loop. sWorkItemOfNextRevision is reset on each iteration and
                // assigned only when a match exists.
                IWorkItem fWorkItemOfNextRevision = null, sWorkItemOfNextRevision = null;

                for (int i = 0; i < firstWorkItemsCount; i++)
                {
                    var fWorkItem = firstWorkItems[i];
                    if (fWorkItem != null)
                    {
                        // List.Find is linear, so this step is O(n) per item.
                        fWorkItemOfNextRevision = firstWorkItemsWithNextRev.Find(wi => wi.Id == fWorkItem.Id);
                        // fWorkItemOfNextRevision, assigned just above, needs no reset, because
                        // Find returns null when no entry has the same Id. A null
                        // firstWorkItemsWithNextRev list throws there, and the whole report ends
                        // as Failed.
                        sWorkItemOfNextRevision = null;

                        IWorkItem sWorkItem = null;
                        string key = fWorkItem.Id.ToString();
                        if (workItemsDic.ContainsKey(key))
                        {
                            sWorkItem = workItemsDic[key];
                            // The second next-revision list is searched only for matched items. An
                            // unmatched item therefore reaches WorkItemComparer with both
                            // SecondWorkItem and SecondWorkItemOfNextRev null.
                            sWorkItemOfNextRevision = secondWorkItemsWithNextRev.Find(wi => wi.Id == sWorkItem.Id);
                        }

                        if (sWorkItem == null)
                        {
                            // Unmatched items are skipped unless showAllWorkItems is set and the
                            // report is not a summary.
                            if ((isSumarize || (!isSumarize && !showAllWorkItems)))
                                continue;

                            // The nested initializer WorkItemComparerParams = { ... } has no new.
                            // It sets properties on the object the WorkItemComparer constructor
                            // already holds in that property rather than replacing it, so that
                            // object must exist.
                            var baselineWorkItemComparisonResult = new WorkItemComparer(wiProject)
                            {
                                WorkItemComparerParams =
                                {
                                    FirstWorkItem = fWorkItem,
                                    FirstWorkItemOfNextRev = fWorkItemOfNextRevision,
                                    SecondWorkItem = sWorkItem,
                                    SecondWorkItemOfNextRev = sWorkItemOfNextRevision,
                                    FirstBaselineCreationTime = firstBaselineCreationTime,
                                    SecondBaselineCreationTime = secondBaselineCreationTime,
                                    ComparingWithCurrentVersion =
                                        secondBaselineCreationTime == DateTime.MaxValue
                                }
                            };

                            // The unmatched item uses the first item's definition for both sides.
                            var wiDefinition = wiProject.GetWorkItemDefinition(fWorkItem.Type);
                            baselineWorkItemComparisonResult.WorkItemComparerParams.FirstWorkItemDef = wiDefinition;
                            baselineWorkItemComparisonResult.WorkItemComparerParams.SecondWorkItemDef = wiDefinition;
                            // This branch is reached only when isSumarize is false and
                            // showAllWorkItems is true, so these two flags are always false and
                            // true here.
                            baselineWorkItemComparisonResult.WorkItemComparerParams.IsSummarize = isSumarize;
                            baselineWorkItemComparisonResult.WorkItemComparerParams.ShowAllWorkItems = showAllWorkItems;

                            // The Tag of the comparer's result is cast directly. A Tag of another
                            // type throws InvalidCastException and fails the whole report, while a
                            // null Tag casts to null and the item is left out.
                            BaselineWorkItemComparisonResult wiCompResult = (BaselineWorkItemComparisonResult)baselineWorkItemComparisonResult.ExecuteWorkItemComparisonForReport().Tag;
                            if (wiCompResult != null)
                            {
                                // No status filter applies here. In show-all mode an unmatched
                                // item is listed whatever status the comparer gave it.
                                baselineWorkItemComparisonList.Add(wiCompResult);
                            }
                        }
                        else
                        {
                            // Both revisions come from live IWorkItem objects, unlike the first
                            // overload, where the first side is a stored RevisionNumber.
                            var fRev = fWorkItem.Revision;
                            var sRev = sWorkItem.Revision;

                            // Equal revisions are compared only in full, non-summary mode. The
                            // right side reduces to (!isSumarize && showAllWorkItems).
                            if (fRev != sRev || (!isSumarize && (isSumarize || showAllWorkItems)))
                            {
                                // When the first baseline is newer, the two sides are swapped so
                                // the older revision is always FirstWorkItem. IsOpposite = true
                                // marks the swap.
                                if (fRev > sRev)
                                {
                                    // Example: fRev 6 and sRev 4 put the second baseline's
                                    // revision-4 item and creation time in the First slots, and
                                    // the first baseline's revision-6 item and time in the Second
                                    // slots. ComparingWithCurrentVersion still tests the caller's
                                    // secondBaselineCreationTime, which after the swap is
                                    // FirstBaselineCreationTime.
                                    var baselineWorkItemComparisonResult = new WorkItemComparer(wiProject)
                                    {
                                        WorkItemComparerParams =
                                        {
                                              FirstWorkItem = sWorkItem,
                                              FirstWorkItemOfNextRev = sWorkItemOfNextRevision,
                                              SecondWorkItem = fWorkItem,
                                              SecondWorkItemOfNextRev = fWorkItemOfNextRevision,
                                              FirstBaselineCreationTime = secondBaselineCreationTime,
                                              SecondBaselineCreationTime = firstBaselineCreationTime,
                                              ComparingWithCurrentVersion = secondBaselineCreationTime == DateTime.MaxValue,
                                              IsSummarize = isSumarize,
                                              ShowAllWorkItems = showAllWorkItems
                                          }
                                    };

                                    // The definition is looked up a second time only when the two
                                    // work item types differ.
                                    var wiDefinition = wiProject.GetWorkItemDefinition(sWorkItem.Type);
                                    // Each definition follows the item now in its slot:
                                    // FirstWorkItemDef comes from sWorkItem's type because
                                    // sWorkItem became FirstWorkItem.
                                    baselineWorkItemComparisonResult.WorkItemComparerParams.FirstWorkItemDef = wiDefinition;
                                    baselineWorkItemComparisonResult.WorkItemComparerParams.SecondWorkItemDef = fWorkItem.Type == sWorkItem.Type ? wiDefinition : wiProject.GetWorkItemDefinition(fWorkItem.Type);

                                    BaselineWorkItemComparisonResult wiCompResult = (BaselineWorkItemComparisonResult)baselineWorkItemComparisonResult.ExecuteWorkItemComparisonForReport().Tag;
                                    if (wiCompResult != null)
                                    {
                                        // IsOpposite is written onto the returned result after the
                                        // comparison has run. WorkItemComparer's own output
                                        // carries no swap marker until this line.
                                        wiCompResult.IsOpposite = true;
                                        //Add only when its isSummarize or Not showing all the work items(i.e show only the work items with conflict)
                                        if ((isSumarize || (!isSumarize && !showAllWorkItems)))
                                        {
                                            // In summary or conflicts-only mode, results that
                                            // match the server are left out.
                                            if (wiCompResult.BaselineWorkItemComparisonStatus != WorkItemComparisonResultEnum.NoChange)
                                            {
                                                baselineWorkItemComparisonList.Add(wiCompResult);
                                            }
                                        }
                                        else
                                        {
                                            // Show-all, non-summary mode keeps every result the
                                            // comparer returns, NoChange ones included. Example:
                                            // isSumarize false with showAllWorkItems true lands
                                            // here.
                                            baselineWorkItemComparisonList.Add(wiCompResult);
                                        }

                                    }
                                }
                                else
                                {
                                    // Reached when fRev < sRev, or when the revisions are equal in
                                    // show-all mode, so equal revisions are never swapped.
                                    // Example: fRev 3 and sRev 5 compare revision 3 as
                                    // FirstWorkItem against revision 5.
                                    var baselineWorkItemComparisonResult = new WorkItemComparer(wiProject)
                                    {
                                        WorkItemComparerParams =
                                        {
                                                FirstWorkItem = fWorkItem,
                                                FirstWorkItemOfNextRev = fWorkItemOfNextRevision,
                                                SecondWorkItem = sWorkItem,
                                                SecondWorkItemOfNextRev = sWorkItemOfNextRevision,
                                                FirstBaselineCreationTime = firstBaselineCreationTime,
                                                SecondBaselineCreationTime = secondBaselineCreationTime,
                                                IsSummarize = isSumarize,
                                                ShowAllWorkItems = showAllWorkItems,
                                                ComparingWithCurrentVersion = secondBaselineCreationTime == DateTime.MaxValue
                                            }
                                    };

                                    // Here the first definition comes from fWorkItem's type, again
                                    // so that each definition matches the item in the same slot. A
                                    // second lookup happens only for differing types.
                                    var wiDefinition = wiProject.GetWorkItemDefinition(fWorkItem.Type);
                                    baselineWorkItemComparisonResult.WorkItemComparerParams.FirstWorkItemDef = wiDefinition;
                                    baselineWorkItemComparisonResult.WorkItemComparerParams.SecondWorkItemDef = fWorkItem.Type == sWorkItem.Type ? wiDefinition : wiProject.GetWorkItemDefinition(sWorkItem.Type);
                                    BaselineWorkItemComparisonResult wiCompResult = (BaselineWorkItemComparisonResult)baselineWorkItemComparisonResult.ExecuteWorkItemComparisonForReport().Tag;
                                    if (wiCompResult != null)
                                    {
                                        // Set explicitly to false, so every kept result states its
                                        // orientation regardless of what WorkItemComparer leaves
                                        // in the property.
                                        wiCompResult.IsOpposite = false;
                                        //Add only when its isSummarize or Not showing all the work items(i.e show only the work items with conflict)
                                        if ((isSumarize || (!isSumarize && !showAllWorkItems)))
                                        {
                                            if (wiCompResult.BaselineWorkItemComparisonStatus != WorkItemComparisonResultEnum.NoChange)
                                            {
                                                // The outer condition reduces to isSumarize ||
                                                // !showAllWorkItems. In that mode a NoChange result
                                                // from the comparer is dropped even though its
                                                // revisions differed.
                                                baselineWorkItemComparisonList.Add(wiCompResult);
                                            }
                                        }
                                        else
                                        {
                                            baselineWorkItemComparisonList.Add(wiCompResult);
                                        }

                                    }
                                }
                            }
                        }

                    }
                }

                // The report variant always returns Success here, even when the list is empty.
                var workItemComparisonResultCollection = new BaselineWorkItemComparisonResultCollection(baselineWorkItemComparisonList);
                operationResult = new OperationResult(OperationStatusTypes.Success, workItemComparisonResultCollection);
            }
            catch (Exception ex)
            {
                // As in the other methods, one failing item discards every result already
                // gathered. Examples are a failed definition lookup or a bad Tag cast.
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
                operationResult.Message = ex.Message;
            }
            return operationResult;
        }
    }
}
