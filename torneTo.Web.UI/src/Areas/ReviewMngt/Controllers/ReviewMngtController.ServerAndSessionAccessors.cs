/*
 * Fetches review data from a remote review management service over HTTP and keeps per-user review
 * state in the ASP.NET session, as one part of the partial ReviewMngtController. Each fetch method
 * builds its own HttpClient from the "ServiceAddress" app setting, sends the TokenKey header,
 * blocks on the request, parses JSON, and returns null or an empty list on failure instead of
 * throwing. Failed responses store the server's ExceptionDetails in mLastExceptionOccured, which
 * is shared controller state. The session accessors wrap typed reads of Session keys and return
 * null on a missing or mistyped value. The per-work-item setters add, replace or remove one
 * dictionary entry, keyed by a positive id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Configuration;
using torneTo.Web.Common;
using System.Net.Http.Headers;

using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.RequirementToolKit.Models;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Areas.ReviewMngt.Models;

using System.Web.Http;
using System.Web;
using System.Security.Principal;


namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, torneTo.Web.UI.Models.Interfaces.IBaselineComponent, IVersionable
    {
        #region Server Access Methods


        //-----------------------------------------------------------------------------------------
        /// <summary>
        /// Gets the review responses from the server.
        /// </summary>
        /// <returns></returns>
        private async Task<ReviewResponseListItemFilteredCollection>
            GetAllFilteredReviewResponsesFromServer(ResponseMetaInfoFilterParam responseParam)
        {
            DebugLogger.LogStart("ReviewMngtController", "GetAllFilteredReviewResponsesFromServer");

            // Stays null unless a successful response parses into a collection, so callers must
            // treat null as "no data or failure".
            ReviewResponseListItemFilteredCollection reviewResponseItemInfoCollection = null;
            try
            {
                // If the setting is missing or malformed, the Uri constructor below throws, and
                // the catch blocks log it and return null.
                string sserviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                // A new client is built for every call and disposed when the using block ends, so
                // no headers or timeout leak between calls.
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(sserviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Every request to the service sends the controller's TokenKey in a custom
                    // "tokenkey" header, and each of the five fetch methods here adds it the same
                    // way.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // TimeSpan(0, 10, 0) is 10 minutes, so a slow service can hold this request
                    // thread for up to 10 minutes before the timeout fires.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The request URI is absolute and built from the same setting, so it does not
                    // depend on BaseAddress for resolution.
                    string sreviewItemInfo = sserviceAddress + "/Services/ReviewManagementService.svc/reviews/allfilteredreviewresponses";


                    // The filter object is serialized as a JSON body and posted; .Result blocks,
                    // so transport failures surface wrapped in an AggregateException.
                    HttpResponseMessage response = client.PostAsJsonAsync(sreviewItemInfo, responseParam).Result;


                    if (response.IsSuccessStatusCode)
                    {
                        reviewResponseItemInfoCollection = await response.Content.ReadAsAsync<ReviewResponseListItemFilteredCollection>();
                        if (reviewResponseItemInfoCollection == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        // On a non-success status the body is parsed as ExceptionDetails and kept
                        // in mLastExceptionOccured, where other code in the controller can read
                        // the server's error; this field is assigned only on this path.
                        this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (this.mLastExceptionOccured == null)
                        {
                            // When the error body yields no ExceptionDetails, this throws
                            // HttpRequestException for the failing status; the catch below logs it
                            // and the method still returns null.
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(this.mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                // Blocking with .Result wraps the real failure, so the first inner exception is
                // logged when there is one, otherwise the wrapper itself.
                Exception baseEx = (ex.InnerException != null)? ex.InnerException: ex;
                DebugLogger.LogError(baseEx);
            }
            catch (Exception ex)
            {
                // Parse errors, bad configuration and rethrown status failures end here, so the
                // exception is logged and not passed on to the caller.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewMngtController", "GetAllFilteredReviewResponsesFromServer");
            return reviewResponseItemInfoCollection;
        }

        //-----------------------------------------------------------------------------------------
        /// <summary>
        /// Gets response state collection from server.
        /// </summary>
        /// <returns></returns>
        private async Task<List<ConfigField>>
            GetResponseCustomStateCollectionFromAdminPanel(string key)
        {
            DebugLogger.LogStart("ReviewMngtController", "GetResponseCustomStateCollectionFromAdminPanel");

            // Starts as an empty list, so a failed call returns an empty list, not null.
            List<ConfigField> responsecustomstates = new List<ConfigField>();
            try
            {
                string sserviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(sserviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);


                    // The key is appended as-is to the query string, so it must already be in a
                    // form the URL can carry.
                    string sresponsestatejoin = sserviceAddress + "/Services/ReviewManagementService.svc/reviews/responsecustomstatesobject?key=" + key;
                    HttpResponseMessage response = client.GetAsync(sresponsestatejoin).Result;


                    if (response.IsSuccessStatusCode)
                    {
                        var responsecustomstatescoll = await response.Content.ReadAsAsync<List<ConfigField>>();
                        // The result replaces the empty default only when the service returns at
                        // least one field, sorted by Name with the default string comparer. For
                        // example, fields named "Rejected", "Accepted" and "Deferred" come back as
                        // Accepted, Deferred, Rejected.
                        if (responsecustomstatescoll != null && responsecustomstatescoll.Count > 0)
                        {
                            responsecustomstates = responsecustomstatescoll.OrderBy(x => x.Name).ToList();
                        }
                    }
                    else
                    {
                        this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (this.mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(this.mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                Exception baseEx = (ex.InnerException != null) ? ex.InnerException : ex;
                DebugLogger.LogError(baseEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            // Runs on success and failure alike, so a failed fetch caches an empty list in the
            // session. ResponseCustomStatesInfo then turns that empty list into null.
            ResponseCustomStatesInfoObject = responsecustomstates;
            DebugLogger.LogEnd("ReviewMngtController", "GetResponseCustomStateCollectionFromAdminPanel");
            return responsecustomstates;
        }
        //-----------------------------------------------------------------------------------------
        /// <summary>
        /// Gets response action of a review workitem form server.
        /// </summary>
        /// <returns></returns>
        private async Task<List<string>>
            GetResponseCustomStatesOfReviewFromServer(int reviewId)
        {
            DebugLogger.LogStart("ReviewMngtController", "GetResponseCustomStatesOfReviewFromServer");

            // An empty list is the default, so a non-success response or an exception yields an
            // empty list.
            List<string> responsecustomstates = new List<string>();
            try
            {
                string sserviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(sserviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);


                    // Same request pattern as above, but a GET with the review id in the query
                    // string.
                    string sresponsestatejoin = sserviceAddress + "/Services/ReviewManagementService.svc/reviews/responsecustomstatesofreview?reviewid=" + reviewId.ToString();
                    HttpResponseMessage response = client.GetAsync(sresponsestatejoin).Result;


                    if (response.IsSuccessStatusCode)
                    {
                        // On success the parsed list replaces the default as returned by the
                        // service, with no sorting or filtering.
                        responsecustomstates = await response.Content.ReadAsAsync<List<string>>();
                    }
                    else
                    {
                        this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (this.mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(this.mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                Exception baseEx = (ex.InnerException != null) ? ex.InnerException : ex;
                DebugLogger.LogError(baseEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewMngtController", "GetResponseCustomStatesOfReviewFromServer");

            return responsecustomstates;
        }

        //-----------------------------------------------------------------------------------------
        /// <summary>
        /// Gets the reviewers info from server.
        /// </summary>
        /// <returns></returns>
        private async Task<ReviewersInfoDetails>
            GetReviewersInfo(int reqReviewrWorkItemId)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetReviewersInfo(): Start");
            // Stays null on any failure; unlike the state lookups, this method does not fall back
            // to an empty object.
            ReviewersInfoDetails reviewersInfoCollection = null;
            try
            {
                string sserviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(sserviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);


                    // The parameter is sent as the "requestId" query value of the reviewers
                    // endpoint.
                    string sreviewItemInfo = sserviceAddress + "/Services/ReviewManagementService.svc/reviews/reviewersresponse?requestId=" + reqReviewrWorkItemId.ToString();
                    HttpResponseMessage response = client.GetAsync(sreviewItemInfo).Result;


                    if (response.IsSuccessStatusCode)
                    {
                        reviewersInfoCollection = await response.Content.ReadAsAsync<ReviewersInfoDetails>();
                        if (reviewersInfoCollection == null)
                        {
                            // Called only when the parsed body is null; the error branch below is
                            // where a failed status is turned into a logged exception.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (this.mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(this.mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                Exception baseEx = (ex.InnerException != null) ? ex.InnerException : ex;
                DebugLogger.LogError(baseEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.GetReviewersInfo(): End");
            return reviewersInfoCollection;
        }

        //-----------------------------------------------------------------------------------------
        /// <summary>
        /// Gets the review items under a reviews request.
        /// </summary>
        /// <returns></returns>
        private async Task<WorkItemInfoCollection>
            GetRevieweItems(int reqReviewrWorkItemId)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetRevieweItems(): Start");
            // Null unless the review items endpoint returns a parsed collection; failures are
            // logged and swallowed like the other fetch methods.
            WorkItemInfoCollection revieweItems = null;
            try
            {
                string sserviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(sserviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);


                    // The request work item id is passed as "reqWorkItemId" in the query string.
                    string sreviewItemInfo = sserviceAddress + "/Services/ReviewManagementService.svc/reviews/getreviewitems?reqWorkItemId=" + reqReviewrWorkItemId.ToString();
                    HttpResponseMessage response = client.GetAsync(sreviewItemInfo).Result;


                    if (response.IsSuccessStatusCode)
                    {
                        revieweItems = await response.Content.ReadAsAsync<WorkItemInfoCollection>();
                        if (revieweItems == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (this.mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(this.mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                Exception baseEx = (ex.InnerException != null) ? ex.InnerException : ex;
                DebugLogger.LogError(baseEx);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.GetRevieweItems(): End");
            return revieweItems;
        }
        #endregion Server Access Methods

        public void SetSelectedTab()
        {
            // Sets SelectedTab to this area's tab constant so shared code can tell which tab is
            // active.
            this.SelectedTab = CONST_REVIEWMNGT_TAB_STRING;
        }

        #region Session Accessors

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the work items info.
        /// </summary>
        /// <value>The work items collection.</value>
        private Dictionary<int, WorkItemInfo> WorkItemsInfo
        {
            get
            {
                // Reads the int-keyed work item dictionary from the session; a missing key or a
                // value of another type both give null, so callers cannot tell the two apart.
                object sessionWorkItemsInfoValue = Session[SESSION_WORK_ITEMS_INFO];
                if (sessionWorkItemsInfoValue != null &&
                    sessionWorkItemsInfoValue is Dictionary<int, WorkItemInfo>)
                {
                    return sessionWorkItemsInfoValue as Dictionary<int, WorkItemInfo>;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Assigning null stores null under the key, which the getter then reports as null.
                Session[SESSION_WORK_ITEMS_INFO] = value;
            }
        }
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Gets the response custom states.
        /// </summary>
        /// <value>The response custom states.</value>
        private List<string> ResponseCustomStatesInfo
        {
            get
            {
                // Derives a plain name list from the cached ConfigField list on every read, so it
                // reflects whatever GetResponseCustomStateCollectionFromAdminPanel last stored.
                var configureCustomStates = this.ResponseCustomStatesInfoObject;
                List<string> sessionReviewResponseCustomStatesInfoValue = null;
                // Returns null, not an empty list, when nothing is cached or the cache is empty;
                // if every entry is skipped below, the result is an empty list instead.
                if (configureCustomStates != null && configureCustomStates.Count > 0)
                {
                    sessionReviewResponseCustomStatesInfoValue = new List<string>();
                    for (int a = 0; a < configureCustomStates.Count; a++)
                    {
                        // Null entries and entries with a null or empty Name are skipped, and
                        // order is kept. For example, [A, null, "", C] becomes ["A", "C"].
                        if (configureCustomStates[a] != null && !String.IsNullOrEmpty(configureCustomStates[a].Name))
                        {
                            sessionReviewResponseCustomStatesInfoValue.Add(configureCustomStates[a].Name);
                        }
                    }
                }
                return sessionReviewResponseCustomStatesInfoValue;
            }
        }

        private List<ConfigField> ResponseCustomStatesInfoObject
        {
            get
            {
                // The as-cast yields null for a missing key or a value of another type, so both
                // cases return null.
                List<ConfigField> sessionReviewResponseCustomStatesInfoObject = Session[SESSION_RESP_CUSTOM_STATES_INFO]
                    as List<ConfigField>;
                if (sessionReviewResponseCustomStatesInfoObject != null)
                {
                    return sessionReviewResponseCustomStatesInfoObject;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                Session[SESSION_RESP_CUSTOM_STATES_INFO] = value;
            }
        }

        //----------------------------------------------------------------
        /// <summary>
        /// Gets or sets the is show review response action.
        /// </summary>
        /// <value>The response action.</value>
        private bool IsShowReviewResponseAction
        {
            get
            {
                // Defaults to true when nothing is stored, so response actions show until code
                // explicitly stores false.
                bool sessionShowResponseActionValue = true;
                if (Session[SESSION_SHOW_REVIEW_RESPONSE_ACTIONS] != null)
                {
                    // Convert.ToBoolean is used because the session holds the value as object; the
                    // setter below always stores a bool.
                    sessionShowResponseActionValue = Convert.ToBoolean(Session[SESSION_SHOW_REVIEW_RESPONSE_ACTIONS]);
                }
                return sessionShowResponseActionValue;
            }
            set
            {
                Session[SESSION_SHOW_REVIEW_RESPONSE_ACTIONS] = value;
            }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the my expired reviews info.
        /// </summary>
        /// <value>The my expired reviews collection.</value>
        private Dictionary<string, Dictionary<string, List<ReviewRequestInfo>>> MyExpiredReviewItemsInfo
        {
            get
            {
                // Holds a two-level string-keyed dictionary of expired review requests, and
                // returns null when absent or of another type.
                object sessionMyExpiredReviewItemsInfoValue = Session[SESSION_MY_EXPIRED_REVIEW_ITEMS_INFO];
                if (sessionMyExpiredReviewItemsInfoValue != null &&
                    sessionMyExpiredReviewItemsInfoValue is Dictionary<string, Dictionary<string, List<ReviewRequestInfo>>>)
                {
                    return sessionMyExpiredReviewItemsInfoValue as Dictionary<string, Dictionary<string, List<ReviewRequestInfo>>>;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                Session[SESSION_MY_EXPIRED_REVIEW_ITEMS_INFO] = value;
            }
        }
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the my review items info.
        /// </summary>
        /// <value>The my reviews collection.</value>
        private Dictionary<string, Dictionary<string, List<ReviewRequestInfo>>> MyReviewItemsInfo
        {
            get
            {
                // Same two-level string-keyed shape as the expired reviews, stored under its own
                // session key.
                object sessionMyReviewItemsInfoValue = Session[SESSION_MY_REVIEW_ITEMS_INFO];
                if (sessionMyReviewItemsInfoValue != null &&
                    sessionMyReviewItemsInfoValue is Dictionary<string, Dictionary<string, List<ReviewRequestInfo>>>)
                {
                    return sessionMyReviewItemsInfoValue as Dictionary<string, Dictionary<string, List<ReviewRequestInfo>>>;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                Session[SESSION_MY_REVIEW_ITEMS_INFO] = value;
            }
        }
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the assignedTo me items info.
        /// </summary>
        /// <value>The assignedTo me collection.</value>
        private Dictionary<string, Dictionary<string, List<ReviewRequestInfo>>> AssignedToMeItemsInfo
        {
            get
            {
                // Same shape again, under the assigned-to-me session key, so the three lists are
                // cached separately.
                object sessionAssignedToMeItemsInfoValue = Session[SESSION_ASSIGNED_TO_ME_ITEMS_INFO];
                if (sessionAssignedToMeItemsInfoValue != null &&
                    sessionAssignedToMeItemsInfoValue is Dictionary<string, Dictionary<string, List<ReviewRequestInfo>>>)
                {
                    return sessionAssignedToMeItemsInfoValue as Dictionary<string, Dictionary<string, List<ReviewRequestInfo>>>;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                Session[SESSION_ASSIGNED_TO_ME_ITEMS_INFO] = value;
            }
        }
        public List<ReviewRequestInfo> MyExpiredReviewRequestInfoCollection
        {
            // Reading and writing go through GetMyExpiredReviewItemsInfoSession and
            // SetMyExpiredReviewItemsInfoSession, so this flat list is a view over session data
            // rather than a field.
            get
            {
                return GetMyExpiredReviewItemsInfoSession();
            }
            set
            {
                SetMyExpiredReviewItemsInfoSession(value);
            }
        }


        public List<ReviewRequestInfo> MyReviewRequestInfoCollection
        {
            // Delegates to GetRequestReviewItemsInfoSession and SetRequestReviewItemsInfoSession;
            // no value is held on the controller itself.
            get
            {
                return GetRequestReviewItemsInfoSession();
            }
            set
            {
                SetRequestReviewItemsInfoSession(value);
            }
        }

        public List<ReviewRequestInfo> AssignToMeReviewRequestInfoCollection
        {
            // Delegates to GetAssignedToMeItemsInfoSession and SetAssignedToMeItemsInfoSession in
            // the same way.
            get
            {
                return GetAssignedToMeItemsInfoSession();
            }
            set
            {
                SetAssignedToMeItemsInfoSession(value);
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the revision range info session.
        /// </summary>
        /// <value>The revision range info session.</value>
        private Dictionary<int, List<RevisionInfo>> RevisionRangeInfoSession
        {
            get
            {
                // The int-keyed dictionary of revision lists for all work items in this session;
                // null when nothing has been stored yet.
                object sessionRevisionRangeInfo = Session[SESSION_WORKITEM_REVISION_RANGE_INFO];
                if (sessionRevisionRangeInfo != null &&
                    sessionRevisionRangeInfo is Dictionary<int, List<RevisionInfo>>)
                {
                    return sessionRevisionRangeInfo as Dictionary<int, List<RevisionInfo>>;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                Session[SESSION_WORKITEM_REVISION_RANGE_INFO] = value;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Gets the current workitem's revision range info session.
        /// </summary>
        /// <value>The range info session.</value>
        private List<RevisionInfo> GetRevisionRangeInfoSession(int workitemId)
        {
            List<RevisionInfo> revisionRangeInfo = null;
            // Ids of zero or below, a missing dictionary and an absent id all give null. Each
            // check reads the session property again, so the dictionary is looked up up to three
            // times.
            if (workitemId > 0
                && this.RevisionRangeInfoSession != null
                && this.RevisionRangeInfoSession.ContainsKey(workitemId))
            {
                revisionRangeInfo = RevisionRangeInfoSession[workitemId];
            }
            return revisionRangeInfo;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the update range info session.
        /// </summary>
        /// <value>The update range info session.</value>
        private Dictionary<int, List<UpdateIdInfo>> UpdateRangeInfoSession
        {
            get
            {
                object sessionUpdateRangeInfo = Session[SESSION_WORKITEM_UPDATE_RANGE_INFO];
                if (sessionUpdateRangeInfo != null &&
                    sessionUpdateRangeInfo is Dictionary<int, List<UpdateIdInfo>>)
                {
                    return sessionUpdateRangeInfo as Dictionary<int, List<UpdateIdInfo>>;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                Session[SESSION_WORKITEM_UPDATE_RANGE_INFO] = value;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Gets the current workitem's update range info session.
        /// </summary>
        /// <value>The update range info session.</value>
        private List<UpdateIdInfo> GetUpdateRangeInfoSession(int workitemId)
        {
            List<UpdateIdInfo> updateRangeInfo = null;
            if (workitemId > 0
                && this.UpdateRangeInfoSession != null
                && this.UpdateRangeInfoSession.ContainsKey(workitemId))
            {
                updateRangeInfo = UpdateRangeInfoSession[workitemId];
            }
            return updateRangeInfo;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Sets the current workitems revision range info session.
        /// </summary>
        /// <param name="workitemId">The workitem id.</param>
        /// <param name="revisionInfo">The revision info.</param>
        private void SetRevisionRangeInfoSession(int workitemId, List<RevisionInfo> revisionInfo)
        {
            // Ids of zero or below are ignored silently. For example, (0, list) changes nothing.
            if (workitemId <= 0)
            {
                return;
            }

            // A null list means "forget this work item": the entry is removed if present, and the
            // dictionary itself stays in the session even when it becomes empty.
            if (revisionInfo == null)
            {
                if (this.RevisionRangeInfoSession != null
                    && this.RevisionRangeInfoSession.ContainsKey(workitemId))
                {
                    this.RevisionRangeInfoSession.Remove(workitemId);
                }
            }
            else
            {
                // The first store creates the dictionary and writes it to the session. For
                // example, (42, list) with nothing cached stores {42: list}, and a later (42,
                // null) leaves an empty dictionary.
                if (this.RevisionRangeInfoSession == null)
                {
                    Dictionary<int, List<RevisionInfo>> sessionData = new Dictionary<int, List<RevisionInfo>>();
                    sessionData.Add(workitemId, revisionInfo);
                    this.RevisionRangeInfoSession = sessionData;
                }
                else if (this.RevisionRangeInfoSession.ContainsKey(workitemId))
                {
                    this.RevisionRangeInfoSession[workitemId] = revisionInfo;
                }
                else
                {
                    this.RevisionRangeInfoSession.Add(workitemId, revisionInfo);
                }
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Sets the current workitems update id info session.
        /// </summary>
        /// <param name="workitemId">The workitem id.</param>
        /// <param name="updateInfo">The updateId info.</param>
        private void SetUpdateRangeInfoSession(int workitemId, List<UpdateIdInfo> updateInfo)
        {
            // Same rules as SetRevisionRangeInfoSession but for update id lists: ids of zero or
            // below are ignored, and null removes the entry.
            if (workitemId <= 0)
            {
                return;
            }

            if (updateInfo == null)
            {
                if (this.UpdateRangeInfoSession != null
                    && this.UpdateRangeInfoSession.ContainsKey(workitemId))
                {
                    this.UpdateRangeInfoSession.Remove(workitemId);
                }
            }
            else
            {
                // Creates and stores the dictionary on first use; afterwards the dictionary read
                // from the session is updated in place.
                if (this.UpdateRangeInfoSession == null)
                {
                    Dictionary<int, List<UpdateIdInfo>> sessionData = new Dictionary<int, List<UpdateIdInfo>>();
                    sessionData.Add(workitemId, updateInfo);
                    this.UpdateRangeInfoSession = sessionData;
                }
                else if (this.UpdateRangeInfoSession.ContainsKey(workitemId))
                {
                    this.UpdateRangeInfoSession[workitemId] = updateInfo;
                }
                else
                {
                    this.UpdateRangeInfoSession.Add(workitemId, updateInfo);
                }
            }
        }
        //-----------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the workitem revision response info session.
        /// </summary>
        /// <value>The revision response info session.</value>
        private Dictionary<int, RevisionResponseStatusInfo> RevisionResponseInfoSession
        {
            get
            {
                // Holds at most one RevisionResponseStatusInfo per work item id; null when absent
                // or of another type.
                object sessionRevisionResponseInfo = Session[SESSION_WORKITEM_REVISION_RESPONSE_INFO];
                if(sessionRevisionResponseInfo != null &&
                    sessionRevisionResponseInfo is Dictionary<int, RevisionResponseStatusInfo>)
                {
                    return sessionRevisionResponseInfo as Dictionary<int, RevisionResponseStatusInfo>;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                Session[SESSION_WORKITEM_REVISION_RESPONSE_INFO] = value;
            }
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the workitem update response info session.
        /// </summary>
        /// <value>The update response info session.</value>
        private Dictionary<int, UpdateResponseStatusInfo> UpdateResponseInfoSession
        {
            get
            {
                // The update-side counterpart of the revision response cache, under its own
                // session key.
                object sessionUpdateResponseInfo = Session[SESSION_WORKITEM_UPDATE_RESPONSE_INFO];
                if (sessionUpdateResponseInfo != null &&
                    sessionUpdateResponseInfo is Dictionary<int, UpdateResponseStatusInfo>)
                {
                    return sessionUpdateResponseInfo as Dictionary<int, UpdateResponseStatusInfo>;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                Session[SESSION_WORKITEM_UPDATE_RESPONSE_INFO] = value;
            }
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Gets the workitem revision response info session.
        /// </summary>
        /// <value>The revision response info session.</value>
        private RevisionResponseStatusInfo GetRevisionResponseInfoSession(int workitemId)
        {
            RevisionResponseStatusInfo revisionResponseInfo = null;
            // Returns null for ids of zero or below or for an id with no stored status.
            if (workitemId > 0
                && this.RevisionResponseInfoSession != null
                && this.RevisionResponseInfoSession.ContainsKey(workitemId))
            {
                revisionResponseInfo = RevisionResponseInfoSession[workitemId];
            }
            return revisionResponseInfo;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Gets the workitem update response info session.
        /// </summary>
        /// <value>The update response info session.</value>
        private UpdateResponseStatusInfo GetUpdateResponseInfoSession(int workitemId)
        {
            UpdateResponseStatusInfo updateResponseInfo = null;
            // Same lookup rules as the revision response getter, applied to update response
            // status.
            if (workitemId > 0
                && this.UpdateResponseInfoSession != null
                && this.UpdateResponseInfoSession.ContainsKey(workitemId))
            {
                updateResponseInfo = UpdateResponseInfoSession[workitemId];
            }
            return updateResponseInfo;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Sets the workitem revision response info session.
        /// </summary>
        /// <value>The revision response info session.</value>
        private void SetRevisionResponseInfoSession(int workitemId, RevisionResponseStatusInfo revisionInfo)
        {
            // Ids of zero or below are ignored; a null status removes the stored entry, and any
            // other value adds or overwrites it.
            if (workitemId <= 0)
            {
                return;
            }

            if (revisionInfo == null)
            {
                if (this.RevisionResponseInfoSession != null
                    && this.RevisionResponseInfoSession.ContainsKey(workitemId))
                {
                    this.RevisionResponseInfoSession.Remove(workitemId);
                }
            }
            else
            {
                // On the first store the dictionary is created with this single entry and written
                // to the session.
                if (this.RevisionResponseInfoSession == null)
                {
                    Dictionary<int, RevisionResponseStatusInfo> sessionData = new Dictionary<int, RevisionResponseStatusInfo>();
                    sessionData.Add(workitemId, revisionInfo);
                    this.RevisionResponseInfoSession = sessionData;
                }
                else if (this.RevisionResponseInfoSession.ContainsKey(workitemId))
                {
                    this.RevisionResponseInfoSession[workitemId] = revisionInfo;
                }
                else
                {
                    this.RevisionResponseInfoSession.Add(workitemId, revisionInfo);
                }
            }
        }



        //-----------------------------------------------------------------------
        /// <summary>
        /// Sets the workitem update response info session.
        /// </summary>
        /// <value>The update response info session.</value>
        private void SetUpdateResponseInfoSession(int workitemId, UpdateResponseStatusInfo updateInfo)
        {
            // Mirrors SetRevisionResponseInfoSession for update response status, with the same id
            // and null rules.
            if (workitemId <= 0)
            {
                return;
            }

            if (updateInfo == null)
            {
                if (this.UpdateResponseInfoSession != null
                    && this.UpdateResponseInfoSession.ContainsKey(workitemId))
                {
                    this.UpdateResponseInfoSession.Remove(workitemId);
                }
            }
            else
            {
                // Creates the session dictionary when absent; otherwise replaces or adds the entry
                // in place.
                if (this.UpdateResponseInfoSession == null)
                {
                    Dictionary<int, UpdateResponseStatusInfo> sessionData = new Dictionary<int, UpdateResponseStatusInfo>();
                    sessionData.Add(workitemId, updateInfo);
                    this.UpdateResponseInfoSession = sessionData;
                }
                else if (this.UpdateResponseInfoSession.ContainsKey(workitemId))
                {
                    this.UpdateResponseInfoSession[workitemId] = updateInfo;
                }
                else
                {
                    this.UpdateResponseInfoSession.Add(workitemId, updateInfo);
                }
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Gets the review response attribute filter session.
        /// </summary>
        /// <value>The review attribute filter session.</value>
        private ReviewResponseFieldFilter ReviewResponseFieldFilterSession
        {
            get
            {
                // The as-cast gives null for a missing key or a value of another type.
                ReviewResponseFieldFilter reviewResponseFieldFilter =
                    Session[SESSION_REVIEW_RESPONSE_FIELD_FILTER] as ReviewResponseFieldFilter;
                if (reviewResponseFieldFilter != null)
                {
                    // Every read pushes the current configured response state names into the
                    // filter. If the states were never fetched or came back empty,
                    // ResponseCustomStatesInfo passes null here.
                    reviewResponseFieldFilter.SetResponseActionsOfConfiguration(this.ResponseCustomStatesInfo);
                }

                return reviewResponseFieldFilter;
            }
            set
            {
                Session[SESSION_REVIEW_RESPONSE_FIELD_FILTER] = value;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the Area path filter session.
        /// </summary>
        /// <value>The area path filter session.</value>
        private Dictionary<string, AreaPathFilter> AreaPathFilterSession
        {
            get
            {
                // A string-keyed dictionary of area path filters; null when absent or stored as
                // another type.
                object sessionAreaPathFilterInfo = Session[SESSION_AREA_PATH_FILTER_INFO];
                if (sessionAreaPathFilterInfo != null &&
                    sessionAreaPathFilterInfo is Dictionary<string, AreaPathFilter>)
                {
                    return sessionAreaPathFilterInfo as Dictionary<string, AreaPathFilter>;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                Session[SESSION_AREA_PATH_FILTER_INFO] = value;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the Selected Team Guid.
        /// </summary>
        /// <value>The selected team guid.</value>
        private string SelectedTeamGuid
        {
            get
            {
                // Only a string value counts; any other stored type reads as null.
                object sessionSelectedTeamInfo = Session[SESSION_SELECTED_TEAM_INFO];
                if (sessionSelectedTeamInfo != null &&
                    sessionSelectedTeamInfo is string)
                {
                    return sessionSelectedTeamInfo as string;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Storing null clears the selection as far as the getter is concerned.
                Session[SESSION_SELECTED_TEAM_INFO] = value;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the area path filter info.
        /// </summary>
        public AreaPathFilter AreaPathFilterInfo
        {
            get
            {
                // Goes through GetAreaPathFilterInfoSession and SetAreaPathFilterInfoSession
                // instead of reading AreaPathFilterSession directly.
                return GetAreaPathFilterInfoSession();
            }
            set
            {
                SetAreaPathFilterInfoSession(value);
            }
        }

        public WorkItemInfoCollection FoundWorkitemInfoCollection
        {
            get
            {
                // Uses a direct cast, so a missing key gives null but a value of another type
                // throws InvalidCastException, unlike the as-based accessors above.
                return (WorkItemInfoCollection)Session[SESSION_FOUND_WORKITEM_INFO_COLLECTION];
            }
            set { Session[SESSION_FOUND_WORKITEM_INFO_COLLECTION] = value; }
        }

        #endregion // Session Accessors
        /// <summary>
        /// this is when workitem is created, exactly upon
        /// creating and just before saving it on the server side which means the database.
        /// This is designed for pre-processing before create.
        /// This component always lets the creation go on.
        /// </summary>
        /// <param name="wiType"></param>
        /// <param name="wiTitle"></param>
        /// <param name="customData"></param>
        /// <returns></returns>
        public OperationResult BeforeCreateWorkItem(string wiType, string wiTitle, string customData)
        {
            // The arguments are not inspected; every call returns a Success result, so creation is
            // never blocked here.
            return new OperationResult(OperationStatusTypes.Success);
        }
    }
}
