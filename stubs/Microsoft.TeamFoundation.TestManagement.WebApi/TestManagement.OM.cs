// Stands in for more of Microsoft.TeamFoundation.TestManagement.WebApi, the part the TFS 2017 client (010) calls:
// test runs, their results and attachments, result queries and the suites and cases of a plan, on the
// AzureDevOpsStandIn store. TestHttpClientBase is the base the REST test client derives from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AzureDevOpsStandIn;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;

namespace Microsoft.TeamFoundation.TestManagement.WebApi
{
    [Flags] public enum ResultDetails { None = 0, Iterations = 1, WorkItems = 2, SubResults = 4, Point = 8 }
    public class TestRun
    {
        public int Id { get; set; } public string Name { get; set; } public string Url { get; set; } public string State { get; set; } public IdentityRef Owner { get; set; }
        public DateTime StartedDate { get; set; } public DateTime CompletedDate { get; set; } public ShallowReference Plan { get; set; } public ShallowReference Project { get; set; }
        public int TotalTests { get; set; } public int PassedTests { get; set; } public int UnanalyzedTests { get; set; } public int NotApplicableTests { get; set; } public int IncompleteTests { get; set; }
        public bool IsAutomated { get; set; } public string BuildNumber { get; set; } public string Iteration { get; set; }
    }
    public class TestAttachment { public int Id { get; set; } public string FileName { get; set; } public string Url { get; set; } public string AttachmentType { get; set; } public string Comment { get; set; } public DateTime CreatedDate { get; set; } public long Size { get; set; } }
    public class TestResultParameterModel { public string ActionPath { get; set; } public string StepIdentifier { get; set; } public string ParameterName { get; set; } public string Value { get; set; } public int IterationId { get; set; } public string Url { get; set; } }
    public class TestResultsContext { public string ContextType { get; set; } }
    public class ResultsFilter
    {
        public string AutomatedTestName { get; set; } public int TestCaseId { get; set; } public List<int> TestPointIds { get; set; } public int TestPlanId { get; set; }
        public TestResultsContext TestResultsContext { get; set; } public int ResultsCount { get; set; } public DateTime MaxCompleteDate { get; set; }
    }
    public class TestResultsQuery { public List<string> Fields { get; set; } public ResultsFilter ResultsFilter { get; set; } public List<TestCaseResult> Results { get; set; } }
    public class PointAssignment { public ShallowReference Configuration { get; set; } public IdentityRef Tester { get; set; } }
    public class SuiteTestCase { public WorkItemReference Workitem { get; set; } public List<PointAssignment> PointAssignments { get; set; } }

    public partial class TestCaseResult
    {
        public IdentityRef LastUpdatedBy { get; set; } public DateTime LastUpdatedDate { get; set; } public DateTime CreatedDate { get; set; }
        public int Priority { get; set; } public double DurationInMs { get; set; } public string ResolutionState { get; set; } public string FailureType { get; set; }
    }
    public partial class TestIterationDetailsModel
    {
        public DateTime StartedDate { get; set; } public double DurationInMs { get; set; } public string Comment { get; set; }
        public List<TestCaseResultAttachmentModel> Attachments { get; set; } public List<TestResultParameterModel> Parameters { get; set; }
    }
    public class TestCaseResultAttachmentModel { public int Id { get; set; } public string Name { get; set; } public int IterationId { get; set; } public string ActionPath { get; set; } public long Size { get; set; } public string Url { get; set; } }
    public partial class TestActionResultModel { public string StepIdentifier { get; set; } public DateTime StartedDate { get; set; } public DateTime CompletedDate { get; set; } }
    public partial class TestPoint { public IdentityRef LastUpdatedBy { get; set; } }

    public partial class TestManagementHttpClient
    {
        public Task<List<TestPoint>> GetPointsAsync(string project, int planId, int suiteId, string witFields, string configurationId, string testCaseId, string testPointIds, bool? includePointDetails, int? skip, int? top, object userState, System.Threading.CancellationToken cancellationToken) =>
            GetPointsAsync(project, planId, suiteId, witFields, configurationId, testCaseId, testPointIds, includePointDetails, skip, top, userState);
    }

    /// <summary>The calls of the test REST API; the test management client derives from it.</summary>
    public abstract class TestHttpClientBase : VssHttpClientBase
    {
        protected TestHttpClientBase(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }

