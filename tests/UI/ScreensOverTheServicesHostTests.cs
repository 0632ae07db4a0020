/*
 * Runs UI controller actions against real services that MonoServiceHostFactory hosts on a free
 * local port, then checks the screens' answers and, where needed, the services' stored state. Each
 * test first prepares data by calling the services directly with a connected token. It clears
 * HttpContext.Current in a finally block, then opens the hosts. Screens is a MarshalByRefObject,
 * so its calls cross into the domain that Common.SettingsDomain creates, where ServiceAddress
 * names the hosts' root. Values come back only as strings or string arrays, mostly serialized
 * JSON, which the tests parse again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using torneTo.BAL;
using torneTo.Tests.Services;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.Variant_Management;
using torneTo.Web.Services;
using torneTo.Web.UI.Areas.SmartNote.Controllers;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using Xunit;

namespace torneTo.Tests.UI
{
    /// <summary>UI screens over services that the services app's host factory opens, as under ./start.sh.</summary>
    public class ScreensOverTheServicesHostTests
    {
        /// <summary>The service opened through MonoServiceHostFactory at /Services/&lt;TService&gt;.svc of the port, each call in a request of its headers.</summary>
        internal static ServiceHost Host<TService>(int port)
        {
            ServiceHost host = new MonoServiceHostFactoryTests.Factory().Create(typeof(TService), new Uri("http://127.0.0.1:" + port + "/Services/" + typeof(TService).Name + ".svc"));
            // Endpoint behaviors must be added before Open, because WCF does not apply description
            // changes made after the host opens; the caller owns the returned host and closes it
            // by disposing it.
            foreach (ServiceEndpoint endpoint in host.Description.Endpoints) endpoint.Behaviors.Add(new ServiceHttpTests.RequestContextBehavior());
            host.Open();
            return host;
        }


        /// <summary>The screens' actions, in an application domain whose ServiceAddress is the services' root.</summary>
        public class Screens : MarshalByRefObject
        {
            /// <summary>
            /// Creates one variant of the given work item and, only when the answer carries the new
            /// variant's id, comments it; the result is a JSON object holding created, error and
            /// commented, and commented is null when no id came back.
            /// </summary>
            public string CreateAndCommentVariant(string token, int workItemId, string type)
            {
                var variants = UiOverServices.Tab(new VariantManagementController(), "/VariantManagement/CreateNewVariants", token);
                var info = new CreateVariantInfoCollection { TargetProjectGuid = new Guid("5a1e0000-0000-0000-0000-000000000002"), TargetProjectName = "SampleProject",
                    VariantInfoCollection = new List<CreateVariantInfo> { new CreateVariantInfo { WorkItemId = workItemId, WorkItemRev = 1, WorkItemType = type, LinkComment = "first" } } };
                JObject created = JObject.FromObject(variants.CreateNewVariants(info).Result.Data);
                // SelectToken returns null when any step of the path is missing, which skips the
                // comment call rather than throwing; the property names must match the answer's
                // names exactly as spelled.
                JToken variantId = created.SelectToken("newVaraints.targetVariantCollection[0].targetWorkItem.workItemId");
                JObject commented = variantId == null ? null : JObject.FromObject(variants.UpdatedVariantComments((int)variantId, "reworded").Result.Data);
                return JsonConvert.SerializeObject(new { created = created["success"], error = created["errorMessage"], commented = commented?["success"] });
            }

            /// <summary>The package screen's links of one package to another: as its linked package upward, and as its sub-package.</summary>
            public string[] LinkPackages(string token, string fromPackageId, string toPackageId)
            {
                var variants = UiOverServices.Tab(new VariantManagementController(), "/VariantManagement/CreateLinkedPackageLink", token);
                // The answers come back in a fixed order, the linked-package link first and the
                // sub-package link second, and the test checks each for success.
                return new[] { JsonConvert.SerializeObject(variants.CreateLinkedPackageLink(fromPackageId, toPackageId, "linked").Result.Data),
                    JsonConvert.SerializeObject(variants.CreateSubPackageLink(fromPackageId, toPackageId, "sub").Result.Data) };
            }

            public string CompareVersions(string token, string comparison)
            {
                var versions = UiOverServices.Tab(new VersionManagementController(), "/VersionManagement/CompareVersion", token);
                versions.TeamGUID = "5a1e0000-0000-0000-0000-000000000003";
                // Only the JsonResult's Data is serialized, so the test reads its result and data
                // fields directly.
                return JsonConvert.SerializeObject(versions.CompareVersion(comparison, FileType.SmartDocs, "torneToWebSmartDocs").Data);
            }

            /// <summary>VersionManagement/CreateVersion and DeleteVersion of a Smart Docs document as the version screen posts them; their answers.</summary>
            public string[] CreateAndDeleteVersion(string token, string path)
            {
                var versions = UiOverServices.Tab(new VersionManagementController(), "/VersionManagement/CreateVersion", token);
                // The null-conditional means a missing result serializes as "null", which still
                // satisfies the test's check that no answer contains "result":true; DeleteVersion
                // is asked for version id "1".
                return new[] { JsonConvert.SerializeObject(versions.CreateVersion(JsonConvert.SerializeObject(new CreateVersion { FilePath = path, VersionName = "v1" }), "torneToWebSmartDocs", FileType.SmartDocs)?.Data),
                    JsonConvert.SerializeObject(versions.DeleteVersion(path, "1", "torneToWebSmartDocs", FileType.SmartDocs)?.Data) };
            }

            /// <summary>A delete on the SmartNote screen showing the file: the job the screen starts, run as JobController runs it, and the screen's reading of its answer.</summary>
            public string[] Delete(string token, string data, string path)
            {
                var notes = UiOverServices.Tab(new SmartNoteController(), "/SmartNote/SmartNote/Index", token);
                // The screen's tree is seeded with just this file, so AfterJob has something to
                // remove and the final lookup shows whether it did; for example, "/Note x.snt"
                // gives the name "Note x.snt".
                notes.SmartNoteFolderAndFileCollection = new ScItemCollection { new ScFileItem { Name = path.Trim('/'), RelServerPath = path, ParentFolderPath = "/" } };
                // The Tag of BeforeStartJob's result carries the job's data and URI, which are
                // handed on to JobController exactly as the screen would.
                var job = (JobEventResult)notes.BeforeStartJob(data, "Delete").Tag;
                // A fresh guid for each call keys the job's cache entry, so a second Delete never
                // reads the first one's answer.
                string jobGuid = Guid.NewGuid().ToString();
                new JobController().StartJobProcess(job.JobData, job.JobUri, token, "torneToWebSmartNote", "Delete", jobGuid);
                // The answer is read from the cache under "<guid> : JobOperationResult", the key
                // the job run is expected to have filled by the time StartJobProcess returns.
                var answer = JsonConvert.DeserializeObject<Web.UI.Controllers.JobMessageResult>(RedisHelper.LoadFromCache(jobGuid + " : JobOperationResult"));
                OperationResult read = notes.AfterJob(answer.Data, answer.Result, "Delete", string.Empty, data);
                // The third element is "True" while the file is still in the tree and "False" once
                // AfterJob has removed it.
                return new[] { read.OperationStatus.ToString(), read.Message, (notes.SmartNoteFolderAndFileCollection.FindScItemUsingServerPath(path) != null).ToString() };
            }
        }

        /// <summary>
        /// The variant screen leaves out onErrorRollBack and isLive, and the version screen names filetype "fileType": as .NET's
        /// host does, the services take the missing values as their defaults and the query's names without regard to case.
        /// </summary>
        [Fact]
        public void AVariantIsCreatedAndCommentedAndTwoVersionsCompareAsTheScreensAskIt()
        {
            string token = BaselineProjectServiceTests.Connected();
            string comparison;
            try
            {
                // Two versions must exist before the screen is hosted, so they are made through
                // ResourceService directly; each must report success.
                string path = SmartDocsServiceTests.NewDocument();
                var resources = new ResourceService();
                foreach (string name in new[] { "v1", "v2" })
                    Assert.True(resources.CreateVersion(JsonConvert.SerializeObject(new CreateVersion { FilePath = path, VersionName = name }), FileType.SmartDocs).OperationStatus);
                // The first two ids, in the order GetVersionCollection returns them, become the
                // old and new versions; fewer than two would throw here.
                string[] ids = resources.GetVersionCollection(path, FileType.SmartDocs).Select(version => version.VersionId).ToArray();
                comparison = JsonConvert.SerializeObject(new VersionComparision { VersionFilePath = path, OldVersionId = ids[0], NewVersionId = ids[1] });
            }
            finally
            {
                // The context is cleared even if set-up fails, so the set-up's HttpContext does
                // not carry over into the code that runs afterwards on this thread.
                HttpContext.Current = null;
            }
            int port = UiTestContext.FreePort();
            // Both hosts share one port under different .svc paths, matching the single
            // ServiceAddress root the screens' domain receives.
            using (Host<VariantManagementService>(port))
            using (Host<ResourceService>(port))
            {
                var screens = Common.SettingsDomain.Create<Screens>("ServiceAddress", "http://127.0.0.1:" + port);

                JObject variant = JObject.Parse(screens.CreateAndCommentVariant(token, 2, "User Story"));
                // The service's error message becomes the assertion message, so a failed create
                // shows why it failed.
                Assert.True((bool)variant["created"], (string)variant["error"]);
                Assert.True((bool)variant["commented"]);
                JObject compared = JObject.Parse(screens.CompareVersions(token, comparison));
                Assert.True((bool)compared["result"]);
                Assert.Contains(compared["data"], section => (string)section["title"] == "Sign-in");
            }
        }

        /// <summary>A version made or deleted of a document no longer there (the services answer that nothing was done) is not shown as made or deleted.</summary>
        [Fact]
        public void AVersionOfADocumentNoLongerThereIsNotShownAsCreatedOrDeleted()
        {
            string token = BaselineProjectServiceTests.Connected();
            HttpContext.Current = null;
            using (ServiceHost services = Host<ResourceService>(UiTestContext.FreePort()))
            {
                var screens = Common.SettingsDomain.Create<Screens>("ServiceAddress", services.BaseAddresses[0].GetLeftPart(UriPartial.Authority));

                // A random name guarantees the document does not exist, and both the create answer
                // and the delete answer must lack "result":true.
                Assert.All(screens.CreateAndDeleteVersion(token, "/Gone " + Guid.NewGuid().ToString("N") + ".smd"), answer => Assert.DoesNotContain("\"result\":true", answer));
            }
        }

        /// <summary>The screen leaves the propagation out of its choice: the links take the services' default, Direct.</summary>
        [Fact]
        public void PackagesLinkedFromTheScreenPropagateDirectly()
        {
            string token = BaselineProjectServiceTests.Connected();
            RevVersionPackage from, to;
            try
            {
                VariantManagementServiceTests.NewPackage(out _, out from, out _);
                VariantManagementServiceTests.NewPackage(out _, out to, out _);
            }
            finally
            {
                HttpContext.Current = null;
            }
            int port = UiTestContext.FreePort();
            using (Host<VariantManagementService>(port))
            {
                var screens = Common.SettingsDomain.Create<Screens>("ServiceAddress", "http://127.0.0.1:" + port);

                // Both the linked-package answer and the sub-package answer must report success
                // before the stored links are read back.
                Assert.All(screens.LinkPackages(token, from.Id, to.Id), answer => Assert.True((bool)JObject.Parse(answer)["success"]));
            }
            // The context was cleared after set-up, so the direct service calls below need a fresh
            // connection; the returned token is not used.
            BaselineProjectServiceTests.Connected();
            try
            {
                // Assert.Single fails unless there is exactly one upward link, which rules out
                // duplicates from the screen's call.
                RevVersionPackageLinkInfo linked = Assert.Single(new VariantManagementService().GetLinkedPackages(from.Id).UpLinks);
                Assert.Equal(RevPropagationType.Direct, linked.PropagationType);
                Assert.Equal(RevPropagationType.Direct, Assert.Single(new VariantManagementService().GetSubPackages(from.Id)).PropagationType);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>The screen's delete is the one job of ResourceService.Delete: its answer takes the file out of the screen's tree; a path no longer there answers failed.</summary>
        [Fact]
        public void ADeleteIsOneJobWhoseAnswerTakesTheFileOutOfTheTree()
        {
            string token = BaselineProjectServiceTests.Connected();
            string name = "Note " + Guid.NewGuid().ToString("N");
            try
            {
                new ResourceService().AddFile(new torneTo.BAL.UploadDataInfo { FileName = name, ParentFolder = "/", Type = "SmartNote", FileData = Encoding.UTF8.GetBytes("note") }).Wait();
                new ResourceRepository(BALCommon.GetPersistenceServer(), "SmartNote").GetScItemCollection("SmartNote", false, false, true);
            }
            finally
            {
                HttpContext.Current = null;
            }
            // The stored file's path adds ".snt" to the uploaded name, and both the job data and
            // the tree lookup use this path.
            string path = "/" + name + ".snt";
            string data = JsonConvert.SerializeObject(new Web.Common.Entities.JobManagement.DeleteJobData { Name = name, Type = "SmartNote", RelServerPath = path });
            using (ServiceHost services = Host<ResourceService>(UiTestContext.FreePort()))
            {
                var screens = Common.SettingsDomain.Create<Screens>("ServiceAddress", services.BaseAddresses[0].GetLeftPart(UriPartial.Authority));

                Assert.Equal(new[] { "Success", "Hard delete complete without work items", "False" }, screens.Delete(token, data, path));
                // Each Delete reseeds the tree, so the second call reaches the job for a path the
                // first call already removed and must answer Failed.
                Assert.Equal("Failed", screens.Delete(token, data, path)[0]);
            }
        }
    }
}
