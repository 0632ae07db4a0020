/*
 * Reads and copies test-management data for the project in WIProject, using its
 * TestManagementWebApiClient and TestManagementWebApiPlanClient. The data covers test cases per
 * plan/suite pair, plans, suites, suite entries, results, runs and run attachments. Every service
 * call blocks on .Result. The batch methods build one unstarted Task per input id, pass the list
 * with the value 20 to CommonUtility.RunTaskPool, wait on it, and then read each task's Result in
 * input order, so outputs line up with inputs by index. Most failures are logged through
 * DebugLogger and swallowed, so callers may get partial lists, null, or an OperationResult whose
 * status comes from exception messages.
 */
using Integration.TFS.Utility;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi;
using Microsoft.VisualStudio.Services.WebApi;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Integration.TFS.TFS2017.Implementation
{
    partial class QueryRunnerForTestManagementProject : QueryRunner
    {
        /// <summary>
        /// For each (plan id, suite id) pair, collects the numeric work item ids of the suite's
        /// test cases into one TestCaseMetaInfo, and also gathers the distinct union of all ids. A
        /// pair whose request or id conversion fails is logged and gets no entry. If anything
        /// outside the per-pair handling throws, the object is returned as constructed, without
        /// AllTestCaseIds or MetaInfos assigned.
        /// </summary>
        public TestCaseMetaInformation GetTestCaseMetaInformationByPlanSuiteId(List<KeyValuePair<int, int>> pairs)
        {
            DebugLogger.LogStart("QueryRunnerForTestManagementProject", "GetTestCasesByPlanSuiteId");

            RnD();
            // Start time in ticks; the difference taken after the work is turned into minutes and
            // seconds for the timing log.
            long ticks = DateTime.Now.Ticks;

            DebugLogger.LogInfo("pairs: " + pairs.Count);

            var reqInfos = new List<Tuple<int, int, List<int>>>();

            TestCaseMetaInformation testCaseMetaInformation = new TestCaseMetaInformation();
            List<TestCaseMetaInfo> testCaseInfos = new List<TestCaseMetaInfo>();
            List<int> allTestCaseIds = new List<int>();

            try
            {
                List<Task<List<SuiteTestCase>>> tasks = new List<Task<List<SuiteTestCase>>>();
                // The foreach variable is scoped to each iteration, so every lambda captures its
                // own pair. One task is added per pair, which keeps tasks[i] matched to pairs[i]
                // in the reading loop below.
                foreach (var pair in pairs)
                {
                    try
                    {
                        // The task is created unstarted, and RunTaskPool is what gets it running.
                        // Reading Result on a task that never started would block.
                        var task = new Task<List<SuiteTestCase>>(() =>
                        {
                            var q = WIProject.TestManagementWebApiClient.GetTestCasesAsync(WIProject.Id, pair.Key, pair.Value).Result;
                            return q;
                        });
                        tasks.Add(task);
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError(e);
                    }
                }

                // If this wait throws, control jumps to the outer catch and no pair results are
                // collected at all.
                CommonUtility.RunTaskPool(tasks, 20).Wait();

                // Index into pairs that advances in step with tasks, including when a task's
                // result throws, so later pairs keep their correct plan and suite ids.
                int i = 0;
                foreach (var task in tasks)
                {
                    try
                    {
                        // Reading Result of a faulted task throws here. The catch below then drops
                        // only this pair, and the other pairs are still reported.
                        List<SuiteTestCase> taskResults = task.Result;
                        List<int> ids1 = new List<int>();
                        foreach (var testCase in taskResults)
                        {
                            // Suite entries without a work item or with an empty id are skipped. A
                            // non-numeric id makes Convert.ToInt32 throw, which drops the whole
                            // pair.
                            if (testCase.Workitem != null && !string.IsNullOrEmpty(testCase.Workitem.Id))
                            {
                                ids1.Add(Convert.ToInt32(testCase.Workitem.Id));
                            }
                        }
                        TestCaseMetaInfo testCaseInfo = new TestCaseMetaInfo();
                        testCaseInfo.PlanId = pairs[i].Key;
                        testCaseInfo.SuiteId = pairs[i].Value;
                        testCaseInfo.TestCaseIds = ids1;
                        allTestCaseIds.AddRange(ids1);
                        testCaseInfos.Add(testCaseInfo);
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError(e);
                    }
                    i++;
                }

                // Removes repeats across suites. If suite A holds [1, 2] and suite B holds [2, 3],
                // AllTestCaseIds becomes [1, 2, 3], while each TestCaseMetaInfo keeps its own full
                // list.
                allTestCaseIds = allTestCaseIds.Distinct().ToList();

                DebugLogger.LogInfo("allTestCaseIds: " + allTestCaseIds.Count);

                testCaseMetaInformation.AllTestCaseIds = allTestCaseIds;
                testCaseMetaInformation.MetaInfos = testCaseInfos;
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            ticks = DateTime.Now.Ticks - ticks;
            // Building a DateTime from the elapsed ticks lets Minute and Second read the elapsed
            // minutes and seconds.
            DateTime dt = new DateTime(ticks);

            DebugLogger.LogInfo("test case infos: " + reqInfos.Count);
            DebugLogger.LogInfo("Time taken to get my requests is: " + dt.Minute + "mins and " + dt.Second + "secs.");

            DebugLogger.LogEnd("QueryRunnerForTestManagementProject", "GetTestCasesByPlanSuiteId");
            return testCaseMetaInformation;
        }
        /// <summary>
        /// Maps the caller's CopyTestPlanParam onto CloneTestPlanParams: the source plan and suite
        /// ids, the destination name, area path and iteration, and the clone options. It then asks
        /// the plan client to clone within this project, passing DeepClone as the third argument.
        /// </summary>
        public OperationResult CopyTestPlan(CopyTestPlanParam copyTestPlanParam)
        {
            // Starts as Failed and is only replaced once the clone call returns without throwing.
            // Any exception leaves the result Failed after logging.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);

            try
            {
                CloneTestPlanParams cloneTestPlanParams = new CloneTestPlanParams();
                cloneTestPlanParams.sourceTestPlan = new SourceTestPlanInfo();
                cloneTestPlanParams.sourceTestPlan.id = copyTestPlanParam.SourceTestPlanId;
                cloneTestPlanParams.sourceTestPlan.suiteIds = copyTestPlanParam.SuiteIds;

                cloneTestPlanParams.destinationTestPlan = new DestinationTestPlanCloneParams();
                cloneTestPlanParams.destinationTestPlan.Name = copyTestPlanParam.TestPlanName;
                cloneTestPlanParams.destinationTestPlan.AreaPath = copyTestPlanParam.AreaPath;
                cloneTestPlanParams.destinationTestPlan.Iteration = copyTestPlanParam.Iteration;

                cloneTestPlanParams.cloneOptions = new CloneOptions();
                cloneTestPlanParams.cloneOptions.CopyAllSuites = copyTestPlanParam.CopyAllSuites;
                cloneTestPlanParams.cloneOptions.CopyAncestorHierarchy = copyTestPlanParam.CopyAncestorHierarchy;
                cloneTestPlanParams.cloneOptions.CloneRequirements = copyTestPlanParam.CloneRequirements;

                // Blocks until the service answers the clone request. Success below means the
                // request returned, and nothing in the returned operation information is checked.
                CloneTestPlanOperationInformation cloneTestPlanOperationInformation = WIProject.TestManagementWebApiPlanClient.CloneTestPlanAsync(cloneTestPlanParams, WIProject.Id, copyTestPlanParam.DeepClone).Result;

                operationResult = new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            return operationResult;
        }
        /// <summary>
        /// Fetches plans one at a time, in planIds order. Nothing is caught here, so a failure for
        /// any id propagates to the caller and the plans already fetched are lost.
        /// </summary>
        public List<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestPlan> GetTestPlanCollectionByPlanIds(List<int> planIds)
        {
            List<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestPlan> testPlans = new List<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestPlan>();

            foreach (int planId in planIds)
            {
                testPlans.Add(WIProject.TestManagementWebApiPlanClient.GetTestPlanByIdAsync(WIProject.Id, planId).Result);
            }

            return testPlans;
        }
        /// <summary>
        /// Fetches the entries of each suite one after another and flattens them into one list in
        /// suiteIds order. A suite whose request fails is logged and contributes nothing.
        /// </summary>
        public List<SuiteEntry> GetSuiteEntriesBySuiteIds(List<int> suiteIds)
        {
            List<SuiteEntry> testSuiteList = new List<SuiteEntry>();

            foreach (int suiteId in suiteIds)
            {
                try
                {
                    testSuiteList.AddRange(WIProject.TestManagementWebApiPlanClient.GetSuiteEntriesAsync(WIProject.Id, suiteId).Result);
                }
                catch (Exception e)
                {
                    DebugLogger.LogError(e);
                }
            }

            return testSuiteList;
        }
        /// <summary>
        /// Fetches each listed suite of one plan in parallel tasks and returns them as the data of
        /// a Success result. Suites whose request fails are left out, and Failed is returned only
        /// when something outside the per-suite handling throws.
        /// </summary>
        public OperationResult GetSuitesByPlanSuiteIds(int planId, List<int> suiteIds)
        {
            DebugLogger.LogInfo("QueryRunnerForTestManagementProject.GetSuitesByPlanSuiteIds() - Start");

            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            try
            {
                // Removes the first occurrence of planId from the caller's own list. That list is
                // changed for the caller too, and the plan id itself is never requested as a
                // suite.
                suiteIds.Remove(planId);

                List<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite> testSuiteList = new List<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite>();
                List<Task<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite>> tasks = new List<Task<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite>>();

                DebugLogger.LogInfo("suiteIds.Count: " + suiteIds.Count);

                foreach (int suiteId in suiteIds)
                {
                    // Each lambda captures planId and this iteration's suiteId. Tasks are created
                    // unstarted and are run by RunTaskPool.
                    var task = new Task<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite>(() =>
                    {
                        var q = WIProject.TestManagementWebApiPlanClient.GetTestSuiteByIdAsync(WIProject.Id, planId, suiteId).Result;
                        return q;
                    });
                    tasks.Add(task);
                }

                try
                {
                    // A failing wait is only logged. Each task is still read below, so suites that
                    // did load are kept.
                    CommonUtility.RunTaskPool(tasks, 20).Wait();
                }
                catch (Exception e)
                {
                    DebugLogger.LogError(e);
                }

                foreach (var task in tasks)
                {
                    try
                    {
                        // Task.Result throws for a faulted task. That suite is skipped, so
                        // testSuiteList can be shorter than suiteIds.
                        testSuiteList.Add(task.Result);
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError(e);
                    }
                }

                DebugLogger.LogInfo("suites.Count: " + testSuiteList.Count);

                operationResult = new OperationResult(OperationStatusTypes.Success, testSuiteList);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            stopWatch.Stop();
            // Get the elapsed time as a TimeSpan value.
            TimeSpan ts = stopWatch.Elapsed;
            DebugLogger.LogDebug(string.Format("GetSuitesByPlanSuiteIds: Time taken is : {0}:{1}:{2}", ts.Minutes, ts.Seconds, ts.Milliseconds));

            DebugLogger.LogInfo("QueryRunnerForTestManagementProject.GetSuitesByPlanSuiteIds() - End");

            return operationResult;
        }
        /// <summary>
        /// Loads all suites of each plan in parallel tasks and chooses Success or Failed by looking
        /// for the text "api resource location" in the nested messages of the last exception
        /// caught. Any other error still yields Success with whatever suites were gathered.
        /// </summary>
        public OperationResult GetSuitesByPlanId(List<int> planIds)
        {
            List<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite> testSuiteList = new List<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite>();
            // Placeholder with no InnerException, so when nothing fails the first branch of the
            // handling below chooses Success.
            Exception exception = new Exception();
            List<Task<List<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite>>> tasks = new List<Task<List<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite>>>();

            bool isTaskSucceeded = true;

            foreach (int planId in planIds)
            {
                var task = new Task<List<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite>>(() =>
                {
                    var q = WIProject.TestManagementWebApiPlanClient.GetTestSuitesForPlanAsync(WIProject.Id, planId).Result;
                    return q;
                });
                tasks.Add(task);
            }

            // If the pooled wait throws, no task results are read at all. The list stays empty and
            // the status depends only on this exception.
            try
            {
                CommonUtility.RunTaskPool(tasks, 20).Wait();
            }
            catch (Exception e)
            {
                isTaskSucceeded = false;
                DebugLogger.LogError(e);

                exception = e;
            }

            if (isTaskSucceeded)
            {
                foreach (var task in tasks)
                {
                    List<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite> taskResult = new List<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite>();
                    try
                    {
                        // Only the most recent failure is kept in exception, so a later failure
                        // replaces an earlier one when the status is chosen.
                        taskResult = task.Result;
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError(e);
                        exception = e;

                        // When the inner message mentions "api resource location", reading stops.
                        // Suites from earlier tasks remain in the list, and the same text then
                        // leads to a Failed result.
                        if (exception.InnerException != null &&
                            !string.IsNullOrEmpty(exception.InnerException.Message) &&
                            exception.InnerException.Message.ToLower().Contains("api resource location"))
                        {
                            break;
                        }
                    }

                    if (taskResult.Count > 0)
                    {
                        testSuiteList.AddRange(taskResult);
                    }
                }
            }

            #region Handling Exception

            OperationResult operationResult;

            // Task.Result wraps the lambda's failure in an AggregateException, and the lambda's
            // own .Result wraps the service error once more. For that reason the check looks both
            // one and two levels in; only a match at either level gives Failed.
            if (exception.InnerException == null)
            {
                operationResult = new OperationResult(OperationStatusTypes.Success, testSuiteList, exception);
            }
            else if (string.IsNullOrEmpty(exception.InnerException.Message))
            {
                operationResult = new OperationResult(OperationStatusTypes.Success, testSuiteList, exception);
            }
            else if (exception.InnerException.Message.ToLower().Contains("api resource location"))
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, testSuiteList, exception);
            }
            else
            {
                if (exception.InnerException.InnerException == null)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Success, testSuiteList, exception);
                }
                else if (string.IsNullOrEmpty(exception.InnerException.InnerException.Message))
                {
                    operationResult = new OperationResult(OperationStatusTypes.Success, testSuiteList, exception);
                }
                else if (exception.InnerException.InnerException.Message.ToLower().Contains("api resource location"))
                {
                    operationResult = new OperationResult(OperationStatusTypes.Failed, testSuiteList, exception);
                }
                else
                {
                    operationResult = new OperationResult(OperationStatusTypes.Success, testSuiteList, exception);
                }
            }

            #endregion Handling Exception

            return operationResult;
        }
        /// <summary>
        /// Same purpose as GetSuitesByPlanId, but it calls TestManagementWebApiClient sequentially
        /// for each plan, and a failing plan is logged and skipped. Only one level of
        /// InnerException is examined here, because the direct .Result call wraps the service error
        /// just once.
        /// </summary>
        public OperationResult GetSuitesByPlanIdByTestManagementClient(List<int> planIds)
        {
            List<Microsoft.TeamFoundation.TestManagement.WebApi.TestSuite> testSuiteList = new List<Microsoft.TeamFoundation.TestManagement.WebApi.TestSuite>();
            // Placeholder with no InnerException, so with no failures the result is Success. Only
            // the last failing plan's exception decides the status.
            Exception exception = new Exception();

            foreach (int planId in planIds)
            {
                try
                {
                    testSuiteList.AddRange(WIProject.TestManagementWebApiClient.GetTestSuitesForPlanAsync(WIProject.Id, planId).Result);
                }
                catch (Exception e)
                {
                    DebugLogger.LogError(e);
                    exception = e;
                }
            }

            #region Handling Exception

            OperationResult operationResult;

            if (exception.InnerException == null)
            {
                operationResult = new OperationResult(OperationStatusTypes.Success, testSuiteList, exception);
            }
            else if (string.IsNullOrEmpty(exception.InnerException.Message))
            {
                operationResult = new OperationResult(OperationStatusTypes.Success, testSuiteList, exception);
            }
            else if (exception.InnerException.Message.ToLower().Contains("api resource location"))
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, testSuiteList, exception);
            }
            else
            {
                operationResult = new OperationResult(OperationStatusTypes.Success, testSuiteList, exception);
            }

            #endregion Handling Exception

            return operationResult;
        }
        public List<TestCaseResult> GetTestResultsByRunId(int runId, ResultDetails details)
        {
            // Stays null when reading fails, so callers must tell a null result apart from an
            // empty run.
            List<TestCaseResult> testCaseResultList = null;

            try
            {
                // Results are requested in pages of 100 until every result of the run is read.
                testCaseResultList = GetAllTestResultsOfRun(runId, details);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            return testCaseResultList;
        }
        /// <summary>
        /// Pages through a run's results 100 at a time, raising skip by each page's size. For 250
        /// results the requests return 100, 100 and 50, and the short page ends the loop with all
        /// 250 collected. For exactly 200, a third request comes back empty and stops the loop.
        /// Exceptions are not caught here.
        /// </summary>
        private List<TestCaseResult> GetAllTestResultsOfRun(int runId, ResultDetails details)
        {
            List<TestCaseResult> allResults = new List<TestCaseResult>();
            int skip = 0;
            while (true)
            {
                List<TestCaseResult> page = WIProject.TestManagementWebApiClient.GetTestResultsAsync(WIProject.Id, runId, details, skip, 100).Result;
                if (page == null || page.Count == 0)
                {
                    break;
                }
                allResults.AddRange(page);
                if (page.Count < 100)
                {
                    break;
                }
                skip += page.Count;
            }
            return allResults;
        }
        /// <summary>
        /// Reads every page of each run's results in its own pooled task and concatenates them in
        /// runIds order. Runs whose task faults are logged and left out, and the method returns an
        /// empty list rather than null.
        /// </summary>
        public List<TestCaseResult> GetTestResultsByRunIds(List<int> runIds, ResultDetails details)
        {
            List<TestCaseResult> testCaseResultListCollection = new List<TestCaseResult>();

            try
            {
                List<Task<List<TestCaseResult>>> tasks = new List<Task<List<TestCaseResult>>>();

                foreach (int item in runIds)
                {
                    var task = new Task<List<TestCaseResult>>(() =>
                    {
                        var q = GetAllTestResultsOfRun(item, details);
                        return q;
                    });
                    tasks.Add(task);
                }

                try
                {
                    CommonUtility.RunTaskPool(tasks, 20).Wait();
                }
                catch (Exception e)
                {
                    DebugLogger.LogError(e);
                }

                foreach (var task in tasks)
                {
                    List<TestCaseResult> testCaseResultList = null;
                    try
                    {
                        testCaseResultList = task.Result;
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError(e);
                    }

                    // A faulted task leaves the list null, which keeps the second Result read from
                    // rethrowing.
                    if (testCaseResultList != null)
                    {
                        testCaseResultListCollection.AddRange(task.Result);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            return testCaseResultListCollection;
        }
        /// <summary>
        /// Returns a single result of a run, or null after logging if the request fails.
        /// </summary>
        public TestCaseResult GetTestResultsByResultId(int runId, int resultId, ResultDetails details)
        {
            TestCaseResult testCaseResult = null;

            try
            {
                testCaseResult = WIProject.TestManagementWebApiClient.GetTestResultByIdAsync(WIProject.Id, runId, resultId, details).Result;
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            return testCaseResult;
        }
        /// <summary>
        /// Requests the project's runs with automated forwarded as the filter and run details
        /// included. Returns null after logging on failure.
        /// </summary>
        public List<TestRun> GetAllTestRunsOfProject(bool? automated)
        {
            List<TestRun> testRuns = null;

            try
            {
                testRuns = WIProject.TestManagementWebApiClient.GetTestRunsAsync(WIProject.Id, automated: automated, includeRunDetails: true).Result;
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            return testRuns;
        }
        /// <summary>
        /// Fetches the attachments of each run in parallel tasks and returns them keyed by run id.
        /// Runs whose request fails or returns null have no key. If the pooled wait itself throws,
        /// the dictionary is returned empty.
        /// </summary>
        public IDictionary<int, List<TestAttachment>> GetTestRunAttachments(List<int> runIds)
        {
            IDictionary<int, List<TestAttachment>> attachments = new Dictionary<int, List<TestAttachment>>();

            List<Task<List<TestAttachment>>> tasks = new List<Task<List<TestAttachment>>>();

            try
            {
                for (int i = 0; i < runIds.Count; i++)
                {
                    // The run id is copied into a local on each iteration so each lambda keeps its
                    // own id. A lambda that captured the loop counter i would read its value only
                    // after the loop had moved it on.
                    int runId = runIds[i];
                    tasks.Add(new Task<List<TestAttachment>>(() =>
                    {
                        var q = WIProject.TestManagementWebApiClient.GetTestRunAttachmentsAsync(WIProject.Id, runId).Result;
                        return q;
                    }));
                }

                CommonUtility.RunTaskPool(tasks, 20).Wait();

                for (int i = 0; i < tasks.Count; i++)
                {
                    try
                    {
                        // tasks[i] was built from runIds[i], so the index pairs each result with
                        // its run.
                        List<TestAttachment> testAttachments = tasks[i].Result;

                        if (testAttachments != null)
                        {
                            // Dictionary.Add throws when the same run id appears twice in runIds.
                            // The catch below logs it, and only the first occurrence is kept.
                            attachments.Add(runIds[i], testAttachments);
                        }
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError(e);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            return attachments;
        }
    }
}
