/*
 * Creates a baseline from a request and keeps two per-token caches in step with it, one for work
 * items and one for baselines. CreateBaseline first chooses who the creator is. It then takes work
 * items from the token's cache, which is held in Redis when the load balancer is enabled and in
 * the process-wide Global dictionaries otherwise, or fetches fresh ones through
 * GetLatestWorkItems. It copies the selected items and calls the repository while holding a lock
 * shared by every instance of the class. When the baseline is built from a source baseline,
 * IsDirectLinksExistsInBaselineMetaInfos and GetDirectLinksFromSourceBaseline decide whether the
 * source's stored direct-link data is reused. After a successful creation, the token's work item
 * cache is dropped and the new baseline is added to the token's baseline cache under the current
 * project key. CreateBaselineJobBased parses a JSON baseline and returns a job identity with a new
 * GUID.
 */
using torneTo.BAL;
using torneTo.Web.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ServiceModel.Web;
using System.Web;
using System.Linq;
using torneTo.Web.Services.OAuth;
using torneTo.Web.Persistence;
using System.Net;

namespace torneTo.Web.Services
{
    public partial class BaselineService : IBaselineService
    {
        /// <summary>
        /// Returns the Baseline that the repository put in OperationResult.Tag. It returns null
        /// when the request or its SelectedWisIds is null, or when no persistence server is
        /// available. tzoffset is passed on unchanged to the repository's CreateBaseLine.
        /// </summary>
        public Baseline CreateBaseline(Baseline newBaseline, double tzoffset)
        {
            DebugLogger.LogStart("BaselineService", "CreateBaseline");
            // This check runs before the try block, so a null request is neither logged as an
            // error nor thrown; the caller simply receives null.
            if (newBaseline == null || newBaseline.SelectedWisIds == null)
            {
                DebugLogger.LogDebug("BaselineService.CreateBaseline::End");
                return null;
            }
            // Start tick for the elapsed time that is logged once creation has finished.
            long ticks = DateTime.Now.Ticks;
            Baseline newBaselineCreated = null;
            try
            {
                BALCommon.LogRequestInfo();
                // If persistence or its BaselinePersistance is null, only an info line is logged
                // and control falls through to the end, which returns null.
                IPersistenceServer persistence = BALCommon.GetPersistenceServer(null, null, null);
                if (persistence == null || persistence.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // The token header is the key for the session lookup, for both in-process
                    // dictionaries and for the Redis keys built as "<token> : WorkItemsPerUser"
                    // and "<token> : Baseline".
                    string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];

                    // To add Hyperlink in workitem
                    bool addHyperlinkinworkitem = Convert.ToBoolean(WebOperationContext.Current.IncomingRequest.Headers["AddHyperlinkinWorkItem"]);
                    string hyperLink = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["HyperLink"]);

                    // CreatedBy is set only when the token is authorised and has a live session;
                    // otherwise whatever the client sent in Properties.CreatedBy is kept.
                    if (OAuthClient.IsAuthorize(tokenKey))
                    {
                        OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                        if (tokenManager.IsSessionExists(tokenKey))
                        {
                            WorkSpaceSession workspaceSession = tokenManager.GetSession(tokenKey);
                            Dictionary<string, object> Credentials = BALCommon.GetCredentials(workspaceSession.User);
                            // Order of precedence for the creator: session login, then the TFS
                            // user's email, then the CreUserName credential, then the persistence
                            // DisplayName.
                            TfsUserInfo tfsuserInfo = persistence.GetTfsUserByDisplayName(persistence.DisplayName);
                            if (!string.IsNullOrEmpty(workspaceSession.User.Login))
                            {
                                newBaseline.Properties.CreatedBy = workspaceSession.User.Login;
                            }
                            else if (!string.IsNullOrEmpty(tfsuserInfo.EmailAddress))
                            {
                                newBaseline.Properties.CreatedBy = tfsuserInfo.EmailAddress;
                            }
                            else if (Credentials.ContainsKey("CreUserName"))
                            {
                                // A CreUserName entry that is present but empty falls back to
                                // DisplayName, the same as having no entry at all.
                                string createdBy = Credentials["CreUserName"].ToString();
                                if (!string.IsNullOrEmpty(createdBy))
                                {
                                    newBaseline.Properties.CreatedBy = createdBy;
                                }
                                else
                                {
                                    newBaseline.Properties.CreatedBy = persistence.DisplayName;
                                }
                            }
                            else
                            {
                                newBaseline.Properties.CreatedBy = persistence.DisplayName;
                            }
                        }
                    }

                    // The repository wraps the persistence server and is used for every fetch and
                    // for the create call below.
                    IBaselineRepository baselineRepository = new BaselineRepository(persistence);
                    WorkItemInfosCache wiInfosCache = null;
                    // The work item source is chosen in this order: a fresh fetch when
                    // GetLatestWorkItems is set, then the Redis entry when load balancing is on,
                    // then the in-process Global dictionary; a miss leaves wiInfosCache null.
                    if (newBaseline.GetLatestWorkItems)
                    {
                        wiInfosCache = GetLatestWorkItems(newBaseline, baselineRepository);
                    }
                    else if (Global.EnableLoadBalancer)
                    {
                        if (RedisHelper.KeyExist(tokenKey + " : WorkItemsPerUser"))
                        {
                            // The Redis value is a whole dictionary keyed by token. The indexer
                            // below throws KeyNotFoundException if this token is missing from it.
                            Dictionary<string, WorkItemInfosCache> WorkItemsPerUser = JsonConvert.DeserializeObject<Dictionary<string, WorkItemInfosCache>>(RedisHelper.LoadFromCache(tokenKey + " : WorkItemsPerUser"));
                            // Reading the entry pushes its expiry forward to 24 hours from now.
                            RedisHelper.SetKeyExpire(tokenKey + " : WorkItemsPerUser", TimeSpan.FromHours(24));
                            wiInfosCache = WorkItemsPerUser[tokenKey];
                        }
                    }
                    else
                    {
                        if (Global.WorkItemsPerUser.ContainsKey(tokenKey))
                        {
                            wiInfosCache = Global.WorkItemsPerUser[tokenKey];
                        }
                    }

                    Dictionary<int, WorkItemInfo> cachedWorkItems = null;
                    if (wiInfosCache != null)
                    {
                        // Touching LastAccessedTicks marks the cache entry as recently used.
                        wiInfosCache.LastAccessedTicks = DateTime.Now.Ticks;
                        cachedWorkItems = wiInfosCache.WorkItemInfos;

                        //save updateId from incoming request to cached work items(fetched from server)
                        if (newBaseline.WorkItemInfos != null && newBaseline.WorkItemInfos.Count > 0)
                        {
                            foreach (var item in cachedWorkItems)
                            {
                                WorkItemInfoCollection collection = newBaseline.WorkItemInfos;

                                // Only the first requested item decides whether any merging
                                // happens; if its update id is 0, later positive ids in the
                                // request are ignored. The check gives the same answer on every
                                // pass of the outer loop.
                                if (collection[0].WorkItemUpdateId > 0)//save update id (links count) in case of create tags only
                                {
                                    foreach (var reqWI in collection)
                                        if (reqWI.WorkItemId == item.Value.WorkItemId)
                                        {
                                            // The first request entry with a matching id ends the
                                            // search, and a non-positive id leaves the cached
                                            // value as it was.
                                            if (reqWI.WorkItemUpdateId <= 0) break;
                                            //assign incoming req. updateId to server workitem updateid, bcoz we are in tag creation mode and tag creator has already have updatedId for its corresponding workitem. here we have updated cached data before cretaing tags for selected IDs (reltaed to users different from updater).
                                            item.Value.WorkItemUpdateId = reqWI.WorkItemUpdateId;
                                            break;
                                        }
                                }
                            }
                        }
                    }
                    else
                    {
                        // On a cache miss, work items are fetched fresh, and the same update-id
                        // merge runs only when the application mode equals
                        // CONST_STRING_MR4DEVOPSAPI_MODE.
                        wiInfosCache = GetLatestWorkItems(newBaseline, baselineRepository);
                        cachedWorkItems = wiInfosCache.WorkItemInfos;
                        if (string.Compare(CommonUtility.MR4DevOpsApplicationMode, CONST_STRING_MR4DEVOPSAPI_MODE, StringComparison.CurrentCultureIgnoreCase) == 0
                            && newBaseline.WorkItemInfos != null && newBaseline.WorkItemInfos.Count > 0)
                        {
                            foreach (var item in cachedWorkItems)
                            {
                                WorkItemInfoCollection collection = newBaseline.WorkItemInfos;

                                if (collection[0].WorkItemUpdateId > 0)//save update id (links count) in case of create tags only
                                {
                                    foreach (var reqWI in collection)
                                        if (reqWI.WorkItemId == item.Value.WorkItemId)
                                        {
                                            if (reqWI.WorkItemUpdateId <= 0) break;
                                            //assign incoming req. updateId to server workitem updateid, bcoz we are in tag creation mode and tag creator has already have updatedId for its corresponding workitem. here we have updated cached data before cretaing tags for selected IDs (reltaed to users different from updater).
                                            item.Value.WorkItemUpdateId = reqWI.WorkItemUpdateId;
                                            break;
                                        }
                                }
                            }
                        }
                    }
                    // A null WorkItemInfos dictionary or an empty one stops creation with
                    // RESOURCE_NOT_FOUND_IN_CACHE; the log line tells the two cases apart.
                    if (cachedWorkItems == null || cachedWorkItems.Count == 0)
                    {
                        string error = "Failed to Create New Baseline because work items not found in cache.";
                        DebugLogger.LogError(error + (cachedWorkItems == null ? "(Cached Workitems comming null)" : "(There is no workItem in cache)"));
                        throw new CustomWebServiceException(WAStatusCode.RESOURCE_NOT_FOUND_IN_CACHE, error);
                    }

                    IList<IDictionary<string, object>> navigateRelationData = new List<IDictionary<string, object>>();
                    WorkItemInfoCollection selectedWorkitems = new WorkItemInfoCollection();
                    // isTagCreationMode is true only in the API mode when the IsTagCreatedByTFS
                    // configuration state is not set. While it is true, every copied item gets
                    // WorkItemUpdateId 0.
                    bool isTagCreationMode = false;
                    if (string.Compare(CommonUtility.MR4DevOpsApplicationMode, CONST_STRING_MR4DEVOPSAPI_MODE, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        isTagCreationMode = true;
                        if (string.Compare(CommonUtility.MR4DevOpsApplicationMode, CONST_STRING_MR4DEVOPSAPI_MODE, StringComparison.CurrentCultureIgnoreCase) == 0 && CommonUtility.HasConfigurationState(ConfigurationStateFields.IsTagCreatedByTFS))
                        {
                            isTagCreationMode = false;
                        }
                    }

                    // When GetLatestWorkItems is set, every cached item is taken and
                    // SelectedWisIds is not consulted. These copies leave out AssignedTo,
                    // AccountName and AccountEmailAddress.
                    if (newBaseline.GetLatestWorkItems)
                    {
                        foreach (KeyValuePair<int, WorkItemInfo> item in cachedWorkItems)
                        {
                            Console.WriteLine("{0}, {1}", item.Key, item.Value);
                            WorkItemInfo wi = item.Value;
                            selectedWorkitems.Add
                                (new WorkItemInfo()
                                {
                                    WorkItemId = wi.WorkItemId,
                                    RevisionNumber = wi.RevisionNumber,
                                    WorkItemTitle = wi.WorkItemTitle,
                                    WorkItemType = wi.WorkItemType,
                                    RevisedDate = wi.RevisedDate,
                                    State = wi.State,
                                    AreaPath = wi.AreaPath,
                                    Iteration = wi.Iteration,
                                    WorkItemUpdateId = isTagCreationMode ? 0 : wi.WorkItemUpdateId
                                });
                        }
                    }
                    else
                    {
                        // Ids of zero or less are skipped, ids not in the cache are only logged,
                        // and an id listed twice is copied twice. Copies are made so that later
                        // changes, such as direct link assignment, do not touch the cached
                        // objects.
                        foreach (int id in newBaseline.SelectedWisIds)
                        {
                            if (id > 0)
                            {
                                if (cachedWorkItems.ContainsKey(id))
                                {
                                    WorkItemInfo wi = cachedWorkItems[id];
                                    selectedWorkitems.Add
                                        (new WorkItemInfo()
                                        {
                                            WorkItemId = wi.WorkItemId,
                                            RevisionNumber = wi.RevisionNumber,
                                            WorkItemTitle = wi.WorkItemTitle,
                                            WorkItemType = wi.WorkItemType,
                                            RevisedDate = wi.RevisedDate,
                                            State = wi.State,
                                            AreaPath = wi.AreaPath,
                                            Iteration = wi.Iteration,
                                            AssignedTo = wi.AssignedTo,
                                            AccountName = wi.AccountName,
                                            AccountEmailAddress = wi.AccountEmailAddress,
                                            WorkItemUpdateId = isTagCreationMode ? 0 : wi.WorkItemUpdateId
                                        });
                                }
                                else
                                {
                                    DebugLogger.LogInfo("Selected WorkItem of Id: " + id + " is not found in cache.");
                                }
                            }
                        }
                    }


                    // Creation needs at least one selected item that was found in the cache.
                    if (selectedWorkitems.Count == 0)
                    {
                        string error = "Failed to Create New Baseline because selected work items are not found in the cache.";
                        DebugLogger.LogError(error);
                        throw new CustomWebServiceException(WAStatusCode.RESOURCE_NOT_FOUND_IN_CACHE, error);
                    }

                    // The result starts as Failed, so it reads as a failure unless the repository
                    // call replaces it.
                    OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);
                    // Locking on the type object means only one baseline is created at a time
                    // within this process, whichever service instance handles the request.
                    lock (typeof(BaselineService))
                    {
                        DebugLogger.LogInfo("Baseline: " + newBaseline.BaselineLabel + " - Entered in the lock.");
                        // Both flags stay true unless the source-baseline rules below turn them
                        // off.
                        bool isGetLatestLinks = true;
                        bool isGetLatestWorkItems = true;
                        // With no source baseline, both source arguments to CreateBaseLine are
                        // null.
                        if (newBaseline.SourceBaseline == null)
                        {
                            DebugLogger.LogInfo("newBaseline.SourceBaseline is null");
                            DebugLogger.LogInfo("New Baseline: " + newBaseline.BaselineLabel + " isGetLatestLinks " + isGetLatestLinks
                                + " and isDrectLinksStoreInMongo " + newBaseline.IsDrectLinksStoreInMongo);
                            // The call blocks on the Task's Result while the lock is still held,
                            // so other creations wait for the whole repository operation.
                            opResult = baselineRepository.CreateBaseLine(newBaseline.BaselineLabel, newBaseline.RelServerPath, newBaseline.ServerUrl,
                                newBaseline.CollectionName, newBaseline.ProjectUri,
                                newBaseline.RootFolder, newBaseline.TeamName, newBaseline.TeamGuid, newBaseline.ProjectName, selectedWorkitems, null,
                                newBaseline.Properties, tzoffset, newBaseline.BindWithReview, newBaseline.ReviewId, newBaseline.ReviewItemUrl, newBaseline.ReviewTitle, null, null,
                               addHyperlinkinworkitem, hyperLink, false, isGetLatestLinks, isGetLatestWorkItems, newBaseline.IsDrectLinksStoreInMongo).Result;
                        }
                        else
                        {
                            Baseline sourceBaseline = null;
                            bool isDirectLinkExistsInBaselineMetaInfos = false;
                            DebugLogger.LogInfo("newBaseline.SourceBaseline is not null");
                            // The stored source baseline is loaded by RelServerPath with a NaN
                            // time offset; an empty path leaves sourceBaseline null, and the flags
                            // then stay true.
                            if (newBaseline.SourceBaseline != null && !string.IsNullOrEmpty(newBaseline.SourceBaseline.RelServerPath))
                            {
                                DebugLogger.LogInfo("newBaseline.SourceBaseline.RelServerPath : " + newBaseline.SourceBaseline.RelServerPath);
                                sourceBaseline = baselineRepository.GetBaseline(newBaseline.SourceBaseline.RelServerPath, double.NaN);
                            }

                            // Flag rules: if direct links are stored and the source has them,
                            // links are not refetched, and the source's link data is copied onto
                            // matching items when any source item holds LinkInfos. Example:
                            // store=true, source has links gives isGetLatestLinks=false and
                            // isGetLatestWorkItems=true.
                            if (newBaseline.IsDrectLinksStoreInMongo && sourceBaseline != null)
                            {
                                if (sourceBaseline.IsDirectLinksExists)
                                {
                                    isGetLatestLinks = false;
                                    isDirectLinkExistsInBaselineMetaInfos = IsDirectLinksExistsInBaselineMetaInfos(sourceBaseline);
                                    if (isDirectLinkExistsInBaselineMetaInfos)
                                    {
                                        GetDirectLinksFromSourceBaseline(sourceBaseline, selectedWorkitems);
                                    }
                                }
                                // A source with no direct links, when the request asks to keep
                                // existing revisions, turns off both the link fetch and the work
                                // item fetch.
                                if (sourceBaseline.IsDirectLinksExists == false
                                    && newBaseline.BaselineCreationRevisionState == Web.Common.BaselineCreationRevisionState.CreateBaselineWithExistingRevision)
                                {
                                    isGetLatestLinks = false;
                                    isGetLatestWorkItems = false;
                                }
                            }

                            DebugLogger.LogInfo("Create Baseline from Baseline: " + newBaseline.BaselineLabel + " isGetLatestLinks " + isGetLatestLinks
                                + " and  is DrectLinks Exists In Source Baseline " + (sourceBaseline != null && sourceBaseline.IsDirectLinksExists)
                                + " and isDrectLinksStoreInMongo " + newBaseline.IsDrectLinksStoreInMongo
                                + " and newBaseline.BaselineCreationRevisionState " + newBaseline.BaselineCreationRevisionState);
                            // This descriptor is built from the SourceBaseline fields sent by the
                            // client, not from the loaded sourceBaseline, and carries
                            // isDirectLinkExistsInBaselineMetaInfos as a constructor argument.
                            Baseline baseline = new Baseline(newBaseline.SourceBaseline.BaselineLabel, newBaseline.SourceBaseline.RelServerPath,
                                newBaseline.SourceBaseline.ServerUrl,
                                newBaseline.SourceBaseline.CollectionName, newBaseline.SourceBaseline.ProjectUri,
                                newBaseline.SourceBaseline.RootFolder, newBaseline.SourceBaseline.TeamName,
                                newBaseline.SourceBaseline.TeamGuid, newBaseline.SourceBaseline.ProjectName, null, null, null,
                                false, -1, null, null, null, false, isDirectLinkExistsInBaselineMetaInfos, true);

                            // Both the client-side descriptor and the loaded source, which may be
                            // null, are passed, together with the flags chosen above.
                            opResult = baselineRepository.CreateBaseLine(newBaseline.BaselineLabel, newBaseline.RelServerPath, newBaseline.ServerUrl,
                                newBaseline.CollectionName, newBaseline.ProjectUri,
                                newBaseline.RootFolder, newBaseline.TeamName, newBaseline.TeamGuid, newBaseline.ProjectName, selectedWorkitems, null,
                                newBaseline.Properties, tzoffset, newBaseline.BindWithReview, newBaseline.ReviewId, newBaseline.ReviewItemUrl, newBaseline.ReviewTitle, baseline, sourceBaseline,
                                addHyperlinkinworkitem, hyperLink, false, isGetLatestLinks, isGetLatestWorkItems, newBaseline.IsDrectLinksStoreInMongo).Result;
                        }
                    }
                    DebugLogger.LogInfo("Baseline: " + newBaseline.BaselineLabel + " - leaved from the lock.");

                    // On success, the token's work item cache is dropped so the next request
                    // fetches fresh items.
                    if (opResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        DebugLogger.LogInfo("Baseline: " + newBaseline.BaselineLabel + " - Successfully created.");
                        if (Global.EnableLoadBalancer)
                        {
                            RedisHelper.RemoveFromCache(tokenKey + " : WorkItemsPerUser");
                        }
                        else
                        {
                            Global.WorkItemsPerUser.Remove(tokenKey);
                        }
                        // The as-cast yields null when Tag does not hold a Baseline, and that null
                        // is then what gets added to the cache and returned.
                        newBaselineCreated = opResult.Tag as Baseline;

                        // The new baseline is appended to the token's cache, grouped by the
                        // SetProjectUri value from the server settings.
                        Dictionary<string, BaselinesCache> AllBaselines = null;
                        BaselinesCache baselineCache = null;
                        if (Global.EnableLoadBalancer)
                        {
                            // The Redis path loads the whole dictionary, refreshes its expiry and
                            // edits the token's entry. Edits must then be written back with
                            // SaveInCache, whereas in-process edits take effect through the shared
                            // references.
                            if (RedisHelper.KeyExist(tokenKey + " : Baseline"))
                            {
                                AllBaselines = JsonConvert.DeserializeObject<Dictionary<string, BaselinesCache>>(RedisHelper.LoadFromCache(tokenKey + " : Baseline"));
                                RedisHelper.SetKeyExpire(tokenKey + " : Baseline", TimeSpan.FromHours(24));
                                baselineCache = AllBaselines[tokenKey];
                            }
                        }
                        else
                        {
                            if (Global.AllBaselines.ContainsKey(tokenKey))
                            {
                                baselineCache = Global.AllBaselines[tokenKey];
                            }
                        }

                        if (baselineCache != null)
                        {
                            baselineCache.LastAccessedTicks = DateTime.Now.Ticks;
                            Dictionary<string, BaselineCollection> projectBasedBaselines = baselineCache.ProjectBasedBaselines;
                            // If the project already has a list, the baseline is appended to it;
                            // otherwise a new one-item list is registered under the project key.
                            if (projectBasedBaselines.ContainsKey(persistence.ServerSettings.Settings["SetProjectUri"].ToString()))
                            {
                                BaselineCollection projectBaselines = projectBasedBaselines[persistence.ServerSettings.Settings["SetProjectUri"].ToString()];
                                projectBaselines.Add(newBaselineCreated);
                                if (Global.EnableLoadBalancer)
                                {
                                    RedisHelper.SaveInCache(tokenKey + " : Baseline", JsonConvert.SerializeObject(AllBaselines), TimeSpan.FromHours(24));
                                }
                            }
                            else
                            {
                                BaselineCollection projectBaselines = new BaselineCollection()
                                {
                                    newBaselineCreated
                                };
                                projectBasedBaselines.Add(persistence.ServerSettings.Settings["SetProjectUri"].ToString(), projectBaselines);
                                if (Global.EnableLoadBalancer)
                                {
                                    RedisHelper.SaveInCache(tokenKey + " : Baseline", JsonConvert.SerializeObject(AllBaselines), TimeSpan.FromHours(24));
                                }
                            }
                        }
                        else
                        {
                            // If the token has no baseline cache yet, a new one is built holding
                            // just this baseline under the current project.
                            Dictionary<string, BaselineCollection> projectBasedBaselines = new Dictionary<string, BaselineCollection>();
                            BaselineCollection projectBaselines = new BaselineCollection()
                            {
                                newBaselineCreated
                            };
                            projectBasedBaselines.Add(persistence.ServerSettings.Settings["SetProjectUri"].ToString(),
                                projectBaselines);

                            baselineCache = new BaselinesCache();
                            baselineCache.LastAccessedTicks = DateTime.Now.Ticks;
                            baselineCache.ProjectBasedBaselines = projectBasedBaselines;
                            if (Global.EnableLoadBalancer)
                            {
                                // In Redis mode, a new dictionary holding only this token's entry
                                // is saved for 24 hours under the token's key.
                                AllBaselines = new Dictionary<string, BaselinesCache>();
                                AllBaselines.Add(tokenKey, baselineCache);
                                RedisHelper.SaveInCache(tokenKey + " : Baseline", JsonConvert.SerializeObject(AllBaselines), TimeSpan.FromHours(24));
                            }
                            else
                            {
                                Global.AllBaselines.Add(tokenKey, baselineCache);
                            }
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo("Baseline: " + newBaseline.BaselineLabel + " - is failed to create.");
                        // A Denied result becomes an HTTP 401 fault with Status 19, whose details
                        // prefer the exception's message over opResult.Message.
                        if (opResult.OperationStatus == OperationStatusTypes.Denied)
                        {
                            ExceptionDetails details = new ExceptionDetails();
                            details.Status = 19;
                            details.Details = opResult.ExceptionObject == null ? opResult.Message : opResult.ExceptionObject.Message;
                            throw new WebFaultException<ExceptionDetails>(details, HttpStatusCode.Unauthorized);

                        }
                        else
                        {
                            // For other failures, the repository message is appended directly with
                            // no separator; for example, the message "Label exists" produces
                            // "Failed to Create New BaselineLabel exists".
                            if (opResult.ExceptionObject == null)
                            {
                                string error = "Failed to Create New Baseline";
                                if (!string.IsNullOrEmpty(opResult.Message))
                                {
                                    error += opResult.Message;
                                }
                                throw new CustomWebServiceException(WAStatusCode.RESOURCE_NOT_FOUND_IN_CACHE, error);
                            }
                            else
                            {
                                // The repository's own exception is rethrown, then logged and
                                // rethrown again by the generic catch below.
                                throw opResult.ExceptionObject;
                            }
                        }


                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> wfex)
            {
                throw wfex;
            }

            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw;
            }
            ticks = DateTime.Now.Ticks - ticks;
            // CreatedBy is URL-encoded on the request object only after creation, so the
            // repository saw the plain value. This runs on every path that reaches the end,
            // including the no-persistence path.
            newBaseline.Properties.CreatedBy = WebUtility.UrlEncode(newBaseline.Properties.CreatedBy);
            DebugLogger.LogInfo("Time taken to create baseline is: " + new DateTime(ticks).Second + "secs.");
            DebugLogger.LogEnd("BaselineService", "CreateBaseline");
            return newBaselineCreated;
        }
        /// <summary>
        /// Returns true as soon as any work item in the baseline has a non-empty LinkInfos list. It
        /// returns false for a null baseline, for null or empty collections, and when an exception
        /// is caught, which is only logged.
        /// </summary>
        public bool IsDirectLinksExistsInBaselineMetaInfos(Baseline baseline)
        {
            DebugLogger.LogStart("BaselineService", "IsDirectLinksExistsInBaselineMetaInfos");
            bool isDirectLinksExists = false;
            try
            {
                if (baseline != null && baseline.WorkItemInfos != null)
                {
                    WorkItemInfoCollection WICollection = baseline.WorkItemInfos;
                    WorkItemInfo wIInfo = null;
                    if (WICollection != null && WICollection.Count > 0)
                    {
                        for (int i = 0; i < WICollection.Count; i++)
                        {
                            wIInfo = WICollection[i];
                            if (wIInfo != null
                                && wIInfo.WorkItemsDirectLinkInfo != null
                                && wIInfo.WorkItemsDirectLinkInfo.LinkInfos != null
                                && wIInfo.WorkItemsDirectLinkInfo.LinkInfos.Count > 0
                                )
                            {
                                isDirectLinksExists = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }


            DebugLogger.LogEnd("BaselineService", "IsDirectLinksExistsInBaselineMetaInfos");
            return isDirectLinksExists;
        }

        /// <summary>
        /// For each source item that has direct link data, the new-baseline item with the same
        /// WorkItemId receives that same WorkItemsDirectLinkInfo value. Source items that are not
        /// in the new selection are ignored, and exceptions are logged and swallowed, so creation
        /// goes on with whatever was assigned.
        /// </summary>
        private void GetDirectLinksFromSourceBaseline(Baseline baseline, WorkItemInfoCollection newBaselineWIInfoCollection)
        {
            DebugLogger.LogStart("BaselineService", "GetDirectLinksFromSourceBaseline");
            Dictionary<int, List<LinkInfo>> wIDLinkInfo = new Dictionary<int, List<LinkInfo>>();
            try
            {
                if (baseline != null && baseline.WorkItemInfos != null)
                {
                    WorkItemInfoCollection WICollection = baseline.WorkItemInfos;
                    if (WICollection != null && WICollection.Count > 0)
                    {
                        foreach (WorkItemInfo info in WICollection)
                        {
                            if (info != null && info.WorkItemsDirectLinkInfo != null)
                            {
                                WorkItemInfo wItemInfo = newBaselineWIInfoCollection.Find(x => x.WorkItemId == info.WorkItemId);
                                if (wItemInfo != null)
                                {
                                    wItemInfo.WorkItemsDirectLinkInfo = info.WorkItemsDirectLinkInfo;//as we are passing null to links in createBaselineLinks, we are updating direct links info to new baseline's workitems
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


            DebugLogger.LogEnd("BaselineService", "GetDirectLinksFromSourceBaseline");
        }

        /// <summary>
        /// Builds a fresh cache keyed by WorkItemId from one of three queries: explicit id/revision
        /// pairs, the query string, or SelectedWisIds with revision flags. Dictionary.Add throws
        /// ArgumentException if the repository returns the same id twice.
        /// </summary>
        private WorkItemInfosCache GetLatestWorkItems(Baseline newBaseline, IBaselineRepository baselineRepository)
        {
            DebugLogger.LogStart("BaselineService", "GetLatestWorkItems");
            WorkItemInfosCache cache = null;
            WorkItemInfoCollection collection;
            if (newBaseline.WorkItemInfos != null && newBaseline.WorkItemInfos.Count > 0)
            {
                // Ids and revision numbers are parallel lists, so index i of each belongs to the
                // same requested work item.
                List<int> workItemIds = new List<int>();
                List<int> revNums = new List<int>();
                foreach (WorkItemInfo info in newBaseline.WorkItemInfos)
                {
                    workItemIds.Add(info.WorkItemId);
                    revNums.Add(info.RevisionNumber);
                }
                collection = baselineRepository.GetWorkItems(workItemIds, revNums);
            }
            else if (newBaseline.GetByQueryString)
            {
                collection = baselineRepository.GetWorkItems(newBaseline.QueryString);
            }
            else
            {
                // The two flags are always opposite: CreateBaselineWithLatestRevision gives (true,
                // false), and any other state gives (false, true).
                bool filterByLatestRevision = Convert.ToBoolean((newBaseline.BaselineCreationRevisionState == Web.Common.BaselineCreationRevisionState.CreateBaselineWithLatestRevision));
                bool filterByCurrentRevision = !Convert.ToBoolean((newBaseline.BaselineCreationRevisionState == Web.Common.BaselineCreationRevisionState.CreateBaselineWithLatestRevision));
                collection = baselineRepository.GetWorkItems(newBaseline.SelectedWisIds, filterByLatestRevision, filterByCurrentRevision);
            }
            cache = new WorkItemInfosCache()
            {
                WorkItemInfos = new Dictionary<int, WorkItemInfo>()
            };
            foreach (WorkItemInfo info in collection)
            {
                cache.WorkItemInfos.Add(info.WorkItemId, info);
            }
            DebugLogger.LogEnd("BaselineService", "GetLatestWorkItems");
            return cache;
        }

        /// <summary>
        /// Parses the JSON text into a Baseline, and malformed JSON throws from JsonConvert. It
        /// then returns an identity whose JobId is empty and whose JobGuid is a new random GUID
        /// string.
        /// </summary>
        public JobIdentity CreateBaselineJobBased(string strBaseline, double tzoffset)
        {
            DebugLogger.LogStart("BaselineService", "CreateBaselineJobBased");

            //deserialising incoming baseline using customized Json settings
            Baseline newBaseline = JsonConvert.DeserializeObject<Baseline>(strBaseline, new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat });

            BALCommon.LogRequestInfo();
            JobIdentity result = new JobIdentity();
            string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];
            string jobId = String.Empty;
            string jobGuid = Guid.NewGuid().ToString();

            result.JobId = jobId;
            result.JobGuid = jobGuid;

            DebugLogger.LogEnd("BaselineService", "CreateBaselineJobBased");
            return result;
        }
    }
}
