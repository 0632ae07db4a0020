/*
 * Builds horizontal traceability matrices from WIQL queries against the project's work item store,
 * then adds link comments and test results to the rows. The query-based path runs a chain of
 * QueryOutput stages: each stage's "@ids" placeholder is filled with ids collected from earlier
 * stages, link or tree queries are run in chunks, and the matched work items are loaded as flat
 * collections. The stages are then converted into matrix models from last to first, expanded by
 * walking links, passed through ProcessLinks, and stage 0 supplies the result. The single-query
 * path does the same for one QueryOutput, grouping custom fields by work item type. Test results
 * are read through a lazily filled dictionary keyed by test case id, fetched from a Web API or a
 * server client depending on configuration flags.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.VisualStudio.Services.WebApi.Patch.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using torneTo.Web.Common;
using TestManagement = Microsoft.TeamFoundation.TestManagement.Client;

using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.VisualStudio.Services.Common;
using System.Net.WebSockets;
using Microsoft.VisualStudio.Services.WebApi;
using Newtonsoft.Json.Linq;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Integration.TFS.TFS2017.Implementation
{
    partial class QueryRunnerForTraceability : QueryRunner
    {
        /// <summary>
        /// Deserializes a list of name/value pairs and joins them as "name = value" lines separated
        /// by "&lt;br&gt;". For example, the pairs (a, 1) and (b, 2) give "a = 1&lt;br&gt;b = 2".
        /// Null or empty input is returned unchanged, and an empty list gives an empty string.
        /// </summary>
        private string SetParameterFormatForTestStepRun(string val)
        {
            if (!string.IsNullOrEmpty(val))
            {
                List<Tuple<string, string>> paramList = CommonUtility.Deserialize<List<Tuple<string, string>>>(val);
                string paramText = string.Empty;
                foreach (Tuple<string, string> param in paramList)
                {
                    // Only the first pair is written without a leading separator.
                    if (string.IsNullOrEmpty(paramText))
                    {
                        paramText = param.Item1 + " = " + param.Item2;
                    }
                    else
                    {
                        paramText += "<br>" + param.Item1 + " = " + param.Item2;
                    }
                }
                val = paramText;
            }
            return val;
        }

        /// <summary>
        /// queries, queryOutputs and hmCustomFields are read in parallel by the same counter, so
        /// they must line up index by index. The result is the matrix of the first QueryOutput
        /// after every later stage has been built. Several early returns give null or an empty
        /// result without filling in test results.
        /// </summary>
        private HorizontalMatrixDataSource RunQueryForHorizontalForQueryBased(List<string> queries, List<HorizontalMatrixQueryBasedTypeField> hmCustomFields, List<QueryOutput> queryOutputs, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            DebugLogger.LogInfo("QueryRunnerForTraceability.RunQueryForHorizontalForQueryBased() Start");
            // Only queries is checked here; queryOutputs and hmCustomFields are used without null
            // checks.
            if(queries == null)
                throw new ArgumentNullException();

            var wic = new List<WorkItemCollection>();
            HorizontalMatrixDataSource results = new HorizontalMatrixDataSource();
           
            try
            {
                // Refresh the cache before executing query to get the updated WI Type fields
                this.WIProject.LocalWIProject.Store.RefreshCache();
                // Supplies the value of the "project" macro when the WIQL text is parsed and run.
                Dictionary<string, string> Context = new Dictionary<string, string>();
                Context.Add("project", this.WIProject.LocalWIProject.Name);

                bool isLinkQuery = false;
                bool isTreeQuery = false;
                int counter = 0;
                foreach (QueryOutput qo in queryOutputs)
                {                   
                    string queryString = qo.QueryString;
                    string SourceWorkItemIds = queryString;
                    List<int> commaSeparatedIds = new List<int>();
                    // From the second stage on, the id list starts with the ids held by
                    // hmCustomFields at the current index. It then gains every work item from the
                    // collections gathered so far whose id appears in any field's WorkItemIds.
                    if (counter > 0)
                    {
                        // second query onwards to be filtered from Horiztontal query built based on first query
                        List<int> firstQueryIds = hmCustomFields[counter].WorkItemIds; //firstQuery WIIds
                        List<int> thisQueryIds = new List<int>();
                        thisQueryIds.AddRange(firstQueryIds);

                        foreach (WorkItemCollection wiCol in wic)
                        {
                            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem wi in wiCol)
                            {
                                foreach (HorizontalMatrixQueryBasedTypeField queryField in hmCustomFields)
                                {
                                    // The break stops at the first matching field, so a work item
                                    // is added once per collection. Duplicates across collections
                                    // are removed by Distinct further down.
                                    int index = queryField.WorkItemIds.FindIndex(x => x == wi.Id);
                                    if (index > -1)
                                    {
                                        thisQueryIds.Add(wi.Id);
                                        break;
                                    }
                                }
                            }
                        }
                        // An empty id list blanks this stage's query, and the stage is skipped
                        // below.
                        if (thisQueryIds.Count == 0)
                        {
                            queries[counter] = string.Empty;
                        }
                        else
                        {
                            // Example: collected ids [5, 7, 5] become "5,7", which replaces
                            // "@ids". SourceWorkItemIDs receives the list as collected, before
                            // Distinct.
                            commaSeparatedIds = thisQueryIds.Distinct().ToList();
                            string ids = string.Join(",", commaSeparatedIds);
                            queries[counter] = queryString.Replace("@ids", ids);
                            qo.UpdatedQueryString = queries[counter];
                            qo.SourceWorkItemIDs = thisQueryIds; 
                        }
                    }
                    else
                    {
                        // The first stage takes its ids from SourceWorkItemIDs as set by the
                        // caller.
                        if(qo.SourceWorkItemIDs.Count == 0)
                        {
                            queries[counter] = string.Empty;
                        }
                        else
                        {
                            if (qo.SourceWorkItemIDs != null)
                                commaSeparatedIds = qo.SourceWorkItemIDs;
                            string ids = string.Join(",", commaSeparatedIds);
                            queries[counter] = queryString.Replace("@ids", ids);
                            qo.UpdatedQueryString = queries[counter];
                        }
                    }
                    string parsedQuery = queries[counter];

                    // A blank first query ends the run with the empty result and skips the
                    // test-result step. A blank later query only advances the counter and adds no
                    // collection.
                    if (string.IsNullOrEmpty(parsedQuery))
                    {
                        if (counter == 0)//first query
                            return results;
                        counter++;
                    }
                    else
                    {
                        // Parsing against the store tells whether the text is a link or tree
                        // query. The Query object is kept on the output because the matrix loop
                        // below reads its flags again.
                        Query wiql = new Query(this.WIProject.LocalWIProject.Store, parsedQuery, Context);
                        qo.QueryForWorkItemType = wiql;
                        isLinkQuery = wiql.IsLinkQuery;
                        isTreeQuery = wiql.IsTreeQuery;
                        WorkItemCollection wicol = null;
                        // For link and tree queries, the links are fetched in chunks. Their
                        // nonzero target ids are deduplicated, and those work items are loaded by
                        // a flat query. Both the collection and the link infos are kept on the
                        // output for link walking.
                        if (isLinkQuery || isTreeQuery)
                        {
                            // 1:many
                            var workItemLinkInfos = RunLinkQueryInChunks(commaSeparatedIds, qo.LinkedWorkItemIDs, SourceWorkItemIds, Context);
                            var ids = workItemLinkInfos.Select(wli => wli.TargetId).Where(id => id != 0).Distinct().ToList();
                            wicol = RunFlatQuery(parsedQuery, Context, ids);
                            qo.WorkItemCollection = wicol;
                            qo.WorkItemLinkInfos = workItemLinkInfos;                          
                        }
                        else
                        {
                            // 1:1
                            wicol = RunFlatQuery(string.Empty, Context, commaSeparatedIds);
                            qo.WorkItemCollection = wicol;
                        }
                        wic.Add(wicol);
                        counter++;
                    }
                }
                // If no stage produced a collection, the method returns null before test results
                // are filled in.
                if (wic.Count <= 0)
                    return null;
                // The first output is the root stage. Its matrix becomes the method's result, and
                // it must have a non-empty collection for any processing to happen.
                QueryOutput lastQueryOutput = queryOutputs.FirstOrDefault();
                if (lastQueryOutput == null)
                   return null;
                WorkItemCollection wiCollection = lastQueryOutput.WorkItemCollection;

                // The store's link types are copied once and shared by every ProcessLinks call in
                // the loop.
                List<WorkItemLinkType> workItemLinkTypes = new List<WorkItemLinkType>(WorkItemStore.WorkItemLinkTypes);

                if (wiCollection == null || wiCollection.Count <= 0)
                    return null;

                // The loop runs from the last stage to the first. By the time a stage reaches
                // ProcessLinks, which receives every output, all later stages already hold their
                // LinkedMatrixDataSource.
                for (int i = queryOutputs.Count - 1; i >= 0; i--)
                {
                    QueryOutput queryOutput = queryOutputs[i];
                    WorkItemCollection wicol = queryOutput.WorkItemCollection;
                    if (wicol != null)
                    {
                        HorizontalMatrixDataSource queryResult = new HorizontalMatrixDataSource();
                        List<string> wiBasedCustomField = new List<string>();
                        // Each work item is converted once for every field whose WorkItemIds
                        // contains it. Null models and models with id 0 or below are dropped.
                        // Every field's CustomFields are appended once per item; UpdateLinkComment
                        // removes the duplicates. An exception for one item is logged, and the
                        // loop moves on to the next item.
                        for (int j = 0; j < wicol.Count; j++)
                        {
                            try
                            {
                                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem wi = wicol[j];                             
                                //find and add all the custom fields in wiBasedCustomField @ConvertToHorizontalMatrixWIModelQuerybasedType
                                foreach (HorizontalMatrixQueryBasedTypeField queryField in queryOutput.HorizontalMatrixQueryBasedTypeFields)
                                {
                                    // Having multiple fields with same name
                                    wiBasedCustomField.AddRange(queryField.CustomFields);
                                    int index = queryField.WorkItemIds.FindIndex(x => x == wi.Id);
                                    if (index > -1)
                                    {
                                        HorizontalMatrixWIModel s = ConvertToHorizontalMatrixWIModelQuerybasedType(wi, queryField, dateTimeFormat, tzoffset, isTimeStampShow);
                                        if (s != null && s.id > 0)
                                        {
                                            queryResult.Add(s);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.LogError(ex);
                            }
                        }
                        // A link query that is not a tree is walked with level -1; tree queries
                        // and plain queries are walked with level 2.
                        bool isFlatQuery = queryOutput.QueryForWorkItemType.IsLinkQuery && !queryOutput.QueryForWorkItemType.IsTreeQuery;
                        // With a single stage that is not a one-hop link query, the unwalked
                        // models are stored and the loop ends. No link walking, ProcessLinks or
                        // link comments happen in that case.
                        if (queryOutputs.Count <= 1 && !isFlatQuery)
                        {
                            queryOutput.LinkedMatrixDataSource = queryResult;
                            break;
                        }

                        // The walker receives this stage's converted models as its cache, together
                        // with the link infos and the collection captured earlier.
                        queryResult = WalkLinksForHorizontalMatrixForQuerybased(queryOutput.WorkItemLinkInfos, queryOutput.HorizontalMatrixQueryBasedTypeFields,
                            current: null, wiCache: queryResult, level: isFlatQuery ? -1 : 2, collection: wicol, dateTimeFormat: dateTimeFormat, tzoffset: tzoffset, isTimeStampShow: isTimeStampShow);
                        queryOutput.LinkedMatrixDataSource = queryResult;

                        ProcessLinks(queryOutput.WorkItemTypes, queryOutputs, queryResult, workItemLinkTypes);

                        //UpdateLinkComment
                        Stopwatch sw = new Stopwatch();
                        sw.Start();
                        // Link comments are added only after the links have been walked and
                        // processed, because they are attached to the nested link models.
                        UpdateLinkComment(queryResult, queryOutput.WorkItemCollection, wiBasedCustomField);
                        sw.Stop();
                        DebugLogger.LogInfo(string.Format("UpdateLinkComment Time: {0}:{1}:{2}", sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds));
                    }
                }
                // If the root stage had no collection, this reads whatever its
                // LinkedMatrixDataSource already held.
                results = lastQueryOutput.LinkedMatrixDataSource;
            }

            catch (Exception ex)
            {
                // After an exception, results keeps its last value (at first the empty source),
                // and test results are still applied below.
                Helper.Log(LogLevel.Error, ex + " @ QueryRunnerForTraceability.RunQueryForHorizontalForQueryBased()");
            }
            // Store Traceability Test Result asynchronously and fill it in Traceability Dataset when done.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Runs after the try block, so it also runs when querying failed; it is skipped only
            // by the early returns above.
            results = SetTestResultFieldInDataSourceForQueryBasedType(results, hmCustomFields, 0);
            stopwatch.Stop();
            Helper.Log(LogLevel.Debug, string.Format("Time taken to TestCaseResult of work item count {0} is {1}:{2}:{3} min:secs:mil ", mTestCaseIDForTestResult.Count, stopwatch.Elapsed.Minutes, stopwatch.Elapsed.Seconds, stopwatch.Elapsed.Milliseconds));
            DebugLogger.LogInfo("QueryRunnerForTraceability.RunQueryForHorizontalForQueryBased() End");
            return results;
        }
                
        /// <summary>
        /// Handles one QueryOutput. applyToAllWorkitems chooses whether the link query covers all
        /// linked ids or starts only from the source ids. Throws when the output or its query text
        /// is missing.
        /// </summary>
        private HorizontalMatrixDataSource RunQueryForHorizontal(QueryOutput queryOutput, List<HorizontalMatrixCustomField> hmCustomFields, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true, bool applyToAllWorkitems = true)
        {
            if (queryOutput == null || string.IsNullOrEmpty(queryOutput.QueryString))
                throw new ArgumentNullException();

            var wic = new List<WorkItemCollection>();
            HorizontalMatrixDataSource results = new HorizontalMatrixDataSource();
            List<string> wiBasedCustomField = new List<string>();
            try
            {
                Dictionary<string, string> Context = new Dictionary<string, string>();
                Context.Add("project", this.WIProject.LocalWIProject.Name);
                // Refresh the cache before executing query to get the updated WI Type fields
                this.WIProject.LocalWIProject.Store.RefreshCache();
                bool isLinkQuery = false;
                bool isTreeQuery = false;
                string queryString = queryOutput.QueryString;
                bool cont = true;

                String queryToBeParse = queryString;
                // The substituted text is used only for parsing and for UpdatedQueryString. The
                // link and flat runs below receive the original queryString.
                if (!string.IsNullOrEmpty(queryToBeParse) && queryToBeParse.Contains("@ids") && queryOutput.SourceWorkItemIDs != null)
                {
                    string SourceWorkItemIds = string.Join(",", queryOutput.SourceWorkItemIDs);
                    queryToBeParse = queryToBeParse.Replace("@ids", SourceWorkItemIds);
                    queryOutput.UpdatedQueryString = queryToBeParse;
                }
                Query wiql = new Query(this.WIProject.LocalWIProject.Store, queryToBeParse, Context);
                queryOutput.QueryForWorkItemType = wiql;
                isLinkQuery = wiql.IsLinkQuery;
                isTreeQuery = wiql.IsTreeQuery;
                if (isLinkQuery || isTreeQuery)
                {
                    var workItemLinkInfos = new List<WorkItemLinkInfo>();
                    // With applyToAllWorkitems, LinkedWorkItemIDs is passed as both id lists to
                    // the chunked link query.
                    if (applyToAllWorkitems)
                    {
                        workItemLinkInfos = RunLinkQueryInChunks(queryOutput.LinkedWorkItemIDs, queryOutput.LinkedWorkItemIDs, queryString, Context);
                    }
                    else
                    {
                        // a=>b, a=>c, a=>d then in horizontal you apply query to only b and d, but Keep in consideration c is coming
                        workItemLinkInfos = RunLinkQueryFromSourceInChuncks(queryOutput.LinkedWorkItemIDs, queryString, Context); 
                    }
                    var ids = workItemLinkInfos.Select(wli => wli.TargetId).Where(id => id != 0).Distinct().ToList();
                    // Only nonzero, distinct target ids are loaded. This call passes a null
                    // context rather than the project context.
                    var wiCollection = RunFlatQuery(queryString, null, ids);
                    queryOutput.WorkItemCollection = wiCollection;
                    queryOutput.WorkItemLinkInfos = workItemLinkInfos;                 
                }
                else
                {
                    // A plain query is converted directly with hmCustomFields[0], so that list
                    // needs at least one entry. cont = false skips link walking, and
                    // wiBasedCustomField stays empty, so no link comments are added.
                    var wiCollection = RunFlatQuery(string.Empty, Context, queryOutput.SourceWorkItemIDs);
                    results = ConvertToHorizontalMatrixDataSource(wiCollection, hmCustomFields[0], dateTimeFormat, tzoffset, isTimeStampShow);
                    cont = false;
                }

                if (cont)
                {                    
                    List<WorkItemLinkType> workItemLinkTypes = new List<WorkItemLinkType>(WorkItemStore.WorkItemLinkTypes);

                    WorkItemCollection wiCollection = queryOutput.WorkItemCollection;
                    // A missing collection returns null before test results and link comments are
                    // applied.
                    if (wiCollection == null)
                        return null;
                    HorizontalMatrixDataSource queryResult = new HorizontalMatrixDataSource();
                    // build dictionary of wiType-customFields.
                    Dictionary<string, List<string>> wiTypeCustomFieldsPair = new Dictionary<string, List<string>>();
                    // Maps each work item type to the distinct custom fields of every
                    // HmCustomFields entry of that type, with types compared case-insensitively.
                    // Example: (Bug, [A]), (Bug, [B]), (Task, [C]) gives Bug → [A, B] and Task →
                    // [C]. wiBasedCustomField receives the lists before Distinct.
                    for (int k = 0; k < queryOutput.HmCustomFields.Count; k++)
                    {
                        string wiType = queryOutput.HmCustomFields[k].WiType;
                        if (!string.IsNullOrEmpty(wiType) && !wiTypeCustomFieldsPair.ContainsKey(wiType))
                        {
                            List<string> customFields = queryOutput.HmCustomFields.FindAll(x => string.Compare(x.WiType, wiType, StringComparison.CurrentCultureIgnoreCase) == 0).SelectMany(x => x.CustomFields).ToList();
                            wiTypeCustomFieldsPair.Add(wiType, customFields.Distinct().ToList());
                            wiBasedCustomField.AddRange(customFields);
                        }
                    }

                    DebugLogger.LogInfo("wiCollection.Count: " + wiCollection.Count);

                    // Work items whose type has no entry in the map are skipped. Any exception for
                    // one item is swallowed, and that item is left out.
                    for (int i = 0; i < wiCollection.Count; i++)
                    {
                        try
                        {
                            List<string> curCustomFields = null;
                            string wiType = wiCollection[i].Type.Name;
                            if (!wiTypeCustomFieldsPair.ContainsKey(wiType))
                                continue;
                            curCustomFields = wiTypeCustomFieldsPair[wiType];
                            HorizontalMatrixWIModel s = ConvertToHorizontalMatrixWIModel(wiCollection[i], curCustomFields, dateTimeFormat, tzoffset, isTimeStampShow);
                            if (s != null && s.id > 0)
                            {
                                queryResult.Add(s);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    bool isFlatQuery = queryOutput.QueryForWorkItemType.IsLinkQuery && !queryOutput.QueryForWorkItemType.IsTreeQuery;
                    // The walker receives only queryOutput, so the converted models are handed
                    // over through this property before the call. The walked result then replaces
                    // them.
                    queryOutput.LinkedMatrixDataSource = queryResult;
                    queryResult = WalkLinksForHorizontalMatrix(queryOutput, current: null, traversaDictionary: null,
                        level: isFlatQuery ? -1 : 2, applyToAllWorkitems: applyToAllWorkitems);

                    queryOutput.LinkedMatrixDataSource = queryResult;
                    List<QueryOutput> qoCol = new List<QueryOutput>();
                    qoCol.Add(queryOutput);
                    // ProcessLinks takes a list of outputs, so the single output is wrapped in
                    // one.
                    ProcessLinks(queryOutput.WorkItemTypes, qoCol, queryResult, workItemLinkTypes);
                    
                    results = queryResult;
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            // Store Traceability Test Result asynchronously and fill it in Traceability Dataset when done.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Test results and link comments are applied even after a failure, in which case
            // results may still be empty.
            results = SetTestResultFieldInDataSource(results, hmCustomFields);
            sw.Stop();
            Helper.Log(LogLevel.Debug, string.Format("Time taken to TestCaseResult of work item count {0} is {1}:{2}:{3} min:secs:mil ", mTestCaseIDForTestResult.Count, sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds));
            
            //UpdateLinkComment
            Stopwatch sw2 = new Stopwatch();
            sw2.Start();
            // Does nothing in the plain-query path, because no custom field names were collected
            // there.
            UpdateLinkComment(results, queryOutput.WorkItemCollection, wiBasedCustomField);
            sw2.Stop();
            DebugLogger.LogInfo(string.Format("UpdateLinkComment Time: {0}:{1}:{2}", sw2.Elapsed.Minutes, sw2.Elapsed.Seconds, sw2.Elapsed.Milliseconds));

            return results;
        }

        /// <summary>
        /// Acts only when at least one collected custom field name contains LinkComment. In that
        /// case every top-level model, and the models linked beneath it, are visited. Errors are
        /// logged and leave the data source partly updated.
        /// </summary>
        private void UpdateLinkComment(HorizontalMatrixDataSource horizontalDS, WorkItemCollection workItemCollection, List<string> wiBasedCustomField)
        {
            try
            {
                bool found = false;
                wiBasedCustomField = wiBasedCustomField.Distinct().ToList();
                foreach (string customfield in wiBasedCustomField)
                {
                    if (customfield.Contains(LinkComment))
                    {
                        found = true;
                    }
                }

                if (found)
                {
                    foreach (HorizontalMatrixWIModel model in horizontalDS)
                    {
                        UpdateLinkCommentReccursively(model, workItemCollection, wiBasedCustomField);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Finds the model's work item by a linear scan of the collection and takes its links. Each
        /// child model gets the comment of the first link whose TargetId equals the child's id, as
        /// a (LinkComment, comment) pair. The method then recurses into children that have links. A
        /// child whose work item is missing from the collection, or has no links, gets nothing
        /// added to its own children.
        /// </summary>
        private void UpdateLinkCommentReccursively(HorizontalMatrixWIModel model, WorkItemCollection workItemCollection, List<string> wiBasedCustomField)
        {
            try
            {
                WorkItemLinkCollection workItemLinkCollection = null;
                for (int j = 0; j < workItemCollection.Count; j++)
                {
                    if (model.id == workItemCollection[j].Id)
                    {
                        if (workItemCollection[j].WorkItemLinks == null || workItemCollection[j].WorkItemLinks.Count <= 0)
                            break;
                        workItemLinkCollection = workItemCollection[j].WorkItemLinks;
                        break;
                    }
                }
                // Stays null when the model's id is not in the collection or its work item has no
                // links; the subtree is then left as it is.
                if (workItemLinkCollection != null)
                {

                    for (int i = 0; i < model.links.Count; i++)
                    {
                        HorizontalMatrixWIModel submodel = model.links[i];
                        for (int j = 0; j < workItemLinkCollection.Count; j++)
                        {
                            if (submodel.id == workItemLinkCollection[j].TargetId)
                            {
                                submodel.customFields.Add(new Tuple<string, string>(LinkComment, workItemLinkCollection[j].Comment));
                                break;
                            }
                        }

                        if (submodel.links != null && submodel.links.Count > 0)
                        {
                            UpdateLinkCommentReccursively(submodel, workItemCollection, wiBasedCustomField);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Fetches test results once and caches them. Returns the cached dictionary, or null when
        /// nothing was fetched yet and there are no test case ids. The Web API is used when REST is
        /// enabled and server data collection is not; otherwise the server client is used.
        /// </summary>
        private Dictionary<int, string> TestResultFetchedData
        {
            get
            {
                if (mTestResultFetchedData != null || mTestCaseIDForTestResult.Count == 0)
                {
                    return mTestResultFetchedData;
                }

                // The dictionary is created before the fetch, so a failed fetch leaves an empty
                // cache, and later calls do not retry.
                mTestResultFetchedData = new Dictionary<int, string>();

                try
                {
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Rest) &&
                        !CommonUtility.HasConfigurationState(ConfigurationStateFields.UseServerDataCollection))
                    {
                        mTestResultFetchedData = GetTestCaseModelFromWebApi(mTestCaseIDForTestResult);
                    }
                    else
                    {
                        mTestResultFetchedData = GetTestCaseModelFromServer(mTestCaseIDForTestResult);
                    }
                }
                catch (Exception ex)
                {
                    Helper.Log(LogLevel.Error, ex);
                }

                return mTestResultFetchedData;
            }
        }

        /// <summary>
        /// Blocks until the background task finishes. Without a task it returns an empty list; if
        /// the task fails, it logs the error and returns null.
        /// </summary>
        private List<TraceabilityTestResult> TraceabilityTestResults
        {
            get
            {
                if (mTaskTestCaseResultCol == null)
                    return new List<TraceabilityTestResult>();
                List<TraceabilityTestResult> mTestCaseResultCol = null;
                try
                {
                    mTaskTestCaseResultCol.Wait();
                    mTestCaseResultCol = mTaskTestCaseResultCol.Result;
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "QueryRunnerForTraceability.TraceabilityTestResults");
                }
                return mTestCaseResultCol;
            }
        }

        private Dictionary<int, string> GetTestCaseModelFromWebApi(List<int> testCaseIDs)
        {
            var testCaseDetailCol = this.WIProject.GetTestCaseDeatilFromTestProjectWebApi(testCaseIDs, true, false, false, false);
            var testResultcollection = ConvertTestCaseModel(testCaseDetailCol);
            return testResultcollection;
        }

        /// <summary>
        /// For each test case with a positive id and at least one result, builds one
        /// "Outcome:ConfigurationName" entry per result and joins them with " \ ". Example:
        /// (Passed, Win10) and (Failed, empty) give "Passed:Win10 \ Failed:".
        /// </summary>
        private Dictionary<int, string> ConvertTestCaseModel(TestCaseDetailedCollection testCaseDetailCol)
        {
            if (testCaseDetailCol == null || testCaseDetailCol.Count == 0)
            {
                return new Dictionary<int, string>();
            }

            Dictionary<int, string> resultCol = new Dictionary<int, string>();
            TestCaseDetailedInfo testCase = null;

            List<string> builderStr = null;
            int testCaseID = -1;
            for (int i = 0; i < testCaseDetailCol.Count; i++)
            {
                testCase = testCaseDetailCol[i];

                if (testCase != null && testCase.TestCaseID > 0 && testCase.TestCaseResults != null && testCase.TestCaseResults.Count != 0)
                {
                    testCaseID = testCase.TestCaseID;
                    builderStr = new List<string>();
                    foreach (TestCaseResultInfo testRes in testCase.TestCaseResults)
                    {
                        if (testRes != null)
                        {
                            // A result is listed when either its outcome or its configuration name
                            // is set.
                            if (!string.IsNullOrEmpty(testRes.Outcome) || !string.IsNullOrEmpty(testRes.ConfigurationName))
                            {
                                builderStr.Add(string.Format("{0}:{1}", testRes.Outcome, testRes.ConfigurationName));
                            }
                        }
                    }

                    string strTestRes = string.Join(" \\ ", builderStr);

                    // An empty string is not stored, and only the first entry for a repeated test
                    // case id is kept.
                    if (!string.IsNullOrEmpty(strTestRes) && !resultCol.ContainsKey(testCaseID))
                    {
                        resultCol[testCaseID] = strTestRes;
                    }
                }
            }
            return resultCol;
        }

        private Dictionary<int, string> GetTestCaseModelFromServer(List<int> testCaseIDs)
        {
            Helper.Log(LogLevel.Debug, "GetTestCaseModelFromServer: Start");
            // The four flags and the trailing null are passed to the project's server fetch as
            // given; the output goes through the same conversion as the Web API path.
            var testCaseModelCol = this.WIProject.GetTestCaseDetailsFromTestProject(testCaseIDs, true, false, false, false, false, null);
            var testResultcollection = ConvertTestCaseModel(testCaseModelCol);
            Helper.Log(LogLevel.Debug, "GetTestCaseModelFromServer: End");
            return testResultcollection;
        }

        private TraceabilityWIModelCollection SetTestResultFieldInDataSource(TraceabilityWIModelCollection datasource, List<TraceabilityTestResult> testResults)
        {
            DebugLogger.LogStart("QueryRunnerForTraceability", "SetTestResultFieldInDataSource");

            // A null or empty data source, or no test results, returns the input as it is.
            if (datasource == null || datasource.Count == 0 ||
                testResults == null || testResults.Count == 0)
            {
                DebugLogger.LogEnd("QueryRunnerForTraceability", "SetTestResultFieldInDataSource");
                return datasource;
            }

            Stopwatch sw = new Stopwatch();
            sw.Start();

            int testCaseID = -1;

            int idx = -1;
            foreach (TraceabilityTestResult testResult in testResults)
            {
                if (testResult != null && testResult.TestCaseID > 0 && testResult.TestResults != null && testResult.TestResults.Count != 0)
                {
                    testCaseID = testResult.TestCaseID;

                    idx = datasource.FindIndex(x => x.id == testCaseID);
                }
            }

            sw.Stop();
            // The elapsed time is logged as minutes, seconds and milliseconds, like the other
            // timings in this class.
            DebugLogger.LogDebug(string.Format("Time taken to SetTestResultFieldInDataSource is {0}:{1}:{2} min:secs:mil ", sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds));
            DebugLogger.LogEnd("QueryRunnerForTraceability", "SetTestResultFieldInDataSource");
            return datasource;
        }
    }
}
