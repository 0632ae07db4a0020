using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Newtonsoft.Json.Linq;
using torneTo.Tests.Services;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.IgPlugin;
using torneTo.Web.Services;
using torneTo.Web.Services.Common;
using torneTo.Web.UI.Areas.ReviewMngt.Controllers;
using torneTo.Web.UI.Controllers;
using Xunit;

namespace torneTo.Tests.UI
{
    /// <summary>The UI session after sign-in: the signed-in user and the project info its connect keeps, over hosted services.</summary>
    public class SignedInSessionTests
    {
        /// <summary>One browser tab's session in a UI whose appSettings the test gives; its controllers share the session.</summary>
        public class Tab : MarshalByRefObject
        {
            private readonly FakeHttpContext http = new FakeHttpContext("/User/OAuthForExtensions");

            public Tab()
            {
                UiTestContext.KeepSettingsPastTheFirstCookie();
            }

            private T Controller<T>(T controller) where T : BaseController
            {
                controller.ControllerContext = new ControllerContext(http, new RouteData(), controller);
                controller.Url = new UrlHelper(new RequestContext(http, new RouteData()), new RouteCollection());
                http.Request.Headers[BaseController.UI_GUID] = "tab-1";
                return controller;
            }

            /// <summary>The password session's connect (the user's token), then a review of User Story 2 requested on the screen; the user, the types and the answer.</summary>
            public string[] ConnectAndRequestAReview(string token, string subject)
            {
                UserController user = Controller(new UserController());
                user.TokenKey = token;
                user.ProjectCollectionId = "5a1e0000-0000-0000-0000-000000000001"; // as the extension's entry keeps its frame's collection
                Assert.Equal(OperationStatusTypes.Success, user.AuthenticateAndConnect("http://127.0.0.1/tfs", "DefaultCollection", "vstfs:///Classification/TeamProject/5a1e0000-0000-0000-0000-000000000002",
                    "SampleProject", string.Empty, "5a1e0000-0000-0000-0000-000000000003").OperationStatus);
                ReviewMngtController review = Controller(new ReviewMngtController());
                http.Request.Form["reviewRequestdata"] = "{\"Subject\":\"" + subject + "\",\"Description\":\"Please review\",\"DueDate\":\"12/30/2030\",\"AreaPath\":\"SampleProject\"," +
                    "\"Approvers\":[{\"Id\":\"5a1e0000-0000-0000-0000-0000000000b2\",\"Name\":\"Bob Tester\",\"EmailId\":\"bob@sample.local\",\"AccountName\":\"SAMPLE\\\\bob\"}]," +
                    "\"ReviewItems\":[{\"ItemId\":2,\"ItemTitle\":\"User signs in with a password\",\"ItemType\":\"User Story\",\"ItemRevisionNumber\":1}]}";
                // Written as the action's JsonResult writes it.
                string answer = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(((JsonResult)review.ReviewRequestSend(false, false, true)).Data);
                return new[] { review.LoginUserInfo.AccountName, string.Join(",", review.TfsProjectInfo.WorkItemTypes), answer };
            }

            /// <summary>The extension's frame entering as alice, then the connection checks until the project is connected; the token, the user and the types.</summary>
            public string[] EnterAsTheExtension()
            {
                string[] frame = { "tfsServer", "http://127.0.0.1/tfs", "tfsCollection", "DefaultCollection", "tfsCollectionId", "5a1e0000-0000-0000-0000-000000000001",
                    "tfsProjectId", "5a1e0000-0000-0000-0000-000000000002", "tfsProject", "SampleProject", "userName", "SAMPLE%5Calice", "localVsoAccessToken", "alice-token",
                    "teamId", "5a1e0000-0000-0000-0000-000000000003", "teamName", "SampleProject%20Team" };
                for (int i = 0; i < frame.Length; i += 2) http.Request.Headers[frame[i]] = frame[i + 1];
                http.Request.Cookies.Add(new HttpCookie(BaseController.UI_GUID, "tab-1"));
                http.Request.Cookies.Add(new HttpCookie("embedCredentialCache",
                    "[{\"EmailAddress\":\"alice\",\"Password\":\"alice-pass\",\"UserDomain\":\"SAMPLE\",\"TFSServerURL\":\"http://127.0.0.1/tfs/DefaultCollection\"}]"));
                UserController user = Controller(new UserController());
                user.RouteData.Values["controller"] = "User";
                user.RouteData.Values["action"] = "OAuthForExtensions";
                Assert.True((bool)JObject.FromObject(user.OAuthForExtensions().Data)["success"]);
                for (int i = 0; i < 100 && user.TfsProjectInfo == null; i++)
                {
                    Thread.Sleep(200);
                    user.GetProjectConnectionStatus();
                }
                return new[] { user.TokenKey, user.LoginUserInfo?.AccountName, string.Join(",", user.TfsProjectInfo?.WorkItemTypes ?? new string[0]) };
            }

