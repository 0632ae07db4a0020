/*
 * Stores one project's reviews and review responses in MongoDB. The project id is fixed in the
 * constructor; it scopes single-review lookups and is stamped onto reviews by SaveReviewMetaInfo
 * and onto responses by PrepareNew. Saves look up an existing record, reuse its Id and upsert by
 * Id. New responses take their numeric ResponseId from a shared counter in the IdRecorders
 * collection, incremented atomically. Methods returning OperationResult catch exceptions, through
 * Run or their own try/catch, log them and return Failed; the methods returning plain values let
 * exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Integration.Mongo.SourceControl;
using Integration.Mongo.Utility;
using MongoDB.Bson;
using MongoDB.Driver;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.ReviewManagement;
using torneTo.Web.Common.Mongo;

namespace Integration.Mongo.Review
{
    /// <summary>
    /// Reviews of one project and their responses. A review's meta info is kept as it is in the
    /// ReviewMetaInfos collection (as the review repository's meta search reads it);
    /// responses are kept in ResponseMetaInfos, or WorkItemFieldsResponseMetaInfos for responses to
    /// work item fields. Response ids count up across all reviews.
    /// </summary>
    public class MongoReviewController
    {
        /// <summary>
        /// The IdRecorders entry that counts response ids.
        /// </summary>
        private static readonly Guid RESPONSE_ID_RECORDER = new Guid("5e5b0b4e-6a1f-4c55-9f4e-7265766965ff");

        private readonly Guid mProjectId;
        /// <summary>
        /// Kept because the response collection is chosen on each call and the IdRecorders
        /// collection is opened on demand.
        /// </summary>
        private readonly IMongoDatabase mDatabase;
        private readonly IMongoCollection<ReviewMetaInfo> mReviews;

        public MongoReviewController(Guid projectId)
        {
            mProjectId = projectId;
            mDatabase = MongoUtility.GetDatabase();
            mReviews = mDatabase.GetCollection<ReviewMetaInfo>(ReviewMetaInfo.ReviewCollectionName);
        }

        #region Reviews

        /// <summary>
        /// isUpdate tells the caller whether a review with this ReviewId already existed in the
        /// project; it stays false if the lookup throws.
        /// </summary>
        public OperationResult SaveReviewMetaInfo(ReviewMetaInfo reviewMetaInfo, out bool isUpdate)
        {
            isUpdate = false;
            try
            {
                ReviewMetaInfo existing = FindReview(reviewMetaInfo.ReviewId);
                isUpdate = existing != null;
                // Reusing the stored Id makes the upsert replace that review; a new review keeps
                // the caller's Id or gets a fresh Guid.
                reviewMetaInfo.Id = existing != null ? existing.Id : (reviewMetaInfo.Id != Guid.Empty ? reviewMetaInfo.Id : Guid.NewGuid());
                // Set before the write so that the saved document is found again by ReviewFilter,
                // which requires this project's id.
                reviewMetaInfo.ProjectId = mProjectId;
                mReviews.ReplaceOne(r => r.Id == reviewMetaInfo.Id, reviewMetaInfo, new ReplaceOptions { IsUpsert = true });
                return new OperationResult(OperationStatusTypes.Success, reviewMetaInfo);
            }
            catch (Exception ex)
            {
                // An out parameter cannot be used inside a lambda, so this method catches
                // exceptions itself instead of going through Run; Failed logs them the same way.
                return Failed(ex);
            }
        }

        public ReviewMetaInfo GetReviewMetaInfo(int reviewId)
        {
            return FindReview(reviewId);
        }

        public bool CheckIfReviewMetaInfoExists(int reviewId)
        {
            return FindReview(reviewId) != null;
        }

        /// <summary>
        /// Sets one property of the review's meta info, written as that member of ReviewMetaInfo is written.
        /// </summary>
        public OperationResult UpdateReviewProperties(int reviewId, string propertyName, object value)
        {
            return Run(() =>
            {
                // The property is addressed by name through the driver. Success depends on
                // MatchedCount, so writing a value equal to the stored one still succeeds.
                UpdateResult result = mReviews.UpdateOne(ReviewFilter(reviewId), Builders<ReviewMetaInfo>.Update.Set(propertyName, value));
                return result.MatchedCount > 0 ? new OperationResult(OperationStatusTypes.Success) : new OperationResult(OperationStatusTypes.Failed, "Review not found.");
            });
        }

        /// <summary>
        /// The project's reviews naming the user among their stakeholders or approvers.
        /// </summary>
        public OperationResult GetAssignedToUserReviews(string userId)
        {
            // Loads all the project's reviews and filters them in memory. Null stakeholder or
            // approver lists count as empty, and a user listed in both still yields the review
            // once.
            return Run(() => new OperationResult(OperationStatusTypes.Success, AllReviews()
                .Where(r => (r.StakeHolders ?? new List<UserInfo>()).Concat(r.Approvers ?? new List<UserInfo>()).Any(u => u.Id == userId)).ToList()));
        }

        /// <summary>
        /// The ids of the project's reviews that started between the two dates.
        /// </summary>
        public List<int> GetAllReviewsFromMongo(Guid projectId, DateTime fromDate, DateTime toDate)
        {
            // Filters on the projectId argument, not the controller's project. The date range
            // includes both ends and is applied in memory after loading.
            return mReviews.Find(r => r.ProjectId == projectId).ToList()
                .Where(r => r.StartDate >= fromDate && r.StartDate <= toDate).Select(r => r.ReviewId).ToList();
        }

        /// <summary>
        /// The ids of the reviews (of this project, or of all projects when projectId is null)
        /// holding one of the work items at a revision in its range.
        /// </summary>
        public OperationResult GetReviewIdsFromMongo(List<WorkItemWithStartToEndRev> workItemWithStartToEndRevs, string projectId)
        {
            return Run(() =>
            {
                // A null projectId searches every project. A non-null one must parse as a Guid, or
                // the parse throws inside Run and the result is Failed.
                var filter = projectId == null ? Builders<ReviewMetaInfo>.Filter.Empty
                    : Builders<ReviewMetaInfo>.Filter.Where(r => r.ProjectId == new Guid(projectId));
                // A review qualifies when any of its items has a given work item id and a revision
                // number contained in that entry's StartToEndRev; entries with a null range never
                // match. Distinct drops repeated review ids, for example the same ReviewId stored
                // under two projects when projectId is null.
                List<int> reviewIds = mReviews.Find(filter).ToList()
                    .Where(r => r.Items != null && r.Items.Any(i => workItemWithStartToEndRevs.Any(w => w.WorkItemId == i.ItemId && w.StartToEndRev != null && w.StartToEndRev.Contains(i.ItemRevisionNumber))))
                    .Select(r => r.ReviewId).Distinct().ToList();
                return new OperationResult(OperationStatusTypes.Success, reviewIds);
            });
        }

        public int GetSourceReviewWiCount(int reviewId)
        {
            ReviewMetaInfo review = GetReviewMetaInfo(reviewId);
            // 0 both when the project has no such review and when the review has no item list.
            return review == null || review.Items == null ? 0 : review.Items.Count;
        }

        public ReviewAuditReportApprovalAndReviewalMetaData GetReviewDataForReport(int reviewId)
        {
            ReviewMetaInfo review = GetReviewMetaInfo(reviewId);
            if (review == null)
            {
                // Null, not an empty report, when the project has no review with this id.
                return null;
            }
            // Copies each user into the report shape. ReviewCompleted is true only when
            // UserBasedStateInfo holds a Closed entry for that user id. For example, an approver
            // u1 with an entry {ReviewerId u1, State Closed} gets true; any other state, or no
            // entry, gives false.
            Func<List<UserInfo>, List<UserInfoWithCompletedState>> withState = users => (users ?? new List<UserInfo>()).Select(u => new UserInfoWithCompletedState
            {
                Id = u.Id,
                Name = u.Name,
                EmailId = u.EmailId,
                AccountName = u.AccountName,
                DomainName = u.DomainName,
                Role = u.Role,
                Status = u.Status,
                ImageUrl = u.ImageUrl,
                IsUserResponded = u.IsUserResponded,
                ReviewCompleted = (review.UserBasedStateInfo ?? new List<UserBasedStateAtReview>()).Any(s => s.ReviewerId == u.Id && s.State == ReviewStates.Closed)
            }).ToList();
            // Reviewers are taken from StakeHolders. A null item list becomes an empty WorkItems
            // and a WiCount of 0.
            return new ReviewAuditReportApprovalAndReviewalMetaData
            {
                ReviewId = review.ReviewId,
                ReviewState = review.State,
                Purpose = review.Purpose,
                Author = review.InitiatorUserInfo,
                WiCount = review.Items == null ? 0 : review.Items.Count,
                StartDate = review.StartDate,
                EndDate = review.EndDate,
                Approvers = withState(review.Approvers),
                Reviewers = withState(review.StakeHolders),
                SourceReviewFromMeta = review.SorurceReviewInfo,
                ReviewDetailDiscussions = review.Discussions,
                UsersReviewStateInfo = review.UserBasedStateInfo,
                WorkItems = (review.Items ?? new List<ReviewItemInfo>()).Select(i => new ReviewReportWorkItemsMetaData
                {
                    ItemId = i.ItemId,
                    ItemTitle = i.ItemTitle,
                    ItemType = i.ItemType,
                    ItemRevisionNumber = i.ItemRevisionNumber,
                    ItemRevisionDateTime = i.ItemRevisionDateTime,
                    ItemUpdateId = i.ItemUpdateId,
                    ItemAssignedTo = i.ItemAssignedTo,
                    ItemAccountName = i.ItemAccountName,
                    ItemAccountEmailAddress = i.ItemAccountEmailAddress,
                    ItemProperties = i.ItemProperties,
                    IsRoot = i.IsRoot
                }).ToList()
            };
        }

        #endregion

        #region Responses

        public List<ReviewResponseMetaInfo> GetAllReviewResponsesOfReview(int reviewId, bool isWorkItemFieldsResponseMetaInfo = false)
        {
            // Not limited to the controller's project. Results are sorted by ResponseId ascending,
            // and the flag selects the work-item-fields collection instead of the plain responses
            // one.
            return Responses(isWorkItemFieldsResponseMetaInfo).Find(r => r.ReviewId == reviewId).SortBy(r => r.ResponseId).ToList();
        }

        /// <summary>
        /// Stores the response, giving it an id and a response id when it has none. Without
        /// saveChildWorkItemInfo its linked work item info is not stored.
        /// </summary>
        public OperationResult SaveResponseMetaInfo(ReviewResponseMetaInfo responseMetaInfo, bool saveChildWorkItemInfo, bool isWorkItemFieldsResponseMetaInfo)
        {
            return Run(() =>
            {
                // Fills in a missing Id and ResponseId and stamps the project before anything is
                // written.
                PrepareNew(responseMetaInfo);
                ReviewLinkMetaInfoCollection links = responseMetaInfo.ReviewLinkMetaInfoCollection;
                // The links are detached only for the write, so the stored document lacks them
                // while the caller's object keeps them.
                if (!saveChildWorkItemInfo)
                {
                    responseMetaInfo.ReviewLinkMetaInfoCollection = null;
                }
                try
                {
                    Responses(isWorkItemFieldsResponseMetaInfo).ReplaceOne(r => r.Id == responseMetaInfo.Id, responseMetaInfo, new ReplaceOptions { IsUpsert = true });
                }
                finally
                {
                    // Restored in finally, so the caller's object gets its links back even when
                    // the write throws.
                    responseMetaInfo.ReviewLinkMetaInfoCollection = links;
                }
                return new OperationResult(OperationStatusTypes.Success, responseMetaInfo);
            });
        }

        public OperationResult AddResponseMetaInfosInBulk(List<ReviewResponseMetaInfo> responseMetaInfos)
        {
            return Run(() =>
            {
                // Each response is prepared first, and each missing ResponseId costs one round
                // trip to the counter.
                responseMetaInfos.ForEach(PrepareNew);
                // An empty list skips the database call and still returns Success.
                if (responseMetaInfos.Count > 0)
                {
                    // Bulk adds always go to the plain responses collection. This is an insert,
                    // not an upsert, so an Id that is already stored makes it fail.
                    Responses(false).InsertMany(responseMetaInfos);
                }
                return new OperationResult(OperationStatusTypes.Success, responseMetaInfos);
            });
        }

        public OperationResult UpdateReviewResponseMetaInfo(ReviewResponseMetaInfo responseMetaInfo, bool isWorkItemFieldsResponseMetaInfo)
        {
            return Run(() =>
            {
                // No upsert: an Id that is not stored gives Failed instead of creating a response.
                // PrepareNew is not applied, so ProjectId and the ids are written as given.
                ReplaceOneResult result = Responses(isWorkItemFieldsResponseMetaInfo).ReplaceOne(r => r.Id == responseMetaInfo.Id, responseMetaInfo);
                return result.MatchedCount > 0 ? new OperationResult(OperationStatusTypes.Success, responseMetaInfo) : new OperationResult(OperationStatusTypes.Failed, "Response not found.");
            });
        }

        public OperationResult UpdateReviewResponseMetaInfos(List<ReviewResponseMetaInfo> responseMetaInfos)
        {
            return Run(() =>
            {
                // Stops at the first failure; the responses before it stay updated and the later
                // ones are not attempted.
                foreach (ReviewResponseMetaInfo responseMetaInfo in responseMetaInfos)
                {
                    OperationResult result = UpdateReviewResponseMetaInfo(responseMetaInfo, false);
                    if (result.OperationStatus != OperationStatusTypes.Success)
                    {
                        return result;
                    }
                }
                return new OperationResult(OperationStatusTypes.Success);
            });
        }

        /// <summary>
        /// Stores the request revision and update id of each given response.
        /// </summary>
        public OperationResult UpdateReviewingItemRequestRevProperty(List<ReviewResponseMetaInfo> responseMetaInfos)
        {
            return Run(() =>
            {
                foreach (ReviewResponseMetaInfo responseMetaInfo in responseMetaInfos)
                {
                    // Changes only the two request-revision fields. An Id that matches nothing
                    // changes nothing, and the method still returns Success.
                    Responses(false).UpdateOne(r => r.Id == responseMetaInfo.Id, Builders<ReviewResponseMetaInfo>.Update
                        .Set(r => r.ReviewingItemRequestRev, responseMetaInfo.ReviewingItemRequestRev)
                        .Set(r => r.ReviewingItemRequestUpdateId, responseMetaInfo.ReviewingItemRequestUpdateId));
                }
                return new OperationResult(OperationStatusTypes.Success);
            });
        }

        public int GetNewResponseId()
        {
            // FindOneAndUpdate with $inc is atomic, so concurrent callers each get a distinct
            // value. On first use the upsert creates the counter at 1. ReturnDocument.After
            // returns the incremented value, so a stored 41 yields 42.
            IdRecorder recorder = mDatabase.GetCollection<IdRecorder>(IdRecorder.COLLECTION_NAME).FindOneAndUpdate<IdRecorder>(r => r.RecorderId == RESPONSE_ID_RECORDER,
                Builders<IdRecorder>.Update.Inc(r => r.ChangesetId, 1L), new FindOneAndUpdateOptions<IdRecorder> { IsUpsert = true, ReturnDocument = ReturnDocument.After });
            return (int)recorder.ChangesetId;
        }

        /// <summary>
        /// The highest request revision of the item that a response has answered (0 if none), as
        /// the Tag.
        /// </summary>
        public OperationResult GetReviewingItemLastApprovedNReviewdRevision(int reviewingItemId)
        {
            // Only responses marked Responded count, across all reviews and projects in the plain
            // collection. DefaultIfEmpty(0) keeps Max from throwing on an empty sequence:
            // revisions 3 and 7 give 7, and no responses give 0.
            return Run(() => new OperationResult(OperationStatusTypes.Success, Responses(false)
                .Find(r => r.ReviewingWorkItemId == reviewingItemId && r.Responded).ToList().Select(r => r.ReviewingItemRequestRev).DefaultIfEmpty(0).Max()));
        }

        /// <summary>
        /// For each review, how many of its items the user has responded to.
        /// </summary>
        public Dictionary<int, int> GetCurrentUserAllItemsRespondedReviews(List<int> reviewIds, string userId)
        {
            // Counts distinct work items per review, so repeated responses to one item count once.
            // For example, responses to items 5, 5 and 9 in review 12 give {12: 2}. Reviews with
            // no such response are absent from the dictionary rather than mapped to 0.
            return Responses(false).Find(r => reviewIds.Contains(r.ReviewId) && r.ResponderId == userId && r.Responded).ToList()
                .GroupBy(r => r.ReviewId).ToDictionary(g => g.Key, g => g.Select(r => r.ReviewingWorkItemId).Distinct().Count());
        }

        /// <summary>
        /// One page of the review's responses that pass the filter, by response id.
        /// </summary>
        public OperationResult GetAllResponsesPageDataFromMongo(ResponseMetaInfoFilterParam responseParam)
        {
            return Run(() =>
            {
                // A null or empty filter list places no restriction on that field.
                Func<List<int>, bool> none = l => l == null || l.Count == 0;
                Func<List<string>, bool> noneOf = l => l == null || l.Count == 0;
                // Loads every response of the review, in ResponseId order, and filters in memory.
                // A custom-state filter excludes responses that have no ReviewResponseData.
                List<ReviewResponseMetaInfo> responses = GetAllReviewResponsesOfReview(responseParam.ReviewId).Where(r =>
                    (none(responseParam.ReviewingWorkItemIds) || responseParam.ReviewingWorkItemIds.Contains(r.ReviewingWorkItemId))
                    && (noneOf(responseParam.ReviewingWorkItemTypes) || responseParam.ReviewingWorkItemTypes.Contains(r.WorkItemType))
                    && (noneOf(responseParam.CreatedBy) || responseParam.CreatedBy.Contains(r.CreatedBy))
                    && (noneOf(responseParam.ResponseCustomState) || (r.ReviewResponseData != null && responseParam.ResponseCustomState.Contains(r.ReviewResponseData.ResponseCustomState)))).ToList();
                // A page size or page number below 1 is raised to 1, so the page count below never
                // divides by zero.
                int pageLimit = Math.Max(responseParam.PageLimit, 1);
                int pageNumber = Math.Max(responseParam.PageNumber, 1);
                // The page count rounds up: 23 responses with a limit of 10 give 3 pages, and page
                // 3 skips 20 and takes the last 3. A page past the end comes back empty.
                return new OperationResult(OperationStatusTypes.Success, new ReviewResponseMetaCollection
                {
                    ReviewId = responseParam.ReviewId,
                    ReviewResponseMetaItems = responses.Skip((pageNumber - 1) * pageLimit).Take(pageLimit).ToList(),
                    CurrentPageNumber = pageNumber,
                    TotalPageCount = (responses.Count + pageLimit - 1) / pageLimit,
                    TotalResponseCount = responses.Count
                });
            });
        }

        public List<string> GetResponseCustomStatesOfReviewFromMongo(int reviewId)
        {
            // Reads the plain responses collection only, and leaves out null and empty custom
            // states.
            return GetAllReviewResponsesOfReview(reviewId).Where(r => r.ReviewResponseData != null && !string.IsNullOrEmpty(r.ReviewResponseData.ResponseCustomState))
                .Select(r => r.ReviewResponseData.ResponseCustomState).Distinct().ToList();
        }

        /// <summary>
        /// The approvers' given responses to the review.
        /// </summary>
        public List<ReviewResponseMetaInfo> GetReviewApprovalSignatureForReportFromMongo(int reviewId)
        {
            HashSet<string> approvers = Approvers(reviewId);
            // Responses not yet marked Responded, and responders who are not approvers, are left
            // out. A missing review yields no approvers, so the list is empty.
            return GetAllReviewResponsesOfReview(reviewId).Where(r => r.Responded && approvers.Contains(r.ResponderId)).ToList();
        }

        /// <summary>
        /// The approvers' responses, or the other reviewers' ones, shaped for the audit report.
        /// </summary>
        public List<ReviewReportResponsesMetaData> GetReviewResponsesDataForReport(int reviewId, bool isApprover)
        {
            HashSet<string> approvers = Approvers(reviewId);
            // Unlike the signature list, this one includes responses not yet marked Responded.
            // With isApprover false it selects every responder who is not in the review's approver
            // list.
            return GetAllReviewResponsesOfReview(reviewId).Where(r => approvers.Contains(r.ResponderId) == isApprover).Select(r => new ReviewReportResponsesMetaData
            {
                ReviewId = r.ReviewId,
                ResponseId = r.ResponseId,
                WorkItemId = r.ReviewingWorkItemId,
                RevWiActionRemarks = r.Description,
                RevWiActionComments = r.Discussions,
                RevWiActionState = r.ResponderRating,
                ResponderInfo = r.ResponderInfo,
                ResponderId = r.ResponderId,
                Descision = r.ReviewResponseData,
                LegacyResponseId = r.LegacyResponseWorkItemId
            }).ToList();
        }

        #endregion

        #region Private Methods

        private FilterDefinition<ReviewMetaInfo> ReviewFilter(int reviewId)
        {
            // Scopes single-review reads and updates to the controller's project, so the same
            // ReviewId under another project is never matched.
            return Builders<ReviewMetaInfo>.Filter.Where(r => r.ProjectId == mProjectId && r.ReviewId == reviewId);
        }

        private ReviewMetaInfo FindReview(int reviewId)
        {
            return mReviews.Find(ReviewFilter(reviewId)).FirstOrDefault();
        }

        private List<ReviewMetaInfo> AllReviews()
        {
            return mReviews.Find(r => r.ProjectId == mProjectId).ToList();
        }

        private HashSet<string> Approvers(int reviewId)
        {
            ReviewMetaInfo review = GetReviewMetaInfo(reviewId);
            // Approver user ids as a set for the membership tests in the report methods; empty
            // when the review or its approver list is missing.
            return new HashSet<string>(review == null || review.Approvers == null ? new string[0] : review.Approvers.Select(a => a.Id));
        }

        private IMongoCollection<ReviewResponseMetaInfo> Responses(bool isWorkItemFieldsResponseMetaInfo)
        {
            // The collection is chosen on each call; getting a collection handle does not contact
            // the server.
            return mDatabase.GetCollection<ReviewResponseMetaInfo>(isWorkItemFieldsResponseMetaInfo
                ? ReviewResponseMetaInfo.WorkItemFieldsResponseMetaInfos : ReviewResponseMetaInfo.CollectionName);
        }

        private void PrepareNew(ReviewResponseMetaInfo responseMetaInfo)
        {
            if (responseMetaInfo.Id == Guid.Empty)
            {
                responseMetaInfo.Id = Guid.NewGuid();
            }
            // A ResponseId of 0 means unassigned and takes the next counter value. ProjectId is
            // overwritten even when it is already set.
            if (responseMetaInfo.ResponseId == 0)
            {
                responseMetaInfo.ResponseId = GetNewResponseId();
            }
            responseMetaInfo.ProjectId = mProjectId;
        }

        private static OperationResult Run(Func<OperationResult> action)
        {
            try
            {
                // Exceptions from action become a logged Failed result. Nested calls, such as
                // UpdateReviewResponseMetaInfos calling UpdateReviewResponseMetaInfo, each catch
                // their own.
                return action();
            }
            catch (Exception ex)
            {
                return Failed(ex);
            }
        }

        private static OperationResult Failed(Exception ex)
        {
            DebugLogger.LogError(ex);
            return new OperationResult(OperationStatusTypes.Failed, null, ex);
        }

        #endregion
    }
}
