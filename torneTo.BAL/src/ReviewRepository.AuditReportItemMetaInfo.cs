/*
 * Builds the per-item data behind a review audit report: one row per response, running approval,
 * rejection, review and not-responded counters, plus each response's discussions and the work
 * items its links point to. For each review item the caller passes running totals by ref into
 * GetReviewItemMetaInfoModelForAuditReport, which starts two background tasks, one of them
 * GetAllResponseBasedAssociatedLinksOfReviewItems, and walks the item's responses while they run.
 * It waits for both tasks only when an approver or stakeholder has responded, then attaches their
 * results. GetReviewItemMetaInfoForAuditReport works separately, grouping each response's contents
 * by responder display name under one of three outcome keys.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using static System.Net.WebRequestMethods;
using Integration.Mongo;
using Aspose.Words;
using Aspose.Words.Saving;
using Aspose.Words.Replacing;
using Aspose.Words.Lists;
using Aspose.Words.Fonts;
using Newtonsoft.Json;
using HtmlAgilityPack;
using MongoDB.Bson.Serialization;

namespace torneTo.BAL
{
    /// <summary>
    /// Helper class to invoke methods of Review Manager.
    /// </summary>
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Returns, per responded response, the work items its links point to, keyed by the
        /// response id as a string. Each responded response gets its own task that filters the
        /// links, fetches the targets in one batch call and fills in their title and type; the
        /// results are merged once every task has been awaited.
        /// </summary>
        private async Task<Dictionary<string, ReviewAuditReportAssociatedLinksInfoCollection>>
            GetAllResponseBasedAssociatedLinksOfReviewItems(List<ReviewResponseMetaInfo> itemResponseMetaInfos, int reviewId)
        {
            DebugLogger.LogDebug(nameof(ReviewRepository) + "." + nameof(GetAllResponseBasedAssociatedLinksOfReviewItems) + "::Start");

            // The order of this list is the order in which results are merged, so it decides which
            // entry wins when two tasks return the same key.
            var tasks = new List<Task<Dictionary<string, ReviewAuditReportAssociatedLinksInfoCollection>>>();
            // Filled only by the merge loop after the tasks, so every task that reads it sees it
            // before any of its own output is merged.
            var completeLinksModelCollection = new Dictionary<string, ReviewAuditReportAssociatedLinksInfoCollection>();
            var allResponseIdsList = new List<int>();
            var responseIdVsMetaInfo = new Dictionary<int, ReviewResponseMetaInfo>();
            foreach (var itemResponse in itemResponseMetaInfos)
            {
                allResponseIdsList.Add(itemResponse.ResponseId);
                if (!responseIdVsMetaInfo.ContainsKey(itemResponse.ResponseId))
                {
                    responseIdVsMetaInfo.Add(itemResponse.ResponseId, itemResponse);
                }
            }

            // Null and pending responses get no task, so they never have an entry in the result.
            foreach (var responseMetaInfo in itemResponseMetaInfos)
            {
                if (responseMetaInfo is not null && responseMetaInfo.Responded)
                {
                    // Created cold and started at the Start call below, so it runs on the current
                    // task scheduler. It writes only to its own dictionary and reads the shared
                    // one, which leaves all merging to the awaiting loop.
                    var neededTask = new Task<Dictionary<string, ReviewAuditReportAssociatedLinksInfoCollection>>(() =>
                    {
                        var eachResponseLinksModelCollection =
                            new Dictionary<string, ReviewAuditReportAssociatedLinksInfoCollection>();

                        var responseRelatedLinks = new ReviewAuditReportAssociatedLinksInfoCollection();
                        var associatedLinksCollection = responseMetaInfo.ReviewLinkMetaInfoCollection;
                        if (associatedLinksCollection is null || associatedLinksCollection.Count == 0)
                        {
                            // A response with no links returns the shared dictionary; every key it
                            // holds is already present there, so the merge adds nothing and this
                            // response gets no entry.
                            return completeLinksModelCollection;
                        }

                        for (var index = 0; index < associatedLinksCollection.Count; index++)
                        {
                            var link = associatedLinksCollection[index];
                            if (link is not null && link.LinkedWorkItemInfo is not null)
                            {
                                // Links back to the review work item itself are left out. Example:
                                // with reviewId 100 and response id 205, links to 100, 205 and 310
                                // keep only the one to 310.
                                if (!link.LinkedWorkItemInfo.WorkItemId.Equals(reviewId))
                                {
                                    // The second filter leaves out links pointing back to the
                                    // response's own work item.
                                    if (!link.LinkedWorkItemInfo.WorkItemId.Equals(responseMetaInfo.ResponseId))
                                    {
                                        var associatedLinkInfo = new ReviewAuditReportAssociatedLinksInfo();
                                        associatedLinkInfo.WorkItemTargetId = link.LinkedWorkItemInfo.WorkItemId;
                                        responseRelatedLinks.Add(associatedLinkInfo);
                                    }
                                }
                            }
                        }

                        // A target linked twice keeps two entries here, and both are filled from
                        // the same fetched item.
                        var receivedWorkItemIds = responseRelatedLinks.Select(appr => appr.WorkItemTargetId).ToArray();
                        // call GetAll API with IDs
                        IServerElementBase[] workItemEntries
                            = mPersistenceServer.ServerElements.Get(receivedWorkItemIds, true, true, true, null,
                                true, true);

                        var workItemsList = new List<IServerElement>();
                        if (workItemEntries is not null && workItemEntries.Length > 0)
                        {
                            // Null entries from the fetch are dropped before matching.
                            workItemsList = workItemEntries
                                .Where(item => item is not null)
                                .Select(item => item as IServerElement)
                                .ToList();
                        }

                        if (workItemsList.Count > 0)
                        {
                            foreach (var appr in responseRelatedLinks)
                            {
                                // Matched by id; a target the fetch did not return keeps its title
                                // and type unset but stays in the collection.
                                var foundItem = workItemsList.Find(item => item.Id == appr.WorkItemTargetId);
                                if (foundItem is null)
                                {
                                    continue;
                                }
                                appr.Title = foundItem.Title;
                                appr.WorkItemType = foundItem.Type;
                            }
                        }

                        if (responseRelatedLinks is not null)
                        {
                            // The key is the response id in decimal text, for example 205 becomes
                            // "205", which is what callers look up.
                            var responseKey = responseMetaInfo.ResponseId.ToString();
                            eachResponseLinksModelCollection.Add(responseKey, responseRelatedLinks);
                        }

                        return eachResponseLinksModelCollection;
                    });

                    neededTask.Start();
                    tasks.Add(neededTask);
                }
            }

            // Tasks are awaited in creation order and the first entry for a key is kept, so a
            // response id seen twice keeps only its first task's links. An exception from any task
            // surfaces at its await.
            foreach (var task in tasks)
            {
                foreach (var item in await task)
                {
                    if (!completeLinksModelCollection.ContainsKey(item.Key))
                    {
                        completeLinksModelCollection.Add(item.Key, item.Value);
                    }
                }
            }

            DebugLogger.LogDebug(nameof(ReviewRepository) + "." + nameof(GetAllResponseBasedAssociatedLinksOfReviewItems) + "::End");

            return completeLinksModelCollection;
        }

        /// <summary>
        /// Builds the audit report model for one review item from its responses. The ref parameters
        /// are the caller's running totals across items: this method adds approvals and rejections,
        /// counts stakeholder reviews, and takes finished responses off the not-responded counts.
        /// Discussions and associated links are fetched on background tasks while the responses are
        /// walked.
        /// </summary>
        private ReviewAuditReportWorkItemMetaData GetReviewItemMetaInfoModelForAuditReport(ReviewMetaInfo reviewInfo, KeyValuePair<ReviewItemInfo, List<ReviewResponseMetaInfo>> reviewItemResponseMapping,
            List<IServerElement> reviewInfoWorkItems, List<TfsUserInfo> allReviewTfsUserInfos, int reviewId, ref int notRatedCount,
            ref int totalApprovedCount, ref int totalRejectedCount, ref int totalNotRespondedCount, ref int totalReviewerResponsesCount)
        {
            DebugLogger.LogDebug(nameof(ReviewRepository) + "." + nameof(GetReviewItemMetaInfoModelForAuditReport) + "::Start");

            // The key is the review item, and the value holds every response recorded against it.
            var workItemInfo = reviewItemResponseMapping.Key;
            var reviewResponseMetaInfos = reviewItemResponseMapping.Value;

            // Returned as is when no approver or stakeholder has responded or when an exception is
            // caught; its fields are set only at the end of the try block.
            var reviewItemMetaInfo = new ReviewAuditReportWorkItemMetaData();
            var responsesDataCollection = new ReviewAuditReportResponsesDataCollection();
            // Set only when an approver or stakeholder has a finished response, and it decides
            // whether the model is filled.
            var isResponded = false;
            var approvedCount = 0;
            var rejectCount = 0;
            // Per-item counts; the ref totals above carry the same increments across all items.
            var reviewedCount = 0;

            try
            {
                // Directory entries of approvers and stakeholders who have responded. It is built
                // before the tasks start because the discussions task reads it, and the response
                // loop uses it for the account-name suffix.
                var lstTfsUserInfo = new List<TfsUserInfo>();
                if (reviewInfo.Approvers != null || reviewInfo.StakeHolders != null)
                {
                    if (workItemInfo is not null)
                    {
                        var responders = new List<string>();
                        if (reviewInfo.Approvers != null)
                        {
                            var reviewApproverIds = reviewInfo.Approvers.Select(appr => appr.Id).ToList();
                            for (var index = 0; index < reviewApproverIds.Count; index++)
                            {
                                var id = reviewApproverIds[index];

                                // Only the first response by this approver is checked, so an
                                // approver whose first response is pending is not added here.
                                ReviewResponseMetaInfo resp =
                                    reviewResponseMetaInfos.Find(rmi => rmi.ResponderId == id);
                                if (resp is not null && resp.Responded)
                                {
                                    var foundUserTfs = allReviewTfsUserInfos.FirstOrDefault(u => u.Id == id);
                                    if (foundUserTfs is not null)
                                    {
                                        // Contains keeps one entry per user even when someone is
                                        // both approver and stakeholder.
                                        if (foundUserTfs is not null && !lstTfsUserInfo.Contains(foundUserTfs))
                                        {
                                            lstTfsUserInfo.Add(foundUserTfs);
                                        }
                                    }
                                }
                            }
                        }

                        if (reviewInfo.StakeHolders != null)
                        {
                            var reviewStakeholderIds = reviewInfo.StakeHolders.Select(appr => appr.Id).ToList();
                            for (var index = 0; index < reviewStakeholderIds.Count; index++)
                            {
                                var id = reviewStakeholderIds[index];

                                // Same lookup as for approvers, applied to stakeholders.
                                ReviewResponseMetaInfo resp =
                                    reviewResponseMetaInfos.Find(rmi => rmi.ResponderId == id);
                                if (resp is not null && resp.Responded)
                                {
                                    var foundUserTfs = allReviewTfsUserInfos.FirstOrDefault(u => u.Id == id);
                                    if (foundUserTfs is not null)
                                    {
                                        if (foundUserTfs is not null && !lstTfsUserInfo.Contains(foundUserTfs))
                                        {
                                            lstTfsUserInfo.Add(foundUserTfs);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                Dictionary<string, DiscussionModelCollection> discussions = null;
                // Runs the async discussion lookup and blocks on its result inside a pool task.
                // The captured local is read only after the Wait call below, which makes the write
                // visible.
                var secondTask = new Task(() =>
                {
                    discussions = GetAllResponseBasedDiscussionsOfReviewItems(reviewResponseMetaInfos, lstTfsUserInfo).Result;
                });
                secondTask.Start();

                Dictionary<string, ReviewAuditReportAssociatedLinksInfoCollection> associatedLinks = null;
                // Runs GetAllResponseBasedAssociatedLinksOfReviewItems in parallel with the
                // discussions task, in the same pattern.
                var thirdTask = new Task(() =>
                {
                    associatedLinks = GetAllResponseBasedAssociatedLinksOfReviewItems(reviewResponseMetaInfos, reviewId).Result;
                });
                thirdTask.Start();

                // Maps responder id to the reviewing work item id of the first response handled
                // for that responder.
                var responseIdWorkitemIdMappedCollection = new Dictionary<string, int>();

                foreach (var responseMetaInfo in reviewResponseMetaInfos)
                {
                    // True when the responder id was recorded before and this reviewing work item
                    // id appears among the recorded values, not necessarily paired with this
                    // responder. It keeps a repeated response from being subtracted or counted
                    // twice.
                    bool responseAlreadyProcessed = responseIdWorkitemIdMappedCollection.ContainsKey(responseMetaInfo.ResponderId) &&
                        responseIdWorkitemIdMappedCollection.ContainsValue(responseMetaInfo.ReviewingWorkItemId);

                    var responserResponseInfo = new ReviewAuditReportReponsesData();
                    if (responseMetaInfo.Responded)
                    {
                        ReviewResponseData responseData = null;

                        // When the response has no data, the time shown is the invariant-culture
                        // text of DateTime.MaxValue.
                        var responseTime = DateTime.MaxValue.ToString(CultureInfo.InvariantCulture);
                        responseData = responseMetaInfo.ReviewResponseData;
                        if (responseData is not null)
                        {
                            responseTime = responseData.ResponseTime;
                        }

                        var comment = responseMetaInfo.Description;

                        // Only approvers and stakeholders get a filled row and update the
                        // counters; any other responder takes the else branch below.
                        if ((reviewInfo.Approvers != null && reviewInfo.Approvers.Exists(user => user.Id == responseMetaInfo.ResponderId))
                            || (reviewInfo.StakeHolders != null && reviewInfo.StakeHolders.Exists(user => user.Id == responseMetaInfo.ResponderId)))
                        {
                            isResponded = true;

                            var appendUserAccountIdToDisplayName = string.Empty;
                            // The account-name suffix is added only for responders found in the
                            // directory list built above.
                            var foundTfsUser = lstTfsUserInfo?.Find(user => user.Id == responseMetaInfo.ResponderId);
                            if (foundTfsUser is not null)
                            {
                                appendUserAccountIdToDisplayName = string.Format(CONST_USER_INFO_FORMAT_AUDIT_REPORT, foundTfsUser.AccountName);
                            }

                            var responderRole = string.Empty;
                            var respondedUserFinalResp = false;
                            var respondedUser = CONST_RESPONDER_REVIEWED;
                            // Role comes from the approver list whenever it exists, so a
                            // stakeholder who is not an approver is labelled a reviewer. The
                            // stakeholder list decides only when there is no approver list, and
                            // then its members are labelled approvers.
                            if (reviewInfo.Approvers != null)
                            {
                                responderRole =
                                    reviewInfo.Approvers.Exists(user => user.Id == responseMetaInfo.ResponderId) ? CONST_RESPONDER_APPROVER : CONST_RESPONDER_REVIEWER;

                                // Only a responder labelled approver gets the accepted or rejected
                                // history status; everyone else keeps the reviewed status.
                                respondedUserFinalResp = reviewInfo.Approvers.Exists(user => user.Id == responseMetaInfo.ResponderId) ? true : false;
                            }
                            else if (reviewInfo.StakeHolders != null)
                            {
                                responderRole =
                                    reviewInfo.StakeHolders.Exists(user => user.Id == responseMetaInfo.ResponderId) ? CONST_RESPONDER_APPROVER : CONST_RESPONDER_REVIEWER;

                                respondedUserFinalResp = reviewInfo.StakeHolders.Exists(user => user.Id == responseMetaInfo.ResponderId) ? true : false;
                            }

                            if (responseMetaInfo.ResponderRating == ResponseState.Approved)
                            {
                                // use the below logic for calculating the not rated count properly. earlier though we have all approvers' participation listed in the
                                // approvers node, we have only those user's review responses(a single respond) which has been already finalized and that makes, the above
                                // logic of capturing the approvers counts explicitly not exact. hence the below specialized logic
                                if (!responseAlreadyProcessed)
                                {
                                    notRatedCount = notRatedCount - 1;
                                    totalNotRespondedCount = totalNotRespondedCount - 1;
                                }

                                // Approvals count only for approver list members; a stakeholder's
                                // approval adds a row but changes neither approval count.
                                if (reviewInfo.Approvers != null &&
                                    reviewInfo.Approvers.Exists(user => user.Id == responseMetaInfo.ResponderId))
                                {
                                    approvedCount++;
                                    totalApprovedCount = totalApprovedCount + 1;
                                }

                                responserResponseInfo.ResponderName = responseMetaInfo.ResponderInfo.DisplayName + appendUserAccountIdToDisplayName;
                                if (respondedUserFinalResp)
                                {
                                    respondedUser = CONST_RESP_ACCEPTED_HISTORY_VALUE;
                                }

                                responserResponseInfo.Status = respondedUser;
                                // Revision and update id are stored as text in the row.
                                responserResponseInfo.ReviewingItemResponseRev = responseMetaInfo.ReviewingItemResponseRev.ToString();
                                responserResponseInfo.ReviewingItemResponseUpdateId = responseMetaInfo.ReviewingItemResponseUpdateId.ToString();
                                responserResponseInfo.ResponseTime = responseTime;
                                responserResponseInfo.Comments = comment;
                                responserResponseInfo.ResponderId = responseMetaInfo.ResponderId;
                                responserResponseInfo.Role = responderRole;
                                responserResponseInfo.ResponseId = responseMetaInfo.ResponseId;
                                // The decision is the custom response state when one is attached,
                                // and empty otherwise.
                                if (responseData != null)
                                {
                                    if(responseData.ResponseCustomStateInfos!=null)
                                        responserResponseInfo.Decision = responseData.ResponseCustomStateInfos.ResponseCustomState;
                                    else
                                        responserResponseInfo.Decision = string.Empty;
                                }
                                else
                                    responserResponseInfo.Decision = string.Empty;
                                responsesDataCollection.Add(responserResponseInfo);

                            }
                            else if (responseMetaInfo.ResponderRating == ResponseState.Rejected)
                            {
                                // Unlike the approval branch, these decrements do not depend on
                                // whether the response was already processed.
                                notRatedCount = notRatedCount - 1;
                                totalNotRespondedCount = totalNotRespondedCount - 1;

                                // Rejections count only for approver list members, in the same way
                                // as approvals.
                                if (reviewInfo.Approvers != null &&
                                    reviewInfo.Approvers.Exists(user => user.Id == responseMetaInfo.ResponderId))
                                {
                                    rejectCount++;
                                    totalRejectedCount = totalRejectedCount + 1;
                                }

                                responserResponseInfo.ResponderName = responseMetaInfo.ResponderInfo.DisplayName + appendUserAccountIdToDisplayName;
                                if (respondedUserFinalResp)
                                {
                                    respondedUser = CONST_RESP_REJECTED_HISTORY_VALUE;
                                }

                                responserResponseInfo.Status = respondedUser;
                                responserResponseInfo.ReviewingItemResponseRev = responseMetaInfo.ReviewingItemResponseRev.ToString();
                                responserResponseInfo.ReviewingItemResponseUpdateId = responseMetaInfo.ReviewingItemResponseUpdateId.ToString();
                                responserResponseInfo.ResponseTime = responseTime;
                                responserResponseInfo.Comments = comment;
                                responserResponseInfo.ResponderId = responseMetaInfo.ResponderId;
                                responserResponseInfo.Role = responderRole;
                                responserResponseInfo.ResponseId = responseMetaInfo.ResponseId;
                                if (responseData is not null)
                                {
                                    if (responseData.ResponseCustomStateInfos != null)
                                        responserResponseInfo.Decision = responseData.ResponseCustomStateInfos.ResponseCustomState;
                                    else
                                        responserResponseInfo.Decision = string.Empty;
                                }
                                else
                                    responserResponseInfo.Decision = string.Empty;
                                responsesDataCollection.Add(responserResponseInfo);
                            }

                            // Runs for every rating, so a stakeholder's response with a rating
                            // other than approved or rejected adds no row but still counts as
                            // reviewed, once per processed pair.
                            if ((reviewInfo.StakeHolders != null &&
                                reviewInfo.StakeHolders.Exists(user => user.Id == responseMetaInfo.ResponderId)) && 
                                !responseAlreadyProcessed)
                            {
                                reviewedCount++;
                                totalReviewerResponsesCount = totalReviewerResponsesCount + 1;
                            }
                        }
                        else
                        {
                            // A responder outside both lists gets a row holding only counts: zero
                            // approvals and rejections and a snapshot of the item's not-rated
                            // count at this point in the loop.
                            responserResponseInfo.ApprovedCount = "0";
                            responserResponseInfo.RejectedCount = "0";
                            responserResponseInfo.NotRatedCount = notRatedCount.ToString();
                            responsesDataCollection.Add(responserResponseInfo);
                        }
                    }
                    else
                    {
                        // A pending response leaves both not-responded counts as they are: the
                        // caller starts the item's count from every participant and the total
                        // from every participant of every item, so it is already in both. Its row
                        // has empty name, status, revision, time and comment fields so the report
                        // still shows one row per response.

                        responserResponseInfo.ResponderName = "";
                        responserResponseInfo.Status = "";
                        responserResponseInfo.ReviewingItemResponseRev = "";

                        responserResponseInfo.ResponseTime = "";
                        responserResponseInfo.Comments = "";
                        responsesDataCollection.Add(responserResponseInfo);
                    }

                    // Recorded after the row is built, so the first response for a pair is
                    // processed in full and later matches are treated as repeats.
                    if (!responseAlreadyProcessed)
                        responseIdWorkitemIdMappedCollection.Add(responseMetaInfo.ResponderId, responseMetaInfo.ReviewingWorkItemId);
                }

                // When no approver or stakeholder responded, the model stays empty and neither
                // background task is waited on.
                if (isResponded)
                {
                    reviewItemMetaInfo.ApprovedCount = approvedCount.ToString();
                    reviewItemMetaInfo.RejectedCount = rejectCount.ToString();
                    reviewItemMetaInfo.ReviewedCount = reviewedCount.ToString();
                    reviewItemMetaInfo.ResponsesData = responsesDataCollection;
                    reviewItemMetaInfo.WorkItemId = workItemInfo.ItemId.ToString();
                    reviewItemMetaInfo.WorkItemTitle = workItemInfo.ItemTitle;

                    if (secondTask is not null) 
                    { 
                        // Wait rethrows a failure from the task as an AggregateException, which
                        // the catch below logs, leaving the model partly filled.
                        secondTask.Wait(); 
                        reviewItemMetaInfo.DiscussionData = discussions;
                    }
                    if (thirdTask is not null) 
                    { 
                        thirdTask.Wait(); 
                        reviewItemMetaInfo.AssociatedLinks = associatedLinks;
                    }
                }
            }
            catch (Exception exception)
            {
                // Counter changes made before the exception stay in the caller's totals, because
                // the ref parameters are updated in place.
                DebugLogger.LogError(exception);
                DebugLogger.LogDebug(exception.Message);
            }

            DebugLogger.LogDebug(nameof(ReviewRepository) + "." + nameof(GetReviewItemMetaInfoModelForAuditReport) + "::End");

            return reviewItemMetaInfo;
        }

        //Copy outcome/response data into new model
        private Dictionary<string, Dictionary<string, List<string>>> GetReviewItemMetaInfoForAuditReport(List<ReviewResponseMetaInfo> itemInfo, 
            int rootWorkItemOfReview)
        {
            // Groups each response's contents by responder display name, one inner map per
            // outcome: approved, rejected and change requested, which is stored under the
            // additional-information key. Responses with any other rating are fetched but left
            // out.
            var reviewItemMetaInfo = new Dictionary<string, Dictionary<string, List<string>>>();
            var approvalList = new Dictionary<string, List<string>>();
            var rejectionList = new Dictionary<string, List<string>>();
            var notOkMessageList = new Dictionary<string, List<string>>();


            foreach (var responseMetaInfo in itemInfo)
            {

                // Blocks on one GetResponses call per response, one at a time, for the response id
                // within the review's root work item.
                var reviewResponseItems = GetResponses(responseMetaInfo.ResponseId, rootWorkItemOfReview).Result;
                if (responseMetaInfo.ResponderRating is ResponseState.Approved)
                {
                    var response = new List<string>();
                    foreach (var reviewResponseItem in reviewResponseItems)
                    {
                        response.Add(reviewResponseItem.ResponseContent);
                    }

                    // Repeated display names are merged. Example: two approved responses from the
                    // same name with 2 and 1 contents give one key holding 3 strings, in response
                    // order.
                    if (!approvalList.ContainsKey(responseMetaInfo.ResponderInfo.DisplayName))
                    { 
                         approvalList.Add(responseMetaInfo.ResponderInfo.DisplayName, response);
                    }
                    else
                    {
                        approvalList[responseMetaInfo.ResponderInfo.DisplayName].AddRange(response);
                    }
                }
                else if (responseMetaInfo.ResponderRating is ResponseState.Rejected)
                {
                    var response = new List<string>();
                    foreach (var reviewResponseItem in reviewResponseItems)
                    {
                        response.Add(reviewResponseItem.ResponseContent);
                    }

                    // Rejections are grouped by display name in the same way.
                    if (!rejectionList.ContainsKey(responseMetaInfo.ResponderInfo.DisplayName))
                    {
                        rejectionList.Add(responseMetaInfo.ResponderInfo.DisplayName, response);
                    }
                    else
                    {
                        rejectionList[responseMetaInfo.ResponderInfo.DisplayName].AddRange(response);
                    }
                }
                else if (responseMetaInfo.ResponderRating is ResponseState.ChangeRequested)
                {
                    var response = new List<string>();
                    foreach (var reviewResponseItem in reviewResponseItems)
                    {
                        response.Add(reviewResponseItem.ResponseContent);
                    }

                    // Change-requested responses are grouped the same way into the
                    // additional-information map.
                    if (!notOkMessageList.ContainsKey(responseMetaInfo.ResponderInfo.DisplayName))
                    {
                        notOkMessageList.Add(responseMetaInfo.ResponderInfo.DisplayName, response);
                    }
                    else
                    {
                        notOkMessageList[responseMetaInfo.ResponderInfo.DisplayName].AddRange(response);
                    }
                }

                // The same three maps are assigned on every pass, so the result holds all three
                // keys once any response is processed, and an empty input returns an empty outer
                // dictionary.
                reviewItemMetaInfo["Response.State.Approved"] = approvalList;
                reviewItemMetaInfo["Response.State.Rejected"] = rejectionList;
                reviewItemMetaInfo["Response.State.AdditionalInformationRequested"] = notOkMessageList;
            }

            return reviewItemMetaInfo;
        }
    }
}
