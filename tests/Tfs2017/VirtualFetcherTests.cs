using System.Collections.Generic;
using System.Linq;
using torneTo.Tests.Vso;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;
using Xunit;

namespace torneTo.Tests.Tfs2017
{
    /// <summary>010's virtual work items (the V*Fetcher classes) over the stand-in's test plan.</summary>
    public class VirtualFetcherTests
    {
        /// <summary>
        /// Every node asks for the id, the title and Outcome. The children become a list, so
        /// Def(type) with no children is a leaf.
        /// </summary>
        static VirtualWorkItemDefinition Def(VType type, params VirtualWorkItemDefinition[] children) =>
            new VirtualWorkItemDefinition { VType = type, VProperties = new List<string> { "System.Id", "System.Title", "Outcome" }, Children = children.ToList() };

        [Fact]
        public void TestPointsAndResultsComeBackThroughTheFetchers()
        {
            var project = Tfs2017ClientTests.Connect(out _).Project;
            var plan = VsoStandIn.Store.TestPlans.First();
            // The ids are every suite of the first plan, followed by the plan itself.
            var ids = VsoStandIn.Store.TestSuites.Where(x => x.PlanId == plan.Id).Select(x => x.Id).Concat(new[] { plan.Id }).ToList();
            // The definition nests Plan, then Suite, then both Point and Run, with TestResults
            // under Run.
            var items = project.GetVirtuaItems(Def(VType.Plan, Def(VType.Suite, Def(VType.Point), Def(VType.Run, Def(VType.TestResults)))), ids);
            string Outcome(IWorkItem i) => i.Fields["Outcome"].Value.ToString();
            var points = items.Where(i => i.Type == "Test Point").ToList();
            // Both the order and the outcomes must match: points 1, 2 and 3 are Passed, Failed and
            // Active.
            Assert.Equal(new[] { (1, "Passed"), (2, "Failed"), (3, "Active") }, points.Select(p => (p.Id, Outcome(p))));
            var results = items.Where(i => i.Type == "Test Results").ToList();
            Assert.Equal(new[] { (100000, "Passed"), (100001, "Failed") }, results.Select(r => (r.Id, Outcome(r))));
            // A result's title joins its run's name and its test case's title with " / ".
            Assert.Equal("Sign-in run / Sign in with a wrong password", results[1].Title);
            Assert.Contains(items, i => i.Type == "Test Plan" && i.Title == "Sign-in plan");
        }

        [Fact]
        public void RequirementsComeBackWithNoParentItems()
        {
            var project = Tfs2017ClientTests.Connect(out _).Project;
            // Requirements are asked for with an empty id list.
            var items = project.GetVirtuaItems(Def(VType.Requirement), new List<int>());
            Assert.Contains(items, i => i.Title == "User signs in with a password");
        }

        [Fact]
        public void PointsOfOtherConfigurationsAreLeftOut()
        {
            var project = Tfs2017ClientTests.Connect(out _).Project;
            var plan = VsoStandIn.Store.TestPlans.First();
            var ids = VsoStandIn.Store.TestSuites.Where(x => x.PlanId == plan.Id).Select(x => x.Id).Concat(new[] { plan.Id }).ToList();
            // Points runs the plan-suite-point definition with TestConfigs limited to the given
            // configuration ids, and counts the points that come back.
            int Points(params int[] configs)
            {
                var point = Def(VType.Point);
                point.TestConfigs = configs.ToList();
                return project.GetVirtuaItems(Def(VType.Plan, Def(VType.Suite, point)), ids).Count(i => i.Type == "Test Point");
            }
            // Read together, these counts show that all three sample points are in configuration 1
            // and none is in configuration 2. Listing 2 before 1 still gives all three.
            Assert.Equal(3, Points(2, 1));
            Assert.Equal(0, Points(2));
            Assert.Equal(3, Points(1));
        }

