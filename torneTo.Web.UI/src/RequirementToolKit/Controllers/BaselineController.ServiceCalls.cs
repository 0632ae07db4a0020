/*
 * Wraps the HTTP calls BaselineController makes to the baseline web service: paged baseline
 * comparisons, per-work-item part and link comparisons, a report comparison, a difference report,
 * baseline reuse, and a check whether a baseline label exists. Each method reads the service root
 * from the ServiceAddress app setting and creates its own HttpClient that accepts JSON and sends a
 * token in a "tokenkey" header. Each blocks on the send with .Result and then awaits the response
 * body. Exceptions raised inside the try blocks are caught, so callers get null, false or an empty
 * Baseline instead of an exception. GetWorkItemComparisonByParts keeps a counter across calls in
 * ComparisionCallCounter, and ReuseBaselineServiceInternal leaves its last error in
 * mLastException.
 */
#region Import
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.RequirementToolKit.Models;
#endregion
namespace torneTo.Web.UI.RequirementToolKit.Controllers
{
    public partial class BaselineController : torneTo.Web.UI.Controllers.BaseController, ISearchableComponent, ICountableComponent, IFileManagement,
        IWIManagment, IJobManagement, ISmartReportGenerator, IProjectConnection, IBaselineComponent, ICopyWorkItem
    {
        #region Call Web services
        /// <summary>
        /// To get comparison of baseline with baseline by page size
        /// </summary>
        private async Task<BaselineWorkItemComparisonResultCollection> GetBaselineComparisonWithCurrentStateByPageSize(string fBaselineLabel, string sBaselineLabel, BaselineWorkItemComparisonResultCollection completeBaselineWorkItemComparisonResultCollection, int firstIndex, int lastIndex, string tokenKey)
        {
            DebugLogger.LogDebug("BaselineController.GetBaselineComparisonWithCurrentState(): Start");

            BaselineWorkItemComparisonResultCollection baselineComparedToCurrentVersion = null;

            try
            {
                // A missing or malformed ServiceAddress setting makes the Uri constructor below
                // throw; the general catch logs it and the method returns null.
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The token comes from the caller here rather than from the TokenKey property
                    // the other methods use.
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    // Twenty minutes, because a whole page of baseline comparison is computed on
                    // the service in one request.
                    client.Timeout = new TimeSpan(0, 20, 0);

                    // The absolute URL overrides BaseAddress. Labels and the index range go in the
                    // query string, and the complete comparison collection is posted as the JSON
                    // body. Blocking on .Result wraps any send error in an AggregateException,
                    // which is handled below.
                    HttpResponseMessage response =
                          client.PostAsJsonAsync<BaselineWorkItemComparisonResultCollection>(serviceAddress + "/Services/BaselineService.svc/tfsbaselines/comparewithbaselinebypagesize?fbl=" + fBaselineLabel + "&sbl=" + sBaselineLabel + "&firstIndex=" + firstIndex.ToString() + "&lastIndex=" + lastIndex.ToString(), completeBaselineWorkItemComparisonResultCollection).Result;

                    // Throws HttpRequestException on a non-2xx status, so the branch below only
                    // runs for a successful response; that exception reaches the general catch and
                    // the method returns null.
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        baselineComparedToCurrentVersion = await response.Content.ReadAsAsync<BaselineWorkItemComparisonResultCollection>();
                    }
                }
            }
            catch (AggregateException ex)
            {
                // Logs the unwrapped cause when there is one, since the AggregateException from
                // .Result usually only wraps it.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("BaselineController.GetBaselineComparisonWithCurrentState(): End");
            // Null when the request failed, returned an error status or threw.
            return baselineComparedToCurrentVersion;
        }

