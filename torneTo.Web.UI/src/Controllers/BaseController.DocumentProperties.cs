/*
 * Fetches system-defined and user-defined document properties, and saves user-defined ones,
 * through a remote service whose base address comes from the ServiceAddress app setting. Each
 * result goes back to the browser in the same JSON envelope of data, isException, message and
 * status. The three public property actions each log, record a tracking event and then hand off to
 * a private helper that makes a blocking HttpClient call. Two more methods load stakeholder and
 * work item state data through background jobs. The first call queues a job and keeps its id in
 * Redis under a key built from the token. A later call waits for the job, reads its result from
 * Redis, stores it on UsersInfo or WorkItemStatesInfoCollection and removes both keys.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.UI.Utilities;
using torneTo.Web.UI.Models;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.UI;
using static torneTo.Web.Common.CommonUtility;
using static torneTo.Web.Common.RedisHelper;

namespace torneTo.Web.UI.Controllers
{
    public partial class BaseController : Controller
    {

        /// <summary>
        /// Action that returns the system-defined properties envelope for one document, identified
        /// by root id, version, url, file path and file name.
        /// </summary>
        public JsonResult GetSystemDefinedProperties(bool withValue, int rootId, string versionId, string url, string filePath, string fileName)
        {
            DebugLogger.LogStart("BaseController", "GetSystemDefinedProperties");
            MvcApplication.AppInsights.TrackEvent("Get System Defined Properties: ", new Dictionary<string, string> { { "Module", "AdminPanel" } });
            JsonResult jRes = null;
            var status = WAStatusCode.INTERNAL_SERVER_ERROR;
            string message = string.Empty;
            bool isException = false;
            DocumentPropertyModelCollection sysPropCollection = null;
            if (sysPropCollection != null && sysPropCollection.DocumentProperties.Count > 0)
            {
                status = WAStatusCode.REQUEST_ACCEPTED;
                message = "Success";
                isException = false;
                jRes = Json(new { data = sysPropCollection, isException, message, status = status.ToString() }, JsonRequestBehavior.AllowGet);
                jRes.MaxJsonLength = Int32.MaxValue;
            }
            else
            {
                // All six arguments are passed on unchanged, and the helper builds the whole
                // envelope, including status and message.
                jRes = GetSystemDefinedPropertiesFromService(withValue, rootId, versionId, url, filePath, fileName);
            }
            DebugLogger.LogEnd("BaseController", "GetSystemDefinedProperties");
            return jRes;
        }

        /// <summary>
        /// Calls GetSystemDefinedProperties on SmartDocsService with the caller's values in the
        /// query string. url is URL-encoded here, and versionId, filePath and fileName are encoded
        /// where the query string is built.
        /// </summary>
        private JsonResult GetSystemDefinedPropertiesFromService(bool withValue, int rootId, string versionId, string url, string filePath, string fileName)
        {
            DebugLogger.LogStart("BaseController", "GetSystemDefinedPropertiesFromService");
            DocumentPropertyModelCollection sysPropCollection = null;
            // These defaults are changed only by the success path, the service-error path or the
            // catch block, so a failure that reaches none of them still reports
            // INTERNAL_SERVER_ERROR.
            var status = WAStatusCode.INTERNAL_SERVER_ERROR;
            string message = string.Empty;
            bool isException = false;
            url = HttpUtility.UrlEncode(url);
            try
            {
                string apiUrl = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient httpClient = new HttpClient())
                {
                    HttpResponseMessage response = null;
                    // The service receives the caller's token in a custom tokenkey header.
                    httpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    float timeZoneOffset = GetTimeZoneOffsetByUtcSetting(null, null);
                    // Blocks the request thread on .Result until the service answers. withValue is
                    // appended through bool.ToString, so it goes out as True or False, and rootId
                    // goes out as its decimal text.
                    response = httpClient.GetAsync(apiUrl + "/Services/SmartDocsService.svc/GetSystemDefinedProperties?withValue=" + withValue + "&rootId="
                                                           + rootId + "&versionId=" + HttpUtility.UrlEncode(versionId) + "&url=" + url + "&filePath=" + HttpUtility.UrlEncode(filePath) + "&fileName=" + HttpUtility.UrlEncode(fileName) + "&timezoneOffset=" + timeZoneOffset).Result;
                    // Throws HttpRequestException on any non-2xx status. The catch below turns
                    // that into INTERNAL_SERVER_ERROR with the exception text as message, so a 404
                    // from the service reaches the browser as "INTERNAL_SERVER_ERROR".
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        // Deserializes the response body with the HttpClient formatters and blocks
                        // until the read completes.
                        sysPropCollection = response.Content.ReadAsAsync<DocumentPropertyModelCollection>().Result;
                        status = WAStatusCode.REQUEST_ACCEPTED;
                        message = "Success";
                    }
                    else
                    {
                        // The details go into the controller field rather than a local, so they
                        // stay on the controller after this call returns.
                        mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        isException = true;
                        if (mLastExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();//whatever exception may have occured
                        }
                        else
                        {
                            message = ExceptionHelper.ReportException(mLastExceptionDetails);
                            status = (WAStatusCode)mLastExceptionDetails.Status;
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, whether from the network, a status check or deserialization,
                // ends here and gets the same status, with ex.Message passed to the client.
                status = WAStatusCode.INTERNAL_SERVER_ERROR;
                message = ex.Message;
                isException = true;
                DebugLogger.LogError(ex);
            }
            // status.ToString() sends the enum member name, such as "REQUEST_ACCEPTED", not its
            // number. data is null whenever the collection was not read.
            JsonResult jRes = Json(new { data = sysPropCollection, isException, message, status = status.ToString() }, JsonRequestBehavior.AllowGet);
            // Raises the JSON serializer's length limit so that a large property collection is not
            // refused during serialization.
            jRes.MaxJsonLength = Int32.MaxValue;
            DebugLogger.LogEnd("BaseController", "GetSystemDefinedPropertiesFromService");
            return jRes;
        }

        /// <summary>
        /// Action that returns user-defined properties. The whole request model is forwarded to the
        /// service as the POST body.
        /// </summary>
        public JsonResult GetUserDefinedProperties(DocumentDefinedPropertiesRequestModel documentDefinedPropertiesRequestModel)
        {
            DebugLogger.LogStart("BaseController", "GetUserDefinedProperties");
            MvcApplication.AppInsights.TrackEvent("Get System Defined Properties: ", new Dictionary<string, string> { { "Module", "AdminPanel" } });
            var jRes = GetUserDefinedPropertiesFromService(documentDefinedPropertiesRequestModel);
            DebugLogger.LogEnd("BaseController", "GetUserDefinedProperties");
            return jRes;
        }

        /// <summary>
        /// Same envelope and error handling as the system-defined helper, but sends a POST with a
        /// JSON body, asks for JSON and allows a longer timeout.
        /// </summary>
        private JsonResult GetUserDefinedPropertiesFromService(DocumentDefinedPropertiesRequestModel documentDefinedPropertiesRequestModel)
        {
            DebugLogger.LogStart("BaseController", "GetUserDefinedPropertiesFromService");
            DocumentPropertyModelCollection udpCollection = null;
            var status = WAStatusCode.INTERNAL_SERVER_ERROR;
            string message = string.Empty;
            bool isException = false;
            try
            {
                string apiUrl = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient httpClient = new HttpClient())
                {
                    HttpResponseMessage response = null;
                    httpClient.BaseAddress = new Uri(apiUrl);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Ten minutes, against the HttpClient default of 100 seconds, so slow property
                    // lookups are not cut off early.
                    httpClient.Timeout = new TimeSpan(0, 10, 0);                    
                    // apiNameUrl is an absolute address built from the same setting plus
                    // SERVICE_COMMON_PATH, so the request goes to that full address.
                    string apiNameUrl = string.Format("{0}{1}/GetUserDefinedProperties", apiUrl, SERVICE_COMMON_PATH);
                    // PostAsJsonAsync serializes the request model as the JSON body, and .Result
                    // blocks until the response arrives.
                    response = httpClient.PostAsJsonAsync(apiNameUrl, documentDefinedPropertiesRequestModel).Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        udpCollection = response.Content.ReadAsAsync<DocumentPropertyModelCollection>().Result;
                        status = WAStatusCode.REQUEST_ACCEPTED;
                        message = "Success";
                    }
                    else
                    {
                        mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        isException = true;
                        if (mLastExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();//whatever exception may have occured
                        }
                        else
                        {
                            message = ExceptionHelper.ReportException(mLastExceptionDetails);
                            status = (WAStatusCode)mLastExceptionDetails.Status;
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                status = WAStatusCode.INTERNAL_SERVER_ERROR;
                message = ex.Message;
                isException = true;
                DebugLogger.LogError(ex);
            }
            // data stays null on every failure path.
            JsonResult jRes = Json(new { data = udpCollection, isException, message, status = status.ToString() }, JsonRequestBehavior.AllowGet);
            jRes.MaxJsonLength = Int32.MaxValue;
            DebugLogger.LogEnd("BaseController", "GetUserDefinedPropertiesFromService");
            return jRes;
        }

        /// <summary>
        /// Action that saves a document's user-defined properties. The envelope's data is the
        /// service's boolean answer.
        /// </summary>
        public JsonResult UpdateUserDefinedProperties(string documentGuid, DocumentPropertyModelCollection udpCollection)
        {
            DebugLogger.LogStart("BaseController", "UpdateUserDefinedProperties");
            MvcApplication.AppInsights.TrackEvent("Update User Defined Properties: ", new Dictionary<string, string> { { "Module", "AdminPanel" } });
            var jRes = UpdateUserDefinedPropertiesIntoService(documentGuid, udpCollection);
            DebugLogger.LogEnd("BaseController", "UpdateUserDefinedProperties");
            return jRes;
        }

        /// <summary>
        /// Follows the same try/catch and envelope pattern as the getters, but the payload read
        /// back is a bool.
        /// </summary>
        private JsonResult UpdateUserDefinedPropertiesIntoService(string documentGuid, DocumentPropertyModelCollection udpCollection)
        {
            DebugLogger.LogStart("BaseController", "UpdateUserDefinedPropertiesIntoService");
            bool result = false;
            var status = WAStatusCode.INTERNAL_SERVER_ERROR;
            string message = string.Empty;
            bool isException = false;
            try
            {
                string apiUrl = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient httpClient = new HttpClient())
                {
                    HttpResponseMessage response = null;
                    // documentGuid goes into the query string as given, and the collection is sent
                    // as the JSON body.
                    response = httpClient.PostAsJsonAsync(apiUrl + "/Services/CommonService.svc/UpdateUserDefinedProperties?documentGuid=" + documentGuid, udpCollection).Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        // The service's own boolean answer is passed through as data, so a
                        // successful call can still report data false.
                        result = response.Content.ReadAsAsync<bool>().Result;
                        status = WAStatusCode.REQUEST_ACCEPTED;
                        message = "Success";
                    }
                    else
                    {
                        mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        isException = true;
                        if (mLastExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();//whatever exception may have occured
                        }
                        else
                        {
                            message = ExceptionHelper.ReportException(mLastExceptionDetails);
                            status = (WAStatusCode)mLastExceptionDetails.Status;
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                status = WAStatusCode.INTERNAL_SERVER_ERROR;
                message = ex.Message;
                isException = true;
                DebugLogger.LogError(ex);
            }
            // result starts false, so every failure path sends data false next to isException
            // true.
            JsonResult jRes = Json(new { data = result, isException, message, status = status.ToString() }, JsonRequestBehavior.AllowGet);
            jRes.MaxJsonLength = Int32.MaxValue;
            DebugLogger.LogEnd("BaseController", "UpdateUserDefinedPropertiesIntoService");
            return jRes;
        }
        /// <summary>
        /// Two-call pattern. When neither a cached job id nor UsersInfo exists, a background job is
        /// queued and the still-null UsersInfo is returned. A later call finds the job id, waits
        /// for the job and fills UsersInfo. Once UsersInfo is set, neither branch runs and it is
        /// returned directly. No await is used, so the method runs synchronously and hands back a
        /// completed task.
        /// </summary>
        public async Task<List<StakeHolderInfo>> GetStakeHoldersUsingJob(string tokenKey)
        {
            DebugLogger.LogDebug("BaseController.GetStakeHoldersUsingJob(): Start");
            try
            {
                // The job id key expires after 24 hours. After that, a call with UsersInfo still
                // null queues a new job.
                if (RedisHelper.KeyExist(TokenKey + TFS_USERS_INFO_JOB_ID) == false && UsersInfo == null)
                {
                    var jobId = JobManager.Add(() => GetTfsUsersInfoJob(tokenKey));
                    RedisHelper.SaveInCache(tokenKey + TFS_USERS_INFO_JOB_ID, jobId, TimeSpan.FromHours(24));
                }
                else if (UsersInfo == null)
                {
                    // This branch means a job id is cached but its result has not yet been
                    // collected.
                    var jobId = RedisHelper.LoadFromCache(TokenKey + TFS_USERS_INFO_JOB_ID);

                    Dictionary<string, Dictionary<string, string>> usersInfo = null;

                    // If the job does not succeed, or ends without a result, usersInfo stays null
                    // and is still passed on; the cache keys are removed before, so the next call
                    // starts a new job.
                    if (JobManager.WaitWhileSucceeded(jobId) == JobStates.Succeeded)
                    {
                        usersInfo = RedisHelper.Get<Dictionary<string, Dictionary<string, string>>>(TokenKey + TFS_USERS_INFO_JOB);
                    }

                    RedisHelper.RemoveFromCache(TokenKey + TFS_USERS_INFO_JOB_ID);
                    RedisHelper.RemoveFromCache(TokenKey + TFS_USERS_INFO_JOB);

                    // Runs whether or not the job produced data, with usersInfo possibly null.
                    PopulateStakeHoldersListAndSetSession(usersInfo);
                }
            }
            catch (Exception ex)
            {
                // Errors from Redis or the job manager are logged and swallowed, and the caller
                // gets whatever UsersInfo holds.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("BaseController.GetStakeHoldersUsingJob(): End");
            return UsersInfo;
     
        }

        /// <summary>
        /// Returns work item states, loaded either directly or through a background job.
        /// forceToRefresh has an effect only when background jobs are disabled. waitForData decides
        /// whether a call blocks on a queued job or returns the current value, which may be null.
        /// </summary>
        public async Task<List<ServerElementStates>> GetWorkItemStateInfoCore(bool getAllProjectWiTypeAndStates, bool forceToRefresh, bool waitForData)
        {
            DebugLogger.LogDebug("BaseController.GetWorkItemStateInfoCore() : Start");
            string tokenKey = TokenKey;
            // With background jobs disabled, the service is called inline and blocks, either on
            // every forced refresh or the first time the collection is empty.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.DisableBackgroundJobs))
            {
                if (forceToRefresh || WorkItemStatesInfoCollection == null)
                {
                    List<ServerElementStates> workItemStates = GetWorkItemStateInfo(tokenKey, getAllProjectWiTypeAndStates, forceToRefresh).Result;
                    WorkItemStatesInfoCollection = workItemStates;
                }
            }
            else if (RedisHelper.KeyExist(tokenKey + WORKITEM_STATES_INFO_JOB_ID) == false && WorkItemStatesInfoCollection == null)
            {
                // The job is queued and the still-null collection is returned. A later call with
                // waitForData true collects the result.
                DebugLogger.LogDebug("BaseController.GetWorkItemStateInfoCore() : Run Job");
                var jobId = JobManager.Add(() => GetWorkItemStatesInfoJob(tokenKey, getAllProjectWiTypeAndStates));
                RedisHelper.SaveInCache(TokenKey + WORKITEM_STATES_INFO_JOB_ID, jobId, TimeSpan.FromHours(24));
            }
            else if (WorkItemStatesInfoCollection == null && waitForData && JobManager.WaitWhileSucceeded(RedisHelper.LoadFromCache(tokenKey + WORKITEM_STATES_INFO_JOB_ID)) == JobStates.Succeeded)
            {
                // Because && short-circuits, the job is waited on only when the collection is
                // empty and waitForData is true.
                DebugLogger.LogDebug("BaseController.GetWorkItemStateInfoCore() : Job Completed");
                // This job's result is cached as a JSON string and parsed here, unlike the
                // stakeholder result, which RedisHelper.Get returns already typed.
                List<ServerElementStates> workItemStates = JsonConvert.DeserializeObject<List<ServerElementStates>>(RedisHelper.LoadFromCache(tokenKey + WORKITEM_STATES_INFO_JOB));
                WorkItemStatesInfoCollection = workItemStates;
                // Both keys are removed once the data is held, so the next empty-collection call
                // queues a fresh job.
                RedisHelper.RemoveFromCache(tokenKey + WORKITEM_STATES_INFO_JOB_ID);
                RedisHelper.RemoveFromCache(tokenKey + WORKITEM_STATES_INFO_JOB);
            }
            else if (WorkItemStatesInfoCollection == null && waitForData)
            {
                // When the job did not succeed, both keys are cleared so that the next call queues
                // a new job instead of waiting on the failed one.
                RedisHelper.RemoveFromCache(tokenKey + WORKITEM_STATES_INFO_JOB_ID);
                RedisHelper.RemoveFromCache(tokenKey + WORKITEM_STATES_INFO_JOB);
            }
            DebugLogger.LogDebug("BaseController.GetWorkItemStateInfoCore() : End");
            // When background jobs are on and waitForData is false, this can be null while a job
            // is still running.
            return WorkItemStatesInfoCollection;
        }

        /// <summary>
        /// Stores the UTF-8 bytes of the key text in Base64 form, computed once per controller
        /// instance by the readonly field initializer.
        /// </summary>
        protected readonly string CONST_FROALA_SERIAL_CODE = Convert.ToBase64String(Encoding.UTF8.GetBytes("YOUR_FROALA_LICENSE_KEY"));
    }
}
