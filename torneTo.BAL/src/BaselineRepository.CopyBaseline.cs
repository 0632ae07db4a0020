using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation;
using TFS = torneTo.Web.Persistence.Implementation.TFS;
using torneTo.Web.Common;
using System.Globalization;

namespace torneTo.BAL
{
    using System.Collections;

    public partial class BaselineRepository : IBaselineRepository, IDisposable, torneTo.Web.Common.Interfaces.Mongo.IIndexableMongoMeta
    {
        #region CopyBaseline
        /// <summary>
        /// Reads its inputs from copyBaselineParams by key; SourceBaseline and
        /// WorkItemInfoCollection must be present with the right types or the call fails early. The
        /// parameter reads and the DateTime cast happen before the try block, so an exception
        /// raised while reading them reaches the caller instead of becoming a Failed result.
        /// isReuseBaseline only changes the wording of log and summary messages ("reuse" instead of
        /// "copy").
        /// </summary>
        public async Task<OperationResult> CopyBaseline(IDictionary<string, Object> copyBaselineParams, IPersistenceServer targetProjectPersistenceServer, string accessTokenKey, bool isReuseBaseline = false)
        {
            DebugLogger.LogStart("BaselineRepository", "CopyBaseline");
            // Start ticks for the elapsed-time log written just before the final return; paths
            // that return early skip that log.
            long lngTicks = DateTime.Now.Ticks;// performance tracking
            // Starts as Failed and is replaced on the success path, on the no-copyable-items path
            // and in the catch block.
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);
            // sbLog is handed to every helper for detail logging and never appears in the returned
            // result.
            StringBuilder sbLog = new StringBuilder();
            // onlyErrorLog becomes the error text of the returned CopyResult; it and the two
            // summaries are appended to from several chunk tasks, which is why those appends
            // happen inside the chunkSync lock.
            StringBuilder onlyErrorLog = new StringBuilder();
            StringBuilder copyWorkItemsSummary = new StringBuilder();
            StringBuilder copyFieldsSummary = new StringBuilder();
            // Ids of target elements whose first batch save succeeded; returned inside the
            // CopyResult.
            List<int> copyResult = new List<int>();

            IDictionary<string, object> projectSetting = copyBaselineParams["ProjectSetting"] as IDictionary<string, object>;
            IDictionary<string, object> projectCred = copyBaselineParams["ProjectCred"] as IDictionary<string, object>;
            // Maps a work item id to the revision requested for it; an id can therefore appear
            // only once.
            IDictionary<int, int> workItemInfoCollection = copyBaselineParams["WorkItemInfoCollection"] as IDictionary<int, int>;
            string linkedItemTypeToCopy = Convert.ToString(copyBaselineParams["LinkedItemTypeToCopy"]);
            // The relation used for links back to the source item defaults to the linked-item type
            // and is replaced by the "LinkToSourceRelation" field setting when that setting is
            // non-empty.
            string linkToSourceItemTypeToCopy = linkedItemTypeToCopy;
            string linkToSourceTypeConfig = GetBaselineUserSettings("LinkToSourceRelation", SettingsType.Field);
            if (!string.IsNullOrEmpty(linkToSourceTypeConfig))
            {
                linkToSourceItemTypeToCopy = linkToSourceTypeConfig;
            }
            string linkComments = Convert.ToString(copyBaselineParams["LinkComments"]);
            bool shouldCreateLinkWithSrcItem = Convert.ToBoolean(copyBaselineParams["ShouldCreateLinkWithSrcItem"]);
            bool shouldCopyAttachment = Convert.ToBoolean(copyBaselineParams["ShouldCopyAttachment"]);
            // Fixed to true, so the next-revision task is started and link copying runs on every
            // call that reaches those steps.
            bool shouldCopyLinkedItem = true;

            string prefixTitle = Convert.ToString(copyBaselineParams["PrefixTitle"]);
            string postfixTitle = Convert.ToString(copyBaselineParams["PostfixTitle"]);
            string areaPath = Convert.ToString(copyBaselineParams["AreaPath"]);
            string iterationPath = Convert.ToString(copyBaselineParams["IterationPath"]);
            string tagsFieldValue = Convert.ToString(copyBaselineParams["WorkItemTagValue"]);
            Baseline srcBaseline = copyBaselineParams["SourceBaseline"] as Baseline;
            // Unboxing cast: a null or non-DateTime value throws here. DateTime.MaxValue is
            // treated later as "no opened baseline time" when filtering link history.
            DateTime opennedBaselineCreationTime = (DateTime)copyBaselineParams["OpennedBaselineCreationTime"];
            DebugLogger.LogDebug("Baseline creation time from params: " + opennedBaselineCreationTime.ToString(CultureInfo.CurrentCulture));
            DebugLogger.LogDebug("Baseline creation local converted time from params: +: " + opennedBaselineCreationTime.ToLocalTime().ToString(CultureInfo.CurrentCulture));
            // The as-casts above give null for a wrong type as well as for a null value, so either
            // case ends here with a Failed result carrying an ArgumentNullException and without
            // the end-of-method log entries.
            if (projectSetting == null || projectCred == null || workItemInfoCollection == null || srcBaseline == null)
            {
                opResult = new OperationResult(OperationStatusTypes.Failed, new ArgumentNullException());
                return opResult;
            }

