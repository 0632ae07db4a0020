/*
 * Tests the persistence server that PersistenceServerFactory builds for a Team Foundation Server
 * project. The areas covered are connection settings and credentials, work items read by id,
 * revision, stored query and as-of time, and their attachments, properties and links. They also
 * cover versioned baselines with check-out and check-in, copying stores to a secondary
 * persistence, review meta info, and group rights in the Mongo rights store. Connect is the common
 * entry point. Tests that create folders pass a team name built from a new Guid, so they work in a
 * team folder no other test uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Interfaces;
using Xunit;

namespace torneTo.Tests.Persistence
{
    /// <summary>
    /// The persistence server of the stand-in's sample project: the TFS client over the Azure DevOps
    /// stand-in and the Mongo stores over the MongoDB stand-in.
    /// </summary>
    public class PersistenceServerTests
    {
        /// <summary>
        /// A getter that builds a new dictionary on each read, so no test can alter the credentials
        /// another test receives.
        /// </summary>
        private static Dictionary<string, object> Credentials => new Dictionary<string, object> { { "CreUserName", "alice" }, { "CrePassword", "alice-pass" }, { "CreUserDomain", "SAMPLE" } };

        /// <summary>
        /// The team defaults to the shared sample team; the result is asserted Success before Tag
        /// is cast, so a failed connection shows up as a failed assert rather than an invalid cast.
        /// </summary>
        private static IPersistenceServer Connect(string team = "SampleProject Team")
        {
            var settings = new Dictionary<string, object>
            {
                { "SetServerUri", "http://127.0.0.1/tfs/DefaultCollection" },
                { "SetProjectUri", "5a1e0000-0000-0000-0000-000000000002" },
                { "SetProjectName", "SampleProject" }, { "ScRootFolder", "$/SampleProject" },
                { "applicationfolder", "torneTo" }, { "connectedteamfolder", team },
                { "connectedteamguid", "5a1e0000-0000-0000-0000-000000000003" },
                { "collectionName", "DefaultCollection" }, { "collectionId", "5a1e0000-0000-0000-0000-000000000001" }
            };
            // The same trailing null and two false arguments are used for every factory call in
            // this class.
            OperationResult result = PersistenceServerFactory.CreateServer(PersitenceServerTypes.TeamFoundationServer, settings, Credentials, Path.GetTempPath(), null, false, false);
            Assert.Equal(OperationStatusTypes.Success, result.OperationStatus);
            return (IPersistenceServer)result.Tag;
        }

        [Fact]
        public void FactoryCreatesAPersistenceServerForTheSampleProject()
        {
            IPersistenceServer server = Connect();
            Assert.Equal("SampleProject", server.GetConnectedProjectName(null));
            Assert.Equal("Alice Admin", server.TfsLoggedInUserInfo.DisplayName);
            Assert.IsAssignableFrom<ISourceControl>(server.BaselinePersistance);
            Assert.NotNull(server.ReviewPersistence);
        }

        [Fact]
        public void ItemsAskedAtRevisionMinusOneAreReadAtTheirLatest()
        {
            // As a baseline made without revisions (the API's create) reads its work items.
            var item = (IServerElement)Assert.Single(Connect().ServerElements.GetItems(new[] { 2 }, new[] { -1 }, true, true));
            // Revision -1 is read as the latest, so the returned item's revision equals the number
            // of revisions the store holds for item 2.
            Assert.Equal(torneTo.Tests.Vso.VsoStandIn.Store.GetWorkItem(2).Revisions.Count, item.Revision);
        }

        [Fact]
        public void ProjectSettingsWithoutTheProjectUriAreRefused()
        {
            // Only the server uri and project name are given; without SetProjectUri the factory
            // returns Failed with GetTFSSettings in Tag.
            var settings = new Dictionary<string, object> { { "SetServerUri", "http://127.0.0.1/tfs/DefaultCollection" }, { "SetProjectName", "SampleProject" } };
            OperationResult result = PersistenceServerFactory.CreateServer(PersitenceServerTypes.TeamFoundationServer, settings, Credentials, Path.GetTempPath(), null, false, false);
            Assert.Equal(OperationStatusTypes.Failed, result.OperationStatus);
            Assert.Equal(WAStatusCode.GetTFSSettings, result.Tag);
        }

        [Fact]
        public void BaselineFolderAndFileAreReadBackWithTheirVersions()
        {
            // A fresh team name keeps Release 1 from already existing when CreateFolder runs.
            var baseline = (ISourceControl)Connect("Team " + Guid.NewGuid().ToString("N")).BaselinePersistance;
            Assert.Equal(OperationStatusTypes.Success, baseline.ActiveRootDirectory.CreateFolder("Release 1").OperationStatus);
            var folder = (ISourceControlFolder)baseline.ActiveRootDirectory.Find("Release 1").Single();
            var added = folder.AddFile(new MemoryStream(Encoding.UTF8.GetBytes("first")), "b1.baseline", "");
            var file = (ISourceControlFile)added.Tag;
            // The changeset id of the first version, saved so that version can still be asked for
            // after the check-in moves the file on.
            string firstVersion = file.LatestChangeSetGuid;

            // Check out, update, then check in is the order that records the second version.
            Assert.Equal(OperationStatusTypes.Success, file.CheckOut(null).OperationStatus);
            file.UpdateFile(new MemoryStream(Encoding.UTF8.GetBytes("second")));
            Assert.Equal(OperationStatusTypes.Success, file.CheckIn(null).OperationStatus);

            // The file is found again from the root rather than reusing the object held above.
            var reread = (ISourceControlFile)((ISourceControlFolder)baseline.ActiveRootDirectory.Find("Release 1").Single()).Find("b1.baseline").Single();
            Assert.Equal("second", new StreamReader((Stream)reread.GetFileStream().Tag).ReadToEnd());
            // GetSpecificVersion with the saved id still yields first, even though the latest
            // contents are second.
            Assert.Equal("first", new StreamReader((Stream)reread.GetSpecificVersion(firstVersion).Tag).ReadToEnd());
        }

        /// <summary>The copy of a project's stores onto itself finds the folder's first file checked out, so that file is not copied.</summary>
        [Fact]
        public void ACopyThatCannotCheckOutAFileOfAFolderIsNotReportedAsDone()
        {
            IPersistenceServer server = Connect("Team " + Guid.NewGuid().ToString("N"));
            var folder = (ISourceControlFolder)((ISourceControl)server.SmartNotePersistance).ActiveRootDirectory.CreateFolder("Docs").Tag;
            var first = (ISourceControlFile)folder.AddFile(new MemoryStream(Encoding.UTF8.GetBytes("a")), "a.snt", "").Tag;
            folder.AddFile(new MemoryStream(Encoding.UTF8.GetBytes("b")), "b.snt", "");
            // The first file is left checked out, so the copy cannot check it out; any status
            // other than Success is accepted.
            Assert.Equal(OperationStatusTypes.Success, first.CheckOut(null).OperationStatus);

            // An empty settings dictionary is passed for the secondary persistence.
            Assert.NotEqual(OperationStatusTypes.Success, server.CopyContentsToSecondaryPersistence(new Dictionary<string, object>(), Credentials, null).OperationStatus);
        }

        /// <summary>The copy of a project's stores onto itself finds the empty folder already there.</summary>
        [Fact]
        public void ACopyOfAnEmptyFolderThatIsAlreadyThereIsDone()
        {
            IPersistenceServer server = Connect("Team " + Guid.NewGuid().ToString("N"));
            // The empty folder already exists where the copy goes, and finding it there counts as
            // done rather than as a conflict.
            Assert.Equal(OperationStatusTypes.Success, ((ISourceControl)server.SmartNotePersistance).ActiveRootDirectory.CreateFolder("Empty").OperationStatus);

            Assert.Equal(OperationStatusTypes.Success, server.CopyContentsToSecondaryPersistence(new Dictionary<string, object>(), Credentials, null).OperationStatus);
        }

        [Fact]
        public void ReviewMetaInfoIsSavedAndReadBack()
        {
            IReviewPersistence reviews = Connect().ReviewPersistence;
            // A random id of at least 100000 makes it unlikely that a review saved by an earlier
            // run is read back instead of this one.
            int reviewId = new Random().Next(100000, int.MaxValue);
            var review = new ReviewMetaInfo { Id = Guid.NewGuid(), ReviewId = reviewId, ProjectName = "SampleProject", DueDate = "2026-02-01" };
            Assert.Equal(OperationStatusTypes.Success, reviews.SaveReviewMetaInfo(review).OperationStatus);

            var read = (ReviewMetaInfo)reviews.GetReviewMetaInfo(reviewId).Tag;
            Assert.Equal(review.Id, read.Id);
            Assert.Equal("2026-02-01", read.DueDate);
            // LastModifiedBy was never set on the saved object, so its value comes from the
            // logged-in user at save time.
            Assert.Equal("Alice Admin", read.LastModifiedBy.DisplayName);
        }

        [Fact]
        public void ServerElementsGetsAWorkItemAndRunsAStoredQuery()
        {
            IPersistenceServer server = Connect();
            // The indexer takes the work item id as a string, and a field is read by its reference
            // name.
            var story = (IServerElement)server.ServerElements["2"];
            Assert.Equal("User signs in with a password", story["System.Title"]);

            // Queries come grouped in folders; flattening them finds Active Stories wherever it is
            // filed, and Single requires the name to be unique.
            IWIQueryItem activeStories = server.GetQueries(null).SelectMany(folder => folder.Queries).Single(query => query.Name == "Active Stories");
            IServerElementBase[] found = server.ServerElements.Get(activeStories.Id, true);
            // Running the stored query by id must return item 2 and nothing else.
            Assert.Equal(new[] { 2 }, found.Select(element => element.Id).ToArray());
        }

        [Fact]
        public void AWorkItemsAttachmentCountFollowsAnAddAndARemove()
        {
            var story = (IServerElement)Connect().ServerElements["2"];
            IServerElementAttachmentCollection attachments = story.Attachments;
            int before = attachments.Count;
            string file = Path.Combine(Path.GetTempPath(), "notes-" + Guid.NewGuid().ToString("N") + ".txt");
            System.IO.File.WriteAllText(file, "notes");

            // Add returns the new attachment's index, which RemoveAt then uses; the new entry sits
            // last and is named by the file name without its directory.
            int index = attachments.Add(file);
            Assert.Equal(before + 1, attachments.Count);
            Assert.Equal(Path.GetFileName(file), attachments[attachments.Count - 1].Name);
            attachments.RemoveAt(index);
            Assert.Equal(before, attachments.Count);
        }

        [Fact]
        public void AnAsOfGetAnswersAnAlreadyReadWorkItemOnce()
        {
            IServerElementCollection elements = Connect().ServerElements;
            Assert.NotNull(elements["1"]);
            // Item 1 has already been read through the indexer, yet the as-of get must still
            // return exactly one entry each for 1 and 2, in any order.
            IServerElementBase[] found = elements.Get(new[] { 1, 2 }, false, false, DateTime.UtcNow);
            Assert.Equal(new[] { 1, 2 }, found.Select(element => element.Id).OrderBy(id => id).ToArray());
        }

        [Fact]
        public void AWorkItemsPropertiesEnumerateEveryField()
        {
            var story = (IServerElement)Connect().ServerElements["2"];
            // Count must equal what enumeration yields, so no field is skipped or repeated when
            // the properties are enumerated.
            Assert.Equal(story.Properties.Count, story.Properties.Count());
        }

        /// <summary>A work item's changeset link is read by index beside its hyperlink, and reading its hyperlinks passes over it.</summary>
        [Fact]
        public void AChangesetLinkIsReadByIndexBesideAHyperlink()
        {
            // One artifact link to a changeset and one hyperlink, so the links list mixes two
            // kinds.
            var relations = new[]
            {
                new AzureDevOpsStandIn.RelationRecord { Rel = "ArtifactLink", Url = "vstfs:///VersionControl/Changeset/1", Attributes = { ["name"] = "Fixed in Changeset" } },
                new AzureDevOpsStandIn.RelationRecord { Rel = "Hyperlink", Url = "http://127.0.0.1/spec" },
            };
            // The store returns the work item it wrote, and its Id is then read back through the
            // server.
            int id = torneTo.Tests.Vso.VsoStandIn.Store.Update(0, "Task", "SampleProject", new Dictionary<string, object> { ["System.Title"] = "Linked to changeset 1" }, relations, null, "Alice Admin <alice@sample.local>").Id;

            var item = (IServerElement)Connect().ServerElements[id.ToString()];
            // Both relations count as links, each index returns a non-null link including the
            // changeset one, and the hyperlink collection is still built past the changeset link.
            Assert.Equal(2, item.Links.Count);
            Assert.All(Enumerable.Range(0, item.Links.Count), index => Assert.NotNull(item.Links[index]));
            Assert.NotNull(item.Links.GetHyperLinkCollection());
        }

        [Fact]
        public void ARootGroupAddedAfterAnAdminGroupGetsTheDefaultRights()
        {
            Guid project = Guid.NewGuid();
            // Each group belongs to the same project and starts with empty child, parent and
            // member collections.
            Func<string, bool, TfsGroup> group = (name, isAdmin) => new TfsGroup { Name = name, ProjectGuid = project, GroupGuid = Guid.NewGuid(), IsAdminGroup = isAdmin,
                Children = new TfsGroupCollection(), MemberOfGroups = new TfsGroupCollection(), MemberTfsUsers = new List<TfsUserInfo>() };
            string serverId = Guid.NewGuid().ToString();

            // Admins is added before Readers, with a rights dictionary that sets feature to Deny.
            new torneTo.Web.Persistence.Implementation.Mongo.RightManagementPersistence("server", serverId)
                .AddTfsGroupInDb(new List<TfsGroup> { group("Admins", true), group("Readers", false) }, new Dictionary<string, string> { { "feature", "Deny" } }, "1.0");

            var groups = (Integration.Mongo.Security.Group[])new Integration.Mongo.Security.PermissionsController("server", serverId)
                .GetGroups(Integration.Mongo.Security.GroupAssociation.Project, project).Tag;
            // The admin group ends with Allow despite the Deny in the dictionary, while Readers
            // gets the Deny; each group must hold exactly one permission.
            Assert.Equal(PermissionState.Allow, groups.Single(g => g.Name == "Admins").Permissions.Single().State);
            Assert.Equal(PermissionState.Deny, groups.Single(g => g.Name == "Readers").Permissions.Single().State);
        }
    }
}