            /// <summary>A session signed in on a page without a tab id, connected to SampleProject, then moved to SecondProject's team; its token and server id.</summary>
            public string[] ConnectAndMoveToTheSecondProject(string token)
            {
                UserController user = Controller(new UserController());
                http.Request.Headers.Remove(BaseController.UI_GUID);
                user.TokenKey = token;
                user.ProjectCollectionId = "5a1e0000-0000-0000-0000-000000000001";
                Assert.Equal(OperationStatusTypes.Success, user.AuthenticateAndConnect("http://127.0.0.1/tfs", "DefaultCollection", "vstfs:///Classification/TeamProject/5a1e0000-0000-0000-0000-000000000002",
                    "SampleProject", string.Empty, "5a1e0000-0000-0000-0000-000000000003").OperationStatus);
                user = Controller(new UserController());
                http.Request.Headers.Remove(BaseController.UI_GUID);
                user.UpdateTfsDataCore("http://127.0.0.1/tfs", "DefaultCollection", "vstfs:///Classification/TeamProject/5a1e0000-0000-0000-0000-000000000006",
                    "SecondProject", "SecondProject Team", "5a1e0000-0000-0000-0000-000000000007", 0);
                for (int i = 0; i < 100 && user.TfsProjectInfo?.ProjectName != "SecondProject"; i++)
                {
                    Thread.Sleep(200);
                    user.GetProjectConnectionStatus();
                }
                return new[] { user.TokenKey, user.TfsServerInstanceId };
            }

            /// <summary>The extension's entry, then the approver picker's list twice (its first call starts the users' job); the users flagged as the current one.</summary>
            public string[] EnterAndListTheStakeholders()
            {
                EnterAsTheExtension();
                CommonController common = Controller(new CommonController());
                common.Stackholders(false).Wait();
                JObject answer = JObject.FromObject(((JsonResult)common.Stackholders(false).Result).Data);
                return answer["stakeholdersInfo"].Where(s => !(bool)s["IsGroup"] && (bool)s["IsCurrentUser"]).Select(s => (string)s["AccountName"]).ToArray();
            }

            /// <summary>The user's registration asked before and after registering on this tab, and on a new tab of his next sign-in.</summary>
            public bool[] RegisterAndLookUp(string token, string userId)
            {
                Func<CommonController> signedIn = () =>
                {
                    CommonController common = Controller(new CommonController());
                    common.TokenKey = token;
                    common.LoginUserInfo = new TfsUserInfo { Id = userId, AccountName = "SAMPLE\\bob", EmailAddress = "bob@sample.local", DomainName = "SAMPLE" };
                    return common;
                };
                Func<CommonController, bool> registered = common => (bool)JObject.FromObject(((JsonResult)common.IsRegisteredUser()).Data)["IsRegistered"];
                CommonController tab = signedIn();
                bool before = registered(tab);
                Assert.True((bool)JObject.FromObject(((JsonResult)tab.RegisterMrUser(new MrRegisterationUserInfo { UserName = "bob", Password = "Secret-1", ConfirmPassword = "Secret-1" })).Data)["success"]);
                bool after = registered(tab);
                http.Session.Clear();
                return new[] { before, after, registered(signedIn()) };
            }
        }

        private static Tab TabOver(ServicesApp services, params string[] settings)
        {
            return Common.SettingsDomain.Create<Tab>(new[] { "ServiceAddress", services.Address, "RedisConnectionString", "127.0.0.1:6379" }.Concat(settings).ToArray());
        }

        /// <summary>
        /// Services hosted on one port as the services app hosts them (its MonoServiceHostFactory: a Task operation answers its
        /// result), each call's headers its request, behind a front that does what the app's Global.asax does: a request with an
        /// empty body goes on as raw (the UI's POST /Connect is one, which Mono's webHttp would read as a JSON document and never answer).
        /// </summary>
        private class ServicesApp : MonoServiceHostFactory, IDisposable
        {
            private readonly ServiceHost[] hosts;
            private readonly HttpListener front = new HttpListener();
            public readonly string Address;


            public ServicesApp(params Type[] services)
            {
                string root = "http://127.0.0.1:" + UiTestContext.FreePort();
                hosts = services.Select(service => CreateServiceHost(service, new[] { new Uri(root + "/Services/" + service.Name + ".svc") })).ToArray();
                foreach (ServiceHost host in hosts)
                {
                    foreach (var endpoint in host.Description.Endpoints) endpoint.Behaviors.Add(new ServiceHttpTests.RequestContextBehavior());
                    host.Open();
                }
                Address = "http://127.0.0.1:" + UiTestContext.FreePort();
                front.Prefixes.Add(Address + "/");
                front.Start();
                new Thread(() =>
                {
                    while (front.IsListening)
                    {
                        HttpListenerContext call;
                        try { call = front.GetContext(); } catch (HttpListenerException) { return; }
                        ThreadPool.QueueUserWorkItem(_ => Forward(call, root));
                    }
                }) { IsBackground = true }.Start();
            }

