/*
 * Renames stored baselines and copies work items from a source project's baseline into a target
 * project, optionally saving the copies as a new baseline. Both operations take the caller's
 * identity from the TOKENKEY request header, get persistence servers from BALCommon and hand the
 * storage work to BaselineRepository instances. After a successful repository call, each one
 * updates a per-token baseline cache. When Global.EnableLoadBalancer is set, that cache is a JSON
 * dictionary stored through RedisHelper under the token plus " : Baseline"; otherwise it is the
 * in-process Global.AllBaselines map. Cached baselines are grouped by the target server's
 * SetProjectUri setting. Exceptions raised in the main body are logged, not rethrown, and the
 * result built so far is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.TFS;
using torneTo.Web.Services.OAuth;
using Newtonsoft.Json;

namespace torneTo.Web.Services
{
    public partial class BaselineService : IBaselineService
    {
        #region IBaselineService Members

        /// <summary>
        /// Renames the baseline labelled label to the label carried by baselineWithNewlabel and
        /// turns the repository outcome into a WAStatusCode. Success maps to Success, Warning to
        /// BaselineDoesNotExist and Conflict to BaselineAlreadyExists. Any other outcome, a missing
        /// persistence server or a caught exception is logged and leaves the status Undefined. On
        /// success the cached copy of the baseline, if one exists, is relabelled too.
        /// </summary>
        public WAStatusCode RenameBaseline(string label, Baseline baselineWithNewlabel)
        {
            DebugLogger.LogStart("BaselineService", "RenameBaseline");
            // The start time in ticks; it is subtracted at the end to log how long the rename
            // took.
            var lngTicks = DateTime.Now.Ticks;

            // This stays Undefined unless one of the recognised repository outcomes below sets it.
            WAStatusCode status = WAStatusCode.Undefined;
            try
            {
                BALCommon.LogRequestInfo();
                // Both arguments are null here, while ReuseBaseline's source lookup passes a
                // project guid and a token.
                IPersistenceServer targetPersistenceSrver = BALCommon.GetPersistenceServer(null, null);

                // Without a server or its baseline persistence, nothing is renamed and Undefined
                // is returned after logging.
                if (targetPersistenceSrver == null || targetPersistenceSrver.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    IBaselineRepository targetBaselineRepository = new BaselineRepository(targetPersistenceSrver);
                    // Only the new label is read from the passed baseline; its other properties
                    // play no part in the rename.
                    OperationResult operationResult = targetBaselineRepository.RenameBaseline(label, baselineWithNewlabel.BaselineLabel);
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // The token header is the key of the per-user baseline cache in both cache
                        // modes.
                        var authorizationKey = HttpContext.Current.Request.Headers["TOKENKEY"];
                        Dictionary<string, BaselinesCache> baselineDictionaryForCache = null;
                        BaselinesCache allBaselinesCache;

                        // With the load balancer on, the cache is shared as serialized JSON
                        // through RedisHelper; otherwise it is the process-wide
                        // Global.AllBaselines dictionary.
                        if (Global.EnableLoadBalancer)
                        {
                            if (RedisHelper.KeyExist(authorizationKey + " : Baseline"))
                            {
                                // The stored value is a dictionary keyed by token. Because it is
                                // deserialized, edits to allBaselinesCache change only this local
                                // copy until it is serialized back below.
                                baselineDictionaryForCache = JsonConvert.DeserializeObject<Dictionary<string, BaselinesCache>>(RedisHelper.LoadFromCache(authorizationKey + " : Baseline"));
                                // Reading the entry renews its 24-hour expiry even when no cached
                                // baseline ends up renamed.
                                RedisHelper.SetKeyExpire(authorizationKey + " : Baseline", TimeSpan.FromHours(24));
                                // The indexer throws if the stored dictionary lacks this token;
                                // the catch below logs that and Undefined is returned.
                                allBaselinesCache = baselineDictionaryForCache[authorizationKey];
                            }
                            else
                            {
                                // No cached entry means there is nothing to update, and the rename
                                // still reports Success.
                                allBaselinesCache = null;
                            }
                        }
                        else
                        {
                            // The in-process lookup returns the shared cache object, so changes
                            // made below take effect without any save step.
                            allBaselinesCache = Global.AllBaselines.ContainsKey(authorizationKey) ? Global.AllBaselines[authorizationKey] : null;
                        }

                        if (allBaselinesCache != null)
                        {
                            // Marks the cache entry as used at the current time.
                            allBaselinesCache.LastAccessedTicks = DateTime.Now.Ticks;
                            var projectBasedBaselines = allBaselinesCache.ProjectBasedBaselines;
                            // Only the list for the target server's current SetProjectUri is
                            // searched, because cached baselines are grouped by that value.
                            if (projectBasedBaselines != null && projectBasedBaselines.ContainsKey(targetPersistenceSrver.ServerSettings.Settings["SetProjectUri"].ToString()))
                            {
                                //Getting baseline list based ontarget project url
                                var baselines = projectBasedBaselines[targetPersistenceSrver.ServerSettings.Settings["SetProjectUri"].ToString()];
                                if (baselines != null)
                                {
                                    // The label match is exact and case-sensitive, and Find
                                    // returns only the first matching baseline.
                                    var baselineFound = baselines.Find(b => b.BaselineLabel == label);
                                    if (baselineFound != null)
                                    {
                                        // Relabelling the cached object in place keeps the cache
                                        // in line with the repository without reloading the list.
                                        baselineFound.BaselineLabel = baselineWithNewlabel.BaselineLabel;

                                        if (Global.EnableLoadBalancer)
                                        {
                                            // Only the load-balancer path needs an explicit
                                            // write-back, because the dictionary is a deserialized
                                            // copy. The save also resets the 24-hour expiry.
                                            RedisHelper.SaveInCache(authorizationKey + " : Baseline", JsonConvert.SerializeObject(baselineDictionaryForCache), TimeSpan.FromHours(24));
                                        }
                                    }
                                }
                            }
                        }

                        // Success is reported whenever the repository rename succeeded, whether or
                        // not a cached copy was found and changed.
                        status = WAStatusCode.Success;
                    }
                    else if (operationResult.OperationStatus == OperationStatusTypes.Warning)
                    {
                        // A Warning from the repository is reported as the old label not existing;
                        // any attached exception is logged.
                        status = WAStatusCode.BaselineDoesNotExist;
                        if (operationResult.ExceptionObject != null)
                        {
                            DebugLogger.LogError(operationResult.ExceptionObject);
                        }
                    }
                    else if (operationResult.OperationStatus == OperationStatusTypes.Conflict)
                    {
                        // A Conflict is reported as the new label being already in use.
                        status = WAStatusCode.BaselineAlreadyExists;
                    }
                    else
                    {
                        // All remaining statuses keep Undefined. The message is logged when no
                        // exception object is attached; otherwise the exception is logged.
                        if (operationResult.ExceptionObject == null)
                        {
                            DebugLogger.LogError(operationResult.Message);
                        }
                        else
                        {
                            DebugLogger.LogError(operationResult.ExceptionObject);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            // This gives the elapsed ticks; for example, 1.5 seconds is 15,000,000 ticks.
            lngTicks = DateTime.Now.Ticks - lngTicks;
            // Wrapping the elapsed ticks in a DateTime lets Minute and Second give its minute and
            // second parts, so 90 seconds logs as 1Mins and 30secs.
            DebugLogger.LogInfo("Time taken to Rename baseline: " + label + " to: " + baselineWithNewlabel.BaselineLabel + " is: " +
                                 new DateTime(lngTicks).Minute + "Mins and " + new DateTime(lngTicks).Second + "secs.");

            DebugLogger.LogEnd("BaselineService", "RenameBaseline");
            return status;
        }

        /// <summary>
        /// Copies the selected work items from a source project into the target project. When
        /// asked, it also saves them as a new baseline bound to the opened source baseline. The
        /// CopyBaselineResult flags early exits for the parent-work-item check or an existing
        /// baseline file name. Otherwise it carries the copy log, the summary and any created
        /// baseline. Caught exceptions are logged, and the partly filled result is returned.
        /// </summary>
        public async Task<CopyBaselineResult> ReuseBaseline(CopyParam copyParam)
        {
            DebugLogger.LogStart("BaselineService", "ReuseBaseline");
            // The start time in ticks, used for the duration log at the end.
            var lngTicks = DateTime.Now.Ticks;
            var copyBaselineResult = new CopyBaselineResult();
            Baseline createdBaseline = null;
            try
            {
                BALCommon.LogRequestInfo();
                // TOKENKEY identifies the caller's session and cache entries, and targtoken is
                // passed to the source server lookup.
                string accessTokenKey = HttpContext.Current.Request.Headers["TOKENKEY"];
                string targTokenKey = HttpContext.Current.Request.Headers["targtoken"];
                // Convert.ToBoolean gives false when the header is missing and throws
                // FormatException for any text other than true or false; the catch below logs
                // that.
                var addHyperlink = Convert.ToBoolean(WebOperationContext.Current.IncomingRequest.Headers["AddHyperlinkinWorkItem"]);
                // The hyperlink arrives URL-encoded in a header and is decoded before it is passed
                // to baseline creation.
                var hyperlink = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["HyperLink"]);

                // This dictionary is passed empty under ProjectSetting; nothing in this method
                // fills it.
                IDictionary<string, object> projectSettings = new Dictionary<string, object>();

                // A session must exist for this token or the copy is skipped.
                WorkSpaceSession session = Global.TokenManager.GetSession(accessTokenKey);
                IPersistenceServer targetPersistenceSrver = BALCommon.GetPersistenceServer(null, null);
                // The source server is resolved from the source project guid and the target token,
                // while the target server uses the default lookup.
                IPersistenceServer sourcePersistenceSrver = BALCommon.GetPersistenceServer(copyParam.SourceProjectGuid, targTokenKey);

                // All four must be present; otherwise the method only logs and returns an empty
                // result.
                if (targetPersistenceSrver != null && targetPersistenceSrver.BaselinePersistance != null &&
                    session != null && sourcePersistenceSrver != null)
                {
                    IBaselineRepository sourceBaselineRepository = new BaselineRepository(sourcePersistenceSrver);
                    // The parent id is checked against the source repository before anything is
                    // copied.
                    bool IsValidParentWorkItem = sourceBaselineRepository.IsValidParentWorkItem(copyParam.ParentId);
                    // A true result ends the call at once: the flag is set in the result and no
                    // copy takes place.
                    if (IsValidParentWorkItem)
                    {
                        copyBaselineResult.InvalidParentWorkItem = IsValidParentWorkItem;
                        return copyBaselineResult;

                    }
                    // Past the early return this flag is always false.
                    copyBaselineResult.InvalidParentWorkItem = IsValidParentWorkItem;
                    bool isFileExists = false;
                    IBaselineRepository targetBaselineRepository = new BaselineRepository(targetPersistenceSrver);
                    // A root path of "/" is not prefixed, so the name is checked as given. Any
                    // other folder is joined with a slash, so "/Specs" and "B1" give "/Specs/B1".
                    if (copyParam.RelServerPath == "/")
                    {
                        isFileExists = targetBaselineRepository.IsFileExistsOnServer(copyParam.BaseLineComment);
                    }
                    else
                    {
                        var path = copyParam.RelServerPath + "/" + copyParam.BaseLineComment;
                        isFileExists = targetBaselineRepository.IsFileExistsOnServer(path);
                    }
                    // An existing file blocks the call only when a new baseline is to be created;
                    // a copy that makes no baseline goes ahead.
                    if ((copyParam.ShouldCreateBaseline) && (isFileExists))
                    {
                        copyBaselineResult.IsBaselineNameExists = true;
                        return copyBaselineResult;
                    }

                    // This is passed empty under ProjectCred.
                    Dictionary<string, object> projectCred = new Dictionary<string, object>();

                    if (targetPersistenceSrver != null)
                    {
                        // Maps each source work item id to the revision to copy.
                        Dictionary<int, int> workItemInfoCollection = new Dictionary<int, int>();
                        foreach (var selectedWi in copyParam.SelectedWIs)
                        {
                            int workItemId;
                            int revisionId;
                            // TryParse results are ignored, so ids that cannot be parsed become 0.
                            // Keys such as "7" and "07" both become 7, and the second Add then
                            // throws ArgumentException, which the catch logs.
                            int.TryParse(selectedWi.Key, out workItemId);
                            int.TryParse(selectedWi.Value, out revisionId);
                            workItemInfoCollection.Add(workItemId, revisionId);
                        }

                        // CopyBaseline gets all its inputs in this one string-keyed dictionary.
                        // Add throws on a repeated key, so each key here is written once.
                        var copyParams = new Dictionary<string, object>();
                        copyParams.Add("ProjectSetting", projectSettings);
                        copyParams.Add("ProjectCred", projectCred);
                        copyParams.Add("WorkItemInfoCollection", workItemInfoCollection);
                        copyParams.Add("LinkedItemTypeToCopy", copyParam.LinkedItemTypeToCopy);
                        copyParams.Add("LinkComments", copyParam.LinkComments);
                        copyParams.Add("ShouldCreateLinkWithSrcItem", copyParam.ShouldCreateLinkWithSrcItem);
                        copyParams.Add("ShouldCopyAttachment", copyParam.ShouldCopyAttachment);
                        copyParams.Add("ShouldCopyLinkedItem", copyParam.ShouldCopyLinkedItem);
                        copyParams.Add("PrefixTitle", copyParam.PrefixTitle);
                        copyParams.Add("PostfixTitle", copyParam.PostfixTitle);
                        copyParams.Add("Baseline.CopyBaseline.Field.Name", copyParam.ConfigurableWorkItemPropertyName);
                        copyParams.Add("Baseline.CopyBaseline.Field.Value", copyParam.ConfigurableWorkItemPropertyValue);
                        copyParams.Add("Baseline.CopyBaseline.WorkItem.Copy.LinkToSource.Relation.Name", copyParam.ConfigurableWorkItemLinkToSourceType);
                        copyParams.Add("sourceprojectname", copyParam.SourceProjectName);
                        copyParams.Add("targetprojectname", copyParam.TargetProjectName);
                        copyParams.Add("sourceprojectrootfolder", copyParam.SourceProjectRootFolder);
                        copyParams.Add("targetprojectrootfolder", copyParam.TargetProjectRootFolder);
                        copyParams.Add("sourceteamname", copyParam.SourceTeamName);
                        copyParams.Add("sourceteamguid", copyParam.SourceTeamGuid);
                        copyParams.Add("targetteamname", copyParam.TargetTeamName);
                        copyParams.Add("targetteamguid", copyParam.TargetTeamGuid);

                        copyParams.Add("sourceprojecturi", copyParam.SourceProjectUri);
                        copyParams.Add("targetprojecturi", copyParam.TargetProjectUri);
                        copyParams.Add("targetserveruri", copyParam.TargetServerUri);
                        copyParams.Add("sourceserveruri", copyParam.SourceServerUrl);

                        copyParams.Add("sourcecollectionname", copyParam.SourceCollectionName);
                        copyParams.Add("targetcollectionname", copyParam.TargetCollectionName);
                        // collectionName repeats the source collection name under a second key.
                        copyParams.Add("collectionName", copyParam.SourceCollectionName);

                        // This stays null when the source server has no baseline persistence or
                        // when GetBaseline returns null.
                        BAL.Baseline oopennedBaseline = null;
                        // Open baseline from source server
                        if (sourcePersistenceSrver.BaselinePersistance != null)
                        {
                            oopennedBaseline = sourceBaselineRepository.GetBaseline(copyParam.OpennedBaselineLabel);
                        }
                        // DateTime.MaxValue marks an unknown creation time. It is the value passed
                        // on when no baseline was opened or its date cannot be parsed.
                        var creationTime = DateTime.MaxValue;
                        if (oopennedBaseline != null)
                        {
                            // Parsing uses the invariant culture, so a slash-separated date is
                            // read month-first whatever the server culture is.
                            var canparse = DateTime.TryParse(oopennedBaseline.FileCreationDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out creationTime);
                            if (!canparse)
                            {
                                // A failed TryParse sets its output to DateTime.MinValue, so the
                                // value is reset to MaxValue here.
                                creationTime = DateTime.MaxValue;
                            }

                            DebugLogger.LogDebug("Baseline creation time parsed " + canparse.ToString() + ": string value: " + oopennedBaseline.FileCreationDateTime);
                            DebugLogger.LogDebug("Baseline creation time parsed " + canparse.ToString() + ": " + creationTime.ToString(CultureInfo.CurrentCulture));

                            //Attaching source baseline to oppened baseline to store present server information                            
                            oopennedBaseline.ServerUrl = copyParam.SourceServerUrl;
                            // These fields are overwritten from the request values, not taken from
                            // what the repository returned.
                            oopennedBaseline.ProjectName = copyParam.SourceProjectName;
                            oopennedBaseline.ProjectUri = copyParam.SourceProjectUri;
                            oopennedBaseline.RootFolder = copyParam.SourceProjectRootFolder;
                            oopennedBaseline.TeamName = copyParam.SourceTeamName;
                            oopennedBaseline.TeamGuid = copyParam.SourceTeamGuid;
                            oopennedBaseline.CollectionName = copyParam.SourceCollectionName;
                        }
                        // These entries are added whether or not a baseline was opened, so without
                        // one the copy step sees MaxValue and a null SourceBaseline.
                        copyParams.Add("OpennedBaselineCreationTime", creationTime);
                        copyParams.Add("SourceBaseline", oopennedBaseline);
                        copyParams.Add("AreaPath", copyParam.AreaPath);
                        copyParams.Add("IterationPath", copyParam.IterationPath);
                        copyParams.Add("WorkItemTagValue", copyParam.WorkItemTagValue);
                        copyParams.Add("ParentId", copyParam.ParentId);

                        // The default is Failed, so a copy that is skipped still falls into the
                        // failure branch below.
                        OperationResult operationResult =
                            new OperationResult(OperationStatusTypes.Failed);

                        // The copy runs from the source repository and writes to the target
                        // server, using the caller's access token.
                        if (targetPersistenceSrver.BaselinePersistance != null)
                        {
                            operationResult = await sourceBaselineRepository.CopyBaseline(copyParams,
                                                                                       targetPersistenceSrver, accessTokenKey
                                                                                       );
                        }
                        else
                        {
                            // Builds a failed result with an empty id list and an explanatory log,
                            // so the else branch below still fills the response log.
                            var copyResult = new CopyResult(new List<int>(), "", "Baseline Persistence is null");
                            operationResult = new OperationResult(OperationStatusTypes.Failed, copyResult);
                        }

                        // Success alone is not enough. Tag must be a CopyResult and
                        // SecondaryObject a dictionary mapping source ids to created elements,
                        // because both are read below.
                        if ((operationResult.OperationStatus == OperationStatusTypes.Success) &&
                                (operationResult.Tag is CopyResult) &&
                                operationResult.SecondaryObject is Dictionary<int, IServerElement>)
                        {
                            var copyResult = operationResult.Tag as CopyResult;
                            Dictionary<int, IServerElement> copiedWorkItemsInfo =
                                    operationResult.SecondaryObject as Dictionary<int, IServerElement>;
                            copyBaselineResult.Log = copyResult.Log;
                            copyBaselineResult.CopyResultSumary = copyResult.CopyResultSumary;
                            copyBaselineResult.InvalidParentWorkItem = false;
                            // Loads the details of the work items the copy created in the target
                            // project.
                            var workItemDetails = targetBaselineRepository.GetWorkItems(copyResult.CreatedWorkItems, true, true);
                            var workItemRevisionRelations = new WorkItemRevisionRelationCollection();
                            foreach (var wid in workItemDetails)
                            {
                                // Entries with an id of zero or less are skipped and get no
                                // revision relation.
                                if (wid.WorkItemId > 0)
                                {
                                    var wirel = new WorkItemRevisionRelation();
                                    // Finds the source id whose copied element has this target id.
                                    // SingleOrDefault throws if two sources point to one target,
                                    // and gives 0, converted to "0", when none does.
                                    var fkey = Convert.ToString(copiedWorkItemsInfo.Where(link => link.Value != null && link.Value.Id == wid.WorkItemId).Select(s => s.Key).SingleOrDefault());
                                    // Looks up the chosen revision by the source id as a string.
                                    // If nothing is found the result is null, which
                                    // Convert.ToInt32 turns into 0.
                                    var reversion = copyParam.SelectedWIs.Where(k => k.Key == fkey).Select(v => v.Value).SingleOrDefault();
                                    // When no selected detail has this source id, the update id is
                                    // null and is stored as 0 below.
                                    var updateId = copyParam.SelectedWorkItemDetails.Where(k => k.WorkItemId == fkey).Select(k => k.WorkItemUpdateId).FirstOrDefault();
                                    // For example, source 12 copied to target 40 with revision "3"
                                    // gives WorkItemId 12, RevisionId 3 and TargetWorkItemId 40.
                                    wirel.WorkItemId = Convert.ToInt32(fkey);
                                    wirel.RevisionId = Convert.ToInt32(reversion);
                                    // A blank string also gives 0, while a non-numeric id throws
                                    // and is logged by the catch.
                                    wirel.UpdateId = string.IsNullOrWhiteSpace(updateId) ? 0 : Convert.ToInt32(updateId);
                                    wirel.TargetWorkItemId = wid.WorkItemId;
                                    workItemRevisionRelations.Add(wirel);
                                }
                            }

                            // A baseline is created only when one was requested and at least one
                            // created work item was loaded.
                            if (copyParam.ShouldCreateBaseline && workItemDetails.Count > 0)
                            {
                                BAL.Baseline sourceBaseline = null;
                                // A second source baseline is loaded only when the opened one has
                                // a server path.
                                if (oopennedBaseline != null && (!string.IsNullOrEmpty(oopennedBaseline.RelServerPath)))
                                {
                                    sourceBaseline = sourceBaselineRepository.GetBaseline(copyParam.sourceBaseline.RelServerPath);
                                }
                                var shouldCreateLinkWithSrcItem = false;
                                // The flag is read back from the parameter dictionary, and a null
                                // value leaves it false.
                                if (copyParams != null && copyParams["ShouldCreateLinkWithSrcItem"] != null)
                                {
                                    shouldCreateLinkWithSrcItem = Convert.ToBoolean(copyParams["ShouldCreateLinkWithSrcItem"]);
                                }

                                // Creates the baseline in the target project from the loaded work
                                // items and their revision relations. It receives both the opened
                                // and the loaded source baseline, plus the hyperlink settings from
                                // the headers.
                                OperationResult operationResult2 = await targetBaselineRepository.CreateBaseLine(
                                            copyParam.BaseLineComment,
                                            copyParam.RelServerPath,
                                            copyParam.TargetServerUri,
                                            copyParam.TargetCollectionName,
                                            copyParam.TargetProjectUri,
                                            copyParam.TargetProjectRootFolder,
                                            copyParam.TargetTeamName,
                                            copyParam.TargetTeamGuid,
                                            copyParam.TargetProjectName,
                                            workItemDetails,
                                            workItemRevisionRelations,
                                            new BaselineProperties(),
                                            double.NaN,
                                            false,
                                            -1,
                                            string.Empty,
                                            string.Empty,
                                            oopennedBaseline,
                                            sourceBaseline,
                                            addHyperlink,
                                            hyperlink,
                                            true,
                                            shouldCreateLinkWithSrcItem,
                                            true,
                                            true);

                                // The remaining steps run only when creation succeeded; on failure
                                // the copy log already set is still returned.
                                if (operationResult2.OperationStatus == OperationStatusTypes.Success)
                                {
                                    // The created baseline is read from Tag; if Tag is not a
                                    // BAL.Baseline this gives null.
                                    createdBaseline = operationResult2.Tag as BAL.Baseline;
                                    copyBaselineResult.CreatedBaseline = createdBaseline;
                                    // Describes the new baseline with target-side location data so
                                    // that it can be bound to the source baseline.
                                    Web.Common.BaselineInfo newBaselineInfo = new Web.Common.BaselineInfo();
                                    newBaselineInfo.BaselineLabel = createdBaseline.BaselineLabel;
                                    newBaselineInfo.RelServerPath = createdBaseline.SourceControlFileItem.RelServerPath;
                                    newBaselineInfo.CreatedDate = createdBaseline.FileCreationDateTime;
                                    // The creator is the account logged in on the target server.
                                    newBaselineInfo.CreatedBy = targetPersistenceSrver.TfsLoggedInUserInfo.AccountName;
                                    newBaselineInfo.ServerUrl = copyParam.TargetServerUri;
                                    newBaselineInfo.ProjectUri = copyParam.TargetProjectUri;
                                    newBaselineInfo.ProjectName = copyParam.TargetProjectName;
                                    newBaselineInfo.RootFolder = copyParam.TargetProjectRootFolder;
                                    newBaselineInfo.TeamGuid = copyParam.TargetTeamGuid;
                                    newBaselineInfo.TeamName = copyParam.TargetTeamName;
                                    newBaselineInfo.CollectionName = copyParam.TargetCollectionName;
                                    // attaching target baseline with source baseline
                                    if (oopennedBaseline != null)
                                    {
                                        // Before binding, the opened baseline's server path is set
                                        // to the label it was opened by.
                                        oopennedBaseline.RelServerPath = copyParam.OpennedBaselineLabel;
                                        sourceBaselineRepository.BindBaselineWithBaseline(oopennedBaseline, newBaselineInfo);
                                    }
                                    if (createdBaseline == null)
                                    {
                                        DebugLogger.LogDebug("Baseline is null");
                                    }

                                    DebugLogger.LogInfo("Baseline: " + createdBaseline.BaselineLabel + " - Successfully created.");

                                    // The caller's cached work item list is dropped after new work
                                    // items have been created, in whichever cache mode is active.
                                    if (Global.EnableLoadBalancer)
                                    {
                                        RedisHelper.RemoveFromCache(accessTokenKey + " : WorkItemsPerUser");
                                    }
                                    else
                                    {
                                        Global.WorkItemsPerUser.Remove(accessTokenKey);
                                    }

                                    createdBaseline = operationResult2.Tag as Baseline;

                                    Dictionary<string, BaselinesCache> baselineDictionaryForCache = null;
                                    BaselinesCache allBaselinesCache;

                                    // This is the same lookup as in RenameBaseline: a deserialized
                                    // copy from RedisHelper, or the shared Global.AllBaselines
                                    // entry.
                                    if (Global.EnableLoadBalancer)
                                    {
                                        if (RedisHelper.KeyExist(accessTokenKey + " : Baseline"))
                                        {
                                            baselineDictionaryForCache = JsonConvert.DeserializeObject<Dictionary<string, BaselinesCache>>(RedisHelper.LoadFromCache(accessTokenKey + " : Baseline"));
                                            RedisHelper.SetKeyExpire(accessTokenKey + " : Baseline", TimeSpan.FromHours(24));
                                            allBaselinesCache = baselineDictionaryForCache[accessTokenKey];
                                        }
                                        else
                                        {
                                            allBaselinesCache = null;
                                        }
                                    }
                                    else
                                    {
                                        allBaselinesCache = Global.AllBaselines.ContainsKey(accessTokenKey) ? Global.AllBaselines[accessTokenKey] : null;
                                    }

                                    if (allBaselinesCache != null)
                                    {
                                        allBaselinesCache.LastAccessedTicks = DateTime.Now.Ticks;
                                        var projectBasedBaselines = allBaselinesCache.ProjectBasedBaselines;
                                        // The new baseline is appended to the project's existing
                                        // list, or a new list is started for that project.
                                        if (projectBasedBaselines.ContainsKey(targetPersistenceSrver.ServerSettings.Settings["SetProjectUri"].ToString()))
                                        {
                                            //Getting baseline list based ontarget project url
                                            var baselines = projectBasedBaselines[targetPersistenceSrver.ServerSettings.Settings["SetProjectUri"].ToString()];
                                            baselines.Add(createdBaseline);

                                            // Only the deserialized copy needs saving back; the
                                            // in-process entry was changed in place.
                                            if (Global.EnableLoadBalancer)
                                            {
                                                RedisHelper.SaveInCache(accessTokenKey + " : Baseline", JsonConvert.SerializeObject(baselineDictionaryForCache), TimeSpan.FromHours(24));
                                            }
                                        }
                                        else
                                        {
                                            var newBaselines = new BaselineCollection { createdBaseline };
                                            projectBasedBaselines.Add(targetPersistenceSrver.ServerSettings.Settings["SetProjectUri"].ToString(), newBaselines);

                                            if (Global.EnableLoadBalancer)
                                            {
                                                RedisHelper.SaveInCache(accessTokenKey + " : Baseline", JsonConvert.SerializeObject(baselineDictionaryForCache), TimeSpan.FromHours(24));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no cache entry for this token, a fresh entry is
                                        // built that holds only the new baseline. In load-balancer
                                        // mode it is saved as a one-token dictionary in place of
                                        // any stored value.
                                        var projectBasedBaselines = new Dictionary<string, BaselineCollection>();
                                        var newBaselines = new BaselineCollection { createdBaseline };
                                        projectBasedBaselines.Add(targetPersistenceSrver.ServerSettings.Settings["SetProjectUri"].ToString(), newBaselines);
                                        allBaselinesCache = new BaselinesCache();
                                        allBaselinesCache.LastAccessedTicks = DateTime.Now.Ticks;
                                        allBaselinesCache.ProjectBasedBaselines = projectBasedBaselines;
                                        if (Global.EnableLoadBalancer)
                                        {
                                            baselineDictionaryForCache = new Dictionary<string, BaselinesCache>();
                                            baselineDictionaryForCache.Add(accessTokenKey, allBaselinesCache);
                                            RedisHelper.SaveInCache(accessTokenKey + " : Baseline", JsonConvert.SerializeObject(baselineDictionaryForCache), TimeSpan.FromHours(24));

                                        }
                                        else
                                        {
                                            // Registers the new entry under the token in the
                                            // process-wide dictionary.
                                            Global.AllBaselines.Add(accessTokenKey, allBaselinesCache);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // On failure the log and summary are still returned when the result
                            // carries a CopyResult, including the missing-persistence result built
                            // above.
                            var copyResult = operationResult.Tag as CopyResult;
                            if (copyResult != null)
                            {
                                copyBaselineResult.Log = copyResult.Log;
                                copyBaselineResult.CopyResultSumary = copyResult.CopyResultSumary;
                            }
                        }
                    }
                }
                else
                {
                    // A missing server, session or baseline persistence leaves the result with
                    // only its default values.
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            lngTicks = DateTime.Now.Ticks - lngTicks;
            // Second is the seconds part of the elapsed time within its minute, so 75 seconds
            // gives 15.
            DebugLogger.LogInfo("Time taken to Reuse baseline (" + copyParam.SourceLabel + ") is: " +
                                 new DateTime(lngTicks).Second + "secs.");

            DebugLogger.LogEnd("BaselineService", "ReuseBaseline");
            // The result may be partly filled when an exception was caught after some fields were
            // set.
            return copyBaselineResult;
        }

        #endregion IBaselineService Members
    }
}
