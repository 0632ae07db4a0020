/*
 * Turns test plan and suite virtual work items into parent items carrying one virtual "Test Point"
 * child per matching server test point, with outcome counts for each suite or requirement. Fetch
 * reads the plan and suite id pairs from the shared VirtualDataCache and asks the project for
 * their test points. It may first load test case work items and last-step run comments into that
 * cache, then hands the points to PopulateVirtualWorkItems, which calls ExtractAndUpdate for each
 * suite-like item. When the planning client call fails with an "api resource location" inner
 * message, Fetch switches to the older test management point type and its own populate, extract
 * and create methods. The cache fields are filled only while null, so the first fetcher to load a
 * value sets it for every later fetcher that shares the cache. LastStepRunCommentInfos must be set
 * before CreateVirtualWorkItem runs; Fetch does this before it populates.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Integration.TFS.TFS2017.Implementation;
using Integration.TFS.Utility;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi;
using WorkItem = Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem;
using System;
using System.Collections.Generic;
using System.Linq;
using Field = Microsoft.TeamFoundation.WorkItemTracking.Client.Field;

namespace Integration.TFS.TFS2017.Classes
{
    /// <summary>
    /// Class for generating Virtual Test Point
    /// </summary>
    class VTestPointFetcher : IVirtualWorkItemFetcher
    {
        /// <summary>
        /// CONST_NOTAPPLICABLE and CONST_UNSPECIFIED are compared with the lowercased text of an
        /// outcome enum value, so they must stay lowercase for the matches to succeed.
        /// </summary>
        private const string CONST_NOTAPPLICABLE = "notapplicable";
        private const string CONST_UNSPECIFIED = "unspecified";
        /// <summary>
        /// CONST_NOT_APPLICABLE and CONST_ACTIVE_IN_CAMEL are display labels. They replace the
        /// "notapplicable" and "unspecified" outcomes on point items, and they also name two of the
        /// count properties on suites.
        /// </summary>
        private const string CONST_NOT_APPLICABLE = "Not Applicable";
        private const string CONST_ACTIVE_IN_CAMEL = "Active";

        /// <summary>
        /// The definition supplies VProperties, the property names the caller asked for, and
        /// TestConfigs, the allowed configuration ids. Fetch and PopulateVirtualWorkItems both sort
        /// TestConfigs in place, and that sorted order stays on the shared definition object.
        /// </summary>
        private VirtualWorkItemDefinition definition;
        /// <summary>
        /// Every server call in this class goes through this project object: the point queries, the
        /// work item queries, configuration lookups, user resolution and step parsing.
        /// </summary>
        private WIProject _wiProject;
        /// <summary>
        /// Inside this class the children definitions are only read and written through the
        /// ChildrenDefinition property.
        /// </summary>
        private List<VirtualWorkItemDefinition> _children;

        /// <summary>
        /// Initializes a new instance of the <see cref="VTestPointFetcher"/> class.
        /// </summary>
        /// <param name="definition">Definition for a Virtual Test Point</param>
        /// <param name="wiProject">WIProject instance</param>
        /// <param name="children">List of children of the Virtual Test Point</param>
        public VTestPointFetcher(VirtualWorkItemDefinition definition, WIProject wiProject, List<VirtualWorkItemDefinition> children)
        {
            // The constructor only stores its arguments. No server call is made until Fetch runs.
            this.definition = definition;
            _wiProject = wiProject;
            _children = children;
        }

        /// <summary>
        /// Fetch for Virtual Test Points Info
        /// </summary>
        /// <param name="virtualData">VirtualDataCache instance</param>
        /// <param name="parentFetcher">IVirtualWorkItemFetcher parent fetcher</param>
        /// <param name="childernFetcher">List of IVirtualWorkItemFetcher Children fetcher</param>
        /// <param name="parentData">Parent data can be either null or not null</param>
        /// <param name="childData">Child data can be either null or not null</param>
        /// <param name="random">Random instance</param>
        /// <param name="dateTimePatternInfo">DateTimePatternInfo for inserting for record time date</param>
        /// <returns>List of VirtualWorkItems</returns>
        public List<VirtualWorkItem> Fetch(VirtualDataCache virtualData, IVirtualWorkItemFetcher parentFetcher, List<IVirtualWorkItemFetcher> childernFetcher, object parentData, object childData, Random random, DateTimePatternInfo dateTimePatternInfo)
        {
            // Fetch writes start and end log entries around the whole run, and it logs the elapsed
            // time even when an exception was caught.
            DebugLogger.LogStart("VTestPointFetcher", "Fetch");
            // The start time is taken in ticks, so that the difference at the end can be turned
            // into minutes and seconds for the timing log.
            long startingTime = DateTime.Now.Ticks;
            // This empty list is what Fetch returns when there is no parent data, unless a later
            // branch replaces it with another list.
            List<VirtualWorkItem> virtualWorkItems = new List<VirtualWorkItem>();
            try
            {
                // The parent fetcher is only overwritten when one is passed, so a null argument
                // keeps any earlier ParentFetcher. CheckParentHasType later walks up the chain
                // that starts from this property.
                if (parentFetcher != null)
                {
                    ParentFetcher = parentFetcher;
                }

                List<KeyValuePair<int, int>> testPlanSuiteIds = new List<KeyValuePair<int, int>>();
                // The parent data is expected to be a List<VirtualWorkItem>. The "as" cast yields
                // null for any other type. The parent items themselves are changed in place,
                // because their Links and VirtualProperties are extended, and the same list is
                // returned.
                if (parentData != null)
                {
                    virtualWorkItems = parentData as List<VirtualWorkItem>;
                }

                // PlanSuiteIds pairs a plan id (Key) with a suite id (Value). If the list is null,
                // the Count call throws and the catch below logs it, so Fetch returns the parent
                // items unchanged.
                testPlanSuiteIds = virtualData.PlanSuiteIds;
                DebugLogger.LogInfo("plan suite count: " + testPlanSuiteIds.Count);
                List<Tuple<int, int, string>> testPlanSuiteInfos = new List<Tuple<int, int, string>>();
                foreach (var planSuite in testPlanSuiteIds)
                {
                    // Each pair becomes a three-item tuple of plan id, suite id and a null third
                    // item, which is the shape the planning client query accepts.
                    Tuple<int, int, string> testPlanSuiteInfo = new Tuple<int, int, string>(planSuite.Key, planSuite.Value, null);
                    testPlanSuiteInfos.Add(testPlanSuiteInfo);
                }

                // On success, the Tag of the result holds a List<TestPoint> from the planning web
                // API. On failure, ExceptionObject holds the error that the fallback branch below
                // inspects.
                OperationResult operationResult = _wiProject.GetTestPointsByPlanClientByPlanIdAndSuiteId(testPlanSuiteInfos);
                // The flag is set on the shared cache rather than on this fetcher, so it stays
                // true for every later fetcher that uses the same cache.
                if (definition.VProperties.Contains("Last Step Run Comment"))
                {
                    virtualData.FetchLastStepRunComment = true;
                }

                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    List<TestPoint> testPoints = ((List<TestPoint>)operationResult.Tag);
                    DebugLogger.LogInfo("points count: " + testPoints.Count);
                    // applyConfigFilter here only decides whether test case work items must be
                    // loaded. It becomes true when the definition asks for at least one of the
                    // four fields below, because those fields can only be read from the test case
                    // work item.
                    bool applyConfigFilter = false;
                    List<string> extraFields = new List<string>();
                    extraFields.Add("Last Step Expected Result");
                    extraFields.Add("Microsoft.VSTS.TCM.Steps");
                    extraFields.Add("Microsoft.VSTS.Common.ResolvedBy");
                    extraFields.Add("Microsoft.VSTS.Common.ResolvedDate");
                    foreach (string extraField in extraFields)
                    {
                        if (definition.VProperties.Contains(extraField) == true)
                        {
                            applyConfigFilter = true;
                            break;
                        }
                    }

                    // Test case work items are queried only once per cache. A later Fetch that
                    // shares the cache reuses both the ids and the work items already stored
                    // there.
                    if ((applyConfigFilter == true) && (virtualData.TestCaseWorkItems == null))
                    {
                        if (virtualData.TestCaseIds == null)
                        {
                            // The ids are taken from points that reference a test case, and
                            // duplicates are kept. For example, points referencing cases 5, 5 and
                            // 7 give [5, 5, 7].
                            virtualData.TestCaseIds = testPoints.Where(x => x.testCaseReference != null).Select(x => x.testCaseReference.Id).ToList();
                        }

                        // The query is built from the id list alone, using an empty query text and
                        // an empty parameter dictionary. The resulting collection is copied into a
                        // list so that later code can call Find on it.
                        WorkItemCollection tcWorkItems = _wiProject.RunFlatQueryWithIds(string.Empty, new Dictionary<string, string>(), virtualData.TestCaseIds);
                        List<WorkItem> workItems = tcWorkItems.Cast<WorkItem>().ToList();
                        virtualData.TestCaseWorkItems = workItems;
                    }

                    // Comments are loaded only when this fetcher has no child fetchers. They are
                    // stored both on the cache and on this instance, because CreateVirtualWorkItem
                    // reads the instance property while it builds each point item.
                    if (virtualData.FetchLastStepRunComment == true && childernFetcher == null)
                    {
                        this.LastStepRunCommentInfos = virtualData.LastStepRunCommentInfos = _wiProject.GetLastStepRunComments(virtualData.TestCaseIds);
                    }

                    // The population step links the points under the parent items and fills the
                    // count properties. It returns the same list it was given.
                    virtualWorkItems = PopulateVirtualWorkItems(virtualWorkItems, testPoints, virtualData, random);
                    bool configFilterApplicable = false;
                    // The project's configuration ids are loaded once and sorted in ascending
                    // order, so that SequenceEqual against the sorted definition list compares
                    // them as sets. Example: the project has [3, 1, 2], stored as [1, 2, 3]. A
                    // definition of [2, 1] sorts to [1, 2], which does not match, so the filter
                    // applies. A definition of [3, 2, 1] matches, so no filter is applied.
                    if (virtualData.ProjectTestConfigurationIds == null)
                    {
                        List<TestConfigModel> testConfigModels = _wiProject.GetTestConfigurationModels();
                        List<int> ids = testConfigModels.Select(x => x.Id).ToList();
                        virtualData.ProjectTestConfigurationIds = ids.OrderBy(x => x).ToList();
                    }
                    // The filter is skipped when the definition lists no configurations or the
                    // project has none, so every point is kept in those cases.
                    if (definition.TestConfigs != null && definition.TestConfigs.Count > 0 && virtualData.ProjectTestConfigurationIds.Count > 0)
                    {
                        definition.TestConfigs = definition.TestConfigs.OrderBy(x => x).ToList();
                        bool isConfigMatch = virtualData.ProjectTestConfigurationIds.SequenceEqual(definition.TestConfigs);
                        if (isConfigMatch == false)
                        {
                            configFilterApplicable = true;
                        }
                    }

                    // The pruning runs after population and works on the point links that
                    // population added. Without it, plans and suites that no allowed point matched
                    // would still be returned.
                    if (configFilterApplicable == true)
                    {
                        virtualWorkItems = GetFilterOutByTestConfig(virtualWorkItems);
                    }
                }
                else if (operationResult.OperationStatus == OperationStatusTypes.Failed)
                {
                    // Only a failure whose second-level inner exception message contains "api
                    // resource location" (compared case-insensitively) switches to the older test
                    // management API. Any other failure leaves the parent items unchanged.
                    if (operationResult.ExceptionObject.InnerException != null && operationResult.ExceptionObject.InnerException.InnerException != null &&
                        string.IsNullOrEmpty(operationResult.ExceptionObject.InnerException.InnerException.Message) == false &&
                        operationResult.ExceptionObject.InnerException.InnerException.Message.ToLower().Contains("api resource location"))
                    {
                        // The fallback queries with the original plan and suite pairs, and its
                        // points carry their outcome directly on the point rather than inside a
                        // results object.
                        List<Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint> testPoints = _wiProject.GetTestPointsByPlanIdAndSuiteId(testPlanSuiteIds);
                        virtualWorkItems = PopulateVirtualWorkItemsForTestWebApi(virtualWorkItems, testPoints, virtualData, random);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the caller receives whatever list
                // virtualWorkItems held at the moment of the failure.
                DebugLogger.LogError(ex);
            }

            startingTime = DateTime.Now.Ticks - startingTime;
            // The tick difference is wrapped in a DateTime so that its Minute and Second parts can
            // be logged. Example: 754,000,000 ticks is 75.4 seconds, logged as "1mins and 15secs".
            // Only the minute and second parts appear in the message.
            DateTime dt = new DateTime(startingTime);
            DebugLogger.LogInfo("Time taken to get my requests is: " + dt.Minute +
                "mins and " + dt.Second + "secs.");
            DebugLogger.LogEnd("VTestPointFetcher", "Fetch");
            return virtualWorkItems;
        }

        /// <summary>
        /// Get and verify on test configs
        /// </summary>
        /// <param name="virtualWorkItems">list of test plans</param>
        /// <returns>list of test plans</returns>
        private List<VirtualWorkItem> GetFilterOutByTestConfig(List<VirtualWorkItem> virtualWorkItems)
        {
            // The result is a new list. Items whose VType is neither "Test Plan" nor "Test Suite"
            // are not copied into it, so requirement-type items are left out.
            List<VirtualWorkItem> newVirtualWorkItems = new List<VirtualWorkItem>();
            try
            {
                foreach (VirtualWorkItem vWorkItem in virtualWorkItems)
                {
                    // A plan is always kept. Its Links are replaced by only those suites that have
                    // at least one "Test Point" link, and suites with null Links are dropped.
                    // Example: a plan with suites A (two points) and B (no points) keeps only A.
                    if (vWorkItem.VType == "Test Plan")
                    {
                        if (vWorkItem.Links != null)
                        {
                            List<VirtualWorkItem> newVirtualWorkItemsLinks = new List<VirtualWorkItem>();
                            foreach (VirtualWorkItem vWi in vWorkItem.Links)
                            {
                                if (vWi.Links != null)
                                {
                                    if (vWi.Links.Exists(x => x.VType == "Test Point"))
                                    {
                                        newVirtualWorkItemsLinks.Add(vWi);
                                    }
                                }
                            }

                            // Assigning the new list changes the plan object itself, so the pruned
                            // links are also seen by anyone else who holds that object.
                            vWorkItem.Links = newVirtualWorkItemsLinks;
                        }

                        newVirtualWorkItems.Add(vWorkItem);
                    }
                    else if (vWorkItem.VType == "Test Suite")
                    {
                        // A top-level suite is kept only if its Links exist and include at least
                        // one "Test Point" item.
                        if (vWorkItem.Links != null)
                        {
                            if (vWorkItem.Links.Exists(x => x.VType == "Test Point"))
                            {
                                newVirtualWorkItems.Add(vWorkItem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After an exception, the items gathered before the failure are still returned.
                DebugLogger.LogError(ex);
            }

            return newVirtualWorkItems;
        }

        /// <summary>
        /// Populate Virtual Work Item
        /// </summary>
        /// <param name="virtualWorkItems">List of VirtualWorkItems</param>
        /// <param name="testPoints">List of Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint</param>
        /// <param name="virtualData">VirtualDataCache instance</param>
        /// <param name="random">Random instance</param>
        /// <returns>List of VirtualWorkItems</returns>
        private List<VirtualWorkItem> PopulateVirtualWorkItemsForTestWebApi(List<VirtualWorkItem> virtualWorkItems, List<Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint> testPoints, VirtualDataCache virtualData, Random random)
        {
            DebugLogger.LogStart("VTestPointFetcher", "PopulateVirtualWorkItemsForTestWebApi");
            // Test case ids are collected only from points whose test case carries no name. For
            // these points, CreateVirtualWorkItemForTestWebApi takes the title from the work item
            // instead.
            List<int> testCaseIds = new List<int>();
            try
            {
                foreach (Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint testPoint in testPoints)
                {
                    if (testPoint.TestCase != null && testPoint.TestCase.Name == null && testPoint.TestCase.Id != null)
                    {
                        // In this API the test case id is a string, so it is converted to an int
                        // before it is used in the query.
                        testCaseIds.Add(Convert.ToInt32(testPoint.TestCase.Id));
                    }
                }

                WorkItemCollection tcWorkItems = null;
                List<WorkItem> workItems = new List<WorkItem>();

                // When every test case has a name, no query runs and workItems stays an empty
                // list, so each point item keeps the name from its test case.
                if (testCaseIds.Count > 0)
                {
                    // When a Suite fetcher sits somewhere above this fetcher, the test case work
                    // items cached on the shared data are reused if present. Otherwise a fresh
                    // query is always run for the collected ids.
                    IVirtualWorkItemFetcher vtestPointFetcher = this.CheckParentHasType(this.ParentFetcher, torneTo.Web.Common.VType.Suite);
                    if (vtestPointFetcher == null)
                    {
                        tcWorkItems = _wiProject.RunFlatQueryWithIds(string.Empty, new Dictionary<string, string>(), testCaseIds);
                        workItems = tcWorkItems.Cast<WorkItem>().ToList();
                    }
                    else
                    {
                        if (virtualData.TestCaseWorkItems == null)
                        {
                            tcWorkItems = _wiProject.RunFlatQueryWithIds(string.Empty, new Dictionary<string, string>(), testCaseIds);
                            workItems = tcWorkItems.Cast<WorkItem>().ToList();
                        }
                        else
                        {
                            // The cast relies on the cache holding a List<WorkItem>, which is the
                            // type Fetch stores there.
                            workItems = (List<WorkItem>)virtualData.TestCaseWorkItems;
                        }
                    }
                }

                foreach (VirtualWorkItem virtualWorkItem in virtualWorkItems)
                {
                    // planId is reset for each item. A plan passes its own Id, so only points from
                    // that plan match its suites. A suite passes an empty id, so points from any
                    // plan can match.
                    string planId = string.Empty;
                    if (virtualWorkItem.VType == "Test Plan")
                    {
                        planId = virtualWorkItem.Id;
                        // Each link of a plan is treated as a suite. If a plan's Links is null,
                        // the loop throws and the outer catch logs it, which also ends processing
                        // of the remaining items.
                        foreach (VirtualWorkItem childVirtualWorkItem in virtualWorkItem.Links)
                        {
                            this.ExtractAndUpdateForTestWebApi(planId, childVirtualWorkItem, testPoints, workItems, random);
                        }
                    }
                    else
                    {
                        if (virtualWorkItem.VType == "Test Suite")
                        {
                            this.ExtractAndUpdateForTestWebApi(planId, virtualWorkItem, testPoints, workItems, random);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VTestPointFetcher", "PopulateVirtualWorkItemsForTestWebApi");
            return virtualWorkItems;
        }

        /// <summary>
        /// Check the IVirtualWorkItemFetcher has the paramentered VType, if it has one, will return back IVirtualWorkItemFetcher
        /// </summary>
        /// <param name="parentFetcher">IVirtualWorkItemFetcher parent fetcher</param>
        /// <param name="vType">Virtual Type to check</param>
        /// <returns>IVirtualWorkItemFetcher</returns>
        private IVirtualWorkItemFetcher CheckParentHasType(IVirtualWorkItemFetcher parentFetcher, torneTo.Web.Common.VType vType)
        {
            // The method walks up the ParentFetcher chain and returns the nearest ancestor whose
            // definition has the requested VType, or null when none does. Example: for the chain
            // Suite, then Requirement, then this fetcher, the Requirement does not match, the
            // method recurses to the Suite, and it returns the Suite.
            IVirtualWorkItemFetcher matchVirtualWorkItemFetcher = null;
            if (parentFetcher != null)
            {
                if (parentFetcher.Definition.VType == vType)
                {
                    matchVirtualWorkItemFetcher = parentFetcher;
                }
                else if (parentFetcher.ParentFetcher != null)
                {
                    // The recursion continues with the parent's own ParentFetcher and stops when a
                    // match is found or the chain runs out.
                    matchVirtualWorkItemFetcher = this.CheckParentHasType(parentFetcher.ParentFetcher, vType);
                }
            }

            return matchVirtualWorkItemFetcher;
        }

        /// <summary>
        /// Populate virtual work item
        /// </summary>
        /// <param name="virtualWorkItems">List of VirtualWorkItem</param>
        /// <param name="testPoints">List of test plans</param>
        /// <param name="virtualData">VirtualDataCache - stores the existing WorkItemCollections</param>
        /// <param name="random">Random object instance to generate random UID for time being</param>
        /// <returns>List of VirtualWorkItem</returns>
        private List<VirtualWorkItem> PopulateVirtualWorkItems(List<VirtualWorkItem> virtualWorkItems, List<TestPoint> testPoints, VirtualDataCache virtualData, Random random)
        {
            try
            {
                List<TestCaseMetaInfo> testCaseMetaInfos = new List<TestCaseMetaInfo>();
                List<int> testCaseIdsGlobal = new List<int>();
                List<TestPointMetaInfo> processedTestPointMetaInfos = new List<TestPointMetaInfo>();
                // This is null when Fetch did not load test case work items. ExtractAndUpdate then
                // leaves the work item lookup out and still builds the point items.
                List<WorkItem> testCaseWIs = (List<WorkItem>)virtualData.TestCaseWorkItems;
                // The suite ancestor is looked up once and passed down, so that ExtractAndUpdate
                // can build the combined "Config Name" values only when that ancestor's definition
                // requests them.
                IVirtualWorkItemFetcher vtestPointFetcher = this.CheckParentHasType(this.ParentFetcher, torneTo.Web.Common.VType.Suite);
                bool configFilterApplicable = false;
                // This repeats the configuration comparison from Fetch, because ExtractAndUpdate
                // needs the result while it selects points, before Fetch reaches its own check.
                // Whichever runs first fills the cache, so the project configurations are queried
                // only once.
                if (virtualData.ProjectTestConfigurationIds == null)
                {
                    List<TestConfigModel> testConfigModels = _wiProject.GetTestConfigurationModels();
                    List<int> ids = testConfigModels.Select(x => x.Id).ToList();
                    virtualData.ProjectTestConfigurationIds = ids.OrderBy(x => x).ToList();
                }
                if (definition.TestConfigs != null && definition.TestConfigs.Count > 0 && virtualData.ProjectTestConfigurationIds.Count > 0)
                {
                    definition.TestConfigs = definition.TestConfigs.OrderBy(x => x).ToList();
                    bool isConfigMatch = virtualData.ProjectTestConfigurationIds.SequenceEqual(definition.TestConfigs);
                    if (isConfigMatch == false)
                    {
                        configFilterApplicable = true;
                    }
                }

                foreach (VirtualWorkItem virtualWorkItem in virtualWorkItems)
                {
                    // Each item has its own try block, so an item that throws is logged and
                    // skipped while the remaining items are still processed.
                    try
                    {
                        // planId stays empty for non-plan items, which lets ExtractAndUpdate
                        // accept points from any plan for them.
                        string planId = string.Empty;
                        TestCaseMetaInfo testCaseMetaInfo = new TestCaseMetaInfo();
                        if (virtualWorkItem.VType == "Test Plan")
                        {
                            planId = virtualWorkItem.Id;
                            // A plan without links contributes no meta info at all, so its suites
                            // get no points.
                            if (virtualWorkItem.Links != null && virtualWorkItem.Links.Count > 0)
                            {
                                foreach (VirtualWorkItem childVirtualWorkItem in virtualWorkItem.Links)
                                {
                                    // Each link of a plan is processed as a suite restricted to
                                    // that plan. The ids and point infos it returns are gathered
                                    // for the cache.
                                    testCaseMetaInfo = this.ExtractAndUpdate(planId, childVirtualWorkItem, testPoints, random, testCaseWIs, vtestPointFetcher, configFilterApplicable);
                                    testCaseIdsGlobal.AddRange(testCaseMetaInfo.TestCaseIds);
                                    processedTestPointMetaInfos.AddRange(testCaseMetaInfo.TestPointMetaInfos);
                                    testCaseMetaInfos.Add(testCaseMetaInfo);
                                }
                            }
                        }
                        else
                        {
                            // A top-level suite and the three requirement-type items are processed
                            // directly. Items of any other VType get no points and no count
                            // properties.
                            if (virtualWorkItem.VType == "Test Suite" ||
                                virtualWorkItem.VType == "Requirement" ||
                                virtualWorkItem.VType == "User Story" ||
                                virtualWorkItem.VType == "Product Backlog Item")
                            {
                                testCaseMetaInfo = this.ExtractAndUpdate(planId, virtualWorkItem, testPoints, random, testCaseWIs, vtestPointFetcher, configFilterApplicable);
                                testCaseIdsGlobal.AddRange(testCaseMetaInfo.TestCaseIds);
                                processedTestPointMetaInfos.AddRange(testCaseMetaInfo.TestPointMetaInfos);
                                testCaseMetaInfos.Add(testCaseMetaInfo);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }

                // Duplicates are removed. Example: two suites that both hold case 42 contribute 42
                // only once.
                testCaseIdsGlobal = testCaseIdsGlobal.Distinct().ToList();
                // The cache is written only while empty, so a later call with different items does
                // not replace what the first call stored.
                if (virtualData.AllTestCaseIds == null)
                {
                    virtualData.AllTestCaseIds = testCaseIdsGlobal;
                }

                if (virtualData.TestCaseMetaInfos == null)
                {
                    virtualData.TestCaseMetaInfos = testCaseMetaInfos;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return virtualWorkItems;
        }

        /// <summary>
        /// Links the matching test points to the suite or requirement and adds the outcome counts
        /// </summary>
        /// <param name="planId">Test plan id, empty when not under a plan</param>
        /// <param name="virtualWorkItem">Suite or requirement virtual work item</param>
        /// <param name="testPoints">List of test points</param>
        /// <param name="random">Random instance</param>
        /// <param name="testCaseWIs">Test case work items already fetched</param>
        /// <param name="tcFetcher">Suite fetcher in the parent chain</param>
        /// <param name="applyConfigFilter">Whether the test configuration filter applies</param>
        /// <returns>TestCaseMetaInfo of the processed suite</returns>
        private TestCaseMetaInfo ExtractAndUpdate(string planId, VirtualWorkItem virtualWorkItem, List<TestPoint> testPoints, Random random, List<WorkItem> testCaseWIs, IVirtualWorkItemFetcher tcFetcher, bool applyConfigFilter)
        {
            TestCaseMetaInfo testCaseMetaInfo = new TestCaseMetaInfo();
            try
            {
                List<TestPointMetaInfo> testPointMetaInfos = new List<TestPointMetaInfo>();
                List<int> testCaseIds = new List<int>();
                // Requirement-type items are matched through SubstituteId, the suite id they stand
                // for, because their own Id is not the id of a suite.
                string id = virtualWorkItem.Id;
                if (virtualWorkItem.VType == "Requirement" || virtualWorkItem.VType == "Product Backlog Item" || virtualWorkItem.VType == "User Story")
                {
                    id = virtualWorkItem.SubstituteId;
                }

                int totalCount = 0;
                int passedCount = 0;
                int failedCount = 0;
                int blockedCount = 0;
                int activeCount = 0;
                int notApplicableCount = 0;
                // Each entry pairs a test case id (as a string) with a comma-separated list of the
                // configuration names of its points in this suite.
                List<Tuple<string, string>> testCaseConfigNames = new List<Tuple<string, string>>();
                foreach (TestPoint testPoint in testPoints)
                {
                    try
                    {
                        if (testPoint.TestPlan != null)
                        {
                            // An empty planId accepts points from any plan. Otherwise the point's
                            // plan id must match as a string, for example "12" against "12".
                            if (string.IsNullOrEmpty(planId) || (string.IsNullOrEmpty(planId) == false && testPoint.TestPlan.Id.ToString() == planId))
                            {
                                if (testPoint.TestSuite != null)
                                {
                                    // The suite id is also compared as a string with the item's
                                    // Id, or with its SubstituteId for requirement-type items.
                                    if (testPoint.TestSuite.Id.ToString() == id)
                                    {
                                        // A point passes unless the filter applies and the point
                                        // has a configuration that is not in the definition's
                                        // TestConfigs. Points with no configuration always pass.
                                        // Example: with TestConfigs [1, 2], a point in
                                        // configuration 3 is left out of both the counts and the
                                        // links.
                                        bool isValidConfig = true;
                                        if (this.definition.TestConfigs != null && this.definition.TestConfigs.Count > 0 & applyConfigFilter == true)
                                        {
                                            if (testPoint.Configuration != null)
                                            {
                                                isValidConfig = false;
                                                foreach (int configId in this.definition.TestConfigs)
                                                {
                                                    if (configId == testPoint.Configuration.Id)
                                                    {
                                                        isValidConfig = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        WorkItem testCaseWI = null;
                                        if (testPoint.testCaseReference != null)
                                        {
                                            if (testCaseWIs != null)
                                            {
                                                // The test case work item is found by id in the
                                                // cached list. It stays null when the list was not
                                                // loaded or does not contain the case.
                                                testCaseWI = testCaseWIs.Find(x => x.Id == testPoint.testCaseReference.Id);
                                            }

                                            try
                                            {
                                                if (tcFetcher != null)
                                                {
                                                    // Configuration names are combined only when a suite
                                                    // ancestor's definition asks for "Config Name".
                                                    // Example: case 42 with points in configurations X
                                                    // and Y ends up as "X, Y". This happens before the
                                                    // config check, so points that fail the filter also
                                                    // add their names.
                                                    if (tcFetcher.Definition.VProperties.Contains("Config Name") == true)
                                                    {
                                                        if (testPoint.Configuration != null)
                                                        {
                                                            int index = testCaseConfigNames.FindIndex(x => x.Item1 == testPoint.testCaseReference.Id.ToString());
                                                            if (index > -1)
                                                            {
                                                                string names = testCaseConfigNames[index].Item2;
                                                                names = names + ", " + testPoint.Configuration.Name;
                                                                Tuple<string, string> item = new Tuple<string, string>(testPoint.testCaseReference.Id.ToString(), names);
                                                                testCaseConfigNames[index] = item;
                                                            }
                                                            else
                                                            {
                                                                Tuple<string, string> item = new Tuple<string, string>(testPoint.testCaseReference.Id.ToString(), testPoint.Configuration.Name);
                                                                testCaseConfigNames.Add(item);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                DebugLogger.LogError(ex);
                                            }
                                        }

                                        // A passing point raises the total even when it has no
                                        // results. The total can therefore be larger than the sum
                                        // of the five outcome counts. Example: three points, one
                                        // of them without results, give Total Test 3 while the
                                        // outcome counts add up to 2.
                                        if (isValidConfig == true)
                                        {
                                            totalCount++;
                                        }
                                        if (isValidConfig == true && testPoint.Results != null)
                                        {
                                            // The outcome enum is compared in lowercase.
                                            // "unspecified" is counted as Active, and any outcome
                                            // other than failed, unspecified, passed or blocked,
                                            // such as notapplicable, is counted under Not
                                            // Applicable.
                                            if(string.Compare(testPoint.Results.Outcome.ToString().ToLower(), "failed") == 0)
                                            {
                                                failedCount++;
                                            }
                                            else if (string.Compare(testPoint.Results.Outcome.ToString().ToLower(), CONST_UNSPECIFIED) == 0)
                                            {
                                                activeCount++;
                                            }                                            
                                            else if (string.Compare(testPoint.Results.Outcome.ToString().ToLower(), "passed") == 0)
                                            {
                                                passedCount++;
                                            }
                                            else if (string.Compare(testPoint.Results.Outcome.ToString().ToLower(), "blocked") == 0)
                                            {
                                                blockedCount++;
                                            }
                                            else
                                            {
                                                notApplicableCount++;
                                            }
                                        }

                                        if (isValidConfig == true)
                                        {
                                            // Only passing points become links. The Links list is
                                            // created on first use, so an item that matches no
                                            // point keeps a null Links.
                                            VirtualWorkItem vWorkItem = this.CreateVirtualWorkItem(random, testPoint, testCaseWI);
                                            if (virtualWorkItem.Links == null)
                                            {
                                                virtualWorkItem.Links = new List<VirtualWorkItem>();
                                            }

                                            // One meta info entry is written per point, holding a
                                            // single point id together with its plan and test
                                            // case. A case that has points in two configurations
                                            // therefore gets two entries.
                                            if (testPoint.testCaseReference != null)
                                            {
                                                testCaseIds.Add(testPoint.testCaseReference.Id);
                                                TestPointMetaInfo processedMetaInfo = new TestPointMetaInfo();
                                                processedMetaInfo.PointIds = new List<int>();
                                                processedMetaInfo.PlanId = testPoint.TestPlan.Id;
                                                processedMetaInfo.TestCaseId = testPoint.testCaseReference.Id;
                                                processedMetaInfo.PointIds.Add(testPoint.Id);
                                                testPointMetaInfos.Add(processedMetaInfo);
                                            }
                                            virtualWorkItem.Links.Add(vWorkItem);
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
                }
                List<Tuple<string, object, string>> propertyTuples = new List<Tuple<string, object, string>>();

                // The six count properties are appended to the item's existing VirtualProperties.
                // If the same item is processed twice, a second set of counts is added alongside
                // the first.
                propertyTuples.Add(new Tuple<string, object, string>("Total Test", totalCount, WIFieldType.PicklistInteger.ToString()));
                propertyTuples.Add(new Tuple<string, object, string>("Passed", passedCount, WIFieldType.PicklistInteger.ToString()));
                propertyTuples.Add(new Tuple<string, object, string>("Failed", failedCount, WIFieldType.PicklistInteger.ToString()));
                propertyTuples.Add(new Tuple<string, object, string>("Blocked", blockedCount, WIFieldType.PicklistInteger.ToString()));
                propertyTuples.Add(new Tuple<string, object, string>(CONST_ACTIVE_IN_CAMEL, activeCount, WIFieldType.PicklistInteger.ToString()));
                propertyTuples.Add(new Tuple<string, object, string>(CONST_NOT_APPLICABLE, notApplicableCount, WIFieldType.PicklistInteger.ToString()));
                List<VirtualProperty> vWorkItemProperties = this.populateProperties(propertyTuples);
                virtualWorkItem.VirtualProperties.AddRange(vWorkItemProperties);

                try
                {
                    if (testCaseConfigNames.Count > 0)
                    {
                        // Config Name is attached only to links whose VType is "Test Case",
                        // matched by Id against the combined entries. If such a link has no entry,
                        // the lookup throws and the catch logs it, so the remaining test case
                        // links do not get the property.
                        List<VirtualWorkItem> testcaseVWis = virtualWorkItem.Links.FindAll(x => x.VType == "Test Case");
                        foreach (VirtualWorkItem testCase in testcaseVWis)
                        {
                            string configName = testCaseConfigNames.Find(x => x.Item1 == testCase.Id).Item2;
                            VirtualProperty configVirtualProperty = new VirtualProperty();
                            configVirtualProperty.Name = "Config Name";
                            configVirtualProperty.ReferenceName = "Config Name";
                            configVirtualProperty.Value = configName;
                            configVirtualProperty.FieldType = WIFieldType.String.ToString();
                            testCase.VirtualProperties.Add(configVirtualProperty);
                        }
                    }
                }
                catch(Exception ex)
                {
                    DebugLogger.LogError(ex);
                }

                // A null or empty planId is stored as 0. Otherwise the plan id must be numeric for
                // Convert.ToInt32 to succeed.
                if (planId == null)
                {
                    testCaseMetaInfo.PlanId = 0;
                }
                else if (string.IsNullOrEmpty(planId))
                {
                    testCaseMetaInfo.PlanId = 0;
                }
                else
                {
                    testCaseMetaInfo.PlanId = Convert.ToInt32(planId);
                }
                // SuiteId comes from the item's own Id, even for requirement-type items that were
                // matched through SubstituteId above.
                testCaseMetaInfo.SuiteId = Convert.ToInt32(virtualWorkItem.Id);
                testCaseMetaInfo.TestCaseIds = testCaseIds;
                testCaseMetaInfo.TestPointMetaInfos = testPointMetaInfos;
            }
            catch (Exception ex)
            {
                // When an exception is caught, the returned meta info can still have null
                // TestCaseIds. The caller's AddRange then throws, and the caller's per-item catch
                // logs that.
                DebugLogger.LogError(ex);
            }
            return testCaseMetaInfo;
        }

        /// <summary>
        /// Links the matching test web api test points to the suite
        /// </summary>
        /// <param name="planId">Test plan id, empty when not under a plan</param>
        /// <param name="virtualWorkItem">Suite virtual work item</param>
        /// <param name="testPoints">List of test points</param>
        /// <param name="workItems">Test case work items</param>
        /// <param name="random">Random instance</param>
        /// <returns>The updated suite virtual work item</returns>
        private VirtualWorkItem ExtractAndUpdateForTestWebApi(string planId, VirtualWorkItem virtualWorkItem, List<Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint> testPoints, List<WorkItem> workItems, Random random)
        {
            try
            {
                // This version has no SubstituteId handling, no configuration filter and no count
                // properties. Every point of the matching plan and suite is simply linked.
                string id = virtualWorkItem.Id;
                foreach (Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint testPoint in testPoints)
                {
                    if (testPoint.TestPlan != null)
                    {
                        if (string.IsNullOrEmpty(planId) || (string.IsNullOrEmpty(planId) == false && testPoint.TestPlan.Id.ToString() == planId))
                        {
                            if (testPoint.Suite != null)
                            {
                                // The work item is reset for every point, so a point without a
                                // test case never inherits the work item that the previous point
                                // found.
                                WorkItem workItem = null;
                                if (testPoint.Suite.Id.ToString() == id)
                                {
                                    if (testPoint.TestCase != null && testPoint.TestCase.Id != null)
                                    {
                                        int tcId = Convert.ToInt32(testPoint.TestCase.Id);
                                        // The work item list is always non-null here, because the
                                        // caller initialises it. It may be empty, in which case
                                        // Find returns null and the title falls back to an empty
                                        // string.
                                        workItem = workItems.Find(x => x.Id == tcId);
                                    }
                                    VirtualWorkItem vWorkItem = this.CreateVirtualWorkItemForTestWebApi(random, testPoint, workItem);
                                    if (virtualWorkItem.Links == null)
                                    {
                                        virtualWorkItem.Links = new List<VirtualWorkItem>();
                                    }
                                    virtualWorkItem.Links.Add(vWorkItem);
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
            return virtualWorkItem;
        }

        /// <summary>
        /// Create VirtualWorkItem
        /// </summary>
        /// <param name="random">Random instance</param>
        /// <param name="testPoint">Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestPoint instance</param>
        /// <param name="workItem">WorkItem instance</param>
        /// <param name="wiType">string virtual type</param>
        /// <returns>VirtualWorkItem instance</returns>
        public VirtualWorkItem CreateVirtualWorkItem(Random random, TestPoint testPoint, WorkItem workItem, string wiType = "")
        {
            VirtualWorkItem vWorkItem = new VirtualWorkItem();
            try
            {
                if (random != null)
                {
                    // The Uid is the text of a random non-negative int, and its uniqueness is not
                    // checked. A null Random leaves the Uid unset.
                    vWorkItem.Uid = random.Next().ToString();
                }

                string title = string.Empty;
                if (testPoint.testCaseReference != null)
                {
                    if (testPoint.testCaseReference.Name != null)
                    {
                        title = testPoint.testCaseReference.Name;
                    }
                }
                // The point item's Id is the server's point id, and its title is the name of the
                // referenced test case, or an empty string.
                vWorkItem.Id = testPoint.Id.ToString();
                vWorkItem.Title = title;

                if (string.IsNullOrEmpty(wiType))
                {
                    vWorkItem.VType = "Test Point";
                }
                else
                {
                    vWorkItem.VType = wiType;
                }

                vWorkItem.VType = "Test Point";
                vWorkItem.State = "Open";
                List<Tuple<string, object, string>> propertyTuples = new List<Tuple<string, object, string>>();
                propertyTuples.Add(new Tuple<string, object, string>("System.Id", vWorkItem.Id.ToString(), WIFieldType.String.ToString()));
                propertyTuples.Add(new Tuple<string, object, string>("System.Title", vWorkItem.Title, WIFieldType.String.ToString()));
                // System.WorkItemType carries wiType when one is given, and the item's VType
                // otherwise.
                if (string.IsNullOrEmpty(wiType))
                {
                    propertyTuples.Add(new Tuple<string, object, string>("System.WorkItemType", vWorkItem.VType, WIFieldType.String.ToString()));
                }
                else
                {
                    propertyTuples.Add(new Tuple<string, object, string>("System.WorkItemType", wiType, WIFieldType.String.ToString()));
                }

                // The outcome stays an empty string when the point has no results. "notapplicable"
                // becomes "Not Applicable", "unspecified" becomes "Active", and any other outcome
                // keeps its enum text, for example "Passed".
                string valueOutcome = string.Empty;
                if (testPoint.Results != null)
                {
                    valueOutcome = testPoint.Results.Outcome.ToString();
                    if (string.Compare(valueOutcome.ToLower(), CONST_NOTAPPLICABLE) == 0)
                    {
                        valueOutcome = CONST_NOT_APPLICABLE;
                    }
                    else if (string.Compare(valueOutcome.ToLower(), CONST_UNSPECIFIED) == 0)
                    {
                        valueOutcome = CONST_ACTIVE_IN_CAMEL;
                    }
                }
                propertyTuples.Add(new Tuple<string, object, string>("Outcome", valueOutcome, WIFieldType.String.ToString()));

                propertyTuples.Add(new Tuple<string, object, string>("Is Automated", testPoint.IsAutomated.ToString(), WIFieldType.Boolean.ToString()));
                string testerName = string.Empty;
                if (testPoint.Tester == null)
                {
                    DebugLogger.LogDebug("testPoint.Tester == null");
                }
                else
                {
                    TfsUserInfo tfsUserInfo = null;
                    // The tester is resolved into a display name through the project. If the
                    // lookup returns false, the Tester property stays an empty string.
                    if (testPoint.Tester != null && _wiProject.GetTfsUserByWIFieldProperty(testPoint.Tester, out tfsUserInfo) == true)
                    {
                        testerName = tfsUserInfo.DisplayName;
                    }
                }
                propertyTuples.Add(new Tuple<string, object, string>("Tester", testerName, WIFieldType.String.ToString()));

                string lastUpdatedByName = string.Empty;
                if (testPoint.LastUpdatedBy == null)
                {
                    DebugLogger.LogDebug("testPoint.LastUpdatedBy == null");
                }
                else
                {
                    TfsUserInfo tfsUserInfo = null;
                    if (testPoint.LastUpdatedBy != null && _wiProject.GetTfsUserByWIFieldProperty(testPoint.LastUpdatedBy, out tfsUserInfo) == true)
                    {
                        lastUpdatedByName = tfsUserInfo.DisplayName;
                    }
                }
                propertyTuples.Add(new Tuple<string, object, string>("Last Updated By", lastUpdatedByName, WIFieldType.String.ToString()));

                string configName = string.Empty;
                if (testPoint.Configuration != null)
                {
                    configName = testPoint.Configuration.Name;
                }
                propertyTuples.Add(new Tuple<string, object, string>("Config Name", configName, WIFieldType.String.ToString()));
                // Is Active and Last Updated Date are stored as their raw values, whereas most of
                // the other properties are stored as strings.
                propertyTuples.Add(new Tuple<string, object, string>("Is Active", testPoint.IsActive, WIFieldType.Boolean.ToString()));
                propertyTuples.Add(new Tuple<string, object, string>("Last Updated Date", testPoint.LastUpdatedDate, WIFieldType.DateTime.ToString()));

                // A value of "-1" marks a missing suite, test case or plan, and the name
                // properties stay empty in those cases.
                string suiteId = "-1";
                string suiteName = string.Empty;
                if (testPoint.TestSuite != null)
                {
                    suiteId = testPoint.TestSuite.Id.ToString();
                    if (string.IsNullOrEmpty(testPoint.TestSuite.Name) == false)
                    {
                        suiteName = testPoint.TestSuite.Name;
                    }
                }
                propertyTuples.Add(new Tuple<string, object, string>("Suite Id", suiteId, WIFieldType.String.ToString()));
                propertyTuples.Add(new Tuple<string, object, string>("Test Suite", suiteName, WIFieldType.String.ToString()));

                string testcaseId = "-1";
                if (testPoint.testCaseReference != null)
                {
                    testcaseId = testPoint.testCaseReference.Id.ToString();
                }
                propertyTuples.Add(new Tuple<string, object, string>("Test Case Id", testcaseId, WIFieldType.String.ToString()));

                string planId = "-1";
                string planName = string.Empty;
                if (testPoint.TestPlan != null)
                {
                    planId = testPoint.TestPlan.Id.ToString();
                    if (string.IsNullOrEmpty(testPoint.TestPlan.Name) == false)
                    {
                        planName = testPoint.TestPlan.Name;
                    }
                }
                propertyTuples.Add(new Tuple<string, object, string>("Plan Id", planId, WIFieldType.String.ToString()));
                propertyTuples.Add(new Tuple<string, object, string>("Test Plan", planName, WIFieldType.String.ToString()));

                string buildNumber = string.Empty;
                if (testPoint.Results != null && testPoint.Results.LastRunBuildNumber != null)
                {
                    buildNumber = testPoint.Results.LastRunBuildNumber;
                }
                // The build number is text that can be empty, although the property is labelled as
                // a picklist integer.
                propertyTuples.Add(new Tuple<string, object, string>("Build Number", buildNumber, WIFieldType.PicklistInteger.ToString()));

                string lastStepRunComment = string.Empty;
                // Comments are present only when Fetch loaded them for a fetcher that has no
                // children. A comment is matched on both the point id and the test case id as
                // strings, so a point without a test case ("-1") only matches an info entry that
                // also holds "-1".
                if (this.LastStepRunCommentInfos != null)
                {
                    LastStepRunCommentInfo info = this.LastStepRunCommentInfos.Find(x => x.PointId == testPoint.Id.ToString() && x.TestCaseId == testcaseId);
                    if (info == null)
                    {
                        DebugLogger.LogDebug("info == null");
                    }
                    else
                    {
                        lastStepRunComment = info.LastComment;
                    }
                }
                propertyTuples.Add(new Tuple<string, object, string>("Last Step Run Comment", lastStepRunComment, WIFieldType.String.ToString()));
                // This assignment replaces any earlier property list on the new item. The
                // requested work item fields below are appended to it afterwards.
                vWorkItem.VirtualProperties = this.populateProperties(propertyTuples);

                // Only the fields that the definition requested are copied, and only when a test
                // case work item was found for the point.
                List<string> exceptionalFields = new List<string>();
                if (definition.VProperties.Contains("Last Step Expected Result") == true)
                {
                    exceptionalFields.Add("Last Step Expected Result");
                }

                if (definition.VProperties.Contains("Microsoft.VSTS.Common.ResolvedBy") == true)
                {
                    exceptionalFields.Add("Microsoft.VSTS.Common.ResolvedBy");
                }

                if (definition.VProperties.Contains("Microsoft.VSTS.Common.ResolvedDate") == true)
                {
                    exceptionalFields.Add("Microsoft.VSTS.Common.ResolvedDate");
                }

                if (definition.VProperties.Contains("Microsoft.VSTS.TCM.Steps") == true)
                {
                    exceptionalFields.Add("Microsoft.VSTS.TCM.Steps");
                }

                if (workItem != null)
                {
                    foreach (string exceptionalField in exceptionalFields)
                    {
                        VirtualProperty virProp = new VirtualProperty();
                        try
                        {
                            // The last expected result is derived by parsing the steps XML through
                            // the project and taking the final step. Example: with three steps,
                            // the value is the one at index 2. The property is added even when its
                            // value is empty.
                            if (exceptionalField == "Last Step Expected Result")
                            {
                                string testSteps = string.Empty;
                                if (workItem.Fields.Contains("Microsoft.VSTS.TCM.Steps") == true)
                                {
                                    string stepsXml = workItem.Fields["Microsoft.VSTS.TCM.Steps"].Value.ToString();
                                    if (string.IsNullOrEmpty(stepsXml) == false)
                                    {
                                        TestCaseDetailedInfo testCaseStepsInfo = _wiProject.GetTestCaseStepsFromTestProjectWebAPI(stepsXml);
                                        if (testCaseStepsInfo == null)
                                        {
                                            DebugLogger.LogDebug("testCaseStepsInfo == null");
                                        }
                                        else if (testCaseStepsInfo.Steps == null)
                                        {
                                            DebugLogger.LogDebug("testCaseStepsInfo.Steps == null");
                                        }
                                        else
                                        {
                                            if (testCaseStepsInfo.Steps.Count == 0)
                                            {
                                                DebugLogger.LogDebug("testCaseStepsInfo.Steps.Count == 0");
                                            }
                                            else
                                            {
                                                testSteps = testCaseStepsInfo.Steps[testCaseStepsInfo.Steps.Count - 1].ExpectedResultInnerHtml;
                                            }
                                        }
                                    }
                                }

                                virProp.Name = "Last Step Expected Result";
                                virProp.Value = testSteps;
                                virProp.ReferenceName = "Last Step Expected Result";
                                virProp.IsHtml = true;
                                virProp.FieldType = WIFieldType.PlainText.ToString();
                                vWorkItem.VirtualProperties.Add(virProp);
                            }
                            else if (workItem.Fields.Contains(exceptionalField) == true)
                            {
                                Field efield = workItem.Fields[exceptionalField];
                                virProp.Name = efield.Name;
                                virProp.Value = efield.Value.ToString();
                                virProp.ReferenceName = efield.ReferenceName;
                                virProp.IsHtml = efield.FieldDefinition.FieldType == Microsoft.TeamFoundation.WorkItemTracking.Client.FieldType.Html;
                                virProp.FieldType = efield.FieldDefinition.FieldType.ToString();
                                vWorkItem.VirtualProperties.Add(virProp);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError("Error at CreateVirtualWorkItem()");
                DebugLogger.LogError(ex);
            }

            return vWorkItem;
        }

        /// <summary>
        /// Create virtual work item for test web api
        /// </summary>
        /// <param name="random">Random instance</param>
        /// <param name="testPoint">Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint</param>
        /// <param name="workItem">WorkItem instance</param>
        /// <returns>VirtualWorkItem instance</returns>
        private VirtualWorkItem CreateVirtualWorkItemForTestWebApi(Random random, Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint testPoint, WorkItem workItem)
        {
            VirtualWorkItem vWorkItem = new VirtualWorkItem();
            try
            {
                if (random != null)
                {
                    vWorkItem.Uid = random.Next().ToString();
                }
                // The title prefers the test case name carried on the point and falls back to the
                // work item title. This is why only unnamed test cases were queried earlier.
                string title = string.Empty;
                if (testPoint.TestCase != null)
                {
                    if (testPoint.TestCase.Name == null)
                    {
                        if (workItem != null)
                        {
                            title = workItem.Title;
                        }
                    }
                    else
                    {
                        title = testPoint.TestCase.Name;
                    }
                }

                vWorkItem.Id = testPoint.Id.ToString();
                vWorkItem.Title = title;
                vWorkItem.State = "Open";
                vWorkItem.VType = "Test Point";
                List<Tuple<string, object, string>> propertyTuples = new List<Tuple<string, object, string>>();
                propertyTuples.Add(new Tuple<string, object, string>("System.Id", vWorkItem.Id.ToString(), WIFieldType.String.ToString()));
                propertyTuples.Add(new Tuple<string, object, string>("System.Title", vWorkItem.Title, WIFieldType.String.ToString()));
                propertyTuples.Add(new Tuple<string, object, string>("System.WorkItemType", vWorkItem.VType, WIFieldType.String.ToString()));
                string valueOutcome = string.Empty;
                // In this API the outcome is read directly from the point, and the same two
                // renamings to "Not Applicable" and "Active" are applied.
                valueOutcome = testPoint.Outcome.ToString();
                if (string.Compare(valueOutcome.ToLower(), CONST_NOTAPPLICABLE) == 0)
                {
                    valueOutcome = CONST_NOT_APPLICABLE;
                }
                else if (string.Compare(valueOutcome.ToLower(), CONST_UNSPECIFIED) == 0)
                {
                    valueOutcome = CONST_ACTIVE_IN_CAMEL;
                }
                propertyTuples.Add(new Tuple<string, object, string>("Outcome", valueOutcome, WIFieldType.String.ToString()));
                propertyTuples.Add(new Tuple<string, object, string>("System.WorkItemType", vWorkItem.VType, WIFieldType.String.ToString()));
                propertyTuples.Add(new Tuple<string, object, string>("Is Automated", testPoint.Automated, WIFieldType.Boolean.ToString()));

                // The Tester property is always an empty string for points from this API.
                string testerName = string.Empty;
                propertyTuples.Add(new Tuple<string, object, string>("Tester", testerName, WIFieldType.String.ToString()));

                string lastUpdatedByName = string.Empty;
                if (testPoint.LastUpdatedBy == null)
                {
                    DebugLogger.LogDebug("testPoint.LastUpdatedBy == null");
                }
                else
                {
                    TfsUserInfo tfsUserInfo = null;
                    if (testPoint.LastUpdatedBy != null && _wiProject.GetTfsUserByWIFieldProperty(testPoint.LastUpdatedBy, out tfsUserInfo) == true)
                    {
                        lastUpdatedByName = tfsUserInfo.DisplayName;
                    }
                }
                propertyTuples.Add(new Tuple<string, object, string>("Last Updated By", lastUpdatedByName, WIFieldType.String.ToString()));

                string configName = string.Empty;
                if (testPoint.Configuration != null)
                {
                    configName = testPoint.Configuration.Name;
                }
                propertyTuples.Add(new Tuple<string, object, string>("Config Name", configName, WIFieldType.String.ToString()));
                propertyTuples.Add(new Tuple<string, object, string>("Last Updated Date", testPoint.LastUpdatedDate, WIFieldType.DateTime.ToString()));

                // Only ids are copied for the suite, test case and plan. This API's point item has
                // no suite or plan name properties and no build number.
                string suiteId = "-1";
                if (testPoint.Suite != null)
                {
                    suiteId = testPoint.Suite.Id.ToString();
                }
                propertyTuples.Add(new Tuple<string, object, string>("Suite Id", suiteId, WIFieldType.String.ToString()));

                string testcaseId = "-1";
                if (testPoint.TestCase != null)
                {
                    testcaseId = testPoint.TestCase.Id.ToString();
                }
                propertyTuples.Add(new Tuple<string, object, string>("Test Case Id", testcaseId, WIFieldType.String.ToString()));

                string planId = "-1";
                if (testPoint.TestPlan != null)
                {
                    planId = testPoint.TestPlan.Id.ToString();
                }
                propertyTuples.Add(new Tuple<string, object, string>("Plan Id", planId, WIFieldType.String.ToString()));

                vWorkItem.VirtualProperties = this.populateProperties(propertyTuples);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError("Error at CreateVirtualWorkItem()");
                DebugLogger.LogError(ex);
            }

            return vWorkItem;
        }

        /// <summary>
        /// Stores the key, value, field type tuple list 
        /// </summary>
        /// <param name="tuples">List of Tuple of string, object and string whereas &lt;key, value, fieldType</param>
        /// <returns>List of VirtualProperty</returns>
        private List<VirtualProperty> populateProperties(List<Tuple<string, object, string>> tuples)
        {
            // Each tuple becomes one property, in list order. Item1 is used as both Name and
            // ReferenceName, Item2 is the value and Item3 is the field type name.
            List<VirtualProperty> properties = new List<VirtualProperty>();
            foreach (Tuple<string, object, string> tuple in tuples)
            {
                VirtualProperty vProp = new VirtualProperty();
                vProp.Name = tuple.Item1;
                vProp.ReferenceName = tuple.Item1;
                vProp.Value = tuple.Item2;
                vProp.FieldType = tuple.Item3;
                properties.Add(vProp);
            }
            return properties;
        }

        /// <summary>
        /// Gets or sets VirtualWorkItemDefinition instance
        /// </summary>
        public VirtualWorkItemDefinition Definition { get => definition; set => definition = value; }

        /// <summary>
        /// Gets or sets List of VirtualWorkItemDefinition instance
        /// </summary>
        public List<VirtualWorkItemDefinition> ChildrenDefinition { get => _children; set => _children = value; }

        /// <summary>
        /// Gets or sets Child data
        /// </summary>
        public object ChildData { get; set; }

        /// <summary>
        /// Gets or sets Parent data
        /// </summary>
        public object ParentData { get; set; }

        /// <summary>
        /// Gets or sets IVirtualWorkItemFetcher instance
        /// </summary>
        public IVirtualWorkItemFetcher ParentFetcher { get; set; }

        /// <summary>
        /// Gets or sets list of IVirtualWorkItemFetcher instance
        /// </summary>
        public List<IVirtualWorkItemFetcher> Children { get; set; }

        /// <summary>
        /// Gets or sets List of LastStepRunCommentInfo
        /// </summary>
        public List<LastStepRunCommentInfo> LastStepRunCommentInfos { get; set; }
    }
}
