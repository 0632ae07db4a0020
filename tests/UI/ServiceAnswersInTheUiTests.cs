/*
 * Drives UI controllers against services hosted over HTTP and checks what each UI action makes of
 * the services' answers. UiReadingServices is created in a separate settings domain by Ui, and
 * that domain's ServiceAddress is the host's address, so the controllers there call the hosted
 * service. Its methods return JSON text or a bool, so results cross the domain boundary as plain
 * values. Most tests first prepare data or a token through direct service calls and clear
 * HttpContext.Current. Then they host one service and read its answer through the UI.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using torneTo.BAL;
using torneTo.Tests.Services;
using torneTo.Tests.Vso;
using torneTo.Web.Common;
using torneTo.Web.Services;
using torneTo.Web.UI.Areas.SmartDocs.Controllers;
using torneTo.Web.UI.Areas.Traceability.Controllers;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.ReferenceDocuments.Controllers;
using Xunit;

namespace torneTo.Tests.UI
{
    /// <summary>UI actions over the services the test hosts (in a domain whose ServiceAddress is theirs); each answer as its JSON.</summary>
    public class UiReadingServices : MarshalByRefObject
    {
        /// <summary>
        /// A posted file holds its content as UTF-8 bytes, so ContentLength is the byte count; for
        /// example, "spec" gives 4, which the upload test expects as the file's Size.
        /// </summary>
        private class PostedFile : HttpPostedFileBase
        {
            private readonly byte[] bytes;
            private readonly string name;
            public PostedFile(string name, string content) { this.name = name; bytes = Encoding.UTF8.GetBytes(content); }
            public override int ContentLength => bytes.Length;
            public override string FileName => name;
            /// <summary>
            /// Each read returns a new stream at position zero, so the controller can read the
            /// content more than once.
            /// </summary>
            public override Stream InputStream => new MemoryStream(bytes);
        }

        /// <summary>The Smart Docs folder tree as FileManagement lists it, and the module's count of its documents.</summary>
        public string SmartDocsTree(string token)
        {
            // The tree is serialized on its own and placed as a string inside the outer JSON, so
            // the test parses it a second time.
            var files = UiOverServices.Tab(new FileManagementController(), "/FileManagement/GetFoldersAndFilesCollection", token);
            string tree = JsonConvert.SerializeObject(((JsonResult)files.GetFoldersAndFilesCollection("SmartDocs", null).Result).Data);
            var smartDocs = UiOverServices.Tab(new SmartDocsController(), "/SmartDocs/SmartDocs/SmartDocs", token);
            // The hierarchy from the FileManagement controller is set on the SmartDocs controller
            // before the count is asked for.
            smartDocs.SmartDocsFolderAndFileCollection = files.GetAllFolderExplorerHierarchyTask("SmartDocs", token).Result;
            return JsonConvert.SerializeObject(new { tree, count = ((Web.UI.Models.ICountableComponent)smartDocs).GetItemsCount("SmartDocs").Result.Count });
        }

        /// <summary>A file uploaded to the Document Management library as its screen does (the library's folder listed first).</summary>
        public string UploadReferenceDocument(string token, string fileName, string content)
        {
            var library = UiOverServices.Tab(new ReferenceDocumentController(), "/ReferenceDocuments/ReferenceDocument/UploadFile", token);
            // The upload goes to the first folder in the folgerColl list; an empty list makes this
            // indexing throw.
            string folderId = (string)JObject.FromObject(((JsonResult)library.GetFolderCollection(null, false)).Data)["folgerColl"][0]["ID"];
            return JsonConvert.SerializeObject(((JsonResult)library.UploadFile(new[] { new PostedFile(fileName, content) }, folderId, "false")).Data);
        }

        /// <summary>
        /// Builds a matrix query from a row query, a column query and a single link type, and
        /// returns the grid's data as JSON text.
        /// </summary>
        public string TraceabilityGrid(string token, Guid rows, Guid columns, string linkType)
        {
            var traceability = UiOverServices.Tab(new TraceabilityController(), "/Traceability/Traceability/GetTraceabilityGridDataSource", token);
            var field = new TraceabilityMatrixQueryTypeField { RowQueryGuid = rows, ColumnQueryGuid = columns, LinkTypes = new System.Collections.Generic.List<string> { linkType } };
            return JsonConvert.SerializeObject(traceability.GetTraceabilityGridDataSource(field).Data);
        }

        /// <summary>Whether the UI's dates show their time stamp, as it reads the admin panel's setting.</summary>
        public bool TimeStampShown(string token)
        {
            // Returns the controller's bool directly rather than JSON, since a bool also crosses
            // the domain boundary.
            return UiOverServices.Tab(new AdminPanelController(), "/AdminPanel/GetDateTimePatternValues", token).GetTimeStampShowSetting();
        }
    }

    /// <summary>The UI's reading of the services' answers, each as the services give it.</summary>
    public class ServiceAnswersInTheUiTests
    {
        /// <summary>
        /// Each call creates a new domain. Its ServiceAddress is only the scheme, host and port of
        /// the host's first base address, so the service path is dropped.
        /// </summary>
        private static UiReadingServices Ui(System.ServiceModel.ServiceHostBase services)
        {
            return Common.SettingsDomain.Create<UiReadingServices>("ServiceAddress", services.BaseAddresses[0].GetLeftPart(UriPartial.Authority));
        }

        /// <summary>The services write each item of the tree with its data contract type: a folder keeps its document and the document its type.</summary>
        [Fact]
        public void SmartDocsFolderListsItsDocumentsWithTheirTypes()
        {
            // The folder and the file are added by direct calls before any host starts, and the
            // context is cleared in finally so it does not carry into the hosted call.
            string token = BaselineProjectServiceTests.Connected();
            try
            {
                // Creates Specs at the root and a file Login with "{}" as content under /Specs, so
                // the tree should hold one folder with one document.
                Assert.NotNull(new ResourceRepository(BALCommon.GetPersistenceServer(), "SmartDocs").AddFolder("Specs", "/", "SmartDocs"));
                Assert.NotNull(new ResourceService().AddFile(new UploadDataInfo { FileName = "Login", ParentFolder = "/Specs", Type = "SmartDocs", FileData = Encoding.UTF8.GetBytes("{}") }).Result);
            }
            finally
            {
                HttpContext.Current = null;
            }
            using (var services = ServiceHttpTests.Host<ResourceService, IResourceService>())
            {
                JObject answer = JObject.Parse(Ui(services).SmartDocsTree(token));
                // Single fails if the tree has more than one top-level item, so the store must
                // hold only the folder created above.
                JToken folder = JObject.Parse((string)answer["tree"])["result"].Single();

                Assert.Equal("Specs", (string)folder["Name"]);
                // The fileType of the folder's only sub-item must be the SmartDocs type the file
                // was added with.
                Assert.Equal("SmartDocs", (string)folder["SubItemCollection"].Single()["fileType"]);
                Assert.Equal(1, (int)answer["count"]);
            }
        }

        /// <summary>
        /// Uploads spec.txt through the library screen and checks that the answer names the file
        /// under the Document Management path with its 4-byte size.
        /// </summary>
        [Fact]
        public void UploadedReferenceDocumentIsAnsweredWithItsFile()
        {
            // A path with a new GUID per run means earlier uploads of spec.txt cannot collide with
            // this one.
            Environment.SetEnvironmentVariable("SharePoint.StandIn.Folder", Path.Combine(Path.GetTempPath(), "sharepoint-standin-tests-" + Guid.NewGuid().ToString("N")));
            string token = BaselineProjectServiceTests.Connected();
            HttpContext.Current = null;
            using (var services = ServiceHttpTests.Host<ReferenceDocumentService, IReferenceDocumentService>())
            {
                JObject answer = JObject.Parse(Ui(services).UploadReferenceDocument(token, "spec.txt", "spec"));

                // isError is compared as the string "false", the form the answer carries.
                Assert.Equal("false", (string)answer["isError"]);
                Assert.EndsWith("/Document Management/spec.txt", (string)answer["uploadedFile"]["Uri"]);
                Assert.Equal(4, (int)answer["uploadedFile"]["Size"]);
            }
        }

        /// <summary>
        /// Rows come from the Active Stories query and columns from Test Cases, linked by the
        /// forward TestedBy type; the first row's first test result must be Passed.
        /// </summary>
        [Fact]
        public void TraceabilityGridReachesTheUiWithItsTestResults()
        {
            string token = BaselineProjectServiceTests.Connected();
            HttpContext.Current = null;
            // Resolves a saved query path to its id; First throws if no query has that path.
            Guid Query(string path) => VsoStandIn.Store.Queries.First(q => q.Path == path).Id;
            using (var services = ServiceHttpTests.Host<TraceabilityService, ITraceabilityService>())
            {
                JObject answer = JObject.Parse(Ui(services).TraceabilityGrid(token, Query("Shared Queries/Active Stories"), Query("Shared Queries/Test Cases"), "Microsoft.VSTS.Common.TestedBy-Forward"));

                Assert.False((bool)answer["IsError"]);
                Assert.Equal("Passed", (string)answer["data"]["testResults"][0]["testResults"][0]["outcome"]);
            }
        }

        /// <summary>The admin panel's time stamp option (IsTimeStampShow of the date-time settings) turned off reaches the UI.</summary>
        [Fact]
        public void TheTimeStampOptionReachesTheUi()
        {
            // The setting is changed in memory before the host starts, and the shipped value is
            // restored in finally so later tests read the original.
            string token = ServicesStartTests.SignIn();
            // Single requires exactly one field named IsTimeStampShow among the date-time pattern
            // settings.
            ConfigField shown = ((GeneralSettings)SettingsHelper.iG4TFSSettings.UserSettings.GeneralSettings).DateTimePatternConfigurations.ConfigField.Single(field => field.Name == "IsTimeStampShow");
            string shipped = shown.Value;
            shown.Value = "false";
            try
            {
                using (var services = ServiceHttpTests.Host<AdminPanelService, IAdminPanelService>())
                    Assert.False(Ui(services).TimeStampShown(token));
            }
            finally
            {
                shown.Value = shipped;
            }
        }

        /// <summary>The connect's link types as the UI keeps them (its TfsProjectInfo read from the answer), listed by their forward and reverse names.</summary>
        [Fact]
        public void LinkTypeListsNameEachTypesEnds()
        {
            // Only the connected context matters here; the returned token is discarded.
            BaselineProjectServiceTests.Connected();
            string connected;
            try
            {
                // The connect answer is serialized, then deserialized below as the controller's
                // TfsProjectInfo, which the link-type action reads.
                connected = CommonUtility.Serialize(new AuthenticationService().Connect());
            }
            finally
            {
                HttpContext.Current = null;
            }
            var controller = UiTestContext.WithRequest(new CommonController(), "/Common/GetLinkTypeDetails");
            controller.TfsProjectInfo = CommonUtility.Deserialize<Web.UI.Models.TfsProjectInfo>(connected);

            JArray links = JArray.FromObject(controller.GetLinkTypeDetails().Data);

            // Each link type must appear with both of its names, for example Child forward paired
            // with Parent reverse.
            Assert.Contains(links, link => (string)link["ForwardName"] == "Child" && (string)link["ReverseName"] == "Parent");
            Assert.Contains(links, link => (string)link["ForwardName"] == "Related");
            Assert.Contains(links, link => (string)link["ForwardName"] == "Tested By" && (string)link["ReverseName"] == "Tests");
        }
    }
}