        static string Url(string path) => HostStore.BaseUrl + "_apis/test/" + path;
        /// <summary>
        /// The details argument is ignored in this stub. Every run comes back with the same fields
        /// and test counts, whether or not the caller asked for run details. The real service
        /// returns fewer fields when details are not requested.
        /// </summary>
        TestRun ToRun(TestRunRecord r, bool details)
        {
            var results = Store.TestResults.Where(x => x.RunId == r.Id).ToList(); var plan = Store.TestPlans.FirstOrDefault(p => p.Id == r.PlanId); var proj = Store.FindProject(r.Project);
            return new TestRun
            {
                Id = r.Id, Name = r.Name, Url = Url("Runs/" + r.Id), State = r.State, Owner = new IdentityRef(Store.FindUser(r.Owner)), StartedDate = r.StartedDate, CompletedDate = r.CompletedDate,
                Plan = new ShallowReference(r.PlanId, plan?.Name, Url("Plans/" + r.PlanId)), Project = new ShallowReference(proj?.Id, proj?.Name, null), BuildNumber = r.BuildNumber, Iteration = plan?.Iteration,
                TotalTests = results.Count, PassedTests = results.Count(x => x.Outcome == "Passed"), NotApplicableTests = results.Count(x => x.Outcome == "NotApplicable"),
                UnanalyzedTests = results.Count(x => x.Outcome == "Failed" || x.Outcome == "Blocked"), IncompleteTests = results.Count(x => string.IsNullOrEmpty(x.Outcome))
            };
        }
        TestManagementHttpClient Client => new TestManagementHttpClient(BaseAddress, Credentials);
        IEnumerable<TestRunRecord> Runs(object project) { var p = Project(project); return Store.TestRuns.Where(r => r.Project == p.Name); }
        TestRunRecord Run(object project, int runId) => Runs(project).FirstOrDefault(r => r.Id == runId) ?? throw new VssServiceException("TF200003: Test run " + runId + " does not exist.");
        /// <summary>Attachments of a run or result: the store's attachments whose file name starts with "run{id}-" or "result{id}-".</summary>
        List<TestAttachment> Attachments(string owner) => Store.Attachments.Where(a => a.FileName.StartsWith(owner + "-")).Select(a => new TestAttachment
        { Id = Store.Attachments.IndexOf(a) + 1, FileName = a.FileName.Substring(owner.Length + 1), Url = HostStore.AttachmentUrl(a.Id), AttachmentType = "GeneralAttachment", CreatedDate = a.Created, Size = a.Length }).ToList();

