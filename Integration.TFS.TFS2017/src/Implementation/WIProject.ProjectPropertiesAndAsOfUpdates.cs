/*
 * Wraps one team project by pairing the object-model Project from the work item store with REST
 * clients reached through _tfsClient. Two background tasks are started here: one builds form
 * layouts for inherited and custom work item types, and one builds the native process template.
 * The WorkItemTypesRest and WorkItemFormLayouts properties block on their tasks when read, and the
 * form-layout task itself reads WorkItemTypesRest, so it waits for the REST type list first. For
 * each work item, the as-of-date methods load its update history from the RedisHelper cache or the
 * server, then pick the latest update at or before a given time, running at most 50 lookups at
 * once. Other members expose rights, identity, registration URLs and test-management data, mostly
 * straight from _project, which RefreshWorkItemStore replaces in place.
 */
using System;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using System.Diagnostics;
using System.Configuration;
using System.Collections.Generic;
using Integration.TFS.Utility;
using torneTo.Web.Common;
using Microsoft.TeamFoundation;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class WIProject : Torrarix.TfsClients.Api.IWIProject, IDisposable
    {
        /// <summary>
        /// Builds and starts a task that maps work item type reference names to form layouts, and
        /// returns it without waiting. The task fills the dictionary only when the REST type list
        /// is present and the current process GUID is not empty; otherwise its result is an empty
        /// dictionary, never null. The method returns null only if creating or starting the task
        /// threw.
        /// </summary>
        private Task<Dictionary<string, FormLayout>> GetFormLayoutDataAgainstEachWorkItemAsync()
        {
            DebugLogger.LogStart(nameof(WIProject), nameof(GetFormLayoutDataAgainstEachWorkItemAsync));

            Task<Dictionary<string, FormLayout>> task = null;
            // Created outside the lambda and captured by it, so only the task's thread writes to
            // it before returning it as the result.
            Dictionary<string, FormLayout> workItemFormLayoutToReturn = new Dictionary<string, FormLayout>();
            try
            {
                task = new Task<Dictionary<string, FormLayout>>(() =>
                {
                    // Reading WorkItemTypesRest blocks this task until the REST work item types
                    // task has finished.
                    if (WorkItemTypesRest != null)
                    {
                        Guid processTemplateTypeGuid = GetCurrentProcessTemplateGuid();
                        if (processTemplateTypeGuid != Guid.Empty)
                        {
                            DebugLogger.LogInfo("Process Template Guid: " + processTemplateTypeGuid.ToString());

                            try
                            {
                                // Result blocks the pool thread. A failure comes out as an
                                // AggregateException, which the catch below logs, leaving the
                                // dictionary empty.
                                List<ProcessWorkItemType> processWIT = WorkItemTrackingProcessClient.GetProcessWorkItemTypesAsync(processTemplateTypeGuid).Result;

                                if ((processWIT == null) || (!processWIT.Any()))
                                {
                                    DebugLogger.LogError(nameof(WorkItemTrackingProcessClient) + "." + nameof(WorkItemTrackingProcessClient.GetProcessWorkItemTypesAsync) + "() returned null or empty.");
                                }
                                else
                                {
                                    DebugLogger.LogInfo("ProcessWorkItemTypes Count: " + processWIT.Count.ToString());

                                    // Each type is handled in its own try, so one failed layout
                                    // request or duplicate key skips that type only and the loop
                                    // goes on.
                                    foreach (ProcessWorkItemType item in processWIT)
                                    {
                                        try
                                        {
                                            // Types whose customization is neither Inherited nor
                                            // Custom are skipped, and no layout is requested for
                                            // them.
                                            if ((item.Customization == CustomizationType.Inherited) || (item.Customization == CustomizationType.Custom))
                                            {
                                                FormLayout formLayoutOfWit = WorkItemTrackingProcessClient.GetFormLayoutAsync(processTemplateTypeGuid, item.ReferenceName).Result;
                                                // A type that inherits is keyed by the name it
                                                // inherits from, not by its own reference name. For
                                                // example, ReferenceName "X.Bug" with Inherits
                                                // "Y.Bug" is stored under "Y.Bug", so lookups by the
                                                // base name find the customized layout.
                                                if (item.Inherits == null)
                                                {
                                                    // Add throws on a key already present. The catch
                                                    // below logs it and the first layout stored under
                                                    // that key is kept.
                                                    workItemFormLayoutToReturn.Add(item.ReferenceName, formLayoutOfWit);
                                                }
                                                else
                                                {
                                                    workItemFormLayoutToReturn.Add(item.Inherits, formLayoutOfWit);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            DebugLogger.LogError(nameof(WorkItemTrackingProcessClient) + "." + nameof(WorkItemTrackingProcessClient.GetFormLayoutAsync) + "()");
                                            DebugLogger.LogError(ex);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.LogError(ex);
                            }
                        }
                    }

                    DebugLogger.LogInfo("WorkItemFormLayouts Count: " + workItemFormLayoutToReturn.Count.ToString());

                    return workItemFormLayoutToReturn;
                });
                // Runs on the default task scheduler. Consumers read the result through
                // WorkItemFormLayouts.
                task.Start();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(WIProject), nameof(GetFormLayoutDataAgainstEachWorkItemAsync));
            return task;
        }
        private void InitializeNativeProcessTemplate()
        {
            // A missing setting counts as "false". A value that bool.Parse cannot read throws
            // here, before any task is created.
            bool isWorkItemsFieldsVisibilityEnabled = bool.Parse(ConfigurationManager.AppSettings["ProcessTemplate.RestApi.WorkItemsFields.Visibility.Enabled"] ?? "false");
            if (isWorkItemsFieldsVisibilityEnabled)
            {
                DebugLogger.LogDebug("ProcessTemplate.RestApi.WorkItemsFields.Visibility.Enabled is true.");
                DebugLogger.LogDebug("Using Rest API for fetching workitem fields.");

                // With the setting on, NativeProcessTemplate receives the REST work item types
                // task itself, not its result, so it can wait on it when needed.
                mNativeProcessTemplateTask = new Task(() =>
                {
                    DebugLogger.LogDebug("Task for fetching workitem types is created.");

                    _nativeProcessTemplate = new NativeProcessTemplate(_project.Store.TeamProjectCollection, _project.Uri.ToString(), _project.WorkItemTypes, mTaskWorkItemTypesRest);
                    // Cleared only after _nativeProcessTemplate has been assigned, so a null field
                    // means the template is ready. If the constructor throws, this line is not
                    // reached and the field keeps the faulted task.
                    mNativeProcessTemplateTask = null;
                });
            }
            else
            {
                mNativeProcessTemplateTask = new Task(() =>
                {
                    // With the setting off, null is passed instead of the REST types task, and the
                    // template is built from the object-model work item types only.
                    _nativeProcessTemplate = new NativeProcessTemplate(_project.Store.TeamProjectCollection, _project.Uri.ToString(), _project.WorkItemTypes, null);
                    mNativeProcessTemplateTask = null;
                });
            }

            // The field is assigned before Start, so the lambda's own write of null cannot be
            // overwritten by this method.
            mNativeProcessTemplateTask.Start();
            DebugLogger.LogDebug("this.mNativeProcessTemplateTask is started.");
        }

        /// <summary>
        /// Reads the "TeamProjects" registration entries and fills the portal, process guidance and
        /// report folder fields for this project. Only interface names containing ':' are
        /// considered. Token 0 must equal the project name, and token 1 selects the field that gets
        /// the entry's Url; for project "Alpha", a name "Alpha:Portal" sets _portalUri. Unknown
        /// keys are ignored, and a later match overwrites an earlier one.
        /// </summary>
        private void GetProjectRelatedInfo()
        {
            try
            {
                IRegistration ireg = _teamProjectCollection.GetService<IRegistration>();
                RegistrationEntry[] regentries = ireg.GetRegistrationEntries("TeamProjects");

                foreach (RegistrationEntry regentry in regentries)
                {
                    for (int index = 0; index < regentry.ServiceInterfaces.Length; index++)
                    {
                        if (regentry.ServiceInterfaces[index].Name.GetCountOf(':') > 0)
                        {
                            if (regentry.ServiceInterfaces[index].Name.ExtractToken(':', 0) == _project.Name)
                            {
                                switch (regentry.ServiceInterfaces[index].Name.ExtractToken(':', 1))
                                {
                                    case "Portal":
                                        _portalUri = regentry.ServiceInterfaces[index].Url;
                                        break;
                                    case "PortalType":
                                        _portalType = regentry.ServiceInterfaces[index].Url;
                                        break;
                                    case "ProcessGuidance":
                                        _processGuidance = regentry.ServiceInterfaces[index].Url;
                                        break;
                                    case "ProcessGuidanceType":
                                        _processGuidanceType = regentry.ServiceInterfaces[index].Url;
                                        break;
                                    case "ReportFolder":
                                        _reportFolder = regentry.ServiceInterfaces[index].Url;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the scan, but fields already set keep their values.
                Helper.Log(LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// Returns true when the item reports IsAccessDenied. If reading that property throws, the
        /// method tries to read the item's project Id instead, and returns true only if that read
        /// also throws. When both reads succeed and access is not denied, the result is false.
        /// </summary>
        private bool CheckForEmptyWiObject(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem)
        {
            bool bNoAccessToUser = false;

            try
            {
                if (workItem.IsAccessDenied)
                {
                    bNoAccessToUser = true;
                }
            }
            catch (Exception)
            {
                try
                {
                    // Read only to see whether reaching the project throws, and the value is not
                    // kept.
                    var projectId = workItem.Project.Id;
                }
                catch (Exception)
                {
                    // User has no access to the project
                    bNoAccessToUser = true;
                }
            }

            return bNoAccessToUser;
        }

        internal Project LocalWIProject { get { return _project; } }
        /// <summary>
        /// Each read blocks until mTaskWorkItemTypesRest finishes and copies its result into
        /// mWorkItemTypesRest. If the task faulted, the error is logged on every read and the last
        /// stored value is returned, which is null if none was ever stored.
        /// </summary>
        private List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemType> WorkItemTypesRest
        {
            get
            {
                if (mTaskWorkItemTypesRest != null)
                {
                    try { mWorkItemTypesRest = mTaskWorkItemTypesRest.Result; }
                    catch (Exception ex) { DebugLogger.LogError(ex); }
                }
                return mWorkItemTypesRest;
            }
        }
        /// <summary>
        /// Same blocking pattern as WorkItemTypesRest, for the form-layout task. A null or empty
        /// result is logged but still returned.
        /// </summary>
        private Dictionary<string, FormLayout> WorkItemFormLayouts
        {
            get
            {
                if (mTaskWorkItemsFormLayouts != null)
                {
                    try
                    {
                        mWorkItemsFormLayouts = mTaskWorkItemsFormLayouts.Result;
                        if ((mWorkItemsFormLayouts == null) || (!mWorkItemsFormLayouts.Any()))
                        {
                            DebugLogger.LogError("get_" + nameof(WorkItemFormLayouts) + "() returned null or empty.");
                        }
                    }
                    catch (Exception ex) { DebugLogger.LogError(ex); }
                }
                return mWorkItemsFormLayouts;
            }
        }

        /// <summary>
        /// Created once on first use. If getting the service throws, the field stays null and the
        /// next read tries again.
        /// </summary>
        internal VersionControlArtifactProvider TeamArtifactProvider
        {
            get
            {
                if (_teamArtifactProvider == null)
                {
                    try
                    {
                        VersionControlServer teamArtifactServer = _teamProjectCollection.GetService<VersionControlServer>();
                        _teamArtifactProvider = teamArtifactServer.ArtifactProvider;
                    }
                    catch (Exception ex)
                    {
                        Helper.Log(LogLevel.Error, ex);
                    }
                }

                return _teamArtifactProvider;
            }
        }

        /// <summary>
        /// Lazily resolves the test-management project by this project's Name. When the service is
        /// missing or the call throws, the property returns null and a later read retries.
        /// </summary>
        internal ITestManagementTeamProject TestManagementProject
        {
            get
            {
                if (_testManagementProject == null)
                {
                    try
                    {
                        ITestManagementService teamTest = (ITestManagementService)_teamProjectCollection.GetService(typeof(ITestManagementService));
                        if (teamTest != null)
                        {
                            _testManagementProject = teamTest.GetTeamProject(Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        Helper.Log(LogLevel.Error, ex);
                    }
                }
                return _testManagementProject;
            }
        }

        /// <summary>
        /// This and the client properties below read from _tfsClient on every access and keep no
        /// copy here.
        /// </summary>
        internal Microsoft.TeamFoundation.TestManagement.WebApi.TestManagementHttpClient TestManagementWebApiClient
        {
            get
            {
                var client = _tfsClient.TestManagementWebApiClient;
                return client;
            }
        }

        internal Microsoft.TeamFoundation.TestManagement.WebApi.TestHttpClientBase TestManagementWebApiClientBase
        {
            get
            {
                var client = _tfsClient.TestManagementWebApiClientBase;
                return client;
            }
        }

        internal Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestPlanHttpClient TestManagementWebApiPlanClient
        {
            get
            {
                var client = _tfsClient.TestManagementWebApiPlanClient;
                return client;
            }
        }

        internal WorkItemTrackingHttpClient WorkItemTrackingWebApiClient
        {
            get
            {
                var client = _tfsClient.WorkItemTrackingWebApiClient;
                return client;
            }
        }     

        internal WorkItemTrackingProcessHttpClient WorkItemTrackingProcessClient
        {
            get
            {
                var client = _tfsClient.WorkItemTrackingProcessClient;
                return client;
            }
        }

        public TFSClient TfsClient
        {
            get
            {
                return _tfsClient;
            }
        }

        /// <summary>
        /// The rights properties read from the current _project, so after RefreshWorkItemStore
        /// swaps _project they reflect the refreshed object.
        /// </summary>
        public bool CanReadRights
        {
            get { return _project.HasWorkItemReadRights; }
        }

        public bool CanReadRightsRecursive
        {
            get { return _project.HasWorkItemReadRightsRecursive; }
        }

        public bool CanWriteRights
        {
            get { return _project.HasWorkItemWriteRights; }
        }

        public bool CanWriteRightsRecursive
        {
            get { return _project.HasWorkItemWriteRightsRecursive; }
        }

        /// <summary>
        /// Every read refreshes the store cache first, which costs a server round trip. Nothing in
        /// this file sets _isDeleted back to false once it is true.
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                RefreshWorkItemStore();
                return _isDeleted;
            }
        }

        public string Id
        {
            // Wraps the project GUID in braces, a form that new Guid(Id) in the as-of methods
            // parses back.
            get { return "{" + _project.Guid.ToString() + "}"; }
        }

        public string Name
        {
            get { return _project.Name; }
        }

        /// <summary>
        /// ProjectUri and Uri return the same value.
        /// </summary>
        public System.Uri ProjectUri
        {
            get { return _project.Uri; }
        }

        public System.Uri Uri
        {
            get { return _project.Uri; }
        }

        public void RefreshWorkItemStore()
        {
            try
            {
                // The cache is refreshed first so that looking the project up again by name sees
                // the server's current project list.
                _project.Store.RefreshCache();
                _project = _project.Store.Projects[_project.Name];
            }
            catch (Exception ex)
            {
                // Any failure marks the project deleted, whether the name lookup failed or
                // RefreshCache itself threw.
                _isDeleted = true;
                Helper.Log(LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// Returns the link type end with the given name, or null when _project is null or the
        /// lookup throws, for example on an unknown name.
        /// </summary>
        public WorkItemLinkTypeEnd GetLinkTypeEnd(string linkTypeEndName)
        {
            DebugLogger.LogDebug(nameof(WIProject) + "." + nameof(GetLinkTypeEnd) + "(): Start");
            if (_project != null)
            {
                try
                {
                    DebugLogger.LogDebug(nameof(WIProject) + "." + nameof(GetLinkTypeEnd) + "(): End");
                    return _project.Store.WorkItemLinkTypes.LinkTypeEnds[linkTypeEndName];
                }
                catch (Exception ex)
                {
                    Helper.Log(LogLevel.Error, ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Maps each input work item id to the id of its latest update at or before the as-of time,
        /// or to -1 when none qualifies. Item1 is the work item id and Item4 is the as-of time.
        /// Item2 and Item3 are only logged. When the same id appears more than once, the last
        /// task's result overwrites the earlier ones.
        /// </summary>
        private Dictionary<int, int> GetWorkItemsUpdateIdsByAsOfDate(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo, bool useCacheUpdates)
        {
            Dictionary<int, int> workItemUpdateIds = new Dictionary<int, int>();

            try
            {
                // One HTTP client is built here and shared by all lookup tasks.
                var client = new WorkItemTrackingHttpClient(new Uri(TfsClient.ServerUri), TfsClient.GetVssCredentials());

                List<Task<Tuple<int, int>>> fetchUpdateTasks = new List<Task<Tuple<int, int>>>();

                workItemInfo.ForEach(tuple =>
                {
                    DebugLogger.LogDebug("WorkItemId: " + tuple.Item1.ToString());
                    DebugLogger.LogDebug("RevisedDate: " + tuple.Item2.ToString("MM/dd/yyyy hh:mm:ss tt"));
                    DebugLogger.LogDebug("Revision: " + (tuple.Item3.HasValue ? tuple.Item3.Value.ToString() : "null"));
                    DebugLogger.LogDebug("AsOfDateTime: " + (tuple.Item4.HasValue ? tuple.Item4.Value.ToString("MM/dd/yyyy hh:mm:ss tt") : "null"));

                    // Tasks are created unstarted, and RunTaskPool below decides when each one
                    // runs.
                    var t = new Task<Tuple<int, int>>(() =>
                    {
                        List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemUpdate> updates = null;
                        if (useCacheUpdates)
                        {
                            // The key is built from the collection id and the work item id, and
                            // GetWorkItemsUpdateByAsOfDate uses the same key, so either method can
                            // fill the cache for the other.
                            updates = RedisHelper.Get<List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemUpdate>>($"WIUpdt.{TfsClient.CollectionId}.{tuple.Item1}");
                        }

                        Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemUpdate foundUpdate = null;
                        if (updates == null)
                        {
                            // Also runs when useCacheUpdates is false, and the fresh list is then
                            // written to the cache for three hours anyway.
                            updates = this.GetUpdateIdBatchWise(client, new Guid(Id), tuple.Item1);
                            RedisHelper.Set($"WIUpdt.{TfsClient.CollectionId}.{tuple.Item1}", updates, TimeSpan.FromHours(3));
                        }

                        // Walks from the last update back to the first and stops at the first
                        // match. With the list in ascending order, that match is the newest update
                        // not after the as-of time.
                        for (int index = updates.Count - 1; index > -1; --index)
                        {
                            var update = updates[index];
                            // An update carrying ChangedDate is judged by that field's new value,
                            // and any other update by its RevisedDate. If Item4 is null, neither
                            // branch can match, so the result is -1. Example: changes at 10:00,
                            // 11:00 and 12:00 with as-of 11:30 skip the 12:00 update and select
                            // 11:00.
                            if (update.Fields != null && update.Fields.ContainsKey(CoreFieldReferenceNames.ChangedDate))
                            {
                                DateTime updatedTime = (DateTime)update.Fields[CoreFieldReferenceNames.ChangedDate].NewValue;
                                if (tuple.Item4.HasValue && updatedTime <= tuple.Item4.Value)
                                {
                                    foundUpdate = update;
                                    break;
                                }
                            }
                            else if (update.RevisedDate <= tuple.Item4)
                            {
                                foundUpdate = update;
                                break;
                            }
                        }

                        if (foundUpdate != null)
                        {
                            DebugLogger.LogDebug("UpdateId: " + foundUpdate.Id.ToString());
                            return new Tuple<int, int>(tuple.Item1, foundUpdate.Id);
                        }
                        else
                        {
                            DebugLogger.LogDebug("No UpdateId found for WorkItemId: " + tuple.Item1.ToString() + " ,as of: " + tuple.Item4.ToString());
                            return new Tuple<int, int>(tuple.Item1, -1);
                        }
                    });

                    fetchUpdateTasks.Add(t);
                });

                // The tasks are created unstarted. RunTaskPool starts them with at most 50 running
                // at once, and GetResult blocks until all finish, so the Result reads that follow do
                // not block.
                CommonUtility.RunTaskPool(fetchUpdateTasks, 50).GetAwaiter().GetResult();
                // All tasks have finished, so Result does not block. A faulted task throws an
                // AggregateException here, which the general catch logs and rethrows.
                fetchUpdateTasks.ForEach(task => workItemUpdateIds[task.Result.Item1] = task.Result.Item2);
            }
            catch (TeamFoundationServerUnauthorizedException ex)
            {
                DebugLogger.LogError(ex);
                // Unauthorized errors are logged and rethrown unchanged. No partial dictionary is
                // returned on any error.
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            return workItemUpdateIds;
        }

        /// <summary>
        /// Same lookup as GetWorkItemsUpdateIdsByAsOfDate, but returns update id, revision, date,
        /// author and work item id. When no update qualifies, the entry holds the sentinels -1,
        /// DateTime.MinValue and empty strings.
        /// </summary>
        public UpdateInfoCollection GetWorkItemsUpdateByAsOfDate(List<Tuple<int, DateTime, int?, DateTime?>> workItemInfo, bool useCacheUpdates)
        {
            UpdateInfoCollection workItemUpdateIds = new UpdateInfoCollection();

            try
            {
                var client = new WorkItemTrackingHttpClient(new Uri(TfsClient.ServerUri), TfsClient.GetVssCredentials());

                List<Task<UpdateInfo>> fetchUpdateTasks = new List<Task<UpdateInfo>>();

                workItemInfo.ForEach(tuple =>
                {
                    DebugLogger.LogDebug("WorkItemId: " + tuple.Item1.ToString());
                    DebugLogger.LogDebug("RevisedDate: " + tuple.Item2.ToString("MM/dd/yyyy hh:mm:ss tt"));
                    DebugLogger.LogDebug("Revision: " + (tuple.Item3.HasValue ? tuple.Item3.Value.ToString() : "null"));
                    DebugLogger.LogDebug("AsOfDateTime: " + (tuple.Item4.HasValue ? tuple.Item4.Value.ToString("MM/dd/yyyy hh:mm:ss tt") : "null"));

                    var t = new Task<UpdateInfo>(() =>
                    {
                        List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemUpdate> updates = null;
                        if (useCacheUpdates)
                        {
                            updates = RedisHelper.Get<List<Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemUpdate>>($"WIUpdt.{TfsClient.CollectionId}.{tuple.Item1}");
                        }

                        Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemUpdate foundUpdate = null;
                        if (updates == null)
                        {
                            updates = this.GetUpdateIdBatchWise(client, new Guid(Id), tuple.Item1);
                            RedisHelper.Set($"WIUpdt.{TfsClient.CollectionId}.{tuple.Item1}", updates, TimeSpan.FromHours(3));
                        }

                        for (int index = updates.Count - 1; index > -1; --index)
                        {
                            var update = updates[index];
                            if (update.Fields != null && update.Fields.ContainsKey(CoreFieldReferenceNames.ChangedDate))
                            {
                                DateTime updatedTime = (DateTime)update.Fields[CoreFieldReferenceNames.ChangedDate].NewValue;
                                if (tuple.Item4.HasValue && updatedTime <= tuple.Item4.Value)
                                {
                                    foundUpdate = update;
                                    break;
                                }
                            }
                            else if (update.RevisedDate <= tuple.Item4)
                            {
                                foundUpdate = update;
                                break;
                            }
                        }

                        if (foundUpdate != null)
                        {
                            DebugLogger.LogDebug("UpdateId: " + foundUpdate.Id.ToString());

                            // Defaults taken from the update itself, which the field values below
                            // may replace.
                            UpdateInfo result = new UpdateInfo
                            {
                                Id = foundUpdate.Id,
                                Rev = foundUpdate.Rev,
                                RevisedDate = foundUpdate.RevisedDate,
                                WorkItemId = tuple.Item1,
                                RevisedBy = foundUpdate.RevisedBy.DisplayName
                            };

                            // A RevisedDate with a year before 2000 or from 9000 onward is
                            // replaced by ChangedDate when that field exists.
                            if (foundUpdate.RevisedDate.Year < 2000 || foundUpdate.RevisedDate.Year >= 9000)
                            {
                                if (foundUpdate.Fields != null && foundUpdate.Fields.ContainsKey(CoreFieldReferenceNames.ChangedDate))
                                {
                                    result.RevisedDate = (DateTime)foundUpdate.Fields[CoreFieldReferenceNames.ChangedDate].NewValue;
                                }
                            }

                            // When present, ChangedBy and ChangedDate from the update's fields
                            // take priority. So RevisedDate ends up as ChangedDate whenever that
                            // field exists, and stays as the update's own RevisedDate, even out of
                            // range, when it does not.
                            if (foundUpdate.Fields != null)
                            {
                                if (foundUpdate.Fields.ContainsKey(CoreFieldReferenceNames.ChangedBy))
                                {
                                    // The ChangedBy new value is cast to IdentityRef, and its
                                    // display name replaces the RevisedBy identity's name.
                                    result.RevisedBy = ((Microsoft.VisualStudio.Services.WebApi.IdentityRef)foundUpdate.Fields[CoreFieldReferenceNames.ChangedBy].NewValue).DisplayName;
                                }
                                if (foundUpdate.Fields.ContainsKey(CoreFieldReferenceNames.ChangedDate))
                                {
                                    result.RevisedDate = (DateTime)foundUpdate.Fields[CoreFieldReferenceNames.ChangedDate].NewValue;
                                }
                            }

                            return result;
                        }
                        else
                        {
                            DebugLogger.LogDebug("No UpdateId found for WorkItemId: " + tuple.Item1.ToString() + " ,as of: " + tuple.Item4.ToString());
                            UpdateInfo result = new UpdateInfo
                            {
                                Id = -1,
                                WorkItemId = tuple.Item1,
                                Rev = -1,
                                RevisedBy = string.Empty,
                                RevisedDate = DateTime.MinValue,
                                FormatedRevisedDate = string.Empty
                            };
                            return result;
                        }
                    });

                    fetchUpdateTasks.Add(t);
                });

                CommonUtility.RunTaskPool(fetchUpdateTasks, 50).GetAwaiter().GetResult();
                // Add is called once per input tuple, in input order, after every task has
                // completed.
                fetchUpdateTasks.ForEach(task => workItemUpdateIds.Add(task.Result));
            }
            catch (TeamFoundationServerUnauthorizedException ex)
            {
                DebugLogger.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            return workItemUpdateIds;
        }

        /// <summary>
        /// Type names come from the object model only when the application mode equals
        /// CONST_STRING_MR4DEVOPSAPI_MODE (case-insensitive, current culture) and the OM
        /// configuration state is set. Otherwise they come from WorkItemTypesRest, which blocks on
        /// the REST task. If the chosen source is null, an empty list is returned.
        /// </summary>
        public ICollection<string> WorkItemTypes
        {
            get
            {
                IList<string> l = new List<string>();
                if ((String.Compare(CommonUtility.MR4DevOpsApplicationMode, CONST_STRING_MR4DEVOPSAPI_MODE, StringComparison.CurrentCultureIgnoreCase) == 0)
                        && CommonUtility.HasConfigurationState(ConfigurationStateFields.OM))
                {
                    if (_project.WorkItemTypes != null)
                    {
                        for (int index = 0; index < _project.WorkItemTypes.Count; index++)
                        {
                            l.Add(_project.WorkItemTypes[index].Name);
                        }
                    }
                }
                else if (WorkItemTypesRest != null)
                {
                    for (int index = 0; index < WorkItemTypesRest.Count; index++)
                    {
                        l.Add(WorkItemTypesRest[index].Name);
                    }
                }

                return l;
            }
        }

        /// <summary>
        /// Always uses the object-model work item types, whatever the application mode.
        /// </summary>
        public ICollection<string> WorkItemTypesForShowLoginDialog
        {
            get
            {
                IList<string> l = new List<string>();
                if (_project.WorkItemTypes != null)
                {
                    for (int index = 0; index < _project.WorkItemTypes.Count; index++)
                    {
                        l.Add(_project.WorkItemTypes[index].Name);
                    }
                }

                return l;
            }
        }

        /// <summary>
        /// Returns the type names of the first category whose ReferenceName equals the argument
        /// exactly (ordinal, case-sensitive). No match, no categories, or an exception gives an
        /// empty list.
        /// </summary>
        public List<string> GetCategorySpecificWorkItemTypes(string category)
        {
            List<string> workClasses = new List<string>();
            try
            {
                if ((_project.Categories != null) && (_project.Categories.Count > 0))
                {
                    foreach (Category wiCategory in _project.Categories)
                    {
                        if (wiCategory.ReferenceName == category)
                        {
                            foreach (WorkItemType workItemType in wiCategory.WorkItemTypes)
                            {
                                workClasses.Add(workItemType.Name);
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return workClasses;
        }

        public TestCaseResultProcessTemplateInfo TestCaseResultProcessTemplateInfo
        {
            get
            {
                // Cached after the first non-null result. A null result is not kept, so the next
                // read builds a new query runner and asks again.
                if (mTestCaseResultProcessTemplateInfo != null) { return mTestCaseResultProcessTemplateInfo; }

                QueryRunnerForTestManagementProject queryRunnerForTestManagementProject =
                   new QueryRunnerForTestManagementProject(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);

                mTestCaseResultProcessTemplateInfo = queryRunnerForTestManagementProject.TestCaseResultProcessTemplateInfo;

                return mTestCaseResultProcessTemplateInfo;
            }
        }

        /// <summary>
        /// Nothing is cached here: each read builds a new query runner and queries again.
        /// </summary>
        public List<TestConfigurationInfo> TestConfiguration
        {
            get
            {
                QueryRunnerForTestManagementProject queryRunnerForTestManagementProject =
                    new QueryRunnerForTestManagementProject(this._project.Store.TeamProjectCollection, this._project.Name, this, this._teamProjectCollection.Credentials);

                var testConfigurationInfos = queryRunnerForTestManagementProject.TestConfiguration;

                return testConfigurationInfos;
            }
        }
    }
}
