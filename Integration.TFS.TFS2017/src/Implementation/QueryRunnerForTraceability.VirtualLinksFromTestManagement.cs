/*
 * Builds traceability matrix rows from Team Foundation test management data and reads the steps of
 * one test case revision. GetVirtualLinkFromTestManagement keeps the test-management columns from
 * the requested custom fields and queries every work item of each kept type with WIQL. It then
 * nests plan, suite and test case models up to three levels deep, marking each created child as a
 * virtual link. It walks test points when test cases were found, or otherwise the suites of the
 * found plans, and passes the test-point result on to GetTestRunAndUpdateModel. GetTestStep
 * flattens a test case revision's actions into step models and can expand shared steps. Both
 * methods log any exception and return what they had built up to that point.
 */
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using torneTo.Web.Common;
using System.Linq;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi;
using WorkItem = Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem;
using TestPoint = Microsoft.TeamFoundation.TestManagement.WebApi.TestPoint;
using TestSuite = Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class QueryRunnerForTraceability : QueryRunner
    {
        /// <summary>
        /// Builds the matrix for test-management columns. It returns null when fewer than two
        /// distinct test-management types survive filtering, or when no work items of a test case
        /// or plan column were found. It can also return a partial tree if an exception interrupts
        /// the build.
        /// </summary>
        private HorizontalMatrixDataSource GetVirtualLinkFromTestManagement(List<HorizontalMatrixCustomField> customFields)
        {
            // Stays null unless one of the branches below creates a data source, so callers must
            // handle a null result.
            HorizontalMatrixDataSource dataSource = null;
            try
            {
                // Only the first column decides the Test Run path, and GetTestRun receives none of
                // the other fields.
                if (customFields[0].WiType == "Test Run")
                {
                    dataSource = GetTestRun();
                }
                else
                {
                    List<HorizontalMatrixCustomField> lstCustomFields = new List<HorizontalMatrixCustomField>();
                    for (int count = 0; count < customFields.Count; count++)
                    {
                        // Only plan, suite, test case and test result columns take part. Any other
                        // type in customFields is ignored here, even when it is the first column.
                        if (customFields[count].WiType == "Test Plan" || customFields[count].WiType == "Test Suite" || customFields[count].WiType == CONST_WI_TYPE_TESTCASE || customFields[count].WiType == CONST_HORIZONTALMATRIX_TESTRESULT)
                        {
                            // count is the position in customFields, not in lstCustomFields. The
                            // first requested column is kept whatever its link types are. Later
                            // columns are kept only when their link types include the allow-all
                            // filter or VirtualLink.
                            if (count > 0)
                            {
                                if (customFields[count].LinkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL)
                                    || customFields[count].LinkTypes.Contains("VirtualLink"))
                                {
                                    lstCustomFields.Add(customFields[count]);
                                }
                            }
                            else
                            {
                                lstCustomFields.Add(customFields[count]);
                            }
                        }
                    }
                    // Types are counted distinctly, so two columns of the same type give one entry
                    // and skip the build. More than one distinct type also guarantees that
                    // lstCustomFields has at least two entries for the index-1 lookups below.
                    List<string> workItemTypes = lstCustomFields.Select(x => x.WiType).Distinct().ToList();

                    if (workItemTypes.Count > 1)
                    {
                        List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> allWorkItems = new List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem>();
                        List<int> workItemIDs_TestPlan = new List<int>();
                        List<int> workItemIDs_TestSuite = new List<int>();
                        List<int> workItemIDs_TestCase = new List<int>();
                        List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem> queryWorkItems = new List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem>();
                        List<int> workItemIDs = new List<int>();
                        // Runs one WIQL query per kept column, collecting the IDs per type and
                        // every returned work item in allWorkItems for the lookups that follow.
                        foreach (HorizontalMatrixCustomField item in lstCustomFields)
                        {
                            // Test result, run and step types are skipped, so they contribute
                            // neither IDs nor work items to the lookups.
                            if (item.WiType == CONST_HORIZONTALMATRIX_TESTRESULT || item.WiType == "Test Run" || item.WiType == "Test Step" || item.WiType == "Test Step1")
                            {
                                continue;
                            }
                            // The project name and type pass through EscapeWiqlLiteral before
                            // being placed inside the quoted WIQL literals.
                            string query = "SELECT [System.Id],[System.WorkItemType],[System.Title],[System.AssignedTo],[System.State],[System.Tags] FROM workitems WHERE [System.TeamProject] = '" + EscapeWiqlLiteral(WIProject.Name) + "'" +
                                            " AND [System.WorkItemType] = '" + EscapeWiqlLiteral(item.WiType) + "' AND [System.State] <> ''";

                            queryWorkItems = RunFlatQuery(query);
                            workItemIDs = queryWorkItems.Select(x => x.Id).ToList();
                            // Any queried type other than plan or suite is stored as test case
                            // IDs. A later column of the same type replaces the earlier ID list,
                            // while allWorkItems keeps the items from both queries.
                            if (item.WiType == "Test Plan")
                            {
                                workItemIDs_TestPlan = workItemIDs;
                            }
                            else if (item.WiType == "Test Suite")
                            {
                                workItemIDs_TestSuite = workItemIDs;
                            }
                            else
                            {
                                workItemIDs_TestCase = workItemIDs;
                            }
                            allWorkItems.AddRange(queryWorkItems);
                        }

                        // Test cases take priority. When any were found, the tree is built from
                        // test points; otherwise it is built from the suites of the found plans.
                        if (workItemIDs_TestCase.Count > 0)
                        {


                            // Each test point ties one test case to a plan and a suite, so each
                            // point contributes one root-to-child path to the tree.
                            List<TestPoint> Points = WIProject.GetTestPointsPageWise(workItemIDs_TestCase);
                            dataSource = new HorizontalMatrixDataSource();
                            foreach (TestPoint point in Points)
                            {
                                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem oWorkItem = null;
                                int planId = 0, suiteId = 0, testcaseId = 0;

                                // When the point has no plan reference, the plan ID is cut from
                                // its URL. For a URL containing '/Plans/12/Suites/34/', the text
                                // after '/Plans/' (7 characters) up to the next '/' gives 12. A
                                // missing URL, marker or closing slash leaves planId at 0 and the
                                // point is skipped. A non-numeric segment throws and ends the
                                // whole build through the outer catch.
                                if (point.TestPlan == null || point.TestPlan.Id == null)
                                {
                                    if (String.IsNullOrEmpty(point.Url))
                                    {
                                        torneTo.Web.Common.DebugLogger.LogDebug("string.IsNullOrEmpty(point.Url)");
                                        continue;
                                    }
                                    string urlSplit = point.Url;
                                    int index = urlSplit.IndexOf("/Plans/");

                                    if (index > 0)
                                    {
                                        index = index + 7;
                                        string planIdValue = urlSplit.Substring(index);
                                        if (!String.IsNullOrEmpty(planIdValue))
                                        {
                                            int j = planIdValue.IndexOf("/");
                                            if (j > 0)
                                            {
                                                string val = planIdValue.Substring(0, j);
                                                planId = Convert.ToInt32(val);
                                            }
                                        }
                                    }
                                    if (planId == 0)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    planId = Convert.ToInt32(point.TestPlan.Id);
                                }
                                // The suite ID uses the same URL fallback with '/Suites/' (8
                                // characters), so the same URL yields 34. Unlike the plan case, an
                                // empty URL is logged with the test case ID before the point is
                                // skipped.
                                if (point.Suite == null || point.Suite.Id == null)
                                {
                                    if (String.IsNullOrEmpty(point.Url))
                                    {
                                        torneTo.Web.Common.DebugLogger.LogDebug("string.IsNullOrEmpty(point.Url) at test case id: " + point.TestCase.Id);
                                    }
                                    else
                                    {
                                        string urlSplit = point.Url;
                                        int index = urlSplit.IndexOf("/Suites/");
                                        if (index > 0)
                                        {
                                            index = index + 8;
                                            string suiteIdValue = urlSplit.Substring(index);
                                            if (!string.IsNullOrEmpty(suiteIdValue))
                                            {
                                                int i = suiteIdValue.IndexOf("/");
                                                if (i > 0)
                                                {
                                                    string val = suiteIdValue.Substring(0, i);
                                                    suiteId = Convert.ToInt32(val);
                                                }
                                            }
                                        }
                                    }
                                    if (suiteId == 0)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    suiteId = Convert.ToInt32(point.Suite.Id);
                                }
                                // The test case ID has no fallback and is taken directly from the
                                // point.
                                testcaseId = Convert.ToInt32(point.TestCase.Id);

                                // The root row's work item is chosen by the first kept column's
                                // type: the plan, the suite, or otherwise the test case of this
                                // point.
                                if (lstCustomFields[0].WiType == "Test Plan")
                                {
                                    oWorkItem = allWorkItems.Find(x => x.Id == planId);
                                }
                                else if (lstCustomFields[0].WiType == "Test Suite")
                                {
                                    oWorkItem = allWorkItems.Find(x => x.Id == suiteId);
                                }
                                else
                                {
                                    oWorkItem = allWorkItems.Find(x => x.Id == testcaseId);
                                }
                                HorizontalMatrixWIModel item = new HorizontalMatrixWIModel();
                                // Reuses the row if an earlier point already produced it, so
                                // points that share a plan or suite merge their children under one
                                // row.
                                item = dataSource.Find(x => x.id == oWorkItem.Id);
                                if (item == null)
                                {
                                    // Column settings for the row come from the first custom field
                                    // whose type matches the first kept column case-insensitively.
                                    // All three branches select it the same way.
                                    HorizontalMatrixCustomField OWorkItem = null;
                                    if (lstCustomFields[0].WiType == "Test Plan")
                                    {
                                        OWorkItem = customFields.FirstOrDefault(x => string.Equals(x.WiType, lstCustomFields[0].WiType, StringComparison.InvariantCultureIgnoreCase));
                                    }
                                    else if (lstCustomFields[0].WiType == "Test Suite")
                                    {
                                        OWorkItem = customFields.FirstOrDefault(x => string.Equals(x.WiType, lstCustomFields[0].WiType, StringComparison.InvariantCultureIgnoreCase));
                                    }
                                    else
                                    {
                                        OWorkItem = customFields.FirstOrDefault(x => string.Equals(x.WiType, lstCustomFields[0].WiType, StringComparison.InvariantCultureIgnoreCase));
                                    }
                                    item = ConvertToHorizontalMatrixWIModel(oWorkItem, OWorkItem);
                                }
                                HorizontalMatrixWIModel linkItem = new HorizontalMatrixWIModel();
                                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem oWorkItemLink = null;
                                HorizontalMatrixCustomField OWorkItemLink = null;

                                // The second level is chosen by the second kept column's type from
                                // the same three IDs of this point.
                                if (lstCustomFields[1].WiType == "Test Plan")
                                {
                                    oWorkItemLink = allWorkItems.Find(x => x.Id == planId);
                                }
                                else if (lstCustomFields[1].WiType == "Test Suite")
                                {
                                    oWorkItemLink = allWorkItems.Find(x => x.Id == suiteId);
                                }
                                else
                                {
                                    oWorkItemLink = allWorkItems.Find(x => x.Id == testcaseId);
                                }

                                // The child is looked up among the root's existing children so
                                // repeated points do not duplicate it. A newly built child is
                                // attached only after the third level is filled.
                                linkItem = item.links.Find(x => x.id == oWorkItemLink.Id);
                                if (linkItem == null)
                                {
                                    OWorkItemLink = customFields.FirstOrDefault(x => string.Equals(x.WiType, lstCustomFields[1].WiType, StringComparison.InvariantCultureIgnoreCase));

                                    linkItem = ConvertToHorizontalMatrixWIModel(oWorkItemLink, OWorkItemLink);
                                    // linkType and linkRefName mark the child as a virtual link
                                    // rather than a stored work item link.
                                    linkItem.linkType = "vLink";
                                    linkItem.linkRefName = "VirtualLink";

                                }
                                // A third level is built only when at least three columns were
                                // kept. It is nested under the second-level model.
                                if (lstCustomFields.Count > 2)
                                {
                                    HorizontalMatrixWIModel level2Item = new HorizontalMatrixWIModel();
                                    Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem level2oWorkItemLink = null;
                                    HorizontalMatrixCustomField level2OWorkItemLink = null;

                                    if (lstCustomFields[2].WiType == "Test Plan")
                                    {
                                        level2oWorkItemLink = allWorkItems.Find(x => x.Id == planId);
                                    }
                                    else if (lstCustomFields[2].WiType == "Test Suite")
                                    {
                                        level2oWorkItemLink = allWorkItems.Find(x => x.Id == suiteId);
                                    }
                                    else
                                    {
                                        level2oWorkItemLink = allWorkItems.Find(x => x.Id == testcaseId);
                                    }

                                    // Third-level children are attached to the second-level model
                                    // immediately, whether or not that model is already in the
                                    // tree.
                                    level2Item = linkItem.links.Find(x => x.id == level2oWorkItemLink.Id);
                                    if (level2Item == null)
                                    {
                                        level2OWorkItemLink = customFields.FirstOrDefault(x => string.Equals(x.WiType, lstCustomFields[2].WiType, StringComparison.InvariantCultureIgnoreCase));

                                        level2Item = ConvertToHorizontalMatrixWIModel(level2oWorkItemLink, level2OWorkItemLink);
                                        level2Item.linkType = "vLink";
                                        level2Item.linkRefName = "VirtualLink";
                                        linkItem.links.Add(level2Item);
                                    }


                                }

                                // Attaching here keeps a new child and its grandchild together.
                                // The existence check avoids a second copy when the child was
                                // taken from item.links.
                                var IsLinkItemExist = item.links.Find(x => x.id == linkItem.id);
                                if (IsLinkItemExist == null)
                                {
                                    item.links.Add(linkItem);
                                }
                                // Each root row enters dataSource once, even though many points
                                // may update it.
                                var isItemExist = dataSource.Find(x => x.id == item.id);
                                if (isItemExist == null)
                                {
                                    dataSource.Add(item);
                                }
                            }
                            // After all points are processed, the tree and the kept columns go to
                            // GetTestRunAndUpdateModel, and its result replaces dataSource.
                            dataSource = GetTestRunAndUpdateModel(dataSource, lstCustomFields);
                        }
                        else if (workItemIDs_TestPlan.Count > 0)
                        {
                            // Reached only when no test case IDs were found. The suites of all
                            // found plans are fetched in one call and read from the result's Tag
                            // as a list of TestSuite.
                            OperationResult oResult = WIProject.GetSuitesByPlanId(workItemIDs_TestPlan);

                            List<TestSuite> Suites = (List<TestSuite>)oResult.Tag;
                            dataSource = new HorizontalMatrixDataSource();
                            foreach (TestSuite suite in Suites)
                            {
                                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem oWorkItem = null;
                                // This branch builds only two levels, and a third kept column is
                                // ignored. The root is the suite's plan when the first column is
                                // Test Plan; otherwise it is the suite itself.
                                if (lstCustomFields[0].WiType == "Test Plan")
                                {
                                    oWorkItem = allWorkItems.Find(x => x.Id == suite.Plan.Id);
                                }
                                else
                                {
                                    oWorkItem = allWorkItems.Find(x => x.Id == suite.Id);
                                }
                                HorizontalMatrixWIModel item = new HorizontalMatrixWIModel();
                                // As in the test-point branch, a row already built for the same
                                // plan or suite is reused so its children accumulate.
                                item = dataSource.Find(x => x.id == oWorkItem.Id);
                                if (item == null)
                                {
                                    HorizontalMatrixCustomField OWorkItem = null;
                                    if (lstCustomFields[0].WiType == "Test Plan")
                                    {
                                        OWorkItem = customFields.FirstOrDefault(x => string.Equals(x.WiType, lstCustomFields[0].WiType, StringComparison.InvariantCultureIgnoreCase));
                                    }
                                    else
                                    {
                                        OWorkItem = customFields.FirstOrDefault(x => string.Equals(x.WiType, lstCustomFields[0].WiType, StringComparison.InvariantCultureIgnoreCase));
                                    }
                                    item = ConvertToHorizontalMatrixWIModel(oWorkItem, OWorkItem);


                                }
                                HorizontalMatrixWIModel linkItem = new HorizontalMatrixWIModel();
                                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem oWorkItemLink = null;
                                HorizontalMatrixCustomField OWorkItemLink = null;

                                // The child is the suite's plan when the second column is Test
                                // Plan; otherwise it is the suite itself.
                                if (lstCustomFields[1].WiType == "Test Plan")
                                {
                                    oWorkItemLink = allWorkItems.Find(x => x.Id == suite.Plan.Id);
                                }
                                else
                                {
                                    oWorkItemLink = allWorkItems.Find(x => x.Id == suite.Id);
                                }

                                // Unlike the test-point branch, a newly built child is added to
                                // the row straight away because no deeper level follows.
                                linkItem = item.links.Find(x => x.id == oWorkItemLink.Id);
                                if (linkItem == null)
                                {
                                    OWorkItemLink = customFields.FirstOrDefault(x => string.Equals(x.WiType, lstCustomFields[1].WiType, StringComparison.InvariantCultureIgnoreCase));

                                    linkItem = ConvertToHorizontalMatrixWIModel(oWorkItemLink, OWorkItemLink);
                                    linkItem.linkType = "vLink";
                                    linkItem.linkRefName = "VirtualLink";

                                    item.links.Add(linkItem);
                                }

                                var isItemExist = dataSource.Find(x => x.id == item.id);
                                if (isItemExist == null)
                                {
                                    dataSource.Add(item);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a failed service call or ID conversion, is logged rather
                // than rethrown, and the partly built dataSource is returned.
                torneTo.Web.Common.DebugLogger.LogError(ex);
            }
            return dataSource;
        }

        /// <summary>
        /// Returns the steps of one revision of a test case. fetchSubSharedSteps controls whether
        /// the plain steps inside each shared step are also listed.
        /// </summary>
        public TestCaseDetailedInfo GetTestStep(int testcaseId, int revisionID, bool fetchSubSharedSteps)
        {
            var detailsForTestcase = new TestCaseDetailedInfo();
            try
            {
                var helper = new TestBaseHelper();
                var itestCase = helper.Create();

                // Blocks on the REST call with .Result. The revision number fixes which version of
                // the step list is read, and a failure surfaces as an exception that lands in the
                // catch below.
                var witem = this.WIProject.WorkItemTrackingWebApiClient.GetRevisionAsync(testcaseId, revisionID, WorkItemExpand.All).Result;
                if (witem != null)
                {
                    // Without an ID nothing is filled in, and the result keeps its default values.
                    if (witem.Id.HasValue)
                    {
                        detailsForTestcase.TestCaseID = witem.Id.Value;
                        // The actions come from LoadTestBase over the fetched revision and are
                        // walked in order, so the steps keep the test case's order.
                        itestCase = LoadTestBase(witem);

                        if (itestCase.Actions != null)
                        {
                            List<TestCasesStep> steps = new List<TestCasesStep>();
                            TestCasesStep step = null;
                            foreach (var action in itestCase.Actions)
                            {
                                step = new TestCasesStep();
                                // Plain steps are formatted by FormattedTestCaseSteps and dropped
                                // if it returns null.
                                if (action is ITestStep)
                                {
                                    var testStep = action as ITestStep;
                                    step = FormattedTestCaseSteps(testStep);
                                    if (step != null)
                                    {
                                        steps.Add(step);
                                    }
                                }
                                else if (action is ISharedStep)
                                {
                                    // A shared step reference becomes one step whose action text
                                    // is the title of the shared step work item. That item is
                                    // fetched without a revision, so its current title and steps
                                    // are used even when an older test case revision is read.
                                    var sharedStep = action as ISharedStep;
                                    var helper2 = new TestBaseHelper();
                                    var itestCase1 = helper2.Create();
                                    var wItem = WIProject.WorkItemTrackingWebApiClient.GetWorkItemAsync(WIProject.Id, sharedStep.SharedStepId, null, null, WorkItemExpand.All).Result;
                                    step.Action = wItem.Fields[CONST_SYSTEM_TITLE].ToString();
                                    step.ActionInnerHtml = wItem.Fields[CONST_SYSTEM_TITLE].ToString();
                                    // Id and StepIdentifier come from the reference action's ID
                                    // within the test case, not from the shared step work item's
                                    // ID.
                                    step.Id = action.Id;
                                    step.StepIdentifier = action.Id.ToString();
                                    itestCase1 = LoadTestBase(wItem);
                                    // isSharedStep is set only when the shared step's own actions
                                    // load, but the step is added to the list either way.
                                    if (itestCase1.Actions != null)
                                    {
                                        step.isSharedStep = true;
                                        if (fetchSubSharedSteps)
                                        {
                                            List<TestCasesStep> innerSteps = new List<TestCasesStep>();
                                            TestCasesStep innerStep = null;
                                            // Only plain steps inside the shared step are
                                            // expanded. Shared steps nested within it are not
                                            // followed.
                                            foreach (var itemInnerLoop in itestCase1.Actions)
                                            {
                                                if (itemInnerLoop is ITestStep)
                                                {
                                                    innerStep = FormattedTestCaseSteps(itemInnerLoop as ITestStep);
                                                    // Inner identifiers combine the parent and inner
                                                    // step IDs, so inner step 2 of a shared step
                                                    // reference with ID 5 becomes "5;2".
                                                    innerStep.StepIdentifier = step.Id.ToString() + ";" + innerStep.Id.ToString();
                                                    if (innerStep != null)
                                                    {
                                                        innerSteps.Add(innerStep);
                                                    }
                                                }
                                            }
                                            step.SharedSteps = innerSteps;
                                        }
                                    }

                                    steps.Add(step);
                                }
                            }
                            // Steps is assigned only after the loop completes. A failure in any
                            // action therefore leaves Steps unset, while TestCaseID may already be
                            // filled.
                            detailsForTestcase.Steps = steps;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, so callers receive the partly filled
                // result instead of an exception.
                torneTo.Web.Common.DebugLogger.LogError(ex);
            }
            return detailsForTestcase;
        }
    }
}
