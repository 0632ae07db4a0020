/*
 * Each method sends one HTTP request to the review management service and turns the reply into a
 * value for the controller. Every method builds its own HttpClient from the ServiceAddress app
 * setting, asks for JSON, sends a tokenkey header and allows ten minutes. It then blocks on a GET
 * or POST and reads the body on success. On failure it tries to read ExceptionDetails into the
 * shared field mLastExceptionOccured and log its Details, or else turns the status into an
 * exception that its own catch blocks log. No exception from the request leaves these methods.
 * Callers get null, or a ServiceUnavailable status in the two methods that preset one, and
 * mLastExceptionOccured keeps the most recent error details read.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Mvc;
using System.Threading;
using torneTo.Web.Common;
using System.Collections.Concurrent;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using System.Security;
using System.Web.Http;
using torneTo.Web.UI.Models.Interfaces;
using System.Web.Caching;
using Kendo.Mvc.UI;
using System.Web.SessionState;
using System.Net.NetworkInformation;
using System.Threading.Tasks;


namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, IVersionable
    {
        #region Send Response

        /// <summary>
        /// Posts one reviewer response to the review service and returns the service's result.
        /// Errors are logged here and never rethrown, so the caller always receives a
        /// ReviewResponseResult. It is the preset one with ResponseStatus ServiceUnavailable unless
        /// a successful reply replaced it.
        /// </summary>
        private async System.Threading.Tasks.Task<ReviewResponseResult> SendReviewResponseTask(int reqReviewrWorkItemId, int reviewrWorkItemId, string reviewrWorkItemIds, string authenticationType, ReviewResponseListItem responseItem)
        {
            DebugLogger.LogDebug("ReviewMngt.SendReviewResponseTask(): Start");
            ReviewResponseResult responseStatusResult = new ReviewResponseResult();
            // The status is preset so that every path that never reaches a successful read still
            // returns an object whose status shows the call did not go through. This covers a
            // missing setting, a timeout or an error reply.
            responseStatusResult.ResponseStatus = WAStatusCode.ServiceUnavailable;

            try
            {
                // AppSettings returns null when the key is absent, and new Uri then throws inside
                // the try. A missing or malformed setting is therefore logged, and the preset
                // result is returned instead of an exception reaching the caller.
                string serviceHostAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                // A new client is created and disposed for each call, so the headers and timeout
                // set below apply to this one request only.
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceHostAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The token comes from the controller's TokenKey. GetAllMyReviewsTask and
                    // GetAllAssignedToMeTask are the two methods here that take the token as an
                    // argument instead.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Ten minutes bounds the whole request. When it runs out, HttpClient cancels
                    // the request, and the cancellation reaches the catch blocks below as a logged
                    // exception, leaving the preset status in place.
                    client.Timeout = new TimeSpan(hours: 0, minutes: 10, seconds: 0);

                    // The request URI is absolute, so it does not depend on BaseAddress. Reading
                    // .Result blocks until the POST completes and wraps a failure in an
                    // AggregateException, which is why that type is caught separately. Example:
                    // request 10 and work item 42 give
                    // ...reviews/response?requestId=10&workItemId=42&workItemIds=...&authenticationType=...,
                    // with responseItem serialized as the JSON body.
                    using (HttpResponseMessage response = client.PostAsJsonAsync(serviceHostAddress + "/Services/ReviewManagementService.svc/reviews/response?requestId=" + reqReviewrWorkItemId.ToString() + "&workItemId=" + reviewrWorkItemId.ToString() + "&workItemIds=" + reviewrWorkItemIds + "&authenticationType=" + authenticationType, responseItem).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // The deserialized reply replaces the preset object entirely, so the
                            // returned ResponseStatus is whatever the service sent.
                            responseStatusResult = await response.Content.ReadAsAsync<ReviewResponseResult>();
                        }
                        else                         
                        {
                            // The error body may not be ExceptionDetails JSON. A failed read is
                            // swallowed here, so the field keeps the value it already held, and
                            // the null check below chooses between logging and throwing.
                            try
                            {
                                mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                            }
                            catch(Exception)
                            {                              
                            }                            
                            // When details are present, only they are logged and the preset result
                            // is returned. Otherwise the status code itself is turned into an
                            // exception.
                            if (mLastExceptionOccured != null)
                            {
                                DebugLogger.LogError(mLastExceptionOccured.Details);
                            }
                            else
                            {
                                // EnsureSuccessStatusCode throws HttpRequestException for this
                                // non-success status. The general catch below logs it, so it never
                                // leaves the method.
                                response.EnsureSuccessStatusCode(); // Throw error
                            }

                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                // Logging the inner exception records the real HTTP or timeout error instead of
                // the wrapper. The wrapper itself is logged only when it has no inner exception.
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                // This catch has to follow the AggregateException one, because C# requires the
                // more specific type first. It receives exceptions that arrive unwrapped: those
                // from await, from EnsureSuccessStatusCode and from building the Uri.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngt.SendReviewResponseTask(): End");
            return responseStatusResult;
        }

        /// <summary>
        /// Posts a custom-state change for a review response. It returns WAStatusCode.ServiceUnavailable
        /// unless a successful reply supplies another code. Failures are logged, not thrown.
        /// </summary>
        private async Task<WAStatusCode> UpdateReviewResponseCustomStateTask(ReviewResponseAction reviewResponseAction)
        {
            DebugLogger.LogDebug("ReviewMngt.UpdateReviewResponseCustomStateTask(): Start");

            // Set WAStatusCode.ServiceUnavailable by default
            WAStatusCode setResponseStatusFieldResult = WAStatusCode.ServiceUnavailable;

            try
            {
                string serviceHostAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceHostAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(hours: 0, minutes: 10, seconds: 0);

                    // Unlike SendReviewResponseTask, this URL has no query string. Everything the
                    // service needs travels in the JSON body serialized from reviewResponseAction.
                    using (HttpResponseMessage response = client.PostAsJsonAsync(serviceHostAddress + "/Services/ReviewManagementService.svc/reviews/responsecustomstate", reviewResponseAction).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // On success the body is read as a WAStatusCode value, which replaces
                            // the ServiceUnavailable default. Every other path returns that
                            // default unchanged.
                            setResponseStatusFieldResult = await response.Content.ReadAsAsync<WAStatusCode>();
                        }
                        else
                        {
                            try
                            {
                                // A body that cannot be read as ExceptionDetails is ignored, and
                                // the field keeps its earlier value for the null check below.
                                mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                            }
                            catch (Exception)
                            {
                            }
                            // Either the service's own details are logged, or a status exception
                            // is thrown and then logged by the catches below. In both cases the
                            // default status is returned.
                            if (mLastExceptionOccured != null)
                            {
                                DebugLogger.LogError(mLastExceptionOccured.Details);
                            }
                            else
                            {
                                response.EnsureSuccessStatusCode(); // Throw error
                            }

                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                // .Result wraps failures of the POST itself, such as a timeout or a refused
                // connection, so the inner exception is logged instead of the wrapper.
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngt.UpdateReviewResponseCustomStateTask(): End");
            return setResponseStatusFieldResult;
        }


        /// <summary>
        /// Posts the response item from responseInfo to the responseall endpoint for one review
        /// request, along with its history flag and authentication type. Callers must check the
        /// result for null before reading ResponseStatus.
        /// </summary>
        private async System.Threading.Tasks.Task<ReviewResponseResult> SendAllReviewResponseTask(int reqReviewrWorkItemId, SendResponseInfo responseInfo)
        {
            DebugLogger.LogDebug("ReviewMngt.SendAllReviewResponseTask(): Start");
            // Starting at null means any failure returns null here. SendReviewResponseTask
            // differs: it returns a result preset to ServiceUnavailable.
            ReviewResponseResult reviewResponseStatusResult = null;
            // These reads happen before the try. A null responseInfo therefore throws here without
            // being logged, and the exception surfaces to whoever awaits the returned task.
            var reviewResponse = responseInfo.ResponseItem;
            var saveHistoryInJob = responseInfo.SaveHistoryInJob;
            var authenticationType = responseInfo.AuthenticationType.ToString();


            try
            {
                string serviceHostAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceHostAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(hours: 0, minutes: 10, seconds: 0);

                    // saveHistoryInJob and the authentication type go into the query as their
                    // ToString text. Only reviewResponse is serialized as the JSON body.
                    using (HttpResponseMessage response = client.PostAsJsonAsync(serviceHostAddress + "/Services/ReviewManagementService.svc/reviews/responseall?requestId=" + reqReviewrWorkItemId.ToString() + "&saveHistoryInJob=" +
                        saveHistoryInJob.ToString() + "&authenticationType=" + authenticationType, reviewResponse).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // A successful body becomes the return value. Every failure path
                            // leaves the initial null.
                            reviewResponseStatusResult = await response.Content.ReadAsAsync<ReviewResponseResult>();
                        }
                        else                             
                        {
                            try
                            {
                                // As in the other two send methods, an unreadable error body is
                                // swallowed, and the field keeps whatever it held before.
                                mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                            }
                            catch(Exception)
                            {                                 
                            }                                
                            if (mLastExceptionOccured != null)
                            {
                                DebugLogger.LogError(mLastExceptionOccured.Details);
                            }
                            else
                            {
                                response.EnsureSuccessStatusCode(); // Throw error
                            }
                             
                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                // Failures of the blocking POST arrive wrapped, so the inner exception is logged,
                // and the method still returns null.
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReviewMngt.SendAllReviewResponseTask(): End");
            return reviewResponseStatusResult;
        }

        #endregion

        #region Get Reviews

        /// <summary>
        /// Gets a list of review requests from the myrequests endpoint. The tokenkey header uses
        /// the tokenKey argument rather than the controller's TokenKey, and the optional filters
        /// default to false and null.
        /// </summary>
        private async Task<List<ReviewRequestInfo>> GetAllMyReviewsTask(string tokenKey, bool closeIfExpired = false, string areaPathOperator = null, string areaPath = null)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetAllMyReviewsTask():: start");
            List<ReviewRequestInfo> requestReviewCollection = null;
            // The address is read before the try but only parsed inside it. A missing or malformed
            // value is therefore still caught and logged.
            string serviceHostAddress = ConfigurationManager.AppSettings["ServiceAddress"];
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceHostAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(hours: 0, minutes: 10, seconds: 0);
                    // String concatenation turns null into an empty string. With the defaults the
                    // URL ends in ?closeIfExpired=False&areaPathOperator=&areaPath=, so empty
                    // filter values are sent rather than omitted.
                    string urlWithParams = serviceHostAddress + "/Services/ReviewManagementService.svc/reviews/myrequests?closeIfExpired=" + closeIfExpired.ToString() + "&areaPathOperator=" + areaPathOperator + "&areaPath=" + areaPath;
                    using (HttpResponseMessage response = client.GetAsync(urlWithParams).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // A body that deserializes to null leaves the collection null, and the
                            // method returns it after the not-found log below.
                            requestReviewCollection = await response.Content.ReadAsAsync<List<ReviewRequestInfo>>();
                            if (requestReviewCollection == null)
                                response.EnsureSuccessStatusCode();
                        }
                        else 
                        { 
                            // Unlike the send methods, this read has no try of its own. An error
                            // body that is not ExceptionDetails JSON throws, and the general catch
                            // logs that read error instead of the HTTP status.
                            mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                            if (mLastExceptionOccured != null)
                            {
                                DebugLogger.LogError(mLastExceptionOccured.Details);
                            }
                            else
                            {
                                response.EnsureSuccessStatusCode(); // Throw error
                            }                            

                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                // A timeout or connection failure from the blocking GET is logged here through its
                // inner exception, and the collection stays null.
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            // Null from a failure and an empty list from the service produce the same debug
            // message, so the log alone does not tell them apart. The caller can tell them apart,
            // because it receives null in one case and an empty list in the other.
            if (requestReviewCollection == null || requestReviewCollection.Count == 0)
            {
                DebugLogger.LogDebug("ReviewMngtController.GetAllMyReviewsTask():: Request Reviews not found from service");
            }
            DebugLogger.LogDebug("ReviewMngtController.GetAllMyReviewsTask():: End");
            return requestReviewCollection;

        }
        /// <summary>
        /// Follows the same flow as GetAllMyReviewsTask against the assignedtome endpoint, without
        /// the closeIfExpired flag. Null area filters are sent as empty values.
        /// </summary>
        private async Task<List<ReviewRequestInfo>> GetAllAssignedToMeTask(string tokenKey, string areaPathOperator = null, string areaPath = null)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetAllAssignedToMeTask():: start");
            List<ReviewRequestInfo> requestReviewCollection = null;
            string serviceHostAddress = ConfigurationManager.AppSettings["ServiceAddress"];
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceHostAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // As in GetAllMyReviewsTask, the token comes from the tokenKey argument, not
                    // from the controller's TokenKey.
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);


                    client.Timeout = new TimeSpan(hours: 0, minutes: 10, seconds: 0);
                    // Only the two area filters go in the query. Example: with both left null the
                    // URL ends in ?areaPathOperator=&areaPath=.
                    string urlWithParams = serviceHostAddress + "/Services/ReviewManagementService.svc/reviews/assignedtome?areaPathOperator=" + areaPathOperator +
                                                                "&areaPath=" + areaPath;
                    using (HttpResponseMessage response = client.GetAsync(urlWithParams).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            requestReviewCollection = await response.Content.ReadAsAsync<List<ReviewRequestInfo>>();
                            if (requestReviewCollection == null)
                                response.EnsureSuccessStatusCode();
                        }
                       else 
                       { 
                            // An error body that cannot be read as ExceptionDetails throws here,
                            // and the general catch below logs that read error.
                            mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                            if (mLastExceptionOccured != null)
                            {
                                DebugLogger.LogError(mLastExceptionOccured.Details);
                            }
                            else
                            {
                                response.EnsureSuccessStatusCode(); // Throw error
                            }                            

                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            // A failed call and an empty result log the same message here. Only the returned null
            // or empty list distinguishes them.
            if (requestReviewCollection == null || requestReviewCollection.Count == 0)
            {
                DebugLogger.LogDebug("ReviewMngtController.GetAllAssignedToMeTask():: Assigned To Me Reviews not found from service");
            }
            DebugLogger.LogDebug("ReviewMngtController.GetAllAssignedToMeTask():: End");
            return requestReviewCollection;

        }

        /// <summary>
        /// Loads the details of one review request. It sends the server URL, server URI id,
        /// stakeholder flag and token as headers. It sends the encoded display name, the two load
        /// flags and a time-zone offset in the query. It returns null on any failure.
        /// </summary>
        private async Task<ReviewDetails> GetRequestReviewDetail(int id, bool loadSmartDocsViewData, bool loadVPMDataInView = false)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetRequestReviewDetail(): Start");
            ReviewDetails reviewDetails = null;
            try
            {
                // All context values are gathered inside the try. If LoginUserInfo, VstsHandler or
                // either helper throws, the exception is logged and the method returns null
                // instead of letting it escape.
                string loginUserName = LoginUserInfo.DisplayName;
                string serviceHostAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                string serverUrl = VstsHandler.GetServerCompatibleUrl(TfsServerURL, ProjectCollectionName);
                float timezoneOffset = GetTimeZoneOffsetByUtcSetting(null, null);
                string serverUriId = GetServerUriId();

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceHostAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The server URL and its id are URL-encoded before they are set as header
                    // values, so the service receives them in encoded form.
                    client.DefaultRequestHeaders.Add("SetServerUri", HttpUtility.UrlEncode(serverUrl));
                    client.DefaultRequestHeaders.Add("SetServerUriId", HttpUtility.UrlEncode(serverUriId));
                    client.DefaultRequestHeaders.Add("isTfsUserStakeholder", Convert.ToString(IsTfsUserStakeHolder));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // The display name goes into the query string, so it is encoded first. A name
                    // such as "A & B" would otherwise end the currentUser value at the ampersand
                    // and add a stray parameter.
                    loginUserName = HttpUtility.UrlEncode(loginUserName);
                    client.Timeout = new TimeSpan(hours: 0, minutes: 10, seconds: 0);
                    // Example: id 7 with loadSmartDocsViewData true and the default VPM flag gives
                    // ...details?requestId=7&currentUser=(encoded
                    // name)&loadSmartDocsDataInView=True&loadVPMDataInView=False&tzoffset=(offset
                    // text). Note that the query name loadSmartDocsDataInView differs from the
                    // parameter name.
                    using (HttpResponseMessage response = client.GetAsync(serviceHostAddress + "/Services/ReviewManagementService.svc/reviews/details?" +
                                                                            "requestId=" + id.ToString() +
                                                                            "&currentUser=" + loginUserName +
                                                                            "&loadSmartDocsDataInView=" + loadSmartDocsViewData.ToString() +
                                                                            "&loadVPMDataInView=" + loadVPMDataInView.ToString() +
                                                                            "&tzoffset=" + timezoneOffset.ToString() 
                                                                            ).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // Details are returned only for a successful status with a non-null
                            // body. Every other path returns null.
                            reviewDetails = await response.Content.ReadAsAsync<ReviewDetails>();
                            if (reviewDetails == null)
                                response.EnsureSuccessStatusCode();
                        }
                       else 
                       { 
                            // An error body that is not ExceptionDetails JSON throws at this read,
                            // and the general catch logs that read error instead of the status.
                            mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                            if (mLastExceptionOccured != null)
                            {
                                DebugLogger.LogError(mLastExceptionOccured.Details);
                            }
                            else
                            {
                                response.EnsureSuccessStatusCode(); // Throw error
                            }                            

                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                // A timeout or connection failure from the blocking GET is logged through its
                // inner exception, and reviewDetails stays null.
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.GetRequestReviewDetail(): End");
            return reviewDetails;

        }
        /// <summary>
        /// To Get Review work item info from Service
        /// </summary>
        /// <returns></returns>
        private async Task<ReviewRequestInfo> GetReviewRequestInfo(int reviewId)
        {
            DebugLogger.LogStart("ReviewMngtController", "GetRequestReviewDetail");
            ReviewRequestInfo reviewRequestInfo = null;
            try
            {
                string serviceHostAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                // Only the server URL is sent as a context header here, together with the
                // stakeholder flag. There is no server URI id header, and no user or time-zone
                // values go in the query.
                string serverUrl = VstsHandler.GetServerCompatibleUrl(TfsServerURL, ProjectCollectionName);

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceHostAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("SetServerUri", HttpUtility.UrlEncode(serverUrl));
                    client.DefaultRequestHeaders.Add("isTfsUserStakeholder", Convert.ToString(IsTfsUserStakeHolder));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    client.Timeout = new TimeSpan(hours: 0, minutes: 10, seconds: 0);
                    // The URL is joined from three pieces, and concatenation calls ToString on
                    // reviewId. Example: review 15 gives .../reviews/getrequestinfo?reviewId=15.
                    using (HttpResponseMessage response = client.GetAsync(serviceHostAddress + "/" +
                                                            "Services/ReviewManagementService.svc/reviews/" +
                                                            "getrequestinfo?reviewId=" + reviewId).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // A successful non-null body is returned. Every failure path returns
                            // null, which callers must check.
                            reviewRequestInfo = await response.Content.ReadAsAsync<ReviewRequestInfo>();
                            if (reviewRequestInfo == null)
                                response.EnsureSuccessStatusCode();
                        }
                        else 
                        { 
                            // This read has no try of its own, so an unreadable error body throws,
                            // and the general catch below logs that exception.
                            mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                            if (mLastExceptionOccured != null)
                            {
                                DebugLogger.LogError(mLastExceptionOccured.Details);
                            }
                            else
                            {
                                response.EnsureSuccessStatusCode(); // Throw error
                            }                            

                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewMngtController", "GetRequestReviewDetail");
            return reviewRequestInfo;

        }
        #endregion
        #region Get Responses
        /// <summary>
        /// Method to get all responses of a particular work item associated
        /// to a review
        /// </summary>
        /// <returns></returns>
        private async Task<List<ReviewResponseListItem>> GetReviewResponseDetail(int reqReviewrWorkItemId, int reviewrWorkItemId, bool isWorkItemFieldsResponseMetaInfo = false)
        {
            // Reads with GET the same reviews/response path that SendReviewResponseTask posts to,
            // scoped to one work item within one review request.
            DebugLogger.LogDebug("ReviewMngtController.GetReviewResponseDetail(): Start");
            List<ReviewResponseListItem> reviewResponseItemInfoCollection = null;
            try
            {
                string serviceHostAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceHostAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    client.Timeout = new TimeSpan(hours: 0, minutes: 10, seconds: 0);
                    // Example: request 10, work item 42 and the default flag give
                    // ...response?requestId=10&workItemId=42&isWorkItemFieldsResponseMetaInfo=False.
                    using (HttpResponseMessage response = client.GetAsync(serviceHostAddress + "/Services/ReviewManagementService.svc/reviews/response?requestId=" + reqReviewrWorkItemId.ToString() + "&workItemId=" + reviewrWorkItemId.ToString() + "&isWorkItemFieldsResponseMetaInfo=" + isWorkItemFieldsResponseMetaInfo.ToString()).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            reviewResponseItemInfoCollection = await response.Content.ReadAsAsync<List<ReviewResponseListItem>>();
                            if (reviewResponseItemInfoCollection == null)
                                response.EnsureSuccessStatusCode();
                        }
                      else 
                      { 
                            // As in the other GET methods, an error body that cannot be read as
                            // ExceptionDetails throws here, and the general catch logs that read
                            // error.
                            mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                            if (mLastExceptionOccured != null)
                            {
                                DebugLogger.LogError(mLastExceptionOccured.Details);
                            }
                            else
                            {
                                response.EnsureSuccessStatusCode(); // Throw error
                            }                            

                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.GetReviewResponseDetail(): End");
            // A null return means the call failed or the service sent no list. An empty list can
            // only come from the service.
            return reviewResponseItemInfoCollection;

        }

        /// <summary>
        /// Method to get all responses of a particular work item associated
        /// to a review from server
        /// </summary>
        /// <returns></returns>
        private async Task<List<ReviewResponseListItem>> GetAllReviewResponsesAgainstWorkItemFromServer(int workItemId)
        {
            // Collects responses by work item alone, with no review request id, through the
            // allresponsesagainstworkitem endpoint.
            DebugLogger.LogStart("ReviewMngtController", "GetAllReviewResponsesAgainstWorkItemFromServer");
            List<ReviewResponseListItem> reviewResponseItemInfoCollection = null;
            try
            {
                string serviceHostAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceHostAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    client.Timeout = new TimeSpan(hours: 0, minutes: 10, seconds: 0);
                    // Example: work item 42 gives ...allresponsesagainstworkitem?workItemId=42.
                    // Only the JSON accept header and the token header go with it.
                    using (HttpResponseMessage response = client.GetAsync(serviceHostAddress + "/Services/ReviewManagementService.svc/reviews/allresponsesagainstworkitem?workItemId=" + workItemId.ToString()).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            reviewResponseItemInfoCollection = await response.Content.ReadAsAsync<List<ReviewResponseListItem>>();
                            if (reviewResponseItemInfoCollection == null)
                                response.EnsureSuccessStatusCode();
                        }
                        else 
                        { 
                            // Whatever this reads stays in mLastExceptionOccured after the method
                            // returns, where any other member of the controller can see it.
                            mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                            if (mLastExceptionOccured != null)
                            {
                                DebugLogger.LogError(mLastExceptionOccured.Details);
                            }
                            else
                            {
                                response.EnsureSuccessStatusCode(); // Throw error
                            }                            
                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewMngtController", "GetAllReviewResponsesAgainstWorkItemFromServer");
            // Returns null on failure, like every reader in this file, so callers check before
            // iterating.
            return reviewResponseItemInfoCollection;

        }

        /// <summary>
        /// Method to get all responses of a particular review
        /// 
        /// </summary>
        /// <returns></returns>
        private async Task<List<ReviewResponseListItem>> GetAllReviewResponsesFromServer(int reviewId)
        {
            // Keyed by review id instead of work item id, this method reads every response of one
            // review from the allreviewresponses endpoint.
            DebugLogger.LogStart("ReviewMngtController", "GetAllResponsesOfReviewFromServer");
            List<ReviewResponseListItem> reviewResponseItemInfoCollection = null;
            try
            {
                string serviceHostAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceHostAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    client.Timeout = new TimeSpan(hours: 0, minutes: 10, seconds: 0);
                    // Example: review 15 gives ...allreviewresponses?reviewId=15.
                    using (HttpResponseMessage response = client.GetAsync(serviceHostAddress + "/Services/ReviewManagementService.svc/reviews/allreviewresponses?reviewId=" + reviewId.ToString()).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            reviewResponseItemInfoCollection = await response.Content.ReadAsAsync<List<ReviewResponseListItem>>();
                            if (reviewResponseItemInfoCollection == null)
                                response.EnsureSuccessStatusCode();
                        }
                       else 
                       { 
                            // No method in this file clears mLastExceptionOccured on success, so
                            // the details read here remain until another failure overwrites them.
                            mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                            if (mLastExceptionOccured != null)
                            {
                                DebugLogger.LogError(mLastExceptionOccured.Details);
                            }
                            else
                            {
                                response.EnsureSuccessStatusCode(); // Throw error
                            }                            
                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                // A timeout or connection failure from the blocking GET is logged through its
                // inner exception, and the collection stays null.
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewMngtController", "GetAllResponsesOfReviewFromServer");
            // Null here means either failure or a null body. A list, even an empty one, means the
            // service answered successfully.
            return reviewResponseItemInfoCollection;

        }
        #endregion
    }
}
