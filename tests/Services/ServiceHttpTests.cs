using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>Calls of the services over HTTP, each service hosted for the test as the services app hosts it (webHttp, JSON).</summary>
    public class ServiceHttpTests
    {
        internal static string Get<TService, TContract>(string path, params string[] headers)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var baseAddress = new Uri("http://127.0.0.1:" + port + "/Services/" + typeof(TService).Name + ".svc");
            using (var host = new WebServiceHost(typeof(TService), baseAddress))
            {
                host.AddServiceEndpoint(typeof(TContract), new WebHttpBinding(), string.Empty).Behaviors.Add(new WebHttpBehavior { DefaultOutgoingResponseFormat = WebMessageFormat.Json });
                host.Open();
                using (var client = new WebClient())
                {
                    for (int i = 0; i < headers.Length; i += 2) client.Headers[headers[i]] = headers[i + 1];
                    return client.DownloadString(baseAddress + path);
                }
            }
        }

        [Fact]
        public void ServerServiceListsTheCollectionsOfTheSignedInUser()
        {
            string token = ServicesStartTests.SignIn();
            string json = Get<ServerService, IServerService>("/projectfolders", "tokenkey", token);
            Assert.Contains("DefaultCollection", json);
        }
    }
}
