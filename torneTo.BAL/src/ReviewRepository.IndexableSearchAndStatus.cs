/*
 * Closes review items whose due date has passed, searches review metadata in Mongo by work item
 * id, and derives review status lists and closure labels. UpdateReviewStateTask reads response
 * metadata for every item of a review and picks the items whose state must change. It sends those
 * ids as a JSON payload to UpdateReviewingItemsStatesAndHistory, and releases the shared Redis
 * lock key if anything throws. SearchIndexableMongoMeta builds a flat list of search parameters
 * and operators, loads the matching reviews, fetches their server elements in one batch and maps
 * each review to an ArtifactInfo. The query helpers share mProjectId to limit a search to the
 * current project unless a cross-project search is asked for.
 */
#region Namespace References

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;
using torneTo.Web.Common.Mongo;
using Newtonsoft.Json;
using System.Web;
using System.ComponentModel;
using torneTo.Web.Common.Interfaces.Mongo;
using System.Net.Mail;
using System.Net.Configuration;

#endregion

namespace torneTo.BAL
{
    /// <summary>
    /// Class for storing and fetching review data on Mongo
    /// </summary>
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        #region BAL Methods

        /// <summary>
        /// This function would run as part of WCF service and it will update all items for status of review statuses after due date of
        /// the review as been expired
        /// </summary>
        /// <param name="reviewId"></param>
        /// <param name="reviewMetaInfo"></param>
        /// <param name="accessTokenKey"></param>
        /// <param name="smtpSection"></param>
        public void UpdateReviewStateTask(int reviewId, ReviewMetaInfo reviewMetaInfo, SmtpSection smtpSection, string accessTokenKey)
        {
            DebugLogger.LogStart("ReviewRepository", "UpdateReviewStateTask");

            try
            {
                // Maps each review item to its response metadata. A null or empty map is logged as
                // an error and nothing is updated.
                Dictionary<ReviewItemInfo, List<ReviewResponseMetaInfo>> lstReviewingItemMetaInfo = GetReviewResponseMetaInfosOfAllItems(reviewMetaInfo, null, false);

                if (lstReviewingItemMetaInfo != null && lstReviewingItemMetaInfo.Count > 0)
                {
                    // option 1: closing of review with end date for item(s)
                    List<int> lstReviewingItemIds = SetPoststateReviewingElementsIdsOnUpdate(reviewMetaInfo, lstReviewingItemMetaInfo);
                    
                    // A payload is built only when at least one item id was selected. The update
                    // call takes the request as a JSON string holding the review id, the
                    // initiator's email and the item ids.
                    if (lstReviewingItemIds.Count > 0)
                    {
                        string jsonReviewItemUpdationInfo = string.Empty;
                        jsonReviewItemUpdationInfo = CommonUtility.Serialize<ReviewItemUpdationInfo>(
                            new ReviewItemUpdationInfo() { RequestId = reviewId, InitiatorEmailAddress = reviewMetaInfo.InitiatorEmailId, ReviewingItemsForStateUpdation = lstReviewingItemIds });
                        // The SMTP settings and access token are passed through unchanged to the
                        // update step.
                        UpdateReviewingItemsStatesAndHistory(jsonReviewItemUpdationInfo, smtpSection, accessTokenKey);                        
                    }
                }
                else
                {
                    DebugLogger.LogError("Unable to get review response meta info from mongo.");
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
                // UpdateReviewingItemsStatesAndHistory releases its lock itself when it returns or
                // throws its own fault, so this release is for an exception thrown while it holds
                // the lock; after one of its own faults it is a second release. No exception escapes
                // this method: failures are only logged.
                RedisHelper.ReleaseKeyBasedLock("Review-Lock-Key");
            }
            DebugLogger.LogEnd("ReviewRepository", "UpdateReviewStateTask");
        }

        /// <summary>
        /// Returns true if any deleted user has IsUserResponded set after the Mongo lookup. A null
        /// deletedUsers list, or one where no user responded, gives false.
        /// </summary>
        private bool IsDeletedUserResponded(int reviewId, List<UserInfo> deletedUsers, List<UserInfo> users)
        {
            DebugLogger.LogStart("ReviewRepository", "IsDeletedUserResponded");

            bool isDeletedUserExistsInList = false;

            if (users != null)
            {
                // The return value of this call is not used. Only the deleted-user list below is
                // replaced by the lookup result.
                GetUsersResponseInfoFromMongo(reviewId, users);
            }

            if (deletedUsers != null)
            {
                deletedUsers = GetUsersResponseInfoFromMongo(reviewId, deletedUsers);

                // The loop does not stop at the first match. The flag only goes from false to
                // true, so the result is the same.
                foreach (UserInfo deletedUser in deletedUsers)
                {
                    if (deletedUser.IsUserResponded)
                    {
                        isDeletedUserExistsInList = true;
                    }
                }
            }
            DebugLogger.LogEnd("ReviewRepository", "IsDeletedUserResponded");

            return isDeletedUserExistsInList;
        }

        #endregion

        #region Implementation of IIndexableMongoMeta

        /// <summary>
        /// To Delete Index MetaData for collection 
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="fileIds"></param>
        /// <returns></returns>
        public OperationResult DeleteIndexableMongoMeta(Guid projectId, List<Guid> fileIds, bool isSoftDelete)
        {
            // Hard or soft deletion of the metadata for the given files in the "ReviewMetaInfos"
            // collection is left entirely to MongoMetaModelHelper, based on isSoftDelete.
            return MongoMetaModelHelper.DeleteMongoMetaModel<ReviewMetaInfo>("ReviewMetaInfos", projectId, fileIds, isSoftDelete);
        }

        /// <summary>
        /// To search MetaData for collection 
        /// </summary>
        /// <param name="searchTerm"></param>
        /// <returns></returns>
        public OperationResult SearchIndexableMongoMeta(SearchClause searchClause, Guid collectionId = new Guid())
        {
            DebugLogger.LogStart("ReviewRepository", "SearchIndexableMongoMeta");

            // The result stays Failed with no data for every criteria except ByWorkItemId. Only
            // that branch replaces it.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            
            ArtifactsInfoCollection lstArtifactsInfos = new ArtifactsInfoCollection();

            List<ISearchPart> searchParts = null;
            // If searchClause.Data is not numeric, Convert.ToInt32 throws, and this method has no
            // catch around the query-building code.
            if (searchClause.Criteria == SearchCriteria.ByWorkItemId)
            {
                // The same number is matched against the review id or against any item's ItemId.
                // That is then joined by AND to the collection filter and the not-cancelled
                // filter. How the mixed OR/AND sequence is grouped depends on how
                // MongoSearchHelper combines the list in order.
                searchParts = new List<ISearchPart>();
                searchParts.Add(new SearchParam()
                {
                    Name = "ReviewId",
                    Value = Convert.ToInt32(searchClause.Data),
                    Operator = OperatorInParam.EqualTo,
                    TypeofValue = typeof(int)
                });
                searchParts.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.OR });
                searchParts.Add(new SearchParam()
                {
                    Name = "Items.ItemId",
                    Value = Convert.ToInt32(searchClause.Data),
                    Operator = OperatorInParam.EqualTo,
                    TypeofValue = typeof(int)
                });
                searchParts.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.AND });
                searchParts.Add(new SearchParam()
                {
                    Name = "CollectionId",
                    Value = collectionId,
                    Operator = OperatorInParam.EqualTo,
                    TypeofValue = typeof(Guid)
                });
                searchParts.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.AND });
                searchParts.Add(new SearchParam()
                {
                    Name = "IsCancelled",
                    Value = false,
                    Operator = OperatorInParam.EqualTo,
                    TypeofValue = typeof(bool)
                });

                // Only these fields are requested. Items must be among them because the revision
                // lookup below reads each review's item list.
                List<string> lstFields = new List<string>();
                lstFields.Add("CollectionId");
                lstFields.Add("CollectionName");
                lstFields.Add("ProjectId");
                lstFields.Add("ProjectName");
                lstFields.Add("TeamId");
                lstFields.Add("TeamName");
                lstFields.Add("LastModifiedDate");
                lstFields.Add("LastModifiedBy");
                lstFields.Add("ReviewId");
                lstFields.Add("Items");

                List<ReviewMetaInfo> lstMetaData = MongoSearchHelper.FindMetaFiles<ReviewMetaInfo>(ReviewMetaInfo.ReviewCollectionName, searchParts, lstFields);

                if (lstMetaData != null && lstMetaData.Count > 0)
                {
                    // One batched call fetches the server elements for every matched review id, so
                    // the loop below avoids a round trip per review.
                    List<int> serverIds = lstMetaData.Select(t => t.ReviewId).ToList();
                    Dictionary<int, IServerElement> serverElementMap = new Dictionary<int, IServerElement>();
                    IServerElementBase[] serverElements = mPersistenceServer.ServerElements.Get(serverIds.ToArray(), true, true, true, null, true, true);
                    if (serverElements != null && serverElements.Length > 0)
                    {
                        for (int index = 0; index < serverElements.Length; index++)
                        {
                            IServerElement serverElement = serverElements[index] as IServerElement;
                            // Dictionary.Add throws if two returned elements share an Id. An
                            // element that is not an IServerElement is stored as null.
                            serverElementMap.Add(serverElements[index].Id, serverElement);
                        }
                    }

                    // Each review is mapped inside its own try block. A review whose id is missing
                    // from the map throws KeyNotFoundException, and a null element throws on
                    // Title. In either case the failure is logged and that review is skipped while
                    // the others are still returned.
                    foreach (ReviewMetaInfo review in lstMetaData)
                    {
                        try
                        {
                            ArtifactInfo artifactInfo = new ArtifactInfo();

                            artifactInfo.CollectionId = review.CollectionId;
                            artifactInfo.CollectionName = review.CollectionName;

                            artifactInfo.ProjectId = review.ProjectId;
                            artifactInfo.ProjectName = review.ProjectName;

                            artifactInfo.TeamId = review.TeamId;
                            artifactInfo.TeamName = review.TeamName;

                            // The display name is the server element's title with the
                            // review-management file extension constant appended.
                            artifactInfo.Name = serverElementMap[review.ReviewId].Title + CommonUtility.CONST_REVIEW_MANAGEMENT_FILE_EXTENSION;

                            artifactInfo.LastModifiedBy = CONST_NOT_APPLICABLE;// NA as not applicable
                            artifactInfo.LastModifiedDisplayName = CONST_NOT_APPLICABLE;// NA as not applicable
                            artifactInfo.LastModifiedDate = review.LastModifiedDate;
                            artifactInfo.LastModifiedDateString = CONST_NOT_APPLICABLE;// NA as not applicable
                            artifactInfo.FileType = FileType.ReviewManagement.ToString();
                            // The review id, as a string, serves as the artifact path.
                            artifactInfo.Path = review.ReviewId.ToString();
                            artifactInfo.CreatedDateString = serverElementMap[review.ReviewId].CreatedDate.ToString();
                            artifactInfo.CreatedDate = serverElementMap[review.ReviewId].CreatedDate;

                            // to set revision and update id of WI, which is matching with the search item id
                            int updateId = 0;
                            // With no matching item, the revision becomes "-1" and updateId keeps
                            // its initial 0, so WorkItemUpdateId is "0".
                            artifactInfo.WorkItemRevisionId = FindRevisionAgainstWorkItemId(review.Items, Convert.ToInt32(searchClause.Data), ref updateId).ToString();
                            artifactInfo.WorkItemUpdateId = updateId.ToString();

                            // The creator is looked up by the display name stored on the server
                            // element. If no user is found, both name fields fall back to the
                            // not-applicable constant.
                            TfsUserInfo user = mPersistenceServer.GetTfsUserByDisplayName(serverElementMap[review.ReviewId].CreatedBy);

                            if (user == null)
                            {
                                artifactInfo.CreatedByDisplayName = CONST_NOT_APPLICABLE;
                                artifactInfo.CreatedByAccountName = CONST_NOT_APPLICABLE;
                            }
                            else
                            {
                                artifactInfo.CreatedByDisplayName = user.DisplayName;
                                artifactInfo.CreatedByAccountName = user.AccountName;
                            }

                            lstArtifactsInfos.Add(artifactInfo);
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }
                    }
                }

                // Success is returned even when no review matched or every review failed to map,
                // with an empty collection in that case.
                result = new OperationResult(OperationStatusTypes.Success, lstArtifactsInfos);
            }

            DebugLogger.LogEnd("ReviewRepository", "SearchIndexableMongoMeta");

            return result;

        }

        /// <summary>
        /// To find revision id against work iitem Id
        /// </summary>
        /// <param name="Items"></param>
        /// <param name="WorkItemId"></param>
        /// <returns></returns>
        private int FindRevisionAgainstWorkItemId(List<ReviewItemInfo> Items, int WorkItemId, ref int updateId)
        {
            // Returns the revision of the first item whose ItemId equals WorkItemId and writes
            // that item's update id into updateId. If no item matches, it returns -1 and updateId
            // is left unchanged. A null Items list throws inside the try, which is logged, so -1
            // is returned as well.
            DebugLogger.LogStart("ReviewRepository", "FindRevisionAgainstWorkItemId");

            int revisionId = -1;
            try
            {
                foreach (ReviewItemInfo item in Items)
                {
                    if (item.ItemId == WorkItemId)
                    {
                        revisionId = item.ItemRevisionNumber;
                        updateId = item.ItemUpdateId;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("ReviewRepository", "FindRevisionAgainstWorkItemId");

            return revisionId;
        }

        /// <summary>
        /// To find meta file on the base of criteria
        /// </summary>
        /// <param name="searchParts"></param>
        /// <returns></returns>
        private List<MetaFile<ReviewMetaInfo>> FindMetaFiles(List<ISearchPart> searchParts)
        {
            // Runs the given search parts against "ReviewMetaInfos" and returns each hit wrapped
            // as a MetaFile of ReviewMetaInfo.
            return MongoSearchHelper.Search<MetaFile<ReviewMetaInfo>>("ReviewMetaInfos", searchParts);
        }

        #endregion
        
        /// <summary>
        /// Performing pre processor actions before backward compatibility
        /// </summary>
        /// <returns></returns>
        public OperationResult BeforeBackwardCompatibilityHandling(List<Guid> projectIds)
        {
            // Does no processing: it ignores projectIds and always returns Success.
            DebugLogger.LogStart("ReviewRepository", "BeforeBackwardCompatibilityHandling");
            OperationResult result = new OperationResult(OperationStatusTypes.Success);

            DebugLogger.LogEnd("ReviewRepository", "BeforeBackwardCompatibilityHandling");

            return result;
        }

        #region helper methods

        /// <summary>
        /// Gets meta information of collection on files for review.
        /// </summary>
        /// <param name="workItemId">Id of work item whose meta information of review is to be obtained</param>
        /// <returns></returns>
        private List<ReviewMetaInfo> GetReviewMetaInfoCollection(int workItemId, bool searAcrossProject = false)
        {
            // Finds reviews that contain the given work item among their items. Unless
            // searAcrossProject is true, the query is also limited to mProjectId. The AND operator
            // is added only together with the project filter, so the list never starts with an
            // operator.
            DebugLogger.LogStart("ReviewRepository", "GetReviewMetaInfoCollection");

            List<ISearchPart> searchParts = new List<ISearchPart>();

            if (!searAcrossProject)
            {
                searchParts.Add(new SearchParam()
                {
                    Name = "ProjectId",
                    Value = mProjectId,
                    Operator = OperatorInParam.EqualTo,
                    TypeofValue = typeof(string)
                });
                searchParts.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.AND });
            }
            searchParts.Add(new SearchParam()
            {
                Name = "Items.ItemId",
                Value = workItemId,
                Operator = OperatorInParam.EqualTo,
                TypeofValue = typeof(int)
            });

            // No field list is passed, unlike the search above, which names its fields.
            List<ReviewMetaInfo> lstReviewMetaInfo = MongoSearchHelper.FindMetaFiles<ReviewMetaInfo>(ReviewMetaInfo.ReviewCollectionName, searchParts, null);

            DebugLogger.LogEnd("ReviewRepository", "GetReviewMetaInfoCollection");

            return lstReviewMetaInfo;
        }

        /// <summary>
        /// Gets meta information of collection of review's response.
        /// </summary>
        /// <param name="workItemId">Id of work item whose meta information of review's response is to be obtained</param>
        /// <returns></returns>
        private List<ReviewResponseMetaInfo> GetResponseMetaInfoCollection(int workItemId, bool searAcrossProject = false)
        {
            // Finds review responses whose ReviewingWorkItemId equals workItemId. The project
            // filter and the AND operator are added the same way as in
            // GetReviewMetaInfoCollection.
            DebugLogger.LogStart("ReviewRepository", "GetResponseMetaInfoCollection");

            List<ISearchPart> searchParts = new List<ISearchPart>();
            if (!searAcrossProject)
            {
                searchParts.Add(new SearchParam()
                {
                    Name = "ProjectId",
                    Value = mProjectId,
                    Operator = OperatorInParam.EqualTo,
                    TypeofValue = typeof(string)
                });
                searchParts.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.AND });
            }
            searchParts.Add(new SearchParam()
            {
                Name = "ReviewingWorkItemId",
                Value = workItemId,
                Operator = OperatorInParam.EqualTo,
                TypeofValue = typeof(int)
            });

            List<ReviewResponseMetaInfo> lstResponseMetaInfo = MongoSearchHelper.FindMetaFiles<ReviewResponseMetaInfo>(ReviewResponseMetaInfo.CollectionName, searchParts, null);

            DebugLogger.LogEnd("ReviewRepository", "GetResponseMetaInfoCollection");

            return lstResponseMetaInfo;
        }

        /// <summary>
        /// Collects the statuses of lastApproved plus the first status of every response that
        /// shares its update id (when isCallForUpdateId is true) or its revision (otherwise). It
        /// also modifies lastApproved: if any of these responses is a Conflict, or both an Approver
        /// and a Reject appear, its ResponderType becomes Conflict. For example, if lastApproved is
        /// Approver and a same-revision response is Reject, lastApproved ends up as Conflict.
        /// </summary>
        private List<ReviewStatus> GetReviewStatus(ReviewerApprovedRevision lastApproved, List<ReviewerApprovedRevision> lstLastApproved, bool isCallForUpdateId = false)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewStatus");

            List<ReviewStatus> lstReviewStatuses = new List<ReviewStatus>();

            bool isConflictExists = false;
            bool isApprovedAlready = false;
            bool isRejectedAlready = false;

            if (lastApproved.ResponderType == ResponderType.Conflict)
                isConflictExists = true;
            else if (lastApproved.ResponderType == ResponderType.Approver)
                isApprovedAlready = true;
            else if (lastApproved.ResponderType == ResponderType.Reject)
                isRejectedAlready = true;

            // All of lastApproved's own statuses are added first, without checking for duplicates,
            // so a null ReviewStatus list here makes AddRange throw.
            lstReviewStatuses.AddRange(lastApproved.ReviewStatus);

            List<ReviewerApprovedRevision> lstSameRevisionReviews = new List<ReviewerApprovedRevision>();
            if (isCallForUpdateId)
                lstSameRevisionReviews = lstLastApproved.FindAll(item => item.ItemRequestUpdateId == lastApproved.ItemRequestUpdateId);
            else
                lstSameRevisionReviews = lstLastApproved.FindAll(item => item.ItemRequestRevision == lastApproved.ItemRequestRevision);

            for (int count = 0; count < lstSameRevisionReviews.Count; count++)
            {
                ReviewerApprovedRevision lastApprovedIteration = lstSameRevisionReviews[count];
                if (lastApprovedIteration.ResponderType == ResponderType.Conflict)
                    isConflictExists = true;
                else if (lastApprovedIteration.ResponderType == ResponderType.Approver)
                    isApprovedAlready = true;
                else if (lastApprovedIteration.ResponderType == ResponderType.Reject)
                    isRejectedAlready = true;

                // Only the first status of each matching response is considered. Responses with a
                // null or empty status list still count toward the conflict flags.
                ReviewStatus oStatus = lastApprovedIteration.ReviewStatus != null && lastApprovedIteration.ReviewStatus.Count > 0 ? lastApprovedIteration.ReviewStatus[0] : null;
                if (oStatus != null)
                {
                    // A status is skipped if one with the same ReviewId is already in the result,
                    // including those added from lastApproved.
                    if (!lstReviewStatuses.Exists((item) => item.ReviewId == oStatus.ReviewId))
                    {
                        lstReviewStatuses.Add(oStatus);
                    }
                }
            }

            // A response that is already Conflict is left as it is. Others are turned into
            // Conflict only by the combined flags.
            if (lastApproved.ResponderType != ResponderType.Conflict)
            {
                if (isConflictExists || (isApprovedAlready && isRejectedAlready))
                {
                    lastApproved.ResponderType = ResponderType.Conflict;
                }
            }

            DebugLogger.LogEnd("ReviewRepository", "GetReviewStatus");

            return lstReviewStatuses;
        }

        /// <summary>
        /// Gets the text describing how the review was closed: due date expired, auto-closed or manually closed.
        /// </summary>
        private string GetReviewClosedType(ReviewMetaInfo reviewMetaInfo)
        {
            // If DueDate is empty or cannot be parsed, the label depends only on AutoClosed.
            DebugLogger.LogStart("ReviewRepository", "GetReviewClosedType");

            string reviewClosedType = string.Empty; // Review not closed or closed by forced

            if (!string.IsNullOrEmpty(reviewMetaInfo.DueDate))
            {
                bool isDueDatePassed = false;
                DateTime ParsedDueDate;
                //If Due date is passed or current

                if (DateTime.TryParse(reviewMetaInfo.DueDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out ParsedDueDate))
                {
                    // The parsed due date is at midnight. Adding 23 hours, 59 minutes and 59
                    // seconds moves it to the last second of that day, so a review that ends at
                    // any time on the due day counts as expired.
                    ParsedDueDate = ParsedDueDate.AddHours(23);
                    ParsedDueDate = ParsedDueDate.AddMinutes(59);
                    ParsedDueDate = ParsedDueDate.AddSeconds(59);

                    //review due date time
                    if ((ParsedDueDate.CompareTo(reviewMetaInfo.EndDate) < 0) || (ParsedDueDate.CompareTo(reviewMetaInfo.EndDate)) == 0)
                    {
                        isDueDatePassed = true;
                    }
                }

                if (isDueDatePassed)
                {
                    reviewClosedType = " (Due Date Expired)";    // Review closed due to date expired
                }
                else
                {
                    // If the due date has not passed, the review was closed early, and AutoClosed
                    // chooses between the two labels.
                    reviewClosedType = (reviewMetaInfo.AutoClosed) ? " (Auto-Closed)" : " (Manually Closed)"; // Review closed due to forced
                }
            }
            else
            {
                reviewClosedType = (reviewMetaInfo.AutoClosed) ? " (Auto-Closed)" : " (Manually Closed)"; // Review closed due to forced
            }

            DebugLogger.LogEnd("ReviewRepository", "GetReviewClosedType");

            return reviewClosedType;
        }

        #endregion
    }
}
