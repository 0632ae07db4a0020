// Stands in for Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi (Azure DevOps REST test plans
// client): test plans, suites, suite entries, test cases, points and configurations of the AzureDevOpsStandIn
// store, and the cloning of a plan.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AzureDevOpsStandIn;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;

namespace Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi
{
    public enum TestSuiteType { None, DynamicTestSuite, StaticTestSuite, RequirementTestSuite }
    [Flags] public enum SuiteExpand { None = 0, Children = 1, DefaultTesters = 2 }
    public enum SuiteEntryTypes { TestCase, Suite }
    public enum Outcome { Unspecified, None, Passed, Failed, Inconclusive, Timeout, Aborted, Blocked, NotExecuted, Warning, Error, NotApplicable, Paused, InProgress, NotImpacted }
    public enum ResultState { Unspecified, Pending, Queued, InProgress, Paused, Completed }

    /// <summary>The headers of the last response: no continuation token, since every list comes whole.</summary>
    public class ResponseContext { public System.Net.Http.Headers.HttpResponseHeaders Headers { get; } = new System.Net.Http.HttpResponseMessage().Headers; }
    public class TestPlanReference { public int Id { get; set; } public string Name { get; set; } }
    public class TestSuiteReference { public int Id { get; set; } public string Name { get; set; } }
    public class TestConfigurationReference { public int Id { get; set; } public string Name { get; set; } }
    public class TestCaseReference { public int Id { get; set; } public string Name { get; set; } public string State { get; set; } }
    public class ProjectReference { public Guid Id { get; set; } public string Name { get; set; } }

    public class TestPlan
    {
        public int Id { get; set; } public string Name { get; set; } public string AreaPath { get; set; } public string Iteration { get; set; } public string State { get; set; }
        public IdentityRef Owner { get; set; } public TestSuiteReference RootSuite { get; set; } public ProjectReference Project { get; set; }
    }
    public class TestSuite
    {
        public int Id { get; set; } public string Name { get; set; } public TestPlanReference Plan { get; set; } public TestSuiteReference ParentSuite { get; set; }
        public TestSuiteType SuiteType { get; set; } public int RequirementId { get; set; } public string QueryString { get; set; } public bool HasChildren { get; set; }
        public List<TestSuite> Children { get; set; } public IdentityRef LastUpdatedBy { get; set; } public DateTime LastUpdatedDate { get; set; } public ProjectReference Project { get; set; }
    }
    public class SuiteEntry { public int Id { get; set; } public int SequenceNumber { get; set; } public SuiteEntryTypes SuiteEntryType { get; set; } public int SuiteId { get; set; } }
    public class NameValuePair { public string Name { get; set; } public string Value { get; set; } }
    public class TestConfiguration { public int Id { get; set; } public string Name { get; set; } public string Description { get; set; } public TestConfigurationState State { get; set; } = TestConfigurationState.Active; public bool IsDefault { get; set; } public List<NameValuePair> Values { get; set; } = new List<NameValuePair>(); public ProjectReference Project { get; set; } }
    public enum TestConfigurationState { Active = 1, Inactive = 2 }
    public class LastResultDetails { public DateTime DateCompleted { get; set; } public long Duration { get; set; } public IdentityRef RunBy { get; set; } }
    public class TestPointResults
    {
        public Outcome Outcome { get; set; } public ResultState State { get; set; } public int LastTestRunId { get; set; } public int LastResultId { get; set; }
        public string LastRunBuildNumber { get; set; } public LastResultDetails LastResultDetails { get; set; }
    }
    public class TestPoint
    {
        public int Id { get; set; } public TestCaseReference testCaseReference { get; set; } public TestConfigurationReference Configuration { get; set; }
        public TestPlanReference TestPlan { get; set; } public TestSuiteReference TestSuite { get; set; } public IdentityRef Tester { get; set; }
        public TestPointResults Results { get; set; } public bool IsActive { get; set; } public bool IsAutomated { get; set; }
        public DateTime LastUpdatedDate { get; set; } public IdentityRef LastUpdatedBy { get; set; }
    }
    public class WorkItemDetails { public int Id { get; set; } public string Name { get; set; } public List<object> WorkItemFields { get; set; } }
    public class PointAssignment { public int Id { get; set; } public int ConfigurationId { get; set; } public string ConfigurationName { get; set; } public IdentityRef Tester { get; set; } }
    public class TestCase
    {
        public TestPlanReference TestPlan { get; set; } public TestSuiteReference TestSuite { get; set; } public WorkItemDetails WorkItem { get; set; }
        public List<PointAssignment> PointAssignments { get; set; } public int Order { get; set; }
    }

