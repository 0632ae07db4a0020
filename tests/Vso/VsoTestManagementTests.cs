using System.Collections.Generic;
using System.Linq;
using Integration.TFS.TFSVSO.Implementation;
using torneTo.Web.Common;
using Xunit;

namespace torneTo.Tests.Vso
{
    /// <summary>011's VsoWIProject over the REST test plan and process clients: virtual items, plan copies, steps, global lists.</summary>
    public class VsoTestManagementTests
    {
        static VsoWIProject Project()
        {
            var store = VsoStandIn.Store;
            var client = new VsoTfsClient();
            client.SetVsoTfsClientToken(VsoStandIn.Collection.ToString(), "alice@sample.local", VsoStandIn.Token);
            client.Connect(VsoStandIn.Collection.ToString(), VsoStandIn.Project, store.FindProject(VsoStandIn.Project).Id.ToString(), VsoStandIn.Project + " Team", null, true, false, VsoStandIn.Token);
            return (VsoWIProject)client.Project;
        }
        /// <summary>
        /// Builds one node of a definition tree with its children in the given order; Def(Plan,
        /// Def(Suite)) is a plan with one suite under it.
        /// </summary>
        static VirtualWorkItemDefinition Def(VType type, params VirtualWorkItemDefinition[] children) => new VirtualWorkItemDefinition { VType = type, Children = children.ToList() };

        [Fact]
        public void VirtualItemsGiveThePlansPointsAndResults()
        {
            var plan = VsoStandIn.Store.TestPlans.First();
            // The first plan's suite ids followed by the plan's own id.
            var ids = VsoStandIn.Store.TestSuites.Where(x => x.PlanId == plan.Id).Select(x => x.Id).Concat(new[] { plan.Id }).ToList();
            var items = Project().GetVirtuaItems(Def(VType.Plan, Def(VType.Suite, Def(VType.Point, Def(VType.TestResults)))), ids);
            string Outcome(Torrarix.TfsClients.Api.IWorkItem i) => i.Fields["Outcome"].Value.ToString();
            Assert.Equal(new[] { (1, "Passed"), (2, "Failed"), (3, "Unspecified") }, items.Where(i => i.Type == "Test Point").Select(p => (p.Id, Outcome(p))));
            Assert.Equal(new[] { (100000, "Passed"), (100001, "Failed") }, items.Where(i => i.Type == "Test Results").Select(r => (r.Id, Outcome(r))));
            // After the leading suites, results are expected before their point and points before
            // their suite, with the plan last.
            Assert.Equal(new[] { "Test Results", "Test Point", "Test Results", "Test Point", "Test Suite" }, items.SkipWhile(i => i.Type == "Test Suite").Take(5).Select(i => i.Type));
            Assert.Equal(("Test Plan", plan.Id), (items.Last().Type, items.Last().Id));
        }

        [Fact]
        public void CopyTestPlanMakesANewPlanWithTheChosenSuitesAndTheirPoints()
        {
            var store = VsoStandIn.Store;
            var source = store.TestPlans.First();
            var regression = store.TestSuites.First(x => x.PlanId == source.Id && x.Name == "Regression");
            // Only the Regression suite is chosen, so the copy should hold its root suite and that
            // one suite.
            var result = Project().CopyTestPlan(new CopyTestPlanParam { SourceTestPlanId = source.Id, SuiteIds = new List<int> { regression.Id }, TestPlanName = "Sign-in plan copy" });
            Assert.Equal(OperationStatusTypes.Success, result.OperationStatus);
            var copy = store.TestPlans.Single(p => p.Name == "Sign-in plan copy");
            Assert.Equal("Test Plan", store.GetWorkItem(copy.Id).Current["System.WorkItemType"]);
            var suites = store.TestSuites.Where(x => x.PlanId == copy.Id).ToList();
            // The copy's root suite takes the new plan's name.
            Assert.Equal(new[] { "Sign-in plan copy", "Regression" }, suites.Select(x => x.Name));
            Assert.Equal(regression.TestCaseIds, store.TestPoints.Where(p => p.SuiteId == suites[1].Id).Select(p => p.TestCaseId));
            // A source plan id of 999 matches no plan and must give Failed, not an exception.
            Assert.Equal(OperationStatusTypes.Failed, Project().CopyTestPlan(new CopyTestPlanParam { SourceTestPlanId = 999, TestPlanName = "none" }).OperationStatus);
        }

        [Fact]
        public void StepsXmlGivesTheActionsAndExpectedResults()
        {
            var steps = Project().GetTestCaseStepsFromTestProjectWebAPI((string)VsoStandIn.Store.WorkItems.First(w => (string)w.Revisions[0]["System.Title"] == "Sign in with a valid password").Current["Microsoft.VSTS.TCM.Steps"]).Steps;
            Assert.Equal(new[] { ("Open the sign-in page", "The page shows"), ("Enter alice / valid password", "The workspace opens") }, steps.Select(x => (x.Action, x.ExpectedResult)));
        }

        [Fact]
        public void TestApiValidationAcceptsTheSameTreesAsTheOnPremiseClient()
        {
            var trees = new[] { Def(VType.Project, Def(VType.TFolder, Def(VType.TCase))), Def(VType.SSuite), Def(VType.Plan, Def(VType.Suite)) };
            var onPremise = Tfs2017.Tfs2017ClientTests.Connect(out _).Project;
            // The on-premise client is the reference: both must accept the first two trees and
            // reject a plan with a suite under it.
            Assert.Equal(new[] { true, true, false }, trees.Select(t => onPremise.ValidationForTestApi(new List<VirtualWorkItemDefinition> { t })));
            Assert.Equal(new[] { true, true, false }, trees.Select(t => Project().ValidationForTestApi(new List<VirtualWorkItemDefinition> { t })));
        }

        [Fact]
        public void GlobalListGivesTheItemsOfTheNamedList()
        {
            Assert.Equal(new[] { "20260108.1" }, Project().GetGlobalList("Builds - " + VsoStandIn.Project));
            // An unknown list must give an empty collection; Assert.Empty fails on null.
            Assert.Empty(Project().GetGlobalList("No such list"));
        }
    }
}
