/*
 * Fetches test suites, test points and suite test cases from a team project's test management web
 * API. For each plan/suite pair, or each page of test case ids, it builds one unstarted Task that
 * blocks on `.Result` of an async client call. The tasks are passed to `CommonUtility.RunTaskPool`
 * with 20 as the second argument, and the returned task is waited on before any result is read, so
 * results come back in input order. Most methods catch and log exceptions and return what they
 * collected instead of throwing. The plan-client method follows continuation tokens recursively
 * and returns an OperationResult, and two methods turn its points into "Test Case Result" virtual
 * work items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using PlanTestPoint = Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestPoint;
using TestPlanHttpClient = Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestPlanHttpClient;

namespace Integration.TFS.TFS2017.Implementation
{
    partial class QueryRunnerForTestManagementProject : QueryRunner
    {
        /// <summary>
        /// Each dictionary key is passed as the suite id and each value as the plan id, because
        /// `GetTestSuiteByIdAsync` takes the plan before the suite. If waiting on the pool or
        /// reading any Result throws, the catch logs it and the method returns the suites added so
        /// far. That list is empty when the failure comes before the collecting loop.
        /// </summary>
        private List<TestSuite> GetTestSuitesByPlanIdAndSuiteId(IDictionary<int, int> suiteIdsPlanIds)
        {
            List<TestSuite> suites = new List<TestSuite>();
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), nameof(GetTestSuitesByPlanIdAndSuiteId));
            try
            {
                List<Task<TestSuite>> suiteTasks = new List<Task<TestSuite>>();
                foreach (KeyValuePair<int, int> pair in suiteIdsPlanIds)
                {
                    // The lambda captures the foreach variable, which C# scopes per iteration, so
                    // every task keeps its own pair even though none runs until the pool is
                    // started.
                    Task<TestSuite> suiteTask = new Task<TestSuite>(
                        () =>
                        {
                            // Blocking on `.Result` wraps any client failure in an
                            // AggregateException. The outer task's Result wraps it once more when
                            // it is read below.
                            return WIProject.TestManagementWebApiClient.GetTestSuiteByIdAsync(WIProject.Id, pair.Value, pair.Key).Result;
                        });
                    suiteTasks.Add(suiteTask);
                }
                CommonUtility.RunTaskPool(suiteTasks, 20).Wait();
                foreach (Task<TestSuite> suiteTask in suiteTasks)
                {
                    // Results are read in the order the tasks were added, which is the
                    // dictionary's enumeration order, so the suites come back in that order.
                    suites.Add(suiteTask.Result);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GetTestSuitesByPlanIdAndSuiteId));
            return suites;
        }

        /// <summary>
        /// Uses the same convention as the method above: the key is the suite id and the value is
        /// the plan id. The same `pointIds` string is sent for every suite, in the `GetPointsAsync`
        /// argument that filters by test point ids. The remaining optional filters are left null.
        /// </summary>
        private List<TestPoint> QueryTestPointsBySuiteIdPlanIdPointId(IDictionary<int, int> suitePlanId, string pointIds)
        {
            List<TestPoint> TestCases = new List<TestPoint>();

            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), nameof(QueryTestPointsBySuiteIdPlanIdPointId));

            try
            {
                List<Task<List<TestPoint>>> testPointTasks = new List<Task<List<TestPoint>>>();

                foreach (KeyValuePair<int, int> pair in suitePlanId)
                {
                    try
                    {
                        Task<List<TestPoint>> testPointTask = new Task<List<TestPoint>>(
                             () =>
                             {
                                return WIProject.TestManagementWebApiClient.GetPointsAsync(WIProject.Id, pair.Value, pair.Key,
                                                                                       null, null, null, pointIds, null, null, null, null, new System.Threading.CancellationToken()).Result;
                             });
                        testPointTasks.Add(testPointTask);
                    }
                    catch (Exception)
                    {
                        CommonUtility.RunTaskPool(testPointTasks, 20).Wait();
                    }
                }

                // All tasks are waited on here, before any Result is read. Reading Result on a
                // task the pool never started would block.
                CommonUtility.RunTaskPool(testPointTasks, 20).Wait();

                foreach (var testPointTask in testPointTasks)
                {
                    // A single faulted task throws out of this loop to the outer catch. Points
                    // from tasks later in the list are then not added.
                    TestCases.AddRange(testPointTask.Result);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), "GetTestPointsBySuiteIdPlanIdPointId");

            return TestCases;
        }

        /// <summary>
        ///      Optimized function to fetch testpoint for any number of testcases
        /// </summary>
        /// <param name="testcaseIds"></param>
        /// <returns></returns>
        public List<TestPoint> GetTestPointsPageWise(List<int> testcaseIds)
        {

            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), nameof(GetTestPointsPageWise));
            List<TestPoint> points = new List<TestPoint>();
            try
            {
                // Splits the ids into pages of 25, one query per page. For example, 60 ids give
                // starts 0, 25 and 50, with page sizes 25, 25 and Math.Min(25, 60 - 50) = 10. An
                // empty list creates no tasks and returns an empty list. A null list throws at
                // Count, which the catch logs.
                int pageCount = 25;
                int numTestcaseIds = testcaseIds.Count;
                var pointTasks = new List<Task<TestPointsQuery>>();
                for (int start = 0; start < numTestcaseIds; start = start + pageCount)
                {
                    var tc = testcaseIds;
                    // GetRange copies the slice into a new list, so each query owns its own page
                    // of ids.
                    var range = tc.GetRange(start, Math.Min(pageCount, testcaseIds.Count - start));
                    // The query is declared inside the loop, so each lambda captures a different
                    // query object.
                    TestPointsQuery query = new TestPointsQuery();
                    query.PointsFilter = new PointsFilter();
                    query.PointsFilter.TestcaseIds = range;
                    // The server applies this ordering within each page only. Pages are appended
                    // one after another, so the combined list is not sorted across pages.
                    string orderBy = "TestRunId desc, TestPointId desc";
                    query.OrderBy = orderBy;
                    var pointTask = new Task<TestPointsQuery>(
                            () =>
                            {
                                return WIProject.TestManagementWebApiClient.GetPointsByQueryAsync(query, WIProject.Id).Result;
                            });
                    pointTasks.Add(pointTask);
                }
                CommonUtility.RunTaskPool(pointTasks, 20).Wait();
                foreach (var pointTask in pointTasks)
                {
                    var lastquery = pointTask.Result;
                    // A page whose response or Points collection is null is logged at debug level
                    // and skipped, while the other pages are still added.
                    if (lastquery == null || lastquery.Points == null)
                    {
                        DebugLogger.LogDebug("query == null || query.Points == null");
                        continue;
                    }
                    else
                    {
                        points.AddRange(lastquery.Points);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GetTestPointsPageWise));
            return points;
        }

        /// <summary>
        /// Unlike the dictionary-based methods above, here the key is passed as the plan id and the
        /// value as the suite id. Point details are requested (the `true` argument). Per-pair
        /// failures are logged in both loops, so one failing suite does not drop the points of the
        /// others.
        /// </summary>
        public List<TestPoint> GetTestPointsByPlanIdAndSuiteId(List<KeyValuePair<int, int>> pair)
        {
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), nameof(GetTestPointsByPlanIdAndSuiteId));

            // Start time for the duration logged at the end.
            long traceTicks = DateTime.Now.Ticks;

            DebugLogger.LogInfo("pair: " + pair.Count);

            List<TestPoint> points = new List<TestPoint>();
            try
            {
                List<Task<List<TestPoint>>> ts = new List<Task<List<TestPoint>>>();

                foreach (KeyValuePair<int, int> item in pair)
                {
                    try
                    {
                        Task<List<TestPoint>> x = new Task<List<TestPoint>>(
                            () =>
                            {
                                return WIProject.TestManagementWebApiClient.GetPointsAsync(WIProject.Id, item.Key, item.Value,
                                   null, null, null, null, true, null, null, null, new System.Threading.CancellationToken()).Result;
                            });
                        ts.Add(x);
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }

                // Every task must finish before the collecting loop reads its Result.
                CommonUtility.RunTaskPool(ts, 20).Wait();

                foreach (Task<List<TestPoint>> task in ts)
                {
                    try
                    {
                        points.AddRange(task.Result);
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
            traceTicks = DateTime.Now.Ticks - traceTicks;
            // The elapsed ticks are wrapped in a DateTime so that Minute and Second can be
            // printed. For example, 95 seconds logs "1mins and 35secs". A run of an hour or more
            // shows only the minutes past whole hours.
            DateTime traceTime = new DateTime(traceTicks);

            DebugLogger.LogInfo("points.Count: " + points.Count);
            DebugLogger.LogInfo("Time taken to get my requests is: " + traceTime.Minute + "mins and " + traceTime.Second + "secs.");

            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GetTestPointsByPlanIdAndSuiteId));

            return points;
        }

        /// <summary>
        /// Each tuple holds the plan id, the suite id and a continuation token. The token is passed
        /// in `GetPointsListAsync`'s continuation token argument and is null for a first page.
        /// `clients` is an optional list matched to `pair` by position. A null list or null entry
        /// falls back to `WIProject.TestManagementWebApiPlanClient`. An index past the end of
        /// `clients` throws inside the per-item try, so that item gets no task. The returned Tag is
        /// always the `List&lt;PlanTestPoint&gt;` of everything gathered.
        /// </summary>
        public OperationResult GetTestPointsByPlanClientByPlanIdAndSuiteId(List<Tuple<int, int, string>> pair, List<TestPlanHttpClient> clients=null)
        {
            List<PlanTestPoint> points = new List<PlanTestPoint>();
            // Starts as a plain Exception with no inner exception. When nothing fails, the checks
            // at the end therefore reach Success. Each failure overwrites it, so only the last
            // recorded error decides the status.
            Exception exception = new Exception();
            try
            {
                List<Task<List<PlanTestPoint>>> pointTasks = new List<Task<List<PlanTestPoint>>>();
                
                List<TestPlanHttpClient> taskClients = new List<TestPlanHttpClient>();
                for (int loopCount = 0; loopCount < pair.Count; loopCount++)
                {
                    Tuple<int, int, string> item = pair[loopCount];
                    try
                    {
                        // Chosen outside the lambda so the task and the taskClients entry refer to
                        // the same client.
                        TestPlanHttpClient thisClient = null;
                        if (clients == null)
                        {
                            thisClient = WIProject.TestManagementWebApiPlanClient;
                        }
                        else if (clients[loopCount] == null)
                        {
                            thisClient = WIProject.TestManagementWebApiPlanClient;
                        }
                        else
                        {
                            thisClient = clients[loopCount];
                        }

                        Task<List<PlanTestPoint>> pointTask = new Task<List<PlanTestPoint>>(
                            () =>
                            {
                                // Both true arguments are passed as returnIdentityRef and
                                // includePointDetails.
                                return thisClient.GetPointsListAsync(WIProject.Id, item.Item1, item.Item2, null, null, item.Item3, true, true, null).Result;
                            });
                        taskClients.Add(thisClient);
                        pointTasks.Add(pointTask);
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                        exception = ex;
                    }
                }

                CommonUtility.RunTaskPool(pointTasks, 20).Wait();

                List<Tuple<int, int, string>> nextPages = new List<Tuple<int, int, string>>();
                List<TestPlanHttpClient> nextPageClients = new List<TestPlanHttpClient>();
                for (int loopCount = 0; loopCount < pointTasks.Count; loopCount++)
                {
                    Task<List<PlanTestPoint>> task = pointTasks[loopCount];
                    // taskClients and pointTasks are filled together, so index loopCount pairs each task
                    // with the client that ran it; an exception between the two Add calls would
                    // shift this pairing.
                    TestPlanHttpClient taskClient = taskClients[loopCount];
                    try
                    {
                        points.AddRange(task.Result);
                        string tokenval = null;
                        // The token is read from the client's last response context after all
                        // tasks have finished, not from the task itself.
                        System.Net.Http.Headers.HttpResponseHeaders responseHeaders = taskClient.LastResponseContext.Headers;
                        // A present `x-ms-continuationtoken` header means the suite has more
                        // pages. Only the first header value is kept.
                        if (responseHeaders.Contains("x-ms-continuationtoken"))
                        {
                            var tokenvals = responseHeaders.GetValues("x-ms-continuationtoken");
                            foreach (var value in tokenvals)
                            {
                                tokenval = value;
                                break;
                            }
                            // The recursive call gets the client list nextPageClients in the same order as
                            // nextPages, which it indexes by position in place of the
                            // default client.
                            Tuple<int, int, string> nextPage = new Tuple<int, int, string>(pair[loopCount].Item1, pair[loopCount].Item2, tokenval);
                            nextPages.Add(nextPage);
                            nextPageClients.Add(taskClient);
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                        exception = ex;
                    }
                }
                // Recursion continues until no response carries a token. Each level adds the
                // deeper pages to its own points. A deeper level's points are dropped unless its
                // status is Success, and its exception is not copied into this level's result.
                if (nextPages.Count > 0)
                {
                    OperationResult nextPagesResult = GetTestPointsByPlanClientByPlanIdAndSuiteId(nextPages, nextPageClients);
                    if (nextPagesResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // Tag is always set to the points list by this method, so the cast holds.
                        List<PlanTestPoint> nextPagePoints = (List<PlanTestPoint>)nextPagesResult.Tag;
                        points.AddRange(nextPagePoints);
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                exception = ex;
            }
            OperationResult result = null;
            // A failure read from task.Result is an AggregateException whose inner exception is
            // the AggregateException thrown by `.Result` inside the lambda. Its inner exception is
            // the client's own error, hence two InnerException steps. Only a message containing
            // "api resource location", compared in lower case, yields Failed. Every other outcome
            // is Success, with the points gathered and the last exception attached.
            if (exception.InnerException == null)
            {
                result = new OperationResult(OperationStatusTypes.Success, points, exception);
            }
            else if (exception.InnerException.InnerException == null)
            {
                result = new OperationResult(OperationStatusTypes.Success, points, exception);
            }
            else if (string.IsNullOrEmpty(exception.InnerException.InnerException.Message))
            {
                result = new OperationResult(OperationStatusTypes.Success, points, exception);
            }
            else if (exception.InnerException.InnerException.Message.ToLower().Contains("api resource location")) 
            {
                result = new OperationResult(OperationStatusTypes.Failed, points, exception);
            }
            else
            {
                result = new OperationResult(OperationStatusTypes.Success, points, exception);
            }
            return result;
        }

        /// <summary>
        /// Requests each suite of one plan starting from the first page (null token), using the
        /// default plan client. The points are converted only when the status is Success. A Failed
        /// status, or any exception during conversion, returns an empty or partial list.
        /// </summary>
        public List<VirtualWorkItem> GetTestPointsAsVirtualWIs(int planId, List<int> suiteIds)
        {
            DebugLogger.LogInfo(nameof(QueryRunnerForTestManagementProject) + ".GetTestPointsAsTestCaseResultVirtualWIs Start");

            List<VirtualWorkItem> vis = new List<VirtualWorkItem>();
            try
            {
                List<Tuple<int, int, string>> pairs = new List<Tuple<int, int, string>>();
                foreach (int suiteId in suiteIds)
                {
                    Tuple<int, int, string> pair = new Tuple<int, int, string>(planId, suiteId, null);
                    pairs.Add(pair);
                }
                OperationResult pointsResult = GetTestPointsByPlanClientByPlanIdAndSuiteId(pairs);
                if(pointsResult.OperationStatus == OperationStatusTypes.Success)
                {
                    List<PlanTestPoint> points = (List<PlanTestPoint>)pointsResult.Tag;
                    // Uses an empty property list and the same Random for all points, mirroring
                    // ConvertPointsToVirtualWIs below.
                    VirtualWorkItemDefinition VITDef = new VirtualWorkItemDefinition();
                    VITDef.VProperties = new List<string>();
                    Classes.VTestPointFetcher VTFetcher = new Classes.VTestPointFetcher(VITDef, WIProject, null);
                    Random RandomWIdGenerator = new Random();
                    foreach (PlanTestPoint point in points)
                    {
                        VirtualWorkItem vi = VTFetcher.CreateVirtualWorkItem(RandomWIdGenerator, point, null, "Test Case Result");
                        // VType is set to the same type name passed to CreateVirtualWorkItem,
                        // right after creation.
                        vi.VType = "Test Case Result";
                        vis.Add(vi);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogInfo(nameof(QueryRunnerForTestManagementProject) + ".GetTestPointsAsTestCaseResultVirtualWIs End");
            return vis;
        }

        /// <summary>
        /// Converts already fetched points the same way as GetTestPointsAsVirtualWIs. It has no
        /// try/catch, so a null list or a conversion error throws to the caller.
        /// </summary>
        public List<VirtualWorkItem> ConvertPointsToVirtualWIs(List<PlanTestPoint> points)
        {
            List<VirtualWorkItem> vis = new List<VirtualWorkItem>();
            VirtualWorkItemDefinition VITDef = new VirtualWorkItemDefinition();
            VITDef.VProperties = new List<string>();
            Classes.VTestPointFetcher VTFetcher = new Classes.VTestPointFetcher(VITDef, WIProject, null);
            Random RandomWIdGenerator = new Random();
            foreach (PlanTestPoint point in points)
            {
                VirtualWorkItem vi = VTFetcher.CreateVirtualWorkItem(RandomWIdGenerator, point, null, "Test Case Result");
                vi.VType = "Test Case Result";
                vis.Add(vi);
            }
            return vis;
        }

        /// <summary>
        /// Each key is passed as the plan id and each value as the suite id. The method returns one
        /// (plan, suite, work item ids) tuple per pair whose task succeeded, so a failed pair is
        /// simply missing from the output.
        /// </summary>
        public List<Tuple<int, int, List<int>>> GetTestCasesByPlanSuiteId(List<KeyValuePair<int, int>> pairs)
        {
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), nameof(GetTestCasesByPlanSuiteId));

            long traceTicks = DateTime.Now.Ticks;

            DebugLogger.LogInfo("pairs: " + pairs.Count);

            List<Tuple<int, int, List<int>>> testCaseInfos = new List<Tuple<int, int, List<int>>>();
            try
            {
                List<Task<List<SuiteTestCase>>> ts = new List<Task<List<SuiteTestCase>>>();

                foreach (KeyValuePair<int, int> item in pairs)
                {
                    try
                    {
                        Task<List<SuiteTestCase>> x = new Task<List<SuiteTestCase>>(
                            () =>
                            {
                                return WIProject.TestManagementWebApiClient.GetTestCasesAsync(WIProject.Id, item.Key, item.Value).Result;
                            });
                        ts.Add(x);
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }

                CommonUtility.RunTaskPool(ts, 20).Wait();

                // inx walks pairs alongside ts and is incremented outside the try. The pair labels
                // therefore stay aligned even after a task fails.
                int inx = 0;
                foreach (Task<List<SuiteTestCase>> task in ts)
                {
                    try
                    {
                        List<SuiteTestCase> ls = task.Result;
                        List<int> wiIds = new List<int>();
                        // Test cases with no work item or an empty id are skipped. For example,
                        // ids "12" and "" give [12]. A non-numeric id makes Convert.ToInt32 throw,
                        // and the catch then drops that whole pair.
                        foreach (SuiteTestCase tc in ls)
                        {
                            if (tc.Workitem != null && !string.IsNullOrEmpty(tc.Workitem.Id))
                                wiIds.Add(Convert.ToInt32(tc.Workitem.Id));
                        }
                        Tuple<int, int, List<int>> pair = new Tuple<int, int, List<int>>(pairs[inx].Key, pairs[inx].Value, wiIds);
                        testCaseInfos.Add(pair);
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                    inx++;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            traceTicks = DateTime.Now.Ticks - traceTicks;
            // Same duration formatting as in GetTestPointsByPlanIdAndSuiteId: minutes and seconds
            // only.
            DateTime traceTime = new DateTime(traceTicks);

            DebugLogger.LogInfo("test case infos: " + testCaseInfos.Count);
            DebugLogger.LogInfo("Time taken to get my requests is: " + traceTime.Minute + "mins and " + traceTime.Second + "secs.");

            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GetTestCasesByPlanSuiteId));

            return testCaseInfos;
        }
    }
}
