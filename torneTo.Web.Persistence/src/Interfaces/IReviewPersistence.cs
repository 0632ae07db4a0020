/*
 * Declares persistence for review meta info and its response meta info, keyed by integer review
 * ids. Most calls return an OperationResult wrapper, while the report and lookup methods return
 * typed values directly. Responses can be saved or updated one at a time or in bulk for a review,
 * and GetNewResponseId supplies integer response ids.
 */
using System;
using System.Collections.Generic;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.ReviewManagement;

namespace torneTo.Web.Persistence.Interfaces
{
    public interface IReviewPersistence
    {

        OperationResult GetReviewIdsFromMongo(List<WorkItemWithStartToEndRev> workItemWithStartToEndRevs, string projectId);

        OperationResult SaveReviewMetaInfo(ReviewMetaInfo reviewMetaInfo, bool autoImport = false);
        /// <summary>
        /// Both flags are optional and default to false, so callers that omit them take the
        /// ordinary path.
        /// </summary>
        OperationResult SaveResponseMetaInfo(ReviewResponseMetaInfo responseMetaInfo, bool autoImport = false, bool isWorkItemFieldsResponseMetaInfo=false);
        OperationResult GetReviewMetaInfo(int reviewId);
        OperationResult UpdateReviewingItemRequestRevProperty(List<ReviewResponseMetaInfo> responseMetaInfos);
        OperationResult GetAssignedToUserReviews(string userId);
        OperationResult GetReviewingItemLastApprovedNReviewdRevision(int reviewingItemId);
        bool CheckIfReviewMetaInfoExists(int reviewId);
        ReviewAuditReportApprovalAndReviewalMetaData GetReviewDataForReport(int reviewId);
        int GetSourceReviewWiCount(int reviewId);
        List<ReviewReportResponsesMetaData> GetReviewResponsesDataForReport(int reviewId, bool isApprover);
        List<ReviewResponseMetaInfo> GetReviewApprovalSignatureForReport(int reviewId);
        /// <summary>
        /// The value is typed as object, so the compiler does not check it against the property
        /// named by the string.
        /// </summary>
        OperationResult UpdateReviewProperties(int reviewId, String propertyName, object value);
        int GetNewResponseId();
        OperationResult AddResponseMetaInfosInBulk(int reviewId, List<ReviewResponseMetaInfo> responseMetaInfos);
        OperationResult UpdateReviewMetaInfoSourceControl(int reviewId);
        OperationResult UpdateReviewResponseMetaInfo(ReviewResponseMetaInfo responseMetaInfo, bool isWorkItemFieldsResponseMetaInfo = false);
        OperationResult UpdateResponseMetaInfosInBulk(int reviewId, List<ReviewResponseMetaInfo> responseMetaInfos);
        /// <summary>
        /// This method takes the project id as a Guid, whereas GetReviewIdsFromMongo takes it as a
        /// string.
        /// </summary>
        List<int> GetAllReviewsFromMongo(Guid projectId, DateTime fromDate, DateTime toDate);
        Dictionary<int, int> GetCurrentUserAllItemsRespondedReviews(List<int> reviewIds, string userId);
        OperationResult GetAllResponsesPageDataFromMongo(ResponseMetaInfoFilterParam responseParam);
        List<string> GetResponseCustomStatesOfReviewFromMongo(int reviewId);
    }
}
