using System.Linq;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.OAuth;
using Xunit;

namespace torneTo.Tests.Vso
{
    /// <summary>The WIQL shapes that 010 and 011 build, run through the REST client on the sample.</summary>
    public class WiqlShapesTests
    {
        static WorkItemQueryResult Run(string wiql)
        {
            var store = VsoStandIn.Store;
            return new WorkItemTrackingHttpClient(VsoStandIn.Collection, new VssCredentials(new VssOAuthAccessTokenCredential(VsoStandIn.Token)))
                .QueryByWiqlAsync(new Wiql { Query = wiql }, VsoStandIn.Project).Result;
        }
        static int Id(string title) => VsoStandIn.Store.WorkItems.First(w => (string)w.Revisions[0]["System.Title"] == title).Id;

        [Fact]
        public void FlatQueriesSelectByIdsAreaEverAndAsOf()
        {
            int feature = Id("Sign-in"), story = Id("User signs in with a password"), reset = Id("User resets the password");
            Assert.Equal(new[] { feature, story }, Run($"SELECT [System.Id], [System.Title] FROM WorkItem WHERE ([System.Id] In ({story},{feature})) ORDER BY [System.Id]").WorkItems.Select(w => w.Id));
            var web = Run("SELECT [System.Id] FROM WorkItems WHERE [System.TeamProject] = @project AND [System.AreaPath] UNDER 'SampleProject\\Web' AND NOT [System.WorkItemType] IN ('Task', 'Test Case')").WorkItems.Select(w => w.Id).Where(VsoStandIn.InSample);
            Assert.Equal(new[] { story, reset }, web);
            Assert.Equal(new[] { story, reset }, Run("SELECT [System.Id] FROM workitems WHERE [System.WorkItemType] IN GROUP 'Microsoft.RequirementCategory' AND [System.State] EVER 'New' ORDER BY [System.Title] DESC").WorkItems.Select(w => w.Id).Where(VsoStandIn.InSample));
            const string active = "SELECT [System.Id] FROM WorkItems WHERE [System.WorkItemType] = 'User Story' AND [System.State] = 'Active'";
            Assert.Contains(story, Run(active).WorkItems.Select(w => w.Id));
            Assert.Empty(Run(active + " ASOF '2026-01-05T16:30:00Z'").WorkItems);
        }

        [Fact]
        public void LinkQueriesFollowModes()
        {
            int feature = Id("Sign-in"), story = Id("User signs in with a password"), reset = Id("User resets the password"), task = Id("Build the sign-in form");
            int tc1 = Id("Sign in with a valid password"), tc2 = Id("Sign in with a wrong password");
            var tested = Run($"SELECT [System.Id] FROM workitemLinks WHERE [Source].[System.WorkItemType] IN GROUP 'Microsoft.TestCaseCategory' AND [Source].[System.Id] IN ({tc1},{tc2}) AND [Target].[System.WorkItemType] IN GROUP 'Microsoft.RequirementCategory' ORDER BY [System.Id] MODE(MustContain)");
            Assert.Equal(new[] { (0, tc1), (tc1, story), (0, tc2), (tc2, story) }, tested.WorkItemRelations.Select(l => (l.Source?.Id ?? 0, l.Target.Id)));
            Assert.Equal("Microsoft.VSTS.Common.TestedBy-Reverse", tested.WorkItemRelations.ElementAt(1).Rel);

            var tree = Run("SELECT [System.Id] FROM WorkItemLinks WHERE [Source].[System.TeamProject] = @project AND [Source].[System.WorkItemType] = 'Feature' AND [System.Links.LinkType] = 'System.LinkTypes.Hierarchy-Forward' AND [Target].[System.WorkItemType] <> 'Feedback Request' ORDER BY [System.Id] MODE (Recursive)");
            Assert.Equal(QueryType.Tree, tree.QueryType);
            Assert.Equal(new[] { (0, feature), (feature, story), (story, task), (feature, reset) }, tree.WorkItemRelations.Where(l => VsoStandIn.InSample(l.Target.Id)).Select(l => (l.Source?.Id ?? 0, l.Target.Id)));

            const string stories = "SELECT [System.Id] FROM WorkItemLinks WHERE ([Source].[System.WorkItemType] = 'User Story' AND [Source].[System.TeamProject] = @project) AND ([System.Links.LinkType] = 'Microsoft.VSTS.Common.TestedBy-Forward') ORDER BY [Source].[System.Id] ";
            Assert.Equal(new[] { story, reset }, Run(stories + "mode(MayContain)").WorkItemRelations.Where(l => l.Source == null).Select(l => l.Target.Id).Where(VsoStandIn.InSample));
            Assert.Equal(new[] { reset }, Run(stories + "MODE (DoesNotContain)").WorkItemRelations.Select(l => l.Target.Id).Where(VsoStandIn.InSample));
        }
    }
}
