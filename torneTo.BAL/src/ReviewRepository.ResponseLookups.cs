/*
 * Reads review responses that are stored as Mongo meta documents and turns them into
 * ReviewResponseItem lists for callers. Each public entry point checks its ids first and then
 * loads the review or work item through mPersistenceServer.ServerElements.Get. On bad input or a
 * missing element it throws a WebFaultException whose ExceptionDetails carries a WorkflowState
 * status, always with HTTP 500. GetResponsesFromMongo also requires valid review meta info before
 * it hands off to GetReviewResponseItemsOfReviewingItem. That method queries a response collection
 * through GetReviewResponsesForWorkItemId and, in work-item-fields mode, merges in comments from
 * the primary collection. GetAllReviewMacrosInfo is a separate query that loads macro meta
 * documents by collection id.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using WorkflowState = torneTo.Web.Common.WorkflowState;

namespace torneTo.BAL
{
    /// <summary>
    /// Class for review related functionality using TFS
    /// </summary>
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Get Review Responses. This is optimized to read a single review response meta data
        /// </summary>
        /// <param name="reviewId">Review Id</param>
        /// <param name="workItemId">Reviewing Work Item id</param>
        /// <param name="isWorkItemFieldsResponseMetaInfo">property to request responses for workitem fields meta or primary meta</param>
        /// <returns></returns>
        public async Task<List<ReviewResponseItem>> GetResponsesFromMongo(int reviewId, int workItemId, bool isWorkItemFieldsResponseMetaInfo)
        {
            DebugLogger.LogDebug("ReviewRepository.GetResponsesFromMongo::Start");

            List<ReviewResponseItem> reviewResponseItems = null;

            // Both ids must be positive. A zero or negative value for either one goes to the final
            // else branch, which throws with the InvalidParameters status.
            if (reviewId > 0 && workItemId > 0)
            {
                // Validate Request
                IServerElementBase[] serverElements = this.mPersistenceServer.ServerElements.Get(
                    new int[1] { reviewId }, true, true, true, null, true, true);

                // Get receives a one-element id array, so only the first returned element is
                // checked. It must implement IServerElement; a null result, an empty array or
                // another element type throws FeedbackRequestNotFound.
                if (serverElements != null && serverElements.Length != 0 && serverElements[0] is IServerElement)
                {
                    IServerElement requestWorkItem = serverElements[0] as IServerElement;

                    // The review's meta info must exist with non-null Items and Approvers. The
                    // responses read below are only returned when the review itself has usable
                    // meta data.
                    ReviewMetaInfo reviewMetaInfo = this.GetReviewMetaInfoFromMongo(reviewId, false);
                    if (reviewMetaInfo == null || reviewMetaInfo.Items == null || reviewMetaInfo.Approvers == null)
                    {
                        DebugLogger.LogDebug("Feedback Request with id: " + requestWorkItem.Id.ToString() + " did not have valid meta info");

                        // Unlike the other failure paths, this one also fills Details, using the
                        // id of the loaded work item rather than the reviewId argument.
                        ExceptionDetails reviewException = new ExceptionDetails() { Status = (int)WorkflowState.MetaInfoNotFound, Details = "Feedback Request with id: " + requestWorkItem.Id.ToString() + " did not have valid meta info" };

                        DebugLogger.LogDebug("ReviewRepository.GetResponsesFromMongo::End");

                        // Every failure in this method uses HTTP 500, so callers must read
                        // ExceptionDetails.Status to tell the cases apart.
                        throw new WebFaultException<ExceptionDetails>(reviewException, System.Net.HttpStatusCode.InternalServerError);
                    }

                    // The flag is passed through unchanged. It selects the work-item-fields
                    // collection or the primary response collection in
                    // GetReviewResponsesForWorkItemId.
                    reviewResponseItems = GetReviewResponseItemsOfReviewingItem(reviewId, workItemId, isWorkItemFieldsResponseMetaInfo);
                }
                else
                {
                    DebugLogger.LogInfo("Failed to get request work item");

                    ExceptionDetails responseException = new ExceptionDetails();
                    responseException.Status = (int)WorkflowState.FeedbackRequestNotFound;

                    DebugLogger.LogDebug("ReviewRepository.GetResponsesFromMongo::End");

                    throw new WebFaultException<ExceptionDetails>(responseException, System.Net.HttpStatusCode.InternalServerError);
                }
            }
            else
            {
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);

                ExceptionDetails invalidParameterException = new ExceptionDetails();
                invalidParameterException.Status = (int)WorkflowState.InvalidParameters;

                DebugLogger.LogDebug("ReviewRepository.GetResponsesFromMongo::End");

                throw new WebFaultException<ExceptionDetails>(invalidParameterException, System.Net.HttpStatusCode.InternalServerError);
            }

            // Only the success path reaches this point, because every other branch throws before
            // it.
            DebugLogger.LogDebug("ReviewRepository.GetResponsesFromMongo::End");
            return reviewResponseItems;
        }

        /// <summary>
        /// GetAllReviewResponsesAgainstWorkitem
        /// </summary>
        /// <param name="workItemId">Request Work Item Id</param>
        /// <returns></returns>
        public async Task<List<ReviewResponseItem>> GetAllReviewResponsesAgainstWorkitem(int workItemId)
        {
            DebugLogger.LogStart("ReviewRepository", "GetAllReviewResponsesAgainstWorkitem");

            List<ReviewResponseItem> reviewResponseList = null;

            // A workItemId of zero or less skips the lookup and throws InvalidParameters.
            if (workItemId > 0)
            {
                IServerElementBase[] serverElements = this.mPersistenceServer.ServerElements.Get(
                    new int[1] { workItemId }, true, true, true, null, true, true);


                // A null result, an empty array or an element that is not an IServerElement throws
                // with the ReviewingwItemNotFound status.
                if (serverElements != null && serverElements.Length != 0 && serverElements[0] is IServerElement)
                {
                    IServerElement requestWorkItem = serverElements[0] as IServerElement;

                    // If the loaded element's Id differs from the requested id, nothing is thrown.
                    // The method then returns null instead of a list, so callers must handle a
                    // null result.
                    if (requestWorkItem != null && requestWorkItem.Id == workItemId)
                    {
                        // The lookup of the responses themselves is delegated. The true argument
                        // is passed as given.
                        reviewResponseList = GetAllResponsesAgainstWorkitem(workItemId, true);
                    }
                }
                else
                {
                    DebugLogger.LogInfo("Failed to get reviewing work item");

                    ExceptionDetails responseException = new ExceptionDetails();
                    responseException.Status = (int)WorkflowState.ReviewingwItemNotFound;

                    DebugLogger.LogEnd("ReviewRepository", "GetAllReviewResponsesAgainstWorkitem");

                    throw new WebFaultException<ExceptionDetails>(responseException, System.Net.HttpStatusCode.InternalServerError);
                }
            }
            else
            {
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);

                ExceptionDetails invalidParameterException = new ExceptionDetails();
                invalidParameterException.Status = (int)WorkflowState.InvalidParameters;

                DebugLogger.LogEnd("ReviewRepository", "GetAllReviewResponsesAgainstWorkitem");

                throw new WebFaultException<ExceptionDetails>(invalidParameterException, System.Net.HttpStatusCode.InternalServerError);
            }

            DebugLogger.LogEnd("ReviewRepository", "GetAllReviewResponsesAgainstWorkitem");
            return reviewResponseList;
        }

        /// <summary>
        /// Get filtered and paged review responses of a review
        /// </summary>
        /// <param name="responseParam">Filter parameters holding the review id</param>
        /// <returns></returns>
        public ReviewResponseItemFilteredCollection GetAllFilteredReviewResponses(ResponseMetaInfoFilterParam responseParam)
        {
            DebugLogger.LogStart("ReviewRepository", "GetAllFilteredReviewResponses");
            ReviewResponseItemFilteredCollection reviewResponseFilteredCollection = null;

            // A null parameter object or a ReviewId of zero or less is rejected before any server
            // lookup, with the InvalidParameters status.
            if (responseParam == null || responseParam.ReviewId <= 0)
            {
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);

                ExceptionDetails invalidParameterException = new ExceptionDetails();
                invalidParameterException.Status = (int)WorkflowState.InvalidParameters;

                DebugLogger.LogEnd("ReviewRepository", "GetAllFilteredReviewResponses");

                throw new WebFaultException<ExceptionDetails>(invalidParameterException, System.Net.HttpStatusCode.InternalServerError);
            }
            int reviewId = responseParam.ReviewId;

            // The review is loaded by id only to confirm that it exists. Filtering and paging
            // happen entirely in GetAllFilteredPageReviewResponses, which receives the full
            // parameter object.
            IServerElementBase[] serverElements = this.mPersistenceServer.ServerElements.Get(
                     new int[1] { reviewId }, true, true, true, null, true, true);


            if (serverElements != null && serverElements.Length != 0 && serverElements[0] is IServerElement)
            {
                IServerElement requestWorkItem = serverElements[0] as IServerElement;

                // As in the method above, an Id mismatch leaves the result null and no exception
                // is raised.
                if (requestWorkItem != null && requestWorkItem.Id == reviewId)
                {
                    reviewResponseFilteredCollection = GetAllFilteredPageReviewResponses(responseParam);
                }
            }
            else
            {
                DebugLogger.LogInfo("Failed to get reviewing work item");

                ExceptionDetails responseException = new ExceptionDetails();
                responseException.Status = (int)WorkflowState.ReviewingwItemNotFound;

                DebugLogger.LogEnd("ReviewRepository", "GetAllFilteredReviewResponses");

                // A failed lookup reuses the ReviewingwItemNotFound status, even though the id
                // being checked here is a review id.
                throw new WebFaultException<ExceptionDetails>(responseException, System.Net.HttpStatusCode.InternalServerError);
            }

            DebugLogger.LogEnd("ReviewRepository", "GetAllFilteredReviewResponses");
            return reviewResponseFilteredCollection;
        }

        /// <summary>
        /// Get Review Response Items for work item id
        /// </summary>
        /// <param name="reviewId">Review id</param>
        /// <param name="workItemId">Work Item id</param>
        /// <param name="isWorkItemFieldsResponseMetaInfo">property to request responses for workitem fields meta or primary meta</param>
        /// <returns></returns>
        public List<ReviewResponseItem> GetReviewResponseItemsOfReviewingItem(int reviewId, int workItemId, bool isWorkItemFieldsResponseMetaInfo)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewResponseItemsOfReviewingItem");

            var responseItems = new List<ReviewResponseItem>();

            // These are the response records for this review and reviewing item. They come from
            // the collection chosen by the flag, and they are the records mapped into response
            // items further down.
            var reviewResponseMetaInfos = GetReviewResponsesForWorkItemId(reviewId, workItemId, isWorkItemFieldsResponseMetaInfo);
            List<ReviewResponseItem> commentsReviewResponseItem = null;

            if (isWorkItemFieldsResponseMetaInfo)
            {
                // In work-item-fields mode, the primary collection is also read, and the Comments
                // list of each response marked IsCommented is collected. Only the first such list
                // is used below; any further commented records are ignored.
                var commentsToAppendInNextIteration = GetReviewResponsesForWorkItemId(reviewId, workItemId, false).Where(obj => obj.IsCommented == true).Select(obj => obj.ReviewResponseData.Comments).ToList();

                if (commentsToAppendInNextIteration != null && commentsToAppendInNextIteration.Count > 0)
                {
                    commentsReviewResponseItem = commentsToAppendInNextIteration[0];
                }

                if (commentsReviewResponseItem != null && commentsReviewResponseItem.Count > 0)
                {
                    // The primary comments are appended to the first commented fields response.
                    // This changes the fetched record in memory only; nothing is written back to
                    // Mongo.
                    var reviewResponse = reviewResponseMetaInfos.FirstOrDefault(obj => obj.IsCommented == true);

                    if (reviewResponse != null)
                    {
                        reviewResponse.ReviewResponseData.Comments.AddRange(commentsReviewResponseItem);
                    }
                    else
                    {
                        // If no fields response is commented, the first record receives the
                        // comments and is marked commented. Example: the primary collection has
                        // one commented response with 2 comments and the fields collection has 3
                        // uncommented responses; the first fields response then carries those 2
                        // comments and the other two carry none.
                        var firstRecord = reviewResponseMetaInfos.FirstOrDefault();

                        if (firstRecord != null)
                        {
                            firstRecord.IsCommented = true;
                            // The list is assigned rather than copied, so this record and
                            // commentsReviewResponseItem refer to the same list object.
                            firstRecord.ReviewResponseData.Comments = commentsReviewResponseItem;
                        }
                    }
                }
            }

            if (reviewResponseMetaInfos != null && reviewResponseMetaInfos.Count > 0)
            {
                foreach (var responseInfo in reviewResponseMetaInfos)
                {
                    if (responseInfo != null)
                    {
                        ResponseState responseType = responseInfo.ResponderRating;
                        // These defaults apply when a response has no ReviewResponseData. The time
                        // then becomes DateTime.MaxValue formatted with the invariant culture, and
                        // ResponderIsApprover stays false.
                        string responseDate = DateTime.MaxValue.ToString(CultureInfo.InvariantCulture);
                        ResponseCustomStateInfo customStateInfo = new ResponseCustomStateInfo();
                        bool responderIsApprover = false;
                        List<ReviewResponseItem> reviewCommentsItem = null;
                        // Time, custom state, approver flag and comments are all taken together
                        // from ReviewResponseData when it is present.
                        if (responseInfo.ReviewResponseData is not null)
                        {
                            responseDate = responseInfo.ReviewResponseData.ResponseTime;
                            customStateInfo = responseInfo.ReviewResponseData.ResponseCustomStateInfos;
                            responderIsApprover = responseInfo.ReviewResponseData.ResponderIsApprover;
                            reviewCommentsItem = responseInfo.ReviewResponseData.Comments;
                        }

                        // DiscussionCount reads Discussions.Count with no null check, while
                        // LinkCount falls back to 0 when the link collection is null.
                        // ResponseCustomState becomes an empty string when the custom state info
                        // is null.
                        responseItems.Add(new ReviewResponseItem
                        {
                            ResponseItemId = responseInfo.ResponseId,
                            Responder = responseInfo.CreatedBy,
                            ResponseContent = responseInfo.Description,
                            ResponseState = responseType,
                            ResponderIsApprover = responderIsApprover,
                            ResponseTime = responseDate,
                            ResponseCustomState = customStateInfo is not null ? customStateInfo.ResponseCustomState : string.Empty,
                            ResponseComments = reviewCommentsItem,
                            ReviewingWorkItemId = workItemId,
                            DataToHighlight = responseInfo.DataToHighlight,
                            DiscussionCount = (responseInfo.Discussions).Count,
                            LinkCount = (responseInfo.ReviewLinkMetaInfoCollection != null) ? (responseInfo.ReviewLinkMetaInfoCollection).Count : 0
                        }); ;
                    }
                }
            }
            else if (commentsReviewResponseItem != null && commentsReviewResponseItem.Count > 0)
            {
                // This branch runs only when no response records were found but merged comments
                // exist, which can only happen in work-item-fields mode. A placeholder item with
                // ResponseItemId 0 and NotRated state is added so the comments are not lost.
                ResponseState responseType = ResponseState.NotRated;

                responseItems.Add(new ReviewResponseItem
                {
                    ResponseItemId = 0,
                    Responder = null,
                    ResponseContent = null,
                    ResponseState = responseType,
                    ResponderIsApprover = false,
                    ResponseTime = null,
                    ResponseCustomState = null,
                    ResponseComments = commentsReviewResponseItem,
                    ReviewingWorkItemId = workItemId,
                    DataToHighlight = null,
                    DiscussionCount = 0
                });
            }

            DebugLogger.LogEnd("ReviewRepository", "GetReviewResponseItemsOfReviewingItem");
            // If there are no response records and no merged comments, the method returns an empty
            // list rather than null.
            return responseItems;
        }

        /// <summary>
        /// Get all review response that as attached to a reviewing item
        /// </summary>
        /// <param name="reviewId"></param>
        /// <param name="workItemId"></param>
        /// <param name="isWorkItemFieldsResponseMetaInfo">property to request responses for workitem fields meta or primary meta</param>
        /// <returns></returns>
        [SuppressMessage("Style", "IDE0011:Add braces", Justification = "Refactor")]
        private List<ReviewResponseMetaInfo> GetReviewResponsesForWorkItemId(int reviewId, int workItemId, bool isWorkItemFieldsResponseMetaInfo)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewResponsesForWorkItemId");

            // The sort list is left empty, so the records come back in whatever order
            // MongoSearchHelper returns them.
            List<string> sortOrders = new List<string>();
            // The search parts alternate between parameters and AndAlso operators, giving
            // ProjectId equal to this repository's mProjectId AND ReviewId equal to reviewId AND
            // ReviewingWorkItemId equal to workItemId.
            List<ISearchPart> searchClauses = new List<ISearchPart>()
            {
                new SearchParam()
                {
                    Name = "ProjectId",
                    Value = this.mProjectId,
                    Operator = OperatorInParam.Equal,
                    TypeofValue = typeof(string)
                },
                new SearchOperator()
                {
                    OperatorBtwClauses = OperatorBtwClause.AndAlso
                },
                new SearchParam()
                {
                    Name = "ReviewId",
                    Value = reviewId,
                    Operator = OperatorInParam.Equal,
                    TypeofValue = typeof(int)
                },
                new SearchOperator()
                {
                    OperatorBtwClauses = OperatorBtwClause.AndAlso
                },
                new SearchParam()
                {
                    Name = "ReviewingWorkItemId",
                    Value = workItemId,
                    Operator = OperatorInParam.Equal,
                    TypeofValue = typeof(int)
                }
            };
            // This empty list is always replaced by the result of one of the two branches below.
            List<ReviewResponseMetaInfo> ReviewResponseMetaInfos = new List<ReviewResponseMetaInfo>();

            if (isWorkItemFieldsResponseMetaInfo)
            {
                // The work-item-fields responses live in their own collection but are matched by
                // the same three-part filter.
                ReviewResponseMetaInfos = MongoSearchHelper.FindMetaFiles<ReviewResponseMetaInfo>(ReviewResponseMetaInfo.WorkItemFieldsResponseMetaInfos, searchClauses, sortOrders);
            }
            else
            {
                // The primary response collection is queried with the same filter.
                ReviewResponseMetaInfos = MongoSearchHelper.FindMetaFiles<ReviewResponseMetaInfo>(ReviewResponseMetaInfo.CollectionName, searchClauses, sortOrders);
            }

            DebugLogger.LogEnd("ReviewRepository", "GetReviewResponsesForWorkItemId");

            return ReviewResponseMetaInfos;
        }

        /// <summary>
        /// Get All Macros Info stored in mongo db
        /// </summary>
        /// <param name="collectionId">Macro CollectionInfo</param>
        /// <returns></returns>
        private List<ReviewMacroMetaInfo> GetAllReviewMacrosInfo(Guid collectionId)
        {
            DebugLogger.LogStart("ReviewRepository", "GetAllReviewMacrosInfo");
            List<string> sortOrders = new List<string>();
            // The filter has a single clause matching CollectionId, compared as a Guid, with no
            // project restriction.
            List<ISearchPart> searchClauses = new List<ISearchPart>() {
                new SearchParam() {
                    Name = "CollectionId",
                    Value = collectionId,
                    Operator = OperatorInParam.Equal,
                    TypeofValue = typeof(Guid)
                }
            };
            List<ReviewMacroMetaInfo> ReviewMacrosMetaInfos = new List<ReviewMacroMetaInfo>();

            // The list from the macro collection query replaces the empty list created above and
            // is returned as is.
            ReviewMacrosMetaInfos = MongoSearchHelper.FindMetaFiles<ReviewMacroMetaInfo>(ReviewMacroMetaInfo.MacroCollectionName, searchClauses, sortOrders);

            DebugLogger.LogEnd("ReviewRepository", "GetAllReviewMacrosInfo");

            return ReviewMacrosMetaInfos;
        }
    }
}
