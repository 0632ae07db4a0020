/*
 * Reads review records and their responses from Mongo collections through MongoSearchHelper, turns
 * stored review items and responses into the Web.Common objects with ISO timestamps, builds
 * approval audit and review results reports, and finds legacy feedback request work items still to
 * be moved to Mongo. Every Mongo query is a flat list of search parts in which SearchParam filters
 * alternate with AND SearchOperator entries. Report generation writes ReportName and TemplatePath
 * into the caller's parameters object before each GenerateCustomReport call. Migration first
 * collects the review ids already in Mongo, then queries request work items excluding those ids,
 * then hands the rest to MigrateReviewsInChunks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Finds the reviews of one project whose ReviewId is in reviewIds and whose Items contain
        /// an entry with ItemId equal to workitemId. All three filters must hold, because they are
        /// joined by AND operators.
        /// </summary>
        private List<ReviewMetaInfo> GetReviewMetaInfoFromMongo(int workitemId, List<int> reviewIds, Guid projectId)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewMetaInfoFromMongo");
            // This list of fields to return is passed on empty.
            List<string> mongoFieldsToReturn = new List<string>();
            List<ISearchPart> searchParts = new List<ISearchPart>();
            searchParts.Add(new SearchParam() { Name = "ProjectId", Value = projectId, Operator = OperatorInParam.eq, TypeofValue = typeof(Guid) });
            searchParts.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.AND });
            // The IN operator with a List<int> value lets a review match when its id equals any id
            // in reviewIds.
            searchParts.Add(new SearchParam() { Name = "ReviewId", Value = reviewIds, Operator = OperatorInParam.IN, TypeofValue = typeof(List<int>) });
            searchParts.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.AND });
            // Items.ItemId is a dotted path into each review's Items collection rather than a
            // top-level field.
            searchParts.Add(new SearchParam() { Name = "Items.ItemId", Value = workitemId, Operator = OperatorInParam.eq, TypeofValue = typeof(int) });
            List<ReviewMetaInfo> reviews = MongoSearchHelper.FindMetaFiles<ReviewMetaInfo>(ReviewMetaInfo.ReviewCollectionName, searchParts, mongoFieldsToReturn);
            DebugLogger.LogEnd("ReviewRepository", "GetReviewMetaInfoFromMongo");
            return reviews;
        }

        /// <summary>
        /// Returns every stored response for one review. When searchAcrossProject is true the
        /// project filter is left out, so responses carrying that ReviewId in any project are
        /// returned.
        /// </summary>
        private List<ReviewResponseMetaInfo> GetReviewAllResponses(int reviewId, bool searchAcrossProject)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewAllResponses");
            List<string> mongoFieldsToReturn = new List<string>();
            List<ISearchPart> searchParts = new List<ISearchPart>();
            // The AND operator is added only together with the project filter, so the list never
            // starts or ends with a bare operator.
            if (!searchAcrossProject)
            {
                searchParts.Add(new SearchParam() { Name = "ProjectId", Value = mProjectId, Operator = OperatorInParam.eq, TypeofValue = typeof(string) });
                searchParts.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.AND });
            }
            searchParts.Add(new SearchParam() { Name = "ReviewId", Value = reviewId, Operator = OperatorInParam.eq, TypeofValue = typeof(int) });
            List<ReviewResponseMetaInfo> responseinfos = MongoSearchHelper.FindMetaFiles<ReviewResponseMetaInfo>(ReviewResponseMetaInfo.CollectionName, searchParts, mongoFieldsToReturn);
            DebugLogger.LogEnd("ReviewRepository", "GetReviewResponsesForWorkItemId");
            return responseinfos;
        }

        /// <summary>
        /// Maps stored review items to ReviewWorkItems in the same order. A null Items list gives
        /// null rather than an empty list, and an empty one gives an empty list.
        /// </summary>
        private List<ReviewWorkItems> GetReviewWorkItemsFromReviewMetaInfo(List<ReviewItemInfo> Items)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewWorkItemsFromReviewMetaInfo");
            List<ReviewWorkItems> lReviewWorkItems = null;
            if (Items != null)
            {
                lReviewWorkItems = new List<ReviewWorkItems>();
                for (int i = 0; i < Items.Count; i++)
                {
                    ReviewItemInfo item = Items[i];
                    ReviewWorkItems workItem = new ReviewWorkItems();

                    // VersionNumber is taken from ItemUpdateId and RevisionNumber from
                    // ItemRevisionNumber.
                    workItem.Id = item.ItemId;
                    workItem.RevisionNumber = item.ItemRevisionNumber;
                    workItem.VersionNumber = item.ItemUpdateId;
                    workItem.Title = item.ItemTitle;

                    // If building the responses of one item throws, the error is logged and that
                    // item is still added with Responses left unset. A bad response therefore does
                    // not drop the other items.
                    try
                    {
                        workItem.Responses = GetReviewWorkItemResponses(item.ResponseMetaInfos);
                    }
                    catch(Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }

                    lReviewWorkItems.Add(workItem);
                }
            }
            DebugLogger.LogEnd("ReviewRepository", "GetReviewWorkItemsFromReviewMetaInfo");
            return lReviewWorkItems;
        }

        /// <summary>
        /// Converts stored responses into Web.Common.Response objects. A null input gives null.
        /// Entries that are null or have no ReviewResponseData are skipped, so the result can be
        /// shorter than the input.
        /// </summary>
        private List<Web.Common.Response> GetReviewWorkItemResponses(List<ReviewResponseMetaInfo> responseMetaInfos)
        {
            DebugLogger.LogStart("ReviewRepository", "GetReviewWorkItemResponses");
            List<Web.Common.Response> lResponses = null;
            if (responseMetaInfos != null)
            {
                lResponses = new List<Web.Common.Response>();

                for (int i = 0; i < responseMetaInfos.Count; i++)
                {
                    ReviewResponseMetaInfo responseMetaInfo = responseMetaInfos[i];

                    if (responseMetaInfo != null && responseMetaInfo.ReviewResponseData != null)
                    {
                        Web.Common.Response response = new Web.Common.Response();

                        //Responder comments
                        ResponderComments responderComments = new ResponderComments();
                        // ResponseBy stays unset when the stored response has no ResponderInfo.
                        if (responseMetaInfo.ResponderInfo != null)
                        {
                            responderComments.ResponseBy = new UserInformation()
                            {
                                Id = responseMetaInfo.ResponderInfo.Id,
                                AccountName = responseMetaInfo.ResponderInfo.AccountName,
                                DisplayName = responseMetaInfo.ResponderInfo.DisplayName,
                                EmailAddress = responseMetaInfo.ResponderInfo.EmailAddress,
                            };
                        }

                        // The responder role comes only from ResponderIsApprover, so every
                        // responder is reported as either approver or reviewer.
                        responderComments.Responder = responseMetaInfo.ReviewResponseData.ResponderIsApprover ? CONST_RESPONDER_APPROVER : CONST_RESPONDER_REVIEWER;
                        // The rating string is the enum name, for example Approved or
                        // ChangeRequested.
                        responderComments.ResponseRating = responseMetaInfo.ResponderRating.ToString();

                        // A reviewer's Approved rating is reported with the reviewed constant
                        // instead, while an approver's Approved rating keeps the enum name. For
                        // example, reviewer plus Approved gives CONST_RESPONDER_REVIEWED, and
                        // approver plus Approved gives "Approved".
                        if (responderComments.Responder == CONST_RESPONDER_REVIEWER && responseMetaInfo.ResponderRating == ResponseState.Approved)
                        {
                            responderComments.ResponseRating = CONST_RESPONDER_REVIEWED;
                        }

                        // ESigned is false unless the responder is an approver who rated Approved
                        // or ChangeRequested. In that case it copies ReAuthenticationRequired, so
                        // a reviewer's response is never marked e-signed even when
                        // re-authentication was required.
                        response.ESigned = false;
                        if (responseMetaInfo.ReviewResponseData.ResponderIsApprover && (responseMetaInfo.ResponderRating == ResponseState.Approved || responseMetaInfo.ResponderRating == ResponseState.ChangeRequested))
                        {
                            response.ESigned = responseMetaInfo.ReviewResponseData.ReAuthenticationRequired;
                        }

                        //Review Action
                        if (responseMetaInfo.ResponderRating != ResponseState.NotRated)
                        {
                            // This block runs only for rated responses. A NotRated response keeps
                            // ReviewAction null and leaves CommentDate and Comment unset.
                            ResponseCustomStateInfo customStateInfo = responseMetaInfo.ReviewResponseData.ResponseCustomStateInfos;
                            if (customStateInfo != null)
                            {
                                // The action user is read from ResponseCustomStateUserInfo without
                                // its own null check. Any exception thrown here leaves this method
                                // and is caught by GetReviewWorkItemsFromReviewMetaInfo for the
                                // whole item.
                                response.ReviewAction = new Web.Common.ReviewAction()
                                {
                                    Action = customStateInfo.ResponseCustomState,
                                    ActionBy = new UserInformation()
                                    {
                                        Id = customStateInfo.ResponseCustomStateUserInfo.Id,
                                        AccountName = customStateInfo.ResponseCustomStateUserInfo.AccountName,
                                        DisplayName = customStateInfo.ResponseCustomStateUserInfo.DisplayName,
                                        EmailAddress = customStateInfo.ResponseCustomStateUserInfo.EmailAddress,
                                    },
                                    ActionDate = GetISOTimeStamp(customStateInfo.ResponseCustomStateDatetime),
                                };
                            }

                            // Timestamps pass through GetISOTimeStamp, so a value that cannot be
                            // parsed becomes an empty string rather than an error.
                            responderComments.CommentDate = GetISOTimeStamp(responseMetaInfo.ReviewResponseData.ResponseTime);
                            responderComments.Comment = responseMetaInfo.Description;
                        }

                        // Comments is always a list, empty when the stored response has none, so
                        // consumers need not null-check it.
                        List<ResponderComment> responderCommentsList = new List<ResponderComment>();
                        if (responseMetaInfo.ReviewResponseData.Comments != null)
                        {
                            for (int j = 0; j < responseMetaInfo.ReviewResponseData.Comments.Count; j++)
                            {
                                ReviewResponseItem reviewResponseItem = responseMetaInfo.ReviewResponseData.Comments[j];
                                responderCommentsList.Add(new ResponderComment()
                                {
                                    CommentDate = GetISOTimeStamp(reviewResponseItem.ResponseTime),
                                    Comment = reviewResponseItem.ResponseContent
                                });
                            }
                        }
                        responderComments.Comments = responderCommentsList;
                        response.ResponderComments = responderComments;

                        //Response Discussion
                        List<Web.Common.Comments> lReviewComments = new List<Web.Common.Comments>();
                        // Each discussion entry becomes a Web.Common.Comments with its author and
                        // ISO timestamp. UserDetails is read directly, so a discussion without
                        // user details throws.
                        if (responseMetaInfo.Discussions != null)
                        {
                            for (int j = 0; j < responseMetaInfo.Discussions.Count; j++)
                            {
                                DiscussionModel discussionModel = responseMetaInfo.Discussions[j];
                                lReviewComments.Add(new Web.Common.Comments()
                                {
                                    Comment = discussionModel.Content,
                                    CommentedBy = new UserInformation()
                                    {
                                        Id = discussionModel.UserDetails.Id,
                                        AccountName = discussionModel.UserDetails.AccountName,
                                        DisplayName = discussionModel.UserDetails.DisplayName,
                                        EmailAddress = discussionModel.UserDetails.EmailAddress
                                    },
                                    CommentDate = GetISOTimeStamp(discussionModel.TimeStamp)
                                });
                            }
                        }

                        response.Comments = lReviewComments;

                        //Links
                        List<Relation> lReviewLinks = new List<Relation>();
                        // Links are copied in stored order. A link without LinkedWorkItemInfo gets
                        // Id 0 but keeps its LinkType.
                        if (responseMetaInfo.ReviewLinkMetaInfoCollection != null)
                        {
                            for (int j = 0; j < responseMetaInfo.ReviewLinkMetaInfoCollection.Count; j++)
                            {
                                ReviewLinkMetaInfo reviewLinkMetaInfo = responseMetaInfo.ReviewLinkMetaInfoCollection[j];
                                lReviewLinks.Add(new Relation()
                                {
                                    Id = reviewLinkMetaInfo.LinkedWorkItemInfo == null ? 0 : reviewLinkMetaInfo.LinkedWorkItemInfo.WorkItemId,
                                    Rel = reviewLinkMetaInfo.LinkType
                                });
                            }
                        }
                        response.Links = lReviewLinks;

                        lResponses.Add(response);
                    }
                }
            }
            DebugLogger.LogEnd("ReviewRepository", "GetReviewWorkItemResponses");
            return lResponses;
        }

        /// <summary>
        /// Parses with the invariant culture and formats with the round-trip "O" pattern. Null,
        /// empty or unparseable input returns string.Empty. With DateTimeStyles.None, input that
        /// carries a zone offset is converted to local time and printed with the local offset, and
        /// input without one is printed with no offset suffix.
        /// </summary>
        private string GetISOTimeStamp(string timeStamp)
        {
            DebugLogger.LogStart("ReviewRepository", "GetISOTimeStamp");
            string isoTimeStamp = string.Empty;
            DateTime dateTime;
            if (DateTime.TryParse(timeStamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                isoTimeStamp = dateTime.ToString("O");
            }
            DebugLogger.LogEnd("ReviewRepository", "GetISOTimeStamp");
            return isoTimeStamp;
        }

        #region Report related

        /// <summary>
        /// Starts GenerateReport on a thread-pool task and returns at once, without awaiting the
        /// task and without a result for the caller. The catch here only sees failures to schedule
        /// the task, because GenerateReport catches its own errors. The parameters object is
        /// changed by the background work, so it should not be reused while the task runs.
        /// </summary>
        public void GenerateReportInTask(IServerElement requestServerElement, CustomReportGenerationParamters reportGenerationParameters, string reportName, bool generateAndAttachedNewReport = false, float tzOffset = 0)
        {
            DebugLogger.LogStart("ReviewRepository", "GenerateReportInTask");
            try
            {
                Task.Run(() => GenerateReport(requestServerElement, reportGenerationParameters, reportName, generateAndAttachedNewReport, tzOffset));
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd("ReviewRepository", "GenerateReportInTask");
        }

        /// <summary>
        /// Loads the review's Mongo record by the request element's Id and builds an approval audit
        /// report when there are approvers and a review results report when there are stakeholders.
        /// When both exist, the second result replaces the first, so only the review results report
        /// is returned. When neither exists, or an exception is logged, the returned ReportResult
        /// is the one created at the start or the last one assigned.
        /// </summary>
        public ReportResult GenerateReport(IServerElement requestServerElement, CustomReportGenerationParamters reportGenerationParameters, string reportName, bool generateAndAttachedNewReport = false, float tzOffset = 0)
        {
            DebugLogger.LogStart("ReviewRepository", "GenerateReport");
            ReportResult reportResult = new ReportResult();
            try
            {
                // The report name is cleaned before the " - ... Report" suffix is added, so the
                // suffix itself is not altered.
                reportName = CommonUtility.RemoveSpecialCharactersFromFileName(reportName);
                ReviewMetaInfo reviewMetaInfo = GetReviewMetaInfoFromMongo(requestServerElement.Id, false);
                var approvers = reviewMetaInfo.Approvers;
                var stakeHolders = reviewMetaInfo.StakeHolders;

                if (approvers.Count > 0)
                {
                    // ReportName and TemplatePath are written into the shared parameters object
                    // before each GenerateCustomReport call, because that call reads them from
                    // there.
                    reportGenerationParameters.ReportName = reportName + " - Approval Audit Report";
                    reportGenerationParameters.TemplatePath = GetLastSelectedReportTemplate(reviewMetaInfo, requestServerElement, ReviewReportType.ApprovalAuditReport);
                    reportResult = GenerateCustomReport(reviewMetaInfo, requestServerElement, reportGenerationParameters, ReviewReportType.ApprovalAuditReport, generateAndAttachedNewReport, tzOffset);
                }
                if (stakeHolders.Count > 0)
                {
                    reportGenerationParameters.ReportName = reportName + " - Review Results Report";
                    reportGenerationParameters.TemplatePath = GetLastSelectedReportTemplate(reviewMetaInfo, requestServerElement, ReviewReportType.ReviewResultsReport);
                    reportResult = GenerateCustomReport(reviewMetaInfo, requestServerElement, reportGenerationParameters, ReviewReportType.ReviewResultsReport, generateAndAttachedNewReport, tzOffset);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd("ReviewRepository", "GenerateReport");
            return reportResult;
        }
        
        /// <summary>
        /// Same two-report flow for an already loaded review record. Successful reports are
        /// appended to the caller's reportsArray, and that same list is returned. The status starts
        /// as Continue and becomes AuditReportGenerationFailed when either report comes back with
        /// null FileBytes or an exception occurs. A failed first report does not stop the second.
        /// Example: two approvers, no stakeholders and a report with bytes gives one added entry
        /// and Continue.
        /// </summary>
        public Tuple<List<ReportResult>, WAStatusCode> GenerateReport(ReviewMetaInfo reviewMetaInfo, List<ReportResult> reportsArray, CustomReportGenerationParamters reportGenerationParameters, string reportName, IServerElement requestServerElement, bool generateAndAttachedNewReport = false, float tzOffset = 0)
        {
            DebugLogger.LogStart("ReviewRepository", "GenerateReport");
            WAStatusCode status = WAStatusCode.Continue;
            try
            {
                int reviewId = requestServerElement.Id;
                reportName = CommonUtility.RemoveSpecialCharactersFromFileName(reportName);
                var approvers = reviewMetaInfo.Approvers;
                var stakeHolders = reviewMetaInfo.StakeHolders;

                if (approvers.Count > 0)
                {
                    reportGenerationParameters.ReportName = reportName + " - Approval Audit Report";
                    DebugLogger.LogInfo(" **{Audit_Report_Log}** GeneratingApproval Audit Report for reviewId: " + reviewId.ToString() + " **{Audit_Report_Log}** ");
                    reportGenerationParameters.TemplatePath = GetLastSelectedReportTemplate(reviewMetaInfo, requestServerElement, ReviewReportType.ApprovalAuditReport);
                    ReportResult report = GenerateCustomReport(reviewMetaInfo, requestServerElement, reportGenerationParameters, ReviewReportType.ApprovalAuditReport, generateAndAttachedNewReport, tzOffset);
                    // Null FileBytes is the only failure signal checked here, and such a report is
                    // not added to the list.
                    if (report.FileBytes == null)
                    {
                        status = WAStatusCode.AuditReportGenerationFailed;
                        DebugLogger.LogError(" **{Audit_Report_Log}** Generation Failed of Approval Audit Report for reviewId: " + reviewId.ToString() + " **{Audit_Report_Log}** ");
                    }
                    else
                    {
                        reportsArray.Add(report);
                    }
                }
                if (stakeHolders.Count > 0)
                {
                    reportGenerationParameters.ReportName = reportName + " - Review Results Report";
                    DebugLogger.LogInfo(" **{Audit_Report_Log}** GeneratingReview Results Report for reviewId: " + reviewId.ToString() + " **{Audit_Report_Log}** ");
                    reportGenerationParameters.TemplatePath = GetLastSelectedReportTemplate(reviewMetaInfo, requestServerElement, ReviewReportType.ReviewResultsReport);
                    ReportResult report = GenerateCustomReport(reviewMetaInfo, requestServerElement, reportGenerationParameters, ReviewReportType.ReviewResultsReport, generateAndAttachedNewReport, tzOffset);
                    if (report.FileBytes == null)
                    {
                        status = WAStatusCode.AuditReportGenerationFailed;
                        DebugLogger.LogError(" **{Audit_Report_Log}** Generation Failed of Review Results Report for reviewId: " + reviewId.ToString() + " **{Audit_Report_Log}** ");
                    }
                    else
                    {
                        reportsArray.Add(report);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogInfo(" **{Audit_Report_Log}** Exception occurred during audit report generation. **{Audit_Report_Log}** ");
                DebugLogger.LogError(ex.Message);
                // An exception raised after the first report was appended leaves that report in
                // the returned list alongside the failed status.
                status = WAStatusCode.AuditReportGenerationFailed;
            }
            DebugLogger.LogEnd("ReviewRepository", "GenerateReport");
            return new Tuple<List<ReportResult>, WAStatusCode>(reportsArray, status);
  
        }

        /// <summary>
        /// Get report from workitem attachment for closed review.
        /// </summary>
        /// <param name="reportGenerationParameters"></param>
        /// <param name="reportType"></param>
        /// <param name="legacyFileName"></param>
        /// <param name="tzoffset"></param>
        /// <returns></returns>
        public ReportResult GetReportFromWorkitemAttachmentForClosedReview(CustomReportGenerationParamters reportGenerationParameters, ReviewReportType reportType, string legacyFileName, float tzoffset = 0)
        {
            // Only the first id in AllWorkItemIDs is used as the review request id. An empty list
            // throws inside the try, so the method logs the error and returns null.
            DebugLogger.LogStart("ReviewRepository", "GetReportFromWorkitemAttachmentForClosedReview");
            ReportResult reportResult = null;
            try
            {
                var reviewRequestID = reportGenerationParameters.AllWorkItemIDs[0];
                var wis = mPersistenceServer.ServerElements.Get(new[] { reviewRequestID }, true, true, true, null, true, true);
                if (wis != null)
                {
                    var requestWorkItem = wis.FirstOrDefault() as IServerElement;
                    if (requestWorkItem != null)
                    {
                        // The audit report data is built here only to read ReviewState. A review
                        // that is not Closed gives null, and so does a request element or Mongo
                        // record that cannot be found.
                        var reportData = GetDataForReviewAuditReport(requestWorkItem, ReviewReportType.ReviewAuditReport, tzoffset);
                        if (reportData.ReviewState == ReviewStates.Closed)
                        {
                            var reviewMetaInfo = GetReviewMetaInfoFromMongo(reviewRequestID, false);
                            if (reviewMetaInfo != null)
                            {
                                reportResult = GetReportFromWorkitemAttachment(reviewMetaInfo, requestWorkItem, reportType, legacyFileName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewRepository", "GetReportFromWorkitemAttachmentForClosedReview");
            return reportResult;
        }
        #endregion

        /// <summary>
        /// Returns the list it receives unchanged.
        /// </summary>
        public List<Guid> FilterFileIds(List<Guid> fileIds)
        {
            return fileIds;
        }

        #region Review Migration To Mongo

        /// <summary>
        /// The status starts as Review_Migration_KO and stays so when the work item lookup failed
        /// and returned null. A successful lookup with no items gives
        /// Review_Migration_No_Review_Found_InProject_KO, and otherwise the result of
        /// MigrateReviewsInChunks is returned. The method has no await, so it runs to completion on
        /// the calling thread.
        /// </summary>
        public async Task<WAStatusCode> MigrateAllLegacyReviewsOfProject(ProjectInfo projectInfo)
        {
            DebugLogger.LogStart("ReviewRepository", "MigrateAllLegacyReviewsOfProject");
            WAStatusCode status = WAStatusCode.Review_Migration_KO;

            // A null id list here means no exclusion, so GetAllRequestWorkItemsOfProject then
            // returns every request work item it finds.
            List<int> existingReviewIdsInMongo = GetAllReviewIdsExistsInMongo();
            var requestWorkItems = GetAllRequestWorkItemsOfProject(existingReviewIdsInMongo);
            int totalFeedbackRequestWorkItemsFound = requestWorkItems == null ? 0 : requestWorkItems.Length;

            DebugLogger.LogInfo(" **{Review_Migration_Log}** " + totalFeedbackRequestWorkItemsFound.ToString() + " FeedBack Request WorkItems found in project: " + projectInfo.ProjectName + " for migration to Mongo. Project Guid: " + projectInfo.ProjectGuid + " **{Review_Migration_Log}** ");
            if (requestWorkItems != null)
            {
                if (requestWorkItems.Length >0) {
                    
                    status = MigrateReviewsInChunks(requestWorkItems.ToList());
                }
                else
                {
                    DebugLogger.LogInfo(" **{Review_Migration_Log}** No Reviews found to migrate to mongo in Project. **{Review_Migration_Log}** ");
                    status = WAStatusCode.Review_Migration_No_Review_Found_InProject_KO;
                }
            }
            DebugLogger.LogEnd("ReviewRepository", "MigrateAllLegacyReviewsOfProject");
            return status;
        }

        /// <summary>
        /// Get Ids of all reviews that exist in Mongo.
        /// </summary>
        /// <returns>List of review ids</returns>
        public List<int> GetAllReviewIdsExistsInMongo()
        {
            DebugLogger.LogStart("ReviewRepository", "GetAllReviewIdsExistsInMongo");
            List<int> reviewIds;
            try
            {
                var reviewsList = GetAllReviewsOfProject();
                reviewIds = reviewsList?.Select(r => r.ReviewId).ToList();
            }
            catch (Exception ex)
            {
                reviewIds = null;
                DebugLogger.LogError(ex);
            }
            if (reviewIds == null || reviewIds.Count == 0)
            {
                DebugLogger.LogInfo(" **{Review_Migration_Log}**  No Review exists in Mongo.  **{Review_Migration_Log}** ");
            }
            else
            {
                DebugLogger.LogInfo(" **{Review_Migration_Log}**  Total reviews found in Mongo are: " + reviewIds.Count.ToString() + " **{Review_Migration_Log}** ");
            }
            DebugLogger.LogEnd("ReviewRepository", "GetAllReviewIdsExistsInMongo");

            return reviewIds;
        }

        #endregion

        #region GetAllRequestWorkItemsOfProject Migration
        /// <summary>
        /// Queries the project's feedback request work items, leaving out filterIds both in the
        /// query text and again in memory after the query. Returns null when the query throws.
        /// </summary>
        public IServerElementBase[] GetAllRequestWorkItemsOfProject(List<int> filterIds)
        {
            DebugLogger.LogStart("ReviewRepository", "GetAllRequestWorkItemsOfProject");
            IServerElementBase[] requestWorkItems;
            try
            {
                string projectName = mPersistenceServer.GetConnectedProjectName("");
                string appLaunchIns = GetReviewUserSettings(CONST_MR_DATA, SettingsType.ConfigField);
                string appLaunchInsField = string.Empty;
                // The field name comes from the review user setting when it is set, and otherwise
                // from the default feedback launch instructions field.
                if (!string.IsNullOrEmpty(appLaunchIns))
                {
                    appLaunchInsField = appLaunchIns;
                }
                else
                {
                    appLaunchInsField = "Microsoft.VSTS.Feedback.ApplicationLaunchInstructions";
                }
                string filterIdsString = string.Empty;
                if (filterIds != null)
                {
                    filterIdsString = string.Join(",", filterIds);
                }
                // An empty id list becomes "0", so the query always receives a non-empty list. For
                // example, null or no ids gives "0", and ids 12 and 40 give "12,40".
                filterIdsString = filterIdsString == string.Empty ? "0" : filterIdsString;
                // Single quotes in the project name are doubled so the name stays inside its
                // quoted literal. The arguments fill the format placeholders in this order: field,
                // area path operator, project name, ids.
                string query = string.Format(CONST_ALL_FEEDBACKREQUESTS_QUERY, appLaunchInsField, CONST_AREA_PATH_OPERATOR_UNDER, projectName?.Replace("'", "''"), filterIdsString);
                requestWorkItems = mPersistenceServer.ServerElements.GetByQuery(query, false, true, 0, true, true);

                if (filterIds != null)
                {
                    // The ids are also removed in memory, so they are excluded even if the query
                    // did not filter them out. A null query result stays null.
                    requestWorkItems = requestWorkItems != null ? requestWorkItems.Where(r => !filterIds.Contains(r.Id)).ToArray() : null;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                requestWorkItems = null;
            }
            DebugLogger.LogEnd("ReviewRepository", "GetAllRequestWorkItemsOfProject");

            return requestWorkItems;
        }
        #endregion

        #region Get All Reviews of an Project
        /// <summary>
        /// Get All Reviews of a project.
        /// </summary>
        /// <returns>List of ReviewMetaInfo</returns>
        private List<ReviewMetaInfo> GetAllReviewsOfProject()
        {
            // Only ReviewId is requested from Mongo, so callers should rely only on that property
            // of the returned records.
            DebugLogger.LogStart("ReviewRepository", "GetAllReviewsOfProject");

            List<string> mongoFieldsToReturn = new List<string> { "ReviewId" };
            List<ISearchPart> searchParts = new List<ISearchPart>
            {
                new SearchParam() { Name = "ProjectId", Value = mProjectId, Operator = OperatorInParam.eq, TypeofValue = typeof(string) }
            };
            List<ReviewMetaInfo> reviewsInfo = MongoSearchHelper.FindMetaFiles<ReviewMetaInfo>(ReviewMetaInfo.ReviewCollectionName, searchParts, mongoFieldsToReturn);

            DebugLogger.LogEnd("ReviewRepository", "GetAllReviewsOfProject");
            return reviewsInfo;
        }
        #endregion
    }
}
