/*
 * Runs UI actions in settings domains whose values are read from the shipped Web.config, so the
 * controllers see those settings. Shipped turns keys into interleaved key/value arguments for
 * SettingsDomain.Create, which creates a Probe in that domain. The Probe performs the copy or the
 * media upload there. The copy test hosts BaselineService and then looks for the copy in the work
 * item store. The media test checks the saved file on disk and deletes the server folder
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using torneTo.Tests.Services;
using torneTo.Tests.Vso;
using torneTo.Web.Services;
using torneTo.Web.UI.Areas.SmartNote.Controllers;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.RequirementToolKit.Models;
using Xunit;

namespace torneTo.Tests.UI
{
    /// <summary>UI actions in a domain holding the settings that 007's Web.config ships.</summary>
    public class ShippedUiSettingsTests
    {
        /// <summary>
        /// Returns keys and values interleaved; for example, Shipped("AppContentPath") gives {
        /// "AppContentPath", value }. Single throws if a key is missing or appears in more than one
        /// add element.
        /// </summary>
        private static string[] Shipped(params string[] keys)
        {
            XDocument config = XDocument.Load(new FakeServer().MapPath("~/Web.config"));
            return keys.SelectMany(key => new[] { key, config.Descendants("add").Single(add => (string)add.Attribute("key") == key).Attribute("value").Value }).ToArray();
        }

        public class Probe : MarshalByRefObject
        {
            /// <summary>Outside a web host, Mono's System.Web turns to the web configuration at the first cookie: the probe's settings are set on it again (as VSOTorneTo4TFSControllerTests' probe does).</summary>
            public Probe()
            {
                UiTestContext.KeepSettingsPastTheFirstCookie();
            }

            /// <summary>
            /// Copies one work item at one revision through CopyBaselineService with the given
            /// title prefix, and returns the JsonResult's data as JSON text.
            /// </summary>
            public string CopyWorkItem(string token, int id, int revision, string prefix)
            {
                var common = UiOverServices.Tab(new CommonController(), "/Common/CopyBaselineService", token);
                // The source baseline holds the same item that SelectedWIs names, keyed by id as a
                // string with the revision as its value, for example { "4": "3" } for revision 3.
                var items = new WorkItemInfoCollection();
                items.Add(new WorkItemInfo { WorkItemId = id, RevisionNumber = revision, WorkItemType = "Task" });
                // As the copy dialog sends it: the server, collection, project and team its view names.
                var copy = new Web.UI.RequirementToolKit.Models.CopyParam { SelectedWIs = new Dictionary<string, string> { { id.ToString(), revision.ToString() } }, sourceBaseline = new Baseline { WorkItemInfos = items }, RelServerPath = "/", PrefixTitle = prefix,
                    TargetServerUri = "http://127.0.0.1/tfs", TargetServerUriCollectionName = "http://127.0.0.1/tfs/DefaultCollection", TargetCollectionName = "DefaultCollection", TargetCollectionId = "5a1e0000-0000-0000-0000-000000000001",
                    TargetProjectUri = "5a1e0000-0000-0000-0000-000000000002", TargetProjectName = "SampleProject", TargetTeamGuid = "5a1e0000-0000-0000-0000-000000000003" };
                return JObject.FromObject(((JsonResult)common.CopyBaselineService(copy, false, null)).Data).ToString();
            }

            /// <summary>
            /// Uploads the image to the media library, fetches it back by the URI the upload
            /// answered, and decodes it to return its width and height.
            /// </summary>
            public int[] SaveAndReadMediaImage(string fileName, byte[] png)
            {
                var note = UiOverServices.Tab(new SmartNoteController(), "/SmartNote/SmartNote/UploadImageToMediaLibrary", "token");
                note.UserName = "alice";
                ((FakeRequest)note.Request).PostedFiles = new PostedImages(new PostedImage(fileName, png));
                // The upload's content is the image URI, URL-encoded; it is decoded before being
                // passed to GetMediaLibraryImagesFromUrl.
                string imageUri = HttpUtility.UrlDecode(((ContentResult)note.UploadImageToMediaLibrary()).Content);
                using (var image = System.Drawing.Image.FromStream(new MemoryStream(((FileContentResult)note.GetMediaLibraryImagesFromUrl(imageUri)).FileContents)))
                    return new[] { image.Width, image.Height };
            }
        }

        /// <summary>
        /// ContentType comes from the file name's extension, so a .png name gives image/png; SaveAs
        /// writes the held bytes to the given path.
        /// </summary>
        internal class PostedImage : HttpPostedFileBase
        {
            private readonly string name;
            private readonly byte[] bytes;
            public PostedImage(string name, byte[] bytes) { this.name = name; this.bytes = bytes; }
            public override string FileName => name;
            public override int ContentLength => bytes.Length;
            public override string ContentType => MimeMapping.GetMimeMapping(name);
            public override Stream InputStream => new MemoryStream(bytes);
            public override void SaveAs(string filename) { File.WriteAllBytes(filename, bytes); }
        }

        /// <summary>
        /// A collection of one file: Count is 1 and every index returns that same file.
        /// </summary>
        internal class PostedImages : HttpFileCollectionBase
        {
            private readonly HttpPostedFileBase file;
            public PostedImages(HttpPostedFileBase file) { this.file = file; }
            public override int Count => 1;
            public override HttpPostedFileBase this[int index] => file;
        }

        /// <summary>Copying work item 4 from the UI (Common/CopyBaselineService) over the hosted BaselineService makes its copy.</summary>
        [Fact]
        public void AWorkItemCopiedFromTheUiHasItsCopy()
        {
            // The connect's context is cleared before the host starts, so the hosted call sees
            // only the probe's request.
            string token = ReviewManagementServiceTests.Connect();
            HttpContext.Current = null;
            // A GUID-based prefix lets the copy be found by title among all work items.
            string prefix = "Copy " + Guid.NewGuid().ToString("N");
            using (var services = ServiceHttpTests.Host<BaselineService, IBaselineService>())
            {
                // The probe's domain receives the shipped ConfigurationStateFields, plus
                // ServiceAddress set to the host's scheme, host and port.
                var probe = Common.SettingsDomain.Create<Probe>(Shipped("ConfigurationStateFields").Concat(new[] { "ServiceAddress", services.BaseAddresses[0].GetLeftPart(UriPartial.Authority) }).ToArray());

                JObject answer = JObject.Parse(probe.CopyWorkItem(token, 4, VsoStandIn.Store.GetWorkItem(4).Current.Rev, prefix));

                Assert.True((bool)answer["success"], answer.ToString());
            }
            // Single fails if no work item, or more than one, has a title starting with the
            // prefix.
            var copy = VsoStandIn.Store.WorkItems.Single(item => ((string)item.Current["System.Title"]).StartsWith(prefix));
            // Together with the prefix match, this means the copy's title is the prefix followed
            // by the original title.
            Assert.EndsWith((string)VsoStandIn.Store.GetWorkItem(4).Current["System.Title"], (string)copy.Current["System.Title"]);
            Assert.Equal("Task", copy.Current["System.WorkItemType"]);
        }

        /// <summary>A SmartNote media image lands under the shipped content folder and reads back through GetMediaLibraryImagesFromUrl.</summary>
        [Fact]
        public void AMediaImageIsKeptUnderTheContentFolderAndReadsBack()
        {
            string fileName = "red-" + Guid.NewGuid().ToString("N") + ".png";
            // Shipped returns the key first and the value second, so index 1 is the configured
            // folder, joined to the domain's base directory.
            string contentFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Shipped("AppContentPath")[1]);
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAADCAIAAAA2iEnWAAAAEElEQVR4nGP4z8AARAwoFABE0AX7pM/egAAAAABJRU5ErkJggg==");
            var probe = Common.SettingsDomain.Create<Probe>(Shipped("AppContentPath"));
            try
            {
                // The image read back must be 2 wide and 3 high, as the assertion gives the
                // dimensions.
                Assert.Equal(new[] { 2, 3 }, probe.SaveAndReadMediaImage(fileName, png));
                // All subfolders are searched because the file lands below the content folder,
                // inside the server folder that finally removes.
                Assert.Single(Directory.GetFiles(contentFolder, fileName, SearchOption.AllDirectories));
            }
            finally
            {
                // The folder of the tab's server (127.0.0.1).
                if (Directory.Exists(Path.Combine(contentFolder, "127.0.0.1")))
                    Directory.Delete(Path.Combine(contentFolder, "127.0.0.1"), true);
            }
        }
    }
}
