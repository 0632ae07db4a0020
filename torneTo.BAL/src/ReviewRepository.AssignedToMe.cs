/*
 * Builds the list of reviews assigned to the logged-in user by running two queries side by side.
 * One asks the work item server for request elements that reference the user. The other loads the
 * user's review metadata from the persistence layer, then fetches the matching elements by id. The
 * two element lists are merged by id and filtered to the connected team or area path. Each
 * remaining element is paired with its metadata (stored, or rebuilt from the work item) to settle
 * cancellation, auto-close, initiator role and per-reviewer state, and the result is then flagged
 * for reviews where the user answered every item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.ServiceModel.Channels;
using torneTo.Web.Persistence;
using torneTo.Web.Common;
using System.ServiceModel.Web;
using torneTo.Web.Common.Interfaces.Mongo;
using Integration.Mongo;
using System.Globalization;

namespace torneTo.BAL
{
    /// <summary>
    /// Review web service methods
    /// </summary>
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        #region APIs

        /// <summary>
        /// Gets the list of reviews assigned to me along with the status.
        /// </summary>
        /// <param name="areaPathOperator">The area path operator.</param>
        /// <param name="areaPath">The area path.</param>
        /// <returns>Review request info list</returns>
        /// <exception cref="System.ServiceModel.Web.WebFaultException">Occurs when any internal server occurs</exception>
        public async Task<List<ReviewRequestInfo>> GetAssignedToMeReviews(string areaPathOperator, string areaPath)
        {
            DebugLogger.LogDebug("ReviewRepository.GetMeReviewRequests::Start");

            // Stays empty when no element passes the filters or the work item query does not
            // report success, and is then returned as is.
            var lstReviews = new List<ReviewRequestInfo>();

            try
            {
                // The user id drives both queries and the per-reviewer lookups below; the display
                // name is only compared with the AssignedTo field to detect the initiator.
                var currentUserId = mPersistenceServer.TfsLoggedInUserInfo.Id;
                var currentUserName = mPersistenceServer.TfsLoggedInUserInfo.DisplayName;
                // A configured field name replaces the default reference field, and every query
                // below is formatted with the chosen field, so both sources match on the same
                // field.
                var referencePath = GetReviewUserSettings(CONST_MR_DATA, SettingsType.ConfigField);
                string referenceField = string.Empty;
                if (!string.IsNullOrEmpty(referencePath))
                {
                    referenceField = referencePath;
                }
                else
                {
                    // Fallback field used when the user setting is null or empty.
                    referenceField = "Microsoft.VSTS.Feedback.ApplicationLaunchInstructions";
                }

                if (areaPath != null)
                {
                    // Doubles each single quote so the value stays inside its quoted literal in
                    // the query text, e.g. Team's Area becomes Team''s Area.
                    areaPath = areaPath.Replace("'", "''");
                }
                if (areaPathOperator != null)
                {
                    // Only the four listed operators survive, compared after trimming and
                    // upper-casing: " under " becomes "UNDER", while "LIKE" becomes null, which
                    // sends both queries down their unfiltered branch.
                    var normalizedOperator = areaPathOperator.Trim().ToUpperInvariant();
                    areaPathOperator = new[] { "=", "<>", "UNDER", "NOT UNDER" }.Contains(normalizedOperator) ? normalizedOperator : null;
                }

                // When connected to the default team, both queries ignore the caller's area path
                // and search under the whole connected project instead.
                var isDefaultTeam = mPersistenceServer.CheckConnectedTeamIsDefault();

                // Both flags are written inside the background tasks and read only after both
                // tasks have been awaited below.
                bool isAreaPathFilterApplied = false;
                bool isTeamFieldConfiguredForRequest = false;

                // Assigned only when the work item task reports success; while null, the whole
                // build step is skipped.
                IServerElementBase[] reviewBases = null;

                // Created cold and started explicitly, so it runs on the thread pool while the
                // metadata task runs; its result Tag is the raw element array.
                var getAssignedReviewsFromTfsTask = new Task<OperationResult>(() =>
                {
                    long tickCounts = DateTime.Now.Ticks;
                    DebugLogger.LogDebug("ReviewRepository.RequestReview: getAssignedReviewsFromTfsTask :: Start");

                    IServerElementBase[] tfsReviewBases;
                    if (isDefaultTeam)
                    {
                        // The area-path template is filled with the UNDER operator constant and
                        // the project name instead of the caller's values, so any element under
                        // the project matches.
                        var projectName = mPersistenceServer.GetConnectedProjectName(string.Empty);
                        tfsReviewBases = mPersistenceServer.ServerElements.GetByQuery(
                            string.Format(CONST_ASSIGNED_TO_ME_REVIEWS_QUERY_WITH_AREAPATH, referenceField,
                                referenceField, currentUserId, CONST_AREA_PATH_OPERATOR_UNDER, projectName));
                    }
                    else if (!string.IsNullOrEmpty(areaPathOperator) && !string.IsNullOrEmpty(areaPath))
                    {
                        // Marks the results as already scoped by area path, so the per-team check
                        // in the build loop is skipped for them.
                        isAreaPathFilterApplied = true;
                        tfsReviewBases = mPersistenceServer.ServerElements.GetByQuery(
                            string.Format(CONST_ASSIGNED_TO_ME_REVIEWS_QUERY_WITH_AREAPATH, referenceField,
                            referenceField, currentUserId, areaPathOperator, areaPath));
                    }
                    else
                    {
                        // With no usable area path, the query matches only on the reference field
                        // and user id, and team scoping is left to CheckReviewIsOfCurrentTeam
                        // later.
                        tfsReviewBases = mPersistenceServer.ServerElements.GetByQuery(
                            string.Format(CONST_ASSIGNED_TO_ME_REVIEWS_QUERY, referenceField, referenceField, currentUserId));

                        //To check whether Team field is configured for the request workitem or not
                        if (tfsReviewBases.Length > 0)
                        {
                            // Only the first result is inspected; its answer stands for every
                            // element the query returned.
                            var firstReviewElement = (IServerElement)tfsReviewBases[0];
                            isTeamFieldConfiguredForRequest = CheckTeamFieldConfiguredForRequestReview(firstReviewElement);
                        }
                    }

                    // Subtracting ticks gives the elapsed span; wrapping it in a DateTime exposes
                    // Minute and Second, and only those two parts reach the log.
                    tickCounts = DateTime.Now.Ticks - tickCounts;
                    DateTime _Time = new DateTime(tickCounts);
                    DebugLogger.LogInfo("Time taken to create request workitem is: " + _Time.Minute + "mins and " + _Time.Second + "secs.");
                    // The task reports Success whenever the query returns, so a failing query
                    // shows up as an exception at the await rather than as a status.
                    var result = new OperationResult(OperationStatusTypes.Success, tfsReviewBases);

                    DebugLogger.LogDebug("ReviewRepository.RequestReview: getAssignedReviewsFromTfsTask :: End");

                    return result;
                });

                // Started before the metadata task is created, so the two queries overlap.
                getAssignedReviewsFromTfsTask.Start();

                // Produces a dictionary from server element to stored metadata, holding only
                // elements whose id appears both in the stored data and in the server query
                // result.
                var getAssignedReviewsFromMongoTask = new Task<OperationResult>(() =>
                {
                    long tickCounts = DateTime.Now.Ticks;
                    DebugLogger.LogDebug("ReviewRepository.RequestReview: getAssignedReviewsFromMongoTask :: Start");

                    var reviewMetaInfoDict = new Dictionary<IServerElement, ReviewMetaInfo>();
                    //Get all review info from mongodb which assigned to current user
                    var mongoResult = mPersistenceServer.ReviewPersistence.GetAssignedToUserReviews(currentUserId);
                    //Get All the review element which are present in mongodb
                    if (mongoResult != null)
                    {
                        // A null result or a Tag of another type leaves the dictionary empty, and
                        // the merge then relies on the work item query alone.
                        var allReviewInfoFromMongo = mongoResult.Tag as List<ReviewMetaInfo>;
                        if (allReviewInfoFromMongo != null)
                        {
                            var reviewIds = allReviewInfoFromMongo.Select(rmi => rmi.ReviewId).ToArray();
                            IServerElementBase[] reviewBasesFromMongo = null;
                            // Ids are joined for an id-list clause, e.g. reviews 101 and 205 give
                            // "101,205".
                            var ids = string.Join(",", reviewIds);
                            if (isDefaultTeam)
                            {
                                var projectName = mPersistenceServer.GetConnectedProjectName(string.Empty);
                                // Mirrors the three branches of the work item task, so both
                                // sources apply the same default-team, area-path or plain filter.
                                reviewBasesFromMongo = mPersistenceServer.ServerElements.GetByQuery(
                                    string.Format(CONST_ASSIGNED_TO_ME_REVIEWS_QUERY_WITH_AREAPATH_AND_IDS, referenceField,
                                        CONST_AREA_PATH_OPERATOR_UNDER, projectName, ids));
                            }
                            else if (!string.IsNullOrEmpty(areaPathOperator) && !string.IsNullOrEmpty(areaPath))
                            {
                                reviewBasesFromMongo = mPersistenceServer.ServerElements.GetByQuery(
                                    string.Format(CONST_ASSIGNED_TO_ME_REVIEWS_QUERY_WITH_AREAPATH_AND_IDS,
                                    referenceField, areaPathOperator, areaPath, ids));
                            }
                            else
                            {
                                reviewBasesFromMongo = mPersistenceServer.ServerElements.GetByQuery(
                                    string.Format(CONST_ASSIGNED_TO_ME_REVIEWS_QUERY_WITH_IDS, referenceField, ids));
                                //To check whether Team field is configured for the request workitem or not
                                if (reviewBasesFromMongo.Length > 0)
                                {
                                    var firstReviewElement = (IServerElement)reviewBasesFromMongo[0];
                                    // Same first-element check as in the work item task, applied
                                    // to the id-based result.
                                    isTeamFieldConfiguredForRequest = CheckTeamFieldConfiguredForRequestReview(firstReviewElement);
                                }
                            }
                            foreach (IServerElement serverElement in reviewBasesFromMongo)
                            {
                                // Elements are paired back to their metadata by id; an element
                                // without a matching entry is left out of the dictionary.
                                var reviewInfo = allReviewInfoFromMongo.Find(r => r.ReviewId == serverElement.Id);
                                if (reviewInfo != null)
                                {
                                    reviewMetaInfoDict.Add(serverElement, reviewInfo);
                                }
                            }
                        }
                    }

                    tickCounts = DateTime.Now.Ticks - tickCounts;
                    DateTime _Time = new DateTime(tickCounts);
                    DebugLogger.LogInfo("Time taken to get assigned to me reviews from mongo and tfs is: " + _Time.Minute + "mins and " + _Time.Second + "secs.");

                    var result = new OperationResult(OperationStatusTypes.Success, reviewMetaInfoDict);
                    DebugLogger.LogDebug("ReviewRepository.RequestReview: getAssignedReviewsFromMongoTask :: End");
                    return result;
                });

                getAssignedReviewsFromMongoTask.Start();

                // Awaiting the metadata task first does not serialize the work, because both tasks
                // are already running; the method resumes once both have finished.
                var resultFromMongo = await getAssignedReviewsFromMongoTask;
                var resultFromTfs = await getAssignedReviewsFromTfsTask;

                // Collects id, title and metadata of every review that passes the team filter,
                // including ones with incomplete metadata, for the background email-info update.
                var reviewMetaInfoTuple = new List<Tuple<int, string, ReviewMetaInfo>>();

                if (resultFromMongo != null && resultFromMongo.OperationStatus == OperationStatusTypes.Success)
                {
                    var reviewMetaInfoDictFromMongo = resultFromMongo.Tag as Dictionary<IServerElement, ReviewMetaInfo>;
                    // The metadata-paired elements start the merged list, so for ids found by both
                    // queries the element from the metadata side is the one kept.
                    var reviewBasesFromMongo = reviewMetaInfoDictFromMongo.Keys.ToList();
                    if (resultFromTfs.OperationStatus == OperationStatusTypes.Success)
                    {
                        var reviewBasesFromTfs = resultFromTfs.Tag as IServerElementBase[];
                        // This is the same list object as reviewBasesFromMongo, so the Exists
                        // check also sees elements appended earlier in the loop. Example: metadata
                        // ids {5, 7} and work item ids {7, 9} merge to {5, 7, 9}.
                        var mergedReviewBases = reviewBasesFromMongo;
                        if (reviewBasesFromTfs != null)
                        {
                            foreach (IServerElement serverElement in reviewBasesFromTfs)
                            {
                                if (!reviewBasesFromMongo.Exists(i => i.Id == serverElement.Id))
                                {
                                    mergedReviewBases.Add(serverElement);
                                }
                            }
                        }
                       
                        reviewBases = mergedReviewBases.ToArray();
                    }

                    // If the work item task did not report success, reviewBases is still null and
                    // an empty list is returned.
                    if (reviewBases != null)
                    {
                        // Maps each listed review's id to its item count for the responded-all
                        // check at the end.
                        var reviewIdAndItemsCountMapping = new Dictionary<int, int>();
                        foreach (IServerElement reviewElement in reviewBases)
                        {
                            // A null element is logged and skipped without affecting the rest.
                            if (reviewElement == null)
                            {
                                DebugLogger.LogError(CONST_REVIEW_ELEMENT_NULL);
                                continue;
                            }

                            DebugLogger.LogDebug("Review element id: " + reviewElement.Id + " and title is: " + reviewElement.Name);

                            // A review is kept when results are already scoped (default team or
                            // area path filter), when the request type has no team field to check,
                            // or when CheckReviewIsOfCurrentTeam accepts it.
                            if (isDefaultTeam || isAreaPathFilterApplied || (!isTeamFieldConfiguredForRequest || CheckReviewIsOfCurrentTeam(reviewElement)))
                            {
                                var existsInMongo = false;
                                ReviewMetaInfo metaInfo;

                                // Elements from the metadata query are dictionary keys and take
                                // the stored metadata; elements found only by the work item query
                                // get metadata rebuilt from the request work item and are reported
                                // with ExistsInMongo false.
                                if (reviewMetaInfoDictFromMongo.ContainsKey(reviewElement))
                                {
                                    metaInfo = reviewMetaInfoDictFromMongo[reviewElement];
                                    existsInMongo = true;
                                }
                                else
                                {
                                    metaInfo = GetReviewMetaInfoFromRequestWorkItem(reviewElement);
                                }

                                // Recorded before the validity check, so reviews with incomplete
                                // metadata still reach the email-info update.
                                reviewMetaInfoTuple.Add(new Tuple<int, string, ReviewMetaInfo>(reviewElement.Id, reviewElement.Name, metaInfo));

                                // Items and Approvers are dereferenced further down, so metadata
                                // lacking either one is skipped here.
                                if (metaInfo == null || metaInfo.Items == null || metaInfo.Approvers == null)
                                {
                                    DebugLogger.LogDebug("Feedback Request with id: " + reviewElement.Id + " did not have valid meta info");
                                    continue;
                                }

                                //Show only reviews that are not cancelled; without a cancel flag only active ones
                                if (!((metaInfo.IsCancelled == null && reviewElement.State == "Active") || metaInfo.IsCancelled == false))
                                {
                                    // Example: IsCancelled null with a state other than "Active",
                                    // or IsCancelled true, skips the review; IsCancelled false
                                    // keeps it in any state.
                                    continue;
                                }

                                var assignedTo = reviewElement.Properties["System.AssignedTo"].Value as string;

                                // The initiator is found first by comparing the display name with
                                // AssignedTo, then by the initiator id stored in the metadata.
                                bool currentUserIsInitiator = currentUserName == assignedTo;

                                if (!currentUserIsInitiator)
                                {
                                    currentUserIsInitiator = (metaInfo.InitiatorUserInfo.Id == mPersistenceServer.TfsLoggedInUserInfo.Id);
                                }

                                // Auto-close is evaluated only when the rule is on or unset and
                                // the review is not yet closed; a closed review keeps its stored
                                // close status.
                                var currentReviewExpired = false;
                                if (metaInfo.AutoCloseRuleApplied == null || metaInfo.AutoCloseRuleApplied == true)
                                {

                                    if (metaInfo.State != ReviewStates.Closed)
                                    {
                                        bool dueDateExpired = CheckReviewDueDateExpired(metaInfo);

                                        bool reviewCompleted = ReviewCompleted(metaInfo);

                                        // Either an elapsed due date or a completed review closes
                                        // it; only a non-initiator pushes the closed state to the
                                        // server element, and dueDateExpired chooses the comment
                                        // written there.
                                        if (dueDateExpired || reviewCompleted)
                                        {
                                            if (!currentUserIsInitiator)
                                            {
                                                // Update server element state as closed with comments
                                                UpdateReviewElementStateToCloseWithComment(reviewElement, dueDateExpired);
                                            }

                                            currentReviewExpired = true;
                                            ClosedReviewStatus closedReviewStatus = GetClosedReviewStatus(metaInfo);

                                            // The metadata is changed in memory so the response
                                            // below reports the review as closed; AutoClosed is
                                            // true only on completion, so a close caused by the
                                            // due date alone gives false.
                                            metaInfo.State = ReviewStates.Closed;
                                            metaInfo.CloseReviewStatus = closedReviewStatus;
                                            metaInfo.AutoClosed = reviewCompleted;
                                        }
                                    }
                                }

                                var reviewState = metaInfo.State;

                                bool currentReviewExpiredFinal = currentReviewExpired;
                                if (metaInfo.UserBasedStateInfo != null)
                                {
                                    if (reviewState != ReviewStates.Closed)
                                    {
                                        // For reviews still open, the current reviewer's own state
                                        // entry replaces the overall state in the response; a
                                        // closed review reports Closed.
                                        var userBasedState = metaInfo.UserBasedStateInfo.Find(info => info.ReviewerId == currentUserId);
                                        if (userBasedState != null)
                                        {
                                            reviewState = userBasedState.State;
                                        }
                                    }
                                }

                                var auditReportsAttachedStatus = GetAuditReportsAttachedStatus(metaInfo, reviewElement);

                                // CreatedDate is sent in UTC and invariant culture, so the text
                                // does not depend on the server locale; AutoCloseRuleApplied
                                // treats a missing value as true, matching the auto-close check
                                // above.
                                lstReviews.Add(new ReviewRequestInfo
                                {
                                    ReviewId = reviewElement.Id,
                                    ReviewTitle = reviewElement.Name,
                                    Description = reviewElement.Description,
                                    TeamId = metaInfo.TeamId,
                                    TeamName = metaInfo.TeamName,
                                    CreatedBy = reviewElement.CreatedBy,
                                    CreatedDate = reviewElement.CreatedDate.ToUniversalTime().ToString(CultureInfo.InvariantCulture),
                                    CurrentUserIsApprover = metaInfo.Approvers.Exists(user => user.Id == currentUserId),
                                    ReAuthenticationRequired = metaInfo.ReAuthRequired,
                                    ApproveAsPackage = metaInfo.ApproveAsPackage,
                                    AutoCloseRuleApplied = metaInfo.AutoCloseRuleApplied == null || (bool)metaInfo.AutoCloseRuleApplied,
                                    PostState = metaInfo.PostState,
                                    ChangeState = metaInfo.StateUpdationTime,
                                    DueDate = metaInfo.DueDate,
                                    ReviewState = reviewState,
                                    ItemsStateUpdationResults = metaInfo.ItemsStateUpdationResults,
                                    CurrentUserIsInitiator = currentUserIsInitiator,
                                    ReviewAssignedToMe = true,
                                    RelServerPath = metaInfo.RelServerPath,
                                    LinkComponentData = metaInfo.LinkComponentData,
                                    AuditReportsAttachedStatus = auditReportsAttachedStatus,
                                    CloseReviewStatus = metaInfo.CloseReviewStatus,
                                    AreaPath = metaInfo.AreaPath,
                                    Stakeholders = metaInfo.StakeHolders,
                                    Approvers = metaInfo.Approvers,
                                    AutoClosed = metaInfo.AutoClosed,
                                    Expired = currentReviewExpiredFinal,
                                    ExistsInMongo = existsInMongo,
                                    WorkItemHistoryInProcess = metaInfo.WorkItemHistoryInProcess,
                                    Tag = metaInfo.Tag,
                                    InitiatorEmailId = metaInfo.InitiatorEmailId,
                                    InitiatorUserInfo = metaInfo.InitiatorUserInfo,
                                    LastModifiedDate = metaInfo.LastModifiedDate.ToString(CultureInfo.InvariantCulture),
                                    LastModifiedBy = metaInfo.LastModifiedBy,
                                    CreatedOn = metaInfo.CreatedOn,
                                });

                                // Only reviews that reached the response list get an entry, keyed
                                // by the metadata's review id.
                                reviewIdAndItemsCountMapping.Add(metaInfo.ReviewId, metaInfo.Items.Count);
                            }
                            else
                            {
                                DebugLogger.LogDebug("Review element id: " + reviewElement.Id + " is not of current team or project.");
                            }
                        }

                        // Marks the reviews in which the current user responded to all items
                        GetCurrentUserAllItemsRespondedReviews(reviewIdAndItemsCountMapping, lstReviews);

                        // Started without being awaited, so the response does not wait for the
                        // update, and an exception thrown there does not reach the catch below.
                        Task.Run(() => { UpdateAutoEmailInfoInRedis(reviewMetaInfoTuple); });
                        DebugLogger.LogDebug("Assigned to me Reviews count: " + lstReviews.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // Any failure, including one rethrown from either task at its await, is logged and
                // returned to the client as an HTTP 500 fault carrying the exception message.
                var exceptionDetails = new ExceptionDetails { Status = 35, Details = ex.Message };
                DebugLogger.LogDebug("ReviewRepository.GetMeReviewRequests::End");
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }

            DebugLogger.LogDebug("ReviewRepository.GetMeReviewRequests::End");

            return lstReviews;
        }

        #endregion APIs

        /// <summary>
        /// Gets the review meta info.
        /// </summary>
        /// <param name="reviewIdAndItemsCountMapping">The review identifier and items count mapping.</param>
        /// <param name="lstReviews">The list reviews.</param>
        /// <exception cref="System.ArgumentNullException">Occurs when reviewIdAndItemsCountMapping is null</exception>
        public void GetCurrentUserAllItemsRespondedReviews(Dictionary<int, int> reviewIdAndItemsCountMapping, List<ReviewRequestInfo> lstReviews)
        {
            DebugLogger.LogStart("ReviewRepository", "GetCurrentUserAllItemsRespondedReviews");
            // The ids are those of reviews that passed every filter in the caller.
            var reviewIds = reviewIdAndItemsCountMapping.Keys.ToList();
            // The persistence result maps review id to a count for the current user, compared
            // below with the review's item count.
            Dictionary<int, int> reviewMaxResponseRequiredMapping =
                mPersistenceServer.ReviewPersistence.GetCurrentUserAllItemsRespondedReviews(reviewIds, mPersistenceServer.TfsLoggedInUserInfo.Id);
            foreach (var item in reviewIdAndItemsCountMapping)
            {
                // Example: review 12 with 4 items is flagged when the result maps 12 to 4, but not
                // when it maps 12 to 3 or has no entry for 12.
                if (reviewMaxResponseRequiredMapping.ContainsKey(item.Key) && reviewMaxResponseRequiredMapping[item.Key] == item.Value)
                {
                    // Each key came from a review the caller added to lstReviews, so the first
                    // entry with that id is the one whose flag is set.
                    lstReviews.FirstOrDefault(r => r.ReviewId == item.Key).CurrentUserRespondedAll = true;
                }
            }
            DebugLogger.LogEnd("ReviewRepository", "GetCurrentUserAllItemsRespondedReviews");
        }
    }
}
