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
        /// Every level asks the same three properties, so Outcome can be read back from any item.
        /// </summary>
        static VirtualWorkItemDefinition Def(VType type, params VirtualWorkItemDefinition[] children) =>
            new VirtualWorkItemDefinition { VType = type, VProperties = new List<string> { "System.Id", "System.Title", "Outcome" }, Children = children.ToList() };

        [Fact]
        public void TestPointsAndResultsComeBackThroughTheFetchers()
        {
            var project = Tfs2017ClientTests.Connect(out _).Project;
            var plan = VsoStandIn.Store.TestPlans.First();
            // The parent ids are the plan's suites plus the plan itself.
            var ids = VsoStandIn.Store.TestSuites.Where(x => x.PlanId == plan.Id).Select(x => x.Id).Concat(new[] { plan.Id }).ToList();
            var items = project.GetVirtuaItems(Def(VType.Plan, Def(VType.Suite, Def(VType.Point), Def(VType.Run, Def(VType.TestResults)))), ids);
            string Outcome(IWorkItem i) => i.Fields["Outcome"].Value.ToString();
            var points = items.Where(i => i.Type == "Test Point").ToList();
            // The points come back in id order, 1 to 3, each with its own outcome.
            Assert.Equal(new[] { (1, "Passed"), (2, "Failed"), (3, "Active") }, points.Select(p => (p.Id, Outcome(p))));
            var results = items.Where(i => i.Type == "Test Results").ToList();
            // Result ids start at 100000, one per result, in the run's order.
            Assert.Equal(new[] { (100000, "Passed"), (100001, "Failed") }, results.Select(r => (r.Id, Outcome(r))));
            // A result's title is the run's title, " / ", then the test case's title.
            Assert.Equal("Sign-in run / Sign in with a wrong password", results[1].Title);
            Assert.Contains(items, i => i.Type == "Test Plan" && i.Title == "Sign-in plan");
        }

        [Fact]
        public void RequirementsComeBackWithNoParentItems()
        {
            var project = Tfs2017ClientTests.Connect(out _).Project;
            // Requirements need no parent ids: an empty list still returns them.
            var items = project.GetVirtuaItems(Def(VType.Requirement), new List<int>());
            Assert.Contains(items, i => i.Title == "User signs in with a password");
        }

        [Fact]
        public void PointsOfOtherConfigurationsAreLeftOut()
        {
            var project = Tfs2017ClientTests.Connect(out _).Project;
            var plan = VsoStandIn.Store.TestPlans.First();
            var ids = VsoStandIn.Store.TestSuites.Where(x => x.PlanId == plan.Id).Select(x => x.Id).Concat(new[] { plan.Id }).ToList();
            // Counts the points returned when only the given configurations are asked for.
            int Points(params int[] configs)
            {
                var point = Def(VType.Point);
                point.TestConfigs = configs.ToList();
                return project.GetVirtuaItems(Def(VType.Plan, Def(VType.Suite, point)), ids).Count(i => i.Type == "Test Point");
            }
            // All three points are in configuration 1, so any list holding 1 gives 3 in any order,
            // and configuration 2 alone gives 0.
            Assert.Equal(3, Points(2, 1));
            Assert.Equal(0, Points(2));
            Assert.Equal(3, Points(1));
        }
    }
}
