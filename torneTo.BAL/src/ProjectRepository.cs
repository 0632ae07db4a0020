using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace torneTo.BAL
{
    /// <summary>
    /// Project / Server Element Repository
    /// </summary>
    public partial class ProjectRepository
    {
        #region Members

        // fields
        private ISourceControl mSourceControl;
        private IPersistenceServer mPersistenceServer;

        // constants
        private const string CONST_DESCRIPTION = "System.Description";
        private const string CONST_HTML = "html";
        private const string CONST_FIELD_STACK_RANK_REFERENCE = "Microsoft.VSTS.Common.StackRank";
        private const string CONST_FIELD_BACKLOG_PRIORITY_REFERENCE = "Microsoft.VSTS.Common.BacklogPriority";
        private const string CONST_SMARTNOTE_INSERTFILE_TAG = "smartnote insert file tag";
        private const string CONST_WORKITEM_PROPERTY_TITLE = "WorkItemTitle";
        private const string CONST_WORKITEM_PROPERTY_TYPE = "WorkItemType";
        private const string CONST_STRING_TYPE = "string";
        private const string CONST_WORKITEM_PROPERTY_REVISION = "WorkItemRev";
        private const string CONST_QUERY_GET_HTML_PROPERTIES = "SELECT[System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags] FROM WorkItems WHERE[System.Id] In(@Ids)";
        private const string CONST_ROLLBACK_TYPEOFROLLBACK_ALLFIELDS = "All fields";
        private const string CONST_ROLLBACK_TYPEOFROLLBACK_RICHTEXTFIELDS = "Title and all rich text fields";
        private const int CONST_MAX_PARALLELTHREADS = 5;
        private const int CONST_CHUNKSIZE_WORKITEM_FROM_QUERY = 500;
        private const string CONST_REF_NAME_TAG = "System.Tags";
        private const string CONST_REF_NAME_REMAINING_WORK = "Microsoft.VSTS.Scheduling.RemainingWork";
        private const string CONST_TEST_CASE_WI_TYPE = "Test Case";
        private const string CONST_PARENT_WI_LINK_TYPE = "Parent";
        private const string CONST_TESTED_BY_WI_LINK_TYPE = "Tests";
        private const string CONST_WI_LINK_COMMENT = "[SELLETEC] Link added from analysis tab.";
        private const string CONST_WI_ATTACHMENT_IMAGE_FILE_EXTENSION = "Png";
        private const string CONST_MSG_FAILED_TO_CREATE_WI = "Failed to create new work item on server";
        private const string CONST_FILE_GUID = "FileNameGuid";
        private const string CONST_WORK_ITEM_TREE_QUERY_WITH_IDS = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags] FROM WorkItemLinks WHERE ([Source].[System.TeamProject] = @project  AND  [Source].[System.WorkItemType] <> ''  AND  [Source].[System.Id] IN (@Ids)) And ([System.Links.LinkType] = 'System.LinkTypes.Hierarchy-Forward') And ([Target].[System.WorkItemType] <> ''  AND  [Target].[System.Id] IN (@Ids)) @OrderBy mode(Recursive)";
        private const string CONST_PARENT_WORKITEM_INFO = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags] FROM WorkItemLinks WHERE ([Source].[System.WorkItemType] <> ''  AND  [Source].[System.Id] IN (@Ids)) And ([System.Links.LinkType] = 'System.LinkTypes.Hierarchy-Reverse') And ([Target].[System.WorkItemType] <> '') ORDER BY [System.Id] mode(MustContain)";
        private const string CONST_WORK_ITEM_TREE_QUERY_WITH_IDS_ORDER_BY = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags] FROM WorkItemLinks WHERE ([Source].[System.TeamProject] = @project  AND  [Source].[System.WorkItemType] <> ''  AND  [Source].[System.Id] IN (@Ids)) And ([System.Links.LinkType] = 'System.LinkTypes.Hierarchy-Forward') And ([Target].[System.WorkItemType] <> ''  AND  [Target].[System.Id] IN (@Ids)) @OrderBy";
        private const string CONST_GET_WORKITEMINFO_COLLECTION_QRYSTR = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.State], [System.AreaPath], [System.IterationPath], [System.Tags] FROM WorkItems WHERE [System.Id] in (@wIDs)";
        #endregion

        #region Project Constructor/Destructor/Initialization

        /// <summary>
        /// Initializes a new instance of the ProjectRepository class.
        /// </summary>
        public ProjectRepository(IPersistenceServer persistenceServer)
        {
            mPersistenceServer = persistenceServer;
        }

        /// <summary>
        /// Gets the work items layouts for work items.
        /// </summary>
        /// <param name="workItemTypes">List of work item types</param>
        /// <param name="accessTokenKey">AccessToken key</param>
        /// <param name="withPagesInfo">Whether the pages info of the document has to be read.</param>
        /// <returns>Dictionary with the key as work item type name and the value as WorkItemLayoutInfo.</returns>
        public Dictionary<string, WorkItemLayoutInfo> GetWorkItemsLayoutInfos(List<string> workItemTypes,
            string accessTokenKey, bool withPagesInfo = false)
        {
            DebugLogger.LogStart($"{nameof(ProjectRepository)}", $"{nameof(GetWorkItemsLayoutInfos)}");
            Dictionary<string, WorkItemLayoutInfo> workItemLayoutInfos =
                mPersistenceServer.GetWorkItemsLayoutInfos(workItemTypes, accessTokenKey, withPagesInfo);
            DebugLogger.LogEnd($"{nameof(ProjectRepository)}", $"{nameof(GetWorkItemsLayoutInfos)}");
            return workItemLayoutInfos;
        }

        #region Report:Load Hierarchy
        /// <summary>
        /// Gets the links recursive hierarchy structure.
        /// </summary>
        /// <param name="workItemInfos">The work item infos - root workitems.</param>
        /// <param name="creationTime">The creation time.</param>
        /// <param name="module">The module.</param>
        /// <returns>
        /// The workitem parameters container.
        /// </returns>
        public GetWorkItemParametersContainer GetLinksHierarchy(WorkItemInfoCollection workItemInfos, DateTime creationTime, string module)
        {
            // Link lookups compare against this instant in UTC, so a local creationTime is
            // converted once here rather than per link.
            DateTime creationDateTime = creationTime.ToUniversalTime();
            GetWorkItemParametersContainer getWorkItemParametersContainer = new GetWorkItemParametersContainer();
            ReportWorkItemParametersCollection workItemParametersCollection = new ReportWorkItemParametersCollection();
            GetWorkItemParameters getWorkItemParameters = null;
            // Each root item takes two slots, its recorded revision then that revision plus one,
            // so both arrays are twice the input count. For 3 roots, the arrays hold 6 entries in
            // the pairs (id, rev) and (id, rev+1).
            int[] workItemIdsTotal = new int[workItemInfos.Count * 2];
            int[] workItemRevisions = new int[workItemInfos.Count * 2];
            int workItemIndex = 0;

            //Get both wi's rev number and latest wi's rev number
            foreach (WorkItemInfo workItemInfo in workItemInfos)
            {
                int wiId = workItemInfo.WorkItemId;
                int wiRevision = workItemInfo.RevisionNumber;
                workItemIdsTotal[workItemIndex] = wiId;
                workItemRevisions[workItemIndex] = wiRevision;
                workItemIndex++;

                workItemIdsTotal[workItemIndex] = wiId;
                workItemRevisions[workItemIndex] = wiRevision + 1;
                workItemIndex++;
            }

            //Get workitems ItemsInBatch
            List<object> workItemsTask = GetWorkItemsTask(workItemIdsTotal, workItemRevisions).Result;
            StringBuilder processedWorkItemsBuilder = new StringBuilder();
            foreach (IServerElement workItem in workItemsTask)
            {
                int linkedItemsCount = 0;
                getWorkItemParameters = new GetWorkItemParameters();
                getWorkItemParameters.WorkItemId =  workItem.Id.ToString();
                // The revision reported is the one recorded in the input info, not the revision of
                // the fetched element. If an id is not in workItemInfos, matchedInfo is null and
                // the next line throws.
                var matchedInfo = workItemInfos.Find(info => info.WorkItemId == workItem.Id);
                getWorkItemParameters.RevisionId = matchedInfo.RevisionNumber.ToString();
                // The builder holds visited ids joined by "-", for example "12-40-". Splitting and
                // testing whole tokens stops id 4 from matching inside 40. Each id is expanded
                // once, even if the fetch returns it again.
                if (!processedWorkItemsBuilder.ToString().Split('-').Contains(workItem.Id.ToString()))
                {
                    processedWorkItemsBuilder.Append(workItem.Id.ToString()).Append("-");
                    int[] linkWorkItemIds = null;
                    int[] linkWorkItemRevisions = null;
                    // to get link's rev number and link's latest wi's rev number
                    List<LinkInfo> wiLinkCollection = this.GetWorkItemLinkInfoCollection(workItem, creationDateTime, module);
                    if (wiLinkCollection.Count > 0)
                    {
                        // containing both wi id & wi id with latest wi's rev number 
                        linkWorkItemIds = new int[wiLinkCollection.Count * 2];
                        // containing both wi's revnumber & wi's revnumber+1
                        linkWorkItemRevisions = new int[wiLinkCollection.Count * 2];
                        int index = 0;
                        for (int i = 0; i < wiLinkCollection.Count; i++)
                        {
                            LinkInfo link = wiLinkCollection[i];
                            //adding only link wi's which is under recieved hierarchy
                            if (workItemIdsTotal.Contains(link.RelatedWorkItemId))
                            {
                                //adding linked wi id
                                linkWorkItemIds[index] = link.RelatedWorkItemId;
                                var wi = workItemInfos.Find(item => item.WorkItemId == link.RelatedWorkItemId);
                                linkWorkItemRevisions[index] = wi.RevisionNumber;
                                index++;
                                linkWorkItemIds[index] = link.RelatedWorkItemId;
                                linkWorkItemRevisions[index] = wi.RevisionNumber + 1;
                                index++;
                            }
                        }
                    }

                    // The arrays are non-null whenever any link exists, even if none passed the
                    // filter. In that case recursion still runs with all-zero entries.
                    if (linkWorkItemIds != null && linkWorkItemIds.Length > 0)
                    {
                        // linkedItemsCount is incremented before the recursive call and passed by
                        // ref, so the callee sees the count including this level.
                        linkedItemsCount++;
                        GetLinksHierarchyRecursive(linkWorkItemIds, linkWorkItemRevisions, workItemInfos, getWorkItemParameters, ref linkedItemsCount,
                            workItem.Id, processedWorkItemsBuilder, creationDateTime, module);
                    }

                    workItemParametersCollection.Add(getWorkItemParameters);
                }
            }

            getWorkItemParametersContainer.ListForGetWorkItem = workItemParametersCollection;
            return getWorkItemParametersContainer;
        }
        #endregion
        /// <summary>
        /// Gets the smart report html by query string.
        /// </summary>
        /// <param name="queryText">The query text.</param>
        /// <param name="reportPath">The report path.</param>
        /// <param name="cssPath">Gets the css path.</param>
        /// <param name="workItemUrl">The work item URL.</param>
        /// <param name="getHtml">get html</param>
        /// <param name="isAllowedTestApiWork">true/false.</param>
        /// <param name="testConfiguration">Pass the Test configuration</param>
        /// <returns>The export result.</returns>
        public ExportFileResult GetSmartReportHtmlByQueryString(string queryText,
            string reportPath, string cssPath, string workItemUrl, bool getHtml, bool isAllowedTestApiWork, float tzoffset, string testConfiguration)
        {
            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(GetSmartReportHtmlByQueryString)}:: Start");
            string reportHtml = string.Empty;
            ExportFileResult exportResult = new ExportFileResult();
            ExportFilePathResult exportFilePathResult = new ExportFilePathResult();
            try
            {
                IServerElementBase[] rootWorkItems;
                List<int> wiIds = new List<int>();
                SmartReportUtility smartReportUtility = new SmartReportUtility(mPersistenceServer);
                //VirtualWorkItemDefinition gets the hierarchy even if its single attribute is used in the report.
                VirtualWorkItemDefinition virtualWorkItemDefinition = smartReportUtility.GetWorkItemHirarchyFromReportPart(reportPath, true, testConfiguration);
                // This pass only collects ids for the virtual-item fetch. It runs even when the
                // else branch then re-runs the query itself.
                foreach (IServerElementBase workItem in mPersistenceServer.ServerElements.GetByQuery(queryText, true, true, 0, true))
                {
                    wiIds.Add(workItem.Id);
                }
                // The virtual-item path is used only when a report hierarchy exists, test API work
                // is allowed, and the definition passes the test API check. In every other case
                // the query is run directly.
                if (virtualWorkItemDefinition != null && isAllowedTestApiWork && BalCommonUtility.IsValidationForTestApi(mPersistenceServer, virtualWorkItemDefinition))
                {
                    // No need to use the virtual info for fetching Test Attributes.
                    // Because, irrespective of the single/multi value mapping, it always fetches from latest rev link info of attached test cases of each of the wis and its equivalent revision link info of more than one wis. its also fetch mapped chield result of the parent wis

                    var virtualWi = mPersistenceServer.ServerElements.GetVirtualItems(virtualWorkItemDefinition, wiIds, false);
                    rootWorkItems = virtualWi.ToArray();
                }
                else
                {
                    // no virtual info is necesaary
                    rootWorkItems = mPersistenceServer.ServerElements.GetByQuery(queryText, false, true);
                }
                reportHtml = smartReportUtility.GetSmartSectionHtml(smartReportUtility, reportPath, cssPath, rootWorkItems, workItemUrl, FileType.Word, false, false, tzoffset);
                // HTML-only callers return before any document generation or image handling.
                if (getHtml)
                {
                    exportResult = new ExportFileResult() { Success = true, Html = reportHtml };
                    return exportResult;
                }
                ImageHandler imageHandler = new ImageHandler(mPersistenceServer);
                string tempImagesGuid = Guid.NewGuid().ToString();
                // Images are rewritten into temporary files under a fresh GUID so that concurrent
                // exports do not share files. They are removed in the background once the bytes
                // exist, and the result does not wait for that cleanup.
                var bytes = BalCommonUtility.GenerateDocumentFromChunksHtml(imageHandler.EditWorkItemImageHtml(reportHtml, false, true, tempImagesGuid), exportFilePathResult, mPersistenceServer);
                Task.Run(() => imageHandler.RemoveTempImages(tempImagesGuid));
                exportResult = new ExportFileResult() { FileBytes = bytes, Success = true, Html = reportHtml, FilesPath = exportFilePathResult };
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                // Fault exceptions already wrapped are thrown as-is so not to loose their information and symantics. 
                // Fault exceptions thrown are wrapped for title, url and download buttons
                throw ex;
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
                ExceptionDetails exceptionDetails = new ExceptionDetails();
                exceptionDetails.Status = (int)WAStatusCode.InternalError;
                DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(GetSmartReportHtmlByQueryString)}::End");
                // It consists of code which is sent as http repsonse in case of exception  to client
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(GetSmartReportHtmlByQueryString)}:: End");
            return exportResult;
        }

        /// <summary>
        /// Gets the work items tasks.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <param name="revisions">The revisions.</param>
        /// <returns> </returns>
        public async Task<List<Object>> GetWorkItemsTask(int[] ids, int[] revisions)
        {
            List<Object> workItemsObjects = new List<Object>();
            /*10 is the max number of ids that can be obtained from GetItemsInBatch using a single request
             * There is also url size limitation for query string with max chars 2000.In case of multiple repeating ids,
             * only one id is picked from the list to generate unique url as TFS does not allow duplicate ids in items
             * query and server returns "The document body is larger than the specified limit before decompression."
             * exception.*/
            List<List<int>> spIds = Utility.SplitCollectionIntoChunks<int>(ids.ToList(), 10);
            List<List<int>> spIdRevisions = Utility.SplitCollectionIntoChunks<int>(revisions.ToList(), 10);
            List<Task<List<object>>> tasks = new List<Task<List<object>>>();
            for (int i = 0; i < spIds.Count; i++)
            {
                int[] workItemIdsList = spIds[i].ToArray();
                int[] workItemRevisionsList = spIdRevisions[i].ToArray();

                // Each chunk runs on its own started task, with no limit on concurrency. 30 ids
                // give 3 tasks running at once.
                Task<List<object>> task =
                    new Task<List<object>>(() => this.GetWorkItems(workItemIdsList, workItemRevisionsList));
                task.Start();
                tasks.Add(task);
            }

            // Results are awaited in the order the tasks were created, not in the order they
            // finish. This keeps the output in chunk order.
            foreach (Task<List<object>> taskResult in tasks)
            {
                List<Object> objs = await taskResult;
                workItemsObjects.AddRange(objs);
            }

            return workItemsObjects;
        }

        /// <summary>
        /// Gets the work items.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <param name="revisions">The revisions.</param>
        /// <returns></returns>
        public List<Object> GetWorkItems(Int32[] ids, Int32[] revisions)
        {
            List<Object> workItemsObjects = new List<Object>();
            // Results are expected in request order, alternating: an even index is the recorded
            // revision and the next odd index is revision+1. Only odd positions are examined, so
            // each pair yields at most one element.
            List<object> result = this.GetCoreWorkItems(ids.ToList(), revisions.ToList()).Tag as List<object>;
            if (result != null && result.Count > 0)
            {
                for (int i = 0; i < result.Count; i++)
                {
                    List<int> previousWorkItemIds = new List<int>();
                    IServerElement wi = result[i] as IServerElement;
                    // i+1 even means i is odd, the revision+1 slot. If that revision exists, it is
                    // returned as is.
                    if ((i + 1) % 2 == 0)
                    {
                        /*if latest revision itself is deleted then we get null for work item((i + 1) % 2 == 0), 
                         * and for non-null workitem(i % 2 == 0),so we do isdelete flag individually
                         * And also revision of deleted workitem found we get in next call*/
                        if (wi == null)
                        {
                            IServerElement earlierWi = result[i - 1] as IServerElement;
                            if (earlierWi != null)
                            {
                                previousWorkItemIds.Add(earlierWi.Id);
                                var workItem = this.GetCoreWorkItems(previousWorkItemIds, null).Tag as List<object>;
                                // workItem is not null-checked before Count. A null Tag from the
                                // refetch would throw here.
                                if (workItem.Count > 0 && workItem[0] != null)
                                {
                                    workItemsObjects.Add(workItem[0]);
                                }
                            }
                        }
                        else
                        {
                            workItemsObjects.Add(wi);
                        }
                    }
                }
            }
            return workItemsObjects;
        }
        #region IsWorkItemDescriptionReadOnly

        /// <summary>
        /// Determines whether the work item description is read-only.
        /// </summary>
        /// <param name="workItemId">The work item id.</param>
        /// <returns><c>true</c> if the work item description is read-only; otherwise, <c>false</c>.</returns>
        public bool IsWorkItemDescriptionReadOnly(string workItemId)
        {
            DebugLogger.LogStart($"{nameof(ProjectRepository)}", $"{nameof(IsWorkItemDescriptionReadOnly)}");
            bool isReadOnly = false;
            try
            {
                var workItem = this.mPersistenceServer.ServerElements[workItemId] as IServerElement;
                if (workItem == null)
                {
                    Utility.Log(LogLevel.Error,
                        string.Format("{0} not found.Either it is deleted or renamed",
                            "Server Element(" + workItemId + ")"));
                }
                else
                {
                    // Syncs to the latest revision first, so editability reflects the current
                    // server state rather than a cached copy. A missing id or any exception gives
                    // false, meaning editable.
                    workItem.SyncToLatest();
                    if (workItem.Properties[CONST_DESCRIPTION].IsEditable == false)
                    {
                        isReadOnly = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd($"{nameof(ProjectRepository)}", $"{nameof(IsWorkItemDescriptionReadOnly)}");
            return isReadOnly;
        }
        #endregion

        #region GetWorkItemsByRevisions

        /// <summary>
        /// Gets the work items by revisions.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <param name="revisions">The revisions.</param>
        /// <returns>List of work items</returns>
        public List<IServerElement> GetWorkItemsByRevisions(int[] ids, int[] revisions)
        {
            DebugLogger.LogStart($"{nameof(ProjectRepository)}", $"{nameof(GetWorkItemsByRevisions)}");
            List<IServerElement> workItems =
                this.mPersistenceServer.ServerElements.GetItemsInBatchAsync(ids, revisions, true, true, true).Result;
            DebugLogger.LogEnd($"{nameof(ProjectRepository)}", $"{nameof(GetWorkItemsByRevisions)}");
            return workItems;
        }
        #endregion

        #region GetWorkItemFromQuery

        /// <summary>
        /// Gets the work items from query.
        /// </summary>
        /// <param name="wids">The wids.</param>
        /// <param name="inputInfoCollection">The input info collection.</param>
        /// <param name="withPagesInfo">To populate page info also using "PageLayout" handler.</param>
        /// <returns> </returns>
        public WorkItemInfoCollection GetWorkItemFromQuery(List<int> wids, WorkItemInfoCollection inputInfoCollection = null, bool withPagesInfo = false, bool shouldGetUpdateId = false, bool useCacheUpdates = true, bool unsortedWorkItem = false)
        {
            DebugLogger.LogStart($"{nameof(ProjectRepository)}", "GetWorkItemFromQuery");
            WorkItemInfoCollection workItemCollection = new WorkItemInfoCollection();
            WorkItemInfoCollection sortedWorkItemInfoCollection = new WorkItemInfoCollection();
            List<Task<WorkItemInfoCollection>> workItemTasks = new List<Task<WorkItemInfoCollection>>();

            //Maximum number of work item obtainable in single API GetItemsInBatch is 500, that is massive 100 times better performance from fetching single work item.
            int workItemChunkSize = CONST_CHUNKSIZE_WORKITEM_FROM_QUERY;
            int totalWorkItemCount = wids.Count;
            var workItemChunks = new List<int[]>();
            var start = 0;
            // Splits wids into consecutive chunks of at most 500. For 1,203 ids this gives chunks
            // of 500, 500 and 203. An empty list produces no chunks and an empty result.
            while (start < totalWorkItemCount)
            {
                var chunk = wids.GetRange(start, Math.Min(workItemChunkSize, (wids.Count - start)));
                workItemChunks.Add(chunk.ToArray());
                start = start + workItemChunkSize;
            }
            for (int j = 0; j < workItemChunks.Count; j++)
            {
                int[] currChunk = workItemChunks[j];
                // Tasks are created unstarted. RunTaskPool below starts them with at most 5
                // running at once.
                Task<WorkItemInfoCollection> workItemTask = new Task<WorkItemInfoCollection>(() =>
                {
                    WorkItemInfoCollection workItems = null;
                    IServerElementBase[] iworkItems = null;
                    // The chunk's ids are joined into the IN list as plain integers, so this text
                    // substitution needs no quoting.
                    var ids = string.Join(
                        ",",
                        currChunk.Select(n => n.ToString()).ToArray());
                    string serversideItemQry = CONST_GET_WORKITEMINFO_COLLECTION_QRYSTR.Replace("@wIDs", $"{ids}");

                    iworkItems = this.mPersistenceServer.ServerElements.GetByQuery(serversideItemQry, true, true, shouldGetUpdateID: shouldGetUpdateId, useCacheUpdates: useCacheUpdates);
                    if (iworkItems == null || iworkItems.Length == 0)
                    {
                        DebugLogger.LogError("Server element is Null");
                        // An empty or failed chunk returns null rather than throwing. The merge
                        // loop skips nulls, so missing items simply do not appear.
                        return null;
                    }

                    workItems = new WorkItemInfoCollection();
                    List<string> names = new List<string>();

                    BalCommonUtility.GetAssignedToNamesFromWorkitems(iworkItems, names);
                    List<TfsUserInfo> users = this.mPersistenceServer.GetTfsUsersByDisplayNames(names.ToArray());
                    BalCommonUtility.ConvertToWorkItemInfo(iworkItems, workItems, users, inputInfoCollection, ServerElementFetchLevel.Tags, withPagesInfo, this.mPersistenceServer, true, true);

                    return workItems;

                });
                workItemTasks.Add(workItemTask);
            }

            // Waits for every chunk. A chunk that throws surfaces here as an AggregateException.
            CommonUtility.RunTaskPool(workItemTasks.Cast<Task>(), CONST_MAX_PARALLELTHREADS).Wait();

            foreach (Task<WorkItemInfoCollection> t in workItemTasks)
            {
                WorkItemInfoCollection wis = t.Result;
                if (wis != null)
                {
                    workItemCollection.AddRange(wis);
                }
            }
            // Despite the flag's name, this reorders the merged results back into the order of
            // wids. IndexOf makes the cost O(n²) for large lists. This branch returns early and
            // skips the end log.
            if (unsortedWorkItem)
            {
                List<WorkItemInfo> sortedList = workItemCollection.OrderBy(wi => wids.IndexOf(wi.WorkItemId)).ToList();
                sortedWorkItemInfoCollection.AddRange(sortedList);
                return sortedWorkItemInfoCollection;
            }
            DebugLogger.LogEnd($"{nameof(ProjectRepository)}", "GetWorkItemFromQuery");
            return workItemCollection;
        }
        #endregion

        #region GetWorkItemPropertiesData
        /// <summary>
        /// Extract work items property collection
        /// </summary>
        /// <param name="workItemProperties">The work item properties.</param>
        /// <returns>
        /// Dictionary of work items properties with key as workitem id and value as workitem properties collection list.
        /// </returns>
        public Dictionary<int, WorkItemPropertiesCollection> GetWorkItemPropertiesData(string workItemProperties)
        {
            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(GetWorkItemPropertiesData)}(): Start");
            Dictionary<int, WorkItemPropertiesCollection> wisProperties = new Dictionary<int, WorkItemPropertiesCollection>();
            JArray workItemPropertiesArray = null;
            if (!string.IsNullOrEmpty(workItemProperties))
            {
                // Anything other than a top-level JSON array leaves this null, and the result is
                // empty. Malformed JSON throws here, outside the try.
                workItemPropertiesArray = JsonConvert.DeserializeObject(workItemProperties) as JArray;
            }

            try
            {
                if (workItemPropertiesArray != null && workItemPropertiesArray.Count > 0)
                {
                    foreach (JToken jwi in workItemPropertiesArray)
                    {
                        // Each element must be an object with an int "Id" and an array
                        // "properties". On the first malformed element, or a duplicate Id
                        // (Dictionary.Add throws), the exception is caught and logged. Whatever
                        // was added before that element is still returned.
                        JObject jcurrentWi = (JObject)jwi;

                        int workItemId = jcurrentWi["Id"].Value<int>();
                        WorkItemPropertiesCollection workItemPropertiesCollection =
                            jcurrentWi["properties"].Value<JArray>().ToObject<WorkItemPropertiesCollection>();
                        wisProperties.Add(workItemId, workItemPropertiesCollection);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(GetWorkItemPropertiesData)}(): End");
            return wisProperties;
        }

        #endregion
        #region GetWorkItemFromQuery
        /// <summary>
        /// Gets the work items form Query string.
        /// </summary>
        /// <param name="queryString">The query string</param>
        /// <param name="shouldGetUpdateId">Whether the update id has to be fetched.</param>
        /// <param name="top">Number of Items to fetch</param>
        /// <param name="doNotGetAssignedToDetails">to store work item assignedTo details as it's optional(don't fetch AssignedTo details if WindowId==0)</param>
        /// <param name="useCacheUpdates">Whether cached updates are used.</param>
        /// <returns>WorkItemInfoCollection</returns>
        public WorkItemInfoCollection GetWorkItemFromQuery(string queryString, bool shouldGetUpdateId, int top = 0, bool doNotGetAssignedToDetails = false, bool useCacheUpdates = true)
        {
            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(ProjectRepository.GetWorkItemFromQuery)}:: Start");
            WorkItemInfoCollection workItemInfoList = null;
            // An empty query, or a query with no results, returns null rather than an empty
            // collection.
            if (!string.IsNullOrEmpty(queryString))
            {
                IServerElementBase[] workItems =
                    mPersistenceServer.ServerElements.GetByQuery(queryString, true, true, top, shouldGetUpdateId, useCacheUpdates);
                if (workItems == null || workItems.Length == 0)
                {
                    DebugLogger.LogError("Server element is Null");
                }
                else
                {
                    workItemInfoList = new WorkItemInfoCollection();
                    List<TfsUserInfo> users = null;
                    // When assigned-to details are skipped, users stays null for the conversion.
                    if (!doNotGetAssignedToDetails)
                    {
                        List<string> names = new List<string>();
                        BalCommonUtility.GetAssignedToNamesFromWorkitems(workItems, names);
                        users = mPersistenceServer.GetTfsUsersByDisplayNames(names.ToArray());
                    }
                    BalCommonUtility.ConvertToWorkItemInfo(workItems, workItemInfoList, users, null, ServerElementFetchLevel.Tags);
                }
            }
            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(ProjectRepository.GetWorkItemFromQuery)}:: End");
            return workItemInfoList;
        }
        #endregion


        #region SetWorkItemTypeAndFileType
        /// <summary>
        /// Set related information of the Module(work item)
        /// </summary>
        /// <param name="workItemInfoCollection">Workitem Collection</param>
        /// <param name="isCheckForModules">Whether Module or not</param>
        /// <param name="supportedfiletypes">List of file extensions that user have interacted with and should be highlighted in UI</param>
        public void SetWorkItemTypeAndFileType(WorkItemInfoCollection workItemInfoCollection, bool isCheckForModules, string supportedfiletypes)
        {
            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(SetWorkItemTypeAndFileType)}:: Start");
            string[] fileExtentions = null;
            if (isCheckForModules)
            {
                if (!string.IsNullOrEmpty(supportedfiletypes))
                {
                    // Only the first array element is used. It is itself a comma-separated list.
                    // For ["docx,,pdf"] the extensions are docx and pdf, because empty entries are
                    // dropped.
                    string[] fileExtentionList = JsonConvert.DeserializeObject<string[]>(supportedfiletypes);
                    if (fileExtentionList != null && fileExtentionList.Length > 0 && fileExtentionList[0] != null)
                    {
                        fileExtentions =
                            fileExtentionList[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                }

                if (fileExtentions != null)
                {
                    foreach (string fileExtension in fileExtentions)
                    {
                        // Each extension gets its own repository and source-control listing. Any
                        // work item whose id appears there has its type and ref name overwritten.
                        // A later extension overwrites an earlier one for the same id.
                        ResourceRepository resourceRepository = new ResourceRepository(mPersistenceServer, fileExtension);
                        ScItemCollection scRootItemCollection = resourceRepository.GetScItemCollection(fileExtension);
                        List<int> ids = new List<int>();
                        GetListOfScFileItemIds(ids, scRootItemCollection);
                        List<WorkItemInfo> wiInfos = (from x in workItemInfoCollection
                            where ids.Contains(x.WorkItemId)
                            select x).ToList();
                        if (wiInfos.Count > 0)
                        {
                            foreach (WorkItemInfo wIinfo in wiInfos)
                            {
                                WorkItemInfo workItemInfo = (from x in workItemInfoCollection
                                    where x.WorkItemId == wIinfo.WorkItemId
                                    select x).FirstOrDefault();
                                if (workItemInfo != null)
                                {
                                    workItemInfo.WorkItemType = CommonUtility.GetWorkItemTypeByFileType(fileExtension);
                                    workItemInfo.RefName = CommonUtility.GetMrFileTypeByType(fileExtension);
                                }
                            }
                        }
                    }
                }
            }
            
            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(SetWorkItemTypeAndFileType)}:: End");
        }
        #endregion

        #region Query Parser
        /// <summary>
        /// Gets the work item query type.
        /// </summary>
        /// <param name="queryString">The query string</param>
        /// <returns> </returns>
        public WiQueryType GetWorkItemQueryType(string queryString)
        {
            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(ProjectRepository.GetWorkItemQueryType)}:: Start");
            WiQueryType wiQueryType = new WiQueryType();
            // An empty query returns a default WiQueryType without calling the server.
            if (!string.IsNullOrEmpty(queryString))
            {
                wiQueryType = this.mPersistenceServer.ServerElements.GetQueryType(queryString);
            }

            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(ProjectRepository.GetWorkItemQueryType)}:: End");
            return wiQueryType;
        }
        #endregion

        #region GetValidWorkItemsIds
        /// <summary>
        /// Remove invalid(not exists) work items ids from recieved id's in database
        /// </summary>
        /// <param name="workItemIds">Work item ids from flat list query, or From Test suite using rest api</param>
        /// <returns>List(valid) of workItemIds</returns>
        public List<int> GetValidWorkItemsIds(List<int> workItemIds)
        {
            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(GetValidWorkItemsIds)}:: Start");
            List<int> wiIds = new List<int>();
            // An empty input skips the server call and returns an empty list. A null input throws
            // here.
            if (workItemIds.Count > 0)
            {
                wiIds = this.mPersistenceServer.GetValidWorkItemsIds(workItemIds);
            }

            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(GetValidWorkItemsIds)}:: End");
            return wiIds;
        }
        #endregion

        #region Publish User Story
        /// <summary>
        /// publishes the changes to the work item as comment
        /// </summary>
        /// <param name="userStoryData">The user story data</param>
        /// <returns>operation result.</returns>
        public OperationResult PublishUserStory(UserStoryData userStoryData)
        {
            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(PublishUserStory)}:: Start");
            // User stories and use cases share one publish routine. Only the logging differs
            // between the two methods.
            OperationResult operationResult = BalCommonUtility.PublishUserStoryUseCase(userStoryData, this.mPersistenceServer);
            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(PublishUserStory)}:: End");
            return operationResult;
        }
        #endregion

        #region Publish Use Case
        /// <summary>
        /// publishes the changes to the use case work item as comment
        /// </summary>
        /// <param name="useCaseData">The use case data</param>
        /// <returns>operation result.</returns>
        public OperationResult PublishUseCase(UserStoryData useCaseData)
        {
            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(PublishUseCase)}:: Start");
            OperationResult operationResult = BalCommonUtility.PublishUserStoryUseCase(useCaseData, this.mPersistenceServer);
            DebugLogger.LogDebug($"{nameof(ProjectRepository)}.{nameof(PublishUseCase)}:: End");
            return operationResult;
        }
        #endregion

        #endregion
    }
}
