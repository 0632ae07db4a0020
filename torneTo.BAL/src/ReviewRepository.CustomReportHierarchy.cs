/*
 * Builds the data behind a custom audit report for a review and refreshes the user names shown in
 * it. PopulateAuditDataHierarchyForCustomReport takes the first id in AllWorkItemIDs as the
 * review's own work item. It loads the review meta info and that work item's server element in
 * parallel, then fills one row per review item and running totals for approved, rejected, not
 * responded and reviewed. GetApproversAndStakeholderUsers and GetApproversUserInfo resolve
 * participant GUIDs into identity records through mPersistenceServer.
 * CheckMissingCustomStateInfoRecursivelyAndSetInResponse walks a response's revisions back to find
 * when and by whom its custom state was set, and UpdateAllUserCurrentDisplayName overwrites stored
 * names with current display names.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using MongoDB.Bson;
using Newtonsoft.Json;
using torneTo.Web.Persistence;
using HtmlAgilityPack;


using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Globalization;
using System.ServiceModel.Syndication;
using System.Xml.Xsl;
using System.Threading.Tasks;



namespace torneTo.BAL
{
    /// <summary>
    /// x-doorstop-active: true
    /// x-doorstop-comment:
    ///     - Respond to the Review.
    /// </summary>
    /// <x-doorstop-uid>{64C441B6-F521-476f-99D8-2E855F91EBB7}</x-doorstop-uid>
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        #region private methods

        /// <summary>
        /// Recursively travel and navigate to custom state info revision and assign it in the response.
        /// </summary>
        /// <param name="legacyResponse"></param>
        /// <param name="currentRevision"></param>
        /// <param name="previousRevision"></param>
        /// <param name="approversAndStakeHolders"></param>
        private void CheckMissingCustomStateInfoRecursivelyAndSetInResponse(ReviewResponseMetaInfo legacyResponse, int currentRevision, int previousRevision, List<TfsUserInfo> approversAndStakeHolders)
        {
            // The whole walk, including every recursive step, sits inside this try, so a failure
            // at any depth is logged and swallowed. The response keeps whatever custom state date
            // and user were already set on it.
            try
            {
                // Revision numbers start at 1, so the walk ends once previousRevision falls to
                // zero. In that case the oldest revision was reached without finding a change, and
                // nothing is written to the response.
                if (currentRevision <= 0 || previousRevision <= 0)
                    return;
                // Both revisions are read from the same work item. If either read returns null or
                // is not an IServerElement, the method stops without recursing and leaves the
                // response unchanged.
                int workItemId = legacyResponse.LegacyResponseWorkItemId;
                IServerElement dbItemCurrentRevision = mPersistenceServer.ServerElements.Get(workItemId, currentRevision, true, true) as IServerElement;
                IServerElement dbItemPreviousRevision = mPersistenceServer.ServerElements.Get(workItemId, previousRevision, true, true) as IServerElement;
                if (dbItemCurrentRevision != null && dbItemPreviousRevision != null)
                {
                    // The system info field holds the response data as JSON. Only its
                    // ResponseCustomState value is compared between the two revisions.
                    string jsonData = dbItemCurrentRevision.Properties[CONST_SYSTEM_INFO_FIELD].Value.ToString();
                    ReviewResponseData respData = GetResponseDataFromJson(jsonData);
                    // A current revision with no custom state cannot be where the state was set.
                    // The else branch therefore keeps stepping back.
                    if (!string.IsNullOrEmpty(respData.ResponseCustomState))
                    {
                        jsonData = dbItemPreviousRevision.Properties[CONST_SYSTEM_INFO_FIELD].Value.ToString();
                        ReviewResponseData prevRespData = GetResponseDataFromJson(jsonData);
                        // The current revision is taken as the point where the state was set when
                        // the previous revision has no state or a different one. The Equals call
                        // is an ordinal, case-sensitive comparison. For example, starting at 5/4,
                        // if revisions 5 and 4 both hold "A" and revision 3 holds nothing, the
                        // walk moves to 4/3 and stamps revision 4's change date and user.
                        if (string.IsNullOrEmpty(prevRespData.ResponseCustomState) || ((!string.IsNullOrEmpty(prevRespData.ResponseCustomState)) && !(respData.ResponseCustomState.Equals(prevRespData.ResponseCustomState))))
                        {
                            // The revision info of the matched revision supplies both the change
                            // time and the display name of whoever saved it.
                            RevisionInfo revInfo = BalCommonUtility.GetRevisionInfoOfServerElement(dbItemCurrentRevision);
                            DateTime returnDate;
                            // The date is parsed with the invariant culture. It is then stored as
                            // a UTC string in invariant format, so the stored value does not
                            // depend on the server's locale. If parsing fails, the existing
                            // datetime on the response is left as it was.
                            if (DateTime.TryParse(revInfo.LastChangedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out returnDate))
                            {
                                legacyResponse.ReviewResponseData.ResponseCustomStateInfos.ResponseCustomStateDatetime = returnDate.ToUniversalTime().ToString(CultureInfo.InvariantCulture);
                            }
                            string revisedBy = revInfo.LastChangedBy;
                            if (!string.IsNullOrEmpty(revisedBy))
                            {
                                // The lookup is by display name, not by id. If the persistence
                                // server finds no identity, the review's own approvers and
                                // stakeholders list is tried. The result can still be null, and
                                // null is then written to the response.
                                TfsUserInfo responseCustomStateUser = mPersistenceServer.GetTfsUserByDisplayName(revisedBy);
                                responseCustomStateUser = responseCustomStateUser ?? GetUserByDisplayNameFromReviewParticipantsList(revisedBy, approversAndStakeHolders);
                                legacyResponse.ReviewResponseData.ResponseCustomStateInfos.ResponseCustomStateUserInfo = responseCustomStateUser;
                            }
                            // Returning here ends the walk at the first revision where the state
                            // changed, so older revisions are never read.
                            return;
                        }
                        else
                        {
                            // Both revision numbers move back by one, giving a sliding pair such
                            // as 5/4, then 4/3, then 3/2. Each step reads two elements, so a long
                            // history means one recursion level and two reads per revision.
                            currentRevision = previousRevision;
                            previousRevision--;
                            CheckMissingCustomStateInfoRecursivelyAndSetInResponse(legacyResponse, currentRevision, previousRevision, approversAndStakeHolders);
                        }
                    }
                    else
                    {
                        // Same backward step as in the other branch, taken when the current
                        // revision carries no custom state at all.
                        currentRevision = previousRevision;
                        previousRevision--;
                        CheckMissingCustomStateInfoRecursivelyAndSetInResponse(legacyResponse, currentRevision, previousRevision, approversAndStakeHolders);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }
        // This method update all user display name with Current display name of user
        private ReviewAuditReportApprovalAndReviewalMetaData UpdateAllUserCurrentDisplayName(ReviewAuditReportApprovalAndReviewalMetaData reviewData)
        {
            // The method updates the objects inside reviewData in place. It also rebuilds the
            // participant, discussion and work item lists, and returns the same instance.
            DebugLogger.LogStart("ReviewRepository", "UpdateAllUserCurrentDisplayName");
            var oTime = DateTime.Now.Ticks;
            try
            {
                // Per-call cache from the raw Id string to the display name, so each identity
                // found is fetched only once across all sections. An Id that returns no identity
                // is not cached and is queried again each time it appears.
                Dictionary<string, string> oIdDisplayName = new Dictionary<string, string>();
                // The Guid declared here is reused through out Id by every later TryParse in the
                // method. Each lookup uses the value parsed immediately before it.
                if (reviewData.Author != null && Guid.TryParse(reviewData.Author.Id, out Guid Id))
                {
                    var targetUser = mPersistenceServer.GetTfsIdentities(new Guid[] { Id });
                    if (targetUser != null && targetUser.Count > 0)
                    {
                        reviewData.Author.DisplayName = targetUser[0].DisplayName;
                        oIdDisplayName.Add(reviewData.Author.Id, targetUser[0].DisplayName);
                    }
                }
                //Updating Approver Names
                if (reviewData.Approvers != null && reviewData.Approvers.Count() > 0)
                {
                    // Approvers are copied into a new list. An approver whose Id does not parse as
                    // a GUID is not added, so it drops out of reviewData.Approvers.
                    List<UserInfoWithCompletedState> Approvers = new List<UserInfoWithCompletedState>();
                    foreach (var user in reviewData.Approvers)
                    {
                        if (Guid.TryParse(user.Id, out Id))
                        {
                            if (oIdDisplayName.ContainsKey(user.Id))
                            {
                                user.Name = oIdDisplayName[user.Id];
                            }
                            else
                            {
                                var targetUser = mPersistenceServer.GetTfsIdentities(new Guid[] { Id });
                                if (targetUser != null && targetUser.Count > 0)
                                {
                                    user.Name = targetUser[0].DisplayName;
                                    oIdDisplayName.Add(user.Id, targetUser[0].DisplayName);
                                }
                            }
                            Approvers.Add(user);
                        }
                    }
                    // The rebuilt list replaces the original even when some Ids were not found.
                    // Those entries keep their stored names.
                    reviewData.Approvers = Approvers;
                }
                //Updating Reviewers Names
                if (reviewData.Reviewers != null && reviewData.Reviewers.Count() > 0)
                {
                    // Reviewers follow the same rule as approvers: entries without a GUID Id are
                    // left out of the rebuilt list.
                    List<UserInfoWithCompletedState> Reviewers = new List<UserInfoWithCompletedState>();
                    foreach (var user in reviewData.Reviewers)
                    {
                        if (Guid.TryParse(user.Id, out Id))
                        {
                            if (oIdDisplayName.ContainsKey(user.Id))
                            {
                                user.Name = oIdDisplayName[user.Id];
                            }
                            else
                            {
                                var targetUser = mPersistenceServer.GetTfsIdentities(new Guid[] { Id });
                                if (targetUser != null && targetUser.Count > 0)
                                {
                                    user.Name = targetUser[0].DisplayName;
                                    oIdDisplayName.Add(user.Id, targetUser[0].DisplayName);
                                }
                            }
                            Reviewers.Add(user);
                        }
                    }
                    reviewData.Reviewers = Reviewers;
                }
                //Updating Source Review 
                if (reviewData.SourceReviewInfo != null && reviewData.SourceReviewInfo.CreatedBy != null && !string.IsNullOrEmpty(reviewData.SourceReviewInfo.CreatedBy.Id) && Guid.TryParse(reviewData.SourceReviewInfo.CreatedBy.Id, out Id))
                {
                    if (oIdDisplayName.ContainsKey(reviewData.SourceReviewInfo.CreatedBy.Id))
                    {
                        reviewData.SourceReviewInfo.CreatedBy.DisplayName = oIdDisplayName[reviewData.SourceReviewInfo.CreatedBy.Id];
                    }
                    else
                    {
                        var targetUser = mPersistenceServer.GetTfsIdentities(new Guid[] { Id });
                        if (targetUser != null && targetUser.Count > 0)
                        {
                            reviewData.SourceReviewInfo.CreatedBy.DisplayName = targetUser[0].DisplayName;
                            oIdDisplayName.Add(reviewData.SourceReviewInfo.CreatedBy.Id, targetUser[0].DisplayName);
                        }
                    }
                }
                //Updating Review Comments
                if (reviewData.ReviewDetailDiscussions != null && reviewData.ReviewDetailDiscussions.Count > 0)
                {
                    // Unlike the participant lists, every discussion entry is re-added whether or
                    // not its user Id parses. Only the names are conditional.
                    DiscussionModelCollection revDiscussion = new DiscussionModelCollection();
                    foreach (var info in reviewData.ReviewDetailDiscussions)
                    {
                        // For discussions, both UserDetails.DisplayName and the entry's own Name
                        // receive the current display name.
                        if (info.UserDetails != null && !string.IsNullOrEmpty(info.UserDetails.Id) && Guid.TryParse(info.UserDetails.Id, out Id))
                        {
                            if (oIdDisplayName.ContainsKey(info.UserDetails.Id))
                            {
                                info.UserDetails.DisplayName = oIdDisplayName[info.UserDetails.Id];
                                info.Name = oIdDisplayName[info.UserDetails.Id];
                            }
                            else
                            {
                                var targetUser = mPersistenceServer.GetTfsIdentities(new Guid[] { Id });
                                if (targetUser != null && targetUser.Count > 0)
                                {
                                    info.UserDetails.DisplayName = targetUser[0].DisplayName;
                                    info.Name = targetUser[0].DisplayName;
                                    oIdDisplayName.Add(info.UserDetails.Id, targetUser[0].DisplayName);
                                }
                            }
                        }
                        revDiscussion.Add(info);
                    }
                    reviewData.ReviewDetailDiscussions = revDiscussion;
                }
                //Updating WorkItem Response Data
                if (reviewData.WorkItems != null && reviewData.WorkItems.Count() > 0)
                {
                    List<ReviewReportWorkItemsMetaData> workItemData = new List<ReviewReportWorkItemsMetaData>();
                    // Each work item's responses are rebuilt, and so are each response's action
                    // comments. All of them are then written back, so the nesting of
                    // reviewData.WorkItems stays the same.
                    foreach (var info in reviewData.WorkItems)
                    {
                        List<ReviewReportResponsesMetaData> wiResponsesMetaData = new List<ReviewReportResponsesMetaData>();
                        foreach (var wiResponses in info.WiResponsesMetaData)
                        {
                            if (wiResponses.ResponderInfo != null && Guid.TryParse(wiResponses.ResponderInfo.Id, out Id))
                            {
                                if (oIdDisplayName.ContainsKey(wiResponses.ResponderInfo.Id))
                                {
                                    wiResponses.ResponderInfo.DisplayName = oIdDisplayName[wiResponses.ResponderInfo.Id];
                                }
                                else
                                {
                                    var targetUser = mPersistenceServer.GetTfsIdentities(new Guid[] { Id });
                                    if (targetUser != null && targetUser.Count > 0)
                                    {
                                        wiResponses.ResponderInfo.DisplayName = targetUser[0].DisplayName;
                                        oIdDisplayName.Add(wiResponses.ResponderInfo.Id, targetUser[0].DisplayName);
                                    }
                                }
                            }
                            // An action comment is added to the rebuilt collection only when its
                            // user Id is a GUID. Comments without a parsable user Id are dropped
                            // from RevWiActionComments.
                            if (wiResponses.RevWiActionComments != null && wiResponses.RevWiActionComments.Count > 0)
                            {
                                DiscussionModelCollection wiActionComment = new DiscussionModelCollection();
                                foreach (var comments in wiResponses.RevWiActionComments)
                                {
                                    if (comments.UserDetails != null && !string.IsNullOrEmpty(comments.UserDetails.Id) && Guid.TryParse(comments.UserDetails.Id, out Id))
                                    {
                                        if (oIdDisplayName.ContainsKey(comments.UserDetails.Id))
                                        {
                                            comments.UserDetails.DisplayName = oIdDisplayName[comments.UserDetails.Id];
                                            comments.Name = oIdDisplayName[comments.UserDetails.Id];
                                        }
                                        else
                                        {
                                            var targetUser = mPersistenceServer.GetTfsIdentities(new Guid[] { Id });
                                            if (targetUser != null && targetUser.Count > 0)
                                            {
                                                comments.UserDetails.DisplayName = targetUser[0].DisplayName;
                                                comments.Name = targetUser[0].DisplayName;
                                                oIdDisplayName.Add(comments.UserDetails.Id, targetUser[0].DisplayName);
                                            }
                                        }
                                        wiActionComment.Add(comments);
                                    }
                                }
                                wiResponses.RevWiActionComments = wiActionComment;
                            }
                            wiResponsesMetaData.Add(wiResponses);
                        }
                        info.WiResponsesMetaData = wiResponsesMetaData;
                        workItemData.Add(info);
                    }
                    reviewData.WorkItems = workItemData;
                }
            }
            catch (Exception ex)
            {
                // On any exception the method returns null instead of reviewData, although changes
                // already made to reviewData's objects stay in place. Callers must handle the
                // null.
                DebugLogger.LogError(ex);
                oTime = DateTime.Now.Ticks - oTime;
                var t = new DateTime(oTime);
                DebugLogger.LogInfo("Time taken to update all display names is: " + t.Minute.ToString() + "mins: " + t.Second.ToString() + "secs.");
                DebugLogger.LogEnd("ReviewRepository", "UpdateAllUserCurrentDisplayName");
                return null;
            }
            // The elapsed ticks are turned into a DateTime only to read minute and second
            // components. For example, 75 seconds logs as "1mins: 15secs."
            oTime = DateTime.Now.Ticks - oTime;
            var elapsedTime = new DateTime(oTime);
            DebugLogger.LogInfo("Time taken to update all display names is: " + elapsedTime.Minute.ToString() + "mins: " + elapsedTime.Second.ToString() + "secs.");
            DebugLogger.LogEnd("ReviewRepository", "UpdateAllUserCurrentDisplayName");
            return reviewData;
        }
        #endregion private methods
        #region Audit Data Hierarchy for Custom Report

        public async Task<ReviewAuditReportMetaData> PopulateAuditDataHierarchyForCustomReport(CustomReportGenerationParamters workItemInfos)
        {
            // The result is always returned, never null. When the work item list is empty, the
            // root element is missing or an exception occurs, some or all of its fields stay at
            // their defaults.
            DebugLogger.LogDebug("ReviewRepository.PopulateAuditDataHierarchyForCustomReport::Start");
            ReviewAuditReportMetaData metaData = new ReviewAuditReportMetaData();
            try
            {
                ReviewMetaInfo reviewInfo = null;
                List<IServerElement> elements = null;
                ReviewAuditReportWorkItemMetaData result = null;
                ReviewAuditReportWorkItemMetaDataCollection metaDataCollection = new ReviewAuditReportWorkItemMetaDataCollection();
                // notRatedCount is the per-item not-responded count and is reset for each item.
                // The total counters accumulate across all items and are passed by reference to
                // the per-item builder.
                int notRatedCount = 0;
                int totalApprovedCount = 0;
                int totalRejectedCount = 0;
                int totalNotRespondedCount = 0;
                int totalReviewerResponsesCount = 0;
                // Only the first id in AllWorkItemIDs is used, as the review's root work item.
                if (workItemInfos.AllWorkItemIDs.Count <= 0)
                {
                    DebugLogger.LogDebug("The work item with created review does not found");
                    return metaData;
                }
                // This task loads the review meta info and seeds the total not-responded count as
                // items × (approvers + stakeholders). For example, 3 items with 2 approvers and 1
                // stakeholder start at 9. Awaiting the task makes its writes to the captured
                // locals visible afterwards.
                var approvalTask = new Task(() =>
                {
                    reviewInfo = GetReviewDetailsForAuditReport(workItemInfos.AllWorkItemIDs[0], string.Empty).Result;
                    if (reviewInfo != null && reviewInfo.Approvers != null)
                    {
                        totalNotRespondedCount = reviewInfo.Items.Count * reviewInfo.Approvers.Count;
                        totalNotRespondedCount += reviewInfo.Items.Count * reviewInfo.StakeHolders.Count;
                    }
                    return;
                });
                // This task fetches the root work item's server element concurrently with the
                // review lookup. Its result is read only after it is awaited further down.
                var getReviewWorkItemTask = new Task(() =>
                {
                    var list = mPersistenceServer.ServerElements.Get(new int[] { workItemInfos.AllWorkItemIDs[0] }, false, true, true, null, true, true);
                    elements = list.Cast<IServerElement>().ToList();
                });

                approvalTask.Start();
                getReviewWorkItemTask.Start();
                // Only the review task is awaited here, because building the rows needs reviewInfo
                // but not the root element. The work item fetch may still be running meanwhile.
                await approvalTask;

                if (reviewInfo != null)
                {
                    // All review items are fetched in a single batched call, and null entries are
                    // filtered out. Each row then looks up its element in this list.
                    var itemsToBeRetrieved = reviewInfo.Items.Select(appr => appr.ItemId).ToArray();
                    var actualElems = mPersistenceServer.ServerElements.Get(itemsToBeRetrieved, true, true, true, null, true, true);
                    List<IServerElement> itemElements = new List<IServerElement>();
                    if (actualElems != null && actualElems.Length>0)
                    {
                        itemElements = actualElems.Where(item => item != null).Select(item => item as IServerElement).ToList();
                    }


                   
                    // Maps each review item to its list of responses. Each dictionary entry
                    // produces exactly one row in the result collection.
                    var elementResponseDictionary = GetReviewResponseMetaInfosOfAllItems(reviewInfo,null,false);
                    List<TfsUserInfo> approversAndStakeholders = GetApproversAndStakeholderUsers(reviewInfo);


                    foreach (KeyValuePair<ReviewItemInfo, List<ReviewResponseMetaInfo>> item in elementResponseDictionary)
                    {
                        var revItem = item.Key;
                        var responses = item.Value;
                        if (reviewInfo.Approvers != null)
                        {
                            // The per-item not-responded count starts at the number of approvers
                            // plus stakeholders. It is passed by reference, so the builder below
                            // can change it before it is written to the row.
                            notRatedCount = reviewInfo.Approvers.Count;
                            notRatedCount += reviewInfo.StakeHolders.Count;
                        }

                        // Only items with at least one response marked Responded go through the
                        // full builder. The builder also updates the shared totals.
                        if (revItem != null && responses != null && responses.Any(r => r.Responded))
                        {
                            result = GetReviewItemMetaInfoModelForAuditReport(reviewInfo, item, itemElements, approversAndStakeholders, workItemInfos.AllWorkItemIDs[0], ref notRatedCount, ref totalApprovedCount, ref totalRejectedCount, ref totalNotRespondedCount, ref totalReviewerResponsesCount);
                            result.NotRespondedCount = notRatedCount.ToString();
                            // IsUpdateIdVisible is overwritten for each item, so the value from
                            // the last item in the dictionary is the one returned.
                            metaData.IsUpdateIdVisible = revItem.ItemUpdateId > 0 ? true : false;
                        }
                        else
                        {
                            // Items without responses get a row with zero counts and an empty
                            // response collection. Their not-responded count is the full
                            // approvers-plus-stakeholders figure. The id and title stay empty when
                            // the item key is null.
                            result = new ReviewAuditReportWorkItemMetaData();
                            result.ApprovedCount = "0";
                            result.NotRespondedCount = notRatedCount.ToString();
                            result.RejectedCount = "0";
                            result.ReviewedCount = "0";
                            result.ResponsesData = new ReviewAuditReportResponsesDataCollection();
                            result.WorkItemId = String.Empty;
                            result.WorkItemTitle = String.Empty;

                            if (revItem != null)
                            {
                                result.WorkItemId = revItem.ItemId.ToString();
                                result.WorkItemTitle = revItem.ItemTitle;
                                metaData.IsUpdateIdVisible = revItem.ItemUpdateId > 0 ? true : false;
                            }
                        }

                        //Add to result Collection
                        metaDataCollection.Add(result);
                    }
                }
                // Awaiting here rethrows any exception from the fetch task, which is then caught
                // and logged below. In that case the header fields stay unset.
                await getReviewWorkItemTask;
                IServerElement rootElement = null;
                if (elements != null)
                    rootElement = elements.Find(item => item.Id == workItemInfos.AllWorkItemIDs[0]);

                string description = String.Empty;
                if (rootElement != null)
                {
                    // The description is copied as stored and becomes the report's Purpose. It
                    // stays empty when the property is absent.
                    if (rootElement.Properties.Contains("System.Description"))
                    {
                        description = rootElement.Properties["System.Description"].Value.ToString();
                    }
                    if (reviewInfo != null)
                    {
                        metaData.ApprovalAsPackage = reviewInfo.ApproveAsPackage;
                        metaData.SignatureRequired = reviewInfo.ReAuthRequired;
                        // The work item count is the number of review items, not the number of
                        // rows that had responses.
                        metaData.WorkItemCount = (reviewInfo.Items.Count).ToString();
                    }
                    // The report author comes from the caller's parameters, not from the review.
                    metaData.Author = workItemInfos.ReportAuthor;
                    metaData.Purpose = description;
                    metaData.WorkItemId = rootElement.Id.ToString();
                    metaData.WorkItemTitle = rootElement.Title;
                    metaData.WorkItemMetaDataCollection = metaDataCollection;
                    metaData.TotalApprovedCount = totalApprovedCount.ToString();
                    metaData.TotalRejectedCount = totalRejectedCount.ToString();
                    metaData.TotalNotRespondedCount = totalNotRespondedCount.ToString();
                    metaData.TotalReviewedCount = totalReviewerResponsesCount.ToString();
                }
                else
                {
                    DebugLogger.LogDebug("The work item with created review does not found");
                }

            }
            catch (Exception ex)
            {
                // Exceptions from either task or from row building are logged. The partly filled
                // metaData is still returned below.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewRepository.PopulateAuditDataHierarchyForCustomReport::End");
            return metaData;
        }
        #endregion
        #region audit report

        /// <summary>
        /// Returns one identity per distinct approver or stakeholder GUID. A placeholder record
        /// stands in for each id the persistence server does not return.
        /// </summary>
        private List<TfsUserInfo> GetApproversAndStakeholderUsers(ReviewMetaInfo reviewInfo)
        {
            DebugLogger.LogStart("ReviewRepository", "GetApproversAndStakeholderUsers");

            //Get user information from PersistenceServer by reviewid
            List<Guid> userIds = new List<Guid>();

            if (reviewInfo.Approvers != null)
            {
                foreach (var approver in reviewInfo.Approvers)
                {
                    // Ids are de-duplicated by comparing the Guid's string form with the stored Id
                    // string. A person who is both approver and stakeholder is queried once when
                    // the strings match.
                    if (!userIds.Any(g => g.ToString() == approver.Id))
                    {
                        // The new Guid call sits outside the try below, so a non-GUID Id throws
                        // out of this method to the caller.
                        userIds.Add(new Guid(approver.Id));
                    }
                }
            }

            if (reviewInfo.StakeHolders != null)
            {
                foreach (var stakeholder in reviewInfo.StakeHolders)
                {
                    if (!userIds.Any(g => g.ToString() == stakeholder.Id))
                    {
                        userIds.Add(new Guid(stakeholder.Id));
                    }
                }
            }

            List<TfsUserInfo> users = mPersistenceServer.GetTfsIdentities(userIds.ToArray());

            // A null lookup result becomes an empty list, so every id then gets a placeholder.
            users = users ?? new List<TfsUserInfo>();

            try
            {
                // Placeholders are added only when the counts differ. For example, 3 ids with 2
                // returned identities add one record whose account, domain, email and display name
                // are all CONST_USER_NOT_AVAILABLE.
                if (users.Count != userIds.Count)
                {
                    foreach (Guid guid in userIds)
                    {
                        // A returned identity is matched to a requested id by comparing its Id
                        // string with the Guid's string form.
                        if (!users.Any(uinfo => uinfo.Id == guid.ToString()))
                        {
                            users.Add(new TfsUserInfo()
                            {
                                AccountName = CONST_USER_NOT_AVAILABLE,
                                DomainName = CONST_USER_NOT_AVAILABLE,
                                EmailAddress = CONST_USER_NOT_AVAILABLE,
                                Id = Convert.ToString(guid),
                                DisplayName = CONST_USER_NOT_AVAILABLE
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("ReviewRepository", "GetApproversAndStakeholderUsers");
            return users;
        }
        /// <summary>
        /// Public entry by review id: loads the review meta info through GetReviewMetaInfoFromMongo
        /// and resolves its approvers. It returns null when the review or its Items list is
        /// missing.
        /// </summary>
        public List<UserInfo> GetApproversUserInfo(int reviewId)
        {
            DebugLogger.LogStart("ReviewRepository", "GetApproversUserInfo");
            var reviewInfo = GetReviewMetaInfoFromMongo(reviewId, false);
            List<UserInfo> list = null;
            if (reviewInfo == null || reviewInfo.Items == null)
            {
                DebugLogger.LogDebug("Review with Id: " + reviewId.ToString() + " did not have valid meta info");
                DebugLogger.LogEnd("ReviewRepository", "GetApproversUserInfo");
                return list;
            }

            // Delegates to the overload that takes the meta info, which fills in names and contact
            // data on the approvers.
            list = GetApproversUserInfo(reviewInfo);
            DebugLogger.LogEnd("ReviewRepository", "GetApproversUserInfo");
            return list;
        }

        /// <summary>
        /// Returns the review's approver list with Name, AccountName, DomainName and EmailId copied
        /// from the matching identities. It returns null when the review or its approvers are null.
        /// </summary>
        private List<UserInfo> GetApproversUserInfo(ReviewMetaInfo reviewInfo)
        {
            DebugLogger.LogStart("ReviewRepository", "GetApproversUserInfo");

            List<UserInfo> approvers = null;
            List<TfsUserInfo> users = null;
            if (reviewInfo == null)
            {
                DebugLogger.LogDebug("Review meta info is null");
                DebugLogger.LogEnd("ReviewRepository", "GetApproversUserInfo");
                return approvers;
            }
            if (reviewInfo.Approvers == null)
            {
                DebugLogger.LogDebug("No Approvers found with review Id: " + reviewInfo.ReviewId.ToString());
                DebugLogger.LogEnd("ReviewRepository", "GetApproversUserInfo");
                return approvers;
            }

            try
            {
                // This refers to the same list object as reviewInfo.Approvers, so the name
                // and contact updates below also change the review info passed in.
                approvers = reviewInfo.Approvers;
                //Get user information from PersistenceServer by reviewid
                List<Guid> userIds = new List<Guid>();
                // Builds the distinct list of approver GUIDs. A non-GUID Id throws here; the
                // exception is logged, and the approver list is returned without any updates.
                foreach (var approver in reviewInfo.Approvers)
                {
                    if (!userIds.Any(g => g.ToString() == approver.Id))
                    {
                        userIds.Add(new Guid(approver.Id));
                    }
                }

                // With no approvers, no lookup is made and users stays null, so the update loop
                // below is skipped.
                if (userIds.Count > 0)
                {
                    users = mPersistenceServer.GetTfsIdentities(userIds.ToArray());
                    users = users ?? new List<TfsUserInfo>();
                }

                if (users != null && users.Count > 0)
                {
                    TfsUserInfo tfsUser = null;
                    string guidStr = string.Empty;
                    // Each approver is matched to an identity by Id string. Approvers without a
                    // match keep their stored name and contact fields.
                    for (int i = 0; i < approvers.Count; i++)
                    {
                        guidStr = approvers[i].Id.ToString();
                        tfsUser = users.FirstOrDefault(x => x.Id.ToString() == guidStr);
                        if (tfsUser != null)
                        {
                            approvers[i].Name = tfsUser.DisplayName;
                            approvers[i].AccountName = tfsUser.AccountName;
                            approvers[i].DomainName = tfsUser.DomainName;
                            approvers[i].EmailId = tfsUser.EmailAddress;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("ReviewRepository", "GetApproversUserInfo");
            return approvers;
        }
        #endregion
    }
}
