using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using Integration.Mongo;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class QueryRunnerForTraceability : QueryRunner
    {
        /// <summary>
        /// Returns HorizontalMatrixDataSource (this contains all the Horizontal Matrix grid data after filter) Using RevWITree.This used for Traceability(VPM)
        /// </summary>
        /// <param name="revWiTreeHierarchy"> This RevWITree object </param>
        /// <param name="hmVpmQueryTypeField">This is VPM model</param>
        /// <param name="linkTypesDic">This is link types dictionary</param>
        /// <param name="dateTimeFormat">this is date time format string</param>
        /// <param name="tzoffset">This is browser timestamp offset.</param>
        /// <param name="isTimeStampShow"></param>
        /// <returns></returns>
        public HorizontalMatrixDataSource RunQueryForHorizontalMatrix(RevWITree revWiTreeHierarchy,
            HorizontalMatrixQueryTypeField hmVpmQueryTypeField, Dictionary<string, string> linkTypesDic, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            // Stays null when the tree has no root nodes, so callers get null for empty input
            // rather than an empty grid.
            HorizontalMatrixDataSource dataSource = null;
            DebugLogger.LogStart("QueryRunnerForTraceability", "RunQueryForHorizontalMatrix");
            if (revWiTreeHierarchy == null || revWiTreeHierarchy.RootNodes == null ||
                revWiTreeHierarchy.RootNodes.Count == 0)
            {
                DebugLogger.LogDebug("revWiTreeHierarchy is null/empty");
                DebugLogger.LogEnd("QueryRunnerForTraceability", "RunQueryForHorizontalMatrix for VPM");
                return dataSource;
            }

            try
            {
                var sw = new Stopwatch();
                //this dictionary contains wi id and revision pair
                var wiRevList = new Dictionary<int, int>();
                //preparing wi horizontalMatrix data source from rev wi tree object
                sw.Start();
                // Fills wiRevList as a side effect with one id and revision pair per node, so it
                // must run before the fetch below, which reads only that dictionary.
                dataSource = ConvertToHorizontalMatrixDataSource(revWiTreeHierarchy.RootNodes,ref wiRevList, linkTypesDic);
                sw.Stop();
                DebugLogger.LogDebug("Time taken to ConvertToHorizontalMatrixDataSourceFromRevWITree  (vpmQueryType) is:" + sw.Elapsed);

                //this would return workitem list from server using batch rest call for get item         
                var workItems = FetchWorkitemsWithRevisionFromServer(wiRevList);

                //Merge these workitem data with data source
                sw.Restart();
                // Runs after the fetch because it fills the grid rows with fetched field values.
                // workItems is null when the fetch failed or found no ids.
                MergeHorizontalMatrixDataSource(ref dataSource, workItems, hmVpmQueryTypeField.CustomRows, dateTimeFormat, tzoffset,isTimeStampShow);
                sw.Stop();
                DebugLogger.LogDebug("Time taken to MergeHorizontalMatrixDataSource (vpmQueryType) is:" + sw.Elapsed);
            }
            catch (Exception e)
            {
                // Any failure is only logged. The caller then gets whatever was built so far,
                // which can be the converted grid before its fields were merged in.
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("QueryRunnerForTraceability", "RunQueryForHorizontalMatrix");
            return dataSource;
        }

        /// <summary>
        /// Returns HorizontalMatrixDataSource (this contains all the Horizontal Matrix grid data after filter) Using SmartDocsFile.This used for Traceability(SmartDocs)
        /// </summary>
        /// <param name="hmQueryTypeField">thishmQueryTypeField object</param>
        /// <param name="smartDocsFile">thissmartDocsFile object</param>
        /// <param name="linkTypesDic">This link types dictionary</param>
        /// <param name="dateTimeFormat">this is date time format string</param>
        /// <param name="tzoffset">This is browser timestamp offset.</param>
        /// <param name="isTimeStampShow"></param>
        /// <returns></returns>
        public HorizontalMatrixDataSource RunQueryForHorizontalMatrix(HorizontalMatrixQueryTypeField hmQueryTypeField, SmartDocsFile smartDocsFile, Dictionary<string, string> linkTypesDic, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            // Stays null when the document has no meta info entries, matching the revision tree
            // overload.
            HorizontalMatrixDataSource dataSource = null;
            DebugLogger.LogStart("QueryRunnerForTraceability", "RunQueryForHorizontalMatrix SmartDocsFile");
            if (smartDocsFile == null || smartDocsFile.SmartDocsMetaInfoFlatList == null || smartDocsFile.SmartDocsMetaInfoFlatList.Count == 0)
            {
                DebugLogger.LogDebug("smartdoc hierarchy is null/empty");
                DebugLogger.LogEnd("QueryRunnerForTraceability", "RunQueryForHorizontalMatrix SmartDocsFile");
                return dataSource;
            }

            try
            {
                var sw = new Stopwatch();
                //this list contains wi ids
                var wiIds = new List<int>();
                //preparing wi horizontalMatrix data source from smartdoc list
                sw.Start();
                // Collects into wiIds every work item id the document refers to. The list can hold
                // duplicates, which FetchWorkitemsFromServer removes.
                dataSource = ConvertToHorizontalMatrixDataSource(smartDocsFile.SmartDocsMetaInfo, hmQueryTypeField.CustomRows, ref wiIds, linkTypesDic, true);
                sw.Stop();
                DebugLogger.LogDebug("Time taken to ConvertToHorizontalMatrixDataSource for smartdoc linking  is:" + sw.Elapsed);

                //this would return workitem list from server using batch rest call for get item         
                var workItems = FetchWorkitemsFromServer(wiIds);

                //Merge these workitem data with data source
                sw.Restart();
                MergeHorizontalMatrixDataSource(ref dataSource, workItems, hmQueryTypeField.CustomRows, dateTimeFormat, tzoffset, isTimeStampShow);
                sw.Stop();
                DebugLogger.LogDebug("Time taken to MergeHorizontalMatrixDataSource smartdoc is:" + sw.Elapsed);
            }
            catch (Exception e)
            {
                // Only logged, so a partly built grid can be returned, as in the revision tree
                // overload.
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("QueryRunnerForTraceability", "RunQueryForHorizontalMatrix smartdoc");
            return dataSource;
        }

        /// <summary>
        /// Fetch Workitems with revision (in a batch rest api call) from server using wi id and rev pair  
        /// </summary>
        /// <param name="wiRevList">This dictionary contains wi id (key) and rev (value) pair</param>
        /// <returns>returns workitem list</returns>
        private IList<IWorkItem> FetchWorkitemsWithRevisionFromServer(Dictionary<int, int> wiRevList)
        {
            DebugLogger.LogStart("QueryRunnerForTraceability", "FetchWorkitemsWithRevisionFromServer");
            // A null or empty map returns null, not an empty list, so
            // MergeHorizontalMatrixDataSource must accept a null list.
            if (wiRevList == null || wiRevList.Count==0)
            {
                DebugLogger.LogDebug("wi param list is empty");
                DebugLogger.LogEnd("QueryRunnerForTraceability", "FetchWorkitemsWithRevisionFromServer");
                return null;
            }
            IList<IWorkItem> workItems = null;
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                // Keys and Values of one unchanged Dictionary enumerate in the same order, so
                // wiIds[i] and revs[i] still form the original pair. For example, {12:3, 40:7}
                // gives [12,40] and [3,7].
                var wiIds = wiRevList.Keys.ToArray();
                var revs = wiRevList.Values.ToArray();

                // Only these fields are requested, so the grid can show only id, type, title,
                // assignee and state from this fetch.
                string columns =
                    "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State] FROM WorkItems";

                //batch list single batch exec
                workItems = WIProject.GetItems(wiIds.ToArray(), revs.ToArray(), false, true, columns, true);
            }
            catch (Exception e)
            {
                // A failed batch leaves workItems null and is only logged. The timing and end
                // entries are still written.
                DebugLogger.LogError(e);
            }
            sw.Stop();
            DebugLogger.LogDebug("Time taken to FetchWorkitemsWithRevisionFromServer (vpmQueryType) is:" + sw.Elapsed);
            DebugLogger.LogEnd("QueryRunnerForTraceability", "FetchWorkitemsWithRevisionFromServer");
            return workItems;
        }

        /// <summary>
        /// Fetch Workitems from server using wi id list
        /// </summary>
        /// <param name="wiIds">wi id list</param>
        /// <returns>returns workitem list</returns>
        private IList<IWorkItem> FetchWorkitemsFromServer(List<int> wiIds)
        {
            DebugLogger.LogStart("QueryRunnerForTraceability", "FetchWorkitemsFromServer");
            // A null or empty id list returns null, matching the revision based fetch.
            if (wiIds == null || wiIds.Count == 0)
            {
                DebugLogger.LogDebug("wi param list is empty");
                DebugLogger.LogEnd("QueryRunnerForTraceability", "FetchWorkitemsFromServer");
                return null;
            }
            // Sorting first and then taking Distinct keeps ascending order, because Distinct keeps
            // the first occurrence in sequence. For example, [5,3,5,1] becomes [1,3,5].
            wiIds.Sort();
            wiIds = wiIds.Distinct().ToList();

            IList<IWorkItem> workItems = null;
            var sw = new Stopwatch();
            sw.Start();

            try
            {              
                string columns = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State] FROM WorkItems";

                //batch list single batch exec
                workItems = WIProject.GetItems(wiIds.ToArray(), false, true, columns, true, true);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            sw.Stop();
            // The count logged is the number of distinct ids, not the number passed in.
            DebugLogger.LogDebug($"Time taken to FetchWorkitemsFromServer for wi count:{wiIds.Count}  is:{sw.Elapsed}");
            DebugLogger.LogEnd("QueryRunnerForTraceability", "FetchWorkitemsFromServer");
            return workItems;
        }

        /// <summary>
        /// Returned HorizontalMatrixDataSource (this contains all the Horizontal Matrix grid data after filter)
        /// </summary>
        /// <param name="hmQueryTypeField">this is an input parameter, It contain all the details related to Horizontal Matrix config screen and Traceability Graphical relationship</param>
        /// <param name="dateTimeFormat">this is format of the date.</param>
        /// <param name="tzoffset">this is time stamp offset.</param>
        /// <param name="isTimeStampShow"></param>
        /// <returns></returns>
        private HorizontalMatrixDataSource RunQueryForHorizontal(HorizontalMatrixQueryTypeField hmQueryTypeField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            Helper.Log(LogLevel.Info, "RunQueryForHorizontal Start");
            // A missing query, an empty query guid or no custom rows returns null. Later exits
            // inside this method return an empty grid instead.
            if (hmQueryTypeField == null || hmQueryTypeField.QueryGuid == Guid.Empty || hmQueryTypeField.CustomRows == null || hmQueryTypeField.CustomRows.Count == 0)
            {
                Helper.Log(LogLevel.Info, "RunQueryForHorizontal End");
                return null;
            }
            var horizontalQuery = new HorizontalMatrixDataSource();
            //storing first wi type that will use the export hierarchy request
            string firstCustomType = hmQueryTypeField.CustomRows[0].WiType;
            var queryStrings = new List<string>();
            var queryOutput = new List<QueryOutput>();
            // Item1 holds the top level ids of the saved query and Item2 holds every id the query
            // returned, both sorted and distinct.
            var queryFirstLevelWorkItemIDs = GetQueryFirstLevelWorkItemIDs(hmQueryTypeField);
            if (queryFirstLevelWorkItemIDs == null ||
                queryFirstLevelWorkItemIDs.Item1 == null || queryFirstLevelWorkItemIDs.Item1.Count == 0
                || queryFirstLevelWorkItemIDs.Item2 == null || queryFirstLevelWorkItemIDs.Item2.Count == 0)
            {
                // No ids from the query gives an empty grid, not null, so the caller can tell "no
                // results" from "invalid request".
                return horizontalQuery;
            }

            List<int> linkedWiIds = queryFirstLevelWorkItemIDs.Item2;
            var wiIdsForLinkedQuery = queryFirstLevelWorkItemIDs.Item1;
            try
            {
                //in case of multiple rows, validation for apllytoall is true and common fields has queryMode value as OnlyParent
                if (hmQueryTypeField.ApplyToAllLinks || hmQueryTypeField.CustomRows.Count == 1)
                {
                    linkedWiIds.Sort();
                    linkedWiIds = linkedWiIds.Distinct().ToList();
                    var queryWiIds = hmQueryTypeField.CustomRows.Count == 1 ? wiIdsForLinkedQuery : linkedWiIds;
                    var queryStringWithOutput = CreateLinkedQueryString(hmQueryTypeField.CustomRows, queryWiIds, true);
                    queryStrings = queryStringWithOutput.Item1;
                    queryOutput = queryStringWithOutput.Item2;
                    //add linked workitem id list so that we can set its ID on d3 node for identification
                    if (queryOutput != null && queryOutput.Count > 0 && queryOutput[0]!=null)
                    {
                        // Both id lists are stored on the first output so each grid node can be
                        // matched back to its work item.
                        queryOutput[0].LinkedWorkItemIDs = linkedWiIds;
                        queryOutput[0].SourceWorkItemIDs = wiIdsForLinkedQuery;
                    }
                    horizontalQuery = RunQueryForHorizontal(queryOutput[0], hmQueryTypeField.CustomRows, dateTimeFormat, tzoffset, isTimeStampShow, hmQueryTypeField.ApplyToAllLinks);
                }
                else
                {
                    // With several rows and no apply to all, each row gets its own query, so the
                    // results can include linked items that are not top level. The loop below
                    // drops them.
                    var queryStringWithOutput = CreateLinkedQueryString(hmQueryTypeField.CustomRows, null, false);
                    queryStrings = queryStringWithOutput.Item1;
                    queryOutput = queryStringWithOutput.Item2;

                    horizontalQuery = RunQueryForHorizontal(queryStrings, hmQueryTypeField.CustomRows, queryOutput, dateTimeFormat, tzoffset, isTimeStampShow);

                    //Keep only rows of the first level work items
                    var hmWIModel = new HorizontalMatrixDataSource();
                    // Only rows whose id is a top level query result are kept, so linked items
                    // appear only inside those rows.
                    foreach (HorizontalMatrixWIModel wi in horizontalQuery)
                    {
                        bool wiExists = wiIdsForLinkedQuery.Contains(wi.id) ;
                        if (wiExists)
                        {
                            hmWIModel.Add(wi);
                        }
                    }
                    horizontalQuery = hmWIModel;
                }
            }
            catch (Exception e)
            {
                // The error is only logged. The grid built before the failure, or an empty one, is
                // still returned.
                Helper.Log(LogLevel.Error, e);
            }
            Helper.Log(LogLevel.Info, "RunQueryForHorizontal End");
            return horizontalQuery;
        }

        /// <summary>
        /// Add functionality of query base traceability, Works like extracting linked workitems
        /// </summary>
        /// <param name="hmQueryTypeFields"> an input parameter, It contain all the details related to Horizontal Matrix config screen and Traceability Graphical relationship</param>
        /// <param name="dateTimeFormat">this is format of the date.</param>
        /// <param name="tzoffset">this is time stamp offset.</param>
        /// <param name="isTimeStampShow"></param>
        /// <returns></returns>
        private HorizontalMatrixDataSource RunQueryForHorizontalQueryBasedType(List<HorizontalMatrixQueryBasedTypeField> hmQueryTypeFields, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            Helper.Log(LogLevel.Info, "QueryRunnerForTraceability.RunQueryForHorizontalQueryBasedType Start");

            // Only the first field carries the saved query guid, so only that field is checked
            // here.
            if (hmQueryTypeFields == null || hmQueryTypeFields[0].QueryGuid == Guid.Empty)
            {
                Helper.Log(LogLevel.Info, "QueryRunnerForTraceability.RunQueryForHorizontalQueryBasedType End");
                return null;
            }
            var horizontalQuery = new HorizontalMatrixDataSource();
            try
            {
                var queryStrings = new List<string>();
                var queryOutput = new List<QueryOutput>();
                //Request valid?
                if (hmQueryTypeFields == null || hmQueryTypeFields[0].QueryGuid == Guid.Empty) //only 1 has the querty guid
                {
                    Helper.Log(LogLevel.Info, "QueryRunnerForTraceability.RunQueryForHorizontalQueryBasedType End");
                    return null;
                }
                // Runs each field's saved query and stores its ids on the field before any query
                // string is built from them.
                hmQueryTypeFields = SetWorkItemIdsInQueryBasedTypeModel(hmQueryTypeFields);
                //in case of single we will need to fetch data directly,since we will be knowing ids which needs to raw data
                if (hmQueryTypeFields == null || hmQueryTypeFields.Count == 1)
                {
                    // A single field is read directly by id, since its query already produced the
                    // ids. With no ids, no query is added, and the run below gets empty lists.
                    if (hmQueryTypeFields[0].WorkItemIds != null && hmQueryTypeFields[0].WorkItemIds.Count != 0)
                    {
                        string wiString = String.Join(",", hmQueryTypeFields[0].WorkItemIds);
                        string queryString = String.Format(@"SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItems WHERE [System.Id] in (@ids) ORDER BY [System.Id]", wiString);

                        var hmModel = new QueryOutput
                        {
                            QueryString = queryString,
                            WorkItemTypes = new List<string>(new[] { hmQueryTypeFields[0].QueryLabel }),
                            HorizontalMatrixQueryBasedTypeFields = hmQueryTypeFields,
                            SourceWorkItemIDs = hmQueryTypeFields[0].WorkItemIds
                        };
                        queryOutput.Add(hmModel);
                        queryStrings.Add(queryString);
                    }
                }
                else
                {
                    //prepare query
                    var queryStringWithOutput = CreateLinkedQueryStringForQueryBasedType(hmQueryTypeFields, null, false);
                    queryStrings = queryStringWithOutput.Item1;
                    queryOutput = queryStringWithOutput.Item2;
                }
                horizontalQuery = RunQueryForHorizontalForQueryBased(queryStrings, hmQueryTypeFields, queryOutput, dateTimeFormat, tzoffset, isTimeStampShow);
            }
            catch (Exception e)
            {
                // Logged with the method name appended. The grid built so far is still returned.
                DebugLogger.LogError(e + " @ QueryRunnerForTraceability.RunQueryForHorizontalQueryBasedType()");
            }

            Helper.Log(LogLevel.Info, "QueryRunnerForTraceability.RunQueryForHorizontalQueryBasedType End");
            return horizontalQuery;
        }

        /// <summary>
        /// This will help us to get fetch work item ids whose query type is either flat or linked
        /// </summary>
        /// <param name="hmQueryTypeField"></param>
        /// <returns></returns>
        private Tuple<List<int>, List<int>> GetQueryFirstLevelWorkItemIDs(HorizontalMatrixQueryTypeField hmQueryTypeField)
        {
            Helper.Log(LogLevel.Info, "GetQueryFirstLevelWorkItemIDs Start");
            if (hmQueryTypeField == null || hmQueryTypeField.QueryGuid == Guid.Empty || hmQueryTypeField.CustomRows == null || hmQueryTypeField.CustomRows.Count == 0)
            {
                Helper.Log(LogLevel.Info, "GetQueryFirstLevelWorkItemIDs End");
                return null;
            }
            // Timing starts before the query is run, so it covers fetching the definition, running
            // the query and the sorting below.
            Stopwatch stopwatch = Stopwatch.StartNew();
            List<int> firstLevelWIIds = new List<int>();
            List<int> linkedWIs = new List<int>();
            bool isFlat = false;
            string rowWitype = hmQueryTypeField.CustomRows[0].WiType;
            try
            {
                // This configuration flag picks the client object model path. Otherwise the REST
                // client is used. Both fill the same two lists.
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.PreferShowcaseApi))
                {
                    Microsoft.TeamFoundation.WorkItemTracking.Client.QueryDefinition queryDefinition = WorkItemStore.GetQueryDefinition(hmQueryTypeField.QueryGuid);
                    if (queryDefinition == null)
                        throw new Exception("Unable to get Query having GUID: " + hmQueryTypeField.QueryGuid);

                    // Supplies values for the @project and @currentIteration macros the saved
                    // query text may use.
                    var variables = new Dictionary<string, string> { { "project", WIProject.LocalWIProject.Name } };
                    string currentIterationPath = WIProject.GetCurrentIterationPath();
                    variables.Add("currentIteration", currentIterationPath);
                    var query = new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(WorkItemStore, queryDefinition.QueryText, variables);                   
                    if (queryDefinition.QueryType == Microsoft.TeamFoundation.WorkItemTracking.Client.QueryType.List)
                    {
                        // A flat list query has no links, so every id it returns is top level.
                        firstLevelWIIds = query.RunRegularQuery().ToList();
                        isFlat = true;
                    }
                    else
                    {
                        var workItemLinkInfo = query.RunLinkQuery().ToList();
                        // In a link query, rows with SourceId 0 are roots, so their targets are
                        // the top level ids. linkedWIs takes every target, roots included.
                        firstLevelWIIds = workItemLinkInfo.Where(wi => wi.SourceId == 0).Select(wli => wli.TargetId).Distinct().ToList();
                        linkedWIs = workItemLinkInfo.Select(wli => wli.TargetId).Distinct().ToList();
                    }
                }
                else
                {
                    //asynchronously get query
                    var queryTask =
                     WIProject.WorkItemTrackingWebApiClient.QueryByIdAsync(WIProject.Id, hmQueryTypeField.QueryGuid);
                    // .Result blocks until the REST call finishes. A failure arrives wrapped in an
                    // AggregateException and is caught below.
                    var queryResult = queryTask.Result;
                    WorkItemReference[] queryRunResult = null;

                    if (queryResult == null)
                        throw new Exception("Unable to get Query having GUID: " + hmQueryTypeField.QueryGuid);

                    if (queryResult.QueryType == QueryType.Flat)
                    {
                        isFlat = true;
                        queryRunResult = queryResult.WorkItems.ToArray();
                        foreach (var workItemReference in queryRunResult)
                        {
                            firstLevelWIIds.Add(workItemReference.Id);
                        }
                        //add rooWiType to the linked wi list as query is flat
                        linkedWIs = firstLevelWIIds;
                    }
                    else
                    {                        
                        var workItemLinkInfo = queryResult.WorkItemRelations.ToList();
                        // Over REST a root relation has no source or a source id of 0. Relations
                        // without a target are skipped in both lists.
                        firstLevelWIIds = workItemLinkInfo.Where(wi => (wi.Source == null || wi.Source.Id == 0) && wi.Target != null).Select(wli => wli.Target.Id).Distinct().ToList();
                        linkedWIs  = workItemLinkInfo.Where(wi => wi.Target != null).Select(wli => wli.Target.Id).Distinct().ToList();
                    }
                }
            }
            catch (Exception e)
            {
                // After a failure the lists keep what was gathered so far, usually empty, and the
                // method still returns a tuple, not null.
                Helper.Log(LogLevel.Error, e);
            }

            // Sorting and deduplication happen only when there are top level ids. Otherwise both
            // lists are returned as they are.
            if (firstLevelWIIds != null && firstLevelWIIds.Count > 0)
            {
                firstLevelWIIds.Sort();
                firstLevelWIIds = firstLevelWIIds.Distinct().ToList();
                //For flat query, wi for the first level of hierarchy = linked wi 
                if (isFlat)
                {
                    // For a flat query both tuple items are the same list instance, so changing
                    // one changes the other.
                    linkedWIs = firstLevelWIIds;
                }
                else
                {
                    linkedWIs.Sort();
                    linkedWIs = linkedWIs.Distinct().ToList();
                }
            }
            stopwatch.Stop();
            // Only the minutes, seconds and milliseconds parts of the elapsed time are logged.
            Helper.Log(LogLevel.Info, $"Time taken to GetQueryFirstLevelWorkItemIDs is {stopwatch.Elapsed.Minutes}:{stopwatch.Elapsed.Seconds}:{stopwatch.Elapsed.Milliseconds} min:secs:mil ");
            var firstLevelWIIdsWithLinkedIds= new Tuple<List<int>, List<int>>(firstLevelWIIds, linkedWIs);
            Helper.Log(LogLevel.Info, "GetQueryFirstLevelWorkItemIDs End");
            return firstLevelWIIdsWithLinkedIds;
        }

        /// <summary>
        /// Get work item ids from model and set this list to model custom rows
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        private List<HorizontalMatrixQueryBasedTypeField> SetWorkItemIdsInQueryBasedTypeModel(List<HorizontalMatrixQueryBasedTypeField> fields)
        {
            if (fields != null && fields.Count > 0)
            {
                var tasks = new List<Task<List<int>>>();
                foreach (HorizontalMatrixQueryBasedTypeField field in fields)
                {
                    try
                    {
                        Task<List<int>> task = null;
                        if (field.QueryGuid == Guid.Empty)
                        {
                            // A field without a query still gets a task that yields an empty list,
                            // so one task is added for every field and the results can be matched
                            // to the fields by position.
                            task = new Task<List<int>>(() => { return new List<int>(); });
                        }
                        else
                        {
                            task = new Task<List<int>>(() =>
                            {
                                // Each task captures its own loop variable, so it queries that
                                // field's guid. The tasks run in parallel.
                                return GetWorkItemIdsFromQueryGuid(field.QueryGuid);
                            });
                        }
                        // Tasks are started here and awaited only in the loop below, so all saved
                        // queries run at the same time.
                        task.Start();
                        tasks.Add(task);
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError(e + "QueryRunnerForTraceability.SetWorkItemIdsInQueryBasedTypeModel() @ model.CustomRows");
                    }
                }
                // tasks[i] is read back for fields[i], since tasks are added in field order.
                for (int i = 0; i < tasks.Count; i++)
                {
                    try
                    {
                        // .Result waits for that task and rethrows a query failure as an
                        // AggregateException, which is caught below.
                        fields[i].WorkItemIds = tasks[i].Result;
                    }
                    catch (Exception e)
                    {
                        // A failed query leaves the field with an empty id list rather than null,
                        // so later code can read Count safely.
                        fields[i].WorkItemIds = new List<int>();
                        DebugLogger.LogError(e + "QueryRunnerForTraceability.SetWorkItemIdsInQueryBasedTypeModel() @ tasks");
                    }
                }
            }
            // The same list is returned after its fields were updated in place. A null or empty
            // input is returned unchanged.
            return fields;
        }
    }
}
