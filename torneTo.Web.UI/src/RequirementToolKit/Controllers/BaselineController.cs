using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.RequirementToolKit.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using Newtonsoft.Json;
#region Syncfusion NameSpace
using Syncfusion.XlsIO;
#endregion

namespace torneTo.Web.UI.RequirementToolKit.Controllers
{
    public partial class BaselineController : BaseController, ISearchableComponent, ICountableComponent, IFileManagement, IWIManagment, IJobManagement, ISmartReportGenerator, IProjectConnection, IBaselineComponent, ICopyWorkItem
    {
        /// <summary>
        /// These names are keys for per-user stored state. Renaming one loses whatever is already
        /// stored under the old key.
        /// </summary>
        private const string SESSION_OPENNED_BASELINE_LABEL = "OpennedBaselineLabel";
        private const string SESSION_OPENNED_BASELINE = "OpennedBaseline";
        private const string SESSION_COMPARED_BASELINE = "ComparedBaseline";
        private const string SESSION_COMPARED_BASELINE_TYPE = "ComparedBaselineType";
        private const string SESSION_COMPARED_WORKITEMS = "ComparedWorkItems";
        private const string SESSION_ALL_BASELINES = "AllBaselines";
        private const string SESSION_DIFFENCE_REPORT_OUTPUT = "Differencereportoutput";
        private const string SESSION_OPENNED_BASELINE_COLLECTION = "BaselineNameCollection";


        private const string SESSION_VIEW_TYPE_STATE = "ViewTypeState";
        private const string SESSION_COPY_BASELINE_NAME = "CopyBaselineName";
        /// <summary>
        /// Key for the counter of comparison calls kept between requests.
        /// </summary>
        private const string SESSION_COMPARISION_CALLS_COUNTER = "ComparisionCallCounter";
        private const string SESSION_FOUND_WORKITEM_INFO_COLLECTION = "FoundWorkitemInfoCollection";

        /// <summary>
        /// Message text for the case where no token key is available.
        /// </summary>
        private const string CONST_MESSAGE_EMPTY_TOKEN_KEY = "Token key empty";
        private const string CONST_COMPARE_CURRENT = "CompareCurrent";

        private void UpdateFoundWorkItemsCollection(WorkItemInfoCollection workItemCollection)
        {
            DebugLogger.LogStart("Baseline Controller", "UpdateFoundWorkItemsCollection");
            try
            {
                // Only entries whose WorkItemId is not already in FoundWorkitemInfoCollection are
                // kept, so reloading a page does not add a second copy of an item already found.
                // The check is against the existing collection only, not within the incoming
                // batch. For example, existing ids {1, 2} and incoming {2, 3} add just 3.
                List<WorkItemInfo> wists = workItemCollection.Where(wic => (FoundWorkitemInfoCollection.Any(fwi => fwi.WorkItemId == wic.WorkItemId) == false)).ToList();
                FoundWorkitemInfoCollection.AddRange(wists);
            }
            catch (Exception ex)
            {
                // A failure is logged and not rethrown, so callers go on with whatever the found
                // collection held before the call.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("BaselineController", "UpdateFoundWorkItemsCollection");
        }

        /// <summary>
        /// A pipe-separated tab descriptor. The field order is fixed and read by position, so
        /// fields must not be reordered.
        /// </summary>
        private const string CONST_BASELINE_TAB_STRING = "BASELINING|RequirementToolkit|Baseline|ViewBaselines|ig-baslining-container|torneTo.Web.Baseline";

        private const string SESSION_RELATIVE_SERVER_PATH = "RelativeServerPath";

        /// <summary>
        /// Returns null when the request or deserialization fails, so callers must handle null
        /// rather than catch an exception. shouldGetUpdateID and useCacheUpdates are passed through
        /// as query flags to the service.
        /// </summary>
        private async Task<WorkItemInfoCollection> GetWorkItemsByIds(List<int> workItemIds, bool shouldGetUpdateID = false, bool useCacheUpdates = true)
        {
            DebugLogger.LogDebug("BaselineController.GetWorkItemsByIds(): Start");
            WorkItemInfoCollection wics = null;
            try
            {
                string uri = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(uri);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    HttpResponseMessage response =
                        client.PostAsJsonAsync($"{uri}/Services/BaselineService.svc/workitemsbyids?shouldGetUpdateID={shouldGetUpdateID}&useCacheUpdates={useCacheUpdates}", workItemIds).Result;
                    // This throws on any non-success status, so the IsSuccessStatusCode branch
                    // below is only reached for success codes.
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        wics = await response.Content.ReadAsAsync<WorkItemInfoCollection>();
                    }
                }
            }
            catch (AggregateException ae)
            {
                // The inner exception carries the real cause; the wrapper is logged only when
                // there is no inner one.
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogDebug("BaselineController.GetWorkItemsByIds(): End");
            return wics;
        }

