/*
 * Runs MongoSourceController and MongoGridFs through the real driver against a database. Folders
 * and files are created, versioned, found by path in any letter case, and deleted. Uncommitted
 * contents are stored and cleared per file. GridFS must round-trip a large object and refuse to
 * rebuild stored bytes as another type without running that type's deserialization callback.
 */
using System;
using System.Linq;
using System.Text;
using Integration.Mongo.SourceControl;
using Integration.Mongo.Utility;
using torneTo.Web.Common;
using Xunit;

namespace torneTo.Tests.Mongo
{
    /// <summary>
    /// The Mongo source control through the real driver against the stand-in.
    /// </summary>
    public class MongoSourceControllerTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test works through its own
        /// controller built with a new Guid.
        /// </summary>
        private readonly MongoSourceController mController =
            new MongoSourceController(new TfsUserInfo { AccountName = "alice@example.com", DisplayName = "Alice" }, Guid.NewGuid());

        [Fact]
        public void FolderAndFileWithTwoChangesetsAreFoundUpdatedAndDeleted()
        {
            // Checks that the database answers before anything is written, so a missing server
            // fails here first.
            Assert.True(MongoSourceController.IsAlive());
            var root = (Folder)mController.CreateFolder("Project", null).Tag;
            var docs = (Folder)mController.CreateFolder("Docs", root).Tag;
            var file = (File)mController.AddFile("a.txt", Encoding.UTF8.GetBytes("one"), docs).Tag;
            mController.UpdateFileContents(file, Encoding.UTF8.GetBytes("two"));

            // Path lookup ignores case: project/docs and A.TXT both resolve, while the stored name
            // keeps its own spelling, a.txt.
            Assert.Equal(docs.FolderId, mController.GetFolderByServerPath("$/project/docs").FolderId);
            File found = mController.GetFileByServerPath("$/Project/Docs/A.TXT");
            Assert.Equal("$/Project/Docs/a.txt", MongoUtility.GetServerFilePath(found));
            FileChangeset[] changesets = mController.GetChangesets(found.FileId);
            // The add and the contents update each leave one changeset, returned oldest first with
            // rising sequence ids; the later one records who changed it.
            Assert.Equal(new[] { FileChangeTypes.Add, FileChangeTypes.Edit }, changesets.Select(c => c.ChangeType).ToArray());
            Assert.True(changesets[0].ChangesetSequenceId < changesets[1].ChangesetSequenceId);
            Assert.Equal("two", Encoding.UTF8.GetString(mController.GetFileContent(found.FileContentId).Contents));
            Assert.Equal("alice@example.com", mController.GetUser(changesets[1].ChangedBy).AccountName);

            // A name that differs from a.txt only in case, in the same folder, is refused,
            // matching the case-insensitive lookup above.
            Assert.Equal(OperationStatusTypes.Failed, mController.AddFile("A.txt", new byte[0], docs).OperationStatus);
            // Deleting Docs also takes the file beneath it out of path lookup.
            Assert.Equal(OperationStatusTypes.Success, mController.DeleteFolder(docs).OperationStatus);
            Assert.Null(mController.GetFileByServerPath("$/Project/Docs/a.txt"));
            Assert.Single(mController.GetSubFolders(root, true));
        }

        [Fact]
        public void UncommittedContentsAreKeptPerFileUntilCleared()
        {
            var root = (Folder)mController.CreateFolder("Project", null).Tag;
            var file = (File)mController.AddFile("b.txt", new byte[] { 1 }, root).Tag;

            // Uncommitted contents are kept apart from the committed ones; storing null clears
            // them, after which the get reports Failed instead of returning an empty array.
            mController.StoreUnCommitedFileContents(file, new byte[] { 7, 8 });
            Assert.Equal(new byte[] { 7, 8 }, ((UnCommitedFileContent)mController.GetUnCommitedFileContents(file).Tag).Contents);

            mController.StoreUnCommitedFileContents(file, null);
            Assert.Equal(OperationStatusTypes.Failed, mController.GetUnCommitedFileContents(file).OperationStatus);
        }

        [Fact]
        public void GridFsStoresAndReturnsAnObject()
        {
            var gridFs = new MongoGridFs<string>(MongoUtility.GetDatabase());
            Guid id = Guid.NewGuid();
            // 300000 characters makes the stored object larger than one default GridFS chunk, so
            // it is split over several chunks.
            string text = new string('x', 300000);

            gridFs.AddFile(text, id, "big.bin");
            Assert.Equal(text, gridFs.GetFile(id));
            gridFs.DeleteFile(id);
            // Once deleted, reading the id throws rather than returning null or default.
            Assert.ThrowsAny<Exception>(() => gridFs.GetFile(id));
        }

        [Fact]
        public void GridFsBuildsNoObjectOfAnotherTypeFromTheStoredBytes()
        {
            Guid id = Guid.NewGuid();
            new MongoGridFs<StoredNote>(MongoUtility.GetDatabase()).AddFile(new StoredNote(), id, "note.bin");
            // Reset after the store, so only a deserialization during the read below could set it
            // back to true.
            StoredNote.Built = false;

            // Reading a stored StoredNote as byte[] must fail without building the note, which its
            // OnDeserialized callback would record.
            Assert.ThrowsAny<Exception>(() => new MongoGridFs<byte[]>(MongoUtility.GetDatabase()).GetFile(id));
            Assert.False(StoredNote.Built);
        }

        [Serializable]
        private class StoredNote
        {
            /// <summary>
            /// Static, because the callback runs on an instance the test never holds.
            /// </summary>
            public static bool Built;

            [System.Runtime.Serialization.OnDeserialized]
            private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
            {
                Built = true;
            }
        }
    }
}
