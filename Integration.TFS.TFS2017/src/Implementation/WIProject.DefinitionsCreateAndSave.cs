/*
 * Implements the work item side of the project against two routes to the server: the client object
 * model store reached through _project.Store, and REST clients for field updates and deletes. The
 * methods expose link types and hidden types, build type and link type definitions, create work
 * items, save or update them in batches, query them by type, and destroy or delete them. Some
 * reads depend on background tasks (mNativeProcessTemplateTask,
 * mTaskWiFieldInstancesFromRestApiPool) and wait for them before using the fields those tasks
 * feed. Batch operations match the server's errors back to input positions so each item gets one
 * OperationResult.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.OAuth;
using Microsoft.VisualStudio.Services.WebApi;
using Microsoft.VisualStudio.Services.WebApi.Patch;
using Microsoft.VisualStudio.Services.WebApi.Patch.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Integration.TFS.TFS2017.Implementation
{
    // Note that the WIProject class is now internal, but it inherits from IWiProject
    // This prevents anyone who uses the library from accidentally instantiating an object of this class
    internal partial class WIProject : IWIProject, IDisposable
    {
        /// <summary>
        /// Each read calls _tfsClient again and hands its list straight back, so nothing is cached
        /// in this property.
        /// </summary>
        public ICollection<string> HiddenWorkItemTypes
        {
            get
            {
                List<string> HiddenWitypes =this._tfsClient.GetHiddenWiTypesFromProjectCategoryInRestApi();
                return HiddenWitypes;
            }
        }

        /// <summary>
        /// Builds one entry per link type, described from its forward end, with the reverse end's
        /// name as the opposite name.
        /// </summary>
        public List<LinkTypeInfo> WorkItemLinkTypes
        {
            get
            {
                List<LinkTypeInfo> links = new List<LinkTypeInfo>();
                // With no link types on the store, an empty list is returned instead of null.
                if (_project.Store.WorkItemLinkTypes != null)
                {
                    foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkType lt in _project.Store.WorkItemLinkTypes)
                    {
                        // IsForwardLink is always true here because the name comes from
                        // ForwardEnd; Id and LinkType are left unset.
                        links.Add(new LinkTypeInfo()
                        {
                            Name = lt.ForwardEnd.Name,
                            ReferenceName = lt.ReferenceName,
                            IsForwardLink = true,
                            OppositeLinkName = lt.ReverseEnd.Name,
                        });
                    }
                }

                return links;
            }
        }

        /// <summary>
        /// Unlike WorkItemLinkTypes, this lists every link type end, so a directional type
        /// contributes both its forward and its reverse end as separate entries.
        /// </summary>
        public List<LinkTypeInfo> WorkItemLinkTypeEnds
        {
            get
            {
                List<LinkTypeInfo> result = new List<LinkTypeInfo>();
                // Both the collection and its LinkTypeEnds must be present, otherwise the result
                // is an empty list.
                if (_project.Store.WorkItemLinkTypes != null && _project.Store.WorkItemLinkTypes.LinkTypeEnds != null)
                {
                    foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkTypeEnd item in _project.Store.WorkItemLinkTypes.LinkTypeEnds)
                    {
                        Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkTypeEnd OppositeEnd = item.OppositeEnd;
                        // The opposite name stays empty when the end has no opposite or the
                        // opposite has no name, so callers never see null here.
                        string OppositeLinkName = string.Empty;
                        if (OppositeEnd != null && !string.IsNullOrEmpty(OppositeEnd.Name))
                        {
                            OppositeLinkName = OppositeEnd.Name;
                        }
                        // ReferenceName comes from the end's ImmutableName rather than the link
                        // type's ReferenceName, and LinkType holds the topology enum as text.
                        result.Add(new LinkTypeInfo()
                        {
                            Name = item.Name,
                            ReferenceName = item.ImmutableName,
                            Id = item.Id,
                            IsForwardLink = item.IsForwardLink,
                            OppositeLinkName = OppositeLinkName,
                            LinkType = item.LinkType.LinkTopology.ToString()
                        });
                    }
                }

               return result;
            }
        }

        /// <summary>
        /// Blocks until the background field-instance task finishes, then returns
        /// mWiFieldInstancesRestApi as it stands, so the dictionary is read only after that task
        /// has run.
        /// </summary>
        private IDictionary<string, List<WorkItemTypeFieldInstance>> GetWiFieldInstancesRestApi()
        {
            const string methodLogs = "WIProject.GetWiFieldInstancesRestApi main";
            DebugLogger.LogDebug($"{methodLogs}: START");
            // With no task, or one already finished, the field is returned at once without
            // waiting.
            if (mTaskWiFieldInstancesFromRestApiPool != null && !mTaskWiFieldInstancesFromRestApiPool.IsCompleted)
            {
                try
                {
                    // Wait on a faulted or cancelled task throws; the catch only logs, so the
                    // caller still gets whatever the dictionary holds.
                    mTaskWiFieldInstancesFromRestApiPool.Wait();
                }
                catch (Exception ex)
                {
                    DebugLogger.LogDebug($"error: on task waiting {methodLogs}");
                    DebugLogger.LogError(ex);
                }
            }
            DebugLogger.LogDebug($"{methodLogs}: END");
            return mWiFieldInstancesRestApi;
        }

        /// <summary>
        /// Waits for the same background task as the parameterless overload, then reads the fields
        /// of one type through GetRedisWiTypeFieldInstance.
        /// </summary>
        private List<WorkItemTypeFieldInstance> GetWiFieldInstancesRestApiFromRedis(string wiType)
        {
            const string methodLogs = "WIProject.GetWiFieldInstancesRestApi WiTypeFromRedis";
            List<WorkItemTypeFieldInstance> workItemTypeFieldInstances = null;
            if (mTaskWiFieldInstancesFromRestApiPool != null && !mTaskWiFieldInstancesFromRestApiPool.IsCompleted)
            {
                try
                {
                    mTaskWiFieldInstancesFromRestApiPool.Wait();
                }
                catch (Exception ex)
                {
                    DebugLogger.LogDebug($"error: on task waiting {methodLogs}");
                    DebugLogger.LogError(ex);
                }
            }
            // Runs whether the wait succeeded or failed, and its result, possibly null, is passed
            // straight back.
            workItemTypeFieldInstances = GetRedisWiTypeFieldInstance(wiType, true);
            return workItemTypeFieldInstances;
        }

        /// <summary>
        /// A null or empty type name returns null without waiting on the background task.
        /// </summary>
        private List<WorkItemTypeFieldInstance> GetWiFieldInstancesRestApi(string wiType)
        {
            List<WorkItemTypeFieldInstance> workItemTypeFieldInstances = null;
            if (!string.IsNullOrEmpty(wiType))
            {
                workItemTypeFieldInstances = GetWiFieldInstancesRestApiFromRedis(wiType);
            }
            int wiFieldInstancesCount = workItemTypeFieldInstances == null ?0: workItemTypeFieldInstances.Count();
            return workItemTypeFieldInstances;
        }
        /// <summary>
        /// Waits for the process template task, looks up the client type by name, gathers that
        /// type's field instances and wraps the three in a WorkItemDefinition; any failure is
        /// logged and null is returned.
        /// </summary>
        public IWorkItemDefinition GetWorkItemDefinition(string workItemType)
        {
            Helper.IsNull(workItemType);

            IWorkItemDefinition wiDefinition = null;
            const string methodLogs = "WIProject.GetWorkItemDefinition";
            DebugLogger.LogDebug($"methodLog: Start -> wiType:" + workItemType);

            var withoutData = true;
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                
                // The wait makes sure _nativeProcessTemplate is read only after its task ends; a
                // faulted task makes Wait throw, which lands in the catch and yields null.
                if (mNativeProcessTemplateTask != null)
                {
                    mNativeProcessTemplateTask.Wait();
                }
                // If the type collection throws for an unknown name, the catch below turns that
                // into a null result.
                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemType wiType = _project.WorkItemTypes[workItemType];

                // The field instances may be null, and are handed to the constructor as they are.
                var workItemTypeFieldInstances = GetWiFieldInstancesRestApi(workItemType);
                int workItemTypeFieldInstancesCount = workItemTypeFieldInstances == null ? 0: workItemTypeFieldInstances.Count();
                string wiMethodTypename = wiType == null? string.Empty: wiType.Name;
                wiDefinition = new WorkItemDefinition(wiType, _nativeProcessTemplate, workItemTypeFieldInstances);
                withoutData = wiDefinition == null;
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug($"error :{methodLogs}");
                Helper.Log(LogLevel.Error, ex);
            }
            stopwatch.Stop();
            DebugLogger.LogDebug($"{methodLogs}: End wiType:" + workItemType);

            return wiDefinition;
        }

        /// <summary>
        /// Looks the link type up in the store by the given name and wraps it; any lookup or
        /// construction failure is logged and null is returned.
        /// </summary>
        public IWorkItemLinkTypeDefinition GetWorkItemLinkTypeDefinition(string workItemLinkType)
        {
            Helper.IsNull(workItemLinkType);

            IWorkItemLinkTypeDefinition wiLTDefinition = null;

            try
            {
                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkType wiLinkType = _project.Store.WorkItemLinkTypes[workItemLinkType];
                wiLTDefinition = new WorkItemLinkTypeDefinition(wiLinkType);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            return wiLTDefinition;
        }

        /// <summary>
        /// Same as the two-argument overload with no default field values.
        /// </summary>
        public IWorkItem CreateNewWorkItem(string workItemType)
        {
            return CreateNewWorkItem(workItemType, null);
        }

        /// <summary>
        /// Returns null when the project has no type collection or creation fails; otherwise
        /// defaults are written through the IWorkItem indexer after the new item is wrapped.
        /// </summary>
        public IWorkItem CreateNewWorkItem(string workItemType, IDictionary<string, string> defaultValues)
        {
            Helper.IsNull(workItemType);

            IWorkItem workItem = null;
            try
            {
                if (_project.WorkItemTypes == null)
                {
                    DebugLogger.LogInfo("_project.WorkItemTypes null");
                }
                else
                {
                    DebugLogger.LogInfo("_project.WorkItemTypes count:" + _project.WorkItemTypes.Count.ToString());
                    Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemType wiType = _project.WorkItemTypes[workItemType];
                    Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem newWI = wiType.NewWorkItem();
                    workItem = new WorkItem(newWI, true, this, _teamProjectCollection.Credentials);
                    if (defaultValues != null)
                    {
                        // Defaults are applied in the dictionary's enumeration order, so a later
                        // key can overwrite a field a previous one set through rules.
                        foreach (KeyValuePair<string, string> defaultValue in defaultValues)
                            workItem[defaultValue.Key] = defaultValue.Value;
                    }
                }

            }
            catch (WorkItemTypeDeniedOrNotExistException ex)
            {
                Helper.Log(LogLevel.Error, ex);

                // Only a denied-or-missing error whose message starts with TF201077 reaches the
                // caller, rethrown as a plain Exception with the same message; other cases are
                // logged and null is returned.
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.StartsWith("TF201077"))
                {
                    throw new Exception(ex.Message);
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            return workItem;
        }
        /// <summary>
        /// With refreshCache set, the store's cached metadata is cleared and reloaded before the
        /// type lookup, so the lookup sees the server's current type definitions.
        /// </summary>
        public IWorkItem CreateNewWorkItem(string workItemType, bool refreshCache)
        {
            Helper.IsNull(workItemType);

            IWorkItem workItem = null;
            try
            {
                if (refreshCache)
                {
                    _project.Store.ResetCachedData();
                    _project.Store.RefreshCache(true);
                }
                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemType wiType = _project.WorkItemTypes[workItemType];

                Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem newWI = wiType.NewWorkItem();
                // Every failure here, including a denied or missing type, is only logged, so the
                // caller sees null and no exception.
                workItem = new WorkItem(newWI,this, _teamProjectCollection.Credentials);
            }
            catch (WorkItemTypeDeniedOrNotExistException ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }
            return workItem;
        }
        /// <summary>
        /// Saves all items in one store call, refreshes each from the server, then builds one
        /// result per input position by matching the returned errors to the saved items.
        /// </summary>
        public OperationResult[] BatchSave(IList<IWorkItem> items, bool shouldGetUpdateId = true)
        {
            DebugLogger.LogStart("WIProject", "BatchSave");

            Helper.IsNull(items);

            // Both arrays are indexed like items, so results[i] always describes items[i].
            Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem[] workItemArray = new Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem[items.Count];
            OperationResult[] results = new OperationResult[items.Count];
            BatchSaveError[] saveErrors = null;
            List<BatchSaveError> orphanErrors = new List<BatchSaveError>();
            try
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // Each entry must be this library's WorkItem; any other type yields null here,
                    // the save fails and the caller gets a BatchSaveException.
                    workItemArray[i] = (items[i] as WorkItem).LocalWorkItem;
                }
                // A null return means no errors were reported, and every item is then marked as a
                // success below.
                saveErrors = _project.Store.BatchSave(workItemArray);
                // BatchSave will set any new ID's applied by the server, so wipe our local changes and load server data
                for (int i = 0; i < items.Count; i++)
                {
                    (items[i] as WorkItem).RefreshOfflineValues(true, shouldGetUpdateId);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // A failure anywhere in the save or refresh loop discards all results and is
                // rethrown with the original as inner exception.
                throw new BatchSaveException(ex.Message, ex);
            }

            // If one of the WI has new ID (0) and is not part of the error list unfortunately it cannot be identified which one is problematic one
            // So put them on list and assign to no ID (0) one by one in that order
            if (saveErrors != null)
            {
                // Errors whose work item still has Id 0 belong to new items the server never
                // assigned an Id, so they can only be matched by order.
                for (int i = 0; i < saveErrors.Length; i++)
                {
                    if (saveErrors[i].WorkItem.Id == 0)
                    {
                        orphanErrors.Add(saveErrors[i]);
                    }
                }
            }

            // Builds results in input order; saveErrors may be null, in which case every item
            // succeeds.
            for (int i = 0; i < workItemArray.Length; i++)
            {
                if (saveErrors != null)
                {
                    bool hasError = false;
                    BatchSaveError saveError = null;
                    // Example: new items B and C both fail and keep Id 0, giving orphanErrors [eB,
                    // eC]; B at the lower index takes eB and C then takes eC, because each use
                    // removes the head of the list.
                    if (workItemArray[i].Id == 0)
                    {
                        if (orphanErrors.Count > 0)
                        {
                            saveError = orphanErrors[0];
                            orphanErrors.RemoveAt(0);
                        }
                    }
                    else
                    {
                        // Items with a server Id take the first error with the same Id; an item
                        // with no matching error ends as a success.
                        for (int j = 0; j < saveErrors.Length; j++)
                        {
                            if (workItemArray[i].Id == saveErrors[j].WorkItem.Id)
                            {
                                saveError = saveErrors[j];
                                break;
                            }
                        }
                        
                    }
                    if (saveError != null)
                    {
                        // The failed result carries the server's exception and copies its message
                        // into Message for callers that only read text.
                        results[i] = new OperationResult(OperationStatusTypes.Failed, items[i], saveError.Exception)
                        {
                            Message = saveError.Exception.Message
                        };
                        hasError = true;
                        string error = string.Format("WorkItem Id = {0} : Error Message = {1}",workItemArray[i].Id, saveError.Exception.Message);
                        Helper.Log(LogLevel.Error, error);

                        // Each entry of the exception's Data dictionary is logged as its own key
                        // and value line to add server detail to the error log.
                        IEnumerator enumerator = saveError.Exception.Data.Keys.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            object key = enumerator.Current;
                            object value = saveError.Exception.Data[key];
                            string message = String.Format("key: {0}, Value: {1}", key.ToString(), value.ToString());
                            Helper.Log(LogLevel.Error, message);
                        }
                    }
                    // Reached with hasError false when no error matched, including an Id 0 item
                    // after the orphan errors are used up.
                    if (!hasError)
                    {
                        results[i] = new OperationResult(OperationStatusTypes.Success, items[i]);
                    }
                }
                else
                {
                    results[i] = new OperationResult(OperationStatusTypes.Success, items[i]);
                }
            }
            DebugLogger.LogEnd("WIProject", "BatchSave");
            return results;
        }

        /// <summary>
        /// Sends one JSON patch per item over the REST batch API, splitting the requests into
        /// chunks of CONST_WORK_ITEM_UPDATE_ID_FETCH_LEVEL. A response code of 200 (OK) is counted
        /// as success.
        /// </summary>
        public List<OperationResult> UpdateFieldsRestAPI(IList<IWorkItem> items,string oAuthAccessToken,string serverUri, List<string> fieldsToUpdate)
        {
            DebugLogger.LogStart("WIProject", "UpdateFieldsRestAPI");
            // Chunk size for the batch calls; each chunk becomes one ExecuteBatchRequest call.
            int operationalLevel = CONST_WORK_ITEM_UPDATE_ID_FETCH_LEVEL;
            List<OperationResult> operationResults = new List<OperationResult>();
            List<WitBatchRequest> workItemBatchRequest = new List<WitBatchRequest>();
            // Without a token (a password session) the update goes with the connection's own credentials.
            VssCredentials credential = string.IsNullOrEmpty(oAuthAccessToken) ? TfsClient.GetVssCredentials() : new VssCredentials(new VssOAuthAccessTokenCredential(oAuthAccessToken));
            // Create the client
            WorkItemTrackingHttpClient witClient = new WorkItemTrackingHttpClient(
                    new Uri(serverUri), credential);
            // Builds one batch request per item, addressed by the item's Id, holding only the
            // fields that have a non-empty value.
            for (int wiItemCounter = 0; wiItemCounter < items.Count; wiItemCounter++)
            {
                IWorkItem fwi = items[wiItemCounter];

                JsonPatchDocument updateDocument = new JsonPatchDocument();
                foreach (string field in fieldsToUpdate)
                {
                    // A field missing from the item, a null value, and an empty string all convert
                    // to String.Empty and are therefore left out of the patch.
                    string fieldValue = fwi.Fields.Contains(field) ? Convert.ToString(fwi.Fields[field].Value) : String.Empty;
                    if (fieldValue != String.Empty)
                    {
                        // A JSON Patch add on an existing object member replaces it, so this sets
                        // the field whether or not it already has a value.
                        updateDocument.Add(new JsonPatchOperation()
                        {
                            Operation = Operation.Add,
                            Path = "/fields/" + field,
                            Value = fieldValue
                        });

                    }
                    else
                    {
                        // An item where every field is skipped still gets a request with an empty
                        // patch document.
                        DebugLogger.LogDebug(string.Format("Field {0} is not available in work item {1}", field, fwi.Id));
                    }
                }
                workItemBatchRequest.Add(witClient.CreateWorkItemBatchRequest(items[wiItemCounter].Id, updateDocument, false, false));
            }
            List<Task<List<WitBatchResponse>>> witBatchRequest = new List<Task<List<WitBatchResponse>>>();
            List<List<WitBatchRequest>> executeWitBatchRequestBufferList = new List<List<WitBatchRequest>>();
            try
            {
                int pageSize = 0;
                //Create buffer list of work item update 
                while (pageSize < workItemBatchRequest.Count)
                {
                    // Example with a level of 100 and 250 requests: the ranges are 0 to 99, 100 to
                    // 199, and 200 to 249, since the last count is Math.Min(100, 50).
                    executeWitBatchRequestBufferList.Add(workItemBatchRequest.GetRange(pageSize, Math.Min(operationalLevel, workItemBatchRequest.Count - pageSize)));
                    pageSize += operationalLevel;
                }
                for (int executeWithBatchCounter = 0; executeWithBatchCounter < executeWitBatchRequestBufferList.Count; executeWithBatchCounter++)
                {
                    List<WitBatchRequest> currFwiChunk = executeWitBatchRequestBufferList[executeWithBatchCounter];
                    if (currFwiChunk.Count > 0)
                    {
                        // All chunks are started before any is awaited, so the batch calls run
                        // concurrently.
                        Task<List<WitBatchResponse>> task2Execute = witClient.ExecuteBatchRequest(currFwiChunk);
                        witBatchRequest.Add(task2Execute);
                        //removing current batch chunk
                        workItemBatchRequest.RemoveAll(r => currFwiChunk.Any(c => c.Uri == r.Uri));
                    }
                }
                List<WitBatchResponse> batchOpsResponse = new List<WitBatchResponse>();
                foreach (Task<List<WitBatchResponse>> witbTask in witBatchRequest)
                {
                    // Results are gathered in chunk order, which keeps responses aligned with
                    // items by position; a failed task throws here and goes to the outer catch.
                    batchOpsResponse.AddRange(witbTask.Result);
                }

                for (int opActionCounter = 0; opActionCounter < batchOpsResponse.Count; opActionCounter++)
                {
                    OperationResult or = null;
                    // Responses are mapped to items purely by position, which relies on one
                    // response per request in the order sent.
                    IWorkItem fwi = items[opActionCounter];
                    try
                    {
                        WitBatchResponse batchOpResponse = batchOpsResponse[opActionCounter];
                        // A response whose code is not OK is reported as Failed, with no exception
                        // attached.
                        if (batchOpResponse.Code == (int)System.Net.HttpStatusCode.OK)
                        {
                            or = new OperationResult(OperationStatusTypes.Success, fwi);
                        }
                        else
                        {
                            // A failed response only records its status; the response body is not
                            // read for details.
                            or = new OperationResult(OperationStatusTypes.Failed, fwi);
                        }
                    }
                    catch (Exception ex)
                    {
                        or = new OperationResult(OperationStatusTypes.Failed, fwi, ex);
                    }
                    operationResults.Add(or);
                }
            }
            catch (Exception ex)
            {
                // The outer failure produces one Failed result with no item, so the list then has
                // fewer entries than there were items.
                OperationResult or = new OperationResult(OperationStatusTypes.Failed, null, ex);
                DebugLogger.LogError(ex);
                operationResults.Add(or);
            }
            DebugLogger.LogEnd("WIProject", "UpdateFieldsRestAPI");
            return operationResults;
        }
        /// <summary>
        /// Runs a WIQL query for every item of one type in this project, leaves out entries flagged
        /// as empty, fetches an update id for each remaining item, and wraps them.
        /// </summary>
        public IList<IWorkItem> GetItems(string wiType)
        {
            Helper.Log(LogLevel.Debug, "Start - WIProject.GetItems():wiType(" + wiType + ")");

            Helper.IsNull(wiType);
            WorkItemCollection workItems = null;
            Helper.Log(LogLevel.Debug, "Project ID: " + _project.Guid.ToString());

            try
            {
                // The hashtable binds the @project and @wiType macros in the query text, so the
                // values are not spliced into the string.
                Hashtable queryContext = new Hashtable();
                queryContext.Add("project", _project.Name);
                queryContext.Add("wiType", wiType);
                String sWiql = "SELECT [System.Id], [System.WorkItemType], [System.State], [System.AssignedTo], [System.Title] FROM WorkItems "
                                          + "WHERE [System.TeamProject] = @project and [System.WorkItemType] = @wiType ORDER BY [System.WorkItemType], [System.Id]";
                workItems = _project.Store.Query(sWiql, queryContext);
            }
            catch (Microsoft.TeamFoundation.TeamFoundationServerUnauthorizedException authException)
            {
                DebugLogger.LogError(authException);
                // Authorization failures are rethrown unchanged so callers can tell them apart;
                // any other query error is wrapped in InvalidArgumentException.
                throw;
            }
            catch (Exception e)
            {
                throw new InvalidArgumentException(e.Message, e);
            }
            IList<IWorkItem> items = new List<IWorkItem>();
            if (workItems != null && workItems.Count > 0)
            {
                List<Tuple<int, DateTime, int?,DateTime?>> dataInputs = new List<Tuple<int, DateTime, int?,DateTime?>>();
                foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem wi in workItems)
                {
                    // Flagged items are only logged and are not passed to the update id lookup, so
                    // they drop out of the result below.
                    bool emptyFlag = CheckForEmptyWiObject(wi);
                    if (emptyFlag)
                    {
                        DebugLogger.LogDebug("This work item " + wi.Id.ToString() + " has been moved or deleted.");
                    }
                    else
                    {
                        // Each tuple holds the Id and ChangedDate; the last two slots are left
                        // null for this call.
                        dataInputs.Add(new Tuple<int, DateTime, int?,DateTime?>(wi.Id, wi.ChangedDate,null,null));
                    }
                }
                
                Dictionary<int, int> updateIdHashtable = GetWorkItemsUpdateIds(dataInputs, true);

                for (int i = 0; i < workItems.Count; i++)
                {
                    // Items whose Id is missing from the lookup, including those skipped above,
                    // are left out of the result.
                    int updateId;
                    if (!updateIdHashtable.TryGetValue(workItems[i].Id, out updateId))
                    {
                        continue;
                    }
                    // The update id found for the item is passed into the wrapper together with
                    // the query's work item.
                    items.Add(new WorkItem(workItems[i], this, _teamProjectCollection.Credentials, updateId));
                }
                
            }

            Helper.Log(LogLevel.Debug, "End - WIProject.GetItems()");
            return items;
        }

        /// <summary>Permanently deletes the work items in this collection in a single transaction.
        /// This operation cannot be undone.</summary>
        /// <returns>One result per work item; failed results carry the error of the work items that were not destroyed.</returns>
        /// <param name="items">Collection of work item definitions</param>
        public OperationResult[] DestroyWorkItems(IList<IWorkItem> items)
        {
            // Results follow the input order; a destroy error is attached to the item whose Id
            // matches it, and items without an error are reported as successes.
            Helper.IsNull(items);
            Hashtable iwiTable = new Hashtable();
            IList<int> ids = new List<int>(items.Count);
            OperationResult[] operationResults = new OperationResult[items.Count];
            IEnumerable<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemOperationError> wiErrors = null;
            try
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // Each entry must be this library's WorkItem; a duplicate Id makes
                    // Hashtable.Add throw, which is wrapped as InvalidArgumentException before
                    // anything is destroyed.
                    WorkItem wi = items[i] as WorkItem;
                    ids.Add(wi.Id);
                    iwiTable.Add(wi.Id, wi);
                }
                // All Ids go to the store in one call, which returns an error for each work item
                // it could not destroy.
                wiErrors = _project.Store.DestroyWorkItems(ids);
            }
            catch (Exception e)
            {
                throw new InvalidArgumentException(e.Message, e);
            }

            for (int i = 0; i < ids.Count; i++)
            {
                if (wiErrors != null)
                {
                    bool hasError = false;
                    // Every Id rescans the full error sequence, and the first error with a
                    // matching Id decides that item's failure.
                    IEnumerator enumerator = wiErrors.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemOperationError wiError = enumerator.Current as Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemOperationError;
                        if (ids[i] == wiError.Id)
                        {
                            // The item comes from the Id table, so the result refers to the
                            // caller's own wrapper object.
                            operationResults[i] = new OperationResult(OperationStatusTypes.Failed, iwiTable[wiError.Id], wiError.Exception);
                            operationResults[i].Message = wiError.Exception.Message;
                            hasError = true;
                            break;
                        }
                    }
                    if (!hasError)
                    {
                        operationResults[i] = new OperationResult(OperationStatusTypes.Success, iwiTable[ids[i]]);
                    }
                }
                else
                {
                    // With no error sequence returned at all, every item is reported as destroyed.
                    operationResults[i] = new OperationResult(OperationStatusTypes.Success, iwiTable[ids[i]]);
                }

            }
            return operationResults;
        }
        /// <summary>
        /// Deletes one item by Id through the REST client and reports only a status; the result
        /// carries no item and, on failure, no exception.
        /// </summary>
        public OperationResult DeleteWorkItem(int wiId)
        {
            DebugLogger.LogStart("WIProject", "DeleteWorkItem");
            OperationResult operationResult;
            try
            {
                DebugLogger.LogInfo("work item Id : " + wiId);
                // The async delete is waited on, so a server-side failure reaches the catch block.
                var wiDelete = WorkItemTrackingWebApiClient.DeleteWorkItemAsync( wiId);
                wiDelete.Wait();
                             operationResult = new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception e)
            {
                DebugLogger.LogDebug(e);
                DebugLogger.LogDebug("work item Id : " + wiId);
                // The exception is written to the debug log only, so callers see a bare Failed
                // status.
                operationResult = new OperationResult(OperationStatusTypes.Failed);
            }
            
            DebugLogger.LogEnd("WIProject", "DeleteWorkItem");
            return operationResult;
        }
        /// <summary>
        /// Fetches the items with skipWiOfflineVersion and anyProject both false.
        /// </summary>
        public IList<IWorkItem> GetItems(int[] ids)
        {
            return GetItems(ids, false, false);
        }

        /// <summary>
        /// Forwards to the three-argument GetItems with skipWiOfflineVersion set to false and
        /// anyProject as given.
        /// </summary>
        public IList<IWorkItem> GetItems(int[] ids, bool anyProject, DateTime? asofDateTime)
        {
            return GetItems(ids, false, anyProject);
        }

        /// <summary>
        /// Passes both flags unchanged to the three-argument GetItems.
        /// </summary>
        public IList<IWorkItem> GetItemsInBatch(int[] ids, bool skipWiOfflineVersion, bool anyProject)
        {
            return GetItems(ids, skipWiOfflineVersion, anyProject);
        }
    }
}
