using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    /// <summary>
    /// The review tree's nodes (my requests, assigned to me), the browse page state kept in the
    /// session, the background jobs that load the review lists, and the review icons and messages.
    /// </summary>
    public partial class ReviewMngtController
    {
        private const string SESSION_BROWSE_PAGE_INFO = "reviewbrowsepageinfo";
        private const string ALL_MY_REVIEWS_JOB = " : GetAllMyReviewsJob";
        private const string ALL_ASSIGNED_TO_ME_REVIEWS_JOB = " : GetAllAssignedToMeReviewsJob";
        internal const string ALL_MY_EXPIRED_REVIEWS_JOB = " : GetAllMyExpiredReviewsJob";
        internal const string ALL_MY_EXPIRED_REVIEWS_JOB_ID = " : GetAllMyExpiredReviewsJobId";

        /// <summary>The folders of "My Requested Reviews": active (and complete) requests and closed reviews.</summary>
        private Dictionary<string, ScItemCollection> GetMyRequestNodeReviews(List<ReviewRequestInfo> myReviews)
        {
            myReviews = myReviews ?? new List<ReviewRequestInfo>();
            return new Dictionary<string, ScItemCollection>
            {
                { CONST_ASSIGNED_TO_ACTIVE_REVIEWS_TEXT, ConvertFileReviewModel(GetActiveAndCompleteReviewItems(myReviews, new List<ReviewMngtTreeItem>()), COST_MY_REQUEST_REVIEW_ACTIVE_REQUEST_PATH, true) },
                { CONST_ASSIGNED_TO_CLOSE_REVIEWS_TEXT, ConvertFileReviewModel(GetClosedReviewItems(myReviews, new List<ReviewMngtTreeItem>()), COST_MY_REQUEST_REVIEW_CLOSED_REVIEW_PATH, true) }
            };
        }

        /// <summary>The folders of "Reviews Assigned To Me": active requests, active approvals, completed and closed reviews.</summary>
        private Dictionary<string, ScItemCollection> GetAssignToNodeReviews(List<ReviewRequestInfo> reviews)
        {
            reviews = reviews ?? new List<ReviewRequestInfo>();
            return new Dictionary<string, ScItemCollection>
            {
                { CONST_ASSIGNED_TO_ACTIVE_REVIEWS_TEXT, ConvertFileReviewModel(GetActiveReviewItems(reviews, new List<ReviewMngtTreeItem>()), COST_REVIEW_ASSIGN_TO_ME_ACTIVE_REQUEST_PATH, false) },
                { CONST_ASSIGNED_TO_ACTIVE_APPROVALS_TEXT, ConvertFileReviewModel(GetActiveApprovals(reviews, new List<ReviewMngtTreeItem>()), COST_REVIEW_ASSIGN_TO_ME_ACTIVE_APPROVAL_PATH, false) },
                { CONST_ASSIGNED_TO_COMPLETE_REVIEWS_TEXT, ConvertFileReviewModel(GetCompleteReviewItems(reviews, new List<ReviewMngtTreeItem>()), COST_REVIEW_ASSIGN_TO_ME_COMPLETE_REVIEW_PATH, false) },
                { CONST_ASSIGNED_TO_CLOSE_REVIEWS_TEXT, ConvertFileReviewModel(GetClosedReviewItems(reviews, new List<ReviewMngtTreeItem>()), COST_REVIEW_ASSIGN_TO_ME_CLOSED_REVIEW_PATH, false) }
            };
        }

        /// <summary>The refresh flag and area filter of the browse page ("forceToRefresh", "areaPathOperator", "areaPath").</summary>
        private Dictionary<string, string> GetUpdateBrowsePageInfoSession()
        {
            return Session[SESSION_BROWSE_PAGE_INFO] as Dictionary<string, string> ?? new Dictionary<string, string> { { "forceToRefresh", bool.FalseString } };
        }

        private void SetBrowsePageInfoSession(bool forceToRefresh, string areaPathOperator = null, string areaPath = null)
        {
            Dictionary<string, string> browsePageInfo = new Dictionary<string, string> { { "forceToRefresh", forceToRefresh.ToString() } };
            if (areaPathOperator != null && areaPath != null)
            {
                browsePageInfo["areaPathOperator"] = areaPathOperator;
                browsePageInfo["areaPath"] = areaPath;
            }
            Session[SESSION_BROWSE_PAGE_INFO] = browsePageInfo;
        }

        /// <summary>A cancelled review leaves the user's requested reviews.</summary>
        private void RemoveCancelledReqReviewFromSession(int reviewId)
        {
            List<ReviewRequestInfo> myReviews = MyReviewRequestInfoCollection;
            if (myReviews != null && myReviews.RemoveAll(review => review != null && review.ReviewId == reviewId) > 0)
            {
                MyReviewRequestInfoCollection = myReviews;
            }
        }

        /// <summary>Completes the tree with the user images and dates in the user's time zone, date format and time stamp setting.</summary>
        private void AddUserImageUrlAndEmptyFolder(ScItemCollection childrens, bool withUserImageUrl)
        {
            AddUserImageUrlAndEmptyFolder(childrens, withUserImageUrl, GetTimeZoneOffsetByUtcSetting(), GetTimeStampShowSetting(), GetDateTimePattern());
        }

        /// <summary>Keeps the given work items, by id, with those already in the session.</summary>
        private void SetWorItemsInfoSession(WorkItemInfoCollection workItemInfoCollection)
        {
            Dictionary<int, WorkItemInfo> workItemsInfo = WorkItemsInfo ?? new Dictionary<int, WorkItemInfo>();
            foreach (WorkItemInfo workItemInfo in workItemInfoCollection)
            {
                workItemsInfo[workItemInfo.WorkItemId] = workItemInfo;
            }
            WorkItemsInfo = workItemsInfo;
        }

        /// <summary>
        /// A baseline made from a review (or moved) gives the review its new server path, in both
        /// review lists of the session.
        /// </summary>
        public OperationResult UpdateRelServerPathInReviewRequestInfo(ScFileItem scFileItem, string fileType, string parentPath, int reviewId)
        {
            List<ReviewRequestInfo> myReviews = MyReviewRequestInfoCollection;
            List<ReviewRequestInfo> assignedReviews = AssignToMeReviewRequestInfoCollection;
            foreach (ReviewRequestInfo review in (myReviews ?? new List<ReviewRequestInfo>()).Concat(assignedReviews ?? new List<ReviewRequestInfo>()).Where(review => review != null && review.ReviewId == reviewId))
            {
                review.RelServerPath = scFileItem.RelServerPath;
            }
            MyReviewRequestInfoCollection = myReviews;
            AssignToMeReviewRequestInfoCollection = assignedReviews;
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>Background job: the user's requested (or expired) reviews, cached for 24 hours under the token.</summary>
        public void GetAllMyReviewsJob(string tokenKey, bool closeIfExpired)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetAllMyReviewsJob() : Start");
            List<ReviewRequestInfo> reviews = GetAllMyReviewsTask(tokenKey, closeIfExpired).Result;
            RedisHelper.SaveInCache(tokenKey + (closeIfExpired ? ALL_MY_EXPIRED_REVIEWS_JOB : ALL_MY_REVIEWS_JOB), JsonConvert.SerializeObject(reviews), TimeSpan.FromHours(24));
            DebugLogger.LogDebug("ReviewMngtController.GetAllMyReviewsJob() : End");
        }

        /// <summary>Background job: the reviews assigned to the user, cached for 24 hours under the token.</summary>
        public void GetAllAssignedToMeReviewsJob(string tokenKey)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetAllAssignedToMeReviewsJob() : Start");
            List<ReviewRequestInfo> reviews = GetAllAssignedToMeTask(tokenKey).Result;
            RedisHelper.SaveInCache(tokenKey + ALL_ASSIGNED_TO_ME_REVIEWS_JOB, JsonConvert.SerializeObject(reviews), TimeSpan.FromHours(24));
            DebugLogger.LogDebug("ReviewMngtController.GetAllAssignedToMeReviewsJob() : End");
        }

        /// <summary>The icon of a closed review, by how its reviewers answered (setReviewFileToolTip reads it back).</summary>
        private string GetClosedReviewCssClass(ClosedReviewStatus closedReviewStatus)
        {
            switch (closedReviewStatus)
            {
                case ClosedReviewStatus.AllRejected: return "rvm-allrejected-icon-pos";
                case ClosedReviewStatus.AllApproved: return "rvm-allapproved-icon-pos";
                case ClosedReviewStatus.AllNotResponded: return "rvm-allnotresponded-icon-pos";
                case ClosedReviewStatus.SomeApprovedSomeRejected: return "rvm-someapprovedsomerejected-icon-pos";
                case ClosedReviewStatus.SomeApprovedSomeRejectedSomeNotResponded: return "rvm-someApprovedsomerejectedsomenotresponded-icon-pos";
                case ClosedReviewStatus.SomeApprovedSomeNotRespondd: return "rvm-someapprovedsomenotrespondd-icon-pos";
                case ClosedReviewStatus.SomeRejectedSomeNotRespondd: return "rvm-somerejectedsomeNotrespondd-icon-pos";
                case ClosedReviewStatus.StakeHolderAllResponded: return "rvm-stakeholderallresponded-icon-pos";
                case ClosedReviewStatus.StakeHolderAllNotResponded: return "rvm-stakeHolderallnotresponded-icon-pos";
                case ClosedReviewStatus.StakeHolderSomeRespondedSomeNot: return "rvm-stakeholdersomerespondedsomeNot-icon-pos";
                default: return "rvm-unabletofindstatus-icon-pos";
            }
        }

        /// <summary>The work items whose state could not be moved to the review's post state; empty when all moved.</summary>
        private string GetStateUpdationErrorMessage(string postState, List<ReviewItemStateUpdationResult> itemsStateUpdationResults)
        {
            List<ReviewItemStateUpdationResult> failed = itemsStateUpdationResults?.Where(result => result != null && result.Status == WAStatusCode.TransitionFailed).ToList();
            if (string.IsNullOrEmpty(postState) || failed == null || failed.Count == 0)
            {
                return string.Empty;
            }
            return "Could not update the state to '" + postState + "' of the following work items: " + string.Join(", ", failed.Select(result => result.ItemType + " " + result.ItemId + ": " + result.ItemTitle));
        }
    }
}
