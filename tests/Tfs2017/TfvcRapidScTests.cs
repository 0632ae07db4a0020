using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Integration.TFS.Common;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.TeamFoundation.VersionControl.Client;
using torneTo.Tests.Vso;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;
using Xunit;

namespace torneTo.Tests.Tfs2017
{
    /// <summary>010's TFVC handler checking in to the stand-in; the object model's history shows the changeset.</summary>
    public class TfvcRapidScTests
    {
        [Fact]
        public void AddFileMakesAChangesetTheHistoryShows()
        {
            var store = VsoStandIn.Store;
            var credential = new NetworkCredential("alice", "alice-pass", "SAMPLE");
            // The store's current changeset count is part of the file name, so that the path
            // differs from paths that earlier changesets in the store added.
            string path = "$/" + VsoStandIn.Project + "/src/Logout" + store.Changesets.Count + ".cs";
            var sc = RapidSourceControlFactory.GetInstance(RapidSourceControlTypes.Tfvc);
            var added = sc.AddFile(new RapidScData { BaseUri = VsoStandIn.Collection, Credential = credential, ProjectId = store.FindProject(VsoStandIn.Project).Id, ProjectName = VsoStandIn.Project, ServerPath = path, Comments = "Sign-out", Content = new MemoryStream(Encoding.UTF8.GetBytes("class Logout { }")) });
            Assert.Equal(OperationStatusTypes.Success, added.OperationStatus);
            // On success, the Tag is a TfvcChangesetRef, and its id is compared with the history.
            int id = ((TfvcChangesetRef)added.Tag).ChangesetId;

            var vcs = new TfsTeamProjectCollection(VsoStandIn.Collection, credential).GetService<VersionControlServer>();
            var history = vcs.QueryHistory(path, RecursionType.Full).Cast<Changeset>().ToList();
            // The history of the new path must hold exactly one changeset, the one just made.
            Assert.Equal(new[] { id }, history.Select(c => c.ChangesetId));
            Assert.Equal("Sign-out", history[0].Comment);
        }

        [Fact]
        public void CopyFolderPutsTheItemsUnderTheDestination()
        {
            var store = VsoStandIn.Store;
            var credential = new NetworkCredential("alice", "alice-pass", "SAMPLE");
            // The destination folder takes the changeset count in its name in the same way.
            string to = "$/" + VsoStandIn.Project + "/Copy" + store.Changesets.Count;
            var sc = RapidSourceControlFactory.GetInstance(RapidSourceControlTypes.Tfvc);
            var data = new RapidScData { BaseUri = VsoStandIn.Collection, Credential = credential, ProjectId = store.FindProject(VsoStandIn.Project).Id, ProjectName = VsoStandIn.Project, Comments = "Copy" };
            // One data object is reused for two calls: ServerPath first names the folder to
            // create, then the source of the copy, with NewServerPath as the target.
            data.ServerPath = to;
            Assert.Equal(OperationStatusTypes.Success, sc.AddFolder(data).OperationStatus);
            data.ServerPath = "$/" + VsoStandIn.Project + "/src";
            data.NewServerPath = to + "/src";
            Assert.Equal(OperationStatusTypes.Success, sc.CopyFolder(data).OperationStatus);

            var vcs = new TfsTeamProjectCollection(VsoStandIn.Collection, credential).GetService<VersionControlServer>();
            // The sample src folder holds Login.cs, so after the copy the file must also exist
            // under the destination.
            Assert.True(vcs.ServerItemExists(to + "/src/Login.cs", ItemType.File));
        }

        [Fact]
        public void FileStructureWithNoPathIsTheProjectsTree()
        {
            var store = VsoStandIn.Store;
            var credential = new NetworkCredential("alice", "alice-pass", "SAMPLE");
            var sc = RapidSourceControlFactory.GetInstance(RapidSourceControlTypes.Tfvc);
            // No ServerPath is set, and the tree returned is rooted at the project path.
            var result = sc.GetFileStructure(new RapidScData { BaseUri = VsoStandIn.Collection, Credential = credential, ProjectId = store.FindProject(VsoStandIn.Project).Id, ProjectName = VsoStandIn.Project });
            Assert.Equal(OperationStatusTypes.Success, result.OperationStatus);

            var root = (IRapidScFolder)result.Tag;
            Assert.Equal("$/" + VsoStandIn.Project, root.Path);
            Assert.Contains("$/" + VsoStandIn.Project + "/src", root.Folders.Select(f => f.Path));
        }
    }
}
