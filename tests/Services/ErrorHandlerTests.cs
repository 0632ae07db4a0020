/*
 * Checks that the error handler turns a CustomWebServiceException into a fault message.
 * ProvideFault fills the ref message. Its HTTP property must carry status 500 and its body format
 * must be JSON. The body is then written through a JSON writer into memory, so the serialized
 * details and numeric status can be matched as text.
 */
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;
using torneTo.Web.Common;
using Xunit;

namespace torneTo.Tests.Services
{
    public class ErrorHandlerTests
    {
        [Fact]
        public void CustomWebServiceExceptionBecomesItsJsonBodyAndStatus()
        {
            Message fault = null;
            new ErrorHandler().ProvideFault(new CustomWebServiceException(WAStatusCode.RequiredParameterMissing, "id missing"), MessageVersion.None, ref fault);

            var response = (HttpResponseMessageProperty)fault.Properties[HttpResponseMessageProperty.Name];
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Equal(WebContentFormat.Json, ((WebBodyFormatMessageProperty)fault.Properties[WebBodyFormatMessageProperty.Name]).Format);
            var stream = new MemoryStream();
            // The writer is disposed before the stream is read, so all of its buffered output
            // reaches the stream.
            using (XmlDictionaryWriter writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, false))
            {
                fault.WriteBodyContents(writer);
            }
            string json = Encoding.UTF8.GetString(stream.ToArray());
            Assert.Contains("\"details\":\"id missing\"", json);
            Assert.Contains("\"status\":" + (int)WAStatusCode.RequiredParameterMissing, json);
        }
    }
}
