/*
 * Turns test management data into the program's own test case models: test results per test point,
 * and formatted steps with parameter values. Results come from one of four paths. One is a
 * TestResult query mapped row by row. One is a list of Web API TestCaseResult objects. One is a
 * hand-off to GetTestPointsAndUpdateModel. The last runs
 * RunTestResultQueryFromWebApiUsingTestSuite in parallel over chunks of ids. Steps come from a
 * found test base passed through FormattedTestCaseSteps, whose list overloads serve test cases and
 * shared steps. Most methods catch and log exceptions and return null or partial collections
 * rather than throwing.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Integration.TFS;
using Microsoft.TeamFoundation.TestManagement.Client;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.TestCases;
using TestCaseResult = Microsoft.TeamFoundation.TestManagement.WebApi.TestCaseResult;
using TestOutcome = Microsoft.TeamFoundation.TestManagement.WebApi.TestOutcome;

#endregion

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class QueryRunnerForTestManagementProject : QueryRunner
    {
        #region Private Methods

        #region GetTestResults

        /// <summary>
        /// Returns null for a null or empty id list, and also when the query finds no rows.
        /// Otherwise it returns one entry per distinct id, even if that entry has no results. For
        /// ids [5, 5], the second 5 is skipped by the existence check below.
        /// </summary>
        private TestCaseDetailedCollection GetTestResults(List<int> testCaseIds)
        {
            DebugLogger.LogStart("QueryRunnerForTestManagementProject", "GetTestResults");

            if (testCaseIds == null || testCaseIds.Count == 0)
            {
                DebugLogger.LogEnd("QueryRunnerForTestManagementProject", "GetTestResults");
                return null;
            }

            // Left null on purpose, so a query with no rows returns null rather than an empty
            // collection.
            TestCaseDetailedCollection testCaseDetailedCol = null;

            ITestCaseResultCollection tfsTestResults = RunTestCaseResultQuery(testCaseIds);
            if (tfsTestResults == null || tfsTestResults.Count == 0)
            {
                DebugLogger.LogEnd("QueryRunnerForTestManagementProject", "GetTestResults");
                return testCaseDetailedCol;
            }

            Stopwatch st = new Stopwatch();
            st.Start();

            TestCaseDetailedInfo testCaseDetailed = null;
            testCaseDetailedCol = new TestCaseDetailedCollection();

            int testCaseCount = testCaseIds.Count;

            for (int testCaseIndex = 0; testCaseIndex < testCaseCount; testCaseIndex++)
            {
                int testCaseID = testCaseIds[testCaseIndex];
                try
                {
                    // Keeps one row per test point. GroupBy keeps source order within each group,
                    // and the query sorts rows by TestRunId descending. So the row kept is the
                    // first one for that point in run-descending order.
                    List<ITestCaseResult> tfsTestResult =
                            tfsTestResults.Where(x => x.TestCaseId == testCaseID).GroupBy(x => x.TestPointId)
                                .Select(x => x.FirstOrDefault()).ToList();

                    // Id lists with repeats would otherwise add the same test case twice.
                    bool testCaseDataExist = testCaseDetailedCol.Exists(x => x.TestCaseID == testCaseID);
                    if (testCaseDataExist)
                    {
                        continue;
                    }

                    int testCaseResultCount = tfsTestResult.Count();

                    testCaseDetailed = new TestCaseDetailedInfo();
                    testCaseDetailed.TestCaseID = testCaseID;
                    testCaseDetailed.TestCaseResults = new List<TestCaseResultInfo>();

                    TestCaseResultInfo testCaseStepInfo = null;
                    ITestCaseResult tfsTestCaseResult = null;
                    for (int index = 0; index < testCaseResultCount; index++)
                    {
                        tfsTestCaseResult = tfsTestResult[index];

                        if (tfsTestCaseResult == null)
                            continue;

                        // The mapper returns null if reading the TFS result throws, and the next
                        // check drops that case.
                        testCaseStepInfo = FormattedTestCaseResultInfo(tfsTestCaseResult);

                        // Results without a positive test point id are left out. The test case
                        // entry is still added, even if its result list ends up empty.
                        if (testCaseStepInfo == null || testCaseStepInfo.TestPointId <= 0) continue;

                        testCaseDetailed.TestCaseResults.Add(testCaseStepInfo);
                    }

                    testCaseDetailedCol.Add(testCaseDetailed);
                }
                catch (Exception exp)
                {
                    // A failure for one test case is logged at debug level and the loop moves on.
                    // The half-built entry for that id is not added.
                    Helper.Log(LogLevel.Debug, exp);
                }
            }

            DebugLogger.LogEnd("QueryRunnerForTestManagementProject", "GetTestResults");
            return testCaseDetailedCol;
        }

        /// <summary>
        /// Passes its work to GetTestPointsAndUpdateModel. The two empty containers are passed by
        /// ref, so the callee may fill them, but this method discards whatever they hold
        /// afterwards. Its own start and end logs both fire before that call runs.
        /// </summary>
        private TestCaseDetailedCollection GetTestResultFromWebAPI(List<int> testCaseIDs, bool fetchDetailedResult)
        {
            DebugLogger.LogStart("QueryRunnerForTestManagementProject", "GetTestResultFromWebAPI");

            DebugLogger.LogDebug("testCaseIDs.Count: " + testCaseIDs.Count);

            List<int> workItemIds = new List<int>();

            IDictionary<int, int> testCaseSuite = new Dictionary<int, int>();

            DebugLogger.LogEnd("QueryRunnerForTestManagementProject", "GetTestResultFromWebAPI");
            return GetTestPointsAndUpdateModel(testCaseIDs, ref testCaseSuite, ref workItemIds, true,
                fetchDetailedResult);
        }

        /// <summary>
        /// Builds results from Web API TestCaseResult objects fetched in one call for all ids. The
        /// finally block adds an entry for every id in the input, duplicates included, even when an
        /// inner error hits. If the fetch itself throws, the outer catch logs it and an empty
        /// collection is returned.
        /// </summary>
        private TestCaseDetailedCollection GetTestResultFromTestResultTableModel(List<int> testCaseIDs)
        {
            DebugLogger.LogInfo("QueryRunnerForTestManagementProject.GetTestResultModel() Start");

            List<TestCaseResult> testResultCol = new List<TestCaseResult>();

            TestCaseDetailedCollection testCaseDetailedCol = new TestCaseDetailedCollection();

            List<TestCaseResultInfo> testCaseResultsCol = null;

            try
            {
                testResultCol.AddRange(GetTestResultsByTestCaseIds(testCaseIDs));
                int totalTestCaseCount = testCaseIDs.Count();
                for (int i = 0; i < totalTestCaseCount; i++)
                {
                    int testCaseID = testCaseIDs[i];
                    string idStr = testCaseID.ToString();

                    List<string> resultCol = new List<string>();

                    int testPointId = -1, testResultId = -1, testRunId = -1,
                        configurationId = -1;
                    string outCome = string.Empty, testCaseName = string.Empty, configurationName = string.Empty,
                        buildNumber = string.Empty;

                    try
                    {
                        // The Web API gives ids as strings, so the test case id is compared as
                        // text. Rows missing a test case or test point are dropped. The rest are
                        // grouped by test point, keeping the first row of each group.
                        List<TestCaseResult> testResultTemp =
                                testResultCol.Where(
                                    x => x.TestCase != null && x.TestCase.Id != null && x.TestCase.Id == idStr &&
                                        x.TestPoint != null && x.TestPoint.Id != null)
                                    .GroupBy(x => x.TestPoint.Id).Select(x => x.FirstOrDefault()).ToList();

                        int testResultCount = testResultTemp.Count;

                        TestCaseResult testResultObj = null;

                        // A fresh list per test case. The finally block below attaches it to this
                        // test case's entry.
                        testCaseResultsCol = new List<TestCaseResultInfo>();

                        for (int recordIndex = 0; recordIndex < testResultCount; recordIndex++)
                        {
                            try
                            {
                                // A failure on one row is caught by the inner handler, so only
                                // that row is lost.
                                testResultObj = testResultTemp[recordIndex];

                                if (testResultObj == null) continue;

                                testCaseName = testResultObj.TestCaseTitle;

                                outCome = testResultObj.Outcome;

                                testResultId = testResultObj.Id;

                                // String ids go through Convert.ToInt32, and a missing reference
                                // becomes -1. Text that is not a number throws and drops this row
                                // through the inner catch.
                                testRunId = (testResultObj.TestRun == null
                                    ? -1
                                    : Convert.ToInt32(testResultObj.TestRun.Id));
                                buildNumber = testResultObj.Build == null ? string.Empty : testResultObj.Build.Id;

                                testPointId = (testResultObj.TestPoint == null
                                    ? -1
                                    : (Convert.ToInt32(testResultObj.TestPoint.Id)));

                                configurationId = (testResultObj.Configuration == null
                                    ? -1
                                    : Convert.ToInt32(testResultObj.Configuration.Id));

                                configurationName = (testResultObj.Configuration == null
                                    ? string.Empty
                                    : testResultObj.Configuration.Name);

                                // Only the Unspecified outcome is renamed, to
                                // CONST_ACTIVE_IN_CAMEL, so that not-yet-run points read as
                                // active. Other outcomes pass through unchanged, and a null or
                                // empty outcome is left as it is.
                                if (!string.IsNullOrEmpty(outCome))
                                {
                                    if (TestOutcome.Unspecified.ToString() == outCome)
                                    {
                                        outCome = CONST_ACTIVE_IN_CAMEL;
                                    }
                                }

                                resultCol.Add(string.Format("{0}:{1}", outCome,
                                    testResultObj.Configuration.Name));

                                testCaseResultsCol.Add(new TestCaseResultInfo
                                {
                                    BuildNumber = buildNumber,
                                    ConfigurationId = configurationId,
                                    ConfigurationName = configurationName,
                                    Outcome = outCome,
                                    State = testResultObj.State,
                                    TestPointId = testPointId,
                                    TestResultId = testResultId,
                                    TestRunId = testRunId
                                });
                            }
                            catch (Exception exception)
                            {
                                DebugLogger.LogError(exception);
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        DebugLogger.LogError(exp);
                        continue;
                    }
                    finally
                    {
                        // Runs even after the catch above uses continue, so each input id still
                        // yields an entry. Title is the last row's TestCaseTitle, or empty when no
                        // row matched.
                        testCaseDetailedCol.Add(new TestCaseDetailedInfo
                        {
                            TestCaseID = testCaseID,
                            Title = testCaseName,
                            TestCaseResults = testCaseResultsCol
                        });
                    }
                }
            }
            catch (Exception exp)
            {
                DebugLogger.LogError(exp);
            }

            DebugLogger.LogInfo("QueryRunnerForTestManagementProject.GetTestResultModel() End");
            return testCaseDetailedCol;
        }

        /// <summary>
        /// Returns null for a null or empty list. Sort works in place, so the caller's list ends up
        /// sorted. Distinct then builds a new list, so duplicates are removed only inside this
        /// method.
        /// </summary>
        private async Task<TestCaseDetailedCollection> GetTestResultFromWebApiUsingTestSuite(List<int> testCaseIds)
        {
            DebugLogger.LogInfo("QueryRunnerForTestManagementProject.GetTestResultFromWebApiUsingTestSuite() Start");
            if (testCaseIds == null || testCaseIds.Count == 0)
            {
                return null;
            }
            var testCaseDetailedCol = new TestCaseDetailedCollection();

            Stopwatch st = new Stopwatch();
            st.Start();

            var testChaseIdChunks = new List<List<int>>();

            testCaseIds.Sort();

            testCaseIds = testCaseIds.Distinct().ToList();

            int testCaseIdsCount = testCaseIds.Count;

            // The loop below needs a positive chunk size to move forward. For example, if the size
            // came back as 30 for 70 ids, the ranges would start at 0, 30 and 60. The last range
            // takes Math.Min(30, 70 - 60) = 10 ids.
            int chunkSize = CalculateChunkSize(testCaseIdsCount, 30);

            for (int i = 0; i < testCaseIdsCount; i += chunkSize)
                testChaseIdChunks.Add(testCaseIds.GetRange(i, Math.Min(chunkSize, testCaseIdsCount - i)));

            var tasks = new List<Task<TestCaseDetailedCollection>>();

            foreach (List<int> testChaseIdChunck in testChaseIdChunks)
            {
                // Each chunk gets its own task, started right away, so all chunk queries run at
                // the same time.
                Task<TestCaseDetailedCollection> task = new Task<TestCaseDetailedCollection>(() =>
                {
                    var partialTestCases =
                            RunTestResultQueryFromWebApiUsingTestSuite(testChaseIdChunck);
                    return partialTestCases;
                });
                task.Start();
                tasks.Add(task);
            }

            // Tasks are awaited in creation order, so results are appended chunk by chunk in
            // sorted id order. A faulted task rethrows here and ends the whole method. Chunks that
            // return null or empty add nothing.
            foreach (var task in tasks)
            {
                var testCases = await task;
                if (testCases != null && testCases.Count > 0)
                {
                    testCaseDetailedCol.AddRange(testCases);
                }
            }
            st.Stop();
            Helper.Log(LogLevel.Debug,
                $"Time taken to GetTestResultFromWebApiUsingTestSuite is {st.Elapsed.Minutes}:{st.Elapsed.Seconds}:{st.Elapsed.Milliseconds} min:secs:mil ");
            DebugLogger.LogInfo("QueryRunnerForTestManagementProject.GetTestResultFromWebApiUsingTestSuite() End");
            return testCaseDetailedCol;
        }

        #endregion

        #region GetTestSteps

        /// <summary>
        /// Returns null for ids of zero or below, and also when the lookup or formatting throws,
        /// which gets logged. A revision above -1 fetches that revision. The default -1 fetches the
        /// current one. The revision is passed on so the result records which one was read.
        /// </summary>
        private TestCaseDetailedInfo GetTestSteps(int testCaseID, int revisionID = -1)
        {
            DebugLogger.LogDebug("QueryRunner.GetTestSteps: Start");

            if (testCaseID <= 0)
            {
                DebugLogger.LogDebug("QueryRunner.GetTestSteps: End");
                return null;
            }

            TestCaseDetailedInfo testCaseDetailed = null;

            try
            {
                ITestBase testBaseObj = null;

                if (revisionID > -1)
                {
                    testBaseObj = WIProject.TestManagementProject.TestCases.Find(testCaseID, revisionID);
                }
                else
                {
                    testBaseObj = WIProject.TestManagementProject.TestCases.Find(testCaseID);
                }

                testCaseDetailed = FormattedTestCaseSteps(testBaseObj, revisionID);
            }
            catch (Exception exp)
            {
                DebugLogger.LogError(exp, "QueryRunner.GetTestSteps");
            }

            DebugLogger.LogDebug("QueryRunner.GetTestSteps: End");
            return testCaseDetailed;
        }

        /// <summary>
        /// Formats each test case at its current revision (-1). Test cases with no steps come back
        /// null and are skipped, so the result can be shorter than the input. A null or empty input
        /// returns null.
        /// </summary>
        private TestCaseDetailedCollection FormattedTestCaseSteps(List<ITestCase> testCaseCol,
            bool fetchSubSharedSteps = false)
        {
            if (testCaseCol == null || testCaseCol.Count == 0)
            {
                return null;
            }

            TestCaseDetailedCollection testSuiteCol = new TestCaseDetailedCollection();
            TestCaseDetailedInfo testCaseDetailedInfo = null;

            for (int index = 0; index < testCaseCol.Count; index++)
            {
                testCaseDetailedInfo = FormattedTestCaseSteps(testCaseCol[index], -1, fetchSubSharedSteps);

                if (testCaseDetailedInfo != null)
                {
                    testSuiteCol.Add(testCaseDetailedInfo);
                }
            }
            return testSuiteCol;
        }

        /// <summary>
        /// Returns null when there is no test base or it has no actions. If reading the actions
        /// throws, it returns a placeholder instead: one step holding a red HTML error message.
        /// That way the failure shows up in the output rather than the test case quietly vanishing.
        /// </summary>
        private TestCaseDetailedInfo FormattedTestCaseSteps(ITestBase testBase, int revisionID = -1,
            bool fetchSubSharedSteps = false)
        {
            #region Check Test Case Steps

            try
            {
                if (testBase == null || testBase.Actions == null || testBase.Actions.Count == 0)
                {
                    return null;
                }
            }
            catch
            {
                TestCaseDetailedInfo testCaseDetailed = new TestCaseDetailedInfo
                {
                    TestCaseID = testBase.Id,
                    RevisionID = revisionID,
                    Steps = new List<TestCasesStep>
                    {
                        new TestCasesStep
                        {
                            Action =
                                "<p><font color=\"red\">An exception is thrown from TFS i.e. unable to get test case steps</font></p>",
                            ActionInnerHtml =
                                "<p><font color=\"red\">An exception is thrown from TFS i.e. unable to get test case steps</font></p>"
                        }
                    }
                };
                return testCaseDetailed;
            }

            #endregion

            // Created only after the check above passes, so testBase is known to be non-null from
            // here on.
            TestCaseDetailedInfo testCaseDetailedInfo = new TestCaseDetailedInfo
            {
                TestCaseID = testBase.Id,
                RevisionID = revisionID
            };

            #region Test Case Action -- Steps

            // The entry is passed in for GenerateTestCaseActions to fill with steps.
            // fetchSubSharedSteps is handed on unchanged.
            GenerateTestCaseActions(testBase, testCaseDetailedInfo, fetchSubSharedSteps);

            #endregion

            #region Get Test Case Parameter Value

            try
            {
                TestCaseDetailedCollection detailedCol = new TestCaseDetailedCollection();
                // Each as-cast yields null when the test base does not implement that interface,
                // for example when it is a shared step. All three go to
                // GetTestParametersFromTestCase as they are.
                ITestCase testCaseObj = testBase as ITestCase;
                ITestCase2 testCase2 = testBase as ITestCase2;
                ITestCase3 testCase3 = testBase as ITestCase3;
                TestCaseParameterValues paramValueCol = GetTestParametersFromTestCase(testCaseObj, testCase2, testCase3);

                detailedCol.Add(new TestCaseDetailedInfo
                {
                    ParameterValues = paramValueCol,
                    TestCaseID = testBase.Id
                });

                testCaseDetailedInfo.ParameterValues = paramValueCol;
            }
            catch (Exception exp)
            {
                // If reading parameters fails, the error is logged and the entry is still
                // returned, with steps but without parameter values.
                DebugLogger.LogError(exp + "QueryRunnerForTestManagementProject.FormattedTestCaseSteps()"
                                           + "-testCaseParameter");
            }

            #endregion

            return testCaseDetailedInfo;
        }

        /// <summary>
        /// Formats shared steps at revision -1, always with fetchSubSharedSteps false. Shared steps
        /// without actions are skipped. A null or empty input returns null.
        /// </summary>
        private TestCaseDetailedCollection FormattedSharedSteps(List<ISharedStep> sharedStepCol)
        {
            if (sharedStepCol == null || sharedStepCol.Count == 0)
            {
                return null;
            }

            TestCaseDetailedCollection testSuiteCol = new TestCaseDetailedCollection();
            TestCaseDetailedInfo testCaseDetailedInfo = null;

            for (int index = 0; index < sharedStepCol.Count; index++)
            {
                testCaseDetailedInfo = FormattedTestCaseSteps(sharedStepCol[index], -1, false);

                if (testCaseDetailedInfo != null)
                {
                    testSuiteCol.Add(testCaseDetailedInfo);
                }
            }
            return testSuiteCol;
        }

        /// <summary>
        /// Returns null only for a null step. If reading a field throws, the error is logged and a
        /// partly filled step is returned, not null.
        /// </summary>
        private TestCasesStep FormattedTestCaseSteps(ITestStep testStep)
        {
            if (testStep == null)
            {
                return null;
            }

            TestCasesStep testCasesSteps = new TestCasesStep();

            try
            {
                #region Steps

                // Each text is stored twice: once as plain text through ToPlainText, and once as
                // the raw string from the explicit cast, which keeps the markup for the inner-HTML
                // fields.
                testCasesSteps.Action = testStep.Title.ToPlainText();
                testCasesSteps.ActionInnerHtml = (string)testStep.Title;

                testCasesSteps.ExpectedResult = testStep.ExpectedResult.ToPlainText();
                testCasesSteps.ExpectedResultInnerHtml = (string)testStep.ExpectedResult;

                #endregion

                #region Attachments

                // Attachments stays unset when the step has none, rather than being an empty list.
                if (testStep.Attachments != null && testStep.Attachments.Count > 0)
                {
                    List<AttachmentInfo> attachments = new List<AttachmentInfo>();
                    for (int index = 0; index < testStep.Attachments.Count; index++)
                    {
                        attachments.Add(new AttachmentInfo
                        {
                            FileName = testStep.Attachments[index].Name,
                            Uri = testStep.Attachments[index].Uri,
                            FileType = testStep.Attachments[index].AttachmentType
                        });
                    }

                    testCasesSteps.Attachments = attachments;
                }

                #endregion
            }
            catch (Exception exp)
            {
                DebugLogger.LogError(exp, "FormatedTestCaseStep");
            }

            return testCasesSteps;
        }

        /// <summary>
        /// Maps one TFS result to the program's model, turning Outcome and State enums into their
        /// names. linkedWIID defaults to -1 when no linked work item is given. If a read throws, it
        /// logs at debug level and returns null, which GetTestResults treats as a row to skip.
        /// </summary>
        private TestCaseResultInfo FormattedTestCaseResultInfo(ITestCaseResult tfsTestResult, int linkedWIID = -1)
        {
            if (tfsTestResult == null)
            {
                return null;
            }

            TestCaseResultInfo testCaseResultCol = null;

            try
            {
                testCaseResultCol = new TestCaseResultInfo
                {
                    TestPointId = tfsTestResult.TestPointId,
                    TestRunId = tfsTestResult.TestRunId,
                    Outcome = tfsTestResult.Outcome.ToString(),
                    State = tfsTestResult.State.ToString(),
                    ConfigurationName = tfsTestResult.TestConfigurationName,
                    BuildNumber = tfsTestResult.BuildNumber,
                    ConfigurationId = tfsTestResult.TestConfigurationId,
                    IsFinished = tfsTestResult.IsFinished,
                    TestResultId = tfsTestResult.TestResultId,
                    LinkedWorkItemId = linkedWIID
                };
            }
            catch (Exception exp)
            {
                Helper.Log(LogLevel.Debug, exp);
            }

            return testCaseResultCol;
        }

        /// <summary>
        /// Returns null for a null or empty list, and also when the query throws, which is logged
        /// at debug level. Ids are de-duplicated and joined with commas for the IN clause. For
        /// example, [3, 7, 3] becomes "3,7".
        /// </summary>
        private ITestCaseResultCollection RunTestCaseResultQuery(List<int> testCaseIds)
        {
            DebugLogger.LogStart("QueryRunnerForTestManagementProject", "RunTestCaseResultQuery");

            if (testCaseIds == null || testCaseIds.Count == 0)
            {
                DebugLogger.LogEnd("QueryRunnerForTestManagementProject", "RunTestCaseResultQuery");
                return null;
            }

            testCaseIds = testCaseIds.Distinct().ToList();

            string testCaseIdsStr = string.Join(",", testCaseIds);

            ITestCaseResultCollection result = null;

            Stopwatch st = new Stopwatch();
            st.Start();

            try
            {
                // Groups by TestPointId and sorts by TestRunId, then TestPointId, both descending.
                // GetTestResults depends on this order when it takes the first row per test point.
                string commandStr = String.Format(@"SELECT * FROM TestResult where TestCaseId IN ({0}) " +
                                                  @"GROUP BY [TestPointId] ORDER BY [TestRunId] desc,[TestPointId] desc ",
                    testCaseIdsStr);

                // The elapsed time is logged below whether the query succeeds or fails.
                result = WIProject.TestManagementProject.TestResults.Query(commandStr);
            }
            catch (Exception exp)
            {
                Helper.Log(LogLevel.Debug, exp);
            }

            st.Stop();

            DebugLogger.LogDebug(string.Format("RunTestCaseResultQuery: Time taken is : {0}", st.Elapsed));

            DebugLogger.LogEnd("QueryRunnerForTestManagementProject", "RunTestCaseResultQuery");
            return result;
        }

        /// <summary>
        /// Fetches test case work items by id, sorted by id in descending order. Unlike the result
        /// query, ids are not de-duplicated here.
        /// </summary>
        private List<ITestCase> RunTestCaseStepsQuery(List<int> testCaseIds)
        {
            DebugLogger.LogStart("QueryRunnerForTestManagementProject", "RunTestCaseStepsQuery");

            if (testCaseIds == null || testCaseIds.Count == 0)
            {
                DebugLogger.LogEnd("QueryRunnerForTestManagementProject", "RunTestCaseStepsQuery");
                return null;
            }

            string testCaseIdsStr = string.Join(",", testCaseIds);

            List<ITestCase> result = null;

            Stopwatch st = new Stopwatch();
            st.Start();

            try
            {
                string commandStr = String.Format(@"SELECT * FROM workitem where Id IN ({0}) ORDER BY [Id] desc",
                    testCaseIdsStr);

                // ToList runs the query here, inside the try, so any failure during it is logged
                // and null is returned.
                result = WIProject.TestManagementProject.TestCases.Query(commandStr).ToList();
            }
            catch (Exception exp)
            {
                Helper.Log(LogLevel.Debug, exp);
            }

            st.Stop();

            DebugLogger.LogDebug(string.Format("RunTestCaseStepsQuery: Time taken is : {0}", st.Elapsed));

            DebugLogger.LogEnd("QueryRunnerForTestManagementProject", "RunTestCaseStepsQuery");
            return result;
        }

        #endregion

        #endregion
    }
}
