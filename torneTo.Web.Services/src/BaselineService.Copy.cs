/*
 * Copies a set of selected source work items into a target project and can record them there as a
 * new baseline. The request's values are URL-decoded first. The method then builds the target
 * project settings and gets the target persistence server, either by looking it up or by creating
 * it and registering it on the session. It checks the parent item and the baseline name, and then
 * asks the source repository to copy. The map it gets back, from each source id to its target
 * element, is split into chunks of 50 and turned into work item infos and revision relations by
 * two batches of tasks. If a baseline is wanted, it is created, bound to the source baseline and
 * added to the per-token baseline cache, which lives in Redis or in memory.
 */
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.TFS;
using torneTo.Web.Services.OAuth;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Collections.Generic;
using System.Globalization;

namespace torneTo.Web.Services
{
    public partial class BaselineService : IBaselineService
    {
        /// <summary>
        /// Returns a CopyBaselineResult whose flags tell the caller which path it took.
        /// InvalidParentWorkItem or IsBaselineNameExists set means nothing was copied. Filled Log
        /// and CopyResultSumary fields report a copy attempt. CreatedBaseline is set only when a
        /// new baseline was stored. Any exception is logged and rethrown rather than returned.
        /// </summary>
        public async Task<CopyBaselineResult> CopyBaseline(CopyParam copyParam)
        {
            DebugLogger.LogStart("BaselineService", "CopyBaseline");
            // Start time in ticks; the finally block subtracts it from the current ticks to log
            // the duration, including on early returns and exceptions.
            long ticks = DateTime.Now.Ticks;
            CopyBaselineResult result = new CopyBaselineResult();
            // These locals are declared outside the try so that the cleanup task started in
            // finally can capture them and set them to null.
            torneTo.BAL.Baseline opennedBaseline = null;
            IBaselineRepository sourceBaselineRepository = null;
            IBaselineRepository targetBaselineRepository = null;
            WorkItemInfoCollection workItemInfos = null;
            IPersistenceServer targetPersistenceSrver = null;
            Dictionary<string, BaselinesCache> redisBaselineCache = null;
            Dictionary<string, BaselineCollection> projectBaselines = null;
            Dictionary<string, BaselineCollection> allProjectBaselines = null;
            BaselinesCache baselinesCache = null;
            // Created before the try and filled with string keys, each of which is added exactly
            // once. A second Add with the same key would throw ArgumentException, which is why
            // "connectedteamguid" is added in only one of the two branches below.
            IDictionary<string, object> targetProjSettings = new Dictionary<string, object>();
            try
            {
                // Labels, the comment and the source path arrive URL-encoded. sourceBaseline must
                // be non-null here, because its RelServerPath is read and written straight away.
                copyParam.BaseLineComment = HttpUtility.UrlDecode(copyParam.BaseLineComment);
                copyParam.OpennedBaselineLabel = HttpUtility.UrlDecode(copyParam.OpennedBaselineLabel);
                copyParam.SourceLabel = HttpUtility.UrlDecode(copyParam.SourceLabel);
                copyParam.sourceBaseline.RelServerPath = HttpUtility.UrlDecode(copyParam.sourceBaseline.RelServerPath);

                BALCommon.LogRequestInfo();
                // targtoken selects the user session. tokenkey becomes the access token key used
                // to name cache entries and is passed on to the repository calls.
                var targToken = HttpContext.Current.Request.Headers["targtoken"];
                var accessTokenKey = HttpContext.Current.Request.Headers["tokenkey"];
                // Convert.ToBoolean turns a missing header into false, but throws FormatException
                // for text that is not "true" or "false". That exception reaches the catch block
                // and is rethrown.
                var addHyperlink = Convert.ToBoolean(WebOperationContext.Current.IncomingRequest.Headers["AddHyperlinkinWorkItem"]);
                var hyperlink = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["HyperLink"]);
                // The target project URI, the target source folder and the targtoken header are
                // required. When any of them is null or empty, the request fails with HTTP 400 and
                // BadRequest_MissingRequiredParameters.
                if (string.IsNullOrEmpty(copyParam.TargetProjectUri) || copyParam.TargetProjectUri == null || string.IsNullOrEmpty(copyParam.TargetProjectSrcFolder) || string.IsNullOrEmpty(targToken))
                {
                    string paraError = string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey/SetServerUri/SetServerUri/SetServerUri");
                    DebugLogger.LogInfo(paraError);
                    throw new CustomWebServiceException(HttpStatusCode.BadRequest, paraError, WAStatusCode.BadRequest_MissingRequiredParameters);
                }

                string setServerUriId = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers.Get("SetServerUriId") ?? string.Empty);

