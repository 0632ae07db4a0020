/*
 * Records one response from the logged-in user on every item of a review request that this user
 * has not yet answered. SendAllResponses loads the request element and its Mongo meta info,
 * rejects cancelled reviews, and finds the unanswered items. For each item it calls the
 * six-argument CreateUpdateResponseForReviewItemInfo overload, which fills in a response object
 * and places it in either a to-add list or a to-update list; the method then writes both lists in
 * bulk. Work item history comments are either written on a background task that is started before
 * the loop and awaited after the bulk writes, or left to a job by setting a review property. After
 * that it handles rejection or approval follow-ups, flags expiry, and starts a Redis update
 * without waiting for it.
 */
using Aspose.Words.Tables;
using HtmlAgilityPack;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Microsoft.Extensions.Logging;
using MongoDB.Bson.IO;
using Newtonsoft.Json.Linq;
using SFUtility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using System.Web;
using ResponseState = torneTo.Web.Common.ResponseState;


namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {

        /// <summary>
        /// Sends the given response for all unanswered items of a review.
        /// </summary>
        /// <param name="requestId">Id of the review request</param>
        /// <param name="responseItem">Response to send</param>
        /// <returns>Result of sending the responses</returns>
        public async Task<ReviewResponseResult> SendAllResponses(int requestId, bool saveHistoryInJob, ReviewResponseItem responseItem, string accessTokenKey, SmtpSection smtpSection, string authenticationType)
        {
            DebugLogger.LogDebug("ReviewRepository.SendAllResponses::Start");
            // A negative id or a null response item fails with status 7 before any persistence
            // call is made. A requestId of 0 passes this check. The fault is thrown outside the
            // try, so it never reaches the catch blocks.
            if (requestId < 0 || responseItem == null)
            {
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                ExceptionDetails details = new ExceptionDetails();
                details.Status = 7;
                DebugLogger.LogDebug("ReviewRepository.SendAllResponses::End");
                throw new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
            }
            // WebFaultExceptions raised inside this block are rethrown unchanged, so their status
            // codes (102, 121, 32, 37, 106) reach the caller. Any other exception is wrapped as
            // status 35.
            try
            {
                // This list only ever holds the single request's id, name and meta info. It is
                // passed to UpdateAutoEmailInfoInRedis at the end.
                List<Tuple<int, string, ReviewMetaInfo>> reviewMetaInfoTuple = new List<Tuple<int, string, ReviewMetaInfo>>();
                // Fetches only the request element itself; the boolean flags are passed through as
                // they are.
                IServerElementBase[] reviewElements = mPersistenceServer.ServerElements.Get(new int[] { requestId }, true, true, true, null, true, true);
                // If nothing is returned, or the first element is not an IServerElement, nothing
                // is thrown. Control falls through to the empty ReviewResponseResult returned at
                // the end of the method.
                if (reviewElements != null && reviewElements?.Length > 0 && reviewElements[0] is IServerElement)
                {
                    IServerElement requestSeverElement = reviewElements[0] as IServerElement;
                    // The meta info is read from Mongo, separately from the server element.
                    // Missing Items or Approvers abort the call with status 102.
                    ReviewMetaInfo reviewMetaInfo = GetReviewMetaInfoFromMongo(requestId);
                    if (reviewMetaInfo == null || reviewMetaInfo.Items == null || reviewMetaInfo.Approvers == null)
                    {
                        DebugLogger.LogDebug("Feedback Request with id: " + requestSeverElement.Id + " did not have valid meta info");
                        ExceptionDetails details = new ExceptionDetails { Status = 102, Details = "Feedback Request with id: " + requestSeverElement.Id + " did not have valid meta info" };
                        DebugLogger.LogDebug("ReviewRepository.SendAllResponses::End");
                        throw new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
                    }
                    // When IsCancelled is set, its value alone decides the outcome. When it is
                    // unset, the element's State is compared with the failed-state constant
                    // instead. For example, IsCancelled = false with a failed State proceeds,
                    // while IsCancelled = null with a failed State throws 121.
                    if ((!reviewMetaInfo.IsCancelled.HasValue && requestSeverElement.State == CONST_REVIEW_FAILED_STATE_VALUE) || reviewMetaInfo.IsCancelled.GetValueOrDefault())
                    {
                        ExceptionDetails details = new ExceptionDetails();
                        details.Status = 121;
                        DebugLogger.LogDebug("ReviewRepository.SendAllResponses::Review Request is canceled");
                        DebugLogger.LogDebug("ReviewRepository.SendAllResponses::End");
                        throw new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
                    }

                    reviewMetaInfoTuple.Add(new Tuple<int, string, ReviewMetaInfo>(requestSeverElement.Id, requestSeverElement.Name, reviewMetaInfo));

                    ReviewResponseResult sendAllResponseResult = new ReviewResponseResult();

                    // This id is used to pick out the items the current user has not responded to.
                    string loggedInUserId = mPersistenceServer.TfsLoggedInUserInfo.Id;

                    // While a history update is in process, the method returns early with only
                    // WorkItemHistoryInProcess set. No responses are saved, Responses stays unset
                    // and ResponseStatus keeps its default.
                    if (reviewMetaInfo.WorkItemHistoryInProcess)
                    {
                        sendAllResponseResult.WorkItemHistoryInProcess = reviewMetaInfo.WorkItemHistoryInProcess;
                        DebugLogger.LogDebug("History update job is in progress. Review Id: " + reviewMetaInfo.ReviewId);
                        DebugLogger.LogDebug("ReviewRepository.SendAllResponses::End");
                        return sendAllResponseResult;
                    }

                    // Both mappings are built from the same meta info. The second call passes
                    // true, and its per-item lists are later given to the reviewers summary as the
                    // text responses.
                    Dictionary<ReviewItemInfo, List<ReviewResponseMetaInfo>> allItemsResponsesMappings = GetReviewResponseMetaInfosOfAllItems(reviewMetaInfo, null, false);
                    Dictionary<ReviewItemInfo, List<ReviewResponseMetaInfo>> allItemsTextResponsesMappings = GetReviewResponseMetaInfosOfAllItems(reviewMetaInfo, null, true);
                    // With no mapped items, everything below is skipped and the result goes back
                    // with no Responses and its default status.
                    if (allItemsResponsesMappings != null && allItemsResponsesMappings.Count > 0)
                    {
                        // The property is written before any response is saved. Nothing in this
                        // method resets it if a later step throws.
                        if (saveHistoryInJob)
                        {
                            // Save property so that history update jobs picks up the review
                            mPersistenceServer.ReviewPersistence.UpdateReviewProperties(requestId, CONST_WORKITEM_HISTORY_IN_PROCESS, true);
                        }

                        // Each unanswered item is mapped to this user's existing response. A null
                        // value or a ResponseId below 1 makes the overload treat the item as
                        // needing a new response.
                        Dictionary<ReviewItemInfo, ReviewResponseMetaInfo> notRespondedReviewItemsMapping = GetNotRespondedReviewingItems(reviewMetaInfo, allItemsResponsesMappings, loggedInUserId);
                        List<ReviewItemInfo> notRespondedReviewItems = notRespondedReviewItemsMapping.Keys.Where(v => v != null).ToList();

                        List<IServerElement> notRespondedServerElements = await GetServerElementsOfReviewItems(notRespondedReviewItems);

                        // The task stays null when saveHistoryInJob is true. It is only awaited
                        // inside the matching !saveHistoryInJob branch further down.
                        Task<bool> saveWorkItemTask = null;
                        if (!saveHistoryInJob)
                        {
                            // Each tuple carries only the element id; the DateTime and nullable
                            // slots hold default or null values. The list is used solely to look
                            // up update ids.
                            List<Tuple<int, DateTime, int?, DateTime?>> workItemInfos = new List<Tuple<int, DateTime, int?, DateTime?>>();

                            foreach (var element in notRespondedServerElements)
                            {
                                workItemInfos.Add(new Tuple<int, DateTime, int?, DateTime?>(element.Id, new DateTime(), null, null));
                            }

                            DebugLogger.LogInfo("workItemInfos count is : " + workItemInfos.Count);
                            // The update ids are looked up here, before the task starts, so the
                            // task only reads the finished dictionary.
                            var updateIds = mPersistenceServer.ServerElements.GetWorkItemsUpdateIds(workItemInfos);
                            // The task is created cold and started explicitly, so it runs on the
                            // thread pool while the response loop below works through the same
                            // elements. Its result later decides whether the elements are saved.
                            saveWorkItemTask = new Task<bool>(() =>
                            {
                                foreach (IServerElement element in notRespondedServerElements)
                                {
                                    // An element with no entry in the dictionary is passed update
                                    // id 0; the miss is only logged.
                                    int updateId = 0;
                                    if (updateIds.ContainsKey(element.Id)){
                                        updateId = updateIds[element.Id];
                                    }
                                    else
                                    {
                                        DebugLogger.LogInfo("Update Id not found in dictionary");
                                    }
                                    SetCommentsOnHistory(reviewMetaInfo, requestSeverElement, element, responseItem, accessTokenKey, authenticationType, updateId);
                                }
                                return true;
                            });
                            saveWorkItemTask.Start();
                        }

                        // These items become sendAllResponseResult.Responses, one for each
                        // response created or updated in the loop.
                        List<ReviewResponseItem> reviewResponseItems = new List<ReviewResponseItem>();

                        // The overload fills these lists. New responses go to allResponsesToSave
                        // for a bulk add, and existing ones go to savedResponses for a bulk
                        // update. Nothing is written until the loop ends.
                        List<ReviewResponseMetaInfo> allResponsesToSave = new List<ReviewResponseMetaInfo>();
                        List<ReviewResponseMetaInfo> savedResponses = new List<ReviewResponseMetaInfo>();

                        foreach (var notRespondedReviewItemMapping in notRespondedReviewItemsMapping)
                        {
                            ReviewItemInfo notRespondedReviewItem = notRespondedReviewItemMapping.Key;

                            // The dictionary indexers throw KeyNotFoundException if an item is
                            // missing from either mapping. The general catch turns that into
                            // status 35.
                            var responseMetaInfos = allItemsResponsesMappings[notRespondedReviewItem];
                            var textResponseMetaInfos = allItemsTextResponsesMappings[notRespondedReviewItem];

                            // Find returns null when the item's element was not fetched, and the
                            // overload then throws status 106.
                            IServerElement notRespondedServerElement = notRespondedServerElements.Find(e => e.Id == notRespondedReviewItem.ItemId);
                            // The six-argument overload returns Success with the response as Tag,
                            // or throws. It does not persist anything.
                            OperationResult responseResult = CreateUpdateResponseForReviewItemInfo(reviewMetaInfo, responseItem, notRespondedReviewItemMapping, notRespondedServerElement, allResponsesToSave, savedResponses);
                            if (responseResult.OperationStatus == OperationStatusTypes.Success && responseResult.Tag is ReviewResponseMetaInfo)
                            {

                                ReviewResponseMetaInfo reviewResponse = responseResult.Tag as ReviewResponseMetaInfo;
                                if (reviewResponse == null)
                                {
                                    String message = "Unable to create review response meta info.";
                                    CustomWebServiceException exception = new CustomWebServiceException(WAStatusCode.ErrorInDataParsing, message);
                                    DebugLogger.LogError(exception);
                                    throw exception;
                                }

                                // A list created here is local to this iteration and is not put
                                // back into the mapping.
                                if (responseMetaInfos == null)
                                {
                                    responseMetaInfos = new List<ReviewResponseMetaInfo>();
                                }

                                // This keeps an updated existing response from being counted twice
                                // in the summary. When the list came from the mapping, adding to
                                // it also changes allItemsResponsesMappings, because the list is
                                // shared by reference.
                                if (!responseMetaInfos.Contains(reviewResponse))
                                {
                                    responseMetaInfos.Add(reviewResponse);
                                }

                                // The summary sees the item's earlier responses plus this new or
                                // updated one, together with the text responses.
                                WorkItemReviewersSummary workItemReviewersSummary = GetWorkItemReviewedStatusSummary(reviewMetaInfo, responseMetaInfos, textResponseMetaInfos);
                                // Revision and UpdateId are read from the element before the
                                // chunked save further down. ResponseTime is the current UTC time
                                // formatted with the invariant culture, and ResponseCustomState is
                                // always empty.
                                reviewResponseItems.Add(new ReviewResponseItem { ResponseItemId = reviewResponse.ResponseId, Responder = mPersistenceServer.TfsLoggedInUserInfo.DisplayName, ResponseContent = responseItem.ResponseContent, ResponseState = responseItem.ResponseState, ResponderIsApprover = responseItem.ResponderIsApprover, ResponseTime = DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture), ResponseCustomState = "", ReviewResponseRevisionNumber = notRespondedServerElement.Revision, ReviewResponseUpdateId = notRespondedServerElement.UpdateId, ReviewingWorkItemId = notRespondedServerElement.Id, WorkItemReviewersSummary = workItemReviewersSummary });
                            }
                            else
                            {
                                String message = "Unable to create review response meta info.";
                                DebugLogger.LogError(message);
                                throw new Exception(message);
                            }
                        }

                        // The bulk add is keyed by reviewMetaInfo.ReviewId. A null result counts
                        // as success; only an explicit non-success status throws, which the catch
                        // wraps as status 35.
                        if (allResponsesToSave != null && allResponsesToSave.Count > 0)
                        {
                            OperationResult addResult = mPersistenceServer.ReviewPersistence.AddResponseMetaInfosInBulk(reviewMetaInfo.ReviewId, allResponsesToSave);
                            if (addResult != null && addResult.OperationStatus != OperationStatusTypes.Success)
                            {
                                String message = "Unable to save responses.";
                                DebugLogger.LogError(message);
                                throw new Exception(message);
                            }
                        }

                        // The bulk update is keyed by requestId. As with the add, a null result
                        // counts as success.
                        if (savedResponses != null && savedResponses.Count > 0)
                        {
                            OperationResult updateResult = mPersistenceServer.ReviewPersistence.UpdateResponseMetaInfosInBulk(requestId, savedResponses);
                            if (updateResult != null && updateResult.OperationStatus != OperationStatusTypes.Success)
                            {
                                String message = "Unable to update responses.";
                                DebugLogger.LogError(message);
                                throw new Exception(message);
                            }
                        }

                        // ResponseStatus is only assigned inside this branch. When history is
                        // saved in a job, it keeps its default value.
                        if (!saveHistoryInJob)
                        {
                            // The bulk writes above have already run by this point. If
                            // SetCommentsOnHistory threw inside the task, awaiting rethrows that
                            // exception into the general catch (status 35), after the responses
                            // are persisted.
                            if (await saveWorkItemTask)
                            {
                                OperationResult[] serverElementsSaveResult = BalCommonUtility.SaveServerElementsInChunks(notRespondedServerElements, mPersistenceServer);
                                // Null save results are not counted as errors.
                                int errorCount = serverElementsSaveResult.Where(result => result != null && result.OperationStatus != OperationStatusTypes.Success).Count();
                                if (errorCount > 0)
                                {
                                    // Example with 5 elements: 5 failed results gives
                                    // SendResponseFailed, and 2 failed gives partial success. With
                                    // 0 failures, 4 results gives partial success and 5 results
                                    // gives Success.
                                    if (errorCount == notRespondedServerElements.Count)
                                    {
                                        sendAllResponseResult.ResponseStatus = WAStatusCode.SendResponseFailed;
                                    }
                                    else
                                    {
                                        sendAllResponseResult.ResponseStatus = WAStatusCode.SendRepsonsePartialSuccess;
                                    }
                                }
                                else if (serverElementsSaveResult.Length != notRespondedServerElements.Count)
                                {
                                    sendAllResponseResult.ResponseStatus = WAStatusCode.SendRepsonsePartialSuccess;
                                }
                                else
                                {
                                    sendAllResponseResult.ResponseStatus = WAStatusCode.Success;
                                }

                            }
                            else
                            {
                                sendAllResponseResult.ResponseStatus = WAStatusCode.SendResponseFailed;
                            }
                        }

                        // Rejected calls SendEmailOnRejectingReview and Approved calls
                        // SetPoststateReviewingElementsIds. Comment and any other state trigger
                        // neither.
                        if (responseItem.ResponseState == ResponseState.Rejected)
                        {
                            SendEmailOnRejectingReview(responseItem, smtpSection, reviewMetaInfo, requestSeverElement);
                        }
                        else if (responseItem.ResponseState == ResponseState.Approved)
                        {
                            // The mapping passed here already contains the responses added at the
                            // Contains check, for items whose list was non-null. This call also
                            // receives the result object and may change it.
                            SetPoststateReviewingElementsIds(
                                reviewMetaInfo,
                                allItemsResponsesMappings,
                                true,
                                requestSeverElement,
                                smtpSection,
                                sendAllResponseResult
                            );
                        }
                        sendAllResponseResult.Responses = reviewResponseItems;

                        // A null AutoCloseRuleApplied counts as applied; only an explicit false
                        // skips the expiry check.
                        if (reviewMetaInfo.AutoCloseRuleApplied == null || (reviewMetaInfo.AutoCloseRuleApplied != null && reviewMetaInfo.AutoCloseRuleApplied.Value))
                        {
                            if (responseItem.ResponseState == ResponseState.Rejected || responseItem.ResponseState == ResponseState.Approved)
                            {
                                // The check is skipped when the status is ErrorInDataParsing.
                                if (sendAllResponseResult.ResponseStatus != WAStatusCode.ErrorInDataParsing)
                                {
                                    // Both checks are always evaluated. Either one being true sets
                                    // ReviewExpired, and this method never sets it back to false.
                                    bool isReviewDueDateExpired = CheckReviewDueDateExpired(reviewMetaInfo);
                                    bool isReviewCompleted = ReviewCompleted(reviewMetaInfo);
                                    if (isReviewDueDateExpired || isReviewCompleted)
                                    {
                                        sendAllResponseResult.ReviewExpired = true;
                                    }
                                }
                            }

                        }

                        // The Redis update runs as fire-and-forget. The method returns without
                        // waiting for it, and nothing here observes an exception it throws.
                        _ = Task.Run(() =>
                        {
                            UpdateAutoEmailInfoInRedis(reviewMetaInfoTuple);
                            return;
                        });
                    }
                    return sendAllResponseResult;
                }

            }
            catch (WebFaultException<ExceptionDetails> fault)
            {
                // Faults raised above are passed on so their specific status is not replaced by
                // 35.
                throw fault;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and reported as status 35, carrying the exception
                // message in Details.
                DebugLogger.LogError(ex);
                ExceptionDetails details = new ExceptionDetails();
                details.Status = 35;
                details.Details = ex.Message;
                DebugLogger.LogDebug("ReviewRepository.SendAllResponses::End");
                throw new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
            }
            // Only reached when the request element was not found or is not an IServerElement.
            return new ReviewResponseResult();
        }


        /// <summary>
        /// Prepares one unanswered item's response without saving it. If the mapped response is
        /// null or has ResponseId below 1, CreateReviewResponse supplies a new one and it goes to
        /// allResponsesToSave; otherwise the existing one is updated and goes to savedResponses.
        /// Returns Success with the response as Tag. Throws 106 when the element is null, 32 when
        /// creation fails, and 37 when no response object is obtained.
        /// </summary>
        private OperationResult CreateUpdateResponseForReviewItemInfo(ReviewMetaInfo reviewMetaInfo, ReviewResponseItem responseItem, KeyValuePair<ReviewItemInfo, ReviewResponseMetaInfo> reviewItemResponseMapping, IServerElement reviewItemServerElement, List<ReviewResponseMetaInfo> allResponsesToSave, List<ReviewResponseMetaInfo> savedResponses)
        {
            DebugLogger.LogStart("ReviewRepository", "CreateUpdateResponseForReviewItemInfo");
            OperationResult saveResult = new OperationResult(OperationStatusTypes.Failed);
            if (reviewItemServerElement != null)
            {

                ReviewItemInfo reviewItemInfo = reviewItemResponseMapping.Key;
                ReviewResponseMetaInfo reviewResponseMetaInfo = reviewItemResponseMapping.Value;
                int itemId = reviewItemInfo.ItemId;

                // In this overload the flag only means that an existing response is being updated
                // rather than a new one created.
                bool backtrackResponse = false;
                if (reviewResponseMetaInfo == null || reviewResponseMetaInfo.ResponseId < 1)
                {
                    OperationResult createResponse = CreateReviewResponse(reviewMetaInfo, responseItem, reviewItemServerElement);
                    if (createResponse.OperationStatus == OperationStatusTypes.Success)
                    {
                        // A Tag that is not a ReviewResponseMetaInfo leaves this null, which leads
                        // to status 37 below.
                        reviewResponseMetaInfo = createResponse.Tag as ReviewResponseMetaInfo;
                    }
                    else
                    {
                        DebugLogger.LogError("Failed to create Review Response for Work item id: " + reviewItemServerElement.Id);
                        ExceptionDetails details = new ExceptionDetails();
                        details.Status = 32;
                        DebugLogger.LogDebug("ReviewRepository.SendResponse::End");
                        throw new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
                    }
                }
                else
                {
                    backtrackResponse = true;
                }

                if (reviewResponseMetaInfo != null)
                {
                    // The response data is merged with the incoming item through
                    // GetResponseDataObjectValues, and the returned object is assigned back.
                    ReviewResponseData reviewResponseData = reviewResponseMetaInfo.ReviewResponseData;
                    reviewResponseData = GetResponseDataObjectValues(reviewResponseData, responseItem);
                    reviewResponseMetaInfo.ReviewResponseData = reviewResponseData;

                    reviewResponseMetaInfo.ResponderId = mPersistenceServer.TfsLoggedInUserInfo.Id;
                    reviewResponseMetaInfo.ResponderInfo = mPersistenceServer.TfsLoggedInUserInfo;
                    // IsCommented is sticky. Once true it stays true; otherwise it is true only
                    // for a Comment. For example, a previous true followed by Approved stays true,
                    // and a previous null followed by Approved becomes false.
                    reviewResponseMetaInfo.IsCommented = reviewResponseMetaInfo.IsCommented.GetValueOrDefault() ? reviewResponseMetaInfo.IsCommented : responseItem.ResponseState == ResponseState.Comment;
                    // For any non-Comment state, custom state infos are cleared and Description is
                    // replaced. Every state other than Approved is stored with a Rejected rating,
                    // and Responded is true only for Approved or Rejected.
                    if (responseItem.ResponseState != ResponseState.Comment)
                    {
                        reviewResponseData.ResponseCustomStateInfos = null;
                        reviewResponseMetaInfo.Description = responseItem.ResponseContent;
                        reviewResponseMetaInfo.ResponderRating = responseItem.ResponseState == ResponseState.Approved ? ResponseState.Approved : ResponseState.Rejected;
                        reviewResponseMetaInfo.Responded = responseItem.ResponseState == ResponseState.Approved || responseItem.ResponseState == ResponseState.Rejected;
                    }
                    if (responseItem.ResponseState == ResponseState.Approved || responseItem.ResponseState == ResponseState.Rejected)
                    {
                        // The reviewed element's revision and update id are recorded only when the
                        // state is Approved or Rejected.
                        reviewResponseMetaInfo.ReviewingItemResponseRev = reviewItemServerElement.Revision;
                        reviewResponseMetaInfo.ReviewingItemResponseUpdateId = reviewItemServerElement.UpdateId;
                    }
                    // Both branches report Success; the only difference is which bulk list
                    // receives the response.
                    if (backtrackResponse)
                    {
                        saveResult = new OperationResult(OperationStatusTypes.Success, reviewResponseMetaInfo);
                        savedResponses.Add(reviewResponseMetaInfo);
                    }
                    else
                    {
                        saveResult = new OperationResult(OperationStatusTypes.Success, reviewResponseMetaInfo);
                        allResponsesToSave.Add(reviewResponseMetaInfo);
                    }
                }
                else
                {
                    DebugLogger.LogError("Failed to get Review Response for Work item id: " + reviewItemServerElement.Id);
                    ExceptionDetails details = new ExceptionDetails();
                    details.Status = 37;
                    DebugLogger.LogEnd("ReviewRepository", "CreateUpdateResponseForReviewItemInfo");
                    throw new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
                }
            }

            else
            {
                DebugLogger.LogError("Failed to get Review Item for response in Review: " + reviewMetaInfo.ReviewId);
                ExceptionDetails details = new ExceptionDetails();
                details.Status = 106;
                DebugLogger.LogEnd("ReviewRepository", "CreateUpdateResponseForReviewItemInfo");
                throw new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
            }

            DebugLogger.LogEnd("ReviewRepository", "CreateUpdateResponseForReviewItemInfo");
            return saveResult;
        }

        /// <summary>
        /// Handles a single item and saves its response straight away through SaveResponseMetaInfo,
        /// returning that save's OperationResult. It throws the same 106, 32 and 37 faults as the
        /// other overload.
        /// </summary>
        private OperationResult CreateUpdateResponseForReviewItemInfo(ReviewMetaInfo reviewMetaInfo, ReviewResponseItem responseItem, KeyValuePair<ReviewItemInfo, ReviewResponseMetaInfo> reviewItemResponseMapping, IServerElement reviewItemServerElement)
        {
            DebugLogger.LogStart("ReviewRepository", "CreateUpdateResponseForReviewItemInfo");
            OperationResult saveResult = new OperationResult(OperationStatusTypes.Failed);
            if (reviewItemServerElement != null)
            {

                ReviewItemInfo reviewItemInfo = reviewItemResponseMapping.Key;
                ReviewResponseMetaInfo reviewResponseMetaInfo = reviewItemResponseMapping.Value;
                int itemId = reviewItemInfo.ItemId;

                // Backtracking here means a non-approver approves an item they have already
                // responded to. For example, a non-approver whose existing response has Responded
                // = true and who now sends Approved gets a newly created response instead of an
                // update.
                bool backtrackResponse = reviewResponseMetaInfo != null && !responseItem.ResponderIsApprover && responseItem.ResponseState == ResponseState.Approved && reviewResponseMetaInfo.Responded;
                // A new response is also created for NotRated over an already responded item. When
                // the existing response is null, the first clause short-circuits, so Responded is
                // never read on null.
                if ((reviewResponseMetaInfo == null || reviewResponseMetaInfo.ResponseId < 1) || backtrackResponse || (responseItem.ResponseState == ResponseState.NotRated && reviewResponseMetaInfo.Responded))
                {
                    OperationResult createResponse = CreateReviewResponse(reviewMetaInfo, responseItem, reviewItemServerElement);
                    if (createResponse.OperationStatus == OperationStatusTypes.Success)
                    {
                        reviewResponseMetaInfo = createResponse.Tag as ReviewResponseMetaInfo;
                    }
                    else
                    {
                        DebugLogger.LogError("Failed to create Review Response for Work item id: " + reviewItemServerElement.Id);
                        ExceptionDetails details = new ExceptionDetails();
                        details.Status = 32;
                        DebugLogger.LogDebug("ReviewRepository.SendResponse::End");
                        throw new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
                    }
                }

                if (reviewResponseMetaInfo != null)
                {
                    ReviewResponseData reviewResponseData = reviewResponseMetaInfo.ReviewResponseData;
                    reviewResponseData = GetResponseDataObjectValues(reviewResponseData, responseItem);
                    reviewResponseMetaInfo.ReviewResponseData = reviewResponseData;

                    reviewResponseMetaInfo.ResponderId = mPersistenceServer.TfsLoggedInUserInfo.Id;
                    reviewResponseMetaInfo.ResponderInfo = mPersistenceServer.TfsLoggedInUserInfo;
                    reviewResponseMetaInfo.IsCommented = reviewResponseMetaInfo.IsCommented.GetValueOrDefault() ? reviewResponseMetaInfo.IsCommented : responseItem.ResponseState == ResponseState.Comment;
                    // Unlike the bulk overload, the request revision and update id are taken from
                    // the incoming response item.
                    reviewResponseMetaInfo.ReviewingItemRequestRev = responseItem.ReviewRequestRevisionNumber;
                    reviewResponseMetaInfo.ReviewingItemRequestUpdateId = responseItem.ReviewRequestUpdateId;
                    if (responseItem.ResponseState != ResponseState.Comment)
                    {
                        reviewResponseData.ResponseCustomStateInfos = null;
                        reviewResponseMetaInfo.Description = responseItem.ResponseContent;

                        // The rating maps three ways: Approved, Rejected, or NotRated for any
                        // other non-Comment state. Responded becomes true for each of those three
                        // states.
                        if (responseItem.ResponseState == ResponseState.Approved)
                        {
                            reviewResponseMetaInfo.ResponderRating = ResponseState.Approved;
                        }
                        else if (responseItem.ResponseState == ResponseState.Rejected)
                        {
                            reviewResponseMetaInfo.ResponderRating = ResponseState.Rejected;
                        }
                        else
                        {
                            reviewResponseMetaInfo.ResponderRating = ResponseState.NotRated;
                        }
                        reviewResponseMetaInfo.Responded = responseItem.ResponseState == ResponseState.Approved || responseItem.ResponseState == ResponseState.Rejected || responseItem.ResponseState == ResponseState.NotRated;
                        // DataToHighlight is only overwritten when the caller supplies a value.
                        if (responseItem.DataToHighlight != null)
                        {
                            reviewResponseMetaInfo.DataToHighlight = responseItem.DataToHighlight;
                        }
                    }
                    if (responseItem.ResponseState == ResponseState.Approved || responseItem.ResponseState == ResponseState.Rejected)
                    {
                        reviewResponseMetaInfo.ReviewingItemResponseRev = reviewItemServerElement.Revision;
                        reviewResponseMetaInfo.ReviewingItemResponseUpdateId = reviewItemServerElement.UpdateId;
                    }

                    // NotRated and Comment responses are saved with the extra flags false and
                    // true. Approved and Rejected responses use the method's default arguments.
                    if (responseItem.ResponseState == ResponseState.NotRated || responseItem.ResponseState == ResponseState.Comment)
                    {
                        saveResult = mPersistenceServer.ReviewPersistence.SaveResponseMetaInfo(reviewResponseMetaInfo, false, true);
                    }
                    else
                    {
                        saveResult = mPersistenceServer.ReviewPersistence.SaveResponseMetaInfo(reviewResponseMetaInfo);
                    }
                }
                else
                {
                    DebugLogger.LogError("Failed to get Review Response for Work item id: " + reviewItemServerElement.Id);
                    ExceptionDetails details = new ExceptionDetails();
                    details.Status = 37;
                    DebugLogger.LogEnd("ReviewRepository", "CreateUpdateResponseForReviewItemInfo");
                    throw new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
                }
            }
            else
            {
                DebugLogger.LogError("Failed to get Review Item for response in Review: " + reviewMetaInfo.ReviewId);
                ExceptionDetails details = new ExceptionDetails();
                details.Status = 106;
                DebugLogger.LogEnd("ReviewRepository", "CreateUpdateResponseForReviewItemInfo");
                throw new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
            }
            // The returned result is whatever the persistence save reported, which may be a
            // non-success status.
            DebugLogger.LogEnd("ReviewRepository", "CreateUpdateResponseForReviewItemInfo");
            return saveResult;
        }
    }
}