        [Fact]
        public void APointWithNoResultLeavesTheNextPointItsResult()
        {
            // A plan of the second project, so that the sample project's plans and test cases stay as the other tests read them.
            const string second = AzureDevOpsStandIn.HostStore.SecondProject;
            var project = Tfs2017ClientTests.Connect(out _, project: second).Project;
            var store = VsoStandIn.Store;
            // New writes an item of the given type and title to the second project and returns its
            // id.
            int New(string type, string title) => store.Update(0, type, second, new Dictionary<string, object> { ["System.Title"] = title }, null, null, "alice", false).Id;
            int tc1, tc2, plan, suite, point, run, result;
            // Taking the store's lock while computing Max + 1 ids and adding the records keeps any
            // other code that locks the store from taking the same ids in between. Save then
            // writes the records out.
            lock (store)
            {
                tc1 = New("Test Case", "Retest case one"); tc2 = New("Test Case", "Retest case two");
                plan = New("Test Plan", "Retest plan"); int root = New("Test Suite", "Retest plan"); suite = New("Test Suite", "Retest");
                store.TestPlans.Add(new AzureDevOpsStandIn.TestPlanRecord { Id = plan, Project = second, Name = "Retest plan", RootSuiteId = root, AreaPath = second, Iteration = second, Owner = "alice" });
                store.TestSuites.Add(new AzureDevOpsStandIn.TestSuiteRecord { Id = root, PlanId = plan, Name = "Retest plan" });
                store.TestSuites.Add(new AzureDevOpsStandIn.TestSuiteRecord { Id = suite, PlanId = plan, ParentId = root, Name = "Retest", TestCaseIds = { tc1, tc2 } });
                // Each new id is one above the largest in its list. Max throws on an empty list,
                // so this relies on the seeded points, runs and results.
                point = store.TestPoints.Max(p => p.Id) + 1; run = store.TestRuns.Max(r => r.Id) + 1; result = store.TestResults.Max(r => r.Id) + 1;
                // The first point has no result yet; the second was run.
                store.TestPoints.Add(new AzureDevOpsStandIn.TestPointRecord { Id = point, PlanId = plan, SuiteId = suite, TestCaseId = tc1, ConfigurationId = 1, Tester = "bob" });
                // The second point names the run and the result added below through LastRunId and
                // LastResultId.
                store.TestPoints.Add(new AzureDevOpsStandIn.TestPointRecord { Id = point + 1, PlanId = plan, SuiteId = suite, TestCaseId = tc2, ConfigurationId = 1, Outcome = "Failed", State = "Completed", LastRunId = run, LastResultId = result, Tester = "bob" });
                store.TestRuns.Add(new AzureDevOpsStandIn.TestRunRecord { Id = run, Project = second, Name = "Retest run", PlanId = plan, Owner = "bob", StartedDate = System.DateTime.UtcNow, CompletedDate = System.DateTime.UtcNow });
                store.TestResults.Add(new AzureDevOpsStandIn.TestResultRecord { Id = result, RunId = run, TestCaseId = tc2, PointId = point + 1, SuiteId = suite, ConfigurationId = 1, Outcome = "Failed", Owner = "bob", CompletedDate = System.DateTime.UtcNow, StepOutcomes = { "Failed" } });
                store.Save();
            }
            // Row builds one matrix row for a work item type, limited to configuration 1, with the
            // test API allowed.
            HorizontalMatrixCustomField Row(string type) => new HorizontalMatrixCustomField { WiType = type, CustomFields = new List<string> { "System.Id", "System.Title" }, IsTestApiAllowed = true, IsDefaultAreaIteration = true, TestConfigs = new List<int> { 1 } };
            var rows = new[] { "Test Plan", "Test Suite", "Test Point", "Test Results" }.Select(Row).ToList();
            // Only the plan row is given ids, and the suites, points and results are reached from
            // it.
            rows[0].Ids = new List<int> { plan };
            var matrix = project.GetHorizontalMatrixTestReporting(rows);
            // The matrix has one top row, the plan. From its links the suite with the new suite's
            // id is taken, and that suite's links are the points.
            var points = Assert.Single(Assert.Single(matrix).links, s => s.id == suite).links;
            Assert.Equal(new[] { point, point + 1 }, points.Select(p => p.id));
            // A point with no result may have null links, and ?? reads null as empty. The first
            // point must have nothing: the second point's result must not shift onto it.
            Assert.Empty(points[0].links ?? new HorizontalMatrixDataSource());
            // The second point's single link is its own result.
            Assert.Equal(result, Assert.Single(points[1].links).id);
        }
    }
}
