/*
 * Builds review summaries for the logged-in user and closes expired reviews. GetReviewRequestInfo
 * loads one server element, reads its meta info through GetReviewMetaInfo and maps it into a
 * ReviewRequestInfo only when the review is not cancelled. SetReviewItemsList does a similar
 * mapping for lists, showing the current user's own review state where one is recorded.
 * SaveExpiredReviews marks each review closed and writes its meta info either through
 * ReviewPersistence or back into a property of the element. It then starts unawaited background
 * tasks: a batch save for the elements it edited, and audit report generation through
 * BatchAttachAuditReport for the reviews saved through ReviewPersistence.
 */
namespace torneTo.BAL
{
    using Aspose.Words;
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.ServiceModel.Web;
    using System.Threading.Tasks;
    using System.Web;
    using torneTo.Web.Common;
    using torneTo.Web.Common.Interfaces.Mongo;
    using torneTo.Web.Persistence;
    using MongoDB.Bson;
    using MongoDB.Bson.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SFUtility;

    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Gets the feedback details.
        /// </summary>
        /// <param name="reviewId">The feedback identifier.</param>
        /// <returns></returns>
        public ReviewRequestInfo GetReviewRequestInfo(int reviewId)
        {
            // Every exit writes an end entry: the success path logs it just before returning, and
            // the catch block logs it before throwing.
            DebugLogger.LogStart("ReviewRepository", "GetReviewRequestInfo");
            // Stays null when the element is missing, the meta info is missing or the review is
            // cancelled, so callers get null rather than an exception in those cases.
            ReviewRequestInfo reviewRequestInfo = null;

            try
            {
                string loggedInUserId = mPersistenceServer.TfsLoggedInUserInfo.Id;

                // The configured data field name is handed to GetReviewMetaInfo, and
                // SaveExpiredReviews uses the same setting to decide where meta info is written.
                string review_Data_Field = GetReviewUserSettings(CONST_MR_DATA, SettingsType.ConfigField);

                // Only one id is requested and only the first returned entry is examined; unlike
                // SaveExpiredReviews, no query string is passed.
                IServerElementBase[] lstFeedbackDetails =
                    mPersistenceServer.ServerElements.Get(new[] { reviewId}, true, true, true, null, true,true);

                if (lstFeedbackDetails != null && lstFeedbackDetails[0] != null)
                {
                    var feedbackSE = lstFeedbackDetails[0] as IServerElement;
                    bool exists;
                    // The exists flag is not inspected here; it is copied unchanged into
                    // ExistsInMongo.
                    ReviewMetaInfo reviewMetaInfo = this.GetReviewMetaInfo(feedbackSE, review_Data_Field, out exists);

                    if (reviewMetaInfo != null)
                    {
                        // IsCancelled is a nullable flag. When it is unset, the element's own
                        // State must be "Active"; when it is explicitly false, the review is
                        // returned whatever its State; when it is true, nothing is built. For
                        // example, IsCancelled null with State "Closed" returns null.
                        if ((reviewMetaInfo.IsCancelled == null && feedbackSE.State == "Active")
                            || reviewMetaInfo.IsCancelled == false)
                        {
                            bool isCurrentUserRespondedAll = this.CheckIfCurrentUserRespondedAllItems(reviewMetaInfo);
                            bool reviewAssignedToMe = this.CheckIfReviewAssignedToMe(reviewMetaInfo);

                            bool currentUserIsInitiator = reviewMetaInfo.InitiatorUserInfo.Id ==
                                                          mPersistenceServer.TfsLoggedInUserInfo.Id;

                            // CreatedDate is converted to UTC and formatted with the invariant
                            // culture, so the string does not depend on server locale. Expired and
                            // WorkItemHistoryInProcess are fixed to false here, whereas
                            // SetReviewItemsList takes them from its arguments and the meta info.
                            reviewRequestInfo = new ReviewRequestInfo
                            {
                                ReviewId = feedbackSE.Id,
                                ReviewTitle = feedbackSE.Name,
                                Description = feedbackSE.Description,
                                CreatedBy =feedbackSE.CreatedBy,
                                CreatedDate =
                                    feedbackSE.CreatedDate.ToUniversalTime()
                                        .ToString(CultureInfo.InvariantCulture),
                                ApproveAsPackage = reviewMetaInfo.ApproveAsPackage,
                                ReAuthenticationRequired = reviewMetaInfo.ReAuthRequired,
                                PostState = reviewMetaInfo.PostState,
                                ChangeState = reviewMetaInfo.StateUpdationTime,
                                DueDate = reviewMetaInfo.DueDate,
                                ReviewState =reviewMetaInfo.State,
                                ItemsStateUpdationResults =reviewMetaInfo.ItemsStateUpdationResults,

                                CurrentUserIsInitiator = currentUserIsInitiator,
                                CurrentUserRespondedAll = isCurrentUserRespondedAll,
                                CurrentUserIsApprover = reviewMetaInfo.Approvers.Exists(
                                    user => user.Id == loggedInUserId),

                                ReviewAssignedToMe = reviewAssignedToMe,
                                RelServerPath = reviewMetaInfo.RelServerPath,
                                LinkComponentData = reviewMetaInfo.LinkComponentData,
                                CloseReviewStatus = reviewMetaInfo.CloseReviewStatus,
                                AreaPath = reviewMetaInfo.AreaPath,
                                Stakeholders = reviewMetaInfo.StakeHolders,
                                Approvers = reviewMetaInfo.Approvers,
                                AutoClosed = reviewMetaInfo.AutoClosed,
                                Expired = false,
                                ExistsInMongo = exists,
                                WorkItemHistoryInProcess = false,
                                Tag = reviewMetaInfo.Tag,
                                InitiatorEmailId = reviewMetaInfo.InitiatorEmailId,
                                InitiatorUserInfo = reviewMetaInfo.InitiatorUserInfo,
                                LastModifiedBy = reviewMetaInfo.LastModifiedBy,
                                LastModifiedDate = reviewMetaInfo.LastModifiedDate.ToString(CultureInfo.InvariantCulture),
                            };
                        }
                    }
                    else
                    {
                        DebugLogger.LogDebug("Feedback Request with id: " + feedbackSE.Id +
                                            " did not have valid meta info");
                    }
                }
                else
                {
                    DebugLogger.LogError(CONST_REVIEW_ELEMENT_NULL);
                }
            }
            catch (Exception exception)
            {
                // Any failure in the block, including persistence calls, is logged and rethrown as
                // a WebFaultException carrying Failure status and the message, so the web client
                // receives HTTP 500.
                DebugLogger.LogError(exception);

                var details = new ExceptionDetails
                {
                    Status = (int)WAStatusCode.Failure,
                    Details = exception.Message
                };

                DebugLogger.LogEnd("ReviewRepository", "GetReviewRequestInfo");

                throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.InternalServerError);
            }

