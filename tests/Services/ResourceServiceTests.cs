using System;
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
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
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
        private const string Type = "SmartNote";

        /// <summary>
        /// Runs the call inside a WCF operation of a connected session, the tree loaded as the UI loads it; the files
        /// are of the given type, and the request names the resource path "/Docs/a" with the type's extension.
        /// </summary>
        private static void InCall(Action<ResourceService, ResourceRepository> call, string type = Type, string content = "note")
        {
            BaselineProjectServiceTests.Connected();
            var channel = (IContextChannel)new WebChannelFactory<IResourceService>(new WebHttpBinding(), new Uri("http://127.0.0.1/Services/ResourceService.svc")).CreateChannel();
            try
            {
                using (new OperationContextScope(channel))
                {
                    var message = Message.CreateMessage(MessageVersion.None, "Resource");
                    var request = new HttpRequestMessageProperty();
                    request.Headers["resourcePath"] = "/Docs/a" + CommonUtility.GetFileExtension(type);
                    message.Properties[HttpRequestMessageProperty.Name] = request;
                    typeof(OperationContext).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).First(f => f.FieldType == typeof(Message)).SetValue(OperationContext.Current, message);
                    var repository = new ResourceRepository(BALCommon.GetPersistenceServer(), type);
                    Assert.NotNull(repository.AddFolder("Docs", "/", type));
                    Assert.NotNull(repository.AddFolder("Other", "/", type));
                    Assert.NotNull(repository.AddFile("a", "/Docs", type, new MemoryStream(Encoding.UTF8.GetBytes(content))));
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
            return repository.GetScItemCollection(Type, false, false, fromServer).FindScItemUsingServerPath(path);
        }

        [Fact]
        public void DeleteRemovesTheFileFromTheStoreAndTheTree()
        {
            InCall((service, repository) =>
            {
                string result = service.Delete(true, JsonConvert.SerializeObject(new DeleteJobData { Name = "a", RelServerPath = "/Docs/a.snt", Type = Type }));
                Assert.Equal(WAStatusCode.HardDeleteCompleteWithoutWorkItems, JsonConvert.DeserializeObject<DeleteJobResult>(result).WaStatusCode);
                Assert.Null(Find(repository, "/Docs/a.snt", false));
                Assert.Null(Find(repository, "/Docs/a.snt", true));
            });
        }

        [Fact]
        public void DeleteOfAnIndexedFileRemovesItAndItsIndex()
        {
            InCall((service, repository) =>
            {
                string result = service.Delete(true, JsonConvert.SerializeObject(new DeleteJobData { Name = "a", RelServerPath = "/Docs/a.smd", Type = "SmartDocs" }));
                Assert.Equal(WAStatusCode.HardDeleteCompleteWithoutWorkItems, JsonConvert.DeserializeObject<DeleteJobResult>(result).WaStatusCode);
                Assert.Null(repository.GetScItemCollection("SmartDocs", false, false, true).FindScItemUsingServerPath("/Docs/a.smd"));
            }, "SmartDocs", "{}");
        }

        [Fact]
        public void RenameKeepsTheFileNameWithoutAWorkItemPrefix()
        {
            InCall((service, repository) =>
            {
                // As the UI renames: the soft call with the data, then the hard one with the same data as its job.
                string data = JsonConvert.SerializeObject(new RenameJobData { Type = Type, RelServerPath = "/Docs/a.snt", ParentFolderPath = "/Docs", OldValue = "a", NewValue = "b" });
                Assert.True(JsonConvert.DeserializeObject<RenameJobResult>(service.Rename(true, data)).IsOperationSuccess);
                Assert.Equal("/Docs/b.snt", JsonConvert.DeserializeObject<RenameJobResult>(service.Rename(false, data)).RelServerPath);
                Assert.NotNull(Find(repository, "/Docs/b.snt", false));
                Assert.NotNull(Find(repository, "/Docs/b.snt", true));
            });
        }

        [Fact]
        public void ASimulationPageIsSavedLoadedAndMovedInTheRequirementsDefinitionStore()
        {
            InCall((service, repository) =>
            {
                Assert.True(repository.CheckOutFile("/Docs/a.html", "Simulation", false));
                service.Save(new ServiceDataParam { Type = "Simulation", ServerPath = "/Docs/a.html", FileData = Encoding.UTF8.GetBytes("<form>saved</form>") });
                using (var reader = new StreamReader(service.GetFile("Simulation", false)))
                {
                    Assert.Equal("<form>saved</form>", reader.ReadToEnd());
                }
                Assert.True(repository.DiscardCheckout("/Docs/a.html", "Simulation", false));
                string result = service.MoveItem(true, JsonConvert.SerializeObject(new MoveJobData { Name = "a", RelServerPath = "/Docs/a.html", ParentFolderPath = "/Other", Type = "Simulation" }));
                Assert.Equal("/Other/a.html", JsonConvert.DeserializeObject<MoveJobResult>(result).RelServerPath);
            }, "Simulation", "<form/>");
        }

        [Fact]
        public void MoveTakesTheFileToTheOtherFolder()
        {
            InCall((service, repository) =>
            {
                string result = service.MoveItem(true, JsonConvert.SerializeObject(new MoveJobData { Name = "a", RelServerPath = "/Docs/a.snt", ParentFolderPath = "/Other", Type = Type }));
                MoveJobResult moved = JsonConvert.DeserializeObject<MoveJobResult>(result);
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
                string result = service.CopyItem(JsonConvert.SerializeObject(new CopyJobData { Name = "a", RelServerPath = "/Docs/a.snt", TargetRelServerPath = "/Other", Type = Type }), false);
                Assert.Equal("/Other/a.snt", JsonConvert.DeserializeObject<CopyJobResult>(result).RelServerPath);
                Assert.NotNull(Find(repository, "/Other/a.snt", false));
                Assert.NotNull(Find(repository, "/Docs/a.snt", true));
                using (var reader = new StreamReader(repository.GetFile("/Other/a.snt", Type, false)))
                {
                    Assert.Equal("note", reader.ReadToEnd());
                }
            });
        }

        [Fact]
        public void ACheckedOutFileIsNeitherDeletedNorMoved()
        {
            InCall((service, repository) =>
            {
                Assert.True(repository.CheckOutFile("/Docs/a.snt", Type, false));
                var fault = Assert.Throws<WebFaultException<ExceptionDetails>>(() => service.Delete(true, JsonConvert.SerializeObject(new DeleteJobData { Name = "a", RelServerPath = "/Docs/a.snt", Type = Type })));
                Assert.Equal((int)WAStatusCode.ResourceSoftDeleteCheckOut, fault.Detail.Status);
                fault = Assert.Throws<WebFaultException<ExceptionDetails>>(() => service.MoveItem(true, JsonConvert.SerializeObject(new MoveJobData { Name = "a", RelServerPath = "/Docs/a.snt", ParentFolderPath = "/Other", Type = Type })));
                Assert.Equal((int)WAStatusCode.ResourceCheckedOut, fault.Detail.Status);
                Assert.NotNull(Find(repository, "/Docs/a.snt", true));
            });
        }
    }
}
