/*
 * Drives the authentication service's connect, token-update and OAuth sign-in paths by building
 * ASP.NET request contexts by hand and by signing in over HTTP. Request puts an HttpContext
 * carrying chosen headers into HttpContext.Current, which the services read as the current
 * request. SignIn posts a password sign-in through a hosted AuthenticationService and returns the
 * token key, and later Request calls send that key as tokenkey. Every test that sets
 * HttpContext.Current clears it in a finally block. The OAuth test also makes the app settings
 * writable, switches the OAuth service on, and removes those keys at the end.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Web;
using Newtonsoft.Json.Linq;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>
    /// The services app's path from a signed-in session to the project connection: AuthenticationService.Connect
    /// builds the sample project's persistence server through BALCommon, and BALCommon hands it to the later calls.
    /// </summary>
    public class ServicesStartTests
    {
        /// <summary>
        /// The collection address used by sign-in and connect; it is URL-encoded when sent over
        /// HTTP and passed as is when set directly in a request context.
        /// </summary>
        private const string ServerUri = "http://127.0.0.1/tfs/DefaultCollection";

        /// <summary>A request of the services app carrying the given headers, as the UI sends them.</summary>
        internal static void Request(params string[] headers)
        {
            // The application's paths, without which ConfigurationManager fails while a request's HttpContext is current.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            // The virtual root is "/", and the base directory serves as the physical application
            // path.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // The query string passed here is empty, so the request's query holds nothing; headers
            // alone carry what the services read.
            var request = new HttpRequest(string.Empty, "http://127.0.0.1/Services/AuthenticationService.svc/Connect", string.Empty);
            NameValueCollection h = request.Headers;
            // The request keeps its header collection read-only; clearing the non-public
            // IsReadOnly flag lets the loop below write into it.
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(h, false);
            // Headers come in name and value pairs: even indexes are names and odd indexes are
            // values, so ("tokenkey", t) sets tokenkey to t.
            for (int i = 0; i < headers.Length; i += 2) h[headers[i]] = headers[i + 1];
            // The response writes into a StringWriter in memory; the caller must reset
            // HttpContext.Current to null when done.
            HttpContext.Current = new HttpContext(request, new HttpResponse(new StringWriter()));
        }

        /// <summary>A password sign-in through AuthenticateAndConnect, the pwd header encrypted as the UI encrypts it; the session's token key.</summary>
        internal static string SignIn(string login = "alice", string password = "alice-pass")
        {
            // The lock is held for the whole HTTP call, so sign-ins from all test classes run one
            // at a time.
            lock (typeof(ServicesStartTests)) // test classes sign in at once: the first sign-in makes the one token manager
            {
                // Call hosts the service only for this one request and closes it afterward.
                string json = ServiceHttpTests.Call<AuthenticationService, IAuthenticationService>("POST", "/AuthenticateAndConnect?flagType=1", "id", login, "domain", "SAMPLE",
                    "pwd", HttpUtility.UrlEncode(CommonUtility.EncryptString(password, "YOUR_PASSPHRASE", "YOUR_SALT", "MD5", 3, "YOUR_INIT_VECTOR", 256)), "SetServerUri", HttpUtility.UrlEncode(ServerUri));
                // The token key is read from the JSON answer's TokenKey field.
                return (string)JObject.Parse(json)["TokenKey"];
            }
        }

        [Fact]
        public void APasswordSignInConnectsTheSampleProjectAndAWrongPasswordIsRefused()
        {
            // These are the full connection headers the UI sends: server, project, team and
            // collection.
            string[] headers = { "id", "alice", "domain", "SAMPLE", "SetServerUri", HttpUtility.UrlEncode(ServerUri), "ServerUriWithCollection", HttpUtility.UrlEncode(ServerUri),
                "SetProjectUri", "5a1e0000-0000-0000-0000-000000000002", "ScRootFolder", "SampleProject", "connectedteamfolder", "SampleProject Team",
                "connectedteamguid", "5a1e0000-0000-0000-0000-000000000003", "SetCollectionName", "DefaultCollection", "collectionId", "5a1e0000-0000-0000-0000-000000000001" };
            // The pwd header is added per attempt, so the accepted and the refused sign-in share
            // every other header.
            Func<string, string[]> withPassword = password => headers.Concat(new[] { "pwd", HttpUtility.UrlEncode(CommonUtility.EncryptString(password, "YOUR_PASSPHRASE", "YOUR_SALT", "MD5", 3, "YOUR_INIT_VECTOR", 256)) }).ToArray();

            string token = (string)JObject.Parse(ServiceHttpTests.Call<AuthenticationService, IAuthenticationService>("POST", "/AuthenticateAndConnect?flagType=3", withPassword("alice-pass")))["TokenKey"];
            Assert.False(string.IsNullOrEmpty(token));
            // The token alone must lead to a persistence server that reports the sample project as
            // connected.
            Assert.Equal("SampleProject", BALCommon.GetPersistenceServer(tokenKey: token).GetConnectedProjectName(token));

            // A refused sign-in answers with an error status, so WebClient throws WebException,
            // and its Response still carries the error body.
            var refusal = Assert.Throws<WebException>(() => ServiceHttpTests.Call<AuthenticationService, IAuthenticationService>("POST", "/AuthenticateAndConnect?flagType=3", withPassword("wrong-pass")));
            // That body is the ExceptionDetails JSON written by the ErrorHandler; its Status must
            // be InvalidCredentials.
            using (var reader = new StreamReader(refusal.Response.GetResponseStream()))
                Assert.Equal((int)WAStatusCode.InvalidCredentials, CommonUtility.Deserialize<ExceptionDetails>(reader.ReadToEnd()).Status);
        }

        [Fact]
        public void ConnectReachesThePersistenceServerOfTheSampleProject()
        {
            string token = SignIn();
            // Unlike HTTP calls, these headers are set directly, so SetServerUri is sent
            // unencoded.
            Request("tokenkey", token, "SetServerUri", ServerUri, "SetProjectUri", "5a1e0000-0000-0000-0000-000000000002", "ScRootFolder", "SampleProject",
                "connectedteamfolder", "SampleProject Team", "connectedteamguid", "5a1e0000-0000-0000-0000-000000000003",
                "SetCollectionName", "DefaultCollection", "collectionId", "5a1e0000-0000-0000-0000-000000000001");
            try
            {
                // Connect must return a result, and afterwards the token must lead to the sample
                // project's persistence server.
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
            // Only the server address is given, with no project headers, so Connect has to refuse
            // with RequiredParameterMissing.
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

        [Fact]
        public void ConnectToAProjectTheServerDoesNotHaveIsRefusedAndItsStatusIsAnErrorInConnection()
        {
            // The project id and root folder name a project the server lacks, while the team and
            // collection headers stay valid.
            Request("tokenkey", SignIn(), "SetServerUri", ServerUri, "SetProjectUri", "5a1e0000-0000-0000-0000-0000000000ff", "ScRootFolder", "NoSuchProject",
                "connectedteamfolder", "SampleProject Team", "connectedteamguid", "5a1e0000-0000-0000-0000-000000000003",
                "SetCollectionName", "DefaultCollection", "collectionId", "5a1e0000-0000-0000-0000-000000000001");
            try
            {
                var fault = Assert.Throws<WebFaultException<ExceptionDetails>>(() => new AuthenticationService().Connect());
                Assert.Equal((int)WAStatusCode.ServerIssue, fault.Detail.Status);
                // Inside the same request context, the failed connect is reported as the project
                // status ErrorInConnection.
                Assert.Equal(ProjectStatus.ErrorInConnection, new AuthenticationService().GetTfsProjectConnectionStatus());
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void ATokenUpdateOfASessionNotYetConnectedToAProjectSucceeds()
        {
            // The session is signed in but not connected to a project, and the oauthtoken header
            // carries the new token.
            Request("tokenkey", SignIn(), "oauthtoken", "alice-token");
            try
            {
                Assert.True(new AuthenticationService().UpdateOAuthAccessToken());
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>
        /// The first user's sign-in stays pending while the second user's begins; ending with the
        /// first user's callback must still yield the first user's session.
        /// </summary>
        [Fact]
        public void TwoSignInsPendingAtTheOAuthServiceAtOnceEachEndWithTheirOwnUser()
        {
            // The services' settings of the current request, set as for the OAuth service; left as they were at the end.
            var changed = new System.Collections.Generic.List<NameValueCollection>();
            Action useOAuthService = () =>
            {
                NameValueCollection settings = System.Configuration.ConfigurationManager.AppSettings;
                // The app settings collection is read-only; the non-public flag is cleared so the
                // two OAuth keys can be set.
                typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
                settings["OAuthSvcEnabled"] = "true";
                settings["OAuthHandler"] = "http://127.0.0.1/oauth/authorize";
                // Each collection touched is recorded so the finally block can remove the keys
                // from every one of them.
                changed.Add(settings);
            };
            // BeginAuthenticate as the UI calls it; the query of the callback that the browser is sent to the provider with.
            Func<string, string, string> begin = (login, password) =>
            {
                // The channel is never opened or called; it exists only to give an
                // OperationContextScope an operation context.
                var channel = (IContextChannel)new WebChannelFactory<IAuthenticationService>(new WebHttpBinding(), new Uri("http://127.0.0.1/Services/AuthenticationService.svc")).CreateChannel();
                try
                {
                    using (new OperationContextScope(channel))
                    {
                        var request = new HttpRequestMessageProperty();
                        request.Headers["id"] = login;
                        request.Headers["domain"] = "SAMPLE";
                        request.Headers["pwd"] = HttpUtility.UrlEncode(CommonUtility.EncryptString(password, "YOUR_PASSPHRASE", "YOUR_SALT", "MD5", 3, "YOUR_INIT_VECTOR", 256));
                        request.Headers["SetServerUri"] = HttpUtility.UrlEncode(ServerUri);
                        request.Headers["callback"] = "http://127.0.0.1:8080/User/GetAccessKey";
                        request.Headers["consumerkey"] = "torneTo";
                        request.Headers["consumersecret"] = "torneTo-secret";
                        // This builds an empty message with no envelope, as webHttp uses, carrying
                        // the HTTP headers set above.
                        var message = Message.CreateMessage(MessageVersion.None, "BeginAuthenticate");
                        message.Properties[HttpRequestMessageProperty.Name] = request;
                        // The operation context's private incoming-message field is set to this
                        // message, so WebOperationContext's IncomingRequest reads these headers.
                        typeof(OperationContext).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).First(f => f.FieldType == typeof(Message)).SetValue(OperationContext.Current, message);
                        // The incoming request gets a matched URI, as a real call to
                        // BeginAuthenticate would have.
                        WebOperationContext.Current.IncomingRequest.UriTemplateMatch = new UriTemplateMatch { RequestUri = new Uri("http://127.0.0.1/Services/AuthenticationService.svc/BeginAuthenticate") };
                        // A header-less request context is created, so the redirect the service
                        // writes can be read from its response.
                        Request();
                        useOAuthService();
                        new AuthenticationService().BeginOAuthAuthenticate(null);
                        // The redirect's oauth_callback parameter is a URL, and its query, without
                        // "?", is what the provider would return.
                        return new Uri(HttpUtility.ParseQueryString(new Uri(HttpContext.Current.Response.RedirectLocation).Query)["oauth_callback"]).Query.TrimStart('?');
                    }
                }
                finally
                {
                    // Abort closes the never-opened channel without sending anything.
                    channel.Abort();
                    HttpContext.Current = null;
                }
            };
            try
            {
                string aliceCallback = begin("alice", "alice-pass");
                // The second user's result is discarded; the sign-in only needs to be pending
                // while the first user's ends.
                begin("bob", "bob-pass");
                // The provider sends alice back to her callback with her token; the UI passes its query on to EndAuthenticate.
                string query = (aliceCallback.Length > 0 ? aliceCallback + "&" : string.Empty) + "oauth_token=alice-oauth-" + Guid.NewGuid().ToString("N");
                // The query is passed both in the URL and as the query string, so
                // Request.QueryString holds oauth_token and the callback's parameters.
                HttpContext.Current = new HttpContext(new HttpRequest(string.Empty, "http://127.0.0.1/Services/AuthenticationService.svc/EndAuthenticate?" + query, query), new HttpResponse(new StringWriter()));
                // The OAuth settings are set again for this new request context.
                useOAuthService();
                string token = new AuthenticationService().EndOAuthAuthenticate();
                // The session behind the returned token must belong to the first user.
                Assert.Equal("alice", Global.TokenManager.GetSession(token).User.Login);
            }
            finally
            {
                // Both keys are removed from every collection changed, putting the settings back
                // as they were before the test.
                changed.ForEach(settings => { settings.Remove("OAuthSvcEnabled"); settings.Remove("OAuthHandler"); });
                HttpContext.Current = null;
            }
        }
    }
}
