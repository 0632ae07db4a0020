/*
 * Wraps one TFS team project and, from the constructor, starts background work: a probe of the
 * project's team room page, a REST fetch of its work item types, and then a pooled fetch of each
 * type's field instances. The field lists go into RedisHelper, keyed by the project URI plus the
 * type name. A separate flag key records that the lists were stored. Reading that flag re-checks
 * one representative type's cached list, so a flag whose lists are missing reads as false. The
 * work item type list is assigned only in a constructor continuation, and the field fetch and the
 * flag check both read it after that point.
 */
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using WorkItemType = Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemType;
using FormLayout = Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.FormLayout;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class WIProject : IWIProject, IDisposable
    {
        /// <summary>
        /// Project this instance wraps; its Uri starts every cache key, and its Guid and Name are
        /// passed to REST calls and log lines.
        /// </summary>
        private Project _project;
        private bool _isDeleted;
        private string _portalUri = string.Empty;
        private string _portalType = string.Empty;
        private string _processGuidance = string.Empty;
        private string _processGuidanceType = string.Empty;
        private string _reportFolder = string.Empty;
        private string _teamRoomUrl = string.Empty;
        private System.Globalization.CultureInfo _cultureInformation;
        private TfsTeamProjectCollection _teamProjectCollection;
        private ITestManagementTeamProject _testManagementProject;
        private TestManagementHttpClient _testManagementWebApiClient;
        private VersionControlArtifactProvider _teamArtifactProvider;
        private NativeProcessTemplate _nativeProcessTemplate;
        private Task mNativeProcessTemplateTask;
        private TestCaseResultProcessTemplateInfo mTestCaseResultProcessTemplateInfo;
        private TFSClient _tfsClient;
        /// <summary>
        /// Team room probe started in the constructor; its result is the team room URL, or an empty
        /// string when the page did not answer 200 OK.
        /// </summary>
        private Task<string> _teamRoomUrlTask;
        /// <summary>
        /// Goes between the collection URL and the project name when the team room URL is built.
        /// </summary>
        private const string CONST_TEAM_ROOM_URL_ROOMS_NAME = "/_rooms#name=";
        /// <summary>
        /// Goes after the project name to finish the team room URL.
        /// </summary>
        private const string CONST_TEAM_ROOM_URL_TEAM_ROOM_TODAY = "+Team+Room&_a=today";
        private bool mIsGitProject;
        /// <summary>
        /// REST task for the project's work item types; its continuation copies the result into
        /// mWorkItemTypesRest.
        /// </summary>
        private Task<List<WorkItemType>> mTaskWorkItemTypesRest;
        /// <summary>
        /// Stays null until the types REST call completes and the constructor's continuation
        /// assigns it; the flag getter and the field fetch both read it.
        /// </summary>
        private List<WorkItemType> mWorkItemTypesRest;
        /// <summary>
        /// Form layout task started as the constructor's last step.
        /// </summary>
        private Task<Dictionary<string, FormLayout>> mTaskWorkItemsFormLayouts;
               
        private Dictionary<string, FormLayout> mWorkItemsFormLayouts;
        /// <summary>
        /// Continuation of the pooled field fetch; it finishes after every successful field list
        /// has been written to the cache.
        /// </summary>
        private Task mTaskWiFieldInstancesFromRestApiPool;
        /// <summary>
        /// Set to false when a field fetch begins and back to true by the continuation; a
        /// continuation that finds it already true skips all cache writes.
        /// </summary>
        private bool mIsWiFieldTaskCompleted = true;
        /// <summary>
        /// Replaced with a new empty dictionary at the start of every field fetch run.
        /// </summary>
        private Dictionary<string, List<WorkItemTypeFieldInstance>> mWiFieldInstancesRestApi;
        /// <summary>
        /// Started at the start of each field fetch run and stopped in the pool continuation, whose
        /// END log line prints its Elapsed value.
        /// </summary>
        private Stopwatch stWiFieldTask = new Stopwatch();
        /// <summary>
        /// One unstarted task per work item type; each yields the type name and its field
        /// instances, or null when the REST call failed.
        /// </summary>
        private List<Task<Tuple<string, List<WorkItemTypeFieldInstance>>>> mWiFieldsTaskList;

        private Dictionary<string,XmlDocument> mTypeBasedFormLayout;
        private const string CONST_REF_HIDDEN_CATEGORY = "Microsoft.HiddenCategory";
        private const string CONST_ATT_FIELD_NAME_FORM_LAYOUT_CONTROL = "FieldName";
        private const int CONST_WORK_ITEM_UPDATE_ID_FETCH_LEVEL = 200;
        private const string CONST_STRING_MR4DEVOPSAPI_MODE = "API";

        private WorkItemStore _workItemStore;

        /// <summary>
        /// Copied from the wrapped project's work item store in the constructor.
        /// </summary>
        public WorkItemStoreDiagnostics Diagnostics { get; }

        /// <summary>
        /// Cached flag saying the per-type field lists were stored; the getter does not trust it
        /// alone but confirms it against one type's cached list.
        /// </summary>
        private bool IsRedisWiTypeFieldInstanceExist
        {
            get
            {
                // If the project Uri is null, the null-conditional gives null and concatenation
                // treats it as empty, so the key becomes " | IsWiTypeFieldInstanceExist".
                string keyRedis = (_project.Uri?.ToString()) + " | IsWiTypeFieldInstanceExist";
                string methodLog = "WIProject.IsRedisWiTypeFieldInstanceExist ";
                bool isRedisWiTypeFieldInstanceExist = false;
                if (RedisHelper.KeyExist(keyRedis))
                {
                    isRedisWiTypeFieldInstanceExist = CommonUtility.Deserialize<bool>(RedisHelper.LoadFromCache(keyRedis));
                    // Null entries are dropped; this read needs mWorkItemTypesRest to have been
                    // assigned by the constructor's continuation.
                    List<WorkItemType> workItemTypesRest =
                        this.mWorkItemTypesRest.FindAll(x => (x != null)).ToList<WorkItemType>();
                    List<string> lstRestWiTypes = workItemTypesRest == null
                        ? new List<string>()
                        : workItemTypesRest.Select(x => x.Name).ToList();
                    DebugLogger.LogDebug(string.Format("keyExist:{1} wiTypes:{2} projName:{4} {0}:START key:{3}",
                        methodLog, isRedisWiTypeFieldInstanceExist, string.Join(",", lstRestWiTypes), keyRedis,
                        _project.Name));
                    // Validation runs only when the stored flag is true and at least one type is
                    // known; otherwise the stored value is returned as is.
                    if (isRedisWiTypeFieldInstanceExist && workItemTypesRest != null && workItemTypesRest.Count > 0)
                    {
                        bool isAllowedValueExist = false;
                        // Picks one type in the fixed order bug, issue, task, epic, feature,
                        // ignoring case, and checks only the first one found. For example, a
                        // project with Issue and Task checks Issue alone. If none of the five
                        // exists, the result stays false.
                        var bugType = workItemTypesRest.FirstOrDefault(x =>
                            string.Equals(x.Name, "bug", StringComparison.InvariantCultureIgnoreCase));
                        if (bugType != null)
                        {
                            isAllowedValueExist = CheckForAllowedValues(bugType.Name);
                        }
                        else
                        {
                            var issueType = workItemTypesRest.FirstOrDefault(x =>
                                string.Equals(x.Name, "issue", StringComparison.InvariantCultureIgnoreCase));
                            if (issueType != null)
                            {
                                isAllowedValueExist = CheckForAllowedValues(issueType.Name);
                            }
                            else
                            {
                                var taskType = workItemTypesRest.FirstOrDefault(x =>
                                    string.Equals(x.Name, "task", StringComparison.InvariantCultureIgnoreCase));
                                if (taskType != null)
                                {
                                    isAllowedValueExist = CheckForAllowedValues(taskType.Name);
                                }
                                else
                                {
                                    var epicType = workItemTypesRest.FirstOrDefault(x =>
                                        string.Equals(x.Name, "epic", StringComparison.InvariantCultureIgnoreCase));
                                    if (epicType != null)
                                    {
                                        isAllowedValueExist = CheckForAllowedValues(epicType.Name);
                                    }
                                    else
                                    {
                                        var featureType = workItemTypesRest.FirstOrDefault(x =>
                                            string.Equals(x.Name, "feature", StringComparison.InvariantCultureIgnoreCase));
                                        if (featureType != null)
                                        {
                                            isAllowedValueExist = CheckForAllowedValues(featureType.Name);
                                        }
                                    }
                                }
                            }
                        }

                        // The validation result replaces the stored flag in the return value only;
                        // the cache entry itself is left unchanged.
                        isRedisWiTypeFieldInstanceExist = isAllowedValueExist;
                        DebugLogger.LogDebug(string.Format("keyExist:{1} projName:{3} {0}:END key:{2} after fetching fields",
                            methodLog, isRedisWiTypeFieldInstanceExist, keyRedis,
                            _project.Name));
                    }
                }

                return isRedisWiTypeFieldInstanceExist;
            }
            // Replaces the flag entry by removing any existing key and then saving the serialized
            // value with a 48-hour lifetime.
            set
            {
                string keyRedis = (_project.Uri?.ToString()) + " | IsWiTypeFieldInstanceExist";
                string methodLog = "WIProject.IsRedisWiTypeFieldInstanceExist";
                if (RedisHelper.KeyExist(keyRedis))
                {
                    RedisHelper.RemoveFromCache(keyRedis);
                    DebugLogger.LogDebug(string.Format("{0} key remove in redis", methodLog));
                }
                // Re-checked after the removal, so the save is skipped if the key is still
                // present.
                if (!RedisHelper.KeyExist(keyRedis))
                {
                    RedisHelper.SaveInCache(keyRedis, CommonUtility.Serialize(value), TimeSpan.FromHours(48));
                    DebugLogger.LogDebug(string.Format("{0} key saved in redis key:{1}", methodLog, keyRedis));
                }
            }
        }

        /// <summary>
        /// Stores one type's field list under "project URI | type name" with a 12-hour lifetime.
        /// That is shorter than the flag's 48 hours, so the flag can outlive the lists. The
        /// getter's check then finds no list, reads as false, and the next run fetches again.
        /// </summary>
        private void SetRedisWiTypeFieldInstance(string wiType, List<WorkItemTypeFieldInstance> fieldIns)
        {
            string keyRedis = (_project.Uri?.ToString()) + " | " + wiType;
            string methodLog = " WIProject.SetRedisWiTypeFieldInstance <novo>redis";
            if (string.IsNullOrEmpty(wiType))
            {
                DebugLogger.LogDebug(methodLog + "wiType is null ");
                return;
            }
            
                if (RedisHelper.KeyExist(keyRedis))
                {
                    RedisHelper.RemoveFromCache(keyRedis);
                    DebugLogger.LogDebug(string.Format("{0} wiType:{1} removed in redis", methodLog, wiType));
                }
                if (!RedisHelper.KeyExist(keyRedis))
                {
                    RedisHelper.SaveInCache(keyRedis, CommonUtility.Serialize(fieldIns), TimeSpan.FromHours(12));
                    DebugLogger.LogDebug(string.Format("{0} wiType:{1} saved in redis", methodLog, wiType));
                
                    if (fieldIns != null && fieldIns.Count >0)
                    {
                        // These five checks run only on non-empty lists, and their results are not
                        // used here.
                        CheckForAllowedValues(true, wiType, "Microsoft.VSTS.Common.Priority", keyRedis, fieldIns);
                        CheckForAllowedValues(true, wiType, "Microsoft.VSTS.Common.Risk", keyRedis, fieldIns);
                        CheckForAllowedValues(true, wiType, "Microsoft.VSTS.Common.ValueArea", keyRedis, fieldIns);
                        CheckForAllowedValues(true, wiType, "System.State", keyRedis, fieldIns);
                        CheckForAllowedValues(true, wiType, "System.Reason", keyRedis, fieldIns);
                    }
                }
            
        }

        /// <summary>
        /// Returns the cached field list for a type, or null when the type name is empty, the key
        /// is absent, or loading throws. Exceptions are logged, not rethrown. Pass addLog false to
        /// skip the five field checks, as the single-argument CheckForAllowedValues does.
        /// </summary>
        private List<WorkItemTypeFieldInstance> GetRedisWiTypeFieldInstance(string wiType,bool addLog=true)
        {
            string keyRedis = (_project.Uri?.ToString()) + " | " + wiType;
            string methodLog = "WIProject.GetRedisWiTypeFieldInstance";
            List<WorkItemTypeFieldInstance> fieldIns = null;
            try
            {
                if (string.IsNullOrEmpty(wiType))
                {
                    DebugLogger.LogDebug(methodLog + "wiType is null ");
                    return fieldIns;
                }
                if (RedisHelper.KeyExist(keyRedis))
                {
                    fieldIns = CommonUtility.Deserialize<List<WorkItemTypeFieldInstance>>(RedisHelper.LoadFromCache(keyRedis));
                    if (addLog==true&&fieldIns != null && fieldIns.Count > 0)
                    {
                        CheckForAllowedValues(false, wiType, "Microsoft.VSTS.Common.Priority", keyRedis, fieldIns);
                        CheckForAllowedValues(false, wiType, "Microsoft.VSTS.Common.Risk", keyRedis, fieldIns);
                        CheckForAllowedValues(false, wiType, "Microsoft.VSTS.Common.ValueArea", keyRedis, fieldIns);
                        CheckForAllowedValues(false, wiType, "System.State", keyRedis, fieldIns);
                        CheckForAllowedValues(false, wiType, "System.Reason", keyRedis, fieldIns);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, methodLog);
            }
            return fieldIns;
        }

        /// <summary>
        /// Returns true if the type's cached list gives allowed values for any of Priority, Risk,
        /// ValueArea or State; System.Reason does not count here. For example, a cached Bug list
        /// where only System.State has three allowed values gives stateExist true, so the result is
        /// true. A missing or empty list gives false.
        /// </summary>
        private bool CheckForAllowedValues(string wiType)
        {
            bool isAllowedValueExist = false;
            string keyRedis = (_project.Uri?.ToString()) + " | " + wiType;
            if (string.IsNullOrEmpty(wiType))
            {
                DebugLogger.LogDebug(
                    string.Format("param:NULL checkRedisAllowedValues wiType:{0} projName:{1} key:{3} AllowedInfoValues",
                        wiType, _project.Name, isAllowedValueExist, keyRedis));
                return isAllowedValueExist;
            }
            
                try {
                    List<WorkItemTypeFieldInstance> fieldIns =
                        this.GetRedisWiTypeFieldInstance(wiType, false);
                    bool priorityExist = false;
                    bool riskExist = false;
                    bool valueAreaExist = false;
                    bool stateExist = false;
                    if (fieldIns != null && fieldIns.Count > 0)
                    {
                        priorityExist = this.CheckForAllowedValues(true, wiType, "Microsoft.VSTS.Common.Priority", keyRedis,
                            fieldIns);
                        riskExist = this.CheckForAllowedValues(true, wiType, "Microsoft.VSTS.Common.Risk", keyRedis, fieldIns);
                        valueAreaExist = this.CheckForAllowedValues(true, wiType, "Microsoft.VSTS.Common.ValueArea", keyRedis,
                            fieldIns);
                        stateExist = this.CheckForAllowedValues(true, wiType, "System.State", keyRedis, fieldIns);
                    }

                    // Non-short-circuit OR; all four flags are already computed, so it acts like
                    // ||.
                    isAllowedValueExist = priorityExist | riskExist | stateExist | valueAreaExist;
                }
                catch (Exception ex) {
                    DebugLogger.LogError(ex, "checkRedisAllowedValues");
                }

            
            return isAllowedValueExist;
        }

        /// <summary>
        /// Finds the first non-null field whose ReferenceName matches fieldRefName, ignoring case,
        /// and returns true only when its AllowedValues holds at least one entry. Empty names, a
        /// null or empty list, a missing field, or an exception all give false.
        /// </summary>
        private bool CheckForAllowedValues(bool isSaving, string wiType,string fieldRefName, string key,
            List<WorkItemTypeFieldInstance> fieldIns )
        {
            bool isAllowedValueExist = false;
            try
            {
                if (string.IsNullOrEmpty(wiType) || string.IsNullOrEmpty(fieldRefName))
                {
                    return false;
                }

                if (fieldIns != null && fieldIns.Count > 0)
                {
                    WorkItemTypeFieldInstance fieldInfo =
                        fieldIns.FirstOrDefault(x =>
                            ((x != null) && string.Equals(x.ReferenceName, fieldRefName, StringComparison.OrdinalIgnoreCase)));
                    int itemCount = 0;
                    if (fieldInfo != null)
                    {
                        // A null AllowedValues counts as zero entries.
                        itemCount = fieldInfo.AllowedValues == null ? 0 : fieldInfo.AllowedValues.Count();
                        isAllowedValueExist = itemCount > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "CheckForAllowedValues");
            }

            return isAllowedValueExist;
        }

        /// <summary>
        /// Fetches every work item type's field instances through REST and writes them to the
        /// cache, but only when the cached flag reads false or isRefresh is true. With no known
        /// types it returns right after resetting the dictionary and starting the stopwatch.
        /// </summary>
        private void RunWorkitemFieldInstanceRESTApiInTaskPool(bool isRefresh=false) {
            string methodLog = "WIProject.RunWorkitemFieldInstanceRESTApiInTaskPool";
            DebugLogger.LogDebug(string.Format("{0}: START", methodLog));
            this.stWiFieldTask.Start();
            mWiFieldInstancesRestApi = new Dictionary<string, List<WorkItemTypeFieldInstance>>();
            if (mWorkItemTypesRest == null || mWorkItemTypesRest.Count == 0)
            {
                DebugLogger.LogDebug(string.Format("{0}: END mWorkItemTypesRest is null", methodLog));
                return;
            }

            List<WorkItemType> workItemTypes =
                    this.mWorkItemTypesRest.FindAll(x => (x != null)).ToList<WorkItemType>();
            int wiTypeCount = workItemTypes.Count;
            Stopwatch timer = Stopwatch.StartNew();
            mWiFieldsTaskList = new List<Task<Tuple<string, List<WorkItemTypeFieldInstance>>>>();
            // Set to false before the cache check. If the fetch is then skipped, no continuation
            // runs to set it back to true.
            this.mIsWiFieldTaskCompleted = false;
            // Reading the property runs the validation against one cached type list, not only the
            // stored flag.
            bool isWiTypeFieldsExistInRedis = this.IsRedisWiTypeFieldInstanceExist;
            if (!isWiTypeFieldsExistInRedis || isRefresh)
            {
                DebugLogger.LogDebug(string.Format("{0} wiType count:{1} starting task ", methodLog, wiTypeCount));
                workItemTypes.ForEach(wiType =>
                {
                    if ((wiType != null) && (!string.IsNullOrEmpty(wiType.Name)))
                    {
                        // Created unstarted; starting it is left to CommonUtility.RunTaskPool. It
                        // blocks on the REST result inside the task. Any exception is logged and
                        // turned into a null result, so a failed type still ends as
                        // RanToCompletion with a null Result.
                        Task<Tuple<string,List<WorkItemTypeFieldInstance>>> tfsTask = new Task<Tuple<string, List<WorkItemTypeFieldInstance>>>(() =>
                        {
                            try
                            {
                                DebugLogger.LogDebug(string.Format("{0} wiType:{1} task running ",
                                    methodLog, wiType.Name));
                                var typeFieldList = WorkItemTrackingWebApiClient.GetWorkItemTypeFieldsAsync(
                                    project: _project.Guid,
                                    type: wiType.Name,
                                    expand: WorkItemTypeFieldsExpandLevel.All).Result;
                                return new Tuple<string, List<WorkItemTypeFieldInstance>>(wiType.Name, typeFieldList);
                            }
                            catch (TimeoutException ex)
                            {
                                DebugLogger.LogDebug(string.Format("error timeout: wiType:{1} task running  {0}",
                                    methodLog, wiType.Name));
                                DebugLogger.LogError(ex);
                                return null;
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.LogDebug(string.Format("error: wiType:{1} task running  {0}",
                                    methodLog, wiType.Name));
                                DebugLogger.LogError(ex);
                                return null;
                            }
                        });
                        // Only types with a non-null, non-empty name get a task, so the list can
                        // be shorter than wiTypeCount.
                        mWiFieldsTaskList.Add(tfsTask);
                    }
                });

                DebugLogger.LogDebug(string.Format("{0} waiting for task to finish ", methodLog));
                Tuple<string, List<WorkItemTypeFieldInstance>> typeFieldInfoTuple = null;
                // The task list and the argument 25 go to CommonUtility.RunTaskPool. The cache
                // writes happen in the continuation, after the pool's task completes.
                this.mTaskWiFieldInstancesFromRestApiPool = CommonUtility.RunTaskPool(mWiFieldsTaskList, 25).ContinueWith(tasks =>
                {
                    DebugLogger.LogDebug(string.Format("{0} continuewith-start", methodLog));
                    // Guards against the write phase running twice for the same flag value.
                    if (this.mIsWiFieldTaskCompleted == true)
                    {
                        DebugLogger.LogDebug(string.Format("{0} continuewith-mIsWiFieldTaskCompleted already completed ", methodLog));
                    }
                    else
                    {
                        this.mIsWiFieldTaskCompleted = true;
                        // The flag is written as true before any per-type list is stored, and
                        // whatever the individual tasks returned.
                        this.IsRedisWiTypeFieldInstanceExist = true;
                        for (int count = 0; count < mWiFieldsTaskList.Count; count++)
                        {
                            // Skips null tasks, tasks that did not run to completion, and tasks
                            // whose REST call failed and returned null.
                            if ((mWiFieldsTaskList[count] == null) ||
                                (mWiFieldsTaskList[count].Status != TaskStatus.RanToCompletion ||
                                 (mWiFieldsTaskList[count].Result == null)))
                            {
                                DebugLogger.LogDebug(string.Format("{0} taskcount:{1} continuewith-notsuccess",
                                    methodLog, count));
                                continue;
                            }

                            typeFieldInfoTuple = mWiFieldsTaskList[count].Result;
                            if ((typeFieldInfoTuple != null) && (!string.IsNullOrEmpty(typeFieldInfoTuple.Item1)))
                            {
                                DebugLogger.LogDebug(string.Format("{0} taskcount:{1} wiType:{2} continuewith-added",
                                    methodLog, count, typeFieldInfoTuple.Item1));

                                // Each successful type replaces its own cache entry with the
                                // freshly fetched list.
                                SetRedisWiTypeFieldInstance(typeFieldInfoTuple.Item1, typeFieldInfoTuple.Item2);
                            }
                            else
                            {
                                string wiType = (typeFieldInfoTuple == null) ? "" : typeFieldInfoTuple.Item1;
                                DebugLogger.LogDebug(
                                    string.Format("{0} wiType:{1} unable to add field instance", methodLog, wiType));
                                DebugLogger.LogDebug(
                                    string.Format("{0} taskcount:{1} wiType:{2} continuewith-unable to add",
                                        methodLog, count, typeFieldInfoTuple.Item1));
                            }
                            DebugLogger.LogDebug(string.Format("{0} continuewith-end", methodLog));
                        }
                    }

                    this.stWiFieldTask.Stop();
                    int wiFieldTypeCount = 0;
                    DebugLogger.LogDebug(string.Format("{0}: END wicount:{1} wiFieldCount:{2} time:{3}", methodLog,
                        wiTypeCount, wiFieldTypeCount, this.stWiFieldTask.Elapsed));

                });

            }


        }
        
        /// <summary>
        /// Returns the running REST task without waiting; the START and END logs cover only the
        /// start of the call.
        /// </summary>
        private Task<List<WorkItemType>> RunWorkitemTypesRESTApiInTask() {
            string methodLog = "WIProject.RunWorkitemTypesRESTApiInTask";
            DebugLogger.LogDebug(string.Format(" {0}: START", methodLog));
            Task<List<WorkItemType>> wiTypeFindRest = WorkItemTrackingWebApiClient.GetWorkItemTypesAsync(_project.Guid);
            DebugLogger.LogDebug(string.Format(" {0}: END", methodLog));
            return wiTypeFindRest;
        }

        /// <summary>
        /// Builds the team room URL as the collection's absolute URI, then the rooms prefix, the
        /// project name and the today suffix. It sends a GET with the collection's credentials and
        /// keeps the URL only on 200 OK. HttpWebRequest.GetResponse throws WebException on error
        /// statuses, so those and any other failure also give an empty string.
        /// </summary>
        private Task<string> GetTeamRoomUrlTask()
        {
            Task<string> teamRoomUrlTask = new Task<string>(() =>
            {
                string teamRoomUrl = string.Empty;
                string collectionUrl = _teamProjectCollection.Uri.AbsoluteUri;
                try
                {
                    teamRoomUrl = string.Format(collectionUrl + "{0}" + _project.Name + "{1}",
                        CONST_TEAM_ROOM_URL_ROOMS_NAME, CONST_TEAM_ROOM_URL_TEAM_ROOM_TODAY);
                    System.Uri teamRoomUri = new System.Uri(teamRoomUrl);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(teamRoomUri);
                    request.Method = "GET";
                    request.Credentials = _teamProjectCollection.Credentials;
                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    {
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            teamRoomUrl = string.Empty;
                        }
                    }
                }
                catch (Exception)
                {
                    teamRoomUrl = string.Empty;
                }
                return teamRoomUrl;
            });
            // Started at once, so the probe runs alongside the rest of the constructor.
            teamRoomUrlTask.Start();
            return teamRoomUrlTask;
        }
        
        /// <summary>
        /// Order matters here. The team room probe starts first. The types REST task starts before
        /// its continuation is attached. The continuation assigns mWorkItemTypesRest and only then
        /// starts the field fetch. If the REST call faults, task.Result throws inside the
        /// continuation and the field fetch never starts.
        /// </summary>
        internal WIProject(Project _project, System.Globalization.CultureInfo cultureInformation, bool isGitProject, TfsTeamProjectCollection teamProjectCollection, TFSClient tfsClient)
        {
            this._project = _project;
            this._cultureInformation = cultureInformation;
            this.mIsGitProject = isGitProject;
            this._teamProjectCollection = teamProjectCollection;
            this._teamRoomUrlTask = this.GetTeamRoomUrlTask();
            this.GetProjectRelatedInfo();
            this.Diagnostics = _project.Store.Diagnostics;
            this._tfsClient = tfsClient;
            this.mTaskWorkItemTypesRest= RunWorkitemTypesRESTApiInTask();
            // Not awaited; the constructor returns while types and field instances are still
            // loading.
            mTaskWorkItemTypesRest.ContinueWith(task =>
                {
                    string methodLog = "WIProject.WorkitemTypesRESTApiInTask continue ";
                    DebugLogger.LogDebug(string.Format(" {0}: START", methodLog));
                    this.mWorkItemTypesRest = task.Result;
                    int count = this.mWorkItemTypesRest==null?0: this.mWorkItemTypesRest.Count;
                    DebugLogger.LogDebug(string.Format(" witype count:{1}  {0} ", methodLog,count));
                    RunWorkitemFieldInstanceRESTApiInTaskPool();
                    DebugLogger.LogDebug(string.Format(" {0}: END", methodLog));
                    return;
                }
            );
            this.InitializeNativeProcessTemplate();
            // The SOAP work item store comes from the collection service, separate from the REST
            // client used for types and fields.
            this._workItemStore = teamProjectCollection.GetService<WorkItemStore>();
            // The form layout fetch starts last, after the REST continuations have been attached.
            this.mTaskWorkItemsFormLayouts = this.GetFormLayoutDataAgainstEachWorkItemAsync();
        }
    }
}
