/*
 * Rebuilds the review meta info stored on existing feedback request elements, checks whether the
 * logged-in user holds a review feature permission, and moves a review to a new state.
 * UpdateOldReviews loads each request, follows its links to the reviewed items (at their linked
 * revisions) and to the response elements, sorts each response's assignee into approvers or
 * stakeholders, writes the serialized meta info back into a field of the request, and saves all
 * rebuilt requests in one batch. ChangeReviewState runs under a Redis lock on the fixed key
 * "Review-Lock-Key", which is shared by every review. It reads the meta info from Mongo and
 * applies a Closed or Completed transition. It saves the server element first and the meta info
 * second, and queues the emails and the Redis auto-email update only when both saves succeed. The
 * lockReleased flag and the finally block together release the lock once on every exit path.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.TFS;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using MongoDB.Bson;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Update old reviews
        /// </summary>
        /// <param name="ids">list of ids</param>
        /// <returns>list of updated review that was sucessfull or failed</returns>
        public List<ReviewRequestUpdatedInfo> UpdateOldReviews(List<int> ids)
        {
            DebugLogger.LogDebug("ReviewRepository.UpdateOldReviews::Start");
            // Every request whose meta info is rebuilt is collected here and written by a single
            // BatchSave after the loop, so an exception anywhere in the loop means none of the
            // requests is saved.
            List<IServerElement> serverElementsTobeUpdated = new List<IServerElement>();

            // Filled only from the batch save results, so a request that was skipped has no entry
            // and the list can be shorter than ids.
            List<ReviewRequestUpdatedInfo> updatedInfo = new List<ReviewRequestUpdatedInfo>();
            try
            {
                int[] arrids = ids.ToArray();
                //We need to collect assignedto of each response 

                Dictionary<IServerElement, List<IServerElementBase>> reviewVsItems = new Dictionary<IServerElement, List<IServerElementBase>>();
                // Both maps are keyed by the request element and filled once per request;
                // reviewVsItems is read back at once for the same request.
                Dictionary<IServerElement, List<IServerElementBase>> reviewVsResponses = new Dictionary<IServerElement, List<IServerElementBase>>();

                //get all the requests for which we want to update the mr-data
                IServerElementBase[] reqElements = mPersistenceServer.ServerElements.Get(arrids, true, true, true, null, true, true);
                // Fetched once for the whole call and passed to GetTfsUserObject to resolve the
                // assignee names of every request.
                Dictionary<string, Dictionary<string, string>> projectValidUsers = FeedbackRepository.GetTFSProjectValidUsers(mPersistenceServer);

                // The foreach casts each fetched element to IServerElement; an element of another
                // type throws, and the catch below turns that into a 500 fault.
                foreach (IServerElement reqElement in reqElements)
                {
                    // A null entry is skipped and produces no entry in the result.
                    if (reqElement != null)
                    {
                        List<UserInfo> stakeHolders = new List<UserInfo>();
                        List<UserInfo> approvers = new List<UserInfo>();

                        //get all the related work items for this request element
                        List<int> itemIds = new List<int>();
                        // itemRevisions is kept parallel to itemIds, so index i of both lists
                        // describes the same item, as GetItems expects below.
                        List<int> itemRevisions = new List<int>();

                        List<int> responseIds = new List<int>();

                        // A request whose Links is not a LinksCollection is skipped entirely and
                        // is neither rebuilt nor saved.
                        LinksCollection linkColl = reqElement.Links as LinksCollection;
                        if (linkColl != null)
                        {
                            for (int i = 0; i < linkColl.Count; i++)
                            {
                                // Links that are not ServerElementRelatedLink, and related links
                                // with any other name, are ignored.
                                ServerElementRelatedLink link = linkColl[i] as ServerElementRelatedLink;

                                if (link != null)
                                {
                                    // On a "Related" link the Comment holds the item revision that
                                    // belongs to the review.
                                    if (link.Name == "Related")
                                    {
                                        int revision;
                                        // TryParse leaves revision at 0 when parsing fails, so an
                                        // empty or non-numeric comment such as "abc" becomes
                                        // revision 1, while "7" stays 7.
                                        int.TryParse(link.Comment, out revision);
                                        if (revision == 0)
                                        {
                                            revision = 1;
                                        }
                                        itemRevisions.Add(revision);
                                        itemIds.Add(link.RelatedWorkItemId);
                                    }
                                    else if (link.Name == ReviewRepository.CONST_REQ_TO_RESP_LINK_TYPE)
                                    {
                                        // Links of the request-to-response type name the response
                                        // elements whose assignees become approvers or
                                        // stakeholders.
                                        responseIds.Add(link.RelatedWorkItemId);
                                    }
                                }
                            }

                            // Items are loaded at their linked revisions, so the titles and
                            // revision numbers written into the meta info match the reviewed
                            // versions.
                            IServerElementBase[] items = mPersistenceServer.ServerElements.GetItems(itemIds.ToArray(), itemRevisions.ToArray(), true, true, true);
                            reviewVsItems.Add(reqElement, items.ToList());
                            // The same item ids loaded at their current revisions; these are
                            // handed to CreateResponseMetaInfo, while the revision-pinned copies
                            // feed the item list.
                            IServerElementBase[] latestItems = mPersistenceServer.ServerElements.Get(itemIds.ToArray(), true, true, true, null, true, true);

                            // Each response is later cast to IServerElement and must carry the
                            // assigned-to and system info fields.
                            IServerElementBase[] responses = mPersistenceServer.ServerElements.Get(responseIds.ToArray());
                            reviewVsResponses.Add(reqElement, responses.ToList());

                            // A per-request cache keyed by the assignee string, so
                            // GetTfsUserObject runs once per distinct assignee of this request.
                            Dictionary<string, Dictionary<string, string>> userObjects = new Dictionary<string, Dictionary<string, string>>();

                            string launchInstructions;
                            string mrDataField = GetReviewUserSettings(ReviewRepository.CONST_MR_DATA, SettingsType.ConfigField);
                            if (!string.IsNullOrEmpty(mrDataField))
                            {
                                IServerElementProperty mrDataFieldProperty = reqElement.Properties[mrDataField];
                                if (mrDataFieldProperty != null && mrDataFieldProperty.IsHtml)
                                {
                                    launchInstructions = mrDataFieldProperty.Value.ToString();
                                }
                                else
                                {
                                    launchInstructions = reqElement.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value.ToString();
                                }
                            }
                            else
                            {
                                launchInstructions = reqElement.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value.ToString();
                            }

                            List<IServerElementBase> reviewItems = reviewVsItems[reqElement];
                            List<ReviewItemInfo> itemInfos = new List<ReviewItemInfo>();
                            // Keyed by item id as a string; CreateResponseMetaInfo fills it, and
                            // the item loop below looks entries up by reviewItem.Id.ToString().
                            Dictionary<string, List<ReviewResponseMetaInfo>> responseMetaInfos = new Dictionary<string, List<ReviewResponseMetaInfo>>();

                            foreach (IServerElementBase response in responses)
                            {
                                IServerElement resElement = (IServerElement)response;

                                IServerElementProperty property = resElement.Properties[ReviewRepository.CONST_ASSIGNED_TO_FIELD];
                                IServerElementProperty mrDataProperty = resElement.Properties[ReviewRepository.CONST_SYSTEM_INFO_FIELD];

                                // assignedTo is null when the field value is not a string; a null
                                // name is not added to the cache.
                                string assignedTo = property.Value as string;

                                if (assignedTo != null && !userObjects.ContainsKey(assignedTo))
                                {
                                    Dictionary<string, string> tfsUser = GetTfsUserObject(projectValidUsers, assignedTo);
                                    userObjects.Add(assignedTo, tfsUser);
                                }

                                // userObject supplies the DisplayName, Id and MailAddress keys
                                // read when building the UserInfo entries below.
                                Dictionary<string, string> userObject = GetUserObject(assignedTo, userObjects);

                                string currentMrData = mrDataProperty.Value as string;

                                // A response counts as an approver only when its system info JSON
                                // parses and ResponderIsApprover is set; a null parse result makes
                                // the assignee a stakeholder.
                                ReviewResponseData responseData = GetResponseDataFromJson(currentMrData);
                                bool isApprover = false;

                                if (responseData != null && responseData.ResponderIsApprover)
                                {
                                    isApprover = true;
                                    // The duplicate check compares the stored Name, which is set
                                    // from DisplayName, against the raw assignee string.
                                    if (!approvers.Exists(app => app.Name == assignedTo))
                                        approvers.Add(new UserInfo() { Name = userObject["DisplayName"], Id = userObject["Id"], EmailId = userObject["MailAddress"] });
                                }
                                else
                                {
                                    if (!stakeHolders.Exists(app => app.Name == assignedTo))
                                        stakeHolders.Add(new UserInfo() { Name = userObject["DisplayName"], Id = userObject["Id"], EmailId = userObject["MailAddress"] });
                                }

                                // Called after the approver and stakeholder lists are updated, so
                                // the current responder is already in them.
                                CreateResponseMetaInfo(resElement, latestItems, approvers, stakeHolders, responseMetaInfos, isApprover);
                            }

                            // Only items that have at least one response meta info and are
                            // IServerElement instances go into Items; an item without responses is
                            // left out of the rebuilt meta info.
                            foreach (IServerElementBase reviewItem in reviewItems)
                            {
                                string itemId = reviewItem.Id.ToString();
                                if (responseMetaInfos.ContainsKey(itemId))
                                {
                                    List<ReviewResponseMetaInfo> itemResponseMetaInfos = responseMetaInfos[itemId];
                                    IServerElement itemElement = reviewItem as IServerElement;
                                    if (itemElement != null)
                                    {
                                        itemInfos.Add(new ReviewItemInfo() { ItemId = itemElement.Id, ItemRevisionNumber = itemElement.Revision, ItemTitle = itemElement.Title, ItemType = itemElement.Type, ResponseMetaInfos = itemResponseMetaInfos });
                                    }
                                }
                            }

                            // ApproveAsPackage and ReAuthRequired are read as substring codes from
                            // the launch instructions text read before it is overwritten below.
                            ReviewMetaInfo reviewMetaInfo = new ReviewMetaInfo()
                            {
                                StakeHolders = stakeHolders,
                                Approvers = approvers,
                                DueDate = ExtractDueDateFromRequestItem(reqElement),
                                ApproveAsPackage = launchInstructions.Contains(ReviewRepository.CONST_REQ_APPROVE_AS_PACKAGE_CODE),
                                ReAuthRequired = launchInstructions.Contains(ReviewRepository.CONST_RE_AUTH_REQ_CODE),
                                Items = itemInfos
                            };

                            string metaInfoField = GetReviewUserSettings(ReviewRepository.CONST_MR_DATA, SettingsType.ConfigField);
                            if (!string.IsNullOrEmpty(metaInfoField))
                            {
                                IServerElementProperty metaInfoProperty = reqElement.Properties[metaInfoField];
                                if (metaInfoProperty != null && metaInfoProperty.IsHtml)
                                {
                                    metaInfoProperty.Value = this.GetMetaInfoAsString(reviewMetaInfo);
                                }
                                else
                                {
                                    reqElement.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value = this.GetMetaInfoAsString(reviewMetaInfo);
                                }
                            }
                            else
                            {
                                reqElement.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value = this.GetMetaInfoAsString(reviewMetaInfo);
                            }

                            // Only requests that reached this point are saved; every other request
                            // stays unchanged.
                            serverElementsTobeUpdated.Add(reqElement);
                        }
                    }
                }

                // All collected requests are saved in one call, and each result carries the saved
                // element in its Tag.
                IEnumerable<OperationResult> results = mPersistenceServer.ServerElements.BatchSave(serverElementsTobeUpdated, true);

                foreach (OperationResult result in results)
                {
                    // Results whose Tag is not an IServerElement produce no entry; Updated is true
                    // only for a Success status.
                    if (result.Tag is IServerElement savedElement)
                    {
                        updatedInfo.Add(new torneTo.Web.Common.ReviewRequestUpdatedInfo { Id = savedElement.Id.ToString(), Updated = result.OperationStatus == OperationStatusTypes.Success });
                    }
                }

                DebugLogger.LogDebug("ReviewRepository.UpdateOldReviews::End");
                return updatedInfo;
            }
            catch (Exception exp)
            {
                // Any failure, including a failed cast or a failed fetch, is logged and rethrown
                // as a 500 WebFaultException with the exception message as Details; no partial
                // list is returned.
                DebugLogger.LogError(exp);

                ExceptionDetails details = new ExceptionDetails();
                details.Status = (int)WAStatusCode.InternalError;
                details.Details = exp.Message;

                DebugLogger.LogDebug("ReviewRepository.UpdateOldReviews::End");
                throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Get Review Module User Settings
        /// </summary>
        /// <param name="featureId">feature id</param>
        /// <returns>feature permissions</returns>
        public bool GetReviewModuleFeaturePermission(string featureId)
        {
            DebugLogger.LogStart(nameof(ReviewRepository), nameof(GetReviewModuleFeaturePermission));
            // The result starts as false and stays false if any step throws, because the catch
            // only logs.
            bool result = false;

            try
            {
                string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                // The ApplyPermissions setting is looked up with the collection name and id taken
                // from the server settings.
                string applyPermission = SettingsHelper.GetGeneralUserSettings("ApplyPermissions", SettingsType.PermissionsSettings, collectionName, collectionId);

                // Any value that bool.TryParse rejects, such as null or "yes", leaves apply as
                // false, and then every feature is allowed.
                bool.TryParse(applyPermission, out bool apply);

                if (apply)
                {
                    TfsUserInfo user = mPersistenceServer.TfsLoggedInUserInfo;

                    // The effective rights of the logged-in user in mProjectId decide the result
                    // when permissions are applied.
                    EffectivePersmission[] permissions = mPersistenceServer.RightManagementPersistence.GetUserFeatureRights(user, mProjectId);

                    // The first entry for featureId in the Allow or NotSet state grants access; a
                    // Deny entry does not end the search, so a later allowing entry for the same
                    // feature still grants it. With no such entry the result stays false.
                    foreach (var permission in permissions)
                    {
                        if (permission.Permission.FeatureId == featureId)
                        {
                            if (permission.Permission.State == PermissionState.Allow || permission.Permission.State == PermissionState.NotSet)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // When permissions are not applied, every featureId is reported as allowed.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogInfo("Permission for FeatureId: " + featureId + " is: " + result);
            DebugLogger.LogStart(nameof(ReviewRepository), nameof(GetReviewModuleFeaturePermission));
            return result;
        }

        /// <summary>
        /// Change state of Review.
        /// </summary>
        /// <param name="reviewResponseAction">instance of changeReview state.</param>
        /// <param name="autoClose">To know if review status changed manully by user or after some condition has been met.</param>
        /// <returns>ChangeReviewState object</returns>
        public ChangeReviewStateInfo ChangeReviewState(ReviewResponseAction reviewResponseAction, SmtpSection smtpSection, bool autoClose)
        {
            DebugLogger.LogDebug("ReviewRepository.ChangeReviewState::Start");

            ChangeReviewStateInfo changeReviewStateInfo = new ChangeReviewStateInfo();
            // Unknown is the starting status; each path that reaches the return sets a more
            // specific one.
            changeReviewStateInfo.StatusCode = WAStatusCode.Unknown;

            // A non-positive ReviewId is rejected before the lock is applied, with an
            // InvalidParameters status in a 500 fault.
            if (reviewResponseAction.ReviewId <= 0)
            {
                //We need to release the key based lock before raising the exception
                RedisHelper.ReleaseKeyBasedLock("Review-Lock-Key");
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                ExceptionDetails invalidParametersError = new ExceptionDetails();
                invalidParametersError.Status = (int)WAStatusCode.InvalidParameters;

                DebugLogger.LogDebug("ReviewRepository.ChangeReviewState::End");
                throw new WebFaultException<ExceptionDetails>(invalidParametersError, HttpStatusCode.InternalServerError);
            }

            // One fixed key serializes state changes across all reviews, not per review, with a
            // five-minute timeout on the lock.
            TimeSpan lockTimeout = TimeSpan.FromMinutes(5);
            RedisHelper.ApplyKeyBasedLock("Review-Lock-Key", lockTimeout);
            // Set to true wherever the lock is released explicitly, so the finally block does not
            // release it a second time.
            bool lockReleased = false;
            try
            {

            IServerElementBase[] reviewItemElement = mPersistenceServer.ServerElements.Get(new int[] { reviewResponseAction.ReviewId });

            if (reviewItemElement == null || reviewItemElement.Length < 1)
            {
                //We need to release the key based lock before raising the exception
                RedisHelper.ReleaseKeyBasedLock("Review-Lock-Key");
                lockReleased = true;
                ExceptionDetails reviewNotFoundError = new ExceptionDetails();
                reviewNotFoundError.Status = (int)WAStatusCode.ReviewNotFound;

                DebugLogger.LogDebug("ReviewRepository.ChangeReviewState::End");
                throw new WebFaultException<ExceptionDetails>(reviewNotFoundError, HttpStatusCode.InternalServerError);
            }
            // Only the first element returned for the single requested id is used.
            IServerElement requestElement = (IServerElement)reviewItemElement[0];
            //deserialize the mrdata
            ReviewMetaInfo reviewMetaInfo = GetReviewMetaInfoFromMongo(requestElement.Id, false);
            // Valid meta info needs an Items list and at least one of the Approvers or
            // StakeHolders lists; either list may still be null.
            if (reviewMetaInfo == null || reviewMetaInfo.Items == null || (reviewMetaInfo.Approvers == null && reviewMetaInfo.StakeHolders == null))
            {
                //We need to release the key based lock before raising the exception
                RedisHelper.ReleaseKeyBasedLock("Review-Lock-Key");
                lockReleased = true;
                DebugLogger.LogDebug("Feedback Request with id: " + requestElement.Id + " did not have valid meta info");
                ExceptionDetails invalidMetaInfoError = new ExceptionDetails();
                invalidMetaInfoError.Status = (int)WAStatusCode.ReviewMetaInfoNotValid;
                invalidMetaInfoError.Details = "Feedback Request with id: " + requestElement.Id + " did not have valid meta info";

                DebugLogger.LogDebug("ReviewRepository.ChangeReviewState::End");
                throw new WebFaultException<ExceptionDetails>(invalidMetaInfoError, HttpStatusCode.InternalServerError);
            }
            //get the total number of stakeholders
            int totalNumberOfApprovers = reviewMetaInfo.Approvers?.Count ?? 0;
            // A null list counts as zero; for example, null Approvers and three stakeholders give
            // counts of 0 and 3, which are passed to GetReviewResponseState.
            int totalNumberOfStakeholders = reviewMetaInfo.StakeHolders?.Count ?? 0;

            //get the reviewers ids, user ids and email ids
            List<ReviewersInfo> reviewersInfos = GetReviwersInfo(reviewMetaInfo);

            //get the assigned to of the request
            string reqInitiator = requestElement.CreatedBy;
            // The display name of the connected user is compared below with the request's
            // CreatedBy to tell whether the initiator closed the review.
            string connectedUser = mPersistenceServer.TfsLoggedInUserInfo.DisplayName;

            // This stays StakeHolder unless the Completed path finds the user among the approvers,
            // and it is only passed on to the completion email.
            ReviewerType reviewerType = ReviewerType.StakeHolder;
            // When the server credential holds this token item, the initiator check below also
            // accepts a CreatedBy value that merely contains the connected user's display name.
            bool hasUserTokenInSettings = mPersistenceServer.ServerSettings.ServerCredential.Items.ContainsKey("CreoAuthAccessToken");
            ReviewStates reviewState = reviewResponseAction.ReviewStates;

            //First check active state.
            if (reviewState == reviewMetaInfo.State)
            {
                changeReviewStateInfo.StatusCode = WAStatusCode.ReviewStateAlreadyApplied;
            }
            else
            {
                if (reviewState == ReviewStates.Closed)
                {
                    //check if all the responses have approved then close it as a approved review even if state of responses is still under review.
                    ClosedReviewStatus closeReviewStatus = GetClosedReviewStatus(reviewMetaInfo);
                    //set the requests state to approved
                    reviewMetaInfo.State = reviewState;
                    reviewMetaInfo.CloseReviewStatus = closeReviewStatus;
                    reviewMetaInfo.EndDate = DateTime.UtcNow;
                    reviewMetaInfo.AutoClosed = autoClose;
                    changeReviewStateInfo.CloseReviewStatus = closeReviewStatus;
                    // A request already in the failed state keeps that state; any other request is
                    // set to Closed.
                    if (requestElement.State != CONST_REVIEW_FAILED_STATE_VALUE)
                    {
                        requestElement.Properties["System.State"].Value = "Closed";
                    }
                    // The comment stays empty when the review is closed by hand by someone other
                    // than the initiator, and the placeholder replacements then have no effect.
                    string comment = string.Empty;
                    if (autoClose)
                    {
                        comment = CONST_REVIEW_COMPLETED_COMMENT;
                    }
                    else if (connectedUser == reqInitiator || (hasUserTokenInSettings && reqInitiator.Contains(connectedUser)))
                    {
                        comment = CONST_REVIEW_MANUAL_CLOSE_COMMENT;
                    }
                    comment = comment.Replace("@reviewid", requestElement.Id.ToString());
                    comment = comment.Replace("@reviewtitle", requestElement.Title);
                    comment = comment.Replace("@accountname", mPersistenceServer.TfsLoggedInUserInfo.AccountName);

                    UpdateCommentInReviewMetaInfoAndSeverElement(requestElement, reviewMetaInfo, comment);
                    // Responses are grouped by review item to look for rejections.
                    Dictionary<ReviewItemInfo, List<ReviewResponseMetaInfo>> responsesByItem = GetReviewResponseMetaInfosOfAllItems(reviewMetaInfo, null, false);
                    // The first item with a Rejected response sets ReviewResponseState to the
                    // rejected history value and ends the loop; each item without a rejection sets
                    // it from GetReviewResponseState. If no item is non-null, ReviewResponseState
                    // is not set.
                    bool responseHistoryBoolValue = false, isResponseRejected = false;
                    foreach (KeyValuePair<ReviewItemInfo, List<ReviewResponseMetaInfo>> val in responsesByItem)
                    {
                        ReviewItemInfo reviewItemInfo = val.Key;
                        List<ReviewResponseMetaInfo> itemResponses = val.Value;
                        if (reviewItemInfo != null)
                        {
                            responseHistoryBoolValue = false;
                            if (isResponseRejected == false)
                            {
                                foreach (ReviewResponseMetaInfo resMetaInfos in itemResponses)
                                {
                                    if (resMetaInfos != null && resMetaInfos.ResponderRating == ResponseState.Rejected)
                                    {
                                        responseHistoryBoolValue = true;
                                        isResponseRejected = true;
                                        break;
                                    }
                                }
                                if (responseHistoryBoolValue)
                                {
                                    changeReviewStateInfo.ReviewResponseState = CONST_RESP_REJECTED_HISTORY_VALUE;
                                    break;
                                }
                                else
                                {
                                    changeReviewStateInfo.ReviewResponseState = GetReviewResponseState(reviewersInfos, totalNumberOfApprovers, totalNumberOfStakeholders);
                                }
                            }
                        }
                    }
                }

                // Completed records the current user's completion and only closes the review when
                // the due date has expired or ReviewCompleted reports the review as done.
                if (reviewState == ReviewStates.Completed)
                {
                    string logInUserId = mPersistenceServer.TfsLoggedInUserInfo.Id;

                    // Users are matched by Id; a user in both lists is treated as an approver.
                    bool isApprover = reviewMetaInfo.Approvers != null && reviewMetaInfo.Approvers.Exists(user => user.Id == logInUserId);
                    bool isStakeHolder = reviewMetaInfo.StakeHolders != null && reviewMetaInfo.StakeHolders.Exists(user => user.Id == logInUserId);

                    reviewerType = isApprover ? ReviewerType.Approver : ReviewerType.StakeHolder;

                    // A user in neither list adds no state or comment, but the element and the
                    // meta info are still saved and the email is still queued.
                    if (isApprover || isStakeHolder)
                    {
                        UserBasedStateAtReview userBasedState = new UserBasedStateAtReview();
                        userBasedState.ReviewerId = logInUserId;
                        userBasedState.State = reviewState;
                        userBasedState.ModifiedDateTime = DateTime.UtcNow;

                        //add this one into user based state info
                        if (reviewMetaInfo.UserBasedStateInfo == null)
                        {
                            reviewMetaInfo.UserBasedStateInfo = new List<UserBasedStateAtReview>();
                            reviewMetaInfo.UserBasedStateInfo.Add(userBasedState);
                        }
                        else
                        {
                            reviewMetaInfo.UserBasedStateInfo.Add(userBasedState);
                        }

                        //get the message
                        string message = CONST_COMPLETE_REVIEW_MESSAGE;
                        message = message.Replace("@reviewid", requestElement.Id.ToString());
                        message = message.Replace("@reviewtitle", requestElement.Title);
                        message = message.Replace("@accountname", mPersistenceServer.TfsLoggedInUserInfo.AccountName);

                        //add comment into comments
                        UpdateCommentInReviewMetaInfoAndSeverElement(requestElement, reviewMetaInfo, message);

                        //check if due date is expired or not
                        if (reviewMetaInfo.AutoCloseRuleApplied != null && reviewMetaInfo.AutoCloseRuleApplied == true)
                        {
                            //no need to check due date or anything else
                        }
                        else
                        {
                            // Both checks are evaluated, and the review closes if either one
                            // holds.
                            bool dueDateExpired = CheckReviewDueDateExpired(reviewMetaInfo);
                            bool completed = ReviewCompleted(reviewMetaInfo);
                            if (dueDateExpired || completed)
                            {
                                //set the requests state to approved
                                ClosedReviewStatus closeReviewStatus = GetClosedReviewStatus(reviewMetaInfo);
                                reviewMetaInfo.State = ReviewStates.Closed;
                                reviewMetaInfo.CloseReviewStatus = closeReviewStatus;
                                reviewMetaInfo.AutoClosed = true;
                                reviewMetaInfo.EndDate = DateTime.UtcNow;

                                // When the due date has expired and the review is also complete,
                                // the expiry comment is used.
                                if (dueDateExpired)
                                {
                                    message = CONST_REVIEW_DATEEXPIRE_COMMENT;
                                }
                                else
                                {
                                    message = CONST_REVIEW_COMPLETED_COMMENT;
                                }
                                // Unlike the completion message above, this one replaces no
                                // @accountname placeholder.
                                message = message.Replace("@reviewid", requestElement.Id.ToString());
                                message = message.Replace("@reviewtitle", requestElement.Title);

                                //add comment into comments
                                UpdateCommentInReviewMetaInfoAndSeverElement(requestElement, reviewMetaInfo, message);

                                if (requestElement.State != CONST_REVIEW_FAILED_STATE_VALUE)
                                {
                                    requestElement.Properties["System.State"].Value = "Closed";
                                }
                                // ReviewExpired is set on any automatic close here, including a
                                // close because the review is complete.
                                changeReviewStateInfo.ReviewExpired = true;
                                changeReviewStateInfo.CloseReviewStatus = reviewMetaInfo.CloseReviewStatus;

                                changeReviewStateInfo.ReviewResponseState = GetReviewResponseState(reviewersInfos, totalNumberOfApprovers, totalNumberOfStakeholders);
                            }
                        }
                    }
                }

                //Now save all the changes in TFS
                OperationResult reviewItemSaveTFSResult = requestElement.Save(true);
                if (reviewItemSaveTFSResult.OperationStatus == OperationStatusTypes.Success)
                {
                    OperationResult reviewItemSaveResult = mPersistenceServer.ReviewPersistence.SaveReviewMetaInfo(reviewMetaInfo, false);

                    // The lock is released after both saves and before the background work, so the
                    // emails and the Redis update run outside the lock.
                    RedisHelper.ReleaseKeyBasedLock("Review-Lock-Key");
                    lockReleased = true;

                    if (reviewItemSaveResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // The task is not awaited, so the Success status below does not depend on
                        // the email, and an exception in it does not reach the caller.
                        Task.Run(() =>
                        {
                            this.SendEmailOnReviewComplete(
                           reviewResponseAction,
                           smtpSection,
                           reviewState,
                           reviewMetaInfo,
                           connectedUser,
                           requestElement,
                           reviewerType);
                        });

                        changeReviewStateInfo.StatusCode = WAStatusCode.Success;


                        // The review id, name and updated meta info are passed as a one-entry list
                        // to refresh the auto-email data in Redis.
                        List<Tuple<int, string, ReviewMetaInfo>> reviewMetaInfoTuple = new List<Tuple<int, string, ReviewMetaInfo>>
                        {
                            new Tuple<int, string, ReviewMetaInfo>(requestElement.Id, requestElement.Name, reviewMetaInfo)
                        };

                        Task.Run(() =>
                        {
                            this.UpdateAutoEmailInfoInRedis(reviewMetaInfoTuple, false);
                        });
                    }
                    else
                    {
                        // The exception object is logged when one is present; otherwise the result
                        // message is logged.
                        if (reviewItemSaveResult.ExceptionObject == null)
                        {
                            DebugLogger.LogError(reviewItemSaveResult.Message);
                        }
                        else
                        {
                            DebugLogger.LogError(reviewItemSaveResult.ExceptionObject);
                        }

                        changeReviewStateInfo.StatusCode = WAStatusCode.SaveReviewFailed;
                    }
                }
                else
                {
                    if (reviewItemSaveTFSResult.ExceptionObject == null)
                    {
                        DebugLogger.LogError(reviewItemSaveTFSResult.Message);
                    }
                    else
                    {
                        DebugLogger.LogError(reviewItemSaveTFSResult.ExceptionObject);
                    }

                    changeReviewStateInfo.StatusCode = WAStatusCode.SaveReviewFailed;
                }
            }
            }
            finally
            {
                // This covers the already-applied path, a failed element save and any exception
                // thrown after the lock was taken.
                if (!lockReleased)
                {
                    RedisHelper.ReleaseKeyBasedLock("Review-Lock-Key");
                }
            }
            DebugLogger.LogDebug("ReviewRepository.ChangeReviewState::End");
            return changeReviewStateInfo;
        }
    }
}
