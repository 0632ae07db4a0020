/*
 * Builds requirement work items from the test suites of a project's test plans, and gives back
 * (plan id, suite id) pairs for the fetchers below. Fetch gets plan ids from a WIQL query over the
 * project's Test Plans or from parent items. It then reads suites through the planning client, and
 * falls back to the test management client when an inner exception message contains "api resource
 * location". One of four builders turns the suites into items: new top-level items, or links added
 * under parent items. Each builder runs one requirement query, narrowed by optional area and
 * iteration filters, and builds items with CreateVirtualWorkItem and PopulateProperties. The
 * builders set ChildData and, on first use, the shared VirtualDataCache. Errors are logged and
 * swallowed at most steps, so callers get partial or empty lists rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using torneTo.Web.Common;
using Integration.TFS.Utility;
using Torrarix.TfsClients.Api;
using Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi;
using Integration.TFS.TFS2017.Implementation;
using PlanTestSuite = Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite;
using WebApiTestSuite = Microsoft.TeamFoundation.TestManagement.WebApi.TestSuite;
using WorkItem = Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem;
using Field = Microsoft.TeamFoundation.WorkItemTracking.Client.Field;

namespace Integration.TFS.TFS2017.Classes
{
    /// <summary>
    /// Builds requirement items from the requirement-based test suites of the project's test plans.
    /// It records each item's suite id, and exposes (plan id, suite id) pairs as ChildData for the
    /// fetchers below it.
    /// </summary>
    internal class VRequirementFetcher : IVirtualWorkItemFetcher
    {

        /// <summary>
        /// The definition shared with the caller. This class reads its Ids, VType, AreaPath,
        /// IterationPath and operators. It also writes to it: VProperties gains
        /// System.IterationPath and System.AreaPath the first time items are built.
        /// </summary>
        private VirtualWorkItemDefinition definition;
        private WIProject _wiProject;

        /// <summary>
        /// Child definitions handed in by the constructor and exposed through ChildrenDefinition.
        /// </summary>
        private List<VirtualWorkItemDefinition> _children;

        /// <summary>
        /// This is query to be run on the plans(Test Plans)
        /// </summary>
        const string planQuery = "SELECT [System.Id],[System.WorkItemType],[System.Title],[System.AssignedTo],[System.State],[System.Tags] FROM workitems WHERE [System.TeamProject] = '@project' AND [System.WorkItemType] = 'Test Plan' AND [System.State] <> ''";

        const string reqQuery = "SELECT [System.Id],[System.WorkItemType],[System.Title],[System.AssignedTo],[System.State],[System.Tags] FROM workitems WHERE [System.State] <> '' AND [System.Id] in (@Ids)";




        /// <summary>
        /// The references are stored as they are, so the changes this class makes to
        /// definition.VProperties are seen by anything else that holds the same definition.
        /// </summary>
        public VRequirementFetcher(VirtualWorkItemDefinition definition, WIProject wiProject, List<VirtualWorkItemDefinition> children)
        {
            this.definition = definition;
            _wiProject = wiProject;
            _children = children;
        }

        /// <summary>
        /// Returns the requirement items for the plans given by parentData, or for all plans in the
        /// project. Exceptions are logged and swallowed, and whatever was built so far is returned.
        /// </summary>
        public List<VirtualWorkItem> Fetch(VirtualDataCache virtualData, IVirtualWorkItemFetcher parentFetcher, List<IVirtualWorkItemFetcher> childernFetcher, object parentData, object childData, Random random, DateTimePatternInfo dateTimePatternInfo)
        {
            // The start and end markers sit outside the try block, so both are logged even when
            // the fetch fails.
            DebugLogger.LogStart("VRequirementFetcher", "Fetch");
            List<VirtualWorkItem> virtualRequirements = new List<VirtualWorkItem>();
            // Despite its name, this holds DateTime ticks (100-nanosecond units), not
            // milliseconds.
            long elapsedMilliseconds = DateTime.Now.Ticks;
            try
            {
                // A null parentFetcher leaves any ParentFetcher set by an earlier call in place,
                // and that older value still drives the cache check further down.
                if (parentFetcher != null)
                {
                    this.ParentFetcher = parentFetcher;
                }

                // Work is done only when no child data is given. Otherwise an empty list is
                // returned.
                if (childData == null)
                {
                    // An empty parentVirtualItems later selects the builders that make new
                    // top-level items rather than linking under parents.
                    List<int> planIds = new List<int>();
                    List<VirtualWorkItem> parentVirtualItems = new List<VirtualWorkItem>();

                    // With no parent data, the plan ids come from a WIQL query over every Test
                    // Plan in the project. Otherwise they come from the ids of the parent items.
                    if (parentData == null)
                    {
                        //The Data is fetched for the first time
                        string query = planQuery.Replace("@project", EscapeWiql(_wiProject.Name));
                        // Each returned row is a Test Plan whose Id becomes a plan id.
                        List<IWorkItem> planItems = _wiProject.RunFlatQuery(query);
                        // A null query result leaves planIds empty, and the suites are then
                        // requested for no plans.
                        if (planItems == null)
                        {
                            DebugLogger.LogDebug("planItems == null");
                        }
                        else
                        {
                            // Each Id goes through Convert.ToInt32. A value that cannot convert
                            // throws, and the outer catch then returns an empty list.
                            planIds = (from IWorkItem x in planItems select Convert.ToInt32(x.Id)).ToList();
                        }
                    }
                    else
                    {
                        // parentData must be a List<VirtualWorkItem>. With any other type the
                        // as-cast gives null, the next line throws, and the outer catch leaves the
                        // result empty. The parent items are the caller's own objects, so the
                        // links added later appear on them directly.
                        parentVirtualItems = parentData as List<VirtualWorkItem>;
                        planIds = (from VirtualWorkItem x in parentVirtualItems select Convert.ToInt32(x.Id)).ToList();
                    }

                    // Starting at Failed means the server read below runs unless a cached result
                    // replaces this value.
                    OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);

                    if (ParentFetcher != null)
                    {
                        // The cached suite result is reused only when the parent fetcher is a
                        // Requirement fetcher. Otherwise the suites are read fresh for these plan
                        // ids.
                        if (ParentFetcher.Definition.VType == VType.Requirement
                            && virtualData.TestSuites != null)
                        {
                            operationResult = virtualData.TestSuites;
                        }
                    }

                    // Suites are fetched from the server only when no cached result was taken
                    // above. A cached failed result also leads to a new fetch.
                    if (operationResult.OperationStatus == OperationStatusTypes.Failed)
                    {
                        // Reads suites through the planning client for all plan ids in one call.
                        // On success, Tag holds a List of the planning TestSuite type, which both
                        // builders below cast it to.
                        operationResult = _wiProject.GetSuitesByPlanId(planIds);
                    }
                    // Only Success and Failed are handled. Any other status skips both branches,
                    // and parentVirtualItems is returned as it stands.
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // Results from the newer planning client are linked under the parent
                        // items when they exist. Without them the suites become the top-level
                        // requirement items.
                        if (parentVirtualItems.Count > 0)
                        {
                            // Returns the same parent list, with requirement items now added to
                            // the Links of matching Test Plan and Test Suite parents.
                            parentVirtualItems = ExtractAndUpdateDataWithRespectToPlanClient(parentVirtualItems, operationResult.Tag, random, virtualData);
                        }
                        else
                        {
                            // Builds a new list with one requirement item for each suite whose
                            // requirement passed the requirement query.
                            parentVirtualItems = PopulateSuiteVirtualWorkItems(operationResult.Tag, random, virtualData);
                        }

                        // Stored after the builders run, so a later Fetch under a Requirement
                        // parent reuses this result instead of calling the server again.
                        virtualData.TestSuites = operationResult;
                    }
                    else if (operationResult.OperationStatus == OperationStatusTypes.Failed)
                    {
                        // The fallback is tried only when the exception's inner message, or else
                        // the next inner message, contains "api resource location" in lower case.
                        // Each else-if stops at the first missing piece, so a null exception, a
                        // null inner exception or an empty message only logs and leaves the result
                        // unchanged.
                        if (operationResult.ExceptionObject == null)
                        {
                            DebugLogger.LogDebug("operationResult.ExceptionObject == null");
                        }
                        else if (operationResult.ExceptionObject.InnerException == null)
                        {
                            DebugLogger.LogDebug("operationResult.ExceptionObject.InnerException == null");
                        }
                        else if (string.IsNullOrEmpty(operationResult.ExceptionObject.InnerException.Message))
                        {
                            DebugLogger.LogDebug("string.IsNullOrEmpty(operationResult.ExceptionObject.InnerException.Message)");
                        }
                        else if (operationResult.ExceptionObject.InnerException.Message.ToLower().Contains("api resource location"))
                        {
                            // Retries the same plan ids through the test management client. Its
                            // Tag is a List of the WebApi TestSuite type, whose suite type is a
                            // string.
                            OperationResult operationResult1 = _wiProject.GetSuitesByPlanIdByTestManagementClient(planIds);
                            // If the retry also fails, nothing more is tried and
                            // parentVirtualItems stays as it was.
                            if (operationResult1.OperationStatus == OperationStatusTypes.Success)
                            {
                                // With no parent items, the older client's suites become the
                                // top-level requirement items. Otherwise they are linked under the
                                // parent plans.
                                if (parentVirtualItems.Count == 0)
                                {
                                    parentVirtualItems = PopulateSuiteVirtualWorkItemsForBackWardCompatibility(operationResult1.Tag, random, virtualData);
                                }
                                else
                                {
                                    parentVirtualItems = ExtractAndUpdateData(parentVirtualItems, operationResult1.Tag, random, virtualData);
                                }
                                // The fallback result is stored under TestSuitesWithTestClient,
                                // not TestSuites. The cache check above reads only TestSuites, so
                                // a later Requirement child fetch goes to the server again.
                                virtualData.TestSuitesWithTestClient = operationResult1;
                            }

                        }

                        else if (operationResult.ExceptionObject.InnerException.InnerException == null)
                        {
                            DebugLogger.LogDebug("operationResult.ExceptionObject.InnerException == null");
                        }
                        else if (string.IsNullOrEmpty(operationResult.ExceptionObject.InnerException.InnerException.Message))
                        {
                            DebugLogger.LogDebug("string.IsNullOrEmpty(operationResult.ExceptionObject.InnerException.Message)");
                        }
                        else if (operationResult.ExceptionObject.InnerException.InnerException.Message.ToLower().Contains("api resource location"))
                        {
                            // Same fallback as above, triggered by the deeper message.
                            OperationResult operationResult1 = _wiProject.GetSuitesByPlanIdByTestManagementClient(planIds);
                            if (operationResult1.OperationStatus == OperationStatusTypes.Success)
                            {
                                if (parentVirtualItems.Count == 0)
                                {
                                    parentVirtualItems = PopulateSuiteVirtualWorkItemsForBackWardCompatibility(operationResult1.Tag, random, virtualData);
                                }
                                else
                                {
                                    parentVirtualItems = ExtractAndUpdateData(parentVirtualItems, operationResult1.Tag, random, virtualData);
                                }
                                virtualData.TestSuitesWithTestClient = operationResult1;
                            }

                        }
                    }

                    // On every path, the current parentVirtualItems becomes the result: new
                    // top-level items, the parent items with their links, or the input as it was
                    // when no suite read succeeded.
                    virtualRequirements = parentVirtualItems;

                }
            }
            catch (Exception ex)
            {
                // The result is assigned only at the end of the try block, so an exception before
                // that point returns an empty list, even when parent items had already been given
                // links.
                DebugLogger.LogError(ex);
            }


            // The elapsed ticks are read as a DateTime, so only the minute and second parts are
            // logged. For example, 90 seconds logs as 1 min and 30 secs.
            elapsedMilliseconds = DateTime.Now.Ticks - elapsedMilliseconds;
            DateTime d = new DateTime(elapsedMilliseconds);
            DebugLogger.LogInfo("Time taken to get my requests is: " + d.Minute + "mins and " + d.Second + "secs.");
            DebugLogger.LogEnd("VRequirementFetcher", "Fetch");
            // ChildData is not part of the return value. Callers read it separately, and this call
            // may or may not have changed it.
            return virtualRequirements;


        }


        #region Private methods

        /// <summary>
        /// Builds Test Case items for the given ids with the client object model's WorkItem and
        /// Field types. The raw work items are cached on the first call, and the built items on
        /// every call. Each item carries the definition's fields, extended with the iteration and
        /// area paths.
        /// </summary>
        private List<VirtualWorkItem> createVirtualItems(List<int> ids, VirtualDataCache virtualData)
        {
            List<VirtualWorkItem> planItems = new List<VirtualWorkItem>();

            long elapsedMilliseconds = DateTime.Now.Ticks;
            // Empty query text and an empty parameter dictionary are passed, so the id list alone
            // selects the work items.
            WorkItemCollection coll = _wiProject.RunFlatQueryWithIds(string.Empty, new Dictionary<string, string>(), ids);
            // Cast and ToList materialize the collection once, so the same list can be cached and
            // iterated.
            List<WorkItem> planWIList = coll.Cast<WorkItem>().ToList();

            // The first list of fetched work items is cached. Later calls leave it in place.
            if (virtualData.TestCaseWorkItems == null)
            {
                virtualData.TestCaseWorkItems = planWIList;
            }
            foreach (WorkItem workItem in planWIList)
            {
                VirtualWorkItem virtualItem = new VirtualWorkItem();
                List<VirtualProperty> virtualProperties = new List<VirtualProperty>();

                // These two fields are added to the shared definition on first use, so every later
                // item carries them as well.
                if (!definition.VProperties.Contains("System.IterationPath"))
                {
                    definition.VProperties.Add("System.IterationPath");
                }
                if (!definition.VProperties.Contains("System.AreaPath"))
                {
                    definition.VProperties.Add("System.AreaPath");
                }

                // The field names are read from the definition at this point, so they include the
                // two paths added just above.
                foreach (string propertyName in definition.VProperties)
                {
                    VirtualProperty prop = new VirtualProperty();
                    try
                    {
                        // Anything that throws while a field is read, such as a null Value
                        // reaching ToString, drops only that property, and the loop goes on to the
                        // next name.
                        Field field = workItem.Fields[propertyName];

                        prop.Name = field.Name;
                        prop.Value = field.Value.ToString();
                        prop.ReferenceName = field.ReferenceName;
                        // IsHtml is true only when the field's declared type is Html. FieldType
                        // keeps the enum name as text.
                        prop.IsHtml = ((field.FieldDefinition.FieldType == Microsoft.TeamFoundation.WorkItemTracking.Client.FieldType.Html));
                        prop.FieldType = field.FieldDefinition.FieldType.ToString();
                        virtualProperties.Add(prop);
                    }
                    catch (Exception)
                    {

                    }

                }

                virtualItem.VirtualProperties = virtualProperties;
                // Id is the numeric work item id as a string. No SubstituteId or Uid is set here,
                // unlike in CreateVirtualWorkItem.
                virtualItem.Id = workItem.Id.ToString();
                virtualItem.Title = workItem.Title;
                virtualItem.VType = "Test Case";
                planItems.Add(virtualItem);
            }
            // Timing uses the same ticks-to-DateTime logging as Fetch, so only the minute and
            // second parts are reported.
            elapsedMilliseconds = DateTime.Now.Ticks - elapsedMilliseconds;
            DebugLogger.LogInfo("Creating Virtual Work items");
            DateTime d = new DateTime(elapsedMilliseconds);
            DebugLogger.LogInfo("Time taken to get my requests is: " + d.Minute + "mins and " + d.Second + "secs.");
            // This entry is overwritten on every call, unlike TestCaseWorkItems above, so the two
            // cache entries can come from different calls.
            virtualData.TestCaseVirtualWorkItems = planItems;
            return planItems;
        }

        /// <summary>
        /// Builds Test Case items the same way as createVirtualItems, but it reads and writes
        /// nothing in virtualData. Only the timing is logged.
        /// </summary>
        private List<VirtualWorkItem> createVirtualItems1(List<int> ids, VirtualDataCache virtualData)
        {
            List<VirtualWorkItem> planItems = new List<VirtualWorkItem>();

            long elapsedMilliseconds = DateTime.Now.Ticks;
            // An empty id list is passed on as it is. The item list then has only as many entries
            // as the query returns.
            WorkItemCollection coll = _wiProject.RunFlatQueryWithIds(string.Empty, new Dictionary<string, string>(), ids);
            List<WorkItem> planWIList = coll.Cast<WorkItem>().ToList();

            foreach (WorkItem workItem in planWIList)
            {
                VirtualWorkItem virtualItem = new VirtualWorkItem();
                List<VirtualProperty> virtualProperties = new List<VirtualProperty>();

                if (!definition.VProperties.Contains("System.IterationPath"))
                {
                    definition.VProperties.Add("System.IterationPath");
                }
                if (!definition.VProperties.Contains("System.AreaPath"))
                {
                    definition.VProperties.Add("System.AreaPath");
                }

                foreach (string propertyName in definition.VProperties)
                {
                    VirtualProperty prop = new VirtualProperty();
                    try
                    {
                        Field field = workItem.Fields[propertyName];

                        prop.Name = field.Name;
                        prop.Value = field.Value.ToString();
                        prop.ReferenceName = field.ReferenceName;
                        prop.IsHtml = ((field.FieldDefinition.FieldType == Microsoft.TeamFoundation.WorkItemTracking.Client.FieldType.Html));
                        prop.FieldType = field.FieldDefinition.FieldType.ToString();
                        virtualProperties.Add(prop);
                    }
                    catch (Exception)
                    {

                    }

                }

                virtualItem.VirtualProperties = virtualProperties;
                virtualItem.Id = workItem.Id.ToString();
                virtualItem.Title = workItem.Title;
                virtualItem.VType = "Test Case";
                planItems.Add(virtualItem);
            }
            elapsedMilliseconds = DateTime.Now.Ticks - elapsedMilliseconds;
            DebugLogger.LogInfo("Creating Virtual Work items");
            DateTime d = new DateTime(elapsedMilliseconds);
            DebugLogger.LogInfo("Time taken to get my requests is: " + d.Minute + "mins and " + d.Second + "secs.");
            return planItems;
        }

        /// <summary>
        /// Only the first item of virtualItems is examined. If planId is non-zero and that item's
        /// id differs, the loop stops without linking. Otherwise the test cases go to the linked
        /// requirement items of that first item. A planId of 0 skips the plan check.
        /// </summary>
        private List<VirtualWorkItem> AddTestCaseInPlanSuiteInfo(List<VirtualWorkItem> virtualItems, int planId, int suiteId, List<VirtualWorkItem> tcItems)
        {
            try
            {
                // With no test cases, nothing changes and the list comes back as it was.
                if (tcItems.Count > 0)
                {
                    foreach (VirtualWorkItem virtualItem in virtualItems)
                    {
                        if (planId != 0 && Convert.ToInt32(virtualItem.Id) != planId)
                        {
                            break;
                        }
                        // The item's Links is replaced by the returned list, which is the same
                        // list object whenever Links was not null.
                        virtualItem.Links = AddTestCaseInSuiteInfo(virtualItem.Links, suiteId, tcItems);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return virtualItems;
        }

        /// <summary>
        /// This function adds the Test Case Data in the Virtual testsuites
        /// </summary>
        /// <param name="virtualWorkItems"></param>
        /// <param name="suiteId"></param>
        /// <param name="testcases"></param>
        /// <returns></returns>
        private List<VirtualWorkItem> AddTestCaseInSuiteInfo(List<VirtualWorkItem> virtualWorkItems, int suiteId, List<VirtualWorkItem> testcases)
        {
            try
            {
                // A null list is logged and returned as null, so the caller's Links stays null.
                if (virtualWorkItems == null)
                {
                    DebugLogger.LogDebug("virtualWorkItems == null");
                }
                else
                {
                    foreach (VirtualWorkItem virtualItem in virtualWorkItems)
                    {
                        // Only requirement-like items receive test cases, and only the first item
                        // whose SubstituteId equals suiteId.
                        if (virtualItem.VType == "Requirement" || virtualItem.VType == "Product Backlog Item" || virtualItem.VType == "User Story")
                        {
                            // SubstituteId holds the suite id set by CreateVirtualWorkItem. A null
                            // value converts to 0, and a non-numeric value throws and ends the
                            // search through the catch below.
                            if (Convert.ToInt32(virtualItem.SubstituteId) == suiteId)
                            {
                                if (virtualItem.Links == null)
                                {
                                    // The test case objects are added by reference, the same
                                    // objects the caller passed in, so a later change to one of
                                    // them shows wherever it is linked.
                                    virtualItem.Links = new List<VirtualWorkItem>();
                                    virtualItem.Links.AddRange(testcases);
                                    break;
                                }
                                else
                                {
                                    virtualItem.Links.AddRange(testcases);
                                    break;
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

            return virtualWorkItems;

        }

        /// <summary>
        /// Turns planning-client suites into top-level requirement items. It gathers requirement
        /// suites, optionally filtered by definition.Ids, and queries their requirement work items
        /// in one WIQL call. It then makes one item for each suite whose requirement came back and
        /// records (plan id, suite id) pairs for the child fetchers.
        /// </summary>
        private List<VirtualWorkItem> PopulateSuiteVirtualWorkItems(object tag, Random random, VirtualDataCache virtualData)
        {
            DebugLogger.LogStart("VRequirementFetcher", "PopulateSuiteVirtualWorkItems");
            List<VirtualWorkItem> parentVirtualItems = new List<VirtualWorkItem>();

            try
            {
                List<PlanTestSuite> testSuites = new List<PlanTestSuite>();
                // A null tag returns an empty list and leaves ChildData and the cache as they
                // were.
                if (tag == null)
                {
                    DebugLogger.LogDebug("tag == null");
                }
                else
                {
                    // The tag must be a List of the planning TestSuite type. Any other type throws
                    // InvalidCastException, which the outer catch logs before the empty list is
                    // returned.
                    testSuites = (List<PlanTestSuite>)tag;
                    List<PlanTestSuite> requirementTestSuites = new List<PlanTestSuite>();
                    List<int> storyIds = new List<int>();
                    Boolean applyFiltersOverStories = false;

                    // Filtering is turned on only for a non-null, non-empty Ids list.
                    if (definition.Ids != null)
                    {
                        if (definition.Ids.Count > 0)
                        {
                            DebugLogger.LogInfo("_definition.Ids.Count > 0");
                            applyFiltersOverStories = true;
                        }
                    }

                    foreach (PlanTestSuite suiteItem in testSuites)
                    {
                        if (suiteItem == null)
                        {
                            DebugLogger.LogDebug("suiteItem == null");
                            continue;
                        }
                        if (suiteItem.SuiteType == TestSuiteType.RequirementTestSuite)
                        {
                            if (applyFiltersOverStories)
                            {
                                // When definition.Ids holds any ids, only suites whose requirement
                                // id is in that list are kept. A null or empty list keeps every
                                // requirement suite.
                                int index = definition.Ids.FindIndex(x => x == suiteItem.RequirementId);
                                if (index <= -1)
                                {
                                    continue;
                                }
                            }
                            // storyIds can repeat an id when several suites share one requirement,
                            // and the repeat is carried into the IN list.
                            storyIds.Add(suiteItem.RequirementId);
                            requirementTestSuites.Add(suiteItem);
                        }
                    }

                    // The requirement ids are joined for the IN clause. For example, 12 and 45
                    // give "IN (12,45)".
                    String idString = string.Join(",", storyIds);
                    string wiQuery = reqQuery.Replace("@Ids", idString);
                    // Adds the optional area and iteration filters. Requirements outside them are
                    // absent from workItems, and their suites are skipped below.
                    wiQuery = GetAreaIterationPath(wiQuery);
                    // A null result skips item building and leaves ChildData and the cache as they
                    // were, while the empty list is still returned.
                    List<IWorkItem> workItems = _wiProject.RunFlatQuery(wiQuery);
                    if (workItems == null)
                    {
                        DebugLogger.LogDebug("workItems == null");
                    }
                    else
                    {
                        List<KeyValuePair<int, int>> planSuiteIds = new List<KeyValuePair<int, int>>();

                        if (testSuites != null)
                        {
                            // This loop walks every suite, not only requirementTestSuites. A suite
                            // is dropped when its RequirementId matches none of the returned work
                            // items, and that is what keeps out the suites the Ids filter removed.
                            foreach (PlanTestSuite suite in testSuites)
                            {
                                if (suite == null)
                                {
                                    DebugLogger.LogDebug("suite == null");
                                    continue;
                                }
                                VirtualWorkItem virtualItem = new VirtualWorkItem();
                                IWorkItem workItem = null; try
                                {
                                    // Suites whose requirement was not returned by the query, for
                                    // example because of its state or the area and iteration
                                    // filters, produce no item.
                                    workItem = workItems.FirstOrDefault(x => x.Id == suite.RequirementId);
                                }
                                catch (Exception ex)
                                {
                                    // An exception during the lookup skips only this suite and
                                    // leaves the others in place.
                                    DebugLogger.LogError(ex);
                                    continue;
                                }
                                if (workItem == null)
                                {
                                    DebugLogger.LogDebug("workItem == null");
                                    continue;
                                }

                                // The item is added before the plan check, so a suite without a
                                // plan still yields an item but no (plan, suite) pair.
                                virtualItem = CreateVirtualWorkItem(workItem, suite.Id, random);

                                parentVirtualItems.Add(virtualItem);

                                // A suite with no plan reference adds no (plan, suite) pair, so
                                // the child fetchers never see it.
                                if (suite.Plan == null)
                                {
                                    DebugLogger.LogDebug("suite.Plan == null");
                                    continue;
                                }
                                // The pair records the plan id and the suite id for this
                                // requirement item, and it is handed to the child fetchers.
                                KeyValuePair<int, int> planSuiteId = new KeyValuePair<int, int>(Convert.ToInt32(suite.Plan.Id), suite.Id);
                                planSuiteIds.Add(planSuiteId);
                            }
                        }

                        // Only the first result is cached. A later call never replaces
                        // PlanSuiteIds or SuiteAllVirtualWorkItems once they are set.
                        if (virtualData.PlanSuiteIds == null)
                        {
                            virtualData.PlanSuiteIds = planSuiteIds;
                            virtualData.SuiteAllVirtualWorkItems = parentVirtualItems;
                        }

                        // ChildData is replaced on every successful query, unlike the cache above.
                        ChildData = planSuiteIds;
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("VRequirementFetcher", "PopulateSuiteVirtualWorkItems");
            return parentVirtualItems;
        }

        /// <summary>
        /// Builds one requirement item with the selected fields plus "Suite Id" and
        /// "System.WorkItemType". On an exception, the partly filled item is still returned.
        /// </summary>
        private VirtualWorkItem CreateVirtualWorkItem(IWorkItem workItem, int suiteId, Random random = null)
        {
            VirtualWorkItem virtualItem = new VirtualWorkItem();
            try
            {
                // PopulateProperties reads the definition's fields and may add the iteration and
                // area paths to it. The two extra properties are appended after those fields.
                virtualItem.VirtualProperties = PopulateProperties(workItem);
                VirtualProperty SuiteIdprop = new VirtualProperty();
                SuiteIdprop.Name = "Suite Id";
                SuiteIdprop.ReferenceName = "Suite Id";
                // Value is the int suite id itself, while FieldType names String.
                SuiteIdprop.Value = suiteId;
                SuiteIdprop.FieldType = WIFieldType.String.ToString();
                virtualItem.VirtualProperties.Add(SuiteIdprop);

                VirtualProperty wiprop = new VirtualProperty();
                wiprop.Name = "System.WorkItemType";
                wiprop.ReferenceName = "System.WorkItemType";
                // The work item type is stored as a property as well. It stays there even when
                // VType below is replaced by "Requirement Category".
                wiprop.Value = workItem.Type;
                wiprop.FieldType = WIFieldType.TreePath.ToString();
                virtualItem.VirtualProperties.Add(wiprop);

                if (random != null)
                {
                    // Uid is set only when a Random is given, and it is not guaranteed to be
                    // unique.
                    virtualItem.Uid = random.Next().ToString();
                }
                // SubstituteId holds the suite id. A requirement found in several suites therefore
                // gives several items that share the same Id.
                virtualItem.SubstituteId = Convert.ToString(suiteId);
                virtualItem.Id = workItem.Id.ToString();
                virtualItem.Title = workItem.Title;
                // For a RequirementCategory definition, every item is typed "Requirement Category"
                // whatever its work item type.
                if (definition.VType == VType.RequirementCategory)
                {
                    virtualItem.VType = "Requirement Category";
                }
                else {
                    virtualItem.VType = workItem.Type;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return virtualItem;
        }

        /// <summary>
        /// Older test management client path. Its suite type is a string, and definition.Ids
        /// filtering is not applied here.
        /// </summary>
        private List<VirtualWorkItem> PopulateSuiteVirtualWorkItemsForBackWardCompatibility(object tag, Random random, VirtualDataCache virtualData)
        {
            DebugLogger.LogStart("VRequirementFetcher", "PopulateSuiteVirtualWorkItemsForBackWardCompatibility");
            List<VirtualWorkItem> virtualItems = new List<VirtualWorkItem>();
            try
            {
                List<WebApiTestSuite> testSuites = new List<WebApiTestSuite>();
                // A null tag gives an empty list and leaves ChildData and the cache as they were.
                if (tag == null)
                {
                    DebugLogger.LogDebug("tag == null");
                }
                else
                {
                    // The tag must be a List of the WebApi TestSuite type from the test management
                    // client. Any other type throws, and the outer catch logs it before the empty
                    // list is returned.
                    testSuites = (List<WebApiTestSuite>)tag;
                    List<int> reqIds = new List<int>();
                    List<WebApiTestSuite> reqTestSuites = new List<WebApiTestSuite>();

                    foreach (WebApiTestSuite suiteItem in testSuites)
                    {
                        if (suiteItem == null)
                        {
                            DebugLogger.LogDebug("suiteItem == null");
                            continue;
                        }
                        // Only suites whose type string equals "RequirementTestSuite" are treated
                        // as requirement suites.
                        if (suiteItem.SuiteType == "RequirementTestSuite")
                        {
                            reqTestSuites.Add(suiteItem);
                            reqIds.Add(suiteItem.RequirementId);
                        }
                    }

                    // The ids are joined and filtered the same way as in
                    // PopulateSuiteVirtualWorkItems. For example, requirements 12 and 45 give "in
                    // (12,45)".
                    String idString = string.Join(",", reqIds);
                    string wiQuery = reqQuery.Replace("@Ids", idString);
                    wiQuery = GetAreaIterationPath(wiQuery);
                    List<IWorkItem> workItems = _wiProject.RunFlatQuery(wiQuery);
                    if (workItems == null)
                    {
                        DebugLogger.LogDebug("workItems == null");
                    }
                    else
                    {
                        List<KeyValuePair<int, int>> planSuiteIds = new List<KeyValuePair<int, int>>();

                        if (testSuites != null)
                        {
                            // As in the planning path, every suite is visited, and a suite is kept
                            // only if its requirement came back from the query.
                            foreach (WebApiTestSuite suite in testSuites)
                            {
                                if (suite == null)
                                {
                                    DebugLogger.LogDebug("suite == null");
                                    continue;
                                }
                                VirtualWorkItem virtualItem = new VirtualWorkItem();
                                IWorkItem workItem = null; try
                                {
                                    workItem = workItems.FirstOrDefault(x => x.Id == suite.RequirementId);
                                }
                                catch (Exception ex)
                                {
                                    DebugLogger.LogError(ex);
                                    continue;
                                }
                                if (workItem == null)
                                {
                                    DebugLogger.LogDebug("workItem == null");
                                    continue;
                                }

                                // Each kept suite gives its own item, with the suite id as
                                // SubstituteId, even when several suites share one requirement.
                                virtualItem = CreateVirtualWorkItem(workItem, suite.Id, random);

                                virtualItems.Add(virtualItem);

                                if (suite.Plan == null)
                                {
                                    DebugLogger.LogDebug("suite.Plan == null");
                                    continue;
                                }
                                KeyValuePair<int, int> planSuiteId = new KeyValuePair<int, int>(Convert.ToInt32(suite.Plan.Id), suite.Id);
                                planSuiteIds.Add(planSuiteId);
                            }
                        }

                        // The same first-call-only cache rule applies in all four builders, so
                        // whichever builder first gets a query result sets PlanSuiteIds.
                        if (virtualData.PlanSuiteIds == null)
                        {
                            virtualData.PlanSuiteIds = planSuiteIds;
                            virtualData.SuiteAllVirtualWorkItems = virtualItems;
                        }

                        ChildData = planSuiteIds;
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("VRequirementFetcher", "PopulateSuiteVirtualWorkItemsForBackWardCompatibility");
            return virtualItems;
        }

        /// <summary>
        /// Test management client path for parent plan items. Each requirement suite is linked
        /// under the parent whose Id equals the suite's plan id, and the parent list itself is
        /// returned. Unlike the planning path, definition.Ids does not filter the suites here.
        /// </summary>
        private List<VirtualWorkItem> ExtractAndUpdateData(List<VirtualWorkItem> virtualWorkItems, object tag, Random random, VirtualDataCache virtualData)
        {
            DebugLogger.LogStart("VRequirementFetcher", "ExtractAndUpdateData");
            List<WebApiTestSuite> testSuites = new List<WebApiTestSuite>();
            try
            {
                if (tag == null)
                {
                    DebugLogger.LogDebug("tag == null");
                }
                else
                {
                    // Cast to the WebApi TestSuite list. Any other type throws, and the outer
                    // catch returns the parents unchanged.
                    testSuites = (List<WebApiTestSuite>)tag;
                    List<int> storyIds = new List<int>();
                    List<WebApiTestSuite> requirementTestSuites = new List<WebApiTestSuite>();

                    foreach (WebApiTestSuite suiteItem in testSuites)
                    {
                        if (suiteItem == null)
                        {
                            DebugLogger.LogDebug("suiteItem == null");
                            continue;
                        }
                        if (suiteItem.SuiteType == "RequirementTestSuite")
                        {
                            requirementTestSuites.Add(suiteItem);
                            storyIds.Add(suiteItem.RequirementId);
                        }
                    }

                    String idString = string.Join(",", storyIds);
                    string wiQuery = reqQuery.Replace("@Ids", idString);
                    wiQuery = GetAreaIterationPath(wiQuery);
                    // A null result leaves the parents without new links and keeps the earlier
                    // ChildData.
                    List<IWorkItem> workItems = _wiProject.RunFlatQuery(wiQuery);
                    if (workItems == null)
                    {
                        DebugLogger.LogDebug("workItems == null");
                    }
                    else
                    {
                        List<KeyValuePair<int, int>> planSuiteIds = new List<KeyValuePair<int, int>>();

                        // Each parent id goes through Convert.ToInt32 inside the predicate. A
                        // non-numeric id throws, and the outer catch ends the whole pass with
                        // ChildData not updated.
                        foreach (VirtualWorkItem item in virtualWorkItems)
                        {
                            // A parent item takes the suites whose plan id equals the item's own
                            // id. Suites without a plan are never matched.
                            List<WebApiTestSuite> suites = requirementTestSuites.FindAll(x => x.Plan != null && Convert.ToInt32(x.Plan.Id) == Convert.ToInt32(item.Id));
                            if (suites != null)
                            {
                                foreach (WebApiTestSuite suite in suites)
                                {
                                    if (suite == null)
                                    {
                                        DebugLogger.LogDebug("suite == null");
                                        continue;
                                    }
                                    VirtualWorkItem virtualItem = new VirtualWorkItem();
                                    IWorkItem workItem = null; try
                                    {
                                        // The requirement is looked up by the suite's
                                        // RequirementId. A suite whose requirement was filtered
                                        // out of the query links nothing.
                                        workItem = workItems.FirstOrDefault(x => x.Id == suite.RequirementId);
                                    }
                                    catch (Exception ex)
                                    {
                                        DebugLogger.LogError(ex);
                                        continue;
                                    }
                                    if (workItem == null)
                                    {
                                        DebugLogger.LogDebug("workItem == null");
                                        continue;
                                    }

                                    virtualItem = CreateVirtualWorkItem(workItem, suite.Id, random);
                                    // Links is created on first use and appended to after that, so
                                    // each call adds requirement items to the same parent list
                                    // again.
                                    if (item.Links == null)
                                    {
                                        item.Links = new List<VirtualWorkItem>();
                                    }
                                    item.Links.Add(virtualItem);

                                    if (suite.Plan == null)
                                    {
                                        DebugLogger.LogDebug("suite.Plan == null");
                                        continue;
                                    }
                                    // For example, a suite 17 in plan 5 linked under parent 5
                                    // gives the pair (5, 17).
                                    KeyValuePair<int, int> planSuiteId = new KeyValuePair<int, int>(Convert.ToInt32(suite.Plan.Id), suite.Id);
                                    planSuiteIds.Add(planSuiteId);
                                }
                            }
                        }

                        // The cached items here are the parent list itself, now carrying the
                        // linked requirement items, and not a list of requirement items.
                        if (virtualData.PlanSuiteIds == null)
                        {
                            virtualData.PlanSuiteIds = planSuiteIds;
                            virtualData.SuiteAllVirtualWorkItems = virtualWorkItems;
                        }

                        ChildData = planSuiteIds;
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VRequirementFetcher", "ExtractAndUpdateData");
            return virtualWorkItems;

        }

        /// <summary>
        /// Links requirement items under parent items from the newer planning client. Test Plan
        /// parents are matched through their linked suite items, and Test Suite parents are matched
        /// by their own id.
        /// </summary>
        private List<VirtualWorkItem> ExtractAndUpdateDataWithRespectToPlanClient(List<VirtualWorkItem> virtualWorkItems, object tag, Random random, VirtualDataCache virtualData)
        {
            DebugLogger.LogStart("VRequirementFetcher", "ExtractAndUpdateDataWithRespectToPlanClient");
            List<PlanTestSuite> testSuites = new List<PlanTestSuite>();
            try
            {
                if (tag == null)
                {
                    DebugLogger.LogDebug("tag == null");
                }
                else
                {
                    // Cast to the planning TestSuite list. Any other type throws, and the outer
                    // catch returns the parents unchanged.
                    testSuites = (List<PlanTestSuite>)tag;
                    List<int> storyIds = new List<int>();
                    List<PlanTestSuite> requirementTestSuites = new List<PlanTestSuite>();
                    Boolean applyFiltersOverStories = false;

                    if (definition.Ids != null)
                    {
                        if (definition.Ids.Count > 0)
                        {
                            DebugLogger.LogInfo("_definition.Ids.Count > 0");
                            applyFiltersOverStories = true;
                        }
                    }

                    foreach (PlanTestSuite suiteItem in testSuites)
                    {
                        if (suiteItem == null)
                        {
                            DebugLogger.LogDebug("suiteItem == null");
                            continue;
                        }
                        if (suiteItem.SuiteType == TestSuiteType.RequirementTestSuite)
                        {
                            // This is the same optional Ids filter as in
                            // PopulateSuiteVirtualWorkItems. For example, with Ids 10 and 20, a
                            // suite for requirement 30 is skipped.
                            if (applyFiltersOverStories)
                            {
                                int index = definition.Ids.FindIndex(x => x == suiteItem.RequirementId);
                                if (index <= -1)
                                {
                                    continue;
                                }
                            }



                            requirementTestSuites.Add(suiteItem);
                            storyIds.Add(suiteItem.RequirementId);
                        }
                    }

                    String idString = string.Join(",", storyIds);
                    string wiQuery = reqQuery.Replace("@Ids", idString);
                    wiQuery = GetAreaIterationPath(wiQuery);
                    // A null result leaves the parents without new links and keeps the earlier
                    // ChildData.
                    List<IWorkItem> workItems = _wiProject.RunFlatQuery(wiQuery);
                    if (workItems == null)
                    {
                        DebugLogger.LogDebug("workItems == null");
                    }
                    else
                    {
                        List<KeyValuePair<int, int>> planSuiteIds = new List<KeyValuePair<int, int>>();

                        // Parents whose VType is neither Test Plan nor Test Suite are left as they
                        // are.
                        foreach (VirtualWorkItem item in virtualWorkItems)
                        {

                            // For a plan, each linked item is expected to be a suite whose Id is
                            // the suite id. Items that do not match a requirement suite are
                            // skipped.
                            if (item.VType == "Test Plan")
                            {
                                if (item.Links != null && item.Links.Count > 0)
                                {
                                    foreach (VirtualWorkItem vWI in item.Links)
                                    {
                                        // The linked item's Id is compared with the suite id.
                                        // Convert.ToInt32 throws on a non-numeric Id, and the
                                        // outer catch then ends the pass with ChildData unchanged.
                                        PlanTestSuite suite = requirementTestSuites.Find(x => x.Id == Convert.ToInt32(vWI.Id));

                                        if (suite != null)
                                        {
                                            // On success the requirement item is added under the
                                            // suite item vWI, not under the plan, so the tree
                                            // becomes plan, suite, requirement.
                                            bool isAdded = AddReqVirtualWorkItem(vWI, suite, workItems, random);
                                            if (isAdded)
                                            {
                                                if (suite.Plan == null)
                                                {
                                                    DebugLogger.LogDebug("suite.Plan == null");
                                                    // This continue skips only the pair. The requirement
                                                    // item has already been linked.
                                                    continue;
                                                }
                                                // A pair is recorded only when a requirement item
                                                // was actually linked.
                                                KeyValuePair<int, int> planSuiteId = new KeyValuePair<int, int>(Convert.ToInt32(suite.Plan.Id), suite.Id);
                                                planSuiteIds.Add(planSuiteId);
                                            }
                                        }

                                    }
                                }


                            }
                            else if (item.VType == "Test Suite")
                            {
                                // A Test Suite parent is matched directly: its own Id must equal
                                // the id of a requirement suite, and the requirement is linked
                                // under it.
                                PlanTestSuite suite = requirementTestSuites.Find(x => x.Id == Convert.ToInt32(item.Id));

                                if (suite != null)
                                {
                                    bool isAdded = AddReqVirtualWorkItem(item, suite, workItems, random);
                                    if (isAdded)
                                    {
                                        if (suite.Plan == null)
                                        {
                                            DebugLogger.LogDebug("suite.Plan == null");
                                            // This skips only the pair, as in the plan branch. The
                                            // requirement item is already linked.
                                            continue;
                                        }
                                        KeyValuePair<int, int> planSuiteId = new KeyValuePair<int, int>(Convert.ToInt32(suite.Plan.Id), suite.Id);
                                        planSuiteIds.Add(planSuiteId);
                                    }
                                }
                            }


                        }

                        // Caches the parent list with its new links, under the same
                        // first-call-only rule.
                        if (virtualData.PlanSuiteIds == null)
                        {
                            virtualData.PlanSuiteIds = planSuiteIds;
                            virtualData.SuiteAllVirtualWorkItems = virtualWorkItems;
                        }

                        ChildData = planSuiteIds;
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VRequirementFetcher", "ExtractAndUpdateDataWithRespectToPlanClient");
            return virtualWorkItems;

        }

        /// <summary>
        /// Links the suite's requirement item under vWI. Returns false, and links nothing, when the
        /// requirement is not among the queried work items.
        /// </summary>
        private bool AddReqVirtualWorkItem(VirtualWorkItem vWI, PlanTestSuite testSuite, List<IWorkItem> workItems, Random random)
        {
            IWorkItem workItem = null;
            bool isAdded = false;

            try
            {
                // An exception during the search is logged and treated like a missing requirement,
                // so false is returned.
                workItem = workItems.FirstOrDefault(x => x.Id == testSuite.RequirementId);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            if (workItem == null)
            {
                DebugLogger.LogDebug("workItem == null");
            }
            else
            {
                isAdded = true;
                // The suite id becomes the new item's SubstituteId, as in the other builders.
                VirtualWorkItem virtualItem = CreateVirtualWorkItem(workItem, testSuite.Id, random);
                if (vWI.Links == null)
                {
                    vWI.Links = new List<VirtualWorkItem>();
                }
                vWI.Links.Add(virtualItem);
            }


            return isAdded;


        }


        private string GetAreaIterationPath(string queryString)
        {
            try
            {
                // Replaces any "@project" token with the escaped project name. A query without
                // that token is left as it was.
                queryString = queryString.Replace("@project", EscapeWiql(_wiProject.Name));
                // The area and iteration filters are added only when AreaPath is set.
                // IterationPath is then used along with it.
                if (definition.AreaPath != null)
                {
                    // "@areaOperator" has to be replaced before "@area", and "@iterationOperator"
                    // before "@iteration". Each short token is the start of the longer one, so
                    // swapping the order would corrupt the operator tokens. The operators go in as
                    // given, and only the paths are escaped.
                    queryString += " AND [System.AreaPath] @areaOperator '@area' AND [System.IterationPath] @iterationOperator '@iteration'";
                    // For example, UNDER for both operators, with the paths Proj\Team and
                    // Proj\Sprint 1, gives AND [System.AreaPath] UNDER 'Proj\Team' AND
                    // [System.IterationPath] UNDER 'Proj\Sprint 1'. A null operator passed to
                    // string.Replace removes the token.
                    queryString = queryString.Replace("@areaOperator", definition.AreaOperator);
                    queryString = queryString.Replace("@area", EscapeWiql(definition.AreaPath));
                    queryString = queryString.Replace("@iterationOperator", definition.IterationOperator);
                    // A null IterationPath escapes to null, so string.Replace removes the token
                    // and the iteration literal becomes ''.
                    queryString = queryString.Replace("@iteration", EscapeWiql(definition.IterationPath));
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return queryString;
        }

        private static string EscapeWiql(string value)
        {
            // Doubles each single quote so the value stays inside a quoted WIQL literal. For
            // example, O'Neil becomes O''Neil. A null value comes back as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds the property list for an IWorkItem returned by RunFlatQuery from the definition's
        /// field names. Unlike createVirtualItems, it turns null values into empty strings and
        /// takes the type name and the HTML flag from IField.
        /// </summary>
        private List<VirtualProperty> PopulateProperties(IWorkItem workItem)
        {
            List<VirtualProperty> virtualProperties = new List<VirtualProperty>();
            try
            {
                // These two fields are added to the shared definition on first use, so every later
                // item carries them as well.
                if (!definition.VProperties.Contains("System.IterationPath"))
                {
                    definition.VProperties.Add("System.IterationPath");
                }
                if (!definition.VProperties.Contains("System.AreaPath"))
                {
                    definition.VProperties.Add("System.AreaPath");
                }

                foreach (string propertyName in definition.VProperties)
                {
                    VirtualProperty prop = new VirtualProperty();
                    // A field that is missing or unreadable on this work item is skipped, and it
                    // does not stop the other fields.
                    try
                    {
                        IField field = workItem.Fields[propertyName];

                        prop.Name = field.Name;
                        prop.ReferenceName = field.ReferenceName;
                        string val = string.Empty;
                        // A null field value is stored as an empty string.
                        if (field.Value != null)
                        {
                            val = field.Value.ToString();
                        }
                        // FieldDataType is copied as it is, with no mapping to the client
                        // FieldType enum.
                        prop.FieldType = field.FieldDataType;
                        prop.Value = val;
                        prop.IsHtml = field.IsHtml;
                        virtualProperties.Add(prop);
                    }
                    catch (Exception)
                    {

                    }

                }
            }
            catch (Exception ex)
            {
                // An exception outside the field loop, such as a null VProperties list, is logged,
                // and the properties built so far are returned.
                DebugLogger.LogError(ex);
            }
            return virtualProperties;
        }

        #endregion Private methods

        #region Properties
        /// <summary>
        /// The builders read the definition at call time, so a definition set here changes the
        /// fields, the filters and the VType rule of the next fetch.
        /// </summary>
        public VirtualWorkItemDefinition Definition
        {
            get
            {
                return definition;
            }
            set
            {
                definition = value;
            }
        }

        /// <summary>
        /// Gets and sets the children list directly, with no copy made.
        /// </summary>
        public List<VirtualWorkItemDefinition> ChildrenDefinition
        {
            get
            {
                return _children;
            }
            set
            {
                _children = value;
            }
        }

        /// <summary>
        /// Holds the List of (plan id, suite id) pairs from the last builder that got a query
        /// result. Fetch does not clear it, so a call that builds nothing leaves the earlier pairs
        /// in place.
        /// </summary>
        public object ChildData { get; set; }

        public object ParentData { get; set; }

        /// <summary>
        /// Set by Fetch from a non-null parentFetcher, and read there to decide whether the cached
        /// suite result may be reused.
        /// </summary>
        public IVirtualWorkItemFetcher ParentFetcher { get; set; }

        public List<IVirtualWorkItemFetcher> Children { get; set; }
        #endregion Properties
    }
}