    public class SourceTestPlanInfo { public int id { get; set; } public List<int> suiteIds { get; set; } }
    public class DestinationTestPlanCloneParams { public string Name { get; set; } public string AreaPath { get; set; } public string Iteration { get; set; } public string Project { get; set; } public IdentityRef Owner { get; set; } }
    public class CloneOptions
    {
        public bool CopyAllSuites { get; set; } public bool CopyAncestorHierarchy { get; set; } public bool CloneRequirements { get; set; }
        public string RelatedLinkComment { get; set; } public string DestinationWorkItemType { get; set; } public Dictionary<string, string> OverrideParameters { get; set; }
    }
    public class CloneTestPlanParams { public SourceTestPlanInfo sourceTestPlan { get; set; } public DestinationTestPlanCloneParams destinationTestPlan { get; set; } public CloneOptions cloneOptions { get; set; } }
    public class CloneOperationCommonResponse { public int OpId { get; set; } public string State { get; set; } public DateTime CreationDate { get; set; } public DateTime CompletionDate { get; set; } }
    public class CloneTestPlanOperationInformation { public CloneOperationCommonResponse CloneOperationResponse { get; set; } public TestPlan DestinationTestPlan { get; set; } public TestPlan SourceTestPlan { get; set; } public CloneOptions CloneOptions { get; set; } }

    public abstract class TestPlanHttpClientBase : VssHttpClientBase
    {
        protected TestPlanHttpClientBase(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }
        public ResponseContext LastResponseContext { get; } = new ResponseContext();

