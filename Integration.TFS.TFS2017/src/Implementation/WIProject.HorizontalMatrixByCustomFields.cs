/*
 * Builds horizontal traceability matrix data sources for a team project as trees of
 * HorizontalMatrixWIModel nodes, driven by a list of per-level field settings. A request takes one
 * of two routes. On the test API route, test objects become virtual work items that
 * QueryRunnerForTraceability converts recursively. On the query route, work items are queried and
 * test points are then fetched separately and grafted under matching test case nodes, using
 * depth-first id searches over the model tree. Another method goes from test case ids to run ids
 * to detailed results to collect the last step's error message for each iteration of a test point.
 * Every query runner is created fresh inside each call from the project's collection, name and
 * credentials.
 */
using Torrarix.TfsClients.Api;
using Integration.TFS.TFS2017.Classes;
using Integration.TFS.Utility;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi;
using System;
using System.Collections.Generic;
using System.Linq;
using TestPoint = Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestPoint;
using TestSuite = Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class WIProject
    {
        /// <summary>
        /// This method is to get the horizontal matrix data soure data by the given filter options.
        /// </summary>
        /// <param name="hmCustomField"></param>
        /// <returns>HorizontalMatrixDataSource</returns>
        public HorizontalMatrixDataSource GetHorizontalMatrixTestReporting(List<HorizontalMatrixCustomField> hmCustomField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            // Built before any branching but used only on the test API path; without definitions
            // the method returns the empty data source created next.
            var queryRunner = new QueryRunnerForTraceability(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
            HorizontalMatrixDataSource dataSource = new HorizontalMatrixDataSource();
            List<VirtualWorkItemDefinition> virtualWorkItemDefinitions = new List<VirtualWorkItemDefinition>();
            #region Logging as debug
            // The settings are serialized only for the debug log; a serialization failure is
            // logged and the request goes on.
            try
            {
                var tempHmCustomField = CommonUtility.Serialize(hmCustomField);
                DebugLogger.LogDebug("GetHorizontalMatrixTestReporting: " + tempHmCustomField);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            #endregion
            // Index where a synthetic Test Run level will go, or -1 when no Test Point level is
            // directly followed by a Test Results level.
            var RestRunIndex = -1;
            for (var i = 0; i < hmCustomField.Count; i++)
            {
                var field = hmCustomField[i];
                // Only the first adjacent Test Point/Test Results pair counts, and the Count check
                // keeps i + 1 inside the list when Test Point is the last level. Example: levels
                // [Requirement, Test Point, Test Results] give RestRunIndex 2.
                if (field.WiType == "Test Point" && hmCustomField.Count > ((i + 1)) &&
                    hmCustomField[i + 1].WiType == "Test Results")
                {
                    RestRunIndex = (i + 1);
                    break;
                }
            }
            if (RestRunIndex > -1)
            {
                // The Test Run level goes between the two levels, giving point, run, result.
                // Insert changes the caller's list, so the extra level is still there after this
                // method returns.
                HorizontalMatrixCustomField hmc = new HorizontalMatrixCustomField();
                hmc.WiType = "Test Run";
                hmc.CustomFields = new List<string>()
                {
                    "System.Id",
                    "System.Title",
                    "System.State",
                    "Completed Date",
                    "Build Number"
                };
                // Test configurations are copied from the first level, and the run level asks for
                // 25 runs in any state.
                hmc.TestConfigs = hmCustomField[0].TestConfigs;
                hmc.TestRunConfiguration = new TestRunConfiguration();
                hmc.TestRunConfiguration.Count = 25;
                hmc.TestRunConfiguration.RunStates = new List<string>() { "[Any]" };
                hmCustomField.Insert(RestRunIndex, hmc);
            }
            // For an empty list, reading hmCustomField[0] throws, and this method has no
            // surrounding catch, so the exception reaches the caller.
            if (hmCustomField[0].IsTestApiAllowed)
            {
                virtualWorkItemDefinitions = this.CreateDefinitionForTestApi(hmCustomField);
            }
            bool isTestApi = false;
            // Here any non-empty definition list selects the test API path; unlike
            // GetHorizontalMatrixDataSource, there is no ValidationForTestApi call or RecentUpdate
            // check.
            if (virtualWorkItemDefinitions.Count > 0)
            {
                isTestApi = true;
            }
            if (isTestApi)
            {
                VirtualWorkItemQueryRunner vwqr = new VirtualWorkItemQueryRunner(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
                List<IWorkItem> virtualWorkItems;
                // The point-result link variant is used only when a Test Run level was inserted
                // above.
                if (RestRunIndex > -1)
                {
                    virtualWorkItems = vwqr.GetVirtualWorkItemsAsWorkItemsWithPointResultLink(virtualWorkItemDefinitions);
                }
                else
                {
                    virtualWorkItems = vwqr.GetVirtualWorkItemsAsWorkItems(virtualWorkItemDefinitions);
                }
                var virtualWorkItemWrapper = new WrapperCollection<IWorkItem>(virtualWorkItems);
                #region Logging to get testing time
                // The tick difference is read back as the Minute and Second of a DateTime, so the
                // log shows only those two components of the elapsed time.
                long lastTime = DateTime.Now.Ticks;
                #endregion
                dataSource = queryRunner.ConvertWorkItemsForTestRecurssive(virtualWorkItemWrapper, dateTimeFormat, tzoffset, isTimeStampShow);
                #region Logging to get testing time
                string testMessage = "ConvertWorkItemsForTestRecurssive";
                DebugLogger.LogInfo(testMessage);
                lastTime = DateTime.Now.Ticks - lastTime;
                System.DateTime timeDifference = new System.DateTime(lastTime);
                DebugLogger.LogInfo("Time taken to get my requests is: " + timeDifference.Minute.ToString() + "mins and " + timeDifference.Second.ToString() + "secs.");
                #endregion
            }
            return dataSource;
        }

        /// <summary>
        /// This method get the last step run counts as collection of <see cref="LastStepRunCommentInfo"/> for the given test case ids.
        /// </summary>
        /// <param name="testCaseIds">test case ids as array.</param>
        /// <returns><see cref="LastStepRunCommentInfo"/> as collection.</returns>
        public List<LastStepRunCommentInfo> GetLastStepRunComments(List<int> testCaseIds)
        {
            DebugLogger.LogInfo("WIProject.GetLastStepRunComments Start");
            System.Diagnostics.Stopwatch w = new System.Diagnostics.Stopwatch();
            w.Start();

            // Stays empty when nothing qualifies; if an exception is caught, the entries gathered
            // so far are still returned.
            List<LastStepRunCommentInfo> result = new List<LastStepRunCommentInfo>();
            try
            {
                // The first pass uses results for the given test cases only to learn which runs
                // they belong to.
                IList<TestCaseResult> results = this.GetTestResultsByTestCaseIds(testCaseIds);
                List<int> testRunIds = new List<int>();
                if (results != null && results.Count > 0)
                {
                    foreach (TestCaseResult items in results)
                    {
                        // Results without a run, or with an empty run id, are skipped with an info
                        // log instead of failing the call.
                        if (items.TestRun == null)
                        {
                            DebugLogger.LogInfo("result.TestRun == null");
                            continue;
                        }
                        if (String.IsNullOrEmpty(items.TestRun.Id))
                        {
                            DebugLogger.LogInfo("string.IsNullOrEmpty(result.TestRun.Id)");
                            continue;
                        }
                        // Run ids arrive as strings. A value that is not an integer makes
                        // Convert.ToInt32 throw, which ends in the catch below with an empty list.
                        testRunIds.Add(System.Convert.ToInt32(items.TestRun.Id));
                    }
                }
                // Several results can share a run, so duplicates are removed before the second
                // request. Example: run ids "4", "4", "7" give [4, 7].
                testRunIds = testRunIds.Distinct().ToList();
                // The second pass reloads results by run, asking for iteration and point details,
                // because the loop below reads action results and the test point.
                IList<TestCaseResult> testCaseResults = this.GetTestResultsByRunIds(testRunIds, ResultDetails.Iterations | ResultDetails.Point);
                if (testCaseResults != null && testCaseResults.Count > 0)
                {
                    foreach (TestCaseResult result2 in testCaseResults)
                    {
                        if (result2.IterationDetails != null && result2.IterationDetails.Count > 0)
                        {
                            foreach (TestIterationDetailsModel iteration in result2.IterationDetails)
                            {
                                if (iteration.ActionResults != null && iteration.ActionResults.Count > 0)
                                {
                                    // Only the last action result of each iteration is read. An
                                    // empty or null message there means no entry, whatever earlier
                                    // steps hold.
                                    string ErrorMessage = iteration.ActionResults[iteration.ActionResults.Count - 1].ErrorMessage;
                                    if (!String.IsNullOrEmpty(ErrorMessage))
                                    {
                                        // One entry is made for each qualifying iteration, so a
                                        // result with several iterations can give several entries
                                        // for the same point.
                                        LastStepRunCommentInfo info = new LastStepRunCommentInfo();
                                        info.LastComment = ErrorMessage;
                                        if (result2.TestPoint != null)
                                        {
                                            info.PointId = result2.TestPoint.Id;
                                        }
                                        if (result2.TestSuite != null)
                                        {
                                            info.SuiteId = result2.TestSuite.Id;
                                        }
                                        if (result2.TestCase != null)
                                        {
                                            info.TestCaseId = result2.TestCase.Id;
                                        }
                                        // Entries without a suite or a point are dropped;
                                        // TestCaseId stays unset when TestCase is null.
                                        if (result2.TestSuite != null && result2.TestPoint != null)
                                        {
                                            result.Add(info);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            w.Stop();
            // Logs the minutes, seconds and milliseconds components of the stopwatch's elapsed
            // time.
            DebugLogger.LogDebug($"Time taken to GetLastStepRunComments is {w.Elapsed.Minutes}:{w.Elapsed.Seconds}:{w.Elapsed.Milliseconds} min:secs:mil ");
            DebugLogger.LogInfo("WIProject.GetLastStepRunComments End");

            return result;
        }

        /// <summary>
        /// Keeps work items of type wiType only when their id is in filterIds, keeps items of every
        /// other type, and drops links that touch an excluded item. Example: filterIds [5], wiType
        /// Bug, items Bug 5, Bug 7, Task 9 keep 5 and 9; link 5→7 is dropped and 5→9 kept.
        /// </summary>
        private Tuple<List<IWorkItem>, List<WorkItemLinkInfo>> filterData(Tuple<List<IWorkItem>, List<WorkItemLinkInfo>> tuple, List<int> filterIds, string wiType)
        {
            var WorkItemCollection = tuple.Item1;
            var WorkItemLinkInfoCollection = tuple.Item2;
            List<IWorkItem> filteredWorkItems = new List<IWorkItem>();
            List<WorkItemLinkInfo> filteredLinkInfos = new List<WorkItemLinkInfo>();
            List<int> ExcludeIds = new List<int>();
            foreach (var workItem in WorkItemCollection)
            {
                if (workItem.Type == wiType)
                {
                    // List.Find returns 0 when no element matches, so a positive value means the
                    // id was found; an id of 0 or below never counts as found.
                    var isExist = filterIds.Find(x => x == workItem.Id);
                    if (isExist > 0)
                    {
                        filteredWorkItems.Add(workItem);
                    }
                    else
                    {
                        ExcludeIds.Add(workItem.Id);
                    }
                }
                else
                {
                    filteredWorkItems.Add(workItem);
                }
            }
            if (ExcludeIds.Count > 0)
            {
                foreach (var info in WorkItemLinkInfoCollection)
                {
                    try
                    {
                        // Find yields 0 when no excluded id equals the link's source or target, so
                        // 0 means the link is kept.
                        var isExit = ExcludeIds.Find(
                            x => x == info.SourceId ||
                            x == info.TargetId);
                        if (isExit == 0)
                        {
                            filteredLinkInfos.Add(info);

                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }

            }
            else
            {
                // With nothing excluded, the input link list itself is reused rather than copied.
                filteredLinkInfos = WorkItemLinkInfoCollection;
            }
            // The input lists are not modified, but when nothing was excluded Item2 is the same
            // list object as the input's Item2.
            tuple = new Tuple<List<IWorkItem>, List<WorkItemLinkInfo>>(filteredWorkItems, filteredLinkInfos);
            return tuple;
        }

        /// <summary>
        /// Only delegates to RunQueryForHorizontalMatrixQueryBasedType; the End entry is logged
        /// before that query runs.
        /// </summary>
        public HorizontalMatrixDataSource GetHorizontalMatrixQueryBasedTypeDataSource(List<HorizontalMatrixQueryBasedTypeField> hmQuertyTyeFields, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            DebugLogger.LogInfo("WIProject.GetHorizontalMatrixQueryBasedTypeDataSource() Start");
            var queryRunner = new QueryRunnerForTraceability(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
            DebugLogger.LogInfo("WIProject.GetHorizontalMatrixQueryBasedTypeDataSource() End");
            return queryRunner.RunQueryForHorizontalMatrixQueryBasedType(hmQuertyTyeFields, dateTimeFormat, tzoffset, isTimeStampShow);
        }

        /// <summary>
        /// Returns null when an exception is caught anywhere below, including an empty
        /// hmCustomField, and also when Test Case Result is the only level.
        /// </summary>
        public HorizontalMatrixDataSource GetHorizontalMatrixDataSource(List<HorizontalMatrixCustomField> hmCustomField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            DebugLogger.LogStart("WIProject", "GetHorizontalMatrixDataSource");
            HorizontalMatrixDataSource dataSource = null;
            try
            {
                QueryRunnerForTraceability queryRunner = new QueryRunnerForTraceability(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
                List<VirtualWorkItemDefinition> virtualWorkItemDefinitions = new List<VirtualWorkItemDefinition>();
                // The first level's IsTestApiAllowed flag decides for all levels whether test API
                // definitions are built.
                if (hmCustomField[0].IsTestApiAllowed)
                {
                    virtualWorkItemDefinitions = this.CreateDefinitionForTestApi(hmCustomField);
                }
                bool isTestApi = false;
                if (virtualWorkItemDefinitions.Count > 0)
                {
                    // The test API path needs definitions that pass ValidationForTestApi; when
                    // RecentUpdate is unset, this result alone decides.
                    isTestApi = this.ValidationForTestApi(virtualWorkItemDefinitions);
                }
                if (isTestApi)
                {
                    if (hmCustomField[0].RecentUpdate.HasValue)
                    {
                        // With RecentUpdate set, isTestApi is reset and turns true again only if
                        // RecentUpdate is true and the organization's IsMrTestApiWiQueryType is
                        // true; a null configuration or a false or missing value anywhere sends
                        // the request to the query path.
                        isTestApi = false;
                        var recentUpadte = hmCustomField[0].RecentUpdate.Value;
                        if (recentUpadte)
                        {
                            var testApiConfiguration = this.GetTestApiConfigurationofOrganization();
                            if (testApiConfiguration != null)
                            {
                                if (testApiConfiguration.IsMrTestApiWiQueryType.HasValue)
                                {
                                    var isMrTestApiWiQueryType = testApiConfiguration.IsMrTestApiWiQueryType.Value;
                                    if (isMrTestApiWiQueryType)
                                    {
                                        isTestApi = true;
                                    }
                                }
                            }
                        }
                    }
                }
                if (isTestApi)
                {
                    VirtualWorkItemQueryRunner vwqr = new VirtualWorkItemQueryRunner(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
                    // No Test Run level is inserted on this path, so the plain virtual work item
                    // conversion is used.
                    var virtualWorkItems = vwqr.GetVirtualWorkItemsAsWorkItems(virtualWorkItemDefinitions);
                    var virtualWorkItemWrapper = new WrapperCollection<IWorkItem>(virtualWorkItems);
                    #region Logging to get testing time
                    long lastTime = DateTime.Now.Ticks;
                    #endregion
                    dataSource = queryRunner.ConvertWorkItemsForTestRecurssive(virtualWorkItemWrapper, dateTimeFormat, tzoffset, isTimeStampShow);
                    #region Logging to get testing time
                    string testMessage = "ConvertWorkItemsForTestRecurssive";
                    DebugLogger.LogInfo(testMessage);
                    lastTime = DateTime.Now.Ticks - lastTime;
                    System.DateTime timeDifference = new System.DateTime(lastTime);
                    DebugLogger.LogInfo("Time taken to get my requests is: " + timeDifference.Minute.ToString() + "mins and " + timeDifference.Second.ToString() + "secs.");
                    #endregion
                }
                else
                {
                    bool isTestCaseResultType = false;
                    bool isTestCaseType = false;
                    bool isRquirmentCategory = false;
                    // Working copy of the levels; the Test Case Result level is removed from it
                    // before querying, and the caller's list stays unchanged.
                    List<HorizontalMatrixCustomField> tempHMCustomFields = new List<HorizontalMatrixCustomField>();
                    tempHMCustomFields.AddRange(hmCustomField);
                    int suiteId = 0;
                    List<int> PointIds = new List<int>();
                    // The work item type names in the requirement category decide which levels
                    // count as requirements.
                    List<string> reqWITypes = GetCategorySpecificWorkItemTypes("Microsoft.RequirementCategory");
                    List<string> foundWITypes = new List<string>();
                    for (var k = 0; k < hmCustomField.Count; k++)
                    {
                        var hmField = hmCustomField[k];
                        // Test Case Result carries its suite as the first parent id and its point
                        // ids as Ids. If there are several such levels, the last one's values win;
                        // an empty ParentIds throws into the catch.
                        if (hmField.WiType == "Test Case Result")
                        {
                            isTestCaseResultType = true;
                            tempHMCustomFields.Remove(hmField);
                            suiteId = hmField.ParentIds[0];
                            PointIds = hmField.Ids;
                        }
                        else if (hmField.WiType == "Test Case")
                        {
                            isTestCaseType = true;
                            // foundWITypes keeps test case and requirement types in level order,
                            // which the check below uses to see which came first.
                            foundWITypes.Add("Test Case");
                        }
                        else if (reqWITypes.Contains(hmField.WiType))
                        {
                            isRquirmentCategory = true;
                            foundWITypes.Add(hmField.WiType);
                        }
                    }
                    if (isTestCaseResultType)
                    {
                        // When Test Case Result was the only level, nothing is queried and
                        // dataSource stays null.
                        if (tempHMCustomFields.Count > 0)
                        {
                            dataSource = queryRunner.RunQueryForHorizontalMatrix(tempHMCustomFields, dateTimeFormat: dateTimeFormat, tzoffset: tzoffset, isTimeStampShow: isTimeStampShow);
                            // The requirement branch runs only when a requirement type comes
                            // before Test Case in the level order. Example: levels [R, Test Case,
                            // Test Case Result], with R a requirement type, give foundWITypes [R,
                            // Test Case], so points are attached per requirement suite; with [Test
                            // Case, R, ...] the else-if branch runs.
                            if (isRquirmentCategory && isTestCaseType && foundWITypes.Count > 0 && foundWITypes[0] != "Test Case")
                            {
                                QueryRunnerForTestManagementProject queryRunnerForTest = new QueryRunnerForTestManagementProject(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
                                List<Tuple<int, int, string>> tuples = new List<Tuple<int, int, string>>();
                                foreach (int point in PointIds)
                                {
                                    // Each point is requested as the tuple (suiteId, pointId,
                                    // null).
                                    Tuple<int, int, string> tuple = new Tuple<int, int, string>(suiteId, point, null);
                                    tuples.Add(tuple);
                                }
                                var result = queryRunnerForTest.GetTestPointsByPlanClientByPlanIdAndSuiteId(tuples, null);
                                // The same suiteId value is passed as the plan id for the suite
                                // tree.
                                var result2 = queryRunnerForTest.GetSuitesAsTreeViewByPlanId(suiteId, false);
                                if (result2 != null)
                                {
                                    // Only suites with a RequirementId above 0 are kept, and these
                                    // ids are matched to tree nodes below.
                                    result2 = result2.FindAll(x => x.RequirementId > 0);
                                    if (result.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        List<TestPoint> testPoints = (List<TestPoint>)result.Tag;
                                        // Points are converted to models once; they are looked up
                                        // below by point id.
                                        HorizontalMatrixDataSource tempDataSources = this.ConvertPointsToHorizontalMatrixDataSource(testPoints, dateTimeFormat, tzoffset, isTimeStampShow);
                                        foreach (TestSuite suite in result2)
                                        {
                                            var id = suite.RequirementId;
                                            // Every occurrence of the requirement id in the tree
                                            // is collected, not just the first.
                                            var findModels = this.FindAllModelsByIdInAll(id, dataSource);
                                            foreach (var findModel in findModels)
                                            {
                                                if (findModel != null)
                                                {
                                                    // Limiting to this suite's points keeps points of
                                                    // the same test case from other requirement suites
                                                    // out of this requirement's branch.
                                                    var suiteTestPoints = testPoints.FindAll(x => x.TestSuite.Id == suite.Id);
                                                    if (findModel.links != null)
                                                    {
                                                        foreach (var wiModel in findModel.links)
                                                        {
                                                            if (wiModel.wiType == "Test Case")
                                                            {
                                                                // Points are matched to the test case node through
                                                                // each point's test case reference.
                                                                var testCaseSuitePoints = suiteTestPoints.FindAll(x => x.testCaseReference.Id == wiModel.id);
                                                                foreach (var testPoint in testCaseSuitePoints)
                                                                {
                                                                    HorizontalMatrixWIModel reqModel = tempDataSources.Find(x => x.id == testPoint.Id);
                                                                    if (reqModel != null)
                                                                    {
                                                                        if (wiModel.links == null)
                                                                        {
                                                                            wiModel.links = new HorizontalMatrixDataSource();
                                                                        }
                                                                        // Each attachment is a new object with its own
                                                                        // customFields list and empty links, so a point
                                                                        // added under several requirement occurrences never
                                                                        // shares one node object.
                                                                        HorizontalMatrixWIModel insertModel = new HorizontalMatrixWIModel()
                                                                        {
                                                                            id = reqModel.id,
                                                                            title = reqModel.title,
                                                                            areaPath = reqModel.areaPath,
                                                                            iteration = reqModel.iteration,
                                                                            state = reqModel.state,
                                                                            priority = reqModel.priority,
                                                                            assignedTo = reqModel.assignedTo,
                                                                            wiType = reqModel.wiType,
                                                                            linkRefName = reqModel.linkRefName,
                                                                            level = reqModel.level,
                                                                            customFields = new List<Tuple<string, string>>(reqModel.customFields),
                                                                            linkType = reqModel.linkType,
                                                                            uid = reqModel.uid,
                                                                            links = new HorizontalMatrixDataSource()                                                                   
                                                                        };
                                                                        wiModel.links.Add(insertModel);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (isTestCaseType)
                            {
                                QueryRunnerForTestManagementProject queryRunnerForTest = new QueryRunnerForTestManagementProject(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
                                List<Tuple<int, int, string>> tuples = new List<Tuple<int, int, string>>();
                                foreach (int point in PointIds)
                                {
                                    Tuple<int, int, string> tuple = new Tuple<int, int, string>(suiteId, point, null);
                                    tuples.Add(tuple);
                                }
                                var result = queryRunnerForTest.GetTestPointsByPlanClientByPlanIdAndSuiteId(tuples, null);

                                // If fetching the points fails, the query result is returned
                                // without any points attached.
                                if (result.OperationStatus == OperationStatusTypes.Success)
                                {
                                    List<TestPoint> testPoints = (List<TestPoint>)result.Tag;
                                    HorizontalMatrixDataSource tempDataSources = this.ConvertPointsToHorizontalMatrixDataSource(testPoints, dateTimeFormat, tzoffset, isTimeStampShow);
                                    foreach (TestPoint point in testPoints)
                                    {
                                        var id = point.testCaseReference.Id;
                                        // Only the first node carrying the test case id, in
                                        // depth-first order, receives the point, and the converted
                                        // model itself is attached rather than a copy.
                                        var findModel = this.FindModelByIdInAll(id, dataSource);
                                        if (findModel != null)
                                        {
                                            HorizontalMatrixWIModel reqModel = tempDataSources.Find(x => x.id == point.Id);
                                            if (reqModel != null)
                                            {
                                                if (findModel.links == null)
                                                {
                                                    findModel.links = new HorizontalMatrixDataSource();
                                                }
                                                findModel.links.Add(reqModel);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a Test Case Result level, the query result is returned as is.
                        dataSource = queryRunner.RunQueryForHorizontalMatrix(hmCustomField, dateTimeFormat: dateTimeFormat, tzoffset: tzoffset, isTimeStampShow: isTimeStampShow);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("WIProject", "GetHorizontalMatrixDataSource");
            return dataSource;
        }

        /// <summary>
        /// Chains points to virtual work items to work items, then runs the same recursive
        /// conversion as the test API path. On an exception it returns an empty data source, so
        /// callers' Find calls match nothing.
        /// </summary>
        private HorizontalMatrixDataSource ConvertPointsToHorizontalMatrixDataSource(List<TestPoint> points, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            DebugLogger.LogInfo("WIProject.ConvertPointsToHorizontalMatrixDataSource() Start");
            HorizontalMatrixDataSource dataSource = new HorizontalMatrixDataSource();
            try
            {
                QueryRunnerForTestManagementProject queryRunnerForTest = new QueryRunnerForTestManagementProject(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
                List<VirtualWorkItem> virtualWorkItems = queryRunnerForTest.ConvertPointsToVirtualWIs(points);
                VirtualWorkItemQueryRunner vwqr = new VirtualWorkItemQueryRunner(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
                var workItems = vwqr.ConvertToWorkItems(virtualWorkItems);
                var workItemWrapper = new WrapperCollection<IWorkItem>(workItems);
                QueryRunnerForTraceability queryRunner = new QueryRunnerForTraceability(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);
                dataSource = queryRunner.ConvertWorkItemsForTestRecurssive(workItemWrapper, dateTimeFormat, tzoffset, isTimeStampShow);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogInfo("WIProject.ConvertPointsToHorizontalMatrixDataSource() End");
            return dataSource;
        }
        // This method is to find the model based on the id.
        private HorizontalMatrixWIModel FindModelById(int targetId, HorizontalMatrixWIModel currentModel)
        {
            // Pre-order depth-first search: the node itself is checked first, then each child in
            // link order, stopping at the first hit.
            HorizontalMatrixWIModel target = null;
            try
            {
                if (currentModel.id == targetId)
                {
                    target = currentModel;
                }
                if (target == null)
                {
                    // A non-matching node whose links are null throws here; the catch logs it and
                    // returns null, and the parent moves on to its next child.
                    foreach (var child in currentModel.links)
                    {
                        var tempTarget = FindModelById(targetId, child);
                        if (tempTarget != null)
                        {
                            target = tempTarget;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return target;
        }

        private HorizontalMatrixWIModel FindModelByIdInAll(
            int targetId,
            HorizontalMatrixDataSource rootModels)
        {
            // Roots are searched in order and the first match wins; a null rootModels is logged
            // and gives null.
            HorizontalMatrixWIModel target = null;
            try
            {
                foreach (var model in rootModels)
                {
                    target = FindModelById(targetId, model);
                    if (target != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return target;
        }

        private List<HorizontalMatrixWIModel> FindAllModelsByIdInAll(
            int targetId,
            HorizontalMatrixDataSource rootModels)
        {
            // Collects every match in pre-order, including a match nested under another match, and
            // skips null links. Example: root A (id 3) with child B (id 3) gives [A, B]. There is
            // no catch here, so a null rootModels throws to the caller.
            List<HorizontalMatrixWIModel> result = new List<HorizontalMatrixWIModel>();

            foreach (var model in rootModels)
            {
                if (model.id == targetId)
                {
                    result.Add(model);
                }
                if (model.links != null)
                {
                    result.AddRange(FindAllModelsByIdInAll(
                        targetId,
                        model.links));
                }
            }
            return result;
        }

    }
}
