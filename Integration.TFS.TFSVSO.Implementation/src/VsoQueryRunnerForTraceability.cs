/*
 * Builds WIQL queries for traceability grids and horizontal matrices, runs them against the work
 * item tracking service, and loads test case steps. Each traceability RunQuery starts the column
 * query on a task and reads the column IDs on the calling thread. It then starts the row query
 * with those IDs and link types, waits for both, and adds TraceabilityTestResults to the grid. The
 * horizontal matrix path builds one flat query for a single custom field, or hands two or more
 * fields to CreateLinkedQueryString, then blocks on RunQueryForHorizontal. The area and iteration
 * clause helpers check every operator against an allow-list and double single quotes in values
 * before formatting them into WIQL.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Integration.TFS.TFSVSO.Classes;
using Integration.TFS.TFSVSO.Implementation;
using torneTo.Web.Common;

using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Torrarix.TfsClients.Api;
using Microsoft.VisualStudio.Services.WebApi.Patch;

namespace Integration.TFS.TFSVSO.Implementation
{
    internal partial class VsoQueryRunnerForTraceability : VsoQueryRunner
    {
        private const bool CONST_TRAVERSE_LINKS_FOR_TRACEABILITY_GRID_ROW = true;
        private const bool CONST_TRAVERSE_LINKS_FOR_TRACEABILITY_GRID_COLUMN = false;
        private const string CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL = "[Any]";

        private const string CONST_WI_TYPE_TESTCASE = "Test Case";
        private const string CONST_HORIZONTALMATRIX_TESTRESULT = "Test Results";
        /// <summary>
        /// Base select for flat work item queries; callers append a where condition after it, as
        /// GetWorkitemByIDs does with an Id filter.
        /// </summary>
        private const string CONST_QUERYSTRING_WORKITEM = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItems where ";
        /// <summary>
        /// Same columns plus link type, selected from WorkItemLinks, so a where condition appended
        /// here can use [Source] and [Target] prefixes.
        /// </summary>
        private const string CONST_QUERYSTRING_WORKITEM_LINKS = "SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks where ";
        private const string CONST_VSTS_TCM_STEPS = "Microsoft.VSTS.TCM.Steps";
        private const string CONST_ATTACHED_FILE = "AttachedFile";
        private const string CONST_SYSTEM_TITLE = "System.Title";
        /// <summary>
        /// Selects links whose source is in the test case category with one of the given ids and
        /// whose target is in the requirement category; MustContain mode returns only sources that
        /// have such a link.
        /// </summary>
        private const string CONST_QUERYSTRING_PREREQUISITE_FOR_TESTRESULT = "SELECT [System.Id] FROM workitemLinks WHERE [Source].[System.WorkItemType] IN GROUP 'Microsoft.TestCaseCategory' AND [Source].[System.Id] IN (@ids) " +
                                            "AND [Target].[System.WorkItemType] IN GROUP 'Microsoft.RequirementCategory' ORDER BY [System.Id] MODE(MustContain)";
        private Dictionary<int, String> mTestResultFetchedData;
        private Task<List<TraceabilityTestResult>> mTaskTestCaseResultCol;

        private List<int> mTestCaseIDForTestResult = new List<int>();
        private bool mTMTestCaseResultFlag = true;
        public VsoQueryRunnerForTraceability(WITrackingHttpClientParam wiTrackingHttpClientParam, VsoWIProject wiProject,
            IDictionary<string, WorkItemRelationType> relationTypes,
            ILoggedInUserInfo userInfo
            )
             : base(wiTrackingHttpClientParam, wiProject, relationTypes, userInfo)
        {
        }

        public TraceabilityGridDataSource RunQuery(TraceabilityMatrixQueryTypeField tmCustomeFields)
        {
            var gridDataSource = new TraceabilityGridDataSource();

            // Cleared before the argument checks, so even a call that throws leaves no earlier
            // test result task in place.
            mTaskTestCaseResultCol = null;
            // The checks run in this order: a null argument, then an empty row query Guid, then an
            // empty column query Guid. Each throws before any query is started.
            if (tmCustomeFields == null)
            {
                throw new ArgumentNullException("Argument should not be null or empty");
            }

            if (tmCustomeFields.RowQueryGuid == Guid.Empty)
            {
                throw new ArgumentNullException("Row Query should not be empty");
            }

            if (tmCustomeFields.ColumnQueryGuid == Guid.Empty)
            {
                throw new ArgumentNullException("Column Query should not be empty");
            }

            // The column query runs on the thread pool without link traversal and with no link
            // types or ID filter.
            var taskColumnWiCol = Task.Factory.StartNew(() =>
            {
                var result = GetWorkItemsByQuery(tmCustomeFields.ColumnQueryGuid, false, null, null, false);
                return result;
            });

            // Runs on the calling thread while the column task is running, so the column IDs exist
            // before the row task starts. The row query cannot begin until this returns.
            var columnWIIDs = GetWorkitemIDs(tmCustomeFields.ColumnQueryGuid, true);
            var taskRowWiCol = Task.Factory.StartNew(() =>
            {
                // The row query traverses links, filtered by the chosen link types and restricted
                // by the column work item IDs.
                var result = GetWorkItemsByQuery(tmCustomeFields.RowQueryGuid, true, tmCustomeFields.LinkTypes, columnWIIDs, false);
                return result;
            });

            // Waits for both tasks; a failure in either surfaces here as an AggregateException.
            Task.WaitAll(taskRowWiCol, taskColumnWiCol);

            gridDataSource.rowDataSource = taskRowWiCol.Result;
            gridDataSource.columnDataSource = taskColumnWiCol.Result;
            // TraceabilityTestResults is read after the row and column queries complete, so any
            // test results they gathered are included.
            gridDataSource.testResults = TraceabilityTestResults;
            return gridDataSource;
        }

        /// <summary>
        /// Unlike the Guid overload, this builds the WIQL text itself from work item types, link
        /// types and area/iteration filters, and it does not validate its argument first.
        /// </summary>
        public TraceabilityGridDataSource RunQuery(TraceabilityMatrixCustomeFields tmCustomFields)
        {
            mTaskTestCaseResultCol = null;
            // Plain clause for the column query, for example " AND [System.AreaPath] Under 'P\A'
            // AND [System.IterationPath] = 'P\S1'".
            string areaIterationClause = GetTmAreaIterationClause(tmCustomFields);
            // Same filters with a [Source]. prefix on both fields, for the row query that runs
            // over work item links.
            string iterationClauseOnLKType = GetTmAreaIterationClause(tmCustomFields, true);
            string rowQueryString = CreateQueryString(true, null, tmCustomFields.rowWIType, 
                tmCustomFields.colWIType, tmCustomFields.linkTypes, iterationClauseOnLKType, true);
            string colQueryString = CreateQueryString(false, null, tmCustomFields.colWIType, String.Empty, 
                null, areaIterationClause, true);

            // Here the column query also receives the link types, where the Guid overload passes
            // null.
            var taskColumnWiCol = Task.Factory.StartNew(() =>
            {
                var result = GetWorkItemsByQuery(colQueryString, false, tmCustomFields.linkTypes, null, true);
                return result;
            });

            // Column IDs are read from the same query string before the row task starts, as in the
            // Guid overload.
            var columnWIIDs = GetWorkitemIDs(colQueryString,true);
            var taskRowWiCol = Task.Factory.StartNew(() =>
            {
                var result = GetWorkItemsByQuery(rowQueryString, true, tmCustomFields.linkTypes, columnWIIDs, true);
                return result;
            });

            Task.WaitAll(taskRowWiCol, taskColumnWiCol);

            var gridDataSource = new TraceabilityGridDataSource();
            gridDataSource.rowDataSource = taskRowWiCol.Result;
            gridDataSource.columnDataSource = taskColumnWiCol.Result;
            gridDataSource.testResults = TraceabilityTestResults;

            return gridDataSource;
        }

        public HorizontalMatrixDataSource RunQueryForHorizontalMatrix(HorizontalMatrixQueryTypeField hmQuertyTyeField,
            String dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true
            )
        {
            
            // Delegates to RunQueryForHorizontal with the same formatting options.
            HorizontalMatrixDataSource result = RunQueryForHorizontal( hmQuertyTyeField,  dateTimeFormat, tzoffset,  isTimeStampShow);

            return result;
        }

        public HorizontalMatrixDataSource RunQueryForHorizontalMatrixQueryBasedType(
            List <HorizontalMatrixQueryBasedTypeField> hmQuertyTyeFields,
            String dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true
            )
        {
            DebugLogger.LogInfo("RunQueryForHorizontalMatrixQueryBasedType() Start");
             // Delegates the whole list of query-based fields to
             // RunQueryForHorizontalQueryBasedType, with log lines around the call.
             HorizontalMatrixDataSource result = 
                RunQueryForHorizontalQueryBasedType(hmQuertyTyeFields, dateTimeFormat, tzoffset, isTimeStampShow);
            DebugLogger.LogInfo("RunQueryForHorizontalMatrixQueryBasedType() Start");
            return result;
        }


        public HorizontalMatrixDataSource RunQueryForHorizontalMatrix(
            List<HorizontalMatrixCustomField> hmCustomFields, List<String> linkTypes = null,
            String dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true
            )
        {
            Helper.Log(LogLevel.Info, "RunQueryForHorizontalMatrix End");
            // Times the whole call, including query building and the blocking wait below.
            Stopwatch sw = Stopwatch.StartNew();
            List<string> queries = new List<string>(); 
            List<QueryOutput> queryOutputs = 
                new List<QueryOutput>();
            String wiType = string.Empty;
            // A null or empty field list returns null, not an empty data source.
            if((hmCustomFields == null) || (hmCustomFields.Count == 0))
            {
                return null;
            }

            // With exactly one field, a flat WorkItems query is built here, filtered by team
            // project, work item type, area and iteration.
            if (hmCustomFields.Count == 1)
            {
                // Both operators are validated and both values escaped. An AreaPath of "Team's"
                // becomes 'Team''s' in the clause.
                String areaClause = String.Format("[System.AreaPath] {0} '{1}'", CheckWiqlOperator(hmCustomFields[0].AreaOperator), EscapeWiqlValue(hmCustomFields[0].AreaPath));
                String iterationClause = String.Format("[System.IterationPath] {0} '{1}'", CheckWiqlOperator(hmCustomFields[0].IterationOperator), EscapeWiqlValue(hmCustomFields[0].Iteration));
                // For "In" or "Not In", in any letter case, the area clause is rebuilt as a
                // parenthesized list, replacing the single-value form built above. The line above
                // still validates the operator, so an unsupported operator throws before either
                // form is used.
                if (CommonUtility.IsWiqlListOperator(hmCustomFields[0].AreaOperator))
                {
                    areaClause = String.Format("[System.AreaPath] {0} ('{1}')", hmCustomFields[0].AreaOperator, EscapeWiqlList(hmCustomFields[0].AreaPath));
                }
                if (CommonUtility.IsWiqlListOperator(hmCustomFields[0].IterationOperator))
                {
                    iterationClause = String.Format("[System.IterationPath] {0} ('{1}')", hmCustomFields[0].IterationOperator, EscapeWiqlList(hmCustomFields[0].Iteration));
                }

                
                // Project name and type are escaped the same way; results are ordered by Id.
                string queryString = String.Format(@"SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItems WHERE ([System.TeamProject] = '{0}' AND [System.WorkItemType] = '{1}' AND  {2} AND {3})  ORDER BY [System.Id] ",
                EscapeWiqlValue(WiProject.TeamProjectInternal.Name),
                EscapeWiqlValue(hmCustomFields[0].WiType),
                areaClause,
                iterationClause);

                // Bundles the query string with the single work item type and custom field it was
                // built from.
                var queryOutput = new QueryOutput
                {
                    QueryString = queryString,
                    WorkItemTypes = new List<String> { hmCustomFields[0].WiType },
                    HmCustomFields = new List<HorizontalMatrixCustomField> { hmCustomFields[0] }
                };
                queryOutputs.Add(queryOutput);
                // queries and queryOutputs stay parallel lists: here both hold one entry, at index
                // 0.
                queries.Add(queryString);
            }
            else
            {
                // Two or more fields go to CreateLinkedQueryString, which returns the query
                // strings and their matching QueryOutput entries as a pair.
                var queryOutput = CreateLinkedQueryString(hmCustomFields, null, false);
                queries = queryOutput.Item1;
                queryOutputs = queryOutput.Item2;
            }

            // The work runs on the thread pool, but Result below blocks at once, so the caller
            // still waits; a failure surfaces as an AggregateException.
            var taskHorizontalMatrixDataSourceCol = Task.Factory.StartNew(() =>
            {
                return RunQueryForHorizontal(queries, hmCustomFields, queryOutputs, dateTimeFormat, tzoffset, isTimeStampShow);
            });


            HorizontalMatrixDataSource result = taskHorizontalMatrixDataSourceCol.Result;
            sw.Stop();
            Helper.Log(LogLevel.Info, "RunQueryForHorizontalMatrix End " + 
                "TotalMilliseconds: " + sw.Elapsed.TotalMilliseconds.ToString() +
                " TotalSeconds: " + sw.Elapsed.TotalSeconds.ToString());
            return result;
        }

        public TestCaseDetailedCollection GetTestSteps(List<int> testcaseIds, bool fetchSubSharedSteps, bool fetchParameterValues)
        {
            DebugLogger.LogStart(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            TestCaseDetailedCollection testCaseSteps = new TestCaseDetailedCollection();
            try
            {
                // Loads the test cases page by page with full expansion, so each work item carries
                // what LoadTestBase reads.
                List<WorkItem> testCases = GetWorkItemsPageWise(testcaseIds, WorkItemExpand.All);
                List<int> sharedStepIds = new List<int>();
                foreach (WorkItem wi in testCases)
                {
                    if (wi != null)
                    {
                        // Work items without an Id are skipped and produce no entry in the result.
                        if (!wi.Id.HasValue)
                        {
                            continue;
                        }

                        TestCaseDetailedInfo testCaseDetailedInfo = new TestCaseDetailedInfo();
                        TestBaseHelper testBaseHelper = new TestBaseHelper();
                        ITestBase testBase = testBaseHelper.Create();
                        testCaseDetailedInfo.TestCaseID = wi.Id.Value;

                        testBase = LoadTestBase(wi);

                        // When a test case has no actions, its entry is still added but its Steps
                        // are never assigned here.
                        if (testBase.Actions != null)
                        {
                            List<TestCasesStep> stepsCol = new List<TestCasesStep>();
                            TestCasesStep step = null;
                            // Plain steps are formatted and kept only when the formatter returns
                            // non-null. Shared steps are kept as bare markers carrying their id.
                            // Actions of any other type are dropped.
                            foreach (ITestAction action in testBase.Actions)
                            {
                                step = new TestCasesStep();
                                if (action is ITestStep)
                                {
                                    ITestStep testStep = action as ITestStep;
                                    step = FormattedTestCaseSteps(testStep);
                                    if (step != null)
                                    {
                                        stepsCol.Add(step);
                                    }
                                }
                                else if (action is ISharedStep)
                                {
                                    ISharedStep sharedStep = action as ISharedStep;
                                    step.isSharedStep = true;
                                    step.SharedStepId = sharedStep.SharedStepId;
                                    // Ids are gathered across all test cases with no
                                    // de-duplication, so a shared step referenced twice appears
                                    // twice.
                                    sharedStepIds.Add(sharedStep.SharedStepId);
                                    stepsCol.Add(step);
                                }

                            }

                            testCaseDetailedInfo.Steps = stepsCol;
                        }
                        testCaseSteps.Add(testCaseDetailedInfo);
                    }
                }

                if (fetchSubSharedSteps)
                {
                    // The collection is replaced by the result of GetSubSharedStepsAndUpdateModel,
                    // which receives every collected shared step id.
                    testCaseSteps = GetSubSharedStepsAndUpdateModel(sharedStepIds, testCaseSteps);
                }

            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed. The method then returns the entries built
                // so far, and if the shared step pass throws, it returns the collection as it was
                // before that pass.
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return testCaseSteps;
        }
       
        #region private methods


        private static string EscapeWiqlValue(string value)
        {
            // Doubling a single quote is WIQL's escape inside a quoted literal: "O'Brien" becomes
            // "O''Brien". A null value stays null, and String.Format renders it as an empty
            // literal ''.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Operators are matched without regard to letter case, so "under" and "UNDER" both pass.
        /// </summary>
        private static readonly HashSet<string> WiqlOperators = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "=", "<>", ">", "<", ">=", "<=", "Under", "Not Under", "In", "Not In", "Contains", "Not Contains",
            "Contains Words", "Not Contains Words", "Ever", "Not Ever", "In Group", "Not In Group"
        };

        private static string CheckWiqlOperator(string op)
        {
            // The operator is checked against the allow-list after trimming, but the untrimmed
            // value is returned. " Under " passes the check and is emitted with its spaces.
            // Comparison ignores case, so "under" is accepted; the "In" branches in the callers
            // ignore case too and also cover "Not In".
            if (op == null || !WiqlOperators.Contains(op.Trim()))
            {
                // A null operator also lands here, as ArgumentException, not
                // ArgumentNullException.
                throw new ArgumentException("Unsupported WIQL operator: " + op);
            }
            return op;
        }

        private static string EscapeWiqlList(string value)
        {
            if (value == null)
            {
                return null;
            }
            // Splits on the "','" separator, escapes each piece, and rejoins. For example,
            // "A','B's" becomes "A','B''s", which callers wrap as ('A','B''s'). A trailing
            // separator yields an empty last item, ''.
            return String.Join("','", value.Split(new[] { "','" }, StringSplitOptions.None).Select(EscapeWiqlValue));
        }

        private string GetTmAreaIterationClause(TraceabilityMatrixCustomeFields tmCustomFields, bool includeSource=false)
        {
            string areaClause = string.Empty;
            string iterationClause = string.Empty;
            // When includeSource is set, the prefix is placed before both clauses by the {2} slots
            // in the final format.
            string source = includeSource ? "[Source]." : string.Empty;

            areaClause = String.Format("[System.AreaPath] {0} '{1}'", CheckWiqlOperator(tmCustomFields.areaOperator), EscapeWiqlValue(tmCustomFields.areaPath));
            iterationClause = String.Format("[System.IterationPath] {0} '{1}'", CheckWiqlOperator(tmCustomFields.iterationOperator), EscapeWiqlValue(tmCustomFields.iterationPath));
            // "In" or "Not In" takes a list written as a','b, which becomes ('a','b'). Any other
            // allowed operator compares against the single quoted value.
            if (CommonUtility.IsWiqlListOperator(tmCustomFields.areaOperator))
            {
                areaClause = String.Format("[System.AreaPath] {0} ('{1}')", tmCustomFields.areaOperator, EscapeWiqlList(tmCustomFields.areaPath));
            }
            if (CommonUtility.IsWiqlListOperator(tmCustomFields.iterationOperator))
            {
                iterationClause = String.Format("[System.IterationPath] {0} ('{1}')", tmCustomFields.iterationOperator, EscapeWiqlList(tmCustomFields.iterationPath));
            }

            // The result starts with " AND " so callers can append it directly to an existing
            // where condition.
            String areaAndIterationClause = String.Format(" AND {2}{0} AND {2}{1}",
                areaClause, iterationClause, source);
            return areaAndIterationClause;
        }

        /// <summary>
        /// Only the first custom field is read, so the list must hold at least one entry.
        /// </summary>
        private string GetHMAreaIterationClause(List<HorizontalMatrixCustomField> hmCustomFields, bool isTargetQuery, bool includeSourceTag=true)
        {
            string areaClause = string.Empty;
            string iterationClause = string.Empty;


            // When the first field is not flagged as a horizontal matrix work item type, no area
            // or iteration filter is added at all.
            if (!hmCustomFields[0].IsHMWorkItemType)
            {
                return string.Empty;
            }
            if (isTargetQuery)
            {

                // Target queries prefix both fields with [Target]., and list operators use the
                // same ('a','b') form as elsewhere.
                areaClause = String.Format("[Target].[System.AreaPath] {0} '{1}'", CheckWiqlOperator(hmCustomFields[0].AreaOperator), EscapeWiqlValue(hmCustomFields[0].AreaPath));
                iterationClause = String.Format("[Target].[System.IterationPath] {0} '{1}'", CheckWiqlOperator(hmCustomFields[0].IterationOperator), EscapeWiqlValue(hmCustomFields[0].Iteration));
                if (CommonUtility.IsWiqlListOperator(hmCustomFields[0].AreaOperator))
                {
                    areaClause = String.Format("[Target].[System.AreaPath] {0} ('{1}')", hmCustomFields[0].AreaOperator, EscapeWiqlList(hmCustomFields[0].AreaPath));
                }
                if (CommonUtility.IsWiqlListOperator(hmCustomFields[0].IterationOperator))
                {
                    iterationClause = String.Format("[Target].[System.IterationPath] {0} ('{1}')", hmCustomFields[0].IterationOperator, EscapeWiqlList(hmCustomFields[0].Iteration));
                }
            }
            else
            {
                // Source queries use a [Source]. prefix by default; passing false gives unprefixed
                // fields for flat WorkItems queries.
                String includeSourceText = includeSourceTag ? "[Source]." : "";
                areaClause = String.Format("{0}[System.AreaPath] {1} '{2}'",
                    includeSourceText, CheckWiqlOperator(hmCustomFields[0].AreaOperator), EscapeWiqlValue(hmCustomFields[0].AreaPath));
                iterationClause = String.Format("{0}[System.IterationPath] {1} '{2}'",
                    includeSourceText, CheckWiqlOperator(hmCustomFields[0].IterationOperator), EscapeWiqlValue(hmCustomFields[0].Iteration));
                if (CommonUtility.IsWiqlListOperator(hmCustomFields[0].AreaOperator))
                {
                    areaClause = String.Format("{0}[System.AreaPath] {1} ('{2}')",
                        includeSourceText, hmCustomFields[0].AreaOperator, EscapeWiqlList(hmCustomFields[0].AreaPath));
                }
                if (CommonUtility.IsWiqlListOperator(hmCustomFields[0].IterationOperator))
                {
                    iterationClause = String.Format("{0}[System.IterationPath] {1} ('{2}')",
                        includeSourceText, hmCustomFields[0].IterationOperator, EscapeWiqlList(hmCustomFields[0].Iteration));
                }
            }
            // As with the traceability clause, the result starts with " AND " for appending to a
            // where condition.
            String areaAndIterationClause = String.Format(" AND {0} AND {1}",
                areaClause, iterationClause );
            return areaAndIterationClause;
        }


        private List<WorkItem> GetWorkitemByIDs( List<int> workitemIDs, bool expandWI)
        {
            List<WorkItem> workItems = null;
            // A null or empty list returns null, not an empty list, and sends no request.
            if (workitemIDs == null || workitemIDs.Count == 0)
            {
                return workItems;
            }

            // Duplicates are removed and ids sorted on a new list, so the caller's list is not
            // reordered. For example, [5,3,5] becomes [3,5].
            workitemIDs = workitemIDs.Distinct().ToList();
            workitemIDs.Sort();
            string whereClause = string.Empty;
            string ids = String.Join(",", workitemIDs);
            // A single id uses "=", and more ids use an In list. For example, [3,5] gives
            // "[System.Id] In (3,5)".
            if (workitemIDs.Count == 1)
            {
                whereClause = String.Format("[System.Id] = {0}", ids);
            }
            else
            {
                whereClause = String.Format("[System.Id] In ({0})", ids);
            }

            Wiql wiql =
               new Wiql()
               {
                   Query = String.Format("{0} {1}", CONST_QUERYSTRING_WORKITEM,whereClause)
               };

            try
            {
                // A new client is created on each call from the stored base URI and credentials.
                // The query is scoped to the project Id, and Result blocks until the service
                // answers.
                WorkItemTrackingHttpClient httpClientLoad = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                WorkItemQueryResult workitemQueryResult = httpClientLoad.QueryByWiqlAsync(
                wiql,
                _wiProject.TeamProjectInternal.Id).Result;
                var wiRefs = workitemQueryResult.WorkItems.ToArray();
                 workItems = GetWorkItemsByReferences(wiRefs, expandWI);
            }
            catch (Exception e)
            {
                // A failed query or load is logged; the method then returns null unless the load
                // had already assigned the list.
                DebugLogger.LogError(e, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

            return workItems;
        }

        #endregion

        List<WorkItem> RunFlatQuery(string wiql, Dictionary<string, string> variables, List<int> lstIds)
        {
            var wiqlString = new StringBuilder();
            wiqlString.AppendLine("SELECT * ");
            wiqlString.AppendLine("FROM WorkItems");

            {
                // Duplicates are removed so each work item is requested once. The items are
                // fetched directly by id with full expansion.
                lstIds = lstIds.Distinct().ToList();
                WorkItemTrackingHttpClient httpClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                var workitems = httpClient.GetWorkItemsAsyncCustom(lstIds.ToArray(), WorkItemExpand.All);
                return workitems;
            }
        }
    }

}