            DebugLogger.LogEnd("ReviewRepository", "GetReviewRequestInfo");

            return reviewRequestInfo;
        }

        /// <summary>
        /// A null or empty id list does nothing but log. tzOffset is only forwarded to audit report
        /// generation. The method has no try/catch, so fetch failures propagate, and it returns
        /// before its background tasks finish.
        /// </summary>
        public void SaveExpiredReviews(List<int> reviewIds, float tzOffset = 0)
        {
            DebugLogger.LogStart("ReviewRepository", "SaveExpiredReviews");

            List<IServerElement> lstLegacyExpiredReviews;
            List<IServerElement> lstGenerateAndAttachAuditReport;

            string review_Data_Field = GetReviewUserSettings(CONST_MR_DATA, SettingsType.ConfigField);
            // With no data field configured, the default feedback query is used; otherwise the
            // field name, with closing brackets stripped, is formatted into the custom-field
            // query. For example, "Custom.Data]" becomes "Custom.Data".
            string query = string.IsNullOrEmpty(review_Data_Field) ? CONST_VSTS_FEEDBACK_APP_LAUNCH_QUERY : string.Format(CONST_GET_WI_WITH_CUSTOM_FIELD, review_Data_Field.Replace("]", string.Empty));

            if (reviewIds != null && reviewIds.Count > 0)
            {
                IServerElementBase[] feedbacks = mPersistenceServer.ServerElements.Get(reviewIds.ToArray(), true, true, true, query, true, true);

                // Elements whose meta info is written into their own properties go to the
                // batch-save list; those saved through ReviewPersistence go to the audit report
                // list.
                lstLegacyExpiredReviews = new List<IServerElement>();
                lstGenerateAndAttachAuditReport = new List<IServerElement>();

                foreach (var iSE in feedbacks)
                {
                    // Null entries are skipped one by one, so a single missing id does not stop
                    // the remaining reviews from closing.
                    if (iSE == null)
                    {
                        DebugLogger.LogError(CONST_REVIEW_ELEMENT_NULL);
                        continue;
                    }

                    IServerElement feedbackSE = iSE as IServerElement;

                    bool exists;
                    ReviewMetaInfo reviewMetaInfo = GetReviewMetaInfo(feedbackSE, review_Data_Field, out exists);
                    if (reviewMetaInfo != null)
                    {
                        // The close status is computed before State is set to Closed, so
                        // GetClosedReviewStatus sees the prior state. ReviewCompleted runs after
                        // State, CloseReviewStatus and EndDate are updated, so it sees the closed
                        // values.
                        ClosedReviewStatus closeReviewStatus = GetClosedReviewStatus(reviewMetaInfo);
                        reviewMetaInfo.State = ReviewStates.Closed;
                        reviewMetaInfo.CloseReviewStatus = closeReviewStatus; //update close review status with unconfirmed responses
                        reviewMetaInfo.EndDate = DateTime.UtcNow;

                        bool autoClosed = ReviewCompleted(reviewMetaInfo);
                        reviewMetaInfo.AutoClosed = autoClosed;

                        // Only these reviews are queued for audit reports; element-stored reviews
                        // are saved but get no report here.
                        if (exists)
                        {
                            mPersistenceServer.ReviewPersistence.SaveReviewMetaInfo(reviewMetaInfo, false);
                            lstGenerateAndAttachAuditReport.Add(feedbackSE);
                        }
                        else
                        {
                            // The element is opened for editing before any property is assigned,
                            // and the edited elements are saved later in one batch.
                            feedbackSE.PartialOpen();
                            // Target property choice: with an empty setting,
                            // ApplicationLaunchInstructions is used. The configured field is used
                            // only when the property is present and is HTML; otherwise the code
                            // falls back to ApplicationLaunchInstructions. For example, a
                            // configured plain-text field still writes to
                            // ApplicationLaunchInstructions.
                            if (string.IsNullOrEmpty(review_Data_Field))
                            {
                                feedbackSE.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value =
                                    GetMetaInfoAsString(reviewMetaInfo);
                            }
                            else
                            {
                                var dataFieldProperty = feedbackSE.Properties[review_Data_Field];
                                if (dataFieldProperty != null && dataFieldProperty.IsHtml)
                                {
                                    feedbackSE.Properties[review_Data_Field].Value =
                                        GetMetaInfoAsString(reviewMetaInfo);
                                }
                                else
                                {
                                    feedbackSE.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value =
                                        GetMetaInfoAsString(reviewMetaInfo);
                                }
                            }

                            lstLegacyExpiredReviews.Add(feedbackSE);
                        }
                    }
                }
                if (lstLegacyExpiredReviews.Count > 0)
                {
                    // The task is not awaited, so the method returns before the batch save
                    // completes and does not observe exceptions thrown inside it. The list is not
                    // modified after being captured.
                    var task = Task.Run(() => mPersistenceServer.ServerElements.BatchSave(lstLegacyExpiredReviews, true));
                }
                if (lstGenerateAndAttachAuditReport.Count > 0)
                {
                    // The license is set on the calling thread before the background task that
                    // generates the reports starts.
                    BalCommonUtility.SetAsposeLicense();
                    var asyncTask = Task.Run(() =>
                    {
                        BatchAttachAuditReport(lstGenerateAndAttachAuditReport, tzOffset);
                    });
                }
            }

            DebugLogger.LogEnd("ReviewRepository", "SaveExpiredReviews");
        }

        /// <summary>
        /// Generates and attaches one report per element in sequence. A failure for one element is
        /// logged at debug level and skipped, so the remaining elements are still processed. When
        /// called directly, it runs synchronously on the caller's thread.
        /// </summary>
        public void BatchAttachAuditReport(List<IServerElement> reviewServerElements, float tzOffset = 0)
        {
            DebugLogger.LogStart("ReviewRepository", "BatchAttachAuditReport");

            foreach(var reviewSE in reviewServerElements)
            {
                try
                {
                    // For example, title "Spec" with id 42 gives "Spec - 42". This value becomes
                    // ReportName and the name passed to GenerateReport, while the model's FileName
                    // holds only the title.
                    var fileName = reviewSE.Title + " - " + reviewSE.Id;

                    // Falls back to an empty string when the application base directory is null or
                    // empty.
                    string baseDirectory = string.Empty;
                    if (!String.IsNullOrEmpty(AppDomain.CurrentDomain.BaseDirectory))
                    {
                        baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    }

                    // FileCreationDateTime uses ToString() with the current culture, unlike the
                    // invariant formatting used for dates elsewhere in this file.
                    var model = new CustomReportGenerationParamters
                    {
                        FileName = reviewSE.Title,
                        ReportName = fileName,
                        BaselineServiceServerPath = baseDirectory,
                        AllWorkItemIDs = new List<int> { reviewSE.Id },

                        ReportAuthor = reviewSE.CreatedBy,
                        FileCreationDateTime = reviewSE.CreatedDate.ToString()
                    };

                    // The tzOffset given to SaveExpiredReviews reaches report generation here.
                    GenerateReport(reviewSE, model, fileName, true, tzOffset);

                }
                catch (Exception ex)
                {
                    DebugLogger.LogDebug(ex);
                }

            }

            DebugLogger.LogEnd("ReviewRepository", "BatchAttachAuditReport");
        }

        /// <summary>
        /// Adds a summary of the review element and its meta info to the review list
        /// </summary>
        /// <param name="lstReviews"></param>
        /// <param name="reviewElement"></param>
        /// <param name="reviewMetaInfo"></param>
        /// <param name="expired"></param>
        /// <param name="existsInMongo"></param>
        /// <param name="reportStatus"></param>
        /// <returns></returns>
        private List<ReviewRequestInfo> SetReviewItemsList(List<ReviewRequestInfo> lstReviews, IServerElement reviewElement, ReviewMetaInfo reviewMetaInfo, bool expired, bool existsInMongo, string reportStatus)
        {
            // The summary is appended to the caller's list, and that same list instance is
            // returned, so the return value and the argument are the same object.
            DebugLogger.LogStart("ReviewRepository", "SetReviewItemsList");

            string loggedInUserId = mPersistenceServer.TfsLoggedInUserInfo.Id;
            bool reviewAssignedToMe = CheckIfReviewAssignedToMe(reviewMetaInfo);

            // Unless the review is Closed, the first UserBasedStateInfo entry whose ReviewerId
            // matches the logged-in user overrides the overall state. For example, an Active
            // review with an entry for this user shows that entry's state, while a Closed review
            // always shows Closed.
            ReviewStates reviewState = reviewMetaInfo.State;
            if(reviewMetaInfo.UserBasedStateInfo != null && reviewState != ReviewStates.Closed)
            {
                UserBasedStateAtReview userInfo = reviewMetaInfo.UserBasedStateInfo.Find(info => info.ReviewerId == loggedInUserId);
                if(userInfo != null)
                    reviewState = userInfo.State;
            }

              // AutoCloseRuleApplied uses !(x == false), so an unset value counts as true and only
              // an explicit false yields false. CurrentUserIsInitiator is set to true here rather
              // than compared with the initiator's id as in GetReviewRequestInfo.
              var objReviewSummary = new ReviewRequestInfo
              {
                  ReviewId = reviewElement.Id,
                  ReviewTitle = reviewElement.Name,
                  Description = reviewElement.Description,
                  TeamId = reviewMetaInfo.TeamId,
                  TeamName = reviewMetaInfo.TeamName,
                  
                  CreatedBy = reviewElement.CreatedBy,
                  CreatedDate =
                      reviewElement.CreatedDate.ToUniversalTime()
                          .ToString(CultureInfo.InvariantCulture),
                  ApproveAsPackage = reviewMetaInfo.ApproveAsPackage,
                  ReAuthenticationRequired = reviewMetaInfo.ReAuthRequired,
                  AutoCloseRuleApplied = !(reviewMetaInfo.AutoCloseRuleApplied == false),
                  PostState = reviewMetaInfo.PostState,
                  ChangeState = reviewMetaInfo.StateUpdationTime,
                  DueDate = reviewMetaInfo.DueDate,
                  ReviewState = reviewState,
                  ItemsStateUpdationResults = reviewMetaInfo.ItemsStateUpdationResults,
                  CurrentUserIsInitiator = true,
                  CurrentUserIsApprover =
                      reviewMetaInfo.Approvers.Exists(user => user.Id == loggedInUserId),
                  ReviewAssignedToMe = reviewAssignedToMe,
                  RelServerPath = reviewMetaInfo.RelServerPath,
                  LinkComponentData = reviewMetaInfo.LinkComponentData,
                  CloseReviewStatus = reviewMetaInfo.CloseReviewStatus,
                  AreaPath = reviewMetaInfo.AreaPath,
                  Stakeholders = reviewMetaInfo.StakeHolders,
                  Approvers = reviewMetaInfo.Approvers,
                  AutoClosed = reviewMetaInfo.AutoClosed,
                  Expired = expired,
                  ExistsInMongo = existsInMongo,
                  AuditReportsAttachedStatus = reportStatus,
                  WorkItemHistoryInProcess = reviewMetaInfo.WorkItemHistoryInProcess,
                  Tag = reviewMetaInfo.Tag,
                  LastModifiedBy = reviewMetaInfo.LastModifiedBy,
                  LastModifiedDate = reviewMetaInfo.LastModifiedDate.ToString(CultureInfo.InvariantCulture),
                  InitiatorEmailId = reviewMetaInfo.InitiatorEmailId,
                  InitiatorUserInfo = reviewMetaInfo.InitiatorUserInfo,
                  CreatedOn = reviewMetaInfo.CreatedOn
              };
              // The caller's list is mutated in place, so repeated calls accumulate summaries in
              // call order.
              lstReviews.Add(objReviewSummary);

            DebugLogger.LogEnd("ReviewRepository", "SetReviewItemsList");

            return lstReviews;
        }
    }
}
