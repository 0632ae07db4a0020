/*
 * Tests upload, listing and deletion of reference documents. Upload builds a WCF operation context
 * around a made-up message whose HTTP request carries the folder, file name and overwrite flag as
 * headers. It then calls UploadFile with the content as a stream. The test points document storage
 * at a fresh temp folder through an environment variable and gets the library. It uploads two
 * files and lists them. Finally it deletes one through an ASP.NET request whose values name the
 * token, folder and file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>The reference documents of the sample project, on a SharePoint stand-in folder of the test's own.</summary>
    public class ReferenceDocumentServiceTests
    {
        /// <summary>Uploads as the UI posts a file: its bytes as the body, the folder, name and overwrite flag as headers.</summary>
        private static ReferenceDocumentFileInfo Upload(string folderUri, string fileName, string content)
        {
            var channel = (IContextChannel)new WebChannelFactory<IReferenceDocumentService>(new WebHttpBinding(), new Uri("http://127.0.0.1/Services/ReferenceDocumentService.svc")).CreateChannel();
            try
            {
                using (new OperationContextScope(channel))
                {
                    var request = new HttpRequestMessageProperty();
                    request.Headers["folderUri"] = folderUri;
                    request.Headers["fileName"] = fileName;
                    // Overwrite is off; each name is uploaded only once into the fresh folder.
                    request.Headers["overwriteIfExist"] = "False";
                    var message = Message.CreateMessage(MessageVersion.None, "UploadFile");
                    message.Properties[HttpRequestMessageProperty.Name] = request;
                    // Reflection writes the first non-public Message field of the current context,
                    // so UploadFile reads these headers as incoming ones.
                    typeof(OperationContext).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).First(f => f.FieldType == typeof(Message)).SetValue(OperationContext.Current, message);
                    return new ReferenceDocumentService().UploadFile(new MemoryStream(Encoding.UTF8.GetBytes(content)));
                }
            }
            finally
            {
                // Releases the channel, which only backed the scope, even when the upload throws.
                channel.Abort();
            }
        }

        [Fact]
        public void DocumentsAreUploadedListedAndDeleted()
        {
            // A new folder per run means the library starts empty and files can't clash with
            // earlier runs.
            Environment.SetEnvironmentVariable("SharePoint.StandIn.Folder", Path.Combine(Path.GetTempPath(), "sharepoint-standin-tests-" + Guid.NewGuid().ToString("N")));
            string token = BaselineProjectServiceTests.Connected();
            try
            {
                var service = new ReferenceDocumentService();
                // The library is made on first use.
                string library = service.GetLibrary(ModernLibraries.ReferenceDocument).Uri;
                Assert.EndsWith("/SampleProject/Document Management", library);
                // Size is the byte count of the UTF-8 content: "spec" is 4 bytes.
                Assert.Equal(4, Upload(library, "spec.txt", "spec").Size);
                Upload(library, "notes.txt", "notes");
                // Names are sorted, so the listing order is not relied on.
                Assert.Equal(new[] { "notes.txt", "spec.txt" }, service.GetFiles(ModernLibraries.ReferenceDocument).Select(file => file.Name).OrderBy(name => name));

                // DeleteFile takes its values from the ASP.NET request, which is built from these
                // name-value pairs; it answers the files that remain.
                ServicesStartTests.Request("tokenkey", token, "folderUri", library, "fileUri", library + "/notes.txt");
                Assert.Equal(new[] { "spec.txt" }, service.DeleteFile().Select(file => file.Name));
                Assert.Equal(new[] { "spec.txt" }, service.GetFiles(ModernLibraries.ReferenceDocument).Select(file => file.Name));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
