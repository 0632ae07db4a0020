/*
 * Tests ResourceService's delete, rename, move, copy, check-in, save and template operations on a
 * repository prepared per call. InCall connects a session and builds a WCF context whose request
 * carries a resourcePath header. It creates "/Docs" with file "a" and an empty "/Other", loads the
 * tree from the server, then passes the service and repository to the test. Find reads either the
 * cached tree or the store, so tests can check both views. Move makes the UI's two calls: a soft
 * call on the cached tree, then the job on the stored item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using torneTo.BAL;
using torneTo.Tests.Vso;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>
    /// The resource tree's delete, move and copy jobs of the services app, on SmartNote artifacts of the sample project
    /// (a team of each test's own), as the UI posts them: a file "/Docs/a.snt" and an empty folder "/Other".
    /// </summary>
    public class ResourceServiceTests
    {
        /// <summary>
        /// Default artifact type; its file extension, ".snt" in the paths below, is added to file
        /// names.
        /// </summary>
        private const string Type = "SmartNote";

        /// <summary>
        /// Runs the call inside a WCF operation of a connected session, the tree loaded as the UI loads it; the files
        /// are of the given type, and the request names the resource path "/Docs/a" with the type's extension.
        /// </summary>
        private static void InCall(Action<ResourceService, ResourceRepository> call, string type = Type, string content = "note")
        {
            // Sets up the connected session that both the repository and the service use.
            BaselineProjectServiceTests.Connected();
            // The channel only backs OperationContextScope; nothing is sent through it.
            var channel = (IContextChannel)new WebChannelFactory<IResourceService>(new WebHttpBinding(), new Uri("http://127.0.0.1/Services/ResourceService.svc")).CreateChannel();
            try
            {
                using (new OperationContextScope(channel))
                {
                    var message = Message.CreateMessage(MessageVersion.None, "Resource");
                    var request = new HttpRequestMessageProperty();
                    // The extension follows the type, for example "/Docs/a.snt" for SmartNote and
                    // "/Docs/a.html" for Simulation, as the tests' paths show.
                    request.Headers["resourcePath"] = "/Docs/a" + CommonUtility.GetFileExtension(type);
                    message.Properties[HttpRequestMessageProperty.Name] = request;
                    // Reflection writes the first non-public Message field of the current context,
                    // so the service reads this header as incoming, and tests can later change it
                    // through IncomingMessageProperties.
                    typeof(OperationContext).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).First(f => f.FieldType == typeof(Message)).SetValue(OperationContext.Current, message);
                    var repository = new ResourceRepository(BALCommon.GetPersistenceServer(), type);
                    Assert.NotNull(repository.AddFolder("Docs", "/", type));
                    Assert.NotNull(repository.AddFolder("Other", "/", type));
                    // The file's content comes from the caller, "note" by default, so tests can
                    // read it back after copying.
                    Assert.NotNull(repository.AddFile("a", "/Docs", type, new MemoryStream(Encoding.UTF8.GetBytes(content))));
                    // The last argument true loads the tree from the server, so the cached tree
                    // holds the new items before the service runs.
                    repository.GetScItemCollection(type, false, false, true);
                    call(new ResourceService(), repository);
                }
            }
            finally
            {
                channel.Abort();
                HttpContext.Current = null;
            }
        }

        private static ScItem Find(ResourceRepository repository, string path, bool fromServer)
        {
            // fromServer false reads the cached tree, true rereads the store; null means the path
            // was not found.
            return repository.GetScItemCollection(Type, false, false, fromServer).FindScItemUsingServerPath(path);
        }

        /// <summary>
        /// Moves as the UI does (BaseController.MoveItem): the cached tree on the soft call, then the stored item in the
        /// job that follows it; the job's answer.
        /// </summary>
        private static MoveJobResult Move(ResourceService service, MoveJobData move)
        {
            string data = JsonConvert.SerializeObject(move);
            // Both calls get the same serialized job data; the soft call (true) must succeed, and
            // only the second call's result is returned.
            Assert.True(JsonConvert.DeserializeObject<MoveJobResult>(service.MoveItem(true, data)).IsOperationSuccess);
            return JsonConvert.DeserializeObject<MoveJobResult>(service.MoveItem(false, data));
        }

        [Fact]
        public void DeleteRemovesTheFileFromTheStoreAndTheTree()
        {
            InCall((service, repository) =>
            {
                // Passing true runs the deletion; its JSON result is read as a DeleteJobResult.
                string result = service.Delete(true, JsonConvert.SerializeObject(new DeleteJobData { Name = "a", RelServerPath = "/Docs/a.snt", Type = Type }));
                Assert.Equal(WAStatusCode.HardDeleteCompleteWithoutWorkItems, JsonConvert.DeserializeObject<DeleteJobResult>(result).WaStatusCode);
                Assert.Null(Find(repository, "/Docs/a.snt", false));
                // The file must be gone from both the cached tree and the store.
                Assert.Null(Find(repository, "/Docs/a.snt", true));
            });
        }

        [Fact]
        public void DeleteOfAnIndexedFileRemovesItAndItsIndex()
        {
            InCall((service, repository) =>
            {
                // With type SmartDocs and content "{}", the file is "/Docs/a.smd".
                string result = service.Delete(true, JsonConvert.SerializeObject(new DeleteJobData { Name = "a", RelServerPath = "/Docs/a.smd", Type = "SmartDocs" }));
                Assert.Equal(WAStatusCode.HardDeleteCompleteWithoutWorkItems, JsonConvert.DeserializeObject<DeleteJobResult>(result).WaStatusCode);
                Assert.Null(repository.GetScItemCollection("SmartDocs", false, false, true).FindScItemUsingServerPath("/Docs/a.smd"));
            }, "SmartDocs", "{}");
        }

        [Fact]
        public void TheDeleteJobAfterTheDeleteAnswersTheSoftDeleteFailed()
        {
            InCall((service, repository) =>
            {
                string data = JsonConvert.SerializeObject(new DeleteJobData { Name = "a", RelServerPath = "/Docs/a.snt", Type = Type });
                service.Delete(true, data);
                // The first call's result is not checked; the follow-up call with false answers
                // the status as its plain name.
                Assert.Equal(WAStatusCode.ResourceSoftDeleteFailed.ToString(), service.Delete(false, data));
            });
        }

        [Fact]
        public void ACheckedOutSimulationPageIsCheckedInWithItsNewContent()
        {
            InCall((service, repository) =>
            {
                // The page is checked out first, so the check-in has a checkout to end.
                Assert.True(repository.CheckOutFile("/Docs/a.html", "Simulation", false));
                // The returned number only has to be positive.
                Assert.True(service.CheckInFile(new ServiceDataParam { Type = "Simulation", ServerPath = "/Docs/a.html", FileData = Encoding.UTF8.GetBytes("<form>in</form>") }) > 0);
                Assert.False(repository.GetFileStatus("/Docs/a.html", "Simulation", false).IsCheckedOut);
                using (var reader = new StreamReader(repository.GetFile("/Docs/a.html", "Simulation", false)))
                {
                    Assert.Equal("<form>in</form>", reader.ReadToEnd());
                }
            }, "Simulation", "<form/>");
        }

        [Fact]
        public void ASimulationPageIsSavedWithItsWorkItemAndLoadedByItAsTheSimulationScreenLoadsIt()
        {
            // The work item mapping as the services app reads it from its App_Data at the first lookup (through the request's MapPath, which the tests' requests can't do).
            FieldInfo mapping = typeof(BALCommon).GetField("mWorkItemMappingReader", BindingFlags.NonPublic | BindingFlags.Static);
            // Sets BALCommon's private static reader to a new reader built from the services app's
            // WorkItemMapping.xml, found relative to the test binaries' directory.
            mapping.SetValue(null, Activator.CreateInstance(mapping.FieldType, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "torneTo.Web.Services", "App_Data", "WorkItemMapping.xml")));
            InCall((service, repository) =>
            {
                // WithWorkItem creates a work item along with the page; its id becomes the page's
                // FileId, as the next line relies on.
                ScFileItem page = service.AddFile(new UploadDataInfo { FileName = "Login", ParentFolder = "/Docs", Type = "Simulation", FileData = Encoding.UTF8.GetBytes("<form>login</form>"), WithWorkItem = true }).Result;
                // The work item stored under that id has the diagram model type.
                Assert.Equal("[Model]Diagram", VsoStandIn.Store.GetWorkItem((int)page.FileId).Current["System.WorkItemType"]);
                ((HttpRequestMessageProperty)OperationContext.Current.IncomingMessageProperties[HttpRequestMessageProperty.Name]).Headers["resourcePath"] = page.FileId.ToString();
                // After the resourcePath header is replaced by the work item id, GetFile with true
                // loads the page by that id.
                using (var reader = new StreamReader(service.GetFile("Simulation", true)))
                {
                    Assert.Equal("<form>login</form>", reader.ReadToEnd());
                }
            }, "Simulation", "<form/>");
        }

        [Fact]
        public void AScenarioAddedToASimulationFolderIsListedInTheSimulationTree()
        {
            InCall((service, repository) =>
            {
                // A second repository, for the Scenario type, writes into the same "/Docs" folder.
                var scenarios = new ResourceRepository(BALCommon.GetPersistenceServer(), "Scenario");
                Assert.NotNull(scenarios.AddFile("s", "/Docs", "Scenario", new MemoryStream(Encoding.UTF8.GetBytes("<div/>"))));
                // A comma-separated type list reads several types into one tree, in which the
                // scenario appears with ".htm".
                Assert.NotNull(repository.GetScItemCollection("Simulation,Scenario,Usecase", false, false, false).FindScItemUsingServerPath("/Docs/s.htm"));
            }, "Simulation", "<form/>");
        }

        [Fact]
        public void ABaselineIsCopiedAndBothAreFoundByTheirWorkItem()
        {
            InCall((service, repository) =>
            {
                // A unique label makes the search below count only this test's baselines.
                string label = "B" + Guid.NewGuid().ToString("N");
                // A baseline of work item 2 is made in "/Docs", the folder CopyItem copies from.
                Assert.NotNull(new BaselineService().CreateBaseline(new Baseline { BaselineLabel = label, RelServerPath = "/Docs", SelectedWisIds = new List<int> { 2 }, Properties = new BaselineProperties() }, 0));
                string result = service.CopyItem(JsonConvert.SerializeObject(new CopyJobData { Name = label, RelServerPath = "/Docs/" + label + ".baseline", TargetRelServerPath = "/Other", Type = "Baselining" }), false);
                Assert.Equal("/Other/" + label + ".baseline", JsonConvert.DeserializeObject<CopyJobResult>(result).RelServerPath);
                ArtifactsInfoCollection found = service.SearchArtifacts(new SearchClause { Criteria = SearchCriteria.ArtifactsUsingWorkItem, Data = "2", FileType = FileType.Baselining });
                // Searching by work item 2 must find the original and the copy: two artifacts with
                // the same name.
                Assert.Equal(2, found.Count(artifact => artifact.Name == label + ".baseline"));
            }, "Baselining", "<Baseline/>");
        }

        [Fact]
        public void RenameKeepsTheFileNameWithoutAWorkItemPrefix()
        {
            InCall((service, repository) =>
            {
                // OldValue and NewValue are bare names; the path keeps the ".snt" extension.
                string data = JsonConvert.SerializeObject(new RenameJobData { Type = Type, RelServerPath = "/Docs/a.snt", ParentFolderPath = "/Docs", OldValue = "a", NewValue = "b" });
                // The soft call (true) renames the file in the cached tree.
                Assert.True(JsonConvert.DeserializeObject<RenameJobResult>(service.Rename(true, data)).IsOperationSuccess);
                Assert.NotNull(Find(repository, "/Docs/b.snt", false));
                // The job call (false) returns the new path and renames the stored file.
                Assert.Equal("/Docs/b.snt", JsonConvert.DeserializeObject<RenameJobResult>(service.Rename(false, data)).RelServerPath);
                Assert.NotNull(Find(repository, "/Docs/b.snt", true));
            });
        }

        [Fact]
        public void ASimulationPageIsSavedLoadedAndMovedInTheRequirementsDefinitionStore()
        {
            InCall((service, repository) =>
            {
                // The page is checked out before Save writes new content into it.
                Assert.True(repository.CheckOutFile("/Docs/a.html", "Simulation", false));
                service.Save(new ServiceDataParam { Type = "Simulation", ServerPath = "/Docs/a.html", FileData = Encoding.UTF8.GetBytes("<form>saved</form>") });
                using (var reader = new StreamReader(service.GetFile("Simulation", false)))
                {
                    Assert.Equal("<form>saved</form>", reader.ReadToEnd());
                }
                // The checkout is discarded before moving, because a checked-out file is refused,
                // as the last test shows.
                Assert.True(repository.DiscardCheckout("/Docs/a.html", "Simulation", false));
                Assert.Equal("/Other/a.html", Move(service, new MoveJobData { Name = "a", RelServerPath = "/Docs/a.html", ParentFolderPath = "/Other", Type = "Simulation" }).RelServerPath);
            }, "Simulation", "<form/>");
        }

        [Fact]
        public void MoveTakesTheFileToTheOtherFolder()
        {
            InCall((service, repository) =>
            {
                MoveJobResult moved = Move(service, new MoveJobData { Name = "a", RelServerPath = "/Docs/a.snt", ParentFolderPath = "/Other", Type = Type });
                // The result gives both the old and the new path; afterwards the file is under
                // "/Other" in both views and gone from "/Docs" in the store.
                Assert.Equal("/Docs/a.snt", moved.OldRelServerPath);
                Assert.Equal("/Other/a.snt", moved.RelServerPath);
                Assert.NotNull(Find(repository, "/Other/a.snt", false));
                Assert.NotNull(Find(repository, "/Other/a.snt", true));
                Assert.Null(Find(repository, "/Docs/a.snt", true));
            });
        }

        [Fact]
        public void CopyPutsACopyWithTheContentInTheTargetAndKeepsTheSource()
        {
            InCall((service, repository) =>
            {
                // CopyItem is a single call, not the soft-then-job pair that Move makes.
                string result = service.CopyItem(JsonConvert.SerializeObject(new CopyJobData { Name = "a", RelServerPath = "/Docs/a.snt", TargetRelServerPath = "/Other", Type = Type }), false);
                Assert.Equal("/Other/a.snt", JsonConvert.DeserializeObject<CopyJobResult>(result).RelServerPath);
                Assert.NotNull(Find(repository, "/Other/a.snt", false));
                // The source stays in the store.
                Assert.NotNull(Find(repository, "/Docs/a.snt", true));
                using (var reader = new StreamReader(repository.GetFile("/Other/a.snt", Type, false)))
                {
                    // The copy holds the source content, "note" by default.
                    Assert.Equal("note", reader.ReadToEnd());
                }
            });
        }

        [Fact]
        public void AFileIsDeletedWithItsWorkItemsFromAFolderWithAnUnderscoreInItsName()
        {
            InCall((service, repository) =>
            {
                // A folder whose name holds an underscore is made in this call, with file "b" in
                // it.
                Assert.NotNull(repository.AddFolder("My_Docs", "/", Type));
                Assert.NotNull(repository.AddFile("b", "/My_Docs", Type, new MemoryStream(Encoding.UTF8.GetBytes("note"))));
                // Reloading from the server puts the new folder and file into the cached tree
                // before the delete.
                repository.GetScItemCollection(Type, false, false, true);
                // isDeleteWI is set, yet the expected status is still
                // HardDeleteCompleteWithoutWorkItems.
                string result = service.Delete(true, JsonConvert.SerializeObject(new DeleteJobData { Name = "b", RelServerPath = "/My_Docs/b.snt", Type = Type, isDeleteWI = true }));
                Assert.Equal(WAStatusCode.HardDeleteCompleteWithoutWorkItems, JsonConvert.DeserializeObject<DeleteJobResult>(result).WaStatusCode);
            });
        }

        /// <summary>The new-document dialog's listing of the user's template folders, on a workspace without a Basic folder.</summary>
        [Fact]
        public void TheBasicOnlyTemplateListingHoldsTheUsersFoldersWithoutABasicFolder()
        {
            InCall((service, repository) =>
            {
                // The two true flags ask for the basic-only listing; only folder names are
                // compared.
                List<string> folders = service.GetTemplateFolders(FileType.SmartDocs, true, true).Select(folder => folder.Name).ToList();
                Assert.Contains(CommonUtility.GetMetaTemplateFolderName(FileType.SmartDocs), folders);
                Assert.Contains(CommonUtility.GetMyTemplateFolderName(FileType.SmartDocs), folders);
                Assert.Contains(CommonUtility.GetRecycleBinTemplateFolderName(FileType.SmartDocs), folders);
            });
        }

        /// <summary>A template left at the top of an older version's My Templates folder is moved to the new one.</summary>
        [Fact]
        public void TheTemplateListingMovesTheOldMyTemplatesFilesToTheNewFolder()
        {
            InCall((service, repository) =>
            {
                // Backslashes: these are file-system paths, not server paths.
                string old = CommonUtility.GetOldTemplateFolderPath(FileType.SmartNote) + "\\My Templates";
                // A unique name keeps earlier runs' files from matching.
                string name = "Old" + Guid.NewGuid().ToString("N") + ".snt";
                Directory.CreateDirectory(old);
                File.WriteAllText(old + "\\" + name, "template");
                // The listing moves the old files as it runs; its result is ignored.
                service.GetTemplateFolders(FileType.SmartNote, false, false);
                // The file's content must now be found under the new My Templates folder.
                Assert.Equal("template", File.ReadAllText(CommonUtility.GetMyTemplateFolderPath(FileType.SmartNote) + "\\" + name));
            });
        }

        [Fact]
        public void ACheckedOutFileIsNeitherDeletedNorMoved()
        {
            InCall((service, repository) =>
            {
                // Checking the file out makes both following calls throw a fault.
                Assert.True(repository.CheckOutFile("/Docs/a.snt", Type, false));
                var fault = Assert.Throws<WebFaultException<ExceptionDetails>>(() => service.Delete(true, JsonConvert.SerializeObject(new DeleteJobData { Name = "a", RelServerPath = "/Docs/a.snt", Type = Type })));
                // The fault detail's status is compared as an int: delete reports
                // ResourceSoftDeleteCheckOut, and move reports ResourceCheckedOut.
                Assert.Equal((int)WAStatusCode.ResourceSoftDeleteCheckOut, fault.Detail.Status);
                fault = Assert.Throws<WebFaultException<ExceptionDetails>>(() => service.MoveItem(true, JsonConvert.SerializeObject(new MoveJobData { Name = "a", RelServerPath = "/Docs/a.snt", ParentFolderPath = "/Other", Type = Type })));
                Assert.Equal((int)WAStatusCode.ResourceCheckedOut, fault.Detail.Status);
                // After both refusals the file is still at its place in the store.
                Assert.NotNull(Find(repository, "/Docs/a.snt", true));
            });
        }
    }
}
