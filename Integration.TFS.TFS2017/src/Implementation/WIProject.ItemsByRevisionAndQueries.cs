/*
 * Fetches work items from the team project's store and wraps them as IWorkItem objects for the
 * rest of the program. Items can be looked up by id and revision lists, by stored query GUID, as
 * of a date, through a chain of virtual definitions, or in parallel batches for a horizontal
 * matrix. Most id-based lookups run a store query, gather one tuple per item, resolve update ids
 * for the whole batch in one call, and then wrap each TFS item with its update id. Query,
 * traceability and virtual-item work is handed to runner objects built from the same project,
 * collection and credentials. General exceptions are usually logged and empty or partial results
 * returned, while some paths rethrow unauthorized exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Integration.TFS.TFS2017.Classes;
using TfsWorkItem = Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem;

namespace Integration.TFS.TFS2017.Implementation
{
    partial class WIProject : IWIProject, IDisposable
    {
        #region IWIProject Members

        /// <summary>
        /// Create Hierarchical definition with connection of child object.
        /// </summary>
        private List<VirtualWorkItemDefinition> CreateDefinitionForTestApi(List<HorizontalMatrixCustomField> hmCustomField)
        {
            // Holds the chain built so far. It never has more than one element, because each
            // accepted level replaces it with a one-item list whose Children is the previous
            // chain.
            List<VirtualWorkItemDefinition> virtualWorkItemDefinition = new List<VirtualWorkItemDefinition>();

            // Type names the project places in the requirement category. They are tested after the
            // literal "Test Plan" and "Test Suite" names but before all the later literal names,
            // so a type listed here becomes TestPlanCategory even if it matches a later name.
            List<string> reqCategories = GetCategorySpecificWorkItemTypes("Microsoft.RequirementCategory");

            // Walks the levels from last to first so each new level can wrap the levels already
            // built. For [Plan, Suite, Case], Case is built first, then Suite gets Children =
            // [Case], then Plan gets Children = [Suite], and the result is [Plan]. An empty input
            // never enters the loop and yields an empty list.
            for (int index = (hmCustomField.Count - 1); index >= 0; index--)
            {
                HorizontalMatrixCustomField hmCustomFieldObj = hmCustomField[index];
                List<VirtualWorkItemDefinition> temp = new List<VirtualWorkItemDefinition>();
                VirtualWorkItemDefinition virtualWorkItemDefObj = new VirtualWorkItemDefinition();
                // Area and iteration filters are copied only when the level does not use the
                // default area/iteration. The first level (index 0) always copies them, so the
                // root of the chain carries its own filters whatever its flag says.
                bool patternChanged = false;
                if (hmCustomFieldObj.IsDefaultAreaIteration)
                {
                    patternChanged = false;
                }
                else
                {
                    patternChanged = true;
                }
                if (index == 0)
                {
                    patternChanged = true;
                }
                // Copied before the type is known. For an unrecognized type the whole object is
                // dropped by the continue further down.
                virtualWorkItemDefObj.TestConfigs = hmCustomFieldObj.TestConfigs;
                if (hmCustomFieldObj.WiType == "Test Plan")
                {
                    virtualWorkItemDefObj.VType = VType.TestPlan;
                    virtualWorkItemDefObj.VProperties = hmCustomFieldObj.CustomFields;
                    // Only Test Plan and Test Suite levels carry explicit ids. The other types get
                    // only their custom fields and, for plan, suite, category and test case
                    // levels, the area/iteration filters.
                    virtualWorkItemDefObj.Ids = hmCustomFieldObj.Ids;
                    if (patternChanged)
                    {
                        virtualWorkItemDefObj.IterationPath = hmCustomFieldObj.Iteration;
                        virtualWorkItemDefObj.IterationOperator = hmCustomFieldObj.IterationOperator;
                        virtualWorkItemDefObj.AreaOperator = hmCustomFieldObj.AreaOperator;
                        virtualWorkItemDefObj.AreaPath = hmCustomFieldObj.AreaPath;
                    }
                }
                else if (hmCustomFieldObj.WiType == "Test Suite")
                {
                    virtualWorkItemDefObj.VType = VType.TestSuite;
                    virtualWorkItemDefObj.VProperties = hmCustomFieldObj.CustomFields;
                    virtualWorkItemDefObj.Ids = hmCustomFieldObj.Ids;
                    // Test Suite is the only level that carries parent ids as well as its own ids.
                    virtualWorkItemDefObj.ParentIds = hmCustomFieldObj.ParentIds;
                    if (patternChanged)
                    {
                        virtualWorkItemDefObj.IterationPath = hmCustomFieldObj.Iteration;
                        virtualWorkItemDefObj.IterationOperator = hmCustomFieldObj.IterationOperator;
                        virtualWorkItemDefObj.AreaOperator = hmCustomFieldObj.AreaOperator;
                        virtualWorkItemDefObj.AreaPath = hmCustomFieldObj.AreaPath;
                    }
                }
                else if (reqCategories.Contains(hmCustomFieldObj.WiType))
                {
                    virtualWorkItemDefObj.VType = VType.TestPlanCategory;
                    virtualWorkItemDefObj.VProperties = hmCustomFieldObj.CustomFields;
                    if (patternChanged)
                    {
                        virtualWorkItemDefObj.IterationPath = hmCustomFieldObj.Iteration;
                        virtualWorkItemDefObj.IterationOperator = hmCustomFieldObj.IterationOperator;
                        virtualWorkItemDefObj.AreaOperator = hmCustomFieldObj.AreaOperator;
                        virtualWorkItemDefObj.AreaPath = hmCustomFieldObj.AreaPath;
                    }
                }
                else if (hmCustomFieldObj.WiType == "Requirement Category")
                {
                    virtualWorkItemDefObj.VType = VType.RequirementCategory;
                    virtualWorkItemDefObj.VProperties = hmCustomFieldObj.CustomFields;
                    if (patternChanged)
                    {
                        virtualWorkItemDefObj.IterationPath = hmCustomFieldObj.Iteration;
                        virtualWorkItemDefObj.IterationOperator = hmCustomFieldObj.IterationOperator;
                        virtualWorkItemDefObj.AreaOperator = hmCustomFieldObj.AreaOperator;
                        virtualWorkItemDefObj.AreaPath = hmCustomFieldObj.AreaPath;
                    }
                }
                else if (hmCustomFieldObj.WiType == "Test Case")
                {
                    virtualWorkItemDefObj.VType = VType.TestCase;
                    virtualWorkItemDefObj.VProperties = hmCustomFieldObj.CustomFields;
                    if (patternChanged)
                    {
                        virtualWorkItemDefObj.IterationPath = hmCustomFieldObj.Iteration;
                        virtualWorkItemDefObj.IterationOperator = hmCustomFieldObj.IterationOperator;
                        virtualWorkItemDefObj.AreaOperator = hmCustomFieldObj.AreaOperator;
                        virtualWorkItemDefObj.AreaPath = hmCustomFieldObj.AreaPath;
                    }
                }
                else if (hmCustomFieldObj.WiType == "Test Run")
                {
                    virtualWorkItemDefObj.VType = VType.TestRun;
                    virtualWorkItemDefObj.VProperties = hmCustomFieldObj.CustomFields;
                    // Test Run levels take a run configuration. Like the result, step run, bug,
                    // issue and test point levels below, they never receive area or iteration
                    // filters, even when patternChanged is true.
                    virtualWorkItemDefObj.TestRunConfiguration = hmCustomFieldObj.TestRunConfiguration;
                }
                else if (hmCustomFieldObj.WiType == "Test Results")
                {
                    virtualWorkItemDefObj.VType = VType.TestResults;
                    virtualWorkItemDefObj.VProperties = hmCustomFieldObj.CustomFields;
                }
                else if (hmCustomFieldObj.WiType == "Test Step Run")
                {
                    virtualWorkItemDefObj.VType = VType.TestStepRun;
                    virtualWorkItemDefObj.VProperties = hmCustomFieldObj.CustomFields;
                }
                else if (hmCustomFieldObj.WiType == "Bug")
                {
                    virtualWorkItemDefObj.VType = VType.Bug;
                    virtualWorkItemDefObj.VProperties = hmCustomFieldObj.CustomFields;
                }
                else if (hmCustomFieldObj.WiType == "Issue")
                {
                    virtualWorkItemDefObj.VType = VType.Issues;
                    virtualWorkItemDefObj.VProperties = hmCustomFieldObj.CustomFields;
                }
                else if (hmCustomFieldObj.WiType == "Test Point")
                {
                    virtualWorkItemDefObj.VType = VType.TestPoint;
                    virtualWorkItemDefObj.VProperties = hmCustomFieldObj.CustomFields;
                }
                else
                {
                    // An unknown type name adds no level. The next level up then links directly to
                    // the chain built so far, so [Plan, Unknown, Case] yields Plan with Children =
                    // [Case].
                    continue;
                }
                temp.Add(virtualWorkItemDefObj);
                // The deepest accepted level starts the chain. Every later level becomes the new
                // head, with the old chain as its Children.
                if (virtualWorkItemDefinition.Count == 0)
                {
                    virtualWorkItemDefinition = temp;
                }
                else
                {
                    temp[0].Children = virtualWorkItemDefinition;
                    virtualWorkItemDefinition = temp;
                }
            }
            // Returns an empty list when no level has a recognized type.
            return virtualWorkItemDefinition;
        }



        /// <summary>
        /// Get work items for Horizontal matrix datasource.
        /// </summary>
        public HorizontalMatrixDataSource GetItemsForHorizontalMatrixDataSource(int[] ids, bool anyProject)
        {
            // This check runs outside the try block, so whatever it raises is not caught by the
            // handler below.
            Helper.IsNull(ids);
            HorizontalMatrixDataSource outputHorizontalMatrixWiModel = new HorizontalMatrixDataSource();
            try
            {
                List<TfsWorkItem> wiList = GetTFSWorkItems(ids, anyProject);
                int totalItemCount = wiList.Count;
                List<List<TfsWorkItem>> batchItemsList = new List<List<TfsWorkItem>>();
                // Splits the items into chunks of ten. For 23 items the ranges are (0,10), (10,10)
                // and (20,3); Math.Min keeps the last range inside the list.
                int batchSize = 10;
                for (int i = 0; i < totalItemCount; i += batchSize)
                {
                    batchItemsList.Add(wiList.GetRange(i, Math.Min(batchSize, wiList.Count - i)));
                }
                // One runner instance is shared by every parallel batch.
                QueryRunnerForTraceability queryRunner = new QueryRunnerForTraceability(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
                // Batches are converted concurrently and appended as they finish. The order of
                // entries in the output therefore need not follow the order of the ids.
                System.Threading.Tasks.Parallel.ForEach(batchItemsList, batch =>
                {
                    HorizontalMatrixDataSource temp = queryRunner.ConvertToHorizontalMatrixDataSource(batch);
                    // The shared output object is also the lock, so only one batch appends at a
                    // time.
                    lock (outputHorizontalMatrixWiModel)
                    {
                        outputHorizontalMatrixWiModel.AddRange(temp);
                    }
                });
            }
            catch (Exception ex)
            {
                // A failure in any batch reaches this handler as an AggregateException from
                // Parallel.ForEach. The data source is then returned with whatever batches were
                // already appended.
                Helper.Log(LogLevel.Error, ex);
            }
            return outputHorizontalMatrixWiModel;
        }
        /// <summary>
        /// Get traceability data source.
        /// </summary>
        public TraceabilityGridDataSource GetTraceabilityDataSource(TraceabilityMatrixCustomeFields tmCustomeFields)
        {
            // A new runner is created on each call. Results and exceptions from RunQuery pass
            // straight to the caller, because nothing here catches them.
            QueryRunnerForTraceability queryRunner = new QueryRunnerForTraceability(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            return queryRunner.RunQuery(tmCustomeFields);
        }

        /// <summary>
        /// This method returns the work items collection using GUID Query.
        /// </summary>
        /// <param name="queryGuid">query guid</param>
        /// <returns>WI Query Result</returns>
        public IWIQueryResult GetWorkItemsByQuery(Guid queryGuid)
        {
            QueryRunner queryRunner = new QueryRunner(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials, _tfsClient);
            // Same as the longer overload called with transformTreeToList false, no
            // current-project restriction, no team id, update ids fetched, and cached updates
            // used.
            return queryRunner.RunQuery(queryGuid, false, false, null, true, true);
        }
        /// <param name="queryGuid">query guid</param>
        /// <returns>WI Query Result</returns>
        public IWIQueryResult GetWorkItemsByQuery(Guid queryGuid, bool transformTreeToList, bool runQueryIfExistInCurrentProject = false, string teamId = null, bool shouldGetUpdateID = true, bool useCacheUpdates = true)
        {
            QueryRunner queryRunner = new QueryRunner(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials, _tfsClient);
            return queryRunner.RunQuery(queryGuid, transformTreeToList, runQueryIfExistInCurrentProject, teamId, shouldGetUpdateID, useCacheUpdates);
        }
        /// <summary>
        /// Get work items collection using work item id's.
        /// </summary>
        /// <param name="ids">Id's collection of work items.</param>
        /// <param name="revisions">Revision's collection of work items.</param>
        /// <param name="anyProject">Whether work items of any project are returned.</param>
        /// <param name="queryString">queryString noted that this query should be like this ("SELECT * FROM WorkItems WHERE ([System.Id]=[@id])").</param>
        /// <returns>act as outpput - returns work items collection.</returns>
        public IList<IWorkItem> GetItems(int[] ids, int[] revisions, bool anyProject, string queryString)
        {

            {
                // Forwards with skipWiOfflineVersion false. shouldGetUpdateID keeps its default of
                // true.
                return GetItems(ids, revisions, false, anyProject, queryString);
            }
        }

        /// <summary>
        /// Get work items collection using work item id's.
        /// </summary>
        /// <param name="ids">Id's collection of work items.</param>
        /// <param name="revisions">Revision's collection of work items.</param>
        /// <param name="queryString">queryString noted that this query should be like this ("SELECT * FROM WorkItems WHERE ([System.Id]=[@id])").</param>
        /// <returns>act as outpput - returns work items collection.</returns>
        public IList<IWorkItem> GetItems(int[] ids, int[] revisions, string queryString)
        {
            {
                // Also passes anyProject false, so items belonging to another project come back as
                // null entries.
                return GetItems(ids, revisions, false, false, queryString);
            }
        }

        /// <summary>
        /// Get work items collection using virtual work item definition.
        /// </summary>
        /// <param name="virtualWorkItemDefinition">This virtual work item definition will bring work items recursively using work item id's.</param>
        /// <param name="ids">These work item id's are initial id(s) which are used by virtual work item definition to fetch work items recursively.</param>
        /// <returns>act as outpput - returns work items collection.</returns>
        public IList<IWorkItem> GetVirtuaItems(VirtualWorkItemDefinition virtualWorkItemDefinition, List<int> ids, bool isSkipTestCase = false, DateTimePatternInfo dateTimeFormatInfo = null)
        {
            // LogEnd below also runs after a caught exception, because the catch does not rethrow.
            DebugLogger.LogStart("WIProject", "GetVirtuaItems");
            IList<IWorkItem> wiCollection = new List<IWorkItem>();
            try
            {
                VirtualWorkItemQueryRunner vWIQueryRunner = new VirtualWorkItemQueryRunner(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
                // The runner takes a list of root definitions, so the single definition is wrapped
                // in a one-item list.
                List<VirtualWorkItemDefinition> list = new List<VirtualWorkItemDefinition>() { virtualWorkItemDefinition };
                bool hasTestRun = HasTestRun(virtualWorkItemDefinition);
                // The result of HasTestRun for the definition is passed to the runner as its last
                // argument.
                List<IWorkItem> wiCollectionTemp = vWIQueryRunner.FetchVirtualWorkItem(list, ids, isSkipTestCase, dateTimeFormatInfo, hasTestRun);
                // Each element is cast to WorkItem. An element of another IWorkItem type throws
                // InvalidCastException, which the catch logs, and the items copied before it are
                // still returned.
                foreach (WorkItem item in wiCollectionTemp)
                {
                    wiCollection.Add(item);
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            DebugLogger.LogEnd("WIProject", "GetVirtuaItems");
            return wiCollection;
        }
        /// <summary>
        /// Returns the active links of the work items with the given id's and revisions.
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="revisions"></param>
        /// <returns></returns>
        public IList<IWorkItemLinkDetail> GetWorkitemLinks(int[] ids, int[] revisions)
        {
            DebugLogger.LogStart("WIProject", "GetWorkitemLinks");
            IList<IWorkItemLinkDetail> wiLinkDetails = new List<IWorkItemLinkDetail>();
            // Without ids or revisions, with no ids, or with arrays of different lengths, the
            // method returns an empty list without querying. ids[i] is paired with revisions[i].
            if (ids == null || revisions == null || ids.Count() == 0 || ids.Count() != revisions.Count())
            {
                DebugLogger.LogEnd("WIProject", "GetWorkitemLinks");
                return wiLinkDetails;
            }
            string wiQuery = "SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItems";
            // The cache is refreshed and the query run outside any try block, so failures here
            // reach the caller directly.
            _project.Store.RefreshCache();
            WorkItemCollection workItemCollection = _project.Store.Query(ids, revisions, wiQuery);
            if (workItemCollection != null && workItemCollection.Count > 0)
            {
                for (int index = 0; index < workItemCollection.Count; index++)
                {
                    // Unauthorized errors abort the whole call. Any other error is logged, and the
                    // loop moves on to the next work item.
                    try
                    {
                        WorkItemLinkCollection links = workItemCollection[index].WorkItemLinks;
                        if (links == null || links.Count == 0)
                        {
                            continue;
                        }
                        for (int linkIndex = 0; linkIndex < links.Count; linkIndex++)
                        {
                            Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLink link = links[linkIndex];
                            // Keeps a link only when it has a positive source id and its removed
                            // date falls in the year of DateTime.MaxValue, which is how a link
                            // that has not been removed is recognized here.
                            if (link != null && link.SourceId > 0 && DateTime.MaxValue.Year == link.RemovedDate.Year)
                            {
                                wiLinkDetails.Add(new WorkItemLinkDetail(link.SourceId, link.TargetId, link.LinkTypeEnd));
                            }
                        }
                    }
                    catch (TeamFoundationServerUnauthorizedException ex)
                    {
                        DebugLogger.LogError(ex);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex, " inner code excp");
                    }
                }
            }
            DebugLogger.LogEnd("WIProject", "GetWorkitemLinks");
            return wiLinkDetails;
        }

        /// <summary>
        /// Common method to get work items collection using work item id's.
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="revisions"></param>
        /// <param name="skipWiOfflineVersion"></param>
        /// <param name="anyProject"></param>
        /// <param name="queryString"></param>
        /// <returns></returns>
        public IList<IWorkItem> GetItems(int[] ids, int[] revisions, bool skipWiOfflineVersion, bool anyProject, string queryString, bool shouldGetUpdateID = true)
        {
            // This check runs before the try block, so it is not covered by the handlers below.
            Helper.IsNull(ids);
            WorkItemCollection workItemCollection = null;
            IList<IWorkItem> wiCollection = new List<IWorkItem>();
            try
            {
                // The cache is refreshed first, then ids and revisions are queried pairwise.
                _project.Store.RefreshCache();
                workItemCollection = _project.Store.Query(ids, revisions, queryString);
                if (workItemCollection != null && workItemCollection.Count > 0)
                {
                    // Each tuple holds the id, changed date and revision, with no as-of date.
                    // Batching them lets all update ids be resolved in a single call.
                    List<Tuple<int, DateTime, int?, DateTime?>> workItemsUpdateIDBatchCollection = new List<Tuple<int, DateTime, int?, DateTime?>>();
                    foreach (TfsWorkItem item in workItemCollection)
                    {
                        // Items that CheckForEmptyWiObject flags are only logged and left out of
                        // the batch, so they have no update-id entry.
                        if (CheckForEmptyWiObject(item))
                        {
                            DebugLogger.LogDebug("This work item " + item.Id.ToString() + " has been moved or deleted.");
                        }
                        else
                        {
                            workItemsUpdateIDBatchCollection.Add(new Tuple<int, DateTime, int?, DateTime?>(item.Id, item.ChangedDate, item.Rev, null));
                        }
                    }
                    Dictionary<int, int> workItemsUpdateIDDict = new Dictionary<int, int>();
                    // In the application mode that matches CONST_STRING_MR4DEVOPSAPI_MODE
                    // (case-insensitive) with the SkipUpdateIds configuration state set, update
                    // ids are skipped whatever the caller asked. Every wrapper then receives -1.
                    if (string.Compare(CommonUtility.DalvoRoApplicationMode, CONST_STRING_MR4DEVOPSAPI_MODE, StringComparison.CurrentCultureIgnoreCase) == 0
                        && CommonUtility.HasConfigurationState(ConfigurationStateFields.SkipUpdateIds))
                    {
                        shouldGetUpdateID = false;
                    }
                    if (shouldGetUpdateID)
                    {
                        workItemsUpdateIDDict = GetWorkItemsUpdateIds(workItemsUpdateIDBatchCollection, true);
                    }
                    // Builds one output entry per queried item, in query order. Items that are not
                    // wrapped become null, so positions line up with the query result.
                    for (int index = 0; index < workItemCollection.Count; index++)
                    {
                        try
                        {
                            if (anyProject)
                            {
                                // With anyProject, items from any project are wrapped. Only items
                                // that CheckForEmptyWiObject flags become null.
                                if (CheckForEmptyWiObject(workItemCollection[index]))
                                {
                                    wiCollection.Add(null);
                                }
                                else
                                {
                                    // The update id comes from the batch lookup, or -1 when update
                                    // ids are off. If the dictionary has no entry for the id, the
                                    // indexer throws and the catch below records null for this
                                    // item.
                                    wiCollection.Add(new WorkItem(workItemCollection[index], skipWiOfflineVersion, this, _teamProjectCollection.Credentials, shouldGetUpdateID ? workItemsUpdateIDDict[workItemCollection[index].Id] : -1, shouldGetUpdateID));
                                }
                            }
                            else if (workItemCollection[index].Project.Id == _project.Id)
                            {
                                wiCollection.Add(new WorkItem(workItemCollection[index], skipWiOfflineVersion, this, _teamProjectCollection.Credentials, shouldGetUpdateID ? workItemsUpdateIDDict[workItemCollection[index].Id] : -1, shouldGetUpdateID));
                            }
                            else
                            {
                                wiCollection.Add(null);
                            }
                        }
                        catch (TeamFoundationServerUnauthorizedException ex)
                        {
                            DebugLogger.LogError(ex);
                            // Rethrown out of the item loop, then caught, logged and rethrown
                            // again by the outer handler, so the whole call fails.
                            throw;
                        }
                        catch (Exception)
                        {
                            wiCollection.Add(null);
                        }
                    }
                }
            }
            catch (TeamFoundationServerUnauthorizedException ex)
            {
                DebugLogger.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                // Other failures of the query or the update-id lookup are logged. The returned
                // list may then be empty or shorter than the query result.
                Helper.Log(LogLevel.Error, ex);
            }

            return wiCollection;
        }

        /// <summary>
        /// Retrieves Blobal List from TFS using export into an XML and returns a list of WI values.
        /// </summary>
        /// <param name="listName"></param>
        /// <returns></returns>
        public WrapperCollection<string> GetGlobalList(String listName)
        {
            List<String> globalList = new List<string>();
            try
            {
                // Exports every global list as one XML document and then searches it for the
                // requested name.
                XmlDocument doc = _project.Store.ExportGlobalLists();
                if (doc != null)
                {
                    XmlNode rootNode = null;
                    // Scans GLOBALLIST elements anywhere in the document. The first one whose name
                    // attribute exactly equals listName (case-sensitive) is used, and later lists
                    // with the same name are ignored.
                    XmlNodeList globalListNodes = doc.SelectNodes("//GLOBALLIST");
                    if (globalListNodes != null)
                    {
                        foreach (XmlNode node in globalListNodes)
                        {
                            XmlAttribute nameAttribute = node.Attributes != null ? node.Attributes["name"] : null;
                            if (nameAttribute != null && nameAttribute.Value == listName)
                            {
                                rootNode = node;
                                break;
                            }
                        }
                    }
                    if (rootNode != null)
                    {
                        // Reads only the direct LISTITEM children, in document order. Items
                        // without a value attribute are skipped.
                        XmlNodeList globalWis = rootNode.SelectNodes("LISTITEM");
                        XmlAttribute xAttriute = null;
                        if (globalWis != null)
                        {
                            for (int index = 0; index < globalWis.Count; index++)
                            {
                                xAttriute = globalWis[index].Attributes["value"];
                                if (xAttriute != null)
                                {
                                    globalList.Add(xAttriute.Value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception coreException)
            {
                // Errors are logged. An unknown list name, or a failure partway through, yields an
                // empty or partial collection rather than an exception.
                Helper.Log(LogLevel.Error, coreException);
            }
            return new WrapperCollection<string>(globalList);
        }

        public CultureInfo CultureInformation { get { return _cultureInformation; } }

        public string PortalUri { get { return _portalUri; } }

        public string PortalType { get { return _portalType; } }

        public string ProcessGuidance { get { return _processGuidance; } }

        public string ProcessGuidanceType { get { return _processGuidanceType; } }

        public string ReportFolder { get { return _reportFolder; } }

        public WrapperCollection<ISCNode> AreaRootNodes
        {
            get
            {
                // Builds a new wrapper list on every read, with one SCNode per area root node.
                // Changes a caller makes to the returned collection do not affect later reads.
                NodeCollection nodes = _project.AreaRootNodes;
                List<ISCNode> iScNodes = new List<ISCNode>();
                for (int index = 0; index < nodes.Count; index++)
                {
                    iScNodes.Add(new SCNode(nodes[index]));
                }
                return new WrapperCollection<ISCNode>(iScNodes);
            }
        }

        public Uri AreaRootNodeUri { get { return _project.AreaRootNodeUri; } }

        public WrapperCollection<ISCNode> IterationRootNodes
        {
            get
            {
                // Works like AreaRootNodes, but over the iteration root nodes.
                NodeCollection nodes = _project.IterationRootNodes;
                List<ISCNode> iScNodes = new List<ISCNode>();
                for (int index = 0; index < nodes.Count; index++)
                {
                    iScNodes.Add(new SCNode(nodes[index]));
                }
                return new WrapperCollection<ISCNode>(iScNodes);
            }
        }

        public bool IsGitProject { get { return mIsGitProject; } }

        public WrapperCollection<IWIQueryFolder> GetQueryFolders()
        {
            List<IWIQueryFolder> queryFolders = new List<IWIQueryFolder>();
            try
            {
                // The hierarchy is refreshed before it is enumerated, so the folders reflect the
                // server's current state rather than an earlier load.
                _project.QueryHierarchy.Refresh();
                var queryHierarchy = _project.QueryHierarchy;

                // Only the top-level items that are folders are wrapped, each with a null parent.
                // Top-level queries are skipped, and any failure is logged and yields the folders
                // gathered so far.
                foreach (QueryItem item in queryHierarchy)
                {
                    if (item is QueryFolder)
                    {
                        queryFolders.Add(new WIQueryFolder((item as QueryFolder), null));
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            return new WrapperCollection<IWIQueryFolder>(queryFolders);
        }

        public bool isFlatQuery(Guid id)
        {
            bool isFlatquery = false;
            // Reads the definition from _workItemStore rather than _project.Store. Only
            // QueryType.List counts as flat; tree and one-hop queries return false.
            QueryDefinition query = _workItemStore.GetQueryDefinition(id);
            if (query.QueryType == QueryType.List)
            {
                isFlatquery = true;
            }
            return isFlatquery;
        }

        /// <summary>
        /// Returns work item data under the desired query. 
        /// </summary>
        /// <param name="ids"> work item id(s) present in the desired query</param>      
        /// <param name="queryString">query</param>
        /// <returns></returns>
        public OperationResult GetWorkItemsByQuery(int[] ids, int[] revisions, string queryString, bool skipOfflineVersion)
        {
            // Starts as Failed with no payload. It is returned unchanged when any input is
            // missing, so Failed without an exception means the input was rejected.
            OperationResult outputOperation = new OperationResult(OperationStatusTypes.Failed);
            List<IWorkItem> converted = null;
            if (ids != null && ids.Length > 0 && revisions != null && revisions.Length > 0 && !string.IsNullOrEmpty(queryString))
            {
                try
                {
                    // Unlike GetItems, no cache refresh happens before this query.
                    WorkItemCollection workItemCollection = _project.Store.Query(ids, revisions, queryString);
                    // Passes no as-of date and latest false, so every tuple carries the item's own
                    // revision. shouldGetUpdateID stays false and cached updates are used.
                    converted = GetTfsWorkItemCollection(workItemCollection, skipOfflineVersion, null, false);

                    outputOperation = new OperationResult(OperationStatusTypes.Success, converted);
                }
                catch (Exception ex)
                {
                    outputOperation = new OperationResult(OperationStatusTypes.Failed, null, ex);
                    Helper.Log(LogLevel.Error, ex);
                }
            }

            return outputOperation;
        }
        /// <summary>
        /// Common method to get WIT(s) using query items.
        /// </summary>
        /// <param name="workItemCollection"></param>
        /// <param name="skipOfflineVersion"></param>
        /// <param name="asof"></param>
        /// <param name="latest"></param>
        /// <param name="shouldGetUpdateID"></param>
        /// <param name="useCacheUpdates"></param>
        /// <param name="callFromBaseline"></param>
        /// <returns></returns>
        private List<IWorkItem> GetTfsWorkItemCollection(WorkItemCollection workItemCollection, bool skipOfflineVersion, DateTime? asof = null,
            bool latest = true, bool shouldGetUpdateID = false, bool useCacheUpdates = true, bool callFromBaseline = false)
        {
            List<IWorkItem> converted = new List<IWorkItem>();
            try
            {

                if (workItemCollection != null)
                {
                    List<Tuple<int, DateTime, int?, DateTime?>> workItemsUpdateIDBatchCollection = new List<Tuple<int, DateTime, int?, DateTime?>>();
                    // Requesting update ids forces latest, which overrides both the as-of date and
                    // the revision in the tuples.
                    if (shouldGetUpdateID)
                    {
                        latest = true;
                    }
                    // The tuple shape is chosen per item. latest gives (id, changed, null, null);
                    // no as-of gives (id, changed, rev, null); otherwise the tuple is (id,
                    // changed, null, asof). For example, asof set with latest false and
                    // shouldGetUpdateID false takes the third form.
                    foreach (TfsWorkItem item in workItemCollection)
                    {
                        if (latest)
                        {
                            workItemsUpdateIDBatchCollection.Add(new Tuple<int, DateTime, int?, DateTime?>(item.Id, item.ChangedDate, null, null));
                        }
                        else if (!asof.HasValue)
                        {
                            workItemsUpdateIDBatchCollection.Add(new Tuple<int, DateTime, int?, DateTime?>(item.Id, item.ChangedDate, item.Rev, null));
                        }
                        else
                        {
                            workItemsUpdateIDBatchCollection.Add(new Tuple<int, DateTime, int?, DateTime?>(item.Id, item.ChangedDate, null, asof));

                        }
                    }
                    Dictionary<int, int> workItemsUpdateIDDict = new Dictionary<int, int>();
                    if (callFromBaseline)
                    {
                        workItemsUpdateIDDict = GetWorkItemsUpdateIdsByAsOfDate(workItemsUpdateIDBatchCollection, useCacheUpdates);
                        workItemsUpdateIDDict = new Dictionary<int, int>();
                        foreach (var item in workItemsUpdateIDBatchCollection)
                        {
                            // Adding ids one by one means a duplicate id in the collection throws
                            // here. The general catch below then logs it and returns an empty
                            // list.
                            workItemsUpdateIDDict.Add(item.Item1, -1);
                        }
                    }
                    else
                    {
                        workItemsUpdateIDDict = GetWorkItemsUpdateIds(workItemsUpdateIDBatchCollection, useCacheUpdates);
                    }
                    foreach (TfsWorkItem item in workItemCollection)
                    {
                        // Null items are skipped instead of becoming null entries, so the result
                        // can be shorter than the collection, unlike GetItems.
                        if (item != null)
                        {
                            if (callFromBaseline)
                            {
                                // Baseline calls give every wrapper -1 as its update id and false
                                // as its last argument. Other calls pass the looked-up id and
                                // true.
                                converted.Add(new WorkItem(item, skipOfflineVersion, this, _teamProjectCollection.Credentials, workItemsUpdateIDDict[item.Id], false));
                            }
                            else
                            {
                                converted.Add(new WorkItem(item, skipOfflineVersion, this, _teamProjectCollection.Credentials, workItemsUpdateIDDict[item.Id], true));
                            }
                        }
                    }
                }
            }
            catch (TeamFoundationServerUnauthorizedException ex)
            {
                DebugLogger.LogError(ex);
                // Unauthorized errors are rethrown. Other errors are logged, and the items
                // converted so far are returned.
                throw;

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return converted;
        }

        /// <summary>
        /// Returns work items collection using work item query - We did this to build baseline on run time. so no need to put any properties into config file.
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="queryString"></param>
        /// <returns></returns>
        public OperationResult GetWorkItemsByQuery(int[] ids, string queryString, bool skipOfflineVersion)
        {
            // Failed without an exception is returned when ids are missing or the query string is
            // empty.
            OperationResult outputOperation = new OperationResult(OperationStatusTypes.Failed);
            List<IWorkItem> converted = null;

            if (ids != null && ids.Length > 0 && !string.IsNullOrEmpty(queryString))
            {
                try
                {
                    // Queries by ids alone, with no revisions. With the defaults latest true and
                    // shouldGetUpdateID false, each tuple carries only the id and changed date.
                    WorkItemCollection workItemCollection = _project.Store.Query(ids, queryString);
                    converted = GetTfsWorkItemCollection(workItemCollection, skipOfflineVersion);
                    outputOperation = new OperationResult(OperationStatusTypes.Success, converted);
                }
                catch (Exception ex)
                {
                    Helper.Log(LogLevel.Error, ex);
                    outputOperation = new OperationResult(OperationStatusTypes.Failed, null, ex);
                }
            }

            return outputOperation;
        }

        /// <summary>
        /// Returns work items collection using work item query in TFS - Used to build baseline at run time.
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="queryString"></param>
        /// <returns></returns>
        public OperationResult GetWorkItemsByQuery(int[] ids, string queryString, DateTime asof, bool skipOfflineVersion, bool shouldGetUpdateID = true, bool useCacheUpdates = true, bool callFromBaseline = false)
        {
            // Failed without payload or message is returned when ids or the query string are
            // missing.
            OperationResult outputOperation = new OperationResult(OperationStatusTypes.Failed);
            List<IWorkItem> converted = null;

            if (ids != null && ids.Length > 0 && !string.IsNullOrEmpty(queryString))
            {
                // DateTime comparison uses ticks only, ignoring Kind. An as-of equal to now is
                // accepted, while a later one fails with a message and no exception.
                if (asof <= DateTime.Now)
                {
                    try
                    {
                        WorkItemCollection workItemCollection = _project.Store.Query(ids, queryString, asof);
                        // Passes latest false. With shouldGetUpdateID true (the default), the
                        // callee forces latest and the tuples drop the as-of date; with false,
                        // each tuple carries asof.
                        converted = GetTfsWorkItemCollection(workItemCollection, skipOfflineVersion, asof, false, shouldGetUpdateID, useCacheUpdates, callFromBaseline);
                        outputOperation = new OperationResult(OperationStatusTypes.Success, converted);
                    }
                    catch (Exception ex)
                    {
                        outputOperation = new OperationResult(OperationStatusTypes.Failed, null, ex);
                        Helper.Log(LogLevel.Error, ex);
                    }
                }
                else
                {
                    outputOperation.Message = "Revised date time can not be greater than the current date time.";
                }
            }
            return outputOperation;
        }
        #endregion

    }
}
