/*
 * Loads the work items behind a traceability grid from a WIQL query and turns them into
 * traceability models. A configuration flag chooses between the client object model and the REST
 * Web API. GetWorkItemsByQuery runs the query and collects the distinct work item IDs. It fetches
 * the items in batches, through GetWorkItemsByID on the client path or GetWorkItemsPageWise on the
 * Web API path. It can also query links from those items to the caller's linked IDs, and start a
 * background task that builds test results through GetTestCaseLinksResultCollection. WalkLinks
 * separately turns a flat list of link records into a nested tree, reusing models from a cache,
 * while the mTMTestCaseResultFlag switch, the query text and the mTaskTestCaseResultCol task come
 * from the rest of the class.
 */
using torneTo.Web.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using WorkItem = Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem;
using WorkItemLinkInfo = Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo;
using WorkItemLinkType = Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkType;
using QueryType = Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.QueryType;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class QueryRunnerForTraceability : QueryRunner
    {
        /// <summary>
        /// Returns traceability models for a query. Any exception inside is logged rather than
        /// thrown, and the method then returns an empty collection, because wiModelCol is only
        /// replaced by the final conversion step. Links are looked up only when traverseLinks is
        /// true and linkedWIIDs is non-empty.
        /// </summary>
        private TraceabilityWIModelCollection GetWorkItemsByQuery(string queryString, bool traverseLinks , List<string> linkTypes, List<int> linkedWIIDs, bool fetchOnlyTopLevelWI, string queryGuid = null)
        {
            Helper.Log(LogLevel.Info, "GetWorkItemsByQuery Start");
            Stopwatch watchQuery = new Stopwatch();
            watchQuery.Start();
            Helper.IsNull(queryString);
            List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> wiCol = null;
            List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem> workItemsPageWise = null;
            TraceabilityWIModelCollection wiModelCol = new TraceabilityWIModelCollection();
            List<WorkItemLinkInfo> matchingLinks = null;
            List<int> wiIDs = new List<int>();
            List<WorkItemLinkInfo> workItemQueryLinks = null;
            bool hasLinkedWIIDs = linkedWIIDs != null && linkedWIIDs.Count > 0;
            try
            {
                // When this configuration state is set, the client object model is used; otherwise
                // the REST Web API client runs the query.
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.DisableWebAPIForLinkedWI))

                {
                    // Context values for the project and current iteration that the client query
                    // engine can substitute for the matching macros in the WIQL text.
                    var wiq = new Dictionary<string, string>();
                    wiq.Add("project", WIProject.LocalWIProject.Name);
                    string currentIteration = WIProject.GetCurrentIterationPath(null);
                    wiq.Add("currentIteration", currentIteration);
                    var queryEng = new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(WIProject.LocalWIProject.Store, queryString, wiq);
                    // Only a query that is neither a link query nor a tree query returns work
                    // items directly; the other kinds return link records that must be turned into
                    // IDs first.
                    bool isFlatQuery = !queryEng.IsLinkQuery && !queryEng.IsTreeQuery;
                    if (isFlatQuery)
                    {
                        var wiCollection = queryEng.RunQuery();
                        if (wiCollection != null && wiCollection.Count > 0)
                        {
                            wiCol = wiCollection.Cast<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem>().ToList();
                            // The query is run a second time for its IDs, so wiIDs is filled for
                            // the link step while wiCol already holds the items.
                            wiIDs = queryEng.RunRegularQuery().ToList();
                        }
                    }
                    else
                    {
                        workItemQueryLinks = queryEng.RunLinkQuery().ToList();
                        //Fetch only Top Level workItems
                        if (fetchOnlyTopLevelWI == true)
                        {
                            // In link results a SourceId of 0 marks a root row, so its TargetId is
                            // a top-level work item.
                            foreach (WorkItemLinkInfo linkInfo in workItemQueryLinks)
                            {
                                if (linkInfo.SourceId == 0)
                                {
                                    wiIDs.Add(linkInfo.TargetId);
                                }
                            }
                        }
                        //Fetch All workItems
                        else
                        {
                            // Every positive source and every target is collected. Root row 0→5
                            // plus link 5→9 yields 5, 5, 9 before de-duplication.
                            foreach (WorkItemLinkInfo linkInfo in workItemQueryLinks)
                            {
                                if (linkInfo.SourceId > 0)
                                {
                                    wiIDs.Add(linkInfo.SourceId);
                                }
                                wiIDs.Add(linkInfo.TargetId);
                            }
                        }
                        if (wiIDs != null && wiIDs.Count > 0)
                        {
                            // Sorting and then Distinct leaves ascending unique IDs, for example
                            // 9, 5, 5 becomes 5, 9.
                            wiIDs.Sort();
                            wiIDs = wiIDs.Distinct().ToList();
                        }

                        // The client items are fetched in concurrent chunks by ID rather than
                        // taken from the link query.
                        wiCol = GetWorkItemsByID(wiIDs, traverseLinks);
                    }
                }
                else
                {
                    WorkItemQueryResult workItemQueryResult = null;
                    // A non-empty queryGuid takes priority over queryString, and the saved query
                    // is then run by its ID.
                    if (string.IsNullOrEmpty(queryGuid))
                    {
                        //query string approach
                        if (string.IsNullOrEmpty(queryString))
                        {
                            DebugLogger.LogWarn("Query string is empty");
                        }
                        else
                        {
                            Wiql wiQuery = new Wiql();
                            wiQuery.Query = queryString;
                            // .Result blocks until the REST call finishes, and a failure surfaces
                            // as an exception that the outer handler logs.
                            workItemQueryResult = WIProject.WorkItemTrackingWebApiClient.QueryByWiqlAsync(wiQuery, WIProject.Id).Result;
                        }
                    }
                    else
                    {
                        //guid approach
                        if (Guid.TryParse(queryGuid, out Guid idGuid))
                        {
                            workItemQueryResult = WIProject.WorkItemTrackingWebApiClient.QueryByIdAsync(WIProject.Id, idGuid).Result;
                        }
                        else
                        {
                            DebugLogger.LogWarn("Query guid is not parsed");
                        }
                    }

                    // An empty query string and an unparsable GUID both leave the result null and
                    // end here. The exception is caught below, so the caller gets an empty
                    // collection.
                    if (workItemQueryResult == null)
                    {
                        throw new Exception("Unable to get Query having GUID: " + queryGuid);
                    }

                    if (workItemQueryResult.QueryType == QueryType.Flat)
                    {
                        // A flat result carries only work item references, so only their IDs are
                        // taken.
                        WorkItemReference[] workItemRef = workItemQueryResult.WorkItems.ToArray();
                        foreach (var wiRef in workItemRef)
                        {
                            wiIDs.Add(wiRef.Id);
                        }
                        wiIDs = wiIDs.Distinct().ToList();
                        // Full field values are loaded in pages for the distinct IDs.
                        workItemsPageWise = GetWorkItemsPageWise(wiIDs, WorkItemExpand.Fields);
                        DebugLogger.LogInfo("workItemsPageWise.Count: " + workItemsPageWise.Count);
                    }
                    else
                    {
                        var workItemRelatons = workItemQueryResult.WorkItemRelations.ToList();
                        var workItemRelaton = workItemQueryResult.WorkItemRelations.ToList();

                        //Fetch only Top Level workItems
                        if (fetchOnlyTopLevelWI == true)
                        {
                            // A relation without a source, or with source ID 0, is a root row, so
                            // only its target is kept.
                            foreach (var workItemRel in workItemRelaton)
                            {
                                if (workItemRel.Source == null || workItemRel.Source.Id == 0)
                                {
                                    wiIDs.Add(workItemRel.Target.Id);
                                }
                            }
                        }
                        //Fetch All workItems
                        else
                        {
                            // Each positive source and every target is kept. Distinct below
                            // removes repeats but, unlike the client path, does not sort.
                            foreach (var workItemRel in workItemRelaton)
                            {
                                if (workItemRel.Source != null && workItemRel.Source.Id > 0)
                                {
                                    wiIDs.Add(workItemRel.Source.Id);
                                }
                                wiIDs.Add(workItemRel.Target.Id);
                            }
                        }

                        wiIDs = wiIDs.Distinct().ToList();
                        workItemsPageWise = GetWorkItemsPageWise(wiIDs, WorkItemExpand.Fields);
                    }
                }

                DebugLogger.LogInfo("traverseLinks: " + traverseLinks);
                // The link lookup needs both the caller's request to traverse links and a set of
                // linked IDs to match against.
                if (traverseLinks && hasLinkedWIIDs)
                {
                    if (wiIDs.Count > 0)
                    {
                        // More than 50 IDs are split into chunks of 50, so each link query carries
                        // a bounded ID list. For example, 120 IDs give chunks of 50, 50 and 20.
                        if (wiIDs.Count > 50) //ID chunks
                        {
                            int chunkSize = 50;
                            int upperLimit = wiIDs.Count;

                            List<List<int>> wiIDsChunks = new List<List<int>>();
                            for (int i = 0; i < upperLimit; i += chunkSize)
                            {
                                List<int> idList=wiIDs.ToList();
                                List<int> idChunk = idList.GetRange(i, Math.Min(chunkSize, wiIDs.Count - i));
                                wiIDsChunks.Add(idChunk);
                            }

                            List<Task<List<WorkItemLinkInfo>>> tasks = new List<Task<List<WorkItemLinkInfo>>>();
                            // On the client link-query path, workItemQueryLinks already holds the
                            // original query's links, and the chunk results are appended to them.
                            // On the other paths the list starts empty.
                            if(workItemQueryLinks==null)
                            {
                                workItemQueryLinks = new List<WorkItemLinkInfo>();
                            }
                            foreach (List<int> idChunk in wiIDsChunks)
                            {
                                try
                                {
                                    // The tasks are created unstarted. RunTaskPool receives all of
                                    // them with the value 20, and it is waited on before any
                                    // result is read.
                                    var task = new Task<List<WorkItemLinkInfo>>(() =>
                                    {
                                        string queryForLinks = CreateQueryString(true, idChunk, string.Empty, string.Empty, linkTypes, string.Empty, false);
                                        List<WorkItemLinkInfo> tempLinks = GetWorkItemLinkInfo(queryForLinks);
                                        return tempLinks;
                                    });
                                    tasks.Add(task);
                                }
                                catch (Exception ex)
                                {
                                    DebugLogger.LogError(ex);
                                }
                            }
                            CommonUtility.RunTaskPool(tasks, 20).Wait();

                            foreach (Task<List<WorkItemLinkInfo>> task in tasks)
                            {
                                // A chunk whose task failed is logged and skipped, so the
                                // collected links can be partial.
                                try
                                {
                                    var tempLinks= task.Result;
                                    if (tempLinks != null && tempLinks.Count > 0)
                                        workItemQueryLinks.AddRange(tempLinks);
                                }
                                catch (Exception ex)
                                {
                                    DebugLogger.LogError(ex);
                                }
                            }
                        }
                        else
                        {
                            // With 50 or fewer IDs, one query is used, and its result replaces any
                            // links from the original query.
                            string linksQuery = CreateQueryString(true, wiIDs, string.Empty, string.Empty, linkTypes, string.Empty, false);
                            workItemQueryLinks = GetWorkItemLinkInfo(linksQuery);
                        }
                    }

                    if (workItemQueryLinks != null && workItemQueryLinks.Count > 0)
                    {
                        DebugLogger.LogInfo("workItemQueryLinks.Count: " + workItemQueryLinks.Count);
                        // Only links with a real source whose target is one of the caller's linked
                        // IDs are kept, and these are what the conversion step attaches to the
                        // items.
                        matchingLinks = workItemQueryLinks.FindAll(x => (x.SourceId > 0) && (linkedWIIDs.Contains(x.TargetId)));
                    }

                    // Test-result gathering runs only behind this flag and only when the query
                    // produced items.
                    if (mTMTestCaseResultFlag)
                    {
                        if ((workItemsPageWise != null && workItemsPageWise.Count > 0) || (wiCol != null && wiCol.Count > 0))

                            {
                            // The collected IDs narrow the class's query text. IDs 3 and 8 add "
                            // AND [System.Id] IN (3,8)".
                            string idsText = string.Join(",", wiIDs.ToArray());
                            string idClause = string.Format(@" AND [System.Id] IN ({0})", idsText);

                            string newGeneratedQuery = query + idClause;
                            List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> workItemsList = RunFlatQuery(newGeneratedQuery);
                            // If the narrowed query returns items, the collected IDs are passed as
                            // the test case IDs. Otherwise the roles of the two ID lists are
                            // swapped.
                            if (workItemsList != null && workItemsList.Count > 0)
                            {
                                mTaskTestCaseResultCol = new Task<List<TraceabilityTestResult>>(() =>
                                {
                                    return GetTestCaseLinksResultCollection(wiIDs, linkedWIIDs);
                                });
                            }
                            else
                            {
                                mTaskTestCaseResultCol = new Task<List<TraceabilityTestResult>>(() =>
                                {
                                    return GetTestCaseLinksResultCollection(linkedWIIDs, wiIDs);
                                });
                            }
                            
                            // The task is started and kept in the field; it is not awaited in this
                            // method.
                            mTaskTestCaseResultCol.Start();
                        }
                    }//Code End To make feature flag mTMTestCaseResultFlag
                }

                // A non-empty client result uses the client conversion. Every other case,
                // including an empty client result, goes to the Web API conversion with whatever
                // workItemsPageWise holds.
                if (wiCol != null && wiCol.Count > 0)
                {
                    wiModelCol = ConvertToTraceabilityWIModel(wiCol, matchingLinks);
                }
                else
                {
                    wiModelCol = ConvertToTraceabilityWIModelForWebApi(workItemsPageWise, matchingLinks);
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            watchQuery.Stop();
            string con = traverseLinks ? " with links " : "";
            // Only the minute, second and millisecond components of the elapsed time are logged,
            // so any hours are not shown.
            Helper.Log(LogLevel.Info, String.Format("Time taken to GetWorkItemsByQuery {3} is {0}:{1}:{2} min:secs:mil ", watchQuery.Elapsed.Minutes, watchQuery.Elapsed.Seconds, watchQuery.Elapsed.Milliseconds, con));
            Helper.Log(LogLevel.Info, "GetWorkItemsByQuery End");
            return wiModelCol;
        }

        /// <summary>
        /// Builds one TraceabilityTestResult for each pair of test case and linked work item that
        /// has results. If either input list is null or empty, it returns an empty list without
        /// querying.
        /// </summary>
        private List<TraceabilityTestResult> GetTestCaseLinksResultCollection(List<int> testCaseIDs, List<int> linkedWIIDs)
        {
            List<TraceabilityTestResult> traceabilityWIModelCol = new List<TraceabilityTestResult>();
            DebugLogger.LogStart("QueryRunnerForTraceability", "GetTestCaseLinksResultCollection");
            if (testCaseIDs == null || testCaseIDs.Count == 0 || linkedWIIDs == null || linkedWIIDs.Count == 0)
            {
                DebugLogger.LogEnd("QueryRunnerForTraceability", "GetTestCaseLinksResultCollection");
                return traceabilityWIModelCol;
            }

            Stopwatch testCaseLinksResultWatch = new Stopwatch();
            testCaseLinksResultWatch.Start();
            string queryStr = CONST_QUERYSTRING_PREREQUISITE_FOR_TESTRESULT;

            var wiq = new Dictionary<string, string>();
            wiq.Add("project", WIProject.LocalWIProject.Name);
            // Follows links out of the given test case IDs in chunks, using the prerequisite query
            // for test results.
            List<WorkItemLinkInfo> queryLinks = RunLinkQueryFromSourceInChuncks(testCaseIDs, queryStr, wiq);
            List<int> sourceLinks = queryLinks.Select(x => x.SourceId).ToList(); //Testcae IDs
            List<int> targetLinks = queryLinks.Select(x => x.TargetId).ToList(); //Linked WIs such as US or Bug

            // Intersect keeps only the targets that also appear in linkedWIIDs and removes
            // duplicates. sourceLinks is not de-duplicated.
            targetLinks = targetLinks.Intersect(linkedWIIDs).ToList();

            if (sourceLinks.Count > 0 && targetLinks.Count > 0)
            {
                //Testcases detail Listing code
                TestCaseDetailedCollection testCaseDetailInfoFromServer = WIProject.GetTestCaseResultLinkInfoFromServer(sourceLinks, targetLinks);

                // The server's detail list drives the rest of the method, one entry per test case.
                if (testCaseDetailInfoFromServer != null && testCaseDetailInfoFromServer.Count > 0)
                {
                    TestCaseDetailedInfo testCaseDetail = null;
                    List<TestCaseResultInfo> caseResults = null;
                    int linkWiId = 0;
                    for (int index = 0; index < testCaseDetailInfoFromServer.Count; index++)
                    {
                        testCaseDetail = testCaseDetailInfoFromServer[index];
                        // Entries with no positive test case ID or with no results produce
                        // nothing.
                        if (testCaseDetail != null && testCaseDetail.TestCaseID > 0 && testCaseDetail.TestCaseResults != null
                            && testCaseDetail.TestCaseResults.Count != 0)
                        {
                            //IDs Of WorkItem Linked to Result of Each TestCase
                            linkedWIIDs = testCaseDetail.TestCaseResults
                                                        .Where(x => x.LinkedWorkItemId > 0)
                                                        .Select(x => x.LinkedWorkItemId)
                                                        .ToList();

                            // From here on, the parameter linkedWIIDs holds this test case's
                            // distinct positive linked IDs. A new list is assigned, so the
                            // caller's list is left unchanged.
                            linkedWIIDs = linkedWIIDs.Distinct().ToList();
                            if (linkedWIIDs.Count != 0)
                            {
                                caseResults = null;
                                linkWiId = 0;
                                // Results are grouped by linked work item. Test case 7 with
                                // results linked to 10, 10 and 12 yields two entries: (7, 10) with
                                // two results and (7, 12) with one.
                                for (int innerIndex = 0; innerIndex < linkedWIIDs.Count; innerIndex++)
                                {
                                    List<TraceabilityTestResultInfo> traceabilityWIModelLists = new List<TraceabilityTestResultInfo>();
                                    linkWiId = linkedWIIDs[innerIndex];
                                    caseResults = testCaseDetail.TestCaseResults.FindAll(x => x.LinkedWorkItemId == linkWiId);

                                    if (caseResults != null && caseResults.Count != 0)
                                    {
                                        foreach (TestCaseResultInfo testRes in caseResults)
                                        {
                                            if (testRes != null)
                                            {
                                                traceabilityWIModelLists.Add(new TraceabilityTestResultInfo(testRes));
                                            }
                                        }
                                        // A group whose results were all null adds no entry.
                                        if (traceabilityWIModelLists.Count > 0)
                                        {
                                            traceabilityWIModelCol.Add(new TraceabilityTestResult() { TestCaseID = testCaseDetail.TestCaseID, LinkedWorkItemId = linkWiId, TestResults = traceabilityWIModelLists });
                                           
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            testCaseLinksResultWatch.Stop();
            DebugLogger.LogDebug(String.Format("Time taken to GetTestCaseLinksResultCollection is {0}:{1}:{2} min:secs:mil ", testCaseLinksResultWatch.Elapsed.Minutes, testCaseLinksResultWatch.Elapsed.Seconds, testCaseLinksResultWatch.Elapsed.Milliseconds));
            DebugLogger.LogEnd("QueryRunnerForTraceability", "GetTestCaseLinksResultCollection");
            return traceabilityWIModelCol;
        }

        /** <summary>This method gets all the WorkItems in tha corresponding work item IDs.</summary>
         *  <param name="workItemIDs" type="List">IDs of the work items to get</param>
         *  <returns>List of work items</returns>
         */
        private List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> GetWorkItemsByID(List<int> workItemIDs, bool traverseLinks)
        {
            Helper.Log(LogLevel.Info, "GetWorkItemsByID Start");
            Stopwatch watchID = new Stopwatch();
            watchID.Start();
            List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> wiCol = new List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem>();

            // Null or empty input returns an empty list before any query runs.
            if (workItemIDs == null || workItemIDs.Count == 0) {
                Helper.Log(LogLevel.Info, "GetWorkItemsByID End");
                return wiCol;
            }

            List<List<int>> wiIDsChunks = new List<List<int>>();
            List<string> queryChunks = new List<string>();

            //SInce workItemIDs are the list of unique record for this task we only the distinct record when we show work items by ID. 
            //Suppose if work item id 33626 is mentioned in database multiple time, it will be fetch only one time.
            workItemIDs.Sort();
            // The caller's list is sorted in place, and then Distinct produces a new list for
            // chunking.
            workItemIDs = workItemIDs.Distinct().ToList();

            int upperLimit = workItemIDs.Count;

            //Logic of calculating chunks { Start }
            int numberOfIterations = -1;
            // Finds the smallest divisor d below 20 that brings upperLimit / d down to 20 or less.
            // For 100 IDs, d reaches 5 and gives 20. For 400 or more IDs, no d works, and the
            // result stays -1.
            for (int d = 1; d < 20; d++)
            {
                numberOfIterations = (upperLimit / d);
                if (numberOfIterations <= 20)
                    break;
                else
                    numberOfIterations = -1;
            }
            // The chunk size is the count divided by that number of chunks, or 20 when none was
            // found. This gives 100 IDs → 5 per chunk, 10 IDs → 1 per chunk, and 1000 IDs → 20 per
            // chunk. It is never zero, because numberOfIterations is at least 1 whenever it is not
            // -1.
            int lowerLimit = numberOfIterations == -1 ? 20 : upperLimit / numberOfIterations;
            //Logic of calculating chunks { End }

            List<int> idChunk = new List<int>();
            for (int i = 0; i < upperLimit; i += lowerLimit)
            {
                idChunk = workItemIDs.GetRange(i, Math.Min(lowerLimit, upperLimit - i));
                if (idChunk != null && idChunk.Count != 0)
                {
                    wiIDsChunks.Add(idChunk);
                    // Each chunk becomes the base work item query followed by an ID filter, for
                    // example "[System.Id] In (4,7,9)".
                    string queryStr = string.Format("{0} [System.Id] In ({1}) ", CONST_QUERYSTRING_WORKITEM, string.Join(",", idChunk));
                    queryChunks.Add(queryStr);
                }
            }


            Task<List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem>> flatQueryWIColl = new List<Task<List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem>>>().FirstOrDefault();
            List<Task<List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem>>> flatQueryWIList = new List<Task<List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem>>>();
            foreach (var queryStr in queryChunks)
            {
                try
                {
                    // Each chunk's task is started at once, so all chunk queries run concurrently
                    // with no limit on their number.
                    flatQueryWIColl = new Task<List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem>>(() =>
                    {
                        List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> wlist = RunFlatQuery(queryStr);
                        return wlist;
                    });
                    flatQueryWIColl.Start();
                    flatQueryWIList.Add(flatQueryWIColl);
                }
                catch (Exception ex)
                {
                    Helper.Log(LogLevel.Error, ex);
                }
            }
            
            // Results are read in chunk order. .Result blocks until each task ends and rethrows a
            // task's failure, which is not caught in this method.
            foreach (Task<List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem>> task in flatQueryWIList)
            {
                List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> tempwiCol = task.Result;
                if (tempwiCol != null && tempwiCol.Count > 0)
                {
                    lock (wiCol)
                    {
                        wiCol.AddRange(tempwiCol);
                    }
                }
            }

            watchID.Stop();
            DebugLogger.LogDebug(String.Format("Time taken to GetWorkItemsByID is {0}:{1}:{2} min:secs:mil ", watchID.Elapsed.Minutes, watchID.Elapsed.Seconds, watchID.Elapsed.Milliseconds));
            Helper.Log(LogLevel.Info, "GetWorkItemsByID End");
            return wiCol;
        }

        /// <summary>
        /// Recursively builds the children of current from flat link records. Models are taken from
        /// wiCache, or loaded when they are missing, and each child is stamped with a level. A
        /// level of 0 ends the walk.
        /// </summary>
        private TraceabilityWIModelCollection WalkLinks(List<WorkItemLinkInfo> workItemLinks, List<WorkItemLinkType> linkTypes, TraceabilityWIModel current, TraceabilityWIModelCollection wiCache, int level, bool traverseLinks)
        {
            // Resolves a link's target to a model and removes that link from the given list. A
            // model that is not in the cache is fetched from the store and converted, but it is
            // not added to the cache.
            DelegateForTraceabilityGrid dele = (workItemLinks2, linkInfo2) =>
            {
                TraceabilityWIModel result = null;
                foreach (TraceabilityWIModel tempTraceabiliyWIModel in wiCache)
                {
                    if (tempTraceabiliyWIModel != null && tempTraceabiliyWIModel.id == linkInfo2.TargetId)
                    {
                        result = tempTraceabiliyWIModel;
                        break;
                    }
                }
                if (result == null)
                    result = ConvertToTraceabilityWIModel(WorkItemStore.GetWorkItem(linkInfo2.TargetId), traverseLinks);
                workItemLinks2.Remove(linkInfo2);
                // level is captured by the closure, so the value used here is the one current when
                // the Select below runs, after the adjustments that follow.
                result.level = level;
                return result;
            };

            // Depth is exhausted, so this node gets an empty child collection.
            if (level == 0) return new TraceabilityWIModelCollection();

            if (level > 0)
                level--;
            int childLevel = level;
            int currentId = 0;
            if (current != null)
                currentId = Convert.ToInt32(current.id);
            // For the root call, with current null or ID 0, level becomes 0 but childLevel keeps
            // the decremented value. Started at 3, the top-level items get level 0, their children
            // 1, the grandchildren 0, and the next call stops.
            if (currentId == 0)
                level = 0;

            // find any links where our workitem is the source; and grab any other links in there to help in the walk
            var workItemLinksForChildren = new List<WorkItemLinkInfo>(workItemLinks);

            // Links whose source is the current item become its children. Root rows have source 0,
            // so they match the root call.
            var links = workItemLinks.Where(linkInfo => linkInfo.SourceId == currentId)
                                     .Select(linkInfo => dele.Invoke(workItemLinksForChildren, linkInfo))
                                     .ToList();

            if (links != null)
            {
                TraceabilityWIModel child = null;
                for (int index = 0; index < links.Count; index++)
                {
                    child = links[index];
                    if (child != null)
                    {
                        // Each call copies the list it is given, and the delegate removes every
                        // link it follows from that copy. With a cycle A→B→A, the second visit to
                        // A finds neither link and stops.
                        child.childrens = WalkLinks(workItemLinksForChildren, linkTypes, child, wiCache, childLevel, traverseLinks);
                    }
                }
            }

            var wiCol = new TraceabilityWIModelCollection();
            wiCol.AddRange(links);

            return wiCol;
        }
    }
}
