/*
 * Declares the WCF contract for review work over HTTP: creating and updating review requests,
 * listing and reading reviews, recording and filtering responses, changing review and response
 * states, and producing reports. Each route comes from its WebInvoke UriTemplate and verb, not
 * from the OperationContract Name. Template variables bind to parameters of the same name from the
 * path or query string. A parameter left out of the template is read from the request body.
 * Task-returning operations complete asynchronously; the others return directly.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using torneTo.BAL;
using torneTo.Web.Common;
using System.ServiceModel.Web;
using System.ServiceModel;
using System.Web.Http;

namespace torneTo.Web.Services
{
	/// <summary>
	/// Contains all http verbs for review operation
	/// </summary>
	[ServiceContract]
	public interface IReviewManagementService
	{
		/// <summary>
		/// Creates a review from a ReviewRequest carried whole in the POST body, since the template
		/// names no variables; the route sits at the service root rather than under /reviews.
		/// </summary>
		[OperationContract(Name = "RequestReview")]
		[WebInvoke(UriTemplate = "/reviewrequest", Method = "POST")]
		Task<ReviewRequestResult> RequestReview(ReviewRequest reviewRequest);

		/// <summary>
		/// reviewId comes from the query string and the edited request from the body, and the
		/// result comes back as the same UpdateReviewRequest type that was sent.
		/// </summary>
		[OperationContract(Name = "UpdateRequestReview")]
		[WebInvoke(UriTemplate = "/updatereviewrequest?reviewId={reviewId}", Method = "POST")]
		Task<UpdateReviewRequest> UpdateRequestReview(UpdateReviewRequest updateReviewRequest, int reviewId);

		/// <summary>
		/// Lists the caller's requests; areaPathOperator and areaPath travel as a pair of query
		/// values, and closeIfExpired is a boolean query value passed alongside them.
		/// </summary>
		[OperationContract(Name = "GetMyRequests")]
		[WebInvoke(UriTemplate = "/reviews/myrequests?closeIfExpired={closeIfExpired}&areaPathOperator={areaPathOperator}&areaPath={areaPath}", Method = "GET")]
		List<ReviewRequestInfo> GetMyRequests(bool closeIfExpired, string areaPathOperator, string areaPath);

		/// <summary>
		/// The operation Name differs from the method name; HTTP clients reach it through the
		/// UriTemplate path, so changing the Name leaves the route where it is.
		/// </summary>
		[OperationContract(Name = "GetRequestInfo")]
		[WebInvoke(UriTemplate = "/reviews/getrequestinfo?reviewId={reviewId}", Method = "GET")]
		ReviewRequestInfo GetReviewRequestInfo(int reviewId);

		/// <summary>
		/// Takes no input and returns the macro information wrapped in one ReviewMacroResult.
		/// </summary>
		[OperationContract(Name = "GetAllReviewMacroInfo")]
		[WebInvoke(UriTemplate = "/reviews/getallreviewmacroinfo", Method = "GET")]
		ReviewMacroResult GetAllReviewMacroInfo();

		/// <summary>
		/// Uses the same areaPathOperator and areaPath query pair as GetMyRequests, so clients can
		/// build both filters the same way.
		/// </summary>
		[OperationContract(Name = "GetAssignedToMeReviews")]
		[WebInvoke(UriTemplate = "/reviews/assignedtome?areaPathOperator={areaPathOperator}&areaPath={areaPath}", Method = "GET")]
		List<ReviewRequestInfo> GetAssignedToMeReviews(string areaPathOperator, string areaPath);

		/// <summary>
		/// Five query values drive the details view; tzoffset is a float, so an offset with a
		/// fraction such as 5.5 fits, and its default of 0 is a C# default for direct callers.
		/// </summary>
		[OperationContract(Name = "GetReviewDetails")]
		[WebInvoke(UriTemplate = "/reviews/details?requestId={requestId}&currentUser={currentUser}&loadSmartDocsDataInView={loadSmartDocsDataInView}&loadVPMDataInView={loadVPMDataInView}&tzoffset={tzoffset}", Method = "GET")]
		Task<ReviewDetails> GetReviewDetails(int requestId, string currentUser, bool loadSmartDocsDataInView, bool loadVPMDataInView, [FromUri]float tzoffset = 0);

		/// <summary>
		/// Shares the /reviews/response path with SendResponse, and WCF tells the two apart only by
		/// verb, GET here and POST there, so changing either verb or template can make the routes
		/// collide.
		/// </summary>
		[OperationContract(Name = "GetResponses")]
		[WebInvoke(UriTemplate = "/reviews/response?requestId={requestId}&workItemId={workItemId}&isWorkItemFieldsResponseMetaInfo={isWorkItemFieldsResponseMetaInfo}", Method = "GET")]
		Task<List<ReviewResponseItem>> GetResponses(int requestId, int workItemId, bool isWorkItemFieldsResponseMetaInfo);

		/// <summary>
		/// Looks up responses by work item alone, with no review id, and yields them asynchronously
		/// as a list.
		/// </summary>
		[OperationContract(Name = "GetAllReviewResponsesAgainstWorkItem")]
		[WebInvoke(UriTemplate = "/reviews/allresponsesagainstworkitem?workItemId={workItemId}", Method = "GET")]
		Task<List<ReviewResponseItem>> GetAllReviewResponsesAgainstWorkItem(int workItemId);

		/// <summary>
		/// Returns the responses given to every work item of one review.
		/// </summary>
		[OperationContract(Name = "GetAllReviewResponses")]
		[WebInvoke(UriTemplate = "/reviews/allreviewresponses?reviewId={reviewId}", Method = "GET")]
		List<ReviewResponseItem> GetAllReviewResponses(int reviewId);

		/// <summary>
		/// The filter is a ResponseMetaInfoFilterParam read from the POST body, and the answer is a
		/// dedicated filtered collection type rather than a plain list.
		/// </summary>
		[OperationContract(Name = "GetAllFilteredReviewResponses")]
		[WebInvoke(UriTemplate = "/reviews/allfilteredreviewresponses", Method = "POST")]
		ReviewResponseItemFilteredCollection GetAllFilteredReviewResponses(ResponseMetaInfoFilterParam responseParam);

		/// <summary>
		/// requestId, workItemId and workItemIds all come from the query; only responseItem, absent
		/// from the template, is taken from the body, and with the default bare body style a second
		/// body parameter would need a wrapped style.
		/// </summary>
		[OperationContract(Name = "SendResponse")]
		[WebInvoke(UriTemplate = "/reviews/response?requestId={requestId}&workItemId={workItemId}&workItemIds={workItemIds}&authenticationType={authenticationType}", Method = "POST")]
		Task<ReviewResponseResult> SendResponse(int requestId, int workItemId, string workItemIds, string authenticationType, ReviewResponseItem responseItem);

		/// <summary>
		/// Applies one ReviewResponseItem body to the whole request; saveHistoryInJob and
		/// authenticationType are query values passed with it.
		/// </summary>
		[OperationContract(Name = "SendAllResponse")]
		[WebInvoke(UriTemplate = "/reviews/responseall?requestId={requestId}&saveHistoryInJob={saveHistoryInJob}&authenticationType={authenticationType}", Method = "POST")]
		Task<ReviewResponseResult> SendAllResponse(int requestId, bool saveHistoryInJob, string authenticationType, ReviewResponseItem responseItem);

		/// <summary>
		/// Reads reviewer information for one request id taken from the query string.
		/// </summary>
		[OperationContract(Name = "GetReviwersInfo")]
		[WebInvoke(UriTemplate = "/reviews/reviewersresponse?requestId={requestId}", Method = "GET")]
		ReviewersInfoDetails GetReviwersInfo(int requestId);

		/// <summary>
		/// The ReviewResponseAction body carries the state change, and the task yields a
		/// WAStatusCode for the outcome.
		/// </summary>
		[OperationContract(Name = "UpdateResponseCustomState")]
		[WebInvoke(UriTemplate = "/reviews/responsecustomstate", Method = "POST")]
		Task<WAStatusCode> UpdateResponseCustomState(ReviewResponseAction reviewResponseAction);

		/// <summary>
		/// Returns the custom states for a key as a single string; the operation below takes the
		/// same key and returns a ConfigField list instead.
		/// </summary>
		[OperationContract(Name = "GetResponseCustomStateCollection")]
		[WebInvoke(UriTemplate = "/reviews/responsecustomstates?key={key}", Method = "GET")]
		string GetResponseCustomStateCollection(string key);

		/// <summary>
		/// Same key lookup as the string variant above, answered as ConfigField objects.
		/// </summary>
		[OperationContract(Name = "GetResponseCustomStateCollectionObject")]
		[WebInvoke(UriTemplate = "/reviews/responsecustomstatesobject?key={key}", Method = "GET")]
		List<ConfigField> GetResponseCustomStateCollectionObject(string key);

		/// <summary>
		/// Looks up custom states by review id rather than by key, returning plain strings.
		/// </summary>
		[OperationContract(Name = "GetResponseCustomStatesOfReview")]
		[WebInvoke(UriTemplate = "/reviews/responsecustomstatesofreview?reviewId={reviewId}", Method = "GET")]
		List<string> GetResponseCustomStatesOfReview(int reviewId);

		/// <summary>
		/// Takes no parameters and no area-path filters, unlike GetAssignedToMeReviews.
		/// </summary>
		[OperationContract(Name = "GetAssignedToMeOldReviews")]
		[WebInvoke(UriTemplate = "/reviews/assignedtomeold", Method = "GET")]
		List<ReviewRequestInfo> GetAssignedToMeOldReviews();

		/// <summary>
		/// Parameterless, like GetAssignedToMeOldReviews above.
		/// </summary>
		[OperationContract(Name = "GetMeOldReviewRequests")]
		[WebInvoke(UriTemplate = "/reviews/meoldreviewrequests", Method = "GET")]
		List<ReviewRequestInfo> GetMeOldReviewRequests();

		/// <summary>
		/// ids is the only parameter outside the template, so WCF reads the list from the body; a
		/// list of ReviewRequestUpdatedInfo comes back.
		/// </summary>
		[OperationContract(Name = "UpdateOldReviews")]
		[WebInvoke(UriTemplate = "/reviews/updateoldreviews", Method = "POST")]
		List<ReviewRequestUpdatedInfo> UpdateOldReviews([FromBody]List<int> ids);

		/// <summary>
		/// reqWorkItemId comes from the query and the email details from a ReviewRequest body, the
		/// same type RequestReview accepts.
		/// </summary>
		[OperationContract(Name = "SendEmailReminder")]
		[WebInvoke(UriTemplate = "/reviews/sendemailreminder?reqWorkItemId={reqWorkItemId}", Method = "POST")]
		WAStatusCode SendEmailReminder(int reqWorkItemId, ReviewRequest emailParam);

		/// <summary>
		/// Gets review items of the review
		/// </summary>
		/// <param name="reqWorkItemId">review id</param>
		/// <returns>gets workitem info collection based on given review id</returns>
		[OperationContract(Name = "GetReviewItems")]
		[WebInvoke(UriTemplate = "/reviews/getreviewitems?reqWorkItemId={reqWorkItemId}", Method = "GET")]
		WorkItemInfoCollection GetReviewItems(int reqWorkItemId);

		/// <summary>
		/// Gets review responded users 
		/// </summary>
		/// <param name="respondedUsers">responded users</param>
		/// <param name="reviewId">review id</param>
		/// <returns>returns ReviewRespondedUser</returns>
		[OperationContract(Name = "GetReviewRespondedUsers")]
		[WebInvoke(UriTemplate = "/reviews/getreviewrespondedusers?reviewId={reviewId}", Method = "POST")]
		ReviewRespondedUser GetReviewRespondedUsers(ReviewRespondedUser respondedUsers, string reviewId);

		/// <summary>
		/// Updates the review state
		/// </summary>
		/// <param name="reviewResponseAction">review response object</param>
		/// <param name="autoClose">boolean for auto closing the review</param>
		/// <param name="reportGenerateInTask">boolean for report generate in task</param>
		/// <param name="tzOffset">time zone object.</param>
		/// <returns>returns ChangeReviewStateInfo</returns>
		[OperationContract(Name = "UpdateReviewState")]
		[WebInvoke(UriTemplate = "/reviews/updatereviewstate?autoClose={autoClose}&reportGenerateInTask={reportGenerateInTask}&tzOffset={tzOffset}", Method = "POST")]
		ChangeReviewStateInfo UpdateReviewState(ReviewResponseAction reviewResponseAction, bool autoClose, bool reportGenerateInTask, [FromUri]float tzOffset = 0);

		/// <summary>
		/// Set the Email On ReviewerAction
		/// </summary>
		/// <param name="reviewResponseAction">review response object</param>
		/// <returns>returns WAStatus code</returns>
		[OperationContract(Name = "SendEmailOnResponserAction")]
		[WebInvoke(UriTemplate = "/reviews/sendEmailResponserAction", Method = "POST")]
		WAStatusCode SendEmailOnResponserAction(ReviewResponseAction reviewResponseAction);

		/// <summary>
		/// Updates the review due date
		/// </summary>
		/// <param name="requestId">request id</param>
		/// <param name="reviewRequest">review request object</param>
		/// <returns>returns WAstatuscode</returns>
		[OperationContract(Name = "UpdateReviewDueDate")]
		[WebInvoke(UriTemplate = "/reviews/updatereviewduedate?requestId={requestId}", Method = "POST")]
		WAStatusCode UpdateReviewDueDate(int requestId, ReviewRequest reviewRequest);

		/// <summary>
		/// Close review
		/// </summary>
		/// <param name="updateReviewParameters">update review parameters</param>
		/// <param name="tzOffset">time zone offset </param>
		/// <returns>return status code and other parameters</returns>
		[OperationContract(Name = "CloseReview")]
		[WebInvoke(UriTemplate = "/reviews/close?tzOffset={tzOffset}", Method = "POST")]
		ChangeReviewStateInfo CloseReview(UpdateReviewParameters updateReviewParameters, [FromUri]float tzOffset = 0);

		/// <summary>
		/// Updates the review items states
		/// </summary>
		/// <param name="data">data</param>
		/// <returns>returns reviewed workitem as string</returns>
		[OperationContract(Name = "UpdateReviewingItemsStates")]
		[WebInvoke(UriTemplate = "/reviews/udpateitemsstate", Method = "POST")]
		string UpdateReviewingItemsStates([FromBody] string data);

		/// <summary>
		/// Cancels the review
		/// </summary>
		/// <param name="requestId">review id</param>
		/// <param name="isEmailSend">email send or not</param>
		/// <returns>retturns WA status code</returns>
		[OperationContract(Name = "CancelReview")]
		[WebInvoke(UriTemplate = "/reviews/cancel?requestId={requestId}&isEmailSend={isEmailSend}", Method = "GET")]
		WAStatusCode CancelReview(int requestId, bool isEmailSend);

		/// <summary>
		/// Generates links hierarchy report.
		/// </summary>		
		/// <param name="workItemInfos">work item info object.</param>
		/// <param name="tzOffset">timezone object.</param>
		/// <returns>returns ExportFileResult</returns>
		[OperationContract]
		[WebInvoke(UriTemplate = "/workitem/links?tzOffset={tzOffset}", Method = "POST")]
		ExportFileResult GetLinksHierarchy(SmartReportParamCollection workItemInfos, [FromUri]float tzOffset = 0);

		/// <summary>
		/// Generates audit report
		/// </summary>
		/// <param name="workItemInfos">work item info object</param>
		/// <returns>returns string object with the file path</returns>
		[OperationContract]
		[WebInvoke(UriTemplate = "/review/auditreport", Method = "POST")]
		string GenerateAuditReport(SmartReportParamCollection workItemInfos);

		/// <summary>
		/// Generates custom audit report
		/// </summary>
		/// <param name="workItemInfos">report parameters</param>
		/// <param name="reportType">report type</param>
		/// <param name="tzoffset">timezone object.</param>
		/// <returns>retuns report result</returns>
		[OperationContract]
		[WebInvoke(UriTemplate = "/review/customauditreport?reportType={reportType}&tzoffset={tzoffset}", Method = "POST")]
		Task<ReportResult> GenerateCustomAuditReport(CustomReportGenerationParamters workItemInfos, ReviewReportType reportType, [FromUri]float tzoffset = 0);


		/// <summary>
		/// Parameterless read of the default roles for review users.
		/// </summary>
		[OperationContract(Name = "GetReviewUsersDefaultRoles")]
		[WebInvoke(UriTemplate = "/reviews/getreviewusersdefaultroles", Method = "GET")]
		UsersDefaultRoleCollection GetReviewUsersDefaultRoles();

		/// <summary>
		/// Returns void, so the HTTP response carries no body; reviewIds is the POST body and
		/// tzOffset the query value.
		/// </summary>
		[OperationContract(Name = "UpdateExpiredReviews")]
		[WebInvoke(UriTemplate = "/reviews/UpdateExpiredReviews?tzOffset={tzOffset}", Method = "POST")]
		void UpdateExpiredReviews(List<int> reviewIds, [FromUri]float tzOffset = 0);

		/// <summary>
		/// Reached with GET; reviewId comes from the query string, and a WAStatusCode reports the
		/// outcome.
		/// </summary>
		[OperationContract(Name = "AddLegacyReviewToMongo")]
		[WebInvoke(UriTemplate = "/reviews/addLegacyReviewToMongo?reviewId={reviewId}", Method = "GET")]
		WAStatusCode AddLegacyReviewToMongo(int reviewId);

		/// <summary>
		/// A separate root route from /reviewrequest; it takes a ReviewMacroRequest body, and its
		/// task yields only a bool.
		/// </summary>
		[OperationContract(Name = "RequestMacroReview")]
		[WebInvoke(UriTemplate = "/reviewmacrorequest", Method = "POST")]
		Task<bool> RequestMacroReview(ReviewMacroRequest reviewMacroRequest);

	}
}
