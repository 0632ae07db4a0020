/*
 * Turns test management data into trees of HorizontalMatrixWIModel nodes for a traceability
 * matrix. The nodes cover test runs, their test case results, the bugs linked to those results and
 * the outcome of each step. GetTestStep loads one test case work item and turns its actions into a
 * flat list of TestCasesStep. Both tree builders call it once per result iteration to match each
 * action result to the text of its step. GetTestRun builds a new list rooted at test runs.
 * GetTestRunAndUpdateModel instead adds result nodes to an existing plan, suite and test case tree
 * that the caller passes in. All server calls block on .Result, and each method catches any
 * exception, logs it and returns whatever it built before the failure.
 */
using torneTo.Web.Common;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Integration.TFS.TFS2017.Implementation
{
    partial class QueryRunnerForTraceability : QueryRunner
    {
        /// <summary>
        /// Reads the test case work item with every expansion, lets LoadTestBase parse it into
        /// actions, then walks the actions in order. Each ITestStep becomes one row through
        /// FormattedTestCaseSteps, and a null from it is skipped. Each ISharedStep becomes one row
        /// titled from its own work item, with its inner steps attached only when
        /// fetchSubSharedSteps is true. Actions of any other kind are ignored. The result is never
        /// null: TestCaseID is set only when the work item has an id, and Steps stays null when
        /// there are no actions or a failure occurs.
        /// </summary>
        public TestCaseDetailedInfo GetTestStep(int testcaseId, bool fetchSubSharedSteps)
        {
            // Created before the try so the catch path still returns it. Steps is assigned only
            // after the loop at the end finishes, so a failure part way through leaves Steps null
            // rather than holding some of the steps.
            TestCaseDetailedInfo detailedInfo = new TestCaseDetailedInfo();
            try
            {
                TestBaseHelper helper = new TestBaseHelper();
                ITestBase testBase = helper.Create();
                // .Result blocks until the request finishes. A failed request surfaces as an
                // AggregateException, which the catch below logs.
                var workItem = this.WIProject.WorkItemTrackingWebApiClient.GetWorkItemAsync(this.WIProject.Id, testcaseId, expand: WorkItemExpand.All).Result;
                if (workItem != null)
                {
                    // Without an id nothing is filled in, so the caller gets an empty object with
                    // a default TestCaseID.
                    if (workItem.Id.HasValue)
                    {
                        detailedInfo.TestCaseID = workItem.Id.Value;
                        testBase = LoadTestBase(workItem);
                        if (testBase.Actions != null)
                        {
                            List<TestCasesStep> steps = new List<TestCasesStep>();
                            TestCasesStep step = null;

                            foreach (var action in testBase.Actions)
                            {
                                // A new step object is made for every action. An ITestStep
                                // replaces it with the formatted result, while a shared step fills
                                // this same object in place.
                                step = new TestCasesStep();
                                if (action is ITestStep)
                                {
                                    var testStep = (ITestStep)action;
                                    step = FormattedTestCaseSteps(testStep);
                                    if (step != null)
                                    {
                                        steps.Add(step);
                                    }
                                }
                                else if (action is ISharedStep)
                                {
                                    // A second work item request is made for each shared step,
                                    // using the id of the shared steps work item it points to.
                                    var sharedStep = (ISharedStep)action;
                                    TestBaseHelper helper1 = new TestBaseHelper();
                                    ITestBase testBase1 = helper1.Create();
                                    var wk = this.WIProject.WorkItemTrackingWebApiClient.GetWorkItemAsync(this.WIProject.Id, sharedStep.SharedStepId, expand: WorkItemExpand.All).Result;
                                    // The shared step row shows only the title of the shared steps
                                    // work item, used for both the plain and the HTML action text.
                                    // It has no expected result of its own.
                                    step.Action = wk.Fields["System.Title"].ToString();
                                    step.ActionInnerHtml = wk.Fields["System.Title"].ToString();
                                    testBase1 = LoadTestBase(wk);
                                    // isSharedStep is set only when the shared steps work item
                                    // parses to a non-null action list. A shared step without
                                    // actions is still added below, but unflagged.
                                    if (testBase1.Actions != null)
                                    {
                                        step.isSharedStep = true;
                                        // Both tree builders in this class pass false, so their
                                        // step lists contain shared steps only as single title
                                        // rows.
                                        if (fetchSubSharedSteps)
                                        {
                                            List<TestCasesStep> sharedSteps = new List<TestCasesStep>();
                                            TestCasesStep sharedStep1 = null;
                                            // Only plain steps inside the shared step are kept. A
                                            // shared step nested inside another one is not
                                            // expanded.
                                            foreach (var subAction in testBase1.Actions)
                                            {
                                                if (subAction is ITestStep)
                                                {
                                                    sharedStep1 = FormattedTestCaseSteps(subAction as ITestStep);
                                                    if (sharedStep1 != null)
                                                    {
                                                        sharedSteps.Add(sharedStep1);
                                                    }
                                                }
                                            }
                                            step.SharedSteps = sharedSteps;
                                        }
                                    }
                                    // Added whether or not its sub-steps were loaded, so each
                                    // shared step always takes exactly one place in the outer
                                    // list.
                                    steps.Add(step);
                                }
                            }
                            detailedInfo.Steps = steps;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing field or a failed request, ends here. Whatever
                // detailedInfo holds at that point is returned.
                DebugLogger.LogError(ex);
            }
            return detailedInfo;
        }

        /// <summary>
        /// Builds one node per test run of the project, with each run's results as children and
        /// each result's step outcomes as grandchildren. All results are fetched first in one pass,
        /// then grouped under their runs in a second pass.
        /// </summary>
        private HorizontalMatrixDataSource GetTestRun()
        {
            HorizontalMatrixDataSource internalDataSource = new HorizontalMatrixDataSource();
            try
            {
                List<TestRun> testRuns = this.WIProject.GetAllTestRunsOfProject();
                List<TestCaseResult> testCaseResults = new List<TestCaseResult>();
                foreach (var testRun in testRuns)
                {
                    // Two requests per run with different detail levels. The Point list is the one
                    // kept, and the Iterations list only supplies IterationDetails.
                    var testCaseResultsBugs = this.WIProject.GetTestResultsByRunId(testRun.Id, ResultDetails.Point);
                    var testCaseResultsIteration = this.WIProject.GetTestResultsByRunId(testRun.Id, ResultDetails.Iterations);
                    // The merge pairs results by position, so it needs both requests to return the
                    // same results in the same order. The loop is bounded by the first list's
                    // count.
                    for (int loop = 0; loop < testCaseResultsBugs.Count; loop++)
                    {
                        if (testCaseResultsIteration[loop].IterationDetails != null)
                        {
                            testCaseResultsBugs[loop].IterationDetails = testCaseResultsIteration[loop].IterationDetails;
                        }
                    }

                    testCaseResults.AddRange(testCaseResultsBugs);
                }

                // Results from every run are already gathered in testCaseResults. Each run node
                // picks out its own results from that shared list.
                foreach (var testRun in testRuns)
                {
                    HorizontalMatrixWIModel model = new HorizontalMatrixWIModel
                    {
                        id = testRun.Id,
                        wiType = "Test Run",
                        state = testRun.State,
                        title = testRun.Name
                    };
                    // Owner becomes the user's display name when the lookup succeeds, and an empty
                    // string otherwise.
                    string runBy = string.Empty;
                    TfsUserInfo tfsUser;
                    if (testRun.Owner != null && this.WIProject.GetTfsUserByWIFieldProperty(testRun.Owner, out tfsUser))
                    {
                        runBy = tfsUser.DisplayName;
                    }

                    // Each custom field is a name and value pair. The dates use DateTime.ToString
                    // and so follow the current culture's format.
                    List<Tuple<string, string>> attributes = new List<Tuple<string, string>>();
                    attributes.Add(new Tuple<string, string>("System.Id", testRun.Id.ToString()));
                    attributes.Add(new Tuple<string, string>("System.Title", testRun.Name));
                    attributes.Add(new Tuple<string, string>("System.State", testRun.State));
                    attributes.Add(new Tuple<string, string>("Completed Date", testRun.CompletedDate.ToString()));
                    attributes.Add(new Tuple<string, string>("Unanalyzed Test", testRun.UnanalyzedTests.ToString()));
                    attributes.Add(new Tuple<string, string>("Total Test", testRun.TotalTests.ToString()));
                    attributes.Add(new Tuple<string, string>("Not Applicable Test", testRun.NotApplicableTests.ToString()));
                    attributes.Add(new Tuple<string, string>("Pass Test", testRun.PassedTests.ToString()));
                    attributes.Add(new Tuple<string, string>("Is Automated", testRun.IsAutomated.ToString()));
                    attributes.Add(new Tuple<string, string>("Start Date", testRun.StartedDate.ToString()));
                    attributes.Add(new Tuple<string, string>("Owner", runBy));
                    attributes.Add(new Tuple<string, string>("System.State", testRun.State));
                    model.customFields = attributes;
                    // The run reference on a result holds its id as a string, so it is converted
                    // before comparing. For example, a result whose TestRun.Id is "42" lands under
                    // the run node with id 42. Each run scans the whole list of results.
                    List<TestCaseResult> testCaseResultsList = testCaseResults.FindAll(x => Convert.ToInt32(x.TestRun.Id) == model.id);
                    foreach (var testcaseResult in testCaseResultsList)
                    {
                        // One child per test case result. Its title property holds the test case
                        // title, while the System.Title field below is left blank.
                        HorizontalMatrixWIModel childModel = new HorizontalMatrixWIModel();
                        childModel.id = testcaseResult.Id;
                        childModel.wiType = CONST_HORIZONTALMATRIX_TESTRESULT;
                        childModel.state = testcaseResult.State;
                        childModel.title = testcaseResult.TestCaseTitle;
                        string testRunBy = string.Empty;
                        TfsUserInfo testRunTfsUser;
                        // RunBy, LastUpdatedBy and Owner are each resolved to a display name the
                        // same way, and fall back to an empty string when missing or not found.
                        if (testcaseResult.RunBy != null && this.WIProject.GetTfsUserByWIFieldProperty(testcaseResult.RunBy, out testRunTfsUser))
                        {
                            testRunBy = testRunTfsUser.DisplayName;
                        }

                        string lastUpdatedBy = string.Empty;
                        TfsUserInfo lastUpdatedTfsUser;
                        if (testcaseResult.LastUpdatedBy != null && this.WIProject.GetTfsUserByWIFieldProperty(testcaseResult.LastUpdatedBy, out lastUpdatedTfsUser))
                        {
                            lastUpdatedBy = lastUpdatedTfsUser.DisplayName;
                        }

                        string owner = string.Empty;
                        TfsUserInfo ownerTfsUser;
                        if (testcaseResult.Owner != null && this.WIProject.GetTfsUserByWIFieldProperty(testcaseResult.Owner, out ownerTfsUser))
                        {
                            owner = ownerTfsUser.DisplayName;
                        }

                        List<Tuple<string, string>> childAttributes = new List<Tuple<string, string>>();
                        childAttributes.Add(new Tuple<string, string>("System.Id", testcaseResult.Id.ToString()));
                        childAttributes.Add(new Tuple<string, string>("System.Title", ""));
                        childAttributes.Add(new Tuple<string, string>("System.State", testcaseResult.State));
                        // Configuration, TestPlan, TestSuite and TestCase are read without null
                        // checks. A result missing one of them ends the whole build at the catch.
                        childAttributes.Add(new Tuple<string, string>("Config Name", testcaseResult.Configuration.Name));
                        childAttributes.Add(new Tuple<string, string>("Outcome", testcaseResult.Outcome));
                        childAttributes.Add(new Tuple<string, string>("Owner", owner));
                        childAttributes.Add(new Tuple<string, string>("Duration", testcaseResult.DurationInMs.ToString()));
                        childAttributes.Add(new Tuple<string, string>("Run By", testRunBy));
                        childAttributes.Add(new Tuple<string, string>("Last Updated By", lastUpdatedBy));
                        childAttributes.Add(new Tuple<string, string>("Last Updated Date", testcaseResult.LastUpdatedDate.ToString()));
                        childAttributes.Add(new Tuple<string, string>("Priority", testcaseResult.Priority.ToString()));
                        childAttributes.Add(new Tuple<string, string>("Plan Id", testcaseResult.TestPlan.Id));
                        childAttributes.Add(new Tuple<string, string>("Suite Id", testcaseResult.TestSuite.Id));
                        childAttributes.Add(new Tuple<string, string>("Test Case Id", testcaseResult.TestCase.Id));
                        childModel.customFields = childAttributes;
                        childModel.linkType = "vLink";
                        childModel.linkRefName = "VirtualLink";
                        // Step nodes from every iteration are flattened under the same result
                        // node. For example, two iterations with three action results each give
                        // six step nodes.
                        if (testcaseResult.IterationDetails != null && testcaseResult.IterationDetails.Count > 0)
                        {
                            foreach (var iteration in testcaseResult.IterationDetails)
                            {
                                if (iteration.ActionResults != null)
                                {
                                    // The test case is reloaded for every iteration that has
                                    // action results, which costs one or more requests each time.
                                    // Shared steps are not expanded here.
                                    var testCaseData = GetTestStep(Convert.ToInt32(testcaseResult.TestCase.Id), false);
                                    foreach (var actionResult in iteration.ActionResults)
                                    {
                                        // Steps are matched by comparing the whole action path
                                        // with the step id in its eight-digit hex form. Steps stays
                                        // null if GetTestStep failed, which would throw here.
                                        var stepResult = testCaseData.Steps.Find(x => string.Equals(actionResult.ActionPath, x.Id.ToString("x8"), StringComparison.OrdinalIgnoreCase));
                                        // The run id, suite name and test case title make up the
                                        // title, for example "Run 42 - Smoke / Login".
                                        HorizontalMatrixWIModel stepModel = new HorizontalMatrixWIModel();
                                        // An unmatched action result keeps the default id.
                                        if (stepResult != null)
                                            stepModel.id = stepResult.Id;
                                        stepModel.title = "Run " + testcaseResult.TestRun.Id + " - " + testcaseResult.TestSuite.Name + " / " + testcaseResult.TestCaseTitle;
                                        stepModel.wiType = "Test Step Run";
                                        // For a matched step the state field carries the step's id
                                        // as text. An unmatched action result keeps the default
                                        // state.
                                        if (stepResult != null)
                                        stepModel.state = stepResult.Id.ToString();
                                        List<Tuple<string, string>> stepAttribute = new List<Tuple<string, string>>();
                                        stepAttribute.Add(new Tuple<string, string>("System.Id", stepModel.id.ToString()));
                                        stepAttribute.Add(new Tuple<string, string>("System.Title", stepModel.title));
                                        // The outcome always comes from the action result itself.
                                        // The step's text and expected result are added only when
                                        // a step matched.
                                        stepAttribute.Add(new Tuple<string,string>("Outcome", actionResult.Outcome));
                                        if (stepResult != null)
                                        {
                                            stepAttribute.Add(new Tuple<string, string>("System.State", stepResult.Id.ToString()));
                                            stepAttribute.Add(new Tuple<string, string>("Action", stepResult.Action));
                                            stepAttribute.Add(new Tuple<string, string>("Expected Result", stepResult.ExpectedResult));
                                        }
                                        stepModel.customFields = stepAttribute;
                                        stepModel.linkType = "vLink";
                                        stepModel.linkRefName = "VirtualLink";
                                        // Links are created lazily, so a result with no action
                                        // results keeps a null links collection.
                                        if (childModel.links == null)
                                        {
                                            childModel.links = new HorizontalMatrixDataSource();
                                        }
                                        childModel.links.Add(stepModel);
                                    }
                                }
                            }
                        }
                        // Likewise, a run with no results keeps null links.
                        if (model.links == null)
                        {
                            model.links = new HorizontalMatrixDataSource();
                        }
                        model.links.Add(childModel);
                    }
                    // A run is added only after all its children are built. If an exception is
                    // thrown while a run is being built, that run is dropped and the runs added
                    // before it are returned.
                    internalDataSource.Add(model);

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return internalDataSource;
        }

        /// <summary>
        /// Adds test results to a tree supplied by the caller, whose top level holds plans, then
        /// suites, then test cases. Each result is attached under the test case node whose plan,
        /// suite and case ids all match. The result node carries its first linked bug and its step
        /// outcomes as children. A matching suite also gets one Test Run node for each run it has
        /// results from. The tree is changed in place and the same instance is returned, even after
        /// a failure.
        /// </summary>
        HorizontalMatrixDataSource GetTestRunAndUpdateModel(HorizontalMatrixDataSource dataSource, List<HorizontalMatrixCustomField> fields)
        {
            try
            {
                // Only the fourth field's WiType decides whether anything happens. With three or
                // fewer fields the input comes back unchanged.
                if (fields.Count > 3)
                {
                    HorizontalMatrixWIModel model = new HorizontalMatrixWIModel();
                    if (fields[3].WiType == "Test Results")
                    {
                        List<TestRun> testRuns = this.WIProject.GetAllTestRunsOfProject();
                        List<TestCaseResult> testCaseResults = new List<TestCaseResult>();
                        foreach (var testRun in testRuns)
                        {
                            // Three requests per run at different detail levels. The Point list is
                            // kept and receives bugs and iterations from the other two.
                            var testCaseResultsAssociatedbugs = this.WIProject.GetTestResultsByRunId(testRun.Id, ResultDetails.WorkItems);
                            var testCaseResultsDefault = this.WIProject.GetTestResultsByRunId(testRun.Id, ResultDetails.Point);
                            var testCaseResultsIteration = this.WIProject.GetTestResultsByRunId(testRun.Id, ResultDetails.Iterations);
                            // Results are paired by position, bounded by the WorkItems list's
                            // count, so all three lists must hold the same results in the same
                            // order. Bugs are copied only when the list is non-empty.
                            for (int loop = 0; loop < testCaseResultsAssociatedbugs.Count; loop++)
                            {
                                if (testCaseResultsAssociatedbugs[loop].AssociatedBugs != null && testCaseResultsAssociatedbugs[loop].AssociatedBugs.Count > 0)
                                {
                                    testCaseResultsDefault[loop].AssociatedBugs = testCaseResultsAssociatedbugs[loop].AssociatedBugs;
                                }
                                if (testCaseResultsIteration[loop].IterationDetails != null)
                                {
                                    testCaseResultsDefault[loop].IterationDetails = testCaseResultsIteration[loop].IterationDetails;
                                }
                            }
                            testCaseResults.AddRange(testCaseResultsDefault);
                        }

                        foreach (var testCaseResult in testCaseResults)
                        {
                            // The plan, suite and case references hold ids as strings. A null id
                            // string converts to 0.
                            int planId = Convert.ToInt32(testCaseResult.TestPlan.Id);
                            int suiteId = Convert.ToInt32(testCaseResult.TestSuite.Id);
                            int caseId = Convert.ToInt32(testCaseResult.TestCase.Id);
                            // Once a result is attached, this flag breaks out of the suite loop
                            // and then the plan loop. Each result therefore lands under at most
                            // one test case node.
                            bool dataUpdated = false;
                            foreach (var plan in dataSource)
                            {
                                // Plan nodes with an empty links collection are skipped. A null
                                // links collection on a matching plan, suite or test case throws
                                // and ends the whole update at the catch.
                                if (plan.id == planId && plan.links.Count > 0)
                                {
                                    foreach (var suite in plan.links)
                                    {
                                        if (suite.id == suiteId && suite.links.Count > 0)
                                        {
                                            foreach (var testCase in suite.links)
                                            {
                                                if (testCase.id == caseId)
                                                {
                                                    // Each match gets a new node. The one created before
                                                    // the loop is never attached.
                                                    model = new HorizontalMatrixWIModel();
                                                    model.id = testCaseResult.Id;
                                                    model.wiType = fields[3].WiType;
                                                    model.state = testCaseResult.State;
                                                    string testRunBy = string.Empty;
                                                    TfsUserInfo testRunTfsUser;
                                                    if (testCaseResult.RunBy != null && this.WIProject.GetTfsUserByWIFieldProperty(testCaseResult.RunBy, out testRunTfsUser))
                                                    {
                                                        testRunBy = testRunTfsUser.DisplayName;
                                                    }

                                                    string lastUpdatedBy = string.Empty;
                                                    TfsUserInfo lastUpdatedTfsUser;
                                                    if (testCaseResult.LastUpdatedBy != null && this.WIProject.GetTfsUserByWIFieldProperty(testCaseResult.LastUpdatedBy, out lastUpdatedTfsUser))
                                                    {
                                                        lastUpdatedBy = lastUpdatedTfsUser.DisplayName;
                                                    }

                                                    string owner = string.Empty;
                                                    TfsUserInfo ownerTfsUser;
                                                    if (testCaseResult.Owner != null && this.WIProject.GetTfsUserByWIFieldProperty(testCaseResult.Owner, out ownerTfsUser))
                                                    {
                                                        owner = ownerTfsUser.DisplayName;
                                                    }

                                                    List<Tuple<string, string>> attributes = new List<Tuple<string, string>>();
                                                    attributes.Add(new Tuple<string, string>("System.Id", testCaseResult.Id.ToString()));
                                                    // The title field is left blank, and the node has no
                                                    // title property either.
                                                    attributes.Add(new Tuple<string, string>("System.Title", ""));
                                                    attributes.Add(new Tuple<string, string>("System.State", testCaseResult.State));
                                                    attributes.Add(new Tuple<string, string>("Config Name", testCaseResult.Configuration.Name));
                                                    attributes.Add(new Tuple<string, string>("Outcome", testCaseResult.Outcome));
                                                    attributes.Add(new Tuple<string, string>("Owner", owner));
                                                    attributes.Add(new Tuple<string, string>("Duration", testCaseResult.DurationInMs.ToString()));
                                                    attributes.Add(new Tuple<string, string>("Run By", testRunBy));
                                                    attributes.Add(new Tuple<string, string>("Last Updated By", lastUpdatedBy));
                                                    attributes.Add(new Tuple<string, string>("Last Updated Date", testCaseResult.LastUpdatedDate.ToString()));
                                                    attributes.Add(new Tuple<string, string>("Priority", testCaseResult.Priority.ToString()));
                                                    model.customFields = attributes;
                                                    model.linkType = "vLink";
                                                    model.linkRefName = "VirtualLink";
                                                    // Only the first linked bug becomes a child node,
                                                    // and any others are ignored. Its state field is
                                                    // blank because the result only holds the bug's id
                                                    // and name.
                                                    if (testCaseResult.AssociatedBugs != null && testCaseResult.AssociatedBugs.Count > 0)
                                                    {
                                                        HorizontalMatrixWIModel bugModel = new HorizontalMatrixWIModel();
                                                        bugModel.id = Convert.ToInt32(testCaseResult.AssociatedBugs[0].Id);
                                                        bugModel.title = testCaseResult.AssociatedBugs[0].Name;
                                                        bugModel.wiType = "Bug";
                                                        List<Tuple<string, string>> bugAttribute = new List<Tuple<string, string>>();
                                                        bugAttribute.Add(new Tuple<string, string>("System.Id", bugModel.id.ToString()));
                                                        bugAttribute.Add(new Tuple<string, string>("System.Title", bugModel.title));
                                                        bugAttribute.Add(new Tuple<string, string>("System.State", ""));
                                                        bugModel.customFields = bugAttribute;
                                                        bugModel.linkType = "vLink";
                                                        bugModel.linkRefName = "VirtualLink";
                                                        if (model.links == null)
                                                        {
                                                            model.links = new HorizontalMatrixDataSource();
                                                        }
                                                        model.links.Add(bugModel);
                                                    }
                                                    if (testCaseResult.IterationDetails != null && testCaseResult.IterationDetails.Count > 0)
                                                    {
                                                        foreach (var iteration in testCaseResult.IterationDetails)
                                                        {
                                                            if (iteration.ActionResults != null)
                                                            {
                                                                // Same per-iteration reload of the test case and
                                                                // step matching as in GetTestRun. Here
                                                                // stepResult is only used after null checks, but a
                                                                // null Steps list still throws.
                                                                var testCaseData = GetTestStep(Convert.ToInt32(testCaseResult.TestCase.Id), false);
                                                                foreach (var actionResult in iteration.ActionResults)
                                                                {
                                                                    var stepResult = testCaseData.Steps.Find(x => string.Equals(actionResult.ActionPath, x.Id.ToString("x8"), StringComparison.OrdinalIgnoreCase));
                                                                    HorizontalMatrixWIModel stepModel = new HorizontalMatrixWIModel();
                                                                    // Unlike GetTestRun, the step node here takes its id
                                                                    // from the action result's iteration id and its
                                                                    // title from the raw action path. For example, a
                                                                    // path "00000002" matches the step whose id is 2,
                                                                    // because 2 formatted as x8 gives "00000002".
                                                                    stepModel.id = Convert.ToInt32(actionResult.IterationId);
                                                                    stepModel.title = actionResult.ActionPath;
                                                                    stepModel.wiType = "Test Step";
                                                                    if (stepResult != null)
                                                                        stepModel.state = stepResult.Id.ToString();
                                                                    List<Tuple<string, string>> stepAttribute = new List<Tuple<string, string>>();
                                                                    stepAttribute.Add(new Tuple<string, string>("System.Id", stepModel.id.ToString()));
                                                                    stepAttribute.Add(new Tuple<string, string>("System.Title", stepModel.title));
                                                                    stepAttribute.Add(new Tuple<string, string>("Outcome", actionResult.Outcome));
                                                                    if (stepResult != null)
                                                                    {
                                                                        stepAttribute.Add(new Tuple<string, string>("System.State", stepResult.Id.ToString()));
                                                                        stepAttribute.Add(new Tuple<string, string>("Action", stepResult.Action));
                                                                        stepAttribute.Add(new Tuple<string, string>("Expected Result", stepResult.ExpectedResult));
                                                                    }
                                                                    stepModel.customFields = stepAttribute;
                                                                    stepModel.linkType = "vLink";
                                                                    stepModel.linkRefName = "VirtualLink";
                                                                    if (model.links == null)
                                                                    {
                                                                        model.links = new HorizontalMatrixDataSource();
                                                                    }
                                                                    model.links.Add(stepModel);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // The test case node must already have a links
                                                    // collection. The break below stops the scan of
                                                    // further test cases.
                                                    testCase.links.Add(model);
                                                    dataUpdated = true;
                                                    break;
                                                }

                                            }
                                            // Runs for every matching suite, even when no test
                                            // case in it matched, so a suite can gain a Test Run
                                            // node for a result that was not attached anywhere.
                                            int runId = Convert.ToInt32(testCaseResult.TestRun.Id);
                                            // The lookup by type and id keeps one Test Run node
                                            // per run in each suite, however many of its results
                                            // fall in that suite.
                                            var testRun = suite.links.Find(x => x.wiType == "Test Run" && x.id == runId);
                                            if (testRun == null)
                                            {
                                                testRun = new HorizontalMatrixWIModel();
                                                // The run comes from the list fetched above, so a
                                                // result's run id is expected to be among the
                                                // project's runs.
                                                TestRun wiTestrun = testRuns.Find(x => x.Id == runId);

                                                testRun.id = wiTestrun.Id;
                                                testRun.wiType = "Test Run";
                                                testRun.state = wiTestrun.State;
                                                testRun.title = wiTestrun.Name;

                                                string runBy = string.Empty;
                                                TfsUserInfo tfsUser;
                                                // The Owner field of this run node takes the owner
                                                // of the first result that creates the node, whereas
                                                // GetTestRun uses the run's own owner.
                                                if (testCaseResult.Owner != null && this.WIProject.GetTfsUserByWIFieldProperty(testCaseResult.Owner, out tfsUser))
                                                {
                                                    runBy = tfsUser.DisplayName;
                                                }

                                                List<Tuple<string, string>> attributes = new List<Tuple<string, string>>();
                                                attributes.Add(new Tuple<string, string>("System.Id", wiTestrun.Id.ToString()));
                                                attributes.Add(new Tuple<string, string>("System.Title", wiTestrun.Name));
                                                attributes.Add(new Tuple<string, string>("System.State", wiTestrun.State));
                                                attributes.Add(new Tuple<string, string>("Completed Date", wiTestrun.CompletedDate.ToString()));
                                                attributes.Add(new Tuple<string, string>("Unanalyzed Test", wiTestrun.UnanalyzedTests.ToString()));
                                                attributes.Add(new Tuple<string, string>("Total Test", wiTestrun.TotalTests.ToString()));
                                                attributes.Add(new Tuple<string, string>("Not Applicable Test", wiTestrun.NotApplicableTests.ToString()));
                                                attributes.Add(new Tuple<string, string>("Pass Test", wiTestrun.PassedTests.ToString()));
                                                attributes.Add(new Tuple<string, string>("Is Automated", wiTestrun.IsAutomated.ToString()));
                                                attributes.Add(new Tuple<string, string>("Start Date", wiTestrun.StartedDate.ToString()));
                                                attributes.Add(new Tuple<string, string>("Owner", runBy));
                                                attributes.Add(new Tuple<string, string>("System.State", wiTestrun.State));
                                                testRun.customFields = attributes;
                                                testRun.linkType = "vLink";
                                                testRun.linkRefName = "VirtualLink";
                                                // The run node is stored next to the test case nodes
                                                // in the suite's links, not under a test case.
                                                suite.links.Add(testRun);

                                            }
                                            // Leaves the suite loop after an attachment, and the
                                            // check below leaves the plan loop, before moving on
                                            // to the next result.
                                            if (dataUpdated)
                                                break;
                                        }
                                    }
                                    if (dataUpdated)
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
            // Changes made before a failure stay in dataSource, since nodes are added to it
            // directly as they are built.
            return dataSource;
        }
    }
}
