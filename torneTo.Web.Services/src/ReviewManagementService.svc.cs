/*
 * Exposes review requests over the web: each public operation passes a lambda to Run, which logs
 * the call, resolves the persistence server for the request's token, builds a fresh
 * ReviewRepository, runs the lambda against it and maps any failure onto a web fault. TagOf turns
 * a repository OperationResult into its tagged value or a CustomWebServiceException, and
 * GetRequestElement looks up a review's work item for the report helpers. Operations declared as
 * Task<T> do all their work synchronously and return an already completed task, which
 * MonoServiceHostFactory's TaskInvoker then unwraps. Repository tasks are waited on with .Result
 * inside the lambdas, so their failures reach Run as AggregateException.
 */
namespace torneTo.Web.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.ServiceModel.Web;
    using System.Threading.Tasks;
    using System.Web;
    using torneTo.BAL;
    using torneTo.Web.Common;
    using torneTo.Web.Common.Entities;
    using torneTo.Web.Common.Entities.ReviewManagement;
    using torneTo.Web.Common.Entities.RevisionLink;
    using torneTo.Web.Persistence;

    /// <summary>
    /// Provides ReviewManagementService: every operation hands its job to the ReviewRepository of the
    /// caller's connection (the persistence server BALCommon finds for the request's token).
    /// </summary>
    [ErrorBehavior(EnforceFaultContract = false, ErrorHandlerType = typeof(ErrorHandler))]
    public class ReviewManagementService : IReviewManagementService
    {
        /// <summary>
        /// The service name passed to DebugLogger with each operation's name; the operation names
        /// are literal strings in each method, not ServiceConstants.Methods entries.
        /// </summary>
        private const string CONST_SERVICE_NAME = "ReviewManagementService";

        /// <summary>
        /// The request's "tokenkey" header, or null outside a request.
        /// </summary>
        private static string TokenKey
        {
            // The header collection's indexer gives null when the header is absent, so a request
            // without tokenkey yields null just as a call outside a request does.
            get { return HttpContext.Current == null ? null : HttpContext.Current.Request.Headers["tokenkey"]; }
        }

        /// <summary>
        /// Runs one job against the repository of the caller's connection. A missing or unknown token is
        /// answered with its status (BALCommon.GetSessionPersistenceServer). Faults pass through as they
        /// are; any other error becomes a CustomWebServiceException (HTTP 500).
        /// </summary>
        private static T Run<T>(string methodName, Func<ReviewRepository, T> job, string tokenKey = null)
        {
            // The start is logged before the token is resolved, but the end only after a
            // successful job, so a failed call leaves a start entry with no matching end.
            DebugLogger.LogStart(CONST_SERVICE_NAME, methodName);
            T result = default(T);
            try
            {
                // An explicit token (the External operations pass one) takes precedence over the
                // header; with neither, null is handed to BALCommon.
                tokenKey = tokenKey ?? TokenKey;
                IPersistenceServer persistenceServer = BALCommon.GetSessionPersistenceServer(tokenKey);
                // A new repository is built for each call, so nothing held by one repository
                // carries over to the next request.
                result = job(new ReviewRepository(persistenceServer, tokenKey));
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                // Faults already shaped for the client are rethrown untouched and are not logged,
                // so they keep their own status.
                throw;
            }
            catch (CustomWebServiceException)
            {
                throw;
            }
            catch (Exception error)
            {
                // A repository task waited on with .Result throws AggregateException, so one level
                // is unwrapped to log and classify the real error; for example, a
                // WebFaultException<ExceptionDetails> raised inside such a task reaches the client
                // with its own status instead of a 500. An AggregateException nested inside
                // another stays wrapped.
                Exception baseError = error is AggregateException && error.InnerException != null ? error.InnerException : error;
                DebugLogger.LogError(baseError);
                if (baseError is WebFaultException<ExceptionDetails> || baseError is CustomWebServiceException)
                {
                    // The inner exception object itself is thrown, so the fault's status and
                    // detail reach the error handler; its stack trace restarts here.
                    throw baseError;
                }

                // Every other error, including an invalid cast in TagOf or a null dereference
                // inside a job, becomes a 500 carrying only the base error's message.
                throw new CustomWebServiceException(WAStatusCode.Failur_AnErrorInProcess, baseError.Message);
            }

            // Reached only when the job returned, since every catch branch above throws.
            DebugLogger.LogEnd(CONST_SERVICE_NAME, methodName);
            return result;
        }

        /// <summary>
        /// The tag of a successful repository result; a failed one is sent back as a fault carrying the
        /// WAStatusCode the repository put in its tag.
        /// </summary>
        private static T TagOf<T>(OperationResult operationResult)
        {
            // On success the tag is cast to T: a null tag gives null for a reference T and fails
            // for a value type T, and a tag of another type throws InvalidCastException, which Run
            // turns into a 500.
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                return (T)operationResult.Tag;
            }

            // A failed result supplies its status through Tag only when Tag holds a WAStatusCode;
            // otherwise Failur_AnErrorInProcess is used.
            WAStatusCode statusCode = operationResult.Tag is WAStatusCode ? (WAStatusCode)operationResult.Tag : WAStatusCode.Failur_AnErrorInProcess;
            // The message falls back from the result's Message, to its exception's message, to the
            // status code's name; for example, a failed result with neither yields the code's own
            // text.
            throw new CustomWebServiceException(statusCode, operationResult.Message ?? (operationResult.ExceptionObject == null ? statusCode.ToString() : operationResult.ExceptionObject.Message));
        }

        /// <summary>
        /// The request work item of a review.
        /// </summary>
        private static IServerElement GetRequestElement(int reviewId)
        {
            // Always uses the header token, not a token given to Run, and resolves the server
            // separately from Run's repository.
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, TokenKey);
            // The first element returned for the id, or null when none comes back or it is not an
            // IServerElement; GenerateClosedReviewReports then fails on the null title, which Run
            // answers with a 500.
            return persistenceServer.ServerElements.Get(new[] { reviewId }).FirstOrDefault() as IServerElement;
        }

        public Task<ReviewRequestResult> RequestReview(ReviewRequest reviewRequest)
        {
            // Blocks on the repository task and keeps only the first item of its tuple, an
            // OperationResult that TagOf unpacks; the returned task is already complete.
            return Task.FromResult(Run("RequestReview", repository => TagOf<ReviewRequestResult>(repository.RequestReview(reviewRequest, BALCommon.SMTPServerSettings).Result.Item1)));
        }

        public Task<UpdateReviewRequest> UpdateRequestReview(UpdateReviewRequest updateReviewRequest, int reviewId)
        {
            // UpdateReviewMetaInfo returns an OperationResult directly, so no wait is needed;
            // TagOf fails the call if the result did not succeed.
            return Task.FromResult(Run("UpdateRequestReview", repository => TagOf<UpdateReviewRequest>(repository.UpdateReviewMetaInfo(updateReviewRequest, reviewId, BALCommon.SMTPServerSettings, TokenKey))));
        }

        public List<ReviewRequestInfo> GetMyRequests(bool closeIfExpired, string areaPathOperator, string areaPath)
        {
            return Run("GetMyRequests", repository => repository.GetMeReviewRequests(closeIfExpired, areaPathOperator, areaPath));
        }

        public ReviewRequestInfo GetReviewRequestInfo(int reviewId)
        {
            return Run("GetReviewRequestInfo", repository => repository.GetReviewRequestInfo(reviewId));
        }

        public ReviewMacroResult GetAllReviewMacroInfo()
        {
            // Reads the collectionId header directly, so it needs HttpContext.Current set for the
            // call; without it, the null dereference becomes a 500.
            return Run("GetAllReviewMacroInfo", repository => repository.GetAllReviewMacros(HttpContext.Current.Request.Headers["collectionId"]));
        }

        public List<ReviewRequestInfo> GetAssignedToMeReviews(string areaPathOperator, string areaPath)
        {
            return Run("GetAssignedToMeReviews", repository => repository.GetAssignedToMeReviews(areaPathOperator, areaPath).Result);
        }

        /// <summary>
        /// The review's details, with the bound SmartDocs and version package views loaded on demand.
        /// </summary>
        public Task<ReviewDetails> GetReviewDetails(int requestId, string currentUser, bool loadSmartDocsDataInView, bool loadVPMDataInView, float tzoffset = 0)
        {
            return Task.FromResult(Run("GetReviewDetails", repository =>
            {
                IServerElement requestElement;
                ReviewMetaInfo reviewMetaInfo;
                // The SmartDocs flag is passed on here too, and the element and meta info this
                // call produces are reused by both view loaders below.
                ReviewDetails reviewDetails = repository.GetReviewDetails(requestId, currentUser, TokenKey, loadSmartDocsDataInView, out requestElement, out reviewMetaInfo);
                if (loadSmartDocsDataInView)
                {
                    // When both flags are set, the SmartDocs view is applied first and the VPM
                    // view is then applied to its result.
                    reviewDetails = repository.LoadSmartDocsView(reviewDetails, requestElement, reviewMetaInfo, repository.GetBindedSmartDocsMetaFile(requestId), tzoffset);
                }

                if (loadVPMDataInView)
                {
                    RevVersionPackage vpmContent = repository.GetBindedVersionPackageContent(requestId);
                    // The package id must be text in a Guid format; otherwise new Guid throws
                    // FormatException and the call answers 500.
                    RevVersionPackageFile vpmStructure = repository.GetBindedVersionPackageContentAssociatedStructure(new List<Guid> { new Guid(vpmContent.Id) });
                    reviewDetails = repository.LoadVPMView(reviewDetails, requestElement, reviewMetaInfo, vpmContent, vpmStructure, tzoffset);
                }

                return reviewDetails;
            }));
        }

        public Task<List<ReviewResponseItem>> GetResponses(int requestId, int workItemId, bool isWorkItemFieldsResponseMetaInfo)
        {
            return Task.FromResult(Run("GetResponses", repository => repository.GetResponsesFromMongo(requestId, workItemId, isWorkItemFieldsResponseMetaInfo).Result));
        }

        public Task<List<ReviewResponseItem>> GetAllReviewResponsesAgainstWorkItem(int workItemId)
        {
            return Task.FromResult(Run("GetAllReviewResponsesAgainstWorkItem", repository => repository.GetAllReviewResponsesAgainstWorkitem(workItemId).Result));
        }

        /// <summary>
        /// The responses to each work item of the review, item by item as the review lists them.
        /// </summary>
        public List<ReviewResponseItem> GetAllReviewResponses(int reviewId)
        {
            return Run("GetAllReviewResponses", repository =>
            {
                ReviewMetaInfo reviewMetaInfo = repository.GetReviewMetaInfoFromMongo(reviewId);
                // A review with no meta info or no item list cannot be walked, so it is reported
                // as MetaInfoNotFound rather than as an empty list.
                if (reviewMetaInfo == null || reviewMetaInfo.Items == null)
                {
                    // Run rethrows this fault unchanged, so the client sees HTTP 500 with the
                    // ExceptionDetails body rather than the generic error.
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)WorkflowState.MetaInfoNotFound, Details = "Feedback Request with id: " + reviewId + " did not have valid meta info" }, HttpStatusCode.InternalServerError);
                }

                // Responses are concatenated in the order of the meta info's items; an item with
                // no responses adds nothing.
                return reviewMetaInfo.Items.SelectMany(item => repository.GetReviewResponseItemsOfReviewingItem(reviewId, item.ItemId, false)).ToList();
            });
        }

        public ReviewResponseItemFilteredCollection GetAllFilteredReviewResponses(ResponseMetaInfoFilterParam responseParam)
        {
            return Run("GetAllFilteredReviewResponses", repository => repository.GetAllFilteredReviewResponses(responseParam));
        }

        public Task<ReviewResponseResult> SendResponse(int requestId, int workItemId, string workItemIds, string authenticationType, ReviewResponseItem responseItem)
        {
            // The header token is passed to the repository explicitly, and its task is waited on
            // before the completed task is returned.
            return Task.FromResult(Run("SendResponse", repository => repository.SendResponse(requestId, workItemId, workItemIds, authenticationType, responseItem, TokenKey, BALCommon.SMTPServerSettings).Result));
        }

        public Task<ReviewResponseResult> SendAllResponse(int requestId, bool saveHistoryInJob, string authenticationType, ReviewResponseItem responseItem)
        {
            return Task.FromResult(Run("SendAllResponse", repository => repository.SendAllResponses(requestId, saveHistoryInJob, responseItem, TokenKey, BALCommon.SMTPServerSettings, authenticationType).Result));
        }

        public ReviewersInfoDetails GetReviwersInfo(int requestId)
        {
            return Run("GetReviwersInfo", repository => repository.GetReviwersInfo(requestId));
        }

        public Task<WAStatusCode> UpdateResponseCustomState(ReviewResponseAction reviewResponseAction)
        {
            return Task.FromResult(Run("UpdateResponseCustomState", repository => repository.UpdateResponseCustomState(reviewResponseAction, BALCommon.SMTPServerSettings).Result));
        }

        public string GetResponseCustomStateCollection(string key)
        {
            return Run("GetResponseCustomStateCollection", repository => repository.GetReviewUserSettings(key, SettingsType.ConfigField));
        }

        public List<ConfigField> GetResponseCustomStateCollectionObject(string key)
        {
            return Run("GetResponseCustomStateCollectionObject", repository => repository.GetResponseCustomStateCollection(key));
        }

        public List<string> GetResponseCustomStatesOfReview(int reviewId)
        {
            return Run("GetResponseCustomStatesOfReview", repository => repository.GetResponseCustomStatesOfReview(reviewId));
        }

        public List<ReviewRequestInfo> GetAssignedToMeOldReviews()
        {
            return Run("GetAssignedToMeOldReviews", repository => repository.GetAssignedToMeOldReviews());
        }

        public List<ReviewRequestInfo> GetMeOldReviewRequests()
        {
            return Run("GetMeOldReviewRequests", repository => repository.GetMeOldReviewRequests());
        }

        public List<ReviewRequestUpdatedInfo> UpdateOldReviews(List<int> ids)
        {
            return Run("UpdateOldReviews", repository => repository.UpdateOldReviews(ids));
        }

        public WAStatusCode SendEmailReminder(int reqWorkItemId, ReviewRequest emailParam)
        {
            return Run("SendEmailReminder", repository =>
            {
                OperationResult result = repository.ResendEmail(reqWorkItemId, emailParam, BALCommon.SMTPServerSettings);
                // Unlike TagOf, this never throws for a failed result: it answers the tag's
                // WAStatusCode, or Failur_AnErrorInProcess when the tag holds none.
                return result.OperationStatus == OperationStatusTypes.Success ? WAStatusCode.Success : result.Tag is WAStatusCode ? (WAStatusCode)result.Tag : WAStatusCode.Failur_AnErrorInProcess;
            });
        }

        public WorkItemInfoCollection GetReviewItems(int reqWorkItemId)
        {
            return Run("GetReviewItems", repository => repository.GetRequestReviweItems(reqWorkItemId));
        }

        /// <summary>
        /// Marks the approvers and reviewers who have responded to the review.
        /// </summary>
        public ReviewRespondedUser GetReviewRespondedUsers(ReviewRespondedUser respondedUsers, string reviewId)
        {
            return Run("GetReviewRespondedUsers", repository =>
            {
                // The repository is new for this call, so the reset and the two lookups after it
                // act only on this request's repository; approvers are looked up before reviewers,
                // then respondedUsers is passed to the final call.
                repository.ResetUserIdsListOfReviewUsers();
                // Convert.ToInt32 gives 0 for a null id and throws FormatException for non-numeric
                // text, which Run answers as 500.
                repository.GetUsersResponseInfoFromMongo(Convert.ToInt32(reviewId), respondedUsers.Approvers);
                repository.GetUsersResponseInfoFromMongo(Convert.ToInt32(reviewId), respondedUsers.Reviewers);
                return repository.GetUsersResponseInfoFromMetaInfo(respondedUsers);
            });
        }

        public ChangeReviewStateInfo UpdateReviewState(ReviewResponseAction reviewResponseAction, bool autoClose, bool reportGenerateInTask, float tzOffset = 0)
        {
            return Run("UpdateReviewState", repository =>
            {
                ChangeReviewStateInfo stateInfo = repository.ChangeReviewState(reviewResponseAction, BALCommon.SMTPServerSettings, autoClose);
                // Reports are made only after a successful state change that closes the review or
                // finds it expired; in every other case the state info is returned as the
                // repository gave it.
                if (stateInfo.StatusCode == WAStatusCode.Success && (reviewResponseAction.ReviewStates == ReviewStates.Closed || stateInfo.ReviewExpired))
                {
                    stateInfo.AuditReportsAttachedStatus = GenerateClosedReviewReports(repository, reviewResponseAction.ReviewId, reportGenerateInTask, tzOffset);
                }

                return stateInfo;
            });
        }

        public WAStatusCode SendEmailOnResponserAction(ReviewResponseAction reviewResponseAction)
        {
            return Run("SendEmailOnResponserAction", repository => repository.SendEmailOnResponserAction(reviewResponseAction, BALCommon.SMTPServerSettings));
        }

        public WAStatusCode UpdateReviewDueDate(int requestId, ReviewRequest reviewRequest)
        {
            return Run("UpdateReviewDueDate", repository => repository.ChangeReviewDueDateAndState(requestId, reviewRequest, BALCommon.SMTPServerSettings));
        }

        public ChangeReviewStateInfo CloseReview(UpdateReviewParameters updateReviewParameters, float tzOffset = 0)
        {
            return Run("CloseReview", repository =>
            {
                ChangeReviewStateInfo stateInfo = repository.CloseReviewIfExpired(updateReviewParameters.RequestId, updateReviewParameters.DueDate);
                // Here reports depend on the OK code rather than the Success code checked in
                // UpdateReviewState, and they are never made in a task.
                if (stateInfo.StatusCode == WAStatusCode.OK)
                {
                    stateInfo.AuditReportsAttachedStatus = GenerateClosedReviewReports(repository, updateReviewParameters.RequestId, false, tzOffset);
                }

                return stateInfo;
            });
        }

        /// <summary>
        /// The audit reports of a review just closed, made from the last chosen or the default templates and attached to
        /// the review (ReviewRepository.GenerateReport), as the review reports zip makes them. Made in a task, it answers
        /// null; else the review's report attachment status.
        /// </summary>
        private static string GenerateClosedReviewReports(ReviewRepository repository, int reviewId, bool inTask, float tzOffset)
        {
            IServerElement review = GetRequestElement(reviewId);
            // The report name joins title and id; for example, a review titled Spec with id 42
            // gives "Spec - 42".
            string reportName = review.Title + " - " + reviewId;
            // The running application's base directory is given as the baseline service path, and
            // the review's own id is the only work item.
            var parameters = new CustomReportGenerationParamters
            {
                FileName = review.Title,
                ReportName = reportName,
                AllWorkItemIDs = new List<int> { reviewId },
                BaselineServiceServerPath = AppDomain.CurrentDomain.BaseDirectory
            };
            if (inTask)
            {
                // The report is left to a task and no status is known yet, so null becomes the
                // AuditReportsAttachedStatus.
                repository.GenerateReportInTask(review, parameters, reportName, true, tzOffset);
                return null;
            }

            return repository.GenerateReport(review, parameters, reportName, true, tzOffset).ReportsAttachmentStatus;
        }

        public string UpdateReviewingItemsStates(string data)
        {
            return Run("UpdateReviewingItemsStates", repository => repository.UpdateReviewingItemsStatesAndHistory(data, BALCommon.SMTPServerSettings, TokenKey));
        }

        public WAStatusCode CancelReview(int requestId, bool isEmailSend)
        {
            return Run("CancelReview", repository => repository.CancelReviewRequest(requestId, isEmailSend, BALCommon.SMTPServerSettings));
        }

        public ExportFileResult GetLinksHierarchy(SmartReportParamCollection workItemInfos, float tzOffset = 0)
        {
            return Run("GetLinksHierarchy", repository => repository.GenerateSmartReport(workItemInfos, false, tzOffset));
        }

        public string GenerateAuditReport(SmartReportParamCollection workItemInfos)
        {
            return Run("GenerateAuditReport", repository => repository.GenerateAuditReportDatasource(workItemInfos));
        }

        /// <summary>
        /// The report of the review whose id is the first of the parameters' work item ids.
        /// </summary>
        public Task<ReportResult> GenerateCustomAuditReport(CustomReportGenerationParamters workItemInfos, ReviewReportType reportType, float tzoffset = 0)
        {
            return Task.FromResult(Run("GenerateCustomAuditReport", repository =>
            {
                // An empty AllWorkItemIDs throws ArgumentOutOfRangeException here, which Run
                // answers as 500.
                int reviewId = workItemInfos.AllWorkItemIDs[0];
                return repository.GenerateCustomReport(repository.GetReviewMetaInfoFromMongo(reviewId), GetRequestElement(reviewId), workItemInfos, reportType, false, tzoffset);
            }));
        }

        public UsersDefaultRoleCollection GetReviewUsersDefaultRoles()
        {
            return Run("GetReviewUsersDefaultRoles", repository => repository.GetReviewUsersRoleCollectionFromFile());
        }

        public void UpdateExpiredReviews(List<int> reviewIds, float tzOffset = 0)
        {
            Run("UpdateExpiredReviews", repository =>
            {
                // Run needs a result type, so true is returned and discarded; the operation itself
                // answers nothing.
                repository.SaveExpiredReviews(reviewIds, tzOffset);
                return true;
            });
        }

        public WAStatusCode AddLegacyReviewToMongo(int reviewId)
        {
            return Run("AddLegacyReviewToMongo", repository => repository.AddLegacyReviewToMongo(GetRequestElement(reviewId)));
        }

        public Task<bool> RequestMacroReview(ReviewMacroRequest reviewMacroRequest)
        {
            return Task.FromResult(Run("RequestMacroReview", repository => repository.RequestMacroReview(reviewMacroRequest)));
        }

        /// <summary>
        /// The reviews of the given work items (and revision ranges), for ExternalService; the tag is
        /// the list of review ids.
        /// </summary>
        public OperationResult ExternalGetReviewIds(List<WorkItemParam> workItemParams, bool searchAcrossProject, string tokenKey)
        {
            // The caller's token is passed to Run, so the repository is built for it rather than
            // for the tokenkey header.
            return Run("ExternalGetReviewIds", repository => repository.GetReviewIdsInBatch(workItemParams, searchAcrossProject), tokenKey);
        }

        /// <summary>
        /// The details of one review, for ExternalService.
        /// </summary>
        public OperationResult ExternalGetReviewDetails(int reviewId, bool searchAcrossProject, string tokenKey)
        {
            return Run("ExternalGetReviewDetails", repository => repository.GetReviewDetails(reviewId, searchAcrossProject), tokenKey);
        }

        /// <summary>
        /// The details of several reviews of a project, for ExternalService.
        /// </summary>
        public OperationResult ExternalGetReviewDetailsInBatch(int[] reviewIds, bool searchAcrossProject, string projectId)
        {
            // No token is passed here, so unlike the two operations above, this one runs for the
            // request's tokenkey header.
            return Run("ExternalGetReviewDetailsInBatch", repository => repository.GetReviewsDetailsInBatch(reviewIds, searchAcrossProject, projectId));
        }
    }
}