            // Dictionary to store work item ids and serverElement for saving revision number for later use to avoid source element disposal
            var lstServerElementsNextRevAlongWithIds = new Dictionary<int, IServerElement>();

            try
            {
                #region Bundle Lists with Correct Rev Number
                // Keeps only baseline entries whose exact (id, revision) pair was requested; for
                // example, a request of {12: 3} skips a baseline entry for item 12 at revision 4.
                WorkItemInfoCollection wiCol = new WorkItemInfoCollection();
                foreach (var wiInfo in srcBaseline.WorkItemInfos)
                {
                    if (workItemInfoCollection.Contains(new KeyValuePair<int, int>(wiInfo.WorkItemId, wiInfo.RevisionNumber)))
                    {
                        wiCol.Add(wiInfo);
                    }
                }
                Dictionary<int, int> lstPossibleWorkItems = new Dictionary<int, int>();
                // Asks the target project for its work item type names; if the first call returns
                // an empty list it is retried with the third argument set to true.
                List<string> scWITypes = targetProjectPersistenceServer.GetWorkitemTypes(accessTokenKey, true, false).ToList();
                DebugLogger.LogDebug("TargterProjectWorkItemTypes:Count= " + scWITypes.Count);
                if (scWITypes == null || scWITypes.Count == 0)
                {
                    scWITypes = targetProjectPersistenceServer.GetWorkitemTypes(accessTokenKey, true, true).ToList();
                }
                // Items whose type exists in the target become copy candidates; every other item
                // is written to the summary, preceded by a single header line when the summary is
                // still empty.
                foreach (var wiInfo in wiCol)
                {
                    if (wiInfo != null)
                    {
                        if (scWITypes.Contains(wiInfo.WorkItemType))
                        {
                            lstPossibleWorkItems.Add(wiInfo.WorkItemId, wiInfo.RevisionNumber);
                        }
                        else
                        {
                            if (copyWorkItemsSummary.Length == 0)
                            {
                                if (isReuseBaseline)
                                {
                                    copyWorkItemsSummary.AppendLine("Unable to reuse following work items:");
                                }
                                else
                                {
                                    copyWorkItemsSummary.AppendLine("Unable to copy following work items:");
                                }
                            }
                            copyWorkItemsSummary.AppendLine("Work Item Id: " + wiInfo.WorkItemId + ", Revision: " + wiInfo.RevisionNumber + ", Work Item Type: " + wiInfo.WorkItemType);
                        }
                    }
                }

                // Final map from source work item id to its new target element, merged from all
                // chunk results and used by every linking step below.
                Dictionary<int, IServerElement> lstSourceVsTargetWorkItems = new Dictionary<int, IServerElement>();
                DebugLogger.LogDebug("ListPosibleWorkItems:Count=" + lstPossibleWorkItems.Count);
                // With no candidates the method skips straight to a Failed result that carries the
                // summary of unsupported types.
                if (lstPossibleWorkItems.Count > 0)
                {
                    #region Get ServerElements from Collection

                    #region Start GetAreaRootNodes and GetIterationRootNodes
                    OperationResult copyServerElementResult;
                    WrapperCollection<ISCNode> areaNodes = null;
                    WrapperCollection<ISCNode> iterationNodes = null;

                    // Created and started here but waited on only just before the chunk tasks run;
                    // the chunk lambdas capture areaNodes and iterationNodes as variables, so they
                    // read the loaded values at run time.
                    Task getAreaIterationNodesTask = new Task(
                    () =>
                    {
                        areaNodes = targetProjectPersistenceServer.GetAreaRootNodes(accessTokenKey);

                        iterationNodes = targetProjectPersistenceServer.GetIterationRootNodes(accessTokenKey);
                    });

                    getAreaIterationNodesTask.Start();
                    #endregion

                    IPersistenceServerCredential serverCred = mPersistenceServer.ServerSettings.ServerCredential;
                    // Round trips are counted only when the source credential lacks the
                    // "CreoAuthAccessToken" item.
                    bool isVso = serverCred.Items.ContainsKey("CreoAuthAccessToken");
                    int rtcountBeforeGetOperation = 0;
                    if (!isVso)
                    {
                        rtcountBeforeGetOperation = mPersistenceServer.ServerElements.GetRoundTripCount();
                    }
                    // Keys and Values of the same Dictionary enumerate in matching order, so the
                    // id and revision arrays line up index by index.
                    IServerElementBase[] serverElementBases =
                        await mPersistenceServer.ServerElements.GetItemsIndividuallyAsync(
                            lstPossibleWorkItems.Keys.ToArray(),
                            lstPossibleWorkItems.Values.ToArray(),
                            true,
                            true);
                    // More than 3000 round trips during the fetch blocks the current thread for 60
                    // seconds before continuing.
                    if (!isVso && mPersistenceServer.ServerElements.GetRoundTripCount() - rtcountBeforeGetOperation > 3000)
                    {
                        //Sleep For Tfs throttling- so Tfs has some time to reset its throttling threshold for current user
                        //since get next rev from current shoudn't bring up to many new copy relations therefore safer to sleep
                        System.Threading.Thread.Sleep(60000);
                    }

                    DebugLogger.LogDebug("serverElementBases:Count=" + serverElementBases.Length);
                    // Source elements in fetch order; an entry is null where the fetched object is
                    // not an IServerElement, and the chunk task reports such entries.
                    List<IServerElement> lstSourceWorkItems = new List<IServerElement>();

                    List<IServerElement> lstSourceServerElements = new List<IServerElement>();

                    // Filled by the next-revision task with, per source id, the link history
                    // entries that survive the filter below; read by CreateLinkBetweenWorkItems
                    // only after that task is awaited.
                    Dictionary<int, List<IServerElementLink>> lstSrcWorkItemIdsWithLinks = new Dictionary<int, List<IServerElementLink>>();
                    List<int> lstLinkedWorkItemToSource = new List<int>();

                    // For each candidate asks for revision + 1 (item 12 at revision 3 requests
                    // revision 4). Ids that come back null are fetched again with
                    // ServerElements.Get without a revision list, and any result replaces the null
                    // in lstServerElementsNextRevAlongWithIds, the dictionary the disposal task
                    // empties later.
                    Task getServerElementTask = new Task(
                () =>
                {
                    System.Collections.Generic.Dictionary<int, int> lstPossibleWorkItemNextRev = new Dictionary<int, int>();
                    foreach (var wi in lstPossibleWorkItems)
                    {
                        lstPossibleWorkItemNextRev.Add(wi.Key, wi.Value + 1);
                    }
                    var rtwis = mPersistenceServer.ServerElements.GetItems(lstPossibleWorkItemNextRev.Keys.ToArray(),
                        lstPossibleWorkItemNextRev.Values.ToArray(), true, true, true);
                    var nullAtIndexs = new List<int>();
                    for (var index = 0; index < rtwis.Length; index++)
                    {
                        var workItem = rtwis[index] as IServerElement;
                        // Relies on GetItems returning results in the same order as the ids it was
                        // given.
                        var wiId = lstPossibleWorkItemNextRev.ElementAt(index).Key;
                        if (workItem == null)
                            nullAtIndexs.Add(wiId);
                        // Ids with a null result are still stored so the fallback fetch below can
                        // fill their slot.
                        lstServerElementsNextRevAlongWithIds.Add(wiId, workItem);
                    }
                    if (nullAtIndexs.Count > 0)
                    {
                        var workItems = mPersistenceServer.ServerElements.Get(nullAtIndexs.ToArray(), true, true, true, null, true, true);
                        foreach (var serverElement in workItems)
                        {
                            if (serverElement != null)
                                lstServerElementsNextRevAlongWithIds[serverElement.Id] = serverElement as IServerElement;
                        }
                    }

                    var nextIdCollection = new List<int>();
                    foreach (var workItem in lstServerElementsNextRevAlongWithIds)
                    {
                        if (workItem.Value != null)
                        {
                            var seItem = workItem.Value;
                            List<IServerElementLink> lstWIHistory = new List<IServerElementLink>();
                            // Only history links whose target is another candidate in this copy
                            // are considered, so links leading outside the copied set are never
                            // recreated.
                            for (int i = seItem.WorkItemHisotry.Count, j = 0; j < i; j++)
                            {
                                IServerElementLink wiLink = seItem.WorkItemHisotry[j];
                                if (wiLink != null)
                                {
                                    if (lstPossibleWorkItems.ContainsKey(wiLink.TargetId))
                                    {
                                        lstLinkedWorkItemToSource.Add(wiLink.TargetId);
                                        // Without an opened baseline time, a link is kept when its
                                        // RemovedDate equals 1/1/9999 midnight (parsed with the
                                        // invariant culture) or its RemovedBy is "TFS Everyone".
                                        if (opennedBaselineCreationTime == DateTime.MaxValue)
                                        {
                                            var oldestPossibilityOfRemovalDate = DateTime.Parse("1/1/9999 12:00:00 AM", CultureInfo.InvariantCulture);
                                            if (wiLink.RemovedBy == "TFS Everyone" || oldestPossibilityOfRemovalDate == wiLink.RemovedDate)
                                            {
                                                lstWIHistory.Add(wiLink);
                                                if (!nextIdCollection.Contains(wiLink.TargetId))
                                                    nextIdCollection.Add(wiLink.TargetId);
                                            }

                                        }
                                        else
                                        {
                                            // With an opened baseline time, a link is kept if it
                                            // was added no later than 3 minutes after that time
                                            // and removed after it. With a baseline time of 10:00,
                                            // a link added at 10:02 and removed at 11:00 is kept;
                                            // one added at 10:04 is dropped.
                                            if (wiLink.AddedDateUtc <= opennedBaselineCreationTime.AddMinutes(3) &&
                                                wiLink.RemovedDateUTc > opennedBaselineCreationTime)
                                            {
                                                lstWIHistory.Add(wiLink);
                                                if (!nextIdCollection.Contains(wiLink.TargetId))
                                                    nextIdCollection.Add(wiLink.TargetId);
                                            }

                                        }
                                    }
                                }
                            }
                            // Every non-null next-revision element gets an entry, even when its
                            // filtered list is empty.
                            lstSrcWorkItemIdsWithLinks.Add(workItem.Key, lstWIHistory);
                        }
                    }
                });
                    // The await before link copying is under the same flag, so this task is never
                    // awaited unstarted.
                    if (shouldCopyLinkedItem)
                    {
                        getServerElementTask.Start();
                    }
                    for (int i = 0; i < serverElementBases.Length; i++)
                    {
                        lstSourceWorkItems.Add(serverElementBases[i] as IServerElement);
                    }
                    DebugLogger.LogDebug("lstSourceWorkItems:Count=" + lstSourceWorkItems.Count);
                    #endregion

                    bool ignoreFurtherExecution = false;
                    #region Field Related Settings
                    // Passed to CopyConfigurableField for every item processed after the first
                    // batch save.
                    int fieldCount = BaselineUserSettingsFieldCount();

                    DebugLogger.LogDebug("BaselineUserSettingsFieldCount:" + fieldCount);
                    #region Copy SourceWorkItems Over in Chunks of 50
                    // Splits the source list into slices of at most 50; 120 items give slices of
                    // 50, 50 and 20.
                    int currentChunkSize = 50;
                    List<List<IServerElement>> wiChunks = new List<List<IServerElement>>();
                    for (var i = 0; i < lstSourceWorkItems.Count; i = i + currentChunkSize)
                    {
                        wiChunks.Add(lstSourceWorkItems.GetRange(i, Math.Min(currentChunkSize, lstSourceWorkItems.Count - i)));
                    }

                    List<Task<Dictionary<int, IServerElement>>> lstCopyWorkItemTasks =
                        new List<Task<Dictionary<int, IServerElement>>>();
                    // Each chunk task holds this lock for the whole handling of one item and of
                    // one save result, so items are processed one at a time across tasks and the
                    // shared lists, StringBuilders and copyResult are never written concurrently;
                    // the two BatchSave calls run outside the lock and can overlap.
                    object chunkSync = new object();
                    #endregion
                    foreach (var wiChunksListItem in wiChunks)
                    {
                        // Declared inside the loop, so each chunk task captures its own map and
                        // save list.
                        Dictionary<int, IServerElement> lstSourceVsTargetWorkItemsChunks = new Dictionary<int, IServerElement>();
                        List<IServerElement> lstSrcServerElementsToSave = new List<IServerElement>();
                        Task<Dictionary<int, IServerElement>> taskCopyWorkItem = new Task<Dictionary<int, IServerElement>>(
              () =>
              {
                  for (int i = 0; i < wiChunksListItem.Count; i++)
                  {
                      lock (chunkSync)
                      {
                      IServerElement srcWorkItem = wiChunksListItem[i];
                      DebugLogger.LogDebug("Entered copySourceWorkItemsTask");
                      // Reset to 0 for every item, so a missing source item is always reported
                      // with the id and revision of the first entry in lstPossibleWorkItems.
                      int indexWorkItem = 0;
                      if (srcWorkItem == null)
                      {
                          onlyErrorLog.AppendLine(string.Format(
                              "Failed to get workitem having id {0} and revision {1}.",
                              lstPossibleWorkItems.Keys.ElementAt(indexWorkItem),
                              lstPossibleWorkItems.Values.ElementAt(indexWorkItem)));

                          copyWorkItemsSummary.AppendLine(string.Format(
                              "Unable to get Work Item Id: {0}, Revision: {1}, Work Item Type: Unknown",
                              lstPossibleWorkItems.Keys.ElementAt(indexWorkItem),
                              lstPossibleWorkItems.Values.ElementAt(indexWorkItem)));
                          indexWorkItem++;
                      }
                      else
                      {
                          // Successfully fetched sources are kept in a shared list so later steps
                          // can find a source element by id.
                          lstSourceServerElements.Add(srcWorkItem);
                          indexWorkItem++;
                          DebugLogger.LogDebug("SourceWorkItem:ID=" + srcWorkItem.Id);
                          // On success the result's Tag holds the new, still unsaved target
                          // element; saving happens once per chunk in the batch below.
                          copyServerElementResult = CopyWorkItemToTargetProject(
                              srcWorkItem,
                              targetProjectPersistenceServer,
                              prefixTitle,
                              postfixTitle,
                              sbLog,
                              copyWorkItemsSummary,
                              copyFieldsSummary,
                              accessTokenKey,
                              tagsFieldValue,
                              isReuseBaseline,
                              areaPath,
                              iterationPath,
                              areaNodes,
                              iterationNodes);

                          if (copyServerElementResult.OperationStatus == OperationStatusTypes.Success)
                          {
                              IServerElement element = copyServerElementResult.Tag as IServerElement; //returning  target  element newly created.

                              lstSourceVsTargetWorkItemsChunks.Add(srcWorkItem.Id, element); //we are capturing srcMapping for every element, Not captyring other properties because we want to copy config data separetly for maintaining the sequence

                              // Attachments are attached to the unsaved target element, so they go
                              // out with the chunk's batch save.
                              if (shouldCopyAttachment)
                              {
                                  //copy attachments for the current work item from source to the newly copied work item
                                  this.CopyAttachments(srcWorkItem, element, sbLog);
                              }
                          }
                          else
                          {
                              if (isReuseBaseline)
                              {
                                  onlyErrorLog.AppendLine(string.Format(
                                      "Failed to reuse workitem of type {1}.",
                                      srcWorkItem.Id, srcWorkItem.Type));
                              }
                              else
                              {
                                  onlyErrorLog.AppendLine(string.Format(
                                      "Failed to copy workitem {0} of type {1}.",
                                      srcWorkItem.Id, srcWorkItem.Type));
                              }

                              if (!onlyErrorLog.ToString().Contains(srcWorkItem.Type))
                              {
                                  onlyErrorLog.AppendLine(string.Format(
                                      "{0}:{1},", srcWorkItem.Id, srcWorkItem.Type));
                              }
                              // A failed creation leaves no entry in the chunk map, so that item
                              // is neither saved nor linked.
                              copyWorkItemsSummary.AppendLine("Unable to create Work Item Id: " + srcWorkItem.Id + ", Revision: " + srcWorkItem.Rev + ", Work Item Type: " + srcWorkItem.Type);
                          }
                      }
                      }
                  }
                  DebugLogger.LogDebug("lstSourceVsTargetWorkItems:Count=" + lstSourceVsTargetWorkItemsChunks.Count);
                  // The save list follows the map's enumeration order, and results are later
                  // matched back to the map by position, which relies on BatchSave returning one
                  // result per element in input order.
                  foreach (KeyValuePair<int, IServerElement> sourceVsTargetWorkItemEntry in lstSourceVsTargetWorkItemsChunks)
                  {
                      DebugLogger.LogDebug("Key=" + sourceVsTargetWorkItemEntry.Key + "Value=" + sourceVsTargetWorkItemEntry.Value);
                      lstSrcServerElementsToSave.Add(sourceVsTargetWorkItemEntry.Value);
                  }

                  DebugLogger.LogDebug("lstSrcServerElementsToSave:Count=" + lstSrcServerElementsToSave.Count);
                  // First save of the chunk's new elements; each result is examined below before
                  // configurable fields are copied.
                  OperationResult[] batchSaveResults = targetProjectPersistenceServer.ServerElements.BatchSave(lstSrcServerElementsToSave, true);

                  List<int> workItemsSkipped = new List<int>();
                  bool chunkIgnoreFurtherExecution = false;
                  // Counts down once per processed result and ends the loop when it reaches zero.
                  int counterExit = batchSaveResults.Length;
                  for (int i = 0; i < batchSaveResults.Length; i++)
                  {
                      lock (chunkSync)
                      {
                      if (counterExit == 0)
                          break;

                      OperationResult result = batchSaveResults[i];
                      if (i > lstSourceVsTargetWorkItemsChunks.Count)
                          break;
                      KeyValuePair<int, IServerElement> element = lstSourceVsTargetWorkItemsChunks.ElementAt(i);
                      counterExit--;
                      // Finds the source element by id in the shared list, which is why this runs
                      // inside the lock.
                      var sourceElement = lstSourceServerElements.Find(se => se.Id == element.Key);
                      if (result.OperationStatus != OperationStatusTypes.Success)
                      {
                          string exceptionMessage = string.Empty;
                          if (sourceElement != null)
                          {
                              if (result.ExceptionObject != null)
                              {
                                  exceptionMessage = result.ExceptionObject.Message;

                                  if (string.IsNullOrEmpty(exceptionMessage))
                                  {
                                      if (isReuseBaseline)
                                      {
                                          onlyErrorLog.AppendLine(string.Format(
                                              "Failed to reuse workitem {0} of type {1}.",
                                              sourceElement.Id, sourceElement.Type));
                                      }
                                      else
                                      {
                                          onlyErrorLog.AppendLine(string.Format(
                                              "Failed to copy workitem {0} of type {1}.",
                                              sourceElement.Id, sourceElement.Type));
                                      }
                                  }
                                  else
                                  {
                                      // Splits the exception message on ": " so the first piece
                                      // can be compared with known error codes; "TF237111: text"
                                      // gives "TF237111" as the first piece.
                                      string[] extractedException = exceptionMessage.Split(
                                          new string[] { ": " }, StringSplitOptions.RemoveEmptyEntries);
                                      if (extractedException.Length > 0)
                                      {
                                          // This error sets both stop flags and leaves the result
                                          // loop: remaining results in the chunk are not examined,
                                          // the second save and the skipped-item removal are not
                                          // run, and after all chunks finish the method returns
                                          // Failed.
                                          if (string.Compare(extractedException[0], "TF237111", StringComparison.CurrentCulture) == 0)
                                          {
                                              // Unauthorized authonomous area change
                                              if (isReuseBaseline)
                                              {
                                                  onlyErrorLog.AppendLine("Unable to reuse workitem: The current user does not have permissions to the defined area-path.");
                                                  copyWorkItemsSummary.AppendLine("Unable to reuse work item: The current user does not have permissions to the defined area-path.");
                                              }
                                              else
                                              {
                                                  onlyErrorLog.AppendLine("Unable to Copy: The current user does not have permissions to the defined area-path.");
                                                  copyWorkItemsSummary.AppendLine("Unable to Copy: The current user does not have permissions to the defined area-path.");
                                              }
                                              chunkIgnoreFurtherExecution = true;
                                              ignoreFurtherExecution = true;
                                              break;
                                          }
                                          else if (string.Compare(extractedException[0], "TF401320", StringComparison.CurrentCulture) == 0)
                                          {
                                              // Needs at least three pieces. The text before the
                                              // first period of the second piece is the error; its
                                              // words from index 4 on form fieldName, so "a b c d
                                              // Due Date. more" gives "Due Date". The status is
                                              // the first word before the period of the third
                                              // piece, with a trailing comma removed and
                                              // lowercased. A piece without a period makes
                                              // Substring throw, which faults the chunk task and
                                              // surfaces when that task is waited on.
                                              if (extractedException.Length > 2)
                                              {
                                                  string errorAsString = extractedException[1].Substring(0, extractedException[1].IndexOf("."));
                                                  string errorStatusAsString = extractedException[2].Substring(0, extractedException[2].IndexOf("."));
                                                  errorStatusAsString = extractedException[2].Substring(0, extractedException[2].IndexOf(".")).Split().First().TrimEnd(',').ToLower();
                                                  string fieldName = string.Empty;

                                                  string[] fieldNameArray = errorAsString.Split();
                                                  if (fieldNameArray != null && fieldNameArray.Length > 0)
                                                  {
                                                      for (int j = 4; j < fieldNameArray.Length; j++)
                                                      {
                                                          fieldName = fieldName + fieldNameArray[j] + " ";
                                                      }
                                                  }

                                                  fieldName = fieldName.Trim();
                                                  // A "readonly" status adds a sentence naming the
                                                  // field to the summary only; any other status copies
                                                  // the error text to both the error log and the
                                                  // summary.
                                                  if (errorStatusAsString.Equals("readonly"))
                                                  {
                                                      copyWorkItemsSummary.Append("An error occurred while creating the baseline due to the read-only field ");
                                                      copyWorkItemsSummary.Append(fieldName).Append(". ");
                                                  }
                                                  else
                                                  {
                                                      onlyErrorLog.AppendLine(errorAsString);
                                                      copyWorkItemsSummary.AppendLine(errorAsString);
                                                  }
                                                  // This error does not stop the chunk; the item still
                                                  // goes through the read-only field check below.
                                                  chunkIgnoreFurtherExecution = false;
                                              }
                                              else
                                              {
                                                  onlyErrorLog.AppendLine(" ReadOnly, InvalidNotOldValue.");
                                                  copyWorkItemsSummary.AppendLine(" ReadOnly, InvalidNotOldValue.");
                                                  chunkIgnoreFurtherExecution = false;
                                              }
                                          }
                                          else
                                          {
                                              if (isReuseBaseline)
                                              {
                                                  onlyErrorLog.AppendLine(string.Format(
                                                      "Failed to reuse workitem {0} of type {1}.",
                                                      sourceElement.Id, sourceElement.Type));
                                              }
                                              else
                                              {
                                                  onlyErrorLog.AppendLine(string.Format(
                                                      "Failed to copy workitem {0} of type {1}.",
                                                      sourceElement.Id, sourceElement.Type));
                                              }
                                          }
                                      }
                                      else
                                      {
                                          if (isReuseBaseline)
                                          {
                                              onlyErrorLog.AppendLine(string.Format(
                                                  "Failed to reuse workitem {0} of type {1}.",
                                                  sourceElement.Id, sourceElement.Type));
                                          }
                                          else
                                          {
                                              onlyErrorLog.AppendLine(string.Format(
                                                  "Failed to copy workitem {0} of type {1}.",
                                                  sourceElement.Id, sourceElement.Type));
                                          }
                                      }

                                  }
                              }
                              else
                              {
                                  if (isReuseBaseline)
                                  {
                                      onlyErrorLog.AppendLine(string.Format(
                                          "Failed to reuse workitem {0} of type {1}.",
                                          sourceElement.Id, sourceElement.Type));
                                  }
                                  else
                                  {
                                      onlyErrorLog.AppendLine(string.Format(
                                          "Failed to copy workitem {0} of type {1}.",
                                          sourceElement.Id, sourceElement.Type));
                                  }
                              }

                              // For every failure except the area-path case, read-only fields
                              // named in the exception message are looked up using the general
                              // settings of the source collection, and the item id is recorded so
                              // it can be removed from the map after the second save.
                              if (!chunkIgnoreFurtherExecution)
                              {
                                  StringBuilder builder = new StringBuilder();
                                  List<string> readOnlyFields = CheckReadOnlyFieldsForMessage(GetGeneralSettings(mPersistenceServer.ServerSettings.Settings["collectionId"] as string), exceptionMessage, sourceElement);
                                  if (readOnlyFields.Count > 0)
                                  {
                                      // Joins the field messages with separate "," lines between
                                      // them; fields A and B give "A", ",", "B", each on its own
                                      // line.
                                      for (int j = 0; j < readOnlyFields.Count; j++)
                                      {
                                          string fieldmessage = readOnlyFields[j];
                                          if (j + 1 == readOnlyFields.Count)
                                          {
                                              builder.AppendLine(fieldmessage);
                                          }
                                          else
                                          {
                                              builder.AppendLine(fieldmessage).AppendLine(",");
                                          }
                                      }
                                  }

                                  if (!onlyErrorLog.ToString().Contains(sourceElement.Type))
                                  {
                                      onlyErrorLog.AppendLine(string.Format(
                                          "{1},", sourceElement.Id, sourceElement.Type));
                                  }

                                  onlyErrorLog.AppendLine(result.Message);
                                  if (builder.Length > 0)
                                  {
                                      if (isReuseBaseline)
                                      {
                                          copyWorkItemsSummary.AppendLine(
                                              "Unable to create Work Item due to the read-only fields in: " + builder.ToString() +
                                              ", Unable to Reuse Work Item: " + sourceElement.Id +
                                              ", Revision: " + sourceElement.Rev + ", Work Item Type: " + sourceElement.Type);
                                      }
                                      else
                                      {
                                          copyWorkItemsSummary.AppendLine(
                                              "Unable to create Work Item due to the read-only fields in: " + builder.ToString() +
                                              ", Unable to Copy Work Item: " + sourceElement.Id +
                                              ", Revision: " + sourceElement.Rev + ", Work Item Type: " + sourceElement.Type);
                                      }
                                  }
                                  else
                                  {
                                      if (isReuseBaseline)
                                      {
                                          copyWorkItemsSummary.AppendLine(
                                              "Unable to Reuse Work Item: " + sourceElement.Id +
                                              ", Revision: " + sourceElement.Rev + ", Work Item Type: " + sourceElement.Type);
                                      }
                                      else
                                      {
                                          copyWorkItemsSummary.AppendLine(
                                              "Unable to Copy Work Item: " + sourceElement.Id +
                                              ", Revision: " + sourceElement.Rev + ", Work Item Type: " + sourceElement.Type);
                                      }
                                  }
                                  workItemsSkipped.Add(element.Key);
                              }
                          }
                      }
                      else
                      {
                          // copyResult collects target ids only for elements whose first save
                          // succeeded.
                          copyResult.Add(element.Value.Id);
                      }


                      // Runs for successful and failed saves alike: configurable fields are copied
                      // onto the target element and validated, and the second batch save below
                      // persists those changes.
                      if (sourceElement != null)
                      {
                          CopyConfigurableField(sourceElement, targetProjectPersistenceServer, element.Value, sbLog, prefixTitle, postfixTitle, copyFieldsSummary, accessTokenKey, fieldCount, isReuseBaseline, areaPath, iterationPath);
                          ValidateFields(element.Value, sbLog);
                      }
                      else
                      {
                          DebugLogger.LogDebug("Source work item with id:" + element.Key + "not found");
                      }
                      }
                  }
                  // Second save of the whole chunk list, failed items included; failed ids are
                  // then dropped from the returned map, so the merged map and every later linking
                  // step see only items whose first save succeeded.
                  if (!chunkIgnoreFurtherExecution)
                  {
                      batchSaveResults = targetProjectPersistenceServer.ServerElements.BatchSave(lstSrcServerElementsToSave, true);
                    foreach (int key in workItemsSkipped)
                    {
                        lstSourceVsTargetWorkItemsChunks.Remove(key);
                    }
                }
                // When the area-path error stopped the chunk, this map still holds every element
                // created in it.
                return lstSourceVsTargetWorkItemsChunks;
            }
        );
                        lstCopyWorkItemTasks.Add(taskCopyWorkItem);
                    }
                    #endregion

                    // The node task must finish before any chunk task runs, because each chunk
                    // passes areaNodes and iterationNodes to CopyWorkItemToTargetProject.
                    getAreaIterationNodesTask.Wait();
                    // Hands all chunk tasks to the task pool with 20 as its limit argument and
                    // blocks until it completes.
                    CommonUtility.RunTaskPool(lstCopyWorkItemTasks, 20).Wait();
                    // Merges the chunk maps; a source id already present keeps its first target.
                    // Waiting on a faulted task throws an AggregateException, which the catch
                    // below turns into a Failed result.
                    foreach (Task<Dictionary<int, IServerElement>> getTask in lstCopyWorkItemTasks)
                    {
                        getTask.Wait();

                        foreach (KeyValuePair<int, IServerElement> srcVsTarget in getTask.Result)
                        {
                            if (!lstSourceVsTargetWorkItems.ContainsKey(srcVsTarget.Key))
                                lstSourceVsTargetWorkItems.Add(srcVsTarget.Key, srcVsTarget.Value);
                        }
                    }
                    // Set by any chunk that hit the area-path permission error; returning here
                    // skips link copying, the disposal tasks and the elapsed-time log.
                    if (ignoreFurtherExecution)
                    {
                        return new OperationResult(OperationStatusTypes.Failed, new TFS.CopyResult(copyResult, onlyErrorLog.ToString(), copyWorkItemsSummary.ToString()));
                    }

                    #endregion

                    #region Copy Links
                    if (shouldCopyLinkedItem)
                    {
                        // Awaited so lstSrcWorkItemIdsWithLinks is complete before links between
                        // the copies are created from it.
                        await getServerElementTask;

                        Task copyTaskBetweenWorkItemsLinks = new Task(
                            () =>
                            {
                                // Recreates, between the target copies, the links kept from each
                                // source item's history, using the configured link type and the
                                // opened baseline time.
                                this.CreateLinkBetweenWorkItems(lstSourceVsTargetWorkItems, lstSrcWorkItemIdsWithLinks, linkedItemTypeToCopy, sbLog, opennedBaselineCreationTime);
                            });
                        copyTaskBetweenWorkItemsLinks.Start();
                        await copyTaskBetweenWorkItemsLinks;
                    }
                    #endregion

                    #region Create Link With Source Workitem
                    Task linkToSourceTask = null;
                    if (shouldCreateLinkWithSrcItem)
                    {
                        // For each mapped pair where both the source and the target element exist,
                        // adds a link from the copy to its source and then saves all those targets
                        // in one batch.
                        linkToSourceTask = new Task(
                      () =>
                      {
                          var elementsToSave = new List<IServerElement>();

                          foreach (KeyValuePair<int, IServerElement> targetWorkItem in lstSourceVsTargetWorkItems)
                          {
                              // Get Source Element
                              IServerElement srcElement = lstSourceServerElements.Find(
                                  wi => wi.Id == targetWorkItem.Key);

                              var targetElement = targetWorkItem.Value;
                              if (srcElement != null && targetElement != null)
                              {
                                  CreateLinkWithSourceItem(
                                      linkToSourceItemTypeToCopy, linkComments,
                                      targetProjectPersistenceServer, targetWorkItem.Value,
                                      srcElement, sbLog, copyWorkItemsSummary);
                                  elementsToSave.Add(targetElement);
                              }
                          }
                          OperationResult[] batchSaveResults = targetProjectPersistenceServer.ServerElements.BatchSave(elementsToSave, true);
                      });

                        linkToSourceTask.Start();
                        if (linkToSourceTask != null)
                        {
                            await linkToSourceTask;
                        }
                    }
                    #endregion

                    #region Create Parent Child Relationship
                    // ParentId may hold any object; the parent step runs only when its string form
                    // parses as an int, so "42" gives 42 while an empty string or "abc" skips the
                    // step.
                    object arrParentID = copyBaselineParams["ParentId"];
                    int parentWorkitemID = 0;
                    bool isParentIDInt = false;
                    if (arrParentID != null && (!string.IsNullOrEmpty(arrParentID.ToString())))
                    {
                        isParentIDInt = Int32.TryParse(arrParentID.ToString(), out parentWorkitemID);
                    }

                    Task parentChildTask = null;
                    if (isParentIDInt)
                    {
                        int[] workItemIds = { parentWorkitemID };
                        // The parent element is read from the target project before the task
                        // starts, and the task then links the hierarchy data built from the merged
                        // map to it.
                        IServerElementBase[] parentElementCollection = targetProjectPersistenceServer.ServerElements.Get(workItemIds, false, true, true, null, true, true);

                        parentChildTask = new Task(
                                  () =>
                                  {
                                      var lstChildTargetElementBases = GetHierarchicalDataForParentLinking(lstSourceVsTargetWorkItems, targetProjectPersistenceServer);
                                      CreateLinksToParentWorkItem(lstChildTargetElementBases, parentElementCollection, sbLog);
                                  });

                        parentChildTask.Start();
                        if (parentChildTask != null)
                        {
                            await parentChildTask;
                        }
                    }
                    #endregion

                    // Reports Success whenever at least one item was a candidate, even if some
                    // failed; failures appear in the error text and summary, and the merged map is
                    // attached to the result.
                    string copierResult = copyWorkItemsSummary.ToString() + copyFieldsSummary.ToString();
                    opResult = new OperationResult(OperationStatusTypes.Success, new TFS.CopyResult(copyResult, onlyErrorLog.ToString(), copierResult), lstSourceVsTargetWorkItems);
                }
                else
                {
                    // No requested item had a type that exists in the target, so the summary lists
                    // every skipped item.
                    string copierResult = copyWorkItemsSummary.ToString() + copyFieldsSummary.ToString();
                    opResult = new OperationResult(OperationStatusTypes.Failed, new TFS.CopyResult(copyResult, onlyErrorLog.ToString(), copierResult));
                }
                // Runs without being awaited: the next-revision elements kept in
                // lstServerElementsNextRevAlongWithIds are disposed only after 5 seconds, pausing
                // another 5 seconds at every CONST_COPY_WORKITEM_DISPOSAL_THRESHOLD items,
                // starting with the first.
                Task disposalTask = new Task(
                () =>
                {
                    // wait for target system to catch up
                    Thread.Sleep(5000);
                    // Only non-null elements are disposed and counted, so null slots do not change
                    // when the extra pauses happen.
                    var counter = 0;
                    foreach (var workItem in lstServerElementsNextRevAlongWithIds)
                    {
                        if (workItem.Value != null)
                        {
                            if (counter % CONST_COPY_WORKITEM_DISPOSAL_THRESHOLD == 0)
                            {
                                // wait for target system to catch up
                                Thread.Sleep(5000);
                            }
                            workItem.Value.Dispose();
                            counter++;
                        }
                    }

                    // Clears the captured variable after disposal; by then the method has usually
                    // already returned.
                    lstServerElementsNextRevAlongWithIds = null;
                });
                disposalTask.Start();

                // Unawaited cleanup that calls DeleteAttachments for each target element in the
                // merged map while the result is returned to the caller.
                if (shouldCopyAttachment)
                {
                    var attachmentDisposalTask = new Task(
                        () =>
                        {
                            for (int index = 0; index < lstSourceVsTargetWorkItems.Values.Count; index++)
                            {
                                DeleteAttachments(lstSourceVsTargetWorkItems.Values.ElementAt(index));
                            }
                        });
                    attachmentDisposalTask.Start();
                }
            }
            catch (Exception ex)
            {
                // Every exception inside the try block, including faults from the chunk tasks,
                // ends as a Failed result carrying that exception.
                opResult = new OperationResult(OperationStatusTypes.Failed, ex);
                DebugLogger.LogError(ex);
            }

            lngTicks = (DateTime.Now.Ticks) - lngTicks;
            // The elapsed ticks are turned into a DateTime and only its Second component is
            // written to the info log.
            DebugLogger.LogInfo("Time take to Copy Baseline is " + (new System.DateTime(lngTicks)).Second + "secs.");
            DebugLogger.LogEnd("BaselineRepository", "CopyBaseline");//to track performance
            return opResult;
        }
        #endregion
    }
}
