/*
 * Collects test results for test cases that are linked, through requirement-based test suites, to
 * a given set of requirement work item IDs, using the project's Test Management Web API client.
 * The main method first asks GetSuitesByTestCasesIds for each test case's suites and keeps the
 * requirement suites whose requirement is in the list. It then fetches results for the matching
 * test cases with one RunTestResultQuery call, keeps one result per test point, and turns each
 * into a TestCaseResultInfo with a normalized outcome. If any returned result lacks a test point
 * or configuration name, the whole collection is rebuilt by the alternate method instead.
 * MergeTestCaseDetails combines results, steps and parameters keyed by test case ID. Async calls
 * are blocked on with Wait or Result, and most failures are logged and swallowed, so callers get
 * partial collections rather than exceptions.
 */
using torneTo.Web.Common;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.VisualStudio.Services.WebApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class QueryRunnerForTestManagementProject : QueryRunner
    {
        #region Private Methods
        /// <summary>
        /// This method will fetch test case and its result from the server
        /// </summary>
        /// <param name="testCaseIDs"></param>	
        /// <param name="requirementSuiteIDs"></param>
        /// <returns></returns>
        private TestCaseDetailedCollection GetTestCaseResultLinkInfoFromServerFromWebApi(List<int> testCaseIDs, List<int> requirementSuiteIDs)
        {
            DebugLogger.LogDebug("QueryRunnerForTestManagementProject.GetTestCaseResultLinkInfoFromServer() Start");
            // Null is returned here, not an empty collection, when either list is null or empty;
            // past this point the method returns a non-null collection, possibly empty.
            if (testCaseIDs == null || testCaseIDs.Count == 0 || requirementSuiteIDs == null || requirementSuiteIDs.Count == 0)
            {
                return null;
            }
            TestCaseDetailedCollection testCaseDetailedCollection = new TestCaseDetailedCollection();

            // Performance Profiling checks..
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            try
            {
                // Duplicates are removed so each test case gets one suite request and the
                // dictionary keyed by test case ID never receives the same key twice.
                testCaseIDs = testCaseIDs.Distinct().ToList();
                requirementSuiteIDs = requirementSuiteIDs.Distinct().ToList();
                // Set when the single query's results cannot be mapped by test point and
                // configuration; the collection is then rebuilt by the alternate method at the
                // end.
                bool useOtherWay = false;

                // testSuites gets one entry per matching suite per linked test case, so the same
                // suite ID can appear more than once; foundTestcases holds each matching test case
                // ID once.
                List<TestSuite> testSuites = new List<TestSuite>();
                List<int> foundTestcases = new List<int>();
                List<TestSuiteHierarchy> testCaseSuiteHierarchy = new List<TestSuiteHierarchy>();
                // Test cases whose suite request failed have no key in this map and are silently
                // left out.
                var tcRelatedToSuites = this.GetSuitesByTestCasesIds(testCaseIDs);
                foreach (var tcRelatedToSuite in tcRelatedToSuites)
                {
                    try
                    {
                        var suiteList = tcRelatedToSuite.Value;
                        var testCaseId = tcRelatedToSuite.Key;

                        foreach (var suite in suiteList)
                        {
                            try
                            {
                                // Type is compared after lowercasing, so casing from the server
                                // does not matter; suites of any other type are ignored, and a
                                // null SuiteType throws and is logged by the catch below.
                                if (string.Compare(suite.SuiteType.ToLower(), "requirementtestsuite", StringComparison.CurrentCulture) == 0)
                                {
                                    // Find returns the matching element itself, or 0 when absent,
                                    // so a positive value means the requirement is in the list.
                                    // Example: list [12, 40] and RequirementId 40 gives 40 and the
                                    // suite is kept; RequirementId 55 gives 0 and it is skipped.
                                    int indexOfSuid = requirementSuiteIDs.Find(x => x == suite.RequirementId);
                                    if (indexOfSuid > 0)
                                    {
                                        testSuites.Add(suite);
                                        int foundIndex = foundTestcases.FindIndex(x => x == testCaseId);
                                        if (foundIndex < 0)
                                        {
                                            foundTestcases.Add(testCaseId);
                                        }

                                        int linkedWorkItemId = 0;
                                        linkedWorkItemId = suite.RequirementId;
                                        // One hierarchy entry per suite ID; a later test case in
                                        // an already seen suite only appends its ID to that
                                        // entry's list.
                                        int foundSuite = testCaseSuiteHierarchy.FindIndex(x => x.SuiteID == Convert.ToInt32(suite.Id));
                                        if (foundSuite < 0)
                                        {
                                            TestSuiteHierarchy testsuite = new TestSuiteHierarchy
                                            {
                                                SuiteID = suite.Id,
                                                LinkedWorkItemID = linkedWorkItemId,
                                                TestCaseIDs = new List<int> { testCaseId },
                                                PlanID = Convert.ToInt32(suite.Plan.Id)
                                            };
                                            testCaseSuiteHierarchy.Add(testsuite);
                                        }
                                        else
                                        {
                                            int tcFoundIndex = testCaseSuiteHierarchy[foundSuite].TestCaseIDs.FindIndex(x => x == testCaseId);
                                            if (tcFoundIndex < 0)
                                            {
                                                testCaseSuiteHierarchy[foundSuite].TestCaseIDs.Add(testCaseId);
                                            }
                                        }
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.LogError(ex.ToString() + "iterate for suites");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex.ToString() + "iterate for tcRelatedToSuites");
                    }
                }

                // When no test case is linked to a requested requirement, the empty collection is
                // returned without querying results.
                if (foundTestcases.Count > 0)
                {
                    DebugLogger.LogInfo("foundTestcases: " + foundTestcases.Count);
                    DebugLogger.LogInfo("testSuites: " + testSuites.Count);

                    // fetch test case result for test Case ids
                    List<TestCaseResult> testCaseResult = this.RunTestResultQuery(foundTestcases);

                    foreach (var item in foundTestcases)
                    {
                        try
                        {
                            List<TestCaseResultInfo> testCaseResultInfoList = new List<TestCaseResultInfo>();
                            // The entry is added before its results are known, so a matched test
                            // case with no usable result still appears with an empty results list.
                            TestCaseDetailedInfo testCaseDetailedInfoForId = new TestCaseDetailedInfo
                            {
                                TestCaseID = item,
                                TestCaseResults = testCaseResultInfoList
                            };
                            testCaseDetailedCollection.Add(testCaseDetailedInfoForId);
                            // This check runs over all fetched results, not just this test case's,
                            // so it either trips on the first iteration, leaving one entry that
                            // the alternate method then replaces, or never trips.
                            var testCaseDetailByTestCaseIdsIsNullOrEmpty = testCaseResult.FindAll(x => x.TestPoint == null || string.IsNullOrEmpty(x.Configuration.Name));
                            var filteredTestResult = new List<TestCaseResult>();

                            if (testCaseDetailByTestCaseIdsIsNullOrEmpty != null && (testCaseDetailByTestCaseIdsIsNullOrEmpty.Count > 0))
                            {
                                useOtherWay = true;
                                break;
                            }
                            else
                            {
                                // TestCase.Id is a string, hence the comparison with
                                // item.ToString(). The query orders by run ID descending, so the
                                // first result of each test point group is the latest run in the
                                // returned order; for example, test point 300 with runs 18 and 21
                                // keeps the run 21 result.
                                filteredTestResult = testCaseResult.Where(x => x.TestCase != null && x.TestCase.Id == item.ToString())
                                                               .GroupBy(x => x.TestPoint.Id)
                                                               .Select(x => x.FirstOrDefault())
                                                               .ToList();
                            }
                            string outCome = string.Empty;
                            foreach (var testResult in filteredTestResult)
                            {
                                try
                                {
                                    // Results without an outcome add nothing.
                                    if (!string.IsNullOrEmpty(testResult.Outcome))
                                    {
                                        DebugLogger.LogDebug("suiteId: " + testResult.TestSuite.Id);
                                        TestSuite matchedTestSuite = null;
                                        int matchedTestSuiteId = Convert.ToInt32(testResult.TestSuite.Id);
                                        // Linear search takes the first suite object with this ID;
                                        // duplicates in testSuites share the same RequirementId.
                                        foreach (var tSuite in testSuites)
                                        {
                                            try
                                            {
                                                if (tSuite.Id == matchedTestSuiteId)
                                                {
                                                    matchedTestSuite = tSuite;
                                                    break;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                DebugLogger.LogError(ex);
                                                DebugLogger.LogError(ex.InnerException);
                                                DebugLogger.LogError("@ lamda expression");
                                            }
                                        }

                                        // A result recorded under a suite that is not linked to a
                                        // requested requirement is dropped, even if the test case
                                        // itself matched through another suite.
                                        if (matchedTestSuite == null)
                                        {
                                            continue;
                                        }

                                        outCome = testResult.Outcome;
                                        // Only these two outcomes are rewritten; any other outcome
                                        // is kept as the server sent it, in its original casing.
                                        if (string.Compare(outCome.ToLower(), CONST_NOTAPPLICABLE, StringComparison.CurrentCulture) == 0)
                                        {
                                            outCome = CONST_NOT_APPLICABLE;
                                        }
                                        else if (string.Compare(outCome.ToLower(), CONST_UNSPECIFIED, StringComparison.CurrentCulture) == 0)
                                        {
                                            outCome = CONST_ACTIVE_IN_CAMEL;
                                        }

                                        TestCaseResultInfo testCaseResultInfo = new TestCaseResultInfo();
                                        testCaseResultInfo.ConfigurationId = Convert.ToInt32(testResult.Configuration.Id);
                                        testCaseResultInfo.ConfigurationName = testResult.Configuration.Name;
                                        testCaseResultInfo.Outcome = outCome;

                                        testCaseResultInfo.State = testResult.State.ToString();
                                        testCaseResultInfo.TestPointId = Convert.ToInt32(testResult.TestPoint.Id);
                                        testCaseResultInfo.TestResultId = Convert.ToInt32(testResult.Id);
                                        // The requirement comes from the matched suite, tying each
                                        // result back to the requirement it was requested for.
                                        testCaseResultInfo.LinkedWorkItemId = matchedTestSuite.RequirementId;
                                        // Because of the filter above, this resolves to the entry
                                        // added for item; Title is overwritten by each result, all
                                        // carrying the same test case.
                                        int testCaseDetailIndex = testCaseDetailedCollection.FindIndex(x => x.TestCaseID == Convert.ToInt32(testResult.TestCase.Id));
                                        if (testCaseDetailIndex > -1)
                                        {
                                            testCaseDetailedCollection[testCaseDetailIndex].TestCaseResults.Add(testCaseResultInfo);
                                            testCaseDetailedCollection[testCaseDetailIndex].Title = testResult.TestCase.Name;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    DebugLogger.LogError(ex + "Iterate for filteredTestResult");
                                }
                            }
                        }
                        catch (Exception tcEx)
                        {
                            // A failure for one test case is logged, and the remaining test cases
                            // are still processed.
                            DebugLogger.LogDebug("Iterate for foundTestcases");
                            Helper.Log(LogLevel.Error, tcEx);
                        }
                    }

                    if (useOtherWay)
                    {
                        // Replaces everything built so far; foundTestcases is passed so only the
                        // already matched test cases are fetched again.
                        testCaseDetailedCollection = GetTestCaseResultLinkInfoFromServerFromWebApiInOtherWay(foundTestcases, requirementSuiteIDs);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures not caught above, such as a faulted result query surfacing from Result,
                // end processing here and the collection built so far is returned.
                Helper.Log(LogLevel.Error, ex + "QueryRunnerForTestManagementProject.GetTestCaseResultLinkInfoFromServer()");
            }
            stopWatch.Stop();

            DebugLogger.LogDebug(string.Format("testCaseCount: {0}, requirementSuiteIDs: {1}",testCaseIDs.Count, requirementSuiteIDs.Count));
            // Uses the Minutes, Seconds and Milliseconds components of the elapsed time.
            DebugLogger.LogDebug(string.Format("Time taken to GetTestCaseResultLinkInfoFromServer is {0}:{1}:{2} min:secs:mil ", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));
            DebugLogger.LogDebug("QueryRunnerForTestManagementProject.GetTestCaseResultLinkInfoFromServer() End");
            return testCaseDetailedCollection;
        }

        /// <summary>
        /// Alternate path: results come grouped per test case from
        /// GetTestResultFromWebApiUsingTestSuite and are filtered by their linked work item. Test
        /// cases with no kept result get no entry at all, unlike the main path.
        /// </summary>
        private TestCaseDetailedCollection GetTestCaseResultLinkInfoFromServerFromWebApiInOtherWay(List<int> testCaseIDs, List<int> requirementSuiteIDs)
        {
            TestCaseDetailedCollection result = new TestCaseDetailedCollection();
            DebugLogger.LogInfo("QueryRunnerForTestManagementProject.GetTestCaseResultLinkInfoFromServerFromWebApiInOtherWay() Start");
            try
            {
                // Blocks on the async call; a fault surfaces here and is logged by the outer
                // catch, yielding an empty or partial result.
                var detailsFromWebApi = GetTestResultFromWebApiUsingTestSuite(testCaseIDs).Result;
                foreach (var testCaseDetailedInfo in detailsFromWebApi)
                {
                    try
                    {
                        // Looked up once per incoming test case, so a test case that appears twice
                        // in the input appends to its existing entry.
                        var testcaseDetailIndex = result.FindIndex(x => x.TestCaseID == Convert.ToInt32(testCaseDetailedInfo.TestCaseID));
                        foreach (var info in testCaseDetailedInfo.TestCaseResults)
                        {
                            try
                            {
                                // Only the not-applicable outcome is normalized here; the outcome
                                // string is changed on the incoming info object itself.
                                if (string.Compare(info.Outcome.ToLower(), CONST_NOTAPPLICABLE, StringComparison.CurrentCulture) == 0)
                                {
                                    info.Outcome = CONST_NOT_APPLICABLE;
                                }
                                // Results whose lowercased outcome equals CONST_ACTIVE are dropped
                                // entirely.
                                if (string.Compare(info.Outcome.ToLower(), CONST_ACTIVE, StringComparison.CurrentCulture) == 0)
                                {
                                    continue;
                                }
                                //check if linked with given suite then assign work item
                                var foundIndex = requirementSuiteIDs.FindIndex(x => x == info.LinkedWorkItemId);
                                if (foundIndex > -1)
                                {
                                    if (testcaseDetailIndex > -1)
                                    {
                                        result[testcaseDetailIndex].TestCaseResults.Add(info);
                                    }
                                    else
                                    {
                                        result.Add(new TestCaseDetailedInfo
                                        {
                                            TestCaseResults = new List<TestCaseResultInfo> { info },
                                            TestCaseID = testCaseDetailedInfo.TestCaseID,
                                            Title = testCaseDetailedInfo.Title
                                        });
                                        // Records the new entry's position so the rest of this
                                        // test case's results are appended to it instead of
                                        // creating more entries.
                                        testcaseDetailIndex = result.Count - 1;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.LogDebug("Iterate for TestCaseResults");
                                Helper.Log(LogLevel.Error, ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogDebug("Iterate for collection");
                        Helper.Log(LogLevel.Error, ex);
                    }
                }// end of loop for all test cases
            }
            catch (Exception ex)
            {
                DebugLogger.LogError("GetTestCaseResultLinkInfoFromServerFromWebApiInOtherWay" + ex);
            }
            DebugLogger.LogInfo("QueryRunnerForTestManagementProject.GetTestCaseResultLinkInfoFromServerFromWebApiInOtherWay() End");
            return result;
        }

        /// <summary>
        /// Returns a map from test case ID to its suites; test cases whose request faulted are
        /// missing, and a failure while starting requests returns whatever was built so far.
        /// </summary>
        private IDictionary<int, List<TestSuite>> GetSuitesByTestCasesIds(List<int> testCaseIDs)
        {
            IDictionary<int, List<TestSuite>> testCaseSuitesMap = new Dictionary<int, List<TestSuite>>();
            try
            {
                List<Task<List<TestSuite>>> taskList = new List<Task<List<TestSuite>>>();

                var testManagementHttpClient = WIProject.TestManagementWebApiClient;

                foreach (var testCaseID in testCaseIDs)
                {
                    // Every request is started before any is awaited, so they run concurrently and
                    // total time is close to the slowest single call.
                    taskList.Add(testManagementHttpClient.GetSuitesByTestCaseIdAsync(testCaseID));
                }

                // Position i matches between taskList and testCaseIDs because exactly one task was
                // added per ID, in order.
                for (var i = 0; i < taskList.Count; i++)
                {
                    // Wait throws if a task faulted. That test case is logged and skipped, and
                    // test cases whose tasks come later are still read.
                    try
                    {
                        taskList[i].Wait();
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                        continue;
                    }
                    // After a successful Wait the task has normally run to completion, so Result
                    // below does not block again.
                    if (taskList[i].Status == TaskStatus.RanToCompletion)
                    {
                        try
                        {
                            testCaseSuitesMap.Add(testCaseIDs[i], taskList[i].Result);
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                            testCaseSuitesMap.Add(testCaseIDs[i], new List<TestSuite>());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return testCaseSuitesMap;
        }
        /// <summary>
        /// This method will query from result table and returns the resulting table
        /// </summary>
        /// <param name="testCaseIDs"></param>
        /// <returns></returns>	 
        private List<TestCaseResult> RunTestResultQuery(List<int> testCaseIDs)
        {
            DebugLogger.LogStart("QueryRunnerForTestManagementProject", "RunTestResultQuery");
            if (testCaseIDs == null || testCaseIDs.Count == 0)
            {
                DebugLogger.LogEnd("QueryRunnerForTestManagementProject", "RunTestResultQuery");
                return null;
            }

            // Filter duplicate testcaseids
            testCaseIDs = testCaseIDs.Distinct().ToList();
            // Sorting makes the query text the same for the same set of IDs regardless of input
            // order.
            testCaseIDs.Sort();
            // Example: [7, 3, 7] becomes "3,7" and the condition reads TestCaseId IN (3,7).
            var testCaseList = string.Join(",", testCaseIDs);
            var testManagementHttpClient = WIProject.TestManagementWebApiClient;
            // Results are ordered by run ID descending, which the caller relies on when it keeps
            // the first result per test point.
            var queryModel = new QueryModel(string.Format("SELECT * FROM TestResult where TestCaseId IN ({0}) GROUP BY [TestPointId] ORDER BY [TestRunId] desc,[TestPointId] desc ", testCaseList));
            
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            // Blocks on the async call with no catch here, so a failure reaches the caller,
            // wrapped in an AggregateException.
            var testResult = testManagementHttpClient.GetTestResultsByQueryAsync(queryModel, WIProject.Id, true).Result;

            stopWatch.Stop();
            DebugLogger.LogDebug(string.Format("RunTestResultQuery: Time taken is : {0}", stopWatch.Elapsed));
            DebugLogger.LogEnd("QueryRunnerForTestManagementProject", "RunTestResultQuery");
            return testResult;
        }

        /// <summary>
        /// Combines three per-test-case collections into testResult, which is changed in place when
        /// non-empty. Entries from steps and parameters are added as the same objects, not copies.
        /// </summary>
        private TestCaseDetailedCollection MergeTestCaseDetails(TestCaseDetailedCollection testResult, TestCaseDetailedCollection testSteps, TestCaseDetailedCollection testCaseParameters)
        {
            DebugLogger.LogStart("QueryRunnerForTestManagementProject", "MergeTestCaseDetails");
            // When only one collection has data it is returned as is; when all three are empty,
            // testSteps is returned.
            if ((testResult == null || testResult.Count == 0) && (testCaseParameters == null || testCaseParameters.Count == 0))
            {
                testResult = testSteps;
                DebugLogger.LogEnd("QueryRunnerForTestManagementProject", "MergeTestCaseDetails");
                return testResult;
            }
            if ((testResult == null || testResult.Count == 0) && (testSteps == null || testSteps.Count == 0))
            {
                testResult = testCaseParameters;
                DebugLogger.LogEnd("QueryRunnerForTestManagementProject", "MergeTestCaseDetails");
                return testResult;
            }
            if ((testCaseParameters == null || testCaseParameters.Count == 0) && (testSteps == null || testSteps.Count == 0))
            {
                return testResult;
            }
            // Reached when testResult is null or empty but both other collections have entries.
            if (testResult == null)
            {
                testResult = new TestCaseDetailedCollection();
            }
            if (testSteps != null && testSteps.Count > 0)
            {
                int currentid = -1;
                TestCaseDetailedInfo temp = null;
                for (int i = 0; i < testSteps.Count; i++)
                {
                    temp = testSteps[i];
                    // Entries that are null or have a non-positive test case ID are skipped.
                    if (temp != null && temp.TestCaseID > 0)
                    {
                        currentid = temp.TestCaseID;

                        // FindIndex returns the first match, so if testResult holds a test case
                        // twice only that first entry gets the steps.
                        int foundResultInd = testResult.FindIndex(x => x.TestCaseID == currentid);
                        if (foundResultInd >= 0)
                        {
                            //update steps
                            testResult[foundResultInd].Steps = temp.Steps;
                        }
                        else
                        {
                            //add
                            testResult.Add(temp);
                        }
                    }
                }
            }
            // Parameters can land on entries just added from steps. Example: results {5}, steps
            // {5, 8}, parameters {8}: 5 receives steps, 8 is added from steps, then the parameters
            // for 8 are set on that added entry.
            if (testCaseParameters != null && testCaseParameters.Count > 0)
            {
                // An exception here stops applying the remaining parameters without any log;
                // parameters already applied are kept.
                try
                {
                    int currentid = -1;
                    TestCaseDetailedInfo temp = null;
                    for (int i = 0; i < testCaseParameters.Count; i++)
                    {
                        temp = testCaseParameters[i];
                        if (temp != null && temp.TestCaseID > 0)
                        {
                            currentid = temp.TestCaseID;
                            int foundResultInd = testResult.FindIndex(x => x.TestCaseID == currentid);
                            if (foundResultInd >= 0)
                            {
                                //update parameters
                                testResult[foundResultInd].ParameterValues = temp.ParameterValues;
                            }
                            else
                            {
                                //add
                                testResult.Add(temp);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            DebugLogger.LogEnd("QueryRunnerForTestManagementProject", "MergeTestCaseDetails");
            return testResult;
        }
        
        /// <summary>
        /// Tries divisors i from 1 upward until itemCount / i is no more than taskCountToBeRun,
        /// then returns itemCount divided by that quotient, which is close to i. Example: 25 items
        /// and 10 tasks gives i = 3, quotient 8, result 3; 20 and 10 gives 2; 5 and 10 gives 1. If
        /// no divisor below taskCountToBeRun fits, such as 100 and 10, or taskCountToBeRun is 1 or
        /// less, taskCountToBeRun is returned.
        /// </summary>
        int CalculateChunkSize(int itemCount, int taskCountToBeRun)
        {
            int chunkSize = -1;
            for (int i = 1; i < taskCountToBeRun; i++)
            {
                chunkSize = itemCount / i;
                if (chunkSize <= taskCountToBeRun)
                {
                    break;
                }
                else
                {
                    chunkSize = -1;
                }
            }
            return (chunkSize == -1) ? taskCountToBeRun : itemCount / chunkSize;
        }
        #endregion
    }
}
