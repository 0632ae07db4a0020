using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using AzureDevOpsStandIn;
using Integration.TFS.Common;
using torneTo.Tests.Vso;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;
using Xunit;

namespace torneTo.Tests.Tfs2017
{
    /// <summary>010's object-model client over the Azure DevOps stand-in, signed in as the sample user.</summary>
    public class Tfs2017ClientTests
    {
        /// <summary>
        /// Credentials are set before Connect is called, and Connect is given the collection URI,
        /// the project name, the project's id from the store and a team named after the project. A
        /// wrong password does not throw: it comes back in result as Failed, and the client is
        /// still returned.
        /// </summary>
        internal static ITFSClient Connect(out OperationResult result, string password = "alice-pass", string project = VsoStandIn.Project)
        {
            var store = VsoStandIn.Store;
            var client = TFSFactory.GetTFSClient();
            client.ActiveCredentials = new NetworkCredential("alice", password, "SAMPLE");
            result = client.Connect(VsoStandIn.Collection.ToString(), project, store.FindProject(project).Id.ToString(), project + " Team", null, false, false);
            return client;
        }
        /// <summary>
        /// The match is on revision 0, so a later rename does not change the lookup. First throws
        /// when no item has that title, and when titles repeat, the first item in store order wins.
        /// </summary>
        internal static int Id(string title) => VsoStandIn.Store.WorkItems.First(w => (string)w.Revisions[0]["System.Title"] == title).Id;

        [Fact]
        public void ConnectsAndReadsAWorkItemWithItsLinksAndRevisions()
        {
            var client = Connect(out var ok);
            Assert.Equal(OperationStatusTypes.Success, ok.OperationStatus);
            Assert.IsType<Integration.TFS.TFS2017.Implementation.TFSClient>(client);

            // rev is the store's revision count, so GetItem reads the latest revision. For
            // example, with three revisions it asks for revision 3, and the links are compared
            // with Revisions[2].
            int id = Id("User signs in with a password"), rev = VsoStandIn.Store.WorkItems.First(w => w.Id == id).Revisions.Count;
            var item = client.Project.GetItem(id, rev);
            Assert.Equal("User signs in with a password", item.Title);
            // Other tests may link items to the story (feedback requests, reviews): the links of the revision read.
            Assert.Equal(VsoStandIn.Store.WorkItems.First(w => w.Id == id).Revisions[rev - 1].Relations.Count, item.Links.Count);
            Assert.Equal(rev, item.Revisions.Count);

            // The client this returns is thrown away, and only the status of the refused sign-in
            // is checked.
            Connect(out var refused, "wrong");
            Assert.Equal(OperationStatusTypes.Failed, refused.OperationStatus);
        }

        /// <summary>An external link (a changeset's) is read by index as any other link, and the collection finds it.</summary>
        [Fact]
        public void AChangesetLinkIsReadByIndex()
        {
            var client = Connect(out _);
            // The Task is written straight to the store with a single ArtifactLink relation that
            // carries a name attribute, so its revision 1 has exactly one link.
            var changeset = new RelationRecord { Rel = "ArtifactLink", Url = "vstfs:///VersionControl/Changeset/1", Attributes = { ["name"] = "Fixed in Changeset" } };
            int id = VsoStandIn.Store.Update(0, "Task", VsoStandIn.Project, new Dictionary<string, object> { ["System.Title"] = "Fixed in changeset 1" }, new[] { changeset }, null, "Alice Admin <alice@sample.local>").Id;

            ILinkCollection links = client.Project.GetItem(id, 1).Links;
            // Assert.Single over the indexes 0..Count-1 checks that there is exactly one link and
            // yields index 0, which is then read through the indexer.
            ILink link = links[Assert.Single(Enumerable.Range(0, links.Count))];
            Assert.NotNull(link);
            Assert.True(links.Contains(link));
        }

        /// <summary>The process templates of the collection are listed for the signed-in user, with a password or a token.</summary>
        [Fact]
        public void ProcessTemplatesAreListedWithTheCallersCredentialsOrToken()
        {
            // The utility comes from a fresh client that is never connected, and the credentials
            // or the token are passed with each call instead.
            var utility = TFSFactory.GetTFSClient().GetTfsUtility();
            Guid collection = VsoStandIn.Store.Collections.Single(c => c.Name == "DefaultCollection").Id;
            var byPassword = utility.GetProcessTemplatesOfCollection(new Uri("http://127.0.0.1/tfs/"), collection, new NetworkCredential("alice", "alice-pass", "SAMPLE"), null);
            var byToken = utility.GetProcessTemplatesOfCollection(new Uri("http://127.0.0.1/tfs/"), collection, null, VsoStandIn.Token);
            Assert.Equal(OperationStatusTypes.Success, byPassword.OperationStatus);
            Assert.Contains("Agile", (string[])byPassword.Tag);
            // The token call must list the same templates, in the same order, as the password
            // call.
            Assert.Equal((string[])byPassword.Tag, (string[])byToken.Tag);
        }

        [Fact]
        public void TestResultsByTestCaseIdsGiveEachTestCaseItsTitleAndResults()
        {
            var project = Connect(out _).Project;
            int tc1 = Id("Sign in with a valid password");
            // The query runner is not public, so it is looked up by name in the client's assembly.
            // It is built from the project's private _teamProjectCollection and its credentials,
            // and its non-public method is invoked by reflection. Renaming any of these members
            // breaks the test at run time rather than at compile time.
            var runnerType = project.GetType().Assembly.GetType("Integration.TFS.TFS2017.Implementation.QueryRunnerForTestManagementProject");
            var collection = (Microsoft.TeamFoundation.Client.TfsTeamProjectCollection)project.GetType().GetField("_teamProjectCollection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(project);
            var runner = Activator.CreateInstance(runnerType, collection, VsoStandIn.Project, project, collection.Credentials);
            var cases = (TestCaseDetailedCollection)runnerType.GetMethod("GetTestResultFromTestResultTableModel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(runner, new object[] { new List<int> { tc1 } });
            var testCase = Assert.Single(cases);
            Assert.Equal((tc1, "Sign in with a valid password"), (testCase.TestCaseID, testCase.Title));
            // Tuple equality checks all five fields of one result at once, and Contains allows
            // other results for the same test case.
            Assert.Contains(testCase.TestCaseResults, r => (r.TestPointId, r.TestResultId, r.TestRunId, r.Outcome, r.ConfigurationName) == (1, 100000, 1, "Passed", "Windows 10"));
        }
    }
}