        /// <summary>
        /// To get comparison of query based baseline with baseline by page size
        /// </summary>
        private async Task<BaselineWorkItemComparisonResultCollection> GetQueryBaselineComparisonWithCurrentStateByPageSize(string fBaselineLabel, string sBaselineLabel, BaselineWorkItemComparisonResultCollection completeBaselineWorkItemComparisonResultCollection, int firstIndex, int lastIndex, string tokenKey)
        {
            DebugLogger.LogDebug("BaselineController.GetBaselineQueryComparisonWithCurrentStateByPageSize(): Start");

            BaselineWorkItemComparisonResultCollection baselineComparedToCurrentVersion = null;

            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    client.Timeout = new TimeSpan(0, 20, 0);

                    // Same request shape as the page comparison above; only the endpoint differs,
                    // targeting query-based baselines.
                    HttpResponseMessage response = client.PostAsJsonAsync<BaselineWorkItemComparisonResultCollection>(serviceAddress + "/Services/BaselineService.svc/tfsbaselines/comparewithquerybaselinebypagesize?fbl=" + fBaselineLabel + "&sbl=" + sBaselineLabel + "&firstIndex=" + firstIndex.ToString() + "&lastIndex=" + lastIndex.ToString(), completeBaselineWorkItemComparisonResultCollection).Result;

                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        baselineComparedToCurrentVersion = await response.Content.ReadAsAsync<BaselineWorkItemComparisonResultCollection>();
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("BaselineController.GetBaselineQueryComparisonWithCurrentStateByPageSize(): End");
            // Null on any failure, as in the non-query variant.
            return baselineComparedToCurrentVersion;
        }