        ProjectReference Proj(string name) { var p = Store.FindProject(name); return p == null ? null : new ProjectReference { Id = p.Id, Name = p.Name }; }
        TestPlan ToPlan(TestPlanRecord p) => new TestPlan
        {
            Id = p.Id, Name = p.Name, AreaPath = p.AreaPath, Iteration = p.Iteration, State = p.State, Owner = new IdentityRef(Store.FindUser(p.Owner)), Project = Proj(p.Project),
            RootSuite = new TestSuiteReference { Id = p.RootSuiteId, Name = Store.TestSuites.FirstOrDefault(s => s.Id == p.RootSuiteId)?.Name }
        };
        TestSuite ToSuite(TestSuiteRecord s, bool children)
        {
            var plan = Store.TestPlans.First(p => p.Id == s.PlanId);
            var kids = Store.TestSuites.Where(c => c.ParentId == s.Id && c.PlanId == s.PlanId).ToList();
            // LastUpdatedBy is always the plan owner and LastUpdatedDate a fixed sample date, not
            // the suite's own last change as the service reports it.
            return new TestSuite
            {
                Id = s.Id, Name = s.Name, Plan = new TestPlanReference { Id = plan.Id, Name = plan.Name }, RequirementId = s.RequirementId, QueryString = s.QueryString,
                SuiteType = Enum.TryParse<TestSuiteType>(s.SuiteType, out var t) ? t : TestSuiteType.StaticTestSuite, HasChildren = kids.Count > 0, Project = Proj(plan.Project),
                ParentSuite = s.ParentId == 0 ? null : new TestSuiteReference { Id = s.ParentId, Name = Store.TestSuites.FirstOrDefault(x => x.Id == s.ParentId)?.Name },
                Children = children ? kids.Select(c => ToSuite(c, true)).ToList() : null, LastUpdatedBy = new IdentityRef(Store.FindUser(plan.Owner)), LastUpdatedDate = HostStore.SampleStart
            };
        }
        TestPoint ToPoint(TestPointRecord p)
        {
            var tc = Store.GetWorkItem(p.TestCaseId)?.Current; var run = Store.TestRuns.FirstOrDefault(r => r.Id == p.LastRunId); var res = Store.TestResults.FirstOrDefault(r => r.Id == p.LastResultId);
            // IsActive is always true here, and LastResultDetails never carries a Duration.
            return new TestPoint
            {
                Id = p.Id, IsActive = true, Tester = new IdentityRef(Store.FindUser(p.Tester)), LastUpdatedDate = res?.CompletedDate ?? HostStore.SampleStart,
                testCaseReference = new TestCaseReference { Id = p.TestCaseId, Name = Convert.ToString(tc?["System.Title"]), State = Convert.ToString(tc?["System.State"]) },
                Configuration = new TestConfigurationReference { Id = p.ConfigurationId, Name = Store.TestConfigurations.FirstOrDefault(c => c.Id == p.ConfigurationId)?.Name },
                TestPlan = new TestPlanReference { Id = p.PlanId, Name = Store.TestPlans.FirstOrDefault(x => x.Id == p.PlanId)?.Name },
                TestSuite = new TestSuiteReference { Id = p.SuiteId, Name = Store.TestSuites.FirstOrDefault(x => x.Id == p.SuiteId)?.Name },
                Results = new TestPointResults
                {
                    Outcome = Enum.TryParse<Outcome>(p.Outcome, out var o) ? o : Outcome.Unspecified, State = run == null ? ResultState.Unspecified : ResultState.Completed,
                    LastTestRunId = p.LastRunId, LastResultId = p.LastResultId, LastRunBuildNumber = run?.BuildNumber,
                    LastResultDetails = res == null ? null : new LastResultDetails { DateCompleted = res.CompletedDate, RunBy = new IdentityRef(Store.FindUser(res.Owner)) }
                }
            };
        }
        IEnumerable<TestPlanRecord> Plans(object project) { var p = Project(project); return Store.TestPlans.Where(x => x.Project == p.Name); }
        TestPlanRecord Plan(object project, int planId) => Plans(project).FirstOrDefault(x => x.Id == planId) ?? throw new VssServiceException("TF200001: Test plan " + planId + " does not exist.");
        static bool In(string list, int v) => string.IsNullOrEmpty(list) || list.Split(',').Any(x => x.Trim() == v.ToString());

