/*
 * Creates review requests, lists review macros and lists the reviews the logged-in user started,
 * all through the shared mPersistenceServer connection. RequestReview runs creation on a
 * background task. It can first fill in missing update ids on the review items. A continuation
 * then adds hyperlinks, builds a ReviewRequestResult and emails the approvers and stakeholders.
 * GetAllReviewMacros maps stored macro meta info for one collection into request objects.
 * GetMeReviewRequests builds a query in one of three area-path modes and joins the results with
 * their meta info. It can auto-close expired or completed reviews, and it hands the remaining data
 * to Redis and responder-count processing.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using System.Net.Configuration;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Whitelist of area path operators that GetMeReviewRequests may place verbatim into query
        /// text. IsAllowedAreaPathOperator compares trimmed input against it, ignoring case.
        /// </summary>
        private static readonly string[] AllowedAreaPathOperators = { "UNDER", "NOT UNDER", "=", "<>" };

        #region "API Methods"

        #region "RequestReview"
        /// <summary>
        /// Returns the operation result paired with a map from work item id to update id. The
        /// result is assigned inside the continuation lambda through the captured requestResult, so
        /// it only holds its final value after the await below completes.
        /// hyperLinkForLinkedWorkItems may contain a "[reviewId]" placeholder, which is filled with
        /// the new work item id.
        /// </summary>
        public async Task<ValueTuple<OperationResult, Dictionary<int, int>>> RequestReview(ReviewRequest reviewRequest, SmtpSection smtpSection, bool addHyperLink = false, string hyperLinkForLinkedWorkItems = null, bool setUpdateIdForLiveWorkItems = false)
        {
            DebugLogger.LogDebug("ReviewRepository.RequestReview::Start");
            // Starting value only; the invalid-parameter, feedback-request, success, failure and
            // exception branches below all replace it.
            OperationResult requestResult = new OperationResult(OperationStatusTypes.Warning);
            // Stays empty unless setUpdateIdForLiveWorkItems is true and the update id lookup
            // returns entries.
            var liveWorkItemUpdateIdsToReturn = new Dictionary<int, int>();

            // ReviewItems and Approvers are required, but StakeHolders may be null and is checked
            // separately wherever it is used.
            if (reviewRequest != null && reviewRequest.ReviewItems != null && reviewRequest.Approvers != null)
            {
                // One non-null item of type "Feedback Request" rejects the whole request with a
                // warning, and nothing is created.
                if (reviewRequest.ReviewItems.Where(reviewItem => reviewItem != null && reviewItem.ItemType == "Feedback Request").Any())
                {
                    requestResult = new OperationResult(OperationStatusTypes.Warning, WAStatusCode.Additional_ReviewTypeIsFeedbackRequest);
                }
                else
                {
                    foreach (var approver in reviewRequest.Approvers)
                    {
                        if (approver != null)
                        {
                            DebugLogger.LogDebug("Approver UserName: " + approver.Name + " EmailId: " + approver.EmailId);
                        }
                    }

                    if (reviewRequest.StakeHolders != null)
                    {
                        foreach (var stakeHolder in reviewRequest.StakeHolders)
                        {
                            if (stakeHolder != null)
                            {
                                DebugLogger.LogDebug("Stakeholder UserName: " + stakeHolder.Name + " EmailId: " + stakeHolder.EmailId);
                            }
                        }
                    }

                    try
                    {
                        // The task is constructed unstarted so the continuation can be attached
                        // before Start is called below. It blocks on CreateRequestWorkItem through
                        // .Result, so a failure there faults this task with an AggregateException.
                        var createRequestTask = new Task<OperationResult>(() =>
                        {
                            long ticks = DateTime.Now.Ticks;
                            DebugLogger.LogDebug("ReviewRepository.RequestReview: createRequestTask :: Start");
                            // Short-circuit evaluation means the lookup only runs when the flag is
                            // set. A failed lookup is logged but does not stop creation. Because
                            // it runs first, any update ids written into the review items are
                            // already present when CreateRequestWorkItem reads the same list.
                            if(setUpdateIdForLiveWorkItems && !SetUpdateIdForLiveWorkItems(reviewRequest.ReviewItems, ref liveWorkItemUpdateIdsToReturn))
                            {
                                DebugLogger.LogError("ReviewRepository.RequestReview :: Failed to set update id against live work items");
                            }
                            OperationResult createRequestResult = this.CreateRequestWorkItem(reviewRequest).Result;
                            ticks = DateTime.Now.Ticks - ticks;
                            // The elapsed ticks become a DateTime counted from year 1, so Minute
                            // and Second read the duration. For example, 75 seconds logs "1mins
                            // and 15secs", while whole hours are dropped.
                            var dt = new DateTime(ticks);
                            DebugLogger.LogInfo("Time taken to create request workitem is: " + dt.Minute.ToString() + "mins and " + dt.Second.ToString() + "secs.");
                            DebugLogger.LogDebug("ReviewRepository.RequestReview: createRequestTask :: End");
                            return createRequestResult;
                        });

                        // ContinueWith without options runs whether creation succeeded or faulted.
                        // On a fault, task.Result rethrows, which faults this continuation, and
                        // the await below surfaces that in the catch block.
                        var createReqSuccessorTask = createRequestTask.ContinueWith(task =>
                        {
                            DebugLogger.LogDebug("ReviewRepository.RequestReview: createReqSuccessorTask :: Start");
                            var result = task.Result;
                            
                            if (result.OperationStatus == OperationStatusTypes.Success)
                            {
                                // On success, Tag carries the created request work item, whose Id
                                // and Title are used throughout the rest of this block.
                                var requestWorkItem = result.Tag as IServerElement;
                                DebugLogger.LogDebug("Request WI ID for Req Subject \"" + reviewRequest.Subject + "\" is: " + requestWorkItem.Id);
                                if (hyperLinkForLinkedWorkItems != null)
                                {
                                    // This reassigns the captured parameter, so the hyperlink task
                                    // below also uses the filled-in URL. For example,
                                    // "…/review/[reviewId]" with Id 42 becomes "…/review/42".
                                    hyperLinkForLinkedWorkItems = hyperLinkForLinkedWorkItems.Replace("[reviewId]", requestWorkItem.Id.ToString());
                                    List<int> linkedItemIds = new List<int>() { requestWorkItem.Id };
                                    string comment = "This is a request of Review: " + requestWorkItem.Title;
                                    // Adds the link on the new request work item itself; a failure
                                    // is only logged and does not change the result.
                                    OperationResult hyperLinkResult = BalCommonUtility.AddHyperlinkLinkInWorkItem(this.mPersistenceServer, linkedItemIds, null, "", hyperLinkForLinkedWorkItems, "", comment);
                                    if (hyperLinkResult == null || hyperLinkResult.OperationStatus != OperationStatusTypes.Success)
                                    {
                                        DebugLogger.LogDebug("ReviewRepository.RequestReview:: hyperLink not added for Review Request Id: " + requestWorkItem.Id + " and Title: " + requestWorkItem.Title);
                                    }
                                }

                                // The second link step also needs addHyperLink. Its task is
                                // started but never awaited, so RequestReview can return before it
                                // finishes and its result never reaches requestResult.
                                if (addHyperLink && hyperLinkForLinkedWorkItems != null)
                                {
                                    var linkHyperLinkInLinkedWorkItemsTask = new Task<OperationResult>(() =>
                                    {
                                        DebugLogger.LogDebug("ReviewRepository.RequestReview: linkHyperLinkInLinkedWorkItemsResult :: Start");
                                        long ticks = DateTime.Now.Ticks;
                                        OperationResult linkHyperLinkInLinkedWorkItemsResult = this.AddHyperLinkInLinkedWorkItems(reviewRequest.ReviewItems, hyperLinkForLinkedWorkItems, requestWorkItem.Title);
                                        ticks = DateTime.Now.Ticks - ticks;
                                        var dt = new DateTime(ticks);
                                        DebugLogger.LogInfo("Time taken to Add hyperlink in linked workitems is: " + dt.Minute.ToString() + "mins and " + dt.Second.ToString() + "secs.");
                                        DebugLogger.LogDebug("ReviewRepository.RequestReview: linkHyperLinkInLinkedWorkItemsResult :: End");
                                        return linkHyperLinkInLinkedWorkItemsResult;
                                    });
                                    linkHyperLinkInLinkedWorkItemsTask.Start();
                                }

                                DebugLogger.LogDebug("Review Created successfully and now sending email.");
                                var reviewRequestInfo = new ReviewRequestResult();
                                // Builds the initiator from the request, reusing the email id as
                                // the account name; this user also becomes LastModifiedBy.
                                TfsUserInfo initiatedBy = new TfsUserInfo();
                                initiatedBy.EmailAddress = reviewRequest.InitiatedBy.EmailId;
                                initiatedBy.DisplayName = reviewRequest.InitiatedBy.Name;
                                initiatedBy.AccountName = reviewRequest.InitiatedBy.EmailId;

                                reviewRequestInfo.ReviewId = requestWorkItem.Id;
                                reviewRequestInfo.ReviewTitle = requestWorkItem.Title;
                                reviewRequestInfo.Description = requestWorkItem.Description;
                                reviewRequestInfo.CreatedBy = requestWorkItem.CreatedBy;
                                // The creation date is converted to UTC and formatted with the
                                // invariant culture, so the string does not depend on the server's
                                // culture.
                                reviewRequestInfo.CreatedDate = requestWorkItem.CreatedDate.ToUniversalTime().ToString(CultureInfo.InvariantCulture);
                                reviewRequestInfo.ReAuthenticationRequired = reviewRequest.ReAuthenticationRequired;
                                reviewRequestInfo.ApproveAsPackage = reviewRequest.ApproveAsPackage;
                                reviewRequestInfo.AutoCloseRuleApplied = reviewRequest.AutoCloseRuleApplied;
                                reviewRequestInfo.PostState = reviewRequest.PostState;
                                reviewRequestInfo.ChangeState = reviewRequest.StateUpdationTime;
                                reviewRequestInfo.RelServerPath = reviewRequest.BaselineRelServerPath;
                                reviewRequestInfo.LinkComponentData = reviewRequest.LinkComponentData;
                                reviewRequestInfo.ExistsInMongo = true; // We are setting is as true asuming that meta info must have been saved in mongo.
                                reviewRequestInfo.Tag = reviewRequest.Tag;
                                reviewRequestInfo.InitiatorEmailId = reviewRequest.InitiatedBy.EmailId;
                                reviewRequestInfo.InitiatorUserInfo = initiatedBy;
                                reviewRequestInfo.LastModifiedBy = initiatedBy;
                                reviewRequestInfo.LastModifiedDate = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
                                reviewRequestInfo.CreatedOn = reviewRequest.CreatedOn;

                                //Merge the approvers and Stakeholders
                                List<UserInfo> receivers = new List<UserInfo>(reviewRequest.Approvers);
                                // Stakeholders are appended after the approvers only when the list
                                // is present and non-empty, so every approver still receives the
                                // mail.
                                if (reviewRequest.StakeHolders != null && reviewRequest.StakeHolders.Count > 0)
                                {
                                    receivers.AddRange(reviewRequest.StakeHolders);
                                }

                                // The initiator is passed to SendEmail separately from the
                                // approver and stakeholder receivers.
                                var toSenders = new List<UserInfo>() { reviewRequest.InitiatedBy };
                                // When this configuration state is set, SMTP settings from the
                                // admin panel replace the supplied section, looked up by the
                                // collection id and name stored in the server settings.
                                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.EmailCredentialsFromAdminPanel))
                                {
                                    string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                                    string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
                                    smtpSection = SettingsHelper.GetSmtpSectionFromAdminPanel(smtpSection, collectionName, collectionId);
                                }

                                // The email outcome is recorded only in EmailSend; a failed send
                                // still leaves the overall status as Success.
                                OperationResult sendEmailResult = this.SendEmail(smtpSection, receivers, reviewRequest.EmailContent, reviewRequest.EmailSubject, toSenders, requestWorkItem.Id);

                                if (sendEmailResult.OperationStatus == OperationStatusTypes.Success)
                                {
                                    DebugLogger.LogDebug("Successfull in sending email.");
                                    reviewRequestInfo.EmailSend = true;
                                }
                                else
                                {
                                    DebugLogger.LogDebug("Failed in sending email.");
                                    reviewRequestInfo.EmailSend = false;
                                }
                                
                                requestResult = new OperationResult(OperationStatusTypes.Success, reviewRequestInfo);
                            }
                            else
                            {
                                // A non-success creation result is returned to the caller
                                // unchanged, with its own status and details.
                                requestResult = result;
                            }
 
                            DebugLogger.LogDebug("ReviewRepository.RequestReview: createReqSuccessorTask :: End");
                            return ;
                        });
                        // Start is called only after the continuation is attached. Awaiting the
                        // continuation therefore waits for both creation and the follow-up steps.
                        createRequestTask.Start();
                        await createReqSuccessorTask;
                    }
                    catch (Exception ex)
                    {
                        // Any fault from either task, or from the synchronous code above, becomes
                        // a generic failure status.
                        DebugLogger.LogError(ex);
                        requestResult = new OperationResult(OperationStatusTypes.Failed,
                            WAStatusCode.Failur_AnErrorInProcess);
                    }
                }
            }
            else
            {
                // Reached when the request, its items or its approvers are null.
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                requestResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.ReviewRequestParametersValidation);
            }

            DebugLogger.LogDebug("ReviewRepository.RequestReview::End");
            return (requestResult, liveWorkItemUpdateIdsToReturn);
        }

        /// <summary>
        /// Returns false when there are no items, when the lookup returns null or nothing, or when
        /// it throws, and true when no item needed a lookup. On success, the matched items get
        /// their ItemUpdateId set in place, and the caller's dictionary is replaced by the lookup
        /// result.
        /// </summary>
        private bool SetUpdateIdForLiveWorkItems(List<ReviewItemInfo> reviewItems, ref Dictionary<int, int> liveWorkItemUpdateIds)
        {
            DebugLogger.LogStart(nameof(ReviewRepository), "SetUpdateForLiveWorkItems");
            bool isSuccess = false;
            if(reviewItems == null || reviewItems.Count == 0)
            {
                DebugLogger.LogInfo("Review items are null or empty");
                DebugLogger.LogEnd(nameof(ReviewRepository), "SetUpdateForLiveWorkItems");
                return isSuccess;
            }

            var liveWorkItemsNeedingRevisionUpdateId = new List<Tuple<int, DateTime, int?, DateTime?>>();
            foreach(var reviewItem in reviewItems)
            {
                // Only items whose ItemUpdateId is 0 need a lookup. A null item is skipped because
                // the null-conditional comparison yields false.
                if(reviewItem?.ItemUpdateId == 0)
                {
                    // Only the item id is filled; the other tuple members keep their default
                    // values.
                    liveWorkItemsNeedingRevisionUpdateId.Add(new Tuple<int, DateTime, int?, DateTime?>(reviewItem.ItemId, default(DateTime), default(int?), default(DateTime?)));
                }
            }
            if(liveWorkItemsNeedingRevisionUpdateId.Count > 0)
            { 
                try
                {
                    var liveWorkItemUpdateIdsDictionary = mPersistenceServer.ServerElements.GetWorkItemsUpdateIds(liveWorkItemsNeedingRevisionUpdateId, false);
                    if (liveWorkItemUpdateIdsDictionary != null && liveWorkItemUpdateIdsDictionary.Count > 0)
                    {
                        foreach (var reviewItem in reviewItems)
                        {
                            // Items missing from the returned dictionary keep their update id of
                            // 0.
                            if (reviewItem != null && liveWorkItemUpdateIdsDictionary.TryGetValue(reviewItem.ItemId, out int workitemId))
                            {
                                reviewItem.ItemUpdateId = workitemId;
                            }
                        }
                        // The caller receives the whole lookup result, including any entries that
                        // matched no item.
                        liveWorkItemUpdateIds = liveWorkItemUpdateIdsDictionary;
                        isSuccess = true;
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            }
            else
            {
                // Nothing needed a lookup, so this counts as success.
                isSuccess = true;
            }
            DebugLogger.LogEnd(nameof(ReviewRepository), "SetUpdateForLiveWorkItems");
            return isSuccess;
        }

        #endregion

        #region "GetAllReviewMacros"

        /// <summary>
        /// This method returns all the review macro information
        /// </summary>
        public ReviewMacroResult GetAllReviewMacros(string collectionId)
        {
            // The result starts as a new ReviewMacroResult, and its IsSuccess and ReviewMacroData
            // are only assigned at the end of the try block.
            DebugLogger.LogStart("ReviewRepository", "GetAllReviewMecros");

            List<ReviewMacroRequest> reviewMacrosTfsData = new List<ReviewMacroRequest>();
            ReviewMacroResult reviewMacroResult = new ReviewMacroResult();
            bool isSuccess = false;
            try
            {
                // A null or empty id returns the freshly constructed result without assigning
                // IsSuccess or ReviewMacroData.
                if (string.IsNullOrEmpty(collectionId))
                {
                    DebugLogger.LogError("CollectionId is null");
                    // Return empty collection
                    return reviewMacroResult;
                }

                // Guid.Parse throws FormatException for a non-GUID id; the catch below then
                // returns the result without IsSuccess or ReviewMacroData assigned.
                var allReviewMacros = GetAllReviewMacrosInfo(Guid.Parse(collectionId));

                // A null lookup leaves IsSuccess false with an empty list, while an empty but
                // non-null lookup gives IsSuccess true with an empty list.
                if (allReviewMacros != null)
                {
                    isSuccess = true;
                    if (allReviewMacros.Count > 0)
                    {
                        // Copies each macro field one to one, except DefaultDueDateValue, which is
                        // converted to a string.
                        reviewMacrosTfsData = allReviewMacros.Select(reviewMacroMetaInfo => new ReviewMacroRequest()
                        {
                            MacroTitle = reviewMacroMetaInfo.MacroTitle,
                            Subject = reviewMacroMetaInfo.Subject,
                            Prefix = reviewMacroMetaInfo.Prefix,
                            Postfix = reviewMacroMetaInfo.Postfix,
                            Description = reviewMacroMetaInfo.Description,
                            Tag = reviewMacroMetaInfo.Tag,
                            ShowReviewPopUp = reviewMacroMetaInfo.ShowReviewPopUp,
                            NavigateReview = reviewMacroMetaInfo.NavigateReview,
                            WorkItemType = reviewMacroMetaInfo.WorkItemType,

                            StakeHolders = reviewMacroMetaInfo.StakeHolders,
                            Approvers = reviewMacroMetaInfo.Approvers,
                            PickUsersWorkItemFields = reviewMacroMetaInfo.PickUsersWorkItemFields,
                            WorkItemFieldsForStakeholders = reviewMacroMetaInfo.WorkItemFieldsForStakeholders,
                            WorkItemFieldsForApprovers = reviewMacroMetaInfo.WorkItemFieldsForApprovers,
                            DefaultDueDateValue = reviewMacroMetaInfo.DefaultDueDateValue.ToString(),
                            ApproveAsPackage = reviewMacroMetaInfo.ApproveAsPackage,
                            ReAuthRequired = reviewMacroMetaInfo.ReAuthRequired,

                            AutoCloseRuleApplied = reviewMacroMetaInfo.AutoCloseRuleApplied,
                            PreState = reviewMacroMetaInfo.PreState,
                            PostState = reviewMacroMetaInfo.PostState,
                            StateUpdationTime = reviewMacroMetaInfo.StateUpdationTime
                        }).ToList();
                    }
                }
                
                reviewMacroResult.IsSuccess = isSuccess;
                reviewMacroResult.ReviewMacroData = reviewMacrosTfsData ;
            }
            catch (Exception exception)
            {
                // The exception is logged and swallowed, so callers receive a result whose fields
                // may be unassigned instead of an error.
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd("ReviewRepository", "GetAllReviewMecros");
            return reviewMacroResult;
        }

        #endregion

        #region "GetMeReviewRequests"

        /// <summary>
        /// Returns the reviews the logged-in user started, after filtering, optional auto-closing
        /// and list building. Any exception becomes a WebFaultException with HTTP 500.
        /// </summary>
        public List<ReviewRequestInfo> GetMeReviewRequests(bool closeIfExpired, string areaPathOperator, string areaPath)
        {
            DebugLogger.LogDebug("ReviewRepository.GetMeReviewRequests::Start");
            List<ReviewRequestInfo> reviewRequestList = new List<ReviewRequestInfo>();

            try
            {
                var reviewMetaInfoTuple = new List<Tuple<int, string, ReviewMetaInfo>>();
                string connectedUserId = this.mPersistenceServer.TfsLoggedInUserInfo.Id;

                // The configured field name is formatted into the query; when it is unset, the
                // default Feedback launch-instructions field name is used.
                string tagField = this.GetReviewUserSettings(ReviewRepository.CONST_MR_DATA, SettingsType.ConfigField);
                string applicationLaunchInstructions;

                if (string.IsNullOrEmpty(tagField))
                {
                    applicationLaunchInstructions = "Microsoft.VSTS.Feedback.ApplicationLaunchInstructions";
                }
                else
                {
                    applicationLaunchInstructions = tagField;
                }

                //Get the all Feedback Request that user created
                var isDefaultTeam = mPersistenceServer.CheckConnectedTeamIsDefault();
                var isAreaPathUnderQuery = false;
                var isTeamFilteringApplicableForReview = false;
                IServerElementBase[] myReviews;
                Dictionary<ReviewMetaInfo, bool> reviewMetaInfos;

                // For the default team, the query restricts to area paths UNDER the connected
                // project name, escaped for use as a query literal.
                if (isDefaultTeam)
                {
                    string connectedTeam = mPersistenceServer.GetConnectedProjectName("");
                    myReviews = this.mPersistenceServer.ServerElements.GetByQuery(string.Format(ReviewRepository.CONST_INITIATED_BY_ME_REVIEWS_QUERY_WITH_AREAPATH,
                    applicationLaunchInstructions, CONST_AREA_PATH_OPERATOR_UNDER, EscapeQueryLiteral(connectedTeam)), true, true, 0, true, true);
                }
                else if (!string.IsNullOrEmpty(areaPathOperator) && !string.IsNullOrEmpty(areaPath) && IsAllowedAreaPathOperator(areaPathOperator))
                {
                    // Used only when both values are supplied and the operator passes the
                    // whitelist; otherwise the code falls through to the unfiltered query. The
                    // path is escaped, but the operator is inserted as the caller gave it.
                    isAreaPathUnderQuery = true;
                    myReviews = this.mPersistenceServer.ServerElements.GetByQuery(
                        string.Format(ReviewRepository.CONST_INITIATED_BY_ME_REVIEWS_QUERY_WITH_AREAPATH,
                        applicationLaunchInstructions, areaPathOperator, EscapeQueryLiteral(areaPath)), true, true, 0, true, true);
                }
                else
                {
                    // With no area path filter, whether team filtering applies is decided from the
                    // first returned element only.
                    myReviews = this.mPersistenceServer.ServerElements.GetByQuery(
                        string.Format(ReviewRepository.CONST_INITIATED_BY_ME_REVIEWS_QUERY,
                        applicationLaunchInstructions), true, true, 0, true, true);
                    if (myReviews.Length > 0)
                    {
                        var element = myReviews[0] as IServerElement;
                        isTeamFilteringApplicableForReview = this.CheckTeamFieldConfiguredForRequestReview(element);
                    }
                }

                // Each key is a ReviewMetaInfo, and its bool value is read below as existsInMongo.
                reviewMetaInfos = this.GetReviewMetaInfosByReviewWorkItems(myReviews);

                // The loop casts each element to IServerElement and skips null elements.
                DebugLogger.LogDebug("My Reviews fetched from server count: " + myReviews.Length);
                Dictionary<int, int> totalStakeholdersAndApproversMapReviewWise = new Dictionary<int, int>();

                foreach (IServerElement reviewElement in myReviews)
                {
                    if (reviewElement == null)
                    {
                        DebugLogger.LogError(ReviewRepository.CONST_REVIEW_ELEMENT_NULL);
                        continue;
                    }

                    // The team check that follows keeps an element if it is the default team, an
                    // area path query, or team filtering does not apply.
                    // CheckReviewIsOfCurrentTeam is only called when all three of those are false.
                    DebugLogger.LogDebug("Review element id: " + reviewElement.Id + " and title is: " + reviewElement.Name);

                    // Not processing if team fitering is not applicable.
                    if (!(isDefaultTeam || isAreaPathUnderQuery || !isTeamFilteringApplicableForReview || this.CheckReviewIsOfCurrentTeam(reviewElement)))
                    {
                        DebugLogger.LogDebug("Review element id: " + reviewElement.Id + " is not of current team or project.");
                        continue;
                    }

                    // Reviews with no matching meta info are skipped; the lookup is a linear scan
                    // of the dictionary keys for each element.
                    if (!reviewMetaInfos.Any(r=>r.Key.ReviewId == reviewElement.Id))
                    {
                        DebugLogger.LogDebug("Feedback Request with id: " + reviewElement.Id + " did not have valid meta info");
                        continue;
                    }

                    var reviewMetaInfos_forreviewElement = reviewMetaInfos.FirstOrDefault(r => r.Key.ReviewId == reviewElement.Id);
                    var reviewMetaInfo = reviewMetaInfos_forreviewElement.Key;
                    var existsInMongo = reviewMetaInfos_forreviewElement.Value;
                    // The tuple is recorded before the cancellation filter, so cancelled reviews
                    // are also included in the Redis update below.
                    reviewMetaInfoTuple.Add(new Tuple<int, string, ReviewMetaInfo>(reviewElement.Id, reviewElement.Name, reviewMetaInfo));

                    // Not processing cancelled reviews, nor inactive reviews without cancellation info.
                    if (reviewMetaInfo.IsCancelled == false || (reviewMetaInfo.IsCancelled == null && reviewElement.State == "Active"))
                    {
                        // Reached for reviews not marked cancelled, or with no cancellation flag
                        // whose work item state is "Active". The flag becomes true only when a
                        // closure is written in this pass.
                        bool updatedForReviewClosure = false;

                        // For  Active AND Cancelled(after mrData check went off) reviews.
                        if (closeIfExpired && reviewMetaInfo.State != ReviewStates.Closed)
                        {
                            // Not processing items if Review has the rule of auto review closure turned off.
                            if (reviewMetaInfo.AutoCloseRuleApplied != false)
                            {
                                // Auto-close requires closeIfExpired, a meta state other than
                                // Closed, and AutoCloseRuleApplied not set to false, so a null
                                // rule counts as on. The meta info is updated only if the work
                                // item state update succeeds. AutoClosed records completion, not
                                // expiry: a review closed only because its due date passed gets
                                // false.
                                bool isDueDateExpired = this.CheckReviewDueDateExpired(reviewMetaInfo);
                                bool reviewCompleted = this.ReviewCompleted(reviewMetaInfo);
                                if ((isDueDateExpired || reviewCompleted) && this.UpdateReviewElementStateToCloseWithComment(reviewElement, isDueDateExpired))
                                {
                                    var closeReviewStatus = this.GetClosedReviewStatus(reviewMetaInfo);
                                    reviewMetaInfo.State = ReviewStates.Closed;
                                    reviewMetaInfo.CloseReviewStatus = closeReviewStatus;
                                    reviewMetaInfo.AutoClosed = reviewCompleted;
                                    updatedForReviewClosure = true;
                                }
                            }
                        }

                        // The audit-report status string is computed for every review that reaches
                        // the result list, whether or not it was closed here.
                        string isAuditReportAttached = GetAuditReportsAttachedStatus(reviewMetaInfo, reviewElement, null, false);

                        // If all conditions met, then add into return list.
                        reviewRequestList = SetReviewItemsList(reviewRequestList, reviewElement, reviewMetaInfo, updatedForReviewClosure, existsInMongo, isAuditReportAttached);

                        // Maps review id to the meta item count for the responder processing
                        // below. The meta entry is then removed, so a later element with the same
                        // id finds no meta info and is skipped.
                        totalStakeholdersAndApproversMapReviewWise.Add(reviewMetaInfo.ReviewId, reviewMetaInfo.Items.Count);

                        // Remove so as to avoid outliver from mrdata.
                        reviewMetaInfos.Remove(reviewMetaInfo);
                    }
                }

                // Run redis task asynchronously
                System.Threading.Tasks.Task.Run(() =>
                {
                    // This runs on the thread pool and is not awaited, so its exceptions never
                    // reach the catch below and the method can return before it finishes.
                    this.UpdateAutoEmailInfoInRedis(reviewMetaInfoTuple, false);
                });

                // Receives the id-to-item-count map built above together with the result list.
                GetCurrentUserAllItemsRespondedReviews(totalStakeholdersAndApproversMapReviewWise, reviewRequestList);
                DebugLogger.LogDebug("My Reviews count: " + reviewRequestList.Count);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                ExceptionDetails exceptionDetails = new ExceptionDetails();
                // The enum value is stored as its integer, and the exception message is passed to
                // the client in the fault details.
                exceptionDetails.Status = (int)WAStatusCode.Failure_GetInitiatedByMeReview_Failure;
                exceptionDetails.Details = ex.Message;
                DebugLogger.LogDebug("ReviewRepository.GetMeReviewRequests::End");
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }

            DebugLogger.LogDebug("ReviewRepository.GetMeReviewRequests::End");
            return reviewRequestList;
        }

        private static bool IsAllowedAreaPathOperator(string areaPathOperator)
        {
            // Input is trimmed and compared ignoring case, so " not under " matches "NOT UNDER". A
            // null operator would throw, but the caller checks IsNullOrEmpty first.
            return AllowedAreaPathOperators.Any(allowed => string.Equals(allowed, areaPathOperator.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private static string EscapeQueryLiteral(string value)
        {
            // Doubles each single quote so the value stays one quoted literal, turning O'Brien
            // into O''Brien; null is returned as null.
            return value?.Replace("'", "''");
        }
        #endregion  

        #endregion
    }
}
