/*
 * Builds the horizontal traceability matrix from a chain of WIQL queries. Each later query is
 * narrowed to the IDs of work items of its configured type that earlier queries found. The results
 * become HorizontalMatrixWIModel rows, and each row's links are replaced by the matching rows from
 * downstream query results. RunQueryForHorizontal first fills every QueryOutput with its work
 * items, then walks the outputs from last to first, so ProcessLinks and GetWorkItemFromQueryOutput
 * find the downstream LinkedMatrixDataSource values already built. The filter helpers trim a
 * configured chain to the entries after a work item's own position, and gather the allowed link
 * types for each type or query label.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using torneTo.Web.Common;

namespace Integration.TFS.TFSVSO.Implementation
{
    internal partial class VsoQueryRunnerForTraceability : VsoQueryRunner
    {
        /// <summary>
        /// Returns the part of the configured chain that lies after currentWI's position, so the
        /// caller knows which levels can still follow it. Example: for the chain Epic, Feature,
        /// Task and a Feature with no link name, the result is just Task. A type that matches no
        /// entry leaves the whole chain in the result.
        /// </summary>
        private List<HorizontalMatrixCustomField> GetFilterdWITypeList(HorizontalMatrixWIModel currentWI, List<HorizontalMatrixCustomField> hmCustomFields)
        {
            // This empty list is what missing inputs get back, so callers always receive a
            // non-null list.
            List<HorizontalMatrixCustomField> filteredTypeList = new List<HorizontalMatrixCustomField>();
            if (currentWI == null || hmCustomFields == null || hmCustomFields.Count == 0)
            {
                return filteredTypeList;
            }

            // GetRange builds a new list, so the RemoveRange below never shortens the caller's
            // hmCustomFields.
            filteredTypeList = hmCustomFields.GetRange(0, hmCustomFields.Count);

            string wiType = currentWI.wiType;
            string linkType = currentWI.linkRefName;

            int index = -1;
            // With no link name only the type is compared. With one, an entry also matches if it
            // has no LinkTypes, holds the allow-all marker, or lists that link name. Only the
            // first matching entry counts.
            if (string.IsNullOrEmpty(linkType))
            {
                index = filteredTypeList.FindIndex(x => x.WiType == wiType);
            }
            else
            {
                index = filteredTypeList.FindIndex(x => x.WiType == wiType && (x.LinkTypes == null || x.LinkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL) || x.LinkTypes.Contains(linkType)));
            }

            if (index > -1)
            {
                // Drops the matched entry and every entry before it; a match at index 1 in a
                // three-entry chain removes two entries and leaves one.
                filteredTypeList.RemoveRange(0, index + 1);
            }

            return filteredTypeList;
        }

        /// <summary>
        /// Does the same trimming as GetFilterdWITypeList, but matches the work item's wiType
        /// against QueryLabel. Any exception is logged and the list built so far is returned, which
        /// may still be the untrimmed copy.
        /// </summary>
        private List<HorizontalMatrixQueryBasedTypeField> GetFilterdWITypeListForQueryBased(HorizontalMatrixWIModel currentWI, List<HorizontalMatrixQueryBasedTypeField> hmCustomFields)
        {
            DebugLogger.LogInfo("VsoQueryRunnerForTraceability.GetFilterdWITypeListForQueryBased() Start");
            List<HorizontalMatrixQueryBasedTypeField> filteredTypeList = new List<HorizontalMatrixQueryBasedTypeField>();
            try
            {
                if (currentWI == null || hmCustomFields == null || hmCustomFields.Count == 0)
                {
                    return filteredTypeList;
                }

                filteredTypeList = hmCustomFields.GetRange(0, hmCustomFields.Count);

                string wiType = currentWI.wiType;
                string linkType = currentWI.linkRefName;

                int index = -1;
                if (string.IsNullOrEmpty(linkType))
                {
                    index = filteredTypeList.FindIndex(x => x.QueryLabel == wiType);
                }
                else
                {
                    index = filteredTypeList.FindIndex(x => x.QueryLabel == wiType && (x.LinkTypes == null || x.LinkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL) || x.LinkTypes.Contains(linkType)));
                }

                if (index > -1)
                {
                    filteredTypeList.RemoveRange(0, index + 1);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogInfo("VsoQueryRunnerForTraceability.GetFilterdWITypeListForQueryBased() End");

            return filteredTypeList;
        }

        /// <summary>
        /// Maps each work item type in the chain to the link types it may be reached by. With
        /// includeFirstIndex false, entry 0 is not used as a key, so a one-entry chain yields an
        /// empty map.
        /// </summary>
        private Dictionary<string, List<string>> GetWIBasedLinkTypeFilters(List<HorizontalMatrixCustomField> hmCustomFields, bool includeFirstIndex)
        {
            Dictionary<string, List<string>> linkTypesBasedOnWIDic = new Dictionary<string, List<string>>();

            if (hmCustomFields == null || hmCustomFields.Count == 0)
            {
                return linkTypesBasedOnWIDic;
            }
            if (!includeFirstIndex && hmCustomFields.Count == 1)
            {
                return linkTypesBasedOnWIDic;
            }

            int startIndex = includeFirstIndex == true ? 0 : 1;
            for (int i = startIndex; i < hmCustomFields.Count; i++)
            {
                List<string> linkTypesToFilter = new List<string>();
                string wiType = hmCustomFields[i].WiType;
                // Each type is handled once, at its first occurrence. FindAll searches the whole
                // list, so with includeFirstIndex false, entry 0 still adds its link types when it
                // shares a type with a later entry.
                if (!linkTypesBasedOnWIDic.ContainsKey(wiType))
                {
                    var customFieldItem = hmCustomFields.FindAll(x => x.WiType == wiType).ToList();
                    if (customFieldItem != null && customFieldItem.Count > 0)
                    {
                        var linkedWITypes = customFieldItem.Select(wi => wi.LinkTypes).ToList();
                        if (linkedWITypes != null && linkedWITypes.Count > 0)
                        {
                            // A null LinkTypes list stands for the allow-all marker, so one
                            // unrestricted entry makes the whole type unrestricted.
                            var linkedWITypesAll = linkedWITypes.SelectMany(x => (IEnumerable<string>)x ?? new[] { CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL }).ToList();
                            // Entries that only have empty lists give an empty union, which is
                            // also treated as unrestricted. Example: entries with A and with A, B
                            // give A, B; entries with A and with null give only the allow-all
                            // marker.
                            if (linkedWITypesAll == null || linkedWITypesAll.Count == 0 || linkedWITypesAll.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                            {
                                linkTypesToFilter.Add(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL);
                            }
                            else
                            {
                                linkTypesToFilter = linkedWITypesAll.Distinct().ToList();
                            }
                        }
                    }

                    linkTypesBasedOnWIDic.Add(wiType, linkTypesToFilter);
                }
            }

            return linkTypesBasedOnWIDic;
        }

        /// <summary>
        /// The query-based counterpart, keyed by QueryLabel instead of WiType, with the same
        /// merging rules. A failure on one entry is logged and skips only that label; a failure
        /// outside the loop returns the map built so far.
        /// </summary>
        private Dictionary<string, List<string>> GetWIBasedLinkTypeFiltersForQueryBasedType(List<HorizontalMatrixQueryBasedTypeField> hmCustomFields, bool includeFirstIndex)
        {
            Dictionary<string, List<string>> linkTypesBasedOnWIDic = new Dictionary<string, List<string>>();
            try
            {
                if (hmCustomFields == null || hmCustomFields.Count == 0)
                {
                    return linkTypesBasedOnWIDic;
                }
                if (!includeFirstIndex && hmCustomFields.Count == 1)
                {
                    return linkTypesBasedOnWIDic;
                }

                int startIndex = includeFirstIndex == true ? 0 : 1;

                for (int i = startIndex; i < hmCustomFields.Count; i++)
                {
                    try
                    {
                        List<string> linkTypesToFilter = new List<string>();
                        string wiType = hmCustomFields[i].QueryLabel;
                        if (linkTypesBasedOnWIDic.ContainsKey(wiType))
                        {
                            continue;
                        }

                        var customFieldItem = hmCustomFields.FindAll(x => x.QueryLabel == wiType).ToList();
                        if (customFieldItem != null && customFieldItem.Count > 0)
                        {
                            var linkedWITypes = customFieldItem.Select(wi => wi.LinkTypes).ToList();
                            if (linkedWITypes != null && linkedWITypes.Count > 0)
                            {
                                var linkedWITypesAll = linkedWITypes.SelectMany(x => (IEnumerable<string>)x ?? new[] { CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL }).ToList();
                                if (linkedWITypesAll == null || linkedWITypesAll.Count == 0 || linkedWITypesAll.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                                {
                                    linkTypesToFilter.Add(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL);
                                }
                                else
                                {
                                    linkTypesToFilter = linkedWITypesAll.Distinct().ToList();
                                }
                            }
                        }

                        linkTypesBasedOnWIDic.Add(wiType, linkTypesToFilter);
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex + "QueryRunnerForTraceability.GetWIBasedLinkTypeFilters() In Loop");
                    }

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex + "QueryRunnerForTraceability.GetWIBasedLinkTypeFilters()");
            }

            return linkTypesBasedOnWIDic;
        }

        /// <summary>
        /// The same queryIndex addresses queries, hmCustomFields and queryOutputs, so entry n of
        /// each describes one level of the chain. Entries of the caller's queries list are
        /// overwritten with their resolved or blanked text.
        /// </summary>
        private HorizontalMatrixDataSource RunQueryForHorizontal(List<string> queries, List<HorizontalMatrixCustomField> hmCustomFields, List<QueryOutput> queryOutputs, string dateTimeFormat = null, float tzoffset = 0f, bool isTimeStampShow = true)
        {
            if (queries == null)
                throw new ArgumentNullException();
            
            // Holds the work items of every query that actually ran, in run order. Later queries
            // draw their source IDs from all of them, not only from the one before.
            List<List<WorkItem>> workItemCollections = new List<List<WorkItem>>();

            HorizontalMatrixDataSource horizontalDS = new HorizontalMatrixDataSource();

            try
            {
                // This parameter set is passed only to RunFlatQuery, for queries that return link
                // relations.
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("project", _wiProject.Name);

                int queryIndex = 0;
                foreach (var queryOutput in queryOutputs)
                {
                    var queryString = queryOutput.QueryString;

                    // The first query runs as written. Each later query is a template whose "@ids"
                    // token is replaced by the IDs of already-fetched items of this level's type.
                    if (queryIndex > 0)
                    {
                        var workItemType = hmCustomFields[queryIndex].WiType;
                        List<int> sourceWorkItemIDs = new List<int>();
                        foreach (var wiCollection in workItemCollections)
                        {
                            // Items of other types map to 0 and are filtered out right after, so
                            // only IDs of workItemType remain.
                            List<int> workitemIDsForSpecifyWorkItemType = wiCollection.Cast<WorkItem>().Select(wi =>
                            {
                                if (wi.GetWorkItemType() != workItemType) return 0;

                                return wi.Id.Value;
                            }).Where(id => id != 0).ToList();

                            sourceWorkItemIDs.AddRange(workitemIDsForSpecifyWorkItemType);
                        }

                        // With no source items, the query is blanked and skipped below. That level
                        // then adds no collection, and its QueryOutput gets no updated query or
                        // source IDs.
                        if (sourceWorkItemIDs.Count == 0)
                        {
                            queries[queryIndex] = string.Empty;
                        }
                        else
                        {
                            // Example: source IDs 12, 7, 12 become the text "12,7".
                            // SourceWorkItemIDs keeps the list with its duplicates;
                            // GetWorkItemFromQueryOutput later searches it by id.
                            List<int> duplicatesRemoved = sourceWorkItemIDs.Distinct().ToList();
                            string ids = string.Join(",", duplicatesRemoved);
                            queries[queryIndex] = queryString.Replace("@ids", ids);
                            queryOutput.UpdatedQueryString = queries[queryIndex];
                            queryOutput.SourceWorkItemIDs = sourceWorkItemIDs;
                        }
                    }

                    var query = queries[queryIndex];
                    // Blank queries, whether blanked above or passed in empty, only advance the
                    // index.
                    if (string.IsNullOrEmpty(query))
                    {
                        queryIndex++;
                        continue;
                    }

                    var wiql = new Wiql { Query = query };

                    // A new client is made for each query. Result blocks until the WIQL call
                    // completes, and a failed call throws into the outer handler, which ends the
                    // whole run.
                    WorkItemTrackingHttpClient witClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
					System.Threading.Tasks.Task<WorkItemQueryResult> workItemQueryResultTask = witClient.QueryByWiqlAsync(wiql, _wiProject.Id);
                    var result = workItemQueryResultTask.Result;

                    WorkItemReference[] workItemRefs = null;
                    List<WorkItem> workItemCollection;

                    // Flat queries list their items directly. Other query types return link
                    // relations, and the target IDs of those links are then fetched through
                    // RunFlatQuery.
                    if (result.QueryType == QueryType.Flat)
                    {
                        workItemRefs = result.WorkItems.ToArray();

                        workItemCollection = GetWorkItemsByReferences(workItemRefs, true);

                        queryOutput.WorkItemCollection = workItemCollection;
                        queryOutput.IsFlatQueryType = true;
                    }
                    else
                    {
                        var workItemLinkInfos = result.WorkItemRelations.ToList<WorkItemLink>();

                        // Remove the zero (0) root node, which represents "ROOT"
                        var linkedworkItemIDs = workItemLinkInfos.Select(wli => wli.Target.Id).Where(id => id != 0).Distinct().ToList();

                        workItemCollection = RunFlatQuery(query, parameters, linkedworkItemIDs);

                        queryOutput.WorkItemCollection = workItemCollection;
                        queryOutput.WorkItemLinkInfos = workItemLinkInfos;
                        queryOutput.IsFlatQueryType = false;
                    }

                    // Stores the Wiql that produced this level next to its results.
                    queryOutput.QueryForWorkItemType = wiql;

                    workItemCollections.Add(workItemCollection);

                    queryIndex++;
                }

                // Returns null, which skips the test result step, when no query ran or the first
                // query found no items.
                if (workItemCollections.Count <= 0)
                {
                    return null;
                }

                var firstQueryOutput = queryOutputs.FirstOrDefault();
                if (firstQueryOutput == null)
                {
                    return null;
                }

                var workItemCollectionFirst = firstQueryOutput.WorkItemCollection;
                if (workItemCollectionFirst == null || workItemCollectionFirst.Count <= 0)
                {
                    return null;
                }

                // Goes from last to first, so that when ProcessLinks runs for an earlier level,
                // the LinkedMatrixDataSource of each later level is already set.
                for (int queryResultIndex = queryOutputs.Count - 1; queryResultIndex >= 0; queryResultIndex--)
                {
                    var queryOutput = queryOutputs[queryResultIndex];
                    var workItemCollection = queryOutput.WorkItemCollection;
                    if (workItemCollection == null)
                    {
                        continue;
                    }

                    HorizontalMatrixDataSource horizontalDSForThisQueryResult = new HorizontalMatrixDataSource();

                    // Maps each work item type to the distinct union of CustomFields from all of
                    // this output's entries of that type. Empty type names are left out, and
                    // repeated ones are added once.
                    Dictionary<string, List<string>> customFieldHR = new Dictionary<string, List<string>>();

                    for (int hmCustomFieldItemIndex = 0; hmCustomFieldItemIndex < queryOutput.HmCustomFields.Count; hmCustomFieldItemIndex++)
                    {
                        var workItemType = queryOutput.HmCustomFields[hmCustomFieldItemIndex].WiType;

                        if (!string.IsNullOrEmpty(workItemType) && !customFieldHR.ContainsKey(workItemType))
                        {
                            var customFieldItem = queryOutput.HmCustomFields.FindAll(x => string.Equals(x.WiType, workItemType)).SelectMany(x => x.CustomFields).ToList();

                            customFieldHR.Add(workItemType, customFieldItem.Distinct().ToList());
                        }
                    }

                    for (int j = 0; j < workItemCollection.Count; j++)
                    {
                        try
                        {
                            // Only items of the current project become rows. An error while
                            // converting an item, such as a missing field, drops just that item.
                            if (workItemCollection[j].Fields["System.TeamProject"].ToString() == _wiProject.Name)
                            {
                                List<string> fieldsList = null;

                                var workItemType = workItemCollection[j].GetWorkItemType();
                                // A type with no configured entry gets a null field list.
                                if (customFieldHR.ContainsKey(workItemType))
                                {
                                    fieldsList = customFieldHR[workItemType];
                                }

                                horizontalDSForThisQueryResult.Add(ConvertToHorizontalMatrixWIModel(workItemCollection[j], WiProject.GetWorkItemFields(workItemType), fieldsList, dateTimeFormat, tzoffset, isTimeStampShow));
                            }
                        }
                        catch (Exception ex)
                        { }
                    }

                    // a single flat query has no links to walk, so its result is used as it is.
                    if (queryOutputs.Count == 1 && queryOutput.IsFlatQueryType)
                    {
                        queryOutput.LinkedMatrixDataSource = horizontalDSForThisQueryResult;

                        break;
                    }

                    // The walked result replaces this level's rows and is stored before
                    // ProcessLinks runs. Its links can then be swapped for rows taken from later
                    // levels.
                    horizontalDSForThisQueryResult = WalkLinksForHorizontalMatrix(queryOutput.WorkItemLinkInfos, queryOutput.HmCustomFields, null, horizontalDSForThisQueryResult, queryOutput.IsFlatQueryType ? 2 : -1, null, dateTimeFormat, tzoffset, isTimeStampShow);

                    queryOutput.LinkedMatrixDataSource = horizontalDSForThisQueryResult;

                    // Process Links
                    List<LinkTypeInfo> linkTypes = new List<LinkTypeInfo>(WiProject.WorkItemLinkTypeEnds);
                    // Each output gets its own new list of the project's link type ends.
                    ProcessLinks(queryOutput.WorkItemTypes, queryOutputs, horizontalDSForThisQueryResult, linkTypes);
                }

                // The caller gets the first level's data source, whose links now point to rows
                // pulled from later levels. If an exception interrupts the run before this line,
                // horizontalDS stays the empty source created above.
                horizontalDS = firstQueryOutput.LinkedMatrixDataSource;
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            //Set TestResult into HorizontalMatrix
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Runs even after a logged exception, on whatever horizontalDS holds at that point.
            // The logged count is mTestCaseIDForTestResult.Count, not the number of rows.
            horizontalDS = this.SetTestResultFieldInDataSource(horizontalDS, hmCustomFields);            
            stopwatch.Stop();

            Helper.Log(LogLevel.Debug, string.Format("Time taken to TestCaseResult of work item count {0} is {1}:{2}:{3} min:secs:mil ", this.mTestCaseIDForTestResult.Count, stopwatch.Elapsed.Minutes, stopwatch.Elapsed.Seconds, stopwatch.Elapsed.Milliseconds));

            return horizontalDS;
        }

        /// <summary>
        /// Replaces each link of every top-level row with the matching row from the query outputs,
        /// when one is found. A null data source is returned from unchanged.
        /// </summary>
        private void ProcessLinks(List<string> workItemTypes, List<QueryOutput> queryOutputs, HorizontalMatrixDataSource horizontalDS, List<LinkTypeInfo> linkTypes)
        {
            if (horizontalDS == null) return;

            List<string> workItemTypesFilteredList = new List<string>(workItemTypes);

            for (int c = 0; c < horizontalDS.Count; c++)
            {
                HorizontalMatrixWIModel model = horizontalDS[c];
                if (model != null && model.id > 0 && model.links != null && model.links.Count != 0)
                {
                    // process links by slices
                    int workItemCount = model.links.Count;
                    // Links are cut into slices of at most 10; 23 links give slices of 10, 10 and
                    // 3. GetRange copies the references, so the Remove and Add on model.links
                    // below do not disturb the loop over the slices.
                    var slices = new List<List<HorizontalMatrixWIModel>>();
                    var chunkSize = 10;
                    for (int i = 0; i < workItemCount; i += chunkSize)
                    {
                        slices.Add(model.links.GetRange(i, Math.Min(chunkSize, model.links.Count - i)));
                    }

                    foreach (var workitems in slices)
                    {
                        foreach (HorizontalMatrixWIModel wiModel in workitems)
                        {
                            if (wiModel != null && wiModel.id > 0)
                            {
                                #region Filter Logics

                                // The remaining type names are worked out again for each link,
                                // from a fresh copy of workItemTypes and the link's own type.
                                workItemTypesFilteredList = GetFilterdWITypeList(wiModel.wiType, new List<string>(workItemTypes));

                                #endregion

                                HorizontalMatrixWIModel foundWI = GetWorkItemFromQueryOutput(wiModel, queryOutputs, workItemTypesFilteredList, linkTypes);
                                if (foundWI != null && foundWI.id > 0)
                                {
                                    // A replaced link is removed and its replacement appended.
                                    // Replaced links therefore move to the end of model.links and
                                    // are not visited again, since the slices were taken earlier.
                                    model.links.Remove(wiModel);
                                    model.links.Add(foundWI);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the query output that holds the expanded form of a linked item, and returns a copy
        /// of that item limited to the remaining levels named in filteredTypes.
        /// </summary>
        private HorizontalMatrixWIModel GetWorkItemFromQueryOutput(HorizontalMatrixWIModel wiModel, List<QueryOutput> queryOutputs, List<string> filteredTypes, List<LinkTypeInfo> linkTypes)
        {
            // No levels remain, so a copy one level deep is returned.
            if (filteredTypes.Count == 0)
            {
                HorizontalMatrixWIModel copy = CreateCopy(wiModel, 1, null);
                return copy;
            }

            // Only the first output decides whether the results come from specific work items.
            bool isSpecificWorkItemsQueryResults = queryOutputs[0].IsSpecificWorkItems;

            // get the query output that contains the work item id that we're looking for
            var queryOutput = queryOutputs.FirstOrDefault(v => v.SourceWorkItemIDs != null && v.SourceWorkItemIDs.Contains(wiModel.id) && v.WorkItemTypes.Count == filteredTypes.Count + 1);
            // if not, decrese the expect filter types length and try to find again.
            if (queryOutput == null)
            {
                // Example: with three filtered types, the first search wants an output with four
                // types. This loop then tries 3, 2 and 1, and keeps the first output whose source
                // IDs contain the item.
                for (int i = filteredTypes.Count; i > 0; i--)
                {
                    queryOutput = queryOutputs.FirstOrDefault(v => v.SourceWorkItemIDs != null && v.SourceWorkItemIDs.Contains(wiModel.id) && v.WorkItemTypes.Count == i);
                    if (queryOutput != null)
                        break;
                }
            }

            if (queryOutput == null)
            {
                // if still not found, return a copy of current work item
                int copyDepth = filteredTypes.Count(t => t == wiModel.wiType);
                List<string> linkTypeFilter = null;
                // if it's not hierarchy query, set copy depth to below it's own type level.
                // for example: C1(Requirement) and C2(Task) - filteredTypes would be "Task", "Task", "Requirement", "Task".
                // if the copied work item is specific, we may want to keep this item to display, so set copyDepth to 1 to make shown as no children.
                if (isSpecificWorkItemsQueryResults)
                {
                    // For specific results the copy keeps every remaining level and is filtered by
                    // the remaining type names.
                    copyDepth = filteredTypes.Count;
                    linkTypeFilter = filteredTypes;
                }
                // Otherwise the depth is the number of remaining levels that share the item's own
                // type. With Task, Task, Requirement, Task and a Task item, the depth is 3.
                HorizontalMatrixWIModel copy = CreateCopy(wiModel, copyDepth, linkTypeFilter);
                return copy;
            }

            // The matching output may not have its rows built yet, as for an output earlier in the
            // list that the reverse walk has not reached.
            HorizontalMatrixDataSource dataSource = queryOutput.LinkedMatrixDataSource;
            if (dataSource == null)
            {
                // if not set link matrix yet, just use normal query output
                HorizontalMatrixWIModel targetWI = CreateCopy(wiModel, 1, null);
                return targetWI;
            }

            HorizontalMatrixWIModel foundWI = dataSource.Find(w => w.id == wiModel.id);
            if (foundWI != null)
            {
                // The found row belongs to another output's data source. Setting its link fields
                // changes that shared row, and the copy below carries those values along.
                foundWI.linkType = wiModel.linkType;
                foundWI.linkRefName = wiModel.linkRefName;
            }

            // we're going to use the next query results (linked query), so should copy depth with the next types length 
            HorizontalMatrixWIModel wi = CreateCopy(foundWI, filteredTypes.Count, null);
            return wi;
        }
    }
}
