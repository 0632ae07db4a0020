/*
 * Holds the string names used across the TFS integration: virtual work item types, field labels,
 * field reference names, outcome and state spellings, and a WIQL clause template.
 * GetVirtualWorkItemFetcher picks a fetcher class from the definition's VType and passes the same
 * definition, project and child definitions to its constructor. GetAreaIterationPath fills in a
 * query's project placeholder. When the definition has an area path, it also appends and fills in
 * an area and iteration filter.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Integration.TFS.TFS2017.Implementation;
using System;
using System.Collections.Generic;

namespace Integration.TFS.TFS2017.Classes
{
    static class VirtualWorkItemFactory
    {
        /// <summary>
        /// Virtual type names as they appear in VirtualWorkItem.VType; VBugFetcher compares against
        /// the same text written as literals, so changing a value here does not change those
        /// checks.
        /// </summary>
        public const string ConstTestPlan = "Test Plan";
        public const string ConstTestSuite = "Test Suite";
        public const string ConstTestCase = "Test Case";
        public const string ConstTestRun = "Test Run";
        public const string ConstTestResults = "Test Results";
        public const string ConstTestStepRun = "Test Step Run";
        public const string ConstTestBug = "Bug";
        public const string ConstTestIssue = "Issue";
        public const string ConstTestRequirement = "Requirement";
        public const string ConstTestPoint = "Test Point";
        public const string ConstUserStory = "User Story";
        public const string ConstProductBacklogItem = "Product Backlog Item";
        public const string ConstRequirementCategory = "Requirement Category";
        public const string ConstTestCaseResult = "Test Case Result";
        public const string ConstStateOpen = "Open";
        /// <summary>
        /// Standard TFS work item field reference names, in dotted form, unlike the spaced labels
        /// around them.
        /// </summary>
        public const string ConstSystemId = "System.Id";
        public const string ConstSystemTitle = "System.Title";
        public const string ConstSystemState = "System.State";
        /// <summary>
        /// Labels written with spaces, as opposed to the dotted reference names.
        /// </summary>
        public const string ConstCompletedDate = "Completed Date";
        public const string ConstUnanalyzedTest = "Unanalyzed Test";
        public const string ConstTotalTest = "Total Test";
        public const string ConstNotApplicableTest = "Not Applicable Test";
        public const string ConstPassTest = "Pass Test";
        public const string ConstIsAutomated = "Is Automated";
        public const string ConstStartDate = "Start Date";
        public const string ConstOwner = "Owner";
        public const string ConstOutcome = "Outcome";
        public const string ConstAction = "Action";
        public const string ConstExpectedResult = "Expected Result";
        public const string ConstConfigName = "Config Name";
        public const string ConstDuration = "Duration";
        public const string ConstRunBy = "Run By";
        public const string ConstLastUpdatedBy = "Last Updated By";
        public const string ConstPriority = "Priority";
        public const string ConstPlanId = "Plan Id";
        public const string ConstSuiteId = "Suite Id";
        public const string ConstTestCaseId = "Test Case Id";
        public const string ConstTestPointId = "Test Point Id";
        public const string ConstLastUpdatedDate = "Last Updated Date";
        public const string ConstSystemWorkItemType = "System.WorkItemType";
        public const string ConstComment = "Comment";
        public const string ConstFailureType = "Failure Type";
        public const string ConstResolution = "Resolution";
        public const string ConstCreatedDate = "Created Date";
        public const string ConstIncompleteTests = "Incomplete Tests";
        public const string ConstDetailComments = "Detail Comments";
        public const string ConstResultAttachment = "Result Attachment";
        public const string ConstAssignedTo = "Assigned To";
        public const string ConstTester = "Tester";
        public const string ConstIsActive = "Is Active";
        public const string ConstAttachment = "Attachment";
        public const string ConstFailedTests = "Failed Tests";
        public const string ConstBlockedTests = "Blocked Tests";
        public const string ConstUnspecifiedTests = "Unspecified Tests";
        public const string ConstTotalTestSteps = "Total Test steps";
        public const string ConstParameters = "Test Parameters";
        public const string ConstDetails = "Details";
        public const string ConstId = "Id";
        public const string ConstIterationId = "Iteration";
        public const string ConstRequirementTestSuite = "RequirementTestSuite";
        public const string ConstBuildNumber = "Build Number";
        /// <summary>
        /// Outcome and state words in two spellings, one run together and one with spaces.
        /// </summary>
        public const string ConstNotStarted = "NotStarted";
        public const string ConstInProgress = "InProgress";
        public const string ConstNeedsInvestigation = "NeedsInvestigation";
        public const string ConstNot_Started = "Not Started";
        public const string ConstIn_Progress = "In Progress";
        public const string ConstNeeds_Investigation = "Needs Investigation";
        /// <summary>
        /// Reference names of the path fields that CONSTAREAITERATIONCLAUSE filters on.
        /// </summary>
        public const string CONSTSYSTEMITERATIONPATH = "System.IterationPath";
        public const string CONSTSYSTEMAREAPATH = "System.AreaPath";
        /// <summary>
        /// Template that GetAreaIterationPath appends; every placeholder is replaced by plain text,
        /// and the leading AND needs the query to already end in a WHERE condition it can join.
        /// </summary>
        public const string CONSTAREAITERATIONCLAUSE = " AND [System.AreaPath] @areaOperator '@area' AND [System.IterationPath] @iterationOperator '@iteration'";
        public const string CONSTAREAOPERATORVARIABLE = "@areaOperator";
        public const string CONSTAREAPATHVARIABLE = "@area";
        public const string CONSTITERATIONOPERATORVARIABLE = "@iterationOperator";
        public const string CONSTITERATIONVARIABLE = "@iteration";
        public const string CONSTLastStepExpectedResult = "Last Step Expected Result";
        /// <summary>
        /// Reference name of the test case steps field.
        /// </summary>
        public const string CONST_VSTS_TCM_STEPS = "Microsoft.VSTS.TCM.Steps";
        public const string ConstResolved_By = "Resolved By";
        public const string ConstResolved_Date = "Resolved Date";
        public const string ConstLastStepRunComment = "Last Step Run Comment";
        /// <summary>
        /// Reference names of the resolved date and resolved by fields.
        /// </summary>
        public const string ConstResolvedDateReferenceName = "Microsoft.VSTS.Common.ResolvedDate";
        public const string ConstResolvedByReferenceName = "Microsoft.VSTS.Common.ResolvedBy";
        /// <summary>
        /// Outcome names in both lower-case and capitalized forms.
        /// </summary>
        public const string ConstFailedLower = "failed";
        public const string ConstBlockedLower = "blocked";
        public const string ConstUnspecified = "unspecified";
        public const string ConstPassedLower = "passed";
        public const string ConstPassed = "Passed";
        public const string ConstActive = "Active";
        public const string ConstNotApplicableLower = "notapplicable";
        public const string ConstNotApplicable = "Not Applicable";
        public const string ConstFailed = "Failed";
        public const string ConstBlocked = "Blocked";
        public const string ConstStepID = "Step ID";

        /// <summary>
        /// Maps the definition's VType to a fetcher: Bug and Issue share VBugFetcher, and
        /// Requirement and UserStory share VRequirementFetcher. Any other VType, or a constructor
        /// that throws (the error is logged), leaves the result null, so callers must check for
        /// null.
        /// </summary>
        public static IVirtualWorkItemFetcher GetVirtualWorkItemFetcher(VirtualWorkItemDefinition definition, WIProject wiProject,
            List<VirtualWorkItemDefinition> children)
        {
            IVirtualWorkItemFetcher fetcher = null;
            try
            {
                // A null definition throws here, is logged, and also gives null.
                switch (definition.VType)
                {
                    case VType.TestPlan:
                        fetcher = new VTestPlanFetcher(definition, wiProject, children);
                        break;
                    case VType.TestSuite:
                        fetcher = new VTestSuiteFetcher(definition, wiProject, children);
                        break;
                    case VType.TestCase:
                        fetcher = new VTestCaseFetcher(definition, wiProject, children);
                        break;
                    case VType.TestRun:
                        fetcher = new VTestRunFetcher(definition, wiProject, children);
                        break;
                    case VType.TestResults:
                        fetcher = new VTestResultsFetcher(definition, wiProject, children);
                        break;
                    case VType.TestStepRun:
                        fetcher = new VTestStepRunFetcher(definition, wiProject, children);
                        break;
                    case VType.TestPoints:
                        fetcher = new VTestPointFetcher(definition, wiProject, children);
                        break;
                    case VType.Bug:
                    case VType.Issue:
                        fetcher = new VBugFetcher(definition, wiProject, children);
                        break;
                    case VType.Requirement:
                    case VType.UserStory:
                        fetcher = new VRequirementFetcher(definition, wiProject, children);
                        break;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return fetcher;
        }

        public static string GetAreaIterationPath(String queryString, String projName, VirtualWorkItemDefinition definition)
        {
            queryString = queryString.Replace("@project", projName);
            if (definition.AreaPath != null)
            {
                // Appended after the @project step, so that step does not touch the clause's own
                // placeholders.
                queryString += CONSTAREAITERATIONCLAUSE;
                // The order matters: @areaOperator must be replaced before @area, because @area is
                // a prefix of it and would break the operator placeholder; the same holds for
                // @iterationOperator and @iteration.
                queryString = queryString.Replace(CONSTAREAOPERATORVARIABLE, definition.AreaOperator);
                // Single quotes are doubled for the WIQL string literal; for example, AreaOperator
                // UNDER and AreaPath Team's Area give [System.AreaPath] UNDER 'Team''s Area'.
                queryString = queryString.Replace(CONSTAREAPATHVARIABLE, definition.AreaPath.Replace("'", "''"));
                queryString = queryString.Replace(CONSTITERATIONOPERATORVARIABLE, definition.IterationOperator);
                // A null IterationPath passes null to Replace, which removes the placeholder and
                // leaves an empty '' literal.
                queryString = queryString.Replace(CONSTITERATIONVARIABLE, definition.IterationPath?.Replace("'", "''"));
            }
            return queryString;
        }

    }
}
