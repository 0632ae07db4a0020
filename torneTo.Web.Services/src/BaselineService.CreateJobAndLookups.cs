/*
 * Runs baseline-creation jobs and serves baseline lookups for a caller identified by an access
 * token. CreateBaselineJob takes the work items a user staged earlier, either in a process-wide
 * dictionary or, when the load balancer is enabled, in Redis. It picks the requested items,
 * creates the baseline through BaselineRepository under a type-wide lock, and writes the outcome
 * as JSON under a job key through SetJobResultInRedis so it can be read back by job id. Successful
 * creations and GetBaseline lookups both feed a per-token cache that maps a project URI to its
 * baselines, which lets later lookups of the same label skip the repository. GetAllBaselines and
 * GetWorkItemsByIds go straight to the repository and return null when the persistence server is
 * missing or a call throws.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Web;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Security.Cryptography;
using System.Linq;
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Persistence;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Class containing services related to Baseline.
    /// </summary>
    public partial class BaselineService : IBaselineService
    {
        #region Public Methods

        /// <summary>
        /// Reports its outcome only through the job record keyed by jobGuid, not through a return
        /// value: a serialized Baseline on success, serialized ExceptionDetails otherwise. The
        /// tzoffset value is passed unchanged to the repository's CreateBaseLine. Each early return
        /// after the initial guard writes its own job record, so the store at the end of the method
        /// is reached only on success and when no persistence server is available.
        /// </summary>
        public void CreateBaselineJob(string accessTokenKey, string jobGuid, Baseline newBaseline, double tzoffset)
        {
            DebugLogger.LogStart("BaselineService", "CreateBaseline");
            // The request needs either explicit ids in SelectedWisIds or a query-string selection;
            // when neither is present, or the baseline is null, the method returns before the
            // timer starts and this call writes nothing under jobGuid.
            if (newBaseline == null || (newBaseline.SelectedWisIds == null && !newBaseline.GetByQueryString))
            {
                DebugLogger.LogDebug("BaselineService.CreateBaseline::End");
                return;
            }
            // Start ticks for the elapsed-time line logged in the finally block.
            var startTime = DateTime.Now.Ticks;
            Baseline result = null;
            try
            {
                // When no persistence server or baseline persistence is available, only an info
                // line is logged; control skips the whole else block and falls through to the
                // final store, which serializes the still-null result.
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, accessTokenKey);
                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // The hyperlink arrives URL-encoded; the flag records whether one was sent at
                    // all, while the decoded text is what CreateBaseLine receives as the direct
                    // links.
                    bool isDirectLinkProvided = !string.IsNullOrEmpty(newBaseline.Hyperlink);
                    string directLinks = HttpUtility.UrlDecode(newBaseline.Hyperlink);

                    // workItemsCache is the staged selection for this token and allWorkitemsCache
                    // its id-to-item dictionary; whichever source below fills them, the rest of
                    // the method reads only allWorkitemsCache.
                    WorkItemInfosCache workItemsCache = null;
                    Dictionary<int, WorkItemInfo> allWorkitemsCache = null;
                    
                    var baselineRepository = new BaselineRepository(persistenceServer);
                     
                    // With GetLatestWorkItems set, the staged cache is ignored and a fresh
                    // id-keyed cache is built from the repository, choosing the source in this
                    // order: explicit WorkItemInfos with revisions, then the query string, then
                    // SelectedWisIds.
                    if (newBaseline.GetLatestWorkItems)
                    {
                        WorkItemInfoCollection workItems = null;
                        // The two lists are filled in step, so index i of the id list pairs with
                        // index i of the revision list; for WorkItemInfos (42, rev 3) and (57, rev
                        // 9) the repository gets [42, 57] and [3, 9].
                        if(newBaseline.WorkItemInfos != null && newBaseline.WorkItemInfos.Count > 0)
                        {
                            List<int> workItemIds = new List<int>();
                            List<int> workItemRevisionNumbers = new List<int>();
                            foreach (var info in newBaseline.WorkItemInfos)
                            {
                                workItemIds.Add(info.WorkItemId);
                                workItemRevisionNumbers.Add(info.RevisionNumber);
                            }
                            // This Select quries is working from .Net so call the alternate method to get workitems with revision number.
                            workItems = baselineRepository.GetWorkItems(workItemIds, workItemRevisionNumbers);
                        }
                        else if (newBaseline.GetByQueryString)
                        {
                            workItems = baselineRepository.GetWorkItems(newBaseline.QueryString);
                        }
                        else
                        {
                            // Both flags are false here, whereas GetWorkItemsByIds passes its
                            // caller's values to its three-argument GetWorkItems call.
                            workItems = baselineRepository.GetWorkItems(newBaseline.SelectedWisIds, false, false);
                        }
                       
                        // Dictionary.Add throws ArgumentException if the repository returns the
                        // same work item id twice; that exception lands in the general catch below
                        // and the job is recorded as the generic creation failure.
                        workItemsCache = new WorkItemInfosCache();
                        workItemsCache.WorkItemInfos = new Dictionary<int, WorkItemInfo>();
                        foreach (var workItem in workItems)
                        {
                            workItemsCache.WorkItemInfos.Add(workItem.WorkItemId, workItem);
                        }
                    }
                    else if (Global.EnableLoadBalancer)
                    {
                        // In load-balanced mode the staged items live in Redis under "<token> :
                        // WorkItemsPerUser" as a JSON dictionary keyed by the token itself, and
                        // reading the key also pushes its expiry out to 24 hours. If the key is
                        // absent, workItemsCache stays null and the not-found branch below records
                        // the failure.
                        if (RedisHelper.KeyExist(accessTokenKey + " : WorkItemsPerUser"))
                        {
                            var workitemsResult = RedisHelper.LoadFromCache(accessTokenKey + " : WorkItemsPerUser");
                            var allWorkItemsCache = JsonConvert.DeserializeObject<Dictionary<string, WorkItemInfosCache>>(workitemsResult);
                            RedisHelper.SetKeyExpire(accessTokenKey + " : WorkItemsPerUser", TimeSpan.FromHours(24));
                            // Indexing throws KeyNotFoundException if the stored dictionary has no
                            // entry for this token; the general catch then records the generic
                            // failure.
                            workItemsCache = allWorkItemsCache[accessTokenKey];
                        }
                    }
                    else if (Global.WorkItemsPerUser.ContainsKey(accessTokenKey))
                    {
                        workItemsCache = Global.WorkItemsPerUser[accessTokenKey];
                    }

                    // A missing staging entry is reported here through SetJobResultInRedis. An
                    // entry with a null or empty dictionary is reported below with the same
                    // message, and only the log text tells the two cases apart.
                    if (workItemsCache != null)
                    {
                        // In the in-memory case this stamps the object held in
                        // Global.WorkItemsPerUser itself.
                        workItemsCache.LastAccessedTicks = DateTime.Now.Ticks;
                        allWorkitemsCache = workItemsCache.WorkItemInfos;
                    }
                    else
                    {
                        var message = "Failed to Create New Baseline because work items not found in cache.";
                        var exception = new CustomWebServiceException(WAStatusCode.ILLEGAL_STATE_ERROR, message);

                        var detailsJson = JsonConvert.SerializeObject(exception.ExceptionDetail);
                        SetJobResultInRedis(jobGuid, JobStatusTypes.Success, detailsJson);

                        DebugLogger.LogError(message);
                        return;
                    }

                    // The record written here has the same shape, key prefix and six-hour expiry
                    // as one written by SetJobResultInRedis, and the log suffix says whether the
                    // dictionary was null or empty.
                    if (allWorkitemsCache == null || allWorkitemsCache.Count == 0)
                    {
                        var message = "Failed to Create New Baseline because work items not found in cache.";
                        var exception = new CustomWebServiceException(WAStatusCode.ILLEGAL_STATE_ERROR, message);

                        var detailsJson = JsonConvert.SerializeObject(exception.ExceptionDetail);
                        JobResultData jobData = new JobResultData()
                                    {
                                        Status = JobStatusTypes.Success,
                                        Result = detailsJson
                                    };

                        RedisHelper.SaveInCache("jobresultprefix" + jobGuid, JsonConvert.SerializeObject(jobData), TimeSpan.FromHours(6));
                        DebugLogger.LogError(message + (allWorkitemsCache == null ? "(Cached Workitems comming null)" : "(There is no workItem in cache)"));
                        return;
                    }

                    IList<IDictionary<string, object>> workItemInfoList = new List<IDictionary<string, object>>();

                    // Collects new WorkItemInfo objects with eight copied fields (id, revision,
                    // title, type, revised date, state, area path, iteration); any other field of
                    // a cached item is not carried into the baseline input.
                    var selectedWorkItemsCache = new WorkItemInfoCollection(); 

                    // On the latest-items path every item just fetched is taken, so the selection
                    // equals the fetch; otherwise only ids named in SelectedWisIds are kept, in
                    // the order given there.
                    if (newBaseline.GetLatestWorkItems)
                    {
                        foreach (var workItem in allWorkitemsCache)
                        {
                            Console.WriteLine("{0}, {1}", workItem.Key, workItem.Value);
                            var workitem = workItem.Value;
                            selectedWorkItemsCache.Add(new WorkItemInfo()
                            {
                                WorkItemId = workitem.WorkItemId,
                                RevisionNumber = workitem.RevisionNumber,
                                WorkItemTitle = workitem.WorkItemTitle,
                                WorkItemType = workitem.WorkItemType,
                                RevisedDate = workitem.RevisedDate,
                                State = workitem.State,
                                AreaPath = workitem.AreaPath,
                                Iteration = workitem.Iteration
                            });
                        }
                    }
                    else
                    {
                        // Ids of zero or below are skipped silently, and positive ids missing from
                        // the staged cache are logged and skipped, so for SelectedWisIds [5, 0, 8]
                        // with only 5 staged, the selection holds just item 5. A repeated id is
                        // copied once per occurrence.
                        foreach (var workItemId in newBaseline.SelectedWisIds)
                        {
                            if (workItemId > 0)
                            {
                                if (allWorkitemsCache.ContainsKey(workItemId))
                                {
                                    var workitem = allWorkitemsCache[workItemId];
                                    selectedWorkItemsCache.Add(new WorkItemInfo()
                                    {
                                        WorkItemId = workitem.WorkItemId,
                                        RevisionNumber = workitem.RevisionNumber,
                                        WorkItemTitle = workitem.WorkItemTitle,
                                        WorkItemType = workitem.WorkItemType,
                                        RevisedDate = workitem.RevisedDate,
                                        State = workitem.State,
                                        AreaPath = workitem.AreaPath,
                                        Iteration = workitem.Iteration
                                    });
                                }
                                else
                                {
                                    DebugLogger.LogInfo("Selected WorkItem of Id: " + workItemId + " is not found in cache.");
                                }
                            }
                        }
                    }

                    // An empty selection, for example when every requested id was missing from the
                    // staging cache, ends the job here with an illegal-state detail instead of
                    // creating an empty baseline.
                    if (selectedWorkItemsCache.Count == 0)
                    {
                        var message = "Failed to Create New Baseline because selected work items are not found in the cache.";
                        DebugLogger.LogError(message);
                        var exception = new CustomWebServiceException(WAStatusCode.ILLEGAL_STATE_ERROR, message);
                        var detailsJson = JsonConvert.SerializeObject(exception.ExceptionDetail);
                        SetJobResultInRedis(jobGuid, JobStatusTypes.Success, detailsJson);
                        return;
                    }

                    // status starts as Success, but both branches inside the lock overwrite it
                    // with the repository's result.
                    var status = new OperationResult(OperationStatusTypes.Success);
                    var ids = new List<int>();
                    // Locking on the type object serializes the repository creation calls of every
                    // BaselineService instance in this process, so only one baseline is created at
                    // a time; the cache updates that follow the lock run outside it.
                    lock (typeof(BaselineService))
                    {
                        DebugLogger.LogInfo("Baseline: " + newBaseline.BaselineLabel + " - Entered in the lock.");
                        // shouldGenerateLinks is passed to CreateBaseLine. It stays true for a
                        // baseline without a source and is turned off below only when links are
                        // stored in Mongo, the stored source was found, and either that source
                        // already has direct links or a latest-revision copy is requested.
                        bool shouldGenerateLinks = true;
                        // Without a source, both baseline arguments are null; with one, a
                        // descriptor built from the request and the stored source are passed
                        // instead, and all other arguments are identical between the two calls.
                        if (newBaseline.SourceBaseline == null)
                        {
                            status = baselineRepository.CreateBaseLine(                                    
                                    newBaseline.BaselineLabel,                                    
                                    newBaseline.RelServerPath,
                                    newBaseline.ServerUrl,
                                    newBaseline.CollectionName,                                    
                                    newBaseline.ProjectUri,
                                    newBaseline.RootFolder,
                                    newBaseline.TeamName,
                                    newBaseline.TeamGuid,
                                    newBaseline.ProjectName,
                                    selectedWorkItemsCache,
                                    null,
                                    newBaseline.Properties,
                                    tzoffset,
                                    newBaseline.BindWithReview,
                                    newBaseline.ReviewId,
                                    newBaseline.ReviewItemUrl,
                                    newBaseline.ReviewTitle,
                                    null,
                                    null,
                                    isDirectLinkProvided,
                                    directLinks,
                                    false, 
                                    shouldGenerateLinks,
                                    true, // Mongodb project based collection name to store everything in same collection.
                                    newBaseline.IsDrectLinksStoreInMongo
                                ).Result;
                        }
                        else
                        {
                            Baseline sourceBaseline = null;
                            bool isSourceBaselineContainsDrectLinksInformation = false;
                            if (newBaseline.SourceBaseline != null && !string.IsNullOrEmpty(newBaseline.SourceBaseline.RelServerPath))
                            {
                                // The stored source is looked up by its RelServerPath, with NaN as
                                // the time-zone offset. If the request carries no path,
                                // sourceBaseline stays null and none of the link checks below
                                // apply, but the descriptor is still built from the request.
                                sourceBaseline = baselineRepository.GetBaseline(newBaseline.SourceBaseline.RelServerPath, double.NaN);
                            }
                            // When links are stored in Mongo and the source exists, a source with
                            // direct links turns off generation and, if its meta infos hold link
                            // data, hands the selected items to GetDirectLinksFromSourceBaseline.
                            // A source without direct links turns off generation only for
                            // CreateBaselineWithLatestRevision, and every other case keeps it on.
                            if (newBaseline.IsDrectLinksStoreInMongo && sourceBaseline != null)
                            {
                                if (sourceBaseline.IsDirectLinksExists)
                                {
                                    shouldGenerateLinks = false;
                                    // This flag also becomes the IsDirectLinkExists value of the
                                    // descriptor below, so it stays false unless this check
                                    // succeeds.
                                    isSourceBaselineContainsDrectLinksInformation = IsDirectLinksExistsInBaselineMetaInfos(sourceBaseline);
                                    if (isSourceBaselineContainsDrectLinksInformation)
                                    {
                                        GetDirectLinksFromSourceBaseline(sourceBaseline, selectedWorkItemsCache);
                                    }
                                }
                                if (!sourceBaseline.IsDirectLinksExists && newBaseline.BaselineCreationRevisionState == BaselineCreationRevisionState.CreateBaselineWithLatestRevision)
                                {
                                    shouldGenerateLinks = false;
                                }
                            }

                            // The descriptor is built from the request's SourceBaseline fields,
                            // not from the stored sourceBaseline, and passes null, false or -1 for
                            // the remaining values apart from the two flagged ones.
                            Baseline mostRecentBaseline = new Baseline(newBaseline.SourceBaseline.BaselineLabel,
                                newBaseline.SourceBaseline.RelServerPath,
                                newBaseline.SourceBaseline.ServerUrl,
                                newBaseline.SourceBaseline.CollectionName,
                                newBaseline.SourceBaseline.ProjectUri,
                                newBaseline.SourceBaseline.RootFolder,
                                newBaseline.SourceBaseline.TeamName,
                                newBaseline.SourceBaseline.TeamGuid,
                                newBaseline.SourceBaseline.ProjectName,
                                null,
                                null,
                                null,
                                false,
                                -1,
                                null,
                                null,
                                null,
                                false,
                                isSourceBaselineContainsDrectLinksInformation, // IsDirectLinkExists
                                true // Needed to Get workitems from the cache
                            );

                            // Same call as the no-source branch, with the descriptor and the
                            // stored source (which may be null) as the two extra baseline
                            // arguments and shouldGenerateLinks as decided above.
                            status = baselineRepository.CreateBaseLine(                                    
                                                          newBaseline.BaselineLabel,                                                                                    
                                                          newBaseline.RelServerPath,
                                                          newBaseline.ServerUrl,
                                                          newBaseline.CollectionName,                                                          
                                                          newBaseline.ProjectUri,
                                                          newBaseline.RootFolder,
                                                          newBaseline.TeamName,
                                                          newBaseline.TeamGuid,
                                                          newBaseline.ProjectName,
                                                          selectedWorkItemsCache,
                                                          null,
                                                          newBaseline.Properties,
                                                          tzoffset,
                                                          newBaseline.BindWithReview,
                                                          newBaseline.ReviewId,
                                                          newBaseline.ReviewItemUrl,
                                                          newBaseline.ReviewTitle,
                                                          mostRecentBaseline,
                                                          sourceBaseline,
                                                          isDirectLinkProvided,
                                                          directLinks,
                                                          false,                                                           
                                                          shouldGenerateLinks,
                                                          true, // Mongodb project based collection name to store everything in same collection.
                                                          newBaseline.IsDrectLinksStoreInMongo
                                                      ).Result;
                        }
                        
                    }

                    DebugLogger.LogInfo("Baseline: " + newBaseline.BaselineLabel + " - leaved from the lock.");
                    // On success the staged work items for this token are removed, so a second
                    // creation from the same selection fails with the not-found detail unless
                    // GetLatestWorkItems is set or items are staged again.
                    if (status.OperationStatus == OperationStatusTypes.Success)
                    {
                        DebugLogger.LogInfo("Baseline: " + newBaseline.BaselineLabel + " - Successfully created.");
                        if (Global.EnableLoadBalancer)
                        {
                            RedisHelper.RemoveFromCache(accessTokenKey + " : WorkItemsPerUser");
                        }
                        else
                        {
                            Global.WorkItemsPerUser.Remove(accessTokenKey);
                        }
                        // The created baseline is read from status.Tag; if Tag is not a Baseline,
                        // the as cast yields null, and that null is what gets cached and
                        // serialized.
                        result = status.Tag as Baseline;
                        Dictionary<string, BaselinesCache> allCache = null;
                        BaselinesCache cache = null;
                        // The baselines cache is keyed by token and then by the SetProjectUri
                        // server setting. In load-balanced mode it is read from "<token> :
                        // Baseline", its expiry is extended to 24 hours, and it is rewritten after
                        // each change, while the in-memory Global.AllBaselines objects are changed
                        // in place.
                        if (Global.EnableLoadBalancer)
                        {
                            if (RedisHelper.KeyExist(accessTokenKey + " : Baseline"))
                            {
                                var baselinesResult = RedisHelper.LoadFromCache(accessTokenKey + " : Baseline");
                                allCache = JsonConvert.DeserializeObject<Dictionary<string, BaselinesCache>>(baselinesResult);
                                RedisHelper.SetKeyExpire(accessTokenKey + " : Baseline", TimeSpan.FromHours(24));
                                cache = allCache[accessTokenKey];
                            }
                        }
                        else if (Global.AllBaselines.ContainsKey(accessTokenKey))
                        {
                            cache = Global.AllBaselines[accessTokenKey];
                        }
                        // There are three cases: an existing entry for this project gets the new
                        // baseline appended; an existing cache without the project gets a new
                        // one-item collection; and with no cache at all, a new BaselinesCache is
                        // made for the token holding that collection. Appending does not check for
                        // a cached baseline with the same label.
                        if (cache != null)
                        {
                            cache.LastAccessedTicks = DateTime.Now.Ticks;
                            var projectBaslines = cache.ProjectBasedBaselines;
                            if (projectBaslines.ContainsKey(persistenceServer.ServerSettings.Settings["SetProjectUri"].ToString()))
                            {
                                var baselines = projectBaslines[persistenceServer.ServerSettings.Settings["SetProjectUri"].ToString()];
                                baselines.Add(result);
                                if (Global.EnableLoadBalancer)
                                    RedisHelper.SaveInCache(accessTokenKey + " : Baseline", JsonConvert.SerializeObject(allCache), TimeSpan.FromHours(24));
                            }
                            else
                            {
                                BaselineCollection baselines = new BaselineCollection();
                                baselines.Add(result);
                                projectBaslines.Add(persistenceServer.ServerSettings.Settings["SetProjectUri"].ToString(), baselines);
                                if (Global.EnableLoadBalancer)
                                    RedisHelper.SaveInCache(accessTokenKey + " : Baseline", JsonConvert.SerializeObject(allCache), TimeSpan.FromHours(24));
                            }
                        }
                        else
                        {
                            Dictionary<string, BaselineCollection> projectBasedBaselines = new Dictionary<string, BaselineCollection>();
                            BaselineCollection baselines = new BaselineCollection();
                            baselines.Add(result);
                            projectBasedBaselines.Add(persistenceServer.ServerSettings.Settings["SetProjectUri"].ToString(), baselines);
                            cache = new BaselinesCache();
                            cache.LastAccessedTicks = DateTime.Now.Ticks;
                            cache.ProjectBasedBaselines = projectBasedBaselines;
                            if (Global.EnableLoadBalancer)
                            {
                                allCache = new Dictionary<string, BaselinesCache>();
                                allCache.Add(accessTokenKey, cache);
                                RedisHelper.SaveInCache(accessTokenKey + " : Baseline", JsonConvert.SerializeObject(allCache), TimeSpan.FromHours(24));
                            }
                            else
                            {
                                Global.AllBaselines.Add(accessTokenKey, cache);
                            }
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo("Baseline: " + newBaseline.BaselineLabel + " - is failed to create.");
                        // A Conflict result is reported as REVISION_NUMBER_ALREADY_TAKEN with a
                        // failed job status, and its details prefer the exception message over the
                        // status message.
                        if (status.OperationStatus == OperationStatusTypes.Conflict)
                        {
                            var detail = new ExceptionDetails();
                            detail.Status = (int)WAStatusCode.REVISION_NUMBER_ALREADY_TAKEN;
                            detail.Details = status.ExceptionObject == null ? status.Message : status.ExceptionObject.Message;

                            var detailsJson = JsonConvert.SerializeObject(detail);
                            SetJobResultInRedis(jobGuid, JobStatusTypes.Failed, detailsJson);
                        }
                        else if (status.ExceptionObject == null)
                        {
                            var message = "Failed to Create New Baseline";
                            if (!string.IsNullOrEmpty(status.Message))
                            {
                                message += status.Message;
                            }
                            DebugLogger.LogError(message);
                            var exception = new CustomWebServiceException(WAStatusCode.ILLEGAL_STATE_ERROR, message);
                            var detailsJson = JsonConvert.SerializeObject(exception.ExceptionDetail);
                            SetJobResultInRedis(jobGuid, JobStatusTypes.Success, detailsJson);
                        }
                        else
                        {
                            // Rethrowing sends the repository's exception to the catch blocks
                            // below: a WebFaultException carrying ExceptionDetails keeps its
                            // detail, and anything else becomes the generic failure message.
                            throw status.ExceptionObject;
                        }
                        // Returning here keeps the final store from overwriting the failure record
                        // with a serialized null result.
                        return;
                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> faultException)
            {
                var detailsJson = JsonConvert.SerializeObject(faultException.Detail);
                SetJobResultInRedis(jobGuid, JobStatusTypes.Failed, detailsJson);
                DebugLogger.LogError(faultException);
                return;
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                var message = "Failed to Create New Baseline";
                var exception = new CustomWebServiceException(WAStatusCode.ILLEGAL_STATE_ERROR, message);
                var detailsJson = JsonConvert.SerializeObject(exception.ExceptionDetail);
                SetJobResultInRedis(jobGuid, JobStatusTypes.Success, detailsJson);
                return;
            }
            finally
            {
                startTime = DateTime.Now.Ticks - startTime;
                DebugLogger.LogInfo("Time taken to create baseline is: " + new DateTime(startTime).Second + "secs.");
                DebugLogger.LogEnd("BaselineService", "CreateBaseline");
            }
            

            // Reached after success or when no persistence server was found; in the latter case
            // result is still null, and Json.NET serializes it as the text null.
            var resultJson = JsonConvert.SerializeObject(result);

            SetJobResultInRedis(jobGuid, JobStatusTypes.Success, resultJson);
        }

        /// <summary>
        /// Every job record goes under "jobresultprefix" plus the job id with a six-hour expiry.
        /// Result is already a JSON string, so it is nested as an escaped string inside the
        /// serialized JobResultData.
        /// </summary>
        public void SetJobResultInRedis(string jobGuid, JobStatusTypes jobStatusType, string result)
        {            
            var jobData = new JobResultData()
            {
                Status = jobStatusType,
                Result = result
            };
            RedisHelper.SaveInCache("jobresultprefix" + jobGuid, JsonConvert.SerializeObject(jobData), TimeSpan.FromHours(6));
        }

        /// <summary>
        /// Method to get all baselines.
        /// </summary>
        /// <param name="tzoffset">TimeZone offset of the request server from UTC.</param>
        /// <returns>Returns ScItemCollection containing all baselines.</returns>
        public ScItemCollection GetAllBaselines(double tzoffset)
        {
            // Every baseline here comes from the repository with no caching; any exception is
            // logged and turned into a null return.
            DebugLogger.LogStart("BaselineService", "GetAllBaselines");
            var startTime = DateTime.Now.Ticks;
            ScItemCollection result = null;
            try
            {
                BALCommon.LogRequestInfo();

                // All three arguments are null, so unlike CreateBaselineJob no access token is
                // supplied to the persistence server lookup.
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    var baselineRepository = new BaselineRepository(persistenceServer);
                    result = baselineRepository.GetAllBaselinesInfo(tzoffset);
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            startTime = DateTime.Now.Ticks - startTime;
            DebugLogger.LogInfo("Time taken to get all baselines is: " + new DateTime(startTime).Second + "secs.");
            DebugLogger.LogEnd("BaselineService", "GetAllBaselines");
            return result;
        }

        /// <summary>
        /// Method to get information about specific baseline.
        /// </summary>
        /// <param name="label">Label of the baseline whose information is required.</param>
        /// <returns>Returns Baseline object containing information about specific baseline.</returns>
        public Baseline GetBaseline(string label, double tzoffset)
        {
            // Looks up by label inside the caller's project, trying the per-token baselines cache
            // first and the repository second. A repository hit is added to the cache and a miss
            // is not, so repeated requests for an unknown label reach the repository each time.
            // Exceptions are logged and give a null result.
            DebugLogger.LogStart("BaselineService", "GetBaseline");
            var startTime = DateTime.Now.Ticks;
            Baseline result = null;
            try
            {
                BALCommon.LogRequestInfo();
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    var baselineRepository = new BaselineRepository(persistenceServer);
                    
                    // The cache token comes from the request's "tokenkey" header and keys both the
                    // Redis entry "<token> : Baseline" and Global.AllBaselines; without a current
                    // HttpContext this line throws and the method returns null.
                    var cachetokenKey = HttpContext.Current.Request.Headers["tokenkey"];
                    Dictionary<string, BaselinesCache> allCache = null;
                    BaselinesCache cache = null;
                    if (Global.EnableLoadBalancer)
                    {
                        if (RedisHelper.KeyExist(cachetokenKey + " : Baseline"))
                        {
                            var baselinesResult = RedisHelper.LoadFromCache(cachetokenKey + " : Baseline");
                            allCache = JsonConvert.DeserializeObject<Dictionary<string, BaselinesCache>>(baselinesResult);
                            RedisHelper.SetKeyExpire(cachetokenKey + " : Baseline", TimeSpan.FromHours(24));
                            cache = allCache[cachetokenKey];
                        }
                    }
                    else if (Global.AllBaselines.ContainsKey(cachetokenKey))
                    {
                        cache = Global.AllBaselines[cachetokenKey];
                    } 
                    if (cache != null)
                    {

                        cache.LastAccessedTicks = DateTime.Now.Ticks;
                        var projectBasedBaselines = cache.ProjectBasedBaselines;
                        if (projectBasedBaselines.ContainsKey(persistenceServer.ServerSettings.Settings["SetProjectUri"].ToString()))
                        {
                            var baselines = projectBasedBaselines[persistenceServer.ServerSettings.Settings["SetProjectUri"].ToString()];
                            // Takes the first cached baseline whose label equals label under
                            // case-sensitive string equality; the repository is asked only when no
                            // cached baseline matches.
                            result = baselines.Find(delegate(Baseline b) { return b.BaselineLabel == label; });
                            if (result == null)
                            {
                                result = baselineRepository.GetBaseline(label, tzoffset);
                                if (result != null)
                                {
                                    baselines.Add(result);
                                    // In load-balanced mode the whole token dictionary is
                                    // rewritten after adding; in memory the added baseline is
                                    // already in the shared collection.
                                    if (Global.EnableLoadBalancer)
                                        RedisHelper.SaveInCache(cachetokenKey + " : Baseline", JsonConvert.SerializeObject(allCache, new IsoDateTimeConverter()), TimeSpan.FromHours(24));
                                }
                            }
                        }
                        else
                        {
                            result = baselineRepository.GetBaseline(label, tzoffset);
                            if (result != null)
                            {
                                BaselineCollection baselines = new BaselineCollection();
                                baselines.Add(result);
                                projectBasedBaselines.Add(persistenceServer.ServerSettings.Settings["SetProjectUri"].ToString(), baselines);
                                if (Global.EnableLoadBalancer)
                                    RedisHelper.SaveInCache(cachetokenKey + " : Baseline", JsonConvert.SerializeObject(allCache), TimeSpan.FromHours(24));
                            }
                        }
                    }
                    else
                    {
                        // With no cache for the token, a found baseline starts a new cache holding
                        // just this project and baseline, the same structure CreateBaselineJob
                        // builds after a creation.
                        result = baselineRepository.GetBaseline(label, tzoffset);
                        if (result != null)
                        {
                            Dictionary<string, BaselineCollection> projectBasedBaselines = new Dictionary<string, BaselineCollection>();
                            BaselineCollection baselines = new BaselineCollection();
                            baselines.Add(result);
                            projectBasedBaselines.Add(persistenceServer.ServerSettings.Settings["SetProjectUri"].ToString(), baselines);
                            cache = new BaselinesCache();
                            cache.LastAccessedTicks = DateTime.Now.Ticks;
                            cache.ProjectBasedBaselines = projectBasedBaselines;
                            if (Global.EnableLoadBalancer)
                            {
                                allCache = new Dictionary<string, BaselinesCache>();
                                allCache.Add(cachetokenKey, cache);
                                RedisHelper.SaveInCache(cachetokenKey + " : Baseline", JsonConvert.SerializeObject(allCache), TimeSpan.FromHours(24));
                            }
                            else
                            {
                                Global.AllBaselines.Add(cachetokenKey, cache);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            startTime = DateTime.Now.Ticks - startTime;
            DebugLogger.LogInfo("Time taken to get baseline (" + label + ") is: " + new DateTime(startTime).Second + "secs.");
            DebugLogger.LogEnd("BaselineService", "GetBaseline");
            return result;
        }

        /// <summary>
        /// Fetches work items by id through the repository with both flags passed through
        /// unchanged, then hands the result to CacheWorkItemInfos. When the persistence server is
        /// missing or the fetch throws, CacheWorkItemInfos is not called and the method returns
        /// null.
        /// </summary>
        public WorkItemInfoCollection GetWorkItemsByIds(List<int> workItemIds, bool shouldGetUpdateID = false, bool useCacheUpdates = true)
        {
            DebugLogger.LogStart("BaselineService", "GetWorkItemsByIds");
            var startTime = DateTime.Now.Ticks;
            WorkItemInfoCollection result = null;
            try
            {
                BALCommon.LogRequestInfo();
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                if (persistenceServer == null || persistenceServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    var baselineRepository = new BaselineRepository(persistenceServer);
                    result = baselineRepository.GetWorkItems(workItemIds, shouldGetUpdateID, useCacheUpdates);
                    CacheWorkItemInfos(result);                    
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            startTime = DateTime.Now.Ticks - startTime;
            DebugLogger.LogInfo("Time taken to get work items from workitemids: (" + workItemIds + ") is: " + new DateTime(startTime).Second + "secs.");
            DebugLogger.LogEnd("BaselineService", "GetWorkItemsByIds");
            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads the SetProjectUri server setting as text, returning an empty string when the
        /// setting value is null, where a direct ToString call would throw.
        /// </summary>
        private string GetProjectUri(IPersistenceServer persistenceServer)
        {
            var projectUri = String.Empty;

            var projUri = persistenceServer.ServerSettings.Settings["SetProjectUri"];
            if (projUri != null)
            {
                projectUri = projUri.ToString();
            }
            return projectUri;
        }

        #endregion
    }
}
