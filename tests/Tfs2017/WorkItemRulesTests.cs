/*
 * Tests the host's rules as seen through the TFS 2017 client. A save from a stale revision is
 * refused, and a save with no change writes no revision. Update ids count saves, and an update's
 * links are named by their link type end. Queries resolve @Me and @Project, a @CurrentIteration +
 * 1 clause with no next iteration still leaves the other clause answered, and the typed horizontal
 * matrix follows the given link types row by row. Each test connects through
 * Tfs2017ClientTests.Connect, and VsoStandIn.InSample filters reads so that items other tests
 * create do not change the expected lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTo.Tests.Vso;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;
using Xunit;

namespace torneTo.Tests.Tfs2017
{
    /// <summary>The host's rules for saves, revisions, queries and traceability, through 010's client over the stand-in.</summary>
    public class WorkItemRulesTests
    {
        [Fact]
        public void AStaleRevisionIsRefusedAndASaveWithoutChangeWritesNoRevision()
        {
            IWIProject project = Tfs2017ClientTests.Connect(out _).Project;
            IWorkItem task = project.CreateNewWorkItem("Task");
            task.Title = "Rules task";
            // Saving a new item gives it its id as revision 1, and the History save below makes
            // revision 2.
            Assert.Equal(OperationStatusTypes.Success, task.Save(true).OperationStatus);
            int id = task.Id;
            task.History = "Started.";
            Assert.Equal(OperationStatusTypes.Success, task.Save(true).OperationStatus);

            // Revision 1 had no Description, and it reads as an empty string.
            IWorkItem stale = project.GetItem(id, 1);
            Assert.Equal("", stale["System.Description"]);
            stale.Title = "Edited from revision 1";
            // Saving from revision 1 after revision 2 exists is refused.
            Assert.Equal(OperationStatusTypes.Failed, stale.Save(true).OperationStatus);

            IWorkItem latest = project.GetItem(id, 2);
            // The history is cleared and the title is set to its current value, so nothing changes
            // and no revision 3 is written, which is why GetItem returns null.
            latest.History = "";
            latest.Title = "Rules task";
            latest.Save(true);
            Assert.Null(project.GetItem(id, 3));
            latest.Title = "Rules task, renamed";
            Assert.Equal(OperationStatusTypes.Success, latest.Save(true).OperationStatus);
            // Only the real rename makes revision 3, so the store holds three revisions.
            Assert.Equal(3, VsoStandIn.Store.GetWorkItem(id).Revisions.Count);
            Assert.Equal("Rules task, renamed", project.GetItem(id, 3).Title);
        }

        [Fact]
        public void TheLatestUpdateIdFollowsASave()
        {
            IWIProject project = Tfs2017ClientTests.Connect(out _).Project;
            IWorkItem task = project.CreateNewWorkItem("Task");
            task.Title = "Update id task";
            Assert.Equal(OperationStatusTypes.Success, task.Save(true).OperationStatus);
            // The request lists the item's id with a date and no earlier update id. The call
            // returns a map from id to the item's latest update id.
            var latest = new List<Tuple<int, DateTime, int?, DateTime?>> { Tuple.Create(task.Id, DateTime.Now, (int?)null, (DateTime?)null) };
            int first = project.GetWorkItemsUpdateIds(latest)[task.Id];
            task.Title = "Update id task, renamed";
            Assert.Equal(OperationStatusTypes.Success, task.Save(true).OperationStatus);
            // One save raises the update id by exactly one.
            Assert.Equal(first + 1, project.GetWorkItemsUpdateIds(latest)[task.Id]);
        }

        [Fact]
        public void AnUpdatesLinksAreNamedByTheirLinkTypeEnd()
        {
            IWIProject project = Tfs2017ClientTests.Connect(out _).Project;
            int story = Tfs2017ClientTests.Id("User signs in with a password");
            // As the baseline difference report reads them: the links of the story up to its third update.
            WorkItemUpdateIdCollection links = Assert.Single(project.GetWorkItemLinksByUpdateId(new List<Tuple<int, int>> { Tuple.Create(story, 3) }));
            // The names come in link order: one parent, one child and two test cases.
            Assert.Equal(new[] { "Parent", "Child", "Tested By", "Tested By" }, links.WorkItemUpdateIdLinkCollection.Select(l => l.LinkType));
        }

        [Fact]
        public void QueriesResolveMeAndMacrosOfAnyCase()
        {
            IWIProject project = Tfs2017ClientTests.Connect(out _).Project;
            // The sample test cases come back in store order.
            Assert.Equal(new[] { "Sign in with a valid password", "Sign in with a wrong password" }, project.GetItems("Test Case").Where(w => VsoStandIn.InSample(w.Id)).Select(w => w.Title));
            // @Me resolves to the signed-in user and @Project to the connected project. Among the
            // sample items she created, the only Feature is "Sign-in".
            IList<IWorkItem> mine = project.GetWorkItemsByQuery("SELECT [System.Id] FROM WorkItems WHERE [System.TeamProject] = @Project AND [System.CreatedBy] = @Me AND [System.WorkItemType] = 'Feature'");
            IWorkItem feature = Assert.Single(mine, w => VsoStandIn.InSample(w.Id));
            Assert.Equal("Sign-in", feature.Title);
            // The assigned user reads as the display name, without the address.
            Assert.Equal("Alice Admin", feature["System.AssignedTo"]);
        }

        [Fact]
        public void AQueryForTheIterationAfterTheLastStillAnswersItsOtherClause()
        {
            // A team of the second project whose current iteration is the project's last root iteration.
            const string second = AzureDevOpsStandIn.HostStore.SecondProject;
            var store = VsoStandIn.Store;
            Guid team = Guid.NewGuid();
            lock (store)
            {
                // Sprint 3 runs from yesterday to 13 days from now, so it is current, and it is
                // the new team's only iteration.
                store.Nodes.Add(new AzureDevOpsStandIn.NodeRecord { Id = store.Nodes.Max(n => n.Id) + 1, Identifier = Guid.NewGuid(), Project = second, StructureType = "Iteration", Path = second + "\\Sprint 3", StartDate = DateTime.UtcNow.AddDays(-1), FinishDate = DateTime.UtcNow.AddDays(13) });
                store.Teams.Add(new AzureDevOpsStandIn.TeamRecord { Id = team, Project = second, Name = "Release Team", DefaultArea = second, Members = { "alice" }, Iterations = { second + "\\Sprint 3" } });
                store.Save();
            }
            // The task is created after the lock is released, through Update, which gives it its
            // id.
            int id = store.Update(0, "Task", second, new Dictionary<string, object> { ["System.Title"] = "Ship the release" }, null, null, "alice", false).Id;

            IWIProject project = Tfs2017ClientTests.Connect(out _, project: second).Project;
            // The team is named by its id inside <id:...>. The + 1 asks for the iteration after
            // the current one, and the query must still return the item that the id clause
            // matches.
            IList<IWorkItem> found = project.GetWorkItemsByQuery("SELECT [System.Id] FROM WorkItems WHERE [System.TeamProject] = @Project AND ([System.Id] = " + id
                + " OR [System.IterationPath] = @CurrentIteration('[SecondProject]\\Release Team <id:" + team + ">') + 1)");
            // Exactly the one task comes back.
            Assert.Equal(new[] { id }, found.Select(w => w.Id));
        }

        [Fact]
        public void TheTypedHorizontalMatrixListsEachRowsLinks()
        {
            IWIProject project = Tfs2017ClientTests.Connect(out _).Project;
            // Each row names a type and the link type that leads to it from the row above. The
            // first row's empty string becomes an empty list.
            var rows = new[] { ("Feature", ""), ("User Story", "System.LinkTypes.Hierarchy-Forward"), ("Test Case", "Microsoft.VSTS.Common.TestedBy-Forward") }
                .Select(r => new HorizontalMatrixCustomField { WiType = r.Item1, LinkTypes = r.Item2 == "" ? new List<string>() : new List<string> { r.Item2 }, CustomFields = new List<string>(), IsDefaultAreaIteration = true }).ToList();
            // Exactly one Feature row from the sample data is expected.
            HorizontalMatrixWIModel feature = Assert.Single(project.GetHorizontalMatrixDataSource(rows), row => VsoStandIn.InSample(row.id));
            // The feature's sample user stories come back in order, and the first story's links
            // are its two test cases.
            Assert.Equal(new[] { "User signs in with a password", "User resets the password" }, feature.links.Where(l => VsoStandIn.InSample(l.id)).Select(l => l.title));
            Assert.Equal(new[] { "Sign in with a valid password", "Sign in with a wrong password" }, feature.links[0].links.Select(l => l.title));
        }
    }
}
