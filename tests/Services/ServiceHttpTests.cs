using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Web;
using torneTo.Web.Common;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>Calls of the services over HTTP, each service hosted for the test as the services app hosts it (webHttp, JSON).</summary>
    public class ServiceHttpTests
    {
        internal static string Get<TService, TContract>(string path, params string[] headers)
        {
            return Call<TService, TContract>("GET", path, headers);
        }

        /// <summary>An operation called over HTTP; as under the services app, HttpContext.Current holds the request's headers during the call.</summary>
        internal static string Call<TService, TContract>(string method, string path, params string[] headers)
        {
            using (var host = Host<TService, TContract>())
            {
                Uri baseAddress = host.BaseAddresses[0];
                using (var client = new WebClient())
                {
                    for (int i = 0; i < headers.Length; i += 2) client.Headers[headers[i]] = headers[i + 1];
                    if (method == "GET") return client.DownloadString(baseAddress + path);
                    client.Headers["Content-Type"] = "application/octet-stream"; // an empty body, taken as raw as the services' Global.asax takes it
                    return client.UploadString(baseAddress + path, method, string.Empty);
                }
            }
        }

        /// <summary>The service opened at /Services/&lt;TService&gt;.svc of a free port, as the services app hosts it; the UI's ServiceAddress is its host's root.</summary>
        internal static WebServiceHost Host<TService, TContract>()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var host = new WebServiceHost(typeof(TService), new Uri("http://127.0.0.1:" + port + "/Services/" + typeof(TService).Name + ".svc"));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(TContract), new WebHttpBinding(), string.Empty);
            endpoint.Behaviors.Add(new WebHttpBehavior { DefaultOutgoingResponseFormat = WebMessageFormat.Json });
            endpoint.Behaviors.Add(new RequestContextBehavior());
            // Errors answered as the services app answers them: the program's ErrorHandler writes the JSON ExceptionDetails.
            if (host.Description.Behaviors.Find<ErrorBehaviorAttribute>() == null)
                host.Description.Behaviors.Add(new ErrorBehaviorAttribute { ErrorHandlerType = typeof(ErrorHandler) });
            host.Open();
            return host;
        }

        /// <summary>Sets HttpContext.Current to a request with the call's headers for each operation, and clears it after.</summary>
        internal class RequestContextBehavior : IEndpointBehavior, ICallContextInitializer
        {
            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
            public void Validate(ServiceEndpoint endpoint) { }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
                foreach (DispatchOperation operation in endpointDispatcher.DispatchRuntime.Operations) operation.CallContextInitializers.Add(this);
            }

            public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
            {
                WebHeaderCollection incoming = WebOperationContext.Current.IncomingRequest.Headers;
                ServicesStartTests.Request(incoming.AllKeys.SelectMany(key => new[] { key, incoming[key] }).ToArray());
                return null;
            }

            public void AfterInvoke(object correlationState)
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void ServerServiceListsTheCollectionsOfTheSignedInUser()
        {
            string token = ServicesStartTests.SignIn();
            string json = Get<ServerService, IServerService>("/projectfolders", "tokenkey", token);
            Assert.Contains("DefaultCollection", json);
        }

        /// <summary>For a password sign-in, the projects whose work item types match the connected one's are listed: the sample's two.</summary>
        [Fact]
        public void ServerServiceListsTheProjectsCompatibleWithTheConnectedOne()
        {
            string token = ServicesStartTests.SignIn();
            string json = Get<ServerService, IServerService>("/GetCompatibleProjectsByWorkItemTypes?projectName=SampleProject", "tokenkey", token, "SetServerUri", HttpUtility.UrlEncode("http://127.0.0.1/tfs/DefaultCollection"));
            Assert.Contains("SecondProject", json);
        }

        /// <summary>For a token sign-in, each team counts its own members: the sample team's two, not the number of teams.</summary>
        [Fact]
        public void ServerServiceCountsEachTeamsOwnMembersForATokenSignIn()
        {
            var store = torneTo.Tests.Vso.VsoStandIn.Store;
            string projectUri = "vstfs:///Classification/TeamProject/" + store.FindProject("SampleProject").Id;
            string json = Get<ServerService, IServerService>("/projectfolders/" + store.Collections.Single(c => c.Name == "DefaultCollection").Id + "/projects/teams?projectUri=" + HttpUtility.UrlEncode(projectUri) + "&projectName=SampleProject",
                "id", "alice", "domain", "SAMPLE", "oauthtoken", torneTo.Tests.Vso.VsoStandIn.Token, "SetServerUri", HttpUtility.UrlEncode("http://127.0.0.1/tfs/DefaultCollection"), "SetCollectionName", "DefaultCollection");
            Assert.Contains("\"membersCount\":2", json);
        }
    }
}
