using System.Web;
using Newtonsoft.Json.Linq;
using torneTo.Tests.Services;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.UI
{
    public class ReviewMngtControllerTests
    {
        /// <summary>Completing a review on the review screen: ReviewManagementService closes it and attaches its reports, and the screen reads that as done.</summary>
        [Fact]
        public void ACompletedReviewReadsAsClosedWithItsReportsAttached()
        {
            ReviewManagementServiceTests.Connect();
            int reviewId;
            try
            {
                reviewId = ReviewManagementServiceTests.RequestAReviewAnsweredByBob(new ReviewManagementService());
            }
            finally
            {
                HttpContext.Current = null;
            }
            string token = ReviewManagementServiceTests.Connect();
            HttpContext.Current = null;
            using (var services = ServiceHttpTests.Host<ReviewManagementService, IReviewManagementService>())
            {
                JObject answer = JObject.Parse(UiOverServices.For(services).UpdateReview(token, reviewId, "1"));

                Assert.True((bool)answer["result"], (string)answer["errorDetails"]);
                Assert.True((bool)JObject.Parse((string)answer["auditReportsAttachedStatus"])["ApprovalAuditReport"]);
            }
        }
    }
}
