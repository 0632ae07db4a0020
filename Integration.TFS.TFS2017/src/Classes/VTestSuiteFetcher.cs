/*
 * Builds test suite items for a team project's test plans in two passes, and Fetch picks the pass
 * by whether childData is null. With no child data, Fetch works out the plan ids (from parent plan
 * items, chosen ParentIds or a plan query) and loads the suites through the test planning client.
 * When the inner error mentions an API resource location it falls back to the test management
 * client; suites that also match a work item query become items, and their (plan id, suite id)
 * pairs and items go into the VirtualDataCache and ChildData. With child data, Fetch reads those
 * cached pairs and items back, may narrow suites by test configuration, loads test case metadata
 * and items, and links copies of the test cases under each suite with configuration names and
 * outcome counts taken from test points. The TestPoints property is shared state for the instance,
 * so whichever step fills it first decides the points that later steps reuse.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Integration.TFS.Utility;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TestPoint = Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestPoint;
using TestSuite = Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite;

namespace Integration.TFS.TFS2017.Classes
{
    /// <summary>
    /// Fetcher for the suite level. The test-case pass reads virtualData.PlanSuiteIds and
    /// SuiteAllVirtualWorkItems, which the suite-building methods here write, so the pass with null
    /// childData must first run on the same VirtualDataCache.
    /// </summary>
    class VTestSuiteFetcher : IVirtualWorkItemFetcher
    {
        /// <summary>
        /// Suite-level definition whose VProperties, Ids, ParentIds, TestConfigs, AreaPath and
        /// Children steer the queries; several methods add fields to its VProperties list in place
        /// and Fetch re-sorts its TestConfigs.
        /// </summary>
        private VirtualWorkItemDefinition definition;
        /// <summary>
        /// Project wrapper through which every query and server request in this class runs.
        /// </summary>
        private Integration.TFS.TFS2017.Implementation.WIProject _wiProject;
        /// <summary>
        /// Child definitions handed in at construction and exposed as ChildrenDefinition.
        /// </summary>
        private List<VirtualWorkItemDefinition> _children;
        /// <summary>
        /// Only stores the references it is given; all the work happens in Fetch.
        /// </summary>
        public VTestSuiteFetcher(VirtualWorkItemDefinition definition, Integration.TFS.TFS2017.Implementation.WIProject wiProject, List<VirtualWorkItemDefinition> children)
        {
            this.definition = definition;
            this._wiProject = wiProject;
            this._children = children;
        }
        private const string planQuery = "SELECT [System.Id],[System.WorkItemType],[System.Title],[System.AssignedTo],[System.State],[System.Tags] FROM workitems WHERE [System.TeamProject] = '@project' AND [System.WorkItemType] = 'Test Plan' AND [System.State] <> ''";
        private const string suitQuery = "SELECT [System.Id],[System.WorkItemType],[System.Title],[System.AssignedTo],[System.State],[System.Tags] FROM workitems WHERE [System.TeamProject] = '@project' AND [System.WorkItemType] = 'Test Suite' AND [System.State] <> '' AND [System.Id] in (@Ids)";
        /// <summary>
        /// With null childData, returns suite items, either flat or nested under the plan items
        /// passed as parentData. Otherwise returns the cached suite or plan items with copies of
        /// test cases linked under their suites. Any exception is logged and the empty list is
        /// returned, because virtualItems is assigned only at the end of each branch.
        /// </summary>
        public List<VirtualWorkItem> Fetch(VirtualDataCache virtualData, IVirtualWorkItemFetcher parentFetcher, List<IVirtualWorkItemFetcher> childernFetcher, object parentData, object childData, Random random, DateTimePatternInfo dateTimePatternInfo = null)
        {
            DebugLogger.LogStart("VTestSuiteFetcher", "Fetch");
            // DateTime ticks are 100-nanosecond units; the difference taken at the end feeds the
            // elapsed-time log line.
            long ticks = DateTime.Now.Ticks;
            // A null parentFetcher keeps the ParentFetcher from an earlier call, and the cache
            // check below still consults it.
            if (parentFetcher != null)
            {
                ParentFetcher = parentFetcher;
            }
            List<VirtualWorkItem> virtualItems = new List<VirtualWorkItem>();
            try
            {
                // Null childData selects the suite-building pass; any non-null value selects the
                // test-case pass, and its contents are never read here.
                if (childData == null)
                {
                    // These ids drive every suite request below; the list stays empty if neither
                    // ParentIds nor the plan query supplies any.
                    List<int> planIds = new List<int>();
                    // Holds the parent plan items or, after a fetch, the built suites; whether it
                    // is empty later decides between flat and nested output.
                    List<VirtualWorkItem> virtualItems1 = new List<VirtualWorkItem>();

                    // With no parent items, plan ids come from the definition or from a query of
                    // every plan in the project.
                    if (parentData == null)
                    {
                        // Chosen ParentIds are kept; the plan query only supplies ids when none
                        // are chosen.
                        if (definition.ParentIds != null)
                        {
                            planIds = definition.ParentIds;
                        }
                        string qryPlan = planQuery;
                        // Escaping doubles any quote in the project name so it cannot end the WIQL
                        // string literal early.
                        qryPlan = qryPlan.Replace("@project", EscapeWiqlValue(_wiProject.Name));
                        // The plan query runs even when ParentIds are chosen, but its result is
                        // only used when they are absent or empty.
                        List<IWorkItem> workItemPlans = _wiProject.RunFlatQuery(qryPlan, false);
                        if (workItemPlans != null && (definition.ParentIds == null || definition.ParentIds.Count == 0))
                        {
                            // Every plan in the project becomes a candidate when no parent items
                            // are passed in and no plan ids are chosen.
                            planIds = workItemPlans.Select(x => Convert.ToInt32(x.Id)).ToList();
                        }
                    }
                    else
                    {
                        // parentData holds plan items whose Ids must parse as integers; suite
                        // links are later added to this same list in place.
                        virtualItems1 = parentData as List<VirtualWorkItem>;
                        planIds = virtualItems1.Select(x => Convert.ToInt32(x.Id)).ToList();
                    }
                    // Starts as Failed so that, without a usable cache entry, the branch below
                    // always requests suites.
                    OperationResult res = new OperationResult(OperationStatusTypes.Failed, null);


                    // Suites cached by an earlier call are reused only when the parent level is a
                    // test plan. This class writes virtualData.TestSuites only after a successful
                    // fetch, so a cached result skips the request below.
                    if (ParentFetcher != null && ParentFetcher.Definition.VType == VType.TestPlan && virtualData.TestSuites != null)
                    {
                        res = virtualData.TestSuites;
                    }
                        
                    if (res.OperationStatus == OperationStatusTypes.Failed)
                    {
                        // Without chosen suite ids, every suite of the resolved plans is
                        // requested.
                        if (definition.Ids == null)
                        {
                            res = _wiProject.GetSuitesByPlanId(planIds);
                        }
                        else
                        {
                            // Specific suite ids are fetched directly for a single plan; with
                            // several plans all their suites are fetched and filtered by id later.
                            if (definition.Ids.Count > 0 && planIds.Count == 1)
                            {
                                // Example: planIds [5] and Ids [8, 9] request only suites 8 and 9
                                // of plan 5.
                                res = _wiProject.GetSuitesByPlanSuiteIds(planIds[0], definition.Ids);
                            }
                            else
                            {
                                // An empty Ids list also lands here; the later id filters apply
                                // only to a non-empty list, so every suite then passes them.
                                res = _wiProject.GetSuitesByPlanId(planIds);
                            }

                        }
                    }

                    if (res.OperationStatus == OperationStatusTypes.Success)
                    {
                        // An empty list means no parent plans were given, so suites come back as a
                        // flat list; otherwise each suite is attached to the Links of its plan
                        // item.
                        if (virtualItems1.Count == 0)
                        {
                            virtualItems1 = PopulateSuiteVirtualWorkItems(res.Tag, virtualData);
                        }
                        else
                        {
                            virtualItems1 = ExtractAndUpdateDataWithRespectToPlanClient(virtualItems1, res.Tag, virtualData);
                        }
                        // Cached for later calls on the same VirtualDataCache, which is what the
                        // reuse check above relies on.
                        virtualData.TestSuites = res;
                    }
                    else if (res.OperationStatus == OperationStatusTypes.Failed)
                    {
                        // The fallback runs only when the failure carries an inner exception whose
                        // message, or whose own inner message, mentions an API resource location;
                        // any other failure leaves the result as it was.
                        if (res.ExceptionObject != null && res.ExceptionObject.InnerException != null && !string.IsNullOrEmpty(res.ExceptionObject.InnerException.Message))
                        {
                            // Lower-casing makes the match ignore case, so 'API Resource Location'
                            // also matches.
                            if (res.ExceptionObject.InnerException.Message.ToLower().Contains("api resource location"))
                            {
                                // Retries through the older test management client with the same
                                // plan ids; the definition's Ids are not passed to this call.
                                OperationResult testSuiteTestClient = _wiProject.GetSuitesByPlanIdByTestManagementClient(planIds);
                                if (testSuiteTestClient.OperationStatus == OperationStatusTypes.Success)
                                {
                                    if (virtualItems1.Count == 0)
                                    {
                                        virtualItems1 = PopulateSuiteVirtualWorkItemsForBackWardCompatibility(testSuiteTestClient.Tag, virtualData);
                                    }
                                    else
                                    {
                                        // Nests the older client's suites under the given plan
                                        // items, like the planning-client path above.
                                        virtualItems1 = ExtractAndUpdateData(virtualItems1, testSuiteTestClient.Tag, virtualData);
                                    }
                                    // Stored under its own cache entry, so virtualData.TestSuites
                                    // stays unset by this call and a later call tries the planning
                                    // client again.
                                    virtualData.TestSuitesWithTestClient = testSuiteTestClient;
                                }
                            }
                            else if (res.ExceptionObject.InnerException.InnerException != null && !string.IsNullOrEmpty(res.ExceptionObject.InnerException.InnerException.Message) && res.ExceptionObject.InnerException.InnerException.Message.ToLower().Contains("api resource location"))
                            {
                                // Same fallback as above, reached when the API resource location
                                // message sits one exception deeper.
                                OperationResult testSuiteTestClient = _wiProject.GetSuitesByPlanIdByTestManagementClient(planIds);
                                if (testSuiteTestClient.OperationStatus == OperationStatusTypes.Success)
                                {
                                    if (virtualItems1.Count == 0)
                                    {
                                        virtualItems1 = PopulateSuiteVirtualWorkItemsForBackWardCompatibility(testSuiteTestClient.Tag, virtualData);
                                    }
                                    else
                                    {
                                        virtualItems1 = ExtractAndUpdateData(virtualItems1, testSuiteTestClient.Tag, virtualData);
                                    }
                                    virtualData.TestSuitesWithTestClient = testSuiteTestClient;
                                }
                            }
                        }
                    }
                    // Reached on success and on failure. After a failure with no fallback, this is
                    // either an empty list or the unchanged parent plan items.
                    virtualItems = virtualItems1;
                }
                else
                {
                    List<VirtualWorkItem> testSuiteVirtualItems = new List<VirtualWorkItem>();
                    // Plan/suite pairs written by the suite-building pass, each as (plan id, suite
                    // id).
                    List<KeyValuePair<int, int>> planSuiteIds = virtualData.PlanSuiteIds;
                    // Either a flat list of suite items or plan items with suite links, depending
                    // on which method built them.
                    List<VirtualWorkItem> suiteWorkItems = virtualData.SuiteAllVirtualWorkItems;
                    // Suite ids that have test points of the chosen configurations. It stays empty
                    // unless configuration filtering runs, and an empty list later means the
                    // suites are not trimmed.
                    List<int> planIdSuiteIdInts = new List<int>();
                    // A null TestConfigs skips configuration filtering entirely.
                    if (definition.TestConfigs != null)
                    {
                        bool filterByConfigs = false;
                        // The project's configuration ids are fetched once per cache and kept
                        // sorted, so they can be compared element by element below.
                        if (virtualData.ProjectTestConfigurationIds == null)
                        {
                            List<TestConfigModel> testConfigModels = _wiProject.GetTestConfigurationModels();
                            List<int> configIds = testConfigModels.Select(x => x.Id).ToList();
                            virtualData.ProjectTestConfigurationIds = configIds.OrderBy(x => x).ToList();
                        }
                        // Filtering applies only when the chosen configurations differ from the
                        // project's full set. Choosing all of them, choosing none, or a project
                        // with none means no filter. Example: project [1,2,3] and chosen [3,1]
                        // sort to [1,3], which differs, so filtering is switched on.
                        if (definition.TestConfigs.Count > 0 && virtualData.ProjectTestConfigurationIds.Count > 0)
                        {
                            // Sorting writes back to the definition, so every later reader sees
                            // TestConfigs in ascending order.
                            definition.TestConfigs = definition.TestConfigs.OrderBy(x => x).ToList();
                            bool sameConfigs = virtualData.ProjectTestConfigurationIds.SequenceEqual(definition.TestConfigs);
                            if (!sameConfigs)
                            {
                                filterByConfigs = true;
                            }
                        }
                        if (filterByConfigs)
                        {
                            DebugLogger.LogInfo("TestConfig found");
                            // When a point level exists anywhere below this definition, suites are
                            // not narrowed here.
                            if (CheckChildrenHasType(definition.Children, VType.Point))
                            {
                                DebugLogger.LogInfo("Points not found in hierarchy");
                            }
                            else
                            {
                                // Points already on this instance are reused as they are, whether
                                // or not they were filtered by configuration.
                                if (TestPoints == null)
                                {
                                    DebugLogger.LogInfo("Fetching TestPoints");

                                    // Each (plan, suite) pair becomes a tuple with a null third
                                    // item, the shape the points request takes.
                                    List<Tuple<int, int, string>> plansuiteid = new List<Tuple<int, int, string>>();
                                    foreach (KeyValuePair<int, int> plansuite in planSuiteIds)
                                    {
                                        Tuple<int, int, string> tuple = new Tuple<int, int, string>(plansuite.Key, plansuite.Value, null);
                                        plansuiteid.Add(tuple);
                                    }

                                    // One request covers every pair; if it fails, TestPoints stays
                                    // null.
                                    OperationResult pointsResult = _wiProject.GetTestPointsByPlanClientByPlanIdAndSuiteId(plansuiteid);
                                    if (pointsResult.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        List<TestPoint> allPoints = (List<TestPoint>)pointsResult.Tag;
                                        DebugLogger.LogInfo("points count: " + allPoints.Count.ToString());
                                        if (TestPoints == null)
                                        {
                                            TestPoints = new List<TestPoint>();
                                        }
                                        foreach (TestPoint point in allPoints)
                                        {
                                            // Keeps only points whose configuration id is in
                                            // TestConfigs; for example, with TestConfigs [2] a
                                            // point on configuration 4 is dropped.
                                            if (definition.TestConfigs.Exists(x => x == point.Configuration.Id))
                                            {
                                                TestPoints.Add(point);
                                            }
                                        }
                                        DebugLogger.LogInfo("Filtered points count: " + TestPoints.Count.ToString());
                                    }
                                }
                                // Distinct ids of the suites that still have at least one kept
                                // point.
                                planIdSuiteIdInts = TestPoints.Where(x => x.TestSuite != null).Select(x => x.TestSuite.Id).Distinct().ToList();
                                List<KeyValuePair<int, int>> filteredPlanSuiteIds = new List<KeyValuePair<int, int>>();
                                foreach (int suiteId in planIdSuiteIdInts)
                                {
                                    // Looks up each suite's plan in the original pairs.
                                    // FirstOrDefault yields 0 for a suite with no pair, and the
                                    // check below drops it.
                                    int planId = planSuiteIds.Where(x => x.Value == suiteId).Select(x => x.Key).FirstOrDefault();
                                    if (planId > 0)
                                    {
                                        filteredPlanSuiteIds.Add(new KeyValuePair<int, int>(planId, suiteId));
                                    }
                                }
                                DebugLogger.LogInfo("planSuiteIds.Count: " + planSuiteIds.Count.ToString());
                                // From here on only suites with points of the chosen
                                // configurations take part, including the metadata request below.
                                planSuiteIds = filteredPlanSuiteIds;
                                DebugLogger.LogInfo("filteredPlanSuiteIds:" + filteredPlanSuiteIds?.ToString());
                            }
                        }
                    }
                    List<TestCaseMetaInfo> metaInfos = new List<TestCaseMetaInfo>();
                    // When given, parentData must be a List<TestCaseMetaInfo>; the cast throws for
                    // any other type and the outer catch then returns an empty result.
                    if (parentData != null)
                    {
                        metaInfos = ((List<TestCaseMetaInfo>)parentData);
                    }
                    // With no metadata from the parent, it is fetched for the current pairs,
                    // cached, and fresh test case items are built. With metadata, the items cached
                    // by an earlier createVirtualItems call are reused.
                    if (metaInfos.Count == 0)
                    {
                        // The metadata gives, for each (plan, suite), its test case ids;
                        // AllTestCaseIds feeds the single work item query in createVirtualItems.
                        TestCaseMetaInformation testCaseMetaInformation = _wiProject.GetTestCaseMetaInformationByPlanSuiteId(planSuiteIds);
                        metaInfos = testCaseMetaInformation.MetaInfos;
                        virtualData.AllTestCaseIds = testCaseMetaInformation.AllTestCaseIds;
                        virtualData.TestCaseMetaInfos = testCaseMetaInformation.MetaInfos;
                        testSuiteVirtualItems = createVirtualItems(testCaseMetaInformation.AllTestCaseIds, virtualData);
                    }
                    else
                    {
                        testSuiteVirtualItems = virtualData.TestCaseVirtualWorkItems;
                    }

                    // Suite outcome counts are computed only when one of these names is among the
                    // definition's VProperties; they match the names AddTestCaseInSuiteInfo
                    // writes.
                    List<string> fields = new List<string> { "Total Test", "Passed", "Failed", "Blocked", "Active", "Not Applicable" };
                    bool planSuitePoints = false;
                    if (fields.Any(field => definition.VProperties.Contains(field)))
                    {
                        planSuitePoints = true;
                        // If TestPoints is already set, by configuration filtering or an earlier
                        // call, it is reused, so the counts then cover only the points it holds.
                        if (TestPoints == null)
                        {
                            DebugLogger.LogInfo("Fetching TestPoints for suite fields");

                            List<Tuple<int, int, string>> plansuiteid = new List<Tuple<int, int, string>>();
                            foreach (KeyValuePair<int, int> plansuite in planSuiteIds)
                            {
                                Tuple<int, int, string> tuple = new Tuple<int, int, string>(plansuite.Key, plansuite.Value, null);
                                plansuiteid.Add(tuple);
                            }

                            OperationResult res1 = _wiProject.GetTestPointsByPlanClientByPlanIdAndSuiteId(plansuiteid);
                            if (res1.OperationStatus == OperationStatusTypes.Success)
                            {
                                List<TestPoint> testPoints = (List<TestPoint>)res1.Tag;
                                DebugLogger.LogInfo("points count: " + testPoints.Count.ToString());
                                if (TestPoints == null)
                                {
                                    TestPoints = new List<TestPoint>();
                                }
                                // The fetched list replaces TestPoints without any configuration
                                // filter.
                                TestPoints = testPoints;
                            }
                        }
                    }

                    bool isPlan = false;
                    // The first cached item's VType decides the layout: plan items with suite
                    // links, or a flat list of suites.
                    if (suiteWorkItems.Count > 0 && suiteWorkItems[0].VType == "Test Plan")
                    {
                        isPlan = true;
                    }
                    DebugLogger.LogInfo("Start add test cases in suites");
                    long insideTick = DateTime.Now.Ticks;
                    List<int> testCaseIdss = new List<int>();
                    // StopWatch times only the lookups and StopWatch1 only the linking; neither is
                    // reset, so each sums its time across all suites.
                    Stopwatch StopWatch = new Stopwatch();
                    Stopwatch StopWatch1 = new Stopwatch();
                    List<VirtualWorkItem> virtualItemsList = new List<VirtualWorkItem>();
                    ComparerVirtualWorkItems comparerVirtualWorkItems = new ComparerVirtualWorkItems();
                    // Sorting with the same comparer that BinarySearch uses below is required,
                    // since searching an unsorted list or with another comparer can miss items.
                    // The sort reorders the list held in virtualData.TestCaseVirtualWorkItems
                    // itself.
                    testSuiteVirtualItems.Sort(0, testSuiteVirtualItems.Count, comparerVirtualWorkItems);

                    // Each metadata entry names a plan, a suite and the ids of the test cases
                    // linked to that suite.
                    foreach (TestCaseMetaInfo plansuite in metaInfos)
                    {
                        int planId = plansuite.PlanId;
                        int suiteId = plansuite.SuiteId;
                        List<TestPoint> testPoints = new List<TestPoint>();

                        // Points are narrowed to this suite only when counts are wanted; otherwise
                        // an empty list is passed on.
                        if (planSuitePoints && TestPoints != null)
                        {
                            testPoints = TestPoints.Where(x => x.TestSuite != null && x.TestSuite.Id == suiteId).ToList();
                        }
                        List<int> testCaseIds = plansuite.TestCaseIds;
                        StopWatch.Start();
                        // The list is reused for each suite. Callees copy its items with AddRange,
                        // so clearing it does not empty links that are already built.
                        virtualItemsList.Clear();

                        // One probe item is reused for every search, and only its Id is set before
                        // each lookup.
                        VirtualWorkItem vws = new VirtualWorkItem();
                        foreach (int id in testCaseIds)
                        {
                            vws.Id = id.ToString();
                            // BinarySearch returns a negative number when the id is absent, for
                            // example a test case the work item query did not return, and that id
                            // is skipped.
                            int index = testSuiteVirtualItems.BinarySearch(0, testSuiteVirtualItems.Count, vws, comparerVirtualWorkItems);
                            if (index > -1)
                            {
                                VirtualWorkItem vw = testSuiteVirtualItems[index];
                                // Each suite gets its own copy with new Links and property lists,
                                // so adding a Config Name or links to one suite's copy leaves the
                                // cached item and other suites' copies unchanged.
                                VirtualProperty[] properties = vw.VirtualProperties.ToArray();

                                VirtualWorkItem virtualItem = new VirtualWorkItem()
                                {
                                    Id = vw.Id,
                                    Title = vw.Title,
                                    VType = vw.VType,
                                    Links = new List<VirtualWorkItem>(),
                                    State = vw.State,
                                    SubstituteId = vw.SubstituteId,
                                    Uid = vw.Uid,
                                    VirtualProperties = new List<VirtualProperty>(properties)
                                };
                                if (vw != null)
                                {
                                    // Ids are recorded once per occurrence and made distinct after
                                    // the loop.
                                    testCaseIdss.Add(id);
                                    virtualItemsList.Add(virtualItem);
                                }
                            }
                        }
                        StopWatch.Stop();
                        StopWatch1.Start();


                        // Suites with no matching test case items are left without test case
                        // links.
                        if (virtualItemsList.Count > 0)
                        {
                            if (isPlan)
                            {
                                // In the plan layout the suite is found under its plan, and
                                // planIdSuiteIdInts then trims that plan's suite links to the
                                // suites kept by configuration filtering.
                                suiteWorkItems = AddTestCaseInPlanSuiteInfo(suiteWorkItems, planId, suiteId, virtualItemsList, planIdSuiteIdInts, testPoints, planSuitePoints);
                            }
                            else
                            {
                                suiteWorkItems = AddTestCaseInSuiteInfo(suiteWorkItems, suiteId, virtualItemsList, testPoints, planSuitePoints);
                            }
                        }
                        StopWatch1.Stop();
                        
                    }
                    DebugLogger.LogDebug(string.Format("Time taken to first block is {0}:{1}:{2} min:secs:mil ", StopWatch.Elapsed.Minutes, StopWatch.Elapsed.Seconds, StopWatch.Elapsed.Milliseconds));
                    DebugLogger.LogDebug(string.Format("Time taken to second block is {0}:{1}:{2} min:secs:mil ", StopWatch1.Elapsed.Minutes, StopWatch1.Elapsed.Seconds, StopWatch1.Elapsed.Milliseconds));


                    // The tick difference is read through a DateTime, whose Minute and Second give
                    // the duration's parts: 90 seconds (900,000,000 ticks) logs as 1 mins and 30
                    // secs, and whole hours are dropped.
                    insideTick = DateTime.Now.Ticks - insideTick;
                    DateTime elapsedTime = new DateTime(insideTick);
                    DebugLogger.LogInfo("Time taken to get my requests is: " + elapsedTime.Minute + "mins and " + elapsedTime.Second + "secs.");
                    DebugLogger.LogInfo("End add test cases in suites");
                    // A test case linked from several suites appears only once in the cached
                    // TestCaseIds.
                    testCaseIdss = testCaseIdss.Distinct().ToList();
                    virtualData.TestCaseIds = testCaseIdss;
                    // Returns the cached suite or plan items, now carrying the test case links.
                    virtualItems = suiteWorkItems;
                }
            }

            catch (Exception ex)
            {
                // Errors are only logged, so the caller gets the empty list created above.
                DebugLogger.LogError(ex);
            }
            ticks = DateTime.Now.Ticks - ticks;
            DateTime dt = new DateTime(ticks);
            DebugLogger.LogInfo("Time taken to get my requests is: " + dt.Minute + "mins and " + dt.Second + "secs.");

            DebugLogger.LogEnd("VTestSuiteFetcher", "Fetch");
            return virtualItems;
        }
        /// <summary>
        /// Builds test case items from the work items with the given ids, reading the fields named
        /// in this definition's VProperties. Unlike createVirtualItems, it neither caches its
        /// results nor handles test points or the last-step field.
        /// </summary>
        private List<VirtualWorkItem> createVirtualItems1(List<int> ids, VirtualDataCache virtualData)
        {
            List<VirtualWorkItem> items = new List<VirtualWorkItem>();
            long insideTick = DateTime.Now.Ticks;
            WorkItemCollection workItems = _wiProject.RunFlatQueryWithIds(string.Empty, new Dictionary<string, string>(), ids);
            List<WorkItem> wiCol = workItems.Cast<WorkItem>().ToList();
            foreach (WorkItem workItem in wiCol)
            {

                VirtualWorkItem virtualItem = new VirtualWorkItem();
                List<VirtualProperty> virtualProperties = new List<VirtualProperty>();

                // System.IterationPath and System.AreaPath are added to the definition's own list
                // once, and later readers of VProperties see them too.
                if (!definition.VProperties.Contains("System.IterationPath"))
                    definition.VProperties.Add("System.IterationPath");
                if (!definition.VProperties.Contains("System.AreaPath"))
                    definition.VProperties.Add("System.AreaPath");

                foreach (string field in definition.VProperties)
                {
                    VirtualProperty virtualProperty = new VirtualProperty();
                    try
                    {
                        // A field the work item lacks, or a null value at ToString, throws, and
                        // the catch skips just that property.
                        Field helper = workItem.Fields[field];
                        virtualProperty.Name = helper.Name;
                        virtualProperty.Value = helper.Value.ToString();
                        virtualProperty.ReferenceName = helper.ReferenceName;
                        virtualProperty.IsHtml = helper.FieldDefinition.FieldType == FieldType.Html;
                        virtualProperty.FieldType = helper.FieldDefinition.FieldType.ToString();
                        virtualProperties.Add(virtualProperty);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                virtualItem.VirtualProperties = virtualProperties;
                virtualItem.Id = workItem.Id.ToString();
                virtualItem.Title = workItem.Title;
                virtualItem.VType = "Test Case";
                items.Add(virtualItem);
            }
            insideTick = DateTime.Now.Ticks - insideTick;
            DebugLogger.LogInfo("Creating Virtual Work items");
            DateTime middle1 = new DateTime(insideTick);
            DebugLogger.LogInfo("Time taken to get my requests is: " + middle1.Minute + "mins and " + middle1.Second + "secs.");
            return items;
        }
        /// <summary>
        /// True  if any definitons have the type
        /// </summary>
        /// <param name="childern"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool CheckChildrenHasType(List<VirtualWorkItemDefinition> childern, VType type)
        {
            // Depth-first search: each definition is checked before its children, and the first
            // hit stops every loop on the way up; a null list yields false.
            bool data = false;
            if (childern != null)
            {
                foreach (VirtualWorkItemDefinition definition in childern)
                {
                    if (definition.VType == type)
                    {
                        data = true;
                        break;
                    }
                    else
                    {
                        if (definition.Children != null)
                        {

                            data = CheckChildrenHasType(definition.Children, type);
                            if (data) break;
                        }
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Returns the first definition of the type in depth-first pre-order, or null when there is
        /// none or an exception is logged; data is only passed down the recursion.
        /// </summary>
        private VirtualWorkItemDefinition GetRequireDefinition(List<VirtualWorkItemDefinition> definitions, VType type, object data = null)
        {
            VirtualWorkItemDefinition result = null;
            try
            {
                if (definitions != null)
                {

                    foreach (VirtualWorkItemDefinition definition in definitions)
                    {
                        if (definition.VType == type)
                        {
                            result = definition;
                            break;
                        }
                        else
                        {
                            if (definition.Children != null)
                            {
                                result = GetRequireDefinition(definition.Children, type, data);
                                if (result != null) break;
                            }
                        }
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
        /// Builds test case items for the given ids, using the VProperties of the first Test Suite
        /// definition found below this one, and caches both the raw work items and the built items.
        /// A Test Suite definition must exist among the children, because its VProperties are read
        /// without a null check.
        /// </summary>
        private  List<VirtualWorkItem> createVirtualItems(List<int> ids, VirtualDataCache virtualData)
        {
            List<VirtualWorkItem> items = new List<VirtualWorkItem>();
            long insideTick = DateTime.Now.Ticks;
            WorkItemCollection workItems = _wiProject.RunFlatQueryWithIds(string.Empty, new Dictionary<string, string>(), ids);
            List<WorkItem> wiCol = workItems.Cast<WorkItem>().ToList();
            // The raw work items are cached so later steps can read them.
            virtualData.TestCaseWorkItems = wiCol;

            VirtualWorkItemDefinition planSuiteDefinition = GetRequireDefinition(definition.Children, VType.TestSuite);
            List<string> virtualProperties = planSuiteDefinition.VProperties;

            // Both paths are added to the suite definition's list in place, once.
            if (!virtualProperties.Contains("System.IterationPath"))
                virtualProperties.Add("System.IterationPath");
            if (!virtualProperties.Contains("System.AreaPath"))
                virtualProperties.Add("System.AreaPath");

            // A point level under the suite definition means configuration names are not loaded
            // here.
            bool planSuitePoints = CheckChildrenHasType(planSuiteDefinition.Children, VType.Point);

            // Configuration names need points, so these are loaded for all cached plan/suite pairs
            // without a configuration filter, unless TestPoints is already set.
            if (virtualProperties.Contains("Config Name") && !planSuitePoints)
            {
                if (TestPoints == null)
                {
                    List<KeyValuePair<int, int>> planSuiteIds = virtualData.PlanSuiteIds;

                    DebugLogger.LogInfo("plan suite count: " + planSuiteIds.Count.ToString());
                    List<Tuple<int, int, string>> plansuiteid = new List<Tuple<int, int, string>>();
                    foreach (KeyValuePair<int, int> plansuite in planSuiteIds)
                    {
                        Tuple<int, int, string> tuple = new Tuple<int, int, string>(plansuite.Key, plansuite.Value, null);
                        plansuiteid.Add(tuple);
                    }

                    OperationResult res1 = _wiProject.GetTestPointsByPlanClientByPlanIdAndSuiteId(plansuiteid);
                    if (res1.OperationStatus == OperationStatusTypes.Success)
                    {
                        TestPoints = (List<TestPoint>)res1.Tag;
                        DebugLogger.LogInfo("points count: " + TestPoints.Count.ToString());
                    }
                }
            }

            foreach (WorkItem workItem in wiCol)
            {

                VirtualWorkItem virtualItem = new VirtualWorkItem();
                List<VirtualProperty> virtualPropertiesList = new List<VirtualProperty>();
                foreach (string field in virtualProperties)
                {
                    VirtualProperty virtualProperty = new VirtualProperty();
                    try
                    {
                        // The steps field text is parsed through the project helper, and the last
                        // step's expected result is kept as HTML. A test case without the steps
                        // field gets no such property; one with no steps throws at the index, and
                        // the catch skips the property.
                        if (field == "Last Step Expected Result")
                        {
                            if (workItem.Fields.Contains("Microsoft.VSTS.TCM.Steps"))
                            {
                                string steps = workItem.Fields["Microsoft.VSTS.TCM.Steps"].Value.ToString();
                                TestCaseDetailedInfo testCaseDetailedInfo = _wiProject.GetTestCaseStepsFromTestProjectWebAPI(steps);
                                string expectedRes = testCaseDetailedInfo.Steps[testCaseDetailedInfo.Steps.Count - 1].ExpectedResultInnerHtml;
                                virtualProperty.Name = "Last Step Expected Result";
                                virtualProperty.Value = expectedRes;
                                virtualProperty.ReferenceName = "Last Step Expected Result";
                                virtualProperty.IsHtml = true;
                                virtualProperty.FieldType = WIFieldType.Html.ToString();
                                virtualPropertiesList.Add(virtualProperty);
                            }
                        }
                        else
                        {

                            // Any other name is read as a work item field; Config Name is added
                            // later by AddTestCaseInSuiteInfo from test points.
                            Field helper = workItem.Fields[field];
                            virtualProperty.Name = helper.Name;
                            virtualProperty.Value = helper.Value.ToString();
                            virtualProperty.ReferenceName = helper.ReferenceName;
                            virtualProperty.IsHtml = helper.FieldDefinition.FieldType == FieldType.Html;
                            virtualProperty.FieldType = helper.FieldDefinition.FieldType.ToString();
                            virtualPropertiesList.Add(virtualProperty);
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                virtualItem.VirtualProperties = virtualPropertiesList;
                virtualItem.Id = workItem.Id.ToString();
                virtualItem.Title = workItem.Title;
                virtualItem.VType = "Test Case";
                items.Add(virtualItem);
            }
            insideTick = DateTime.Now.Ticks - insideTick;
            DebugLogger.LogInfo("Creating Virtual Work items");
            DateTime middle1 = new DateTime(insideTick);
            DebugLogger.LogInfo("Time taken to get my requests is: " + middle1.Minute + "mins and " + middle1.Second + "secs.");
            // Fetch reuses this list when metadata comes from the parent, and sorts it in place.
            virtualData.TestCaseVirtualWorkItems = items;
            return items;
        }
        /// <summary>
        /// Fills the project placeholder and, when an area path is set, appends area and iteration
        /// conditions to the query.
        /// </summary>
        private string GetAreaIterationPath(string queryString)
        {

            queryString = queryString.Replace("@project", EscapeWiqlValue(_wiProject.Name));
            if (definition.AreaPath != null)
            {
                queryString += " AND [System.AreaPath] @areaOperator '@area' AND [System.IterationPath] @iterationOperator '@iteration'";
                // Operators are replaced before values because '@area' is a prefix of
                // '@areaOperator'; replacing '@area' first would leave 'Operator' behind. The same
                // holds for '@iteration'. Operators go in unescaped: 'UNDER' with path 'Proj\Team'
                // gives [System.AreaPath] UNDER 'Proj\Team'.
                queryString = queryString.Replace("@areaOperator", definition.AreaOperator);
                queryString = queryString.Replace("@area", EscapeWiqlValue(definition.AreaPath));
                queryString = queryString.Replace("@iterationOperator", definition.IterationOperator);
                // A null IterationPath makes the escape return null, and Replace with null removes
                // the token, leaving an empty quoted value.
                queryString = queryString.Replace("@iteration", EscapeWiqlValue(definition.IterationPath));
            }
            return queryString;
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its WIQL literal, for example Team's
        /// becomes Team''s; null passes through as null.
        /// </summary>
        private static string EscapeWiqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Finds the plan item whose id equals planId, or the first item when planId is 0, adds the
        /// test cases to its suite through AddTestCaseInSuiteInfo, and stops at that plan. When
        /// filteredSuiteIds is not empty, that plan's suite links are cut to those ids; for
        /// example, links 10, 11 and 12 with filter [11] leave only 11. Nothing changes when
        /// tcItems is empty.
        /// </summary>
        private List<VirtualWorkItem> AddTestCaseInPlanSuiteInfo(List<VirtualWorkItem> virtualItems, int planId, int suiteId, List<VirtualWorkItem> tcItems, List<int> filteredSuiteIds, List<TestPoint> points, bool setCustomFieldsForSuite)
        {
            if (tcItems.Count > 0)
            {
                foreach (VirtualWorkItem virtualItem in virtualItems)
                {
                    if (planId == 0 || Convert.ToInt32(virtualItem.Id) == planId)
                    {
                        virtualItem.Links = AddTestCaseInSuiteInfo(virtualItem.Links, suiteId, tcItems, points, setCustomFieldsForSuite);
                        List<VirtualWorkItem> res = new List<VirtualWorkItem>();
                        if (filteredSuiteIds.Count > 0)
                        {
                            foreach (VirtualWorkItem link in virtualItem.Links)
                            {
                                if (filteredSuiteIds.Contains(Convert.ToInt32(link.Id)))
                                {
                                    res.Add(link);
                                }
                            }
                            virtualItem.Links = res;
                        }
                        break;
                    }
                }
            }
            return virtualItems;
        }

        /// <summary>
        /// Walks every plan item and its suite links, finds the metadata for each (plan, suite)
        /// pair, and appends the matching test case items to that suite's links, also caching the
        /// distinct linked ids. Each id is looked up with Find, a full scan of testcasesItems, and
        /// the found item itself is linked, not a copy.
        /// </summary>
        private List<VirtualWorkItem> AddTestCaseInPlanSuiteInfo1(List<VirtualWorkItem> virtualItems, List<TestCaseMetaInfo> metaInfos, List<VirtualWorkItem> testcasesItems, VirtualDataCache virtualData)
        {
            DebugLogger.LogStart("VTestSuiteFetcher", "AddTestCaseInPlanSuiteInfo1");
            long ticks = DateTime.Now.Ticks;
            List<int> testCaseIds = new List<int>();
            try
            {
                if (testcasesItems.Count > 0)
                {
                    foreach (VirtualWorkItem virtualItem in virtualItems)
                    {
                        int planId = Convert.ToInt32(virtualItem.Id);
                        if (virtualItem.Links != null)
                        {
                            foreach (VirtualWorkItem virtualItemSuite in virtualItem.Links)
                            {
                                int suiteId = Convert.ToInt32(virtualItemSuite.Id);
                                TestCaseMetaInfo metaInfo = metaInfos.Find(x => x.PlanId == planId && x.SuiteId == suiteId);
                                if (metaInfo != null && metaInfo.TestCaseIds != null && metaInfo.TestCaseIds.Count > 0)
                                {
                                    List<VirtualWorkItem> testcases = new List<VirtualWorkItem>();

                                    foreach (int testcase in metaInfo.TestCaseIds)
                                    {
                                        VirtualWorkItem vitrualWorkItem = testcasesItems.Find(x => Convert.ToInt32(x.Id) == testcase);
                                        if (vitrualWorkItem != null)
                                        {
                                            testCaseIds.Add(testcase);
                                            testcases.Add(vitrualWorkItem);
                                        }
                                    }
                                    if (testcases.Count > 0)
                                    {
                                        if (virtualItemSuite.Links == null)
                                        {
                                            virtualItemSuite.Links = new List<VirtualWorkItem>();
                                            virtualItemSuite.Links.AddRange(testcases);
                                        }
                                        else
                                        {
                                            virtualItemSuite.Links.AddRange(testcases);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // If an exception is logged above, this line is skipped and the cache keeps its
                // previous TestCaseIds.
                testCaseIds = testCaseIds.Distinct().ToList();
                virtualData.TestCaseIds = testCaseIds;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            ticks = DateTime.Now.Ticks - ticks;
            DateTime dt = new DateTime(ticks);
            DebugLogger.LogInfo("Time taken to get my requests is: " + dt.Minute + "mins and " + dt.Second + "secs.");
            DebugLogger.LogEnd("VTestSuiteFetcher", "AddTestCaseInPlanSuiteInfo1");
            return virtualItems;
        }

        /// <summary>
        /// Finds the first item whose id equals suiteId, tags each test case with its configuration
        /// names, appends the test cases to the suite's links and, when asked, appends outcome
        /// counts. The loop stops after that suite in both branches; a list with no matching suite
        /// is returned unchanged.
        /// </summary>
        private List<VirtualWorkItem> AddTestCaseInSuiteInfo(List<VirtualWorkItem> virtualWorkItems, int suiteId, List<VirtualWorkItem> testcases, List<TestPoint> points, bool setCustomFieldsForSuite)
        {
            if (virtualWorkItems != null)
            {
                foreach (VirtualWorkItem virtualWorkItem in virtualWorkItems)
                {
                    if (Convert.ToInt32(virtualWorkItem.Id) == suiteId)
                    {
                        foreach (VirtualWorkItem testcase in testcases)
                        {
                            // Configuration names come from the instance's TestPoints, not from
                            // the points argument, so they cover every loaded point of this test
                            // case in this suite.
                            if (TestPoints != null)
                            {
                                List<TestPoint> casePoints = TestPoints.FindAll(x => x.testCaseReference != null && x.testCaseReference.Id.ToString() == testcase.Id && x.TestSuite != null && x.TestSuite.Id == suiteId);
                                if (casePoints != null)
                                {
                                    // FindAll and ToList never return null, so each test case gets
                                    // a Config Name, empty when it has no points. Names are sorted
                                    // and joined, so Windows and Linux give 'Linux,Windows'.
                                    List<string> configNames = casePoints.Where(x => x.Configuration != null).Select(x => x.Configuration.Name).ToList();
                                    if (configNames != null)
                                    {
                                        configNames.Sort();
                                        VirtualProperty configProperty = new VirtualProperty
                                        {
                                            Name = "Config Name",
                                            ReferenceName = "Config Name",
                                            Value = string.Join(",", configNames),
                                            FieldType = WIFieldType.String.ToString()
                                        };
                                        testcase.VirtualProperties.Add(configProperty);
                                    }
                                }
                            }
                        }
                        // Links is created on first use, so a suite from any of the builders can
                        // receive test cases.
                        if (virtualWorkItem.Links == null) virtualWorkItem.Links = new List<VirtualWorkItem>();
                        // AddRange copies the items into the suite's list, which is why Fetch may
                        // clear its own list afterwards.
                        virtualWorkItem.Links.AddRange(testcases);
                        if (setCustomFieldsForSuite)
                        {
                            List<Tuple<string, object, string>> values;
                            string name, name1, name2, name3, name4, name5;
                            object val, val1, val2, val3, val4, val5;
                            List<VirtualProperty> virtualPropertyList;
                            int totalCount = 0, passed = 0, failed = 0, blocked = 0, notApplicable = 0, active = 0;
                            // Counts use the per-suite points passed in. Each point adds to Total
                            // Test, a point with no Results adds to nothing else, and any outcome
                            // other than the four named ones counts as Active. Example: Passed,
                            // Passed, Failed, some other outcome, and one point without Results
                            // give Total 5, Passed 2, Failed 1, Active 1.
                            foreach (TestPoint testPoint in points)
                            {
                                totalCount++;
                                if (testPoint.Results != null)
                                {
                                    string str = testPoint.Results.Outcome.ToString().ToLower();
                                    // Outcome text is lower-cased first, so 'NotApplicable'
                                    // matches 'notapplicable'.
                                    if (string.Compare(str, "notapplicable", StringComparison.CurrentCulture) == 0)
                                    {
                                        notApplicable++;
                                    }
                                    else if (string.Compare(str, "failed", StringComparison.CurrentCulture) == 0)
                                    {
                                        failed++;
                                    }
                                    else if (string.Compare(str, "passed", StringComparison.CurrentCulture) == 0)
                                    {
                                        passed++;
                                    }
                                    else if (string.Compare(str, "blocked", StringComparison.CurrentCulture) == 0)
                                    {
                                        blocked++;
                                    }
                                    else
                                    {
                                        active++;
                                    }
                                }
                            }
                            // The six counts become properties whose names match the field names
                            // Fetch checks in VProperties.
                            values = new List<Tuple<string, object, string>>();
                            name = "Total Test";
                            val = totalCount;
                            values.Add(new Tuple<string, object, string>(name, val, WIFieldType.Integer.ToString()));
                            name1 = "Passed";
                            val1 = passed;
                            values.Add(new Tuple<string, object, string>(name1, val1, WIFieldType.Integer.ToString()));
                            name2 = "Failed";
                            val2 = failed;
                            values.Add(new Tuple<string, object, string>(name2, val2, WIFieldType.Integer.ToString()));
                            name3 = "Blocked";
                            val3 = blocked;
                            values.Add(new Tuple<string, object, string>(name3, val3, WIFieldType.Integer.ToString()));
                            name4 = "Active";
                            val4 = active;
                            values.Add(new Tuple<string, object, string>(name4, val4, WIFieldType.Integer.ToString()));
                            name5 = "Not Applicable";
                            val5 = notApplicable;
                            values.Add(new Tuple<string, object, string>(name5, val5, WIFieldType.Integer.ToString()));
                            {
                                virtualPropertyList = populateProperties(values);
                                // The counts are appended, so the suite item must already have a
                                // VirtualProperties list.
                                virtualWorkItem.VirtualProperties.AddRange(virtualPropertyList);
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            return virtualWorkItems;
        }
        /// <summary>
        /// Turns (name, value, field type) tuples into properties, using the name as both the
        /// display name and the reference name.
        /// </summary>
        private List<VirtualProperty> populateProperties(List<Tuple<string, object, string>> tuples)
        {
            List<VirtualProperty> properties = new List<VirtualProperty>();
            foreach (Tuple<string, object, string> item in tuples)
            {
                VirtualProperty property = new VirtualProperty
                {
                    Name = item.Item1,
                    ReferenceName = item.Item1,
                    Value = item.Item2,
                    FieldType = item.Item3
                };
                properties.Add(property);
            }
            return properties;
        }

        /// <summary>
        /// Builds a flat list of suite items from the planning-client suites in tag. It keeps only
        /// suites that the suite query also returns and, when Ids are chosen, only those ids. Each
        /// kept suite's (plan, suite) pair goes into the cache and ChildData, and the items become
        /// SuiteAllVirtualWorkItems. A null tag returns an empty list and leaves the cache
        /// unchanged.
        /// </summary>
        private List<VirtualWorkItem> PopulateSuiteVirtualWorkItems(object tag, VirtualDataCache virtualData)
        {
            List<VirtualWorkItem> VirtualItems = new List<VirtualWorkItem>();

            try
            {
                List<TestSuite> testSuites = new List<TestSuite>();
                if (tag != null)
                {
                    testSuites = (List<TestSuite>)tag;

                    // Example: suites 3, 7 and 12 give '3,7,12' for the query's id list.
                    string result = string.Join(",", testSuites.Select(x => x.Id).ToArray());
                    string queryString = suitQuery.Replace("@Ids", result);

                    // Area and iteration conditions narrow which suites the query returns, and
                    // suites it does not return are dropped below.
                    queryString = GetAreaIterationPath(queryString);

                    List<IWorkItem> workItemSuites = _wiProject.RunFlatQuery(queryString, false);
                    if (workItemSuites != null)
                    {
                        List<KeyValuePair<int, int>> PlanSuiteIds = new List<KeyValuePair<int, int>>();
                        if (testSuites != null)
                        {
                            bool idsExist = false;
                            // A null or empty Ids list keeps every suite that passes the query.
                            if (definition.Ids != null && definition.Ids.Count > 0)
                            {
                                DebugLogger.LogInfo("_definition.Ids.Count > 0");
                                idsExist = true;
                            }
                            foreach (TestSuite suite in testSuites)
                            {
                                VirtualWorkItem virtualItem = new VirtualWorkItem();
                                IWorkItem workItem = null;
                                try
                                {
                                    if (idsExist)
                                    {
                                        int index = definition.Ids.FindIndex(x => x == suite.Id);
                                        if (index <= -1)
                                        {
                                            continue;
                                        }
                                    }
                                    // Matched by id against the query results; no match means the
                                    // suite failed the query's filters and is skipped.
                                    workItem = workItemSuites.FirstOrDefault(x => x.Id == suite.Id);
                                }
                                catch (Exception ex)
                                {
                                    DebugLogger.LogError(ex);
                                    continue;
                                }

                                if (workItem != null)
                                {

                                    virtualItem.VirtualProperties = PopulateProperties(workItem);
                                    virtualItem.Id = suite.Id.ToString();
                                    // The title comes from the test API's suite name, while the
                                    // properties come from the work item.
                                    virtualItem.Title = suite.Name;
                                    virtualItem.VType = "Test Suite";
                                    VirtualItems.Add(virtualItem);

                                    // A suite without a plan reference is still listed but gets no
                                    // pair, so it is absent from the pairs the test-case pass
                                    // reads.
                                    if (suite.Plan != null)
                                    {
                                        KeyValuePair<int, int> planSuiteIds = new KeyValuePair<int, int>(Convert.ToInt32(suite.Plan.Id), suite.Id);
                                        PlanSuiteIds.Add(planSuiteIds);
                                    }
                                }
                            }
                        }
                        Tuple<List<KeyValuePair<int, int>>, List<VirtualWorkItem>> tuple = new Tuple<List<KeyValuePair<int, int>>, List<VirtualWorkItem>>(PlanSuiteIds, VirtualItems);
                        virtualData.PlanSuiteIds = PlanSuiteIds;
                        virtualData.SuiteAllVirtualWorkItems = VirtualItems;
                        // ChildData is set to the same pair list that goes into the cache.
                        ChildData = PlanSuiteIds;
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return VirtualItems;
        }

        /// <summary>
        /// Does what PopulateSuiteVirtualWorkItems does, but for suites from the older test
        /// management client; it applies no Ids filter, so every suite that the query returns is
        /// kept.
        /// </summary>
        private List<VirtualWorkItem> PopulateSuiteVirtualWorkItemsForBackWardCompatibility(object tag, VirtualDataCache virtualData)
        {
            List<VirtualWorkItem> VirtualItems = new List<VirtualWorkItem>();

            try
            {
                List<Microsoft.TeamFoundation.TestManagement.WebApi.TestSuite> testSuites = new List<Microsoft.TeamFoundation.TestManagement.WebApi.TestSuite>();
                if (tag != null)
                {
                    testSuites = (List<Microsoft.TeamFoundation.TestManagement.WebApi.TestSuite>)tag;

                    string result = string.Join(",", testSuites.Select(x => x.Id).ToArray());
                    string queryString = suitQuery.Replace("@Ids", result);

                    queryString = GetAreaIterationPath(queryString);

                    List<IWorkItem> workItemSuites = _wiProject.RunFlatQuery(queryString, false);
                    if (workItemSuites != null)
                    {
                        List<KeyValuePair<int, int>> PlanSuiteIds = new List<KeyValuePair<int, int>>();
                        if (testSuites != null)
                        {
                            foreach (Microsoft.TeamFoundation.TestManagement.WebApi.TestSuite suite in testSuites)
                            {
                                VirtualWorkItem virtualItem = new VirtualWorkItem();
                                IWorkItem workItem = null;
                                try
                                {
                                    workItem = workItemSuites.FirstOrDefault(x => x.Id == suite.Id);
                                }
                                catch (Exception ex)
                                {
                                    DebugLogger.LogError(ex);
                                    continue;
                                }


                                if (workItem != null)
                                {

                                    virtualItem.VirtualProperties = PopulateProperties(workItem);
                                    virtualItem.Id = suite.Id.ToString();
                                    virtualItem.Title = suite.Name;
                                    virtualItem.VType = "Test Suite";
                                    VirtualItems.Add(virtualItem);

                                    if (suite.Plan != null)
                                    {
                                        KeyValuePair<int, int> planSuiteIds = new KeyValuePair<int, int>(Convert.ToInt32(suite.Plan.Id), suite.Id);
                                        PlanSuiteIds.Add(planSuiteIds);
                                    }
                                }
                            }
                        }
                        virtualData.PlanSuiteIds = PlanSuiteIds;
                        virtualData.SuiteAllVirtualWorkItems = VirtualItems;
                        ChildData = PlanSuiteIds;
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return VirtualItems;
        }

        /// <summary>
        /// Searches a tree of items for a Test Suite with suiteId, descending through the links of
        /// non-suite items, and adds testcase to the first such suite unless a link with the same
        /// numeric id is already there. Example: a suite already linking '12' does not get test
        /// case 12 again, and the scan moves on to its siblings.
        /// </summary>
        private List<VirtualWorkItem> ExtractSuiteAndAddTestcase(List<VirtualWorkItem> virtualItems, int suiteId, int tcId, VirtualWorkItem testcase)
        {
            foreach (VirtualWorkItem virtualItem in virtualItems)
            {
                if (virtualItem.VType == "Test Suite")
                {
                    if (Convert.ToInt32(virtualItem.Id) != suiteId) continue;
                    DebugLogger.LogDebug("suiteId found: " + suiteId.ToString());
                    if (testcase == null) continue;

                    if (virtualItem.Links == null) virtualItem.Links = new List<VirtualWorkItem>();
                    DebugLogger.LogDebug("testcase.Id found: " + testcase.Id);
                    if (virtualItem.Links.FindAll(x => Convert.ToInt32(x.Id) == Convert.ToInt32(testcase.Id.ToString())).Count > 0) continue;

                    DebugLogger.LogDebug("Adding testcase: " + testcase.Id);
                    DebugLogger.LogDebug("To suite: " + virtualItem.Id);
                    virtualItem.Links.Add(testcase);
                    break;
                }
                else
                {
                    if (virtualItem.Links != null)
                    {
                        virtualItem.Links = ExtractSuiteAndAddTestcase(virtualItem.Links, suiteId, tcId, testcase);
                    }
                }
            }
            return virtualItems;
        }
        /// <summary>
        /// Nests older-client suites under the given plan items: each plan item gets links to the
        /// suites whose plan id equals its own id and that the suite query returns, with no Ids
        /// filter. The plan items are cached as SuiteAllVirtualWorkItems, so the test-case pass
        /// uses the plan layout when the first item's VType is Test Plan.
        /// </summary>
        private List<VirtualWorkItem> ExtractAndUpdateData(List<VirtualWorkItem> virtualWorkItems, object tag, VirtualDataCache virtualData)
        {
            List<Microsoft.TeamFoundation.TestManagement.WebApi.TestSuite> testSuites1 = new List<Microsoft.TeamFoundation.TestManagement.WebApi.TestSuite>();

            try
            {

                if (tag != null)
                {
                    testSuites1 = (List<Microsoft.TeamFoundation.TestManagement.WebApi.TestSuite>)tag;

                    string result = string.Join(",", testSuites1.Select(x => x.Id).ToArray());
                    string queryString = suitQuery.Replace("@Ids", result);

                    queryString = GetAreaIterationPath(queryString);

                    List<IWorkItem> workItemSuites = _wiProject.RunFlatQuery(queryString, false);
                    if (workItemSuites != null)
                    {
                        List<KeyValuePair<int, int>> PlanSuiteIds = new List<KeyValuePair<int, int>>();


                        foreach (VirtualWorkItem item in virtualWorkItems)
                        {
                            // FindAll returns an empty list rather than null, so a plan without
                            // suites simply gets no new links.
                            List<Microsoft.TeamFoundation.TestManagement.WebApi.TestSuite> tss = testSuites1.FindAll(x => x.Plan != null && Convert.ToInt32(x.Plan.Id) == Convert.ToInt32(item.Id));
                            if (tss != null)
                            {
                                foreach (Microsoft.TeamFoundation.TestManagement.WebApi.TestSuite suite in tss)
                                {
                                    VirtualWorkItem virtualItem = new VirtualWorkItem();
                                    IWorkItem workItem = null;
                                    try
                                    {
                                        workItem = workItemSuites.FirstOrDefault(x => x.Id == suite.Id);
                                    }
                                    catch (Exception ex)
                                    {
                                        DebugLogger.LogError(ex);
                                        continue;
                                    }


                                    if (workItem != null)
                                    {

                                        virtualItem.VirtualProperties = PopulateProperties(workItem);
                                        virtualItem.Id = suite.Id.ToString();
                                        virtualItem.Title = suite.Name;
                                        virtualItem.VType = "Test Suite";

                                        // Links is created on first use, and existing links are
                                        // kept and appended to.
                                        if (item.Links == null) item.Links = new List<VirtualWorkItem>();
                                        item.Links.Add(virtualItem);

                                        if (suite.Plan != null)
                                        {
                                            KeyValuePair<int, int> planSuiteIds = new KeyValuePair<int, int>(Convert.ToInt32(suite.Plan.Id), suite.Id);
                                            PlanSuiteIds.Add(planSuiteIds);
                                        }

                                    }
                                }
                            }
                        }
                        virtualData.PlanSuiteIds = PlanSuiteIds;
                        virtualData.SuiteAllVirtualWorkItems = virtualWorkItems;
                        ChildData = PlanSuiteIds;
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return virtualWorkItems;
        }

        /// <summary>
        /// Planning-client version of ExtractAndUpdateData that also applies the chosen suite Ids.
        /// A suite whose plan id matches no plan item is neither linked nor paired.
        /// </summary>
        private List<VirtualWorkItem> ExtractAndUpdateDataWithRespectToPlanClient(List<VirtualWorkItem> virtualWorkItems, object tag, VirtualDataCache virtualData)
        {
            List<TestSuite> testSuites1 = new List<TestSuite>();

            try
            {

                if (tag != null)
                {
                    testSuites1 = (List<TestSuite>)tag;

                    string result = string.Join(",", testSuites1.Select(x => x.Id).ToArray());
                    string queryString = suitQuery.Replace("@Ids", result);

                    queryString = GetAreaIterationPath(queryString);

                    List<IWorkItem> workItemSuites = _wiProject.RunFlatQuery(queryString, false);
                    if (workItemSuites != null)
                    {
                        bool idsExist = false;
                        if (definition.Ids != null && definition.Ids.Count > 0)
                        {
                            DebugLogger.LogInfo("_definition.Ids.Count > 0");
                            idsExist = true;
                        }
                        List<KeyValuePair<int, int>> PlanSuiteIds = new List<KeyValuePair<int, int>>();


                        foreach (VirtualWorkItem item in virtualWorkItems)
                        {
                            List<TestSuite> tss = testSuites1.FindAll(x => x.Plan != null && x.Plan.Id == Convert.ToInt32(item.Id));
                            if (tss != null)
                            {
                                foreach (TestSuite suite in tss)
                                {
                                    VirtualWorkItem virtualItem = new VirtualWorkItem();
                                    IWorkItem workItem = null;
                                    try
                                    {
                                        if (idsExist)
                                        {
                                            int index = definition.Ids.FindIndex(x => x == suite.Id);
                                            if (index <= -1)
                                            {
                                                continue;
                                            }
                                        }
                                        workItem = workItemSuites.FirstOrDefault(x => x.Id == suite.Id);
                                    }
                                    catch (Exception ex)
                                    {
                                        DebugLogger.LogError(ex);
                                        continue;
                                    }


                                    if (workItem != null)
                                    {

                                        virtualItem.VirtualProperties = PopulateProperties(workItem);
                                        virtualItem.Id = suite.Id.ToString();
                                        virtualItem.Title = suite.Name;
                                        virtualItem.VType = "Test Suite";

                                        if (item.Links == null) item.Links = new List<VirtualWorkItem>();
                                        item.Links.Add(virtualItem);

                                        if (suite.Plan != null)
                                        {
                                            KeyValuePair<int, int> planSuiteIds = new KeyValuePair<int, int>(Convert.ToInt32(suite.Plan.Id), suite.Id);
                                            PlanSuiteIds.Add(planSuiteIds);
                                        }
                                    }
                                }
                            }
                        }
                        Tuple<List<KeyValuePair<int, int>>, List<VirtualWorkItem>> tuple = new Tuple<List<KeyValuePair<int, int>>, List<VirtualWorkItem>>(PlanSuiteIds, virtualWorkItems);
                        virtualData.PlanSuiteIds = PlanSuiteIds;
                        virtualData.SuiteAllVirtualWorkItems = virtualWorkItems;
                        ChildData = PlanSuiteIds;
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return virtualWorkItems;
        }
        /// <summary>
        /// Reads each field in the definition's VProperties from the suite work item. A field the
        /// item lacks throws and is skipped, while a null value becomes an empty string and is
        /// kept. System.IterationPath and System.AreaPath are first added to the definition's list
        /// once, so they are always requested.
        /// </summary>
        private List<VirtualProperty> PopulateProperties(IWorkItem workItem)
        {
            List<VirtualProperty> virtualProperties = new List<VirtualProperty>();

            if (!definition.VProperties.Contains("System.IterationPath"))
                definition.VProperties.Add("System.IterationPath");
            if (!definition.VProperties.Contains("System.AreaPath"))
                definition.VProperties.Add("System.AreaPath");

            foreach (string field in definition.VProperties)
            {
                VirtualProperty virtualProperty = new VirtualProperty();

                try
                {
                    IField helper = workItem.Fields[field];
                    virtualProperty.Name = helper.Name;
                    virtualProperty.ReferenceName = helper.ReferenceName;

                    string dummy = string.Empty;
                    if (helper.Value != null)
                    {
                        dummy = helper.Value.ToString();
                    }
                    // The type and HTML flag come from the IField wrapper, whereas
                    // createVirtualItems reads them from the field definition.
                    virtualProperty.FieldType = helper.FieldDataType;
                    virtualProperty.Value = dummy;
                    virtualProperty.IsHtml = helper.IsHtml;
                    virtualProperties.Add(virtualProperty);
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return virtualProperties;
        }




        /// <summary>
        /// Gives access to the same definition the fetch methods read and change in place.
        /// </summary>
        public VirtualWorkItemDefinition Definition { get => definition; set => definition = value; }
        public List<VirtualWorkItemDefinition> ChildrenDefinition { get => _children; set => _children = value; }
        /// <summary>
        /// Set to the (plan id, suite id) pairs whenever suite items are built; Fetch chooses its
        /// pass from its childData argument, not from this property.
        /// </summary>
        public object ChildData { get; set; }
        public object ParentData { get; set; }


        /// <summary>
        /// Set by Fetch when a non-null fetcher is passed; its definition's VType decides whether
        /// cached suites may be reused.
        /// </summary>
        public IVirtualWorkItemFetcher ParentFetcher { get; set; }

        public List<IVirtualWorkItemFetcher> Children { get; set; }

        /// <summary>
        /// Test points loaded by this instance. Once set, later requests reuse them instead of
        /// fetching, so whether they are filtered by configuration depends on which step loaded
        /// them first.
        /// </summary>
        public  List<TestPoint> TestPoints { get; set; }

    }
}
