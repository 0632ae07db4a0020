/*
 * Works out which revisions of a reviewed work item were approved by completed reviews, and finds
 * review ids and full review details for callers. GetReviewdItemRevisions reads review and
 * response metadata for one item, keeps completed reviews whose approvers all count as approved
 * (or reviewer-only reviews), and builds one approved-revision record per qualifying review.
 * SetUpdateIdInReviewerApprovedRevisionCollection then fills missing update ids from supplied
 * update infos. GetReviewIds and GetReviewIdsInBatch expand start/end revision ranges into
 * explicit lists before querying. GetReviewDetails combines a server element with stored metadata
 * and responses into one details record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;
using System.Web;

using torneTo.Web.Common;
using torneTo.Web.Common.Entities.ReviewManagement;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.WordImport;
using System.Net;

namespace torneTo.BAL
{
    public partial class ReviewRepository	: IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
	{
        #region public methods

        /// <summary>
        /// Method to get set of approved revision for the candidate work item id from the reviews
        /// </summary>
        /// <param name="reviewdItemId">Candidate work item ID</param>
        /// <returns>ReviewerApprovedRevisionCollection</returns>
        public ReviewerApprovedRevisionCollection GetReviewdItemRevisions(int reviewdItemId, bool isCallForUpdateId = false, UpdateInfoCollection updateInfos = null)
        {
            // Each step is timed by subtracting DateTime.Now tick counts; the elapsed ticks are
            // wrapped in a DateTime only so its Minute and Second parts can be logged.
            DebugLogger.LogStart(nameof(ReviewRepository), nameof(GetReviewdItemRevisions));
            var now = DateTime.Now.Ticks;
            ReviewerApprovedRevisionCollection items = new ReviewerApprovedRevisionCollection();
            try
            {
                List<int> revIds = new List<int>();
                List<int> updateIds = new List<int>();
                ReviewerApprovedRevisionCollection reviewerApprovedRevisionCollection = new ReviewerApprovedRevisionCollection();
                List<ReviewMetaInfo> closeReviews = null;
                var mongoStart = DateTime.Now.Ticks;
                // All review metadata that mentions this item is loaded once; later steps filter
                // this list in memory rather than querying again.
                List<ReviewMetaInfo> reviewMetaInfoCollectionsFromMongo = GetReviewMetaInfoCollection(reviewdItemId, false);
                mongoStart = DateTime.Now.Ticks - mongoStart;
                var st = new DateTime(mongoStart);
                DebugLogger.LogInfo($"Time take to get Reviews metainfo is: " + $" Minutes {st.Minute} and Second {st.Second}");
                if (reviewMetaInfoCollectionsFromMongo != null && reviewMetaInfoCollectionsFromMongo.Count > 0)
                {
                    DebugLogger.LogInfo($"Total Review count is: " + $"{reviewMetaInfoCollectionsFromMongo.Count}");
                    // Only reviews in the Completed state can produce an approved revision; if
                    // there are none, closeReviews stays null and the whole loop is skipped.
                    closeReviews = reviewMetaInfoCollectionsFromMongo.FindAll(review => review.State == ReviewStates.Completed);
                }

                if (closeReviews != null && closeReviews.Count > 0)
                { 
                    DebugLogger.LogInfo($"Close Review count is: " + $"{closeReviews.Count}");
                    var mongoTicks = DateTime.Now.Ticks;
                    // Responses are loaded only when at least one completed review exists, and are
                    // shared by every review in the loop, which filters them by ReviewId.
                    List<ReviewResponseMetaInfo> reviewResponseMetaInfoCollectionFromMongo = GetResponseMetaInfoCollection(reviewdItemId, false);
                    mongoTicks = DateTime.Now.Ticks - mongoTicks;
                    var mongoElapsed = new DateTime(mongoTicks);
                    DebugLogger.LogInfo($"Time take to get WorkItem resonses metainfo is: " + $" Minutes {mongoElapsed.Minute} and Second {mongoElapsed.Second}");
                    DebugLogger.LogInfo($"WorkItem id " + $"{reviewdItemId}" + " and response count is: " + $"{reviewResponseMetaInfoCollectionFromMongo.Count}");
                    for (int i = 0; i < closeReviews.Count; i++)
                    {
                        ReviewMetaInfo reviewMetaInfo = closeReviews[i];
                        if (reviewMetaInfo != null)
                        {
                            // -1 marks "item not found in this review"; those values then flow
                            // unchanged into the request and close fields of any record built
                            // below.
                            int itemReviewRev = -1;
                            int itemReviewUpdateId = -1;
                            var reviewItem = reviewMetaInfo.Items.Find(item => item.ItemId == reviewdItemId);
                            if (reviewItem != null)
                            {
                                itemReviewRev = reviewItem.ItemRevisionNumber;
                                itemReviewUpdateId = reviewItem.ItemUpdateId;
                                // Items without an update id are recorded once per revision
                                // number; only whether these lists end up non-empty matters, as
                                // the trigger for filling update ids later.
                                if (reviewItem.ItemUpdateId <= 0 && !updateIds.Contains(reviewItem.ItemRevisionNumber))
                                {
                                    revIds.Add(reviewItem.ItemId);
                                    updateIds.Add(reviewItem.ItemRevisionNumber);
                                }
                            }

                            // Reviews with approvers need every approver accounted for; reviews
                            // with only stakeholders take the else-if branch and are accepted
                            // without an approval count.
                            if (reviewMetaInfo.Approvers != null && reviewMetaInfo.Approvers.Count > 0)
                            {
                                var responderType = ResponderType.Approver;
                                // A review that also has stakeholders is tagged
                                // ApproverAndReviewer, otherwise Approver; the reviewer-only
                                // branch uses Reviewer.
                                if (reviewMetaInfo.StakeHolders != null && reviewMetaInfo.StakeHolders.Count > 0)
                                {
                                    responderType = ResponderType.ApproverAndReviewer;
                                }

                                // Keeps only approving responses that came from approvers in this
                                // review; responses without ReviewResponseData are excluded.
                                List<ReviewResponseMetaInfo> collectionAgainstReview = reviewResponseMetaInfoCollectionFromMongo.FindAll(resp => resp.ReviewId == reviewMetaInfo.ReviewId && resp.ReviewResponseData != null && resp.ReviewResponseData.ResponderIsApprover && resp.ResponderRating == ResponseState.Approved);

                                if (collectionAgainstReview != null)
                                {
                                    // When no approver response exists, the close revision and
                                    // update id fall back to the values the review was requested
                                    // on.
                                    int resItemRev = itemReviewRev;
                                    int resItemUpdateId = itemReviewUpdateId;
                                    int approvedCount = 0;
                                    if (collectionAgainstReview.Count > 0)
                                    {
                                        // The close point is the highest revision and update id
                                        // any approver approved, taken separately; for example
                                        // responses at revisions 5 and 8 give a close revision of
                                        // 8.
                                        resItemRev = collectionAgainstReview.Max(resp => resp.ReviewingItemResponseRev);
                                        resItemUpdateId = collectionAgainstReview.Max(resp => resp.ReviewingItemResponseUpdateId);
                                        for (int approverIndex = 0; approverIndex < reviewMetaInfo.Approvers.Count; approverIndex++)
                                        {
                                            string approverId = reviewMetaInfo.Approvers[approverIndex].Id;
                                            // An approver counts when any response of theirs in
                                            // this review is Approved, matched either by
                                            // ResponderId or by ResponderInfo.Id.
                                            if (reviewResponseMetaInfoCollectionFromMongo.Find(resp => (resp.ReviewId == reviewMetaInfo.ReviewId && (resp.ResponderId == approverId || (resp.ResponderInfo != null && resp.ResponderInfo.Id == approverId)) && resp.ResponderRating == ResponseState.Approved)) != null)
                                            {
                                                approvedCount++;
                                            }
                                            else
                                            {
                                                // Without an approved response, an approver can
                                                // still count through the per-user state list; if
                                                // that list is null or empty the approver is simply
                                                // not counted and the loop continues.
                                                if (reviewMetaInfo.UserBasedStateInfo != null && reviewMetaInfo.UserBasedStateInfo.Count > 0)
                                                {
                                                    var isUserInfoAvailableInUserBasedStateInfo = reviewMetaInfo.UserBasedStateInfo.Exists((userId) => userId.ReviewerId == approverId);

                                                    var isApproverRejected = reviewResponseMetaInfoCollectionFromMongo.Find(resp => resp.ReviewId == reviewMetaInfo.ReviewId && (resp.ResponderId == approverId || (resp.ResponderInfo != null && resp.ResponderInfo.Id == approverId)) && resp.ResponderRating == ResponseState.Rejected);
                                                    // An approver missing from the state list, or one
                                                    // with a Rejected response, stops counting; the
                                                    // current approver is then uncounted, so the total
                                                    // cannot reach the approver count and this review
                                                    // gets no record.
                                                    if (!isUserInfoAvailableInUserBasedStateInfo || isApproverRejected != null)
                                                    {
                                                        break;
                                                    }

                                                    // Listed in the state list with no rejection, so the
                                                    // approver is treated as approved.
                                                    approvedCount++;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no approving response at all, the count is the
                                        // number of state-list entries whose ReviewerId belongs to
                                        // an approver.
                                        if (reviewMetaInfo.UserBasedStateInfo != null && reviewMetaInfo.UserBasedStateInfo.Count > 0)
                                        {
                                            for (int userBasedStateInfoCount = 0; userBasedStateInfoCount < reviewMetaInfo.UserBasedStateInfo.Count; userBasedStateInfoCount++)
                                            {
                                                if (reviewMetaInfo.Approvers.Exists((userId) => userId.Id == reviewMetaInfo.UserBasedStateInfo[userBasedStateInfoCount].ReviewerId))
                                                {
                                                    approvedCount++;
                                                }
                                            }
                                        }
                                    }
                                    // Example: 3 approvers, 2 with approved responses and the
                                    // third listed in the state list without a rejection gives 3,
                                    // so a record is added.
                                    if (approvedCount == reviewMetaInfo.Approvers.Count)
                                    {
                                        var closedType = GetReviewClosedType(reviewMetaInfo);
                                        // The stored review URL is a template; its "[reviewId]"
                                        // placeholder is replaced with this review's id.
                                        var url = reviewMetaInfo.Url.Replace("[reviewId]", reviewMetaInfo.ReviewId.ToString());
                                        var approvedRevision = new ReviewerApprovedRevision();
                                        // Each record starts with a single status for its own
                                        // review; the merging pass below may replace it.
                                        var reviewStatuses = new List<ReviewStatus>() { new ReviewStatus() { ReviewId = reviewMetaInfo.ReviewId, ClosedType = closedType, ReviewUrl = url } };
                                        approvedRevision.ReviewStatus = reviewStatuses;
                                        approvedRevision.ItemRequestRevision = itemReviewRev;
                                        approvedRevision.ItemRequestUpdateId = itemReviewUpdateId;
                                        approvedRevision.ItemCloseRevision = resItemRev;
                                        approvedRevision.ItemCloseUpdateId = resItemUpdateId;
                                        approvedRevision.ResponderType = responderType;
                                        reviewerApprovedRevisionCollection.Add(approvedRevision);
                                    }
                                }
                            }
                            else if (reviewMetaInfo.StakeHolders != null && reviewMetaInfo.StakeHolders.Count > 0)
                            {
                                // Reviewer-only completed reviews are always added, with no
                                // requirement on how many stakeholders responded.
                                var url = reviewMetaInfo.Url.Replace("[reviewId]", reviewMetaInfo.ReviewId.ToString());
                                // Mirrors the approver filter but keeps approving responses from
                                // non-approvers.
                                List<ReviewResponseMetaInfo> collectionAgainstReview = reviewResponseMetaInfoCollectionFromMongo.FindAll(resp => resp.ReviewId == reviewMetaInfo.ReviewId && resp.ReviewResponseData != null && !resp.ReviewResponseData.ResponderIsApprover && resp.ResponderRating == ResponseState.Approved);

                                int maxRevNumber = itemReviewRev;
                                int maxUpdateId = itemReviewUpdateId;

                                // As in the approver branch, the close revision and update id
                                // default to the requested ones when no approving response exists.
                                if (collectionAgainstReview != null && collectionAgainstReview.Count > 0)
                                {
                                    maxRevNumber = collectionAgainstReview.Max(resp => resp.ReviewingItemResponseRev);
                                    maxUpdateId = collectionAgainstReview.Max(resp => resp.ReviewingItemResponseUpdateId);
                                }
                                var closedType = GetReviewClosedType(reviewMetaInfo);
                                reviewerApprovedRevisionCollection.Add(new ReviewerApprovedRevision()
                                {
                                    ReviewStatus = new List<ReviewStatus>() { new ReviewStatus() { ReviewId = reviewMetaInfo.ReviewId, ClosedType = closedType, ReviewUrl = url } },
                                    ResponderType = ResponderType.Reviewer,
                                    ItemRequestRevision = itemReviewRev,
                                    ItemRequestUpdateId = itemReviewUpdateId,
                                    ItemCloseRevision = maxRevNumber,
                                    ItemCloseUpdateId = maxUpdateId
                                });
                            }
                        }
                    }
                }

                // Update ids are filled in only when the caller asks for update-id matching and
                // some review item had no update id of its own.
                if (isCallForUpdateId && revIds.Count > 0 && updateIds.Count > 0)
                { 
                    SetUpdateIdInReviewerApprovedRevisionCollection(reviewerApprovedRevisionCollection, updateInfos);
                }

                if (reviewerApprovedRevisionCollection.Count > 0)
                {
                    // Records are merged by request revision, or by request update id when
                    // isCallForUpdateId is set; that key decides which records are treated as the
                    // same request.
                    foreach (ReviewerApprovedRevision reviewerApprovedRevision in reviewerApprovedRevisionCollection)
                    {
                        ReviewerApprovedRevision existingReview = null;
                        if (isCallForUpdateId)
                        {
                            existingReview = items.Find(item => item.ItemRequestUpdateId == reviewerApprovedRevision.ItemRequestUpdateId);
                        }
                        else
                        {
                            existingReview = items.Find(item => item.ItemRequestRevision == reviewerApprovedRevision.ItemRequestRevision);
                        }
                        if (existingReview == null)
                        {
                            // Only the first record for a key gets its status list from
                            // GetReviewStatus, which is given the whole collection; later records
                            // with the same key keep their single status.
                            reviewerApprovedRevision.ReviewStatus = GetReviewStatus(reviewerApprovedRevision, reviewerApprovedRevisionCollection, isCallForUpdateId);
                        }
                        // Every record is added, including ones whose key is already present; none
                        // are dropped here.
                        items.Add(reviewerApprovedRevision);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so the caller receives whatever was added to
                // items before the failure, possibly an empty collection.
                DebugLogger.LogError(e);
            }
            now = DateTime.Now.Ticks - now;
            var last = new DateTime(now);
            DebugLogger.LogInfo($"Total Time take to get GetReviewdItemRevisions is: " + $" Minutes {last.Minute} and Second {last.Second}");
            DebugLogger.LogEnd(nameof(ReviewRepository), nameof(GetReviewdItemRevisions));
            return items;
        }

        /// <summary>
        /// Changes only ItemRequestUpdateId on records that lack one (zero or negative); close
        /// revisions and update ids are left as they are.
        /// </summary>
        private void SetUpdateIdInReviewerApprovedRevisionCollection(ReviewerApprovedRevisionCollection reviewerApprovedRevisions, UpdateInfoCollection updateInfos)
        {
            DebugLogger.LogStart(nameof(ReviewRepository), nameof(SetUpdateIdInReviewerApprovedRevisionCollection));
            try
            {
                // Returns without changes when there are no records or no update infos, so a null
                // updateInfos is harmless.
                if (reviewerApprovedRevisions.Count > 0 && updateInfos != null && updateInfos.Count > 0)
                {
                    // The dictionary maps a revision number to an update id taken from updateInfos
                    // and is looked up by each record's request revision.
                    Dictionary<int, int> revsAndUpdateIds = CommonUtility.GetMaxUpdateIdAgainstRevs(updateInfos);
                    if (revsAndUpdateIds.Count > 0)
                    {
                        foreach (var item in reviewerApprovedRevisions)
                        {
                            if (item.ItemRequestUpdateId <= 0)
                            {
                                // Example: a record requested at revision 7 with update id -1 and
                                // a map entry 7 → 42 ends with update id 42; revisions absent from
                                // the map stay unchanged.
                                if (revsAndUpdateIds.TryGetValue(item.ItemRequestRevision, out int updateId))
                                {
                                    item.ItemRequestUpdateId = updateId;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd(nameof(ReviewRepository), nameof(SetUpdateIdInReviewerApprovedRevisionCollection));
        }

        /// <summary>
        /// Method to get the review id's of the associated WorkItem in batch
        /// </summary>
        /// <param name="workItemParams">WorkItem IDs</param>
        /// <param name="searchAcrossPrject">This is WorkItem ID's in current project or in all projects</param>
        /// <returns>OperationResult</returns>
        public OperationResult GetReviewIdsInBatch(List<WorkItemParam> workItemParams,  bool searchAcrossPrject)
        {
            // Starts from a Failed result, which is returned only if no exception occurs and the
            // core call does not replace it.
            DebugLogger.LogStart(nameof(ReviewRepository), nameof(GetReviewIds));
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed, null);
            try
            {
                List<int> revList = null;
                List<int> verList = null;
                List<WorkItemWithStartToEndRev> workItemWithStartToEndRevs = new List<WorkItemWithStartToEndRev>();
                // Each parameter's revision and version ranges are expanded into explicit number
                // lists; a fresh pair of lists is made per work item so entries do not share them.
                foreach (WorkItemParam workItemParam in workItemParams)
                {
                    revList = new List<int>();
                    verList = new List<int>();
                    // Both bounds being 0 means "no revision range"; otherwise every value from
                    // start to end inclusive is listed, for example 3 to 5 gives 3, 4, 5, and a
                    // start above the end gives an empty list.
                    if (workItemParam.WorkItemStartRev != 0 || workItemParam.WorkItemEndRev != 0)
                    {
                        for (int rev = workItemParam.WorkItemStartRev; rev <= workItemParam.WorkItemEndRev; rev++)
                        {
                            revList.Add(rev);
                        }
                    }
                    // Version ranges follow the same rule as revision ranges, independently of
                    // them.
                    if (workItemParam.WorkItemStartVer != 0 || workItemParam.WorkItemEndVer != 0)
                    {
                        for (int ver = workItemParam.WorkItemStartVer; ver <= workItemParam.WorkItemEndVer; ver++)
                        {
                            verList.Add(ver);
                        }
                    }
                    // Work items with neither a revision nor a version range are left out of the
                    // batch entirely.
                    if (revList.Count > 0 || verList.Count > 0)
                    {
                        workItemWithStartToEndRevs.Add(new WorkItemWithStartToEndRev() { WorkItemId = workItemParam.WorkItemId, StartToEndRev = revList, StartToEndVer = verList });
                    }
                }
                operationResult = GetReviewIdsBatchCore(workItemWithStartToEndRevs, searchAcrossPrject);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                // Failures are logged and rethrown to the caller, so the end-of-method log line is
                // reached only on success.
                throw e;
            }
            DebugLogger.LogEnd(nameof(ReviewRepository), nameof(GetReviewIds));
            return operationResult;
        }
        /// <summary>
        /// Method to get the review id's of the associated WorkItem
        /// </summary>
        /// <param name="workItemId">WorkItem ID</param>
        /// <returns>OperationResult</returns>
        public OperationResult GetReviewIds(int workItemId, int startRev, int endRev, bool searAcrossProject)
        {
            DebugLogger.LogStart(nameof(ReviewRepository), nameof(GetReviewIds));
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // The not-found message depends on whether the search spans all projects or only
                // the current one.
                string errorMsg = CONST_REVIED_WI_NOT_FOUND_CURRENT_PROJECT;
                if (searAcrossProject)
                {
                    errorMsg = CONST_REVIED_WI_NOT_FOUND_ANY_PROJECT;
                }
                List<int> revList = new List<int>();
                // Both bounds 0 means no revision filter and an empty list is passed; otherwise
                // the inclusive range is expanded, for example 2 to 4 gives 2, 3, 4.
                if (startRev != 0 || endRev != 0)
                {
                    for (int rev = startRev; rev <= endRev; rev++)
                    {
                        revList.Add(rev);
                    }
                }

                // GetReviewIdsCore is expected to return a list; an empty list is treated as "work
                // item not reviewed".
                List<int> reviewIds = GetReviewIdsCore( workItemId, revList, searAcrossProject);
                if (reviewIds.Count > 0)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Success, reviewIds, null);
                }
                else
                {
                    // The not-found case is reported as a WebFaultException with an
                    // InternalServerError status; the catch below logs it and rethrows it
                    // unchanged.
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = errorMsg, Status = ErrorCodes.ElementNotFoundInCurrentProject }, HttpStatusCode.InternalServerError);
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                throw e;
            }
            DebugLogger.LogEnd(nameof(ReviewRepository), nameof(GetReviewIds));
            return operationResult;
        }

        /// <summary>
        /// Method to get detail information about the review
        /// </summary>
        /// <param name="reviewId">Review Id</param>
        /// <returns>OperationResult</returns>
        public OperationResult GetReviewDetails(int reviewId, bool searchAcrossProject)
        {
            DebugLogger.LogStart(nameof(ReviewRepository), nameof(GetReviewDetails));
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            // The error text is chosen before the try so every not-found path below uses the same
            // scope-specific message.
            string errorMsg = CONST_REVIEV_NOT_FOUND_CURREN_PROJECT;
            if (searchAcrossProject)
            {
                errorMsg = CONST_REVIEV_NOT_FOUND_ANY_PROJECT;
            }
            try
            {
                IServerElement requestSeverElement = null;

                // Loads the review's server element by id; only a first result that is an
                // IServerElement is used.
                var serverElementresults = mPersistenceServer.ServerElements.Get(new int[] { reviewId }, true, true, true, null, true, true);
                if (serverElementresults != null && serverElementresults.Length > 0 && serverElementresults[0] is IServerElement)
                {
                    requestSeverElement = serverElementresults[0] as IServerElement;
                }

                // A missing server element and missing stored metadata both end the call with the
                // same WebFaultException.
                if (requestSeverElement == null)
                {
                    DebugLogger.LogInfo("requestSeverElement is not found ReviewId = " + reviewId.ToString());
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = errorMsg, Status = ErrorCodes.ElementNotFoundInCurrentProject }, HttpStatusCode.InternalServerError);
                }

                ReviewMetaInfo reportCollectionsFromMongo = GetReviewMetaInfoFromMongo(reviewId, searchAcrossProject);
                if (reportCollectionsFromMongo == null)
                {
                    DebugLogger.LogInfo("Review met info not found ReviewId = " + reviewId.ToString());
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = errorMsg, Status = ErrorCodes.ElementNotFoundInCurrentProject }, HttpStatusCode.InternalServerError);
                }

                // Responses are optional: if none are returned, items keep whatever
                // ResponseMetaInfos they already had.
                List<ReviewResponseMetaInfo> reviewResponseMetaInfos = GetReviewAllResponses (reviewId, searchAcrossProject);
                if (reviewResponseMetaInfos != null)
                {
                    // Each review item gets the responses whose ReviewingWorkItemId matches its
                    // ItemId, so one response list is split per work item.
                    for (int workItemIndex = 0; workItemIndex < reportCollectionsFromMongo.Items.Count; workItemIndex++)
                    {
                        ReviewItemInfo item = reportCollectionsFromMongo.Items[workItemIndex];
                        var resItem = reviewResponseMetaInfos.FindAll(resp => resp.ReviewingWorkItemId == item.ItemId);
                        item.ResponseMetaInfos = resItem;
                    }
                }

                ReviewRequestDetails reviewRequestDetails = new ReviewRequestDetails();
                reviewRequestDetails.ReviewTitle = requestSeverElement.Title;
                reviewRequestDetails.Description = requestSeverElement.Description;
                reviewRequestDetails.InitiatedDate = requestSeverElement.CreatedDate.ToUniversalTime().ToString("O"); ;


                if (reportCollectionsFromMongo.ReviewAttachment != null && reportCollectionsFromMongo.ReviewAttachment.Count > 0)
                {
                    List<ReviewReport> reviewReports = new List<ReviewReport>();
                    // Attachments are grouped by type and only the highest AttachmentId in each
                    // group is reported, for example ids 4 and 9 of one type give 9.
                    var groupReports = reportCollectionsFromMongo.ReviewAttachment.GroupBy(a => a.AttachmentType);
                    foreach (var groupReport in groupReports)
                    {
                        int latestReportId = groupReport.Max(r => r.AttachmentId);
                        var document = groupReport.FirstOrDefault(g => g.AttachmentId == latestReportId);
                        var type = groupReport.Key;
                        reviewReports.Add(new ReviewReport() { TypeId = (int)type, Type = type.ToString(), Id = document.AttachmentId });
                    }
                    reviewRequestDetails.ReviewReports = reviewReports;
                }

                //Update the close details for closed review
                if (reportCollectionsFromMongo.State == ReviewStates.Completed)
                {
                    // For completed reviews the closer is read from the server element's ClosedBy
                    // property as a display name and resolved to a user; an unresolved name leaves
                    // ClosedBy unset and is only logged.
                    var closedByValue = requestSeverElement.Properties["Microsoft.VSTS.Common.ClosedBy"];
                    if (closedByValue != null && closedByValue.Value != null)
                    {
                        string closedByUser = closedByValue.Value.ToString();
                        if (!string.IsNullOrEmpty(closedByUser))
                        {
                            var user = mPersistenceServer.GetTfsUserByDisplayName(closedByUser);
                            if (user != null)
                            {
                                reviewRequestDetails.ClosedBy = new UserInformation()
                                {
                                    Id = user.Id,
                                    AccountName = user.AccountName,
                                    DisplayName = user.DisplayName,
                                    EmailAddress = user.EmailAddress
                                };
                            }
                            else
                            {
                                DebugLogger.LogDebug("closedByUser not found, for user name: " + closedByUser);
                            }
                        }
                    }
                    // The close date comes from the stored EndDate, not the server element, and is
                    // set even when ClosedBy could not be filled; dates use the round-trip "O"
                    // format in UTC.
                    reviewRequestDetails.ClosedDate = reportCollectionsFromMongo.EndDate.ToUniversalTime().ToString("O");
                }
                reviewRequestDetails.ReviewId = reportCollectionsFromMongo.ReviewId;

                List<StakeholderInformation> reviewers = new List<StakeholderInformation>();
                if (reportCollectionsFromMongo.StakeHolders != null && reportCollectionsFromMongo.StakeHolders.Count > 0)
                {
                    for (int stakeHolder = 0; stakeHolder < reportCollectionsFromMongo.StakeHolders.Count; stakeHolder++)
                    {
                        var stakeHolderValue = reportCollectionsFromMongo.StakeHolders[stakeHolder];
                        // The per-user state list may be null, in which case state is null and
                        // GetReviewCompletedPropertyValue decides the reported value.
                        var state = reportCollectionsFromMongo.UserBasedStateInfo?.Find(u => u.ReviewerId == stakeHolderValue.Id);
                        string reviewCompleted = GetReviewCompletedPropertyValue(state);
                        reviewers.Add(new StakeholderInformation()
                        {
                            Id = stakeHolderValue.Id,
                            AccountName = stakeHolderValue.AccountName,
                            DisplayName = stakeHolderValue.Name,
                            EmailAddress = stakeHolderValue.EmailId,
                            ReviewCompleted = reviewCompleted
                        });
                    }
                }
                List<StakeholderInformation> approvers = new List<StakeholderInformation>();
                if (reportCollectionsFromMongo.Approvers != null && reportCollectionsFromMongo.Approvers.Count > 0)
                {
                    for (int approvers_index = 0; approvers_index < reportCollectionsFromMongo.Approvers.Count; approvers_index++)
                    {
                        var approver = reportCollectionsFromMongo.Approvers[approvers_index];
                        // Approvers are mapped the same way as reviewers, with their completion
                        // value looked up by Id in the per-user state list.
                        var state = reportCollectionsFromMongo.UserBasedStateInfo?.Find(u => u.ReviewerId == approver.Id);
                        string reviewCompleted = GetReviewCompletedPropertyValue(state);
                        approvers.Add(new StakeholderInformation()
                        {
                            Id = approver.Id,
                            AccountName = approver.AccountName,
                            DisplayName = approver.Name,
                            EmailAddress = approver.EmailId,
                            ReviewCompleted = reviewCompleted
                        });
                    }
                }

                // The overall state value is derived from the stored metadata, not from the server
                // element.
                reviewRequestDetails.State = GetReviewStateValues(reportCollectionsFromMongo);
                reviewRequestDetails.Reviewers = reviewers;
                reviewRequestDetails.Approvers = approvers;
                // InitiatedBy is set only when initiator information is stored; otherwise it stays
                // unset.
                if (reportCollectionsFromMongo.InitiatorUserInfo != null)
                {
                    reviewRequestDetails.InitiatedBy = new UserInformation()
                    {
                        Id = reportCollectionsFromMongo.InitiatorUserInfo.Id,
                        AccountName = reportCollectionsFromMongo.InitiatorUserInfo.AccountName,
                        DisplayName = reportCollectionsFromMongo.InitiatorUserInfo.DisplayName,
                        EmailAddress = reportCollectionsFromMongo.InitiatorUserInfo.EmailAddress
                    };
                }

                var comments = new List<Comments>();
                if (reportCollectionsFromMongo.Discussions != null)
                {
                    // Each discussion entry becomes a comment; UserDetails is read without a null
                    // check, so every entry is expected to carry it.
                    for (int disIndex = 0; disIndex < reportCollectionsFromMongo.Discussions.Count; disIndex++)
                    {
                        var c = reportCollectionsFromMongo.Discussions[disIndex];
                        comments.Add(new Comments()
                        {
                            CommentedBy = new UserInformation()
                            {
                                Id = c.UserDetails.Id,
                                AccountName = c.UserDetails.AccountName,
                                DisplayName = c.UserDetails.DisplayName,
                                EmailAddress = c.UserDetails.EmailAddress
                            },
                            Comment = c.ActualContent,
                            CommentDate = GetISOTimeStamp(c.TimeStamp)
                        });
                    }
                }
                reviewRequestDetails.ReviewComments = comments;
                // Work items in the details are built from the metadata items, which by now carry
                // their matched response lists.
                reviewRequestDetails.WorkItems = GetReviewWorkItemsFromReviewMetaInfo(reportCollectionsFromMongo.Items);

                // The details are returned as a one-element list inside a Success result.
                var reviewRequestDetailsList = new List<ReviewRequestDetails>();
                reviewRequestDetailsList.Add(reviewRequestDetails);
                operationResult = new OperationResult(OperationStatusTypes.Success, reviewRequestDetailsList, null);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                throw e;
            }
            DebugLogger.LogEnd(nameof(ReviewRepository), nameof(GetReviewDetails));
            return operationResult;
        }
        #endregion
    }
}