                //SetServerUri
                targetProjSettings.Add("SetServerUri", copyParam.TargetServerUriCollectionName);
                targetProjSettings.Add("SetProjectUri", copyParam.TargetProjectUri);
                targetProjSettings.Add("SetServerUriId", copyParam.ServerUriId);
                // The root folder setting is derived from TargetProjectSrcFolder through
                // BALCommon.GetRootFolder rather than taken as given.
                targetProjSettings.Add("ScRootFolder", BALCommon.GetRootFolder(copyParam.TargetProjectSrcFolder));
                targetProjSettings.Add("applicationfolder", BALCommon.CONST_WEBACCESS_FOLDER);
                targetProjSettings.Add("connectedteamfolder", copyParam.TargetTeamName ?? string.Empty);
                targetProjSettings.Add("SetProjectName", copyParam.TargetProjectName);

                targetProjSettings.Add("collectionName", copyParam.TargetCollectionName);
                targetProjSettings.Add("collectionId", copyParam.TargetCollectionId);
                // The stakeholder flag is stored as the string "false", not as a bool.
                targetProjSettings.Add("isTfsUserStakeholder", "false");

                // The session found for targtoken supplies the user whose credentials are used for
                // both the target server connection and the copy.
                var session = Global.TokenManager.GetSession(targToken);
                // The server returned for these null arguments backs the source repository and the
                // cached lookup of the opened baseline.
                IPersistenceServer serverList = BALCommon.GetPersistenceServer(null, null, null);
                // The credentials map is reused twice: once to create the target persistence
                // server and once as "ProjectCred" in the copy parameters.
                Dictionary<string, object> parameters = BALCommon.GetCredentials(session.User);

                //set Connected Team Guid
                if (string.IsNullOrEmpty(copyParam.TargetTeamGuid))
                {
                    IServer currTeamServer = null;
                    var TargetServerResult = BALCommon.CreateServer(copyParam.TargetServerUri, session.User, false);
                    // A failed server creation aborts the request. The stored exception is
                    // rethrown when there is one; otherwise a server-error exception is thrown,
                    // with the result message appended right after the fixed text and no
                    // separator.
                    if (TargetServerResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        if (TargetServerResult.ExceptionObject == null)
                        {
                            string logstring = "Failed to Create Persistance Server";
                            if (!String.IsNullOrEmpty(TargetServerResult.Message))
                            {
                                logstring += TargetServerResult.Message;
                            }
                            DebugLogger.LogEnd("ServerService", "GetTeams");
                            throw new CustomWebServiceException(WAStatusCode.ServerError_UnknownException, logstring);
                        }
                        else
                        {
                            DebugLogger.LogEnd("ServerService", "GetTeams");
                            throw TargetServerResult.ExceptionObject;
                        }
                    }
                    else
                    {
                        currTeamServer = TargetServerResult.Tag as IServer;
                        // Guid.Parse throws FormatException when TargetCollectionId is not a GUID.
                        // The project URI is URL-decoded once more before the teams are queried.
                        TfsTeamCollection teamCollection = currTeamServer.GetTeamCollection(Guid.Parse(copyParam.TargetCollectionId), copyParam.TargetCollectionName, WebUtility.UrlDecode(copyParam.TargetProjectUri), copyParam.TargetProjectName);
                        // The target project must contain a team flagged IsDefaultTeam, because
                        // its TeamId is read without a null check.
                        TfsTeam defaulTeam = teamCollection.Find(t => t.IsDefaultTeam);
                        targetProjSettings.Add("connectedteamguid", defaulTeam.TeamId);
                    }
                }
                else
                {
                    targetProjSettings.Add("connectedteamguid", copyParam.TargetTeamGuid);
                }

