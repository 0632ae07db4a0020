/*
 * Builds WIQL link queries for a horizontal traceability matrix from an ordered list of matrix
 * levels. It runs WIQL strings or saved queries through the work item tracking REST client and
 * turns the results into sorted ID lists or traceability work item models. CreateLinkedQueryString
 * produces one query per source level plus a matching QueryOutput record. GetWorkItemsByQuery
 * passes a query result to GetTMWorkItemModel, which fetches the items, can load their links
 * through CreateQueryString and GetWorkItemLinkInfo, and can start a background test-result task
 * held in mTaskTestCaseResultCol. Test-case outcomes are fetched once through
 * TestResultFetchedData and cached in mTestResultFetchedData. The query runners log and swallow
 * service failures, returning empty results, but throw on an empty guid or query string before any
 * call.
 */
using torneTo.Web.Common;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Integration.TFS.TFSVSO.Implementation
{
    partial class VsoQueryRunnerForTraceability : VsoQueryRunner
    {
        private Tuple< List<string>, List<QueryOutput>> CreateLinkedQueryString(List<HorizontalMatrixCustomField> hmCustomFields, List<int> specificWIIds, bool isSpecificWorkItems=false)
        {
            List<string> wiqlQueryList = new List<string>();
            List<QueryOutput> queryOutputCol = new List<QueryOutput>();
            // A null or empty level list returns a tuple of two nulls rather than two empty lists,
            // so callers must check for null.
            if (hmCustomFields == null || hmCustomFields.Count == 0)
            {
                return new Tuple<List<string>, List<QueryOutput>>(null,null);
            }


            string areaAndIterationClause = string.Empty;
            string areaAndIterationLstClause = string.Empty;
            string areaAndIterationRstClause = string.Empty;

            // Specific IDs need only the first level, so the loop runs once. Otherwise the last
            // level is never a source. One level without specific IDs gives 0, so both returned
            // lists are empty.
            int counter = isSpecificWorkItems && specificWIIds != null ? 1: hmCustomFields.Count - 1;
            // The two whole-list area/iteration clauses differ only in the first flag passed. The
            // first is used on the source side of queries for i > 0, and the second is appended to
            // the target side in the non-specific case. Both stay empty when the first level uses
            // the default area and iteration or is not a matrix work item type.
            if (!hmCustomFields[0].IsDefaultAreaIteration && hmCustomFields[0].IsHMWorkItemType)
            {
                areaAndIterationLstClause = GetHMAreaIterationClause(hmCustomFields, false, true);

                areaAndIterationRstClause = GetHMAreaIterationClause(hmCustomFields, true, true);
            }

            for (int i = 0; i < counter; i++)
            {
                string wiqlQuery;
                bool showHierarchy = true;
                // wiType starts with this level's source type. Every target type is appended
                // later, duplicates included, in level order.
                var wiType = new List<string>() { hmCustomFields[i].WiType };
                var customFields = new List<HorizontalMatrixCustomField>();
                // customFields holds this level and all later ones; for example, index 1 of four
                // levels gives levels 1 to 3.
                customFields = hmCustomFields.GetRange(i, hmCustomFields.Count - i);

                // Reset on every pass so an earlier level's clause is not reused. Whether it is
                // set depends on level i, but GetHMAreaIterationClause is given the whole list.
                areaAndIterationClause = string.Empty;
                List<int> linkedWIIDs = null;
                if (hmCustomFields[i].IsHMWorkItemType)
                {
                    areaAndIterationClause = GetHMAreaIterationClause(hmCustomFields, false, true);
                }

                // Deeper levels filter their sources by the literal @ids token, which this method
                // leaves in the string. Only @isSpecificWorkItems is replaced below.
                if (i > 0)
                {
                    wiqlQuery = $@"SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks WHERE ([Source].[System.Id] in (@ids) AND [Source].[System.WorkItemType] = '{EscapeWiqlValue(hmCustomFields[i].WiType)}' {areaAndIterationLstClause}) ";
                }
                else if (isSpecificWorkItems && specificWIIds!=null)
                {
                    string commaSeperatedIds = string.Join(",", specificWIIds);
                    // linkedWIIDs is recorded in the QueryOutput only in this branch; every other
                    // query carries null.
                    linkedWIIDs = specificWIIds;
                    // A single level has no targets, so a flat WorkItems query is used and
                    // showHierarchy is cleared, because mode(...) belongs only to WorkItemLinks
                    // queries.
                    if (hmCustomFields.Count == 1)
                    {
                        showHierarchy = false;
                        wiqlQuery = $@"SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItems WHERE ([System.Id] In ({commaSeperatedIds}) AND [System.WorkItemType] = '{EscapeWiqlValue(hmCustomFields[0].WiType)}') ";
                    }
                    else
                    {
                        //select all source: work item links 
                        wiqlQuery = $@"SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks WHERE ( [Source].[System.Id] In ({commaSeperatedIds}) AND @isSpecificWorkItems AND [Target].[System.Id] In ({commaSeperatedIds})) ";
                    }
                }
                else
                {
                    //select all source: work item links and related targets
                    wiqlQuery = $@"SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks WHERE ([Source].[System.TeamProject] = '{EscapeWiqlValue(WiProject.Name)}' AND [Source].[System.WorkItemType] = '{EscapeWiqlValue(hmCustomFields[i].WiType)}' {areaAndIterationClause} ) ";
                }

                // j is the first target level; each level from j onward adds its type as a target.
                int j = i + 1;

                //Get target wit
                var targetWITs = new Dictionary<string, List<string>>();
                var wiTypeLinkTypeTuple = new List<Tuple<string, List<string>>>();
                var linkTypes = new List<string>();
                var targetWiTypes = new List<string>();

                for (int k = j; k < hmCustomFields.Count; k++)
                {
                    var targetHmCustomField = hmCustomFields[k];
                    //assigning target wit
                    wiType.Add(targetHmCustomField.WiType);
                    // targetWiTypes is appended before the duplicate check, so repeated types
                    // appear here and are removed later with Distinct.
                    targetWiTypes.Add(targetHmCustomField.WiType);
                    var linkTypesLst = new List<string>();
                    // Only later targets are checked; the first target at j is never skipped.
                    if (k > j)
                    {
                        // skips if target is already added with qualifiers specified.
                        bool isContains = false;
                        // Starts at j, so a later target whose type already appeared anywhere from
                        // index j up to k-1 is skipped; its link types were already merged by the
                        // forward scan below when that earlier occurrence was processed.
                        for (int l = j; l < k; l++)
                        {
                            isContains = hmCustomFields[l].WiType == targetHmCustomField.WiType;
                            if (isContains) break;
                        }
                        if (isContains) continue;
                    }
                    // Link types are optional per level; a level with none adds nothing.
                    if (targetHmCustomField.LinkTypes != null && targetHmCustomField.LinkTypes.Count > 0)
                    {
                        linkTypesLst.AddRange(targetHmCustomField.LinkTypes);
                    }

                    // Merges link types from every later level of the same type. For types [A, B,
                    // C, B] at i = 0, B collects the link types of levels 1 and 3, and level 3 is
                    // then skipped by the check above.
                    for (int l = k + 1; l < hmCustomFields.Count; l++)
                    {
                        if (hmCustomFields[l].WiType == targetHmCustomField.WiType && hmCustomFields[l].LinkTypes != null && hmCustomFields[l].LinkTypes.Count > 0)
                        {
                            linkTypesLst.AddRange(hmCustomFields[l].LinkTypes);
                        }
                    }
                    //remove duplicate
                    var linkTypeCol = linkTypesLst.Distinct().ToList();

                    // If the allow-all marker is among the merged link types, it replaces the
                    // whole list, so [Parent, allow-all] becomes just [allow-all].
                    if (linkTypeCol != null && linkTypeCol.Count > 0 && linkTypeCol.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                    {
                        linkTypeCol = new List<string> { CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL };
                    }
                    // Keys stay unique because repeated types were skipped above, so Add does not
                    // throw here.
                    targetWITs.Add(targetHmCustomField.WiType, linkTypeCol);
                    linkTypes.AddRange(linkTypeCol);
                }

                // In specific mode the seed IDs already bound both ends. Source and target types
                // are limited to one set, the first level's type plus all targets, and no area,
                // iteration or link-type filter is added.
                if (isSpecificWorkItems)
                {
                    string wiTypeInClause = string.Empty;
                    targetWiTypes.Add(hmCustomFields[0].WiType);
                    // Both In clauses come from one deduplicated list. For example, first level
                    // Epic with targets Feature, Feature gives [Feature, Feature, Epic], then
                    // ('Feature','Epic'). The placeholder exists only when the WorkItemLinks
                    // branch with seed IDs was taken; otherwise Replace leaves the string
                    // unchanged.
                    if (hmCustomFields.Count > 1 && targetWiTypes.Count > 0) {
                        targetWiTypes = targetWiTypes.Distinct().ToList();
                        wiTypeInClause = $" AND [Target].[System.WorkItemType] In ('{String.Join("','", targetWiTypes.Select(t => EscapeWiqlValue(t)))}')";
                        string sourceWiTypeInClause = $" [Source].[System.WorkItemType] In ('{String.Join("','", targetWiTypes.Select(t => EscapeWiqlValue(t)))}')";
                        wiqlQuery = wiqlQuery.Replace("@isSpecificWorkItems",$"{sourceWiTypeInClause} {wiTypeInClause}");
                    }
                    else
                    {
                        // Removing the placeholder keeps the literal token out of the WHERE text.
                        wiqlQuery = wiqlQuery.Replace("@isSpecificWorkItems", "");
                    }

                }
                else if (hmCustomFields.Count > 1)
                {
                    string wiTypeInClause = string.Empty;
                    // Limits targets to the later levels' types and adds the target-side
                    // area/iteration clause in the same parentheses, ANDed to the source
                    // condition.
                    if (targetWiTypes.Count > 0)
                    {
                        wiTypeInClause = $" [Target].[System.WorkItemType] In ('{String.Join("','", targetWiTypes.Distinct().ToList().Select(t => EscapeWiqlValue(t)))}')";
                        wiqlQuery = wiqlQuery + $" AND ({wiTypeInClause} {areaAndIterationRstClause}) ";
                    }
                    else
                    {
                        wiqlQuery = wiqlQuery + $" {areaAndIterationRstClause} ";
                    }
                }

                // Merged link types are deduplicated again, because different target types can
                // share link types.
                var linkTypeList = linkTypes.Distinct().ToList();
                string linkTypeClause = string.Empty;
                // No link-type filter is added in specific mode or when any target allows all link
                // types. One type gives = 'X'; several give In ('X','Y').
                if (!isSpecificWorkItems && linkTypeList != null && linkTypeList.Count > 0 && !linkTypeList.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                {
                    bool isSingle = linkTypeList.Count == 1;
                    string startingClause = isSingle ? " = " : " In (";
                    string endingClause = isSingle ? "" : ")";
                    string inClauseValues = $"'{String.Join("','", linkTypeList.Select(t => EscapeWiqlValue(t)))}'";
                    linkTypeClause = $" AND [System.Links.LinkType] {startingClause}{inClauseValues}{ endingClause} ";
                }
                

                // mode(MayContain) keeps source items that meet the source criteria even when they
                // have no matching links, so unlinked items still appear as matrix rows.
                string hierarchyMode = showHierarchy ? "mode(MayContain)" : "";

                // The link-type clause follows the target filters, so it is ANDed onto the whole
                // WHERE before the mode and ORDER BY.
                wiqlQuery = $@"{wiqlQuery} {linkTypeClause} {hierarchyMode} ORDER BY [System.Id] ";

                // Each record pairs the finished query with the types it covers (source first) and
                // the levels from i onward.
                QueryOutput queryOutput = new QueryOutput()
                {
                    QueryString = wiqlQuery,
                    WorkItemTypes = wiType,
                    HmCustomFields = customFields,
                    LinkedWorkItemIDs = linkedWIIDs,
                    IsSpecificWorkItems = isSpecificWorkItems
                };
                // Both lists are appended together, so they keep the same length and index order.
                queryOutputCol.Add(queryOutput);
                wiqlQueryList.Add(wiqlQuery);

                // In specific mode only the first level is queried, even when the seed list is
                // null and counter is larger.
                if (i == 0 & isSpecificWorkItems) break; //Specific work items single level
            }

            return new Tuple<List<string>, List<QueryOutput>>(wiqlQueryList, queryOutputCol);
        }

        /// <summary>
        /// On first access, fetches test results for the IDs in mTestCaseIDForTestResult and caches
        /// them in mTestResultFetchedData. Later reads return the cache, so IDs added afterwards
        /// are not fetched. With no IDs and nothing cached it returns null, not an empty
        /// dictionary. Reading Count requires mTestCaseIDForTestResult to be non-null.
        /// </summary>
        private Dictionary<int, string> TestResultFetchedData
        {
            get
            {
                if (mTestResultFetchedData != null || mTestCaseIDForTestResult.Count == 0)
                {
                    return mTestResultFetchedData;
                }
                mTestResultFetchedData = GetTestCaseModelFromServer(mTestCaseIDForTestResult);
                return mTestResultFetchedData;
            }
        }

        /// <summary>
        /// Requests detailed test-case data for the given IDs with the flags true, false, false,
        /// then reduces it to one result string per test case ID through ConvertTestCaseModel.
        /// </summary>
        private Dictionary<int,string> GetTestCaseModelFromServer(List<int> testCaseIDs)
        {
            var testCaseDetailedCol = WiProject.GetTestCaseDetailsFromTestProject(testCaseIDs, true, false, false);
            Dictionary<int, string> convertedResult = ConvertTestCaseModel(testCaseDetailedCol);
            return convertedResult;
        }

        /// <summary>
        /// Maps each test case ID to its results, each written as Outcome:Configuration and joined
        /// with ' \ '. Results Passed on Windows and Failed on Linux give 'Passed:Windows \
        /// Failed:Linux'. A null or empty collection yields an empty dictionary.
        /// </summary>
        private Dictionary<int, string> ConvertTestCaseModel(TestCaseDetailedCollection testCaseDetailCol)
        {
            if (testCaseDetailCol == null || testCaseDetailCol.Count == 0)
            {
                return new Dictionary<int, string>();
            }

            Dictionary<int, string> wiIDTestResult = new Dictionary<int, string>();
            TestCaseDetailedInfo testCase = null;
            List<string> testResultCol = null;
            int testCaseID = -1;
            for (int i = 0; i < testCaseDetailCol.Count; i++)
            {
                testCase = testCaseDetailCol[i];
                //Test case ID is there and one or more Test results are there
                if (testCase != null &&  testCase.TestCaseID> 0 && testCase.TestCaseResults != null && testCase.TestCaseResults.Count != 0 )
                {
                    testCaseID = testCase.TestCaseID;
                    testResultCol = new List<string>();
                    foreach (var item in testCase.TestCaseResults)
                    {
                        if (item != null)
                        {
                            // A result is kept if either part is set, so Outcome 'Passed' with no
                            // configuration becomes 'Passed:'. A result with both parts empty is
                            // dropped.
                            if (!string.IsNullOrEmpty(item.Outcome)|| !string.IsNullOrEmpty(item.ConfigurationName))
                            {
                                testResultCol.Add($"{item.Outcome}:{item.ConfigurationName}");
                            }
                        }
                    }
                    string convertedFinalResult = string.Join(" \\ ",testResultCol) ;
                    // When an ID occurs more than once, only its first non-empty string is kept. A
                    // test case whose results were all dropped gets no key.
                    if (!string.IsNullOrEmpty(convertedFinalResult) && !wiIDTestResult.ContainsKey(testCaseID))
                    {
                        wiIDTestResult[testCaseID] = convertedFinalResult;
                    }
                }
            }
            return wiIDTestResult;
        }

        /// <summary>
        /// Runs a saved query by guid and returns the distinct work item IDs it yields, sorted
        /// ascending. An empty guid throws before any network call. A failure of the query itself
        /// is logged and yields an empty list. The call blocks on .Result.
        /// </summary>
        private List<int> GetWorkitemIDs(Guid queryGuid, bool includeAllLinkIDs)
        {
            List<int> workItemIDs = new List<int>();
            Helper.Log(LogLevel.Debug, "GetWorkItemIDs Start");

            if (queryGuid == Guid.Empty)
            {
                Helper.Log(LogLevel.Debug, "GetWorkItemIDs End");
                throw new ArgumentNullException("queryGuid", "Query guid should not be empty");
            }


            // The timing log prints only the minutes, seconds and milliseconds parts of the
            // elapsed time, so hours are not shown.
            var tokenStopWatch = Stopwatch.StartNew();
            try
            {
                // A new client is created on every call from the stored connection parameters and
                // their credentials.
                var wiTrackingClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                WorkItemQueryResult workItemQueryResult = wiTrackingClient.QueryByIdAsync(_wiProject.TeamProjectInternal.Id, queryGuid).Result;
                workItemIDs = GetWorkitemIDs(workItemQueryResult, includeAllLinkIDs);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Debug, "GetWorkItemIDs");
                Helper.Log(LogLevel.Error, ex);
            }
            tokenStopWatch.Stop();
            Helper.Log(LogLevel.Debug, $"Time taken to GetWorkitemIDs is {tokenStopWatch.Elapsed.Minutes}:{tokenStopWatch.Elapsed.Seconds}:{tokenStopWatch.Elapsed.Milliseconds} min:secs:mil ");
            Helper.Log(LogLevel.Debug, "GetWorkitemIDs End");
            return workItemIDs;
        }

        /// <summary>
        /// Works like the guid overload but runs an ad hoc WIQL string in the current project. A
        /// null or empty string throws ArgumentNullException; other failures are logged and give an
        /// empty list. This overload logs no timing.
        /// </summary>
        private List<int> GetWorkitemIDs(string queryString, bool includeAllLinkIDs)
        {
            List<int> workItemIDs = new List<int>();



            if (string.IsNullOrEmpty(queryString))
            {
                Helper.Log(LogLevel.Debug, "GetWorkItemIDs");
                throw new ArgumentNullException("queryString", "Query string should not be empty");
            }


            try
            {
                Wiql newWiql = new Wiql()
                {
                    Query = queryString
                };

                var wiTrackingClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                WorkItemQueryResult workItemQueryResult = wiTrackingClient.QueryByWiqlAsync(newWiql, _wiProject.TeamProjectInternal.Id).Result;
                workItemIDs = GetWorkitemIDs(workItemQueryResult, includeAllLinkIDs);

            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Debug, "GetWorkItemIDs");
                Helper.Log(LogLevel.Error, ex);
            }

            return workItemIDs;
        }

        /// <summary>
        /// Extracts IDs from either result shape. A flat query gives its work item references
        /// directly; a link query gives its relations. With includeAllLinkIDs, every non-null
        /// source and target is taken. Otherwise only the targets of rows without a source (null or
        /// ID 0), which are the top-level rows of a link result, are taken, and only when the
        /// target ID is positive.
        /// </summary>
        private List<int> GetWorkitemIDs(WorkItemQueryResult workItemQueryResult, bool includeAllLinkIDs)
        {
            Helper.Log(LogLevel.Debug, "GetWorkItemIDs Start");
            List<int> perams = new List<int>();

            WorkItemReference[] ids = null;
            if (workItemQueryResult.QueryType == QueryType.Flat)
            {
                ids = workItemQueryResult.WorkItems.ToArray();
            }
            else
            {
                List<WorkItemLink> lst = workItemQueryResult.WorkItemRelations.ToList();
                List<WorkItemReference> workItemRefs = new List<WorkItemReference>();
                if (includeAllLinkIDs)
                {
                    lst.ForEach(link =>
                    {
                        if (link.Source != null)
                        {
                            workItemRefs.Add(link.Source);
                        }
                        if (link.Target != null)
                        {
                            workItemRefs.Add(link.Target);
                        }
                    });
                }
                else
                {
                    lst.ForEach(link =>
                    {
                        if (link.Source == null || link.Source.Id == 0)
                        {
                            if (link.Target != null && link.Target.Id > 0)
                            {
                                workItemRefs.Add(link.Target);
                            }
                        }
                    });
                }
                ids = workItemRefs.ToArray();
            }

            // Duplicates are dropped as IDs are added. Links 5→9 and 5→7 with all link IDs give 5,
            // 9, 7, which Sort turns into 5, 7, 9.
            foreach (WorkItemReference workItemReference in ids)
            {
                if (!perams.Contains(workItemReference.Id))
                {
                    perams.Add(workItemReference.Id);
                }
            }

            perams.Sort();
            perams = perams.Distinct().ToList();
            Helper.Log(LogLevel.Debug, "GetWorkItemIDs End");
            return perams;
        }

        /// <summary>
        /// Runs a saved query by guid and converts its result with GetTMWorkItemModel. Failures are
        /// logged and an empty collection is returned.
        /// </summary>
        private TraceabilityWIModelCollection GetWorkItemsByQuery(Guid queryGuid, bool traverseLinks, List<string> linkTypes, List<int> linkedWIIDs, bool fetchOnlyTopLevelWI)
        {
            Helper.Log(LogLevel.Debug, "GetWorkItemsByQuery Start");
            TraceabilityWIModelCollection resultWorkItemCols = new TraceabilityWIModelCollection();
            var tokenStopWatch = Stopwatch.StartNew();
            try
            {
                var wiTrackingClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                WorkItemQueryResult workItemQueryResult = wiTrackingClient.QueryByIdAsync(_wiProject.TeamProjectInternal.Id, queryGuid).Result;
                resultWorkItemCols =GetTMWorkItemModel(workItemQueryResult, traverseLinks, linkTypes, linkedWIIDs, fetchOnlyTopLevelWI);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            tokenStopWatch.Stop();
            Helper.Log(LogLevel.Debug, $"Time taken to GetWorkItemsByQuery is {tokenStopWatch.Elapsed.Minutes}:{tokenStopWatch.Elapsed.Seconds}:{tokenStopWatch.Elapsed.Milliseconds} min:secs:mil ");
            Helper.Log(LogLevel.Debug, "GetWorkItemsByQuery End");
            return resultWorkItemCols;
        }

        /// <summary>
        /// Runs an ad hoc WIQL string, such as those from CreateLinkedQueryString, and converts the
        /// result with GetTMWorkItemModel. The string is not checked here; failures are logged and
        /// an empty collection is returned.
        /// </summary>
        private TraceabilityWIModelCollection GetWorkItemsByQuery(string queryString, bool traverseLinks, List<string> linkTypes, List<int> linkedWIIDs, bool fetchOnlyTopLevelWI)
        {
            Helper.Log(LogLevel.Debug, "GetWorkItemsByQuery Start");
            TraceabilityWIModelCollection resultWorkItemCols = new TraceabilityWIModelCollection();
            var tokenStopWatch = Stopwatch.StartNew();
            try
            {
                Wiql wiql = new Wiql()
                {
                    Query = queryString
                };
                var wiTrackingClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                WorkItemQueryResult workItemQueryResult = wiTrackingClient.QueryByWiqlAsync(wiql, _wiProject.TeamProjectInternal.Id).Result;
                IEnumerable<WorkItemLink> workItemRelations = workItemQueryResult.WorkItemRelations;
                if (workItemRelations != null && workItemRelations.Count() > 0)
                {
                    var intList = workItemRelations.Select(x => x.Target.Id).ToList();
                }
                resultWorkItemCols = GetTMWorkItemModel(workItemQueryResult, traverseLinks, linkTypes, linkedWIIDs, fetchOnlyTopLevelWI);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            tokenStopWatch.Stop();
            Helper.Log(LogLevel.Debug, $"Time taken to GetWorkItemsByQuery is {tokenStopWatch.Elapsed.Minutes}:{tokenStopWatch.Elapsed.Seconds}:{tokenStopWatch.Elapsed.Milliseconds} min:secs:mil ");
            Helper.Log(LogLevel.Debug, "GetWorkItemsByQuery End");
            return resultWorkItemCols;
        }

        /// <summary>
        /// Fetches the full work items behind a query result and converts them to the traceability
        /// model. For a link result, fetchOnlyTopLevelWI takes only the targets of source-less
        /// rows; otherwise every positive source and every target is taken. When traverseLinks is
        /// set and linkedWIIDs is non-empty, it also loads links among the fetched IDs and can
        /// start the test-result task. Errors are logged and an empty collection is returned.
        /// </summary>
        private TraceabilityWIModelCollection GetTMWorkItemModel(WorkItemQueryResult workItemQueryResult, bool traverseLinks, List<string> linkTypes, List<int> linkedWIIDs, bool fetchOnlyTopLevelWI)
        {
            DebugLogger.LogInfo("VsoQueryRunnerForTraceability.GetTMWorkItemModel() Start");
            TraceabilityWIModelCollection workItemWIModelCol = new TraceabilityWIModelCollection();
            try
            {
                var perfLogSw = new Stopwatch();
                perfLogSw.Start();
                List<WorkItem> workItemCol = null;
                // Link traversal below needs a non-empty linkedWIIDs; null or empty turns it off
                // even when traverseLinks is true.
                bool isLinkedWorkItems = linkedWIIDs != null && linkedWIIDs.Count > 0;
                List<int> wiIDs = new List<int>();
                // For flat results the IDs come from the fetched items, so references the fetch
                // did not return are not listed, and items with no Id are skipped.
                if (workItemQueryResult.QueryType == QueryType.Flat)
                {
                    WorkItemReference[] workItemRefsArr = workItemQueryResult.WorkItems.ToArray();
                    workItemCol = GetWorkItemsByReferences(workItemRefsArr);

                    if (workItemCol != null && workItemCol.Count > 0)
                    {
                        int wiID = -1;
                        foreach (WorkItem item in workItemCol)
                        {
                            if (item.Id.HasValue)
                            {
                                wiID = (int)item.Id;
                                wiIDs.Add(wiID);
                            }
                        }
                    }
                }
                else
                {
                    List<WorkItemLink> lst = workItemQueryResult.WorkItemRelations.ToList();
                    if (fetchOnlyTopLevelWI)
                    {
                        foreach (var item in lst)
                        {
                            if (item.Source == null || item.Source.Id == 0)
                            {
                                wiIDs.Add(item.Target.Id);
                            }
                        }
                    }
                    else
                    {
                        // This list can hold repeats; a parent linked to two children appears
                        // twice as a source. It is sorted and deduplicated only in the traversal
                        // branch.
                        foreach (var item in lst)
                        {
                            if (item.Source != null && item.Source.Id > 0)
                            {
                                wiIDs.Add(item.Source.Id);
                            }
                            wiIDs.Add(item.Target.Id);
                        }
                    }
                    workItemCol = GetWorkitemByIDs(wiIDs, true);
                }
               
                List<WorkItemLink> workItemLinkCol = null;
                List<WorkItemLink> sourceWILinkCol = null;

                // The non-short-circuit & evaluates both booleans, which has no side effect here.
                // Without traversal, sourceWILinkCol stays null and is passed to the converter as
                // null.
                if (traverseLinks & isLinkedWorkItems)
                {
                    if (wiIDs != null && wiIDs.Count > 0)
                    {
                        wiIDs.Sort();
                        wiIDs = wiIDs.Distinct().ToList();
                        // Builds a link query over the deduplicated IDs and the requested link
                        // types with CreateQueryString, then loads the links with
                        // GetWorkItemLinkInfo.
                        string wiqlQuery = CreateQueryString(true, wiIDs, string.Empty, string.Empty, linkTypes, string.Empty, false);
                        workItemLinkCol = GetWorkItemLinkInfo(wiqlQuery);
                    }
                    if (workItemLinkCol != null && workItemLinkCol.Count > 0)
                    {
                        // Keeps only links with a real source whose target is a seed ID. Seeds
                        // [10] keep 3→10 and drop 3→11.
                        sourceWILinkCol = workItemLinkCol.FindAll(x => x.Source.Id > 0 && linkedWIIDs.Contains(x.Target.Id));
                    }

                    // The task runs only when mTMTestCaseResultFlag is set and some items were
                    // fetched. It is started here but not awaited in this method; the task object
                    // stays in mTaskTestCaseResultCol.
                    if (mTMTestCaseResultFlag && workItemCol != null && workItemCol.Count > 0)
                    {
                        var testCaseIDs = workItemCol.Where(x => string.Equals(x.GetWorkItemType(), CONST_WI_TYPE_TESTCASE, StringComparison.OrdinalIgnoreCase)).Select(x => x.Id.Value).ToList();

                        // If no fetched item is a Test Case (case-insensitive type match), the
                        // seed IDs and fetched IDs are passed. Otherwise the test case IDs come
                        // first and the seed IDs second, so the two calls use different arguments
                        // in each position.
                        if (testCaseIDs == null || testCaseIDs.Count == 0)
                        {
                            mTaskTestCaseResultCol = new Task<List<TraceabilityTestResult>>(() =>
                            {
                                return GetTestCaseLinksResultCollection(linkedWIIDs, wiIDs);
                            });
                        }
                        else
                        {
                            mTaskTestCaseResultCol = new Task<List<TraceabilityTestResult>>(() =>
                            {
                                return GetTestCaseLinksResultCollection(testCaseIDs, linkedWIIDs);
                            });
                        }

                        mTaskTestCaseResultCol.Start();
                    }
                }
                // Conversion runs whether or not links or test results were loaded.
                workItemWIModelCol = ConvertToTraceabilityWIModel(workItemCol, sourceWILinkCol);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex + "VsoQueryRunnerForTraceability.GetTMWorkItemModel()");
            }
            DebugLogger.LogInfo("VsoQueryRunnerForTraceability.GetTMWorkItemModel() End");
            return workItemWIModelCol;
        }


    }
}