        /// <summary>
        /// To get Difference between different baseline
        /// </summary>
        private async Task<WorkItemComparisonResult> GetWorkItemComparisonByParts(WorkItemsToCompare itemsToCompare, string part, string firstBaselineLabel, string secondBaselineLabel)
        {
            DebugLogger.LogDebug("BaselineController.GetWorkItemComparisonByParts(): Start");

            WorkItemComparisonResult result = null;

            try
            {
                // Advances the shared comparison counter. For example, a stored 3 becomes 4, which
                // marks this as the fourth call of a cycle.
                int callCounter = ComparisionCallCounter;
                callCounter++;

                // Builds a fresh request object instead of changing the caller's, copying the ids
                // and revisions. Null labels become empty strings, and the user's time-zone offset
                // is added.
                var workItemsToCompare = new WorkItemsToCompare
                {
                    FirstWorkItemId = itemsToCompare.FirstWorkItemId,
                    FirstWorkItemRevisionId = itemsToCompare.FirstWorkItemRevisionId,
                    SecondWorkItemId = itemsToCompare.SecondWorkItemId,
                    SecondWorkItemRevisionId = itemsToCompare.SecondWorkItemRevisionId,
                    ComparisonPart = part,
                    FirstBaselineLabel = firstBaselineLabel ?? string.Empty,
                    SecondBaselineLabel = secondBaselineLabel ?? string.Empty,
                    TZOffset = UserTimeZoneOffset,
                    CompareWithCurrentVersion = itemsToCompare.CompareWithCurrentVersion,
                    RemoveCurrentVersion = (callCounter == 4 && itemsToCompare.CompareWithCurrentVersion)
                };

                // The reset happens after RemoveCurrentVersion is computed, so the fourth call
                // still sees 4. The stored value cycles 0→1, 1→2, 2→3, 3→4→0, and only calls that
                // hit 4 with CompareWithCurrentVersion ask the service to remove the current
                // version.
                if (callCounter == 4)
                {
                    callCounter = 0;
                }

                // Stored before the HTTP call, so the counter advances even when the request later
                // fails.
                ComparisionCallCounter = callCounter;

                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Ten minutes, half the timeout of the page comparisons, because only one work
                    // item pair is compared.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The part name travels inside the posted body as ComparisonPart, not in the
                    // URL.
                    HttpResponseMessage response = client.PostAsJsonAsync<WorkItemsToCompare>(serviceAddress + "/Services/BaselineService.svc/tfsbaselines/workitems/compareparts", workItemsToCompare).Result;

                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        result = await response.Content.ReadAsAsync<WorkItemComparisonResult>();

                        // The attachment summary is built on this side from the raw list. It is
                        // skipped when the service sent no attachment results.
                        if (result != null && result.AttachmentComparisonResultList != null)
                        {
                            result.AttachmentComparisonResultSummarizeList = SharedUtility.GetSummarizeAttachmentComparisonResultList(result.AttachmentComparisonResultList);
                        }

                        if (result != null && result.LinkComparisonResultList != null)
                        {
                            // The same link results are converted twice: false gives the full view
                            // list and true gives the summarized view list.
                            result.LinkComparisonResultViewList = ConversionUtility.GenerateLinkComparisonResultViewList(result.LinkComparisonResultList, false);
                            result.LinkComparisonResultSummarizeViewList = ConversionUtility.GenerateLinkComparisonResultViewList(result.LinkComparisonResultList, true);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("BaselineController.GetWorkItemComparisonByParts(): End");
            return result;
        }

        /// <summary>
        /// Posts a WorkItemsToCompare prepared by the caller to the links-only endpoint. Unlike
        /// GetWorkItemComparisonByParts, it leaves the call counter alone and derives only the link
        /// view lists.
        /// </summary>
        private async Task<WorkItemComparisonResult> GetWorkItemLinksComparisonPart(WorkItemsToCompare workItemsToCompare)
        {
            DebugLogger.LogDebug("BaselineController.GetWorkItemLinksComparison(): Start");

            WorkItemComparisonResult result = null;

            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Ten-minute limit, matching the other single-work-item comparison.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    HttpResponseMessage response = client.PostAsJsonAsync<WorkItemsToCompare>(serviceAddress + "/Services/BaselineService.svc/tfsbaselines/workitems/comparelinkspart", workItemsToCompare).Result;

                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // A null body skips both view conversions below, and the null result is
                        // returned as is.
                        result = await response.Content.ReadAsAsync<WorkItemComparisonResult>();

                        if (result != null && result.LinkComparisonResultList != null)
                        {
                            result.LinkComparisonResultViewList = ConversionUtility.GenerateLinkComparisonResultViewList(result.LinkComparisonResultList, false);
                            result.LinkComparisonResultSummarizeViewList = ConversionUtility.GenerateLinkComparisonResultViewList(result.LinkComparisonResultList, true);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("BaselineController.GetWorkItemLinksComparison(): End");
            // Null on error status or exception.
            return result;
        }

        /// <summary>
        /// Fetches a whole-baseline comparison for a report using GET with no body. The two labels,
        /// the summarize and show-all flags, and the user's time-zone offset all go into the query
        /// string.
        /// </summary>
        private async Task<BaselineComparisonResult> GetBaselinesWorkItemComparison(string fb, string sb, bool issumarize, bool showallworkitems)
        {
            BaselineComparisonResult result = null;

            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 20, 0);

                    // bool.ToString() puts "True" or "False" into the query; the offset is
                    // formatted by its own ToString().
                    HttpResponseMessage response = client.GetAsync(serviceAddress + "/Services/BaselineService.svc/tfsbaselines/compareforreport?fbl=" + fb + "&sbl=" + sb + "&issumarize=" + issumarize.ToString() + "&showallworkitems=" + showallworkitems.ToString() + "&tzoffset=" + UserTimeZoneOffset.ToString()).Result;

                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        result = await response.Content.ReadAsAsync<BaselineComparisonResult>();
                    }
                }
            }
            catch (AggregateException)
            {
            }
            catch (Exception)
            {
            }

