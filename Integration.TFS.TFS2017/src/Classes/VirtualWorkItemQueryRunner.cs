/*
 * Runs definition trees of virtual work items against a team project and turns the fetched
 * hierarchy into work item objects, flat lists with parent links, or horizontal matrix data
 * sources. Each public entry point first mirrors the definition tree as a tree of fetchers. It
 * then walks that tree with one shared VirtualDataCache and one Random, passing each fetcher's
 * output on as input to the next. FetchVirtualWorkItem adds a pre-step: it queries Test Plan and
 * Test Suite ids, writes them into the first definitions and can wrap point definitions in run
 * definitions; after fetching it moves run results under their matching test points before
 * flattening. Most methods catch and log their own exceptions and return what they had built so
 * far, often an empty collection, instead of throwing to the caller.
 */
using Torrarix.TfsClients.Api;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;

using System.Net.Http;
using torneTo.Web.Common;

using Microsoft.TeamFoundation.Client;
using Integration.TFS.TFS2017.Implementation;
using Integration.TFS.Utility;

using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi;



namespace Integration.TFS.TFS2017.Classes
{
    /// <summary>
    /// Query runner for virtual items; the project and collection given to the constructor go to
    /// the base class as well and are kept here for the fetchers and for building work items.
    /// </summary>
    class VirtualWorkItemQueryRunner : QueryRunner
    {
        /// <summary>
        /// Used for WIQL queries, by the fetcher factory and in every WorkItem built in this class.
        /// </summary>
        private WIProject _wiProject;
        /// <summary>
        /// Read only for its Credentials, which every WorkItem built in this class receives.
        /// </summary>
        private TfsTeamProjectCollection _teamProjectCollection;
        public VirtualWorkItemQueryRunner(TfsTeamProjectCollection teamProjectCollection, string teamProjectName, WIProject wiProject, ICredentials credentials)
            : base(teamProjectCollection, teamProjectName, wiProject, credentials)
        {
            _wiProject = wiProject;
            _teamProjectCollection = teamProjectCollection;
        }

        /// <summary>
        /// Builds the fetcher tree from the definitions and walks it from the root with a new cache
        /// and a new Random, so nothing carries over from earlier calls. Returns null when the walk
        /// ends on a value that is not a List&lt;VirtualWorkItem&gt;.
        /// </summary>
        public List<VirtualWorkItem> FetchVirtualWorkItems(List<VirtualWorkItemDefinition> virtualWorkItemDefinition, DateTimePatternInfo dateTimePatternInfo = null)
        {
            // The log label is FetchVirtualWorkItemsCore, not the method's own name, so log
            // searches must use that label.
            DebugLogger.LogStart("VirtualWorkItemQueryRunner", "FetchVirtualWorkItemsCore");
            long time = DateTime.Now.Ticks;

            var fetchers = this.GetVirtualWorkItemFetcherRecursively(virtualWorkItemDefinition);
            VirtualDataCache virtualData = new VirtualDataCache();
            List<VirtualWorkItem> vwis = FetchVirtualWorkItemRecursively(ref virtualData, null, fetchers, null, null, new Random(), dateTimePatternInfo);

            time = DateTime.Now.Ticks - time;
            // The elapsed ticks are read as a DateTime and only its Minute and Second parts are
            // logged; a run of 1 hour 5 minutes 3 seconds is logged as 5 mins and 3 secs.
            DateTime timepart1 = new DateTime(time);
            DebugLogger.LogInfo("Time taken to get my requests is: " + timepart1.Minute.ToString() + "mins and " + timepart1.Second.ToString() + "secs.");
            DebugLogger.LogEnd("VirtualWorkItemQueryRunner", "FetchVirtualWorkItemsCore");
            return vwis;
        }

