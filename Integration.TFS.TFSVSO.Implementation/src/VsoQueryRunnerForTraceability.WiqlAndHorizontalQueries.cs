/*
 * Builds WIQL query text, runs it against the Azure DevOps / TFS work item tracking REST client,
 * and turns the results into traceability trees and horizontal-matrix data sources. Every server
 * call creates a new WorkItemTrackingHttpClient from mWiTrackingHttpClientParam and blocks on
 * .Result, scoped by the shared _wiProject. For the horizontal matrix, an entry point first
 * collects work item ids, then builds one QueryOutput per matrix row or query-based field. It then
 * runs these queries in order, feeding the ids found by earlier queries into the @ids placeholder
 * of later ones. Finally it converts the results into matrix models, walks the links and returns
 * the data source of the first query.
 */
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using torneTo.Web.Common;

namespace Integration.TFS.TFSVSO.Implementation
{
    internal partial class VsoQueryRunnerForTraceability : VsoQueryRunner
    {
        /// <summary>
        /// Runs a link (tree or one-hop) WIQL query and returns its relation rows; flat queries,
        /// empty results and any exception all yield null.
        /// </summary>
        private List<WorkItemLink> GetWorkItemLinkInfo(string queryString)
        {
            var sw = new Stopwatch();
            sw.Start();
            Helper.IsNull(queryString);

            List<WorkItemLink> linkInfo = null;

            var workItemLinkWiql = new Wiql()
            {
                Query = queryString,
            };

            try
            {
                WorkItemTrackingHttpClient witrackingHttpClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));

                // .Result blocks until the REST call completes; server errors surface here wrapped
                // in an AggregateException and are logged by the catch below.
                var queryResult = witrackingHttpClient.QueryByWiqlAsync(workItemLinkWiql, _wiProject.TeamProjectInternal.Id).Result;

                bool isFlatQueryType = (queryResult.QueryType == QueryType.Flat);

