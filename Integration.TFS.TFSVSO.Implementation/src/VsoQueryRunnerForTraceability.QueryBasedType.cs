/*
 * Builds and runs the work item queries behind a horizontal traceability matrix whose levels each
 * come from a saved query. SetWorkItemIdsInQueryBasedTypeModel fills each level's WorkItemIds from
 * its saved query. CreateLinkedQueryStringForQueryBasedType turns those ID lists into WIQL link
 * queries, so the IDs must be filled in first. RunQueryForHorizontal executes one resulting
 * QueryOutput through a WorkItemTrackingHttpClient, turns the returned work items into matrix
 * rows, walks their links and then attaches test results.
 * SetTestResultFieldInDataSourceForQueryBasedType adds the test result column level by level from
 * TestResultFetchedData, and GetQueryFirstLevelWorkItemIDs reads a saved query's root IDs and all
 * of its target IDs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;


using torneTo.Web.Common;

namespace Integration.TFS.TFSVSO.Implementation
{
    internal partial class VsoQueryRunnerForTraceability : VsoQueryRunner
    {
        #region Private Methods

        /// <summary>
        /// Returns the WIQL strings and matching QueryOutput objects in the same order, one per
        /// starting level. A null or empty field list gives a tuple of two nulls rather than empty
        /// lists.
        /// </summary>
        private Tuple<List<string>, List<QueryOutput>> CreateLinkedQueryStringForQueryBasedType(List<HorizontalMatrixQueryBasedTypeField> hmCustomFields, 
            List<int> specificWIIds,
            bool isSpecificWorkItems = false)
        {
            var qryStrings = new List<string>();
            var queryOutputCollection = new List<QueryOutput>();
            torneTo.Web.Common.DebugLogger.LogInfo("QueryRunnerForTraceability.CreateLinkedQueryStringForQueryBasedType1() Start");
            try
            {
                if (hmCustomFields == null || hmCustomFields.Count == 0)
                {
                    return new Tuple<List<string>, List<QueryOutput>>(null, null);
                }
                // Without specific work items, the last level has no later level to link to, so
                // Count - 1 queries are built. For example, three levels give queries starting at
                // levels 0 and 1, and a single level gives none, so both returned lists come back
                // empty.
                int qryItrationCount = (isSpecificWorkItems && specificWIIds != null) ? 1 : hmCustomFields.Count - 1;

                for (int outerInd = 0; outerInd < qryItrationCount; outerInd++)
                {
                    List<string> workItems = new List<string>();
                    string wiLinkTypeQry;
                    // This flag is never changed below, so every query string gets the
                    // mode(MayContain) clause.
                    bool ismayContainRequired = true;
                    var fields = new List<HorizontalMatrixQueryBasedTypeField>();
                    // The labels and the field sub-list both run from outerInd to the end, so each
                    // QueryOutput describes only the levels its own query reaches.
                    fields = hmCustomFields.GetRange(outerInd, hmCustomFields.Count - outerInd);
                    for (int runningInd = outerInd; runningInd < hmCustomFields.Count; runningInd++)
                    {
                        workItems.Add(hmCustomFields[runningInd].QueryLabel);
                    }

                    // For a starting level after the first, the source side is the literal text
                    // @ids, not a list of IDs. Only the first query puts real source IDs into the
                    // string.
                    if (outerInd > 0)
                    {
                        var ids = new List<int>();
                        if (outerInd + 1 < hmCustomFields.Count)
                        {
                            for (int runningInd = outerInd + 1; runningInd < hmCustomFields.Count; runningInd++)
                            {
                                ids.AddRange(hmCustomFields[runningInd].WorkItemIds);
                            }
                        }
                        // The target side is the distinct union of the WorkItemIds of every level
                        // after outerInd, in first-seen order. For example, later levels holding
                        // [3] and [4,3] give "3,4".
                        ids = ids.Distinct().ToList();
                        string strIDs = String.Join(",", ids);
                        wiLinkTypeQry =
                            string.Format(
                                "SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks WHERE [Source].[System.Id] in (@ids) AND [Target].[System.Id] in ({0})",
                                strIDs);
                    }
                    else
                    {
                        var ids = new List<int>();
                        if (outerInd + 1 < hmCustomFields.Count)
                        {
                            for (int runningInd = outerInd + 1; runningInd < hmCustomFields.Count; runningInd++)
                            {
                                ids.AddRange(hmCustomFields[runningInd].WorkItemIds);
                            }
                        }
                        ids = ids.Distinct().ToList();
                        string strIDs = String.Join(",", ids);
                        // The first query takes its source IDs from level 0's WorkItemIds as they
                        // stand, without removing duplicates.
                        string fisrstLevelIDs = String.Join(",", hmCustomFields[outerInd].WorkItemIds);
                        wiLinkTypeQry =
                            string.Format(
                                "SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks WHERE [Source].[System.Id] in ({0}) AND [Target].[System.Id] in ({1})",
                                fisrstLevelIDs, strIDs);
                    }
                    int innerInd = outerInd + 1;
                    var linktypeCollection = new List<string>();
                    for (int runningInd = innerInd; runningInd < hmCustomFields.Count; runningInd++)
                    {
                        // Each later level contributes its own link types plus those of any
                        // further level with the same QueryLabel. If the allow-all constant
                        // appears among them, that level's set shrinks to that constant alone.
                        var curField = hmCustomFields[runningInd];

                        var linkTypeList = new List<string>();
                        if (curField.LinkTypes != null && curField.LinkTypes.Count > 0)
                        {
                            linkTypeList.AddRange(curField.LinkTypes);
                        }

                        for (int nInd = runningInd + 1; nInd < hmCustomFields.Count; nInd++)
                        {
                            if (hmCustomFields[nInd].QueryLabel == curField.QueryLabel)
                            {
                                if (hmCustomFields[nInd].LinkTypes != null && hmCustomFields[nInd].LinkTypes.Count > 0)
                                    linkTypeList.AddRange(hmCustomFields[nInd].LinkTypes);
                            }
                        }

                        var tempSet = linkTypeList.Distinct().ToList();
                        if (tempSet != null && tempSet.Count > 0 && tempSet.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                        {
                            tempSet = new List<string> { CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL };
                        }

                        linktypeCollection.AddRange(tempSet);
                    }
                    List<string> fullLinkTypeCollection = linktypeCollection.Distinct().ToList();
                    string linkTypeFilterQry = string.Empty;
                    // A link type filter is added only when not running for specific work items,
                    // when some type was collected, and when allow-all is absent. One type gives
                    // "= 'X'", several give "In ('X','Y')", and single quotes are doubled so each
                    // name stays a single WIQL string literal.
                    if (!isSpecificWorkItems && fullLinkTypeCollection != null && fullLinkTypeCollection.Count > 0 && !fullLinkTypeCollection.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                    {
                        bool applyEqualOperatorForLinkType = fullLinkTypeCollection.Count == 1;
                        string operatorType = applyEqualOperatorForLinkType ? " = " : " In (";
                        string endBracketType = applyEqualOperatorForLinkType ? "" : ")";
                        string linkTypeReps = String.Format("'{0}'", string.Join("','", fullLinkTypeCollection.Select(linkType => linkType == null ? null : linkType.Replace("'", "''"))));
                        linkTypeFilterQry = string.Format(" AND [System.Links.LinkType] {0}{1}{2} ",
                            operatorType, linkTypeReps, endBracketType);
                    }

                    var mayContainQryChunk = ismayContainRequired ? "mode(MayContain)" : "";

                    // The final string is assembled as the base query, then the optional link
                    // filter, then the mode clause, then ORDER BY [System.Id].
                    wiLinkTypeQry = string.Format("{0} {1} {2} ORDER BY [System.Id] ", wiLinkTypeQry, linkTypeFilterQry, mayContainQryChunk);

                    var queryOutput = new QueryOutput
                    {
                        QueryString = wiLinkTypeQry,
                        WorkItemTypes = workItems,
                        HorizontalMatrixQueryBasedTypeFields = fields,
                        LinkedWorkItemIDs = null,
                        IsSpecificWorkItems = isSpecificWorkItems
                    };
                    queryOutputCollection.Add(queryOutput);
                    qryStrings.Add(wiLinkTypeQry);
                    // With specific work items the loop count is already 1, and this break also
                    // ends the loop after the first query when specificWIIds is null.
                    if (outerInd == 0 && isSpecificWorkItems)
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the returned lists may hold just the queries built
                // before the failure.
                torneTo.Web.Common.DebugLogger.LogError(ex + " @ QueryRunnerForTraceability.CreateLinkedQueryStringForQueryBasedType1()");
            }
            torneTo.Web.Common.DebugLogger.LogInfo("QueryRunnerForTraceability.CreateLinkedQueryStringForQueryBasedType1() Start");
            return new Tuple<List<string>, List<QueryOutput>>(qryStrings, queryOutputCollection);
        }

        /// <summary>
        /// Resolves each field's saved query into work item IDs, writing them into the same field
        /// objects, and returns the same list. A field with an empty QueryGuid gets an empty ID
        /// list without any query being run.
        /// </summary>
        private List<HorizontalMatrixQueryBasedTypeField> SetWorkItemIdsInQueryBasedTypeModel(List<HorizontalMatrixQueryBasedTypeField> fields)
        {
            torneTo.Web.Common.DebugLogger.LogInfo("VsoQueryRunnerForTraceability.SetWorkItemIdsInQueryBasedTypeModel() Start");
            try
            {
                if (fields != null && fields.Count > 0)
                {
                    var taskList = new List<Task<List<int>>>();
                    foreach (var field in fields)
                    {
                        try
                        {
                            // The tasks are created unstarted; they run only inside
                            // CommonUtility.RunTaskPool.
                            Task<List<int>> task = null;
                            if (field.QueryGuid == System.Guid.Empty)
                            {
                                task = new Task<List<int>>(() => new List<int>());
                            }
                            else
                            {
                                task = new Task<List<int>>(() => GetWorkItemIdsFromQueryGuid(field.QueryGuid));
                            }
                            taskList.Add(task);
                        }
                        catch (Exception ex)
                        {
                            torneTo.Web.Common.DebugLogger.LogError(ex + "QueryRunnerForTraceability.SetWorkItemIdsInQueryBasedTypeModel() @ model.CustomRows");
                            continue;
                        }

                        // CommonUtility.RunTaskPool receives every task collected so far with 20
                        // as its second argument, and Wait blocks until the task it returns
                        // completes.
                        CommonUtility.RunTaskPool(taskList, 20).Wait();

                        // Results are copied by position, since the task at position i was added
                        // for fields[i]. If a task faulted, reading Result throws, and that field
                        // gets an empty ID list instead.
                        for (int index = 0; index < taskList.Count; index++)
                        {
                            try
                            {
                                fields[index].WorkItemIds = taskList[index].Result;
                            }
                            catch (Exception ex)
                            {
                                fields[index].WorkItemIds = new List<int>();
                                torneTo.Web.Common.DebugLogger.LogError(ex + "QueryRunnerForTraceability.SetWorkItemIdsInQueryBasedTypeModel() @ tasks");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                torneTo.Web.Common.DebugLogger.LogError(ex + " @ VsoQueryRunnerForTraceability.SetWorkItemIdsInQueryBasedTypeModel()");
            }
            torneTo.Web.Common.DebugLogger.LogInfo("VsoQueryRunnerForTraceability.SetWorkItemIdsInQueryBasedTypeModel() End");
                
            return fields;
            
        }
        /// <summary>
        /// Runs one QueryOutput's WIQL and builds matrix rows from the result. A null queryOutput
        /// or an empty query string throws ArgumentNullException before the try block, so the
        /// caller sees it.
        /// </summary>
        private HorizontalMatrixDataSource RunQueryForHorizontal(QueryOutput queryOutput, 
            List<HorizontalMatrixCustomField> hmCustomFields, 
            string dateTimeFormat = null, 
            float tzoffset = 0, 
            bool isTimeStampShow = true)
        {
            if (queryOutput == null || string.IsNullOrEmpty(queryOutput.QueryString))
            {
                throw new ArgumentNullException();
            }
            var wiCollection = new List<WorkItem>();
            var dataSource = new HorizontalMatrixDataSource();
            try
            {
                var qry = new Wiql { Query = queryOutput.QueryString };

                var wiTrackingClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                // The query runs in the scope of the team project, and .Result blocks until the
                // service answers.
                var result = wiTrackingClient.QueryByWiqlAsync(qry, _wiProject.TeamProjectInternal.Id).Result;

                bool isFlatQueryType = false;
                string qryType = queryOutput.QueryString;
                bool executeLinkTypeQry = true;

                isFlatQueryType = result.QueryType == QueryType.Flat;

                // For a flat result, rows are built directly from the returned items using only
                // hmCustomFields[0], and no link walking follows.
                if (isFlatQueryType)
                {
                    var workItems = result.WorkItems.ToArray();
                    wiCollection = GetWorkItemsByReferences(workItems, true);
                    queryOutput.WorkItemCollection = wiCollection;
                    queryOutput.IsFlatQueryType = true;
                    dataSource = ConvertToHorizontalMatrixDataSource(wiCollection, hmCustomFields[0], dateTimeFormat, tzoffset, isTimeStampShow);
                    executeLinkTypeQry = false;
                }
                else
                {
                    var wiLinks = result.WorkItemRelations.ToList();

                    // For a link result, target IDs are collected while skipping missing targets
                    // and ID 0, with duplicates removed. RunFlatQuery then fetches those work
                    // items, receiving the query text and the target list.
                    var targets = wiLinks.Where(wli => wli.Target != null && wli.Target.Id != 0).Select(wli => wli.Target.Id).Distinct().ToList();
                    wiCollection = RunFlatQuery(qryType, null, targets);
                    queryOutput.WorkItemCollection = wiCollection;
                    queryOutput.WorkItemLinkInfos = wiLinks;
                }

                if (executeLinkTypeQry)
                {
                    var linkTypes = new List<LinkTypeInfo>(WiProject.WorkItemLinkTypeEnds);
                    var productWorkItemCollection = queryOutput.WorkItemCollection;

                    // A null collection returns null straight away, which also skips the test
                    // result step at the end.
                    if (productWorkItemCollection == null)
                        return null;

                    var datasourceTemp = new HorizontalMatrixDataSource();

                    // Maps each work item type to the distinct union of CustomFields from every
                    // HmCustomFields entry of that type, compared ignoring case. The dictionary
                    // keys themselves are case-sensitive, so one type spelled two ways gets two
                    // entries holding the same list.
                    var dictWiTypeAndRequiredCF = new Dictionary<string, List<string>>();

                    for (int wiTypeCFIndex = 0; wiTypeCFIndex < queryOutput.HmCustomFields.Count; wiTypeCFIndex++)
                    {
                        var wiType = queryOutput.HmCustomFields[wiTypeCFIndex].WiType;
                        if (!string.IsNullOrEmpty(wiType) && !dictWiTypeAndRequiredCF.ContainsKey(wiType))
                        {
                            var requiredCFsForWIType = queryOutput.HmCustomFields.FindAll(x => string.Compare(x.WiType, wiType, StringComparison.CurrentCultureIgnoreCase) == 0).SelectMany(x => x.CustomFields).ToList();

                            dictWiTypeAndRequiredCF.Add(wiType, requiredCFsForWIType.Distinct().ToList());
                        }
                    }

                    for (int index = 0; index < productWorkItemCollection.Count; index++)
                    {
                        try
                        {
                            List<string> requiredCustomFieldValues = null;

                            var wiType = productWorkItemCollection[index].GetWorkItemType();

                            // Work items whose type has no entry in the map are left out of the
                            // matrix.
                            if (!dictWiTypeAndRequiredCF.ContainsKey(wiType))
                                continue;

                            requiredCustomFieldValues = dictWiTypeAndRequiredCF[wiType];

                            var workItemFieldCollection = WiProject.GetWorkItemFields(wiType);

                            var datum = ConvertToHorizontalMatrixWIModel(productWorkItemCollection[index], workItemFieldCollection, requiredCustomFieldValues, dateTimeFormat, tzoffset, isTimeStampShow);
                            // Rows with an id of 0 or below are dropped, and an item that throws
                            // is logged and skipped without stopping the loop.
                            if (datum != null && datum.id > 0)
                            {
                                datasourceTemp.Add(datum);
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }
                    }

                    // Execution reaches here only for non-flat results, so isFlatQueryType is
                    // false and WalkLinksForHorizontalMatrix receives -1.
                    bool hasLinkTypes = !isFlatQueryType;
                    // The rows are placed on queryOutput before the walk because queryOutput
                    // itself is passed to WalkLinksForHorizontalMatrix. The walk's result then
                    // replaces them.
                    queryOutput.LinkedMatrixDataSource = datasourceTemp;
                    datasourceTemp = this.WalkLinksForHorizontalMatrix(queryOutput, null, null, hasLinkTypes ? -1 : 2);
                    queryOutput.LinkedMatrixDataSource = datasourceTemp;

                    var queryOutputs = new List<QueryOutput>();
                    queryOutputs.Add(queryOutput);

                    // ProcessLinks receives this single output wrapped in a list, together with
                    // the project's link type ends.
                    ProcessLinks(queryOutput.WorkItemTypes, queryOutputs, datasourceTemp, linkTypes);
                    dataSource = datasourceTemp;

                }
            }
            catch (Exception ex)
            {
                // After an error, dataSource is still the empty instance or the flat result
                // already assigned, and execution continues.
                Helper.Log(LogLevel.Error, ex);
            }
            Stopwatch sWatch = new Stopwatch();
            sWatch.Start();
            // The test result step runs even after a caught error. Its timing is logged against
            // the count of mTestCaseIDForTestResult.
            dataSource = SetTestResultFieldInDataSource(dataSource, hmCustomFields);
            sWatch.Stop();
            Helper.Log(LogLevel.Info, string.Format("Time taken to TestCaseResult of work item count {0} is {1}:{2}:{3} min:secs:mil ", mTestCaseIDForTestResult.Count, sWatch.Elapsed.Minutes, sWatch.Elapsed.Seconds, sWatch.Elapsed.Milliseconds));
            return dataSource;
        }

        
        /// <summary>
        /// Works recursively: index names the hmCustomFields level that matches the current depth
        /// of dataSource, and each row's links are processed with index + 1. For example, rows at
        /// depth 0 use level 0, and their linked rows use level 1.
        /// </summary>
        private HorizontalMatrixDataSource SetTestResultFieldInDataSourceForQueryBasedType(HorizontalMatrixDataSource dataSource, List<HorizontalMatrixQueryBasedTypeField> hmCustomFields, int index)
        {
            torneTo.Web.Common.DebugLogger.LogInfo("QueryRunnerForTraceability.SetTestResultFieldInDataSourceForQueryBasedType() Start");

            if (dataSource == null || dataSource.Count == 0 || TestResultFetchedData == null || TestResultFetchedData.Count == 0 || hmCustomFields == null || hmCustomFields.Count == 0)
            {
                torneTo.Web.Common.DebugLogger.LogInfo("QueryRunnerForTraceability.SetTestResultFieldInDataSourceForQueryBasedType() End");
                return dataSource;
            }
            try
            {
                // If no level requests the test result column, the data source is returned
                // unchanged.
                int currentModelIndex = hmCustomFields.FindIndex(x => x.CustomFields.Contains(CONST_HORIZONTALMATRIX_TESTRESULT));
                if (currentModelIndex < 0)
                    return dataSource;
                foreach (var data in dataSource)
                {
                    try
                    {
                        // Once the depth passes the last level, indexing hmCustomFields throws.
                        // The catch logs it, and that row's links are not visited.
                        if (hmCustomFields[index].CustomFields.Contains(CONST_HORIZONTALMATRIX_TESTRESULT))
                        {
                            if (TestResultFetchedData.ContainsKey(data.id))
                            {
                                // The result is appended as a new tuple without checking for an
                                // existing test result entry on the row.
                                var customField = new Tuple<string, string>(CONST_HORIZONTALMATRIX_TESTRESULT, TestResultFetchedData[data.id]);
                                data.customFields.Add(customField);
                            }
                        }
                        if (data.links != null && data.links.Count != 0)
                        {
                            data.links = SetTestResultFieldInDataSourceForQueryBasedType(data.links, hmCustomFields, index + 1);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            torneTo.Web.Common.DebugLogger.LogInfo("QueryRunnerForTraceability.SetTestResultFieldInDataSourceForQueryBasedType() End");
            return dataSource;
        }

        /// <summary>
        /// This function finds work item IDs in first level of query based type function.
        /// It returns the list of first level target IDs and the list of all target IDs of the query.
        /// </summary>
        private Tuple<List<int>, List<int>> GetQueryFirstLevelWorkItemIDs(HorizontalMatrixQueryTypeField hmQueryTypeField)
        {
            Helper.Log(LogLevel.Info, "GetQueryFirstLevelWorkItemIDs Start");
            // Returns null, not an empty tuple, when the field is null, its QueryGuid is empty, or
            // it has no CustomRows. CustomRows are only checked here and never read.
            if (hmQueryTypeField == null
                || hmQueryTypeField.QueryGuid == System.Guid.Empty
                || hmQueryTypeField.CustomRows == null
                || hmQueryTypeField.CustomRows.Count == 0)
            {
                Helper.Log(LogLevel.Info, "GetQueryFirstLevelWorkItemIDs End");
                return null;
            }
            Stopwatch watch = Stopwatch.StartNew();

            var firstLevelTargetIds = new List<int>();
            var linkIds = new List<int>();

            try
            {
                var wiTrackingClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                // Runs the saved query by GUID, and .Result blocks. A null result raises an
                // exception that the catch below only logs, so two empty lists are returned.
                var queryResultTask = wiTrackingClient.QueryByIdAsync(WiProject.Id, hmQueryTypeField.QueryGuid);
                var vsoQueryResult = queryResultTask.Result;
                WorkItemReference[] wiLinkInfos = null;

                if (vsoQueryResult == null)
                {
                    throw new Exception("Unable to get Query having GUID: " + hmQueryTypeField.QueryGuid.ToString());
                }

                // In a flat result every item counts as first level, and both tuple entries refer
                // to the same list until the deduplication below.
                if (vsoQueryResult.QueryType == QueryType.Flat)
                {
                    wiLinkInfos = vsoQueryResult.WorkItems.ToArray();
                    foreach (var wi in wiLinkInfos)
                    {
                        if (!firstLevelTargetIds.Contains(wi.Id))
                        {
                            firstLevelTargetIds.Add(wi.Id);
                        }
                    }
                    linkIds = firstLevelTargetIds;
                }
                else
                {
                    var wiLinks = vsoQueryResult.WorkItemRelations.ToList();

                    // A root relation is one with no source or a source ID of 0. For example,
                    // relations (none→5), (5→7), (none→3) and (3→7) give first level [5,3] and all
                    // targets [5,7,3].
                    firstLevelTargetIds = wiLinks.Where(wi => (wi.Source == null || wi.Source.Id == 0) && wi.Target != null).Select(wli => wli.Target.Id).Distinct().ToList();
                    linkIds = wiLinks.Where(wi => wi.Target != null).Select(wli => wli.Target.Id).Distinct().ToList();
                }

            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            // Sorting and deduplication happen only when the first level is non-empty. After the
            // example above, the lists become [3,5] and [3,5,7]; otherwise linkIds are returned in
            // query order.
            if (firstLevelTargetIds.Count > 0)
            {
                firstLevelTargetIds.Sort();
                firstLevelTargetIds = firstLevelTargetIds.Distinct().ToList();

                linkIds.Sort();
                linkIds = linkIds.Distinct().ToList();
            }
            watch.Stop();
            Helper.Log(LogLevel.Info, String.Format("Time taken to GetQueryFirstLevelWorkItemIDs is {0}:{1}:{2} min:secs:mil ", watch.Elapsed.Minutes, watch.Elapsed.Seconds, watch.Elapsed.Milliseconds));
            var idsTuple = new Tuple<List<int>, List<int>>(firstLevelTargetIds, linkIds);
            Helper.Log(LogLevel.Info, "GetQueryFirstLevelWorkItemIDs End");
            return idsTuple;
            
        }
        #endregion
    }
}
