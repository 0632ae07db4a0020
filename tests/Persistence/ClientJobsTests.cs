/*
 * Runs persistence jobs that depend on the TFS client against the sample project, reached through
 * a shared connection helper. The jobs read one item's links, batch-read items at chosen
 * revisions, store and read back an attachment, create a feedback request, and list groups with
 * their member groups. The Item helper fetches a single server element by id.
 */
using System;
using System.Linq;
using System.Text;
using torneTo.BAL;
using torneTo.Tests.BAL;
using torneTo.Tests.Vso;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Persistence;
using Xunit;

namespace torneTo.Tests.Persistence
{
    /// <summary>The jobs that rest on the TFS client and the stand-in's host rules, through the persistence server of the sample.</summary>
    public class ClientJobsTests
    {
        /// <summary>
        /// Wraps the batch Get for one id and casts its first element to the element interface.
        /// </summary>
        static IServerElement Item(IPersistenceServer server, int id) => (IServerElement)server.ServerElements.Get(new[] { id }, true, true, true, null, true, true)[0];

        [Fact]
        public void ImpactAnalysisOfAnItemWithoutDescriptionListsItsLinks()
        {
            IPersistenceServer server = ReviewRepositoryTests.Connect();
            ILinkInfoCollection links = Item(server, 2).GetAllLinks(true);
            // Each of 1, 4, 5 and 6 must appear among the linked work item ids; other ids may
            // appear too, since the link ids are passed as the superset.
            Assert.Subset(links.Where(l => l.LinkedWorkItemInfo != null).Select(l => l.LinkedWorkItemInfo.WorkItemId).ToHashSet(), new[] { 1, 4, 5, 6 }.ToHashSet());
        }

        [Fact]
        public void ABatchReadAnswersTheRevisionsThatExistAndNullForOneThatDoesNot()
        {
            // Ids and revisions are paired by position: item 1 at revision 1 and item 5 at
            // revision 99, which does not exist, so that slot is null rather than the call
            // failing.
            IServerElementBase[] items = ReviewRepositoryTests.Connect().ServerElements.GetItems(new[] { 1, 5 }, new[] { 1, 99 }, true, true, false);
            Assert.Equal(1, ((IServerElement)items[0]).Revision);
            Assert.Null(items[1]);
        }

        [Fact]
        public void AnAddedAttachmentIsReadBackWithItsBytes()
        {
            var repository = new ProjectRepository(ReviewRepositoryTests.Connect());
            string content = Convert.ToBase64String(Encoding.UTF8.GetBytes("attachment bytes"));
            var added = (AttachmentInfo)repository.AddAttachment(content, "note.txt", null, "data:text/plain;base64").Tag;
            // The base64 content decodes to 16 bytes, and the store must hold exactly that many
            // under the returned file id.
            Assert.Equal(16, VsoStandIn.Store.AttachmentContent(Guid.Parse(added.FileId)).Length);
            var read = (AttachmentInfo)repository.GetAttachmentContent(added).Tag;
            // Reading back restores the data-URL prefix passed at upload, joined to the content by
            // a comma.
            Assert.Equal("data:text/plain;base64," + content, read.Base64String);
        }

        [Fact]
        public void AFeedbackRequestIsCreatedAndAssignedToItsCreator()
        {
            IPersistenceServer server = ReviewRepositoryTests.Connect();
            OperationResult created = Item(server, 3).CreateFeedbackRequest("Feedback on the reset", "", "Web application", "http://127.0.0.1:8080/");
            Assert.Equal(OperationStatusTypes.Success, created.OperationStatus);
            // The last stored item of the feedback request type is taken as the one just created,
            // and its assignee must be the signed-in creator.
            var request = VsoStandIn.Store.WorkItems.Last(w => (string)w.Current["System.WorkItemType"] == "Feedback Request").Current;
            Assert.Equal("Alice Admin <alice@sample.local>", request["System.AssignedTo"]);
        }

        [Fact]
        public void TheGroupsComeWithTheirMemberGroups()
        {
            var groups = ReviewRepositoryTests.Connect().GetTfsGroups("5a1e0000-0000-0000-0000-000000000002", "5a1e0000-0000-0000-0000-000000000001", null);
            var validUsers = groups.Single(g => g.Name == "Project Collection Valid Users");
            // Both the names and the order of the two member groups are asserted.
            Assert.Equal(new[] { "Project Collection Administrators", "[SampleProject]\\Contributors" }, validUsers.Children.Select(c => c.Name));
            // Every group, even one with no member groups, carries a non-null Children list.
            Assert.All(groups, g => Assert.NotNull(g.Children));
        }
    }
}
