/*
 * Reads work items and test case data for one project and wraps the results for callers. Work item
 * lookups refresh the store cache, batch-read the requested ids with this project's id as a hint,
 * run a field query, and keep or drop each row depending on whether it belongs to this project or
 * any project is allowed. GetItems and GetItem attach an update id to each wrapper, while the
 * traceability path fetches raw store items and converts them in parallel chunks of ten. Query and
 * most test case methods build a runner from the project's collection, name and credentials and
 * delegate to it, with test steps merged in separately when the configuration calls for it. Most
 * methods log failures and return what they have; GetItems, GetItem and GetWorkItemLinkInfo log
 * and rethrow authorization failures instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.Client;
using System.Threading.Tasks;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.Server;
using System.Data;
using Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models;

namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// This class implements functionality of IWIProject.
    /// <para></para>
    /// An abstraction to TFS project and default implementation to Azure project.
    /// </summary>
    internal partial class WIProject : IWIProject, IDisposable
    {
        /// <summary>
        ///     Gets the Work Items
        /// </summary>
        /// <param name="ids">id/array of WI ids</param>
        /// <param name="skipWiOfflineVersion"></param>
        /// <param name="anyProject"></param>
        /// <param name="query"></param>
        /// <param name="shouldGetUpdateID"></param>
        /// <returns>The requested Work Items</returns>
        public IList<IWorkItem> GetItems(int[] ids, bool skipWiOfflineVersion, bool anyProject, string query = null, bool shouldGetUpdateID = true, bool useCacheUpdates = true)
        {
            // The result keeps one slot per row of the batch query. A row that is empty, belongs
            // to another project while anyProject is false, or fails to wrap is stored as null
            // rather than skipped, so the result stays aligned with the query output.
            Helper.IsNull(ids);
            WorkItemCollection workItems = null;
            IList<IWorkItem> wiCollection = new List<IWorkItem>();
            try
            {
                _project.Store.RefreshCache();

                BatchReadParameterCollection batchRead = new BatchReadParameterCollection();
                for (int i = 0; i < ids.Length; i++)
                {
                    // Each id is added inside its own try, so an id that fails the check or
                    // construction is logged and left out while the rest of the batch still runs.
                    // Every parameter carries this project's id as the hint.
                    try
                    {
                        Helper.IsNull(ids[i]);
                        BatchReadParameter bP = new BatchReadParameter(ids[i])
                        {
                            ProjectHint = _project.Id
                        };
                        batchRead.Add(bP);
                    }
                    catch (Exception exception)
                    {
                        Helper.Log(LogLevel.Error, exception);
                    }
                }

                // A caller query only changes the fields loaded for the batch. When none is given,
                // the default selects id, type, state, assignee, title and team project.
                if (string.IsNullOrEmpty(query))
                {
                    query = "SELECT [System.Id], [System.WorkItemType], [System.State], [System.AssignedTo], [System.Title], [System.TeamProject] FROM WorkItems";
                }
                workItems = _project.Store.Query(batchRead, query);
                // Maps a work item id to the value handed to the wrapper as its update id. It
                // stays empty when update ids aren't requested or no non-empty item came back.
                var wiIdsAndChangeDates = new Dictionary<int, int>();
                var arrayTuples = new List<Tuple<int, DateTime, int?, DateTime?>>();
                // Update ids are fetched in one call for all non-empty rows. Each tuple holds the
                // id and changed date, with the two optional slots left null. Moved or deleted
                // items are only logged here and get no tuple, so they have no map entry.
                if (shouldGetUpdateID)
                {
                    foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem wi in workItems)
                    {
                        bool emptyWI = CheckForEmptyWiObject(wi);
                        if (emptyWI)
                        {
                            DebugLogger.LogDebug(
                                $"This work item {wi.Id.ToString()} has been moved or deleted.");
                        }
                        else
                        {
                            arrayTuples.Add(new Tuple<int, DateTime, int?, DateTime?>(wi.Id, wi.ChangedDate, null, null));
                        }
                    }

                }

                if (arrayTuples.Count > 0)
                {
                    // Whether cached update values may be used is decided inside
                    // GetWorkItemsUpdateIds through useCacheUpdates.
                    wiIdsAndChangeDates = GetWorkItemsUpdateIds(arrayTuples, useCacheUpdates);
                }

                if ((null != workItems && workItems.Count > 0))
                {
                    // With anyProject, an item from any project is accepted, but an empty object
                    // becomes null. Without it, only items whose project id matches this project
                    // are wrapped. When update ids aren't wanted, -1 is passed in their place;
                    // otherwise the value is looked up by id, and a row missing from the map
                    // throws KeyNotFoundException.
                    for (int i = 0; i < workItems.Count; i++)
                    {
                        try
                        {
                            if (anyProject)
                            {
                                bool emptyWI = CheckForEmptyWiObject(workItems[i]);
                                if (emptyWI)
                                {
                                    wiCollection.Add(null);
                                }
                                else if (!shouldGetUpdateID)
                                {
                                    wiCollection.Add(new WorkItem(workItems[i], skipWiOfflineVersion, this, _teamProjectCollection.Credentials, -1, shouldGetUpdateID));
                                }
                                else
                                {
                                    wiCollection.Add(new WorkItem(workItems[i], skipWiOfflineVersion, this, _teamProjectCollection.Credentials, wiIdsAndChangeDates[workItems[i].Id], true));
                                }
                            }
                            else if ((workItems[i].Project.Id == _project.Id))
                            {
                                if (!shouldGetUpdateID)
                                {
                                    wiCollection.Add(new WorkItem(workItems[i], skipWiOfflineVersion, this, _teamProjectCollection.Credentials, -1, shouldGetUpdateID));
                                }
                                else
                                {
                                    wiCollection.Add(new WorkItem(workItems[i], skipWiOfflineVersion, this, _teamProjectCollection.Credentials, wiIdsAndChangeDates[workItems[i].Id], true));
                                }
                            }
                            else
                            {
                                //This condition will generate some null elements inside list as part batch query returns WI's based on configuration
                                //like if we want request 2 wis and if project of one wi is configured in the 
                                //system then containing collection will have null item corresponding 
                                //to that ID
                                wiCollection.Add(null);
                            }
                        }
                        catch (Exception)
                        {
                            // A failure while wrapping one row, including that missing-key case,
                            // costs only that row, which becomes null, and the loop moves on.
                            wiCollection.Add(null);
                        }
                    }
                }
            }
            catch (TeamFoundationServerUnauthorizedException e)
            {
                // An authorization failure is logged and rethrown so the caller sees it. Any other
                // failure is logged and the wrappers built so far are returned, which may be fewer
                // than the rows.
                DebugLogger.LogError(e);
                throw;
            }
            catch (Exception e)
            {
                Helper.Log(LogLevel.Error, e);
            }
            return wiCollection;
        }


        /// <summary>
        /// Gets the items and changes for Traceability
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="traverseLinks"></param>
        /// <returns></returns>
        public TraceabilityWIModelCollection GetItemsForTraceability(int[] ids, bool traverseLinks, bool anyProject)
        {
            // Unlike GetItems, this returns one model per item that GetTFSWorkItems kept, with no
            // null placeholders. The order of the result depends on when each parallel chunk
            // finishes, not on the order of ids.
            Helper.IsNull(ids);
            TraceabilityWIModelCollection result = new TraceabilityWIModelCollection();
            try
            {
                var wiCollection = GetTFSWorkItems(ids, anyProject);

                var AmountOfWorkItems = wiCollection.Count;
                var parallelProcesingQueue = new List<List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem>>();
                // Items are split into chunks of at most ten. For 23 items the ranges start at 0,
                // 10 and 20, and the last one is sized Math.Min(10, 23 - 20) = 3.
                var queueSize = 10;
                var i = 0;
                while (i < AmountOfWorkItems)
                {
                    parallelProcesingQueue.Add(wiCollection.GetRange(i, Math.Min(queueSize, (wiCollection.Count - i))));
                    i += queueSize;
                }

                // Each chunk is converted on its own task. The lock on result lets only one task
                // append at a time. Any exception, including the AggregateException the parallel
                // loop raises, is logged, and the partly filled result is returned.
                Parallel.ForEach(parallelProcesingQueue, wiList =>
                {
                    var wiItemResult = QueryRunnerForTraceability.ConvertToTraceabilityWIModel(wiList, traverseLinks);
                    lock (result)
                    {
                        result.AddRange(wiItemResult);
                    }
                });
            }
            catch (Exception e)
            {
                Helper.Log(LogLevel.Error, e);
            }
            return result;
        }

        /// <summary>
        /// Gets the WIs from the TFS
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="anyProject"></param>
        /// <returns></returns>
        private List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> GetTFSWorkItems(int[] ids, bool anyProject)
        {
            // Uses the same batch read as GetItems with the default field list, but returns the
            // raw store items. Rows are omitted rather than nulled, so the list can be shorter
            // than ids and does not line up with them.
            Helper.IsNull(ids);
            WorkItemCollection query_results = null;
            List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> wiCollection = new List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem>();
            try
            {
                _project.Store.RefreshCache();

                BatchReadParameterCollection batchRead = new BatchReadParameterCollection();
                for (var i = 0; i < ids.Length; i++)
                {
                    try
                    {
                        Helper.IsNull(ids[i]);

                        BatchReadParameter bP = new BatchReadParameter(ids[i])
                        {
                            ProjectHint = _project.Id
                        };
                        batchRead.Add(bP);
                    }
                    catch (Exception ex)
                    {
                        Helper.Log(LogLevel.Error, ex);
                    }
                }
                string query = "SELECT [System.Id], [System.WorkItemType], [System.State], [System.AssignedTo], [System.Title], [System.TeamProject] FROM WorkItems";
                query_results = _project.Store.Query(batchRead, query);

                if ((null != query_results && query_results.Count > 0))
                {
                    // With anyProject, only empty objects are dropped. Otherwise a row is kept
                    // only when its project id equals this project's id, and empty rows are not
                    // checked separately. The empty catch drops a row whose check throws, without
                    // logging it.
                    for (var i = 0; i < query_results.Count; i++)
                    {
                        try
                        {
                            if (anyProject)
                            {
                                bool emptyWI = CheckForEmptyWiObject(query_results[i]);
                                if (!emptyWI)
                                {

                                    wiCollection.Add(query_results[i]);

                                }
                            }
                            else if ((query_results[i].Project.Id == _project.Id))
                            {
                                wiCollection.Add(query_results[i]);
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // There is no authorization rethrow here: every failure is logged and the items
                // collected so far are returned.
                Helper.Log(LogLevel.Error, e);
            }
            return wiCollection;
        }
        /// <summary>
        ///     Gets work item at latest revision of given Id.
        ///     <para></para>
        ///     Note : returns null if cannot find or any error happens while reading WI.
        /// </summary>
        /// <param name="id">WI Id.</param>
        /// <param name="revision">Revision of WI. Use -1 if latest revision is to be retrieved.</param>
        /// <returns>WI revision.</returns>
        public IWorkItem GetItem(int id, int revision)
        {
            return GetItem(id, revision, false, false);
        }

        /// <summary>
        /// Same as the two-argument overload, except that the caller may accept an item from
        /// another project. Both pass false for skipWiOfflineVersion.
        /// </summary>
        public IWorkItem GetItem(int id, int revision, bool anyProject)
        {
            return GetItem(id, revision, false, anyProject);
        }
        /// <summary>
        ///     Gets work item at latest revision of given Id.
        /// </summary>
        /// <param name="id">WI Id.</param>
        /// <param name="revision">Revision of WI. Use -1 if latest revision is to be retrieved.</param>
        /// <param name="skipWiOfflineVersion"></param>
        /// <param name="anyProject"></param>
        /// <returns>WI revision.</returns>
        public IWorkItem GetItem(int id, int revision, bool skipWiOfflineVersion, bool anyProject)
        {
            Helper.IsNull(id);
            Helper.IsNull(revision);
            Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem wi = null;
            IWorkItem wrapWI = null;
            try
            {
                _project.Store.RefreshCache();
                var workItem = _project.Store.GetWorkItem(id, revision);
                wi = workItem;
                // Both branches wrap the item the same way, with the update id from
                // GetWorkItemUpdateId built from the item's id, changed date and revision plus
                // DateTime.MinValue. Without anyProject, an item from another project leaves the
                // result null.
                if (anyProject)
                {
                    wrapWI = new WorkItem(wi, skipWiOfflineVersion, this, _teamProjectCollection.Credentials, GetWorkItemUpdateId(wi.Id, wi.ChangedDate, wi.Revision, DateTime.MinValue), true);
                }
                else
                {
                    if (wi.Project.Id == _project.Id)
                        wrapWI = new WorkItem(wi, skipWiOfflineVersion, this, _teamProjectCollection.Credentials, GetWorkItemUpdateId(wi.Id, wi.ChangedDate, wi.Revision, DateTime.MinValue), true);
                }
            }
            catch (TeamFoundationServerUnauthorizedException e)
            {
                // Authorization failures propagate after logging. Any other error is logged and
                // null is returned, as the summary above notes.
                DebugLogger.LogError(e);
                throw;
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            return wrapWI;
        }

        /// <summary>
        /// Gets the work items by using IWIProject.Query
        /// </summary>
        /// <param name="queryString"></param>
        /// <param name="transformToList"></param>
        /// <param name="top"></param>
        /// <param name="shouldGetUpdateID"></param>
        /// <returns></returns>
        public IList<IWorkItem> GetWorkItemsByQuery(string queryString, bool transformToList = true, int top = 0, bool shouldGetUpdateID = true, bool useCacheUpdates = true)
        {
            Helper.IsNull(queryString);

            IList<IWorkItem> items = new List<IWorkItem>();
            // Each call builds a fresh runner from the store's project collection, the project
            // name, this project, the collection credentials and the client. The query options are
            // passed through unchanged.
            QueryRunner runner = new QueryRunner(_project.Store.TeamProjectCollection, _project.Name, this,
                _teamProjectCollection.Credentials, _tfsClient);
            IWIQueryResult result = runner.RunQuery(queryString, transformToList, top, shouldGetUpdateID, useCacheUpdates);
            // When the result's IsTree is null, its items are not read and an empty list is
            // returned. Otherwise the work items are copied into a new list.
            if (result.IsTree != null)
            {
                items = result.WorkItems.ToList();
            }

            return items;
        }

        /// <summary>
        /// Returns the WI Link Type of a Query.
        /// </summary>
        /// <param name="queryString"></param>
        /// <returns></returns>
        public WiQueryType GetQueryType(string queryString)
        {

            DebugLogger.LogDebug($"WIProject.GetQueryType(): Start");
            // The value stays 0 when no branch below matches, for example a tree query that is not
            // a link query, or when building the Query throws. So 0 is what callers get for
            // anything unclassified.
            WiQueryType queryType = 0;
            try
            {
                // Unlike GetWorkItemLinkInfo, this Query is built with the parameter dictionary
                // produced for this project's name.
                var queryWI = new Query(_project.Store, queryString, TFSUtility.GetParamsDictionary(_project.Name));
                // Worked cases: IsLinkQuery true with IsTreeQuery false gives LinkQuery; both true
                // gives LinkQueryWrongFormat; both false gives SimpleFlatQuery.
                if (queryWI != null)
                {
                    //Haven’t received any of links argument
                    if (queryWI.IsLinkQuery && !queryWI.IsTreeQuery)
                        queryType = WiQueryType.LinkQuery;
                    //Received link argument as None
                    else if (queryWI.IsLinkQuery && queryWI.IsTreeQuery)
                        queryType = WiQueryType.LinkQueryWrongFormat;
                    //Proper FlatQuery
                    //Received link argument only
                    else if (!queryWI.IsLinkQuery && !queryWI.IsTreeQuery)
                        queryType = WiQueryType.SimpleFlatQuery;
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogDebug($"WIProject.GetQueryType(): End");
            return queryType;
        }

        /// <summary>
        /// Gets valid WI id corresponding to the WI with different type
        /// </summary>
        /// <param name="workItemsIds"></param>
        /// <returns></returns>
        public List<int> GetValidWorkItemsIds(List<int> workItemsIds)
        {
            // An empty input skips the runner call and returns an empty list. A null input or a
            // runner failure is logged and also yields an empty list, since the Count check sits
            // inside the try.
            List<int> valideWIList = new List<int>();

            DebugLogger.LogDebug($"WIProject.GetValidWorkItemsIds(): Start");
            try
            {
                QueryRunner runner = new QueryRunner(_project.Store.TeamProjectCollection, _project.Name, this,
                               _teamProjectCollection.Credentials, _tfsClient);
                if (workItemsIds.Count > 0)
                {
                    valideWIList = runner.RunQueryValidWorkItemsIds(workItemsIds);
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogDebug($"WIProject.GetValidWorkItemsIds(): End");

            return valideWIList;
        }

        /// <summary>
        /// Fetches WI Link info for a given Tree/LinkQuery.
        /// </summary>
        /// <param name="queryString">query to search link info for.</param>
        /// <returns>Information regarding links</returns>
        public List<IWorkItemLinkDetail> GetWorkItemLinkInfo(string queryString)
        {
            Helper.IsNull(queryString);
            // The Query is built outside the try, so a query string the store rejects throws
            // straight to the caller instead of being logged.
            Microsoft.TeamFoundation.WorkItemTracking.Client.Query query = new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(_project.Store, queryString);

            List<IWorkItemLinkDetail> collection = new List<IWorkItemLinkDetail>();

            try
            {
                //Send request only if this is a link query.
                bool proceed = query.IsLinkQuery || query.IsTreeQuery;
                if (proceed)
                {
                    List<int> lstwiLinkTypeIds = new List<int>();
                    List<WorkItemLinkInfo> wiLinks = query.RunLinkQuery().ToList();
                    if (wiLinks != null && wiLinks.Count > 0)
                    {
                        //this statement will remove some invalid WItems from query result
                        //it some times return links with sourceID = 0 which is invalid item.
                        wiLinks = wiLinks.FindAll(x => x.SourceId > 0);

                        // Link types are resolved once per distinct type id rather than once per
                        // link. For links with type ids 2, 2 and -2, the store is asked only for 2
                        // and -2, and each link then takes its type from that short list.
                        lstwiLinkTypeIds = wiLinks.Select(x => x.LinkTypeId).ToList();
                        lstwiLinkTypeIds = lstwiLinkTypeIds.Distinct().ToList();
                        WorkItemLinkTypeEnd type = null;
                        List<WorkItemLinkTypeEnd> lstLinkTypes = new List<WorkItemLinkTypeEnd>();
                        for (int i = 0; i < lstwiLinkTypeIds.Count; i++)
                        {
                            type = _project.Store.WorkItemLinkTypes.LinkTypeEnds.GetById(lstwiLinkTypeIds[i]);
                            if (type != null && !lstLinkTypes.Contains(type))
                            {
                                lstLinkTypes.Add(type);
                            }
                        }
                        // A link whose type id the store did not resolve still gets a detail, with
                        // a null type. Only links with a source id above zero reach this loop.
                        for (int i = 0; i < wiLinks.Count; i++)
                        {
                            var wiLink = wiLinks[i];
                            type = lstLinkTypes.FirstOrDefault(x => x.Id == wiLink.LinkTypeId);
                            collection.Add(new WorkItemLinkDetail(wiLink, type));
                        }
                    }
                }
            }
            catch (TeamFoundationServerUnauthorizedException e)
            {
                // Authorization failures are rethrown after logging. Other errors are logged and
                // the details built before the failure are returned.
                DebugLogger.LogError(e);
                throw;
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            return collection;
        }

        /// <summary>
        /// IWIProject.Query
        /// </summary>
        /// <param name="queryString"></param>
        /// <param name="ids"></param>
        /// <param name="transformToList"></param>
        /// <returns></returns>
        public IList<IWorkItem> GetWorkItemsByQuery(string queryString, string ids, bool transformToList = true)
        {
            Helper.IsNull(queryString);


            IList<IWorkItem> items = new List<IWorkItem>();
            QueryRunner runner = new QueryRunner(_project.Store.TeamProjectCollection, _project.Name, this,
                _teamProjectCollection.Credentials, _tfsClient);
            // Works like the other overload but passes the ids string to a different RunQuery
            // overload and has no top or update-id options. As there, an IsTree of null yields an
            // empty list.
            IWIQueryResult result = runner.RunQuery(queryString, ids, transformToList);
            if (result.IsTree != null)
            {
                items = result.WorkItems.ToList();
            }
            return items;
        }

        /// <summary>
        /// Gets the TestCase Details
        /// </summary>
        /// <param name="testCaseIds"></param>
        /// <param name="fetchTestResults"></param>
        /// <param name="fetchTestCaseSteps"></param>
        /// <param name="fetchSubSharedSteps"></param>
        /// <param name="fetchParameterValues"></param>
        /// <param name="revIds"></param>
        /// <returns></returns>
        public TestCaseDetailedCollection GetTestCaseDetailsFromTestProject(List<int> testCaseIds, bool fetchTestResults, bool fetchTestCaseSteps, bool fetchSubSharedSteps = false, bool fetchParameterValues = false, bool fetchDetailedResult=false, List<int> revIds = null)
        {
            // Null or empty ids return null, not an empty collection, after a warning. Otherwise
            // every flag and revIds are forwarded to a fresh runner.
            if (testCaseIds == null || testCaseIds.Count == 0)
            {
                Helper.Log(LogLevel.Warn, "DetailsFromTestProject(): null testCaseIds");
                return null;
            }

            TestCaseDetailedCollection detailedCollection = new TestCaseDetailedCollection();
            QueryRunnerForTestManagementProject runner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            detailedCollection = runner.GetTestCaseDetails(testCaseIds, revIds, fetchTestResults, fetchTestCaseSteps, fetchSubSharedSteps, fetchParameterValues, fetchDetailedResult);

            //in case of Web Client call, we need to get Test Steps needed in TestCaseDetailedInfo Model from another source.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Rest) && !CommonUtility.HasConfigurationState(ConfigurationStateFields.TestCaseCopyStepsRequired))
            {
                // Steps are merged from GetTestSteps only when the Rest configuration state is set
                // and TestCaseCopyStepsRequired is not. Otherwise the runner's collection is
                // returned as is.
                detailedCollection = GetTestStepsAndUpdateModel(testCaseIds, detailedCollection, fetchSubSharedSteps,
                    fetchParameterValues, revIds);
            }
            return detailedCollection;
        }


        /// <summary>
        /// Gets the TestSteps with Shared Steps in any TestCase (from IStep dynamic xml returned for WebClient)
        /// </summary>
        /// <param name="testcaseIds"></param>
        /// <param name="collection"></param>
        /// <param name="fetchSubSharedSteps"></param>
        /// <param name="fetchParameterValues"></param>
        /// <returns></returns>
        private TestCaseDetailedCollection GetTestStepsAndUpdateModel(List<int> testcaseIds, TestCaseDetailedCollection collection, bool fetchSubSharedSteps, bool fetchParameterValues, List<int> revIds)
        {
            //get the steps which contain shared step as well from another source
            DebugLogger.LogStart("WIProject", "GetTestStepsAndUpdateModel");
            try
            {
                // Get the Test Steps
                var detailedCollection = GetTestSteps(testcaseIds, fetchSubSharedSteps, fetchParameterValues, revIds);
                if (detailedCollection != null)
                {
                    DebugLogger.LogInfo("detailedCollection.Count: " + detailedCollection.Count);
                }
                if (collection != null)
                {
                    DebugLogger.LogInfo("collection.Count" + collection.Count);
                }

                // A null or empty runner collection is replaced wholesale by the step collection,
                // which may itself be null.
                if (collection == null || collection.Count == 0)
                {
                    DebugLogger.LogInfo("No result info");
                    collection = detailedCollection;
                }
                else
                {
                    DebugLogger.LogInfo("Found result info");
                    //attach the test steps to the detailed collection
                    foreach (var info in collection)
                    {
                        //Find corresponding test steps in details collection and attach to testresult.
                        TestCaseDetailedInfo temp = detailedCollection.Find(x => x.TestCaseID == info.TestCaseID);
                        if (temp != null)
                        {
                            info.Steps = temp.Steps;
                            detailedCollection.Remove(temp);
                        }
                    }
                    //Anyother unmatched items shoud be in the result which does not have test plans. Add them.
                    if (detailedCollection.Count > 0)
                    {
                        collection.AddRange(detailedCollection);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged, and the collection is returned in whatever state the
                // merge reached, so some entries may already carry steps and others not.
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd("WIProject", "GetTestStepsAndUpdateModel");
            return collection;
        }
        /// <summary>
        /// Reads test steps from the given xml through GetTestSteps with the caller's flags. A
        /// failure is logged and null is returned instead of propagating.
        /// </summary>
        private TestCaseDetailedInfo GetTestStepsAndUpdateModelWebAPI(string xml, bool fetchSubSharedSteps, bool fetchParameterValues)
        {
            DebugLogger.LogStart("WIProject", "GetTestStepsAndUpdateModel");
            TestCaseDetailedInfo resultInfo = null;
            try
            {
                // Get the Test Steps
                resultInfo = GetTestSteps(xml, fetchSubSharedSteps, fetchParameterValues);

            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd("WIProject", "GetTestStepsAndUpdateModel");
            return resultInfo;
        }

        /// <summary>
        /// Gets the Test Case Steps from Test Project for Web Client call.
        /// </summary>
        /// <param name="testCaseID"></param>
        /// <param name="revisionID"></param>
        /// <returns></returns>
        public TestCaseDetailedInfo GetTestCaseStepsFromTestProject(int testCaseID, int revisionID)
        {
            TestCaseDetailedInfo testCaseDetailedInfo = null;
            // Each call builds a new runner for this project with the collection credentials.
            // Nothing is cached here and no exception is caught.
            QueryRunnerForTestManagementProject runner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            testCaseDetailedInfo = runner.GetTestCaseSteps(testCaseID, revisionID);
            return testCaseDetailedInfo;
        }
        /// <summary>
        /// Gets the Test Case Steps from Test Project for Web Client call.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public TestCaseDetailedInfo GetTestCaseStepsFromTestProjectWebAPI(string xml)
        {
            TestCaseDetailedInfo testCaseDetailedInfo = null;
            QueryRunnerForTraceability runner = new QueryRunnerForTraceability(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            // Both flags are fixed to true, so sub shared steps and parameter values are always
            // requested when the xml is read.
            testCaseDetailedInfo = GetTestStepsAndUpdateModelWebAPI(xml, true, true);
            return testCaseDetailedInfo;
        }

        /// <summary>
        /// Gets the TestCase Collection from Test Project for Web Client call.
        /// </summary>
        /// <param name="testCaseId"></param>
        /// <param name="revisionId"></param>
        /// <param name="fetchSubSharedSteps"></param>
        /// <returns></returns>
        public TestCaseDetailedCollection GetTestCaseCollectionFromTestProject(List<int> testCaseId, List<int> revisionId, bool fetchSubSharedSteps = false)
        {
            DebugLogger.LogStart("WIProject", "GetTestCaseCollectionFromTestProject");
            TestCaseDetailedCollection testCaseColl = null;
            // The ids and revision ids are passed through unchanged, and the runner's collection
            // is returned as is. Exceptions are not caught between the start and end log calls.
            QueryRunnerForTestManagementProject runner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            testCaseColl = runner.GetTestCaseCollection(testCaseId, revisionId, fetchSubSharedSteps);
            DebugLogger.LogEnd("WIProject", "GetTestCaseCollectionFromTestProject");
            return testCaseColl;
        }

        /// <summary>
        /// Delegates to the runner's web API method with the result, step and sub shared step
        /// flags. The three remaining runner arguments are fixed to false, false and null.
        /// </summary>
        public TestCaseDetailedCollection GetTestCaseDeatilFromTestProjectWebApi(List<int> testCaseIDs, bool fetchTestResults, bool fetchTestSteps, bool fetchSubSharedSteps = false, bool fetchParameterValues = false)
        {
            TestCaseDetailedCollection testCaseDetailsWebAPI = null;
            QueryRunnerForTestManagementProject runner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            testCaseDetailsWebAPI = runner.GetTestCaseDetailsFromWebApi(testCaseIDs, fetchTestResults, fetchTestSteps, fetchSubSharedSteps, false,false,null);
            return testCaseDetailsWebAPI;
        }

        /// <summary>
        /// Both id lists are passed unchanged to a fresh runner and its collection is returned
        /// without checks. Exceptions reach the caller.
        /// </summary>
        public TestCaseDetailedCollection GetTestCaseResultLinkInfoFromServer(List<int> testCaseIDs, List<int> linkedWIIDs)
        {
            TestCaseDetailedCollection collection = null;
            QueryRunnerForTestManagementProject runner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            collection = runner.GetTestCaseResultLinkInfo(testCaseIDs, linkedWIIDs);
            return collection;
        }


        /// <summary>
        /// Gets the SharedSteps from Test Project. Not applicable for WebClient (as the API for Shared Steps don't exist in Azure)
        /// </summary>
        /// <param name="wiIDs"></param>
        /// <returns></returns>
        public TestCaseDetailedCollection GetSharedStepsDetailFromTestProject(List<int> wiIDs)
        {
            // Null or empty input returns null after a warning rather than an empty collection.
            // The collection created below is replaced by the runner's result.
            if (wiIDs == null || wiIDs.Count == 0)
            {
                Helper.Log(LogLevel.Warn, "GetSharedStepsDetailFromTestProject(): null workitem IDs");
                return null;
            }
            TestCaseDetailedCollection detailedCollection = new TestCaseDetailedCollection();
            QueryRunnerForTestManagementProject runner = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            detailedCollection = runner.GetSharedStepsDetails(wiIDs);
            return detailedCollection;
        }

        /// <summary>
        /// Gets the TraceabilityDataSource for given query
        /// </summary>
        /// <param name="tmCustomField"></param>
        /// <returns></returns>
        public TraceabilityGridDataSource GetTraceabilityDataSource(TraceabilityMatrixQueryTypeField tmCustomField)
        {
            // The traceability runner takes the project collection, name, this project and
            // credentials, but not the client that QueryRunner receives. It runs the matrix query
            // described by the custom field.
            QueryRunnerForTraceability runner = new QueryRunnerForTraceability(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            return runner.RunQuery(tmCustomField);
        }
    }
}
