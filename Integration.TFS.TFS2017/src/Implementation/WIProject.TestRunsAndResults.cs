/*
 * Serves test-management and test-case reads for one project: runs, results, attachments,
 * configurations and detailed test case steps. Each read method builds a fresh query runner from
 * the project's store collection, the project name, this instance and the collection credentials,
 * then returns whatever that runner gives back. Run, result, attachment and configuration reads go
 * through QueryRunnerForTestManagementProject. Step reads go through QueryRunnerForTraceability.
 * HasTestRun works without a runner and recursively searches a virtual work item definition tree,
 * while UpdateWiFields forwards to a task-pool routine.
 */
using System;
using System.Collections.Generic;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Integration.TFS.TFS2017.Implementation
{
    partial class WIProject : IWIProject
    {
        /// <summary>
        /// The optional automated flag, including its null default, is passed unchanged to the
        /// test-management runner, which decides how it affects the returned runs.
        /// </summary>
        public List<TestRun> GetAllTestRunsOfProject(bool? automated = null)
        {
            List<TestRun> testRuns = null;

            // A new runner is constructed on every call, so no runner state carries over between
            // this and any other read method here.
            QueryRunnerForTestManagementProject teamProjectTMService = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            testRuns = teamProjectTMService.GetAllTestRunsOfProject(automated);
            return testRuns;
        }

        public IDictionary<int, List<TestAttachment>> GetTestRunAttachments(List<int> runIds)
        {
            IDictionary<int, List<TestAttachment>> runAttachments = null;

            QueryRunnerForTestManagementProject teamProjectTMService = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            runAttachments = teamProjectTMService.GetTestRunAttachments(runIds);
            return runAttachments;

        }

        /// <summary>
        /// Each input pair of ids is handed to the runner as given, and the caller gets the
        /// runner's list of triples that attach an attachment list to those two ids.
        /// </summary>
        public List<Tuple<int, int, List<TestAttachment>>> GetTestResultAttachments(List<Tuple<int, int>> runResultIds)
        {
            List<Tuple<int, int, List<TestAttachment>>> runAttachments = null;

            QueryRunnerForTestManagementProject teamProjectTMService = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            runAttachments = teamProjectTMService.GetTestResultAttachments(runResultIds);
            return runAttachments;

        }

        public List<TestConfigModel> GetTestConfigurationModels()
        {
           List<TestConfigModel> configurations = null;

            QueryRunnerForTestManagementProject teamProjectTMService = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            configurations = teamProjectTMService.GetTestConfiguration();
            return configurations;
        }

        /// <summary>
        /// Steps are read through the traceability runner, not the test-management one, and
        /// fetchSubSharedSteps is forwarded as given.
        /// </summary>
        public TestCaseDetailedInfo GetTestStep(int testcaseId, bool fetchSubSharedSteps)
        {
            TestCaseDetailedInfo output = null;

            QueryRunnerForTraceability teamProjectWitService = new QueryRunnerForTraceability(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            output = teamProjectWitService.GetTestStep(testcaseId, fetchSubSharedSteps);
            return output;
        }

        /// <summary>
        /// Works like the overload above but also passes revisionID, so the runner reads that
        /// revision of the test case.
        /// </summary>
        public TestCaseDetailedInfo GetTestStep(int testcaseId, int revisionID, bool fetchSubSharedSteps)
        {
            TestCaseDetailedInfo output = null;

            QueryRunnerForTraceability teamProjectWitService = new QueryRunnerForTraceability(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            output = teamProjectWitService.GetTestStep(testcaseId, revisionID, fetchSubSharedSteps);
            return output;
        }

        public TestCaseDetailedCollection GetTestSteps(List<int> testcaseIds, bool fetchSubSharedSteps, bool fetchParameterValues, List<int> revIds)
        {
            TestCaseDetailedCollection output = null;

            // The start and end log calls surround only the runner construction; the step query
            // itself runs after LogEnd.
            DebugLogger.LogStart(nameof(WIProject), nameof(GetTestSteps));
            QueryRunnerForTraceability teamProjectWitService = new QueryRunnerForTraceability(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            DebugLogger.LogEnd(nameof(WIProject), nameof(GetTestSteps));

            output = teamProjectWitService.GetTestSteps(testcaseIds, fetchSubSharedSteps, revIds);
            return output;
        }
        /// <summary>
        /// This overload takes steps as an xml string instead of ids, passes it to
        /// GetTestStepsWebAPI and returns a single detailed info rather than a collection.
        /// </summary>
        public TestCaseDetailedInfo GetTestSteps(string xml, bool fetchSubSharedSteps, bool fetchParameterValues)
        {
            TestCaseDetailedInfo output = null;

            DebugLogger.LogStart(nameof(WIProject), nameof(GetTestSteps));
            QueryRunnerForTraceability teamProjectWitService = new QueryRunnerForTraceability(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            DebugLogger.LogEnd(nameof(WIProject), nameof(GetTestSteps));

            output = teamProjectWitService.GetTestStepsWebAPI(xml, fetchSubSharedSteps);
            return output;
        }

        public List<TestCaseResult> GetTestResultsByRunId(int runId, ResultDetails details)
        {
            List<TestCaseResult> output = null;

            QueryRunnerForTestManagementProject teamProjectTMService = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            output = teamProjectTMService.GetTestResultsByRunId(runId, details);
            return output;
        }

        /// <summary>
        /// The runner answers for the whole id list in one call, and the combined results come back
        /// as one flat list.
        /// </summary>
        public List<TestCaseResult> GetTestResultsByRunIds(List<int> runIds, ResultDetails details)
        {
            List<TestCaseResult> output = null;
            QueryRunnerForTestManagementProject teamProjectTMService = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            output = teamProjectTMService.GetTestResultsByRunIds(runIds, details);
            return output;

        }

        /// <summary>
        /// Results are addressed by the pair of run id and result id, and details is forwarded
        /// unchanged.
        /// </summary>
        public TestCaseResult GetTestResultByResultId(int runId, int resultId, ResultDetails details)
        {
            TestCaseResult output = null;
            QueryRunnerForTestManagementProject teamProjectTMService = new QueryRunnerForTestManagementProject(_project.Store.TeamProjectCollection, _project.Name, this, _teamProjectCollection.Credentials);
            output = teamProjectTMService.GetTestResultsByResultId(runId, resultId, details);
            return output;
        }

        /// <summary>
        /// Depth-first search that returns true as soon as any node in the tree, the root included,
        /// has VType TestRun.
        /// </summary>
        public bool HasTestRun(VirtualWorkItemDefinition virtualWorkItemDefinition)
        {
            // Every child is passed back through this same check, so a null entry anywhere in
            // Children also raises this exception.
            if (virtualWorkItemDefinition == null)
                throw new ArgumentNullException(nameof(virtualWorkItemDefinition));

            if(virtualWorkItemDefinition.VType == VType.TestRun)
                return true;

            // Children must be non-null for the foreach to run. For example, a root whose child
            // has a child of type TestRun returns true after two recursive calls, and the
            // remaining siblings are skipped.
            foreach(var item in virtualWorkItemDefinition.Children)
            {
                if (HasTestRun(item))
                    return true;
            }

            return false;

        }

        /// <summary>
        /// isRefresh is passed straight through, and this method returns as soon as that call
        /// returns.
        /// </summary>
        public void UpdateWiFields(bool isRefresh)
        {
            RunWorkitemFieldInstanceRESTApiInTaskPool(isRefresh);
        }
    }
}
