/*
 * Builds per-test-case lists of test results from the Team Foundation test management project,
 * working in two ways. GetTestCaseResultLinkInfoFromServer first queries the suites of the given
 * requirement IDs and keeps only the requested test cases found in them. It then queries the test
 * points of the matching plans and suites and copies results from GetTestResults onto those test
 * cases, stamping each with the suite's requirement ID. GetTestResultsUsingTestSuites instead
 * walks the test points of every plan and builds results straight from each point's latest run,
 * optionally adding build numbers from a TestResult query. Both catch and log failures per item,
 * so one bad suite, plan or point leaves a partial result instead of aborting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using torneTo.Web.Common;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.TestManagement.Client;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class QueryRunnerForTestManagementProject : QueryRunner
    {
        /// <summary>
        /// Returns null when either list is null or empty; otherwise returns a collection, which
        /// may be empty or partial if server calls fail. Only test cases that sit in a suite for
        /// one of the requirements get an entry. Only points that already have a run and a matching
        /// entry from GetTestResults add a result row.
        /// </summary>
        private TestCaseDetailedCollection GetTestCaseResultLinkInfoFromServer(List<int> testCaseIDs, List<int> requirementSuiteIDs)
        {
            DebugLogger.LogDebug("QueryRunnerForTestManagementProject.GetTestCaseResultLinkInfoFromServer() Start");
            if (testCaseIDs == null || testCaseIDs.Count == 0 || requirementSuiteIDs == null || requirementSuiteIDs.Count == 0)
            {
                return null;
            }
            TestCaseDetailedCollection testCaseWithResults = new TestCaseDetailedCollection();
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            try
            {

                // Removing duplicates keeps the IN lists short and the logged counts accurate.
                // Because the parameters are reassigned, the caller's lists are left unchanged.
                testCaseIDs = testCaseIDs.Distinct().ToList();
                requirementSuiteIDs = requirementSuiteIDs.Distinct().ToList();
                string squiteIds = string.Join(",", requirementSuiteIDs);
                // For example, requirement IDs [12, 12, 40] become "12,40", giving "SELECT * FROM
                // TestSuite where RequirementId In (12,40)".
                string tcResultQuery = string.Format("SELECT * FROM TestSuite where RequirementId In ({0})", squiteIds);
                ITestSuiteCollection suites = WIProject.TestManagementProject.TestSuites.Query(tcResultQuery);

                List<TestSuiteHierarchy> suiteHierarchies = new List<TestSuiteHierarchy>();
                List<int> planIds = new List<int>();
                List<int> suiteIds = new List<int>();
                // Despite its name, this list collects test case IDs, one batch per matching
                // suite. Below, it feeds both GetTestResults and the TestCaseId filter of the test
                // point query.
                List<int> testPointIds = new List<int>();

                string queryTestCaseIds = string.Empty;

                foreach (ITestSuiteBase testSuiteBase in suites)
                {
                    // Catching here lets one failing suite be logged and skipped while the
                    // remaining suites are still processed.
                    try
                    {
                        if (testSuiteBase.AllTestCases.Count > 0)
                        {
                            List<int> testCaseIdsForCurrSuite = new List<int>();
                            foreach (ITestCase testCase in testSuiteBase.AllTestCases)
                            {
                                try
                                {
                                    // Find returns default(int), which is 0, when the ID is
                                    // absent, so "val > 0" tests membership. This holds only if
                                    // every test case ID is positive.
                                    int val = testCaseIDs.Find(x => x == testCase.Id);
                                    if (val > 0)
                                    {
                                        // The check keeps each test case ID at most once per
                                        // suite, even if AllTestCases reports it more than once.
                                        int tempVal = testCaseIdsForCurrSuite.FindIndex(x => x == testCase.Id);
                                        if (tempVal < 0)
                                        {
                                            testCaseIdsForCurrSuite.Add(testCase.Id);
                                        }
                                        // The same test case can appear under several requirement
                                        // suites, so an entry is created only the first time. Its
                                        // empty result list is filled later, during the test point
                                        // pass.
                                        TestCaseDetailedInfo testCaseInfo = testCaseWithResults.Find(x => x.TestCaseID == testCase.Id);
                                        List<TestCaseResultInfo> resultInfo = new List<TestCaseResultInfo>();
                                        if (testCaseInfo == null)
                                        {
                                            TestCaseDetailedInfo testCaseData = new TestCaseDetailedInfo
                                            {
                                                TestCaseID = testCase.Id,
                                                Title = testCase.Title,
                                                RevisionID = testCase.Revision,
                                                TestCaseResults = resultInfo
                                            };
                                            testCaseWithResults.Add(testCaseData);
                                        }
                                    }

                                }
                                catch (Exception e)
                                {
                                    DebugLogger.LogDebug("Iterate for AllTestCases");
                                    Helper.Log(LogLevel.Error, e);
                                }
                            }

                            // Plans and suites are recorded only when they contain at least one
                            // requested test case, which keeps the later plan and test point
                            // queries narrow.
                            if (testCaseIdsForCurrSuite.Count > 0)
                            {
                                int val = planIds.FindIndex(x => x == testSuiteBase.Plan.Id);
                                if (val < 0)
                                {
                                    planIds.Add(testSuiteBase.Plan.Id);
                                }

                                int tempVal = suiteIds.FindIndex(x => x == testSuiteBase.Id);
                                if (tempVal < 0)
                                {
                                    suiteIds.Add(testSuiteBase.Id);
                                }

                                // Stays 0 for a suite that is not a requirement-based suite.
                                int requirementID = 0;
                                if (testSuiteBase is IRequirementTestSuite)
                                {
                                    requirementID = (testSuiteBase as IRequirementTestSuite).RequirementId;
                                }

                                suiteHierarchies.Add(new TestSuiteHierarchy
                                {
                                    SuiteID = testSuiteBase.Id,
                                    LinkedWorkItemID = requirementID,
                                    TestCaseIDs = testSuiteBase.TestCases.Select(x => x.Id).Distinct().ToList(),
                                    PlanID = testSuiteBase.Plan.Id,
                                });
                                testPointIds.AddRange(testCaseIdsForCurrSuite);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogDebug("Iterate for testSuites");
                        Helper.Log(LogLevel.Error, e);
                    }
                }

                // If no suite contained a requested test case, no result or point queries are made
                // and each entry keeps an empty result list.
                if (testPointIds.Count > 0)
                {
                    queryTestCaseIds = string.Join(",", testPointIds.Distinct());
                    // The results are fetched once for all collected test case IDs. They are then
                    // matched per point by TestCaseID and TestPointId, so no per-point server call
                    // is needed.
                    TestCaseDetailedCollection testResultsInfo = GetTestResults(testPointIds.Distinct().ToList());
                    string planIdString = string.Join(",", planIds);
                    string suiteIdString = string.Join(",", suiteIds);
                    string tpQuery = string.Format("SELECT * From TestPlan where PlanId in ({0})", planIdString);
                    // Only the plans that own a matching suite are loaded, for example "SELECT *
                    // From TestPlan where PlanId in (3,9)".
                    ITestPlanCollection planCollection = WIProject.TestManagementProject.TestPlans.Query(tpQuery);

                    foreach (ITestPlan plan in planCollection)
                    {
                        try
                        {
                            // The point query is limited to both the collected test cases and the
                            // matching suites, so points of the same test case in unrelated suites
                            // are excluded.
                            ITestPointCollection pointCollection = plan.QueryTestPoints(string.Format("SELECT * From TestPoint where TestCaseId In ({0}) and SuiteId in ({1})", queryTestCaseIds, suiteIdString));
                            foreach (ITestPoint point in pointCollection)
                            {
                                // Any failure for a single point, such as a missing suite lookup
                                // or a failed cast, is logged and only that point is skipped.
                                try
                                {
                                    // Finds the already-loaded suite that owns this point, to read
                                    // its requirement ID without another server round trip.
                                    IRequirementTestSuite testSuite = (IRequirementTestSuite)suites.Where(x => x.Id == point.SuiteId).FirstOrDefault();
                                    TestCaseDetailedInfo testResultInfo = testResultsInfo.Find(x => x.TestCaseID == point.TestCaseId);
                                    string outcome = string.Empty;
                                    // A MostRecentResultId of 0 or less means the point has never
                                    // been run, so no row is added for it, even if GetTestResults
                                    // returned data.
                                    if (testResultInfo != null && testResultInfo.TestCaseResults != null && testResultInfo.TestCaseResults.Count > 0 && point.MostRecentResultId > 0)
                                    {
                                        TestCaseResultInfo testResultData = testResultInfo.TestCaseResults.Find(x => x.TestPointId == point.Id);
                                        if (testResultData != null)
                                        {
                                            outcome = testResultData.Outcome;
                                            // Lower-casing before comparing to the constants makes
                                            // the match case-insensitive on this side. These two
                                            // outcomes are renamed to display values, and any
                                            // other outcome passes through unchanged.
                                            if (string.Compare(outcome.ToLower(), CONST_NOTAPPLICABLE, StringComparison.CurrentCulture) == 0)
                                            {
                                                outcome = CONST_NOT_APPLICABLE;
                                            }
                                            else if (string.Compare(outcome.ToLower(), CONST_UNSPECIFIED, StringComparison.CurrentCulture) == 0)
                                            {
                                                outcome = CONST_ACTIVE_IN_CAMEL;
                                            }

                                            // A new object is built rather than reusing
                                            // testResultData, so LinkedWorkItemId can be set to
                                            // this suite's requirement without changing the shared
                                            // GetTestResults data.
                                            TestCaseResultInfo resultData = new TestCaseResultInfo();
                                            resultData.ConfigurationId = testResultData.ConfigurationId;
                                            resultData.ConfigurationName = testResultData.ConfigurationName;
                                            resultData.Outcome = outcome;
                                            resultData.State = testResultData.State;
                                            resultData.TestPointId = testResultData.TestPointId;
                                            resultData.TestResultId = testResultData.TestResultId;
                                            resultData.LinkedWorkItemId = testSuite.RequirementId;
                                            int val = testCaseWithResults.FindIndex(x => x.TestCaseID == point.TestCaseId);
                                            // Results are attached only to test cases registered
                                            // in the suite loop; points for any other test case
                                            // are dropped.
                                            if (val > -1)
                                            {
                                                testCaseWithResults[val].TestCaseResults.Add(resultData);
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    DebugLogger.LogDebug("Iterate for pointCollection");
                                    Helper.Log(LogLevel.Error, e);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            DebugLogger.LogDebug("Iterate for planCollection");
                            Helper.Log(LogLevel.Error, e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Helper.Log(LogLevel.Error, e);
            }
            stopWatch.Stop();
            // The counts are taken after de-duplication because the parameters were reassigned
            // above.
            DebugLogger.LogDebug(string.Format("testCaseCount: {0}, requirementSuiteIDs: {1}", testCaseIDs.Count, requirementSuiteIDs.Count));
            // The three parts are separate TimeSpan components. For example, 75.25 seconds is
            // logged as "1:15:250".
            DebugLogger.LogDebug(string.Format("Time taken to GetTestCaseResultLinkInfoFromServer is {0}:{1}:{2} min:secs:mil ", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));
            DebugLogger.LogDebug("QueryRunnerForTestManagementProject.GetTestCaseResultLinkInfoFromServer() End");
            return testCaseWithResults;
        }

        /// <summary>
        /// Returns null for a null or empty list. Otherwise it returns one entry per test case that
        /// has at least one test point in any plan, with one result row per point. Test cases
        /// without points get no entry.
        /// </summary>
        private TestCaseDetailedCollection GetTestResultsUsingTestSuites(List<int> testCaseIDs, bool fetchDetailedResult = false)
        {
            DebugLogger.LogDebug("QueryRunnerForTestManagementProject.GetTestResultsUsingTestSuites() Start");
            if (testCaseIDs == null || testCaseIDs.Count == 0)
            {
                return null;
            }
            TestCaseDetailedCollection testCaseWithResults = new TestCaseDetailedCollection();
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            try
            {

                testCaseIDs = testCaseIDs.Distinct().ToList();
                // For example, [5, 5, 7] becomes "5,7", which is reused for both the TestResult
                // and TestPoint filters.
                string tcResultQuery = string.Join(",", testCaseIDs);
                // Every plan in the project is loaded, because no suite or plan filter is known
                // here; each plan's points are then queried separately.
                ITestPlanCollection planCollection = WIProject.TestManagementProject.TestPlans.Query(string.Format("SELECT * From TestPlan"));

                ITestCaseResultCollection testCaseResultCollection = null;
                // Set only when the optional TestResult query returns at least one row. This
                // ensures the build-number lookup below never touches a null or empty collection.
                bool fetchDetailedDataWasSuccessful = false;
                if (fetchDetailedResult == true)
                {
                    // A failure here is logged, and the method continues without build numbers
                    // instead of failing.
                    try
                    {
                        Stopwatch detailedTime = new Stopwatch();
                        detailedTime.Start();
                        string query = string.Format("SELECT * From TestResult where TestCaseId In ({0})", tcResultQuery);
                        testCaseResultCollection = WIProject.TestManagementProject.TestResults.Query(query);
                        if (testCaseResultCollection != null && testCaseResultCollection.Count > 0)
                        {
                            fetchDetailedDataWasSuccessful = true;
                        }
                        detailedTime.Stop();
                        DebugLogger.LogDebug(string.Format("Time taken to fetch further deatil form TestResult is: {0}", detailedTime.Elapsed));
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError(e, "unable to fetch TestResult.");
                    }
                }

                foreach (ITestPlan plan in planCollection)
                {
                    try
                    {
                        ITestPointCollection pointCollection = plan.QueryTestPoints(string.Format("SELECT * From TestPoint where TestCaseId In ({0})", tcResultQuery));
                        foreach (ITestPoint point in pointCollection)
                        {
                            try
                            {
                                if (point != null)
                                {
                                    string outcome;
                                    // MostRecentResult is not always populated, so the outcome
                                    // stored on the point itself is used as the fallback.
                                    if (point.MostRecentResult != null)
                                    {
                                        outcome = point.MostRecentResult.Outcome.ToString();
                                    }
                                    else
                                    {
                                        outcome = point.MostRecentResultOutcome.ToString();
                                    }

                                    // The same outcome renaming is applied here as in
                                    // GetTestCaseResultLinkInfoFromServer, so both paths report
                                    // these two outcomes alike.
                                    if (string.Compare(outcome.ToLower(), CONST_NOTAPPLICABLE, StringComparison.CurrentCulture) == 0)
                                    {
                                        outcome = CONST_NOT_APPLICABLE;
                                    }
                                    else if (string.Compare(outcome.ToLower(), CONST_UNSPECIFIED, StringComparison.CurrentCulture) == 0)
                                    {
                                        outcome = CONST_ACTIVE_IN_CAMEL;
                                    }

                                    TestCaseResultInfo resultInfo = new TestCaseResultInfo();
                                    resultInfo.ConfigurationId = point.ConfigurationId;
                                    resultInfo.ConfigurationName = point.ConfigurationName;
                                    resultInfo.Outcome = outcome;
                                    // State, result ID and run ID come from the point's most
                                    // recent run. For a point that was never run, these carry
                                    // whatever defaults the point reports.
                                    resultInfo.State = point.MostRecentResultState.ToString();
                                    resultInfo.TestPointId = point.Id;
                                    resultInfo.TestResultId = point.MostRecentResultId;
                                    resultInfo.TestRunId = point.MostRecentRunId;

                                    if (fetchDetailedDataWasSuccessful)
                                    {
                                        // A TestResult row counts as a match only when its result
                                        // ID, run ID, point ID and test case ID all agree with
                                        // this point. Rows with a null Id are skipped so the
                                        // TestResultId access cannot fail.
                                        ITestCaseResult testCaseResult = testCaseResultCollection.FirstOrDefault(x => x.Id != null && x.Id.TestResultId == resultInfo.TestResultId && x.TestRunId == resultInfo.TestRunId && x.TestPointId == resultInfo.TestPointId && x.TestCaseId == point.TestCaseId);
                                        if (testCaseResult != null)
                                        {
                                            resultInfo.BuildNumber = testCaseResult.BuildNumber;
                                        }
                                    }

                                    // The first point seen for a test case creates its entry, and
                                    // later points from any plan append to that entry's list.
                                    int val = testCaseWithResults.FindIndex(x => x.TestCaseID == point.TestCaseId);
                                    if (val > -1)
                                    {
                                        testCaseWithResults[val].TestCaseResults.Add(resultInfo);
                                    }
                                    else
                                    {
                                        List<TestCaseResultInfo> tempResultInfo = new List<TestCaseResultInfo>();
                                        tempResultInfo.Add(resultInfo);
                                        // The title comes from the point's test case work item and
                                        // falls back to an empty string. Unlike the other method,
                                        // RevisionID is not set here.
                                        var testCase = point.TestCaseWorkItem;
                                        string title = string.Empty;
                                        if (testCase != null && !string.IsNullOrEmpty(testCase.Title))
                                        {
                                            title = testCase.Title;
                                        }
                                        TestCaseDetailedInfo testCaseData = new TestCaseDetailedInfo
                                        {
                                            TestCaseID = point.TestCaseId,
                                            Title = title,
                                            TestCaseResults = tempResultInfo
                                        };
                                        testCaseWithResults.Add(testCaseData);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                DebugLogger.LogDebug("Iterate for pointCollection");
                                Helper.Log(LogLevel.Error, e);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogDebug("Iterate for planCollection");
                        Helper.Log(LogLevel.Error, e);
                    }
                }
            }
            catch (Exception e)
            {
                Helper.Log(LogLevel.Error, e);
            }
            stopWatch.Stop();
            // This reports the de-duplicated count, since testCaseIDs was replaced with its
            // distinct list.
            DebugLogger.LogDebug(string.Format("testCaseCount: {0}", testCaseIDs.Count));
            DebugLogger.LogDebug(string.Format("Time taken to GetTestResultsUsingTestSuites is {0}:{1}:{2} min:secs:mil ", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));
            DebugLogger.LogDebug("QueryRunnerForTestManagementProject.GetTestResultsUsingTestSuites() End");
            return testCaseWithResults;
        }
    }
}