        /// <summary>
        /// Only an owner id can match here. includePlanDetails, filterActivePlans and
        /// continuationToken are ignored, so every plan of the project comes back whole. The
        /// service also accepts an owner name and can limit the list to active plans.
        /// </summary>
        public Task<List<TestPlan>> GetTestPlansAsync(string project, string owner = null, string continuationToken = null, bool? includePlanDetails = null, bool? filterActivePlans = null, object userState = null) =>
            Call(_ => Plans(project).Where(p => owner == null || Store.FindUser(p.Owner)?.Id.ToString() == owner).Select(ToPlan).ToList());
        public Task<TestPlan> GetTestPlanByIdAsync(string project, int planId, object userState = null) => Call(_ => ToPlan(Plan(project, planId)));
        /// <summary>
        /// The DefaultTesters expand flag and continuationToken are ignored.
        /// </summary>
        public Task<List<TestSuite>> GetTestSuitesForPlanAsync(string project, int planId, SuiteExpand? expand = null, string continuationToken = null, bool? asTreeView = null, object userState = null) => Call(_ =>
        {
            var plan = Plan(project, planId);
            var suites = Store.TestSuites.Where(s => s.PlanId == planId);
            return asTreeView == true ? suites.Where(s => s.Id == plan.RootSuiteId).Select(s => ToSuite(s, true)).ToList() : suites.Select(s => ToSuite(s, expand.HasValue && (expand.Value & SuiteExpand.Children) != 0)).ToList();
        });
        public Task<TestSuite> GetTestSuiteByIdAsync(string project, int planId, int suiteId, SuiteExpand? expand = null, object userState = null) =>
            Call(_ => { Plan(project, planId); return ToSuite(Store.TestSuites.FirstOrDefault(s => s.PlanId == planId && s.Id == suiteId) ?? throw new VssServiceException("TF200001: Test suite " + suiteId + " does not exist."), expand.HasValue && (expand.Value & SuiteExpand.Children) != 0); });
        public Task<List<TestSuite>> GetSuitesByTestCaseIdAsync(int testCaseId, object userState = null) => Call(_ => Store.TestSuites.Where(s => s.TestCaseIds.Contains(testCaseId)).Select(s => ToSuite(s, false)).ToList());
        /// <summary>A suite's child suites, then its test cases, in order.</summary>
        public Task<List<SuiteEntry>> GetSuiteEntriesAsync(string project, int suiteId, SuiteEntryTypes? suiteEntryType = null, object userState = null) => Call(_ =>
        {
            var s = Store.TestSuites.FirstOrDefault(x => x.Id == suiteId) ?? throw new VssServiceException("TF200001: Test suite " + suiteId + " does not exist.");
            var entries = Store.TestSuites.Where(c => c.ParentId == suiteId).Select(c => new SuiteEntry { Id = c.Id, SuiteEntryType = SuiteEntryTypes.Suite, SuiteId = suiteId })
                .Concat(s.TestCaseIds.Select(i => new SuiteEntry { Id = i, SuiteEntryType = SuiteEntryTypes.TestCase, SuiteId = suiteId })).Where(e => suiteEntryType == null || e.SuiteEntryType == suiteEntryType).ToList();
            for (int i = 0; i < entries.Count; i++) entries[i].SequenceNumber = i;
            return entries;
        });
        /// <summary>
        /// testerId, witFields, returnIdentityRef, expand and continuationToken are ignored, and
        /// WorkItemFields is always empty, where the service fills it with the fields named in
        /// witFields.
        /// </summary>
        public Task<List<TestCase>> GetTestCaseListAsync(string project, int planId, int suiteId, string testCaseIds = null, string testerId = null, string configurationIds = null, string witFields = null, string continuationToken = null, bool? returnIdentityRef = null, bool? expand = null, object userState = null) => Call(_ =>
        {
            var plan = Plan(project, planId);
            var s = Store.TestSuites.FirstOrDefault(x => x.Id == suiteId && x.PlanId == planId) ?? throw new VssServiceException("TF200001: Test suite " + suiteId + " does not exist.");
            return s.TestCaseIds.Where(i => In(testCaseIds, i)).Select((i, n) => new TestCase
            {
                Order = n, TestPlan = new TestPlanReference { Id = plan.Id, Name = plan.Name }, TestSuite = new TestSuiteReference { Id = s.Id, Name = s.Name },
                WorkItem = new WorkItemDetails { Id = i, Name = Convert.ToString(Store.GetWorkItem(i)?.Current["System.Title"]), WorkItemFields = new List<object>() },
                PointAssignments = Store.TestPoints.Where(p => p.SuiteId == s.Id && p.TestCaseId == i && In(configurationIds, p.ConfigurationId)).Select(p => new PointAssignment
                { Id = p.Id, ConfigurationId = p.ConfigurationId, ConfigurationName = Store.TestConfigurations.FirstOrDefault(c => c.Id == p.ConfigurationId)?.Name, Tester = new IdentityRef(Store.FindUser(p.Tester)) }).ToList()
            }).ToList();
        });
        /// <summary>
        /// includePointDetails, returnIdentityRef and continuationToken are ignored.
        /// </summary>
        public Task<List<TestPoint>> GetPointsListAsync(string project, int planId, int suiteId, string testPointIds = null, string testCaseId = null, string continuationToken = null, bool? returnIdentityRef = null, bool? includePointDetails = null, bool? isRecursive = null, object userState = null) => Call(_ =>
        {
            Plan(project, planId);
            var suites = new HashSet<int> { suiteId };
            if (isRecursive == true) for (int n = 0; n != suites.Count;) { n = suites.Count; foreach (var c in Store.TestSuites.Where(x => suites.Contains(x.ParentId)).ToList()) suites.Add(c.Id); }
            return Store.TestPoints.Where(p => p.PlanId == planId && suites.Contains(p.SuiteId) && In(testPointIds, p.Id) && In(testCaseId, p.TestCaseId)).Select(ToPoint).ToList();
        });
        public Task<List<TestConfiguration>> GetTestConfigurationsAsync(string project, string continuationToken = null, object userState = null) => Call(_ =>
        {
            var p = Project(project);
            return Store.TestConfigurations.Where(c => c.Project == p.Name).Select(c => new TestConfiguration
            {
                Id = c.Id, Name = c.Name, Description = c.Description, IsDefault = c.IsDefault, State = Enum.TryParse<TestConfigurationState>(c.State, out var st) ? st : TestConfigurationState.Active,
                Values = c.Values.Select(v => new NameValuePair { Name = v.Key, Value = v.Value }).ToList(), Project = new ProjectReference { Id = p.Id, Name = p.Name }
            }).ToList();
        });
        /// <summary>Copies the source plan (all suites, or the given ones, with their test cases and points) into a new plan; the plan and its suites are new work items.</summary>
        public Task<CloneTestPlanOperationInformation> CloneTestPlanAsync(CloneTestPlanParams cloneRequestBody, string project, bool? deepClone = null, object userState = null) => Call(u =>
        {
            // The copy is made at once and reported as succeeded, where the service queues a clone
            // operation that has to be polled. deepClone and every CloneOptions flag are ignored;
            // the options are only echoed back in the result.
            var src = Plan(project, cloneRequestBody.sourceTestPlan.id); var d = cloneRequestBody.destinationTestPlan;
            string proj = d.Project ?? src.Project, area = d.AreaPath ?? src.AreaPath, iteration = d.Iteration ?? src.Iteration;
            int Item(string type, string title) => Store.Update(0, type, proj, new Dictionary<string, object> { ["System.Title"] = title, ["System.AreaPath"] = area, ["System.IterationPath"] = iteration }, null, null, u.IdentityName, false).Id;
            int pointId = Store.TestPoints.Select(p => p.Id).DefaultIfEmpty(0).Max() + 1;
            var plan = new TestPlanRecord { Id = Item("Test Plan", d.Name), Project = proj, Name = d.Name, AreaPath = area, Iteration = iteration, Owner = src.Owner };
            var map = new Dictionary<int, int>();
            var chosen = cloneRequestBody.sourceTestPlan.suiteIds;
            foreach (var s in Store.TestSuites.Where(s => s.PlanId == src.Id && (chosen == null || chosen.Count == 0 || chosen.Contains(s.Id) || s.Id == src.RootSuiteId)).OrderBy(s => s.ParentId).ToList())
            {
                var name = s.ParentId == 0 ? d.Name : s.Name;
                map[s.Id] = Item("Test Suite", name);
                Store.TestSuites.Add(new TestSuiteRecord { Id = map[s.Id], PlanId = plan.Id, ParentId = map.TryGetValue(s.ParentId, out var np) ? np : 0, Name = name, SuiteType = s.SuiteType, RequirementId = s.RequirementId, QueryString = s.QueryString, TestCaseIds = s.TestCaseIds.ToList() });
                foreach (var p in Store.TestPoints.Where(p => p.SuiteId == s.Id).ToList())
                    Store.TestPoints.Add(new TestPointRecord { Id = pointId++, PlanId = plan.Id, SuiteId = map[s.Id], TestCaseId = p.TestCaseId, ConfigurationId = p.ConfigurationId, Tester = p.Tester });
            }
            plan.RootSuiteId = map[src.RootSuiteId];
            Store.TestPlans.Add(plan); Store.Save();
            return new CloneTestPlanOperationInformation { CloneOperationResponse = new CloneOperationCommonResponse { OpId = plan.Id, State = "succeeded", CreationDate = DateTime.UtcNow, CompletionDate = DateTime.UtcNow }, SourceTestPlan = ToPlan(src), DestinationTestPlan = ToPlan(plan), CloneOptions = cloneRequestBody.cloneOptions };
        });
    }

    public class TestPlanHttpClient : TestPlanHttpClientBase
    {
        public TestPlanHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials) { }
    }
}
