using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.Work.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.OAuth;
using Microsoft.VisualStudio.Services.WebApi;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Integration.TFS.Utility;

namespace Integration.TFS.TFSVSO.Implementation
{
    /// <summary>
    /// Holds no instance fields, so one object can serve every caller. The URL, credential and
    /// repository helpers are static and need no instance at all.
    /// </summary>
    internal sealed class TFSUtility : ITfsUtility
    {
        #region Constructor

        private TFSUtility()
        {
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// True only for HTTPS cloud hosts with a NetworkCredential that has no domain. Such
        /// credentials are sent as basic credentials in ValidateCredentials, and all others as
        /// Windows credentials.
        /// </summary>
        internal static bool IsTfsServiceCredentials(Uri serverUri, ICredentials credentials)
        {
            Helper.Log(LogLevel.Debug, "Start - TFSUtility.IsTfsServiceCredentials(): serverUri(" + serverUri + ")");
            bool isTfsCredentials = false;
            // NOTE: HttpClients
            NetworkCredential netCredentials = credentials as System.Net.NetworkCredential;

            // Only a NetworkCredential can qualify. Any other ICredentials, or null, fails the
            // as-cast and leaves the result false.
            if (netCredentials != null)
            {
                Helper.Log(LogLevel.Debug, "Checking for: User Name: '" + netCredentials.UserName + "', Domain: '" + netCredentials.Domain + "'");
                if (serverUri.Scheme.ToLower() == "https")
                {
                    if (serverUri.Host.ToLower().EndsWith("visualstudio.com") || serverUri.Host.ToLower().EndsWith("dev.azure.com"))
                    {
                        // A non-empty domain keeps the result false, so such credentials take the
                        // Windows path in ValidateCredentials.
                        if (String.IsNullOrEmpty(netCredentials.Domain))
                        {
                            isTfsCredentials = true;
                        }
                    }
                }
            }
            Helper.Log(LogLevel.Debug, "End - TFSUtility.IsTfsServiceCredentials()");

            return isTfsCredentials;
        }

        #endregion

        #region Variable Declarations

        /// <summary>
        /// Holds the one shared instance handed out by GetInstance. Being static, it lives as long
        /// as the AppDomain.
        /// </summary>
        private static ITfsUtility mInstance = null;

        #endregion

        #region Methods

        #region TFS Utility Implementation

        /// <summary>
        /// This lazy singleton has no lock, so two threads that arrive together can each build an
        /// instance. The constructor holds no state, so either one serves.
        /// </summary>
        internal static ITfsUtility GetInstance()
        {
            // Created on the first request; later calls return the stored object.
            if (mInstance == null)
                mInstance = new TFSUtility();

            return mInstance;
        }

        /// <summary>
        /// This set of workspace ids is shared by all callers. Every access locks the list itself,
        /// and adding is idempotent, so adding an id twice keeps a single entry.
        /// </summary>
        private static List<string> mWorkSpaceToBeDeleted = new List<string>();
        internal static void AddDeletedWorkSpace(string id)
        {
            lock (mWorkSpaceToBeDeleted)
            {
                // Checking Contains before Add keeps each id at most once, so the single Remove in
                // RemoveDeletedWorkSpace clears it completely.
                if (!mWorkSpaceToBeDeleted.Contains(id))
                {
                    mWorkSpaceToBeDeleted.Add(id);
                }
            }
        }

        internal static void RemoveDeletedWorkSpace(string id)
        {
            lock (mWorkSpaceToBeDeleted)
            {
                // Removing an id that is not in the list does nothing and raises no error.
                if (mWorkSpaceToBeDeleted.Contains(id))
                {
                    mWorkSpaceToBeDeleted.Remove(id);
                }
            }
        }

        internal static bool HasDeletedWorkSpace(string id)
        {
            lock (mWorkSpaceToBeDeleted)
            {
                // Reading under the same lock means the check does not run while another thread is
                // changing the list.
                return mWorkSpaceToBeDeleted.Contains(id);
            }
        }

        /// <summary>
        /// Delegates to the string overload, which parses the text of uri again before trimming and
        /// splitting it.
        /// </summary>
        internal static Uri GetServerUriWithServerOnly(Uri uri)
        {
            return GetServerUriWithServerOnly(uri.ToString());
        }

        internal static Uri GetServerUriWithCollectionOnly(Uri uri)
        {
            return GetServerUriWithCollectionOnly(uri.ToString());
        }

        /// <summary>
        /// Any host not ending in visualstudio.com or dev.azure.com counts as on-premises,
        /// including hosts that are unknown or typed wrong.
        /// </summary>
        internal static bool IsOnPremTFS(Uri serverUri)
        {
            // Starts as on-premises and flips only for the two cloud host suffixes below.
            bool isOnPremTFS = true;
            // NOTE: HttpClients
            string dnsSafeHost = serverUri.DnsSafeHost.ToLower();

            // Example: acct.visualstudio.com and dev.azure.com give false, while tfsserver or
            // tfs.corp.local give true. The host is lowercased first, so casing does not matter.
            if (dnsSafeHost.EndsWith("visualstudio.com") || dnsSafeHost.EndsWith("dev.azure.com"))
            {
                isOnPremTFS = false;
            }

            return isOnPremTFS;
        }

        internal static Uri GetServerUriWithServerOnly(string uri)
        {
            // A malformed string makes new Uri throw UriFormatException here. This method does not
            // catch it, so the caller's handler sees it.
            bool isOnPremTFS = IsOnPremTFS(new Uri(uri));

            // Any trailing slash is removed first, so that the slash count and LastIndexOf below
            // see the same shape for "…/x" and "…/x/".
            string newUri = (string)uri.Clone();

            if (newUri.EndsWith("/"))
            {
                newUri = newUri.Remove(newUri.Length - 1);
            }

            int nRemaining = newUri.GetCountOf('/');

            if (isOnPremTFS)
            {
                string serverUri = String.Empty;

                // Splitting on '/' yields whole segments, so Contains("tfs") matches a segment
                // equal to "tfs" and not one that merely starts with it, such as "tfsprod".
                string[] tfss = newUri.ToLower().Split('/');

                if (tfss.Contains("tfs"))
                {
                    // The search starts after the scheme's "//", so a host named "tfs..." is not
                    // taken for the folder.
                    int index = newUri.ToLower().IndexOf("/tfs", newUri.IndexOf("//") + 2, StringComparison.InvariantCultureIgnoreCase);
                    // index + 4 keeps the four characters of "/tfs" and drops everything after it,
                    // including the collection and project.
                    serverUri = newUri.Substring(0, index + 4);
                }
                else
                {
                    Uri parsedUri = new Uri(newUri);

                    if (String.IsNullOrEmpty(parsedUri.PathAndQuery))
                    {
                        serverUri = parsedUri.ToString();
                    }
                    else
                    {
                        // Without a "/tfs" segment only scheme, host and port are kept.
                        serverUri = parsedUri.GetLeftPart(UriPartial.Authority);
                    }
                }

                return new Uri(serverUri);
            }
            else
            {
                if (nRemaining < 3)
                {
                    return new Uri(newUri);
                }

                int lastIndexToRemove = newUri.LastIndexOf("/", StringComparison.CurrentCulture);

                newUri = newUri.Substring(0, lastIndexToRemove);

                return new Uri(newUri);
            }
        }

        internal static Uri GetServerUriWithCollectionOnly(string uri)
        {
            bool isOnPremTFS = IsOnPremTFS(new Uri(uri));

            string newUri = (string)uri.Clone();

            if (newUri.EndsWith("/"))
            {
                newUri = newUri.Remove(newUri.Length - 1);
            }

            int nRemaining = newUri.GetCountOf('/');
            if (isOnPremTFS)
            {
                string[] tfss = newUri.ToLower().Split('/');

                if (tfss.Contains("tfs"))
                {
                    if (tfss.Length > 0)
                    {
                        // True when "tfs" is the last segment or the one before it. In other
                        // words, the URL stops at the server folder or at the collection just
                        // below it.
                        if (tfss[tfss.Length - 2].ToLower() == "tfs" || tfss[tfss.Length - 1].ToLower() == "tfs")
                        {
                            return new Uri(newUri);
                        }
                    }
                }
                else
                {
                    if (nRemaining <= 3)
                    {
                        return new Uri(newUri);
                    }
                }
            }
            else
            {
                // Cloud URLs are returned whole (minus any trailing slash), because there the
                // account segment is the collection.
                return new Uri(newUri);
            }

            // Reached only for on-premises URLs that did not return above. Fewer than three
            // slashes means there is no path segment left to drop.
            if (nRemaining < 3)
            {
                return new Uri(newUri);
            }

            int lastIndexToRemove = newUri.LastIndexOf("/", StringComparison.CurrentCulture);

            newUri = newUri.Substring(0, lastIndexToRemove);

            return new Uri(newUri);
        }

        internal static string GetVsoAccountName(Uri uri)
        {
            string accountName = uri.ToString().ToLower().Trim();
            // NOTE: HttpClients
            string dnsSafeHost = uri.DnsSafeHost.ToLower();

            if (dnsSafeHost.EndsWith("dev.azure.com"))
            {
                accountName = accountName.Replace("https://", string.Empty);
                var accountNames = accountName.Split('/');
                if (accountNames.Length > 0)
                {
                    accountName = accountNames[1];
                }
            }
            else
            {
                // Every host that does not end in dev.azure.com takes this branch, on-premises
                // hosts included, and yields the text before the first dot.
                accountName = accountName.Replace("https://", string.Empty);
                accountName = accountName.Remove(accountName.IndexOf('.'));
            }
            return accountName;
        }

        /// <summary>
        /// Maps each relation type's Name to its object for the collection at param.BaseUri.
        /// Credentials come from the cached token through GetVssCredentials(param), so when that
        /// returns null the client is built with null credentials.
        /// </summary>
        internal static IDictionary<string, WorkItemRelationType> GetRelationTypes(Classes.WITrackingHttpClientParam wiTrackingHttpClientParam)
        {
            Dictionary<string, WorkItemRelationType> map = new Dictionary<string, WorkItemRelationType>();
            WorkItemTrackingHttpClient client = new WorkItemTrackingHttpClient(wiTrackingHttpClientParam.BaseUri, GetVssCredentials(wiTrackingHttpClientParam));
            // Blocks on the async call. A duplicate relation name throws out of Dictionary.Add.
            List<WorkItemRelationType> valueList = client.GetRelationTypesAsync().Result;

            foreach (var item in valueList)
            {
                // The dictionary uses the default string comparer, so later lookups must match the
                // relation name's case exactly.
                map.Add(item.Name, item);
            }

            return map;
        }

        /// <summary>
        /// Builds the area and iteration trees of the project whose GUID is secProjectGuid, read
        /// with the given credentials, or with the OAuth token when there are none. If the project
        /// is not found, an empty ProjectInfo is returned.
        /// </summary>
        public ProjectInfo GetSecondaryProjectInfo(string secProjectGuid, string serverUrl, ICredentials activeCredentials, string oAuthAccessToken = null)
        {
            DebugLogger.LogStart("VsoTfsUtility", "GetSecondaryProjectInfo");
            ProjectInfo info = new ProjectInfo();
            try
            {
                // Uses the collection-level URL, so project and classification calls target the
                // collection rather than a project or team path.
                Uri uri = GetServerUriWithCollectionOnly(serverUrl);
                // No active credentials means the OAuth token is used. A NetworkCredential is used
                // as it is, and any other ICredentials is asked for its Basic credential for this
                // URI. The NetworkCredential then goes to GetVssCredentials, which picks
                // basic-with-token or Windows by whether UserName is empty. If GetCredential
                // returns null, reading UserName throws, and the catch below returns the empty
                // info.
                VssCredentials credentials = activeCredentials == null
                    ? new VssCredentials(new VssOAuthAccessTokenCredential(oAuthAccessToken))
                    : GetVssCredentials(activeCredentials as NetworkCredential ?? activeCredentials.GetCredential(uri, "Basic"));
                // Looks the project up by GUID. project.Id from the result is reused for both
                // classification calls.
                TeamProject project = new ProjectHttpClient(uri, credentials).GetProject(secProjectGuid).Result;
                WorkItemTrackingHttpClient witClient = new WorkItemTrackingHttpClient(uri, credentials);
                // Depth 100 asks the server for up to 100 levels below the root in one call. Each
                // tree is wrapped in a VsoScNode with a null second argument and turned by
                // ConvertToItemInfo into a one-element list holding the root.
                info.AreaPath = ConvertToItemInfo(new VsoScNode(witClient.GetClassificationNodeAsync(project.Id, TreeStructureGroup.Areas, null, 100).Result, null));
                info.IterationPath = ConvertToItemInfo(new VsoScNode(witClient.GetClassificationNodeAsync(project.Id, TreeStructureGroup.Iterations, null, 100).Result, null));
                // Name and GUID are set only after both trees load. A failure in either call
                // leaves ProjectName and ProjectGuid unset, while any tree already assigned stays
                // in info.
                info.ProjectName = project.Name;
                info.ProjectGuid = secProjectGuid;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller gets whatever info holds
                // at this point.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VsoTfsUtility", "GetSecondaryProjectInfo");
            return info;
        }

        /// <summary>
        /// Turns one classification node and its subtree into a single ItemHierarchy inside a
        /// one-item list. Example: root P with children A and B gives [P], where P.children is [A,
        /// B] and each child has parentId equal to P's Id.
        /// </summary>
        private static List<torneTo.Web.Common.Entities.ItemHierarchy> ConvertToItemInfo(ISCNode node)
        {
            var item = new torneTo.Web.Common.Entities.ItemHierarchy
            {
                id = node.Id,
                path = node.Path,
                title = node.Name,
                hasChildren = node.HasChildNodes,
                parentId = node.ParentNode == null ? -1 : node.ParentNode.Id
            };
            if (node.HasChildNodes)
            {
                // Recursion: SelectMany joins each child's one-item list in child order, so the
                // depth of recursion equals the depth of the tree. Leaves skip this step and keep
                // children unassigned.
                item.children = node.ChildNodes.SelectMany(ConvertToItemInfo).ToList();
            }
            return new List<torneTo.Web.Common.Entities.ItemHierarchy> { item };
        }

        /// <summary>
        /// Returns null if reading the token or building the credential throws. Callers then reach
        /// the server with no credentials.
        /// </summary>
        internal static VssCredentials GetVssCredentials(Classes.WITrackingHttpClientParam param)
        {
            DebugLogger.LogDebug("VsoTfsUtility.GetVssCredentials() :: START");

            VssCredentials vssCredentials = null;
            try
            {
                // The token is read from the cache by key on every call. An entry that is missing
                // or has expired gives whatever LoadFromCache returns.
                string vstsToken = GetVstsTokenFromRedis(param.VstsTokenKey);

                // NOTE VSTS Token 
                VssOAuthAccessToken vssOAuthToken = new VssOAuthAccessToken(vstsToken);
                VssOAuthAccessTokenCredential vssOAuthAccessTokenCredential = GetVssOAuthCredential(vssOAuthToken);

                vssCredentials = new VssCredentials(vssOAuthAccessTokenCredential);

                return vssCredentials;
            }
            catch (AggregateException ex)
            {
                // AggregateException, as thrown by blocking task waits, is logged whole.
                // vssCredentials is still null at this point, so null is returned.
                DebugLogger.LogError(ex);
                return vssCredentials;
            }
            catch (Exception ex)
            {
                // For other exceptions, the inner exception is logged when one exists and the
                // exception itself otherwise; null is returned as above.
                DebugLogger.LogError(ex.InnerException ?? ex);
                return vssCredentials;
            }
        }

        /// <summary>
        /// Wraps the OAuth access token in the credential type that VssCredentials accepts. Both
        /// token-based GetVssCredentials overloads go through it.
        /// </summary>
        private static VssOAuthAccessTokenCredential GetVssOAuthCredential(VssOAuthAccessToken vssOAuthToken)
        {
            return new VssOAuthAccessTokenCredential(vssOAuthToken);
        }

        private static VssOAuthToken GetVssOAuthToken(string vstsAuthToken)
        {
            return new VssOAuthToken(vstsAuthToken);
        }

        /// <summary>
        /// Reads the token text for key from the Redis cache through RedisHelper. The initial empty
        /// string is replaced by whatever LoadFromCache returns.
        /// </summary>
        private static string GetVstsTokenFromRedis(string key)
        {
            string vstsToken = string.Empty;
            vstsToken = torneTo.Web.Common.RedisHelper.LoadFromCache(key);
            return vstsToken;
        }
        #endregion

        #region TFS Utility Functions

        /// <summary>
        /// Lists the names of the processes visible at serverUri through ProcessHttpClient with the
        /// OAuth accessToken, and returns them as a string array in a Success result. Names keep
        /// server order and are not deduplicated. Any exception, including one from the blocking
        /// .Result, gives Failed with the exception attached.
        /// </summary>
        public OperationResult GetProcessTemplatesOfCollection(Uri serverUri, Guid projectCollectionGuid, ICredentials credentials, string accessToken)
        {
            Helper.Log(LogLevel.Debug, "Start - TFSUtility.GetProcessTemplatesOfCollection(): serverUri(" + serverUri + "), projectCollectionGuid(" + projectCollectionGuid + ")");

            OperationResult operationResult = null;

            try
            {
                // NOTE VSTS Token 
                VssCredentials vssCredentials = new VssCredentials(new VssOAuthAccessTokenCredential(accessToken));
                ProcessHttpClient processHttpClient = new ProcessHttpClient(serverUri, vssCredentials);
                // The blocking .Result wraps a failed request in AggregateException, which the
                // catch below turns into Failed.
                Task<List<Process>> getProcessesTask = processHttpClient.GetProcessesAsync();
                List<Process> processes = getProcessesTask.Result;
                List<string> pTypes = new List<string>();
                foreach (Process p in processes)
                {
                    pTypes.Add(p.Name);
                }

                operationResult = new OperationResult(OperationStatusTypes.Success, pTypes.ToArray());
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            Helper.Log(LogLevel.Debug, "End - TFSUtility.GetProcessTemplatesOfCollection()");

            return operationResult;
        }

        /// <summary>
        /// Fetches the project by projectName with capabilities included and history excluded, then
        /// returns its template name as the result value. A request or lookup failure yields Failed
        /// with the exception.
        /// </summary>
        public OperationResult GetProcessTemplateOfProject(Uri serverUri, Guid projectCollectionGuid, string projectName, ICredentials credentials, string accessToken)
        {
            Helper.Log(LogLevel.Debug, "Start - TFSUtility.GetProcessTemplateOfProject(): serverUri(" + serverUri + "), projectCollectionGuid(" + projectCollectionGuid + "), projectName(" + projectName + ")");
            OperationResult operationResult = null;

            try
            {
                string procTempName = string.Empty;

                // NOTE VSTS Token 
                VssCredentials vssCredentials = new VssCredentials(new VssOAuthAccessTokenCredential(accessToken));
                ProjectHttpClient projHttpClient = new ProjectHttpClient(serverUri, vssCredentials);
                // The project is fetched with its capabilities, and the template name is read from
                // the "processTemplate" capability. A missing key throws and is reported as an
                // Error.
                Task<TeamProject> task = projHttpClient.GetProject(projectName, true, false);
                TeamProject project = task.Result;

                procTempName = project.Capabilities["processTemplate"]["templateName"];
                operationResult = new OperationResult(OperationStatusTypes.Success, procTempName);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);

                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            Helper.Log(LogLevel.Debug, "End - TFSUtility.GetProcessTemplateOfProject()");

            return operationResult;
        }

        /// <summary>
        /// The value is new on every process start, so it only matches within one run. It
        /// identifies the single synthetic collection returned when the collection-name setting is
        /// off.
        /// </summary>
        internal static readonly Guid DEFAULT_COLLECTION_GUID = Guid.NewGuid();

        /// <summary>
        /// Returns the collections as ProjectCollectionNode values. When the Collection
        /// configuration state is on, the server is asked using the OAuth token; otherwise one
        /// placeholder node is returned and no request is made.
        /// </summary>
        public OperationResult GetProjectCollectionList(Uri serverUri, ICredentials credentials, string accessToken)
        {
            Helper.Log(LogLevel.Debug, "Start - TFSUtility.GetProjectCollectionList(): serverUri(" + serverUri + ")");

            OperationResult operationResult = null;

            try
            {
                var projectCollections = new List<ProjectCollectionNode>();

                // Note: Use this in case the collection based identification can be done
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Collection))
                {
                    // NOTE VSTS Token 
                    VssCredentials vssCredentials = new VssCredentials(new VssOAuthAccessTokenCredential(accessToken));
                    ProjectCollectionHttpClient projCollHttpClient = new ProjectCollectionHttpClient(serverUri, vssCredentials);
                    // Blocks until the collection list arrives. A failed request surfaces here and
                    // ends in the Failed branch below.
                    var lst = projCollHttpClient.GetProjectCollections().Result;

                    foreach (var item in lst)
                    {
                        // The collection name fills both of the first two node arguments, and the
                        // server's collection Id fills the GUID slot.
                        projectCollections.Add(new ProjectCollectionNode(item.Name, item.Name, item.Id));
                    }
                    operationResult = new OperationResult(OperationStatusTypes.Success, projectCollections.ToArray());
                }
                else
                {
                    // With Collection off, the server is not queried. One placeholder
                    // collection with an empty name is returned instead.
                    projectCollections.Add(new ProjectCollectionNode(string.Empty, "Default Collection", DEFAULT_COLLECTION_GUID));
                    operationResult = new OperationResult(OperationStatusTypes.Success, projectCollections.ToArray());
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            Helper.Log(LogLevel.Debug, "End - TFSUtility.GetProjectCollectionList()");

            return operationResult;
        }

        /// <summary>
        /// Lists every project of the collection as TFSProjectInfo. It trims the URL to collection
        /// level, pages through all project references, and starts one GetProject request per
        /// reference. It then waits on each request in order and reads name, state, template and
        /// source-control type from the project's capabilities. Only AggregateException is caught
        /// by the outer handler, which is the form in which the blocking .Result and Wait report
        /// request faults.
        /// </summary>
        public OperationResult GetProjectList(Uri serverUri, string collectionName, Guid projectCollectionGuid, ICredentials credentials, string accessToken, bool onlyGit, bool isTargetTeamProject = false)
        {
            OperationResult operationResult = null;
            Helper.Log(LogLevel.Debug, "Start - TFSUtility.GetProjectList(): serverUri(" + serverUri + "), projectCollectionGuid(" + projectCollectionGuid + ")");

            List<TFSProjectInfo> projectInfoList = new List<TFSProjectInfo>();

            try
            {
                // NOTE: Does not want the collectionName to be used here
                serverUri = GetServerUriWithCollectionOnly(serverUri);
                Helper.Log(LogLevel.Debug, "serverUri: " + serverUri);
                // Logs only whether a token was given, not its text.
                Helper.Log(LogLevel.Debug, "accessToken: " + (string.IsNullOrEmpty(accessToken) ? "<empty>" : "<provided>"));

                // NOTE VSTS Token 
                VssCredentials vssCredentials = new VssCredentials(new VssOAuthAccessTokenCredential(accessToken));
                ProjectHttpClient projHttpClient = new ProjectHttpClient(serverUri, vssCredentials);
                List<TeamProjectReference> allTeamProjectReferences = new List<TeamProjectReference>();

                // NOTE: Paged List
                int skip = 0;
                int iterationCounter = 0;
                IEnumerable<TeamProjectReference> allProjRef = null;
                do
                {
                    iterationCounter++;
                    // Paging example: pages of 100 and 40 items set skip to 100 and then 140. The
                    // third call returns nothing, which ends the loop after three iterations; that
                    // count is logged below.
                    allProjRef = projHttpClient.GetProjects(skip: skip).Result;
                    if (allProjRef != null && allProjRef.Any())
                    {
                        allTeamProjectReferences.AddRange(allProjRef);
                        skip = allTeamProjectReferences.Count;
                    }
                }
                while (allProjRef != null && allProjRef.Any());

                Helper.Log(LogLevel.Debug, "iteration: " + iterationCounter);

                // NOTE: Project Info List
                List<Task<TeamProject>> getProjectTasks = new List<Task<TeamProject>>();
                Task<TeamProject> getProjectTask = null;
                // Every GetProject request is started in this loop before any is awaited, so they
                // run concurrently. The ForEach below reads them in reference order, which keeps
                // the server's project order in the output.
                foreach (TeamProjectReference tProjRef in allTeamProjectReferences)
                {
                    // NOTE: Use the Id for condition - REST call
                    getProjectTask = projHttpClient.GetProject(tProjRef.Id.ToString(), true, false);

                    getProjectTasks.Add(getProjectTask);
                }

                // A project that fails or lacks the expected capabilities stops the ForEach.
                // Projects read before it are kept and still reported as Success.
                try
                {
                    getProjectTasks.ForEach(task =>
                    {
                        Task<TeamProject> t = task;
                        if (t != null)
                        {
                            // Wait rethrows a faulted request as AggregateException, which ends
                            // the ForEach at that project.
                            t.Wait();

                            TeamProject tProj = task.Result;
                            Guid tProjGuid = new Guid(tProj.Id.ToString());

                            // The check is case-insensitive: "Git" or "git" gives true, and "Tfvc"
                            // gives false.
                            var isGitSourceControl = tProj.Capabilities["versioncontrol"]["sourceControlType"].ToLower() == "git";
                            // The template name and source-control type come from the capabilities
                            // dictionary requested with includeCapabilities true. If either key is
                            // missing, the lookup throws.
                            projectInfoList.Add(new TFSProjectInfo(tProj.Url, tProj.Name, tProj.State.ToString(), tProj.Capabilities["processTemplate"]["templateName"], tProjGuid, isGitSourceControl));
                        }
                    });
                }
                catch (AggregateException ex)
                {
                    Helper.Log(LogLevel.Error, ex);
                }

                // Success is reported even when the ForEach stopped early; the result then holds
                // only the projects read so far.
                operationResult = new OperationResult(OperationStatusTypes.Success, projectInfoList.ToArray());
            }
            catch (AggregateException ex)
            {
                Helper.Log(LogLevel.Error, ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            Helper.Log(LogLevel.Debug, "End - TFSUtility.GetProjectList()");

            return operationResult;
        }

        /// <summary>
        /// Lists the teams of one project with their member counts. The project is named by the
        /// last segment of projectUri, and the default team is flagged by name. Member lists are
        /// requested for all teams first and counted afterwards.
        /// </summary>
        public OperationResult GetTeams(Uri serverUri, string collectionName, Guid projectCollectionGuid, string projectUri, ICredentials credentials, string projectName = null, string accessToken = null)
        {
            OperationResult operationResult = null;
            TfsTeamCollection tfsTeams = new TfsTeamCollection();
            try
            {
                // To allow account level API calls to go through, remove the collection name
                serverUri = TFSUtility.GetServerUriWithCollectionOnly(serverUri);

                // The project is the text after the last slash of projectUri. A URI ending in "/"
                // gives an empty name.
                int lastSlash = projectUri.LastIndexOf("/", StringComparison.CurrentCulture);
                int projectNameStart = lastSlash + 1;

                string projectNameFromUri = projectUri.Substring(projectNameStart);

                // NOTE VSTS Token 
                VssCredentials vssCredentials = GetVssCredentials(accessToken);

                // The using block disposes the team client after the counts are read, so both the
                // request phase and the counting phase must stay inside it.
                using (TeamHttpClient client = new TeamHttpClient(serverUri, vssCredentials))
                {
                    IEnumerable<Microsoft.TeamFoundation.Core.WebApi.WebApiTeam> teamsFromServer = client.GetTeamsAsync(projectNameFromUri).Result;

                    // The default team is matched exactly and case-sensitively against
                    // "<projectName> Team". With a null projectName it becomes " Team".
                    string defaultTeamName = projectName + " Team";
                    bool isDefaultTeam = false;

                    // Member requests start inside the team loop and are read afterwards. Index i
                    // of memberReadTasks matches index i of tfsTeams, so both lists must grow
                    // together.
                    List<Task<List<TeamMember>>> memberReadTasks = new List<Task<List<TeamMember>>>();

                    foreach (Microsoft.TeamFoundation.Core.WebApi.WebApiTeam team in teamsFromServer)
                    {
                        // The request is started without waiting, so member requests for all teams
                        // run while the loop continues.
                        Task<List<TeamMember>> memberReadTask = client.GetTeamMembersWithExtendedPropertiesAsync(projectNameFromUri, team.Id.ToString());
                        memberReadTasks.Add(memberReadTask);
                        if (team.Name == defaultTeamName)
                        {
                            isDefaultTeam = true;
                        }
                        else
                        {
                            isDefaultTeam = false;
                        }

                        // MembersCount starts at 0 and is filled in by the loop below.
                        tfsTeams.Add(new TfsTeam() { Name = team.Name, Description = team.Description, TeamId = team.Id, ProjectUri = projectUri, MembersCount = 0, CollectionId = projectCollectionGuid, IsDefaultTeam = isDefaultTeam });
                    }

                    for (int loop = 0; loop < memberReadTasks.Count; loop++)
                    {
                        var task = memberReadTasks[loop];

                        // A failed member read is logged and leaves MembersCount at 0 for that
                        // team. The other teams still get their counts.
                        try
                        {
                            List<Microsoft.VisualStudio.Services.WebApi.TeamMember> teamMembers = task.Result;
                            // Entry loop of tfsTeams is the team whose request sits at index loop
                            // of memberReadTasks.
                            tfsTeams[loop].MembersCount = teamMembers.Count;
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }
                    }

                    // Reports Success even when some member counts could not be read.
                    operationResult = new OperationResult(OperationStatusTypes.Success, tfsTeams);
                }
            }
            catch (Exception ex)
            {
                // The inner exception is logged when one exists, while the result carries the
                // outer exception.
                DebugLogger.LogError(ex.InnerException ?? ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            return operationResult;
        }

        /// <summary>
        /// Unlike the param overload, this one has no try/catch, so a failure while building the
        /// token reaches the caller's own handler.
        /// </summary>
        private static VssCredentials GetVssCredentials(string accessToken)
        {
            VssOAuthAccessToken vssOAuthToken = new VssOAuthAccessToken(accessToken);
            VssOAuthAccessTokenCredential vssOAuthAccessTokenCredential = GetVssOAuthCredential(vssOAuthToken);
            VssCredentials vssCredentials = new VssCredentials(vssOAuthAccessTokenCredential);
            return vssCredentials;
        }

        /// <summary>
        /// Assigns the static Helper.Logger that every Helper.Log call in this class writes
        /// through, then logs one Info line through it.
        /// </summary>
        public void SetLoggerInstance(ILogger logger)
        {
            Helper.Logger = logger;
            Helper.Log(LogLevel.Info, "VSO Api is running.");
        }

        /// <summary>
        /// Checks whether the server accepts the caller's identity. With no credentials the OAuth
        /// token is tried over REST. With credentials, a TfsConfigurationServer is built, given
        /// basic or Windows credentials according to IsTfsServiceCredentials, and probed through
        /// CatalogNode. Any exception ends as a Failed result rather than propagating.
        /// </summary>
        public OperationResult ValidateCredentials(Uri serverUri, ICredentials credentials, string accessToken)
        {
            OperationResult operationResult = null;

            try
            {
                // Both paths below connect to this collection-level URL.
                serverUri = GetServerUriWithCollectionOnly(serverUri);

                // A null credentials argument selects the token path over REST. Otherwise the SOAP
                // configuration server is used with the given credentials.
                if (credentials == null)
                {

                    // NOTE VSTS Token 
                    VssCredentials vssCredentials = new VssCredentials(new VssOAuthAccessTokenCredential(accessToken));
                    ProjectHttpClient projHttpClient = new ProjectHttpClient(serverUri, vssCredentials);
                    Task<IPagedList<TeamProjectReference>> task = projHttpClient.GetProjects();
                    // Success means only that a non-null first page of projects came back.
                    // Authentication errors surface as exceptions and are caught by the outer
                    // catch.
                    operationResult = new OperationResult(task.Result == null ? OperationStatusTypes.Failed : OperationStatusTypes.Success);
                }
                else
                {
                    // Created before the inner try so that the finally below can release it
                    // whatever the probe does.
                    TfsConfigurationServer ts = new TfsConfigurationServer(serverUri);

                    if (IsTfsServiceCredentials(serverUri, credentials))
                    {
                        Helper.Log(LogLevel.Debug, "IsTfsServiceCredentials() is TRUE");
                        // Cloud service credentials go as basic auth through ClientCredentials.
                        // All other credentials are assigned to Credentials and used for Windows
                        // authentication.
                        VssBasicCredential vssBasicCredential = new VssBasicCredential(credentials);
                        ts.ClientCredentials = new VssCredentials(vssBasicCredential);
                    }
                    else
                    {
                        Helper.Log(LogLevel.Debug, "IsTfsServiceCredentials() is FALSE");
                        ts.Credentials = credentials;
                    }

                    try
                    {
                        // Reading CatalogNode forces the server round trip that checks the
                        // credentials.
                        CatalogNode catalogNode = ts.CatalogNode;

                        if (catalogNode == null)
                            operationResult = new OperationResult(OperationStatusTypes.Failed, "Authentication failed: Unknown error occured.");
                        else
                            operationResult = OperationResult.SuccessWithNoMessage;
                    }
                    catch (Microsoft.TeamFoundation.TeamFoundationServerInvalidResponseException ex)
                    {
                        Helper.Log(LogLevel.Error, ex);
                        // An invalid server response is reported with the NetworkAccessDenied
                        // status code and no exception attached.
                        operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.NetworkAccessDenied, null);
                    }
                    catch (Exception ex)
                    {
                        Helper.Log(LogLevel.Error, ex);
                        operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
                    }
                    finally
                    {
                        // FlushServices, Disconnect and Dispose each sit in their own try, so a
                        // failure in one still lets the next one run. Such failures are logged at
                        // Debug level only.
                        if (ts != null)
                        {
                            try
                            {
                                ts.FlushServices();
                            }
                            catch (Exception ex)
                            {
                                Helper.Log(LogLevel.Debug, ex);
                            }
                            try
                            {
                                ts.Disconnect();
                            }
                            catch (Exception ex)
                            {
                                Helper.Log(LogLevel.Debug, ex);
                            }
                            try
                            {
                                ts.Dispose();
                            }
                            catch (Exception ex)
                            {
                                Helper.Log(LogLevel.Debug, ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            return operationResult;
        }

        /// <summary>
        /// Returns IsTfsServiceCredentials for the collection-level URL, so the result is true only
        /// for an https cloud host with a domainless NetworkCredential. A malformed or null URL is
        /// logged and gives false.
        /// </summary>
        public bool ValidateUserServer(Uri serverUri, ICredentials credentials, string accessToken)
        {
            DebugLogger.LogStart("TfsUtility", "GetCollectionLevelWorkItemTypes");
            bool isOwnerTenant = false;

            try
            {
                serverUri = GetServerUriWithCollectionOnly(serverUri);
                isOwnerTenant = IsTfsServiceCredentials(serverUri, credentials);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("TfsUtility", "GetCollectionLevelWorkItemTypes");
            return isOwnerTenant;
        }

        /// <summary>
        /// Returns an empty string without contacting the server.
        /// </summary>
        public string GetTfsServerInstanceId(string serverUrl, ICredentials credentials)
        {
            DebugLogger.LogDebug("TFSUtility.GetTfsServerInstanceId() :: START/END");
            string instanceId = string.Empty;
            return instanceId;
        }

        /// <summary>
        /// Collects the distinct work item type names of the collection. Projects are paged in and
        /// their templates read, then types are fetched once per distinct template. Names are
        /// deduplicated exactly as spelled and kept in first-seen order. Any failure is logged, and
        /// the names gathered so far are returned.
        /// </summary>
        public List<string> GetCollectionLevelWorkItemTypes(string serverUrl, ICredentials activeCredentials, string oAuthAccessToken = null)
        {
            DebugLogger.LogStart("TfsUtility", "GetCollectionLevelWorkItemTypes");
            List<string> workItemTypesList = new List<string>();

            try
            {
                Uri myServerUri = new Uri(serverUrl);

                myServerUri = GetServerUriWithCollectionOnly(myServerUri);

                // NOTE VSTS Token 
                VssCredentials vssCredentials = new VssCredentials(new VssOAuthAccessTokenCredential(oAuthAccessToken));
                ProjectHttpClient projHttpClient = new ProjectHttpClient(myServerUri, vssCredentials);
                List<string> processTemplates = new List<string>();
                // A null or empty project list skips every further call and gives an empty result.
                List<TeamProjectReference> allTeamProjectReferences = GetAllProjects(projHttpClient);

                if (allTeamProjectReferences != null && allTeamProjectReferences.Count > 0)
                {
                    List<TFSProjectInfo> allTeamProjects = GetProjectInfos(projHttpClient, allTeamProjectReferences);

                    if (allTeamProjects != null && allTeamProjects.Count > 0)
                    {
                        // NOTE WorkItemType entity
                        List<WorkItemType> workItemTypes = new List<WorkItemType>();

                        WorkItemTrackingHttpClient wiTracHttpClient = new WorkItemTrackingHttpClient(myServerUri, vssCredentials);
                        for (int loop = 0; loop < allTeamProjects.Count; loop++)
                        {
                            ITFSProjectInfo teamProjectInfo = allTeamProjects[loop];

                            // Work item types are fetched once per distinct process template,
                            // using the first project found with that template. The assumption is
                            // that projects sharing a template share their types.
                            if (!processTemplates.Contains(teamProjectInfo.ProcessTemplate))
                            {
                                processTemplates.Add(teamProjectInfo.ProcessTemplate);
                                // This blocking call runs once per distinct template. A failure
                                // here ends the loop but keeps the names already added.
                                workItemTypes = wiTracHttpClient.GetWorkItemTypesAsync(teamProjectInfo.ProjectId).Result;

                                foreach (WorkItemType workItemType in workItemTypes)
                                {
                                    // NOTE to find the WorkItem type
                                    if (!workItemTypesList.Contains(workItemType.Name))
                                        workItemTypesList.Add(workItemType.Name);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            DebugLogger.LogEnd("TfsUtility", "GetCollectionLevelWorkItemTypes");
            return workItemTypesList;
        }

        /// <summary>
        /// Returns field descriptions for one work item type, or for all types when wiType is null
        /// or empty. Projects and their templates are loaded the same way as in
        /// GetCollectionLevelWorkItemTypes, and each distinct template's types are read once.
        /// Errors are logged, and the fields gathered so far are returned.
        /// </summary>
        public List<WorkItemFieldsInfo> GetWorkItemFieldsByWorkItemType(string wiType,
            string serverUrl, ICredentials activeCredentials, string oAuthAccessToken = null)
        {
            DebugLogger.LogStart("TfsUtility", "GetWorkItemFieldsByWorkItemType");
            List<WorkItemFieldsInfo> workItemFields = new List<WorkItemFieldsInfo>();

            try
            {
                List<string> processTemplates = new List<string>();
                Uri myServerUri = new Uri(serverUrl);

                myServerUri = GetServerUriWithCollectionOnly(myServerUri);

                // NOTE VSTS Token 
                VssCredentials vssCredentials = new VssCredentials(new VssOAuthAccessTokenCredential(oAuthAccessToken));
                ProjectHttpClient projHttpClient = new ProjectHttpClient(myServerUri, vssCredentials);
                List<TeamProjectReference> allTeamProjectReferences = GetAllProjects(projHttpClient);

                if (allTeamProjectReferences != null && allTeamProjectReferences.Count > 0)
                {
                    List<TFSProjectInfo> allTeamProjects = GetProjectInfos(projHttpClient, allTeamProjectReferences);

                    if (allTeamProjects != null && allTeamProjects.Count > 0)
                    {
                        WorkItemTrackingHttpClient wiTracHttpClient = new WorkItemTrackingHttpClient(myServerUri, vssCredentials);

                        // An empty wiType gathers the fields of every type across all templates.
                        // Fields are deduplicated by reference name, and the first one seen is
                        // kept.
                        if (string.IsNullOrEmpty(wiType))
                        {
                            for (int loop = 0; loop < allTeamProjects.Count; loop++)
                            {
                                ITFSProjectInfo teamProjectInfo = allTeamProjects[loop];
                                if (!processTemplates.Contains(teamProjectInfo.ProcessTemplate))
                                {
                                    processTemplates.Add(teamProjectInfo.ProcessTemplate);
                                    // NOTE WorkItemType entity
                                    List<WorkItemType> workItemTypes = wiTracHttpClient.GetWorkItemTypesAsync(teamProjectInfo.ProjectId).Result;

                                    foreach (WorkItemType workItemType in workItemTypes)
                                    {
                                        foreach (WorkItemTypeFieldInstance item in workItemType.Fields)
                                        {
                                            // Exists scans the whole list for each field, so the
                                            // cost grows with the number of fields times the
                                            // number of types.
                                            if (!workItemFields.Exists(@field => @field.ReferenceName == item.ReferenceName))
                                            {
                                                ICollection<string> allowedValues = new List<string>();
                                                if (item.AllowedValues != null)
                                                {
                                                    foreach (string val in item.AllowedValues)
                                                    {
                                                        // Each allowed value is copied as text into a fresh
                                                        // list that belongs to the result.
                                                        allowedValues.Add(val.ToString());
                                                    }
                                                }
                                                // Type holds the CLR type name of the field instance
                                                // object, not the field's data type.
                                                workItemFields.Add(new WorkItemFieldsInfo() { Name = item.Name, ReferenceName = item.ReferenceName, Type = item.GetType().ToString(), AllowedValues = allowedValues });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int loop = 0; loop < allTeamProjects.Count; loop++)
                            {
                                ITFSProjectInfo teamProjectInfo = allTeamProjects[loop];
                                if (!processTemplates.Contains(teamProjectInfo.ProcessTemplate))
                                {
                                    processTemplates.Add(teamProjectInfo.ProcessTemplate);
                                    List<WorkItemType> workItemTypes = wiTracHttpClient.GetWorkItemTypesAsync(teamProjectInfo.ProjectId).Result;
                                    // The type name must match exactly, case included. A template
                                    // lacking the type is skipped, and the next distinct template
                                    // is tried.
                                    WorkItemType workItemType = workItemTypes.Find(x => x.Name == wiType);

                                    // A missing type, or one with no fields, moves on to the next
                                    // distinct template instead of stopping.
                                    if (workItemType?.Fields != null && workItemType.Fields.Any())
                                    {
                                        foreach (var item in workItemType.Fields)
                                        {
                                            if (!workItemFields.Exists(@field => @field.ReferenceName == item.ReferenceName))
                                            {
                                                ICollection<string> allowedValues = new List<string>();
                                                if (item.AllowedValues != null)
                                                {
                                                    foreach (string val in item.AllowedValues)
                                                    {
                                                        allowedValues.Add(val.ToString());
                                                    }
                                                }
                                                workItemFields.Add(new WorkItemFieldsInfo() { Name = item.Name, ReferenceName = item.ReferenceName, Type = item.GetType().ToString(), AllowedValues = allowedValues });
                                            }
                                        }
                                        // The search stops after the first template whose matching
                                        // type has fields, so fields from other templates are
                                        // never merged in.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("TfsUtility", "GetWorkItemFieldsByWorkItemType");

            return workItemFields;
        }

        /// <summary>
        /// Collects distinct relation (link) type names. Projects are paged in, one relation-type
        /// call is made per distinct template, and the names are merged without duplicates. Errors
        /// are logged, and the names gathered so far are returned.
        /// </summary>
        public List<string> GetCollectionLevelLinkTypes(string serverUrl, ICredentials activeCredentials, string oAuthAccessToken = null)
        {
            DebugLogger.LogStart("TfsUtility", "GetCollectionLevelLinkTypes");
            List<string> linkTypesList = new List<string>();

            try
            {
                List<string> processTemplates = new List<string>();
                Uri myServerUri = new Uri(serverUrl);

                myServerUri = GetServerUriWithCollectionOnly(myServerUri);

                // NOTE VSTS Token 
                VssCredentials vssCredentials = new VssCredentials(new VssOAuthAccessTokenCredential(oAuthAccessToken));
                ProjectHttpClient projHttpClient = new ProjectHttpClient(myServerUri, vssCredentials);
                List<TeamProjectReference> allTeamProjectReferences = GetAllProjects(projHttpClient);
                // Unlike the sibling methods, this one does not check for an empty reference list
                // first. GetProjectInfos then just returns an empty list.
                List<TFSProjectInfo> allTeamProjects = GetProjectInfos(projHttpClient, allTeamProjectReferences);

                if (allTeamProjects != null && allTeamProjects.Count > 0)
                {
                    WorkItemTrackingHttpClient witHttpClient = new WorkItemTrackingHttpClient(myServerUri, vssCredentials);
                    for (int loop = 0; loop < allTeamProjects.Count; loop++)
                    {
                        ITFSProjectInfo teamProjectInfo = allTeamProjects[loop];
                        if (!processTemplates.Contains(teamProjectInfo.ProcessTemplate))
                        {
                            processTemplates.Add(teamProjectInfo.ProcessTemplate);
                            // A blocking request whose result list is merged into linkTypesList
                            // below.
                            List<WorkItemRelationType> allRelationTypes = witHttpClient.GetRelationTypesAsync(teamProjectInfo.ProjectId).Result;
                            foreach (WorkItemRelationType item in allRelationTypes)
                            {
                                // Link type names are deduplicated exactly as spelled, and the
                                // first template's order is kept.
                                if (!linkTypesList.Exists(@relType => @relType == item.Name))
                                {
                                    linkTypesList.Add(item.Name);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            DebugLogger.LogEnd("TfsUtility", "GetCollectionLevelLinkTypes");
            return linkTypesList;
        }

        /// <summary>
        /// The same paging as GetProjectList: skip advances by the number of items gathered and
        /// stops at an empty or null page.
        /// </summary>
        private List<TeamProjectReference> GetAllProjects(ProjectHttpClient projectHttpClient)
        {
            DebugLogger.LogStart("TfsUtility", "GetAllProjects");

            List<TeamProjectReference> allTeamProjectReferences = new List<TeamProjectReference>();

            // NOTE: Paged List
            int skip = 0;
            int iterationCounter = 0;
            IEnumerable<TeamProjectReference> allProjRef = null;
            do
            {
                iterationCounter++;
                // Each page is awaited before the next one is requested, so pages are fetched one
                // after another.
                allProjRef = projectHttpClient.GetProjects(skip: skip).Result;
                if (allProjRef != null && allProjRef.Any())
                {
                    allTeamProjectReferences.AddRange(allProjRef);
                    skip = allTeamProjectReferences.Count;
                }
            }
            while (allProjRef != null && allProjRef.Any());

            DebugLogger.LogInfo("iteration: " + iterationCounter);
            DebugLogger.LogEnd("TfsUtility", "GetAllProjects");

            return allTeamProjectReferences;
        }

        /// <summary>
        /// Starts one GetProject request per reference, then waits on each in reference order. It
        /// builds TFSProjectInfo from the project's URL, name, state, template name and
        /// source-control type. A faulted request ends the ForEach with AggregateException, which
        /// is logged, and the projects built before it are returned.
        /// </summary>
        private List<TFSProjectInfo> GetProjectInfos(ProjectHttpClient projectHttpClient, List<TeamProjectReference> allTeamProjectReferences)
        {
            DebugLogger.LogStart("TfsUtility", "GetProjectInfos");

            // NOTE: Project Info List
            List<TFSProjectInfo> projectInfoList = new List<TFSProjectInfo>();
            List<Task<TeamProject>> getProjectTasks = new List<Task<TeamProject>>();
            Task<TeamProject> getProjectTask = null;
            foreach (TeamProjectReference tProjRef in allTeamProjectReferences)
            {
                // NOTE: Use the Id for condition - REST call
                getProjectTask = projectHttpClient.GetProject(tProjRef.Id.ToString(), true, false);

                getProjectTasks.Add(getProjectTask);
            }

            try
            {
                getProjectTasks.ForEach(task =>
                {
                    Task<TeamProject> t = task;
                    if (t != null)
                    {
                        t.Wait();

                        TeamProject tProj = task.Result;
                        Guid tProjGuid = new Guid(tProj.Id.ToString());

                        // The Git check is case-insensitive, as in GetProjectList.
                        var isGitSourceControl = tProj.Capabilities["versioncontrol"]["sourceControlType"].ToLower() == "git";
                        projectInfoList.Add(new TFSProjectInfo(tProj.Url, tProj.Name, tProj.State.ToString(), tProj.Capabilities["processTemplate"]["templateName"], tProjGuid, isGitSourceControl));
                    }
                });
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("TfsUtility", "GetProjectInfos");

            return projectInfoList;
        }

        /// <summary>
        /// Reads the IsTfsEmbed app setting. bool.TryParse accepts "true" in any letter case, while
        /// "yes", "1" or an empty value give false.
        /// </summary>
        public static bool IsTfsEmbed()
        {
            bool isTfsEmbed = false;

            // A missing or unparsable setting gives false.
            if (ConfigurationManager.AppSettings["IsTfsEmbed"] == null)
            {
                return isTfsEmbed;
            }

            bool.TryParse(ConfigurationManager.AppSettings["IsTfsEmbed"], out isTfsEmbed);
            return isTfsEmbed;
        }

        /// <summary>
        /// Checks that the project's Git repository exists and reports the outcome as an
        /// OperationResult. The repository name is taken from the project-based name, the
        /// GIT.DefaultRepoName setting or the project name, then looked up through IsRepoExists.
        /// </summary>
        public static OperationResult CheckRepo(string serverUri, string collectionName,
            string projectName, ICredentials credentials, string collectionId = null)
        {
            OperationResult opResult = null;

            // CreateRepoName's out value goes into repoName, and its return value, the URI, goes
            // into altRepoName.
            string repoName = string.Empty;
            // Both the URI and the alternate name computed here are left unused by this method.
            // Only CreateRepoName's other effects could matter.
            string altRepoName = CreateRepoName(serverUri, collectionName, projectName,
                out repoName, false, collectionId);
            bool isExists = false;
            // With GIT.DefaultRepoName unset, the message reads "Default repo '' not found in
            // current project".
            string errorMessage = string.Format("Default repo '{0}' not found in current project",
                ConfigurationManager.AppSettings["GIT.DefaultRepoName"]);

            try
            {
                // The cast throws InvalidCastException when credentials is another ICredentials
                // type, and the catch turns that into Failed with the exception's message. A null
                // credentials casts to null and fails inside IsRepoExists, which reports not
                // found.
                RapidScData data = new RapidScData()
                {
                    BaseUri = new Uri(serverUri),
                    Credential = (NetworkCredential)credentials,
                    ProjectName = projectName
                };

                string defaultRepoName = ConfigurationManager.AppSettings["GIT.DefaultRepoName"] ?? string.Empty;
                string gitRepoNameToUse = CommonUtility.GetGitProjectBasedRepoName(projectName, collectionName, collectionId);

                // Repository name order: the project-based name first, then the
                // GIT.DefaultRepoName setting, then the project name itself.
                if (string.IsNullOrEmpty(gitRepoNameToUse))
                {
                    data.GITRepoName = string.IsNullOrEmpty(defaultRepoName) ? projectName : defaultRepoName;
                }
                else
                {
                    data.GITRepoName = gitRepoNameToUse;
                }
                // IsRepoExists catches its own errors, so auth or network problems arrive here as
                // false, not as an exception.
                isExists = IsRepoExists(data);

                // A Failed result carries the not-found message, while Success carries no message.
                opResult = new OperationResult(isExists ? OperationStatusTypes.Success : OperationStatusTypes.Failed);
                if (!isExists)
                {
                    opResult.Message = errorMessage;
                }
            }
            catch (Exception ex)
            {
                // Only this HResult is mapped to a success carrying UnauthorizedAccess plus the
                // missing-repo message; every other exception becomes an Error carrying the
                // exception's own message.
                if (ex.HResult == -2146233088) //HttpException
                {
                    opResult = new OperationResult(OperationStatusTypes.Success, WAStatusCode.UnauthorizedAccess);
                    opResult.Message = errorMessage;
                }
                else
                {
                    opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
                    opResult.Message = ex.Message;
                }
            }

            return opResult;
        }

        /// <summary>
        /// Lists the repositories of data.ProjectName on data.BaseUri and looks for one named
        /// data.GITRepoName.
        /// </summary>
        public static bool IsRepoExists(RapidScData data)
        {
            DebugLogger.LogStart("GitRapidSc", "IsRepoExists");

            bool exists = false;

            try
            {
                // A null data.Credential throws here, and the catch below turns that into false.
                VssCredentials credentials = GetVssCredentials(data.Credential);
                var client = new GitHttpClient(data.BaseUri, credentials);
                // The name match is exact and case-sensitive. Any failure, including auth errors,
                // is logged and reported as "not found".
                var repo = client.GetRepositoriesAsync(data.ProjectName).Result.Find(r => r.Name == data.GITRepoName);
                exists = (repo != null);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("GitRapidSc", "IsRepoExists");

            return exists;
        }

        /// <summary>
        /// There is no catch here, so a null credential throws NullReferenceException to the caller
        /// when UserName is read.
        /// </summary>
        public static VssCredentials GetVssCredentials(NetworkCredential credential)
        {
            DebugLogger.LogStart("RapidScUtility", "GetVssCredentials");

            VssCredentials vssCredentials = null;
            // An empty user name means the password is treated as a token and sent as basic auth
            // with an empty user. Otherwise Windows authentication is used.
            if (string.IsNullOrEmpty(credential.UserName))
            {
                vssCredentials = new VssCredentials(new VssBasicCredential(string.Empty, credential.Password));
            }
            else
            {
                vssCredentials = new VssCredentials(new WindowsCredential(credential));
            }

            DebugLogger.LogEnd("RapidScUtility", "GetVssCredentials");

            return vssCredentials;
        }

        public static string CreateRepoName(string serverUri, string collectionName,
            string projectName, out string altRepoName, bool checkForRepo = false, string collectionId = null)
        {
            string defaultRepoName = ConfigurationManager.AppSettings["GIT.DefaultRepoName"] ?? string.Empty;
            string repoURI = string.Empty;
            string gitRepoNameToUse = CommonUtility.GetGitProjectBasedRepoName(projectName, collectionName, collectionId);

            // When checkForRepo is set and there is no project-based name, an empty URI and a null
            // altRepoName come back. The non-short-circuit & still evaluates both sides.
            if (string.IsNullOrEmpty(gitRepoNameToUse) & checkForRepo)
            {
                altRepoName = null;
            }
            else
            {
                if (string.IsNullOrEmpty(gitRepoNameToUse))
                {
                    if (string.IsNullOrEmpty(defaultRepoName))
                    {
                        // Only the local copy changes; the app setting itself is left as it is.
                        defaultRepoName = projectName;
                        // Here the repository carries the project's name and the URL has no
                        // project segment, e.g. "<server>/_git/Proj". altRepoName is set to empty.
                        repoURI = new Uri(serverUri + "/_git/" + defaultRepoName).ToString();
                        altRepoName = string.Empty;
                    }
                    else
                    {
                        altRepoName = defaultRepoName;
                        repoURI = new Uri(serverUri + "/" + projectName + "/_git/" + defaultRepoName).ToString();
                    }
                }
                else
                {
                    altRepoName = gitRepoNameToUse;
                    repoURI = new Uri(serverUri + "/" + projectName + "/_git/" + gitRepoNameToUse).ToString();
                }

                // Spaces are escaped by hand, because Uri.ToString() returns the unescaped form,
                // e.g. "My Proj" becomes "My%20Proj".
                repoURI = repoURI.Replace(" ", "%20");
            }

            return repoURI;
        }

        /// <summary>
        /// Returns a Failed result without contacting the server, whatever the arguments.
        /// </summary>
        public OperationResult GetCompatibleProjectsByWorkItemTypes(string serverUrl, ICredentials activeCredentials, string projectName, string oAuthAccessToken = null)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);

            return result;
        }

        #endregion
        #endregion
    }
}