        /// <summary>
        /// This stub ignores buildUri, owner and tmiRunId. Passing automated as true gives an empty
        /// list. The real service instead filters on those arguments and returns the automated
        /// runs.
        /// </summary>
        public Task<List<TestRun>> GetTestRunsAsync(string project, string buildUri = null, string owner = null, string tmiRunId = null, int? planId = null, bool? includeRunDetails = null, bool? automated = null, int? skip = null, int? top = null, object userState = null) =>
            Call(_ => Runs(project).Where(r => (planId == null || r.PlanId == planId) && automated != true).Skip(skip ?? 0).Take(top ?? int.MaxValue).Select(r => ToRun(r, includeRunDetails == true)).ToList());
        /// <summary>Runs matching the query's WHERE clause (the store's test query filter).</summary>
        /// <summary>The runs of the project last updated between the two dates.</summary>
        public Task<List<TestRun>> QueryTestRunsAsync2(string project, DateTime minLastUpdatedDate, DateTime maxLastUpdatedDate, string state = null, List<int> planIds = null, bool? isAutomated = null, object userState = null) =>
            Call(_ => Runs(project).Where(r => r.CompletedDate >= minLastUpdatedDate.ToUniversalTime() && r.CompletedDate <= maxLastUpdatedDate.ToUniversalTime() && (planIds == null || planIds.Contains(r.PlanId)) && (state == null || r.State == state)).Select(r => ToRun(r, false)).ToList());
        public Task<List<TestRun>> GetTestRunsByQueryAsync(QueryModel query, string project, bool? includeRunDetails = null, int? skip = null, int? top = null, object userState = null) =>
            Call(_ => Store.QueryTestRecords(Runs(project), query.Query).Skip(skip ?? 0).Take(top ?? int.MaxValue).Select(r => ToRun(r, includeRunDetails == true)).ToList());
        public Task<List<TestCaseResult>> GetTestResultsAsync(string project, int runId, ResultDetails? detailsToInclude = null, int? skip = null, int? top = null, IEnumerable<TestOutcome> outcomes = null, object userState = null) =>
            Call(_ => { Run(project, runId); return Store.TestResults.Where(r => r.RunId == runId && (outcomes == null || outcomes.Any(o => o.ToString() == r.Outcome))).Skip(skip ?? 0).Take(top ?? int.MaxValue).Select(r => Client.ToResult(r, detailsToInclude.HasValue && (detailsToInclude.Value & ResultDetails.Iterations) != 0)).ToList(); });
        public Task<TestCaseResult> GetTestResultByIdAsync(string project, int runId, int testCaseResultId, ResultDetails? detailsToInclude = null, object userState = null) =>
            Call(_ => Client.ToResult(Store.TestResults.FirstOrDefault(r => r.RunId == runId && r.Id == testCaseResultId) ?? throw new VssServiceException("TF200005: Test result " + testCaseResultId + " does not exist."), detailsToInclude.HasValue && (detailsToInclude.Value & ResultDetails.Iterations) != 0));
        public Task<List<TestAttachment>> GetTestRunAttachmentsAsync(string project, int runId, object userState = null) => Call(_ => { Run(project, runId); return Attachments("run" + runId); });
        public Task<Stream> GetTestResultAttachmentContentAsync(string project, int runId, int testCaseResultId, int attachmentId, object userState = null) =>
            Call(_ => (Stream)new MemoryStream(Store.AttachmentContent(Store.Attachments.ElementAtOrDefault(attachmentId - 1)?.Id ?? throw new VssServiceException("TF200022: Attachment " + attachmentId + " does not exist."))));
        /// <summary>
        /// This stub ignores project and runId. It matches attachments on the result id alone, so
        /// results in different runs that share an id see the same attachments. The real service
        /// looks up the result within the given run.
        /// </summary>
        public Task<List<TestAttachment>> GetTestResultAttachmentsAsync(string project, int runId, int testCaseResultId, object userState = null) => Call(_ => Attachments("result" + testCaseResultId));
        /// <summary>The results of the filter's test case (and points, and plan when not 0), newest first.</summary>
        public Task<TestResultsQuery> GetTestResultsByQueryAsync(TestResultsQuery query, string project, object userState = null) => Call(_ =>
        {
            var f = query.ResultsFilter; var runs = new HashSet<int>(Runs(project).Select(r => r.Id));
            var results = Store.TestResults.Where(r => runs.Contains(r.RunId) && (f == null || ((f.TestCaseId == 0 || r.TestCaseId == f.TestCaseId) && (f.TestPointIds == null || f.TestPointIds.Contains(r.PointId)))))
                .OrderByDescending(r => r.CompletedDate).Select(r => Client.ToResult(r, false)).ToList();
            return new TestResultsQuery { Fields = query.Fields, ResultsFilter = f, Results = results };
        });
        public Task<List<SuiteTestCase>> GetTestCasesAsync(string project, int planId, int suiteId, object userState = null) => Call(_ =>
        {
            var s = Store.TestSuites.FirstOrDefault(x => x.Id == suiteId && x.PlanId == planId) ?? throw new VssServiceException("TF200001: Test suite " + suiteId + " does not exist.");
            return s.TestCaseIds.Select(i => new SuiteTestCase
            {
                Workitem = new WorkItemReference { Id = i.ToString(), Name = Convert.ToString(Store.GetWorkItem(i)?.Current["System.Title"]), Url = HostStore.WorkItemUrl(i), Type = "Test Case" },
                PointAssignments = Store.TestPoints.Where(p => p.SuiteId == suiteId && p.TestCaseId == i).Select(p => new PointAssignment { Configuration = new ShallowReference(p.ConfigurationId, Store.TestConfigurations.FirstOrDefault(c => c.Id == p.ConfigurationId)?.Name, null), Tester = new IdentityRef(Store.FindUser(p.Tester)) }).ToList()
            }).ToList();
        });
        public Task<List<TestSuite>> GetTestSuitesForPlanAsync(string project, int planId, int? expand = null, int? skip = null, int? top = null, bool? asTreeView = null, object userState = null) =>
            Call(_ => Store.TestSuites.Where(s => s.PlanId == planId).Skip(skip ?? 0).Take(top ?? int.MaxValue).Select(Client.ToSuite).ToList());
    }
}
