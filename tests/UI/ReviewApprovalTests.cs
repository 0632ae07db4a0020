/*
 * Checks an approver's side of a review by calling the UI's job, review and common controllers
 * against services the test hosts on a local port. ReviewScreen derives from MarshalByRefObject
 * and takes and answers only strings and ints, so it can be created through Common.SettingsDomain
 * with a ServiceAddress setting and called across that boundary. Each test first sets up data
 * through the services directly, clears HttpContext.Current, then hosts the services and calls the
 * screen. Every screen call answers JSON text, which the tests parse and assert on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Web;
using Newtonsoft.Json.Linq;
using torneTo.Tests.Services;
using torneTo.Tests.Vso;
using torneTo.Web.Common;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.UI
{
    /// <summary>An approver's side of a review on the review screen: the approver picker's list, the approval sent as a job.</summary>
    public class ReviewApprovalTests
    {
        /// <summary>The review screen's calls of a signed-in user, in the UI's domain over the services the test hosts.</summary>
        public class ReviewScreen : MarshalByRefObject
        {
            /// <summary>
            /// Maps a call's user argument to the TfsUserInfo set as the controller's
            /// LoginUserInfo; an unknown key throws KeyNotFoundException. Each entry's Id matches
            /// the Id of the UserInfo the tests give the review service for that user.
            /// </summary>
            private static readonly Dictionary<string, TfsUserInfo> Users = new Dictionary<string, TfsUserInfo>
            {
                ["alice"] = new TfsUserInfo { Id = "5a1e0000-0000-0000-0000-0000000000a1", AccountName = "alice", DisplayName = "Alice Admin", EmailAddress = "alice@sample.local", DomainName = "SAMPLE" },
                ["bob"] = new TfsUserInfo { Id = "5a1e0000-0000-0000-0000-0000000000b2", AccountName = "bob", DisplayName = "Bob Tester", EmailAddress = "bob@sample.local", DomainName = "SAMPLE" }
            };

            public ReviewScreen()
            {
                // Runs in the constructor, so it happens once for each screen and before any of
                // its controller calls.
                UiTestContext.KeepSettingsPastTheFirstCookie();
            }

            /// <summary>Job/StartJob as the review screen sends it; answers once the started job has ended.</summary>
            public string StartJob(string token, string user, string operation, string data)
            {
                // Each call gets a new controller, prepared by Tab for the given path with the
                // caller's token.
                var job = UiOverServices.Tab(new Web.UI.Controllers.JobController(), "/Job/StartJob", token);
                job.LoginUserInfo = Users[user];
                // StartJob answers a JsonResult, and its Data is turned into a JObject so the job
                // id can be read from it.
                JObject answer = JObject.FromObject(((System.Web.Mvc.JsonResult)job.StartJob(data, "torneToWebReviewManagement", operation, null)).Data);
                // Only an answer that carries a jobId waits for that job, so a start that was
                // refused returns at once; in both cases the whole answer goes back as JSON text.
                if (answer["jobId"] != null) Web.UI.Utilities.JobManager.WaitWhileSucceeded((string)answer["jobId"]);
                return answer.ToString();
            }

            /// <summary>ReviewMngt/UpdateReviewResponseCustomState as the review screen sends it.</summary>
            public string UpdateResponseCustomState(string token, int reviewId, int responseItemId, string customState)
            {
                var review = UiOverServices.Tab(new Web.UI.Areas.ReviewMngt.Controllers.ReviewMngtController(), "/ReviewMngt/ReviewMngt/UpdateReviewResponseCustomState", token);
                // The action's Data is serialized as it is, so the test reads exactly the property
                // names the controller sets.
                return Newtonsoft.Json.JsonConvert.SerializeObject(review.UpdateReviewResponseCustomState(new ReviewResponseAction { ReviewId = reviewId, ResponseItemId = responseItemId, CustomState = customState }).Data);
            }

            /// <summary>Common/Stackholders: the first call starts the users' job, the next one reads it.</summary>
            public string Stakeholders(string token, string user)
            {
                var common = UiOverServices.Tab(new Web.UI.Controllers.CommonController(), "/Common/Stackholders", token);
                common.LoginUserInfo = Users[user];
                // The first call is waited on so the users' job it starts has run; only the second
                // call's result is serialized and returned.
                common.Stackholders(false).Wait();
                return Newtonsoft.Json.JsonConvert.SerializeObject(((System.Web.Mvc.JsonResult)common.Stackholders(false).Result).Data);
            }
        }

        private static ReviewScreen Over(ServiceHostBase services)
        {
            // The base address is cut down to scheme, host and port, and becomes the
            // ServiceAddress setting of the new screen.
            return Common.SettingsDomain.Create<ReviewScreen>("ServiceAddress", services.BaseAddresses[0].GetLeftPart(UriPartial.Authority));
        }

        /// <summary>
        /// Bob approves the one item of alice's review whose post state is Resolved, on its approval: the answer holds his
        /// response, and the job it starts moves the item to Resolved.
        /// </summary>
        [Fact]
        public void AnApprovalMovesTheItemToTheReviewsPostState()
        {
            int itemId = VsoStandIn.Store.Update(0, "User Story", VsoStandIn.Project, new Dictionary<string, object> { ["System.Title"] = "User signs out" }, null, null, "Alice Admin <alice@sample.local>").Id, reviewId;
            // Connect is called before RequestReview and its token is not kept here.
            ReviewManagementServiceTests.Connect();
            try
            {
                var bob = new UserInfo { Id = "5a1e0000-0000-0000-0000-0000000000b2", Name = "Bob Tester", EmailId = "bob@sample.local", AccountName = "bob" };
                // The review has the approver as its only approver and the stored item as its only
                // item, with PostState Resolved applied OnItemApproval, which is the case the test
                // checks.
                reviewId = new ReviewManagementService().RequestReview(new ReviewRequest
                {
                    InitiatedBy = new UserInfo { Id = "5a1e0000-0000-0000-0000-0000000000a1", Name = "Alice Admin", EmailId = "alice@sample.local", AccountName = "alice" },
                    Approvers = new List<UserInfo> { bob }, StakeHolders = new List<UserInfo>(), Subject = "Sign-out review", Description = "Please review", EmailSubject = "Sign-out review", EmailContent = "Please review",
                    DueDate = DateTime.UtcNow.AddDays(7).ToString("MM/dd/yyyy"), AreaPath = "SampleProject", Url = "http://127.0.0.1/ReviewMngt?reviewId=[reviewId]", PostState = "Resolved", StateUpdationTime = StateUpdationTime.OnItemApproval,
                    ReviewItems = new List<ReviewItemInfo> { new ReviewItemInfo { ItemId = itemId, ItemTitle = "User signs out", ItemType = "User Story", ItemRevisionNumber = 1 } }
                }).Result.ReviewId;
            }
            finally
            {
                // Cleared even when the request fails, so the later Connect and hosted services
                // start without the context set in this block.
                HttpContext.Current = null;
            }
            // A separate token for the approver, who sends the response.
            string bobsToken = ReviewManagementServiceTests.Connect("bob", "bob-pass");
            HttpContext.Current = null;
            using (var services = ScreensOverTheServicesHostTests.Host<ReviewManagementService>(UiTestContext.FreePort()))
            {
                // The data is the JSON the review screen sends for one response: the review and
                // item ids, a comment, and responseState 0, which the assertions below read back
                // as Approved.
                JObject answer = JObject.Parse(Over(services).StartJob(bobsToken, "bob", "SendReviewResponse",
                    "{\"reqReviewItemId\":\"" + reviewId + "\",\"reviewItemId\":\"" + itemId + "\",\"responseItem\":{\"responseContent\":\"ok\",\"responseState\":0}}"));

                Assert.Equal("success", (string)answer["status"]);
                // The answer's data is itself JSON text, and its ResponseContent must hold exactly
                // one response or Single throws.
                JToken response = JObject.Parse((string)answer["data"])["ResponseContent"].Single();
                Assert.Equal(new[] { "Bob Tester", "ok", "Approved" }, new[] { (string)response["responderName"], (string)response["responderComment"], (string)response["responderState"] });
                // The item's stored state shows that the finished job moved it to the review's
                // post state.
                Assert.Equal("Resolved", VsoStandIn.Store.GetWorkItem(itemId).Current["System.State"]);
            }
        }

        /// <summary>A response that the services do not take (they do not answer) is not shown as sent: one response, all responses, a response's custom state.</summary>
        [Fact]
        public void AResponseTheServicesDoNotTakeIsNotShownAsSent()
        {
            // No service is hosted on this free port, so every call below goes to an address where
            // nothing answers.
            ReviewScreen screen = Common.SettingsDomain.Create<ReviewScreen>("ServiceAddress", "http://127.0.0.1:" + UiTestContext.FreePort());
            string response = "{\"reqReviewItemId\":\"1\",\"reviewItemId\":\"1\",\"responseItem\":{\"responseContent\":\"ok\",\"responseState\":0}}";

            // Each action reports the failure under its own property: IsSuccessfull for one
            // response and success for all responses, both inside the job answer's data text, and
            // IsSuccessful for the custom state.
            Assert.False((bool)JObject.Parse((string)JObject.Parse(screen.StartJob("tok-1", "bob", "SendReviewResponse", response))["data"])["IsSuccessfull"]);
            Assert.False((bool)JObject.Parse((string)JObject.Parse(screen.StartJob("tok-1", "bob", "SendAllReviewResponse", response))["data"])["success"]);
            Assert.False((bool)JObject.Parse(screen.UpdateResponseCustomState("tok-1", 1, 1, "Done"))["IsSuccessful"]);
        }

        /// <summary>The approver picker's list (FeedbackService's users): alice and bob, and the groups of each with their members.</summary>
        [Fact]
        public void TheStakeholdersAreTheUsersAndTheirGroups()
        {
            string token = ReviewManagementServiceTests.Connect();
            HttpContext.Current = null;
            // FeedbackService is hosted with its contract, and the screen's ServiceAddress comes
            // from this host's base address.
            using (var services = ServiceHttpTests.Host<FeedbackService, IFeedbackService>())
            {
                JObject answer = JObject.Parse(Over(services).Stakeholders(token, "alice"));

                Assert.False((bool)answer["error"], (string)answer["errorDetail"]);
                JToken[] stakeholders = answer["stakeholdersInfo"].ToArray();
                // Only entries with IsGroup false are compared, as domain-qualified account names
                // in sorted order, since the list's own order is not asserted.
                Assert.Equal(new[] { "SAMPLE\\alice", "SAMPLE\\bob" }, stakeholders.Where(s => !(bool)s["IsGroup"]).Select(s => (string)s["AccountName"]).OrderBy(a => a));
                // The project's Contributors group must list both users as members.
                Assert.Equal(new[] { "SAMPLE\\alice", "SAMPLE\\bob" }, stakeholders.Single(s => (string)s["DisplayName"] == "[SampleProject]\\Contributors")["SubStakeHolders"].Select(s => (string)s["AccountName"]).OrderBy(a => a));
                // The collection administrators group must list only the first user.
                Assert.Equal(new[] { "SAMPLE\\alice" }, stakeholders.Single(s => (string)s["DisplayName"] == "Project Collection Administrators")["SubStakeHolders"].Select(s => (string)s["AccountName"]));
            }
        }

        /// <summary>A users' job that ended without the users (the services not answering yet) is not read again: once they answer, the list comes.</summary>
        [Fact]
        public void AUsersJobWithoutTheUsersIsStartedAgain()
        {
            string token = ReviewManagementServiceTests.Connect();
            HttpContext.Current = null;
            int port = UiTestContext.FreePort();
            ReviewScreen screen = Common.SettingsDomain.Create<ReviewScreen>("ServiceAddress", "http://127.0.0.1:" + port);
            // The first call is made before anything listens on the port, so the users' job ends
            // without users and the answer reports an error.
            Assert.True((bool)JObject.Parse(screen.Stakeholders(token, "alice"))["error"]);
            // The service now listens on the same port, and the same screen is asked again; it
            // must start a new job rather than read the failed one.
            using (ScreensOverTheServicesHostTests.Host<FeedbackService>(port))
            {
                JObject answer = JObject.Parse(screen.Stakeholders(token, "alice"));
                Assert.False((bool)answer["error"], (string)answer["errorDetail"]);
            }
        }
    }
}
