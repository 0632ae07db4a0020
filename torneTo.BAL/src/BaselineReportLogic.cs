/*
 * Compares the work items of two baselines for a report, one item at a time.
 * ExecuteBaselineLogicForReport first indexes the second baseline by Id. It then walks the first
 * baseline, pairs each item with its next-revision counterpart, and hands it to a fresh
 * WorkItemReportLogic configured with the report flags and the item's type definition. Each
 * non-null comparison result is collected into one list and returned inside a successful
 * OperationResult; any exception becomes a failed result instead. Only items present in the first
 * baseline produce results.
 */
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using System.Collections.Generic;
using System;

namespace torneTo.BAL
{
    /// <summary>
    /// Handles the comparison logic of alignment change reports.
    /// </summary>
    public class BaselineReportLogic
    {
        private readonly IPersistenceServer mPersistenceServer;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="persistenceServer">Instance of torneTo.Web.Persistence.IPersistenceServer.</param>
        public BaselineReportLogic(IPersistenceServer persistenceServer)
        {
            mPersistenceServer = persistenceServer;
        }

        /// <summary>
        /// Scans linearly and returns the first entry whose WorkItemId equals id, or null when none
        /// matches or the collection is empty.
        /// </summary>
        WorkItemInfo FindWorkItemIdByIdFromList(WorkItemInfoCollection listInfoCollection, int id)
        {
            WorkItemInfo found = null;
            int count = listInfoCollection.Count;

            for (int i = 0; i < count; i++)
            {
                WorkItemInfo workItemInfo = listInfoCollection[i];
                if (workItemInfo.WorkItemId == id)
                {
                    found = workItemInfo;
                    break;
                }
            }

            return found;
        }

        internal OperationResult ExecuteBaselineLogicForReport(List<IServerElement> firstWorkItems, List<IServerElement> firstWorkItemsWithNextRev, List<IServerElement> secondWorkItems, List<IServerElement> secondWorkItemsWithNextRev, bool isSumarize, bool showAllWorkItems, DateTime firstBaselineCreationTime)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                int workItemCount = secondWorkItems.Count;
                // Keys are the string form of the Id, so Id 42 is stored under "42". Null entries
                // are skipped, and when an Id appears twice the first element wins.
                Dictionary<string, IServerElement> currentIdPairs = new Dictionary<string, IServerElement>();
                for (int i = 0; i < workItemCount; i++)
                {
                    IServerElement wi = secondWorkItems[i];
                    if (wi != null)
                    {
                        string id = wi.Id.ToString();
                        if (!currentIdPairs.ContainsKey(id))
                        {
                            currentIdPairs.Add(id, wi);
                        }
                    }
                }

                BaselineWorkItemComparisonResultCollection compareResult = new BaselineWorkItemComparisonResultCollection();
                int firstWorkItemCount = firstWorkItems.Count;
                // Reassigned on every iteration, so no value from an earlier item carries over.
                IServerElement fWIAfterRev = null;
                for (int i = 0; i < firstWorkItemCount; i++)
                {
                    IServerElement fWI = firstWorkItems[i];
                    if (fWI != null)
                    {
                        // Find is a linear search and yields null when no next-revision entry has
                        // the same Id. The whole pass therefore costs about the first-baseline
                        // count times the next-revision count.
                        fWIAfterRev = firstWorkItemsWithNextRev.Find(wi => wi.Id == fWI.Id);
                        IServerElement sWI = null;
                        string id = fWI.Id.ToString();
                        if (currentIdPairs.ContainsKey(id))
                        {
                            sWI = currentIdPairs[id];
                            secondWorkItemsWithNextRev.Find(wi => wi.Id == sWI.Id);
                        }

                        int firstRevisionNumber = fWI.Revision;
                        // With sWI null the second revision number stays 0 and the item is
                        // still compared.
                        int secondRevisionNumber = sWI != null ? sWI.Revision : 0;
                        // A new instance for each item keeps comparer parameters from leaking
                        // between items.
                        WorkItemReportLogic logic = new WorkItemReportLogic(mPersistenceServer);

                        logic.WorkItemComparerParams.FirstWorkItem = fWI;
                        logic.WorkItemComparerParams.FirstWorkItemOfNextRev = fWIAfterRev;
                        logic.WorkItemComparerParams.FirstBaselineCreationTime = firstBaselineCreationTime;
                        logic.WorkItemComparerParams.IsSummarize = isSumarize;
                        logic.WorkItemComparerParams.ShowAllWorkItems = showAllWorkItems;
                        // The definition is looked up separately for each item, using that item's
                        // own Type.
                        IServerElementDefinition firstDef = mPersistenceServer.ServerElements.GetDefinition(fWI.Type);
                        logic.WorkItemComparerParams.FirstWorkItemDef = firstDef;

                        // The comparison result travels in Tag. A Tag of another type makes the
                        // cast throw, which the catch below turns into a failed result; a null Tag
                        // is simply skipped.
                        BaselineWorkItemComparisonResult workItemCompareResult = (BaselineWorkItemComparisonResult)logic.ExecuteWorkItemComparisonForReport().Tag;
                        if (workItemCompareResult != null)
                        {
                            workItemCompareResult.IsOpposite = false;
                            compareResult.Add(workItemCompareResult);
                        }
                    }
                }

                result = new OperationResult(OperationStatusTypes.Success, compareResult);
            }
            catch (Exception ex)
            {
                // Both the exception object and its message are kept, so callers can report the
                // cause.
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
                result.Message = ex.Message;
            }
            return result;
        }
    }
}
