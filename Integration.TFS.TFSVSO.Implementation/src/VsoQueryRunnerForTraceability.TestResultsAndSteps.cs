/*
 * Builds and enriches the data behind the traceability matrix and its test views. Test results are
 * attached to matrix work items and then to their nested links, using a per-level configuration
 * that narrows as the tree is walked. A matrix subtree can be copied to a chosen depth with
 * per-level type filtering, and traceability trees can be flattened in preorder. Test results are
 * gathered per test case and linked item, and WIQL query text is built. Test case steps are read,
 * including shared steps fetched from the server. The methods share TestResultFetchedData,
 * WiProject and mWiTrackingHttpClientParam from the class, and errors are logged rather than
 * thrown.
 */
using torneTo.Web.Common;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.Work.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Integration.TFS.TFSVSO.Implementation
{
    /// <summary>
    /// Runs the queries.
    /// </summary>
    internal partial class VsoQueryRunnerForTraceability : VsoQueryRunner
    {
        #region Private Methods

        /// <summary>
        /// Adds a test result custom field to every model whose id has an entry in
        /// TestResultFetchedData, then does the same for each model's links. The models are changed
        /// in place and the same dataSource is returned, unchanged when any input is null or empty.
        /// </summary>
        private HorizontalMatrixDataSource SetTestResultFieldInDataSource(HorizontalMatrixDataSource dataSource, List<HorizontalMatrixCustomField> hmCustomFields)
        {
            //set the test result in   wm.customFields
            if (dataSource == null || dataSource.Count == 0 || TestResultFetchedData == null || TestResultFetchedData.Count == 0
                    || hmCustomFields == null || hmCustomFields.Count == 0)
            {
                return dataSource;
            }
            // The work continues only when some configuration entry is a test case type listing
            // the test result field. The type check ignores case; the field-name check uses the
            // list's default Contains.
            int tSConfigIndex = hmCustomFields.FindIndex(x =>
               string.Equals(x.WiType, CONST_WI_TYPE_TESTCASE, StringComparison.OrdinalIgnoreCase)
               && x.CustomFields.Contains(CONST_HORIZONTALMATRIX_TESTRESULT));

            if (tSConfigIndex < 0)
            {
                return dataSource;
            }

            List<HorizontalMatrixWIModel> wmList = null;
            // Keys are copied into a list so they can be indexed by position alongside the
            // dictionary lookup below.
            List<int> wiIdList = TestResultFetchedData.Keys.ToList();
            int wiIdListCount = TestResultFetchedData.Count;
            Tuple<string, string> testResultTuple = null;
            for (int i = 0; i < wiIdListCount; i++)
            {
                try
                {
                    int wiID = wiIdList[i];
                    // FindAll is used because the same id may appear more than once in one level,
                    // and each occurrence gets the field.
                    wmList = dataSource.FindAll(x => x.id == wiID);
                    if (wmList == null || wmList.Count == 0)
                    {
                        continue;
                    }

                    // One tuple instance of (field name, result text) is created per id and added
                    // to all matching models.
                    testResultTuple = new Tuple<string, string>(CONST_HORIZONTALMATRIX_TESTRESULT, TestResultFetchedData[wiID]);
                    wmList.ForEach(x => { x.customFields.Add(testResultTuple); });
                }
                catch (Exception e)
                {
                    // A failure for one id is logged and the loop moves on to the next id.
                    Helper.Log(LogLevel.Error, e);
                }
            }

            //for linktype within dataSource
            for (int j = 0; j < dataSource.Count; j++)
            {
                HorizontalMatrixWIModel item = dataSource[j];
                if (item != null && item.links != null && item.links.Count != 0)
                {
                    // For links, the configuration is cut down to the entries after the parent's
                    // type. A null result makes the recursive call return the links unchanged,
                    // which is what ends the recursion.
                    List<HorizontalMatrixCustomField> filteredConfig = GetFilteredTestResultList(hmCustomFields, item.wiType);
                    item.links = SetTestResultFieldInDataSource(item.links, filteredConfig);
                }
            }
            return dataSource;
        }

        /// <summary>
        /// Copies a matrix model and its links down to copyLevel levels. For example, 0 gives the
        /// item with an empty links list, and 1 adds copies of its direct links with no links of
        /// their own. When linksWIType is null, every link type is kept; otherwise only links whose
        /// type is in the list are copied.
        /// </summary>
        private HorizontalMatrixWIModel CreateCopy(HorizontalMatrixWIModel wi, int copyLevel, List<string> linksWIType = null)
        {
            if (wi == null)
            {
                return null;
            }

            // Scalar fields are copied, and customFields is assigned rather than rebuilt. links
            // always starts as a new empty collection, so the copy never holds the original's link
            // list.
            HorizontalMatrixWIModel copyWiModel = new HorizontalMatrixWIModel()
            {
                id = wi.id,
                title = wi.title,
                areaPath = wi.areaPath,
                iteration = wi.iteration,
                state = wi.state,
                priority = wi.priority,
                assignedTo = wi.assignedTo,
                wiType = wi.wiType,
                linkType = wi.linkType,
                linkRefName = wi.linkRefName,
                level = wi.level,
                customFields = wi.customFields,
                links = new HorizontalMatrixDataSource()
            };

            if (copyLevel == 0)
            {
                return copyWiModel;
            }

            // Each recursive call lowers the level by one, so the depth of the copy is bounded by
            // copyLevel even if the source tree is deeper.
            int newCopyLevel = copyLevel - 1;
            List<HorizontalMatrixWIModel> child = new List<HorizontalMatrixWIModel>();
            int linkCount = wi.links == null ? 0 : wi.links.Count;
            HorizontalMatrixWIModel link = null;
            // A null list means no filter at this level and, because newFilteredType then stays
            // null, at every deeper level too.
            bool allowAllLinkWIType = linksWIType == null;
            List<string> newFilteredType = null;
            for (int i = 0; i < linkCount; i++)
            {
                link = wi.links[i];
                if (link != null && (allowAllLinkWIType || linksWIType.Contains(link.wiType)))
                {
                    // The list is copied before narrowing because GetFilterdWITypeList removes
                    // items from the list it receives. Without the copy, the caller's filter would
                    // shrink for later siblings.
                    if (!allowAllLinkWIType && linksWIType.Contains(link.wiType))
                    {
                        newFilteredType = new List<string>(linksWIType);
                        newFilteredType = GetFilterdWITypeList(link.wiType, newFilteredType);
                    }
                    // return all child recursively for this particular link
                    HorizontalMatrixWIModel item = CreateCopy(link, newCopyLevel, newFilteredType);
                    child.Add(item);
                }
            }

            copyWiModel.links.AddRange(child);
            return copyWiModel;
        }

        /// <summary>
        /// Drops every entry up to and including the first occurrence of filteredTill, modifying
        /// and returning the given list. For example, [Epic, Feature, Story] with Feature gives
        /// [Story]. A type not in the list leaves it unchanged, and a missing type or empty list
        /// gives a new empty list.
        /// </summary>
        private List<string> GetFilterdWITypeList(string filteredTill, List<string> wiTypes)
        {
            if (string.IsNullOrEmpty(filteredTill) || wiTypes == null || wiTypes.Count == 0)
            {
                return new List<string>();
            }
            if (wiTypes.Contains(filteredTill))
            {
                int index = wiTypes.IndexOf(filteredTill);
                // For example, index 1 removes a range of 2 items, which are the entries at
                // positions 0 and 1.
                wiTypes.RemoveRange(0, index + 1);
            }
            return wiTypes;
        }

        /// <summary>
        /// Returns the configuration entries after the one for currentWiType. It returns null when
        /// the type is empty, no test case entry lists the test result field, the type has no
        /// entry, or its entry is last.
        /// </summary>
        private List<HorizontalMatrixCustomField> GetFilteredTestResultList(List<HorizontalMatrixCustomField> hmCustomFields, string currentWiType)
        {
            List<HorizontalMatrixCustomField> filteredConfig = null;
            if (string.IsNullOrEmpty(currentWiType) || hmCustomFields == null || hmCustomFields.Count == 0)
            {
                return filteredConfig;
            }

            int tSConfigIndex = hmCustomFields.FindIndex(x =>
                string.Equals(x.WiType, CONST_WI_TYPE_TESTCASE, StringComparison.OrdinalIgnoreCase)
                && x.CustomFields.Contains(CONST_HORIZONTALMATRIX_TESTRESULT, StringComparer.OrdinalIgnoreCase));

            if (tSConfigIndex == -1)
            {
                return filteredConfig;
            }

            int dataSourceWIIndex = hmCustomFields.FindIndex(x =>
                string.Equals(x.WiType, currentWiType, StringComparison.OrdinalIgnoreCase));

            int lastItem = hmCustomFields.Count - 1;
            if (dataSourceWIIndex > -1 && dataSourceWIIndex < lastItem)
            {
                // The count lastItem - dataSourceWIIndex reaches exactly to the end. For example,
                // with 3 entries and the type at 0, GetRange(1, 2) gives entries 1 and 2.
                filteredConfig = hmCustomFields.GetRange(dataSourceWIIndex + 1, lastItem - dataSourceWIIndex);
            }
            return filteredConfig;
        }

        /// <summary>
        /// Used to flat the retrieved wi data
        /// </summary>
        /// <param name="wiCol">TraceabilityWIModelCollection to be flatned</param>
        /// <returns>List of flattened items</returns>
        private static TraceabilityWIModelCollection GetFlatTraceabilityWIModel(TraceabilityWIModelCollection wiCol, int index, int level)
        {
            if (wiCol == null || wiCol.Count == 0)
            {
                return new TraceabilityWIModelCollection();
            }
            // Concatenates the flattened subtree of each non-null item in order, so siblings keep
            // their relative order.
            TraceabilityWIModelCollection collection = new TraceabilityWIModelCollection();
            for (int j = 0; j < wiCol.Count; j++)
            {
                if (wiCol[j] != null)
                {
                    index = collection.Count == 0 ? index : collection.Count;
                    collection.AddRange(GetFlatTraceabilityWIModel(wiCol[j], index, level));
                }
            }
            return collection;
        }

        /// <summary>
        /// Used internally to flat the retrieved wi data
        /// </summary>
        /// <param name="wi">TraceabilityWIModel to be flatned</param>
        /// <returns>List of flattened items</returns>
        private static TraceabilityWIModelCollection GetFlatTraceabilityWIModel(TraceabilityWIModel wi, int index, int level)
        {
            if (wi == null)
            {
                return new TraceabilityWIModelCollection();
            }
            TraceabilityWIModelCollection flatColection = new TraceabilityWIModelCollection();
            // The level is written onto the original model, so flattening changes the input
            // objects as well as listing them.
            wi.level = level;
            flatColection.Add(wi);
            // The item comes before its children, which sit one level deeper. For example, A with
            // children B and C, where B has child D, flattened at level 0 gives A(0), B(1), D(2),
            // C(1).
            flatColection.AddRange(GetFlatTraceabilityWIModel(wi.childrens, flatColection.Count, level + 1));
            return flatColection;
        }

        /// <summary>
        /// Collects one TraceabilityTestResult per pair of test case and linked work item that has
        /// at least one test result. An empty list is returned for empty input, when no qualifying
        /// links exist, or after an error.
        /// </summary>
        private List<TraceabilityTestResult> GetTestCaseLinksResultCollection(List<int> testCaseIDs, List<int> linkedWIIDs)
        {
            List<TraceabilityTestResult> tfsResultCollection = new List<TraceabilityTestResult>();
            DebugLogger.LogStart("VsoQueryRunnerForTraceability", "GetTestCaseLinksResultCollection");
            try
            {
                if (testCaseIDs == null || testCaseIDs.Count == 0 || linkedWIIDs == null || linkedWIIDs.Count == 0)
                {
                    DebugLogger.LogEnd("VsoQueryRunnerForTraceability", "GetTestCaseLinksResultCollection");
                    return tfsResultCollection;
                }

                string queryString = CONST_QUERYSTRING_PREREQUISITE_FOR_TESTRESULT;
                // Finds the links of the given test cases, with test cases expected on the Source
                // side and the linked items on the Target side.
                List<WorkItemLink> wiLinks = RunLinkQueryInChuncks(testCaseIDs, queryString);

                List<int> linkedTargetIds = wiLinks.Where(x => x.Source != null).Select(x => x.Source.Id).ToList();
                List<int> linkedRequirementIds = wiLinks.Where(x => x.Target != null).Select(x => x.Target.Id).ToList();// Requirment

                // Only targets that are also among the caller's linkedWIIDs count. If none remain,
                // the costly server call below is skipped.
                linkedRequirementIds = linkedRequirementIds.Intersect(linkedWIIDs).ToList();

                Stopwatch sw = new Stopwatch();
                sw.Start();
                #region Costly API Call to fetch test result field

                // The server call receives the caller's original testCaseIDs and linkedWIIDs, not
                // the intersected lists.
                if (linkedTargetIds.Count > 0 && linkedRequirementIds.Count > 0)
                {
                    // pull all the test cases which are attached with linked parent  
                    TestCaseDetailedCollection linkedTestCaseLis = WiProject.GetTestCaseResultLinkInfoFromServer(testCaseIDs, linkedWIIDs);//testcase
                    if (linkedTestCaseLis != null && linkedTestCaseLis.Count > 0)
                    {
                        TestCaseDetailedInfo linkTcInfo = null;
                        for (int i = 0; i < linkedTestCaseLis.Count; i++)
                        {
                            linkTcInfo = linkedTestCaseLis[i];
                            if (linkTcInfo != null && linkTcInfo.TestCaseID > 0 &&
                                linkTcInfo.TestCaseResults != null && linkTcInfo.TestCaseResults.Count != 0)
                            {
                                // linkedWIIDs is reassigned for each test case to the distinct
                                // positive linked ids in its results. This is reassignment, so the
                                // caller's list is not changed.
                                linkedWIIDs = linkTcInfo.TestCaseResults.Where(x => x.LinkedWorkItemId > 0).Select(y => y.LinkedWorkItemId).ToList();
                                linkedWIIDs = linkedWIIDs.Distinct().ToList();

                                if (linkedWIIDs.Count == 0)
                                {
                                    continue;
                                }

                                List<TestCaseResultInfo> testCaseResultList = null;
                                int linkWiId = 0;
                                // Results are grouped by linked item. For example, a test case
                                // with results linked to 5, 5 and 7 produces two entries: one for
                                // 5 with two results and one for 7 with one result.
                                for (int j = 0; j < linkedWIIDs.Count; j++)
                                {
                                    List<TraceabilityTestResultInfo> linkResultItemList = new List<TraceabilityTestResultInfo>();
                                    linkWiId = linkedWIIDs[j];
                                    testCaseResultList = linkTcInfo.TestCaseResults.FindAll(x => x.LinkedWorkItemId == linkWiId);
                                    if (testCaseResultList != null && testCaseResultList.Count != 0)
                                    {
                                        foreach (TestCaseResultInfo resultItem in testCaseResultList)
                                        {
                                            if (resultItem != null)
                                            {
                                                linkResultItemList.Add(new TraceabilityTestResultInfo(resultItem));
                                            }
                                        }
                                        // An entry is added only when at least one result was not
                                        // null.
                                        if (linkResultItemList.Count > 0)
                                        {
                                            tfsResultCollection.Add(new TraceabilityTestResult()
                                            {
                                                TestCaseID = linkTcInfo.TestCaseID,
                                                LinkedWorkItemId = linkWiId,
                                                TestResults = linkResultItemList
                                            });
                                        }
                                    }
                                }
                            }


                        }
                    }
                }
                #endregion

                sw.Stop();
                // Only the Minutes, Seconds and Milliseconds components of the elapsed time are
                // printed.
                DebugLogger.LogDebug($"Time taken to GetTestCaseLinksResultCollection is {sw.Elapsed.Minutes}:{sw.Elapsed.Seconds}:{sw.Elapsed.Milliseconds} min:secs:mil ");
            }
            catch (Exception ex)
            {
                // Entries gathered before the failure stay in the returned list.
                DebugLogger.LogError($"{ex}VsoQueryRunnerForTraceability.GetTestCaseLinksResultCollection()");
            }
            DebugLogger.LogEnd("VsoQueryRunnerForTraceability", "GetTestCaseLinksResultCollection");
            return tfsResultCollection;
        }


        /// <summary>
        /// Builds WIQL text from the given filters, joined with AND inside one pair of parentheses,
        /// with areaIterationClause appended verbatim inside the same parentheses. Text values go
        /// through EscapeWiqlValue, while ids are joined as integers with duplicates removed. A
        /// link query uses the work item links query start, orders by source id and adds
        /// mode(MayContain).
        /// </summary>
        private string CreateQueryString(bool isLinkQuery, List<int> wiIDs, List<string> wiTypes, List<string> linkWITypes, List<string> linkTypes, string areaIterationClause, bool includeProject, List<int> linkWIIds)
        {
            string queryString = string.Empty;
            string commonQueryStart = CONST_QUERYSTRING_WORKITEM;
            string commonQueryEnd = " ORDER BY [System.Id]";
            string workItemLinkOption = string.Empty;

            List<string> whereClauses = new List<string>();
            if (isLinkQuery)
            {
                //link query conditions are first added here
                //add target type conditions in case filter level at UI
                if (linkWITypes != null && linkWITypes.Count > 0)
                {
                    // Target types filter the linked side, and source types filter the starting
                    // items.
                    whereClauses.Add(string.Format("[Target].[System.WorkItemType] In ('{0}')", string.Join("','", linkWITypes.Select(x => EscapeWiqlValue(x)))));
                }

                if (wiTypes != null && wiTypes.Count > 0)
                {
                    whereClauses.Add(string.Format("[Source].[System.WorkItemType] In ('{0}')", string.Join("','", wiTypes.Select(x => EscapeWiqlValue(x)))));
                }
                if (linkTypes != null)
                {
                    // Empty link type names are removed from the caller's list itself, not from a
                    // copy.
                    linkTypes.RemoveAll(x => string.IsNullOrEmpty(x));
                    // If the allow-all marker is among the link types, no link type condition is
                    // added at all.
                    if (linkTypes.Count > 0 && !linkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL))
                    {
                        // One type gives the form [System.Links.LinkType] = 'Parent'. Several give
                        // the form In ('A','B').
                        bool isOneItem = linkTypes.Count == 1;
                        string linkOperator = isOneItem ? " = " : " In (";
                        string linkEnd = isOneItem ? "" : ")";
                        string linkTypeStringObj = string.Format("'{0}'", string.Join("','", linkTypes.Select(x => EscapeWiqlValue(x))));
                        if (!string.IsNullOrEmpty(linkTypeStringObj))
                        {
                            whereClauses.Add(string.Format("[System.Links.LinkType] {0}{1}{2} ", linkOperator, linkTypeStringObj, linkEnd));
                        }
                    }
                }

                // add selected source linked ids condition
                if (wiIDs != null && wiIDs.Count > 0)
                {
                    string source = string.Join(",", wiIDs.Distinct());
                    whereClauses.Add(string.Format("[Source].[System.Id] In ({0}) ", source));
                }
                if (includeProject)
                {
                    whereClauses.Add(string.Format("[Source].[System.TeamProject] = '{0}'", EscapeWiqlValue(WiProject.Id)));
                }
                if (linkWIIds != null && linkWIIds.Count > 0)
                {
                    string source = string.Join(",", linkWIIds.Distinct());
                    // Target ids limit the linked side, such as to chosen requirements.
                    whereClauses.Add(string.Format("[Target].[System.Id] In ({0}) ", source)); // added for requirement level filter
                }
                commonQueryEnd = " ORDER BY [Source].[System.Id]";
                commonQueryStart = CONST_QUERYSTRING_WORKITEM_LINKS;
                workItemLinkOption = "mode(MayContain)";
            }
            else
            {
                // A plain query only filters by type, id and project on the item itself. For
                // example, wiTypes [Bug] and wiIDs [3,3,4] give ([System.WorkItemType] In ('Bug')
                // AND [System.Id] In (3,4) …) ORDER BY [System.Id].
                if (wiTypes != null && wiTypes.Count > 0)
                {
                    whereClauses.Add(string.Format("[System.WorkItemType] In ('{0}')", string.Join("','", wiTypes.Select(x => EscapeWiqlValue(x)))));
                }

                if (wiIDs != null && wiIDs.Count > 0)
                {
                    string source = string.Join(",", wiIDs.Distinct());
                    whereClauses.Add(string.Format("[System.Id] In ({0}) ", source));
                }
                if (includeProject)
                {
                    whereClauses.Add(string.Format("[System.TeamProject] = '{0}'", EscapeWiqlValue(WiProject.Id)));
                }
            }
            string andWhere = string.Join(" AND ", whereClauses);
            queryString = string.Format("{0} ({1} {2}) {3} {4}", commonQueryStart, andWhere, areaIterationClause, commonQueryEnd, workItemLinkOption);
            return queryString;
        }

        /// <summary>
        /// Loads a work item's steps XML into a new test base and passes along its attached-file
        /// relations as attachment links. An item without the steps field yields the freshly
        /// created test base. Errors are logged, and the test base is still returned.
        /// </summary>
        private ITestBase LoadTestBase(WorkItem workItem)
        {
            TestBaseHelper helper = new TestBaseHelper();
            ITestBase testBase = helper.Create();
            try
            {
                if (workItem.Fields.ContainsKey(CONST_VSTS_TCM_STEPS))
                {
                    var stepsXml = workItem.Fields[CONST_VSTS_TCM_STEPS].ToString();
                    var attachments = new List<TestAttachmentLink>();
                    if (workItem.Relations != null)
                    {
                        foreach (var relation in workItem.Relations)
                        {
                            // Only relations whose Rel equals the attached-file constant become
                            // attachment links.
                            if (relation.Rel == CONST_ATTACHED_FILE)
                            {
                                var link = new TestAttachmentLink();
                                link.Url = relation.Url;
                                link.Attributes = relation.Attributes;
                                link.Rel = relation.Rel;

                                attachments.Add(link);
                            }
                        }
                    }
                    testBase.LoadActions(stepsXml, attachments);//Load xml for teststeps
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            return testBase;
        }

        /// <summary>The steps of a steps XML as GetTestStep gives a test case's, with the sub-steps of its shared steps.</summary>
        internal TestCaseDetailedInfo GetTestStepsOfXml(string stepsXml) => GetTestStep(0, true, new WorkItem { Id = 0, Fields = new Dictionary<string, object> { [CONST_VSTS_TCM_STEPS] = stepsXml } });

        /// <summary>
        /// Reads a test case's steps, fetching the item with all expansions when no workItem is
        /// given. Every shared step is fetched from the server to obtain its title and, when
        /// fetchSubSharedSteps is set, its plain sub-steps.
        /// </summary>
        private TestCaseDetailedInfo GetTestStep(int testcaseId, bool fetchSubSharedSteps, WorkItem workItem = null)
        {
            TestCaseDetailedInfo testcaseData = new TestCaseDetailedInfo();
            try
            {
                TestBaseHelper helper = new TestBaseHelper();
                ITestBase testBase = helper.Create();

                WorkItemTrackingHttpClient witClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                // A supplied work item is used as given, and only a null one triggers a blocking
                // fetch by testcaseId.
                WorkItem theItem = workItem ?? witClient.GetWorkItemAsync(WiProject.Id, testcaseId, expand: WorkItemExpand.All).Result;

                if (theItem != null)
                {
                    // An item without an Id yields an empty result with no TestCaseID or steps.
                    if (theItem.Id != null)
                    {
                        testcaseData.TestCaseID = (int)theItem.Id;
                        testBase = LoadTestBase(theItem);
                        if (testBase.Actions != null)
                        {
                            List<TestCasesStep> steps = new List<TestCasesStep>();
                            TestCasesStep tempstep = null;
                            foreach (ITestAction action in testBase.Actions)
                            {
                                tempstep = new TestCasesStep();
                                if (action is ITestStep) //if test step is not a shared step then it will be direct step
                                {
                                    ITestStep ts = action as ITestStep;
                                    tempstep = FormattedTestCaseSteps(ts);//Formatting action without formatting attachments
                                    if (tempstep != null)
                                    {
                                        steps.Add(tempstep);
                                    }
                                }
                                else if (action is ISharedStep) //if test step is shared step then pull its title , and load items inside it
                                {
                                    ISharedStep sharedStepObject = action as ISharedStep;

                                    TestBaseHelper sharedStepHelper = new TestBaseHelper();
                                    ITestBase sharedSubStep = sharedStepHelper.Create();

                                    WorkItemTrackingHttpClient sharedSubClient = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                                    WorkItem sharedItem = sharedSubClient.GetWorkItemAsync(WiProject.Id, sharedStepObject.SharedStepId, expand: WorkItemExpand.All).Result;

                                    // The shared step's title fills both the plain action text and
                                    // the HTML action text.
                                    tempstep.Action = sharedItem.Fields[CONST_SYSTEM_TITLE].ToString();
                                    tempstep.ActionInnerHtml = sharedItem.Fields[CONST_SYSTEM_TITLE].ToString();

                                    sharedSubStep = LoadTestBase(sharedItem);
                                    // The shared step entry is added to steps even when its own
                                    // actions could not be loaded; it is then simply not marked as
                                    // shared.
                                    if (sharedSubStep.Actions != null)
                                    {
                                        tempstep.isSharedStep = true; // set true only if shared step load actions are populated

                                        if (fetchSubSharedSteps)
                                        {
                                            //this test assumes shared sub steps cannot have shared sub steps , all the shared sub steps are fetched for test case level shared steps
                                            // if required shared substeps can be populated in shared steps also 

                                            List<TestCasesStep> substeps = new List<TestCasesStep>();
                                            TestCasesStep tempsubstep = null;
                                            // Only plain steps inside a shared step are kept, and
                                            // any nested shared step is skipped.
                                            foreach (ITestAction subaction in sharedSubStep.Actions)
                                            {
                                                if (subaction is ITestStep) //if test step is not a shared step then it will be direct step
                                                {
                                                    tempsubstep = FormattedTestCaseSteps(subaction as ITestStep);//Formatting action without formatting attachments
                                                    if (tempsubstep != null)
                                                    {
                                                        substeps.Add(tempsubstep);
                                                    }
                                                }
                                            }
                                            tempstep.SharedSteps = substeps;
                                        }
                                    }
                                    steps.Add(tempstep);
                                }
                            }
                            testcaseData.Steps = steps;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including one shared step fetch, ends the whole read. The result
                // keeps whatever was set before the failure, such as TestCaseID without Steps.
                DebugLogger.LogError(e);
            }
            return testcaseData;
        }

        #endregion
    }
}
