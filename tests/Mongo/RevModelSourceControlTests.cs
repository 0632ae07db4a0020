/*
 * Drives the model source control interface of the revision-link controller through folders and
 * files addressed by server paths under a root built from project, team and working folder name.
 * Paths compare without regard to case, so a second file differing only in case is refused and a
 * lowercase folder path still finds the file. Content survives renaming a folder and then its
 * file. Deleting a folder removes its files and leaves the root empty.
 */
using System;
using System.IO;
using System.Text;
using Integration.Mongo.RevisionLink;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using Xunit;

namespace torneTo.Tests.Mongo
{
    /// <summary>
    /// The model source control of the version packages through the real driver against the stand-in.
    /// </summary>
    public class RevModelSourceControlTests
    {
        [Fact]
        public void FolderAndFileAreReadBackByPathRenamedAndDeleted()
        {
            IMongoModelSourceController controller = new RevModelController(new TfsUserInfo { AccountName = "bob" }, Guid.NewGuid(), Guid.NewGuid().ToString(), "P", "t1", "Team");
            // The working folder name set here is the same one passed below as the root's last
            // path segment.
            controller.SetWorkingFolderName("RevVersionPackage");
            var root = (IMongoModelSCFolder)controller.CreateRootFolders("P", "Team", "RevVersionPackage").Tag;
            Assert.Equal("$/P/Team/RevVersionPackage", root.ServerPath);
            var docs = (IMongoModelSCFolder)controller.CreateFolder("Docs", root).Tag;
            Assert.Equal(OperationStatusTypes.Success, controller.AddFile(new MemoryStream(Encoding.UTF8.GetBytes("model")), docs.ServerPath + "/a.vm", "T", "d", "x", null).OperationStatus);
            // A.vm differs from a.vm only in case, so this add fails.
            Assert.Equal(OperationStatusTypes.Failed, controller.AddFile(new MemoryStream(new byte[] { 1 }), docs.ServerPath + "/A.vm", "T", "d", "x", null).OperationStatus);

            Assert.Equal("a.vm", Assert.Single(controller.GetFolderByServerPath("$/p/team/revversionpackage/docs").Childern).Name);
            Assert.Equal("model", new StreamReader(controller.GetFileStream("$/P/Team/RevVersionPackage/Docs/a.vm")).ReadToEnd());

            // After the folder rename the old Docs path no longer exists, so the file is renamed
            // under the new Specs folder.
            Assert.Equal(OperationStatusTypes.Success, controller.RenameFolder(docs.ServerPath, "Specs", "/Docs", false).OperationStatus);
            Assert.Equal(OperationStatusTypes.Success, controller.RenameFile(root.ServerPath + "/Specs/a.vm", "/Specs/a.vm", "/Specs/b.vm", false).OperationStatus);
            Assert.False(controller.IsFolderExist(docs.ServerPath, false));
            Assert.Equal("model", new StreamReader(controller.GetFileStream(root.ServerPath + "/Specs/b.vm")).ReadToEnd());

            Assert.Equal(OperationStatusTypes.Success, controller.DeleteFolder(root.ServerPath + "/Specs").OperationStatus);
            Assert.Null(controller.GetFileByServerPath(root.ServerPath + "/Specs/b.vm"));
            Assert.Empty(controller.GetScItemCollection(root.ServerPath, false));
        }
    }
}
