/*
 * Checks the VsoTfsClient REST client, its TFSUtility helpers and a bulk CreateWorkItemsAsync on
 * WorkItemTrackingHttpClient against the local Azure DevOps store exposed by VsoStandIn. Most
 * tests sign in through Connect as the sample user with its token, then create, update, query or
 * link work items and read them back through the project to see what the store kept. Other tests
 * add items to the same store, so checks on sample data filter with VsoStandIn.InSample and find
 * items by their first-revision title through Id. Creation calls that the server refuses run with
 * a 30-second timeout, so a call that never ends fails the test instead of hanging the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Integration.TFS.TFSVSO.Classes;
using Integration.TFS.TFSVSO.Implementation;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.OAuth;
using Microsoft.VisualStudio.Services.WebApi.Patch;
using Microsoft.VisualStudio.Services.WebApi.Patch.Json;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;
using Xunit;

namespace torneTo.Tests.Vso
{
    /// <summary>011's REST client over the Azure DevOps stand-in, signed in as the sample user.</summary>
    public class VsoClientTests
    {
        /// <summary>
        /// The collection URI is kept as text because SetVsoTfsClientToken and Connect take it in
        /// that form.
        /// </summary>
        static readonly string Uri = VsoStandIn.Collection.ToString();

        /// <summary>
        /// Sets the token for the user on a new client, then connects to the sample project by
        /// name, by the id the store holds for it and by the team "&lt;project&gt; Team". The
        /// outcome goes to result, and the client is returned either way, so callers check result
        /// themselves.
        /// </summary>
        static VsoTfsClient Connect(string token, out OperationResult result, string user = "alice@sample.local")
        {
            var store = VsoStandIn.Store;
            var client = new VsoTfsClient();
            client.SetVsoTfsClientToken(Uri, user, token);
            result = client.Connect(Uri, VsoStandIn.Project, store.FindProject(VsoStandIn.Project).Id.ToString(), VsoStandIn.Project + " Team", null, true, false, token);
            return client;
        }
        /// <summary>
        /// Matching on the first revision's title means later title edits do not hide an item;
        /// First throws if no item has that title.
        /// </summary>
        static int Id(string title) => VsoStandIn.Store.WorkItems.First(w => (string)w.Revisions[0]["System.Title"] == title).Id;

        [Fact]
        public void ConnectsWithTheSampleUserAndRefusesAWrongPassword()
        {
            var client = Connect(VsoStandIn.Token, out var ok);
            Assert.Equal(OperationStatusTypes.Success, ok.OperationStatus);
            Assert.True(client.IsConnected);
            Assert.Equal(VsoStandIn.Project, client.Project.Name);

            // A wrong token for another user must fail to connect; the client from the good
            // connection is the one used afterwards.
            Connect("not-a-token", out var refused, "mallory@sample.local");
            Assert.Equal(OperationStatusTypes.Failed, refused.OperationStatus);
            var utility = client.GetTfsUtility();
            // Credentials are valid with only the token and no network credential, and invalid
            // with an empty user, a wrong password and no token.
            Assert.Equal(OperationStatusTypes.Success, utility.ValidateCredentials(VsoStandIn.Collection, null, VsoStandIn.Token).OperationStatus);
            Assert.Equal(OperationStatusTypes.Failed, utility.ValidateCredentials(VsoStandIn.Collection, new NetworkCredential("", "alice-pass-wrong"), null).OperationStatus);
        }

        [Fact]
        public void WorkItemUpdateMakesARevisionTheHistoryShows()
        {
            var project = Connect(VsoStandIn.Token, out _).Project;
            // The new Task saves as revision 1, and the state change below saves as revision 2.
            var created = project.CreateNewWorkItem("Task");
            created.Fields["System.Title"].Value = "Write the sign-out form";
            Assert.Equal(OperationStatusTypes.Success, created.Save().OperationStatus);

            var item = project.GetItem(created.Id, 0);
            item.Fields["System.State"].Value = "Active";
            Assert.Equal(OperationStatusTypes.Success, item.Save().OperationStatus);

            // The item is read again after both saves, so the history comes from the store; the
            // first revision is expected in state New although the test never set it.
            var history = project.GetItem(created.Id, 0).Revisions;
            Assert.Equal(2, history.Count);
            Assert.Equal("New", history[0].Fields["System.State"].Value);
            Assert.Equal("Active", history[1].Fields["System.State"].Value);
            // ChangedBy holds the display name followed by the address in angle brackets.
            Assert.Equal("Alice Admin <alice@sample.local>", history[1].Fields["System.ChangedBy"].Value);
            Assert.Equal(new[] { 1, 2 }, project.GetWorkItemUpdates(created.Id).Select(u => u.Rev));
        }

        [Fact]
        public void AStoredTreeQueryKeepsItsHierarchy()
        {
            var project = Connect(VsoStandIn.Token, out _).Project;
            // The stored query is looked up by path and run by its id; a tree query must report
            // IsTree and nest children under their parents.
            IWIQueryResult tree = project.GetWorkItemsByQuery(VsoStandIn.Store.Queries.First(q => q.Path == "Shared Queries/Backlog Tree").Id, false);

            Assert.True(tree.IsTree);
            // Exactly one top-level item comes from the sample; its sample children must be the
            // two password stories, in this order.
            IWorkItem feature = Assert.Single(tree.WorkItems, w => VsoStandIn.InSample(w.Id));
            Assert.Equal(new[] { Id("User signs in with a password"), Id("User resets the password") }, feature.Children.Select(w => w.Id).Where(VsoStandIn.InSample));
        }

        [Fact]
        public void TraceabilityQueryReturnsTheLinkedItems()
        {
            var client = Connect(VsoStandIn.Token, out _);
            var project = (VsoWIProject)client.Project;
            // The runner addresses the server by the collection URI only and uses the project's
            // relation types and the signed-in user.
            var runner = new VsoQueryRunnerForTraceability(new WITrackingHttpClientParam { BaseUri = TFSUtility.GetServerUriWithCollectionOnly(Uri), UserEmailAddress = "alice@sample.local" }, project, project.RelationTypes, client.User);
            Guid Query(string path) => VsoStandIn.Store.Queries.First(q => q.Path == path).Id;
            // Rows come from the Active Stories query and columns from the Test Cases query, and a
            // cell links the two only through the forward TestedBy link.
            var grid = runner.RunQuery(new TraceabilityMatrixQueryTypeField { RowQueryGuid = Query("Shared Queries/Active Stories"), ColumnQueryGuid = Query("Shared Queries/Test Cases"), LinkTypes = new List<string> { "Microsoft.VSTS.Common.TestedBy-Forward" } });

            int story = Id("User signs in with a password"), tc1 = Id("Sign in with a valid password"), tc2 = Id("Sign in with a wrong password");
            Assert.Equal(new[] { tc1, tc2 }, grid.columnDataSource.Select(c => c.id));
            var row = Assert.Single(grid.rowDataSource);
            Assert.Equal(story, row.id);
            // Link order within a row is not fixed, so the ids are sorted before comparison; the
            // columns keep the query's order.
            Assert.Equal(new[] { tc1, tc2 }, row.links.Select(l => l.id).OrderBy(i => i));
        }

        [Fact]
        public void RemovingALinkKeepsTheAttachmentBeforeIt()
        {
            var project = Connect(VsoStandIn.Token, out _).Project;
            var created = project.CreateNewWorkItem("Task");
            created.Fields["System.Title"].Value = "Attach the sign-in log";
            // A unique temp file name keeps repeated runs from sharing one file.
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sign-in-" + Guid.NewGuid().ToString("N") + ".log");
            System.IO.File.WriteAllText(file, "alice signed in");
            // Add returns the new attachment's index, which is 0 for the first one.
            Assert.Equal(0, created.Attachments.Add(file));
            Assert.Equal(OperationStatusTypes.Success, created.Save().OperationStatus);

            var item = project.GetItem(created.Id, 0);
            Assert.Equal(OperationStatusTypes.Success, item.Links.AddHyperlinkLinkInWorkItem(item.Id, "http://example.com/sign-in", "spec").OperationStatus);
            // No Save follows RemoveAt; the reload below expects the removal to be stored already
            // and the attachment added before the link to still be there.
            item.Links.RemoveAt(0);

            item = project.GetItem(created.Id, 0);
            Assert.Equal(1, item.Attachments.Count);
            Assert.Equal(0, item.Links.Count);
        }

        [Fact]
        public void AnOnPremisesServerWithoutATfsFolderIsAddressedByItsHost()
        {
            // Without a tfs folder, a bare host and a host followed by a collection name both
            // reduce to the host root with a trailing slash.
            Assert.Equal("http://127.0.0.1:8080/", TFSUtility.GetServerUriWithServerOnly("http://127.0.0.1:8080/").ToString());
            Assert.Equal("http://127.0.0.1:8080/", TFSUtility.GetServerUriWithServerOnly("http://127.0.0.1:8080/Sample Collection").ToString());
        }

        [Fact]
        public void AnOnPremisesServerNamedTfsKeepsItsHostBeforeTheTfsFolder()
        {
            // A host followed by a tfs folder keeps that folder and drops the collection, with no
            // trailing slash.
            Assert.Equal("http://tfs.sample.local/tfs", TFSUtility.GetServerUriWithServerOnly("http://tfs.sample.local/tfs/DefaultCollection").ToString());
        }

        [Fact]
        public void AHyperlinkSavedWithoutALockReadsAsUnlocked()
        {
            var project = Connect(VsoStandIn.Token, out _).Project;
            var created = project.CreateNewWorkItem("Task");
            created.Fields["System.Title"].Value = "Link the sign-in spec";
            Assert.Equal(OperationStatusTypes.Success, created.Save().OperationStatus);
            // The link is added on a freshly read copy with no lock requested, and the next read
            // must report it as unlocked.
            Assert.Equal(OperationStatusTypes.Success, project.GetItem(created.Id, 0).Links.AddHyperlinkLinkInWorkItem(created.Id, "http://example.com/sign-in", "spec").OperationStatus);

            var links = project.GetItem(created.Id, 0).Links;
            Assert.Equal(1, links.Count);
            Assert.False(links[0].IsLocked);
        }

        [Fact]
        public void CreatingATaskInAStateItsTypeLacksComesToAnEnd()
        {
            // The document asks for the state Resolved, which the test expects the Task type to
            // refuse; the call must still return, with a failure.
            AssertCreatingATaskComesToAnEndUnmade(new JsonPatchDocument
            {
                new JsonPatchOperation { Operation = Operation.Add, Path = "/fields/System.Title", Value = "Close the sign-in task" },
                new JsonPatchOperation { Operation = Operation.Add, Path = "/fields/System.State", Value = "Resolved" }
            });
        }

        [Fact]
        public void CreatingATaskWhoseFieldOfAnotherTypeIsRefusedComesToAnEnd()
        {
            // The server refuses the tags (plain text, a type with no default) on each try.
            AssertCreatingATaskComesToAnEndUnmade(new JsonPatchDocument
            {
                new JsonPatchOperation { Operation = Operation.Add, Path = "/fields/System.Title", Value = "Tag the sign-in task" },
                new JsonPatchOperation { Operation = Operation.Test, Path = "/fields/System.Tags", Value = "sign-in" }
            });
        }

        /// <summary>Creates a task from <paramref name="doc"/>, which the server refuses, and checks that the call ends within 30 s, unmade, with the task's failure.</summary>
        private static void AssertCreatingATaskComesToAnEndUnmade(JsonPatchDocument doc)
        {
            var http = new WorkItemTrackingHttpClient(VsoStandIn.Collection, new VssCredentials(new VssOAuthAccessTokenCredential(VsoStandIn.Token)));
            // The field list is given per type name, here only for Task, as the server's
            // GetFieldsAsync returns it.
            var fields = new Dictionary<string, List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemField>> { ["Task"] = http.GetFieldsAsync().Result };
            // Task.Run lets Wait give up after 30 seconds, so a call that never returns fails the
            // assertion instead of blocking the run.
            var create = System.Threading.Tasks.Task.Run(() => http.CreateWorkItemsAsync(new Dictionary<string, string>(), VsoStandIn.Store.FindProject(VsoStandIn.Project).Id, new List<string> { "Task" }, new List<JsonPatchDocument> { doc }, fields, null));

            Assert.True(create.Wait(30000));
            // One document yields one result, and that result must be Failed.
            Assert.Equal(OperationStatusTypes.Failed, Assert.Single(create.Result).OperationStatus);
        }

        [Fact]
        public void CreatingAWorkItemOfATypeTheProjectLacksAnswersItsFailure()
        {
            var http = new WorkItemTrackingHttpClient(VsoStandIn.Collection, new VssCredentials(new VssOAuthAccessTokenCredential(VsoStandIn.Token)));
            var doc = new JsonPatchDocument { new JsonPatchOperation { Operation = Operation.Add, Path = "/fields/System.Title", Value = "Plan the sign-in epic" } };
            // The project is expected to have no Epic type; an empty field map is passed, and the
            // single result must be Failed.
            var results = http.CreateWorkItemsAsync(new Dictionary<string, string>(), VsoStandIn.Store.FindProject(VsoStandIn.Project).Id, new List<string> { "Epic" }, new List<JsonPatchDocument> { doc }, new Dictionary<string, List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemField>>(), null);
            Assert.Equal(OperationStatusTypes.Failed, Assert.Single(results).OperationStatus);
        }

        [Fact]
        public void UsersAreFoundForEveryDisplayName()
        {
            var client = Connect(VsoStandIn.Token, out _);
            var names = new[] { "Alice Admin", "Bob Tester" };
            // Users must come back in the order of the names asked for, one user per name.
            Assert.Equal(names, client.GetTfsUsersByDisplayNames(names).Select(u => u.DisplayName));
        }
    }
}
