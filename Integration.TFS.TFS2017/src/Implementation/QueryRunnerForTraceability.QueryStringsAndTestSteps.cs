/*
 * Builds the WIQL link queries for a chain of horizontal matrix query fields, runs flat work item
 * queries, and reads test case steps into display models. CreateLinkedQueryStringForQueryBasedType
 * turns an ordered field list into one WorkItemLinks query per starting position, each paired with
 * a QueryOutput that carries the id lists and field suffix. GetHMAreaIterationClause produces an
 * extra AND clause from the first field's area and iteration settings. The test step path loads
 * each work item's steps XML into an ITestBase, converts every step with FormattedTestCaseSteps
 * and HtmlToPlainText, and keeps shared steps as placeholders. GetSubSharedStepsAndUpdateModel
 * then fills those placeholders in the collection it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

using System.Web;

using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using Integration.Mongo;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;
using System.Diagnostics;
using Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi;
using Microsoft.TeamFoundation.SourceControl.WebApi;

namespace Integration.TFS.TFS2017.Implementation
{
    partial class QueryRunnerForTraceability : QueryRunner
    {
        /// <summary>
        /// Create Query string against each horizontal matrix field
        /// </summary>
        /// <param name="hmCustomFields"></param>
        /// <returns></returns>
        private Tuple<List<string>, List<QueryOutput>> CreateLinkedQueryStringForQueryBasedType(List<HorizontalMatrixQueryBasedTypeField> hmCustomFields, List<int> specificWIIds, bool isSpecificWorkItems = false)
        {
            // The two lists grow in step: each query string added to wiql has a QueryOutput at the
            // same index in lstQueryOutput.
            var wiql = new List<string>();
            var lstQueryOutput = new List<QueryOutput>();
            DebugLogger.LogInfo("QueryRunnerForTraceability.CreateLinkedQueryStringForQueryBasedType() Start");
            try
            {

                if (hmCustomFields == null || hmCustomFields.Count == 0)
                {
                    // A null or empty field list gives a tuple of two nulls rather than two empty
                    // lists, so callers must check for null.
                    return new Tuple<List<string>, List<QueryOutput>>(null, null);
                }

                // Outside specific-item mode, one query is built per starting field except the
                // last. For example, with 3 fields the counter is 2, so i=0 covers fields 0..2 and
                // i=1 covers fields 1..2. In specific-item mode only the first position is used.
                int counter;
                if (isSpecificWorkItems && specificWIIds != null)
                    counter = 1;
                else
                    counter = hmCustomFields.Count - 1;

                for (int i = 0; i < counter; i++)
                {
                    var queryWorkItemTypes = new List<string>();
                    var queryString1 = string.Empty;
                    List<int> idsForthisQuery = null;
                    List<int> idsSourceForthisQuery = null;
                    var enableMayContains = true;

                    var currentWIFields = new List<HorizontalMatrixQueryBasedTypeField>();
                    // The suffix of fields from position i to the end travels with the query. For
                    // example, with 4 fields and i=1 this is GetRange(1, 3), which is fields 1, 2
                    // and 3.
                    currentWIFields = hmCustomFields.GetRange(i, hmCustomFields.Count - i);

                    #region queryWorkItemTypes

                    // The labels of every field from i onward are collected, and they become the
                    // query's WorkItemTypes.
                    for (int j = i; j < hmCustomFields.Count; j++)
                    {
                        queryWorkItemTypes.Add(hmCustomFields[j].QueryLabel);
                    }
                    #endregion

                    #region QueryString Creation
                    // Queries after the first record only the target ids of the later fields
                    // (LinkedWorkItemIDs). They leave SourceWorkItemIDs null, so the source set
                    // has to come from the earlier level's results.
                    if (i > 0)
                    {
                        List<int> ids = new List<int>();

                        if (i + 1 < hmCustomFields.Count)
                        {
                            for (int j = i + 1; j < hmCustomFields.Count; j++)
                            {
                                ids.AddRange(hmCustomFields[j].WorkItemIds);
                            }
                        }

                        // The query text keeps the @ids placeholder, so the actual source ids are
                        // not written into the WIQL here.
                        queryString1 = string.Format("SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks WHERE [Source].[System.Id] in (@ids)");

                        if (ids.Count > 0)
                        {
                            ids = ids.Distinct().ToList();
                            // Ids gathered from several later fields can overlap, so they are
                            // de-duplicated before being stored as the linked ids.
                            idsSourceForthisQuery = ids;
                        }
                    }
                    else
                    {
                        #region "if its first query"
                        List<int> ids = new List<int>();

                        if (i + 1 < hmCustomFields.Count)
                        {
                            for (int j = i + 1; j < hmCustomFields.Count; j++)
                            {
                                ids.AddRange(hmCustomFields[j].WorkItemIds);
                            }
                        }

                        #region  "Is workitemids are NOT present"
                        // When the first field has no work item ids, no query is made for position
                        // 0. In specific-item mode this means the method returns two empty lists.
                        if (hmCustomFields[i].WorkItemIds.Count == 0)
                        {
                            continue;
                        }
                        #endregion
                        var commaSeperatedText = string.Join(",", hmCustomFields[i].WorkItemIds);
                        queryString1 = string.Format("SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks WHERE [Source].[System.Id] in (@ids)", commaSeperatedText);
                        // Only the first query carries its own source ids. Later queries get their
                        // sources from the link results of the level before.
                        idsForthisQuery = hmCustomFields[i].WorkItemIds;

                        if (ids.Count > 0)
                        {
                            ids = ids.Distinct().ToList();
                            idsSourceForthisQuery = ids;
                        }
                        #endregion
                    }

                    // For each later field, its link types are merged with those of any field
                    // further on that has the same QueryLabel. The merged results are then pooled
                    // into one list for the whole query.
                    var j2 = i + 1;
                    var linkTypeorarray = new Dictionary<string, List<string>>();
                    var totallinktype = new List<string>();
                    for (int j1 = j2; j1 < hmCustomFields.Count; j1++)
                    {
                        var item = hmCustomFields[j1];
                        var itemlinkTypes = new List<string>();
                        if (item.LinkTypes != null && item.LinkTypes.Count > 0)
                            itemlinkTypes.AddRange(item.LinkTypes);
                        // Fields that share a label are scanned forward only, so the last field
                        // with a given label contributes only its own link types.
                        for (int j3 = j1 + 1; j3 < hmCustomFields.Count; j3++)
                        {
                            if (hmCustomFields[j3].QueryLabel == item.QueryLabel)
                            {
                                if (hmCustomFields[j3].LinkTypes != null && hmCustomFields[j3].LinkTypes.Count > 0)
                                    itemlinkTypes.AddRange(hmCustomFields[j3].LinkTypes);
                            }
                        }
                        var itemlinkTypesToAdd = itemlinkTypes.Distinct().ToList();
                        // If any merged set includes the allow-all marker, that set is reduced to
                        // just the marker. The check at the filter step below then drops the
                        // link-type filter entirely.
                        if (itemlinkTypesToAdd != null && itemlinkTypesToAdd.Count > 0 && itemlinkTypesToAdd.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                        {
                            itemlinkTypesToAdd = new List<string> { CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL };
                        }
                        totallinktype.AddRange(itemlinkTypesToAdd);
                    }

                    var totallinktypes = totallinktype.Distinct().ToList();

                    var linkTypenot_Sql = string.Empty;
                    // A link-type filter is added only when there are types, none of them is the
                    // allow-all marker, and the query is not in specific-item mode.
                    if (!isSpecificWorkItems && totallinktypes != null && totallinktypes.Count > 0 && !totallinktypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                    {
                        var valuesIsOne = totallinktypes.Count == 1;
                        var inString = valuesIsOne ? " = " : " In (";
                        var addsymbole = valuesIsOne ? "" : ")";
                        // Single quotes inside each type name are doubled so the name stays one
                        // WIQL string literal. For example, ["Parent","Child"] gives " AND
                        // [System.Links.LinkType]  In ('Parent','Child') ", while ["Parent"] alone
                        // gives " = 'Parent'".
                        var joinString = string.Format("'{0}'", string.Join("','", totallinktypes.Select(l => l == null ? l : l.Replace("'", "''"))));
                        linkTypenot_Sql = string.Format(" AND [System.Links.LinkType] {0}{1}{2} ", inString, joinString, addsymbole);

                    }


                    // enableMayContains is set to true above on every pass, so every query built
                    // here ends in mode(MayContain).
                    var mayContainsMode = enableMayContains ? "mode(MayContain)" : "";

                    // Final shape is the base link query, then the optional link-type clause, the
                    // mode, and ORDER BY [System.Id].
                    queryString1 = string.Format("{0} {1} {2} ORDER BY [System.Id] ", queryString1, linkTypenot_Sql, mayContainsMode);
                    #endregion
                    #region Add to list
                    // Each QueryOutput bundles the query text with the labels, the field suffix
                    // and both id lists that the caller needs in order to interpret the link
                    // results.
                    var queryOutput = new QueryOutput();
                    queryOutput.QueryString = queryString1;
                    queryOutput.WorkItemTypes = queryWorkItemTypes;
                    queryOutput.HorizontalMatrixQueryBasedTypeFields = currentWIFields;
                    queryOutput.LinkedWorkItemIDs = idsSourceForthisQuery;
                    queryOutput.IsSpecificWorkItems = isSpecificWorkItems;
                    queryOutput.SourceWorkItemIDs = idsForthisQuery;
                    lstQueryOutput.Add(queryOutput);
                    wiql.Add(queryString1);

                    // In specific-item mode the loop stops after the first query is stored. This
                    // matches the counter of 1 set above.
                    if (i == 0 & isSpecificWorkItems)
                        break;

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. The lists built so far are still returned, so a
                // failure partway through gives partial results instead of an exception.
                DebugLogger.LogError(ex + " @ QueryRunnerForTraceability.CreateLinkedQueryStringForQueryBasedType()");
            }
            DebugLogger.LogInfo("QueryRunnerForTraceability.CreateLinkedQueryStringForQueryBasedType() End");
            return new Tuple<List<string>, List<QueryOutput>>(wiql, lstQueryOutput);
        }

        /// <summary>
        /// Only the first field in the list is read. If that field is not flagged as a horizontal
        /// matrix work item type, no clause is produced and an empty string is returned.
        /// </summary>
        private string GetHMAreaIterationClause(List<HorizontalMatrixCustomField> hmCustomFields, bool isTargetQuery, bool includeSourceTag = true)
        {
            var areaclause = string.Empty; var iterclause = string.Empty;

            if (!(hmCustomFields[0].IsHMWorkItemType))
                return string.Empty;

            var AreaPath = hmCustomFields[0].AreaPath;
            var Iteration = hmCustomFields[0].Iteration;

            // Doubling single quotes keeps a path such as O'Brien\Team as one literal:
            // 'O''Brien\Team'.
            if (!string.IsNullOrEmpty(AreaPath) && AreaPath.Contains("'"))
            {
                AreaPath = AreaPath.Replace("'", "''");
            }
            if (!string.IsNullOrEmpty(Iteration) && Iteration.Contains("'"))
            {
                Iteration = Iteration.Replace("'", "''");
            }

            // Target queries always use the [Target]. prefix. Source queries use [Source]. unless
            // includeSourceTag is false, which gives bare field names for flat queries.
            if (isTargetQuery)
            {
                areaclause = string.Format("[Target].[System.AreaPath] {0} '{1}'", hmCustomFields[0].AreaOperator, AreaPath);
                iterclause = string.Format("[Target].[System.IterationPath] {0} '{1}'", hmCustomFields[0].IterationOperator, Iteration);
                // List operators need their value in parentheses, so the plain form is replaced.
                // For example, with operator In the area clause becomes [Target].[System.AreaPath]
                // In ('Proj\A').
                if (CommonUtility.IsWiqlListOperator(hmCustomFields[0].AreaOperator))
                {
                    areaclause = string.Format("[Target].[System.AreaPath] {0} ('{1}')", hmCustomFields[0].AreaOperator, AreaPath);
                }
                if (CommonUtility.IsWiqlListOperator(hmCustomFields[0].IterationOperator))
                {
                    iterclause = string.Format("[Target].[System.IterationPath] {0} ('{1}')", hmCustomFields[0].IterationOperator, Iteration);
                }
            }
            else
            {
                // With the default includeSourceTag of true, a clause reads
                // [Source].[System.AreaPath] Under 'Proj\A'. With false it reads [System.AreaPath]
                // Under 'Proj\A'.
                var sourceTag = includeSourceTag ? "[Source]." : "";

                areaclause = string.Format("{0}[System.AreaPath] {1} '{2}'", sourceTag, hmCustomFields[0].AreaOperator, AreaPath);
                iterclause = string.Format("{0}[System.IterationPath] {1} '{2}'", sourceTag, hmCustomFields[0].IterationOperator, Iteration);
                if (CommonUtility.IsWiqlListOperator(hmCustomFields[0].AreaOperator))
                {
                    areaclause = string.Format("{0}[System.AreaPath] {1} ('{2}')", sourceTag, hmCustomFields[0].AreaOperator, AreaPath);
                }
                if (CommonUtility.IsWiqlListOperator(hmCustomFields[0].IterationOperator))
                {
                    iterclause = string.Format("{0}[System.IterationPath] {1} ('{2}')", sourceTag, hmCustomFields[0].IterationOperator, Iteration);
                }
            }

            // The result starts with " AND ", so it can be added directly after an existing WHERE
            // condition.
            return string.Format(" AND {0} AND {1}", areaclause, iterclause);
        }

        /// <summary>
        /// Runs a fixed SELECT * over WorkItems, restricted to the given ids through the Query
        /// constructor that takes an id array.
        /// </summary>
        public WorkItemCollection RunFlatQuery(string wiql, Dictionary<string,string> variables, List<int> lstIds)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT * ");
            sb.AppendLine("FROM WorkItems");

            // Duplicate ids are removed first, so each work item is requested once.
            lstIds = lstIds.Distinct().ToList();
            Query q = new Query(this.WIProject.LocalWIProject.Store, sb.ToString(), lstIds.ToArray());
            WorkItemCollection wicCol = q.RunQuery();

            return wicCol;
        }

        /// <summary>
        /// Returns null both when the query matches nothing and when it throws, so callers cannot
        /// tell the two cases apart from the return value.
        /// </summary>
        public List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> RunFlatQuery(string queryString)
        {
            List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> workItemCollection = null;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                Query q = new Query(this.WIProject.LocalWIProject.Store, queryString);
                WorkItemCollection wic = q.RunQuery();
                // The WorkItemCollection is copied into a List so callers can use LINQ and
                // indexing on it.
                if (wic != null && wic.Count > 0)
                {
                    workItemCollection = wic.Cast<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem>().ToList();
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "RunFlatQuery");
            }
            stopwatch.Stop();
            // Elapsed time is logged whether or not the query succeeded, as minutes, seconds and
            // milliseconds.
            DebugLogger.LogDebug(string.Format("Time taken to RunFlatQuery is {0}:{1}:{2} min:secs:mil ", stopwatch.Elapsed.Minutes, stopwatch.Elapsed.Seconds, stopwatch.Elapsed.Milliseconds));


            return workItemCollection;
        }

        #region [Implementation Of GetTestStepActual methods]
        /// <summary>
        /// Builds an ITestBase from a REST work item. If the steps field is missing or loading
        /// fails, the empty test base from Create is returned.
        /// </summary>
        private ITestBase LoadTestBase(Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItem workItem)
        {

            TestBaseHelper testBaseHelper = new TestBaseHelper();

            ITestBase testBase = testBaseHelper.Create();
            try
            {
                // The steps XML lives in the field named by CONST_VSTS_TCM_STEPS. Work items
                // without that field produce a test base with no actions loaded.
                if (workItem.Fields.ContainsKey(CONST_VSTS_TCM_STEPS))
                {
                    var xml = workItem.Fields[CONST_VSTS_TCM_STEPS].ToString();
                    IList<TestAttachmentLink> attachmentLinks = new List<TestAttachmentLink>();
                    // Relations are present only when the work item was fetched with them
                    // expanded. Only attached-file relations are passed on, so LoadActions can
                    // match step attachments.
                    if (workItem.Relations != null)
                    {
                        foreach (WorkItemRelation r in workItem.Relations)
                        {
                            if (r.Rel == CONST_ATTACHED_FILE)
                            {
                                TestAttachmentLink t = new TestAttachmentLink();
                                t.Url = r.Url;
                                t.Attributes = r.Attributes;
                                t.Rel = r.Rel;
                                attachmentLinks.Add(t);
                            }
                        }

                    }
                    testBase.LoadActions(xml, attachmentLinks);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return testBase;

        }

        /// <summary>
        /// Loads steps from raw XML with an empty attachment list, so steps loaded this way carry
        /// no attachments.
        /// </summary>
        private ITestBase LoadTestBaseWebAPI(string xml)
        {

            TestBaseHelper testBaseHelper = new TestBaseHelper();

            ITestBase testBase = testBaseHelper.Create();
            try
            {

                IList<TestAttachmentLink> attachmentLinks = new List<TestAttachmentLink>();

                testBase.LoadActions(xml, attachmentLinks);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return testBase;

        }

        /// <summary>
        /// Get Test Step information
        /// Parameter:  testcaseIds : Ids of the testcases
        ///             fetchSubSharedSteps : If set to true, inner steps of shared step will also be fetched. 
        ///             revIds : Revisions of the testcases
        /// </summary>
        /// <param name="testcaseIds"></param>
        /// <param name="fetchSubSharedSteps"></param>
        /// <param name="revIds"></param>
        /// <returns></returns>
        public TestCaseDetailedCollection GetTestSteps(List<int> testcaseIds, bool fetchSubSharedSteps, List<int> revIds)
        {
            // Test cases are read at the given revisions and turned into TestCaseDetailedInfo
            // entries. Shared step references are collected along the way and filled in later if
            // requested.
            DebugLogger.LogStart("QueryRunnerForTraceability", "GetTestSteps");

            TestCaseDetailedCollection tccollection = new TestCaseDetailedCollection();
            try
            {
                // WorkItemExpand.All is requested so relations come back, and LoadTestBase needs
                // them to find attached files.
                var tasks = GetWorkItemsPageWiseByRevision(testcaseIds, revIds, WorkItemExpand.All);
                var lstSharedStepIds = new List<int>();

                foreach (var wi in tasks)
                {
                    // Null items and items without an id are skipped, so the result can hold fewer
                    // entries than testcaseIds.
                    if (wi == null)
                        continue;

                    if (!wi.Id.HasValue)
                        continue;

                    DebugLogger.LogInfo("testCase id: " + wi.Id.ToString());

                    TestCaseDetailedInfo tcDetailedInfo = new TestCaseDetailedInfo();
                    TestBaseHelper testBaseHelper = new TestBaseHelper();
                    ITestBase testBase = testBaseHelper.Create();

                    tcDetailedInfo.TestCaseID = wi.Id.Value;
                    // LoadTestBase replaces the test base created just above, which is never used.
                    testBase = LoadTestBase(wi);

                    if (testBase.Actions != null)
                    {
                        var steps = new List<TestCasesStep>();
                        TestCasesStep step = null;

                        foreach (ITestAction testAction in testBase.Actions)
                        {
                            // For plain steps this fresh object is replaced by
                            // FormattedTestCaseSteps. For shared steps it becomes a placeholder
                            // that only holds the shared step id.
                            step = new TestCasesStep();
                            if (testAction is ITestStep)
                            {
                                ITestStep testStep = (ITestStep)testAction;
                                step = FormattedTestCaseSteps(testStep);
                                if (step != null)
                                {
                                    steps.Add(step);
                                }
                            }
                            else if (testAction is ISharedStep)
                            {
                                // Shared step ids are collected across all test cases, including
                                // repeats. GetSubSharedStepsAndUpdateModel removes the duplicates
                                // later.
                                ISharedStep sharedStep = (ISharedStep)testAction;
                                step.isSharedStep = true;
                                step.SharedStepId = sharedStep.SharedStepId;
                                lstSharedStepIds.Add(sharedStep.SharedStepId);
                                steps.Add(step);
                            }
                        }
                        tcDetailedInfo.Steps = steps;
                    }
                    tccollection.Add(tcDetailedInfo);
                }

                // Placeholders stay without title or inner steps unless fetchSubSharedSteps is
                // true.
                if (fetchSubSharedSteps)
                    tccollection = GetSubSharedStepsAndUpdateModel(lstSharedStepIds, tccollection);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("QueryRunnerForTraceability", "GetTestSteps");
            return tccollection;
        }

        /// <summary>
        /// Parses one steps XML and returns its steps. It runs the same step conversion as
        /// GetTestSteps but uses no attachments and sets no TestCaseID.
        /// </summary>
        public TestCaseDetailedInfo GetTestStepsWebAPI(string xml, bool fetchSubSharedSteps)
        {

            DebugLogger.LogStart("QueryRunnerForTraceability", "GetTestStepsWebAPI");

            TestCaseDetailedInfo tcDetailedInfo = new TestCaseDetailedInfo();
            TestCaseDetailedCollection tccollection = new TestCaseDetailedCollection();
            try
            {
                var lstSharedStepIds = new List<int>();
                TestBaseHelper testBaseHelper = new TestBaseHelper();

                ITestBase testBase = testBaseHelper.Create();
                testBase = LoadTestBaseWebAPI(xml);

                if (testBase.Actions != null)
                {
                    var steps = new List<TestCasesStep>();
                    TestCasesStep step = null;
                    foreach (ITestAction testAction in testBase.Actions)
                    {
                        step = new TestCasesStep();
                        if (testAction is ITestStep)
                        {
                            ITestStep testStep = (ITestStep)testAction;
                            step = FormattedTestCaseSteps(testStep);
                            if (step != null)
                            {
                                steps.Add(step);
                            }
                        }
                        else if (testAction is ISharedStep)
                        {
                            ISharedStep sharedStep = (ISharedStep)testAction;
                            step.isSharedStep = true;
                            step.SharedStepId = sharedStep.SharedStepId;
                            lstSharedStepIds.Add(sharedStep.SharedStepId);
                            steps.Add(step);
                        }
                    }
                    tcDetailedInfo.Steps = steps;
                }
                // The info object is wrapped in a collection so GetSubSharedStepsAndUpdateModel
                // can update its steps in place. Returning tcDetailedInfo below therefore reflects
                // those updates.
                tccollection.Add(tcDetailedInfo);
                if (fetchSubSharedSteps)
                    tccollection = GetSubSharedStepsAndUpdateModel(lstSharedStepIds, tccollection);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("QueryRunnerForTraceability", "GetTestStepsWebAPI");
            return tcDetailedInfo;
        }

        /// <summary>
        /// Converts one test step into a TestCasesStep. Action and ExpectedResult are kept both as
        /// plain text and as the original HTML.
        /// </summary>
        private TestCasesStep FormattedTestCaseSteps(ITestStep testStep)
        {
            if (testStep == null)
                return null;

            TestCasesStep step = new TestCasesStep();
            try
            {
                step.Id = testStep.Id;
                step.TestStepType = testStep.TestStepType.ToString();
                // HtmlToPlainText gives the readable text, while ActionInnerHtml keeps the markup
                // for rich display.
                step.Action = HtmlToPlainText(testStep.Title);
                step.ActionInnerHtml = testStep.Title.ToString();
                step.ExpectedResult = HtmlToPlainText(testStep.ExpectedResult);
                step.ExpectedResultInnerHtml = testStep.ExpectedResult.ToString();
                step.StepIdentifier = step.Id.ToString();
                if (testStep.Attachments == null)
                {
                    DebugLogger.LogInfo("testStep.Attachments == null");
                }
                if (testStep.Attachments != null && testStep.Attachments.Count > 0)
                {
                    List<AttachmentInfo> attachments = new List<AttachmentInfo>();
                    for (int j = 0; j < testStep.Attachments.Count; j++)
                    {
                        // Each attachment link is its URL with ?fileName=<name> appended. For
                        // example, a file named log.txt at .../attachments/7 gives
                        // .../attachments/7?fileName=log.txt.
                        attachments.Add(
                            new AttachmentInfo
                            {
                                FileName = testStep.Attachments[j].Name,
                                Uri = new Uri(testStep.Attachments[j].Url + @"?fileName=" + testStep.Attachments[j].Name)
                            });
                    }
                    step.Attachments = attachments;
                }
            }
            catch (Exception ex)
            {
                // A failure partway through still returns the step, with only the fields set
                // before the error.
                DebugLogger.LogError(ex, "FormatedTestCaseStep");
            }
            return step;
        }

        /// <summary>
        /// Order matters: entities are decoded first, then whitespace between tags is removed, then
        /// br tags become newlines, then all remaining tags are stripped. For example,
        /// "&lt;div&gt;Open&lt;br/&gt;Login&lt;/div&gt;" becomes "Open", a newline, and "Login". A
        /// null input throws inside the first Replace, is caught, and comes back as null.
        /// </summary>
        private static string HtmlToPlainText(string html)
        {
            try
            {
                Regex tagWhiteSpace = new Regex(@"<(br|BR)\s{0,1}\/{0,1}>", RegexOptions.Multiline);
                Regex stripFormatting = new Regex(@"<[^>]*(>|$)", RegexOptions.Multiline);
                // Matches a run of non-word characters between a tag end (or line end) and the
                // next tag, so formatting whitespace such as "</p>\n  <p>" collapses to "</p><p>".
                Regex lineBreak = new Regex(@"(>|$)(\W)+<", RegexOptions.Multiline);
                //Decode html specific characters

                html = WebUtility.HtmlDecode(html);
                //Remove tag whitespace/line breaks
                html = lineBreak.Replace(html, "><");
                //Replace <br /> with line breaks
                html = tagWhiteSpace.Replace(html, Environment.NewLine);
                //Strip formatting
                html = stripFormatting.Replace(html, string.Empty);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return html;
        }

        /// <summary>
        /// Fetches each distinct shared step once and attaches its steps to every matching
        /// placeholder in the collection. The same collection object is returned after being
        /// changed in place.
        /// </summary>
        private TestCaseDetailedCollection GetSubSharedStepsAndUpdateModel(List<int> sharedStepIds, TestCaseDetailedCollection collection)
        {
            DebugLogger.LogStart("VsoQueryRunnerForTraceability", "GetSubSharedStepsAndUpdateModel");
            try
            {
                // Distinct the shared step ids as, there could be multiple same entries across multiple secondaryparents
                sharedStepIds = sharedStepIds.Distinct().ToList();

                // Shared steps are read at their current revision, not at the revision of the test
                // cases that reference them.
                var tasks = GetWorkItemsPageWise(sharedStepIds, WorkItemExpand.All);

                foreach (var wi in tasks)
                {
                    TestBaseHelper testBaseHelper = new TestBaseHelper();
                    ITestBase testBase = testBaseHelper.Create();

                    testBase = LoadTestBase(wi);

                    if (testBase.Actions != null)
                    {
                        var steps = new List<TestCasesStep>();
                        TestCasesStep step = null;

                        // Only plain steps are kept, so a shared step nested inside another shared
                        // step is not expanded.
                        foreach (ITestAction testAction in testBase.Actions)
                        {
                            if (testAction is ITestStep)
                            {
                                ITestStep testStep = (ITestStep)testAction;
                                step = FormattedTestCaseSteps(testStep);
                                if (step != null)
                                {
                                    steps.Add(step);
                                }
                            }
                        }

                        // Every test case is scanned for placeholders with this shared step's id.
                        // For example, if two test cases both reference shared step 42, both
                        // placeholders are updated from the single fetch.
                        for (int ic = 0; ic < collection.Count; ic++)
                        {
                            var tcDetailedInfo = collection[ic];
                            for (int k = 0; k < tcDetailedInfo.Steps.Count; k++)
                            {
                                if (tcDetailedInfo.Steps[k].isSharedStep && tcDetailedInfo.Steps[k].SharedStepId == wi.Id)
                                {
                                    collection[ic].Steps[k].Action = wi.Fields[CONST_SYSTEM_TITLE].ToString();
                                    collection[ic].Steps[k].ActionInnerHtml = wi.Fields[CONST_SYSTEM_TITLE].ToString();
                                    // All matching placeholders receive the same list instance, so
                                    // changing one SharedSteps list changes it for every test case
                                    // that uses that shared step.
                                    collection[ic].Steps[k].SharedSteps = steps;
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
            DebugLogger.LogEnd("VsoQueryRunnerForTraceability", "GetSubSharedStepsAndUpdateModel");
            return collection;
        }
        #endregion [Implementation Of GetTestStepActual methods]
    }
}
