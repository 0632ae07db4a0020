/*
 * Builds detailed review records for a batch of review IDs by merging three sources fetched in
 * parallel: the server elements for the IDs, the review metadata documents from the Mongo store,
 * and the review responses grouped by review. GetReviewsDetailsInBatch wraps
 * GetReviewDetailsInBatchCore with logging. The core method removes duplicate IDs, starts three
 * tasks, blocks on their results, and builds a ReviewRequestDetails for each server element that
 * also has metadata. Closed-by users are then resolved in one lookup by display name, and IDs
 * missing from either source are reported as an exception inside a successful OperationResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.ReviewManagement;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;
using MongoDB.Bson;
using Newtonsoft.Json;
 
namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Adds only start and end logging around GetReviewDetailsInBatchCore. An exception from
        /// the core method is rethrown there, so it propagates out of this method before LogEnd
        /// runs.
        /// </summary>
        public OperationResult GetReviewsDetailsInBatch(int[] reviewIds, bool searchAcrossProject, string projectId)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewsDetailsInBatch");
    
            // This Failed status is always replaced by the core method's result on the next line.
            var transactionStatus = new OperationResult(OperationStatusTypes.Failed);
            transactionStatus = GetReviewDetailsInBatchCore(reviewIds, searchAcrossProject, projectId);
    
            DebugLogger.LogEnd("ReviewRepository", "GetReviewsDetailsInBatch");
            return transactionStatus;
        }
    
        /// <summary>
        /// Returns Success with the list of assembled details, plus an Exception whose message
        /// lists the missing IDs whenever any ID lacked a server element or metadata. A review
        /// appears in the result only if it has both, because the assembly loop walks the server
        /// elements and skips those without metadata.
        /// </summary>
        public OperationResult GetReviewDetailsInBatchCore(int[] reviewIds, bool searchAcrossProject, string projectId)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewDetailsInBatchCore");
     
            var transactionStatus = new OperationResult(OperationStatusTypes.Failed);
            // These collections start empty, so reviews with no closed-by value or no missing IDs
            // leave them empty and later loops simply do nothing.
            List<ReviewRequestDetails> reviewsDetail = new List<ReviewRequestDetails>();
            Dictionary<int, IServerElement> reviewsWorkItemDetails = new Dictionary<int, IServerElement>();
            Dictionary<int, ReviewMetaInfo> reviewsMetaInfo = new Dictionary<int, ReviewMetaInfo>();
            Dictionary<int, List<ReviewResponseMetaInfo>> reviewsResponses = new Dictionary<int, List<ReviewResponseMetaInfo>>();
            List<int> notFoundRequestIds = new List<int>();
            List<int> notFoundRequestElementIds = new List<int>();
            List<int> notFoundReviewMetaInfoIds = new List<int>();
            // Pairs each assembled review with its raw closed-by display name so that every name
            // can be resolved in a single batch call after the main loop.
            Dictionary<ReviewRequestDetails, string> reviewWithClosedByUser = new Dictionary<ReviewRequestDetails, string>();
            try
            {
                
                // A projectId that is null or not a GUID makes Guid.Parse throw here, before any
                // task starts; the outer catch logs the exception and rethrows it.
                var projectGuid = Guid.Parse(projectId);
    
                #region call for SE
                // The count is taken before Distinct so the log can show the shrink, for example
                // IDs {5, 7, 5} give a provided count of 3 and a distinct count of 2.
                int reviewIdCount = reviewIds.Length;
                // Removing duplicate review IDs
                reviewIds = reviewIds.Distinct().ToArray();
                if (reviewIdCount != reviewIds.Length)
                {
                    DebugLogger.LogInfo(CONST_REPEATED_REVIEW_IDS);
                    DebugLogger.LogInfo($"The provided list count: {reviewIdCount} while distint count : {reviewIds.Length}");
                }
    
                // Each of the three tasks is created cold and started explicitly. All of them
                // capture the deduplicated reviewIds array, which is reassigned before the first
                // task is built.
                var taskReviewElementsInfo = new System.Threading.Tasks.Task<Dictionary<int, IServerElement>>(() =>
                {
                    // Any failure in this task is logged and the task yields null instead of a
                    // dictionary.
                    try
                    {
                        // Builds one -1 entry per review ID so that the type array passed to the
                        // batch call has the same length as the ID array.
                        List<int> workItemTypeIds = new List<int>();
                        for (int i = 0; i < reviewIds.Length; i++)
                        {
                            workItemTypeIds.Add(-1);
                        }
                        // Blocking on .Result here keeps the batch call synchronous inside this
                        // background task.
                        var unorderedListItems = mPersistenceServer.ServerElements.GetItemsInBatchAsync(reviewIds, workItemTypeIds.ToArray(), true, true, true).Result;
    
                        // Null slots in the batch result are dropped before counting, so a null
                        // entry counts as a missing element.
                        unorderedListItems.RemoveAll(item => item == null);
                        if (unorderedListItems.Count == reviewIds.Length)
                        {
                            DebugLogger.LogInfo("All request server elements found for given review Ids");
                        }
                        else
                        {
                            // notFoundRequestIds is appended from two tasks that may run at once,
                            // and List is not thread-safe, so each append holds a lock on it. The
                            // duplicate IDs both tasks can report are removed with Distinct before
                            // the message is built.
                            notFoundRequestElementIds = reviewIds.Except(unorderedListItems.Select(mf => mf.Id).ToList()).ToList();
                            // Worked example: IDs {1, 2, 3} with elements returned for 1 and 3
                            // leave {2} here, which is logged and added to the shared missing
                            // list.
                            if (notFoundRequestElementIds.Count > 0)
                            {
                                DebugLogger.LogInfo("Request Element not found for Ids: " + string.Join(",", notFoundRequestElementIds));
                                lock (notFoundRequestIds) { notFoundRequestIds.AddRange(notFoundRequestElementIds); }
                            }
                        }
    
                        // The element dictionary is keyed by element Id, which is the review ID
                        // that the metadata and response lookups use later.
                        var reviewDict = new Dictionary<int, IServerElement>();
                        foreach (var se in unorderedListItems)
                        {
                            reviewDict.Add(se.Id, se);
                        }
    
                        return reviewDict;
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError(e);
                    }
    
                    return null;
                });
                taskReviewElementsInfo.Start();
                #endregion
    
                #region call for MetaInfo
                // The metadata task honours searchAcrossProject the same way as the response task,
                // so both are limited to the given project unless the flag is set.
                var taskReviewMetaInfo = new System.Threading.Tasks.Task<Dictionary<int, ReviewMetaInfo>>(() =>
                {
                    try {
                        #region call for MetaInfo
                        var reviewMetaInfoInMongo = GetReviewMetaInfoFromMongoInBatch(reviewIds.ToList(), projectGuid, searchAcrossProject);
                        if (reviewIds.Length == reviewMetaInfoInMongo.Count)
                        {
                            DebugLogger.LogInfo("All reviews meta info found in mongo.");
                        }
                        else
                        {
                            // IDs requested but absent from the metadata result are logged and
                            // added to the shared missing list under the same lock the element
                            // task uses.
                            notFoundReviewMetaInfoIds = reviewIds.ToList().Except(reviewMetaInfoInMongo.Select(mf => mf.ReviewId).ToList()).ToList();
                            if (notFoundReviewMetaInfoIds.Count > 0)
                            {
                                DebugLogger.LogInfo("Review meta info not found for Ids: " + string.Join(",", notFoundReviewMetaInfoIds));
                                lock (notFoundRequestIds) { notFoundRequestIds.AddRange(notFoundReviewMetaInfoIds); }
                            }
                        }
    
                        //Create reviewinfo model object for each review
                        Dictionary<int, ReviewMetaInfo> reviewmetoinfo = new Dictionary<int, ReviewMetaInfo>();
                        foreach (var metaInfo in reviewMetaInfoInMongo)
                        {
                            // When the store holds two metadata documents with the same ReviewId,
                            // the first one is kept.
                            if (!reviewmetoinfo.ContainsKey(metaInfo.ReviewId))
                                reviewmetoinfo.Add(metaInfo.ReviewId, metaInfo);
                        }
                        return reviewmetoinfo;
                        #endregion
    
                    }
                    catch (Exception e)
                    {
                        DebugLogger.LogError(e);
                        // On a metadata failure every requested ID is marked missing, because no
                        // review can be assembled without its metadata.
                        lock (notFoundRequestIds) { notFoundRequestIds.AddRange(reviewIds); }
                    }
    
                    return null;
                });
                taskReviewMetaInfo.Start();
                #endregion
    
                #region call for Mongo
                // Responses are grouped by ReviewId so each review later looks up only its own
                // responses.
                var taskReviewsResponsesInfo = new System.Threading.Tasks.Task<Dictionary<int, List<ReviewResponseMetaInfo>>>(() =>
                {
                    try
                    {
                        #region call for Mongo
                        //Get review response meta info for all review request
                        List<ReviewResponseMetaInfo> reviewsResponsesRespMetaInfo = GetReviewsAllResponsesInBatch(reviewIds.ToList(), projectGuid, searchAcrossProject);
                        Dictionary<int, List<ReviewResponseMetaInfo>> reviewsResponsesAllReviews = new Dictionary<int, List<ReviewResponseMetaInfo>>();
                        // Reviews with no responses get no key in this dictionary.
                        foreach (var item in reviewsResponsesRespMetaInfo.GroupBy(x => x.ReviewId))
                        {
                            reviewsResponsesAllReviews.Add(item.Key, item.ToList());
                        }
                        return reviewsResponsesAllReviews;
                        #endregion
                    }
                    catch (Exception e)
                    {
                        // A failure here only logs and yields null; reviews are still assembled,
                        // but without attached responses.
                        DebugLogger.LogError(e);
                    }
                    return null;
                });
                taskReviewsResponsesInfo.Start();
                #endregion
    
                #region await for SENs, MongoMetaInfo and Response from mongo
                // Reading .Result blocks until each task finishes, so all three fetches overlap
                // and the method waits for the slowest one.
                if (taskReviewElementsInfo != null)
                {
                    reviewsWorkItemDetails = taskReviewElementsInfo.Result;
                }
    
                if (taskReviewMetaInfo != null)
                {
                    reviewsMetaInfo = taskReviewMetaInfo.Result;
                }
    
                if (taskReviewsResponsesInfo != null)
                {
                    reviewsResponses = taskReviewsResponsesInfo.Result;
                }
             
                #endregion
                  
                // The loop is driven by the server elements, so a review that has metadata but no
                // server element is not emitted.
                foreach (IServerElement item in reviewsWorkItemDetails.Values)
                {
                    ReviewMetaInfo reviewMetaInfo = null;
                    // The null-conditional call covers a failed metadata task; reviewMetaInfo then
                    // stays null and the element is skipped.
                    reviewsMetaInfo?.TryGetValue(item.Id, out reviewMetaInfo);
                    if (reviewMetaInfo != null)
                    {
                        #region Get All Responses from Review Responses Meta Collection
                        // For each review item the matching responses are those whose
                        // ReviewingWorkItemId equals the item's ItemId. When the review has a key,
                        // an item with no matching responses gets an empty list; when it has no
                        // key, or no responses were loaded at all, ResponseMetaInfos is left
                        // unchanged.
                        if (reviewsResponses != null && reviewsResponses.Count > 0)
                        {
                            for (int j = 0; j < reviewMetaInfo.Items.Count; j++)
                            {
                                var reviewItemInfo = reviewMetaInfo.Items[j];
                                if (reviewsResponses.ContainsKey(reviewMetaInfo.ReviewId))
                                {
                                    List<ReviewResponseMetaInfo> allResponsesOfReviewItems = reviewsResponses[reviewMetaInfo.ReviewId].FindAll(resp => resp.ReviewingWorkItemId == reviewItemInfo.ItemId);
                                    reviewItemInfo.ResponseMetaInfos = allResponsesOfReviewItems;
                                }
                            }
                        }
                        #endregion
    
                        #region Request Details Properties
                        ReviewRequestDetails reviewRequestDetails = new ReviewRequestDetails();
                        
                        reviewRequestDetails.ReviewTitle = item.Title;
                        reviewRequestDetails.Description = item.Description;
                        // Dates are converted to UTC and written with the round-trip "O" format.
                        reviewRequestDetails.InitiatedDate = item.CreatedDate.ToUniversalTime().ToString("O");
    
                        #region Getting Review Reports
                        if (reviewMetaInfo.ReviewAttachment != null && reviewMetaInfo.ReviewAttachment.Count > 0)
                        {
                            var onlineReports = new List<ReviewReport>();
                            // Keeps only the attachment with the highest AttachmentId of each
                            // type. For example, type A attachments 3 and 9 and a type B
                            // attachment 4 yield reports (A, 9) and (B, 4).
                            foreach (var attachmentsOfType in reviewMetaInfo.ReviewAttachment.GroupBy(a => a.AttachmentType))
                            {
                                int latestReportId = attachmentsOfType.Max(r => r.AttachmentId);
                                ReviewAttachment report = attachmentsOfType.FirstOrDefault(g => g.AttachmentId == latestReportId);
                                ReviewReportType reportType = attachmentsOfType.Key;
                                onlineReports.Add(new ReviewReport { TypeId = (int)reportType, Type = reportType.ToString(), Id = report.AttachmentId });
                            }
                            reviewRequestDetails.ReviewReports = onlineReports;
                        }
    
                        #endregion
    
                        // A closed date is set only for reviews in the Closed state, so open
                        // reviews leave ClosedDate unset.
                        if (reviewMetaInfo.State == ReviewStates.Closed)
                        {
                            reviewRequestDetails.ClosedDate = reviewMetaInfo.EndDate.ToUniversalTime().ToString("O");
                        }
    
                        reviewRequestDetails.ReviewId = reviewMetaInfo.ReviewId;
    
    
                        //Getting information about the reviewers based on the stakeholders.
                        List<StakeholderInformation> reviewers = new List<StakeholderInformation>();
                        if (reviewMetaInfo.StakeHolders != null && reviewMetaInfo.StakeHolders.Count > 0)
                        {
                            for (int i = 0; i < reviewMetaInfo.StakeHolders.Count; i++)
                            {
                                UserInfo stakeholder = reviewMetaInfo.StakeHolders[i];
                                // A stakeholder with no per-user state, or a review whose
                                // UserBasedStateInfo list is null, gets a null state, which maps
                                // to not completed.
                                UserBasedStateAtReview userBasedState = reviewMetaInfo.UserBasedStateInfo?.Find(u => u.ReviewerId == stakeholder.Id);
                                string isReviewCompletedValue = GetReviewCompletedPropertyValue(userBasedState);
                                string completedStateValue = string.Empty;
                                // The completion value is reduced to the strings "false" or
                                // "true". For a completed value that splits on commas into exactly
                                // two parts, the second part, trimmed, becomes
                                // ReviewCompletedState; any other shape leaves that state empty.
                                if (isReviewCompletedValue == CONST_RESPONDER_NOT_COMPLETED)
                                {
                                    isReviewCompletedValue = "false";
                                }
                                else
                                {
                                    string[] reviewCompletedValues = (isReviewCompletedValue.Split(','));
                                    if (reviewCompletedValues.Length == 2 && null != reviewCompletedValues[1])
                                        completedStateValue = reviewCompletedValues[1];
    
                                    isReviewCompletedValue = "true";
                                }
                                reviewers.Add(new StakeholderInformation { Id = stakeholder.Id, AccountName = stakeholder.AccountName, DisplayName = stakeholder.Name, EmailAddress = stakeholder.EmailId, ReviewCompleted = isReviewCompletedValue, ReviewCompletedState = completedStateValue.Trim() });
                            }
                        }
    
                        //Getting information about the approvers based on the stakeholders.
                        List<StakeholderInformation> approvers = new List<StakeholderInformation>();
                        // Approvers go through the same completion mapping as reviewers and are
                        // looked up in the same UserBasedStateInfo list by user Id.
                        if (reviewMetaInfo.Approvers != null && reviewMetaInfo.Approvers.Count > 0)
                        {
                            for (int i = 0; i < reviewMetaInfo.Approvers.Count; i++)
                            {
                                UserInfo approver = reviewMetaInfo.Approvers[i];
                                UserBasedStateAtReview userBasedState = reviewMetaInfo.UserBasedStateInfo?.Find(u => u.ReviewerId == approver.Id);
                                string isReviewCompletedValue = GetReviewCompletedPropertyValue(userBasedState);
                                string completedStateValue = string.Empty;
                                if (isReviewCompletedValue == CONST_RESPONDER_NOT_COMPLETED)
                                {
                                    isReviewCompletedValue = "false";
                                }
                                else
                                {
                                    string[] reviewCompletedValues = (isReviewCompletedValue.Split(','));
                                    if (reviewCompletedValues.Length == 2 && null != reviewCompletedValues[1])
                                        completedStateValue = reviewCompletedValues[1];
    
                                    isReviewCompletedValue = "true";
                                }
                                approvers.Add(new StakeholderInformation { Id = approver.Id, AccountName = approver.AccountName, DisplayName = approver.Name, EmailAddress = approver.EmailId, ReviewCompleted = isReviewCompletedValue, ReviewCompletedState = completedStateValue.Trim() });
                            }
                        }
    
                        // The reported state comes from GetReviewStateValues, so cancellation
                        // takes precedence over the stored state.
                        reviewRequestDetails.State = GetReviewStateValues(reviewMetaInfo);
                        reviewRequestDetails.Reviewers = reviewers;
                        reviewRequestDetails.Approvers = approvers;
    
                        if (reviewMetaInfo.InitiatorUserInfo != null)
                        {
                            reviewRequestDetails.InitiatedBy = new UserInformation { Id = reviewMetaInfo.InitiatorUserInfo.Id, AccountName = reviewMetaInfo.InitiatorUserInfo.AccountName, DisplayName = reviewMetaInfo.InitiatorUserInfo.DisplayName, EmailAddress = reviewMetaInfo.InitiatorUserInfo.EmailAddress };
                        }
    
                        // Each discussion entry becomes one comment carrying its author, content
                        // and a timestamp converted by GetISOTimeStamp.
                        List<Comments> reviewRequestComments = new List<Comments>();
                        if (reviewMetaInfo.Discussions != null)
                        {
                            for (int m = 0; m < reviewMetaInfo.Discussions.Count; m++)
                            {
                                DiscussionModel commentObj = reviewMetaInfo.Discussions[m];
                                reviewRequestComments.Add(new Comments
                                {
                                    CommentedBy = new UserInformation
                                    {
                                        Id = commentObj.UserDetails.Id,
                                        AccountName = commentObj.UserDetails.AccountName,
                                        DisplayName = commentObj.UserDetails.DisplayName,
                                        EmailAddress = commentObj.UserDetails.EmailAddress
                                    },
                                    Comment = commentObj.ActualContent,
                                    CommentDate = GetISOTimeStamp(commentObj.TimeStamp)
                                });
                            }
    
                        }
                        reviewRequestDetails.ReviewComments = reviewRequestComments;
                        reviewRequestDetails.WorkItems = GetReviewWorkItemsFromReviewMetaInfo(reviewMetaInfo.Items);
                        #endregion
    
                        // The details object is added before the closed-by lookup; its ClosedBy is
                        // filled in later through the same reference held in
                        // reviewWithClosedByUser.
                        reviewsDetail.Add(reviewRequestDetails);
    
                        var closedByUserName = item.Properties["Microsoft.VSTS.Common.ClosedBy"];
                        // Only a non-empty closed-by value is queued for resolution; otherwise
                        // ClosedBy stays unset.
                        if (closedByUserName != null && closedByUserName.Value != null)
                        {
                            string closedByUserNameValue = closedByUserName.Value.ToString();
                            if (!string.IsNullOrEmpty(closedByUserNameValue))
                            {
                                reviewWithClosedByUser.Add(reviewRequestDetails, closedByUserNameValue);
                            }
                        }
                    }
                }
    
                #region Fetching Closed By User info
                // Distinct display names mean a user who closed several reviews is looked up once.
                var closedByUsers = reviewWithClosedByUser.Values.Distinct().ToArray();
                var tfsClosedByUsersInfo = mPersistenceServer.GetTfsUsersByDisplayNames(closedByUsers);
                foreach (KeyValuePair<ReviewRequestDetails, string> closedByUserName in reviewWithClosedByUser)
                {
                    // When several users share a display name, the first match in the lookup
                    // result is used; when none matches, ClosedBy stays unset and a debug line is
                    // logged.
                    var closedByUserInfo = tfsClosedByUsersInfo.Where(u => u.DisplayName == closedByUserName.Value).FirstOrDefault();
                    if (closedByUserInfo != null)
                    {
                        closedByUserName.Key.ClosedBy = new UserInformation { Id = closedByUserInfo.Id, AccountName = closedByUserInfo.AccountName, DisplayName = closedByUserInfo.DisplayName, EmailAddress = closedByUserInfo.EmailAddress };
                    }
                    else
                    {
                        DebugLogger.LogDebug("closedByUserInfo not found, for user name: " + closedByUserName.Value);
                    }
                }
                #endregion
    
                Exception exception = null;
                // Worked example: element missing for 2 and metadata missing for 3 gives a missing
                // list containing 2 and 3, and a message saying those IDs do not exist in the
                // current project, or in any project when searchAcrossProject is set.
                if (notFoundRequestIds.Count > 0)
                {
                    notFoundRequestIds = notFoundRequestIds.Distinct().ToList();
    
                    string message = null;
                    string requestIdsNotFound = string.Join(", ", notFoundRequestIds);
                    if (searchAcrossProject)
                    {
                        message = "The following review ID(s) does not exist in any project [" + requestIdsNotFound + "]";
                    }
                    else
                    {
                        message = "The following review ID(s) does not exist in current project [" + requestIdsNotFound + "]";
                    }
                    exception = new Exception(message);
                }
    
                // Missing IDs do not change the status to Failed; callers receive Success with the
                // partial list and must inspect the attached exception.
                transactionStatus = new OperationResult(OperationStatusTypes.Success, reviewsDetail, exception);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
    
                throw;
            }
    
            DebugLogger.LogEnd("ReviewRepository", "GetReviewDetailsInBatchCore");
            return transactionStatus;
        }
    
        /// <summary>
        /// Returns CONST_RESPONDER_NOT_COMPLETED unless the user's state is Completed. A completed
        /// state with a ModifiedDateTime later than DateTime.MinValue is formatted into
        /// CONST_RESPONDER_COMPLETED as a round-trip UTC string; a completed state without a real
        /// date returns CONST_RESPONDER_COMPLETED_LEGACY_REVIEWS.
        /// </summary>
        private string GetReviewCompletedPropertyValue(UserBasedStateAtReview userBasedStateInfo)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewCompletedPropertyValue");
    
            string responderStatus = CONST_RESPONDER_NOT_COMPLETED;
            if (userBasedStateInfo != null && userBasedStateInfo.State == ReviewStates.Completed)
            {
                var completedDateValue = userBasedStateInfo.ModifiedDateTime;
                if (userBasedStateInfo.ModifiedDateTime > DateTime.MinValue)
                {
                    string dateValue = userBasedStateInfo.ModifiedDateTime.ToUniversalTime().ToString("O");
                    responderStatus = string.Format(CONST_RESPONDER_COMPLETED, dateValue);
                }
                else
                {
                    responderStatus = CONST_RESPONDER_COMPLETED_LEGACY_REVIEWS;
                }
            }
    
            DebugLogger.LogEnd("ReviewRepository", "GetReviewCompletedPropertyValue");
            return responderStatus;
        }
    
      
        /// <summary>
        /// Passes a null project ID to the persistence layer when searching across projects and the
        /// repository's mProjectId otherwise, and returns that call's result directly.
        /// </summary>
        private OperationResult GetReviewIdsBatchCore(List<WorkItemWithStartToEndRev> fetchParamList, bool searAcrossProject)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewIdsBatchCore");
            OperationResult transactionStatus = new OperationResult(OperationStatusTypes.Failed, null);
    
         
    
            string projectId = null;
            if (searAcrossProject)
            {
                projectId = null;
            }
            else
            {
                projectId = mProjectId;
            }
    
            return mPersistenceServer.ReviewPersistence.GetReviewIdsFromMongo(fetchParamList, projectId);
        }
    
        /// <summary>
        /// A null IsCancelled counts as not cancelled. Cancellation returns the cancelled constant
        /// whatever the state is; otherwise Openned maps to "Active", Closed maps to "Closed", and
        /// every other state maps to "-".
        /// </summary>
        private string GetReviewStateValues(ReviewMetaInfo reviewMetaInfo)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewStateValues");
            string reviewState = string.Empty;
            if (reviewMetaInfo.IsCancelled.GetValueOrDefault())
                reviewState = CONST_API_REVIEW_CANCELLED_STATE_VALUE;
            else
            {
                switch (reviewMetaInfo.State)
                {
                    case ReviewStates.Openned:
                        {
                            reviewState = "Active";
                            break;
                        }
                    case ReviewStates.Closed:
                        {
                            reviewState = "Closed";
                            break;
                        }
                    default:
                        {
                            reviewState = "-";
                            break;
                        }
                }
            }
            DebugLogger.LogEnd("ReviewRepository", "GetReviewStateValues");
            return reviewState;
        }
    
        /// <summary>
        /// Finds reviews whose items include the given work item, optionally restricted to the
        /// repository's project and to the listed revision numbers. An empty startToEndRev adds no
        /// revision clause, and the projection asks only for ReviewId, which is all the method
        /// returns.
        /// </summary>
        private List<int> GetReviewIdsCore(int workItemId, List<int> startToEndRev, bool searAcrossProject)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewIdsCore");
            List<string> partialFields = new List<string>();
            partialFields.Add("ReviewId");
            List<ISearchPart> searchParams = new List<ISearchPart>();
            // A SearchOperator And entry is placed between each pair of SearchParam clauses, so
            // the filter reads ProjectId AND Items.ItemId AND Items.ItemRevisionNumber when all
            // three are present.
            if (!searAcrossProject)
            {
                searchParams.Add(new SearchParam() { Name = "ProjectId", Value = mProjectId, Operator = OperatorInParam.Equal, TypeofValue = typeof(string) });
                searchParams.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.And });
            }
            searchParams.Add(new SearchParam() { Name = "Items.ItemId", Value = workItemId, Operator = OperatorInParam.Equal, TypeofValue = typeof(int) });
            if (startToEndRev.Count > 0)
            {
                searchParams.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.And });
                searchParams.Add(new SearchParam() { Name = "Items.ItemRevisionNumber", Value = startToEndRev, Operator = OperatorInParam.Contains, TypeofValue = typeof(List<int>) });
            }
    
    
            var reviewInfo = MongoSearchHelper.FindMetaFiles<ReviewMetaInfo>(ReviewMetaInfo.ReviewCollectionName, searchParams, partialFields);
             
            DebugLogger.LogEnd("ReviewRepository", "GetReviewIdsCore");
            return reviewInfo.Select(r => r.ReviewId).ToList();
        }
     
        /// <summary>
        /// Loads the response documents whose ReviewId is in the given list, matched with a
        /// Contains clause, and restricts them to the project GUID unless searchAcrossProject is
        /// set.
        /// </summary>
        private List<ReviewResponseMetaInfo> GetReviewsAllResponsesInBatch(List<int> reviewIds, Guid projectGuid, bool searchAcrossProject)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewsAllResponsesInBatch");
            List<string> partialFields = new List<string>();
            List<ISearchPart> searchPartList = new List<ISearchPart>();
    
            // All responses of Review related to current Project
            #region Fetching Only Current Project Reviews Responses
            if (!searchAcrossProject)
            {
                // The project filter here compares against a Guid value, whereas GetReviewIdsCore
                // compares ProjectId against the string mProjectId.
                searchPartList.Add(new SearchParam()
                {
                    Name = "ProjectId",
                    Value = projectGuid,
                    Operator = OperatorInParam.Equal,
                    TypeofValue = typeof(Guid)
                });
                searchPartList.Add(new SearchOperator()
                {
                    OperatorBtwClauses = OperatorBtwClause.And
                });
            }
            #endregion
    
            searchPartList.Add(new SearchParam()
            {
                    Name = "ReviewId",
                    Value = reviewIds,
                    Operator = OperatorInParam.Contains,
                    TypeofValue = typeof(List<int>)
            });
    
    
            var reviewInfo = MongoSearchHelper.FindMetaFiles<ReviewResponseMetaInfo>(ReviewResponseMetaInfo.CollectionName, searchPartList, partialFields);          
    
            DebugLogger.LogEnd("ReviewRepository", "GetReviewsAllResponsesInBatch");
           
            return reviewInfo;
        }
    }
}
