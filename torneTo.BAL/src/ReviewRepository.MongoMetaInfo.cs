/*
 * Reads review and response metadata from Mongo collections through
 * MongoSearchHelper.FindMetaFiles. Each query is a list of field conditions joined by AND
 * operators. When Mongo has no record for a review, the metadata is read from JSON stored on the
 * review work item instead. Response lookups also fill the repository's shared usersIds list: ids
 * of users who responded, discussed or completed a review are added there, and GetRespondedUsers
 * later marks every UserInfo whose id is in it. Entries stay in usersIds across calls until
 * ResetUserIdsListOfReviewUsers replaces the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        #region Get Review Metadata

        /// <summary>
        /// Fetches metadata for many reviews in one query, using an In condition on ReviewId.
        /// Unless searchAcrossProject is true, it also requires ProjectId to equal projectGuid. The
        /// helper's list is returned as is, so the result may be empty, or null when the helper
        /// returns null.
        /// </summary>
        public List<ReviewMetaInfo> GetReviewMetaInfoFromMongoInBatch(List<int> reviewIds, Guid projectGuid, bool searchAcrossProject = false)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewMetaInfoFromMongoInBatch");

            List<string> projections = new List<string>();
            List<ISearchPart> searchParams = null;

            if (searchAcrossProject)
            {
                searchParams = new List<ISearchPart>()
                {
                    new SearchParam(){Name="ReviewId",Value=reviewIds,Operator=OperatorInParam.In,TypeofValue=typeof(List<int>)}
                };

            }
            else
            {
                // The SearchOperator between the two conditions joins them with AND, so a review
                // id that exists in another project is not returned.
                searchParams = new List<ISearchPart>()
                {
                    new SearchParam(){Name="ProjectId",Value=projectGuid,Operator=OperatorInParam.Eq,TypeofValue=typeof(Guid)},
                    new SearchOperator(){ OperatorBtwClauses=OperatorBtwClause.AND},
                    new SearchParam(){Name="ReviewId",Value=reviewIds,Operator=OperatorInParam.In,TypeofValue=typeof(List<int>)}
                };
            }


            List<ReviewMetaInfo> reviewMetaInfos = MongoSearchHelper.FindMetaFiles<ReviewMetaInfo>(ReviewMetaInfo.ReviewCollectionName, searchParams, projections);

            if (reviewMetaInfos != null)
            {
                DebugLogger.LogEnd("ReviewRepository", "GetReviewMetaInfoFromMongoInBatch");
                return reviewMetaInfos;
            }

            DebugLogger.LogEnd("ReviewRepository", "GetReviewMetaInfoFromMongoInBatch");
            return null;
        }

        /// <summary>
        /// Single-review form of the batch lookup. It scopes by the repository's own mProjectId,
        /// compared as a string, rather than by a parameter, unless searchAcrossProject is true.
        /// </summary>
        public ReviewMetaInfo GetReviewMetaInfoFromMongo(int reviewId, bool searchAcrossProject = false)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewMetaInfoFromMongo");

            #region Select Only Identified fields

            List<string> projections = new List<string>();

            List<ISearchPart> searchParams = null;

            if (searchAcrossProject)
            {
                searchParams = new List<ISearchPart>()
                {
                    new SearchParam(){Name="ReviewId",Value=reviewId,Operator=OperatorInParam.Eq,TypeofValue=typeof(int)}
                };

            }
            else
            {
                searchParams = new List<ISearchPart>()
                {
                    new SearchParam(){Name="ProjectId",Value=this.mProjectId,Operator=OperatorInParam.Eq,TypeofValue=typeof(string)},
                    new SearchOperator(){ OperatorBtwClauses=OperatorBtwClause.AND},
                    new SearchParam(){Name="ReviewId",Value=reviewId,Operator=OperatorInParam.Eq,TypeofValue=typeof(int)}
                };
            }
            #endregion

            List<ReviewMetaInfo> reviewMetaInfos = MongoSearchHelper.FindMetaFiles<ReviewMetaInfo>(ReviewMetaInfo.ReviewCollectionName, searchParams, projections);

            if (reviewMetaInfos != null)
            {
                DebugLogger.LogEnd("ReviewRepository", "GetReviewMetaInfoFromMongo");
                // FirstOrDefault returns null on an empty list, so callers get null both when
                // nothing matches and when the helper returns null.
                return reviewMetaInfos.FirstOrDefault();
            }

            DebugLogger.LogEnd("ReviewRepository", "GetReviewMetaInfoFromMongo");
            return null;
        }

        /// <summary>
        /// Looks up one response of the current project by ResponseId. The flag chooses the
        /// collection: WorkItemFieldsResponseMetaInfos when true, otherwise the main response
        /// CollectionName. The other collection is never consulted.
        /// </summary>
        private ReviewResponseMetaInfo GetResponseMetaInfoFromMongo(int responseId, bool isWorkItemFieldsResponseMetaInfo = false)
        {
            DebugLogger.LogStart("ReviewRepository", "GetResponseMetaInfoFromMongo");

            #region Select Only Identified fields
            List<string> projections = new List<string>();

            List<ISearchPart> searchParams = new List<ISearchPart>()
            {
               new SearchParam(){Name="ProjectId",Value=this.mProjectId,Operator=OperatorInParam.Eq,TypeofValue=typeof(string)},
               new SearchOperator(){ OperatorBtwClauses=OperatorBtwClause.AND},
               new SearchParam(){Name="ResponseId",Value=responseId,Operator=OperatorInParam.Eq,TypeofValue=typeof(int)}
            };
            #endregion

            List<ReviewResponseMetaInfo> reviewMetaInfos = null;

            if (isWorkItemFieldsResponseMetaInfo)
            {
                reviewMetaInfos = MongoSearchHelper.FindMetaFiles<ReviewResponseMetaInfo>(ReviewResponseMetaInfo.WorkItemFieldsResponseMetaInfos, searchParams, projections);
            }
            else
            {
                reviewMetaInfos = MongoSearchHelper.FindMetaFiles<ReviewResponseMetaInfo>(ReviewResponseMetaInfo.CollectionName, searchParams, projections);
            }

            if (reviewMetaInfos != null)
            {
                DebugLogger.LogEnd("ReviewRepository", "GetResponseMetaInfoFromMongo");
                return reviewMetaInfos.FirstOrDefault();
            }

            DebugLogger.LogEnd("ReviewRepository", "GetResponseMetaInfoFromMongo");
            return null;
        }

        /// <summary>
        /// Replaces usersIds with a new empty list, so ids gathered by earlier calls no longer mark
        /// anyone as responded.
        /// </summary>
        public void ResetUserIdsListOfReviewUsers()
        {
            DebugLogger.LogStart("ReviewRepository", "ResetUserIdsListOfReviewUsers");

            usersIds = new List<string>();

            DebugLogger.LogEnd("ReviewRepository", "ResetUserIdsListOfReviewUsers");
        }

        /// <summary>
        /// Marks which of respondedUsers have responded, mutating those objects in place and
        /// returning the same list. First pass: for each user, query that user's responses to the
        /// review. If any are found, the user is marked and the ids of the response's custom-state
        /// user and discussion posters are collected. Otherwise the user is marked only if their id
        /// is already in usersIds. Second pass, run only if the persistence read succeeds: collect
        /// review discussion posters and reviewers whose state is Completed, then mark every listed
        /// user whose id is now in usersIds.
        /// </summary>
        public List<UserInfo> GetUsersResponseInfoFromMongo(int reviewId, List<UserInfo> respondedUsers)
        {
            DebugLogger.LogStart("ReviewRepository", "GetUsersResponseInfoFromMongo");

            List<string> projections = new List<string>();
            ReviewMetaInfo reviewMeta = new ReviewMetaInfo();
            torneTo.Web.Common.OperationResult op = null;

            if (respondedUsers != null)
            {
                foreach (UserInfo user in respondedUsers)
                {
                    List<ReviewResponseMetaInfo> reviewMetaInfos = null;

                    // Three conditions (project, review and responder), each joined by AND. new
                    // Guid(user.Id) throws if user.Id is null or not a GUID string, and nothing in
                    // this method catches that.
                    List<ISearchPart> searchParams = new List<ISearchPart>()
                    {
                        new SearchParam(){Name="ProjectId",Value=this.mProjectId,Operator=OperatorInParam.Eq,TypeofValue=typeof(string)},
                        new SearchOperator(){ OperatorBtwClauses=OperatorBtwClause.AND},
                        new SearchParam(){Name="ReviewId",Value=reviewId,Operator=OperatorInParam.Eq,TypeofValue=typeof(int)},
                        new SearchOperator(){ OperatorBtwClauses=OperatorBtwClause.AND},
                        new SearchParam(){Name="ResponderId",Value=new Guid(user.Id),Operator=OperatorInParam.Eq,TypeofValue=typeof(Guid)}
                    };
                    reviewMetaInfos = MongoSearchHelper.FindMetaFiles<ReviewResponseMetaInfo>(ReviewResponseMetaInfo.CollectionName, searchParams, projections);


                    // When the main response collection has nothing for this user, the same query
                    // is repeated against the work-item-fields response collection.
                    if (reviewMetaInfos == null || reviewMetaInfos.Count == 0)
                    {
                        reviewMetaInfos = MongoSearchHelper.FindMetaFiles<ReviewResponseMetaInfo>(ReviewResponseMetaInfo.WorkItemFieldsResponseMetaInfos, searchParams, projections);
                    }

                    if (reviewMetaInfos != null && reviewMetaInfos.Count > 0)
                    {
                        // Any matching response is enough to count the user as having responded,
                        // whatever the response contains.
                        user.IsUserResponded = true;
                        #region Collect review user ids

                        foreach (var reviewMetaInfo in reviewMetaInfos)
                        {
                            if (reviewMetaInfo != null)
                            {
                                // Every link in the chain is checked, because the custom-state
                                // user is optional on a response.
                                if (reviewMetaInfo.ReviewResponseData != null && reviewMetaInfo.ReviewResponseData.ResponseCustomStateInfos != null
                                    && reviewMetaInfo.ReviewResponseData.ResponseCustomStateInfos.ResponseCustomStateUserInfo != null)
                                {
                                    var responseUser = reviewMetaInfo.ReviewResponseData.ResponseCustomStateInfos.ResponseCustomStateUserInfo;
                                    if (responseUser.Id != null)
                                    {
                                        AddReviewUsersIdToList(responseUser.Id);
                                    }

                                }

                                // Users who posted in a response's discussions are also recorded,
                                // so they are marked as responded in the second pass even if they
                                // never sent a response themselves.
                                if (reviewMetaInfo.Discussions != null)
                                {
                                    foreach (var discuss in reviewMetaInfo.Discussions)
                                    {
                                        var discussUser = discuss.UserDetails;
                                        if (discussUser.Id != null)
                                        {
                                            AddReviewUsersIdToList(discussUser.Id);
                                        }
                                    }
                                }
                            }
                        }

                        #endregion
                    }
                    else
                    {
                        // Find returns the stored id or null. For example, with usersIds ["a","b"]
                        // and user.Id "b", Find returns "b", the ids compare equal, and the user
                        // is marked. With user.Id "c", Find returns null and nothing changes.
                        var repoUser = usersIds.Find(x => x.Equals(user.Id));
                        if (user.Id == repoUser)
                        {
                            user.IsUserResponded = true;
                        }
                    }
                }
            }

            // Reads the review's metadata through the persistence layer. The remaining collection
            // and marking only happen when this reports Success; otherwise the list comes back
            // with just the flags set by the loop above.
            op = this.mPersistenceServer.ReviewPersistence.GetReviewMetaInfo(reviewId);
            if (op.OperationStatus == Web.Common.OperationStatusTypes.Success)
            {
                ReviewMetaInfo metaInfo = op.Tag as ReviewMetaInfo;
                var discussions = metaInfo.Discussions;
                var userBasedState = metaInfo.UserBasedStateInfo;

                #region Collect review user ids

                if (discussions != null)
                {
                    foreach (var discuss in discussions)
                    {
                        if (discuss != null)
                        {
                            var discussUser = discuss.UserDetails;
                            if (discussUser != null)
                            {
                                if (discussUser.Id != null)
                                {
                                    AddReviewUsersIdToList(discussUser.Id);
                                }
                            }
                        }
                    }
                }

                if (userBasedState != null)
                {
                    foreach (var user in userBasedState)
                    {
                        if (user != null)
                        {
                            // A reviewer counts only once their per-user state is Completed;
                            // reviewers in other states add nothing here.
                            if (user.ReviewerId != null && user.State == ReviewStates.Completed)
                            {
                                AddReviewUsersIdToList(user.ReviewerId);
                            }
                        }
                    }
                }
                #endregion

                if (respondedUsers != null)
                {
                    // This second pass catches users whose ids were added only in this block, or
                    // by earlier calls, after the per-user loop had already run.
                    respondedUsers = GetRespondedUsers(respondedUsers);
                }

            }

            DebugLogger.LogEnd("ReviewRepository", "GetUsersResponseInfoFromMongo");

            return respondedUsers;
        }


        /// <summary>
        /// Appends an id to usersIds unless an equal string is already there, so the list never
        /// holds duplicates. string.Equals here is ordinal and case-sensitive, so "ABC" and "abc"
        /// are stored as two entries.
        /// </summary>
        private void AddReviewUsersIdToList(string Id)
        {
            DebugLogger.LogStart("ReviewRepository", "AddReviewUsersIdToList");

            var repoUser = usersIds.Exists(x => x.Equals(Id));
            if (!repoUser)
            {
                usersIds.Add(Id);
            }

            DebugLogger.LogEnd("ReviewRepository", "AddReviewUsersIdToList");
        }


        /// <summary>
        /// Sets IsUserResponded to true for users whose id appears in usersIds. It only ever
        /// changes false to true and never clears a flag. The list is modified in place and the
        /// same instance is returned.
        /// </summary>
        private List<UserInfo> GetRespondedUsers(List<UserInfo> respondedUsers)
        {
            DebugLogger.LogStart("ReviewRepository", "GetRespondedUsers");

            foreach (var userInfo in respondedUsers)
            {
                if (!userInfo.IsUserResponded)
                {
                    var repoUser = usersIds.Find(x => x.Equals(userInfo.Id));
                    if (repoUser == userInfo.Id)
                    {
                        userInfo.IsUserResponded = true;
                    }
                }
            }

            DebugLogger.LogEnd("ReviewRepository", "GetRespondedUsers");
            return respondedUsers;
        }

        /// <summary>
        /// Applies GetRespondedUsers separately to the approvers and reviewers of respondedUser. It
        /// does not query Mongo, so the result depends entirely on what usersIds currently holds.
        /// </summary>
        public ReviewRespondedUser GetUsersResponseInfoFromMetaInfo(ReviewRespondedUser respondedUser)
        {
            DebugLogger.LogStart("ReviewManagementService", "GetUsersResponseInfoFromMetaInfo");

            var approvers = respondedUser.Approvers;
            if (approvers != null)
            {
                respondedUser.Approvers = GetRespondedUsers(approvers);
            }

            var reviewers = respondedUser.Reviewers;
            if (reviewers != null)
            {
                respondedUser.Reviewers = GetRespondedUsers(reviewers);
            }

            DebugLogger.LogEnd("ReviewManagementService", "GetUsersResponseInfoFromMetaInfo");

            return respondedUser;
        }

        /// <summary>
        /// Same project-scoped query as GetReviewMetaInfoFromMongo, except that the caller chooses
        /// the projection list and any exception is logged and turned into a null result.
        /// </summary>
        public ReviewMetaInfo GetReviewInitiator(int reviewId, List<string> projectionList)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewInitiator");
            try
            {
                List<ISearchPart> searchParams = new List<ISearchPart>()
                {
                    new SearchParam(){Name="ProjectId",Value=this.mProjectId,Operator=OperatorInParam.Eq,TypeofValue=typeof(string)},
                    new SearchOperator(){ OperatorBtwClauses=OperatorBtwClause.AND},
                    new SearchParam(){Name="ReviewId",Value=reviewId,Operator=OperatorInParam.Eq,TypeofValue=typeof(int)}
                };


                List<ReviewMetaInfo> reviewMetaInfo = MongoSearchHelper.FindMetaFiles<ReviewMetaInfo>(ReviewMetaInfo.ReviewCollectionName, searchParams, projectionList);

                if (reviewMetaInfo != null)
                {
                    DebugLogger.LogEnd("ReviewRepository", "GetReviewInitiator");
                    return reviewMetaInfo.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("ReviewRepository", "GetReviewInitiator");
                return null;

            }
            DebugLogger.LogEnd("ReviewRepository", "GetReviewInitiator");
            return null;


        }

        #endregion

        #region Review Meta Info

        /// <summary>
        /// Returns the review's metadata, preferring the Mongo record, which is looked up in the
        /// current project by the element's Id. Without a Mongo record, the metadata is parsed from
        /// JSON held in a work-item property. existsInMongo tells the caller which source was used.
        /// </summary>
        private ReviewMetaInfo GetReviewMetaInfo(IServerElement reviewElement, string customField, out bool existsInMongo)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewMetaInfo");

            ReviewMetaInfo reviewMeta = null;
            ReviewMetaInfo reviewMetaInfoFromMongo = this.GetReviewMetaInfoFromMongo(reviewElement.Id);

            // The out parameter must be assigned on every path. It starts false and becomes true
            // only when Mongo returned a record.
            existsInMongo = false;
            if (reviewMetaInfoFromMongo == null)
            {
                string json = string.Empty;
                if (!String.IsNullOrEmpty(customField))
                {
                    IServerElementProperty property = reviewElement.Properties[customField];

                    // The custom field is used only when it exists and is marked HTML. A missing
                    // or non-HTML custom field falls back to the standard
                    // ApplicationLaunchInstructions field, the same field used when no custom
                    // field is given.
                    if (property != null && property.IsHtml)
                    {
                        json = reviewElement.Properties[customField].Value.ToString();
                    }
                    else
                    {
                        json = reviewElement.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value.ToString();
                    }
                }
                else
                {
                    json = reviewElement.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value.ToString();
                }

                reviewMeta = GetMetaInfoFromJson(json);

            }
            else
            {
                reviewMeta = reviewMetaInfoFromMongo;
                existsInMongo = true;
            }

            DebugLogger.LogEnd("ReviewRepository", "GetReviewMetaInfo");
            return reviewMeta;
        }

        /// <summary>
        /// Builds a map from each review's metadata to its source: true when the record came from
        /// Mongo, false when it was read from the work item. Any exception is logged and whatever
        /// was added before it is returned, so callers may get a partial or empty map.
        /// </summary>
        private Dictionary<ReviewMetaInfo, bool> GetReviewMetaInfosByReviewWorkItems(IServerElementBase[] reviewServerElements)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewMetaInfosByReviewWorkItems");

            Dictionary<ReviewMetaInfo, bool> reviewMetaInfos = new Dictionary<ReviewMetaInfo, bool>();
            try
            {
                if (reviewServerElements != null && reviewServerElements.Count() > 0)
                {
                    List<int> reviewItems = reviewServerElements.Select(r => r.Id).ToList();

                    string projectGuid = mProjectId;
                    Guid projectGuidDetails;
                    #region Get Review Meta Info from Mongo

                    // The batch Mongo query runs only when mProjectId parses as a Guid. Otherwise
                    // no entry is marked true and every review goes through the work-item fallback
                    // below.
                    if (!String.IsNullOrEmpty(projectGuid) && Guid.TryParse(projectGuid, out projectGuidDetails))
                    {
                        List<ReviewMetaInfo> reviewInfos = GetReviewMetaInfoFromMongoInBatch(reviewItems.ToList(), projectGuidDetails);

                        if (reviewInfos != null && reviewInfos.Count > 0)
                        {
                            foreach (ReviewMetaInfo reviewInfo in reviewInfos)
                            {
                                reviewMetaInfos.Add(reviewInfo, true);

                            }
                        }
                    }

                    #endregion

                    // Except leaves the ids that Mongo did not return, and also drops duplicates.
                    // For example, with elements 10, 11 and 12, if Mongo returned records for 10
                    // and 12, only 11 is read from its work item.
                    var resultingWorkItems = reviewItems.Except(reviewMetaInfos.Select(r => r.Key.ReviewId).ToList()).ToList();

                    if (resultingWorkItems != null && resultingWorkItems.Count > 0)
                    {
                        #region Get Review Meta Info from Tfs Review Work Items

                        foreach (int reviewItem in resultingWorkItems)
                        {
                            var referenceReview = reviewServerElements.FirstOrDefault(r => r.Id == reviewItem);

                            // The as cast yields null for an element that is not an
                            // IServerElement, and that null is what gets passed on.
                            var reviewInfos = GetReviewMetaInfoFromRequestWorkItem(referenceReview as IServerElement);

                            // A review that yields no metadata from either source is simply absent
                            // from the map.
                            if (reviewInfos != null)
                            {
                                reviewMetaInfos.Add(reviewInfos, false);
                            }
                        }

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("ReviewRepository", "GetReviewMetaInfosByReviewWorkItems");
            return reviewMetaInfos;
        }

        #endregion
        #region  Links

        /// <summary>
        /// get serialized links of a review response
        /// </summary>
        /// <param name="workItemId">  workitem id </param>
        /// <returns> succcessful if mongodb is read successfuly </returns>
        public torneTo.Web.Common.OperationResult GetAllLinks(int workItemId)
        {
            DebugLogger.LogStart("ReviewRepository", "GetAllLinks");

            // The result starts as Failed, so if an exception is thrown it is returned as Failed,
            // with the exception logged but not attached.
            var operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Failed);
            try
            {

                var id = Convert.ToInt32(workItemId);

                // Reads only the main response collection (flag false), never the work-item-fields
                // collection, and only within the current project.
                var ResponseMetaInfo = GetResponseMetaInfoFromMongo(id, false);

                if (ResponseMetaInfo != null)
                {
                    // The response's link collection is serialized and becomes the Success
                    // result's payload.
                    var LinkCollection = torneTo.Web.Common.CommonUtility.Serialize(ResponseMetaInfo.ReviewLinkMetaInfoCollection);
                    DebugLogger.LogEnd("ReviewRepository", "GetAllLinks");
                    operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Success, LinkCollection);
                }
                else
                {
                    string errorMsg = "Unable to get review response from Mongo.";
                    DebugLogger.LogError(errorMsg);
                    // When no response is found, the result is Failed and carries an exception
                    // with the message, so callers can tell this case from a thrown error, which
                    // carries nothing.
                    Exception ex = new Exception(errorMsg);
                    operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Failed, ex);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewRepository", "GetAllLinks");
            return operationResult;
        }
        #endregion
    }
}
