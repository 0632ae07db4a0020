/*
 * Tests the link queries against the sample work items, in three ways. A tree query follows
 * Hierarchy-Forward links row type by row type. A flat query's child items carry the name of their
 * link. A type matrix, filtered by area and iteration, pairs stories with test cases and their
 * outcomes. Each test connects a project with Tfs2017ClientTests.Connect and looks up sample items
 * by title with Tfs2017ClientTests.Id. Rows and links are then narrowed with VsoStandIn.InSample,
 * so other items in the store do not change what is counted.
 */
using System.Collections.Generic;
using System.Linq;
using torneTo.Tests.Vso;
using torneTo.Web.Common;
using Xunit;

namespace torneTo.Tests.Tfs2017
{
    /// <summary>010's link queries (QueryRunnerForTraceability) over the stand-in's sample tree.</summary>
    public class TraceabilityTests
    {
        [Fact]
        public void TreeQueryReturnsTheSampleTree()
        {
            var project = Tfs2017ClientTests.Connect(out _).Project;
            var query = VsoStandIn.Store.Queries.First(q => q.Path == "Shared Queries/Backlog Tree");
            // The matrix has one custom row per type, in the order Feature, User Story, Task, and
            // each row follows only Hierarchy-Forward links and asks for no extra fields, so the
            // result nests feature, then stories, then tasks.
            var tree = project.GetHorizontalMatrixDataSource(new HorizontalMatrixQueryTypeField { QueryGuid = query.Id, ApplyToAllLinks = true, CustomRows = new[] { "Feature", "User Story", "Task" }.Select(t => new HorizontalMatrixCustomField { WiType = t, LinkTypes = new List<string> { "System.LinkTypes.Hierarchy-Forward" }, CustomFields = new List<string>() }).ToList() });
            // Assert.Single with a predicate fails unless exactly one top-level row belongs to the
            // sample; that row is the feature.
            var feature = Assert.Single(tree, row => VsoStandIn.InSample(row.id));
            // The sample stories must come in this order, so the order of the feature's links is
            // part of what is checked.
            Assert.Equal(new[] { "User signs in with a password", "User resets the password" }, feature.links.Where(l => VsoStandIn.InSample(l.id)).Select(l => l.title));
            // feature.links[0] is taken before any sample filtering, so the feature's first link
            // must be the sign-in story, and it must hold exactly one task.
            Assert.Equal("Build the sign-in form", Assert.Single(feature.links[0].links).title);
        }

        [Fact]
        public void QueryLinksCarryTheirLinkTypeName()
        {
            var project = Tfs2017ClientTests.Connect(out _).Project;
            var query = VsoStandIn.Store.Queries.First(q => q.Path == "Shared Queries/Stories and Tests");
            // Ids are looked up by title rather than written as fixed numbers.
            int storyId = Tfs2017ClientTests.Id("User signs in with a password"), tc1 = Tfs2017ClientTests.Id("Sign in with a valid password");
            var story = Assert.Single(project.GetWorkItemsByQuery(query.Id, false).WorkItems, w => w.Id == storyId);
            // RelationshipToParent must hold the display name of the link, "Tested By", for the
            // test case found under the story.
            Assert.Equal("Tested By", story.Children.First(c => c.Id == tc1).RelationshipToParent);
        }

        [Fact]
        public void TypeMatrixHoldsTheItemsUnderItsAreaAndIteration()
        {
            var project = Tfs2017ClientTests.Connect(out _).Project;
            int story = Tfs2017ClientTests.Id("User signs in with a password"), tc1 = Tfs2017ClientTests.Id("Sign in with a valid password"), tc2 = Tfs2017ClientTests.Id("Sign in with a wrong password");
            // Rows are User Stories and columns are Test Cases, joined by TestedBy-Forward; the
            // "Under" operator admits items in sub-areas and sub-iterations of the given paths.
            var grid = project.GetTraceabilityDataSource(new TraceabilityMatrixCustomeFields { rowWIType = "User Story", colWIType = "Test Case", linkTypes = new List<string> { "Microsoft.VSTS.Common.TestedBy-Forward" },
                areaOperator = "Under", areaPath = "SampleProject\\Web", iterationOperator = "Under", iterationPath = "SampleProject\\Sprint 1" });
            // The password reset story is of Sprint 2.
            var row = Assert.Single(grid.rowDataSource, r => VsoStandIn.InSample(r.id));
            Assert.Equal(story, row.id);
            // The ids are sorted before comparing, so the order of the links does not matter.
            Assert.Equal(new[] { tc1, tc2 }, row.links.Select(l => l.id).OrderBy(i => i));
            Assert.Equal(new[] { tc1, tc2 }, grid.columnDataSource.Select(c => c.id).Where(VsoStandIn.InSample).OrderBy(i => i));
            // Each test case's result, keyed by test case: the order of the ids in the results' query makes no difference.
            var results = grid.testResults.Where(r => r.LinkedWorkItemId == story).ToDictionary(r => r.TestCaseID, r => string.Join(",", r.TestResults.Select(t => t.Outcome)));
            // Dictionary equality compares key and value pairs without regard to order; each value
            // is the outcomes joined with commas, so a single "Passed" or "Failed" means each test
            // case has exactly one result.
            Assert.Equal(new Dictionary<int, string> { [tc1] = "Passed", [tc2] = "Failed" }, results);
        }
    }
}
