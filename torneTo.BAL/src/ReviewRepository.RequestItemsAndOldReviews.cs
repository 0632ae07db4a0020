/*
 * Builds reviewer tallies, review-to-document bindings, notification resends and lists of review
 * requests from stored review meta records and the work-item server. GetReviwersInfo starts from a
 * ReviewMetaInfo and counts each reviewer's ratings using GetReviewResponseMetaInfosOfAllItems.
 * BindBaselineWithReview loads each review's meta record with GetReviewMetaInfoFromMongo, sets its
 * path and writes it back through ReviewPersistence. ResendEmail merges the recipients, may
 * replace the SMTP section with admin-panel settings, then calls SendEmail. GetRequestReviweItems
 * and the two "old" methods query the server; failures surface as WebFaultException carrying a
 * ReviewRepositoryStatusCode, and the old-review methods keep only current-team requests whose
 * stored meta JSON yields no usable ReviewMetaInfo.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using SFUtility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.ServiceModel.Web;

namespace torneTo.BAL
{
    /// <summary>
    /// Review Repository Class which has the implementation logic of review request and review responses.
    /// </summary>
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Gets the reviewers info.
        /// </summary>
        /// <param name="reviewMetaInfo">info of review.</param>
        /// <returns>Collection of Reviewers user information and individual rated and unrated count for review.</returns>
        public List<ReviewersInfo> GetReviwersInfo(ReviewMetaInfo reviewMetaInfo)
        {
            DebugLogger.LogDebug("ReviewRepository.GetReviwersInfo::Start");
            // Stays empty and is returned as is when the meta info or its Items list is null, so
            // callers get an empty list rather than null.
            List<ReviewersInfo> reviewersInformation = new List<ReviewersInfo>();
            if (reviewMetaInfo != null && reviewMetaInfo.Items != null)
            {
                // Stakeholders and approvers are added in separate passes, so a user in both lists
                // gets two entries, one for each ReviewerType, and each entry is counted on its
                // own below.
                if (reviewMetaInfo.StakeHolders != null)
                {
                    foreach (UserInfo user in reviewMetaInfo.StakeHolders)
                    {
                        reviewersInformation.Add(new ReviewersInfo()
                        {
                            Id = user.Id,
                            Name = user.Name,
                            EmailAddress = user.EmailId,
                            ReviewerType = ReviewerType.StakeHolder,
                            TotalCount = reviewMetaInfo.Items.Count,
                            ReviewCompleted = reviewMetaInfo.UserBasedStateInfo != null && reviewMetaInfo.UserBasedStateInfo.Exists(reviewer => reviewer.ReviewerId == user.Id && reviewer.State == ReviewStates.Completed),
                        });
                    }
                }

                if (reviewMetaInfo.Approvers != null)
                {
                    foreach (UserInfo user in reviewMetaInfo.Approvers)
                    {
                        reviewersInformation.Add(new ReviewersInfo()
                        {
                            Id = user.Id,
                            Name = user.Name,
                            EmailAddress = user.EmailId,
                            ReviewerType = ReviewerType.Approver,
                            TotalCount = reviewMetaInfo.Items.Count,
                            ReviewCompleted = reviewMetaInfo.UserBasedStateInfo != null && reviewMetaInfo.UserBasedStateInfo.Exists(reviewer => reviewer.ReviewerId == user.Id && reviewer.State == ReviewStates.Completed),
                        });
                    }
                }

                // Each pair holds one review item and the responses gathered for it. The entries
                // built above are updated in place, so a reviewer's counts add up across all
                // items.
                foreach (KeyValuePair<ReviewItemInfo, List<ReviewResponseMetaInfo>> itemResponsePair in this.GetReviewResponseMetaInfosOfAllItems(reviewMetaInfo, null, false))
                {
                    ReviewItemInfo reviewItemInfo = itemResponsePair.Key;
                    foreach (ReviewersInfo reviewerInfo in reviewersInformation)
                    {
                        List<ReviewResponseMetaInfo> reviewResponseMetaInfos = itemResponsePair.Value;
                        // When an item has no response list, no counter moves for any reviewer on
                        // that item, so the three counts can add up to less than TotalCount.
                        if (reviewResponseMetaInfos != null)
                        {
                            // The match needs both the item id and the responder id, so a response
                            // in this list for another item or another user is ignored.
                            ReviewResponseMetaInfo reviewResponse = reviewResponseMetaInfos.Find(r => r.ReviewingWorkItemId == reviewItemInfo.ItemId && r.ResponderId == reviewerInfo.Id);
                            // Example with three items: one response Approved, one Rejected and no
                            // response for the third gives ApprovedCount 1, RejectedCount 1 and
                            // NotRatedCount 1. A response that exists but is not Responded also
                            // counts as not rated.
                            if (reviewResponse != null && reviewResponse.Responded)
                            {
                                // A responded rating other than Approved or Rejected moves none of
                                // the counters.
                                if (reviewResponse.ResponderRating == ResponseState.Approved)
                                {
                                    reviewerInfo.ApprovedCount++;
                                }

                                if (reviewResponse.ResponderRating == ResponseState.Rejected)
                                {
                                    reviewerInfo.RejectedCount++;
                                }
                            }
                            else
                            {
                                reviewerInfo.NotRatedCount++;
                            }
                        }
                    }
                }
            }

            DebugLogger.LogDebug("ReviewRepository.GetReviwersInfo::End");
            return reviewersInformation;
        }

        /// <summary>
        /// Binds the server path of the review document with the reviews.
        /// </summary>
        /// <param name="dictionary">Review document paths with their review ids</param>
        /// <param name="lstIds">List of review ids</param>
        /// <param name="isParamInt">is param int</param>
        /// <returns>Binding information Collection</returns>
        public BindingInfoCollection BindBaselineWithReview(Dictionary<string, int> dictionary, List<int> lstIds, bool isParamInt)
        {
            DebugLogger.LogStart("ReviewRepository", "BindBaselineWithReview");
            List<int> lstReqIds = new List<int>();
            BindingInfoCollection infoCollection = new BindingInfoCollection();

            try
            {
                // The ids come either from the explicit list or from the dictionary values. In the
                // list case no path lookup happens, so every review gets the empty path set before
                // the loop.
                if (isParamInt)
                {
                    lstReqIds.AddRange(lstIds);
                }
                else
                {
                    // Duplicate values in the dictionary put the same review id in the list more
                    // than once, so that review is processed once for each occurrence.
                    foreach (KeyValuePair<string, int> kvpair in dictionary)
                    {
                        lstReqIds.Add(kvpair.Value);
                    }
                }

                // Declared outside the loop, so in the dictionary case it keeps the value from the
                // last match until the search below overwrites it.
                string relPathofReviewDoc = string.Empty;
                foreach (var revId in lstReqIds)
                {
                    if (!isParamInt)
                    {
                        // Reverse lookup from id to path: the first key in enumeration order whose
                        // value equals the id wins. If several keys share a value, each occurrence
                        // of that id gets the same path.
                        foreach (KeyValuePair<string, int> kvpair in dictionary)
                        {
                            if (kvpair.Value == revId)
                            {
                                relPathofReviewDoc = kvpair.Key;
                                break;
                            }
                        }
                    }

                    // The stored meta record is reloaded, given the new relative path and saved
                    // back, so the binding lasts beyond the returned collection.
                    ReviewMetaInfo reviewInfo = this.GetReviewMetaInfoFromMongo(revId, false);
                    reviewInfo.RelServerPath = relPathofReviewDoc;
                    mPersistenceServer.ReviewPersistence.SaveReviewMetaInfo(reviewInfo, false);

                    // One binding per review: its path (empty when isParamInt clears it) and its id.
                    BindingInfo bindInfo = new BindingInfo();
                    bindInfo.key = relPathofReviewDoc;
                    bindInfo.value = revId.ToString();

                    infoCollection.Add(bindInfo);
                }
            }
            catch (Exception e)
            {
                // Any failure is only logged. The method still returns the bindings added before
                // the failing review, so callers can get a partial collection and no error.
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd("ReviewRepository", "BindBaselineWithReview");
            return infoCollection;
        }

        /// <summary>
        /// Resend the review notification email to specified review receipients.
        /// </summary>
        /// <param name="requestWorkItemId">Review request workitem id.</param>
        /// <param name="emailParam">Email parameter to send email.</param>
        /// <param name="smtpSection">The smtp section.</param>
        /// <returns>Operation result to send email to review recipients.</returns>
        public OperationResult ResendEmail(int requestWorkItemId, ReviewRequest emailParam, SmtpSection smtpSection)
        {
            DebugLogger.LogDebug("ReviewRepository.ResendEmail::Start");
            OperationResult sendEmailResult;
            // A non-positive id, a null request or missing email content gives a Failed result
            // with RECEPIENT_NOT_FOUND, the same code used when there are no recipient lists.
            if (requestWorkItemId > 0 && emailParam != null && emailParam.EmailContent != null)
            {
                // Passes as long as either list is non-null, even if it is empty, so an empty
                // recipient set still goes on to SendEmail.
                if (emailParam.Approvers != null || emailParam.StakeHolders != null)
                {
                    List<UserInfo> approversAndStakeHolders = new List<UserInfo>();
                    if (emailParam.Approvers != null)
                    {
                        // AddRange copies null entries too; the null checks below only skip them
                        // for logging.
                        approversAndStakeHolders.AddRange(emailParam.Approvers);
                        foreach (UserInfo user in emailParam.Approvers)
                        {
                            if (user != null)
                            {
                                DebugLogger.LogDebug("Approver UserName: " + user.Name + " EmailId: " + user.EmailId);
                            }
                        }
                    }

                    if (emailParam.StakeHolders != null)
                    {
                        approversAndStakeHolders.AddRange(emailParam.StakeHolders);
                        foreach (UserInfo user in emailParam.StakeHolders)
                        {
                            if (user != null)
                            {
                                DebugLogger.LogDebug("Stakeholder UserName: " + user.Name + " EmailId: " + user.EmailId);
                            }
                        }
                    }

                    // The request's initiator is passed to SendEmail as its own one-entry list,
                    // apart from the recipients, even when InitiatedBy is null.
                    List<UserInfo> creatorRef = new List<UserInfo>
                    {
                        emailParam.InitiatedBy
                    };
                    
                    // When the Configured state is set, the SMTP section passed in is replaced by
                    // one built from the admin panel, looked up by the collection id and name in
                    // the server settings.
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Configured))
                    {
                        string collectionId = this.mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                        string collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"] as string;

                       smtpSection = SettingsHelper.GetSmtpSectionFromAdminPanel(smtpSection, collectionName, collectionId);
                    }
                    
                    // The send result is returned to the caller unchanged; the branches below only
                    // log it.
                    sendEmailResult = this.SendEmail(smtpSection, approversAndStakeHolders, emailParam.EmailContent, emailParam.EmailSubject, creatorRef, requestWorkItemId);
                    if (sendEmailResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        DebugLogger.LogDebug(CONST_REVIEW_SUCCESSFUL_SEND_EMAIL);
                    }
                    else
                    {
                        DebugLogger.LogDebug(CONST_REVIEW_FAIL_SEND_EMAIL);
                    }
                }
                else
                {
                    DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                    sendEmailResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.RECEPIENT_NOT_FOUND);
                }
            }
            else
            {
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                sendEmailResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.RECEPIENT_NOT_FOUND);
            }

            DebugLogger.LogDebug("ReviewRepository.ResendEmail::End");
            return sendEmailResult;
        }

        /// <summary>
        /// Gets the items in request review based on int review request Id.
        /// </summary>
        /// <param name="requestId">int review request Id</param>
        /// <returns>Work Item Info collection of request review</returns>
        public WorkItemInfoCollection GetRequestReviweItems(int requestId)
        {
            DebugLogger.LogDebug("ReviewRepository.GetRequestReviweItems::Start");
            WorkItemInfoCollection workItemInfos = null;
            // Each failure path below writes the End log and then throws a WebFaultException with
            // HTTP 500; only the ReviewRepositoryStatusCode tells them apart.
            if (requestId > 0)
            {
                IServerElementBase[] serverElements = this.mPersistenceServer.ServerElements.Get(new int[] { requestId });

                if (serverElements == null || serverElements.Length < 1)
                {
                    ExceptionDetails exceptionDetails = new ExceptionDetails
                    {
                        Status = (int)ReviewRepositoryStatusCode.REVIEW_NOT_FOUND,
                    };
                    DebugLogger.LogDebug("ReviewRepository.GetRequestReviweItems::End");
                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                }

                // A direct cast, so a first element that is not an IServerElement throws
                // InvalidCastException here instead of a fault with a status code.
                IServerElement serverElement = (IServerElement)serverElements[0];
                ReviewMetaInfo reviewMetaInfo = this.GetReviewMetaInfoFromMongo(requestId, false);
                // The server element only confirms that the request exists; the list of items
                // comes from the stored meta record, which must hold a non-null Items list.
                if (reviewMetaInfo == null || reviewMetaInfo.Items == null)
                {
                    DebugLogger.LogDebug("Feedback Request with id: " + serverElement.Id.ToString() + " did not have valid meta info");
                    ExceptionDetails exceptionDetails = new ExceptionDetails
                    {
                        Status = (int)ReviewRepositoryStatusCode.INVALID_META_INFO,
                    };
                    exceptionDetails.Details = "Feedback Request with id: " + serverElement.Id.ToString() + " did not have valid meta info";
                    DebugLogger.LogDebug("ReviewRepository.GetRequestReviweItems::End");
                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                }

                List<ReviewItemInfo> reviewItemInfos = reviewMetaInfo.Items;
                // The ids are copied in the same order as the meta record's items, so they can be
                // fetched in a single server call.
                int[] idArray = new int[reviewItemInfos.Count];
                for (int i = 0; i < reviewItemInfos.Count; i++)
                {
                    idArray[i] = reviewItemInfos[i].ItemId;
                }

                IServerElementBase[] serverElementWorkItems = this.mPersistenceServer.ServerElements.Get(idArray, true, true, true, null, true, true);
                if (serverElementWorkItems != null)
                {
                    workItemInfos = new WorkItemInfoCollection();
                    IServerElement serverElementTemp = null;
                    // Elements that are not IServerElement are skipped, so the result can hold
                    // fewer entries than the review has items.
                    for (int index = 0; index < serverElementWorkItems.Length; index++)
                    {
                        serverElementTemp = serverElementWorkItems[index] as IServerElement;
                        if (serverElementTemp != null)
                        {
                            workItemInfos.Add(new WorkItemInfo
                            {
                                WorkItemId = serverElementTemp.Id,
                                WorkItemTitle = serverElementTemp.Title,
                                WorkItemType = serverElementTemp.Type,
                            });
                        }
                    }
                }
                else
                {
                    DebugLogger.LogError("serverElements null to get feedback request reviews item");
                    ExceptionDetails exceptionDetails = new ExceptionDetails
                    {
                        Status = (int)ReviewRepositoryStatusCode.NULL_SERVER_ELEMENT_TO_GET_REQUEST_REVIEW_ITEM,
                    };
                    DebugLogger.LogDebug("ReviewRepository.GetRequestReviweItems::End");
                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                }
            }
            else
            {
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                ExceptionDetails exceptionDetails = new ExceptionDetails
                {
                    Status = (int)ReviewRepositoryStatusCode.INVALID_ARGUMENT,
                };
                DebugLogger.LogDebug("ReviewRepository.GetRequestReviweItems::End");
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }

            DebugLogger.LogDebug("ReviewRepository.GetRequestReviweItems::End");
            return workItemInfos;
        }

        /// <summary>
        /// Gets the reviews assigned to current user through old TFSlink.Target File of link is reviewresponse mr file
        /// </summary>
        /// <returns>list of review request info</returns>
        public List<ReviewRequestInfo> GetAssignedToMeOldReviews()
        {
            DebugLogger.LogDebug("ReviewRepository.GetAssignedToMeOldReviews::Start");
            var assignedToMeOldReviews = new List<ReviewRequestInfo>();
            try
            {
                // The value is discarded; if reading the logged-in user fails, the catch below
                // turns that into a fault.
                _ = this.mPersistenceServer.TfsLoggedInUserInfo.Id;
                IServerElementBase[] feedbackRequests =
                    this.mPersistenceServer.ServerElements.GetByQuery(CONST_ASSIGNED_TO_ME_OLD_REVIEWS_QUERY, false, true, 0, true, true);

                // A null query result would throw on Length; like any other exception in this
                // block, it becomes ASSIGNED_TO_ME_OLD_REVIEWS_REQUEST_CANNOT_BE_FETCHED.
                DebugLogger.LogDebug("Assigned to me Reviews fetched from server count: " + feedbackRequests.Length);
                // The typed foreach casts each element to IServerElement, so an element of another
                // type throws and is handled by the catch.
                foreach (IServerElement feedbackRequest in feedbackRequests)
                {
                    if (feedbackRequest == null)
                    {
                        DebugLogger.LogError(CONST_REVIEW_ELEMENT_NULL);
                        continue;
                    }

                    DebugLogger.LogDebug(
                        "Review element id: " + feedbackRequest.Id + " and title is: " + feedbackRequest.Name);
                    if (this.CheckReviewIsOfCurrentTeam(feedbackRequest))
                    {
                        string metaJson;
                        // The meta JSON field name comes from user settings. The configured field
                        // is used only when it is set, present on the element and IsHtml; in every
                        // other case the launch-instructions property is read.
                        var applicationUrl = this.GetReviewUserSettings(CONST_MR_DATA, SettingsType.ConfigField);
                        if (!string.IsNullOrEmpty(applicationUrl))
                        {
                            var element = feedbackRequest.Properties[applicationUrl];
                            if (element != null && element.IsHtml)
                            {
                                metaJson = element.Value.ToString();
                            }
                            else
                            {
                                metaJson = feedbackRequest.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value.ToString();
                            }
                        }
                        else
                        {
                            metaJson = feedbackRequest.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value.ToString();
                        }

                        ReviewMetaInfo metaInfo = this.GetMetaInfoFromJson(metaJson);

                        // Only requests without usable new-style meta info are kept: meta that is
                        // null, or has no Items, or has no Approvers. Requests with complete meta
                        // info are left out of this list.
                        if (metaInfo == null || metaInfo.Items == null || metaInfo.Approvers == null)
                        {
                            assignedToMeOldReviews.Add(new ReviewRequestInfo
                            {
                                ReviewId = feedbackRequest.Id,
                                ReviewTitle = feedbackRequest.Name,
                                Description = feedbackRequest.Description,
                                CreatedBy = feedbackRequest.CreatedBy,
                                CreatedDate = feedbackRequest.CreatedDate.ToUniversalTime().ToString(CultureInfo.CurrentCulture),
                            });
                            DebugLogger.LogDebug("Feedback Request with id: " + feedbackRequest.Id + " did not have valid meta info");
                        }
                    }
                    else
                    {
                        DebugLogger.LogDebug("Review element id: " + feedbackRequest.Id + " is not of current team or project.");
                    }
                }

                DebugLogger.LogDebug("Assigned to me Reviews count: " + assignedToMeOldReviews.Count);
            }
            catch (Exception ex)
            {
                // The error is logged first; the fault then carries the original exception message
                // in Details under the ASSIGNED_TO_ME status code.
                DebugLogger.LogError(ex);
                ExceptionDetails exceptionDetails = new ExceptionDetails
                {
                    Status = (int)ReviewRepositoryStatusCode.ASSIGNED_TO_ME_OLD_REVIEWS_REQUEST_CANNOT_BE_FETCHED,
                    Details = ex.Message,
                };
                DebugLogger.LogDebug("ReviewRepository.GetAssignedToMeOldReviews::End");
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogDebug("ReviewRepository.GetAssignedToMeOldReviews::End");
            return assignedToMeOldReviews;
        }

        /// <summary>
        /// Gets the review requests.
        /// </summary>
        /// <returns>
        /// list of review request info which are of type other.
        /// </returns>
        public List<ReviewRequestInfo> GetMeOldReviewRequests()
        {
            DebugLogger.LogDebug("ReviewRepository.GetMeOldReviewRequests::Start");
            var reviewRequests = new List<ReviewRequestInfo>();
            try
            {
                // Resolved once before the query, because the same field name is both put into the
                // query text and used below to read each element.
                var applicationUrl = this.GetReviewUserSettings(CONST_MR_DATA, SettingsType.ConfigField);
                string applicationUrlField;
                if (!string.IsNullOrEmpty(applicationUrl))
                {
                    applicationUrlField = applicationUrl;
                }
                else
                {
                    applicationUrlField = "Microsoft.VSTS.Feedback.ApplicationLaunchInstructions";
                }

                IServerElementBase[] feedbackRequests =
                    this.mPersistenceServer.ServerElements.GetByQuery(
                        string.Format(CONST_INITIATED_BY_ME_REVIEWS_QUERY, applicationUrlField), true, true, 0, true, true);

                foreach (IServerElement feedbackRequest in feedbackRequests)
                {
                    // Unlike the assigned-to-me method, null elements are skipped here without
                    // being logged.
                    if (feedbackRequest != null)
                    {
                        DebugLogger.LogDebug(
                            "Review element id: " + feedbackRequest.Id + " and title is: " + feedbackRequest.Name);
                        // Unlike the assigned-to-me method, only requests in the "Active" state
                        // are considered here.
                        if (feedbackRequest.State == "Active" && this.CheckReviewIsOfCurrentTeam(feedbackRequest))
                        {
                            string reviewMetaInfo;
                            if (!string.IsNullOrEmpty(applicationUrl))
                            {
                                var element = feedbackRequest.Properties[applicationUrl];
                                if (element != null && element.IsHtml)
                                {
                                    reviewMetaInfo = element.Value.ToString();
                                }
                                else
                                {
                                    reviewMetaInfo = feedbackRequest.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value.ToString();
                                }
                            }
                            else
                            {
                                reviewMetaInfo = feedbackRequest.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value.ToString();
                            }

                            // Only a null result from GetMetaInfoFromJson keeps a request here.
                            // Meta info that parses but has no Items or no Approvers is treated as
                            // valid and left out, which differs from the check in the
                            // assigned-to-me method.
                            if (this.GetMetaInfoFromJson(reviewMetaInfo) == null)
                            {
                                reviewRequests.Add(new ReviewRequestInfo
                                {
                                    ReviewId = feedbackRequest.Id,
                                    ReviewTitle = feedbackRequest.Name,
                                    Description = feedbackRequest.Description,
                                    CreatedBy = feedbackRequest.CreatedBy,
                                    CreatedDate = feedbackRequest.CreatedDate.ToUniversalTime().ToString(CultureInfo.CurrentCulture),
                                });
                                DebugLogger.LogDebug("Feedback Request with id: " + feedbackRequest.Id + " did not have valid meta info");
                            }
                        }
                        else
                        {
                            // Reached when the request is not Active or when it belongs to another
                            // team.
                            DebugLogger.LogDebug("Review element id: " + feedbackRequest.Id + " is not of current team or project.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing property or a cast error in the loop, is
                // reported as ME_REVIEWS_REQUEST_CANNOT_BE_FETCHED with the exception message in
                // Details.
                DebugLogger.LogError(ex);
                ExceptionDetails exceptionDetails = new ExceptionDetails
                {
                    Status = (int)ReviewRepositoryStatusCode.ME_REVIEWS_REQUEST_CANNOT_BE_FETCHED,
                    Details = ex.Message,
                };
                DebugLogger.LogDebug("ReviewRepository.GetMeOldReviewRequests::End");
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogDebug("ReviewRepository.GetMeOldReviewRequests::End");
            return reviewRequests;
        }
    }
}