                // A flat query fills WorkItems rather than WorkItemRelations, so only link-type
                // results produce a list here.
                if (!isFlatQueryType)
                {
                    var workItemLinks = queryResult.WorkItemRelations.ToList();
                    if (workItemLinks != null && workItemLinks.Count > 0)
                    {
                        // Rows with no source, which the REST API uses for top-level entries, and
                        // rows whose source id is not positive are dropped, so only real
                        // source-to-target links remain.
                        linkInfo = workItemLinks.FindAll(x => x.Source != null && x.Source.Id > 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            return linkInfo;
        }


        //Create WiQuery text to run Query
        private string CreateQueryString(bool isLinkQuery, List<int> wiIDs, string wiType, string linkWIType, List<string> linkTypes, string areaIterationClause, bool includeProject)
        {
            // Assembles the full WIQL text. A link query filters on [Source] and [Target] and the
            // link type, while a work item query filters the items directly. All filters are
            // ANDed, and areaIterationClause is inserted verbatim after them inside the same
            // parentheses, with no joining AND added.
            string combinedQueryString = string.Empty;

            string queryString = CONST_QUERYSTRING_WORKITEM;
            string orderByClause = " ORDER BY [System.Id]";
            string matchMode = string.Empty;

            //collate all filters for the query
            List<string> allFilters = new List<string>();

            if (isLinkQuery)
            {
                //filter required to extract only links with corresponding to a given workitem type and links
                if (!string.IsNullOrEmpty(linkWIType))
                {
                    // The target type filter restricts which linked items may appear on the far
                    // side of each link.
                    allFilters.Add(string.Format("[Target].[System.WorkItemType] = '{0}'", EscapeWiqlValue(linkWIType)));
                }

                if (!string.IsNullOrEmpty(wiType))
                {
                    allFilters.Add(string.Format("[Source].[System.WorkItemType] = '{0}'", EscapeWiqlValue(wiType)));
                }

                // RemoveAll edits the caller's list in place, so blank link type names are also
                // gone from it after this call.
                if (linkTypes != null)
                {
                    //remove empty strings
                    linkTypes.RemoveAll(x => string.IsNullOrEmpty(x));

                    // If the allow-all marker is present, or nothing is left after removing
                    // blanks, no link type filter is added and every link type matches.
                    if (linkTypes.Count > 0 && !linkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                    {
                        bool isSingleLinkType = (linkTypes.Count == 1);

                        // One type gives "= 'Parent'"; two give "In ('Parent','Child')". A
                        // one-element IN list is avoided by using equality.
                        string linkTypeInClause = (isSingleLinkType ? " = " : " In (");
                        string linkTypeInClauseEndBracket = (isSingleLinkType ? "" : ")");

                        // Each name is escaped before joining, so ["Parent","Child"] becomes
                        // 'Parent','Child' with the outer quotes supplied by the format string.
                        string linkTypesFilter = string.Format("'{0}'", string.Join("','", linkTypes.Select(x => EscapeWiqlValue(x))));

                        if (!string.IsNullOrEmpty(linkTypesFilter))
                        {
                            allFilters.Add(string.Format("[System.Links.LinkType] {0}{1}{2} ", linkTypeInClause, linkTypesFilter, linkTypeInClauseEndBracket));
                        }
                    }
                }

                //[Source].[System.Id] filter was moved here becoz query output was skipping first N rows and returning rest when selected as flat output in coloumns
                if (wiIDs != null)
                {
                    // Duplicates are dropped keeping first occurrence, so ids 7, 7, 9 give "7,9".
                    var distinctWiIds = String.Join(",", wiIDs.Distinct());
                    allFilters.Add(string.Format("[Source].[System.Id] In ({0}) ", distinctWiIds));
                }

                //add project filter
                if (includeProject)
                {
                    allFilters.Add(string.Format("[Source].[System.TeamProject] = '{0}'", EscapeWiqlValue(WiProject.TeamProjectInternal.Name)));
                }

                // Link results are ordered by source id and use MODE (MayContain), so a matching
                // source is returned even when none of its links satisfy the target filters.
                orderByClause = " ORDER BY [Source].[System.Id]";
                queryString = CONST_QUERYSTRING_WORKITEM_LINKS;
                matchMode = "mode(MayContain)";
            }
            else
            {
                if (!string.IsNullOrEmpty(wiType))
                {
                    allFilters.Add(string.Format("[System.WorkItemType] = '{0}'", EscapeWiqlValue(wiType)));
                }

                // Unlike the link branch, an empty id list adds no id filter here.
                if (wiIDs != null && wiIDs.Count > 0)
                {
                    var distinctWiIds = string.Join(",", wiIDs.Distinct());
                    allFilters.Add(string.Format("[System.Id] In ({0}) ", distinctWiIds));
                }

                //add project filter
                if (includeProject)
                {
                    allFilters.Add(string.Format("[System.TeamProject] = '{0}'", EscapeWiqlValue(WiProject.TeamProjectInternal.Name)));
                }
            }
            // With no filters this is an empty string, leaving only the area/iteration clause
            // inside the parentheses.
            string allFiltersClause = string.Join(" AND ", allFilters);

            // For a work item query with type Bug, ids 3, 1, 3 and empty area/iteration, the text
            // is the work item prefix followed by ([System.WorkItemType] = 'Bug' AND [System.Id]
            // In (3,1) ) ORDER BY [System.Id], plus an empty mode.
            combinedQueryString = string.Format("{0} ({1} {2}) {3} {4}", queryString, allFiltersClause, areaIterationClause, orderByClause, matchMode);

            return combinedQueryString;
        }

        /// <summary>
        /// Loads the full work items for a set of references, removing repeated ids first; returns
        /// null when there are no ids.
        /// </summary>
        private List<WorkItem> GetWorkItemsByReferences(WorkItemReference[] workItemReferences, bool expandWI = false)
        {
            List<WorkItem> result = null;
            List<int> ids = new List<int>();
            foreach (WorkItemReference item in workItemReferences)
            {
                if (!ids.Contains(item.Id))
                    ids.Add(item.Id);
            }
            var arrIds = ids.Distinct().ToArray();
            // Zero references leave result null, and no request is sent.
            if (arrIds.Length > 0)
            {
                // The expanded path fetches page by page through GetWorkItemsPageWise. The other
                // path requests all ids in one GetWorkItemsAsyncCustom call; both ask for
                // WorkItemExpand.All.
                if (expandWI)
                {
                    result = GetWorkItemsPageWise(arrIds.ToList(), WorkItemExpand.All);
                }
                else
                {
                    WorkItemTrackingHttpClient witrackingHttpClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                    result = witrackingHttpClient.GetWorkItemsAsyncCustom(arrIds, WorkItemExpand.All, null);
                }
            }
            return result;
        }

        //find workitem corresponding to current. If no corresponding workitemlink is found then recursion is terminated
        private TraceabilityWIModelCollection WalkLinks(List<WorkItemLink> workItemLinks, TraceabilityWIModel current, TraceabilityWIModelCollection wiCache, int level, bool traverseLinks)
        {
            // Resolves one link's target into a model: it reuses a cached model with that id,
            // otherwise fetches it from the server. It then removes the link from the list handed
            // to the children and stamps the model's level.
            DelegateForTraceabilityGrid dele = (workItemLinks2, linkInfo2) =>
            {
                TraceabilityWIModel wi = null;
                // A linear scan of the cache by id. A fetched item is converted with
                // mRelationTypes and traverseLinks and used only for this link.
                foreach (var w in wiCache)
                {
                    if (w != null && w.id == linkInfo2.Target.Id)
                    {
                        wi = w;
                        break;
                    }
                }

                if (wi == null)
                {
                    WorkItemTrackingHttpClient witrackingHttpClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                    wi = ConvertToTraceabilityWIModel(witrackingHttpClient.GetWorkItemAsync(linkInfo2.Target.Id, null, null, WorkItemExpand.All).Result, mRelationTypes, traverseLinks);
                }

                // Removing the link from the children's copy means a descendant never follows the
                // same link again.
                workItemLinks2.Remove(linkInfo2);
                // The lambda captures level, so it sees the value after the decrement and root
                // reset below, because it only runs inside the later ToList.
                wi.level = level;

                return wi;
            };

            // Level is the remaining depth. Zero ends the walk with an empty collection; a
            // negative value never reaches zero, so the walk continues until no links match.
            if (level == 0)
                return new TraceabilityWIModelCollection();

            // Trace with level 3 and no current item: roots are stamped 0 and walk with 2. Their
            // children are stamped 1 and walk with 1, grandchildren are stamped 0 and walk with 0,
            // and the next call returns empty.
            if (level > 0)
                level--;
            int childLevel = level;

            int currentId = 0;
            if (current != null)
                currentId = Convert.ToInt32(current.id);

            // With no current item only the links whose source id is 0 are taken; those items are
            // stamped level 0 and their children walk the remaining depth.
            if (currentId == 0)
                level = 0;

            // Each call works on its own copy with the links matched at this level removed. Any
            // path therefore uses a link at most once, which ends the recursion even when links
            // form a cycle.
            List<WorkItemLink> workItemLinksForChildren = new List<WorkItemLink>(workItemLinks);
            // ToList runs the delegate for every matching link before any recursion starts. All
            // sibling links are therefore removed from workItemLinksForChildren before the first
            // child walks it.
            List<TraceabilityWIModel> wiList = workItemLinks.Where(linkInfo => (linkInfo.Source.Id == currentId)).Select(linkInfo => dele(workItemLinksForChildren, linkInfo)).ToList();

            if (wiList != null)
            {
                TraceabilityWIModel wi = null;
                for (int i = 0; i < wiList.Count; i++)
                {
                    wi = wiList[i];
                    // Each child walks the same reduced copy, and a null model from wiList is
                    // skipped rather than recursed into.
                    if (wi != null)
                    {
                        //Get the children of the current parent
                        wi.childrens = WalkLinks(workItemLinksForChildren, wi, wiCache, childLevel, traverseLinks);
                    }
                }
            }

            TraceabilityWIModelCollection newModel = new TraceabilityWIModelCollection();
            newModel.AddRange(wiList);

            return newModel;
        }

        /// <summary>
        /// Builds the horizontal matrix for a query-type field. It collects first-level source and
        /// linked ids, builds the linked WIQL for the custom rows, and delegates to the QueryOutput
        /// overload.
        /// </summary>
        private HorizontalMatrixDataSource RunQueryForHorizontal(HorizontalMatrixQueryTypeField hmQueryTypeField, string dateTimeFormat = null, float tzoffset = 0.0f, bool isTimeStampShow = true)
        {
            Helper.Log(LogLevel.Debug, "RunQueryForHorizontal Start");

            // A missing field, empty query guid or no custom rows returns null, whereas a lack of
            // ids below returns an empty data source.
            if ((null == hmQueryTypeField) || (hmQueryTypeField.QueryGuid == Guid.Empty) ||
                hmQueryTypeField.CustomRows == null || hmQueryTypeField.CustomRows.Count == 0)
            {
                Helper.Log(LogLevel.Debug, "RunQueryForHorizontal End");
                return null;
            }

            HorizontalMatrixDataSource result = new HorizontalMatrixDataSource();

            string workItemType = hmQueryTypeField.CustomRows[0].WiType;

            List<string> queries = new List<string>();
            List<QueryOutput> queryOutputs = new List<QueryOutput>();

            // Item1 holds the source ids and Item2 the linked ids; both must be non-empty to
            // continue.
            var wiIDs = GetQueryFirstLevelWorkItemIDs(hmQueryTypeField);
            if (wiIDs == null || wiIDs.Item1 == null || wiIDs.Item1.Count == 0 || wiIDs.Item2 == null || wiIDs.Item2.Count == 0)
            {
                // No Items to work with.
                return result;
            }

            List<int> linkedWorkItemIDs = wiIDs.Item2;
            List<int> sourceWorkItemIDs = wiIDs.Item1;

            try
            {
                // Sort then Distinct keeps ascending unique ids, because Distinct preserves order:
                // 5, 2, 5 becomes 2, 5. The sort also reorders the tuple's list in place.
                linkedWorkItemIDs.Sort();
                linkedWorkItemIDs = linkedWorkItemIDs.Distinct().ToList();

                // With a single custom row there is no linked level to filter by, so the query is
                // restricted to the source ids; otherwise it uses the linked ids.
                List<int> wiIDsForQueryString = hmQueryTypeField.CustomRows.Count == 1 ? sourceWorkItemIDs : linkedWorkItemIDs;

                var result2 = CreateLinkedQueryString(hmQueryTypeField.CustomRows, wiIDsForQueryString, true);
                queries = result2.Item1;
                queryOutputs = result2.Item2;

                if (queryOutputs != null && queryOutputs.Count > 0 && queryOutputs[0] != null)
                {
                    // Only the first output carries both id lists, and the overload receives only
                    // that first output.
                    queryOutputs[0].LinkedWorkItemIDs = linkedWorkItemIDs;
                    queryOutputs[0].SourceWorkItemIDs = sourceWorkItemIDs;
                }

                // Any exception here or above is logged, and the method then returns whatever
                // result holds, initially an empty data source.
                result = RunQueryForHorizontal(queryOutputs[0], hmQueryTypeField.CustomRows, dateTimeFormat, tzoffset, isTimeStampShow);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            Helper.Log(LogLevel.Debug, "RunQueryForHorizontal End");
            return result;
        }

        /// <summary>
        /// Builds the horizontal matrix from query-based fields. It fills each field's WorkItemIds
        /// from its saved query, builds one output per field, and runs them through
        /// RunQueryForHorizontalForQueryBased.
        /// </summary>
        private HorizontalMatrixDataSource RunQueryForHorizontalQueryBasedType(List<HorizontalMatrixQueryBasedTypeField> hmQueryTypeFields, string dateTimeFormat = null, float tzoffset = 0.0f, bool isTimeStampShow = true)
        {
            Helper.Log(LogLevel.Debug, "QueryRunnerForTraceability.RunQueryForHorizontalQueryBasedType Start");

            // Only the first field's query guid is checked; an empty guid returns null before any
            // server call.
            if ((null == hmQueryTypeFields) || (hmQueryTypeFields[0].QueryGuid == Guid.Empty))
            {
                Helper.Log(LogLevel.Debug, "QueryRunnerForTraceability.RunQueryForHorizontalQueryBasedType End");
                return null;
            }

            HorizontalMatrixDataSource result = new HorizontalMatrixDataSource();
            try
            {

                List<string> queries = new List<string>();
                List<QueryOutput> queryOutputs = new List<QueryOutput>();
                string workItemType = string.Empty;

                if ((null == hmQueryTypeFields) || (hmQueryTypeFields[0].QueryGuid == Guid.Empty))
                {
                    Helper.Log(LogLevel.Debug, "QueryRunnerForTraceability.RunQueryForHorizontalQueryBasedType End");
                    return null;
                }

                //get workitem ids from queries for queryds of query based type like CF of @id
                hmQueryTypeFields = SetWorkItemIdsInQueryBasedTypeModel(hmQueryTypeFields);

                //only querybased type is present
                if (hmQueryTypeFields == null || hmQueryTypeFields.Count == 1)
                {
                    // With a single field, no link query is needed: a flat query over that field's
                    // ids is built directly, labelled with the field's QueryLabel as its work item
                    // type. Without ids, no output is created, and the runner then returns null.
                    if (hmQueryTypeFields[0].WorkItemIds != null && hmQueryTypeFields[0].WorkItemIds.Count > 0)
                    {
                        string ids = string.Join(",", hmQueryTypeFields[0].WorkItemIds);
                        // The id list is inlined, so ids 12 and 15 give WHERE [System.Id] in
                        // (12,15), ordered by id.
                        var queryString = string.Format("SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] "
                                       + "FROM WorkItems WHERE [System.Id] in ({0}) ORDER BY [System.Id]", ids);
                        QueryOutput qo = new QueryOutput()
                        {
                            QueryString = queryString,
                            WorkItemTypes = new List<string>() { hmQueryTypeFields[0].QueryLabel },
                            HorizontalMatrixQueryBasedTypeFields = hmQueryTypeFields
                        };
                        queryOutputs.Add(qo);
                        queries.Add(queryString);
                    }
                }
                else
                {
                    // With several fields, the linked query builder produces the queries and
                    // outputs; their @ids placeholders are filled later, once earlier queries have
                    // run.
                    var tempResult = CreateLinkedQueryStringForQueryBasedType(hmQueryTypeFields, null, false);
                    queries = tempResult.Item1;
                    queryOutputs = tempResult.Item2;
                }

                // Errors are logged through DebugLogger, leaving result as the empty data source
                // unless this call completed.
                result = RunQueryForHorizontalForQueryBased(queries, hmQueryTypeFields, queryOutputs, dateTimeFormat, tzoffset, isTimeStampShow);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex + " @ QueryRunnerForTraceability.RunQueryForHorizontalQueryBasedType()");
            }

            Helper.Log(LogLevel.Debug, "QueryRunnerForTraceability.RunQueryForHorizontalQueryBasedType End");
            return result;
        }

        /// <summary>
        /// Runs the prepared queries in order and builds the matrix backwards from the last output.
        /// queries, queryOutputs and hmCustomFields are matched by position, so each later query's
        /// ids can come from the work items returned earlier.
        /// </summary>
        private HorizontalMatrixDataSource RunQueryForHorizontalForQueryBased(List<string> queries, List<HorizontalMatrixQueryBasedTypeField> hmCustomFields,
           List<QueryOutput> queryOutputs, string dateTimeFormat = null, float tzoffset = 0.0f, bool isTimeStampShow = true)
        {
            DebugLogger.LogInfo("VsoQueryRunnerForTraceability.RunQueryForHorizontalForQueryBased() Start");
            // Only a null query list throws, and it does so before the try block, so the caller
            // sees the exception.
            if (queries == null)
                throw new ArgumentNullException();

            var workItemCollections = new List<List<WorkItem>>();
            var matrixDataSource = new HorizontalMatrixDataSource();

            try
            {
                // The project binding is passed to RunFlatQuery for link-type results.
                var bindingVariables = new Dictionary<string, string>();
                bindingVariables.Add("project", _wiProject.Name);
                bool isFlatQueryType = false;
                int index = 0;

                foreach (QueryOutput queryOutput in queryOutputs)
                {
                    string query = queryOutput.QueryString;

                    // for QueryBased Type Data source change the query and set the ID using QueryID which was previously executed .
                    if (index > 0)
                    {
                        // Every output after the first has its query text rebuilt here before it
                        // runs.
                        isFlatQueryType = false;

                        //Collect all the work item ids from previous query workitems.
                        List<int> workItemIdsForQuerBasedId = new List<int>();
                        // The start is this field's own ids; hmCustomFields must therefore have an
                        // entry at every output index.
                        List<int> workitemIds = hmCustomFields[index].WorkItemIds;
                        workItemIdsForQuerBasedId.AddRange(workitemIds);
                        // Adds every previously returned work item whose id appears in any field's
                        // WorkItemIds. The break after the first matching field adds each item
                        // once per pass, and Distinct below removes the remaining repeats.
                        foreach (List<WorkItem> previousQueryWorkitems in workItemCollections)
                        {
                            foreach (WorkItem item in previousQueryWorkitems)
                            {
                                foreach (HorizontalMatrixQueryBasedTypeField field in hmCustomFields)
                                {
                                    var getIndex = field.WorkItemIds.FindIndex(x => x == item.Id);
                                    if (getIndex > -1)
                                    {
                                        if (null == item.Id)
                                            break;

                                        workItemIdsForQuerBasedId.Add(item.Id.Value);
                                        break;
                                    }
                                }
                            }
                        }

                        // With no ids the query is blanked, and the execution step below skips it
                        // without adding a collection.
                        if (workItemIdsForQuerBasedId.Count == 0)
                        {
                            queries[index] = string.Empty;
                        }
                        else
                        {
                            List<int> distinctIDsForQueryBasedId = workItemIdsForQuerBasedId.ToList<int>().Distinct().ToList();

                            string ids = string.Join(",", distinctIDsForQueryBasedId);
                            // Every "@ids" token is replaced, so ids 4, 2, 4 become "4,2".
                            // SourceWorkItemIDs keeps the list before Distinct.
                            queries[index] = query.Replace("@ids", ids);
                            queryOutput.UpdatedQueryString = queries[index];

                            // Set Source Work Item IDs for querybased types.
                            queryOutput.SourceWorkItemIDs = workItemIdsForQuerBasedId;
                        }
                    }

                    //execute query
                    var queryString = queries[index];
                    // An empty first query ends the method at once with the empty data source,
                    // skipping the test result step. Empty later queries are simply skipped.
                    if (string.IsNullOrEmpty(queryString))
                    {
                        if (index == 0)
                            return matrixDataSource;
                        index++;
                        continue;
                    }
                    var queryProxy = new Wiql()
                    {
                        Query = queryString
                    };

                    WorkItemTrackingHttpClient witrackingHttpClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                    // This uses _wiProject.Id, whereas the link query method uses
                    // TeamProjectInternal.Id.
                    var queryResult = witrackingHttpClient.QueryByWiqlAsync(queryProxy, _wiProject.Id).Result;

                    WorkItemReference[] workItemReferences = null;
                    List<WorkItem> workItemCollection;

                    // A flat result yields the work items directly, while a tree or one-hop result
                    // yields relations whose targets are then loaded.
                    isFlatQueryType = queryResult.QueryType == QueryType.Flat;
                    if (isFlatQueryType)
                    {
                        workItemReferences = queryResult.WorkItems.ToArray();

                        // Flat results are loaded expanded and page by page through
                        // GetWorkItemsByReferences.
                        workItemCollection = GetWorkItemsByReferences(workItemReferences, true);
                        queryOutput.WorkItemCollection = workItemCollection;
                        queryOutput.IsFlatQueryType = true;
                    }
                    else
                    {
                        var workItemLinks = queryResult.WorkItemRelations.ToList();
                        // Target ids of 0 are excluded, and repeats are removed before
                        // RunFlatQuery loads the items.
                        var wiIDs = workItemLinks.Select(wli => wli.Target.Id).Where((id) => (id != 0)).Distinct().ToList();

                        //switch to work item query
                        workItemCollection = RunFlatQuery(queryString, bindingVariables, wiIDs);
                        queryOutput.WorkItemCollection = workItemCollection;
                        queryOutput.WorkItemLinkInfos = workItemLinks;
                        queryOutput.IsFlatQueryType = false;
                    }

                    queryOutput.QueryForWorkItemType = queryProxy;

                    index++;
                    workItemCollections.Add(workItemCollection);
                }

                // Returns null when no query ran, or when the first query found nothing, since the
                // final result is read from the first output.
                if (workItemCollections.Count <= 0)
                    return null;

                var firstQueryOutput = queryOutputs.FirstOrDefault();
                if (firstQueryOutput == null)
                    return null;

                var firstWorkItemCollection = firstQueryOutput.WorkItemCollection;
                if (firstWorkItemCollection == null || firstWorkItemCollection.Count <= 0)
                    return null;

                // Outputs are processed from last to first. By the time an earlier output is
                // handled, every later output already has its LinkedMatrixDataSource, and
                // ProcessLinks receives the full list.
                for (int index1 = queryOutputs.Count - 1; index1 >= 0; index1--)
                {
                    var queryOutput1 = queryOutputs[index1];
                    var workItemCollection1 = queryOutput1.WorkItemCollection;

                    if (workItemCollection1 != null)
                    {
                        HorizontalMatrixDataSource linkedMatrixDataSource = new HorizontalMatrixDataSource();
                        for (int j = 0; j < workItemCollection1.Count; j++)
                        {
                            try
                            {
                                WorkItem workItem = workItemCollection1[j];
                                foreach (var field in queryOutput1.HorizontalMatrixQueryBasedTypeFields)
                                {

                                    //checking if the loaded workitem from query is part of the list of work items required from the query based type field.
                                    var getIndex = field.WorkItemIds.FindIndex(x => x == workItem.Id);
                                    // Only items listed in one of this output's fields become
                                    // rows. An item listed in two fields is converted once for
                                    // each field.
                                    if (getIndex > -1)
                                    {
                                        List<WorkItemField> fields = WiProject.GetWorkItemFields(workItem.GetWorkItemType());

                                        HorizontalMatrixWIModel hmWI = ConvertToHorizontalMatrixWIModelQueryBasedType(workItem,
                                            fields, field, dateTimeFormat, tzoffset, isTimeStampShow);

                                        // Null models and ids that are not positive are dropped,
                                        // and a failing item is logged and skipped so the
                                        // remaining items are still converted.
                                        if (null != hmWI && hmWI.id > 0)
                                            linkedMatrixDataSource.Add(hmWI);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.LogError(ex);
                            }
                        }

                        // A single flat output has no links to walk, so its rows are stored and
                        // the loop ends.
                        if (queryOutputs.Count <= 1 && queryOutput1.IsFlatQueryType)
                        {
                            queryOutput1.LinkedMatrixDataSource = linkedMatrixDataSource;
                            break;
                        }

                        // The walk depth is 2 for flat outputs and -1 for link outputs. No parent
                        // is given, and the rows built above are passed in as the starting data
                        // source.
                        linkedMatrixDataSource = WalkLinksForHorizontalMatrixQueryBased(queryOutput1.WorkItemLinkInfos, queryOutput1.HorizontalMatrixQueryBasedTypeFields,
                           null, linkedMatrixDataSource, (queryOutput1.IsFlatQueryType) ? 2 : -1,
                           null, dateTimeFormat, tzoffset, isTimeStampShow);

                        queryOutput1.LinkedMatrixDataSource = linkedMatrixDataSource;

                        var linkTypeDetails = new List<LinkTypeInfo>(WiProject.WorkItemLinkTypeEnds);
                        // The link type ends are copied into a new list before being passed to
                        // ProcessLinks.
                        ProcessLinks(queryOutput1.WorkItemTypes, queryOutputs, linkedMatrixDataSource, linkTypeDetails);
                    }
                }

                // Only the first output's data source is returned; the later ones reach it only
                // through the processing above.
                matrixDataSource = firstQueryOutput.LinkedMatrixDataSource;
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // This step runs even after a caught exception, on whatever matrixDataSource holds,
            // with index 0 as its last argument.
            matrixDataSource = SetTestResultFieldInDataSourceForQueryBasedType(matrixDataSource, hmCustomFields, 0);
            stopwatch.Stop();
            // Elapsed time is logged as minutes, seconds and milliseconds, alongside the count of
            // mTestCaseIDForTestResult.
            Helper.Log(LogLevel.Debug, "Time taken to TestCaseResult of work item count " + mTestCaseIDForTestResult.Count + " is " + stopwatch.Elapsed.Minutes + ":" + stopwatch.Elapsed.Seconds + ":" + stopwatch.Elapsed.Milliseconds + " min:secs:mil ");

            DebugLogger.LogInfo("VsoQueryRunnerForTraceability.RunQueryForHorizontalForQueryBased() Start");
            return matrixDataSource;
        }
    }
}
