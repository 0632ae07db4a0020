/*
 * Saves a review meta info and two responses through a MongoReviewController made for a new GUID,
 * then reads them back through its query methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Integration.Mongo.Review;
using torneTo.Web.Common;
using Xunit;

namespace torneTo.Tests.Mongo
{
    public class MongoReviewControllerTests
    {
        [Fact]
        public void ReviewWithResponsesIsStoredAndReadBack()
        {
            var controller = new MongoReviewController(Guid.NewGuid());
            int reviewId = new Random().Next(1, int.MaxValue);
            var review = new ReviewMetaInfo { ReviewId = reviewId, Purpose = "check", Approvers = new List<UserInfo> { new UserInfo { Id = "approver" } } };

            // The first save inserts and reports isUpdate false. Saving the same review again
            // reports an update.
            Assert.Equal(OperationStatusTypes.Success, controller.SaveReviewMetaInfo(review, out bool isUpdate).OperationStatus);
            Assert.False(isUpdate);
            controller.SaveReviewMetaInfo(review, out isUpdate);
            Assert.True(isUpdate);

            // Two answered responses are saved, one from the listed approver on work item 7 and
            // one from a reviewer on work item 8.
            controller.SaveResponseMetaInfo(new ReviewResponseMetaInfo { ReviewId = reviewId, ReviewingWorkItemId = 7, ResponderId = "approver", Responded = true }, true, false);
            controller.SaveResponseMetaInfo(new ReviewResponseMetaInfo { ReviewId = reviewId, ReviewingWorkItemId = 8, ResponderId = "reviewer", Responded = true }, true, false);

            Assert.Equal("check", controller.GetReviewMetaInfo(reviewId).Purpose);
            List<ReviewResponseMetaInfo> responses = controller.GetAllReviewResponsesOfReview(reviewId);
            Assert.Equal(new[] { 7, 8 }, responses.Select(r => r.ReviewingWorkItemId).ToArray());
            // ResponseId is expected to grow in the order the responses were saved.
            Assert.True(responses[0].ResponseId < responses[1].ResponseId);
            // Only work item 7, the response from the listed approver, is expected among the
            // approval signatures.
            Assert.Equal(7, controller.GetReviewApprovalSignatureForReportFromMongo(reviewId).Single().ReviewingWorkItemId);
            // The result maps each review id to a count for the given user, and "reviewer"
            // answered one item.
            Assert.Equal(1, controller.GetCurrentUserAllItemsRespondedReviews(new List<int> { reviewId }, "reviewer")[reviewId]);
        }
    }
}
