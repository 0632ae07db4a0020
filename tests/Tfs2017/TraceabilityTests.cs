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
            var tree = project.GetHorizontalMatrixDataSource(new HorizontalMatrixQueryTypeField { QueryGuid = query.Id, ApplyToAllLinks = true, CustomRows = new[] { "Feature", "User Story", "Task" }.Select(t => new HorizontalMatrixCustomField { WiType = t, LinkTypes = new List<string> { "System.LinkTypes.Hierarchy-Forward" }, CustomFields = new List<string>() }).ToList() });
            var feature = tree.Single(item => item.id == 1); // other tests of the run add features of their own (a version package's root)
            // Other tests of the run add stories to the sample's feature in the same store: the sample's own stories are read.
            string[] stories = { "User signs in with a password", "User resets the password" };
            Assert.Equal(stories, feature.links.Select(l => l.title).Where(stories.Contains));
            Assert.Equal("Build the sign-in form", Assert.Single(feature.links[0].links).title);
        }
    }
}
