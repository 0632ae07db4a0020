using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.ServiceModel.Web;
using System.Web;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using torneTo.Web.Services;
using torneTo.Web.Services.OAuth;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>
    /// The services app's path from a signed-in session to the project connection: AuthenticationService.Connect
    /// builds the sample project's persistence server through BALCommon, and BALCommon hands it to the later calls.
    /// </summary>
    public class ServicesStartTests
    {
        private const string ServerUri = "http://127.0.0.1/tfs/DefaultCollection";

        /// <summary>A request of the services app carrying the given headers, as the UI sends them.</summary>
        internal static void Request(params string[] headers)
        {
            // The application's paths, without which ConfigurationManager fails while a request's HttpContext is current.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            var request = new HttpRequest(string.Empty, "http://127.0.0.1/Services/AuthenticationService.svc/Connect", string.Empty);
            NameValueCollection h = request.Headers;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(h, false);
            for (int i = 0; i < headers.Length; i += 2) h[headers[i]] = headers[i + 1];
            HttpContext.Current = new HttpContext(request, new HttpResponse(new StringWriter()));
        }

        /// <summary>A session as BeginAuthenticate leaves it: the user's credentials under a new token.</summary>
        internal static string SignIn(string login = "alice", string password = "alice-pass")
        {
            string token = Guid.NewGuid().ToString();
            lock (typeof(ServicesStartTests)) // test classes sign in at once: one token manager, one add at a time
            {
                if (Global.TokenManager == null) Global.TokenManager = new OAuthConsumerTokenManager("key1", "secret1");
                Global.TokenManager.AddSession(token, new WorkSpaceSession { ServerUrl = ServerUri, User = new User { Login = login, Password = password, Domain = "SAMPLE" } });
            }
            return token;
        }

        [Fact]
        public void ConnectReachesThePersistenceServerOfTheSampleProject()
        {
            string token = SignIn();
            Request("tokenkey", token, "SetServerUri", ServerUri, "SetProjectUri", "5a1e0000-0000-0000-0000-000000000002", "ScRootFolder", "SampleProject",
                "connectedteamfolder", "SampleProject Team", "connectedteamguid", "5a1e0000-0000-0000-0000-000000000003",
                "SetCollectionName", "DefaultCollection", "collectionId", "5a1e0000-0000-0000-0000-000000000001");
            try
            {
                Assert.NotNull(new AuthenticationService().Connect());
                IPersistenceServer server = BALCommon.GetPersistenceServer(tokenKey: token);
                Assert.Equal("SampleProject", server.GetConnectedProjectName(token));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void ConnectWithoutTheProjectIsRefused()
        {
            Request("tokenkey", SignIn(), "SetServerUri", ServerUri);
            try
            {
                var fault = Assert.Throws<WebFaultException<ExceptionDetails>>(() => new AuthenticationService().Connect());
                Assert.Equal((int)WAStatusCode.RequiredParameterMissing, fault.Detail.Status);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
