/*
 * Implements ITfsUtility for TFS 2017 and the hosted service, using both the TFS client object
 * model and the REST clients. Each call connects in one of three ways: with an OAuth token when no
 * credentials are given, with basic credentials for a hosted account whose credential has an empty
 * domain, or with Windows credentials otherwise. Through these connections it lists collections,
 * projects, teams, process templates, work item types, fields, link types and area or iteration
 * trees, and it checks whether a project uses a Git repository. Field lookups trigger a background
 * fill that stores each project's work item type fields in Redis, then writes a server-level
 * marker key; readers wait for that fill and read only when the marker exists. Deleted workspace
 * ids are kept in a static list that every access locks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.Serialization;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Integration.Mongo;
using Integration.TFS.Utility;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.ProcessConfiguration.Client;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.OAuth;
using Microsoft.VisualStudio.Services.WebApi;
using torneTo.Web.Common.Entities;
using System.Configuration;
using System.Threading.Tasks;
using System.Diagnostics;

namespace Integration.TFS.TFS2017.Implementation
{
    using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;

    internal sealed class TFSUtility : ITfsUtility
    {
        /// <summary>
        /// Keys into a REST TeamProject's Capabilities dictionary, as in
        /// Capabilities["versioncontrol"]["sourceControlType"] and
        /// Capabilities["processTemplate"]["templateName"].
        /// </summary>
        private const string VERSION_CONTROL = "versioncontrol";
        private const string PROCESS_TEMPLATE = "processTemplate";
        private const string SOURCE_CONTROL_TYPE = "sourceControlType";
        private const string TEMPLATE_NAME = "templateName";
        private const string GIT = "git";
        /// <summary>
        /// Holds the instance that GetInstance creates on its first call and returns on every later
        /// call.
        /// </summary>
        private static ITfsUtility mInstance = null;
        /// <summary>
        /// Workspace ids shared by all callers; each access locks this list object itself, so the
        /// reference must never be replaced.
        /// </summary>
        private static List<string> mWorkSpaceToBeDeleted = new List<string>();
        /// <summary>
        /// Holds the continuation task of the latest Redis field fill, not the project tasks
        /// themselves, so waiting on it also covers the write of the marker key. It is checked so a
        /// second fill is not started while one runs, and readers wait on it before reading.
        /// </summary>
        private static  Task mTaskWiFieldInstancesFromRestApiPool = null;
        /// <summary>
        /// Times the current fill; it is read by the "already running" log while the fill is still
        /// in progress and stopped in the continuation or on a setup failure.
        /// </summary>
        private static Stopwatch mStFieldTask = null;
        /// <summary>
        /// Pairs of (work item type name, Redis key) written during the current fill. The list is
        /// rebuilt at the start of each fill, appended to under a lock from the parallel project
        /// tasks, and serialized into the server marker once they all finish.
        /// </summary>
        private static List<KeyValuePair<string, string>> mWiFieldTypeKeyForRedis = null;
        /// <summary>
        /// Private so that instances come only from GetInstance.
        /// </summary>
        private TFSUtility()
        {
            
        }

        /// <summary>
        /// Starts, without waiting for it, a fill that reads each project's work item types through
        /// REST and caches their field instances in Redis. It returns at once when the server
        /// marker already lists keys or when an earlier fill is still running, so it can be called
        /// before every field lookup. GetWiTypeFieldAllowedValueFromRedis is the reader that waits
        /// for this fill.
        /// </summary>
        private void RunWorkitemFieldInstanceRESTApiInTaskPool(Uri serverUri,TfsTeamProjectCollection tfs,VssCredentials vssCredential,WorkItemStore workItemStore)
        {
            string methodLog = "TFSUtility.RunWorkitemFieldInstanceRESTApiInTaskPool";
            DebugLogger.LogDebug($"{methodLog}: START");
            List<KeyValuePair<string, string>> wiTypeFieldKeyForRedis = null;
            // The marker is keyed by serverUri.ToString(); the reader passes uri.ToString() of the
            // same Uri, so both build the same key.
            bool isCacheSettedAlready = GetIsRedisWiTypeFieldInstanceExist(serverUri.ToString(),out wiTypeFieldKeyForRedis);
            List<Task> tasks = new List<Task>();
            // A marker that exists but holds no pairs, for example after a fill in which every
            // project failed, does not count, and the fill runs again.
            if(isCacheSettedAlready && wiTypeFieldKeyForRedis != null && wiTypeFieldKeyForRedis.Count > 0)
            {
                DebugLogger.LogDebug($"{methodLog} END fields already added in redis ");
                return;
            }
            else if (mTaskWiFieldInstancesFromRestApiPool != null && !mTaskWiFieldInstancesFromRestApiPool.IsCompleted)
            {
                DebugLogger.LogDebug($"{methodLog} END task is already running time:{mStFieldTask.Elapsed}");
                return;
            }
            try
            {
                // The list must be assigned before any project task runs, because
                // SetRedisWiTypeFieldInstance locks on it and locking a null reference throws
                // ArgumentNullException.
                mWiFieldTypeKeyForRedis = new List<KeyValuePair<string, string>>();
                mStFieldTask = Stopwatch.StartNew();
                List<Tuple<Guid,string>> projectsUriGuid = new List<Tuple<Guid, string>>();
                Guid projectGuid = Guid.Empty;
                string projectUri = string.Empty;
                //run tasks in parallel
                var wItRestApiClient = new WorkItemTrackingHttpClient(serverUri, vssCredential);
                // One task per project in the collection's work item store. The tasks are built
                // unstarted and handed as a group to CommonUtility.RunTaskPool with the value 20.
                foreach (Project project in workItemStore.Projects)
                {
                    Task task1 = new Task(() =>
                    {
                        try
                        {
                            //get work item types including their fields
                            projectGuid = project.Guid;
                            projectUri = project.Uri.ToString();
                            DebugLogger.LogDebug($"{methodLog} projectUri:{project.Uri.ToString()} task running ");
                            // Blocks the task's thread on the REST call for this project's types;
                            // any failure surfaces here as an exception caught below.
                            List<WorkItemType> workItemTypes = wItRestApiClient.GetWorkItemTypesAsync(project.Guid).Result;
                            foreach (var witype in workItemTypes)
                            {
                                // Types that have no fields are not cached, so a later lookup for
                                // them finds no key and yields an empty allowed-value list.
                                if(witype == null || witype.Fields == null || witype.Fields.Count() == 0)
                                {
                                    DebugLogger.LogDebug($"{methodLog} workItemType or its fields is null");
                                    continue;
                                }
                                SetRedisWiTypeFieldInstance(project.Uri.ToString(), witype.Name, witype.Fields.ToList());
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogDebug($"error: projectUri:{project.Uri.ToString()} task running  {methodLog}");
                            DebugLogger.LogError(ex);
                        }
                    });
                    tasks.Add(task1);
                }
                DebugLogger.LogDebug($"{methodLog} waiting for task to finish ");
                // The continuation runs once the pooled tasks end, whatever their outcome, and
                // writes the marker from the pairs gathered so far. The field keeps this
                // continuation, not the pool task.
                mTaskWiFieldInstancesFromRestApiPool = CommonUtility.RunTaskPool(tasks, 20)
                    .ContinueWith((Task completedTask) => {
                mStFieldTask.Stop();
                DebugLogger.LogDebug($"{methodLog} END time:{mStFieldTask.Elapsed}"); SetIsRedisWiTypeFieldInstanceExist(serverUri.ToString()); }
                );
            } catch (Exception ex)
            {
                mStFieldTask.Stop();
                DebugLogger.LogDebug($"error: {methodLog} time:{mStFieldTask.Elapsed}");
                DebugLogger.LogError(ex);
            }
            
        }

        /// <summary>
        /// Stores one type's field list under the key "{projectUri} | {wiType}", for example
        /// "{projectUri} | Bug", with a 48-hour expiry, and records the pair for the marker. Empty
        /// inputs are skipped and leave no pair.
        /// </summary>
        private static void SetRedisWiTypeFieldInstance(string projectUri, string wiType, List<WorkItemTypeFieldInstance> fieldIns)
        {
            string keyName = $"{projectUri} | {wiType}";
            string methodLog = "TFSUtility.SetRedisWiTypeFieldInstance redis";
            if(string.IsNullOrEmpty(wiType) || string.IsNullOrEmpty(projectUri))
            {
                DebugLogger.LogDebug($"{methodLog} wiType/projectUri is null ");
                return;
            }

            // An existing entry is deleted first, so the write below always starts from an absent
            // key and gets a fresh 48-hour expiry.
            if (RedisHelper.KeyExist(keyName))
            {
                RedisHelper.RemoveFromCache(keyName);
                DebugLogger.LogDebug($"{methodLog} wiType:{wiType} uri:{projectUri} removed in redis");
            }
            if (!RedisHelper.KeyExist(keyName))
            {
                try
                {
                    DebugLogger.LogDebug($"{methodLog} wiType:{wiType} uri:{projectUri} saving in redis");
                    RedisHelper.SaveInCache(keyName, CommonUtility.Serialize(fieldIns), new TimeSpan?(TimeSpan.FromHours(48.0)));
                    // Project tasks run in parallel and List<T> is not thread-safe for adds, so
                    // the shared list is locked around each append.
                    lock (mWiFieldTypeKeyForRedis)
                    {
                        mWiFieldTypeKeyForRedis.Add(new KeyValuePair<string, string>(wiType, keyName));
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogDebug($"error: {methodLog} wiType:{wiType} uri:{projectUri} saving in redis");
                    DebugLogger.LogError(ex);
                }
            }
        }

        /// <summary>
        /// Reads back the list that SetRedisWiTypeFieldInstance stored under the same "{projectUri}
        /// | {wiType}" key. It returns null for empty inputs, a missing key or a failed
        /// deserialization.
        /// </summary>
        private static List<WorkItemTypeFieldInstance> GetRedisWiTypeFieldInstance(string projectUri, string wiType)
        {
            string methodLog = "TFSUtility.GetRedisWiTypeFieldInstance";
            string keyName = $"{projectUri} | {wiType}";
            List<WorkItemTypeFieldInstance> fieldsIns = null;
            if (string.IsNullOrEmpty(wiType) || string.IsNullOrEmpty(projectUri))
            {
                DebugLogger.LogDebug($"{methodLog} wiType/projectUri is null ");
                return fieldsIns;
            }
            if (RedisHelper.KeyExist(keyName))
            {
                try
                {
                    DebugLogger.LogDebug($"{methodLog} wiType:{wiType} uri:{projectUri} loading from redis");
                    fieldsIns =CommonUtility.Deserialize<List<WorkItemTypeFieldInstance>>(RedisHelper.LoadFromCache(keyName));
                }
                catch (Exception ex)
                {
                    DebugLogger.LogDebug($"error: {methodLog} wiType:{wiType} uri:{projectUri} loading from redis");
                    DebugLogger.LogError(ex);
                }
            }
            return fieldsIns;
        }

        /// <summary>
        /// Returns the allowed values of one field of one work item type in one project, taken from
        /// the Redis cache. The result is never null: it is an empty list whenever the fill has not
        /// produced a marker, the type has no cached entry, or the field has no allowed values.
        /// </summary>
        private List<string> GetWiTypeFieldAllowedValueFromRedis(string serverUri, string projectUri,string wiType,string fieldRefName)
        {
            string methodLog = "TFSUtility.GetAllowedValueFieldFromRedis";
            // Blocks until the running fill and its marker write finish, so the first lookup after
            // a fill starts pays the whole fill time. A failed wait is only logged, and the method
            // goes on to read whatever was cached.
            if (mTaskWiFieldInstancesFromRestApiPool != null && mTaskWiFieldInstancesFromRestApiPool.IsCompleted == false)
            {
                try
                {
                    DebugLogger.LogDebug($"{methodLog} waiting for task");
                    mTaskWiFieldInstancesFromRestApiPool.Wait();

                }
                catch (Exception exWait)
                {
                    DebugLogger.LogDebug($"error: on task waiting {methodLog}");
                    DebugLogger.LogError(exWait);
                }
            }
            List<KeyValuePair<string, string>> wiTypeFieldKeyForRedis = null;
            bool isCacheSettedAlready = GetIsRedisWiTypeFieldInstanceExist(serverUri, out wiTypeFieldKeyForRedis);
            List<string> allowedFieldValues = new List<string>();
            // Per-type keys are read only when the marker exists and lists pairs, so entries left
            // over from an expired or unfinished fill are ignored.
            if (isCacheSettedAlready && wiTypeFieldKeyForRedis != null && wiTypeFieldKeyForRedis.Count > 0)
            {
                //get field types
                List<WorkItemTypeFieldInstance> fieldsIns = GetRedisWiTypeFieldInstance(projectUri, wiType);
                if(fieldsIns == null || fieldsIns.Count() == 0)
                {
                    DebugLogger.LogDebug($"{methodLog} fieldsIns is null");
                    return allowedFieldValues;
                }
                foreach (var v in fieldsIns)
                {
                    if (v == null)
                    {
                        DebugLogger.LogDebug($"{methodLog} field is null");
                        continue;
                    }
                    // The reference name match is ordinal and case-sensitive. If several entries
                    // match, the last one that has allowed values supplies the result.
                    if (string.Equals(v.ReferenceName, fieldRefName))
                    {
                        var type = v.GetType();
                        //get allowed values
                        if (v.AllowedValues != null && v.AllowedValues.Count() > 0)
                        {
                            allowedFieldValues = v.AllowedValues.ToList();
                        }
                    }
                }
            }
            int totalFld = allowedFieldValues == null ? 0 : allowedFieldValues.Count();
            DebugLogger.LogDebug($"{methodLog} allowedValueCount:{totalFld} wiType:{wiType} fieldRefName:{fieldRefName} projectUri:{projectUri}");
            return allowedFieldValues;
        }

        /// <summary>
        /// Reports whether the server marker "{serverUri} | IsWiTypeFieldInstanceExist" exists and,
        /// if so, returns its deserialized pairs. The out list stays null when the key is absent.
        /// </summary>
        private static bool GetIsRedisWiTypeFieldInstanceExist(string serverUri, out List<KeyValuePair<string, string>> wiTypeFieldKeyForRedis)
        {
            string keyName = $"{serverUri} | IsWiTypeFieldInstanceExist";
            string methodLog = "TFSUtility.GetIsRedisWiTypeFieldInstanceExist ";
            bool isCacheExist = false;
            wiTypeFieldKeyForRedis = null;
            if (RedisHelper.KeyExist(keyName))
            {
                isCacheExist = true;
                string val = RedisHelper.LoadFromCache(keyName);
                wiTypeFieldKeyForRedis = CommonUtility.Deserialize<List<KeyValuePair<string, string>>>(val);
                DebugLogger.LogDebug($"{methodLog} keyExist:{keyName}");
            }
            return isCacheExist;
        }

        /// <summary>
        /// Rewrites the server marker with the pairs gathered in the current fill, with a 48-hour
        /// expiry. It is called from the fill's continuation after every project task has ended. A
        /// null list is stored as an empty string.
        /// </summary>
        private static void SetIsRedisWiTypeFieldInstanceExist(string serverUri)
        {
            string keyName = $"{serverUri} | IsWiTypeFieldInstanceExist";
            string methodLog = "TFSUtility.SetIsRedisWiTypeFieldInstanceExist ";
            if (RedisHelper.KeyExist(keyName))
            {
                RedisHelper.RemoveFromCache(keyName);
            }
            if (!RedisHelper.KeyExist(keyName))
            {
                string data = mWiFieldTypeKeyForRedis == null ? string.Empty: CommonUtility.Serialize(mWiFieldTypeKeyForRedis);
                RedisHelper.SaveInCache(keyName, data, new TimeSpan?(TimeSpan.FromHours(48.0)));
                DebugLogger.LogDebug($"{methodLog} key saved in redis");
            }
        }

        /// <summary>
        /// Opens the configuration server with the caller's token, or else with its credentials as
        /// basic or Windows ones, as GetTeams and GetProjectList open it.
        /// </summary>
        private static TfsConfigurationServer OpenConfigurationServer(Uri serverUri, ICredentials credentials, string accessToken)
        {
            TfsConfigurationServer tcs = new TfsConfigurationServer(serverUri);
            if (credentials == null)
                tcs.ClientCredentials = new VssOAuthAccessTokenCredential(accessToken);
            else if (IsTfsServiceCredentials(serverUri, credentials))
                tcs.ClientCredentials = new VssBasicCredential(credentials);
            else
                tcs.Credentials = credentials;
            return tcs;
        }

        internal static bool IsTfsServiceCredentials(Uri serverUri, ICredentials credentials)
        {
            Helper.Log(LogLevel.Debug, "Start - TFSUtility.IsTfsServiceCredentials(): serverUri(" + (serverUri?.ToString()) + ")");
            bool isTfsService = false;
            NetworkCredential nc = credentials as NetworkCredential;
            if (nc != null)
            {
                Helper.Log(LogLevel.Debug, "Checking for: User Name: '" + nc.UserName + "', Domain: '" + nc.Domain + "'");
                if (serverUri.Scheme.ToLower() == "https")
                {
                    if (serverUri.Host.ToLower().EndsWith("visualstudio.com") || serverUri.Host.ToLower().EndsWith("dev.azure.com"))
                    {
                        if (string.IsNullOrEmpty(nc.Domain))
                            isTfsService = true;
                    }
                }
            }
            Helper.Log(LogLevel.Debug, "End - TFSUtility.IsTfsServiceCredentials()");
            return isTfsService;
        }

        /// <summary>
        /// Get Singleton instance of <seealso cref="ITfsUtility"/>
        /// </summary>
        /// <returns>Returns instance of <seealso cref="ITfsUtility"/></returns>
        internal static ITfsUtility GetInstance()
        {
            // Created lazily on the first call; later calls return the same object.
            if (mInstance == null)
                mInstance = new TFSUtility();
            return mInstance;
        }

        /// <summary>
        /// Maintain a queue of workspace which have been deleted. Also thread synchronized
        /// </summary>
        internal static void AddDeletedWorkSpace(string id)
        {
            // Duplicate ids are ignored, so the list holds each id at most once.
            lock (mWorkSpaceToBeDeleted)
            {
                if (!mWorkSpaceToBeDeleted.Contains(id))
                    mWorkSpaceToBeDeleted.Add(id);
            }
        }

        /// <summary>
        /// Returns a <seealso cref="IDictionary"/> for a Team Project populated with required parameters.
        /// </summary>
        /// <param name="teamProjectName">Name of the Team Project.</param>
        /// <returns>Returns a <seealso cref="IDictionary"/> for a Team Project populated with required parameters.</returns>
        internal static IDictionary GetParamsDictionary(string teamProjectName)
        {
            // The result is a Dictionary<string, string> with the single key "project"; a null
            // name is stored as a null value.
            return new Dictionary<string, string>()
            {
                {"project", teamProjectName}
            };
        }

        /// <summary>
        /// Remove from the queue maintained for deleted work spaces. Also thread synchronized.
        /// </summary>
        internal static void RemoveDeletedWorkSpace(string id)
        {
            lock (mWorkSpaceToBeDeleted)
            {
                // Removing an id that is not in the list does nothing.
                if (mWorkSpaceToBeDeleted.Contains(id))
                    mWorkSpaceToBeDeleted.Remove(id);
            }
        }

        /// <summary>
        /// Checks id a particular workspace has been deleted. Also thread synchronized.
        /// </summary>
        internal static bool HasDeletedWorkSpace(string id)
        {
            lock (mWorkSpaceToBeDeleted)
            {
                return mWorkSpaceToBeDeleted.Contains(id);
            }
        }

        /// <summary>
        /// Checks whether the project pointed to by the given URI is a GIT Project or not.
        /// </summary>
        /// <param name="vssCore">The <seealso cref="VersionControlServer"/> object.</param>
        /// <param name="serverUri">URI of the Server.</param>
        /// <param name="collectionName">Name of the Project Collection.</param>
        /// <param name="projectName">Name of the Project.</param>
        /// <param name="credentials">A <seealso cref="System.Net.ICredentials" /> object containing login informaiton required for authentication.</param>
        /// <param name="collectionId"></param>
        /// <returns>Returns true if the project is a GIT Project, false otherwise.</returns>
        internal static bool IsGitProject(VersionControlServer vssCore, string serverUri, string collectionName
            , string projectName, ICredentials credentials, string collectionId = null)
        {
            // Every failure path, including the cast of credentials to NetworkCredential when they
            // are another type, ends in false, except the version control probe, where a failure
            // means Git.
            bool isGitProject;

            try
            {
                string altRepoName;
                // With checkForRepo true, the returned URL is empty exactly when no per-project
                // repo name is configured, and that case is decided by probing TFVC instead.
                string stProjGitUri = CreateRepoName(serverUri, collectionName, projectName, out altRepoName, true, collectionId);

                if (string.IsNullOrEmpty(stProjGitUri))
                {
                    // Check if TFS version control
                    try
                    {
                        // The project is treated as TFVC if its root path "$/{projectName}" can be
                        // fetched, and as Git if that call throws.
                        Item oItm = vssCore.GetItem("$/" + projectName);
                        isGitProject = false;
                    }
                    catch (Exception)
                    {
                        isGitProject = true;
                    }
                }
                else
                {
                    // Prepare Rapid SCM Data
                    try {
                        RapidScData rapidScData =
                        new RapidScData()
                        {
                            BaseUri = new Uri(serverUri),
                            Credential = (NetworkCredential)credentials,
                            ProjectName = projectName,
                        };

                        // The repo name is the per-project name when one is configured, else the
                        // configured default name, else the project name itself; for example, with
                        // no per-project name and no default set, project "Web" checks a repo
                        // named "Web".
                        string stRepoName = ConfigurationManager.AppSettings["GIT.DefaultRepoName"] ?? string.Empty;
                        string repoName = CommonUtility.GetGitProjectBasedRepoName(projectName, collectionName,collectionId);
                        if (string.IsNullOrEmpty(repoName))
                        {
                            rapidScData.GITRepoName = string.IsNullOrEmpty(stRepoName) ? projectName : stRepoName;
                        }
                        else
                        {
                            rapidScData.GITRepoName = repoName;
                        }
                        // Check if GIT Version Control
                        isGitProject = RapidSc.GitRapidSc.IsRepoExists(rapidScData);

                        
                    }
                    catch (Exception)
                    {
                        isGitProject = false;
                    }
                }
                             
            }
            catch (Exception)
            {
                isGitProject = false;
            }

            return isGitProject;
        }

        /// <summary>
        /// Checks whether the chosen Git repo exists, with the same name choice as IsGitProject. It
        /// returns Success when it exists and Failed with a message naming the configured default
        /// repo when it does not.
        /// </summary>
        public static OperationResult CheckRepo(string serverUri, string collectionName, string projectName, ICredentials credentials,string collectionId = null)
        {
            OperationResult operationResult = null;
            string altRepoName = string.Empty;
            string stProjGitUri = CreateRepoName(serverUri, collectionName, projectName, out altRepoName, false, collectionId);
            bool isGitProject = false;
            string message = $"Default repo '{ConfigurationManager.AppSettings["GIT.DefaultRepoName"]}' not found in current project";
            try
            {
                RapidScData rapidScData =
                    new RapidScData()
                    {
                        BaseUri = new Uri(serverUri),
                        Credential = (NetworkCredential)credentials,
                        ProjectName = projectName,
                    };

                string stRepoName = ConfigurationManager.AppSettings["GIT.DefaultRepoName"] ?? string.Empty;
                string repoName = CommonUtility.GetGitProjectBasedRepoName(projectName, collectionName, collectionId);
                if(string.IsNullOrEmpty(repoName))
                {
                    rapidScData.GITRepoName = string.IsNullOrEmpty(stRepoName) ? projectName : stRepoName;
                }
                else
                {
                    rapidScData.GITRepoName = repoName;
                }
                
                // Check if GIT Version Control
                isGitProject = RapidSc.GitRapidSc.IsRepoExists(rapidScData);
                operationResult = new OperationResult(isGitProject ? OperationStatusTypes.Success : OperationStatusTypes.Failed);
                if (!isGitProject)
                {
                    operationResult.Message = message;
                }
            }
            catch (Exception ex)
            {
                // An exception with exactly this HResult is reported as Success with
                // WAStatusCode.RepoNotExist and the missing-repo message. Any other exception
                // becomes Failed, carrying the exception and its message.
                if (ex.HResult == -2146233088)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Success, WAStatusCode.RepoNotExist);
                    operationResult.Message = message;
                }
                else
                {
                    operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
                    operationResult.Message = ex.Message;
                }
                    
            }
            return operationResult;
        }

        /// <summary>
        /// Builds the Git repo URL for a project and returns the chosen repo name through
        /// altRepoName. Both conditions are evaluated with '&amp;', and when checkForRepo is true
        /// and no per-project name is configured, it returns an empty string with altRepoName null.
        /// </summary>
        public static string CreateRepoName(string serverUri, string collectionName, string projectName, out string altRepoName, bool checkForRepo = false,string collectionId = null)
        {
            string stRepoName = ConfigurationManager.AppSettings["GIT.DefaultRepoName"] ?? string.Empty;
            string rep = string.Empty;
            string repoName = CommonUtility.GetGitProjectBasedRepoName(projectName, collectionName, collectionId);
            if (string.IsNullOrEmpty(repoName) & checkForRepo)
            {
                altRepoName = null;
            }
            else
            {
                if (string.IsNullOrEmpty(repoName))
                {
                    if (string.IsNullOrEmpty(stRepoName))
                    {
                        stRepoName = projectName;
                        rep = string.Concat(serverUri, "/", "_git", "/", stRepoName);
                        rep = new Uri(rep).ToString();
                        altRepoName = string.Empty;
                    }
                    else
                    {
                        // With a default name such as "main", the URL is
                        // "{serverUri}/{projectName}/_git/main" and altRepoName is "main".
                        altRepoName = stRepoName;
                        rep = string.Concat(serverUri, "/", projectName, "/", "_git", "/", stRepoName);
                        rep = new Uri(rep).ToString();
                    }
                }
                else
                {
                    altRepoName = repoName;
                    rep = string.Concat(serverUri, "/", projectName, "/", "_git", "/", repoName);
                    rep = new Uri(rep).ToString();
                }
                // Uri.ToString() leaves spaces unescaped, so they are replaced here; "…/_git/My
                // Proj" becomes "…/_git/My%20Proj".
                rep = rep.Replace(" ", "%20");
            }
            return rep;
        }

        #region Interface Implementation

        /// <summary>
        /// Returns a list of process templates from a TFS Project Collection.
        /// </summary>
        /// <param name="serverUri">URI of the TFS Server.</param>
        /// <param name="projectCollectionGuid">The Guid of the Project Collection object.</param>
        /// <param name="credentials">A <seealso cref="System.Net.ICredentials" /> object containing login informaiton required for authentication.</param>
        /// <param name="accessToken">Contains access token if required for authentication</param>
        /// <returns>An <seealso cref="OperationResult"/> containing a list of process templates from a TFS Project Collection.</returns>
        public OperationResult GetProcessTemplatesOfCollection(Uri serverUri, Guid projectCollectionGuid, ICredentials credentials, string accessToken)
        {
            Helper.Log(LogLevel.Debug, "Start - TFSUtility.GetProcessTemplatesOfCollection(): serverUri(" + (serverUri?.ToString()) + "), projectCollectionGuid(" + projectCollectionGuid.ToString() + ")");
            OperationResult operationResult = null;
            try
            {
               
                // The collection takes the caller's token or credentials from the server.
                TfsConfigurationServer tcs = OpenConfigurationServer(serverUri, credentials, accessToken);
                // The collection is taken from the configuration server opened above, and it is
                // not disposed here.
                TfsTeamProjectCollection tpc = tcs.GetTeamProjectCollection(projectCollectionGuid);
                IProcessTemplates pts = (IProcessTemplates)tpc.GetService(typeof(IProcessTemplates));
                // The result holds template names in header order; a collection with no templates
                // yields an empty array, still marked Success.
                TemplateHeader[] thr = pts.TemplateHeaders();
                string[] tos = new string[thr.Length];
                for (int i = 0; i < thr.Length; i++)
                {
                    tos[i] = thr[i].Name;
                }
                operationResult = new OperationResult(OperationStatusTypes.Success, tos);
            }
            catch (Exception ec)
            {
                Helper.Log(LogLevel.Error, ec);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ec);
            }
            Helper.Log(LogLevel.Debug, "End - TFSUtility.GetProcessTemplatesOfCollection()");
            return operationResult;
        }

        /// <summary>
        /// Returns the subscribed process template name for a specific TFS Team Project.
        /// </summary>
        /// <param name="serverUri">URI of the TFS Server.</param>
        /// <param name="projectCollectionGuid">The Guid of the Project Collection object. Used to identify the collection under which the mentioned project exists.</param>
        /// <param name="projectName">Name of the TFS Team Project.</param>
        /// <param name="credentials">A <seealso cref="System.Net.ICredentials" /> object containing login informaiton required for authentication.</param>
        /// <param name="accessToken">Contains access token if required for authentication</param>
        /// <returns>An <seealso cref="OperationResult"/> containing the subscribed process template name for a specific TFS Team Project.</returns>
        public OperationResult GetProcessTemplateOfProject(Uri serverUri, Guid projectCollectionGuid, string projectName, ICredentials credentials, string accessToken)
        {
            Helper.Log(LogLevel.Debug, "Start - TFSUtility.GetProcessTemplateOfProject(): serverUri(" + (serverUri?.ToString()) + "), projectCollectionGuid(" + projectCollectionGuid.ToString() + "), projectName(" + projectName + ")");
            OperationResult operationResult = null;
            try
            {
                // The collection takes the caller's token or credentials from the server.
                TfsConfigurationServer tcs = OpenConfigurationServer(serverUri, credentials, accessToken);
                TfsTeamProjectCollection tpc = tcs.GetTeamProjectCollection(projectCollectionGuid);
                VersionControlServer vcs = tpc.GetService<VersionControlServer>();
                ICommonStructureService iCss = tpc.GetService<ICommonStructureService>();
                Microsoft.TeamFoundation.VersionControl.Client.TeamProject tpj = vcs.GetTeamProject(projectName);

                string projectUriStr = string.Empty;
                string projectTemplate = string.Empty;
                int caps = 0;
                Microsoft.TeamFoundation.Server.ProjectProperty[] pp = null;

                // The project's properties are looked up by its artifact URI, which comes from the
                // version control TeamProject.
                iCss.GetProjectProperties(tpj.ArtifactUri.AbsoluteUri, out projectUriStr, out projectTemplate, out caps, out pp);

                string processTemplatName = string.Empty;
                if (pp != null)
                {
                    // The result is an empty string when no properties come back, and null when
                    // the properties have no "Process Template" entry, because FirstOrDefault
                    // returns null for strings.
                    processTemplatName = pp.Where((Microsoft.TeamFoundation.Server.ProjectProperty pt) => pt.Name == "Process Template").Select((Microsoft.TeamFoundation.Server.ProjectProperty pt) => pt.Value).FirstOrDefault();
                }
                operationResult = new OperationResult(OperationStatusTypes.Success, processTemplatName);

            }
            catch (Exception ec)
            {
                Helper.Log(LogLevel.Error, ec);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ec);
            }
            Helper.Log(LogLevel.Debug, "End - TFSUtility.GetProcessTemplateOfProject()");
            return operationResult;
        }

        /// <summary>
        /// Returns a list of project collections.
        /// </summary>
        /// <param name="serverUri">Uri of the TFS server</param>
        /// <param name="credentials">credentials to connect to TFS server. If Null, integrated windows authentication will be used.</param>
        /// <param name="accessToken">Contains access token if required for authentication</param>
        /// <returns>An <seealso cref="OperationResult"/> containing an array  of <seealso cref="IProjectCollectionNode"/> on successful operation and <seealso cref="Exception"/> on failure.</returns>
        /// <remarks>Not yet optimized for network failures</remarks>
        public OperationResult GetProjectCollectionList(Uri serverUri, ICredentials credentials, string accessToken)
        {
            Helper.Log(LogLevel.Debug, "Start - TFSUtility.GetProjectCollectionList(): serverUri(" + (serverUri?.ToString()) + ")");
            TfsConfigurationServer tcs = null;
            OperationResult operationResult = null;
            try
            {
                tcs = new TfsConfigurationServer(serverUri);
                // The token is used only when the configuration state has AccessToken, does not
                // have TfsAD, and a token is given; in every other case the credentials are used,
                // as basic or as Windows ones.
                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.AccessToken) && !CommonUtility.HasConfigurationState((ConfigurationStateFields.TfsAD)) && !string.IsNullOrEmpty(accessToken))
                {
                    var vssToken = new VssOAuthAccessTokenCredential(accessToken);
                    tcs.ClientCredentials = vssToken;
                }
                else
                {
                    if (IsTfsServiceCredentials(serverUri, credentials))
                    {
                        VssBasicCredential bc = new VssBasicCredential(credentials);
                        VssCredentials vc = new VssCredentials(bc);
                        tcs.ClientCredentials = vc;
                    }
                    else
                    {
                        tcs.Credentials = credentials;
                    }
                }
                // Reading CatalogNode is where this method first needs the server; a failure to
                // authenticate surfaces here and becomes a Failed result.
                CatalogNode treeStructure = tcs.CatalogNode;
                Helper.Log(LogLevel.Debug, "Connected to Configuration Server: Instance Id(" + tcs.InstanceId.ToString() + "), Cached Instance Id(" + tcs.CachedInstanceId.ToString() + ")");
                // Only direct children of type ProjectCollection are queried, non-recursively,
                // which gives one node per collection.
                ReadOnlyCollection<CatalogNode> collectionNodes = treeStructure.QueryChildren(new Guid[] { CatalogResourceTypes.ProjectCollection }, false, CatalogQueryOptions.None);

                CatalogNode collectionNode = null;
                IProjectCollectionNode[] collectionList = new IProjectCollectionNode[collectionNodes.Count];

                for (int i = 0; i < collectionNodes.Count; i++)
                {
                    collectionNode = collectionNodes[i];
                    // Each collection's Guid is parsed from its "InstanceId" property; a missing
                    // or malformed value throws and fails the whole call.
                    collectionList[i] = new ProjectCollectionNode(collectionNode.Resource.DisplayName, collectionNode.Resource.Description, new Guid(collectionNode.Resource.Properties["InstanceId"]));
                    Helper.Log(LogLevel.Debug, string.Format("== '{0}' Collection Listing ==", collectionList[i].Name));
                }
                operationResult = new OperationResult(OperationStatusTypes.Success, collectionList);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            finally
            {
                // The flush, disconnect and dispose steps each have their own try, so a failure in
                // one is logged and the later steps still run, on success and on failure alike.
                if (tcs != null)
                {
                    try
                    {
                        Helper.Log(LogLevel.Debug, "Flushing Services from Configuration Server: Instance Id(" + tcs.InstanceId.ToString() + "), Cached Instance Id(" + tcs.CachedInstanceId.ToString() + ")");
                        tcs.FlushServices();
                    }
                    catch (Exception ex)
                    {
                        Helper.Log(LogLevel.Debug, ex);
                    }

                    try
                    {
                        Helper.Log(LogLevel.Debug, "Disconnecting Configuration Server: Instance Id(" + tcs.InstanceId.ToString() + "), Cached Instance Id(" + tcs.CachedInstanceId.ToString() + ")");
                        tcs.Disconnect();
                    }
                    catch (Exception ex)
                    {
                        Helper.Log(LogLevel.Debug, ex);
                    }

                    try
                    {
                        Helper.Log(LogLevel.Debug, "Disposing Configuration Server: Instance Id(" + tcs.InstanceId.ToString() + "), Cached Instance Id(" + tcs.CachedInstanceId.ToString() + ")");
                        tcs.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Helper.Log(LogLevel.Debug, ex);
                    }
                }
            }
            Helper.Log(LogLevel.Debug, "End - TFSUtility.GetProjectCollectionList()");
            return operationResult;
        }

        /// <summary>
        /// Returns a list of TFS projects from a specific collection.
        /// </summary>
        /// <param name="serverUri">Uri of the TFS server</param>
        /// <param name="projectCollectionGuid">Guid of the Project Collection</param>
        /// <param name="credentials">credentials to connect to TFS server. If Null, integrated windows authentication will be used.</param>
        /// <param name="accessToken">Contains access token if required for authentication</param>
        /// <param name="onlyGit">Returns only GIT Team Projects</param>
        /// <returns>An <seealso cref="OperationResult"/> containing a list of <seealso cref="ITFSProjectInfo"/> on successful operation and <seealso cref="Exception"/> on failure.</returns>
        public OperationResult GetProjectList(Uri serverUri, string collectionName, Guid projectCollectionGuid, ICredentials credentials, string accessToken, bool onlyGit, bool isTargetTeamProject = false)
        {
            OperationResult operationResult = null;
            Helper.Log(LogLevel.Debug, "Start - TFSUtility.GetProjectList(): serverUri(" + (serverUri?.ToString()) + "), projectCollectionGuid(" + projectCollectionGuid.ToString() + ")");
            // Null credentials select the REST path with the OAuth token. Non-null credentials
            // with an empty token select the object-model path. When both credentials and a token
            // are given, neither branch runs and the method returns null.
            if (credentials == null)
            {
                DebugLogger.LogInfo("CommonUtility.HasConfigurationState(ConfigurationStateFields.AccessToken) && !string.IsNullOrEmpty(accessToken)");
                List<TFSProjectInfo> projectInfos = new List<TFSProjectInfo>();

                try
                {
                    // The URI is reduced to its collection level and passed through
                    // VstsHandler.GetServerCompatibleUrl before the REST client is built.
                    serverUri = GetServerUriWithCollectionOnly(serverUri);
                    var url = serverUri.ToString();
                    url = VstsHandler.GetServerCompatibleUrl(url, collectionName);
                    var urls = new Uri(url);
                    Helper.Log(LogLevel.Debug, "url: " + urls);
                    var vssToken = new VssOAuthAccessTokenCredential(accessToken);
                    var teamProjectClient = new Microsoft.TeamFoundation.Core.WebApi.ProjectHttpClient(urls, vssToken);


                    var teamProjectReferences = new List<TeamProjectReference>();
                    var projectsToTake = 0;
                    var iteration = 0;
                    IEnumerable<TeamProjectReference> teams = null;
                    // Pages of project references are gathered by skipping the number already
                    // collected until a page comes back empty. For example, pages of 100 for 250
                    // projects give requests with skip 0, 100 and 200, then an empty page at 300,
                    // so iteration ends at 4.
                    do
                    {
                        iteration++;
                        teams = teamProjectClient.GetProjects(skip: projectsToTake).Result;
                        if (teams != null && teams.Any())
                        {
                            // add all the team project so far 
                            teamProjectReferences.AddRange(teams);
                            // update the projects to take
                            projectsToTake = teamProjectReferences.Count;
                        }
                    }
                    // loop so long as the last request returned any projects
                    while (teams != null && teams.Any());

                    Helper.Log(LogLevel.Debug, "iteration: " + iteration);
                    var getProjects = new List<Task<Microsoft.TeamFoundation.Core.WebApi.TeamProject>>();
                    foreach (TeamProjectReference teamProjectReference in teamProjectReferences)
                    {
                        // One unstarted task per project fetches it with capabilities included;
                        // the detail fetch is what supplies the version control type and process
                        // template.
                        Task<Microsoft.TeamFoundation.Core.WebApi.TeamProject> getProject = new Task<Microsoft.TeamFoundation.Core.WebApi.TeamProject>(()=> teamProjectClient.GetProject(teamProjectReference.Id.ToString(), true).Result);
                        getProjects.Add(getProject);
                    }
                    CommonUtility.RunTaskPool(getProjects, 20).Wait();
                    foreach (Task<Microsoft.TeamFoundation.Core.WebApi.TeamProject> detailResultWait in getProjects)
                    {
                        // A project whose task faulted or whose capabilities lack the version
                        // control entry is logged and left out, without failing the whole list.
                        try {
                            Microsoft.TeamFoundation.Core.WebApi.TeamProject teamProject = detailResultWait.Result;
                            string Id = teamProject.Id.ToString();
                            var ProjGuid = new Guid(Id);
                            // A project is marked Git when its sourceControlType, lowercased,
                            // equals "git"; the template name stays empty when the processTemplate
                            // capability is missing.
                            var isGit = teamProject.Capabilities[VERSION_CONTROL][SOURCE_CONTROL_TYPE].ToLower() == GIT;
                            var procesTemplate = "";
                            if (teamProject.Capabilities.ContainsKey(PROCESS_TEMPLATE))
                            {
                                procesTemplate = teamProject.Capabilities[PROCESS_TEMPLATE][TEMPLATE_NAME];
                            }
                            projectInfos.Add(new TFSProjectInfo(teamProject.Url, teamProject.Name, teamProject.State.ToString(), procesTemplate, isGit, ProjGuid));
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }
                    }
                    operationResult = new OperationResult(OperationStatusTypes.Success,  projectInfos.ToArray());
                }
                catch (AggregateException e)
                {
                    Helper.Log(LogLevel.Error, e);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
                }
            }
            else if (string.IsNullOrEmpty(accessToken))
            {
                TfsConfigurationServer tcs = null;
                try
                {
                    tcs = new TfsConfigurationServer(serverUri);
                    // The same credential choice is applied to the configuration server and again
                    // to the collection it returns.
                    if (IsTfsServiceCredentials(serverUri, credentials))
                    {
                        VssBasicCredential bc = new VssBasicCredential(credentials);
                        VssCredentials vc = new VssCredentials(bc);
                        tcs.ClientCredentials = vc;
                    }
                    else
                    {
                        tcs.Credentials = credentials;
                    }
                    TfsTeamProjectCollection tpc = null;

                    tpc = tcs.GetTeamProjectCollection(projectCollectionGuid);
                    if (IsTfsServiceCredentials(serverUri, credentials))
                    {
                        VssBasicCredential bc = new VssBasicCredential(credentials);
                        VssCredentials vc = new VssCredentials(bc);
                        tpc.ClientCredentials = vc;
                    }
                    else
                    {
                        tpc.Credentials = credentials;
                    }
                    ICommonStructureService iCss = (ICommonStructureService)tpc.GetService(typeof(ICommonStructureService));
                    // Projects come from the common structure service, and the version control
                    // server is passed to IsGitProject for each project's TFVC probe.
                    List<Microsoft.TeamFoundation.Server.ProjectInfo> infos = new List<Microsoft.TeamFoundation.Server.ProjectInfo>(iCss.ListAllProjects());
                    VersionControlServer vcs = (VersionControlServer)tpc.GetService(typeof(VersionControlServer));
                    ITFSProjectInfo[] projects = new ITFSProjectInfo[infos.Count];
                    for (int i = 0; i < infos.Count; i++)
                    {
                        // Each project makes its own Git check and may make a network call, so
                        // this loop grows with the project count; the collection Guid is passed as
                        // the collection id.
                        bool isGit = IsGitProject(vcs, serverUri.ToString(), collectionName, infos[i].Name, credentials, projectCollectionGuid.ToString());
                        // The project Guid is the text after the last '/' of the project URI, so a
                        // URI ending in ".../TeamProject/{guid}" yields that guid, and any other
                        // ending makes new Guid throw.
                        var sid = infos[i].Uri.Substring(infos[i].Uri.LastIndexOf('/') + 1);
                        var ProjGuid = new Guid(sid);
                        projects[i] = new TFSProjectInfo(infos[i].Uri, infos[i].Name, infos[i].Status.ToString(), string.Empty, isGit,ProjGuid);
                        Helper.Log(LogLevel.Debug, string.Format("Project# {0}: {1}", (i + 1), projects[i].Name));
                    }
                    operationResult = new OperationResult(OperationStatusTypes.Success, projects);
                }
                catch (Exception ec)
                {
                    Helper.Log(LogLevel.Error, ec);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, null, ec);
                }
                finally
                {
                    // Cleanup of the configuration server is skipped when
                    // CommonUtility.CheckIsTfs2018AndShowLoginDialog() returns true.
                    if (!CommonUtility.CheckIsTfs2018AndShowLoginDialog() && tcs != null)
                    {
                        try
                        {
                            Helper.Log(LogLevel.Debug, "Flushing Services from Configuration Server: Instance Id(" + tcs.InstanceId.ToString() + "), Cached Instance Id(" + tcs.CachedInstanceId.ToString() + ")");
                            tcs.FlushServices();
                        }
                        catch (Exception ex)
                        {
                            Helper.Log(LogLevel.Debug, ex);
                        }
                        try
                        {
                            Helper.Log(LogLevel.Debug, "Disconnecting Configuration Server: Instance Id(" + tcs.InstanceId.ToString() + "), Cached Instance Id(" + tcs.CachedInstanceId.ToString() + ")");
                            tcs.Disconnect();
                        }
                        catch (Exception ex)
                        {
                            Helper.Log(LogLevel.Debug, ex);
                        }
                        try
                        {
                            Helper.Log(LogLevel.Debug, "Disposing Configuration Server: Instance Id(" + tcs.InstanceId.ToString() + "), Cached Instance Id(" + tcs.CachedInstanceId.ToString() + ")");
                            tcs.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Helper.Log(LogLevel.Debug, ex);
                        }
                    }
                }
            }
            Helper.Log(LogLevel.Debug, "End - TFSUtility.GetProjectList()");
            return operationResult;
        }

        /// <summary>
        /// convert the server uri to collection uri
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        internal static Uri GetServerUriWithCollectionOnly(Uri uri)
        {
            return GetServerUriWithCollectionOnly(uri.ToString());
        }
        
        /// <summary>
        /// Cuts a URL back to its collection level. A trailing slash is always removed. Hosted URLs
        /// are otherwise returned unchanged. On-premises URLs are returned unchanged when "tfs" is
        /// the last or second-to-last path segment, or when there is no "tfs" segment and the slash
        /// count is 3 or less. In all other cases the last segment is dropped unless the slash
        /// count is below 3.
        /// </summary>
        internal static Uri GetServerUriWithCollectionOnly(string uri)
        {
            bool isOnPrem = IsOnPremTFS(new Uri(uri));
            var urlToTest = (string)uri.Clone();
            if (urlToTest.EndsWith("/"))
            {
                urlToTest = urlToTest.Remove(urlToTest.Length - 1);
            }
            int totalCountOfSlashes = urlToTest.GetCountOf('/');
            if (isOnPrem == true)
            {
                var stTemp = urlToTest.ToLower();
                var vals =  stTemp.Split(new char[] { '/' });
                if(vals.Contains("tfs"))
                {
                    if (vals.Length > 0 && (vals[vals.Length - 2].ToLower() == "tfs" || vals[vals.Length - 1].ToLower() == "tfs"))
                    {
                        return new Uri(urlToTest);
                    }
                }
                else if (totalCountOfSlashes <= 3)
                {
                    return new Uri(urlToTest);
                }
            }
            else
            {
                return new Uri(urlToTest);
            }
            if(totalCountOfSlashes < 3)
            {
                return new Uri(urlToTest);
            }
            var n = urlToTest.LastIndexOf("/", StringComparison.CurrentCulture);
            urlToTest = urlToTest.Substring(0, n);
            return new Uri(urlToTest);
        }

        /// <summary>
        /// Checks whether the server is an on-premises TFS rather than a hosted service.
        /// </summary>
        /// <param name="serverUri"></param>
        /// <returns></returns>
        internal static bool IsOnPremTFS(Uri serverUri)
        {
            // Only hosts ending in visualstudio.com or dev.azure.com count as hosted; every other
            // host, including an IP address, counts as on-premises.
            bool isOnPrem = true;
            string dnsHost = serverUri.DnsSafeHost.ToLower();
            if (dnsHost.EndsWith("visualstudio.com") || dnsHost.EndsWith("dev.azure.com"))
            {
                isOnPrem = false;
            }
            return isOnPrem;
        }

        /// <summary>
        /// get all the teams under the team project
        /// </summary>
        /// <param name="serverUri"></param>
        /// <param name="projectCollectionGuid"></param>
        /// <param name="projectUri"></param>
        /// <param name="credentials"></param>
        /// <param name="projectName"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public OperationResult GetTeams(Uri serverUri, string collectionName, Guid projectCollectionGuid, string projectUri, ICredentials credentials, string projectName = null, string accessToken = null)
        {
            OperationResult operationResult = null;
            Helper.Log(LogLevel.Debug, "Start - TFSUtility.GetTeams(): serverUri(" + (serverUri?.ToString()) + "), projectCollectionGuid(" + projectCollectionGuid.ToString() + ")), projectUri(" + (projectUri?.ToString()) + ")");
            TfsTeamCollection teamsCollection = new TfsTeamCollection();
            // The credential branches match GetProjectList: null credentials use REST with the
            // token, credentials with no token use the object model, and both given leave the
            // result null.
            if (credentials == null)
            {
                DebugLogger.LogInfo("CommonUtility.HasConfigurationState(ConfigurationStateFields.AccessToken) && !string.IsNullOrEmpty(accessToken)");

                try
                {
                    serverUri = GetServerUriWithCollectionOnly(serverUri);
                    var url = serverUri.ToString();
                    url = VstsHandler.GetServerCompatibleUrl(url, collectionName);
                    var urls = new Uri(url);
                    Helper.Log(LogLevel.Debug, "url: " + urls);
                    var vssToken = new VssOAuthAccessTokenCredential(accessToken);
                    var projectName1 = projectUri.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    var projectName2 = projectName1[projectName1.Length - 1];

                    var teamProjectClient = new Microsoft.TeamFoundation.Core.WebApi.ProjectHttpClient(urls, vssToken);
                    // The project is fetched so that each team can be compared with its
                    // DefaultTeam id.
                    var projectInfo = teamProjectClient.GetProject(projectName2).Result;

                    DebugLogger.LogDebug("thClient.GetTeamsAsyncWithPaging:Start");
                    List<WebApiTeam> waTeams = new List<WebApiTeam>();
                    int noOfTeamsToGet = 100;
                    int incrementNoOfTeams = 100;
                    int skip = 0;
                    bool next = true;
                    int loopCount = 0;
                    var thClient = new TeamHttpClient(urls, vssToken);
                    // Each pass requests teams from the start with a larger top, and only the page
                    // shorter than top is kept. For example, 130 teams give top 100 with a full
                    // page, then top 200 returning 130, which is stored and ends the loop.
                    while (next)
                    {
                        List<WebApiTeam> waTeamsCollection = thClient.GetTeamsAsync(projectName2, top: noOfTeamsToGet, skip: skip).Result;
                        DebugLogger.LogDebug("loopCount:" + loopCount.ToString());
                        DebugLogger.LogDebug("noOfTeamsToGet:" + noOfTeamsToGet.ToString());
                        if (waTeamsCollection == null)
                        {
                            DebugLogger.LogDebug("waTeamsCollection is null");
                            ++loopCount;
                            continue;
                        }
                        DebugLogger.LogDebug("waTeamsCollection.Count:" + waTeamsCollection.Count.ToString());
                        if (waTeamsCollection.Count < noOfTeamsToGet)
                        {
                            DebugLogger.LogDebug("waTeamsCollection.Count < noOfTeamsToGet:" + (waTeamsCollection.Count < noOfTeamsToGet).ToString());
                            next = false;
                            waTeams.AddRange(waTeamsCollection);
                        }
                        else
                        {
                            noOfTeamsToGet += incrementNoOfTeams;
                        }
                        ++loopCount;
                    }
                    DebugLogger.LogDebug("noOfTeamsToGetTotalCount:" + noOfTeamsToGet.ToString());
                    DebugLogger.LogDebug("thClient.GetTeamsAsyncWithPaging:Done");
                    DebugLogger.LogDebug("waTeams.count:" + waTeams.Count.ToString());
                    DebugLogger.LogDebug("Iterating waTeams to make tfs team objects collection:");
                    foreach (var team in waTeams)
                    {
                        // Each team costs one more blocking REST call to count its members with
                        // extended properties.
                        teamsCollection.Add(new TfsTeam()
                        {
                            Name = team.Name,
                            Description = team.Description,
                            MembersCount = thClient.GetTeamMembersWithExtendedPropertiesAsync(projectName2, team.Id.ToString()).Result.Count,
                            CollectionId = projectCollectionGuid,
                            ProjectUri = projectUri,
                            TeamId = team.Id,
                            IsDefaultTeam = team.Id == projectInfo.DefaultTeam.Id
                        });

                    }
                    operationResult = new OperationResult(OperationStatusTypes.Success, teamsCollection);
                }
                catch (AggregateException ae)
                {
                    Helper.Log(LogLevel.Error, ae);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, null, ae);
                }
                
            }
            else if (string.IsNullOrEmpty(accessToken))
            {
                TfsConfigurationServer tcs = null;
                try { 
                tcs = new TfsConfigurationServer(serverUri);
                if (IsTfsServiceCredentials(serverUri, credentials))
                {
                    VssBasicCredential bc = new VssBasicCredential(credentials);
                    VssCredentials vc = new VssCredentials(bc);
                    tcs.ClientCredentials = vc;
                }
                else
                {
                    tcs.Credentials = credentials;
                }
                TfsTeamProjectCollection tpc = null;

                tpc = tcs.GetTeamProjectCollection(projectCollectionGuid);
                if (IsTfsServiceCredentials(serverUri, credentials))
                {
                    VssBasicCredential bc = new VssBasicCredential(credentials);
                    VssCredentials vc = new VssCredentials(bc);
                    tpc.ClientCredentials = vc;
                }
                else
                {
                    tpc.Credentials = credentials;
                }
                
                // Teams are queried by the project URI, and team settings come from the team
                // configuration service.
                TfsTeamService teamService = tpc.GetService<TfsTeamService>();
                List<TeamFoundationTeam> teams = teamService.QueryTeams(projectUri).ToList();
                TeamSettingsConfigurationService configurationService = tpc.GetService<TeamSettingsConfigurationService>();
                foreach (TeamFoundationTeam team in teams)
                {
                    // Only direct members are counted; members of nested groups are not included.
                    List<TeamFoundationIdentity> tmfi = team.GetMembers(tpc, MembershipQuery.Direct).ToList();
                    IEnumerable<TeamConfiguration> teamConfigurations =  configurationService.GetTeamConfigurations(new List<Guid> { team.Identity.TeamFoundationId });
                    // Only the first configuration of a team is used, because of the break; a team
                    // that has no configuration is not added to the collection.
                    foreach(var teamConfig in teamConfigurations)
                    {
                        teamsCollection.Add(new TfsTeam()
                        {
                            Name = team.Name,
                            Description = team.Description,
                            MembersCount = tmfi.Count,
                            CollectionId = projectCollectionGuid,
                            ProjectUri = projectUri,
                            TeamId = teamConfig.TeamId,
                            IsDefaultTeam = teamConfig.IsDefaultTeam,
                        });
                        break;
                    }
                }
                operationResult = new OperationResult(OperationStatusTypes.Success, teamsCollection);
                }
                catch (Exception ec)
                {
                    Helper.Log(LogLevel.Error, ec);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, null, ec);
                }
                finally
                {
                    if (tcs != null)
                    {
                        try
                        {
                            Helper.Log(LogLevel.Debug, "Flushing Services from Configuration Server: Instance Id(" + tcs.InstanceId.ToString() + "), Cached Instance Id(" + tcs.CachedInstanceId.ToString() + ")");
                            tcs.FlushServices();
                        }
                        catch (Exception ex)
                        {
                            Helper.Log(LogLevel.Debug, ex);
                        }

                        try
                        {
                            Helper.Log(LogLevel.Debug, "Disconnecting Configuration Server: Instance Id(" + tcs.InstanceId.ToString() + "), Cached Instance Id(" + tcs.CachedInstanceId.ToString() + ")");
                            tcs.Disconnect();
                        }
                        catch (Exception ex)
                        {
                            Helper.Log(LogLevel.Debug, ex);
                        }

                        try
                        {
                            Helper.Log(LogLevel.Debug, "Disposing Configuration Server: Instance Id(" + tcs.InstanceId.ToString() + "), Cached Instance Id(" + tcs.CachedInstanceId.ToString() + ")");
                            tcs.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Helper.Log(LogLevel.Debug, ex);
                        }
                    }
                }
            }
            Helper.Log(LogLevel.Debug, "End - TFSUtility.GetTeams()");
            return operationResult;
        }

        /// <summary>
        /// Set the custom logger to the API for logging of API messages.
        /// </summary>
        /// <param name="logger">Instance of a class implementing the ILogger interface.</param>
        public void SetLoggerInstance(ILogger logger)
        {
            // The logger is static on Helper, so setting it here affects all logging in this
            // assembly.
            Helper.Logger = logger;
            Helper.Log(LogLevel.Info, "TFS 2017 Api is running.");
        }

        /// <summary>
        /// Validates credentials provided by username &amp; password
        /// </summary>
        /// <param name="serverUri">URI of the TFS server.</param>
        /// <param name="credentials">A <seealso cref="System.Net.ICredentials" /> object containing login informaiton required for authentication.</param>
        /// <param name="accessToken">Contains access token if required for authentication</param>
        /// <returns>
        /// An <seealso cref="OperationResult" /> object which is successful for a valid login
        /// and contains an error otherwise.
        /// </returns>
        public OperationResult ValidateCredentials(Uri serverUri, ICredentials credentials, string accessToken)
        {
            Helper.Log(LogLevel.Debug, "Start - TFSUtility.ValidateCredentials()");
            OperationResult operationResult = null;
            TfsConfigurationServer tcs = null;
            try
            {
                tcs = new TfsConfigurationServer(serverUri);

                // In token mode the method returns Success without contacting the server; the
                // finally block still runs and disposes the configuration server that was just
                // created.
                if(CommonUtility.HasConfigurationState(ConfigurationStateFields.AccessToken) && !CommonUtility.HasConfigurationState((ConfigurationStateFields.TfsAD)) && !string.IsNullOrEmpty(accessToken))
                {
                    return OperationResult.SuccessWithNoMessage;
                }
                else
                {
                    if (IsTfsServiceCredentials(serverUri, credentials))
                    {
                        VssBasicCredential bc = new VssBasicCredential(credentials);
                        VssCredentials vc = new VssCredentials(bc);
                        tcs.ClientCredentials = vc;
                    }
                    else
                    {
                        tcs.Credentials = credentials;
                    }
                }
                // A non-null CatalogNode counts as a valid login; any exception while reading it
                // becomes a Failed result.
                CatalogNode catalogTree = tcs.CatalogNode;
                
                if (catalogTree == null)
                    operationResult = new OperationResult(OperationStatusTypes.Failed, "Authentication failed: Unknown error occured.");
                else
                    operationResult = OperationResult.SuccessWithNoMessage;
            }
            catch (Microsoft.TeamFoundation.TeamFoundationServerInvalidResponseException ee)
            {
                Helper.Log(LogLevel.Error, ee);
                operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.ConnectionFailed, null);
            }
            catch (Exception ec)
            {
                Helper.Log(LogLevel.Error, ec);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ec);
            }
            finally
            {
                if (tcs != null)
                {
                    try
                    {
                        tcs.FlushServices();
                    }
                    catch (Exception ex)
                    {
                        Helper.Log(LogLevel.Debug, ex);
                    }

                    try
                    {
                        tcs.Disconnect();
                    }
                    catch (Exception ex)
                    {
                        Helper.Log(LogLevel.Debug, ex);
                    }
                    try
                    {
                        tcs.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Helper.Log(LogLevel.Debug, ex);
                    }
                }
            }
            Helper.Log(LogLevel.Debug, "End - TFSUtility.ValidateCredentials()");
            return operationResult;
        }

        /// <summary>
        /// Checks whether the credentials provided is of the service account.
        /// </summary>
        /// <param name="serverUri">URI of the server.</param>
        /// <param name="credentials">A <seealso cref="System.Net.ICredentials" /> object containing login informaiton required for authentication.</param>
        /// <param name="accessToken">Contains access token if required for authentication</param>
        /// <returns>Returns true if the credentials provided is of the service account, false otherwise.</returns>
        public bool ValidateUserServer(Uri serverUri, ICredentials credentials, string accessToken)
        {
            Helper.Log(LogLevel.Debug, "Start - TFSUtility.ValidateUserServer()");
            bool isVsoCredentials = false;
            try
            {
                // The answer comes only from the URL and the credential's shape through
                // IsTfsServiceCredentials; no request is sent.
                isVsoCredentials = IsTfsServiceCredentials(serverUri, credentials);
            }
            catch (Exception ec)
            {
                DebugLogger.LogError(ec);
            }
            Helper.Log(LogLevel.Debug, "End - TFSUtility.ValidateUserServer()");
            return isVsoCredentials;
        }

        /// <summary>
        /// Returns null for an empty URL and an empty string when reading InstanceId fails. A
        /// malformed URL throws from new Uri, since that call is outside the try.
        /// </summary>
        public string GetTfsServerInstanceId(string serverUrl, ICredentials credentials)
        {
            DebugLogger.LogDebug("TFSUtility.GetTfsServerInstanceId() :: START");
            TfsConfigurationServer tfs = null;
            string instanceId = string.Empty;
            if (string.IsNullOrEmpty(serverUrl))
            {
                return null;
            }
            Uri url = new Uri(serverUrl);
            tfs = new TfsConfigurationServer(url);
            tfs.Credentials = credentials;
            try { 
                instanceId = tfs.InstanceId.ToString();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("TFSUtility.GetTfsServerInstanceId() :: END");
            return instanceId;
        }

        public List<string> GetCollectionLevelWorkItemTypes(string serverUrl, ICredentials activeCredentials, string oAuthAccessToken = null)
        {
            DebugLogger.LogStart("TfsUtility", "GetCollectionLevelWorkItemTypes");
            List<string> wiTypes = new List<string>();
            try
            {
                Uri uri = new Uri(serverUrl);
                TfsTeamProjectCollection sourceTeamProject = null;
                // The same three-way credential choice appears in the other collection-level
                // methods: token when credentials are null, basic for hosted accounts with an
                // empty domain, Windows otherwise.
                if (activeCredentials == null)
                {
                    var vssToken = new VssOAuthAccessTokenCredential(oAuthAccessToken);
                    sourceTeamProject = new TfsTeamProjectCollection(uri, vssToken);
                }
                else if (IsTfsServiceCredentials(uri, activeCredentials))
                {
                    VssBasicCredential bc = new VssBasicCredential(activeCredentials);
                    sourceTeamProject = new TfsTeamProjectCollection(uri, bc);
                }
                else
                {
                    sourceTeamProject = new TfsTeamProjectCollection(uri, activeCredentials);
                }

                WorkItemStore theStoreProject = sourceTeamProject.GetService<WorkItemStore>();
                for (var index = 0; index < theStoreProject.Projects.Count; index++)
                {
                    WorkItemTypeCollection workItemTypeCollection = theStoreProject.Projects[index].WorkItemTypes;
                    for (var item = 0; item < workItemTypeCollection.Count; item++)
                    {
                        // Names are kept in first-seen order across projects, and the Contains
                        // check is case-sensitive. If an error occurs partway, the names gathered
                        // so far are still returned.
                        if (!wiTypes.Contains(workItemTypeCollection[item].Name))
                            wiTypes.Add(workItemTypeCollection[item].Name);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            DebugLogger.LogEnd("TfsUtility", "GetCollectionLevelWorkItemTypes");
            return wiTypes;
        }

        /// <summary>
        /// Lists the distinct fields of one work item type across all projects, or of every type
        /// when wiType is empty, each with its allowed values from the Redis cache. Errors are
        /// logged and the fields gathered so far are returned.
        /// </summary>
        public List<WorkItemFieldsInfo> GetWorkItemFieldsByWorkItemType(string wiType, string serverUrl, ICredentials activeCredentials, string oAuthAccessToken = null)
        {
            DebugLogger.LogStart("TfsUtility", "GetWorkItemFieldsByWorkItemType");
            Stopwatch st = Stopwatch.StartNew();
            List<WorkItemFieldsInfo> wiFields = new List<WorkItemFieldsInfo>();
            try
            {
                Uri uri = new Uri(serverUrl);
                TfsTeamProjectCollection teamProject = null;
                // The same credentials sign in the REST client of the background cache fill.
                VssCredentials vssCredentials = null;
                if (activeCredentials == null)
                {
                    vssCredentials = new VssOAuthAccessTokenCredential(oAuthAccessToken);
                    teamProject = new TfsTeamProjectCollection(uri, vssCredentials);
                }
                else if (IsTfsServiceCredentials(uri, activeCredentials))
                {
                    VssBasicCredential bc = new VssBasicCredential(activeCredentials);
                    teamProject = new TfsTeamProjectCollection(uri, bc);
                    vssCredentials = bc;
                }
                else
                {
                    teamProject = new TfsTeamProjectCollection(uri, activeCredentials);
                    vssCredentials = new WindowsCredential(activeCredentials);
                }

                WorkItemStore theStoreProject = teamProject.GetService<WorkItemStore>();

                // Starts or skips the background Redis fill; the first allowed-value lookup below
                // then waits for it to finish.
                RunWorkitemFieldInstanceRESTApiInTaskPool(uri, teamProject, vssCredentials, theStoreProject);

                string projectUri = string.Empty;
                string wiTypeName = string.Empty;
                if (string.IsNullOrEmpty(wiType))
                {
                    // Iterate Projects
                    for (var index = 0; index < theStoreProject.Projects.Count; index++)
                    {
                        projectUri = theStoreProject.Projects[index].Uri.ToString();
                        // Iterate Work Item types.
                        WorkItemTypeCollection workItemTypeCollection = theStoreProject.Projects[index].WorkItemTypes;
                        for (var item = 0; item < workItemTypeCollection.Count; item++)
                        {
                            wiTypeName = workItemTypeCollection[item].Name;
                            // Iterate fields.
                            for (var field = 0; field < workItemTypeCollection[item].FieldDefinitions.Count; ++field)
                            {
                                Microsoft.TeamFoundation.WorkItemTracking.Client.FieldDefinition fieldDefinition = workItemTypeCollection[item].FieldDefinitions[field];
                                // Fields are kept once per reference name, so the first project
                                // and type that define a field supply its allowed values, and
                                // later duplicates are skipped.
                                if (wiFields.Exists(delegate (WorkItemFieldsInfo fieldInfo) { return fieldInfo.ReferenceName == fieldDefinition.ReferenceName; }) == false)
                                {
                                    ICollection<string> allowedValues = GetWiTypeFieldAllowedValueFromRedis(uri.ToString(), projectUri, wiTypeName, fieldDefinition.ReferenceName);
                                    wiFields.Add(new WorkItemFieldsInfo()
                                    {
                                        Name = fieldDefinition.Name,
                                        ReferenceName = fieldDefinition.ReferenceName,
                                        Type = fieldDefinition.FieldType.ToString(),
                                        AllowedValues = allowedValues,
                                    });
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Iterate Projects
                    for (var index = 0; index < theStoreProject.Projects.Count; index++)
                    {
                        projectUri = theStoreProject.Projects[index].Uri.ToString();
                        // Iterate Work Item types.
                        WorkItemTypeCollection workItemTypeCollection = theStoreProject.Projects[index].WorkItemTypes;
                        for (var item = 0; item < workItemTypeCollection.Count; item++)
                        {
                            // The type name match uses ordinal, case-sensitive string equality.
                            if (workItemTypeCollection[item].Name == wiType)
                            {
                                // Iterate fields.
                                for (var field = 0; field < workItemTypeCollection[item].FieldDefinitions.Count; ++field)
                                {
                                    Microsoft.TeamFoundation.WorkItemTracking.Client.FieldDefinition fieldDefinition = workItemTypeCollection[item].FieldDefinitions[field];
                                    if (wiFields.Exists(delegate (WorkItemFieldsInfo fieldInfo) { return fieldInfo.ReferenceName == fieldDefinition.ReferenceName; }) == false)
                                    {
                                        ICollection<string> allowedValues = GetWiTypeFieldAllowedValueFromRedis(uri.ToString(), projectUri, wiType, fieldDefinition.ReferenceName);
                                        wiFields.Add(new WorkItemFieldsInfo()
                                        {
                                            Name = fieldDefinition.Name,
                                            ReferenceName = fieldDefinition.ReferenceName,
                                            Type = fieldDefinition.FieldType.ToString(),
                                            AllowedValues = allowedValues,
                                        });
                                    }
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
            st.Stop();
            DebugLogger.LogDebug($"time taken:{st.Elapsed} to GetWorkItemFieldsByWorkItemType ");
            DebugLogger.LogEnd("TfsUtility", "GetWorkItemFieldsByWorkItemType");
            return wiFields;
        } 

        /// <summary>
        /// Returns the area and iteration trees and the name of the project whose Guid matches;
        /// with no match or on error it returns an empty ProjectInfo.
        /// </summary>
        public torneTo.Web.Common.ProjectInfo GetSecondaryProjectInfo(string secProjectGuid, string serverUrl, ICredentials activeCredentials, string oAuthAccessToken = null)
        {
            DebugLogger.LogStart("TfsUtility", "GetSecondaryProjectInfo");
            torneTo.Web.Common.ProjectInfo info = new torneTo.Web.Common.ProjectInfo();
            try
            {
                Uri uri = new Uri(serverUrl);
                
                TfsTeamProjectCollection sourceTeamProject = null;
                if (activeCredentials == null)
                {
                    var vssToken = new VssOAuthAccessTokenCredential(oAuthAccessToken);
                    sourceTeamProject = new TfsTeamProjectCollection(uri, vssToken);
                }
                else if (IsTfsServiceCredentials(uri, activeCredentials))
                {
                    VssBasicCredential bc = new VssBasicCredential(activeCredentials);
                    sourceTeamProject = new TfsTeamProjectCollection(uri, bc);
                }
                else
                {
                    sourceTeamProject = new TfsTeamProjectCollection(uri, activeCredentials);
                }

                WorkItemStore theStoreProject = sourceTeamProject.GetService<WorkItemStore>();
                if (string.IsNullOrEmpty(secProjectGuid))
                {
                    DebugLogger.LogInfo("project guid is null");
                }
                else
                {
                    DebugLogger.LogInfo("ProjectGuid: " + secProjectGuid);
                }
                for (var index = 0; index < theStoreProject.Projects.Count; index++)
                {
                    // Guid.ToString() gives the lowercase hyphenated form, so secProjectGuid must
                    // be in that exact form to match.
                    if (secProjectGuid == theStoreProject.Projects[index].Guid.ToString())
                    {
                        Project project = theStoreProject.Projects[index];
                        WrapperCollection<ISCNode> sCNodesArea = this.IterateRootNodes(project.AreaRootNodes);
                        WrapperCollection<ISCNode> sCNodesIteraion = this.IterateRootNodes(project.IterationRootNodes);
                        info.AreaPath = ConvertToItemInfo(sCNodesArea);
                        info.IterationPath = ConvertToItemInfo(sCNodesIteraion);
                        info.ProjectName = project.Name;
                        info.ProjectGuid = secProjectGuid;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("TfsUtility", "GetSecondaryProjectInfo");
            return info;
        }

        /// <summary>
        /// Converts each node and skips null nodes, nodes that convert to null, and nodes whose
        /// conversion throws; an empty or null input gives an empty list.
        /// </summary>
        private List<ItemHierarchy> ConvertToItemInfo(WrapperCollection<ISCNode> nodes)
        {
            DebugLogger.LogStart("TfsUtility", "ConvertToItemInfo");
            List<ItemHierarchy> collection = new List<ItemHierarchy>();
            if(nodes == null || nodes.Count == 0)
            {
                DebugLogger.LogEnd("TfsUtility", "ConvertToItemInfo");
                return collection;
            }
            ISCNode node = null;
            for(int i =0;i <nodes.Count;i++)
            {
                node = nodes[i];
                if (node == null) continue;
                try
                {
                    ItemHierarchy item = this.ConvertToItemInfo(node);
                    if (item == null) continue;
                    collection.Add(item);
                }
                catch(Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            }
            DebugLogger.LogEnd("TfsUtility", "ConvertToItemInfo");
            return collection;
        }

        /// <summary>
        /// Builds the node and, recursively, all its children. A node with Id of 0 or below yields
        /// null, so it is dropped together with its subtree. A root node gets parentId -1, and
        /// children stays null for a leaf.
        /// </summary>
        private ItemHierarchy ConvertToItemInfo(ISCNode node)
        {
            ItemHierarchy item = null;
            if (node == null || node.Id <= 0)
                return item;
            item = new ItemHierarchy
            {
                id = node.Id,
                path = node.Path,
                title = node.Name,
                hasChildren = node.HasChildNodes,
                children = null,
                parentId = node.ParentNode == null ? -1 : node.ParentNode.Id
            };
            if (node.HasChildNodes)
            {
                item.children = ConvertToItemInfo(node.ChildNodes);
            }
            return item;
        }

        /// <summary>
        /// Wraps each root node in an SCNode so the tree can be walked through ISCNode.
        /// </summary>
        private WrapperCollection<ISCNode> IterateRootNodes(NodeCollection nodes)
        {
            DebugLogger.LogStart("TfsUtility", "IterateRootNodes");
            List<ISCNode> collection = new List<ISCNode>();
            for (int i = 0; i < nodes.Count; i++)
            {
                collection.Add(new SCNode(nodes[i]));
            }
            DebugLogger.LogEnd("TfsUtility", "IterateRootNodes");
            return new WrapperCollection<ISCNode>(collection);
        }

        public List<string> GetCollectionLevelLinkTypes(string serverUrl, ICredentials activeCredentials, string oAuthAccessToken = null)
        {
            DebugLogger.LogStart("TfsUtility", "GetCollectionLevelLinkTypes");
            List<string> linkTypes = new List<string>();
            try
            {
                Uri uri = new Uri(serverUrl);
                TfsTeamProjectCollection teamProject = null;
                if (activeCredentials == null)
                {
                    var vssToken = new VssOAuthAccessTokenCredential(oAuthAccessToken);
                    teamProject = new TfsTeamProjectCollection(uri, vssToken);
                }
                else if (IsTfsServiceCredentials(uri, activeCredentials))
                {
                    VssBasicCredential bc = new VssBasicCredential(activeCredentials);
                    teamProject = new TfsTeamProjectCollection(uri, bc);
                }
                else
                {
                    teamProject = new TfsTeamProjectCollection(uri, activeCredentials);
                }

                WorkItemStore witStore = teamProject.GetService<WorkItemStore>();

                //Gets the available work item link types
                WorkItemLinkTypeCollection linkTypeCollection = witStore.WorkItemLinkTypes;

                if (linkTypeCollection != null && linkTypeCollection.LinkTypeEnds != null)
                {
                    // For each link type end, the name of its opposite end is added; names are not
                    // de-duplicated.
                    foreach (WorkItemLinkTypeEnd linkEnd in linkTypeCollection.LinkTypeEnds)
                    {
                        WorkItemLinkTypeEnd ole = linkEnd.OppositeEnd;
                        if (ole != null && !string.IsNullOrEmpty(ole.Name))
                        {
                            linkTypes.Add(ole.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            DebugLogger.LogEnd("TfsUtility", "GetCollectionLevelLinkTypes");
            return linkTypes;
        }
        internal static string GetVsoAccountName(Uri uri)
        {
            string rootVsoUrl = uri.ToString().ToLower().Trim();
            var dnsHost = uri.DnsSafeHost.ToLower();
            if(dnsHost.EndsWith("dev.azure.com"))
            {
                rootVsoUrl = rootVsoUrl.Replace("https://", string.Empty);
                var list = rootVsoUrl.Split(new char[] { '/' });
                if(list.Length > 0)
                rootVsoUrl = list[1];
            }
            else
            {
                rootVsoUrl = rootVsoUrl.Replace("https://", string.Empty);
                rootVsoUrl = rootVsoUrl.Remove(rootVsoUrl.IndexOf('.'));
            }
            return rootVsoUrl;
        }

        /// <summary>
        /// Returns every project in the collection, the named project included, whose work item
        /// types include all of the named project's types, with REST details for each. It returns
        /// Success with an empty array when the name is empty or the project is not found, and null
        /// when an outer error occurs.
        /// </summary>
        public OperationResult GetCompatibleProjectsByWorkItemTypes(string serverUrl, ICredentials activeCredentials, string projectName, string oAuthAccessToken = null)
        {
            DebugLogger.LogStart("TfsUtility", "GetCompatibleProjectsByWorkItemTypes");
            OperationResult operationResult = null;
            try
            {
                List<TFSProjectInfo> projectInfos = new List<TFSProjectInfo>();
                Uri uri = new Uri(serverUrl);
               
                TfsTeamProjectCollection destTeamProject = null;
                var teamProjects = new List<TeamProjectReference>();
                
                // The REST client below uses these credentials on every path, the same as the
                // collection's.
                VssCredentials vssCredentials = new VssOAuthAccessTokenCredential(oAuthAccessToken);

                if (activeCredentials == null)
                {
                    destTeamProject = new TfsTeamProjectCollection(uri, vssCredentials);
                }
                else if (IsTfsServiceCredentials(uri, activeCredentials))
                {
                    VssBasicCredential bc = new VssBasicCredential(activeCredentials);
                    destTeamProject = new TfsTeamProjectCollection(uri, bc);
                    vssCredentials = bc;
                }
                else
                {
                    destTeamProject = new TfsTeamProjectCollection(uri, activeCredentials);
                    vssCredentials = new WindowsCredential(activeCredentials);
                }

                WorkItemStore destWorkItemStore = destTeamProject.GetService<WorkItemStore>();

                if (string.IsNullOrEmpty(projectName))
                {
                    DebugLogger.LogInfo("Connected Project name is empty");
                }
                else if (destWorkItemStore == null)
                {
                    DebugLogger.LogInfo("workItemStore is null");
                }
                else
                {
                    // The source project is looked up by name in the same collection that the
                    // candidate projects come from.
                    Project sourceProject = destWorkItemStore.Projects[projectName];

                    if (sourceProject != null)
                    {
                        WorkItemTypeCollection sourceWorkItemTypes = sourceProject.WorkItemTypes;
                        
                        var urls = new Uri(serverUrl); 

                        DebugLogger.LogInfo("url: " + urls);

                        var teamProjectClient = new Microsoft.TeamFoundation.Core.WebApi.ProjectHttpClient(urls, vssCredentials);
                        if (sourceWorkItemTypes != null)
                        {
                            bool isCompatible = false;
                            for (var index = 0; index < destWorkItemStore.Projects.Count; index++)
                            {
                                // A failure in one project, whether in the type check or the REST
                                // call, is logged and that project is skipped.
                                try 
                                {
                                    WorkItemTypeCollection destWorkItemTypes = destWorkItemStore.Projects[index].WorkItemTypes;
                                    if (destWorkItemTypes != null)
                                    {
                                        isCompatible = IsProjectCompatibleWitSourceProject(sourceWorkItemTypes, destWorkItemTypes);

                                        if (isCompatible)
                                        {
                                            var teamProject = teamProjectClient.GetProject(destWorkItemStore.Projects[index].Guid.ToString(), true).Result;
                                            if (teamProject != null)
                                            {
                                                string str = string.Empty;
                                                var ProjGuid = new Guid(teamProject.Id.ToString());
                                                // Capabilities supply the Git flag and the template
                                                // name; the template name stays empty when the
                                                // processTemplate capability is missing.
                                                if (teamProject != null && teamProject.Capabilities != null)
                                                {
                                                    var isGit = teamProject.Capabilities[VERSION_CONTROL][SOURCE_CONTROL_TYPE].ToLower() == GIT;
                                                    if (teamProject.Capabilities.ContainsKey(PROCESS_TEMPLATE))
                                                    {
                                                        str = teamProject.Capabilities[PROCESS_TEMPLATE][TEMPLATE_NAME];
                                                    }
                                                    projectInfos.Add(new TFSProjectInfo(teamProject.Url, teamProject.Name, teamProject.State.ToString(), str, isGit, ProjGuid));
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    DebugLogger.LogError(ex.InnerException ?? ex);
                                }
                                
                            }
                        }
                    }
                }
                operationResult = new OperationResult(OperationStatusTypes.Success, projectInfos.ToArray());
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            DebugLogger.LogEnd("TfsUtility", "GetCompatibleProjectsByWorkItemTypes");
            return operationResult;
        }

        /// <summary>
        /// Returns true when every source type name exists in the target, so the target may have
        /// extra types. For example, source Bug and Task against target Bug, Task and Epic gives
        /// true, while a target with only Bug fails at Task. An empty source gives true, and a
        /// lookup that throws counts as missing.
        /// </summary>
        private bool IsProjectCompatibleWitSourceProject(WorkItemTypeCollection sourceWorkItemTypes, WorkItemTypeCollection targetWorkItemTypes)
        {
            DebugLogger.LogStart("TfsUtility", "IsProjectCompatibleWitSourceProject");
            bool isSourceWorkItemExits = true;
            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemType sourceWorkItemType in sourceWorkItemTypes)
            {
                try
                {
                    Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemType targetWorkItem = null;
                    targetWorkItem = targetWorkItemTypes[sourceWorkItemType.Name];

                    if (targetWorkItem == null)
                    {
                        isSourceWorkItemExits = false;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex.Message);
                    isSourceWorkItemExits = false;
                    break;
                }
            }
            DebugLogger.LogEnd("TfsUtility", "IsProjectCompatibleWitSourceProject");
            return isSourceWorkItemExits;
        }
        #endregion
    }
}
