/*
 * Reads test-management data for the project held in WIProject through the Team Foundation test
 * and test-plan web API clients: attachment lists for run/result pairs, the suites that contain
 * given test cases, one attachment's bytes, and the project's test configurations mapped into
 * TestConfigModel. Each call blocks on the async client through .Result. The public methods catch
 * and log failures through DebugLogger instead of throwing, so callers get empty or partial
 * results. Attachment lists are fetched through tasks handed to CommonUtility.RunTaskPool, while
 * suite lookups run one test case at a time and are then inverted into a map from suite to test
 * cases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using Microsoft.VisualStudio.Services.WebApi;
using WebApiTestManagement = Microsoft.TeamFoundation.TestManagement.WebApi;
using WebApiTestPlanning = Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class QueryRunnerForTestManagementProject : QueryRunner
    {
        /// <summary>
        /// Each input tuple is (run id, result id), passed in that order to
        /// GetTestResultAttachmentsAsync. Each output tuple repeats that pair with its attachment
        /// list; pairs whose call failed or returned null are left out.
        /// </summary>
        public List<Tuple<int, int, List<TestAttachment>>> GetTestResultAttachments(List<Tuple<int,int>> runResultIds)
        {
            var result = new List<Tuple<int, int, List<TestAttachment>>>();
            // Task i belongs to runResultIds[i]; the second loop depends on this index alignment
            // to label each attachment list with its pair.
            List<Task<List<TestAttachment>>> listTask = new List<Task<List<TestAttachment>>>();

            try
            {
                for (int i = 0; i < runResultIds.Count; i++)
                {
                    // The pair is copied into a per-iteration local so that each lambda captures
                    // its own pair rather than the shared loop counter.
                    Tuple<int, int> runResultId = runResultIds[i];
                        // Tasks are created unstarted and are only run through RunTaskPool, so
                        // nothing reaches the server before that call.
                        listTask.Add(new Task<List<TestAttachment>>(
                                () => ((WebApiTestManagement.TestHttpClientBase)WIProject.TestManagementWebApiClient).GetTestResultAttachmentsAsync(WIProject.Id, runResultId.Item1, runResultId.Item2).Result
                            ));
                }

                // Waiting here ensures the tasks have completed before their Result is read below;
                // if this throws, the outer catch returns an empty list.
                CommonUtility.RunTaskPool(listTask,20).Wait();

                for (int i = 0; i < listTask.Count; i++)
                {
                    // A faulted task throws when its Result is read, so each read is caught on its
                    // own and one failed pair does not drop the others.
                    try
                    {
                        var testAttachment = listTask[i].Result;
                        if (testAttachment != null)
                        {
                            result.Add(new Tuple<int, int, List<TestAttachment>>(
                                    runResultIds[i].Item1,
                                    runResultIds[i].Item2,
                                    testAttachment
                                ));
                        }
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

            return result;
        }
        /// <summary>
        /// Example: if test case 1 is in suites A and B and test case 2 is in B, the result is {A:
        /// [1], B: [1, 2]}. Test cases whose lookup failed appear under no suite.
        /// </summary>
        public IDictionary<WebApiTestPlanning.TestSuite, List<int>> GetSuitesByTestcaseIds(List<int> testcaseIds)
        {
            var testSuites = new List<WebApiTestPlanning.TestSuite>();
            // Holds each test case id with the suites returned for it; this is the source that the
            // inversion below reads.
            IDictionary<int, List<WebApiTestPlanning.TestSuite>> tempTestSuite = new Dictionary<int, List<WebApiTestPlanning.TestSuite>>();
            IDictionary<WebApiTestPlanning.TestSuite, List<int>> result = new Dictionary<WebApiTestPlanning.TestSuite, List<int>>();

            foreach (var item in testcaseIds)
            {
                try
                {

                    var suites = ((WebApiTestPlanning.TestPlanHttpClientBase)WIProject.TestManagementWebApiPlanClient).GetSuitesByTestCaseIdAsync(item).Result;
                    // A repeated test case id makes Add throw, and the catch logs it, so a
                    // duplicate is looked up again but its suites are not stored a second time.
                    tempTestSuite.Add(item, suites);
                    testSuites.AddRange(suites);
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            }

            // Suites are kept once per Id; matching below compares suite Ids as well.
            testSuites = testSuites.GroupBy(s => s.Id).Select(g => g.First()).ToList();

            foreach (var item in testSuites)
            {
                // Because suites are matched by Id, a test case is listed under the kept suite
                // even when the server returned a different instance for it.
                var tempResult = new List<int>();
                foreach (var x in tempTestSuite)
                {
                    foreach (var y in x.Value)
                    {
                        if (y.Id == item.Id)
                        {
                            tempResult.Add(x.Key);
                        }
                    }
                }
                // The dictionary key is the suite instance kept by the grouping above, so callers
                // must look up with that instance or rely on TestSuite equality.
                result.Add(item, tempResult);
            }

            return result;
        }

        public AttachmentInfo GetTestResultAttachmentContent(int runId, int resultId,int attachmentId)
        {
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), nameof(GetTestResultAttachmentContent));
            // Returned even on failure; FileId is set before the stream is read, so a failed copy
            // can leave FileId set and FileContent unset.
            var result = new AttachmentInfo();

            try
            {
                var attachmentStream = ((WebApiTestManagement.TestHttpClientBase)WIProject.TestManagementWebApiClient).GetTestResultAttachmentContentAsync(WIProject.Id, runId, resultId,attachmentId).Result;
                result.FileId = attachmentId.ToString();
                // The response stream is fully buffered into a byte array so FileContent stays
                // readable after the stream is disposed.
                using (MemoryStream ms = new MemoryStream())
                {
                    attachmentStream.CopyTo(ms);
                    result.FileContent = ms.ToArray();
                }
                attachmentStream.Dispose();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GetTestResultAttachmentContent));
            return result;
        }
        /// <summary>
        /// Returns an empty list if the request fails. A failure part way through the mapping
        /// returns the configurations already mapped.
        /// </summary>
        public List<TestConfigModel> GetTestConfiguration()
        {
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), nameof(GetTestConfiguration));
            var result = new List<TestConfigModel>();

            try
            {
                var tempResult = ((WebApiTestPlanning.TestPlanHttpClientBase)WIProject.TestManagementWebApiPlanClient).GetTestConfigurationsAsync(WIProject.Id).Result;

                foreach (var item in tempResult)
                {
                    var temp = new TestConfigModel();
                    temp.Name = item.Name;
                    temp.Id = item.Id;
                    temp.Description = item.Description;
                    temp.IsDefault = item.IsDefault;
                    // Converts by numeric value, so TestConfigState must use the same underlying
                    // numbers as the web API's state enum.
                    temp.State = (TestConfigState)item.State;
                    var tempValue = new List<KeyValuePair<string, string>>();
                    // Configurations without values get an empty list, so Values on each returned
                    // model is never null.
                    if (item.Values != null)
                    {
                        foreach (var value in item.Values)
                        {
                            // Each configuration value becomes a name/value pair in its server
                            // order; repeated names are kept, not merged.
                            KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(value.Name, value.Value);
                            tempValue.Add(kvp);
                        }
                    }
                    temp.Values = tempValue;
                    result.Add(temp);
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GetTestConfiguration));

            return result;
        }


        private void RnD()
        {
            var configVal = TestConfiguration;
            var testConfigName = configVal.Select(x => x.configurationName).ToList();
            var testIds = new List<int> { 211675, 211751 };
            string suiteIds = string.Join(",", testIds);
            int _testCaseId = 211675;
            int planId = 210510;
            int suiteId = 211676;
            try
            {
                var testPlans = WIProject.TestManagementWebApiPlanClient.GetTestPlansAsync(WIProject.Id).Result;
                var testSuites = WIProject.TestManagementWebApiPlanClient.GetTestSuitesForPlanAsync(TeamProjectName, planId, asTreeView: true).Result;
                var suiteEntry = WIProject.TestManagementWebApiPlanClient.GetSuiteEntriesAsync(WIProject.Id, suiteId).Result;
                var testSuite1 = WIProject.TestManagementWebApiPlanClient.GetSuitesByTestCaseIdAsync(_testCaseId).Result;

               var testCases = WIProject.TestManagementWebApiPlanClient.GetTestCaseListAsync(WIProject.Id, planId, suiteId,testCaseIds: suiteIds,testerId: null).Result;

                var testConfig = WIProject.TestManagementWebApiPlanClient.GetTestConfigurationsAsync(WIProject.Id).Result;

                var testRuns1 = WIProject.TestManagementWebApiClient.GetTestRunsAsync(WIProject.Id).Result;
                var testRuns = WIProject.TestManagementWebApiClient.GetTestRunsAsync(WIProject.Id, includeRunDetails: true).Result;
                var testRuns3 = WIProject.TestManagementWebApiClient.GetTestRunsAsync(WIProject.Id, planId: planId,includeRunDetails: true).Result;

                DateTime dtStart = DateTime.Today.AddDays(-7);
                DateTime dtEnd = DateTime.Today;

                var testRuns2 = WIProject.TestManagementWebApiClient.QueryTestRunsAsync2(WIProject.Id, dtStart, dtEnd).Result;
                var queryModel = new QueryModel(string.Format("Select * From TestRun where TestPlanId in ({0}) ORDER BY [TestRunId] desc", planId));
                var query1 = WIProject.TestManagementWebApiClient.GetTestRunsByQueryAsync(queryModel, WIProject.Id).Result;

                var queryModel1 = new QueryModel(string.Format("Select * From TestRun ORDER BY [TestRunId] desc"));
                var query2 = WIProject.TestManagementWebApiClient.GetTestRunsByQueryAsync(queryModel1, WIProject.Id).Result;

                var testRuns3New = WIProject.TestManagementWebApiClient.GetTestRunsAsync(WIProject.Id, planId: 210510, includeRunDetails: true).Result;

                var tempTestCaseResults = new List<TestCaseResult>();
                var testCaseAttachmentResults = new List<TestCaseResult>();

                foreach (var item in testRuns3New)
                {
                    var testCaseResults = WIProject.TestManagementWebApiClient.GetTestResultsAsync(WIProject.Id, item.Id, ResultDetails.WorkItems).Result;
                    tempTestCaseResults.AddRange(testCaseResults);
                    var testCaseResultsWithAttachment = WIProject.TestManagementWebApiClient.GetTestResultsAsync(WIProject.Id, item.Id, ResultDetails.Point).Result;
                    testCaseAttachmentResults.AddRange(testCaseResultsWithAttachment);
                }
            }
            catch (System.Exception e)
            {

            }
        }

       
    }
}
