using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using torneTo.Web.Common;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>ReviewManagementService as the UI calls it, on the sample project of the Azure DevOps stand-in.</summary>
    public class ReviewManagementServiceTests
    {
        /// <summary>A request of alice's session connected to the sample project, as Connect leaves it.</summary>
        internal static string ConnectAlice()
        {
            string token = ServicesStartTests.SignIn();
            ServicesStartTests.Request("tokenkey", token, "SetServerUri", "http://127.0.0.1/tfs/DefaultCollection", "SetProjectUri", "5a1e0000-0000-0000-0000-000000000002",
                "ScRootFolder", "SampleProject", "connectedteamfolder", "5a1e0000-0000-0000-0000-000000000003", "connectedteamguid", "5a1e0000-0000-0000-0000-000000000003",
                "SetCollectionName", "DefaultCollection", "SetProjectName", "SampleProject", "collectionId", "5a1e0000-0000-0000-0000-000000000001");
            Assert.NotNull(new AuthenticationService().Connect());
            return token;
        }

        [Fact]
        public void ARequestedReviewIsReadBack()
        {
            ConnectAlice();
            try
            {
                var alice = new UserInfo { Id = "5a1e0000-0000-0000-0000-0000000000a1", Name = "Alice Admin", EmailId = "alice@sample.local", AccountName = "alice" };
                var bob = new UserInfo { Id = "5a1e0000-0000-0000-0000-0000000000b2", Name = "Bob Tester", EmailId = "bob@sample.local", AccountName = "bob" };
                string subject = "Review " + Guid.NewGuid().ToString("N").Substring(0, 8);
                var request = new ReviewRequest
                {
                    InitiatedBy = alice, Approvers = new List<UserInfo> { bob }, StakeHolders = new List<UserInfo>(), Subject = subject, Description = "Please review",
                    DueDate = DateTime.UtcNow.AddDays(7).ToString("MM/dd/yyyy"), AreaPath = "SampleProject", Url = "http://127.0.0.1/ReviewMngt?reviewId=[reviewId]", EmailSubject = subject, EmailContent = "Please review",
                    ReviewItems = new List<ReviewItemInfo> { new ReviewItemInfo { ItemId = 2, ItemTitle = "User signs in with a password", ItemType = "User Story", ItemRevisionNumber = 1 } }
                };
                var service = new ReviewManagementService();
                ReviewRequestResult result = service.RequestReview(request).Result;
                Assert.True(result.ReviewId > 0);
                ReviewRequestInfo info = service.GetReviewRequestInfo(result.ReviewId);
                Assert.Equal(subject, info.ReviewTitle);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    
        [Fact]
        public void ASavedReviewMacroIsListedForTheCollection()
        {
            ConnectAlice();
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
            Assert.Equal("null", ServiceHttpTests.Get<ReviewManagementService, IReviewManagementService>("/reviews/getallreviewmacroinfo"));
        }
    }
}
