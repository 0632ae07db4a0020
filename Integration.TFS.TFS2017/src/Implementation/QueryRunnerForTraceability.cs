/*
 * Builds the data behind traceability grids and horizontal matrices from work item tracking
 * queries. The RunQuery overloads get row and column queries, either saved queries looked up by
 * GUID or WIQL built from custom fields. They start the column fetch on a background task, collect
 * column IDs on the calling thread, then start a row fetch that is given those IDs, and wait for
 * both before adding TraceabilityTestResults. The horizontal matrix entry points build one WIQL
 * query per level through CreateLinkedQueryString and run RunQueryForHorizontal on a task,
 * blocking on its Result. The MergeHorizontalMatrixDataSource overloads combine trees or fill
 * their nodes in place, and EscapeWiqlLiteral escapes every type, project and link-type name
 * placed inside quotes.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class QueryRunnerForTraceability : QueryRunner
    {
        /// <summary>
        /// Each RunQuery overload sets this task to null before starting its fetches.
        /// </summary>
        Task<List<TraceabilityTestResult>> mTaskTestCaseResultCol;
        const string CONST_TFS_WI_REMOVEDBY_DEFAULT_CHECK = "TFS Everyone";
        const bool CONST_TRAVERSE_LINKS_FOR_TRACEABILITY_GRID_ROW = true;
        const bool CONST_TRAVERSE_LINKS_FOR_TRACEABILITY_GRID_COLUMN = false;
        /// <summary>
        /// Wildcard link-type name. When a field's link types contain it, CreateLinkedQueryString
        /// drops the link-type clause for that level, and the node merge accepts any link name.
        /// </summary>
        private const string CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL = "[Any]";
        private const string CONST_WI_TYPE_TESTCASE = "Test Case";
        private const string CONST_HORIZONTALMATRIX_TESTRESULT = "Test Results";
        bool mTMTestCaseResultFlag = true;
        List<int> mTestCaseIDForTestResult = new List<int>();
        Dictionary<string, string> mDicWIReferenceNameWithLabel = new Dictionary<string, string>();
        Dictionary<int, string> mTestResultFetchedData;
        const string CONST_QUERYSTRING_WORKITEM = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItems where ";
        const string CONST_QUERYSTRING_WORKITEM_LINKS = "SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks where ";
        private const string CONST_QUERYSTRING_PREREQUISITE_FOR_TESTRESULT = "SELECT [System.Id] FROM workitemLinks WHERE [Source].[System.WorkItemType] IN GROUP 'Microsoft.TestCaseCategory' AND [Source].[System.Id] IN (@ids) AND [Target].[System.WorkItemType] IN GROUP 'Microsoft.RequirementCategory' ORDER BY [System.Id] MODE(MustContain)";

        const string query = "SELECT [System.Id] FROM workitems WHERE [System.WorkItemType] IN GROUP 'Microsoft.TestCaseCategory'";
        const string CONST_VSTS_TCM_STEPS = "Microsoft.VSTS.TCM.Steps";
        const string CONST_ATTACHED_FILE = "AttachedFile";
        const string CONST_SYSTEM_TITLE = "System.Title";
        const string LinkComment = "Link Comment";

        /// <summary>
        /// Passes null as the base constructor's last argument and also keeps the credentials in
        /// mCredentials.
        /// </summary>
        public QueryRunnerForTraceability(TfsTeamProjectCollection teamProjectCollection, string 
            teamProjectName, WIProject wiProject, ICredentials credentials)
            : base(teamProjectCollection, teamProjectName, wiProject, credentials, null)
        {
            mCredentials = credentials;
        }

        /// <summary>
        /// Saved-query variant. Both query definitions are resolved before any work starts. The
        /// column fetch runs on a task while the column IDs are gathered on this thread, including
        /// linked and top-level items. The row fetch then starts with the row link types and those
        /// IDs, so the two tasks overlap only with each other.
        /// </summary>
        public TraceabilityGridDataSource RunQuery(TraceabilityMatrixQueryTypeField tmCustomeFields)
        {
            TraceabilityGridDataSource matrixDataSource = new TraceabilityGridDataSource();
            mTaskTestCaseResultCol = null;
            QueryDefinition rowQueryDef = WorkItemStore.GetQueryDefinition(tmCustomeFields.RowQueryGuid);
            QueryDefinition colQueryDef = WorkItemStore.GetQueryDefinition(tmCustomeFields.ColumnQueryGuid);
            // Both lookups are checked before the cache refresh and the tasks, so a GUID that does
            // not resolve fails fast with nothing left running.
            if (rowQueryDef == null)
            {
                throw new Exception("Unable to get row query guid ");
            }
            if (colQueryDef == null)
            {
                throw new Exception("Unable to get column query guid ");
            }

            // The refresh is done before either task is started, so both fetches begin after it.
            this.WIProject.LocalWIProject.Store.RefreshCache();
            Task<TraceabilityWIModelCollection> columnProcessing = Task.Factory.StartNew(() => GetWorkItemsByQuery(colQueryDef.QueryText, false,
                 null,null,false,tmCustomeFields.ColumnQueryGuid.ToString()));

            // get column wi ids using query
            List<int> columnWIIDs = GetWorkItemIDs(colQueryDef.QueryText, includeLinkedWI: true, includeTopLevelWI: true, queryGuid: tmCustomeFields.ColumnQueryGuid.ToString());
            // summing up both tasks
            Task<TraceabilityWIModelCollection> rowProcessing = Task.Factory.StartNew(() => GetWorkItemsByQuery(rowQueryDef.QueryText, true,
                tmCustomeFields.LinkTypes,columnWIIDs,false,tmCustomeFields.RowQueryGuid.ToString()));

            // If either task faults, WaitAll throws an AggregateException and no data source is
            // returned; the Result reads below never block.
            Task.WaitAll(new Task[] { rowProcessing,columnProcessing });

            matrixDataSource.rowDataSource = rowProcessing.Result;
            matrixDataSource.columnDataSource = columnProcessing.Result;
            // Assigned only after the wait, so it is read once both fetches have completed.
            matrixDataSource.testResults = TraceabilityTestResults;
            
            return matrixDataSource;
        }

        /// <summary>
        /// Custom-field variant: the same concurrency pattern, but the WIQL is composed here from
        /// the row and column types, the link types and the area/iteration settings instead of from
        /// saved queries. No query GUID is passed, and the flag passed in the fifth position is
        /// true instead of false.
        /// </summary>
        public TraceabilityGridDataSource RunQuery(TraceabilityMatrixCustomeFields tmCustomFields)
        {
            mTaskTestCaseResultCol = null;

            // Called with false for the column side and true for the row side. The row query alone
            // receives the column type and link types; the column query gets an empty second type
            // and no link types.
            string columnQueryString = GetTmAreaIterationClause(tmCustomFields, false);
            string rowQueryString = GetTmAreaIterationClause(tmCustomFields, true);
            string queryString = CreateQueryString(true, null, tmCustomFields.rowWIType, tmCustomFields.colWIType,tmCustomFields.linkTypes,rowQueryString,
                true);
            string colQueryString = CreateQueryString(false, null, tmCustomFields.colWIType, string.Empty, null, columnQueryString, 
                true);
            this.WIProject.LocalWIProject.Store.RefreshCache();
            Task<TraceabilityWIModelCollection> columnProcessing = Task.Factory.StartNew(() => GetWorkItemsByQuery(colQueryString,false,
                tmCustomFields.linkTypes, null,true,null));

            // get column wi ids using query
            List<int> columnWIIDs = GetWorkItemIDs(colQueryString, includeLinkedWI: true, includeTopLevelWI: true);
            // summing up both tasks
            Task<TraceabilityWIModelCollection> rowProcessing = Task.Factory.StartNew(
                () => GetWorkItemsByQuery(queryString, true, tmCustomFields.linkTypes, columnWIIDs, true));

            Task.WaitAll(new Task[] { rowProcessing,  columnProcessing});
                            
            TraceabilityGridDataSource traceabilityGridDataSource = new TraceabilityGridDataSource();
            traceabilityGridDataSource.rowDataSource = rowProcessing.Result;
            traceabilityGridDataSource.columnDataSource = columnProcessing.Result;
            traceabilityGridDataSource.testResults = TraceabilityTestResults;

            return traceabilityGridDataSource;
        }


        /// <summary>
        /// Runs the work on a thread-pool task but blocks on Result at once, so the caller still
        /// waits. A failure surfaces as an AggregateException, unlike the query-based variant
        /// below.
        /// </summary>
        public HorizontalMatrixDataSource RunQueryForHorizontalMatrix(HorizontalMatrixQueryTypeField hmQuertyTyeField, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            HorizontalMatrixDataSource dataSources = null;
            
            Task<HorizontalMatrixDataSource> horizontalMatrixProcessing = Task.Factory.StartNew(
                () => RunQueryForHorizontal(hmQuertyTyeField,dateTimeFormat, tzoffset,isTimeStampShow));

            dataSources = horizontalMatrixProcessing.Result;
            return dataSources;
        }


        /// <summary>
        /// Any exception, including the AggregateException from Result, is logged and swallowed, so
        /// callers get null on failure. The Start and End log lines are written in both cases.
        /// </summary>
        public HorizontalMatrixDataSource RunQueryForHorizontalMatrixQueryBasedType(List<HorizontalMatrixQueryBasedTypeField> hmQuertyTyeFields, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            HorizontalMatrixDataSource dataSources = null;
            torneTo.Web.Common.DebugLogger.LogInfo("QueryRunnerForTraceability.RunQueryForHorizontalMatrixQueryBasedType() Start");
            try
            {
                Task<HorizontalMatrixDataSource> horizontalMatrixProcessing = Task.Factory.StartNew(
                    () => RunQueryForHorizontalQueryBasedType(hmQuertyTyeFields, dateTimeFormat, tzoffset, isTimeStampShow));

                dataSources = horizontalMatrixProcessing.Result;
            }
            catch (Exception ex)
            {
                torneTo.Web.Common.DebugLogger.LogError(ex);
            }
            torneTo.Web.Common.DebugLogger.LogInfo("QueryRunnerForTraceability.RunQueryForHorizontalMatrixQueryBasedType() End");
            return dataSources;
        }

        /// <summary>
        /// Field-based horizontal matrix. With callFromTestApi, no WIQL is built; QueryOutput
        /// entries with empty query strings describe the levels, and the work items and links come
        /// from tuple. Otherwise WIQL is built: a flat query for one field, or linked queries for
        /// several. The elapsed time is logged on both paths, but not on the early null return.
        /// </summary>
        public HorizontalMatrixDataSource RunQueryForHorizontalMatrix(List<HorizontalMatrixCustomField> hmCustomFields, List<string> linkTypes = null, bool callFromTestApi = false,
            Tuple<List<IWorkItem>, List<WorkItemLinkInfo>> tuple = null, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            HorizontalMatrixDataSource dataSources = null;
            Helper.Log(LogLevel.Info, "RunQueryForHorizontalMatrix Start");
            Stopwatch watch = Stopwatch.StartNew();
            List<string> queries = new List<string>();
            List<QueryOutput> queryOutputs = new List<QueryOutput>();
            // tuple.Item1 and tuple.Item2 are read unconditionally on this path, so a tuple must
            // be supplied whenever callFromTestApi is true.
            if (callFromTestApi)
            {
                if (hmCustomFields.Count == 1)
                {
                    string queryString = string.Empty;
                    QueryOutput queryOutput = new QueryOutput()
                    {
                        QueryString = queryString,
                        WorkItemTypes = new List<string>() { hmCustomFields[0].WiType },
                        HmCustomFields = new List<HorizontalMatrixCustomField> { hmCustomFields[0] },
                    };
                    queryOutputs.Add(queryOutput);
                    queries.Add(queryString);
                }
                else
                {
                    // One entry is made per field except the last, each listing its own type
                    // followed by every later type. Example: types A, B, C give [A, B, C] for A
                    // and [B, C] for B; at C, currentCount reaches queryCount - 1 and the loop
                    // stops. With zero fields the loop body never runs.
                    int queryCount = hmCustomFields.Count;
                    int currentCount = -1;
                    for (int i = 0; i < hmCustomFields.Count; i++)
                    {
                        HorizontalMatrixCustomField hmCustomField = hmCustomFields[i];
                        currentCount++;
                        if (currentCount == queryCount - 1)
                            break;
                        List<string> workItemTypes = new List<string>();
                        for (int j = i; j < hmCustomFields.Count; j++)
                        {
                            workItemTypes.Add(hmCustomFields[j].WiType);
                        }
                        QueryOutput queryOutput = new QueryOutput()
                        {
                            QueryString = string.Empty,
                            WorkItemTypes = workItemTypes,
                            HmCustomFields = new List<HorizontalMatrixCustomField> { hmCustomField },
                        };
                        queryOutputs.Add(queryOutput);
                        queries.Add(string.Empty);
                    }
                }
                dataSources = RunQueryForHorizontal(queries, hmCustomFields, queryOutputs, tuple.Item1, tuple.Item2, dateTimeFormat, tzoffset, isTimeStampShow);
            }
            else
            {
                string iterationAreaClause = string.Empty;

                // This empty check guards only the query-building path; it returns null before any
                // timing is logged.
                if (hmCustomFields == null || hmCustomFields.Count == 0)
                {
                    return null;
                }

                if (hmCustomFields.Count == 1)
                {
                    iterationAreaClause = GetHMAreaIterationClause(hmCustomFields, false, false);
                    // Single-field case: a plain WorkItems query limited to the current team
                    // project, the field's type and its area/iteration clause, ordered by ID.
                    string queryString = string.Format(@"SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItems WHERE ([System.TeamProject] = '{0}' AND [System.WorkItemType] = '{1}'  {2} ) ORDER BY [System.Id] ", EscapeWiqlLiteral(WIProject.LocalWIProject.Name), EscapeWiqlLiteral(hmCustomFields[0].WiType), iterationAreaClause);

                    QueryOutput queryOutput = new QueryOutput()
                    {
                        QueryString = queryString,
                        WorkItemTypes = new List<string>() { hmCustomFields[0].WiType },
                        HmCustomFields = new List<HorizontalMatrixCustomField> { hmCustomFields[0] },
                    };
                    queryOutputs.Add(queryOutput);
                    queries.Add(queryString);
                }
                else
                {
                    // "VirtualLink" is removed from the caller's own LinkTypes lists, so the
                    // change persists on the passed fields after this call.
                    foreach (HorizontalMatrixCustomField hmCustomField in hmCustomFields)
                    {
                        if (hmCustomField.LinkTypes != null) hmCustomField.LinkTypes.Remove("VirtualLink");
                    }
                    var output = CreateLinkedQueryString(hmCustomFields, null);
                    queries = output.Item1;
                    queryOutputs = output.Item2;
                }

                Task<HorizontalMatrixDataSource> horizontalMatrixProcessing = Task.Factory.StartNew(
                    () => RunQueryForHorizontal(queries, hmCustomFields, queryOutputs,dateTimeFormat,tzoffset,isTimeStampShow));
                
                dataSources = horizontalMatrixProcessing.Result;
            }

            watch.Stop();
            Helper.Log(LogLevel.Info, "RunQueryForHorizontalMatrix End TotalMilliseconds: " + watch.Elapsed.TotalMilliseconds + " TotalSeconds: " + watch.Elapsed.TotalSeconds);
            return dataSources;
        }

        /// <summary>
        /// Folds target's top-level nodes into source, which is changed in place and returned. For
        /// each target node, source's top-level nodes and then each one's direct children are
        /// searched for the same id, and the target's links are appended to the first match. Only
        /// these two levels are searched; a target node with no match is dropped. Example: source A
        /// with child B, and target B with links [C], leaves C under A's B.
        /// </summary>
        private HorizontalMatrixDataSource MergeHorizontalMatrixDataSource(HorizontalMatrixDataSource source, HorizontalMatrixDataSource target)
        {
            foreach (HorizontalMatrixWIModel targetChildren in target)
            {
                foreach (HorizontalMatrixWIModel children in source)
                {
                    if (children.id == targetChildren.id)
                    {
                        children.links.AddRange(targetChildren.links);
                        break;
                    }

                    bool isExist = false;

                    foreach (HorizontalMatrixWIModel children1 in children.links)
                    {
                        if (children1.id == targetChildren.id)
                        {
                            children1.links.AddRange(targetChildren.links);
                            isExist = true;
                            break;
                        }
                    }
                    if (isExist)
                        break;
                }
            }
            return source;
        }

        /// <summary>
        /// Fills existing tree nodes in place with data converted from the matching work items. It
        /// returns false without changes when the tree or the item list is null or empty, and true
        /// otherwise. A failure on one node is logged and the loop moves on to the next node.
        /// </summary>
        private bool MergeHorizontalMatrixDataSource(ref HorizontalMatrixDataSource source, IList<IWorkItem> workitems,
                List<HorizontalMatrixCustomField> hmCustomFields , string dateTimeFormat, 
                float tzoffset, bool isTimeStampShow)
        {
            if (source == null || source.Count == 0 || workitems == null || workitems.Count == 0)
                return false;
            int wiId = 0;
            IWorkItem workItem = null;
            string linkTypeName = string.Empty;
            string wiType = string.Empty;
            HorizontalMatrixWIModel parent = null;

            foreach (HorizontalMatrixWIModel node in source)
            {
                try
                {
                    // Nodes without a positive id, and nodes whose id is absent from workitems,
                    // are left untouched, and so are their children.
                    if (node == null || node.id<=0)
                        continue;
                    wiId = node.id;
                    // A linear search over the item list for each node, so the cost grows with
                    // tree size times item count.
                    workItem = workitems.FirstOrDefault(x => x.Id == wiId);
                    if (workItem == null)
                        continue;
                    wiType = node.wiType;
                    linkTypeName = node.linkType;

                    HorizontalMatrixCustomField hmCustomField = null;
                    int index = -1;
                    // A node without a link type is matched on work item type alone
                    // (case-insensitive). Otherwise the field must also list that link name or the
                    // [Any] wildcard, so the same type can map to different fields depending on
                    // how it was reached.
                    if (string.IsNullOrEmpty(linkTypeName))
                    {
                        index = hmCustomFields.FindIndex(x => string.Equals(x.WiType, wiType,
                            StringComparison.InvariantCultureIgnoreCase));
                    }
                    else
                    {
                        index = hmCustomFields.FindIndex(x => string.Equals(x.WiType, wiType,
                            StringComparison.InvariantCultureIgnoreCase) && 
                            (x.LinkTypesAsName.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL) || x.LinkTypesAsName.Contains(linkTypeName)));
                    }
                    
                    // When no field matches, hmCustomField stays null and the conversion below
                    // still runs with a null field.
                    if (index > -1 && hmCustomFields.Count >= index)
                    {
                        hmCustomField = hmCustomFields[index];
                    }

                    parent = ConvertToHorizontalMatrixWIModel(workItem, hmCustomField, dateTimeFormat, tzoffset, isTimeStampShow);
                    // Only display data is copied; the node's id, wiType, linkType and links are
                    // kept. If the conversion returns null, the node keeps its old values but its
                    // children are still processed.
                    if (parent != null)
                    {
                        node.uid = parent.uid;
                        node.title = parent.title;
                        node.customFields = parent.customFields;
                        node.areaPath = parent.areaPath;
                        node.assignedTo = parent.assignedTo;
                        node.priority = parent.priority;
                        node.iteration = parent.iteration;
                        node.level = parent.level;
                        node.state = parent.state;
                        node.revisionId = parent.revisionId;
                    }
                    
                    // The recursion passes only the fields after the matched one, so each tree
                    // depth is matched against later configuration. Example: fields [Epic,
                    // Feature, Story] with this node matched to Epic at index 0 give its children
                    // [Feature, Story]. A node with no match or matched to the last field does not
                    // descend.
                    if (node.links != null && node.links.Count > 0 && index > -1 && hmCustomFields.Count > index + 1)
                    {
                        List<HorizontalMatrixCustomField> tempHmCustomFields = new List<HorizontalMatrixCustomField>();
                        for (int i = index + 1; i < hmCustomFields.Count; i++)
                        {
                            tempHmCustomFields.Add(hmCustomFields[i]);
                        }

                        HorizontalMatrixDataSource children = node.links;
                        // The children are passed by ref and written back, although the recursion
                        // only changes nodes inside the same collection.
                        MergeHorizontalMatrixDataSource(ref children, workitems, tempHmCustomFields, dateTimeFormat, tzoffset, isTimeStampShow);
                        node.links = children;
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "MergeHorizontalMatrixDataSource");
                }
            }
            return true;
        }

        /// <summary>
        /// Builds one linked WIQL query per matrix level plus a QueryOutput for each. Every output
        /// carries the query, the level's type followed by later target types, the fields from that
        /// level onward, and the specific IDs on the first level. It returns a pair of nulls when
        /// no fields are given.
        /// </summary>
        private Tuple<List<string>, List<QueryOutput>> CreateLinkedQueryString(List<HorizontalMatrixCustomField> hmCustomFields, List<int> specificWIIds, bool isSpecificWorkItems = false)
        {
            List<string> queries = new List<string>();
            List<QueryOutput> queryOutputs = new List<QueryOutput>();

            if (hmCustomFields == null || hmCustomFields.Count == 0)
            {
                return new Tuple<List<string>, List<QueryOutput>>(null, null);
            }
            string queryOfWIRowAreaIteration = string.Empty;
            string queryStringTemp1 = string.Empty;
            string queryOfWIAreaIteration = string.Empty;
            string queryStringTemp;

            // Normally one query is built per field except the last, since the last level has
            // nothing below it to link to; with specific IDs only one is built. Example: three
            // fields without specific IDs give two queries.
            int rowCounter = isSpecificWorkItems && specificWIIds != null ? 1 : hmCustomFields.Count - 1;

            // These clauses come from the first field alone. The source-side one is used on levels
            // after the first; the target-side one is appended after the target type filter in the
            // non-specific multi-field case.
            if (!hmCustomFields[0].IsDefaultAreaIteration && hmCustomFields[0].IsHMWorkItemType)
            {
                queryOfWIRowAreaIteration = GetHMAreaIterationClause(hmCustomFields, false, true);
                queryStringTemp1 = GetHMAreaIterationClause(hmCustomFields, true, true);
            }

            for (int i = 0; i < rowCounter; i++)
            {
                bool isMAYContain = true;
                List<string> workItemTypes = new List<string>() { hmCustomFields[i].WiType };
                List<HorizontalMatrixCustomField> tempHmCustomFields = new List<HorizontalMatrixCustomField>();
                tempHmCustomFields = hmCustomFields.GetRange(i, hmCustomFields.Count - i);
                queryOfWIAreaIteration = string.Empty;
                List<int> wiIds = null;

                // GetHMAreaIterationClause always receives the whole field list here, whichever
                // level is being built; the result is used only in the first-level, non-specific
                // query.
                if (hmCustomFields[i].IsHMWorkItemType)
                {
                    queryOfWIAreaIteration = GetHMAreaIterationClause(hmCustomFields, false, true);
                }

                // Deeper levels select their sources through a literal @ids token rather than by
                // team project, and they apply the first field's area/iteration clause.
                if (i > 0)
                {
                    queryStringTemp = string.Format(@"SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks WHERE ([Source].[System.Id] in (@ids) AND [Source].[System.WorkItemType] = '{0}' {1}) ", EscapeWiqlLiteral(hmCustomFields[i].WiType), queryOfWIRowAreaIteration);
                }
                else if (isSpecificWorkItems && specificWIIds != null)
                {
                    string strIds = string.Join(",", specificWIIds);
                    wiIds = specificWIIds;

                    if (hmCustomFields.Count == 1)
                    {
                        isMAYContain = false;
                        queryStringTemp = string.Format(@"SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItems WHERE ([System.Id] In ({0}) AND [System.WorkItemType] = '{1}') ", strIds, EscapeWiqlLiteral(hmCustomFields[0].WiType));
                    }
                    else
                    {
                        queryStringTemp = string.Format(@"SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks WHERE ( [Source].[System.Id] In (@ids) AND @isSpecificWorkItems ) ", strIds);
                    }
                }
                else
                {
                    // Default first level: every item of the level's type in the current team
                    // project, with that level's area/iteration clause.
                    queryStringTemp = string.Format(@"SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks WHERE ([Source].[System.TeamProject] = '{0}' AND [Source].[System.WorkItemType] = '{1}' {2} ) ", EscapeWiqlLiteral(WIProject.LocalWIProject.Name), EscapeWiqlLiteral(hmCustomFields[i].WiType), queryOfWIAreaIteration);
                }

                List<string> allLinkTypes = new List<string>();
                List<string> workItemTypeNames = new List<string>();
                int nextCounter = i + 1;
                // Collects the types and link types of all later fields to form the target side of
                // this level's query.
                for (int j = nextCounter; j < hmCustomFields.Count; j++)
                {
                    HorizontalMatrixCustomField hmCustomField = hmCustomFields[j];

                    workItemTypes.Add(hmCustomField.WiType);
                    workItemTypeNames.Add(hmCustomField.WiType);
                    List<string> linkTypes = new List<string>();

                    // remove duplicates if any
                    // eg. Story > Defect > Source story (under Story will have wrong results) needs repair
                    if (j > nextCounter)
                    {
                        bool isExists = false;
                        for (int k = 1; k < j; k++)
                        {
                            isExists = hmCustomFields[k].WiType == hmCustomField.WiType;
                            if (isExists)
                                break;
                        }
                        if (isExists)
                            continue;
                    }
                    // ends here

                    // Get Link types and distinct link type
                    if (hmCustomField.LinkTypes != null && hmCustomField.LinkTypes.Count > 0)
                    {
                        linkTypes.AddRange(hmCustomField.LinkTypes);
                    }
                    // Link types from any further fields of the same type are pooled with this
                    // field's and de-duplicated.
                    for (int k = j + 1; k < hmCustomFields.Count; k++)
                    {
                        if (hmCustomFields[k].WiType == hmCustomField.WiType &&
                            hmCustomFields[k].LinkTypes != null && hmCustomFields[k].LinkTypes.Count > 0)
                        {
                            linkTypes.AddRange(hmCustomFields[k].LinkTypes);
                        }
                    }
                    List<string> uLinkTypes = linkTypes.Distinct().ToList();
                    // ends here

                    if (uLinkTypes.Count == 0)
                        continue;

                    // When [Any] is present, the level's list is reduced to the wildcard alone;
                    // the clause below then skips link-type filtering for the whole query.
                    if (uLinkTypes != null && uLinkTypes.Count > 0 && uLinkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                    {
                        uLinkTypes = new List<string>() { CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL };
                    }

                    allLinkTypes.AddRange(uLinkTypes);
                }

                // Specific mode: the first field's type joins the names, and the token becomes
                // source and target type IN clauses over the distinct names. For a single field
                // the token is removed; the plain WorkItems query has no token, so nothing changes
                // there.
                if (isSpecificWorkItems)
                {
                    string queryStringTemp3 = string.Empty;
                    workItemTypeNames.Add(hmCustomFields[0].WiType);

                    if (hmCustomFields.Count > 1 && workItemTypeNames.Count > 0)
                    {
                        workItemTypeNames = workItemTypeNames.Distinct().ToList();
                        queryStringTemp3 = string.Format(@" AND [Target].[System.WorkItemType] In ('{0}')", String.Join("','", workItemTypeNames.Select(x => EscapeWiqlLiteral(x))));

                        string fromWorkItemTypeNames = string.Format(@" [Source].[System.WorkItemType] In ('{0}')", String.Join("','", workItemTypeNames.Select(x => EscapeWiqlLiteral(x))));
                        queryStringTemp = queryStringTemp.Replace("@isSpecificWorkItems", string.Format("{0} {1}", fromWorkItemTypeNames, queryStringTemp3));
                    }
                    else
                    {
                        queryStringTemp = queryStringTemp.Replace("@isSpecificWorkItems", "");
                    }
                }
                else if (hmCustomFields.Count > 1)
                {
                    string queryStringTemp2 = string.Empty;

                    if (workItemTypeNames.Count > 0)
                    {
                        queryStringTemp2 = string.Format(@" [Target].[System.WorkItemType] In ('{0}')", String.Join("','", workItemTypeNames.Distinct().Select(x => EscapeWiqlLiteral(x)).ToList()));
                        queryStringTemp += string.Format(@" AND ({0} {1}) ", queryStringTemp2, queryStringTemp1);
                    }
                    else
                    {
                        queryStringTemp += string.Format(@" {0} ", queryStringTemp1);
                    }
                }

                allLinkTypes = allLinkTypes.Distinct().ToList();
                string linkTypesInQuery = string.Empty;
                // The link-type clause is added only outside specific mode, when link types exist
                // and none is the wildcard. One name uses "="; several use an IN list. Example:
                // Parent and Child give " AND [System.Links.LinkType]  In ('Parent','Child') ".
                if (!isSpecificWorkItems && allLinkTypes != null && allLinkTypes.Count > 0 && !allLinkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                {
                    Boolean isTypeofThisList = allLinkTypes.Count == 1;

                    string eq = isTypeofThisList ? " = " : " In (";
                    string eq1 = isTypeofThisList ? "" : ")";

                    string linltypenames = string.Format(@"'{0}'", string.Join("','", allLinkTypes.Select(x => EscapeWiqlLiteral(x))));
                    linkTypesInQuery = string.Format(@" AND [System.Links.LinkType] {0}{1}{2} ", eq, linltypenames, eq1);
                }
                // MayContain keeps source items that have no matching links. It is left out of the
                // plain WorkItems query, which is not a link query.
                string mayContain = isMAYContain ? "mode(MayContain)" : "";
                queryStringTemp = string.Format(@"{0} {1} {2} ORDER BY [System.Id] ", queryStringTemp, linkTypesInQuery, mayContain);

                QueryOutput queryOutput = new QueryOutput()
                {
                    QueryString = queryStringTemp,
                    WorkItemTypes = workItemTypes,
                    HmCustomFields = tempHmCustomFields,
                    LinkedWorkItemIDs = wiIds,
                    IsSpecificWorkItems = isSpecificWorkItems,
                };
                queryOutputs.Add(queryOutput);
                queries.Add(queryStringTemp);

                // In specific mode, the method stops after the first level even when specificWIIds
                // is null and rowCounter was set to the field count minus one.
                if (i == 0 & isSpecificWorkItems)
                {
                    break;
                }
            }
            return new Tuple<List<string>, List<QueryOutput>>(queries, queryOutputs);
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted WIQL literal; for example
        /// it's becomes it''s. Null is returned as null.
        /// </summary>
        private static string EscapeWiqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
