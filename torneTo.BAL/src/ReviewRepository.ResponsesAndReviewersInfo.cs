/*
 * Turns review responses into work-item data and works out the per-reviewer and overall outcome of
 * a feedback request. CreateReviewResponse and CreateResponseWorkItems build the response records;
 * the second calls the persistence layer's BatchCreate and then edits the created elements in
 * place. LinkWorkItemsWithRespWorkItemsInBatch then links each response work item first to the
 * item it reviews and then to the request work item. GetReviwersInfo loads the request and its
 * Mongo meta info, counts each reviewer's approved, rejected and unrated items, and fills in
 * creator details. GetReviewResponseState reduces per-reviewer counts to a single state string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using torneTo.Web.Common.Interfaces.Mongo;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, Web.Common.Interfaces.Mongo.IIndexableMongoMeta
    {
        /// <summary>
        /// Builds an unsaved ReviewResponseMetaInfo for the logged-in user's response to one
        /// reviewed item, with a new response id from ReviewPersistence. On success, the
        /// OperationResult is built with responseMeta as its second argument; otherwise it keeps
        /// the failure created below.
        /// </summary>
        private OperationResult CreateReviewResponse(ReviewMetaInfo reviewMetaInfo, ReviewResponseItem responseItem, IServerElement reviewingItemServerElement)
        {
            DebugLogger.LogStart("ReviewRepository", "CreateReviewResponse");
            // Returned unchanged when the meta info, the response item or the reviewed item's
            // title is null.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.INVALID_PARAMETERS);
            string reviewingItemTitle = reviewingItemServerElement.Title;
            if (reviewMetaInfo != null && responseItem != null && reviewingItemTitle != null)
            {
                string userName = mPersistenceServer.TfsLoggedInUserInfo.DisplayName;
                bool isApprover = responseItem.ResponderIsApprover;
                DebugLogger.LogDebug("Creating response for user: " + userName +
                    (isApprover ? " with as approver" : ""));

                // get new response id
                int responseId = mPersistenceServer.ReviewPersistence.GetNewResponseId();

                // The response begins as NotRated; the rating itself is not copied here, only
                // content and a timestamp when the item has been rated.
                ReviewResponseMetaInfo responseMeta = new ReviewResponseMetaInfo
                    (reviewMetaInfo.ReviewId, reviewingItemServerElement.Id, ResponseState.NotRated);
                responseMeta.ResponseId = responseId;

                if (reviewMetaInfo.Items != null && reviewMetaInfo.Items.Count > 0)
                {
                    // Records which revision and update of the reviewed item the request pointed
                    // at, matched by item id. When the item is absent from the request's Items,
                    // both fields are left unset.
                    int reviewingItemIndex = reviewMetaInfo.Items.FindIndex
                        (x => (x != null && x.ItemId == reviewingItemServerElement.Id));
                    if (reviewingItemIndex > -1)
                    {
                        responseMeta.ReviewingItemRequestRev = reviewMetaInfo.Items[reviewingItemIndex].ItemRevisionNumber;
                        responseMeta.ReviewingItemRequestUpdateId = reviewMetaInfo.Items[reviewingItemIndex].ItemUpdateId;
                    }
                }

                // prepare wi title
                string reviewRespWITitle = string.Format
                        (CONST_REVIEW_RESP_WORK_ITEM_TITLE, reviewingItemTitle, userName);

                // Only the reviewed item's title is shortened, by exactly the excess, so the user
                // name in the format is kept whole. For example, with a limit of 100 and a
                // 112-character formatted title built from a 60-character item title, 12
                // characters are cut and the first 48 are used.
                if (reviewRespWITitle.Length > CONST_RESP_WI_TITLE_LENGTH_LIMIT)
                {
                    int titleDiffLength = reviewRespWITitle.Length - CONST_RESP_WI_TITLE_LENGTH_LIMIT;
                    int propertyCount = reviewingItemTitle.Length;

                    reviewRespWITitle = string.Format
                        (CONST_REVIEW_RESP_WORK_ITEM_TITLE, reviewingItemTitle.Substring(0, propertyCount - titleDiffLength), userName);
                }

                responseMeta.Title = reviewRespWITitle;

                // prepare response data object
                ReviewResponseData responseData = new ReviewResponseData();
                responseData.ResponderIsApprover = isApprover;
                responseData.ReAuthenticationRequired = reviewMetaInfo.ReAuthRequired;

                // A rated response carries its content, a UTC timestamp in invariant-culture text
                // and any highlight data. An unrated one gets an empty ResponseTime instead.
                if (responseItem.ResponseState != ResponseState.NotRated)
                {
                    responseMeta.Description = responseItem.ResponseContent;
                    responseData.ResponseTime = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);

                    if (responseItem.DataToHighlight != null)
                    {
                        responseMeta.DataToHighlight = responseItem.DataToHighlight;
                    }
                }
                else
                {
                    responseData.ResponseTime = string.Empty;
                }

                // The creator and the assignee are both the logged-in display name, the same name
                // used in the title.
                responseMeta.CreatedBy = userName;
                responseMeta.AssignedTo = userName;
                responseMeta.ReviewResponseData = responseData;
                responseMeta.AreaPath = reviewMetaInfo.AreaPath;
                result = new OperationResult(OperationStatusTypes.Success, responseMeta);
            }
            DebugLogger.LogEnd("ReviewRepository", "CreateReviewResponse");
            return result;
        }

        /// <summary>
        /// Links response work items in two batches. Entry i of responseElementList pairs with
        /// entry i of reviewingItemIdList, so both lists must have the same length and order. The
        /// returned list has one result per pair, at the pair's index. In the null-request or
        /// exception path, one extra failure entry is appended after those.
        /// </summary>
        private List<OperationResult> LinkWorkItemsWithRespWorkItemsInBatch(List<IServerElement> responseElementList
            , IServerElement requestWorkItem, List<int> reviewingItemIdList)
        {
            DebugLogger.LogDebug("ReviewRepository.LinkWorkItemsWithRespWorkItems::Start");
            List<string> linkedWiLinkTypes = new List<string>(), linkedWiComments = new List<string>();
            List<bool> isFailedList = new List<bool>();
            List<OperationResult> batchLinkWorkItemsResult = new List<OperationResult>();

            // Prefills aligned per-pair lists: the link type and comment for the first batch, a
            // Failed placeholder result and a not-failed flag.
            for (int i = 0; i < responseElementList.Count; i++)
            {
                linkedWiLinkTypes.Add("Related");
                linkedWiComments.Add("");
                batchLinkWorkItemsResult.Add(new OperationResult(OperationStatusTypes.Failed));
                isFailedList.Add(false);
            }

            List<OperationResult> result = new List<OperationResult>();
            // First batch: a "Related" link from each response element to the reviewed item id at
            // the same index. This call runs whether or not requestWorkItem is null.
            result = mPersistenceServer.ServerElements.AddLinkedWorkItemInBatch(responseElementList
                , reviewingItemIdList
                , linkedWiLinkTypes
                , linkedWiComments);

            // Without a request work item, the per-pair results keep their Failed placeholders,
            // and one more failure entry is appended in the else branch.
            if (requestWorkItem != null)
            {
                try
                {
                    string userName = mPersistenceServer.TfsLoggedInUserInfo.DisplayName;

                    for (int i = 0; i < result.Count; i++)
                    {
                        DebugLogger.LogDebug("Response WI ID for WorkItem ID: " + reviewingItemIdList[i] + "and User: " +
                            userName + " is: " + responseElementList[i].Id);

                        // A failed first link marks the pair, so it is left out of the second
                        // batch and keeps LINK_TO_RESP_WI_API_ERROR.
                        if (result[i].OperationStatus != OperationStatusTypes.Success)
                        {
                            isFailedList[i] = true;
                            batchLinkWorkItemsResult[i] = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.LINK_TO_RESP_WI_API_ERROR);

                            // The message comes from the exception when the persistence layer
                            // returned one, otherwise from the result's own Message.
                            if (result[i].ExceptionObject == null)
                            {
                                batchLinkWorkItemsResult[i].Message = result[i].Message;
                            }
                            else
                            {
                                DebugLogger.LogError(result[i].ExceptionObject);
                                batchLinkWorkItemsResult[i].Message = result[i].ExceptionObject.Message;
                            }

                            DebugLogger.LogDebug("Failed to link response WI: " + responseElementList[i].Id +
                                " for user: " + userName + " with WI: " + reviewingItemIdList[i]);
                            DebugLogger.LogError(batchLinkWorkItemsResult[i].Message);
                        }
                        else
                        {
                            batchLinkWorkItemsResult[i] = new OperationResult(OperationStatusTypes.Success);
                        }
                    }

                    //linking Response WIs with requestWorkitem
                    List<string> reqlinkedWiLinkTypes = new List<string>(), reqlinkedWiComments = new List<string>();
                    List<IServerElement> finalResponseWIList = new List<IServerElement>();
                    List<int> requestWorkItemIdList = new List<int>(), requestLinkIndexList = new List<int>();

                    // Repeats the request work item once per pair that linked successfully, making
                    // it the source element of every link in the second batch.
                    for (int i = 0; i < reviewingItemIdList.Count; i++)
                    {
                        if (!isFailedList[i])
                        {
                            finalResponseWIList.Add(requestWorkItem);
                        }
                    }

                    List<OperationResult> linkfinalResWithreqWIListResults = new List<OperationResult>();

                    if (finalResponseWIList.Count > 0)
                    {
                        // Builds lists parallel to finalResponseWIList: the request-to-response
                        // link type, an empty comment, the response work item id as the link
                        // target and the original pair index. For example, with three pairs where
                        // pair 1 failed, the targets are the response ids of pairs 0 and 2, and
                        // requestLinkIndexList is [0, 2].
                        for (int i = 0; i < responseElementList.Count; i++)
                        {
                            if (!isFailedList[i])
                            {
                                reqlinkedWiLinkTypes.Add(CONST_REQ_TO_RESP_LINK_TYPE);
                                reqlinkedWiComments.Add("");
                                requestWorkItemIdList.Add(responseElementList[i].Id);
                                requestLinkIndexList.Add(i);
                            }
                        }
                        // Second batch: links the request work item to each response work item
                        // that survived the first batch. It is skipped when none did, leaving the
                        // result list empty so the loop below does nothing.
                        linkfinalResWithreqWIListResults = mPersistenceServer.ServerElements.AddLinkedWorkItemInBatch(finalResponseWIList
                        , requestWorkItemIdList
                        , reqlinkedWiLinkTypes
                        , reqlinkedWiComments);
                    }

                    // Second-batch result j belongs to the pair at requestLinkIndexList[j], and is
                    // written to that pair's index. A request-link outcome therefore replaces the
                    // item-link outcome there, and a failure here is reported as
                    // LINK_TO_REQ_WI_API_ERROR.
                    for (int j = 0; j < linkfinalResWithreqWIListResults.Count; j++)
                    {
                        int i = requestLinkIndexList[j];
                        if (linkfinalResWithreqWIListResults[j].OperationStatus != OperationStatusTypes.Success)
                        {
                            batchLinkWorkItemsResult[i] = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.LINK_TO_REQ_WI_API_ERROR);

                            if (linkfinalResWithreqWIListResults[j].ExceptionObject == null)
                            {
                                batchLinkWorkItemsResult[i].Message = linkfinalResWithreqWIListResults[j].Message;
                            }
                            else
                            {
                                DebugLogger.LogError(linkfinalResWithreqWIListResults[j].ExceptionObject);
                                batchLinkWorkItemsResult[i].Message = linkfinalResWithreqWIListResults[j].ExceptionObject.Message;
                            }

                            DebugLogger.LogDebug("Failed to link response WI: " + responseElementList[i].Id +
                                " for user: " + userName + " with req WI: " + requestWorkItem.Id);
                            DebugLogger.LogError(batchLinkWorkItemsResult[i].Message);
                        }
                        else
                        {
                            batchLinkWorkItemsResult[i] = new OperationResult(OperationStatusTypes.Success);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception during result mapping or the second batch appends one
                    // LINK_TO_RESP_WI_API_ERROR entry and writes the exception message to the
                    // entry at index 0.
                    DebugLogger.LogError(ex);
                    batchLinkWorkItemsResult.Add(new OperationResult(OperationStatusTypes.Failed, WAStatusCode.LINK_TO_RESP_WI_API_ERROR));
                    batchLinkWorkItemsResult[0].Message = ex.Message;
                }
            }
            else
            {
                // Reached only when requestWorkItem is null.
                DebugLogger.LogError("Invalid Parameters.");
                batchLinkWorkItemsResult.Add(new OperationResult(OperationStatusTypes.Failed, WAStatusCode.LINK_TO_RESP_WI_API_ERROR));
            }
            DebugLogger.LogDebug("ReviewRepository.LinkWorkItemsWithRespWorkItems::End");

            return batchLinkWorkItemsResult;
        }

        /// <summary>
        /// Creates one response work item per reviewed-item title and fills in each successfully
        /// created one for the logged-in user. The titles, rating, assignee, description, the
        /// serialized response data in the system-info field and the team field are set on the
        /// elements carried in each result's Tag. Returns an empty list when the meta info or the
        /// response item is null.
        /// </summary>
        private List<OperationResult> CreateResponseWorkItems(ReviewMetaInfo reviewMetaInfo, ReviewResponseItem responseItem,
            List<string> reviewingServerElementTitles)
        {
            List<OperationResult> batchCreateRespWITitleResult = new List<OperationResult>();
            if (reviewMetaInfo != null && responseItem != null)
            {
                List<string> linkedWiTitles = new List<string>();
                // Every element is created under the same placeholder title, and the real per-item
                // title is written after creation.
                reviewingServerElementTitles.ForEach(reviewingServerElementTitle => { linkedWiTitles.Add("Feedback Response"); });

                batchCreateRespWITitleResult = mPersistenceServer.ServerElements.BatchCreate(linkedWiTitles);

                // Walks the creation results in order, so result n must belong to title n. The
                // counter also advances on failed creations, which keeps the results aligned with
                // the titles.
                var count = 0;
                batchCreateRespWITitleResult.ForEach(createResult =>
                {
                    string reviewingItemTitle = reviewingServerElementTitles[count];
                    if (createResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        string userName = mPersistenceServer.TfsLoggedInUserInfo.DisplayName;
                        bool isApprover = responseItem.ResponderIsApprover;
                        DebugLogger.LogDebug("Creating response for user: " + userName +
                            (isApprover ? " with as approver" : ""));

                        // The created element travels in the result's Tag, and the edits below are
                        // made on that object.
                        IServerElement responseElement = createResult.Tag as IServerElement;

                        // prepare wi title
                        string reviewRespWITitle = string.Format
                            (CONST_REVIEW_RESP_WORK_ITEM_TITLE, reviewingItemTitle, userName);

                        // Same shortening rule as CreateReviewResponse: the reviewed item's title
                        // loses exactly as many characters as the formatted title exceeds the
                        // limit by.
                        if (reviewRespWITitle.Length > CONST_RESP_WI_TITLE_LENGTH_LIMIT)
                        {
                            int titleDiffLength = reviewRespWITitle.Length - CONST_RESP_WI_TITLE_LENGTH_LIMIT;
                            int propertyCount = reviewingItemTitle.Length;

                            reviewRespWITitle = string.Format
                                (CONST_REVIEW_RESP_WORK_ITEM_TITLE, reviewingItemTitle.Substring(0, propertyCount - titleDiffLength), userName);
                        }

                        responseElement.Title = reviewRespWITitle;
                        // Only an Approved response writes the accepted value; every other
                        // ResponseState, NotRated included, writes the rejected value.
                        responseElement.Properties[CONST_RESP_WI_RATING_FIELD].Value =
                            (responseItem.ResponseState == ResponseState.Approved ? CONST_RESP_ACCEPTED_VALUE : CONST_RESP_REJECTED_VALUE);
                        responseElement.Properties[CONST_ASSIGNED_TO_FIELD].Value = userName;
                        responseElement.Description = responseItem.ResponseContent;

                        // prepare response data object
                        ReviewResponseData responseData = new ReviewResponseData();
                        responseData.ResponderIsApprover = isApprover;
                        responseData.ReAuthenticationRequired = reviewMetaInfo.ReAuthRequired;
                        responseData.ResponseTime = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
                        // Unlike CreateReviewResponse, ResponseTime is always stamped here,
                        // because every item in this batch is treated as answered.
                        string responseDataString = GetResponseDataAsString(responseData);

                        responseElement.Properties[CONST_SYSTEM_INFO_FIELD].Value = responseDataString;

                        // Applied after all other fields are set on the element.
                        mPersistenceServer.SetTeamFieldValue(responseElement);
                    }
                    count++;
                });
            }
            return batchCreateRespWITitleResult;
        }

        /// <summary>
        /// Builds the reviewer view of one feedback request. It validates the request, collects the
        /// source and target review info, lists every current and deleted stakeholder and approver
        /// with per-item rating counts, and sets the overall response state. Every validation
        /// failure throws WebFaultException with HTTP 500 and a WAStatusCode in
        /// ExceptionDetails.Status.
        /// </summary>
        public ReviewersInfoDetails GetReviwersInfo(int requestId)
        {
            DebugLogger.LogDebug("ReviewRepository.GetReviwersInfo::Start");
            ReviewersInfoDetails reviewersInfoDetails = new ReviewersInfoDetails();
            List<string> activeUserNames = new List<string>();
            List<ReviewersInfo> lstReviewersInfo = new List<ReviewersInfo>();
            if (requestId > 0)
            {
                // Fetches only the request work item; a null or empty answer means the id does not
                // resolve and is reported as INVALID_LINK_IDS.
                IServerElementBase[] existingElements = mPersistenceServer.ServerElements.Get(new int[] { requestId }, true, true, true, null, true, true);
                if (existingElements == null || existingElements.Length < 1)
                {
                    ExceptionDetails details = new ExceptionDetails();
                    details.Status = (int)WAStatusCode.INVALID_LINK_IDS;
                    DebugLogger.LogDebug("ReviewRepository.GetReviwersInfo::End");
                    throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.InternalServerError);
                }
                IServerElement serverElementObj = (IServerElement)existingElements[0];
                ReviewMetaInfo reviewMetaInfo = GetReviewMetaInfoFromMongo(requestId, false);
                // The meta info must exist and have an Items list, plus at least one of the
                // Approvers or StakeHolders lists, because the counts below read Items.Count for
                // every reviewer.
                if (reviewMetaInfo == null || reviewMetaInfo.Items == null || (reviewMetaInfo.Approvers == null && reviewMetaInfo.StakeHolders == null))
                {
                    DebugLogger.LogDebug("Feedback Request with id: " + serverElementObj.Id + " did not have valid meta info");
                    ExceptionDetails details = new ExceptionDetails()
                    {
                        Status = (int)WAStatusCode.INVALID_REVIEW_METAINFO,
                        Details = "Feedback Request with id: " + serverElementObj.Id + " did not have valid meta info",
                    };
                    DebugLogger.LogDebug("ReviewRepository.GetReviwersInfo::End");
                    throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.InternalServerError);
                }
                // An explicit IsCancelled of true counts as cancelled. When IsCancelled is unset,
                // the work item being in the failed state also counts as cancelled; an explicit
                // false is never overridden by the state.
                if ((reviewMetaInfo.IsCancelled == true) || (serverElementObj.State == CONST_REVIEW_FAILED_STATE_VALUE && reviewMetaInfo.IsCancelled == null))
                {
                    ExceptionDetails details = new ExceptionDetails();
                    details.Status = (int)WAStatusCode.CANCEL_RVW;
                    DebugLogger.LogDebug("ReviewRepository.GetReviwersInfo::Review Request is canceled");
                    DebugLogger.LogDebug("ReviewRepository.GetReviwersInfo::End");
                    throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.InternalServerError);
                }
                else
                {
                    if (reviewMetaInfo.SorurceReviewInfo != null)
                    {
                        // The inner null check repeats the outer one. Each creator name is
                        // gathered once into activeUserNames for the single account lookup after
                        // the main branch.
                        reviewersInfoDetails.SorurceReviewInfo = reviewMetaInfo.SorurceReviewInfo;
                        if (reviewMetaInfo.SorurceReviewInfo != null)
                        {
                            if (!string.IsNullOrEmpty(reviewMetaInfo.SorurceReviewInfo.CreatedBy) && !activeUserNames.Contains(reviewMetaInfo.SorurceReviewInfo.CreatedBy))
                            {
                                activeUserNames.Add(reviewMetaInfo.SorurceReviewInfo.CreatedBy);
                            }
                            DateTime parsedDateTime;
                            // The date string is parsed with the current culture, converted to UTC
                            // and rewritten in invariant-culture form, MM/dd/yyyy HH:mm:ss. A
                            // value that does not parse is left as it was. A parsed value with no
                            // offset is treated as local time by ToUniversalTime.
                            if (DateTime.TryParse(reviewersInfoDetails.SorurceReviewInfo.CreatedDate, out parsedDateTime))
                            {
                                parsedDateTime = parsedDateTime.ToUniversalTime();
                                reviewersInfoDetails.SorurceReviewInfo.CreatedDate = parsedDateTime.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                    }
                    // Null entries in TargetReviewsInfo are skipped; the other entries get the
                    // same creator collection and date normalization as the source review.
                    if (reviewMetaInfo.TargetReviewsInfo != null && reviewMetaInfo.TargetReviewsInfo.Count > 0)
                    {
                        reviewersInfoDetails.TargetReviewsInfo = reviewMetaInfo.TargetReviewsInfo;
                        for (int v = 0; v < reviewersInfoDetails.TargetReviewsInfo.Count; v++)
                        {
                            ReviewCreatedInfo targetReviewInfo = reviewersInfoDetails.TargetReviewsInfo[v];
                            if (targetReviewInfo != null)
                            {
                                if (!string.IsNullOrEmpty(targetReviewInfo.CreatedBy) && !activeUserNames.Contains(targetReviewInfo.CreatedBy))
                                {
                                    activeUserNames.Add(targetReviewInfo.CreatedBy);
                                }
                                DateTime parsedDateTime;
                                if (DateTime.TryParse(targetReviewInfo.CreatedDate, out parsedDateTime))
                                {
                                    parsedDateTime = parsedDateTime.ToUniversalTime();
                                    targetReviewInfo.CreatedDate = parsedDateTime.ToString(CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }
                    // Reviewers are listed as stakeholders, then deleted stakeholders, deleted
                    // approvers and approvers. Each gets TotalCount equal to the request's item
                    // count. ReviewCompleted is true only when UserBasedStateInfo has a Completed
                    // entry with that reviewer's id.
                    if (reviewMetaInfo.StakeHolders != null)
                    {
                        foreach (UserInfo user in reviewMetaInfo.StakeHolders)
                        {
                            lstReviewersInfo.Add(new ReviewersInfo()
                            {
                                Id = user.Id,
                                Name = user.Name,
                                EmailAddress = user.EmailId,
                                ReviewerType = ReviewerType.StakeHolder,
                                TotalCount = reviewMetaInfo.Items.Count,
                                ReviewCompleted = reviewMetaInfo.UserBasedStateInfo == null ? false : reviewMetaInfo.UserBasedStateInfo.Exists(reviewer => reviewer.ReviewerId == user.Id && reviewer.State == ReviewStates.Completed),
                                IsDeletedUser = false
                            }
                            );
                        }
                    }
                    // Deleted reviewers stay in the list with IsDeletedUser set, so their past
                    // ratings are still counted below.
                    if (reviewMetaInfo.DeletedStakeHolders != null)
                    {
                        foreach (UserInfo user in reviewMetaInfo.DeletedStakeHolders)
                        {
                            lstReviewersInfo.Add(new ReviewersInfo()
                            {
                                Id = user.Id,
                                Name = user.Name,
                                EmailAddress = user.EmailId,
                                ReviewerType = ReviewerType.StakeHolder,
                                TotalCount = reviewMetaInfo.Items.Count,
                                ReviewCompleted = reviewMetaInfo.UserBasedStateInfo == null ? false : reviewMetaInfo.UserBasedStateInfo.Exists(reviewer => reviewer.ReviewerId == user.Id && reviewer.State == ReviewStates.Completed),
                                IsDeletedUser = true
                            }
                            );
                        }
                    }
                    if (reviewMetaInfo.DeletedApprovers != null)
                    {
                        foreach (UserInfo user in reviewMetaInfo.DeletedApprovers)
                        {
                            lstReviewersInfo.Add(new ReviewersInfo()
                            {
                                Id = user.Id,
                                Name = user.Name,
                                EmailAddress = user.EmailId,
                                ReviewerType = ReviewerType.Approver,
                                TotalCount = reviewMetaInfo.Items.Count,
                                ReviewCompleted = reviewMetaInfo.UserBasedStateInfo == null ? false : reviewMetaInfo.UserBasedStateInfo.Exists(reviewer => reviewer.ReviewerId == user.Id && reviewer.State == ReviewStates.Completed),
                                IsDeletedUser = true
                            }
                            );
                        }
                    }
                    if (reviewMetaInfo.Approvers != null)
                    {
                        foreach (UserInfo user in reviewMetaInfo.Approvers)
                        {
                            lstReviewersInfo.Add(new ReviewersInfo()
                            {
                                Id = user.Id,
                                Name = user.Name,
                                EmailAddress = user.EmailId,
                                ReviewerType = ReviewerType.Approver,
                                TotalCount = reviewMetaInfo.Items.Count,
                                ReviewCompleted = reviewMetaInfo.UserBasedStateInfo == null ? false : reviewMetaInfo.UserBasedStateInfo.Exists(reviewer => reviewer.ReviewerId == user.Id && reviewer.State == ReviewStates.Completed),
                                IsDeletedUser = false
                            }
                            );
                        }
                    }
                    // A null list counts as zero; deleted reviewers are not included in either
                    // number.
                    int noOfApprovers = reviewMetaInfo.Approvers?.Count ?? 0;
                    int noOfStakeHolders = reviewMetaInfo.StakeHolders?.Count ?? 0;

                    // The per-reviewer counts below are written into lstReviewersInfo, while the
                    // state calculation further down is given this separately built list.
                    List<ReviewersInfo> lstReviewersInfoAggregate = GetReviwersInfo(reviewMetaInfo);
                    IEnumerable<KeyValuePair<ReviewItemInfo, List<ReviewResponseMetaInfo>>> responseMetaInfoListForAllItemsInReview =
                        GetReviewResponseMetaInfosOfAllItems(reviewMetaInfo, null, false);
                    bool isRejected = false;
                    bool isReviewerApproved = false;
                    // Walks each item with its responses. The item contributes one count per
                    // listed reviewer, provided that item's response list is not null.
                    foreach (KeyValuePair<ReviewItemInfo, List<ReviewResponseMetaInfo>> responseMetaInfoListForItem in responseMetaInfoListForAllItemsInReview)
                    {
                       
                        ReviewItemInfo reviewItemInfo = responseMetaInfoListForItem.Key;
                        foreach (ReviewersInfo reviewerInfo in lstReviewersInfo)
                            {
                            List<ReviewResponseMetaInfo> responseMetaInfos = responseMetaInfoListForItem.Value;
                            if (responseMetaInfos != null)
                            {
                                // A response is matched to a reviewer by both the reviewed item id
                                // and the responder id. Only responses marked Responded count
                                // toward Approved or Rejected; a responded rating that is neither
                                // adds to no counter.
                                ReviewResponseMetaInfo responseMetaInfo = responseMetaInfos.Find(r => r.ReviewingWorkItemId == reviewItemInfo.ItemId && r.ResponderId == reviewerInfo.Id);
                                if (responseMetaInfo != null && responseMetaInfo.Responded)
                                {
                                    if (responseMetaInfo.ResponderRating == ResponseState.Approved)
                                    {
                                        reviewerInfo.ApprovedCount++;
                                    }
                                    if (responseMetaInfo.ResponderRating == ResponseState.Rejected)
                                    {
                                        reviewerInfo.RejectedCount++;
                                    }
                                }
                                else
                                {
                                    // Having no response, or an unanswered one, counts as not
                                    // rated for that item.
                                    reviewerInfo.NotRatedCount++;
                                }
                            }
                        }

                        // isReviewerApproved works as a stop flag. When any response on any item
                        // has a Rejected rating, the state is set to the rejected value and is no
                        // longer recomputed for later items. Until then, the state is recomputed
                        // after each item.
                        if (!isReviewerApproved)
                        {
                            foreach (ReviewResponseMetaInfo responseMetaInfo in responseMetaInfoListForItem.Value)
                            {
                                if (responseMetaInfo != null && responseMetaInfo.ResponderRating == ResponseState.Rejected)
                                {
                                    isRejected = true;
                                    isReviewerApproved = true;
                                    break;
                                }
                            }

                            if (isRejected)
                            {
                                reviewersInfoDetails.ReviewResponseState = CONST_RESP_REJECTED_HISTORY_VALUE;
                            }
                            else
                            {
                                reviewersInfoDetails.ReviewResponseState = GetReviewResponseState(lstReviewersInfoAggregate, noOfApprovers, noOfStakeHolders);
                            }
                        }
                    }
                }

            }
            else
            {
                // A requestId of zero or less is rejected before anything is fetched.
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                ExceptionDetails details = new ExceptionDetails();
                details.Status = (int)WAStatusCode.INVALID_PARAMETERS;
                DebugLogger.LogDebug("ReviewRepository.GetReviwersInfo::End");
                throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.InternalServerError);
            }
            // One lookup resolves all collected creator display names. When it returns nothing,
            // CreatedBy values stay as plain display names.
            List<TfsUserInfo> tfsUsersInfo = mPersistenceServer.GetTfsUsersByDisplayNames(activeUserNames.ToArray());
            if (tfsUsersInfo != null && tfsUsersInfo.Count > 0)
            {
                if (reviewersInfoDetails.SorurceReviewInfo != null)
                {
                    foreach (TfsUserInfo tfsUserInfo in tfsUsersInfo)
                    {
                        if (tfsUserInfo != null)
                        {
                            // Display names are compared case-insensitively. Once a match replaces
                            // CreatedBy with JSON text, later users no longer compare equal to it,
                            // so the first match wins.
                            if (tfsUserInfo.DisplayName.ToLower() == reviewersInfoDetails.SorurceReviewInfo.CreatedBy?.ToLower())
                            {
                                string accountName = tfsUserInfo.DisplayName + " (" + tfsUserInfo.AccountName + ")";
                                var userInfo = new JObject(
                                new JProperty("createdBy", tfsUserInfo.DisplayName), new JProperty("accountName", accountName));
                                reviewersInfoDetails.SorurceReviewInfo.CreatedBy = userInfo.ToString();
                            }
                        }
                    }
                }
                if (reviewersInfoDetails.TargetReviewsInfo != null)
                {
                    for (int w = 0; w < reviewersInfoDetails.TargetReviewsInfo.Count; w++)
                    {
                        ReviewCreatedInfo reviewCreatedInfo = reviewersInfoDetails.TargetReviewsInfo[w];
                        if (reviewCreatedInfo != null)
                        {
                            // Picks the first returned user whose display name matches the target
                            // creator, ignoring case; unmatched entries keep their plain name.
                            TfsUserInfo tfsUserInfo = tfsUsersInfo.FirstOrDefault(u =>
                            {
                                return u.DisplayName.ToLower() == reviewCreatedInfo.CreatedBy?.ToLower();
                            });
                            if (tfsUserInfo != null)
                            {
                                string accountName = tfsUserInfo.DisplayName + " (" + tfsUserInfo.AccountName + ")";
                                var userInfo = new JObject(
                                    new JProperty("createdBy", tfsUserInfo.DisplayName), new JProperty("accountName", accountName));
                                reviewCreatedInfo.CreatedBy = userInfo.ToString();
                            }
                        }
                    }
                }
            }
            // The list carries the counts accumulated above, including those of deleted reviewers.
            reviewersInfoDetails.ReviewersInfo = lstReviewersInfo;
            DebugLogger.LogDebug("ReviewRepository.GetReviwersInfo::End");
            return reviewersInfoDetails;
        }
        /// <summary>
        /// Reduces per-reviewer counts to a state string. Totals are summed separately over
        /// approvers and stakeholders, and the state is re-evaluated after each reviewer is added.
        /// The answer therefore reflects the full totals unless a rejection stops the loop early.
        /// noOfApprovers and noOfStakeHolders choose the branch; the list supplies the counts.
        /// </summary>
        public string GetReviewResponseState(List<ReviewersInfo> lstReviewersInfo, int noOfApprovers, int noOfStakeHolders)
        {
            DebugLogger.LogDebug("ReviewRepository.GetReviewResponseState::Start");
            // A null or empty list returns this accepted value without any checks.
            string stateOfReview = CONST_RESP_ACCEPTED_HISTORY_VALUE;
            int approvers_StakeHolders_Completedreview_Count = 0, noOfApproversItemsCount = 0;
            int noOfApproversApprovedCount = 0, noOfApproversRejectedCount = 0, noOfApproversNotRatedCount = 0;
            int noOfStakeHoldersItemcount = 0, noOfStakeHoldersApprovedCount = 0, noOfStakeHoldersNotRatedCount = 0;
            if (lstReviewersInfo != null && lstReviewersInfo.Count > 0)
            {
                for (int x = 0; x < lstReviewersInfo.Count; x++)
                {

                    ReviewersInfo reviewerInfo = lstReviewersInfo[x];
                    if (reviewerInfo.ReviewerType == ReviewerType.Approver)
                    {
                        noOfApproversItemsCount = noOfApproversItemsCount + reviewerInfo.TotalCount;
                        noOfApproversApprovedCount = noOfApproversApprovedCount + reviewerInfo.ApprovedCount;
                        noOfApproversRejectedCount = noOfApproversRejectedCount + reviewerInfo.RejectedCount;
                        noOfApproversNotRatedCount = noOfApproversNotRatedCount + reviewerInfo.NotRatedCount;
                    }
                    else if (reviewerInfo.ReviewerType == ReviewerType.StakeHolder)
                    {
                        noOfStakeHoldersItemcount = noOfStakeHoldersItemcount + reviewerInfo.TotalCount;
                        noOfStakeHoldersApprovedCount = noOfStakeHoldersApprovedCount + reviewerInfo.ApprovedCount;
                        noOfStakeHoldersNotRatedCount = noOfStakeHoldersNotRatedCount + reviewerInfo.NotRatedCount;
                        // Only stakeholders add to this completed counter, which is later compared
                        // with noOfStakeHolders.
                        if (reviewerInfo.ReviewCompleted)
                        {
                            approvers_StakeHolders_Completedreview_Count = approvers_StakeHolders_Completedreview_Count + 1;
                        }
                    }
                    // Approvers pass only when every approver-item slot is approved. For example,
                    // two approvers and three items give six slots, so six approvals are needed;
                    // five approvals and one not-rated slot fail. A responded rating that is
                    // neither Approved nor Rejected also prevents a pass, because it leaves
                    // approved below the slot total.
                    bool isApproved_ApproversCondition = (noOfApproversApprovedCount > 0 && noOfApproversApprovedCount == noOfApproversItemsCount && noOfApproversRejectedCount == 0 && noOfApproversNotRatedCount == 0);
                    bool isApproved_IndividualNStakeHoldersCondition = (noOfStakeHoldersApprovedCount > 0 && noOfStakeHoldersApprovedCount == noOfStakeHoldersItemcount && noOfStakeHoldersNotRatedCount == 0);
                    bool isPartialCompleted_IndividualNStakeHoldersCondition = (noOfStakeHoldersApprovedCount > 0 && noOfStakeHoldersNotRatedCount > 0);
                    bool isRejected_ApproversCondition = noOfApproversRejectedCount > 0; //atleast one response rejected
                    bool isCompleted_IndividualNStakeHoldersCondition = (approvers_StakeHolders_Completedreview_Count == noOfStakeHolders);
                    // Any rejection by an approver decides the result at once, and the remaining
                    // reviewers are not examined.
                    if (isRejected_ApproversCondition)
                    {
                        stateOfReview = CONST_RESP_REJECTED_HISTORY_VALUE;
                        break;
                    }
                    else if (noOfApprovers > 0 && noOfStakeHolders > 0)
                    {
                        // With both approvers and stakeholders, the result is accepted only if all
                        // approvers approved every item and the stakeholders either approved every
                        // item or all marked the review completed. Anything else is Incomplete.
                        if (isApproved_ApproversCondition)
                        {
                            if (isApproved_IndividualNStakeHoldersCondition || isCompleted_IndividualNStakeHoldersCondition)
                            {
                                stateOfReview = CONST_RESP_ACCEPTED_HISTORY_VALUE;
                            }
                            else
                            {
                                stateOfReview = "Incomplete";
                            }
                        }
                        else
                        {
                            stateOfReview = "Incomplete";
                        }
                    }
                    else if (noOfApprovers == 0 && noOfStakeHolders > 0)
                    {
                        // With stakeholders only, full approval gives CONST_RESPONDER_REVIEWED.
                        // Otherwise the result is Complete when every stakeholder marked the
                        // review completed, and Incomplete when not. The partial-approval branch
                        // leads to the same two outcomes.
                        if (isApproved_IndividualNStakeHoldersCondition)
                        {
                            stateOfReview = CONST_RESPONDER_REVIEWED;
                        }
                        else if (isPartialCompleted_IndividualNStakeHoldersCondition)
                        {
                            if (isCompleted_IndividualNStakeHoldersCondition)
                            {
                                stateOfReview = "Complete";
                            }
                            else
                            {
                                stateOfReview = "Incomplete";
                            }
                        }
                        else if (isCompleted_IndividualNStakeHoldersCondition)
                        {
                            stateOfReview = "Complete";
                        }
                        else
                        {
                            stateOfReview = "Incomplete";
                        }
                    }
                    else
                    {
                        // Covers approvers only and also zero of both; the result is accepted only
                        // under the full-approval rule for approvers.
                        if (isApproved_ApproversCondition)
                        {
                            stateOfReview = CONST_RESP_ACCEPTED_HISTORY_VALUE;
                        }
                        else
                        {
                            stateOfReview = "Incomplete";
                        }
                    }
                }
            }
            DebugLogger.LogDebug("ReviewRepository.GetReviewResponseState::End");
            // Holds the value from the last evaluation, the rejected value after an early break,
            // or the initial accepted value for an empty list.
            return stateOfReview;
        }
    }//End of class 
}//End of name space
