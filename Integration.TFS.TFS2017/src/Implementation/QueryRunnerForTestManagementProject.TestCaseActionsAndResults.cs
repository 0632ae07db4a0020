/*
 * Converts test management data into the program's own step, result and suite entities. It turns a
 * test case's actions, including shared step references, into step lists. It fetches test results
 * for many test cases or test points through the web API in pooled tasks, returns a plan's suites
 * as a tree or a flat list, and builds detailed step collections for test case ids in parallel
 * chunks. Task results are always read in creation order, so output stays grouped in input order.
 * Most failures are logged rather than thrown, so callers may get partial lists, empty lists or
 * null.
 */
using Microsoft.TeamFoundation.TestManagement.Client;
using ITestBase = Microsoft.TeamFoundation.TestManagement.Client.ITestBase;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi;
using Microsoft.VisualStudio.Services.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Reflection;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using Integration.TFS.Utility;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Microsoft.Win32;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.Framework.Client;
using TestSuite = Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite;
using SuiteExpand = Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.SuiteExpand;
using ITestStep = Microsoft.TeamFoundation.TestManagement.Client.ITestStep;
using ISharedStep = Microsoft.TeamFoundation.TestManagement.Client.ISharedStep;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class QueryRunnerForTestManagementProject : QueryRunner
    {
        /// <summary>
        /// Class label passed to every start and end log entry in this part of the class.
        /// </summary>
        private const string ClassName = nameof(QueryRunnerForTestManagementProject);

        /// <summary>
        /// Walks testBase.Actions in order and replaces testCaseDetails.Steps with the steps built.
        /// Plain steps come from FormattedTestCaseSteps. A shared step reference becomes one step
        /// carrying the shared step's title and id, with child steps only when fetchSubSharedSteps
        /// is true. Actions of any other kind are skipped.
        /// </summary>
        private void GenerateTestCaseActions(ITestBase testBase, TestCaseDetailedInfo testCaseDetails, bool fetchSubSharedSteps = false)
        {
            DebugLogger.LogStart(ClassName, MethodBase.GetCurrentMethod().Name);

            var actionCount = testBase.Actions.Count;
            TestCasesStep testCaseStep = null;
            var tempSteps = new List<TestCasesStep>();
            for (var i1 = 0; i1 < actionCount; i1++)
            {
                // A fresh step each pass: the plain-step branch replaces it with the formatted
                // step, while the shared-step branch fills it in directly.
                testCaseStep = new TestCasesStep();
                if (testBase.Actions[i1] is ITestStep)
                {
                    testCaseStep = FormattedTestCaseSteps(testBase.Actions[i1] as ITestStep);
                    // A null from the formatter drops this action from the result.
                    if (testCaseStep != null)
                    {
                        try
                        {
                            if (testCaseStep.Attachments != null)
                            {
                                // Each step attachment URI is checked against every work item
                                // attachment. Example: a URI containing "FileID=42" and a work
                                // item attachment with Id 42 has that text rewritten to
                                // "FileNameGuid=" plus that attachment's FileGuid. Attachments
                                // whose ids do not appear leave the URI unchanged.
                                foreach (var attachment in testCaseStep.Attachments)
                                {
                                    if (testBase.WorkItem != null && testBase.WorkItem.Attachments != null)
                                    {
                                        foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment a in testBase.WorkItem.Attachments)
                                        {
                                            if (attachment.Uri != null)
                                            {
                                                attachment.Uri = new Uri(attachment.Uri.ToString().Replace("FileID=" + a.Id.ToString(), "FileNameGuid=" + a.FileGuid));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // If rewriting throws, the whole step is logged and left out of the
                            // list rather than added with half-rewritten URIs.
                            DebugLogger.LogError(ex + "QueryRunnerForTestManagementProject.FormattedTestCaseSteps()-testCaseStep");
                            continue;
                        }

                        tempSteps.Add(testCaseStep);
                    }
                }
                else if (testBase.Actions[i1] is ISharedStepReference)
                {
                    ISharedStepReference testStepReference = testBase.Actions[i1] as ISharedStepReference;
                    if (testStepReference != null)
                    {
                        try
                        {
                            // Resolves the reference to the shared step. A null result drops the
                            // action, and any exception is logged through Helper.Log and also
                            // drops it.
                            ISharedStep sharedStepInfo = testStepReference.FindSharedStep();
                            if (sharedStepInfo != null)
                            {
                                testCaseStep.Action = sharedStepInfo.Title;
                                testCaseStep.ActionInnerHtml = sharedStepInfo.Title;
                                testCaseStep.isSharedStep = true;
                                testCaseStep.SharedStepId = sharedStepInfo.Id;
                                // Child steps are expanded only on request and only when the
                                // shared step has actions; otherwise SharedSteps is left unset.
                                if (fetchSubSharedSteps && sharedStepInfo.Actions != null && sharedStepInfo.Actions.Count > 0)
                                {
                                    var childsteps = new List<TestCasesStep>();
                                    TestCasesStep childstep = null;
                                    for (var j = 0; j < sharedStepInfo.Actions.Count; j++)
                                    {
                                        // The as-cast hands the formatter null for any child
                                        // action that is not an ITestStep; a null childstep is
                                        // skipped.
                                        childstep = FormattedTestCaseSteps(sharedStepInfo.Actions[j] as ITestStep);
                                        if (childstep != null)
                                        {
                                            try
                                            {
                                                if (childstep.Attachments != null)
                                                {
                                                    foreach (var attachment in childstep.Attachments)
                                                    {
                                                        // Same URI rewrite as above, but matched against the
                                                        // shared step's own work item attachments.
                                                        if (sharedStepInfo.WorkItem != null && sharedStepInfo.WorkItem.Attachments != null)
                                                        {
                                                            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment a in sharedStepInfo.WorkItem.Attachments)
                                                            {
                                                                if (attachment.Uri != null)
                                                                {
                                                                    attachment.Uri = new Uri(attachment.Uri.ToString().Replace("FileID=" + a.Id.ToString(), "FileNameGuid=" + a.FileGuid));
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                DebugLogger.LogError(ex + "QueryRunnerForTestManagementProject.FormattedTestCaseSteps()-sharedStepInfo");
                                                // This continue skips only the failing child; the
                                                // parent shared step is still added.
                                                continue;
                                            }

                                            childsteps.Add(childstep);
                                        }
                                    }
                                    testCaseStep.SharedSteps = childsteps;
                                }
                                tempSteps.Add(testCaseStep);
                            }
                        }
                        catch (Exception ex)
                        {
                            Helper.Log(LogLevel.Error, ex);
                        }
                    }
                }
            }
            // Assigned even when empty, so earlier steps on testCaseDetails are always replaced.
            testCaseDetails.Steps = tempSteps;
            DebugLogger.LogEnd(ClassName, MethodBase.GetCurrentMethod().Name);
        }
        /// <summary>
        /// Builds one results query per id, filtered by that test case id and an empty automated
        /// test name. Results are flattened in id order, so duplicate ids produce duplicated
        /// results. Any exception is logged and the list collected so far is returned, which is
        /// empty if the wait itself failed.
        /// </summary>
        public IList<TestCaseResult> GetTestResultsByTestCaseIds(List<int> ids)
        {
            DebugLogger.LogStart(ClassName, MethodBase.GetCurrentMethod().Name);
            List<TestCaseResult> overAllResults = new List<TestCaseResult>();
            var tasks = new List<Task<TestResultsQuery>>();
            DebugLogger.LogInfo("test case count: " + ids.Count);
            Stopwatch s = new Stopwatch();
            s.Start();
            try
            {
                foreach (int id in ids)
                {
                    var query = new TestResultsQuery();
                    var filter = new ResultsFilter();
                    filter.AutomatedTestName = "";
                    filter.TestCaseId = id;
                    query.ResultsFilter = filter;
                    // Tasks are created but not started here; running them is left to
                    // CommonUtility.RunTaskPool, which is given the task list and 20.
                    Task<TestResultsQuery> task = new Task<TestResultsQuery>(() =>
                    {

                        // Blocking on Result inside the task means a failed request surfaces as an
                        // AggregateException when the task's result is read.
                        return this.WIProject.TestManagementWebApiClientBase.GetTestResultsByQueryAsync(query, this.WIProject.Id).Result;
                    });
                    tasks.Add(task);
                }
                // Blocks the caller until the pool call completes, so every task has finished
                // before collection begins.
                CommonUtility.RunTaskPool(tasks, 20).Wait();


                // Reading t.Result of a faulted task throws, which ends collection at the catch
                // below and keeps only earlier results.
                foreach (var t in tasks)
                {
                    TestResultsQuery query = t.Result;
                    var results = query.Results;
                    overAllResults.AddRange(results);
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            s.Stop();
            // Logs the component values, not totals: an elapsed time of 1 minute 5.25 seconds
            // prints "1:5:250", and hours are not shown.
            DebugLogger.LogDebug(string.Format("GetTestResultsByTestCaseIds: Time taken is : {0}:{1}:{2}", s.Elapsed.Minutes, s.Elapsed.Seconds, s.Elapsed.Milliseconds));
            DebugLogger.LogInfo("overAllResults.Count: " + overAllResults.Count);
            DebugLogger.LogEnd(ClassName, MethodBase.GetCurrentMethod().Name);
            return overAllResults;
        }

        /// <summary>
        /// Same as GetTestResultsByTestCaseIds, but each query is narrowed by the test case id
        /// together with that info's test point ids and their plan.
        /// </summary>
        public IList<TestCaseResult> GetTestResultsByTestPointMetaInfos(List<TestPointMetaInfo> infos)
        {
            // Follows the same create, pool, wait and flatten sequence as
            // GetTestResultsByTestCaseIds, with the same logging and partial-result behaviour on
            // errors.
            DebugLogger.LogStart(ClassName, MethodBase.GetCurrentMethod().Name);
            List<TestCaseResult> overAllResults = new List<TestCaseResult>();
            var tasks = new List<Task<TestResultsQuery>>();
            DebugLogger.LogInfo("infos.Count: " + infos.Count);
            Stopwatch s = new Stopwatch();
            s.Start();
            try
            {
                foreach (TestPointMetaInfo info in infos)
                {
                    var query = new TestResultsQuery();
                    var filter = new ResultsFilter();
                    filter.AutomatedTestName = "";
                    filter.TestCaseId = info.TestCaseId;
                    // Point ids are passed through unchanged from the info.
                    filter.TestPointIds = info.PointIds;
                    // The test plan id is the plan the points come from.
                    filter.TestPlanId = info.PlanId;
                    // An empty results context is attached to each filter.
                    filter.TestResultsContext = new TestResultsContext();
                    query.ResultsFilter = filter;
                    Task<TestResultsQuery> task = new Task<TestResultsQuery>(() =>
                    {

                        return this.WIProject.TestManagementWebApiClientBase.GetTestResultsByQueryAsync(query, this.WIProject.Id).Result;
                    });
                    // As above, the task is not started here; RunTaskPool receives these tasks.
                    tasks.Add(task);
                }
                CommonUtility.RunTaskPool(tasks, 20).Wait();


                // Results are appended in the order of infos.
                foreach (var t in tasks)
                {
                    TestResultsQuery query = t.Result;
                    var results = query.Results;
                    overAllResults.AddRange(results);
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            s.Stop();
            // Same component-based time format as above.
            DebugLogger.LogDebug(string.Format("GetTestResultsByTestPointMetaInfos: Time taken is : {0}:{1}:{2}", s.Elapsed.Minutes, s.Elapsed.Seconds, s.Elapsed.Milliseconds));
            DebugLogger.LogInfo("overAllResults.Count: " + overAllResults.Count);
            DebugLogger.LogEnd(ClassName, MethodBase.GetCurrentMethod().Name);
            return overAllResults;
        }

        /// <summary>
        /// Requests the plan's suites with SuiteExpand.Children and blocks on the result. When
        /// asTreeView is false the tree is flattened. If the request throws, the error is logged
        /// and null is returned.
        /// </summary>
        public List<TestSuite> GetSuitesAsTreeViewByPlanId(int planId, bool asTreeView = true)
        {
            List<TestSuite> suites = null;
            try
            {
                suites =  this.WIProject.TestManagementWebApiPlanClient.GetTestSuitesForPlanAsync(this.WIProject.Id, planId, SuiteExpand.Children, null, true).Result;
                if (!asTreeView)
                {
                    suites = GetSuitesAsFlatList(suites);
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            return suites;
        }

        /// <summary>
        /// Depth-first, parent before its children. Example: suite A with child B (which has child
        /// C) and child D yields A, B, C, D. A null input gives an empty list.
        /// </summary>
        private List<TestSuite> GetSuitesAsFlatList(List<TestSuite> suites)
        {
            List<TestSuite> flatList = new List<TestSuite>();
            if (suites != null)
            {
                foreach (TestSuite suite in suites)
                {
                    flatList.Add(suite);
                    if (suite.Children != null && suite.Children.Count > 0)
                    {
                        flatList.AddRange(GetSuitesAsFlatList(suite.Children));
                    }
                }
            }
            return flatList;
        }

        /// <summary>
        /// Returns null when the query finds no test cases; otherwise returns a collection that may
        /// be empty. Test cases are split into chunks that are formatted in parallel, then each
        /// detailed entry receives the parameter values of its matching test case.
        /// </summary>
        private TestCaseDetailedCollection GetTestSteps(List<int> testCaseIds, bool fetchSubSharedSteps)
        {
            DebugLogger.LogStart(ClassName, MethodBase.GetCurrentMethod().Name);
            var testCases = RunTestCaseStepsQuery(testCaseIds);

            if (testCases == null || testCases.Count == 0)
            {
                DebugLogger.LogEnd(ClassName, MethodBase.GetCurrentMethod().Name);
                return null;
            }
            var breakdown = new List<List<ITestCase>>();
            var count = testCases.Count;
            Stopwatch s = new Stopwatch();
            s.Start();

            // The loop relies on a positive chunk size, since offset advances by it. Example: 45
            // test cases with a chunk size of 20 give the ranges 0–19, 20–39 and 40–44, where the
            // last range holds Math.Min(20, 5) = 5 items.
            var chunkSize = CalculateChunkSize(count, 20);
            for (var offset = 0; offset < count; offset += chunkSize)
                breakdown.Add(testCases.GetRange(offset, Math.Min(chunkSize, count - offset)));
            var tasks = new List<Task<TestCaseDetailedCollection>>();

            foreach (var wiChunks in breakdown)
            {
                Task<TestCaseDetailedCollection> task = new Task<TestCaseDetailedCollection>(() =>
                {
                    var allTestSteps = FormattedTestCaseSteps(wiChunks, fetchSubSharedSteps);
                    return allTestSteps;
                });
                // Unlike the result queries above, these tasks start immediately on the default
                // scheduler.
                task.Start();
                tasks.Add(task);
            }
            var totalTestSteps = new TestCaseDetailedCollection();
            foreach (var task in tasks)
            {
                // Blocks on each chunk in order. There is no catch in this method, so an exception
                // in any chunk escapes to the caller wrapped in an AggregateException.
                var testStepInfo = task.Result;
                if (testStepInfo != null && testStepInfo.Count > 0)
                {

                    lock (totalTestSteps)
                    {
                        totalTestSteps.AddRange(testStepInfo);
                    }
                }
            }


            if (totalTestSteps.Count > 0)
            {
                foreach (var testCaseDetailedInfo in totalTestSteps)
                {
                    // Matches by id and takes the first hit. With no match, null is passed on for
                    // all three arguments.
                    var testCaseFromQuery = testCases.Find(tc => tc.Id == testCaseDetailedInfo.TestCaseID);
                    // The as-casts yield null when the test case does not implement ITestCase2 or
                    // ITestCase3, so the parameter helper receives only the interfaces that are
                    // available.
                    var testCase2FromQuery = testCaseFromQuery as ITestCase2;
                    var testCase3FromQuery = testCaseFromQuery as ITestCase3;
                    var testParams = GetTestParametersFromTestCase(testCaseFromQuery, testCase2FromQuery,
                        testCase3FromQuery);
                    testCaseDetailedInfo.ParameterValues = testParams;
                }
            }
            s.Stop();
            // Logs the full elapsed TimeSpan, unlike the component format used by the result
            // methods.
            DebugLogger.LogDebug(string.Format("GetTestSteps: Time taken is {0}", s.Elapsed));
            DebugLogger.LogEnd(ClassName, MethodBase.GetCurrentMethod().Name);
            return totalTestSteps;
        }
    }
}
