/*
 * Migrates one legacy review work item, together with its response work items, into the review
 * metadata store. AddLegacyReviewToMongo reads the review's metadata from the request item and
 * skips cancelled or inactive reviews. For the rest it resolves the initiator, participants and
 * discussion authors to user records, with placeholders where no user is found. It then calls
 * AddAllLegacyResponsesInMongo, which fetches the response work items through
 * GetAllLegacyResponseWorkItemsOfReview, enriches each response with discussions and links via
 * AddLegacyResponseLinks, and bulk-inserts them under new ids. The review is saved with
 * collection, project and team details only after that response step reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;

namespace torneTo.BAL
{
    /*
     * Review Repository class to implement all services or methods call related to Reivew. 
     * e.g. all persistence layer queries.
     * This layer will not know any details of presentation layer. 
     * Inputs from presentation layer will be extracted here and then all the processing done will be here.
     */
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        #region Legacy Review Migration
        /// <summary>
        /// Returns SucessfullyMigratedReview when the review is saved or deliberately skipped, and
        /// MigratedReviewAlreadyExists otherwise, including when any step throws. A null request
        /// element also returns MigratedReviewAlreadyExists without doing any work.
        /// </summary>
        public WAStatusCode AddLegacyReviewToMongo(IServerElement requestSeverElement)
        {
            DebugLogger.LogStart("ReviewRepository", "AddLegacyReviewToMongo");
            // This initial value is what the method returns after a caught exception, a failed
            // response migration or a failed save, since only the success and skip paths overwrite
            // it.
            var statusCode = WAStatusCode.MigratedReviewAlreadyExists;
            try
            {
                if (requestSeverElement != null)
                {
                    var reviewMetaInfo = GetReviewMetaInfoFromRequestWorkItem(requestSeverElement);
                    // A review is migrated when IsCancelled is explicitly false, or when it is
                    // unset and the work item state is exactly "Active". For example IsCancelled
                    // null with state "Closed" falls through to the skip branch below.
                    if (reviewMetaInfo != null
                        && ((reviewMetaInfo.IsCancelled == null && requestSeverElement.State == "Active")
                        || reviewMetaInfo.IsCancelled == false))
                    {
                        // This participant list is the fallback source for every later lookup by
                        // id or display name, for approvers, stakeholders, discussion authors and
                        // responders.
                        var approversAndStakeHolders = GetApproversAndStakeholderUsers(reviewMetaInfo);

                        // The legacy work item id becomes the review id, which later names the
                        // response set in the bulk insert and is the id the response links are
                        // compared against.
                        reviewMetaInfo.ReviewId = requestSeverElement.Id;
                        reviewMetaInfo.IsLegacyReview = true;

                        string createdByDisplayName = requestSeverElement.CreatedBy;
                        // The display name is resolved against the server first; the participant
                        // list is consulted only when the server returns null.
                        TfsUserInfo initiatorUserInfo = mPersistenceServer.GetTfsUserByDisplayName(createdByDisplayName);

                        if (initiatorUserInfo == null)
                        {
                            initiatorUserInfo = GetUserByDisplayNameFromReviewParticipantsList(createdByDisplayName, approversAndStakeHolders);
                        }

                        if (initiatorUserInfo != null)
                        {
                            reviewMetaInfo.InitiatorUserInfo = initiatorUserInfo;
                            initiatorUserInfo = null;
                        }
                        else
                        {
                            // When neither source knows the user, a placeholder marks every
                            // identity field as unavailable but keeps the original display name
                            // and a fresh random GUID as its id, so two unresolved users never
                            // share an id.
                            reviewMetaInfo.InitiatorUserInfo = new TfsUserInfo()
                            {
                                AccountName = CONST_USER_NOT_AVAILABLE,
                                DomainName = CONST_USER_NOT_AVAILABLE,
                                EmailAddress = CONST_USER_NOT_AVAILABLE,
                                Id = Convert.ToString(Guid.NewGuid()),
                                DisplayName = createdByDisplayName
                            };
                        }

                        #region Legacy Review - Migration Log
                        // Approvers are matched to participant records by Id, and only AccountName
                        // and DomainName are copied over; an approver with no matching record is
                        // left unchanged.
                        if (reviewMetaInfo.Approvers != null && reviewMetaInfo.Approvers.Count > 0)
                        {
                            DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Approvers Count: {reviewMetaInfo.Approvers.Count.ToString()} **{{Review_Migration_Log}}** ");

                            for (int i = 0; i < reviewMetaInfo.Approvers.Count; i++)
                            {
                                var approveruserId = approversAndStakeHolders.FirstOrDefault(a => a.Id == reviewMetaInfo.Approvers[i].Id);
                                if (approveruserId != null)
                                {

                                    reviewMetaInfo.Approvers[i].AccountName = approveruserId.AccountName;
                                    reviewMetaInfo.Approvers[i].DomainName = approveruserId.DomainName;
                                }

                            }

                        }

                        // Stakeholders get the same Id-based enrichment as approvers, copying only
                        // AccountName and DomainName from the participant record.
                        if (reviewMetaInfo.StakeHolders != null && reviewMetaInfo.StakeHolders.Count > 0)
                        {
                            DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Reviewers Count: {reviewMetaInfo.StakeHolders.Count.ToString()} **{{Review_Migration_Log}}** ");

                            for (int i = 0; i < reviewMetaInfo.StakeHolders.Count; i++)
                            {
                                var stakeholderid = approversAndStakeHolders.FirstOrDefault(a => a.Id == reviewMetaInfo.StakeHolders[i].Id);
                                if (stakeholderid != null)
                                {

                                    reviewMetaInfo.StakeHolders[i].AccountName = stakeholderid.AccountName;
                                    reviewMetaInfo.StakeHolders[i].DomainName = stakeholderid.DomainName;
                                }
                            }
                        }
                        #endregion

                        #region Getting active discussions and mapping user details to each discussion
                        DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Getting discussions started for reviewid: {reviewMetaInfo.ReviewId} **{{Review_Migration_Log}}** ");
                        DiscussionRepository discussionRepository = new DiscussionRepository(mPersistenceServer);
                        // Discussions are fetched by the review's work item id as a string; on a
                        // failed or null result the review keeps whatever Discussions it already
                        // had.
                        var operationResult = discussionRepository.GetDiscussions(requestSeverElement.Id.ToString(), true);
                        DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Getting discussions completed for reviewid: {reviewMetaInfo.ReviewId} **{{Review_Migration_Log}}** ");
                        if (operationResult != null && operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            var discussions = operationResult.Tag as DiscussionModelCollection;
                            if (discussions != null)
                            {
                                DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** DiscussionCollection count is: {discussions.Count} **{{Review_Migration_Log}}** ");
                                foreach (DiscussionModel discussionModel in discussions)
                                {
                                    // Null entries in the collection are skipped but stay in it,
                                    // because the whole collection is assigned to the review
                                    // afterwards.
                                    if (discussionModel == null)
                                    {
                                        DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Discussion object in discussioncollection is null:  **{{Review_Migration_Log}}** ");
                                        continue;
                                    }
                                    
                                    DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Getting tfsuserinfo by displayname: {discussionModel.Name} for discussion is started **{{Review_Migration_Log}}** ");
                                    // Each discussion author goes through the same three-step
                                    // resolution as the initiator: server lookup, then participant
                                    // list by display name, then a placeholder.
                                    TfsUserInfo userInfo = mPersistenceServer.GetTfsUserByDisplayName(discussionModel.Name);

                                    if (userInfo == null)
                                    {
                                        userInfo = GetUserByDisplayNameFromReviewParticipantsList(discussionModel.Name, approversAndStakeHolders);
                                    }

                                    if (userInfo != null)
                                    {
                                        discussionModel.AccountName = userInfo.AccountName;
                                        discussionModel.UserDetails = userInfo;
                                    }
                                    else
                                    {
                                        discussionModel.AccountName = CONST_USER_NOT_AVAILABLE;
                                        discussionModel.UserDetails = new TfsUserInfo()
                                        {
                                            AccountName = CONST_USER_NOT_AVAILABLE,
                                            DomainName = CONST_USER_NOT_AVAILABLE,
                                            EmailAddress = CONST_USER_NOT_AVAILABLE,
                                            Id = Convert.ToString(Guid.NewGuid()),
                                            DisplayName = discussionModel.Name
                                        };
                                    }
                                    DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Getting tfsuserinfo by displayname: {discussionModel.Name} for discussion is completed **{{Review_Migration_Log}}** ");
                                }
                                // The collection is assigned only after every entry has been
                                // enriched, so the saved review carries the resolved user details.
                                reviewMetaInfo.Discussions = discussions;
                            }
                        }
                        else
                        {
                            DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Getting discussions failed for reviewid: {reviewMetaInfo.ReviewId} **{{Review_Migration_Log}}** ");
                        }
                        #endregion
                       
                        reviewMetaInfo.Purpose = requestSeverElement.Description;
                        reviewMetaInfo.StartDate = requestSeverElement.CreatedDate;

                        // Responses are migrated before the review is saved; if this step reports
                        // anything but success the review itself is not saved.
                        var response = AddAllLegacyResponsesInMongo(reviewMetaInfo, approversAndStakeHolders);
                        if (response.OperationStatus == OperationStatusTypes.Success)
                        {
                            // The collection, project and team values come from server settings; a
                            // missing key or a value that Guid.Parse cannot read throws, and the
                            // outer catch then returns the initial status.
                            string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                            string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                            string projectId = mPersistenceServer.ConnectedProjectId(null);
                            string projectName = mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
                            // A missing team setting becomes an empty string here, and TryParse
                            // leaves teamGuid as Guid.Empty for any text that is not a GUID, so
                            // both cases select the default team below.
                            string teamGuidString = (mPersistenceServer.ServerSettings.Settings["connectedteamfolder"] ?? string.Empty).ToString();
                            Guid teamGuid = Guid.Empty;
                            string teamName = string.Empty;
                            Guid.TryParse(teamGuidString, out teamGuid);
                            TfsTeamCollection teams = mPersistenceServer.GetTeamCollection(Guid.Parse(collectionId), projectId, projectName);
                            TfsTeam team = new TfsTeam();
                            // With no configured team the project's default team is used;
                            // otherwise the team whose TeamId equals the configured GUID. Find
                            // returns null when nothing matches, and reading its TeamId then
                            // throws into the outer catch.
                            if (teamGuid == Guid.Empty || teamGuidString == "")
                            {
                                team = teams.Find(t => t.IsDefaultTeam);
                            }
                            else
                            {
                                team = teams.Find(t => t.TeamId == teamGuid);
                            }
                            // The GUID and name stored on the review are taken from the found
                            // team, not from the setting text.
                            teamGuid = team.TeamId;
                            teamName = team.Name;

                            reviewMetaInfo.CollectionId = Guid.Parse(collectionId);
                            reviewMetaInfo.CollectionName = collectionName;
                            reviewMetaInfo.ProjectId = Guid.Parse(projectId);
                            reviewMetaInfo.ProjectName = projectName;
                            reviewMetaInfo.TeamId = teamGuid;
                            reviewMetaInfo.TeamName = teamName;
                            reviewMetaInfo.LastModifiedDate = DateTime.UtcNow;
                            reviewMetaInfo.LastModifiedBy = mPersistenceServer.TfsLoggedInUserInfo;

                            // A completed review whose EndDate still equals the maximum UTC date
                            // has no real end date, so the helper is given the current revision
                            // and the one before it, for example revision 7 gives 7 and 6.
                            if (reviewMetaInfo.State == ReviewStates.Completed
                                && reviewMetaInfo.EndDate == DateTime.MaxValue.ToUniversalTime())
                            {
                                DebugLogger.LogStart("ReviewRepository", "SetMissingEndOnDateInReviewMetaInfo");

                                int toRevision = requestSeverElement.Revision;
                                int fromRevision = toRevision - 1;
                                SetMissingEndOnDateInReviewMetaInfo(requestSeverElement, reviewMetaInfo, toRevision, fromRevision);

                                DebugLogger.LogEnd("ReviewRepository", "SetMissingEndOnDateInReviewMetaInfo");
                            }

                            // Saving is the last step; only a successful save turns the status
                            // into SucessfullyMigratedReview.
                            var saveResult = mPersistenceServer.ReviewPersistence.SaveReviewMetaInfo(reviewMetaInfo, false);
                            if (saveResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                statusCode = WAStatusCode.SucessfullyMigratedReview;
                                DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Review has migrated successfully. **{{Review_Migration_Log}}** ");
                            }
                        }
                        else
                        {
                            DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Responses for Review not migrated successfully. **{{Review_Migration_Log}}** ");
                        }
                    }
                    else
                    {
                        if (reviewMetaInfo == null)
                        {
                            DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** ReviewMetaInfo is Null in Request WorkItem **{{Review_Migration_Log}}** ");

                        }
                        else if (reviewMetaInfo.IsCancelled == true)
                        {
                            DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Review is cancelled. Review Id: {requestSeverElement.Id} **{{Review_Migration_Log}}** ");
                        }
                        // Reviews without metadata, cancelled reviews and inactive unset-cancel
                        // reviews are all reported as successfully migrated, so a caller treats
                        // them as done rather than retrying.
                        statusCode = WAStatusCode.SucessfullyMigratedReview;
                    }
                }
            }
            catch (System.Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("ReviewRepository", "AddLegacyReviewToMongo");
            return statusCode;
        }

        /// <summary>
        /// Returns the first non-null participant whose DisplayName equals the given name exactly,
        /// or null when the list is null or no participant matches. On a match it returns at once,
        /// so the end log entry is written only on the no-match path.
        /// </summary>
        private TfsUserInfo GetUserByDisplayNameFromReviewParticipantsList(string displayName, List<TfsUserInfo> reviewParticipants)
        {
            DebugLogger.LogStart("ReviewRepository", "GetUserByDisplayNameFromReviewParticipantsList");

            if (reviewParticipants != null)
            {
                foreach (var reviewParticipant in reviewParticipants)
                {
                    if (reviewParticipant != null && reviewParticipant.DisplayName == displayName)
                    {
                        return reviewParticipant;
                    }
                }
            }

            DebugLogger.LogEnd("ReviewRepository", "GetUserByDisplayNameFromReviewParticipantsList");
            return null;
        }


        /// <summary>
        /// Returns Success when there are no response work items or when every found response was
        /// inserted, and Failed when an exception occurs, including the one thrown for a failed
        /// bulk insert. Responses are moved out of the review items into a separate bulk-inserted
        /// list.
        /// </summary>
        private OperationResult AddAllLegacyResponsesInMongo(ReviewMetaInfo reviewMetaInfo, List<TfsUserInfo> approversAndStakeHolders)
        {
            DebugLogger.LogStart("ReviewRespository", "AddAllLegacyResponsesInMongo");

            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                int reviewId = reviewMetaInfo.ReviewId;
                var allResponseMetaInfos = new List<ReviewResponseMetaInfo>();
                // A non-null result is only produced when reviewMetaInfo.Items is non-null, which
                // is why Items can be enumerated below without its own check.
                var childWorkItems = GetAllLegacyResponseWorkItemsOfReview(reviewMetaInfo);

                int childCount = childWorkItems == null ? 0 : childWorkItems.Count;
                DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Total responses found in review: {reviewMetaInfo.ReviewId.ToString()} are: {childCount.ToString()} **{{Review_Migration_Log}}** ");

                if (childWorkItems != null && childWorkItems.Count > 0)
                {
                    foreach (var reviewItemInfo in reviewMetaInfo.Items)
                    {
                        if (reviewItemInfo.ResponseMetaInfos != null && reviewItemInfo.ResponseMetaInfos.Count > 0)
                        {
                            foreach (var reviewResponseMetaInfo in reviewItemInfo.ResponseMetaInfos)
                            {
                                DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Starting Migration of reviewResponseMetaInfo, Response Id: {reviewResponseMetaInfo.ResponseId.ToString()} **{{Review_Migration_Log}}** ");

                                // A response is migrated only if its legacy id matches a fetched
                                // work item; responses without one are skipped and are still
                                // removed by the Clear below.
                                var responseWorkItem = childWorkItems.FirstOrDefault(e => e.Id == reviewResponseMetaInfo.ResponseId);

                                if (responseWorkItem != null)
                                {
                                    // Each response records the item it reviews and its review id,
                                    // which AddLegacyResponseLinks uses to leave out links back to
                                    // those two work items.
                                    reviewResponseMetaInfo.ReviewingWorkItemId = reviewItemInfo.ItemId;
                                    reviewResponseMetaInfo.ReviewId = reviewId;
                                    // The responder is looked up by id among the participants and
                                    // copied into a new record with five fields; with no match
                                    // ResponderInfo keeps its existing value.
                                    var approverUser = approversAndStakeHolders.FirstOrDefault(r => r.Id == reviewResponseMetaInfo.ResponderId);
                                    if (approverUser != null)
                                    {
                                        reviewResponseMetaInfo.ResponderInfo = new TfsUserInfo()
                                        {
                                            EmailAddress = approverUser.EmailAddress,
                                            AccountName = approverUser.AccountName,
                                            DisplayName = approverUser.DisplayName,
                                            DomainName = approverUser.DomainName,
                                            Id = approverUser.Id
                                        };
                                    }

                                    // The legacy id must be kept here before ResponseId is
                                    // overwritten with a newly allocated id further down.
                                    reviewResponseMetaInfo.LegacyResponseWorkItemId = reviewResponseMetaInfo.ResponseId;
                                    reviewResponseMetaInfo.Description = responseWorkItem.Description;
                                    reviewResponseMetaInfo.Title = responseWorkItem.Title;
                                    reviewResponseMetaInfo.AreaPath = responseWorkItem.AreaPath;
                                    // This assumes the System.AssignedTo field exists. A null
                                    // value leaves AssignedTo null.
                                    reviewResponseMetaInfo.AssignedTo = responseWorkItem.Properties["System.AssignedTo"].Value?.ToString();
                                    // CreatedBy is stored as its ToString form.
                                    reviewResponseMetaInfo.CreatedBy = responseWorkItem.CreatedBy.ToString();

                                    // Parsing ReviewResponseData JSON from SystemInfo field
                                    if (responseWorkItem.Properties[CONST_SYSTEM_INFO_FIELD] != null
                                        && responseWorkItem.Properties[CONST_SYSTEM_INFO_FIELD].Value != null)
                                    {
                                        // The system info field holds JSON response data; the
                                        // custom state step below runs only when that JSON is
                                        // non-empty and carries a non-empty ResponseCustomState.
                                        string jsonString = responseWorkItem.Properties[CONST_SYSTEM_INFO_FIELD].Value.ToString();

                                        if (!String.IsNullOrEmpty(jsonString))
                                        {
                                            var reviewResponseData = GetResponseDataFromJson(jsonString);
                                            reviewResponseMetaInfo.ReviewResponseData = reviewResponseData;

                                            if (!string.IsNullOrEmpty(reviewResponseData.ResponseCustomState))
                                            {
                                                // A fresh custom state info object replaces any
                                                // existing one on the parsed response data, seeded
                                                // with just the state name before the
                                                // revision-history helper is called.
                                                ResponseCustomStateInfo customStateInfo = new ResponseCustomStateInfo();
                                                customStateInfo.ResponseCustomState = reviewResponseData.ResponseCustomState;
                                                reviewResponseMetaInfo.ReviewResponseData.ResponseCustomStateInfos = customStateInfo;

                                                DebugLogger.LogStart("ReviewRepository", "CheckMissingCustomStateInfoRecursivelyAndSetInResponse");

                                                // The helper receives the response work item's
                                                // current revision and the one before it, for
                                                // example revision 5 gives 5 and 4.
                                                int toRevision = responseWorkItem.Revision;
                                                int fromRevision = toRevision - 1;
                                                CheckMissingCustomStateInfoRecursivelyAndSetInResponse(reviewResponseMetaInfo, toRevision, fromRevision, approversAndStakeHolders);

                                                DebugLogger.LogEnd("ReviewRepository", "CheckMissingCustomStateInfoRecursivelyAndSetInResponse");

                                            }
                                        }
                                    }

                                    if (responseWorkItem.Properties.Contains("System.AreaPath"))
                                    {
                                        reviewResponseMetaInfo.AreaPath = responseWorkItem.AreaPath;
                                    }

                                    #region Getting active discussions and mapping user details to each discussion
                                    DiscussionRepository discussionRepository = new DiscussionRepository(mPersistenceServer);
                                    // Discussions are fetched per response work item id and
                                    // resolved to users exactly as for the review, falling back to
                                    // the participant list and then to a placeholder.
                                    var discussionsResult = discussionRepository.GetDiscussions(responseWorkItem.Id.ToString(), true);
                                    if (discussionsResult != null && discussionsResult.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        var discussions = discussionsResult.Tag as DiscussionModelCollection;
                                        if (discussions != null)
                                        {
                                            foreach (DiscussionModel discussionModel in discussions)
                                            {
                                                if (discussionModel == null)
                                                {
                                                    continue;
                                                }
                                                TfsUserInfo userInfo = mPersistenceServer.GetTfsUserByDisplayName(discussionModel.Name);
                                                // If user info not found from DisplayName, find it corresponding DisplayName in list of ReviewParticipants.
                                                if (userInfo == null)
                                                {
                                                    userInfo = GetUserByDisplayNameFromReviewParticipantsList(discussionModel.Name, approversAndStakeHolders);
                                                }

                                                if (userInfo != null)
                                                {
                                                    discussionModel.AccountName = userInfo.AccountName;
                                                    discussionModel.UserDetails = userInfo;

                                                }
                                                else
                                                {
                                                    discussionModel.AccountName = CONST_USER_NOT_AVAILABLE;
                                                    discussionModel.UserDetails = new TfsUserInfo()
                                                    {
                                                        AccountName = CONST_USER_NOT_AVAILABLE,
                                                        DomainName = CONST_USER_NOT_AVAILABLE,
                                                        EmailAddress = CONST_USER_NOT_AVAILABLE,
                                                        Id = Convert.ToString(Guid.NewGuid()),
                                                        DisplayName = discussionModel.Name
                                                    };
                                                }
                                            }
                                            reviewResponseMetaInfo.Discussions = discussions;
                                        }
                                    }
                                    #endregion

                                    // This sets the response's link collection; its returned
                                    // status does not affect whether the response is kept.
                                    var reviewResponseLinkInfoResult = AddLegacyResponseLinks(responseWorkItem, reviewResponseMetaInfo);

                                    // The response gets a newly allocated id from the persistence
                                    // layer, replacing the legacy work item id, which survives in
                                    // LegacyResponseWorkItemId.
                                    var responseId = mPersistenceServer.ReviewPersistence.GetNewResponseId();
                                    reviewResponseMetaInfo.ResponseId = responseId;
                                    allResponseMetaInfos.Add(reviewResponseMetaInfo);
                                    DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Migration of reviewResponseMetaInfo completed, Response Id: {reviewResponseMetaInfo.ResponseId.ToString()} **{{Review_Migration_Log}}** ");
                                }
                            }
                            // Clearing happens after the loop ends, since changing the list while
                            // enumerating it would throw. The responses now live only in
                            // allResponseMetaInfos, so the saved review no longer embeds them.
                            reviewItemInfo.ResponseMetaInfos.Clear();
                        }
                        else
                        {
                            DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** No response exist in reviewItemInfo. Itemid: {reviewItemInfo.ItemId.ToString()} **{{Review_Migration_Log}}** ");
                        }
                    }

                    DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Total responses count created for Review: {reviewMetaInfo.ReviewId.ToString()} is {allResponseMetaInfos.Count.ToString()} **{{Review_Migration_Log}}** ");
                    // When no response matched a fetched work item nothing is inserted, yet the
                    // result is still Success.
                    if (allResponseMetaInfos.Count > 0)
                    {
                        DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Adding responses in bulk in Mongo. **{{Review_Migration_Log}}** ");
                        // A failed bulk insert is raised as an exception, so the response
                        // migration is reported as failed.
                        var result = mPersistenceServer.ReviewPersistence.AddResponseMetaInfosInBulk(reviewMetaInfo.ReviewId, allResponseMetaInfos);
                        if (result.OperationStatus != OperationStatusTypes.Success)
                        {
                            // The catch below turns this into a Failed result, so the caller does
                            // not save the review.
                            throw new InvalidOperationException("Adding responses in bulk failed.");
                        }
                    }
                    DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** Successfully added found responses in mongo. **{{Review_Migration_Log}}** ");
                    operationResult = new OperationResult(OperationStatusTypes.Success);
                }
                else
                {
                    // With no response work items the review items keep their response lists
                    // untouched, since Clear runs only on the branch above.
                    operationResult = new OperationResult(OperationStatusTypes.Success);
                    DebugLogger.LogInfo($@" **{{Review_Migration_Log}}** No response server elements found in Review: {reviewMetaInfo.ReviewId.ToString()} **{{Review_Migration_Log}}** ");

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("ReviewRespository", "AddAllLegacyResponsesInMongo");
            return operationResult;

        }
        
        /// <summary>
        /// Returns the response work items referenced by every review item, or null when the
        /// review, its Items or the fetched result is null. Null review items and items without
        /// response lists add no ids.
        /// </summary>
        private List<IServerElement> GetAllLegacyResponseWorkItemsOfReview(ReviewMetaInfo reviewMetaInfo)
        {
            DebugLogger.LogStart("ReviewRepository", "GetAllLegacyResponseWorkItemsOfReview");
            List<IServerElement> childWorkItems = null;
            List<int> childIds = new List<Int32>();
            if (reviewMetaInfo != null && reviewMetaInfo.Items != null)
            {                
                for (int j = 0; j < reviewMetaInfo.Items.Count; j++)
                {
                    ReviewItemInfo reviewItem = reviewMetaInfo.Items[j];

                    if (reviewItem != null && reviewItem.ResponseMetaInfos != null)
                    {
                        for (int i = 0; i < reviewItem.ResponseMetaInfos.Count; i++)
                        {
                            var responseMetaInfo = reviewItem.ResponseMetaInfos[i];
                            // Ids are collected across all items in order, so the same response id
                            // listed under two items is requested twice.
                            childIds.Add(responseMetaInfo.ResponseId);
                        }
                    }
                }
                // Getting worktimes from chunks due to size limit to get in one go
                var childRevisions = BalCommonUtility.GetWorktItemsInChunks(childIds, mPersistenceServer, true, false, true);

                if (childRevisions != null)
                {
                    // Only non-null results that are IServerElement instances are kept; anything
                    // else returned by the chunked fetch is dropped.
                    childWorkItems = childRevisions.Where(response => response != null && response is IServerElement).Select(response => response as IServerElement).ToList();
                }
            }
            DebugLogger.LogEnd("ReviewRepository", "GetAllLegacyResponseWorkItemsOfReview");

            return childWorkItems;
        }

        /// <summary>
        /// Builds a fresh link collection for the response from the work item's links and assigns
        /// it even when empty. Returns Success after assigning, and Failed when the element is null
        /// or an exception occurs.
        /// </summary>
        private OperationResult AddLegacyResponseLinks(IServerElement responseServerElement, ReviewResponseMetaInfo responseMetaInfo)
        {
            DebugLogger.LogStart("ReviewRepository", "AddLegacyResponseLinks");
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (responseServerElement != null)
                {
                    ReviewLinkMetaInfoCollection allReviewLinkMetaInfos = new ReviewLinkMetaInfoCollection();
                    var responseLinks = responseServerElement.GetAllLinks(false, false);

                    if (responseLinks != null)
                    {
                        foreach (ILinkInfo linkedWorkItemServerElement in responseLinks)
                        {
                            // Links without linked work item details are ignored.
                            if (linkedWorkItemServerElement.LinkedWorkItemInfo != null)
                            {
                                int linkedWorkitemId = linkedWorkItemServerElement.LinkedWorkItemInfo.WorkItemId;

                                // Links pointing at the review itself or at the item under review
                                // are left out, so only links to other work items are kept.
                                if (responseMetaInfo.ReviewId != linkedWorkitemId
                                    && responseMetaInfo.ReviewingWorkItemId != linkedWorkitemId)
                                {
                                    ReviewLinkedWorkItemInfo linkedWorkItemInfo = new ReviewLinkedWorkItemInfo()
                                    {
                                        WorkItemId = linkedWorkitemId,
                                        WorkItemTitle = linkedWorkItemServerElement.LinkedWorkItemInfo.WorkItemTitle,
                                        WorkItemType = linkedWorkItemServerElement.LinkedWorkItemInfo.WorkItemType,
                                        State = linkedWorkItemServerElement.LinkedWorkItemInfo.State,
                                        RevisedDate = linkedWorkItemServerElement.LinkedWorkItemInfo.RevisedDate,
                                        RevisionNumber = linkedWorkItemServerElement.LinkedWorkItemInfo.RevisionNumber,
                                        Iteration = linkedWorkItemServerElement.LinkedWorkItemInfo.Iteration,
                                        AreaPath = linkedWorkItemServerElement.LinkedWorkItemInfo.AreaPath,
                                        Attachements = linkedWorkItemServerElement.LinkedWorkItemInfo.Attachments,
                                        Tags = linkedWorkItemServerElement.LinkedWorkItemInfo.Tags,
                                        Estimation = linkedWorkItemServerElement.LinkedWorkItemInfo.Estimation,
                                    };

                                    // Only links to positive work item ids are stored; the rest
                                    // are dropped without logging.
                                    if (linkedWorkItemInfo.WorkItemId > 0)
                                    {
                                        ReviewLinkMetaInfo linkMetaInfo = new ReviewLinkMetaInfo()
                                        {
                                            LinkType = linkedWorkItemServerElement.LinkType,
                                            LinkedWorkItemInfo = linkedWorkItemInfo,
                                        };
                                        allReviewLinkMetaInfos.Add(linkMetaInfo);
                                    }
                                }
                            }
                        }
                    }

                    responseMetaInfo.ReviewLinkMetaInfoCollection = allReviewLinkMetaInfos;
                    operationResult = new OperationResult(OperationStatusTypes.Success);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewRepository", "AddLegacyResponseLinks");
            return operationResult;
        }
        #endregion

    } // class        
}
