/*
 * Fetches work item metadata from a remote service over HTTP and keeps it both in a Redis cache
 * and in dictionaries keyed by server and project for this controller. Each fetch method builds
 * its own HttpClient from the configured ServiceAddress, with a JSON Accept header, a tokenkey
 * header and a ten-minute timeout, and blocks on the request with .Result. Instead of throwing,
 * each one logs any error and returns a fallback value: null, an empty string or -1. The two Job
 * methods run a fetch synchronously and store its result in Redis for 24 hours under the token key
 * plus a suffix, and GetWorkItemTypesAndFieldsInfoCore reads that entry back into
 * WorkItemTypesAndFieldsInfoCollection. The Set/Get...Session pairs share one keying scheme: an
 * outer key of server URL and collection name, and an inner key of the project URI with the team
 * name appended.
 */
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Net.Http.Formatting;
using Microsoft.ApplicationInsights;
using torneTo.Web.UI.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace torneTo.Web.UI.Controllers
{
    public partial class BaseController : Controller
    {
        /// <summary>
        /// Runs the types-and-fields fetch to completion on the calling thread and caches its
        /// result in Redis for 24 hours under tokenKey plus WORKITEM_TYPES_FIELDS_INFO_JOB, the key
        /// that GetWorkItemTypesAndFieldsInfoCore later reads and deserializes. The value saved is
        /// the JSON text the fetch returned, not an object. When the fetch fails it returns an
        /// empty string, and that empty string is what gets cached.
        /// </summary>
        public void GetWorkItemTypesAndFieldsInfoJob(string tokenKey, bool getMultiValueControlBindingInfo = false)
        {
            DebugLogger.LogDebug("BaseController.GetWorkItemTypesAndFieldsInfoJob() : Start");
            var ticksLog = DateTime.Now.Ticks;

            // Blocking on .Result means the method returns only after the HTTP call finishes,
            // which can take up to the client's ten-minute timeout. Exceptions from the fetch are
            // already caught inside it, so none reach this line.
            var result = GetWorkItemTypesAndFieldsInfo(tokenKey, getMultiValueControlBindingInfo).Result;

            RedisHelper.SaveInCache(tokenKey + WORKITEM_TYPES_FIELDS_INFO_JOB, result, TimeSpan.FromHours(24));

            // The elapsed ticks are turned into a DateTime so that its Minute, Second and
            // Millisecond parts can format the log line. For example, 754,000,000 ticks (75.4 s)
            // logs "1 mins 15 secs 400 millisec".
            ticksLog = DateTime.Now.Ticks - ticksLog;
            var logs = new DateTime(ticksLog);

            DebugLogger.LogInfo("Time taken to BaseController.GetWorkItemTypesAndFieldsInfoJob is: " + logs.Minute + " mins " + logs.Second + " secs " + logs.Millisecond + " millisec.");
            DebugLogger.LogDebug("BaseController.GetWorkItemTypesAndFieldsInfoJob() : End");
        }

        /// <summary>
        /// Returns the dictionary deserialized from the cached types-and-fields JSON, first filling
        /// the cache when needed. Nothing in it is awaited, so all the work, including any HTTP
        /// fetch, is done synchronously before the returned task completes.
        /// </summary>
        public async Task<Dictionary<string, List<WorkItemFieldsInfo>>> GetWorkItemTypesAndFieldsInfoCore(bool getMultiValueControlBindingInfo = false)
        {
            DebugLogger.LogDebug("BaseController.GetWorkItemTypesAndFieldsInfoCore() : Start");
            var tokenKey = TokenKey;
            // The fetch runs inline only when the job-id key is absent from Redis and the
            // collection is not yet set. When the job-id key exists, the fetch is skipped, and the
            // entry under WORKITEM_TYPES_FIELDS_INFO_JOB is read as it stands.
            if (!RedisHelper.KeyExist(tokenKey + WORKITEM_TYPES_AND_FIELDS_INFO_JOB_ID) && WorkItemTypesAndFieldsInfoCollection == null)
            {
                GetWorkItemTypesAndFieldsInfoJob(tokenKey, getMultiValueControlBindingInfo);
            }

            // Once WorkItemTypesAndFieldsInfoCollection is set, later calls return it without
            // reading Redis. Until then, the cached text is deserialized into a dictionary from
            // string keys to field lists and kept in that property.
            if (WorkItemTypesAndFieldsInfoCollection == null)
            {
                var workItemTypesAndFieldsInfoCollection = JsonConvert.DeserializeObject<Dictionary<string, List<WorkItemFieldsInfo>>>(RedisHelper.LoadFromCache(tokenKey + WORKITEM_TYPES_FIELDS_INFO_JOB));
                WorkItemTypesAndFieldsInfoCollection = workItemTypesAndFieldsInfoCollection;
            }
            DebugLogger.LogDebug("BaseController.GetWorkItemTypesAndFieldsInfoCore() : End");
            return WorkItemTypesAndFieldsInfoCollection;
        }

        /// <summary>
        /// Follows the same pattern as the types job, but for states: it blocks on
        /// GetWorkItemStateInfo, then stores the list serialized to JSON for 24 hours under
        /// tokenKey plus WORKITEM_STATES_INFO_JOB. A failed fetch yields a null list, which
        /// JSON.NET serializes as the text "null". forceToRefresh is not passed here, so the
        /// request always sends False for it.
        /// </summary>
        public void GetWorkItemStatesInfoJob(string tokenKey, bool getAllProjectWiTypeAndStates)
        {
            DebugLogger.LogDebug("BaseController.GetWorkItemStatesInfoJob() : Start");
            var ticksLog = DateTime.Now.Ticks;
            var result = GetWorkItemStateInfo(tokenKey, getAllProjectWiTypeAndStates).Result;

            RedisHelper.SaveInCache(tokenKey + WORKITEM_STATES_INFO_JOB, JsonConvert.SerializeObject(result), TimeSpan.FromHours(24));

            ticksLog = DateTime.Now.Ticks - ticksLog;
            var logs = new DateTime(ticksLog);
            DebugLogger.LogInfo("Time taken to BaseController.GetWorkItemStatesInfoJob is: " + logs.Minute + " mins " + logs.Second + " secs " + logs.Millisecond + " millisec.");
            DebugLogger.LogDebug("BaseController.GetWorkItemStatesInfoJob() : End");
        }

        /// <summary>
        /// Stores a field list in WorkItemFieldsInfo under two keys. The outer key is
        /// "TfsServerURL/ProjectCollectionName"; the inner key is ProjectUri followed directly by
        /// TeamName, or ProjectUri alone when TeamName is null or empty. For example, server "S",
        /// collection "C", project "P" and team "T" give outer key "S/C" and inner key "PT". An
        /// existing entry under the same keys is replaced, and a null list leaves everything
        /// unchanged.
        /// </summary>
        private void SetWorkItemFieldsInfoSession(List<WorkItemFieldsInfo> workItemFieldsInfoCollection)
        {
            if (workItemFieldsInfoCollection != null)
            {
                var tfsURL = TfsServerURL + "/" + ProjectCollectionName;

                // The first store creates both dictionary levels and assigns them to the property.
                // Later stores add or overwrite entries inside the dictionary the property
                // returns, without assigning the property again.
                if (WorkItemFieldsInfo == null)
                {
                    var spec = new Dictionary<string, List<WorkItemFieldsInfo>>();
                    spec.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), workItemFieldsInfoCollection);
                    var tfsColl = new Dictionary<string, Dictionary<string, List<WorkItemFieldsInfo>>>();
                    tfsColl.Add(tfsURL, spec);
                    WorkItemFieldsInfo = tfsColl;
                }
                else
                {
                    Dictionary<string, List<WorkItemFieldsInfo>> spec;
                    if (WorkItemFieldsInfo.ContainsKey(tfsURL))
                    {
                        spec = WorkItemFieldsInfo[tfsURL];
                        if (spec.ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                        {
                            spec[ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)] = workItemFieldsInfoCollection;
                        }
                        else
                        {
                            spec.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), workItemFieldsInfoCollection);
                        }
                    }
                    else
                    {
                        spec = new Dictionary<string, List<WorkItemFieldsInfo>>();
                        spec.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), workItemFieldsInfoCollection);
                        WorkItemFieldsInfo.Add(tfsURL, spec);
                    }
                }
            }
        }
        /// <summary>
        /// Reads back the list stored by SetWorkItemFieldsInfoSession for the current server,
        /// collection, project and team, building the keys the same way. Returns null when the
        /// outer dictionary is missing or either key is absent.
        /// </summary>
        private List<WorkItemFieldsInfo> GetWorkItemFieldsInfoSession()
        {
            var tfsURL = TfsServerURL + "/" + ProjectCollectionName;

            if (WorkItemFieldsInfo != null && WorkItemFieldsInfo.ContainsKey(tfsURL))
            {
                var spec = WorkItemFieldsInfo[tfsURL];
                if (spec.ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                {
                    return spec[ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)];
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same two-level store as SetWorkItemFieldsInfoSession, kept in
        /// WorkItemTypesAndFieldsInfo. Here each value is a whole dictionary of field lists, the
        /// same shape GetWorkItemTypesAndFieldsInfoCore returns.
        /// </summary>
        private void SetWorkItemTypesAndFieldsInfoSession(Dictionary<string, List<WorkItemFieldsInfo>> workItemFieldsInfoCollection)
        {
            if (workItemFieldsInfoCollection != null)
            {
                var tfsURL = TfsServerURL + "/" + ProjectCollectionName;

                if (WorkItemTypesAndFieldsInfo == null)
                {
                    var spec = new Dictionary<string, Dictionary<string, List<WorkItemFieldsInfo>>>();
                    spec.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), workItemFieldsInfoCollection);
                    var tfsColl = new Dictionary<string, Dictionary<string, Dictionary<string, List<WorkItemFieldsInfo>>>>();
                    tfsColl.Add(tfsURL, spec);
                    WorkItemTypesAndFieldsInfo = tfsColl;
                }
                else
                {
                    Dictionary<string, Dictionary<string, List<WorkItemFieldsInfo>>> spec;
                    if (WorkItemTypesAndFieldsInfo.ContainsKey(tfsURL))
                    {
                        spec = WorkItemTypesAndFieldsInfo[tfsURL];
                        if (spec.ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                        {
                            spec[ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)] = workItemFieldsInfoCollection;
                        }
                        else
                        {
                            spec.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), workItemFieldsInfoCollection);
                        }
                    }
                    else
                    {
                        spec = new Dictionary<string, Dictionary<string, List<WorkItemFieldsInfo>>>();
                        spec.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), workItemFieldsInfoCollection);
                        WorkItemTypesAndFieldsInfo.Add(tfsURL, spec);
                    }
                }
            }
        }

        /// <summary>
        /// Reads from WorkItemTypesAndFieldsInfo; returns null when no entry matches the current
        /// server/collection key and project/team key.
        /// </summary>
        private Dictionary<string, List<WorkItemFieldsInfo>> GetWorkItemTypesAndFieldsInfoSession()
        {
            var tfsURL = TfsServerURL + "/" + ProjectCollectionName;

            if (WorkItemTypesAndFieldsInfo != null && WorkItemTypesAndFieldsInfo.ContainsKey(tfsURL))
            {
                var spec = WorkItemTypesAndFieldsInfo[tfsURL];
                if (spec.ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                {
                    return spec[ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)];
                }
            }

            return null;
        }

        /// <summary>
        /// Applies the same store pattern to state lists in WorkItemStatesInfo: any list already
        /// held for the same keys is replaced, and a null list is ignored.
        /// </summary>
        private void SetWorkItemStatesInfoSession(List<ServerElementStates> workItemStatesInfoCollection)
        {
            if (workItemStatesInfoCollection != null)
            {
                var tfsURL = TfsServerURL + "/" + ProjectCollectionName;

                if (WorkItemStatesInfo == null)
                {
                    var spec = new Dictionary<string, List<ServerElementStates>>();
                    spec.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), workItemStatesInfoCollection);
                    var tfsColl = new Dictionary<string, Dictionary<string, List<ServerElementStates>>>();
                    tfsColl.Add(tfsURL, spec);
                    WorkItemStatesInfo = tfsColl;
                }
                else
                {
                    Dictionary<string, List<ServerElementStates>> spec;
                    if (WorkItemStatesInfo.ContainsKey(tfsURL))
                    {
                        spec = WorkItemStatesInfo[tfsURL];
                        if (spec.ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                        {
                            spec[ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)] = workItemStatesInfoCollection;
                        }
                        else
                        {
                            spec.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), workItemStatesInfoCollection);
                        }
                    }
                    else
                    {
                        spec = new Dictionary<string, List<ServerElementStates>>();
                        spec.Add(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName), workItemStatesInfoCollection);
                        WorkItemStatesInfo.Add(tfsURL, spec);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the state list stored for the current server/collection and project/team keys,
        /// or null when the dictionary or either key is missing.
        /// </summary>
        private List<ServerElementStates> GetWorkItemStatesInfoSession()
        {
            var tfsURL = TfsServerURL + "/" + ProjectCollectionName;

            if (WorkItemStatesInfo != null && WorkItemStatesInfo.ContainsKey(tfsURL))
            {
                var spec = WorkItemStatesInfo[tfsURL];
                if (spec.ContainsKey(ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)))
                {
                    return spec[ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName)];
                }
            }

            return null;
        }

        /// <summary>
        /// Asks the feedback service for users and deserializes the JSON text in the response into
        /// nested string dictionaries. Returns null whenever the call throws or the service answers
        /// with an error status.
        /// </summary>
        private async Task<Dictionary<string, Dictionary<string, string>>> GetTfsUsersinfo(string tokenKey)
        {
            DebugLogger.LogDebug("BaseController.GetTfsUsersinfo(): Start");
            Dictionary<string, Dictionary<string, string>> tfsusers = null;
            try
            {
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                // A new client is created for each call and disposed by the using block when the
                // request finishes.
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseAddress);

                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The token is sent as a "tokenkey" request header, as in every other service
                    // call here.
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // The request URL is built in full from baseAddress, so BaseAddress plays no
                    // part in resolving it. Calling .Result wraps failures in an
                    // AggregateException, which is why the first catch logs the inner exception.
                    var response = client.GetAsync(baseAddress + "/Services/FeedbackService.svc/feedback/users").Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // The body is read as a single JSON string value that itself holds
                        // serialized data, which is why it is deserialized a second time through
                        // CommonUtility.Deserialize.
                        var users = await response.Content.ReadAsAsync<string>();
                        if (string.IsNullOrEmpty(users))
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        tfsusers = CommonUtility.Deserialize<Dictionary<string, Dictionary<string, string>>>(users);
                    }
                    else
                    {
                        // On an error status the body is read as an ExceptionDetails object and
                        // assigned to the mLastExceptionDetails field. If it reads as null,
                        // EnsureSuccessStatusCode throws for the error status and the general
                        // catch logs that. Otherwise the details are logged and their JSON is
                        // saved to Redis under LAST_EXCEPTION_IN_GET_TFS_USERS_INFO.
                        mLastExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();

                        if (mLastExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                            RedisHelper.SaveInCache(LAST_EXCEPTION_IN_GET_TFS_USERS_INFO, JsonConvert.SerializeObject(mLastExceptionDetails));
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

            DebugLogger.LogDebug("BaseController.GetTfsUsersinfo(): End");
            return tfsusers;
        }

        /// <summary>
        /// Returns the service's types-and-fields data as raw JSON text for
        /// GetWorkItemTypesAndFieldsInfoJob to cache. The result starts as string.Empty and is set
        /// only on success, so any exception or error status yields an empty string.
        /// </summary>
        private async Task<string> GetWorkItemTypesAndFieldsInfo(string tokenKey, bool getMultiValueControlBindingInfo = false)
        {
            DebugLogger.LogDebug("BaseController.GetWorkItemFieldsInfo(): Start");
            string workItemFieldsInfo = string.Empty;
            try
            {
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseAddress);

                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // bool.ToString yields "True" or "False", so with the default argument the URL
                    // ends with "?getMultiValueControlBindingInfo=False".
                    var url = baseAddress + "/Services/ProjectService.svc/workitemfieldswithworkitemtypes?getMultiValueControlBindingInfo=" + getMultiValueControlBindingInfo.ToString();
                    var response = client.GetAsync(url).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var info = await response.Content.ReadAsAsync<string>();
                        if (info == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        workItemFieldsInfo = info;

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

            DebugLogger.LogDebug("BaseController.GetWorkItemFieldsInfo(): End");
            return workItemFieldsInfo;
        }

        /// <summary>
        /// Posts a list of work item IDs and returns the integer the service sends back. The result
        /// stays -1 when the status is not success or any exception is caught.
        /// </summary>
        public async Task<int> GetQueryCountForWIDirectLink(string tokenKey, List<int> workItemIdCollection)
        {
            DebugLogger.LogStart("BaseController", "GetQueryCountForWIDirectLink");
            int workItemFieldsInfo = -1;
            try
            {
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseAddress);

                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    var requestUri = baseAddress + "/Services/ProjectService.svc/GetQueryCountForWIDirectLink";
                    // PostAsJsonAsync serializes the list as a JSON array; for example, IDs 5 and
                    // 9 are sent as [5,9] and an empty list as [].
                    var response = client.PostAsJsonAsync(requestUri, workItemIdCollection).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        workItemFieldsInfo = await response.Content.ReadAsAsync<int>();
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

            DebugLogger.LogEnd("BaseController", "GetQueryCountForWIDirectLink");
            return workItemFieldsInfo;
        }
        /// <summary>
        /// This overload takes a query string: it URL-encodes the text, then posts it as a JSON
        /// string to the ...byQuery endpoint. It uses the same -1 fallback.
        /// </summary>
        public async Task<int> GetQueryCountForWIDirectLink(string tokenKey, string workItemIdQuery)
        {
            DebugLogger.LogStart("BaseController", "GetQueryCountForWIDirectLink");
            int workItemFieldsInfo = -1;
            try
            {
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseAddress);

                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    var requestUri = baseAddress + "/Services/ProjectService.svc/GetQueryCountForWIDirectLinkbyQuery";
                    // UrlEncode turns spaces into '+' and reserved characters into %XX escapes;
                    // for example, "a b&c" becomes "a+b%26c". That encoded text is what gets
                    // wrapped as the JSON string in the request body.
                    workItemIdQuery = System.Web.HttpUtility.UrlEncode(workItemIdQuery);
                    var response = client.PostAsJsonAsync(requestUri, workItemIdQuery).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        workItemFieldsInfo = await response.Content.ReadAsAsync<int>();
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

            DebugLogger.LogEnd("BaseController", "GetQueryCountForWIDirectLink");
            return workItemFieldsInfo;
        }

        /// <summary>
        /// True only when license info is present, its type is Stakeholder and
        /// StakeHolderOperations is set. A null LicenseInformation short-circuits to false before
        /// any of its members are read.
        /// </summary>
        public bool IsFeaturesAllowedForStakeholder()
        {
            return (this.LicenseInformation != null && LicenseInformation.LicenseType == LicenseType.Stakeholder && this.LicenseInformation.StakeHolderOperations!=null);
        }

        /// <summary>
        /// The base version returns null for every operation and payload; as a virtual method,
        /// derived controllers can override it to return real email details.
        /// </summary>
        public virtual EmailInfo GetEmailInfoForInvalidLoginAttempts(OperationsForReauthentication operationForReauthentication, JObject customData)
        {
            return null;
        }

        /// <summary>
        /// Fetches the flat field list from the workitemfields endpoint and returns it ordered by
        /// Name with the default string comparer. Returns null after a failed call or an error
        /// status.
        /// </summary>
        private async Task<List<WorkItemFieldsInfo>> GetWorkItemFieldsInfo(string tokenKey)
        {
            DebugLogger.LogDebug("BaseController.GetWorkItemFieldsInfo(): Start");
            List<WorkItemFieldsInfo> workItemFieldsInfo = null;
            try
            {
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseAddress);

                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    var requestUri = baseAddress + "/Services/ProjectService.svc/workitemfields";
                    var response = client.GetAsync(requestUri).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        workItemFieldsInfo = await response.Content.ReadAsAsync<List<WorkItemFieldsInfo>>();
                        // OrderBy is a stable sort, so fields with equal names keep the order the
                        // service sent them in.
                        workItemFieldsInfo = workItemFieldsInfo.OrderBy(A => A.Name).ToList();
                        if (workItemFieldsInfo == null)
                        {
                            response.EnsureSuccessStatusCode();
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

            DebugLogger.LogDebug("BaseController.GetWorkItemFieldsInfo(): End");
            return workItemFieldsInfo;
        }

        /// <summary>
        /// Requests work item state info, passing both flags as query values. For example, (true,
        /// false) builds
        /// ".../Services/ProjectService.svc/workitemfields/state?getAllProjectWiTypeAndStates=True&amp;forceToRefresh=False".
        /// Returns the deserialized list, or null when the call throws or the status is not
        /// success.
        /// </summary>
        private async Task<List<ServerElementStates>> GetWorkItemStateInfo(string tokenKey, bool getAllProjectWiTypeAndStates, bool forceToRefresh = false)
        {
            DebugLogger.LogDebug("BaseController.GetWorkItemStateInfo(): Start");
            List<ServerElementStates> workItemStatesInfo = null;
            try
            {
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseAddress);

                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    var workItemStatePath = "workitemfields/state?";
                    var getAllProjectWiType = "getAllProjectWiTypeAndStates=" + getAllProjectWiTypeAndStates.ToString();
                    var getForceToRef = "forceToRefresh=" + forceToRefresh.ToString();
                    var requestUri = baseAddress + "/Services/ProjectService.svc/" + workItemStatePath + getAllProjectWiType + "&" + getForceToRef;
                    var response = client.GetAsync(requestUri).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        workItemStatesInfo = await response.Content.ReadAsAsync<List<ServerElementStates>>();
                        if (workItemStatesInfo == null)
                        {
                            response.EnsureSuccessStatusCode();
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

            DebugLogger.LogDebug("BaseController.GetWorkItemStateInfo(): End");
            return workItemStatesInfo;
        }
    }
}