            private static void Forward(HttpListenerContext call, string root)
            {
                var request = (HttpWebRequest)WebRequest.Create(root + call.Request.Url.PathAndQuery);
                request.Method = call.Request.HttpMethod;
                foreach (string name in call.Request.Headers)
                    if (!WebHeaderCollection.IsRestricted(name)) request.Headers[name] = call.Request.Headers[name];
                var body = new MemoryStream();
                call.Request.InputStream.CopyTo(body);
                if (request.Method != "GET")
                {
                    request.ContentType = body.Length == 0 ? "application/octet-stream" : call.Request.ContentType;
                    using (Stream sent = request.GetRequestStream()) body.WriteTo(sent);
                }
                HttpWebResponse response;
                try { response = (HttpWebResponse)request.GetResponse(); }
                catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
                call.Response.StatusCode = (int)response.StatusCode;
                call.Response.ContentType = response.ContentType;
                using (response) response.GetResponseStream().CopyTo(call.Response.OutputStream);
                call.Response.Close();
            }

            public void Dispose()
            {
                front.Close();
                foreach (ServiceHost host in hosts) host.Close();
            }
        }

        /// <summary>The connect keeps the connected user and the project's work item types, and the review requested on the screen names that user its initiator.</summary>
        [Fact]
        public void TheConnectKeepsTheUserWhoseReviewRequestItFeeds()
        {
            string token = ServicesStartTests.SignIn();
            string subject = "UI review " + Guid.NewGuid().ToString("N").Substring(0, 8);
            string[] answer;
            using (var services = new ServicesApp(typeof(AuthenticationService), typeof(ReviewManagementService)))
                answer = TabOver(services).ConnectAndRequestAReview(token, subject);

            Assert.Equal("SAMPLE\\alice", answer[0]);
            Assert.Contains("User Story", answer[1].Split(','));
            JObject sent = JObject.Parse(answer[2]);
            Assert.True((bool)sent["reviewRequestSend"], (string)sent["errorMessage"]);
            ReviewManagementServiceTests.Connect("bob", "bob-pass");
            try
            {
                ReviewRequestInfo review = new ReviewManagementService().GetReviewRequestInfo(int.Parse((string)sent["reviewResponseData"]["ReviewId"]));
                Assert.Equal(subject, review.ReviewTitle);
                Assert.Equal("alice@sample.local", review.InitiatorEmailId);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>The extension's entry connects in the services' task: the collection name reaches the services' session, and the connection check brings the project info and its user.</summary>
        [Fact]
        public void TheExtensionsConnectGivesTheServicesTheCollectionAndTheTabTheProject()
        {
            string[] answer;
            using (var services = new ServicesApp(typeof(AuthenticationService)))
                answer = TabOver(services, "ConfigurationStateFields", "Standalone, Tfs, Rest, ShowLoginDialog", "MRIsSecureSite", "false").EnterAsTheExtension();

            Assert.Equal("DefaultCollection", BALCommon.GetPersistenceServer(tokenKey: answer[0]).ServerSettings.Settings["collectionName"]);
            Assert.Equal("SAMPLE\\alice", answer[1]);
            Assert.Contains("User Story", answer[2].Split(','));
        }

        /// <summary>Moving to another project connects it with the server's URL and its instance id, each in its own header.</summary>
        [Fact]
        public void AMoveToAnotherProjectGivesTheServicesTheServerUrlAndItsId()
        {
            string token = ServicesStartTests.SignIn();
            string[] answer;
            using (var services = new ServicesApp(typeof(AuthenticationService), typeof(ServerService)))
                answer = TabOver(services).ConnectAndMoveToTheSecondProject(token);

            var settings = BALCommon.GetPersistenceServer(tokenKey: answer[0])?.ServerSettings.Settings;
            Assert.False(string.IsNullOrEmpty(answer[1]));
            Assert.NotNull(settings);
            Assert.Equal(answer[1], settings["SetServerUriId"]);
            Assert.Equal("http://127.0.0.1/tfs/DefaultCollection", settings["SetServerUri"]);
        }

        /// <summary>The approver picker's list after the extension's entry flags the signed-in user, and only her, as the current user.</summary>
        [Fact]
        public void TheStakeholdersFlagTheSignedInUser()
        {
            string[] current;
            using (var services = new ServicesApp(typeof(AuthenticationService), typeof(FeedbackService)))
                current = TabOver(services, "ConfigurationStateFields", "Standalone, Tfs, Rest, ShowLoginDialog", "MRIsSecureSite", "false").EnterAndListTheStakeholders();

            Assert.Equal(new[] { "SAMPLE\\alice" }, current);
        }

        /// <summary>The user's registration of his approval credentials is looked up: none before he registers, his after, and again at his next sign-in.</summary>
        [Fact]
        public void TheRegistrationIsLookedUp()
        {
            string token = ReviewManagementServiceTests.Connect("bob", "bob-pass");
            HttpContext.Current = null;
            bool[] registered;
            using (var services = new ServicesApp(typeof(CommonService)))
                registered = TabOver(services).RegisterAndLookUp(token, Guid.NewGuid().ToString());

            Assert.Equal(new[] { false, true, true }, registered);
        }
    }
}