                // A non-empty SourceProjectGuid means an existing persistence server is fetched
                // with it and the targtoken. Otherwise a new server is created from
                // targetProjSettings.
                if (!String.IsNullOrEmpty(copyParam.SourceProjectGuid))
                {
                    targetPersistenceSrver = BALCommon.GetPersistenceServer(copyParam.SourceProjectGuid, targToken);
                }
                else
                {
                    // On success, the new server is registered in the session's
                    // SecondaryConnectionInfo under its GUID. The GUID is also written back to
                    // copyParam.SourceProjectGuid so that the same request data can look it up
                    // later. Dictionary.Add throws if that GUID is already registered.
                    var createPersistenceServerResult = BALCommon.CreatePersistanceServer(targetProjSettings, parameters, accessTokenKey, false);
                    if (createPersistenceServerResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        targetPersistenceSrver = createPersistenceServerResult.Tag as IPersistenceServer;
                        if (targetPersistenceSrver != null)
                        {
                            if (session.SecondaryConnectionInfo == null)
                            {
                                session.SecondaryConnectionInfo = new Dictionary<string, IPersistenceServer>();
                            }
                            string targetProjGuid = targetPersistenceSrver.GUID.ToString();
                            session.SecondaryConnectionInfo.Add(targetProjGuid, targetPersistenceSrver);
                            copyParam.SourceProjectGuid = targetProjGuid;
                        }
                    }
                    else
                    {
                        // A failed creation is only logged. targetPersistenceSrver stays null, so
                        // the branch below logs "Persistance Server is Null." and returns the
                        // default result without copying.
                        if (createPersistenceServerResult.ExceptionObject == null)
                        {
                            DebugLogger.LogError(createPersistenceServerResult.Message);
                        }
                        else
                        {
                            DebugLogger.LogError(createPersistenceServerResult.ExceptionObject);
                        }
                        DebugLogger.LogInfo("Persistance Server is Null.");
                    }
                }

