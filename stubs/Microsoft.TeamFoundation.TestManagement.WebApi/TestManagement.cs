// Stands in for Microsoft.TeamFoundation.TestManagement.WebApi: test plans, suites, points, configurations, runs and
// results of the AzureDevOpsStandIn store.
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
    public enum TestOutcome { Unspecified, None, Passed, Failed, Inconclusive, Timeout, Aborted, Blocked, NotExecuted, Warning, Error, NotApplicable, Paused, InProgress, NotImpacted }
    public partial class ShallowReference
    {
        public ShallowReference() { }
        public ShallowReference(object id, string name, string url) { Id = Convert.ToString(id); Name = name; Url = url; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }
    public partial class WorkItemReference : ShallowReference { public string Type { get; set; } public string WebUrl { get; set; } }
    public partial class LastResultDetails { public DateTime DateCompleted { get; set; } public long Duration { get; set; } public IdentityRef RunBy { get; set; } }
    public partial class TestPoint
    {
        public int Id { get; set; }
        public string Url { get; set; }
        public WorkItemReference TestCase { get; set; }
        public ShallowReference Configuration { get; set; }
        public ShallowReference TestPlan { get; set; }
        public ShallowReference Suite { get; set; }
        public ShallowReference LastTestRun { get; set; }
        public ShallowReference LastResult { get; set; }
        public LastResultDetails LastResultDetails { get; set; }
        public string LastRunBuildNumber { get; set; }
        public string Outcome { get; set; }
        public string State { get; set; }
        public IdentityRef AssignedTo { get; set; }
        public DateTime LastUpdatedDate { get; set; }
        public bool Automated { get; set; }
    }
    public partial class TestSuite
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public ShallowReference Plan { get; set; }
        public ShallowReference Parent { get; set; }
        public ShallowReference Project { get; set; }
        public int RequirementId { get; set; }
        public string SuiteType { get; set; }
        public string QueryString { get; set; }
        public int TestCaseCount { get; set; }
        public string State { get; set; } = "InProgress";
        public List<ShallowReference> Children { get; set; }
    }
    public partial class TestConfiguration { public int Id { get; set; } public string Name { get; set; } public string Description { get; set; } public bool IsDefault { get; set; } public ShallowReference Project { get; set; } }
    public partial class TestActionResultModel { public string ActionPath { get; set; } public string Outcome { get; set; } public int IterationId { get; set; } public string ErrorMessage { get; set; } }
    public partial class TestIterationDetailsModel { public int Id { get; set; } public string Outcome { get; set; } public List<TestActionResultModel> ActionResults { get; set; } public DateTime CompletedDate { get; set; } }
    public partial class TestCaseResult
    {
        public int Id { get; set; }
        public string Url { get; set; }
        public ShallowReference TestCase { get; set; }
        public ShallowReference TestPoint { get; set; }
        public ShallowReference TestRun { get; set; }
        public ShallowReference TestPlan { get; set; }
        public ShallowReference TestSuite { get; set; }
        public ShallowReference Configuration { get; set; }
        public ShallowReference Project { get; set; }
        public ShallowReference Build { get; set; }
        public string TestCaseTitle { get; set; }
        public int TestCaseRevision { get; set; }
        public string Outcome { get; set; }
        public string State { get; set; }
        public string Comment { get; set; }
        public string ErrorMessage { get; set; }
        public IdentityRef Owner { get; set; }
        public IdentityRef RunBy { get; set; }
        public DateTime CompletedDate { get; set; }
        public DateTime StartedDate { get; set; }
        public int RequirementId { get; set; }
        public List<ShallowReference> AssociatedBugs { get; set; }
        public List<TestIterationDetailsModel> IterationDetails { get; set; }
    }
    public partial class PointsFilter { public List<int> TestcaseIds { get; set; } public List<string> ConfigurationNames { get; set; } public List<IdentityRef> Testers { get; set; } }
    public partial class TestPointsQuery { public string OrderBy { get; set; } public PointsFilter PointsFilter { get; set; } public List<TestPoint> Points { get; set; } public List<string> WitFields { get; set; } }
    public partial class QueryModel { public QueryModel(string query) { Query = query; } public string Query { get; set; } }

    public partial class TestManagementHttpClient : TestHttpClientBase
    {
        public TestManagementHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }
        string Url(string path) => HostStore.BaseUrl + "_apis/test/" + path;

        /// <summary>
        /// Automated and LastResultDetails.Duration are never set in this stub, so both always read
        /// as their defaults (false and 0), whereas the service fills them from the point's real
        /// data.
        /// </summary>
        public TestPoint ToPoint(TestPointRecord p)
        {
            var tc = Store.GetWorkItem(p.TestCaseId); var cfg = Store.TestConfigurations.FirstOrDefault(c => c.Id == p.ConfigurationId);
            var plan = Store.TestPlans.FirstOrDefault(x => x.Id == p.PlanId); var suite = Store.TestSuites.FirstOrDefault(x => x.Id == p.SuiteId);
            var run = Store.TestRuns.FirstOrDefault(r => r.Id == p.LastRunId); var res = Store.TestResults.FirstOrDefault(r => r.Id == p.LastResultId);
            return new TestPoint
            {
                Id = p.Id, Url = Url("Plans/" + p.PlanId + "/Suites/" + p.SuiteId + "/Points/" + p.Id), Outcome = p.Outcome, State = p.State,
                TestCase = new WorkItemReference { Id = p.TestCaseId.ToString(), Name = Convert.ToString(tc?.Current["System.Title"]), Url = HostStore.WorkItemUrl(p.TestCaseId), Type = "Test Case" },
                Configuration = new ShallowReference(p.ConfigurationId, cfg?.Name, Url("Configurations/" + p.ConfigurationId)),
                TestPlan = new ShallowReference(p.PlanId, plan?.Name, Url("Plans/" + p.PlanId)), Suite = new ShallowReference(p.SuiteId, suite?.Name, Url("Plans/" + p.PlanId + "/Suites/" + p.SuiteId)),
                LastTestRun = run == null ? null : new ShallowReference(run.Id, run.Name, Url("Runs/" + run.Id)), LastRunBuildNumber = run?.BuildNumber,
                LastResult = res == null ? null : new ShallowReference(res.Id, null, Url("Runs/" + res.RunId + "/Results/" + res.Id)),
                LastResultDetails = res == null ? null : new LastResultDetails { DateCompleted = res.CompletedDate, RunBy = new IdentityRef(Store.FindUser(res.Owner)) },
                AssignedTo = new IdentityRef(Store.FindUser(p.Tester)), LastUpdatedDate = res?.CompletedDate ?? HostStore.SampleStart,
            };
        }
        public TestSuite ToSuite(TestSuiteRecord s)
        {
            var plan = Store.TestPlans.FirstOrDefault(x => x.Id == s.PlanId);
            return new TestSuite
            {
                Id = s.Id, Name = s.Name, SuiteType = s.SuiteType, RequirementId = s.RequirementId, QueryString = s.QueryString, TestCaseCount = s.TestCaseIds.Count,
                Url = Url("Plans/" + s.PlanId + "/suites/" + s.Id), Plan = new ShallowReference(s.PlanId, plan?.Name, Url("Plans/" + s.PlanId)), Project = new ShallowReference(Store.FindProject(plan?.Project)?.Id, plan?.Project, null),
                Parent = s.ParentId == 0 ? null : new ShallowReference(s.ParentId, Store.TestSuites.FirstOrDefault(x => x.Id == s.ParentId)?.Name, Url("Plans/" + s.PlanId + "/suites/" + s.ParentId)),
                Children = Store.TestSuites.Where(c => c.ParentId == s.Id).Select(c => new ShallowReference(c.Id, c.Name, Url("Plans/" + c.PlanId + "/suites/" + c.Id))).ToList(),
            };
        }
        public TestCaseResult ToResult(TestResultRecord r, bool details)
        {
            var run = Store.TestRuns.FirstOrDefault(x => x.Id == r.RunId); var tc = Store.GetWorkItem(r.TestCaseId);
            var point = Store.TestPoints.FirstOrDefault(x => x.Id == r.PointId); var suite = Store.TestSuites.FirstOrDefault(x => x.Id == r.SuiteId);
            return new TestCaseResult
            {
                Id = r.Id, Url = Url("Runs/" + r.RunId + "/Results/" + r.Id), Outcome = r.Outcome, State = "Completed", Comment = r.Comment, CompletedDate = r.CompletedDate, StartedDate = run?.StartedDate ?? r.CompletedDate,
                TestCase = new ShallowReference(r.TestCaseId, Convert.ToString(tc?.Current["System.Title"]), HostStore.WorkItemUrl(r.TestCaseId)), TestCaseTitle = Convert.ToString(tc?.Current["System.Title"]), TestCaseRevision = r.TestCaseRevision,
                TestPoint = new ShallowReference(r.PointId, null, null), TestRun = new ShallowReference(r.RunId, run?.Name, Url("Runs/" + r.RunId)),
                TestPlan = run == null ? null : new ShallowReference(run.PlanId, Store.TestPlans.FirstOrDefault(p => p.Id == run.PlanId)?.Name, Url("Plans/" + run.PlanId)),
                TestSuite = suite == null ? null : new ShallowReference(suite.Id, suite.Name, Url("Plans/" + suite.PlanId + "/suites/" + suite.Id)), RequirementId = suite?.RequirementId ?? 0,
                Configuration = new ShallowReference(r.ConfigurationId, Store.TestConfigurations.FirstOrDefault(c => c.Id == r.ConfigurationId)?.Name, null),
                Owner = new IdentityRef(Store.FindUser(r.Owner)), RunBy = new IdentityRef(Store.FindUser(r.Owner)), Build = run?.BuildNumber == null ? null : new ShallowReference(run.BuildNumber, run.BuildNumber, null),
                AssociatedBugs = r.AssociatedBugs.Select(b => new ShallowReference(b, null, HostStore.WorkItemUrl(b))).ToList(),
                IterationDetails = !details ? null : new List<TestIterationDetailsModel> { new TestIterationDetailsModel { Id = 1, Outcome = r.Outcome, CompletedDate = r.CompletedDate, ActionResults = r.StepOutcomes.Select((o, i) => new TestActionResultModel { ActionPath = (i + 2).ToString("x8"), Outcome = o, IterationId = 1 }).ToList() } },
            };
        }

        /// <summary>
        /// The project, witFields and includePointDetails arguments are ignored in this stub.
        /// Points are chosen only by plan and suite id and by the comma-separated id filters,
        /// whereas the service scopes the request to the project.
        /// </summary>
        public Task<List<TestPoint>> GetPointsAsync(string project, int planId, int suiteId, string witFields = null, string configurationId = null, string testCaseId = null, string testPointIds = null, bool? includePointDetails = null, int? skip = null, int? top = null, object userState = null) => Call(_ =>
        {
            bool In(string list, int v) => string.IsNullOrEmpty(list) || list.Split(',').Any(x => x.Trim() == v.ToString());
            return Store.TestPoints.Where(p => p.PlanId == planId && p.SuiteId == suiteId && In(configurationId, p.ConfigurationId) && In(testCaseId, p.TestCaseId) && In(testPointIds, p.Id))
                .Skip(skip ?? 0).Take(top ?? int.MaxValue).Select(ToPoint).ToList();
        });
        public Task<List<TestPoint>> GetPointsAsync(Guid project, int planId, int suiteId, string witFields = null, string configurationId = null, string testCaseId = null, string testPointIds = null, bool? includePointDetails = null, int? skip = null, int? top = null, object userState = null) =>
            GetPointsAsync(project.ToString(), planId, suiteId, witFields, configurationId, testCaseId, testPointIds, includePointDetails, skip, top, userState);
        public Task<TestPointsQuery> GetPointsByQueryAsync(TestPointsQuery query, string project, int? skip = null, int? top = null, object userState = null) => Call(_ =>
        {
            // Only the test case id and configuration name filters are applied here. The Testers
            // filter and the project argument are ignored, unlike the service, which also filters
            // points by tester.
            var f = query.PointsFilter;
            var points = Store.TestPoints.Where(p => f?.TestcaseIds == null || f.TestcaseIds.Contains(p.TestCaseId))
                .Where(p => f?.ConfigurationNames == null || f.ConfigurationNames.Contains(Store.TestConfigurations.FirstOrDefault(c => c.Id == p.ConfigurationId)?.Name));
            return new TestPointsQuery { PointsFilter = f, OrderBy = query.OrderBy, WitFields = query.WitFields, Points = points.Skip(skip ?? 0).Take(top ?? int.MaxValue).Select(ToPoint).ToList() };
        });
        public Task<TestPointsQuery> GetPointsByQueryAsync(TestPointsQuery query, Guid project, int? skip = null, int? top = null, object userState = null) => GetPointsByQueryAsync(query, project.ToString(), skip, top, userState);
        public Task<List<TestSuite>> GetSuitesByTestCaseIdAsync(int testCaseId, object userState = null) => Call(_ => Store.TestSuites.Where(s => s.TestCaseIds.Contains(testCaseId)).Select(ToSuite).ToList());
        public Task<TestSuite> GetTestSuiteByIdAsync(string project, int planId, int suiteId, int? expand = null, object userState = null) =>
            Call(_ => ToSuite(Store.TestSuites.FirstOrDefault(s => s.PlanId == planId && s.Id == suiteId) ?? throw new VssServiceException("TF200001: Test suite " + suiteId + " does not exist.")));
        public Task<TestSuite> GetTestSuiteByIdAsync(Guid project, int planId, int suiteId, int? expand = null, object userState = null) => GetTestSuiteByIdAsync(project.ToString(), planId, suiteId, expand, userState);
        /// <summary>
        /// Either includeResultDetails or includeIterationDetails turns on the iteration details
        /// here, so the two flags are not told apart, and the project argument does not narrow the
        /// results.
        /// </summary>
        public Task<List<TestCaseResult>> GetTestResultsByQueryAsync(QueryModel query, string project, bool? includeResultDetails = null, bool? includeIterationDetails = null, int? skip = null, int? top = null, object userState = null) =>
            Call(_ => Store.QueryTestRecords(Store.TestResults, query.Query).Skip(skip ?? 0).Take(top ?? int.MaxValue).Select(r => ToResult(r, includeIterationDetails == true || includeResultDetails == true)).ToList());
        public Task<List<TestCaseResult>> GetTestResultsByQueryAsync(QueryModel query, Guid project, bool? includeResultDetails = null, bool? includeIterationDetails = null, int? skip = null, int? top = null, object userState = null) =>
            GetTestResultsByQueryAsync(query, project.ToString(), includeResultDetails, includeIterationDetails, skip, top, userState);
        /// <summary>Result attachments are kept as the store's attachments, named by their id.</summary>
        public Task<Stream> GetTestResultAttachmentContentAsync(string project, int runId, int testCaseResultId, int attachmentId, object userState = null) =>
            Call(_ => (Stream)new MemoryStream(Store.AttachmentContent(Store.Attachments.ElementAtOrDefault(attachmentId - 1)?.Id ?? throw new VssServiceException("TF200022: Attachment " + attachmentId + " does not exist."))));
        /// <summary>
        /// Both overloads ignore runId and testCaseResultId in this stub. The content comes from
        /// the store attachment at position attachmentId - 1 (id 1 is the first), whereas the
        /// service reads the attachment that belongs to that result.
        /// </summary>
        public Task<Stream> GetTestResultAttachmentContentAsync(Guid project, int runId, int testCaseResultId, int attachmentId, object userState = null) => GetTestResultAttachmentContentAsync(project.ToString(), runId, testCaseResultId, attachmentId, userState);
        public Task<List<TestConfiguration>> GetTestConfigurationsAsync(string project, int? skip = null, int? top = null, string continuationToken = null, bool? includeAllProperties = null, object userState = null) => Call(_ =>
        {
            var p = Project(project);
            return Store.TestConfigurations.Where(c => c.Project == p.Name).Skip(skip ?? 0).Take(top ?? int.MaxValue).Select(c => new TestConfiguration { Id = c.Id, Name = c.Name, Description = c.Description, IsDefault = c.IsDefault, Project = new ShallowReference(p.Id, p.Name, null) }).ToList();
        });
        public Task<List<TestConfiguration>> GetTestConfigurationsAsync(Guid project, int? skip = null, int? top = null, string continuationToken = null, bool? includeAllProperties = null, object userState = null) =>
            GetTestConfigurationsAsync(project.ToString(), skip, top, continuationToken, includeAllProperties, userState);
    }
}
