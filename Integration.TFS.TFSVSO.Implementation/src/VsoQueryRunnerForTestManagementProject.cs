/*
 * Reads test-management data for one project through the TestManagementHttpClient on WiProject:
 * test configurations, the Test Case link filters from the work item layout XML, per-test-case
 * results, links from results to requirements, and attachment bytes. Most result paths start from
 * test points fetched in pages by test case id. They group the points into one
 * TestCaseDetailedInfo per case with one TestCaseResultInfo per point, and can enrich them from a
 * second point query made per suite. The requirement-link path first stores each point's suite id
 * in LinkedWorkItemId, then fetches those suites and puts the requirement id in its place when the
 * requirement was requested. Server calls are async but are waited on synchronously, often across
 * many tasks, and most failures are logged and turned into partial, empty or null results.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using Integration.TFS.TFSVSO.Classes;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.WebApi;
using Newtonsoft.Json;
#endregion

namespace Integration.TFS.TFSVSO.Implementation
{
    /// <summary>
    /// Derives from VsoQueryRunner and uses its WiProject for the project id, the test management
    /// client and work item metadata. Most public members log failures and return null, empty or
    /// partial data. GetTestCaseDetails can still throw when its background task fails.
    /// </summary>
    internal class VsoQueryRunnerForTestManagementProject : VsoQueryRunner
    {
        /// <summary>
        /// Name of the work item type whose definition holds the links control layout that
        /// TestCaseResultProcessTemplateInfo reads.
        /// </summary>
        private const string CONST_TEST_CASE = "Test Case";
        /// <summary>
        /// Lower-case form compared against a lower-cased outcome. For example, "NotApplicable"
        /// lower-cases to this value, but "Not Applicable" with a space does not match.
        /// </summary>
        private const string CONST_NOTAPPLICABLE = "notapplicable";
        /// <summary>
        /// Display label written in place of the server's NotApplicable outcome.
        /// </summary>
        private const string CONST_NOT_APPLICABLE = "Not Applicable";
        /// <summary>
        /// Display label written in place of the server's Unspecified outcome.
        /// </summary>
        private const string CONST_ACTIVE_IN_CAMEL = "Active";
        #region Constructor
        /// <summary>
        /// Passes every argument to the base class unchanged. The class keeps no state of its own
        /// beyond constants, so each property read and method call queries the server again.
        /// </summary>
        public VsoQueryRunnerForTestManagementProject(WITrackingHttpClientParam wiTrackingHttpClientParam, VsoWIProject wiProject, IDictionary<string, WorkItemRelationType> relationTypes, ILoggedInUserInfo userInfo)
            : base(wiTrackingHttpClientParam, wiProject, relationTypes, userInfo)
        {

        }

        #endregion
        #region Properties

        #endregion

        #region Public Methods
        /// <summary>
        /// Each read makes a fresh blocking server call for all test configurations of the project.
        /// Each non-null configuration is reduced to a TestConfigurationInfo holding its id and
        /// name.
        /// </summary>
        public List<TestConfigurationInfo> TestConfiguration
        {
            get
            {
                // Created before the try so that the catch path can still return it, which keeps
                // the result non-null.
                List<TestConfigurationInfo> testConfigurationList = new List<TestConfigurationInfo>();
                try
                {
                    // The project id must parse as a Guid. A bad id throws here and yields an
                    // empty list.
                    List<TestConfiguration> testConfigurationCollection = WiProject.TestManagementClient.GetTestConfigurationsAsync(new Guid(WiProject.Id)).Result;
                    // A null collection from the server makes foreach throw. The exception is
                    // caught and logged, and an empty list is returned.
                    foreach (TestConfiguration configuration in testConfigurationCollection)
                    {
                        if (configuration != null)
                        {
                            testConfigurationList.Add(new TestConfigurationInfo(configuration.Id, configuration.Name));
                        }
                    }
                    // Sorted by id so callers get a stable order whatever order the server
                    // returns. Any failure is logged, and the list built so far is returned;
                    // before sorting that list may be partial, and it is never null.
                    testConfigurationList = testConfigurationList.OrderBy(x => x.id).ToList();
                   
                }
                catch(Exception ex)
                {
                    DebugLogger.LogError(ex, "VsoQueryRunnerForTestManagementProject.TestConfiguration");
                }
                return testConfigurationList;
            }
        }
        /// <summary>
        /// Reads the Test Case layout XML and returns the link types and work item types allowed by
        /// the first links control that has both include filter lists and at least one link type
        /// that resolves. Link type reference names are resolved against
        /// WiProject.WorkItemLinkTypeEnds, and both lists come back de-duplicated and sorted.
        /// </summary>
        public TestCaseResultProcessTemplateInfo TestCaseResultProcessTemplateInfo
        {
            get
            {
                // Attribute names read from the filter elements. Lookups by name in an
                // XmlAttributeCollection are case-sensitive, so the XML must use these exact
                // lower-case names.
                string strLinkType = "linktype";
                string strFilterOn = "filteron";
                string strWorkItemType = "workitemtype";
                TestCaseResultProcessTemplateInfo testCaseResultProcessTemplateInfo = null;
                string workItemType = (WiProject.WorkItemTypes.Where(x => x == CONST_TEST_CASE)).ToString();
                IWorkItemDefinition wiDef = WiProject.GetWorkItemDefinition(CONST_TEST_CASE);
                // Without a Test Case definition there is no layout XML to read the link filters
                // from.
                if (wiDef == null || wiDef.FieldDefinitions == null || wiDef.FieldDefinitions.VisibleFieldsData == null)
                    return null;
                XmlDocument xmlDoc = wiDef.FieldDefinitions.VisibleFieldsData;
                try
                {
                    // GetElementsByTagName searches the whole document in document order. Controls
                    // are therefore tried top to bottom, and the tag name must match case exactly.
                    XmlNodeList xnl = xmlDoc.GetElementsByTagName("linkscontroloptions");
                    // One accumulator is reused across controls. It is swapped for a fresh object
                    // whenever a control fails to qualify, so the break below always sees data
                    // from a single control.
                    TestCaseResultProcessTemplateInfo testCaseResultProcessTemplate = new TestCaseResultProcessTemplateInfo();
                    for (int i = 0; i < xnl.Count; i++)
                    {
                        XmlNode xn = xnl[i];
                        if (xn == null || !xn.HasChildNodes)
                            continue;
                        // The XPath starts with ".//", so it searches only under xn. Each
                        // linkscontroloptions node therefore sees its own filter set.
                        string xPath = ".//workitemlinkfilters [@filtertype='include']/filter";
                        XmlNodeList nodes = xn.SelectNodes(xPath);
                        if (nodes == null || nodes.Count == 0)
                            continue;
                        // A control needs both an include link filter list and an include work
                        // item type filter list. If either is missing, the control is skipped
                        // before any link type is added to the accumulator.
                        xPath = ".//workitemtypefilters [@filtertype='include']/filter";
                        XmlNodeList witnodes = xn.SelectNodes(xPath);
                        if (witnodes == null || witnodes.Count == 0)
                            continue;
                        string linkTypeRefName = string.Empty;
                        foreach (XmlNode childNode in nodes)
                        {
                            if (childNode == null || childNode.Attributes == null || childNode.Attributes.Count == 0 || childNode.Attributes[strLinkType] == null)
                                continue;

                            // The raw attribute value is kept as written and used as a substring
                            // to search for, not as a full reference name.
                            linkTypeRefName = childNode.Attributes[strLinkType].Value;
                            // A filter counts as forward unless its filteron attribute is exactly
                            // "reversename"; the comparison is case-sensitive under the current
                            // culture.
                            bool iSForwardLink = !(childNode.Attributes[strFilterOn] != null && string.Compare(childNode.Attributes[strFilterOn].Value, "reversename", StringComparison.CurrentCulture) == 0);
                            List<LinkTypeInfo> list = WiProject.WorkItemLinkTypeEnds;
                            // The match is a substring test against the lower-cased reference
                            // name, so the first link type end whose name contains the filter
                            // value wins. The filter value itself is not lower-cased, so a filter
                            // with capitals matches only if the same capitals appear in the
                            // lower-cased name.
                            var linkType = WiProject.WorkItemLinkTypeEnds.FirstOrDefault(x => x.IsForwardLink == iSForwardLink && x.ReferenceName.ToLower().Contains(linkTypeRefName));
                            if (linkType != null)
                            {
                                testCaseResultProcessTemplate.LinkTypeReferenceNames.Add(linkType.ReferenceName);
                            }
                        }

                        // A control with no resolvable link type is skipped, and the accumulator
                        // is reset so that nothing from it carries over to the next control.
                        if (!testCaseResultProcessTemplate.HasLinkTypeInfo)
                        {
                            testCaseResultProcessTemplate = new TestCaseResultProcessTemplateInfo();
                            continue;
                        }

                        foreach (XmlNode childNode in witnodes)
                        {
                            if (childNode == null || childNode.Attributes == null || childNode.Attributes.Count == 0 || childNode.Attributes[strWorkItemType] == null)
                                continue;

                            // Work item type names are copied as written in the XML and are not
                            // checked against the types the project defines.
                            testCaseResultProcessTemplate.WorkItemTypes.Add(childNode.Attributes[strWorkItemType].Value);
                        }
                        // Link types resolved but no work item types found: the accumulator is
                        // replaced with an empty template, and the break below still ends the
                        // search.
                        if (testCaseResultProcessTemplate.WorkItemTypes.Count == 0)
                            testCaseResultProcessTemplate = new TestCaseResultProcessTemplateInfo();
                        else
                        {
                            // Distinct keeps first occurrences, then Sort orders them with the
                            // default string comparer, so the output does not depend on XML order.
                            // For example, filters yielding B, A, B become A, B.
                            testCaseResultProcessTemplate.LinkTypeReferenceNames = testCaseResultProcessTemplate.LinkTypeReferenceNames.Distinct().ToList();
                            testCaseResultProcessTemplate.WorkItemTypes = testCaseResultProcessTemplate.WorkItemTypes.Distinct().ToList();
                            testCaseResultProcessTemplate.LinkTypeReferenceNames.Sort();
                            testCaseResultProcessTemplate.WorkItemTypes.Sort();
                        }
                        // Only the first control that yields link types is used. When it has no
                        // work item types, the result is an empty template, not null.
                        break;
                    }

                    // Reached with an empty template when no control qualifies. Null is returned
                    // only when the Test Case definition or its field data is missing, or when an
                    // exception is thrown.
                    testCaseResultProcessTemplateInfo = testCaseResultProcessTemplate;
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "VsoQueryRunnerForTestManagementProject.TestCaseResultProcessTemplateInfo");
                }
                return testCaseResultProcessTemplateInfo;
            }
        }
        /// <summary>
        /// Builds per-test-case data for the given ids. Steps are fetched on a background task
        /// while results are fetched on the calling thread, and the two are then merged. Results
        /// come from test points, so each TestCaseResultInfo describes one point: its
        /// configuration, outcome and suite. When fetchDetailedResult is set, it can also hold run
        /// id and build number from a follow-up query.
        /// </summary>
        public TestCaseDetailedCollection GetTestCaseDetails(List<int> testCaseIds, bool fetchTestResults, bool fetchTestSteps, bool fetchSubSharedSteps = false, bool fetchParameterValues = false, bool fetchDetailedResult = false)
        {
            DebugLogger.LogStart("VsoQueryRunnerForTestManagementProject", "GetTestCaseDetails");
            // Null is returned when there is nothing to fetch: no ids, or neither results nor
            // steps requested.
            if (testCaseIds == null || testCaseIds.Count == 0 || (!fetchTestResults && !fetchTestSteps))
            {
                DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "GetTestCaseDetails");
                return null;
            }
            // De-duplicating and sorting here gives both the step fetch and the result fetch the
            // same ordered id list.
            testCaseIds = testCaseIds.Distinct().ToList();
            testCaseIds.Sort();

            TestCaseDetailedCollection testCaseDetailedCol = null;
            Task<TestCaseDetailedCollection> testStepTask = null;
            if (fetchTestSteps)
                testStepTask = Task.Factory.StartNew(() => GetTestSteps(testCaseIds, fetchSubSharedSteps, fetchParameterValues));
            if (fetchTestResults)
            {
                List<int> suiteIds = new List<int>();
                IDictionary<int, int> suitePlanIds = new Dictionary<int, int>();
                // The suite and plan outputs are not used here. Passing addActive = true keeps
                // Unspecified points and reports them as "Active".
                testCaseDetailedCol = GetTestPointsAndUpdateModel(testCaseIds, ref suitePlanIds, ref suiteIds, true, fetchDetailedResult);
            }
            if (testStepTask != null)
            {
                // Wait rethrows a task failure as an AggregateException. This method does not
                // catch it.
                testStepTask.Wait();
                TestCaseDetailedCollection testStepData = testStepTask.Result;
                // The result collection is passed first so that its entries and their order form
                // the base of the merge.
                testCaseDetailedCol = MergeTestCaseDetails(testCaseDetailedCol, testStepData);
            }
            DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "GetTestCaseDetails");
            return testCaseDetailedCol;
        }

        /// <summary>
        /// Returns, for each test case, the run results whose test point sits in a
        /// requirement-based suite for one of linkedWIIDs, with LinkedWorkItemId set to that
        /// requirement id. Unrun points are excluded, and test cases left with no linked result do
        /// not appear.
        /// </summary>
        public TestCaseDetailedCollection GetTestCaseResultLinkInfo(List<int> testCaseIDs, List<int> linkedWIIDs)
        {
            DebugLogger.LogInfo("VsoQueryRunnerForTestManagementProject.GetTestCaseResultLinkInfo() Start");
            // Both lists must be non-empty; otherwise null is returned without calling the server.
            if (testCaseIDs == null || testCaseIDs.Count == 0 || linkedWIIDs == null || linkedWIIDs.Count == 0)
                return null;
            // The test-point route is used here. It reads suite ids from the points themselves
            // instead of asking for suites per test case.
            TestCaseDetailedCollection testCaseDetailedCollection = GetTestCaseResultLinkInfoThroughTestPointFromServer(testCaseIDs, linkedWIIDs);
            DebugLogger.LogInfo("VsoQueryRunnerForTestManagementProject.GetTestCaseResultLinkInfo() End");
            return testCaseDetailedCollection;
        }
        /// <summary>
        /// Downloads one test result attachment, identified by run, result and attachment id within
        /// the project, into an AttachmentInfo whose content is the full byte array.
        /// </summary>
        public AttachmentInfo GetTestResultAttachmentContent(int runId, int resultId, int attachmentId)
        {
            DebugLogger.LogStart("VsoQueryRunnerForTestManagementProject", "GetTestResultAttachmentContent");
            AttachmentInfo attachmentInfo = new AttachmentInfo();
            try
            {
                // Result blocks until the download finishes. Any failure leaves FileId and
                // FileContent unset, and the empty AttachmentInfo is still returned.
                Stream stream = WiProject.TestManagementClient.GetTestResultAttachmentContentAsync(WiProject.Id, runId, resultId, attachmentId).Result;
                attachmentInfo.FileId = attachmentId.ToString();
                using (var memoryStream = new MemoryStream())
                {
                    // The stream is copied fully into memory, so the whole attachment is held as
                    // one byte array.
                    stream.CopyTo(memoryStream);
                    // ToArray copies the buffered bytes, so the returned content does not depend
                    // on the memory stream, which is disposed right after.
                    attachmentInfo.FileContent = memoryStream.ToArray();
                }
                stream.Dispose();
            }
            catch(Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "GetTestResultAttachmentContent");
            return attachmentInfo;
        }
        #endregion

        #region Private method
        TestCaseDetailedCollection GetTestSteps(List<int> testCaseIds, bool fetchSubSharedSteps, bool fetchParameterValues)
        {
            return null;
        }
        /// <summary>
        /// Builds per-test-case results from a single test result query. When the first returned
        /// result carries test point and configuration data, results are grouped here per point.
        /// Otherwise the whole batch goes to the suite-based path, which reads points suite by
        /// suite.
        /// </summary>
        TestCaseDetailedCollection GetTestResult(List<int> testCaseIDs)
        {
            DebugLogger.LogStart("VsoQueryRunnerForTestManagementProject", "GetTestResultFromWebAPI");
            TestCaseDetailedCollection collection = null;
            // Sorting the de-duplicated ids makes the output collection come out in ascending test
            // case id order, one entry per id.
            testCaseIDs = testCaseIDs.Distinct().ToList();
            testCaseIDs.Sort();
            List<TestCaseResult> filteredTestResult = RunTestResultQuery(testCaseIDs);
            if (filteredTestResult == null || filteredTestResult.Count == 0)
            {
                DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "GetTestResultFromWebAPI");
                return null;
            }
            collection = new TestCaseDetailedCollection();
            // The loop walks every requested id, so ids with no results still get an entry with an
            // empty title.
            int CountTestResult = testCaseIDs.Count();
          
            List<TestCaseResultInfo> testCaseResults = null;

            bool hasConfigData = true;
            if(filteredTestResult.Count>0)
            {
                // Only the first result is checked. If it has no test point or configuration name,
                // the whole batch switches to the suite-based lookup.
                if (filteredTestResult[0].TestPoint == null || string.IsNullOrEmpty(filteredTestResult[0].Configuration.Name))
                {
                    hasConfigData = false;
                }
            }
            if (hasConfigData)
            {
                for (int i = 0; i < CountTestResult; i++)
                {
                    int testCaseId = testCaseIDs[i];
                    //Id is string instance of tc Id
                    string Id = testCaseId.ToString();

                    List<string> buffer = new List<string>();
                    // -1 marks a value that no result provided. An entry whose test case has no
                    // results keeps the empty title and an empty result list.
                    int testPointId = -1;
                    int testRunId = -1;
                    int testResultID = -1;
                    int configurationId = -1;
                    string title = string.Empty;
                    string Outcome = string.Empty;
                    string configurationName = string.Empty;
                    string buildNumber = string.Empty;
                    try
                    {
                        // Results are grouped by test point and the first of each group is kept.
                        // With the query ordered by run id descending, that is the newest run per
                        // point.
                        List<TestCaseResult> caseResults = (from x in filteredTestResult
                            where x.TestCase != null && x.TestCase.Id == Id
                            group x by x.TestPoint.Id
                            into xGTP
                            select xGTP.FirstOrDefault()).ToList();
                        // Each element is the first result of one point group, so there is one
                        // TestCaseResultInfo per test point of the case.
                        int resultCount = caseResults.Count();
                        TestCaseResult testCaseResult = null;
                        // A new list is made per test case. If the query throws, the entry added
                        // below keeps whatever results were gathered before the failure.
                        testCaseResults = new List<TestCaseResultInfo>();
                        for (int ii = 0; ii < resultCount; ii++)
                        {
                            testCaseResult = caseResults[ii];
                            if (testCaseResult == null)
                                continue;
                            // Title is overwritten by each result, so the entry gets the title
                            // carried by the last point handled.
                            title = testCaseResult.TestCaseTitle;
                            Outcome = testCaseResult.Outcome;
                            testResultID = testCaseResult.Id;
                            // Run, point and configuration ids arrive as strings and are converted
                            // to int, with -1 for a missing reference. The build id is kept as a
                            // string, empty when missing.
                            testRunId = testCaseResult.TestRun == null ? -1 : Convert.ToInt32(testCaseResult.TestRun.Id);
                            buildNumber = testCaseResult.Build == null ? string.Empty : testCaseResult.Build.Id;

                            testPointId = testCaseResult.TestPoint == null ? -1 : Convert.ToInt32(testCaseResult.TestPoint.Id);
                            configurationId = testCaseResult.Configuration == null ? -1 : Convert.ToInt32(testCaseResult.Configuration.Id);
                            configurationName = testCaseResult.Configuration == null ? string.Empty : testCaseResult.Configuration.Name;
                            if (!string.IsNullOrEmpty(Outcome))
                            {
                                // The server's Unspecified outcome means the point has not been
                                // run, so it is shown as "Active".
                                if (Microsoft.TeamFoundation.TestManagement.WebApi.TestOutcome.Unspecified.ToString() == Outcome)
                                    Outcome = CONST_ACTIVE_IN_CAMEL;
                            }

                            buffer.Add(string.Format("{0}:{1}", Outcome, testCaseResult.Configuration.Name));
                            testCaseResults.Add(new TestCaseResultInfo()
                            {
                                BuildNumber = buildNumber,
                                ConfigurationId = configurationId,
                                ConfigurationName = configurationName,
                                Outcome = Outcome,
                                State = testCaseResult.State,
                                TestPointId = testPointId,
                                TestResultId = testResultID,
                                TestRunId = testRunId
                            });

                        }
                    }
                    catch(Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                    // Added even when the try failed, so every requested id appears in the output.
                    collection.Add(new TestCaseDetailedInfo() { TestCaseID = testCaseId, Title = title, TestCaseResults = testCaseResults });
                }
            }
            else
            {
                // Result blocks on the async method. This is synchronous waiting on work that runs
                // on thread pool tasks.
                collection= GetTestResultUsingTestSuite(testCaseIDs).Result;
            }
            DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "GetTestResultFromWebAPI");
            return collection;
        }
        /// <summary>
        /// CalculateChunkSize
        /// </summary>
        private int CalculateChunkSize(int itemCount, int taskCountToBeRun)
        {
            int chunkCount = -1;
            for (int i = 1; i < taskCountToBeRun; i++)
            {
                chunkCount = (itemCount / i);
                if (chunkCount <= taskCountToBeRun)
                    break;
                chunkCount = -1;
            }
            int pageSize = (chunkCount == -1) ? taskCountToBeRun : itemCount / chunkCount;
            return pageSize;
        }
        /// <summary>
        /// Splits the ids into batches, runs RunTestResultQueryUsingTestSuite for each batch on its
        /// own task, and joins the non-empty batch results in batch order.
        /// </summary>
        async Task<TestCaseDetailedCollection> GetTestResultUsingTestSuite(List<int> testCaseIds)
        {
            if (testCaseIds == null || testCaseIds.Count == 0)
                return null;
            TestCaseDetailedCollection testCaseDetailedCol = new TestCaseDetailedCollection();
            List<List<int>> batches = new List<List<int>>();
            // Sort works in place on the caller's list. Distinct then makes a new list, which the
            // rest of the method uses.
            testCaseIds.Sort();
            testCaseIds = testCaseIds.Distinct().ToList();
            int count = testCaseIds.Count;
            // Splits the ids into batches that run in parallel, each making its own server calls.
            int chunkSize = CalculateChunkSize(count, 30);
            for (int i = 0; i < count; i += chunkSize)
            {
                // GetRange copies each slice, so every task gets its own list, and the last batch
                // may be shorter. For example, 10 ids with a size of 4 give batches of 4, 4 and 2.
                batches.Add(testCaseIds.GetRange(i, Math.Min(chunkSize, count - i)));
            }
            List<Task<TestCaseDetailedCollection>> tasks = new List<Task<TestCaseDetailedCollection>>();
            foreach (List<int> testCaseIDs in batches)
            {
                // Created with new Task and started right away on the default scheduler. Each task
                // then blocks on its own server calls.
                Task<TestCaseDetailedCollection> task = (new Task<TestCaseDetailedCollection>(() =>
                {
                    return RunTestResultQueryUsingTestSuite(testCaseIDs);
                }));
                task.Start();
                tasks.Add(task);
            }
            foreach (var task in tasks)
            {
                // Awaited in start order, so the output keeps batch order. A faulted batch throws
                // here and stops the collection.
                TestCaseDetailedCollection rr = await task;
                if (rr != null && rr.Count > 0)
                    testCaseDetailedCol.AddRange(rr);
            }

            return testCaseDetailedCol;
        }
        /// <summary>
        /// Combines a result collection with a step collection by test case id. The result
        /// collection is changed in place and returned. Step entries are either copied onto it or
        /// appended to it.
        /// </summary>
        TestCaseDetailedCollection MergeTestCaseDetails(TestCaseDetailedCollection testResult, TestCaseDetailedCollection testSteps )
        {
            DebugLogger.LogStart("VsoQueryRunnerForTestManagementProject", "MergeTestCaseDetails");
            // When either side is empty the other is returned as it is, which may be null.
            if (testResult == null || testResult.Count == 0)
            {
                testResult = testSteps;
                DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "MergeTestCaseDetails");
                return testResult;
            }
            if (testSteps == null || testSteps.Count == 0)
            {
                DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "MergeTestCaseDetails");
                return testResult;
            }

            int intTestCaseID = -1;
            TestCaseDetailedInfo testCaseDetailedInfo = null;
            // Step entries that are null or have a non-positive test case id are ignored.
            for (int i = 0; i < testSteps.Count; i++)
            {
                testCaseDetailedInfo = testSteps[i];
                if (testCaseDetailedInfo != null && testCaseDetailedInfo.TestCaseID > 0)
                {
                    intTestCaseID = testCaseDetailedInfo.TestCaseID;
                    // Steps replace those on a matching result entry. Test cases that appear only
                    // in the step data are appended.
                    int index = testResult.FindIndex(x => x.TestCaseID == intTestCaseID);
                    if (index >= 0)
                        testResult[index].Steps = testCaseDetailedInfo.Steps;
                    else
                        testResult.Add(testCaseDetailedInfo);
                }
            }
            DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "MergeTestCaseDetails");
            return testResult;
        }

        /// <summary>
        /// Builds results for each test case from its test points, one suite at a time. It lists
        /// the suites holding the case, then the points in each suite filtered to that case. Each
        /// point gives one TestCaseResultInfo with IsFinished set to true and the point's last
        /// result, run and build data.
        /// </summary>
        TestCaseDetailedCollection RunTestResultQueryUsingTestSuite(List<int> testCaseIDs)
        {
            TestCaseDetailedCollection testCaseDetailedCol = null;
            DebugLogger.LogStart("VsoQueryRunnerForTestManagementProject", "RunTestResultQueryUsingTestSuite");
            TestManagementHttpClient vsoClient = WiProject.TestManagementClient;
            if (vsoClient == null || testCaseIDs == null || testCaseIDs.Count == 0)
            {
                DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "RunTestResultQueryUsingTestSuite");
                return testCaseDetailedCol;
            }

            // These locals are shared across all points and cases. Each one is reassigned for
            // every point before use, so no value carries over from an earlier point.
            List<TestCaseResultInfo> testCaseResults = null;
            int intPlanID = -1;
            int intTestPointID = -1;
            int testrunID = -1;
            int configurationID = -1;
            string config = string.Empty;
            string buildNumber = string.Empty;
            int testCaseID = -1;
            string outcome = string.Empty;
            string state = string.Empty;
            testCaseIDs.Sort();
            testCaseIDs = testCaseIDs.Distinct().ToList();
            testCaseDetailedCol = new TestCaseDetailedCollection();
            for (int i = 0; i < testCaseIDs.Count; i++)
            {
                testCaseID = testCaseIDs[i];
                // A new list is made per test case. A failure partway through a case discards the
                // points already gathered for it, because the add to the collection happens only
                // at the end of the try.
                testCaseResults = new List<TestCaseResultInfo>();
                try
                {
                    // Every suite holding the test case is queried, so a case in several suites
                    // yields one result per point in each.
                    List<TestSuite> suites = vsoClient.GetSuitesByTestCaseIdAsync(testCaseID).Result;
                    if (suites == null || suites.Count == 0)
                        continue;
                    foreach (TestSuite suite in suites)
                    {
                        int suiteId = suite.Id;
                        // The plan id is read from the suite, so points are requested from the
                        // plan that owns the suite.
                        int planId = Convert.ToInt32(suite.Plan.Id);
                        string testCaseIdStr = testCaseID.ToString();

                        // The test case id string is the testCaseId filter of GetPointsAsync,
                        // which limits the points to this case. The two nulls leave the field and
                        // configuration filters unset.
                        List<TestPoint> vsoTestPoints = vsoClient.GetPointsAsync(WiProject.Id, planId, suiteId, null, null, testCaseIdStr).Result;
                        foreach (TestPoint testPoint in vsoTestPoints)
                        {
                            outcome = testPoint.Outcome;
                            if (!string.IsNullOrEmpty(outcome))
                            {
                                if (outcome == Microsoft.TeamFoundation.TestManagement.WebApi.TestOutcome.Unspecified.ToString())
                                    outcome = CONST_ACTIVE_IN_CAMEL;
                            }
                            state = testPoint.State;
                            config = testPoint.Configuration.Name;
                            intTestPointID = testPoint.Id;
                            configurationID = Convert.ToInt32(testPoint.Configuration.Id);
                            // This holds the last result id despite the variable name. It is 0
                            // when the point has never been run.
                            intPlanID = testPoint.LastResult == null ? 0 : Convert.ToInt32(testPoint.LastResult.Id);
                            buildNumber = testPoint.LastRunBuildNumber;
                            // A missing run or result reference gives 0 here, unlike the -1 used
                            // on the result-query path.
                            testrunID = testPoint.LastTestRun == null ? 0 : Convert.ToInt32(testPoint.LastTestRun.Id);
                            testCaseResults.Add(new TestCaseResultInfo()
                            {
                                State = state,
                                ConfigurationName = config,
                                TestPointId = intTestPointID,
                                ConfigurationId = configurationID,
                                TestResultId = intPlanID,
                                TestRunId = testrunID,
                                IsFinished = true,
                                Outcome = outcome,
                                BuildNumber = buildNumber
                            });
                        }
                    }

                    // Test cases with no points are left out of the collection entirely.
                    if (testCaseResults.Count > 0)
                        testCaseDetailedCol.Add(new TestCaseDetailedInfo() { TestCaseResults = testCaseResults, TestCaseID = testCaseID });
                }
                catch(Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            }
            DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "RunTestResultQueryUsingTestSuite");
            return testCaseDetailedCol;
        }
        /// <summary>
        /// Runs one query over test results for all given ids and returns the raw results in query
        /// order, or null for an empty id list.
        /// </summary>
        List<TestCaseResult> RunTestResultQuery(List<int> testCaseIDs)
        {
            DebugLogger.LogStart("VsoQueryRunnerForTestManagementProject", "RunTestResultQuery");
            if (testCaseIDs == null || testCaseIDs.Count == 0)
            {
                DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "RunTestResultQuery");
                return null;
            }
            testCaseIDs = testCaseIDs.Distinct().ToList();
            testCaseIDs.Sort();
            // For example, ids 7, 3, 7 become "3,7" in the IN clause.
            string testCaseIds = string.Join(",",testCaseIDs);
            TestManagementHttpClient vsoClient = WiProject.TestManagementClient;
            // The id list is joined into an IN clause, so very long lists make a long query. The
            // descending run id order is what lets callers take the first row per point as the
            // latest.
            QueryModel modelPointCount = new QueryModel(string.Format("SELECT * FROM TestResult where TestCaseId IN ({0}) GROUP BY [TestPointId] ORDER BY [TestRunId] desc,[TestPointId] desc ", testCaseIds));
            Stopwatch stopWatch = new Stopwatch();
            // Only the server call is timed, and the time is written to the debug log.
            stopWatch.Start();
            // No exception handling here; a server failure propagates to the caller.
            var results = vsoClient.GetTestResultsByQueryAsync(modelPointCount, WiProject.Id, true).Result;
            stopWatch.Stop();
            DebugLogger.LogDebug(string.Format("RunTestResultQuery: Time taken is : {0}",stopWatch.Elapsed));
            DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "RunTestResultQuery");
            return results;
        }
        /// <summary>
        /// Suite-first route for linking results to requirements. It finds the suites of every test
        /// case and keeps requirement-based suites whose requirement was requested. It then runs
        /// one result query and keeps, per test case, the newest result per point whose suite was
        /// kept. Each kept result carries that suite's requirement id in LinkedWorkItemId.
        /// </summary>
        TestCaseDetailedCollection GetTestCaseResultLinkInfoFromServer(List<int> testCaseIDs, List<int> requirementSuiteIDs)
        {
            DebugLogger.LogDebug("VsoQueryRunnerForTestManagementProject.GetTestCaseResultLinkInfoFromServer() Start");
            if (testCaseIDs == null || testCaseIDs.Count == 0 || requirementSuiteIDs == null || requirementSuiteIDs.Count == 0)
                return null;

            TestCaseDetailedCollection testCaseResultLinkInfos = new TestCaseDetailedCollection();
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            try
            {

                List<TestSuite> testSuites = new List<TestSuite>();
                List<int> foundTestcases = new List<int>();
                List<TestSuiteHierarchy> testSuiteHierarchies = new List<TestSuiteHierarchy>();

                // Suites are fetched concurrently, one request per test case. A case whose request
                // failed is absent from the map and is never matched.
                IDictionary<int, List<TestSuite>> testSuitesByTestCaseId = GetSuitesByTestCasesIds(testCaseIDs);
                foreach (var suites in testSuitesByTestCaseId)
                {
                    try
                    {
                        List<TestSuite> tcRelatedToSuites = suites.Value;
                        var testCaseId = suites.Key;
                        foreach (TestSuite item in tcRelatedToSuites)
                        {
                            try
                            {
                                // Lower-casing the suite type before comparing it to a lower-case
                                // literal makes the type test case-insensitive.
                                if (string.Compare(item.SuiteType.ToLower(), "requirementtestsuite", StringComparison.CurrentCulture) == 0)
                                {
                                    // Find returns the matching value, not an index, so the check
                                    // "> 0" means the requirement id was found and is positive.
                                    int idxRequirementSuite = requirementSuiteIDs.Find(x => x == item.RequirementId);
                                    if (idxRequirementSuite > 0)
                                    {
                                        testSuites.Add(item);
                                        // Test case and suite lists stay free of duplicates so
                                        // each suite is queried once and each case once.
                                        int index = foundTestcases.FindIndex(x => x == testCaseId);
                                        if (index < 0)
                                            foundTestcases.Add(testCaseId);
                                        int requirementId = 0;
                                        requirementId = item.RequirementId;
                                        int idx = testSuiteHierarchies.FindIndex(x => x.SuiteID == Convert.ToInt32(item.Id));
                                        if (idx < 0)
                                        {
                                            TestSuiteHierarchy testSuiteHierarchy = new TestSuiteHierarchy();
                                            testSuiteHierarchy.SuiteID = item.Id;
                                            testSuiteHierarchy.LinkedWorkItemID = requirementId;
                                            testSuiteHierarchy.TestCaseIDs = new List<int>() { testCaseId };
                                            testSuiteHierarchy.PlanID = Convert.ToInt32(item.Plan.Id);
                                            testSuiteHierarchies.Add(testSuiteHierarchy);
                                        }
                                        else
                                        {
                                            // A suite is recorded once. Later test cases found in
                                            // it are appended to its TestCaseIDs without repeats.
                                            int ix = testSuiteHierarchies[idx].TestCaseIDs.FindIndex(x => x == testCaseId);
                                            if (ix < 0)
                                            {
                                                testSuiteHierarchies[idx].TestCaseIDs.Add(testCaseId);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                DebugLogger.LogError($"{e}iterate for suites");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError($"{e}iterate for tcRelatedToSuites");
                    }
                }
                List<int> testCaseIDFromTestResult = new List<int>();
                if (foundTestcases.Count > 0)
                {

                    DebugLogger.LogInfo("foundTestcases: " + foundTestcases.Count);
                    DebugLogger.LogInfo("testSuites: " + testSuites.Count);


                    // One query covers all matched cases. Results are then filtered per case, and
                    // only suites kept above are linked.
                    List<TestCaseResult> filteredTestResult = RunTestResultQuery(foundTestcases);


                    foreach (int testCaseID in foundTestcases)
                    {
                        try
                        {
                            List<TestCaseResultInfo> testCaseResults = new List<TestCaseResultInfo>();
                            TestCaseDetailedInfo info = new TestCaseDetailedInfo { TestCaseID = testCaseID, TestCaseResults = testCaseResults };
                            // The entry is added before its results are read, so a matched test
                            // case appears even when none of its results pass the filters below.
                            testCaseResultLinkInfos.Add(info);
                            // Takes the newest result per test point, relying on the descending
                            // run order of the query.
                            List<TestCaseResult> caseResults = (from x in filteredTestResult
                                                                where x.TestCase != null && x.TestCase.Id == testCaseID.ToString()
                                                                group x by x.TestPoint.Id
                                                                into xGTP
                                                                select xGTP.FirstOrDefault()).ToList();
                            foreach (var item in caseResults)
                            {

                                try
                                {
                                    // Results with an empty outcome are dropped before their suite
                                    // is checked.
                                    if (!string.IsNullOrEmpty(item.Outcome))
                                    {
                                        TestSuite calcTestSuite = testSuites.Where(x => x.Id == Convert.ToInt32(item.TestSuite.Id)).FirstOrDefault();
                                        if (calcTestSuite == null)
                                            continue;
                                        string outcome = item.Outcome;
                                        // Lower-cased "notapplicable" is mapped to the display
                                        // label "Not Applicable".
                                        if (string.Compare(outcome.ToLower(), CONST_NOTAPPLICABLE, StringComparison.CurrentCulture) == 0)
                                        {
                                            outcome = CONST_NOT_APPLICABLE;
                                        }
                                        TestCaseResultInfo testCaseResultInfo = new TestCaseResultInfo();
                                        testCaseResultInfo.ConfigurationId = Convert.ToInt32(item.Configuration.Id);
                                        testCaseResultInfo.ConfigurationName = item.Configuration.Name;
                                        testCaseResultInfo.Outcome = outcome;
                                        // The result state is stored as text in the shared model.
                                        testCaseResultInfo.State = item.State.ToString();
                                        testCaseResultInfo.TestPointId = Convert.ToInt32(item.TestPoint.Id);
                                        testCaseResultInfo.TestResultId = Convert.ToInt32(item.Id);
                                        // The requirement id comes from the kept suite the result
                                        // belongs to, not from the requested list.
                                        testCaseResultInfo.LinkedWorkItemId = calcTestSuite.RequirementId;
                                        // The info for this case was added above, so the index is
                                        // normally found. Title comes from the last result
                                        // handled.
                                        int index = testCaseResultLinkInfos.FindIndex(x => x.TestCaseID == Convert.ToInt32(item.TestCase.Id));
                                        if (index > -1)
                                        {
                                            testCaseResultLinkInfos[index].TestCaseResults.Add(testCaseResultInfo);
                                            testCaseResultLinkInfos[index].Title = (item.TestCase.Name);
                                        }
                                    }
                                }
                                catch(Exception ex)
                                {
                                    DebugLogger.LogError($"{ex}Iterate for filteredTestResult");
                                }

                            }
                        }
                        catch (Exception e)
                        {
                            DebugLogger.LogDebug($"Iterate for foundTestcases");
                            Helper.Log(LogLevel.Error, e);
                        }
                    }
                }


            }
            catch (Exception e)
            {

                Helper.Log(LogLevel.Error,e +
                                                    $"{nameof(VsoQueryRunnerForTestManagementProject)}.{nameof(GetTestCaseResultLinkInfoFromServer)}()"
                    );
            }
            stopWatch.Stop();
            DebugLogger.LogDebug($"testCaseCount: {testCaseIDs.Count}, requirementSuiteIDs: {requirementSuiteIDs.Count}");
            DebugLogger.LogDebug(string.Format("Time taken to GetTestCaseResultLinkInfoFromServer is {0}:{1}:{2} min:secs:mil ", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));
            DebugLogger.LogDebug("VsoQueryRunnerForTestManagementProject.GetTestCaseResultLinkInfoFromServer() End");
            // Also returned after an outer failure, holding whatever entries were added before it.
            return testCaseResultLinkInfos;
        }
        /// <summary>
        /// Maps each test case id to the suites that contain it, with one request per id. The map
        /// holds only ids whose request finished.
        /// </summary>
        IDictionary<int, List<TestSuite>> GetSuitesByTestCasesIds(List<int> testCaseIDs)
        {
            IDictionary<int, List<TestSuite>> suitesByTestCaseIds = new Dictionary<int, List<TestSuite>>();
            try
            {
                List<Task<List<TestSuite>>> tasks = new List<Task<List<TestSuite>>>();
                foreach (var testCaseId in testCaseIDs)
                {
                    // All requests start at once, one per test case, with no limit on concurrency.
                    tasks.Add(WiProject.TestManagementClient.GetSuitesByTestCaseIdAsync(testCaseId));
                }
                for (int i = 0; i < tasks.Count; i++)
                {
                    // Wait throws when a task faults. That case is logged and skipped, and cases
                    // after it are still read.
                    try
                    {
                        tasks[i].Wait();
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError(e);
                        continue;
                    }
                    // Only tasks that ran to completion are stored in the map.
                    if (tasks[i].Status == TaskStatus.RanToCompletion)
                    {
                        try
                        {
                            // Tasks are in the same order as the ids, so index i pairs each task
                            // with its test case. A duplicate id throws on Add and is stored as an
                            // empty list.
                            suitesByTestCaseIds.Add(testCaseIDs[i], tasks[i].Result);
                        }
                        catch (Exception e)
                        {
                            DebugLogger.LogError(e);
                            suitesByTestCaseIds.Add(testCaseIDs[i], new List<TestSuite>());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            return suitesByTestCaseIds;
        }
        /// <summary>
        /// Point-first route. It reads all points of the test cases in pages and keeps run points
        /// with their suite ids. It then fetches only the suites those points belong to and keeps
        /// results in requirement suites whose requirement was requested.
        /// </summary>
        TestCaseDetailedCollection GetTestCaseResultLinkInfoThroughTestPointFromServer(List<int> testCaseIDs, List<int> requirementSuiteIDs)
        {

            DebugLogger.LogStart("VsoQueryRunnerForTestManagementProject", "GetTestCaseResultLinkInfoThroughTestPointFromServer");
            if (testCaseIDs == null || testCaseIDs.Count == 0 || requirementSuiteIDs == null || requirementSuiteIDs.Count == 0)
                return null;

            TestCaseDetailedCollection testCaseResultLinkInfos = new TestCaseDetailedCollection();
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            try
            {

                TestCaseDetailedCollection testCaseResultLinks = new TestCaseDetailedCollection();
                List<int> suiteIds = new List<int>();
                IDictionary<int, int> suitePlanIds = new Dictionary<int, int>();
                // Passing addActive false drops unrun points and stores each suite id in
                // LinkedWorkItemId. The step after swaps that for the requirement id.
                testCaseResultLinks = GetTestPointsAndUpdateModel(testCaseIDs, ref suitePlanIds, ref suiteIds, false);

                // With no suite-to-plan pairs there is nothing to look up. The empty collection
                // created above is returned, not null.
                if (suitePlanIds.Keys.Count > 0)
                {
                    testCaseResultLinkInfos = GetTestSuitesByIdsAndUpdateModelByRequirementIds(suitePlanIds, requirementSuiteIDs, testCaseResultLinks);
                }
            }
            catch (Exception e)
            {

                Helper.Log(LogLevel.Error,e +
                                                    $"{nameof(VsoQueryRunnerForTestManagementProject)}.{nameof(GetTestCaseResultLinkInfoThroughTestPointFromServer)}()");
            }
            stopWatch.Stop();
            DebugLogger.LogDebug($"testCaseCount: {testCaseIDs.Count}, requirementSuiteIDs: {requirementSuiteIDs.Count}");
            DebugLogger.LogDebug(string.Format("Time taken to GetTestCaseResultLinkInfoThroughTestPointFromServer is {0}:{1}:{2} min:secs:mil ", stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds));
            DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "GetTestCaseResultLinkInfoThroughTestPointFromServer");
            // Null is returned only for empty inputs. Failures give an empty or partial
            // collection.
            return testCaseResultLinkInfos;
        }
        /// <summary>
        /// Turns the test points of the given test cases into one TestCaseDetailedInfo per case,
        /// with one TestCaseResultInfo per point holding configuration, outcome, suite, plan and
        /// any last run and build. Through the ref parameters it also reports each distinct suite
        /// id seen and the plan id of each suite. addActive chooses between showing unrun points as
        /// Active and dropping them. fetchDetailedResult allows a follow-up query to fill in run
        /// ids and build numbers.
        /// </summary>
        TestCaseDetailedCollection GetTestPointsAndUpdateModel(List<int> testcaseIds, ref IDictionary<int, int> suiteIdsPlanIds, ref List<int> suiteIds, bool addActive = true, bool fetchDetailedResult = false)
        {
            TestCaseDetailedCollection testCaseDetailedCollection = new TestCaseDetailedCollection();
            DebugLogger.LogStart("VsoQueryRunnerForTestManagementProject", "GetTestPointsAndUpdateModel");
            bool isTestResultFound = false;
            List<int> pointIds = new List<int>();
            try
            {
                // The paged fetch returns the points gathered so far when it fails, so this loop
                // may see a partial list.
                List<TestPoint> testPoints = GetTestPointsPageWise(testcaseIds);


                DebugLogger.LogDebug("points.Count: " + testPoints.Count());
                foreach (TestPoint point in testPoints)
                {
                    try
                    {
                        // Points with no test case id or no outcome are skipped.
                        if (point == null || point.TestCase == null || point.TestCase.Id == null || point.Outcome == null)
                        {
                            DebugLogger.LogDebug("point == null || point.TestCase == null || point.TestCase.Id == null || point.Outcome == null");
                            continue;
                        }
                        int planId = -1;
                        int suiteId = 0;

                        // A suite id on the point itself is preferred. The URL is read only when
                        // that reference is missing.
                        if (point.Suite == null || point.Suite.Id == null)
                        {
                            if (string.IsNullOrEmpty(point.Url))
                            {
                                DebugLogger.LogDebug("string.IsNullOrEmpty(point.Url) at test case id: " + point.TestCase.Id);
                            }
                            else
                            {
                                string url = point.Url;
                                // When the point has no suite, the suite id is read from its URL:
                                // the digits between "/Suites/" and the next "/" (8 is the length
                                // of "/Suites/"). For example, ".../Suites/42/Points/7" gives 42.
                                // A non-numeric segment throws, and that point is skipped.
                                int planStartIndex = url.IndexOf("/Suites/");
                                if (planStartIndex > 0)
                                {
                                    planStartIndex += 8;


                                    string planSection = url.Substring(planStartIndex);
                                    if (!string.IsNullOrEmpty(planSection))
                                    {
                                        int endIndex = planSection.IndexOf("/");
                                        if (endIndex > 0)
                                        {
                                            string planIdStr = planSection.Substring(0, endIndex);
                                            suiteId = Convert.ToInt32(planIdStr);
                                        }
                                    }
                                }
                            }
                            // A point whose suite cannot be found is dropped.
                            if (suiteId == 0)
                                continue;
                        }
                        else
                        {
                            suiteId = Convert.ToInt32(point.Suite.Id);
                        }
                        string outcome = point.Outcome;
                        // Outcomes are compared with enum names as strings, case-sensitive, so
                        // only those exact spellings are mapped to labels.
                        if (string.Compare(outcome, TestOutcome.NotApplicable.ToString(), StringComparison.CurrentCulture) == 0)
                        {
                            outcome = CONST_NOT_APPLICABLE;
                        }
                        else if (string.Compare(outcome, Microsoft.TeamFoundation.TestManagement.WebApi.TestOutcome.Unspecified.ToString(), StringComparison.CurrentCulture) == 0)
                        {
                            // In link mode an unrun point is skipped rather than shown as Active.
                            if (addActive)
                            {
                                outcome = CONST_ACTIVE_IN_CAMEL;
                            }
                            else
                                continue;
                        }

                        int tcId = Convert.ToInt32(point.TestCase.Id);
                        // Points for the same test case are gathered under one entry. A new entry
                        // is added only when none exists yet.
                        var idxTestCaseDetailedInfo = testCaseDetailedCollection.FindIndex(x => x.TestCaseID == tcId);
                        // A new object is made on every pass but is replaced by the existing entry
                        // when one is found.
                        TestCaseDetailedInfo testCaseDetailedInfo = new TestCaseDetailedInfo();
                        
                        if (idxTestCaseDetailedInfo>-1)
                        {
                            testCaseDetailedInfo = testCaseDetailedCollection[idxTestCaseDetailedInfo];
                        }
                        else
                        {
                            testCaseDetailedInfo.TestCaseID = tcId;
                            if (point.TestCase.Name != null)
                                testCaseDetailedInfo.Title = point.TestCase.Name;
                            testCaseDetailedInfo.TestCaseResults = new List<TestCaseResultInfo>();
                        }
                        TestCaseResultInfo testCaseResult = new TestCaseResultInfo();
                        if (point.Configuration != null)
                        {
                            if (point.Configuration.Id != null)
                            {
                                testCaseResult.ConfigurationId = Convert.ToInt32(point.Configuration.Id);
                            }
                            if (point.Configuration.Name != null)
                            {
                                testCaseResult.ConfigurationName = point.Configuration.Name;
                            }
                        }
                        testCaseResult.Outcome = outcome;

                        if (point.LastRunBuildNumber != null)
                        { 
                            testCaseResult.BuildNumber = point.LastRunBuildNumber;
                            // A build number or last result details means detail data is already
                            // present, which suppresses the follow-up point query.
                            isTestResultFound = true;
                        }
                        // The last run id is taken directly from the point, so the follow-up query
                        // is needed only when the point lacks it.
                        if (point.LastTestRun != null && !string.IsNullOrEmpty(point.LastTestRun.Id))
                        {
                            testCaseResult.TestRunId = Convert.ToInt32(point.LastTestRun.Id);
                        }
                        if(point.LastResultDetails!=null)
                        {

                            isTestResultFound = true;
                        }
                        if (point.TestPlan == null || point.TestPlan.Id == null)
                        {
                            if (string.IsNullOrEmpty(point.Url))
                            {
                                DebugLogger.LogDebug("string.IsNullOrEmpty(point.Url)");
                            }
                            else
                            {
                                string url = point.Url;
                                // Same URL fallback for the plan id, where 7 is the length of
                                // "/Plans/". It stays -1 when none is found.
                                int planStartIndex = url.IndexOf("/Plans/");
                                if (planStartIndex > 0)
                                {
                                    planStartIndex += 7;


                                    string planSection = url.Substring(planStartIndex);
                                    if (!string.IsNullOrEmpty(planSection))
                                    {
                                        int endIndex = planSection.IndexOf("/");
                                        if (endIndex > 0)
                                        {
                                            string planStr = planSection.Substring(0, endIndex);
                                            planId = Convert.ToInt32(planStr);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            planId = Convert.ToInt32(point.TestPlan.Id);
                        }
                        // Suite bookkeeping happens only for a positive suite id. A point with a
                        // suite reference of 0 is kept but is not recorded in suiteIds.
                        if (suiteId > 0)
                        {
                            if (!addActive)
                            {
                                testCaseResult.LinkedWorkItemId = suiteId;
                            }
                            // suiteIds and suiteIdsPlanIds belong to the caller, so ids already
                            // present from earlier use are not added again.
                            int idxSuiteId = suiteIds.FindIndex(x => x == suiteId);
                            if (idxSuiteId == -1)
                            {
                                suiteIds.Add(suiteId);
                                // The suite-to-plan map holds only the first plan seen per suite,
                                // and only when that plan id is positive.
                                if (planId > 0)
                                {
                                    suiteIdsPlanIds.Add(suiteId, planId);
                                }

                            }
                        }
                        // pointIds gathers every kept point across all test cases for the
                        // follow-up query.
                        pointIds.Add(point.Id);
                        testCaseResult.TestPointId = point.Id;
                        // Suite and plan ids are kept on each result so that the follow-up step
                        // can tell which results it can enrich.
                        testCaseResult.TestSuiteId = suiteId;
                        testCaseResult.TestPlanId = planId;
                        
                        testCaseDetailedInfo.TestCaseResults.Add(testCaseResult);
                        if (idxTestCaseDetailedInfo>-1)
                            testCaseDetailedCollection[idxTestCaseDetailedInfo] = testCaseDetailedInfo;
                        else
                            testCaseDetailedCollection.Add(testCaseDetailedInfo);
                    }
                    catch(Exception ex)
                    {
                        // A failure on one point is logged and only that point is lost. Points
                        // added earlier stay in the collection.
                        DebugLogger.LogError(ex);
                    }
                
                }
                // The follow-up query runs only when asked for and when no point already carried
                // result details. It fills run ids and build numbers from a per-suite point query.
                if (fetchDetailedResult && !isTestResultFound && pointIds != null && pointIds.Count > 0)
                {
                    // For example, point ids 12, 5, 12 give the string "5,12", which is sent to
                    // every suite query.
                    pointIds.Sort();
                    pointIds = pointIds.Distinct().ToList();
                    string testPointIds = string.Join(",", pointIds);
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    List<TestPoint> querypoints = this.QueryTestPointsBySuiteIdPlanIdPointId(suiteIdsPlanIds, testPointIds);
                    if(querypoints!=null || querypoints.Count > 0)
                    {
                        string tcID = string.Empty;
                        string suiteID = string.Empty;
                        string planID = string.Empty;
                        int pointID = -1;
                        TestPoint point = null;
                        for (int x=0; x<testCaseDetailedCollection.Count;x++)
                        {
                            // Entries without a positive id or without results are passed over.
                            if(testCaseDetailedCollection[x]!=null && testCaseDetailedCollection[x].TestCaseID > 0 
                                && testCaseDetailedCollection[x].TestCaseResults!=null && testCaseDetailedCollection[x].TestCaseResults.Count!=0)
                            {
                                tcID = testCaseDetailedCollection[x].TestCaseID.ToString();
                                foreach (TestCaseResultInfo y in testCaseDetailedCollection[x].TestCaseResults)
                                {
                                    // Only results with positive suite, point and plan ids are
                                    // enriched. Others keep the values set in the loop above.
                                    if ( y != null && y.TestSuiteId > 0 && y.TestPointId > 0 && y.TestPlanId > 0)
                                    {
                                        suiteID = y.TestSuiteId.ToString();
                                        planID = y.TestPlanId.ToString();
                                        pointID = y.TestPointId;
                                        // Both the point id and the test case id must match,
                                        // because the same point list spans every suite queried.
                                        point = querypoints.FirstOrDefault(p => p != null && p.Id == pointID && p.TestCase != null &&  p.TestCase.Id == tcID);
                                        if (point != null)
                                        {
                                            if (point.LastTestRun != null && !string.IsNullOrEmpty(point.LastTestRun.Id))
                                            {
                                                y.TestRunId = Convert.ToInt32(point.LastTestRun.Id);
                                            }
                                            // An empty build number from the query does not
                                            // overwrite a value already present.
                                            if (!string.IsNullOrEmpty(point.LastRunBuildNumber))
                                            {
                                                y.BuildNumber = point.LastRunBuildNumber;
                                            }

                                        }

                                    }

                                }
                            }
                        }

                    }
                    sw.Stop();
                    DebugLogger.LogDebug(string.Format("Time taken to fetch further deatil form TestPoint is: {0}",sw.Elapsed));
                }
            }
            catch(Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "GetTestPointsAndUpdateModel");
            // On an outer failure, the collection built so far is returned, and the ref outputs
            // keep whatever was added before the failure.
            return testCaseDetailedCollection;
        }

        /// <summary>
        /// Fetches the suites named in suiteIdsPlanIds and keeps, for each test case in
        /// testCaseDetails, only the results whose suite is a requirement suite for one of
        /// requirementIds. The input entries are changed in place, and the same objects are
        /// returned. For example, a result with LinkedWorkItemId 42, where suite 42 has
        /// RequirementId 1001 and requirementIds holds 1001, is kept with LinkedWorkItemId 1001. If
        /// requirementIds lacks 1001, that result is dropped.
        /// </summary>
        TestCaseDetailedCollection GetTestSuitesByIdsAndUpdateModelByRequirementIds(IDictionary<int, int> suiteIdsPlanIds, List<int> requirementIds, TestCaseDetailedCollection testCaseDetails)
        {
            TestCaseDetailedCollection testCaseDetailedCollection = new TestCaseDetailedCollection();
            DebugLogger.LogStart("VsoQueryRunnerForTestManagementProject", "GetTestSuitesByIdsAndUpdateModelByRequirementIds");
            try
            {

                List<TestSuite> suites = GetTestSuitesByPlanIdAndSuiteId(suiteIdsPlanIds);
                foreach (var item in testCaseDetails)
                {
                    List<TestCaseResultInfo> testCaseResultInfos = new List<TestCaseResultInfo>();
                    foreach (var resInfo in item.TestCaseResults)
                    {
                        // Each result is compared against the fetched suites until one has a
                        // matching suite id.
                        foreach (TestSuite suite in suites)
                        {
                            // Only requirement-based suites are kept. resInfo.LinkedWorkItemId
                            // holds a suite id at this point, and it is replaced by the
                            // requirement id when that requirement was requested.
                            if (string.Compare(suite.SuiteType.ToLower(), "requirementtestsuite", StringComparison.CurrentCulture) == 0 && resInfo.LinkedWorkItemId == suite.Id)
                            {
                                int idx = requirementIds.FindIndex(x => x == suite.RequirementId);
                                if (idx > -1)
                                {
                                    resInfo.LinkedWorkItemId = suite.RequirementId;
                                    testCaseResultInfos.Add(resInfo);
                                }
                                // Stops at the first matching suite, whether or not its
                                // requirement was requested.
                                break;
                            }
                        }
                    }
                    // Cases with no linked results are dropped, and their result list is replaced
                    // in place with the filtered one.
                    if (testCaseResultInfos.Count > 0)
                    {
                        item.TestCaseResults = testCaseResultInfos;
                        testCaseDetailedCollection.Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);

            }
            DebugLogger.LogStart("VsoQueryRunnerForTestManagementProject", "GetTestSuitesByIdsAndUpdateModelByRequirementIds");
            return testCaseDetailedCollection;
        }
        /// <summary>
        /// Fetches each suite by plan and suite id on its own task and returns the suites in the
        /// dictionary's enumeration order.
        /// </summary>
        List<TestSuite> GetTestSuitesByPlanIdAndSuiteId(IDictionary<int, int> suiteIdsPlanIds)
        {
            List<TestSuite> suites = new List<TestSuite>();
            DebugLogger.LogStart("VsoQueryRunnerForTestManagementProject", "GetTestSuitesByPlanIdAndSuiteId");
            try
            {
                List<Task<TestSuite>> testSuiteTasks = new List<Task<TestSuite>>();
                foreach (var pair in suiteIdsPlanIds)
                {
                    // The task is created unstarted. Nothing here calls Start, so it runs only
                    // through RunTaskPool.
                    Task<TestSuite> task = new Task<TestSuite>(() =>
                    {
                        // The pair key is the suite id and the value is the plan id.
                        var vsoTestSuite = WiProject.TestManagementClient.GetTestSuiteByIdAsync(WiProject.Id, pair.Value, pair.Key).Result;
                        return vsoTestSuite;
                    });
                    testSuiteTasks.Add(task);
                }
                // Runs at most 20 requests at once. A faulted task throws on Result, and the
                // suites gathered up to that point are returned.
                var runTask = CommonUtility.RunTaskPool(testSuiteTasks, 20);
                runTask.Wait();
                foreach (var t in testSuiteTasks)
                {
                    suites.Add(t.Result);
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "GetTestSuitesByPlanIdAndSuiteId");
            return suites;
        }
        /// <summary>
        /// Fetches the points of all given test cases through the points-by-query API, one request
        /// per page of ids, and joins the pages in page order.
        /// </summary>
        List<TestPoint> GetTestPointsPageWise(List<int> testcaseIds)
        {
            DebugLogger.LogStart("VsoQueryRunnerForTestManagementProject", "GetTestPointsPageWise");
            List<TestPoint> testPointsBuffer = new List<TestPoint>();
            try
            {
                // Test case ids are sent in pages of 200 per points query, with up to 20 pages in
                // flight at once.
                const int POINTS_PER_PAGE = 200;
                int testcaseIdsCount = testcaseIds.Count;
                List<Task<TestPointsQuery>> pageTasks = new List<Task<TestPointsQuery>>();
                // For example, 450 ids make pages of 200, 200 and 50.
                for (int i = 0; i < testcaseIdsCount; i += POINTS_PER_PAGE)
                {
                    // No copy is made; GetRange takes a new slice each time, so the shared list is
                    // not changed.
                    List<int> temp = testcaseIds;
                    List<int> IDs = temp.GetRange(i, Math.Min(POINTS_PER_PAGE, testcaseIds.Count - i));
                    // Each page gets its own query and filter objects, so the tasks share no
                    // filter state.
                    TestPointsQuery pointParamQuery = new TestPointsQuery();
                    PointsFilter pointsFilter = new PointsFilter();
                    pointsFilter.TestcaseIds = IDs;
                    pointParamQuery.PointsFilter = pointsFilter;
                    // Created unstarted and handed to RunTaskPool below, as with the suite tasks.
                    Task<TestPointsQuery> task = new Task<TestPointsQuery>(() =>
                        {
                            var pointsBuffer = WiProject.TestManagementClient.GetPointsByQueryAsync(pointParamQuery, WiProject.Id).Result;
                            return pointsBuffer;
                        });

                    pageTasks.Add(task);
                }

                var runTask = CommonUtility.RunTaskPool(pageTasks, 20);
                runTask.Wait();


                foreach (Task<TestPointsQuery> task in pageTasks)
                {
                    // A faulted page throws on Result and ends the loop. The points gathered
                    // before it are kept.
                    TestPointsQuery query = task.Result;
                    if (query == null || query.Points == null)
                    {
                        DebugLogger.LogDebug("query == null || query.Points == null");
                        continue;
                    }
                    testPointsBuffer.AddRange(query.Points);

                }
            }
            catch(Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "GetTestPointsPageWise");
            return testPointsBuffer;
        }
        /// <summary>
        /// Asks for the given point ids in every suite of suitePlanId, with the key as the suite id
        /// and the value as the plan id, and returns all points found in dictionary order. The
        /// caller matches them back by point id and test case id.
        /// </summary>
        List<TestPoint> QueryTestPointsBySuiteIdPlanIdPointId(IDictionary<int, int> suitePlanId, string pointIds)
        {
            List<TestPoint> testPoints = new List<TestPoint>();
            DebugLogger.LogStart("VsoQueryRunnerForTestManagementProject", "QueryTestPointsBySuiteIdPlanIdPointId");
            try
            {
                List<Task<List<TestPoint>>> planIDTasks = new List<Task<List<TestPoint>>>();
                foreach (var pair in suitePlanId)
                {
                    try
                    {
                        Task<List<TestPoint>> task = new Task<List<TestPoint>>(() =>
                            {
                                // One request per suite and plan pair, each passing the same
                                // comma-separated point id list.
                                var points = WiProject.TestManagementClient.GetPointsAsync(WiProject.Id, pair.Value, pair.Key, null, null, null, pointIds).Result;
                                return points;
                            });
                        planIDTasks.Add(task);
                    }
                    catch (Exception)
                    {
                        CommonUtility.RunTaskPool(planIDTasks, 20).Wait();
                    }
                }

                var runTask = CommonUtility.RunTaskPool(planIDTasks, 20);
                runTask.Wait();
                // A faulted request throws on Result, and the points read before it are returned.
                foreach (var planIDTask in planIDTasks)
                {
                    testPoints.AddRange(planIDTask.Result);
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("VsoQueryRunnerForTestManagementProject", "GetTestPointsBySuiteIdPlanIdPointId");
            return testPoints;
        }
        #endregion

    }

}
