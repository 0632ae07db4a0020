/*
 * Records the current user's response to a review request, whether an approval, a rejection, a
 * comment or a removal, for one or more reviewed work items, and returns the per-item results.
 * SendResponse loads the request and the reviewed elements from the persistence server, then loads
 * the review meta info from Mongo. It checks that the review is neither cancelled nor blocked by a
 * running history job. For each matching review item it creates or updates the response meta info,
 * writes rating responses into the work item's System.History field, and triggers the rejection
 * email or the post-state step. GetCurrentUserResponse chooses which of the user's earlier
 * responses is updated, and SetPoststateReviewingElementsIdsOnUpdate works out which items qualify
 * for the configured post state.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using HtmlAgilityPack;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using MongoDB.Bson;
using Newtonsoft.Json.Linq;
using System.Net.Configuration;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Send Response to Review Request for given Work Item
        /// </summary>
        /// <param name="requestId">ID of the Request Work Item</param>
        /// <param name="workItemId">ID of the Work Item with which Feeback Request is associated</param>
        /// <param name="responseItem">Feedback Response Item</param>
        /// <param name="accessTokenKey">Key for accessToken</param>
        /// <returns>ReviewResponseResult</returns>
        public async Task<ReviewResponseResult> SendResponse(int requestId, int workItemId, string workItemIds, string authenticationType, ReviewResponseItem responseItem, string accessTokenKey, SmtpSection smtpSection)
        {
            DebugLogger.LogStart("ReviewRepository", "SendResponse");
            ReviewResponseResult sendResponseResult = new ReviewResponseResult();
            List<Tuple<int, string, ReviewMetaInfo>> reviewMetaInfoTuple = new List<Tuple<int, string, ReviewMetaInfo>>();
            // Both IDs must be positive and a response item must be supplied; otherwise the method
            // throws a ReviewInvalidParameters fault.
            if (requestId > 0 && workItemId > 0 && responseItem != null)
            {
                // NotRated is not accepted as a response and falls through to the
                // ReviewUnableToSaveResponse fault at the end.
                if (responseItem.ResponseState != ResponseState.NotRated)
                {
                    // The request ID always comes first in this list, followed by the reviewed
                    // item IDs; the same list later filters the meta info items.
                    var lstReviewingItemIds = new List<int>
                    {
                        requestId,
                    };
                    // With no ID list, the single workItemId is reviewed. Otherwise the comma list
                    // is parsed: "12, 15,,18" yields 12, 15 and 18 after empty entries are dropped
                    // and each part is trimmed. A non-numeric part makes int.Parse throw.
                    if (string.IsNullOrEmpty(workItemIds))
                    {
                        lstReviewingItemIds.Add(workItemId);
                    }
                    else
                    {
                        lstReviewingItemIds.AddRange(workItemIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => int.Parse(id.Trim())));
                    }
                    // The fetch is built as a cold task and started explicitly, so the blocking
                    // Get call runs on the default scheduler while this method awaits it.
                    var getRevItemsTask = new Task<List<IServerElement>>(() =>
                    {
                        List<IServerElement> sElementsList = null;
                        IServerElementBase[] sElements = null;
                        // With an ID list, all parsed IDs (request included) are fetched;
                        // otherwise only the request and the one work item are fetched.
                        if (!string.IsNullOrEmpty(workItemIds))
                        {
                            sElements = mPersistenceServer.ServerElements.Get(lstReviewingItemIds.ToArray(), true, true, true, null, true, false);
                        }
                        else
                        {
                            sElements = mPersistenceServer.ServerElements.Get(new int[] { requestId, workItemId }, true, true, true, null, true, false);
                        }
                        if (sElements != null && sElements.Length > 0)
                        {
                            // Null entries are dropped before casting, so the list can be shorter
                            // than the number of IDs requested.
                            sElementsList = sElements.Where(item => item != null).Select(item => item as IServerElement).ToList();
                        }
                        return sElementsList;
                    });

                    getRevItemsTask.Start();
                    List<IServerElement> sElementsResp = await getRevItemsTask;
                    // At least two non-null elements are needed, one for the request and one or
                    // more reviewed items. Fewer is reported as ReviewRequestNotFound.
                    if (sElementsResp == null || sElementsResp.Count < 2 || sElementsResp[0] == null || sElementsResp[1] == null)
                    {
                        var wfResponseNull = new ExceptionDetails
                        {
                            Status = (int)WAStatusCode.ReviewRequestNotFound
                        };
                        DebugLogger.LogDebug("ReviewRepository.SendResponse::End");
                        throw new WebFaultException<ExceptionDetails>(wfResponseNull, System.Net.HttpStatusCode.InternalServerError);
                    }
                    // The first element is taken as the review request and every following element
                    // as a reviewed item.
                    var reviewRequest = sElementsResp[0];
                    var reviewedItems = sElementsResp.Skip(1).ToList();

                    ReviewMetaInfo reviewMetaInfo = GetReviewMetaInfoFromMongo(requestId, false);

                    // The tuple is added before the meta info is validated; it is later handed to
                    // the background Redis update.
                    reviewMetaInfoTuple.Add(new Tuple<int, string, ReviewMetaInfo>(reviewRequest.Id, reviewRequest.Name, reviewMetaInfo));

                    if (reviewMetaInfo == null || reviewMetaInfo.Items == null || reviewMetaInfo.Approvers == null)
                    {
                        DebugLogger.LogDebug("Feedback Request with id: " + reviewRequest.Id + " did not have valid meta info");
                        var wfMetaNull = new ExceptionDetails
                        {
                            Status = (int)WAStatusCode.ReviewRequestMetaNotFound,
                            Details = "Feedback Request with id: " + reviewRequest.Id + " did not have valid meta info"
                        };
                        DebugLogger.LogDebug("ReviewRepository.SendResponse::End");
                        throw new WebFaultException<ExceptionDetails>(wfMetaNull, System.Net.HttpStatusCode.InternalServerError);
                    }

                    //If history job is already running return the status to the client.
                    if (reviewMetaInfo.WorkItemHistoryInProcess)
                    {
                        sendResponseResult.WorkItemHistoryInProcess = reviewMetaInfo.WorkItemHistoryInProcess;
                        DebugLogger.LogDebug("History update job is in progress. Review Id: " + reviewMetaInfo.ReviewId);
                        DebugLogger.LogDebug("ReviewRepository.SendResponse::End");
                        return sendResponseResult;
                    }

                    List<ReviewResponseItem> responses = null;
                    string reviewResponseTime = string.Empty;
                    // The review counts as cancelled when IsCancelled is true. When IsCancelled is
                    // unset, it also counts as cancelled if the request's state equals the
                    // failed-state constant. An explicit false overrides the request state.
                    if ((reviewMetaInfo.IsCancelled == null && reviewRequest.State == CONST_REVIEW_FAILED_STATE_VALUE) || reviewMetaInfo.IsCancelled == true)
                    {
                        ExceptionDetails wfIsCancelled = new ExceptionDetails
                        {
                            Status = (int)WAStatusCode.ReviewIsCancelled
                        };
                        DebugLogger.LogDebug("ReviewRepository.SendResponse::Review Request is canceled");
                        DebugLogger.LogDebug("ReviewRepository.SendResponse::End");
                        throw new WebFaultException<ExceptionDetails>(wfIsCancelled, System.Net.HttpStatusCode.InternalServerError);
                    }

                    // Only meta info items whose IDs were in the requested list are processed, so
                    // IDs that are not part of the review are ignored.
                    var reviewItems = reviewMetaInfo.Items.Where(e => lstReviewingItemIds.Contains(e.ItemId)).ToList();
                    string currentUserId = mPersistenceServer.TfsLoggedInUserInfo.Id;
                    // The first dictionary holds responses tied to the selected item version and
                    // drives approval and rejection. The second, built with the work item fields
                    // flag, holds responses across all versions and drives comments and removals.
                    Dictionary<ReviewItemInfo, List<ReviewResponseMetaInfo>> itemResponsesAgainstSelectedVersion =
                        GetReviewResponseMetaInfosOfAllItems(reviewMetaInfo: reviewMetaInfo);

                    Dictionary<ReviewItemInfo, List<ReviewResponseMetaInfo>> itemResponsesAgainstAllVersions =
                        GetReviewResponseMetaInfosOfAllItems(reviewMetaInfo: reviewMetaInfo, isWorkItemFieldsResponseMetaInfo: true);


                    // This flag is declared outside the loop and is reassigned only on the rating
                    // branch. It decides at the end of an iteration whether a failed operation
                    // throws.
                    bool responseTypeIsSameAsExisting = false;
                    bool isApprover = IsCurrentUserApprover(reviewMetaInfo: reviewMetaInfo, currentUserId: currentUserId);
                    List<ReviewResponseItem> resposeItems = new List<ReviewResponseItem>();
                    // Both dictionaries must be non-empty; otherwise the method throws instead of
                    // recording anything.
                    if (itemResponsesAgainstSelectedVersion != null && itemResponsesAgainstSelectedVersion.Count > 0
                        && itemResponsesAgainstAllVersions != null && itemResponsesAgainstAllVersions.Count > 0)
                    {
                        foreach (ReviewItemInfo reviewItem in reviewItems)
                        {
                            bool containsKeyInSelectedVersions = itemResponsesAgainstSelectedVersion.ContainsKey(reviewItem);
                            bool containsKeyInAllVersions = itemResponsesAgainstAllVersions.ContainsKey(reviewItem);
                            // An item missing from either dictionary is skipped without any error
                            // or result entry.
                            if (containsKeyInSelectedVersions && containsKeyInAllVersions)
                            {
                                // The result starts as Failed. If neither create/update call below
                                // runs, the item ends up in the failure branch at the bottom.
                                OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
                                List<ReviewResponseMetaInfo> itemResponsesAgainstSelectedVersionsMeta = itemResponsesAgainstSelectedVersion[reviewItem];
                                List<ReviewResponseMetaInfo> itemResponsesAgainstAllVersionsMeta = itemResponsesAgainstAllVersions[reviewItem];
                                IServerElement reviewItemResource = reviewedItems.FirstOrDefault(x => x.Id == reviewItem.ItemId);
                                // Approve and reject look up the user's existing response among
                                // selected-version responses. Comment and Removed look it up
                                // across all versions.
                                if (responseItem.ResponseState != ResponseState.Comment && responseItem.ResponseState != ResponseState.Removed)
                                {
                                    ReviewResponseMetaInfo existingResponse = GetCurrentUserResponse(reviewResponseMetaInfos: itemResponsesAgainstSelectedVersionsMeta);
                                    responseTypeIsSameAsExisting = (existingResponse != null && existingResponse.ResponderRating == responseItem.ResponseState);
                                    // An approver who repeats the same rating is not written
                                    // again. The operation then stays Failed, but because the flag
                                    // is true no exception is thrown and the item is silently left
                                    // out.
                                    if (!responseTypeIsSameAsExisting || !isApprover)
                                    {
                                        KeyValuePair<ReviewItemInfo, ReviewResponseMetaInfo> reviewResponseMetaPair = new KeyValuePair<ReviewItemInfo, ReviewResponseMetaInfo>(reviewItem, existingResponse);
                                        operationResult = CreateUpdateResponseForReviewItemInfo(reviewMetaInfo: reviewMetaInfo, responseItem: responseItem, reviewItemResponseMapping: reviewResponseMetaPair, reviewItemServerElement: reviewItemResource);
                                    }
                                }
                                else
                                {
                                    ReviewResponseMetaInfo existingResponse = GetCurrentUserResponse(reviewResponseMetaInfos: itemResponsesAgainstAllVersionsMeta);
                                    KeyValuePair<ReviewItemInfo, ReviewResponseMetaInfo> reviewResponseMetaPair = new KeyValuePair<ReviewItemInfo, ReviewResponseMetaInfo>(reviewItem, existingResponse);
                                    operationResult = CreateUpdateResponseForReviewItemInfo(reviewMetaInfo: reviewMetaInfo, responseItem: responseItem, reviewItemResponseMapping: reviewResponseMetaPair, reviewItemServerElement: reviewItemResource);
                                }

                                // The created or updated meta info comes back in the result's Tag;
                                // success with any other Tag type is treated like a failure.
                                if (operationResult.OperationStatus == OperationStatusTypes.Success && operationResult.Tag is ReviewResponseMetaInfo reviewMeta)
                                {
                                    sendResponseResult.ResponseStatus = WAStatusCode.Success;
                                    if (reviewMeta != null && reviewMeta.ReviewResponseData != null)
                                    {
                                        // Comments are taken from the saved response. The response
                                        // time is kept only when the response is not a removal, so
                                        // a removal reports an empty time.
                                        responses = reviewMeta.ReviewResponseData.Comments;
                                        if (responseItem.ResponseState != ResponseState.Removed)
                                        {
                                            reviewResponseTime = reviewMeta.ReviewResponseData.ResponseTime;
                                        }
                                    }
                                    // A rating response joins the selected-version list and
                                    // anything else joins the all-versions list. When the list
                                    // came from a dictionary, the addition is made to that same
                                    // list object, so the dictionary passed to
                                    // SetPoststateReviewingElementsIds below also sees the new
                                    // approval.
                                    if (reviewMeta.ResponderRating != ResponseState.Comment && responseItem.ResponseState != ResponseState.Removed)
                                    {
                                        //add the new response for the current revision
                                        itemResponsesAgainstSelectedVersionsMeta = itemResponsesAgainstSelectedVersionsMeta ?? new List<ReviewResponseMetaInfo>();
                                        if (!itemResponsesAgainstSelectedVersionsMeta.Contains(reviewMeta))
                                        {
                                            itemResponsesAgainstSelectedVersionsMeta.Add(reviewMeta);
                                        }
                                    }
                                    else
                                    {
                                        itemResponsesAgainstAllVersionsMeta = itemResponsesAgainstAllVersionsMeta ?? new List<ReviewResponseMetaInfo>();
                                        if (!itemResponsesAgainstAllVersionsMeta.Contains(reviewMeta))
                                        {
                                            //add the new response for the current revision
                                            itemResponsesAgainstAllVersionsMeta.Add(reviewMeta);
                                        }
                                    }
                                    // The reviewers summary is computed from both lists after the
                                    // new response has been added, so it already reflects this
                                    // response.
                                    WorkItemReviewersSummary workItemReviewersSummary = GetWorkItemReviewedStatusSummary(reviewMetaInfo: reviewMetaInfo, reviewResponseMetaInfos: itemResponsesAgainstSelectedVersionsMeta, reviewTextResponseMetaInfos: itemResponsesAgainstAllVersionsMeta);
                                    // The response state returned to the client is narrowed to
                                    // Approved or Rejected; any other rating is reported as
                                    // NotRated.
                                    resposeItems.Add(new ReviewResponseItem
                                    {
                                        ResponseItemId = reviewMeta.ResponseId,
                                        Responder = mPersistenceServer.TfsLoggedInUserInfo.DisplayName,
                                        ResponseContent = responseItem.ResponseContent,
                                        ResponseState = reviewMeta.ResponderRating == ResponseState.Approved || reviewMeta.ResponderRating == ResponseState.Rejected ?
                                                        reviewMeta.ResponderRating : ResponseState.NotRated,
                                        ResponderIsApprover = responseItem.ResponderIsApprover,
                                        ResponseTime = reviewResponseTime,
                                        ResponseCustomState = "",
                                        ReviewResponseRevisionNumber = reviewItemResource.Revision,
                                        ReviewResponseUpdateId = reviewItemResource.UpdateId,
                                        ReviewRequestRevisionNumber = responseItem.ReviewRequestRevisionNumber,
                                        ReviewRequestUpdateId = responseItem.ReviewRequestUpdateId,
                                        ReviewingWorkItemId = reviewItemResource.Id,
                                        ResponseComments = responses,
                                        WorkItemReviewersSummary = workItemReviewersSummary,
										DataToHighlight = reviewMeta.DataToHighlight
                                    });

                                    // History is written only for rating responses.
                                    // SetCommentsOnHistory changes the element in memory, and the
                                    // REST update then sends only the System.History field for
                                    // that one element.
                                    if (responseItem.ResponseState != ResponseState.Removed && responseItem.ResponseState != ResponseState.Comment)
                                    {
                                        // Update history attribute...
                                        SetCommentsOnHistory(reviewMetaInfo: reviewMetaInfo, requestElement: reviewRequest, reviewingItem: reviewItemResource, responseItem: responseItem,
                                            accessTokenKey: accessTokenKey, authenticationType: authenticationType);
                                        //Save history attribute
                                        var fieldsToUpdate = new List<string>() { "System.History" };

                                        var elementList = new List<IServerElement>();
                                        elementList.Add(reviewItemResource);
                                        // The target URI comes from the SetServerUri server
                                        // setting; a missing access token credential is sent as an
                                        // empty string.
                                        string setServerUri = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
                                        var authAccessToken = (mPersistenceServer.ServerSettings.ServerCredential.Items["CreoAuthAccessToken"] ?? string.Empty).ToString();
                                        var saveResp = mPersistenceServer.ServerElements.UpdateFieldsRestAPI(elementList, authAccessToken, setServerUri, fieldsToUpdate);
                                        // An empty save response downgrades the status to
                                        // ReviewFailedProcessingRequest, but processing of this
                                        // item continues and its result is still returned.
                                        if (saveResp.Count == 0)
                                        {
                                            DebugLogger.LogError("Reviewing Item History Saving Failed.");
                                            sendResponseResult.ResponseStatus = WAStatusCode.ReviewFailedProcessingRequest;
                                        }
                                    }

                                    // A rejection sends the rejection email. An approval instead
                                    // evaluates the post state using the selected-version mapping,
                                    // and that call may also update sendResponseResult.
                                    if (responseItem.ResponseState == ResponseState.Rejected)
                                    {
                                        SendEmailOnRejectingReview(responseItem: responseItem, smtpSection: smtpSection, reviewMetaInfo: reviewMetaInfo, reviewRequestItem: reviewRequest);
                                    }
                                    else if (responseItem.ResponseState == ResponseState.Approved)
                                    {
                                        SetPoststateReviewingElementsIds(reviewMetaInfo: reviewMetaInfo, itemResponsesMappings: itemResponsesAgainstSelectedVersion,
                                            isSendAllResponse: false, requestSeverElement: reviewRequest,
                                            smtpSection: smtpSection, sendAllResponseResult: sendResponseResult, workItemId: workItemId);
                                    }
                                    // The same growing list is assigned on every successful item,
                                    // so after the loop Responses holds one entry per processed
                                    // item.
                                    sendResponseResult.Responses = resposeItems;

                                    // The condition reduces to "AutoCloseRuleApplied is unset or
                                    // true"; only an explicit false skips the end-of-review check.
                                    if (!reviewMetaInfo.AutoCloseRuleApplied.HasValue || (reviewMetaInfo.AutoCloseRuleApplied.HasValue && reviewMetaInfo.AutoCloseRuleApplied.GetValueOrDefault()))
                                    {
                                        if (responseItem.ResponseState == ResponseState.Rejected || responseItem.ResponseState == ResponseState.Approved)
                                        {
                                            // The single | evaluates both checks even when the due
                                            // date has already expired, so ReviewCompleted always
                                            // runs here.
                                            bool validateReviewEnd = CheckReviewDueDateExpired(reviewMetaInfo: reviewMetaInfo) |
                                                                    ReviewCompleted(reviewMetaInfo: reviewMetaInfo);
                                            if (validateReviewEnd)
                                            {
                                                sendResponseResult.ReviewExpired = true;
                                            }
                                        }
                                    }

                                    // The Redis update is started once per successful item and not
                                    // awaited, so its exceptions never reach this method's caller.
                                    Task.Run(() =>
                                    {
                                        UpdateAutoEmailInfoInRedis(reviewMetaInfoTupleColl: reviewMetaInfoTuple);
                                    });
                                }
                                else if (!responseTypeIsSameAsExisting)
                                {
                                    string errorMessage = "Unable to create review response meta info.";
                                    DebugLogger.LogError(errorMessage);
                                    throw new Exception(errorMessage);
                                }
                            }
                        }
                    }
                    else
                    {
                        // This is reached when either response dictionary is null or empty.
                        string errorMessage = "Unable to get review response meta info from mongo.";
                        DebugLogger.LogError(errorMessage);
                        throw new Exception(errorMessage);
                    }
                }
                else
                {
                    DebugLogger.LogError("Invalid Response State");
                    var wfInvalidResponseState = new ExceptionDetails
                    {
                        Status = (int)WAStatusCode.ReviewUnableToSaveResponse
                    };
                    DebugLogger.LogDebug("ReviewRepository.SendResponse::End");
                    throw new WebFaultException<ExceptionDetails>(wfInvalidResponseState, System.Net.HttpStatusCode.InternalServerError);
                }
            }
            else
            {
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                var wfInvalidParameters = new ExceptionDetails()
                {
                    Status = (int)WAStatusCode.ReviewInvalidParameters
                };
                DebugLogger.LogEnd("ReviewRepository", "SendResponse");
                throw new WebFaultException<ExceptionDetails>(wfInvalidParameters, System.Net.HttpStatusCode.InternalServerError);
            }
            // Reached after the loop. If no item was processed, the result keeps its default
            // status and has no Responses assigned.
            DebugLogger.LogEnd("ReviewRepository", "SendResponse");
            return sendResponseResult;
        }

        /// <summary>
        /// Gets the review Response of the user
        /// </summary>
        /// <param name="reviewResponseMetaInfos"></param>
        /// <returns></returns>
        private ReviewResponseMetaInfo GetCurrentUserResponse(List<ReviewResponseMetaInfo> reviewResponseMetaInfos)
        {
            // Returns null for a null or empty list and when the current user has no response in
            // it.
            DebugLogger.LogStart("ReviewRepository", "GetCurrentUserResponse");
            ReviewResponseMetaInfo currentUserResponse = null;
            if (reviewResponseMetaInfos != null && reviewResponseMetaInfos.Count > 0)
            {
                // Get Review Response Info item specific to the current logged in user...
                string currentUserId = mPersistenceServer.TfsLoggedInUserInfo.Id;
                // Only responses whose ResponderId matches the logged-in user's ID are considered.
                reviewResponseMetaInfos = reviewResponseMetaInfos.Where(r => r.ResponderId == currentUserId).ToList();

                if (reviewResponseMetaInfos != null && reviewResponseMetaInfos.Count > 0)
                {
                    //return by default
                    currentUserResponse = reviewResponseMetaInfos.FirstOrDefault(r => r.IsCommented ?? false);

                    //get the response with the lowest id
                    if (currentUserResponse == null)
                    {
                        // With no commented response, the lowest ResponseId wins; for IDs 7, 3 and
                        // 5 the scan keeps 7, then switches to 3 and keeps it.
                        currentUserResponse = reviewResponseMetaInfos[0];
                        foreach (ReviewResponseMetaInfo response in reviewResponseMetaInfos)
                        {
                            if (response.ResponseId < currentUserResponse.ResponseId)
                            {
                                currentUserResponse = response;
                            }
                        }
                    }
                }

            }
            DebugLogger.LogEnd("ReviewRepository", "GetCurrentUserResponse");
            return currentUserResponse;
        }

        #region Setting Post state of item into ItemReviewer Meta
        /// <summary>
        /// Set PostState for item as into review meta information.
        /// </summary>
        /// <param name="reviewMetaInfo">ReviewMetaInfo</param>
        /// <param name="itemResponsesMappings">Item Response type Meta Info mapping</param>
        /// <returns>List of Reviewing item Ids</returns>
        private List<int> SetPoststateReviewingElementsIdsOnUpdate(ReviewMetaInfo reviewMetaInfo, Dictionary<ReviewItemInfo, List<ReviewResponseMetaInfo>> itemResponsesMappings)
        {
            // Returns the IDs of items whose post state should be applied, an empty list when none
            // qualify, and null if an exception is caught.
            DebugLogger.LogStart("ReviewRepository", "SetPoststateReviewingElementsIdsOnUpdate");
            try
            {
                List<int> reviewingItemIds = new List<int>();
                // Nothing qualifies when no post state is configured or when the update time is
                // Never.
                if (!String.IsNullOrEmpty(reviewMetaInfo.PostState) && reviewMetaInfo.StateUpdationTime != StateUpdationTime.Never)
                {
                    // On individual approval, each item approved by all approvers qualifies by
                    // itself. For example, if only item 12 of items 12 and 15 has every approver's
                    // approval, the result is [12].
                    if (reviewMetaInfo.StateUpdationTime == StateUpdationTime.UponIndividualApproval)
                    {
                        List<int> partiallyApprovedRevisions = itemResponsesMappings.Where(responseMap =>
                                            CheckIfItemIsApprovedByAllApprovers(reviewMetaInfo, responseMap)
                                                    )
                                                    .Select(responseMap => responseMap.Key.ItemId).ToList();
                        if (partiallyApprovedRevisions.Count > 0)
                        {
                            reviewingItemIds = partiallyApprovedRevisions;
                        }
                    }
                    else if (CheckIfAllItemsAreApprovedByAllApprovers(reviewMetaInfo, itemResponsesMappings))
                    {
                        reviewingItemIds =
                                reviewMetaInfo.Items.Where(item => item != null).Select(item => item.ItemId).ToList();
                    }
                }
                DebugLogger.LogEnd("ReviewRepository", "SetPoststateReviewingElementsIdsOnUpdate");
                return reviewingItemIds;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into a null result, so callers must tell null
                // apart from an empty list.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("ReviewRepository", "SetPoststateReviewingElementsIdsOnUpdate");
                return null;
            }

        }
        #endregion
    }
}