        /// <summary>
        /// Counts every definition in the tree, each level adding its own Count plus the totals of
        /// each node's Children. A leaf whose Children is null makes the inner call throw before
        /// length is set, which is logged there and counts as 0. So a plan with one suite holding
        /// two leaf definitions gives 1 + 1 + 2 = 4, and a null list at the top gives 0.
        /// </summary>
        private int GetTotalLength(List<VirtualWorkItemDefinition> virtualWorkItemDefinition)
        {
            int length = 0;
            DebugLogger.LogStart("VirtualWorkItemQueryRunner", "GetTotalLength");
            try
            {
                length = virtualWorkItemDefinition.Count;
                foreach (var definition in virtualWorkItemDefinition)
                {
                    length += GetTotalLength(definition.Children);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VirtualWorkItemQueryRunner", "GetTotalLength");
            return length;
        }


        /// <summary>
        /// Returns the ids of Test Plan and Test Suite work items, narrowed to the given ids when
        /// that list has any entries; a null or empty list leaves the query without an id filter.
        /// Any failure is logged and gives an empty list.
        /// </summary>
        private List<int> GetPlanSuiteIds(List<int> ids)
        {
            DebugLogger.LogStart("VirtualWorkItemQueryRunner", "GetPlanSuiteIds");

            List<int> planSuiteids = new List<int>();

            try
            {
                string wiql = "SELECT [System.Id],[System.WorkItemType],[System.Title],[System.AssignedTo],[System.State],[System.Tags] FROM workitems WHERE [System.WorkItemType] IN ('Test Plan','Test Suite')";

                if (ids != null && ids.Count > 0)
                {
                    DebugLogger.LogInfo("_definition.Ids.Count > 0");
                    // For ids 5 and 7 this appends " AND [System.Id] IN (5,7)"; the ids are ints,
                    // so only digits and commas enter the query text.
                    string conditionalClause = string.Join(",", ids.ToArray());
                    string WIIdConCat = string.Format(" AND [System.Id] IN ({0})", conditionalClause);
                    wiql += WIIdConCat;
                }
                // RunFlatQuery gets false as its second argument; only the Id of each returned
                // item is kept.
                List<IWorkItem> workItems = _wiProject.RunFlatQuery(wiql, false);
                planSuiteids.AddRange(workItems.Select(item => item.Id));
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VirtualWorkItemQueryRunner", "GetPlanSuiteIds");
            return planSuiteids;
        }


        /// <summary>
        /// Main entry for test-management queries. It fills plan and suite ids, can insert run
        /// definitions, fetches, moves run results under points, flattens children-first and wraps
        /// each item as a work item. Any exception, including one from an empty definition list at
        /// index 0, is logged and yields an empty list.
        /// </summary>
        public List<IWorkItem> FetchVirtualWorkItem(List<VirtualWorkItemDefinition> virtualWorkItemDefinition, List<int> ids, bool isSkipTestCase = false, DateTimePatternInfo dateTimePatternInfo = null,bool hasTestRun=false)
        {
            List<IWorkItem> _result = new List<IWorkItem>();
            List<int> listoFIds = new List<int>();
            DebugLogger.LogStart("VirtualWorkItemQueryRunner", "FetchVirtualWorkItem");
            long time = DateTime.Now.Ticks;
            try
            {
                // The same list instance is assigned to both the plan and the suite definition
                // below, so a change made through one is seen by the other.
                listoFIds = GetPlanSuiteIds(ids);
                if (virtualWorkItemDefinition[0] != null)
                {
                    // Only a first definition of type Plan gets the ids, and the caller's
                    // definition objects are changed in place.
                    if (virtualWorkItemDefinition[0].VType == VType.Plan)
                    {
                        virtualWorkItemDefinition[0].Ids = listoFIds;
                    }

                    // Only the first child of the first definition is examined, and only when it
                    // is a Suite.
                    if (virtualWorkItemDefinition[0].Children != null && virtualWorkItemDefinition[0].Children.Count > 0 && virtualWorkItemDefinition[0].Children[0] != null && virtualWorkItemDefinition[0].Children[0].VType == VType.Suite)
                    {
                        virtualWorkItemDefinition[0].Children[0].Ids = listoFIds;
                        VirtualWorkItemDefinition tmp = virtualWorkItemDefinition[0].Children[0];


                        // When no test runs are requested, each grandchild definition that has a
                        // Point child loses that Point. A new Run definition holding the Point is
                        // appended to the suite's children, beside that grandchild.
                        if (!hasTestRun)
                        {
                            if (tmp.Children != null)
                            {
                                // The loop walks a copy because tmp.Children gets new entries
                                // inside it; adding to the live list while enumerating it would
                                // throw InvalidOperationException. Run definitions appended here
                                // are not in the copy, so they are not visited again.
                                List<VirtualWorkItemDefinition> listedChildren = new List<VirtualWorkItemDefinition>(tmp.Children);
                                foreach (var item in listedChildren)
                                {
                                    if (item.Children != null)
                                    {
                                        // Only the first Point child of each definition is moved.
                                        var point = item.Children.FirstOrDefault(child => child.VType == VType.Point);
                                        if (point != null)
                                        {
                                            item.Children.Remove(point);
                                            // The run definition asks for id, title, state,
                                            // completed date and build number. It reuses the first
                                            // definition's TestConfigs and carries a run
                                            // configuration with Count 25 and RunStates "[Any]".
                                            VirtualWorkItemDefinition vwidef = new VirtualWorkItemDefinition
                                            {
                                                VType = VType.Run,
                                                Children = new List<VirtualWorkItemDefinition>()
                                    {
                                        point
                                    },
                                                VProperties = new List<string> {
                                        "System.Id",
                                        "System.Title",
                                        "System.State",
                                        "Completed Date",
                                        "Build Number"},
                                                TestConfigs = virtualWorkItemDefinition[0].TestConfigs,
                                                TestRunConfiguration = new TestRunConfiguration
                                                {
                                                    Count = 25,
                                                    RunStates = new List<string>() { "[Any]" }
                                                }
                                            };

                                            tmp.Children.Add(vwidef);
                                        }
                                    }

                                }

                            }
                        }


                    }

                }
                // The changed definitions are fetched through FetchVirtualWorkItems, so a fresh
                // cache and Random are used here too.
                var results = FetchVirtualWorkItems(virtualWorkItemDefinition, dateTimePatternInfo);
                // Results are moved under points only when no test runs were requested and the
                // tree has more than two nodes. A plan holding one suite with no children counts 2
                // and skips this step.
                if (!hasTestRun && GetTotalLength(virtualWorkItemDefinition)>2)
                {
                    results = RemoveTestRunsAndAddTestResultsInTestPoints(results);
                }
                // Children come before their parents in the flat list. If the fetch returned null,
                // the foreach inside throws and the catch below leaves the result empty.
                results = ConverthierarchicalToFlatList(results);


                // A one-argument call, so it binds to the public overload that logs and skips
                // items whose conversion fails.
                _result = ConvertToWorkItems(results);

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            time = DateTime.Now.Ticks - time;
            DateTime timepart1 = new DateTime(time);
            DebugLogger.LogInfo("Time taken to get my requests is: " + timepart1.Minute.ToString() + "mins and " + timepart1.Second.ToString() + "secs.");

            DebugLogger.LogEnd("VirtualWorkItemQueryRunner", "FetchVirtualWorkItem");
            return _result;
        }

        /// <summary>
        /// Removes spaces from the type, lowercases it and compares it with the lowercased name of
        /// VType.Result. "Re sult" matches, while "Test Result" becomes "testresult" and does not.
        /// A null type throws.
        /// </summary>
        private bool CheckskipTestCase(string type)
        {
            bool containsType = false;
            containsType = String.Compare(type.Replace(" ", "").ToLower(), VType.Result.ToString().ToLower(), StringComparison.CurrentCulture) == 0 ? true : false;
            return containsType;
        }

        /// <summary>
        /// Prunes a virtual item list in place and returns the same list instance. Items whose
        /// type, with spaces removed, names a VType member are kept and not descended into. Other
        /// items stay when their numeric Id is in listoFIds, and their links are filtered the same
        /// way. The rest are removed unless isSkipTestCase is set and the type passes
        /// CheckskipTestCase. An Id that is not a number throws FormatException, which is not
        /// caught here.
        /// </summary>
        public List<VirtualWorkItem> Filter(List<VirtualWorkItem> virtualWorkItems, List<int> listoFIds, bool isSkipTestCase = false)
        {

            List<VirtualWorkItem> removablewi = new List<VirtualWorkItem>();

            foreach (VirtualWorkItem item in virtualWorkItems)
            {
                // Enum.IsDefined with a string is case-sensitive, so a type that differs from a
                // member name only in case counts as not defined.
                if (!Enum.IsDefined(typeof(VType), item.VType.Replace(" ", string.Empty)))
                {
                    if (listoFIds.Contains(Convert.ToInt32(item.Id)))
                    {
                        if (item.Links != null && item.Links.Count > 0)
                        {
                            item.Links = Filter(item.Links, listoFIds, isSkipTestCase);
                        }
                    }
                    else
                    {
                        if (!isSkipTestCase || !CheckskipTestCase(item.VType))
                        {
                            removablewi.Add(item);
                        }
                    }
                }
            }

            // Removal waits until the loop ends, because removing from virtualWorkItems while
            // enumerating it would throw.
            foreach (VirtualWorkItem item in removablewi)
            {
                virtualWorkItems.Remove(item);
            }
            return virtualWorkItems;
        }

        /// <summary>
        /// Flattens depth-first and places each item's descendants before the item itself: a plan P
        /// with suite S holding point T gives [T, S, P]. Items keep their Links, so entries in the
        /// flat list still reference the tree.
        /// </summary>
        private List<VirtualWorkItem> ConverthierarchicalToFlatList(List<VirtualWorkItem> virtualWorkItems)
        {
            DebugLogger.LogStart("VirtualWorkItemQueryRunner", "ConverthierarchicalToFlatList");
            List<VirtualWorkItem> result = new List<VirtualWorkItem>();


            foreach (VirtualWorkItem item in virtualWorkItems)
            {
                if (item.Links != null && item.Links.Count > 0)
                {
                    List<VirtualWorkItem> childresults = new List<VirtualWorkItem>();
                    childresults = ConverthierarchicalToFlatList(item.Links);
                    result.AddRange(childresults);
                }
                result.Add(item);

            }


            return result;
        }

        /// <summary>
        /// Returns the flattened items as work items together with link records. The result starts
        /// as two empty lists, so any failure inside yields empty lists and not null.
        /// </summary>
        public Tuple<List<IWorkItem>, List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo>> GetFlatDataAndLinkInfo(List<VirtualWorkItemDefinition> definition)
        {
            DebugLogger.LogStart("VirtualWorkItemQueryRunner", "GetFlatDataAndLinkInfo");
            long time = DateTime.Now.Ticks;
            Tuple<List<IWorkItem>, List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo>> result = new Tuple<List<IWorkItem>, List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo>>(new List<IWorkItem>(), new List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo>());
            try
            {
                // Each phase is timed separately from raw tick differences and logged when it
                // ends.
                var myWatch = DateTime.Now.Ticks;
                var fetchers = GetVirtualWorkItemFetcherRecursively(definition);
                DebugLogger.LogInfo("GetVirtualWorkItemFetcherRecursively");
                myWatch = DateTime.Now.Ticks - myWatch;
                DateTime timepart = new DateTime(myWatch);
                DebugLogger.LogInfo("Time taken to get my requests is: " + timepart.Minute.ToString() + "mins and " + timepart.Second.ToString() + "secs.");
                var myWatch1 = DateTime.Now.Ticks;
                VirtualDataCache virtualData = new VirtualDataCache();
                List<VirtualWorkItem> vwis = FetchVirtualWorkItemRecursively(ref virtualData, null, fetchers, null, null, new Random());
                DebugLogger.LogInfo("FetchVirtualWorkItemRecursively");
                myWatch1 = DateTime.Now.Ticks - myWatch1;
                DateTime timepart1 = new DateTime(myWatch1);
                DebugLogger.LogInfo("Time taken to get my requests is: " + timepart1.Minute.ToString() + "mins and " + timepart1.Second.ToString() + "secs.");
                var myWatch2 = DateTime.Now.Ticks;
                // Item1 holds the items children-first, and Item2 holds the link records built
                // alongside them.
                var flatdata = ConverthierarchicalDataToFlatList(vwis);
                DebugLogger.LogInfo("ConverthierarchicalDataToFlatList");
                myWatch2 = DateTime.Now.Ticks - myWatch2;
                DateTime timepart2 = new DateTime(myWatch2);
                DebugLogger.LogInfo("Time taken to get my requests is: " + timepart2.Minute.ToString() + "mins and " + timepart2.Second.ToString() + "secs.");
                // Binds to the public ConvertToWorkItems overload, which logs and skips items that
                // fail to convert.
                List<IWorkItem> wis = ConvertToWorkItems(flatdata.Item1);
                result = new Tuple<List<IWorkItem>, List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo>>(wis, flatdata.Item2);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            time = DateTime.Now.Ticks - time;
            DateTime date = new DateTime(time);
            DebugLogger.LogInfo("Time taken to get my requests is: " + date.Minute.ToString() + "mins and " + date.Second.ToString() + "secs.");
            DebugLogger.LogEnd("VirtualWorkItemQueryRunner", "GetFlatDataAndLinkInfo");
            return result;
        }

        /// <summary>
        /// Fetches the virtual tree and converts only the top-level items of the fetched list;
        /// nothing is flattened.
        /// </summary>
        public List<IWorkItem> GetVirtualWorkItemsAsWorkItems(List<VirtualWorkItemDefinition> definition)
        {
            // Start and end entries are logged under the label GetHorizontalMatrixDatasource.
            DebugLogger.LogStart("VirtualWorkItemQueryRunner", "GetHorizontalMatrixDatasource");
            long time = DateTime.Now.Ticks;
            List<IWorkItem> result = new List<IWorkItem>();
            try
            {
                var myWatch = DateTime.Now.Ticks;
                var fetchers = GetVirtualWorkItemFetcherRecursively(definition);
                DebugLogger.LogInfo("GetVirtualWorkItemFetcherRecursively");
                myWatch = DateTime.Now.Ticks - myWatch;
                DateTime timepart = new DateTime(myWatch);
                DebugLogger.LogInfo("Time taken to get my requests is: " + timepart.Minute.ToString() + "mins and " + timepart.Second.ToString() + "secs.");
                var myWatch1 = DateTime.Now.Ticks;
                VirtualDataCache virtualData = new VirtualDataCache();
                List<VirtualWorkItem> vwis = FetchVirtualWorkItemRecursively(ref virtualData, null, fetchers, null, null, new Random());
                DebugLogger.LogInfo("FetchVirtualWorkItemRecursively");
                myWatch1 = DateTime.Now.Ticks - myWatch1;
                DateTime timepart1 = new DateTime(myWatch1);
                DebugLogger.LogInfo("Time taken to get my requests is: " + timepart1.Minute.ToString() + "mins and " + timepart1.Second.ToString() + "secs.");
                result = ConvertToWorkItems(vwis);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            time = DateTime.Now.Ticks - time;
            DateTime date = new DateTime(time);
            DebugLogger.LogInfo("Time taken to get my requests is: " + date.Minute.ToString() + "mins and " + date.Second.ToString() + "secs.");
            DebugLogger.LogEnd("VirtualWorkItemQueryRunner", "GetHorizontalMatrixDatasource");
            return result;
        }

        /// <summary>
        /// Works like GetVirtualWorkItemsAsWorkItems, but moves run results under matching test
        /// points before converting the top-level items. A failure before conversion leaves an
        /// empty list.
        /// </summary>
        public List<IWorkItem> GetVirtualWorkItemsAsWorkItemsWithPointResultLink(List<VirtualWorkItemDefinition> definition)
        {

            DebugLogger.LogStart("VirtualWorkItemQueryRunner", "GetVirtualWorkItemsAsWorkItemsWithPointResultLink");
            long time = DateTime.Now.Ticks;
            List<VirtualWorkItem> vwis = new List<VirtualWorkItem>();
            List<IWorkItem> result = new List<IWorkItem>();
            try
            {
                var myWatch = DateTime.Now.Ticks;
                var fetchers = GetVirtualWorkItemFetcherRecursively(definition);
                DebugLogger.LogInfo("GetVirtualWorkItemFetcherRecursively");
                myWatch = DateTime.Now.Ticks - myWatch;
                DateTime timepart = new DateTime(myWatch);
                DebugLogger.LogInfo("Time taken to get my requests is: " + timepart.Minute.ToString() + "mins and " + timepart.Second.ToString() + "secs.");
                var myWatch1 = DateTime.Now.Ticks;
                VirtualDataCache virtualData = new VirtualDataCache();
                vwis = FetchVirtualWorkItemRecursively(ref virtualData, null, fetchers, null, null, new Random());
                DebugLogger.LogInfo("FetchVirtualWorkItemRecursively");
                myWatch1 = DateTime.Now.Ticks - myWatch1;
                DateTime timepart1 = new DateTime(myWatch1);
                DebugLogger.LogInfo("Time taken to get my requests is: " + timepart1.Minute.ToString() + "mins and " + timepart1.Second.ToString() + "secs.");
                // The list is changed in place and returned as the same instance.
                vwis = RemoveTestRunsAndAddTestResultsInTestPoints(vwis);
                result = ConvertToWorkItems(vwis);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            time = DateTime.Now.Ticks - time;
            DateTime date = new DateTime(time);
            DebugLogger.LogInfo("Time taken to get my requests is: " + date.Minute.ToString() + "mins and " + date.Second.ToString() + "secs.");
            DebugLogger.LogEnd("VirtualWorkItemQueryRunner", "GetVirtualWorkItemsAsWorkItemsWithPointResultLink");
            return result;
        }

        //Start - Method to Update Main VWIs list to make Link which contains proper Test Plan-Suite-Point
        private List<VirtualWorkItem> RemoveTestRunsAndAddTestResultsInTestPoints(List<VirtualWorkItem> vwis)
        {
            // For each top-level Test Plan and each of its Test Suite links, strips the Test Run
            // links from the suite and pools the runs' own links as results. Each Test Point under
            // the suite then gets the first pooled result whose Plan Id, Suite Id and Test Point
            // Id properties equal the plan, suite and point ids as strings. A matched result
            // leaves the pool, so each result goes to at most one point, and unmatched results are
            // dropped with the runs. Plans below the top level are not visited.
            DebugLogger.LogInfo("WIProject.RemoveTestRunsAndAddTestResultsInTestPoints() Start");

            Stopwatch myWatch = new Stopwatch();
            myWatch.Start();
            try
            {
                // Worked case: plan "10", suite "20", points "31" and "32", and results
                // (10,20,31), (10,20,31), (10,20,32). Point 31 takes the first result and point 32
                // the third, and the second is dropped with the removed runs.
                foreach (var wiplan in vwis)
                {
                    if (wiplan.VType == "Test Plan")
                    {
                        var planId = wiplan.Id;
                        if (wiplan.Links != null)
                        {
                            foreach (var wisuite in wiplan.Links)
                            {
                                if (wisuite.VType == "Test Suite")
                                {
                                    var suiteId = wisuite.Id;
                                    if (wisuite.Links != null)
                                    {
                                        var wiRuns = wisuite.Links.Where(x => x.VType == "Test Run").Select(x => x).ToList();
                                        // Links is reassigned to a new list, so other references
                                        // to the old link list still see the runs.
                                        wisuite.Links = wisuite.Links.Where(x => x.VType != "Test Run").Select(x => x).ToList();
                                        var wiPoints = wisuite.Links.Where(x => x.VType == "Test Point").Select(x => x).ToList();

                                        List<VirtualWorkItem> wiRunResults = new List<VirtualWorkItem>();
                                        if (wiRuns != null)
                                        {
                                            foreach (var wirun in wiRuns)
                                            {
                                                // A run with null Links makes AddRange throw
                                                // ArgumentNullException. The outer catch logs it and
                                                // ends all further matching, and changes already
                                                // made are kept.
                                                wiRunResults.AddRange(wirun.Links);
                                            }
                                        }
                                        if (wiPoints != null)
                                        {
                                            foreach (var point in wiPoints)
                                            {

                                                VirtualWorkItem runResOld = new VirtualWorkItem();
                                                foreach (var runResNew in wiRunResults)
                                                {
                                                    // First() throws InvalidOperationException when a
                                                    // result lacks one of these properties, and a null
                                                    // Value throws on ToString. Either one ends the
                                                    // whole pass through the outer catch, and earlier
                                                    // plans and points stay updated.
                                                    var tmpPlanId = runResNew.VirtualProperties.Where(x => x.Name == "Plan Id").First().Value.ToString();
                                                    var tmpSuiteId = runResNew.VirtualProperties.Where(x => x.Name == "Suite Id").First().Value.ToString();
                                                    var tmpPointId = runResNew.VirtualProperties.Where(x => x.Name == "Test Point Id").First().Value.ToString();
                                                    // The ids are compared as strings with ordinal
                                                    // equality, so "10" and "010" do not match.
                                                    if (
                                                                tmpPointId != null &&
                                                                tmpSuiteId != null &&
                                                                tmpPlanId != null &&
                                                                tmpPlanId == planId &&
                                                                tmpSuiteId == suiteId &&
                                                                tmpPointId == point.Id
                                                       )
                                                    {
                                                        if (point.Links == null)
                                                        {
                                                            point.Links = new List<VirtualWorkItem>();
                                                        }
                                                        point.Links.Add(runResNew);
                                                        runResOld = runResNew;
                                                        break;
                                                    }
                                                }
                                                // Runs after every point, matched or not. On a match
                                                // it drops the matched result. With no match it
                                                // removes a fresh object and nothing changes.
                                                wiRunResults.Remove(runResOld);
                                            }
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

            myWatch.Stop();
            DebugLogger.LogInfo(string.Format("Time taken to update collection at RemoveTestRunsAndAddTestResultsInTestPoints() :: {0}:{1}:{2}", myWatch.Elapsed.Minutes, myWatch.Elapsed.Seconds, myWatch.Elapsed.Milliseconds));

            DebugLogger.LogInfo("WIProject.RemoveTestRunsAndAddTestResultsInTestPoints() End");
            return vwis;
        }

        /// <summary>
        /// Flattens the tree children-first like ConverthierarchicalToFlatList and records links
        /// for each item: one from 0 to the item's Uid and, below the top level, one from the
        /// parent's Uid. For plan Uid 1, suite Uid 2 and point Uid 3 the items come out as [point,
        /// suite, plan], with links (0,3), (2,3), (0,2), (1,2), (0,1).
        /// </summary>
        private Tuple<List<VirtualWorkItem>, List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo>> ConverthierarchicalDataToFlatList(List<VirtualWorkItem> vwis, VirtualWorkItem parent = null)
        {
            List<VirtualWorkItem> vwiList = new List<VirtualWorkItem>();
            List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo> wiLinks = new List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo>();
            Tuple<List<VirtualWorkItem>, List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo>> result;

            try
            {
                foreach (VirtualWorkItem vwi in vwis)
                {
                    // When a conversion here throws, it is logged and that item is not added to
                    // vwiList; the remaining siblings are still processed.
                    try
                    {
                        // Leaf and branch items get the same two links; a branch first appends its
                        // subtree's items and links.
                        if (vwi.Links == null || vwi.Links.Count == 0)
                        {
                            var parentUid = 0;
                            wiLinks.Add(
                                new Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo
                                {
                                    SourceId = parentUid,
                                    TargetId = Convert.ToInt32(vwi.Uid)
                                }
                                );
                            if (parent != null)
                            {
                                // parentUid is reassigned so that the second link's source is the
                                // parent's Uid.
                                parentUid = Convert.ToInt32(parent.Uid);
                                wiLinks.Add(
                                    new Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo
                                    {
                                        SourceId = parentUid,
                                        TargetId = Convert.ToInt32(vwi.Uid)
                                    }
                                    );
                            }
                            vwiList.Add(vwi);

                        }
                        else if (vwi.Links.Count > 0)
                        {
                            var childResults = ConverthierarchicalDataToFlatList(vwi.Links, vwi);
                            vwiList.AddRange(childResults.Item1);
                            wiLinks.AddRange(childResults.Item2);

                            var parentUid = 0;
                            wiLinks.Add(
                                new Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo
                                {
                                    SourceId = parentUid,
                                    TargetId = Convert.ToInt32(vwi.Uid)
                                }
                                );
                            if (parent != null)
                            {
                                parentUid = Convert.ToInt32(parent.Uid);
                                wiLinks.Add(
                                    new Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo
                                    {
                                        SourceId = parentUid,
                                        TargetId = Convert.ToInt32(vwi.Uid)
                                    }
                                    );
                            }

                            vwiList.Add(vwi);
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
            result = new Tuple<List<VirtualWorkItem>, List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkInfo>>(vwiList, wiLinks);

            return result;
        }

        /// <summary>
        /// Fetches without a date pattern and converts each top-level item with the overload that
        /// has no per-item catch. It then builds a matrix source whose rows carry nested links. A
        /// failure at any step is logged, and the empty source created at the start is returned.
        /// </summary>
        public HorizontalMatrixDataSource FetchVirtualWorkItemForTraceability(List<VirtualWorkItemDefinition> definitions)
        {
            HorizontalMatrixDataSource ds = new HorizontalMatrixDataSource();
            long time = DateTime.Now.Ticks;
            DebugLogger.LogStart("VirtualWorkItemQueryRunner", "FetchVirtualWorkItemForTraceability");
            try
            {
                List<VirtualWorkItem> results = FetchVirtualWorkItems(definitions);
                // The extra false argument selects the private overload that returns
                // List<WorkItem>. That type in turn selects the ConvertToHMDatasource overload
                // that follows VirtualLinks.
                List<WorkItem> workItems = ConvertToWorkItems(results, false);
                ds = ConvertToHMDatasource(workItems);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            time = DateTime.Now.Ticks - time;
            DateTime date = new DateTime(time);
            DebugLogger.LogInfo("Time taken to get my requests is: " + date.Minute.ToString() + "mins and " + date.Second.ToString() + "secs.");
            DebugLogger.LogEnd("VirtualWorkItemQueryRunner", "FetchVirtualWorkItemForTraceability");
            return ds;
        }

        /// <summary>
        /// Wraps each virtual item in a WorkItem built with the project and the collection's
        /// credentials. An item whose constructor throws is logged and left out, so the result can
        /// be shorter than the input but keeps input order.
        /// </summary>
        public List<IWorkItem> ConvertToWorkItems(List<VirtualWorkItem> virtualWorkItems)
        {
            DebugLogger.LogStart("VirtualWorkItemQueryRunner", "ConvertToWorkItems");
            long time = DateTime.Now.Ticks;
            List<IWorkItem> workItems = new List<IWorkItem>();
            try
            {
                foreach (VirtualWorkItem vw in virtualWorkItems)
                {
                    try
                    {
                        IWorkItem w = new WorkItem(vw, true, _wiProject, _teamProjectCollection.Credentials);
                        workItems.Add(w);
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
            time = DateTime.Now.Ticks - time;
            DateTime date = new DateTime(time);
            DebugLogger.LogInfo("Time taken to get my requests is: " + date.Minute.ToString() + "mins and " + date.Second.ToString() + "secs.");
            DebugLogger.LogEnd("VirtualWorkItemQueryRunner", "ConvertToWorkItems");
            return workItems;
        }

        /// <summary>
        /// Performs the same conversion with no catch: the first item that fails throws out of this
        /// method, and no list is returned.
        /// </summary>
        private List<WorkItem> ConvertToWorkItems(List<VirtualWorkItem> virtualWorkItems, bool b = false)
        {
            List<WorkItem> workItems = new List<WorkItem>();
            foreach (VirtualWorkItem vw in virtualWorkItems)
            {
                WorkItem w = new WorkItem(vw, true, _wiProject, _teamProjectCollection.Credentials);
                workItems.Add(w);
            }
            return workItems;
        }

        /// <summary>
        /// Builds one WorkItem per virtual item with the same constructor arguments and throws on
        /// the first failure.
        /// </summary>
        private List<WorkItem> ConvertVirtualWorkItemsToWorkItems(List<VirtualWorkItem> virtualWorkItems, bool b = false)
        {
            List<WorkItem> workItems = new List<WorkItem>();
            foreach (VirtualWorkItem vw in virtualWorkItems)
            {
                WorkItem w = new WorkItem(vw, true, _wiProject, _teamProjectCollection.Credentials);
                workItems.Add(w);
            }
            return workItems;
        }

        /// <summary>
        /// Produces one matrix row per work item; each row keeps the empty links source from
        /// ConvertToHorizontalMatrixWIModel and gets no nested links.
        /// </summary>
        private HorizontalMatrixDataSource ConvertToHMDatasource(List<IWorkItem> workItems, bool addAsLink = false)
        {
            HorizontalMatrixDataSource hmDataSource = new HorizontalMatrixDataSource();

            foreach (IWorkItem workItem in workItems)
            {
                HorizontalMatrixWIModel hmWIModel = new HorizontalMatrixWIModel();
                hmWIModel = ConvertToHorizontalMatrixWIModel(workItem);
                hmDataSource.Add(hmWIModel);
            }
            return hmDataSource;
        }

        /// <summary>
        /// Produces one row per work item; when the work item has VirtualLinks, the row's empty
        /// links source is replaced by the converted link tree.
        /// </summary>
        private HorizontalMatrixDataSource ConvertToHMDatasource(List<WorkItem> workItems, bool addAsLink = false)
        {
            HorizontalMatrixDataSource hmDataSource = new HorizontalMatrixDataSource();

            foreach (WorkItem workItem in workItems)
            {
                HorizontalMatrixWIModel hmWIModel = new HorizontalMatrixWIModel();
                hmWIModel = ConvertToHorizontalMatrixWIModel(workItem);
                if (workItem.VirtualLinks != null && workItem.VirtualLinks.Count > 0)
                {
                    hmWIModel.links = ConvertLinksToHMDatasource(workItem.VirtualLinks, true);
                }
                hmDataSource.Add(hmWIModel);
            }
            return hmDataSource;
        }

        /// <summary>
        /// Converts a link list to rows recursively, with depth following each item's VirtualLinks.
        /// Every row at every depth is tagged with linkType "vLink" and linkRefName "VirtualLink".
        /// A failing WorkItem constructor is not caught here.
        /// </summary>
        private HorizontalMatrixDataSource ConvertLinksToHMDatasource(List<VirtualWorkItem> collection, bool addAsLink = false)
        {
            HorizontalMatrixDataSource source = new HorizontalMatrixDataSource();

            for (int i = 0; i < collection.Count; i++)
            {
                VirtualWorkItem vw = collection[i];
                WorkItem workItem = new WorkItem(vw, true, _wiProject, _teamProjectCollection.Credentials);
                HorizontalMatrixWIModel horizontalMatrixWIModel = new HorizontalMatrixWIModel();
                horizontalMatrixWIModel = ConvertToHorizontalMatrixWIModel(workItem);
                horizontalMatrixWIModel.linkType = "vLink";
                horizontalMatrixWIModel.linkRefName = "VirtualLink";
                if (workItem.VirtualLinks != null && workItem.VirtualLinks.Count > 0)
                {
                    horizontalMatrixWIModel.links = ConvertLinksToHMDatasource(workItem.VirtualLinks, true);
                }
                source.Add(horizontalMatrixWIModel);
            }

            return source;
        }

        /// <summary>
        /// Returns null for a null input. Every row gets state "open" whatever the item's own
        /// state, an empty links source, and one name/value pair per readable field.
        /// </summary>
        public HorizontalMatrixWIModel ConvertToHorizontalMatrixWIModel(IWorkItem workItem)
        {
            if (workItem == null)
                return null;
            HorizontalMatrixWIModel hmWIModel = new HorizontalMatrixWIModel
            {
                wiType = workItem.Type,
                id = workItem.Id,
                title = workItem.Title,
                state = "open",
                links = new HorizontalMatrixDataSource()
            };

            hmWIModel.customFields = GetHorizontalCustomFields(workItem);

            return hmWIModel;
        }

        /// <summary>
        /// A field whose Value is null throws on ToString; this is logged and only that field is
        /// skipped, so the list keeps the order of the remaining fields.
        /// </summary>
        private List<Tuple<string, string>> GetHorizontalCustomFields(IWorkItem workItem)
        {
            List<Tuple<string, string>> customFields = new List<Tuple<string, string>>();

            try
            {
                for (int i = 0; i < workItem.Fields.Count; i++)
                {
                    try
                    {
                        IField field = workItem.Fields[i];
                        Tuple<string, string> customField = new Tuple<string, string>(field.Name, field.Value.ToString());
                        customFields.Add(customField);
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
            return customFields;
        }

        /// <summary>
        /// Builds a fetcher tree shaped like the definition tree. The factory sees each definition
        /// with its own children, and child fetchers are attached after creation. A definition
        /// whose fetcher fails to build is logged and dropped with its whole subtree, and a null
        /// list gives an empty result.
        /// </summary>
        private List<IVirtualWorkItemFetcher> GetVirtualWorkItemFetcherRecursively(List<VirtualWorkItemDefinition> definition)
        {
            List<IVirtualWorkItemFetcher> fetchers = new List<IVirtualWorkItemFetcher>();
            try
            {
                foreach (var item in definition)
                {
                    try
                    {
                        IVirtualWorkItemFetcher fetcher = VirtualWorkItemFactory.GetVirtualWorkItemFetcher(item, _wiProject, item.Children);
                        if (item.Children != null && item.Children.Count > 0)
                        {
                            fetcher.Children = GetVirtualWorkItemFetcherRecursively(item.Children);
                        }
                        fetchers.Add(fetcher);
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

            return fetchers;
        }

        /// <summary>
        /// Walks the fetchers depth-first and threads one value through them: each Fetch gets the
        /// previous result as parentData. A fetcher with children passes its own result down and
        /// takes back the subtree's final result. Siblings therefore chain, so the second sibling
        /// receives what the first sibling's subtree produced. virtualData is the shared cache, and
        /// childData is always passed as null.
        /// </summary>
        private List<VirtualWorkItem> FetchVirtualWorkItemRecursively
        (
            ref VirtualDataCache virtualData,
            IVirtualWorkItemFetcher parentfetcher = null,
            List<IVirtualWorkItemFetcher> childFetchers = null,
            object parentData = null,
            object childData = null,
            Random random = null,
            DateTimePatternInfo dateTimePatternInfo = null
        )
        {

            try
            {
                if (childFetchers != null)
                {

                    foreach (IVirtualWorkItemFetcher childFetcher in childFetchers)
                    {
                        // The first fetch gets no parent fetcher or parent data. Later fetches get
                        // the parentfetcher given to this call, not the previous sibling.
                        if (parentData == null)
                        {
                            parentData = childFetcher.Fetch(virtualData, null, childFetcher.Children, null, null, random, dateTimePatternInfo);
                        }
                        else
                        {
                            parentData = childFetcher.Fetch(virtualData, parentfetcher, childFetcher.Children, parentData, null, random, dateTimePatternInfo);
                        }
                        if (childFetcher.Children != null && childFetcher.Children.Count > 0)
                        {
                            // The recursive call returns a List<VirtualWorkItem> or null, which
                            // replaces parentData; a null here makes the next sibling start as if
                            // it were the first.
                            parentData = FetchVirtualWorkItemRecursively(ref virtualData, childFetcher, childFetcher.Children, parentData, null, random, dateTimePatternInfo);
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                // An exception stops the walk, and the method then returns the last value stored
                // in parentData.
                DebugLogger.LogError(ex);
            }
            // The as-cast gives null when the final value is not a List<VirtualWorkItem>, and also
            // when no fetchers were given and parentData was null.
            return parentData as List<VirtualWorkItem>;
        }
    }
}