                sourceBaselineRepository = new BaselineRepository(serverList);
                targetBaselineRepository = new BaselineRepository(targetPersistenceSrver);
                // Copying needs the source server, its baseline persistence and the session. If
                // any of them is missing, only a log line is written and the empty result is
                // returned.
                if (serverList != null && serverList.BaselinePersistance != null && session != null)
                {
                    //check for root work item exists
                    bool isRootWorkItemExist = targetBaselineRepository.IsValidParentWorkItem(copyParam.ParentId);
                    // When IsValidParentWorkItem returns true, the method returns at once with
                    // InvalidParentWorkItem = true, and nothing is copied or created.
                    if (isRootWorkItemExist)
                    {
                        result.InvalidParentWorkItem = isRootWorkItemExist;
                        return result;
                    }
                    result.InvalidParentWorkItem = isRootWorkItemExist;

                    bool isFileExist = false;
                    // The name collision check looks at the baseline file path on the target. At
                    // the root "/", the path is just the comment. Otherwise it is folder + "/" +
                    // comment; for example, "/Baselines" and "Q1" give "/Baselines/Q1".
                    if (copyParam.RelServerPath == "/")
                    {
                        isFileExist = targetBaselineRepository.IsFileExistsOnServer(copyParam.BaseLineComment);
                    }
                    else
                    {
                        string filePath = copyParam.RelServerPath + "/" + copyParam.BaseLineComment;
                        isFileExist = targetBaselineRepository.IsFileExistsOnServer(filePath);
                    }

                    // An existing file blocks only a request that will create a baseline. Both
                    // operands are bools, so & gives the same result as &&. The secondary project
                    // GUID is returned as well, so the client can refer to the server registered
                    // above.
                    if (copyParam.ShouldCreateBaseline & isFileExist)
                    {
                        result.IsBaselineNameExists = true;
                        if (targetPersistenceSrver != null)
                            result.SecondaryProjectGuid = targetPersistenceSrver.GUID.ToString();
                        return result;
                    }

                    if (targetPersistenceSrver != null)
                    {
                        int workItemId = 0;
                        int workItemrevisionNumber = 0;
                        Dictionary<int, int> workItemnrevision = new Dictionary<int, int>();
                        // StrSelectedWIs is JSON mapping work item id strings to revision strings.
                        // The parsed dictionary is kept on copyParam because the relation tasks
                        // read revisions from it later.
                        copyParam.SelectedWIs = CommonUtility.Deserialize<Dictionary<string, string>>(copyParam.StrSelectedWIs);
                        foreach (var selectedWorkItem in copyParam.SelectedWIs)
                        {
                            // TryParse sets the out value to 0 when parsing fails, so a key that
                            // is not numeric is stored as 0. Two keys that resolve to the same
                            // int, such as "01" and "1" or two bad keys, make Add throw
                            // ArgumentException.
                            Int32.TryParse(selectedWorkItem.Key, out workItemId);
                            Int32.TryParse(selectedWorkItem.Value, out workItemrevisionNumber);
                            workItemnrevision.Add(workItemId, workItemrevisionNumber);
                        }

                        // This string-keyed bag is the whole input to the repository copy. The
                        // keys must match exactly what the copy reads.
                        IDictionary<string, object> copyParams = new Dictionary<string, object>();
                        copyParams.Add("ProjectSetting", targetProjSettings);
                        copyParams.Add("ProjectCred", parameters);
                        copyParams.Add("WorkItemInfoCollection", workItemnrevision);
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
                        copyParams.Add("targetcollectionname", copyParam.TargetCollectionName);
                        copyParams.Add("sourcecollectionname", copyParam.SourceCollectionName);
                        // The opened baseline comes from the cache by its label, adjusted by the
                        // caller's time zone offset. It may be null.
                        opennedBaseline = GetBaselineFromCache(copyParam.OpennedBaselineLabel, serverList, sourceBaselineRepository, copyParam.TimeZoneOffset);
                        // DateTime.MaxValue is passed on when there is no opened baseline or when
                        // its FileCreationDateTime does not parse. Parsing uses the invariant
                        // culture, so text written in another culture's format may fail.
                        DateTime createdDateTimeOfOpenedBaseline = DateTime.MaxValue;
                        if (opennedBaseline != null)
                        {
                            bool isParsed = DateTime.TryParse(opennedBaseline.FileCreationDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out createdDateTimeOfOpenedBaseline);
                            if (!isParsed)
                            {
                                createdDateTimeOfOpenedBaseline = DateTime.MaxValue;
                            }
                            DebugLogger.LogDebug("Baseline creation time parsed " + isParsed.ToString() + ": string value: " + opennedBaseline.FileCreationDateTime);
                            DebugLogger.LogDebug("Baseline creation time parsed " + isParsed.ToString() + ": " + createdDateTimeOfOpenedBaseline.ToString(CultureInfo.CurrentCulture));
                        }
                        copyParams.Add("OpennedBaselineCreationTime", createdDateTimeOfOpenedBaseline);
                        copyParams.Add("SourceBaseline", copyParam.sourceBaseline);
                        copyParams.Add("AreaPath", copyParam.AreaPath);
                        copyParams.Add("IterationPath", copyParam.IterationPath);
                        copyParams.Add("WorkItemTagValue", copyParam.WorkItemTagValue);
                        copyParams.Add("ParentId", copyParam.ParentId);

                        // When the target has no baseline persistence, a failed result carrying a
                        // CopyResult with a message is built. This lets the failure branch at the
                        // end copy that CopyResult's log and summary into the response.
                        OperationResult CopyBaselineResultFromTFS = new OperationResult(OperationStatusTypes.Failed);
                        if (targetPersistenceSrver.BaselinePersistance != null)
                        {
                            // The copy itself is awaited here. Its result carries a CopyResult in
                            // Tag and the source-to-target element map in SecondaryObject.
                            var copyBaselineResultFromTFS = await sourceBaselineRepository.CopyBaseline(copyParams, targetPersistenceSrver, accessTokenKey, false);
                            CopyBaselineResultFromTFS = copyBaselineResultFromTFS;
                        }
                        else
                        {
                            CopyResult baselineResult = new CopyResult(new List<int>(), "", "Baseline Persistence is null");
                            CopyBaselineResultFromTFS = new OperationResult(OperationStatusTypes.Failed, baselineResult);
                        }

                        // Success requires the status and both payload types. If any of them is
                        // wrong, the result goes to the failure branch, which copies only the log
                        // and summary. The map's keys are source work item ids and its values are
                        // the copied target elements; some values may be null or have Id 0.
                        if (CopyBaselineResultFromTFS.OperationStatus == OperationStatusTypes.Success && CopyBaselineResultFromTFS.Tag is CopyResult && CopyBaselineResultFromTFS.SecondaryObject is Dictionary<int, IServerElement>)
                        {
                            CopyResult copyBaselineResult = CopyBaselineResultFromTFS.Tag as CopyResult;
                            Dictionary<int, IServerElement> sourceTargetLink = CopyBaselineResultFromTFS.SecondaryObject as Dictionary<int, IServerElement>;
                            List<WebApiBaselineWorkItemInfo> webapiworkItemInfos = new List<WebApiBaselineWorkItemInfo>();
                            // result.WorkItemInfos refers to the same list that is filled after
                            // the tasks finish, so it fills in place.
                            result.WorkItemInfos = webapiworkItemInfos;
                            result.Log = copyBaselineResult.Log;
                            result.CopyResultSumary = copyBaselineResult.CopyResultSumary;
                            result.InvalidParentWorkItem = false;
                            // The map keys are split into chunks of 50 in enumeration order. For
                            // example, 120 entries give i = 0, 50 and 100, and ranges of 50, 50
                            // and 20. Keys.ToList() is rebuilt on each pass of the loop.
                            int chunkSize = 50;
                            List<List<int>> wiChunkslists = new List<List<int>>();
                            for (int i = 0; i < sourceTargetLink.Count; i += chunkSize)
                            {
                                wiChunkslists.Add(sourceTargetLink.Keys.ToList().GetRange(i, Math.Min(chunkSize, sourceTargetLink.Count - i)));
                            }
                            workItemInfos = new WorkItemInfoCollection();

                            List<Task> fetchWorkItemInfoTaskList = new List<Task>();

                            foreach (var wiChunksList in wiChunkslists)
                            {
                                // Each task builds its own collection, so no collection is written
                                // by two tasks at once. The tasks are created without being
                                // started and are handed to CommonUtility.RunTaskPool with the
                                // value 20.
                                Task<WorkItemInfoCollection> taskitemInfoColl = new Task<WorkItemInfoCollection>(() =>
                                {
                                    WorkItemInfoCollection infoCollection = new WorkItemInfoCollection();
                                    for (int sourceWiId = 0; sourceWiId < wiChunksList.Count; sourceWiId++)
                                    {
                                        int wiId = wiChunksList[sourceWiId];
                                        // Every chunk id comes from the map's keys, so the lookup
                                        // succeeds. Entries whose target element is null or has Id
                                        // 0 or less are skipped, so they don't appear in the
                                        // infos.
                                        if (sourceTargetLink.ContainsKey(wiId))
                                        {
                                            var targetWiServerElement = sourceTargetLink[wiId];
                                            if (targetWiServerElement != null)
                                            {
                                                if (targetWiServerElement.Id > 0)
                                                {
                                                    // A target item at revision 1 reports its created
                                                    // date, and any later revision reports its changed
                                                    // date. Both dates are formatted with the invariant
                                                    // culture.
                                                    string revisedDte = targetWiServerElement.Revision > 1 ? targetWiServerElement.ChangedDate.ToString(CultureInfo.InvariantCulture) : targetWiServerElement.CreatedDate.ToString(CultureInfo.InvariantCulture);

                                                    infoCollection.Add(new WorkItemInfo()
                                                    {
                                                        WorkItemId = targetWiServerElement.Id,
                                                        RevisionNumber = targetWiServerElement.Revision,
                                                        WorkItemUpdateId = targetWiServerElement.UpdateId,
                                                        WorkItemTitle = targetWiServerElement.Title,
                                                        WorkItemType = targetWiServerElement.Type,
                                                        RevisedDate = revisedDte,
                                                        State = targetWiServerElement.State,
                                                        AreaPath = targetWiServerElement.AreaPath,
                                                        Iteration = targetWiServerElement.IterationPath
                                                    });
                                                }
                                            }
                                        }
                                    }
                                    return infoCollection;
                                });
                                fetchWorkItemInfoTaskList.Add(taskitemInfoColl);
                            }
                            CommonUtility.RunTaskPool(fetchWorkItemInfoTaskList, 20).Wait();
                            // Results are merged in chunk order, not in completion order, so
                            // workItemInfos keeps the map's key order.
                            foreach (Task<WorkItemInfoCollection> fetchWorkItemInfoTask in fetchWorkItemInfoTaskList)
                            {
                                fetchWorkItemInfoTask.Wait();
                                var workItemInfoResult = fetchWorkItemInfoTask.Result;
                                workItemInfos.AddRange(workItemInfoResult);
                            }
                            // The infos are projected to the web API shape: RevisionNumber becomes
                            // RevisionId and Iteration becomes IterationPath. UpdateId and
                            // RevisedDate are not included.
                            webapiworkItemInfos.AddRange(workItemInfos.Select(info => new WebApiBaselineWorkItemInfo { WorkItemId = info.WorkItemId, RevisionId = info.RevisionNumber, WorkItemTitle = info.WorkItemTitle,
                                AreaPath = info.AreaPath, IterationPath = info.Iteration, WorkItemState = info.State, WorkItemType = info.WorkItemType }));

                            List<Task> fetchWorkItemRelationTaskList = new List<Task>();
                            foreach (var wiChunkslst in wiChunkslists)
                            {
                                // The second batch uses the same chunks and the same skip rules to
                                // pair each source id and its selected revision with the id of the
                                // target item it produced.
                                Task<WorkItemRevisionRelationCollection> workItemRevisionTask = new Task<WorkItemRevisionRelationCollection>(() =>
                                {
                                    WorkItemRevisionRelationCollection workItemColl = new WorkItemRevisionRelationCollection();
                                    for (int index = 0; index < wiChunkslst.Count; index++)
                                    {
                                        string convertedId;
                                        int wiId = wiChunkslst[index];
                                        IServerElement serverElement = null;
                                        if (sourceTargetLink.ContainsKey(wiId))
                                        {
                                            serverElement = sourceTargetLink[wiId];
                                            if (serverElement != null)
                                            {
                                                if (serverElement.Id > 0)
                                                {
                                                    WorkItemRevisionRelation newWorkItemCollection = new WorkItemRevisionRelation();
                                                    // This search scans the whole map again to find the
                                                    // key whose element has this Id, so the cost grows
                                                    // with the square of the item count. If two keys
                                                    // point to elements with the same Id,
                                                    // SingleOrDefault throws InvalidOperationException.
                                                    int targetWorkItemId = sourceTargetLink.Where(link => link.Value != null && link.Value.Id == serverElement.Id).Select(s => s.Key).SingleOrDefault();
                                                    convertedId = targetWorkItemId.ToString();
                                                    // The revision is looked up by the int's plain text
                                                    // form. A selected key such as "007" won't match,
                                                    // the lookup gives null, and Convert.ToInt32(null)
                                                    // turns that into revision 0.
                                                    string targetWorkItemRevision = copyParam.SelectedWIs.Where(k => k.Key == convertedId).Select(v => v.Value).SingleOrDefault();
                                                    newWorkItemCollection.WorkItemId = targetWorkItemId;
                                                    newWorkItemCollection.RevisionId = Convert.ToInt32(targetWorkItemRevision);
                                                    newWorkItemCollection.TargetWorkItemId = serverElement.Id;
                                                    workItemColl.Add(newWorkItemCollection);
                                                }
                                            }
                                        }
                                    }
                                    return workItemColl;
                                });
                                fetchWorkItemRelationTaskList.Add(workItemRevisionTask);
                            }
                            CommonUtility.RunTaskPool(fetchWorkItemRelationTaskList, 20).Wait();
                            // The relations are merged in chunk order, as the infos are. The
                            // result, witemProps, is passed to CreateBaseLine together with
                            // workItemInfos.
                            WorkItemRevisionRelationCollection witemProps = new WorkItemRevisionRelationCollection();
                            foreach (Task<WorkItemRevisionRelationCollection> fetchWorkItemRelationTask in fetchWorkItemRelationTaskList)
                            {
                                fetchWorkItemRelationTask.Wait();
                                var workItemRelationCollColl = fetchWorkItemRelationTask.Result;
                                witemProps.AddRange(workItemRelationCollColl);
                            }
                            // A baseline is created only when the caller asked for one and at
                            // least one target item with a positive Id came back.
                            if (copyParam.ShouldCreateBaseline && workItemInfos.Count > 0)
                            {
                                // sourceBaseline is stamped with the source location so that
                                // CreateBaseLine and the binding step both know where the copy
                                // came from.
                                copyParam.sourceBaseline.ServerUrl = copyParam.SourceServerUrl;
                                copyParam.sourceBaseline.ProjectUri = copyParam.SourceProjectUri;
                                copyParam.sourceBaseline.ProjectName = copyParam.SourceProjectName;
                                copyParam.sourceBaseline.RootFolder = copyParam.SourceProjectRootFolder;
                                copyParam.sourceBaseline.TeamGuid = copyParam.SourceTeamGuid;
                                copyParam.sourceBaseline.TeamName = copyParam.SourceTeamName;
                                copyParam.sourceBaseline.CollectionName = copyParam.SourceCollectionName;
                                if (opennedBaseline != null)
                                {
                                    // The direct link flag is taken from the opened baseline only
                                    // when that baseline was found; otherwise the flag received in
                                    // the request is kept.
                                    copyParam.sourceBaseline.IsDirectLinksExists = opennedBaseline.IsDirectLinksExists;
                                }
                                bool isSourceAsPredecessor = false;
                                // The value stored under "ShouldCreateLinkWithSrcItem" is reused
                                // here as isSourceAsPredecessor for the new baseline.
                                if (copyParams != null && copyParams["ShouldCreateLinkWithSrcItem"] != null)
                                {
                                    isSourceAsPredecessor = Convert.ToBoolean(copyParams["ShouldCreateLinkWithSrcItem"]);
                                }
                                // The new baseline is written to the target location, using the
                                // collected infos and relations as its content, and links back to
                                // both the source and the opened baseline.
                                var CreateBaselineResult = await targetBaselineRepository.CreateBaseLine(copyParam.BaseLineComment, copyParam.RelServerPath, copyParam.TargetServerUri, copyParam.TargetCollectionName, copyParam.TargetProjectUri,
                                                        copyParam.TargetProjectRootFolder, copyParam.TargetTeamName, copyParam.TargetTeamGuid, copyParam.TargetProjectName, workItemInfos,
                                                        witemProps, new BaselineProperties(), Double.NaN, false, -1, string.Empty, string.Empty, copyParam.sourceBaseline, opennedBaseline, addHyperlink, hyperlink, true, isSourceAsPredecessor, true, true);

                                if (CreateBaselineResult.OperationStatus == OperationStatusTypes.Success)
                                {
                                    var newBaseline = CreateBaselineResult.Tag as torneTo.BAL.Baseline;
                                    result.CreatedBaseline = newBaseline;
                                    result.InvalidParentWorkItem = false;
                                    Task sourceBaselineBindingTask = null;
                                    // targetBaseline describes the new baseline for the binding
                                    // call. CreatedBy is the account name of the user logged in to
                                    // the target server.
                                    var targetBaseline = new BaselineInfo();
                                    targetBaseline.BaselineLabel = newBaseline.BaselineLabel;
                                    targetBaseline.RelServerPath = newBaseline.SourceControlFileItem.RelServerPath;
                                    targetBaseline.CreatedDate = newBaseline.FileCreationDateTime;
                                    targetBaseline.CreatedBy = targetPersistenceSrver.TfsLoggedInUserInfo.AccountName;
                                    targetBaseline.ServerUrl = copyParam.TargetServerUri;
                                    targetBaseline.ProjectUri = copyParam.TargetProjectUri;
                                    targetBaseline.ProjectName = copyParam.TargetProjectName;
                                    targetBaseline.RootFolder = copyParam.TargetProjectRootFolder;
                                    targetBaseline.TeamGuid = copyParam.TargetTeamGuid;
                                    targetBaseline.TeamName = copyParam.TargetTeamName;
                                    targetBaseline.CollectionName = copyParam.TargetCollectionName;
                                    // Binding starts at once on its own task and runs while the
                                    // caches are updated. It is awaited at the end, so an
                                    // exception from it reaches the catch block and is logged and
                                    // rethrown.
                                    sourceBaselineBindingTask = new Task(() =>
                                    {
                                        sourceBaselineRepository.BindBaselineWithBaseline(copyParam.sourceBaseline, targetBaseline, true);
                                    });
                                    sourceBaselineBindingTask.Start();
                                    if (newBaseline == null)
                                    {
                                        DebugLogger.LogDebug("Baseline is null");
                                    }
                                    DebugLogger.LogInfo("Baseline: " + newBaseline.BaselineLabel + " - Successfully created.");
                                    // The per-user work item cache for this token is dropped. With
                                    // the load balancer this is the Redis key "<tokenkey> :
                                    // WorkItemsPerUser"; otherwise it is the in-memory entry.
                                    if (Global.EnableLoadBalancer)
                                    {
                                        RedisHelper.RemoveFromCache(accessTokenKey + " : WorkItemsPerUser");
                                    }
                                    else
                                    {
                                        Global.WorkItemsPerUser.Remove(accessTokenKey);
                                    }

                                    if (Global.EnableLoadBalancer)
                                    {
                                        // In Redis mode, "<tokenkey> : Baseline" holds JSON for a
                                        // dictionary that is keyed by the same token. Reading it
                                        // also pushes its expiry forward to 24 hours. The indexer
                                        // throws KeyNotFoundException if the JSON has no entry for
                                        // this token.
                                        if (RedisHelper.KeyExist(accessTokenKey + " : Baseline"))
                                        {
                                            redisBaselineCache = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, BaselinesCache>>(RedisHelper.LoadFromCache(accessTokenKey + " : Baseline"));
                                            RedisHelper.SetKeyExpire(accessTokenKey + " : Baseline", TimeSpan.FromHours(24));
                                            baselinesCache = redisBaselineCache[accessTokenKey];
                                        }
                                    }
                                    else
                                    {
                                        if (Global.AllBaselines.ContainsKey(accessTokenKey))
                                        {
                                            baselinesCache = Global.AllBaselines[accessTokenKey];
                                        }
                                    }
                                    // An existing cache is updated in place. The new baseline is
                                    // appended under the target's SetProjectUri setting, or a new
                                    // collection is started for that project. In Redis mode,
                                    // baselinesCache belongs to redisBaselineCache, so saving the
                                    // outer dictionary stores the change.
                                    if (baselinesCache != null)
                                    {
                                        baselinesCache.LastAccessedTicks = DateTime.Now.Ticks;
                                        allProjectBaselines = baselinesCache.ProjectBasedBaselines;
                                        if (allProjectBaselines.ContainsKey(targetPersistenceSrver.ServerSettings.Settings["SetProjectUri"].ToString()))
                                        {
                                            allProjectBaselines[targetPersistenceSrver.ServerSettings.Settings["SetProjectUri"].ToString()].Add(newBaseline);
                                            if (Global.EnableLoadBalancer)
                                            {
                                                RedisHelper.SaveInCache(accessTokenKey + " : Baseline", Newtonsoft.Json.JsonConvert.SerializeObject(redisBaselineCache), TimeSpan.FromHours(24));
                                            }
                                        }
                                        else
                                        {
                                            BaselineCollection baselines = new BaselineCollection();
                                            baselines.Add(newBaseline);
                                            allProjectBaselines.Add(targetPersistenceSrver.ServerSettings.Settings["SetProjectUri"].ToString(), baselines);
                                            if (Global.EnableLoadBalancer)
                                            {
                                                RedisHelper.SaveInCache(accessTokenKey + " : Baseline", Newtonsoft.Json.JsonConvert.SerializeObject(redisBaselineCache), TimeSpan.FromHours(24));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When there is no cache yet, one is created holding only
                                        // this project and this baseline. It is saved to Redis or
                                        // to Global.AllBaselines under the token.
                                        projectBaselines = new Dictionary<string, BaselineCollection>();
                                        BaselineCollection baselines = new BaselineCollection();
                                        baselines.Add(newBaseline);
                                        projectBaselines.Add(targetPersistenceSrver.ServerSettings.Settings["SetProjectUri"].ToString(), baselines);

                                        baselinesCache = new BaselinesCache();
                                        baselinesCache.LastAccessedTicks = DateTime.Now.Ticks;
                                        baselinesCache.ProjectBasedBaselines = projectBaselines;
                                        if (Global.EnableLoadBalancer)
                                        {
                                            redisBaselineCache = new Dictionary<string, BaselinesCache>();
                                            redisBaselineCache.Add(accessTokenKey, baselinesCache);
                                            RedisHelper.SaveInCache(accessTokenKey + " : Baseline", Newtonsoft.Json.JsonConvert.SerializeObject(redisBaselineCache), TimeSpan.FromHours(24));
                                        }
                                        else
                                        {
                                            Global.AllBaselines.Add(accessTokenKey, baselinesCache);

                                        }
                                    }
                                    // The binding task was assigned above, so this await always
                                    // runs on the success path and holds the response until
                                    // binding finishes.
                                    if (sourceBaselineBindingTask != null)
                                    {
                                        await sourceBaselineBindingTask;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // On a failed or malformed copy result, only the log and summary are
                            // passed back, and only when Tag is a CopyResult.
                            CopyResult copyBaselineStatus = CopyBaselineResultFromTFS.Tag as CopyResult;
                            if (copyBaselineStatus != null)
                            {
                                result.Log = copyBaselineStatus.Log;
                                result.CopyResultSumary = copyBaselineStatus.CopyResultSumary;
                            }
                        }
                    }
                    else
                    {
                        // The target server could not be obtained, so the result goes back with
                        // just InvalidParentWorkItem set to false.
                        DebugLogger.LogInfo("Persistance Server is Null.");
                    }
                }
                else
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and rethrown, so the caller gets the failure (a bad request
                // as 400) instead of the result fields set before it.
                DebugLogger.LogError(ex);
                throw;
            }
            finally
            {
                // The duration is truncated to whole seconds; for example, 25,000,000 ticks is 2.5
                // s and is logged as "2secs.".
                ticks = DateTime.Now.Ticks - ticks;
                DebugLogger.LogInfo("Time taken to copy baseline (" + copyParam.SourceLabel + ") is: " + (long)TimeSpan.FromTicks(ticks).TotalSeconds + "secs.");
                DebugLogger.LogEnd("BaselineService", "CopyBaseline");

                // The cleanup task captures the same variables as the method. Setting them to null
                // also affects the method's own copies, but result is not among them, so the
                // returned object is untouched. After 5 seconds, the task calls
                // GC.SuppressFinalize on this service and then forces a full garbage collection.
                Task disposeObject = new Task(() =>
                {
                    workItemInfos = null;
                    redisBaselineCache = null;
                    projectBaselines = null;
                    allProjectBaselines = null;
                    baselinesCache = null;
                    targetProjSettings = null;
                    copyParam = null;
                    if (targetBaselineRepository != null)
                    {
                        targetBaselineRepository = null;
                    }
                    Thread.Sleep(5000);
                    GC.SuppressFinalize(this);
                    GC.Collect();
                });
                disposeObject.Start();
            }
            // Reached after the success or failure branches. The early returns above also pass
            // through finally first, so they are timed and cleaned up in the same way.
            return result;
        }
    }
}
