/*
 * Attaches test run and test result data to the matching nodes of a horizontal traceability tree,
 * and builds and runs the WIQL that supplies that tree's work item IDs and link rows.
 * UpdateRecursiveLink walks the tree for one result, handing suite nodes to AddTestRun and test
 * case nodes to AddTestResult, which append "Test Run" or "Test Result" child nodes marked as
 * virtual links. On the query side, EscapeWiqlValue escapes values, area and iteration operators
 * are checked against a fixed set, and CreateQueryString joins the conditions. GetWorkItemIDs and
 * the GetWorkItemLinkInfo overloads run such text, or a stored query by GUID, and reduce the rows
 * to IDs or link rows.
 */
using torneTo.Web.Common;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QueryType = Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.QueryType;
using WorkItemReference = Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemReference;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class QueryRunnerForTraceability : QueryRunner
    {
        /// <summary>
        /// Find horizontal matrix node item and update the node with the new data
        /// </summary>
        private HorizontalMatrixDataSource UpdateRecursiveLink(HorizontalMatrixDataSource dataSource, TestCaseResult result, TestRun run)
        {
            //go through all the workitem node in collection, find the testcase node and update it with the data from testcase result
            for (int dataSourceCollIndex = 0; dataSourceCollIndex < dataSource.Count; dataSourceCollIndex++)
            {
                // The ID to compare is picked by the node's type: a plan node is compared with the
                // result's plan ID, a suite node with its suite ID, and a test case node with its
                // test case ID. For any other type id stays 0, so such a node matches only if its
                // own id is 0. Convert.ToInt32 turns a null string ID into 0 and throws
                // FormatException on a non-numeric one.
                int id = 0;

                //get the ID from testresult based on the node type
                if (dataSource[dataSourceCollIndex].wiType == "Test Plan")
                {
                    id = Convert.ToInt32(result.TestPlan.Id);
                }
                else if (dataSource[dataSourceCollIndex].wiType == "Test Suite")
                {
                    id = Convert.ToInt32(result.TestSuite.Id);
                }
                else if (dataSource[dataSourceCollIndex].wiType == CONST_WI_TYPE_TESTCASE)
                {
                    id = Convert.ToInt32(result.TestCase.Id);
                }

                //compare the ID of dataSource node with the obtained id from testresult. If found a match add the result and update the node
                if (dataSource[dataSourceCollIndex].id == id)
                {
                    // A matched plan node gets no new child. Only suites get the run and only test
                    // cases get the result, and each is replaced by the node the helper returns.
                    if (dataSource[dataSourceCollIndex].wiType == "Test Suite")
                    {
                        dataSource[dataSourceCollIndex] = AddTestRun(dataSource[dataSourceCollIndex], run);
                    }
                    else if (dataSource[dataSourceCollIndex].wiType == CONST_WI_TYPE_TESTCASE)
                    {
                        dataSource[dataSourceCollIndex] = AddTestResult(dataSource[dataSourceCollIndex], result);
                    }

                    // The walk descends only below matched nodes, so a test case is reached only
                    // through a chain of matching ancestors. Example: a tree plan 1 > suite 7 >
                    // case 30 and a result with plan 1, suite 7 and case 30. The plan matches,
                    // suite 7 gets the run and case 30 gets the result. If the result names suite
                    // 8, suite 7 fails to match and case 30 is never visited. The nested call's
                    // return value is not kept.
                    if (dataSource[dataSourceCollIndex].links.Count > 0)
                    {
                        UpdateRecursiveLink(dataSource[dataSourceCollIndex].links, result, run);
                    }
                }
            }

            // The same collection that was passed in is returned.
            return dataSource;
        }
        /// <summary>
        /// Add the testrun run information to the given test plan/suite node
        /// </summary>
        private HorizontalMatrixWIModel AddTestRun(HorizontalMatrixWIModel modelSuite, TestRun testRun)
        {
            try
            {
                // A run is added at most once per suite, because the lookup finds an existing
                // "Test Run" child with the same run ID. Example: three results from run 42 under
                // suite 7 leave one run node, built from the run passed on the first call.
                var obtainedTestRunLink = modelSuite.links.Find((x) =>
                {
                    return (x.wiType == "Test Run" && x.id == testRun.Id);
                });
                if (obtainedTestRunLink == null)
                {
                    obtainedTestRunLink = new HorizontalMatrixWIModel();

                    obtainedTestRunLink.id = testRun.Id;
                    obtainedTestRunLink.wiType = "Test Run";
                    obtainedTestRunLink.state = testRun.State;
                    obtainedTestRunLink.title = testRun.Name;

                    //fetch the user information based on the workitem test result field
                    string runBy = string.Empty;
                    TfsUserInfo userInfo;
                    // The owner's display name is used only when an owner is set and the lookup
                    // succeeds; otherwise the "Owner" field is an empty string.
                    if (testRun.Owner != null && this.WIProject.GetTfsUserByWIFieldProperty(testRun.Owner, out userInfo))
                    {
                        runBy = userInfo.DisplayName;
                    }

                    //generate the custom fields
                    List<Tuple<string, string>> testRunFields = new List<Tuple<string, string>>();
                    testRunFields.Add(new Tuple<string, string>("System.Id", testRun.Id.ToString()));
                    testRunFields.Add(new Tuple<string, string>(CONST_SYSTEM_TITLE, testRun.Name));
                    testRunFields.Add(new Tuple<string, string>("System.State", testRun.State));

                    //Add custom fields
                    testRunFields.Add(new Tuple<string, string>("Completed Date", testRun.CompletedDate.ToString()));
                    testRunFields.Add(new Tuple<string, string>("Unanalyzed Test", testRun.UnanalyzedTests.ToString()));
                    testRunFields.Add(new Tuple<string, string>("Total Test", testRun.TotalTests.ToString()));
                    testRunFields.Add(new Tuple<string, string>("Not Applicable Test", testRun.NotApplicableTests.ToString()));
                    testRunFields.Add(new Tuple<string, string>("Pass Test", testRun.PassedTests.ToString()));
                    testRunFields.Add(new Tuple<string, string>("Is Automated", testRun.IsAutomated.ToString()));
                    testRunFields.Add(new Tuple<string, string>("Start Date", testRun.StartedDate.ToString()));
                    testRunFields.Add(new Tuple<string, string>("Owner", runBy));
                    testRunFields.Add(new Tuple<string, string>("System.State", testRun.State));

                    obtainedTestRunLink.customFields = testRunFields;


                    // Run nodes carry the same "vLink" link type and "VirtualLink" reference name
                    // as the result nodes made by AddTestResult.
                    obtainedTestRunLink.linkType = "vLink";
                    obtainedTestRunLink.linkRefName = "VirtualLink";
                    modelSuite.links.Add(obtainedTestRunLink);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed. Because Add is the last step, a failure
                // before it leaves the suite without a run node, and the suite is returned either
                // way.
                DebugLogger.LogError(ex);
            }
            return modelSuite;
        }
        /// <summary>
        /// Add the test result information to the given test case node
        /// </summary>
        private HorizontalMatrixWIModel AddTestResult(HorizontalMatrixWIModel modelTestcase, TestCaseResult result)
        {
            // Unlike AddTestRun, no existing child is looked up here, so each call appends a new
            // "Test Result" node, even for a result that was already added.
            HorizontalMatrixWIModel testCaseResultModel = new HorizontalMatrixWIModel();
            try
            {
                testCaseResultModel.id = result.Id;
                testCaseResultModel.wiType = "Test Result";
                testCaseResultModel.state = result.State;

                //fetch the user information based on the workitem test result field
                string runBy = string.Empty;
                TfsUserInfo userInfo;
                // Three separate user lookups fill Run By, Last Updated By and Owner. Each stays
                // an empty string when the identity is null or the lookup fails.
                if (result.RunBy != null && this.WIProject.GetTfsUserByWIFieldProperty(result.RunBy, out userInfo))
                {
                    runBy = userInfo.DisplayName;
                }
                string lastUpdatedBy = string.Empty;
                TfsUserInfo userInfoLastUpdated;
                if (result.LastUpdatedBy != null && this.WIProject.GetTfsUserByWIFieldProperty(result.LastUpdatedBy, out userInfoLastUpdated))
                {
                    lastUpdatedBy = userInfoLastUpdated.DisplayName;
                }

                string owner = string.Empty;
                TfsUserInfo ownerUserInfo;
                if (result.Owner != null && this.WIProject.GetTfsUserByWIFieldProperty(result.Owner, out ownerUserInfo))
                {
                    owner = ownerUserInfo.DisplayName;
                }
                //custom fields
                List<Tuple<string, string>> testInfoCustomFields = new List<Tuple<string, string>>();
                //add required custom fields
                testInfoCustomFields.Add(new Tuple<string, string>("System.Id", result.Id.ToString()));
                // Results have no title of their own, so the title field is left empty.
                testInfoCustomFields.Add(new Tuple<string, string>(CONST_SYSTEM_TITLE, ""));
                testInfoCustomFields.Add(new Tuple<string, string>("System.State", result.State));
                // If reading the configuration name throws, the catch below logs the error. The
                // test case is then returned without a result node, because Add comes last.
                testInfoCustomFields.Add(new Tuple<string, string>("Config Name", result.Configuration.Name));
                testInfoCustomFields.Add(new Tuple<string, string>("Outcome", result.Outcome));
                testInfoCustomFields.Add(new Tuple<string, string>("Owner", owner));
                // Duration comes from DurationInMs, so it is in milliseconds.
                testInfoCustomFields.Add(new Tuple<string, string>("Duration", result.DurationInMs.ToString()));
                testInfoCustomFields.Add(new Tuple<string, string>("Run By", runBy));
                testInfoCustomFields.Add(new Tuple<string, string>("Last Updated By", lastUpdatedBy));
                testInfoCustomFields.Add(new Tuple<string, string>("Last Updated Date", result.LastUpdatedDate.ToString()));
                testInfoCustomFields.Add(new Tuple<string, string>("Priority", result.Priority.ToString()));

                testCaseResultModel.customFields = testInfoCustomFields;

                //Update the link type and reference name
                testCaseResultModel.linkType = "vLink";
                testCaseResultModel.linkRefName = "VirtualLink";
                // The result node is placed under the test case node that UpdateRecursiveLink
                // matched to it.
                modelTestcase.links.Add(testCaseResultModel);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return modelTestcase;
        }
        /// <summary>
        /// These are the operators accepted for area and iteration clauses. Matching ignores case,
        /// so "under" and "UNDER" both pass.
        /// </summary>
        private static readonly HashSet<string> WiqlOperators = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "=", "<>", ">", "<", ">=", "<=",
            "In", "Not In", "Under", "Not Under",
            "Contains", "Not Contains", "Contains Words", "Not Contains Words",
            "In Group", "Not In Group", "Ever", "Not Ever"
        };

        /// <summary>
        /// Null or empty input is returned as is. Other input is trimmed only for the check, and
        /// the original text is returned with its spaces. Example: " Under " passes and " Under "
        /// is returned, while "Like" throws ArgumentException.
        /// </summary>
        private static string ValidateWiqlOperator(string wiqlOperator)
        {
            if (!string.IsNullOrEmpty(wiqlOperator) && !WiqlOperators.Contains(wiqlOperator.Trim()))
                throw new ArgumentException("Unsupported query operator: " + wiqlOperator);
            return wiqlOperator;
        }

        /// <summary>
        /// Builds the area and iteration conditions that go after a query's other conditions, which
        /// is why the result starts with " AND ". With includeSource, both fields get the [Source].
        /// prefix used in link queries. Example: operator "Under", area "Team's Area", iteration
        /// "Sprint 1" and includeSource give " AND [Source].[System.AreaPath] Under 'Team''s Area'
        /// AND [Source].[System.IterationPath] Under 'Sprint 1'".
        /// </summary>
        private string GetTmAreaIterationClause(TraceabilityMatrixCustomeFields tmCustomFields, bool includeSource = false)
        {
            string areaClause = string.Empty;
            string iterationClause = string.Empty;
            string source = includeSource ? "[Source]." : string.Empty;
            string areaPath = tmCustomFields.areaPath;
            string iterationPath = tmCustomFields.iterationPath;
            // Single quotes are doubled so that a path such as Team's Area stays inside the WIQL
            // string literal.
            if (!string.IsNullOrEmpty(areaPath) && areaPath.Contains("'"))
                areaPath = areaPath.Replace("'", "''");
            if (!string.IsNullOrEmpty(iterationPath) && iterationPath.Contains("'"))
                iterationPath = iterationPath.Replace("'", "''");

            // An operator outside WiqlOperators throws here, before any text is built.
            string areaOperator = ValidateWiqlOperator(tmCustomFields.areaOperator);
            string iterationOperator = ValidateWiqlOperator(tmCustomFields.iterationOperator);

            areaClause = string.Format("[System.AreaPath] {0} '{1}'", areaOperator, areaPath);
            iterationClause = string.Format("[System.IterationPath] {0} '{1}'", iterationOperator, iterationPath);

            // "In" needs a parenthesised list, so the clause is rebuilt as "[System.AreaPath] In
            // ('path')". The test ignores case and also covers "Not In".
            if (CommonUtility.IsWiqlListOperator(areaOperator))
                areaClause = string.Format("[System.AreaPath] {0} ('{1}')", areaOperator, areaPath);
            if (CommonUtility.IsWiqlListOperator(iterationOperator))
                iterationClause = string.Format("[System.IterationPath] {0} ('{1}')", iterationOperator, iterationPath);

            return string.Format(" AND {2}{0} AND {2}{1}", areaClause, iterationClause, source);
        }
        /// <summary>
        /// It is a list of workitem IDs from queryclause and linked workitems have IDs added to the list as only one level depth
        /// </summary>
        private List<int> GetWorkItemIDs(string queryString, bool includeLinkedWI, bool includeTopLevelWI = true, string queryGuid = null)
        {
            // Returns sorted, distinct IDs, taken either from the WIQL text or from the saved
            // query with the given GUID. The GUID is used when one is given and the execute-by-IDs
            // setting is off. includeTopLevelWI keeps the root items, and includeLinkedWI keeps
            // the targets of rows that have a source.
            DebugLogger.LogStart("QueryRunnerForTraceability", "GetWorkItemIDs1");
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            List<int> wiIDs = new List<int>();

            try
            {
                // The text path runs when the configuration flag is set or no GUID is given, and
                // queryString must then be set.
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.UseExecuteByIdsAPI) || string.IsNullOrEmpty(queryGuid))
                {
                    Helper.IsNull(queryString);
                    // The context supplies the values for the @project and @currentIteration
                    // macros in the query text.
                    Dictionary<string, string> contextInfo = new Dictionary<string, string>();
                    contextInfo.Add("project", this.WIProject.LocalWIProject.Name);
                    String currentIteration = this.WIProject.GetCurrentIterationPath(null);
                    contextInfo.Add("currentIteration", currentIteration);
                    // exuectue query to get all workitem IDs based on the query string
                    Query traceQuery = null;
                    traceQuery = new Query(this.WIProject.LocalWIProject.Store, queryString, contextInfo);

                    // A flat query returns IDs directly, so includeLinkedWI has no effect for it.
                    if (!traceQuery.IsLinkQuery && !traceQuery.IsTreeQuery)
                    {
                        var queryResult = traceQuery.RunRegularQuery().ToList();
                        if (includeTopLevelWI)
                        {
                            if (queryResult != null && queryResult.Count > 0)
                            {
                                wiIDs.AddRange(queryResult);
                            }
                        }
                    }
                    else
                    {
                        var queryResult = traceQuery.RunLinkQuery().ToList();
                        List<int> wiCollection = null;
                        // In link query rows, a top-level item appears as a row with SourceId 0
                        // and its own ID as TargetId. Example: rows (0→5), (5→9), (5→12) and (0→7)
                        // give 5 and 7 here, and 9 and 12 for includeLinkedWI. With both flags
                        // set, the list is 5, 7, 9, 12.
                        if (includeTopLevelWI)
                        {
                            //take only the source nodes from link segment which have source id value 0, this will fetch only the top level id if query result has top level id
                            wiCollection = queryResult.Where((x) =>
                            {
                                return (x.SourceId == 0);
                            }).Select((x) =>
                            {
                                return x.TargetId;
                            }).ToList();

                            if (wiCollection != null && wiCollection.Count > 0)
                            {
                                wiIDs.AddRange(wiCollection);
                            }
                        }

                        // Rows whose SourceId is above zero are link rows, and their targets are
                        // the linked items.
                        if (includeLinkedWI)
                        {
                            wiCollection = queryResult.Where((x) =>
                            {
                                return (x.SourceId > 0);
                            }).Select((x) =>
                            {
                                return x.TargetId;
                            }).ToList();

                            if (wiCollection != null && wiCollection.Count > 0)
                            {
                                wiIDs.AddRange(wiCollection);
                            }
                        }
                    }
                }
                else
                {
                    Guid queryGuidParsed;
                    // A GUID that fails to parse adds nothing, so an empty list is returned
                    // without an error.
                    bool isParseSuccess = Guid.TryParse(queryGuid, out queryGuidParsed);
                    if (isParseSuccess)
                    {
                        // The stored query runs through the REST client, and .Result blocks until
                        // the call completes. An exception from the call reaches the catch below.
                        WorkItemQueryResult queryStringFP = this.WIProject.WorkItemTrackingWebApiClient.QueryByIdAsync(this.WIProject.Id, queryGuidParsed).Result;

                        if (queryStringFP == null)
                            throw new Exception("Unable to get Query having GUID: " + queryGuid);

                        WorkItemReference[] workItemRefs = null;
                        // A flat stored query lists its items in WorkItems. Other query types
                        // return WorkItemRelations, whose root rows have no source or a source
                        // with ID 0.
                        if (queryStringFP.QueryType == QueryType.Flat)
                        {
                            workItemRefs = includeTopLevelWI ? queryStringFP.WorkItems.ToArray() : new WorkItemReference[0];
                        }
                        else
                        {
                            var workItemRelations = queryStringFP.WorkItemRelations.ToList();
                            List<WorkItemReference> workItemRefsColl = new List<WorkItemReference>();
                            if (includeLinkedWI)
                            {
                                // Both ends of each relation are taken, so top-level items and
                                // their links are mixed together here. Without includeTopLevelWI
                                // only the targets of real links are kept.
                                workItemRelations.ForEach((link) =>
                                {
                                    if (link.Source != null && includeTopLevelWI)
                                        workItemRefsColl.Add(link.Source);

                                    if (link.Target != null && (includeTopLevelWI || (link.Source != null && link.Source.Id > 0)))
                                        workItemRefsColl.Add(link.Target);

                                });
                            }
                            else if (includeTopLevelWI)
                            {
                                workItemRelations.ForEach((link) =>
                                {
                                    // Only roots are kept: rows with no source or a source of ID
                                    // 0, and a target with a positive ID. With neither flag set,
                                    // the list stays empty.
                                    if (link.Source == null || link.Source.Id == 0)
                                    {
                                        if (link.Target != null && link.Target.Id > 0)
                                            workItemRefsColl.Add(link.Target);
                                    }
                                });
                            }

                            workItemRefs = workItemRefsColl.ToArray();
                        }

                        foreach (var item in workItemRefs)
                        {
                            wiIDs.Add(item.Id);
                        }
                    }
                }

                // Sorting and then calling Distinct gives ascending unique IDs, since Distinct
                // keeps the first of each value in order. Example: 9, 5, 9, 7 becomes 5, 7, 9, 9
                // and then 5, 7, 9.
                if (wiIDs != null && wiIDs.Count > 0)
                {
                    wiIDs.Sort();
                    wiIDs = wiIDs.Distinct().ToList();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, and the caller gets the IDs gathered so far,
                // which may be an empty list.
                DebugLogger.LogError(ex);
            }

            stopWatch.Stop();

            // Elapsed.Minutes, Seconds and Milliseconds are parts of the time span, not totals.
            // The fourth argument is the ID count.
            DebugLogger.LogInfo(string.Format("Time taken to GetWorkItemIDs1 {3} is {0}:{1}:{2} min:secs:mil ",
                                                                    stopWatch.Elapsed.Minutes,
                                                                    stopWatch.Elapsed.Seconds,
                                                                    stopWatch.Elapsed.Milliseconds, wiIDs.Count));
            DebugLogger.LogEnd("QueryRunnerForTraceability", "GetWorkItemIDs1");

            return wiIDs;
        }

        /// <summary>
        /// Runs WIQL text and returns its link rows, or null when the query is flat.
        /// includeWithLinksOnly drops the root rows, whose SourceId is 0.
        /// </summary>
        private List<WorkItemLinkInfo> GetWorkItemLinkInfo(string queryString, bool includeWithLinksOnly)
        {
            Helper.IsNull(queryString);

            Dictionary<string, string> contextInfo = new Dictionary<string, string>();
            contextInfo.Add("project", this.WIProject.LocalWIProject.Name);

            Query traceQuery = null;
            List<WorkItemLinkInfo> wiRelations = null;

            // The project context is passed only when the text contains @project. The check is
            // done in lower case, so @Project also counts.
            if (queryString.ToLower().Contains("@project"))
            {
                traceQuery = new Query(this.WIProject.LocalWIProject.Store, queryString, contextInfo);
            }
            else
            {
                traceQuery = new Query(this.WIProject.LocalWIProject.Store, queryString);
            }

            // Unlike the one-argument overload, errors here are not caught, so a failing query
            // throws to the caller.
            if (traceQuery.IsLinkQuery || traceQuery.IsTreeQuery)
            {
                wiRelations = traceQuery.RunLinkQuery().ToList();

                if (includeWithLinksOnly)
                {
                    wiRelations = wiRelations.Where((x) =>
                    {
                        return x.SourceId > 0;
                    }).Select((x) => { return x; }).ToList();
                }
            }

            return wiRelations;
        }

        /// <summary>
        /// Doubles single quotes for WIQL string literals, so O'Brien becomes O''Brien. Null stays
        /// null, and string.Format then writes it as empty text.
        /// </summary>
        private static string EscapeWiqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds a WIQL query from the base text and one parenthesised group holding the
        /// AND-joined conditions and the area and iteration clause. The order clause follows, and
        /// for link queries the mode. Example: a flat query with type Bug and IDs 3, 3, 8 gets
        /// [System.WorkItemType] = 'Bug' AND [System.Id] In (3,8), ordered by [System.Id].
        /// </summary>
        private string CreateQueryString(bool isLinkQuery, List<int> wiIDs, string wiType, string linkWIType, List<string> linkTypes, string areaIterationClause, bool includeProject)
        {
            string queryString = string.Empty;

            string baseQuery = CONST_QUERYSTRING_WORKITEM;
            string orderClause = " ORDER BY [System.Id]";
            string asOfClause = string.Empty;

            List<string> queryInfo = new List<string>();

            // In a link query, Source fields filter the items the query starts from, and Target
            // fields filter the items they link to.
            if (isLinkQuery)
            {
                if (!String.IsNullOrEmpty(linkWIType))
                    queryInfo.Add(String.Format("[Target].[System.WorkItemType] = '{0}'", EscapeWiqlValue(linkWIType)));

                if (!String.IsNullOrEmpty(wiType))
                    queryInfo.Add(String.Format("[Source].[System.WorkItemType] = '{0}'", EscapeWiqlValue(wiType)));

                if (linkTypes != null)
                {
                    // Empty entries are removed from the caller's own list, so the caller sees the
                    // list change.
                    linkTypes.RemoveAll((x) =>
                    {
                        return string.IsNullOrEmpty(x);
                    });

                    // If the allow-all value is among the link types, the link type filter is
                    // dropped entirely. One type uses "=" and several use "In (...)". Example:
                    // ["Parent"] gives [System.Links.LinkType]  = 'Parent', and ["Parent",
                    // "Child"] gives [System.Links.LinkType]  In ('Parent','Child').
                    if (linkTypes.Count > 0 && !linkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                    {
                        bool isSingleVal = linkTypes.Count == 1;

                        string clauseVariable = isSingleVal ? " = " : " In (";
                        string endVariable = isSingleVal ? "" : ")";

                        String linkTypesFormat = String.Format("'{0}'", String.Join("','", linkTypes.Select(EscapeWiqlValue)));

                        if (!String.IsNullOrEmpty(linkTypesFormat))
                            queryInfo.Add(String.Format("[System.Links.LinkType] {0}{1}{2} ", clauseVariable, linkTypesFormat, endVariable));
                    }
                }

                // As in the flat branch, an empty list adds no ID filter.
                if (wiIDs != null && wiIDs.Count > 0)
                {
                    // Duplicate IDs are written once, so 3, 3, 8 becomes In (3,8).
                    string wiIDsFormat = string.Join(",", wiIDs.Distinct());
                    queryInfo.Add(String.Format("[Source].[System.Id] In ({0}) ", wiIDsFormat));
                }

                if (includeProject)
                {
                    queryInfo.Add(string.Format("[Source].[System.TeamProject] = '{0}'",
                        EscapeWiqlValue(this.WIProject.LocalWIProject.Name)));
                }

                orderClause = " ORDER BY [Source].[System.Id]";
                baseQuery = CONST_QUERYSTRING_WORKITEM_LINKS;
                // MayContain is the link query mode and is written after ORDER BY. It returns
                // matching source items even when none of their links match.
                asOfClause = "mode(MayContain)";
            }
            else
            {
                // A flat query filters only by type, IDs and project, so linkWIType and linkTypes
                // are not used.
                if (!String.IsNullOrEmpty(wiType))
                    queryInfo.Add(String.Format("[System.WorkItemType] = '{0}'", EscapeWiqlValue(wiType)));

                if (wiIDs != null && wiIDs.Count > 0)
                {
                    string wiIDsFormat = string.Join(",", wiIDs.Distinct());
                    queryInfo.Add(String.Format("[System.Id] In ({0}) ", wiIDsFormat));
                }

                if (includeProject)
                {
                    queryInfo.Add(string.Format("[System.TeamProject] = '{0}'",
                       EscapeWiqlValue(this.WIProject.LocalWIProject.Name)));
                }
            }

            string combinedQueryInfo = string.Join(" AND ", queryInfo);

            // areaIterationClause sits inside the same parentheses as the joined conditions, so
            // its leading AND joins onto them.
            queryString = string.Format("{0} ({1} {2}) {3} {4}", baseQuery, combinedQueryInfo, areaIterationClause, orderClause, asOfClause);

            return queryString;
        }

        /// <summary>
        /// In this multi-value form, types are always written as In lists, even for a single type,
        /// and linkWIIds adds a filter on the target IDs. Example: wiTypes Bug and Task give
        /// [Source].[System.WorkItemType] In ('Bug','Task') in a link query.
        /// </summary>
        private String CreateQueryString(bool isLinkQuery, List<int> wiIDs, List<string> wiTypes, List<string> linkWITypes, List<string> linkTypes, string areaIterationClause, bool includeProject, List<int> linkWIIds)
        {
            string queryString = string.Empty;

            string baseQuery = CONST_QUERYSTRING_WORKITEM;
            string orderClause = " ORDER BY [System.Id]";
            string asOfClause = string.Empty;

            List<string> queryInfo = new List<string>();

            if (isLinkQuery)
            {
                if (linkWITypes != null && linkWITypes.Count > 0)
                    queryInfo.Add(String.Format("[Target].[System.WorkItemType] In ('{0}')", String.Join("','", linkWITypes.Select(EscapeWiqlValue))));

                if (wiTypes != null && wiTypes.Count > 0)
                    queryInfo.Add(String.Format("[Source].[System.WorkItemType] In ('{0}')", String.Join("','", wiTypes.Select(EscapeWiqlValue))));

                if (linkTypes != null)
                {
                    // As in the other overload, empty link types are removed from the caller's
                    // list.
                    linkTypes.RemoveAll((x) =>
                    {
                        return string.IsNullOrEmpty(x);
                    });

                    if (linkTypes.Count > 0 && !linkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                    {
                        bool isSingleVal = linkTypes.Count == 1;

                        string clauseVariable = isSingleVal ? " = " : " In (";
                        string endVariable = isSingleVal ? "" : ")";

                        String linkTypesFormat = String.Format("'{0}'", String.Join("','", linkTypes.Select(EscapeWiqlValue)));

                        if (!String.IsNullOrEmpty(linkTypesFormat))
                            queryInfo.Add(String.Format("[System.Links.LinkType] {0}{1}{2} ", clauseVariable, linkTypesFormat, endVariable));
                    }
                }

                // As in the other overload, an empty list adds no ID filter.
                if (wiIDs != null && wiIDs.Count > 0)
                {
                    string wiIDsFormat = string.Join(",", wiIDs.Distinct());
                    queryInfo.Add(String.Format("[Source].[System.Id] In ({0}) ", wiIDsFormat));
                }

                if (includeProject)
                {
                    queryInfo.Add(string.Format("[Source].[System.TeamProject] = '{0}'",
                        EscapeWiqlValue(this.WIProject.LocalWIProject.Name)));
                }

                // Limits the link rows to targets among these IDs, and duplicate IDs are written
                // once.
                if (linkWIIds != null && linkWIIds.Count > 0)
                {
                    String linkWIIdsFormat = string.Join(",", linkWIIds.Distinct());
                    queryInfo.Add(String.Format("[Target].[System.Id] In ({0}) ", linkWIIdsFormat));
                }

                orderClause = " ORDER BY [Source].[System.Id]";
                baseQuery = CONST_QUERYSTRING_WORKITEM_LINKS;
                asOfClause = "mode(MayContain)";
            }
            else
            {
                // In the flat branch, the link type, linked type and linked ID lists are ignored.
                if (wiTypes != null && wiTypes.Count > 0)
                    queryInfo.Add(String.Format("[System.WorkItemType] In ('{0}')", string.Join("','", wiTypes.Select(EscapeWiqlValue))));

                if (wiIDs != null && wiIDs.Count > 0)
                {
                    string wiIDsFormat = string.Join(",", wiIDs.Distinct());
                    queryInfo.Add(String.Format("[System.Id] In ({0}) ", wiIDsFormat));
                }

                if (includeProject)
                {
                    queryInfo.Add(string.Format("[System.TeamProject] = '{0}'",
                       EscapeWiqlValue(this.WIProject.LocalWIProject.Name)));
                }
            }

            string combinedQueryInfo = string.Join(" AND ", queryInfo);

            queryString = string.Format("{0} ({1} {2}) {3} {4}", baseQuery, combinedQueryInfo, areaIterationClause, orderClause, asOfClause);

            return queryString;
        }

        /// <summary>
        /// Runs the text with no macro context and returns only the link rows that have a source,
        /// dropping the roots. It returns null when the query is flat, returns no rows, or fails.
        /// Failures are logged, not thrown.
        /// </summary>
        private List<WorkItemLinkInfo> GetWorkItemLinkInfo(string queryString)
        {
            Helper.IsNull(queryString);

            Query workItemQuery = new Query(this.WIProject.LocalWIProject.Store, queryString);

            List<WorkItemLinkInfo> links = null;

            try
            {
                if (workItemQuery.IsLinkQuery || workItemQuery.IsTreeQuery)
                {
                    List<WorkItemLinkInfo> tempLinks2 = workItemQuery.RunLinkQuery().ToList();

                    if (tempLinks2 != null && tempLinks2.Count > 0)
                    {
                        // FindAll keeps the rows with SourceId above zero. When every row is a
                        // root, the result is an empty list, not null.
                        links = tempLinks2.FindAll((x) =>
                        {
                            return x.SourceId > 0;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            return links;
        }
    }
}
