/*
 * Runs ReviewManagementService end to end on a sample project. A requester's session is connected,
 * a two-item review is requested, a second approver answers it on a password session, and the
 * answers are read back as reviewer counts, responses and Word audit reports. Every service call
 * reads its session from HttpContext.Current, which Connect sets through
 * ServicesStartTests.Request, so each test clears it in finally. RequestAReviewAnsweredByBob is
 * the shared setup: it switches to the approver's session and back, so callers find the requester
 * connected again when it returns. Other tests cover a report refused by permissions, the report
 * attached on closing, review macros, hosting of the contract, and calls made without a session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;
using torneTo.Web.Common;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>ReviewManagementService as the UI calls it, on the sample project of the Azure DevOps stand-in.</summary>
    public class ReviewManagementServiceTests
    {
        /// <summary>A request of the user's password session connected to the sample project, as Connect leaves it.</summary>
        internal static string Connect(string login = "alice", string password = "alice-pass")
        {
            // SignIn must come first because its token is what the new request carries under
            // "tokenkey". Request takes alternating header names and values, so each name is
            // followed by its value.
            string token = ServicesStartTests.SignIn(login, password);
            ServicesStartTests.Request("tokenkey", token, "SetServerUri", "http://127.0.0.1/tfs/DefaultCollection", "SetProjectUri", "5a1e0000-0000-0000-0000-000000000002",
                "ScRootFolder", "SampleProject", "connectedteamfolder", "5a1e0000-0000-0000-0000-000000000003", "connectedteamguid", "5a1e0000-0000-0000-0000-000000000003",
                "SetCollectionName", "DefaultCollection", "SetProjectName", "SampleProject", "collectionId", "5a1e0000-0000-0000-0000-000000000001");
            // Connect reads the connection values from the request built just above. Checking for
            // null here stops the test at this point instead of in a later service call.
            Assert.NotNull(new AuthenticationService().Connect());
            return token;
        }

        /// <summary>The words of a Word report, its markup left out.</summary>
        private static string TextOf(byte[] docx)
        {
            using (var archive = new ZipArchive(new MemoryStream(docx)))
            using (var reader = new StreamReader(archive.GetEntry("word/document.xml").Open()))
            {
                // Each tag becomes a space instead of being removed, so words from adjacent runs
                // or table cells stay apart. BobsAnswers relies on this when it uses \s+ between
                // the approver's name and the action.
                return Regex.Replace(reader.ReadToEnd(), "<[^>]+>", " ");
            }
        }

        /// <summary>Each item is followed by its approval table, which names bob's action on it and his remark.</summary>
        private const string BobsAnswers = @"User signs in with a password.*Bob Tester \(SAMPLE\\bob\)\s+Approved\s.*Right.*User resets the password.*Bob Tester \(SAMPLE\\bob\)\s+Rejected\s.*Needs a limit";

        /// <summary>
        /// A review on two items with two approvers, requested by alice and answered by bob on a password session (the
        /// credentials carry no access token), read back as the UI reads it (a second review is listed first); alice's session
        /// is connected again.
        /// </summary>
        internal static int RequestAReviewAnsweredByBob(ReviewManagementService service)
        {
            var alice = new UserInfo { Id = "5a1e0000-0000-0000-0000-0000000000a1", Name = "Alice Admin", EmailId = "alice@sample.local", AccountName = "alice" };
            var bob = new UserInfo { Id = "5a1e0000-0000-0000-0000-0000000000b2", Name = "Bob Tester", EmailId = "bob@sample.local", AccountName = "bob" };
            // Eight hex digits of a new GUID make the subject unique, so the title check below
            // cannot match a review made by another test.
            string subject = "Review " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The requester is also one of the two approvers. DueDate is a week ahead and written
            // as MM/dd/yyyy.
            var request = new ReviewRequest
            {
                InitiatedBy = alice, Approvers = new List<UserInfo> { alice, bob }, StakeHolders = new List<UserInfo>(), Subject = subject, Description = "Please review",
                DueDate = DateTime.UtcNow.AddDays(7).ToString("MM/dd/yyyy"), AreaPath = "SampleProject", Url = "http://127.0.0.1/ReviewMngt?reviewId=[reviewId]", EmailSubject = subject, EmailContent = "Please review",
                ReviewItems = new List<ReviewItemInfo>
                {
                    new ReviewItemInfo { ItemId = 2, ItemTitle = "User signs in with a password", ItemType = "User Story", ItemRevisionNumber = 1 },
                    new ReviewItemInfo { ItemId = 3, ItemTitle = "User resets the password", ItemType = "User Story", ItemRevisionNumber = 1 }
                }
            };
            // .Result blocks until the task completes, and the id it gives must be positive.
            int reviewId = service.RequestReview(request).Result.ReviewId;
            Assert.True(reviewId > 0);
            Assert.Equal(subject, service.GetReviewRequestInfo(reviewId).ReviewTitle);
            // The same request is sent a second time to create a newer review. The list check
            // below keeps only these two ids, so other reviews assigned to the approver do not
            // disturb the expected order of newer first, then reviewId.
            int newer = service.RequestReview(request).Result.ReviewId;

            // From here on the current request is the approver's password session, so
            // GetAssignedToMeReviews and SendResponse act as that user.
            Connect("bob", "bob-pass");
            // Newest first.
            Assert.Equal(new[] { newer, reviewId }, service.GetAssignedToMeReviews(null, null).Select(review => review.ReviewId).Where(id => id == reviewId || id == newer));
            // The two items get different answers, approved with "Right" and rejected with "Needs
            // a limit", so each count below should be exactly 1.
            Assert.Equal(WAStatusCode.Success, service.SendResponse(reviewId, 2, null, "Password", new ReviewResponseItem { ResponseState = ResponseState.Approved, ResponseContent = "Right", ResponderIsApprover = true }).Result.ResponseStatus);
            Assert.Equal(WAStatusCode.Success, service.SendResponse(reviewId, 3, null, "Password", new ReviewResponseItem { ResponseState = ResponseState.Rejected, ResponseContent = "Needs a limit", ResponderIsApprover = true }).Result.ResponseStatus);
            // Single fails if the approver appears in the reviewers list zero times or more than
            // once.
            ReviewersInfo bobsCounts = service.GetReviwersInfo(reviewId).ReviewersInfo.Single(reviewer => reviewer.Id == bob.Id);
            Assert.Equal(new[] { 1, 1 }, new[] { bobsCounts.ApprovedCount, bobsCounts.RejectedCount });
            List<ReviewResponseItem> responses = service.GetAllReviewResponses(reviewId);
            // Both sides are compared as sorted strings, so the order in which the service returns
            // responses does not matter. For example, "2 Approved Bob Tester" sorts before "3
            // Rejected Bob Tester".
            Assert.Equal(new[] { "2 Approved Bob Tester", "3 Rejected Bob Tester" }, responses.Select(r => r.ReviewingWorkItemId + " " + r.ResponseState + " " + r.Responder).OrderBy(r => r));
            // Reconnects the requester's default session, so callers carry on as the requester.
            Connect();
            return reviewId;
        }

        /// <summary>A review answered by an approver, then its audit report from a template of one's own.</summary>
        [Fact]
        public void AReviewIsRequestedAnsweredByOneApproverAndReported()
        {
            // Connect sets HttpContext.Current on this thread, and the finally below clears it
            // even when an assertion fails.
            Connect();
            try
            {
                var service = new ReviewManagementService();
                int reviewId = RequestAReviewAnsweredByBob(service);
                // A blank document saved under a unique temp name serves as the custom template.
                // The report text only has to match BobsAnswers: each item followed by the
                // approver's action and remark.
                string template = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
                new Aspose.Words.Document().Save(template);
                ReportResult report = service.GenerateCustomAuditReport(new CustomReportGenerationParamters { AllWorkItemIDs = new List<int> { reviewId }, ReportName = "Audit " + reviewId, TemplatePath = template }, ReviewReportType.ApprovalAuditReport).Result;
                Assert.Matches(BobsAnswers, TextOf(report.FileBytes));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>With the admin panel's permissions applied, a user whose project group is denied the review toolbar gets no audit report.</summary>
        [Fact]
        public void AppliedPermissionsRefuseTheAuditReportToADeniedUser()
        {
            // The group, the project, the feature list and the ApplyPermissions field are looked
            // up before try, so finally can use them to undo the changes.
            Connect();
            var rights = new RightManagementService();
            TfsGroup contributors = rights.GetTfsGroupsAndTeams().First(group => group.Name == "[SampleProject]\\Contributors");
            var project = new Guid("5a1e0000-0000-0000-0000-000000000002");
            var toolbar = new List<string> { "torneTo.Web.Review.Permissions.Toolbar" };
            // This settings field is shared by every test. It is set to "true" only just before
            // the report call and set back to "false" in finally.
            ConfigField apply = ((GeneralSettings)SettingsHelper.iG4TFSSettings.UserSettings.GeneralSettings).PermissionsSettings.ConfigField.Single(field => field.Name == "ApplyPermissions");
            try
            {
                var service = new ReviewManagementService();
                int reviewId = RequestAReviewAnsweredByBob(service);
                rights.GetFeaturesAndPermissions(contributors.GroupGuid.ToString());
                // Denies the review toolbar feature to the Contributors group in the sample
                // project.
                Assert.True(rights.SetGroupPermissions(toolbar, contributors.GroupGuid, "Deny", project));
                string template = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
                new Aspose.Words.Document().Save(template);
                // The report is requested on the approver's session, whose project group is the
                // denied one.
                Connect("bob", "bob-pass");
                apply.Value = "true";
                // A refusal is expected as a result with Success false, not as an exception.
                Assert.False(service.GenerateCustomAuditReport(new CustomReportGenerationParamters { AllWorkItemIDs = new List<int> { reviewId }, ReportName = "Audit " + reviewId, TemplatePath = template }, ReviewReportType.ApprovalAuditReport).Result.Success);
            }
            finally
            {
                apply.Value = "false";
                // Sets the toolbar back to Allow for the group after ApplyPermissions is switched
                // off.
                rights.SetGroupPermissions(toolbar, contributors.GroupGuid, "Allow", project);
                HttpContext.Current = null;
            }
        }

        /// <summary>
        /// Closing a review with approvers makes its Approval Audit report from the workspace's default template and
        /// attaches it to the review; the attached report is the one a closed review's report answers.
        /// </summary>
        [Fact]
        public void ClosingAReviewAttachesItsApprovalAuditReport()
        {
            Connect();
            try
            {
                var service = new ReviewManagementService();
                int reviewId = RequestAReviewAnsweredByBob(service);
                ChangeReviewStateInfo closed = service.UpdateReviewState(new ReviewResponseAction { ReviewId = reviewId, ReviewStates = ReviewStates.Closed, EmailSubject = "Closed", EmailContent = "Closed" }, false, false);
                Assert.Equal(WAStatusCode.Success, closed.StatusCode);
                // AuditReportsAttachedStatus is a JSON string, and its ApprovalAuditReport key
                // must be true.
                Assert.True((bool)JObject.Parse(closed.AuditReportsAttachedStatus)["ApprovalAuditReport"]);

                // No TemplatePath is given. For the closed review, the expired status shows that
                // the attached report was returned, and its text still holds the approver's
                // answers.
                ReportResult attached = service.GenerateCustomAuditReport(new CustomReportGenerationParamters { AllWorkItemIDs = new List<int> { reviewId }, ReportName = "Attached " + reviewId }, ReviewReportType.ApprovalAuditReport).Result;
                Assert.Equal(WAStatusCode.WA_STATUS_AUDITREPORT_EXPIRED, attached.Status);
                Assert.Matches(BobsAnswers, TextOf(attached.FileBytes));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    
        /// <summary>
        /// A macro saved under a random title is found again by that title in the collection's
        /// list, with its default due date kept as the string "5".
        /// </summary>
        [Fact]
        public void ASavedReviewMacroIsListedForTheCollection()
        {
            Connect();
            try
            {
                string title = "Macro " + Guid.NewGuid().ToString("N").Substring(0, 8);
                var service = new ReviewManagementService();
                Assert.True(service.RequestMacroReview(new ReviewMacroRequest { MacroTitle = title, Subject = "Spec review", DefaultDueDateValue = "5" }).Result);
                ReviewMacroResult macros = service.GetAllReviewMacroInfo();
                Assert.True(macros.IsSuccess);
                Assert.Equal("5", macros.ReviewMacroData.Single(m => m.MacroTitle == title).DefaultDueDateValue);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>GET and POST share /reviews/response: the contract's routes must still open together under webHttp.</summary>
        [Fact]
        public void TheContractOpensUnderWebHttp()
        {
            // No tokenkey is sent, so the operation itself refuses the call and ErrorHandler
            // answers with a 500. Getting that HTTP answer shows the host opened, because a
            // failure in Host would throw before any request is made.
            var refused = Assert.Throws<WebException>(() => ServiceHttpTests.Get<ReviewManagementService, IReviewManagementService>("/reviews/getallreviewmacroinfo"));
            Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)refused.Response).StatusCode);
        }

        /// <summary>A call without a tokenkey, or with one of no session, is refused with ServerService's statuses, as the feedback service's.</summary>
        [Fact]
        public void ACallWithoutASessionIsRefused()
        {
            try
            {
                // Request with no arguments installs a request that has no headers at all.
                ServicesStartTests.Request();
                Assert.Equal((int)WAStatusCode.BadRequest_MissingRequiredParameters, Assert.Throws<CustomWebServiceException>(() => new ReviewManagementService().GetAllReviewMacroInfo()).ExceptionDetail.Status);
                // The token names no session, so the call is refused as unauthorized instead of as
                // missing a parameter.
                ServicesStartTests.Request("tokenkey", "no-such-session");
                Assert.Equal((int)WAStatusCode.Fail_Unauthroized, Assert.Throws<CustomWebServiceException>(() => new FeedbackService().GetUsers()).ExceptionDetail.Status);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
