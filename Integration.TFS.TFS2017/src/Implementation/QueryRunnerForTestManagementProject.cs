/*
 * Gathers test-management data for one team project: the Test Case form's link settings, test
 * configurations, test steps, parameter tables, results and result links. Most public members
 * check two configuration state flags. When ProjectMoved2017u3 is set and
 * ExcludeTestConfigurationAndRunContents is not, they use the web API client. Otherwise they use
 * the client object model through WIProject.TestManagementProject. GetTestCaseDetails can run the
 * steps query on a background task while parameters and results load on the calling thread, then
 * combines the parts with MergeTestCaseDetails. Per-test-case output is built by looking up each
 * case and passing it to GenerateTesCaseFormatting, which adds actions and then parameters.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.TestCases;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.TestManagement.Client;
using ITestBase = Microsoft.TeamFoundation.TestManagement.Client.ITestBase;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi;
using Microsoft.VisualStudio.Services.WebApi;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class QueryRunnerForTestManagementProject : QueryRunner
    {
        #region Constant
        /// <summary>
        /// Name of the work item type whose DisplayForm XML is read by
        /// TestCaseResultProcessTemplateInfo.
        /// </summary>
        private const string CONST_TEST_CASE = "Test Case";
        private const string CONST_NOTAPPLICABLE = "notapplicable";
        private const string CONST_UNSPECIFIED = "unspecified";
        private const string CONST_NOT_APPLICABLE = "Not Applicable";
        private const string CONST_ACTIVE = "active";
        private const string CONST_ACTIVE_IN_CAMEL = "Active";
        private const string CONST_SELECT_STAR_FROM_TESTPOINT_WHERE_TESTCASEID_IN_ = "SELECT * From TestPoint where TestCaseId In ";
        #endregion

        /// <summary>
        /// Every argument is forwarded to the base runner unchanged, and null is passed for the
        /// base's last parameter.
        /// </summary>
        public QueryRunnerForTestManagementProject(TfsTeamProjectCollection teamProjectCollection, string teamProjectName, WIProject wiProject, ICredentials credentials)
            : base(teamProjectCollection, teamProjectName, wiProject, credentials, null)
        {
        }

        /// <summary>
        /// Parses the Test Case form again on every read. It returns null when the project has no
        /// Test Case type, when the type has an empty DisplayForm, or when the parsing inside the
        /// try throws. When no LinksControlOptions element yields both link types and work item
        /// types, it returns an empty info object rather than null.
        /// </summary>
        public TestCaseResultProcessTemplateInfo TestCaseResultProcessTemplateInfo
        {
            get
            {
                string Const_LinkType = "LinkType";
                string Const_FilterOn = "FilterOn";
                string Const_WorkItemType = "WorkItemType";
                TestCaseResultProcessTemplateInfo processTemplateInfo = null;
                WorkItemType testCaseWorkItemType = WIProject.LocalWIProject.WorkItemTypes[CONST_TEST_CASE];
                // An empty DisplayForm is rejected here because LoadXml cannot parse an empty
                // string.
                if (testCaseWorkItemType == null || string.IsNullOrEmpty(testCaseWorkItemType.DisplayForm)) return null;

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(testCaseWorkItemType.DisplayForm);
                try
                {
                    // LinksControlOptions elements are tried in document order. The first one that
                    // yields at least one resolved link type end ends the loop, with or without
                    // work item types.
                    XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("LinksControlOptions");
                    TestCaseResultProcessTemplateInfo processTemplateInfoObj = new TestCaseResultProcessTemplateInfo();
                    for (int i = 0; i < xmlNodeList.Count; i++)
                    {
                        XmlNode linksOptions = xmlNodeList[i];
                        if (linksOptions != null && linksOptions.HasChildNodes)
                        {                       
                            // Selects the Filter children of WorkItemLinkFilters elements whose
                            // FilterType attribute equals include. Both filter lists must be
                            // non-empty before any link type is resolved.
                            string xpath = "//WorkItemLinkFilters [@FilterType='include']/Filter";
                            XmlNodeList linkTypesXmlNodeList = linksOptions.SelectNodes(xpath);
                            if (linkTypesXmlNodeList != null && linkTypesXmlNodeList.Count > 0)
                            {
                                // Same selection for the work item type filters. A control with
                                // link filters but no work item type filters is passed over
                                // without resolving anything.
                                xpath = "//WorkItemTypeFilters [@FilterType='include']/Filter";
                                XmlNodeList workItemTypesXmlList = linksOptions.SelectNodes(xpath);
                                if (workItemTypesXmlList != null && workItemTypesXmlList.Count > 0)
                                {
                                    string sDisplayName = string.Empty;
                                    foreach (XmlNode filter in linkTypesXmlNodeList)
                                    {
                                        // Filters without a LinkType attribute add nothing, so a
                                        // list made only of such filters leaves HasLinkTypeInfo
                                        // unchanged.
                                        if (filter != null && filter.Attributes != null && filter.Attributes.Count > 0 && filter.Attributes[Const_LinkType] != null)
                                        {
                                            sDisplayName = filter.Attributes[Const_LinkType].Value;
                                            // A missing FilterOn attribute counts as the forward
                                            // direction. Only the text "reversename", in any
                                            // letter case, selects reverse ends, because the
                                            // comparison ignores case.
                                            bool FilterOnForwardLink = filter.Attributes[Const_FilterOn] == null || string.Compare(filter.Attributes[Const_FilterOn].Value, "reversename", StringComparison.OrdinalIgnoreCase) != 0;//FilterOn="ReverseName"
                                            // Takes the first link type end whose direction
                                            // matches and whose ImmutableName contains the
                                            // LinkType text as a substring. For example, LinkType
                                            // "A.B" with forward direction would match an end
                                            // named "A.B-Forward". Ends that don't match are
                                            // skipped, and no name is added.
                                            var cmdLinkTypeFromDisplayName = WIProject.LocalWIProject.Store.WorkItemLinkTypes.LinkTypeEnds.FirstOrDefault(x => x.IsForwardLink == FilterOnForwardLink && x.ImmutableName.Contains(sDisplayName));
                                            if (cmdLinkTypeFromDisplayName != null) processTemplateInfoObj.LinkTypeReferenceNames.Add(cmdLinkTypeFromDisplayName.ImmutableName);
                                        }
                                    }

                                    // When none of the filters resolved to a link type end, the
                                    // object is replaced with a fresh one and the next
                                    // LinksControlOptions element is tried.
                                    if (!processTemplateInfoObj.HasLinkTypeInfo)
                                    {
                                        processTemplateInfoObj = new TestCaseResultProcessTemplateInfo();
                                        continue;
                                    }

                                    // Work item type names are copied as they appear in the
                                    // WorkItemType attribute, without checking that the type
                                    // exists in the project.
                                    foreach (XmlNode linkedWorkItem in workItemTypesXmlList)
                                    {                                        
                                        if (linkedWorkItem != null && linkedWorkItem.Attributes != null && linkedWorkItem.Attributes.Count> 0 && linkedWorkItem.Attributes[Const_WorkItemType] != null)
                                        {
                                            processTemplateInfoObj.WorkItemTypes.Add(linkedWorkItem.Attributes[Const_WorkItemType].Value);
                                        }
                                    }

                                    // Link types were found but no work item types were. The
                                    // search stops here and returns an empty info object; later
                                    // controls are not tried.
                                    if (processTemplateInfoObj.WorkItemTypes.Count == 0)
                                    {
                                        processTemplateInfoObj = new TestCaseResultProcessTemplateInfo();
                                        break;
                                    }

                                    // Removing duplicates and then sorting makes the result
                                    // independent of filter order and repetition in the XML. For
                                    // example, ["B","A","B"] becomes ["A","B"].
                                    processTemplateInfoObj.LinkTypeReferenceNames = processTemplateInfoObj.LinkTypeReferenceNames.Distinct().ToList();
                                    processTemplateInfoObj.WorkItemTypes = processTemplateInfoObj.WorkItemTypes.Distinct().ToList();
                                    processTemplateInfoObj.LinkTypeReferenceNames.Sort();
                                    processTemplateInfoObj.WorkItemTypes.Sort();
                                    break;
                                }
                            }
                        }
                    }

                    // This line is also reached when no control matched, which is why the property
                    // returns an empty object instead of null in that case.
                    processTemplateInfo = processTemplateInfoObj;
                }
                catch (Exception ex)
                {
                    // After an exception, processTemplateInfo is still null, so the caller gets
                    // null.
                    DebugLogger.LogError(ex, "WIProject.TestCaseResultProcessTemplateInfo");
                }

                return processTemplateInfo;
            }
        }

        /// <summary>
        /// Returns id and name pairs for every test configuration, sorted by id. On an exception
        /// the error is logged and the list built up to that point is returned, so it can be
        /// partial and not yet sorted.
        /// </summary>
        public List<TestConfigurationInfo> TestConfiguration
        {
            get
            {
                List<TestConfigurationInfo> testConfiguration = new List<TestConfigurationInfo>();
                // The mode text appears only in the debug log lines, so the log shows which source
                // was used.
                string mode = "None";
                try {
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ProjectMoved2017u3) && !CommonUtility.HasConfigurationState(ConfigurationStateFields.ExcludeTestConfigurationAndRunContents))
                    {
                        mode = "Embed";
                        var api = WIProject.TestManagementWebApiClient;
                        // Result blocks until the web API call finishes. A failed call surfaces as
                        // an AggregateException, and a WIProject.Id that is not a GUID throws a
                        // FormatException; the catch below logs either one.
                        var configurations = api.GetTestConfigurationsAsync(new Guid(WIProject.Id), null, null, null).Result;
                        foreach (var item in configurations)
                        {
                            // Null entries are skipped, so the list can hold fewer items than the
                            // server returned.
                            if(item != null)
                                testConfiguration.Add(new TestConfigurationInfo(item.Id, item.Name));
                        }
                        testConfiguration = testConfiguration.OrderBy(x => x.id).ToList<TestConfigurationInfo>();
                    } else
                    {
                        mode = "Normal";
                        // Uses the client object model's query language to read every
                        // configuration in the project.
                        var localTestConfigurations = WIProject.TestManagementProject.TestConfigurations.Query("select * from TestConfiguration");
                        foreach (var item in localTestConfigurations)
                        {
                            if (item != null) 
                                testConfiguration.Add(new TestConfigurationInfo(item.Id, item.Name));
                        }
                        testConfiguration = testConfiguration.OrderBy(x => x.id).ToList<TestConfigurationInfo>();
                    }
                    int confgCount = (testConfiguration == null) ? 0 : testConfiguration.Count;
                    DebugLogger.LogDebug($"TestConfiguration count: {confgCount}  -  Mode: {mode} ");
                }
                catch (Exception ex)
                {
                    DebugLogger.LogDebug($"TestConfiguration count: 0  -  Mode: {mode} ");
                    DebugLogger.LogError(ex, "QueryRunnerForTestManagementProject.TestConfiguration");
                }
                return testConfiguration;
            }
        }

        /// <summary>
        /// Times GetTestSteps and logs the elapsed time around it. The result is passed back
        /// unchanged.
        /// </summary>
        public TestCaseDetailedInfo GetTestCaseSteps(int testCaseID, int revisionID)
        {
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), nameof(GetTestCaseSteps));
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            TestCaseDetailedInfo testCasesStepsInfo = GetTestSteps(testCaseID, revisionID);
            stopWatch.Stop();
            DebugLogger.LogDebug($"GetTestCaseSteps: Time taken is : {stopWatch.Elapsed}");
            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GetTestCaseSteps));

            return testCasesStepsInfo;
        }

        /// <summary>
        /// Wraps RunSharedStepsQuery with start and end log entries and adds no processing of its
        /// own.
        /// </summary>
        public TestCaseDetailedCollection GetSharedStepsDetails(List<int> wiIDs)
        {
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), nameof(GetSharedStepsDetails));
            TestCaseDetailedCollection sharedStepsCollection = RunSharedStepsQuery(wiIDs);
            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GetSharedStepsDetails));
            return sharedStepsCollection;
        }

        /// <summary>
        /// Returns null for a null or empty id list. revIds is passed only to the web API branch;
        /// the object model branch does not read it. In that branch, steps run on a background task
        /// while parameters and results load on the calling thread, and the parts are then merged.
        /// When only results are requested, they are returned without merging.
        /// </summary>
        public TestCaseDetailedCollection GetTestCaseDetails(List<int> testCaseIds, List<int> revIds, bool fetchTestResults, bool fetchTestCaseSteps, bool fetchSubSharedSteps, bool fetchParameterValues, bool fetchDetailedResult)
        {
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), nameof(GetTestCaseDetails));
            if (testCaseIds == null || testCaseIds.Count == 0)
            {
                DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GetTestCaseDetails));
                return null;
            }

            TestCaseDetailedCollection testResultObjects = null;
            TestCaseDetailedCollection testParameterValues = null;

            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ProjectMoved2017u3) && !CommonUtility.HasConfigurationState(ConfigurationStateFields.ExcludeTestConfigurationAndRunContents))
            {
                // The web API path receives every flag and does its own merging, so the task-based
                // code below does not run in this mode.
                testResultObjects = GetTestCaseDetailsFromWebApi(testCaseIds, fetchTestResults, fetchTestCaseSteps, fetchSubSharedSteps, fetchParameterValues, fetchDetailedResult, revIds);
            }
            else
            {
               //Executing in Parallel
                Task<TestCaseDetailedCollection> task = null;
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                if (fetchTestCaseSteps)
                {
                    // The steps query runs on a thread pool task so it overlaps with the parameter
                    // and result queries that follow on the calling thread.
                    task = Task.Factory.StartNew<TestCaseDetailedCollection>(() =>
                    {
                        return GetTestSteps(testCaseIds, fetchSubSharedSteps);
                    });
                }

                if (fetchParameterValues && !fetchTestCaseSteps) //If testCaseSteps are fetched than No Need to fetch the parameter values again 
                {
                    testParameterValues = new TestCaseDetailedCollection();
                    // Loads the test case objects once and reads each one's parameter table. The
                    // as-casts give null when an object lacks the newer interfaces.
                    List<ITestCase> testCases = RunTestCaseStepsQuery(testCaseIds);
                    foreach (var testCase in testCases)
                    {
                        ITestCase2 testCase2 = testCase as ITestCase2;
                        ITestCase3 testCase3 = testCase as ITestCase3;
                        TestCaseParameterValues testCaseParameterValues = GetTestParametersFromTestCase(testCase, testCase2, testCase3);
                        testParameterValues.Add(new TestCaseDetailedInfo()
                        {
                            ParameterValues = testCaseParameterValues,
                            TestCaseID = testCase.Id
                        });
                    }
                }
                if (fetchTestResults)
                    testResultObjects = GetTestResultsUsingTestSuites(testCaseIds, fetchDetailedResult);
                // A merge is needed only when steps or parameters were loaded. Otherwise
                // testResultObjects is returned as is, which is null when results were not
                // requested.
                if (task != null || testParameterValues != null)
                {
                    TestCaseDetailedCollection testCaseCollection = null;
                    if (task != null)
                    {
                        // Waits for the background steps query. If that query threw, the exception
                        // reaches the caller here wrapped in an AggregateException, because
                        // nothing here catches it.
                        task.Wait();
                        testCaseCollection = task.Result;
                    }

                    // Any missing part is passed to MergeTestCaseDetails as null. For example,
                    // when only steps were requested, results and parameters are both null here.
                    testResultObjects = MergeTestCaseDetails(testResultObjects, testCaseCollection, testParameterValues);
                }
                stopWatch.Stop();
                DebugLogger.LogDebug($"GetTestCaseDetails: Time taken is : {stopWatch.Elapsed}");

                DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GetTestCaseDetails));
            }

            return testResultObjects;
        }

        /// <summary>
        /// Returns null when there are no ids or when none of results, steps or parameters is
        /// requested. The body gathers results through GetTestResultFromWebAPI. It still reads
        /// parameter tables through the object model query RunTestCaseStepsQuery, then merges them
        /// with null passed for steps.
        /// </summary>
        public TestCaseDetailedCollection GetTestCaseDetailsFromWebApi(List<int> testCaseIds, bool fetchTestResults, bool fetchTestSteps, bool fetchSubSharedSteps = false, bool fetchParameterValues = false, bool fetchDetailedResult = false, List<int> revIds = null)
        {
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), nameof(GetTestCaseDetailsFromWebApi));
            if (testCaseIds == null || testCaseIds.Count == 0 || (!fetchTestResults && !fetchTestSteps && !fetchParameterValues))
            {
                DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GetTestCaseDetailsFromWebApi));
                return null;
            }
            TestCaseDetailedCollection testResultObjects = null;
            TestCaseDetailedCollection testParameterValues = null;

            if (fetchParameterValues)
            {
                testParameterValues = new TestCaseDetailedCollection();
                // Parameter tables come from the object model test case objects even in this web
                // API path.
                List<ITestCase> testCases = RunTestCaseStepsQuery(testCaseIds);
                foreach (var testCase in testCases)
                {
                    ITestCase2 testCase2 = testCase as ITestCase2;
                    ITestCase3 testCase3 = testCase as ITestCase3;
                    TestCaseParameterValues testCaseParameterValues = GetTestParametersFromTestCase(testCase, testCase2, testCase3);
                    testParameterValues.Add(new TestCaseDetailedInfo()
                    {
                        ParameterValues = testCaseParameterValues,
                        TestCaseID = testCase.Id
                    });
                }
            }

            if (fetchTestResults)
                testResultObjects = GetTestResultFromWebAPI(testCaseIds,fetchDetailedResult);

            // Merging happens only when parameters were requested. Results alone are returned
            // exactly as GetTestResultFromWebAPI produced them.
            if (testParameterValues != null)
                testResultObjects = MergeTestCaseDetails(testResultObjects, null, testParameterValues);

            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GetTestCaseDetailsFromWebApi));
            return testResultObjects;
        }

        /// <summary>
        /// Turns a test case's local parameter table into a map from column name to that column's
        /// values, in row order, with each value HTML-encoded. For example, columns "user" and
        /// "pwd" with two rows give {"user":[u1,u2],"pwd":[p1,p2]}. Shared parameter details are
        /// added only when both extended interfaces are present and a default shared data set id
        /// other than -1 is set.
        /// </summary>
        public TestCaseParameterValues GetTestParametersFromTestCase(ITestCase testCase, ITestCase2 testCase2, ITestCase3 testCase3)
        {
            SharedParameters sharedParameters = null;
            if (testCase2 != null && testCase3 != null)
            {
                int sharedParameterDataSetID = testCase2.DefaultSharedParameterDataSetWorkItemId;
                ISharedParameterDataSet sharedParameterDataSet = testCase3.DefaultSharedParameterDataSet;
                // -1 is treated as having no default shared data set, so SharedParameters stays
                // null.
                if (sharedParameterDataSetID != -1)
                {

                    // Only the data set's id, title and parameter names are recorded. Its values
                    // dictionary is left empty here.
                    Dictionary<String, List<String>> SharedParamValues = new Dictionary<String, List<String>>();
                    sharedParameters = new SharedParameters()
                    {
                        SharedParamId = sharedParameterDataSetID,
                        SharedParamTitle = sharedParameterDataSet.Title,
                        SharedParameterNames = sharedParameterDataSet.ParameterNames,
                        ParamValues = SharedParamValues
                    };
                }
            }

            Dictionary<String, List<String>> DParamValues = new Dictionary<String, List<String>>();
            var dt = testCase.DefaultTableReadOnly;
            var rows = dt.Rows;
            var columns = dt.Columns;
            for (int col = 0; col < columns.Count; col++)
            {
                String colName = columns[col].ColumnName;
                List<string> data = new List<String>();
                for (int row = 0; row < rows.Count; row++) {
                    // Each cell goes through ToString and then HtmlEncode, so a DBNull cell
                    // becomes an empty string and markup such as "<b>" is stored as "&lt;b&gt;".
                    data.Add(WebUtility.HtmlEncode(rows[row].ItemArray[col].ToString()));
                }
                // A DataTable does not allow two columns with the same name, so this Add does not
                // hit a duplicate key.
                DParamValues.Add(colName, data);
            }

            TestCaseParameterValues obj = new TestCaseParameterValues()
            {
                isContainSharedParameters = testCase2.ReferencesSharedParameterDataSet,
                SharedParameters = sharedParameters,
                ParamValues = DParamValues
            };
            return obj;
        }

        /// <summary>
        /// Returns null when either the test case list or the requirement suite list is null or
        /// empty. Otherwise it chooses the test point based lookup in web API mode and the server
        /// lookup in other modes, and that call's result replaces the empty collection created
        /// below.
        /// </summary>
        public TestCaseDetailedCollection GetTestCaseResultLinkInfo(List<int> testCaseIDs, List<int> requirementSuiteIDs)
        {
            DebugLogger.LogDebug("QueryRunnerForTestManagementProject.GetTestCaseResultLinkInfo() Start");
            if (testCaseIDs == null || testCaseIDs.Count == 0 || requirementSuiteIDs == null || requirementSuiteIDs.Count == 0) return null;
            TestCaseDetailedCollection collectionResult = new TestCaseDetailedCollection();

            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ProjectMoved2017u3) && !CommonUtility.HasConfigurationState(ConfigurationStateFields.ExcludeTestConfigurationAndRunContents))
            {
                collectionResult = GetTestCaseResultLinkInfoThroughTestPointFromServer(testCaseIDs, requirementSuiteIDs);
            }
            else
            {
                collectionResult = GetTestCaseResultLinkInfoFromServer(testCaseIDs, requirementSuiteIDs);
            }
            DebugLogger.LogDebug("QueryRunnerForTestManagementProject.GetTestCaseResultLinkInfo() End");
            return collectionResult;
        }

        /// <summary>
        /// Times GetTestCaseDetailedCollection and logs the elapsed time around it. The collection
        /// is returned unchanged.
        /// </summary>
        public TestCaseDetailedCollection GetTestCaseCollection(List<int> testCaseId, List<int> revisionId, bool fetchSubSharedSteps = false)
        {
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), nameof(GetTestCaseCollection));
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            TestCaseDetailedCollection testCaseDetailedCollection = GetTestCaseDetailedCollection(testCaseId, revisionId, fetchSubSharedSteps);
            stopWatch.Stop();
            DebugLogger.LogDebug($"testCaseDetailedCollection: Time taken is : {stopWatch.Elapsed}");
            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GetTestCaseCollection));

            return testCaseDetailedCollection;
        }

        /// <summary>
        /// Builds one entry for each positive test case id, in input order. When revisionId is
        /// non-empty, it is read by the same index as testCaseId, so it must be at least as long;
        /// that index read sits outside the try and would throw to the caller. A lookup or
        /// formatting failure for one id is logged and that id is left out, so the result can be
        /// shorter than the input.
        /// </summary>
        private TestCaseDetailedCollection GetTestCaseDetailedCollection(List<int> testCaseId, List<int> revisionId, bool fetchSubSharedSteps = false)
        {
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), nameof(GetTestCaseDetailedCollection));
            TestCaseDetailedCollection detailedTestCasesCollection = new TestCaseDetailedCollection();

            int iTestCaseID = -1;
            int iRevisionID = -1;
            for (int iIDCount = 0; iIDCount < testCaseId.Count; ++iIDCount)
            {
                iTestCaseID = testCaseId[iIDCount];
                // Zero and negative ids are skipped without any lookup.
                if (iTestCaseID <= 0)
                {
                    DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GetTestCaseDetailedCollection));
                    continue;
                }
                if (revisionId != null && revisionId.Count > 0)
                {
                    iRevisionID = revisionId[iIDCount];
                }
                TestCaseDetailedInfo testCaseData = null;
                try
                {
                    ITestBase testCase = null;                   
                    // Any revision above -1, including 0, requests that exact revision. -1, the
                    // value used when no revision list is given, loads the latest revision.
                    if (iRevisionID > -1)
                    {
                        testCase = WIProject.TestManagementProject.TestCases.Find(iTestCaseID, iRevisionID);
                    }
                    else
                    {
                        testCase = WIProject.TestManagementProject.TestCases.Find(iTestCaseID);
                    }

                    // A null from the lookup makes GenerateTesCaseFormatting return null, and the
                    // null check below keeps that id out of the collection.
                    testCaseData = GenerateTesCaseFormatting(testCase, iRevisionID, fetchSubSharedSteps);

                    if (testCaseData != null)
                        detailedTestCasesCollection.Add(testCaseData);
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "QueryRunnerForTestManagementProject.GetTestCaseDetailedCollection");
                }
            }
            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GetTestCaseDetailedCollection));
            return detailedTestCasesCollection;
        }

        /// <summary>
        /// Creates the detail record with the test case id and the requested revision. Actions are
        /// added through GenerateTestCaseActions only when the test case has any, and the parameter
        /// table is added after them. A failure while reading parameters is logged and leaves
        /// ParameterValues unset, while the steps already added are kept.
        /// </summary>
        private TestCaseDetailedInfo GenerateTesCaseFormatting(ITestBase testBase, int revisionID, bool fetchSubSharedSteps)
        {
            DebugLogger.LogStart(nameof(QueryRunnerForTestManagementProject), nameof(GenerateTesCaseFormatting));

            TestCaseDetailedInfo testCaseDetailedInfo = null;
            #region Test Step Iteration
            try
            {
                if (testBase == null)
                {
                    return null;
                }
            }
            catch
            {
                //Create result with error in TestCaseStepAction
                testCaseDetailedInfo = new TestCaseDetailedInfo() { TestCaseID = testBase.Id, RevisionID = revisionID };
                List<TestCasesStep> lstActionSteps = new List<TestCasesStep>();
                TestCasesStep actionStep = new TestCasesStep() { Action = "<p><font color=\"red\">An exception is thrown from TFS i.e. unable to get test case steps</font></p>", ActionInnerHtml = "<p><font color=\"red\">An exception is thrown from TFS i.e. unable to get test case steps</font></p>" };
                lstActionSteps.Add(actionStep);
                testCaseDetailedInfo.Steps = lstActionSteps;
                return testCaseDetailedInfo;
            }

            testCaseDetailedInfo = new TestCaseDetailedInfo();
            testCaseDetailedInfo.TestCaseID = testBase.Id;
            testCaseDetailedInfo.RevisionID = revisionID;
            // Test cases with no actions return with an unset Steps value instead of an empty list
            // built here.
            if (testBase.Actions != null && testBase.Actions.Count > 0)
            {
                GenerateTestCaseActions(testBase, testCaseDetailedInfo, fetchSubSharedSteps);
            }

            #endregion
            #region Add Test Case Parameters

            try
            {
                TestCaseDetailedCollection testParameterValues = new TestCaseDetailedCollection();
                // The as-casts give null when testBase lacks an interface. Any exception that
                // causes inside GetTestParametersFromTestCase is caught below, so the record is
                // still returned.
                ITestCase testCase = testBase as ITestCase;
                ITestCase2 testCase2 = testBase as ITestCase2;
                ITestCase3 testCase3 = testBase as ITestCase3;
                TestCaseParameterValues testCaseParameterValues = GetTestParametersFromTestCase(testCase, testCase2, testCase3);
                testParameterValues.Add(new TestCaseDetailedInfo()
                {
                    ParameterValues = testCaseParameterValues,
                    TestCaseID = testBase.Id
                });
                testCaseDetailedInfo.ParameterValues = testCaseParameterValues;
               
            }
            catch (Exception ex)
            {
                // The exception text and the method name are joined into a single log message.
                DebugLogger.LogError(ex?.ToString() + "QueryRunnerForTestManagementProject.GenerateTesCaseFormatting()-testCaseParameter");
            }
            #endregion
            DebugLogger.LogEnd(nameof(QueryRunnerForTestManagementProject), nameof(GenerateTesCaseFormatting));
            return testCaseDetailedInfo;
        }
    }
}
