using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using torneTo.Tests.UI;
using torneTo.Web.Services;
using torneTo.Web.Services.Common;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>Calls over HTTP of services hosted as the services app hosts them, through its MonoServiceHostFactory.</summary>
    public class MonoServiceHostFactoryTests
    {
        /// <summary>The status and body of one call of the service.</summary>
        private static Tuple<HttpStatusCode, string> Call<TService>(string method, string path, string body = null)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var baseAddress = new Uri("http://127.0.0.1:" + port + "/Services/" + typeof(TService).Name + ".svc");
            ServiceHost host = new Factory().Create(typeof(TService), baseAddress);
            host.Description.Behaviors.Add(new NoRequestContext());
            host.Open();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(baseAddress + path);
                request.Method = method;
                if (body != null)
                {
                    request.ContentType = "application/json";
                    using (var writer = new StreamWriter(request.GetRequestStream())) writer.Write(body);
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    response = (HttpWebResponse)e.Response;
                }
                using (response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return Tuple.Create(response.StatusCode, reader.ReadToEnd());
            }
            finally
            {
                host.Close();
            }
        }

        /// <summary>The factory as the .svc files use it, given the service type that ASP.NET's BuildManager finds there.</summary>
        internal class Factory : MonoServiceHostFactory
        {
            public ServiceHost Create(Type serviceType, Uri baseAddress)
            {
                return CreateServiceHost(serviceType, new[] { baseAddress });
            }
        }

        /// <summary>
        /// The calls run with no ASP.NET request, as a self-hosted service does: a request context that an earlier test left
        /// on the pool thread that serves the call is cleared first.
        /// </summary>
        private class NoRequestContext : IServiceBehavior, ICallContextInitializer
        {
            public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }
            public void Validate(ServiceDescription description, ServiceHostBase host) { }

            public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
            {
                foreach (ChannelDispatcher channel in host.ChannelDispatchers)
                    foreach (EndpointDispatcher endpoint in channel.Endpoints)
                        foreach (DispatchOperation operation in endpoint.DispatchRuntime.Operations) operation.CallContextInitializers.Insert(0, this);
            }

            public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
            {
                HttpContext.Current = null;
                return null;
            }

            public void AfterInvoke(object correlationState) { }
        }

        [Fact]
        public void TaskOperationAnswersItsResultAndItsFaultWithItsStatus()
        {
            // Without a session the preview is empty: the answer is the PreviewOutput itself, not the Task around it.
            var result = Call<WordImportService>("POST", "/getpreviewhtml", "{}");
            Assert.Equal(HttpStatusCode.OK, result.Item1);
            Assert.Contains("\"RedisGuidId\"", result.Item2);
            Assert.DoesNotContain("\"Result\"", result.Item2);

            // AddFile's task faults (no request context here): its error is answered as the program's ErrorHandler answers it.
            var fault = Call<ResourceService>("POST", "/resources/addfile", "{}");
            Assert.Equal(HttpStatusCode.InternalServerError, fault.Item1);
            Assert.Contains("\"status\":16", fault.Item2);
        }

        [Fact]
        public void LiteralTemplateIsChosenOverVariableOne()
        {
            // "/tfsbaselines/ReuseBaseline" also matches RenameBaseline's "/tfsbaselines/{label}", which answers a status code.
            var answer = Call<BaselineService>("POST", "/tfsbaselines/ReuseBaseline", "{}");
            Assert.Equal(HttpStatusCode.OK, answer.Item1);
            Assert.Contains("\"IsBaselineNameExists\"", answer.Item2);
            // "/Diagram" without its query is AddDiagramWithoutParam's, not AddDiagram's "/Diagram?prop={prop}".
            Assert.Equal("null", Call<DiagramService>("POST", "/Diagram", "{\"Name\":\"D\"}").Item2);
        }

        [Fact]
        public void AnOperationWhoseContractNamesNoTemplateTakesItsParameterFromTheBody()
        {
            // Shape 1 to 2, then to 3 or to 4: one test case a path.
            string connects = string.Join(",", new[] { "10,1,2", "11,2,3", "12,2,4" }.Select(c => c.Split(',')).Select(c =>
                "{\"id\":" + c[0] + ",\"sourceShape\":{\"id\":" + c[1] + "},\"destinationShape\":{\"id\":" + c[2] + "},\"connectionDirection\":1,\"arrowAssociation\":1}"));
            string page = "{\"id\":7,\"name\":\"Order\",\"shapes\":[{\"id\":1},{\"id\":2},{\"id\":3},{\"id\":4}],\"connects\":[" + connects + "]}";
            var answer = Call<DiagramScenarioService>("POST", "/GenerateTestCases", page);
            Assert.Equal(HttpStatusCode.OK, answer.Item1);
            Assert.Equal(new[] { "1->10->2->11->3->", "1->10->2->12->4->" }, JArray.Parse(answer.Item2).Select(c => (string)c["scenarioString"]));
        }

        [Fact]
        public void APlusInAQueryValueReadsAsASpace()
        {
            string token = BaselineProjectServiceTests.Connected();
            HttpContext.Current = null;
            using (ServiceHost host = ScreensOverTheServicesHostTests.Host<DiagramService>(UiTestContext.FreePort()))
            using (var client = new WebClient())
            {
                client.Headers["tokenkey"] = token;
                JToken type = JArray.Parse(client.DownloadString(host.BaseAddresses[0] + "/Diagram/GetDefaultWorkItemType?fileType=Sce+nario&featureName=a%2Bb"))[0];
                Assert.Equal(new[] { "Sce nario", "a+b" }, new[] { (string)type["fileType"], (string)type["defaultWorkItemType"] });
            }
        }

        [Fact]
        public void AnEncodedAmpersandStaysInItsQueryValue()
        {
            // The prompts screen deletes a prompt by its name as HttpUtility.UrlEncode writes it: 'R&D prompt' as 'R%26D+prompt'.
            string token = BaselineProjectServiceTests.Connected();
            string project = "\"" + Guid.NewGuid() + "\"";
            HttpContext.Current = null;
            using (ServiceHost host = ScreensOverTheServicesHostTests.Host<AliceService>(UiTestContext.FreePort()))
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("tokenkey", token);
                Func<string, string, string> post = (path, body) => client.PostAsync(host.BaseAddresses[0] + path, new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
                Assert.Equal("0", post("/SaveDynamicPrompt?isoverwrite=false", "{\"PromptName\":\"R&D prompt\",\"projectId\":" + project + "}"));
                Assert.Equal("0", post("/DeleteDynamicPrompt?PromptName=" + HttpUtility.UrlEncode("R&D prompt"), project));
            }
        }

        [Fact]
        public void UnknownPathAnswersNotFound()
        {
            Assert.Equal(HttpStatusCode.NotFound, Call<ServerService>("GET", "/reviews/nosuchthing").Item1);
        }
    }
}
