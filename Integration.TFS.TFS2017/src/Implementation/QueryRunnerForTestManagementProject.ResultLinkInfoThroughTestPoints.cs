/*
 * Builds per-test-case result and link details from the Team Foundation test management services
 * for a test management project. Shared steps are queried through the client object model and
 * formatted in parallel chunks. Test results are read in one of two ways: by walking each test
 * case's suites and their test points, or by one result query through the Web API. The
 * requirement-link path runs in two stages. GetTestPointsAndUpdateModel groups test points by test
 * case and stores each point's suite id in LinkedWorkItemId for now.
 * GetTestSuitesByIdsAndUpdateModelByRequirementIds then swaps that suite id for the suite's
 * requirement id and drops points whose requirement wasn't asked for. Service calls block on
 * .Result, and most failures are logged and swallowed, so callers may receive partial or empty
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using TestCaseResultDetailedInfo = torneTo.Web.Common.TestCaseDetailedInfo;
using TestPoint = Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint;
using ISharedStep = Microsoft.TeamFoundation.TestManagement.Client.ISharedStep;

namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// Query runner defines TFS api methods to fetch different types of work items.
    /// </summary>
    internal partial class QueryRunnerForTestManagementProject : QueryRunner
    {
        /// <summary>
        /// Fetches shared-step work items by id and turns them into detailed test case entries. It
        /// returns null for a null or empty id list, and an empty collection when the query fails
        /// or finds nothing. Formatting runs in parallel tasks over chunks of the result, and the
        /// chunks' outputs are appended in the order the chunks were cut. An exception thrown
        /// inside FormattedSharedSteps surfaces from task.Wait as an AggregateException, which this
        /// method does not catch.
        /// </summary>
        private TestCaseDetailedCollection RunSharedStepsQuery(List<int> wiIDs)
        {
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), "RunSharedStepsQuery");
            if (wiIDs == null || wiIDs.Count == 0)
            {
                DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), "RunSharedStepsQuery");
                return null;
            }

            TestCaseDetailedCollection testCases = new TestCaseDetailedCollection();
            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<ISharedStep> workItems = null;
            // The ids are inlined into the query text as a comma-separated list, e.g. 5, 9, 12
            // gives "Id IN (5, 9, 12)", and matching items come back highest id first.
            string sqlQuery = string.Format("SELECT * FROM workitem where Id IN ({0}) ORDER BY [Id] desc", string.Join(", ", wiIDs));

            // A failed query is logged and leaves workItems null, which the next check turns into
            // an empty collection rather than an exception.
            try
            {
                workItems = this.WIProject.TestManagementProject.SharedSteps.Query(sqlQuery).ToList();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "QueryRunner.RunSharedStepsQuery");
            }

            if (workItems == null || workItems.Count == 0)
            {
                DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), "RunSharedStepsQuery");
                return testCases;
            }
            //Try Parallel processing
            List<List<ISharedStep>> wiChunksList = new List<List<ISharedStep>>();
            int wIcount = workItems.Count;
            // CalculateChunkSize decides how many items each parallel task gets, given the item
            // count and 30.
            int chunkSize = CalculateChunkSize(wIcount, 30);
            // Cuts the list into consecutive slices, and the last slice takes whatever is left.
            // With 70 items and a chunk size of 30, GetRange is called with (0,30), (30,30) and
            // (60,10).
            for (int i = 0; i < wIcount; i += chunkSize)
            {
                wiChunksList.Add(workItems.GetRange(i, Math.Min(chunkSize, wIcount - i)));
            }

            List<Task<TestCaseDetailedCollection>> tasksList = new List<Task<TestCaseDetailedCollection>>();
            foreach (List<ISharedStep> wiChunks in wiChunksList)
            {
                // Each lambda captures the chunk of its own loop iteration, so no two tasks work
                // on the same slice; Start schedules the task immediately.
                Task<TestCaseDetailedCollection> task = new Task<TestCaseDetailedCollection>(() =>
                {
                    TestCaseDetailedCollection testDetails = FormattedSharedSteps(wiChunks);
                    return testDetails;
                }
                );
                task.Start();
                tasksList.Add(task);
            }

            // Waits on the tasks in the order they were created, so results are appended chunk by
            // chunk no matter which task finishes first; a null or empty chunk result adds
            // nothing.
            foreach (Task<TestCaseDetailedCollection> task in tasksList)
            {
                task.Wait();
                TestCaseDetailedCollection result = task.Result;
                if (result != null && result.Count > 0)
                {
                    testCases.AddRange(result);
                }
            }
            sw.Stop();
            DebugLogger.LogDebug($"RunSharedStepsQuery: Time taken is : {sw.Elapsed}");
            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), "RunSharedStepsQuery");
            return testCases;
        }

        //Using web api Test Suite & Test PlanId to get test result info
        private TestCaseDetailedCollection RunTestResultQueryFromWebApiUsingTestSuite(List<int> testCaseIDs)
        {
            // Stays null if anything throws before the result collection is created below; in that
            // case the method returns null instead of an empty collection.
            TestCaseDetailedCollection testCaseDetailedInfos = null;
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), "RunTestResultQueryFromWebApiUsingTestSuite");
            try
            {
                TestManagementHttpClient client = WIProject.TestManagementWebApiClient;

                // The null and empty checks here and for testCaseIDs below only write to the log;
                // none of them returns early.
                if (WIProject == null)
                {
                    DebugLogger.LogError("##project is null");
                }
                else if (client == null)
                {
                    DebugLogger.LogError("##project.TestManagementWebApiClient is null");
                }

                if (testCaseIDs == null)
                {
                    DebugLogger.LogError("##testCaseIDs is null");
                }
                else if (testCaseIDs.Count == 0)
                {
                    DebugLogger.LogError("##testCaseIDs is count zero");
                }

                // Sorting before Distinct yields ascending unique ids, e.g. [7, 3, 7] becomes [3,
                // 7], so test cases are processed and added in ascending id order. Sort changes
                // the caller's list in place.
                testCaseIDs.Sort();

                testCaseIDs = testCaseIDs.Distinct().ToList();
                testCaseDetailedInfos = new TestCaseDetailedCollection();
                // These per-point values are declared once and reset at the start of each test
                // case. Within one test case, state, configuration and build number are only
                // overwritten when a point supplies them.
                int testPointId = -1;
                int configurationId = -1;
                string configurationName = string.Empty;
                string BuildNumber = string.Empty;
                string testState = string.Empty;
                string outcome = string.Empty;
                string title = string.Empty;
                int lineageWorkItemId = -1;

                for (int i = 0; i < testCaseIDs.Count; ++i)
                {
                    testPointId = -1;
                    configurationId = -1;
                    configurationName = string.Empty;
                    BuildNumber = string.Empty;
                    testState = string.Empty;
                    title = string.Empty;
                    lineageWorkItemId = -1;
                    int testCaseID = testCaseIDs[i];

                    List<TestCaseResultInfo> linkedtestCaseResults = new List<TestCaseResultInfo>();

                    //List all the testsuite related to testcase
                    List<TestSuite> testSuites = client.GetSuitesByTestCaseIdAsync(testCaseID).Result;

                    // GetSuitesByTestCaseIdAsync returns the suites the service reports for this
                    // test case, and the call blocks on .Result. A test case with no suites is
                    // skipped and produces no entry.
                    if (testSuites == null)
                    {
                        DebugLogger.LogError("##testSuites is null");
                    }

                    if (testSuites == null || testSuites.Count == 0)
                    {
                        DebugLogger.LogInfo("##testSuites == null || testSuites.Count == 0");
                        continue;
                    }

                    foreach (TestSuite suite in testSuites)
                    {
                        // An exception for one suite, such as non-numeric text in Convert.ToInt32
                        // of the plan id, is logged and only that suite is skipped.
                        try
                        {
                            if (suite == null)
                            {
                                DebugLogger.LogInfo("##suite == null || suite.Id == null");
                                continue;
                            }
                            int suiteId = suite.Id;
                            if (suite.Plan == null || suite.Plan.Id == null)
                            {
                                DebugLogger.LogInfo("##suite.Plan == null || suite.Plan.Id == null");
                                continue;
                            }
                            int planId = Convert.ToInt32(suite.Plan.Id);
                            string TestCaseID = testCaseID.ToString();
                            // Requirement-based suites are recognised case-insensitively by
                            // lowering SuiteType. Their RequirementId becomes the linked work item
                            // id for this suite and for later suites of the same test case, until
                            // another requirement suite replaces it.
                            if (suite.SuiteType != null && string.Compare(suite.SuiteType.ToLower(), "requirementtestsuite", StringComparison.CurrentCulture) == 0)
                            {
                                if (suite.RequirementId > -1)
                                {
                                    lineageWorkItemId = suite.RequirementId;
                                }
                            }
                            // Asks only for the points of this test case in this plan and suite of
                            // the project; the test case id is passed as a string and the call
                            // blocks on .Result.
                            List<Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint> testpointCol = client.GetPointsAsync(WIProject.Id, planId, suiteId, null, null, TestCaseID).Result;
                            if (testpointCol == null)
                            {
                                DebugLogger.LogInfo("##testpointCol == null");
                                continue;
                            }

                            foreach (Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint testPoint in testpointCol)
                            {
                                // A failing point is logged and skipped without affecting the
                                // other points of the suite.
                                try
                                {
                                    if (testPoint == null || testPoint.Outcome == null)
                                    {
                                        DebugLogger.LogInfo("##testPoint == null || testPoint.Outcome == null");
                                        continue;
                                    }


                                    // An outcome equal to the name "Unspecified" is reported as
                                    // CONST_ACTIVE_IN_CAMEL; other outcome strings pass through
                                    // unchanged.
                                    outcome = testPoint.Outcome;
                                    if (!string.IsNullOrEmpty(outcome))
                                    {
                                        if (outcome == Microsoft.TeamFoundation.TestManagement.WebApi.TestOutcome.Unspecified.ToString())
                                        {
                                            outcome = CONST_ACTIVE_IN_CAMEL;
                                        }
                                    }
                                    if (testPoint.State != null)
                                    {
                                        testState = testPoint.State;
                                    }
                                    if (testPoint.Configuration != null)
                                    {
                                        if (testPoint.Configuration.Name != null)
                                        {
                                            configurationName = testPoint.Configuration.Name;
                                        }
                                        if (testPoint.Configuration.Id != null)
                                        {
                                            configurationId = Convert.ToInt32(testPoint.Configuration.Id);
                                        }
                                    }

                                    testPointId = testPoint.Id;

                                    // A missing last result or last run gives 0. For example, a
                                    // point with LastTestRun null and LastResult.Id "42" gets
                                    // TestRunId 0 and TestResultId 42.
                                    var testResultId = testPoint.LastResult == null || testPoint.LastResult.Id == null ? 0 : Convert.ToInt32(testPoint.LastResult.Id);
                                    if (testPoint.LastRunBuildNumber != null)
                                    {
                                        BuildNumber = testPoint.LastRunBuildNumber;
                                    }
                                    var testRunId = testPoint.LastTestRun == null || testPoint.LastTestRun.Id == null ? 0 : Convert.ToInt32(testPoint.LastTestRun.Id);

                                    if (testPoint.TestCase != null)
                                    {
                                        if (!string.IsNullOrEmpty(testPoint.TestCase.Name))
                                        {
                                            // The entry's title ends up as the name of the last
                                            // point that carries one.
                                            title = testPoint.TestCase.Name;
                                        }
                                    }
                                    // IsFinished is set to true for every point added on this
                                    // path.
                                    linkedtestCaseResults.Add(new TestCaseResultInfo
                                    {
                                        State = testState,
                                        ConfigurationName = configurationName,
                                        TestPointId = testPointId,
                                        ConfigurationId = configurationId,
                                        TestResultId = testResultId,
                                        TestRunId = testRunId,
                                        IsFinished = true,
                                        Outcome = outcome,
                                        BuildNumber = BuildNumber,
                                        LinkedWorkItemId = lineageWorkItemId
                                    });
                                }
                                catch (Exception ex1)
                                {
                                    DebugLogger.LogError(ex1 + "@ testpointCol");
                                }
                            }
                        }
                        catch (Exception ex2)
                        {
                            DebugLogger.LogError(ex2 + "@ testSuites");
                        }
                    }
                    // A test case appears in the output only if at least one of its points was
                    // recorded.
                    if (linkedtestCaseResults.Count > 0)
                    {
                        testCaseDetailedInfos.Add(new TestCaseDetailedInfo
                        {
                            TestCaseResults = linkedtestCaseResults,
                            TestCaseID = testCaseID,
                            Title = title
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception outside the per-suite and per-point handlers ends all processing,
                // and the collection built so far, or null, is returned.
                DebugLogger.LogError(ex + "@ RunTestResultQueryFromWebApiUsingTestSuite");
            }
            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), "RunTestResultQueryFromWebApiUsingTestSuite");
            return testCaseDetailedInfos;
        }

        /// <summary>
        /// Runs one TestResult query through the Web API for all given test case ids and returns
        /// the raw results. It returns null for a null or empty list. A service error comes out of
        /// .Result as an AggregateException and is not caught here.
        /// </summary>
        private List<TestCaseResult> RunTestResultQueryFromWebAPI(List<int> testCaseIDs)
        {
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), "RunTestResultQueryFromWebAPI");
            if (testCaseIDs == null || testCaseIDs.Count == 0)
            {
                DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), "RunTestResultQueryFromWebAPI");
                return null;
            }

            // Distinct then Sort gives ascending unique ids joined with plain commas, e.g. [9, 4,
            // 9] gives "4,9". Because ToList makes a new list, the caller's list is not changed.
            testCaseIDs = testCaseIDs.Distinct().ToList();
            testCaseIDs.Sort();
            string s = string.Join(",", testCaseIDs);

            TestManagementHttpClient testManageClient = WIProject.TestManagementWebApiClient;
            // The query groups results by test point and orders them by run id, then point id,
            // both descending, so higher run ids come first.
            QueryModel queryModel = new QueryModel(string.Format("SELECT * FROM TestResult where TestCaseId IN ({0}) GROUP BY [TestPointId] ORDER BY [TestRunId] desc,[TestPointId] desc ", s));
            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<TestCaseResult> testCaseResults = testManageClient.GetTestResultsByQueryAsync(queryModel, WIProject.Id, true).Result;
            sw.Stop();
            DebugLogger.LogDebug($"RunTestResultQueryFromWebAPI: Time taken is : {sw.Elapsed}");
            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), "RunTestResultQueryFromWebAPI");
            return testCaseResults;
        }

        /// <summary>
        /// Gets linking for each testcase with plan and suites.
        /// Note - Currently, this function is used to retrieve test case link to 
        /// requirement workitem (story) to find the low level linked test cases using link type "Test Case".
        /// </summary>
        /// <param name="testCaseIDs"> Test Case Ids to query on </param>
        /// <returns></returns>
        private TestCaseDetailedCollection GetTestCaseResultLinkInfoThroughTestPointFromServer(List<int> testCaseIDs, List<int> requirementSuiteIDs)
        {
            // Both test case ids and requirement ids are required; if either is null or empty, the
            // method returns null before any service call.
            DebugLogger.LogStart("VsoQueryRunnerForTestManagementProject", "GetTestCaseResultLinkInfoThroughTestPointFromServer");
            if (testCaseIDs == null || testCaseIDs.Count == 0 
                || requirementSuiteIDs == null || requirementSuiteIDs.Count == 0 )
            {
                return null;
            }

            TestCaseDetailedCollection models = new TestCaseDetailedCollection();
            // Test the code execution time.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            try
            {
                DebugLogger.LogDebug($"testCaseIDs.Count: {testCaseIDs.Count}");
                DebugLogger.LogDebug($"requirementSuiteIDs.Count: {requirementSuiteIDs.Count}");
                TestCaseDetailedCollection testCaseDetails = new TestCaseDetailedCollection();
                // Extract points's detail
                List<int> planSuiteIds = new List<int>();
                IDictionary<int, int> suiteIdsPlanIds = new Dictionary<int, int>();
                // addActive false makes the callee drop points with an "Unspecified" outcome and
                // put each kept point's suite id in LinkedWorkItemId. fetchDetailedResult false
                // skips its follow-up point query. The two ref collections come back filled with
                // the suite ids seen and the plan id of each suite.
                testCaseDetails = GetTestPointsAndUpdateModel(testCaseIDs, ref suiteIdsPlanIds, ref planSuiteIds, false, false);

                // The suite lookup needs plan ids, so it runs only if at least one suite had one;
                // otherwise the empty collection is returned.
                if (suiteIdsPlanIds.Keys.Count > 0)
                {
                    // Extract suites' lineage information
                    models = GetTestSuitesByIdsAndUpdateModelByRequirementIds(suiteIdsPlanIds, requirementSuiteIDs, testCaseDetails);
                }
            }
            catch (Exception ex)
            {
                // An exception is logged here and models keeps whatever it held, usually the empty
                // collection.
                Helper.Log(LogLevel.Error, ex + "VsoQueryRunnerForTestManagementProject.GetTestCaseResultLinkInfoThroughTestPointFromServer()");
            }

            stopwatch.Stop();

            DebugLogger.LogDebug($"testCaseCount: {testCaseIDs.Count}, requirementSuiteIDs: {requirementSuiteIDs.Count}");
            // Prints only the minutes, seconds and milliseconds components. For example, 1 minute
            // 2.5 seconds prints "1:2:500", and whole hours are not shown.
            DebugLogger.LogDebug($"Time taken to GetTestCaseResultLinkInfoThroughTestPointFromServer is {stopwatch.Elapsed.Minutes}:{stopwatch.Elapsed.Seconds}:{stopwatch.Elapsed.Milliseconds} min:secs:mil ");
            DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "GetTestCaseResultLinkInfoThroughTestPointFromServer");

            return models;
        }

        /// <summary>
        /// Gets test points based on test case ids and update the models in output.
        /// </summary>
        /// <param name="testcaseIds"> Ids of test cases </param>
        /// <param name="suiteIds"> Linking ids of test suites </param>
        /// <param name="addActive">add active result if it does not exist</param>
        /// <param name="fetchDetailedResult">fetch detil result , e.g. test run id</param>
        /// <returns></returns>
        private TestCaseDetailedCollection GetTestPointsAndUpdateModel(List<int> testcaseIds, ref IDictionary<int, int> suiteIdsPlanIds, ref List<int> suiteIds, bool addActive = true, bool fetchDetailedResult = false)
        {
            // Loads test points for the given test cases and groups them into one
            // TestCaseDetailedInfo per test case id, with one TestCaseResultInfo per kept point.
            // Suite and plan ids come from the point's references, or from its URL when those lack
            // an id. Newly seen suite ids are appended to suiteIds, and a suite's plan id is
            // stored in suiteIdsPlanIds. Each result list ends sorted by run, result and point id,
            // highest first.
            TestCaseDetailedCollection details = new TestCaseDetailedCollection();
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), "GetTestPointsAndUpdateModel");
            // A single flag for the whole batch: once any point carries a build number or
            // last-result details, the follow-up point query is skipped for all points.
            bool setDetailedinfo = false;
            List<int> PointIds = new List<int>();
            try
            {
                List<TestPoint> points = GetTestPointsPageWise(testcaseIds);
                DebugLogger.LogDebug($"points.Count: {points.Count}");
                foreach (TestPoint point in points)
                {
                    try
                    {
                        // Points without a test case id or outcome can't be grouped or reported,
                        // so they are dropped.
                        if (point == null || point.TestCase == null || point.TestCase.Id == null || point.Outcome == null)
                        {
                            DebugLogger.LogDebug($"point == null || point.TestCase == null || point.TestCase.Id == null || point.Outcome == null");
                            continue;
                        }

                        // planId -1 and suiteId 0 mean "not found". A point whose suite id stays 0
                        // is dropped, while a point without a plan id is kept.
                        int planId = -1;
                        int suiteId = 0;

                        if (point.Suite == null || point.Suite.Id == null)
                        {
                            if (string.IsNullOrEmpty(point.Url))
                            {
                                DebugLogger.LogDebug($"string.IsNullOrEmpty(point.Url) at test case id: {point.TestCase.Id}");
                            }
                            else
                            {
                                var pointUrl = point.Url;
                                // The fallback skips the eight characters of "/Suites/" and reads
                                // up to the next slash. For ".../Plans/12/Suites/34/Points/56" the
                                // remainder is "34/Points/56" and the suite id is 34. The match is
                                // case-sensitive. A segment at position 0, or no slash after the
                                // id, leaves suiteId at 0. Non-numeric text throws, and the catch
                                // below skips the point.
                                var segmentIndex = pointUrl.IndexOf(@"/Suites/");
                                if (segmentIndex > 0)
                                {
                                    segmentIndex = segmentIndex + 8;
                                    var remaining = pointUrl.Substring(segmentIndex);
                                    if (!string.IsNullOrEmpty(remaining))
                                    {
                                        var indexofslash = remaining.IndexOf(@"/");
                                        if (indexofslash > 0)
                                        {
                                            var suiteIdstring = remaining.Substring(0, indexofslash);
                                            suiteId = Convert.ToInt32(suiteIdstring);
                                        }
                                    }
                                }
                            }
                            if (suiteId == 0)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            suiteId = Convert.ToInt32(point.Suite.Id);
                        }

                        string outcome = point.Outcome;
                        // Outcome strings are compared case-sensitively against the enum names.
                        // NotApplicable becomes CONST_NOT_APPLICABLE. Unspecified becomes
                        // CONST_ACTIVE_IN_CAMEL when addActive is true; otherwise the point is
                        // dropped.
                        if (string.Compare(outcome, Microsoft.TeamFoundation.TestManagement.WebApi.TestOutcome.NotApplicable.ToString(), StringComparison.CurrentCulture) == 0)
                        {
                            outcome = CONST_NOT_APPLICABLE;
                        }
                        else if (string.Compare(outcome, Microsoft.TeamFoundation.TestManagement.WebApi.TestOutcome.Unspecified.ToString(), StringComparison.CurrentCulture) == 0)
                        {
                            if (addActive)
                            {
                                outcome = CONST_ACTIVE_IN_CAMEL;
                            }
                            else
                            {
                                continue;
                            }
                        }

                        //Getting Detailed model index
                        int tcId = Convert.ToInt32(point.TestCase.Id);
                        // A linear search for an existing model of this test case, so a test case
                        // with several points gets one model; its title comes from the first point
                        // seen.
                        int modelIndex = details.FindIndex(x => x.TestCaseID == tcId);
                        TestCaseDetailedInfo testCaseDetailedModel = new TestCaseDetailedInfo();
                        if (modelIndex > -1)
                        {
                            testCaseDetailedModel = details[modelIndex];
                        }
                        else
                        {
                            testCaseDetailedModel.TestCaseID = tcId;
                            if (point.TestCase.Name != null)
                            {
                                testCaseDetailedModel.Title = point.TestCase.Name;
                            }
                            testCaseDetailedModel.TestCaseResults = new List<TestCaseResultInfo>();
                        }

                        //Preparing Detailed Inner Model
                        TestCaseResultInfo linkInfo = new TestCaseResultInfo();
                        linkInfo.TestPointId = point.Id;
                        if (point.Configuration != null)
                        {
                            if (point.Configuration.Id != null)
                            {
                                linkInfo.ConfigurationId = Convert.ToInt32(point.Configuration.Id);
                            }
                            if (point.Configuration.Name != null)
                            {
                                linkInfo.ConfigurationName = point.Configuration.Name;
                            }
                        }
                        linkInfo.Outcome = outcome;
                        // A build number here, or last-result details below, sets the batch-wide
                        // flag that suppresses the follow-up query.
                        if (point.LastRunBuildNumber != null)
                        {
                            linkInfo.BuildNumber = point.LastRunBuildNumber;
                            setDetailedinfo = true;
                        }

                        if (point.LastTestRun != null && !string.IsNullOrEmpty(point.LastTestRun.Id))
                        {
                            linkInfo.TestRunId = Convert.ToInt32(point.LastTestRun.Id);
                        }

                        //We don't need ot hit query for detail if last results not avi.
                        if (point.LastResultDetails != null)
                        { setDetailedinfo = true; }

                        // When the plan reference lacks an id, the plan id is parsed the same way
                        // after the seven characters of "/Plans/"; the example URL above gives 12.
                        // If nothing is found, planId stays -1 and the point is still kept.
                        if (point.TestPlan == null || point.TestPlan.Id == null)
                        {
                            if (string.IsNullOrEmpty(point.Url))
                            {
                                DebugLogger.LogDebug($"string.IsNullOrEmpty(point.Url)");
                            }
                            else
                            {
                                var pointUrl = point.Url;
                                var segmentIndex = pointUrl.IndexOf(@"/Plans/");
                                if (segmentIndex > 0)
                                {
                                    segmentIndex = segmentIndex + 7;
                                    var remaining = pointUrl.Substring(segmentIndex);
                                    if (!string.IsNullOrEmpty(remaining))
                                    {
                                        var indexofslash = remaining.IndexOf(@"/");
                                        if (indexofslash > 0)
                                        {
                                            var planIdstring = remaining.Substring(0, indexofslash);
                                            planId = Convert.ToInt32(planIdstring);
                                        }
                                    }

                                }

                            }
                        }
                        else
                        {
                            planId = Convert.ToInt32(point.TestPlan.Id);
                        }
                        // update suite ids
                        if (suiteId > 0)
                        {
                            // Only on the requirement-link path (addActive false) does
                            // LinkedWorkItemId get the suite id.
                            // GetTestSuitesByIdsAndUpdateModelByRequirementIds later matches on it
                            // and replaces it with the requirement id.
                            if (!addActive)
                                linkInfo.LinkedWorkItemId = suiteId;
                            // Add runs only when the suite id is new to suiteIds, and both
                            // collections grow together, so with both starting empty the
                            // dictionary never gets the same key twice. If the first point seen
                            // for a suite has no plan id, that suite gets no dictionary entry even
                            // if later points carry one.
                            int sIdIndex = suiteIds.FindIndex(x => x == suiteId);
                            if (sIdIndex == -1)
                            {
                                suiteIds.Add(suiteId);
                                if (planId > 0)
                                {
                                    suiteIdsPlanIds.Add(suiteId, planId);
                                }
                            }
                        }

                        // Every kept point id is collected for the optional follow-up query.
                        PointIds.Add(point.Id);
                        linkInfo.TestPointId = point.Id;
                        linkInfo.TestSuiteId = suiteId;
                        linkInfo.TestPlanId = planId;
                        testCaseDetailedModel.TestCaseResults.Add(linkInfo);
                        // Existing models are written back at their index and new ones are
                        // appended, so test cases keep the order in which their first point was
                        // seen.
                        if (modelIndex > -1)
                        {
                            details[modelIndex] = testCaseDetailedModel;
                        }
                        else
                        {
                            details.Add(testCaseDetailedModel);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }

                // The follow-up runs only when fetchDetailedResult is requested and no point in
                // the batch supplied detail. Point ids are sorted, deduplicated and sent as one
                // comma-separated string together with the suite-to-plan map.
                if (fetchDetailedResult && !setDetailedinfo && PointIds != null && PointIds.Count > 0)
                {
                    PointIds.Sort();
                    PointIds = PointIds.Distinct().ToList();
                    string strPointIDs = string.Join(",", PointIds);
                    // Test the code execution time.
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();
                    List<TestPoint> detailedPoints = QueryTestPointsBySuiteIdPlanIdPointId(suiteIdsPlanIds, strPointIDs);
                    if (detailedPoints != null && detailedPoints.Count > 0)
                    {
                        string tcID = string.Empty;
                        int pointID = -1;
                        TestPoint point = null;
                        for (int j = 0; j < details.Count; ++j)
                        {
                            if (details[j] != null && details[j].TestCaseID > 0 && details[j].TestCaseResults != null && details[j].TestCaseResults.Count != 0)
                            {
                                tcID = details[j].TestCaseID.ToString();
                                foreach (TestCaseResultInfo linkedInfo in details[j].TestCaseResults)
                                {
                                    // Only entries with known suite, point and plan ids are
                                    // enriched. A returned point must match both the point id and
                                    // the test case id, which is compared as a string.
                                    if (linkedInfo != null && linkedInfo.TestSuiteId > 0 && linkedInfo.TestPointId > 0 && linkedInfo.TestPlanId > 0)
                                    {
                                        pointID = linkedInfo.TestPointId;
                                        point = detailedPoints.FirstOrDefault(x =>
                                            x != null
                                            && x.Id == pointID
                                            && x.TestCase != null && x.TestCase.Id == tcID);
                                        if (point != null)
                                        {
                                            // Existing values are overwritten only when the
                                            // detailed point supplies a run id or a non-empty
                                            // build number.
                                            if (point.LastTestRun != null && !string.IsNullOrEmpty(point.LastTestRun.Id))
                                            {
                                                linkedInfo.TestRunId = Convert.ToInt32(point.LastTestRun.Id);
                                            }
                                            if (!string.IsNullOrEmpty(point.LastRunBuildNumber))
                                            {
                                                linkedInfo.BuildNumber = point.LastRunBuildNumber;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    stopwatch.Stop();
                    DebugLogger.LogDebug($"Time taken to fetch further deatil form TestPoint is: {stopwatch.Elapsed}");
                }
                if (details != null && details.Count > 0)
                {
                    foreach (var testCaseDetail in details)
                    {
                        // Lists with more than one entry are ordered by TestRunId, then
                        // TestResultId, then TestPointId, all descending. For example, run 9 comes
                        // before run 5, and within equal runs point 56 comes before point 40.
                        // TestResultId is not set in this method, so it doesn't separate entries
                        // built here.
                        if (testCaseDetail?.TestCaseResults != null && testCaseDetail.TestCaseResults.Count > 1)
                        {
                            testCaseDetail.TestCaseResults = testCaseDetail.TestCaseResults.OrderByDescending(r => r.TestRunId).ThenByDescending(r => r.TestResultId).ThenByDescending(r => r.TestPointId).ToList();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception outside the per-point handler is logged, and the partly built,
                // possibly unsorted collection is returned.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), "GetTestPointsAndUpdateModel");
            return details;
        }

        /// <summary>
        /// Gets test suites based on ids
        /// </summary>
        /// <param name="suiteIdsPlanIds"> List of Ids of test suites </param>
        /// <returns> List of test suites.</returns>
        private TestCaseDetailedCollection GetTestSuitesByIdsAndUpdateModelByRequirementIds(IDictionary<int, int> suiteIdsPlanIds, List<int> requirementIds, TestCaseDetailedCollection testCaseDetails)
        {
            // Keeps only results whose suite is requirement-based with a requirement listed in
            // requirementIds, and rewrites their LinkedWorkItemId from the suite id to that
            // requirement id. The input models are changed in place, and the kept ones are
            // returned in a new collection; test cases with no kept result are left out.
            TestCaseDetailedCollection detailsRef = new TestCaseDetailedCollection();
            DebugLogger.LogStart("VsoQueryRunnerForTestManagementProject", "GetTestSuitesByIdsAndUpdateModelByRequirementIds");
            try
            {
                // GetTestSuitesByPlanIdAndSuiteId loads the suites named by the suite-to-plan map,
                // so a result whose suite had no plan id finds no suite to match.
                List<TestSuite> suites = GetTestSuitesByPlanIdAndSuiteId(suiteIdsPlanIds);
                foreach (TestCaseDetailedInfo detail in testCaseDetails)
                {
                    List<TestCaseResultInfo> linkedresults = new List<TestCaseResultInfo>();
                    foreach (TestCaseResultInfo result in detail.TestCaseResults)
                    {
                        foreach (TestSuite suite in suites)
                        {
                            // A suite with a null SuiteType throws here. That ends the whole
                            // method through the outer catch, which returns the models collected
                            // so far.
                            if (string.Compare(suite.SuiteType.ToLower(), "requirementtestsuite", StringComparison.CurrentCulture) == 0)
                            {
                                // For example, a result with LinkedWorkItemId 34 meets suite 34
                                // whose RequirementId is 1001. If 1001 is in requirementIds, the
                                // result is kept with LinkedWorkItemId 1001; otherwise it is
                                // dropped. Either way, the search stops at the first requirement
                                // suite with a matching id.
                                if (result.LinkedWorkItemId == suite.Id)
                                {
                                    int wiIdIndex = requirementIds.FindIndex(x => x == suite.RequirementId);
                                    if (wiIdIndex > -1)
                                    {
                                        result.LinkedWorkItemId = suite.RequirementId;
                                        linkedresults.Add(result);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    if (linkedresults.Count > 0)
                    {
                        // Replacing TestCaseResults also changes the object held in
                        // testCaseDetails, so those entries lose their unmatched results.
                        detail.TestCaseResults = linkedresults;
                        detailsRef.Add(detail);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "GetTestSuitesByIdsAndUpdateModelByRequirementIds");
            return detailsRef;
        }

    }
}
