/*
 * Checks two review-screen paths: completing a review through the UI over a hosted
 * ReviewManagementService, and the revision list that ReviewMngtController builds from its
 * session. The first test creates the review through direct service calls and clears
 * HttpContext.Current. It then connects again for the token the UI call carries, and only after
 * that hosts the service, so the UI reaches it over HTTP. The second test seeds two session
 * dictionaries keyed by work item id and reads each work item's revisions back as JSON.
 */
using System.Collections.Generic;
using System.Linq;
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
            // The token from this connect is discarded; the call only prepares the context for the
            // direct service call that creates the review.
            ReviewManagementServiceTests.Connect();
            int reviewId;
            try
            {
                reviewId = ReviewManagementServiceTests.RequestAReviewAnsweredByBob(new ReviewManagementService());
            }
            finally
            {
                // Clearing the context in finally keeps the direct call's context from reaching
                // the later connect and the hosted call, even if creating the review throws.
                HttpContext.Current = null;
            }
            // This second connect supplies the token the UI sends, and its context is cleared at
            // once so the hosted service sees only the HTTP request.
            string token = ReviewManagementServiceTests.Connect();
            HttpContext.Current = null;
            using (var services = ServiceHttpTests.Host<ReviewManagementService, IReviewManagementService>())
            {
                // The answer is JSON text whose auditReportsAttachedStatus is itself a JSON
                // string, so that field is parsed a second time below.
                JObject answer = JObject.Parse(UiOverServices.For(services).UpdateReview(token, reviewId, "1"));

                // errorDetails is the assertion message, so a failed update reports the service's
                // reason.
                Assert.True((bool)answer["result"], (string)answer["errorDetails"]);
                Assert.True((bool)JObject.Parse((string)answer["auditReportsAttachedStatus"])["ApprovalAuditReport"]);
            }
        }

        /// <summary>A work item of two revisions whose latest one is marked (approved and reviewed, or reviewed only) still lists the latest first.</summary>
        [Fact]
        public void AMarkedLatestRevisionStaysFirstInTheRevisionList()
        {
            var review = UiTestContext.WithRequest(new Web.UI.Areas.ReviewMngt.Controllers.ReviewMngtController(), "/ReviewMngt/ReviewMngt/GetAllRevisionInfoAgainstWorkitemFromSession");
            review.Session["workitemrevisionrangeinfo"] = new Dictionary<int, List<Web.UI.RequirementToolKit.Models.RevisionInfo>>
            {
                [1] = new List<Web.UI.RequirementToolKit.Models.RevisionInfo> { new Web.UI.RequirementToolKit.Models.RevisionInfo { RevisionNumber = 1 }, new Web.UI.RequirementToolKit.Models.RevisionInfo { RevisionNumber = 2 } },
                [2] = new List<Web.UI.RequirementToolKit.Models.RevisionInfo> { new Web.UI.RequirementToolKit.Models.RevisionInfo { RevisionNumber = 1 }, new Web.UI.RequirementToolKit.Models.RevisionInfo { RevisionNumber = 2 } }
            };
            // Work item 1 has revision 2 both approved and reviewed, and work item 2 has it
            // reviewed only; both must list revision 2 before revision 1.
            review.Session["workitemrevisionresponseinfo"] = new Dictionary<int, Web.UI.RequirementToolKit.Models.RevisionResponseStatusInfo>
            {
                [1] = new Web.UI.RequirementToolKit.Models.RevisionResponseStatusInfo { WorkitemId = 1, LastApprovedRevision = 2, LastReviewedRevision = 2 },
                [2] = new Web.UI.RequirementToolKit.Models.RevisionResponseStatusInfo { WorkitemId = 2, LastReviewedRevision = 2 }
            };

            foreach (int workItemId in new[] { 1, 2 })
            {
                JToken revisions = JObject.FromObject(review.GetAllRevisionInfoAgainstWorkitemFromSession(workItemId).Data)["result"];
                Assert.Equal(new[] { 2, 1 }, revisions.Select(revision => (int)revision["RevisionNumber"]));
            }
        }
    }
}