        /// <summary>
        /// Holds the last failure seen by GetBaseline or GetAllBaselines, so a caller that gets
        /// null back can inspect why. It is only overwritten on failure, so after a success it may
        /// still hold an older error.
        /// </summary>
        private Exception mLastException = null;
        private async Task<Baseline> GetBaseline(string label)
        {
        #region log initial information
            DebugLogger.LogDebug("BaselineController.GetBaseline(): Start");
            #endregion
            Baseline baseline = null;
            // The label goes into a query string, so it is encoded first. Characters such as '&'
            // or '#' in a baseline name would otherwise split or cut off the label parameter.
            label = HttpUtility.UrlEncode(label);
            DebugLogger.LogDebug("BaselineRelInfoLogging:BaselineRelPAth Encoded Value: " + label);
            try
            {
                string uri = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(uri);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    HttpResponseMessage response =
                        client.GetAsync($"{uri}/Services/BaselineService.svc/tfsbaselines/baseline?label={label}&tzoffset={UserTimeZoneOffset}").Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        baseline = await response.Content.ReadAsAsync<Baseline>();
                    }
                }
            }
            catch (AggregateException ae)
            {
                // The failure is recorded in mLastException before it is logged. The method still
                // returns null, so callers that want the cause must read this field.
                mLastException = ae.InnerException ?? ae;
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception e)
            {
                mLastException = e;
                DebugLogger.LogError(e);
            }
            DebugLogger.LogDebug("BaselineController.GetBaseline(): End");
            return baseline;
        }

        public const string CONST_BL_FILETYPE = "Baselining";

        private const string CONST_SMARTWORD_REPORT_FILE_KEY = "bl-sw-report-";

        private const string CONST_BL_COMPONENT_NAME = "torneToWebBaseline";

        private const string CONST_BASELINE_REL_INFO_LOGGING = "BaselineRelInfoLogging:";
        private const string BASELINE_COMPARE_PAGE_ID = "BaselineComparePageId";
        private const string BASELINE_COMPARE_JOB_ID = "BaselineCompareJobId";
        private const string BASELINE_COMPARE_JOB_COMPLETED = "BaselineCompareJobCompleted";
        /// <summary>
        /// This prefix and the page-size prefix end in ':' because an identifier is appended to
        /// form a full key.
        /// </summary>
        private const string CURRENT_BASELINE_COMPARE_JOB_POOL_KEY = "currentbaselinecomparepoolkey:";
        private const string BASELINE_COMPARE_PAGE_SIZE = "baselinecomparepagesize:";
        /// <summary>
        /// Pipe-separated like CONST_BASELINE_TAB_STRING, with empty fields kept so later values
        /// stay in their positions.
        /// </summary>
        private const string CONST_ADMIN_BASELINE_TAB = "Baseline|RequirementToolkit|Baseline|BaselineAdminSettings||ig-admin-baseline-container|torneTo.Web.Baseline|true|true||true";
        private const string GENERATE_DIFFERENCE_REPORT_OPERATION = "generateReport";
        private const string CREATE_BASELINE_OPERATION = "createBaseline";
        private const string COPY_BASELINE_OPERATION = "copyBaseline";
        private const string CONST_BASELINE_ERROR_MESSAGE = "Baseline is either renamed or does not exist on server.";

        /// <summary>
        /// Lists every baseline visible to the given token, using the caller's token rather than
        /// TokenKey. Returns null on failure and records the cause in mLastException.
        /// </summary>
        private async Task<ScItemCollection> GetAllBaselines(string tokenKey, float userTimeZoneOffset)
        {
        DebugLogger.LogDebug("BaselineController.GetAllBaselines(): Start");
            ScItemCollection baselineInfoCollection = null;
            try
            {
                string uri = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(uri);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    HttpResponseMessage response =
                        client.GetAsync($"{uri}/Services/BaselineService.svc/tfsbaselines?tzoffset={userTimeZoneOffset}").Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        baselineInfoCollection = await response.Content.ReadAsAsync<ScItemCollection>();
                    }
                }
            }
            catch (AggregateException ae)
            {
                mLastException = ae.InnerException ?? ae;
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception e)
            {
                mLastException = e;
                DebugLogger.LogError(e);
            }
            DebugLogger.LogDebug("BaselineController.GetAllBaselines(): End");
            return baselineInfoCollection;
        }

        /// <summary>
        /// Same request as the overload above, plus a secondaryProjectGuid header, so the service
        /// lists baselines of that project instead of the token's own.
        /// </summary>
        private async Task<ScItemCollection> GetAllBaselines(string tokenKey, float userTimeZoneOffset,
                                                                string secondaryProjectGuid)
        {
            DebugLogger.LogDebug("BaselineController.GetAllBaselines(): Start");
            ScItemCollection baselineInfoCollection = null;
            try
            {
                string uri = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(uri);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    // This header is added only in this overload. Passing null here would make the
                    // header call throw, and that exception lands in the catch below.
                    client.DefaultRequestHeaders.Add("secondaryProjectGuid", secondaryProjectGuid);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    HttpResponseMessage response =
                        client.GetAsync($"{uri}/Services/BaselineService.svc/tfsbaselines?tzoffset={userTimeZoneOffset}").Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        // The body is read as a string and deserialized through CommonUtility
                        // rather than ReadAsAsync. The result type is the same as in the other
                        // overload.
                        baselineInfoCollection = CommonUtility.Deserialize<ScItemCollection>(response.Content.ReadAsStringAsync().Result);
                    }
                }
            }
            catch (AggregateException ae)
            {
                mLastException = ae.InnerException ?? ae;
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception e)
            {
                mLastException = e;
                DebugLogger.LogError(e);
            }
            DebugLogger.LogDebug("BaselineController.GetAllBaselines(): End");
            return baselineInfoCollection;
        }


        /// <summary>
        /// According to the new requirement, the baselines are fixed for the current ontext of connection.
        /// current context is set to TFS url + Project Collection URI + Project URI + Team URI (TFS url + ProjectCollectionName +ProjectName +teamName)
        /// 
        /// Some Observations:
        /// Why Project URI? Can't we add new baseline after creating a new project in Project collection? 
        /// The current behavior is where ever we need to set type int the connection settings and reload the project collection URI, 
        /// and json for baseline is restored with no history of operations and with the type as Project Collection URI. 
        /// Hence the user perceives that baselines are totally different are different because he/she can perceive the change in connection settings.
        /// //// THis behavior can be removed and we can do this only one level i.e. project,
        /// but if this is done and later we create a new project in same project collection, 
        /// we won't be able to see baselines created on old project of older project collection and new one equivlent to this.
        /// Hence,we need to select Project URI level.  ////
        /// </summary>
        /// <param name="value"></param>
        private void SetAllBaselinesCollection(ScItemCollection value)
        {
            // The outer cache key is the server URL alone when a ProjectUri configuration state
            // exists, and server URL + "/" + collection name otherwise. GetAllBaselinesCollection
            // must build the same key, or lookups miss.
            string projectCollectionURI = string.Empty;
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ProjectUri))
            {
                projectCollectionURI = this.TfsServerURL;
            }
            else
            {
                projectCollectionURI = this.TfsServerURL + "/" + this.ProjectCollectionName;
            }

            // The cache is keyed in two levels: the collection key maps to per-project entries
            // keyed by ProjectUri followed by TeamName, or by ProjectUri alone when there is no
            // team. For example, ProjectUri "P" and team "T" give the inner key "PT".
            var allBaselinesTemp = AllBaselines;
            if (allBaselinesTemp == null)
            {
                // This is the first store for the session, so both levels are created with this
                // one entry.
                allBaselinesTemp = new Dictionary<string, Dictionary<string, ScItemCollection>>();
                var collectionLevelBaselines = new Dictionary<string, ScItemCollection>();
                collectionLevelBaselines.Add(this.ProjectUri + (string.IsNullOrEmpty(this.TeamName) ? string.Empty : this.TeamName),
                    value);
                allBaselinesTemp.Add(projectCollectionURI, collectionLevelBaselines);
            }
            else
            {
                if (allBaselinesTemp.ContainsKey(projectCollectionURI))
                {
                    var collectionLevelBaselines = allBaselinesTemp[projectCollectionURI];
                    if (collectionLevelBaselines.ContainsKey(this.ProjectUri + (string.IsNullOrEmpty(this.TeamName) ? string.Empty : this.TeamName)))
                    {
                        // An existing entry for the same project and team is replaced, never
                        // merged, so value must be the complete list.
                        collectionLevelBaselines[this.ProjectUri + (string.IsNullOrEmpty(this.TeamName) ? string.Empty : this.TeamName)] = value;
                    }
                    else
                    {
                        collectionLevelBaselines.Add(this.ProjectUri + (string.IsNullOrEmpty(this.TeamName) ? string.Empty : this.TeamName), value);
                    }

                }
                else
                {
                    var collectionLevelBaselines = new Dictionary<string, ScItemCollection>();
                    collectionLevelBaselines.Add(this.ProjectUri + (string.IsNullOrEmpty(this.TeamName) ? string.Empty : this.TeamName)
                        , value);
                    allBaselinesTemp.Add(projectCollectionURI, collectionLevelBaselines);
                }
            }
            // The local copy is assigned back to AllBaselines so the property setter runs and
            // stores the changed dictionary, including a newly created one.
            AllBaselines = allBaselinesTemp;
        }


        /// <summary>
        /// According to the new requirement, the baselines are fixed for the current ontext of connection.
        /// current context is set to TFS url + Project Collection URI + Project URI + Team URI (TFS url + ProjectCollectionName +ProjectName +teamName)
        /// 
        /// Some Observations:
        /// Why Project URI? Can't we add new baseline after creating a new project in Project collection? 
        /// The current behavior is where ever we need to set type int the connection settings and reload the project collection URI, 
        /// and json for baseline is restored with no history of operations and with the type as Project Collection URI. 
        /// Hence the user perceives that baselines are totally different are different because he/she can perceive the change in connection settings.
        /// //// THis behavior can be removed and we can do this only one level i.e. project,
        /// but if this is done and later we create a new project in same project collection, 
        /// we won't be able to see baselines created on old project of older project collection and new one equivlent to this.
        /// Hence,we need to select Project URI level.  ////
        /// </summary>
        private ScItemCollection GetAllBaselinesCollection()
        {
            // The key rule must match SetAllBaselinesCollection exactly: the server URL alone when
            // a ProjectUri state exists, else server URL + "/" + collection name.
            string projectCollectionURI = string.Empty;
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ProjectUri))
            {
                projectCollectionURI = this.TfsServerURL;
            }
            else
            {
                projectCollectionURI = this.TfsServerURL + "/" + this.ProjectCollectionName;
            }
            if (AllBaselines != null && AllBaselines.ContainsKey(projectCollectionURI))
            {
                var collectionLevelBaselines = AllBaselines[projectCollectionURI];
                if (collectionLevelBaselines.ContainsKey(this.ProjectUri + (string.IsNullOrEmpty(this.TeamName) ? string.Empty : this.TeamName)))
                {
                    return collectionLevelBaselines[this.ProjectUri + (string.IsNullOrEmpty(this.TeamName) ? string.Empty : this.TeamName)];
                }
            }
            // Null means nothing is cached for the current server, collection, project and team.
            // Callers then have to fetch the list from the service.
            return null;
        }


        /// <summary>
        /// Fetches one page of differences between the two baselines. A non-empty key replaces
        /// TokenKey, which allows the call to run with a token captured earlier. Returns null on
        /// failure.
        /// </summary>
        private async Task<BaselineWorkItemComparisonResultCollection> GetBaselineComparison(string fBaselineLabel,
            string sBaselineLabel, int pageSize, int pageNumber,
                                        string key = null, bool isContextualComparison = false)
        {
            DebugLogger.LogDebug("BaselineController.GetBaselineComparison(): Start");
            BaselineWorkItemComparisonResultCollection wics = null;
            try
            {
                string tokenKeyTemp = string.Empty;
                if (!string.IsNullOrEmpty(key))
                {
                    tokenKeyTemp = key;
                }
                else
                {
                    tokenKeyTemp = TokenKey;
                }
                string uri = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(uri);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKeyTemp);
                    // Comparisons get 15 minutes, longer than the 10 used for plain fetches,
                    // because the service compares every item on the page.
                    client.Timeout = new TimeSpan(0, 15, 0);
                    HttpResponseMessage response =
                        client.GetAsync($"{uri}/Services/BaselineService.svc/tfsbaselines/compare?fbl={HttpUtility.UrlEncode(fBaselineLabel)}&sbl={HttpUtility.UrlEncode(sBaselineLabel)}&pageNumber={pageNumber}&pageSize={pageSize}&isContextualComparison={isContextualComparison}").Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        wics = await response.Content.ReadAsAsync<BaselineWorkItemComparisonResultCollection>();
                    }
                }
            }
            catch (AggregateException ae)
            {
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogDebug("BaselineController.GetBaselineComparison(): End");
            return wics;
        }

        /// <summary>
        /// Returns -1 when the request fails, so a failure can be told apart from a real count of
        /// zero.
        /// </summary>
        private async Task<int> GetBaselineComparisonCount(string fBaselineLabel,
          string sBaselineLabel)
        {
            #region log operation information
            DebugLogger.LogDebug("BaselineController.GetBaselineComparisonCount(): Start");
            #endregion
            int count = -1;
            try
            {
                string uri = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(uri);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 15, 0);
                    HttpResponseMessage response =
                        client.GetAsync($"{uri}/Services/BaselineService.svc/tfsbaselines/baselinecomparecount?fbl={HttpUtility.UrlEncode(fBaselineLabel)}&sbl={HttpUtility.UrlEncode(sBaselineLabel)}").Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        count = await response.Content.ReadAsAsync<int>();
                    }
                }
            }
            catch (AggregateException ae)
            {
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            #region log operation information
            DebugLogger.LogDebug("BaselineController.GetBaselineComparisonCount(): End");
            #endregion
            return count;
        }


        /// <summary>
        /// Same contract as GetBaselineComparisonCount, with -1 on failure, but asks the query-type
        /// comparison endpoint. The log lines reuse the GetBaselineComparisonCount name.
        /// </summary>
        private async Task<int> GetBaselineComparisonQueryTypeCount(string fBaselineLabel,
         string sBaselineLabel)
        {
        #region log operation information
            DebugLogger.LogDebug("BaselineController.GetBaselineComparisonCount(): Start");
            #endregion
            int count = -1;
            try
            {
                string uri = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(uri);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 15, 0);
                    HttpResponseMessage response =
                        client.GetAsync($"{uri}/Services/BaselineService.svc/tfsbaselines/baselinecomparequerytypecount?fbl={HttpUtility.UrlEncode(fBaselineLabel)}&sbl={HttpUtility.UrlEncode(sBaselineLabel)}").Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        count = await response.Content.ReadAsAsync<int>();
                    }
                }
            }
            catch (AggregateException ae)
            {
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            #region log operation information
            DebugLogger.LogDebug("BaselineController.GetBaselineComparisonCount(): End");
            #endregion
            return count;
        }

        /// <summary>
        /// Query-based variant of GetBaselineComparison. Here an empty or null token falls back to
        /// TokenKey, matching the key handling there.
        /// </summary>
        private async Task<BaselineWorkItemComparisonResultCollection> GetBaselineQueryComparison(string fBaselineLabel,
            string sBaselineLabel, int pageSize, int pageNumber, string token = "", bool isContextualComparison = false)
        {
            DebugLogger.LogDebug("BaselineController.GetBaselineQueryComparison(): Start");
            BaselineWorkItemComparisonResultCollection wics = null;
            try
            {
                string tokenKeyTemp = string.Empty;
                if (string.IsNullOrEmpty(token))
                {
                    tokenKeyTemp = TokenKey;
                }
                else
                {
                    tokenKeyTemp = token;
                }
                string uri = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(uri);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKeyTemp);
                    client.Timeout = new TimeSpan(0, 15, 0);
                    HttpResponseMessage response =
                       client.GetAsync($"{uri}/Services/BaselineService.svc/tfsbaselines/comparebaselinequery?fbl={HttpUtility.UrlEncode(fBaselineLabel)}&sbl={HttpUtility.UrlEncode(sBaselineLabel)}&pageNumber={pageNumber}&pageSize={pageSize}&IsContextualComparison={isContextualComparison}").Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        wics = await response.Content.ReadAsAsync<BaselineWorkItemComparisonResultCollection>();
                    }
                }
            }
            catch (AggregateException ae)
            {
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogDebug("BaselineController.GetBaselineQueryComparison(): End");
            return wics;

        }

        /// <summary>
        /// This function gets the workitem comparison from TFS
        /// with baseline and current state of Workitem
        /// </summary>
        /// <param name="baselineLabel">Label of the Selected Baseline </param>
        /// <param name="pageSize">Number of Workitems to be fetched in one TFS call</param>
        /// <param name="pageNumber">Page Number's Workitems to be fetched</param>
        /// <param name="isContextualComparison">Flag to check weather to compare with Contextual Data </param>
        /// <param name="key">Token key to use; when empty, the current TokenKey is used</param>
        /// <param name="comparedBaselineType">ComapredBaselineType = ' CompareContainer' or 'CompareQuery' or 'CompareCurrent' </param>
        /// <returns>Async task which will ultimately return the Workitem collection that contains the Comparison Result 
        ///         between Current Workitems and Baseline Workitems</returns>
        private async Task<BaselineWorkItemComparisonResultCollection> GetBaselineComparisonWithCurrentState(string baselineLabel, int pageSize, int pageNumber, bool isContextualComparison,
                                                    string key = null, string comparedBaselineType = "")
        {
            DebugLogger.LogDebug("BaselineController.GetBaselineComparisonWithCurrentState(): Start");
            BaselineWorkItemComparisonResultCollection wics = null;
            try
            {
                //API comparewithcurr takes tokenkey as a argument , this function uses forwith it
                //selects tokenkey from key , if it is null assigns the default key i.e TokenKey to it and proceeds with the 
                //API call.
                string tokenKeyTemp = string.Empty;
                if (!string.IsNullOrEmpty(key))
                {
                    tokenKeyTemp = key;
                }
                else
                {
                    tokenKeyTemp = TokenKey;
                }

                //Url of the API!
                string uri = ConfigurationManager.AppSettings["ServiceAddress"];

                //HttpClient is a class , that provides web request method to store/fetch data from the server
                using (HttpClient client = new HttpClient()) //using is to limit the use of this class , as processor resources
                                                             //are precious we don't want to keep this object alive until
                                                             //the garbage collector collects it
                {
                    client.BaseAddress = new Uri(uri);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKeyTemp);
                    // Comparing against current work items gets the longest timeout, 20 minutes,
                    // since the service must also read the live items.
                    client.Timeout = new TimeSpan(0, 20, 0);
                    
                    //GetAsync is an HttpClient method , it is used to asynchronously fetch data from the server
                    // which will ultimately return to HttpResponseMessage variable "response"
                    HttpResponseMessage response =
                        client.GetAsync($"{uri}/Services/BaselineService.svc/tfsbaselines/comparewithcurr?bl={HttpUtility.UrlEncode(baselineLabel)}&pageSize={pageSize}&pageNumber={pageNumber}&IsContextualComparison={isContextualComparison}&comparedBaselineType={comparedBaselineType}").Result;
                   //EnsureSuccessStatusCode throws an exception if operation isn't successful.
                    response.EnsureSuccessStatusCode();
                    //if API call is successful
                    if (response.IsSuccessStatusCode)
                    {
                        //Convert JSON string content to BaselineWorkitemCollection
                        wics = await response.Content.ReadAsAsync<BaselineWorkItemComparisonResultCollection>();
                    }
                    else //if API call isn't successful
                    {
                        // EnsureSuccessStatusCode above throws first on a non-success status, so
                        // failures end up in the catch blocks rather than in this log line.
                        DebugLogger.LogInfo(String.Concat("response.IsSuccessStatusCode: ", response.IsSuccessStatusCode));
                    }
                }
            }
            catch (AggregateException ae) //Handles Exceptions arising from Asynchronous Process
            {
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogDebug("BaselineController.GetBaselineComparisonWithCurrentState(): End");
            return wics;
        }

        /// <summary>This function gets the workitem comparison from TFS
        /// with baseline and current state of Workitem
        /// </summary>
        /// <remarks>This function is being used in Async mode, as a result, we should not change the collection 
        /// of Workitem Comapared collection in memory, if we want to return whole collection after Comparison,
        /// result would be a partial object. Hence, it is a requirement that we pass perticular sub collection 
        /// containing Workitem that needs to be compared but not the whole collection of Workitems compared.
        ///
        /// Using this function is only step left to full Lazy laoding mechanism, wherein the 
        /// below collection will only contain Workitems on current page which are not computed with current state.
        /// This would require additional state management for screened workitems and alert mechanism to
        /// alert user about with Compare with current status being Done or Not.
        /// </remarks>
        /// <param name="baselineLabel">The Label is the Unique ID of the Series</param>
        private async Task<BaselineWorkItemComparisonResultCollection> 
            GetBaselineComparisonWithCurrentStateByPageSize(string baselineLabel,
                    BaselineWorkItemComparisonResultCollection CompleteBaselineWorkItemComparisonResultCollection, int firstIndex, int lastIndex,
                                                            string tokenKey)
        {
            // The log lines reuse the GetBaselineComparisonWithCurrentState name, so log entries
            // from both methods look alike.
            DebugLogger.LogDebug("BaselineController.GetBaselineComparisonWithCurrentState(): Start");
            BaselineWorkItemComparisonResultCollection wics = null;
            try
            {
                string uri = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(uri);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // tokenKey is required here, with no fallback to TokenKey, so the caller must
                    // pass a valid one.
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 20, 0);
                    // PostAsJsonAsync serializes the full collection on each call, so the request
                    // size grows with the whole comparison, not with the page.
                    HttpResponseMessage response = client.PostAsJsonAsync(
                        $"{uri}/Services/BaselineService.svc/tfsbaselines/comparewithcurrbypagesize?bl={HttpUtility.UrlEncode(baselineLabel)}&firstIndex={firstIndex}&lastIndex={lastIndex}",
                        CompleteBaselineWorkItemComparisonResultCollection).Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        wics = await response.Content.ReadAsAsync<BaselineWorkItemComparisonResultCollection>();
                    }
                }
            }
            catch (AggregateException ae)
            {
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogDebug("BaselineController.GetBaselineComparisonWithCurrentState(): End");
            return wics;
        }
    }
}