            // Null on error status or any exception. Both catch blocks discard the exception
            // without logging, so callers only see the null.
            return result;
        }

        private async Task<Baseline> ReuseBaselineServiceInternal(CopyParam copyParams, string baselineLink, bool addHyperlinkInWorkItem)
        {
            DebugLogger.LogDebug("CopyBaselineServiceInternal.ReuseBaselineServiceInternal(): Start");
            // Starts from an empty Baseline so the caller always gets an object back. If an
            // exception occurs, it comes back with no flags set and mLastException holds the
            // cause.
            var createdBaseline = new Baseline();

            try
            {
                // Linked items are always copied with the "Related" link type. This value
                // overwrites whatever LinkedItemTypeToCopy held when it is written back below.
                string linkedItemTypeToCopy = "Related";

                bool createLink = copyParams.ShouldCreateLinkWithSrcItem;
                bool copyAttachments = copyParams.ShouldCopyAttachment;
                bool copyLinkedWIs = copyParams.ShouldCopyLinkedItem;
                string prefixTitle = string.Empty;

                // Null or empty prefix and postfix both become string.Empty, so the serialized
                // request never carries null for them.
                prefixTitle = string.IsNullOrEmpty(copyParams.PrefixTitle) ? string.Empty : copyParams.PrefixTitle;
                string postfixTitle = string.IsNullOrEmpty(copyParams.PostfixTitle) ? string.Empty : copyParams.PostfixTitle;

                // Copies the selection into a new dictionary that replaces SelectedWIs further
                // down. Add throws on a repeated key, and a null selection throws too; both are
                // caught below and abort the reuse.
                var srcItemsToCopy = new Dictionary<string, string>();
                foreach (var key in copyParams.SelectedWIs)
                {
                    srcItemsToCopy.Add(key.Key, key.Value);
                }

                // In the TFS configuration state the target is reshaped before sending. The
                // collection name gets the project appended, so "Coll" with "Proj" becomes
                // "Coll/Proj", and the project URI is reduced to its last segment.
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Tfs))
                {
                    string uri = string.Format("{0}/{1}", copyParams.TargetServerUriCollectionName, copyParams.TargetProjectName);
                    copyParams.TargetServerUriCollectionName = uri;

                    string scrootUri = copyParams.TargetProjectUri;

                    // The trailing slash is trimmed first so the last segment is not empty. For
                    // example, "a/b/Proj/" becomes "a/b/Proj", and the substring after the last
                    // '/' is "Proj".
                    if (scrootUri.EndsWith("/"))
                    {
                        scrootUri = scrootUri.Remove(scrootUri.Length - 1);
                    }

                    // With no '/' present, LastIndexOf returns -1 and Substring(0) keeps the whole
                    // string.
                    int index = scrootUri.LastIndexOf("/", StringComparison.CurrentCulture);
                    scrootUri = scrootUri.Substring(index + 1);
                    copyParams.TargetProjectUri = scrootUri;
                }

                // Writes the normalized options back into copyParams, which is the object
                // serialized below. SourceLabel takes the opened baseline label,
                // TargetProjectSrcFolder takes the project name, and TargetTeamName takes the team
                // GUID.
                copyParams.LinkComments = string.Empty;
                copyParams.LinkedItemTypeToCopy = linkedItemTypeToCopy;
                copyParams.PostfixTitle = postfixTitle;
                copyParams.PrefixTitle = prefixTitle;
                copyParams.ShouldCopyAttachment = copyAttachments;
                copyParams.ShouldCopyLinkedItem = copyLinkedWIs;
                copyParams.ShouldCreateLinkWithSrcItem = createLink;
                copyParams.ShouldOpenTargetTeamProject = copyParams.ShouldOpenTargetTeamProject;
                copyParams.SourceLabel = copyParams.OpennedBaselineLabel;
                copyParams.SelectedWIs = srcItemsToCopy;
                copyParams.TargetProjectSrcFolder = copyParams.TargetProjectName;
                copyParams.OpennedBaselineLabel = copyParams.OpennedBaselineLabel;
                copyParams.TargetTeamName = copyParams.TargetTeamGuid;

                // A second token, obtained for the source server URL, is sent alongside the
                // session token in the "targtoken" header.
                string targetToken = GetTargetTfsToken(copyParams.SourceServerUrl);

                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("targtoken", targetToken);
                    client.DefaultRequestHeaders.Add("AddHyperlinkinWorkItem", addHyperlinkInWorkItem.ToString());
                    // The baseline link is URL-encoded so it can be carried as a header value.
                    client.DefaultRequestHeaders.Add("HyperLink", HttpUtility.UrlEncode(baselineLink));

                    //UPDATE FOR UTF-8 - use UTF-8 encoding for StringContent.
                    client.Timeout = new TimeSpan(1, 0, 0);
                    // Serialized with CommonUtility.Serialize into UTF-8 content. The next line
                    // replaces StringContent's default text/plain type with application/json.
                    HttpContent content = new StringContent(CommonUtility.Serialize(copyParams), Encoding.UTF8);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    // No EnsureSuccessStatusCode before reading here, so the status code decides
                    // between the result body and the error body below. The one-hour timeout set
                    // above covers the whole copy.
                    HttpResponseMessage response = client.PostAsync(serviceAddress + "/Services/BaselineService.svc/tfsbaselines/ReuseBaseline", content).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var result = await response.Content.ReadAsAsync<CopyBaselineResult>();
                        createdBaseline = result.CreatedBaseline;

                        // A null CreatedBaseline means the service made no baseline. The summary,
                        // name-exists and invalid-parent flags are still carried over so the
                        // caller can report why.
                        if (createdBaseline == null)
                        {
                            createdBaseline = new Baseline();
                            createdBaseline.Log = result.CopyResultSumary;
                            createdBaseline.IsBaselineNameExists = result.IsBaselineNameExists;
                            createdBaseline.InvalidParentWorkItem = result.InvalidParentWorkItem;
                            DebugLogger.LogError(result.Log);
                            response.EnsureSuccessStatusCode();

                            // When no baseline was requested, an absent CreatedBaseline is the
                            // expected outcome, so only WorkItemsCreated is set.
                            if (!copyParams.ShouldCreateBaseline)
                            {
                                createdBaseline.WorkItemsCreated = true;
                            }
                        }
                        else
                        {
                            // A baseline was returned, so it is marked Created and gets the copy
                            // summary. The service's detailed log is written through the error
                            // logger in both branches.
                            createdBaseline.Log = result.CopyResultSumary;
                            createdBaseline.IsBaselineNameExists = result.IsBaselineNameExists;
                            DebugLogger.LogError(result.Log);
                            createdBaseline.Created = true;
                        }
                    }
                    else
                    {
                        // On an error status the body is read as the service's ExceptionDetails.
                        // If none can be read, EnsureSuccessStatusCode throws, and the catch
                        // records that as mLastException.
                        createdBaseline.ExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();

                        if (createdBaseline.ExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                // The unwrapped cause is kept in mLastException so it is still available after
                // this method returns the empty Baseline.
                mLastException = ex.InnerException ?? ex;
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                mLastException = ex;
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("BaselineController.CopyBaselineServiceInternal(): End");
            return createdBaseline;
        }

        /// <summary>
        /// Asks the target server whether newBaselineLabel already exists and returns that answer;
        /// any failure inside the try returns false.
        /// </summary>
        private async Task<bool> DuplicateBaselineServiceInternal(string newBaselineLabel, CopyParam copyParam)
        {

            DebugLogger.LogDebug("BaselineController.DuplicateBaselineServiceInternal(): Start");
            var createdBaseline = new Baseline();

            // Called outside the try block, so an exception from GetServerUriId reaches the caller
            // instead of being logged.
            string serverUriId = GetServerUriId();

            bool baselineExists = false;

            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                // Defaults come from the current connection and are replaced below when a token is
                // stored for the target server.
                string tokenKey = TokenKey;
                string userName = UserName;
                string tfsServerURL = TfsServerURL;
                var recentProjects = RecentProjects;
                string userDomain = UserDomain;

                HttpClientHandler handler = new HttpClientHandler();

                // The handler sends the process's default network credentials along with the token
                // header.
                handler.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;

                using (HttpClient client = new HttpClient(handler))
                {
                    // When the target server has a stored token, its token key replaces the
                    // session token in the "tokenkey" header sent to the service.
                    if (UserTokensWithTfsServer != null &&
                        UserTokensWithTfsServer.ContainsKey(copyParam.TargetServerUri))
                    {
                        var targetServer = UserTokensWithTfsServer[copyParam.TargetServerUri];
                        tokenKey = targetServer.TargteServerTokenKey;
                        userName = targetServer.UserName;
                        userDomain = targetServer.Domain;
                        tfsServerURL = copyParam.TargetServerUri;
                    }

                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);

                    // In the TFS configuration state the project URI header gets only the last
                    // path segment, trimmed as in ReuseBaselineServiceInternal; otherwise the URI
                    // is sent unchanged. copyParam itself is not modified.
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Tfs))
                    {
                        client.DefaultRequestHeaders.Add("SetServerUri", copyParam.TargetServerUriCollectionName);

                        string uri = copyParam.TargetProjectUri;

                        if (uri.EndsWith("/"))
                        {
                            uri = uri.Remove(uri.Length - 1);
                        }

                        int index = uri.LastIndexOf("/", StringComparison.CurrentCulture);
                        uri = uri.Substring(index + 1);
                        client.DefaultRequestHeaders.Add("SetProjectUri", uri);
                    }
                    else
                    {
                        client.DefaultRequestHeaders.Add("SetServerUri", copyParam.TargetServerUriCollectionName);
                        client.DefaultRequestHeaders.Add("SetProjectUri", copyParam.TargetProjectUri);
                    }

                    // The source folder, team name, team GUID and server URI id headers tell the
                    // service which target project and team to check.
                    client.DefaultRequestHeaders.Add("ScRootFolder", copyParam.TargetProjectSrcFolder);
                    client.DefaultRequestHeaders.Add("connectedteamfolder", copyParam.TargetTeamName);
                    client.DefaultRequestHeaders.Add("connectedteamguid", copyParam.TargetTeamGuid);
                    client.DefaultRequestHeaders.Add("SetServerUriId", serverUriId);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The label is URL-encoded before it goes into the query string.
                    string encodedBaselineName = Uri.EscapeDataString(newBaselineLabel);

                    // Only the escaped label goes into the query; the target is identified
                    // entirely by the headers set above.
                    string queryServiceUri = serviceAddress + "/Services/BaselineService.svc/tfsbaselines/exists?label=" + encodedBaselineName;

                    HttpResponseMessage response = client.GetAsync(queryServiceUri).Result;

                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // The response body is a bare JSON boolean.
                        baselineExists = await response.Content.ReadAsAsync<bool>();
                    }
                    else
                    {
                        createdBaseline.ExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();

                        if (createdBaseline.ExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("DuplicateBaselineServiceInternal.CopyBaseline(): End");
            // False is also returned after a logged failure, so a failed check looks the same as a
            // label that does not exist.
            return baselineExists;
        }

        private async Task<DifferenceReportOutput> GetDifferenceReport(ReportGenerationParameters reportGenerationParameters)
        {
            DebugLogger.LogStart("BaselineController", "GetDifferenceReport");

            DifferenceReportOutput differenceReportOutput = null;

            try
            {
                string firstBaselineLabel = reportGenerationParameters.FirstBaselineLabel;
                string secondBaselineLabel = reportGenerationParameters.SecondBaselineLabel;
                string reportName = reportGenerationParameters.ReportName;

                // Labels and report name are URL-encoded in place on the parameters object before
                // it is posted; null or empty values are left unchanged.
                if (!string.IsNullOrEmpty(firstBaselineLabel))
                {
                    reportGenerationParameters.FirstBaselineLabel = HttpUtility.UrlEncode(firstBaselineLabel);
                }

                if (!string.IsNullOrEmpty(secondBaselineLabel))
                {
                    reportGenerationParameters.SecondBaselineLabel = HttpUtility.UrlEncode(secondBaselineLabel);
                }

                if (!string.IsNullOrEmpty(reportName))
                {
                    reportGenerationParameters.ReportName = HttpUtility.UrlEncode(reportName);
                }

                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                // The service receives its own address in the posted parameters.
                reportGenerationParameters.BaselineServiceServerPath = serviceAddress;
                // Stores the UI GUID on the current incoming request's headers under the UI_GUID
                // key before the service call.
                Request.Headers.Add(UI_GUID, reportGenerationParameters.UiGuid);

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Sixty minutes, the longest service wait besides the one-hour reuse, because
                    // the whole difference report is generated in this request.
                    client.Timeout = new TimeSpan(0, 60, 0);

                    HttpResponseMessage response = client.PostAsJsonAsync<ReportGenerationParameters>(serviceAddress + "/Services/BaselineService.svc/tfsbaselines/differencereport", reportGenerationParameters).Result;

                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        differenceReportOutput = await response.Content.ReadAsAsync<DifferenceReportOutput>();
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("BaselineController", "GetDifferenceReport");
            // Null when the report request failed or threw; the failure has already been logged.
            return differenceReportOutput;
        }

        #endregion
    }
}
