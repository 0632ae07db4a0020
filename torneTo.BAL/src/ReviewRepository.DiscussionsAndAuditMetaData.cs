/*
 * Adds discussion comments to reviews and review responses, reads them back, and builds the data
 * behind review audit reports. A discussion goes either to the work item through
 * DiscussionRepository, to the review metadata kept in Mongo, or to the response metadata, which
 * is looked up in the current store first and then the legacy one. Audit data is built by making
 * sure the review is in Mongo, importing a legacy review when it is not, and then merging report
 * records, response records, work-item fields fetched in one batch, and details of any source
 * review. A recursive helper walks revision history backwards to find when a closed review was
 * closed. All data access goes through the shared mPersistenceServer and its persistence and
 * server-element services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using System.Net;
using System.Globalization;
using Integration.Mongo;
using System.ServiceModel;
using HtmlAgilityPack;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Has two main paths. When addDiscussionInWorkItem is true, the comment goes to the work
        /// item through DiscussionRepository; when addDiscussionInWiAndMongo is also true, it is
        /// appended to the review metadata in Mongo as well. When addDiscussionInWorkItem is false,
        /// the comment is appended to the review response metadata instead. On a successful Mongo
        /// write, the returned result carries the new DiscussionModel. workItemId must be numeric:
        /// Convert.ToInt32 throws FormatException otherwise, and nothing here catches it.
        /// </summary>
        public OperationResult AddDiscussions(string workItemId, bool addDiscussionInWorkItem, bool addDiscussionInWiAndMongo, string comment)
        {
            DebugLogger.LogStart("ReviewRepository", "AddDiscussions");
            var result = new OperationResult(OperationStatusTypes.Failed);
            // Parsed once, before branching, so both Mongo paths share it. Value holds the inner
            // HTML of the comment span, the whole comment when the spans are missing, or null when
            // parsing threw.
            var commentKV = GetActualCommentWithAccountName(comment);

            if (addDiscussionInWorkItem == true)
            {
                DiscussionRepository discussionRepository = new DiscussionRepository(this.mPersistenceServer);
                // The work-item discussion is written before the Mongo step, so it stays in place
                // even if the Mongo lookup or save later fails.
                result = discussionRepository.AddDiscussions(workItemId, addDiscussionInWorkItem, addDiscussionInWiAndMongo, comment);

                if (addDiscussionInWiAndMongo == true)
                {
                    // The work item id doubles as the review id for the Mongo lookup.
                    int revId = Convert.ToInt32(workItemId);
                    ReviewMetaInfo reviewMetaInfo = GetReviewMetaInfoFromMongo(revId, false);

                    if (reviewMetaInfo != null)
                    {
                        // Older metadata may have no discussion collection yet, so one is created
                        // before Add is called.
                        reviewMetaInfo.Discussions = reviewMetaInfo.Discussions ?? new DiscussionModelCollection();
                        DiscussionModel newDiscussion = new DiscussionModel() { Content = comment };
                        // Falls back to the raw comment only when GetActualCommentWithAccountName
                        // hit an exception and returned a pair with a null Value.
                        newDiscussion.ActualContent = (commentKV.Value == null) ? comment : commentKV.Value;
                        newDiscussion.Name = mPersistenceServer.TfsLoggedInUserInfo.DisplayName;
                        newDiscussion.UserDetails = mPersistenceServer.TfsLoggedInUserInfo;
                        // Stored as a UTC string formatted with the invariant culture, so the text
                        // does not depend on the server's regional settings.
                        newDiscussion.TimeStamp = DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        newDiscussion.Exists = true;
                        reviewMetaInfo.Discussions.Add(newDiscussion);
                        // This overwrites the DiscussionRepository result, so the outcome returned
                        // here reflects only the Mongo save.
                        result = mPersistenceServer.ReviewPersistence.SaveReviewMetaInfo(reviewMetaInfo, false);

                        if (result.OperationStatus == OperationStatusTypes.Success)
                        {
                            // The saved discussion is returned as the payload so the caller can
                            // show it without reloading.
                            result = new OperationResult(OperationStatusTypes.Success, newDiscussion);
                        }
                    }
                    else
                    {
                        // The work-item discussion added above is not rolled back; only the Mongo
                        // part is reported as failed.
                        string message = "Unable to get review from Mongo.";
                        DebugLogger.LogError(message);
                        var exception = new Exception(message);
                        result = new OperationResult(OperationStatusTypes.Failed, exception);
                    }

                    DebugLogger.LogEnd("ReviewRepository", "AddDiscussions");
                    return result;
                }

                // With the work-item flag alone, the DiscussionRepository result is returned
                // unchanged.
                return result;
            }

            bool isLegacyReview = false;
            int reviewId = Convert.ToInt32(workItemId);
            // Tries the current response store first and the legacy one second. isLegacyReview
            // records which one answered so the update at the end writes back to that same store.
            ReviewResponseMetaInfo reviewResponseMetaInfo = GetResponseMetaInfoFromMongo(reviewId, false);

            if (reviewResponseMetaInfo == null)
            {
                reviewResponseMetaInfo = GetResponseMetaInfoFromMongo(reviewId, true);
                isLegacyReview = true;
            }

            if (reviewResponseMetaInfo != null)
            {
                reviewResponseMetaInfo.Discussions = reviewResponseMetaInfo.Discussions ?? new DiscussionModelCollection();
                // Only response discussions store AccountName. GetDiscussions uses it to resolve
                // the author's current display name.
                string accountName = this.mPersistenceServer.TfsLoggedInUserInfo.AccountName;

                DiscussionModel newDiscussion = new DiscussionModel
                {
                    Content = comment,
                    ActualContent = (commentKV.Value == null) ? comment : commentKV.Value,
                    Name = mPersistenceServer.TfsLoggedInUserInfo.DisplayName,
                    UserDetails = this.mPersistenceServer.TfsLoggedInUserInfo,
                    TimeStamp = DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    Exists = true,
                    AccountName = accountName
                };
                reviewResponseMetaInfo.Discussions.Add(newDiscussion);
                // Passing isLegacyReview makes the update target the store the metadata was read
                // from.
                result = this.mPersistenceServer.ReviewPersistence.UpdateReviewResponseMetaInfo(reviewResponseMetaInfo, isLegacyReview);

                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    result = new OperationResult(OperationStatusTypes.Success, newDiscussion);
                }
            }
            else
            {
                string message = "Unable to get review response from Mongo.";
                DebugLogger.LogError(message);
                var exception = new Exception(message);
                result = new OperationResult(OperationStatusTypes.Failed, exception);
            }

            DebugLogger.LogEnd("ReviewRepository", "AddDiscussions");
            return result;
        }
        /// <summary>
        /// To pull actualcomment + accountname from comment.
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public KeyValuePair<string, string> GetActualCommentWithAccountName(string content)
        {
            // Key is the full outer HTML of the first span whose class attribute is exactly
            // "dc-messages-accountname", including its tags. Value is the inner HTML of the first
            // span whose class is exactly "dc-messages-comment". For example, given <span
            // class="dc-messages-accountname">a</span><span class="dc-messages-comment">hi</span>,
            // Value is "hi". If either span is missing, Key is "" and Value is the unchanged
            // content. If parsing throws, the default pair is returned, with both Key and Value
            // null.
            KeyValuePair<string, string> commentKVPair = default(KeyValuePair<string, string>);
            try
            {
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(content);

                // The class check compares the whole attribute text, so a span with extra classes,
                // such as "dc-messages-comment x", does not match.
                HtmlNode spanNodeForId = doc.DocumentNode.Descendants("span")
                                           .Where(x => ((x.Attributes != null) &&
                                                   x.Attributes["class"] != null) &&
                                                   x.Attributes["class"].Value == "dc-messages-accountname")
                                                .FirstOrDefault();
                HtmlNode spanNodeForComment = doc.DocumentNode.Descendants("span")
                                           .Where(x => ((x.Attributes != null) &&
                                                   x.Attributes["class"] != null) &&
                                                   x.Attributes["class"].Value == "dc-messages-comment")
                                           .FirstOrDefault();

                if (spanNodeForId != null && spanNodeForComment != null)
                {
                    commentKVPair = new KeyValuePair<string, string>(spanNodeForId.OuterHtml, spanNodeForComment.InnerHtml);
                }
                else
                {
                    commentKVPair = new KeyValuePair<string, string>("", content);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return commentKVPair;
        }

        /// <summary>
        /// This method handles both true false for work item
        /// True for review
        /// false for response rev to the review.
        /// </summary>
        public OperationResult GetDiscussions(string workItemId, bool getDiscussionFromWorkItem)
        {
            // When the flag is true, reading is delegated to DiscussionRepository. Otherwise the
            // response metadata is loaded from Mongo, current store first and legacy second, and
            // each discussion's Name is refreshed to the author's current display name before the
            // collection is returned. The refreshed names are only set on the loaded objects; this
            // method does not save them back to Mongo.
            DebugLogger.LogStart("ReviewRepository", "GetDiscussions");
            var result = new OperationResult(OperationStatusTypes.Failed);

            if (getDiscussionFromWorkItem == true)
            {
                DiscussionRepository dr = new DiscussionRepository(this.mPersistenceServer);
                result = dr.GetDiscussions(workItemId, getDiscussionFromWorkItem);
            }
            else
            {
                int reviewId = Convert.ToInt32(workItemId);
                ReviewResponseMetaInfo reviewResponseMetaInfo = GetResponseMetaInfoFromMongo(reviewId, false);

                if (reviewResponseMetaInfo == null)
                {
                    reviewResponseMetaInfo = GetResponseMetaInfoFromMongo(reviewId, true);
                }

                if (reviewResponseMetaInfo != null)
                {
                    if (reviewResponseMetaInfo.Discussions != null)
                    {
                        foreach (DiscussionModel discussion in reviewResponseMetaInfo.Discussions)
                        {
                            discussion.ActualContent = discussion.ActualContent;
                            discussion.Content = discussion.Content;
                            // Get user display name.
                            TfsUserInfo currentUserInfo = this.mPersistenceServer.GetTfsUserByAccountName(discussion.AccountName);
                            List<TfsUserInfo> userInfo = null;

                            if (currentUserInfo != null)
                            {
                                userInfo = new List<TfsUserInfo>() { currentUserInfo };
                            }
                            else if (discussion.UserDetails != null)
                            {
                                // new Guid throws FormatException when UserDetails.Id is not a
                                // GUID string, and nothing in this method catches that.
                                userInfo = this.mPersistenceServer.GetTfsIdentities(new Guid[] { new Guid(discussion.UserDetails.Id) });
                            }

                            if (userInfo != null && userInfo.Count > 0)
                            {
                                // When the account-name lookup succeeded, the list holds that same
                                // user, so this assignment keeps it.
                                currentUserInfo = userInfo[0];
                            }

                            // If neither lookup found a user, the name saved with the discussion
                            // is kept.
                            discussion.Name = ((currentUserInfo != null) ? currentUserInfo.DisplayName : discussion.Name);
                        }
                    }

                    // Success is returned even when Discussions is null; in that case the payload
                    // is null.
                    result = new OperationResult(OperationStatusTypes.Success, reviewResponseMetaInfo.Discussions);
                }
                else
                {
                    string message = "Unable to get review response from Mongo.";
                    DebugLogger.LogError(message);
                    var exception = new Exception(message);
                    result = new OperationResult(OperationStatusTypes.Failed, exception);
                }
            }

            DebugLogger.LogEnd("ReviewRepository", "GetDiscussions");
            return result;
        }



        /// <summary>
        /// Treats AllWorkItemIDs[0] as the review request and appends every review item id to the
        /// caller's own list, so the caller's list is mutated. It fetches server elements for all
        /// those ids, then attaches a Tag dictionary of string counts to each item element and a
        /// dictionary of summary properties to the request element. The total no-response count
        /// starts at items times approvers: for example, 3 items and 2 approvers give 6. The
        /// running totals are passed by ref to GetReviewItemMetaInfoForAuditReportOriginal, which
        /// may change them. GetReviewDetailsForAuditReport is awaited synchronously through
        /// .Result.
        /// </summary>
        public List<IServerElement> PopulateAuditDataHierarchyForCustomReportOriginal(CustomReportGenerationParamters workItemInfos)
        {
            var reviewInfo = GetReviewDetailsForAuditReport(workItemInfos.AllWorkItemIDs[0], "").Result;
            foreach (var item in reviewInfo.Items)
            {
                workItemInfos.AllWorkItemIDs.Add(item.ItemId);
            }
            var iServerElements = mPersistenceServer.ServerElements.Get(workItemInfos.AllWorkItemIDs.ToArray(), false, true, true, null, true, true).Cast<IServerElement>().Select(item => item).ToList();
            var noResponseReqCount = 0;
            var allApprovedRequestCount = 0;
            var allRejectedRequestCount = 0;
            var allNoResponseReqCount = 0;
            var allResponses = GetAllResponseWorkItemsRespondByReviewers(reviewInfo);
            if (reviewInfo.Approvers != null)
                allNoResponseReqCount = reviewInfo.Items.Count * reviewInfo.Approvers.Count;
            foreach (var item in reviewInfo.Items)
            {
                if (reviewInfo.Approvers != null)
                    noResponseReqCount = reviewInfo.Approvers.Count;
                var localItem = iServerElements.Find(element => element.Id == item.ItemId);
                if (item != null && item.ResponseMetaInfos != null)
                {
                    var tag = GetReviewItemMetaInfoForAuditReportOriginal(reviewInfo, item, allResponses, ref noResponseReqCount, ref allApprovedRequestCount, ref allRejectedRequestCount, ref allNoResponseReqCount);
                    // The helper's own no-response count takes priority; this count is added only
                    // when the tag lacks that key.
                    if (tag != null && !tag.ContainsKey("ig.review.management.ar.cp.noresponse.request.count"))
                        tag.Add("ig.review.management.ar.cp.noresponse.request.count", noResponseReqCount.ToString());
                    localItem.Tag = tag;
                }
                else
                {
                    // An item with no response metadata counts as unanswered by every approver:
                    // for example, 2 approvers give "2", with "0" approved and "0" rejected.
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    dict.Add("ig.review.management.ar.cp.noresponse.request.count", noResponseReqCount.ToString());
                    dict.Add("ig.review.management.ar.cp.approved.request.count", "0");
                    dict.Add("ig.review.management.ar.cp.rejected.request.count", "0");
                    localItem.Tag = dict;
                }
            }
            var requestpost = iServerElements.Find(item => item.Id == workItemInfos.AllWorkItemIDs[0]);

            Dictionary<string, object> customProps = new Dictionary<string, object>();
            customProps.Add("ig.review.management.ar.cp.approval.as.package", reviewInfo.ApproveAsPackage.ToString());
            customProps.Add("ig.review.management.ar.cp.signature.required", reviewInfo.ReAuthRequired.ToString());
            customProps.Add("ig.review.management.ar.cp.author", workItemInfos.ReportAuthor);
            customProps.Add("ig.review.management.ar.cp.all.approved.request.count", allApprovedRequestCount.ToString());
            customProps.Add("ig.review.management.ar.cp.all.rejected.request.count", allRejectedRequestCount.ToString());
            customProps.Add("ig.review.management.ar.cp.all.noresponse.request.count", allNoResponseReqCount.ToString());
            string purpose = string.Empty;
            // purpose stays empty when the request has no System.Description field.
            if (requestpost.Properties.Contains("System.Description"))
                purpose = requestpost.Properties["System.Description"].Value.ToString();
            customProps.Add("ig.review.management.ar.cp.purpose", purpose);
            requestpost.Tag = customProps;
            return iServerElements;
        }

        /// <summary>
        /// Get data for review audit report.
        /// </summary>
        /// <param name="requestServerElement">Request work item</param>
        /// <returns>Review audit data</returns>
        public ReviewAuditReportApprovalAndReviewalMetaData GetDataForReviewAuditReport(IServerElement requestServerElement, ReviewReportType reportType,float tzoffset = 0)
        {
            // If the review is not yet in Mongo, it is first imported as a legacy review and the
            // report is built only if that import succeeds. The CustomWebServiceException thrown
            // on a failed import is caught by the catch below and logged. The caller therefore
            // receives an empty ReviewAuditReportApprovalAndReviewalMetaData rather than an
            // exception.
            DebugLogger.LogStart("ReviewRepository", "GetDataForReviewAuditReport");
            ReviewAuditReportApprovalAndReviewalMetaData reviewData = new ReviewAuditReportApprovalAndReviewalMetaData();

            try
            {
                int reviewId = requestServerElement.Id;

                // Check if review exist in Mongo db
                if (!mPersistenceServer.ReviewPersistence.CheckIfReviewMetaInfoExists(reviewId))
                {
                    // If not then check for legacy review
                    if (AddLegacyReviewToMongo(requestServerElement) == WAStatusCode.Success)
                    {
                        reviewData = PopulateReviewMetaDataForAuditReport(requestServerElement,reportType, tzoffset);
                    }
                    else
                    {
                        throw new CustomWebServiceException(WAStatusCode.ReviewItemDoesNotExist, "Review does not exist in Mongo.");
                    }
                }
                else
                {
                    reviewData = PopulateReviewMetaDataForAuditReport(requestServerElement,reportType, tzoffset);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("ReviewRepository", "GetDataForReviewAuditReport");
            return reviewData;
        }

        /// <summary>
        /// Populate audit report meta data.
        /// </summary>
        /// <param name="requestServerElement">Request work item</param>
        /// <returns>Review audit report meta data</returns>
        public ReviewAuditReportApprovalAndReviewalMetaData PopulateReviewMetaDataForAuditReport(IServerElement requestServerElement,ReviewReportType reportType, float tzoffset = 0)
        {
            ReviewAuditReportApprovalAndReviewalMetaData reviewData = new ReviewAuditReportApprovalAndReviewalMetaData();
            DebugLogger.LogStart("ReviewRepository", "PopulateReviewMetaDataForAuditReport");

            try
            {
                // collectionName and collectionId use "as string" and become null for non-string
                // settings. Both feed the date pattern and timestamp settings read below.
                var collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
                var collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;

                var serverUri = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
                var projName = mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();

                var dateTimePattern = CommonUtility.GetDateTimePattern(collectionId, collectionName);
                bool showTimeStamp = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);

                int reviewId = requestServerElement.Id;
                reviewData = mPersistenceServer.ReviewPersistence.GetReviewDataForReport(reviewId);
                List<ReviewReportResponsesMetaData> reportResponsesMetaData;

                // The flag passed here is the only difference between approval and review reports
                // in how the response records are loaded.
                if (reportType == ReviewReportType.ApprovalAuditReport)
                {
                    reportResponsesMetaData = mPersistenceServer.ReviewPersistence.GetReviewResponsesDataForReport(reviewId, true);
                }
                else
                {
                    reportResponsesMetaData = mPersistenceServer.ReviewPersistence.GetReviewResponsesDataForReport(reviewId, false);
                }
                
                reviewData.ReviewTitle = requestServerElement.Title;

                // Source-review details are built only for review audit reports, and only when the
                // metadata names a source review.
                if (reviewData.SourceReviewFromMeta != null && reportType == ReviewReportType.ReviewAuditReport)
                {
                    int sourceReviewId = reviewData.SourceReviewFromMeta.ReviewId;
                    // The source review is looked up in Mongo report data first. If it is not
                    // there, the else branch rebuilds its details from the work item itself.
                    ReviewAuditReportApprovalAndReviewalMetaData sourceReviewInfo = mPersistenceServer.ReviewPersistence.GetReviewDataForReport(sourceReviewId);

                    if(sourceReviewInfo != null)
                    {
                        DebugLogger.LogInfo(" **{Audit_Report_Log}** SourceReview with ReviewId: " + sourceReviewId + " found in Review with Id: " + reviewData.ReviewId + " **{Audit_Report_Log}** ");

                        SourceReviewInfo source = new SourceReviewInfo();

                        source.ReviewId = sourceReviewInfo.ReviewId;
                        source.ReviewTitle = reviewData.SourceReviewFromMeta.ReviewTitle;
                       
                        // Whether UTC conversion applies is derived from each date's
                        // DateTime.Kind, so start and end dates are checked separately.
                        bool isDataToUtcApply = CommonUtility.GetIsDateToUtcApplyValue(sourceReviewInfo.StartDate.Kind);
                        source.StartDate = CommonUtility.GetFormattedDateTimePattern(sourceReviewInfo.StartDate, dateTimePattern, tzoffset, isDataToUtcApply, showTimeStamp);

                        bool isEndDateToUtcApply = CommonUtility.GetIsDateToUtcApplyValue(sourceReviewInfo.EndDate.Kind);
                        source.EndDate = CommonUtility.GetFormattedDateTimePattern(sourceReviewInfo.EndDate, dateTimePattern, tzoffset, isEndDateToUtcApply, showTimeStamp);

                        source.CreatedBy = sourceReviewInfo.Author;
                        source.SourceReviewState = sourceReviewInfo.ReviewState;
                        source.SourceReviewWiCount = sourceReviewInfo.WiCount;

                        reviewData.SourceReviewInfo = source;
                    }
                    else
                    {
                        DebugLogger.LogInfo(" **{Audit_Report_Log}** SourceReview with ReviewId: " + sourceReviewId + "not found in Review with Id: " + reviewData.ReviewId + " **{Audit_Report_Log}** ");

                        SourceReviewInfo source = new SourceReviewInfo();
                        IReadOnlyList<IServerElementBase> sourceReviewResult = mPersistenceServer.ServerElements.Get(new int[] { sourceReviewId }, true, true, true, null, true, true);

                        if (sourceReviewResult != null && sourceReviewResult.Count != 0)
                        {
                            var sourceReview = sourceReviewResult[0] as IServerElement;
                            var sourceReviewMetaInfo = this.GetReviewMetaInfoFromRequestWorkItem(sourceReview);
                            sourceReviewMetaInfo.ReviewId = sourceReview.Id;

                            source.ReviewId = sourceReview.Id;
                            source.ReviewTitle = sourceReview.Title;
                            bool isCreatedDataToUtcApply = CommonUtility.GetIsDateToUtcApplyValue(sourceReview.CreatedDate.Kind);
                            source.StartDate = CommonUtility.GetFormattedDateTimePattern(sourceReview.CreatedDate, dateTimePattern, tzoffset, isCreatedDataToUtcApply, showTimeStamp);

                            // A closed review whose EndDate still equals DateTime.MaxValue in UTC
                            // has no recorded end date. That date is then recovered from revision
                            // history, starting with the current revision and the one before it.
                            if (sourceReviewMetaInfo.State == ReviewStates.Closed && sourceReviewMetaInfo.EndDate == DateTime.MaxValue.ToUniversalTime())
                            {
                                DebugLogger.LogStart("ReviewRepository", "SetMissingEndOnDateInReviewMetaInfo");
                                int currRevision = sourceReview.Revision;
                                int prevRevision = currRevision - 1;
                                SetMissingEndOnDateInReviewMetaInfo(sourceReview, sourceReviewMetaInfo, currRevision, prevRevision);
                                DebugLogger.LogEnd("ReviewRepository", "SetMissingEndOnDateInReviewMetaInfo");
                            }

                            bool isEndDateToUtcApply = CommonUtility.GetIsDateToUtcApplyValue(sourceReviewMetaInfo.EndDate.Kind);
                            source.EndDate = CommonUtility.GetFormattedDateTimePattern(sourceReviewMetaInfo.EndDate, dateTimePattern, tzoffset, isEndDateToUtcApply, showTimeStamp);
                            source.SourceReviewState = sourceReviewMetaInfo.State;


                            // // Filling in the review participants list for source review
                            List<TfsUserInfo> reviewParticipantsList = this.GetApproversAndStakeholderUsers(sourceReviewMetaInfo);

                            // // Now fill in the 'createdby' info for the source review and continue working

                            var sourceReviewCreator = sourceReview.CreatedBy;
                            var createdBy = this.mPersistenceServer.GetTfsUserByDisplayName(sourceReviewCreator);
                            // If the server cannot resolve the creator by display name, the
                            // review's approvers and stakeholders are searched next.
                            createdBy = createdBy ?? this.GetUserByDisplayNameFromReviewParticipantsList(sourceReviewCreator, reviewParticipantsList);

                            if (createdBy != null)
                            {
                                source.CreatedBy = createdBy;
                            }
                            else
                            {
                                // The placeholder user gets a fresh random Guid, so its Id differs
                                // every time the report is generated.
                                source.CreatedBy = new TfsUserInfo()
                                {
                                    AccountName = CONST_USER_NOT_AVAILABLE,
                                    DomainName = CONST_USER_NOT_AVAILABLE,
                                    EmailAddress = CONST_USER_NOT_AVAILABLE,
                                    Id = Convert.ToString(Guid.NewGuid()),
                                    DisplayName = sourceReviewCreator
                                };
                            }

                            if (sourceReviewMetaInfo != null)
                            {
                                source.SourceReviewWiCount = sourceReviewMetaInfo.Items.Count();
                            }

                            reviewData.SourceReviewInfo = source;
                        }

                    }
                }

                int wiCount = reviewData.WorkItems.Count();
                // ids and revisionNums are parallel arrays, so the batch fetch returns each item
                // as it was at the revision under review.
                int[] ids = new int[wiCount];
                int[] revisionNums = new int[wiCount];

                for (int itr = 0; itr < wiCount; itr++)
                {
                    var item = reviewData.WorkItems.ElementAt(itr);
                    ids[itr] = item.ItemId;
                    revisionNums[itr] = item.ItemRevisionNumber;
                }

                

                // Blocks on the async batch fetch. The loop below reads the results by index up to
                // wiCount.
                IList<IServerElement> serverElements = this.mPersistenceServer.ServerElements.GetItemsInBatchAsync(ids, revisionNums, true, true, true).Result;

                Dictionary<int, IServerElement> idToServerElement = new Dictionary<int, IServerElement>();

                for (int i = 0; i < wiCount; i++)
                {
                    if (serverElements[i] != null)
                    {
                        // Null results are skipped. A repeated Id would make Add throw, and the
                        // outer catch would then return reviewData only partly filled.
                        idToServerElement.Add(serverElements[i].Id, serverElements[i]);
                    }
                }

                for (int i = 0; i < reportResponsesMetaData.Count; i++)
                {
                    ReviewReportResponsesMetaData respItem = reportResponsesMetaData[i];

                    if (respItem.WiLinks != null)
                    {
                        for (int j = 0; j < respItem.WiLinks.Count(); j++)
                        {
                            var item = respItem.WiLinks.ElementAt(j);
                            // Each linked work item gets a server-compatible URL built from the
                            // configured server, collection and project.
                            item.WiHyperLinks = VstsHandler.GetServerCompatibleWorkItemUrl(serverUri, collectionName, projName, item.LinkedWorkItemInfo.WorkItemId.ToString());
                        }
                    }
                }

                for (int i = 0; i < wiCount; i++)
                {
                    var wiIem = reviewData.WorkItems.ElementAt(i);
                    wiIem.ItemTitle = WebUtility.HtmlDecode(wiIem.ItemTitle);

                    #region Use already loaded data instead of a time-consuming DB call

                    int workItemId = wiIem.ItemId;
                    // Responses are filtered in memory from the list loaded once above, matching
                    // both the review id and this item's id.
                    wiIem.WiResponsesMetaData = reportResponsesMetaData.Where(e => e.ReviewId == reviewId && e.WorkItemId == workItemId).ToList();
                    wiIem.WiHyperLink = VstsHandler.GetServerCompatibleWorkItemUrl(serverUri, collectionName, projName, workItemId.ToString());

                    if (reviewData.UsersReviewStateInfo != null)
                    {
                        for (int j = 0; j < reviewData.Reviewers.Count(); j++)
                        {
                            // The completion flag does not depend on the current work item, so
                            // every pass of the outer loop writes the same values.
                            reviewData.Reviewers.ElementAt(j).ReviewCompleted = reviewData.UsersReviewStateInfo.Any(x => x.ReviewerId == reviewData.Reviewers.ElementAt(j).Id);
                        }
                    }

                    try
                    {
                        // When no server element was fetched for this item, currWorkItem is null.
                        // The next line then throws, the inner catch logs it at debug level, and
                        // AreaPath, IterationPath and AssignedTo stay unset for this item only.
                        IServerElement currWorkItem = idToServerElement.ContainsKey(workItemId) ? idToServerElement[workItemId] : null;

                        wiIem.AreaPath = currWorkItem.AreaPath;
                        wiIem.IterationPath = currWorkItem.IterationPath;

                        var assignedField = currWorkItem.Properties[CONST_ASSIGNED_TO_FIELD];

                        if (assignedField != null)
                        {
                            wiIem.AssignedTo = assignedField.Value.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogDebug(ex);
                    }
                    #endregion
                }

                // The result replaces reviewData only when it is non-null; otherwise the data
                // built so far is returned.
                var updatedAuditData = UpdateAllUserCurrentDisplayName(reviewData);
                if (updatedAuditData != null)
                {
                    reviewData = updatedAuditData;
                    updatedAuditData = null;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("ReviewRepository", "PopulateReviewMetaDataForAuditReport");

            return reviewData;
        }

        /// <summary>
        /// Walks revisions backwards in pairs until it finds the revision where the review first
        /// became Closed, then uses that revision's ChangedDate as EndDate. For example, starting
        /// at (5,4) with revisions 5 and 4 Closed and 3 open: 5 and 4 share a state, so the walk
        /// moves to (4,3); 4 is Closed and 3 differs, so EndDate becomes revision 4's ChangedDate.
        /// If revision numbers reach 0, a fetch returns null, or an exception is logged, EndDate is
        /// left unchanged. Recursion depth grows with the number of revisions.
        /// </summary>
        private void SetMissingEndOnDateInReviewMetaInfo(
            IServerElement requestElement,
            ReviewMetaInfo reviewMetaInfo,
            int currentRevision,
            int previousRevision)
        {
            try
            {
                if (currentRevision <= 0 || previousRevision <= 0)
                {
                    return;
                }

                int revId = reviewMetaInfo.ReviewId;
                // The "as" casts yield null when the fetched object is not an IServerElement, and
                // the check below then ends the walk.
                var curRevReviewTfsResult = this.mPersistenceServer.ServerElements.Get(revId, currentRevision, true, true) as IServerElement;
                var prevRevReviewTfsResult = this.mPersistenceServer.ServerElements.Get(revId, previousRevision, true, true) as IServerElement;

                // Event if any of these two are null then there isn't anything to put on the audit report
                if (curRevReviewTfsResult != null && prevRevReviewTfsResult != null)
                {
                    var curRevReviewTfsMetaInfo = this.GetReviewMetaInfoFromRequestWorkItem(curRevReviewTfsResult);
                    if (curRevReviewTfsMetaInfo.State == ReviewStates.Closed)
                    {
                        // Since review has been closed for this revision we can find the correct end date by comparing it to last revision
                        var prevRevReviewTfsMetaInfo = this.GetReviewMetaInfoFromRequestWorkItem(prevRevReviewTfsResult);

                        // A Closed revision whose predecessor had a different state marks the
                        // transition, so its ChangedDate is when the review closed.
                        if (curRevReviewTfsMetaInfo.State != prevRevReviewTfsMetaInfo.State) // If the state has changed then we have to set the end date to last modified date
                        {
                            reviewMetaInfo.EndDate = curRevReviewTfsResult.ChangedDate;
                            return; // We have set the Review MetaInfo here so no reason to further execute the function
                        }
                    }

                    // reaches here means that either thie revision was not closed or closed but the last revision was also closed
                    currentRevision = previousRevision;
                    previousRevision = previousRevision - 1;
                    if (currentRevision > 0 && previousRevision > 0)
                    {
                        SetMissingEndOnDateInReviewMetaInfo(requestElement, reviewMetaInfo, currentRevision, previousRevision);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }
    }
}
